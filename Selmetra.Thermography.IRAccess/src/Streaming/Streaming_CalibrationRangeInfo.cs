using System;
using System.Collections.Generic;
using System.Drawing;

using Selmetra.Thermography.IRAccess;
using Selmetra.Thermography.IRAccess.ProtocolBuffers;
using Selmetra.Thermography.IRAccess.Utilities;

namespace Selmetra.Thermography.IRAccess.Streaming
{
    // One-stop source of CalibrationRangeInfo used by VNIR and Streaming
    internal class Streaming_CalibrationRangeInfo : CalibrationRangeInfo_Interface
    {
        private int _calibRangeIndex;
        private double _TminKelvin;
        private double _TmaxKelvin;
        private double _apertureIndex;
        private uint _framesPerSecond;
        private System.Drawing.Size _cameraNativeResolution;
        private string _description = String.Empty;

        // Load a list of CalibrationRangeInfo from the calibration data structure
        public static List<CalibrationRangeInfo_Interface> Load(System.Drawing.Size cameraNativeResolution,
                                                                uint fps,
                                                                CALIBRATION_DATA_VGPB calData)
        {
            List<CalibrationRangeInfo_Interface> calRangeInfoList = null;

            // Returns one entry per calibration range in order, then one combined overlay entry
            // last, so the list is always one longer than calRangesInfo.
            calRangeInfoList = new List<CalibrationRangeInfo_Interface>();

            // add the reset of the regular calibration ranges
            for (int i = 0; i < calData.calRangesInfo.Count; i++)
            {
                Streaming_CalibrationRangeInfo newcri = new Streaming_CalibrationRangeInfo();

                newcri._cameraNativeResolution = cameraNativeResolution;
                // The index follows list position from 0; GetDisplayLabel shows it one-based.
                newcri._calibRangeIndex = i;
                // Stored in Kelvin; the Celsius properties convert back on every read.
                newcri._TmaxKelvin = TemperatureMath.ConvertTemperatureUnits(calData.calRangesInfo[i].calRangeMaxTempC, TemperatureUnit.Celsius, TemperatureUnit.Kelvin);
                newcri._TminKelvin = TemperatureMath.ConvertTemperatureUnits(calData.calRangesInfo[i].calRangeMinTempC, TemperatureUnit.Celsius, TemperatureUnit.Kelvin);
                newcri._apertureIndex = (double)0;
                newcri._description = String.Empty;
                newcri._framesPerSecond = fps;

                calRangeInfoList.Add(newcri);
            }

            // add an empty cal range to cover the overlay range
            Streaming_CalibrationRangeInfo newcri2 = new Streaming_CalibrationRangeInfo();
            // The overlay entry spans from the first range's minimum to the last range's maximum,
            // e.g. -20..120 and 0..650 °C give -20..650 °C. At least one range is needed: an empty
            // list throws at index Count - 1.
            newcri2._cameraNativeResolution = cameraNativeResolution;
            // The overlay entry always gets index 9, whatever the number of regular ranges.
            newcri2._calibRangeIndex = 9;
            // use the last cal range as the overlay range as well for display range
            newcri2._TmaxKelvin = TemperatureMath.ConvertTemperatureUnits(calData.calRangesInfo[calData.calRangesInfo.Count - 1].calRangeMaxTempC, TemperatureUnit.Celsius, TemperatureUnit.Kelvin);
            newcri2._TminKelvin = TemperatureMath.ConvertTemperatureUnits(calData.calRangesInfo[0].calRangeMinTempC, TemperatureUnit.Celsius, TemperatureUnit.Kelvin);
            newcri2._apertureIndex = (double)0;
            newcri2._description = String.Empty;
            newcri2._framesPerSecond = fps;
            calRangeInfoList.Add(newcri2);

            return calRangeInfoList;
        }

