/*
 * Runs a three-step dialog that gathers thermal images, a Word report template and report
 * settings, then builds the report in the background and delivers it as DOCX, PDF or both. Loading
 * reads the template folder from settings, asking for one if it is missing, and fills a thumbnail
 * list of templates; the image list is rebuilt whenever AvailableImages is set. The step property
 * decides which panel is in front. Report settings are edited on a copy that is written back to
 * the caller's object only when Finish is pressed. Finish hands the checked image files and the
 * settings to the background processor; its completion handler optionally inserts
 * table-of-contents page numbers, converts to PDF, launches or offers to save each output, and
 * closes the form.
 */
using System;
using System.IO;
using System.Text;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows.Forms;
using System.Drawing;
using Selmetra.Thermography.IRAccess;
using Selmetra.Thermography.IRAccess.Utilities;
using Selmetra.Thermography.SmartView.Components;
using Selmetra.Thermography.SmartView.Base.RenderingEngine;
using Selmetra.Thermography.SmartView.Reporting.Docx;

namespace Selmetra.Thermography.SmartView.ReportingUI {

    /// <summary>Prompts the user for configuration settings nessicary to create a finished report.</summary>
    public class ReportWizard : System.Windows.Forms.Form {
        /// <summary>
        /// Topic string handed to the PDF help viewer when the Help button is pressed.
        /// </summary>
        const string helpTopic = "6.2 ";

        /// <summary>
        /// Win32 user32 import that asks the system to bring the window with the given handle to
        /// the foreground.
        /// </summary>
        [System.Runtime.InteropServices.DllImport("user32.dll", EntryPoint = "SetForegroundWindow")]
        private static extern bool SetForegroundWindow(IntPtr hWnd);
        
        /// <summary>
        /// Source of the supported report templates and of the template info attached to each
        /// template list item.
        /// </summary>
        private readonly Reporter reportManager = new Reporter();
        
        /// <summary>
        /// Fahrenheit is only a field default; the constructor replaces it with the temperature
        /// unit from settings.
        /// </summary>
        private TemperatureUnit defaultTempUnit = TemperatureUnit.Fahrenheit;
        /// <summary>
        /// Read from settings once, when the form is created, and later passed to the report
        /// processor as its distance unit.
        /// </summary>
        private MeasurementUnitSystem defaultDistanceUnit = Selmetra.Thermography.SmartView.Properties.Settings.Default.MeasurementSystem;

        /// <summary>
        /// Generated external program launching starting.
        /// This is kind of a hack to make sure that we can close a temporary directory when generating
        /// a report.
        /// </summary>
        public List<System.Diagnostics.Process> processesStarted = new List<System.Diagnostics.Process>();

        /// <summary>
        /// Units are read from settings before the designer controls exist. Translated captions are
        /// applied after InitializeComponent so they replace the resource texts.
        /// </summary>
        public ReportWizard() {
            DefaultTempUnit = Selmetra.Thermography.SmartView.Properties.Settings.Default.TemperatureUnit;
            InitializeComponent();
            UpdateTranslations();
        }

        public TemperatureUnit DefaultTempUnit {
            get { return defaultTempUnit; }
            set { defaultTempUnit = value; }
        }

        /// <summary>
        /// Setting the list rebuilds the image list control at once, so it must be set after
        /// construction; every new item starts checked.
        /// </summary>
        public List<IsiImage> AvailableImages {
            get {
                return availableImages;
            }
            set {
                availableImages = value;
                PopulateImagesList();
            }
        }

        /// <summary>
        /// The getter returns whatever the configuration control holds, which is the working copy
        /// after a set. The setter keeps the caller's object aside and gives the control a fresh
        /// copy, so edits reach the caller only when Finish copies them back; Cancel leaves the
        /// caller's object untouched.
        /// </summary>
        public IReportConfig ReportConfig {
            get { return reportConfigurationCtrl.ReportConfig; }
            set {
                originalReportConfig = value;

                workingReportConfig = ReportConfigManager.CreateReportConfig();
                workingReportConfig.CopyFrom(originalReportConfig);
                
                reportConfigurationCtrl.ReportConfig = workingReportConfig;
            }
        }

        public IReportHistoryManager ReportHistoryManager {
            get { return reportConfigurationCtrl.ReportHistoryManager; }
            set { reportConfigurationCtrl.ReportHistoryManager = value; }
        }

        /// <summary>
        /// Builds the result by copying every available image, then removing the image tagged on
        /// each unchecked list item, so the order of AvailableImages is kept.
        /// </summary>
        public List<IsiImage> SelectedImages {
            get {
                List<IsiImage> images = new List<IsiImage>();

                foreach (IsiImage img in AvailableImages) {
                    images.Add(img as IsiImage);
                }

                foreach (ListViewItem listItem in availableImagesListCtrl.Items) {
                    if (!listItem.Checked) {
                        images.Remove(listItem.Tag as IsiImage);
                    }
                }
                return images;
            }
        }

        /// <summary>
        /// Write-only; the stored engine is passed to the report processor when Finish starts
        /// generation.
        /// </summary>
        public Selmetra.Thermography.SmartView.Base.RenderingEngine.RenderingEngine RenderingEngine {
            set { renderingEngine = value; }
        }

        /// <summary>
        /// Only values from 1 to 3 that differ from the current step are applied; anything else is
        /// ignored, so Back on step 1 or Next on step 3 does nothing. For example, Next from step 3
        /// asks for 4 and the step stays at 3.
        /// </summary>
        private int StepNumber {
            get { return stepNumber; }
            set {
                if (value >= 1 && value <= 3 && value != stepNumber) {
                    stepNumber = value;

                    switch (stepNumber) {
                        case 1:
                            step1Panel.BringToFront();
                            step1InfoDisplay.BringToFront();
                            break;
                        case 2:
                            step2Panel.BringToFront();
                            step2InfoDisplay.BringToFront();
                            availableReportsListCtrl.Focus();
                            break;
                        case 3:
                            // Step 3 edits settings for the chosen template, so the configuration
                            // control receives the current template before its panel is shown.
                            reportConfigurationCtrl.TemplateInfo = selectedTemplate;
                            step3Panel.BringToFront();
                            step3InfoDisplay.BringToFront();
                            break;
                    }

                    // Back is enabled on steps 2 and 3, Next on steps 1 and 2.
                    backButton.Enabled = (stepNumber > 1);
                    nextButton.Enabled = (stepNumber < 3);
                }
            }
        }

