using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using Selmetra.Thermography.IRAccess;
using Selmetra.Thermography.IRAccess.Utilities;
using System.Runtime.InteropServices;
using Selmetra.Thermography.IRAccess.Phantom;
using Selmetra.Thermography.IRAccess.ProtocolBuffers;
using Selmetra.Thermography.IRAccess.Utilities.ImageProcessing;
using Xunit;
using TI_FAMILY = Selmetra.Thermography.IRAccess.ProtocolBuffers.TI_FAMILY;
using Legacy = Selmetra.Thermography.IRAccess.LegacyIS2;

namespace Selmetra.Tests
{
    public class IRAccessTests : IDisposable
    {
        readonly List<string> _files = new List<string>();

        public void Dispose()
        {
            foreach (string f in _files)
                File.Delete(f);
        }

        // A raw Phantom IR frame as the movie recorder hands it to the lossless encoder: a header
        // whose first two bytes give its length and bytes 34..37 the width and height, then the pixels.
        static byte[] PhantomFrame(int width, int height, Func<int, int, ushort> pixel)
        {
            const int headerLength = 64;
            byte[] frame = new byte[headerLength + width * height * 2];
            frame[0] = headerLength;
            frame[34] = (byte)width; frame[35] = (byte)(width >> 8);
            frame[36] = (byte)height; frame[37] = (byte)(height >> 8);
            int i = headerLength;
            for (int y = 0; y < height; y++)
                for (int x = 0; x < width; x++)
                {
                    ushort v = pixel(x, y);
                    frame[i++] = (byte)v;
                    frame[i++] = (byte)(v >> 8);
                }
            return frame;
        }

        [Fact]
        public void LosslessCodecRestoresKeyAndDeltaFrames()
        {
            byte[] first = PhantomFrame(32, 20, (x, y) => (ushort)(20000 + 37 * x + 11 * y));
            byte[] second = PhantomFrame(32, 20, (x, y) => (ushort)(20000 + 37 * x + 11 * y + ((x + y) % 7) - 3));
            using (EncodeStaticTree encodeTree = new EncodeStaticTree())
            using (DecodeStaticTree decodeTree = new DecodeStaticTree())
            {
                byte[] previousIn = null, previousOut = null;
                bool isKey = false;
                byte[] key = LosslessHighCompressionEncoder.EncodeData(first, ref previousIn, true, ref isKey, encodeTree.GetTree(), StaticHuffmanTree.StandardTree, DataFormatType.Phantom_IR_U16, 2);
                Assert.True(isKey);
                Assert.Equal(first, LosslessHighCompressionDecoder.Decode(key.Skip(1).ToArray(), ref previousOut, decodeTree));

                byte[] delta = LosslessHighCompressionEncoder.EncodeData(second, ref previousIn, false, ref isKey, encodeTree.GetTree(), StaticHuffmanTree.StandardTree, DataFormatType.Phantom_IR_U16, 2);
                Assert.False(isKey);
                Assert.True(delta.Length < second.Length);
                Assert.Equal(second, LosslessHighCompressionDecoder.Decode(delta.Skip(1).ToArray(), ref previousOut, decodeTree));
            }
        }

        [Fact]
        public void LosslessDeltaFrameWithOddChunkLengthRoundTrips()
        {
            // 31 x 21 pixels in 2 chunks: 1302 pixel bytes give 651 bytes a chunk, which must not
            // split a pixel. The delta is decoded against the first frame itself.
            byte[] first = PhantomFrame(31, 21, (x, y) => (ushort)(20000 + 37 * x + 11 * y));
            byte[] second = PhantomFrame(31, 21, (x, y) => (ushort)(20000 + 37 * x + 11 * y + ((x + y) % 7) - 3));
            using (EncodeStaticTree encodeTree = new EncodeStaticTree())
            using (DecodeStaticTree decodeTree = new DecodeStaticTree())
            {
                byte[] previousIn = null, previousOut = (byte[])first.Clone();
                bool isKey = false;
                LosslessHighCompressionEncoder.EncodeData(first, ref previousIn, true, ref isKey, encodeTree.GetTree(), StaticHuffmanTree.StandardTree, DataFormatType.Phantom_IR_U16, 2);
                byte[] delta = LosslessHighCompressionEncoder.EncodeData(second, ref previousIn, false, ref isKey, encodeTree.GetTree(), StaticHuffmanTree.StandardTree, DataFormatType.Phantom_IR_U16, 2);
                Assert.False(isKey);
                Assert.Equal(second, LosslessHighCompressionDecoder.Decode(delta.Skip(1).ToArray(), ref previousOut, decodeTree));
            }
        }

        [Fact]
        public void TemperatureUnitsConvert()
        {
            Assert.Equal(373.15, TemperatureMath.ConvertTemperatureUnits(100, TemperatureUnit.Celsius, TemperatureUnit.Kelvin), 6);
            Assert.Equal(212, TemperatureMath.ConvertTemperatureUnits(100, TemperatureUnit.Celsius, TemperatureUnit.Fahrenheit), 3);
            Assert.Equal(-40, TemperatureMath.ConvertTemperatureUnits(233.15, TemperatureUnit.Kelvin, TemperatureUnit.Fahrenheit), 3);
        }

        [Fact]
        public void TablePalettesRunFromColdToHotAndSaturateOutside()
        {
            Palette iron = new IronBowPalette(false, true);
            Assert.Equal(ColorF.Black.ToARGB(), iron.GetColor(0).ToARGB());
            Assert.Equal(ColorF.White.ToARGB(), iron.GetColor(1).ToARGB());
            Assert.Equal(iron.SaturateHighColor.ToARGB(), iron.GetColor(1.5).ToARGB());
            Assert.Equal(iron.SaturateLowColor.ToARGB(), iron.GetColor(-0.5).ToARGB());

            // Between two table entries the colour is blended.
            ColorF mid = new GlowBowPalette(false, false).GetColor(0.125);
            Assert.InRange(mid.R, 0.0, 1.0);
            Assert.True(mid.R > 0.0 && mid.R < 0.803922);

            // RGB565 tables (the _VT palettes) start at black.
            Assert.Equal(ColorF.Black.ToARGB(), new IronBowPalette_VT(false, false).GetColor(0).ToARGB());
            Assert.Equal(Color.FromArgb(255, 255, 255, 255).ToArgb(), new IronBowPalette(true, false).GetColor(0).ToARGB());
        }

        [Fact]
        public void FormulaPalettesShowBelowRangeValuesInTheColdColour()
        {
            Palette amber = new AmberPalette(false, false);
            Assert.Equal(amber.GetColor(0).ToARGB(), amber.GetColor(-0.5).ToARGB());
            Palette blueRed = new BlueRedPalette(false, false);
            Assert.Equal(blueRed.GetColor(0).ToARGB(), blueRed.GetColor(-0.5).ToARGB());
        }

        [Fact]
        public void PaletteBarImageIsHotAtTop()
        {
            Bitmap bar = IRPaletteDef.GetIRPaletteDefinition(Selmetra.Thermography.IRAccess.ProtocolBuffers.PaletteSchemes.PALSCHEME_GRAYSCALE_INVERTED, 256).GetPaletteImage(false, 15, 256);
            Assert.Equal(new Size(15, 256), bar.Size);
            Assert.NotEqual(bar.GetPixel(0, 0).ToArgb(), bar.GetPixel(0, 255).ToArgb());
        }

        [Fact]
        public void ColourMatrixMultiplies()
        {
            GeneralMatrix m = new GeneralMatrix(new double[] { 1, 2, 3, 4, 5, 6 }, 2);
            GeneralMatrix v = new GeneralMatrix(3, 1);
            v[0, 0] = 1; v[1, 0] = 0; v[2, 0] = -1;
            GeneralMatrix r = m.Multiply(v);
            Assert.Equal(-2, r[0, 0]);
            Assert.Equal(-2, r[1, 0]);
        }

        // Energy of a Gemini pixel at temperature t (Celsius): U2*t^2 + U1*t + U0 over -20..150 C.
        const float U0 = 10000f, U1 = 100f, U2 = 0.5f;
        static ushort GeminiEnergy(double t) { return (ushort)Math.Round(U2 * t * t + U1 * t + U0); }

        string TempFile(string ext)
        {
            string path = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ext);
            _files.Add(path);
            return path;
        }

        const int W = 320, H = 240;

        // A Gemini IR frame: a header row holding the frame's protocol-buffer attachment, then the
        // 16-bit energies of W x H pixels.
        static byte[] GeminiIRData(Func<int, int, double> tempC)
        {
            const int w = W, h = H;
            ATTACHMENT_DATA_VGPB attachment = new ATTACHMENT_DATA_VGPB { imageInfo = new THERMAL_IMAGE_INFO_DATA_VGPB { calRangeIndex = 0 } };
            MemoryStream header = new MemoryStream();
            ProtoBuf.Serializer.Serialize(header, attachment);
            byte[] irData = new byte[w * 2 + w * h * 2];
            Array.Copy(header.ToArray(), irData, (int)header.Length);
            for (int y = 0; y < h; y++)
                for (int x = 0; x < w; x++)
                {
                    ushort e = GeminiEnergy(tempC(x, y));
                    int i = w * 2 + (y * w + x) * 2;
                    irData[i] = (byte)e;
                    irData[i + 1] = (byte)(e >> 8);
                }
            return irData;
        }

        static THERMAL_IMAGER_INFO_DATA_GPB GeminiCamera()
        {
            const int w = W, h = H;
            CALIBRATION_DATE calDate = new CALIBRATION_DATE { calibrationYear4Digits = 2020, calibrationMonth = 1, calibrationDay = 2 };
            THERMAL_IMAGER_INFO_DATA_GPB camera = new THERMAL_IMAGER_INFO_DATA_GPB
            {
                cameraFamily = TI_FAMILY.TI_FAMILY_GEMINI,
                irSensorWidth = w, irSensorHeight = h, vlSensorWidth = 640, vlSensorHeight = 480,
                endUserPresentationWidth = w, endUserPresentationHeight = h,
                cameraCalibrationDate = calDate,
                softwareVersion = new VERSION_DATA_VGPB(),
                companyName32Chars = "Test", cameraSerialNumber32Chars = "T-1", irEngineSerialNumber32Chars = "E-1",
                cameraAudioCapability = new AUDIO_CAPABILITY_DATA_VGPB(),
            };
            return camera;
        }

        static CALIBRATION_DATA_VGPB GeminiCalibration()
        {
            CALIBRATION_DATE calDate = new CALIBRATION_DATE { calibrationYear4Digits = 2020, calibrationMonth = 1, calibrationDay = 2 };
            CALIBRATION_RANGE_INFO_VGPB range = new CALIBRATION_RANGE_INFO_VGPB
            {
                calRangeIndex = 0, maxCalRangeIndex = 0,
                calRangeMinTempC = -20, calRangeMaxTempC = 150, minDisplayableTempC = -20, maxDisplayableTempC = 150,
                minManualPaletteSpanDegreesC = 1, minAutoPaletteSpanDegreesC = 2,
            };
            range.geminiUInverseCurves.Add(new GEMINI_UINVERSE_CURVE_DESCRIPTOR_VGPB { startTempC = -20, endTempC = 150, U0 = U0, U1 = U1, U2 = U2 });
            CALIBRATION_DATA_VGPB calibration = new CALIBRATION_DATA_VGPB { cameraCalibrationDate = calDate };
            calibration.calRangesInfo.Add(range);
            return calibration;
        }

