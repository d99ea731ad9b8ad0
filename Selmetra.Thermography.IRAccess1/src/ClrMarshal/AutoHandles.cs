/*
 * Owning wrappers for five loader-side objects: each handle holds one reference and disposes it
 * when the handle is disposed or when reset replaces it with a different object. reset disposes
 * the old object before storing the new one. LoaderHandle also has release, which hands the object
 * out without disposing it, and a constructor that takes over another handle's object and leaves
 * that handle empty. None of the classes has a finalizer, so the held object is disposed only
 * through Dispose() or reset. Target and the Get methods return the held object without changing
 * ownership.
 */
using System;
using Selmetra.Thermography.IRAccess1;
using Selmetra.Thermography.IRData;
using Selmetra.Thermography.IRImage;
using Selmetra.Thermography.IS2;

namespace ClrMarshal
{
	internal class LoaderHandle : IDisposable
	{
		/// <summary>
		/// The owned loader; null when the handle is empty, or after release or the moving
		/// constructor has given it away.
		/// </summary>
		private IS2Loader m_handle;

		/// <summary>
		/// Moves ownership: right is emptied so that disposing it later does not dispose the loader
		/// now held here; a null right throws NullReferenceException.
		/// </summary>
		public LoaderHandle(LoaderHandle right)
		{
			IS2Loader handle = right.m_handle;
			right.m_handle = null;
			m_handle = handle;
		}

		/// <summary>
		/// Takes ownership of ptr; passing null gives an empty handle.
		/// </summary>
		public LoaderHandle(IS2Loader ptr)
		{
			m_handle = ptr;
		}

		public LoaderHandle()
		{
			m_handle = null;
		}

		public IS2Loader GetLoader()
		{
			return m_handle;
		}

		/// <summary>
		/// Same as GetLoader; neither call transfers ownership.
		/// </summary>
		public IS2Loader Target()
		{
			return m_handle;
		}

		/// <summary>
		/// Gives up ownership without disposing: the caller becomes responsible for the returned
		/// loader, and the handle is left empty.
		/// </summary>
		public IS2Loader release()
		{
			IS2Loader handle = m_handle;
			m_handle = null;
			return handle;
		}

		/// <summary>
		/// Disposes any held loader and leaves the handle empty.
		/// </summary>
		public void reset()
		{
			reset(null);
		}

		public void reset(IS2Loader newPtr)
		{
			IS2Loader handle = m_handle;
			// The reference check stops a handle from disposing the very object it is told to
			// keep, so reset(x) while already holding x does nothing.
			if (!ReferenceEquals(handle, newPtr))
			{
				if (handle != null)
				{
					((IDisposable)handle).Dispose();
				}
				m_handle = newPtr;
			}
		}

		private void ReleaseHandle()
		{
			IS2Loader handle = m_handle;
			if (handle != null)
			{
				((IDisposable)handle).Dispose();
			}
		}

		private bool valid()
		{
			return m_handle != null;
		}

		/// <summary>
		/// Only the disposing path releases the object; Dispose(false) does nothing.
		/// </summary>
		protected virtual void Dispose(bool disposing)
		{
			if (disposing)
			{
				ReleaseHandle();
			}
		}

		public void Dispose()
		{
			Dispose(true);
			GC.SuppressFinalize(this);
		}
	}

	internal class MeterDataHandle : IDisposable
	{
		/// <summary>
		/// May hold an object that does not implement IDisposable; such an object is dropped
		/// without any cleanup.
		/// </summary>
		private IFWCSData m_handle;

		public MeterDataHandle()
		{
			m_handle = null;
		}

		public MeterDataHandle(IFWCSData ptr)
		{
			m_handle = ptr;
		}

		public IFWCSData GetHandle()
		{
			return m_handle;
		}

		public IFWCSData Target()
		{
			return m_handle;
		}

		/// <summary>
		/// Same swap rule as LoaderHandle.reset; there is no parameterless reset here, so pass null
		/// to empty the handle.
		/// </summary>
		public void reset(IFWCSData newPtr)
		{
			IFWCSData handle = m_handle;
			if (!ReferenceEquals(handle, newPtr))
			{
				if (handle != null)
				{
					// The as-cast lets non-disposable meter data through without an exception,
					// unlike the direct casts in the other handles.
					IDisposable disposable = handle as IDisposable;
					if (disposable != null)
					{
						disposable.Dispose();
					}
				}
				m_handle = newPtr;
			}
		}

