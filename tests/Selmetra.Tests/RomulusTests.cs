using System;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using System.Xml;
using Ionic.Zip;
using Raylib.IO.USB;
using Raylib.IO.USB.Romulus;
using RomulusFirmwareCompanion;
using Selmetra.Thermography.IRAccess.Language;
using Selmetra.Thermography.SmartView.RomulusPlugIn;
using Xunit;

namespace Selmetra.Tests
{
    // The USB camera: the Raylib stand-in's folder device, plugged in through its DeviceFolder setting.
    public sealed class RomulusFixture : IDisposable
    {
        public readonly string Folder = Path.Combine(Path.GetTempPath(), "RomulusTests-" + Guid.NewGuid().ToString("N"));
        public readonly string Device;

        public RomulusFixture()
        {
            Device = Path.Combine(Folder, "camera");
            Directory.CreateDirectory(Device);
            Directory.SetCurrentDirectory(AppDomain.CurrentDomain.BaseDirectory);
            LanguageLookup.CurrentUICulture = LanguageLookup.EN;
        }

        // The camera's information file: 9 Hz, visible light camera, radio (0x10), USB video.
        public void WriteDeviceInfo(string firmware)
        {
            File.WriteAllLines(Path.Combine(Device, "DeviceInfo.txt"), new[]
            {
                "EngineID=7", "SerialNo=12345678", "DeviceName=Ti125", "FirmwareRev=" + firmware, "FPGArevision=3",
                "Flags=0x2015", "BatteryStatus=0", "BatteryChargeLevel=80", "BatteryCurrent=0.2",
                "LanguageModel=16", "Languages=1,4", "FwcsVersion=2.1"
            });
        }

        public void Dispose()
        {
            ConnectionManagerBase.DeviceFolder = null;
            Directory.Delete(Folder, true);
        }
    }

    public class RomulusTests : IClassFixture<RomulusFixture>
    {
        private readonly RomulusFixture camera;
        private readonly string sd, host;

        public RomulusTests(RomulusFixture camera)
        {
            this.camera = camera;
            camera.WriteDeviceInfo("1.0.11");
            sd = Path.Combine(camera.Device, "SD");
            if (Directory.Exists(sd))
                Directory.Delete(sd, true);
            Directory.CreateDirectory(Path.Combine(sd, "DCIM", "100ROMUL"));
            File.WriteAllBytes(Path.Combine(sd, "DCIM", "100ROMUL", "IR_0001.IS2"), new byte[] { 1, 2, 3 });
            File.WriteAllBytes(Path.Combine(sd, "DCIM", "100ROMUL", "IR_0002.IS3"), new byte[] { 4, 5 });
            host = Path.Combine(camera.Folder, "host-" + Guid.NewGuid().ToString("N")) + Path.DirectorySeparatorChar;
            Directory.CreateDirectory(host);
            ConnectionManagerBase.DeviceFolder = camera.Device;
        }

        static EngineManager Manager
        {
            get { return (EngineManager)typeof(RomulusPlugIn).GetField("Manager", BindingFlags.NonPublic | BindingFlags.Static).GetValue(null); }
        }

        // The worker that the Download all / Download all and delete / Delete all menu items start.
        static void RunCardJob(string action, string hostFolder)
        {
            MethodInfo worker = typeof(RomulusPlugIn).GetMethod("SDCardWorker", BindingFlags.NonPublic | BindingFlags.Static);
            object action_ = Enum.Parse(typeof(RomulusPlugIn).GetNestedType("RecursiveAction", BindingFlags.NonPublic), action);
            // A failed job ends with a message box; a timer of its message loop closes it.
            System.Windows.Forms.Timer closer = new System.Windows.Forms.Timer { Interval = 500 };
            closer.Tick += (s, e) => { foreach (Form form in Application.OpenForms.Cast<Form>().Where(f => !f.InvokeRequired && f.Modal).ToArray()) form.Close(); };
            closer.Start();
            worker.Invoke(null, new object[] { Manager.GetDeviceInfo(), action_, hostFolder, new ProgressDialog(), new System.Timers.Timer(), false });
            closer.Stop();
        }

        [Fact]
        public void PluggedCameraIsDescribedAndUnpluggedCameraIsGone()
        {
            Assert.Equal(EngineState.ENGINE_CONNECTED_WINUSB, Manager.State);
            string text = Manager.GetDeviceInfo(true);
            Assert.Contains("SerialNo:       12345678", text);
            Assert.Contains("Firmware Rev:   1.0.11", text);
            foreach (string line in new[] { "9 Hz", "Manual Focus Lens", "Visible Light Image", "Radio", "No Compass", "USB Video Available" })
                Assert.Contains("\r\n" + line + "\r\n", text);

            RomulusPlugIn plugin = new RomulusPlugIn();
            plugin.StartFirmwareManager();
            bool disconnected = false;
            plugin.CameraDisconnected += (s, e) => disconnected = true;
            ConnectionManagerBase.DeviceFolder = null;

            Assert.Equal(EngineState.NOT_CONNECTED, Manager.State);
            Assert.True(disconnected);
            Assert.False(plugin.IsCameraConnected());
        }

