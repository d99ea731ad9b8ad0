/*
 * Typed palette scale settings: the scheme, auto scale flag, scale bounds, minimum span per scale
 * mode, and saturation colors with standard defaults. The raw data stays reachable through
 * GetIRPaletteData.
 */
namespace Selmetra.Thermography.IRData
{
    using Selmetra.Thermography.IRAccess;
    using System.Runtime.InteropServices;

    internal interface IIRPaletteScaleSetup : IIRRelatedData
    {
        IIRPaletteData GetIRPaletteData();
        uint GetPaletteSize();
        /// <summary>
        /// One method covers both scale modes through PaletteScaleMode, where IIRPaletteData has
        /// one read per mode.
        /// </summary>
        float GetMinPaletteRangeSpanC(PaletteScaleMode scaleMode);
        [return: MarshalAs(UnmanagedType.U1)]
        bool GetAutoScaleMode();
        void SetAutoScaleMode([MarshalAs(UnmanagedType.U1)] bool autoScaleModeFlag);
        Selmetra.Thermography.IRAccess.IR_PALETTE GetPaletteScheme();
        int SetPaletteScheme(Selmetra.Thermography.IRAccess.IR_PALETTE scheme);
        float GetScaleMin();
        int SetScaleMin(float scaleMin);
        float GetScaleMax();
        int SetScaleMax(float scaleMax);
        PaletteSaturationColorChoice GetSaturationColorChoice();
        uint GetMinSaturationColor([MarshalAs(UnmanagedType.U1)] bool argbFormat);
        uint GetMaxSaturationColor([MarshalAs(UnmanagedType.U1)] bool argbFormat);
        uint GetStdMinSaturationColor([MarshalAs(UnmanagedType.U1)] bool argbFormat);
        uint GetStdMaxSaturationColor([MarshalAs(UnmanagedType.U1)] bool argbFormat);
        /// <summary>
        /// Works out which saturation color choice matches a given pair of low and high colors in
        /// the stated format.
        /// </summary>
        PaletteSaturationColorChoice DetermineSaturationColorChoice(uint lowSaturationColor, uint highSaturationColor, [MarshalAs(UnmanagedType.U1)] bool argbFormat);
        /// <summary>
        /// setMin and setMax choose which of the two colors is applied, so one call can change a
        /// single side; argbFormat states how both colors are laid out.
        /// </summary>
        int SetSaturationColors(PaletteSaturationColorChoice pscc, uint minSatColor, uint maxSatColor, [MarshalAs(UnmanagedType.U1)] bool setMin, [MarshalAs(UnmanagedType.U1)] bool setMax, [MarshalAs(UnmanagedType.U1)] bool argbFormat);
    }
}
