/*
 * Adapts a legacy Nemesis calibration structure to CalibrationInfo. Every getter reads one of two
 * Celsius fields of its single calibration range, the minimum or the maximum, and converts it to
 * the requested unit. As a result, the calibration, display and background pairs all return the
 * same two values.
 */
using Selmetra.Thermography.IRAccess.LegacyIS2;
using Selmetra.Thermography.IRAccess.Utilities;
using System.Runtime.InteropServices;

namespace Selmetra.Thermography.IRAccess.OAImageImplementation
{
    /// <summary>
    /// Nemesis Adapter class for C/C# native structure instantiated personalities
    /// </summary>
    public class IRCalData_Nemesis : CalibrationInfo
    {
        private bool _initialized = false;

        private NEMESIS_CALIBRATION_DATA_V1 _calDataBuffer;

        // Factory creation method that are useful when ingesting Nemesis
        // calibration data.
        public static IRCalData_Nemesis New(object calDataSrc)
        {
            IRCalData_Nemesis newObject = null;

            if (calDataSrc != null)
            {
                // A direct cast, unlike the as used for Gemini, so an object of another type
                // throws InvalidCastException to the caller, where the factory catches it. Null
                // input returns null.
                NEMESIS_CALIBRATION_DATA_V1 tempCalData = (NEMESIS_CALIBRATION_DATA_V1)calDataSrc;
                newObject = new IRCalData_Nemesis();
                newObject.LoadFrom(tempCalData);
            }
            return newObject;
        }
        private bool LoadFrom(NEMESIS_CALIBRATION_DATA_V1 calDataBuffer)
        {
            _calDataBuffer = calDataBuffer;
            _initialized = true;
            return true;
        }

        /// <summary>
        /// No range lookup is needed because the structure carries a single range; the field is
        /// cast to double before conversion.
        /// </summary>
        public double GetCalibrationRangeMinTemp([In]TemperatureUnit desiredTempUnits)
        {
            return TemperatureMath.ConvertTemperatureUnits((double)_calDataBuffer.calRangeData.calRangeMinTempC,
                                                                        TemperatureUnit.Celsius, desiredTempUnits);
        }
        public double GetCalibrationRangeMaxTemp([In]TemperatureUnit desiredTempUnits)
        {
            return TemperatureMath.ConvertTemperatureUnits((double)_calDataBuffer.calRangeData.calRangeMaxTempC,
                                                                        TemperatureUnit.Celsius, desiredTempUnits);
        }

        // display temp min/max
        public double GetDisplayRangeMinTemp([In]TemperatureUnit desiredTempUnits)
        {
            // Display limits reuse the calibration minimum and maximum; no separate displayable
            // fields are read.
            return TemperatureMath.ConvertTemperatureUnits((double)_calDataBuffer.calRangeData.calRangeMinTempC,
                                                                        TemperatureUnit.Celsius, desiredTempUnits);
        }
        public double GetDisplayRangeMaxTemp([In]TemperatureUnit desiredTempUnits)
        {
            return TemperatureMath.ConvertTemperatureUnits((double)_calDataBuffer.calRangeData.calRangeMaxTempC,
                                                                        TemperatureUnit.Celsius, desiredTempUnits);
        }

        // Background Temperature min/max
        public double GetBackgroundTemp_Min([In]TemperatureUnit desiredTempUnits)
        {
            // Background limits likewise reuse the calibration range minimum and maximum.
            return TemperatureMath.ConvertTemperatureUnits((double)_calDataBuffer.calRangeData.calRangeMinTempC,
                                                                        TemperatureUnit.Celsius, desiredTempUnits);
        }
        public double GetBackgroundTemp_Max([In]TemperatureUnit desiredTempUnits)
        {
            return TemperatureMath.ConvertTemperatureUnits((double)_calDataBuffer.calRangeData.calRangeMaxTempC,
                                                                        TemperatureUnit.Celsius, desiredTempUnits);
        }
    }
}