        static THERMAL_IMAGE_INFO_DATA_VGPB GeminiImageInfo()
        {
            const int w = W, h = H;
            THERMAL_IMAGE_INFO_DATA_VGPB imageInfo = new THERMAL_IMAGE_INFO_DATA_VGPB
            {
                calRangeIndex = 0, irDataWidth = w, irDataHeight = h, irScaleFactor = 1,
                irDataFormat = IR_DATA_FORMAT.IR_DATA_FORMAT_TOP_DOWN_PDATA_U16,
                capturedEmissivity = 1, capturedBackgroundTempC = 20, capturedTransmissionFactor = 1,
                imageDateTime = new THERMAL_IMAGE_DATE_TIME(),
                basicPresentationFlags = new THERMAL_IMAGE_BASIC_PRESENTATION_FLAGS_VGPB { irAlphaLevel = 255, showRadiometricAnnotations = true },
                irPaletteSetup = new IR_PALETTE_DATA_VGPB
                {
                    paletteSize = 256, paletteScheme = PaletteSchemes.PALSCHEME_IRONBOW, paletteScaleMode = PaletteScaleMode.PSM_AUTO,
                    paletteSaturationColorsChoice = PaletteSaturationColorChoice.PSCC_STANDARD,
                    paletteRangeMinTempC = 20, paletteRangeMaxTempC = 52,
                },
            };
            return imageInfo;
        }

        // A zip-format IS2 of the Gemini family, written with the loader's own writer.
        string WriteGeminiIS2(Func<int, int, double> tempC)
        {
            Dictionary<string, object> main = new Dictionary<string, object> { { "IR.data", GeminiIRData(tempC) }, { "IRImageInfo.gpbenc", GeminiImageInfo() } };
            Dictionary<string, object> state = new Dictionary<string, object>
            {
                { "CameraInfo.gpbenc", GeminiCamera() },
                { "CalibrationData.gpbenc", GeminiCalibration() },
                { "Images", new Dictionary<string, object> { { "Main", main } } },
                { "Markers", new Dictionary<string, object> { { "Standard", new Dictionary<string, object> { { "Centerpoint.gpbenc", GProtoHelpers.CreateStockPoint() } } } } },
            };
            string path = TempFile(".is2");
            Assert.True(ZipFileLoader.SaveToZip(path, state, null, false));
            return path;
        }

        static IRImg Open(IRFileExObject file, string path)
        {
            DebuggingLogger log = new DebuggingLogger { LoggingArea = DebugLogArea.DataFileLoading, LoggingLevel = DebugLogLevels.AppErrors };
            IRImg img = file.Load(path, 0, null, log, false) as IRImg;
            Assert.True(img != null, log.LogData.ToString());
            return img;
        }

        [Fact]
        public void GeminiIS2OpensWithTemperatures()
        {
            string path = WriteGeminiIS2((x, y) => 20 + x / 10.0);
            using (IRFileExObject file = new IRFileExObject())
            {
                IRImg img = Open(file, path);
                Assert.Equal(new Size(320, 240), img.CameraInfo.IRSensorSize);
                Assert.InRange(img.GetIRSensorTemp(0, 0, TemperatureUnit.Celsius), 19.95, 20.05);
                Assert.InRange(img.GetIRSensorTemp(319, 100, TemperatureUnit.Celsius), 51.85, 51.95);
                Assert.InRange(img.GetIRSensorTemp(319, 100, TemperatureUnit.Kelvin), 325.0, 325.1);
            }
        }

        [Fact]
        public void EditedGeminiIS2IsSavedAndReopened()
        {
            string path = WriteGeminiIS2((x, y) => x < 160 ? 20 : 60);
            string copy = TempFile(".is2");
            using (IRFileExObject file = new IRFileExObject())
            {
                IRImg img = Open(file, path);
                Bitmap ir = img.GetIRBitmap(320, 240, System.Drawing.Imaging.PixelFormat.Format32bppArgb, System.Drawing.Drawing2D.InterpolationMode.NearestNeighbor);
                Assert.Equal(new Size(320, 240), ir.Size);
                // The BITMAP_OBJECT_TYPE form (for COM and WPF clients) in its GDI+ kind.
                Assert.IsType<Bitmap>(img.GetIRBitmap(BITMAP_OBJECT_TYPE.NET_BITMAP, 160, 120));
                Assert.NotEqual(ir.GetPixel(10, 10).ToArgb(), ir.GetPixel(300, 10).ToArgb());

                img.SetEmissivity(0.9);
                img.Palette.Settings.PaletteScheme = IR_PALETTE.RAINBOW;
                img.CreatePointRectEllipseMarker(IR_MARKER_TYPE.RECTANGLE, new Rectangle(200, 50, 40, 30), "Box", true, true);
                file.SaveAs(copy, null, false);
            }
            using (IRFileExObject file = new IRFileExObject())
            {
                IRImg img = Open(file, copy);
                Assert.Equal(0.9, img.GetEmissivity(), 3);
                Assert.Equal(IR_PALETTE.RAINBOW, img.Palette.Settings.PaletteScheme);
                Assert.Equal(1, img.GetUserDefinedMarkerCount());
                // With emissivity below 1 an object warmer than the 20 C background reads warmer.
                Assert.True(img.GetIRSensorTemp(300, 10, TemperatureUnit.Celsius) > 60.5);
                Assert.InRange(img.GetIRSensorTemp(10, 10, TemperatureUnit.Celsius), 19.9, 20.1);
            }
        }

        [Fact]
        public void MarkerConfigTextAndMarkupSurviveSaveAs()
        {
            string path = WriteGeminiIS2((x, y) => 20);
            string copy = TempFile(".is2");
            using (IRFileExObject file = new IRFileExObject())
            {
                IRImg img = Open(file, path);
                IRMarker2 box = img.CreatePointRectEllipseMarker(IR_MARKER_TYPE.RECTANGLE, new Rectangle(100, 50, 50, 20), "Box", true, true);
                int err = 0;
                box.ConfigData.AddConfigItem("Note", "Pump A & B < 40 C", ref err);
                box.ConfigData.AddConfigItem("Layout", "<layout x=\"1\">top</layout>", ref err);
                file.SaveAs(copy, null, false);
            }
            using (IRFileExObject file = new IRFileExObject())
            {
                IConfigDataContainer config = Open(file, copy).GetUserDefinedMarkerByIndex(0).ConfigData;
                int err = 0;
                Assert.Equal("Pump A & B < 40 C", config.GetConfigItemData("Note", ref err));
                Assert.Equal("<layout x=\"1\">top</layout>", config.GetConfigItemData("Layout", ref err));
            }
        }

        [Fact]
        public void DewPointColourAlarmIsDrawnLikeTheBelowAlarm()
        {
            string path = WriteGeminiIS2((x, y) => x < 160 ? 20 : 60);
            using (IRFileExObject file = new IRFileExObject())
            {
                IRImg img = Open(file, path);
                img.Palette.ColorAlarmSettings.AlarmRange = ColorAlarmRangeSelection.AlarmDewPoint;
                img.Palette.ColorAlarmSettings.TempRange.TempUnits = TemperatureUnit.Celsius;
                img.Palette.ColorAlarmSettings.TempRange.SetHighBoundaryTemp(40);
                Bitmap ir = img.GetIRBitmap(320, 240, System.Drawing.Imaging.PixelFormat.Format32bppArgb, System.Drawing.Drawing2D.InterpolationMode.NearestNeighbor);
                // The 20 C half lies below the 40 C threshold and takes the (transparent) alarm colour.
                Assert.Equal(0, ir.GetPixel(10, 10).ToArgb());
                Assert.NotEqual(0, ir.GetPixel(300, 10).ToArgb());
            }
        }

        [Fact]
        public void MarkerStatisticsPaletteRangeAndAnnotationsSurviveSaveAs()
        {
            string path = WriteGeminiIS2((x, y) => 20 + x / 10.0);
            string copy = TempFile(".is2");
            using (IRFileExObject file = new IRFileExObject())
            {
                IRImg img = Open(file, path);
                IRMarker2 box = img.CreatePointRectEllipseMarker(IR_MARKER_TYPE.RECTANGLE, new Rectangle(100, 50, 50, 20), "Box", true, true);
                Assert.InRange(box.GetMinTemp(TemperatureUnit.Celsius), 29.95, 30.05);
                Assert.InRange(box.GetMaxTemp(TemperatureUnit.Celsius), 34.85, 35.05);
                Assert.InRange(box.GetAvgTemp(TemperatureUnit.Celsius), 32.3, 32.6);

                Assert.NotNull(img.Palette.Settings.TempRange);
                img.Palette.Settings.AutoscaleMode = false;
                img.Palette.Settings.TempRange.TempUnits = TemperatureUnit.Celsius;
                img.Palette.Settings.TempRange.SetLowBoundaryTemp(25);
                img.Palette.Settings.TempRange.SetHighBoundaryTemp(45);

                // Annotations are set from their XML form (CreateAnnotation is not implemented).
                Assert.Equal(0, ((IRImageInfo)img).Annotations.InitFromXml(
                    "<annotations><anncat name=\"Inspector\" type=\"single\"><it checked=\"true\">A. Tester</it><it>B. Other</it></anncat></annotations>", false));
                file.SaveAs(copy, null, false);
            }
            using (IRFileExObject file = new IRFileExObject())
            {
                IRImg img = Open(file, copy);
                Assert.Equal(1, img.GetUserDefinedMarkerCount());
                IRMarker box = img.GetUserDefinedMarkerByIndex(0);
                Assert.Equal("Box", box.Name);
                Assert.InRange(box.GetAvgTemp(TemperatureUnit.Celsius), 32.3, 32.6);

                Assert.False(img.Palette.Settings.AutoscaleMode);
                img.Palette.Settings.TempRange.TempUnits = TemperatureUnit.Celsius;
                Assert.InRange(img.Palette.Settings.TempRange.GetLowBoundaryTemp(), 24.95, 25.05);
                Assert.InRange(img.Palette.Settings.TempRange.GetHighBoundaryTemp(), 44.95, 45.05);

                IRAnnotationsBlock annotations = ((IRImageInfo)img).Annotations;
                Assert.Equal(1, annotations.AnnotationsCount);
                IRAnnotation note = annotations.GetAnnotationByName("Inspector");
                Assert.NotNull(note);
                Assert.Equal(2, note.ValuesCount);
                Assert.NotNull(note.GetAnnotationValueByName("A. Tester"));
                Assert.Same(note.GetAnnotationValueByName("B. Other"), note.GetAnnotationValueByIndex(1));

                // Save in place.
                img.SetBackgroundTemp(30, TemperatureUnit.Celsius);
                img.DeleteMarker(box);
                file.Save(null, false);
            }
            using (IRFileExObject file = new IRFileExObject())
            {
                IRImg img = Open(file, copy);
                Assert.Equal(30, img.GetBackgroundTemp(TemperatureUnit.Celsius), 2);
                Assert.Equal(0, img.GetUserDefinedMarkerCount());
                Assert.Equal(1, ((IRImageInfo)img).Annotations.AnnotationsCount);
            }
        }

        [Fact]
        public void PrivatePropertyIsReadBackByItsGuid()
        {
            string path = WriteGeminiIS2((x, y) => 20);
            using (IRFileExObject file = new IRFileExObject())
            {
                IPrivatePropertiesContainer img = (IPrivatePropertiesContainer)Open(file, path);
                Guid id = new Guid("{6D1E2F3A-1B2C-4D5E-8F90-A1B2C3D4E5F6}");
                img.SetPrivateProperty(id, "inspection 7");
                Assert.Equal("inspection 7", img.GetPrivateProperty(id));
            }
        }

        [Fact]
        public void LegacyAnnotationLayoutIsLoadedWithPlainValues()
        {
            IRAnnotationsBlock annotations = new Selmetra.Thermography.IRAccess.Utilities.Annotations.AnnotationsBlock_Impl(null, IR_OBJECT_TYPE.IR_IMAGE,
                "<annotations><anncat><name>Inspector</name><select>single</select><it>A &amp; B</it></anncat></annotations>");
            Assert.Equal(1, annotations.AnnotationsCount);
            Assert.NotNull(annotations.GetAnnotationByName("Inspector").GetAnnotationValueByName("A & B"));
        }

