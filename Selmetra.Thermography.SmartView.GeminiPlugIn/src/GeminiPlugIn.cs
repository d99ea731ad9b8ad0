/*
 * Connects the host application to a thermal camera through one shared EngineManager and drives
 * the camera from a toolbar drop-down menu. The menu offers camera selection, the remote display,
 * image download and delete, logo and annotation upload, files from internal memory, radio
 * enabling and firmware installation. Connection events from the manager show or hide the icon,
 * and a single listed camera is connected automatically. EnableToolMenu recomputes which items are
 * usable each time the menu opens. Image transfers run on a worker thread watched by a timeout
 * timer and a shared busy flag, and they write an XML log that is turned into an HTML report. The
 * firmware check, the firmware form and the radio form each run on their own thread, while the
 * file, logo and reset commands pause the manager's camera-list refresh around their work.
 */
using System;
using System.Threading;
using System.Timers;
using System.Xml;
using System.Drawing;
using System.IO;
using System.Net;
using System.Text;
using System.Windows.Forms;
using System.Collections.Generic;
using System.ComponentModel;
using System.Runtime.InteropServices;
using System.Xml.Xsl;
using Selmetra.Thermography.IRAccess;
using Selmetra.Thermography.IRAccess.Language;
using Selmetra.Thermography.IRAccess.Utilities;
using Selmetra.Thermography.SmartView.Components;
using System.Collections.ObjectModel;
using Newtonsoft.Json.Linq;
using System.Text.RegularExpressions;
using System.Linq;

namespace Selmetra.Thermography.SmartView.GeminiPlugIn
{
    /// <summary>
    /// Implements the image-loader interface only with empty answers; its real work is done through
    /// the camera-connection members, the menu handlers and the SD-card worker below.
    /// </summary>
    public class GeminiPlugIn : IImageLoaderPlugIn, ICameraConnection, IDisposable
    {
        /// <summary>
        /// Static, so every instance shares one manager and with it one engine and one camera
        /// connection; the camera is reached through Manager.Engine, which is null while no camera
        /// is open.
        /// </summary>
        private static readonly EngineManager Manager = new EngineManager();
        /// <summary>
        /// Reused for every download run; CreateHostFolder shows it and reads SelectedPath from it.
        /// </summary>
        private readonly FolderBrowserDialog folderBrowser = new FolderBrowserDialog { Description = LanguageLookup.GetString("MESSAGE_SELECT_A_FOLDER_TO_DOWNLOAD_IMAGES_INTO") };
        /// <summary>
        /// One dialog shared by the UI thread and the SD-card worker: ProcessRecursiveAction sets
        /// its text and total, the traversal updates Counter and the current path, and its Cancel
        /// button is wired to CancelClicked in FirmwareUpdateConstructor.
        /// </summary>
        private readonly ProgressDialog progressDialog = new ProgressDialog();
        /// <summary>
        /// Enabled only while an SD-card run is active, and its Elapsed handler aborts the worker.
        /// TraverseSDFoldersRecursively stops and restarts it before each entry, so the limit
        /// applies to one entry rather than to the whole run, and CameraCommunicationInProgress
        /// reads Enabled to tell whether a run is still going.
        /// </summary>
        private readonly System.Timers.Timer timeoutTimer = new System.Timers.Timer { Interval = 1200000, Enabled = false }; // 20 Minute Timout for SD card Processing
        private string spiFile = string.Empty;
        /// <summary>
        /// Firmware package downloaded by CheckForFirmwareUpdates; it stays null when the download
        /// form does not end with OK, and each new FirmwareUpdateForm receives it.
        /// </summary>
        private MemoryStream zipFilestream = null;

        /// <summary>
        /// Upper-case suffixes compared with the upper-cased file name, so matching ignores case;
        /// only files with one of these endings are counted, downloaded or deleted.
        /// </summary>
        private static string[] _fileExtensions = { ".IS2", ".IS3", ".AVI", ".JPG", ".BMP" };
        /// <summary>
        /// Set by CheckForFirmwareUpdates once a package stream was obtained; together with
        /// UpdateAvailable it decides whether Update Firmware can be enabled.
        /// </summary>
        private bool _firmwareUpdateFileReadyForInstallation;
        private Icon cameraConnectedImage;
        /// <summary>
        /// Version read from the server's XML file; GetVersionFromServer yields 0.0.0 when that
        /// read fails.
        /// </summary>
        private VersionInfo availableFirmwareVersion;
        /// <summary>
        /// Filled from the camera by CheckForFirmwareUpdates. UpdateAvailable and the radio check
        /// treat null as no update and no permission, but ShowFirmwareUpdateDialog and
        /// ShowEnableCnxDialog read its SOCVersion directly, so they need it set.
        /// </summary>
        private CameraVersionInfo cameraFirmwareVersion;
        private Thread checkForUpdateThread = null;
        /// <summary>
        /// Set at the start of the check thread and cleared in its finally block; an overlapping
        /// check thread returns at once, and the radio form thread also quits without a form while
        /// it is set.
        /// </summary>
        private bool checkingForFirmware = false;
        private ContextMenu contextMenu;
        private bool disposed;
        /// <summary>
        /// Created here so the field starts out non-null; ShowFirmwareUpdateDialog's thread
        /// replaces it with a form that holds the current engine and versions, and Unload sets it
        /// to null.
        /// </summary>
        private FirmwareUpdateForm updateForm = new FirmwareUpdateForm();
        private Thread firmwareUpdateThread = null;
        private Thread enableWFBTThread = null;
        /// <summary>
        /// Replaced on each ShowEnableCnxDialog call by a form for the requested radio type,
        /// created on that dialog's own thread.
        /// </summary>
        private EnableRadioForm enableWFBTForm = new EnableRadioForm(EnableRadioForm.EnableType.WiFi);
        /// <summary>
        /// Mirrors the radio form's progress event; while it or firmwareUpdateInProgress is set,
        /// EnableToolMenu keeps Update Firmware disabled.
        /// </summary>
        private bool cnxUpdateInProgress = false;
        private bool firmwareUpdateInProgress = false;
        private ToolBarButton toolBarButton;
        /// <summary>
        /// When true, Update Firmware stays disabled and EnableToolMenu also hides the radio item,
        /// whatever the camera state.
        /// </summary>
        private bool _preventFirmwareUpdates;
        private Dictionary<string, string> _iso3166List;

        public event EventHandler FirmwareUpdateFound;
        public event EventHandler CameraConnected;
        public event EventHandler CameraDisconnected;
        /// <summary>
        /// Raised with a new EventArgs when RemoteDisplayClick begins its session and again, with
        /// null arguments, when its finally block runs.
        /// </summary>
        public event EventHandler CameraRemoteSessionEstablished;

        /// <summary>
        /// Field initializers have already built the dialogs and the timer;
        /// FirmwareUpdateConstructor then loads the icon and wires the cancel and timeout handlers.
        /// </summary>
        public GeminiPlugIn()
        {
            FirmwareUpdateConstructor();
        }

        /// <summary>
        /// True only while the radio form's thread is alive; EnableToolMenu treats an open form
        /// like a busy camera and disables the transfer items.
        /// </summary>
        private bool IsEnableWFBTFormOpen
        {
            get
            {
                return ((this.enableWFBTThread != null) && (enableWFBTThread.IsAlive) && (this.enableWFBTForm != null));
            }
        }
        /// <summary>
        /// True only while the firmware form's thread is alive; the Enable...Click handlers use it
        /// to close that form before opening the radio form.
        /// </summary>
        private bool IsUpdateFirmwareFormOpen
        {
            get
            {
                return ((this.firmwareUpdateThread != null) && (firmwareUpdateThread.IsAlive) && (this.updateForm != null));
            }
        }

        /// <summary>
        /// Handles the firmware form's progress event: while an update runs, all four radio items
        /// are disabled, and EnableToolMenu takes its busy branch, which leaves them so and keeps
        /// Update Firmware off. When the update ends the items are re-enabled here and
        /// EnableToolMenu decides their final state.
        /// </summary>
        private void FirmwareUpdateInProgressEventHandler(object sender, UpdateEventArgs e)
        {
            firmwareUpdateInProgress = e.updateInProgress;
            this.radioEnableWifi.Enabled = this.radioEnableBluetoothClassic.Enabled = this.radioEnableBluetoothLowEnergy.Enabled = this.radioEnableCNXWirelessSystem.Enabled = !e.updateInProgress;            
            EnableToolMenu();
        }
        /// <summary>
        /// Handles the radio form's progress event, subscribed in ShowEnableCnxDialog: Update
        /// Firmware is disabled while the radio operation runs, and EnableToolMenu keeps it off
        /// because cnxUpdateInProgress is set.
        /// </summary>
        private void CnxUpdateInProgressEventHandler(object sender, UpdateEventArgs e)
        {
            cnxUpdateInProgress = e.updateInProgress;
            this.updateFirmware.Enabled = !e.updateInProgress;
            EnableToolMenu();
        }


        /// <summary>
        /// Answers true only for a camera connected over WinUSB whose versions have been read; any
        /// exception along the way gives false.
        /// </summary>
        private bool UpdateAvailable
        {
            get
            {
                try
                {
                    if (Manager != null)
                    {
                        if (Manager.EngineState == EngineState.ENGINE_CONNECTED_WINUSB
                            && cameraFirmwareVersion != null)
                        {
                            VersionInfo cameraOverallFirmwareVersion = cameraFirmwareVersion.SOCVersion;
                            if (cameraOverallFirmwareVersion != null)
                            {
                                bool supportedVersion = false;

                                // The three tests accept SOC 1.0.8 and later: 1.0.7 passes none,
                                // 1.0.8 passes the first, 1.3.0 the second and 2.0.0 the third.
                                if ((cameraOverallFirmwareVersion.Major == 1) && (cameraOverallFirmwareVersion.Mid == 0) && (cameraOverallFirmwareVersion.Minor >= 8))
                                    supportedVersion = true;
                                if ((cameraOverallFirmwareVersion.Major == 1) && (cameraOverallFirmwareVersion.Mid > 0))
                                    supportedVersion = true;
                                if (cameraOverallFirmwareVersion.Major > 1)
                                    supportedVersion = true;

                                if (supportedVersion == true)
                                {
                                    // A positive VersionInfo.Compare of the camera's SOC version
                                    // with the server version counts as an update.
                                    if (VersionInfo.Compare(cameraOverallFirmwareVersion, availableFirmwareVersion) > 0)
                                        return true;

                                    // A camera whose component versions differ from the known set
                                    // for its SOC version is also offered the update, even when
                                    // the version compare did not signal one.
                                    if (IsFirmwareInconsistent(cameraOverallFirmwareVersion))
                                        return true;
                                }
                            }
                        }
                    }
                }
                catch
                {
                }
                return false;
            }
        }

        /// <summary>
        /// Looks for a table row whose SOC version and device type both match the camera; with no
        /// such row the result is false. A matching row gives true if the camera reports no NIOS or
        /// VLCM version, or if either differs in any of its three parts. Example: a GeminiCamera at
        /// SOC 3.10.6 with NIOS 1.2.55 and VLCM 2.2.0 is consistent, while the same camera
        /// reporting NIOS 1.2.54 is flagged.
        /// </summary>
        private bool IsFirmwareInconsistent(VersionInfo cameraOverallFirmwareVersion)
        {
            bool result = false;

            // Rows with the same SOC version differ by device type, so the type must match too;
            // Manager.Engine has to be open here.
            GeminiCamera.CoreLibrary_DeviceType deviceType = Manager.Engine.DeviceType;

            VersionInfo nios = cameraFirmwareVersion.EngineNIOSVersion;
            VersionInfo vlcm = cameraFirmwareVersion.VLIB_FPGA_Version;

            foreach (_FWparts parts in _knownFirmwareVersions)
            {
                if (((parts.SOC.Major == cameraOverallFirmwareVersion.Major) &&
                     (parts.SOC.Mid == cameraOverallFirmwareVersion.Mid) &&
                     (parts.SOC.Minor == cameraOverallFirmwareVersion.Minor)) &&
                     (parts.DeviceType == deviceType))
                {
                    if ((nios == null) || (vlcm == null))
                    {
                        result = true;
                        break;
                    }
                    if ((parts.NIOS.Major != nios.Major) ||
                        (parts.NIOS.Mid != nios.Mid) ||
                        (parts.NIOS.Minor != nios.Minor))
                    {
                        result = true;
                        break;
                    }
                    if ((parts.VLCM.Major != vlcm.Major) ||
                        (parts.VLCM.Mid != vlcm.Mid) ||
                        (parts.VLCM.Minor != vlcm.Minor))
                    {
                        result = true;
                        break;
                    }
                }
            }
            return result;
        }

        private bool FirmwareUpdateFileReadyForInstallation
        {
            get { return _firmwareUpdateFileReadyForInstallation; }
        }

        /// <summary>
        /// Determines if enabling radios is allowed with the camera and software version.
        /// </summary>
        private  bool RadioEnablingAllowed_noregistrationrequired(JsonCameraInfo_Rev3 camInfo, CameraVersionInfo cameraVersion) 
        {
            // Decides from the certification table: the region code is turned into a country name,
            // the row is chosen by the serial's model part, and that country's column must read C.
            // Example: region USA maps through _iso3166List_raw to United States, column 12 of the
            // header; a serial whose text before the first dash matches a row pattern with C in
            // that column allows radios. Null inputs give false.
            bool result = false;

             if ((camInfo == null) ||
                (cameraVersion == null))
            {
                return false;
            }
            // Upper-cased so the table's upper-case model patterns can match; only the part before
            // the first dash is tested below.
            string productDecode = camInfo.camera_serial_number.ToUpperInvariant();
            // The current region comes from the user's regional settings and gives three-letter
            // codes such as USA or DEU.
            string country = System.Globalization.RegionInfo.CurrentRegion.ThreeLetterISORegionName;
            string[] serialNoSplit = productDecode.Split('-');

            // An EU member's region is folded to "EU", the column heading used in the
            // certification table. Its English name is compared with the names in the list.
            foreach (string text in _iso3166List_Europe_raw)
            {
                if (text.CompareTo(System.Globalization.RegionInfo.CurrentRegion.EnglishName) == 0)
                {
                    country = "EU";
                    break;
                }
            }
            // A missing or empty table leaves the result false.
            if ((radioCertsRawData != null) && (radioCertsRawData.Length > 0))
            {
                // The header row; its column positions line up with the status columns of every
                // data row.
                string[] countriesInDataTable = (radioCertsRawData[0].Split(','));
                Dictionary<string, string> iso3166List = new Dictionary<string, string>();
                // Builds a code-to-name lookup: each entry is split at its comma, name first and
                // code second, and both are trimmed because some entries have a space after the
                // comma; a code listed twice keeps the later name.
                foreach (string csvrow in _iso3166List_raw)
                {
                    string[] pair = csvrow.Split(',');
                    iso3166List[pair[1].Trim()] = pair[0].Trim();
                }

                // A region that is not listed, or is folded to EU, keeps its code; of those only
                // "EU" is a heading in the certification table.
                string setUpCountry;
                if (!iso3166List.TryGetValue(country, out setUpCountry))
                    setUpCountry = country;

                // Data rows start at index 1. The loop goes on after a matching row that lacks C
                // for this country, so any matching row with C allows radios.
                for (int rowCount = 1; rowCount < this.radioCertsRawData.Length; ++rowCount)
                {
                    string[] listOfCountriesWithStatus = (radioCertsRawData[rowCount].Split(','));
                    // The first column is a regular expression of alternatives; Regex.Match
                    // succeeds if it occurs anywhere in the model part, and each '.' matches any
                    // one character.
                    System.Text.RegularExpressions.Regex deviceRegex = new Regex(listOfCountriesWithStatus[0]);
                    if (deviceRegex.Match(serialNoSplit[0]).Success)
                    {
                        // Status columns start at index 4, after Model, Business Unit, Type and
                        // Project.
                        for (int countryCount = 4; countryCount < listOfCountriesWithStatus.Length; countryCount++)
                        {
                            if ((countriesInDataTable[countryCount].CompareTo(setUpCountry) == 0) &&
                               (listOfCountriesWithStatus[countryCount].CompareTo("C") == 0))
                            {
                                result = true;
                                break;
                            }
                        }
                    }
                    if (result)
                        break;
                }
            }
            return result;
        }

        /// <summary>
        /// Determines if enabling radios is allowed with the camera and software version.
        /// </summary>
        private bool RadioEnablingAllowed(JsonCameraInfo_Rev3 camInfo, CameraVersionInfo cameraVersion)
        {
            
            // Decides by model family alone, apart from one version condition for the X families;
            // null inputs or a model matching none of the lists give false.
            if ((camInfo == null) ||
                (cameraVersion == null))
            {
                return false;
            }

            // The whole upper-cased serial is matched here, so each pattern carries the dash that
            // follows the model.
            string cameraModel = camInfo.camera_serial_number.ToUpperInvariant();
            var cameraFamily = CameraInformation.GetCameraFamily(cameraModel);

            // T200,T300,T400,T401,T450,T450S,T480,T32+ Families
            if (StringUtilities.StringMatchesRegularExpression(cameraModel, new[]
                {
                    @"T.200\-.*", @"T.200P\-.*",
                    @"T.300\-.*", @"T.300\+\-.*", @"T.300P\-.*",
                    @"T.400\-.*", @"T.400\+\-.*", @"T.400P\-.*",
                    @"T.401\-.*", @"T.401P\-.*",
                    @"T.450\-.*", @"T.450P\-.*",
                    @"T.450S\-.*", 
                    @"T.480\-.*", @"T.480P\-.*",@"T.32\+\-.*"
                }))
                return true;

            // T.X500, T.X501, T.X520, T.X560, T.X580 Families
            if (StringUtilities.StringMatchesRegularExpression(cameraModel, new[]
            {
                    @"T.X500\-.*", @"T.X501\-.*",
                    @"T.X520\-.*", @"T.X560\-.*", @"T.X580\-.*"
            }))
            {
                // The X families also need SOC firmware 2.49 or later: 2.48 gives false, 2.49 and
                // 3.0 give true, and a failed check falls through to the next list.
                if (cameraVersion.SOCVersion.Major > 2)
                    return true;
                else if (cameraVersion.SOCVersion.Major == 2 &&
                    cameraVersion.SOCVersion.Mid >= 49)
                    return true;
            }

            // T.S10,T.S20,T.S40,T.S45,T.S50,T.S55,T.S60,T.S65,T.S75 Families
            if (StringUtilities.StringMatchesRegularExpression(cameraModel, new[]
                {
                    @"T.S10\-.*", @"T.S20\-.*",
                    @"T.S40\-.*", @"T.S45\-.*",
                    @"T.S50\-.*", @"T.S55\-.*",
                    @"T.S60\-.*", @"T.S65\-.*",
                    @"T.S75\-.*"
                }))
                return true;

            return false;
        }

      

