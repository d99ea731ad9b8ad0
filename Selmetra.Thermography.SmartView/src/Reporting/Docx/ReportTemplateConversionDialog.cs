/*
 * Lists the .docx report templates in a source folder that the converter flags as needing
 * conversion, and converts them into a destination folder. The dialog opens on the saved template
 * folder with overwrite checked, so the destination mirrors the source and cannot be edited.
 * Changing the source text or browsing rebuilds the list and, while overwrite is checked, copies
 * the source path into the destination. Convert validates, in order, the source folder, the
 * destination folder and the destination files, stopping at the first failure with its own
 * message. It then backs up and converts flagged files, copies the others, and stores the
 * destination as the new template folder.
 */
namespace Selmetra.Thermography.SmartView.Reporting.Docx
{
    using System;
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.Data;
    using System.Drawing;
    using System.Windows.Forms;
    using Selmetra.Thermography.IRAccess.Language;
    using Selmetra.Thermography.SmartView.Properties;
    using System.IO;
    using System.Security.AccessControl;
    using System.Security.Principal;

    public class ReportTemplateConversionDialog : Form
    {
        /// <summary>
        /// Shared by list building and the conversion loop; the constructor creates it before the
        /// source text is first assigned.
        /// </summary>
        private ConvertExistingTemplate _templateConverter;

        private IContainer components;
        private Label lblTemplateFileList;
        private ListBox lbTemplateFilenameList;
        private Label lblSourceFolder;
        private Label lblDestinationFolder;
        private TextBox txtSourceFolder;
        private TextBox txtDestinationFolder;
        private CheckBox cbOverwriteExistingTemplates;
        private Button btnBrowseSourceFolder;
        private Button btnBrowseDestFolder;
        private Button btnConvert;
        private Button btnCancel;

        /// <summary>
        /// Chooses whether getReportTemplateFilenameList returns every .docx name or only those the
        /// converter flags.
        /// </summary>
        private enum TemplateFileType
        {
            ALL_DOCX_FILES,
            OLD_XML_TAG_DOCX_ONLY
        };

        public ReportTemplateConversionDialog()
        {
            InitializeComponent();
            
            UpdateTranslations();

            // Must exist before the source text is assigned, because that assignment raises
            // TextChanged, whose handler lists files through this converter.
            _templateConverter = new ConvertExistingTemplate();

            txtSourceFolder.Text = Settings.Default.reportTemplateFolder;
            btnBrowseSourceFolder.Enabled = true;
            populateFilenameList(txtSourceFolder.Text);
            
            // The checkbox is still unchecked at this point, so TextChanged did not mirror the
            // path; it is copied here explicitly.
            txtDestinationFolder.Text = txtSourceFolder.Text;
            txtDestinationFolder.Enabled = false;
            btnBrowseDestFolder.Enabled = false;
            // Setting Checked raises CheckedChanged, which mirrors the path again and disables the
            // destination controls.
            cbOverwriteExistingTemplates.Checked = true;
        }

        /// <summary>
        /// Lets callers check a folder without opening the dialog: returns true at the first
        /// flagged file, and false for a missing folder or one with no flagged file. Names
        /// containing "~$" (the prefix Word gives its temporary lock files) are skipped.
        /// </summary>
        public static bool IsReportConversionRequired(string reportTemplateFolder)
        {
            DirectoryInfo directory = new DirectoryInfo(reportTemplateFolder);
            if (directory.Exists)
            {
                ConvertExistingTemplate templateConverter = new ConvertExistingTemplate();

                foreach (FileInfo file in directory.GetFiles("*.docx"))
                {
                    if (!file.Name.Contains("~$"))
                    {
                        if (templateConverter.IsTemplateRequiredConversion(file.FullName))
                        {
                            return true;
                        }
                    }
                }
            }

            return false;
        }

