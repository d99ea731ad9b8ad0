/*
 * Dual COM interface for palette rendering settings. It covers the palette scheme, low and high
 * saturation colours, ultra-contrast and autoscale switches, and the scaling mode. It also holds
 * read-only links to the temperature range and palette and raises PropertyChanged.
 */
namespace Selmetra.Thermography.IRAccess
{
    [System.Runtime.InteropServices.GuidAttribute("94E61853-D39A-42c3-9B75-461495100EB6")]
    [System.Runtime.InteropServices.InterfaceTypeAttribute(System.Runtime.InteropServices.ComInterfaceType.InterfaceIsDual)]
    public interface IRPaletteSettings
    {
        event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;
        [System.Runtime.InteropServices.DispIdAttribute(0)]
        IRTempRange TempRange { get; }
        [System.Runtime.InteropServices.DispIdAttribute(1)]
        IRPalette Palette { get; }
        [System.Runtime.InteropServices.DispIdAttribute(2)]
        IR_PALETTE PaletteScheme { get; set; }
        /// <summary>
        /// Saturation-colour getters pair a bool result with an out Color, in the shape of .NET Try
        /// methods. Each single-end setter returns void, while SetSaturationColors sets both ends
        /// in one call.
        /// </summary>
        bool GetLowTempSaturationColor(out System.Drawing.Color saturationColor);
        [System.Runtime.InteropServices.DispIdAttribute(4)]
        void SetLowTempSaturationColor([System.Runtime.InteropServices.InAttribute()] System.Drawing.Color saturationColor);
        bool GetHighTempSaturationColor(out System.Drawing.Color saturationColor);
        [System.Runtime.InteropServices.DispIdAttribute(6)]
        void SetHighTempSaturationColor([System.Runtime.InteropServices.InAttribute()] System.Drawing.Color saturationColor);
        [System.Runtime.InteropServices.DispIdAttribute(7)]
        void SelectStdSaturationColors();
        [System.Runtime.InteropServices.DispIdAttribute(8)]
        bool AreSaturationColorsInUse { get; }
        [System.Runtime.InteropServices.DispIdAttribute(9)]
        bool AreStdSaturationColorsInUse { get; }
        [System.Runtime.InteropServices.DispIdAttribute(10)]
        void EnableSaturationColors(bool enable);
        [System.Runtime.InteropServices.DispIdAttribute(11)]
        void SetSaturationColors([System.Runtime.InteropServices.InAttribute()] System.Drawing.Color lowSaturationColor, [System.Runtime.InteropServices.InAttribute()] System.Drawing.Color highSaturationColor);
        bool UltraContrastMode { get; set; }
        PALETTE_MODE_TYPE PaletteScalingMode { get; set; }
        /// <summary>
        /// Read-only companions of the settable UltraContrastMode flag above.
        /// </summary>
        bool IsUltraContrastModeSupported { get; }
        bool IsUltraContrastModeRequired { get; }
        bool AutoscaleMode { get; set; }

    }
}