        /// <summary>
        /// Drops the cached flags on every call, so the camera is always asked again; the new
        /// dictionary is kept in _enabledRadioFlags until the next call. With no engine, or a
        /// failing query, the flags stay null and the radio reads as off.
        /// </summary>
        private bool IsRadioAvailable(EnableRadioForm.EnableType radioType)
        {
            bool result = false;

            if (_enabledRadioFlags != null)
            {
                _enabledRadioFlags.Clear();
                _enabledRadioFlags = null;
            }
            
            if (Manager.Engine != null)
            {
                // The query runs under a lock on the engine object, so calls made here from
                // different threads do not overlap.
                lock (Manager.Engine)
                {
                    if (_enabledRadioFlags == null)
                    {
                        try
                        {
                            if ((Manager != null) &&
                                (Manager.Engine != null))
                            {
                                Dictionary<string, string> state = 
                                    Manager.Engine.GetRadioEnabled();
                                if (state != null)
                                {
                                    _enabledRadioFlags = state;
                                }
                            }
                        }
                        catch
                        {
                        }
                    }
                    if (_enabledRadioFlags != null)
                    {
                        // Each form type reads its own key: WiFi reads wifi, BluetoothClassic
                        // bluetooth, BluetoothLowEnergy cnxbt, CNX cnx. A missing key gives false,
                        // and a value counts as on only if it equals ON ignoring case.
                        switch (radioType)
                        {
                            case EnableRadioForm.EnableType.WiFi:
                                if (_enabledRadioFlags.ContainsKey("wifi"))
                                {
                                    result =
                                        (_enabledRadioFlags["wifi"].ToUpper().CompareTo("ON") == 0);
                                }
                                break;
                            case EnableRadioForm.EnableType.BluetoothClassic:
                                if (_enabledRadioFlags.ContainsKey("bluetooth"))
                                {
                                    result =
                                        (_enabledRadioFlags["bluetooth"].ToUpper().CompareTo("ON") == 0);
                                }
                                break;
                            case EnableRadioForm.EnableType.BluetoothLowEnergy:
                                if (_enabledRadioFlags.ContainsKey("cnxbt"))
                                {
                                    result =
                                        (_enabledRadioFlags["cnxbt"].ToUpper().CompareTo("ON") == 0);
                                }
                                break;
                            case EnableRadioForm.EnableType.CNX:
                                if (_enabledRadioFlags.ContainsKey("cnx"))
                                {
                                    result =
                                        (_enabledRadioFlags["cnx"].ToUpper().CompareTo("ON") == 0);
                                }
                                break;
                        }
                    }
                }
            }

            return result;
        }

        /// <summary>
        /// Asks the camera for its info on every read; only a WinUSB connection is considered, and
        /// a failing query, a serial without a dash or a model outside both lists gives false.
        /// </summary>
        private bool RemoteDisplayEnabled
        {
            get
            {
                bool result = false;

                if (Manager != null)
                {
                    if (Manager.EngineState == EngineState.ENGINE_CONNECTED_WINUSB)
                    {
                        JsonCameraInfo_Rev3 camInfo = null;

                        if (camInfo == null)
                        {
                            if (Manager.Engine != null)
                            {
                                try
                                {
                                    camInfo = Manager.Engine.GetCameraInfo_Rev3();
                                }
                                catch
                                {
                                    camInfo = null;
                                }
                            }
                        }

                        if (camInfo != null)
                        {
                            // The model is the text before the first dash, so these patterns carry
                            // no dash, unlike the ones in RadioEnablingAllowed.
                            string[] serialNoSplit = camInfo.camera_serial_number.ToUpperInvariant().Split('-');
                            if (serialNoSplit.Length > 1)
                            {
                                string cameraModel = serialNoSplit[0];

                                // T.200,T.300,T.400,T.401,T.450,T.450S,T.480,T.32+ Families
                                if (StringUtilities.StringMatchesRegularExpression(cameraModel, new[]
                                {
                                    "T.200",  "T.200P",
                                    "T.300",  "T.300\\+",  "T.300P",
                                    "T.400",  "T.400\\+",  "T.400P",
                                    "T.401",  "T.401P",
                                    "T.450",  "T.450P",
                                    "T.450S", 
                                    "T.480",  "T.480P",  "T.32\\+",
                                    
                                    "T.X500", "T.X501",
                                    "T.X520", "T.X560","T.X580" 
                                }))
                                    result = true;

                                // T.S60,T.S65,T.S75 Families
                                if (StringUtilities.StringMatchesRegularExpression(cameraModel, new[]
                                {
                                    "T.S60",
                                    "T.S65",
                                    "T.S75"
                                }))
                                    result = true;
                            }
                        }
                    }
                }

                return result;
            }
        }

        /// <summary>
        /// Shared busy flag for menu commands. Before any SD-card run sdCardThread is null and the
        /// getter returns the last value set; after a run has created the thread, the getter
        /// replaces the stored value with the timeout timer's Enabled state on every read.
        /// </summary>
        public bool CameraCommunicationInProgress
        {
            get
            {
                if ((this.sdCardThread != null) &&
                    (this.timeoutTimer != null) &&
                    (this.timeoutTimer.Enabled))
                {
                    cameraCommunicationInProgress = true;
                }
                else
                if ((this.sdCardThread != null) &&
                    (this.timeoutTimer != null) &&
                    (!this.timeoutTimer.Enabled))
                {
                    cameraCommunicationInProgress = false;
                }
                return cameraCommunicationInProgress;
            }
            set
            {
                cameraCommunicationInProgress = value;
            }
        }

        /// <summary>
        /// One expected combination of component versions: for a given SOC version and device type,
        /// the NIOS and VLCM versions a consistent camera reports.
        /// </summary>
        private struct _FWparts
        {
            public VersionInfo SOC;
            public GeminiCamera.CoreLibrary_DeviceType DeviceType;
            public VersionInfo NIOS;
            public VersionInfo VLCM;

            public _FWparts(VersionInfo soc, GeminiCamera.CoreLibrary_DeviceType deviceType,
                            VersionInfo nios, VersionInfo vlcm)
            {
                SOC = soc;
                DeviceType = deviceType;
                NIOS = nios;
                VLCM = vlcm;
            }
        }

        /// <summary>
        /// Indicates the operations to be done 
        /// </summary>
        private enum RecursiveAction
        {
            /// <summary>
            /// Downloads files
            /// </summary>
            Download,

            /// <summary>
            /// Deletes files
            /// </summary>
            Delete,

            /// <summary>
            /// Downloads files then deletes them
            /// </summary>
            DownloadThenDelete,

            /// <summary>
            /// Counts files
            /// </summary>
            Enumerate
        }

        // Known Firmware Versions.  Use this to determine if the firmware, while
        // it may claim to be at a certain level, is the same as the expected.
        readonly _FWparts[] _knownFirmwareVersions =
            {
            new _FWparts(VersionInfo.New(3, 8, 12), GeminiCamera.CoreLibrary_DeviceType.GeminiCamera,
                           VersionInfo.New(1, 2, 55), VersionInfo.New(2, 2, 0)),
            new _FWparts(VersionInfo.New(3, 8, 12), GeminiCamera.CoreLibrary_DeviceType.CinderCamera,
                           VersionInfo.New(4, 4, 18), VersionInfo.New(2, 3, 0)),
            new _FWparts(VersionInfo.New(3, 10, 6), GeminiCamera.CoreLibrary_DeviceType.GeminiCamera,
                           VersionInfo.New(1, 2, 55), VersionInfo.New(2, 2, 0)),
            new _FWparts(VersionInfo.New(3, 10, 6), GeminiCamera.CoreLibrary_DeviceType.CinderCamera,
                           VersionInfo.New(4, 4, 20), VersionInfo.New(2, 3, 0))
            };

        // Hard-coded data to preclude editing of files to create this table of suitable countries.
        // Each row lists, per country, whether radio enabling is certified (C) or not (N) for a model family.

        private string[] radioCertsRawData =
                { "Model,Business Unit,Type,Project,Argentina,Brazil,Canada,Chile,Ecuador,Mexico,Trinidad and Tobago,Peru,United States,EU,Israel,Kuwait,Qatar,Russia,South Africa,Turkey,United Arab Emirates,Australia,China,Hong Kong SAR,Indonesia,India,Japan,Korea,Malaysia,New Zealand,Philippines,Singapore,Taiwan,Thailand,Vietnam",
                 "T.200|T.300|T.400|T.32\\+,TI,WiFi_BT_BLE,Gemini,C,C,C,C,C,C,C,C,C,C,C,N,N,C,C,C,C,C,C,C,C,C,C,C,C,C,C,C,C,C,C",
                 "T.450|T.450S|T.480|T.401\\+,TI,WiFi_BT_BLE,Snow,C,C,C,C,C,C,C,C,C,C,C,N,N,C,C,C,C,C,C,C,N,C,C,C,C,C,N,C,C,C,C",
                 "T.X500|T.X580|T.X501,TI,WiFi_BT_BLE,Snow,C,C,C,C,C,C,C,C,C,C,N,C,N,C,C,C,C,C,C,C,C,C,C,C,C,C,C,C,C,C,C",
                 "PT.120,TI,WiFi,Rex,C,C,C,C,C,C,C,C,C,C,C,C,C,C,C,C,C,C,C,C,C,C,C,C,C,C,C,C,C,C,C",
                 "T.X520|T.X560,TI,WiFi_BT_BLE,Orion ,C,C,C,C,C,C,C,N,C,C,N,C,N,C,C,C,C,C,C,C,N,C,C,C,C,C,C,C,C,C,C",
                 "T.S.0|T.S.5|T.S60\\+,TI,WiFi_BT_BLE,Aurora,C,C,C,C,C,C,C,C,C,C,C,C,N,C,C,C,C,C,C,C,N,C,C,C,C,C,N,C,C,C,C",
                 "T.S75\\+|T.55\\+,TI,WiFi_BT_BLE,Daytona,C,C,C,N,C,C,C,C,C,C,N,C,C,C,C,C,N,C,C,C,N,C,C,C,C,C,N,C,C,C,C",
                 "T.S20\\+,TI,WiFi_BT_BLE,Raptor,C,C,C,C,C,C,C,C,C,C,C,C,N,C,C,C,C,C,C,C,C,C,C,C,C,C,C,C,C,C,C",
                 "RSE300|RSE600,TI,WiFi,Providence_Creed,N,N,C,N,C,N,C,N,C,C,N,N,C,N,N,C,N,C,N,C,C,C,N,N,C,N,N,N,N,N,C"};

        /// <summary>
        /// Country name and three-letter code pairs separated by a comma. A name must equal a
        /// header column of radioCertsRawData to be found there, and a code not in this list, such
        /// as EU, is used as it is.
        /// </summary>
        private string[] _iso3166List_raw = new string[]{
                "Albania, ALB",	"Armenia,ARM" , "Argentina, ARG",	"Austria,AUT", "Australia, AUS",	"Azerbaijan,AZE","Belgium, BEL","Bulgaria,BGR","Bahrain, BHR","Brunei,BRN", 
                "Bolivia, BOL","Brazil,BRA","Belarus, BLR","Belize,BLZ","Canada, CAN","Caribbean,CAR","Chile,CHL","China, CHN","Colombia,COL","Costa Rica,CRI","Czech Republic,CZE",
                "Germany, DEU","Denmark,DNK","Dominican Republic,DOM","Algeria, DZA","Ecuador,ECU","Estonia, EST","Egypt,EGY","Spain, ESP","Finland,FIN","Faroe Islands,FRO",
                "France, FRA","United Kingdom, GBR","Georgia,GEO","Greece, GRC","Guatemala,GTM","Hong Kong SAR, HKG","Honduras,HND","Croatia, HRV","Hungary,HUN","Indonesia, IDN",
                "Ireland,IRL","Israel, ISR","India,IND","Iraq, IRQ","Iran,IRN","Iceland, ISL","Italy,ITA","Jamaica, JAM","Jordan,JOR","Japan, JPN",
                "Kenya,KEN","Kyrgyzstan, KGZ","Korea,KOR","Kuwait, KWT","Kazakhstan,KAZ","Lebanon, LBN","Liechtenstein,LIE","Lithuania, LTU","Luxembourg,LUX","Latvia, LVA",
                "Libya,LBY","Morocco, MAR","Monaco,MCO","FYROM, MKD","Mongolia,MNG","Macau SAR,MAC","Maldives, MDV","Mexico,MEX","Malaysia, MYS","Nicaragua,NIC",
                "The Netherlands,NLD","Norway, NOR","New Zealand, NZL","Oman,OMN","Panama, PAN","Peru,PER","Philippines, PHL","Pakistan,PAK","Poland, POL","Puerto Rico, PRI",
                "Portugal,PRT","Paraguay, PRY","Qatar,QAT","Romania, ROM","Russia,RUS","Saudi Arabia,SAU","Sweden, SWE","Singapore,SGP","Slovenia, SVN","Slovakia,SVK",
                "Serbia, SPB","El Salvador, SLV","South Africa,ZAF","Switzerland, CHE","Syria,SYR","Thailand,THA","Tunisia, TUN","Turkey,TUR","Trinidad and Tobago, TTO","Taiwan,TWN",
                "Ukraine, UKR","United Arab Emirates, ARE","United States, USA","Uruguay,URY","Uzbekistan, UZB","Venezuela,VEN","Vietnam, VNM","Yemen,YEM","Zimbabwe, ZWE"};

        /// <summary>
        /// These names are compared with the region's English name and must equal it exactly.
        /// </summary>
        private string[] _iso3166List_Europe_raw = new string[]{ "Austria", 
        "Belgium","Bulgaria","Croatia","Cyprus","Czech Republic","Denmark","Estonia",
        "Finland","France",
        "Germany","Greece","Hungary","Ireland",
        "Italy", "Latvia","Lithuania",
        "Luxembourg", "Malta",
        "Netherlands","Poland","Portugal",
        "Romania","Slovakia","Slovenia",
        "Spain","Sweden" };

        /// <summary>
        /// Radio states from the last IsRadioAvailable call, keyed by the camera's radio names.
        /// </summary>
        private Dictionary<string, string> _enabledRadioFlags;
      

        /// <summary>
        /// Backing field of CameraCommunicationInProgress; SDCardWorker clears it by reference when
        /// a run ends, and EnableToolMenu reads it directly, bypassing the property's timer logic.
        /// </summary>
        private bool cameraCommunicationInProgress = false;
        /// <summary>
        /// Both names are looked up in the root of the eMMC file system, ignoring case.
        /// </summary>
        private const string _SOURCE_CODE_FILENAME = "SourceCode.zip";
        private const string _CAL_CERT_FILENAME = "CalibrationCertificate.pdf";

        /// <summary>
        /// Existence cache for SourceCode.zip; the cached answer is used only while the known flag
        /// is true.
        /// </summary>
        bool _sourceCodeFileExistsInCamera = false;
        bool _sourceCodeFileExistenceIsKnown = false;

        /// <summary>
        /// Each rebuild by populateToolBarButtonContextMenu creates new items and stores them here,
        /// except that the source-code and certificate items are replaced only when those files
        /// exist on the camera.
        /// </summary>
        private MenuItem updateFirmware;
        private MenuItem separatorRadios;
        private MenuItem radioEnableWifi_testing;
        private MenuItem radioEnableWifi;
        // Not in the menu (its one radio item enables every radio), but switched off with it, so they must exist.
        private MenuItem radioEnableBluetoothClassic = new MenuItem();
        private MenuItem radioEnableBluetoothLowEnergy = new MenuItem();
        private MenuItem radioEnableCNXWirelessSystem = new MenuItem();


        private MenuItem remoteDisplay;
        private MenuItem downloadNew;
        private MenuItem downloadAll;
        private MenuItem downloadAllAndDelete;
        private MenuItem deleteAll;
        private MenuItem uploadLogoToCamera;
        private MenuItem downloadSourceCodeFromCamera;
        private MenuItem downloadCalCertFromCameraC;
        private MenuItem deleteSourceCodeFromCamera;
        private MenuItem uploadAnnotationFileToCamera;
        private MenuItem restoreFactorySettings;


        /// <summary>
        /// Worker of the latest SD-card run; it stays set after the run ends, which changes what
        /// CameraCommunicationInProgress returns.
        /// </summary>
        private Thread sdCardThread = null;
        #region General common functions
        #region File Download and Delete
        /// <summary>
        /// A camera folder with this name, in any case, gets no host subfolder, so its contents
        /// land directly in the chosen folder.
        /// </summary>
        private const string DCIM = "DCIM";
        /// <summary>
        /// Written into the chosen host folder and loaded from there on the next run, so downloads
        /// into the same folder append to one log.
        /// </summary>
        private const string SD_CARD_DOWNLOAD_LOG_XML_FILE = "SDCardDownloadLog.xml";
        /// <summary>
        /// HRESULT of a sharing violation; the log, stylesheet and report writers switch to a
        /// numbered file name when they see it.
        /// </summary>
        private const int HRESULT_FILE_LOCKED = -2147024864;

        /// <summary>
        /// SDCardWorker compares exception messages with this text to choose the non-writable media
        /// message.
        /// </summary>
        private const string SD_CARD_FILE_DELETE_FAILED = "SD Card File Delete Failed";

        /// <summary>
        /// Runs the same Download action as DownloadAllClick.
        /// </summary>
        private void DownloadNewClick(object sender, EventArgs e)
        {
            if (!CameraCommunicationInProgress)
            {
                this.ProcessRecursiveAction(RecursiveAction.Download);
            }
        }

        private void DownloadAllClick(object sender, EventArgs e)
        {
            if (!CameraCommunicationInProgress)
            {
                this.ProcessRecursiveAction(RecursiveAction.Download);
            }
        }

        /// <summary>
        /// Downloads and then deletes each file the download branch reached.
        /// </summary>
        private void DownloadAllAndDeleteClick(object sender, EventArgs e)
        {
            if (!CameraCommunicationInProgress)
            {
                this.ProcessRecursiveAction(RecursiveAction.DownloadThenDelete);
            }
        }

