using System;

using Selmetra.Thermography.LibSupport1;

namespace Selmetra.Thermography.IRAccess1
{
	/// <summary>
	/// The purpose of this class is to provide a way to manage the volatile memory 
	/// cache of possibly large buffers.
	/// The amount of cached data can be controlled by freeing all cached buffers
	/// or by changing the cache size.
	/// </summary>
	public static class IRAccessCacheSetup
	{
		/// <summary>
		/// Retrieves the minimum possible cache size
		/// </summary>
		/// <returns>The minimum possible value for the cache size in bytes</returns>
		public static int GetMinPossibleCacheSizeBytes()
		{
			return LargeBuffersCache.GetMinPossibleLargeSegmentsCacheSize();
		}
		
		/// <summary>
		/// Retrieves a value to which it is suggested to set the cache size
		/// </summary>
		/// <returns>The recommended minimum value for the cache size in bytes</returns>
		public static int GetMinSuggestedCacheSizeBytes()
		{
			return LargeBuffersCache.GetMinSuggestedLargeSegmentsCacheSize();
		}
		
		/// <summary>
		/// Retrieves the maximum possible cache size
		/// </summary>
		/// <returns>The maximum possible value for the cache size in bytes</returns>
		public static int GetMaxPossibleCacheSizeBytes()
		{
			return LargeBuffersCache.GetMaxPossibleLargeSegmentsCacheSize();
		}

		/// <summary>
		/// Changes the cache size
		/// </summary>
		/// <param name="newCacheSizeBytes">
		/// Cache size in bytes - min/max possible cache size is determined by
		/// invoking the functions <see cref="GetMinPossibleCacheSizeBytes"/> and 
		/// <see cref="GetMaxPossibleCacheSizeBytes"/>, respectively.
		/// </param>
		public static void AdjustCacheSizeBytes(int newCacheSizeBytes)
		{
			// Both bounds are inclusive, so the exact minimum and maximum sizes are accepted; any
			// other value is rejected with an ArgumentException before the cache is touched.
			if (	(newCacheSizeBytes >= IRAccessCacheSetup.GetMinPossibleCacheSizeBytes())
				&&	(newCacheSizeBytes <= IRAccessCacheSetup.GetMaxPossibleCacheSizeBytes()))
			{
				// A size inside the allowed range can still be refused by the cache itself, and
				// that refusal is reported as a library exception rather than an argument error.
				if (LargeBuffersCache.GetLargeSegmentsCache().SetTotalBytesLimit(newCacheSizeBytes) == false)
					throw new IRAccessLibException();
			}
			else
				// The text of the missing DlpErrorMessages resource "BufferCache_2" is not known.
				throw new ArgumentException("The cache size is outside the possible range.", "newCacheSizeBytes");
		}

	  	/// <summary>
		/// Frees up ALL cached volatile memory buffers - If the user tries to access 
		/// currently opened Thermography files after this function is called, 
		/// data will get loaded again/repeatedly thus causing a performance overhead
		/// on the application. It is not recommended to invoke this function 
		/// unless it is deemed absolute necessary.
		/// </summary>
		public static void FreeAllCachedData()
		{
			// Cached buffers of files that are still open are dropped as well, so their next
			// access reloads the data from the source.
			LargeBuffersCache.FreeAllCachedData();
		}
	}
}