        private void UpdateTranslations()
        {
            this.Text = LanguageLookup.GetString("REPORT_TEMPLATE_CONVERSION");
            lblTemplateFileList.Text = LanguageLookup.GetString("REPORT_TEMPLATE_FILES_REQUIRING_CONVERSION");
            lblSourceFolder.Text = LanguageLookup.GetString("SELECT_REPORT_TEMPLATE_SOURCE_FOLDER");
            lblDestinationFolder.Text = LanguageLookup.GetString("SELECT_REPORT_TEMPLATE_DESTINATION_FOLDER");
            cbOverwriteExistingTemplates.Text = LanguageLookup.GetString("OVERWRITE_EXISTING_REPORT_TEMPLATE_FILES");
            btnBrowseDestFolder.Text = LanguageLookup.GetString("BROWSE_ELL");
            btnBrowseSourceFolder.Text = LanguageLookup.GetString("BROWSE_ELL");
            btnConvert.Text = LanguageLookup.GetString("CONVERT_TEMPLATE_FILES");
            btnCancel.Text = LanguageLookup.GetString("CANCEL");
        }
        
        /// <summary>
        /// Returns bare file names, not paths, and an empty list when the folder does not exist;
        /// callers join them to a folder with buildFullPath.
        /// </summary>
        private List<string> getReportTemplateFilenameList(string templateFolder, TemplateFileType type)
        {
            List<string> list = new List<string>();

            DirectoryInfo directory = new DirectoryInfo(templateFolder);
            if (directory.Exists)
            {
                foreach (FileInfo file in directory.GetFiles("*.docx"))
                {
                    if (!file.Name.Contains("~$"))
                    {
                        if (type == TemplateFileType.ALL_DOCX_FILES)
                        {
                            list.Add(file.Name);
                        }
                        else
                        {
                            if (this._templateConverter.IsTemplateRequiredConversion(file.FullName))
                            {
                                list.Add(file.Name);
                            }
                        }
                    }
                }
            }

            return list;
        }

        /// <summary>
        /// The list shows only flagged files, and Convert is enabled only while at least one is
        /// listed, even though the conversion itself then processes every .docx in the folder.
        /// </summary>
        private void populateFilenameList(string templateFolder)
        {
            lbTemplateFilenameList.Items.Clear();

            foreach (string filename in getReportTemplateFilenameList(templateFolder, TemplateFileType.OLD_XML_TAG_DOCX_ONLY))
            {
                lbTemplateFilenameList.Items.Add(filename);
            }

            if (lbTemplateFilenameList.Items.Count > 0)
            {
                btnConvert.Enabled = true;
            }
            else
            {
                btnConvert.Enabled = false;
            }
        }

        private void btnBrowseSourceFolder_Click(object sender, EventArgs e)
        {
            FolderBrowserDialog folderDlg = new FolderBrowserDialog();
            // MyComputer as the root lets the tree reach any drive; SelectedPath opens the browser
            // at the folder currently typed.
            folderDlg.RootFolder = Environment.SpecialFolder.MyComputer;

            folderDlg.SelectedPath = txtSourceFolder.Text;
            folderDlg.Description = LanguageLookup.GetString("SELECT_REPORT_TEMPLATE_SOURCE_FOLDER");

            if (folderDlg.ShowDialog() == DialogResult.OK)
            {
                txtSourceFolder.Text = folderDlg.SelectedPath;
                populateFilenameList(txtSourceFolder.Text);

                if (cbOverwriteExistingTemplates.Checked)
                {
                    txtDestinationFolder.Text = txtSourceFolder.Text;
                }
            }
        }

        private void btnBrowseDestFolder_Click(object sender, EventArgs e)
        {
            FolderBrowserDialog folderDlg = new FolderBrowserDialog();
            folderDlg.RootFolder = Environment.SpecialFolder.MyComputer;
            folderDlg.SelectedPath = txtDestinationFolder.Text;
            folderDlg.Description = LanguageLookup.GetString("SELECT_REPORT_TEMPLATE_DESTINATION_FOLDER");


            if (folderDlg.ShowDialog() == DialogResult.OK)
            {
                txtDestinationFolder.Text = folderDlg.SelectedPath;
            }

        }

        /// <summary>
        /// Checking forces the destination back to the source and locks it; unchecking leaves the
        /// current text in place for the user to change.
        /// </summary>
        private void cbOverwriteExistingTemplates_CheckedChanged(object sender, EventArgs e)
        {
            if (cbOverwriteExistingTemplates.Checked)
            {
                txtDestinationFolder.Text = txtSourceFolder.Text;

                txtDestinationFolder.Enabled = false;
                btnBrowseDestFolder.Enabled = false;
                
            }
            else
            {
                txtDestinationFolder.Enabled = true;
                btnBrowseDestFolder.Enabled = true;
            }
        }

