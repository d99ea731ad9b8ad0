/*
 * Read-only COM interface reporting an image's calibration range, display range and background
 * temperature bounds, each returned in the TemperatureUnit the caller passes.
 */
using System;
using System.Runtime.InteropServices;

namespace Selmetra.Thermography.IRAccess
{
    [Guid("6F016CA3-5027-46C0-AAB3-2ACD538E9423")]
    public interface CalibrationInfo
    {
        [DispId(6)]
        double GetCalibrationRangeMinTemp([In]TemperatureUnit desiredTempUnits);

        [DispId(7)]
        double GetCalibrationRangeMaxTemp([In]TemperatureUnit desiredTempUnits);

        [DispId(48)]
        double GetDisplayRangeMinTemp([In]TemperatureUnit desiredTempUnits);

        [DispId(49)]
        double GetDisplayRangeMaxTemp([In]TemperatureUnit desiredTempUnits);
        /// <summary>
        /// The background min and max getters have no DispId, so late-bound callers get ids chosen
        /// by the interop layer rather than fixed numbers.
        /// </summary>
        double GetBackgroundTemp_Min([In]TemperatureUnit desiredTempUnits);
        double GetBackgroundTemp_Max([In]TemperatureUnit desiredTempUnits);
    }
}
