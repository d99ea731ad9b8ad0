using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using Selmetra.Thermography.AudioLib;
using Selmetra.Thermography.IRAccess;
using Selmetra.Thermography.IRAccess.Language;
using Selmetra.Thermography.IRAccess.Phantom;
using Selmetra.Thermography.IRAccess.ProtocolBuffers;
using Selmetra.Thermography.IRAccess.Utilities;
using Selmetra.Thermography.SmartView.Components;
using Selmetra.Thermography.SmartView.OpenAccessPlugIn;
using Selmetra.Thermography.SmartView.VideoPlugIn;
using Selmetra.Thermography.SmartView.VisibleLightPlugIn;
using Xunit;

namespace Selmetra.Tests
{
    /// <summary>
    /// The file plug-ins as the host's Open command reaches them: through ImageLoader, which finds the
    /// plug-in assemblies beside its own.
    /// </summary>
    public class FilePlugInTests
    {
        public FilePlugInTests()
        {
            // The extension lists come from the language table.
            LanguageLookup.CurrentUICulture = LanguageLookup.EN;
        }

        static string WriteStill(string extension, ImageFormat format)
        {
            string path = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + extension);
            using (Bitmap bmp = new Bitmap(8, 6))
            {
                using (Graphics g = Graphics.FromImage(bmp))
                    g.Clear(Color.Red);
                bmp.SetPixel(2, 3, Color.Blue);
                bmp.Save(path, format);
            }
            return path;
        }

        [Fact]
        public void StillImageOpensAsVisibleLightImage()
        {
            Assert.Contains("*.png", ImageLoader.GetFileFilters(ImageTypes.IsiImageMask, true));
            string path = WriteStill(".png", ImageFormat.Png);
            try
            {
                IsiImage image = ImageLoader.LoadImage(path);
                VisibleLightImageFromFile still = Assert.IsType<VisibleLightImageFromFile>(image);
                Assert.Equal(path, ((IIsiImageFile)still).FileName);
                Bitmap main = (Bitmap)still.MainImage;
                Assert.Equal(new Size(8, 6), main.Size);
                Assert.Equal(Color.Blue.ToArgb(), main.GetPixel(2, 3).ToArgb());
                Assert.Equal(Color.Red.ToArgb(), main.GetPixel(0, 0).ToArgb());
                Assert.True(still.Reportable);
                Assert.True(still.Copyable);
                Assert.False(still.Editable);
                ImageLoader.UnloadImage(image);
            }
            finally { File.Delete(path); }
        }

        [Fact]
        public void ExtensionIsMatchedWithoutRegardToCase()
        {
            string path = WriteStill(".TIFF", ImageFormat.Tiff);
            try
            {
                IsiImage image = ImageLoader.LoadImage(path);
                Assert.IsType<VisibleLightImageFromFile>(image);
                ImageLoader.UnloadImage(image);
            }
            finally { File.Delete(path); }
        }

        [Fact]
        public void PictureUnderAnotherExtensionIsRefused()
        {
            // The plug-in goes by the extension alone: a PNG named .dat is claimed by no plug-in.
            string path = WriteStill(".dat", ImageFormat.Png);
            try
            {
                Assert.Null(ImageLoader.LoadImage(path));
            }
            finally { File.Delete(path); }
        }

        [Fact]
        public void PastedPictureIsWrappedWithoutCopy()
        {
            // Only file names are asked about (the plug-in gives an Image no confidence), so a host
            // hands a picture straight to the visible-light plug-in.
            IImageLoaderPlugIn plugIn = ImageLoader.Plugins.Single(p => p.ImageType == ImageTypes.VISIBLE_LIGHT_IMAGE);
            using (Bitmap pasted = new Bitmap(4, 4))
            {
                IsiImage image = plugIn.LoadImage(pasted, null, false);
                VisibleLightImage wrapped = Assert.IsType<VisibleLightImage>(image);
                Assert.Same(pasted, wrapped.MainImage);
                Assert.Empty(((IImageInfo)wrapped).FileName);
            }
        }

