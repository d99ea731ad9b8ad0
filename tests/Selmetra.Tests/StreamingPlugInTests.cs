using System;
using System.Diagnostics;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Windows.Forms;
using Selmetra.Thermography.IRAccess.Language;
using Selmetra.Thermography.IRAccess.Streaming;
using Selmetra.Thermography.SmartView.Components;
using Xunit;

namespace Selmetra.Tests
{
    // The streaming plug-in's camera toolbar button against aravis' fake GigE Vision camera on loopback
    // (arv-fake-gv-camera-0.8, Debian's aravis-tools). The engine lists only the maker's streaming models,
    // so the test writes a maker and model name into the fake camera's bootstrap registers, as a camera of
    // that kind reports them; SELMETRA_GIGE_DISCOVERY_ADDRESSES points discovery at this machine.
    // Frames are taken from the GigE camera stand-in (stubs/GigECamera), which speaks the maker's registers,
    // calibration block and frame layout that the fake camera lacks.
    public class StreamingPlugInTests : IDisposable
    {
        readonly string serial = Guid.NewGuid().ToString("N").Substring(0, 8);
        string model;
        Process camera;
        readonly Form form = new Form();
        readonly ToolBarButton button = new ToolBarButton();
        readonly Selmetra.Thermography.SmartView.StreamingPlugIn.StreamingPlugIn plugin = new Selmetra.Thermography.SmartView.StreamingPlugIn.StreamingPlugIn();

        public StreamingPlugInTests()
        {
            LanguageLookup.CurrentUICulture = LanguageLookup.EN;
            Environment.SetEnvironmentVariable("SELMETRA_GIGE_DISCOVERY_ADDRESSES", "127.0.0.1");
            // The host builds the button like this (MainForm.LoadFirmwarePlugIns) and starts the firmware
            // managers once the window is shown.
            ToolBar toolBar = new ToolBar();
            toolBar.Buttons.Add(button);
            form.Controls.Add(toolBar);
            Assert.NotNull(((ICameraConnection)plugin).ToolbarImage);
            plugin.SetToolBarButton = button;
        }

        public void Dispose()
        {
            if (camera != null)
            {
                camera.Kill();
                camera.WaitForExit();
            }
            plugin.Unload();
            form.Dispose();
            Environment.SetEnvironmentVariable("SELMETRA_GIGE_DISCOVERY_ADDRESSES", null);
        }

        // These cameras carry their serial in the model name, which is then their identity in the menu.
        void StartCamera(string modelPrefix)
        {
            model = modelPrefix + serial;
            camera = Process.Start(new ProcessStartInfo("arv-fake-gv-camera-0.8", "-i 127.0.0.1 -s " + serial)
            {
                UseShellExecute = false,
                RedirectStandardOutput = true,
                RedirectStandardError = true,
            });
            WriteBootstrapString(0x48, "Selmetra");  // manufacturer name
            WriteBootstrapString(0x68, model);       // model name
        }

        // GVCP WRITEMEM to the fake camera (it answers once it is up).
        void WriteBootstrapString(int address, string text)
        {
            byte[] value = new byte[32];
            Encoding.ASCII.GetBytes(text, 0, text.Length, value, 0);
            byte[] packet = new byte[8 + 4 + value.Length];
            packet[0] = 0x42; packet[1] = 0x01; packet[3] = 0x86;
            packet[5] = (byte)(4 + value.Length); packet[7] = 1;
            packet[10] = (byte)(address >> 8); packet[11] = (byte)address;
            value.CopyTo(packet, 12);
            using (UdpClient udp = new UdpClient(new IPEndPoint(IPAddress.Loopback, 0)))
            {
                udp.Client.ReceiveTimeout = 200;
                for (int attempt = 0; attempt < 50; attempt++)
                {
                    udp.Send(packet, packet.Length, new IPEndPoint(IPAddress.Loopback, 3956));
                    try
                    {
                        IPEndPoint from = null;
                        byte[] ack = udp.Receive(ref from);
                        Assert.Equal(0, ack[0] | ack[1]);
                        return;
                    }
                    catch (SocketException) { }
                }
            }
            Assert.True(false, "the fake camera did not answer");
        }

