/*
 * Wraps single object references in disposable holders so callers can control when those objects
 * are disposed. Each holder keeps one private field: reset swaps in a new reference, release hands
 * the reference out and clears the field, and Dispose runs ReleaseHandle. The holders for
 * ControlImageGladiator, ControlImageFlexCam, ImageAttributes and IRImageBase dispose the object
 * they hold. The BitmapData and int[] holders only keep or drop a reference.
 */
using System;
using System.Drawing.Imaging;

using Selmetra.Thermography.IRAccess1;
using Selmetra.Thermography.IRImage;

namespace ClrMarshal
{
	/// <summary>
	/// Does not own what it holds: reset only swaps the reference and ReleaseHandle is empty, so
	/// disposing this holder leaves the BitmapData untouched and releasing it stays with whoever
	/// obtained it.
	/// </summary>
	internal class BitmapDataHandle : IDisposable
	{
		private BitmapData m_handle;

		public BitmapDataHandle(BitmapData _ptr) { m_handle = _ptr; }
		public BitmapDataHandle() { m_handle = null; }

		public BitmapData get() { return m_handle; }
		public BitmapData op_MemberSelection() { return m_handle; }

		public void reset() { reset(null); }
		/// <summary>
		/// Casting both sides to object compares references and skips any overloaded equality, so
		/// resetting to the same instance does nothing.
		/// </summary>
		public void reset(BitmapData _new_ptr) { if ((object)m_handle != (object)_new_ptr) { m_handle = _new_ptr; } }

		private void ReleaseHandle() { }
		private bool valid() { return m_handle != null; }

		///BEGIN: CLR Disposable pattern
		protected virtual void Dispose(bool disposing)
		{
			if (disposing)
			{
				ReleaseHandle();
			}
		}
		public void Dispose() { Dispose(true); GC.SuppressFinalize(this); }
		///END: CLR Disposable pattern
	}

	internal class ControlImageGladiatorHandle : IDisposable
	{
		private ControlImageGladiator m_handle;

		public ControlImageGladiatorHandle() { m_handle = null; }
		public ControlImageGladiator get() { return m_handle; }

		/// <summary>
		/// The old object is disposed before the new one is stored. Passing the instance already
		/// held is a no-op, so it is not disposed while still in use. For example, reset(a) then
		/// reset(b) disposes a, and calling reset(b) again changes nothing.
		/// </summary>
		public void reset(ControlImageGladiator _new_ptr) { if ((object)m_handle != (object)_new_ptr) { if (m_handle != null) { ((IDisposable)m_handle).Dispose(); } m_handle = _new_ptr; } }
		/// <summary>
		/// Clearing the field hands ownership to the caller, so a later reset or Dispose on this
		/// holder will not dispose the returned object.
		/// </summary>
		public ControlImageGladiator release() { ControlImageGladiator tmp = m_handle; m_handle = null; return tmp; }
		private void ReleaseHandle() { if (m_handle != null) { ((IDisposable)m_handle).Dispose(); } }
		private bool valid() { return m_handle != null; }

		///BEGIN: CLR Disposable pattern
		protected virtual void Dispose(bool disposing)
		{
			if (disposing)
			{
				ReleaseHandle();
			}
		}
		public void Dispose() { Dispose(true); GC.SuppressFinalize(this); }
		///END: CLR Disposable pattern
	}

	internal class ControlImageFlexCamHandle : IDisposable
	{
		private ControlImageFlexCam m_handle;

		public ControlImageFlexCamHandle() { m_handle = null; }
		public ControlImageFlexCam get() { return m_handle; }

		public void reset(ControlImageFlexCam _new_ptr) { if ((object)m_handle != (object)_new_ptr) { if (m_handle != null) { ((IDisposable)m_handle).Dispose(); } m_handle = _new_ptr; } }
		public ControlImageFlexCam release() { ControlImageFlexCam tmp = m_handle; m_handle = null; return tmp; }
		private void ReleaseHandle() { if (m_handle != null) { ((IDisposable)m_handle).Dispose(); } }
		private bool valid() { return m_handle != null; }

		///BEGIN: CLR Disposable pattern
		protected virtual void Dispose(bool disposing)
		{
			if (disposing)
			{
				ReleaseHandle();
			}
		}
		public void Dispose() { Dispose(true); GC.SuppressFinalize(this); }
		///END: CLR Disposable pattern
	}

	internal class IntArrayHandle : IDisposable
	{
		private int[] m_handle;

		public IntArrayHandle() { m_handle = null; }
		public int[] get() { return m_handle; }

		/// <summary>
		/// An int[] is not IDisposable, so replacing or releasing it only drops the reference and
		/// leaves the array to the garbage collector.
		/// </summary>
		public void reset(int[] _new_ptr) { if (m_handle != _new_ptr) { if (m_handle != null) { m_handle = null; } m_handle = _new_ptr; } }
		private void ReleaseHandle() { if (m_handle != null) { m_handle = null; } }
		private bool valid() { return m_handle != null; }

		///BEGIN: CLR Disposable pattern
		protected virtual void Dispose(bool disposing)
		{
			if (disposing)
			{
				ReleaseHandle();
			}
		}
		public void Dispose() { Dispose(true); GC.SuppressFinalize(this); }
		///END: CLR Disposable pattern
	}

	internal class ImageAttributesHandle : IDisposable
	{
		private ImageAttributes m_handle;

		public ImageAttributesHandle() { m_handle = null; }
		private void ReleaseHandle() { if (m_handle != null) { ((IDisposable)m_handle).Dispose(); } }
		private bool valid() { return m_handle != null; }

		///BEGIN: CLR Disposable pattern
		protected virtual void Dispose(bool disposing)
		{
			if (disposing)
			{
				ReleaseHandle();
			}
		}
		public void Dispose() { Dispose(true); GC.SuppressFinalize(this); }
		///END: CLR Disposable pattern
	}

	internal class IRImageBaseHandle : IDisposable
	{
		private IRImageBase m_handle;

		public IRImageBaseHandle() { m_handle = null; }
		/// <summary>
		/// Works like the other owning holders: the previous IRImageBase is disposed before the new
		/// one is stored, and the same instance is left alone.
		/// </summary>
		public void reset(IRImageBase _new_ptr) { if ((object)m_handle != (object)_new_ptr) { if (m_handle != null) { ((IDisposable)m_handle).Dispose(); } m_handle = _new_ptr; } }
		public IRImageBase release() { IRImageBase tmp = m_handle; m_handle = null; return tmp; }
		private void ReleaseHandle() { if (m_handle != null) { ((IDisposable)m_handle).Dispose(); } }
		private bool valid() { return m_handle != null; }

		///BEGIN: CLR Disposable pattern
		public void Dispose() { Dispose(true); GC.SuppressFinalize(this); }
		/// <summary>
		/// Only the public Dispose calls this, with true, because the class declares no finalizer.
		/// The held IRImageBase is therefore disposed only by an explicit Dispose call.
		/// </summary>
		protected virtual void Dispose(bool disposing)
		{
			if (disposing)
			{
				ReleaseHandle();
			}
		}
		///END: CLR Disposable pattern
	}
}