        /// <summary>
        /// The three checks run before any file is touched, so a failed check leaves both folders
        /// unchanged.
        /// </summary>
        private void btnConvert_Click(object sender, EventArgs e)
        {
            if (!validateSourceFolder(txtSourceFolder.Text))
            {
                return;
            }

            if (!validateDestinationFolder(txtDestinationFolder.Text))
            {
                return;
            }

            if (!validateDestinationFiles())
            {
                return;
            }

            // All .docx files are taken, not only flagged ones, so unflagged templates are still
            // copied when the destination is a different folder.
            List<string> list = getReportTemplateFilenameList(txtSourceFolder.Text, TemplateFileType.ALL_DOCX_FILES);

            try
            {
                foreach (string filename in list)
                {
                    string src = buildFullPath(txtSourceFolder.Text, filename);
                    string dest = buildFullPath(txtDestinationFolder.Text, filename);

                    // The backup keeps the template's base name in the destination folder, e.g.
                    // "Site.docx" becomes "Site.bak", and an older backup of that name is
                    // overwritten.
                    string filenameBackup = Path.ChangeExtension(filename, ".bak");
                    string backupFile = buildFullPath(txtDestinationFolder.Text, filenameBackup);


                    if (_templateConverter.IsTemplateRequiredConversion(src))
                    {
                        // An existing backup is made writable first so that the overwriting copy
                        // can replace it.
                        setFileReadOnly(backupFile, false);
                        // The backup is taken from the source before conversion, so when source
                        // and destination are the same folder it holds the unconverted template.
                        File.Copy(src, backupFile, true);

                        setFileReadOnly(dest, false);
                        _templateConverter.ConvertXMLToContentControl(src, dest);
                    }
                    else
                    {
                        // The comparison ignores case; for the same folder, given as "C:\T" or
                        // "C:\T\", both paths become "C:\T\a.docx", and copying a file onto itself
                        // is skipped.
                        if (string.Compare(src, dest, true) != 0)
                        {
                            setFileReadOnly(dest, false);
                            File.Copy(src, dest, true);
                        }
                    }
                }

                // Re-reads the source folder so the list shows what is still flagged there.
                populateFilenameList(txtSourceFolder.Text);

                // The stored folder always ends in a backslash, e.g. "D:\Templates" is saved as
                // "D:\Templates\". Since the comparison is exact, a path that differs only by that
                // backslash is written again.
                if (txtDestinationFolder.Text != Settings.Default.reportTemplateFolder)
                {
                    if (txtDestinationFolder.Text.EndsWith("\\"))
                    {
                        Settings.Default.reportTemplateFolder = txtDestinationFolder.Text;
                    }
                    else
                    {
                        Settings.Default.reportTemplateFolder = txtDestinationFolder.Text + "\\";
                    }
                }

                MessageBox.Show(LanguageLookup.GetString("REPORT_TEMPLATE_FILES_CONVERTED_SUCCESSFULLY"));

                // Setting DialogResult closes a form shown with ShowDialog and reports OK to the
                // caller.
                this.DialogResult = DialogResult.OK;
            }
            catch (Exception)
            {
                // Files handled before the failure stay converted or copied; nothing is rolled
                // back, and the list is refreshed to show what is still flagged.
                MessageBox.Show(LanguageLookup.GetString("UNABLE_TO_CONVERT_REPORT_TEMPLATE_FILE"));
                populateFilenameList(txtSourceFolder.Text);
            }
        } 
        
        /// <summary>
        /// Joins with exactly one backslash: "C:\T" and "C:\T\" with "a.docx" both give
        /// "C:\T\a.docx".
        /// </summary>
        private string buildFullPath(string folder, string filename)
        {
            string result;
            if (folder.EndsWith("\\"))
            {
                result = folder + filename;
            }
            else
            {
                result = folder + "\\" + filename;
            }

            return result;
        }

