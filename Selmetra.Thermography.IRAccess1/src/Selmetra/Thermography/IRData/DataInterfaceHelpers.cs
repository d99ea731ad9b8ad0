using System;
using System.Drawing;
using System.Drawing.Imaging;
using Selmetra.Thermography.IRAccess;
using Selmetra.Thermography.IRImage;

// The static functions that the native headers declared beside the data interfaces
// (ITempAlarmData::IsTempAlarmEnabled, ...); C# interfaces cannot hold them on .NET Framework, so
// they stand in a helper class per interface. They apply the rules on top of the raw field reads
// and writes.
namespace Selmetra.Thermography.IRData
{
    internal static class ColorRGB32
    {
        // The files keep colours as 0x00BBGGRR; the API takes opaque 0xAARRGGBB.
        public static uint ToARGB(uint rgb32)
        {
            return 0xFF000000u | ((rgb32 & 0xFF) << 16) | (rgb32 & 0xFF00) | ((rgb32 >> 16) & 0xFF);
        }

        public static uint FromARGB(uint argb)
        {
            return ((argb & 0xFF) << 16) | (argb & 0xFF00) | ((argb >> 16) & 0xFF);
        }

        public static bool IsValidTempC(float tempC)
        {
            return !float.IsNaN(tempC) && !float.IsInfinity(tempC) && tempC >= -273.15f;
        }
    }

    internal static class TempAlarmDataHelpers
    {
        public static bool IsTempAlarmEnabled(ITempAlarmData d) { return d.ReadTempAlarmEnabledField(); }
        public static void EnableTempAlarm(ITempAlarmData d, bool enable) { d.WriteTempAlarmEnabledField(enable); }
        public static bool IsTempAlarmRangeInverted(ITempAlarmData d) { return d.ReadTempAlarmRangeInvertedField(); }
        public static void SetTempAlarmRangeInverted(ITempAlarmData d, bool inverted) { d.WriteTempAlarmRangeInvertedField(inverted); }
        public static bool IsTempAlarmRangeMinEnabled(ITempAlarmData d) { return d.ReadTempAlarmRangeMinEnabledField(); }
        public static void EnableTempAlarmRangeMin(ITempAlarmData d, bool enable) { d.WriteTempAlarmRangeMinEnabledField(enable); }
        public static float GetTempAlarmRangeMinTempC(ITempAlarmData d) { return d.ReadTempAlarmRangeMinTempCField(); }
        public static bool IsTempAlarmRangeMaxEnabled(ITempAlarmData d) { return d.ReadTempAlarmRangeMaxEnabledField(); }
        public static void EnableTempAlarmRangeMax(ITempAlarmData d, bool enable) { d.WriteTempAlarmRangeMaxEnabledField(enable); }
        public static float GetTempAlarmRangeMaxTempC(ITempAlarmData d) { return d.ReadTempAlarmRangeMaxTempCField(); }
        public static bool IsIsothermModeEnabled(ITempAlarmData d) { return d.ReadIsothermModeField(); }
        public static void EnableIsothermMode(ITempAlarmData d, bool enable) { d.WriteIsothermModeField(enable); }

        // 87 (invalid parameter) for a temperature below absolute zero or not a number.
        public static int SetTempAlarmRangeMinTempC(ITempAlarmData d, float tempC)
        {
            if (!ColorRGB32.IsValidTempC(tempC))
                return 87;
            d.WriteTempAlarmRangeMinTempCField(tempC);
            return 0;
        }

        public static int SetTempAlarmRangeMaxTempC(ITempAlarmData d, float tempC)
        {
            if (!ColorRGB32.IsValidTempC(tempC))
                return 87;
            d.WriteTempAlarmRangeMaxTempCField(tempC);
            return 0;
        }

        public static uint GetIsothermModeColor(ITempAlarmData d, bool argbFormat)
        {
            uint rgb32 = d.ReadIsothermModeColorRGB32() & 0x00FFFFFF;
            return argbFormat ? ColorRGB32.ToARGB(rgb32) : rgb32;
        }

        public static void SetIsothermModeColor(ITempAlarmData d, uint argbColor)
        {
            d.WriteIsothermModeColorRGB32(ColorRGB32.FromARGB(argbColor));
        }
    }

