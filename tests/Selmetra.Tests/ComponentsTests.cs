using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.Serialization.Formatters.Binary;
using System.Threading;
using System.Windows.Forms;
using Selmetra.Thermography.IRAccess;
using Selmetra.Thermography.SmartView;
using Selmetra.Thermography.SmartView.Base.Settings;
using Selmetra.Thermography.SmartView.Components;
using Xunit;
using Settings = Selmetra.Thermography.SmartView.Properties.Settings;

namespace Selmetra.Tests
{
    public class ComponentsTests
    {
        [Fact]
        public void HistoryKeepsRecentValuesFirstOnceAndWithinItsLimit()
        {
            History<string> history = new History<string>();
            history.AddItem("a");
            history.AddItem("b");
            history.AddItem("  ");
            history.AddItem((string)null);
            history.AddItem("a");
            Assert.Equal(new[] { "a", "b" }, history.ToArray());

            for (int i = 0; i < History<string>.MaxItems + 3; i++)
                history.AddItem("x" + i);
            Assert.Equal(History<string>.MaxItems, history.Count());
            Assert.Equal("x" + (History<string>.MaxItems + 2), history.First());

            // The untyped form the old history file is read through takes only values of the history's type.
            ((IHistory)history).AddItem(42);
            ((IHistory)history).AddItem("old");
            Assert.Equal("old", history.First());
            Assert.DoesNotContain(history.Cast<object>(), o => o is int);

            // The report histories are kept in the settings binary-serialized; the order survives.
            BinaryFormatter formatter = new BinaryFormatter();
            using (MemoryStream stream = new MemoryStream())
            {
                formatter.Serialize(stream, history);
                stream.Position = 0;
                Assert.Equal(history.ToArray(), ((IHistory<string>)formatter.Deserialize(stream)).ToArray());
            }
        }

        [Fact]
        public void ImageHistoryKeepsCopiesAndKnowsEqualPictures()
        {
            History<Image> history = new History<Image>();
            using (Bitmap red = new Bitmap(4, 4))
            using (Bitmap sameRed = new Bitmap(4, 4))
            using (Bitmap blue = new Bitmap(4, 4))
            {
                using (Graphics g = Graphics.FromImage(red)) g.Clear(Color.Red);
                using (Graphics g = Graphics.FromImage(sameRed)) g.Clear(Color.Red);
                using (Graphics g = Graphics.FromImage(blue)) g.Clear(Color.Blue);
                history.AddItem(red);
                history.AddItem(blue);
                history.AddItem(sameRed);
                Assert.Equal(2, history.Count());
                Assert.NotSame(red, history.First());
                Assert.Equal(Color.Red.ToArgb(), ((Bitmap)history.First()).GetPixel(0, 0).ToArgb());
            }
            // The copies outlive the callers' pictures.
            Assert.Equal(Color.Blue.ToArgb(), ((Bitmap)history.Last()).GetPixel(1, 1).ToArgb());
            history.Dispose();
            Assert.Empty(history);
        }

        [Fact]
        public void EnumComboBoxMapsValuesByNumberAcrossUnitEnums()
        {
            using (EnumComboBox box = new EnumComboBox())
            {
                box.EnumeratedType = typeof(TemperatureUnit_UI);
                Assert.Equal(3, box.Items.Count);
                int changes = 0;
                box.SelectedValueChanged += delegate { changes++; };

                // A TemperatureUnit chooses the UI entry of the same number, and reads back as one.
                box.SelectedValue = TemperatureUnit.Fahrenheit;
                Assert.Equal(TemperatureUnit_UI.fahrenheit_UI, box.SelectedValue);
                Assert.Equal(TemperatureUnit.Fahrenheit, (TemperatureUnit)box.SelectedValue);
                Assert.Equal(1, changes);

                box.RemoveValue(TemperatureUnit_UI.kelvin_UI);
                Assert.Equal(2, box.Items.Count);
                box.SelectedValue = TemperatureUnit.Kelvin;
                Assert.Null(box.SelectedValue);

                // Setting the type lists the other enum's values again.
                box.EnumeratedType = typeof(TemperatureUnit_UI_SIOnly);
                box.SelectedValue = TemperatureUnit_UI_SIOnly.centigrade_UI;
                Assert.Equal(TemperatureUnit_UI_SIOnly.centigrade_UI, box.SelectedValue);
            }
        }