        /// <summary>
        /// Deletes without downloading; ProcessRecursiveAction asks for confirmation first.
        /// </summary>
        private void DeleteAllClick(object sender, EventArgs e)
        {
            if (!CameraCommunicationInProgress)
            {
                this.ProcessRecursiveAction(RecursiveAction.Delete);
            }
        }
        /// <summary>
        /// Checks if this is a Gemini camera
        /// </summary>
        private bool IsGeminiCamera()
        {
            // Queries the camera info on each call and matches the upper-cased serial against
            // GeminiCamera's model prefix list; no engine gives false. Unlike IsOrionCamera, an
            // exception from the query reaches the caller.
            bool result = false;

            JsonCameraInfo_Rev3 camInfo = null;

            if (camInfo == null)
            {
                if ((Manager != null) &&
                    (Manager.Engine != null))
                {
                    camInfo = Manager.Engine.GetCameraInfo_Rev3();
                }
            }

            if (camInfo != null)
            {
                if (StringUtilities.StringMatchesRegularExpression(camInfo.camera_serial_number.ToUpperInvariant(),
                                                               GeminiCamera._geminiCameraModelPrefixList))
                {
                    result = true;
                }
            }

            return result;
        }

        /// <summary>
        /// Checks if this is a Orion camera
        /// </summary>
        private bool IsOrionCamera()
        {
            // Same test against the Orion prefix list, but any exception is swallowed and gives
            // false; EnableToolMenu and the menu builder use it to enable the annotation upload.
            bool result = false;

            JsonCameraInfo_Rev3 camInfo = null;

            try
            {

                if (camInfo == null)
                {
                    if ((Manager != null) &&
                        (Manager.Engine != null))
                    {
                        camInfo = Manager.Engine.GetCameraInfo_Rev3();
                    }
                }

                if (camInfo != null)
                {
                    if (StringUtilities.StringMatchesRegularExpression(camInfo.camera_serial_number.ToUpperInvariant(),
                                                                   GeminiCamera._orionCameraModelPrefixList))
                    {
                        result = true;
                    }
                }
            }
            catch { }

            return result;
        }

        /// <summary>
        /// Pauses the camera-list refresh and its timer handling, asks for a target file, switches
        /// the camera to remote mode, copies the certificate straight into that file and reports
        /// the outcome. The mode is put back in finally; it starts as local, so if reading the
        /// current mode throws, local is restored. Cancelling the dialog skips the transfer but
        /// still resumes the refresh.
        /// </summary>
        private void DownloadCalCertFromCameraClick(object sender, EventArgs e)
        {
            Manager.StopRefreshingAvailableCamerasList();
            Manager.ProcessAvailableCameraTimerEvents = false;

            string destinationFileName = string.Empty;

            SaveFileDialog destinationFileDialog = new SaveFileDialog();
            string SourceCode = LanguageLookup.GetString("CALIBRATION_CERTIFICATE");
            string title = LanguageLookup.GetString("SELECT_FILENAME_TO_DOWNLOAD_FILE_TO").Replace("%1", SourceCode);
            destinationFileDialog.Title = title;

            destinationFileDialog.InitialDirectory = @"c:\";
            destinationFileDialog.Filter = LanguageLookup.GetString("FILTER_PDF_FILES_ZIP");
            destinationFileDialog.FilterIndex = 1;
            destinationFileDialog.RestoreDirectory = true;
            destinationFileDialog.OverwritePrompt = true;

            if (destinationFileDialog.ShowDialog() == DialogResult.OK)
            {
                GeminiCamera.CameraCommunicationMode cameraModeReverseOnFinish = GeminiCamera.CameraCommunicationMode.local;

                try
                {
                    destinationFileName = destinationFileDialog.FileName;
                    if (!string.IsNullOrEmpty(destinationFileName))
                    {
                        // An existing target is removed first, since overwriting was already
                        // confirmed in the dialog; a failed delete is ignored and the transfer is
                        // still tried.
                        if (File.Exists(destinationFileName))
                        {
                            try { File.Delete(destinationFileName); }
                            catch { }
                        }

                        cameraModeReverseOnFinish = Manager.Engine.CameraMode;
                        Manager.Engine.CameraMode = GeminiCamera.CameraCommunicationMode.remote;

                        // Copies the certificate from the eMMC root, by its fixed name, directly
                        // into the chosen file.
                        Manager.Engine.GetFileContents_ToTempFile("/camera/filesystem/eMMC/" + _CAL_CERT_FILENAME, -1, -1, destinationFileName);
                        SourceCode = LanguageLookup.GetString("CALIBRATION_CERTIFICATE");
                        title = LanguageLookup.GetString("DOWNLOAD_FILE_COMPLETE_SUCCESS").Replace("%1", SourceCode);
                        MessageBox.Show(title);
                    }
                }
                catch (Exception)
                {
                    SourceCode = LanguageLookup.GetString("CALIBRATION_CERTIFICATE");
                    title = LanguageLookup.GetString("DOWNLOAD_FILE_COMPLETE_FAILED").Replace("%1", SourceCode);
                    MessageBox.Show(title);
                }
                finally
                {
                    Manager.Engine.CameraMode = cameraModeReverseOnFinish;
                }
            }

            Manager.ProcessAvailableCameraTimerEvents = true;
            Manager.StartRefreshingAvailableCamerasList();
        }


        /// <summary>
        /// Same sequence as the certificate download, for SourceCode.zip with a ZIP filter.
        /// </summary>
        private void DownloadSourceCodeFromCameraClick(object sender, EventArgs e)
        {
            Manager.StopRefreshingAvailableCamerasList();
            Manager.ProcessAvailableCameraTimerEvents = false;

            string destinationFileName = string.Empty;

            SaveFileDialog destinationFileDialog = new SaveFileDialog();
            string SourceCode = LanguageLookup.GetString("SOURCE_CODE");
            string title = LanguageLookup.GetString("SELECT_FILENAME_TO_DOWNLOAD_FILE_TO").Replace("%1", SourceCode);
            destinationFileDialog.Title = title;

            destinationFileDialog.InitialDirectory = @"c:\";
            destinationFileDialog.Filter = LanguageLookup.GetString("FILTER_SOURCE_CODE_FILES_ZIP");
            destinationFileDialog.FilterIndex = 1;
            destinationFileDialog.RestoreDirectory = true;
            destinationFileDialog.OverwritePrompt = true;

            if (destinationFileDialog.ShowDialog() == DialogResult.OK)
            {
                GeminiCamera.CameraCommunicationMode cameraModeReverseOnFinish = GeminiCamera.CameraCommunicationMode.local;

                try
                {
                    destinationFileName = destinationFileDialog.FileName;
                    if (!string.IsNullOrEmpty(destinationFileName))
                    {
                        if (File.Exists(destinationFileName))
                        {
                            try { File.Delete(destinationFileName); }
                            catch { }
                        }

                        cameraModeReverseOnFinish = Manager.Engine.CameraMode;
                        Manager.Engine.CameraMode = GeminiCamera.CameraCommunicationMode.remote;

                        Manager.Engine.GetFileContents_ToTempFile("/camera/filesystem/eMMC/" + _SOURCE_CODE_FILENAME, -1, -1, destinationFileName);
                        SourceCode = LanguageLookup.GetString("SOURCE_CODE");
                        title = LanguageLookup.GetString("DOWNLOAD_FILE_COMPLETE_SUCCESS").Replace("%1", SourceCode);
                        MessageBox.Show(title);
                    }
                }
                catch (Exception)
                {
                    SourceCode = LanguageLookup.GetString("SOURCE_CODE");
                    title = LanguageLookup.GetString("DOWNLOAD_FILE_COMPLETE_FAILED").Replace("%1", SourceCode);
                    MessageBox.Show(title);
                }
                finally
                {
                    Manager.Engine.CameraMode = cameraModeReverseOnFinish;
                }
            }

            Manager.ProcessAvailableCameraTimerEvents = true;
            Manager.StartRefreshingAvailableCamerasList();
        }

        private void DeleteSourceCodeFromCameraClick(object sender, EventArgs e)
        {
            // Deletes SourceCode.zip from the eMMC root in remote mode with no confirmation and
            // restores the mode in finally. The next menu rebuild lists the camera again, so the
            // delete items disappear once the file is gone.
            Manager.StopRefreshingAvailableCamerasList();
            Manager.ProcessAvailableCameraTimerEvents = false;

            GeminiCamera.CameraCommunicationMode cameraModeReverseOnFinish = GeminiCamera.CameraCommunicationMode.local;

            try
            {
                cameraModeReverseOnFinish = Manager.Engine.CameraMode;
                Manager.Engine.CameraMode = GeminiCamera.CameraCommunicationMode.remote;
                Manager.Engine.DeleteFile(GeminiCamera.FilesystemRoot.eMMC, "/" + _SOURCE_CODE_FILENAME);
                MessageBox.Show(LanguageLookup.GetString("DELETE_SOURCE_CODE_COMPLETE_SUCCESS"));
            }
            catch (Exception)
            {
                MessageBox.Show(LanguageLookup.GetString("DELETE_SOURCE_CODE_COMPLETE_FAILED"));
            }
            finally
            {
                Manager.Engine.CameraMode = cameraModeReverseOnFinish;
            }

            Manager.ProcessAvailableCameraTimerEvents = true;
            Manager.StartRefreshingAvailableCamerasList();
        }

        bool _calCertFileExistsInCamera = false;
        bool _calCertFileExistenceIsKnown = false;

        private bool SourceCodeFileExistsInCamera()
        {
            // Lists the eMMC root and compares names ignoring case; with no engine it returns
            // false, and a listing error propagates to the menu builder.
            if (!_sourceCodeFileExistenceIsKnown)
                _sourceCodeFileExistsInCamera = false;

            if (Manager.Engine != null)
            {
                // A cached answer is used only when the existence flag is set. Otherwise the answer
                // was cleared above and the file is looked up again, for the camera as it is now.
                if (_sourceCodeFileExistenceIsKnown)
                {
                    return _sourceCodeFileExistsInCamera;
                }

                Dictionary<string, GeminiCamera.CameraDirEntry> directoryEntries =
                    Manager.Engine.GetDirectoryContents(GeminiCamera.FilesystemRoot.eMMC, "/");

                foreach (GeminiCamera.CameraDirEntry dirEntry in directoryEntries.Values)
                {
                    if (dirEntry.Filename.ToUpper().CompareTo(_SOURCE_CODE_FILENAME.ToUpper()) == 0)
                    {
                        _sourceCodeFileExistsInCamera = true;
                         
                        break;
                    }
                }
            }

            return _sourceCodeFileExistsInCamera;
        }


        private bool CalCertFileExistsInCamera()
        {
            // Like SourceCodeFileExistsInCamera, but an entry of size zero or less counts as
            // absent, so an empty certificate gets no download item.
            if (!_calCertFileExistenceIsKnown)
                _calCertFileExistsInCamera = false;

            if (Manager.Engine != null)
            {
                if (_calCertFileExistenceIsKnown)
                {
                    return _calCertFileExistsInCamera;
                }

                Dictionary<string, GeminiCamera.CameraDirEntry> directoryEntries =
                    Manager.Engine.GetDirectoryContents(GeminiCamera.FilesystemRoot.eMMC, "/");

                foreach (GeminiCamera.CameraDirEntry dirEntry in directoryEntries.Values)
                {
                    if (dirEntry.Filename.ToUpper().CompareTo(_CAL_CERT_FILENAME.ToUpper()) == 0)
                    {
                        if (dirEntry.Size <= 0)
                            break;

                        _calCertFileExistsInCamera = true;

                        break;
                    }
                }
            }

            return _calCertFileExistsInCamera;
        }

        private void UploadAnnotationFileToCameraClick(object sender, EventArgs e)
        {
            // Only cameras passing IsOrionCamera are served; others get a message and nothing is
            // sent. The chosen file is loaded as XML first, so a file that is not well-formed ends
            // the upload silently. Files AnnotationUtils recognizes as the old format are
            // converted to the new syntax and sent as UTF-8, others byte for byte. The target is
            // /settings/text_annotations.xml on eMMC, written in remote mode.
            Manager.StopRefreshingAvailableCamerasList();
            Manager.ProcessAvailableCameraTimerEvents = false;

            if (!IsOrionCamera())
            {
                MessageBox.Show(LanguageLookup.GetString("ANNOTATION_UPLOAD_NOT_SUPPORTED"));
                return;
            }

            string sourceFileName = string.Empty;

            OpenFileDialog sourceFileDialog = new OpenFileDialog();
            string title = LanguageLookup.GetString("SELECT_ANNOTATION_FILE_TO_UPLOAD");
            sourceFileDialog.Title = title;
            sourceFileDialog.InitialDirectory = @"c:\";
            sourceFileDialog.Filter = LanguageLookup.GetString("ANNOTATION_FILES_XML");
            sourceFileDialog.FilterIndex = 1;
            sourceFileDialog.RestoreDirectory = true;

            if (sourceFileDialog.ShowDialog() == DialogResult.OK)
            {
                GeminiCamera.CameraCommunicationMode cameraModeReverseOnFinish = GeminiCamera.CameraCommunicationMode.local;

                try
                {
                    sourceFileName = sourceFileDialog.FileName;
                    if (!string.IsNullOrEmpty(sourceFileName))
                    {
                        byte[] transferBytes = null;
                        var restore = new XmlDocument();
                        restore.Load(sourceFileName);

                        if (AnnotationUtils.IsOldSchoolFlexCamType(restore))
						{
                            string transformedXml = AnnotationUtils.ConvertOldAnnotationSyntaxToNew(restore.OuterXml.ToString());
                            transferBytes = Encoding.UTF8.GetBytes(transformedXml);
                        }
						else
						{
                            transferBytes = GetBytesFromFile(sourceFileName);
                        }

                        cameraModeReverseOnFinish = Manager.Engine.CameraMode;
                        Manager.Engine.CameraMode = GeminiCamera.CameraCommunicationMode.remote;

                        Manager.Engine.SendFile(GeminiCamera.FilesystemRoot.eMMC,
                                                "/settings/text_annotations.xml",
                                                transferBytes);

                        Manager.Engine.CameraMode = cameraModeReverseOnFinish;
                    }
                }
                catch (Exception)
                {
                }
                finally
                {
                    Manager.Engine.CameraMode = cameraModeReverseOnFinish;
                }
            }

            Manager.ProcessAvailableCameraTimerEvents = true;
            Manager.StartRefreshingAvailableCamerasList();
        }

        private static byte[] GetBytesFromFile(string fullFilePath)
        {
            // Reads the whole file with one Read call into a buffer sized from the stream length;
            // Convert.ToInt32 throws OverflowException for files over int.MaxValue bytes, and the
            // stream is closed in finally either way.
            FileStream fs = null;
            try
            {
                fs = File.OpenRead(fullFilePath);
                var bytes = new byte[fs.Length];
                fs.Read(bytes, 0, Convert.ToInt32(fs.Length));
                return bytes;
            }
            finally
            {
                if (fs != null)
                {
                    fs.Close();
                    fs.Dispose();
                }
            }
        }

       
        private void UploadLogoToCameraClick(object sender, EventArgs e)
        {
            // Scales the chosen image into the camera's logo box, encodes it as PNG and sends it
            // to /settings/logo.png on eMMC in remote mode. The camera is then set to the custom
            // logo mode, given F2 and F3 key presses and rebooted. Any failure, including an
            // unreadable image, is swallowed, and the refresh resumes either way.
            Manager.StopRefreshingAvailableCamerasList();
            Manager.ProcessAvailableCameraTimerEvents = false;

            string sourceFileName = string.Empty;

            OpenFileDialog sourceFileDialog = new OpenFileDialog();
            string title = LanguageLookup.GetString("SELECT_LOGO_FILE_TO_UPLOAD");
            sourceFileDialog.Title = title;

            sourceFileDialog.InitialDirectory = @"c:\";
            sourceFileDialog.Filter = LanguageLookup.GetString("IMAGE_FILES_PNG_BMP_JPG_GIF");
            sourceFileDialog.FilterIndex = 1;
            sourceFileDialog.RestoreDirectory = true;

            if (sourceFileDialog.ShowDialog() == DialogResult.OK)
            {
                try
                {
                    sourceFileName = sourceFileDialog.FileName;
                    if (!string.IsNullOrEmpty(sourceFileName))
                    {
                        // The device type selects the box size; PNG encoding keeps the scaled
                        // pixels without loss.
                        Bitmap bitmap = ScaleLogoToCameraDimensions(sourceFileName, Manager.Engine.DeviceType);

                        byte[] transferBytes = null;

                        using (MemoryStream memoryStream = new MemoryStream())
                        {
                            bitmap.Save(memoryStream, System.Drawing.Imaging.ImageFormat.Png);
                            transferBytes = memoryStream.ToArray();
                        }

                        GeminiCamera.CameraCommunicationMode cameraModeReverseOnFinish =
                            Manager.Engine.CameraMode;
                        Manager.Engine.CameraMode =
                            GeminiCamera.CameraCommunicationMode.remote;

                        Manager.Engine.SendFile(GeminiCamera.FilesystemRoot.eMMC,
                                                 "/settings/logo.png", transferBytes);
                        Manager.Engine.CameraMode = cameraModeReverseOnFinish;

                        Manager.Engine.SetLogoMode(GeminiCamera.CameraLogoMode.CUSTOM);
                        Manager.Engine.PressAndReleaseKey(GeminiCamera.Qt_Keymapping.Qt_Key_F2, 5);
                        Manager.Engine.PressAndReleaseKey(GeminiCamera.Qt_Keymapping.Qt_Key_F3, 5);
                        Manager.Engine.Reboot();
                    }
                }
                catch (Exception)
                {
                }
            }

            Manager.ProcessAvailableCameraTimerEvents = true;
            Manager.StartRefreshingAvailableCamerasList();
        }

        private Bitmap ScaleLogoToCameraDimensions(string logoFileName, GeminiCamera.CoreLibrary_DeviceType deviceType)
        {
            // The box is 118 by 39 pixels, or 59 by 20 for the AuroraEngine and AuroraDebugEngine
            // types; the image is fitted inside with its aspect ratio kept and redrawn with
            // bicubic interpolation onto a bitmap of exactly the fitted size.
            Size targetsize = new Size(118, 39);
            if ((deviceType == GeminiCamera.CoreLibrary_DeviceType.AuroraEngine) ||
                (deviceType == GeminiCamera.CoreLibrary_DeviceType.AuroraDebugEngine))
            {
                targetsize.Width = 59;
                targetsize.Height = 20;
            }

            Bitmap bmp1 = new Bitmap(logoFileName);
            Size sizedemo = this.ScaleImageSizeToTargetSizeMaintainingAspectRatio(bmp1.Size, targetsize);

            Bitmap bitmap = new Bitmap(sizedemo.Width, sizedemo.Height);
            Graphics g = Graphics.FromImage(bitmap);
            g.InterpolationMode = System.Drawing.Drawing2D.InterpolationMode.HighQualityBicubic;
            g.DrawImage(bmp1, 0, 0, sizedemo.Width, sizedemo.Height);
            g.Dispose();

            return bitmap;
        }

