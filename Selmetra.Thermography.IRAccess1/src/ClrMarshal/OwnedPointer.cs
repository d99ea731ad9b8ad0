/*
 * Owns one PritaraVLDataRoot: GetTarget and op_MemberSelection hand out the held object, reset
 * swaps it and disposes the object it replaces, and Dispose disposes the held object.
 */
using System;
using System.Runtime.InteropServices;

using Selmetra.Thermography.IS2;

namespace ClrMarshal
{
	internal class OwnedPointer : IDisposable
	{
		private PritaraVLDataRoot m_handle; // pointer to IS type instance

		//
		// Core functions
		//

		// constructor
		public OwnedPointer(PritaraVLDataRoot _ptr)
		{
			m_handle = _ptr;
		}

		// access
		public PritaraVLDataRoot GetTarget()
		{
			return m_handle;
		}

		public PritaraVLDataRoot op_MemberSelection()
		{
			return m_handle;
		}

		private void DisposeTarget()
		{
			if(this.valid())
			{
				PritaraVLDataRoot referent = m_handle;
				if(referent != null)
					((IDisposable)referent).Dispose();
			}
		}

		[return:MarshalAs(UnmanagedType.U1)]
		private bool valid()
		{
			return m_handle != null;
		}

		protected virtual void Dispose([MarshalAs(UnmanagedType.U1)] bool disposing)
		{
			if(disposing)
			{
				DisposeTarget();
			}
		}

		public void Dispose()
		{
			Dispose(true);
			GC.SuppressFinalize(this);
		}

		//
		// Additional functional
		//

		public void reset()
		{
			reset(null);
		}

		/// <summary>
		/// Passing the instance already held does nothing, so an object is not disposed while it
		/// stays stored; a different object, or null, first disposes the old one and then stores
		/// the new one.
		/// </summary>
		public void reset(PritaraVLDataRoot _new_ptr)
		{
			PritaraVLDataRoot stored = m_handle;
			if(stored != _new_ptr)
			{
				if(stored != null)
				{
					PritaraVLDataRoot referent = stored;
					((IDisposable)referent).Dispose();	// call disposer only
				}
				m_handle = _new_ptr;
			}
		}
	}
}
