/*
 * Shared slot for a cache cookie, where 0 means no buffer is parked. CachedBuffer reads, clears
 * and rewrites _cookieValue.
 */
namespace Selmetra.Thermography.LibSupport1
{
    internal class CachedBufferCookie
    {
        public long _cookieValue;

        public CachedBufferCookie(CachedBufferCookie other)
        {
            _cookieValue = other._cookieValue;
        }

        public CachedBufferCookie()
        {
            _cookieValue = 0L;
        }
    }
}
