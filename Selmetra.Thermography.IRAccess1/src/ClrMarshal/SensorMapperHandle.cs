/*
 * Wraps single objects from the thermography image and data libraries in owning holders, one
 * holder type per wrapped type, each storing its object in m_handle. Callers build a holder with
 * an object, or empty through the three parameterless constructors. They read the object through
 * GetHandle or op_MemberSelection without taking ownership, and swap or clear it through reset.
 * Disposing the holder, or resetting it to a different object, disposes the held one. Five holders
 * reach IDisposable by a direct cast, so their object must implement it; the other four use an
 * as-cast and skip disposal when it does not.
 */
using ClrMarshal;

namespace ClrMarshal
{
  /// <summary>
  /// Owns one sensor-to-bitmap coordinates mapper; whatever m_handle refers to is disposed by
  /// Dispose or by a reset to a different object.
  /// </summary>
  internal class SensorMapperHandle : System.IDisposable
  {
    /// <summary>
    /// Null means the holder is empty; code that obtains this object through GetHandle must leave
    /// its disposal to the holder.
    /// </summary>
    private Selmetra.Thermography.IRImage.IRSensor2IRBitmapCoordinatesMapper m_handle;
    private void DisposeHandle()
    {
      Selmetra.Thermography.IRImage.IRSensor2IRBitmapCoordinatesMapper handle;
      // The null check lets an empty holder be disposed without error; the direct cast below
      // requires the mapper type to implement IDisposable.
      if (m_handle != null) {
        handle = m_handle;
        if (handle != null) {
          ((System.IDisposable) handle).Dispose();
        }
      }
    }
    /// <summary>
    /// True while an object is stored, even one already disposed, because Dispose does not clear
    /// m_handle.
    /// </summary>
    private bool valid() {
      return m_handle != null;
    }
    /// <summary>
    /// Only the disposing path releases the held object; no finalizer is declared here, so nothing
    /// in this class calls this with false.
    /// </summary>
    protected virtual void Dispose(bool disposing)
    {
      if (disposing) {
        DisposeHandle();
      }
    }
    /// <summary>
    /// m_handle is not cleared here, so GetHandle still returns the object after it has been
    /// disposed.
    /// </summary>
    public void Dispose()
    {
      Dispose(true);
      // Standard dispose-pattern step; it matters only if the runtime type of this holder has a
      // finalizer.
      System.GC.SuppressFinalize(this);
    }
    /// <summary>
    /// Stores _ptr itself, not a copy, and takes ownership of it; passing null yields an empty
    /// holder.
    /// </summary>
    public SensorMapperHandle(Selmetra.Thermography.IRImage.IRSensor2IRBitmapCoordinatesMapper _ptr)
    {
      m_handle = _ptr;
    }
    /// <summary>
    /// Returns the held reference; ownership stays with the holder.
    /// </summary>
    public Selmetra.Thermography.IRImage.IRSensor2IRBitmapCoordinatesMapper GetHandle()
    {
      return m_handle;
    }
    /// <summary>
    /// Same as reset(null): disposes any held mapper and leaves the holder empty.
    /// </summary>
    public void reset()
    {
      reset(null);
    }
    public void reset(Selmetra.Thermography.IRImage.IRSensor2IRBitmapCoordinatesMapper _new_ptr)
    {
      Selmetra.Thermography.IRImage.IRSensor2IRBitmapCoordinatesMapper oldHandle;
      oldHandle = m_handle;
      // Reference comparison makes reset with the currently held object a no-op, so it is not
      // disposed while still stored. Trace: holding A, reset(A) keeps A alive; reset(B) disposes
      // A, then stores B; reset() disposes B and leaves null.
      if (!object.ReferenceEquals(oldHandle, _new_ptr)) {
        if (oldHandle != null) {
          var toDispose = oldHandle;
          if (toDispose != null) {
            ((System.IDisposable) toDispose).Dispose();
          }
        }
        // Assigned only after the old object's Dispose returns; if that call throws, m_handle
        // still refers to the old object and _new_ptr is not stored.
        m_handle = _new_ptr;
      }
    }
  }
  /// <summary>
  /// Same ownership rules for a blending-level object; there is no parameterless constructor, so an
  /// empty holder comes from passing null or calling reset().
  /// </summary>
  internal class BlendingLevelHandle : System.IDisposable
  {
    private Selmetra.Thermography.IRImage.BlendingLevel m_handle;
    public Selmetra.Thermography.IRImage.BlendingLevel GetHandle()
    {
      return m_handle;
    }
    public void reset(Selmetra.Thermography.IRImage.BlendingLevel _new_ptr)
    {
      Selmetra.Thermography.IRImage.BlendingLevel oldHandle;
      oldHandle = m_handle;
      // ReferenceEquals ignores any overloaded equality, so a different instance with equal
      // contents still counts as new and the old one is disposed.
      if (!object.ReferenceEquals(oldHandle, _new_ptr)) {
        if (oldHandle != null) {
          var toDispose = oldHandle;
          if (toDispose != null) {
            ((System.IDisposable) toDispose).Dispose();
          }
        }
        m_handle = _new_ptr;
      }
    }
    /// <summary>
    /// Reaches IDisposable by a direct cast, so the blending-level type must implement it.
    /// </summary>
    private void DisposeHandle()
    {
      Selmetra.Thermography.IRImage.BlendingLevel handle;
      if (m_handle != null) {
        handle = m_handle;
        if (handle != null) {
          ((System.IDisposable) handle).Dispose();
        }
      }
    }
    private bool valid() {
      return m_handle != null;
    }
    protected virtual void Dispose(bool disposing)
    {
      if (disposing) {
        DisposeHandle();
      }
    }
    public void Dispose()
    {
      Dispose(true);
      System.GC.SuppressFinalize(this);
    }
    public BlendingLevelHandle(Selmetra.Thermography.IRImage.BlendingLevel _ptr)
    {
      m_handle = _ptr;
    }
    /// <summary>
    /// Disposes the held object, if any, and leaves the holder empty.
    /// </summary>
    public void reset()
    {
      reset(null);
    }
  }
  /// <summary>
  /// Holds an interface reference; disposal goes through an as-cast, so an implementation without
  /// IDisposable is released from the holder without being disposed.
  /// </summary>
  internal class UpgradedFeaturesHandle : System.IDisposable
  {
    private Selmetra.Thermography.IRData.IUpgradedFeaturesData m_handle;
    private void DisposeHandle()
    {
      System.IDisposable disposable;
      if (m_handle != null) {
        // A null result from the as-cast means the object is not disposable, and the Dispose call
        // is skipped.
        disposable = m_handle as System.IDisposable;
        if (disposable != null) {
          disposable.Dispose();
        }
      }
    }
    private bool valid() {
      return m_handle != null;
    }
    protected virtual void Dispose(bool disposing)
    {
      if (disposing) {
        DisposeHandle();
      }
    }
    public void Dispose()
    {
      Dispose(true);
      System.GC.SuppressFinalize(this);
    }
    /// <summary>
    /// Starts empty; the first reset(ptr) stores ptr without disposing anything.
    /// </summary>
    public UpgradedFeaturesHandle()
    {
      m_handle = null;
    }
    public Selmetra.Thermography.IRData.IUpgradedFeaturesData GetHandle()
    {
      return m_handle;
    }
    /// <summary>
    /// Returns the same reference as GetHandle, with no ownership transfer.
    /// </summary>
    public Selmetra.Thermography.IRData.IUpgradedFeaturesData op_MemberSelection()
    {
      return m_handle;
    }
    public void reset()
    {
      reset(null);
    }
    public void reset(Selmetra.Thermography.IRData.IUpgradedFeaturesData _new_ptr)
    {
      Selmetra.Thermography.IRData.IUpgradedFeaturesData oldHandle;
      oldHandle = m_handle;
      // With interface-typed operands, != compares references, matching the ReferenceEquals checks
      // in the class-typed holders.
      if (oldHandle != _new_ptr) {
        if (oldHandle != null) {
          System.IDisposable disposable = oldHandle as System.IDisposable;
          if (disposable != null) {
            disposable.Dispose();
          }
        }
        m_handle = _new_ptr;
      }
    }
    /// <summary>
    /// Takes ownership of _ptr; it is disposed later only if it implements IDisposable.
    /// </summary>
    public UpgradedFeaturesHandle(Selmetra.Thermography.IRData.IUpgradedFeaturesData _ptr)
    {
      m_handle = _ptr;
    }
  }
  /// <summary>
  /// Camera-info holder with the same as-cast disposal and reset rules as UpgradedFeaturesHandle.
  /// </summary>
  internal class CameraInfoHandle4 : System.IDisposable
  {
    private Selmetra.Thermography.IRData.IIRCameraInfo2 m_handle;
    public Selmetra.Thermography.IRData.IIRCameraInfo2 GetHandle()
    {
      return m_handle;
    }
    /// <summary>
    /// Gives the held camera-info reference, exactly as GetHandle does.
    /// </summary>
    public Selmetra.Thermography.IRData.IIRCameraInfo2 op_MemberSelection()
    {
      return m_handle;
    }
    private void DisposeHandle()
    {
      System.IDisposable disposable;
      if (m_handle != null) {
        disposable = m_handle as System.IDisposable;
        if (disposable != null) {
          disposable.Dispose();
        }
      }
    }
    private bool valid() {
      return m_handle != null;
    }
    protected virtual void Dispose(bool disposing)
    {
      if (disposing) {
        DisposeHandle();
      }
    }
    public void Dispose()
    {
      Dispose(true);
      System.GC.SuppressFinalize(this);
    }
    public CameraInfoHandle4()
    {
      m_handle = null;
    }
    public void reset()
    {
      reset(null);
    }
    public void reset(Selmetra.Thermography.IRData.IIRCameraInfo2 _new_ptr)
    {
      Selmetra.Thermography.IRData.IIRCameraInfo2 oldHandle;
      oldHandle = m_handle;
      // Passing the currently held object leaves it stored and undisposed.
      if (oldHandle != _new_ptr) {
        if (oldHandle != null) {
          System.IDisposable disposable = oldHandle as System.IDisposable;
          if (disposable != null) {
            disposable.Dispose();
          }
        }
        // After a reset(), m_handle is null and a later Dispose does nothing.
        m_handle = _new_ptr;
      }
    }
    public CameraInfoHandle4(Selmetra.Thermography.IRData.IIRCameraInfo2 _ptr)
    {
      m_handle = _ptr;
    }
  }
  /// <summary>
  /// Image-info holder with the same as-cast disposal rules; it can start empty.
  /// </summary>
  internal class ImageInfoHandle2 : System.IDisposable
  {
    private Selmetra.Thermography.IRData.IIRImageInfo m_handle;
    /// <summary>
    /// Returns the held image-info reference or null, without passing ownership.
    /// </summary>
    public Selmetra.Thermography.IRData.IIRImageInfo op_MemberSelection()
    {
      return m_handle;
    }
    private void DisposeHandle()
    {
      System.IDisposable disposable;
      if (m_handle != null) {
        disposable = m_handle as System.IDisposable;
        if (disposable != null) {
          disposable.Dispose();
        }
      }
    }
    private bool valid() {
      return m_handle != null;
    }
    protected virtual void Dispose(bool disposing)
    {
      if (disposing) {
        DisposeHandle();
      }
    }
    public void Dispose()
    {
      Dispose(true);
      System.GC.SuppressFinalize(this);
    }
    public ImageInfoHandle2()
    {
      m_handle = null;
    }
    public Selmetra.Thermography.IRData.IIRImageInfo GetHandle()
    {
      return m_handle;
    }
    public void reset()
    {
      reset(null);
    }
    public void reset(Selmetra.Thermography.IRData.IIRImageInfo _new_ptr)
    {
      Selmetra.Thermography.IRData.IIRImageInfo oldHandle;
      oldHandle = m_handle;
      // Reference comparison; the old object is disposed only when a different reference,
      // including null, is stored.
      if (oldHandle != _new_ptr) {
        if (oldHandle != null) {
          System.IDisposable disposable = oldHandle as System.IDisposable;
          if (disposable != null) {
            disposable.Dispose();
          }
        }
        m_handle = _new_ptr;
      }
    }
    public ImageInfoHandle2(Selmetra.Thermography.IRData.IIRImageInfo _ptr)
    {
      m_handle = _ptr;
    }
  }
  /// <summary>
  /// Palette-scale holder; disposal uses a direct cast, so the proxy type must implement
  /// IDisposable.
  /// </summary>
  internal class PaletteScaleHandle2 : System.IDisposable
  {
    private Selmetra.Thermography.IRData.IRPaletteScaleProxy m_handle;
    public Selmetra.Thermography.IRData.IRPaletteScaleProxy GetHandle()
    {
      return m_handle;
    }
    public void reset(Selmetra.Thermography.IRData.IRPaletteScaleProxy _new_ptr)
    {
      Selmetra.Thermography.IRData.IRPaletteScaleProxy oldHandle;
      oldHandle = m_handle;
      // Resetting to the held proxy does nothing; any other value, null included, disposes the
      // current proxy first.
      if (!object.ReferenceEquals(oldHandle, _new_ptr)) {
        if (oldHandle != null) {
          var toDispose = oldHandle;
          if (toDispose != null) {
            ((System.IDisposable) toDispose).Dispose();
          }
        }
        m_handle = _new_ptr;
      }
    }
    private void DisposeHandle()
    {
      Selmetra.Thermography.IRData.IRPaletteScaleProxy handle;
      if (m_handle != null) {
        handle = m_handle;
        // Only a non-null proxy is disposed, so disposing an empty or reset holder does nothing.
        if (handle != null) {
          ((System.IDisposable) handle).Dispose();
        }
      }
    }
    private bool valid() {
      return m_handle != null;
    }
    protected virtual void Dispose(bool disposing)
    {
      if (disposing) {
        DisposeHandle();
      }
    }
    public void Dispose()
    {
      Dispose(true);
      System.GC.SuppressFinalize(this);
    }
    /// <summary>
    /// The holder becomes the owner of _ptr; callers must not dispose it separately.
    /// </summary>
    public PaletteScaleHandle2(Selmetra.Thermography.IRData.IRPaletteScaleProxy _ptr)
    {
      m_handle = _ptr;
    }
    public Selmetra.Thermography.IRData.IRPaletteScaleProxy op_MemberSelection()
    {
      return m_handle;
    }
    public void reset()
    {
      reset(null);
    }
  }
  /// <summary>
  /// Isotherm-scale holder with the same direct-cast disposal and reset rules as
  /// PaletteScaleHandle2.
  /// </summary>
  internal class IsothermScaleHandle2 : System.IDisposable
  {
    private Selmetra.Thermography.IRData.TempIsothermScaleProxy m_handle;
    public Selmetra.Thermography.IRData.TempIsothermScaleProxy GetHandle()
    {
      return m_handle;
    }
    public void reset(Selmetra.Thermography.IRData.TempIsothermScaleProxy _new_ptr)
    {
      Selmetra.Thermography.IRData.TempIsothermScaleProxy oldHandle;
      oldHandle = m_handle;
      // ReferenceEquals keeps reset(current) from disposing the proxy that stays stored.
      if (!object.ReferenceEquals(oldHandle, _new_ptr)) {
        if (oldHandle != null) {
          var toDispose = oldHandle;
          if (toDispose != null) {
            ((System.IDisposable) toDispose).Dispose();
          }
        }
        m_handle = _new_ptr;
      }
    }
    private void DisposeHandle()
    {
      Selmetra.Thermography.IRData.TempIsothermScaleProxy handle;
      if (m_handle != null) {
        handle = m_handle;
        // Direct cast: the isotherm proxy type must implement IDisposable.
        if (handle != null) {
          ((System.IDisposable) handle).Dispose();
        }
      }
    }
    private bool valid() {
      return m_handle != null;
    }
    protected virtual void Dispose(bool disposing)
    {
      if (disposing) {
        DisposeHandle();
      }
    }
    public void Dispose()
    {
      Dispose(true);
      System.GC.SuppressFinalize(this);
    }
    /// <summary>
    /// Wraps _ptr without copying; null gives an empty holder.
    /// </summary>
    public IsothermScaleHandle2(Selmetra.Thermography.IRData.TempIsothermScaleProxy _ptr)
    {
      m_handle = _ptr;
    }
    public Selmetra.Thermography.IRData.TempIsothermScaleProxy op_MemberSelection()
    {
      return m_handle;
    }
    public void reset()
    {
      reset(null);
    }
  }
  /// <summary>
  /// Alarm-scale holder, disposed through a direct cast like the other scale-proxy holders.
  /// </summary>
  internal class AlarmScaleHandle : System.IDisposable
  {
    private Selmetra.Thermography.IRData.TempAlarmScaleProxy m_handle;
    public Selmetra.Thermography.IRData.TempAlarmScaleProxy GetHandle()
    {
      return m_handle;
    }
    public void reset(Selmetra.Thermography.IRData.TempAlarmScaleProxy _new_ptr)
    {
      Selmetra.Thermography.IRData.TempAlarmScaleProxy oldHandle;
      oldHandle = m_handle;
      // The old proxy is disposed before the new one is stored, so two different proxies are never
      // held at once.
      if (!object.ReferenceEquals(oldHandle, _new_ptr)) {
        if (oldHandle != null) {
          var toDispose = oldHandle;
          if (toDispose != null) {
            ((System.IDisposable) toDispose).Dispose();
          }
        }
        m_handle = _new_ptr;
      }
    }
    private void DisposeHandle()
    {
      Selmetra.Thermography.IRData.TempAlarmScaleProxy handle;
      if (m_handle != null) {
        handle = m_handle;
        // Disposal uses a direct cast, so the alarm proxy type must implement IDisposable.
        if (handle != null) {
          ((System.IDisposable) handle).Dispose();
        }
      }
    }
    private bool valid() {
      return m_handle != null;
    }
    protected virtual void Dispose(bool disposing)
    {
      if (disposing) {
        DisposeHandle();
      }
    }
    public void Dispose()
    {
      Dispose(true);
      System.GC.SuppressFinalize(this);
    }
    public AlarmScaleHandle(Selmetra.Thermography.IRData.TempAlarmScaleProxy _ptr)
    {
      m_handle = _ptr;
    }
    public Selmetra.Thermography.IRData.TempAlarmScaleProxy op_MemberSelection()
    {
      return m_handle;
    }
    /// <summary>
    /// Empties the holder after disposing any held alarm proxy.
    /// </summary>
    public void reset()
    {
      reset(null);
    }
  }
  /// <summary>
  /// Class-typed like the scale holders but disposed through an as-cast, so a field-of-view object
  /// without IDisposable is simply dropped.
  /// </summary>
  internal class SensorFovHandle : System.IDisposable
  {
    private Selmetra.Thermography.IRImage.SensorFOV m_handle;
    private void DisposeHandle()
    {
      System.IDisposable disposable;
      if (m_handle != null) {
        // A failed as-cast yields null, and the Dispose call is skipped.
        disposable = m_handle as System.IDisposable;
        if (disposable != null) {
          disposable.Dispose();
        }
      }
    }
    private bool valid() {
      return m_handle != null;
    }
    protected virtual void Dispose(bool disposing)
    {
      if (disposing) {
        DisposeHandle();
      }
    }
    public void Dispose()
    {
      Dispose(true);
      System.GC.SuppressFinalize(this);
    }
    /// <summary>
    /// Takes ownership of _ptr; this holder has no parameterless constructor.
    /// </summary>
    public SensorFovHandle(Selmetra.Thermography.IRImage.SensorFOV _ptr)
    {
      m_handle = _ptr;
    }
    public Selmetra.Thermography.IRImage.SensorFOV GetHandle()
    {
      return m_handle;
    }
    public void reset()
    {
      reset(null);
    }
    public void reset(Selmetra.Thermography.IRImage.SensorFOV _new_ptr)
    {
      Selmetra.Thermography.IRImage.SensorFOV oldHandle;
      oldHandle = m_handle;
      // The same reference leaves the field of view stored; a different one disposes the old
      // object, if it is disposable, before storing.
      if (!object.ReferenceEquals(oldHandle, _new_ptr)) {
        if (oldHandle != null) {
          System.IDisposable disposable = oldHandle as System.IDisposable;
          if (disposable != null) {
            disposable.Dispose();
          }
        }
        m_handle = _new_ptr;
      }
    }
  }
}
