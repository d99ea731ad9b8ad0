/*
 * Dual COM interface for color alarm settings: a temperature range, a palette, an isotherm switch
 * with its color, and the range rule.
 */
using System;
using System.Drawing;
using System.Runtime.InteropServices;

namespace Selmetra.Thermography.IRAccess
{
    [InterfaceType(ComInterfaceType.InterfaceIsDual)]
    [Guid("0EB1349A-306C-4B47-BA80-6BE810ACCD54")]
    public interface IRColorAlarmSettings
    {
        /// <summary>
        /// DispId 0 makes TempRange the default member for late-bound callers.
        /// </summary>
        [DispId(0)]    
        IRTempRange TempRange { get; }

        [DispId(1)]    
        IRPalette Palette { get; }

        bool IsothermMode { get; set; }
        
        Color IsothermModeColor { get; set; }
        
        ColorAlarmRangeSelection AlarmRange { get; set; }
    }
}