        /// <summary>
        /// Write-only; forwarded to the report processor when generation starts.
        /// </summary>
        public ImageCache ImageCache {
            set { imageCache = value; }
        }
        /// <summary>
        /// Setting a different name reselects the matching item in the template list; setting the
        /// same name does nothing.
        /// </summary>
        public string ActiveTemplateName {
            get { return activeTemplateName; }
            set {
                if (activeTemplateName != value) {
                    activeTemplateName = value;
                    SelectActiveTemplate();
                }
            }
        }
        /// <summary>
        /// Replaces the designer captions with strings looked up by key for the current language.
        /// </summary>
        private void UpdateTranslations() {
            this.Text = Selmetra.Thermography.IRAccess.Language.LanguageLookup.GetString("REPORT_WIZARD");
            backButton.Text = Selmetra.Thermography.IRAccess.Language.LanguageLookup.GetString("BACK");
            cancelButton.Text = Selmetra.Thermography.IRAccess.Language.LanguageLookup.GetString("CANCEL");
            clearAllButton.Text = Selmetra.Thermography.IRAccess.Language.LanguageLookup.GetString("CLEAR_ALL");
            finishButton.Text = Selmetra.Thermography.IRAccess.Language.LanguageLookup.GetString("FINISH");
            helpButton.Text = Selmetra.Thermography.IRAccess.Language.LanguageLookup.GetString("HELP");
            nextButton.Text = Selmetra.Thermography.IRAccess.Language.LanguageLookup.GetString("NEXT");
            PDFlabel.Text = Selmetra.Thermography.IRAccess.Language.LanguageLookup.GetString("PDF");
            reportDirectoryLabel.Text = Selmetra.Thermography.IRAccess.Language.LanguageLookup.GetString("REPORT_TEMPLATE_DIRECTORY");
            selectAllButton.Text = Selmetra.Thermography.IRAccess.Language.LanguageLookup.GetString("SELECT_ALL");
            selectReportDirectoryButton.Text = Selmetra.Thermography.IRAccess.Language.LanguageLookup.GetString("CHANGE");
            step1Title.Text = Selmetra.Thermography.IRAccess.Language.LanguageLookup.GetString("SELECT_IMAGES");
            step2Title.Text = Selmetra.Thermography.IRAccess.Language.LanguageLookup.GetString("SELECT_REPORT_TEMPLATE");
            step3Title.Text = Selmetra.Thermography.IRAccess.Language.LanguageLookup.GetString("CONFIGURE_REPORT");
        }

        /// <summary>
        /// Clears the image list view and its image list, sets both fields to null and disposes the
        /// designer container, then forces a generation-0 garbage collection. Code that runs after
        /// disposal must not touch the two nulled fields.
        /// </summary>
        protected override void Dispose(bool disposing) {
            if (disposing) {
                if (availableImagesListCtrl != null) {
                    availableImagesListCtrl.Items.Clear();
                    availableImagesListCtrl = null;
                }

                if (availableIsiImagesLarge != null) {
                    availableIsiImagesLarge.Images.Clear();
                    availableIsiImagesLarge = null;
                }

                if (components != null) {
                    components.Dispose();
                }
            }
            base.Dispose(disposing);
            GC.Collect(0);
        }

        /// <summary>
        /// Asks for a template folder and stores the chosen path in settings only on OK. The dialog
        /// result is returned in every case, so the caller can decide whether to continue.
        /// </summary>
        private System.Windows.Forms.DialogResult SelectReportTemplateDirectory() {
            string dirSelectionDlgTtl = Selmetra.Thermography.IRAccess.Language.LanguageLookup.GetString("PLEASE_SELECT_A_VALID_REPORT_TEMPLATE_DIRECTORY");
            folderBrowserDialog.Description = dirSelectionDlgTtl;

            System.Windows.Forms.DialogResult result = folderBrowserDialog.ShowDialog(this);

            if (DialogResult.OK == result) {
                Selmetra.Thermography.SmartView.Properties.Settings.Default.reportTemplateFolder = folderBrowserDialog.SelectedPath;
            }

            return result;
        }

        /// <summary>
        /// Generation is allowed only when a template is selected and at least one image is
        /// checked. The result goes to allowReportGeneration, which Finish reads right after
        /// calling this method.
        /// </summary>
        private void SetReportGenerationEnable() {
            bool enable = false;

            if (availableReportsListCtrl.SelectedItems.Count > 0) {
                // is there at least one checked item?
                foreach (ListViewItem item in availableImagesListCtrl.Items) {
                    if (item.Checked) {
                        enable = true;
                        break;
                    }
                }
            }

            this.allowReportGeneration = enable;
        }

        /// <summary>
        /// The wizard opens on the image-selection step.
        /// </summary>
        private void ReportWizard_Load(object sender, EventArgs e) {
            ReportWizard_LoadPage(1);
        }

        /// <summary>
        /// Prepares the form and opens the given step. A template folder setting that is invalid or
        /// does not exist is handled as an ArgumentException, which DirectoryInfo also throws for
        /// an empty path. The user is then asked for a folder, and cancelling that prompt closes
        /// the wizard.
        /// </summary>
        private void ReportWizard_LoadPage(int pagenumber) {
            DirectoryInfo reportTemplateDir = null;

            try {
                reportTemplateDir = new DirectoryInfo(Selmetra.Thermography.SmartView.Properties.Settings.Default.reportTemplateFolder);
                             
                if (!reportTemplateDir.Exists)
                    throw new ArgumentException();
            } catch (ArgumentException) {
                DialogResult dr = SelectReportTemplateDirectory();
                if (DialogResult.OK == dr)
                    reportTemplateDir = new DirectoryInfo(folderBrowserDialog.SelectedPath);
                else {
                    this.Close();
                    return; // cannot continue without a report template directory!
                }
            }

            // Shows the folder from settings, which the prompt above has already updated if the
            // user picked a new one.
            reportDirectoryTextBox.Text = Selmetra.Thermography.SmartView.Properties.Settings.Default.reportTemplateFolder;
            
            // Add all of the template images to the ListBox, attaching the template to the ListViewItem.Tag object

            try
            {
                // An IOException while reading templates or thumbnails closes the wizard instead
                // of showing a partial list.
                LoadReportTemplateThumbnails();
            }
            catch (IOException)
            {
                Close();
                return;
            }
            
            // Ensure one item is selected
            if (availableReportsListCtrl.SelectedItems.Count == 0 && availableReportsListCtrl.Items.Count > 0) {
                // If nothing matched the remembered template name, the first template is checked
                // and selected, so a template is always chosen when any exist.
                availableReportsListCtrl.Items[0].Checked = true;
                availableReportsListCtrl.Items[0].Selected = true;
            }

            // ReportConfig reads from the configuration control. If the control holds nothing yet,
            // a new config is assigned through the setter, so the control gets a working copy.
            if (ReportConfig == null)
                ReportConfig = ReportConfigManager.CreateReportConfig();

            // Setting the same step again does nothing, so reloading at the current step leaves
            // the visible panel as it is.
            this.StepNumber = pagenumber;
            SelectActiveTemplate();
        }