        class PaletteImage : IRadiometricPalette
        {
            public Palette Palette { get; } = new Palette();
            public bool UltraContrastRequired { get { return false; } }
            public bool IsFixedImage { get; set; }
            public TemperatureRange AutoScaleRange { get { return null; } }
            public PaletteColorScheme ColorScheme { get; set; }
            public Dictionary<int, PaletteColorScheme> AllowedColorSchemes { get { return null; } }
            public Image GetPaletteScaleImage(TemperatureUnit unit) { return null; }
            public Image GetPaletteScaleImage(TemperatureUnit unit, Size sz) { return null; }
        }

        class Scale : PaletteScaleCtrl
        {
            public void Drag(int fromY, int toY)
            {
                OnMouseDown(new MouseEventArgs(MouseButtons.Left, 1, 2, fromY, 0));
                OnMouseMove(new MouseEventArgs(MouseButtons.Left, 0, 2, toY, 0));
                OnMouseUp(new MouseEventArgs(MouseButtons.Left, 1, 2, toY, 0));
            }
        }

        [Fact]
        public void PaletteScaleMapsDragsOnTheBarToTheRange()
        {
            PaletteImage image = new PaletteImage();
            image.Palette.Range.SetMinMaxValues(TemperatureUnit.Celsius, 20, 40);
            using (Scale scale = new Scale { Size = new Size(60, 200), PaletteInterface = image })
            {
                // The bar runs between the end labels: maximum at its top row, minimum at its bottom row.
                int text = (int)Math.Ceiling(SystemFonts.DefaultFont.GetHeight());
                int top = text / 2, bottom = top + (200 - text) - 1;
                double perPixel = 20.0 / (bottom - top);

                scale.Drag(top, top + 10);
                Assert.Equal(40 - 10 * perPixel, image.Palette.Range.Max.Celsius, 6);
                Assert.Equal(20, image.Palette.Range.Min.Celsius, 6);

                // Dragging inside the bar moves the level; the span stays.
                double span = image.Palette.Range.Max.Celsius - image.Palette.Range.Min.Celsius;
                scale.Drag(100, 80);
                Assert.Equal(20 + 20 * (span / (bottom - top)), image.Palette.Range.Min.Celsius, 6);
                Assert.Equal(span, image.Palette.Range.Max.Celsius - image.Palette.Range.Min.Celsius, 6);

                // An end dragged past the other stops short of it.
                scale.Drag(bottom, top - 5);
                Assert.True(image.Palette.Range.Min.Celsius < image.Palette.Range.Max.Celsius);

                // Ultra contrast shows no temperatures, so the range cannot be dragged.
                double max = image.Palette.Range.Max.Celsius;
                scale.TemperatureUnit = TemperatureUnit.UltraContrast;
                scale.Drag(top, top + 30);
                Assert.Equal(max, image.Palette.Range.Max.Celsius);
            }
        }

        /// <summary>A radiometric image of 8x6 pixels whose temperature is its column number.</summary>
        class RampImage : IsiImage, IRadiometric
        {
            public RampImage() { MainImage = new Bitmap(8, 6); }
            public override IsiImage NewTypeOfThis() { return new RampImage(); }
            public Rectangle RadiometricArea { get { return new Rectangle(0, 0, 8, 6); } }
            public Point ColdPoint { get { return Point.Empty; } }
            public Point HotPoint { get { return Point.Empty; } }
            public TemperatureRange AccurateRange { get; } = new TemperatureRange(TemperatureUnit.Celsius, -20, 120);
            public TemperatureRange ApproximateRange { get { return AccurateRange; } }
            public TemperatureRange CalculationsRange { get { return AccurateRange; } }
            public Temperature GetSensorTemperature(int f, int x, int y) { return new Temperature(TemperatureUnit.Celsius, x); }
            public Temperature GetTemperature(int f, int x, int y) { return GetSensorTemperature(f, x, y); }
            public Color GetColor(int f, int x, int y) { return Color.Gray; }
            public IEnumerable<SensorTemperaturePoint> GetAllSensorTemperatures(int f, out Size size)
            {
                size = new Size(8, 6);
                return Enumerable.Range(0, 48).Select(i => new SensorTemperaturePoint(i % 8, i / 8, GetTemperature(f, i % 8, 0), Color.Gray)).ToList();
            }
            public IEnumerable<SensorTemperaturePoint> GetAllSensorTemperatures(int f, MarkerRadiometric marker, out Size size)
            {
                return GetAllSensorTemperatures(f, out size);
            }
        }

