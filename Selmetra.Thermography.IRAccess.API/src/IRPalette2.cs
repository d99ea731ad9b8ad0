/*
 * Extends IRPalette with members hidden from COM by ComVisible(false): the entry count, per-entry
 * temperatures, colours as uint ARGB or Color values, and a configurable palette-bar Bitmap.
 */
namespace Selmetra.Thermography.IRAccess
{
    [System.Runtime.InteropServices.ComVisibleAttribute(false)]
    public interface IRPalette2 : IRPalette
    {
        bool IsAssociatedWithIRImage { get; }
        int PaletteEntriesCount { get; }
        /// <summary>
        /// numEntries comes from the caller; the colour readers can fold in isotherm and
        /// colour-alarm settings through two bool flags.
        /// </summary>
        float[] GetPaletteTemperatureEntries(int numEntries, TemperatureUnit desiredTempUnits);
        [System.CLSCompliantAttribute(false)]
        uint[] GetPaletteARGBEntries(int numEntries, bool useIsothermSettings, bool useColorAlarmsSettings);
        System.Drawing.Color[] GetPaletteColorEntries(int numEntries, bool useIsothermSettings, bool useColorAlarmsSettings);
        System.Drawing.Bitmap BuildIRPaletteBarBitmap(bool horizontalBmp, int borderWidthPixels, int saturationAreaLengthPixels, int saturationAreaDividerWidthPixels, int paletteAreaWidthPixels, int paletteAreaHeightPixels, System.Drawing.Color borderColor, bool invertedDirection, bool useIsothermSettings, bool useColorAlarmsSettings);
    }
}
