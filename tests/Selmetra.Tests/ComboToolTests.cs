using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Windows.Forms;
using System.Xml;
using Ionic.Zip;
using Selmetra.Thermography.IRAccess;
using Selmetra.Thermography.IRAccess.Language;
using Selmetra.Thermography.SmartView.ComboToolPlugIn;
using Xunit;

namespace Selmetra.Tests
{
    // The combo tool: the responder stand-in (stubs/ComboToolResponder) on one end of a socat pseudo-terminal
    // pair, the plug-in on the other end, named by COMBOTOOL_SERIAL_PORT (WMI finds no port under Mono).
    public sealed class ComboToolFixture : IDisposable
    {
        public readonly string Folder = Path.Combine(Path.GetTempPath(), "ComboToolTests-" + Guid.NewGuid().ToString("N"));
        public readonly string Tool;
        private readonly Process socat, responder;

        public ComboToolFixture()
        {
            Assert.True((Environment.GetEnvironmentVariable("LD_PRELOAD") ?? "").Contains("libptymodem.so"),
                "Mono opens a pseudo-terminal as a serial port only with LD_PRELOAD=<bin>/libptymodem.so (stubs/ComboToolResponder/ptymodem.c)");
            Tool = Path.Combine(Folder, "tool");
            Directory.CreateDirectory(Tool);
            File.WriteAllText(Path.Combine(Tool, "id.txt"), "Selmetra 279FC,1.02,98765432\r\n");
            string toolPort = Path.Combine(Folder, "ttyTool"), responderPort = Path.Combine(Folder, "ttyResponder");
            socat = Process.Start(new ProcessStartInfo("socat", "pty,raw,echo=0,link=" + toolPort + " pty,raw,echo=0,link=" + responderPort) { UseShellExecute = false });
            for (int i = 0; i < 100 && !(File.Exists(toolPort) && File.Exists(responderPort)); i++)
                System.Threading.Thread.Sleep(50);
            string exe = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "ComboToolResponder.exe");
            responder = Process.Start(new ProcessStartInfo(exe, "\"" + responderPort + "\" \"" + Tool + "\"") { UseShellExecute = false });
            for (int i = 0; i < 200 && !Directory.Exists(Path.Combine(Tool, "files")); i++)
                System.Threading.Thread.Sleep(50);
            Environment.SetEnvironmentVariable("COMBOTOOL_SERIAL_PORT", toolPort);
            Directory.SetCurrentDirectory(AppDomain.CurrentDomain.BaseDirectory);
            LanguageLookup.CurrentUICulture = LanguageLookup.EN;
        }