        MenuItem Item(string text)
        {
            if (text == Analysis)
                text = LanguageLookup.GetString(Analysis).Replace("&", "&&");
            // the discovery thread may be rebuilding the menu meanwhile: then look again
            for (;;)
                try { return button.DropDownMenu.MenuItems.Cast<MenuItem>().FirstOrDefault(mi => mi.Text == text); }
                catch (InvalidOperationException) { Thread.Sleep(50); }
        }

        const string Analysis = "PHANTOM_ONLINE_ANALYSIS";

        // The engines of the tests stay referenced: when a dropped engine's discovery agent is
        // finalized, it stops the discovery that all engines share (GigEVision_DiscoveryAgent is
        // static; the program starts one engine only), so a garbage collection during a later test
        // ended the search for that test's camera.
        static readonly System.Collections.Generic.List<EngineManager> startedEngines = new System.Collections.Generic.List<EngineManager>();

        MenuItem FindAndChooseCamera()
        {
            plugin.StartFirmwareManager();
            startedEngines.Add(StreamingCameraEngine.Instance);
            // A new engine does not restart the discovery that an earlier engine's stop (an earlier
            // test's Unload) ended; the host restarts scanning like this when a remote session ends.
            plugin.CameraScanningActive = false;
            plugin.CameraScanningActive = true;
            // The menu is rebuilt on the discovery thread.
            DateTime until = DateTime.Now.AddSeconds(15);
            while (!(Item(model) != null && Item(Analysis) != null) && DateTime.Now < until)
                Thread.Sleep(200);
            MenuItem item = Item(model);
            Assert.NotNull(item);
            // The only camera listed is selected by the menu itself; while an earlier test's camera is
            // still listed (until it has been silent for some seconds), the user chooses it.
            if (!item.Checked)
                item.PerformClick();
            return item;
        }

        // The firmware manager starts discovery; the camera found is listed in the toolbar
        // button's menu, selected as the only one, and the button shows. HasWebUI: RSE and TV models
        // have a web page (Remote Display is offered), the others only the live analysis.
        [Theory]
        [InlineData("RSE600-", true)]
        [InlineData("T1450-", false)]
        public void FindsTheCameraAndListsItInTheToolbarMenu(string modelPrefix, bool hasWebPage)
        {
            StartCamera(modelPrefix);
            bool connected = false;
            plugin.CameraConnected += (s, e) => connected = true;
            MenuItem item = FindAndChooseCamera();
            Assert.True(item.Checked);
            Assert.True(button.Visible);
            Assert.True(connected);
            Assert.Equal(model, StreamingCameraEngine.Instance.SelectedDevice.CameraSerial);
            Assert.Equal(hasWebPage, Item(LanguageLookup.GetString("REMOTE_DISPLAY")).Enabled);
            Assert.True(Item(Analysis).Enabled);

            // Clicking the selected camera closes it and leaves none selected.
            item.PerformClick();
            Assert.False(item.Checked);
            Assert.Null(StreamingCameraEngine.Instance.SelectedDevice);
        }

