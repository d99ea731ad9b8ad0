using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.Linq;
using Selmetra.Thermography.IRAccess;
using Selmetra.Thermography.IRAccess.Language;
using Xunit;

namespace Selmetra.Tests
{
    public class IRAccessApiTests
    {
        [Fact]
        public void BitmapSizeValidationIncludesBothBoundsInEveryForm()
        {
            Assert.True(IR_ACCESS_CONSTANT.IsValidBitmapSize(16, 12));
            Assert.True(IR_ACCESS_CONSTANT.IsValidBitmapSize(new Size(3200, 2400)));
            Assert.False(IR_ACCESS_CONSTANT.IsValidBitmapSize(15, 12));
            Assert.False(IR_ACCESS_CONSTANT.IsValidBitmapSize(new Size(3200, 2401)));
            Assert.False(IR_ACCESS_CONSTANT.IsValidBitmapSize(new SizeF(15.5f, 100f)));
            Assert.True(IR_ACCESS_CONSTANT.IsValidBitmapSize(new SizeF(3200f, 12f)));
            // The IR portion of a picture-in-picture image may be half the minimum.
            Assert.True(IR_ACCESS_CONSTANT.IsValidIRBitmapSize1(8, 6, true));
            Assert.False(IR_ACCESS_CONSTANT.IsValidIRBitmapSize1(8, 6, false));
        }

        [Fact]
        public void OnlyDirectColourPixelFormatsAreSupported()
        {
            PixelFormat[] supported = Enum.GetValues(typeof(PixelFormat)).Cast<PixelFormat>()
                .Where(IR_ACCESS_CONSTANT.IsSupportedPixelFormat).Distinct().ToArray();
            Assert.Equal(new[] { PixelFormat.Format16bppRgb565, PixelFormat.Format24bppRgb, PixelFormat.Format32bppRgb, PixelFormat.Format32bppArgb }.OrderBy(f => f),
                supported.OrderBy(f => f));
        }

        [Fact]
        public void StoredUnitCodesAndSettingNamesReadAsUnits()
        {
            // Image files keep the display unit as a 3-bit code and cast it straight to the enum.
            Assert.Equal(TemperatureUnit.Kelvin, (TemperatureUnit)0);
            Assert.Equal(TemperatureUnit.Celsius, (TemperatureUnit)1);
            Assert.Equal(TemperatureUnit.Fahrenheit, (TemperatureUnit)2);
            // -1 is what the renderers pass for "show no temperatures".
            Assert.Equal(TemperatureUnit.UltraContrast, (TemperatureUnit)(-1));
            // The application settings store units by name, with these defaults.
            Assert.Equal(TemperatureUnit.Fahrenheit, (TemperatureUnit)Enum.Parse(typeof(TemperatureUnit), "Fahrenheit"));
            Assert.Equal(MeasurementUnitSystem.SI, (MeasurementUnitSystem)Enum.Parse(typeof(MeasurementUnitSystem), "SI"));
        }

        [Fact]
        public void UnitNamesAreTheUiPhraseIds()
        {
            // Unit choices are shown by member name; each upper-cased name is a phrase ID of the lookup.
            foreach (string name in Enum.GetNames(typeof(TemperatureUnit)).Concat(Enum.GetNames(typeof(MeasurementUnitSystem))))
                Assert.Equal(name.ToUpperInvariant(), typeof(LanguageLookup).GetField(name.ToUpperInvariant())?.GetRawConstantValue());
        }

        [Fact]
        public void FlagWordsCombineTheLayersAndKindsTheyName()
        {
            Assert.Equal(OverlayFrameChoice.BackgroundImage | OverlayFrameChoice.MarkerOverlay | OverlayFrameChoice.PaletteOverlay, OverlayFrameChoice.ALL);
            // The open-file dialog lists every plug-in whose image type shares a bit with the mask;
            // only a plug-in without an image type stays out.
            foreach (ImageTypes kind in Enum.GetValues(typeof(ImageTypes)))
                Assert.Equal(kind != ImageTypes.InvalidImage, (kind & ImageTypes.IsiImageMask) != 0);
            // The loaders refuse the interactive bit, which is what OpenSilent sets.
            Assert.Equal(IR_IMAGE_OPEN_FLAGS.ALLOW_INTERACTIVE_MODE, (int)IOOpenFlags.OpenSilent);
        }
    }
}
