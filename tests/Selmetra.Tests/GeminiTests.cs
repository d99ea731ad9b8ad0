using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Text;
using System.Xml;
using Newtonsoft.Json.Linq;
using Selmetra.Thermography.IRAccess.Language;
using Selmetra.Thermography.SmartView.GeminiPlugIn;
using Stubs.GeminiCameraServer;
using Xunit;

namespace Selmetra.Tests
{
    // The network camera: a folder (the engine stand-in's GEMINI_CAMERA_FOLDER) and the stand-in camera server on
    // 127.0.0.1, named to the camera search by GEMINI_CAMERA_ADDRESS.
    public sealed class GeminiFixture : IDisposable
    {
        public readonly string Folder = Path.Combine(Path.GetTempPath(), "GeminiTests-" + Guid.NewGuid().ToString("N"));
        public readonly string Camera;
        public readonly int SsdpPort = FreePort();
        public readonly string Address = "127.0.0.1:" + FreePort();
        private readonly Process server;

        static int FreePort()
        {
            TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            int port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            return port;
        }

        public GeminiFixture()
        {
            Camera = Path.Combine(Folder, "camera");
            Directory.CreateDirectory(Camera);
            File.WriteAllText(Path.Combine(Camera, "Camera.json"), new JObject
            {
                ["camera_serial_number"] = "Ti400-12345678", ["engine_serial_number"] = "E-1", ["camera_hardware_config"] = 4,
                ["device_type"] = "GeminiCamera", ["hw_config"] = "FPGA4C115", ["versions"] = new JObject { ["SOC"] = "1.2.3" },
                ["settings"] = new JObject { ["BTMode"] = "OFF" }, ["radios"] = new JObject { ["wifi"] = "OFF", ["bluetooth"] = "OFF", ["cnxbt"] = "OFF" }
            }.ToString());
            server = Process.Start(new ProcessStartInfo(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "GeminiCameraServer.exe"),
                "\"" + Camera + "\" 127.0.0.1 " + Address.Split(':')[1] + " " + SsdpPort) { UseShellExecute = false, RedirectStandardOutput = true, RedirectStandardInput = true });
            Assert.NotNull(server.StandardOutput.ReadLine());
            Environment.SetEnvironmentVariable("GEMINI_CAMERA_FOLDER", Camera);
            Environment.SetEnvironmentVariable("GEMINI_CAMERA_ADDRESS", Address);
            Directory.SetCurrentDirectory(AppDomain.CurrentDomain.BaseDirectory);
            LanguageLookup.CurrentUICulture = LanguageLookup.EN;
        }