        public void Dispose()
        {
            Environment.SetEnvironmentVariable("COMBOTOOL_SERIAL_PORT", null);
            responder.Kill();
            responder.WaitForExit();
            socat.Kill();
            socat.WaitForExit();
            Directory.Delete(Folder, true);
        }
    }

    public class ComboToolTests : IClassFixture<ComboToolFixture>
    {
        private readonly ComboToolFixture tool;
        private readonly string images;

        public ComboToolTests(ComboToolFixture tool)
        {
            this.tool = tool;
            images = Path.Combine(tool.Tool, "images");
            foreach (string file in Directory.GetFiles(images))
                File.Delete(file);
        }

        static EngineManager Manager
        {
            get { return (EngineManager)typeof(ComboToolPlugIn).GetField("Manager", BindingFlags.NonPublic | BindingFlags.Static).GetValue(null); }
        }

        // A plug-in with its toolbar button, as the host sets it up. Its (static) engine manager looks for the tool on
        // its own thread from the start; the test goes on once that has found it (the host starts the firmware
        // manager only after its window is shown).
        static ComboToolPlugIn NewPlugin(ToolBarButton button = null)
        {
            ComboToolPlugIn plugin = new ComboToolPlugIn();
            button = button ?? new ToolBarButton();
            new ToolBar().Buttons.Add(button);
            plugin.SetToolBarButton = button;
            for (int i = 0; i < 200 && Manager.State != EngineState.ENGINE_CONNECTED_WINUSB; i++)
                System.Threading.Thread.Sleep(50);
            return plugin;
        }

        // A plug-in whose engine manager has found the tool.
        static ComboToolPlugIn ConnectedPlugin()
        {
            ComboToolPlugIn plugin = NewPlugin();
            plugin.StartFirmwareManager();
            Assert.True(plugin.IsCameraConnected());
            return plugin;
        }

        // The worker that the Download all / Download all and delete / Delete all menu items start.
        static void RunToolJob(string action, string hostFolder)
        {
            MethodInfo worker = typeof(ComboToolPlugIn).GetMethod("SDCardWorker", BindingFlags.NonPublic | BindingFlags.Static);
            object action_ = Enum.Parse(typeof(ComboToolPlugIn).GetNestedType("RecursiveAction", BindingFlags.NonPublic), action);
            object progress = Activator.CreateInstance(worker.GetParameters()[2].ParameterType);
            worker.Invoke(null, new[] { action_, hostFolder, progress, new System.Timers.Timer(), false });
        }

        [Fact]
        public void ConnectedToolIsIdentified()
        {
            ToolBarButton button = new ToolBarButton();
            ComboToolPlugIn plugin = NewPlugin(button);
            bool connected = false;
            plugin.CameraConnected += (s, e) => connected = true;

            plugin.StartFirmwareManager();

            Assert.True(connected);
            Assert.Equal("279FC", button.DropDownMenu.MenuItems[0].Text);
            Assert.Equal("98765432", Manager.Engine.DeviceSerialNumber);
            Assert.Equal("1.02", Manager.Engine.DeviceFWVersion);
            // The next poll finds the same tool: it is not announced again (each announcement made the host fetch
            // the firmware anew and took an offered update off the toolbar menu).
            connected = false;
            Manager.RefreshAvailableCamerasTimerEventProcessor(null, EventArgs.Empty);
            Assert.False(connected);
        }

        string PutImages()
        {
            File.Move(PTIToolTests.WriteIS2(null), Path.Combine(images, "IR_0001.IS2"));
            File.Move(PTIToolTests.WriteIS2("Pump 7"), Path.Combine(images, "IR_0002.IS2"));
            string host = Path.Combine(tool.Folder, "host-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(host);
            return host + Path.DirectorySeparatorChar;
        }

        [Fact]
        public void DownloadAllResavesEachImageAsIS2AndWritesTheLog()
        {
            string host = PutImages();
            ConnectedPlugin();

            RunToolJob("Download", host);

            foreach (string name in new[] { "IR_0000.IS2", "IR_0001.IS2" })
                using (IRFileExObject file = new IRFileExObject())
                    Assert.IsAssignableFrom<IRImg>(file.Load(host + name, null, false));
            XmlDocument log = new XmlDocument();
            log.Load(host + "SDCardDownloadLog.xml");
            Assert.Equal("98765432", log.SelectSingleNode("/Downloads/Download/SerialNumber").InnerText);
            Assert.Equal(new[] { "IR_0001.IS2", "IR_0002.IS2" }, log.SelectNodes("//File/Source").Cast<XmlNode>().Select(n => n.InnerText));
            Assert.True(File.Exists(host + "SDDowloadLogReport.html"));
            Assert.Equal(2, Directory.GetFiles(images).Length);
        }

        [Fact]
        public void DownloadAndDeleteGetsEveryImageBeforeEmptyingTheTool()
        {
            string host = PutImages();
            ConnectedPlugin();

            RunToolJob("DownloadThenDelete", host);

            Assert.True(new FileInfo(host + "IR_0000.IS2").Length > 0 && new FileInfo(host + "IR_0001.IS2").Length > 0);
            Assert.Empty(Directory.GetFiles(images));
        }

        [Fact]
        public void DeleteAllEmptiesTheTool()
        {
            File.WriteAllBytes(Path.Combine(images, "IR_0001.IS2"), new byte[] { 1 });
            File.WriteAllBytes(Path.Combine(images, "IR_0002.IS2"), new byte[] { 2 });
            ConnectedPlugin();
            Assert.Equal(new[] { "IR_0001.IS2", "IR_0002.IS2" }, Manager.Engine.RemoteCommand_QIMAGELIST());

            RunToolJob("Delete", string.Empty);

            Assert.Empty(Directory.GetFiles(images));
        }

        [Fact]
        public void RefusedCommandsAreAnsweredWithoutData()
        {
            ConnectedPlugin();
            // No such image: ACK 7, no bytes follow.
            Assert.Empty(Manager.Engine.RemoteCommand_GETIMAGE("IR_9999.IS2"));
            // A manifest the tool cannot parse: ACK 1, so the firmware check finds no update.
            Manager.Engine.FirmwareManifestFile = "{\"swmodules\":";
            Assert.False(Manager.Engine.IsFirmwareUpdateNeeded());
            // The link stays in step.
            Assert.Equal("98765432", Manager.Engine.RemoteCommand_ID()["DeviceSerialNumber"]);
        }

        [Fact]
        public void AckCodesAreTranslated()
        {
            SerialPortHelper port = new SerialPortHelper();
            Assert.StartsWith("ERR_CODE_NONE = 0", port.TranslateErrorCode(0));
            Assert.StartsWith("ERR_CODE_ACK_NOT_OK = 31", port.TranslateErrorCode(31));
            Assert.Equal("NO RESPONSE", port.TranslateErrorCode(int.MaxValue));
            Assert.Equal("10", port.TranslateErrorCode(10));
        }

        [Fact]
        public void PutFileIsFramedWithItsByteCount()
        {
            byte[] data = new byte[100000];
            byte[] stream = PutFileCommand.BuildCommandStream("HELLO2", PutFileCommand.WriteMode.Truncate, data.Length, data).ToArray();

            string head = "\f6100028PUTFILE 'HELLO2',T,#6100000";
            Assert.Equal(head, Encoding.ASCII.GetString(stream, 0, head.Length));
            Assert.Equal(8 + 100028, stream.Length);
            Assert.Equal((byte)'\r', stream[stream.Length - 1]);
            Assert.Equal("PUTFILE 'a',A,#3999", Encoding.ASCII.GetString(PutFileCommand.BuildCommandHeader("a", 999, PutFileCommand.WriteMode.Append).ToArray()));
            Assert.Equal(new[] { 1, 1, 2, 3, 4 }, new[] { 0, 9, 10, 999, 1000 }.Select(PutFileCommand.NumberOfDigits));
        }

        const string Installed = "{\"swmodules\":[{\"id\":\"app\",\"version\":\"1.0\",\"installtime\":30,\"files\":[{\"name\":\"app.bin\",\"md5sum\":\"0\",\"targetfilename\":\"/opt/app.bin\"}]}]}";

        static string Offered(string version)
        {
            return Installed.Replace("\"1.0\"", "\"" + version + "\"");
        }

        // The firmware server stand-in on the address of ComboToolFW.net, serving a folder.
        static Process StartFirmwareServer(string folder)
        {
            Uri url = new Uri(File.ReadAllLines("ComboToolFW.net")[0]);
            Process server = Process.Start(new ProcessStartInfo(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "UpdateServer.exe"), url.Port + " \"" + folder + "\"") { UseShellExecute = false, RedirectStandardOutput = true });
            Assert.NotNull(server.StandardOutput.ReadLine());
            return server;
        }

        // An update is offered when the server has newer modules and their firmware archive.
        [Theory]
        [InlineData("1.1", true, true)]
        [InlineData("1.0", true, false)]
        [InlineData("1.1", false, false)]
        public void FirmwareCheckAsksTheToolForNewModules(string serverVersion, bool archiveOnServer, bool found)
        {
            File.WriteAllText(Path.Combine(tool.Tool, "manifest.json"), Installed);
            string firmware = Path.Combine(tool.Folder, "firmware-" + serverVersion + (archiveOnServer ? "" : "-no-archive"));
            Directory.CreateDirectory(firmware);
            File.WriteAllText(Path.Combine(firmware, "swupdate-manifest.json"), Offered(serverVersion));
            if (archiveOnServer)
                using (ZipFile zip = new ZipFile())
                {
                    zip.AddEntry("app.bin", new byte[] { 1, 2, 3 });
                    zip.Save(Path.Combine(firmware, "swupdate-279FC"));
                }
            Process server = StartFirmwareServer(firmware);
            try
            {
                ComboToolPlugIn plugin = ConnectedPlugin();
                bool updateFound = false;
                plugin.FirmwareUpdateFound += (s, e) => updateFound = true;

                plugin.CheckForFirmwareUpdates();

                Assert.Equal(found, updateFound);
            }
            finally
            {
                server.Kill();
                server.WaitForExit();
            }
        }

        [Fact]
        public void FirmwareInstallPutsEachFileAndStartsTheUpdate()
        {
            File.WriteAllText(Path.Combine(tool.Tool, "manifest.json"), Installed);
            byte[] app = Enumerable.Range(0, 12000).Select(i => (byte)i).ToArray();
            string zipFile = Path.Combine(tool.Folder, "swupdate-279FC");
            using (ZipFile zip = new ZipFile())
            {
                zip.AddEntry("app.bin", app);
                zip.Save(zipFile);
            }
            ConnectedPlugin();
            bool? succeeded = null;

            Manager.UpdateFirmware(zipFile, Offered("1.1"), null, (s, e) => succeeded = e.updateSuccessful);

            Assert.True(succeeded);
            Assert.Equal(app, File.ReadAllBytes(Path.Combine(tool.Tool, "files", "opt", "app.bin")));
            Assert.Equal(Offered("1.1"), File.ReadAllText(Path.Combine(tool.Tool, "manifest.json")));
            // STARTUPDATE closed the link; Download All reaches the tool again.
            string host = PutImages();
            RunToolJob("Download", host);
            Assert.True(File.Exists(host + "IR_0001.IS2"));
        }

        // A stamped firmware image given a new version after reading only its stamp keeps its image data.
        [Fact]
        public void FirmwareVersionSetWithoutReadingSectionsKeepsTheImage()
        {
            string path = Path.Combine(tool.Folder, "restamped.bin");
            byte[] image = Enumerable.Range(0, 3000).Select(i => (byte)(i * 7)).ToArray();
            File.WriteAllBytes(path, image);
            new FirmwareInformation(path, false).VersionOther = new Selmetra.Thermography.Utils.FirmwareRevUInt16(1, 0, 12);

            new FirmwareInformation(path, false).Version = new Selmetra.Thermography.Utils.FirmwareRevUInt16(1, 0, 13);

            FirmwareInformation restamped = new FirmwareInformation(path, false);
            Assert.True(restamped.CheckSumOk);
            Assert.Equal(13, restamped.Minor);
            Assert.Equal(image, File.ReadAllBytes(path).Take(image.Length).ToArray());
        }

        // An update started with no tool fails at its first command: it ends reported as failed, not with an exception.
        [Fact]
        public void FirmwareUpdateWithoutAToolIsReportedAsFailed()
        {
            ConnectedPlugin();
            string port = Environment.GetEnvironmentVariable("COMBOTOOL_SERIAL_PORT");
            Environment.SetEnvironmentVariable("COMBOTOOL_SERIAL_PORT", port + "-unplugged");
            try
            {
                for (int i = 0; i < 100 && Manager.Engine != null; i++)
                    System.Threading.Thread.Sleep(50);
                bool? succeeded = null;
                // The failure's message box is closed by a timer of its message loop.
                System.Windows.Forms.Timer closer = new System.Windows.Forms.Timer { Interval = 500 };
                closer.Tick += (s, e) => { foreach (Form form in Application.OpenForms.Cast<Form>().Where(f => !f.InvokeRequired && f.Modal).ToArray()) form.Close(); };
                closer.Start();

                Manager.UpdateFirmware(null, Offered("1.1"), null, (s, e) => succeeded = e.updateSuccessful);

                closer.Stop();
                Assert.False(succeeded);
            }
            finally
            {
                Environment.SetEnvironmentVariable("COMBOTOOL_SERIAL_PORT", port);
            }
        }

        // A file the tool refuses to store ends the update reported as failed, and the tool is not told to install.
        [Fact]
        public void FirmwareUpdateWithAFileTheToolRefusesIsReportedAsFailed()
        {
            File.WriteAllText(Path.Combine(tool.Tool, "manifest.json"), Installed);
            string offered = Offered("1.1").Replace("/opt/app.bin", "/opt/app's.bin");
            string zipFile = Path.Combine(tool.Folder, "swupdate-refused");
            using (ZipFile zip = new ZipFile())
            {
                zip.AddEntry("app.bin", new byte[] { 1, 2, 3 });
                zip.Save(zipFile);
            }
            ConnectedPlugin();
            bool? succeeded = null;
            System.Windows.Forms.Timer closer = new System.Windows.Forms.Timer { Interval = 500 };
            closer.Tick += (s, e) => { foreach (Form form in Application.OpenForms.Cast<Form>().Where(f => !f.InvokeRequired && f.Modal).ToArray()) form.Close(); };
            closer.Start();

            Manager.UpdateFirmware(zipFile, offered, null, (s, e) => succeeded = e.updateSuccessful);

            closer.Stop();
            Assert.False(succeeded);
            Assert.Equal(Installed, File.ReadAllText(Path.Combine(tool.Tool, "manifest.json")));
        }

        // Update Firmware opens its dialog on a thread of its own: the tool stays busy and polling paused until it
        // closes; the tool's going afterwards is still announced.
        [Fact]
        public void UpdateFirmwareKeepsTheToolBusyUntilTheDialogCloses()
        {
            ComboToolPlugIn plugin = ConnectedPlugin();
            FieldInfo form = typeof(ComboToolPlugIn).GetField("updateForm", BindingFlags.NonPublic | BindingFlags.Instance);
            FieldInfo paused = typeof(EngineManager).GetField("_pauseRequested", BindingFlags.NonPublic | BindingFlags.Instance);
            bool disconnected = false;
            plugin.CameraDisconnected += (s, e) => disconnected = true;

            typeof(ComboToolPlugIn).GetMethod("UpdateFirmwareClick", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(plugin, new object[] { null, EventArgs.Empty });

            Assert.True(System.Threading.SpinWait.SpinUntil(() => form.GetValue(plugin) != null && ((Form)form.GetValue(plugin)).IsHandleCreated, 10000));
            Assert.True(plugin.CameraCommunicationInProgress);
            Assert.True((bool)paused.GetValue(Manager));
            ((Form)form.GetValue(plugin)).Close();
            Assert.True(((System.Threading.Thread)typeof(ComboToolPlugIn).GetField("firmwareUpdateThread", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(plugin)).Join(10000));
            Assert.False(plugin.CameraCommunicationInProgress);
            Assert.False((bool)paused.GetValue(Manager));

            string port = Environment.GetEnvironmentVariable("COMBOTOOL_SERIAL_PORT");
            Environment.SetEnvironmentVariable("COMBOTOOL_SERIAL_PORT", port + "-unplugged");
            try
            {
                for (int i = 0; i < 100 && !disconnected; i++)
                    System.Threading.Thread.Sleep(50);
                Assert.True(disconnected);
            }
            finally
            {
                Environment.SetEnvironmentVariable("COMBOTOOL_SERIAL_PORT", port);
            }
        }

        [Fact]
        public void ToolRemovedAfterAFirmwareUpdateIsNoticed()
        {
            File.WriteAllText(Path.Combine(tool.Tool, "manifest.json"), Installed);
            ToolBarButton button = new ToolBarButton();
            NewPlugin(button).StartFirmwareManager();
            Manager.UpdateFirmware(null, Installed, null, null);
            string port = Environment.GetEnvironmentVariable("COMBOTOOL_SERIAL_PORT");
            Environment.SetEnvironmentVariable("COMBOTOOL_SERIAL_PORT", port + "-unplugged");
            try
            {
                for (int i = 0; i < 100 && button.Visible; i++)
                    System.Threading.Thread.Sleep(50);
                Assert.False(button.Visible);
                Assert.Equal(EngineState.NOT_CONNECTED, Manager.State);
            }
            finally
            {
                Environment.SetEnvironmentVariable("COMBOTOOL_SERIAL_PORT", port);
            }
        }
    }
}
