/*
 * Adapts a protocol-buffer calibration message to CalibrationInfo. The message is stored as
 * passed. Each getter reads a Celsius value from the message's list of calibration ranges, using
 * the first entry for minima and the last entry for maxima, and converts it to the requested unit.
 * When no message is loaded or the list is empty, each getter converts 0 °C instead.
 */
using Selmetra.Thermography.IRAccess.ProtocolBuffers;
using Selmetra.Thermography.IRAccess.Utilities;
using System.Runtime.InteropServices;

namespace Selmetra.Thermography.IRAccess.OAImageImplementation
{
    /// <summary>
    /// Adapter class for PB instantiated personalities
    /// </summary>
    public class IRCalData_Gemini : CalibrationInfo
    {
        /// <summary>
        /// Null when New received an object of another type; the getters then fall back to 0 °C.
        /// </summary>
        private CALIBRATION_DATA_VGPB _calDataBuffer;

        // Factory creation method that are useful when ingesting Gemini factory
        // created properties.
        public static IRCalData_Gemini New(object calDataSrc)
        {
            IRCalData_Gemini newObject = null;

            // Null input gives null, but a non-null object of any other type still yields an
            // adapter with no message loaded.
            if (calDataSrc != null)
            {
                CALIBRATION_DATA_VGPB tempCalData = calDataSrc as CALIBRATION_DATA_VGPB;
                newObject = new IRCalData_Gemini();

                if (tempCalData != null)
                    newObject.LoadFrom(tempCalData);
            }
            return newObject;
        }
        private bool LoadFrom(CALIBRATION_DATA_VGPB calDataBuffer)
        {
            _calDataBuffer = calDataBuffer;
            return true;
        }

        /// <summary>
        /// Calibration temp min/max
        /// </summary>
        public double GetCalibrationRangeMinTemp([In]TemperatureUnit desiredTempUnits)
        {
            double calMinTempCelsius = 0.0;

            if (_calDataBuffer != null)
            {
                // Only the first range supplies the minimum; with a single range, the minimum and
                // maximum both come from that one entry.
                if (_calDataBuffer.calRangesInfo.Count > 0)
                    calMinTempCelsius = _calDataBuffer.calRangesInfo[0].calRangeMinTempC;
            }
            // Conversion also runs on the 0.0 fallback, so the fallback is 0 °C expressed in the
            // requested unit, not necessarily 0.
            calMinTempCelsius = TemperatureMath.ConvertTemperatureUnits(calMinTempCelsius,
                                                    TemperatureUnit.Celsius, desiredTempUnits);
            return calMinTempCelsius;
        }
        public double GetCalibrationRangeMaxTemp([In]TemperatureUnit desiredTempUnits)
        {
            double calMaxTempCelsius = 0.0;

            if (_calDataBuffer != null)
            {
                // Takes the last entry, so with three ranges it reads index 2.
                if (_calDataBuffer.calRangesInfo.Count > 0)
                    calMaxTempCelsius = _calDataBuffer.calRangesInfo[_calDataBuffer.calRangesInfo.Count - 1].calRangeMaxTempC;
            }

            calMaxTempCelsius = TemperatureMath.ConvertTemperatureUnits(calMaxTempCelsius,
                                                TemperatureUnit.Celsius, desiredTempUnits);
            return calMaxTempCelsius;
        }

        // display temp min/max
        public double GetDisplayRangeMinTemp([In]TemperatureUnit desiredTempUnits)
        {
            double dispMinTempCelsius = 0.0;

            if (_calDataBuffer != null)
            {
                // Display limits read the minDisplayableTempC and maxDisplayableTempC fields,
                // which may differ from the calibration limits.
                if (_calDataBuffer.calRangesInfo.Count > 0)
                    dispMinTempCelsius = _calDataBuffer.calRangesInfo[0].minDisplayableTempC;
            }
            dispMinTempCelsius = TemperatureMath.ConvertTemperatureUnits(dispMinTempCelsius,
                                                    TemperatureUnit.Celsius, desiredTempUnits);
            return dispMinTempCelsius;
        }
        public double GetDisplayRangeMaxTemp([In]TemperatureUnit desiredTempUnits)
        {
            double dispMaxTempCelsius = 0.0;

            if (_calDataBuffer != null)
            {
                if (_calDataBuffer.calRangesInfo.Count > 0)
                    dispMaxTempCelsius = _calDataBuffer.calRangesInfo[_calDataBuffer.calRangesInfo.Count - 1].maxDisplayableTempC;
            }

            dispMaxTempCelsius = TemperatureMath.ConvertTemperatureUnits(dispMaxTempCelsius,
                                                TemperatureUnit.Celsius, desiredTempUnits);
            return dispMaxTempCelsius;
        }

        // Background Temperature min/max
        public double GetBackgroundTemp_Min([In]TemperatureUnit desiredTempUnits)
        {
            double backgroundTempCelsius = 0.0;

            if (_calDataBuffer != null)
            {
                // Background limits read the same calRangeMinTempC and calRangeMaxTempC fields as
                // the calibration-range getters, so both pairs return equal values.
                if (_calDataBuffer.calRangesInfo.Count > 0)
                    backgroundTempCelsius = _calDataBuffer.calRangesInfo[0].calRangeMinTempC;
            }
            backgroundTempCelsius = TemperatureMath.ConvertTemperatureUnits(backgroundTempCelsius,
                                                    TemperatureUnit.Celsius, desiredTempUnits);
            return backgroundTempCelsius;
        }
        public double GetBackgroundTemp_Max([In]TemperatureUnit desiredTempUnits)
        {
            double backgroundTempCelsius = 0.0;

            if (_calDataBuffer != null)
            {
                if (_calDataBuffer.calRangesInfo.Count > 0)
                    backgroundTempCelsius = _calDataBuffer.calRangesInfo[_calDataBuffer.calRangesInfo.Count - 1].calRangeMaxTempC;
            }
            backgroundTempCelsius = TemperatureMath.ConvertTemperatureUnits(backgroundTempCelsius,
                                                    TemperatureUnit.Celsius, desiredTempUnits);
            return backgroundTempCelsius;
        }
    }
}