        public void Dispose()
        {
            GeminiTests.Manager.StopThreads();
            Environment.SetEnvironmentVariable("GEMINI_CAMERA_FOLDER", null);
            Environment.SetEnvironmentVariable("GEMINI_CAMERA_ADDRESS", null);
            server.StandardInput.Close();
            server.WaitForExit();
            Directory.Delete(Folder, true);
        }
    }

    public class GeminiTests : IClassFixture<GeminiFixture>
    {
        private readonly GeminiFixture camera;
        private readonly string host;

        public GeminiTests(GeminiFixture camera)
        {
            this.camera = camera;
            foreach (string root in new[] { "SD", "eMMC", "USB" })
                if (Directory.Exists(Path.Combine(camera.Camera, root)))
                    Directory.Delete(Path.Combine(camera.Camera, root), true);
            Directory.CreateDirectory(Path.Combine(camera.Camera, "SD", "DCIM", "100GEMIN"));
            Directory.CreateDirectory(Path.Combine(camera.Camera, "eMMC", "DCIM", "100GEMIN"));
            File.WriteAllBytes(Path.Combine(camera.Camera, "SD", "DCIM", "100GEMIN", "IR_0001.IS2"), new byte[] { 1, 2, 3 });
            File.WriteAllBytes(Path.Combine(camera.Camera, "eMMC", "DCIM", "100GEMIN", "IR_0002.IS2"), new byte[] { 4 });
            host = Path.Combine(camera.Folder, "host-" + Guid.NewGuid().ToString("N")) + Path.DirectorySeparatorChar;
            Directory.CreateDirectory(host);
            // The manager's own search (every 2 s) would drop the camera if one answer came late.
            Manager.StopRefreshingAvailableCamerasList();
            Connect();
        }

        internal static EngineManager Manager
        {
            get { return (EngineManager)typeof(GeminiPlugIn).GetField("Manager", BindingFlags.NonPublic | BindingFlags.Static).GetValue(null); }
        }

        // The camera search finds the camera that the setting names; the plug-in's manager opens it.
        static SsdpDevice Connect()
        {
            bool isWiFi = false;
            SsdpDevice device = ClassGetIPCS.GetGeminiNetworkInterfaces(ref isWiFi).Single();
            Manager.OpenCameraConnection(device);
            return device;
        }

        static void RunCardJob(string action, string hostFolder)
        {
            MethodInfo worker = typeof(GeminiPlugIn).GetMethod("SDCardWorker", BindingFlags.NonPublic | BindingFlags.Static);
            object action_ = Enum.Parse(typeof(GeminiPlugIn).GetNestedType("RecursiveAction", BindingFlags.NonPublic), action);
            worker.Invoke(null, new object[] { action_, hostFolder, new ProgressDialog(), new System.Timers.Timer(), false });
        }

        [Fact]
        public void TheNamedCameraIsFoundAndOpened()
        {
            SsdpDevice device = Connect();

            Assert.Equal("Ti400-12345678", device.CameraSerial);
            Assert.Equal(CameraCommChannel.USB, device.CommChannel);
            Assert.Equal(EngineState.ENGINE_CONNECTED_WINUSB, Manager.EngineState);
            Assert.Equal("http://" + camera.Address, Manager.Engine.IpAddress);
            Assert.Equal("Hello from camera Ti400-12345678", Manager.Hello());
        }

        // A camera found and opened before the program hands the plug-in its toolbar button (the menu opens a single
        // camera) raises no connection change afterwards: the button must show at once.
        [Fact]
        public void ACameraListedBeforeTheToolbarButtonIsSetShowsTheButton()
        {
            Manager.CameraScanningActive = true;
            Manager.RefreshAvailableCamerasCollection();
            System.Windows.Forms.ToolBarButton button = new System.Windows.Forms.ToolBarButton();
            new System.Windows.Forms.ToolBar().Buttons.Add(button);

            new GeminiPlugIn().SetToolBarButton = button;

            Assert.True(button.Visible);
        }

        // The camera search runs every 2 s, also when a search fails (here its connection handler throws).
        [Fact]
        public void AFailedCameraSearchWaitsBeforeTheNext()
        {
            int searches = 0;
            EventHandler failing = (s, e) => { searches++; throw new InvalidOperationException(); };
            Manager.CloseCameraConnection();
            Manager.CameraScanningActive = false;
            Manager.AvailableCameras = new Collection<SsdpDevice>();
            Manager.ConnectionChanged += failing;
            try
            {
                Manager.StartRefreshingAvailableCamerasList();
                System.Threading.Thread.Sleep(3000);
            }
            finally
            {
                Manager.StopRefreshingAvailableCamerasList();
                Manager.ConnectionChanged -= failing;
                Manager.CameraScanningActive = true;
            }

            Assert.InRange(searches, 1, 2);
        }

        // The camera menu offers the Calibration Certificate while the camera holds it, and no longer once it is removed.
        [Fact]
        public void TheCalibrationCertificateIsOfferedOnlyWhileTheCameraHoldsIt()
        {
            string certificate = Path.Combine(camera.Camera, "eMMC", "CalibrationCertificate.pdf");
            File.WriteAllBytes(certificate, new byte[] { 1 });
            System.Windows.Forms.ToolBarButton button = new System.Windows.Forms.ToolBarButton();
            new System.Windows.Forms.ToolBar().Buttons.Add(button);
            new GeminiPlugIn().SetToolBarButton = button;
            Func<bool> offered = () =>
            {
                typeof(System.Windows.Forms.ContextMenu).GetMethod("OnPopup", BindingFlags.NonPublic | BindingFlags.Instance)
                    .Invoke(button.DropDownMenu, new object[] { EventArgs.Empty });
                return button.DropDownMenu.MenuItems.Cast<System.Windows.Forms.MenuItem>().Any(item => item.Text == "Download Calibration Certificate from Camera");
            };

            Assert.True(offered());
            File.Delete(certificate);
            Assert.False(offered());
        }

        // The camera menu offers to enable Wi-Fi where the machine's region (an EU member here) certifies the camera's model, and
        // quietly not where the region is missing from the plug-in's list of countries.
        [Theory]
        [InlineData("de-DE", true)]
        [InlineData("bn-BD", false)]
        public void WiFiEnablingIsOfferedWhereTheRegionCertifiesTheCamera(string culture, bool offered)
        {
            System.Globalization.CultureInfo before = System.Threading.Thread.CurrentThread.CurrentCulture;
            System.Threading.Thread.CurrentThread.CurrentCulture = new System.Globalization.CultureInfo(culture);
            System.Globalization.CultureInfo.CurrentCulture.ClearCachedData();
            try
            {
                Manager.CameraScanningActive = true;
                Manager.RefreshAvailableCamerasCollection();
                System.Windows.Forms.ToolBarButton button = new System.Windows.Forms.ToolBarButton();
                new System.Windows.Forms.ToolBar().Buttons.Add(button);
                GeminiPlugIn plugin = new GeminiPlugIn();
                plugin.SetToolBarButton = button;
                // The firmware update check records the camera's versions.
                typeof(GeminiPlugIn).GetField("cameraFirmwareVersion", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(plugin, Manager.Engine.GetCameraVersion());

                typeof(System.Windows.Forms.ContextMenu).GetMethod("OnPopup", BindingFlags.NonPublic | BindingFlags.Instance)
                    .Invoke(button.DropDownMenu, new object[] { EventArgs.Empty });

                Assert.Equal(offered, button.DropDownMenu.MenuItems.Cast<System.Windows.Forms.MenuItem>().Single(item => item.Text == "Enable Radio/WiFi").Visible);
            }
            finally
            {
                System.Threading.Thread.CurrentThread.CurrentCulture = before;
                System.Globalization.CultureInfo.CurrentCulture.ClearCachedData();
            }
        }

        [Fact]
        public void DownloadAllCopiesTheImagesOfEveryRootAndLogsThem()
        {
            RunCardJob("Download", host);

            Assert.Equal(new byte[] { 1, 2, 3 }, File.ReadAllBytes(Path.Combine(host, "100GEMIN", "IR_0001.IS2")));
            Assert.Equal(new byte[] { 4 }, File.ReadAllBytes(Path.Combine(host, "100GEMIN", "IR_0002.IS2")));
            XmlDocument log = new XmlDocument();
            log.Load(host + "SDCardDownloadLog.xml");
            Assert.Equal(new[] { "eMMC/DCIM/100GEMIN/IR_0002.IS2", "SD/DCIM/100GEMIN/IR_0001.IS2" },
                         log.SelectNodes("/Downloads/Download/Files/File/Source").Cast<XmlNode>().Select(n => n.InnerText).OrderBy(s => s));
            Assert.All(log.SelectNodes("/Downloads/Download/Files/File/SerialNumber").Cast<XmlNode>(), n => Assert.Equal("Ti400-12345678", n.InnerText));
            Assert.True(File.Exists(Path.Combine(camera.Camera, "SD", "DCIM", "100GEMIN", "IR_0001.IS2")));
        }

        // A name with a space is not downloaded, so download-and-delete keeps it on the camera.
        [Fact]
        public void DownloadThenDeleteKeepsAnImageThatWasNotDownloaded()
        {
            string spaced = Path.Combine(camera.Camera, "SD", "DCIM", "100GEMIN", "IR 0003.IS2");
            File.WriteAllBytes(spaced, new byte[] { 5 });

            RunCardJob("DownloadThenDelete", host);

            Assert.Equal(new byte[] { 1, 2, 3 }, File.ReadAllBytes(Path.Combine(host, "100GEMIN", "IR_0001.IS2")));
            Assert.False(File.Exists(Path.Combine(camera.Camera, "SD", "DCIM", "100GEMIN", "IR_0001.IS2")));
            Assert.False(File.Exists(Path.Combine(host, "100GEMIN", "IR 0003.IS2")));
            Assert.True(File.Exists(spaced));
        }

        [Fact]
        public void DeleteAllEmptiesEveryRoot()
        {
            RunCardJob("Delete", string.Empty);

            Assert.Empty(Directory.GetFiles(Path.Combine(camera.Camera, "SD"), "*", SearchOption.AllDirectories));
            Assert.Empty(Directory.GetFiles(Path.Combine(camera.Camera, "eMMC"), "*", SearchOption.AllDirectories));
        }

        [Fact]
        public void RadiosAreSwitchedTogetherAndFactorySettingsRemoveTheUsersFiles()
        {
            GeminiPlugIn plugin = new GeminiPlugIn();
            plugin.WiFiRadioIsActive = true;
            Assert.True(plugin.WiFiRadioIsActive);
            Assert.All(Manager.Engine.GetRadioEnabled().Values, value => Assert.Equal("ON", value));

            Manager.Engine.SendFile(GeminiCamera.FilesystemRoot.eMMC, "/settings/logo.png", new byte[] { 1 });
            typeof(GeminiPlugIn).GetMethod("RestoreFactorySettingsClick", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(plugin, new object[] { null, EventArgs.Empty });
            Assert.False(File.Exists(Path.Combine(camera.Camera, "eMMC", "settings", "logo.png")));
        }

        [Theory]
        [InlineData(400, 100, 118, 29)]
        [InlineData(100, 100, 39, 39)]
        [InlineData(118, 39, 118, 39)]
        public void LogosAreScaledIntoTheLogoSpaceKeepingTheirShape(int width, int height, int scaledWidth, int scaledHeight)
        {
            string logo = Path.Combine(camera.Folder, "logo.png");
            using (Bitmap bitmap = new Bitmap(width, height))
                bitmap.Save(logo, ImageFormat.Png);
            MethodInfo scale = typeof(GeminiPlugIn).GetMethod("ScaleLogoToCameraDimensions", BindingFlags.NonPublic | BindingFlags.Instance);

            using (Bitmap scaled = (Bitmap)scale.Invoke(new GeminiPlugIn(), new object[] { logo, GeminiCamera.CoreLibrary_DeviceType.GeminiCamera }))
                Assert.Equal(new Size(scaledWidth, scaledHeight), scaled.Size);
        }

        [Fact]
        public void SerialNumbersAndFirmwareRevisionsAreDecodedFromTheirBits()
        {
            EncodedSerialNumber serial = EncodedSerialNumber.Parse("0610005214");
            Assert.Equal(10u << 28 | 6u << 23 | 5214u, serial.Value);
            Assert.Equal(new[] { 2006, 10, 0, 5214 }, new[] { serial.Year, serial.Month, serial.Revision, serial.Number });
            serial.Revision = 3;
            Assert.Equal(5214, serial.Number);
            Assert.Throws<ArgumentOutOfRangeException>(() => new EncodedSerialNumber(2032, 1, 1));

            Selmetra.Thermography.SmartView.GeminiPlugIn.FirmwareRevUInt16 rev = Selmetra.Thermography.SmartView.GeminiPlugIn.FirmwareRevUInt16.Parse("1.2.34");
            Assert.Equal((ushort)(1 << 12 | 2 << 8 | 34), (ushort)rev);
            Assert.Equal("1.2.34", rev.ToString());
            Assert.Throws<ArgumentOutOfRangeException>(() => Selmetra.Thermography.SmartView.GeminiPlugIn.FirmwareRevUInt16.Parse("16.0.0"));
            Assert.True(Selmetra.Thermography.SmartView.GeminiPlugIn.FirmwareRevUInt16.Parse("1.3.0").CompareTo(rev) > 0);
        }

        class SerialEngine : IrEngine { }

        // An engine that gives no ACK to the prompt is not reported present.
        [Fact]
        public void AnEngineThatDoesNotAcknowledgeThePromptFailsThePing()
        {
            Assert.False(new SerialEngine().Ping(10));
        }

        [Fact]
        public void AnSsdpAnswerNamesTheCameraAndItsLocation()
        {
            byte[] answer;
            using (UdpClient client = new UdpClient(new IPEndPoint(IPAddress.Loopback, 0)))
            {
                client.Client.ReceiveTimeout = 5000;
                byte[] search = Encoding.UTF8.GetBytes("M-SEARCH * HTTP/1.1\r\nST: ssdp:all\r\n\r\n");
                client.Send(search, search.Length, new IPEndPoint(IPAddress.Loopback, camera.SsdpPort));
                IPEndPoint from = null;
                answer = client.Receive(ref from);
            }
            MethodInfo parse = typeof(SSDPListener).GetMethod("GetLocation", BindingFlags.NonPublic | BindingFlags.Instance);

            SsdpDevice device = (SsdpDevice)parse.Invoke(new SSDPListener(), new object[] { Encoding.UTF8.GetString(answer) });

            Assert.Equal("Ti400-12345678", device.CameraSerial);
            Assert.Equal("HTTP://127.0.0.1/", device.Location);
            Assert.Equal(CameraCommChannel.WIFI_INFRASTRUCTURE, device.CommChannel);
            Assert.Null(parse.Invoke(new SSDPListener(), new object[] { "HTTP/1.1 200 OK\r\nST: upnp:rootdevice\r\nLOCATION: http://x/\r\n" }));
        }

        [Fact]
        public void RemoteDisplayPollsTheCamerasScreenWhileInRemoteMode()
        {
            using (Bitmap screen = new Bitmap(320, 240))
                screen.Save(Path.Combine(camera.Camera, "Screen.png"), ImageFormat.Png);
            Manager.Engine.CameraMode = GeminiCamera.CameraCommunicationMode.remote;
            LiveViewListener_HTTP listener = new LiveViewListener_HTTP();
            Size? shown = null;
            System.Threading.ManualResetEvent received = new System.Threading.ManualResetEvent(false);
            listener.ImageReceived += (s, index, type, image) => { if (type == 0) { shown = image.Size; received.Set(); } };
            System.Threading.Thread thread = new System.Threading.Thread(() => listener.StartListening(Manager.Engine));
            thread.Start();

            Assert.True(received.WaitOne(10000));
            listener.StopThread();
            thread.Join();
            Assert.Equal(new Size(320, 240), shown);
            Manager.Engine.CameraMode = GeminiCamera.CameraCommunicationMode.local;
        }

        [Fact]
        public void UdpLiveViewFramesAreReassembledFromTheirDatagrams()
        {
            byte[] jpeg;
            using (Bitmap frame = new Bitmap(64, 48))
            using (MemoryStream stream = new MemoryStream())
            {
                using (Graphics g = Graphics.FromImage(frame))
                    g.Clear(Color.Blue);
                frame.Save(stream, ImageFormat.Jpeg);
                jpeg = stream.ToArray().Concat(new byte[20000]).ToArray();
            }
            byte[][] datagrams = CameraServer.FrameDatagrams(7, (int)UDPFRAMETYPE.JpegFrame, jpeg);
            Assert.Equal(5, datagrams.Length);
            LiveViewListener_UDP listener = new LiveViewListener_UDP();
            List<Tuple<int, int, Size>> received = new List<Tuple<int, int, Size>>();
            listener.ImageReceived += (s, index, type, image) => received.Add(Tuple.Create(index, type, image.Size));
            MethodInfo handle = typeof(LiveViewListener_UDP).GetMethod("HandlePacket", BindingFlags.NonPublic | BindingFlags.Instance);

            // Data datagrams may come out of order; a frame missing one is dropped.
            foreach (int i in new[] { 0, 3, 1, 2, 4 })
                handle.Invoke(listener, new object[] { datagrams[i] });
            byte[][] incomplete = CameraServer.FrameDatagrams(8, (int)UDPFRAMETYPE.JpegFrame, jpeg);
            foreach (int i in new[] { 0, 1, 3, 4 })
                handle.Invoke(listener, new object[] { incomplete[i] });

            Assert.Equal(new[] { Tuple.Create(7, (int)UDPFRAMETYPE.JpegFrame, new Size(64, 48)) }, received);
        }

        // A camera's address carries no port number (the camera search stores the bare IP): the remote display still starts.
        [Fact]
        public void RemoteDisplayStartsForACameraAddressWithoutAPort()
        {
            using (Bitmap screen = new Bitmap(320, 240))
                screen.Save(Path.Combine(camera.Camera, "Screen.png"), ImageFormat.Png);
            GeminiCamera engine = new GeminiCamera();
            engine.Open(new SsdpDevice { Location = "127.0.0.1", CameraSerial = "Ti400-12345678" });
            engine.CameraMode = GeminiCamera.CameraCommunicationMode.remote;
            LiveViewListener_HTTP listener = new LiveViewListener_HTTP();
            System.Threading.ManualResetEvent received = new System.Threading.ManualResetEvent(false);
            listener.ImageReceived += (s, index, type, image) => received.Set();
            System.Threading.Thread thread = new System.Threading.Thread(() => { try { listener.StartListening(engine); } catch (FormatException) { } });
            thread.Start();

            bool shown = received.WaitOne(10000);
            listener.StopThread();
            thread.Join();
            Assert.True(shown);
        }
    }
}