        #region Keys
        /// <summary>
        /// The index of the calibration range
        /// </summary>
        public int CalibRangeIndex
        {
            get
            {
                return _calibRangeIndex;
            }
        }
        /// <summary>
        /// The lower temperature of the calibration range in Kelvin
        /// </summary>
        public double TminKelvin
        {
            get
            {
                return _TminKelvin;
            }
        }
        /// <summary>
        /// The upper temperature of the calibration range in Kelvin
        /// </summary>
        public double TmaxKelvin
        {
            get
            {
                return _TmaxKelvin;
            }
        }
        #endregion


        #region Display Thresholds
        /// <summary>
        /// The lower value for the calibration range
        /// </summary>
        public double CalRange_MinC
        {
            get
            {
                return TemperatureMath.ConvertTemperatureUnits(_TminKelvin, TemperatureUnit.Kelvin, TemperatureUnit.Celsius);
            }
        }
        /// <summary>
        /// The upper value for the calibration range
        /// </summary>
        public double CalRange_MaxC
        {
            get
            {
                return TemperatureMath.ConvertTemperatureUnits(_TmaxKelvin, TemperatureUnit.Kelvin, TemperatureUnit.Celsius);
            }
        }
        /// <summary>
        /// This is the lower value for the display range
        /// </summary>
        public double DisplayRange_MinC
        {
            get
            {
                double minC = TemperatureMath.ConvertTemperatureUnits(_TminKelvin, TemperatureUnit.Kelvin, TemperatureUnit.Celsius);

                // The display minimum never goes above 0 °C: a 20..120 °C range shows from 0, a
                // -20..120 °C range from -20. The maximum is not clamped.
                if (minC > 0)
                {
                    minC = 0;
                }
                return minC;
            }
        }
        /// <summary>
        /// This is the upper value for the display range
        /// </summary>
        public double DisplayRange_MaxC
        {
            get
            {
                return TemperatureMath.ConvertTemperatureUnits(_TmaxKelvin, TemperatureUnit.Kelvin, TemperatureUnit.Celsius);
            }
        }
        #endregion Display Thresholds

        public double ApertureIndex
        {
            get
            {
                return _apertureIndex;
            }
        }
        /// <summary>
        /// not used yet
        /// </summary>
        public string Description
        {
            get
            {
                return _description;
            }
        }
        public int FramesPerSecond
        {
            get
            {
                // Cast from uint; rates above int.MaxValue would come out negative.
                return (int)_framesPerSecond;
            }
        }
        /// use this function for any use. There are some special cases when
        /// the display range is specifically desired
        /// Given the temperature units this function will give back a translated
        /// string of the calIndex (min..max)
        /// 
        public string GetDisplayLabel(TemperatureUnit units)
        {
            // Uses the full calibration range, not the display range clamped at 0.
            double temp1 = TemperatureMath.ConvertTemperatureUnits(TminKelvin, TemperatureUnit.Kelvin, units);
            double temp2 = TemperatureMath.ConvertTemperatureUnits(TmaxKelvin, TemperatureUnit.Kelvin, units);

            // Index 0 with 253.15..393.15 K in Celsius at 30 fps gives "1 (-20..120) @ 30"; F0
            // rounds to whole degrees.
            return ((1 + CalibRangeIndex).ToString("0") + " (" + temp1.ToString("F0") + ".." + temp2.ToString("F0") + ")") + " @ " + FramesPerSecond.ToString();
        }
        // These functions overcome the discretization of the camera temperature measurements
        // when converting to another format (Kelvin)
        // By adding a 0.15 to the value Kelvin as it is an integer value we are saved from some edge cases

        static double AdjustKelvinTemperature(double kelvinTemp)
        {
            // Only exact whole numbers get the offset: 300 becomes 300.15, while 300.5 is left as
            // is.
            if ((kelvinTemp % 1) == 0)
            {
                kelvinTemp += .15;
            }
            return kelvinTemp;
        }
    }
}
