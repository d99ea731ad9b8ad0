/*
 * Keeps a size-bounded pool of unmanaged buffers for reuse, and the static constructor creates two
 * process-wide instances. AddBuffer takes a buffer back and returns a 64-bit cookie, evicting from
 * the front of a ListArray until the new buffer fits. RemoveBuffer hands the buffer out again by
 * that cookie. m_cachedBuffersSize tracks the bytes currently held. Adds, removes and limit
 * changes all run under m_cacheLock. The list itself is created on the first AddBuffer.
 */
using ClrMarshal;
using System;
using System.Security;
using System.Runtime.ExceptionServices;
using System.Runtime.InteropServices;

namespace Selmetra.Thermography.LibSupport1
{
	internal partial class LargeBuffersCache : IDisposable
	{
		#region "Static Variable 'maxLargeSegmentsCacheSize_Bytes'"
		private static readonly int m_maxLargeSegmentsCacheSize_Bytes;
		#endregion

        #region "Static Variable 'minSuggestedLargeSegmentsCacheSize_Bytes'"

        private static readonly int m_minSuggestedLargeSegmentsCacheSize_Bytes;

        #endregion

        public const int TEMP_CONVERSION_TABLE_SIZE_BYTES = 131072;

        public const int NUM_TEMP_CONVERSION_TABLES = 100;

		/// <summary>
		/// Byte limit for the cache. AddBuffer evicts until the current total plus the new buffer
		/// falls below it.
		/// </summary>
		private long m_maxBufferSizeBytes;

		/// <summary>
		/// Sum of bufferSize over the buffers in the list. AddBuffer raises it, while RemoveBuffer
		/// and evictions lower it.
		/// </summary>
		private long m_cachedBuffersSize;

		private readonly ListArrayHandle m_cache;

		/// <summary>
		/// Guards the list and both counters. Monitor is reentrant, and FreeCachedData relies on
		/// that when it calls SetTotalBytesLimit while already holding the lock.
		/// </summary>
		private object m_cacheLock;

		#region "Static Variable 'defaultLargeSegmentsCache'"
		private static LargeBuffersCache m_largeSegmentsCache;
		#endregion

        #region "Static Variable 'tempConversionTablesCache'"

        private static LargeBuffersCache m_tempConversionTablesCache;

        #endregion

        /// <summary>
        /// The sizes are computed first because the large-segments cache uses the minimum suggested
        /// size as its limit. The conversion-tables cache gets 100 × 131072 = 13,107,200 bytes.
        /// </summary>
        static LargeBuffersCache()
		{
			m_maxLargeSegmentsCacheSize_Bytes = CalcMaximumLargeSegmentsCacheSize();
            m_minSuggestedLargeSegmentsCacheSize_Bytes = CalcMinimumSuggestedLargeSegmentsCacheSize();
            m_largeSegmentsCache = new LargeBuffersCache((long)m_minSuggestedLargeSegmentsCacheSize_Bytes);
            m_tempConversionTablesCache = new LargeBuffersCache((long)(100 * 131072));
        }

        #region "Method 'GetMinPossibleLargeSegmentsCacheSize'"

        public static int GetMinPossibleLargeSegmentsCacheSize()
        {
            return 0;
        }

        #endregion

        #region "Method 'GetMixSuggestedLargeSegmentsCacheSize'"

        public static int GetMinSuggestedLargeSegmentsCacheSize()
        {
            return m_minSuggestedLargeSegmentsCacheSize_Bytes;
        }

        #endregion

        #region "Method 'GetMaxPossibleLargeSegmentsCacheSize'"

        public static int GetMaxPossibleLargeSegmentsCacheSize()
        {
            return m_maxLargeSegmentsCacheSize_Bytes;
        }

        #endregion

        #region "Method 'GetLargeSegmentsCache'"

        public static LargeBuffersCache GetLargeSegmentsCache()
        {
            return m_largeSegmentsCache;
        }

        #endregion

        #region "Method 'GetTempConversionTablesCache'"

        public static LargeBuffersCache GetTempConversionTablesCache()
        {
            return m_tempConversionTablesCache;
        }


        #endregion

        #region "Method 'FreeAllCachedData'"

        /// <summary>
        /// Empties both shared caches while keeping their limits.
        /// </summary>
        public static void FreeAllCachedData()
        {
            m_largeSegmentsCache.FreeCachedData();
            m_tempConversionTablesCache.FreeCachedData();
        }

        #endregion

