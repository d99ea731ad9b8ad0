/*
 * Holds at most one MarkerSegmentList, set by the constructor or by reset, and disposes it on
 * reset or Dispose. release returns the list without disposing it and empties the holder.
 * GetLibObject and op_MemberSelection both return the held list without changing who owns it.
 */
using System;
using System.Runtime.ConstrainedExecution;
using System.Security.Permissions;
using System.Security;

using Selmetra.Thermography.LibSupport1;



namespace ClrMarshal
{
	/// <summary>
	/// auto_handle - (unique_ptr analog for handles)
	/// A thin pointer holder class for reference classes that return
	/// native handles instead of other reference types.
	/// </summary>
	internal class LibObjectHandle : IDisposable
	{
		private MarkerSegmentList m_handle;

		public MarkerSegmentList GetLibObject()
		{
			return m_handle;
		}

		public MarkerSegmentList op_MemberSelection()
		{
			return m_handle;
		}

		private void close()
		{
			if (m_handle != null)
			{
				((IDisposable)m_handle).Dispose();
			}
		}

		private bool valid()
		{
			return (m_handle != null);
		}

		protected virtual void Dispose(bool disposing)
		{
			if (disposing)
			{
				close();
			}
		}

		public void Dispose()
		{
			Dispose(true);
			GC.SuppressFinalize(this);
		}

		public LibObjectHandle(MarkerSegmentList _ptr)
		{
			m_handle = _ptr;
		}

		public LibObjectHandle()
		{
			m_handle = null;
		}

		public void reset(MarkerSegmentList _new_ptr)
		{
			MarkerSegmentList _old_ptr = m_handle;
			// If the list already held is passed again, nothing happens, so it is not disposed
			// while still stored.
			if (!ReferenceEquals(_old_ptr, _new_ptr))
			{
				if (_old_ptr != null)
				{
					((IDisposable)_old_ptr).Dispose();
				}
				m_handle = _new_ptr;
			}
		}

		public MarkerSegmentList release()
		{
			MarkerSegmentList ret_val = m_handle;
			// After this, disposing the holder leaves the returned list alone, and the caller must
			// dispose it.
			m_handle = null;
			return ret_val;
		}
	}
}