    internal static class TempIsothermDataHelpers
    {
        public static bool IsTempIsothermEnabled(ITempIsothermData d) { return d.ReadTempIsothermEnabledField(); }
        public static void EnableTempIsotherm(ITempIsothermData d, bool enable) { d.WriteTempIsothermEnabledField(enable); }
        public static float GetTempIsothermRangeMinTempC(ITempIsothermData d) { return d.ReadTempIsothermRangeMinTempCField(); }
        public static float GetTempIsothermRangeMaxTempC(ITempIsothermData d) { return d.ReadTempIsothermRangeMaxTempCField(); }
        public static IsothermColorChoice GetTempIsothermColorChoice(ITempIsothermData d) { return (IsothermColorChoice)d.ReadTempIsothermColorChoiceField(); }

        public static int SetTempIsothermRangeMinTempC(ITempIsothermData d, float tempC)
        {
            if (!ColorRGB32.IsValidTempC(tempC))
                return 87;
            d.WriteTempIsothermRangeMinTempCField(tempC);
            return 0;
        }

        public static int SetTempIsothermRangeMaxTempC(ITempIsothermData d, float tempC)
        {
            if (!ColorRGB32.IsValidTempC(tempC))
                return 87;
            d.WriteTempIsothermRangeMaxTempCField(tempC);
            return 0;
        }

        // The preset choices in 0x00BBGGRR (ImageIsothermScale reads 0 as black, 0xff as red and
        // 0xffffff as white).
        private static uint PresetRGB32(IsothermColorChoice icc)
        {
            switch (icc)
            {
                case IsothermColorChoice.IRA_ISOTHERM_COLORCHOICE_BLACK: return 0x000000;
                case IsothermColorChoice.IRA_ISOTHERM_COLORCHOICE_WHITE: return 0xFFFFFF;
                default: return 0x0000FF;
            }
        }

        public static uint GetTempIsothermColor(ITempIsothermData d, bool argbFormat)
        {
            IsothermColorChoice icc = GetTempIsothermColorChoice(d);
            uint rgb32 = icc == IsothermColorChoice.IRA_ISOTHERM_COLORCHOICE_CUSTOM ? d.ReadTempIsothermCustomColor() & 0x00FFFFFF : PresetRGB32(icc);
            return argbFormat ? ColorRGB32.ToARGB(rgb32) : rgb32;
        }

        // The colour kept is the preset's, or colorValue for the custom choice.
        public static int SetTempIsothermColorChoice(ITempIsothermData d, IsothermColorChoice icc, uint colorValue, bool argbFormat)
        {
            if (icc < IsothermColorChoice.IRA_ISOTHERM_COLORCHOICE_RED || icc > IsothermColorChoice.IRA_ISOTHERM_COLORCHOICE_CUSTOM)
                return 87;
            uint rgb32 = icc == IsothermColorChoice.IRA_ISOTHERM_COLORCHOICE_CUSTOM ? (argbFormat ? ColorRGB32.FromARGB(colorValue) : colorValue & 0x00FFFFFF) : PresetRGB32(icc);
            d.WriteTempIsothermColorChoiceField((int)icc);
            d.WriteTempIsothermCustomColor(rgb32);
            return 0;
        }
    }

    internal static class PaletteDataHelpers
    {
        public static uint GetPaletteSize(IIRPaletteData d) { return d.ReadPaletteSizeField(); }
        public static bool GetAutoScaleMode(IIRPaletteData d) { return d.ReadAutoScaleModeField(); }
        public static void SetAutoScaleMode(IIRPaletteData d, bool autoScale) { d.WriteAutoScaleModeField(autoScale); }
        public static IR_PALETTE GetPaletteScheme(IIRPaletteData d) { return (IR_PALETTE)d.ReadPaletteSchemeField(); }
        public static float GetPaletteRangeMinTempC(IIRPaletteData d) { return d.ReadPaletteRangeMinTempCField(); }
        public static float GetPaletteRangeMaxTempC(IIRPaletteData d) { return d.ReadPaletteRangeMaxTempCField(); }
        public static PaletteSaturationColorChoice GetSaturationColorChoice(IIRPaletteData d) { return (PaletteSaturationColorChoice)d.ReadSaturationColorChoiceField(); }

        public static float GetMinPaletteRangeSpanC(IIRPaletteData d, PaletteScaleMode scaleMode)
        {
            return scaleMode == PaletteScaleMode.PALETTE_SCALE_MODE_AUTO ? d.ReadMinPaletteSpanCForAutoScaleMode() : d.ReadMinPaletteSpanCForManualScaleMode();
        }

        public static int SetPaletteScheme(IIRPaletteData d, IR_PALETTE scheme)
        {
            if (!IRPaletteDef.IsSupportedPaletteScheme(scheme))
                return 87;
            d.WritePaletteSchemeField((int)scheme);
            return 0;
        }