        private Size ScaleImageSizeToTargetSizeMaintainingAspectRatio(Size originalImageSize, Size targetSpaceSize)
        {
            // Compares the image's width-to-height ratio with the box's: a wider image takes the
            // full box width and a scaled height, otherwise the full height and a scaled width,
            // truncated to whole pixels. Example with the 118 by 39 box (ratio about 3.03): 400 by
            // 100 (ratio 4) gives 118 by 29, and 300 by 100 (ratio 3) gives 117 by 39. Smaller
            // images are scaled up to the box the same way.
            Size result = new Size();

            //original width and height
            var originalWidth = (double)originalImageSize.Width;
            var originalHeight = (double)originalImageSize.Height;

            // max size you allow the image to be
            var resizeSpaceWidth = (double)targetSpaceSize.Width;
            var resizeSpaceHeight = (double)targetSpaceSize.Height;

            // aspect ratio
            double aspectRatio = originalWidth / originalHeight;
            double resizeSpaceAspectRatio = resizeSpaceWidth / resizeSpaceHeight;

            if (aspectRatio > resizeSpaceAspectRatio)
            {
                result.Width = targetSpaceSize.Width;
                result.Height = (int)(targetSpaceSize.Width / aspectRatio);
            }
            else
            {
                result.Width = (int)(targetSpaceSize.Height * aspectRatio);
                result.Height = targetSpaceSize.Height;
            }

            return result;
        }

        private void RestoreFactorySettingsClick(object sender, EventArgs e)
        {
            // Calls the engine's Reset without confirmation, with the camera-list refresh paused
            // around it; no mode switch is made here.
            Manager.StopRefreshingAvailableCamerasList();
            Manager.ProcessAvailableCameraTimerEvents = false;

            Manager.Engine.Reset();

            Manager.ProcessAvailableCameraTimerEvents = true;
            Manager.StartRefreshingAvailableCamerasList();
        }

        private void RadioEnableWifi_testing_Click(object sender, System.EventArgs e)
        {
            // Flips the Wi-Fi state read from the camera; the setter switches Wi-Fi, Bluetooth and
            // cnxbt together.
            WiFiRadioIsActive = !WiFiRadioIsActive;
        }

        private void EnableWifiClick(object sender, System.EventArgs e)
        {
            // Ignored while another camera command or a firmware install runs. An open firmware
            // form is closed before the radio form starts. ShowEnableCnxDialog only starts the
            // form's thread and returns, so the busy flag is set just for that call.
            if (!CameraCommunicationInProgress && !firmwareUpdateInProgress)
            {
                CameraCommunicationInProgress = true;

                if (this.IsUpdateFirmwareFormOpen)
                {
                    this.updateForm.Close();
                }

                ShowEnableCnxDialog(EnableRadioForm.EnableType.WiFi);

                CameraCommunicationInProgress = false;
            }
        }

        private void EnableBluetoothClassicClick(object sender, System.EventArgs e)
        {
            // Same flow as EnableWifiClick, for Bluetooth Classic.
            if (!CameraCommunicationInProgress && !firmwareUpdateInProgress)
            {
                CameraCommunicationInProgress = true;

                if (this.IsUpdateFirmwareFormOpen)
                {
                    this.updateForm.Close();
                }

                ShowEnableCnxDialog(EnableRadioForm.EnableType.BluetoothClassic);

                CameraCommunicationInProgress = false;
            }
        }
        private void EnableBluetoothLowEnergyClick(object sender, System.EventArgs e)
        {
            // Same flow as EnableWifiClick, for Bluetooth Low Energy.
            if (!CameraCommunicationInProgress && !firmwareUpdateInProgress)
            {
                CameraCommunicationInProgress = true;

                if (this.IsUpdateFirmwareFormOpen)
                {
                    this.updateForm.Close();
                }

                ShowEnableCnxDialog(EnableRadioForm.EnableType.BluetoothLowEnergy);

                CameraCommunicationInProgress = false;
            }
        }
        private void EnableCNXWirelessSystemClick(object sender, System.EventArgs e)
        {
            // Same flow as EnableWifiClick, for the CNX radio type.
            if (!CameraCommunicationInProgress && !firmwareUpdateInProgress)
            {
                CameraCommunicationInProgress = true;

                if (this.IsUpdateFirmwareFormOpen)
                {
                    this.updateForm.Close();
                }

                ShowEnableCnxDialog(EnableRadioForm.EnableType.CNX);

                CameraCommunicationInProgress = false;
            }
        }

        private void UpdateFirmwareClick(object sender, EventArgs e)
        {
            // ShowFirmwareUpdateDialog starts the form on its own thread and returns at once, so
            // the busy flag covers only the start-up; while the form is open, EnableToolMenu
            // disables the transfer items through IsUpdateFirmwareFormOpen.
            if (!CameraCommunicationInProgress)
            {
                CameraCommunicationInProgress = true;

                ShowFirmwareUpdateDialog();

                CameraCommunicationInProgress = false;
            }
        }
        /// <summary>
        /// Actions to perform upon enable wifi/bluetooth form completion.
        /// </summary>
        /// <param name="sender">Event source.</param>
        /// <param name="e">Event arguments.</param>
        private void EnableWFBTFormClosed(object sender, EventArgs e)
        {
            // Runs on the radio form's thread when it closes and recomputes the menu, so items
            // disabled while the form was open come back.
            EnableToolMenu();
        }

        /// <summary>
        /// Actions to perform upon firware update form completion.
        /// </summary>
        /// <param name="sender">Event source.</param>
        /// <param name="e">Event arguments.</param>
        private void FirmwareUpdateFormClosed(object sender, EventArgs e)
        {
            // Runs on the firmware form's thread. The camera is reported disconnected, then
            // scanning, list refresh and timer handling are turned back on, undoing
            // ShowFirmwareUpdateDialog. The list is refreshed before ManagerConnectionChanged so
            // the connection is judged against the current cameras.
            if (CameraDisconnected != null)
            {
                CameraDisconnected(this, null);
            }

            CameraScanningActive = true;
            Manager.StartRefreshingAvailableCamerasList();
            Manager.ProcessAvailableCameraTimerEvents = true;
            Manager.RefreshAvailableCamerasCollection();

            ManagerConnectionChanged(null, null);
            UpdateMenuItemUpdateFirmware();
        }
    

        #endregion File Download and Delete

        /// <summary>
        /// Helper to take care of connection changes.
        /// </summary>
        /// <param name="sender">Event source.</param>
        /// <param name="e">Event arguments.</param>
        private void ManagerConnectionChanged(object sender, EventArgs e)
        {
            // Subscribed to the manager's ConnectionChanged event by StartFirmwareManager. The
            // icon follows whether any camera is listed. If the connected camera is still listed
            // nothing else changes; otherwise the old connection is reported lost, the firmware
            // form is closed and the connection is closed.
            if (Manager != null)
            {
                Collection<SsdpDevice> availableCameras = Manager.AvailableCameras;
                if (availableCameras.Count > 0)
                {
                    ShowIcon();
                }
                else
                {
                    HideIcon();
                }

                SsdpDevice connectedDevice = Manager.GetCurrentConnectedDevice();
                bool connectedDeviceStillAvailable = false;
                if (connectedDevice != null)
                {
                    foreach (SsdpDevice device in availableCameras)
                    {
                        // Cameras are matched by their Location value, not by object identity.
                        if (device.Location == connectedDevice.Location)
                        {
                            connectedDeviceStillAvailable = true;
                            break;
                        }
                    }
                }

                if (connectedDevice != null)
                {
                    if (connectedDeviceStillAvailable)
                    {
                        return;
                    }
                }

                if (!connectedDeviceStillAvailable)
                {
                    if (connectedDevice != null)
                    {
                        if (CameraDisconnected != null)
                        {
                            CameraDisconnected(this, null);
                        }
                    }

                    if (updateForm != null)
                    {
                        this.updateForm.Close();
                    }

                        Manager.CloseCameraConnection();
                }

                // With exactly one camera listed it is opened automatically; with several the user
                // picks one and CameraClick opens it. Example: two cameras listed, the connected
                // one unplugged, leaves one camera, so the close is followed by opening the
                // remaining one.
                if (availableCameras.Count == 1)
                {
                    Manager.OpenCameraConnection(availableCameras[0]);
                }

                connectedDevice = Manager.GetCurrentConnectedDevice();
                if (connectedDevice != null)
                {
                   // Fetch the camera info right after connecting; try up to 3 times.
                   try
                   {
                       // The loop ends at the first non-null info; an exception stops further
                       // tries, and CameraConnected is still raised.
                       for (int camcountMax = 3; camcountMax > 0; camcountMax--)
                       {
                            JsonCameraInfo_Rev3 camInfo = Manager.Engine.GetCameraInfo_Rev3();
                            if (camInfo != null)
                            {
                                break;
                            }
                        }
                   }
                   catch
                   {
                   }

                    if (CameraConnected != null)
                    {
                        CameraConnected(this, null);
                    }
                }
            }
        }

        private void contextMenu_Popup(object sender, EventArgs e)
        {
            
            // Rebuilds the whole menu each time it opens, so the camera list and the
            // file-dependent items match the camera at that moment, then sets the enabled states.
            populateToolBarButtonContextMenu(ref toolBarButton);
            EnableToolMenu();
        }

        private void ButtonClicked(object sender, EventArgs e)
        {
            if ((sender is System.Windows.Forms.Control) && (contextMenu != null))
            {
                // Shows the drop-down at the button's left edge and at a vertical offset equal to
                // the button's height, relative to the toolbar.
                EnableToolMenu();

                contextMenu.Show((Control)toolBarButton.Parent, new Point(toolBarButton.Rectangle.X,
                                                                          toolBarButton.Rectangle.Height));

            }
        }

        /// <summary>
        /// Opens the remote display of the connected camera.
        /// </summary>
        /// <param name="sender">This object.</param>
        /// <param name="e">Event parameters.</param>
        private void RemoteDisplayClick(object sender, EventArgs e)
        {
            // Blocks while the video dialog is open. Serials matching the T.X500 to T.X580
            // patterns get USBVideoDialog_Orion, every other camera USBVideoDialog_Gemini. A
            // WebException with the tested HRESULT shows a connection-type-changed message; other
            // WebExceptions are ignored and other exceptions propagate after the finally block.
            // That block clears the busy flag, resumes the refresh and raises
            // CameraRemoteSessionEstablished again with null.
            if (!CameraCommunicationInProgress)
            {
                if ((Manager != null) &&
                    (Manager.Engine != null))
                {
                    Manager.ProcessAvailableCameraTimerEvents = false;
                    Manager.StopRefreshingAvailableCamerasList();
                    if (CameraRemoteSessionEstablished != null)
                    {
                        CameraRemoteSessionEstablished(this, new EventArgs());
                    }
                    try
                    {
                        CameraCommunicationInProgress = true;

                        if (Manager.Engine != null)
                        {
                            JsonCameraInfo_Rev3 camInfo = Manager.Engine.GetCameraInfo_Rev3();
                            if (camInfo != null)
                            {
                                // T.X500 , T.X501 , T.X520 , T.X560 , T.X580 
                                if (StringUtilities.StringMatchesRegularExpression(camInfo.camera_serial_number.ToUpperInvariant(), new[]
                                {
                                    @"T.X500\-.*",@"T.X501\-.*",
                                    @"T.X520\-.*",@"T.X560\-.*",@"T.X580\-.*"
                                }))
                                {
                                    USBVideoDialog_Orion usbVideoDlg = new USBVideoDialog_Orion(Manager.Engine);
                                    usbVideoDlg.ShowDialog();
                                }
                                else
                                {
                                    USBVideoDialog_Gemini usbVideoDlg = new USBVideoDialog_Gemini(Manager.Engine);
                                    usbVideoDlg.ShowDialog();
                                }
                            }
                        }
                    }
                    catch (System.Net.WebException wex)
                    {
                        if (Marshal.GetHRForException(wex) == -2146233079)
                        {
                            MessageBox.Show(LanguageLookup.GetString("CAMERA_CONNECTION_TYPE_CHANGED"));
                        }
                    }
                    finally
                    {
                        CameraCommunicationInProgress = false;
                        Manager.StartRefreshingAvailableCamerasList();
                            Manager.ProcessAvailableCameraTimerEvents = true;

                        if (CameraRemoteSessionEstablished != null)
                        {
                            CameraRemoteSessionEstablished(this, null);
                        }
                    }
                }
            }
        }

        private void CameraClick(object sender, EventArgs e)
        {
            // Acts like a radio group: every item of the menu, header and commands included, is
            // unchecked, and the clicked item is checked once a listed camera with that serial has
            // been opened. If no listed camera has that serial, no item stays checked.
            if (!CameraCommunicationInProgress)
            {
                if (Manager != null)
                {
                    MenuItem self = sender as MenuItem;

                    foreach (MenuItem item in self.Parent.MenuItems)
                    {
                        item.Checked = false;

                        if (item.Text == self.Text)
                        {
                            foreach (SsdpDevice device in Manager.AvailableCameras)
                            {
                                if (device.CameraSerial == self.Text)
                                {
                                    Manager.OpenCameraConnection(device);

                                    item.Checked = true;

                                    break;
                                }
                            }
                        }
                    }
                }
            }
        }

        private void EnableToolMenu()
        {
            // Recomputes enabled and visible states from scratch and expects the menu items to
            // exist, as populateToolBarButtonContextMenu leaves them. A camera counts as connected
            // only if a checked item carries the serial of the manager's connected device; camera
            // info is read only in that case.
            bool cameraIsConnected = false;
            JsonCameraInfo_Rev3 camInfo = null;

            bool connectedCameraFound = false;

            if (Manager != null &&
                toolBarButton != null &&
                toolBarButton.DropDownMenu != null)
            {
                SsdpDevice connectedDevice = Manager.GetCurrentConnectedDevice();
                foreach (MenuItem miCamera in toolBarButton.DropDownMenu.MenuItems)
                {
                    if (miCamera.Checked)
                    {
                        if ((connectedDevice != null) &&
                            (miCamera.Text == connectedDevice.CameraSerial))
                        {
                            connectedCameraFound = true;
                            camInfo = Manager.Engine.GetCameraInfo_Rev3();
                            break;
                        }
                    }
                }
            }

            // Reads the field, not the property, so the property's timer-based value does not
            // apply; an open radio or firmware form counts as busy too.
            if (cameraCommunicationInProgress ||
                IsEnableWFBTFormOpen ||
                IsUpdateFirmwareFormOpen ||
                !connectedCameraFound)
            {
                cameraIsConnected = false;
            }
            else
            {
                cameraIsConnected = true;
            }

            
            // Also refreshes _enabledRadioFlags from the camera as a side effect of
            // IsRadioAvailable.
            bool wirelessRadiosAreEnabled = IsRadioAvailable(EnableRadioForm.EnableType.WiFi);

            downloadNew.Enabled = cameraIsConnected;
            downloadAll.Enabled = cameraIsConnected;
            downloadAllAndDelete.Enabled = cameraIsConnected;
            deleteAll.Enabled = cameraIsConnected;
            uploadLogoToCamera.Enabled = cameraIsConnected;

            // The annotation upload is offered only for cameras passing IsOrionCamera.
            if ((cameraIsConnected) && IsOrionCamera())
            {
                uploadAnnotationFileToCamera.Enabled = cameraIsConnected;
            }
            else
            {
                uploadAnnotationFileToCamera.Enabled = false;
            }

            // Factory reset is offered only when the camera is not reached over Wi-Fi.
            if ((!Manager.IsCameraIPAddressWiFi()) && cameraIsConnected)
            {
                restoreFactorySettings.Enabled = cameraIsConnected;
            }
            else
            {
                restoreFactorySettings.Enabled = false;
            }

            // Update Firmware and the radio items are decided only when nothing is busy and a
            // camera is selected; in the busy branch the radio items keep whatever state they had.
            if (cameraCommunicationInProgress ||
                cnxUpdateInProgress ||
                firmwareUpdateInProgress ||
                !connectedCameraFound)
            {
                updateFirmware.Enabled = false;
                separatorRadios.Visible = false;
            }
            else
            {
                // Update Firmware needs a pending update, updates allowed and a downloaded
                // package.
                if ((UpdateAvailable && !this.PreventFirmwareUpdates && FirmwareUpdateFileReadyForInstallation) &&
                    connectedCameraFound)
                {
                    updateFirmware.Enabled = true;
                }
                else
                {
                    updateFirmware.Enabled = false;
                }

                // The radio item is offered only when the certification table allows radios for
                // this model and region and updates are not prevented.
                if ( 
                    RadioEnablingAllowed_noregistrationrequired(camInfo, cameraFirmwareVersion) 
                    && !this.PreventFirmwareUpdates 
                    && connectedCameraFound )
                {

                    // The item is shown and enabled only while the camera reports Wi-Fi off.
                    bool tf = !IsRadioAvailable(EnableRadioForm.EnableType.WiFi);
                    if (tf)
                    {
                        this.separatorRadios.Visible = true;
                    }
                    this.radioEnableWifi.Enabled = this.radioEnableWifi.Visible = tf;
                }
                else
                {
                    this.separatorRadios.Visible = false;
                    this.radioEnableWifi.Enabled = this.radioEnableBluetoothClassic.Enabled = this.radioEnableBluetoothLowEnergy.Enabled = this.radioEnableCNXWirelessSystem.Enabled = false;
                    this.radioEnableWifi.Visible = this.radioEnableBluetoothClassic.Visible = this.radioEnableBluetoothLowEnergy.Visible = false;
                    this.radioEnableCNXWirelessSystem.Enabled = false;
                    this.radioEnableCNXWirelessSystem.Visible = false;
                }
            }
        }

        /// <summary>
        /// Creates new host folder to store downloaded images.
        /// </summary>
        /// <returns></returns>
        private string CreateHostFolder()
        {
            // Returns an empty string when the dialog is cancelled, which callers treat as abort.
            // Otherwise the path gets a trailing separator because callers append file and folder
            // names directly: C:\Images becomes C:\Images\.
            string hostFolder = String.Empty;
            if (DialogResult.OK != this.folderBrowser.ShowDialog())
            {
                return hostFolder;
            }

            hostFolder = this.folderBrowser.SelectedPath + Path.DirectorySeparatorChar;
            return hostFolder;
        }