        /// <summary>
        /// A blank path is rejected before the existence check, so each case gets its own message.
        /// </summary>
        private bool validateSourceFolder(string folderName)
        {
            if ((folderName == null) || (folderName.Length <= 0))
            {
                MessageBox.Show(LanguageLookup.GetString("REPORT_TEMPLATE_SOURCE_FOLDER_CAN_NOT_BE_BLANK"));
                return false;
            }

            DirectoryInfo directory = new DirectoryInfo(folderName);
            if (!directory.Exists)
            {
                MessageBox.Show(LanguageLookup.GetString("REPORT_TEMPLATE_SOURCE_FOLDER_MUST_EXIST"));
                return false;
            }

            return true;
        }

        private bool validateDestinationFolder(string folderName)
        {
            if ((folderName == null) || (folderName.Length <= 0))
            {
                MessageBox.Show(LanguageLookup.GetString("REPORT_TEMPLATE_DESTINATION_FOLDER_CAN_NOT_BE_BLANK"));
                return false;
            }

            DirectoryInfo directory = new DirectoryInfo(folderName);
            if (!directory.Exists)
            {
                MessageBox.Show(LanguageLookup.GetString("REPORT_TEMPLATE_DESTINATION_FOLDER_MUST_EXIST"));
                return false;
            }
            // Both the folder's read-only attribute and the access rules must allow writing;
            // either one alone rejects the folder with the same message.
            bool hasWritePermission = HasWritePermission(folderName);

            // check it is not read only or does not have write permissions on the folder
            if ((directory.Attributes & FileAttributes.ReadOnly) == FileAttributes.ReadOnly || !hasWritePermission)
            {
                MessageBox.Show(LanguageLookup.GetString("REPORT_TEMPLATE_DESTINATION_FOLDER_MUST_NOT_BE_READ_ONLY"));
                return false;
            }

            return true;
        }

        /// <summary>
        /// Any matching Deny rule carrying a Write bit returns false at once. Otherwise the result
        /// is true only if a matching Allow rule exists. With no matching rule, or on any
        /// exception, it returns false; where the platform has no access control lists, true.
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
                // Identities are translated to account names; those that cannot be translated
                // remain SID strings, which the "S-1-" test below handles.
                var rules = security.GetAccessRules(true, true, typeof(NTAccount));

                var currentuser = new WindowsPrincipal(WindowsIdentity.GetCurrent());
                bool result = false;
                foreach (FileSystemAccessRule rule in rules)
                {
                    // FileSystemRights.Write combines several write bits, so a rule holding any
                    // one of them is considered.
                    if ((rule.FileSystemRights & FileSystemRights.Write) == 0)
                    {
                        continue;
                    }

                    // An untranslated SID is matched against the current user's token by SID; a
                    // named account is matched by name.
                    if (rule.IdentityReference.Value.StartsWith("S-1-") == true)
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
                return false;
            }
        }

        /// <summary>
        /// Checks the destination path of every .docx in the source, not only flagged ones, because
        /// the loop may write each of them. Backup files are not checked here, since the loop
        /// clears their read-only flag itself.
        /// </summary>
        private bool validateDestinationFiles()
        {
            List<string> list = this.getReportTemplateFilenameList(txtSourceFolder.Text, TemplateFileType.ALL_DOCX_FILES);

            foreach (string filename in list)
            {
                string full = this.buildFullPath(txtDestinationFolder.Text, filename);
                if (!validateDestinationFileAccess(full))
                {
                    MessageBox.Show(LanguageLookup.GetString("REPORT_TEMPLATE_DESTINATION_FILE_IS_READ_ONLY"));
                    return false;
                }

            }

            return true;
        }

        /// <summary>
        /// A missing file counts as writable, because the conversion will create it.
        /// </summary>
        private bool validateDestinationFileAccess(string fullDestinationPath)
        {
            bool result = true;

            if (File.Exists(fullDestinationPath))
            {
                FileInfo info = new FileInfo(fullDestinationPath);

                if (info.IsReadOnly)
                {
                    result = false;
                }
            }

            return result;
        }