        [Fact]
        public void DownloadAllCopiesTheImagesAndLogsThem()
        {
            File.WriteAllText(Path.Combine(sd, "DCIM", "100ROMUL", "notes.txt"), "not an image");

            RunCardJob("Download", host);

            // DCIM's folders are made on the host, DCIM itself is not.
            Assert.Equal(new byte[] { 1, 2, 3 }, File.ReadAllBytes(Path.Combine(host, "100ROMUL", "IR_0001.IS2")));
            Assert.Equal(new byte[] { 4, 5 }, File.ReadAllBytes(Path.Combine(host, "100ROMUL", "IR_0002.IS3")));
            Assert.False(File.Exists(Path.Combine(host, "100ROMUL", "notes.txt")));
            XmlDocument log = new XmlDocument();
            log.Load(host + "SDCardDownloadLog.xml");
            Assert.Equal(new[] { @"\DCIM\100ROMUL\IR_0001.IS2", @"\DCIM\100ROMUL\IR_0002.IS3" },
                         log.SelectNodes("/Downloads/Download/Files/File/Source").Cast<XmlNode>().Select(n => n.InnerText));
            Assert.Equal("12345678", log.SelectSingleNode("/Downloads/Download/SerialNumber").InnerText);
            // The card keeps its images; the card was unlocked again.
            Assert.True(File.Exists(Path.Combine(sd, "DCIM", "100ROMUL", "IR_0001.IS2")));
            Assert.EndsWith("GuiEventSDcardUnlock", File.ReadAllLines(Path.Combine(camera.Device, "Device.log")).Last());
        }

        [Fact]
        public void DownloadThenDeleteAndDeleteAllEmptyTheCard()
        {
            // A file that is not an image stays on the card, and so does its folder.
            File.WriteAllText(Path.Combine(sd, "DCIM", "100ROMUL", "notes.txt"), "not an image");
            RunCardJob("DownloadThenDelete", host);
            Assert.True(File.Exists(Path.Combine(host, "100ROMUL", "IR_0002.IS3")));
            Assert.Equal(new[] { "notes.txt" }, Directory.GetFiles(Path.Combine(sd, "DCIM", "100ROMUL")).Select(Path.GetFileName));
            Assert.True(File.Exists(host + "SDCardDownloadLog.xml"));

            Directory.CreateDirectory(Path.Combine(sd, "DCIM", "101ROMUL"));
            File.WriteAllBytes(Path.Combine(sd, "DCIM", "101ROMUL", "IR_0003.IS2"), new byte[] { 6 });
            RunCardJob("Delete", string.Empty);
            Assert.False(Directory.Exists(Path.Combine(sd, "DCIM", "101ROMUL")));
        }

        // The firmware server stand-in on the address of Ti125FW.net, serving a folder.
        static Process StartFirmwareServer(string folder)
        {
            Uri url = new Uri(File.ReadAllLines("Ti125FW.net")[0]);
            Process server = Process.Start(new ProcessStartInfo(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "UpdateServer.exe"), url.Port + " \"" + folder + "\"") { UseShellExecute = false, RedirectStandardOutput = true });
            Assert.NotNull(server.StandardOutput.ReadLine());
            return server;
        }

