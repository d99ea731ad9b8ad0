/*
 * Connects the host application to a camera through one shared static EngineManager. It offers a
 * toolbar drop-down that copies the camera's images to disk or clears them, and it fetches and
 * offers firmware updates. Menu clicks go through ProcessRecursiveAction, which counts the images
 * on the UI thread and then hands the work to SDCardWorker on a separate thread, watched by a
 * four-minute timeout timer that is restarted for each image. Downloads become IR_nnnn.IS2 files
 * and are logged in an XML file, which is turned into an HTML report through a localized XSLT
 * template. CheckForFirmwareUpdates reads server locations from a local file and downloads a
 * manifest and a firmware archive. EnableToolMenu enables the update item only once both are in
 * place and the engine reports that an update is needed.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using System.Timers;
using System.Threading;
using System.IO;
using System.Xml;
using System.Drawing;
using System.Net;
using System.Reflection;
using System.Xml.Xsl;
using System.ComponentModel;
using System.Text;
using System.Diagnostics;
using System.Runtime.InteropServices;
using Ionic.Zip;
using Selmetra.Thermography.IRAccess;
using Selmetra.Thermography.IRAccess.Language;
using Selmetra.Thermography.SmartView.Components;


namespace Selmetra.Thermography.SmartView.ComboToolPlugIn
{
    #region Class ComboToolPlugIn

    /// <summary>
    /// Implements the image loader, camera connection and disposal contracts. Only the camera
    /// connection and toolbar members do real work; the image loading and saving members return
    /// None, null or false, or do nothing.
    /// </summary>
    public class ComboToolPlugIn : IImageLoaderPlugIn, ICameraConnection, IDisposable
    {
        /// <summary>
        /// Holds the manifest text that CheckForFirmwareUpdates read from the server, not a path.
        /// UpdateAvailable hands it to the engine, and ShowFirmwareUpdateDialog hands it to the
        /// form.
        /// </summary>
        public string ManifestFile { get { return _manifestFile; } set { _manifestFile = value; } }
        public bool RomulusCameraFamily { get { return _romulusCameraFamily; } }
        private bool _romulusCameraFamily = true;

        /// <summary>
        /// Created once for the life of the plug-in, so each download starts from whatever the
        /// dialog kept from the previous time it was shown.
        /// </summary>
        private readonly FolderBrowserDialog folderBrowser = new FolderBrowserDialog { Description = LanguageLookup.GetString("MESSAGE_SELECT_A_FOLDER_TO_DOWNLOAD_IMAGES_INTO") };
        /// <summary>
        /// One dialog is reused for every SD job; its Cancel button is wired to CancelClicked in
        /// FirmwareUpdateConstructor.
        /// </summary>
        private readonly ProgressDialog progressDialog = new ProgressDialog();
        /// <summary>
        /// 240000 ms is four minutes. TraverseSDFoldersRecursively stops and restarts the timer
        /// before each image, so the limit applies to one image's transfer rather than to the whole
        /// job. When it fires, SDBackgroundWorkerTimeOutTimerElapsed aborts the worker.
        /// </summary>
        private readonly System.Timers.Timer timeoutTimer = new System.Timers.Timer { Interval = 240000, Enabled = false };
        /// <summary>
        /// Temp-file path of the downloaded firmware archive. It stays empty until
        /// RetrieveFirmwareBinaries succeeds and is deleted in Dispose.
        /// </summary>
        private string _firmwareZipFile = String.Empty;
        private string spiFile = String.Empty;
        private string radioFile = String.Empty;
        /// <summary>
        /// Replaced by a new form each time ShowFirmwareUpdateDialog starts its thread; Unload sets
        /// it to null.
        /// </summary>
        private FirmwareUpdateForm updateForm = new FirmwareUpdateForm();
        private string _manifestFile = String.Empty;
        private Icon cameraConnectedImage;

        /// <summary>
        /// Lines read from ComboToolFW.net. Only the first line is used: it is the base address,
        /// and file names are appended to it directly.
        /// </summary>
        private string[] firmwareUpdateLocations;
        private Thread checkForUpdateThread;
        /// <summary>
        /// Set while the update check runs, so that a second call returns at once.
        /// </summary>
        private bool checkingForFirmware;
        private ContextMenu contextMenu;
        private bool disposed;
        private Thread firmwareUpdateThread;
        private Thread enableCnxThread;
        private bool cnxUpdateInProgress;
        private bool firmwareUpdateInProgress;
        /// <summary>
        /// Once this is non-null, the getter of CameraCommunicationInProgress derives the busy flag
        /// from the timer instead of returning the stored value.
        /// </summary>
        private Thread sdCardThread;
        private byte[][] languageFiles;
        private ToolBarButton toolBarButton;
        private MenuItem updateFirmware;
        private MenuItem deviceID;
        private MenuItem downloadAll;
        private MenuItem downloadAllAndDelete;
        private MenuItem deleteAll;
        private MenuItem restoreFactorySettings;
        /// <summary>
        /// Set by CheckForFirmwareUpdates once the location file was read, even if the manifest
        /// download returned nothing. While false, UpdateAvailable always reports false.
        /// </summary>
        private bool _latestFirmwareRevsFound;
        /// <summary>
        /// Set once the firmware archive has been downloaded; ClearCameraStatusData resets it on
        /// every connect and disconnect.
        /// </summary>
        private bool _latestFirmwareRevsDownloaded;
        
        /// <summary>
        /// Static, so every instance of the plug-in shares one engine manager, and StopThreads in
        /// Unload or Dispose stops it for all of them.
        /// </summary>
        private static readonly EngineManager Manager = new EngineManager();

        /// <summary>
        /// Enumerate only counts the camera's images; the other three values change the camera or
        /// the host disk.
        /// </summary>
        private enum RecursiveAction
        {
            Download = 0,
            Delete = 1,
            DownloadThenDelete = 2,
            Enumerate = 3
        };

        /// <summary>
        /// Held in upper case because IsRecognizedImageFilename upper-cases the name before
        /// comparing.
        /// </summary>
        private static string[] _fileExtensions = { ".IS2", ".IS3", ".AVI", ".JPG", ".BMP" };
        private const string DCIM = "DCIM";
        private const string SD_CARD_DOWNLOAD_LOG_XML_FILE = "SDCardDownloadLog.xml";
        /// <summary>
        /// unchecked is needed because the value's high bit is set, which puts it above
        /// int.MaxValue. The log writers compare it with Marshal.GetHRForException and, on a match,
        /// fall back to a name with a (n) suffix.
        /// </summary>
        private const int HRESULT_FILE_LOCKED = unchecked((int)0x80070020);
        /// <summary>
        /// Matched against an exception's Message in SDCardWorker, so the text has to match
        /// exactly.
        /// </summary>
        private const string SD_CARD_FILE_DELETE_FAILED = "SD Card File Delete Failed";

        public ComboToolPlugIn()
        {
            FirmwareUpdateConstructor();
        }

        /// <summary>
        /// Loads the toolbar icon from an embedded resource. A missing or unreadable resource is
        /// swallowed and leaves cameraConnectedImage null, so ToolbarImage then returns null. It
        /// then wires the Cancel button and the timeout handler.
        /// </summary>
        private void FirmwareUpdateConstructor()
        {
            try
            {
                using (var iconStream = GetType().Assembly.GetManifestResourceStream("Selmetra.Thermography.SmartView.ComboToolPlugIn.CameraConnected.ico"))
                {
                    if (iconStream != null)
                    {
                        cameraConnectedImage = new Icon(iconStream);
                        iconStream.Dispose();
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
        /// True while the update dialog's thread is still running and a form object exists.
        /// </summary>
        private bool IsUpdateFirmwareFormOpen
        {
            get
            {
                return firmwareUpdateThread != null && firmwareUpdateThread.IsAlive && updateForm != null;
            }
        }


        #region private FirmwareUpdateInProgress events

        /// <summary>
        /// Subscribed to the form in ShowFirmwareUpdateDialog. The flag it stores makes
        /// EnableToolMenu keep the update item disabled during an update.
        /// </summary>
        private void FirmwareUpdateInProgressEventHandler(object sender, UpdateEventArgs e)
        {
            firmwareUpdateInProgress = e.updateInProgress;
            EnableToolMenu();
        }

        /// <summary>
        /// The stored flag also blocks UpdateFirmwareClick; the update item is disabled here
        /// directly, and EnableToolMenu then refreshes the rest of the menu.
        /// </summary>
        private void CnxUpdateInProgressEventHandler(object sender, UpdateEventArgs e)
        {
            cnxUpdateInProgress = e.updateInProgress;
            updateFirmware.Enabled = !e.updateInProgress;
            EnableToolMenu();
        }

        /// <summary>
        /// Cached answer to whether the connected camera needs new firmware. Null means the engine
        /// has not been asked yet; ClearCameraStatusData resets it to Null on every connect and
        /// disconnect.
        /// </summary>
        private TriBool dbUpdateAvailable = TriBool.Null;

        /// <summary>
        /// While no firmware locations have been found, resets the cache and returns false.
        /// Otherwise it returns the cached value if there is one. With no cached value and a
        /// connected camera, it gives the engine the manifest text and asks it. Any other case, or
        /// any exception, caches False.
        /// </summary>
        private bool UpdateAvailable
        {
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
                    else if ((Manager != null) && (Manager.State == EngineState.ENGINE_CONNECTED_WINUSB))
                    {
                        if ((ManifestFile != null))
                        {
                            Manager.Engine.FirmwareManifestFile = ManifestFile;
                            if (Manager.Engine.IsFirmwareUpdateNeeded())
                            {
                                dbUpdateAvailable = TriBool.True;
                            }
                            // When the engine says no update is needed, the cache is left at Null,
                            // so the next read asks the engine again.
                            return dbUpdateAvailable;
                        }
                    }
                }
                catch { }

                // Reached when the camera is not connected or a call threw. False stays cached
                // until ClearCameraStatusData runs or the locations flag is found false.
                dbUpdateAvailable = TriBool.False;
                return dbUpdateAvailable;
            }
        }

        private bool cameraCommunicationInProgress;

        /// <summary>
        /// Reading this property also refreshes the menu.
        /// </summary>
        public bool CameraCommunicationInProgress
        {
            get 
            {
                // Once an SD thread exists, the timer decides: the worker's finally block, the
                // timeout handler and CancelClicked all disable it, and the flag then reads false
                // again.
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
            // Setting the flag refreshes the menu at once, so the items grey out or come back.
            set { cameraCommunicationInProgress = value; EnableToolMenu(); }
        } 

        #endregion

        #region Public Methods

        /// <summary>
        /// Each click handler below ignores the click while CameraCommunicationInProgress reports
        /// busy, so no second camera job starts from the menu while one is running.
        /// </summary>
        private void DownloadNewClick(object sender, EventArgs e)
        {
            if (CameraCommunicationInProgress)
            {
                return;
            }

            ProcessRecursiveAction(RecursiveAction.Download);
        }

        private void DownloadAllClick(object sender, EventArgs e)
        {
            if (CameraCommunicationInProgress)
            {
                return;
            }

            ProcessRecursiveAction(RecursiveAction.Download);
        }

        private void DownloadAllAndDeleteClick(object sender, EventArgs e)
        {
            if (CameraCommunicationInProgress)
            {
                return;
            }

            ProcessRecursiveAction(RecursiveAction.DownloadThenDelete);
        }

        private void DeleteAllClick(object sender, EventArgs e)
        {
            if (CameraCommunicationInProgress)
            {
                return;
            }

            ProcessRecursiveAction(RecursiveAction.Delete);
        }

        /*****************************************************************
        * RestoreFactorySettingsClick - This method simply displays a
        * message box; it does not do any processing.
        *****************************************************************/
        private void RestoreFactorySettingsClick(object sender, EventArgs e)
        {
            MessageBox.Show(LanguageLookup.GetString("MESSAGE_PLEASE_RESTART_CAMERA"), "", MessageBoxButtons.OK);
        }

        /// <summary>
        /// Also blocked while the form reports a cnx update in progress.
        /// </summary>
        private void UpdateFirmwareClick(object sender, EventArgs e)
        {
            if (CameraCommunicationInProgress || cnxUpdateInProgress)
            {
                return;
            }

            // Keeps the download and delete items disabled while the dialog is open;
            // FirmwareUpdateFormClosed clears the flag again.
            CameraCommunicationInProgress = true;

            // Stop the timer.
            Manager.StopRefreshingAvailableCamerasList();

            // Launch the firmware update dialog box
            ShowFirmwareUpdateDialog();
        }

        #endregion

        #region Private Methods

        #region private Form Event Methods

        /// <summary>
        /// Raised from the dialog's own thread when the form closes.
        /// </summary>
        private void FirmwareUpdateFormClosed(object sender, EventArgs e)
        {
            // The dialog runs on its own thread: the tool is free and the timer starts again once it closes.
            CameraCommunicationInProgress = false;
            Manager.StartRefreshingAvailableCamerasList();
            EnableToolMenu();
        }

        private void EnableCnxFormClosed(object sender, EventArgs e)
        {
            EnableToolMenu();
        }

        /// <summary>
        /// Reacts only to the connected and not-connected states; any other state of the manager is
        /// ignored.
        /// </summary>
        private void ManagerConnectionChanged(object sender, EventArgs e)
        {
            switch (Manager.State)
            {
                case EngineState.ENGINE_CONNECTED_WINUSB:
                    {
                        // Drops the cached update answer, so the newly connected camera gets its
                        // own check.
                        ClearCameraStatusData();
                        ShowIcon();
                        if (CameraConnected != null)
                        {
                            CameraConnected(this, null);
                        }
                        break;
                    }
                case EngineState.NOT_CONNECTED:
                    {
                        ClearCameraStatusData();
                        HideIcon();
                        // Closes the update dialog, so it does not stay open for a camera that has
                        // gone.
                        if (IsUpdateFirmwareFormOpen)
                        {
                            updateForm.Close();
                        }
                        if (CameraDisconnected != null)
                        {
                            ClearCameraStatusData();
                            CameraDisconnected(this, null);
                        }
                        break;
                    }
            }
        }

        #endregion

        private void contextMenu_Popup(object sender, EventArgs e)
        {
            EnableToolMenu();
        }

        /// <summary>
        /// Shows the menu just below the button, using the button's height as the Y offset within
        /// its parent.
        /// </summary>
        private void ButtonClicked(object sender, EventArgs e)
        {
            if (sender is Control && contextMenu != null)
            {
                EnableToolMenu();
                contextMenu.Show(toolBarButton.Parent, new Point(toolBarButton.Rectangle.X, toolBarButton.Rectangle.Height));
            }
        }

        /**************************************************************************
        * EnableToolMenu - This method is intended to enable or disable the 
        * tool menu items based on the state of the calling object 
        * (cameraCommunicationInProgress) and the state of the firmware update form.
        * 
        * The intent is to prevent the user from performing any other tool
        * operations while updating the firmware. 
        * 
        * It appears that device ID is always set, and thus is updated each
        * time the camera menu is pulled up.
        *************************************************************************/
        private void EnableToolMenu()
        {
            // Get the device ID
            var engine = Manager.Engine;
            // Refreshes the first menu item with the camera model each time the menu is enabled.
            // This method dereferences the items built in SetToolBarButton, so that setter must
            // have run before anything calls it.
            if (engine != null)
            {
                deviceID.Text = engine.DeviceModel;
            }

            // Enable everything but the updateFirmware menu item if we are not in the process of updating the firmware.
            bool enableMenuItems;
            // While busy or while the update dialog is open, the four job items are disabled
            // together.
            if (cameraCommunicationInProgress || IsUpdateFirmwareFormOpen)
            {
                enableMenuItems = false;
            }
            else
            {
                enableMenuItems = true;
            }
            downloadAll.Enabled = enableMenuItems;
            downloadAllAndDelete.Enabled = enableMenuItems;
            deleteAll.Enabled = enableMenuItems;
            restoreFactorySettings.Enabled = enableMenuItems;

            // The update item needs all of these: not busy, no update running, an update reported
            // as needed, the archive downloaded and updates not prevented. Reading UpdateAvailable
            // may call the engine.
            if ((cameraCommunicationInProgress || firmwareUpdateInProgress))
            {
                updateFirmware.Enabled = false;
            }
            else if (UpdateAvailable && _latestFirmwareRevsDownloaded && !PreventFirmwareUpdates)
            {
                updateFirmware.Enabled = true;
            }
            else
            {
                updateFirmware.Enabled = false;
            }
        }

        
        /*****************************************************************
        * CreateHostFolder - Invoke the system dialog allowing the user
        * to create and/or select the host folder.
        *****************************************************************/
        private string CreateHostFolder()
        {
            // Returns an empty string when the user cancels. Otherwise it appends the separator,
            // so callers can append file names directly: C:\Images becomes C:\Images\.
            var hostFolder = string.Empty;

            if (DialogResult.OK != folderBrowser.ShowDialog())
            {
                return hostFolder;
            }

            var folder = folderBrowser.SelectedPath;
            hostFolder = folder + System.IO.Path.DirectorySeparatorChar;

            return hostFolder;
        }

        /*****************************************************************
        * IsRecognizedImageFilename - Check the filename given against
        * a list of known IR Image filename extensions
        *****************************************************************/
        private static bool IsRecognizedImageFilename(string filename)
        {
            // Compares the upper-cased name with each listed extension; for example ir_0001.is2
            // matches .IS2.
            bool isIRFile = false;

            foreach (string extension in _fileExtensions)
            {
                if (filename.ToUpperInvariant().EndsWith(extension))
                {
                    isIRFile = true;
                    break;
                }
            }

            return isIRFile;
        }

        
        /*****************************************************************
        * TraverseSDFoldersRecursively - Perform given action on
        * each file in the SD Card. 
        * 
        * Actions are:
        * - download -> copy from the camera to the host
        * - delete -> delete from the camera
        * - downloadThenDelete -> do both
        * - enumerate -> simple count of how many files we're dealing with
        *****************************************************************/
        private static void TraverseSDFoldersRecursively(RecursiveAction action, string sdFolder, string hostFolder, ref int actionCounter, bool inThread, ProgressDialog progressDialog, System.Timers.Timer timeOutTimer, XmlDocument xmlDoc, XmlElement filesNode)
        {
            // The image list is fetched once per call. ProcessRecursiveAction counts from one
            // fetch and SDCardWorker processes a second, so the progress total comes from the
            // first of the two.
            var deviceSerialNumber = Manager.Engine.DeviceSerialNumber;
            var directoryEntries = Manager.Engine.RemoteCommand_QIMAGELIST();
            foreach (var currentEntry in directoryEntries)
            {
                // False during the counting pass on the UI thread, so that pass touches neither
                // the dialog nor the timer.
                if (inThread)
                {
                    if (timeOutTimer != null)
                    {
                        // Stopping and then starting a System.Timers.Timer restarts its countdown,
                        // which gives each image its own four minutes.
                        timeOutTimer.Stop();
                    }

                    if (progressDialog != null)
                    {
                        progressDialog.Counter = actionCounter;
                        progressDialog.CurrentProgressText = currentEntry;
                    }

                    if (timeOutTimer != null)
                    {
                        timeOutTimer.Start();
                    }
                }

                string uniqueFileName = string.Empty;
                var shouldIncrementActionCounter = false;

                #region download

                if ((action == RecursiveAction.Download) || (action == RecursiveAction.DownloadThenDelete))
                {
                    const string FileNameBase = "IR_";
                    const string FileNameExtension = "IS2";
                    // Make sure the file doesn't exists.. but if it doesn't, make the filename IR_0000.IS2, which is the 
                    //default used by Aridus2. The camera never deletes the new images, it always increments the new-image-number,
                    //even if you delete an image.
                    uniqueFileName = GetNextFileName(hostFolder, FileNameBase, FileNameExtension, 0);
                    try
                    {
                        if (!String.IsNullOrEmpty(uniqueFileName))
                        {
                            // A failed transfer throws out of the loop, so the remaining images
                            // are not processed and SDCardWorker reports the error.
                            var fileSize = DownloadFileFromDevice(currentEntry, hostFolder, uniqueFileName);

                            var hostFolderInfo = new DirectoryInfo(Path.Combine(hostFolder, uniqueFileName));
                            var currentFileInfo = new FileInfo(Path.Combine(hostFolder, uniqueFileName));
                            var fileStatus = LanguageLookup.GetString("DOWNLOAD_STATUS_SUCCESS");
                            // The status is always the success text, because a failure throws
                            // before this line is reached.
                            AppendFileInfoToLog(xmlDoc, filesNode, Manager.Engine.DeviceSerialNumber, hostFolderInfo.CreationTime.ToString(), currentEntry, Path.Combine(hostFolder, uniqueFileName), fileSize.ToString(), fileStatus);
                        }

                    }
                    catch (Exception)
                    {
                        throw;
                    }

                    shouldIncrementActionCounter = true;
                }

                #endregion

                #region delete

                if ((action == RecursiveAction.Delete) || (action == RecursiveAction.DownloadThenDelete))
                {
                    // DELETE_ALL_IMAGES empties the tool, so it is sent once, with the last image, after every image was downloaded.
                    if (currentEntry == directoryEntries[directoryEntries.Count - 1])
                    {
                        // The camera is cleared only after the last image in the list has been
                        // downloaded.
                        Manager.Engine.RemoteCommand_DELETE_ALL_IMAGES();
                    }

                    shouldIncrementActionCounter = true;
                }

                #endregion

                // Each image adds one, even when both the download and the delete branch ran.
                // Three images therefore give 3 for Enumerate and 3 for DownloadThenDelete.
                if (shouldIncrementActionCounter || (action == RecursiveAction.Enumerate))
                {
                    ++actionCounter;
                }
            }
        }

        /// <summary>
        /// Returns fileName itself if it is free in hostFolder. Otherwise it adds a counter before
        /// the extension: if SDCardDownloadLog.xml exists, it tries SDCardDownloadLog(2).xml, then
        /// (3), and so on.
        /// </summary>
        private static string GetUniqueFileName(string hostFolder, string fileName)
        {
            var fullpath = new StringBuilder(fileName);
            var newFullPath = new StringBuilder(System.IO.Path.Combine(hostFolder, fileName));
            // Only the text before the first dot and the piece after it are used, so a.b.c becomes
            // a(2).b.
            var fileNamePieces = fileName.Split('.');
            var baseName = fileNamePieces[0];
            var ext = ".IS2";
            if (fileNamePieces.Length > 1)
            {
                ext = fileNamePieces[1];
            }
            // The count is increased before its first use, so the first alternative name carries
            // (2).
            var count = (ulong)1;

            while (File.Exists(newFullPath.ToString()))
            {
                if (count < System.UInt64.MaxValue)
                {
                    ++count;
                }
                fullpath.Length = 0;
                newFullPath.Length = 0;

                fullpath.AppendFormat("{0}({1}).{2}", baseName, count, ext);
                // The path is built by plain concatenation, so hostFolder must end with a
                // separator, as CreateHostFolder ensures.
                newFullPath.AppendFormat("{0}{1}", hostFolder, fullpath);
            }

            return fullpath.ToString();
        }


        /// <summary>
        /// Starts at fileNumber and returns the first name that does not exist. With IR_0000.IS2
        /// and IR_0001.IS2 present and fileNumber 0, it returns IR_0002.IS2.
        /// </summary>
        private static string GetNextFileName(string hostFolder, string fileNameBase, string fileNameExtension, int fileNumber)
        {
            var nextFilename = new StringBuilder(fileNameBase);
            var currentFullPath = new StringBuilder(Path.Combine(hostFolder, fileNameBase));

            UInt64 count = (UInt64)fileNumber;

            //Keep trying to generate a new filename, by incrementing the fileNumber, until the file is actually useable
            bool fileExists = true;
            while (fileExists)
            {
                nextFilename.Length = 0;
                // D4 pads to at least four digits: 7 gives 0007, and 10000 stays five digits,
                // giving IR_10000.IS2.
                nextFilename.AppendFormat("{0}{1}.{2}", fileNameBase, count.ToString("D4"), fileNameExtension);
                var checkWhetherFileExists = new StringBuilder(Path.Combine(hostFolder, nextFilename.ToString()));
                fileExists = File.Exists(checkWhetherFileExists.ToString());

                if (count < System.UInt64.MaxValue)
                {
                    ++count;
                }
            }

            return nextFilename.ToString();
        }


        /*****************************************************************
        * DownloadFileFromDevice - Download the currentEntry from the
        * device, send it to hostFolder/uniqueFileName
        *****************************************************************/
        private static UInt64 DownloadFileFromDevice(string currentEntry, string hostFolder, string uniqueFileName)
        {
            // Stays UInt64.MaxValue when currentEntry is empty, because no transfer happens then.
            ulong fileSize = UInt64.MaxValue;
            try
            {
                if (!string.IsNullOrEmpty(currentEntry))
                {
                    var fileContents = Manager.Engine.RemoteCommand_GETIMAGE(currentEntry);

                    if (!string.IsNullOrEmpty(uniqueFileName))
                    {
                        // GetTempFileName creates an empty file; it is deleted and then recreated
                        // holding the camera's bytes.
                        var tempFile = Path.GetTempFileName();
                        File.Delete(tempFile);
                        File.WriteAllBytes(tempFile, fileContents);

                        var objFile = new IRFileExObject();
                        // The stored file is what IRFileExObject writes after loading the raw
                        // bytes. The size returned below is the raw byte count from the camera,
                        // not the size of the written file.
                        objFile.Load(tempFile, null, false);
                        var fileWithPath = Path.Combine(new string[] { hostFolder + uniqueFileName });
                        objFile.SaveAs(fileWithPath, null, false);
                    }

                    fileSize = (UInt64)fileContents.Length;
                }
            }
            catch (System.Exception)
            {
                throw;
            }

            return fileSize;
        }

        /// <summary>@brief This method verifies that the filenames specified compare exactly to each other.</summary>
        ///
        /// <param name="file1">FQN ("fully qualified name") of the first file to be compared.</param>
        /// <param name="file2">FQN of the second file to be compared.</param>
        private static bool CompareFilesByteForByte(string file1, string file2)
        {
            // Returns false on the first differing byte or a length mismatch. If either file is
            // missing, no comparison runs and the result is true.
            var fileInfo1 = new FileInfo(file1);
            var fileInfo2 = new FileInfo(file2);

            if (fileInfo1.Exists && fileInfo2.Exists)
            {
                // Comparing the lengths first means the byte loop can read both streams for the
                // same count.
                if (fileInfo1.Length != fileInfo2.Length) { return false; }

                using (FileStream fileStream1 = fileInfo1.OpenRead())
                {
                    using (FileStream fileStream2 = fileInfo2.OpenRead())
                    {
                        for (int i = 0; i < fileInfo1.Length; ++i)
                        {
                            if (fileStream1.ReadByte() != fileStream2.ReadByte()) { return false; }
                        }
                    }
                }
            }

            return true;
        }


        private void HideIcon()
        {
            if (toolBarButton != null && toolBarButton.Parent != null)
            {
                // Off the UI thread, only the visibility changes. The direct path also disables
                // the update item.
                if (toolBarButton.Parent.InvokeRequired)
                {
                    toolBarButton.Parent.Invoke(new MethodInvoker(() =>
                    {
                        toolBarButton.Visible = false;
                    }
                        )
                    );
                }
                else
                {
                    updateFirmware.Enabled = false;
                    toolBarButton.Visible = false;
                }
            }
        }

        private void ShowIcon()
        {
            if (toolBarButton != null && toolBarButton.Parent != null)
            {
                // Off the UI thread, only the visibility changes. The direct path also refreshes
                // the menu first.
                if (toolBarButton.Parent.InvokeRequired)
                {
                    toolBarButton.Parent.Invoke(new MethodInvoker(() =>
                    {
                        toolBarButton.Visible = true;
                    }
                        )
                    );
                }
                else
                {
                    EnableToolMenu();
                    toolBarButton.Visible = true;
                }
            }
        }

        /// <summary>
        /// Does nothing for an empty name or a missing file, and swallows delete errors, so Dispose
        /// can pass an empty _firmwareZipFile.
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

        /// <summary>
        /// Read only by EnableToolMenu. The update check and downloads still run while it is set;
        /// only the menu item stays disabled.
        /// </summary>
        public bool PreventFirmwareUpdates { get { return _preventFirmwareUpdates; } set { _preventFirmwareUpdates = value; } }
        private bool _preventFirmwareUpdates = false;

        /// <summary>
        /// Runs the check on a new thread with the UI culture, then joins it, so the caller blocks
        /// until the check ends. It returns early when the engine is missing or this camera's
        /// serial has declined an update. Otherwise it reads the locations, fetches the manifest,
        /// downloads the archive if an update is needed and the camera is connected, and raises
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
                    if (Manager.Engine == null)
                    {
                        return;
                    }

                    string serialNo = String.Empty;
                    try
                    {
                        serialNo = Manager.Engine.DeviceSerialNumber;
                    }
                    catch { }
                    // A camera whose serial number is marked as declined in the manager is not
                    // checked again.
                    if (!string.IsNullOrEmpty(serialNo) && Manager.FirmwareUpdateDeclined.ContainsKey(serialNo) && Manager.FirmwareUpdateDeclined[serialNo])
                    {
                        return;
                    }

                    if (!FindFirmwareUpdateLocations())
                    {
                        return;
                    }

                    // If this download fails, the previous manifest text stays in _manifestFile.
                    var manifestData = GetDataFileFromServer(firmwareUpdateLocations[0] + @"swupdate-manifest.json");
                    if (manifestData != null)
                    {
                        TextReader tr = new StreamReader(new MemoryStream(manifestData));
                        _manifestFile = tr.ReadToEnd();
                    }

                    // Set before the engine is asked, because UpdateAvailable returns false while
                    // this is false.
                    _latestFirmwareRevsFound = true;
                    EnableToolMenu();

                    if (!UpdateAvailable)
                    {
                        return;
                    }

                    if (Manager.State != EngineState.ENGINE_CONNECTED_WINUSB)
                    {
                        return;
                    }

                    // A failed archive download leaves _latestFirmwareRevsDownloaded false, which
                    // keeps the update item disabled.
                    if (!RetrieveFirmwareBinaries())
                    {
                        return;
                    }

                    _latestFirmwareRevsDownloaded = true;
                    EnableToolMenu();

                    if (UpdateAvailable && FirmwareUpdateFound != null)
                    {
                        FirmwareUpdateFound(this, null);
                    }
                }
                finally
                {
                    // Runs on every early return as well, so a later call can check again.
                    checkingForFirmware = false;
                }
            });

            LanguageLookup.SetCultureForThread(LanguageLookup.CurrentUICulture, checkForUpdateThread);
            checkForUpdateThread.Name = "ComboToolPlugIn.checkForUpdateThread";
            checkForUpdateThread.Start();
            checkForUpdateThread.Join();
        }

        /// <summary>
        /// The relative path resolves against the process's current directory. Once the file has
        /// been read, its lines are kept, and later calls return true without reading it again.
        /// </summary>
        bool FindFirmwareUpdateLocations()
        {
            if (firmwareUpdateLocations == null)
            {
                if (!File.Exists("ComboToolFW.net"))
                {
                    return false;
                }

                firmwareUpdateLocations = File.ReadAllLines("ComboToolFW.net");
                if (firmwareUpdateLocations == null || firmwareUpdateLocations.Length == 0 || string.IsNullOrEmpty(firmwareUpdateLocations[0]))
                {
                    MessageBox.Show(LanguageLookup.GetString("MESSAGE_THE_ROMULUS_URL_FILE_IS_NOT_FORMATED_CORRECTLY"), LanguageLookup.GetString("STR_ERROR"), MessageBoxButtons.OK);
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// Downloads the archive from the base address into a temp file and keeps its path; any
        /// failure leaves an empty path and returns false.
        /// </summary>
        private bool RetrieveFirmwareBinaries()
        {
            if (!FindFirmwareUpdateLocations())
            {
                return false;
            }

            try
            {
                this._firmwareZipFile = GetFirmwareFilesFromServer(this.firmwareUpdateLocations[0] + @"swupdate-279FC");
            }
            catch
            {
                this._firmwareZipFile = string.Empty;
            }

            return !string.IsNullOrEmpty(this._firmwareZipFile);
        }



        /// <summary>
        /// Reads Product, then Version, then major, middle and minor in that exact order, because
        /// ReadStartElement and ReadElementString fail on any other order. DTD processing is
        /// prohibited on the remote document.
        /// </summary>
        private static Dictionary<string, string> GetVersionFromServer(string address)
        {
            var fileData = new Dictionary<string, string>();

            try
            {
                var reader = new XmlTextReader(address) { WhitespaceHandling = WhitespaceHandling.Significant, DtdProcessing = DtdProcessing.Prohibit };

                reader.MoveToContent();
                reader.ReadStartElement("Product");
                {
                    reader.ReadStartElement("Version");
                    {
                        Int16 major = Int16.Parse(reader.ReadElementString("major"));
                        Int16 mid = Int16.Parse(reader.ReadElementString("middle"));
                        Int16 minor = Int16.Parse(reader.ReadElementString("minor"));
                    }
                }
            }
            catch (System.Exception)
            {
                fileData.Clear();
            }

            return fileData;
        }

        /*****************************************************************
        * GetFileFromZip - Returns the FQN of the temp file in which we've
        * copied the file at the absoluteAddressWithinZip
        *****************************************************************/
        private static string GetFileFromZip(ZipFile package, string absoluteAddressWithinZip)
        {
            // Returns the temp path holding the entry's bytes, or an empty string on failure. A
            // missing entry makes GetFileContentsFromZip return null; WriteAllBytes then throws,
            // and the temp file is deleted.
            var tempFilePath = Path.GetTempFileName();
            try
            {
                byte[] fileBuffer = GetFileContentsFromZip(package, absoluteAddressWithinZip);
                File.WriteAllBytes(tempFilePath, fileBuffer);
            }
            catch (System.Exception)
            {
                try
                {
                    File.Delete(tempFilePath);
                }
                catch
                {
                }

                tempFilePath = string.Empty;
            }

            return tempFilePath;
        }

        private static byte[] GetFileContentsFromZip(ZipFile package, string absoluteAddressWithinZip)
        {
            byte[] fileBuffer = null;
            try
            {
                foreach (var reference in package.Entries)
                {
                    if (reference == null)
                    {
                        continue;
                    }

                    // Names are matched without regard to case. The loop does not stop at a match,
                    // so the last matching entry wins.
                    if (reference.FileName.ToUpper().CompareTo(absoluteAddressWithinZip.ToUpper()) == 0)
                    {
                        using (var ms = new MemoryStream())
                        {
                            reference.Extract(ms);
                            ms.Seek(0, SeekOrigin.Begin);
                            // The buffer is sized from the entry's uncompressed size, which is
                            // cast to int for the read.
                            fileBuffer = new byte[reference.UncompressedSize];
                            ms.Read(fileBuffer, 0, (int)reference.UncompressedSize);
                        }
                    }
                }
            }
            catch (System.Exception)
            {
                fileBuffer = null;
            }

            return fileBuffer;
        }

        /// <summary>
        /// Downloads into a new temp file and returns its path. On any failure the temp file is
        /// deleted and an empty string is returned.
        /// </summary>
        private static string GetFirmwareFilesFromServer(string address)
        {
            var web = new WebClient();

            var tempFile = Path.GetTempFileName();

            try
            {
                // DownloadFile overwrites the empty file that GetTempFileName created.
                web.DownloadFile(new Uri(address), tempFile);
            }
            catch (System.Exception)
            {
                try
                {
                    File.Delete(tempFile);
                }
                catch
                {
                }

                tempFile = string.Empty;
            }

            return tempFile;
        }


        /// <summary>
        /// Returns null on any download failure, which callers treat as no data.
        /// </summary>
        private static byte[] GetDataFileFromServer(string address)
        {
            byte[] bytes = null;

            var web = new WebClient();

            try
            {
                bytes = web.DownloadData(new Uri(address));
            }
            catch (System.Exception)
            {
            }

            return bytes;
        }

        #region ICameraConnection members

        /// <summary>
        /// FirmwareUpdateFound is raised from the update-check thread; CameraConnected and
        /// CameraDisconnected are raised from ManagerConnectionChanged with null arguments.
        /// </summary>
        public event EventHandler FirmwareUpdateFound;
        public event EventHandler CameraConnected;
        public event EventHandler CameraDisconnected;
        public event EventHandler CameraRemoteSessionEstablished;

        /// <summary>
        /// Only the WinUSB connected state counts as connected.
        /// </summary>
        public bool IsCameraConnected()
        {
            if (Manager.State == EngineState.ENGINE_CONNECTED_WINUSB)
            {
                return true;
            }
            else
            {
                return false;
            }
        }

        public void StartFirmwareManager()
        {
            Manager.ConnectionChanged += ManagerConnectionChanged;
            // The state is read before the refresh. The manual call below runs only when the
            // camera was connected both before and after the refresh.
            bool connected = IsCameraConnected();
            Manager.RefreshAvailableCamerasTimerEventProcessor(this, new EventArgs());
            // The manager announces changes only: a camera it found before this call is announced here.
            if (connected && IsCameraConnected())
            {
                ManagerConnectionChanged(this, EventArgs.Empty);
            }
        }

        /// <summary>
        /// Stops scanning and the manager, aborts the dialog thread and closes the form. Any
        /// exception makes it return false.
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

        private bool _cameraScanningActive = true;
        public bool CameraScanningActive { get { return _cameraScanningActive; } set { _cameraScanningActive = value; } }
        #endregion

        /// <summary>
        /// If the dialog's thread is alive, brings the existing form forward. Otherwise it starts a
        /// thread that builds a new form and shows it modally, so the form's message loop runs on
        /// that thread until it closes.
        /// </summary>
        public void ShowFirmwareUpdateDialog()
        {
            if (firmwareUpdateThread != null && firmwareUpdateThread.IsAlive && updateForm != null)
            {
                try
                {
                    updateForm.BringToFrontThreadSafe();
                }
                catch
                {
                    // With the form set to null, the next call takes the else branch and opens a
                    // new dialog, even if the old thread is still alive.
                    updateForm = null;
                }
            }
            else
            {
                firmwareUpdateThread = new Thread(() =>
                {
                    // The form gets the shared manager, the temp archive path and the manifest
                    // text as they stand at this moment.
                    updateForm = new FirmwareUpdateForm
                    {
                        Manager = Manager,
                        ZipFile = _firmwareZipFile,
                        ManifestFile = _manifestFile
                    };
                    updateForm.Closed += FirmwareUpdateFormClosed;
                    updateForm.UpdateInProgressEventHandler += FirmwareUpdateInProgressEventHandler;
                    updateForm.ShowDialog();
                });

                LanguageLookup.SetCultureForThread(LanguageLookup.CurrentUICulture, firmwareUpdateThread);
                firmwareUpdateThread.Start();
            }
        }

        #region IPlugInTool Members

        /// <summary>
        /// Returns the connected text only while the button is enabled. The setter below reads it
        /// once, when the button is assigned.
        /// </summary>
        public string ToolTip
        {
            get {
                if (toolBarButton != null && toolBarButton.Enabled)
                {
                    return LanguageLookup.GetString("CAMERA_CONNECTED");
                }
                else
                {
                    return "";
                }
            }
        }

        public Icon ToolbarImage
        {
            get { return cameraConnectedImage; }
        }

        /// <summary>
        /// Builds the drop-down menu and wires its items. This must happen before EnableToolMenu
        /// runs, because that method writes to these items.
        /// </summary>
        public ToolBarButton SetToolBarButton
        {
            set
            {
                toolBarButton = value;

                toolBarButton.Style = ToolBarButtonStyle.DropDownButton;
                toolBarButton.Text = "";
                toolBarButton.ToolTipText = ToolTip;
                // The click handler is stored in Tag.
                toolBarButton.Tag = ExecuteTool;

                string strKey = string.Empty;

                var dividerMenu = new MenuItem("-");

                // Placeholder text that EnableToolMenu replaces with the engine's device model.
                strKey = "--not known--";
                deviceID = new MenuItem(strKey);

                strKey = LanguageLookup.GetString("DOWNLOAD_ALL");
                downloadAll = new MenuItem(strKey);
                downloadAll.Click += DownloadAllClick;

                strKey = LanguageLookup.GetString("DOWNLOAD_ALL_DELETE");
                downloadAllAndDelete = new MenuItem(strKey);
                downloadAllAndDelete.Click += DownloadAllAndDeleteClick;

                strKey = LanguageLookup.GetString("DELETE_ALL");
                deleteAll = new MenuItem(strKey);
                deleteAll.Click += DeleteAllClick;

                var dividerMenu2 = new MenuItem("-");

                strKey = LanguageLookup.GetString("RESTORE_FACTORY_SETTINGS");
                restoreFactorySettings = new MenuItem(strKey);
                restoreFactorySettings.Click += RestoreFactorySettingsClick;

                strKey = LanguageLookup.GetString("UPDATE_FIRMWARE");
                // Starts disabled; only EnableToolMenu and the cnx handler change it afterwards.
                updateFirmware = new MenuItem(strKey) { Enabled = false };
                updateFirmware.Click += UpdateFirmwareClick;

                contextMenu = new ContextMenu(
                    new[] {
                        deviceID,
                        dividerMenu,
                        downloadAll,
                        downloadAllAndDelete,
                        deleteAll,
                        dividerMenu2,
                        restoreFactorySettings,
                        updateFirmware
                    });
                // The menu is refreshed each time it opens, so the item states match the current
                // flags.
                contextMenu.Popup += contextMenu_Popup;

                toolBarButton.DropDownMenu = contextMenu;

                // Sets the initial visibility from the current connection state.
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

        public EventHandler ExecuteTool
        {
            get 
            { 
                return ButtonClicked; 
            }
        }

        #endregion

        #region IImageLoaderPlugIn Members

        string IImageLoaderPlugIn.Name
        {
            get { return LanguageLookup.GetString("PLUGINS_NAME_COMBOTOOL"); }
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
            get { return LanguageLookup.GetString("PLUGINS_DESCRIPTION_COMBOTOOL"); }
        }

        Version IImageLoaderPlugIn.Version
        {
            get { return Assembly.GetExecutingAssembly().GetName().Version; }
        }

        ImageTypes IImageLoaderPlugIn.ImageType
        {
            get { return ImageTypes.IRImage; }
        }

        /// <summary>
        /// With confidence None and a null LoadImage, the host never gets an image from this
        /// plug-in.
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
        }

        void IImageLoaderPlugIn.SaveImageAs(IsiImage image, object imageReference, IDebuggingLogger log, bool showProgressBar)
        {
        }

        public List<IPlugInTool> GetPlugInTools()
        {
            return null;
        }

        public bool PluginSupportedOnThisOS
        {
            get { return true; }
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

        #region IDisposable Members

        public void Dispose()
        {
            Dispose(true);
        }

        /// <summary>
        /// The disposing flag is not consulted: the finalizer and Dispose do the same work. It
        /// aborts the update-check and SD threads, deletes the downloaded archive and stops the
        /// manager's threads, and runs only once.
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
                    sdCardThread.Abort();
                }

                DeleteFile(this._firmwareZipFile);

                if (Manager != null)
                {
                    // Manager is static, so this stops the threads shared by every instance.
                    Manager.StopThreads();
                }

                disposed = true;
            }
        }

        ~ComboToolPlugIn()
        {
            Dispose(false);
        }

        #endregion

        #region Aridus II functions

        /// <summary>
        /// Returns a new empty list on each call.
        /// </summary>
        public List<ConnectedDeviceInfo> GetConnectedDeviceInfo()
        {
            return new List<ConnectedDeviceInfo>();
        }

        #endregion

        #region ProcessRecursiveAction (SD Card) methods
        /*****************************************************************
        * ProcessRecursiveAction - Handler method to invoke the one the
        * user has selected. 
        *****************************************************************/
        private void ProcessRecursiveAction(RecursiveAction action)
        {
            // Set before the counting pass, so the menu is locked while the camera is queried.
            CameraCommunicationInProgress = true;

            var hostFolder = string.Empty;

            var actionCounter = 0;

            // Counts synchronously on the UI thread, with no host folder and no log. The count
            // becomes the progress total below.
            TraverseSDFoldersRecursively(RecursiveAction.Enumerate, @"\", string.Empty, ref actionCounter, false, progressDialog, timeoutTimer, null, null);
            // Zero images: every action shows the same message and clears the busy flag.
            if (actionCounter <= 0)
            {
                string msg = string.Empty;
                string caption = LanguageLookup.GetString("STR_ERROR");

                switch (action)
                {
                    case RecursiveAction.Delete:
                        msg = LanguageLookup.GetString("MESSAGE_THERE_ARE_NO_IMAGES_IN_THE_CAMERA");
                        break;
                    case RecursiveAction.Download:
                        msg = LanguageLookup.GetString("MESSAGE_THERE_ARE_NO_IMAGES_IN_THE_CAMERA");
                        break;
                    case RecursiveAction.DownloadThenDelete:
                        msg = LanguageLookup.GetString("MESSAGE_THERE_ARE_NO_IMAGES_IN_THE_CAMERA");
                        break;
                }
                MessageBox.Show(msg, caption, MessageBoxButtons.OK, MessageBoxIcon.Asterisk);

                CameraCommunicationInProgress = false;
                return;
            }

            if (action == RecursiveAction.Delete)
            {
                var question = LanguageLookup.GetString("MESSAGE_ARE_YOU_SURE_YOU_WANT_TO_DELETE_ALL_IMAGES_FROM_THE_CAMERA");
                var title = LanguageLookup.GetString("MESSAGE_DELETE_ALL");
                // The second button, No, is the default, so pressing Enter keeps the images.
                if (DialogResult.Yes != MessageBox.Show(question, title, MessageBoxButtons.YesNo, MessageBoxIcon.Question, MessageBoxDefaultButton.Button2))
                {
                    CameraCommunicationInProgress = false;
                    return;
                }
            }
            else
            {
                // Download actions need a target folder; cancelling the picker ends the job and
                // clears the flag.
                hostFolder = CreateHostFolder();
                if (string.IsNullOrEmpty(hostFolder))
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
            // Uses the count from the counting pass, which may differ from what the worker then
            // finds.
            progressDialog.Total = actionCounter;
            progressDialog.Show();

            try
            {
                sdCardThread = new Thread(() =>
                {
                    // Passing the field by ref lets the worker's finally block clear this
                    // instance's busy flag.
                    SDCardWorker(action, hostFolder, progressDialog, timeoutTimer, ref cameraCommunicationInProgress);
                });

                LanguageLookup.SetCultureForThread(LanguageLookup.CurrentUICulture, sdCardThread);
                sdCardThread.Start();
            }
            catch (System.Exception)
            {
            }

            // The timer is started only after the thread has started, so the timeout covers the
            // worker from its start.
            timeoutTimer.Enabled = true;
            timeoutTimer.Start();
        }
        #endregion


        #region ProcessRecursiveAction support functions

        /// <summary>
        /// Stops the timer and aborts the worker. The worker's finally block then clears the busy
        /// flag and resets the dialog.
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
                catch
                {
                }
            }
            progressDialog.HideThreadSafe();
            progressDialog.Counter = 0;

            string caption = LanguageLookup.GetString("STR_ERROR");
            MessageBox.Show(LanguageLookup.GetString("MESSAGE_PLEASE_RESTART_CAMERA"), caption, MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
        }

        /// <summary>
        /// The archive flag is reset, so the update item stays disabled until
        /// CheckForFirmwareUpdates sets it again. _latestFirmwareRevsFound is kept.
        /// </summary>
        private void ClearCameraStatusData()
        {
            dbUpdateAvailable = TriBool.Null;
            _latestFirmwareRevsDownloaded = false;
        }

        /// <summary>
        /// System.Timers.Timer raises Elapsed on a thread-pool thread by default, so the message
        /// box here is not shown from the UI thread.
        /// </summary>
        private void SDBackgroundWorkerTimeOutTimerElapsed(object sender, ElapsedEventArgs e)
        {
            sdCardThread.Abort();
            timeoutTimer.Stop();
            timeoutTimer.Enabled = false;
            var caption = LanguageLookup.GetString("STR_ERROR");
            MessageBox.Show(LanguageLookup.GetString("MESSAGE_THERE_IS_A_PROBLEM_COMMUNICATING_WITH_THE_CAMERA") + Environment.NewLine + LanguageLookup.GetString("MESSAGE_PLEASE_RESTART_CAMERA"), caption, MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
        }



        /*******************************************************
        * SDCardWorker - Delegate to process files/folders.
        *******************************************************/
        private static void SDCardWorker(RecursiveAction action, string hostFolder, ProgressDialog progressDialog, System.Timers.Timer timeoutTimer, ref bool cameraCommunicationInProgressVariable)
        {
            // Runs on sdCardThread. For download actions it loads or creates the XML log in the
            // host folder and opens a Download entry. It then runs the action over every image and
            // saves the log as an HTML report. Whatever happens, the finally block stops the
            // timer, hides the dialog and clears the busy flag.
            try
            {
                var caption = string.Empty;
                XmlDocument mainXmlDoc = null;
                XmlElement filesXMlNode = null;
                //Get the serial #, download date, model info etc, and append it to the logs
                if ((action == RecursiveAction.Download) || (action == RecursiveAction.DownloadThenDelete))
                {
                    // hostFolder ends with a separator, so the log lands directly in the chosen
                    // folder.
                    mainXmlDoc = LoadXMLLogInfo(hostFolder + SD_CARD_DOWNLOAD_LOG_XML_FILE);
                    // A null document or Files element switches logging off, but downloads still
                    // proceed.
                    filesXMlNode = AppendDownloadInfoToLog(mainXmlDoc, Manager.Engine.DeviceSerialNumber, Convert.ToString(DateTime.Now));
                }

                var actionCounter = 0;

                //Traverse the SD Card folders; download, delete, downloadThenDelete
                TraverseSDFoldersRecursively(action, @"\", hostFolder, ref actionCounter, true, progressDialog, timeoutTimer, mainXmlDoc, filesXMlNode);

                //Print out the  xml log info
                if ((action == RecursiveAction.Download) || (action == RecursiveAction.DownloadThenDelete))
                {
                    SaveAndDisplayDownloadLog(mainXmlDoc, hostFolder);
                }
            }
            catch (ThreadAbortException)
            {
                timeoutTimer.Stop();
                timeoutTimer.Enabled = false;
            }
            catch (System.Exception exc)
            {
                timeoutTimer.Stop();
                timeoutTimer.Enabled = false;
                var msg = string.Empty;
                var caption = LanguageLookup.GetString("STR_ERROR");

                // Only an exception with exactly this message text gets the non-writeable-media
                // message; any other gets a message that depends on the action.
                if (exc.Message == SD_CARD_FILE_DELETE_FAILED)
                {
                    msg = LanguageLookup.GetString("MESSAGE_UNABLE_TO_DELETE_IMAGES_FROM_THE_CAMERA");
                    msg += Environment.NewLine + Environment.NewLine + LanguageLookup.GetString("MESSAGE_MEDIA_NON_WRITEABLE");
                }
                else
                {
                    //Catchall message for any unknown error
                    switch (action)
                    {
                        case RecursiveAction.Delete:
                            msg = LanguageLookup.GetString("MESSAGE_UNABLE_TO_DELETE_IMAGES_FROM_THE_CAMERA");
                            break;
                        case RecursiveAction.Download:
                            msg = LanguageLookup.GetString("MESSAGE_UNABLE_TO_DOWNLOAD_IMAGES_FROM_THE_CAMERA");
                            break;
                        case RecursiveAction.DownloadThenDelete:
                            msg = LanguageLookup.GetString("MESSAGE_UNABLE_TO_DOWNLOAD_AND_THEN_DELETE_IMAGES_FROM_THE_CAMERA");
                            break;
                    }
                    msg += Environment.NewLine + LanguageLookup.GetString("MESSAGE_LOST_USB_COMMUNICATION") + Environment.NewLine + LanguageLookup.GetString("MESSAGE_PLEASE_RESTART_CAMERA");
                }
                MessageBox.Show(msg, caption, MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
            }
            finally
            {
                timeoutTimer.Stop();
                timeoutTimer.Enabled = false;
                progressDialog.HideThreadSafe();
                progressDialog.Counter = 0;
                // Writes through the ref, which here is the instance's
                // cameraCommunicationInProgress field.
                cameraCommunicationInProgressVariable = false;
            }
        }

        // If the file doesn't exist, create it

        //Log file stuffs
        private static XmlDocument LoadXMLLogInfo(string filePath)
        {
            // Loads the existing log so that new entries are appended to earlier sessions. If the
            // file is missing, or locked, it starts a new document with only a declaration and a
            // Downloads root. Any other failure returns null.
            var xmlDoc = new XmlDocument();

            try
            {
                if (File.Exists(filePath))
                {
                    try
                    {
                        xmlDoc.Load(filePath);
                    }
                    catch (System.IO.IOException exc)
                    {
                        // A locked file is not read, so the document built here holds only this
                        // session; SaveDownloadXMLLog then writes it under a (n)-suffixed name.
                        if (Marshal.GetHRForException(exc) == HRESULT_FILE_LOCKED)
                        {
                            var xmlRoot = xmlDoc.CreateXmlDeclaration("1.0", "utf-8", null);
                            xmlDoc.AppendChild(xmlRoot);

                            //Create the root node RP
                            var element1 = xmlDoc.CreateElement("Downloads");
                            xmlDoc.AppendChild(element1);
                        }
                        else
                        {
                            // Rethrown into the outer catch, which returns null.
                            throw exc;
                        }
                    }
                }
                else
                {
                    var xmlRoot = xmlDoc.CreateXmlDeclaration("1.0", "utf-8", null);
                    xmlDoc.AppendChild(xmlRoot);

                    //Create the root node RP
                    var element1 = xmlDoc.CreateElement("Downloads");
                    xmlDoc.AppendChild(element1);
                }
            }
            catch
            {
                xmlDoc = null;
            }

            return xmlDoc;
        }

        /// <summary>
        /// Adds Download with SerialNumber, DownloadDate and an empty Files child under the first
        /// Downloads element, and returns that Files element. It returns null when the document is
        /// null or has no Downloads element.
        /// </summary>
        private static XmlElement AppendDownloadInfoToLog(XmlDocument xmlDoc, string serialNo, string downloadDate)
        {
            XmlElement filesNode = null;

            if (xmlDoc != null)
            {
                var downloadsNode = xmlDoc.GetElementsByTagName("Downloads");
                if (downloadsNode.Count > 0)
                {
                    var root = (XmlElement)downloadsNode[0];

                    //Add a Download Element to the root element.
                    var downloadNode = (XmlElement)root.AppendChild(xmlDoc.CreateElement("Download"));

                    var nodeElement1 = xmlDoc.CreateElement("SerialNumber");
                    nodeElement1.InnerText = serialNo;
                    downloadNode.AppendChild(nodeElement1);

                    var nodeElement2 = xmlDoc.CreateElement("DownloadDate");
                    nodeElement2.InnerText = downloadDate;
                    downloadNode.AppendChild(nodeElement2);

                    filesNode = xmlDoc.CreateElement("Files");
                    downloadNode.AppendChild(filesNode);
                }
            }
            return filesNode;
        }

        /// <summary>
        /// Adds one File element with SerialNumber, FileDate, Source, Target, FileSize and Status
        /// under filesNode. It does nothing when either argument is null.
        /// </summary>
        private static void AppendFileInfoToLog(XmlDocument xmlDoc, XmlElement filesNode, string serialNo, string fileDate, string source, string target, string fileSize, string status)
        {
            if (xmlDoc != null && filesNode != null)
            {
                var fileNode = xmlDoc.CreateElement("File");
                filesNode.AppendChild(fileNode);

                var nodeElement1 = xmlDoc.CreateElement("SerialNumber");
                nodeElement1.InnerText = serialNo;
                fileNode.AppendChild(nodeElement1);

                var nodeElement2 = xmlDoc.CreateElement("FileDate");
                nodeElement2.InnerText = fileDate;
                fileNode.AppendChild(nodeElement2);

                var nodeElement3 = xmlDoc.CreateElement("Source");
                nodeElement3.InnerText = source;
                fileNode.AppendChild(nodeElement3);

                var nodeElement4 = xmlDoc.CreateElement("Target");
                nodeElement4.InnerText = target;
                fileNode.AppendChild(nodeElement4);

                var nodeElement5 = xmlDoc.CreateElement("FileSize");
                nodeElement5.InnerText = fileSize;
                fileNode.AppendChild(nodeElement5);

                var nodeElement6 = xmlDoc.CreateElement("Status");
                nodeElement6.InnerText = status;
                fileNode.AppendChild(nodeElement6);
            }
        }

        /// <summary>
        /// Saves the XML log, writes a localized copy of the XSLT template, transforms the log to
        /// HTML and opens the report. An empty result from any step stops the chain, and every
        /// exception is swallowed.
        /// </summary>
        private static void SaveAndDisplayDownloadLog(XmlDocument xmlDoc, string hostFolder)
        {
            //Print out the xml log info
            if (xmlDoc != null && !string.IsNullOrEmpty(hostFolder))
            {
                try
                {
                    string xmlFileName = SaveDownloadXMLLog(xmlDoc, hostFolder);
                    if (xmlFileName == string.Empty)
                    {
                        return;
                    }

                    string xsltTranslatedFile = TranslateDownloadXSLTFile(hostFolder);
                    if (xsltTranslatedFile == string.Empty)
                    {
                        return;
                    }

                    //Transform the XML -> XSLT -> HTML to an output file
                    string outputFile = TranslateXSLTtoHTML(hostFolder, xmlFileName, xsltTranslatedFile);
                    if (outputFile == string.Empty)
                    {
                        return;
                    }

                    //Bring up the generated HTML Report
                    Process.Start(hostFolder + outputFile);
                }
                catch
                {
                }
            }
        }

        /// <summary>
        /// Saves the log under its fixed name. If that file is locked, it saves under the next (n)
        /// name, for example SDCardDownloadLog(2).xml. It returns the name used, or an empty string
        /// for a null document or empty folder.
        /// </summary>
        private static string SaveDownloadXMLLog(XmlDocument xmlDoc, string hostFolder)
        {
            if (xmlDoc == null || string.IsNullOrEmpty(hostFolder))
            {
                return string.Empty;
            }

            string xmlFileName = SD_CARD_DOWNLOAD_LOG_XML_FILE;

            try
            {
                xmlDoc.Save(hostFolder + xmlFileName);
            }
            catch (System.IO.IOException exc)
            {
                if (Marshal.GetHRForException(exc) == HRESULT_FILE_LOCKED)
                {
                    xmlFileName = GetUniqueFileName(hostFolder, xmlFileName);
                    xmlDoc.Save(hostFolder + xmlFileName);
                }
                else
                {
                    throw exc;
                }
            }
            return xmlFileName;
        }

        private static string TranslateDownloadXSLTFile(string hostFolder)
        {
            if (string.IsNullOrEmpty(hostFolder))
            {
                return string.Empty;
            }

            string xsltTranslatedFile = "SDDownloadLogTranslated.xslt";

            StringBuilder xslString;
            try
            {
                // The template is read from the process's current directory, not from the host
                // folder.
                var sr = File.OpenText("SDDownloadLogTemplate.xslt");
                xslString = new StringBuilder(sr.ReadToEnd());
                sr.Close();
            }
            catch (FileNotFoundException)
            {
                return string.Empty;
            }

            //Replace the Tokens in the XSL file translated into the current language
            string outputData = string.Empty;

            outputData = LanguageLookup.GetString("DOWNLOAD_LOG_TITLE");
            // Each token is replaced everywhere in the template with its localized text. None of
            // the tokens contains another, so the order of these replacements does not matter.
            xslString.Replace("DOWNLOAD_LOG_TITLE", outputData);

            outputData = LanguageLookup.GetString("DOWNLOAD_LOG_H1");
            xslString.Replace("DOWNLOAD_LOG_H1", outputData);

            outputData = LanguageLookup.GetString("DOWNLOAD_LOG_DOWNLOAD_DATE");
            xslString.Replace("DOWNLOAD_LOG_DOWNLOAD_DATE", outputData);

            outputData = LanguageLookup.GetString("DOWNLOAD_LOG_SERIAL_NUMBER");
            xslString.Replace("DOWNLOAD_LOG_SERIAL_NUMBER", outputData);

            outputData = LanguageLookup.GetString("DOWNLOAD_LOG_FILE_DATE");
            xslString.Replace("DOWNLOAD_LOG_FILE_DATE", outputData);

            outputData = LanguageLookup.GetString("DOWNLOAD_LOG_SOURCE_FILENAME");
            xslString.Replace("DOWNLOAD_LOG_SOURCE_FILENAME", outputData);

            outputData = LanguageLookup.GetString("DOWNLOAD_LOG_TARGET_FILENAME");
            xslString.Replace("DOWNLOAD_LOG_TARGET_FILENAME", outputData);

            outputData = LanguageLookup.GetString("DOWNLOAD_LOG_FILE_SIZE");
            xslString.Replace("DOWNLOAD_LOG_FILE_SIZE", outputData);

            outputData = LanguageLookup.GetString("DOWNLOAD_LOG_DOWNLOAD_STATUS");
            xslString.Replace("DOWNLOAD_LOG_DOWNLOAD_STATUS", outputData);

            try
            {
                // The localized copy is written into the host folder, where TranslateXSLTtoHTML
                // loads it.
                var newXSLT = File.CreateText(hostFolder + xsltTranslatedFile);
                newXSLT.Write(xslString);
                newXSLT.Close();
            }
            catch (System.IO.IOException exc)
            {
                if (Marshal.GetHRForException(exc) == HRESULT_FILE_LOCKED)
                {
                    xsltTranslatedFile = GetUniqueFileName(hostFolder, xsltTranslatedFile);
                    var newXSLT = File.CreateText(hostFolder + xsltTranslatedFile);
                    newXSLT.Write(xslString);
                    newXSLT.Close();
                }
                else
                {
                    throw exc;
                }
            }

            return xsltTranslatedFile;
        }

        /// <summary>
        /// Transforms the saved XML with the localized XSLT into an HTML file in the host folder
        /// and returns its name. It falls back to a (n) name if the report file is locked, and
        /// returns an empty string when any argument is empty.
        /// </summary>
        private static string TranslateXSLTtoHTML(string hostFolder, string xmlFileName, string xsltTranslatedFile)
        {
            if (string.IsNullOrEmpty(hostFolder) || string.IsNullOrEmpty(xmlFileName) || string.IsNullOrEmpty(xsltTranslatedFile))
            {
                return string.Empty;
            }

            string outputFile = "SDDowloadLogReport.html";

            var xslCompiledTransform = new XslCompiledTransform();
            xslCompiledTransform.Load(hostFolder + xsltTranslatedFile);
            try
            {
                xslCompiledTransform.Transform(hostFolder + xmlFileName, hostFolder + outputFile);
            }
            catch (System.IO.IOException exc)
            {
                if (Marshal.GetHRForException(exc) == HRESULT_FILE_LOCKED)
                {
                    outputFile = GetUniqueFileName(hostFolder, outputFile);
                    xslCompiledTransform.Transform(hostFolder + xmlFileName, hostFolder + outputFile);
                }
                else
                {
                    throw exc;
                }
            }

            // The localized XSLT copy is deleted after the transform, leaving the XML log and the
            // HTML report in the folder.
            File.Delete(hostFolder + xsltTranslatedFile);
            return outputFile;
        }
        #endregion
    }
    #endregion
}
