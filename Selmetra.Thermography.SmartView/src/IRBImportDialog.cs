/*
 * A Windows Forms dialog that lists the .irb files in a chosen source folder and converts them one
 * by one into files with an .is2 extension in a destination folder, using a BackgroundWorker and a
 * separate progress window. Typing or browsing a source folder rescans it, and the import button
 * is enabled only when at least one file is found. The import click copies the folder boxes and
 * the checkbox into fields before starting the worker. DoWork validates both folders and any
 * existing target files, imports each file through ImageLoader.ImportIRBFile, reports progress and
 * sets DialogResult to OK after the loop. When the open checkbox is set, the resulting destination
 * paths are collected and exposed through ImportedFileNames.
 */
using System;
using System.IO;
using System.Text;
using System.Data;
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;
using Selmetra.Thermography.IRAccess;
using Selmetra.Thermography.IRAccess.Language;

using Selmetra.Thermography.SmartView.Components;
using System.Collections.Generic;
using System.Security.Principal;
using System.Security.AccessControl;
using Selmetra.Thermography.SmartView.Sources;
using System.ComponentModel.Design;

namespace Selmetra.Thermography.SmartView
{
    public class IRBImportDialog : System.Windows.Forms.Form
    {
        #region Class Data Members
        /// <summary>
        /// Destination paths from the last run. It is cleared only after all three validations pass
        /// and is filled only when the open checkbox was set at click time. A path is added for
        /// each file whether or not ImportIRBFile returned true.
        /// </summary>
        private List<string> _importedFileNamesList = new List<string>();
        #endregion

        #region Designer Data Members
        private System.ComponentModel.IContainer components = null;
        private System.Windows.Forms.Button btnCancel;
        private System.Windows.Forms.Button btnImportIRBFiles;
        private System.Windows.Forms.Label lblIRBFilesToBeImported;
        private System.Windows.Forms.Label lblSelectIRBFileSourceFolder;
        private System.Windows.Forms.Label lblSelectConvertedIS2FileDestinationFolder;
        private System.Windows.Forms.ListBox listIRBFilesToBeImported;
        private System.Windows.Forms.TextBox txtSourceFolder;
        private System.Windows.Forms.TextBox txtDestinationFolder;
        private System.Windows.Forms.Button btnBrowseSourceFolder;
        private System.Windows.Forms.Button btnBrowseDestinaionFolder;
        private System.Windows.Forms.CheckBox checkBoxOpenConvertedIS2Files;
        #endregion

        #region Class Properties
        public string[] ImportedFileNames 
        {
            // ToArray returns a new array, so callers cannot change the internal list through it.
            get { return _importedFileNamesList.ToArray(); }
        }
        public string IrbImageSourceFolder
        {
            // Setting this changes the text box, which raises TextChanged and rescans the new
            // folder. The destination folder is not updated with it.
            get { return txtSourceFolder.Text; }
            set { txtSourceFolder.Text = value; }
        }
        public string ConvertedIrbImageDestinationFolder
        {
            get { return txtDestinationFolder.Text; }
            set { txtDestinationFolder.Text = value; }
        }
        public bool OpenConvertedIRBFileFlag
        {
            // Read only at the import click; changing it during a run has no effect on that run.
            get { return checkBoxOpenConvertedIS2Files.Checked; }
            set { checkBoxOpenConvertedIS2Files.Checked = value; }
        }
        #endregion

        #region Class construction and destruction
        public IRBImportDialog()
        {
            // InitializeComponent must run first because UpdateTranslations writes to the controls
            // it creates.
            InitializeComponent();
            UpdateTranslations();

            txtSourceFolder.Text = "";
            btnBrowseSourceFolder.Enabled = true;
            // An empty folder yields an empty list, so the import button starts disabled.
            populateFilenameList(txtSourceFolder.Text);

            // Both boxes are empty here, so the destination starts empty as well.
            txtDestinationFolder.Text = txtSourceFolder.Text;
            txtDestinationFolder.Enabled = true;
            btnBrowseDestinaionFolder.Enabled = true;


            checkBoxOpenConvertedIS2Files.Checked = false;
        }

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
        protected override void Dispose(bool disposing)
        {
            // components stays null unless the designer adds container-owned components, so the
            // null check is required.
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }
        #endregion

