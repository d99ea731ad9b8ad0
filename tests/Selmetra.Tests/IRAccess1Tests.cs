using System;
using System.Drawing;
using System.Security.Cryptography;
using System.Text;
using Selmetra.Thermography.IRAccess;
using Selmetra.Thermography.IRAccess1;
using Selmetra.Thermography.IRImage;
using Selmetra.Thermography.IS2;
using Selmetra.Thermography.LibSupport1;
using Xunit;

namespace Selmetra.Tests
{
    // 018 IRAccess1, the legacy IS2 reader and writer: the rules its jobs rest on, and the jobs on
    // Romulus still images and movies made with the format's own records (the other families'
    // temperature conversions are not ported, so they don't open).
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
        public void HotMetalVTHasTheHotMetalSaturationColours()
        {
            int err = -1;
            Assert.Equal(0xFF000000u, IRPaletteDef.GetStdSaturationColor(IR_PALETTE.HOT_METAL_VT, true, true, ref err));
            Assert.Equal(0, err);
            Assert.Equal(0xFFFFFFFFu, IRPaletteDef.GetStdSaturationColor(IR_PALETTE.HOT_METAL_VT, false, true, ref err));
            Assert.Equal(0, err);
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

        // A version 2, little-endian IS2 file: header (magic, version, camera family, table
        // size, signatures), the table (each entry's type and size), then the segments' data.
        private static byte[] IS2File(TI_FAMILY family, params Tuple<SegmentType, byte[]>[] segments)
        {
            var file = new System.IO.MemoryStream();
            file.Write(new byte[] { 0x00, 0x02, 0x02, 0x00 }, 0, 4);      // magic 2 (little endian), version 2
            file.Write(BitConverter.GetBytes((int)family), 0, 4);
            file.Write(BitConverter.GetBytes((uint)segments.Length), 0, 4);
            file.Write(new byte[32], 0, 32);                              // file and image signatures
            foreach (var segment in segments)
            {
                file.Write(BitConverter.GetBytes((uint)segment.Item1), 0, 4);
                file.Write(BitConverter.GetBytes((uint)segment.Item2.Length), 0, 4);
            }
            foreach (var segment in segments)
                file.Write(segment.Item2, 0, segment.Item2.Length);
            return file.ToArray();
        }

        // One named text segment: the key and value with 16-bit character counts.
        private static byte[] TextOnlyIS2(string name, string value)
        {
            var segment = new System.IO.MemoryStream();
            foreach (string s in new[] { name, value })
            {
                segment.Write(BitConverter.GetBytes((ushort)s.Length), 0, 2);
                byte[] chars = Encoding.Unicode.GetBytes(s);
                segment.Write(chars, 0, chars.Length);
            }
            return IS2File((TI_FAMILY)3, Tuple.Create(SegmentType.ST_TEXT_BLOB, segment.ToArray()));
        }

        private static unsafe byte[] Bytes<T>(T value, int size) where T : unmanaged
        {
            byte[] bytes = new byte[size];
            fixed (byte* b = bytes)
                *(T*)b = value;
            return bytes;
        }

        // A Romulus still image (its fixed 120x160 sensor): camera info, image info, temperatures
        // stored as hundredths of a degree (20 C at the top left, rising 0.1 C per column and per
        // row), calibration data and palette record, in the layouts their segment classes check.
        private const int RomulusWidth = 120, RomulusHeight = 160;
        private const string RomulusModel = "R-120";

        private static float RomulusPixelTempC(int col, int row)
        {
            return 20f + (col + row) * 0.1f;
        }

        private static unsafe byte[] RomulusIS2(bool isMovie = false)
        {
            var info = new THERMAL_IMAGE_INFO_DATA_V2
            {
                version = 2, structSize = 332, flags = (uint)TemperatureUnit.Celsius << 20,
                captureWindowsTimestamp = new DateTime(2020, 5, 4, 10, 30, 0, DateTimeKind.Utc).ToFileTimeUtc(),
            };
            var header = new Selmetra.Thermography.IRData.T_DATA_HEADER_V2
            {
                version = 2, headerSize = 60, width = RomulusWidth, height = RomulusHeight, temperatureDivisor = 100,
                capturedEmissivity = 0.95f, capturedTransmissionFactor = 1f, capturedBackgroundTempC = 20f,
            };
            byte[] tData = Bytes(header, 60 + RomulusWidth * RomulusHeight * 2);
            for (int row = 0; row < RomulusHeight; row++)
                for (int col = 0; col < RomulusWidth; col++)
                    BitConverter.GetBytes((short)Math.Round(RomulusPixelTempC(col, row) * 100)).CopyTo(tData, 60 + (row * RomulusWidth + col) * 2);
            var cal = new ROMULUS_CALIBRATION_DATA_V3
            {
                version = 3, structSize = 568, m_computationID = 6, m_thcisize = 52,
                m_lowestCalTemp = -20f, m_highestCalTemp = 350f, m_minDisplayableTemp = -20f, m_maxDisplayableTemp = 350f,
                m_minValidRangeTemp = -20f, m_maxValidRangeTemp = 350f, m_resolution = 0.1f,
                m_minValidSensorValue = -20, m_maxValidSensorValue = 350,
            };
            ((float*)cal.tempTab)[0] = -20f;
            ((float*)cal.tempTab)[1] = 350f;
            var palette = new IR_PALETTE_DATA_V2
            {
                uVersion = 2, uSizeInBytes = 96, fMinPalSpanManualScale = 2f, fMinPalSpanAutoScale = 2f,
                iPaletteScheme = (int)IR_PALETTE.GRAYSCALE, uScaleMode = (int)Selmetra.Thermography.IRData.PaletteScaleMode.PALETTE_SCALE_MODE_MANUAL,
                fRangeMin = 20f, fRangeMax = 50f,
            };
            var camera = new THERMAL_IMAGER_INFO_DATA_V2
            {
                version = 2, structSize = 372, cameraFamily = (int)TI_FAMILY.ROMULUS_TI_FAMILY,
                irSensorWidth = RomulusWidth, irSensorHeight = RomulusHeight, numCenterPointPixels = 1,
            };
            byte[] cameraInfo = Bytes(camera, 372);
            Encoding.Unicode.GetBytes(RomulusModel).CopyTo(cameraInfo, 180);     // company, model, serial: 32 UTF-16 units each from 116
            return IS2File(TI_FAMILY.ROMULUS_TI_FAMILY,
                Tuple.Create(SegmentType.ST_GLADIATOR_CAMERA_INFO_PACKET, cameraInfo),
                Tuple.Create(SegmentType.ST_IR_SIMPLE_IMAGE_INFO, Bytes(info, 332)),
                Tuple.Create(isMovie ? SegmentType.ST_MOVIE : SegmentType.ST_T_DATA, isMovie ? RomulusMovieFrames() : tData),
                Tuple.Create(SegmentType.ST_CAL_DATA, Bytes(cal, 568)),
                Tuple.Create(SegmentType.ST_PALETTE_INFO, Bytes(palette, 96)));
        }

        // A movie's temperatures: a T_VIDEO_V1 header, then each frame's header and its 160x120
        // landscape pixels in rows; the sensor (120x160) reads column y of the stored frame from
        // its bottom row up. Frame f is 5 C warmer than frame f - 1. The field at 24 is copied
        // into an exported frame's T data as its pixel order: 1, the order the export writes.
        private static unsafe byte[] RomulusMovieFrames()
        {
            const int frames = 2, frameBytes = 60 + 160 * 120 * 2;
            var header = new T_VIDEO_V1
            {
                version = 1, headerSize = 48, numFrames = frames, width = RomulusWidth, height = RomulusHeight,
                rangeIndex = 1, bestRawDiv = 100f, emissivity = 0.95f, transmissionCoeff = 1f, bkgndTemp = 20f,
            };
            byte[] data = new byte[48 + frames * frameBytes];
            Bytes(header, 48).CopyTo(data, 0);
            for (int f = 0; f < frames; f++)
            {
                var frame = new T_VIDEO_FRAME_V2 { nextFrameOffset = frameBytes, fileFrameIndex = f, frameType = (int)T_VIDEO_FRAME_TYPE.INT16_CT_TDATA, frameTimeDeltaMS = (uint)(f * 100) };
                int start = 48 + f * frameBytes;
                Bytes(frame, 60).CopyTo(data, start);
                for (int row = 0; row < 120; row++)
                    for (int col = 0; col < 160; col++)
                        BitConverter.GetBytes((short)Math.Round((RomulusPixelTempC(119 - row, col) + 5 * f) * 100)).CopyTo(data, start + 60 + (row * 160 + col) * 2);
            }
            return data;
        }

        private static string WriteTempIS2(byte[] bytes)
        {
            string path = System.IO.Path.Combine(System.IO.Path.GetTempPath(), Guid.NewGuid().ToString("N") + ".is2");
            System.IO.File.WriteAllBytes(path, bytes);
            return path;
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

        [Fact]
        public void FileEndingInASegmentOfARefusedTypeLoadsAsWhenItStandsFirst()
        {
            byte[] text = new byte[] { 5, 0, (byte)'T', 0, (byte)'i', 0, (byte)'t', 0, (byte)'l', 0, (byte)'e', 0, 1, 0, (byte)'A', 0 };
            int err = -1;
            IS2Loader loader = IS2Loader.LoadIS2(InRam(IS2File((TI_FAMILY)3, Tuple.Create(SegmentType.ST_TEXT_BLOB, text),
                Tuple.Create(SegmentType.ST_ENCRYPTED_DATA, new byte[] { 1, 2, 3, 4 }))), 0, ref err);
            Assert.Equal(0, err);
            Assert.Equal("A", ReadText(loader, "Title"));
        }

        [Fact]
        public void FileWithTwentyTextSegmentsIsSavedAndReadBack()
        {
            // Twenty segments fill the smallest segment table the writer makes.
            var segments = new Tuple<SegmentType, byte[]>[20];
            for (int i = 0; i < segments.Length; i++)
            {
                var segment = new System.IO.MemoryStream();
                foreach (string s in new[] { "Note" + i, "Valve " + i })
                {
                    segment.Write(BitConverter.GetBytes((ushort)s.Length), 0, 2);
                    byte[] chars = Encoding.Unicode.GetBytes(s);
                    segment.Write(chars, 0, chars.Length);
                }
                segments[i] = Tuple.Create(SegmentType.ST_TEXT_BLOB, segment.ToArray());
            }
            int err = -1;
            IS2Loader loader = IS2Loader.LoadIS2(InRam(IS2File((TI_FAMILY)3, segments)), 0, ref err);
            Assert.Equal(0, err);

            var saved = new BufferedIO_RAM(false);
            Assert.Equal(0, loader.Save(saved));
            IS2Loader reloaded = IS2Loader.LoadIS2(saved, 0, ref err);
            Assert.Equal(0, err);
            Assert.Equal("Valve 19", ReadText(reloaded, "Note19"));
        }

        [Fact]
        public unsafe void NewVersion3TemperatureHeaderGivesTheSegmentItsDimensions()
        {
            int err = -1;
            IS2Loader loader = IS2Loader.LoadIS2(InRam(TextOnlyIS2("Title", "Boiler room")), 0, ref err);
            var segment = new PritaraTempDataSegment(loader);
            Selmetra.Thermography.IRData.T_DATA_HEADER_V3* header = segment.InitHeaderDataPtr_V3(60 + 4 * 3 * 2);
            header->irDataFormat = 1;
            header->irDataWidth = 4;
            header->irDataHeight = 3;
            Assert.True(segment.IsInitialized());
        }

        [Fact]
        public void PritaraThumbnailWithItsDataRemovedGivesAPlaceholderImage()
        {
            // A version 4 thumbnail, 2x2 pixels, after its 14-word header.
            var thumb = new System.IO.MemoryStream();
            foreach (int word in new[] { 4, 56, 0, 2, 1, 2, 2, 0, 4, 16, 0, 0, 0, 0 })
                thumb.Write(BitConverter.GetBytes(word), 0, 4);
            thumb.Write(new byte[8], 0, 8);
            int err = -1;
            IS2Loader loader = IS2Loader.LoadIS2(InRam(IS2File(TI_FAMILY.PRITARA_TI_FAMILY, Tuple.Create(SegmentType.ST_THUMBNAIL_IMAGE_INDEX_BASED, thumb.ToArray()))), 0, ref err);
            Assert.Equal(0, err);
            var thumbnail = Selmetra.Thermography.IRData.IIRDataServices.GetTIDeviceSideThumbnailData(loader, false);
            Assert.Equal(0, thumbnail.SetThumbnailImage(null));
            using (Bitmap bmp = thumbnail.GetThumbnailImage())
                Assert.Equal(Color.ForestGreen.ToArgb(), bmp.GetPixel(0, 0).ToArgb());
        }
        [Fact]
        public void FileNameWithoutExtensionIsNotLoaded()
        {
            using (var file = new IRFileExObject_internal())
                Assert.Null(file.Load(System.IO.Path.Combine(System.IO.Path.GetTempPath(), "thermogram"), null, false));
        }
        [Fact]
        public void RomulusStillImageOpensWithItsTemperaturesAndBitmap()
        {
            string path = WriteTempIS2(RomulusIS2());
            try
            {
                // 011's file object hands a legacy file to 018.
                using (var file = new Selmetra.Thermography.IRAccess.IRFileExObject())
                using (var img = (IRImg)file.Load(path, null, false))
                {
                    Assert.Equal(new Size(RomulusWidth, RomulusHeight), ((IRImgISI)img).IRSensorSize);
                    Assert.Equal(RomulusPixelTempC(30, 40), img.GetIRSensorTemp(30, 40, TemperatureUnit.Celsius), 2);
                    Assert.Equal(RomulusPixelTempC(60, 60) * 1.8 + 32, img.GetIRSensorTemp(60, 60, TemperatureUnit.Fahrenheit), 2);

                    double average;
                    int minIdx, maxIdx;
                    double[] temps = img.GetTempMapOfIRSensor(new Rectangle(0, 0, RomulusWidth, RomulusHeight), out average, out minIdx, out maxIdx, TemperatureUnit.Celsius);
                    Assert.Equal(20.0, temps[minIdx], 2);
                    Assert.Equal(RomulusPixelTempC(RomulusWidth - 1, RomulusHeight - 1), temps[maxIdx], 2);
                    Assert.Equal(20.0 + 0.1 * ((RomulusWidth - 1) / 2.0 + (RomulusHeight - 1) / 2.0), average, 2);

                    using (Bitmap bmp = img.GetIRBitmap(RomulusWidth, RomulusHeight, System.Drawing.Imaging.PixelFormat.Format32bppArgb, System.Drawing.Drawing2D.InterpolationMode.NearestNeighbor))
                    {
                        Color cold = bmp.GetPixel(0, 0), hot = bmp.GetPixel(RomulusWidth - 1, RomulusHeight - 1);
                        Assert.True(cold.R < hot.R);
                    }
                }
            }
            finally
            {
                System.IO.File.Delete(path);
            }
        }

        private static Color MidPixel(IRImg img)
        {
            using (Bitmap bmp = img.GetIRBitmap(RomulusWidth, RomulusHeight, System.Drawing.Imaging.PixelFormat.Format32bppArgb, System.Drawing.Drawing2D.InterpolationMode.NearestNeighbor))
                return bmp.GetPixel(60, 80);
        }

        [Fact]
        public void RomulusEmissivityBackgroundTransmissionPaletteAndRangeChangeTheImage()
        {
            string path = WriteTempIS2(RomulusIS2());
            try
            {
                using (var file = new IRFileExObject_internal())
                using (var img = (IRImg)file.Load(path, null, false))
                {
                    double stored = img.GetIRSensorTemp(100, 100, TemperatureUnit.Celsius);   // 40 C, above the 20 C background
                    Assert.Equal(0.5, img.SetEmissivity(0.5), 3);
                    double lowEmissivity = img.GetIRSensorTemp(100, 100, TemperatureUnit.Celsius);
                    Assert.True(lowEmissivity > stored + 5);
                    img.SetBackgroundTemp(30, TemperatureUnit.Celsius);
                    Assert.True(img.GetIRSensorTemp(100, 100, TemperatureUnit.Celsius) < lowEmissivity);
                    double beforeTransmission = img.GetIRSensorTemp(100, 100, TemperatureUnit.Celsius);
                    img.SetTransmissionCorrectionCoefficient(0.8f);
                    Assert.True(img.GetIRSensorTemp(100, 100, TemperatureUnit.Celsius) > beforeTransmission);

                    Color gray = MidPixel(img);
                    Assert.Equal(gray.R, gray.B);
                    IRPaletteSettings palette = img.Palette.Settings;
                    palette.PaletteScheme = IR_PALETTE.IRONBOW;
                    Color ironbow = MidPixel(img);
                    Assert.NotEqual(ironbow.R, ironbow.B);

                    palette.TempRange.SetHighBoundaryTemp(200);
                    palette.TempRange.SetLowBoundaryTemp(150);
                    Assert.Equal(MidPixel(img), palette.Palette.GetPaletteColorForTemp(100, TemperatureUnit.Celsius));
                    Assert.NotEqual(ironbow, MidPixel(img));
                }
            }
            finally
            {
                System.IO.File.Delete(path);
            }
        }
        [Fact]
        public void RomulusImageSavedAndSavedAsReopensWithItsChanges()
        {
            string path = WriteTempIS2(RomulusIS2());
            string copy = System.IO.Path.ChangeExtension(path, null) + "-copy.is2";
            try
            {
                double changed;
                using (var file = new IRFileExObject_internal())
                using (var img = (IRImg)file.Load(path, null, false))
                {
                    img.SetEmissivity(0.7);
                    changed = img.GetIRSensorTemp(100, 100, TemperatureUnit.Celsius);
                    file.Save(null, false);
                    img.SetBackgroundTemp(30, TemperatureUnit.Celsius);
                    img.Title = "Boiler room";
                    ((IRImageInfo)img).Comments = "valve 3 runs hot";
                    file.SaveAs(copy, null, false);
                }
                using (var file = new IRFileExObject_internal())
                using (var img = (IRImg)file.Load(path, null, false))
                {
                    Assert.Equal(0.7, img.GetEmissivity(), 3);
                    Assert.Equal(20.0, img.GetBackgroundTemp(TemperatureUnit.Celsius), 3);
                    Assert.Equal(changed, img.GetIRSensorTemp(100, 100, TemperatureUnit.Celsius), 2);
                }
                using (var file = new IRFileExObject_internal())
                using (var img = (IRImg)file.Load(copy, null, false))
                {
                    Assert.Equal(0.7, img.GetEmissivity(), 3);
                    Assert.Equal(30.0, img.GetBackgroundTemp(TemperatureUnit.Celsius), 3);
                    Assert.Equal("Boiler room", img.Title);
                    Assert.Equal("valve 3 runs hot", ((IRImageInfo)img).Comments);
                }
            }
            finally
            {
                System.IO.File.Delete(path);
                System.IO.File.Delete(copy);
            }
        }
        [Fact]
        public void RomulusRectangleMarkerMeasuresItsAreaAndIsSaved()
        {
            string path = WriteTempIS2(RomulusIS2());
            try
            {
                using (var file = new IRFileExObject_internal())
                using (var img = (IRImg)file.Load(path, null, false))
                {
                    IRMarker2 marker = img.CreatePointRectEllipseMarker(IR_MARKER_TYPE.RECTANGLE, new Rectangle(10, 20, 30, 40), "R1", true, true);
                    Assert.Equal(RomulusPixelTempC(10, 20), marker.GetMinTemp(TemperatureUnit.Celsius), 2);
                    Assert.Equal(RomulusPixelTempC(39, 59), marker.GetMaxTemp(TemperatureUnit.Celsius), 2);
                    Assert.Equal(1, img.GetMarkerCount(IR_MARKER_TYPE.RECTANGLE));
                    file.Save(null, false);
                }
                using (var file = new IRFileExObject_internal())
                using (var img = (IRImg)file.Load(path, null, false))
                {
                    IRMarker2 marker = img.GetMarkerByIndex(IR_MARKER_TYPE.RECTANGLE, 0);
                    Assert.Equal("R1", marker.Name);
                    Assert.Equal(new Rectangle(10, 20, 30, 40), marker.SensorLocation);
                    Assert.Equal(RomulusPixelTempC(39, 59), marker.GetMaxTemp(TemperatureUnit.Celsius), 2);
                }
            }
            finally
            {
                System.IO.File.Delete(path);
            }
        }
        [Fact]
        public void RomulusMarkerTakesItsOwnBackgroundTemperatureAndKeepsTheImageEmissivity()
        {
            string path = WriteTempIS2(RomulusIS2());
            try
            {
                using (var file = new IRFileExObject_internal())
                using (var img = (IRImg)file.Load(path, null, false))
                {
                    img.SetEmissivity(0.7);
                    IRMarker2 marker = img.CreatePointRectEllipseMarker(IR_MARKER_TYPE.RECTANGLE, new Rectangle(10, 20, 30, 40), "R1", true, true);
                    Assert.Equal(25.0, marker.SetBackgroundTemp(25, TemperatureUnit.Celsius), 3);
                    Assert.Equal(25.0, marker.GetBackgroundTemp(TemperatureUnit.Celsius), 3);
                    Assert.Equal(0.7, marker.GetEmissivity(), 3);
                    Assert.Equal(20.0, img.GetBackgroundTemp(TemperatureUnit.Celsius), 3);
                }
            }
            finally
            {
                System.IO.File.Delete(path);
            }
        }
        [Fact]
        public void RomulusImageOpensThroughTheFilePlugIns()
        {
            // The host's Open: ImageLoader asks each plug-in (each loads the file and keeps it open),
            // then the IS2 plug-in loads it again.
            Selmetra.Thermography.IRAccess.Language.LanguageLookup.CurrentUICulture = Selmetra.Thermography.IRAccess.Language.LanguageLookup.EN;
            string path = WriteTempIS2(RomulusIS2());
            try
            {
                var image = Assert.IsType<Selmetra.Thermography.SmartView.OpenAccessPlugIn.OANemesisImage>(Selmetra.Thermography.SmartView.Components.ImageLoader.LoadImage(path));
                Assert.Equal(RomulusPixelTempC(30, 40), image.GetSensorTemperature(0, 30, 40).Celsius, 2);
                Assert.Equal(RomulusModel, image.Model);
                Selmetra.Thermography.SmartView.Components.ImageLoader.UnloadImage(image);
            }
            finally
            {
                System.IO.File.Delete(path);
            }
        }
        [Fact]
        public void RomulusAudioNoteIsSavedAndReadBack()
        {
            // A note in the sound camera's format (16 kHz, 8 bits), as a wave file.
            System.IO.Directory.CreateDirectory(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData));
            byte[] samples = new byte[1600];
            for (int i = 0; i < samples.Length; i++)
                samples[i] = (byte)(128 + 100 * Math.Sin(i / 5.0));
            string wav = System.IO.Path.Combine(System.IO.Path.GetTempPath(), Guid.NewGuid() + ".wav");
            using (var w = Selmetra.Thermography.AudioLib.WaveFile.CreateNewWaveFileForOutput(wav, Selmetra.Thermography.AudioLib.GladiatorAudioStream.RomulusAudioFormat, System.IO.FileAccess.ReadWrite, false))
                w.Write(samples, 0, samples.Length);
            string path = WriteTempIS2(RomulusIS2());
            try
            {
                using (var file = new IRFileExObject_internal())
                using (var img = (IRImgISI)file.Load(path, null, false))
                using (var note = new Selmetra.Thermography.AudioLib.GladiatorAudioStream(wav))
                {
                    img.AudioAnnotation = note;
                    file.Save(null, false);
                }
                using (var file = new IRFileExObject_internal())
                using (var img = (IRImgISI)file.Load(path, null, false))
                using (var note = (Selmetra.Thermography.AudioLib.GladiatorAudioStream)img.AudioAnnotation)
                {
                    Assert.True(note.AudioDataFormat == Selmetra.Thermography.AudioLib.GladiatorAudioStream.RomulusAudioFormat);
                    Assert.Equal(samples, (byte[])note.GetHardwareCompatibleAudioData(0, typeof(byte)));
                }
            }
            finally
            {
                System.IO.File.Delete(path);
                System.IO.File.Delete(wav);
            }
        }
        [Fact]
        public void RomulusMovieFramesReadAndOneExportsAsAStillImage()
        {
            string path = System.IO.Path.ChangeExtension(WriteTempIS2(RomulusIS2(true)), ".is3");
            System.IO.File.Move(System.IO.Path.ChangeExtension(path, ".is2"), path);
            string still = System.IO.Path.ChangeExtension(path, null) + "-frame.is2";
            try
            {
                using (var file = new IRFileExObject_internal())
                using (var movie = (IRMovieObjectISI)file.Load(path, null, false))
                {
                    Assert.Equal(RomulusPixelTempC(30, 40), movie.GetIRSensorTemp(0, 30, 40, TemperatureUnit.Celsius), 2);
                    Assert.Equal(RomulusPixelTempC(30, 40) + 5, movie.GetIRSensorTemp(1, 30, 40, TemperatureUnit.Celsius), 2);

                    Assert.True(movie.CleanupIS2(1, null));
                    file.SaveAs(still, null, false);
                }
                using (var file = new IRFileExObject_internal())
                using (var img = (IRImg)file.Load(still, null, false))
                    Assert.Equal(RomulusPixelTempC(30, 40) + 5, img.GetIRSensorTemp(30, 40, TemperatureUnit.Celsius), 2);
            }
            finally
            {
                System.IO.File.Delete(path);
                System.IO.File.Delete(still);
            }
        }

        // The IS2 file with one more segment at the end of its table and data.
        private static byte[] WithSegment(byte[] is2, SegmentType type, byte[] data)
        {
            int count = BitConverter.ToInt32(is2, 8), tableEnd = 44 + count * 8;
            var file = new System.IO.MemoryStream();
            file.Write(is2, 0, 8);
            file.Write(BitConverter.GetBytes(count + 1), 0, 4);
            file.Write(is2, 12, tableEnd - 12);
            file.Write(BitConverter.GetBytes((uint)type), 0, 4);
            file.Write(BitConverter.GetBytes((uint)data.Length), 0, 4);
            file.Write(is2, tableEnd, is2.Length - tableEnd);
            file.Write(data, 0, data.Length);
            return file.ToArray();
        }

        [Fact]
        public void RomulusMovieWithAVisibleLightVideoOpensWithIt()
        {
            var header = new VL_VIDEO_V2 { version = 2, headerSize = 76, numFrames = 2, dataWidth = 240, dataHeight = 320 };
            string path = System.IO.Path.ChangeExtension(WriteTempIS2(WithSegment(RomulusIS2(true), SegmentType.ST_VL_DATA_VIDEO, Bytes(header, 76))), ".is3");
            System.IO.File.Move(System.IO.Path.ChangeExtension(path, ".is2"), path);
            try
            {
                using (var file = new IRFileExObject_internal())
                using (var movie = (IRMovieObjectISI)file.Load(path, null, false))
                {
                    Assert.True(movie.HasEmbeddedControlMovie);
                    Assert.Equal(RomulusPixelTempC(30, 40), movie.GetIRSensorTemp(0, 30, 40, TemperatureUnit.Celsius), 2);
                }
            }
            finally
            {
                System.IO.File.Delete(path);
            }
        }

        [Fact]
        public void RomulusMeterReadingsReadEachFromItsOwnRecord()
        {
            // Wireless meter data: a 36-byte header, one 192-byte device, then 32-byte records
            // whose last 20 bytes are the measurement text; the first fills all 20.
            var meter = new System.IO.MemoryStream();
            meter.Write(BitConverter.GetBytes(1), 0, 4);
            meter.Write(BitConverter.GetBytes(36), 0, 4);
            meter.Write(new byte[20], 0, 20);
            meter.Write(BitConverter.GetBytes(1), 0, 4);
            meter.Write(BitConverter.GetBytes(2), 0, 4);
            byte[] device = new byte[192];
            BitConverter.GetBytes(7).CopyTo(device, 0);
            meter.Write(device, 0, device.Length);
            foreach (string text in new[] { "+0231.5 VAC AUTO  HV", "21.5 A" })
            {
                byte[] record = new byte[32];
                BitConverter.GetBytes(7).CopyTo(record, 0);
                Encoding.ASCII.GetBytes(text).CopyTo(record, 12);
                meter.Write(record, 0, record.Length);
            }
            string path = WriteTempIS2(WithSegment(RomulusIS2(), SegmentType.ST_FWCS, meter.ToArray()));
            try
            {
                using (var file = new IRFileExObject_internal())
                using (var img = (IRImgISI)file.Load(path, null, false))
                {
                    SelmetraWirelessMeterMeasurement[] readings = img.MeterData.GetMeasurementList(0);
                    Assert.Equal(2, readings.Length);
                    // The full text stops at its record's end, not in the next record's device number.
                    Assert.True((readings[0].FullMeasurementString ?? "").Length <= 20);
                    Assert.Equal("21.5 A", readings[1].FullMeasurementString);
                }
            }
            finally
            {
                System.IO.File.Delete(path);
            }
        }

        [Fact]
        public void RomulusMarkerCanBeCreatedAfterAllOfItsTypeAreDeleted()
        {
            string path = WriteTempIS2(RomulusIS2());
            try
            {
                using (var file = new IRFileExObject_internal())
                using (var img = (IRImgISI)file.Load(path, null, false))
                {
                    img.CreatePointRectEllipseMarker(IR_MARKER_TYPE.RECTANGLE, new Rectangle(10, 20, 30, 40), "R1", true, true);
                    Assert.Equal(1, img.DeleteSpecifiedMarkers(IR_MARKER_TYPE.RECTANGLE));
                    IRMarker2 marker = img.CreatePointRectEllipseMarker(IR_MARKER_TYPE.RECTANGLE, new Rectangle(5, 5, 10, 10), "R2", true, true);
                    Assert.Equal(RomulusPixelTempC(14, 14), marker.GetMaxTemp(TemperatureUnit.Celsius), 2);
                    Assert.Equal(1, img.GetMarkerCount(IR_MARKER_TYPE.RECTANGLE));
                }
            }
            finally
            {
                System.IO.File.Delete(path);
            }
        }

        [Fact]
        public void RomulusTempMapWithOtherEmissivityAndBackgroundMatchesTheImageSetToThem()
        {
            string path = WriteTempIS2(RomulusIS2());
            try
            {
                using (var file = new IRFileExObject_internal())
                using (var img = (IRImg)file.Load(path, null, false))
                {
                    // A map asked for with other values than the stored ones converts each
                    // temperature back to energy with the stored values and forth with the new.
                    double average;
                    int minIdx, maxIdx;
                    double[] temps = img.GetTempMapOfIRSensorEx(new Rectangle(0, 0, RomulusWidth, RomulusHeight), 0.5, 30, out average, out minIdx, out maxIdx, TemperatureUnit.Celsius);
                    img.SetEmissivity(0.5);
                    img.SetBackgroundTemp(30, TemperatureUnit.Celsius);
                    Assert.Equal(img.GetIRSensorTemp(100, 100, TemperatureUnit.Celsius), temps[100 * RomulusWidth + 100], 1);
                }
            }
            finally
            {
                System.IO.File.Delete(path);
            }
        }

        [Fact]
        public void RomulusTempMapOfAnAreaGivesItsMinAndMaxIndicesInTheArea()
        {
            string path = WriteTempIS2(RomulusIS2());
            try
            {
                using (var file = new IRFileExObject_internal())
                using (var img = (IRImg)file.Load(path, null, false))
                {
                    double average;
                    int minIdx, maxIdx;
                    double[] temps = img.GetTempMapOfIRSensor(new Rectangle(10, 20, 30, 40), out average, out minIdx, out maxIdx, TemperatureUnit.Celsius);
                    Assert.Equal(30 * 40, temps.Length);
                    Assert.Equal(0, minIdx);
                    Assert.Equal(30 * 40 - 1, maxIdx);
                    Assert.Equal(RomulusPixelTempC(39, 59), temps[maxIdx], 2);
                }
            }
            finally
            {
                System.IO.File.Delete(path);
            }
        }

        [Fact]
        public void AnnotationsIterateToTheirEndAndDelete()
        {
            var block = new IRAnnotationsBlockObject();
            foreach (string name in new[] { "Area", "Asset" })
                block.CreateAnnotation(name, IR_ANNOTATION_TYPE.SINGLE_VALUE).CreateAnnotationValue("Boiler", "Boiler", true);
            int count = 0;
            for (IRAnnotation a = block.GetFirstSelectedAnnotation(); a != null; a = block.GetNextSelectedAnnotation())
                count++;
            Assert.Equal(2, count);
            IRAnnotation area = block.GetAnnotationByName("Area");
            Assert.NotNull(area.GetFirstSelectedValue());
            Assert.Null(area.GetNextSelectedValue());
            block.DeleteAnnotation(area);
            Assert.Equal(1, block.AnnotationsCount);
        }
    }
}
