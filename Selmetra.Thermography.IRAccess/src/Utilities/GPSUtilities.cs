namespace Selmetra.Thermography.IRAccess.Utilities
{
    using System;
    using System.Collections.Generic;
    using System.Globalization;
    using System.IO;
    using System.Linq.Expressions;
    using System.Text;

    /// <summary>
    /// Useful static functions for handling GPS data in the IR file.
    /// </summary>
    /// <remarks>Anything moved into this static class should not require any knowledge of the IR class structure (i.e. it should be fairly
    /// independent of this assembly).</remarks>
    public class GPSUtilities
    {
        /// <summary>
        /// Turns a raw NMEA sentence into a deg/min/sec display string. Only $GPGGA (more than 5
        /// fields) and $GPGLL (more than 4 fields) are parsed; any other input, including an empty
        /// string, is returned unchanged. A matched sentence whose coordinate fields are empty or
        /// not numbers, as from a receiver without a fix, is also returned unchanged.
        /// </summary>
        public static string GetGPSReadingDisplayString(string nmeaReadingString)
        {
            // Used to store full string combining latitude and longitude in decimal format (ex. "28.3885916666667,-81.5718416666667")
            string GPSReading = string.Empty;

            // We will overwrite this variable with the converted, converted reading below
            string compositeGPSReading = nmeaReadingString;


            // Coordinates are parsed with en-US rules so the '.' decimal separator reads the same
            // on machines whose culture uses ','.
            System.Globalization.CultureInfo USCulture = new System.Globalization.CultureInfo("en-US");
            bool bParsedGPSReading = false;

            // Filled while the sentence types below are tried; the bParsedGPSReading flag, not
            // these values, decides whether formatting happens.
            double lattitude = 0;
            double longitude = 0;

            // Split input string into separate fields
            string[] fields = compositeGPSReading.Split(',');

            // First check to see if the NMEA is "$GPGGA", which is the one that exposes some critical information we'll need later.
            // For IR files the rare case may be that the GPGGA didn't come through, in which case we'll use $GPLL if acceptable.
            if ((fields.Length > 5) && (string.Compare(fields[0], "$GPGGA", true) == 0)
                && double.TryParse(fields[2], NumberStyles.Float | NumberStyles.AllowThousands, USCulture, out lattitude) && double.TryParse(fields[4], NumberStyles.Float | NumberStyles.AllowThousands, USCulture, out longitude))
            {
                // This is the NMEA info we usually want to look at, so this is where we'll convert
                // Convert degrees/minutes to decimal.
                lattitude = GPSUtilities.ConvertDegreesAndMinutesToDecimal(lattitude);
                // GGA carries latitude in field 2 and longitude in field 4; the hemisphere letters
                // in fields 3 and 5 are not read, so the sign comes only from the number itself.
                longitude = GPSUtilities.ConvertDegreesAndMinutesToDecimal(longitude);

                bParsedGPSReading = true;
            }
            else if ((fields.Length > 4) && (string.Compare(fields[0], "$GPGLL", true) == 0)
                && double.TryParse(fields[1], NumberStyles.Float | NumberStyles.AllowThousands, USCulture, out lattitude) && double.TryParse(fields[3], NumberStyles.Float | NumberStyles.AllowThousands, USCulture, out longitude))
            {
                // Convert degrees/minutes to decimal.
                lattitude = GPSUtilities.ConvertDegreesAndMinutesToDecimal(lattitude);
                // GLL carries its coordinates one field earlier than GGA, in fields 1 and 3.
                longitude = GPSUtilities.ConvertDegreesAndMinutesToDecimal(longitude);

                // Format the decimal
                compositeGPSReading = lattitude.ToString() + "," + longitude.ToString();       // Does NOT modify "GPSReading"

                // The decimal string built just above is always replaced by the DMS string below,
                // so it never reaches the caller.
                bParsedGPSReading = true;
            }


            // Convert to Deg/Min/Sec
            if (bParsedGPSReading)
            {
                // Example: "2823.31550" becomes 28 + 23.3155/60 = 28.38859 degrees, then is
                // printed as 28°23'18.9"N.
                compositeGPSReading = FormatGPS(true, lattitude, longitude);
            }

            return compositeGPSReading;
        }


        /// <summary>
        /// Builds a $GPGGA sentence from stored GPS record fields. Missing keys leave their value
        /// null, and appending null to a string gives an empty field, so absent fields produce
        /// blank slots rather than an exception.
        /// </summary>
        public static string GetGPSReadingNMEAString(Dictionary<string, string> dataFields)
        {
            // Used to store full string combining latitude and longitude in decimal format (ex. "28.3885916666667,-81.5718416666667")
            string GPSReading = string.Empty;

            System.Globalization.CultureInfo USCulture = new System.Globalization.CultureInfo("en-US");

            string recordLatitude = string.Empty;
            dataFields.TryGetValue("Latitude", out recordLatitude);

            string recordLongitude = string.Empty;
            dataFields.TryGetValue("Longitude", out recordLongitude);

            string recordAltitude = string.Empty;
            dataFields.TryGetValue("Altitude", out recordAltitude);

            string recordSatellites = string.Empty;
            dataFields.TryGetValue("Satellites", out recordSatellites);

            string recordUTCTime = string.Empty;
            dataFields.TryGetValue("UTCTime", out recordUTCTime);

            string recordUTCDate = string.Empty;
            dataFields.TryGetValue("UTCDate", out recordUTCDate);

            string recordHDOP = string.Empty;
            dataFields.TryGetValue("HDOP", out recordHDOP);

            // We do NOT want to change the stored value (GPS IR record data values are essentially never converted).
            string recordSpeed = string.Empty;
            dataFields.TryGetValue("Speed_Knot", out recordSpeed);

            string recordCourse = string.Empty;
            dataFields.TryGetValue("Course", out recordCourse);

            // Convert to NMEA format.

            double latitudeDegreesMinutes = 0.0;
            // An absent or unparsable value leaves 0 here, which prints as "0,N," or "0,W,".
            double.TryParse(recordLatitude, NumberStyles.Float | NumberStyles.AllowThousands, USCulture, out latitudeDegreesMinutes);
            // Keeps whole degrees times 100 and adds the fraction as minutes, so 28.5 gives 2830,
            // the ddmm.mmmm layout that ConvertDegreesAndMinutesToDecimal reads back.
            latitudeDegreesMinutes = (int)latitudeDegreesMinutes * 100 + (latitudeDegreesMinutes - (int)latitudeDegreesMinutes) * 60;

            double longitudeDegreesMinutes = 0.0;
            double.TryParse(recordLongitude, NumberStyles.Float | NumberStyles.AllowThousands, USCulture, out longitudeDegreesMinutes);
            longitudeDegreesMinutes = (int)longitudeDegreesMinutes * 100 + (longitudeDegreesMinutes - (int)longitudeDegreesMinutes) * 60;


            StringBuilder recordBuilder = new StringBuilder();
            recordBuilder.Append("$GPGGA,");                                         // Full GPS information
            recordBuilder.Append(recordUTCTime + ",");                               // UTC Time
            // A negative value is written as its magnitude, with the hemisphere letter carrying
            // the sign.
            if (latitudeDegreesMinutes < 0)
                recordBuilder.Append((-latitudeDegreesMinutes).ToString(USCulture) + ",S,");  // Latitude: either N or S
            else
                recordBuilder.Append(latitudeDegreesMinutes.ToString(USCulture) + ",N,");  // Latitude: either N or S
            // Longitude follows the convention used in FormatGPS here: a non-negative value is
            // labelled W and a negative one E.
            if (longitudeDegreesMinutes < 0)
                recordBuilder.Append((-longitudeDegreesMinutes).ToString(USCulture) + ",E,");  // Longitude: either E or W
            else
                recordBuilder.Append(longitudeDegreesMinutes.ToString(USCulture) + ",W,"); // Longitude: either E or W
            // This field and the geoid height, DGPS fields and checksum below are fixed values,
            // not taken from the record.
            recordBuilder.Append("1,");                                                 // Indicates we're using a GPS, not a DGPS
            recordBuilder.Append(recordSatellites + ",");                               // Number of satellites being tracked
            recordBuilder.Append(recordHDOP + ",");                                     // Horizontal dilution of position
            recordBuilder.Append(recordAltitude + ",M,");                               // Altitude (mean sea level)
            recordBuilder.Append("0,M,");                                               // Height of GEOID (mean sea level)
            recordBuilder.Append(",");                                                  // Time since last DGPS update (blank = not supported)
            recordBuilder.Append(",");                                                  // DGPS reference station (blank = not supported)
            // The checksum is a constant and is not computed from the sentence, so a consumer that
            // validates NMEA checksums may reject the result.
            recordBuilder.Append("*47");                                                // Checksum (always "*47" because we don't support it)


            return recordBuilder.ToString();
        }


        /// <summary>
        /// Splits an NMEA ddmm.mmmm value into degrees and minutes. Example: 8134.31050 gives 81
        /// degrees and 34.3105 minutes, which is 81.57184 decimal degrees.
        /// </summary>
        public static double ConvertDegreesAndMinutesToDecimal(double degreesAndMinutes)
        {
            // Correct for inaccurate calculation
            int degrees = (int)(degreesAndMinutes / 100.0);
            // The int cast truncates toward zero, so for a negative input both degrees and minutes
            // come out negative and the sign is kept. Example: -8134.3105 gives -81 - 34.3105/60.
            double minutes = degreesAndMinutes - degrees * 100.0;

            // Calculate decimal
            return (double)degrees + (minutes / 60.0);
        }

        /// <summary>
        /// Formats latitude and longitude coordinates from NMEA format to
        /// a more readable format.  Lat/Long may include the hemisphere (e.g. S or W)
        /// which will be "added" or subtracted according to that standard.  Otherwise
        /// the Option degreesMinutesSeconds bool will completely convert the output
        /// to either Deg/Min/Sec or Decimal (Deg.Deg).
        /// </summary>
        /// <param name="degreesMinutesSeconds">If true, DMS format will be returned, otherwise DD.DD format</param>
        /// <param name="latitudeDecimal">Latitude in NMEA format (+Lat.Lat)</param>
        /// <param name="longitudeDecimal">Longitudein NMEA format (+Long.Long)</param>
        /// <returns></returns>
        public static string FormatGPS(bool degreesMinutesSeconds, double latitudeDecimal, double longitudeDecimal)
        {
            // Lat/long values are expected in signed decimal degrees; only the sign picks the
            // hemisphere letter.
            string gps = string.Empty;
            if (degreesMinutesSeconds)                                      // DMS
            {
                // Both flags start true: a non-negative value is shown as N or W.
                bool EW = true;                                             // Stored with respect to Greenwich England
                bool NS = true;                                             //    In IR File assume all N and W
                int latDegrees, latMinutes;
                double latSeconds;
                GPSUtilities.ConvertDecimalValueToDegMinSec(latitudeDecimal, out latDegrees, out latMinutes, out latSeconds);
                // The sign is taken from the degrees only. A value between -1 and 0 truncates to 0
                // degrees and is therefore labelled N (or W), losing its sign.
                if (latDegrees < 0)
                {
                    NS = false;
                    latDegrees = -latDegrees;
                }

                int longDegrees, longMinutes;
                double longSeconds;
                GPSUtilities.ConvertDecimalValueToDegMinSec(longitudeDecimal, out longDegrees, out longMinutes, out longSeconds);
                if (longDegrees < 0)
                {
                    EW = false;
                    longDegrees = -longDegrees;
                }
                StringBuilder gpsBuilder = new StringBuilder();
                // "00" pads to at least two digits; three-digit longitudes still print in full.
                gpsBuilder.Append(latDegrees.ToString("00") + "\u00B0");
                gpsBuilder.Append(latMinutes.ToString("00") + "\u0027");
                // Seconds come already truncated to tenths, so "00.0" does not round them up.
                // Example: 18.9 prints as "18.9".
                gpsBuilder.Append(latSeconds.ToString("00.0") + "\u0022");
                gpsBuilder.Append(((NS) ? "N" : "S"));
                gpsBuilder.Append(" ");
                gpsBuilder.Append(longDegrees.ToString("00") + "\u00B0");
                gpsBuilder.Append(longMinutes.ToString("00") + "\u0027");
                gpsBuilder.Append(longSeconds.ToString("00.0") + "\u0022");
                gpsBuilder.Append(((EW) ? "W" : "E"));
                gps = gpsBuilder.ToString();

            }
            else                                                            // DD
            {
                // The DD branch uses the current culture, so the decimal separator may not be '.'.
                // The result is not meant for re-parsing.
                gps = latitudeDecimal.ToString() + ", "
                    + longitudeDecimal.ToString();
            }

            return gps;
        }

        /// <summary>
        /// Splits a decimal-degree value into whole degrees, whole minutes and seconds truncated to
        /// 0.1. The sign stays on degrees only, and the method always returns true. Example:
        /// 28.38859 gives 28°, then 0.38859*60 = 23.3155 gives 23', then 0.3155*600 = 189.3
        /// truncated to 189, which is 18.9".
        /// </summary>
        public static bool ConvertDecimalValueToDegMinSec(double value, out int degrees, out int minutes, out double seconds)
        {
            int sign = 1;
            if (value < 0)
                sign = -1;

            // Works on the absolute value so that truncation rounds every part toward zero the
            // same way for either sign.
            value *= (double)sign;

            // The cast binds to value before the multiply, so this is the truncated magnitude with
            // the sign put back on.
            degrees = (int)value * sign;
            // The sign is removed again so the remaining fraction is non-negative.
            value -= (double)(degrees * sign);
            value *= 60.0;
            minutes = (int)value;
            value -= (double)minutes;
            // Uses 600 rather than 60 so that truncating keeps one decimal of seconds.
            value *= 600.0;

            // seconds = decimal value to one tenth precision
            seconds = (double)Math.Truncate(value) / 10.0;
            return true;
        }
    }
}