        // Phantom Online Analysis connects to the chosen camera (its GigE Vision control channel)
        // and opens the analysis window (WPF, absent under Mono: the window's failure is consumed, as the
        // code does with any failure of it); when the window is gone the connection is closed, scanning
        // resumes and the session's end is announced. The engine no longer reports a connected device.
        [Fact]
        public void OnlineAnalysisConnectsToTheCameraAndClosesTheSessionAfterwards()
        {
            StartCamera("RSE600-");
            var sessions = new System.Collections.Generic.List<EventArgs>();
            plugin.CameraRemoteSessionEstablished += (s, e) => sessions.Add(e);
            FindAndChooseCamera();
            Item(Analysis).PerformClick();
            Assert.Null(StreamingCameraEngine.Instance.ConnectedDevice);
            Assert.Null(StreamingCameraEngine.Instance.SelectedDevice);
            Assert.True(StreamingCameraEngine.Instance.ProcessAvailableCameraTimerEvents);
            Assert.False(plugin.CameraCommunicationInProgress);
            Assert.Equal(2, sessions.Count);
            Assert.NotNull(sessions[0]);
            Assert.Null(sessions[1]);
        }

        // The engine finds the camera, connects to it as the analysis (017) asks for its engine,
        // and streams as the analysis window's image source (020 StreamingImageSource.StartListener) starts
        // it; a frame arrives whole, and its energies give the stand-in's scene temperatures (30 C, 40 C in a
        // rectangle) through the calibration read from the camera.
        [Fact]
        public void StreamsFramesWithTheCalibratedTemperatures()
        {
            model = "RSE300-" + serial;
            camera = Process.Start(new ProcessStartInfo(System.IO.Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "GigECamera.exe"), model + " " + serial)
            {
                UseShellExecute = false,
                RedirectStandardInput = true,
                RedirectStandardOutput = true,
            });
            Assert.True(camera.StandardOutput.ReadLineAsync().Wait(10000));
            FindAndChooseCamera();
            var engine = (StreamingCamera_Interface)StreamingCameraEngine.Instance.Engine;
            try
            {
                Assert.NotNull(engine);
                Assert.Equal(new System.Drawing.Size(320, 240), engine.Subwindow);
                var frames = new System.Collections.Concurrent.BlockingCollection<IRDataFrame_Streaming>();
                engine.IRImageReceived += (s, index, mode, frame) => frames.Add((IRDataFrame_Streaming)frame);
                engine.StartStreaming();
                IRDataFrame_Streaming received;
                Assert.True(frames.TryTake(out received, 10000));
                engine.StopStreaming();

                Assert.Equal(320, received.IRDataWidth);
                Assert.Equal(240, received.IRDataHeight);
                var converter = new Selmetra.Thermography.IRAccess.Utilities.IRTemperatureConverter();
                converter.AddRange(received.IrHeader.CalibrationRangeInfo);
                float[][] celsius = converter.GetTemperatureValuesCelsius(received, null);
                Assert.Equal(30f, celsius[200][40], 2);
                Assert.Equal(40f, celsius[100][200], 2);
            }
            finally
            {
                StreamingCameraEngine.Instance.CloseCameraConnection();
            }
        }

        // A frame of this camera kept with its header (a snapshot of the live image stores the
        // header's persistent form beside the frame's energies) is read back from the two.
        [Fact]
        public void KeptFrameHeaderIsReadBack()
        {
            // 320x240 energies; the status bits ride in the pixels' lowest bits: a length byte of 14
            // (15 bits follow: emission mode, range, ...), here all 0, as the camera sends them.
            byte[] frame = new byte[320 * 240 * 2];
            for (int i = 0; i < 8; i++)
                frame[2 * i] = (byte)((14 >> (7 - i)) & 1);
            StreamingHeaderHandler.StreamingHeader header;
            int consumed;
            Assert.True(StreamingHeaderHandler.GigEFrameBlobToHeader(new Selmetra.Thermography.GigE.GigEVision_Utils.CompleteFrame { Frame = frame, TimeStamp = DateTime.Now }, out header, out consumed));
            byte[] kept;
            Assert.True(StreamingHeaderHandler.HeaderToPersistentForm(header, out kept));

            StreamingHeaderHandler.StreamingHeader back;
            Assert.True(StreamingHeaderHandler.HeaderFromPersistentForm(frame, kept, out back));
            Assert.Equal(320, back.IrWidth);
            Assert.Equal(240, back.IrHeight);
        }
    }
}