		[return: MarshalAs(UnmanagedType.U1)]
		public unsafe bool AddBuffer(BufferInfo bi, ref long bufferCookie)
		{
			// A null pointer or a non-positive size is refused with false, which leaves the caller
			// to free the memory.
			if (bi.pBuffer != null && bi.bufferSize > 0)
			{
				unsafe
				{
					BufferInfo bufferInfo = default(BufferInfo);
					bufferInfo.pBuffer = null;
					bufferInfo.bufferSize = 0;
					System.Threading.Monitor.Enter(m_cacheLock);
					try
					{
						ListArray handle = m_cache.GetHandle();
						if (handle == null)
						{
							// The list is created lazily. If creation fails with
							// OutOfMemoryException, the buffer is not cached.
							if (!InitCache())
							{
								return false;
							}
							handle = m_cache.GetHandle();
						}
						while (true)
						{
							long cachedBuffersSize = m_cachedBuffersSize;
							long maxBufferSizeBytes = m_maxBufferSizeBytes;
							// Evicts while the new buffer would bring the total to or above the
							// limit. Example: with limit 1000 and a list holding 300 then 500
							// (total 800), adding 400 gives 1200 ≥ 1000, so the 300 is freed. Now
							// 900 < 1000, so the 400 is added and the total becomes 900.
							if (cachedBuffersSize >= maxBufferSizeBytes || (long)bi.bufferSize + cachedBuffersSize >= maxBufferSizeBytes)
							{
								if (handle.GetElementCount() > 0)
								{
									handle.RemoveFirstElement(ref bufferInfo);
									int bufferSize = bufferInfo.bufferSize;
									m_cachedBuffersSize -= (long)bufferSize;
									MemoryBlock.FreeMemoryBlock(bufferInfo.pBuffer, (uint)bufferSize);
									bufferInfo.pBuffer = null;
									bufferInfo.bufferSize = 0;
									continue;
								}
							}
							// Buffers of 536870912 bytes (512 MiB) or more are not cached.
							if (bi.bufferSize >= 536870912)
							{
								return false;
							}
							// AddElement writes the cookie that the caller later passes to
							// RemoveBuffer.
							if (!handle.AddElement(bi, ref bufferCookie))
							{
								return false;
							}
							m_cachedBuffersSize += (long)bi.bufferSize;
							return true;
						}
					}
					finally
					{
						System.Threading.Monitor.Exit(m_cacheLock);
					}
				}
			}
			return false;
		}

		[return: MarshalAs(UnmanagedType.U1)]
		public bool RemoveBuffer(long bufferCookie, ref BufferInfo bi)
		{
			System.Threading.Monitor.Enter(m_cacheLock);
			try
			{
				if (m_cache.GetHandle() == null)
				{
					return false;
				}
				// Fails for a cookie the list no longer holds, for example one already removed or
				// evicted. The size counter changes only on success.
				if (!m_cache.GetHandle().RemoveElement(bufferCookie, ref bi))
				{
					return false;
				}
				m_cachedBuffersSize -= (long)bi.bufferSize;
				return true;
			}
			finally
			{
				System.Threading.Monitor.Exit(m_cacheLock);
			}
		}

		[return: MarshalAs(UnmanagedType.U1)]
		public unsafe bool SetTotalBytesLimit(int limit)
		{
			// Negative limits are rejected. A limit of 0 is allowed.
			if (limit < 0)
			{
				return false;
			}
			unsafe
			{
				System.Threading.Monitor.Enter(m_cacheLock);
				try
				{
					ListArray handle = m_cache.GetHandle();
					// Before the list exists there is nothing to evict, so only the limit is
					// stored.
					if (handle == null)
					{
						m_maxBufferSizeBytes = (long)limit;
						return true;
					}
					BufferInfo bufferInfo = default(BufferInfo);
					long newLimit = (long)limit;
					// Evicts from the front until the total drops below the new limit or the list
					// is empty. Example: with 500 then 400 (total 900) and a new limit of 600, the
					// 500 is freed and 400 < 600 stops the loop. With limit 0 the total never
					// drops below it, so every buffer is freed.
					if (m_cachedBuffersSize >= newLimit)
					{
						while (handle.GetElementCount() > 0)
						{
							handle.RemoveFirstElement(ref bufferInfo);
							int bufferSize = bufferInfo.bufferSize;
							m_cachedBuffersSize -= (long)bufferSize;
							MemoryBlock.FreeMemoryBlock(bufferInfo.pBuffer, (uint)bufferSize);
							bufferInfo.pBuffer = null;
							bufferInfo.bufferSize = 0;
							if (m_cachedBuffersSize < newLimit)
							{
								break;
							}
						}
					}
					m_maxBufferSizeBytes = newLimit;
				}
				finally
				{
					System.Threading.Monitor.Exit(m_cacheLock);
				}
			}
			return true;
		}

		public void FreeCachedData()
		{
			System.Threading.Monitor.Enter(m_cacheLock);
			try
			{
				// Setting the limit to 0 frees every cached buffer, and then the old limit is
				// restored. Holding the lock across both calls stops another thread from adding in
				// between.
				int previousLimit = (int)m_maxBufferSizeBytes;
				SetTotalBytesLimit(0);
				SetTotalBytesLimit(previousLimit);
			}
			finally
			{
				System.Threading.Monitor.Exit(m_cacheLock);
			}
		}

		[return: MarshalAs(UnmanagedType.U1)]
		private bool InitCache()
		{
			// Builds the list with NUM_TEMP_CONVERSION_TABLES (100) as its constructor argument
			// for either cache. Returns true only if a list exists afterwards.
			if (m_cache.GetHandle() == null)
			{
				try
				{
					m_cache.reset(new ListArray(NUM_TEMP_CONVERSION_TABLES));
				}
				catch (OutOfMemoryException)
				{
					m_cache.reset(null);
				}
			}
			bool result;
			if (m_cache.GetHandle() != null)
			{
				result = true;
			}
			else
			{
				result = false;
			}
			return result;
		}

		public void NoOp()
		{
		}

		#region IDisposable Members

		[HandleProcessCorruptedStateExceptions]
		protected virtual void Dispose([MarshalAs(UnmanagedType.U1)] bool eDisposing)
		{
			// Disposing the ListArrayHandle disposes the list it holds.
			if (eDisposing)
			{
				try
				{
				}
				finally
				{
					((IDisposable)m_cache).Dispose();
				}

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
