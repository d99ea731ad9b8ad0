/*
 * Holds one IDisposableDataBlock and disposes it when this holder is disposed or when reset puts a
 * different block in its place. The held block is returned as is by op_MemberSelection. The block
 * is disposed only if it also implements IDisposable.
 */
using System;
using System.Runtime.CompilerServices;
using Selmetra.Thermography.LibSupport;

namespace ClrMarshal
{
	internal class AutoHandle : System.IDisposable
	{
		private IDisposableDataBlock m_handle;

		public AutoHandle(IDisposableDataBlock _ptr)
		{
			m_handle = _ptr;
		}

		[SpecialName]
		public IDisposableDataBlock op_MemberSelection()
		{
			return m_handle;
		}

		private void Release()
		{
			IDisposableDataBlock handle = m_handle;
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
			// Release runs only when disposing is true, which is the path taken by Dispose().
			if (disposing)
			{
				Release();
			}
		}

		public void Dispose()
		{
			Dispose(true);
			GC.SuppressFinalize(this);
		}

		public AutoHandle()
		{
			m_handle = null;
		}

		public void reset()
		{
			reset(null);
		}

		public void reset(IDisposableDataBlock _new_ptr)
		{
			IDisposableDataBlock handle = m_handle;
			// Passing the block already held does nothing, so it is not disposed while it is still
			// stored. reset() with no argument disposes the current block and leaves the holder
			// empty.
			if (handle != _new_ptr)
			{
				if (handle != null)
				{
					IDisposable disposable = handle as IDisposable;
					if (disposable != null)
					{
						disposable.Dispose();
					}
				}
				m_handle = _new_ptr;
			}
		}
	}
}
