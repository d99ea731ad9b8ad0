/*
 * Connects the application to a thermal camera that appears as a media device, and adds a toolbar
 * drop-down for bulk download, download-and-delete, delete and firmware update. One static
 * EngineManager tracks the camera. Its connection events drive the toolbar icon, the cached
 * firmware status and the CameraConnected and CameraDisconnected events. CheckForFirmwareUpdates
 * fetches a per-model manifest and firmware zip from a server prefix read from a local file;
 * FirmwareUpdateFound then lets the host open the update dialog on its own thread. SD card work
 * runs in two phases: ProcessRecursiveAction counts files and asks the user, then SDCardWorker
 * downloads or deletes on a background thread under MediaDevicesUtilities.LockObject and a
 * watchdog timer, and writes an XML log that is rendered to HTML.
 */
using System.Diagnostics.CodeAnalysis;
using System;
using System.Net;
using System.Text;
using System.Drawing;
using System.Threading;
using System.Reflection;
using System.Windows.Forms;
using System.Xml;
using System.Xml.Xsl;
using System.Timers;
using System.IO;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Text.RegularExpressions;

using Ionic.Zip;

using Timer = System.Timers.Timer;

using MediaDevices;
using PortableDevices;

using Selmetra.Thermography.IRAccess.Utilities;
using Selmetra.Thermography.IRAccess.Language;
using Selmetra.Thermography.IRAccess;

using Selmetra.Thermography.SmartView.Components;
using ProgressDialog = Selmetra.Thermography.SmartView.ComboToolPlugIn.ProgressDialog;

namespace Selmetra.Thermography.SmartView.PTIToolPlugin
{
    public class PTIToolPlugin : IImageLoaderPlugIn, ICameraConnection, IDisposable
    {
        /// <summary>
        /// Selects what TraverseSDFoldersRecursively does with each file. Enumerate only counts
        /// files; ProcessRecursiveAction uses that count to size the progress dialog before the
        /// real pass.
        /// </summary>
        private enum RecursiveAction { Download, Delete, DownloadThenDelete, Enumerate };

        /// <summary>
        /// Never reassigned in this class, so RomulusCameraFamily always reports true.
        /// </summary>
        private bool _romulusCameraFamily = true;

        public bool RomulusCameraFamily
        {
            get
            {
                return _romulusCameraFamily;
            }
        }

        #region Language Members

        /// <summary>
        /// Static, so every instance of the plugin shares this one EngineManager. StopThreads
        /// called from Dispose or Unload on any instance therefore stops it for all of them.
        /// </summary>
        private static readonly EngineManager Manager = new EngineManager();

        private const Boolean AllowRadioActivation = false;

        /// <summary>
        /// Loaded from the embedded resource by FirmwareUpdateConstructor. It stays null if the
        /// resource is missing or unreadable, and ToolbarImage then returns null.
        /// </summary>
        private Icon cameraConnectedImage = null;
        /// <summary>
        /// Lines of the local location file, read once and cached by FindFirmwareUpdateLocations.
        /// Only element 0 is used: it is a prefix to which a model-specific file name is appended
        /// with no separator, so that line must end with its own path separator.
        /// </summary>
        private string[] firmwareUpdateLocations;

        /// <summary>
        /// Runs the firmware check. CheckForFirmwareUpdates joins it, and Dispose aborts it if it
        /// is still alive.
        /// </summary>
        private Thread checkForUpdateThread = null;
        /// <summary>
        /// Created once and reused, so the SelectedPath from the previous run is still set when the
        /// dialog is shown again.
        /// </summary>
        private readonly FolderBrowserDialog folderBrowser = new FolderBrowserDialog { Description = LanguageLookup.GetString("MESSAGE_SELECT_A_FOLDER_TO_DOWNLOAD_IMAGES_INTO") };

        /// <summary>
        /// One progress dialog shared by both phases. ProcessRecursiveAction shows it on the
        /// calling thread; SDCardWorker hides it from the background thread through HideThreadSafe.
        /// Its CancelClicked event is hooked once in FirmwareUpdateConstructor.
        /// </summary>
        private readonly ProgressDialog progressDialog = new ProgressDialog();
        /// <summary>
        /// Re-entry guard for the check-thread body: a check that starts while another is running
        /// returns at once. It is a plain bool, not a lock.
        /// </summary>
        private bool checkingForFirmware = false;

        private bool disposed = false;

        /// <summary>
        /// Upper-case extensions. IsRecognizedImageFilename compares them with upper-cased file
        /// names, so matching ignores case.
        /// </summary>
        private static string[] _fileExtensions = new string[] { ".IS2", ".IS3", ".AVI", ".JPG", ".BMP" };
        private ContextMenu contextMenu = null;
        /// <summary>
        /// Watchdog for the SD card worker. Interval is in milliseconds, so 240000 is four minutes.
        /// When it elapses, SDBackgroundWorkerTimeOutTimerElapsed aborts the worker. Its Enabled
        /// state also decides what CameraCommunicationInProgress reports once a worker thread
        /// exists.
        /// </summary>
        private readonly Timer timeoutTimer = new Timer
        {
            Interval = 240000,
            Enabled = false
        };
        /// <summary>
        /// Owns the firmware update dialog while it is shown. IsUpdateFirmwareFormOpen and
        /// ShowFirmwareUpdateDialog test whether this thread is alive.
        /// </summary>
        private Thread firmwareUpdateThread = null;
        private Thread enableCnxThread = null;
        /// <summary>
        /// Runs SDCardWorker. Once this thread has been created, CameraCommunicationInProgress
        /// takes its value from the timer instead of the stored flag.
        /// </summary>
        private Thread sdCardThread = null;
        private byte[][] languageFiles;
        /// <summary>
        /// Path of the temporary firmware zip downloaded by RetrieveFirmwareBinaries. It is handed
        /// to the update form and deleted in Dispose, and it is empty when no download succeeded.
        /// </summary>
        private string _firmwareZipFile = string.Empty;
        private string _manifestFile = string.Empty;

        /// <summary>
        /// Set by CnxUpdateInProgressEventHandler. UpdateFirmwareClick refuses to start while it is
        /// true.
        /// </summary>
        private bool cnxUpdateInProgress = false;
        /// <summary>
        /// Mirrors the update form's progress events. While it is true, EnableToolMenu keeps the
        /// update item disabled and EnableWifiClick does nothing.
        /// </summary>
        private bool firmwareUpdateInProgress = false;

        /// <summary>
        /// Passed as the folder-name regular expression to TraverseSDFoldersRecursively.
        /// Regex.Match is unanchored, so any second-level folder whose name contains this text is
        /// searched.
        /// </summary>
        private const string DCIM = "DCIM";
        /// <summary>
        /// Log file name written into the chosen host folder. A log already there is loaded and
        /// extended rather than replaced.
        /// </summary>
        private const string SD_CARD_DOWNLOAD_LOG_XML_FILE = "SDCardDownloadLog.xml";
        /// <summary>
        /// Compared with Marshal.GetHRForException results. On a match, the log, stylesheet and
        /// report writers retry under a name from GetUniqueFileName instead of failing.
        /// </summary>
        private const int HRESULT_FILE_LOCKED = -2147024864;
        /// <summary>
        /// SDCardWorker compares an exception's Message with this text to choose the delete-failure
        /// wording.
        /// </summary>
        private const string SD_CARD_FILE_DELETE_FAILED = "SD Card File Delete Failed";

        /// <summary>
        /// Text of the model's firmware manifest as fetched by CheckForFirmwareUpdates.
        /// UpdateAvailable passes it to the engine to decide whether an update is needed.
        /// </summary>
        public String ManifestFile
        {
            get
            {
                return _manifestFile;
            }
            set
            {
                _manifestFile = value;
            }
        }

        string spiFile = string.Empty;
        string radioFile = string.Empty;

        #endregion

        #region Construction/Destruction
        /// <summary>
        /// The default constructor for the PTIToolPlugin...
        /// </summary>
        public PTIToolPlugin()
        {
            FirmwareUpdateConstructor();
        }

        /// <summary>
        /// Loads the toolbar icon from the embedded resource and wires the progress dialog's cancel
        /// handler and the watchdog's elapse handler. The constructor is its only caller, so each
        /// handler is attached once per instance.
        /// </summary>
        private void FirmwareUpdateConstructor()
        {
            try
            {
                using (Stream iconStream = GetType().Assembly.GetManifestResourceStream("Selmetra.Thermography.SmartView.PTIToolPlugin.CameraConnected.ico"))
                {
                    if (iconStream != null)
                    {
                        cameraConnectedImage = new Icon(iconStream);
                        iconStream.Dispose();
                    }
                }
            }
            catch { }

            progressDialog.CancelClicked += CancelClicked;
            timeoutTimer.Elapsed += SDBackgroundWorkerTimeOutTimerElapsed;
        }

        public void Dispose()
        {
            Dispose(true);
        }

        /// <summary>
        /// Stops the check and SD card threads, deletes the downloaded firmware zip and stops the
        /// shared manager's threads. The disposed flag turns any later call into a no-op. Both the
        /// public Dispose and the finalizer take this same path, whatever the value of disposing.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (!disposed)
            {
                if (checkForUpdateThread != null && checkForUpdateThread.IsAlive)
                {
                    checkForUpdateThread.Abort();
                }

                if (sdCardThread != null && sdCardThread.IsAlive)
                {
                    // Abort raises ThreadAbortException inside SDCardWorker; its handler and
                    // finally block stop the timer and hide the progress dialog.
                    sdCardThread.Abort();
                }

                // With no download, _firmwareZipFile is empty. File.Exists returns false for an
                // empty path, so DeleteFile attempts nothing.
                DeleteFile(_firmwareZipFile);

                if (Manager != null)
                {
                    Manager.StopThreads();
                }

                disposed = true;
            }
        }

        ~PTIToolPlugin()
        {
            Dispose(false);
        }
        #endregion

        #region Universal Firmware update methods, properties, and events

        /// <summary>
        /// Set once the manifest request has been made, whether or not it returned data.
        /// UpdateAvailable reports false until then.
        /// </summary>
        private bool _latestFirmwareRevsFound = false;
        /// <summary>
        /// Set only after the firmware zip has been downloaded; EnableToolMenu needs it, together
        /// with UpdateAvailable, before enabling the update item. Every connection change clears
        /// it.
        /// </summary>
        private bool _latestFirmwareRevsDownloaded = false;
        /// <summary>
        /// Replaced by a new form on the dialog thread in ShowFirmwareUpdateDialog. Unload closes
        /// it, disposes it and sets it to null.
        /// </summary>
        private FirmwareUpdateForm updateForm = new FirmwareUpdateForm();

        /// <summary>
        /// When true, EnableToolMenu keeps the update item disabled even if an update is available
        /// and downloaded.
        /// </summary>
        private Boolean _preventFirmwareUpdates = false;

        public Boolean PreventFirmwareUpdates
        {
            get
            {
                return _preventFirmwareUpdates;
            }
            set
            {
                _preventFirmwareUpdates = value;
            }
        }

        /// <summary>
        /// The dialog thread's ShowDialog call blocks until the form closes, so the thread being
        /// alive tracks the form being open.
        /// </summary>
        private bool IsUpdateFirmwareFormOpen
        {
            get
            {
                return firmwareUpdateThread != null && firmwareUpdateThread.IsAlive && updateForm != null;
            }
        }