        // A PCM wave file of the given length: 8 kHz, mono, 16 bits.
        static byte[] Wave(int milliseconds)
        {
            int samples = 8 * milliseconds;
            MemoryStream ms = new MemoryStream();
            BinaryWriter bw = new BinaryWriter(ms);
            bw.Write(System.Text.Encoding.ASCII.GetBytes("RIFF")); bw.Write(36 + 2 * samples);
            bw.Write(System.Text.Encoding.ASCII.GetBytes("WAVEfmt ")); bw.Write(16);
            bw.Write((short)1); bw.Write((short)1); bw.Write(8000); bw.Write(16000); bw.Write((short)2); bw.Write((short)16);
            bw.Write(System.Text.Encoding.ASCII.GetBytes("data")); bw.Write(2 * samples);
            for (int i = 0; i < samples; i++)
                bw.Write((short)(8000 * Math.Sin(i * 0.3)));
            return ms.ToArray();
        }

        [Fact]
        public void VisibleLightFusionAndAudioNoteAreServed()
        {
            MemoryStream jpeg = new MemoryStream();
            using (Bitmap vl = new Bitmap(640, 480))
            {
                using (Graphics g = Graphics.FromImage(vl))
                    g.Clear(Color.FromArgb(0, 0, 255));
                vl.Save(jpeg, System.Drawing.Imaging.ImageFormat.Jpeg);
            }
            VL_IMAGE_METADATA_VGPB vlInfo = new VL_IMAGE_METADATA_VGPB
            {
                vlDataWidth = 640, vlDataHeight = 480, vlDataFormat = VL_DATA_FORMAT.VL_DATA_FORMAT_JPEG,
                fovImageWidth = W, fovImageHeight = H, fovDataRequired = 1, fovDataFormat = VL_DATA_FORMAT.VL_DATA_FORMAT_JPEG,
                vlOrientation = DATA_ORIENT.DATA_ORIENT_NO_CHANGE,
                pipModeAreaWidth = -1, pipModeAreaHeight = -1, pipModeFOVWindowX = -1, pipModeFOVWindowY = -1, pipModeFOVWindowWidth = -1, pipModeFOVWindowHeight = -1,
                fsModeFOVWindowX = 0, fsModeFOVWindowY = 0, fsModeFOVWindowWidth = 640, fsModeFOVWindowHeight = 480,
            };
            Dictionary<string, object> main = new Dictionary<string, object>
            {
                { "IR.data", GeminiIRData((x, y) => 50) }, { "IRImageInfo.gpbenc", GeminiImageInfo() },
                { StringUtilities.EncodingSizeIntoFilename(new Size(640, 480), ".jpg"), jpeg.ToArray() }, { "VLImageInfo.gpbenc", vlInfo }, { "Audio.wav", Wave(500) },
            };
            Dictionary<string, object> state = new Dictionary<string, object>
            {
                { "CameraInfo.gpbenc", GeminiCamera() },
                { "CalibrationData.gpbenc", GeminiCalibration() },
                { "Images", new Dictionary<string, object> { { "Main", main } } },
            };
            string path = TempFile(".is2");
            Assert.True(ZipFileLoader.SaveToZip(path, state, null, false));
            string copy = TempFile(".is2");
            using (IRFileExObject file = new IRFileExObject())
            {
                IRImg img = Open(file, path);
                Bitmap visible = img.GetFusedBitmap(W, H, 0, false, System.Drawing.Imaging.PixelFormat.Format32bppArgb,
                    System.Drawing.Drawing2D.InterpolationMode.NearestNeighbor, System.Drawing.Drawing2D.InterpolationMode.NearestNeighbor);
                Assert.NotNull(visible);
                Color c = visible.GetPixel(W / 2, H / 2);
                Assert.True(c.B > 200 && c.R < 60 && c.G < 60, c.ToString());
                Bitmap infrared = img.GetFusedBitmap(W, H, 255, false, System.Drawing.Imaging.PixelFormat.Format32bppArgb,
                    System.Drawing.Drawing2D.InterpolationMode.NearestNeighbor, System.Drawing.Drawing2D.InterpolationMode.NearestNeighbor);
                Assert.NotEqual(c.ToArgb(), infrared.GetPixel(W / 2, H / 2).ToArgb());
                // A 16-bit request (which GDI+ under Mono cannot draw on) still gives the image.
                Bitmap rgb565 = img.GetFusedBitmap(W, H, 0, false, System.Drawing.Imaging.PixelFormat.Format16bppRgb565,
                    System.Drawing.Drawing2D.InterpolationMode.NearestNeighbor, System.Drawing.Drawing2D.InterpolationMode.NearestNeighbor);
                Assert.True(rgb565.GetPixel(W / 2, H / 2).B > 200);

                Assert.NotNull(img.AudioAnnotation);
                Assert.Equal(500, img.AudioAnnotation.DurationMs); // the samples alone, without the wave header
                file.SaveAs(copy, null, false);
            }
            using (IRFileExObject file = new IRFileExObject())
            {
                IRImg img = Open(file, copy);
                Assert.Equal(500, img.AudioAnnotation.DurationMs);
                // Dropped as the plug-ins drop it: no note is handed out afterwards.
                ((Selmetra.Thermography.IRAccess.OAImageImplementation.IRImage_Implementation)img).setAudioAnnotation(null);
                Assert.Null(img.AudioAnnotation);
            }
        }

        // A deleted photo note is no longer handed out: the next one takes its place.
        [Fact]
        public void DeletedPhotoNoteIsNoLongerServed()
        {
            Dictionary<string, object> notes = new Dictionary<string, object>
            {
                { "0", new Dictionary<string, object> { { "10x10.jpg", new Bitmap(10, 10) } } },
                { "1", new Dictionary<string, object> { { "20x10.jpg", new Bitmap(20, 10) } } },
            };
            ReferenceImages images = Selmetra.Thermography.IRAccess.OAImageImplementation.ReferenceImages_Implementation.New(
                new Dictionary<string, object> { { ZipFileLoader.GetKeyFor("PhotoNotes"), notes } });
            Assert.Equal(10, images.GetReferenceImageByIndex(0, 1).GetImage().Width);
            images.DeleteReferenceImageByIndex(0, 1);
            Assert.Equal(2, images.GetReferenceImageCount(0));
            Assert.Equal(20, images.GetReferenceImageByIndex(0, 1).GetImage().Width);
        }

        // The combo tool's IS2: an 8-bit 102 x 77 frame, and its image and camera info as JSON; it
        // measures at the centre only.
        [Fact]
        public void ComboToolIS2ServesItsCentreTemperature()
        {
            byte[] ir = new byte[102 * 77];
            for (int i = 0; i < ir.Length; i++)
                ir[i] = (byte)(i % 200);
            Dictionary<string, object> main = new Dictionary<string, object>
            {
                { "IR.data", ir },
                { "IRImageInfo.json", "{\"width\": \"102\", \"height\": \"77\", \"CenterpointTempC\": \"36.6\"}" },
            };
            Dictionary<string, object> state = new Dictionary<string, object>
            {
                { "CameraInfo.json", "{\"cameraFamily\": \"Muse\", \"Serial #\": \"CT-1\"}" },
                { "Images", new Dictionary<string, object> { { "Main", main } } },
            };
            string path = TempFile(".is2");
            Assert.True(ZipFileLoader.SaveToZip(path, state, null, false));
            using (IRFileExObject file = new IRFileExObject())
            {
                IRImg img = Open(file, path);
                Assert.Equal(new Size(102, 77), img.CameraInfo.IRSensorSize);
                Assert.Equal(36.6, img.GetIRSensorTemp(51, 38, TemperatureUnit.Celsius), 2);
                Assert.True(double.IsNaN(img.GetIRSensorTemp(10, 10, TemperatureUnit.Celsius)));
            }
        }

        // A camera JSON that also holds numbers (not only strings) opens too, without hanging.
        [Fact]
        public void ComboToolIS2WithNumbersInItsCameraInfoOpens()
        {
            Dictionary<string, object> main = new Dictionary<string, object>
            {
                { "IR.data", new byte[102 * 77] },
                { "IRImageInfo.json", "{\"width\": \"102\", \"height\": \"77\", \"CenterpointTempC\": \"36.6\"}" },
            };
            Dictionary<string, object> state = new Dictionary<string, object>
            {
                { "CameraInfo.json", "{\"cameraFamily\": \"Muse\", \"Firmware\": [2, 1], \"Serial #\": \"CT-1\"}" },
                { "Images", new Dictionary<string, object> { { "Main", main } } },
            };
            string path = TempFile(".is2");
            Assert.True(ZipFileLoader.SaveToZip(path, state, null, false));
            using (IRFileExObject file = new IRFileExObject())
            {
                var read = System.Threading.Tasks.Task.Run(() => Open(file, path).GetIRSensorTemp(51, 38, TemperatureUnit.Celsius));
                Assert.True(read.Wait(30000), "opening the image does not end");
                Assert.Equal(36.6, read.Result, 2);
            }
        }

        [Fact]
        public void RecordedMovieIsParsedBackFrameByFrame()
        {
            string path = TempFile(".is3");
            DateTime start = new DateTime(2024, 5, 6, 7, 8, 9);
            List<byte[]> frames = Enumerable.Range(0, 5).Select(n => PhantomFrame(32, 24, (x, y) => (ushort)(1000 * n + x + 40 * y))).ToList();
            VideoRecorder recorder = new VideoRecorder(true, true, true, false, 32, 24, 32, 24, CompressionScheme.None, 1, 8000, 16);
            recorder.StartRecording(path, start);
            for (int n = 0; n < frames.Count; n++)
                recorder.WriteIRFrameOfData(0, start.AddMilliseconds(100 * n), frames[n]);
            recorder.CloseMatroskaFile();

            Assert.Equal(MatroskaParser.MatroskaFileTypes.Matroska_V1, new MatroskaParser().MatroskaFileType(path));
            using (VideoReader reader = new VideoReader(path))
            {
                Assert.True(reader.IsMatroska);
                List<int> tracks = reader.GetTrackNumbers().Keys.ToList();
                Dictionary<int, FrameMapEntry_Implementation[]> maps = reader.GetAllFrameMaps(tracks);
                FrameMapEntry_Implementation[] irMap = maps.Values.Single(m => m != null && m.Length > 0);
                Assert.Equal(frames.Count, irMap.Length);
                Assert.Equal(300, irMap[3].GetMSReading() - irMap[0].GetMSReading());
                int track = maps.Single(m => m.Value == irMap).Key;
                byte[] third = (byte[])reader.ReadFrameOfData(track, 2, false);
                Assert.Equal(frames[2], third.Skip(third.Length - frames[2].Length).ToArray());
            }
        }

        // A recording whose IR blocks are stamped hours after its visible ones (which start at the
        // movie's start) has its IR frame map moved back to begin at the first visible frame.
        [Fact]
        public void LateIRFrameMapIsAlignedWithTheFirstVisibleFrame()
        {
            string path = TempFile(".is3");
            DateTime start = new DateTime(2024, 5, 6, 7, 8, 9);
            VideoRecorder recorder = new VideoRecorder(true, true, false, false, 32, 24, 32, 24, CompressionScheme.None, 1, 8000, 16);
            recorder.StartRecording(path, start);
            for (int n = 0; n < 3; n++)
                recorder.WriteVLFrameOfData(0, start.AddMilliseconds(100 * n), new byte[16]);
            DateTime late = start.AddHours(1).AddMinutes(28).AddMilliseconds(32917);
            for (int n = 0; n < 3; n++)
                recorder.WriteIRFrameOfData(0, late.AddMilliseconds(100 * n), PhantomFrame(32, 24, (x, y) => 1000));
            // An attachment package without frame map entries, so the map is taken from the track index.
            MemoryStream attachments = new MemoryStream();
            ProtoBuf.Serializer.Serialize(attachments, new SELMETRA_ATTACHMENTS_GPB());
            recorder.WriteAttachmentsData(attachments.ToArray());
            recorder.CloseMatroskaFile();

            Dictionary<string, object> state = new MatroskaFileLoader(null).Deserialize(path, null, false);
            FrameMapEntry[] irMap = (FrameMapEntry[])((Dictionary<string, object>)state[MatroskaFileLoader.MovieFrameData])[MatroskaFileLoader.FrameMap];
            Assert.Equal(3, irMap.Length);
            Assert.Equal(0, irMap[0].GetMSReading());
            Assert.Equal(200, irMap[2].GetMSReading());
        }