        [Fact]
        public void ReportGraphsCountTheProfilesOfTheChosenChart()
        {
            RampImage image = new RampImage();
            // Without a chart type the graph shows the line markers' profiles: none yet, so no graph.
            Assert.Equal(0, ProfileCtrl.GetNumberOfProfiles(image, false, ProfileCtrl.ChartTypes.XProfile));
            // A row profile runs through the centre when no point marker names a row.
            Assert.Equal(1, ProfileCtrl.GetNumberOfProfiles(image, true, ProfileCtrl.ChartTypes.XProfile));

            TemperatureRange r = image.AccurateRange;
            image.ChildImages.Add(new MarkerLine(r, r, r, TemperatureUnit.Celsius, new RectangleF(0, 0, 8, 0), new RectangleF(0, 0.5f, 1, 0)) { ParentImage = image });
            image.ChildImages.Add(new MarkerPoint(r, r, r, TemperatureUnit.Celsius, new PointF(1, 1), new PointF(0.1f, 0.1f)) { ParentImage = image });
            image.ChildImages.Add(new MarkerPoint(r, r, r, TemperatureUnit.Celsius, new PointF(5, 5), new PointF(0.7f, 0.9f)) { ParentImage = image });
            Assert.Equal(1, ProfileCtrl.GetNumberOfProfiles(image, false, ProfileCtrl.ChartTypes.XProfile));
            Assert.Equal(2, ProfileCtrl.GetNumberOfProfiles(image, true, ProfileCtrl.ChartTypes.YProfile));
            Assert.Equal(1, ProfileCtrl.GetNumberOfProfiles(image, true, ProfileCtrl.ChartTypes.Histogram));
            using (Image graph = ProfileCtrl.GetImage(image, 0, TemperatureUnit.Celsius, new Size(120, 80), false, ProfileCtrl.ChartTypes.XProfile))
                Assert.Equal(new Size(120, 80), graph.Size);

            // Pictures without temperatures have no graph.
            Assert.Equal(0, ProfileCtrl.GetNumberOfProfiles(new ReferenceImageFromImage(new Bitmap(4, 4), 0, false).IsiImage, true, ProfileCtrl.ChartTypes.Histogram));
        }

        // 010's settings keep their user values through SettingsProviderLocalFile in DefaultUserSettings.xml in the user's
        // application-data folder: a value saved there comes back in a fresh settings object, as at the next start. Once the
        // user chooses a settings file of their own, the values go there and the default file records which file it is.
        [Fact]
        public void SettingsSavedThroughTheProviderComeBackAtTheNextStart()
        {
            WithOwnSettingsFolder(folder =>
            {
                // the user's own settings file stays untouched
                Assert.StartsWith(folder, SettingsProviderLocalFile.DefaultFilePath);
                Settings settings = new Settings();
                settings.ImageSortMode = ImageSortMode.FileName;
                settings.Save();
                Assert.True(File.Exists(SettingsProviderLocalFile.DefaultFilePath));
                Assert.Equal(ImageSortMode.FileName, new Settings().ImageSortMode);

                // the program names its files with Windows separators (MONO_IOMAP maps them)
                string chosen = Path.Combine(folder, "chosen.xml").Replace('/', '\\');
                settings.userSelectedConfigFilePath = chosen;
                settings.ImageSortMode = ImageSortMode.ImageTime;
                settings.Save();
                Settings next = new Settings();
                Assert.Equal(ImageSortMode.FileName, next.ImageSortMode);
                Assert.Equal(chosen, next.userSelectedConfigFilePath);
                // MainForm.Main loads the chosen file at the start
                next.ReloadFromFile(next.userSelectedConfigFilePath);
                Assert.Equal(ImageSortMode.ImageTime, next.ImageSortMode);
            });
        }

