using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using System.Xml;
using Ionic.Zip;
using Selmetra.Thermography.IRAccess;
using Selmetra.Thermography.IRAccess.Language;
using Selmetra.Thermography.SmartView.PTIToolPlugin;
using Xunit;

namespace Selmetra.Tests
{
    // The PTI tool plug-in (002) against the MTP stand-in: the folder named by MTP_DEVICE_FOLDER is the camera,
    // its sub-folder "Internal storage" the camera's storage. Each test makes its own camera folder.
    public class PTIToolTests : IDisposable
    {
        readonly string root = Path.Combine(Path.GetTempPath(), "PTIToolTests-" + Guid.NewGuid().ToString("N"));
        readonly string storage, images, update;
        readonly List<EngineManager> managers = new List<EngineManager>();

        public PTIToolTests()
        {
            storage = Path.Combine(root, "camera", "Internal storage");
            images = Path.Combine(storage, "DCIM", "GCamera", "SourceImage");
            update = Path.Combine(storage, "GCameraExt", "Update");
            Directory.CreateDirectory(images);
            Directory.CreateDirectory(update);
            File.WriteAllText(Path.Combine(update, "version.conf"), "Model=PTi120\r\nCamera Serial=PTi120-12345\r\nApp=V3.2\r\n");
            Environment.SetEnvironmentVariable("MTP_DEVICE_FOLDER", Path.Combine(root, "camera"));
            // The program runs in its install folder (PTIToolFW.net, SDDownloadLogTemplate.xslt).
            Directory.SetCurrentDirectory(AppDomain.CurrentDomain.BaseDirectory);
            LanguageLookup.CurrentUICulture = LanguageLookup.EN;
        }

        public void Dispose()
        {
            foreach (EngineManager manager in managers)
                manager.StopThreads();
            Environment.SetEnvironmentVariable("MTP_DEVICE_FOLDER", null);
            Directory.Delete(root, true);
            // The plug-in's next poll: the camera is gone.
            PluginManager.RefreshAvailableCamerasTimerEventProcessor(null, EventArgs.Empty);
        }

        static EngineManager PluginManager
        {
            get { return (EngineManager)typeof(PTIToolPlugin).GetField("Manager", BindingFlags.NonPublic | BindingFlags.Static).GetValue(null); }
        }

        EngineManager Connect()
        {
            EngineManager manager = new EngineManager();
            managers.Add(manager);
            manager.RefreshAvailableCamerasTimerEventProcessor(null, EventArgs.Empty);
            return manager;
        }

        // A plug-in whose (static) engine manager has found this test's camera.
        static PTIToolPlugin ConnectedPlugin()
        {
            PTIToolPlugin plugin = new PTIToolPlugin();
            plugin.StartFirmwareManager();
            Assert.True(plugin.IsCameraConnected());
            return plugin;
        }

        // The worker that the Download all / Download all and delete / Delete all menu items start.
        static void RunCameraJob(string action, string hostFolder)
        {
            MethodInfo worker = typeof(PTIToolPlugin).GetMethod("SDCardWorker", BindingFlags.NonPublic | BindingFlags.Static);
            EngineManager manager = PluginManager;
            object action_ = Enum.Parse(typeof(PTIToolPlugin).GetNestedType("RecursiveAction", BindingFlags.NonPublic), action);
            object progress = Activator.CreateInstance(worker.GetParameters()[3].ParameterType);
            worker.Invoke(null, new[] { manager.Engine.MediaDeviceID, action_, hostFolder, progress, new System.Timers.Timer(), false });
        }

