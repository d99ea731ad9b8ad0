using System;
using System.Collections;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Net;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using System.Xml;
using System.Xml.Xsl;
using Selmetra.Thermography.IRAccess;
using Selmetra.Thermography.IRAccess.Language;
using Selmetra.Thermography.SmartView.Components;
using Ionic.Zip;
using Raylib.IO.USB;
using Raylib.IO.USB.Romulus;
using RomulusFirmwareCompanion;
using EngineManager = RomulusFirmwareCompanion.EngineManager;
using EngineState = RomulusFirmwareCompanion.EngineState;

namespace Selmetra.Thermography.SmartView.RomulusPlugIn
{
    public class RomulusPlugIn : IImageLoaderPlugIn, ICameraConnection, IDisposable
    {
        /// <summary>Backing store for property <see cref="DeviceInfo" />.</summary>
        private Rom_DeviceInfo _deviceInfo;

        private bool _romulusCameraFamily = true;

        /// <summary>
        /// Folder browser dialog for selecting the host side folder into which to download
        /// files from device's SD card.
        /// </summary>
        private readonly FolderBrowserDialog folderBrowser = new FolderBrowserDialog
                                                             {
                                                                 Description =
                                                                     LanguageLookup.GetString("MESSAGE_SELECT_A_FOLDER_TO_DOWNLOAD_IMAGES_INTO")
                                                             };

        /// <summary>
        /// Dialog used to show progress of the download or delete actions.
        /// </summary>
        private readonly ProgressDialog progressDialog = new ProgressDialog();

        /// <summary>
        /// Timer used as a last resort to move out from under a hung operation on camera, so that camera operations
        /// (ie IR/Video capture, SD card file management) can be re-enabled for the user, even if we haven't yet
        /// figured out how to cancel hung operations on the camera side.
        /// </summary>
        private readonly System.Timers.Timer timeoutTimer = new System.Timers.Timer
                                                            {
                                                                Interval = 240000, Enabled = false
                                                            };

        private Icon cameraConnectedImage;
        private static readonly EngineManager Manager = new EngineManager();

        /// <summary>Names of the associated firmware files downloaded from the update site.</summary>
        private string appFile = string.Empty;

        private string spiFile = string.Empty;
        private string radioFile = string.Empty;

        /// <summary>Names of the associated language files shipped with the plug-in.</summary>
        private class LanguageID_Filename_MapEntry
        {
            public int    languageID;
            public string languageFilename;

            public LanguageID_Filename_MapEntry(int lID, string lFilename)
            {
                languageID       = lID;
                languageFilename = lFilename;
            }
        }

        private LanguageID_Filename_MapEntry[] languageFilenames =
        {
            new LanguageID_Filename_MapEntry(11, "Czech.bin"),
            new LanguageID_Filename_MapEntry(17, "Dutch.bin"),
            new LanguageID_Filename_MapEntry(01, "English.bin"),
            new LanguageID_Filename_MapEntry(13, "Finnish.bin"),
            new LanguageID_Filename_MapEntry(06, "French.bin"),
            new LanguageID_Filename_MapEntry(04, "German.bin"),
            new LanguageID_Filename_MapEntry(18, "Hungarian.bin"),
            new LanguageID_Filename_MapEntry(03, "Italian.bin"),
            new LanguageID_Filename_MapEntry(02, "Japanese.bin"),
            new LanguageID_Filename_MapEntry(16, "Korean.bin"),
            new LanguageID_Filename_MapEntry(12, "Polish.bin"),
            new LanguageID_Filename_MapEntry(08, "Portuguese.bin"),
            new LanguageID_Filename_MapEntry(07, "Russian.bin"),
            new LanguageID_Filename_MapEntry(14, "Simpl.Chinese.bin"),
            new LanguageID_Filename_MapEntry(05, "Spanish.bin"),
            new LanguageID_Filename_MapEntry(09, "Swedish.bin"),
            new LanguageID_Filename_MapEntry(15, "Trad.Chinese.bin"),
            new LanguageID_Filename_MapEntry(10, "Turkish.bin")
        };

        private byte[][] languageFiles;

        /// <summary>
        /// IR-Access.SmartView.ICameraConnection.CameraConnectionImage toolbar button which provides a context menu
        /// from which to start the download or delete recursive actions.
        /// </summary>
        private ToolBarButton toolBarButton;

        /// <summary>
        /// Context menu of the toolbar button from which to start the download or delete recursive actions.
        /// </summary>
        private ContextMenu contextMenu;

        /// <summary>
        /// Release Upgrade Assistance context menu item which commands execution of the plug-in's <see
        /// cref="UpdateFirmwareClick" /> event handler.
        /// </summary>
        private MenuItem updateFirmware;

        private MenuItem enableCnx;
        private MenuItem separatorCnx;

        /// <summary>
        /// Remote Display context menu item which commands execution of the plug-in's <see
        /// cref="RemoteDisplayClick" /> event handler.
        /// </summary>
        private MenuItem remoteDisplay;

        /// <summary>
        /// Download New context menu item which commands execution of the plug-in's <see cref="DownloadNewClick" />
        /// event handler.
        /// </summary>
        private   MenuItem downloadNew;
        private MenuItem downloadAll;

        /// <summary>
        /// Download All and Delete context menu item which commands execution of the plug-in's <see
        /// cref="DownloadAllAndDeleteClick" /> event handler.
        /// </summary>
        private MenuItem downloadAllAndDelete;

        /// <summary>
        /// Delete All context menu item which commands execution of the plug-in's <see cref="DeleteAllClick" />
        /// event handler.
        /// </summary>
        private MenuItem deleteAll;

        private MenuItem restoreFactorySettings;

        /// <summary>Root name of SD card flash file system to be recursively traversed.</summary>
        private const string DCIM = "DCIM";

        /// <summary>
        /// Update site locations read from the Ti125FW.net file, used by <see
        /// cref="CheckForFirmwareUpdates" />.
        /// </summary>
        private string[] romulusUpdateLocations;

        /// <summary>XML file into which downloaded file system entries are logged.</summary>
        private const string SD_CARD_DOWNLOAD_LOG_XML_FILE = "SDCardDownloadLog.xml";

        private const int HRESULT_FILE_LOCKED = unchecked((int) 0x80070020);

        private const string SD_CARD_FILE_DELETE_FAILED = "SD Card File Delete Failed";

        /// <summary>SD card directory entry attribute bits.</summary>
        private const uint SD_HIDDEN_ATTRIBUTE = 0x80;
        private const uint SD_DIRECTORY_ATTRIBUTE = 0x40;
        private const uint SD_PARTIAL_DYNAMIC_RANGE_ATTRIBUTE = 0x0;

        /// <summary>Device information flag bits.</summary>
        private const uint DEVICE_FLAG_WLAN = 0x40000000;
        private const uint DEVICE_FLAG_FWCS = 0x10;
        private const uint DEVICE_FLAG_VIDEO_ENABLE = 0x2000;

        /// <summary>Range of text language models queried for the camera's language list.</summary>
        private const int FIRST_LANGUAGE_MODEL = 16;
        private const int LAST_LANGUAGE_MODEL = 17;

        private VersionInfo availableFirmwareVersion;
        private VersionInfo availableFwcsFirmwareVersion;
        private VersionInfo cameraFirmwareVersion;
        private VersionInfo cameraFwcsFirmwareVersion;

        private Thread checkForUpdateThread;
        private Thread firmwareUpdateThread;
        private Thread enableCnxThread;

        private bool checkingForFirmware;

        private FirmwareUpdateForm updateForm = new FirmwareUpdateForm();
        private EnableRadioForm    enableCnxForm  = new EnableRadioForm();

        private bool cnxUpdateInProgress;
        private bool firmwareUpdateInProgress;
        private bool disposed;

        private TriBool dbUpdateAvailable      = TriBool.Null;
        private TriBool dbRadioAvailable       = TriBool.Null;
        private TriBool dbRemoteDisplayEnabled = TriBool.Null;

        private bool latestFirmwareRevsFound;
        private bool latestFirmwareRevsDownloaded;

        private bool _cameraScanningActive = true;

        private bool _preventFirmwareUpdates;

        private void FirmwareUpdateInProgressEventHandler(object sender, UpdateEventArgs e)
        {
            this.firmwareUpdateInProgress = e.updateInProgress;
            this.enableCnx.Enabled        = !e.updateInProgress;
            EnableToolMenu();
        }

        private void CnxUpdateInProgressEventHandler(object sender, UpdateEventArgs e)
        {
            this.cnxUpdateInProgress = e.updateInProgress;
            this.updateFirmware.Enabled = !e.updateInProgress;
            EnableToolMenu();
        }

        private bool UpdateAvailable
        {
            get
            {
                try
                {
                    if (!latestFirmwareRevsFound) { dbUpdateAvailable = TriBool.Null; return false; }

                    if (!dbUpdateAvailable.IsNull)
                        return dbUpdateAvailable;

                    if (Manager != null && Manager.State == EngineState.ENGINE_CONNECTED_WINUSB)
                    {
                        cameraFirmwareVersion = DeviceInfo.FirmwareRev;

                        if (cameraFirmwareVersion.Major < 1 ||
                            1 == cameraFirmwareVersion.Major && cameraFirmwareVersion.Mid == 0 &&
                            cameraFirmwareVersion.Minor < 11)
                        {
                            dbUpdateAvailable = false;
                            return false;
                        }


                        if (availableFirmwareVersion.Major > cameraFirmwareVersion.Major)
                        {
                            dbUpdateAvailable = true;
                            return true;
                        }

                        if (availableFirmwareVersion.Major == cameraFirmwareVersion.Major)
                        {
                            if (availableFirmwareVersion.Mid > cameraFirmwareVersion.Mid)
                            {
                                dbUpdateAvailable = true;
                                return true;
                            }

                            if (availableFirmwareVersion.Mid == cameraFirmwareVersion.Mid &&
                                availableFirmwareVersion.Minor > cameraFirmwareVersion.Minor)
                            {
                                dbUpdateAvailable = true;
                                return true;
                            }
                        }

                        if (RadioAvailable && RomulusCnxUpgrade.AllowUpgrades)
                        {
                            var fwcsVersion = new uint[10];

                            // fetch up to twelve times to get FWCS version (workaround for fact that we don't wait enough time until radio powers up).
                            for (var i = 0; i < 12; i++)
                            {
                                if (!Manager.Engine.SendRFGetFwcsVersion(ref fwcsVersion))
                                    throw new Exception();

                                if (fwcsVersion[0] != 0 || fwcsVersion[1] != 0)
                                    break;

                                Thread.Sleep(500);
                            }

                            cameraFwcsFirmwareVersion = new VersionInfo((byte) fwcsVersion[0], (byte) fwcsVersion[1], 0);

                            if (availableFwcsFirmwareVersion.Major > cameraFwcsFirmwareVersion.Major)
                            {
                                dbUpdateAvailable = true;
                                return true;
                            }

                            if
                                (availableFwcsFirmwareVersion.Major == cameraFwcsFirmwareVersion.Major &&
                                 availableFwcsFirmwareVersion.Mid >
                                 cameraFwcsFirmwareVersion.Mid)
                            {
                                dbUpdateAvailable = true;
                                return true;
                            }
                        }
                        else
                        {
                            cameraFwcsFirmwareVersion = new VersionInfo(0, 0, 0);
                        }
                    }
                }
                catch
                {
                }

                dbUpdateAvailable = false;
                return false;
            }
        }

