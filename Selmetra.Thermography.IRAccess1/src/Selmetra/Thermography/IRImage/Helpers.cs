using System;

namespace Selmetra.Thermography.IRImage
{
	// Date and range helpers of the native half of the original mixed-mode library, which the
	// port calls but never declared.
	internal static class Helpers
	{
		// Splits an encoded 64-bit date (year << 48 | month << 40 | day << 32 | time, as the
		// camera infos' GetEncodedCalibrationDate64 make it); false for an impossible date.
		public static bool IR_DecodeDate(long encodedDate64, ref ushort year, ref byte month, ref byte day, ref uint time)
		{
			ulong encoded = (ulong)encodedDate64;
			ushort y = (ushort)(encoded >> 48);
			byte m = (byte)(encoded >> 40);
			byte d = (byte)(encoded >> 32);
			if (y < 1 || y > 9999 || m < 1 || m > 12 || d < 1 || d > DateTime.DaysInMonth(y, m))
			{
				return false;
			}
			year = y;
			month = m;
			day = d;
			time = (uint)encoded;
			return true;
		}

		// The UTC date as DateTime ticks, the "Windows format" the camera infos return (see
		// CameraInfoDataSegment.GetCalibrationDateInWindowsFormat); time is milliseconds into
		// the day.
		public static long ConvertToWindowsFileTime(ushort year, byte month, byte day, uint time)
		{
			return new DateTime(year, month, day, 0, 0, 0, DateTimeKind.Utc).AddMilliseconds(time).Ticks;
		}

		// The autoscale range follows the palette range rules.
		public static int AdjustAutoscaleRange(float minSpan, float epsilon, float lowLimit, float highLimit, ref float rangeMin, ref float rangeMax)
		{
			return ConfigurationDependentParams.AdjustPalMinPalMax(minSpan, epsilon, lowLimit, highLimit, ref rangeMin, ref rangeMax);
		}
	}
}