		private void ReleaseHandle()
		{
			IFWCSData handle = m_handle;
			if (handle != null)
			{
				IDisposable disposable = handle as IDisposable;
				if (disposable != null)
				{
					disposable.Dispose();
				}
			}
		}

		private bool valid()
		{
			return m_handle != null;
		}

		protected virtual void Dispose(bool disposing)
		{
			if (disposing)
			{
				ReleaseHandle();
			}
		}

		public void Dispose()
		{
			Dispose(true);
			GC.SuppressFinalize(this);
		}
	}

	/// <summary>
	/// Same ownership rules as LoaderHandle, but with no empty constructor, no moving constructor
	/// and no release, so the held object can only be disposed or replaced.
	/// </summary>
	internal class SensorHandle : IDisposable
	{
		private IRSensor m_handle;

		public SensorHandle(IRSensor ptr)
		{
			m_handle = ptr;
		}

		public IRSensor GetHandle()
		{
			return m_handle;
		}

		public IRSensor Target()
		{
			return m_handle;
		}

		public void reset()
		{
			reset(null);
		}

		public void reset(IRSensor newPtr)
		{
			IRSensor handle = m_handle;
			if (!ReferenceEquals(handle, newPtr))
			{
				if (handle != null)
				{
					((IDisposable)handle).Dispose();
				}
				m_handle = newPtr;
			}
		}

		private void ReleaseHandle()
		{
			IRSensor handle = m_handle;
			if (handle != null)
			{
				((IDisposable)handle).Dispose();
			}
		}

		private bool valid()
		{
			return m_handle != null;
		}

		protected virtual void Dispose(bool disposing)
		{
			if (disposing)
			{
				ReleaseHandle();
			}
		}

		public void Dispose()
		{
			Dispose(true);
			GC.SuppressFinalize(this);
		}
	}

	internal class ControlImageHandle : IDisposable
	{
		private ControlImage m_handle;

		public ControlImageHandle(ControlImage ptr)
		{
			m_handle = ptr;
		}

		public ControlImage GetHandle()
		{
			return m_handle;
		}

		public ControlImage Target()
		{
			return m_handle;
		}

		public void reset()
		{
			reset(null);
		}

		public void reset(ControlImage newPtr)
		{
			ControlImage handle = m_handle;
			if (!ReferenceEquals(handle, newPtr))
			{
				if (handle != null)
				{
					((IDisposable)handle).Dispose();
				}
				m_handle = newPtr;
			}
		}

		private void ReleaseHandle()
		{
			ControlImage handle = m_handle;
			if (handle != null)
			{
				((IDisposable)handle).Dispose();
			}
		}

		private bool valid()
		{
			return m_handle != null;
		}

		protected virtual void Dispose(bool disposing)
		{
			if (disposing)
			{
				ReleaseHandle();
			}
		}

		public void Dispose()
		{
			Dispose(true);
			GC.SuppressFinalize(this);
		}
	}

	internal class TCMapperHandle : IDisposable
	{
		private TCMapper m_handle;

		public TCMapperHandle(TCMapper ptr)
		{
			m_handle = ptr;
		}

		public TCMapper GetHandle()
		{
			return m_handle;
		}

		public TCMapper Target()
		{
			return m_handle;
		}

		public void reset()
		{
			reset(null);
		}

		public void reset(TCMapper newPtr)
		{
			TCMapper handle = m_handle;
			if (!ReferenceEquals(handle, newPtr))
			{
				if (handle != null)
				{
					((IDisposable)handle).Dispose();
				}
				m_handle = newPtr;
			}
		}

		private void ReleaseHandle()
		{
			TCMapper handle = m_handle;
			if (handle != null)
			{
				((IDisposable)handle).Dispose();
			}
		}

		private bool valid()
		{
			return m_handle != null;
		}

		protected virtual void Dispose(bool disposing)
		{
			if (disposing)
			{
				ReleaseHandle();
			}
		}

		public void Dispose()
		{
			Dispose(true);
			GC.SuppressFinalize(this);
		}
	}
}