        private bool RadioAvailable
        {
            get
            {
                try
                {
                    if (Manager != null && Manager.State == EngineState.ENGINE_CONNECTED_WINUSB)
                    {
                        var flags = DeviceInfo.Flags;

                        if (DEVICE_FLAG_WLAN == (DEVICE_FLAG_WLAN & flags))
                            return true;

                        if (DEVICE_FLAG_FWCS == (DEVICE_FLAG_FWCS & flags))
                        {
                            return true;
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
        /// Gets whether remote display feature is enabled on the camera.
        /// </summary>
        /// <value><c>True</c> if remote display feature is enabled.</value>
        private bool RemoteDisplayEnabled
        {
            get
            {
                var retVal = false;

                try
                {
                    if (Manager != null && Manager.State == EngineState.ENGINE_CONNECTED_WINUSB)
                    {
                        var flags = Manager.GetDeviceInfo().Flags;

                        if ((flags & DEVICE_FLAG_VIDEO_ENABLE) != 0)
                        {
                            retVal = true;
                        }
                        else
                        {
                            retVal = false;
                        }
                    }
                }
                catch (Exception)
                {
                }

                return retVal;
            }
        }

        /// <summary>The DeviceInfo struct that contains the decoded contents of the Romulus camera's DeviceInfo structure.</summary>
        /// <value>Decoded DeviceInfo object containing Romulus camera information.</value>
        public Rom_DeviceInfo DeviceInfo
        {
            get
            {
                if (_deviceInfo == null && Manager.Engine != null)
                {
                    _deviceInfo = Manager.Engine.ReadDeviceInfo();

                    if (_deviceInfo.FirmwareRev.Major == 1 && _deviceInfo.FirmwareRev.Mid == 0)
                    {
                        _romulusCameraFamily = true;
                    }

                    else if (_deviceInfo.FirmwareRev.Major == 1 && _deviceInfo.FirmwareRev.Mid == 1)
                    {
                        _romulusCameraFamily = false;
                    }
                }

                return _deviceInfo;
            }

            set => _deviceInfo = value;
        }

        public bool RomulusCameraFamily => _romulusCameraFamily;

        private bool IsEnableCnxFormOpen => enableCnxThread != null && enableCnxThread.IsAlive && enableCnxForm != null;

        private bool IsUpdateFirmwareFormOpen => firmwareUpdateThread != null && firmwareUpdateThread.IsAlive && updateForm != null;

        /// <summary>
        /// Click handler for the Smart View context menu Download New item.  User has
        /// selected that menu item to download all files from the beginning of the recursion through SD card
        /// file system.
        /// </summary>
        /// <param name="sender">Sender of event.</param>
        /// <param name="e">Event received.</param>
        private void DownloadNewClick(object sender, EventArgs e)
        {
            if (!CameraCommunicationInProgress)
                ProcessRecursiveAction(RecursiveAction.Download);
        }

        /// <summary>
        /// Click handler for the Smart View context menu Download All item.  User has
        /// selected that menu item to download all files from the beginning of the recursion through SD card
        /// file system.
        /// </summary>
        /// <param name="sender">Sender of event.</param>
        /// <param name="e">Event received.</param>
        private void DownloadAllClick(object sender, EventArgs e)
        {
            if (!CameraCommunicationInProgress)
                ProcessRecursiveAction(RecursiveAction.Download);
        }

        /// <summary>
        /// Click handler for the Smart View context menu Download All and Delete item.  User has
        /// selected that menu item to download all files from the beginning of the recursion through SD card
        /// file system and then to delete all files from the camera's SD card.
        /// </summary>
        /// <param name="sender">Sender of event.</param>
        /// <param name="e">Event received.</param>
        private void DownloadAllAndDeleteClick(object sender, EventArgs e)
        {
            if (!CameraCommunicationInProgress)
                ProcessRecursiveAction(RecursiveAction.DownloadThenDelete);
        }

        /// <summary>
        /// Click handler for the Smart View context menu Delete All item.  User has
        /// selected that menu item to delete all files from the beginning of the recursion through SD card
        /// file system.  The user is presented with a modal dialog by which they must confirm that they want to
        /// delete all files from the camera.
        /// </summary>
        /// <param name="sender">Sender of event.</param>
        /// <param name="e">Event received.</param>
        private void DeleteAllClick(object sender, EventArgs e)
        {
            if (!CameraCommunicationInProgress)
                ProcessRecursiveAction(RecursiveAction.Delete);
        }

        private void RestoreFactorySettingsClick(object sender, EventArgs e)
        {
            Manager.GetDeviceInfo();
            var engineExt = Manager.Engine as RomDeviceExt;

            if (engineExt != null)
            {
                engineExt.RestoreDeviceSetupDefaults();
            }

            Manager.Engine.PowerDown();
            MessageBox.Show(LanguageLookup.GetString("MESSAGE_PLEASE_RESTART_CAMERA"), "",
                            MessageBoxButtons.OK);
        }

        private void UpdateFirmwareClick(object sender, EventArgs e)
        {
            if (!CameraCommunicationInProgress && !this.cnxUpdateInProgress)
            {
                CameraCommunicationInProgress = true;

                if (IsEnableCnxFormOpen)
                {
                    enableCnxForm.Close();
                }

                ShowFirmwareUpdateDialog();

                // possible outcomes of update form: still connected, we updated and we need to power down, dialog failed and we should power down.
                CameraCommunicationInProgress = false;
            }
        }

        private void EnableCnxClick(object sender, EventArgs e)
        {
            if (!CameraCommunicationInProgress && !this.firmwareUpdateInProgress)
            {
                CameraCommunicationInProgress = true;

                if (IsUpdateFirmwareFormOpen)
                {
                    updateForm.Close();
                }

                ShowEnableCnxDialog();

                // possible outcomes of update form: still connected, we updated and we need to power down, dialog failed and we should power down.
                CameraCommunicationInProgress = false;
            }
        }

        private void FirmwareUpdateFormClosed(object sender, EventArgs e)
        {
            EnableToolMenu();
        }

        private void EnableCnxFormClosed(object sender, EventArgs e)
        {
            EnableToolMenu();
        }

        private void ManagerConnectionChanged(object sender, EventArgs e)
        {
            if (Manager.State == EngineState.ENGINE_CONNECTED_WINUSB)
            {
                ClearCameraStatusData();
                ShowIcon();

                if (CameraConnected != null)
                    CameraConnected(this, null);
            }
            else if (Manager.State == EngineState.NOT_CONNECTED)
            {
                ClearCameraStatusData();
                HideIcon();

                if (updateForm != null)
                    updateForm.Close();

                if (CameraDisconnected != null)
                {
                    ClearCameraStatusData();
                    CameraDisconnected(this, null);
                }
            }
        }

        private void contextMenu_Popup(object sender, EventArgs e)
        {
            EnableToolMenu();
        }

        private void ButtonClicked(object sender, EventArgs e)
        {
            if (sender is Control && contextMenu != null)
            {
                EnableToolMenu();
                contextMenu.Show((Control) toolBarButton.Parent, new Point(toolBarButton.Rectangle.X, toolBarButton.Rectangle.Height));
            }
        }

        /// <summary>
        /// Click handler for the Smart View context menu Remote Display item.  User has
        /// selected that menu item to activate camera remote display.
        /// </summary>
        /// <param name="sender">Sender of event.</param>
        /// <param name="e">Event received.</param>
        private void RemoteDisplayClick(object sender, EventArgs e)
        {
            if (!CameraCommunicationInProgress && Manager != null && Manager.Engine != null)
            {
                if (CameraRemoteSessionEstablished != null) CameraRemoteSessionEstablished(this, new EventArgs());
                CameraCommunicationInProgress = true;

                var form = new UsbVideoDialog {Engine = Manager.Engine};

                try
                {
                    form.ShowDialog();
                }
                finally
                {
                    CameraCommunicationInProgress = false;
                    if (CameraRemoteSessionEstablished != null)
                        CameraRemoteSessionEstablished(this, null);
                }
            }
        }

        private void EnableToolMenu()
        {
            bool enable;

            if (cameraCommunicationInProgress || IsEnableCnxFormOpen || IsUpdateFirmwareFormOpen)
            {
                enable = false;
            }
            else
            {
                enable = true;
            }

            this.remoteDisplay.Enabled = enable && RemoteDisplayEnabled;
            this.downloadNew.Enabled = enable;
            this.downloadAll.Enabled = enable;
            this.downloadAllAndDelete.Enabled = enable;
            this.deleteAll.Enabled = enable;
            this.restoreFactorySettings.Enabled = enable;

            if (cameraCommunicationInProgress || this.cnxUpdateInProgress || this.firmwareUpdateInProgress)
            {
                this.updateFirmware.Enabled = false;
                this.separatorCnx.Visible = false;
                this.enableCnx.Enabled = false;
                this.enableCnx.Visible = false;
            }
            else
            {
                if (UpdateAvailable && latestFirmwareRevsDownloaded && !PreventFirmwareUpdates)
                {
                    this.updateFirmware.Enabled = true;
                }
                else
                {
                    this.updateFirmware.Enabled = false;
                }

                if (RomulusCameraFamily && !RadioAvailable && latestFirmwareRevsDownloaded && !PreventFirmwareUpdates)
                {
                    this.separatorCnx.Visible = true;
                    this.enableCnx.Enabled = true;
                    this.enableCnx.Visible = true;
                }
                else
                {
                    this.separatorCnx.Visible = false;
                    this.enableCnx.Enabled = false;
                    this.enableCnx.Visible = false;
                }
            }
        }

        private string CreateHostFolder()
        {
            var targetFolderPath = string.Empty;

            // Show folder browser dialog box and get name of host side folder from user.
            if (DialogResult.OK != folderBrowser.ShowDialog()) return targetFolderPath;

            // Get the folder into which to download - the folder selected in folder
            // browser dialog box - and append a trailing backslash to it.
            var backslash = Path.DirectorySeparatorChar;
            targetFolderPath = folderBrowser.SelectedPath + backslash.ToString();

            return targetFolderPath;
        }

        private static string[] _fileExtensions = new[] {".IS2", ".IS3", ".AVI", ".JPG", ".BMP"};

        /// <summary>
        /// Determines whether the filename specified is a recognized IR camera image file.  Only files
        /// which have one of the extensions ".is2", ".is3", ".avi", ".jpg", ".bmp" should be deleted from or
        /// downloaded from the camera's SD card.
        /// </summary>
        /// <param name="filename">Filename to test.</param>
        /// <returns>True if file is recognized as an IR camera image file.</returns>
        private static bool IsRecognizedImageFilename(string filename)
        {
            var retVal = false;

            foreach (var fileExtension in _fileExtensions)
            {
                if (filename.ToUpperInvariant().EndsWith(fileExtension))
                {
                    retVal = true;
                    break;
                }
            }

            return retVal;
        }

        private enum RecursiveAction
        {
            Download, // 0
            Delete, // 1
            DownloadThenDelete, // 2
            Enumerate // 3
        }

        /// <summary>
        /// Recursive method which enumerates all file system entries on the camera's SD card, perhaps
        /// downloading all files from the dcim folder on the camera into host side tree layout, and
        /// perhaps deleting them, and maintains a download log containing entries for the files processed.
        /// </summary>
        /// <param name="sdFolder">SD folder name with trailing backslash</param>
        /// <param name="actionCounter">Reference to the count of entries enumerated or successfully processed.</param>
        /// <param name="inThread">True if method called with background thread active.</param>
        private static void TraverseSDFoldersRecursively(Rom_DeviceInfo deviceInfo, RecursiveAction action,
                                                         string sdFolder,
                                                         string hostFolder,
                                                         ref int actionCounter, bool inThread,
                                                         ProgressDialog progressDialog, System.Timers.Timer timeOutTimer,
                                                         XmlDocument xmlDoc, XmlElement filesNode)
        {
            var dirEntries = Manager.Engine.SDcardGetDirEntries(sdFolder);

            foreach (var currentEntry in dirEntries)
            {
                if (currentEntry.FileName == ".")
                    continue;
                if (currentEntry.FileName == "..")
                    continue;
                if ((currentEntry.Attributes & SD_HIDDEN_ATTRIBUTE) == SD_HIDDEN_ATTRIBUTE)
                    continue;

                // It is known that the we can download and delete only the content in the DCIM directory, so skip the process for other directories.
                if (sdFolder == "\\" && currentEntry.FileName != DCIM)
                    continue;

                // Process all directories and partial-dynamic-range .avi, .is2 and .is3 files, i.e., files with:
                //		directory bit or
                //		storage bit or
                // 		recognized extension
                if ((currentEntry.Attributes & SD_HIDDEN_ATTRIBUTE) != SD_HIDDEN_ATTRIBUTE &&
                    (currentEntry.Attributes & SD_DIRECTORY_ATTRIBUTE) != SD_DIRECTORY_ATTRIBUTE &&
                    !IsRecognizedImageFilename(currentEntry.FileName))
                {
                    continue;
                }

                // At this point, currentEntry is an image file, a video file, or a 
                // directory - not a special system directory or file.
                var dirName = sdFolder + currentEntry.FileName;

                if (inThread)
                {
                    if (timeOutTimer != null) timeOutTimer.Stop();

                    if (progressDialog != null)
                    {
                        progressDialog.Counter = actionCounter;
                        progressDialog.CurrentProgressText = dirName;
                    }

                    if (timeOutTimer != null) timeOutTimer.Start();
                }

                if ((currentEntry.Attributes & SD_DIRECTORY_ATTRIBUTE) == SD_DIRECTORY_ATTRIBUTE)
                {
                    var subDirectoryHostPath = hostFolder;

                    if (action == RecursiveAction.Download || action == RecursiveAction.DownloadThenDelete)
                    {
                        // Do not make DCIM directory on host side because it is supposed to hold only one level of directory
                        if (String.Compare(currentEntry.FileName, DCIM, true) != 0)
                        {
                            if (!Directory.Exists(hostFolder + currentEntry.FileName))
                            {
                                Directory.CreateDirectory(hostFolder + currentEntry.FileName);
                            }

                            subDirectoryHostPath = hostFolder + currentEntry.FileName + Path.DirectorySeparatorChar;
                        }
                    }

                    TraverseSDFoldersRecursively(deviceInfo, action, dirName + @"\", subDirectoryHostPath, ref actionCounter, inThread,
                                                 progressDialog, timeOutTimer,
                                                 xmlDoc, filesNode);

                    try
                    {
                        if (Directory.Exists(hostFolder + currentEntry.FileName))
                        {
                            var subFiles = Directory.EnumerateFiles(hostFolder + currentEntry.FileName);
                            var subDirectories =
                                Directory.EnumerateDirectories(hostFolder + currentEntry.FileName);
                            var subFilesCounter = 0;

                            foreach (var filename in subFiles)
                            {
                                subFilesCounter++;
                            }

                            foreach (var subDirectory in subDirectories)
                            {
                                subFilesCounter++;
                            }

                            if (subFilesCounter <= 2)
                            {
                                //delete the whole directory if it is empty
                                Directory.Delete(subDirectoryHostPath);
                            }
                        }
                    }
                    catch
                    {
                        // Do nothing
                    }

                    if (action == RecursiveAction.Delete || action == RecursiveAction.DownloadThenDelete)
                    {
                        // Delete the directory after having downloaded all of its contents.
                        Manager.Engine.SDcardDeleteDir(dirName);
                    }
                }
                else if ((currentEntry.Attributes & SD_PARTIAL_DYNAMIC_RANGE_ATTRIBUTE) ==
                         SD_PARTIAL_DYNAMIC_RANGE_ATTRIBUTE)
                {
                    var uniqueFileName = string.Empty;
                    var actionSuccessful = false;

                    if (action == RecursiveAction.Download || action == RecursiveAction.DownloadThenDelete)
                    {
                        uniqueFileName = GetUniqueFileName(hostFolder, currentEntry.FileName);

                        try
                        {
                            if (!String.IsNullOrEmpty(uniqueFileName))
                            {
                                DownloadFileFromSDCard(dirName, hostFolder, uniqueFileName);
                                string downloadStatus;

                                if (String.Compare(currentEntry.FileName, uniqueFileName, true) != 0)
                                {
                                    if (CompareFilesByteForByte(hostFolder + currentEntry.FileName, hostFolder + uniqueFileName))
                                    {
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

                                AppendFileInfoToLog(xmlDoc, filesNode, deviceInfo.SerialNo, currentEntry.Created.ToString(), dirName, hostFolder + uniqueFileName, currentEntry.Size.ToString(),
                                                    downloadStatus);
                            }
                        }
                        catch (Exception)
                        {
                            throw; // Language-dependent exceptions will be thrown
                        }

                        actionSuccessful = true;
                    }

                    if (action == RecursiveAction.Delete || action == RecursiveAction.DownloadThenDelete)
                    {
                        // Modication to delete camera file with special case locked file.
                        // The locked files won't be removed from SD folder and host folder. Later, these files will be shot down due to the camera low battery.
                        Manager.Engine.SDcardDeleteFile(dirName);
                        var fileName = Path.GetFileName(dirName);
                        var dirPath = Path.GetDirectoryName(dirName);
                        var dirEntriesForFiles = Manager.Engine.SDcardGetDirEntries(dirPath);

                        var deletedFromCamera = true;

                        foreach (var dirEntry in dirEntriesForFiles)
                        {
                            if (dirEntry.FileName == fileName)
                            {
                                deletedFromCamera = false;
                                break;
                            }
                        }

                        if (!deletedFromCamera)
                        {
                            try
                            {
                                File.Delete(hostFolder + uniqueFileName);

                                if (Directory.GetFiles(hostFolder).Length + Directory.GetDirectories(hostFolder).Length <= 2)
                                {
                                    //delete the whole directory if it is empty
                                    Directory.Delete(hostFolder);
                                }
                            }
                            catch
                            {
                                // Do nothing
                            }

                            // Seems this is the only way to pass back a message from the thread - by throwing
                            var exception =
                                new Exception(SD_CARD_FILE_DELETE_FAILED); // Not language-dependent

                            exception.Data.Add("Action", action);
                            throw exception;
                        }

                        actionSuccessful = true;
                    }

                    if (actionSuccessful || action == RecursiveAction.Enumerate)
                    {
                        ++actionCounter;
                    }
                }
            }
        }

        /// <summary>
        /// Produce a unique file name by appending a numeric suffix in parentheses to the file name,
        /// if necessary, until a filename is found which does not already exist in the host folder.
        /// </summary>
        /// <param name="hostFolder">Host side folder name with trailing backslash</param>
        /// <param name="fileName">File name, the basis for producing a unique host file name</param>
        /// <returns>Unique file name</returns>
        private static string GetUniqueFileName(string hostFolder, string fileName)
        {
            var uniqueFileName = new System.Text.StringBuilder(fileName);
            var fqUniqueFileName = new System.Text.StringBuilder(hostFolder + fileName);
            var fileNameArray = fileName.Split('.');
            var baseFileName = fileNameArray[0];

            var extension = fileNameArray[1];

            var uniqueNumber = 1UL;


            while (File.Exists(fqUniqueFileName.ToString()))
            {
                if (uniqueNumber < UInt64.MaxValue)
                    ++uniqueNumber;
                uniqueFileName.Length = 0;
                fqUniqueFileName.Length = 0;
                uniqueFileName.AppendFormat("{0}({1}).{2}", baseFileName, uniqueNumber, extension);
                fqUniqueFileName.AppendFormat("{0}{1}", hostFolder, uniqueFileName);
            }

            return uniqueFileName.ToString();
        }

        /// <summary>
        /// Download file from SD Card.
        /// </summary>
        private static void DownloadFileFromSDCard(string currentEntry, string hostFolder, string uniqueFileName)
        {
            var localTempFileName = string.Empty;

            try
            {
                localTempFileName = Path.GetTempFileName();

                if (!String.IsNullOrEmpty(localTempFileName))
                {
                    Manager.Engine.SDcardDownloadFile(currentEntry, localTempFileName);

                    if (!String.IsNullOrEmpty(uniqueFileName))
                    {
                        File.Copy(localTempFileName, hostFolder + uniqueFileName);

                        File.Delete(localTempFileName);
                    }
                }
            }
            catch (Exception)
            {
                try
                {
                    File.Delete(localTempFileName);
                }
                catch
                {
                }

                try
                {
                    File.Delete(hostFolder + uniqueFileName);
                }
                catch
                {
                }

                throw;
            }
        }

        private static bool CompareFilesByteForByte(string file1, string file2)
        {
            var fi1 = new FileInfo(file1);
            var fi2 = new FileInfo(file2);

            if (fi1.Exists && fi2.Exists)
            {
                if (fi1.Length != fi2.Length)
                {
                    return false;
                }

                using (var fs1 = fi1.OpenRead())
                using (var fs2 = fi2.OpenRead())
                {
                    for (var index = 0; index < fi1.Length; index++)
                    {
                        if (fs1.ReadByte() != fs2.ReadByte())
                        {
                            return false;
                        }
                    }
                }
            }

            return true;
        }

        private void HideIcon()
        {
            if (toolBarButton == null || toolBarButton.Parent == null) return;

            if (toolBarButton.Parent.InvokeRequired)
            {
                toolBarButton.Parent.Invoke(new MethodInvoker(delegate { toolBarButton.Visible = false; }));
                return;
            }

            remoteDisplay.Enabled    = false;
            updateFirmware.Enabled   = false;
            toolBarButton.Visible = false;
        }

        private void ShowIcon()
        {
            if (toolBarButton == null || toolBarButton.Parent == null) return;

            if (toolBarButton.Parent.InvokeRequired)
            {
                toolBarButton.Parent.Invoke(new MethodInvoker(delegate { toolBarButton.Visible = true; }));
                return;
            }

            EnableToolMenu();
            toolBarButton.Visible = true;
        }

        private static void DeleteFile(string fileName)
        {
            if (File.Exists(fileName))
                try
                {
                    File.Delete(fileName);
                }
                catch
                {
                }
        }

        public bool PreventFirmwareUpdates
        {
            get => _preventFirmwareUpdates;
            set => _preventFirmwareUpdates = value;
        }

        /// <summary>
        /// Checks for firmware updating and raises the FirmwareFound event if an update is available.
        /// In the future the camera should store its version information allowing this method to return a list, so that
        /// firmware can be updated without requiring updating of all objects.  (An object could request firmware files
        /// from the camera by the names already known by the object, rather than by an ID number.)
        /// </summary>
        public void CheckForFirmwareUpdates()
        {
            checkForUpdateThread = new Thread(delegate()
                                                  {
                                                      if (checkingForFirmware)
                                                          return;

                                                      try
                                                      {
                                                          checkingForFirmware = true;

                                                          if (Manager.Engine == null)
                                                              return;

                                                          if (!FindRomulusUpdateLocations())
                                                              return;

                                                          var attemptHttp = romulusUpdateLocations[0];

                                                          // take first download site always for now - that should eventually give the generic Selmetra update site on the Romulus package.
                                                          if (RomulusCameraFamily)
                                                          {
                                                              attemptHttp += "Ti125FW.xml";
                                                          }
                                                          else
                                                          {
                                                              attemptHttp += "Ti90FW.xml";
                                                          }

                                                          availableFirmwareVersion = GetVersionFromServer(attemptHttp);
                                                          availableFwcsFirmwareVersion =
                                                              GetFwcsVersionFromServer(attemptHttp);
                                                          latestFirmwareRevsFound = true;

                                                          //DeviceInfo handles updating attributes if in doubt.
                                                          EnableToolMenu();

                                                          if (!UpdateAvailable && RadioAvailable)
                                                              return;

                                                          if (!RetrieveFirmwareBinaries(RomulusCameraFamily, false)) return;

                                                          if (Manager.State !=
                                                              EngineState.ENGINE_CONNECTED_WINUSB) return;

                                                          latestFirmwareRevsDownloaded = true;
                                                          EnableToolMenu();

                                                          // check to see if we can find a new firmware version

                                                          if (UpdateAvailable && FirmwareUpdateFound != null)
                                                              FirmwareUpdateFound(this, null);
                                                      }
                                                      finally
                                                      {
                                                          checkingForFirmware = false;
                                                      }
                                                  });

            LanguageLookup.SetCultureForThread(LanguageLookup.CurrentUICulture, checkForUpdateThread);
            checkForUpdateThread.Start();
        }

        private bool FindRomulusUpdateLocations()
        {
            // make this lazy because in transition phase there is no Ti125FW.net
            if (romulusUpdateLocations == null)
            {
                if (!File.Exists(@"Ti125FW.net")) return false;

                romulusUpdateLocations = File.ReadAllLines(@"Ti125FW.net");

                if (romulusUpdateLocations == null || romulusUpdateLocations.Length == 0 ||
                    String.IsNullOrEmpty(romulusUpdateLocations[0]))
                {
                    MessageBox.Show(LanguageLookup.GetString("MESSAGE_THE_ROMULUS_URL_FILE_IS_NOT_FORMATED_CORRECTLY"),
                                    LanguageLookup.GetString("STR_ERROR"), MessageBoxButtons.OK);
                    return false;
                }
            }

            return true;
        }

        public string[] GetLanguageFilenames(ArrayList languageIDs)
        {
            string[] retVal = null;

            if (languageIDs == null || languageIDs.Count == 0)
            {
                retVal = new string[languageFilenames.Length];
                var i = 0;

                foreach (var languageID_Filename_Map_Entry in languageFilenames)
                {
                    retVal[i++] = languageID_Filename_Map_Entry.languageFilename;
                }
            }
            else
            {
                retVal = new string[languageIDs.Count];
                var i = 0;

                foreach (var languageID_Filename_Map_Entry in languageFilenames)
                {
                    foreach (var li in languageIDs)
                    {
                        if ((byte) li == (byte) (languageID_Filename_Map_Entry.languageID))
                        {
                            retVal[i++] = languageID_Filename_Map_Entry.languageFilename;
                        }
                    }
                }
            }

            return retVal;
        }

        private bool RetrieveFirmwareBinaries(bool romulusCameraFamily, bool forceRadioGet)
        {
            var languageIDs = new ArrayList();
            string[] languageFilenamesArray = null;

            // need to fetch the correct language file, determine language model
            for (var languageModel = FIRST_LANGUAGE_MODEL;
                 languageModel <= LAST_LANGUAGE_MODEL;
                 languageModel++)
            {
                if (Manager.Engine.GetLanguageList(languageModel, ref languageIDs) && languageIDs != null &&
                    0 < languageIDs.Count)
                {
                    languageFilenamesArray = GetLanguageFilenames(languageIDs);
                    break;
                }
            }

            if (languageFilenamesArray == null)
                languageFilenamesArray = GetLanguageFilenames(null);

            var languageFilesArray = new byte[languageFilenamesArray.Length][];
            var arrayIndex = 0;

            var firmwareDownloadFailed = false;


            // remember to get all language files.
            if (!FindRomulusUpdateLocations()) return false;

            if (romulusCameraFamily)
            {
                // apend firmware package file name
                appFile = GetFirmwareFilesFromServer(romulusUpdateLocations[0] + "Ti125FW.zip");
            }
            else
            {
                // apend firmware package file name
                appFile = GetFirmwareFilesFromServer(romulusUpdateLocations[0] + "Ti90FW.zip");
            }

            if (appFile == null || !File.Exists(appFile))
            {
                //try single file downloads
                firmwareDownloadFailed = true;
            }
            else
            {
                // If we can get a ZIP package from the download site, then try to use it.
                using (var zipFile = new ZipFile(appFile))
                {
                    if (zipFile == null)
                    {
                        firmwareDownloadFailed = true;
                    }
                    else
                    {
                        if (romulusCameraFamily)
                        {
                            appFile = GetFileFromZip(zipFile, @"Romulus App.bin");
                        }
                        else
                        {
                            appFile = GetFileFromZip(zipFile, @"Mulish App.bin");
                        }

                        spiFile = GetFileFromZip(zipFile, @"SPI_UBL.bin");

                        if (romulusCameraFamily && (RadioAvailable || forceRadioGet))
                        {
                            radioFile = GetFileFromZip(zipFile, @"FWCS.bin");
                        }

                        foreach (var path in languageFilenamesArray)
                        {
                            try
                            {
                                var contents = GetFileContentsFromZip(zipFile, @"Languages/" + path);

                                if (contents != null)
                                {
                                    languageFilesArray[arrayIndex] = contents;
                                    arrayIndex++;
                                }
                            }
                            catch
                            {
                                // Do nothing.
                            }
                        }
                    }
                }
            }


            // In the event that the zip file isn't available, we proceed to try and
            // retrieve the individual files from the download site (the Romulus files only).
            if (firmwareDownloadFailed && romulusCameraFamily)
            {
                appFile = GetFirmwareFilesFromServer(
                    romulusUpdateLocations[0] + @"Ti125FW\" + "Romulus App.bin");
                spiFile = GetFirmwareFilesFromServer(
                    romulusUpdateLocations[0] + @"Ti125FW\" + "SPI_UBL.bin");

                if (RadioAvailable || forceRadioGet)
                {
                    radioFile = GetFirmwareFilesFromServer(
                        romulusUpdateLocations[0] + @"Ti125FW\" + "FWCS.bin");
                }

                foreach (var path in languageFilenamesArray)
                {
                    try
                    {
                        var contents =
                            GetDataFileFromServer(
                                romulusUpdateLocations[0] + @"Ti125FW\" + @"Languages\" + path);

                        if (contents != null)
                        {
                            languageFilesArray[arrayIndex] = contents;
                            arrayIndex++;
                        }
                    }
                    catch
                    {
                        // Do nothing.
                    }
                }
            }


            // we retrieved less files then we should have, fail.
            if (arrayIndex < languageFilenamesArray.Length)
            {
                languageFiles = null;
            }
            else
            {
                languageFiles = languageFilesArray;
            }

            if (string.IsNullOrEmpty(appFile) || string.IsNullOrEmpty(spiFile) || languageFiles == null ||
                (string.IsNullOrEmpty(radioFile) && (forceRadioGet || RadioAvailable)))
                return false;

            return true;
        }

        private static VersionInfo GetVersionFromServer(string address)
        {
            try
            {
                var reader = new XmlTextReader(address);
                reader.WhitespaceHandling = WhitespaceHandling.Significant;
                reader.DtdProcessing = DtdProcessing.Ignore;
                reader.MoveToContent();
                reader.ReadStartElement("Product");
                reader.ReadStartElement("Version");

                var major = short.Parse(reader.ReadElementString("major"));
                var mid = short.Parse(reader.ReadElementString("middle"));
                var minor = short.Parse(reader.ReadElementString("minor"));
                reader.Close();
                return new VersionInfo((byte) major, (byte) mid, (byte) minor);
            }
            catch (Exception)
            {
                return new VersionInfo(0, 0, 0);
            }
        }

        private static VersionInfo GetFwcsVersionFromServer(string address)
        {
            try
            {
                var reader = new XmlTextReader(address);
                reader.WhitespaceHandling = WhitespaceHandling.Significant;
                reader.DtdProcessing = DtdProcessing.Ignore;
                reader.MoveToContent();
                reader.ReadStartElement("Product");
                reader.ReadStartElement("Version");

                if (reader.ReadToFollowing("FwcsVersion"))
                {
                    reader.ReadStartElement("FwcsVersion");

                    var major = short.Parse(reader.ReadElementString("major"));
                    var mid = short.Parse(reader.ReadElementString("middle"));
                    var minor = short.Parse(reader.ReadElementString("minor"));
                    reader.Close();

                    return new VersionInfo((byte) major, (byte) mid, (byte) minor);
                }
                else
                {
                    throw new Exception();
                }
            }
            catch (Exception)
            {
                return new VersionInfo(0, 0, 0);
            }
        }

        private static string GetFileFromZip(ZipFile package, string absoluteAddressWithinZip)
        {
            // create a temporary filename to copy the file into on disk
            var localTempFile = Path.GetTempFileName();

            // We want the unzipped content to be cached on disk.
            try
            {
                // We know that the zip content will never be large enough to cause memory problems.
                var contents = GetFileContentsFromZip(package, absoluteAddressWithinZip);
                File.WriteAllBytes(localTempFile, contents);
            }
            catch (Exception)
            {
                // If something goes wrong, tries to clean up the temp file then force us on to the next step.
                try
                {
                    File.Delete(localTempFile);
                }
                catch
                {
                }

                localTempFile = string.Empty;
            }
            // do not delete the temp file, it has to be present for upgrades.

            return localTempFile;
        }

        private static byte[] GetFileContentsFromZip(ZipFile package, string absoluteAddressWithinZip)
        {
            byte[] retVal = null;

            // Enumerate the contents of the zip file looking for the content now.
            // Technically we should be able to seek to a predetermined position in the
            // archive and decompress the content right out of the stream.  However, I do not
            // have any way of telling where the salient files are. Rather than hardcode the "wrong" answer
            // I would like to enumerate the files - a safer, albeit slower, approach.
            try
            {
                var zipEnum = package.GetEnumerator();

                while (zipEnum.MoveNext())
                {
                    if (zipEnum.Current != null &&
                        zipEnum.Current.FileName.CompareTo(absoluteAddressWithinZip) == 0)
                    {
                        // We know that the contents of the Zip will fit into memory because
                        // the files we're about to cache in even the most unreasonaable case
                        // is less than 5meg.
                        using (var fileData = new MemoryStream())
                        {
                            zipEnum.Current.Extract(fileData);
                            retVal = fileData.ToArray();
                        }
                    }
                }
            }
            catch (Exception)
            {
                retVal = null;
            }

            return retVal;
        }

        private static string GetFirmwareFilesFromServer(string address)
        {
            var client = new WebClient();
            var tempFile = Path.GetTempFileName();

            try
            {
                client.DownloadFile(new Uri(address), tempFile);
            }
            catch (Exception)
            {
                DeleteFile(tempFile);
                tempFile = null;
            }

            return tempFile;
        }

        private static byte[] GetDataFileFromServer(string address)
        {
            byte[] retVal = null;
            var client = new WebClient();

            try
            {
                retVal = client.DownloadData(new Uri(address));
            }
            catch (Exception)
            {
            }

            return retVal;
        }


        private void FirmwareUpdateConstructor()
        {
            try
            {
                using (var image =
                    GetType().Assembly.GetManifestResourceStream(
                        @"Selmetra.Thermography.SmartView.RomulusPlugIn.CameraConnected.ico"))
                {
                    if (image != null)
                    {
                        cameraConnectedImage = new Icon(image);
                        image.Dispose();
                    }
                }
            }

            catch
            {
            }

            progressDialog.CancelClicked += CancelClicked;
            timeoutTimer.Elapsed += SDBackgroundWorkerTimeOutTimerElapsed;
        }

        /// <summary>
        /// Enumerates all file system entries on the camera's SD card, displays a confirmation
        /// dialog to the user to allow the user to cancel the communication, and then commences the entire process on a
        /// background thread so that the user can only cancel the ongoing process, not the entire application.
        /// </summary>
        /// <param name="action">Enumeration whether to download all files, to delete all files, or to do both
        /// download of all files and deletion of filesfrom the camera's SD card.</param>
        private void ProcessRecursiveAction(RecursiveAction action)
        {
            var hostFolder = string.Empty;

            CameraCommunicationInProgress = true;

            try
            {
                var cardLockFailed = false;

                if (!LockSDCard())
                {
                    cardLockFailed = true;
                }

                var sdCardStatusStruct = new SDcardStatus();

                if (!cardLockFailed)
                {
                    try
                    {
                        Manager.Engine.SDcardGetStatus(ref sdCardStatusStruct);
                    }
                    catch
                    {
                        cardLockFailed = true;
                    }
                }

                if (cardLockFailed || sdCardStatusStruct.ErrorCode != 0 ||
                    sdCardStatusStruct.State != SDcardState.DetectedActive)
                {
                    var warningMessage =
                        LanguageLookup.GetString("MESSAGE_THERE_IS_A_PROBLEM_COMMUNICATING_WITH_THE_CAMERA") +
                        Environment.NewLine +
                        LanguageLookup.GetString("MESSAGE_PLEASE_CHECK_THE_SD_CARD") +
                        Environment.NewLine +
                        LanguageLookup.GetString("MESSAGE_PLEASE_RESTART_CAMERA");

                    var warningCaption = LanguageLookup.GetString("STR_ERROR");
                    MessageBox.Show(warningMessage, warningCaption, MessageBoxButtons.OK,
                                    MessageBoxIcon.Asterisk);


                    CameraCommunicationInProgress = false;
                    return;
                }


                // Recursively enumerate all entries on the camera's SD card in order to get
                // a count representing the number of talley the number of files and folders
                // on the camera.  This talley is used in the value of the progress bar
                // in the dialog box confirmation and also in the progress dialog box
                // used to show the progress of the entire export / deletion process.
                var entryCounter = 0;

                try
                {
                    TraverseSDFoldersRecursively(DeviceInfo, RecursiveAction.Enumerate, @"\", string.Empty,
                                                 ref entryCounter, false, progressDialog, timeoutTimer, null, null);
                }
                catch (Exception)
                {
                    MessageBox.Show(LanguageLookup.GetString("MESSAGE_THERE_IS_A_PROBLEM_COMMUNICATING_WITH_THE_CAMERA") +
                                    Environment.NewLine +
                                    LanguageLookup.GetString("MESSAGE_PLEASE_RESTART_CAMERA"),
                                    LanguageLookup.GetString("STR_ERROR"), MessageBoxButtons.OK,
                                    MessageBoxIcon.Asterisk);

                    CameraCommunicationInProgress = false;
                    return;
                }

                if (entryCounter <= 0)
                {
                    // No files on SD card!

                    var nothingMessage = string.Empty;
                    var nothingCaption = LanguageLookup.GetString("STR_ERROR");

                    switch (action)
                    {
                        case RecursiveAction.Delete:
                            nothingMessage =
                                LanguageLookup.GetString(
                                    "MESSAGE_THERE_ARE_NO_FILES_TO_DELETE_ON_THE_SD_CARD");
                            break;

                        case RecursiveAction.Download:
                            nothingMessage =
                                LanguageLookup.GetString(
                                    "MESSAGE_THERE_ARE_NO_FILES_TO_DOWNLOAD_ON_THE_SD_CARD");
                            break;

                        case RecursiveAction.DownloadThenDelete:
                            nothingMessage =
                                LanguageLookup.GetString(
                                    "MESSAGE_THERE_ARE_NO_FILES_TO_DOWNLOAD_AND_THEN_DELETE_ON_THE_SD_CARD");
                            break;
                    }

                    MessageBox.Show(nothingMessage,
                                    nothingCaption, MessageBoxButtons.OK, MessageBoxIcon.Asterisk);


                    CameraCommunicationInProgress = false;
                    return;
                }

                if (action == RecursiveAction.Delete)
                {
                    // Display confirmation dialog box - Yes and No buttons with No being the default.
                    // If user selects OK then delete-only action, else abort

                    var confirmMessage =
                        LanguageLookup.GetString(
                            "MESSAGE_ARE_YOU_SURE_YOU_WANT_TO_DELETE_ALL_IMAGES_FROM_THE_CAMERA");

                    var confirmCaption =
                        LanguageLookup.GetString(
                            "MESSAGE_DELETE_ALL");

                    if (DialogResult.Yes !=
                        MessageBox.Show(confirmMessage, confirmCaption, MessageBoxButtons.YesNo,
                                        MessageBoxIcon.Question, MessageBoxDefaultButton.Button2))
                    {
                        CameraCommunicationInProgress = false;
                        return;
                    }
                }
                else
                {
                    // Display folder browse dialog then, if OK button is selected do download
                    // otherwise abort

                    hostFolder = CreateHostFolder();

                    if (string.IsNullOrEmpty(hostFolder))
                    {
                        CameraCommunicationInProgress = false;
                        return;
                    }
                }

                // The cursor in the inital part of the process needs to be the hour glass, too.
                System.Windows.Forms.Cursor.Current = System.Windows.Forms.Cursors.WaitCursor;

                switch (action)
                {
                    case RecursiveAction.Delete:
                        progressDialog.DescriptionText =
                            LanguageLookup.GetString("MESSAGE_DELETING_OF_FILES");
                        break;
                    case RecursiveAction.Download:
                        progressDialog.DescriptionText =
                            LanguageLookup.GetString("MESSAGE_DOWNLOADING_OF_FILES");
                        break;
                    case RecursiveAction.DownloadThenDelete:
                        progressDialog.DescriptionText =
                            LanguageLookup.GetString("MESSAGE_DOWNLOADING_AND_DELETING_OF_FILES");
                        break;
                }

                progressDialog.CurrentProgressText = "";
                progressDialog.Total = entryCounter;
                progressDialog.Show();
            }
            finally
            {
                try
                {
                    Manager.Engine.SendGuiEvent(RomDevice.GuiEvent.GuiEventSDcardUnlock);
                }
                catch
                {
                }
            }

            try
            {
                sdCardThread = new Thread(delegate()
                                              {
                                                  SDCardWorker(DeviceInfo, action, hostFolder, progressDialog,
                                                               timeoutTimer, ref cameraCommunicationInProgress);
                                              });

                LanguageLookup.SetCultureForThread(LanguageLookup.CurrentUICulture, sdCardThread);
                sdCardThread.Start();
            }
            catch (Exception)
            {
                try
                {
                    Manager.Engine.SendGuiEvent(RomDevice.GuiEvent.GuiEventSDcardUnlock);
                }
                catch
                {
                    Manager.Engine.SendGuiEvent(RomDevice.GuiEvent.GuiEventTerminateApp);
                }
            }

            timeoutTimer.Enabled = true;
            timeoutTimer.Start();
        }

        /// <summary>
        /// Click handler for the download or delete recursive action progress dialog.  User has
        /// selected cancel.
        /// </summary>
        /// <param name="sender">Sender of event.</param>
        /// <param name="e">Event received.</param>
        private void CancelClicked(object sender, EventArgs e)
        {
            // Stop the camera communication timeout timer in order to kill
            // the sequence of actions like the deletion of the selected item on camera and file delete.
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
                finally
                {
                    try
                    {
                        Manager.Engine.SendGuiEvent(RomDevice.GuiEvent.GuiEventSDcardUnlock);
                    }
                    catch
                    {
                    }
                }
            }

            // Update the progress bar to reflect the termination of the process and
            // turn the mouse pointer back to a normal mouse pointer.
            progressDialog.HideThreadSafe();
            progressDialog.Counter = 0;
            var warningCaption = LanguageLookup.GetString("STR_ERROR");

            MessageBox.Show(LanguageLookup.GetString("MESSAGE_PLEASE_RESTART_CAMERA"),
                            warningCaption, MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
        }

        private void ClearCameraStatusData()
        {
            appFile = null;
            radioFile = null;
            spiFile = null;
            languageFiles = null;

            this.dbUpdateAvailable = TriBool.Null;
            this.dbRadioAvailable = TriBool.Null;
            this.dbRemoteDisplayEnabled = TriBool.Null;
            this.latestFirmwareRevsFound = false;
            this.latestFirmwareRevsDownloaded = false;
            this._deviceInfo = null;
            this.availableFirmwareVersion = new VersionInfo();
            this.availableFwcsFirmwareVersion = new VersionInfo();
            this.cameraFirmwareVersion = new VersionInfo();
            this.cameraFwcsFirmwareVersion = new VersionInfo();
        }

        /// <summary>
        /// Elapsed handler of the camera communication timeout timer.  Aborts the hung SD card operation
        /// and tells the user to restart the camera.
        /// </summary>
        /// <param name="sender">Sender of event.</param>
        /// <param name="e">Event received.</param>
        private void SDBackgroundWorkerTimeOutTimerElapsed(object sender, System.Timers.ElapsedEventArgs e)
        {
            sdCardThread.Abort();
            timeoutTimer.Stop();
            timeoutTimer.Enabled = false;

            var warningCaption = LanguageLookup.GetString("STR_ERROR");

            MessageBox.Show(LanguageLookup.GetString("MESSAGE_THERE_IS_A_PROBLEM_COMMUNICATING_WITH_THE_CAMERA") +
                            Environment.NewLine +
                            LanguageLookup.GetString("MESSAGE_PLEASE_RESTART_CAMERA"),
                            warningCaption, MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
        }

        #region CameraScanning

        public event EventHandler FirmwareUpdateFound;
        public event EventHandler CameraConnected;
        public event EventHandler CameraDisconnected;
        public event EventHandler CameraRemoteSessionEstablished;

        public bool IsCameraConnected()
        {
            if (Manager.State == EngineState.ENGINE_CONNECTED_WINUSB)
                return true;
            return false;
        }

        public void StartFirmwareManager()
        {
            Manager.ConnectionChanged += ManagerConnectionChanged;
        }

        public bool Unload()
        {
            try
            {
                CameraScanningActive = false;

                if (firmwareUpdateThread != null)
                    firmwareUpdateThread.Abort();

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
            get => _cameraScanningActive;
            set => _cameraScanningActive = value;
        }

        #endregion

        public void ShowFirmwareUpdateDialog()
        {
            if (firmwareUpdateThread != null && firmwareUpdateThread.IsAlive && updateForm != null)
            {
                updateForm.BringToFrontThreadSafe();
                return;
            }

            firmwareUpdateThread = new Thread(delegate ()
                                                  {
                                                      updateForm = new FirmwareUpdateForm
                                                      {
                                                          Engine = Manager.Engine,
                                                          AppFile = appFile,
                                                          SpiFile = spiFile,
                                                          RadioFile = radioFile,
                                                          LanguageFiles = languageFiles,
                                                          AvailableFirmwareVersion =
                                                          availableFirmwareVersion,
                                                          CameraFirmwareVersion = cameraFirmwareVersion
                                                      };

                                                      updateForm.Closed += FirmwareUpdateFormClosed;
                                                      updateForm.UpdateInProgressEventHandler +=
                                                          FirmwareUpdateInProgressEventHandler;
                                                      updateForm.ShowDialog();
                                                  });

            LanguageLookup.SetCultureForThread(LanguageLookup.CurrentUICulture,
                                               firmwareUpdateThread);

            firmwareUpdateThread.Start();
        }

        public void ShowEnableCnxDialog()
        {
            if (!this.RomulusCameraFamily) return;

            if (enableCnxThread != null && enableCnxThread.IsAlive && enableCnxForm != null)
            {
                enableCnxForm.BringToFrontThreadSafe();
                return;
            }

            enableCnxThread = new Thread(delegate()
                                             {
                                                 if (this.checkingForFirmware) return;

                                                 if (string.IsNullOrEmpty(radioFile) &&
                                                     !RetrieveFirmwareBinaries(this.RomulusCameraFamily, true))
                                                     return;

                                                 enableCnxForm = new EnableRadioForm
                                                                 {
                                                                     Engine = Manager.Engine,
                                                                     AppFile = appFile,
                                                                     SpiFile = spiFile,
                                                                     RadioFile = radioFile,
                                                                     LanguageFiles = languageFiles,
                                                                     AvailableFirmwareVersion = availableFirmwareVersion,
                                                                     CameraFirmwareVersion
                                                                         = cameraFirmwareVersion
                                                                 };

                                                 enableCnxForm.Closed += EnableCnxFormClosed;
                                                 this.enableCnxForm.UpdateInProgressEventHandler +=
                                                     CnxUpdateInProgressEventHandler;
                                                 enableCnxForm.ShowDialog();
                                             });

            LanguageLookup.SetCultureForThread(LanguageLookup.CurrentUICulture,
                                               enableCnxThread);

            enableCnxThread.Start();
        }

        public string ToolTip
        {
            get
            {
                if (toolBarButton != null && toolBarButton.Enabled)
                {
                    return LanguageLookup.GetString("CAMERA_CONNECTED");
                }

                return @"";
            }
        }

        public Icon ToolbarImage => cameraConnectedImage;

        public ToolBarButton SetToolBarButton
        {
            set
            {
                toolBarButton = value;
                toolBarButton.Style = ToolBarButtonStyle.DropDownButton;
                toolBarButton.Text = @"";
                toolBarButton.ToolTipText = ToolTip;
                toolBarButton.Tag = ExecuteTool;

                //create context menu
                var itemText = LanguageLookup.GetString("REMOTE_DISPLAY");
                remoteDisplay = new MenuItem(itemText);
                remoteDisplay.Click += RemoteDisplayClick;

                var separator0 = new MenuItem("-");
                itemText = LanguageLookup.GetString("DOWNLOAD_NEW");
                downloadNew = new MenuItem(itemText);
                downloadNew.Click += DownloadNewClick;

                itemText = LanguageLookup.GetString("DOWNLOAD_ALL");
                downloadAll = new MenuItem(itemText);
                downloadAll.Click += DownloadAllClick;

                itemText = LanguageLookup.GetString("DOWNLOAD_ALL_DELETE");
                downloadAllAndDelete = new MenuItem(itemText);
                downloadAllAndDelete.Click += DownloadAllAndDeleteClick;

                itemText = LanguageLookup.GetString("DELETE_ALL");
                deleteAll = new MenuItem(itemText);
                deleteAll.Click += DeleteAllClick;

                var separator1 = new MenuItem("-");

                itemText = LanguageLookup.GetString("RESTORE_FACTORY_SETTINGS");
                restoreFactorySettings = new MenuItem(itemText);
                restoreFactorySettings.Click += RestoreFactorySettingsClick;

                // Build the Firmware Upgrade Menu Item, initially disabled
                itemText = LanguageLookup.GetString("UPDATE_FIRMWARE");
                updateFirmware = new MenuItem(itemText) {Enabled = false};
                updateFirmware.Click += UpdateFirmwareClick;

                separatorCnx = new MenuItem("-") {Enabled = false, Visible = false};

                itemText = LanguageLookup.GetString("ENABLE_CNX_TM_WIRELESS_SYSTEM");
                enableCnx = new MenuItem(itemText) {Enabled = false, Visible = false};
                enableCnx.Click += EnableCnxClick;

                if (RomulusCnxUpgrade.AllowUpgrades)
                {
                    contextMenu =
                        new ContextMenu(new[]
                                            {
                                                remoteDisplay, separator0, downloadNew, downloadAll,
                                                downloadAllAndDelete, deleteAll, separator1,
                                                restoreFactorySettings,
                                                updateFirmware,
                                                separatorCnx,
                                                enableCnx
                                            });
                }
                else
                {
                    contextMenu =
                        new ContextMenu(new[]
                                            {
                                                remoteDisplay, separator0, downloadNew, downloadAll,
                                                downloadAllAndDelete, deleteAll, separator1,
                                                restoreFactorySettings,
                                                updateFirmware
                                            });
                }

                contextMenu.Popup += contextMenu_Popup;
                toolBarButton.DropDownMenu = contextMenu;

                if (IsCameraConnected())
                    ShowIcon();
                else
                    HideIcon();
            }
        }

        public EventHandler ExecuteTool => ButtonClicked;

        public RomulusPlugIn()
        {
            FirmwareUpdateConstructor();
        }

        #region IDisposable Members

        public void Dispose()
        {
            Dispose(true);
        }

        #endregion

        protected virtual void Dispose(bool disposing)
        {
            if (!disposed)
            {
                if (checkForUpdateThread != null && checkForUpdateThread.IsAlive)
                    checkForUpdateThread.Abort();

                if (sdCardThread != null && sdCardThread.IsAlive)
                    sdCardThread.Abort();

                DeleteFile(appFile);
                DeleteFile(spiFile);
                DeleteFile(radioFile);
                disposed = true;
            }
        }

        ~RomulusPlugIn()
        {
            Dispose(false);
        }

        /// <summary>
        /// Retrieves the information on the connected devices.  This plug-in reports none.
        /// </summary>
        /// <returns>An empty list.</returns>
        public List<ConnectedDeviceInfo> GetConnectedDeviceInfo()
        {
            return new List<ConnectedDeviceInfo>();
        }

        #region IImageLoaderPlugIn Members

        string IImageLoaderPlugIn.Name => LanguageLookup.GetString("PLUGINS_NAME_ROMULUS");

        string IImageLoaderPlugIn.FileFilter => string.Empty;

        string IImageLoaderPlugIn.IRReferenceImageFileFilter => string.Empty;

        string IImageLoaderPlugIn.Description => LanguageLookup.GetString("PLUGINS_DESCRIPTION_ROMULUS");

        Version IImageLoaderPlugIn.Version => Assembly.GetExecutingAssembly().GetName().Version;

        ImageTypes IImageLoaderPlugIn.ImageType => ImageTypes.Camera;

        ImageLoadingConfidence IImageLoaderPlugIn.GetConfidenceToLoadImage(object imageReference)
        {
            return ImageLoadingConfidence.None;
        }

        IsiImage IImageLoaderPlugIn.LoadImage(object imageReference, IDebuggingLogger log, bool showProgressBar)
        {
            return null;
        }

        bool IImageLoaderPlugIn.ImportIRBFile(string sourceFileName, ref string destinationFileName,
                                              IDebuggingLogger log, bool showProgressBar)
        {
            return false;
        }

        void IImageLoaderPlugIn.SaveImage(IsiImage image, IDebuggingLogger log, bool showProgressBar)
        {
        }

        void IImageLoaderPlugIn.SaveImageAs(IsiImage image, object imageReference, IDebuggingLogger log,
                                            bool showProgressBar)
        {
        }

        public List<IPlugInTool> GetPlugInTools()
        {
            return null;
        }

        public bool PluginSupportedOnThisOS => true;

        #endregion

        public List<IDownloadSource> GetDownloadSources()
        {
            return null;
        }

        /// <summary>
        /// This function returns the list of preferences controls
        /// This plugin has no UI to configure its operation, so return null
        /// </summary>
        /// <returns>Always null.</returns>
        public List<Control> GetPlugInPreferencesControls()
        {
            return null;
        }

        /// <summary>
        /// Append to list the key-value pair, device serial number-download date.
        /// </summary>
        /// <returns>The Files node of the new download entry, or null.</returns>
        private static XmlElement AppendDownloadInfoToLog(XmlDocument xmlDoc, string serialNo, string downloadDate)
        {
            XmlElement filesNode = null;

            if (xmlDoc != null)
            {
                var downloadsNodeList = xmlDoc.GetElementsByTagName("Downloads");

                if (downloadsNodeList.Count > 0)
                {
                    var downloadsNode = (XmlElement)downloadsNodeList[0];

                    var downloadNode = xmlDoc.CreateElement("Download");
                    downloadsNode.AppendChild(downloadNode);

                    var serialNoNode = xmlDoc.CreateElement("SerialNumber");
                    serialNoNode.InnerText = serialNo;
                    downloadNode.AppendChild(serialNoNode);

                    var downloadDateNode = xmlDoc.CreateElement("DownloadDate");
                    downloadDateNode.InnerText = downloadDate;
                    downloadNode.AppendChild(downloadDateNode);

                    filesNode = xmlDoc.CreateElement("Files");
                    downloadNode.AppendChild(filesNode);
                }
            }
            return filesNode;
        }

        private static void AppendFileInfoToLog(XmlDocument xmlDoc, XmlElement filesNode, string serialNo, string fileDate, string source, string target, string fileSize, string status)
        {
            if (xmlDoc != null)
            {
                if (filesNode != null)
                {
                    var fileNode = xmlDoc.CreateElement("File");
                    filesNode.AppendChild(fileNode);

                    var serialNoNode = xmlDoc.CreateElement("SerialNumber");
                    serialNoNode.InnerText = serialNo;
                    fileNode.AppendChild(serialNoNode);

                    var fileDateNode = xmlDoc.CreateElement("FileDate");
                    fileDateNode.InnerText = fileDate;
                    fileNode.AppendChild(fileDateNode);

                    var sourceNode = xmlDoc.CreateElement("Source");
                    sourceNode.InnerText = source;
                    fileNode.AppendChild(sourceNode);

                    var targetNode = xmlDoc.CreateElement("Target");
                    targetNode.InnerText = target;
                    fileNode.AppendChild(targetNode);

                    var fileSizeNode = xmlDoc.CreateElement("FileSize");
                    fileSizeNode.InnerText = fileSize;
                    fileNode.AppendChild(fileSizeNode);

                    var statusNode = xmlDoc.CreateElement("Status");
                    statusNode.InnerText = status;
                    fileNode.AppendChild(statusNode);
                }
            }
        }

        private static void SaveAndDisplayDownloadLog(XmlDocument xmlDoc, string hostFolder)
        {
            if (xmlDoc != null && !String.IsNullOrEmpty(hostFolder))
            {
                try
                {
                    var xmlFileName = SaveDownloadXMLLog(xmlDoc, hostFolder);
                    if (xmlFileName == String.Empty) return;

                    var xsltFileName = TranslateDownloadXSLTFile(hostFolder);
                    if (xsltFileName == String.Empty) return;

                    var htmlFileName = TranslateXSLTtoHTML(hostFolder, xmlFileName, xsltFileName);
                    if (htmlFileName == String.Empty) return;

                    System.Diagnostics.Process.Start(hostFolder + htmlFileName);
                }
                catch
                {
                    // Do nothing
                }
            }
        }

        private static string SaveDownloadXMLLog(XmlDocument xmlDoc, string hostFolder)
        {
            if (xmlDoc == null || String.IsNullOrEmpty(hostFolder)) return String.Empty;
            var xmlFileName = SD_CARD_DOWNLOAD_LOG_XML_FILE;

            try
            {
                xmlDoc.Save(hostFolder + xmlFileName);
            }
            catch (Exception err)
            {
                if (System.Runtime.InteropServices.Marshal.GetHRForException(err) == HRESULT_FILE_LOCKED)
                {
                    xmlFileName = GetUniqueFileName(hostFolder, xmlFileName);
                    xmlDoc.Save(hostFolder + xmlFileName);
                }
                else
                {
                    throw err;
                }
            }

            return xmlFileName;
        }

        private static string TranslateDownloadXSLTFile(string hostFolder)
        {
            if (String.IsNullOrEmpty(hostFolder)) return String.Empty;

            var xsltFileName = @"SDDownloadLogTranslated.xslt";

            StreamReader xsltSourceFile;
            System.Text.StringBuilder xsltFile;

            try
            {
                xsltSourceFile = System.IO.File.OpenText(@"SDDownloadLogTemplate.xslt");
                xsltFile = new System.Text.StringBuilder(xsltSourceFile.ReadToEnd());
                xsltSourceFile.Close();
            }
            catch (FileNotFoundException)
            {
                return String.Empty;
            }

            // For the DOWNLOAD_LOG_FILE_NAME because we're no longer (Oct 06) taking a file name.
            // There will not be multiple download logs per SD card.

            var replaceString = string.Empty;

            replaceString = LanguageLookup.GetString("DOWNLOAD_LOG_TITLE");
            xsltFile.Replace("DOWNLOAD_LOG_TITLE", replaceString);

            replaceString = LanguageLookup.GetString("DOWNLOAD_LOG_H1");
            xsltFile.Replace("DOWNLOAD_LOG_H1", replaceString);

            replaceString = LanguageLookup.GetString("DOWNLOAD_LOG_DOWNLOAD_DATE");
            xsltFile.Replace("DOWNLOAD_LOG_DOWNLOAD_DATE", replaceString);

            replaceString = LanguageLookup.GetString("DOWNLOAD_LOG_SERIAL_NUMBER");
            xsltFile.Replace("DOWNLOAD_LOG_SERIAL_NUMBER", replaceString);

            replaceString = LanguageLookup.GetString("DOWNLOAD_LOG_FILE_DATE");
            xsltFile.Replace("DOWNLOAD_LOG_FILE_DATE", replaceString);

            replaceString = LanguageLookup.GetString("DOWNLOAD_LOG_SOURCE_FILENAME");
            xsltFile.Replace("DOWNLOAD_LOG_SOURCE_FILENAME", replaceString);

            replaceString = LanguageLookup.GetString("DOWNLOAD_LOG_TARGET_FILENAME");
            xsltFile.Replace("DOWNLOAD_LOG_TARGET_FILENAME", replaceString);

            replaceString = LanguageLookup.GetString("DOWNLOAD_LOG_FILE_SIZE");
            xsltFile.Replace("DOWNLOAD_LOG_FILE_SIZE", replaceString);

            replaceString = LanguageLookup.GetString("DOWNLOAD_LOG_DOWNLOAD_STATUS");
            xsltFile.Replace("DOWNLOAD_LOG_DOWNLOAD_STATUS", replaceString);

            try
            {
                StreamWriter xsltOutputFile = File.CreateText(hostFolder + xsltFileName);
                xsltOutputFile.Write(xsltFile);
                xsltOutputFile.Close();
            }
            catch (Exception err)
            {
                if (System.Runtime.InteropServices.Marshal.GetHRForException(err) == HRESULT_FILE_LOCKED)
                {
                    xsltFileName = GetUniqueFileName(hostFolder, xsltFileName);

                    StreamWriter xsltOutputFile = File.CreateText(hostFolder + xsltFileName);
                    xsltOutputFile.Write(xsltFile);
                    xsltOutputFile.Close();
                }
                else
                {
                    throw err;
                }
            }

            return xsltFileName;
        }

        private static string TranslateXSLTtoHTML(string hostFolder, string xmlFileName, string xsltTranslatedFile)
        {
            if (String.IsNullOrEmpty(hostFolder) || String.IsNullOrEmpty(xmlFileName) || String.IsNullOrEmpty(xsltTranslatedFile)) return String.Empty;

            var htmlFileName = "SDDowloadLogReport.html";

            var xslTransform = new XslCompiledTransform();
            xslTransform.Load(hostFolder + xsltTranslatedFile);

            try
            {
                xslTransform.Transform(hostFolder + xmlFileName, hostFolder + htmlFileName);
            }
            catch (Exception err)
            {
                if (System.Runtime.InteropServices.Marshal.GetHRForException(err) == HRESULT_FILE_LOCKED)
                {
                    htmlFileName = GetUniqueFileName(hostFolder, htmlFileName);
                    xslTransform.Transform(hostFolder + xmlFileName, hostFolder + htmlFileName);
                }
                else
                {
                    throw err;
                }
            }

            File.Delete(hostFolder + xsltTranslatedFile);

            return htmlFileName;
        }

        #region SdCardThread

        private bool cameraCommunicationInProgress;

        private Thread sdCardThread;

        /// <summary>
        /// Gets whether there is any camera operation going on, or any of the below dialogs are open.
        /// </summary>
        public bool CameraCommunicationInProgress
        {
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

        private static bool LockSDCard()
        {
            var result = false;
            var stopRetry = false;

            try
            {
                if (Manager != null && Manager.Engine != null)
                {
                    Manager.Engine.SendGuiEvent(RomDevice.GuiEvent.GuiEventSdcardLock);
                }
            }
            catch
            {
                stopRetry = true;
            }

            if (!stopRetry)
            {
                const int cntLockWait = 10;
                // Automatic retry, up to ten times.

                var retryCount = cntLockWait;

                while (retryCount-- > 0 && !result)
                {
                    try
                    {
                        var dirName = "\\sv_tempp";
                        Manager.Engine.SDcardCreateDir(dirName);
                        var dirEntries2 = Manager.Engine.SDcardGetDirEntries(@"\");


                        if (dirEntries2.Count <= 0)
                        {
                            Thread.Sleep(1000);
                        }
                        else
                        {
                            result = true;
                            Manager.Engine.SDcardDeleteDir(dirName);
                        }
                    }
                    catch
                    {
                        Thread.Sleep(1000);
                    }

                    Thread.Sleep(1000);
                }
            }

            return result;
        }

        /// <summary>
        /// Method used to execute above recursive methods on a background thread.
        /// </summary>
        /// <param name="action">Enumeration whether to download all files, to delete all files, or to do both
        /// download of all files and deletion of filesfrom the camera's SD card.</param>
        /// <param name="hostFolder">Host side folder name with trailing backslash</param>
        private static void SDCardWorker(Rom_DeviceInfo deviceInfo, RecursiveAction action, string hostFolder, ProgressDialog progressDialog,
                                         System.Timers.Timer timeoutTimer, ref bool cameraCommunicationInProgressVariable)
        {
            try
            {
                try
                {
                    LockSDCard();

                    XmlDocument xmlDoc = null;
                    XmlElement filesNode = null;

                    if (action == RecursiveAction.Download || action == RecursiveAction.DownloadThenDelete)
                    {
                        xmlDoc = LoadXMLLogInfo(hostFolder + SD_CARD_DOWNLOAD_LOG_XML_FILE);
                        filesNode = AppendDownloadInfoToLog(xmlDoc, deviceInfo.SerialNo, Convert.ToString(DateTime.Now));
                    }

                    var entryCounter = 0;

                    TraverseSDFoldersRecursively(deviceInfo, action, @"\", hostFolder, ref entryCounter, true,
                                                 progressDialog, timeoutTimer, xmlDoc, filesNode);

                    // Save the download log
                    if (action == RecursiveAction.Download || action == RecursiveAction.DownloadThenDelete)
                    {
                        SaveAndDisplayDownloadLog(xmlDoc, hostFolder);
                    }

                    return;
                }
                catch (ThreadAbortException)
                {
                    timeoutTimer.Stop();
                    timeoutTimer.Enabled = false;
                    return;
                }

                catch (Exception e)
                {
                    timeoutTimer.Stop();
                    timeoutTimer.Enabled = false;

                    var warningMessage = string.Empty;
                    var warningCaption = LanguageLookup.GetString("STR_ERROR");

                    if (e.Message == SD_CARD_FILE_DELETE_FAILED)
                    {
                        warningMessage =
                            LanguageLookup.GetString("MESSAGE_UNABLE_TO_DELETE_IMAGES_FROM_THE_CAMERA");

                        warningMessage += Environment.NewLine + Environment.NewLine +
                                          LanguageLookup.GetString("MESSAGE_MEDIA_NON_WRITEABLE");
                    }
                    else
                    {
                        switch (action)
                        {
                            case RecursiveAction.Delete:
                                warningMessage =
                                    LanguageLookup.GetString(
                                        "MESSAGE_UNABLE_TO_DELETE_IMAGES_FROM_THE_CAMERA");
                                break;
                            case RecursiveAction.Download:
                                warningMessage =
                                    LanguageLookup.GetString(
                                        "MESSAGE_UNABLE_TO_DOWNLOAD_IMAGES_FROM_THE_CAMERA");
                                break;
                            case RecursiveAction.DownloadThenDelete:
                                warningMessage =
                                    LanguageLookup.GetString(
                                        "MESSAGE_UNABLE_TO_DOWNLOAD_AND_THEN_DELETE_IMAGES_FROM_THE_CAMERA");
                                break;
                        }

                        warningMessage += Environment.NewLine +
                                          LanguageLookup.GetString(
                                              "MESSAGE_LOST_USB_COMMUNICATION") +
                                          Environment.NewLine +
                                          LanguageLookup.GetString("MESSAGE_PLEASE_RESTART_CAMERA");
                    }

                    MessageBox.Show(warningMessage,
                                    warningCaption, MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
                }
            }
            finally
            {
                timeoutTimer.Stop();
                timeoutTimer.Enabled = false;
                progressDialog.HideThreadSafe();
                progressDialog.Counter = 0;

                try
                {
                    Manager.Engine.SendGuiEvent(RomDevice.GuiEvent.GuiEventSDcardUnlock);
                }
                catch
                {
                }

                cameraCommunicationInProgressVariable = false;
            }
        }

        #region XmlProcessing

        /// <summary>XML file containing downloaded file system entries log, for formatting.</summary>
        private static XmlDocument LoadXMLLogInfo(string filePath)
        {
            var xmlDoc = new XmlDocument();

            try
            {
                if (System.IO.File.Exists(filePath))
                {
                    try
                    {
                        xmlDoc.Load(filePath);
                    }

                    catch (IOException err)
                    {
                        if (System.Runtime.InteropServices.Marshal.GetHRForException(err) == HRESULT_FILE_LOCKED)
                        {
                            var xmlDeclaration = xmlDoc.CreateXmlDeclaration("1.0", "utf-8", null);
                            xmlDoc.AppendChild(xmlDeclaration);

                            var downloadsNode = xmlDoc.CreateElement("Downloads");
                            xmlDoc.AppendChild(downloadsNode);
                        }
                        else
                        {
                            throw err;
                        }
                    }
                }
                else
                {
                    var xmlDeclaration = xmlDoc.CreateXmlDeclaration("1.0", "utf-8", null);
                    xmlDoc.AppendChild(xmlDeclaration);

                    var downloadsNode = xmlDoc.CreateElement("Downloads");
                    xmlDoc.AppendChild(downloadsNode);
                }
            }
            catch
            {
                xmlDoc = null;
            }

            return xmlDoc;
        }

        #endregion

        #endregion
    }
}