        private static bool IsRecognizedImageFilename(string filename)
        {
            // Example: img_0001.is2 upper-cases to IMG_0001.IS2 and ends with .IS2, so it is
            // recognized; a name with no listed suffix is skipped.
            bool result = false;

            foreach (string ext in _fileExtensions)
            {
                if (filename.ToUpperInvariant().EndsWith(ext))
                {
                    result = true;
                    break;
                }
            }

            return result;
        }

        /// <summary>
        /// Traverses the specified sd folder and performs the given action (recursively).  This enumerates the total number of entries quickly and yields metrics effciently
        /// </summary>
        /// <param name="action">Input: Action to perform</param>
        /// <param name="sdFolder">Input: Folder in SD card to search</param>
        /// <param name="hostFolder">Input: Folder in host where the images are downloaded to</param>
        /// <param name="actionCounter">Input-Output: Number of files/folders downloaded, deleted</param>
        /// <param name="inThread">Input: Specifies whether the function is executing in the thread and needs to update status in UI or not</param>
        /// <param name="progressDialog">Input: Progress dialog used to show progress</param>
        /// <param name="timeOutTimer">Input: Timer used to abort execution if camera becomes unresponsive</param>
        /// <param name="xmlDoc">Input: Xml document to save download information</param>
        /// <param name="filesNode">Input: XmlElement representing Files</param>
        private static void TraverseSDFoldersRecursively(
            RecursiveAction action,
            string sdFolder,
            string hostFolder,
            ref int actionCounter,
            bool inThread,
            ProgressDialog progressDialog,
            System.Timers.Timer timeOutTimer,
            XmlDocument xmlDoc,
            XmlElement filesNode)
        {

            // Lists the given folder in the USB, eMMC and SD file systems and merges the results,
            // so one walk covers all storage; a root whose listing throws contributes nothing.
            // Entries are keyed by a path that starts with the root name, which the DCIM and
            // delete checks below rely on.
            Dictionary<string, object> folderContents = null;
            Dictionary<string, object> miniSdFolderContents = null;
            Dictionary<string, object> usbFolderContents = null;

            try
            {
                folderContents = Manager.Engine.GetDirectoryContents(GeminiCamera.FilesystemRoot.USB, sdFolder, true, true);
            }
            catch
            {
                folderContents = new Dictionary<string, object>();
            }

            try
            {
                // The eMMC listing goes into miniSdFolderContents and the SD listing into
                // usbFolderContents.
                miniSdFolderContents = Manager.Engine.GetDirectoryContents(GeminiCamera.FilesystemRoot.eMMC, sdFolder, true, true);
            }
            catch
            {
                miniSdFolderContents = new Dictionary<string, object>();
            }


            try
            {
                usbFolderContents = Manager.Engine.GetDirectoryContents(GeminiCamera.FilesystemRoot.SD, sdFolder, true, true);
            }
            catch
            {
                usbFolderContents = new Dictionary<string, object>();
            }

            // Combine the contents of the different file systems, keyed by their paths

            foreach (string fileKey in miniSdFolderContents.Keys)
            {
                // An existing key is overwritten, so for equal keys the listing merged later wins.
                folderContents[fileKey] = miniSdFolderContents[fileKey];
            }

            foreach (string fileKey in usbFolderContents.Keys)
            {
                folderContents[fileKey] = usbFolderContents[fileKey];
            }

            // Each entry is handled in its own try block, so a failing entry, including a download
            // error rethrown below, is skipped and the loop goes on with the next.
            foreach (string currentEntry in folderContents.Keys)
            {
                object current = folderContents[currentEntry];

                try 
                { 
                    GeminiCamera.CameraDirEntry dirEntry = current as GeminiCamera.CameraDirEntry;
                    
                    // The listing's own and parent entries would lead the walk back into the same
                    // or an upper folder.
                    if (dirEntry.Filename == "." || dirEntry.Filename == "..")
                    {
                        continue;
                    }

                    // The DCIM and extension filters apply only to files, so every folder is
                    // walked.
                    if (dirEntry.Type == GeminiCamera.DirectoryEntryType.FileEntry)
                    {
                        if (!currentEntry.StartsWith("eMMC/" + DCIM, StringComparison.InvariantCultureIgnoreCase) &&
                            !currentEntry.StartsWith("SD/" + DCIM, StringComparison.InvariantCultureIgnoreCase) && 
                            !currentEntry.StartsWith("USB/" + DCIM, StringComparison.InvariantCultureIgnoreCase))
                        {
                            continue; // only files below DCIM are handled
                        }
                    }

                    if (dirEntry.Type == GeminiCamera.DirectoryEntryType.FileEntry)
                    {
                        if (!IsRecognizedImageFilename(dirEntry.Filename))
                        {
                            continue; // skip unknown files on the SD-Card
                        }
                    }

                    if ((action == RecursiveAction.Download) || (action == RecursiveAction.DownloadThenDelete))
                    {
                        if (!IsEntryNameInsideFolder(hostFolder, dirEntry.Filename))
                        {
                            continue; // only plain names that stay below the host folder are handled
                        }
                    }


                    string filePath = currentEntry;
                   

                    // Only the worker's pass updates the progress dialog; the counting pass runs
                    // on the UI thread with inThread false. Stopping and starting the timer
                    // restarts its interval, so each entry gets the full timeout.
                    if (inThread)
                    {
                        if (timeOutTimer != null)
                        {
                            timeOutTimer.Stop();
                        }

                        if (progressDialog != null)
                        {
                            // Counter shows the files finished so far; the dialog's Total came
                            // from the counting pass.
                            progressDialog.Counter = actionCounter;

                            progressDialog.CurrentProgressText = filePath;
                        }

                        if (timeOutTimer != null)
                        {
                            timeOutTimer.Start();
                        }
                    }

                    if (dirEntry.Type == GeminiCamera.DirectoryEntryType.DirectoryEntry)
                    {
                        string newHostFolder = hostFolder;

                        if ((action == RecursiveAction.Download) || (action == RecursiveAction.DownloadThenDelete))
                        {
                            // A folder named DCIM maps onto the current host folder, any other
                            // folder onto a same-named subfolder, created when missing. Example:
                            // camera folders DCIM and below it 100CAM map to <host>\100CAM\.
                            if (String.Compare(dirEntry.Filename, DCIM, true) != 0)
                            {
                                if (!Directory.Exists(hostFolder + dirEntry.Filename))
                                {
                                    Directory.CreateDirectory(hostFolder + dirEntry.Filename);
                                }

                                newHostFolder = hostFolder + dirEntry.Filename + Path.DirectorySeparatorChar;
                            }
                        }

                        // The entry's key plus a slash is listed in every root on the next level,
                        // and the counter is shared by reference.
                        TraverseSDFoldersRecursively(action, filePath + "/", 
                                                           newHostFolder, 
                                                           ref actionCounter, 
                                                           inThread, 
                                                           progressDialog, 
                                                           timeOutTimer, 
                                                           xmlDoc, 
                                                           filesNode);

                        // After the subfolder is done, a host folder with two or fewer files and
                        // subfolders is deleted. Directory.Delete without recursion throws on a
                        // non-empty folder and the error is ignored, so only an empty folder
                        // actually goes.
                        try
                        {
                            if (Directory.Exists(hostFolder + dirEntry.Filename))
                            {
                                IEnumerable<string> files   = Directory.EnumerateFiles(hostFolder + dirEntry.Filename);
                                IEnumerable<string> folders = Directory.EnumerateDirectories(hostFolder + dirEntry.Filename);
                                int filesCount = 0;


                                foreach (string file in files)
                                {
                                    ++filesCount;
                                }

                                foreach (string folder in folders)
                                {
                                    ++filesCount;
                                }

                                if (filesCount <= 2)
                                {
                                    Directory.Delete(newHostFolder); // remove the folder(s) correspondingly
                                }
                            } 
                        }
                        catch
                        {
                        }
                    }
                    else if (dirEntry.Type == GeminiCamera.DirectoryEntryType.FileEntry)
                    {
                        string uniqueFileName = string.Empty;
                        bool actionWorked = false;
                        if ((action == RecursiveAction.Download) || (action == RecursiveAction.DownloadThenDelete))
                        {
                            // Names containing a space are not downloaded. For DownloadThenDelete
                            // they are then not deleted either.
                            if(!dirEntry.Filename.Contains(" "))
                            {
                                // GetUniqueFileName picks a name that is free in the host folder;
                                // when the original name was taken, the new copy is compared with
                                // the existing file afterwards.
                                uniqueFileName = GetUniqueFileName(hostFolder, dirEntry.Filename);
                                try 
                                {
                                    if (!string.IsNullOrEmpty(uniqueFileName) && DownloadFileFromSDCard(filePath, hostFolder, uniqueFileName, dirEntry) == true)
                                    {
                                        string downloadStatus = String.Empty;

                                        // A changed name means a file of that name was already
                                        // there: an identical copy is deleted and logged as a
                                        // duplicate, a different one is kept under the new name
                                        // and logged as a conflict. Example: a second identical
                                        // IMG.IS2 is saved as IMG(2).IS2 and then removed.
                                        if (String.Compare(dirEntry.Filename, uniqueFileName, true) != 0)
                                        {
                                            if (CompareFilesByteForByte(hostFolder + dirEntry.Filename, hostFolder + uniqueFileName))
                                            {
                                                // Duplicate
                                                downloadStatus = LanguageLookup.GetString("DOWNLOAD_STATUS_DUPLICATE");
                                                File.Delete(hostFolder + uniqueFileName);
                                            }
                                            else
                                            {
                                                downloadStatus = LanguageLookup.GetString("DOWNLOAD_STATUS_CONFLICT");
                                            }
                                        }
                                        else
                                        {
                                            downloadStatus = LanguageLookup.GetString("DOWNLOAD_STATUS_SUCCESS");
                                        }

                                        // Each transferred file gets one log entry with the camera
                                        // serial, the camera's modification date, the source key,
                                        // the host path and the size.
                                        AppendFileInfoToLog(xmlDoc, filesNode, Manager.GetCurrentConnectedDevice().CameraSerial, dirEntry.ModDate.ToString(), filePath, hostFolder + uniqueFileName, dirEntry.Size.ToString(), downloadStatus);
                                    }
                                }
                                catch (Exception)
                                {
                                    throw;
                                }
                                actionWorked = true;
                            }
                        }


                        // Delete runs for every file that passed the filters; DownloadThenDelete
                        // deletes only files whose download branch completed without an exception.
                        if ((action == RecursiveAction.Delete) || (action == RecursiveAction.DownloadThenDelete && actionWorked))
                        {
                            GeminiCamera.FilesystemRoot root = GeminiCamera.FilesystemRoot.eMMC;
                            string deleteEntry = String.Empty;

                            // The path to delete is relative to the root
                            if (filePath.StartsWith("eMMC", StringComparison.InvariantCultureIgnoreCase))
                            {
                                root = GeminiCamera.FilesystemRoot.eMMC;
                                deleteEntry = filePath.Remove(0, 5);
                            }
                            else if (filePath.StartsWith("SD", StringComparison.InvariantCultureIgnoreCase))
                            {
                                root = GeminiCamera.FilesystemRoot.SD;
                                deleteEntry = filePath.Remove(0, 3);
                            }
                            else if (filePath.StartsWith("USB", StringComparison.InvariantCultureIgnoreCase))
                            {
                                root = GeminiCamera.FilesystemRoot.USB;
                                deleteEntry = filePath.Remove(0, 4);
                            }
                            
                            Manager.Engine.DeleteFile(root, deleteEntry);
                            actionWorked = true;
                        }


                        // The counter rises once per file acted on, or per recognized file when
                        // only counting; ProcessRecursiveAction treats zero as nothing to do.
                        if (actionWorked || 
                            (action == RecursiveAction.Enumerate))
                        {
                            actionCounter++;
                        }

                    }
                } 
                catch
                {
                }
            }
            // Forces a generation-0 collection after each folder; GetTotalMemory(true) waits for
            // further collection before returning.
            GC.Collect(0, GCCollectionMode.Forced);
            GC.GetTotalMemory(true);
        }