        /// <summary>
        /// Runs the whole check on a separate thread with the UI culture applied, then joins it, so
        /// the caller blocks until the check ends. The steps are: quit if a check is already
        /// running or no engine exists; quit if this serial's update was declined; pick the model's
        /// manifest by serial pattern and download it. Then, when the engine reports an update and
        /// the camera is connected over WinUSB, it downloads the firmware zip and raises
        /// FirmwareUpdateFound.
        /// </summary>
        public void CheckForFirmwareUpdates()
        {
            checkForUpdateThread = new Thread(() =>
            {
                if (checkingForFirmware)
                {
                    return;
                }

                try
                {
                    checkingForFirmware = true;

                    // Without an engine there is no serial to choose a manifest from.
                    if (Manager.Engine == null)
                    {
                        return;
                    }

                    string deviceId = string.Empty;

                    try
                    {
                        // Any failure reading the serial leaves deviceId empty. An empty id
                        // matches none of the patterns and selects the unrecognized-model
                        // manifest.
                        deviceId = Manager.Engine.DeviceSerialNumber.ToUpperInvariant();
                    }
                    catch { }

                    // Do nothing if the user has declined the update.
                    if (!string.IsNullOrEmpty(deviceId) && Manager.FirmwareUpdateDeclined.ContainsKey(deviceId) && Manager.FirmwareUpdateDeclined[deviceId])
                    {
                        return;
                    }

                    // Reads the server prefix from the local file on first use. Without it the
                    // check ends silently.
                    if (!FindFirmwareUpdateLocations())
                    {
                        return;
                    }

                    string fileLocation = firmwareUpdateLocations[0];
                    // The first pattern is a narrower form of the second: any serial it matches
                    // also matches the second. The if-chain below must therefore test it first, or
                    // those serials would get the general manifest.
                    Regex regex = new Regex(@".*PT.120HT.*");

                    // try the general regEx
                    Regex regex2 = new Regex(@".*PT.120.*");
                    Regex regex20 = new Regex(@".*T.S20\+.*");
                    Regex regex55 = new Regex(@".*T.S55\+.*");
                    Regex regex75 = new Regex(@".*T.S75\+.*");

                    bool HT = regex.Match(deviceId).Success;
                    bool normal = regex2.Match(deviceId).Success;
                    bool TiS20Plus = regex20.Match(deviceId).Success;
                    bool TiS55Plus = regex55.Match(deviceId).Success;
                    bool TiS75Plus = regex75.Match(deviceId).Success;

                    // Only the first matching branch applies. An unmatched serial still requests a
                    // fallback manifest, so a download is attempted for every connected model.
                    if (HT)
                    {
                        fileLocation += "PTi120HT_FW.txt";
                    }
                    else if (normal)
                    {
                        fileLocation += "PTi120FW.xml";
                    }
                    else if (TiS20Plus)
                    {
                        fileLocation += "TiS20_Plus_FW.xml";
                    }
                    else if (TiS55Plus)
                    {
                        fileLocation += "TiS55_Plus_FW.xml";
                    }
                    else if (TiS75Plus)
                    {
                        fileLocation += "TiS75_Plus_FW.xml";
                    }
                    else
                    {
                        fileLocation += "UnrecognizedModel.xml";
                    }

                    // Returns null on any download failure. _manifestFile then keeps whatever text
                    // it held before, and the check still counts as done.
                    byte[] byteStream = GetDataFileFromServer(fileLocation);

                    if (byteStream != null)
                    {
                        TextReader tsr = new StreamReader(new MemoryStream(byteStream));
                        _manifestFile = tsr.ReadToEnd();
                    }

                    // Marked as found before the update test, so that UpdateAvailable actually
                    // consults the engine instead of returning false.
                    _latestFirmwareRevsFound = true;
                    EnableToolMenu();

                    // UpdateAvailable caches its answer in dbUpdateAvailable, so this test and the
                    // later one return the same value until ClearCameraStatusData resets it.
                    if (UpdateAvailable)
                    {
                        // Binaries are fetched only for a camera connected over WinUSB. Otherwise
                        // the manifest stays loaded but no zip is downloaded.
                        if (Manager.State != EngineState.ENGINE_CONNECTED_WINUSB)
                        {
                            return;
                        }

                        if (!RetrieveFirmwareBinaries())
                        {
                            return;
                        }

                        _latestFirmwareRevsDownloaded = true;
                        EnableToolMenu();

                        // Subscribers are expected to call ShowFirmwareUpdateDialog, as the
                        // summary on that method describes. The event carries null arguments.
                        if (UpdateAvailable && FirmwareUpdateFound != null)
                        {
                            FirmwareUpdateFound(this, null);
                        }
                    }
                }
                finally
                {
                    // Cleared in finally so that every early return above still allows the next
                    // check.
                    checkingForFirmware = false;
                }
            });

            // Applies the current UI culture to the worker thread, so LanguageLookup strings and
            // any message box it shows come out in the user's language.
            LanguageLookup.SetCultureForThread(LanguageLookup.CurrentUICulture, checkForUpdateThread);

            checkForUpdateThread.Name = "PTIToolPlugin.checkForUpdateThread";
            checkForUpdateThread.Start();
            checkForUpdateThread.Join();    // We do not want this method to finish until the thread that fetches firmware is done.
        }