        public static int SetPaletteRangeMinTempC(IIRPaletteData d, float tempC)
        {
            if (!ColorRGB32.IsValidTempC(tempC))
                return 87;
            d.WritePaletteRangeMinTempCField(tempC);
            return 0;
        }

        public static int SetPaletteRangeMaxTempC(IIRPaletteData d, float tempC)
        {
            if (!ColorRGB32.IsValidTempC(tempC))
                return 87;
            d.WritePaletteRangeMaxTempCField(tempC);
            return 0;
        }

        public static uint GetStdMinSaturationColor(IIRPaletteData d, bool argbFormat)
        {
            int err = 0;
            return IRPaletteDef.GetStdSaturationColor(GetPaletteScheme(d), true, argbFormat, ref err);
        }

        public static uint GetStdMaxSaturationColor(IIRPaletteData d, bool argbFormat)
        {
            int err = 0;
            return IRPaletteDef.GetStdSaturationColor(GetPaletteScheme(d), false, argbFormat, ref err);
        }

        // The colours of each choice, in 0x00BBGGRR: black and white, the older blue and red, the
        // scheme's standard pair, or the stored custom pair.
        private static uint GetSaturationColorRGB32(IIRPaletteData d, PaletteSaturationColorChoice choice, bool minColor)
        {
            int err = 0;
            switch (choice)
            {
                case PaletteSaturationColorChoice.SATURCOLORS_B_W:
                    return minColor ? 0x000000u : 0xFFFFFFu;
                case PaletteSaturationColorChoice.SATURCOLORS_STD_OLD:
                    return minColor ? 0xFF0000u : 0x0000FFu;
                case PaletteSaturationColorChoice.SATURCOLORS_STD:
                    return IRPaletteDef.GetStdSaturationColor(GetPaletteScheme(d), minColor, false, ref err);
                case PaletteSaturationColorChoice.SATURCOLORS_USER:
                    return (minColor ? d.ReadCustomMinSaturationColorRGB32Field() : d.ReadCustomMaxSaturationColorRGB32Field()) & 0x00FFFFFF;
                default:
                    return 0;
            }
        }

        public static uint GetMinSaturationColor(IIRPaletteData d, bool argbFormat)
        {
            uint rgb32 = GetSaturationColorRGB32(d, GetSaturationColorChoice(d), true);
            return argbFormat ? ColorRGB32.ToARGB(rgb32) : rgb32;
        }

        public static uint GetMaxSaturationColor(IIRPaletteData d, bool argbFormat)
        {
            uint rgb32 = GetSaturationColorRGB32(d, GetSaturationColorChoice(d), false);
            return argbFormat ? ColorRGB32.ToARGB(rgb32) : rgb32;
        }

        // The choice whose colours the given pair is; any other pair is the user's.
        public static PaletteSaturationColorChoice DetermineSaturationColorChoice(IIRPaletteData d, uint lowColor, uint highColor, bool argbFormat)
        {
            uint low = argbFormat ? ColorRGB32.FromARGB(lowColor) : lowColor & 0x00FFFFFF;
            uint high = argbFormat ? ColorRGB32.FromARGB(highColor) : highColor & 0x00FFFFFF;
            foreach (PaletteSaturationColorChoice choice in new[] { PaletteSaturationColorChoice.SATURCOLORS_STD, PaletteSaturationColorChoice.SATURCOLORS_STD_OLD, PaletteSaturationColorChoice.SATURCOLORS_B_W })
            {
                if (low == GetSaturationColorRGB32(d, choice, true) && high == GetSaturationColorRGB32(d, choice, false))
                    return choice;
            }
            return PaletteSaturationColorChoice.SATURCOLORS_USER;
        }

        // The custom colours are stored only for the user's choice, and only the ones asked for.
        public static int SetSaturationColors(IIRPaletteData d, PaletteSaturationColorChoice choice, uint minColor, uint maxColor, bool setMin, bool setMax, bool argbFormat)
        {
            if (choice < PaletteSaturationColorChoice.SATURCOLORS_NONE || choice > PaletteSaturationColorChoice.SATURCOLORS_USER)
                return 87;
            d.WriteSaturationColorChoiceField((int)choice);
            if (choice == PaletteSaturationColorChoice.SATURCOLORS_USER)
            {
                if (setMin)
                    d.WriteCustomMinSaturationColorRGB32Field(argbFormat ? ColorRGB32.FromARGB(minColor) : minColor & 0x00FFFFFF);
                if (setMax)
                    d.WriteCustomMaxSaturationColorRGB32Field(argbFormat ? ColorRGB32.FromARGB(maxColor) : maxColor & 0x00FFFFFF);
            }
            return 0;
        }
    }