        /// <summary>
        /// Checks that an entry name is a single name that resolves to a location directly below the host folder.
        /// </summary>
        private static bool IsEntryNameInsideFolder(string hostFolder, string entryName)
        {
            // Rejects empty names and names with characters invalid in file names, which include
            // directory separators. Example: host C:\Out\ and IMG.IS2 resolve to C:\Out\IMG.IS2,
            // longer than the base, inside it and with no further separator, so true; .. resolves
            // to C:\ and is rejected. Any path error gives false.
            if (string.IsNullOrEmpty(entryName) || entryName.IndexOfAny(Path.GetInvalidFileNameChars()) >= 0)
            {
                return false;
            }

            try
            {
                // The base is normalized to end in exactly one separator so the prefix test cannot
                // match a sibling folder such as C:\Out2.
                string baseFull = Path.GetFullPath(string.IsNullOrEmpty(hostFolder) ? "." : hostFolder)
                    .TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar) + Path.DirectorySeparatorChar;
                string entryFull = Path.GetFullPath(hostFolder + entryName);

                return entryFull.Length > baseFull.Length &&
                       entryFull.StartsWith(baseFull, StringComparison.OrdinalIgnoreCase) &&
                       entryFull.IndexOf(Path.DirectorySeparatorChar, baseFull.Length) < 0;
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// Gets unique filename.
        /// Example: if Filename_(1).Extn file exists, then the next value is for _(2) etc.,
        /// </summary>
        /// <param name="fileName">Filename to download</param>
        /// <returns>Filename to download</returns>
        private static string GetUniqueFileName(string hostFolder, string fileName)
        {
            // Returns the plain name when it is free, otherwise Stem(n).Ext with n from 2 upward
            // until no such file exists in the host folder. The name is split at dots, the first
            // piece being the stem and the second the extension, so it needs at least one dot.
            // Example: with IMG.IS2 and IMG(2).IS2 present, IMG(3).IS2 is returned.
            var soFiles = new StringBuilder(fileName);

            var soFileName = new StringBuilder(hostFolder + fileName);

            string[] transformFile = fileName.Split('.');
            string csFileNameNoExtension = transformFile[0];
            string csFileNameExtension = transformFile[1];
            ulong ulNumOfConflictFile = 1;

            while (File.Exists(soFileName.ToString()))
            {
                // Keeps the counter from wrapping past ulong.MaxValue.
                if (ulNumOfConflictFile < ulong.MaxValue)
                {
                    ++ulNumOfConflictFile;
                }

                soFiles.Length = 0;
                soFileName.Length = 0;
                soFiles.AppendFormat("{0}({1}).{2}", csFileNameNoExtension, ulNumOfConflictFile, csFileNameExtension);
                soFileName.AppendFormat("{0}{1}", hostFolder, soFiles);
            }
            return (soFiles.ToString());
        }

        /// <summary>
        /// Downloads file from sdcard.
        /// </summary>
        /// <param name="currentEntry">Filename to download</param>
        private static bool DownloadFileFromSDCard(string currentEntry, string hostFolder, string uniqueFileName,GeminiCamera.CameraDirEntry dirEntry)
        {
            // Fetches into a fresh temp file, copies that to the host folder under the unique name
            // and deletes the temp file. The manager's timer handling is paused for the transfer
            // and restored to its earlier value in finally. On an exception the temp file and any
            // partial target are removed and the exception rethrown. The result is true only if
            // the target's length equals the camera's size for the entry.
            bool result = false;
            string tempFilePath = String.Empty;
            bool origTimerValue = Manager.ProcessAvailableCameraTimerEvents;
            try
            {
                Manager.ProcessAvailableCameraTimerEvents = false;
                tempFilePath = Path.GetTempFileName();
                if (!string.IsNullOrEmpty(tempFilePath))
                {
                    bool bOK = false;
                    // Files under 10,000,000 bytes are read into memory in one call; larger ones
                    // are streamed to the temp file with up to three attempts, each accepted only
                    // if the file length equals the listed size. Example: a 25,000,000-byte file
                    // whose first attempt comes out short is fetched again.
                    if (dirEntry.Size < 10000000)
                    {
                        byte[] fileContents = Manager.Engine.GetFileContents(currentEntry);
                        File.WriteAllBytes(tempFilePath, fileContents);
                        bOK = true;
                    }
                    else
                    {
                        // The empty progress handler is attached only for the streamed transfer
                        // and detached afterwards.
                        Manager.Engine.FileTransferProgress += FileTransferProgressCatcher;
                        for (int nRetryAttempt = 3; !bOK && nRetryAttempt > 0; --nRetryAttempt)
                        {
                            bOK = Manager.Engine.GetFileContents_ToTempFile(currentEntry, -1, (int)dirEntry.Size, tempFilePath);

                            if (bOK)
                            {
                                FileInfo fi = new FileInfo(tempFilePath);
                                if (fi.Length == dirEntry.Size)
                                {
                                    break;
                                }
                                else
                                {
                                    bOK = false;
                                }
                            }
                        }
                        Manager.Engine.FileTransferProgress -= FileTransferProgressCatcher;
                    }

                    if (bOK && !string.IsNullOrEmpty(uniqueFileName))
                    {
                        // File.Copy without overwrite throws if the target exists, so the unique
                        // name must still be free here.
                        File.Copy(tempFilePath, Path.Combine(hostFolder, uniqueFileName));
                    }

                    try
                    {
                        File.Delete(tempFilePath);
                    }
                    catch { }
                }
            }
            catch (Exception)
            {
                try
                { 
                    File.Delete(tempFilePath); 
                }
                catch 
                { }
                try
                {
                    File.Delete(Path.Combine(hostFolder, uniqueFileName));
                }
                catch
                { }
                throw;
            }
            finally
            {
                Manager.ProcessAvailableCameraTimerEvents = origTimerValue;
                GC.Collect(0, GCCollectionMode.Forced);
                GC.GetTotalMemory(true);
            }

            // Reading Length of a target that was never written throws FileNotFoundException,
            // which reaches the caller's per-entry catch.
            FileInfo fileInfo = new FileInfo(Path.Combine(hostFolder, uniqueFileName));
            if ((fileInfo != null) && (fileInfo.Length == dirEntry.Size))
            {
                result = true;
            }

            return result;
        }

        /// <summary>
        /// Empty handler; it gives the engine's FileTransferProgress event a subscriber during
        /// large transfers.
        /// </summary>
        public static void FileTransferProgressCatcher(string filename, long fileSize, long transferredByteCount)
        {
        }
        /// <summary>
        /// Compares two files byte for byte.
        /// </summary>
        /// <param name="file1">Filename(fullpath) 1 to compare to file2</param>
        /// <param name="file2">Filename(fullpath) 2 to compare to file1</param>
        /// <returns>true if files are identical, false if not</returns>
        private static bool CompareFilesByteForByte(string file1, string file2)
        {

            // Different lengths give false at once; equal lengths are compared one byte at a time
            // until the first difference. If either file is missing, the method returns true.
            FileInfo fileInfo1 = new FileInfo(file1);
            FileInfo fileInfo2 = new FileInfo(file2);

            if (fileInfo1.Exists && fileInfo2.Exists)
            {
                if (fileInfo1.Length != fileInfo2.Length)
                {
                    return false;
                }
                using (FileStream fileStream1 = fileInfo1.OpenRead())
                {
                    using (FileStream fileStream2 = fileInfo2.OpenRead())
                    {
                        for (long byteCount = 0; byteCount < fileInfo1.Length; ++byteCount)
                        {
                            if (fileStream1.ReadByte() != fileStream2.ReadByte())
                            {
                                return false;
                            }
                        }
                    }
                }
            }
            return true;
        }

        #region Helper functions


        private void HideIcon()
        {
            // Off the UI thread it hides a visible button through Invoke and does nothing more; on
            // the UI thread it also disables Remote Display and Update Firmware.
            if ((this.toolBarButton != null) && (this.toolBarButton.Parent != null))
            {
                if (this.toolBarButton.Parent.InvokeRequired)
                {
                    if (this.toolBarButton.Visible)
                    {
                        this.toolBarButton.Parent.Invoke((MethodInvoker)((() => { toolBarButton.Visible = false; })));
                    }
                }
                else
                {
                    remoteDisplay.Enabled = false;
                    updateFirmware.Enabled = false;
                    this.toolBarButton.Visible = false;
                }
            }
        }

        /// <summary>
        /// Helper function to show the icon.
        /// </summary>
        private void ShowIcon()
        {
            // Makes the button visible and enables Remote Display only when a checked menu item
            // matches the connected camera and the model supports remote display. The UI-thread
            // branch also refreshes Update Firmware; the Invoke branch does not.
            if ((this.toolBarButton != null) && (this.toolBarButton.Parent != null))
            {
                if (this.toolBarButton.Parent.InvokeRequired)
                {
                    this.toolBarButton.Parent.Invoke((MethodInvoker)((() =>
                    {
                        this.toolBarButton.Visible = true;

                        bool connectedCameraFound = false;

                        if (Manager != null &&
                            toolBarButton != null &&
                            toolBarButton.DropDownMenu != null)
                        {
                            SsdpDevice connectedDevice = Manager.GetCurrentConnectedDevice();
                            foreach (MenuItem miCamera in toolBarButton.DropDownMenu.MenuItems)
                            {
                                if (miCamera.Checked)
                                {
                                    if ((connectedDevice != null) &&
                                        (miCamera.Text == connectedDevice.CameraSerial))
                                    {
                                        connectedCameraFound = true;
                                        break;
                                    }
                                }
                            }
                        }

                        if (this.RemoteDisplayEnabled) {
                            if (connectedCameraFound) {
                                remoteDisplay.Enabled = true;
                            } else {
                                remoteDisplay.Enabled = false;
                            }
                        } else {
                            remoteDisplay.Enabled = false;
                         }

                    })));
                }
                else
                {
                    this.toolBarButton.Visible = true;

                    bool connectedCameraFound = false;

                    if (Manager != null &&
                        toolBarButton != null &&
                        toolBarButton.DropDownMenu != null)
                    {
                        SsdpDevice connectedDevice = Manager.GetCurrentConnectedDevice();
                        foreach (MenuItem miCamera in toolBarButton.DropDownMenu.MenuItems)
                        {                        
                            if (miCamera.Checked)
                            {
                                if ((connectedDevice != null) &&
                                    (miCamera.Text == connectedDevice.CameraSerial))
                                {
                                    connectedCameraFound = true;
                                    break;
                                }
                            }
                        }
                    }

                    if (RemoteDisplayEnabled && (connectedCameraFound != false))
                    {
                        remoteDisplay.Enabled = true;
                    }
                    else
                    {
                        remoteDisplay.Enabled = false;
                    }

                    UpdateMenuItemUpdateFirmware();

                }
            }
        }

        private static void DeleteFile(string fileName)
        {
            // Deletes a file if it exists, ignoring any failure.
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

        public bool PreventFirmwareUpdates
        {
            // Read by EnableToolMenu and UpdateMenuItemUpdateFirmware; the setter does not refresh
            // the menu by itself.
            get { return _preventFirmwareUpdates; }
            set { _preventFirmwareUpdates = value; }
        }

        /// <summary>
        /// Official method used to check for updates.
        /// </summary>
        public void CheckForFirmwareUpdates()
        {
            // Starts a new thread for each call. The thread reads the camera info, chooses the
            // version and package files by the engine serial's first letter, reads the server base
            // from the first line of Ti200FW.net in the working directory, fetches the server and
            // camera versions and, if UpdateAvailable, asks the user and downloads the package.
            // Every failure ends the check silently.
            this.checkForUpdateThread = new Thread(new ThreadStart(
               () =>
               {
                   if (this.checkingForFirmware)
                   {
                       return;
                   }
                   try
                   {
                       checkingForFirmware = true;

                       if (Manager.Engine == null)
                       {
                           return;
                       }

                       string path = String.Empty;
                           string firmwareFile = String.Empty;

                           JsonCameraInfo_Rev3 camInfo = Manager.Engine.GetCameraInfo_Rev3();
                       
                           if (camInfo == null)
                               return;

                       // An empty engine serial makes Substring throw, which the catch below
                       // absorbs.
                       string serialNum = camInfo.engine_serial_number;
                       string serialNumFirst = serialNum.Substring(0, 1);


                       // Serials starting with T, A or F use the TiS10 files, O the TiX500 files,
                       // and G or any other letter the Ti200 files. Example: an engine serial
                       // starting with o upper-cases to O and selects TiX500FW.xml.
                       switch (serialNum.ToUpper()[0])
                       {
                           case 'T':
                           case 'A': // Aurora
                           case 'F': // Daytona
                               path = "TiS10FW.xml";
                               firmwareFile =  "TiS10Firmware.zip";
                               break;

                           case 'O': // Orion
                               path = "TiX500FW.xml";
                               firmwareFile = "TiX500Firmware.zip";
                               break;

                           case 'G': // Gemini
                           default:
                               path = "Ti200FW.xml";
                               firmwareFile = "Ti200Firmware.zip";
                               break;
                       }

                       // Without Ti200FW.net, or with an empty first line, nothing is checked; the
                       // same file gives the base for every camera family.
                       if (File.Exists("Ti200FW.net"))
                       {
                           string[] ftpDetails = File.ReadAllLines("Ti200FW.net");

                           if (ftpDetails == null ||
                               ftpDetails.Length == 0 ||
                               String.IsNullOrEmpty(ftpDetails[0]))
                           {
                               return;
                           }

                           // Path.Combine inserts the platform's directory separator when the base
                           // does not end with one.
                           string serverFile = Path.Combine(ftpDetails[0], path);

                           availableFirmwareVersion = GetVersionFromServer(serverFile);

                           cameraFirmwareVersion = Manager.Engine.GetCameraVersion();
                           // The menu item is updated as soon as both versions are known, before
                           // the user is asked.
                           UpdateMenuItemUpdateFirmware();

                           if (UpdateAvailable)
                           {
                               if (Manager.EngineState != EngineState.ENGINE_CONNECTED_WINUSB)
                               {
                                   return;
                               }

                               string message = LanguageLookup.GetString("CAMERA_FIRMWARE_UPDATE_AVAILABLE_PROMPT");

                               string caption = LanguageLookup.GetString("CAMERA_FIRMWARE_UPDATE_AVAILABLE_CAPTION");
                               MessageBoxButtons buttons = MessageBoxButtons.YesNo;

                               if (MessageBox.Show(message, caption,
                                                   buttons,
                                                   MessageBoxIcon.Question,
                                                   MessageBoxDefaultButton.Button1) == DialogResult.Yes)
                               {
                                   // The download form is modal on this thread; a cancelled or
                                   // failed download leaves the stream null and the ready flag
                                   // unchanged, so no event is raised.
                                   zipFilestream = GetFirmwareFilesFromServer(Path.Combine(ftpDetails[0], firmwareFile));

                                   if (zipFilestream != null)
                                   {
                                       this._firmwareUpdateFileReadyForInstallation = true;
                                   }

                                   if (Manager.EngineState != EngineState.ENGINE_CONNECTED_WINUSB)
                                   {
                                       return;
                                   }

                                   // The event's handlers run on this background thread.
                                   if (this._firmwareUpdateFileReadyForInstallation && FirmwareUpdateFound != null)
                                   {
                                       FirmwareUpdateFound(this, null);
                                   }
                               }
                           }
                       }
                   }
                   catch
                   {
                   }
                   finally
                   {
                       checkingForFirmware = false;
                   }
               }));
            // The UI culture is copied to the thread so its message boxes and strings use the
            // current language.
            LanguageLookup.SetCultureForThread(LanguageLookup.CurrentUICulture, checkForUpdateThread);
            this.checkForUpdateThread.Name = "GeminiPlugIn.GeminiPlugin.checkForUpdateThread";
            this.checkForUpdateThread.Start();
        }

        private void UpdateMenuItemUpdateFirmware()
        {
            // Does nothing before the menu exists. Applies the update rules of EnableToolMenu
            // without its connection and busy checks, and is called from the check thread and the
            // firmware form's thread as well as the UI thread.
            if (updateFirmware != null)
            {
                if (this.PreventFirmwareUpdates)
                {
                    updateFirmware.Enabled = false;
                }
                else
                {
                    this.updateFirmware.Enabled = this.UpdateAvailable && FirmwareUpdateFileReadyForInstallation;
                }
            }
        }

        private static VersionInfo GetVersionFromServer(string address)
        {
            // Reads an XML document Product/Version with major, middle and minor elements in that
            // order, from the given file path or URL, with DTDs prohibited. Any read or parse
            // error gives 0.0.0.
            try
            {

                XmlTextReader reader = new XmlTextReader(address);

                reader.DtdProcessing = DtdProcessing.Prohibit;
                reader.WhitespaceHandling = WhitespaceHandling.Significant;
                reader.MoveToContent();
                reader.ReadStartElement("Product");
                reader.ReadStartElement("Version");

                short major = Int16.Parse(reader.ReadElementString("major"));
                short middle = Int16.Parse(reader.ReadElementString("middle"));
                short minor = Int16.Parse(reader.ReadElementString("minor"));

                var versionOfFirmwareOnServer = VersionInfo.New((byte)major, (byte)middle, minor);

                reader.Close();
                reader = null;

                return versionOfFirmwareOnServer;
            }
            catch (Exception)
            {
                return VersionInfo.New(0, 0, 0);
            }
        }

        private MemoryStream GetFirmwareFilesFromServer(string address)
        {
            // Shows the download form modally; its stream is returned only when the form ends with
            // OK, otherwise null. The stream is taken before the form is disposed.
            MemoryStream memoryStreamOfFilesToBeUploaded = null;
            using (FirmwareDownloadForm firmwareDownloadForm = new FirmwareDownloadForm(address))
            {
                firmwareDownloadForm.ShowDialog();
                if (firmwareDownloadForm.DialogResult == DialogResult.OK)
                {
                    memoryStreamOfFilesToBeUploaded = firmwareDownloadForm.DownloadedFileStream;
                }
            }
            return memoryStreamOfFilesToBeUploaded;
        }

        private static byte[] GetDataFileFromServer(string address)
        {
            // Downloads the address into a byte array; any failure gives null.
            byte[] dataFile = null;
            WebClient client = new WebClient();

            try
            {
                dataFile = client.DownloadData(new Uri(address));
            }
            catch (Exception)
            {
            }
            return dataFile;
        }

        private void FirmwareUpdateConstructor()
        {
            // Loads the connected-camera icon from the embedded resource; if the resource is
            // missing or unreadable, the icon stays null and ToolbarImage returns null. Then hooks
            // the progress dialog's cancel and the timeout timer.
            try
            {
				using (Stream resourceStream = GetType().Assembly.GetManifestResourceStream("Selmetra.Thermography.SmartView.GeminiPlugIn.CameraConnected.ico"))
                {
                    if (resourceStream != null)
                    {
                        this.cameraConnectedImage = new Icon(resourceStream);
                        resourceStream.Dispose();
                    }
                }
            }
            catch
            {
            }

            progressDialog.CancelClicked += this.CancelClicked;
            this.timeoutTimer.Elapsed += new ElapsedEventHandler(SDBackgroundWorkerTimeOutTimerElapsed);
        }

        /// <summary>
        /// Downloads all the images from the camera (without deleting them).
        /// </summary>
        private void ProcessRecursiveAction(RecursiveAction action)
        {
            // Runs on the UI thread: puts the camera into remote mode, counts the matching files,
            // checks there is work, asks for confirmation or a target folder and prepares the
            // progress dialog. The finally block always returns the camera to local mode before
            // the worker starts, and the worker switches to remote mode again itself. Every early
            // return clears the busy flag.
            CameraCommunicationInProgress = true;
            string hostFolder = String.Empty;

            try
            {
                // LockSDCard reads the mode back, so false means the switch did not hold; a second
                // try follows before the error is shown.
                if (!LockSDCard(true) && !LockSDCard(true)) // Try twice to make sure this does not fail!!!
                {
					string message = LanguageLookup.GetString("MESSAGE_THERE_IS_A_PROBLEM_COMMUNICATING_WITH_THE_CAMERA")
										+ Environment.NewLine +
										LanguageLookup.GetString("MESSAGE_PLEASE_RESTART_CAMERA");

					string caption = LanguageLookup.GetString("STR_ERROR");

					MessageBox.Show(message, caption, MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
                    CameraCommunicationInProgress = false;
                    return;
                }


                int actionCounter = 0;
                // The counting pass uses Enumerate with no host folder, no log and inThread false,
                // so it only walks the camera; three recognized files below DCIM give a total of
                // 3.
                TraverseSDFoldersRecursively(RecursiveAction.Enumerate, "/",
                                                 String.Empty, ref actionCounter, false, progressDialog, timeoutTimer, null, null);
                if (actionCounter <= 0)
                {
                    string message = String.Empty;
                    string caption = LanguageLookup.GetString("STR_ERROR");

                    switch (action)
                    {
                        case RecursiveAction.Delete:
                            message = LanguageLookup.GetString("MESSAGE_THERE_ARE_NO_FILES_TO_DELETE_ON_THE_SD_CARD");
                            break;

                        case RecursiveAction.Download:
                            message = LanguageLookup.GetString("MESSAGE_THERE_ARE_NO_FILES_TO_DOWNLOAD_ON_THE_SD_CARD");
                            break;

                        case RecursiveAction.DownloadThenDelete:
                            message = LanguageLookup.GetString("MESSAGE_THERE_ARE_NO_FILES_TO_DOWNLOAD_AND_THEN_DELETE_ON_THE_SD_CARD");
                            break;
                    }
                    MessageBox.Show(message, caption, MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
                    CameraCommunicationInProgress = false;
                    return;
                }

                // Delete-only runs ask for confirmation with No as default; the other actions need
                // a host folder instead, and cancelling the folder dialog ends the run.
                if (action == RecursiveAction.Delete)
                {
                    string message = LanguageLookup.GetString("MESSAGE_ARE_YOU_SURE_YOU_WANT_TO_DELETE_ALL_IMAGES_FROM_THE_CAMERA");
                    string caption = LanguageLookup.GetString("MESSAGE_DELETE_ALL");
                    if (DialogResult.Yes != MessageBox.Show(message,
                                                                caption,
                                                                MessageBoxButtons.YesNo,
                                                                MessageBoxIcon.Question,
                                                                MessageBoxDefaultButton.Button2))
                    {
                        CameraCommunicationInProgress = false;
                        return;
                    }
                }
                else
                {
                    hostFolder = CreateHostFolder();
                    if (String.IsNullOrEmpty(hostFolder))
                    {
                        CameraCommunicationInProgress = false;
                        return;
                    }
                }

                Cursor.Current = Cursors.WaitCursor;

                switch (action)
                {
                    case RecursiveAction.Delete:
                        progressDialog.DescriptionText = LanguageLookup.GetString("MESSAGE_DELETING_OF_FILES");
                        break;
                    case RecursiveAction.Download:
                        progressDialog.DescriptionText = LanguageLookup.GetString("MESSAGE_DOWNLOADING_OF_FILES");
                        break;
                    case RecursiveAction.DownloadThenDelete:
                        progressDialog.DescriptionText = LanguageLookup.GetString("MESSAGE_DOWNLOADING_AND_DELETING_OF_FILES");
                        break;
                }

                progressDialog.CurrentProgressText = "";
                progressDialog.Total = actionCounter;
                progressDialog.Show();
            }
            finally
            {
                // Always release the camera, otherwise it may not be usable on the next run
                try
                {
                    LockSDCard(false);
                }
                catch { }
            }


            try
            {
                // The worker gets this instance's busy field by reference so it can clear it when
                // finished.
                sdCardThread = new Thread(new ThreadStart(
                     () =>
                     {
                         SDCardWorker(action,hostFolder, progressDialog, timeoutTimer, ref cameraCommunicationInProgress);
                     }));
                LanguageLookup.SetCultureForThread(LanguageLookup.CurrentUICulture, sdCardThread);
               
                sdCardThread.Start();
            }
            catch (Exception)
            {
            }

            // The timeout starts once the worker has been started.
            this.timeoutTimer.Enabled = true;
            this.timeoutTimer.Start();
        }

        private void CancelClicked(object sender, EventArgs e)
        {
            // Stops the timeout, aborts the worker, hides and resets the progress dialog and asks
            // for a camera restart; the aborted worker's finally block still returns the camera to
            // local mode and clears the busy flag.
            timeoutTimer.Stop();
            if (sdCardThread != null)
            {
                try
                {
                    sdCardThread.Abort();
                }
                catch
                {
                }
            }

            progressDialog.HideThreadSafe();
            progressDialog.Counter = 0;
			
			string message = LanguageLookup.GetString("MESSAGE_PLEASE_RESTART_CAMERA");

			string caption = LanguageLookup.GetString("STR_ERROR");

            MessageBox.Show(message,
                            caption,
                            MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
        }

        private void SDBackgroundWorkerTimeOutTimerElapsed(object sender, ElapsedEventArgs e)
        {
            // Runs on a thread-pool thread when one entry has taken longer than the interval;
            // aborts the worker, stops the timer and shows the communication error. The worker's
            // ThreadAbortException handler stops the timer again without a second message.
            sdCardThread.Abort();

            timeoutTimer.Stop();
            timeoutTimer.Enabled = false;

            string message = LanguageLookup.GetString("MESSAGE_THERE_IS_A_PROBLEM_COMMUNICATING_WITH_THE_CAMERA")
                                + Environment.NewLine +
                                LanguageLookup.GetString("MESSAGE_PLEASE_RESTART_CAMERA");

            string caption = LanguageLookup.GetString("STR_ERROR");
            MessageBox.Show(message,
                            caption,
                            MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
        }
        private static bool LockSDCard(bool remoteMode)
        {
            // True when the requested mode, remote for true and local for false, was set and the
            // engine reports it back; no engine or an exception gives false.
            bool result = false;

            try
            {
                if ((Manager != null) &&
                     (Manager.Engine != null))
                {
                    GeminiCamera.CameraCommunicationMode cameraMode;
                    if (remoteMode)
                    {
                        cameraMode = GeminiCamera.CameraCommunicationMode.remote;
                    }
                    else
                    {
                        cameraMode = GeminiCamera.CameraCommunicationMode.local;
                    }

                    Manager.Engine.CameraMode = cameraMode;
                    result = (Manager.Engine.CameraMode == cameraMode);
                }
            }
            catch (Exception)
            {
            }

            return result;
        }
        private static void SDCardWorker(RecursiveAction action, string hostFolder, ProgressDialog progressDialog, System.Timers.Timer timeoutTimer, ref bool cameraCommunicationInProgressVariable)
        {
            // Worker-thread body of an SD-card run. Download actions load or create the log in the
            // host folder, add a Download element with the camera serial and current time, and
            // after the walk save the log and open the report. The finally block always restores
            // local mode, stops the timer, hides the progress dialog and clears the caller's busy
            // flag.
            try
            {
                LockSDCard(true);

                string filePath = String.Empty;
                
                XmlDocument xmlDoc = null;
                XmlElement filesNode = null;
            
                if ((action == RecursiveAction.Download) || (action == RecursiveAction.DownloadThenDelete))
                {
                    JsonCameraInfo_Rev3 camInfo = Manager.Engine.GetCameraInfo_Rev3();
                    xmlDoc = LoadXMLLogInfo(hostFolder + SD_CARD_DOWNLOAD_LOG_XML_FILE);
                    filesNode = AppendDownloadInfoToLog(xmlDoc, camInfo.camera_serial_number, Convert.ToString(DateTime.Now));
                }

                int actionCounter = 0;
                TraverseSDFoldersRecursively(action, "/",
                                                 hostFolder, ref actionCounter, true, progressDialog, timeoutTimer, xmlDoc, filesNode);
                if ((action == RecursiveAction.Download) || (action == RecursiveAction.DownloadThenDelete))
                {
                    SaveAndDisplayDownloadLog(xmlDoc, hostFolder);
                }
            }
            catch (ThreadAbortException)
            {
                // An abort, from Cancel or the timeout, only stops the timer; those handlers show
                // their own message.
                timeoutTimer.Stop();
                timeoutTimer.Enabled = false;
            }
            catch (Exception ex)
            {
                timeoutTimer.Stop();
                timeoutTimer.Enabled = false;

                string message = String.Empty;
                string caption = LanguageLookup.GetString("STR_ERROR");

                // Only an exception whose message equals SD_CARD_FILE_DELETE_FAILED gets the
                // non-writable media text. Per-entry errors are absorbed inside the traversal, so
                // this catch sees failures outside it, such as the camera info or log setup.
                if (ex.Message == SD_CARD_FILE_DELETE_FAILED)
                {
                    message = LanguageLookup.GetString("MESSAGE_UNABLE_TO_DELETE_IMAGES_FROM_THE_CAMERA");
                    message +=Environment.NewLine + Environment.NewLine + LanguageLookup.GetString("MESSAGE_MEDIA_NON_WRITEABLE");
                }
                else
                {
                    switch (action)
                    {
                        case RecursiveAction.Delete:
                            message = LanguageLookup.GetString("MESSAGE_UNABLE_TO_DELETE_IMAGES_FROM_THE_CAMERA");
                            break;
                        case RecursiveAction.Download:
                            message = LanguageLookup.GetString("MESSAGE_UNABLE_TO_DOWNLOAD_IMAGES_FROM_THE_CAMERA");
                            break;
                        case RecursiveAction.DownloadThenDelete:
                            message = LanguageLookup.GetString("MESSAGE_UNABLE_TO_DOWNLOAD_AND_THEN_DELETE_IMAGES_FROM_THE_CAMERA");
                            break;
                    }

					message +=Environment.NewLine +
								LanguageLookup.GetString("MESSAGE_LOST_USB_COMMUNICATION") +
								Environment.NewLine +
								LanguageLookup.GetString("MESSAGE_PLEASE_RESTART_CAMERA");
                }

                MessageBox.Show(message, caption, MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
            }
            finally
            {
                LockSDCard(false);
                timeoutTimer.Stop();
                timeoutTimer.Enabled = false;
                progressDialog.HideThreadSafe();
                progressDialog.Counter = 0;
                cameraCommunicationInProgressVariable = false;
            }
        }

        /// <summary>
        /// Loads the XML log file for downloaded images.
        /// </summary>
        /// <param name="filePath">XML log filename including the entire path</param>
        /// <returns>XmlDocument object with specified commands</returns>
        private static XmlDocument LoadXMLLogInfo(string filePath)
        {
            // Create XmlDocument object
            var xmlDoc = new XmlDocument();
            // An existing log is loaded so new downloads are appended to it. If it is locked, a
            // fresh log with a Downloads root is used; any other IO error or malformed XML returns
            // null, which disables logging for the run because the append and save helpers skip a
            // null document.
            try
            {
                if (File.Exists(filePath))
                {
                    try
                    {
                        xmlDoc.Load(filePath);
                    }
                    catch (IOException ex)
                    {
                        // Check if file is locked for editing.
                        if (Marshal.GetHRForException(ex) == HRESULT_FILE_LOCKED)
                        {
                            // Create the declaration section and append the node.
                            XmlDeclaration xmldecl;
                            xmldecl = xmlDoc.CreateXmlDeclaration("1.0", "utf-8", null);
                            xmlDoc.AppendChild(xmldecl);

                            // Create the root element
                            XmlElement root = xmlDoc.CreateElement("Downloads");
                            xmlDoc.AppendChild(root);
                        }
                        else
                        {
                            throw ex;
                        }
                    }
                }
                else
                {
                    // Create the declaration section and append the node.
                    XmlDeclaration xmldecl;
                    xmldecl = xmlDoc.CreateXmlDeclaration("1.0", "utf-8", null);
                    xmlDoc.AppendChild(xmldecl);

                    // Create the root element
                    XmlElement root = xmlDoc.CreateElement("Downloads");
                    xmlDoc.AppendChild(root);
                }
            }
            catch
            {
                xmlDoc = null;
            }
            return xmlDoc;
        }

        /// <summary>
        /// Appends a new node for a new download.
        /// </summary>
        /// <param name="xmlDoc">>Log XML document</param>
        /// <param name="serialNo">Serial number of Gemini camera</param>
        /// <returns>XmlElement of the parent node of all the image elements</returns>
        private static XmlElement AppendDownloadInfoToLog(XmlDocument xmlDoc, string serialNo, string downloadDate)
        {
            // Adds a Download element under the first Downloads element with SerialNumber and
            // DownloadDate children and an empty Files child, which is returned for the file
            // entries. A null document, or one without Downloads, gives null.
            XmlElement filesNode = null;
            if (xmlDoc != null)
            {
                XmlNodeList rootList = xmlDoc.GetElementsByTagName("Downloads");
                if (rootList.Count > 0)
                {
                    XmlElement root = (XmlElement)rootList[0];

                    // Create new nodes
                    XmlElement downloadNode = xmlDoc.CreateElement("Download");
                    root.AppendChild(downloadNode);
                    XmlElement serialNoNode = xmlDoc.CreateElement("SerialNumber");
                    serialNoNode.InnerText = serialNo;
                    downloadNode.AppendChild(serialNoNode);

                    XmlElement downloadDateNode = xmlDoc.CreateElement("DownloadDate");
                    downloadDateNode.InnerText = downloadDate;
                    downloadNode.AppendChild(downloadDateNode);

                    filesNode = xmlDoc.CreateElement("Files");
                    downloadNode.AppendChild(filesNode);
                }
            }

            return filesNode;
        }

        /// <summary>
        /// Appends a new node for a new file.
        /// </summary>
        /// <param name="xmlDoc">Log XML document</param>
        /// <param name="filesNode">XmlElement of the parent node of all the image elements</param>
        /// <param name="serialNo">Serial number of Gemini camera</param>
        /// <param name="fileDate">Date of the file that is going to be downloaded</param>
        /// <param name="source">Source file name</param>
        /// <param name="target">Target file name</param>
        /// <param name="fileSize">File size of the file</param>
        /// <param name="status">Download status: success, failure or file conflict</param>
        private static void AppendFileInfoToLog(XmlDocument xmlDoc, XmlElement filesNode, string serialNo, string fileDate, string source, string target, string fileSize, string status)
        {
            // Adds one File element with six text children in a fixed order; does nothing when the
            // document or Files node is null.
            if (xmlDoc != null && filesNode != null)
            {
                var fileNode = xmlDoc.CreateElement("File");
                filesNode.AppendChild(fileNode);

                XmlElement serialNoNode = xmlDoc.CreateElement("SerialNumber");
                serialNoNode.InnerText = serialNo;
                fileNode.AppendChild(serialNoNode);

                XmlElement fileDateNode = xmlDoc.CreateElement("FileDate");
                fileDateNode.InnerText = fileDate;
                fileNode.AppendChild(fileDateNode);

                XmlElement sourceNode = xmlDoc.CreateElement("Source");
                sourceNode.InnerText = source;
                fileNode.AppendChild(sourceNode);


                XmlElement targetNode = xmlDoc.CreateElement("Target");
                targetNode.InnerText = target;
                fileNode.AppendChild(targetNode);


                XmlElement fileSizeNode = xmlDoc.CreateElement("FileSize");
                fileSizeNode.InnerText = fileSize;
                fileNode.AppendChild(fileSizeNode);


                XmlElement statusNode = xmlDoc.CreateElement("Status");
                statusNode.InnerText = status;
                fileNode.AppendChild(statusNode);

            }
        }

        /// <summary>
        /// Saves and displays the log file.
        /// </summary>
        /// <param name="xmlDoc">XML document object</param>
        private static void SaveAndDisplayDownloadLog(XmlDocument xmlDoc, string hostFolder)
        {
            // Do not do anything if the doc or hostFolder is empty

            if (xmlDoc != null && !String.IsNullOrEmpty(hostFolder))
            {
                // Three steps, each returning a file name in the host folder or an empty string
                // that stops the chain: save the XML, write the localized stylesheet, transform to
                // HTML. The report is then opened with the shell's default program. Any exception
                // is ignored.
                try
                {
                    string xmlFileName = SaveDownloadXMLLog(xmlDoc, hostFolder);
                    if (xmlFileName == String.Empty)
                    {
                        return;
                    }

                    string xslxFileName = TranslateDownloadXSLTFile(hostFolder);
                    if (xslxFileName == String.Empty)
                    {
                        return;
                    }

                    string htmlFileName = TranslateXSLTtoHTML(hostFolder, xmlFileName, xslxFileName);
                    if (htmlFileName == String.Empty)
                    {
                        return;
                    }

                    System.Diagnostics.Process.Start(hostFolder+htmlFileName);
                }
                catch
                {
                }
            }
        }

        ///<summary>
        /// Saves xmlDoc to log file in the host directory.
        ///</summary>
        ///<param name="xmlDoc">Log XML document</param>
        ///<param name="hostFolder">Path of target file</param>
        private static string SaveDownloadXMLLog(XmlDocument xmlDoc, string hostFolder)
        {
            // to avoid generating bogus files , do a sanity check here
            if ((xmlDoc == null) || String.IsNullOrEmpty(hostFolder))
            {
                // Saves under the fixed log name; if that file is locked, a numbered name such as
                // SDCardDownloadLog(2).xml is used. Other errors propagate.
                return String.Empty;
            }

            string filename = SD_CARD_DOWNLOAD_LOG_XML_FILE;
            try
            {
                xmlDoc.Save(hostFolder + filename);
            }
            catch (Exception ex)
            {
                if (Marshal.GetHRForException(ex) == HRESULT_FILE_LOCKED)
                {

                    filename = GetUniqueFileName(hostFolder, filename);
                    xmlDoc.Save(hostFolder + filename);
                }
                else
                {
                    throw ex;
                }
            }
            return filename;
        }

        /// <summary>
        /// Translates network xslt file from external directory to correct xslt
        /// </summary>
        /// <param name="hostFolder">Path of target file</param>
        /// <returns>Filename of xslt file</returns>
        private static string TranslateDownloadXSLTFile(string hostFolder)
        {
            // Reads SDDownloadLogTemplate.xslt from the working directory, replaces each
            // placeholder word with the localized text of the same key and writes the result to
            // the host folder. A missing template gives an empty name and so no report; a locked
            // output switches to a numbered name.
            if (String.IsNullOrEmpty(hostFolder))
                return String.Empty;

            string xsltFile = "SDDownloadLogTranslated.xslt";
            StringBuilder sb;
            try
            {
                StreamReader sr = File.OpenText("SDDownloadLogTemplate.xslt");
                sb = new StringBuilder(sr.ReadToEnd());
                sr.Close();
            }
            catch (FileNotFoundException)
            {
                return String.Empty;
            }

            String tempText = String.Empty;

            tempText = LanguageLookup.GetString("DOWNLOAD_LOG_TITLE");
            sb.Replace("DOWNLOAD_LOG_TITLE", tempText);

            tempText = LanguageLookup.GetString("DOWNLOAD_LOG_H1");
            sb.Replace("DOWNLOAD_LOG_H1", tempText);

            tempText = LanguageLookup.GetString("DOWNLOAD_LOG_DOWNLOAD_DATE");
            sb.Replace("DOWNLOAD_LOG_DOWNLOAD_DATE", tempText);

            tempText = LanguageLookup.GetString("DOWNLOAD_LOG_SERIAL_NUMBER");
            sb.Replace("DOWNLOAD_LOG_SERIAL_NUMBER", tempText);

            tempText = LanguageLookup.GetString("DOWNLOAD_LOG_FILE_DATE");
            sb.Replace("DOWNLOAD_LOG_FILE_DATE", tempText);

            tempText = LanguageLookup.GetString("DOWNLOAD_LOG_SOURCE_FILENAME");
            sb.Replace("DOWNLOAD_LOG_SOURCE_FILENAME", tempText);

            tempText = LanguageLookup.GetString("DOWNLOAD_LOG_TARGET_FILENAME");
            sb.Replace("DOWNLOAD_LOG_TARGET_FILENAME", tempText);

            tempText = LanguageLookup.GetString("DOWNLOAD_LOG_FILE_SIZE");
            sb.Replace("DOWNLOAD_LOG_FILE_SIZE", tempText);

            tempText = LanguageLookup.GetString("DOWNLOAD_LOG_DOWNLOAD_STATUS");
            sb.Replace("DOWNLOAD_LOG_DOWNLOAD_STATUS", tempText);

            try
            {
                StreamWriter sw = File.CreateText(hostFolder + xsltFile);
                sw.Write(sb);
                sw.Close();
            }
            catch (Exception ex)
            {
                if (Marshal.GetHRForException(ex) == HRESULT_FILE_LOCKED)
                {
                    xsltFile = GetUniqueFileName(hostFolder, xsltFile);
                    var sw = File.CreateText(hostFolder + xsltFile);
                    sw.Write(sb);
                    sw.Close();
                }
                else
                {
                    throw ex;
                }
            }
            return xsltFile;
        }

        /// <summary>
        /// Translates XSLT into HTML file.
        /// </summary>
        /// <param name="hostFolder">Path of HTML file</param>
        /// <param name="xmlFileName">Filename of XML file</param>
        /// <param name="xsltTranslatedFile">Filename of XSLT file</param>
        /// <returns>Filename of HTML file</returns>
        private static string TranslateXSLTtoHTML(string hostFolder, string xmlFileName, string xsltTranslatedFile)
        {
            // Compiles the translated stylesheet from the host folder, transforms the saved log
            // into SDDownloadLogReport.html, switching to a numbered name when that file is
            // locked, and deletes the stylesheet afterwards; an error loading the stylesheet
            // propagates.
            if (String.IsNullOrEmpty(hostFolder) || String.IsNullOrEmpty(xmlFileName) || String.IsNullOrEmpty(xsltTranslatedFile))            
            {
                return String.Empty;
            }

            string htmlFile = "SDDownloadLogReport.html";

            var xct = new XslCompiledTransform();
            xct.Load(hostFolder+xsltTranslatedFile);

            try
            {
                xct.Transform(hostFolder + xmlFileName, hostFolder + htmlFile);
            }
            catch (Exception ex)
            {
                if (Marshal.GetHRForException(ex) == HRESULT_FILE_LOCKED)
                {

                    htmlFile = GetUniqueFileName(hostFolder, htmlFile);
                    xct.Transform(hostFolder + xmlFileName, hostFolder + htmlFile);
                }
                else
                {
                    throw ex;
                }
            }

            File.Delete(hostFolder + xsltTranslatedFile);
            return htmlFile;
        }
        #endregion Helper functions

        #region IImageLoaderPlugIn
        string IImageLoaderPlugIn.Name
        {
            // The image-loader members report no capabilities: no file filters, no confidence and
            // no image loaded or saved; only the name, description, version and the Camera image
            // type carry values.
            get { return LanguageLookup.GetString("PLUGINS_NAME_GEMINI"); }
        }

        string IImageLoaderPlugIn.FileFilter
        {
            get { return string.Empty; }
        }

        string IImageLoaderPlugIn.IRReferenceImageFileFilter
        {
            get { return string.Empty; }
        }

        string IImageLoaderPlugIn.Description
        {
            get { return LanguageLookup.GetString("PLUGINS_DESCRIPTION_ROMULUS"); }
        }

        Version IImageLoaderPlugIn.Version
        {
            get {
                // The version of the assembly that contains this class.
                var assembly = System.Reflection.Assembly.GetExecutingAssembly();
                return assembly.GetName().Version;
            }
        }

        ImageTypes IImageLoaderPlugIn.ImageType
        {
            get { return ImageTypes.Camera; }
        }

        ImageLoadingConfidence IImageLoaderPlugIn.GetConfidenceToLoadImage(object imageReference)
        {
            // Returns None for every reference.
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
        }

        
        /// <summary>
        /// Deprecated.
        /// </summary>
        /// <param name="image"></param>
        /// <param name="imageReference"></param>
        /// <param name="log"></param>
        /// <param name="showProgressBar"></param>
        void IImageLoaderPlugIn.SaveImageAs(IsiImage image, object imageReference, IDebuggingLogger log, bool showProgressBar)
        {
        }

        /// <summary>
        /// Retrieves list of tools.
        /// </summary>
        /// <returns>Should return a list of IPlugInTool objects.</returns>
        public List<IPlugInTool> GetPlugInTools()
        {
            return null;
        }

        #endregion IImageLoaderPlugIn

        #region ICameraConnection

        /// <summary>
        /// Gets a value indicating if this plugin is supported by the operating system.
        /// Normally if an Adobe AIR plugin, it should return false for Windows XP.
        /// </summary>
        public bool PluginSupportedOnThisOS
        {
            get
            {
                return true;
            }
        }

        /// <summary>
        /// Gets a list of IDownloadSource objects.
        /// If the plugin is an IImageLoaderPlugin, it should not generate an exception,
        /// it should just return null.
        /// </summary>
        /// <returns>A list of IDownloadSource objects or null.</returns>
        public List<IDownloadSource> GetDownloadSources()
        {
            return null;
        }

        /// <summary>
        /// Gets a list of Control objects, which can be added to Preferences dialog.
        /// Each control can have associated IResetPreferencesSettings and ISavePreferencesSettings 
        /// objects by adding the interface class in the control's Tag property.
        /// </summary>
        /// <returns>A List of Control objects or null</returns>
        public List<Control> GetPlugInPreferencesControls()
        {
            return null;
        }

        public List<ConnectedDeviceInfo> GetConnectedDeviceInfo()
        {
            // Returns an empty list, not null.
            return new List<ConnectedDeviceInfo>();
        }

        public bool WiFiRadioIsActive
        {
            get
            {
                // Asks the camera on every read and counts Wi-Fi as on if its value contains ON,
                // ignoring case, whereas IsRadioAvailable needs the whole value to equal ON; a
                // reply without a wifi key gives false.
                bool result = false;

                var camInfo = Manager.GetCurrentConnectedDevice();

                GeminiCamera camera = Manager.Engine;
                if (camera != null)
                {
                    var radios = camera.GetRadioEnabled();
                    string wifiEnabled = string.Empty;
                    if (radios.TryGetValue("wifi", out wifiEnabled))
                    {
                        if (wifiEnabled.ToUpperInvariant().Contains("ON"))
                            result = true;
                    }
                }

                return result;
            }
            set
            {
                // Switches Wi-Fi, Bluetooth and cnxbt to the same state and ignores failures.
                try
                {
                    var camInfo = Manager.GetCurrentConnectedDevice();

                    GeminiCamera camera = Manager.Engine;
                    if (camera != null)
                    {
                        camera.EnableRadio(GeminiCamera.CameraRadioType.wifi, value);
                        camera.EnableRadio(GeminiCamera.CameraRadioType.bluetooth, value);
                        camera.EnableRadio(GeminiCamera.CameraRadioType.cnxbt, value);
                    }
                }
                catch
                {
                }
            }
        }

        public bool IsCameraConnected()
        {
            // Connected means the manager's engine state is WinUSB-connected; every other state
            // counts as not connected.
            if (Manager.EngineState == EngineState.ENGINE_CONNECTED_WINUSB)
            {
                return true;
            }
            return false;
        }

        public void StartFirmwareManager()
        {
            // Each call adds another subscription, so ManagerConnectionChanged runs once per call
            // made.
            Manager.ConnectionChanged += this.ManagerConnectionChanged;
        }

        public bool Unload()
        {
            // Stops the timeout, the manager's refresh and threads and camera scanning, aborts a
            // firmware form thread and closes and disposes the form. Returns false if any step
            // throws, and the steps after it are then skipped.
            try
            {
                timeoutTimer.Enabled = false;

                if (Manager != null)
                {
                    Manager.StopRefreshingAvailableCamerasList();
                    Manager.StopThreads();
                }

                CameraScanningActive = false;

                if (firmwareUpdateThread != null)
                {
                    firmwareUpdateThread.Abort();
                }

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

        public bool CameraScanningActive 
        {
            // Forwards to the shared manager, so it applies to every instance.
            get { return Manager.CameraScanningActive; }
            set { Manager.CameraScanningActive = value; }
        }

        public void ShowFirmwareUpdateDialog()
        {
            // A form already running on its thread is brought to the front instead of opening a
            // second one. Otherwise scanning and list refresh stop and a new thread shows a modal
            // form with the engine, manager, package and both versions; FirmwareUpdateFormClosed
            // undoes the stop. cameraFirmwareVersion must already be set, because the thread reads
            // its SOCVersion.
            if ((firmwareUpdateThread != null) &&
                (firmwareUpdateThread.IsAlive) &&
                (updateForm != null))
            {
                updateForm.BringToFrontThreadSafe();
                return;
            }

            CameraScanningActive = false;
            Manager.ProcessAvailableCameraTimerEvents = false;
            Manager.StopRefreshingAvailableCamerasList();

            this.firmwareUpdateThread = new Thread(new ThreadStart(
               () =>
               {
                   updateForm = new FirmwareUpdateForm { Engine = Manager.Engine,
                                                          Manager = Manager,
                                                          ZipFilestream = zipFilestream,
                                                          AvailableFirmwareVersion = availableFirmwareVersion,
                                                          CameraFirmwareVersion = cameraFirmwareVersion.SOCVersion
                   };
                   updateForm.Closed += this.FirmwareUpdateFormClosed;
                   updateForm.ShowDialog();
               }));

            LanguageLookup.SetCultureForThread(LanguageLookup.CurrentUICulture, firmwareUpdateThread);
            this.firmwareUpdateThread.Start();
        }

        public void ShowEnableCnxDialog(EnableRadioForm.EnableType enableType)
        {
            // Brings an open radio form to the front, or starts a thread that shows a new modal
            // form for the requested radio type. The thread quits without a form while a firmware
            // check runs. The form's progress event drives CnxUpdateInProgressEventHandler, and
            // its close recomputes the menu.
            if ((enableWFBTThread != null) &&
                (enableWFBTThread.IsAlive) &&
                (enableWFBTForm != null))
            {
                enableWFBTForm.BringToFrontThreadSafe();
                return;
            }

            this.enableWFBTThread = new Thread(new ThreadStart(
               () =>
               {
                   if (this.checkingForFirmware)
                   {
                       return;
                   }

                   enableWFBTForm = new EnableRadioForm(enableType)
                   {
                       Engine = Manager.Engine,
                       AvailableFirmwareVersion = availableFirmwareVersion,
                       CameraFirmwareVersion = cameraFirmwareVersion.SOCVersion
                   };
                   enableWFBTForm.Closed += this.EnableWFBTFormClosed;
                   this.enableWFBTForm.UpdateInProgressEventHandler += CnxUpdateInProgressEventHandler;

                   enableWFBTForm.ShowDialog();
               }));

            LanguageLookup.SetCultureForThread(LanguageLookup.CurrentUICulture, enableWFBTThread);
            this.enableWFBTThread.Start();
        }

        /// <summary>
        /// Gets the tool tip text for the button.
        /// </summary>
        /// <returns>
        /// The tool tip text.
        /// </returns>
        public string ToolTip
        {
            get
            {
                // With no button, or a disabled one, the text is empty.
                if (toolBarButton != null && toolBarButton.Enabled)
                {
                    return LanguageLookup.GetString("CAMERA_CONNECTED");
                }
                return "";
            }
        }

        /// <summary>
        /// Retrieves an Icon for the tool.
        /// </summary>
        /// <returns>
        /// Icon object.
        /// </returns>
        public Icon ToolbarImage
        {
            get
            {
                return cameraConnectedImage;
            }
        }

        public ToolBarButton SetToolBarButton
        {
            set
            {
                // Takes over the host's button: it becomes a hidden drop-down with a fresh context
                // menu, filled now and refilled on every popup, and ExecuteTool goes into Tag. The
                // tooltip is fixed at this point from the button's Enabled state.
                toolBarButton = value;
                toolBarButton.Style = ToolBarButtonStyle.DropDownButton;
                toolBarButton.Text = "";
                toolBarButton.ToolTipText = ToolTip;
                toolBarButton.Tag = ExecuteTool;
                toolBarButton.Visible = false;

                contextMenu = new ContextMenu();
                toolBarButton.DropDownMenu = contextMenu;

                populateToolBarButtonContextMenu(ref toolBarButton);

                contextMenu.Popup += contextMenu_Popup;

                EnableToolMenu();

                // A camera listed (and opened by the menu) before the button was set raises no connection change.
                if (Manager.AvailableCameras.Count > 0)
                    ShowIcon();
            }
        }

        private void populateToolBarButtonContextMenu(ref ToolBarButton tbButton)
        {
            // Clears and rebuilds the menu from the manager's current camera list: a Camera
            // header, one item per serial with the connected one checked, then the command items
            // in a fixed order. The source-code and certificate items appear only when the camera
            // holds those files, which costs directory listings on each rebuild.
            ContextMenu contextMenu = tbButton.DropDownMenu as ContextMenu;

            if (contextMenu != null)
            {
                contextMenu.MenuItems.Clear();

                string caption = LanguageLookup.GetString("CAMERA");
                MenuItem cameraHeader = new MenuItem(caption);
                contextMenu.MenuItems.Add(cameraHeader);

                Collection<SsdpDevice> availableCameras = null;
                bool connectedCameraFound = false;

                if (Manager != null)
                {
                    availableCameras = Manager.AvailableCameras;

                    SsdpDevice connectedDevice = Manager.GetCurrentConnectedDevice();
                    foreach (SsdpDevice camera in availableCameras)
                    {
                        // With exactly one listed camera it is opened while the menu is built;
                        // connectedDevice was read before this, so a camera opened here is not
                        // checked in this pass.
                        if (availableCameras.Count == 1)
                        {
                            Manager.OpenCameraConnection(camera);
                        }

                        MenuItem miCamera = new MenuItem(camera.CameraSerial);
                        miCamera.Click += this.CameraClick;

                        if (connectedDevice != null)
                        {
                            if (camera.Location == connectedDevice.Location)
                            {
                                miCamera.Checked = true;
                                connectedCameraFound = true;
                            }
                        }

                        contextMenu.MenuItems.Add(miCamera);
                    }
                }

                cameraHeader.Enabled = connectedCameraFound; // Correction: We should NOT enable this header/title UNLESS we have a camera

                MenuItem menuItemSeperator1 = new MenuItem("-");
                contextMenu.MenuItems.Add(menuItemSeperator1);

                {
                    caption = LanguageLookup.GetString("REMOTE_DISPLAY");
                    remoteDisplay = new MenuItem(caption);
                    // Remote Display is enabled only for a selected camera whose model supports
                    // remote display.
                    remoteDisplay.Enabled = connectedCameraFound && this.RemoteDisplayEnabled; // Requires a connected camera that supports remote display
                    remoteDisplay.Click += this.RemoteDisplayClick;
                    contextMenu.MenuItems.Add(remoteDisplay);
                }

                MenuItem menuItemSeperator2 = new MenuItem("-");
                contextMenu.MenuItems.Add(menuItemSeperator2);


                caption = LanguageLookup.GetString("DOWNLOAD_NEW");
                downloadNew = new MenuItem(caption);
                downloadNew.Enabled = connectedCameraFound;
                downloadNew.Click += DownloadNewClick;
                contextMenu.MenuItems.Add(downloadNew);

                caption = LanguageLookup.GetString("DOWNLOAD_ALL");
                downloadAll = new MenuItem(caption);
                downloadAll.Enabled = connectedCameraFound;
                downloadAll.Click += DownloadAllClick;
                contextMenu.MenuItems.Add(downloadAll);

                caption = LanguageLookup.GetString("DOWNLOAD_ALL_DELETE");
                downloadAllAndDelete = new MenuItem(caption);
                downloadAllAndDelete.Enabled = connectedCameraFound;
                downloadAllAndDelete.Click += DownloadAllAndDeleteClick;
                contextMenu.MenuItems.Add(downloadAllAndDelete);

                caption = LanguageLookup.GetString("DELETE_ALL");

                deleteAll = new MenuItem(caption);
                deleteAll.Enabled = connectedCameraFound;
                deleteAll.Click += DeleteAllClick;
                contextMenu.MenuItems.Add(deleteAll);

                MenuItem menuItemSeperator3 = new MenuItem("-");
                contextMenu.MenuItems.Add(menuItemSeperator3);


                caption = LanguageLookup.GetString("UPLOAD_LOGO_TO_CAMERA");
                uploadLogoToCamera = new MenuItem(caption);
                uploadLogoToCamera.Enabled = connectedCameraFound;
                uploadLogoToCamera.Click += UploadLogoToCameraClick;
                contextMenu.MenuItems.Add(uploadLogoToCamera);

                caption = LanguageLookup.GetString("UPLOAD_ANNOTATION_FILE_TO_CAMERA");
                uploadAnnotationFileToCamera = new MenuItem(caption);
                if (IsOrionCamera())
                {
                    uploadAnnotationFileToCamera.Enabled = connectedCameraFound;
                }
                else
                {
                    uploadAnnotationFileToCamera.Enabled = false;
                }

                uploadAnnotationFileToCamera.Click += UploadAnnotationFileToCameraClick;
                contextMenu.MenuItems.Add(uploadAnnotationFileToCamera);

                // Queries the camera each rebuild, since the existence cache is used only when its
                // known flag is set.
                if (this.SourceCodeFileExistsInCamera())
                {
                    string SourceCode = LanguageLookup.GetString("SOURCE_CODE");
                    caption = LanguageLookup.GetString("DOWNLOAD_FILE_FROM_CAMERA").Replace("%1", SourceCode);
                    downloadSourceCodeFromCamera = new MenuItem(caption);
                    downloadSourceCodeFromCamera.Enabled = true;
                    downloadSourceCodeFromCamera.Click += DownloadSourceCodeFromCameraClick;
                    contextMenu.MenuItems.Add(downloadSourceCodeFromCamera);

                    SourceCode = LanguageLookup.GetString("SOURCE_CODE");
                    caption = LanguageLookup.GetString("DELETE_FILE_FROM_CAMERA").Replace("%1", SourceCode);
                    deleteSourceCodeFromCamera = new MenuItem(caption);
                    deleteSourceCodeFromCamera.Enabled = true;
                    deleteSourceCodeFromCamera.Click += DeleteSourceCodeFromCameraClick;
                    contextMenu.MenuItems.Add(deleteSourceCodeFromCamera);
                }

                if (this.CalCertFileExistsInCamera())
                {
                    string SourceCode = LanguageLookup.GetString("CALIBRATION_CERTIFICATE");
                    caption = LanguageLookup.GetString("DOWNLOAD_FILE_FROM_CAMERA").Replace("%1", SourceCode);
                    downloadCalCertFromCameraC = new MenuItem(caption);
                    downloadCalCertFromCameraC.Enabled = true;
                    downloadCalCertFromCameraC.Click += DownloadCalCertFromCameraClick;
                    contextMenu.MenuItems.Add(downloadCalCertFromCameraC);
                }


                caption = LanguageLookup.GetString("RESTORE_FACTORY_SETTINGS");
                restoreFactorySettings = new MenuItem(caption);
                restoreFactorySettings.Enabled = connectedCameraFound;
                restoreFactorySettings.Click += RestoreFactorySettingsClick;
                contextMenu.MenuItems.Add(restoreFactorySettings);

              
                // The separator and the Wi-Fi item start visible; EnableToolMenu shows or hides
                // them by the radio rules.
                separatorRadios = new MenuItem("-");
                contextMenu.MenuItems.Add(separatorRadios);


                caption = LanguageLookup.GetString("ENABLE_RADIO_WIFI");
                radioEnableWifi= new MenuItem(caption);
                radioEnableWifi.Enabled = connectedCameraFound;
                radioEnableWifi.Click += this.EnableWifiClick;
                contextMenu.MenuItems.Add(radioEnableWifi);

                caption = LanguageLookup.GetString("UPDATE_FIRMWARE");
                // Enabled from the connection here, but EnableToolMenu, which both callers run
                // after the rebuild, applies the update rules.
                updateFirmware = new MenuItem(caption) {Enabled = false};
                updateFirmware.Enabled = connectedCameraFound;
                updateFirmware.Click += this.UpdateFirmwareClick;
                contextMenu.MenuItems.Add(updateFirmware);
            }
        }

        /// <summary>
        /// Deminsion the helper functions onto the default execute tool function.
        /// </summary>
        public EventHandler ExecuteTool
        {
            get
            {
                // Returns a new delegate for ButtonClicked on each read; SetToolBarButton stores
                // one in the button's Tag.
                return new EventHandler(ButtonClicked);
            }
        }

        #endregion ICameraConnection

        #region IDisposable

        public void Dispose()
        {
            // Passes true; the finalizer passes false, and both run the same cleanup.
            this.Dispose(true);
        }

        protected virtual void Dispose(bool disposing)
        {
            // Runs once: aborts the firmware check and SD-card threads if still alive, then stops
            // the shared manager's threads, which applies to every instance because the manager is
            // static.
            if (!disposed)
            {
                if (checkForUpdateThread != null)
                {
                    if (checkForUpdateThread.IsAlive)
                    {
                        checkForUpdateThread.Abort();
                    }
                }

                if (sdCardThread != null)
                {
                    if (sdCardThread.IsAlive)
                    {
                        sdCardThread.Abort();
                    }
                }

                if (Manager != null)
                {
                    Manager.StopThreads();
                }

                disposed = true;
            }
        }

        ~GeminiPlugIn()
        {
            this.Dispose(false);
        }
        #endregion IDisposable
        #endregion General common functions
    }
}