        /// <summary>
        /// Rebuilds the template list from scratch. Each item shows the template's display name,
        /// carries its template info in Tag, and gets a thumbnail from the first of three places
        /// that has one: a .bmp named after the template file in the template folder, the same name
        /// in the parent folder, or the embedded BasicReport.bmp resource. If none is found, the
        /// item has no image.
        /// </summary>
        private void LoadReportTemplateThumbnails() {
            reportThumbnails.Images.Clear();
            availableReportsListCtrl.Items.Clear();
            DirectoryInfo reportTemplateDir = new DirectoryInfo(Selmetra.Thermography.SmartView.Properties.Settings.Default.reportTemplateFolder);
            string templateName = Selmetra.Thermography.SmartView.Properties.Settings.Default.WizardTemplateName;

            foreach (ReportTemplateFileInfo templateFile in reportManager.SupportedReports()) {
                string fileName = System.IO.Path.GetFileNameWithoutExtension(templateFile.Filename);
                ListViewItem item = new ListViewItem(templateFile.DisplayName);
                IReportTemplateInfo find = reportManager.GetReportTemplateInfo(fileName);
                // The template info's description is overwritten with the one from the
                // supported-report list; step 2 later shows it.
                find.Description = templateFile.Description;
                // Paths are joined by string concatenation: folder C:\T and template Basic give
                // C:\T\Basic.bmp.
                FileInfo thumbnailFile = new FileInfo(reportTemplateDir + System.IO.Path.DirectorySeparatorChar.ToString() + fileName + ".bmp");
                
                if (thumbnailFile.Exists) {
                    item.ImageIndex = this.reportThumbnails.Images.Add(new Bitmap(thumbnailFile.FullName), Color.Transparent);
                } else {
                    // The '..' segment looks for the thumbnail in the parent of the template
                    // folder.
                    thumbnailFile = new FileInfo(reportTemplateDir + System.IO.Path.DirectorySeparatorChar.ToString() + @".." + System.IO.Path.DirectorySeparatorChar + fileName + ".bmp");
                    if (thumbnailFile.Exists) {
                        item.ImageIndex = this.reportThumbnails.Images.Add(new Bitmap(thumbnailFile.FullName), Color.Transparent);
                    } else {
                        using (Stream defaultStream = System.Reflection.Assembly.GetExecutingAssembly().GetManifestResourceStream("Selmetra.Thermography.SmartView.Resources." + "BasicReport.bmp")) {
                            // A missing resource stream leaves the item without an image index
                            // instead of failing.
                            if (defaultStream != null) {
                                Bitmap bmp = Image.FromStream(defaultStream) as Bitmap;
                                item.ImageIndex = this.reportThumbnails.Images.Add(bmp, Color.Transparent);
                            }
                        }
                    }
                }
                availableReportsListCtrl.Items.Add(item);
                item.Tag = find;
                // The template whose file name without extension equals the remembered wizard
                // template name is preselected.
                if (fileName == templateName)
                    item.Selected = true;
            }
        }
        /// <summary>
        /// StepNumber rejects out-of-range steps, so no bounds check is needed here.
        /// </summary>
        private void backButton_Click(object sender, EventArgs e) {
            this.StepNumber--;
        }

        private void nextButton_Click(object sender, EventArgs e) {
            this.StepNumber++;
        }

        /// <summary>
        /// Closing with Cancel leaves the caller's report config untouched, because only the
        /// working copy was edited.
        /// </summary>
        private void cancelButton_Click(object sender, EventArgs e) {
            DialogResult = DialogResult.Cancel;
            Close();
        }

        /// <summary>
        /// Rechecks the selection first, since allowReportGeneration is otherwise refreshed only by
        /// list events. When generation is allowed, this commits the edited settings, remembers the
        /// template, disables the form and starts the background processor. The completion handler
        /// closes the form later.
        /// </summary>
        private void finishButton_Click(object sender, EventArgs e) {
            SetReportGenerationEnable();
            if (allowReportGeneration) {
                // Transfer configuration settings here ...
                reportConfigurationCtrl.UpdateHistoriesFromControls();
                originalReportConfig.CopyFrom(workingReportConfig);

                Selmetra.Thermography.SmartView.Properties.Settings.Default.WizardTemplateName =
                    (availableReportsListCtrl.SelectedItems[0].Tag as IReportTemplateInfo).Text;
                
                // Disabling the form blocks further input while the worker runs; the form is not
                // re-enabled here because completion closes it.
                this.Enabled = false;
                docxProcessor.RenderingEngine = renderingEngine;
                // The template path is the template folder, then the template info's Text, then
                // .docx.
                docxProcessor.TemplateFile = (Selmetra.Thermography.SmartView.Properties.Settings.Default.reportTemplateFolder +
                    System.IO.Path.DirectorySeparatorChar +
                    (availableReportsListCtrl.SelectedItems[0].Tag as IReportTemplateInfo).Text +
                    ".docx");
                docxProcessor.ParentLanguage = Selmetra.Thermography.SmartView.Properties.Settings.Default.Language.UICulture.ToString();
                docxProcessor.DefaultTempUnit = this.defaultTempUnit;
                docxProcessor.DefaultDistanceUnit = this.defaultDistanceUnit;
                // The output is a new temp file name with its extension changed to .docx; the
                // completion handler later moves or converts this file.
                docxProcessor.OutputFileName = System.IO.Path.ChangeExtension(System.IO.Path.GetTempFileName(),".docx");
                docxProcessor.ReportSettings = ReportConfig as Base.Settings.IXMLReportSettings;
                docxProcessor.SaveFilesAsJPG = Selmetra.Thermography.SmartView.Properties.Settings.Default.ResizeLargeImages;
                docxProcessor.SeverityInfoData = Selmetra.Thermography.SmartView.Properties.Settings.Default.SeverityInfo;
                    // Only file names are passed on; each selected image is cast to IIsiImageFile
                    // to read its name.
                    List<String> fileList = new List<string>();
                foreach (IsiImage image in SelectedImages) {
                    fileList.Add((image as IIsiImageFile).FileName);
                }
                    docxProcessor.IS2FileList = fileList;
                    docxProcessor.ImageCache = imageCache;
                    // Generation runs asynchronously. Progress and completion come back through
                    // docxProcessor_ProgressChanged and docxProcessor_RunWorkerCompleted, which
                    // InitializeComponent wires up.
                    docxProcessor.RunWorkerAsync();
                }
                if (!allowReportGeneration) {
                    GC.Collect();
                    DialogResult = DialogResult.OK;
                    Close();
                }
            }

        /// <summary>
        /// Opens the help file named in settings at the topic in helpTopic.
        /// </summary>
        private void helpButton_Click(object sender, EventArgs e) {
            Selmetra.Thermography.Utils.PDFHelp.ShowHelp(this, Selmetra.Thermography.SmartView.Properties.Settings.Default.HelpFileName, HelpNavigator.Topic, helpTopic);
        }