        // An IS2 of the Gemini family, written with the IR library's own writer (IRAccessTests), with an asset tag
        // in its asset information when one is given.
        internal static string WriteIS2(string assetID)
        {
            string path = (string)typeof(IRAccessTests).GetMethod("WriteGeminiIS2", BindingFlags.NonPublic | BindingFlags.Instance)
                .Invoke(new IRAccessTests(), new object[] { (Func<int, int, double>)((x, y) => 25) });
            if (assetID == null)
                return path;
            string tagged = Path.ChangeExtension(path, ".tagged.is2");
            using (IRFileExObject file = new IRFileExObject())
            {
                ((IRImg)file.Load(path, null, false)).ImageInfo.AssetInformation = "{\"assetInfo\":{\"assetID\":\"" + assetID + "\"}}";
                file.SaveAs(tagged, null, false);
            }
            File.Delete(path);
            return tagged;
        }

        static void AssertOpensAsIRImage(string path)
        {
            using (IRFileExObject file = new IRFileExObject())
                Assert.IsAssignableFrom<IRImg>(file.Load(path, null, false));
        }

        // The camera's images: one with the asset tag "Pump 7/B", one without, and a file that is no IR image.
        string PutImages()
        {
            File.Move(WriteIS2("Pump 7/B"), Path.Combine(images, "IR_0001.IS2"));
            Directory.CreateDirectory(Path.Combine(images, "0002"));
            File.Move(WriteIS2(null), Path.Combine(images, "0002", "IR_0002.IS2"));
            File.WriteAllBytes(Path.Combine(images, "0002", "NOTE.TXT"), new byte[] { 4, 5 });
            string host = Path.Combine(root, "host");
            Directory.CreateDirectory(host);
            return host + Path.DirectorySeparatorChar;
        }

        [Fact]
        public void ConnectedCameraShowsItsSerialInTheToolbarMenu()
        {
            PTIToolPlugin plugin = new PTIToolPlugin();
            ToolBarButton button = new ToolBarButton();
            new ToolBar().Buttons.Add(button);
            plugin.SetToolBarButton = button;
            bool connected = false;
            plugin.CameraConnected += (s, e) => connected = true;

            plugin.StartFirmwareManager();

            Assert.True(connected);
            Assert.Equal("PTi120-12345", button.DropDownMenu.MenuItems[0].Text);
            // The next poll finds the same camera: it is not announced again (each announcement made the host
            // fetch the firmware anew and took an offered update off the toolbar menu).
            connected = false;
            PluginManager.RefreshAvailableCamerasTimerEventProcessor(null, EventArgs.Empty);
            Assert.False(connected);
        }

        [Fact]
        public void CameraWithoutSerialIsNotTaken()
        {
            File.WriteAllText(Path.Combine(update, "version.conf"), "Model=PTi120\r\nApp=V3.2\r\n");
            EngineManager manager = Connect();
            Assert.Empty(manager.AvailableSerialDevices);
            Assert.Null(manager.Engine);
            Assert.Equal(EngineState.NOT_CONNECTED, manager.State);
        }

        // A version file that is busy at one poll is read again at the next, without unplugging the camera.
        [Fact]
        public void CameraWhoseVersionFileWasBusyIsTakenAtTheNextPoll()
        {
            EngineManager manager;
            using (File.Open(Path.Combine(update, "version.conf"), FileMode.Open, FileAccess.Read, FileShare.None))
                manager = Connect();
            Assert.Empty(manager.AvailableSerialDevices);

            manager.RefreshAvailableCamerasTimerEventProcessor(null, EventArgs.Empty);

            Assert.Contains("Camera Serial=PTi120-12345", Assert.Single(manager.AvailableSerialDevices).Value);
        }