        [Fact]
        public void RecordingWhoseAttachmentsCannotBeReadIsNotLoaded()
        {
            string path = TempFile(".is3");
            DateTime start = new DateTime(2024, 5, 6, 7, 8, 9);
            VideoRecorder recorder = new VideoRecorder(true, true, false, false, 32, 24, 32, 24, CompressionScheme.None, 1, 8000, 16);
            recorder.StartRecording(path, start);
            recorder.WriteIRFrameOfData(0, start, PhantomFrame(32, 24, (x, y) => 1000));
            MemoryStream attachments = new MemoryStream();
            ProtoBuf.Serializer.Serialize(attachments, new SELMETRA_ATTACHMENTS_GPB { annotationsXML = "<Annotations>" });
            recorder.WriteAttachmentsData(attachments.ToArray());
            recorder.CloseMatroskaFile();

            Assert.Null(new MatroskaFileLoader(null).Deserialize(path, null, false));
        }

        [Fact]
        public void AviCopyOfAnUnreadableMovieIsReportedAsFailed()
        {
            string path = TempFile(".is3");
            string avi = TempFile(".avi");
            File.WriteAllBytes(path, new byte[4096]);
            Dictionary<string, object> sourceData = new Dictionary<string, object>();
            // The converter finds no duration in it, so the conversion takes its progress path.
            Assert.False(VideoHelpers.MatroskaToAVIOutOfProc(MatroskaParser.MatroskaFileTypes.Matroska_V1, path, avi, 30000, ref sourceData, false));
        }

