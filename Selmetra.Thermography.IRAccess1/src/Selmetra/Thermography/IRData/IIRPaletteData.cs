/*
 * Field-level access to stored palette settings. These are the palette size, minimum spans for
 * manual and auto scale, the auto scale flag and the scheme. They also include the range bounds in
 * Celsius, the saturation color choice with custom min and max colors, and ultra contrast mode
 * with its parameters. IIRPaletteScaleSetup hands out this object through GetIRPaletteData.
 */
namespace Selmetra.Thermography.IRData
{
    using System.Runtime.InteropServices;

    internal interface IIRPaletteData
    {
        uint ReadPaletteSizeField();
        float ReadMinPaletteSpanCForManualScaleMode();
        float ReadMinPaletteSpanCForAutoScaleMode();
        [return: MarshalAs(UnmanagedType.U1)]
        bool ReadAutoScaleModeField();
        void WriteAutoScaleModeField([MarshalAs(UnmanagedType.U1)] bool autoScaleMode);
        /// <summary>
        /// The scheme and saturation choice are plain ints here, where IIRPaletteScaleSetup uses
        /// IR_PALETTE and PaletteSaturationColorChoice.
        /// </summary>
        int ReadPaletteSchemeField();
        void WritePaletteSchemeField(int palScheme);
        float ReadPaletteRangeMinTempCField();
        void WritePaletteRangeMinTempCField(float rangeMinTempC);
        float ReadPaletteRangeMaxTempCField();
        void WritePaletteRangeMaxTempCField(float rangeMaxTempC);
        int ReadSaturationColorChoiceField();
        void WriteSaturationColorChoiceField(int saturationColorChoice);
        uint ReadCustomMinSaturationColorRGB32Field();
        void WriteCustomMinSaturationColorRGB32Field(uint rgbColorValue);
        uint ReadCustomMaxSaturationColorRGB32Field();
        void WriteCustomMaxSaturationColorRGB32Field(uint rgbColorValue);
        [return: MarshalAs(UnmanagedType.U1)]
        bool ReadUltraContrastModeField();
        void WriteUltraContrastModeField([MarshalAs(UnmanagedType.U1)] bool UltraContrastMode);
        /// <summary>
        /// Support for ultra contrast is a separate read from the mode field itself.
        /// </summary>
        [return: MarshalAs(UnmanagedType.U1)]
        bool ReadUltraContrastModeSupported();
        IRomulusUltracontrastParameters GetUltracontrastParameters();
    }
}
