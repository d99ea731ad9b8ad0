/*
 * Scans a chosen folder for .is2 thermal images and lists them. On request, a BackgroundWorker
 * reads each image into a dictionary that maps column name to text value, then flattens all of
 * them into one semicolon-delimited output.csv in the destination folder. The source text box
 * drives the file list: every text change rescans the folder and enables the process button only
 * when files were found. The click handler reads both folders on the UI thread, starts the worker
 * and shows a progress dialog. The worker validates the folders, loads and extracts each file,
 * reports progress, writes the CSV and shows a summary of files that failed to load.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Linq;
using System.Text;
using System.Windows.Forms;
using System.IO;
using System.Security.AccessControl;
using System.Security.Principal;
using Selmetra.Thermography.IRAccess;
using Selmetra.Thermography.SmartView.Sources;
using Selmetra.Thermography.IRAccess.Language;
using Selmetra.Thermography.SmartView.Components;
using System.Threading;
using System.Globalization;

namespace Selmetra.Thermography.SmartView
{
    public partial class IS2ExportDialog : Form
    {
        /// <summary>
        /// Reads and writes the source text box directly; setting it raises TextChanged, which
        /// rescans the folder and rebuilds the file list.
        /// </summary>
        public string IrbImageSourceFolder
	    {
		    get { return txtSourceFolder.Text; }
		    set { txtSourceFolder.Text = value; }
	    }
        /// <summary>
        /// Reads and writes the destination text box; the worker receives this same text when
        /// processing starts.
        /// </summary>
        public string ConvertedImageDestinationFolder
	    {
		    get { return txtDestinationFolder.Text; }
		    set { txtDestinationFolder.Text = value; }
	    }

        /// <summary>
        /// Replaced by a new worker on every process click; the cancel handler acts on whichever
        /// worker was created last.
        /// </summary>
        BackgroundWorker _backgroundWorker;
        /// <summary>
        /// Created per run in the click handler and closed by the cancel handler or by
        /// RunWorkerCompleted.
        /// </summary>
        IRBImportProgressDialog _dlgProgress;
        /// <summary>
        /// Unit passed to every marker temperature query; the constructor overwrites this default
        /// with its argument.
        /// </summary>
        TemperatureUnit _unitsToShow = TemperatureUnit.Celsius;
        /// <summary>
        /// Written after every header and cell, so each CSV line ends with a trailing ';'. A comma
        /// decimal separator, which F1 formatting can produce in some cultures, does not collide
        /// with it.
        /// </summary>
        string _delimiter = ";";

        public IS2ExportDialog(TemperatureUnit unitsToShow)
        {
            InitializeComponent();
            // Runs after InitializeComponent so the translated captions replace the designer's
            // English defaults.
            UpdateTranslations();

            _unitsToShow = unitsToShow;

            txtSourceFolder.Text = "";
            btnBrowseSourceFolder.Enabled = true;

            // With an empty path the scan returns no files, so the process button starts disabled
            // until a folder containing .is2 files is entered.
            populateFilenameList(txtSourceFolder.Text);

            // The destination defaults to the source path, which is empty at this point.
            txtDestinationFolder.Text = txtSourceFolder.Text;
            txtDestinationFolder.Enabled = true;
            btnBrowseDestinationFolder.Enabled = true;
        }

        private void UpdateTranslations()
        {
            this.Text = LanguageLookup.GetString("EXPORT_CSV");
            lblIS2FilesToBeProcessed.Text = LanguageLookup.GetString("IS2_FILES_TO_BE_PROCESSED_COLON");
            lblSelectIS2FileSourceFolder.Text = LanguageLookup.GetString("SELECT_IS2_FILE_SOURCE_FOLDER_COLON");
            lblSelectOutputCSVFileDestinationFolder.Text = LanguageLookup.GetString("SELECT_CSV_FILE_DESTINATION_FOLDER_COLON");
            btnBrowseSourceFolder.Text = LanguageLookup.GetString("BROWSE_ELL");
            btnBrowseDestinationFolder.Text = LanguageLookup.GetString("BROWSE_ELL");
            btnImportIS2Files.Text = LanguageLookup.GetString("PROCESS_IS2_FILES");
            btnCancel.Text = LanguageLookup.GetString("CANCEL");
        }

        /// <summary>
        /// Rescans sourceFolder and replaces the list contents; called on source text changes,
        /// after browsing, and from the worker's error path.
        /// </summary>
        private void populateFilenameList(string sourceFolder)
        {
            List<string> fileList = getSourceFilenameList(sourceFolder);
            updateListBoxOfFiles(fileList);
        }

        private void updateListBoxOfFiles(List<string> fileList)
        {
            // The worker's catch block calls this off the UI thread, so the call is re-run on the
            // control's thread through Invoke, which blocks until the list is updated.
            if (this.InvokeRequired)
            {
                this.Invoke(new MethodInvoker(delegate { updateListBoxOfFiles(fileList); }));
                return;
            }

            listIS2FilesToBeProcessed.Items.Clear();
            foreach (string file in fileList)
                listIS2FilesToBeProcessed.Items.Add(file);

            // The process button stays enabled only while at least one file is listed.
            if (listIS2FilesToBeProcessed.Items.Count > 0)
                btnImportIS2Files.Enabled = true;
            else
                btnImportIS2Files.Enabled = false;
        }

        /// <summary>
        /// Returns bare file names, not paths. A null, empty or missing folder, or any exception
        /// while enumerating, yields an empty list instead of an error.
        /// </summary>
        private List<string> getSourceFilenameList(string sourceFolder)
        {
            List<string> newFilenameList = new List<string>();
            
            try
            {
                // Add all .is2 filenames to the list of file names
                if ((sourceFolder != null) && (sourceFolder.Length > 0))
                {
                    DirectoryInfo sourceFolderInfo = new DirectoryInfo(sourceFolder);
                    if (sourceFolderInfo.Exists)
                    {
                        // On Windows a pattern with a three-character extension can also match
                        // longer extensions such as .is2x, so the suffix check below keeps only
                        // names ending exactly in .is2, in any letter case.
                        foreach (FileInfo fi in sourceFolderInfo.GetFiles("*.is2"))
                        {
                            if (fi.Name.ToUpperInvariant().EndsWith(".IS2"))
                                newFilenameList.Add(fi.Name);
                        }
                    }
                }
            }
            catch { }

            return newFilenameList;
        }

        private void txtSourceFolder_TextChanged(object sender, EventArgs e)
        {
            // Fires on every keystroke, so a partly typed path is scanned too; a path that does
            // not exist simply yields an empty list.
            populateFilenameList(txtSourceFolder.Text);
        }

        private void btnBrowseSourceFolder_Click(object sender, EventArgs e)
        {
            // Browsing starts at the current source text, and the chosen path is copied back only
            // when the dialog returns true.
            FolderSelectDialog fsd = new FolderSelectDialog();
            fsd.InitialDirectory = txtSourceFolder.Text;
            fsd.Title = LanguageLookup.GetString("SELECT_IS2_FILE_SOURCE_FOLDER_COLON");
            if (fsd.ShowDialog(IntPtr.Zero))
            {
                // Assigning Text also raises TextChanged, which performs its own rescan when the
                // path differs.
                txtSourceFolder.Text = fsd.FileName;
                populateFilenameList(txtSourceFolder.Text);
            }
        }

        private void btnBrowseDestinationFolder_Click(object sender, EventArgs e)
        {
            // Same flow as the source browser, but only the destination text is updated; no
            // handler listens to that box.
            FolderSelectDialog fsd = new FolderSelectDialog();
            fsd.InitialDirectory = txtDestinationFolder.Text;
            fsd.Title = LanguageLookup.GetString("SELECT_CONVERTED_IS2_FILE_DESTINATION_FOLDER_COLON");
            if (fsd.ShowDialog(IntPtr.Zero))
            {
                txtDestinationFolder.Text = fsd.FileName;
            }
        }

        /// <summary>
        /// Works in two passes. The first collects every meter and user-defined key seen in any
        /// file, in first-seen order, so all rows share one column set. The second writes one row
        /// per source in the dictionary's enumeration order. Example: file A has __meter_Probe = 5
        /// and file B has user_defined_S_Temp = 21.0; the header ends in Probe;user_defined_S_Temp;
        /// while row A ends in 5;; and row B ends in ;21.0;.
        /// </summary>
        private string FlattenData(Dictionary<string, Dictionary<string,string>> sourceValues)
        {
            // These fixed leading columns must match the keys ExtractStatistics writes; a name
            // that matches no key stays empty in every row.
            List<string> presetKeys = new List<string>
                {
                    "SourceFilename",
                    "CameraSerialNumber",
                    "CaptureTimestamp",
                    "CenterpointTemp",
                    "ColdpointTemp",
                    "HotpointTemp",
                    "CenterboxAvgTemp",
                    "CenterboxMinTemp",
                    "CenterboxMaxTemp"
                };

            // Determine all possible optional headers
            // Iterate once, get wireless header names
            List<string> meterKeys = new List<string>();
            List<string> userDefinedKeys = new List<string>();
            // A key repeated across files produces only one column.
            foreach (string sourceFile in sourceValues.Keys)
            {
                foreach (string key in sourceValues[sourceFile].Keys)
                {
                    if (key.StartsWith("__meter_")
                        && !meterKeys.Contains(key))
                        meterKeys.Add(key);
                    if (key.StartsWith("user_defined_")
                        && !userDefinedKeys.Contains(key))
                        userDefinedKeys.Add(key);
                }
            }

            StringBuilder sb = new StringBuilder();
            // File.WriteAllText with no encoding writes UTF-8, so this character becomes the
            // leading byte-order mark that lets readers detect the encoding.
            sb.Append('\uFEFF'); // BomPreamble -- 0xEF 0xBB 0xBF (Encoding.UTF8 GetPreamble)

            // Header
            foreach (string item in presetKeys)
            {
                sb.Append(item + _delimiter);
            }
            foreach (string item in meterKeys)
            {
                // Splitting on the prefix with RemoveEmptyEntries strips it: __meter_Probe1 gives
                // Probe1, while a bare __meter_ key gives an empty array and so an empty header
                // cell.
                string[] nameParts = item.Split(new string[] { "__meter_" }, StringSplitOptions.RemoveEmptyEntries);
                sb.Append((nameParts.Length >= 1 ? nameParts[0] : "") + _delimiter);
            }
            foreach (string item in userDefinedKeys)
            {
                // User-defined headers keep their user_defined_ prefix, unlike meter headers.
                sb.Append(item + _delimiter);
            }
            sb.AppendLine();

            // Data
            foreach (string sourceFile in sourceValues.Keys)
            {
                Dictionary<string, string> currentRow = sourceValues[sourceFile];

                // Rebuilt for each row so values from one file never carry over into the next.
                Dictionary<string, string> meterValues = new Dictionary<string, string>();
                Dictionary<string, string> userDefinedValues = new Dictionary<string, string>();

                foreach (string key in meterKeys)
                {
                    // Initialize to empty value, make row work if no meter data
                    meterValues[key] = "";
                }

                // Preset headers
                foreach (string key in presetKeys)
                {
                    // TryGetValue sets value to null when the key is absent, and null concatenates
                    // as an empty string, so a missing preset marker becomes an empty cell rather
                    // than shifting the columns.
                    string value = String.Empty;
                    currentRow.TryGetValue(key, out value);
                    sb.Append(value + _delimiter);
                }

                // Optional headers
                // Create sorted list of measurements/user-defined by type
                foreach (string key in currentRow.Keys)
                {
                    // Only keys with the two prefixes are copied here; preset values were already
                    // written above.
                    if (key.StartsWith("__meter_"))
                    {
                        string[] nameParts = key.Split(new string[] { "__meter_" }, StringSplitOptions.RemoveEmptyEntries);
                        string meterType = nameParts.Length >= 1 ? nameParts[0] : "";
                        string tempValue = String.Empty;
                        if (currentRow.TryGetValue(key, out tempValue))
                            meterValues[key] = tempValue;
                    }

                    if (key.StartsWith("user_defined_"))
                    {
                        string tempValue = String.Empty;
                        if (currentRow.TryGetValue(key, out tempValue))
                            userDefinedValues[key] = tempValue;
                    }
                }
                
                // Optional Headers in specific header order
                foreach (string key in meterKeys)
                {
                    string tempValue = String.Empty;
                    // Every meter key was seeded with an empty string above, so this lookup always
                    // succeeds and each row gets one cell per meter column.
                    if (meterValues.TryGetValue(key, out tempValue))
                        sb.Append(meterValues[key] + _delimiter);
                }
                foreach (string key in userDefinedKeys)
                {
                    string tempValue = String.Empty;
                    // User-defined values are not seeded; a missing key leaves tempValue null,
                    // which appends as an empty cell and keeps the columns aligned.
                    userDefinedValues.TryGetValue(key, out tempValue);
                    sb.Append(tempValue + _delimiter);
                }

                sb.AppendLine();
            }

            return sb.ToString();
        }

        /// <summary>
        /// Returns an empty string for a missing temperature, otherwise one decimal place in the
        /// current culture: 23.46 becomes 23.5, or 23,5 where the decimal separator is a comma.
        /// </summary>
        private string FormatTemperatureData(double? temperature)
        {
            string strFormattedTemp = string.Empty;
            CultureInfo culture = System.Globalization.CultureInfo.CurrentCulture;
            if (temperature != null)
                strFormattedTemp += temperature.Value.ToString("F1", culture);
            return strFormattedTemp;
        }

        /// <summary>
        /// Builds one CSV row for a loaded image, using the key conventions FlattenData reads:
        /// preset names, __meter_ plus a device string, or user_defined_ plus a marker name and a
        /// suffix. A marker that is absent adds no key, and FlattenData renders the missing key as
        /// an empty cell.
        /// </summary>
        private Dictionary<string, string> ExtractStatistics(string srcFilename, IRImg img)
        {
            // Generate output objects
            Dictionary<string, string> measurements = new Dictionary<string, string>();

            // Holds whatever path the caller passes; the worker passes the full path, not the bare
            // name.
            measurements["SourceFilename"] = srcFilename;
            measurements["CameraSerialNumber"] = img.CameraInfo.SerialNumber;
            measurements["CaptureTimestamp"] = img.Timestamp.ToString();

            MarkersCollection markers = img.Markers;

            // Presets / Standard Markers
            IR_MARKER_TYPE[] markerTypes = { IR_MARKER_TYPE.STD_CENTER_POINT, IR_MARKER_TYPE.STD_COLDEST_POINT, IR_MARKER_TYPE.STD_HOTTEST_POINT, IR_MARKER_TYPE.STD_CENTER_BOX };
            foreach (IR_MARKER_TYPE markerType in markerTypes)
            {
                // A standard marker missing from the image is skipped, which leaves its columns
                // empty.
                IRMarker spot = markers.GetStdMarker(markerType);
                // The cast to object forces a reference comparison, bypassing any == operator the
                // marker type may overload.
                if ((object)spot == null)
                    continue;

                // Holds the average of whichever standard marker is current, so it feeds the three
                // point columns and CenterboxAvgTemp alike.
                double? centerpointTemperature = spot.GetAvgTemp(_unitsToShow);
                switch (markerType)
                {
                    case IR_MARKER_TYPE.STD_CENTER_POINT:
                        measurements["CenterpointTemp"] = FormatTemperatureData(centerpointTemperature);
                        break;
                    case IR_MARKER_TYPE.STD_COLDEST_POINT:
                        measurements["ColdpointTemp"] = FormatTemperatureData(centerpointTemperature);
                        break;
                    case IR_MARKER_TYPE.STD_HOTTEST_POINT:
                        measurements["HotpointTemp"] = FormatTemperatureData(centerpointTemperature);
                        break;
                    // Only the box marker also reports a minimum and a maximum, so it fills three
                    // columns.
                    case IR_MARKER_TYPE.STD_CENTER_BOX:
                        // Calculate min/max
                        double? minimaTemperature = spot.GetMinTemp(_unitsToShow);
                        double? maximaTemperature = spot.GetMaxTemp(_unitsToShow);

                        measurements["CenterboxAvgTemp"] = FormatTemperatureData(centerpointTemperature);
                        measurements["CenterboxMinTemp"] = FormatTemperatureData(minimaTemperature);
                        measurements["CenterboxMaxTemp"] = FormatTemperatureData(maximaTemperature);

                        break;
                }
            }


            // Optional meter data
            ISelmetraWirelessMeterData selmetraWirelessMeterData = img.MeterData;

            // Meter data is optional; without it this image adds no __meter_ keys.
            if (selmetraWirelessMeterData != null)
            {
                //Determine whether ALOhA or OCA to use correct indexing
                //  ALOHA indexes start at 0 
                //  OCA indexes start at 1
                int deviceIndex = -1;
                SelmetraWirelessDeviceInfo[] deviceInfo = selmetraWirelessMeterData.GetDeviceInfoList();
                SelmetraWirelessMeterMeasurement[] measurements0 =
                    selmetraWirelessMeterData.GetMeasurementList(0);
                // deviceIndex is the offset from a measurement's DeviceNumber to its slot in
                // deviceInfo. It stays -1 unless measurement list 0 exists and OCASoftwareVersion
                // compares equal to "0.0.0". So DeviceNumber 2 maps to slot 1 by default, and to
                // slot 2 with the zero offset.
                if ((measurements0 != null)
                    && (img.CameraInfo.OCASoftwareVersion.CompareTo("0.0.0") == 0))
                {
                    deviceIndex = 0;
                }

                // A null measurement list is replaced with an empty array, so the loop does
                // nothing.
                foreach (SelmetraWirelessMeterMeasurement measurement in measurements0 ?? new SelmetraWirelessMeterMeasurement[0])
                {
                    // A measurement whose slot falls at or past the end of the device list is
                    // dropped.
                    if (deviceInfo.Length > measurement.DeviceNumber + deviceIndex)
                    {
                        SelmetraWirelessDeviceInfo meterMeasurementDeviceInfo = deviceInfo[measurement.DeviceNumber + deviceIndex];

                        string deviceUserString = meterMeasurementDeviceInfo.DeviceUserString;
                        string deviceInfoString = meterMeasurementDeviceInfo.DeviceInfo;
                        string prettifiedMeasurementString = measurement.PrettifiedMeasurementString;

                        // The column name comes from the device's user string; two devices with
                        // the same string share one key, and the later measurement overwrites the
                        // earlier one.
                        measurements["__meter_" + deviceUserString] = prettifiedMeasurementString;
                    }
                }
            }

            // User defined
            int userDefinedMarkerCount = markers.GetUserDefinedMarkerCount();
            // Markers are read by index, and null entries are skipped.
            for (int i = 0; i < userDefinedMarkerCount; ++i)
            {
                IRMarker marker = markers.GetUserDefinedMarkerByIndex(i);
                if ((object)marker == null)
                    continue;
                double? tempUdAvgTemperature = marker.GetAvgTemp(_unitsToShow);
                double? tempMinTemperature;
                double? tempMaxTemperature;
                // The marker name becomes part of the column key, so two markers with the same
                // name and type overwrite each other's values.
                string tempName = marker.Name;

                // Point markers give one _Temp column; rectangles, ellipses and polygons give
                // _AvgTemp, _MinTemp and _MaxTemp; any other type adds nothing.
                switch (marker.Type)
                {
                    case IR_MARKER_TYPE.POINT:
                        measurements["user_defined_" + tempName + "_Temp"] = FormatTemperatureData(tempUdAvgTemperature);
                        break;
                    case IR_MARKER_TYPE.RECTANGLE:
                    case IR_MARKER_TYPE.ELLIPSE:
                    case IR_MARKER_TYPE.POLYGON:
                        tempMinTemperature = marker.GetMinTemp(_unitsToShow);
                        tempMaxTemperature = marker.GetMaxTemp(_unitsToShow);

                        measurements["user_defined_" + tempName + "_AvgTemp"] = FormatTemperatureData(tempUdAvgTemperature);
                        measurements["user_defined_" + tempName + "_MinTemp"] = FormatTemperatureData(tempMinTemperature);
                        measurements["user_defined_" + tempName + "_MaxTemp"] = FormatTemperatureData(tempMaxTemperature);
                        break;
                }                
            }
            return measurements;
        }

        /// <summary>
        /// Creates and wires a fresh worker on each click. Because the worker is new, IsBusy is
        /// false here and the branch runs. The progress dialog's Canceled event is routed to
        /// buttonCancel_Click.
        /// </summary>
        private void btnProcessIS2Files_Click(object sender, EventArgs e)
        {
            _backgroundWorker = new BackgroundWorker();
            _backgroundWorker.WorkerReportsProgress = true;
            _backgroundWorker.WorkerSupportsCancellation = true;
            _backgroundWorker.DoWork += new DoWorkEventHandler(backgroundWorker_DoWork);
            _backgroundWorker.ProgressChanged += new ProgressChangedEventHandler(backgroundWorker_ProgressChanged);
            _backgroundWorker.RunWorkerCompleted += new RunWorkerCompletedEventHandler(backgroundWorker_RunWorkerCompleted);

            if (!_backgroundWorker.IsBusy)
            {
                _dlgProgress = new IRBImportProgressDialog();
                _dlgProgress.Canceled += buttonCancel_Click;
                _dlgProgress.Show();

                // The folders are read here, on the UI thread, and handed to the worker.
                _backgroundWorker.RunWorkerAsync(new string[] { txtSourceFolder.Text, txtDestinationFolder.Text });
            }
        }

        /// <summary>
        /// Runs on a worker thread. The folders are read from the text boxes before the worker
        /// starts, and the validation methods show their own message boxes and end the work
        /// without writing the file.
        /// </summary>
        private void backgroundWorker_DoWork(object sender, DoWorkEventArgs e)
        {
            // Get BackgroundWorker object from sender.
            BackgroundWorker worker = sender as BackgroundWorker;
            // The argument order matches the array built in the click handler: source first,
            // destination second.
            string sourceFolder = ((string[])e.Argument)[0];
            string destinationFolder = ((string[])e.Argument)[1];

            // A failed check returns here, which skips both the CSV write and the closing summary;
            // RunWorkerCompleted still closes the progress dialog.
            if (!this.validateSourceFolder(sourceFolder)) return;
            if (!this.validateDestinationFolder(destinationFolder)) return;

            // Get .is2 Files
            List<string> sourceFilenameList = getSourceFilenameList(sourceFolder);

            Dictionary<string, Dictionary<string, string>> sourceStatistics = new Dictionary<string, Dictionary<string, string>>();
            
            // The output name is fixed, so each run overwrites any output.csv already in the
            // destination folder.
            string destinationFilename = destinationFolder + @"\output.csv";

            // Track the files that could not be opened
            List<string> destinationDataInUse = new List<string>();

            try
            {
                int countFilenamesProcessed = 0;
                int countFilenamesSucceeded = 0;
                // Process each filename in the source filename list
                foreach (string sourceFilename in sourceFilenameList)
                {
                    // Joins the folder and the name without doubling a trailing backslash.
                    string sourcePath = buildFullSourcePath(sourceFolder, sourceFilename);

                    IRImg img = null;

                    // Extract all the relevant values for the current file
                    // Add values to the total list to be exported to the CSV
                    IRFileExObject fileExObject = new IRFileExObject();
                    // Any exception from Load is swallowed; img then stays null, and the path goes
                    // into the failure list.
                    try
                    {
                        img = fileExObject.Load(sourcePath, 6, null, null, false) as IRImg;
                    }
                    catch 
                    {
                        // Failed to open image
                    }

                    // sourceStatistics is keyed by full path, which is unique within one folder
                    // scan.
                    if ((object)img != null)
                    {
                        // Extract image statistics
                        sourceStatistics[sourcePath] = ExtractStatistics(sourcePath, img);
                        countFilenamesSucceeded++;

                        // Forces a collection after each extracted image so memory from images
                        // already processed can be reclaimed before the next load.
                        System.GC.Collect();
                    }
                    else
                        destinationDataInUse.Add(sourcePath);

                    // Cancellation is checked after each file, so CancelAsync takes effect only
                    // after the current load and extraction finish. Breaking out still falls
                    // through to write a CSV with the files processed so far.
                    if (worker.CancellationPending == true)
                    {
                        e.Cancel = true;
                        break;
                    }
                    else
                    {
                        // Report progress
                        countFilenamesProcessed++;
                        // Example: 3 of 8 files gives 3 / 8 * 100 = 37.5, which truncates to 37.
                        int percentageComplete = (int)((double)countFilenamesProcessed / (double)sourceFilenameList.Count * 100.0);
                        string progressString = LanguageLookup.GetString("PROCESSING_IMAGE_PERCENT_1_OF_PERCENT_2");
                        // The %1 and %2 placeholders in the translated text become the processed
                        // count and the total count.
                        progressString = progressString.Replace("%1", countFilenamesProcessed.ToString());
                        progressString = progressString.Replace("%2", sourceFilenameList.Count.ToString());
                        worker.ReportProgress(percentageComplete, progressString);
                    }
                }

                // Generate CSV
                string csvText = FlattenData(sourceStatistics);

                // Write CSV
                File.WriteAllText(destinationFilename, csvText);

                // Set from the worker thread; the ReportProgress call after it fills the bar to
                // 100 with an empty message.
                DialogResult = DialogResult.OK;
                worker.ReportProgress(100, "");
            }
            catch (Exception ex)
            {
                // Any failure in the loop or the write rebuilds the file list;
                // updateListBoxOfFiles marshals that to the UI thread. Execution then continues to
                // the summary below.
                populateFilenameList(sourceFolder);
            }

            // Feedback Errors
            string errIS2Opening = string.Empty;
            // The summary lists only files that failed to load, and reports completion whenever
            // there were none, including after a cancel.
            if (destinationDataInUse.Count == 0)
            {
                errIS2Opening = LanguageLookup.GetString("EXPORT_COMPLETED");
            }
            else
            {
                errIS2Opening = LanguageLookup.GetString("MESSAGE_COULD_NOT_OPEN_THE_FOLLOWING_FILE_S");
                errIS2Opening += "\n";
                foreach (string error in destinationDataInUse)
                {
                    errIS2Opening += "\t" + error + "\n";
                }
            }
            // Shown from the worker thread, with no owner window.
            MessageBox.Show(errIS2Opening);
        }

        /// <summary>
        /// Raised on the thread that started the worker, the UI thread here, so the dialog can be
        /// updated directly.
        /// </summary>
        private void backgroundWorker_ProgressChanged(object sender, ProgressChangedEventArgs e)
        {
            _dlgProgress.Text = LanguageLookup.GetString("PROGRESS") + " " + e.ProgressPercentage.ToString() + "%";
            _dlgProgress.ProgressMessage = e.UserState as string;
            _dlgProgress.ProgressValue = e.ProgressPercentage;
        }

        /// <summary>
        /// Runs after every exit from DoWork, including the validation returns and cancellation.
        /// </summary>
        private void backgroundWorker_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            _dlgProgress.Close();
        }

        /// <summary>
        /// The click handler always enables WorkerSupportsCancellation. CancelAsync only sets
        /// CancellationPending, and the worker stops at its next check. This closes the progress
        /// dialog at once, and RunWorkerCompleted closes it again later.
        /// </summary>
        private void buttonCancel_Click(object sender, EventArgs e)
        {
            if (_backgroundWorker.WorkerSupportsCancellation)
            {
                // Cancel the asynchronous operation.
                _backgroundWorker.CancelAsync();
                _dlgProgress.Close();
            }
        }

        /// <summary>
        /// Example: C:\data with a.is2 gives C:\data\a.is2, and C:\data\ gives the same path
        /// without a doubled separator.
        /// </summary>
        private string buildFullSourcePath(string folder, string filename)
        {
            string returnString;
            if (folder.EndsWith(@"\"))
                returnString = folder + filename;
            else
                returnString = folder + Path.DirectorySeparatorChar + filename;
            return returnString;
        }

        /// <summary>
        /// Shows a translated message and returns false for an empty or missing folder; returns
        /// true otherwise.
        /// </summary>
        private bool validateSourceFolder(string folderName)
        {
            if ((folderName == null) || (folderName.Length <= 0))
            {
                System.Windows.Forms.MessageBox.Show(LanguageLookup.GetString("SOURCE_FOLDER_CAN_NOT_BE_BLANK"));
                return false;
            }

            DirectoryInfo directory = new DirectoryInfo(folderName);

            if (!directory.Exists)
            {
                System.Windows.Forms.MessageBox.Show(LanguageLookup.GetString("SOURCE_FOLDER_MUST_EXIST"));
                return false;
            }
            return true;
        }

        private bool validateDestinationFolder(string folderName)
        {
            if ((folderName == null) || (folderName.Length <= 0))
            {
                System.Windows.Forms.MessageBox.Show(LanguageLookup.GetString("DESTINATION_FOLDER_CAN_NOT_BE_BLANK"));
                return false;
            }

            DirectoryInfo directory = new DirectoryInfo(folderName);

            if (!directory.Exists)
            {
                System.Windows.Forms.MessageBox.Show(LanguageLookup.GetString("DESTINATION_FOLDER_MUST_EXIST"));
                return false;
            }

            bool hasWritePermissions = HasWritePermission(folderName);

            // The folder fails if its read-only attribute is set or if the ACL check finds no
            // write grant for the current user.
            if (((directory.Attributes & FileAttributes.ReadOnly) == FileAttributes.ReadOnly) || !hasWritePermissions)
            {
                System.Windows.Forms.MessageBox.Show(LanguageLookup.GetString("DESTINATION_FOLDER_MUST_NOT_BE_READ_ONLY"));
                return false;
            }
            return true;
        }

        /// <summary>
        /// Walks the explicit and inherited access rules for the path and keeps only those that
        /// carry a Write right and name the current user or one of the user's groups. A matching
        /// Deny returns false at once, wherever it appears. A matching Allow sets result, but the
        /// loop goes on so a later Deny still wins. With no matching Allow the answer is false.
        /// </summary>
        private bool HasWritePermission(string FilePath)
        {
            try
            {
                FileSystemSecurity security;
                if (File.Exists(FilePath))
                {
                    security = File.GetAccessControl(FilePath);
                }
                else
                {
                    // An existing folder is judged by its own rules; any other path by the rules
                    // of its parent directory.
                    security = Directory.Exists(FilePath)
                        ? Directory.GetAccessControl(FilePath)
                        : Directory.GetAccessControl(Path.GetDirectoryName(FilePath));
                }
                // Rules are translated to account names; identities that cannot be translated stay
                // as SID strings, which the S-1- branch below handles.
                var rules = security.GetAccessRules(true, true, typeof(NTAccount));

                var currentuser = new WindowsPrincipal(WindowsIdentity.GetCurrent());
                bool result = false;
                foreach (FileSystemAccessRule rule in rules)
                {
                    // FileSystemRights.Write combines several write bits, so a rule granting any
                    // one of them counts.
                    if ((rule.FileSystemRights & FileSystemRights.Write) == 0)
                    {
                        continue;
                    }

                    if (rule.IdentityReference.Value.StartsWith("S-1-"))
                    {
                        var sid = new SecurityIdentifier(rule.IdentityReference.Value);
                        if (!currentuser.IsInRole(sid))
                        {
                            continue;
                        }
                    }
                    else
                    {
                        if (!currentuser.IsInRole(rule.IdentityReference.Value))
                        {
                            continue;
                        }
                    }

                    if (rule.AccessControlType == AccessControlType.Deny)
                        return false;
                    if (rule.AccessControlType == AccessControlType.Allow)
                        result = true;
                }
                return result;
            }
            catch (PlatformNotSupportedException)
            {
                // No access control lists on this platform (Mono): the read-only attribute the caller checks decides.
                return true;
            }
            catch
            {
                // Any other failure, such as being refused permission to read the ACL, counts as
                // not writable.
                return false;
            }
        }

        /// <summary>
        /// A missing file passes; an existing file passes only if its read-only flag is clear.
        /// </summary>
        private bool validateDestinationFileAccess(string fullDestinationPath)
        {

            if (File.Exists(fullDestinationPath))
            {
                FileInfo fileInfo = new FileInfo(fullDestinationPath);
                if (fileInfo.IsReadOnly)
                {
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// Changes the flag only when the file exists and its current flag differs from the
        /// requested value.
        /// </summary>
        private void setFileReadOnly(string fullPath, bool readOnly)
        {
            try
            {
                FileInfo fileInfo = new FileInfo(fullPath);
                if (fileInfo.Exists)
                {
                    if (fileInfo.IsReadOnly != readOnly)
                    {
                        fileInfo.IsReadOnly = readOnly;
                    }
                }
            }
            catch (Exception ex)
            {
                // Ignore any failure to set file to read-only
            }            
        }
    }
}