        /// <summary>
        /// Only an existing file whose flag differs is changed; if clearing fails, any resulting
        /// error surfaces in the copy or conversion that follows.
        /// </summary>
        private void setFileReadOnly(string fullPath, bool readOnly)
        {
            try
            {
                FileInfo info = new FileInfo(fullPath);
                if (info.Exists && (info.IsReadOnly != readOnly))
                {
                    info.IsReadOnly = readOnly;
                }
            }                
            catch (Exception)
            {
                // swallow any failure to set read-only not an issue
            }
        }

        /// <summary>
        /// Raised on every keystroke and on each programmatic assignment, so the folder is
        /// rescanned each time.
        /// </summary>
        private void txtSourceFolder_TextChanged(object sender, EventArgs e)
        {
            populateFilenameList(txtSourceFolder.Text);
            
            if (cbOverwriteExistingTemplates.Checked)
            {
                txtDestinationFolder.Text = txtSourceFolder.Text;
            }
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                this.components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Wires all event handlers. The Cancel button carries DialogResult.Cancel and is the
        /// form's CancelButton, so it and Esc close the dialog. Convert has no DialogResult, so
        /// only its click handler decides when to close.
        /// </summary>
        private void InitializeComponent()
        {
            this.lblTemplateFileList = new Label();
            this.lbTemplateFilenameList = new ListBox();
            this.lblSourceFolder = new Label();
            this.lblDestinationFolder = new Label();
            this.txtSourceFolder = new TextBox();
            this.txtDestinationFolder = new TextBox();
            this.cbOverwriteExistingTemplates = new CheckBox();
            this.btnBrowseSourceFolder = new Button();
            this.btnBrowseDestFolder = new Button();
            this.btnConvert = new Button();
            this.btnCancel = new Button();
            base.SuspendLayout();
            this.lblTemplateFileList.AutoSize = true;
            this.lblTemplateFileList.Location = new Point(30, 0x18);
            this.lblTemplateFileList.Name = "lblTemplateFileList";
            this.lblTemplateFileList.Size = new Size(0xd9, 13);
            this.lblTemplateFileList.TabIndex = 0;
            this.lblTemplateFileList.Text = "Report Template Files Requiring Conversion:";
            this.lbTemplateFilenameList.FormattingEnabled = true;
            this.lbTemplateFilenameList.Location = new Point(0x21, 50);
            this.lbTemplateFilenameList.Name = "lbTemplateFilenameList";
            this.lbTemplateFilenameList.Size = new Size(0x10c, 0x149);
            this.lbTemplateFilenameList.TabIndex = 1;
            this.lblSourceFolder.Anchor = AnchorStyles.Right;
            this.lblSourceFolder.AutoSize = true;
            this.lblSourceFolder.Location = new Point(0x14c, 0x18);
            this.lblSourceFolder.Name = "lblSourceFolder";
            this.lblSourceFolder.Size = new Size(191, 13);
            this.lblSourceFolder.TabIndex = 2;
            this.lblSourceFolder.Text = "Select Report Template Source Folder:";
            this.lblDestinationFolder.Anchor = AnchorStyles.Right;
            this.lblDestinationFolder.AutoSize = true;
            this.lblDestinationFolder.Location = new Point(0x14c, 0x76);
            this.lblDestinationFolder.Name = "lblDestinationFolder";
            this.lblDestinationFolder.Size = new Size(210, 13);
            this.lblDestinationFolder.TabIndex = 3;
            this.lblDestinationFolder.Text = "Select Report Template Destination Folder:";
            this.txtSourceFolder.Anchor = AnchorStyles.Right;
            this.txtSourceFolder.Location = new Point(0x167, 0x34);
            this.txtSourceFolder.Name = "txtSourceFolder";
            this.txtSourceFolder.Size = new Size(0x18b, 20);
            this.txtSourceFolder.TabIndex = 4;
            this.txtSourceFolder.TextChanged += new EventHandler(this.txtSourceFolder_TextChanged);
            this.txtDestinationFolder.Anchor = AnchorStyles.Right;
            this.txtDestinationFolder.Location = new Point(0x167, 0x92);
            this.txtDestinationFolder.Name = "txtDestinationFolder";
            this.txtDestinationFolder.Size = new Size(0x18b, 20);
            this.txtDestinationFolder.TabIndex = 5;
            this.cbOverwriteExistingTemplates.Anchor = AnchorStyles.Right;
            this.cbOverwriteExistingTemplates.AutoSize = true;
            this.cbOverwriteExistingTemplates.Location = new Point(0x167, 190);
            this.cbOverwriteExistingTemplates.Name = "cbOverwriteExistingTemplates";
            this.cbOverwriteExistingTemplates.Size = new Size(0xd8, 0x11);
            this.cbOverwriteExistingTemplates.TabIndex = 6;
            this.cbOverwriteExistingTemplates.Text = "Overwrite Existing Report Template Files";
            this.cbOverwriteExistingTemplates.UseVisualStyleBackColor = true;
            this.cbOverwriteExistingTemplates.CheckedChanged += new EventHandler(this.cbOverwriteExistingTemplates_CheckedChanged);
            this.btnBrowseSourceFolder.Anchor = AnchorStyles.Right;
            this.btnBrowseSourceFolder.Location = new Point(0x2ff, 50);
            this.btnBrowseSourceFolder.Name = "btnBrowseSourceFolder";
            this.btnBrowseSourceFolder.Size = new Size(0x4b, 0x17);
            this.btnBrowseSourceFolder.TabIndex = 7;
            this.btnBrowseSourceFolder.Text = "Browse...";
            this.btnBrowseSourceFolder.UseVisualStyleBackColor = true;
            this.btnBrowseSourceFolder.Click += new EventHandler(this.btnBrowseSourceFolder_Click);
            this.btnBrowseDestFolder.Anchor = AnchorStyles.Right;
            this.btnBrowseDestFolder.Location = new Point(0x2ff, 0x8f);
            this.btnBrowseDestFolder.Name = "btnBrowseDestFolder";
            this.btnBrowseDestFolder.Size = new Size(0x4b, 0x17);
            this.btnBrowseDestFolder.TabIndex = 8;
            this.btnBrowseDestFolder.Text = "Browse...";
            this.btnBrowseDestFolder.UseVisualStyleBackColor = true;
            this.btnBrowseDestFolder.Click += new EventHandler(this.btnBrowseDestFolder_Click);
            this.btnConvert.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;
            this.btnConvert.Location = new Point(0x235, 0x14f);
            this.btnConvert.Name = "btnConvert";
            this.btnConvert.Size = new Size(0x83, 0x2c);
            this.btnConvert.TabIndex = 9;
            this.btnConvert.Text = "Convert Template Files";
            this.btnConvert.UseVisualStyleBackColor = true;
            this.btnConvert.Click += new EventHandler(this.btnConvert_Click);
            this.btnCancel.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;
            this.btnCancel.DialogResult = DialogResult.Cancel;
            this.btnCancel.Location = new Point(0x2c7, 0x14f);
            this.btnCancel.Name = "btnCancel";
            this.btnCancel.Size = new Size(0x83, 0x2c);
            this.btnCancel.TabIndex = 10;
            this.btnCancel.Text = "Cancel";
            this.btnCancel.UseVisualStyleBackColor = true;
            base.AutoScaleDimensions = new SizeF(6f, 13f);
            base.AutoScaleMode = AutoScaleMode.Font;
            this.CancelButton = this.btnCancel;
            base.ClientSize = new Size(0x361, 0x19b);
            base.Controls.Add(this.btnCancel);
            base.Controls.Add(this.btnConvert);
            base.Controls.Add(this.btnBrowseDestFolder);
            base.Controls.Add(this.btnBrowseSourceFolder);
            base.Controls.Add(this.cbOverwriteExistingTemplates);
            base.Controls.Add(this.txtDestinationFolder);
            base.Controls.Add(this.txtSourceFolder);
            base.Controls.Add(this.lblDestinationFolder);
            base.Controls.Add(this.lblSourceFolder);
            base.Controls.Add(this.lbTemplateFilenameList);
            base.Controls.Add(this.lblTemplateFileList);
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            base.Name = "ReportTemplateConversionDialog";
            this.Text = "Report Template Conversion";
            base.ResumeLayout(false);
            base.PerformLayout();
        }
    }
}