        /// <summary>
        /// Rebuilds the image list from AvailableImages. Each image gets a checked item named after
        /// its file. If the image has a main image, the item also gets an 80×80 thumbnail and a Tag
        /// pointing back to the image.
        /// </summary>
        private void PopulateImagesList() {
            availableImagesListCtrl.Items.Clear();
            availableIsiImagesLarge.Images.Clear();

            foreach (IsiImage availableImage in AvailableImages) {

                IIsiImageFile myFile = availableImage as IIsiImageFile;
                ListViewItem item = new ListViewItem();
                item.Checked = true;

                if (myFile != null) {
                    item.Text = System.IO.Path.GetFileName(myFile.FileName);
                }

                if (availableImage.MainImage != null) {
                    // The main image is cloned, so rotating the thumbnail leaves the image's own
                    // bitmap unchanged.
                    Image smallThumbNail = (Image)availableImage.MainImage.Clone();
                    Size defSize = new Size(80, 80);
                    // The scaled size keeps the image's proportions inside the 80×80 box, as
                    // ImageUtils returns it.
                    Size scaledSize = ImageUtils.GetLargestRectangleWithMatchingProportions(defSize, smallThumbNail.Size);

                    // Exact angles of 90, 180 and 270 rotate the thumbnail, and quarter turns also
                    // swap the scaled width and height. For example, if the scaled size is 80×60,
                    // a 90-degree image is drawn at 60×80.
                    if (availableImage.Angle == 90.0F) {
                        smallThumbNail.RotateFlip(RotateFlipType.Rotate90FlipNone);
                        scaledSize = new Size(scaledSize.Height, scaledSize.Width);
                    } else if (availableImage.Angle == 180.0F) {
                        smallThumbNail.RotateFlip(RotateFlipType.Rotate180FlipNone);

                    } else if (availableImage.Angle == 270.0F) {
                        smallThumbNail.RotateFlip(RotateFlipType.Rotate270FlipNone);
                        scaledSize = new Size(scaledSize.Height, scaledSize.Width);
                    }

                    // Vertical offset that centers the drawing in the 80-pixel box: a scaled
                    // height of 60 gives |60 − 80| / 2 = 10. The image is not centered
                    // horizontally; it is drawn from the left edge.
                    int top = Math.Abs((scaledSize.Height - defSize.Height) / 2);

                    Bitmap bmp = new Bitmap(defSize.Width, defSize.Height);

                    using (Graphics g = Graphics.FromImage(bmp)) {
                        g.InterpolationMode = System.Drawing.Drawing2D.InterpolationMode.HighQualityBicubic;
                        g.DrawImage(smallThumbNail, new Rectangle(0, top, scaledSize.Width, scaledSize.Height), new Rectangle(0, 0, smallThumbNail.Size.Width, smallThumbNail.Size.Height), GraphicsUnit.Pixel);
                    }
                    // The thumbnail's index in the image list becomes the item's image index.
                    int addInt = availableIsiImagesLarge.Images.Add(bmp, Color.Transparent);

                    item.ImageIndex = addInt;
                    item.Tag = availableImage;
                }
                availableImagesListCtrl.Items.Add(item);
            }
        }

        /// <summary>
        /// Shows details of the first selected image using the current unit settings; an item
        /// without a Tag passes null image info.
        /// </summary>
        private void availableImagesListCtrl_SelectedIndexChanged(object sender, EventArgs eargs) {
            if (availableImagesListCtrl.SelectedItems.Count > 0) {
                IsiImage isiImage = (IsiImage)availableImagesListCtrl.SelectedItems[0].Tag;

                step1InfoDisplay.TemperatureUnit = Selmetra.Thermography.SmartView.Properties.Settings.Default.TemperatureUnit;
                step1InfoDisplay.MeasurementSystem = Selmetra.Thermography.SmartView.Properties.Settings.Default.MeasurementSystem;
                step1InfoDisplay.ImageInfo = isiImage as IImageInfo;
            }
        }

        /// <summary>
        /// Records the selected template, then updates the active name, the configuration control
        /// and the description shown beside step 2.
        /// </summary>
        private void availableReportsListCtrl_SelectedIndexChanged(object sender, EventArgs e) {
            if (availableReportsListCtrl.SelectedItems.Count > 0) {
                ListViewItem item = availableReportsListCtrl.SelectedItems[0];
                selectedTemplate = (item.Tag as IReportTemplateInfo);
                // The ActiveTemplateName setter calls SelectActiveTemplate, which selects by item
                // text.
                ActiveTemplateName = selectedTemplate.Name;
                reportConfigurationCtrl.TemplateInfo = selectedTemplate;
                step2InfoDisplay.Text = selectedTemplate.Description;
            }
        }

        /// <summary>
        /// BeginUpdate and EndUpdate suppress redrawing while all boxes are checked. Each change
        /// still raises ItemChecked, so whether generation is allowed is rechecked.
        /// </summary>
        private void selectAllButton_Click(object sender, EventArgs e) {
            availableImagesListCtrl.BeginUpdate();

            foreach (ListViewItem listItem in availableImagesListCtrl.Items) {
                listItem.Checked = true;
            }

            availableImagesListCtrl.EndUpdate();
        }

        /// <summary>
        /// Unchecks every image; with none checked, SetReportGenerationEnable turns generation off.
        /// </summary>
        private void clearAllButton_Click(object sender, EventArgs e) {
            availableImagesListCtrl.BeginUpdate();

            foreach (ListViewItem listItem in availableImagesListCtrl.Items) {
                listItem.Checked = false;
            }

            availableImagesListCtrl.EndUpdate();
        }

        /// <summary>
        /// Only values strictly between 0 and 100 that differ from the bar's current value are
        /// shown; the completion handler sets the bar's values itself.
        /// </summary>
        private void docxProcessor_ProgressChanged(object sender, ProgressChangedEventArgs e) {

            if ((e.ProgressPercentage > 0) && (e.ProgressPercentage < 100) &&
                (pbRendering.Value != e.ProgressPercentage)) {

                pbRendering.Value = e.ProgressPercentage;
            }
        }
        /// <summary>
        /// Maps the overall value to the bar by multiplying by ten and truncating: 7.56 gives 75.
        /// </summary>
        private void pdf_ProgressChanged(double current, double overall) {

            if (pbRendering.Value != (int)(overall * 10))
                pbRendering.Value = (int)(overall * 10);
        }

