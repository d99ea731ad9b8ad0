using System;

namespace Selmetra.Thermography.IS2
{
    // Timestamp helpers of the native half of the original mixed-mode library, which the port
    // calls but never declared. The image infos store Windows file times (100 ns units since
    // 1601-01-01 UTC); the "Windows format" the image objects return is DateTime ticks in UTC
    // (IRImgISI reads it with new DateTime(value, DateTimeKind.Utc)).
    internal static class Timestamp
    {
        public static long GregorianContSince1601JanuaryToWindows_t(long fileTime)
        {
            return ClassicWallClock.IsTimestampValid(fileTime) ? DateTime.FromFileTimeUtc(fileTime).Ticks : -1L;
        }
    }

    internal static class ClassicWallClock
    {
        private static readonly long MaxFileTime = DateTime.MaxValue.ToFileTimeUtc();

        public static bool IsTimestampValid(long fileTime)
        {
            return fileTime >= 0 && fileTime <= MaxFileTime;
        }

        public static long ConvertFromRomulusToWindowsTimestampNanos(long fileTime)
        {
            return Timestamp.GregorianContSince1601JanuaryToWindows_t(fileTime);
        }
    }
}
