using Selmetra.Thermography.IS2;
using System;
using System.Runtime.InteropServices;

namespace ClrMarshal
{
	/// <summary>
	/// Owns one NemesisVLDataRoot and disposes it when this handle is disposed or reset; a null
	/// handle is allowed and means nothing is loaded.
	/// </summary>
	internal class NemesisVLDataHandle : IDisposable
	{
		// managed pointer to the wrapped object
		private NemesisVLDataRoot m_handle;

		public NemesisVLDataHandle(NemesisVLDataRoot ptr)
		{
			m_handle = ptr;
		}

		// returns the managed pointer to the object.
		public NemesisVLDataRoot GetHandle()
		{
			return m_handle;
		}

		public NemesisVLDataRoot op_MemberSelection()
		{
			return m_handle;
		}

		/// <summary>
		/// Disposes the wrapped object but keeps the reference, so GetHandle still returns it
		/// afterwards.
		/// </summary>
		private void DisposeHandle()
		{
			NemesisVLDataRoot handle = m_handle;
			if (handle != null)
			{
				((IDisposable)handle).Dispose();
			}
		}

		[return: MarshalAs(UnmanagedType.U1)]
		private bool valid()
		{
			return m_handle != null;
		}

		/// <summary>
		/// Only the disposing path releases the wrapped object; there is no finalizer here, so
		/// nothing is released on the false path.
		/// </summary>
		protected virtual void Dispose([MarshalAs(UnmanagedType.U1)] bool disposing)
		{
			if (disposing)
			{
				DisposeHandle();
			}
		}

		public void Dispose()
		{
			Dispose(true);
			GC.SuppressFinalize(this);
		}

		// destroys the object this class owns and uses the new pointer instead.
		public void reset(NemesisVLDataRoot newPtr)
		{
			NemesisVLDataRoot handle = m_handle;
			// if the pointers are the same, do nothing.
			if ((object)handle != (object)newPtr)
			{
				// if the existing pointer isn't null, release that resource
				if (handle != null)
				{
					((IDisposable)handle).Dispose();
				}
				m_handle = newPtr;
			}
		}
	}
}
