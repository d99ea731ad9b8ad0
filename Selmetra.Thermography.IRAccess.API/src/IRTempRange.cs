/*
 * Dual COM interface for a temperature range with low and high boundaries. It holds fixed outer
 * limits, settable boundaries, the interval within which each boundary may move and a colour-alarm
 * range selection. It also carries a settable TempUnits and a float MinSpan.
 */
namespace Selmetra.Thermography.IRAccess
{
    [System.Runtime.InteropServices.GuidAttribute("FC643BE5-7C1C-463b-AC84-1610DF68E97D")]
    [System.Runtime.InteropServices.InterfaceTypeAttribute(System.Runtime.InteropServices.ComInterfaceType.InterfaceIsDual)]
    public interface IRTempRange
    {
        [System.Runtime.InteropServices.DispIdAttribute(1)]
        TemperatureUnit TempUnits { get; set; }
        [System.Runtime.InteropServices.DispIdAttribute(2)]
        double LowBoundaryTempLimit { get; }
        [System.Runtime.InteropServices.DispIdAttribute(3)]
        double HighBoundaryTempLimit { get; }
        /// <summary>
        /// Boundary setters return a double rather than void, and none of the boundary or limit
        /// members takes a unit parameter of its own.
        /// </summary>
        [System.Runtime.InteropServices.DispIdAttribute(4)]
        double GetLowBoundaryTemp();
        [System.Runtime.InteropServices.DispIdAttribute(5)]
        double SetLowBoundaryTemp(double newTemp);
        [System.Runtime.InteropServices.DispIdAttribute(6)]
        double GetHighBoundaryTemp();
        [System.Runtime.InteropServices.DispIdAttribute(7)]
        double SetHighBoundaryTemp(double newTemp);
        void SetAlarmMode(ColorAlarmRangeSelection alarmMode);
        ColorAlarmRangeSelection GetAlarmMode();
        /// <summary>
        /// Each interval comes back through two out doubles, and the constrained flag picks between
        /// two variants of it.
        /// </summary>
        [System.Runtime.InteropServices.DispIdAttribute(16)]
        void GetAdjustmentIntervalForHighBoundary(bool constrained, out double boundaryLowerLimit, out double boundaryUpperLimit);
        [System.Runtime.InteropServices.DispIdAttribute(17)]
        void GetAdjustmentIntervalForLowBoundary(bool constrained, out double boundaryLowerLimit, out double boundaryUpperLimit);
        /// <summary>
        /// Obsolete with error set to true, so any call to this member fails to compile even though
        /// it keeps dispatch ID 18.
        /// </summary>
        [System.Runtime.InteropServices.DispIdAttribute(18)]
        [System.Obsolete("IR ACCESS LIBRARY ERROR: Method 'IRTempRange.GetTempLocationWithinRange' is obsoleted.", true)]
        int GetTempLocationWithinRange([System.Runtime.InteropServices.InAttribute()] double temp, [System.Runtime.InteropServices.InAttribute()] TemperatureUnit tempUnits);
        float MinSpan { get; }

    }
}
