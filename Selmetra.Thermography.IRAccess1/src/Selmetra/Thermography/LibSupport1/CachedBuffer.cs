/*
 * Wraps one unmanaged buffer that is either reclaimed from a LargeBuffersCache by cookie or
 * freshly allocated through MemoryBlock. On Dispose the buffer goes back to that cache, and the
 * new cookie is written into the shared CachedBufferCookie. A later CachedBuffer built with the
 * same cookie object can therefore reuse the memory. If the cache refuses the buffer, the memory
 * is freed instead. IsNewlyAllocated tells the caller whether the memory came from a new
 * allocation rather than from the cache.
 */
using ClrMarshal;
using System;
using System.Runtime.InteropServices;

namespace Selmetra.Thermography.LibSupport1
{
	internal class CachedBuffer : IDisposable
	{
		private LargeBuffersCache _bufferCache;

		private BufferInfo _bufferInfo;

		private bool _newlyAllocated;

		private CachedBufferCookie _bufferCookie;

		/// <summary>
		/// Moves the buffer rather than copying it. other is emptied, so its Dispose finds a null
		/// pointer and neither returns nor frees the memory a second time. The cookie object is
		/// shared, not duplicated.
		/// </summary>
		public CachedBuffer(CachedBuffer other)
		{
			unsafe
			{
				_bufferCache = other._bufferCache;
				_newlyAllocated = other._newlyAllocated;
				_bufferCookie = other._bufferCookie;
				_bufferInfo.pBuffer = other._bufferInfo.pBuffer;
				_bufferInfo.bufferSize = other._bufferInfo.bufferSize;
				other._bufferInfo.pBuffer = null;
				other._bufferInfo.bufferSize = 0;
				other._bufferCookie = null;
				other._newlyAllocated = false;
				other._bufferCache = null;
			}
		}

		public CachedBuffer(LargeBuffersCache bufferCache, int bufferSizeBytes, CachedBufferCookie bufferCookie)
		{
			_newlyAllocated = false;
			_bufferCache = bufferCache;
			_bufferCookie = bufferCookie;
			unsafe
			{
				_bufferInfo.pBuffer = null;
				_bufferInfo.bufferSize = bufferSizeBytes;
			}
			// A non-zero cookie names a buffer parked in the cache. The cookie is reset to 0
			// whether or not the cache still had the buffer, so it cannot be redeemed again.
			long cookieValue = bufferCookie._cookieValue;
			if (cookieValue != 0L)
			{
				if (!bufferCache.RemoveBuffer(cookieValue, ref _bufferInfo))
				{
					unsafe
					{
						_bufferInfo.pBuffer = null;
						_bufferInfo.bufferSize = bufferSizeBytes;
					}
				}
				_bufferCookie._cookieValue = 0L;
			}
			unsafe
			{
				// Reached when there was no cookie or the cache no longer held the buffer, so
				// bufferSizeBytes is allocated. ReleaseOwnership runs before the MemoryBlockHandle
				// is disposed in finally, because the raw pointer is kept after that. If GetBlock
				// returns null, pBuffer stays null and IsNewlyAllocated stays false.
				if (_bufferInfo.pBuffer == null)
				{
					MemoryBlockHandle memoryBlock = new MemoryBlockHandle(MemoryBlock.New((uint)bufferSizeBytes));
					try
					{
						if (memoryBlock.GetBlock() != null)
						{
							_newlyAllocated = true;
							_bufferInfo.pBuffer = memoryBlock.op_MemberSelection().GetMemoryPtrDirect();
							_bufferInfo.bufferSize = bufferSizeBytes;
							memoryBlock.op_MemberSelection().ReleaseOwnership();
						}
					}
					finally
					{
						((IDisposable)memoryBlock).Dispose();
					}
				}
			}
		}

		public CachedBuffer()
		{
			_bufferCache = null;
			_newlyAllocated = false;
			_bufferCookie = null;
			unsafe
			{
				_bufferInfo.pBuffer = null;
				_bufferInfo.bufferSize = 0;
			}
		}

		/// <summary>
		/// Called from Dispose and offers the buffer back to the cache. On success, AddBuffer
		/// writes the new cookie into the shared cookie object. On refusal, the cookie is zeroed,
		/// and the memory is wrapped in a MemoryBlock that takes direct ownership and is then
		/// disposed.
		/// </summary>
		private void EnsureUnmanagedResourcesAreDeallocated()
		{
			unsafe
			{
				if (_bufferInfo.pBuffer != null)
				{
					if (!_bufferCache.AddBuffer(_bufferInfo, ref _bufferCookie._cookieValue))
					{
						_bufferCookie._cookieValue = 0L;
						MemoryBlock memoryBlock = MemoryBlock.NewWithDirectOwnership(_bufferInfo.pBuffer, (uint)_bufferInfo.bufferSize);
						if (memoryBlock != null)
						{
							((IDisposable)memoryBlock).Dispose();
						}
					}
				}
			}
			_newlyAllocated = false;
			_bufferCache = null;
			unsafe
			{
				_bufferInfo.bufferSize = 0;
			}
			unsafe
			{
				_bufferInfo.pBuffer = null;
			}
		}

		public int GetBufferSizeBytes()
		{
			return _bufferInfo.bufferSize;
		}

		public unsafe void* GetMemoryPtrDirect()
		{
			return _bufferInfo.pBuffer;
		}

		[return: MarshalAs(UnmanagedType.U1)]
		public bool IsNewlyAllocated()
		{
			return _newlyAllocated;
		}

		#region IDisposable Members

		protected virtual void Dispose([MarshalAs(UnmanagedType.U1)] bool disposing)
		{
			if (disposing)
			{
				EnsureUnmanagedResourcesAreDeallocated();
			}
		}

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        #endregion
    }
}
