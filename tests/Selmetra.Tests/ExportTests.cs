using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Windows.Forms;
using Selmetra.Thermography.IRAccess;
using Selmetra.Thermography.IRAccess.Language;
using Selmetra.Thermography.SmartView;
using Selmetra.Thermography.SmartView.Base.RenderingEngine;
using Selmetra.Thermography.SmartView.Components;
using Selmetra.Thermography.SmartView.OpenAccessPlugIn;
using Xunit;
using Settings = Selmetra.Thermography.SmartView.Properties.Settings;

namespace Selmetra.Tests
{
    /// <summary>
    /// The main application's export and import dialogs (010), driven as a user does: the dialog's own controls,
    /// its OK button, the message boxes it shows afterwards closed. Runs under Xvfb; files go to a folder of the
    /// test's own.
    /// </summary>
    public class ExportTests : IDisposable
    {
        private readonly string folder = Path.Combine(Path.GetTempPath(), "export-" + Guid.NewGuid().ToString("N"));

        public ExportTests()
        {
            Directory.CreateDirectory(folder);
            Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", folder);
            LanguageLookup.CurrentUICulture = LanguageLookup.EN;
            Settings.Default.TemperatureUnit = TemperatureUnit.Celsius;
        }

        public void Dispose()
        {
            Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", null);
            Directory.Delete(folder, true);
        }

        // An IS2 written with the IR library's writer (FilePlugInTests.WriteIS2), moved into the test's folder.
        string WriteIS2(string name, Func<int, int, double> tempC)
        {
            MethodInfo write = typeof(FilePlugInTests).GetMethod("WriteIS2", BindingFlags.NonPublic | BindingFlags.Static);
            string path = Path.Combine(folder, name);
            File.Move((string)write.Invoke(null, new object[] { tempC }), path);
            return path;
        }

