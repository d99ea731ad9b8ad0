using System;
using System.Drawing;
using System.Security.Cryptography;
using System.Text;
using Selmetra.Thermography.IRAccess;
using Selmetra.Thermography.IRImage;
using Selmetra.Thermography.IS2;
using Selmetra.Thermography.LibSupport1;
using Xunit;

namespace Selmetra.Tests
{
    // 018 IRAccess1, the legacy IS2 reader and writer: the rules its jobs rest on. Opening images
    // through IRFileExObject waits for the image classes' open sequence (LoadFromIS2Loader
    // reports 50 until it is ported), so the jobs themselves are not tested yet.
    public class IRAccess1Tests
    {
        [Fact]
        public void UnitChanges()
        {
            float t = 100f;
            Assert.Equal(0, TempHelpers.ConvertTemp(ref t, TemperatureUnit.Celsius, TemperatureUnit.Fahrenheit));
            Assert.Equal(212f, t, 3);
            Assert.Equal(0, TempHelpers.ConvertTemp(ref t, TemperatureUnit.Fahrenheit, TemperatureUnit.Kelvin));
            Assert.Equal(373.15f, t, 2);
        }

        [Fact]
        public unsafe void Md5OfSegmentData()
        {
            byte[] data = Encoding.ASCII.GetBytes("an IS2 segment's bytes, hashed for the image identity");
            byte[] digest = new byte[16];
            MD5Generator md5 = new MD5Generator();
            md5.Init();
            fixed (byte* d = data)
                md5.Update(d, (uint)data.Length);
            fixed (byte* o = digest)
                md5.Final(o);
            Assert.Equal(MD5.Create().ComputeHash(data), digest);
        }

        [Fact]
        public void GrayscalePaletteRunsFromBlackToWhiteBetweenItsSaturationColours()
        {
            int err = -1;
            IRPaletteDef def = IRPaletteDef.GetOrCreateIRPaletteDefinition(IR_PALETTE.GRAYSCALE, 256, ref err);
            Assert.Equal(0, err);
            ClrMarshal.ScopedArrayHandle colors = null;
            def.GetColors(ref colors, true);
            uint[] c = colors.GetHandle();
            Assert.Equal(256, c.Length);
            Assert.Equal(0xFF0000FFu, c[0]);   // standard low saturation colour: blue
            Assert.Equal(0xFF000000u, c[1]);
            Assert.Equal(0xFFFFFFFFu, c[254]);
            Assert.Equal(0xFFFF0000u, c[255]); // standard high saturation colour: red
        }

        [Fact]
        public void PaletteRangeKeepsItsMinimumSpanInsideTheLimits()
        {
            float min = 119.99f, max = 120f;
            Assert.Equal(0, ConfigurationDependentParams.AdjustPalMinPalMax(0.5f, 0.001f, -20f, 120f, ref min, ref max));
            Assert.Equal(119.5f, min, 3);
            Assert.Equal(120f, max, 3);
        }

        [Fact]
        public void BitmapPointsMapToSensorPixelsAndBack()
        {
            var mapper = new IRSensor2IRBitmapCoordinatesMapper(new Size(160, 120), new Size(320, 240), false, new Size(160, 120), 1f, false);
            Point[] points = { new Point(101, 51), new Point(400, 10) };
            Assert.Equal(1UL, mapper.MapIRImageBitmapPointsIntoIRSensorPoints(points, 2));
            Assert.Equal(new Point(50, 25), points[0]);
            Assert.Equal(IRSensor2IRBitmapCoordinatesMapper.UNMAPPED_POINT, points[1]);
            Point[] sensor = { new Point(50, 25) };
            mapper.MapIRSensorPointsIntoIRImageBitmapPoints(sensor, 1);
            Assert.Equal(new Point(100, 50), sensor[0]);
        }

        // A version 2, little-endian IS2 file of one named text segment: header, one table entry,
        // the key and value with 16-bit character counts.
        private static byte[] TextOnlyIS2(string name, string value)
        {
            var segment = new System.IO.MemoryStream();
            foreach (string s in new[] { name, value })
            {
                segment.Write(BitConverter.GetBytes((ushort)s.Length), 0, 2);
                byte[] chars = Encoding.Unicode.GetBytes(s);
                segment.Write(chars, 0, chars.Length);
            }
            var file = new System.IO.MemoryStream();
            file.Write(new byte[] { 0x00, 0x02, 0x02, 0x00 }, 0, 4);      // magic 2 (little endian), version 2
            file.Write(BitConverter.GetBytes(3), 0, 4);                   // camera family
            file.Write(BitConverter.GetBytes(1u), 0, 4);                  // one table entry
            file.Write(new byte[32], 0, 32);                              // file and image signatures
            file.Write(BitConverter.GetBytes((uint)SegmentType.ST_TEXT_BLOB), 0, 4);
            file.Write(BitConverter.GetBytes((uint)segment.Length), 0, 4);
            segment.WriteTo(file);
            return file.ToArray();
        }

        private static unsafe BufferedIO_RAM InRam(byte[] bytes)
        {
            var io = new BufferedIO_RAM(false);
            fixed (byte* b = bytes)
                Assert.Equal(0, io.Write(b, bytes.Length, 0, true));
            return io;
        }

        private static string ReadText(IS2Loader loader, string name)
        {
            int idx = loader.FindNamedTextSegment(name);
            Assert.True(idx >= 0);
            return loader.GetStringPropertyAt(idx, null).GetPropertyValue();
        }

        [Fact]
        public void TextSegmentSurvivesReadAndSave()
        {
            int err = -1;
            IS2Loader loader = IS2Loader.LoadIS2(InRam(TextOnlyIS2("Title", "Boiler room")), 0, ref err);
            Assert.Equal(0, err);
            Assert.Equal("Boiler room", ReadText(loader, "Title"));

            var saved = new BufferedIO_RAM(false);
            Assert.Equal(0, loader.Save(saved));
            IS2Loader reloaded = IS2Loader.LoadIS2(saved, 0, ref err);
            Assert.Equal(0, err);
            Assert.Equal("Boiler room", ReadText(reloaded, "Title"));
        }
    }
}