        /// <summary>
        /// Reads the local location file once; later calls find the cached array and return true
        /// without touching the disk. If the file is absent it returns false without showing
        /// anything. If the file is empty or its first line is empty, it shows an error box. The
        /// path is relative, so it resolves against the process's current directory.
        /// </summary>
        private bool FindFirmwareUpdateLocations()
        {
            if (firmwareUpdateLocations == null)
            {
                if (!File.Exists("PTIToolFW.net"))
                {
                    return false;
                }

                firmwareUpdateLocations = File.ReadAllLines("PTIToolFW.net");

                if (firmwareUpdateLocations == null || firmwareUpdateLocations.Length == 0 || string.IsNullOrEmpty(firmwareUpdateLocations[0]))
                {
                    MessageBox.Show(LanguageLookup.GetString("MESSAGE_THE_ROMULUS_URL_FILE_IS_NOT_FORMATED_CORRECTLY"), LanguageLookup.GetString("STR_ERROR"), MessageBoxButtons.OK);
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// Chooses the firmware zip for the connected camera's serial, testing the patterns in the
        /// same order as the manifest selection. It downloads the zip into a temporary file and
        /// stores that path in _firmwareZipFile. Returns true only when a non-empty path came back.
        /// </summary>
        private bool RetrieveFirmwareBinaries()
        {
            if (!FindFirmwareUpdateLocations())
            {
                return false;
            }

            string deviceId = string.Empty;

            try
            {
                // A failure here leaves deviceId empty, which falls through to the unknown-model
                // zip.
                deviceId = Manager.Engine.DeviceSerialNumber.ToUpper();
            }
            catch { }

            string fileLocation = firmwareUpdateLocations[0];
            Regex regex = new Regex(@".*PT.120HT.*");
            Regex regex2 = new Regex(@".*PT.120.*");
            Regex regex20 = new Regex(@".*[t,T].[s,S]20\+.*");
            Regex regex55 = new Regex(@".*T.S55\+.*");
            Regex regex75 = new Regex(@".*T.S75\+.*");

            bool HT = regex.Match(deviceId).Success;
            bool normal = regex2.Match(deviceId).Success;
            bool n20Plus = regex20.Match(deviceId).Success;
            bool n55Plus = regex55.Match(deviceId).Success;
            bool n75Plus = regex75.Match(deviceId).Success;

            if (HT)
            {
                fileLocation += "PTi120HT_Firmware.zip";
            }
            else if (normal)
            {
                fileLocation += "PTi120Firmware.zip";
            }
            else if (n20Plus)
            {
                fileLocation += "TiS20_Plus_FW.zip";
            }
            else if (n55Plus)
            {
                fileLocation += "TiS55_Plus_FW.zip";
            }
            else if (n75Plus)
            {
                fileLocation += "TiS75_Plus_FW.zip";
            }
            else
            {
                fileLocation += "UnknownModel.zip";
            }

            // GetFirmwareFilesFromServer already returns an empty path when the download fails.
            // This catch also covers Path.GetTempFileName, which that method calls outside its own
            // try.
            try
            {
                _firmwareZipFile = GetFirmwareFilesFromServer(fileLocation);
            }
            catch
            {
                _firmwareZipFile = string.Empty;
            }

            return !string.IsNullOrEmpty(_firmwareZipFile);
        }

        /// <summary>
        /// Reads Product, then Version, then the major, middle and minor children, in that exact
        /// element order, with DTD processing prohibited. Any read or parse error is caught, and
        /// the dictionary is cleared before it is returned.
        /// </summary>
        private static Dictionary<string, string> GetVersionFromServer(string address)
        {
            Dictionary<string, string> Versions = new Dictionary<string, string>();

            try
            {
                XmlTextReader XReader = new XmlTextReader(address)
                {
                    WhitespaceHandling = WhitespaceHandling.Significant,
                    DtdProcessing = DtdProcessing.Prohibit
                };

                XReader.MoveToContent();

                XReader.ReadStartElement("Product");
                XReader.ReadStartElement("Version");

                short fileMajorVersion = short.Parse(XReader.ReadElementString("major"));
                short fileMiddleVersion = short.Parse(XReader.ReadElementString("middle"));
                short fileMinorVersion = short.Parse(XReader.ReadElementString("minor"));
            }
            catch (Exception)
            {
                Versions.Clear();
            }

            return Versions;
        }

        /// <summary>
        /// Extracts one zip entry into a new temporary file and returns that file's path. If the
        /// entry is not found, GetFileContentsFromZip returns null and File.WriteAllBytes throws on
        /// the null array. The catch then deletes the temporary file and returns an empty string.
        /// </summary>
        private static string GetFileFromZip(ZipFile package, string absoluteAddressWithinZip)
        {
            string filename = Path.GetTempFileName();
            try
            {
                byte[] data = GetFileContentsFromZip(package, absoluteAddressWithinZip);
                File.WriteAllBytes(filename, data);
            }
            catch (Exception)
            {
                try
                {
                    File.Delete(filename);
                }
                catch { }

                filename = string.Empty;
            }

            return filename;
        }

        /// <summary>
        /// Finds an entry by comparing upper-cased names, so the lookup ignores case, and copies
        /// its uncompressed bytes into a new array. Every entry is checked, so if several names
        /// match, the last one's bytes are returned. No match, or any extraction error, gives null.
        /// </summary>
        private static byte[] GetFileContentsFromZip(ZipFile package, string absoluteAddressWithinZip)
        {
            byte[] data = null;

            try
            {
                foreach (ZipEntry entry in package.Entries)
                {
                    string addressUpper;

                    String entryNameUpper = entry.FileName.ToUpper();
                    addressUpper = absoluteAddressWithinZip.ToUpper();
                    Int32 comp = entryNameUpper.CompareTo(addressUpper);
                    if ((null != entry) && (comp == 0))
                    {
                        using (MemoryStream memStream = new MemoryStream())
                        {
                            entry.Extract(memStream);
                            // Rewinds after Extract so the following Read copies from the first
                            // byte.
                            memStream.Seek(0, SeekOrigin.Begin);
                            data = new byte[entry.UncompressedSize];
                            memStream.Read(data, 0, (int)entry.UncompressedSize);
                        }
                    }
                }
            }
            catch (Exception)
            {
                data = null;
            }

            return data;
        }

        /// <summary>
        /// Path.GetTempFileName already creates an empty file at the returned path. On download
        /// failure that file is deleted and an empty string is returned, which callers treat as no
        /// download.
        /// </summary>
        private static string GetFirmwareFilesFromServer(string address)
        {
            System.Net.WebClient wget = new System.Net.WebClient();
            string filename = Path.GetTempFileName();

            try
            {
                wget.DownloadFile(address, filename);
            }
            catch
            {
                try
                {
                    File.Delete(filename);
                }
                catch { }

                filename = string.Empty;
            }

            return filename;
        }

        /// <summary>
        /// Returns the whole response body, or null on any failure.
        /// </summary>
        private static byte[] GetDataFileFromServer(string address)
        {
            byte[] data = null;
            System.Net.WebClient wget = new System.Net.WebClient();

            try
            {
                data = wget.DownloadData(address);
            }
            catch { }

            return data;
        }

        public event EventHandler FirmwareUpdateFound;

        private void FirmwareUpdateFormClosed(object sender, EventArgs e)
        {
            // The dialog runs on its own thread: the camera is free and polling resumes once it closes.
            CameraCommunicationInProgress = false;
            // Undoes the StopRefreshingAvailableCamerasList call that UpdateFirmwareClick made
            // before opening the dialog.
            Manager.StartRefreshingAvailableCamerasList();
            EnableToolMenu();
        }

        private void EnableCnxFormClosed(object sender, EventArgs e)
        {
            EnableToolMenu();
        }

        /// <summary>
        /// Records the update form's progress state so that EnableToolMenu can keep the update item
        /// disabled while an update runs.
        /// </summary>
        private void FirmwareUpdateInProgressEventHandler(object sender, UpdateEventArgs e)
        {
            firmwareUpdateInProgress = e.updateInProgress;
            EnableToolMenu();
        }

        /// <summary>
        /// Records the state, disables the update item directly while that update runs, and then
        /// refreshes the menu.
        /// </summary>
        private void CnxUpdateInProgressEventHandler(object sender, UpdateEventArgs e)
        {
            cnxUpdateInProgress = e.updateInProgress;
            updateFirmware.Enabled = !e.updateInProgress;
            EnableToolMenu();
        }

        /// <summary>
        /// Resets the cached update answer to unknown and forgets that binaries were downloaded, so
        /// the next UpdateAvailable read asks the engine again for whichever camera is present.
        /// _latestFirmwareRevsFound is left unchanged.
        /// </summary>
        private void ClearCameraStatusData()
        {
            dbUpdateAvailable = TriBool.Null;
            _latestFirmwareRevsDownloaded = false;
        }

        /// <summary>
        /// This property should be set after firmware update has determined the FirmaWare revisions available.
        /// It should be the case that if the Firmware Rev is newer for any of the firmware components then 
        /// this method should return true.  In all other cases it should return false.  It should not throw
        /// an exception, unless that is the only way to communicate the problem to the caller.
        /// </summary>
        /// <returns>True if a Firmware update should be done at this time.</returns>
        private bool UpdateAvailable
        {
            // Returns false until the manifest has been fetched. After that it returns the cached
            // answer if one exists; otherwise it asks the engine once with the manifest text and
            // caches the result. A camera not connected over WinUSB, a false engine answer or any
            // exception all cache False, and the value stays false until ClearCameraStatusData
            // runs.
            get
            {
                try
                {
                    if (!_latestFirmwareRevsFound)
                    {
                        dbUpdateAvailable = TriBool.Null;
                        return false;
                    }

                    if (!dbUpdateAvailable.IsNull)
                    {
                        return dbUpdateAvailable;
                    }

                    if (Manager != null && Manager.State == EngineState.ENGINE_CONNECTED_WINUSB && ManifestFile != null)
                    {
                        // The manifest must be handed to the engine before IsFirmwareUpdateNeeded
                        // is called, because the engine checks against it.
                        Manager.Engine.FirmwareManifestFile = ManifestFile;
                        if (Manager.Engine.IsFirmwareUpdateNeeded())
                        {
                            dbUpdateAvailable = TriBool.True;
                            return dbUpdateAvailable;
                        }
                    }
                }
                catch { }

                dbUpdateAvailable = TriBool.False;
                return false;
            }
        }

        /// <summary>
        /// Three-state cache: Null means not yet determined; True or False is the last answer.
        /// ClearCameraStatusData resets it to Null on each connection change.
        /// </summary>
        private TriBool dbUpdateAvailable = TriBool.Null;

        #endregion

        #region ICameraConnection Members

        /// <summary>
        /// Only a WinUSB connection counts as connected; every other manager state reports false.
        /// </summary>
        public bool IsCameraConnected()
        {
            if (Manager.State == EngineState.ENGINE_CONNECTED_WINUSB)
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Initiate firmareUpdateThread to process CameraManagement Updates
        /// </summary>
        public void StartFirmwareManager()
        {
            // Subscribing before the forced refresh means that any change the refresh causes
            // reaches ManagerConnectionChanged.
            Manager.ConnectionChanged += ManagerConnectionChanged;
            // The state is sampled before the refresh. Combined with the check below, only a
            // camera already seen before this call is announced directly.
            bool connected = IsCameraConnected();
            Manager.RefreshAvailableCamerasTimerEventProcessor(this, new EventArgs());
            // The manager announces changes only: a camera it found before this call is announced here.
            if (connected && IsCameraConnected())
            {
                ManagerConnectionChanged(this, EventArgs.Empty);
            }
        }

        /// <summary>
        /// Reacts only to two end states, WinUSB connected and not connected; other states are
        /// ignored. Both clear the cached firmware status first, so the next menu refresh
        /// recomputes it for whichever camera is now present.
        /// </summary>
        private void ManagerConnectionChanged(object sender, EventArgs e)
        {
            if (Manager.State == EngineState.ENGINE_CONNECTED_WINUSB)
            {
                ClearCameraStatusData();
                ShowIcon();
                if (CameraConnected != null)
                {
                    CameraConnected(this, null);
                }
            }
            else if (Manager.State == EngineState.NOT_CONNECTED)
            {
                ClearCameraStatusData();
                HideIcon();
                if (IsUpdateFirmwareFormOpen)
                {
                    // Closing the dialog raises Closed. Its handler clears the busy flag and
                    // restarts the manager's polling.
                    updateForm.Close();
                }

                if (CameraDisconnected != null)
                {
                    ClearCameraStatusData();
                    CameraDisconnected(this, null);
                }
            }
        }

        #region ICameraConnection Members

        /// <summary>
        /// Stops scanning, the manager's polling and its threads, aborts the dialog thread and
        /// releases the form. Returns true when all steps complete and false if any of them throws;
        /// the steps after a failure are skipped.
        /// </summary>
        public bool Unload()
        {
            try
            {
                CameraScanningActive = false;

                Manager.StopRefreshingAvailableCamerasList();
                Manager.StopThreads();

                if (firmwareUpdateThread != null)
                {
                    firmwareUpdateThread.Abort();
                }

                // Setting the form to null makes IsUpdateFirmwareFormOpen false, so
                // ShowFirmwareUpdateDialog builds a new form on its next call.
                if (updateForm != null)
                {
                    updateForm.Close();
                    updateForm.Dispose();
                    updateForm = null;
                }

                return true;
            }
            catch
            {
            }

            return false;
        }

        /// <summary>
        /// Only stored here; Unload sets it to false.
        /// </summary>
        private bool _cameraScanningActive = true;

        public bool CameraScanningActive
        {
            get
            {
                return _cameraScanningActive;
            }

            set
            {
                _cameraScanningActive = value;
            }
        }

        public event EventHandler CameraConnected;

        public event EventHandler CameraDisconnected;

        #endregion

        #region ICameraConnection Members

        /// <summary>
        /// In addition to calling the CheckForFirmwareUpdates() method, it is the responsibility of the EventHandlers
        /// for FirmwareUpdateFound (below), to show the UI Firmware Update dialog as follows:
        /// if (CameraConnection != null)
        /// {
        ///    CameraConnection.ShowFirmwareUpdateDialog();
        /// }
        /// </summary>
        public void ShowFirmwareUpdateDialog()
        {
            // If the dialog thread is still running, its form is brought forward instead of
            // opening a second one. If that fails, the reference is dropped, so the next call
            // takes the else branch and opens a new dialog.
            if ((null != firmwareUpdateThread) && (firmwareUpdateThread.IsAlive) && (null != updateForm))
            {
                try
                {
                    updateForm.BringToFrontThreadSafe();
                }
                catch
                {
                    updateForm = null;
                }
            }
            else
            {
                // The form is created on the new thread, so it belongs to that thread. ShowDialog
                // blocks this thread until the form closes, and the thread ends then.
                firmwareUpdateThread = new Thread(() =>
                {
                    updateForm = new FirmwareUpdateForm
                    {
                        Manager = Manager,
                        ZipFile = _firmwareZipFile
                    };
                    // Closed restores polling and the busy flag. The progress event keeps
                    // firmwareUpdateInProgress current for EnableToolMenu.
                    updateForm.Closed += FirmwareUpdateFormClosed;
                    updateForm.UpdateInProgressEventHandler += FirmwareUpdateInProgressEventHandler;
                    updateForm.ShowDialog();
                });
                LanguageLookup.SetCultureForThread(LanguageLookup.CurrentUICulture, firmwareUpdateThread);
                firmwareUpdateThread.Start();
            }
        }

        #endregion

        #region ICameraConnection Members

        /// <summary>
        /// Non-empty only while the toolbar button exists and is enabled.
        /// </summary>
        public string ToolTip
        {
            get
            {
                if (toolBarButton != null && toolBarButton.Enabled)
                {
                    return LanguageLookup.GetString("CAMERA_CONNECTED");
                }

                return "";
            }
        }

        public Icon ToolbarImage
        {
            get
            {
                return cameraConnectedImage;
            }
        }

        ToolBarButton toolBarButton;
        private MenuItem updateFirmware;
        private MenuItem deviceID;
        private MenuItem downloadAll;
        private MenuItem downloadAllAndDelete;
        private MenuItem deleteAll;
        private MenuItem restoreFactorySettings;
        private MenuItem radioEnableWifi;

        /// <summary>
        /// Write-only. Assigning the host's button turns it into a drop-down, stores ExecuteTool in
        /// its Tag, and builds the menu: the serial placeholder, the three SD card actions and the
        /// update item, which starts disabled. The icon is then shown or hidden to match the
        /// current connection.
        /// </summary>
        public ToolBarButton SetToolBarButton
        {
            set
            {
                toolBarButton = value;
                toolBarButton.Style = ToolBarButtonStyle.DropDownButton;
                toolBarButton.Text = "";
                toolBarButton.ToolTipText = ToolTip;
                toolBarButton.Tag = ExecuteTool;

                string menuItemText = string.Empty;

                MenuItem menuSeparator1 = new MenuItem("-");

                // Placeholder shown until EnableToolMenu replaces it with the engine's serial
                // number.
                menuItemText = "--not known--";
                deviceID = new MenuItem(menuItemText);

                menuItemText = LanguageLookup.GetString("DOWNLOAD_ALL");
                downloadAll = new MenuItem(menuItemText);
                downloadAll.Click += DownloadAllClick;

                menuItemText = LanguageLookup.GetString("DOWNLOAD_ALL_DELETE");
                downloadAllAndDelete = new MenuItem(menuItemText);
                downloadAllAndDelete.Click += DownloadAllAndDeleteClick;

                menuItemText = LanguageLookup.GetString("DELETE_ALL");
                deleteAll = new MenuItem(menuItemText);
                deleteAll.Click += DeleteAllClick;

                MenuItem menuSeparator2 = new MenuItem("-");

                menuItemText = LanguageLookup.GetString("UPDATE_FIRMWARE");
                updateFirmware = new MenuItem(menuItemText) { Enabled = false };
                updateFirmware.Click += UpdateFirmwareClick;

                // The array order is the order of the drop-down. A MenuItem whose text is "-" is
                // drawn by WinForms as a separator.
                MenuItem[] subMenuItems = new MenuItem[7] { deviceID, menuSeparator1, downloadAll, downloadAllAndDelete, deleteAll, menuSeparator2, updateFirmware };
                contextMenu = new ContextMenu(subMenuItems);

                // The items are re-evaluated each time the menu opens, which keeps their enabled
                // state current even when no event has fired since the last change.
                contextMenu.Popup += new EventHandler(contextMenu_Popup);
                toolBarButton.DropDownMenu = contextMenu;

                if (IsCameraConnected())
                {
                    ShowIcon();
                }
                else
                {
                    HideIcon();
                }
            }
        }

        /// <summary>
        /// The returned handler opens the drop-down when the button body itself is clicked.
        /// </summary>
        public EventHandler ExecuteTool
        {
            get
            {
                return ButtonClicked;
            }
        }

        void contextMenu_Popup(object sender, EventArgs e)
        {
            EnableToolMenu();
        }

        /// <summary>
        /// Acts only on a Control sender, and only after SetToolBarButton has built the menu. The
        /// menu is placed at the button's left edge, one button height down, so it appears just
        /// below the button.
        /// </summary>
        void ButtonClicked(object sender, EventArgs e)
        {
            if ((sender is Control) && (contextMenu != null))
            {
                EnableToolMenu();

                contextMenu.Show(toolBarButton.Parent, new Point(toolBarButton.Rectangle.X, toolBarButton.Rectangle.Height));
            }
        }

        /// <summary>
        /// Computes the menu state in one place, and returns at once until SetToolBarButton has
        /// built the items. The first time after a reset, reading UpdateAvailable here may make the
        /// engine compare firmware.
        /// </summary>
        private void EnableToolMenu()
        {
            if (deviceID == null)
            {
                return;
            }

            PTIToolEngine ptiEngine = Manager.Engine;

            if (ptiEngine != null && deviceID != null)
            {
                // The serial is rewritten on every call while an engine exists, so the first menu
                // line names the current camera.
                deviceID.Text = ptiEngine.DeviceSerialNumber;
            }

            // Reads the field, not the CameraCommunicationInProgress property, because the
            // property's getter itself calls this method.
            if (cameraCommunicationInProgress || this.IsUpdateFirmwareFormOpen)
            {
                downloadAll.Enabled = false;
                downloadAllAndDelete.Enabled = false;
                deleteAll.Enabled = false;
            }
            else
            {
                downloadAll.Enabled = true;
                downloadAllAndDelete.Enabled = true;
                deleteAll.Enabled = true;
            }

            if (cameraCommunicationInProgress || firmwareUpdateInProgress)
            {
                updateFirmware.Enabled = false;
            }
            else if (this.UpdateAvailable && _latestFirmwareRevsDownloaded && !this.PreventFirmwareUpdates)
            {
                updateFirmware.Enabled = true;
            }
            else
            {
                updateFirmware.Enabled = false;
            }
        }

        #endregion

        #region SD Card related
        /// <summary>
        /// Top-level entry function to process a specified action (e.g. download,
        /// download and delete) for all specified files on the camera.
        /// </summary>
        /// <param name="action">Specifies whether files should be downloaded or deleted.</param>
        private void ProcessRecursiveAction(RecursiveAction action)
        {
            // Set before the device is touched, so the menu stays disabled while the user is asked
            // questions. Every early return below, and the finally block, clears it again.
            CameraCommunicationInProgress = true;

            string hostFolder = string.Empty;
            MediaDevice device = null;
            Boolean connected = false;

            // The shared device lock keeps this counting pass from overlapping the worker and the
            // Wi-Fi code, which take the same lock.
            lock (MediaDevicesUtilities.LockObject)
            {
                device = Manager.Engine.PTITool_MediaDevice;
                if (device != null)
                {
                    try
                    {
                        int actionCounter = 0;

                        // Only a connection opened here is closed in finally, so a device that was
                        // already connected stays connected.
                        if (!device.IsConnected)
                        {
                            device.Connect();
                            connected = true;
                        }

                        // Counting pass: Enumerate increments actionCounter for every file found
                        // in the DCIM folders and changes nothing. inThread is false, so the
                        // progress dialog and timer are not used.
                        TraverseSDFoldersRecursively(device, RecursiveAction.Enumerate, DCIM, string.Empty, ref actionCounter, false, progressDialog, timeoutTimer, null, null);

                        // Check if any images exist on ssd card.
                        if (actionCounter <= 0)
                        {
                            string messageText = string.Empty;
                            String captionText = LanguageLookup.GetString("STR_ERROR");

                            // All three actions use the same message key. For any other action the
                            // text stays empty.
                            switch (action)
                            {
                                case RecursiveAction.Delete:    messageText = LanguageLookup.GetString("MESSAGE_THERE_ARE_NO_IMAGES_IN_THE_CAMERA"); break;
                                case RecursiveAction.Download:  messageText = LanguageLookup.GetString("MESSAGE_THERE_ARE_NO_IMAGES_IN_THE_CAMERA"); break;
                                case RecursiveAction.DownloadThenDelete: messageText = LanguageLookup.GetString("MESSAGE_THERE_ARE_NO_IMAGES_IN_THE_CAMERA"); break;
                            }

                            MessageBox.Show(messageText, captionText, MessageBoxButtons.OK, MessageBoxIcon.Information);
                            CameraCommunicationInProgress = false;
                            return;
                        }

                        // If we're going to delete files then ask if that's really what they mean
                        if (action == RecursiveAction.Delete)
                        {
                            String messageText = LanguageLookup.GetString("MESSAGE_ARE_YOU_SURE_YOU_WANT_TO_DELETE_ALL_IMAGES_FROM_THE_CAMERA");
                            String captionText = LanguageLookup.GetString("MESSAGE_DELETE_ALL");

                            // The default button is No (Button2), so pressing Enter cancels the
                            // deletion.
                            if (DialogResult.Yes != MessageBox.Show(messageText,
                                                                    captionText,
                                                                    MessageBoxButtons.YesNo,
                                                                    MessageBoxIcon.Question,
                                                                    MessageBoxDefaultButton.Button2))
                            {
                                CameraCommunicationInProgress = false;
                                return;
                            }
                        }
                        // Otherwise, we're going to download images.
                        else
                        {
                            // Download actions need a target folder. Delete leaves hostFolder
                            // empty, and the worker then writes no log.
                            hostFolder = CreateHostFolder();

                            // If the user hit OK but didn't specify a folder, ignore them.
                            if (string.IsNullOrEmpty(hostFolder))
                            {
                                CameraCommunicationInProgress = false;
                                return;
                            }
                        }

                        Cursor.Current = Cursors.WaitCursor;

                        switch (action)
                        {
                            case RecursiveAction.Delete: progressDialog.DescriptionText = LanguageLookup.GetString("MESSAGE_DELETING_OF_FILES"); break;
                            case RecursiveAction.Download: progressDialog.DescriptionText = LanguageLookup.GetString("MESSAGE_DOWNLOADING_OF_FILES"); break;
                            case RecursiveAction.DownloadThenDelete: progressDialog.DescriptionText = LanguageLookup.GetString("MESSAGE_DOWNLOADING_AND_DELETING_OF_FILES"); break;
                        }

                        progressDialog.CurrentProgressText = "";
                        // Total is the count from the counting pass; the worker's Counter updates
                        // run from 0 up to it.
                        progressDialog.Total = actionCounter;
                        progressDialog.Show();
                    }
                    finally
                    {
                        try
                        {
                            if (connected)
                            {
                                device.Disconnect();
                            }
                            // Cleared even when the job goes on. Once the worker and timer have
                            // started, the property getter reports busy from the timer's Enabled
                            // state.
                            CameraCommunicationInProgress = false;
                        }
                        catch { }
                    }
                }
            }

            // The worker is started after the lock is released, because it takes the same lock for
            // the real pass.
            try
            {
                sdCardThread = new Thread(() =>
                {
                    // cameraCommunicationInProgress is passed by reference, so the worker's
                    // finally clears this field directly, without going through the property or
                    // EnableToolMenu.
                    SDCardWorker(Manager.Engine.MediaDeviceID, action, hostFolder, progressDialog, timeoutTimer, ref cameraCommunicationInProgress);
                });
                LanguageLookup.SetCultureForThread(LanguageLookup.CurrentUICulture, sdCardThread);
                sdCardThread.Start();
            }
            catch (Exception e)
            {
                System.Diagnostics.Debug.WriteLine(e.Message);
            }

            // The watchdog starts only after the worker has been launched. While sdCardThread
            // exists, CameraCommunicationInProgress reads this timer's Enabled state.
            timeoutTimer.Enabled = true;
            timeoutTimer.Start();
        }

        /// <summary>
        /// Cancel aborts the worker outright, and the worker's finally still runs its cleanup. This
        /// handler also hides the dialog itself and asks the user to restart the camera.
        /// </summary>
        private void CancelClicked(object sender, EventArgs e)
        {
            timeoutTimer.Stop();

            if (sdCardThread != null)
            {
                try
                {
                    sdCardThread.Abort();
                }
                catch { }
            }

            progressDialog.HideThreadSafe();
            progressDialog.Counter = 0;

            string captionText = LanguageLookup.GetString("STR_ERROR");
            MessageBox.Show(LanguageLookup.GetString("MESSAGE_PLEASE_RESTART_CAMERA"), captionText, MessageBoxButtons.OK, MessageBoxIcon.Information);
        }

        /// <summary>
        /// System.Timers.Timer raises Elapsed on a thread-pool thread when no SynchronizingObject
        /// is set. Aborting the worker lets its ThreadAbortException handler and finally block
        /// clean up, and disabling the timer makes CameraCommunicationInProgress report idle.
        /// </summary>
        private void SDBackgroundWorkerTimeOutTimerElapsed(object sender, ElapsedEventArgs e)
        {
            sdCardThread.Abort();
            timeoutTimer.Stop();
            timeoutTimer.Enabled = false;

            string captionText = LanguageLookup.GetString("STR_ERROR");
            MessageBox.Show(LanguageLookup.GetString("MESSAGE_THERE_IS_A_PROBLEM_COMMUNICATING_WITH_THE_CAMERA") + Environment.NewLine + LanguageLookup.GetString("MESSAGE_PLEASE_RESTART_CAMERA"), captionText, MessageBoxButtons.OK, MessageBoxIcon.Information);
        }

        /// <summary>
        /// Background pass that does the real work. For downloads it loads or creates the XML log
        /// in hostFolder and opens a new Download entry; then, under the device lock, it connects,
        /// processes every file, and saves and displays the log. An abort only stops the timer,
        /// while other exceptions also show a message. In every case finally hides the progress
        /// dialog, resets its counter and clears the caller's busy flag through the ref parameter.
        /// </summary>
        private static void SDCardWorker(string deviceId, RecursiveAction action, string hostFolder, ProgressDialog progressDialog, Timer timeoutTimer, ref bool cameraCommunicationInProgressVariable)
        {
            try
            {
                XmlDocument xmlDoc = null;
                XmlElement filesNode = null;

                if ((action == RecursiveAction.Download) || (action == RecursiveAction.DownloadThenDelete))
                {
                    xmlDoc = LoadXMLLogInfo(hostFolder + SD_CARD_DOWNLOAD_LOG_XML_FILE);
                    // Convert.ToString formats the current local time with the thread's current
                    // culture.
                    filesNode = AppendDownloadInfoToLog(xmlDoc, Manager.Engine.DeviceSerialNumber, Convert.ToString(DateTime.Now));
                }

                int actionCounter = 0;

                lock (MediaDevicesUtilities.LockObject)
                {
                    MediaDevice device = Manager.Engine.PTITool_MediaDevice;
                    // Connects without checking, because the counting pass closed any connection
                    // it opened.
                    device.Connect();

                    TraverseSDFoldersRecursively(device, action, DCIM, hostFolder, ref actionCounter, true, progressDialog, timeoutTimer, xmlDoc, filesNode);

                    if ((action == RecursiveAction.Download) || (action == RecursiveAction.DownloadThenDelete))
                    {
                        SaveAndDisplayDownloadLog(xmlDoc, hostFolder);
                    }

                    device.Disconnect();
                }
            }
            catch (ThreadAbortException)
            {
                // Reached when Cancel or the watchdog aborts the thread. The runtime raises the
                // abort again after this block, but the finally below still runs.
                timeoutTimer.Stop();
                timeoutTimer.Enabled = false;
            }
            catch (Exception ex)
            {
                timeoutTimer.Stop();
                timeoutTimer.Enabled = false;

                string messageText = string.Empty;
                string captionText = LanguageLookup.GetString("STR_ERROR");

                // A message equal to SD_CARD_FILE_DELETE_FAILED selects the non-writable-media
                // wording. Every other exception is reported as lost USB communication for the
                // current action.
                if (ex.Message == SD_CARD_FILE_DELETE_FAILED)
                {
                    messageText = LanguageLookup.GetString("MESSAGE_UNABLE_TO_DELETE_IMAGES_FROM_THE_CAMERA");
                    messageText = messageText + Environment.NewLine + Environment.NewLine + LanguageLookup.GetString("MESSAGE_MEDIA_NON_WRITEABLE");
                }
                else
                {
                    switch (action)
                    {
                        case RecursiveAction.Delete: messageText = LanguageLookup.GetString("MESSAGE_UNABLE_TO_DELETE_IMAGES_FROM_THE_CAMERA"); break;
                        case RecursiveAction.Download: messageText = LanguageLookup.GetString("MESSAGE_UNABLE_TO_DOWNLOAD_IMAGES_FROM_THE_CAMERA"); break;
                        case RecursiveAction.DownloadThenDelete: messageText = LanguageLookup.GetString("MESSAGE_UNABLE_TO_DOWNLOAD_AND_THEN_DELETE_IMAGES_FROM_THE_CAMERA"); break;
                    }

                    messageText = messageText + Environment.NewLine + LanguageLookup.GetString("MESSAGE_LOST_USB_COMMUNICATION") + Environment.NewLine + LanguageLookup.GetString("MESSAGE_PLEASE_RESTART_CAMERA");
                }

                MessageBox.Show(messageText, captionText, MessageBoxButtons.OK, MessageBoxIcon.Information);
            }
            finally
            {
                timeoutTimer.Stop();
                timeoutTimer.Enabled = false;
                progressDialog.HideThreadSafe();
                progressDialog.Counter = 0;
                // Writes through to the plugin field that was passed by reference.
                cameraCommunicationInProgressVariable = false;
            }
        }

        /// <summary>
        /// Opens the existing log so that new downloads are appended to the same file. A missing
        /// file, or one locked by another process (matched by HRESULT), yields a fresh document
        /// with an XML declaration and an empty Downloads root. Any other failure, including
        /// malformed XML, returns null, and every later log step then does nothing.
        /// </summary>
        private static XmlDocument LoadXMLLogInfo(string filePath)
        {
            // With XmlResolver set to null, external references in the log file are not resolved
            // while loading.
            XmlDocument xmlDoc = new XmlDocument { XmlResolver = null };

            try
            {
                bool loaded = false;

                if (File.Exists(filePath))
                {
                    try
                    {
                        xmlDoc.Load(filePath);
                        loaded = true;
                    }
                    catch (IOException ioException)
                    {
                        if (Marshal.GetHRForException(ioException) != HRESULT_FILE_LOCKED)
                        {
                            throw;
                        }
                    }
                }

                if (!loaded)
                {
                    XmlDeclaration declaration = xmlDoc.CreateXmlDeclaration("1.0", "utf-8", null);
                    xmlDoc.AppendChild(declaration);
                    XmlElement downloadsNode = xmlDoc.CreateElement("Downloads");
                    xmlDoc.AppendChild(downloadsNode);
                }
            }
            catch
            {
                xmlDoc = null;
            }

            return xmlDoc;
        }

        /// <summary>
        /// Appends a Download element under the first Downloads element, holding SerialNumber,
        /// DownloadDate and an empty Files element, and returns Files for the per-file entries.
        /// Returns null when the document is null or has no Downloads element, which turns
        /// AppendFileInfoToLog into a no-op.
        /// </summary>
        private static XmlElement AppendDownloadInfoToLog(XmlDocument xmlDoc, string serialNo, string downloadDate)
        {
            XmlElement filesNode = null;

            if (xmlDoc != null)
            {
                XmlNodeList downloadsList = xmlDoc.GetElementsByTagName("Downloads");
                if (downloadsList.Count > 0)
                {
                    XmlElement downloadsNode = (XmlElement)downloadsList[0];

                    XmlElement downloadNode = xmlDoc.CreateElement("Download");
                    downloadsNode.AppendChild(downloadNode);

                    XmlElement serialNode = xmlDoc.CreateElement("SerialNumber");
                    serialNode.InnerText = serialNo;
                    downloadNode.AppendChild(serialNode);

                    XmlElement dateNode = xmlDoc.CreateElement("DownloadDate");
                    dateNode.InnerText = downloadDate;
                    downloadNode.AppendChild(dateNode);

                    filesNode = xmlDoc.CreateElement("Files");
                    downloadNode.AppendChild(filesNode);
                }
            }

            return filesNode;
        }

        /// <summary>
        /// Adds one File element with six children in a fixed order: SerialNumber, FileDate,
        /// Source, Target, FileSize, Status. Does nothing when either the document or the Files
        /// element is null.
        /// </summary>
        private static void AppendFileInfoToLog(XmlDocument xmlDoc, XmlElement filesNode, string serialNo, string fileDate, string source, string target, string fileSize, string status)
        {
            if (xmlDoc != null && filesNode != null)
            {
                XmlElement fileNode = xmlDoc.CreateElement("File");
                filesNode.AppendChild(fileNode);

                XmlElement serialNode = xmlDoc.CreateElement("SerialNumber");
                serialNode.InnerText = serialNo;
                fileNode.AppendChild(serialNode);

                XmlElement dateNode = xmlDoc.CreateElement("FileDate");
                dateNode.InnerText = fileDate;
                fileNode.AppendChild(dateNode);

                XmlElement sourceNode = xmlDoc.CreateElement("Source");
                sourceNode.InnerText = source;
                fileNode.AppendChild(sourceNode);

                XmlElement targetNode = xmlDoc.CreateElement("Target");
                targetNode.InnerText = target;
                fileNode.AppendChild(targetNode);

                XmlElement sizeNode = xmlDoc.CreateElement("FileSize");
                sizeNode.InnerText = fileSize;
                fileNode.AppendChild(sizeNode);

                XmlElement statusNode = xmlDoc.CreateElement("Status");
                statusNode.InnerText = status;
                fileNode.AppendChild(statusNode);
            }
        }

        /// <summary>
        /// Chains three outputs: it saves the XML, writes a localized stylesheet, and transforms
        /// them into HTML. It then opens the report with Process.Start, which passes the path to
        /// the shell's default handler. An empty name from any step stops the chain, and every
        /// exception is swallowed, so a failure here does not turn a finished download into an
        /// error.
        /// </summary>
        private static void SaveAndDisplayDownloadLog(XmlDocument xmlDoc, string hostFolder)
        {
            if (xmlDoc != null && !string.IsNullOrEmpty(hostFolder))
            {
                try
                {
                    string xmlFileName = SaveDownloadXMLLog(xmlDoc, hostFolder);
                    if (xmlFileName == string.Empty)
                    {
                        return;
                    }

                    string xsltFileName = TranslateDownloadXSLTFile(hostFolder);
                    if (xsltFileName == string.Empty)
                    {
                        return;
                    }

                    string htmlFileName = TranslateXSLTtoHTML(hostFolder, xmlFileName, xsltFileName);
                    if (htmlFileName == string.Empty)
                    {
                        return;
                    }

                    System.Diagnostics.Process.Start(hostFolder + htmlFileName);
                }
                catch { }
            }
        }

        /// <summary>
        /// Saves under the fixed log name. If that file is locked, GetUniqueFileName picks a
        /// numbered variant such as SDCardDownloadLog(2).xml. Returns the name relative to
        /// hostFolder, which the transform step needs.
        /// </summary>
        private static string SaveDownloadXMLLog(XmlDocument xmlDoc, string hostFolder)
        {
            if (xmlDoc == null || string.IsNullOrEmpty(hostFolder))
            {
                return string.Empty;
            }

            string fileName = SD_CARD_DOWNLOAD_LOG_XML_FILE;

            try
            {
                xmlDoc.Save(hostFolder + fileName);
            }
            catch (Exception ex)
            {
                if (Marshal.GetHRForException(ex) == HRESULT_FILE_LOCKED)
                {
                    fileName = GetUniqueFileName(hostFolder, fileName);
                    xmlDoc.Save(hostFolder + fileName);
                }
                else
                {
                    throw;
                }
            }

            return fileName;
        }

        /// <summary>
        /// Reads SDDownloadLogTemplate.xslt from the current directory and replaces each
        /// placeholder token with its localized string. Returns an empty string only when the
        /// template is missing; other errors propagate to SaveAndDisplayDownloadLog.
        /// </summary>
        private static string TranslateDownloadXSLTFile(string hostFolder)
        {
            if (string.IsNullOrEmpty(hostFolder))
            {
                return string.Empty;
            }

            string fileName = "SDDownloadLogTranslated.xslt";
            StringBuilder xslt;

            try
            {
                StreamReader reader = File.OpenText("SDDownloadLogTemplate.xslt");
                xslt = new StringBuilder(reader.ReadToEnd());
                reader.Close();
            }
            catch (FileNotFoundException)
            {
                return string.Empty;
            }

            string translated = string.Empty;

            translated = LanguageLookup.GetString("DOWNLOAD_LOG_TITLE");
            // None of these tokens is a prefix of another, so the order of replacement does not
            // matter. A new token that begins with an existing one would have to be replaced
            // before that shorter token.
            xslt.Replace("DOWNLOAD_LOG_TITLE", translated);
            translated = LanguageLookup.GetString("DOWNLOAD_LOG_H1");
            xslt.Replace("DOWNLOAD_LOG_H1", translated);
            translated = LanguageLookup.GetString("DOWNLOAD_LOG_DOWNLOAD_DATE");
            xslt.Replace("DOWNLOAD_LOG_DOWNLOAD_DATE", translated);
            translated = LanguageLookup.GetString("DOWNLOAD_LOG_SERIAL_NUMBER");
            xslt.Replace("DOWNLOAD_LOG_SERIAL_NUMBER", translated);
            translated = LanguageLookup.GetString("DOWNLOAD_LOG_FILE_DATE");
            xslt.Replace("DOWNLOAD_LOG_FILE_DATE", translated);
            translated = LanguageLookup.GetString("DOWNLOAD_LOG_SOURCE_FILENAME");
            xslt.Replace("DOWNLOAD_LOG_SOURCE_FILENAME", translated);
            translated = LanguageLookup.GetString("DOWNLOAD_LOG_TARGET_FILENAME");
            xslt.Replace("DOWNLOAD_LOG_TARGET_FILENAME", translated);
            translated = LanguageLookup.GetString("DOWNLOAD_LOG_FILE_SIZE");
            xslt.Replace("DOWNLOAD_LOG_FILE_SIZE", translated);
            translated = LanguageLookup.GetString("DOWNLOAD_LOG_DOWNLOAD_STATUS");
            xslt.Replace("DOWNLOAD_LOG_DOWNLOAD_STATUS", translated);

            try
            {
                // File.CreateText writes UTF-8, so the localized strings keep their characters.
                StreamWriter writer = File.CreateText(hostFolder + fileName);
                writer.Write(xslt.ToString());
                writer.Close();
            }
            catch (Exception ex)
            {
                if (Marshal.GetHRForException(ex) == HRESULT_FILE_LOCKED)
                {
                    fileName = GetUniqueFileName(hostFolder, fileName);
                    StreamWriter writer = File.CreateText(hostFolder + fileName);
                    writer.Write(xslt.ToString());
                    writer.Close();
                }
                else
                {
                    throw;
                }
            }

            return fileName;
        }

        /// <summary>
        /// Compiles the translated stylesheet and transforms the saved log into an HTML report in
        /// hostFolder, retrying under a numbered name if the report file is locked. It then deletes
        /// the translated stylesheet, which was only an intermediate file. Load sits outside the
        /// try, so a bad stylesheet throws to the caller.
        /// </summary>
        private static string TranslateXSLTtoHTML(string hostFolder, string xmlFileName, string xsltTranslatedFile)
        {
            if (string.IsNullOrEmpty(hostFolder) || string.IsNullOrEmpty(xmlFileName) || string.IsNullOrEmpty(xsltTranslatedFile))
            {
                return string.Empty;
            }

            string fileName = "SDDowloadLogReport.html";
            XslCompiledTransform transform = new XslCompiledTransform();
            transform.Load(hostFolder + xsltTranslatedFile);

            try
            {
                transform.Transform(hostFolder + xmlFileName, hostFolder + fileName);
            }
            catch (Exception ex)
            {
                if (Marshal.GetHRForException(ex) == HRESULT_FILE_LOCKED)
                {
                    fileName = GetUniqueFileName(hostFolder, fileName);
                    transform.Transform(hostFolder + xmlFileName, hostFolder + fileName);
                }
                else
                {
                    throw;
                }
            }

            File.Delete(hostFolder + xsltTranslatedFile);

            return fileName;
        }

        /// <summary>
        /// Opens a folder up in the Explorer to handle downloads of image data.
        /// It returns a string that reports the name of the host folder.
        /// </summary>
        /// <returns></returns>
        private string CreateHostFolder()
        {
            string folderName = string.Empty;

            // Cancel returns an empty string, and ProcessRecursiveAction then stops.
            if (DialogResult.OK != folderBrowser.ShowDialog())
            {
                return folderName;
            }

            string stringSeparator = folderBrowser.SelectedPath;
            char ch = Path.DirectorySeparatorChar;

            // A trailing separator is added because callers build paths by plain concatenation, as
            // in hostFolder + SD_CARD_DOWNLOAD_LOG_XML_FILE.
            folderName = stringSeparator + ch;

            return folderName;
        }

        /// <summary>
        /// Example: "ir_0001.is2" upper-cases to "IR_0001.IS2", which ends with ".IS2", so it is
        /// recognized. The loop stops at the first matching extension.
        /// </summary>
        private static bool IsRecognizedImageFilename(string filename)
        {
            bool found = false;

            foreach (string filter in _fileExtensions)
            {
                if (filename.ToUpperInvariant().EndsWith(filter))
                {
                    found = true;
                    break;
                }
            }

            return found;
        }

        /// <summary>
        /// Collects all files first, then acts on them. The search goes two levels below the device
        /// root: each top-level folder is listed, and its direct subfolders whose names match
        /// deviceFolderRegExp are searched with FindAllFiles; a null or empty pattern accepts every
        /// subfolder. actionCounter counts processed files, or every file for Enumerate. Exceptions
        /// from a download or delete are not caught here, so one failure ends the whole pass.
        /// </summary>
        private static void TraverseSDFoldersRecursively(MediaDevice device, RecursiveAction action, string deviceFolderRegExp, string hostFolder, ref int actionCounter, bool inThread, ProgressDialog progressDialog, Timer timeOutTimer, XmlDocument xmlDoc, XmlElement filesNode)
        {
            List<MediaFileInfo> listOfFiles = new List<MediaFileInfo>();

            MediaDirectoryInfo rootDir = device.GetRootDirectory();

            List<MediaDirectoryInfo> results = new List<MediaDirectoryInfo>();
            foreach (var currDir in rootDir.EnumerateDirectories())
            {
                results.Add(currDir);
            }

            foreach (MediaDirectoryInfo currentEntryFolder in results)
            {
                // Built once per top-level folder from the same pattern. Match is unanchored, so
                // "DCIM" also accepts a name such as "XDCIMY".
                Regex regExpFolder = null;
                if (!string.IsNullOrEmpty(deviceFolderRegExp))
                {
                    regExpFolder = new Regex(deviceFolderRegExp);
                }

                foreach (MediaDirectoryInfo subDir in currentEntryFolder.EnumerateDirectories())
                {
                    bool recurse = false;
                    if (regExpFolder == null)
                    {
                        recurse = true;
                    }
                    else
                    {
                        recurse = regExpFolder.Match(subDir.Name).Success;
                    }

                    if (recurse)
                    {
                        List<MediaFileInfo> files = MediaDevicesUtilities.FindAllFiles(subDir, null);
                        listOfFiles.AddRange(files);
                    }
                }
            }

            foreach (MediaFileInfo currentEntryFile in listOfFiles)
            {
                // Only the worker pass reports progress. Stopping and restarting the watchdog
                // restarts its full interval, so the timeout measures the time per file rather
                // than for the whole job.
                if (inThread)
                {
                    if (timeOutTimer != null)
                    {
                        timeOutTimer.Stop();
                    }
                    if (progressDialog != null)
                    {
                        // Counter shows the files already processed, so it runs one behind the
                        // file name shown next to it.
                        progressDialog.Counter = actionCounter;
                        progressDialog.CurrentProgressText = currentEntryFile.Name;
                    }
                    if (timeOutTimer != null)
                    {
                        timeOutTimer.Start();
                    }
                }

                bool fileProcessed = false;

                if ((action == RecursiveAction.Download) || (action == RecursiveAction.DownloadThenDelete))
                {
                    string fileName = currentEntryFile.Name;
                    try
                    {
                        if (!string.IsNullOrEmpty(fileName))
                        {
                            string logDownloadStatus;

                            // Returns the full saved path, which may lie in an asset subfolder.
                            // The log records it as Target, with its size and creation time read
                            // back from disk.
                            string resultFilename = DownloadFileFromDevice(device, currentEntryFile, hostFolder, fileName);
                            DirectoryInfo DI = new DirectoryInfo(resultFilename);
                            FileInfo FI = new FileInfo(resultFilename);
                            logDownloadStatus = LanguageLookup.GetString("DOWNLOAD_STATUS_SUCCESS");
                            AppendFileInfoToLog(xmlDoc, filesNode, Manager.Engine.DeviceSerialNumber, DI.CreationTime.ToString(), currentEntryFile.Name, resultFilename, FI.Length.ToString(), logDownloadStatus);
                        }
                    }
                    catch (Exception)
                    {
                        throw;
                    }

                    fileProcessed = true;
                }

                if (action == RecursiveAction.Delete || action == RecursiveAction.DownloadThenDelete)
                {
                    // For DownloadThenDelete, the delete runs only after the download above
                    // returned without throwing, and its result decides whether the file is
                    // counted.
                    fileProcessed = DeleteFileFromDevice(device, currentEntryFile);
                }

                if (fileProcessed || (action == RecursiveAction.Enumerate))
                {
                    ++actionCounter;
                }
            }
        }

        /// <summary>
        /// Keeps the given name if no such file exists in hostFolder. Otherwise it tries
        /// base(n).ext with n starting at 2. Example: if IR_0001.IS2 is already present, it tries
        /// IR_0001(2).IS2, then IR_0001(3).IS2, until a name is free.
        /// </summary>
        private static string GetUniqueFileName(string hostFolder, string fileName)
        {
            StringBuilder sbFile = new StringBuilder(fileName);
            StringBuilder sbTestName = new StringBuilder(Path.Combine(hostFolder, fileName));

            string[] baseAndExt = fileName.Split('.');
            string testBase = baseAndExt[0];

            string testExt = ".IS2";
            if (baseAndExt.Length > 1)
            {
                testExt = baseAndExt[1];
            }

            ulong uFileNumber = 1;

            while (File.Exists(sbTestName.ToString()))
            {
                // Keeps the counter from wrapping past ulong.MaxValue.
                if (uFileNumber < ulong.MaxValue)
                {
                    ++uFileNumber;
                }

                sbFile.Length = 0;
                sbTestName.Length = 0;

                sbFile.AppendFormat("{0}({1}).{2}", testBase, uFileNumber, testExt);
                sbTestName.Append(Path.Combine(hostFolder, sbFile.ToString()));
            }

            return sbFile.ToString();
        }

        /// <summary>
        /// Builds base, a number of at least four digits, then the extension, and returns the first
        /// name not present in hostFolder. Example: base "IR_", extension "IS2" and fileNumber 7
        /// try IR_0007.IS2, then IR_0008.IS2, and so on; numbers above 9999 simply get more digits.
        /// </summary>
        private static string GetNextFileName(string hostFolder, string fileNameBase, string fileNameExtension, int fileNumber)
        {
            StringBuilder sbFile = new StringBuilder(fileNameBase);
            StringBuilder sbTestName = new StringBuilder(Path.Combine(hostFolder, fileNameBase));

            ulong uFileNumber = (ulong)fileNumber;

            bool bContinue = true;
            while (bContinue)
            {
                sbFile.Length = 0;
                sbFile.AppendFormat("{0}{1}.{2}", fileNameBase, uFileNumber.ToString("D4"), fileNameExtension);

                bContinue = File.Exists(new StringBuilder(Path.Combine(hostFolder, sbFile.ToString())).ToString());
                if (uFileNumber < ulong.MaxValue)
                {
                    ++uFileNumber;
                }
            }

            return sbFile.ToString();
        }

        /// <summary>
        /// Pulls the whole file from the device into memory, writes it to a temporary file and
        /// loads that as an IR image. If the image's asset information holds a non-empty asset ID,
        /// the file goes into a subfolder of hostFolder named after the cleaned ID, which is
        /// created when missing. An image that loads is written back with SaveAs; anything else is
        /// copied byte for byte. Returns the final full path, or an empty string when baseFileName
        /// is empty.
        /// </summary>
        private static string DownloadFileFromDevice(MediaDevice device, MediaFileInfo currentEntry, string hostFolder, string baseFileName)
        {
            string tempOutputFilename = string.Empty;

            try
            {
                if (currentEntry != null)
                {
                    string tempfileName = System.IO.Path.GetTempFileName();

                    string targetFileName = GetUniqueFileName(hostFolder, baseFileName);

                    // GetTempFileName creates an empty file. It is removed here and recreated by
                    // WriteAllBytes below, so only the name is reused.
                    File.Delete(tempfileName);

                    BinaryReader binaryReader = new EndianBinaryReader(currentEntry.OpenRead());
                    // Reads Length bytes in one call. The cast to int limits a single file to
                    // int.MaxValue bytes.
                    byte[] buffer = binaryReader.ReadBytes((int)currentEntry.Length);
                    binaryReader.Close();

                    File.WriteAllBytes(tempfileName, buffer);

                    if (!string.IsNullOrEmpty(baseFileName))
                    {
                        IRFileExObject incomingIRFileExObject = null;
                        incomingIRFileExObject = new IRFileExObject();
                        
                        // A file that does not load as IRImageCommonAttributes falls through to
                        // the raw byte copy below.
                        IRImageCommonAttributes image = incomingIRFileExObject.Load(tempfileName, null, false) as IRImageCommonAttributes;
                        if (image != null)
                        {
                            string assetInfo = image.ImageInfo.AssetInformation;

                            if (!string.IsNullOrEmpty(assetInfo))
                            {
                                string assetID = StringUtilities.GetJsonStringValue(assetInfo, "assetInfo", "assetID");

                                if (!string.IsNullOrEmpty(assetID))
                                {
                                    // Clean up assetID so that it is fit to serve as the name of a directory
                                    string cleanedUpAssetID = CleanAssetTagForFilePath(assetID);

                                    string newHostFolder = Path.Combine(hostFolder, cleanedUpAssetID);
                                    if (!Directory.Exists(newHostFolder))
                                    {
                                        Directory.CreateDirectory(newHostFolder);
                                    }

                                    // Computed again because the unique name must be checked
                                    // against the asset folder, not the host folder.
                                    targetFileName = GetUniqueFileName(newHostFolder, baseFileName);

                                    // Save the file in the newly created directory to divide the results into directory by asset tag
                                    hostFolder = newHostFolder;
                                }
                            }
                        }
                        else
                        {
                            incomingIRFileExObject = null;
                        }

                        string saveTargetPath = Path.Combine(hostFolder, targetFileName);

                        if (incomingIRFileExObject != null)
                        {
                            incomingIRFileExObject.SaveAs(saveTargetPath, null, false);
                        }
                        else
                        {
                            File.WriteAllBytes(saveTargetPath, buffer);
                        }

                        FileInfo finalFileInfo = new FileInfo(saveTargetPath);

                        // Return the filename when successfully downloading a file
                        tempOutputFilename = saveTargetPath;
                    }
                }
            }
            catch (Exception)
            {
                // An exception in this method indicates the file was not downloaded.
                throw;
            }

            return tempOutputFilename;
        }

        /// <summary>
        /// Some image filename characters can't be used as a directory name or filename
        /// It vastly simplifies saving the image to a new location with the Asset Tag
        /// as the target destination folder if offending characters are removed.
        /// </summary>
        /// <param name="assetTag">The old Asset Tag</param>
        /// <returns></returns>
        public static string CleanAssetTagForFilePath(string assetTag)
        {
            string cleanedUpAssetTag = assetTag;

            // Remove all special characters that will invalidate the filename when saving the file (e.g. '*', '?')
            cleanedUpAssetTag = cleanedUpAssetTag.Replace('/', '_');
            cleanedUpAssetTag = cleanedUpAssetTag.Replace('\\', '_');
            cleanedUpAssetTag = cleanedUpAssetTag.Replace('?', '_');
            cleanedUpAssetTag = cleanedUpAssetTag.Replace('%', '_');
            cleanedUpAssetTag = cleanedUpAssetTag.Replace(':', '_');
            cleanedUpAssetTag = cleanedUpAssetTag.Replace(';', '_');
            cleanedUpAssetTag = cleanedUpAssetTag.Replace('*', '_');
            cleanedUpAssetTag = cleanedUpAssetTag.Replace('|', '_');
            cleanedUpAssetTag = cleanedUpAssetTag.Replace('\'', '_');
            cleanedUpAssetTag = cleanedUpAssetTag.Replace('<', '_');
            cleanedUpAssetTag = cleanedUpAssetTag.Replace('>', '_');

            // Each Replace of "__" halves a run of underscores, rounding up, so three passes
            // collapse runs of up to eight into one. Example: "Pump/?*A" becomes "Pump___A", then
            // "Pump__A", then "Pump_A".
            cleanedUpAssetTag = cleanedUpAssetTag.Replace("__", "_");
            cleanedUpAssetTag = cleanedUpAssetTag.Replace("__", "_");
            cleanedUpAssetTag = cleanedUpAssetTag.Replace("__", "_");

            // The filename also can't end in "_" or "." or ";" or "@" or ","
            bool done = false;
            // Removes one trailing character per pass until the name no longer ends in one of
            // them, so "Tag_.;" becomes "Tag". An ID made only of such characters ends up empty.
            while (!done)
            {
                done = true;
                if (cleanedUpAssetTag.EndsWith("_") || cleanedUpAssetTag.EndsWith(";") || cleanedUpAssetTag.EndsWith("@") || cleanedUpAssetTag.EndsWith(",") || cleanedUpAssetTag.EndsWith("."))
                {
                    cleanedUpAssetTag = cleanedUpAssetTag.Substring(0, cleanedUpAssetTag.Length - 1);
                    done = false;
                }
            }

            // NTFS has a maximum file path length of 260 characters!
            if (cleanedUpAssetTag.Length > 253)
            {
                // Note: This is a heuristic, but should find most cases of this failing.
                // One should be able to GetNextAvailableName on the remaining filename to find a unique name.
                cleanedUpAssetTag = cleanedUpAssetTag.Substring(0, 253);
            }

            return cleanedUpAssetTag;
        }

        /// <summary>
        /// Returns true once the device accepted the delete, and false only for a null entry. A
        /// device error propagates, so the caller's pass stops.
        /// </summary>
        private static bool DeleteFileFromDevice(MediaDevice device, MediaFileInfo currentEntry)
        {
            bool result = false;

            try
            {
                if (currentEntry != null)
                {
                    device.DeleteFile(currentEntry.FullName);
                    result = true;
                }
            }
            catch (Exception)
            {
                // An exception in this method indicates the file was not deleted.
                throw;
            }

            return result;
        }

        /// <summary>
        /// Compares lengths first, then reads both files one byte at a time until the first
        /// difference.
        /// </summary>
        private static bool CompareFilesByteForByte(string file1, string file2)
        {
            FileInfo fi1 = new FileInfo(file1);
            FileInfo fi2 = new FileInfo(file2);

            if (fi1.Exists && fi2.Exists)
            {
                if (fi1.Length != fi2.Length)
                {
                    return false;
                }
                else
                {
                    using (FileStream fs1 = fi1.OpenRead())
                    {
                        using (FileStream fs2 = fi2.OpenRead())
                        {
                            for (int i = 0; i < fi1.Length; i++)
                            {
                                if (fs1.ReadByte() != fs2.ReadByte())
                                {
                                    return false;
                                }
                            }
                            // If the files are identical then we made it through the whole loop
                        }
                    }
                }
            }

            return true;
        }

        /// <summary>
        /// Backing flag for the busy state. The setter writes it, the worker clears it through a
        /// ref parameter, and the getter overwrites it whenever sdCardThread exists.
        /// </summary>
        private bool cameraCommunicationInProgress = false;

        public bool CameraCommunicationInProgress
        {
            // Once an SD card thread has been created, the answer comes from the watchdog: enabled
            // means a job is running, disabled means it has ended. Reading the property therefore
            // also updates the field and refreshes the menu, and a value set through the setter
            // can be replaced on the next read.
            get
            {
                if (sdCardThread != null && timeoutTimer != null && timeoutTimer.Enabled)
                {
                    cameraCommunicationInProgress = true;
                    EnableToolMenu();
                }
                else if (sdCardThread != null && timeoutTimer != null && !timeoutTimer.Enabled)
                {
                    cameraCommunicationInProgress = false;
                    EnableToolMenu();
                }
                return cameraCommunicationInProgress;
            }
            set
            {
                cameraCommunicationInProgress = value;
                EnableToolMenu();
            }
        }
        #endregion

        private void DownloadNewClick(object sender, EventArgs e)
        {
            // The click is ignored while the camera is busy.
            if (CameraCommunicationInProgress)
            {
            }
            else
            {
                ProcessRecursiveAction(RecursiveAction.Download);
            }
        }

        private void DownloadAllClick(object sender, EventArgs e)
        {
            // Ignored while a job, the update dialog or a Wi-Fi change holds the busy state; the
            // getter re-derives that state from the timer.
            if (CameraCommunicationInProgress)
            {
            }
            else
            {
                ProcessRecursiveAction(RecursiveAction.Download);
            }
        }

        private void DownloadAllAndDeleteClick(object sender, EventArgs e)
        {
            if (CameraCommunicationInProgress)
            {
            }
            else
            {
                ProcessRecursiveAction(RecursiveAction.DownloadThenDelete);
            }
        }

        private void DeleteAllClick(object sender, EventArgs e)
        {
            if (CameraCommunicationInProgress)
            {
            }
            else
            {
                ProcessRecursiveAction(RecursiveAction.Delete);
            }
        }

        /// <summary>
        /// Regular expression for the radio configuration folder. It is used both as the search
        /// pattern for FindFolderRecursive and as the destination path handed to ExecutePutFile.
        /// </summary>
        const string startingPointFolder = @"/.+/GCameraExt/Radio";
        const string configFileName = @"radio.conf";

        /// <summary>
        /// Only shows the restart prompt.
        /// </summary>
        private void RestoreFactorySettingsClick(object sender, EventArgs e)
        {
            string message = LanguageLookup.GetString("MESSAGE_PLEASE_RESTART_CAMERA");

            MessageBox.Show(message, "", MessageBoxButtons.OK);
        }

        /// <summary>
        /// Marks the camera busy and stops the manager's polling before opening the dialog.
        /// FirmwareUpdateFormClosed reverses both when the dialog closes.
        /// </summary>
        private void UpdateFirmwareClick(object sender, EventArgs e)
        {
            if (CameraCommunicationInProgress == false && cnxUpdateInProgress == false)
            {
                CameraCommunicationInProgress = true;
                Manager.StopRefreshingAvailableCamerasList();
                ShowFirmwareUpdateDialog();
            }
        }

        /// <summary>
        /// The active pattern also matches the inactive line, because "active radio" is part of
        /// "inactive radio". WiFiRadioIsActive therefore tests the inactive pattern and negates the
        /// result.
        /// </summary>
        const string radioActiveRegExpStr = @"RadioStatus.*=.*active radio";
        const string radioInactiveRegExpStr = @"RadioStatus.*=.*inactive radio";

        /// <summary>
        /// True when the upper-cased model name contains any of three model patterns. The patterns
        /// are unanchored, so extra text around the model name is allowed.
        /// </summary>
        public Boolean CanActivateWiFiRadio()
        {
            Regex regex20 = new Regex(@"T.S20\+");
            Regex regex55 = new Regex(@"T.S55\+");
            Regex regex75 = new Regex(@"T.S75\+");

            string deviceModelCaps = Manager.Engine.DeviceModel.ToUpperInvariant();

            bool TiS20Plus = regex20.Match(deviceModelCaps).Success;
            bool TiS55Plus = regex55.Match(deviceModelCaps).Success;
            bool TiS75Plus = regex75.Match(deviceModelCaps).Success;

            return TiS20Plus || TiS55Plus || TiS75Plus;
        }

        public bool WiFiRadioIsActive
        {
            // Connects under the device lock, finds each folder matching startingPointFolder and
            // reads the first radio.conf in each. The radio counts as active unless the file
            // contains the inactive setting. With several folders, the last file read decides; no
            // file, or any exception, yields false.
            get
            {
                Boolean wifiIsActive = false;
                MediaDevice device = null;

                try
                {
                    lock (MediaDevicesUtilities.LockObject)
                    {
                        device = Manager.Engine.PTITool_MediaDevice;
                        device.Connect();

                        Regex regex = new Regex(radioInactiveRegExpStr);

                        List<MediaDirectoryInfo> subFolders = MediaDevicesUtilities.FindFolderRecursive(device, startingPointFolder);

                        foreach (MediaDirectoryInfo folder in subFolders)
                        {
                            List<MediaFileInfo> files = MediaDevicesUtilities.FindAllFiles(folder, configFileName);

                            foreach (MediaFileInfo fileItem in files)
                            {
                                string configFileContents = fileItem.OpenText().ReadToEnd();

                                // Example: "RadioStatus=inactive radio" matches, so the result is
                                // false; "RadioStatus=active radio" does not match, so the result
                                // is true.
                                wifiIsActive = !regex.Match(configFileContents).Success;

                                break;
                            }
                        }

                        device.Disconnect();
                    }
                }
                catch (Exception ePut)
                {
                    System.Diagnostics.Debug.WriteLine(ePut.Message);
                }

                return wifiIsActive;
            }

            // Writes a one-line radio.conf into a fresh temporary folder and pushes it to the
            // camera. It then reads the setting back, up to five times with a 100 ms pause,
            // stopping at the first read-back that matches. The temporary folder is removed
            // afterwards, and errors go only to the debug output.
            set
            {
                Boolean bHadSuccess = false;

                try
                {
                    string localTempDir = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString());
                    Directory.CreateDirectory(localTempDir);

                    string tempFile = Path.Combine(localTempDir, configFileName);

                    using (StreamWriter sw = new StreamWriter(tempFile))
                    {
                        if (value)
                        {
                            sw.Write(@"RadioStatus=active radio");
                        }
                        else
                        {
                            sw.Write(@"RadioStatus=inactive radio");
                        }
                    }

                    int iActivateRetries = 0;
                    // Attempt the put 5 times.  Sometimes the camera doesn't propagate the value after restarting.

                    for (iActivateRetries = 0; iActivateRetries < 5; ++iActivateRetries)
                    {
                        string hostPath = startingPointFolder;

                        EngineManager.ExecutePutFile(tempFile, hostPath, configFileName, Manager.Engine.MediaDeviceID);

                        System.Threading.Thread.Sleep(100);

                        // Perform final check to see if operation successful
                        if (this.WiFiRadioIsActive == value)
                        {
                            bHadSuccess = true;
                            break;
                        }
                    }

                    System.IO.Directory.Delete(localTempDir, true);
                }
                catch (Exception ePut)
                {
                    System.Diagnostics.Debug.WriteLine(ePut.Message);
                }
            }
        }

        /// <summary>
        /// Toggles the radio: one read of the current state, then a write of its opposite. The busy
        /// flag is set around both steps, so the menu stays disabled meanwhile.
        /// </summary>
        private void EnableWifiClick(object sender, EventArgs e)
        {
            if (CameraCommunicationInProgress == false && firmwareUpdateInProgress == false)
            {
                CameraCommunicationInProgress = true;

                if (WiFiRadioIsActive)
                {
                    WiFiRadioIsActive = false;
                }
                else
                {
                    WiFiRadioIsActive = true;

                }
                CameraCommunicationInProgress = false;
            }
        }
        #endregion

        #region Miscellaneous
        /// <summary>
        /// Called from another thread, it shows the button through a synchronous Invoke without
        /// refreshing the menu. On the UI thread it refreshes the menu first.
        /// </summary>
        private void ShowIcon()
        {
            if ((toolBarButton != null) && (toolBarButton.Parent != null))
            {
                if (toolBarButton.Parent.InvokeRequired)
                {
                    toolBarButton.Parent.Invoke((MethodInvoker)(delegate
                    {
                        toolBarButton.Visible = true;
                    }));
                }
                else
                {
                    EnableToolMenu();
                    toolBarButton.Visible = true;
                }
            }
        }

        /// <summary>
        /// Called from another thread, it changes only the visibility. On the UI thread it also
        /// disables the update item.
        /// </summary>
        private void HideIcon()
        {
            if ((toolBarButton != null) && (toolBarButton.Parent != null))
            {
                if (toolBarButton.Parent.InvokeRequired)
                {
                    toolBarButton.Parent.Invoke((MethodInvoker)(delegate
                    {
                        toolBarButton.Visible = false;
                    }));
                }
                else
                {
                    updateFirmware.Enabled = false;
                    toolBarButton.Visible = false;
                }
            }
        }

        /// <summary>
        /// Skips a missing file and ignores any error from the delete.
        /// </summary>
        private static void DeleteFile(string fileName)
        {
            if (File.Exists(fileName))
            {
                try
                {
                    File.Delete(fileName);
                }
                catch
                {
                }
            }
        }

        #endregion
        #region Plugin Members
        /// <summary>
        /// Returns the name of this plugin.
        /// </summary>
        string IImageLoaderPlugIn.Name
        {
            get { return LanguageLookup.GetString("PLUGINS_NAME_PTI120"); }
        }

        /// <summary>
        /// Returns the OpenFileDialog file filter for this plugin.
        /// </summary>
        string IImageLoaderPlugIn.FileFilter
        {
            get { return string.Empty; }
        }

        /// <summary>
        /// Returns the filename filter for the associated IR reference images.
        /// </summary>
        string IImageLoaderPlugIn.IRReferenceImageFileFilter
        {
            get { return string.Empty; }
        }

        /// <summary>
        /// Returns a description of the plugin.
        /// </summary>
        string IImageLoaderPlugIn.Description
        {
            get { return LanguageLookup.GetString("PLUGINS_DESCRIPTION_ROMULUS"); }
        }

        /// <summary>
        /// Returns the version of this plugin.
        /// </summary>
        Version IImageLoaderPlugIn.Version
        {
            // Version of the plugin assembly itself.
            get { return Assembly.GetExecutingAssembly().GetName().Version; }
        }

        ImageTypes IImageLoaderPlugIn.ImageType
        {
            get { return ImageTypes.Camera; }
        }

        /// <summary>
        /// Reports no confidence for any image reference, and the loading and saving members below
        /// do nothing, so this plugin supplies no image handling of its own.
        /// </summary>
        ImageLoadingConfidence IImageLoaderPlugIn.GetConfidenceToLoadImage(object imageReference)
        {
            return ImageLoadingConfidence.None;
        }

        IsiImage IImageLoaderPlugIn.LoadImage(object imageReference, IDebuggingLogger log, bool showProgressBar)
        {
            return null;
        }

        bool IImageLoaderPlugIn.ImportIRBFile(string sourceFileName, ref string destinationFileName, IDebuggingLogger log, bool showProgressBar)
        {
            return false;
        }

        void IImageLoaderPlugIn.SaveImage(IsiImage image, IDebuggingLogger log, bool showProgressBar)
        {
            return;
        }

        void IImageLoaderPlugIn.SaveImageAs(IsiImage image, object imageReference, IDebuggingLogger log, bool showProgressBar)
        {
            return;
        }

        public List<IPlugInTool> GetPlugInTools()
        {
            return null;
        }

        public bool PluginSupportedOnThisOS
        {
            get
            {
                return true;
            }
        }

        public List<IDownloadSource> GetDownloadSources()
        {
            return null;
        }

        public List<Control> GetPlugInPreferencesControls()
        {
            return null;
        }
        #endregion

        #region IDevice Members

        /// <summary>
        /// This method will determine if a device attached to this computer
        /// is of the Type to be controlled by this plugin.
        /// </summary>
        /// <param name="device"></param>
        /// <param name="matchingPathRegExp"></param>
        /// <param name="versionFilename"></param>
        /// <returns></returns>
        private Dictionary<string, string> GetDeviceInfo(MediaDevice device, string matchingPathRegExp, string versionFilename)
        {
            // Maps the device ID to the full text of a version file found under folders matching
            // matchingPathRegExp, or to an empty string when none qualifies. A file qualifies only
            // if one of its lines starts with "Camera Serial" and has a non-empty value after '='.
            // The line scan stops at the first empty line, and if several folders qualify, the
            // last file read is kept.
            Dictionary<string, string> dict = new Dictionary<string, string>();

            string sid = device.DeviceId;
            string contents = string.Empty;

            try
            {
                device.Connect();
                foreach (MediaDirectoryInfo folder in MediaDevicesUtilities.FindFolderRecursive(device, matchingPathRegExp))
                {
                    MediaFileInfo fileInfo = MediaDevicesUtilities.FindFile(folder, versionFilename);

                    if (fileInfo != null)
                    {
                        try
                        {
                            StreamReader sr = fileInfo.OpenText();
                            string aux = sr.ReadLine();

                            string serial = string.Empty;
                            while (!string.IsNullOrEmpty(aux))
                            {
                                // Look for Firmware Versions
                                if (aux.StartsWith("Camera Serial"))
                                {
                                    // Example: "Camera Serial=X1" splits into "Camera Serial" and
                                    // "X1", giving X1. A line with nothing after '=' leaves serial
                                    // empty, and the scan still stops.
                                    string[] camSerialSplitString = aux.Split('=');
                                    if ((camSerialSplitString.Length > 1) && !string.IsNullOrEmpty(camSerialSplitString[1]))
                                    {
                                        serial = camSerialSplitString[1];
                                    }
                                    break;
                                }

                                aux = sr.ReadLine();
                            }

                            sr.Close();

                            if (!string.IsNullOrEmpty(serial))
                            {
                                // The file is opened a second time so that contents holds the
                                // whole file, not just the lines after the serial.
                                sr = fileInfo.OpenText();
                                contents = sr.ReadToEnd();
                                sr.Close();
                            }
                        }
                        catch (Exception)
                        {
                        }
                    }
                }

                
                // Added once, after all folders have been read. A failure to connect or enumerate
                // skips this and returns an empty dictionary.
                dict.Add(sid, contents);
                device.Disconnect();
            }
            catch { }

            return dict;
        }

        #endregion

        #region ICameraConnection Members

        public event System.EventHandler CameraRemoteSessionEstablished;

        /// <summary>
        /// This can be called from a background thread and determines
        /// if the camera ConnectionInformation is available.
        /// </summary>
        /// <returns>Returns null if the camera is not available</returns>
        public List<ConnectedDeviceInfo> GetConnectedDeviceInfo()
        {
            // This plugin always returns an empty list here, never null.
            List<ConnectedDeviceInfo> connectedDeviceInfo = new List<ConnectedDeviceInfo>();
            return connectedDeviceInfo;
        }

        #endregion
    }
}