        /// <summary>
        /// Finishes the report after the background worker ends. If the worker was not cancelled,
        /// this fixes table-of-contents page numbers when requested, moves the document to the
        /// export folder, converts it to PDF if settings ask for it, launches or offers to save
        /// each output, and deletes any output the user declines to save. If the worker was
        /// cancelled, it shows any error message instead. The form closes with OK in every case.
        /// </summary>
        private void docxProcessor_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs eargs) {
            string strPDF = Selmetra.Thermography.IRAccess.Language.LanguageLookup.GetString("PDF") + " (*.pdf)|*.pdf";
            string strWord = Selmetra.Thermography.IRAccess.Language.LanguageLookup.GetString("DOCUMENT") + " (*.docx)|*.docx";
            string[] prompts;
            string[] files;
            bool ret;
            string outPdf;
            // Read handles keyed by path, opened on outputs that were not launched. Each is closed
            // when its save dialog returns, and any left over are closed in the finally block.
            System.Collections.Generic.Dictionary<string, FileStream> fileHandles = new Dictionary<string, FileStream>();
            
            // Progress milestones: 25 on entry, 50 after the table of contents, 75 before
            // launching or saving, and 100 at the end.
            pbRendering.Value = 25;

            try {
                if (!eargs.Cancelled) {
                    
                    // The PDF sits beside the document, with the same name and a .pdf extension.
                    outPdf = Path.ChangeExtension(docxProcessor.OutputFileName, ".pdf");
                    
                    // Part 1 of conversion - docx to PDF to cache page numbers. Necessary if
                    // Table of Contents is included.
                    if (ReportConfig.IncTableOfContents) {
                        //Generate PDF
                        ret = Tools.GeneratePdf(docxProcessor.OutputFileName, outPdf);
                        // Page numbers are read from the generated PDF into the processor's TOC
                        // entries and written into a new .docx, which replaces the original. If
                        // the PDF could not be made, the document keeps its table of contents
                        // without page numbers.
                        if (ret && File.Exists(outPdf)) {
                            GC.Collect(0);
                            Tools.GetPageNumber(outPdf, docxProcessor.TocEntries);
                            GC.Collect(0);
                            // Convert Word Doc to include new page numbers
                            DocxTagTranslator tagTranslator = new DocxTagTranslator();
                            string newDocx = Path.ChangeExtension(Path.GetTempFileName(), ".docx");
                            tagTranslator.InsertTOCPageNumbers(docxProcessor.OutputFileName, docxProcessor.TocEntries, newDocx);
                            pbRendering.Value = 50;

                            try {
                                // The replacement is a delete followed by a move; failures are
                                // ignored and the document is used as it stands.
                                File.Delete(docxProcessor.OutputFileName);
                                File.Move(newDocx, docxProcessor.OutputFileName);
                            } catch { // Bail and continue.
                            }
                            try {
                                // This PDF only supplied page numbers and is removed; failures are
                                // ignored.
                                if (File.Exists(outPdf))
                                    File.Delete(outPdf);
                            } catch { // Bail and continue.
                            }
                        }
                    }
                    // But first rename the output file so that it's a bit more meaningful than a random temp file name
                    string newOutputName = Selmetra.Thermography.SmartView.Properties.Settings.Default.ReportExportFolder + System.IO.Path.DirectorySeparatorChar
                        + Selmetra.Thermography.IRAccess.Language.LanguageLookup.GetString("DOCUMENT") + "_" + DateTime.Now.ToString("yyMMddhhmmss") + ".docx";
                    // Creating, closing and deleting an empty file at the target checks that the
                    // export folder can be written before copying. If any step throws, the
                    // document keeps its temp name and location.
                    try {
                        FileStream newFile = File.Create(newOutputName);
                        newFile.Close();
                        newFile.Dispose();
                        File.Delete(newOutputName);
                        // Copy and then delete moves the document. OutputFileName is updated only
                        // after both steps succeed.
                        File.Copy(docxProcessor.OutputFileName, newOutputName);
                        File.Delete(docxProcessor.OutputFileName);
                        docxProcessor.OutputFileName = newOutputName;
                    } catch {
                        // If it fails to copy for some reason just go with the original
                    }
                    // Two slots: the document and an optional PDF. An empty slot means there is
                    // nothing to deliver, and each prompt is the save-dialog filter for its file.
                    files = new string[] { docxProcessor.OutputFileName, string.Empty };
                    prompts = new string[] { strWord, string.Empty };

                    // DOCX leaves the slots as they are; PDF and BOTH convert the document and
                    // fill the slots below.
                    switch (Selmetra.Thermography.SmartView.Properties.Settings.Default.ReportOutputFormat) {
                        case Base.Settings.ReportGenerationOutputFormats.DOCX:
                            // Nothing to do here, bail.
                            break;
                        case Base.Settings.ReportGenerationOutputFormats.PDF:
                        case Base.Settings.ReportGenerationOutputFormats.BOTH: {
                                // Update forces the label to paint before the synchronous
                                // conversion starts, and again after it is hidden.
                                PDFlabel.Visible = true;
                                PDFlabel.Invalidate();
                                this.Update();

                                //now generate the PDF
                                outPdf = Path.ChangeExtension(docxProcessor.OutputFileName, ".pdf");
                                ret = Tools.GeneratePdf(docxProcessor.OutputFileName, outPdf);
                                PDFlabel.Visible = false;
                                PDFlabel.Invalidate();
                                this.Update();

                                // With PDF only, a successful conversion puts the PDF in the first
                                // slot and deletes the .docx. With BOTH, the PDF fills the second
                                // slot. A failed conversion leaves the document as the only
                                // output.
                                switch (Selmetra.Thermography.SmartView.Properties.Settings.Default.ReportOutputFormat) {
                                    case Base.Settings.ReportGenerationOutputFormats.PDF:
                                        //do not open the docx
                                        if (ret) {
                                            files[0] = outPdf;
                                            prompts[0] = strPDF;
                                            File.Delete(docxProcessor.OutputFileName);
                                        }
                                        break;
                                    case Base.Settings.ReportGenerationOutputFormats.BOTH:
                                        if (ret) {
                                            files[1] = outPdf;
                                            prompts[1] = strPDF;
                                        }
                                        break;
                                }
                                break;
                            }
                    }

                    pbRendering.Value = 75;

                    // Each non-empty output is opened with its associated program. A file that
                    // starts, or that exists with zero length, is set to null, so it is neither
                    // locked nor offered for saving below.
                    if (Selmetra.Thermography.SmartView.Properties.Settings.Default.LaunchReportOnCompletion) {
                        for (int i = 0; i < files.Length; i++) {
                            bool started = false;
                            if (files[i].Length > 0 && File.Exists(files[i]) && new FileInfo(files[i]).Length > 0) {
                                try {
                                    System.Diagnostics.Process proc = System.Diagnostics.Process.Start(files[i]);
                                    started = true;
                                    // Process.Start can return null when no new process is
                                    // created; only real processes are recorded in
                                    // processesStarted.
                                    if (proc != null)
                                        processesStarted.Add(proc);
                                } catch (System.Exception) {
                                    started = false;
                                }
                            } else
                                if (files[i].Length > 0 && File.Exists(files[i]) && new FileInfo(files[i]).Length == 0)
                                files[i] = null;

                            if (started)
                                files[i] = null;
                        }
                    }

                    // Remaining outputs are opened read-only; a path listed twice gets only one
                    // handle.
                    foreach (string path in files) {
                        if ((!string.IsNullOrEmpty(path)) && (!fileHandles.ContainsKey(path)) && File.Exists(path)) {
                            // Open input file for read-only if not being used somewhere else for launching.
                            FileStream handle = File.OpenRead(path);
                            fileHandles.Add(path, handle);
                        }
                    }

                    for (int i = 0; i < files.Length; i++) {
                        // Each remaining output gets its own save dialog, with its own filter,
                        // starting in the last export folder.
                        if (!string.IsNullOrEmpty(files[i]) && (File.Exists(files[i])) && (files[i].Length > 0)) {
                            DialogResult dr = DialogResult.Cancel;
                            try {
                                this.saveFileDialog.InitialDirectory = Selmetra.Thermography.SmartView.Properties.Settings.Default.ReportExportFolder;
                                this.saveFileDialog.Title = Selmetra.Thermography.IRAccess.Language.LanguageLookup.GetString("SAVE_REPORT");
                                this.saveFileDialog.FileName = string.Empty;
                                this.saveFileDialog.Filter = prompts[i];
                                dr = saveFileDialog.ShowDialog(this);
                            } finally {
                                // The file's own handle is released in finally, whatever the
                                // dialog returns, so the copy and delete below can proceed.
                                if (fileHandles.ContainsKey(files[i])) {
                                    fileHandles[files[i]].Close();
                                    fileHandles[files[i]].Dispose();
                                    fileHandles.Remove(files[i]);
                                }
                            }

                            if (dr == DialogResult.OK) {
                                // Saving to the file's current path leaves it in place. Otherwise
                                // the target is replaced and the output is moved there, unless the
                                // target is another output still held open.
                                if (files[i].CompareTo(saveFileDialog.FileName) != 0) {
                                    // Leave the target alone if its file handle belongs to another export item
                                    if (!fileHandles.ContainsKey(saveFileDialog.FileName)) {
                                        if (File.Exists(saveFileDialog.FileName))
                                            File.Delete(saveFileDialog.FileName);

                                        if (File.Exists(files[i])) {
                                            File.Copy(files[i], saveFileDialog.FileName);
                                            File.Delete(files[i]);
                                        }
                                    }
                                }
                                // Update last save report directory
                                string suggestedPath = System.IO.Path.GetDirectoryName(saveFileDialog.FileName);
                                // The chosen folder becomes the starting folder for later saves
                                // and is written to settings.
                                Selmetra.Thermography.SmartView.Properties.Settings.Default.ReportExportFolder = suggestedPath;
                                Selmetra.Thermography.SmartView.Properties.Settings.Default.Save();
                            } else {
                                // Declining to save deletes the output; failures are ignored.
                                try {
                                    File.Delete(files[i]);
                                } catch {
                                }
                            }
                        }
                    }
                } else if (docxProcessor.ErrorMessage != null) {
                    // When the worker was cancelled, a non-null error message from the processor
                    // is shown.
                    MessageBox.Show(docxProcessor.ErrorMessage);
                }
            } finally {
                // Make sure we close all file handles before exiting
                if (fileHandles.Count > 0) {
                    // Closes any handles left open by an exception or by files that were skipped.
                    foreach (KeyValuePair<string, FileStream> fileHandle in fileHandles) {
                        fileHandle.Value.Close();
                        fileHandle.Value.Dispose();
                    }
                }
                pbRendering.Value = 100;
            }
            // The form closes with OK even when the worker was cancelled or failed.
            System.GC.Collect();
            DialogResult = DialogResult.OK;
            Close();
        }

