using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using System.Xml;
using Selmetra.Thermography.IRAccess;
using Selmetra.Thermography.IRAccess.Language;
using Selmetra.Thermography.SmartView;
using Xunit;
using Settings = Selmetra.Thermography.SmartView.Properties.Settings;

namespace Selmetra.Tests
{
    /// <summary>
    /// The main application (010): its workspace files and its settings files.
    /// Runs under Xvfb; files go to a folder of the test's own.
    /// </summary>
    public class MainAppTests : IDisposable
    {
        private readonly string folder = Path.Combine(Path.GetTempPath(), "mainapp-" + Guid.NewGuid().ToString("N"));

        public MainAppTests()
        {
            Directory.CreateDirectory(folder);
            // the user's application data folder (settings) of the test's own
            Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", folder);
        }

        public void Dispose()
        {
            Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", null);
            Directory.Delete(folder, true);
        }

        [Fact]
        public void J14_WorkspaceSavedWithItsImagesReopensThemInOrderAndTiles()
        {
            WorkspaceManager workspace = WorkspaceManager.Workspace;
            string file = Path.Combine(folder, "two.isw");
            string[] images = { Path.Combine(folder, "a.is2"), Path.Combine(folder, "b.is2") };
            WorkspaceManager.WorkspaceSavingHandler saving = (s, e) =>
            {
                foreach (string image in images)
                {
                    XmlNode node = e.ConfigXml.CreateElement("Image");
                    node.AppendChild(e.ConfigXml.CreateElement("FileName")).InnerText = image;
                    e.ConfigXml.DocumentElement.AppendChild(node);
                }
            };
            List<string> opened = new List<string>();
            WorkspaceManager.ImageOpenRequestedHandler open = (s, e) => opened.Add(e.ImageConfig["FileName"].InnerText);
            WindowArrangement? arranged = null;
            WorkspaceManager.WindowArrangementRequestedHandler arrange = (s, a) => arranged = a;
            workspace.WorkspaceSaving += saving;
            workspace.ImageOpenRequested += open;
            workspace.WindowArrangementRequested += arrange;
            try
            {
                workspace.Dirty = true;
                workspace.SaveAs(file);
                Assert.False(workspace.Dirty);
                Assert.Equal(file, Settings.Default.WorkspaceFile);

                workspace.Open(file, true);
                Assert.Equal(images, opened);
                Assert.Equal(WindowArrangement.Tiled, arranged);
            }
            finally
            {
                workspace.WorkspaceSaving -= saving;
                workspace.ImageOpenRequested -= open;
                workspace.WindowArrangementRequested -= arrange;
            }
        }

        [Fact]
        public void J18_SettingsFileSavedAndLoadedBringsBackUnitsAndSortOrder()
        {
            // the program names its files with Windows separators (MONO_IOMAP maps them)
            string file = Path.Combine(folder, "settings.xml").Replace('/', '\\');
            Settings settings = Settings.Default;
            settings.userSelectedConfigFilePath = file;
            settings.TemperatureUnit = TemperatureUnit.Kelvin;
            settings.ImageSortMode = ImageSortMode.FileName;
            settings.Save();
            Assert.True(File.Exists(file));

            settings.TemperatureUnit = TemperatureUnit.Fahrenheit;
            settings.ImageSortMode = ImageSortMode.ImageTime;
            settings.ReloadFromFile(file);
            Assert.Equal(TemperatureUnit.Kelvin, settings.TemperatureUnit);
            Assert.Equal(ImageSortMode.FileName, settings.ImageSortMode);
        }
    }
}
