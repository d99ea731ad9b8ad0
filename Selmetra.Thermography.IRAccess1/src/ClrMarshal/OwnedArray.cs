/*
 * Holds one double array reference that callers fetch with GetBuffer and swap with reset;
 * resetting or disposing only drops the reference, and nothing is released beyond that.
 */
using System;
using System.Runtime.InteropServices;

namespace ClrMarshal
{
	internal class OwnedArray : IDisposable
	{
		private double[] m_handle;

		public OwnedArray()
		{
			m_handle = null;
		}

		// access
		public double[] GetBuffer()
		{
			return m_handle;
		}

		private void ReleaseBuffer()
		{
			if(this.valid())
			{
				m_handle = null;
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
				ReleaseBuffer();
			}
		}

		public void Dispose()
		{
			Dispose(true);
			GC.SuppressFinalize(this);
		}

		/// <summary>
		/// Passing the array already held does nothing; passing null, as reset() does, empties the
		/// holder.
		/// </summary>
		public void reset(double[] _new_ptr)
		{
			double[] stored = m_handle;
			if(stored != _new_ptr)
			{
				if(stored != null)
				{
					m_handle = null;
				}
				m_handle = _new_ptr;
			}
		}

		public void reset()
		{
			reset(null);
		}
	}
}
