/*
 * Holds at most one ImageIsothermScale and disposes it on reset or Dispose. release returns the
 * held object without disposing it and empties the holder, so the caller then owns it.
 */
using System;
using System.Runtime.ConstrainedExecution;
using System.Security.Permissions;
using System.Security;

using Selmetra.Thermography.IS2;



namespace ClrMarshal
{
	/// <summary>
	/// auto_handle - (unique_ptr analog for handles)
	/// A thin pointer holder class for reference classes that return
	/// native handles instead of other reference types.
	/// </summary>
	internal class IsothermScaleHandle : IDisposable
	{
		private ImageIsothermScale m_handle;

		public ImageIsothermScale GetScale()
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

		public IsothermScaleHandle()
		{
			m_handle = null;
		}

		public void reset(ImageIsothermScale _new_ptr)
		{
			ImageIsothermScale _old_ptr = m_handle;
			// If the object already held is passed again, nothing happens, so it is not disposed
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

		public ImageIsothermScale release()
		{
			ImageIsothermScale ret_val = m_handle;
			// Clearing the field stops a later Dispose or reset from disposing the object the
			// caller now owns.
			m_handle = null;
			return ret_val;
		}
	}
}