        #region Windows Form Designer generated code
        /// <summary>
        /// The Text values set here are replaced by UpdateTranslations in the constructor.
        /// btnCancel carries DialogResult.Cancel and is the form's CancelButton, so Escape or
        /// Cancel closes the form with Cancel. The import button has no DialogResult; OK is set
        /// only by DoWork.
        /// </summary>
        private void InitializeComponent()
        {
            this.btnCancel = new System.Windows.Forms.Button();
            this.btnImportIRBFiles = new System.Windows.Forms.Button();
            this.lblIRBFilesToBeImported = new System.Windows.Forms.Label();
            this.lblSelectIRBFileSourceFolder = new System.Windows.Forms.Label();
            this.lblSelectConvertedIS2FileDestinationFolder = new System.Windows.Forms.Label();
            this.listIRBFilesToBeImported = new System.Windows.Forms.ListBox();
            this.txtSourceFolder = new System.Windows.Forms.TextBox();
            this.txtDestinationFolder = new System.Windows.Forms.TextBox();
            this.btnBrowseSourceFolder = new System.Windows.Forms.Button();
            this.btnBrowseDestinaionFolder = new System.Windows.Forms.Button();
            this.checkBoxOpenConvertedIS2Files = new System.Windows.Forms.CheckBox();
            this.SuspendLayout();
            // 
            // btnCancel
            // 
            this.btnCancel.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.btnCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.btnCancel.Location = new System.Drawing.Point(750, 376);
            this.btnCancel.Name = "btnCancel";
            this.btnCancel.Size = new System.Drawing.Size(127, 53);
            this.btnCancel.TabIndex = 0;
            this.btnCancel.Text = "Cancel";
            this.btnCancel.UseVisualStyleBackColor = true;
            // 
            // btnImportIRBFiles
            // 
            this.btnImportIRBFiles.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.btnImportIRBFiles.Location = new System.Drawing.Point(617, 376);
            this.btnImportIRBFiles.Name = "btnImportIRBFiles";
            this.btnImportIRBFiles.Size = new System.Drawing.Size(127, 53);
            this.btnImportIRBFiles.TabIndex = 1;
            this.btnImportIRBFiles.Text = "Import IRB Files";
            this.btnImportIRBFiles.UseVisualStyleBackColor = true;
            this.btnImportIRBFiles.Click += new System.EventHandler(this.btnImportIRBFiles_Click);
            // 
            // lblIRBFilesToBeImported
            // 
            this.lblIRBFilesToBeImported.AutoSize = true;
            this.lblIRBFilesToBeImported.Location = new System.Drawing.Point(12, 21);
            this.lblIRBFilesToBeImported.Name = "lblIRBFilesToBeImported";
            this.lblIRBFilesToBeImported.Size = new System.Drawing.Size(128, 13);
            this.lblIRBFilesToBeImported.TabIndex = 2;
            this.lblIRBFilesToBeImported.Text = "IRB Files To Be Imported:";
            // 
            // lblSelectIRBFileSourceFolder
            // 
            this.lblSelectIRBFileSourceFolder.AutoSize = true;
            this.lblSelectIRBFileSourceFolder.Location = new System.Drawing.Point(302, 21);
            this.lblSelectIRBFileSourceFolder.Name = "lblSelectIRBFileSourceFolder";
            this.lblSelectIRBFileSourceFolder.Size = new System.Drawing.Size(149, 13);
            this.lblSelectIRBFileSourceFolder.TabIndex = 3;
            this.lblSelectIRBFileSourceFolder.Text = "Select IRB File Source Folder:";
            // 
            // lblSelectConvertedIS2FileDestinationFolder
            // 
            this.lblSelectConvertedIS2FileDestinationFolder.AutoSize = true;
            this.lblSelectConvertedIS2FileDestinationFolder.Location = new System.Drawing.Point(302, 130);
            this.lblSelectConvertedIS2FileDestinationFolder.Name = "lblSelectConvertedIS2FileDestinationFolder";
            this.lblSelectConvertedIS2FileDestinationFolder.Size = new System.Drawing.Size(218, 13);
            this.lblSelectConvertedIS2FileDestinationFolder.TabIndex = 4;
            this.lblSelectConvertedIS2FileDestinationFolder.Text = "Select Converted IS2 File Destination Folder:";
            // 
            // listIRBFilesToBeImported
            // 
            this.listIRBFilesToBeImported.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) | System.Windows.Forms.AnchorStyles.Left)));
            this.listIRBFilesToBeImported.FormattingEnabled = true;
            this.listIRBFilesToBeImported.Location = new System.Drawing.Point(15, 46);
            this.listIRBFilesToBeImported.Name = "listIRBFilesToBeImported";
            this.listIRBFilesToBeImported.Size = new System.Drawing.Size(259, 368);
            this.listIRBFilesToBeImported.TabIndex = 5;
            // 
            // txtSourceFolder
            // 
            this.txtSourceFolder.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) | System.Windows.Forms.AnchorStyles.Right)));
            this.txtSourceFolder.Location = new System.Drawing.Point(333, 59);
            this.txtSourceFolder.Name = "txtSourceFolder";
            this.txtSourceFolder.Size = new System.Drawing.Size(446, 20);
            this.txtSourceFolder.TabIndex = 6;
            this.txtSourceFolder.TextChanged += new System.EventHandler(this.txtSourceFolder_TextChanged);
            // 
            // txtDestinationFolder
            // 
            this.txtDestinationFolder.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) | System.Windows.Forms.AnchorStyles.Right)));
            this.txtDestinationFolder.Location = new System.Drawing.Point(333, 167);
            this.txtDestinationFolder.Name = "txtDestinationFolder";
            this.txtDestinationFolder.Size = new System.Drawing.Size(446, 20);
            this.txtDestinationFolder.TabIndex = 7;
            // 
            // btnBrowseSourceFolder
            // 
            this.btnBrowseSourceFolder.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.btnBrowseSourceFolder.Location = new System.Drawing.Point(802, 57);
            this.btnBrowseSourceFolder.Name = "btnBrowseSourceFolder";
            this.btnBrowseSourceFolder.Size = new System.Drawing.Size(75, 23);
            this.btnBrowseSourceFolder.TabIndex = 8;
            this.btnBrowseSourceFolder.Text = "Browse...";
            this.btnBrowseSourceFolder.UseVisualStyleBackColor = true;
            this.btnBrowseSourceFolder.Click += new System.EventHandler(this.btnBrowseSourceFolder_Click);
            // 
            // btnBrowseDestinaionFolder
            // 
            this.btnBrowseDestinaionFolder.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.btnBrowseDestinaionFolder.Location = new System.Drawing.Point(802, 167);
            this.btnBrowseDestinaionFolder.Name = "btnBrowseDestinaionFolder";
            this.btnBrowseDestinaionFolder.Size = new System.Drawing.Size(75, 23);
            this.btnBrowseDestinaionFolder.TabIndex = 9;
            this.btnBrowseDestinaionFolder.Text = "Browse...";
            this.btnBrowseDestinaionFolder.UseVisualStyleBackColor = true;
            this.btnBrowseDestinaionFolder.Click += new System.EventHandler(this.btnBrowseDestinaionFolder_Click);
            // 
            // checkBoxOpenConvertedIS2Files
            // 
            this.checkBoxOpenConvertedIS2Files.AutoSize = true;
            this.checkBoxOpenConvertedIS2Files.Location = new System.Drawing.Point(333, 212);
            this.checkBoxOpenConvertedIS2Files.Name = "checkBoxOpenConvertedIS2Files";
            this.checkBoxOpenConvertedIS2Files.Size = new System.Drawing.Size(184, 17);
            this.checkBoxOpenConvertedIS2Files.TabIndex = 10;
            this.checkBoxOpenConvertedIS2Files.Text = "Open IS2 Image Files After Import";
            this.checkBoxOpenConvertedIS2Files.UseVisualStyleBackColor = true;
            // 
            // IRBImportDialog
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.CancelButton = this.btnCancel;
            this.ClientSize = new System.Drawing.Size(889, 441);
            this.Controls.Add(this.checkBoxOpenConvertedIS2Files);
            this.Controls.Add(this.btnBrowseDestinaionFolder);
            this.Controls.Add(this.btnBrowseSourceFolder);
            this.Controls.Add(this.txtDestinationFolder);
            this.Controls.Add(this.txtSourceFolder);
            this.Controls.Add(this.listIRBFilesToBeImported);
            this.Controls.Add(this.lblSelectConvertedIS2FileDestinationFolder);
            this.Controls.Add(this.lblSelectIRBFileSourceFolder);
            this.Controls.Add(this.lblIRBFilesToBeImported);
            this.Controls.Add(this.btnImportIRBFiles);
            this.Controls.Add(this.btnCancel);
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "IRBImportDialog";
            this.Text = "Import IRB File(s)";
            this.ResumeLayout(false);
            this.PerformLayout();
        }
        #endregion

        #region Class functions
        //*****************************************************************
        /// <summary>
        /// Update the displayed text after language refresh.
        /// </summary>
        //*****************************************************************
        private void UpdateTranslations()
        {
            // The title and the import button use the same key, IMPORT_IRB_FILES.
            Text = LanguageLookup.GetString("IMPORT_IRB_FILES");
            lblIRBFilesToBeImported.Text = LanguageLookup.GetString("IRB_FILES_TO_BE_IMPORTED_COLON");
            lblSelectIRBFileSourceFolder.Text = LanguageLookup.GetString("SELECT_IRB_FILE_SOURCE_FOLDER_COLON");
            lblSelectConvertedIS2FileDestinationFolder.Text = LanguageLookup.GetString("SELECT_CONVERTED_IS2_FILE_DESTINATION_FOLDER_COLON");
            btnBrowseSourceFolder.Text = LanguageLookup.GetString("BROWSE_ELL");
            btnBrowseDestinaionFolder.Text = LanguageLookup.GetString("BROWSE_ELL");
            btnImportIRBFiles.Text = LanguageLookup.GetString("IMPORT_IRB_FILES");
            btnCancel.Text = LanguageLookup.GetString("CANCEL");
            checkBoxOpenConvertedIS2Files.Text = LanguageLookup.GetString("OPEN_IS2_IMAGE_FILES_AFTER_IMPORT");
        }

        private void populateFilenameList(string sourceFolder)
        {
            // Items are cleared first so that a rescan replaces the list rather than appending to
            // it.
            listIRBFilesToBeImported.Items.Clear();
            foreach (string reportTemplateFilename in getReportTemplateFilenameList(sourceFolder))
            {
                listIRBFilesToBeImported.Items.Add(reportTemplateFilename);
            }
            // For example, a folder holding a.irb and b.IRB gives two items and enables import; a
            // blank, missing or unreadable folder gives none and disables it.
            if (listIRBFilesToBeImported.Items.Count > 0)
            {
                btnImportIRBFiles.Enabled = true;
            }
            else
            {
                btnImportIRBFiles.Enabled = false;
            }
        }

        /// <summary>
        /// Returns bare file names, not full paths; callers join them with a folder themselves.
        /// Null or empty input returns an empty list.
        /// </summary>
        private List<string> getReportTemplateFilenameList(string sourceFolder)
        {
            List<string> reportTemplateFilenameList = new List<string>();
            try
            {
                if (!string.IsNullOrEmpty(sourceFolder))
                {
                    DirectoryInfo folderInfo = new DirectoryInfo(sourceFolder);
                    if (folderInfo.Exists)
                    {
                        Array templateFileInfoArray = folderInfo.GetFiles("*.irb");
                        foreach (FileInfo templateFileInfo in templateFileInfoArray)
                        {
                            // GetFiles("*.irb") can also match longer extensions such as ".irbx"
                            // through 8.3 short names, so the suffix is checked again; ToUpperInvariant
                            // makes the check case-insensitive.
                            if (templateFileInfo.Name.ToUpperInvariant().EndsWith(".IRB"))
                            {
                                reportTemplateFilenameList.Add(templateFileInfo.Name);
                            }
                        }
                    }
                }
            }
            catch
            { }
            return reportTemplateFilenameList;
        }
        #endregion

        #region Event handlers
        //*****************************************************************
        /// <summary>
        /// Refresh the file list when the Source folder changes
        /// </summary>
        //*****************************************************************
        private void txtSourceFolder_TextChanged(object sender, EventArgs e)
        {
            // Raised on every text change, including each keystroke, so the folder is rescanned
            // each time.
            populateFilenameList(txtSourceFolder.Text);
        }

        //*****************************************************************
        /// <summary>
        /// Launch Browse For Folder dialog to select IRB Source Folder
        /// </summary>
        //*****************************************************************
        private void btnBrowseSourceFolder_Click(object sender, EventArgs e)
        {
            FolderSelectDialog folderSelectDialog = new FolderSelectDialog();
            folderSelectDialog.InitialDirectory = txtSourceFolder.Text;
            folderSelectDialog.Title = LanguageLookup.GetString("SELECT_IRB_FILE_SOURCE_FOLDER_COLON");
            // Only a true result is accepted; false or null leaves the box unchanged.
            bool? dialogResult = folderSelectDialog.ShowDialog(IntPtr.Zero);
            if (dialogResult == true)
            {
                txtSourceFolder.Text = folderSelectDialog.FileName;
                // Setting Text raises TextChanged only when the value differs, so this explicit
                // call also rescans when the same folder is picked again.
                populateFilenameList(txtSourceFolder.Text);
            }
        }

        //*****************************************************************
        /// <summary>
        /// Launch Browse For Folder dialog to select IRB Destination Folder
        /// </summary>
        //*****************************************************************
        private void btnBrowseDestinaionFolder_Click(object sender, EventArgs e)
        {
            FolderSelectDialog folderSelectDialog = new FolderSelectDialog();
            folderSelectDialog.InitialDirectory = txtDestinationFolder.Text;
            folderSelectDialog.Title = LanguageLookup.GetString("SELECT_CONVERTED_IS2_FILE_DESTINATION_FOLDER_COLON");
            bool? dialogResult = folderSelectDialog.ShowDialog(IntPtr.Zero);
            if (dialogResult == true)
            {
                // The destination does not affect the file list, so no rescan is needed here.
                txtDestinationFolder.Text = folderSelectDialog.FileName;
            }
        }

        //*****************************************************************
        /// <summary>
        /// Import the IRB files in the background with a progress dialog
        /// </summary>
        //*****************************************************************
        private void btnImportIRBFiles_Click(object sender, EventArgs e)
        {
            // A click while a run is going is ignored; otherwise a new worker is built, so IsBusy
            // below is always false for it.
            if (_backgroundWorker != null && _backgroundWorker.IsBusy) { return; }
            _backgroundWorker = new System.ComponentModel.BackgroundWorker();
            _backgroundWorker.WorkerReportsProgress = true;
            _backgroundWorker.WorkerSupportsCancellation = true;
            _backgroundWorker.DoWork += new System.ComponentModel.DoWorkEventHandler(backgroundWorker_DoWork);
            _backgroundWorker.ProgressChanged += new System.ComponentModel.ProgressChangedEventHandler(backgroundWorker_ProgressChanged);
            _backgroundWorker.RunWorkerCompleted += new System.ComponentModel.RunWorkerCompletedEventHandler(backgroundWorker_RunWorkerCompleted);
            if (!(_backgroundWorker.IsBusy))
            {
                // The progress window is shown modelessly; its Canceled event is routed to
                // buttonCancel_Click to stop the worker.
                _dlgProgress = new IRBImportProgressDialog();
                _dlgProgress.Canceled += buttonCancel_Click;
                _dlgProgress.Show();
                // These values are copied on the UI thread before RunWorkerAsync, because DoWork
                // reads only these fields and never the controls.
                _sourceFolder = txtSourceFolder.Text;
                _destinationFolder = txtDestinationFolder.Text;
                _openConvertedFiles = checkBoxOpenConvertedIS2Files.Checked;
                _backgroundWorker.RunWorkerAsync();
            }
         }

        /// <summary>
        /// Replaced on each new run; buttonCancel_Click and DoWork both go through this field.
        /// </summary>
        private BackgroundWorker _backgroundWorker;
        /// <summary>
        /// A new progress window is created per run and closed either by cancel or by
        /// RunWorkerCompleted.
        /// </summary>
        private IRBImportProgressDialog _dlgProgress;
        private string _sourceFolder;
        private string _destinationFolder;
        private bool _openConvertedFiles;

        /// <summary>
        /// Runs on a worker thread; uses the folder and checkbox values taken at the click and shows message boxes.
        /// Validation failures return quietly after their message, leaving DialogResult unchanged.
        /// </summary>
        private void backgroundWorker_DoWork(object sender, System.ComponentModel.DoWorkEventArgs e)
        {
            // The sender is the worker that raised DoWork and is used for progress reporting.
            BackgroundWorker worker = sender as BackgroundWorker;
            // The checks run in order: source folder, destination folder, then existing target
            // files. The first failure shows its message and ends the run.
            if (!validateSourceFolder(_sourceFolder)) { return; }
            if (!validateDestinationFolder(_destinationFolder)) { return; }
            if (!validateDestinationFiles()) { return; }

            // The folder is scanned again here, so the files imported can differ from those shown
            // in the list box if the folder changed.
            List<string> IRBFileNameList = getReportTemplateFilenameList(_sourceFolder);
            _importedFileNamesList.Clear();
            try
            {
                int numFilesImported = 0;
                int progressCount = 0;
                foreach (string fileName in IRBFileNameList)
                {
                    string fullSourcePath = buildFullSourcePath(_sourceFolder, fileName);
                    string fullDestinationPath = buildFullDestinationPath(_destinationFolder, fileName);
                    // The destination path is passed by reference, so whatever path the call
                    // leaves in it is the one recorded below. A false result is not counted but
                    // does not stop the loop.
                    if (ImageLoader.ImportIRBFile(fullSourcePath, ref fullDestinationPath, null, true))
                    {
                        numFilesImported++;
                        // Forces a full garbage collection after each successful file, before the
                        // next one is processed.
                        GC.Collect();
                    }
                    if (_openConvertedFiles)
                    {
                        _importedFileNamesList.Add(fullDestinationPath);
                    }

                    // Cancellation is checked only after a file is done, so a file in progress
                    // always finishes and is recorded before the loop stops.
                    if (this._backgroundWorker.CancellationPending)
                    {
                        // After break, the count message and DialogResult OK below still run.
                        e.Cancel = true;
                        break;
                    }

                    progressCount++;
                    // For three files, this gives 1/3 = 0.333, then 0.667, then 1.0; the cast to
                    // int truncates these to 33, 66 and 100. An empty list never enters the loop,
                    // so there is no division by zero.
                    double progressRatio = (double)progressCount / (double)IRBFileNameList.Count;
                    int progress = (int)(progressRatio * 100);
                    string progressMessage = LanguageLookup.GetString("PROCESSING_IMAGE_PERCENT_1_OF_PERCENT_2");
                    // The placeholders are replaced with the current index and the total, giving
                    // for example 2 and 3.
                    progressMessage = progressMessage.Replace("%1", progressCount.ToString());
                    progressMessage = progressMessage.Replace("%2", IRBFileNameList.Count.ToString());
                    worker.ReportProgress(progress, progressMessage);
                }
                // Counts only files whose import returned true. With no files, this reports 0.
                System.Windows.Forms.MessageBox.Show(numFilesImported.ToString() + " " + LanguageLookup.GetString("IRB_FILES_IMPORTED_SUCCESSFULLY"));
                this.DialogResult = DialogResult.OK;
            }
            catch (Exception)
            {
                // An exception from any file ends the rest of the run; files already converted
                // stay, and DialogResult is left as it was.
                System.Windows.Forms.MessageBox.Show(LanguageLookup.GetString("UNABLE_TO_IMPORT_IRB_FILE"));
                populateFilenameList(_sourceFolder);
            }
        }

        private void backgroundWorker_ProgressChanged(object sender, ProgressChangedEventArgs e)
        {
            // BackgroundWorker raises this on the thread that started it, here the UI thread of
            // the click, so the progress window can be updated directly. The title then reads, for
            // example, Progress 66%.
            _dlgProgress.Text = LanguageLookup.GetString("PROGRESS") + " " + e.ProgressPercentage.ToString() + "%";
            _dlgProgress.ProgressMessage = e.UserState as string;
            _dlgProgress.ProgressValue = e.ProgressPercentage;

        }
        private void backgroundWorker_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            // Runs after every DoWork exit, including validation failures, exceptions and
            // cancellation.
            _dlgProgress.Close();
        }
        private void buttonCancel_Click(object sender, EventArgs e)
        {
            // WorkerSupportsCancellation is always set to true in btnImportIRBFiles_Click, so this
            // branch is always taken.
            if (this._backgroundWorker.WorkerSupportsCancellation == true)
            {
                // Cancel the asynchronous operation.
                this._backgroundWorker.CancelAsync();
                // The window closes at once, while the worker keeps running until its next
                // cancellation check.
                _dlgProgress.Close();
            }

        }
        #endregion

        #region Class Functions
        /// <summary>
        /// For example, C:\data plus a.irb gives C:\data\a.irb, and C:\data\ plus a.irb gives the
        /// same path. Only a trailing backslash is detected. The folder must not be null; callers
        /// validate it first.
        /// </summary>
        private string buildFullSourcePath(string folder, string filename)
        {
            string sourcePath;
            if (folder.EndsWith("\\"))
            {
                sourcePath = folder + filename;
            }
            else
            {
                sourcePath = folder + Path.DirectorySeparatorChar + filename;
            }
            return sourcePath;
        }

        /// <summary>
        /// Joins the path the same way as buildFullSourcePath, then swaps the extension.
        /// </summary>
        private string buildFullDestinationPath(string folder, string filename)
        {
            string destinationPath;
            if (folder.EndsWith("\\"))
            {
                destinationPath = folder + filename;
            }
            else
            {
                destinationPath = folder + Path.DirectorySeparatorChar + filename;
            }
            // Change the extension
            destinationPath = destinationPath.Replace(".IRB", ".IS2");
            // Plain text replacement over the whole path, so ".IRB" or ".irb" in a folder name is
            // changed too; a mixed-case extension such as ".Irb" is changed below.
            destinationPath = destinationPath.Replace(".irb", ".is2");
            // For example, D:\out plus scan.Irb passes the two replacements unchanged, ends with
            // .IRB in upper case, and its last four characters become .is2, giving
            // D:\out\scan.is2.
            if (destinationPath.ToUpperInvariant().EndsWith(".IRB"))
            {
                destinationPath = destinationPath.Substring(0, destinationPath.Length - 4) + ".is2";
            }
            return destinationPath;
        }

        /// <summary>
        /// Shows the message for the first failed check and returns false; no exception is thrown
        /// for a missing folder.
        /// </summary>
        private bool validateSourceFolder(string folderName)
        {
            if (folderName == null || folderName.Length <= 0)
            {
                System.Windows.Forms.MessageBox.Show(LanguageLookup.GetString("SOURCE_FOLDER_CAN_NOT_BE_BLANK"));
                return false;
            }
            DirectoryInfo folderInfo = new DirectoryInfo(folderName);
            if (!folderInfo.Exists)
            {
                System.Windows.Forms.MessageBox.Show(LanguageLookup.GetString("SOURCE_FOLDER_MUST_EXIST"));
                return false;
            }
            return true;
        }

        /// <summary>
        /// The same blank and existence checks as for the source folder, followed by a writability
        /// check.
        /// </summary>
        private bool validateDestinationFolder(string folderName)
        {
            if (folderName == null || folderName.Length <= 0)
            {
                System.Windows.Forms.MessageBox.Show(LanguageLookup.GetString("DESTINATION_FOLDER_CAN_NOT_BE_BLANK"));
                return false;
            }
            DirectoryInfo folderInfo = new DirectoryInfo(folderName);
            if (!folderInfo.Exists)
            {
                System.Windows.Forms.MessageBox.Show(LanguageLookup.GetString("DESTINATION_FOLDER_MUST_EXIST"));
                return false;
            }

            bool HasWritePermissionFlag = HasWritePermission(folderName);
            // A folder with the read-only attribute and a folder the current user cannot write
            // both show the same read-only message.
            if ((folderInfo.Attributes & FileAttributes.ReadOnly) == FileAttributes.ReadOnly || (!HasWritePermissionFlag))
            {
                System.Windows.Forms.MessageBox.Show(LanguageLookup.GetString("DESTINATION_FOLDER_MUST_NOT_BE_READ_ONLY"));
                return false;
            }

            return true;
        }

        /// <summary>
        /// The path may be a file, a directory, or a path that does not exist; in the last case the
        /// ACL of its parent directory is checked.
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
                else if (Directory.Exists(FilePath))
                {
                    security = Directory.GetAccessControl(FilePath);
                }
                else
                {
                    security = Directory.GetAccessControl(Path.GetDirectoryName(FilePath));
                }
                // Both explicit and inherited rules are returned, with identities translated to
                // account names where possible.
                var rules = security.GetAccessRules(true, true, typeof(NTAccount));

                var currentuser = new WindowsPrincipal(WindowsIdentity.GetCurrent());
                bool result = false;
                foreach (FileSystemAccessRule rule in rules)
                {
                    // FileSystemRights.Write combines several write bits, so a rule granting or
                    // denying any one of them is treated as a write rule.
                    if ((rule.FileSystemRights & FileSystemRights.Write) == 0)
                        continue;

                    // Identities that could not be translated keep their SID string form, so they
                    // are matched as a SecurityIdentifier rather than as a role name.
                    if (rule.IdentityReference.Value.StartsWith("S-1-"))
                    {
                        var sid = new SecurityIdentifier(rule.IdentityReference.Value);
                        if (!currentuser.IsInRole(sid))
                            continue;
                    }
                    else
                    {
                        if (!currentuser.IsInRole(rule.IdentityReference.Value))
                            continue;
                    }

                    // A matching Deny rule returns false at once, whatever its position; a
                    // matching Allow rule only sets the result. With no matching rule, the result
                    // stays false.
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
                // Any other failure, such as access denied while reading the ACL, counts as not
                // writable.
                return false;
            }
        }

        private bool validateDestinationFiles()
        {
            // Uses the snapshot fields, so it must run after the click has copied them. It rescans
            // the source folder in the same way as DoWork.
            List<string> IRBFileNameList = getReportTemplateFilenameList(_sourceFolder);
            foreach (string fileName in IRBFileNameList)
            {
                string fullDestinationPath = buildFullDestinationPath(_destinationFolder, fileName);
                // The first read-only target stops the check with one message; targets that do not
                // exist yet pass.
                if (!validateDestinationFileAccess(fullDestinationPath))
                {
                    System.Windows.Forms.MessageBox.Show(LanguageLookup.GetString("DESTINATION_FILE_IS_READ_ONLY"));
                    return false;
                }
            }
            return true;
        }

        private bool validateDestinationFileAccess(string fullDestinationPath)
        {
            // A missing file is acceptable because ImportIRBFile will create it.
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
        /// Sets the attribute only when it differs from the current value. A missing file or any
        /// exception is ignored without notice.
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
            catch (Exception)
            { }
        }
        #endregion
    }
}