        [Fact]
        public void DownloadAllSortsImagesByAssetTagAndWritesTheLog()
        {
            string host = PutImages();
            ConnectedPlugin();

            RunCameraJob("Download", host);

            AssertOpensAsIRImage(Path.Combine(host + "Pump 7_B", "IR_0001.IS2"));
            AssertOpensAsIRImage(host + "IR_0002.IS2");
            Assert.Equal(new byte[] { 4, 5 }, File.ReadAllBytes(host + "NOTE.TXT"));
            Assert.True(File.Exists(Path.Combine(images, "IR_0001.IS2")));
            XmlDocument log = new XmlDocument();
            log.Load(host + "SDCardDownloadLog.xml");
            Assert.Equal("PTi120-12345", log.SelectSingleNode("/Downloads/Download/SerialNumber").InnerText);
            Assert.Equal(3, log.SelectNodes("/Downloads/Download/Files/File").Count);
            foreach (XmlNode fileDate in log.SelectNodes("//File/FileDate"))
                Assert.True(DateTime.Parse(fileDate.InnerText) > DateTime.Now.AddDays(-1), fileDate.InnerText);
            string html = File.ReadAllText(host + "SDDowloadLogReport.html");
            Assert.Contains(LanguageLookup.GetString("DOWNLOAD_LOG_TITLE"), html);
            Assert.Contains("IR_0002.IS2", html);
            Assert.False(File.Exists(host + "SDDownloadLogTranslated.xslt"));
        }

        [Fact]
        public void DownloadAllAgainIntoTheSameFolderKeepsTheFilesThere()
        {
            string host = PutImages();
            ConnectedPlugin();

            for (int i = 0; i < 3; i++)
                RunCameraJob("Download", host);

            Assert.Equal(3, Directory.GetFiles(host + "Pump 7_B").Length);
            XmlDocument log = new XmlDocument();
            log.Load(host + "SDCardDownloadLog.xml");
            Assert.Equal(new[] { "IR_0002.IS2", "IR_0002(2).IS2", "IR_0002(3).IS2" },
                log.SelectNodes("//File[Source='IR_0002.IS2']/Target").Cast<XmlNode>().Select(t => Path.GetFileName(t.InnerText)));
            AssertOpensAsIRImage(host + "IR_0002(3).IS2");
        }

        [Fact]
        public void DownloadAndDeleteEmptiesTheCamera()
        {
            string host = PutImages();
            ConnectedPlugin();

            RunCameraJob("DownloadThenDelete", host);

            Assert.True(File.Exists(Path.Combine(host + "Pump 7_B", "IR_0001.IS2")) && File.Exists(host + "IR_0002.IS2"));
            Assert.Empty(Directory.GetFiles(images, "*", SearchOption.AllDirectories));
        }

        [Fact]
        public void DeleteAllDownloadsNothing()
        {
            string host = PutImages();
            ConnectedPlugin();

            RunCameraJob("Delete", string.Empty);

            Assert.Empty(Directory.GetFiles(images, "*", SearchOption.AllDirectories));
            Assert.Empty(Directory.GetFileSystemEntries(host));
        }

        // The firmware server stand-in on the address of PTIToolFW.net, serving a folder.
        static Process StartFirmwareServer(string folder)
        {
            Uri url = new Uri(File.ReadAllLines("PTIToolFW.net")[0]);
            Process server = Process.Start(new ProcessStartInfo(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "UpdateServer.exe"), url.Port + " \"" + folder + "\"") { UseShellExecute = false, RedirectStandardOutput = true });
            Assert.NotNull(server.StandardOutput.ReadLine());
            return server;
        }

