namespace Selmetra.Thermography.LibSupport1
{
    // The construction and size limits of the buffer cache, which the port left out.
    internal partial class LargeBuffersCache
    {
        // A cache that keeps buffers up to maxBufferSizeBytes in all.
        public LargeBuffersCache(long maxBufferSizeBytes)
        {
            m_maxBufferSizeBytes = maxBufferSizeBytes;
            m_cache = new ClrMarshal.ListArrayHandle();
            m_cacheLock = new object();
        }

        // Up to 256 MiB of large segments may be cached; 16 MiB (about a dozen 640x480 float
        // temperature maps) is the suggested start.
        private static int CalcMaximumLargeSegmentsCacheSize()
        {
            return 256 * 1024 * 1024;
        }

        private static int CalcMinimumSuggestedLargeSegmentsCacheSize()
        {
            return 16 * 1024 * 1024;
        }
    }
}
