/*
 * Adds AutoScale, which takes the range minimum and maximum by ref so it can rewrite the caller's
 * floats, and a settable alarm mode.
 */
namespace Selmetra.Thermography.IRAccess
{
    [System.Runtime.InteropServices.ComVisibleAttribute(false)]
    public interface IRPalette3 : IRPalette2
    {
        void AutoScale(TemperatureUnit desiredTempUnits, ref float rangeMin, ref float rangeMax);
        ColorAlarmMode AlarmMode { get; set; }

    }
}