        [Fact]
        public void AviCopyThatTheConverterCannotWriteIsReportedAsFailed()
        {
            string path = TempFile(".mkv");
            using (System.Diagnostics.Process ffmpeg = System.Diagnostics.Process.Start(new System.Diagnostics.ProcessStartInfo("ffmpeg", "-loglevel error -f lavfi -i testsrc=duration=1:size=64x48:rate=5 \"" + path + "\"") { UseShellExecute = false }))
                ffmpeg.WaitForExit();
            // A short movie takes the path that waits for the converter; its output folder does not exist.
            string avi = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString(), "copy.avi");
            Dictionary<string, object> sourceData = new Dictionary<string, object>();
            Assert.False(VideoHelpers.MatroskaToAVIOutOfProc(MatroskaParser.MatroskaFileTypes.Matroska_V1, path, avi, 30000, ref sourceData, false));
        }

        [Fact]
        public void RecordedIRTrackHasTheIRFrameSize()
        {
            string path = TempFile(".is3");
            DateTime start = new DateTime(2024, 5, 6, 7, 8, 9);
            VideoRecorder recorder = new VideoRecorder(true, true, false, false, 64, 48, 32, 24, CompressionScheme.None, 1, 8000, 16);
            recorder.StartRecording(path, start);
            recorder.WriteIRFrameOfData(0, start, PhantomFrame(32, 24, (x, y) => 1000));
            recorder.CloseMatroskaFile();

            using (VideoReader reader = new VideoReader(path))
            {
                Dictionary<string, string> irTrack = (Dictionary<string, string>)reader.GetTrackNumbers()[3];
                Assert.Equal("32", irTrack["FrameWidth"]);
                Assert.Equal("24", irTrack["FrameHeight"]);
            }
        }

        [Fact]
        public void LosslessIRTracksRecordedTogetherEachDecodeOnTheirOwn()
        {
            string path = TempFile(".is3");
            DateTime start = new DateTime(2024, 5, 6, 7, 8, 9);
            MatroskaWriter.IRTrackSettings[] irTracks = Enumerable.Range(3, 2).Select(t => new MatroskaWriter.IRTrackSettings(t, t, MatroskaWriter.TrackTypeEnum.Video, "V_SELMETRA_IR0/HUFF", 50, 32, 24, CompressionScheme.Lossless_HighCompression)).ToArray();
            MatroskaWriter.VisualLightTrackSettings[] vlTracks = { new MatroskaWriter.VisualLightTrackSettings(1, 1, MatroskaWriter.TrackTypeEnum.Video, "V_SELMETRA_VL0/JPEG", 50, 32, 24, 9, 2.0) };
            VideoRecorder recorder = new VideoRecorder(vlTracks, irTracks, null, null);
            recorder.StartRecording(path, start);
            List<byte[]> second = new List<byte[]>();
            for (int n = 0; n < 3; n++)
            {
                recorder.WriteIRFrameOfData(0, start.AddMilliseconds(100 * n), PhantomFrame(32, 24, (x, y) => (ushort)(1000 + x + n)));
                second.Add(PhantomFrame(32, 24, (x, y) => (ushort)(1050 + y + 2 * n)));
                recorder.WriteIRFrameOfData(1, start.AddMilliseconds(100 * n), second[n]);
            }
            recorder.CloseMatroskaFile();

            using (VideoReader reader = new VideoReader(path))
            using (DecodeStaticTree decodeTree = new DecodeStaticTree())
            {
                reader.GetAllFrameMaps(reader.GetTrackNumbers().Keys.ToList());
                byte[] previous = null;
                for (int n = 0; n < 3; n++)
                {
                    byte[] block = (byte[])reader.ReadFrameOfData(4, n, false);
                    Assert.Equal(second[n], LosslessHighCompressionDecoder.Decode(block.Skip(1).ToArray(), ref previous, decodeTree));
                }
            }
        }

        [Fact]
        public void RecordedAudioTrackIsDeclared()
        {
            string path = TempFile(".is3");
            DateTime start = new DateTime(2024, 5, 6, 7, 8, 9);
            MatroskaWriter writer = new MatroskaWriter();
            writer.OpenMatroskaFile(path, new MatroskaWriter.VisualLightTrackSettings[0], new MatroskaWriter.IRTrackSettings[0],
                new MatroskaWriter.AudioTrackSettings(2, 2, MatroskaWriter.TrackTypeEnum.Audio, "A_PCM/INT/LIT", 1, 8000, 16), null, true);
            writer.StartRecording(start);
            for (int n = 0; n < 3; n++)
                writer.WriteFrameOfData(MatroskaWriter.DataType.Audio, 0, start.AddMilliseconds(100 * n), new byte[1600]);
            writer.CloseMatroskaFile();

            using (VideoReader reader = new VideoReader(path))
            {
                Dictionary<int, object> tracks = reader.GetTrackNumbers();
                Assert.True(tracks.ContainsKey(2), "the audio blocks' track is not declared");
                Assert.Equal("A_PCM/INT/LIT", ((Dictionary<string, string>)tracks[2])["CodecID"]);
            }
        }

        [Fact]
        public void GeminiMovieIsSteppedFrameByFrame()
        {
            string path = TempFile(".is3");
            DateTime start = new DateTime(2024, 5, 6, 7, 8, 9);
            MatroskaWriter writer = new MatroskaWriter();
            writer.OpenMatroskaFile(path,
                new[] { new MatroskaWriter.VisualLightTrackSettings(1, 1, MatroskaWriter.TrackTypeEnum.Video, "V_MPEG4/ISO/AVC", 50, 640, 480, 9, 2.0) },
                new[] { new MatroskaWriter.IRTrackSettings(3, 3, MatroskaWriter.TrackTypeEnum.Video, "V_SELMETRA_IR0/HUFF", 50, W, H, CompressionScheme.None) },
                new MatroskaWriter.AudioTrackSettings(2, 2, MatroskaWriter.TrackTypeEnum.Audio, "A_PCM/INT/LIT", 1, 8000, 16), null, true);
            writer.StartRecording(start);
            MemoryStream jpeg = new MemoryStream();
            new Bitmap(64, 48).Save(jpeg, System.Drawing.Imaging.ImageFormat.Jpeg);
            for (int n = 0; n < 4; n++)
            {
                writer.WriteFrameOfData(MatroskaWriter.DataType.Video, 0, start.AddMilliseconds(100 * n), jpeg.ToArray());
                // An uncompressed Huffman-stream frame: type 2, no singleton, no code table.
                byte[] frame = new byte[] { 2, 0, 0, 0 }.Concat(GeminiIRData((x, y) => 30 + 10 * n)).ToArray();
                writer.WriteFrameOfData(MatroskaWriter.DataType.IR, 0, start.AddMilliseconds(100 * n), frame);
            }
            writer.StopRecording(start.AddMilliseconds(400));
            MemoryStream attachments = new MemoryStream();
            ProtoBuf.Serializer.Serialize(attachments, new SELMETRA_ATTACHMENTS_GPB { cameraInfo = GeminiCamera(), calibrationData = GeminiCalibration(), imageInfo = GeminiImageInfo() });
            writer.WriteAttachmentsData(attachments.ToArray());
            writer.CloseMatroskaFile();

            using (IRFileExObject file = new IRFileExObject())
            {
                IRImg img = Open(file, path);
                Assert.NotNull(img.MovieObject);
                Assert.InRange(img.GetIRSensorTemp(0, 5, 5, TemperatureUnit.Celsius), 29.95, 30.05);
                Assert.InRange(img.GetIRSensorTemp(3, 5, 5, TemperatureUnit.Celsius), 59.95, 60.05);
            }
        }

        [Fact]
        public void ClonedImageIsIndependentOfTheOriginal()
        {
            string path = WriteGeminiIS2((x, y) => 40);
            using (IRFileExObject file = new IRFileExObject())
            {
                IRImg img = Open(file, path);
                IRImg clone = new IRCloneObject().Clone(img, null, false) as IRImg;
                Assert.NotNull(clone);
                Assert.NotSame(img, clone);
                clone.SetEmissivity(0.8);
                Assert.Equal(1.0, img.GetEmissivity(), 3);
                Assert.InRange(clone.GetIRSensorTemp(100, 100, TemperatureUnit.Celsius), 42, 50);
                Assert.InRange(img.GetIRSensorTemp(100, 100, TemperatureUnit.Celsius), 39.95, 40.05);
            }
        }

        // The temperature SDK's own block as the Is2Temperature stand-in reads it (see
        // stubs/Is2Temperature): size, stored emissivity/distance/background/transmission/humidity,
        // the linear Y16 scale and the Y16 pixels.
        static byte[] GuideBlock(int w, int h, float gain, float offset, Func<int, int, short> y16)
        {
            MemoryStream ms = new MemoryStream();
            BinaryWriter bw = new BinaryWriter(ms);
            bw.Write(new[] { (byte)'G', (byte)'I', (byte)'S', (byte)'2' });
            bw.Write(w); bw.Write(h);
            bw.Write((short)100); bw.Write((short)10); bw.Write((short)20); bw.Write((short)100); bw.Write((short)50);
            bw.Write(gain); bw.Write(offset);
            for (int y = 0; y < h; y++)
                for (int x = 0; x < w; x++)
                    bw.Write(y16(x, y));
            return ms.ToArray();
        }

        [Fact]
        public void RexIS2ReadsTemperaturesThroughTheCameraSdk()
        {
            THERMAL_IMAGER_INFO_DATA_GPB camera = GeminiCamera();
            camera.cameraFamily = TI_FAMILY.TI_FAMILY_REX;
            camera.irSensorWidth = 160; camera.irSensorHeight = 120;
            THERMAL_IMAGE_INFO_DATA_VGPB imageInfo = GeminiImageInfo();
            imageInfo.irDataWidth = 160; imageInfo.irDataHeight = 120;
            Dictionary<string, object> state = new Dictionary<string, object>
            {
                { "CameraInfo.gpbenc", camera },
                { "CalTempDataRex.gpbenc", GuideBlock(160, 120, 0.01f, 0f, (x, y) => (short)(x < 80 ? 2500 : 7000)) },
                { "Images", new Dictionary<string, object> { { "Main", new Dictionary<string, object> { { "IRImageInfo.gpbenc", imageInfo } } } } },
                { "Markers", new Dictionary<string, object> { { "Standard", new Dictionary<string, object> { { "Centerpoint.gpbenc", GProtoHelpers.CreateStockPoint() } } } } },
            };
            string path = TempFile(".is2");
            Assert.True(ZipFileLoader.SaveToZip(path, state, null, false));
            using (IRFileExObject file = new IRFileExObject())
            {
                IRImg img = Open(file, path);
                Assert.InRange(img.GetIRSensorTemp(10, 10, TemperatureUnit.Celsius), 24.85, 25.15);
                Assert.InRange(img.GetIRSensorTemp(150, 10, TemperatureUnit.Celsius), 69.85, 70.15);
            }
        }

        // An IR frame header of the IRB SDK with a linear calibration: tempVals gives the apparent
        // temperature at pixel values 0, 65535/269, ..., 65535 (see stubs/TiX).
        static byte[] IrbHeader(int w, int h, float emissivity, uint frameId, DateTime time)
        {
            Type t = typeof(PhantomWrapper.VC_IRB_IRDATA_HEADER_v2);
            byte[] header = new byte[Marshal.SizeOf(t)];
            Action<string, byte[]> put = (field, bytes) => Array.Copy(bytes, 0, header, (int)Marshal.OffsetOf(t, field), bytes.Length);
            put("length", BitConverter.GetBytes((uint)header.Length));
            put("version", BitConverter.GetBytes(2u));
            put("imgWidth", BitConverter.GetBytes((ushort)w));
            put("imgHeight", BitConverter.GetBytes((ushort)h));
            put("emissivity", BitConverter.GetBytes(emissivity));
            put("ambTemp", BitConverter.GetBytes(293.15f));
            put("pathTemp", BitConverter.GetBytes(293.15f));
            put("tauP", BitConverter.GetBytes(1f));
            put("nrTemps", BitConverter.GetBytes((ushort)270));
            put("tempVals", Enumerable.Range(0, 270).SelectMany(i => BitConverter.GetBytes(253.15f + i)).ToArray()); // -20 .. 249 C, in Kelvin
            put("tmin", BitConverter.GetBytes(253.15f));
            put("tmax", BitConverter.GetBytes(522.15f));
            put("imgTime", BitConverter.GetBytes(time.ToOADate()));
            put("frameId", BitConverter.GetBytes(frameId));
            return header;
        }

        static ushort IrbPixel(double tempC) { return (ushort)Math.Round((tempC + 20) * 65535 / 269.0); }

        // A file of the IRB SDK stand-in holding the given frames (see stubs/TiX).
        string WriteIrb(int w, int h, params Func<int, int, double>[] frames)
        {
            string path = TempFile(".irb");
            using (BinaryWriter bw = new BinaryWriter(File.Create(path)))
            {
                byte[] first = IrbHeader(w, h, 1f, 1, DateTime.Now);
                bw.Write(new[] { (byte)'T', (byte)'I', (byte)'X', (byte)'S' });
                bw.Write((uint)first.Length); bw.Write((uint)frames.Length);
                bw.Write((uint)Marshal.SizeOf(typeof(PhantomWrapper.VC_IRB_VIS_HEADER))); bw.Write(0u); bw.Write(0u);
                for (int n = 0; n < frames.Length; n++)
                {
                    bw.Write(IrbHeader(w, h, 1f, (uint)(n + 1), new DateTime(2024, 1, 2, 3, 4, 5).AddMilliseconds(100 * n)));
                    for (int y = 0; y < h; y++)
                        for (int x = 0; x < w; x++)
                            bw.Write(IrbPixel(frames[n](x, y)));
                }
                bw.Write(new byte[Marshal.SizeOf(typeof(PhantomWrapper.VC_IRB_VIS_HEADER))]);
            }
            return path;
        }

        [Fact]
        public void IrbImageIsImportedAsIS2()
        {
            string irb = WriteIrb(64, 48, (x, y) => x < 32 ? 25 : 80);
            string is2 = TempFile(".is2");
            using (IRFileExObject file = new IRFileExObject())
                Assert.True(file.ImportIRBFile(irb, ref is2, null, false));
            using (IRFileExObject file = new IRFileExObject())
            {
                IRImg img = Open(file, is2);
                Assert.Equal(new Size(64, 48), img.CameraInfo.IRSensorSize);
                Assert.InRange(img.GetIRSensorTemp(5, 5, TemperatureUnit.Celsius), 24.5, 25.5);
                Assert.InRange(img.GetIRSensorTemp(60, 40, TemperatureUnit.Celsius), 79.5, 80.5);
            }
        }

        // The table conversion of whole frames, as the live Phantom image source uses it, follows a
        // change of emissivity: at 0.8, a pixel that reads 80 C at emissivity 1 is about 91 C; set back
        // to 1, a spot reads 80 C again.
        [Fact]
        public void PhantomFrameConversionFollowsAChangedEmissivityAndReturnsWhenItIsSetBack()
        {
            string irb = WriteIrb(64, 48, (x, y) => 80);
            string is2 = TempFile(".is2");
            using (IRFileExObject file = new IRFileExObject())
                Assert.True(file.ImportIRBFile(irb, ref is2, null, false));
            using (IRFileExObject file = new IRFileExObject())
            {
                IRImg img = Open(file, is2);
                var source = (Selmetra.Thermography.IRAccess.OAImageImplementation.ImageTemperatureSource_Phantom)typeof(Selmetra.Thermography.IRAccess.OAImageImplementation.IRImage_Implementation)
                    .GetProperty("ImageTemperatureSource", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).GetValue(img);
                int[,] pixels = { { IrbPixel(80) } };
                Assert.InRange(source.LookupTemperatureValues(pixels, img)[0, 0], 79.5, 80.5);
                img.SetEmissivity(0.8);
                Assert.InRange(source.LookupTemperatureValues(pixels, img)[0, 0], 90.5, 91.5);
                img.SetEmissivity(1);
                Assert.InRange(img.GetIRSensorTemp(5, 5, TemperatureUnit.Celsius), 79.5, 80.5);
            }
        }

        [Fact]
        public void AutoscaledIrbImageOpensWithItsFrameTemperatureRange()
        {
            string irb = WriteIrb(64, 48, (x, y) => x < 32 ? 25 : 80);
            string is2 = TempFile(".is2");
            using (IRFileExObject file = new IRFileExObject())
                Assert.True(file.ImportIRBFile(irb, ref is2, null, false));
            using (IRFileExObject file = new IRFileExObject())
            {
                IRImg img = Open(file, is2);
                img.Palette.Settings.AutoscaleMode = true;
                file.Save(null, false);
            }
            using (IRFileExObject file = new IRFileExObject())
            {
                IRImg img = Open(file, is2);
                // Opening sets the range from the frame's minimum and maximum, clamped to the display
                // range and widened by 1% of the span on each side: 24.45 to 80.55.
                img.Palette.Settings.TempRange.TempUnits = TemperatureUnit.Celsius;
                Assert.InRange(img.Palette.Settings.TempRange.GetLowBoundaryTemp(), 24.0, 25.0);
                Assert.InRange(img.Palette.Settings.TempRange.GetHighBoundaryTemp(), 80.0, 81.0);
            }
        }

        [Fact]
        public void ImportedGpsPositionBecomesAnNmeaSentence()
        {
            string nmea = GPSUtilities.GetGPSReadingNMEAString(new Dictionary<string, string> { { "Latitude", "28.5" }, { "Longitude", "-81.25" }, { "Satellites", "7" } });
            Assert.StartsWith("$GPGGA,,2830,N,8115,E,", nmea);
        }

        [Fact]
        public void GpsSentenceFromAReceiverWithoutAFixIsShownAsReceived()
        {
            string nmea = "$GPGGA,123519,,,,,0,00,,,M,,M,,*66";
            Assert.Equal(nmea, GPSUtilities.GetGPSReadingDisplayString(nmea));
        }

        [Fact]
        public void IrbSequenceIsImportedAsIS3Movie()
        {
            string irb = WriteIrb(64, 48, (x, y) => 30, (x, y) => 40, (x, y) => 50);
            string is3 = TempFile(".is2");
            using (IRFileExObject file = new IRFileExObject())
                Assert.True(file.ImportIRBFile(irb, ref is3, null, false));
            _files.Add(is3);
            Assert.Equal(".IS3", Path.GetExtension(is3));
            Assert.Equal(MatroskaParser.MatroskaFileTypes.Matroska_V1, new MatroskaParser().MatroskaFileType(is3));
            using (IRFileExObject file = new IRFileExObject())
            {
                IRImg img = Open(file, is3);
                Assert.NotNull(img.MovieObject);
                Assert.InRange(img.GetIRSensorTemp(0, 5, 5, TemperatureUnit.Celsius), 29.5, 30.5);
                Assert.InRange(img.GetIRSensorTemp(2, 5, 5, TemperatureUnit.Celsius), 49.5, 50.5);
            }
        }

        // The sequence step of the IRB import: when the IRB library cannot read the sequence's copy,
        // no movie is written and the step says so.
        [Fact]
        public void IrbSequenceThatCannotBeReadIsNotReportedAsWritten()
        {
            Dictionary<string, object> main = new Dictionary<string, object> { { "SourceIRBFileName", TemporaryFileProxy.New(TempFile(".irb")) } };
            Dictionary<string, object> content = new Dictionary<string, object>
            {
                { "Images", new Dictionary<string, object> { { "Main", main } } },
                { "MovieFrameData", null },
            };
            object[] args = { content, TempFile(".IS3") };
            using (IRFileExObject file = new IRFileExObject())
                Assert.False((bool)typeof(IRFileExObject).GetMethod("WriteMovieFromIRBFrames", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).Invoke(file, args));
            Assert.False(File.Exists((string)args[1]));
        }

        // A live Phantom camera: the wrapper's simulator serves the sample file beside the program
        // (read through the TiX stand-in) as a camera, and the camera class streams its frames.
        [Fact]
        public void SimulatedPhantomCameraStreamsFrames()
        {
            string sample = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "TiX660_Sample_1.IRB");
            Assert.False(File.Exists(sample));
            Assert.Equal(-1, PhantomWrapper.StartSimulator());   // no sample, no simulator
            File.Copy(WriteIrb(64, 48, (x, y) => x < 32 ? 30 : 60), sample, true);
            _files.Add(sample);
            Assert.Equal(1, PhantomWrapper.StartSimulator());
            Selmetra.Thermography.IRAccess.Streaming.PhantomCamera_impl camera = new Selmetra.Thermography.IRAccess.Streaming.PhantomCamera_impl();
            try
            {
                var device = PhantomWrapper.GetPhantomDeviceList(100).Values.Single();
                Assert.Equal("Simulated TiX640", device.CameraSerial);
                Assert.True(camera.Open(new Selmetra.Thermography.IRAccess.Streaming.GEVCamera(device)));

                List<Selmetra.Thermography.IRAccess.OAImageImplementation.IRDataFrame> frames = new List<Selmetra.Thermography.IRAccess.OAImageImplementation.IRDataFrame>();
                camera.IRImageReceived += (sender, index, mode, frame) => { lock (frames) frames.Add(frame); };
                camera.CurrentStreamMode = Selmetra.Thermography.IRAccess.Streaming.StreamMode.IrOnly;
                camera.StartStreaming();
                DateTime until = DateTime.Now.AddSeconds(10);
                while (DateTime.Now < until)
                {
                    lock (frames)
                        if (frames.Count >= 3)
                            break;
                    System.Threading.Thread.Sleep(20);
                }
                camera.StopStreaming();
                lock (frames)
                {
                    Assert.True(frames.Count >= 3, frames.Count + " frames");
                    Assert.Equal(64, frames[0].IRDataWidth);
                    Assert.Equal(48, frames[0].IRDataHeight);
                    Assert.True(frames[1].FrameIndex > frames[0].FrameIndex);
                    // The simulator adds a slowly changing offset (at most 510 counts) to the sample.
                    int[,] pixels = frames[0].PixelData;
                    Assert.InRange(pixels[5, 5], IrbPixel(30) - 520, IrbPixel(30) + 520);
                    Assert.InRange(pixels[60, 40], IrbPixel(60) - 520, IrbPixel(60) + 520);
                }
            }
            finally
            {
                camera.Close();
                PhantomWrapper.StopSimulator();
            }
        }

        // A McLaren camera (its driver's stand-in answers commands from a device file): the version
        // query gives the same version the device description shows.
        [Fact]
        public void McLarenVersionQueryGivesTheDeviceVersion()
        {
            string device = TempFile(".txt");
            File.WriteAllLines(device, new[] { "RVER 0=McLaren,H1,SN1234", "RVER 4=D2.01", "RSTS 3=25.5" });
            Environment.SetEnvironmentVariable("MCLAREN_DEVICE_FILE", device);
            McLaren.McLarenCLIWrapper wrapper = new McLaren.McLarenCLIWrapper(null);
            try
            {
                Assert.True(wrapper.Open());
                string version;
                Assert.True(Selmetra.Thermography.IRAccess.McLaren.McLarenWrapper.Helper.GetVersion(wrapper, out version));
                Assert.Equal("D2.01", version);
                Assert.Equal(version, ((Selmetra.Thermography.IRAccess.McLaren.McLarenWrapper.StreamingCamera_DiscoveredDevice_McLaren)Selmetra.Thermography.IRAccess.McLaren.McLarenWrapper.GetStreamingCameraFromDevice(wrapper)).DeviceVersion);
            }
            finally
            {
                wrapper.Close();
                Environment.SetEnvironmentVariable("MCLAREN_DEVICE_FILE", null);
            }
        }

        [Fact]
        public void NemesisThumbnailSegmentPacksAndWidensRgb565()
        {
            var segment = new Selmetra.Thermography.IRAccess.LegacyIS2.ThumbnailDataSegment_Nemesis();
            Assert.True(segment.Init(1, Selmetra.Thermography.IRAccess.LegacyIS2.TI_FAMILY.NEMESIS));
            Assert.Equal(new Size(80, 60), segment.Size);
            using (Bitmap bmp = new Bitmap(80, 60))
            {
                for (int y = 0; y < 60; y++)
                    for (int x = 0; x < 80; x++)
                        bmp.SetPixel(x, y, x < 40 ? Color.FromArgb(255, 0, 0) : y < 30 ? Color.White : Color.Black);
                segment.PayloadImage = bmp;
            }
            byte[] payload = segment.PayloadData;
            Assert.Equal(0xF800, BitConverter.ToUInt16(payload, 0));                    // red
            Assert.Equal(0xFFFF, BitConverter.ToUInt16(payload, 2 * 79));               // white
            Assert.Equal(0x0080, BitConverter.ToUInt16(payload, 2 * (59 * 80 + 79)));   // black is stored as 0x0080
            using (Bitmap back = (Bitmap)segment.PayloadImage)
            {
                Assert.Equal(Color.FromArgb(255, 255, 0, 0).ToArgb(), back.GetPixel(3, 3).ToArgb());
                Assert.Equal(Color.White.ToArgb(), back.GetPixel(79, 0).ToArgb());
                Assert.Equal(Color.FromArgb(255, 0, 16, 0).ToArgb(), back.GetPixel(79, 59).ToArgb());
            }
        }

        static string FindOnPath(string program)
        {
            foreach (string dir in (Environment.GetEnvironmentVariable("PATH") ?? "").Split(Path.PathSeparator))
            {
                string candidate = Path.Combine(dir, program);
                if (File.Exists(candidate))
                    return candidate;
            }
            return null;
        }

        // Discovery of a GigE Vision camera: aravis' fake camera answers on loopback, and the
        // discovery setting points the search at this machine.
        [Fact]
        public void GigECameraIsDiscoveredOnLoopback()
        {
            string fake = FindOnPath("arv-fake-gv-camera-0.8");
            Assert.True(fake != null, "arv-fake-gv-camera-0.8 (Debian package aravis-tools) is needed");
            string serial = "T011-" + Guid.NewGuid().ToString("N").Substring(0, 8);
            System.Diagnostics.Process camera = System.Diagnostics.Process.Start(new System.Diagnostics.ProcessStartInfo(fake, "-i 127.0.0.1 -s " + serial)
            {
                UseShellExecute = false,
                RedirectStandardOutput = true,
                RedirectStandardError = true,
            });
            string variable = Selmetra.Thermography.GigE.GigEVision_DiscoveryAgent.DiscoveryAddressesVariable;
            string before = Environment.GetEnvironmentVariable(variable);
            Environment.SetEnvironmentVariable(variable, "127.0.0.1");
            try
            {
                Assert.True(Selmetra.Thermography.GigE.GigEVision_DiscoveryAgent.StartThreads());
                Selmetra.Thermography.IRAccess.Streaming.StreamingCamera_DiscoveredDevice found = null;
                DateTime until = DateTime.Now.AddSeconds(15);
                while (found == null && DateTime.Now < until)
                {
                    System.Threading.Thread.Sleep(200);
                    Selmetra.Thermography.GigE.GigEVision_DiscoveryAgent.AvailableGigEVisionDevices.TryGetValue(serial, out found);
                }
                Assert.NotNull(found);
                Assert.Equal(serial, found.DiscoveryInfo.SerialNumber);
                Assert.Equal("Aravis", found.DiscoveryInfo.ManufacturerName);
                Assert.Equal("Fake", found.DiscoveryInfo.ModelName);
            }
            finally
            {
                Selmetra.Thermography.GigE.GigEVision_DiscoveryAgent.StopThreads();
                Environment.SetEnvironmentVariable(variable, before);
                camera.Kill();
                camera.WaitForExit();
            }
        }

        // The stream channel of a GigE Vision camera (GVSP, as a camera sends it to the port the
        // listener reports): a block's payload packets are put together in packet-id order whatever
        // order they arrive in, and the block is handed on when its trailer (packet id = last + 1)
        // comes with every payload there. Datagrams from another port than the camera's are not
        // taken. (aravis' fake camera streams from another port than it reports, see 011's notes.)
        [Fact]
        public void GvspBlocksAreReassembledInPacketOrder()
        {
            using (System.Net.Sockets.UdpClient camera = new System.Net.Sockets.UdpClient(new System.Net.IPEndPoint(System.Net.IPAddress.Loopback, 0)))
            using (System.Net.Sockets.UdpClient stranger = new System.Net.Sockets.UdpClient(new System.Net.IPEndPoint(System.Net.IPAddress.Loopback, 0)))
            using (var listener = new Selmetra.Thermography.GigE.GigEVision_StreamChannelListener("127.0.0.1", "127.0.0.1", ((System.Net.IPEndPoint)camera.Client.LocalEndPoint).Port))
            {
                var frames = new System.Collections.Concurrent.ConcurrentQueue<Selmetra.Thermography.GigE.GigEVision_Utils.CompleteFrame>();
                listener.ImageReceived += (sender, index, frame) => frames.Enqueue(frame);
                DateTime until = DateTime.Now.AddSeconds(5);
                while (listener.ClientPort == 0 && DateTime.Now < until)
                    System.Threading.Thread.Sleep(20);
                System.Net.IPEndPoint to = new System.Net.IPEndPoint(System.Net.IPAddress.Loopback, listener.ClientPort);
                // header: status, block id, packet format (1 leader, 2 trailer, 3 payload), 24-bit packet id
                Action<System.Net.Sockets.UdpClient, int, byte, int, byte[]> send = (from, block, format, packetId, data) =>
                {
                    byte[] packet = new byte[] { 0, 0, (byte)(block >> 8), (byte)block, format, (byte)(packetId >> 16), (byte)(packetId >> 8), (byte)packetId }.Concat(data).ToArray();
                    from.Send(packet, packet.Length, to);
                    System.Threading.Thread.Sleep(5);
                };
                send(camera, 7, 1, 0, new byte[36]);
                send(camera, 7, 3, 3, new byte[] { 7 });
                send(camera, 7, 3, 1, new byte[] { 1, 2, 3 });
                send(camera, 7, 3, 2, new byte[] { 4, 5, 6 });
                send(stranger, 7, 3, 2, new byte[] { 9, 9, 9 });
                send(camera, 7, 2, 4, new byte[8]);
                send(camera, 8, 1, 0, new byte[36]);
                send(camera, 8, 3, 1, new byte[] { 10 });
                send(camera, 8, 2, 2, new byte[8]);
                until = DateTime.Now.AddSeconds(5);
                while (frames.Count < 2 && DateTime.Now < until)
                    System.Threading.Thread.Sleep(20);
                Assert.Equal(new uint[] { 7, 8 }, frames.Select(f => f.BlockId));
                Assert.Equal(new byte[] { 1, 2, 3, 4, 5, 6, 7 }, frames.First().Frame);
                Assert.Equal(new byte[] { 10 }, frames.Last().Frame);
            }
        }

        // A stream channel whose socket cannot connect to the camera address gets no port; opening
        // it through aravis' fake camera's control channel fails instead of registering port 0.
        [Fact]
        public void StreamChannelThatCannotConnectIsNotOpened()
        {
            string fake = FindOnPath("arv-fake-gv-camera-0.8");
            Assert.True(fake != null, "arv-fake-gv-camera-0.8 (Debian package aravis-tools) is needed");
            System.Diagnostics.Process camera = System.Diagnostics.Process.Start(new System.Diagnostics.ProcessStartInfo(fake, "-i 127.0.0.1")
            {
                UseShellExecute = false,
                RedirectStandardOutput = true,
                RedirectStandardError = true,
            });
            var control = new Selmetra.Thermography.GigE.GigEVision_ControlChannelListener("127.0.0.1", "127.0.0.1");
            try
            {
                System.Threading.Thread.Sleep(500);
                var device = new Selmetra.Thermography.GigE.StreamingCamera_DiscoveredDevice_GigE
                {
                    HostAddress = "127.0.0.1",
                    DiscoveryInfo_private = new Selmetra.Thermography.GigE.GigEVision_Utils.DISCOVERY_ACK { currentIP = new byte[] { 255, 255, 255, 255 } },
                };
                Assert.Null(control.OpenStreamChannel(device, 0));
            }
            finally
            {
                Selmetra.Thermography.GigE.GigEVision_StreamChannelAgent.CloseCameraConnection("127.0.0.1");
                control.CloseConnection();
                camera.Kill();
                camera.WaitForExit();
            }
        }

        // A caller waiting for a register reply from a camera that does not answer is let go,
        // without a result, when the connection is closed.
        [Fact]
        public void RegisterReadWaitingForAReplyEndsWhenTheConnectionCloses()
        {
            var control = new Selmetra.Thermography.GigE.GigEVision_ControlChannelListener("127.0.0.1", "127.0.0.4");
            bool read = true;
            var reader = new System.Threading.Thread(() => { uint fps; read = control.GetFramerate(out fps); }) { IsBackground = true };
            reader.Start();
            System.Threading.Thread.Sleep(300);
            control.CloseConnection();
            Assert.True(reader.Join(5000), "the register read still waits after the connection closed");
            Assert.False(read);
        }

        // A memory read that the camera refuses (the GigE camera stand-in answers an address past
        // its memory with an error) ends the read: the XML description there comes out empty.
        [Fact]
        public void XmlDescriptionAtMemoryTheCameraRefusesIsEmpty()
        {
            System.Diagnostics.Process camera = System.Diagnostics.Process.Start(new System.Diagnostics.ProcessStartInfo(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "GigECamera.exe"), "RSE320 XD001 127.0.0.3")
            {
                UseShellExecute = false,
                RedirectStandardInput = true,
                RedirectStandardOutput = true,
            });
            Assert.Equal("ready", camera.StandardOutput.ReadLine());
            var control = new Selmetra.Thermography.GigE.GigEVision_ControlChannelListener("127.0.0.1", "127.0.0.3");
            try
            {
                string xml = null;
                var reader = new System.Threading.Thread(() => { try { xml = control.GetXmlDescription("Local:camera.xml;20000;10"); } catch (Exception) { } }) { IsBackground = true };
                reader.Start();
                Assert.True(reader.Join(5000), "the refused memory read is still repeated");
                Assert.Equal("", xml);
            }
            finally
            {
                control.CloseConnection();
                camera.Kill();
                camera.WaitForExit();
            }
        }

        // Th32x frames carry a header row before the pixels; a frame shorter than the pixel
        // buffer (as after the half-resolution subwindow) is refused rather than read past.
        [Fact]
        public void StreamedFrameShorterThanThePixelBufferIsRefused()
        {
            object impl = System.Runtime.Serialization.FormatterServices.GetUninitializedObject(typeof(Selmetra.Thermography.IRAccess.Streaming.StreamingCamera_impl));
            System.Reflection.MethodInfo parse = impl.GetType().GetMethod("GetIRPixelArray", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance, null, new[] { typeof(byte[]), typeof(ushort[][]).MakeByRefType() }, null);
            ushort[][] pixels = { new ushort[4], new ushort[4] };
            Assert.False((bool)parse.Invoke(impl, new object[] { new byte[8 + 8], pixels }));
            Assert.True((bool)parse.Invoke(impl, new object[] { new byte[8 + 16], pixels }));
        }

        // Visible frames of streaming cameras are converted with OpenCV (its native library beside
        // the program).
        [Fact]
        public void UyvyVisibleFrameIsConvertedWithOpenCV()
        {
            byte[] uyvy = new byte[4 * 2 * 2];
            for (int i = 0; i < uyvy.Length; i += 4)
            {
                uyvy[i] = 128; uyvy[i + 1] = 200; uyvy[i + 2] = 128; uyvy[i + 3] = 200;
            }
            using (OpenCvSharp.Mat bgra = PixelUtilities.CreateOpenCVBitmap_From_YUVY422(uyvy, 4, 2))
            {
                Assert.Equal(4, bgra.Cols);
                Assert.Equal(2, bgra.Rows);
                OpenCvSharp.Vec4b p = bgra.Get<OpenCvSharp.Vec4b>(1, 3);
                Assert.InRange(p.Item0, 190, 215);
                Assert.InRange(p.Item1, 190, 215);
                Assert.InRange(p.Item2, 190, 215);
            }
        }

        // A visible frame, streamed or from an IRB source, whose byte buffer is shorter than its pixels has no
        // 16-bit pixels to give.
        [Fact]
        public void VisibleFrameShorterThanItsPixelsGivesNoPixels()
        {
            var header = new Selmetra.Thermography.IRAccess.Streaming.StreamingHeaderHandler.StreamingHeader_NonPhantom_Rev2 { VisWidth = 2, VisHeight = 2 };
            var frame = Selmetra.Thermography.IRAccess.Streaming.VisibleDataFrame_Streaming.New(0, DateTime.Now, header, new byte[6]);
            Assert.Null(frame.PixelData16);
            Assert.Null(frame.PixelData);
            var phantom = Selmetra.Thermography.IRAccess.OAImageImplementation.VisibleDataFrame_Phantom.New(0, DateTime.Now, new PhantomWrapper.VC_IRB_VIS_HEADER { visWidth = 2, visHeight = 2 }, new byte[6]);
            Assert.Null(phantom.PixelData16);
            Assert.Null(phantom.PixelData);
        }

        // MultiSharp moves each frame by the correlator's best shift before merging; a drift along
        // one axis alone moves the frame too, its uncovered edge filled from its neighbour.
        [Fact]
        public void MultiSharpFrameDriftingAlongOneAxisIsShiftedBack()
        {
            object runtime = System.Runtime.Serialization.FormatterServices.GetUninitializedObject(typeof(MultipleIRFramesCaptureProcessingRuntime_MultiSharp));
            System.Reflection.MethodInfo shift = runtime.GetType().GetMethod("ShiftFrame", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance);
            ushort[,] frame = { { 1, 1 }, { 2, 2 }, { 3, 3 } };
            ushort[,] shifted = (ushort[,])shift.Invoke(runtime, new object[] { frame, 1, 0, true });
            Assert.Equal(new ushort[,] { { 2, 2 }, { 3, 3 }, { 3, 3 } }, shifted);
        }

        [Fact]
        public void BigEndianPixelBufferIsReadHighByteFirst()
        {
            ushort[,] pixels = PixelUtilities.FromBuffer(new byte[] { 0x12, 0x34, 0x56, 0x78 }, 2, 1, false);
            Assert.Equal(new ushort[,] { { 0x1234 }, { 0x5678 } }, pixels);
        }

        [Fact]
        public void UnicodeStringIsWrittenWithItsTerminatorAndReadBack()
        {
            MemoryStream ms = new MemoryStream();
            Assert.Equal(6, new EndianBinaryWriter(ms).WriteNullTerminatedUnicodeString("ab"));
            ms.Position = 0;
            Assert.Equal("ab", new EndianBinaryReader(ms).ReadNullTerminatedUnicodeString());
        }

        [Fact]
        public void ScalarIsAddedToEveryPixelOfAFrame()
        {
            int[][] frame = { Enumerable.Range(0, 16).ToArray(), Enumerable.Range(100, 16).ToArray() };
            int[][] sum = PixelUtilities.Add(frame, 5);
            Assert.Equal(Enumerable.Range(5, 16).ToArray(), sum[0]);
            Assert.Equal(Enumerable.Range(105, 16).ToArray(), sum[1]);
        }

        // The bitmap made from a colour grid keeps its own pixels: it does not read the grid after
        // the call, whose memory is no longer pinned.
        [Fact]
        public void BitmapFromAColourGridKeepsItsPixels()
        {
            int[,] colours = { { unchecked((int)0xFF102030), unchecked((int)0xFF405060) } };
            using (Bitmap bmp = PixelUtilities.CreateBitmap(colours))
            {
                colours[0, 1] = 0;
                Assert.Equal(2, bmp.Width);
                Assert.Equal(1, bmp.Height);
                Assert.Equal(unchecked((int)0xFF405060), bmp.GetPixel(1, 0).ToArgb());
            }
        }

        // A Huffman-coded IR frame as Gemini movies carry it: header (frame type, singleton flag,
        // code table length), code table entries (code, length, symbol; the last one the
        // singleton prefix, followed by a raw 16-bit value), then the codes packed from the low
        // bit up in little-endian 16-bit words. Codes: 0 -> "0", 1 -> "10" (value 1), others ->
        // prefix "11" (value 3) + the value.
        static byte[] HuffmanFrame(byte frameType, ushort[] errors)
        {
            MemoryStream ms = new MemoryStream();
            BinaryWriter bw = new BinaryWriter(ms);
            bw.Write(frameType); bw.Write((byte)1); bw.Write((ushort)3);
            foreach (ushort[] e in new[] { new ushort[] { 0, 1, 0 }, new ushort[] { 1, 2, 1 }, new ushort[] { 3, 2, 0 } })
                foreach (ushort v in e)
                    bw.Write(v);
            List<bool> bits = new List<bool>();
            Action<int, int> put = (code, length) => { for (int b = 0; b < length; b++) bits.Add(((code >> b) & 1) != 0); };
            foreach (ushort e in errors)
            {
                if (e == 0) put(0, 1);
                else if (e == 1) put(1, 2);
                else { put(3, 2); put(e, 16); }
            }
            while (bits.Count % 16 != 0) bits.Add(false);
            for (int w = 0; w < bits.Count / 16 + 1; w++)
            {
                ushort word = 0;
                for (int b = 0; b < 16 && 16 * w + b < bits.Count; b++)
                    if (bits[16 * w + b]) word |= (ushort)(1 << b);
                bw.Write(word);
            }
            return ms.ToArray();
        }

        [Fact]
        public void HuffmanIndexAndDeltaFramesDecode()
        {
            // 4 x 2 pixels plus one header row: 12 samples.
            ushort[] raw = { 100, 100, 101, 101, 5000, 5000, 5001, 5002, 5002, 5002, 5003, 60000 };
            ushort[] errors = new ushort[raw.Length];
            for (int i = 0; i < raw.Length; i++)
                errors[i] = (ushort)(raw[i] - (i == 0 ? 0 : raw[i - 1]));
            using (HuffmanDecoder decoder = new HuffmanDecoder(4, 2))
            {
                byte[] output = null;
                decoder.decodeHuffmanEncodedData(HuffmanFrame((byte)HuffmanDecoder.VideoFrameTypes.FrameIndex, errors), ref output);
                ushort[] decoded = new ushort[output.Length / 2];
                Buffer.BlockCopy(output, 0, decoded, 0, output.Length);
                Assert.Equal(raw, decoded);

                ushort[] delta = { 0, 1, 0, 1, 0, 0, 300, 1, 0, 0, 0, 1 };
                decoder.decodeHuffmanEncodedData(HuffmanFrame((byte)HuffmanDecoder.VideoFrameTypes.FrameDelta, delta), ref output);
                Buffer.BlockCopy(output, 0, decoded, 0, output.Length);
                Assert.Equal(raw.Select((v, i) => (ushort)(v + delta[i])).ToArray(), decoded);
            }
        }

        // A zeroed legacy record (its fixed arrays allocated), as the legacy segment classes read it.
        static T Blank<T>()
        {
            return (T)Legacy.DataSegment.RawDeserialize(new byte[Marshal.SizeOf(typeof(T))], 0, typeof(T));
        }

        // A legacy Romulus IS2 with a version 2 table of contents: the magic (big-endian, its low byte
        // picking little-endian), version, camera family, segment count, two 16-byte signatures, a
        // (type, size) entry per segment, then the segments' records in table order. A record is a
        // legacy struct or its bytes as they stand.
        static byte[] LegacyIS2(params (Legacy.SegmentTypes type, object record)[] segments)
        {
            MemoryStream file = new MemoryStream();
            using (BinaryWriter w = new BinaryWriter(file))
            {
                w.Write((byte)0);
                w.Write((byte)Legacy.IS2V2FileTableOfContents.LITTLE_ENDIAN_IS2_MAGIC);
                w.Write(Legacy.IS2V2FileTableOfContents.IS2_FILE_VER2);
                w.Write((int)Legacy.TI_FAMILY.ROMULUS);
                w.Write((uint)segments.Length);
                w.Write(new byte[32]);
                byte[][] records = segments.Select(s => s.record as byte[] ?? Legacy.DataSegment.RawSerialize(s.record)).ToArray();
                for (int i = 0; i < segments.Length; i++)
                {
                    w.Write((uint)segments[i].type);
                    w.Write((uint)records[i].Length);
                }
                foreach (byte[] record in records)
                    w.Write(record);
            }
            return file.ToArray();
        }

        // The camera, calibration, palette and temperature records of an 80x80 Romulus image (its
        // pixels left at zero), with the captured values that leave temperatures as stored.
        static (Legacy.THERMAL_IMAGER_INFO_DATA_V2 camera, Legacy.ROMULUS_CALIBRATION_DATA_V3 calibration,
            Legacy.IR_PALETTE_DATA_V3 palette, Legacy.T_DATA_HEADER_V2_ARRAY_SIZE_FIXED_80_80 data) LegacyRomulusRecords()
        {
            var camera = Blank<Legacy.THERMAL_IMAGER_INFO_DATA_V2>();
            camera.cameraFamily = (int)Legacy.TI_FAMILY.ROMULUS;
            camera.irSensorWidth = 80; camera.irSensorHeight = 80;
            var calibration = Blank<Legacy.ROMULUS_CALIBRATION_DATA_V3>();
            calibration.overallCalData.minDisplayableTempC = -20; calibration.overallCalData.maxDisplayableTempC = 150;
            calibration.overallCalData.lowestCalTempC = -20; calibration.overallCalData.highestCalTempC = 150;
            var palette = Blank<Legacy.IR_PALETTE_DATA_V3>();
            palette.paletteSize = 256; palette.paletteRangeMinTempC = 20; palette.paletteRangeMaxTempC = 70;
            var data = Blank<Legacy.T_DATA_HEADER_V2_ARRAY_SIZE_FIXED_80_80>();
            data.irDataWidth = 80; data.irDataHeight = 80; data.irScaleFactor = 10;
            data.capturedEmissivity = 1; data.capturedTransmissionFactor = 1; data.capturedBackgroundTempC = 20;
            return (camera, calibration, palette, data);
        }

        [Fact]
        public void LegacyRomulusIS2OpensWithTemperatures()
        {
            var (camera, calibration, palette, data) = LegacyRomulusRecords();
            // Temperatures in tenths of a degree: 20 C + 0.5 C per column + 0.1 C per row.
            for (int y = 0; y < 80; y++)
                for (int x = 0; x < 80; x++)
                    data.pixels[y * 80 + x] = (short)(200 + 5 * x + y);
            var info = Blank<Legacy.THERMAL_IMAGE_INFO_DATA_V2>();
            info.imageDateTime.year4Digits = 2009; info.imageDateTime.month = 12; info.imageDateTime.day = 31;
            info.imageDateTime.millisecondsSinceStartOfTheDay = 3723004;
            string path = TempFile(".IS2");
            File.WriteAllBytes(path, LegacyIS2(
                (Legacy.SegmentTypes.ST_CAMERAINFO_GLADIATOR, camera),
                (Legacy.SegmentTypes.ST_SIMPLEIMAGEINFO, info),
                (Legacy.SegmentTypes.ST_PALETTEDATA, palette),
                (Legacy.SegmentTypes.ST_CALIBRATION_DATA, calibration),
                (Legacy.SegmentTypes.ST_TEMPERATURE_DATA_ROMULUS, data)));
            Assert.True(Legacy.IS2V2FileLoader.CanHandleThisFile(path));
            using (IRFileExObject file = new IRFileExObject())
            {
                IRImg img = Open(file, path);
                Assert.Equal(new Size(80, 80), img.CameraInfo.IRSensorSize);
                Assert.Equal(new DateTime(2009, 12, 31, 1, 2, 3, 4), img.Timestamp);
                Assert.Equal(56.0, img.GetIRSensorTemp(70, 10, TemperatureUnit.Celsius), 2);
                Assert.Equal(32.0, img.GetIRSensorTemp(10, 70, TemperatureUnit.Celsius), 2);
            }
        }

        [Fact]
        public void LegacyRomulusIS2TallerThanWideOpensWithTemperatures()
        {
            var (camera, calibration, palette, _) = LegacyRomulusRecords();
            camera.irSensorWidth = 60; camera.irSensorHeight = 80;
            var data = Blank<Legacy.T_DATA_HEADER_V2_ARRAY_SIZE_FIXED_80_60>();
            data.irDataWidth = 60; data.irDataHeight = 80; data.irScaleFactor = 10;
            data.capturedEmissivity = 1; data.capturedTransmissionFactor = 1; data.capturedBackgroundTempC = 20;
            // Row by row, 60 columns: 20 C + 0.5 C per column + 0.1 C per row, in tenths of a degree.
            for (int y = 0; y < 80; y++)
                for (int x = 0; x < 60; x++)
                    data.pixels[y * 60 + x] = (short)(200 + 5 * x + y);
            string path = TempFile(".IS2");
            File.WriteAllBytes(path, LegacyIS2(
                (Legacy.SegmentTypes.ST_CAMERAINFO_GLADIATOR, camera),
                (Legacy.SegmentTypes.ST_SIMPLEIMAGEINFO, Blank<Legacy.THERMAL_IMAGE_INFO_DATA_V2>()),
                (Legacy.SegmentTypes.ST_PALETTEDATA, palette),
                (Legacy.SegmentTypes.ST_CALIBRATION_DATA, calibration),
                (Legacy.SegmentTypes.ST_TEMPERATURE_DATA_ROMULUS, data)));
            using (IRFileExObject file = new IRFileExObject())
            {
                IRImg img = Open(file, path);
                Assert.Equal(51.0, img.GetIRSensorTemp(50, 60, TemperatureUnit.Celsius), 2);
                Assert.Equal(27.4, img.GetIRSensorTemp(10, 24, TemperatureUnit.Celsius), 2);
                Assert.Equal(57.4, img.GetIRSensorTemp(59, 79, TemperatureUnit.Celsius), 2);
            }
        }

        [Fact]
        public void LegacyRomulusIS2WithCommentAndMarkerOpens()
        {
            var (camera, calibration, palette, data) = LegacyRomulusRecords();
            // A box marker from column 20, row 10 to column 40, row 30 of the 80-column sensor.
            var info = Blank<Legacy.THERMAL_IMAGE_INFO_DATA_V2>();
            info.markerCount = 1;
            info.markerData[0].markerEnabledFlag = 1;
            info.markerData[0].markerType = (uint)Legacy.USER_DEFINED_MARKER_TYPE.MARKER_RECT;
            info.markerData[0].markerPixelIndexUL = 10 * 80 + 20;
            info.markerData[0].markerPixelIndexLR = 30 * 80 + 40;
            // A comments text segment: key and text, each a 16-bit length and UTF-16 characters.
            MemoryStream comment = new MemoryStream();
            BinaryWriter cw = new BinaryWriter(comment);
            foreach (string s in new[] { "Comments", "Pump A & B" })
            {
                cw.Write((ushort)s.Length);
                cw.Write(System.Text.Encoding.Unicode.GetBytes(s));
            }
            string path = TempFile(".IS2");
            File.WriteAllBytes(path, LegacyIS2(
                (Legacy.SegmentTypes.ST_CAMERAINFO_GLADIATOR, camera),
                (Legacy.SegmentTypes.ST_SIMPLEIMAGEINFO, info),
                (Legacy.SegmentTypes.ST_PALETTEDATA, palette),
                (Legacy.SegmentTypes.ST_CALIBRATION_DATA, calibration),
                (Legacy.SegmentTypes.ST_TEMPERATURE_DATA_ROMULUS, data),
                (Legacy.SegmentTypes.ST_TEXTDATA, comment.ToArray())));
            using (IRFileExObject file = new IRFileExObject())
            {
                IRImg img = Open(file, path);
                Assert.Equal(1, img.GetUserDefinedMarkerCount());
                Assert.Equal(new Point(20, 10), img.GetUserDefinedMarkerByIndex(0).GetSensorLocation(0).Location);
            }
        }

        // A Romulus calibration entry holding the bytes of a version 2 record keeps its display
        // range instead of the stock 0 to 350 C.
        [Fact]
        public void RomulusCalibrationBytesOfTheVersion2LayoutKeepTheirDisplayRange()
        {
            var calibration = Blank<Legacy.ROMULUS_CALIBRATION_DATA_V2>();
            calibration.version = 2;
            calibration.overallCalData.minDisplayableTempC = -20; calibration.overallCalData.maxDisplayableTempC = 150;
            var state = new Dictionary<string, object> { { "CalibrationData.Romulus", Legacy.DataSegment.RawSerialize(calibration) } };
            CalibrationInfo cal = Selmetra.Thermography.IRAccess.OAImageImplementation.DictionaryBufferHelpers.GetCalibrationData(state);
            Assert.Equal(150.0, cal.GetDisplayRangeMaxTemp(TemperatureUnit.Celsius), 1);
        }

        // A Romulus IS2 (little-endian, version 2) holding one segment, read by 018's loader.
        static Selmetra.Thermography.IS2.IS2Loader RomulusSegmentIS2(Selmetra.Thermography.IS2.SegmentType type, byte[] data)
        {
            byte[] bytes = LegacyIS2(((Legacy.SegmentTypes)(uint)type, data));
            var io = new Selmetra.Thermography.LibSupport1.BufferedIO_RAM(false);
            unsafe
            {
                fixed (byte* b = bytes)
                    Assert.Equal(0, io.Write(b, bytes.Length, 0, true));
            }
            int err = -1;
            var loader = Selmetra.Thermography.IS2.IS2Loader.LoadIS2(io, 0, ref err);
            Assert.Equal(0, err);
            return loader;
        }

        [Fact]
        public unsafe void RomulusTemperaturesStoredColumnByColumnLandInRows()
        {
            // 160x120 pixels in hundredths of a degree, stored column by column (orientation 2).
            byte[] data = new byte[60 + 160 * 120 * 2];
            int[] header = { 2, 60, 0, 160, 120, 1, 2, 100 };
            Buffer.BlockCopy(header, 0, data, 0, header.Length * 4);
            for (int col = 0; col < 160; col++)
                for (int row = 0; row < 120; row++)
                    BitConverter.GetBytes((short)(2000 + 10 * col + row)).CopyTo(data, 60 + (col * 120 + row) * 2);
            var loader = RomulusSegmentIS2(Selmetra.Thermography.IS2.SegmentType.ST_T_DATA, data);
            var segment = loader.GetTDataSegmentAt(loader.FindFirstSegmentOfType(Selmetra.Thermography.IS2.SegmentType.ST_T_DATA));
            int err = -1;
            float* temps = segment.GetIRSensorDataPtrDirect(0, ref err);
            Assert.Equal(0, err);
            Assert.Equal(23.4f, temps[40 * 160 + 30], 2);     // column 30, row 40
        }

        [Fact]
        public void RomulusMovieKeepsTheFramesBeforeAFrameOfUnknownType()
        {
            // A movie header (3 frames of 160x120), then three frame headers 100 ms apart; the
            // third frame's type is one the reader does not know.
            byte[] data = new byte[48 + 3 * 60];
            int[] header = { 1, 48, 0, 3, 160, 120 };
            Buffer.BlockCopy(header, 0, data, 0, header.Length * 4);
            for (int f = 0; f < 3; f++)
            {
                int[] frame = { 60, f, f == 2 ? 7 : 0, 100 * f };
                Buffer.BlockCopy(frame, 0, data, 48 + 60 * f, frame.Length * 4);
            }
            var loader = RomulusSegmentIS2(Selmetra.Thermography.IS2.SegmentType.ST_MOVIE, data);
            var movie = loader.GetTDataSegmentMovieAt(loader.FindFirstSegmentOfType(Selmetra.Thermography.IS2.SegmentType.ST_MOVIE));
            Assert.Equal(100, movie.GetMovieTimeOffsetInMilliseconds(1));
        }
    }
}
