/*
 * Formats and converts the date and time structures from the ProtocolBuffers namespace into
 * strings and System.DateTime values. The formatters swallow every exception and return an empty
 * string instead, while Convert lets invalid fields throw.
 */
using System;
using System.Linq;
using System.Text;
using Selmetra.Thermography.IRAccess.ProtocolBuffers;

namespace Selmetra.Thermography.IRAccess.Utilities
{
    public class DateTimeUtilities
    {
        /// <summary>
        /// Produces yyyy-MM-dd HH:mm:ss for years from 2000 on and an empty string otherwise. The
        /// time comes from a DateTime built on the milliseconds as ticks since day one, so 45296000
        /// ms reads 12:34:56. Negative milliseconds make that constructor throw, which yields an
        /// empty string.
        /// </summary>
        public static string FormatDateTime(THERMAL_IMAGE_DATE_TIME dt)
        {
            string ret = string.Empty;
            try
            {
                if (dt.year4Digits >= 2000)
                {
                    StringBuilder builder = new StringBuilder();
                    builder.Append(dt.year4Digits.ToString("0000"));
                    builder.Append("-" + dt.month.ToString("00"));
                    builder.Append("-" + dt.day.ToString("00"));
                    System.DateTime tm = new System.DateTime(dt.millisecondsSinceStartOfTheDay * TimeSpan.TicksPerMillisecond);
                    builder.Append(" " + tm.Hour.ToString("00"));
                    builder.Append(":" + tm.Minute.ToString("00"));
                    builder.Append(":" + tm.Second.ToString("00"));
                    ret = builder.ToString();
                }
            }
            catch (Exception)
            {
            }
            return ret;
        }

        /// <summary>
        /// Date-only variant for calibration dates, with the same 2000 threshold.
        /// </summary>
        public static string FormatDateTime(CALIBRATION_DATE dt)
        {
            string ret = string.Empty;
            try
            {
                if (dt.calibrationYear4Digits >= 2000)
                {
                    StringBuilder builder = new StringBuilder();
                    builder.Append(dt.calibrationYear4Digits.ToString("0000"));
                    builder.Append("-" + dt.calibrationMonth.ToString("00"));
                    builder.Append("-" + dt.calibrationDay.ToString("00"));
                    ret = builder.ToString();
                }
            }
            catch (Exception)
            {
            }
            return ret;
        }

        /// <summary>
        /// The result starts with a space and ends in three-digit milliseconds, as in 12:34:56.789
        /// after that space.
        /// </summary>
        public static string FormatTime(System.DateTime tm)
        {
            string ret = string.Empty;
            try
            {
                StringBuilder builder = new StringBuilder();
                builder.Append(" " + tm.Hour.ToString("00"));
                builder.Append(":" + tm.Minute.ToString("00"));
                builder.Append(":" + tm.Second.ToString("00"));
                builder.Append("." + tm.Millisecond.ToString("000"));
                ret = builder.ToString();
            }
            catch (Exception)
            {
            }
            return ret;
        }

        /// <summary>
        /// Splits the milliseconds of the day into parts: 45296789 gives 12 h, 34 min, 56 s, 789
        /// ms. A negative value returns the current local time. Out-of-range fields, including 24
        /// hours or more, make the DateTime constructor throw ArgumentOutOfRangeException.
        /// </summary>
        public static DateTime Convert(THERMAL_IMAGE_DATE_TIME dt)
        {

            if (dt.millisecondsSinceStartOfTheDay < 0) return System.DateTime.Now; // Un-initialized value

            Int32 ms = dt.millisecondsSinceStartOfTheDay;
            Int32 hours = ms / (3600 * 1000);
            Int32 remainder = ms - hours * (1000 * 60 * 60);
            Int32 minutes = remainder / (60 * 1000);
            remainder -= minutes * (1000 * 60);
            Int32 seconds = remainder / 1000;
            Int32 milliseconds = remainder - seconds * 1000;

            return new System.DateTime(
                dt.year4Digits, dt.month, dt.day, hours, minutes, seconds, milliseconds);
        }
    }
}