        [Fact]
        public void AviOpensAsVideo()
        {
            // The IR library reads no AVI: the video plug-in claims it by name, and the movie control
            // plays the file's bytes.
            string avi = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".avi");
            using (Process ffmpeg = Process.Start(new ProcessStartInfo("ffmpeg", "-loglevel error -f lavfi -i testsrc=duration=1:size=64x48:rate=5 \"" + avi + "\"") { UseShellExecute = false }))
                ffmpeg.WaitForExit();
            try
            {
                Assert.Contains("*.avi", ImageLoader.GetFileFilters(ImageTypes.IsiImageMask, false));
                Video video = Assert.IsType<Video>(ImageLoader.LoadImage(avi));
                Assert.Equal(avi, video.FileName);
                Assert.Equal(ImageTypes.IR_VIDEO, video.ImageType);
                Size size = Size.Empty;
                Assert.Equal(File.ReadAllBytes(avi), video.GetMovieBlob(ref size));
                ImageLoader.UnloadImage(video);
            }
            finally { File.Delete(avi); }
        }

        [Fact]
        public void AnnotationsFileEditedAndSaved()
        {
            // A file in the old syntax (name and type as child elements), as older cameras wrote it.
            string path = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".xml");
            File.WriteAllText(path, "<annotations><anncat><name>Weather</name><select>1</select><it>Sunny</it></anncat></annotations>");
            try
            {
                using (AnnotationsEditor editor = new AnnotationsEditor())
                {
                    int saved = 0;
                    editor.FileSaved += (s, e) => saved++;
                    editor.LoadFile(path);
                    Assert.Equal(Path.GetDirectoryName(path), editor.AnnotationsFolder);
                    editor.Annotations["Weather"].AnnotationItems.Add(new AnnotationItem("Rain", false));
                    editor.SaveFile(path);
                    Assert.Equal(1, saved);
                }
                Annotations back = new Annotations();
                back.Xml = File.ReadAllText(path);
                Assert.False(back.IsOldSyntaxXml);
                Assert.Equal(new[] { "Sunny", "Rain" }, back["Weather"].AnnotationItems.Select(i => i.Text));
                Assert.Equal("1", back["Weather"].CategoryType);
            }
            finally { File.Delete(path); }
        }

        // A Gemini-family IS2 (zip format) written with the IR library's own writer: 320 x 240 pixels whose
        // energies follow U2*t^2 + U1*t + U0 for the temperature t [C] that tempC gives.
        const float U0 = 10000f, U1 = 100f, U2 = 0.5f;

        static string WriteIS2(Func<int, int, double> tempC)
        {
            const int w = 320, h = 240;
            MemoryStream header = new MemoryStream();
            ProtoBuf.Serializer.Serialize(header, new ATTACHMENT_DATA_VGPB { imageInfo = new THERMAL_IMAGE_INFO_DATA_VGPB { calRangeIndex = 0 } });
            byte[] ir = new byte[w * 2 + w * h * 2];
            Array.Copy(header.ToArray(), ir, (int)header.Length);
            for (int y = 0; y < h; y++)
                for (int x = 0; x < w; x++)
                {
                    double t = tempC(x, y);
                    ushort e = (ushort)Math.Round(U2 * t * t + U1 * t + U0);
                    ir[w * 2 + (y * w + x) * 2] = (byte)e;
                    ir[w * 2 + (y * w + x) * 2 + 1] = (byte)(e >> 8);
                }
            CALIBRATION_DATE date = new CALIBRATION_DATE { calibrationYear4Digits = 2020, calibrationMonth = 1, calibrationDay = 2 };
            CALIBRATION_RANGE_INFO_VGPB range = new CALIBRATION_RANGE_INFO_VGPB
            {
                calRangeMinTempC = -20, calRangeMaxTempC = 150, minDisplayableTempC = -20, maxDisplayableTempC = 150,
                minManualPaletteSpanDegreesC = 1, minAutoPaletteSpanDegreesC = 2,
            };
            range.geminiUInverseCurves.Add(new GEMINI_UINVERSE_CURVE_DESCRIPTOR_VGPB { startTempC = -20, endTempC = 150, U0 = U0, U1 = U1, U2 = U2 });
            CALIBRATION_DATA_VGPB calibration = new CALIBRATION_DATA_VGPB { cameraCalibrationDate = date };
            calibration.calRangesInfo.Add(range);
            THERMAL_IMAGER_INFO_DATA_GPB camera = new THERMAL_IMAGER_INFO_DATA_GPB
            {
                cameraFamily = TI_FAMILY.TI_FAMILY_GEMINI, irSensorWidth = w, irSensorHeight = h, vlSensorWidth = 640, vlSensorHeight = 480,
                endUserPresentationWidth = w, endUserPresentationHeight = h, cameraCalibrationDate = date,
                softwareVersion = new VERSION_DATA_VGPB(), companyName32Chars = "Test", cameraSerialNumber32Chars = "T-1",
                irEngineSerialNumber32Chars = "E-1", cameraAudioCapability = new AUDIO_CAPABILITY_DATA_VGPB(),
            };
            THERMAL_IMAGE_INFO_DATA_VGPB imageInfo = new THERMAL_IMAGE_INFO_DATA_VGPB
            {
                irDataWidth = w, irDataHeight = h, irScaleFactor = 1, irDataFormat = IR_DATA_FORMAT.IR_DATA_FORMAT_TOP_DOWN_PDATA_U16,
                capturedEmissivity = 1, capturedBackgroundTempC = 20, capturedTransmissionFactor = 1,
                imageDateTime = new THERMAL_IMAGE_DATE_TIME { year4Digits = 2024, month = 5, day = 6, millisecondsSinceStartOfTheDay = 3600000 },
                basicPresentationFlags = new THERMAL_IMAGE_BASIC_PRESENTATION_FLAGS_VGPB { irAlphaLevel = 255, showRadiometricAnnotations = true },
                irPaletteSetup = new IR_PALETTE_DATA_VGPB
                {
                    paletteSize = 256, paletteScheme = PaletteSchemes.PALSCHEME_IRONBOW, paletteScaleMode = PaletteScaleMode.PSM_AUTO,
                    paletteSaturationColorsChoice = PaletteSaturationColorChoice.PSCC_STANDARD, paletteRangeMinTempC = 20, paletteRangeMaxTempC = 52,
                },
            };
            var centre = GProtoHelpers.CreateStockPoint();
            centre.markerPixelIndex.X = w / 2; centre.markerPixelIndex.Y = h / 2; // placed, as a camera's file has it
            Dictionary<string, object> state = new Dictionary<string, object>
            {
                { "CameraInfo.gpbenc", camera },
                { "CalibrationData.gpbenc", calibration },
                { "Images", new Dictionary<string, object> { { "Main", new Dictionary<string, object> { { "IR.data", ir }, { "IRImageInfo.gpbenc", imageInfo } } } } },
                { "Markers", new Dictionary<string, object> { { "Standard", new Dictionary<string, object> { { "Centerpoint.gpbenc", centre } } } } },
            };
            string path = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".is2");
            Assert.True(ZipFileLoader.SaveToZip(path, state, null, false));
            return path;
        }

        [Fact]
        public void IS2OpensWithItsTemperatures()
        {
            string path = WriteIS2((x, y) => 20 + x / 10.0);
            try
            {
                IsiImage image = ImageLoader.LoadImage(path);
                OANemesisImage is2 = Assert.IsType<OANemesisImage>(image);
                Assert.Equal(ImageTypes.IRImage, is2.ImageType);
                Assert.InRange(is2.GetSensorTemperature(0, 0, 0).Celsius, 19.95, 20.05);
                Assert.InRange(is2.GetSensorTemperature(0, 319, 100).Celsius, 51.85, 51.95);
                ImageLoader.UnloadImage(image);
            }
            finally { File.Delete(path); }
        }

        [Fact]
        public void EditedIS2IsSavedAndReopened()
        {
            string path = WriteIS2((x, y) => 30);
            string copy = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".is2");
            try
            {
                OANemesisImage is2 = (OANemesisImage)ImageLoader.LoadImage(path);
                is2.Emissivity.Value = 0.8m;
                is2.SaveFileAs(copy, null, false);
                ImageLoader.UnloadImage(is2);
                OANemesisImage back = Assert.IsType<OANemesisImage>(ImageLoader.LoadImage(copy));
                Assert.Equal(0.8, (double)back.Emissivity.Value, 5); // stored as a float
                ImageLoader.UnloadImage(back);
            }
            finally { File.Delete(path); File.Delete(copy); }
        }

        [Fact]
        public void AudioNoteIsExportedToWaveAndImportedBack()
        {
            string path = WriteIS2((x, y) => 30);
            string wav = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".wav");
            string exported = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".wav");
            byte[] samples = Enumerable.Range(0, 1600).Select(i => (byte)(i * 7)).ToArray();
            try
            {
                using (WaveFile w = WaveFile.CreateNewWaveFileForOutput(wav, OANemesisImage.GladiatorAudioFormat, FileAccess.ReadWrite, false))
                    w.Write(samples, 0, samples.Length);
                OANemesisImage is2 = (OANemesisImage)ImageLoader.LoadImage(path);
                Assert.False(is2.HasAudioAnnotation);
                is2.ImportFromAudioFile(wav, false);
                Assert.True(is2.HasAudioAnnotation);
                is2.ExportToAudioFile(exported);
                using (WaveFile r = new WaveFile(exported))
                {
                    byte[] back = new byte[samples.Length];
                    Assert.Equal(samples.Length, r.Read(back, 0, back.Length));
                    Assert.Equal(samples, back);
                }
                is2.DropAudioAnnotation();
                Assert.False(is2.HasAudioAnnotation);
                ImageLoader.UnloadImage(is2);
            }
            finally { File.Delete(path); File.Delete(wav); File.Delete(exported); }
        }

        // An IRB file of the IRB SDK stand-in (stubs/TiX): each frame's header, then its 16-bit pixels on
        // a scale from -20 C (0) to 249 C (65535).
        static string WriteIrb(int w, int h, params Func<int, int, double>[] frames)
        {
            Type t = typeof(PhantomWrapper.VC_IRB_IRDATA_HEADER_v2);
            byte[] header = new byte[Marshal.SizeOf(t)];
            Action<string, byte[]> put = (field, bytes) => Array.Copy(bytes, 0, header, (int)Marshal.OffsetOf(t, field), bytes.Length);
            put("length", BitConverter.GetBytes((uint)header.Length));
            put("version", BitConverter.GetBytes(2u));
            put("imgWidth", BitConverter.GetBytes((ushort)w));
            put("imgHeight", BitConverter.GetBytes((ushort)h));
            put("emissivity", BitConverter.GetBytes(1f));
            put("ambTemp", BitConverter.GetBytes(293.15f));
            put("pathTemp", BitConverter.GetBytes(293.15f));
            put("tauP", BitConverter.GetBytes(1f));
            put("nrTemps", BitConverter.GetBytes((ushort)270));
            put("tempVals", Enumerable.Range(0, 270).SelectMany(i => BitConverter.GetBytes(253.15f + i)).ToArray());
            put("tmin", BitConverter.GetBytes(253.15f));
            put("tmax", BitConverter.GetBytes(522.15f));
            string path = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".irb");
            int visHeader = Marshal.SizeOf(typeof(PhantomWrapper.VC_IRB_VIS_HEADER));
            using (BinaryWriter bw = new BinaryWriter(File.Create(path)))
            {
                bw.Write(new[] { (byte)'T', (byte)'I', (byte)'X', (byte)'S' });
                bw.Write((uint)header.Length); bw.Write((uint)frames.Length); bw.Write((uint)visHeader); bw.Write(0u); bw.Write(0u);
                for (int n = 0; n < frames.Length; n++)
                {
                    put("frameId", BitConverter.GetBytes((uint)(n + 1)));
                    put("imgTime", BitConverter.GetBytes(new DateTime(2024, 1, 2, 3, 4, 5).AddMilliseconds(100 * n).ToOADate())); // 10 frames a second
                    bw.Write(header);
                    for (int y = 0; y < h; y++)
                        for (int x = 0; x < w; x++)
                            bw.Write((ushort)Math.Round((frames[n](x, y) + 20) * 65535 / 269.0));
                }
                bw.Write(new byte[visHeader]);
            }
            return path;
        }

        [Fact]
        public void IrbFileIsImportedAsIS2()
        {
            string irb = WriteIrb(80, 80, (x, y) => x < 40 ? 25 : 80);
            string is2 = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".is2");
            try
            {
                Assert.True(ImageLoader.ImportIRBFile(irb, ref is2, null, false));
                OANemesisImage image = Assert.IsType<OANemesisImage>(ImageLoader.LoadImage(is2));
                Assert.InRange(image.GetSensorTemperature(0, 5, 5).Celsius, 24.5, 25.5);
                Assert.InRange(image.GetSensorTemperature(0, 70, 40).Celsius, 79.5, 80.5);
                ImageLoader.UnloadImage(image);
            }
            finally { File.Delete(irb); File.Delete(is2); }
        }

        [Fact]
        public void IrbSequenceImportsAsIS3AndOpensAsIRVideo()
        {
            // Both the IS2 plug-in and the video plug-in claim a movie of the IR library; the IS2
            // plug-in is the surer one.
            string irb = WriteIrb(32, 24, (x, y) => 30, (x, y) => 40, (x, y) => 50);
            string is3 = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".is2");
            try
            {
                Assert.True(ImageLoader.ImportIRBFile(irb, ref is3, null, false));
                IrVideo video = Assert.IsType<IrVideo>(ImageLoader.LoadImage(is3));
                Assert.Equal(is3, video.FileName);
                Assert.InRange(((IRImg)video.LoadableObject).GetIRSensorTemp(2, 5, 5, TemperatureUnit.Celsius), 49.5, 50.5);
                ImageLoader.UnloadImage(video);
            }
            finally { File.Delete(irb); File.Delete(is3); }
        }
    }
}
