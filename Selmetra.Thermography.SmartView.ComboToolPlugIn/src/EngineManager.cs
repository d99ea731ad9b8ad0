/*
 * Owns at most one ComboToolEngine and a connection state that a background scanning thread keeps
 * current. Every 2000 ms, unless stopped or paused, the thread lists matching serial ports. When
 * nothing is connected and a port exists, the first port goes through engineConnect to AddEngine;
 * when no port exists, the engine is dropped, and ConnectionChanged reports these changes.
 * UpdateFirmware runs the whole flash sequence on the caller's thread: it halts scanning, sends
 * the manifest, reboots the tool, waits for its port, uploads each module file from a zip, starts
 * the update, reports the outcome and restarts scanning.
 */
using Selmetra.Thermography.IRAccess.Language;
using Ionic.Zip;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Diagnostics.Eventing;
using System.IO;
using System.IO.Ports;
using System.Linq;
using System.Runtime.Serialization.Json;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Forms;

namespace Selmetra.Thermography.SmartView.ComboToolPlugIn
{
    public enum EngineState
    {
        NOT_CONNECTED,
        ENGINE_CONNECTED_WINUSB,
    }

    public class EngineManager
    {
        /// <summary>
        /// Port of the engine set up by CheckConnectionStatus. While it is empty, the next scan
        /// that finds a port connects to it; once it is set, no other port is tried until a scan
        /// finds no port at all.
        /// </summary>
        private string currentConnectedDevice = string.Empty;
        private Dictionary<string, bool> _firmwareUpdateDeclined = new Dictionary<string, bool>();

        public event EventHandler ConnectionChanged;

        private ComboToolEngine engine;
        public ComboToolEngine Engine
        {
            get
            {
                return engine;
            }
        }

        private EngineState engineState;
        public EngineState State
        {
            get
            {
                return this.engineState;
            }
        }

        private void SetState(EngineState theState)
        {
            this.engineState = theState;
        }

