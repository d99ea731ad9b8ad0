/*
 * Turns a camera's multi-line calibration response into a list of range objects and answers
 * questions about each range. Load requires the "!calib" prefix and skips the first line. It
 * parses each later line into an index, minimum and maximum Kelvin, an aperture index, a
 * one-letter congruence code and an optional description, and stores the camera's native
 * resolution with each range. Whole-number Kelvin bounds get 0.15 added as they are read. The
 * properties then derive Celsius bounds and a display minimum clamped at 0 °C. They also look up a
 * resolution and frame rate from the thousands part of the index and the native width, and
 * GetDisplayLabel joins these into one text.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Globalization;

using Selmetra.Thermography.IRAccess.Utilities;

namespace Selmetra.Thermography.IRAccess.Streaming
{
	/// <summary>
	/// Only Load fills the fields. A directly constructed object reports index 0 and 0 K bounds,
	/// and group 0 falls to the 640x480 @ 60 defaults.
	/// </summary>
	internal class Phantom_CalibrationRangeInfo:Phantom_CalibrationRangeInfo_Interface, CalibrationRangeInfo_Interface
	{

        /// <summary>
        /// Integer division by 1000 turns this into the group that picks a row of the Resolution
        /// and FramesPerSecond tables; 5025 gives group 5.
        /// </summary>
        int _calibRangeIndex;
        double _TminKelvin;
        double _TmaxKelvin;
        /// <summary>
        /// Stays empty unless the line has a sixth comma-separated field.
        /// </summary>
        string _description=String.Empty;
        double _apertureIndex;

        /// <summary>
        /// Set from the fifth field. Any code other than b, a or g maps to the same value as w.
        /// </summary>
        Phantom_CalibrationRangeCongruence _congruence;

        /// <summary>
        /// Only Width is read. Widths 640 and 1024 select a table column, and any other width keeps
        /// the defaults.
        /// </summary>
        Size _cameraNativeResolution;

        /// <summary>
        /// Returns null when the response lacks the "!calib" prefix, and an empty list when it has
        /// the prefix but no usable lines. The text is split on the two-character sequence "\n\r",
        /// not on single line breaks. The first piece is the header with the prefix and is never
        /// parsed.
        /// </summary>
        public static List<Phantom_CalibrationRangeInfo_Interface> Load(Size cameraNativeResolution, string cameraResponseInfo)
        {
            List<Phantom_CalibrationRangeInfo_Interface> calibRangeList = null;

            if (cameraResponseInfo.StartsWith("!calib"))
            {
                calibRangeList = new List<Phantom_CalibrationRangeInfo_Interface>();
                string[] lines = cameraResponseInfo.Split(new string[] { "\n\r" }, StringSplitOptions.RemoveEmptyEntries);

                for (int i = 0; i < lines.Length; i++)
                {
                    if (i != 0)
                    {
                        // A line needs at least five comma-separated fields to become a range;
                        // shorter lines are dropped silently. int.Parse uses the current culture
                        // and double.Parse the invariant culture; both throw on malformed fields,
                        // which aborts the whole load.
                        string[] fields = lines[i].Split(new char[] { ',' });
                        Phantom_CalibrationRangeInfo parsedCalibRange = null;

                        if ((fields != null) &&
                            (fields.Length > 4))
                        {
                            {
                                // The object is added to the list before its fields are parsed.
                                // When a parse throws, the exception leaves Load, so the caller
                                // never receives the partly filled list.
                                parsedCalibRange = new Phantom_CalibrationRangeInfo();
                                parsedCalibRange._cameraNativeResolution = cameraNativeResolution;
                                calibRangeList.Add(parsedCalibRange);

                                parsedCalibRange._calibRangeIndex = int.Parse(fields[0]);
                                // Example: the line "5025,294,773,1.5,b,Std" gives index 5025,
                                // Tmin 294.15, Tmax 773.15, aperture 1.5, BEST_WITH_CURRENT_OPTIC
                                // and description "Std".
                                parsedCalibRange._TminKelvin = AdjustKelvinTemperature(double.Parse(fields[1], CultureInfo.InvariantCulture));
                                parsedCalibRange._TmaxKelvin = AdjustKelvinTemperature(double.Parse(fields[2], CultureInfo.InvariantCulture));
                                parsedCalibRange._apertureIndex = double.Parse(fields[3], CultureInfo.InvariantCulture);

                                string apertureState = fields[4];

                                // Codes are compared case-sensitively, so "B" or " b" falls
                                // through to the final else.
                                if (apertureState.CompareTo("b") == 0)
                                {
                                    parsedCalibRange._congruence = Phantom_CalibrationRangeCongruence.BEST_WITH_CURRENT_OPTIC;
                                }
                                else if (apertureState.CompareTo("a") == 0)
                                {
                                    parsedCalibRange._congruence = Phantom_CalibrationRangeCongruence.BEST_WITH_ALTERNATE_OPTIC;
                                }
                                else if (apertureState.CompareTo("g") == 0)
                                {
                                    parsedCalibRange._congruence = Phantom_CalibrationRangeCongruence.GOOD_WITH_SAME_OPTIC_TYPE;
                                }
                                else if (apertureState.CompareTo("w") == 0)
                                {
                                    parsedCalibRange._congruence = Phantom_CalibrationRangeCongruence.WRONG_GENERATED_WITH_DIFFERENT_OPTIC_TYPE;
                                }
                                else
                                {
                                    parsedCalibRange._congruence = Phantom_CalibrationRangeCongruence.WRONG_GENERATED_WITH_DIFFERENT_OPTIC_TYPE;
                                }
                            }
                        }

                        // parsedCalibRange is non-null only when the parsing branch ran. The sixth
                        // field is kept verbatim with any spaces, and a description that contains
                        // commas keeps only its first piece.
                        if ((parsedCalibRange != null) &&
                            (fields.Length > 5))
                        {
                            parsedCalibRange._description = fields[5];
                        }
                    }
                }
            }
            return calibRangeList;
        }

        #region Phantom_CalibrationRangeInfo_Interface Members

        public int CalibRangeIndex
        {
            get { return _calibRangeIndex; }
        }

        public double TminKelvin
        {
            get { return _TminKelvin; }
        }

        public double TmaxKelvin
        {
            get { return _TmaxKelvin; }
        }

        /// <summary>
        /// Converted on every read from the stored Kelvin value. After the 0.15 adjustment, a raw
        /// 273 reads back as 0 °C.
        /// </summary>
        public double CalRange_MinC
        {
            get 
            {
                double t = TemperatureMath.ConvertTemperatureUnits(_TminKelvin, TemperatureUnit.Kelvin, TemperatureUnit.Celsius);

                return (t);
            }
        }

        public double CalRange_MaxC
        {
            get 
            {
                return (TemperatureMath.ConvertTemperatureUnits(_TmaxKelvin, TemperatureUnit.Kelvin, TemperatureUnit.Celsius));
            }
        }


        /// <summary>
        /// Uses the same conversion as CalRange_MinC, but reports any positive minimum as 0 while
        /// zero or negative minimums pass through. For example, 294.15 K (21 °C) displays as 0, and
        /// 253.15 K stays at -20.
        /// </summary>
        public double DisplayRange_MinC
        {
            get
            {
                double t = TemperatureMath.ConvertTemperatureUnits(_TminKelvin, TemperatureUnit.Kelvin, TemperatureUnit.Celsius);
                if (t > 0.0)
                {
                    t = 0;  // Here to get around a problem with the Phantom
                }

                return (t);
            }
        }

        /// <summary>
        /// No clamp is applied, so this always equals CalRange_MaxC.
        /// </summary>
        public double DisplayRange_MaxC
        {
            get
            {
                return (TemperatureMath.ConvertTemperatureUnits(_TmaxKelvin, TemperatureUnit.Kelvin, TemperatureUnit.Celsius));
            }
        }

        public double ApertureIndex
        {
            get { return (_apertureIndex); }
        }

        public Phantom_CalibrationRangeCongruence Congruence
        {
            get { return _congruence; }
        }

        public string Description
        {
            get { return (_description); }
        }

        /// <summary>
        /// Starts from 640x480 and overrides it only for groups 4 to 7 at native width 640 or 1024.
        /// Index 5025 gives group 5, which is 384x288 on a 640-wide camera and 640x480 on a
        /// 1024-wide one. Group 6 at width 640, any other group and any other width keep 640x480.
        /// </summary>
        public System.Drawing.Size Resolution
        {
            get
            {
                System.Drawing.Size resolution = new Size(640, 480);

                int streamID = _calibRangeIndex / 1000;

                switch (streamID)
                {
                    case 4:
                        // cam.cal.range: 21..324
                        switch (_cameraNativeResolution.Width)
                        {
                            case 640:
                                resolution = new Size(640, 480);
                                break;
                            case 1024:
                                resolution = new Size(1024, 768);
                                break;
                        }
                        break;

                    case 5:
                        // cam.cal.range: 25..174
                        switch (_cameraNativeResolution.Width)
                        {
                            case 640:
                                resolution = new Size(384, 288);
                                break;
                            case 1024:
                                resolution = new Size(640, 480);
                                break;
                        }

                        break;

                    case 6:
                        // cam.cal.range: 25..184, 175..424, 206..449
                        switch (_cameraNativeResolution.Width)
                        {
                            case 640:
                                break;
                            case 1024:
                                resolution = new Size(384, 288);
                                break;
                        }
                        break;
                    case 7:
                        // cam.cal.range: 41..49
                        switch (_cameraNativeResolution.Width)
                        {
                            case 640:
                                resolution = new Size(640, 120);
                                break;
                            case 1024:
                                resolution = new Size(1024, 96);
                                break;
                        }
                        break;
                }

                return (resolution);
            }
        }

        /// <summary>
        /// Uses the same group and width lookup as Resolution, with a default of 60. Group 4 gives
        /// 60 or 30, group 5 gives 120 or 60, group 6 sets 120 only at width 1024, and group 7
        /// gives 240 at either width. Keep both tables in step so a range's size and rate describe
        /// the same stream.
        /// </summary>
        public int FramesPerSecond
        {
            get
            {
                int FramesPerSecond = 60;

                int streamID = _calibRangeIndex / 1000;

                switch (streamID)
                {
                    case 4:
                        // cam.cal.range: 21..324
                        switch (_cameraNativeResolution.Width)
                        {
                            case 640:
                                FramesPerSecond = 60;
                                break;
                            case 1024:
                                FramesPerSecond = 30;
                                break;
                        }
                        break;

                    case 5:
                        // cam.cal.range: 25..174
                        switch (_cameraNativeResolution.Width)
                        {
                            case 640:
                                FramesPerSecond = 120;
                                break;
                            case 1024:
                                FramesPerSecond = 60;
                                break;
                        }

                        break;

                    case 6:
                        // cam.cal.range: 25..184, 175..424, 206..449
                        switch (_cameraNativeResolution.Width)
                        {
                            case 640:
                                break;
                            case 1024:
                                FramesPerSecond = 120;
                                break;
                        }
                        break;
                    case 7:
                        // cam.cal.range: 41..49
                        switch (_cameraNativeResolution.Width)
                        {
                            case 640:
                                FramesPerSecond = 240;
                                break;
                            case 1024:
                                FramesPerSecond = 240;
                                break;
                        }
                        break;
                }

                return (FramesPerSecond);
            }
        }

        /// <summary>
        /// Bounds are rounded to whole units by "F0". For index 5025 with 294.15..773.15 K on a
        /// 640-wide camera, Celsius gives "384x288 @ 120, (21..500) [index=5025]". Resolution is
        /// computed twice, once for each dimension.
        /// </summary>
        public string GetDisplayLabel(TemperatureUnit units)
        {
            double minTemp = TemperatureMath.ConvertTemperatureUnits(TminKelvin, TemperatureUnit.Kelvin, units);
            double maxTemp = TemperatureMath.ConvertTemperatureUnits(TmaxKelvin, TemperatureUnit.Kelvin, units);

            string radText = "(" + minTemp.ToString("F0") + ".." + maxTemp.ToString("F0") + ")";

            return (Resolution.Width.ToString() + "x" + Resolution.Height.ToString()
                + " @ " + FramesPerSecond.ToString()
                + ", " + radText
                + " [index=" + CalibRangeIndex.ToString() + "]" );
        }

        #endregion

        public Phantom_CalibrationRangeInfo()
		{
		}

        /// <summary>
        /// Adjust the Kelvin temperature range to match the Phantom
        /// (It doesn't make the user happy when the camera description for the range says
        /// 1024x768@30Hz, 00-500C, but in fact the the Phantom tops out at 499.99...
        /// </summary>
        private static double AdjustKelvinTemperature(double kelvinTemp)
        {
            // Only exact whole numbers are shifted: 773 becomes 773.15, which is exactly 500 °C. A
            // value of 773.5 or 773.15 comes back unchanged, so applying the method twice never
            // adds 0.15 twice.
            if ((kelvinTemp % 1) == 0.0)
            {
                kelvinTemp += 0.15;
            }
            return (kelvinTemp);
        }
    }
}