        [Theory]
        [InlineData("1.0.12", false)]
        [InlineData("1.0.11", true)]
        public void FirmwareCheckComparesTheServersVersionWithTheCameras(string cameraVersion, bool found)
        {
            camera.WriteDeviceInfo(cameraVersion);
            string firmware = Path.Combine(camera.Folder, "firmware-" + cameraVersion);
            Directory.CreateDirectory(firmware);
            File.WriteAllText(Path.Combine(firmware, "Ti125FW.xml"),
                "<Product><Version><major>1</major><middle>0</middle><minor>12</minor>" +
                "<FwcsVersion><major>2</major><middle>1</middle><minor>0</minor></FwcsVersion></Version></Product>");
            using (ZipFile zip = new ZipFile())
            {
                zip.AddEntry("Romulus App.bin", new byte[] { 1 });
                zip.AddEntry("SPI_UBL.bin", new byte[] { 2 });
                zip.AddEntry("FWCS.bin", new byte[] { 3 });
                zip.AddEntry("Languages/English.bin", new byte[] { 4 });
                zip.AddEntry("Languages/German.bin", new byte[] { 5 });
                zip.Save(Path.Combine(firmware, "Ti125FW.zip"));
            }
            Process server = StartFirmwareServer(firmware);
            try
            {
                RomulusPlugIn plugin = new RomulusPlugIn();
                ToolBarButton button = new ToolBarButton();
                new ToolBar().Buttons.Add(button);
                plugin.SetToolBarButton = button;
                bool updateFound = false;
                plugin.FirmwareUpdateFound += (s, e) => updateFound = true;

                plugin.CheckForFirmwareUpdates();
                ((Thread)typeof(RomulusPlugIn).GetField("checkForUpdateThread", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(plugin)).Join();

                Assert.Equal(found, updateFound);
            }
            finally
            {
                server.Kill();
                server.WaitForExit();
            }
        }

        // A firmware image stamped the way the firmware tools stamp it (version, note, SHA-1 over the image).
        string StampedImage(string name, int length)
        {
            string path = Path.Combine(camera.Folder, name);
            File.WriteAllBytes(path, Enumerable.Range(0, length).Select(i => (byte)(i * 7)).ToArray());
            new FirmwareInformation(path, false).VersionOther = new Selmetra.Thermography.Utils.FirmwareRevUInt16(1, 0, 12);
            return path;
        }

        [Fact]
        public void FirmwareInstallFlashesOnlyImagesWhoseStampHolds()
        {
            string app = StampedImage("Romulus App.bin", 70000), spi = StampedImage("SPI_UBL.bin", 3000);
            byte[][] languages = { new byte[] { 1 }, new byte[] { 2 } };
            string flash = Path.Combine(camera.Device, "Flash");
            if (Directory.Exists(flash))
                Directory.Delete(flash, true);
            byte[] good = File.ReadAllBytes(app), bad = (byte[])good.Clone();
            bad[100] ^= 1;
            File.WriteAllBytes(app, bad);
            Func<bool?> install = () =>
            {
                bool? succeeded = null;
                FirmwareUploader uploader = new FirmwareUploader(Manager.Engine, app, spi, null, languages,
                    new Raylib.IO.USB.Romulus.VersionInfo(1, 0, 12), new Raylib.IO.USB.Romulus.VersionInfo(1, 0, 11), false);
                uploader.UploadFinished += (s, e) => succeeded = e.updateSuccessful;
                uploader.Start();
                return succeeded;
            };

            Assert.True(install());
            Assert.False(File.Exists(Path.Combine(flash, "App.bin")));

            File.WriteAllBytes(app, good);
            Assert.True(install());
            Assert.Equal(good, File.ReadAllBytes(Path.Combine(flash, "App.bin")));
            Assert.Equal(File.ReadAllBytes(spi), File.ReadAllBytes(Path.Combine(flash, "Spi.bin")));
            Assert.Equal(new byte[] { 2 }, File.ReadAllBytes(Path.Combine(flash, "Languages", "01.bin")));
        }

        [Fact]
        public void RadioFirmwareIsFlashedAndTheCameraPoweredDown()
        {
            byte[] radio = Enumerable.Range(0, 5000).Select(i => (byte)i).ToArray();
            string radioFile = Path.Combine(camera.Folder, "FWCS.bin");
            File.WriteAllBytes(radioFile, radio);
            bool? succeeded = null;
            FirmwareUploader uploader = new FirmwareUploader(Manager.Engine, null, null, radioFile, null,
                new Raylib.IO.USB.Romulus.VersionInfo(1, 0, 11), new Raylib.IO.USB.Romulus.VersionInfo(1, 0, 11), false);
            uploader.UploadFinished += (s, e) => succeeded = e.updateSuccessful;

            uploader.Start();

            Assert.True(succeeded);
            Assert.Equal(radio, File.ReadAllBytes(Path.Combine(camera.Device, "Flash", "Radio.bin")));
            Assert.Equal(100, uploader.ProgressPercent);
            Assert.Equal("PowerDown", File.ReadAllLines(Path.Combine(camera.Device, "Device.log")).Last());
        }

        // A main image whose stamp fails is left out; the radio image beside it is still flashed.
        [Fact]
        public void RadioFirmwareIsFlashedBesideAMainImageWhoseStampFails()
        {
            string app = StampedImage("Romulus App.bin", 70000), spi = StampedImage("SPI_UBL.bin", 3000);
            byte[] bad = File.ReadAllBytes(app);
            bad[100] ^= 1;
            File.WriteAllBytes(app, bad);
            string radioFile = Path.Combine(camera.Folder, "FWCS.bin");
            File.WriteAllBytes(radioFile, new byte[] { 9, 8, 7 });
            bool? succeeded = null;
            FirmwareUploader uploader = new FirmwareUploader(Manager.Engine, app, spi, radioFile, new[] { new byte[] { 1 } },
                new Raylib.IO.USB.Romulus.VersionInfo(1, 0, 12), new Raylib.IO.USB.Romulus.VersionInfo(1, 0, 11), false);
            uploader.UploadFinished += (s, e) => succeeded = e.updateSuccessful;
            // A failed upload ends with a message box; a timer of its message loop closes it.
            System.Windows.Forms.Timer closer = new System.Windows.Forms.Timer { Interval = 500 };
            closer.Tick += (s, e) => { foreach (Form form in Application.OpenForms.Cast<Form>().Where(f => !f.InvokeRequired && f.Modal).ToArray()) form.Close(); };
            closer.Start();

            uploader.Start();
            closer.Stop();

            Assert.True(succeeded);
            Assert.Equal(new byte[] { 9, 8, 7 }, File.ReadAllBytes(Path.Combine(camera.Device, "Flash", "Radio.bin")));
        }

        // On a low battery without AC whose reads all stay cached (status 0xDEAD), both forms refuse to flash.
        [Fact]
        public void PowerCheckRefusesALowBatteryWhoseReadsStayCached()
        {
            string info = Path.Combine(camera.Device, "DeviceInfo.txt");
            File.WriteAllLines(info, File.ReadAllLines(info).Select(l => l == "BatteryStatus=0" ? "BatteryStatus=0xDEAD"
                : l == "BatteryChargeLevel=80" ? "BatteryChargeLevel=10" : l == "BatteryCurrent=0.2" ? "BatteryCurrent=-0.5" : l).ToArray());
            BindingFlags flags = BindingFlags.NonPublic | BindingFlags.Instance;
            using (EnableRadioForm radio = new EnableRadioForm { Engine = Manager.Engine })
                Assert.False((bool)typeof(EnableRadioForm).GetMethod("IsPowerOkForUpdate", flags).Invoke(radio, null));
            using (FirmwareUpdateForm update = new FirmwareUpdateForm { Engine = Manager.Engine })
                Assert.False((bool)typeof(FirmwareUpdateForm).GetMethod("IsPowerOkForUpdate", flags).Invoke(update, null));
        }

        [Fact]
        public void FactorySettingsDropTheSetupAndPowerTheCameraDown()
        {
            File.WriteAllText(Path.Combine(camera.Device, "Setup.txt"), "Emissivity=0.5");
            // The handler ends with a message box; a timer of the same message loop closes it.
            System.Windows.Forms.Timer closer = new System.Windows.Forms.Timer { Interval = 200 };
            closer.Tick += (s, e) => { foreach (Form form in Application.OpenForms.Cast<Form>().Where(f => !f.InvokeRequired).ToArray()) form.Close(); };
            closer.Start();

            typeof(RomulusPlugIn).GetMethod("RestoreFactorySettingsClick", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(new RomulusPlugIn(), new object[] { null, EventArgs.Empty });
            closer.Stop();

            Assert.False(File.Exists(Path.Combine(camera.Device, "Setup.txt")));
            string[] log = File.ReadAllLines(Path.Combine(camera.Device, "Device.log"));
            Assert.Equal(new[] { "RestoreDeviceSetupDefaults", "PowerDown" }, log.Skip(log.Length - 2));
        }

        [Fact]
        public void AWrongRadioAuthorizationCodeIsRefused()
        {
            EnableRadioForm form = new EnableRadioForm { Engine = Manager.Engine };
            MethodInfo verify = typeof(EnableRadioForm).GetMethod("VerifyAuthCode", BindingFlags.NonPublic | BindingFlags.Instance);

            Assert.False((bool)verify.Invoke(form, new object[] { "0011223344" }));
            Assert.False((bool)verify.Invoke(form, new object[] { "001122334" }));
            Assert.False((bool)verify.Invoke(form, new object[] { "zz11223344" }));
        }

        [Fact]
        public void RemoteDisplayShowsTheCamerasScreen()
        {
            using (Bitmap screen = new Bitmap(320, 240))
            {
                using (Graphics g = Graphics.FromImage(screen))
                    g.Clear(Color.Red);
                screen.Save(Path.Combine(camera.Device, "Screen.png"));
            }
            using (UsbVideoDialog dialog = new UsbVideoDialog { Engine = Manager.Engine })
            {
                dialog.RefreshScreen();

                Bitmap shown = (Bitmap)dialog.Controls.OfType<PictureBox>().Single().Image;
                Assert.Equal(new Size(320, 240), shown.Size);
                Assert.Equal(Color.Red.ToArgb(), shown.GetPixel(10, 10).ToArgb());
            }
        }
    }
}
