/*
 * Owns one RomulusCalDataRoot and disposes it when it is replaced or when the wrapper is disposed;
 * get and op_MemberSelection hand out the held object while the wrapper keeps ownership.
 */
using System;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using System.Runtime.Versioning;
using Selmetra.Thermography.IS2;

namespace ClrMarshal
{
	internal class ScopedHandle : IDisposable
	{
		private void ReleaseHandle()
		{
			RomulusCalDataRoot handle = this.m_handle;
			if (handle != null)
			{
				((IDisposable)handle).Dispose();
			}
		}

		public ScopedHandle(RomulusCalDataRoot _ptr)
		{
			this.m_handle = _ptr;
		}

		public RomulusCalDataRoot get()
		{
			return this.m_handle;
		}

		/// <summary>
		/// Only the explicit Dispose path releases the held object; with disposing false nothing is
		/// touched.
		/// </summary>
		protected virtual void Dispose([MarshalAs(UnmanagedType.U1)] bool disposing)
		{
			if (disposing)
			{
				this.ReleaseHandle();
			}
		}

		public void Dispose()
		{
			this.Dispose(true);
			GC.SuppressFinalize(this);
		}

		public RomulusCalDataRoot op_MemberSelection()
		{
			return this.m_handle;
		}

		public void reset(RomulusCalDataRoot _new_ptr)
		{
			RomulusCalDataRoot oldHandle = this.m_handle;
			// Passing the object already held does nothing, so reset never disposes the object it
			// is about to keep.
			if (oldHandle != _new_ptr)
			{
				if (oldHandle != null)
				{
					((IDisposable)oldHandle).Dispose();
				}
				this.m_handle = _new_ptr;
			}
		}

		private RomulusCalDataRoot m_handle;
	}
}