        static T Field<T>(object control, string name)
        {
            return (T)control.GetType().GetField(name, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(control);
        }

        static void Click(object form, string handler)
        {
            form.GetType().GetMethod(handler, BindingFlags.NonPublic | BindingFlags.Instance).Invoke(form, new object[] { null, EventArgs.Empty });
        }

        // Runs action (which shows a modal dialog) while a timer hands the dialog of type TDialog to fill once, and
        // closes every other window that opens meanwhile (the message boxes, not the progress bars), collecting their texts.
        static List<string> Drive<TDialog>(Action action, Action<TDialog> fill, int messageCount = 1) where TDialog : Form
        {
            List<string> messages = new List<string>();
            bool filled = false;
            Timer timer = new Timer { Interval = 200 };
            timer.Tick += (s, e) =>
            {
                foreach (Form form in Application.OpenForms.Cast<Form>().ToArray())
                {
                    if (!form.Visible || form is Selmetra.Thermography.IRAccess.Utilities.PopUpFormProgressBar) continue; // closes itself
                    if (form is TDialog dialog)
                    {
                        if (filled) continue;
                        filled = true;
                        fill(dialog);
                    }
                    else if (form.Modal)
                    {
                        messages.Add(form.GetType().GetField("msgbox_text", BindingFlags.NonPublic | BindingFlags.Instance)?.GetValue(form) as string ?? form.Text);
                        form.BeginInvoke((Action)form.Close);
                    }
                }
            };
            timer.Start();
            try
            {
                action();
                // a message box may come after the dialog closed (from its worker)
                for (DateTime end = DateTime.Now.AddSeconds(30); messages.Count < messageCount && DateTime.Now < end; )
                    Application.DoEvents();
            }
            finally { timer.Dispose(); }
            Assert.True(filled);
            return messages;
        }

        // File > Export of an image window (ImageExportManager.PromptAndExport): the export form's PNG choice writes
        // the IR picture, opaque in the palette's colours (at twice the image's 320 x 240: the export draws at least 480
        // high); its temperature data choice (CSV) writes the temperature of each pixel. Its Type box offers only the types
        // the image export makes; this image has no visible light, so a saved type (Registered from an earlier version,
        // or Visible Light Only) is not used: its IR picture is exported.
        [Fact]
        public void ImageExportedAsPngAndAsCsvTemperatures()
        {
            string path = WriteIS2("g.is2", (x, y) => 20 + x / 10.0 + y / 20.0);
            IsiImage image = ImageLoader.LoadImage(path);
            try
            {
                List<string> messages;
                foreach (FusionImageType saved in new[] { FusionImageType.REGISTERED, FusionImageType.VisibleLightOnly })
                {
                    ExportForm.ExportFormSettings settings = new ExportForm.ExportFormSettings { SettingsKey = typeof(ExportForm).FullName };
                    settings.Context["SettingsKey"] = settings.SettingsKey;
                    settings.FusionImageType = saved;
                    settings.Save();
                    messages = Drive<ExportForm>(() => ImageExportManager.PromptAndExport(image), form =>
                    {
                        Assert.Equal(new[] { "Infrared Only", "Visible Light Only", "Blend" }, Field<ComboBox>(form, "imageTypeComboBox").Items.Cast<object>().Select(i => i.ToString()));
                        form.ExportFolder = folder;
                        Field<RadioButton>(form, "exportAsImageRadioButton").Checked = true;
                        Field<ComboBox>(form, "imageFormatComboBox").SelectedIndex = 2;
                        Field<CheckBox>(form, "includeScaleCheckBox").Checked = false;
                        Field<CheckBox>(form, "includeDateTimeCheckBox").Checked = false;
                        Click(form, "okButton_Click");
                    });
                    Assert.Equal(new[] { "1 file(s) exported" }, messages);
                    using (Bitmap png = new Bitmap(Path.Combine(folder, "g.png")))
                    {
                        Assert.Equal(new Size(640, 480), png.Size);
                        // an IR pixel (the image's pixel 200, 50, away from the markers) in its temperature's palette colour
                        OANemesisImage is2 = (OANemesisImage)image;
                        Color pixel = png.GetPixel(400, 100);
                        Color colour = is2.Attributes.Palette.GetPaletteColorForTemp(is2.GetSensorTemperature(0, 200, 50).Celsius, TemperatureUnit.Celsius);
                        Assert.Equal(255, pixel.A);
                        Assert.True(Math.Abs(pixel.R - colour.R) + Math.Abs(pixel.G - colour.G) + Math.Abs(pixel.B - colour.B) < 12, pixel + " " + colour);
                    }
                    File.Delete(Path.Combine(folder, "g.png"));
                }

                messages = Drive<ExportForm>(() => ImageExportManager.PromptAndExport(image), form =>
                {
                    form.ExportFolder = folder;
                    Field<RadioButton>(form, "exportAsDataRadioButton").Checked = true;
                    Field<ComboBox>(form, "dataFormatComboBox").SelectedIndex = 0;
                    Field<CheckBox>(form, "includeMarkersCheckBox").Checked = false;
                    Click(form, "okButton_Click");
                });
                Assert.Equal(new[] { "1 file(s) exported" }, messages);
                string[] lines = File.ReadAllLines(Path.Combine(folder, "g.csv"), Encoding.Unicode);
                // a note of the unit, the file name, a header row of the column numbers, then one row per image row,
                // numbered from 1: row 41, column 101 is the pixel (100, 40) at 20 + 10 + 2 C
                Assert.StartsWith(",1,2,3,", lines[4]);
                string[] row = lines.Single(l => l.StartsWith("41,")).Split(',');
                Assert.Equal(32.0, double.Parse(row[101], System.Globalization.CultureInfo.InvariantCulture), 0.15);
            }
            finally { ImageLoader.UnloadImage(image); }
        }

        // In the export form, with Include Markers ticked, a switch from Data to Image and back to Data leaves Markers
        // Only free to tick.
        [Fact]
        public void MarkersOnlyCanBeTickedAfterSwitchingBackToData()
        {
            MethodInfo writeIrb = typeof(FilePlugInTests).GetMethod("WriteIrb", BindingFlags.NonPublic | BindingFlags.Static);
            string irb = (string)writeIrb.Invoke(null, new object[] { 80, 80, new Func<int, int, double>[] { (x, y) => 25 } });
            string path = Path.Combine(folder, "d.is2");
            Assert.True(ImageLoader.ImportIRBFile(irb, ref path, null, true));
            File.Delete(irb);
            IsiImage image = ImageLoader.LoadImage(path);
            try
            {
                bool markersOnlyEnabled = false;
                Drive<ExportForm>(() => ImageExportManager.PromptAndExport(image), form =>
                {
                    Field<RadioButton>(form, "exportAsDataRadioButton").Checked = true;
                    Field<CheckBox>(form, "includeMarkersCheckBox").Checked = true;
                    Field<RadioButton>(form, "exportAsImageRadioButton").Checked = true;
                    Field<RadioButton>(form, "exportAsDataRadioButton").Checked = true;
                    markersOnlyEnabled = Field<CheckBox>(form, "markersOnlyCheckBox").Enabled;
                    Click(form, "cancelButton_Click");
                }, 0);
                Assert.True(markersOnlyEnabled);
            }
            finally { ImageLoader.UnloadImage(image); }
        }

        // A range of movie frames exported where a file of the last frame's name is already asks before replacing it;
        // the answer Cancel (the box closed) leaves the file alone and the export form open.
        [Fact]
        public void MovieFramesExportAsksBeforeReplacingAFile()
        {
            MethodInfo writeIrb = typeof(FilePlugInTests).GetMethod("WriteIrb", BindingFlags.NonPublic | BindingFlags.Static);
            string irb = (string)writeIrb.Invoke(null, new object[] { 80, 80, new Func<int, int, double>[] { (x, y) => 30, (x, y) => 40, (x, y) => 50 } });
            string movie = Path.Combine(folder, "m.is3");
            Assert.True(ImageLoader.ImportIRBFile(irb, ref movie, null, false));
            File.Delete(irb);
            File.WriteAllText(Path.Combine(folder, "m_3.csv"), "kept");
            IsiImage video = ImageLoader.LoadImage(movie);
            IRMovieObject frames = (IRMovieObject)video.LoadableObject;
            try
            {
                VideoExportHelper helper = new VideoExportHelper(frames, (IRMovie)frames, new Rectangle(0, 0, 320, 240), TemperatureUnit.Celsius, movie);
                List<string> messages = Drive<VideoExportForm>(() => new VideoExportManager(helper).PromptAndExport(), form =>
                {
                    Field<RadioButton>(form, "_dataRadioButton").Checked = true;
                    // OK outside the timer's tick, so that the tick closes the question it asks
                    form.BeginInvoke((Action)(() =>
                    {
                        Click(form, "OkButton_Click");
                        if (form.DialogResult == DialogResult.None)
                            Click(form, "CancelButton_Click");
                    }));
                });
                Assert.Single(messages);
                Assert.Equal("kept", File.ReadAllText(Path.Combine(folder, "m_3.csv")));
            }
            finally { ImageLoader.UnloadImage(video); }
        }

        // File > Import IRB File(s) (MainForm.ImportIRBFiles): the dialog starts from the saved folders and choice; it
        // lists the source folder's IRB files; its Import converts each through the loader's plug-ins (the IRB SDK stand-in)
        // into an IS2 of the same name in the destination folder; on OK the choices are saved and, as chosen, the
        // converted files open in image windows.
        [Fact]
        public void IrbFilesOfAFolderAreImportedAsIS2()
        {
            MethodInfo writeIrb = typeof(FilePlugInTests).GetMethod("WriteIrb", BindingFlags.NonPublic | BindingFlags.Static);
            string source = Directory.CreateDirectory(Path.Combine(folder, "irb")).FullName;
            string irb = (string)writeIrb.Invoke(null, new object[] { 80, 80, new Func<int, int, double>[] { (x, y) => x < 40 ? 25 : 80 } });
            File.Move(irb, Path.Combine(source, "a.irb"));
            Settings.Default.IrbImageSourceFolder = source;
            Settings.Default.ConvertedIrbImageDestinationFolder = folder;
            MainForm main = MainAppTests.NewMainForm();
            List<string> messages = Drive<IRBImportDialog>(Field<MenuItem>(main, "fileImportIRBFilesMenuItem").PerformClick, form =>
            {
                Assert.Equal(new object[] { "a.irb" }, Field<ListBox>(form, "listIRBFilesToBeImported").Items.Cast<object>());
                form.OpenConvertedIRBFileFlag = true;
                Click(form, "btnImportIRBFiles_Click");
            });
            Assert.Equal(new[] { "1 IRB files imported successfully." }, messages);
            Assert.True(Settings.Default.OpenConvertedIRBFileFlag);
            ImageViewerForm viewer = Assert.IsType<ImageViewerForm>(main.MdiChildren.Single());
            OANemesisImage image = Assert.IsType<OANemesisImage>(viewer.IsiImage);
            try
            {
                Assert.Equal(Path.Combine(folder, "a.is2"), Path.GetFullPath(image.FileName));
                Assert.InRange(image.GetSensorTemperature(0, 5, 5).Celsius, 24.5, 25.5);
                Assert.InRange(image.GetSensorTemperature(0, 70, 40).Celsius, 79.5, 80.5);
            }
            finally
            {
                viewer.Close();
                ImageLoader.UnloadImage(image);
            }
        }

        // File > Export of a movie window (VideoExportManager.PromptAndExport, here with the movie and its display
        // values handed in, as the WPF movie control, which Mono cannot show, would hand them): the export form's video
        // choice makes an AVI of every frame through ffmpeg beside the program; its data choice (CSV) writes each frame's
        // temperatures; its IS2 choice saves each frame through IRMovieObject.ExportIS2, the call Save Frame as IS2
        // (MovieUtilities.ExportIS2FromIS3) makes for the frame shown: each IS2 opens with that frame's temperatures.
        [Fact]
        public void MovieExportedAsAviAsCsvTemperaturesAndAsIS2Frames()
        {
            MethodInfo writeIrb = typeof(FilePlugInTests).GetMethod("WriteIrb", BindingFlags.NonPublic | BindingFlags.Static);
            string irb = (string)writeIrb.Invoke(null, new object[] { 80, 80, new Func<int, int, double>[] { (x, y) => 30 + x, (x, y) => 40 + y, (x, y) => 50 } });
            string movie = Path.Combine(folder, "m.is3");
            Assert.True(ImageLoader.ImportIRBFile(irb, ref movie, null, false));
            File.Delete(irb);
            IsiImage video = ImageLoader.LoadImage(movie);
            IRMovieObject frames = (IRMovieObject)video.LoadableObject;
            try
            {
                foreach (string choice in new[] { "_videoRadioButton", "_dataRadioButton", "_is2RadioButton" })
                {
                    VideoExportHelper helper = new VideoExportHelper(frames, (IRMovie)frames, new Rectangle(0, 0, 320, 240), TemperatureUnit.Celsius, movie);
                    List<string> messages = Drive<VideoExportForm>(() => new VideoExportManager(helper).PromptAndExport(), form =>
                    {
                        Field<RadioButton>(form, choice).Checked = true;
                        Field<CheckBox>(form, "_dataMarkersCheckBox").Checked = false;
                        Click(form, "OkButton_Click");
                    });
                    Assert.Equal(new[] { "Export completed" }, messages.Select(m => m.TrimEnd('.')));
                }
                System.Diagnostics.ProcessStartInfo probe = new System.Diagnostics.ProcessStartInfo("ffprobe",
                    "-v error -count_frames -select_streams v:0 -show_entries stream=nb_read_frames -of csv=p=0 \"" + Directory.GetFiles(folder, "*.avi").Single() + "\"")
                    { UseShellExecute = false, RedirectStandardOutput = true };
                using (System.Diagnostics.Process ffprobe = System.Diagnostics.Process.Start(probe))
                    Assert.Equal("3", ffprobe.StandardOutput.ReadToEnd().Trim());

                // one CSV per frame: a note of the unit, a blank line, a header row of the column numbers, then one row
                // per image row: row 6, column 11 of the second frame is the pixel (10, 5) at 40 + 5 C
                string[] csv = Directory.GetFiles(folder, "*.csv");
                Assert.Equal(3, csv.Length);
                string[] row = File.ReadAllLines(csv.Single(f => f.EndsWith("_2.csv"))).Single(l => l.StartsWith("6,")).Split(',');
                Assert.Equal(45.0, double.Parse(row[11], System.Globalization.CultureInfo.InvariantCulture), 0.6);

                string[] is2 = Directory.GetFiles(folder, "*.is2");
                Assert.Equal(3, is2.Length);
                IsiImage first = ImageLoader.LoadImage(is2.Single(f => f.EndsWith("_1.is2")));
                try { Assert.InRange(((OANemesisImage)first).GetSensorTemperature(0, 10, 5).Celsius, 39.5, 40.5); }
                finally { ImageLoader.UnloadImage(first); }
            }
            finally { ImageLoader.UnloadImage(video); }
        }

        // A movie's data export whose file for a frame cannot be written (a folder holds its name) ends with an error,
        // not the completed message.
        [Fact]
        public void MovieExportThatFailsToWriteAFrameReportsAnError()
        {
            MethodInfo writeIrb = typeof(FilePlugInTests).GetMethod("WriteIrb", BindingFlags.NonPublic | BindingFlags.Static);
            string irb = (string)writeIrb.Invoke(null, new object[] { 80, 80, new Func<int, int, double>[] { (x, y) => 30, (x, y) => 40, (x, y) => 50 } });
            string movie = Path.Combine(folder, "m.is3");
            Assert.True(ImageLoader.ImportIRBFile(irb, ref movie, null, false));
            File.Delete(irb);
            Directory.CreateDirectory(Path.Combine(folder, "m_2.csv"));
            IsiImage video = ImageLoader.LoadImage(movie);
            IRMovieObject frames = (IRMovieObject)video.LoadableObject;
            try
            {
                VideoExportHelper helper = new VideoExportHelper(frames, (IRMovie)frames, new Rectangle(0, 0, 320, 240), TemperatureUnit.Celsius, movie);
                List<string> messages = Drive<VideoExportForm>(() => new VideoExportManager(helper).PromptAndExport(), form =>
                {
                    Field<RadioButton>(form, "_dataRadioButton").Checked = true;
                    Click(form, "OkButton_Click");
                });
                Assert.Equal(new[] { "Error" }, messages);
            }
            finally { ImageLoader.UnloadImage(video); }
        }

        // File > Mass Export IS2 File(s) to CSV (MainForm.MassExportIS2Files): the dialog lists the folder's IS2
        // files; its Process writes one row per file, with its standard markers' temperatures, to output.csv.
        [Fact]
        public void IS2FilesOfAFolderExportedToOneCsv()
        {
            string source = Directory.CreateDirectory(Path.Combine(folder, "is2")).FullName;
            File.Move(WriteIS2("a.is2", (x, y) => 30), Path.Combine(source, "a.is2"));
            File.Move(WriteIS2("b.is2", (x, y) => 40), Path.Combine(source, "b.is2"));
            List<string> messages;
            using (IS2ExportDialog dialog = new IS2ExportDialog(TemperatureUnit.Celsius))
            {
                dialog.IrbImageSourceFolder = source;
                dialog.ConvertedImageDestinationFolder = folder;
                DialogResult result = DialogResult.None;
                messages = Drive<IS2ExportDialog>(() => result = dialog.ShowDialog(), form =>
                {
                    Assert.Equal(2, Field<ListBox>(form, "listIS2FilesToBeProcessed").Items.Count);
                    Click(form, "btnProcessIS2Files_Click");
                });
                Assert.Equal(DialogResult.OK, result);
            }
            string[] lines = File.ReadAllLines(Path.Combine(folder, "output.csv"));
            Assert.Equal(new[] { "Export completed" }, messages.Select(m => m.TrimEnd('.')));
            // a byte order mark, a header, then a row per file: its path, camera, time, standard markers' temperatures
            Assert.StartsWith("SourceFilename;CameraSerialNumber;CaptureTimestamp;CenterpointTemp;", lines[0].TrimStart('\uFEFF'));
            Assert.Equal(2, lines.Length - 1);
            string[] a = lines.Single(l => l.StartsWith(Path.Combine(source, "a.is2") + ";")).Split(';');
            string[] b = lines.Single(l => l.StartsWith(Path.Combine(source, "b.is2") + ";")).Split(';');
            Assert.Equal(new[] { "T-1", "30.0" }, new[] { a[1], a[3] });
            Assert.Equal("40.0", b[3]);
        }

        // A report's main image of a photo (no radiometric palette) whose template names a palette and a display mode.
        [Fact]
        public void ReportMainImageOfAPhotoIgnoresTheNamedPalette()
        {
            string path = Path.Combine(folder, "photo.jpg");
            using (Bitmap bitmap = new Bitmap(64, 48)) bitmap.Save(path, System.Drawing.Imaging.ImageFormat.Jpeg);
            IsiImage photo = ImageLoader.LoadImage(path);
            try
            {
                Result result = (Result)new RenderingEngine().Request(new Dictionary<string, object> { { RenderingEngine.REQUEST_NAME, "MAIN_IMAGE" },
                    { RenderingEngine.REQUEST_IS2, photo }, { "IMAGE_DISPLAY_SETTING", "PICTURE_IN_PICTURE" }, { "Palette", "Ironbow" } });
                Assert.IsType<Bitmap>(result.Contents);
            }
            finally { ImageLoader.UnloadImage(photo); }
        }
    }
}