        // A setting no run has read is not written: at the next start (MainForm.Main reloads the file) it keeps its
        // default, and Preferences > OK saves again (ReportOutputFormat's default -1 names no format; a file an earlier
        // save left holds it as an empty element).
        [Fact]
        public void SettingsNeverReadKeepTheirDefaultsAndSaveAgainAtTheNextStart()
        {
            WithOwnSettingsFolder(folder =>
            {
                string file = SettingsProviderLocalFile.DefaultFilePath;
                Directory.CreateDirectory(Path.GetDirectoryName(file));
                File.WriteAllText(file, "<settings><setting name=\"ReportOutputFormat\"></setting></settings>");
                Settings settings = new Settings();
                settings.ImageSortMode = ImageSortMode.FileName;
                settings.Save();

                Settings next = new Settings();
                next.ReloadFromFile(file.Replace('/', '\\'));
                Assert.Equal("SmartViewSequence", next.SequenceFilePrefix);
                next.Save();
                Assert.Equal(ImageSortMode.FileName, new Settings().ImageSortMode);
            });
        }

        // Runs the body with the user's application-data folder (XDG_CONFIG_HOME, where SettingsProviderLocalFile keeps
        // DefaultUserSettings.xml) pointed at a folder of the test's own, so the user's settings file stays untouched.
        private static void WithOwnSettingsFolder(Action<string> body)
        {
            string folder = Path.Combine(Path.GetTempPath(), "settings-" + Guid.NewGuid().ToString("N"));
            string config = Environment.GetEnvironmentVariable("XDG_CONFIG_HOME");
            Directory.CreateDirectory(folder);
            Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", folder);
            try
            {
                body(folder);
            }
            finally
            {
                Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", config);
                Directory.Delete(folder, true);
            }
        }

        // The program (010's exe) started from bin/ as the README says shows its file and no critical-error form.
        // SingleInstanceApplication: a second launch hands its command line to the running one
        // and ends; the running one opens the file in an image window titled with the file's name.
        [Fact]
        public void SecondLaunchHandsItsFileToTheRunningProgram()
        {
            MethodInfo write = typeof(FilePlugInTests).GetMethod("WriteIS2", BindingFlags.NonPublic | BindingFlags.Static);
            string[] images = new[] { 0, 1 }.Select(i => (string)write.Invoke(null, new object[] { (Func<int, int, double>)((x, y) => 30) })).ToArray();
            string home = Path.Combine(Path.GetTempPath(), "single-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(home);
            Process first = null, second = null;
            try
            {
                // the first instance shows its own file: then it is running and listens
                first = Launch(home, images[0]);
                Assert.True(WaitForWindow(Path.GetFileNameWithoutExtension(images[0]), 40), "the first launch did not show its file");
                second = Launch(home, images[1]);
                Assert.True(second.WaitForExit(30000), "the second launch did not end");
                Assert.Equal(0, second.ExitCode);
                Assert.True(WaitForWindow(Path.GetFileNameWithoutExtension(images[1]), 20), "the running program did not open the second launch's file");
                Assert.False(WaitForWindow("Critical Error", 1), "the program showed its critical-error form");
                Assert.False(first.HasExited);
            }
            finally
            {
                foreach (Process process in new[] { second, first })
                    if (process != null)
                    {
                        if (!process.HasExited)
                            process.Kill();
                        process.Dispose();
                    }
                foreach (string image in images)
                    File.Delete(image);
                Directory.Delete(home, true);
            }
        }

        static Process Launch(string home, string image)
        {
            ProcessStartInfo start = new ProcessStartInfo(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Selmetra.Thermography.SmartView.exe"), "\"" + image + "\"")
                { UseShellExecute = false, WorkingDirectory = AppDomain.CurrentDomain.BaseDirectory };
            start.EnvironmentVariables["LANG"] = "en_US.UTF-8";
            // the program's settings and last workspace in a folder of the test's own
            start.EnvironmentVariables["HOME"] = home;
            start.EnvironmentVariables["XDG_CONFIG_HOME"] = Path.Combine(home, ".config");
            return Process.Start(start);
        }

        // an image window is titled with the image's file name
        static bool WaitForWindow(string title, int seconds)
        {
            string name = "^" + title + "$";
            for (DateTime end = DateTime.Now.AddSeconds(seconds); DateTime.Now < end; Thread.Sleep(250))
                using (Process search = Process.Start(new ProcessStartInfo("xdotool", "search --name \"" + name + "\"") { UseShellExecute = false, RedirectStandardOutput = true }))
                {
                    string found = search.StandardOutput.ReadToEnd();
                    search.WaitForExit();
                    if (found.Trim().Length > 0)
                        return true;
                }
            return false;
        }
    }
}