        /// <summary>
        /// Selects the first list item whose text equals ActiveTemplateName. An empty name is first
        /// replaced by the first item's text, so that item is chosen.
        /// </summary>
        private void SelectActiveTemplate() {
            foreach (ListViewItem item in this.availableReportsListCtrl.Items) {
                if (String.IsNullOrEmpty(ActiveTemplateName)) {
                    ActiveTemplateName = item.Text;
                }

                if (item.Text == ActiveTemplateName) {
                    item.Selected = true;
                    break;
                }
            }
        }
        /// <summary>
        /// Lets the user pick a new template folder, starting from the folder shown. If the chosen
        /// folder needs template conversion, the conversion dialog must end with OK; otherwise the
        /// method returns without reloading the list. In every other case the wizard reloads on
        /// step 2 using the folder in settings.
        /// </summary>
        private void SelectReportDirectoryButton_Click(object sender, EventArgs e) {
            if (folderBrowserDialog != null) {
                folderBrowserDialog.SelectedPath = this.reportDirectoryTextBox.Text;
                folderBrowserDialog.ShowNewFolderButton = true;

                if (folderBrowserDialog.ShowDialog() == System.Windows.Forms.DialogResult.OK) {
                    string selectedPath = folderBrowserDialog.SelectedPath;
                    Selmetra.Thermography.SmartView.Properties.Settings.Default.reportTemplateFolder = selectedPath;

                    //Check to see if this directory contains older style BIRT reports. If so, offer to convert them.
                    if (ReportTemplateConversionDialog.IsReportConversionRequired(Selmetra.Thermography.SmartView.Properties.Settings.Default.reportTemplateFolder)) {
                        var result = DialogResult.OK;
                        using (var dlg = new ReportTemplateConversionDialog()) {
                            result = dlg.ShowDialog();
                        }
                        if (result != DialogResult.OK)
                            return; // Bail here and let user select a different folder.
                    }
                }
            }

            ReportWizard_LoadPage(2);
        }

        /// <summary>
        /// Keeps allowReportGeneration in step with image checkbox changes.
        /// </summary>
        private void AvailableImagesListCtrl_ItemChecked(object sender, ItemCheckedEventArgs e) {
            SetReportGenerationEnable();
        }

        /// <summary>
        /// Same recheck when a template item is checked.
        /// </summary>
        private void AvailableReportsListCtrl_ItemChecked(object sender, ItemCheckedEventArgs e) {
            SetReportGenerationEnable();
        }

        /// <summary>
        /// Same recheck when the template selection changes.
        /// </summary>
        private void AvailableReportsListCtrl_ItemSelectionChanged(object sender, ListViewItemSelectionChangedEventArgs e) {
            SetReportGenerationEnable();
        }

        #region Windows Form Designer generated fields and code
        private System.Windows.Forms.Label PDFlabel;

