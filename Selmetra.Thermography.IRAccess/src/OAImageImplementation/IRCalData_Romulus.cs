using Selmetra.Thermography.IRAccess.LegacyIS2;
using Selmetra.Thermography.IRAccess.Utilities;
using System.Runtime.InteropServices;

namespace Selmetra.Thermography.IRAccess.OAImageImplementation
{
    /// <summary>
    /// Adapter class for Romulus instantiated personalities
    /// </summary>
    public class IRCalData_Romulus : CalibrationInfo
    {

        /// <summary>
        /// Getters read overallCalData; display, calibration and background limits each come from
        /// their own fields.
        /// </summary>
        private ROMULUS_CALIBRATION_DATA_V3 _calDataBuffer;

        // Factory creation method that are useful when ingesting Romulus
        // calibration data.
        public static IRCalData_Romulus New(ROMULUS_CALIBRATION_DATA_V3 calDataSrc)
        {
            // Always creates an instance. The factory passes in a cast struct, so it never
            // receives null.
            IRCalData_Romulus newObject = new IRCalData_Romulus();
            newObject.LoadFrom(calDataSrc);
            return newObject;
        }
        private bool LoadFrom(ROMULUS_CALIBRATION_DATA_V3 calDataSrc)
        {
            _calDataBuffer = calDataSrc;
            return true;
        }

        public double GetCalibrationRangeMinTemp([In]TemperatureUnit desiredTempUnits)
        {
            return TemperatureMath.ConvertTemperatureUnits((double)_calDataBuffer.overallCalData.minModelTempC,
                                                                        TemperatureUnit.Celsius, desiredTempUnits);
        }
        public double GetCalibrationRangeMaxTemp([In]TemperatureUnit desiredTempUnits)
        {
            return TemperatureMath.ConvertTemperatureUnits((double)_calDataBuffer.overallCalData.maxModelTempC,
                                                                        TemperatureUnit.Celsius, desiredTempUnits);
        }

        // display temp min/max
        public double GetDisplayRangeMinTemp([In]TemperatureUnit desiredTempUnits)
        {
            // We need to add a smidge to this min value to allow for indexing properly into the 
            // emissivity model lookup table
            return TemperatureMath.ConvertTemperatureUnits(_calDataBuffer.overallCalData.minDisplayableTempC + 0.01,
                                                                        TemperatureUnit.Celsius, desiredTempUnits);
        }
        public double GetDisplayRangeMaxTemp([In]TemperatureUnit desiredTempUnits)
        {
            // We need to subtract a smidge to this max value to allwo for indexing properly into the 
            // emissivity model lookup table.
            return TemperatureMath.ConvertTemperatureUnits(_calDataBuffer.overallCalData.maxDisplayableTempC - 0.01,
                                                                        TemperatureUnit.Celsius, desiredTempUnits);
        }

        // Background Temperature min/max
        public double GetBackgroundTemp_Min([In]TemperatureUnit desiredTempUnits)
        {
            return TemperatureMath.ConvertTemperatureUnits((double)_calDataBuffer.overallCalData.lowestCalTempC,
                                                                        TemperatureUnit.Celsius, desiredTempUnits);
        }
        public double GetBackgroundTemp_Max([In]TemperatureUnit desiredTempUnits)
        {
            return TemperatureMath.ConvertTemperatureUnits((double)_calDataBuffer.overallCalData.highestCalTempC,
                                                                        TemperatureUnit.Celsius, desiredTempUnits);
        }
    }
}