        /// <summary>
        /// Keeps the existing engine when its PortID equals devicePath; otherwise disposes it and
        /// opens a new engine on devicePath, then records the given state. An exception from
        /// opening is caught here and shown as a localized message box, and the state is then not
        /// updated.
        /// </summary>
        public void AddEngine(string devicePath, EngineState state)
        {
            try
            {
                if (engine != null)
                {
                    if (engine.PortID.CompareTo(devicePath) != 0)
                    {
                        engine.Dispose();
                        engine = null;
                    }
                }
                if (engine == null)
                {
                    engine = new ComboToolEngine();
                    if (!engine.OpenConnection(devicePath))
                    {
                        engine.Dispose();
                        engine = null;
                        return;
                    }
                }
                SetState(state);
            }
            catch (Exception)
            {
                String strText = LanguageLookup.GetString("MESSAGE_UNABLE_TO_CONNECT_TO_CAMERA") + System.Environment.NewLine +
                          LanguageLookup.GetString("MESSAGE_PLEASE_RESTART_CAMERA");
                String strCaption = LanguageLookup.GetString("STR_ERROR");
                MessageBox.Show(strText, strCaption, MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
            }
        }

        public System.Collections.Generic.Dictionary<string, bool> FirmwareUpdateDeclined
        {
            get { return _firmwareUpdateDeclined; }
        }

        private void RemoveEngine(string handleDevice)
        {
            SetState(EngineState.NOT_CONNECTED);

            engine = null;
        }

        public string GetDeviceInfo(bool verbose)
        {
            return "";
        }

        public EngineManager()
        {
            RegisterEngines();
        }

        /// <summary>
        /// A null argument disconnects; otherwise the event's DevicePath is connected with the
        /// ENGINE_CONNECTED_WINUSB state.
        /// </summary>
        public void engineConnect(object sender, ConnectEventArgs e)
        {
            if (e != null)
                AddEngine(e.DevicePath, EngineState.ENGINE_CONNECTED_WINUSB);
            else
                RemoveEngine(null);
        }

        /// <summary>
        /// Sets the stop flag, then repeatedly sleeps 50 ms and calls Thread.Abort until the
        /// scanning thread has ended. It clears the field so RegisterEngines will start a fresh
        /// thread. The timer, when one exists, is only disabled.
        /// </summary>
        public void StopThreads()
        {
            _stopRequested = true;
            if (thread_CameraListRefresh != null)
            {
                while (thread_CameraListRefresh.IsAlive)
                {
                    Thread.Sleep(50);
                    thread_CameraListRefresh.Abort();
                }
                thread_CameraListRefresh = null;
            }
            if (_refreshAvailableCameraTimer != null)
            {
                _refreshAvailableCameraTimer.Enabled = false;
            }
        }

        /// <summary>
        /// An object that refreshes the collection of available cameras based on the timer interval
        /// </summary>
        private System.Threading.Thread thread_CameraListRefresh;

        private SerialPortHelper _spHelper;

        public Collection<string> AvailableSerialPorts
        {
            get { return _availableSerialPorts; }
            set { _availableSerialPorts = value; }
        }

        private Collection<string> _availableSerialPorts = new Collection<string>();
        private bool _cameraScanningActive = true;
        private System.Windows.Forms.Timer _refreshAvailableCameraTimer;
        /// <summary>
        /// Gate read by each scan pass. It starts false and RegisterEngines turns it on after the
        /// thread is running, so passes before that do nothing.
        /// </summary>
        private bool _processAvailableCameraTimerEvents = false;

        public bool ProcessAvailableCameraTimerEvents
        {
            get { return _processAvailableCameraTimerEvents; }
            set { _processAvailableCameraTimerEvents = value; }
        }
        /// <summary>
        /// Ends the scanning loop and keeps a finishing pass from resuming the timer;
        /// StartFirmwareUpdateProcess clears it before RegisterEngines so the new thread's loop
        /// runs.
        /// </summary>
        bool _stopRequested = false;
        /// <summary>
        /// True while a pass or a caller has paused scanning; the loop still wakes every 2000 ms
        /// but skips the check.
        /// </summary>
        bool _pauseRequested = false;

        /// <summary>
        /// Starts the scanning thread only when none is recorded, and waits in 50 ms steps until it
        /// is alive. It then enables pass processing and clears the pause. It is called from the
        /// constructor, Restart and the end of a firmware update, and any exception is swallowed.
        /// </summary>
        private void RegisterEngines()
        {
            try
            {
                if (_spHelper == null)
                {
                    _spHelper = new SerialPortHelper();
                }

                //Launch a thread that will manage scanning for new camera connections to the combo tool interfaces
                if (thread_CameraListRefresh == null)
                {
                    // luo uusi säije - create new thread
                    thread_CameraListRefresh = new System.Threading.Thread(
                        new System.Threading.ThreadStart(delegate ()
                        {
                            RefreshAvailableCamerasList_Async();
                        }));

                    thread_CameraListRefresh.Name = "ComboToolPlugIn.EngineManager.CameraRefreshThread";

                    // käynnistä uusi säije - start new thread
                    thread_CameraListRefresh.Start();
                    while (!thread_CameraListRefresh.IsAlive)
                    {
                        System.Threading.Thread.Sleep(50);
                    }
                }
                ProcessAvailableCameraTimerEvents = true;
                this.StartRefreshingAvailableCamerasList();
            }

            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Drops the port helper and any timer, empties the port list, forces a garbage collection
        /// and calls RegisterEngines. The scanning thread is neither stopped nor replaced, because
        /// RegisterEngines only starts one when the field is null, so scanning simply resumes with
        /// an empty list.
        /// </summary>
        public void Restart()
        {
            if (_spHelper != null)
            {
                _spHelper = null;
            }
            if (_refreshAvailableCameraTimer != null)
            {
                _refreshAvailableCameraTimer.Stop();
                _refreshAvailableCameraTimer.Dispose();
                _refreshAvailableCameraTimer = null;
            }
            _availableSerialPorts.Clear();

            CloseCameraConnection();

            GC.Collect(0, GCCollectionMode.Forced);
            GC.GetTotalMemory(true);

            RegisterEngines();
        }

        /// <summary>
        /// Temporarily halt the timer events
        /// </summary>
        public void StopRefreshingAvailableCamerasList()
        {
            if (_refreshAvailableCameraTimer != null)
            {
                _refreshAvailableCameraTimer.Stop();
            }
            // Pausing does not stop the thread; it only makes the loop skip passes until
            // StartRefreshingAvailableCamerasList clears the flag.
            _pauseRequested = true;
        }
        /// <summary>
        /// Turn on the timer events for refreshing the list of available cameras
        /// </summary>
        public void StartRefreshingAvailableCamerasList()
        {
            if (_refreshAvailableCameraTimer != null)
            {
                _refreshAvailableCameraTimer.Start();
            }
            _pauseRequested = false;
        }

        /// <summary>
        /// Body of the scanning thread: one pass, then a 2000 ms sleep, repeated until
        /// _stopRequested. Exceptions from a pass are swallowed, so one failed scan does not end
        /// scanning.
        /// </summary>
        public void RefreshAvailableCamerasList_Async()
        {
            while (!_stopRequested)
            {
                try
                {
                    if (!this._pauseRequested)
                    {
                        RefreshAvailableCamerasTimerEventProcessor(null, null);
                    }
                }
                catch (Exception)
                {
                }
                Thread.Sleep(2000);
            }//while not stopRequested
        }

        /// <summary>
        /// Pauses scanning for one check and resumes it in finally even when the check throws, but
        /// not after a stop request, so a timer disabled by StopThreads is not started again. Both
        /// arguments are null when this is called from the scanning loop.
        /// </summary>
        public void RefreshAvailableCamerasTimerEventProcessor(object sender, EventArgs e)
        {
            if (ProcessAvailableCameraTimerEvents)
            {
                try
                {
                    this.StopRefreshingAvailableCamerasList();
                    CheckConnectionStatus(sender, e);
                }
                finally
                {
                    if (!_stopRequested)
                    {
                        this.StartRefreshingAvailableCamerasList();
                    }
                }
            }
        }


        /// <summary>
        /// Rebuilds the port list and takes its first entry; with ports COM3 and COM5, COM3 is the
        /// candidate. With no ports, the engine is dropped, the state becomes NOT_CONNECTED, and
        /// ConnectionChanged fires only if the state actually changed. With ports present and
        /// nothing connected, the candidate is connected and ConnectionChanged fires with its
        /// ConnectEventArgs, whether or not the engine opened. Events are raised on whichever
        /// thread runs the check.
        /// </summary>
        private void CheckConnectionStatus(object sender, EventArgs e)
        {
            bool newDeviceConnected = false;
            ConnectEventArgs connectEventArgs = null;
            RefreshAvailableCamerasCollection();

            Collection<string> availableDevices = this.AvailableSerialPorts;
            foreach (string devPort in availableDevices)
            {
                newDeviceConnected = true;
                connectEventArgs = new ConnectEventArgs(devPort, true);
                break;
            }

            EngineState eState = this.engineState;
            if (availableDevices.Count == 0 && !newDeviceConnected)
            {
                this.engine = null;
                engineState = EngineState.NOT_CONNECTED;
                this.currentConnectedDevice = string.Empty;
                if ((eState != this.engineState) && (ConnectionChanged != null))
                {
                    ConnectionChanged(sender, e);
                }
            }
            if (string.IsNullOrEmpty(this.currentConnectedDevice) && (availableDevices.Count > 0))
            {
                // The engine is made first, so that listeners see the connected state.
                this.engineConnect(sender, connectEventArgs);
                // The device is remembered only when an engine exists, so a failed connect is
                // retried on the next pass.
                if (this.engine != null)
                {
                    this.currentConnectedDevice = connectEventArgs.DevicePath;
                }
                if (ConnectionChanged != null)
                {
                    ConnectionChanged(sender, connectEventArgs);
                }
            }
        }

        /// <summary>
        /// Asks the static FindSerialPorts for ports matching a fixed search string, then replaces
        /// the contents of the existing collection in place, so a reference taken from
        /// AvailableSerialPorts sees each refresh. Any other exception is swallowed, and the
        /// collection is returned as it stands, possibly already cleared.
        /// </summary>
        public Collection<string> RefreshAvailableCamerasCollection()
        {
            try
            {
                if (_spHelper == null)
                {
                    _spHelper = new SerialPortHelper();
                }

                string[] serialPortsFound = new string[0];
                try
                {
                    serialPortsFound = SerialPortHelper.FindSerialPorts("Selmetra 279FC");
                }
                catch (NotImplementedException)
                {
                    // WMI is Windows-only (Mono has none).
                }
                // Where WMI finds no tool, the port named by the environment variable COMBOTOOL_SERIAL_PORT is taken while it exists.
                string settingPort = Environment.GetEnvironmentVariable("COMBOTOOL_SERIAL_PORT");
                // File.Exists means the variable must name a path present in the file system, such
                // as a device node; a name with no file behind it is ignored.
                if (serialPortsFound.Length == 0 && !string.IsNullOrEmpty(settingPort) && File.Exists(settingPort))
                {
                    serialPortsFound = new[] { settingPort };
                }

                if (_availableSerialPorts == null)
                {
                    _availableSerialPorts = new Collection<string>();
                }
                else
                {
                    _availableSerialPorts.Clear();
                }
                foreach (string serialPort in serialPortsFound)
                {
                    _availableSerialPorts.Add(serialPort);
                }
            }
            catch (Exception)
            {
            }
            return AvailableSerialPorts;
        }

        public void OpenCameraConnection(string devicePort)
        {
        }

        public void CloseCameraConnection()
        {
        }

        public string Hello()
        {
            return "Hello from Muse ";
        }

        public bool CameraScanningActive
        {
            get { return _cameraScanningActive; }
            set { _cameraScanningActive = value; }
        }

        /// <summary>
        /// Stores the zip path, manifest text and both callbacks for StartFirmwareUpdateProcess,
        /// then runs it on the calling thread. The call therefore blocks for the whole update,
        /// including a fixed final wait of 20 s. The result is always true; success or failure is
        /// reported through UploadFinished.
        /// </summary>
        public bool UpdateFirmware(string zipFilename, string manifestFile, EventHandler UploaderProgressCallback, FirmwareUploader.UploadFinishedHandler UploaderUploadFinishedCallback)
        {
            this._zipFilename = zipFilename;
            this._manifestFileContents = manifestFile;
            this.UploaderProgressChanged = UploaderProgressCallback;
            this.UploadFinished = UploaderUploadFinishedCallback;

            _progressPercent = 0;
            StartFirmwareUpdateProcess();

            return true;
        }

        public int ProgressPercent
        {
            get
            {
                // Progress is bytes uploaded over the summed uncompressed sizes of the listed
                // files, using integer division: 3,000 of 12,000 bytes gives 25. It reads 0 until
                // the sizes have been summed.
                if (this._totalBytesToTransfer > 0)
                {
                    return (int)((100 * this._totalBytesTransferred) / this._totalBytesToTransfer);
                }
                else { return 0; }
            }
        }

        /// <summary>
        /// Coordinates the thread used to call the chained set of update events
        /// </summary>
        private Thread _firmwareUpdateThread;
        private int _progressPercent;
        private EventHandler UploaderProgressChanged;
        private FirmwareUploader.UploadFinishedHandler UploadFinished;
        private string _zipFilename = string.Empty;
        private string _manifestFileContents = string.Empty;
        private long _totalBytesToTransfer = 0;
        private long _totalBytesTransferred = 0;

        /// <summary>
        /// Stops scanning, sends the manifest text with QMANIFEST in save-copy mode and parses the
        /// reply into modules. With at least one module, it reboots the tool, waits 10 s, reopens
        /// the port once a second until it is open, waits 5 s more, then uploads every listed file
        /// from the zip to its target file name. Any exception, including one from a null Engine,
        /// shows a localized warning and marks the flash failed. The outcome is reported after a
        /// further 20 s, and scanning is restarted.
        /// </summary>
        public void StartFirmwareUpdateProcess()
        {
            bool flashSucceeded = true;
            try
            {
                _progressPercent = 0;

                StopRefreshingAvailableCamerasList(); // to prevent a parallel operation that we don't need during fw updates.
                this.StopThreads();
                ManifestReader reader = new ManifestReader();
                    string manifestContent = Engine.RemoteCommand_QMANIFEST(_manifestFileContents, QManifestCommand.ManifestMode.SaveManifestCopy); //this is now a save command - in typical use, we'd use the file on the server

                    List<ManifestReader.SWModule> lSWModules = reader.ReadSWModules(manifestContent);
                    // With no modules, the reboot and uploads are skipped and STARTUPDATE is sent
                    // straight away.
                    if ((lSWModules != null) && (lSWModules.Count > 0))
                    {
                        Engine.RemoteCommand_REBOOT(); //and because we need the engine to still be connected to post changes of flash
                        Thread.Sleep(10000); //let it go through the reboot cycle
                        int reopenAttempts = 500;
                        // REBOOT closed the port, so IsOpen reads false here until a
                        // ReopenConnection succeeds. reopenAttempts is tested before it is
                        // decremented, so the IOException comes after 500 failed reopen attempts.
                        while (!Engine.ComboTool_SerialPort.IsOpen)
                        {//it might take more, wait for the serial port to become live again - up to 500 tries a second apart, then the update fails
                            if (reopenAttempts-- == 0)
                            {
                                throw new System.IO.IOException("The tool did not reopen its serial port after the reboot");
                            }
                            Thread.Sleep(1000);
                            try
                            {
                                Engine.ReopenConnection();
                            }
                            catch
                            { }
                        }
                        Thread.Sleep(5000); //the serial port becomes reconnected to the engine before the engine is ready - because it's still rebooting

                        _totalBytesToTransfer = 0;
                        _totalBytesTransferred = 0;

                        // Sizes are summed in a first pass over all files, so ProgressPercent has
                        // its full denominator before the first upload; a file missing from the
                        // zip adds 0.
                        using (ZipFile unzippedPackage = new ZipFile(_zipFilename))
                        {
                            foreach (ManifestReader.SWModule module in lSWModules)
                            {
                                foreach (ManifestReader.ModuleFileInfo fileInfo in module.files)
                                {
                                    _totalBytesToTransfer += GetFileSizeFromZip(unzippedPackage, fileInfo.name);
                                }
                            }


                            foreach (ManifestReader.SWModule module in lSWModules)
                            {

                                //loop can include multiple files for a module 
                                //(never noticed any with more than one - but could be)
                                foreach (ManifestReader.ModuleFileInfo fileInfo in module.files)
                                {
                                    byte[] buffer = GetFileContentsFromZip(unzippedPackage, fileInfo.name); //NOTE THE MISSING '/' - starting with a forward slash for the fw always fails

                                    ExecutePutFile(buffer, fileInfo.targetfilename, Engine.ComboTool_SerialPort);

                                    System.Threading.Thread.Sleep(1000);

                                    // Progress counts a file only after its upload has returned
                                    // and the 1 s pause has elapsed; the callback is raised once
                                    // per file.
                                    _totalBytesTransferred += buffer.Length;
                                    if (this.UploaderProgressChanged != null)
                                    {
                                        //hook up the progress form's update
                                        this.UploaderProgressChanged(this, new EventArgs());
                                    }
                                } //there can be more than one file per component
                            }
                        }
                    }

                    // STARTUPDATE closes the port and drops the engine's helper, so the engine's
                    // next command reopens the port.
                    Engine.RemoteCommand_STARTUPDATE();
            }

            catch (Exception)
            {
                MessageBox.Show(LanguageLookup.GetString("MESSAGE_FAILED_TO_UPLOAD_FIRMWARE"),
                    LanguageLookup.GetString("CAMERA_FIRMWARE"), MessageBoxButtons.OK, MessageBoxIcon.Warning, MessageBoxDefaultButton.Button1, MessageBoxOptions.DefaultDesktopOnly);
                flashSucceeded = false;
            }

            // The 20 s wait runs after success and failure alike, before the outcome is reported.
            Thread.Sleep(20000);

            if (UploadFinished != null)
            {
                UploadFinished(null, new UpdateCompleteEventArgs(flashSucceeded));
            }

            // Clearing the stop flag before RegisterEngines lets the new scanning thread's loop
            // run; StopThreads had cleared the thread field, so a new thread is created.
            _stopRequested = false;
            RegisterEngines();
        }

        /// <summary>
        /// Finds the first entry whose name equals the requested one, ignoring case (fw/App.bin
        /// matches FW/APP.BIN), extracts it into memory and copies UncompressedSize bytes out.
        /// Returns null when no entry matches or any step throws.
        /// </summary>
        private static byte[] GetFileContentsFromZip(ZipFile package, string absoluteAddressWithinZip)
        {
            byte[] fileContent = null;
            try
            {
                foreach (ZipEntry pkgFile in package.Entries)
                {
                    if (pkgFile != null && pkgFile.FileName.ToUpper().CompareTo(absoluteAddressWithinZip.ToUpper()) == 0)
                    {
                        // Read file bytes into the result array
                        using (MemoryStream dataStream = new MemoryStream())
                        {
                            pkgFile.Extract(dataStream);
                            dataStream.Seek(0, System.IO.SeekOrigin.Begin);

                            fileContent = new byte[pkgFile.UncompressedSize];
                            dataStream.Read(fileContent, 0, (int)pkgFile.UncompressedSize);
                        }

                        break;
                    }
                }
            }
            catch (Exception)
            {
                fileContent = null;
            }
            return fileContent;
        }

        /// <summary>
        /// Uses the same name match as GetFileContentsFromZip and returns the uncompressed size, or
        /// 0 when no entry matches or an exception occurs.
        /// </summary>
        private static long GetFileSizeFromZip(ZipFile package, string absoluteAddressWithinZip)
        {
            long fileSize = 0;
            try
            {
                foreach (ZipEntry pkgFile in package.Entries)
                {
                    if (pkgFile != null && pkgFile.FileName.ToUpper().CompareTo(absoluteAddressWithinZip.ToUpper()) == 0)
                    {
                        fileSize = pkgFile.UncompressedSize;
                        break;
                    }
                }
            }
            catch (Exception)
            {
                fileSize = 0;
            }
            return fileSize;
        }

        public static void ReportProgress(int value)
        {
            string entry = "[" + DateTime.Now.Ticks.ToString() + "] ";
        }

        //this is ported from UpdateFirmware utility, though modified with a loop timer
        private static void ExecutePutFile(byte[] sourceData, string destPath, SerialPortHelper serialIO)
        {
            // Starts the upload through PutFileExecutor with a fixed 5119 argument and a fresh
            // token source. That source is kept in the static _cts, replacing any earlier one.
            PutFileExecutor theExecutor = new PutFileExecutor(serialIO);
            _cts = new CancellationTokenSource();
            long timeBefore = DateTime.Now.Ticks;
            Task<int> putOperation = theExecutor.UploadAsync(sourceData, destPath, null, 5119, _cts.Token);
            putOperation.ContinueWith(t =>
            {
                if (t.Result != -1)
                {
                    long timeAfter = DateTime.Now.Ticks;
                    TimeSpan totaltime = new TimeSpan(timeAfter - timeBefore);
                    StringBuilder timeStr = new StringBuilder();
                    timeStr.Append(t.Result.ToString() + " bytes transferred in ");
                    if (totaltime.Hours > 0)
                        timeStr.Append(totaltime.Hours.ToString() + "h");
                    if (totaltime.Minutes > 0)
                        timeStr.Append(totaltime.Minutes.ToString() + "m");
                    if (totaltime.Seconds > 0)
                        timeStr.Append(totaltime.Seconds.ToString() + "s");
                    if (totaltime.Milliseconds > 0)
                        timeStr.Append(totaltime.Milliseconds.ToString() + "msec");
                    if (totaltime.TotalSeconds > 0)
                    {
                        timeStr.Append(" (" + (t.Result / totaltime.TotalSeconds).ToString() + " bytes / second)");
                    }
                }
            });
            // Polls once a second for up to 5000 checks, about 83 minutes, before cancelling; a
            // finished upload ends the wait at the next check.
            for (int maxTime = 5000; !putOperation.IsCompleted && maxTime > 0; maxTime--)
            {
                System.Threading.Thread.Sleep(1000);
            }
            if (!putOperation.IsCompleted)
            {
                _cts.Cancel();
                // the upload stops after the chunk it is sending; its result is read once it has
                while (!putOperation.IsCompleted)
                {
                    System.Threading.Thread.Sleep(100);
                }
            }
            // a refused, failed or cancelled upload fails the update (a faulted one throws from Result)
            if (putOperation.Result == -1)
            {
                // A -1 result becomes an IOException, which StartFirmwareUpdateProcess reports as
                // a failed flash.
                throw new System.IO.IOException("Upload of " + destPath + " failed");
            }
        }

        /// <summary>
        /// Shared by all calls; each ExecutePutFile replaces it, so only the latest upload can be
        /// cancelled through it.
        /// </summary>
        private static CancellationTokenSource _cts;
    }
}