        /// <summary>
        /// Name used to pick the template item; an empty name means the first item is used.
        /// </summary>
        private string activeTemplateName;
        /// <summary>
        /// Set only by SetReportGenerationEnable and read by Finish.
        /// </summary>
        private bool allowReportGeneration;
        private List<IsiImage> availableImages;
        private ListView availableImagesListCtrl;
        private ImageList availableIsiImagesLarge;
        private Selmetra.Thermography.SmartView.Base.RenderingEngine.RenderingEngine renderingEngine;
        private ListView availableReportsListCtrl;
        private System.Windows.Forms.Button backButton;
        private System.Windows.Forms.Panel buttonsPanel;
        private System.Windows.Forms.Button cancelButton;
        private System.Windows.Forms.Button clearAllButton;
        private System.ComponentModel.Container components;
        private Selmetra.Thermography.SmartView.Reporting.Docx.DocxProcessor docxProcessor;
        private System.Windows.Forms.Button finishButton;
        private FolderBrowserDialog folderBrowserDialog;
        private Button helpButton;
        private Selmetra.Thermography.IRAccess.Utilities.ImageCache imageCache;
        private Button nextButton;
        /// <summary>
        /// The caller's config object; it receives the working copy's values on Finish.
        /// </summary>
        private IReportConfig originalReportConfig;
        private ProgressBar pbRendering;
        private ReportConfigurationCtrl reportConfigurationCtrl;
        private System.Windows.Forms.Label reportDirectoryLabel;
        private System.Windows.Forms.TextBox reportDirectoryTextBox;
        private ImageList reportThumbnails;
        private SaveFileDialog saveFileDialog;
        private System.Windows.Forms.Button selectAllButton;
        private System.Windows.Forms.Button selectReportDirectoryButton;
        /// <summary>
        /// Template of the selected list item; step 3 hands it to the configuration control.
        /// </summary>
        private IReportTemplateInfo selectedTemplate;
        private Splitter splitter1;
        private Selmetra.Thermography.SmartView.Components.ImageInfoCtrl step1InfoDisplay;
        private Panel step1Panel;
        private Label step1Title;
        private TextBox step2InfoDisplay;
        private Panel step2Panel;
        private Label step2Title;
        private TextBox step3InfoDisplay;
        private Panel step3Panel;
        private Label step3Title;
        /// <summary>
        /// Current wizard step, from 1 to 3 once loaded. It starts at 0, so the first value
        /// assigned to StepNumber always applies.
        /// </summary>
        private int stepNumber;
        private Panel tabbedPanel;
        private Panel untabbedPanel;
        private PictureBox wizardIcon;
        /// <summary>
        /// Copy of the caller's config that the configuration control edits.
        /// </summary>
        private IReportConfig workingReportConfig;
        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent() {
            this.components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(ReportWizard));
            this.cancelButton = new System.Windows.Forms.Button();
            this.backButton = new System.Windows.Forms.Button();
            this.nextButton = new System.Windows.Forms.Button();
            this.finishButton = new System.Windows.Forms.Button();
            this.helpButton = new System.Windows.Forms.Button();
            this.availableIsiImagesLarge = new System.Windows.Forms.ImageList(this.components);
            this.step2InfoDisplay = new System.Windows.Forms.TextBox();
            this.wizardIcon = new System.Windows.Forms.PictureBox();
            this.reportThumbnails = new System.Windows.Forms.ImageList(this.components);
            this.step3Title = new System.Windows.Forms.Label();
            this.buttonsPanel = new System.Windows.Forms.Panel();
            this.PDFlabel = new System.Windows.Forms.Label();
            this.pbRendering = new System.Windows.Forms.ProgressBar();
            this.untabbedPanel = new System.Windows.Forms.Panel();
            this.step1InfoDisplay = new Selmetra.Thermography.SmartView.Components.ImageInfoCtrl();
            this.step3InfoDisplay = new System.Windows.Forms.TextBox();
            this.splitter1 = new System.Windows.Forms.Splitter();
            this.tabbedPanel = new System.Windows.Forms.Panel();
            this.step3Panel = new System.Windows.Forms.Panel();
            this.reportConfigurationCtrl = new ReportConfigurationCtrl();
            this.step2Panel = new System.Windows.Forms.Panel();
            this.selectReportDirectoryButton = new System.Windows.Forms.Button();
            this.reportDirectoryLabel = new System.Windows.Forms.Label();
            this.reportDirectoryTextBox = new System.Windows.Forms.TextBox();
            this.availableReportsListCtrl = new System.Windows.Forms.ListView();
            this.step2Title = new System.Windows.Forms.Label();
            this.step1Panel = new System.Windows.Forms.Panel();
            this.clearAllButton = new System.Windows.Forms.Button();
            this.selectAllButton = new System.Windows.Forms.Button();
            this.step1Title = new System.Windows.Forms.Label();
            this.availableImagesListCtrl = new System.Windows.Forms.ListView();
            this.folderBrowserDialog = new System.Windows.Forms.FolderBrowserDialog();
            this.saveFileDialog = new System.Windows.Forms.SaveFileDialog();
            this.docxProcessor = new Selmetra.Thermography.SmartView.Reporting.Docx.DocxProcessor();
            ((System.ComponentModel.ISupportInitialize)(this.wizardIcon)).BeginInit();
            this.buttonsPanel.SuspendLayout();
            this.untabbedPanel.SuspendLayout();
            this.tabbedPanel.SuspendLayout();
            this.step3Panel.SuspendLayout();
            this.step2Panel.SuspendLayout();
            this.step1Panel.SuspendLayout();
            this.SuspendLayout();
            // 
            // cancelButton
            // 
            resources.ApplyResources(this.cancelButton, "cancelButton");
            this.cancelButton.Name = "cancelButton";
            this.cancelButton.Click += new System.EventHandler(this.cancelButton_Click);
            // 
            // backButton
            // 
            resources.ApplyResources(this.backButton, "backButton");
            this.backButton.Name = "backButton";
            this.backButton.Click += new System.EventHandler(this.backButton_Click);
            // 
            // nextButton
            // 
            resources.ApplyResources(this.nextButton, "nextButton");
            this.nextButton.Name = "nextButton";
            this.nextButton.Click += new System.EventHandler(this.nextButton_Click);
            // 
            // finishButton
            // 
            resources.ApplyResources(this.finishButton, "finishButton");
            this.finishButton.Name = "finishButton";
            this.finishButton.Click += new System.EventHandler(this.finishButton_Click);
            // 
            // helpButton
            // 
            resources.ApplyResources(this.helpButton, "helpButton");
            this.helpButton.Name = "helpButton";
            this.helpButton.Click += new System.EventHandler(this.helpButton_Click);
            // 
            // availableIsiImagesLarge
            // 
            this.availableIsiImagesLarge.ImageStream = ((System.Windows.Forms.ImageListStreamer)(resources.GetObject("availableIsiImagesLarge.ImageStream")));
            this.availableIsiImagesLarge.TransparentColor = System.Drawing.Color.Transparent;
            this.availableIsiImagesLarge.Images.SetKeyName(0, "IR20090611_0000.jpg");
            this.availableIsiImagesLarge.Images.SetKeyName(1, "IR20090611_0009.jpg");
            // 
            // step2InfoDisplay
            // 
            resources.ApplyResources(this.step2InfoDisplay, "step2InfoDisplay");
            this.step2InfoDisplay.Name = "step2InfoDisplay";
            this.step2InfoDisplay.ReadOnly = true;
            // 
            // wizardIcon
            // 
            resources.ApplyResources(this.wizardIcon, "wizardIcon");
            this.wizardIcon.BorderStyle = System.Windows.Forms.BorderStyle.Fixed3D;
            this.wizardIcon.Name = "wizardIcon";
            this.wizardIcon.TabStop = false;
            // 
            // reportThumbnails
            // 
            this.reportThumbnails.ImageStream = ((System.Windows.Forms.ImageListStreamer)(resources.GetObject("reportThumbnails.ImageStream")));
            this.reportThumbnails.TransparentColor = System.Drawing.Color.Transparent;
            this.reportThumbnails.Images.SetKeyName(0, "");
            this.reportThumbnails.Images.SetKeyName(1, "");
            // 
            // step3Title
            // 
            resources.ApplyResources(this.step3Title, "step3Title");
            this.step3Title.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.step3Title.Name = "step3Title";
            // 
            // buttonsPanel
            // 
            this.buttonsPanel.Controls.Add(this.PDFlabel);
            this.buttonsPanel.Controls.Add(this.pbRendering);
            this.buttonsPanel.Controls.Add(this.cancelButton);
            this.buttonsPanel.Controls.Add(this.backButton);
            this.buttonsPanel.Controls.Add(this.nextButton);
            this.buttonsPanel.Controls.Add(this.finishButton);
            this.buttonsPanel.Controls.Add(this.helpButton);
            resources.ApplyResources(this.buttonsPanel, "buttonsPanel");
            this.buttonsPanel.Name = "buttonsPanel";
            // 
            // PDFlabel
            // 
            resources.ApplyResources(this.PDFlabel, "PDFlabel");
            this.PDFlabel.Name = "PDFlabel";
            // 
            // pbRendering
            // 
            resources.ApplyResources(this.pbRendering, "pbRendering");
            this.pbRendering.Name = "pbRendering";
            // 
            // untabbedPanel
            // 
            this.untabbedPanel.Controls.Add(this.wizardIcon);
            this.untabbedPanel.Controls.Add(this.step1InfoDisplay);
            this.untabbedPanel.Controls.Add(this.step3InfoDisplay);
            this.untabbedPanel.Controls.Add(this.step2InfoDisplay);
            resources.ApplyResources(this.untabbedPanel, "untabbedPanel");
            this.untabbedPanel.Name = "untabbedPanel";
            // 
            // step1InfoDisplay
            // 
            resources.ApplyResources(this.step1InfoDisplay, "step1InfoDisplay");
            this.step1InfoDisplay.Name = "step1InfoDisplay";
            // 
            // step3InfoDisplay
            // 
            resources.ApplyResources(this.step3InfoDisplay, "step3InfoDisplay");
            this.step3InfoDisplay.Name = "step3InfoDisplay";
            this.step3InfoDisplay.ReadOnly = true;
            // 
            // splitter1
            // 
            resources.ApplyResources(this.splitter1, "splitter1");
            this.splitter1.Name = "splitter1";
            this.splitter1.TabStop = false;
            // 
            // tabbedPanel
            // 
            this.tabbedPanel.Controls.Add(this.step3Panel);
            this.tabbedPanel.Controls.Add(this.step2Panel);
            this.tabbedPanel.Controls.Add(this.step1Panel);
            resources.ApplyResources(this.tabbedPanel, "tabbedPanel");
            this.tabbedPanel.Name = "tabbedPanel";
            // 
            // step3Panel
            // 
            resources.ApplyResources(this.step3Panel, "step3Panel");
            this.step3Panel.Controls.Add(this.reportConfigurationCtrl);
            this.step3Panel.Controls.Add(this.step3Title);
            this.step3Panel.Name = "step3Panel";
            // 
            // reportConfigurationCtrl
            // 
            resources.ApplyResources(this.reportConfigurationCtrl, "reportConfigurationCtrl");
            this.reportConfigurationCtrl.Name = "reportConfigurationCtrl";
            // 
            // step2Panel
            // 
            this.step2Panel.Controls.Add(this.selectReportDirectoryButton);
            this.step2Panel.Controls.Add(this.reportDirectoryLabel);
            this.step2Panel.Controls.Add(this.reportDirectoryTextBox);
            this.step2Panel.Controls.Add(this.availableReportsListCtrl);
            this.step2Panel.Controls.Add(this.step2Title);
            resources.ApplyResources(this.step2Panel, "step2Panel");
            this.step2Panel.Name = "step2Panel";
            // 
            // selectReportDirectoryButton
            // 
            resources.ApplyResources(this.selectReportDirectoryButton, "selectReportDirectoryButton");
            this.selectReportDirectoryButton.Name = "selectReportDirectoryButton";
            this.selectReportDirectoryButton.UseVisualStyleBackColor = true;
            this.selectReportDirectoryButton.Click += new System.EventHandler(this.SelectReportDirectoryButton_Click);
            // 
            // reportDirectoryLabel
            // 
            resources.ApplyResources(this.reportDirectoryLabel, "reportDirectoryLabel");
            this.reportDirectoryLabel.Name = "reportDirectoryLabel";
            // 
            // reportDirectoryTextBox
            // 
            resources.ApplyResources(this.reportDirectoryTextBox, "reportDirectoryTextBox");
            this.reportDirectoryTextBox.Name = "reportDirectoryTextBox";
            this.reportDirectoryTextBox.ReadOnly = true;
            // 
            // availableReportsListCtrl
            // 
            resources.ApplyResources(this.availableReportsListCtrl, "availableReportsListCtrl");
            this.availableReportsListCtrl.HideSelection = false;
            this.availableReportsListCtrl.LargeImageList = this.reportThumbnails;
            this.availableReportsListCtrl.MultiSelect = false;
            this.availableReportsListCtrl.Name = "availableReportsListCtrl";
            this.availableReportsListCtrl.UseCompatibleStateImageBehavior = false;
            this.availableReportsListCtrl.ItemSelectionChanged += new System.Windows.Forms.ListViewItemSelectionChangedEventHandler(this.AvailableReportsListCtrl_ItemSelectionChanged);
            this.availableReportsListCtrl.SelectedIndexChanged += new System.EventHandler(this.availableReportsListCtrl_SelectedIndexChanged);
            // 
            // step2Title
            // 
            resources.ApplyResources(this.step2Title, "step2Title");
            this.step2Title.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.step2Title.Name = "step2Title";
            // 
            // step1Panel
            // 
            this.step1Panel.Controls.Add(this.clearAllButton);
            this.step1Panel.Controls.Add(this.selectAllButton);
            this.step1Panel.Controls.Add(this.step1Title);
            this.step1Panel.Controls.Add(this.availableImagesListCtrl);
            resources.ApplyResources(this.step1Panel, "step1Panel");
            this.step1Panel.Name = "step1Panel";
            // 
            // clearAllButton
            // 
            resources.ApplyResources(this.clearAllButton, "clearAllButton");
            this.clearAllButton.Name = "clearAllButton";
            this.clearAllButton.Click += new System.EventHandler(this.clearAllButton_Click);
            // 
            // selectAllButton
            // 
            resources.ApplyResources(this.selectAllButton, "selectAllButton");
            this.selectAllButton.Name = "selectAllButton";
            this.selectAllButton.Click += new System.EventHandler(this.selectAllButton_Click);
            // 
            // step1Title
            // 
            resources.ApplyResources(this.step1Title, "step1Title");
            this.step1Title.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.step1Title.Name = "step1Title";
            // 
            // availableImagesListCtrl
            // 
            resources.ApplyResources(this.availableImagesListCtrl, "availableImagesListCtrl");
            this.availableImagesListCtrl.CheckBoxes = true;
            this.availableImagesListCtrl.LargeImageList = this.availableIsiImagesLarge;
            this.availableImagesListCtrl.MultiSelect = false;
            this.availableImagesListCtrl.Name = "availableImagesListCtrl";
            this.availableImagesListCtrl.UseCompatibleStateImageBehavior = false;
            this.availableImagesListCtrl.ItemChecked += new System.Windows.Forms.ItemCheckedEventHandler(this.AvailableImagesListCtrl_ItemChecked);
            this.availableImagesListCtrl.SelectedIndexChanged += new System.EventHandler(this.availableImagesListCtrl_SelectedIndexChanged);
            // 
            // docxProcessor
            // 
            this.docxProcessor.DefaultDistanceUnit = Selmetra.Thermography.IRAccess.MeasurementUnitSystem.SI;
            this.docxProcessor.DefaultTempUnit = Selmetra.Thermography.IRAccess.TemperatureUnit.Fahrenheit;
            this.docxProcessor.ErrorMessage = "";
            this.docxProcessor.ParentLanguage = "";
            this.docxProcessor.ReportSettings = null;
            this.docxProcessor.WarningMessage = "";
            this.docxProcessor.WorkerReportsProgress = true;
            this.docxProcessor.WorkerSupportsCancellation = true;
            this.docxProcessor.ProgressChanged += new System.ComponentModel.ProgressChangedEventHandler(this.docxProcessor_ProgressChanged);
            this.docxProcessor.RunWorkerCompleted += new System.ComponentModel.RunWorkerCompletedEventHandler(this.docxProcessor_RunWorkerCompleted);
            // 
            // ReportWizard
            // 
            resources.ApplyResources(this, "$this");
            this.Controls.Add(this.tabbedPanel);
            this.Controls.Add(this.untabbedPanel);
            this.Controls.Add(this.buttonsPanel);
            this.Controls.Add(this.splitter1);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.SizableToolWindow;
            this.Name = "ReportWizard";
            this.ShowIcon = false;
            this.Load += new System.EventHandler(this.ReportWizard_Load);
            ((System.ComponentModel.ISupportInitialize)(this.wizardIcon)).EndInit();
            this.buttonsPanel.ResumeLayout(false);
            this.buttonsPanel.PerformLayout();
            this.untabbedPanel.ResumeLayout(false);
            this.untabbedPanel.PerformLayout();
            this.tabbedPanel.ResumeLayout(false);
            this.tabbedPanel.PerformLayout();
            this.step3Panel.ResumeLayout(false);
            this.step2Panel.ResumeLayout(false);
            this.step2Panel.PerformLayout();
            this.step1Panel.ResumeLayout(false);
            this.ResumeLayout(false);

        }
        #endregion
    }
}
