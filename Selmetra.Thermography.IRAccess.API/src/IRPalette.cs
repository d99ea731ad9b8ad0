/*
 * Dual COM interface for the colour palette of an IR image. It exposes its settings, isotherm and
 * colour-alarm settings and the owning image. It also offers switches for isotherms and colour
 * alarms, a temperature-to-colour lookup and a palette-bar bitmap, and it raises PropertyChanged.
 */
namespace Selmetra.Thermography.IRAccess
{
    [System.Runtime.InteropServices.GuidAttribute("65C35463-478C-4DC7-B88E-074F784B97AC")]
    [System.Runtime.InteropServices.InterfaceTypeAttribute(System.Runtime.InteropServices.ComInterfaceType.InterfaceIsDual)]
    public interface IRPalette
    {
        event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;
        [System.Runtime.InteropServices.DispIdAttribute(0)]
        IRPaletteSettings Settings { get; }
        [System.Runtime.InteropServices.DispIdAttribute(1)]
        IRImg IRImage { get; }
        [System.Runtime.InteropServices.DispIdAttribute(2)]
        IRIsothermSettings IsothermSettings { get; }
        [System.Runtime.InteropServices.DispIdAttribute(3)]
        IRColorAlarmSettings ColorAlarmSettings { get; }
        /// <summary>
        /// Both enabled flags are read-only here; within this interface they change only through
        /// EnableIsotherms and EnableColorAlarms, which return bool.
        /// </summary>
        [System.Runtime.InteropServices.DispIdAttribute(4)]
        bool IsIsothermsEnabled { get; }
        [System.Runtime.InteropServices.DispIdAttribute(5)]
        bool IsColorAlarmsEnabled { get; }
        bool EnableIsotherms(bool enable);
        bool EnableColorAlarms(bool enable);
        [System.Runtime.InteropServices.DispIdAttribute(8)]
        System.Drawing.Color GetPaletteColorForTemp([System.Runtime.InteropServices.InAttribute()] double dblTemp, [System.Runtime.InteropServices.InAttribute()] TemperatureUnit tu);
        /// <summary>
        /// As with the untyped IRImg getters, bmpType decides the concrete type of the object
        /// result, which the caller casts to match.
        /// </summary>
        object GetPaletteBarBitmap([System.Runtime.InteropServices.InAttribute()] BITMAP_OBJECT_TYPE bmpType, bool vertical, [System.Runtime.InteropServices.InAttribute()] System.Drawing.Color borderColor, [System.Runtime.InteropServices.InAttribute()] System.Drawing.Color transparentColor, [System.Runtime.InteropServices.InAttribute()] int requiredWidth, [System.Runtime.InteropServices.InAttribute()] int requiredHeight);
    }
}