    internal static class VLDataInfoHelpers
    {
        public static bool IsValidVLDataInfo(IVLDataInfo d)
        {
            return d.ReadVLDataWidthField() > 0 && d.ReadVLDataHeightField() > 0;
        }

        // The largest field of view the visible-light data covers: the larger of the picture-in-
        // picture and full-screen windows.
        public static bool GetMaxFOVRectDims(IVLDataInfo d, ref int width, ref int height)
        {
            int w = Math.Max(d.ReadPIPModeFOVWidthField(), d.ReadFSModeFOVWidthField());
            int h = Math.Max(d.ReadPIPModeFOVHeightField(), d.ReadFSModeFOVHeightField());
            if (w <= 0 || h <= 0)
                return false;
            width = w;
            height = h;
            return true;
        }

        public static bool IsPIPModeSupported(IVLDataInfo d)
        {
            return d.ReadPIPModeAreaWidthField() > 0 && d.ReadPIPModeAreaHeightField() > 0
                && d.ReadPIPModeFOVWidthField() > 0 && d.ReadPIPModeFOVHeightField() > 0;
        }

        private static bool IsFSModeSupported(IVLDataInfo d)
        {
            return d.ReadFSModeFOVWidthField() > 0 && d.ReadFSModeFOVHeightField() > 0;
        }

        public static bool IsPIPModeRequired(IVLDataInfo d)
        {
            return IsPIPModeSupported(d) && !IsFSModeSupported(d);
        }

        public static bool IsFSModeRequired(IVLDataInfo d)
        {
            return IsFSModeSupported(d) && !IsPIPModeSupported(d);
        }
    }

    internal static class ThumbnailImageDataHelpers
    {
        // The pixel format of the stored thumbnail, so a new one is drawn in the same format.
        public static PixelFormat GetPixelFormat(IThumbnailImageData d)
        {
            using (Bitmap bmp = d.GetThumbnailImage())
            {
                return null == bmp ? PixelFormat.Format24bppRgb : bmp.PixelFormat;
            }
        }
    }
}

namespace Selmetra.Thermography.IRData
{
    // The static members of the native IIRImageInfoBase interface. A centre point pixel index is
    // y * width + x; it is valid when the pixel lies at least margin pixels inside every edge.
    internal static class ImageInfoBaseHelpers
    {
        public static int IsValidCenterPointPixelIndex(uint pixelIndex, uint width, uint height, uint margin)
        {
            if (0 == width || 0 == height)
                return 0;
            uint x = pixelIndex % width;
            uint y = pixelIndex / width;
            return (x >= margin && x + margin < width && y >= margin && y + margin < height) ? 1 : 0;
        }

        public static int GetFirstPossibleCenterPointPixelIndex(uint width, uint height, uint margin)
        {
            return (int)(margin * width + margin);
        }
    }
}

namespace Selmetra.Thermography.IRData
{
    // The static members of the native IIRImageInfoV1 interface, which move the settings between
    // an older image info and the properties image info. Only the settings both layouts hold are
    // moved (emissivity, background temperature, display units); the user markers, centre box
    // and camera data of the native migration are not. Returns the first error, else 0.
    internal static class ImageInfoV1Helpers
    {
        public static int PopulatePropertiesTo(Selmetra.Thermography.IS2.IS2Loader loader, IIRImageInfoV1 source, IIRImageInfo imageInfo,
            ICameraAvailableIRData cameraAvailablePData, IGladiatorCenterbox centerboxData, bool initialPropertiesMigration)
        {
            return Copy(source, imageInfo);
        }

        public static int PopulatePropertiesFrom(Selmetra.Thermography.IS2.IS2Loader loader, IIRImageInfo imageInfo, IIRImageInfoV1 destination,
            ICameraAvailableIRData cameraAvailablePData, IGladiatorCenterbox centerboxData)
        {
            return Copy(imageInfo, destination);
        }

        private static int Copy(IIRImageInfoBase source, IIRImageInfoBase destination)
        {
            if (null == source || null == destination)
                return 87;
            int err = destination.SetEmissivity(source.GetEmissivity());
            if (0 == err)
                err = destination.SetBgTempC(source.GetBgTempC());
            if (0 == err)
                err = destination.SetDisplayTemperatureUnits(source.GetDisplayTemperatureUnits());
            return err;
        }
    }
}