        // An update is offered for a newer version only, and only when the server has its firmware zip.
        [Theory]
        [InlineData("3.10", true, true)]
        [InlineData("3.2", true, false)]
        [InlineData("3.10", false, false)]
        public void FirmwareCheckFetchesANewerVersion(string serverVersion, bool zipOnServer, bool found)
        {
            string firmware = Path.Combine(root, "firmware");
            Directory.CreateDirectory(firmware);
            File.WriteAllText(Path.Combine(firmware, "PTi120FW.xml"), serverVersion);
            if (zipOnServer)
                using (ZipFile zip = new ZipFile())
                {
                    zip.AddEntry("app.bin", new byte[] { 7, 7, 7 });
                    zip.Save(Path.Combine(firmware, "PTi120Firmware.zip"));
                }
            Process server = StartFirmwareServer(firmware);
            try
            {
                PTIToolPlugin plugin = ConnectedPlugin();
                bool updateFound = false;
                plugin.FirmwareUpdateFound += (s, e) => updateFound = true;

                plugin.CheckForFirmwareUpdates();

                Assert.Equal(found, updateFound);
                if (found)
                {
                    string zipFile = (string)typeof(PTIToolPlugin).GetField("_firmwareZipFile", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(plugin);
                    Assert.Equal(File.ReadAllBytes(Path.Combine(firmware, "PTi120Firmware.zip")), File.ReadAllBytes(zipFile));
                    File.Delete(zipFile);
                }
            }
            finally
            {
                server.Kill();
                server.WaitForExit();
            }
        }

        // Update Firmware opens its dialog on a thread of its own: the camera stays busy and polling paused until it closes.
        [Fact]
        public void UpdateFirmwareKeepsTheCameraBusyUntilTheDialogCloses()
        {
            PTIToolPlugin plugin = ConnectedPlugin();
            FieldInfo form = typeof(PTIToolPlugin).GetField("updateForm", BindingFlags.NonPublic | BindingFlags.Instance);
            FieldInfo paused = typeof(EngineManager).GetField("_pauseRequested", BindingFlags.NonPublic | BindingFlags.Instance);

            typeof(PTIToolPlugin).GetMethod("UpdateFirmwareClick", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(plugin, new object[] { null, EventArgs.Empty });

            Assert.True(SpinWait.SpinUntil(() => ((Form)form.GetValue(plugin)).IsHandleCreated, 10000));
            Assert.True(plugin.CameraCommunicationInProgress);
            Assert.True((bool)paused.GetValue(PluginManager));
            ((FirmwareUpdateForm)form.GetValue(plugin)).Close();
            Assert.True(((Thread)typeof(PTIToolPlugin).GetField("firmwareUpdateThread", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(plugin)).Join(10000));
            Assert.False(plugin.CameraCommunicationInProgress);
            Assert.False((bool)paused.GetValue(PluginManager));
        }

        // The camera's going, after its firmware dialog was shown and closed, is still announced.
        [Fact]
        public void CameraGoneAfterTheFirmwareDialogClosedIsAnnounced()
        {
            PTIToolPlugin plugin = ConnectedPlugin();
            FieldInfo form = typeof(PTIToolPlugin).GetField("updateForm", BindingFlags.NonPublic | BindingFlags.Instance);
            bool disconnected = false;
            plugin.CameraDisconnected += (s, e) => disconnected = true;
            plugin.ShowFirmwareUpdateDialog();
            Assert.True(SpinWait.SpinUntil(() => ((Form)form.GetValue(plugin)).IsHandleCreated, 10000));
            ((FirmwareUpdateForm)form.GetValue(plugin)).Close();
            Assert.True(((Thread)typeof(PTIToolPlugin).GetField("firmwareUpdateThread", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(plugin)).Join(10000));

            Directory.Delete(Path.Combine(root, "camera"), true);
            PluginManager.RefreshAvailableCamerasTimerEventProcessor(null, EventArgs.Empty);

            Assert.True(disconnected);
        }

        // Polling goes on after the update: a camera taken away then is noticed.
        [Fact]
        public void FirmwareInstallPutsTheZipFilesIntoTheUpdateFolderAndPollingGoesOn()
        {
            string zipFile = Path.Combine(root, "fw.zip");
            using (ZipFile zip = new ZipFile())
            {
                zip.AddEntry("version.conf", "Model=PTi120\r\nCamera Serial=PTi120-12345\r\nApp=V3.10\r\n");
                zip.Save(zipFile);
            }
            EngineManager manager = Connect();
            bool? succeeded = null;

            manager.UpdateFirmware(zipFile, null, (s, e) => succeeded = e.updateSuccessful);

            Assert.True(succeeded);
            Assert.Contains("App=V3.10", File.ReadAllText(Path.Combine(update, "version.conf")));
            Directory.Delete(Path.Combine(root, "camera"), true);
            Assert.True(SpinWait.SpinUntil(() => manager.State == EngineState.NOT_CONNECTED, 10000));
        }
    }
}
