/*
 * A modal dialog that edits the application preferences held in Properties.Settings.Default. The
 * constructor builds the controls, applies translated captions and captures the current settings
 * as a baseline; Load then fills every control from that baseline while the initializing flag
 * keeps the change handlers from writing. While the dialog is open, most handlers write straight
 * into the settings object, so OK only serializes the severity grid to XML and saves, while Cancel
 * writes the baseline values back. Loading another settings file captures a new baseline and
 * re-runs Load. A language change swaps the temperature list between the full and SI-only enums,
 * and a notice is shown in the new language.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Threading;
using System.Web;
using System.Windows.Forms;
using Selmetra.Thermography.IRAccess;
using Selmetra.Thermography.IRAccess.Language;
using Selmetra.Thermography.SmartView.Base.Settings;
using Selmetra.Thermography.SmartView.Components;
using Selmetra.Thermography.SmartView.Properties;
using Selmetra.Thermography.SmartView.Reporting.Docx;
using Selmetra.Thermography.Utils;

namespace Selmetra.Thermography.SmartView
{

    ///////////////////////////////////////////////////////////////////////////////
    ///Summary:
    ///    Event handler for user preferences form.
    /// </summary>
    public class PreferencesForm : Form
    {
        /// <summary>
        /// Passed as the topic to PDFHelp.ShowHelp together with HelpNavigator.Topic and the help
        /// file name taken from settings.
        /// </summary>
        private const string helpTopic = "2.7 ";

        /// <summary>
        /// True only while PreferencesForm_Load runs. Every change handler checks it and returns
        /// without writing, so the values Load puts into the controls are not written back into the
        /// settings as edits.
        /// </summary>
        private bool initializing;

        private FormConfigurationHelper formConfig;

        /// <summary>
        /// This field and the others down to initialGenerationFormat, including reportDirectory and
        /// settingsFile, are the baseline filled by GrabInitialSettings. Load fills the controls
        /// from them, cancelButton_Click writes them back, and okButton_Click compares
        /// initialLanguage with the language that was saved.
        /// </summary>
        private ImageSortMode initialWindowSortMode;

        /// <summary>
        /// Used to choose the Japanese or general unit lists in Load, and as the reference point
        /// for the language-change notice shown after OK.
        /// </summary>
        private Selmetra.Thermography.IRAccess.Language.OSLanguageHandler initialLanguage;
        private TemperatureUnit initialTemperatureUnit;
        private MeasurementUnitSystem initialDistanceUnit;
        /// <summary>
        /// Holds 1 for tenths or 2 for hundredths, the values written by the two precision radio
        /// handlers. Cancel writes it back.
        /// </summary>
        private Int32 initialTemperatureDisplayPrecision;
        private bool initialFixedImage;
        private bool initialResizeLargeImages;
        private bool initialAutoEditMarkerProperties;
        /// <summary>
        /// The severity list as stored text, which FillSeverityInfoGrid decodes and parses. The
        /// stored setting is written only in okButton_Click, so Cancel has nothing to restore for
        /// it.
        /// </summary>
        private string initialSeverityInfo;
        /// <summary>
        /// This field and settingsFile are part of the baseline even though their names lack the
        /// initial prefix. They are refreshed when a settings file is loaded, because
        /// GrabInitialSettings runs again.
        /// </summary>
        private string reportDirectory;
        private string settingsFile;
        private bool initialLaunchReport;
        private bool initialCheckWebUpdates;
        private ReportGenerationOutputFormats initialGenerationFormat;

        /// <summary>
        /// Disposed in Dispose when it is not null.
        /// </summary>
        private System.ComponentModel.Container components;
        private System.Windows.Forms.TabControl tabControl;
        private System.Windows.Forms.Label languagePrompt;
        private System.Windows.Forms.Label windowSortByPrompt;
        private System.Windows.Forms.Panel buttonsPanel;
        private System.Windows.Forms.Button helpButton;
        private System.Windows.Forms.Button okButton;
        private System.Windows.Forms.Button cancelButton;
        private System.Windows.Forms.Panel tabControlPanel;
        private System.Windows.Forms.TabPage applicationTab;
        private System.Windows.Forms.Label temperatureUnitPrompt;
        private System.Windows.Forms.ComboBox windowSortByComboBox;
        private EnumComboBox temperatureUnitComboBox;
        private System.Windows.Forms.CheckBox fixedImageCheckBox;
        private System.Windows.Forms.CheckBox autoEditMarkerPropertiesCheckBox;
        private System.Windows.Forms.CheckBox resizeLargeImagesCheckBox;
        private System.Windows.Forms.TabPage filesTab;
        private System.Windows.Forms.Button selectReportDirectoryButton;
        private System.Windows.Forms.Button selectSettingsFileButton;
        private System.Windows.Forms.Label reportDirectoryLabel;
        private System.Windows.Forms.TextBox reportDirectoryTextBox;
        private System.Windows.Forms.Label settingsFileLabel;
        private System.Windows.Forms.TextBox settingsFileTextBox;
        private System.Windows.Forms.OpenFileDialog settingsLocationOpenFileDialog;
        private System.Windows.Forms.Button changeSettingsFileButton;
        private System.Windows.Forms.SaveFileDialog saveSettingsFileLocationDialog;
        private System.Windows.Forms.TabPage reportPrefsTab;
        private System.Windows.Forms.CheckBox launchReportCheckBox;
        private System.Windows.Forms.FolderBrowserDialog reportFolderBrowserDialog;
        private System.Windows.Forms.RadioButton bothRadioButton;
        private System.Windows.Forms.RadioButton docxRadioButton;
        private System.Windows.Forms.RadioButton pdfRadioButton;
        private System.Windows.Forms.GroupBox groupBox1;
        private System.Windows.Forms.CheckBox CheckForUpdatesCheckBox;
        private System.Windows.Forms.RadioButton rbDisplayPrecisionHundredths;
        private System.Windows.Forms.RadioButton rbDisplayPrecisionTenths;
        private System.Windows.Forms.Label displayPrecisionPrompt;
        private System.Windows.Forms.ComboBox languageComboBox;
        private System.Windows.Forms.TabPage severityTab;
        /// <summary>
        /// Column 0 holds the Title and column 1 the Description. The fill code, the serializer and
        /// UpdateTranslations all address the columns by these indexes.
        /// </summary>
        private System.Windows.Forms.DataGridView SeverityData;
        private System.Windows.Forms.DataGridViewTextBoxColumn Title;
        private System.Windows.Forms.DataGridViewTextBoxColumn Description;
        private System.Windows.Forms.DataGridViewTextBoxColumn dataGridViewTextBoxColumn1;
        private System.Windows.Forms.DataGridViewTextBoxColumn dataGridViewTextBoxColumn2;
        /// <summary>
        /// Holds a single delete-row item, rebuilt by Load, whose handler is RowSetForDeletion.
        /// </summary>
        private System.Windows.Forms.ContextMenu contextMenu;
        /// <summary>
        /// Set up through EnumeratedType and SelectedValue in Load. Its list is always
        /// MeasurementUnitSystem; the language only changes its selection and whether it is
        /// enabled.
        /// </summary>
        private EnumComboBox distanceUnitComboBox;
        private System.Windows.Forms.Label distanceUnitPrompt;

        public PreferencesForm()
        {
            // Must run first, because UpdateTranslations and Load assign to controls that are
            // created here.
            this.InitializeComponent();

            // Runs only here, so the captions stay in the language that was active when the dialog
            // was created, even if the language is changed in the dialog.
            UpdateTranslations();

            // The baseline is captured before the form is shown, so it holds the settings as they
            // were when the dialog opened. Load, which the Load event runs later, fills the
            // controls from it.
            this.GrabInitialSettings();

            // The helper receives this form and a new FormSettings instance once the controls and
            // the baseline exist.
            this.formConfig = new FormConfigurationHelper(this, new FormSettings());
        }

        private void UpdateTranslations()
        {
            // Every caption set in InitializeComponent is replaced here by a LanguageLookup
            // string. Two captions get a colon appended to the looked-up text.
            this.Text = IRAccess.Language.LanguageLookup.GetString("PREFERENCES");
            this.applicationTab.Text = IRAccess.Language.LanguageLookup.GetString("APPLICATION");
            this.autoEditMarkerPropertiesCheckBox.Text = IRAccess.Language.LanguageLookup.GetString("EDIT_MARKER_PROPERTIES_WHEN_A_MARKER_IS_CREATED");
            this.bothRadioButton.Text = IRAccess.Language.LanguageLookup.GetString("PDF_AND_MS_WORD_DOCX");
            this.cancelButton.Text = IRAccess.Language.LanguageLookup.GetString("CANCEL");
            this.changeSettingsFileButton.Text = IRAccess.Language.LanguageLookup.GetString("MENU_ITEM_OPEN_FILE");
            this.docxRadioButton.Text = IRAccess.Language.LanguageLookup.GetString("MS_WORD_DOCX");
            this.filesTab.Text = IRAccess.Language.LanguageLookup.GetString("FILES");
            this.fixedImageCheckBox.Text = IRAccess.Language.LanguageLookup.GetString("IMAGE_STAYS_FIXED_EVEN_WHEN_TEMPERATURES_CHANGE");
            this.groupBox1.Text = IRAccess.Language.LanguageLookup.GetString("OUTPUT_FORMATS");
            this.helpButton.Text = IRAccess.Language.LanguageLookup.GetString("HELP");
            this.languagePrompt.Text = IRAccess.Language.LanguageLookup.GetString("LANGUAGE");
            this.launchReportCheckBox.Text = IRAccess.Language.LanguageLookup.GetString("VIEW_REPORT_UPON_GENERATION");
            this.okButton.Text = IRAccess.Language.LanguageLookup.GetString("OK");
            this.pdfRadioButton.Text = IRAccess.Language.LanguageLookup.GetString("PDF");
            this.reportDirectoryLabel.Text = IRAccess.Language.LanguageLookup.GetString("REPORT_TEMPLATE_DIRECTORY") + ":";
            this.reportPrefsTab.Text = IRAccess.Language.LanguageLookup.GetString("REPORTS_TAB");
            this.resizeLargeImagesCheckBox.Text = IRAccess.Language.LanguageLookup.GetString("SHRINK_LARGE_REPORT_IMAGES");
            this.selectReportDirectoryButton.Text = IRAccess.Language.LanguageLookup.GetString("CHANGE");
            this.selectSettingsFileButton.Text = IRAccess.Language.LanguageLookup.GetString("MENU_ITEM_SAVE_AS");
            this.settingsFileLabel.Text = IRAccess.Language.LanguageLookup.GetString("SETTINGS_FILE_LABEL");
            this.temperatureUnitPrompt.Text = IRAccess.Language.LanguageLookup.GetString("TEMPERATURE_UNIT");
            this.distanceUnitPrompt.Text = IRAccess.Language.LanguageLookup.GetString("DISTANCE_TO_TARGET");
            this.windowSortByPrompt.Text = IRAccess.Language.LanguageLookup.GetString("WINDOWS_SORT_METHOD");
            this.CheckForUpdatesCheckBox.Text = IRAccess.Language.LanguageLookup.GetString("CHECK_FOR_WEB_UPDATES_STR");
            this.displayPrecisionPrompt.Text = IRAccess.Language.LanguageLookup.GetString("TEMPERATURE_DISPLAY_PRECISION") + ":";
            this.severityTab.Text = IRAccess.Language.LanguageLookup.GetString("SEVERITY");
            // The header indexes follow the order in which the Title and Description columns are
            // added to the grid in InitializeComponent.
            this.SeverityData.Columns[0].HeaderText = IRAccess.Language.LanguageLookup.GetString("TITLE");
            this.SeverityData.Columns[1].HeaderText = IRAccess.Language.LanguageLookup.GetString("DESCRIPTION");

        }

        /// <summary>
        /// Copies the current values from Properties.Settings.Default into the baseline fields. It
        /// is called by the constructor and again by changeSettingsFileButton_Click after a reload,
        /// so the baseline always reflects the last opened or loaded state.
        /// </summary>
        private void GrabInitialSettings()
        {
            this.initialWindowSortMode = Selmetra.Thermography.SmartView.Properties.Settings.Default.ImageSortMode;
            this.initialLanguage = Selmetra.Thermography.SmartView.Properties.Settings.Default.Language;
            this.initialTemperatureUnit = Selmetra.Thermography.SmartView.Properties.Settings.Default.TemperatureUnit;
            this.initialDistanceUnit = Selmetra.Thermography.SmartView.Properties.Settings.Default.MeasurementSystem;
            this.initialTemperatureDisplayPrecision = Selmetra.Thermography.SmartView.Properties.Settings.Default.TemperatureDisplayPrecision;
            this.initialFixedImage = Selmetra.Thermography.SmartView.Properties.Settings.Default.FixedImage;
            this.initialAutoEditMarkerProperties = Selmetra.Thermography.SmartView.Properties.Settings.Default.EditMarkerPropertiesUponCreation;
            this.initialSeverityInfo = Selmetra.Thermography.SmartView.Properties.Settings.Default.SeverityInfo;
            this.initialResizeLargeImages = Selmetra.Thermography.SmartView.Properties.Settings.Default.ResizeLargeImages;

            // These two paths are read into the same fields that Cancel writes back to
            // reportTemplateFolder and userSelectedConfigFilePath.
            this.reportDirectory = Selmetra.Thermography.SmartView.Properties.Settings.Default.reportTemplateFolder;
            this.settingsFile = Selmetra.Thermography.SmartView.Properties.Settings.Default.userSelectedConfigFilePath;
            this.initialGenerationFormat = Selmetra.Thermography.SmartView.Properties.Settings.Default.ReportOutputFormat;
            this.initialLaunchReport = Selmetra.Thermography.SmartView.Properties.Settings.Default.LaunchReportOnCompletion;
            this.initialCheckWebUpdates = Selmetra.Thermography.SmartView.Properties.Settings.Default.CheckForUpdatesOnStartup;
        }

        /// <summary>
        /// Disposes the components container only when called for an explicit dispose and when it
        /// is not null, then lets the base Form dispose the child controls.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && this.components != null)
            {
                this.components.Dispose();
            }

            base.Dispose(disposing);
        }

        /// <summary>
        /// Fills every control from the captured initial values. The initializing flag stays set
        /// throughout so the change handlers do not write settings while the controls are being
        /// populated. This method is also re-run after a settings file is loaded, which is why each
        /// list is cleared before it is filled again.
        /// </summary>
        private void PreferencesForm_Load(object sender, EventArgs e)
        {
            // Set before any control is touched. It is cleared only at the end of this method, so
            // every assignment in between leaves the settings alone.
            this.initializing = true;

            // Each image loader plugin may add its own preference controls. Each control gets a
            // tab named by its Tag string. If a tab with that text already exists, the control is
            // skipped, so re-running Load does not add the same tab twice.
            foreach (IImageLoaderPlugIn item in ImageLoader.Plugins)
            {
                // A plugin that returns null adds no controls.
                List<Control> pluginControlList = item.GetPlugInPreferencesControls();

                if (pluginControlList != null)
                {
                    foreach (Control ctrl in pluginControlList)
                    {
                        bool found = false;

                        foreach (TabPage tab in this.tabControl.TabPages)
                        {
                            // The Tag is read with as string, so a Tag that is not a string
                            // compares as null. It then never matches an existing tab, and a new
                            // tab is always created for that control.
                            if (tab.Text.CompareTo(ctrl.Tag as string) == 0)
                            {
                                found = true;
                                break;
                            }
                        }

                        if (!found)
                        {
                            // The tab caption is the control's Tag string, which is also the text
                            // the duplicate check compares against.
                            TabPage newPage = new TabPage(ctrl.Tag as string);
                            this.tabControl.TabPages.Add(newPage);
                            newPage.Controls.Add(ctrl);
                            // Docking is set after the control is added to the tab, so the control
                            // fills the whole tab page.
                            ctrl.Dock = DockStyle.Fill;
                        }
                    }
                }
            }

            // sort
            //
            this.windowSortByComboBox.Items.Clear();
                
            IRAccess.Language.LanguageLookup lookup = new IRAccess.Language.LanguageLookup();
            // The order in which these items are added must match the ImageSortMode values. The
            // selected index is cast straight to and from the enum, so index 0 is image time and
            // index 1 is file name.
            this.windowSortByComboBox.Items.Add(IRAccess.Language.LanguageLookup.GetString("IMAGE_TIME"));
            this.windowSortByComboBox.Items.Add(IRAccess.Language.LanguageLookup.GetString("FILE_NAME"));
            // The index comes straight from the enum value, so ImageSortMode's numeric values must
            // stay 0 and 1 in the order the items are added.
            this.windowSortByComboBox.SelectedIndex = (int)this.initialWindowSortMode;


            // language
            //
            this.languageComboBox.DataSource = null;
            this.languageComboBox.Items.Clear();
            // Each OSLanguageHandler item is shown by its NativeName property.
            this.languageComboBox.DisplayMember = "NativeName";

            try
            {
                // get supported languages
                //
                IEnumerable<Selmetra.Thermography.IRAccess.Language.OSLanguageHandler> supportedLanguages = Selmetra.Thermography.IRAccess.Language.OSLanguageHandler.GetSupportedLanguages();

                // populate combo with the supported languages
                this.languageComboBox.DataSource = supportedLanguages;

                // If the stored language is not among the supported ones, nothing is selected. An
                // exception while listing languages is swallowed so the dialog still opens.
                this.languageComboBox.SelectedItem = this.initialLanguage;
            }
            catch (Exception) { }// Don't worry, just let the LanguageHandler take care of it at App start.

            // The distance list always uses the full MeasurementUnitSystem enum. Only its
            // selection and enabled state depend on the language.
            this.distanceUnitComboBox.EnumeratedType = typeof(MeasurementUnitSystem);

            // temperature unit. Special case: there's no "US Customary" units in distance
            //                                 measurement just for Temperature.  So, when the
            //                                 language is "Japanese" we display the SGI and for
            //                                 distance we can still provide the US Customary
            //                                 support.
            //
            if (this.initialLanguage.Equals(new Selmetra.Thermography.IRAccess.Language.OSLanguageHandler("", "ja")))
            {
                // For Japanese, the temperature list is shown from the SI-only UI enum. Centigrade
                // maps to centigrade_UI, and every other unit is shown as fahrenheit_UI.
                this.temperatureUnitComboBox.EnumeratedType = typeof(TemperatureUnit_UI_SIOnly);

                switch (this.initialTemperatureUnit)
                {
                    case IRAccess.TemperatureUnit.Celsius:
                        // For example, a stored Celsius shows as centigrade_UI, while a stored
                        // Fahrenheit, or any other unit, shows as fahrenheit_UI.
                        this.temperatureUnitComboBox.SelectedValue = TemperatureUnit_UI_SIOnly.centigrade_UI;
                        break;
                    default:
                        this.temperatureUnitComboBox.SelectedValue = TemperatureUnit_UI_SIOnly.fahrenheit_UI;
                        break;
                }

                // Distance is shown as SI and locked for Japanese. The matching handler also
                // writes SI, whatever the combo box reports.
                this.distanceUnitComboBox.SelectedValue = MeasurementUnitSystem.SI;

                // And don't allow changing the unit system when we're in Japanese
                //
                this.distanceUnitComboBox.Enabled = false;

            }
            else
            {
                // For every language other than Japanese, the selection comes straight from the
                // baseline temperature unit.
                this.temperatureUnitComboBox.EnumeratedType = typeof(TemperatureUnit_UI);
                this.temperatureUnitComboBox.SelectedValue = this.initialTemperatureUnit;

                this.distanceUnitComboBox.SelectedValue = this.initialDistanceUnit;
                // The combo box is enabled again here, because an earlier pass through the
                // Japanese branch may have disabled it.
                this.distanceUnitComboBox.Enabled = true;
            }

            // Both buttons are cleared first so that exactly one ends up checked. A stored
            // precision of 2 selects hundredths; any other value, including 1, selects tenths.
            this.rbDisplayPrecisionTenths.Checked = false;
            this.rbDisplayPrecisionHundredths.Checked = false;
            // Reads the stored precision rather than the initialTemperatureDisplayPrecision field.
            switch (Selmetra.Thermography.SmartView.Properties.Settings.Default.TemperatureDisplayPrecision)
            {
                case 2:
                    this.rbDisplayPrecisionHundredths.Checked = true;
                    break;
                case 1:
                default:
                    this.rbDisplayPrecisionTenths.Checked = true;
                    break;
            }

            // These assignments raise the CheckedChanged handlers, which do nothing because
            // initializing is still true.
            this.fixedImageCheckBox.Checked = this.initialFixedImage;
            this.autoEditMarkerPropertiesCheckBox.Checked = this.initialAutoEditMarkerProperties;
            this.resizeLargeImagesCheckBox.Checked = this.initialResizeLargeImages;
            this.reportDirectoryTextBox.Text = this.reportDirectory;
            this.settingsFileTextBox.Text = this.settingsFile;
            this.launchReportCheckBox.Checked = this.initialLaunchReport;
            this.CheckForUpdatesCheckBox.Checked = this.initialCheckWebUpdates;

            // A format outside these three cases leaves the radio buttons as they already were.
            switch (this.initialGenerationFormat)
            {
                case ReportGenerationOutputFormats.DOCX:
                    this.docxRadioButton.Checked = true;
                    break;
                case ReportGenerationOutputFormats.PDF:
                    this.pdfRadioButton.Checked = true;
                    break;
                case ReportGenerationOutputFormats.BOTH:
                    this.bothRadioButton.Checked = true;
                    break;
            }

            // Replaces the grid's rows with the baseline severity text. After a settings file is
            // loaded, this is the severity text read from that file.
            this.FillSeverityInfoGrid(this.initialSeverityInfo);

            // The menu is rebuilt on every Load so that re-running Load does not stack duplicate
            // "delete row" entries.
            this.contextMenu.MenuItems.Clear();
            // The menu item is created with the localized delete-row caption and is wired to
            // RowSetForDeletion.
            this.contextMenu.MenuItems.Add(Selmetra.Thermography.IRAccess.Language.LanguageLookup.GetString("DELETE_ROW"), new EventHandler(this.RowSetForDeletion));
            // Cleared last. From here on, any change the user makes is written to settings
            // immediately.
            this.initializing = false;
        }


        /// <summary>
        /// Fills the grid from the stored severity string. The string is HTML-decoded before it is
        /// parsed as XML. The expected shape is Severities containing Severity elements, each with
        /// a Title and a Description; element names are matched case-insensitively.
        /// </summary>
        private void FillSeverityInfoGrid(string severityInfo)
        {
            int cnt = 0; // Does not include the row for entering a new row (see how data grid
                         // works for the clever, behind the scenes "empty row" that's added.

            this.SeverityData.Rows.Clear();

            // An empty string skips parsing and falls through to the defaults. Malformed XML
            // throws out of LoadXml.
            if (severityInfo != string.Empty)
            {
                // getSeverityInfoXML passes text through CleanInput, which turns &, < and > into
                // underscores, so text saved by this form holds no entities that decoding could
                // turn into stray markup.
                string rtnStr = HttpUtility.HtmlDecode(severityInfo);

                System.Xml.XmlDocument doc = new System.Xml.XmlDocument();
                // With no resolver set, external entities and DTDs in the stored text are not
                // fetched.
                doc.XmlResolver = null;
                doc.LoadXml(rtnStr);

                // GetElementsByTagName finds Severity elements at any depth and does not check the
                // root name. For example,
                // "<Severities><Severity><Title>Minor</Title></Severity><Severity><Title></Title></Severity></Severities>"
                // gives one row, "Minor", with an empty description.
                System.Xml.XmlNodeList root = doc.GetElementsByTagName("Severity");
                int i = 0;

                foreach (System.Xml.XmlNode n in root)
                {
                    string Title = "";
                    string Description = "";
                    // Child elements are scanned in order. If a Severity holds two Title elements,
                    // the later one wins, and likewise for Description.
                    foreach (System.Xml.XmlNode item in n)
                    {
                        if (string.Compare(item.Name, "Title",true)==0)
                            Title = item.InnerText;
                        if (string.Compare(item.Name, "Description", true) == 0)
                            Description = item.InnerText;
                    }
                    // Entries with an empty Title are dropped. The row index only advances for
                    // rows that are kept, so the grid stays contiguous.
                    if (Title.Length>0) {
                        // Rows.Add puts the new row before the new-entry row, so after the Clear
                        // above its index equals i.
                        this.SeverityData.Rows.Add();
                        this.SeverityData.Rows[i].Cells[0].Value = Title;
                        this.SeverityData.Rows[i].Cells[1].Value = Description;
                        i++;
                        cnt++;
                    }
                }
            }

            // If no titled entry was found, including when the input is empty, the grid is seeded
            // with the five localized default phrases and blank descriptions.
            if (cnt == 0)
            {
                // Five localized phrases make up the default list. Their descriptions are set to
                // empty strings below.
                string[] defLabels = new string[] 
                {
                    LanguageLookup.GetString("SEVERITY_LEVEL_PHRASE_1"),
                    LanguageLookup.GetString("SEVERITY_LEVEL_PHRASE_2"),
                    LanguageLookup.GetString("SEVERITY_LEVEL_PHRASE_3"),
                    LanguageLookup.GetString("SEVERITY_LEVEL_PHRASE_4"),
                    LanguageLookup.GetString("SEVERITY_LEVEL_PHRASE_5")
                };

                int idx = 0;

                foreach (string defLabel in defLabels)
                {
                    this.SeverityData.Rows.Add();
                    // idx starts at 0 because this branch runs only when no row was added above,
                    // so the grid holds only the new-entry row.
                    this.SeverityData.Rows[idx].Cells[0].Value = defLabel;
                    this.SeverityData.Rows[idx].Cells[1].Value = "";
                    idx++;
                    cnt++;
                }
            }
        }

        /// <summary>
        /// Only the severity list is written here. Every other setting was already written by its
        /// own change handler while the dialog was open. Save persists all of them together.
        /// </summary>
        private void okButton_Click(object sender, EventArgs e)
        {
            // The grid is serialized only here. An edit made to the grid and then cancelled never
            // reaches the stored settings.
            Properties.Settings.Default.SeverityInfo = this.getSeverityInfoXML();
            // The same string is also kept in Constants.SEVERITYINFO.
            Constants.SEVERITYINFO = Properties.Settings.Default.SeverityInfo;
            // Save also persists every value the change handlers wrote while the dialog was open,
            // not just the severity list.
            Properties.Settings.Default.Save();
            // The designer already gives okButton this DialogResult; it is set here as well before
            // Close.
            this.DialogResult = DialogResult.OK;
            this.Close();


            // The language check runs after Close. It compares the baseline captured when the
            // dialog opened, or when a settings file was last loaded, with the value that was just
            // saved, so changing the language and then changing it back shows no warning.
            Selmetra.Thermography.IRAccess.Language.OSLanguageHandler savedSettingsLanguage = Selmetra.Thermography.SmartView.Properties.Settings.Default.Language;

            // A null baseline with a non-null saved value counts as a change. A non-null baseline
            // is compared with Equals. When both are null, no notice is shown.
            if (((this.initialLanguage == null) && (savedSettingsLanguage != null)) ||
                ((this.initialLanguage != null) && !this.initialLanguage.Equals(savedSettingsLanguage)))
            {
                WarnOfLanguageSelectionChange();
            }
        }

        /// <summary>
        /// Serializes the grid to the Severities/Severity/Title/Description shape read by
        /// FillSeverityInfoGrid. Rows whose Title cell is null are skipped; this includes the
        /// grid's blank new-entry row.
        /// </summary>
        private string getSeverityInfoXML()
        {
            System.Xml.XmlDocument doc = new System.Xml.XmlDocument();
            // The root element is Severities, with one Severity element for each kept row. This
            // matches what FillSeverityInfoGrid looks for.
            System.Xml.XmlNode docNode = doc.CreateNode(System.Xml.XmlNodeType.Element, "Severities", null);
            doc.AppendChild(docNode);
            for (int i = 0; i < this.SeverityData.Rows.Count; i++)
            {
                // Only a null Title skips a row. A row whose title is an empty string is still
                // written, but FillSeverityInfoGrid drops it on the next load because its Title is
                // empty.
                if (this.SeverityData.Rows[i].Cells[0].Value != null)
                {
                    System.Xml.XmlNode nodeSeverity = doc.CreateNode(System.Xml.XmlNodeType.Element, "Severity", null);
                    docNode.AppendChild(nodeSeverity);
                    System.Xml.XmlNode nodeTitle = doc.CreateNode(System.Xml.XmlNodeType.Element, "Title", null);
                    // For example, a title typed as "Hot <5C>" is stored as "Hot _5C_".
                    nodeTitle.InnerText = CleanInput((string)this.SeverityData.Rows[i].Cells[0].Value);

                    nodeSeverity.AppendChild(nodeTitle);
                    System.Xml.XmlNode nodeDescription = doc.CreateNode(System.Xml.XmlNodeType.Element, "Description", null);
                    nodeDescription.InnerText = CleanInput((string)this.SeverityData.Rows[i].Cells[1].Value);

                    nodeSeverity.AppendChild(nodeDescription);
                }
            }
            // The XML is returned as it is, without HTML encoding. FillSeverityInfoGrid still
            // decodes it, which leaves text without entities unchanged.
            return doc.OuterXml;
        }

        /// <summary>
        /// Replaces &amp;, &lt; and &gt; with underscores, so "Hot &amp; loose" becomes "Hot _
        /// loose". Null input stays null.
        /// </summary>
        private static string CleanInput(string strIn)
        {
            if (strIn == null)
                return null;
            // Replace invalid characters with underscores.
            return System.Text.RegularExpressions.Regex.Replace(strIn,
                  @"[&<>]", "_");
        }

        /// <summary>
        /// The message text is looked up on a separate thread that has the newly saved language
        /// applied to it, so the notice appears in the new language while the running UI keeps the
        /// old one. The caller spins until that thread has stopped before reading the message.
        /// </summary>
        private void WarnOfLanguageSelectionChange()
        {
            // The thread writes this local through the anonymous delegate that captures it. The
            // value is read only after that thread has stopped.
            string message = String.Empty;

            Thread newThread = new Thread(
                new ThreadStart(
                    delegate
                    {
                        // Capture the MessageBox text to display from the 
                        // right context
                        //
                        message = LanguageLookup.GetString("MESSAGE_THE_LANGUAGE_CHANGE_WILL_TAKE_EFFECT_THE_NEXT_TIME_SMARTVIEW_IS_STARTED");
                    }
                ));

            // The saved language is applied to the thread before Start, so the lookup inside the
            // delegate runs under that language.
            Selmetra.Thermography.SmartView.Properties.Settings.Default.Language.UseThisLanguageForThread(newThread);
            newThread.Start();

            // Loops until the thread has stopped, so message holds the looked-up text before it is
            // shown.
            while (newThread.ThreadState != ThreadState.Stopped)
            {
            }

            // The notice uses the product name as its caption and has a single OK button.
            System.Windows.Forms.MessageBox.Show(message,
                                                 System.Windows.Forms.Application.ProductName,
                                                 System.Windows.Forms.MessageBoxButtons.OK,
                                                 System.Windows.Forms.MessageBoxIcon.Information);
        }

        /// <summary>
        /// Settings are written live as controls change, so Cancel writes the captured initial
        /// values back. The values are not saved to disk here.
        /// </summary>
        private void cancelButton_Click(object sender, EventArgs e)
        {
            // All of these are plain assignments back to the baseline. They do not depend on each
            // other, so their order does not matter.
            Properties.Settings.Default.ImageSortMode = this.initialWindowSortMode;
            Properties.Settings.Default.Language = this.initialLanguage;
            Properties.Settings.Default.TemperatureUnit = this.initialTemperatureUnit;
            Properties.Settings.Default.MeasurementSystem = this.initialDistanceUnit;
            Properties.Settings.Default.TemperatureDisplayPrecision = initialTemperatureDisplayPrecision;
            Properties.Settings.Default.FixedImage = this.initialFixedImage;
            Properties.Settings.Default.EditMarkerPropertiesUponCreation = this.initialAutoEditMarkerProperties;
            Properties.Settings.Default.ResizeLargeImages = this.initialResizeLargeImages;
            Properties.Settings.Default.LaunchReportOnCompletion = this.initialLaunchReport;
            Properties.Settings.Default.ReportOutputFormat = this.initialGenerationFormat;
            Properties.Settings.Default.CheckForUpdatesOnStartup = this.initialCheckWebUpdates;
            Properties.Settings.Default.reportTemplateFolder = this.reportDirectory;
            // The settings file path is restored as well. Only the path setting is written here.
            Properties.Settings.Default.userSelectedConfigFilePath = this.settingsFile;

            // The designer already sets this DialogResult on cancelButton. Because it is the
            // form's CancelButton, Esc also runs this handler.
            this.DialogResult = DialogResult.Cancel;
            this.Close();
        }

        private void helpButton_Click(object sender, EventArgs e)
        {
            // Opens the help file named in settings at the topic in helpTopic, using this form as
            // the owner.
            PDFHelp.ShowHelp(this, 
                             Selmetra.Thermography.SmartView.Properties.Settings.Default.HelpFileName,
                             HelpNavigator.Topic,
                             PreferencesForm.helpTopic);
        }

        private void fixedImageCheckBox_CheckedChanged(object sender, EventArgs e)
        {
            if (!this.initializing)
            {
                // Written live. Cancel restores the baseline and OK saves it.
                Selmetra.Thermography.SmartView.Properties.Settings.Default.FixedImage = this.fixedImageCheckBox.Checked;
            }
        }

        /// <summary>
        /// Only a real change of language is written. The unit lists are then rebuilt, because the
        /// Japanese case uses a different temperature enum.
        /// </summary>
        private void languageComboBox_SelectedIndexChanged(object sender, EventArgs e)
        {
            if (!this.initializing)
            {
                // The comparison is made against the live setting, not the baseline, so choosing a
                // language that was already current does nothing.
                Selmetra.Thermography.IRAccess.Language.OSLanguageHandler existingLanguage = Selmetra.Thermography.SmartView.Properties.Settings.Default.Language;
                Selmetra.Thermography.IRAccess.Language.OSLanguageHandler newLanguage = (Selmetra.Thermography.IRAccess.Language.OSLanguageHandler)this.languageComboBox.SelectedItem;

                if (!existingLanguage.Equals(newLanguage))
                {
                    // The new language is written at once. Once the dialog is closed with OK, the
                    // notice is driven by comparing the baseline with this saved value.
                    Selmetra.Thermography.SmartView.Properties.Settings.Default.Language = newLanguage;
                    // Rebuilds the temperature list to fit the new language while initializing is
                    // false.
                    HandleLanguageSelectionChange();
                }
            }
        }

        private void HandleLanguageSelectionChange()
        {
            // Current Language in Settings might have changed but Temperature and Distance
            // Unit display Lists are not updated.  Same goes for shaping the allowable 
            // Distance Unit selection (in SGI only).
            //
            Selmetra.Thermography.IRAccess.Language.OSLanguageHandler currentLanguage = Selmetra.Thermography.SmartView.Properties.Settings.Default.Language;
            // The same Japanese test as in Load and in the unit handlers, built fresh on each
            // call.
            Selmetra.Thermography.IRAccess.Language.OSLanguageHandler japanese = new Selmetra.Thermography.IRAccess.Language.OSLanguageHandler("", "ja");

            // The combo box still holds the full TemperatureUnit value at this point. It is mapped
            // onto the SI-only UI enum before the enum type is switched, and anything other than
            // centigrade becomes fahrenheit_UI.
            if (currentLanguage.Equals(japanese))
            {
                TemperatureUnit razorScaleSelection = (TemperatureUnit)this.temperatureUnitComboBox.SelectedValue;
                TemperatureUnit_UI_SIOnly siDisplaySelection = TemperatureUnit_UI_SIOnly.centigrade_UI;

                switch (razorScaleSelection)
                {
                    case IRAccess.TemperatureUnit.Celsius:
                        siDisplaySelection = TemperatureUnit_UI_SIOnly.centigrade_UI;
                        break;
                    case IRAccess.TemperatureUnit.Fahrenheit:
                        siDisplaySelection = TemperatureUnit_UI_SIOnly.fahrenheit_UI;
                        break;
                    default:
                        siDisplaySelection = TemperatureUnit_UI_SIOnly.fahrenheit_UI;
                        break;
                }
                
                // The enum type is switched first and the translated selection applied afterwards,
                // so the selection refers to the new list.
                this.temperatureUnitComboBox.EnumeratedType = typeof(TemperatureUnit_UI_SIOnly);
                this.temperatureUnitComboBox.SelectedValue = siDisplaySelection;
            }
            else
            {
                // Update temperature
                //
                TemperatureUnit currentTemperatureUnit = Properties.Settings.Default.TemperatureUnit;

                this.temperatureUnitComboBox.EnumeratedType = typeof(TemperatureUnit);

                // Setting the enum type if explicitly setting the SelectedValue is
                // not sufficient; the reverse is not true; Enum must be explicitly
                // set to ensure the combo box string list is repopulated with
                // the correct strings.
                //
                this.temperatureUnitComboBox.SelectedValue = currentTemperatureUnit;

                // Don't need do anything with the distance unit here; the combo bx
                // selection caries quite nicely through and actually triggers the 
                // settings to save therein.
            }
        }
        private void windowSortByComboBox_SelectedValueChanged(object sender, EventArgs e)
        {
            if (!this.initializing)
            {
                // The selected index is cast to ImageSortMode, which relies on the item order set
                // up in Load.
                Selmetra.Thermography.SmartView.Properties.Settings.Default.ImageSortMode = (ImageSortMode)this.windowSortByComboBox.SelectedIndex;
            }
        }

        /// <summary>
        /// When the language is Japanese, the combo box holds a TemperatureUnit_UI_SIOnly value. It
        /// must be translated back to TemperatureUnit before it is stored, or the cast would be
        /// wrong.
        /// </summary>
        private void temperatureUnitComboBox_SelectedValueChanged(object sender, EventArgs e)
        {
            if (!this.initializing)
            {
                // Japanese?  Then we must translate from the SI only subset back to
                // the full enum set.  If this becomes common then we should put a 
                // static method to do the translation somewhere in the implementing
                // class or something.
                //
                if (Selmetra.Thermography.SmartView.Properties.Settings.Default.Language.Equals(new Selmetra.Thermography.IRAccess.Language.OSLanguageHandler("", "ja")))
                {
                    TemperatureUnit_UI_SIOnly selectedUnitEnum = (TemperatureUnit_UI_SIOnly)this.temperatureUnitComboBox.SelectedValue;
                    TemperatureUnit selectedUnitValue;

                    // For example, centigrade_UI becomes Celsius, while fahrenheit_UI, or any
                    // other SI-only value, becomes Fahrenheit.
                    if (selectedUnitEnum == TemperatureUnit_UI_SIOnly.centigrade_UI)
                    {
                        selectedUnitValue = IRAccess.TemperatureUnit.Celsius;
                    }
                    else
                    {
                        selectedUnitValue = IRAccess.TemperatureUnit.Fahrenheit;
                    }

                    Properties.Settings.Default.TemperatureUnit = selectedUnitValue;
                }
                else
                {
                    // For every language other than Japanese, the combo box value is cast directly
                    // to TemperatureUnit.
                    Selmetra.Thermography.SmartView.Properties.Settings.Default.TemperatureUnit = (TemperatureUnit)this.temperatureUnitComboBox.SelectedValue;
                }
            }
        }

        private void distanceUnitComboBox_SelectedValueChanged(object sender, EventArgs e)
        {
            if (!this.initializing)
            {
                if (Selmetra.Thermography.SmartView.Properties.Settings.Default.Language.Equals(new Selmetra.Thermography.IRAccess.Language.OSLanguageHandler("", "ja")))
                {
                    // Under Japanese, SI is written whatever the combo box holds, matching the
                    // disabled SI selection made in Load.
                    Properties.Settings.Default.MeasurementSystem = MeasurementUnitSystem.SI;

                    // Don't allow user to change this selection; it's always SI in this Distance to target, for Japan users.
                    //
                }
                else
                {
                    // For every other language, the selected enum value is stored directly.
                    Selmetra.Thermography.SmartView.Properties.Settings.Default.MeasurementSystem = (MeasurementUnitSystem)this.distanceUnitComboBox.SelectedValue;
                }
            }
        }

        private void autoEditMarkerPropertiesCheckBox_CheckedChanged(object sender, EventArgs e)
        {
            if (!this.initializing)
            {
                // Written live, like the other check boxes. Cancel restores the baseline.
                Selmetra.Thermography.SmartView.Properties.Settings.Default.EditMarkerPropertiesUponCreation = this.autoEditMarkerPropertiesCheckBox.Checked;
            }
        }

        private void resizeLargeImagesCheckBox_CheckedChanged(object sender, EventArgs e)
        {
            if (!this.initializing)
            {
                // Written live. Cancel restores initialResizeLargeImages.
                Selmetra.Thermography.SmartView.Properties.Settings.Default.ResizeLargeImages = this.resizeLargeImagesCheckBox.Checked;
            }
        }

        /// <summary>
        /// Only the path is recorded here. CheckFileExists is off so that a new file name can be
        /// chosen.
        /// </summary>
        private void selectSettingsFileButton_Click(object sender, EventArgs e)
        {
            if (this.saveSettingsFileLocationDialog != null)
            {
                // The filter joins a localized description and a localized pattern with "|", the
                // description|pattern form that file dialogs expect.
                this.saveSettingsFileLocationDialog.Filter = IRAccess.Language.LanguageLookup.GetString("FILESPEC_DESCRIPTION_PREFERENCES_FILES_XML") + "|" + IRAccess.Language.LanguageLookup.GetString("FILESPEC_FILTERSPEC_XML");
                // The name is cleared so the dialog does not open with the name chosen last time.
                this.saveSettingsFileLocationDialog.FileName = "";
                this.saveSettingsFileLocationDialog.CheckFileExists = false;
                this.saveSettingsFileLocationDialog.CreatePrompt = false;

                if (saveSettingsFileLocationDialog.ShowDialog() == DialogResult.OK)
                {
                    string newDirectory = this.saveSettingsFileLocationDialog.FileName;

                    // Nothing is read from or written to the chosen file here. Only the path
                    // setting and the read-only text box change.
                    Selmetra.Thermography.SmartView.Properties.Settings.Default.userSelectedConfigFilePath = newDirectory;
                    this.settingsFileTextBox.Text = newDirectory;
                }
            }
        }

        private void selectReportDirectoryButton_Click(object sender, EventArgs e)
        {
            if (this.reportFolderBrowserDialog != null)
            {
                // The browser starts at the folder currently shown, and the user can create a new
                // folder from it.
                this.reportFolderBrowserDialog.SelectedPath = this.reportDirectoryTextBox.Text;
                this.reportFolderBrowserDialog.ShowNewFolderButton = true;

                if (this.reportFolderBrowserDialog.ShowDialog() == DialogResult.OK)
                {
                    string newDirectory = this.reportFolderBrowserDialog.SelectedPath;

                    this.reportDirectoryTextBox.Text = newDirectory;
                    // The text box and the setting are updated together. Cancel restores the path
                    // from reportDirectory.
                    Selmetra.Thermography.SmartView.Properties.Settings.Default.reportTemplateFolder = newDirectory;
                }
            }
        }

        /// <summary>
        /// Creates the four fixed tabs in the order Application, Reports, Files, Severity; plugin
        /// tabs are appended after them in Load. Captions set here are replaced by
        /// UpdateTranslations. okButton and cancelButton are the AcceptButton and CancelButton, so
        /// Enter and Esc go through their click handlers.
        /// </summary>
        private void InitializeComponent()
        {
            this.tabControl = new System.Windows.Forms.TabControl();
            this.applicationTab = new System.Windows.Forms.TabPage();
            this.distanceUnitComboBox = new EnumComboBox();
            this.distanceUnitPrompt = new System.Windows.Forms.Label();
            this.rbDisplayPrecisionHundredths = new System.Windows.Forms.RadioButton();
            this.rbDisplayPrecisionTenths = new System.Windows.Forms.RadioButton();
            this.displayPrecisionPrompt = new System.Windows.Forms.Label();
            this.CheckForUpdatesCheckBox = new System.Windows.Forms.CheckBox();
            this.resizeLargeImagesCheckBox = new System.Windows.Forms.CheckBox();
            this.autoEditMarkerPropertiesCheckBox = new System.Windows.Forms.CheckBox();
            this.fixedImageCheckBox = new System.Windows.Forms.CheckBox();
            this.languageComboBox = new System.Windows.Forms.ComboBox();
            this.temperatureUnitComboBox = new EnumComboBox();
            this.temperatureUnitPrompt = new System.Windows.Forms.Label();
            this.windowSortByPrompt = new System.Windows.Forms.Label();
            this.languagePrompt = new System.Windows.Forms.Label();
            this.windowSortByComboBox = new System.Windows.Forms.ComboBox();
            this.reportPrefsTab = new System.Windows.Forms.TabPage();
            this.groupBox1 = new System.Windows.Forms.GroupBox();
            this.bothRadioButton = new System.Windows.Forms.RadioButton();
            this.pdfRadioButton = new System.Windows.Forms.RadioButton();
            this.docxRadioButton = new System.Windows.Forms.RadioButton();
            this.launchReportCheckBox = new System.Windows.Forms.CheckBox();
            this.filesTab = new System.Windows.Forms.TabPage();
            this.changeSettingsFileButton = new System.Windows.Forms.Button();
            this.selectReportDirectoryButton = new System.Windows.Forms.Button();
            this.selectSettingsFileButton = new System.Windows.Forms.Button();
            this.reportDirectoryLabel = new System.Windows.Forms.Label();
            this.reportDirectoryTextBox = new System.Windows.Forms.TextBox();
            this.settingsFileLabel = new System.Windows.Forms.Label();
            this.settingsFileTextBox = new System.Windows.Forms.TextBox();
            this.severityTab = new System.Windows.Forms.TabPage();
            this.SeverityData = new System.Windows.Forms.DataGridView();
            this.Title = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.Description = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.tabControlPanel = new System.Windows.Forms.Panel();
            this.buttonsPanel = new System.Windows.Forms.Panel();
            this.helpButton = new System.Windows.Forms.Button();
            this.okButton = new System.Windows.Forms.Button();
            this.cancelButton = new System.Windows.Forms.Button();
            this.settingsLocationOpenFileDialog = new System.Windows.Forms.OpenFileDialog();
            this.saveSettingsFileLocationDialog = new System.Windows.Forms.SaveFileDialog();
            this.reportFolderBrowserDialog = new System.Windows.Forms.FolderBrowserDialog();
            this.dataGridViewTextBoxColumn1 = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.dataGridViewTextBoxColumn2 = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.contextMenu = new System.Windows.Forms.ContextMenu();
            this.tabControl.SuspendLayout();
            this.applicationTab.SuspendLayout();
            this.reportPrefsTab.SuspendLayout();
            this.groupBox1.SuspendLayout();
            this.filesTab.SuspendLayout();
            this.severityTab.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.SeverityData)).BeginInit();
            this.tabControlPanel.SuspendLayout();
            this.buttonsPanel.SuspendLayout();
            this.SuspendLayout();
            // 
            // tabControl
            // 
            this.tabControl.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
            this.tabControl.Controls.Add(this.applicationTab);
            this.tabControl.Controls.Add(this.reportPrefsTab);
            this.tabControl.Controls.Add(this.filesTab);
            this.tabControl.Controls.Add(this.severityTab);
            this.tabControl.ItemSize = new Size(64, 18);
            this.tabControl.Location = new Point(0, 0);
            this.tabControl.Name = "tabControl";
            this.tabControl.SelectedIndex = 0;
            this.tabControl.Size = new Size(340, 310);
            this.tabControl.TabIndex = 2;
            // 
            // applicationTab
            // 
            this.applicationTab.Controls.Add(this.distanceUnitComboBox);
            this.applicationTab.Controls.Add(this.distanceUnitPrompt);
            this.applicationTab.Controls.Add(this.rbDisplayPrecisionHundredths);
            this.applicationTab.Controls.Add(this.rbDisplayPrecisionTenths);
            this.applicationTab.Controls.Add(this.displayPrecisionPrompt);
            this.applicationTab.Controls.Add(this.CheckForUpdatesCheckBox);
            this.applicationTab.Controls.Add(this.resizeLargeImagesCheckBox);
            this.applicationTab.Controls.Add(this.autoEditMarkerPropertiesCheckBox);
            this.applicationTab.Controls.Add(this.fixedImageCheckBox);
            this.applicationTab.Controls.Add(this.languageComboBox);
            this.applicationTab.Controls.Add(this.temperatureUnitComboBox);
            this.applicationTab.Controls.Add(this.temperatureUnitPrompt);
            this.applicationTab.Controls.Add(this.windowSortByPrompt);
            this.applicationTab.Controls.Add(this.languagePrompt);
            this.applicationTab.Controls.Add(this.windowSortByComboBox);
            this.applicationTab.Location = new Point(4, 22);
            this.applicationTab.Name = "applicationTab";
            this.applicationTab.Size = new Size(332, 284);
            this.applicationTab.TabIndex = 1;
            this.applicationTab.Text = "Application";
            this.applicationTab.UseVisualStyleBackColor = true;
            // 
            // distanceUnitComboBox
            // 
            this.distanceUnitComboBox.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
            this.distanceUnitComboBox.Location = new Point(175, 82);
            this.distanceUnitComboBox.Name = "distanceUnitComboBox";
            this.distanceUnitComboBox.Size = new Size(149, 21);
            this.distanceUnitComboBox.TabIndex = 31;
            this.distanceUnitComboBox.SelectedValueChanged += new EventHandler(this.distanceUnitComboBox_SelectedValueChanged);
            // 
            // distanceUnitPrompt
            // 
            this.distanceUnitPrompt.ImageAlign = ContentAlignment.MiddleLeft;
            this.distanceUnitPrompt.ImeMode = ImeMode.NoControl;
            this.distanceUnitPrompt.Location = new Point(8, 76);
            this.distanceUnitPrompt.Name = "distanceUnitPrompt";
            this.distanceUnitPrompt.Size = new Size(161, 32);
            this.distanceUnitPrompt.TabIndex = 30;
            this.distanceUnitPrompt.Text = "Distance Unit:";
            this.distanceUnitPrompt.TextAlign = ContentAlignment.MiddleRight;
            // 
            // rbDisplayPrecisionHundredths
            // 
            this.rbDisplayPrecisionHundredths.AutoSize = true;
            this.rbDisplayPrecisionHundredths.Location = new Point(223, 141);
            this.rbDisplayPrecisionHundredths.Name = "rbDisplayPrecisionHundredths";
            this.rbDisplayPrecisionHundredths.Size = new Size(46, 17);
            this.rbDisplayPrecisionHundredths.TabIndex = 29;
            this.rbDisplayPrecisionHundredths.Text = "0.01";
            this.rbDisplayPrecisionHundredths.UseVisualStyleBackColor = true;
            this.rbDisplayPrecisionHundredths.CheckedChanged += new EventHandler(this.rbDisplayPrecisionHundredths_CheckedChanged);
            // 
            // rbDisplayPrecisionTenths
            // 
            this.rbDisplayPrecisionTenths.AutoSize = true;
            this.rbDisplayPrecisionTenths.Checked = true;
            this.rbDisplayPrecisionTenths.Location = new Point(177, 141);
            this.rbDisplayPrecisionTenths.Name = "rbDisplayPrecisionTenths";
            this.rbDisplayPrecisionTenths.Size = new Size(40, 17);
            this.rbDisplayPrecisionTenths.TabIndex = 28;
            this.rbDisplayPrecisionTenths.TabStop = true;
            this.rbDisplayPrecisionTenths.Text = "0.1";
            this.rbDisplayPrecisionTenths.UseVisualStyleBackColor = true;
            this.rbDisplayPrecisionTenths.CheckedChanged += new EventHandler(this.rbDisplayPrecisionTenths_CheckedChanged);
            // 
            // displayPrecisionPrompt
            // 
            this.displayPrecisionPrompt.ImageAlign = ContentAlignment.MiddleLeft;
            this.displayPrecisionPrompt.ImeMode = ImeMode.NoControl;
            this.displayPrecisionPrompt.Location = new Point(8, 132);
            this.displayPrecisionPrompt.Name = "displayPrecisionPrompt";
            this.displayPrecisionPrompt.Size = new Size(161, 32);
            this.displayPrecisionPrompt.TabIndex = 27;
            this.displayPrecisionPrompt.Text = "dDisplay Precision:";
            this.displayPrecisionPrompt.TextAlign = ContentAlignment.MiddleRight;
            // 
            // CheckForUpdatesCheckBox
            // 
            this.CheckForUpdatesCheckBox.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
            this.CheckForUpdatesCheckBox.ImeMode = ImeMode.NoControl;
            this.CheckForUpdatesCheckBox.Location = new Point(8, 242);
            this.CheckForUpdatesCheckBox.Name = "CheckForUpdatesCheckBox";
            this.CheckForUpdatesCheckBox.Size = new Size(316, 32);
            this.CheckForUpdatesCheckBox.TabIndex = 26;
            this.CheckForUpdatesCheckBox.Text = "Check for Web updates after startup";
            this.CheckForUpdatesCheckBox.UseVisualStyleBackColor = true;
            this.CheckForUpdatesCheckBox.CheckedChanged += new EventHandler(this.CheckForUpdatesCheckBox_CheckedChanged);
            // 
            // resizeLargeImagesCheckBox
            // 
            this.resizeLargeImagesCheckBox.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
            this.resizeLargeImagesCheckBox.ImeMode = ImeMode.NoControl;
            this.resizeLargeImagesCheckBox.Location = new Point(8, 213);
            this.resizeLargeImagesCheckBox.Name = "resizeLargeImagesCheckBox";
            this.resizeLargeImagesCheckBox.Size = new Size(316, 32);
            this.resizeLargeImagesCheckBox.TabIndex = 25;
            this.resizeLargeImagesCheckBox.Text = "Shrink large report images";
            this.resizeLargeImagesCheckBox.UseVisualStyleBackColor = true;
            this.resizeLargeImagesCheckBox.CheckedChanged += new EventHandler(this.resizeLargeImagesCheckBox_CheckedChanged);
            // 
            // autoEditMarkerPropertiesCheckBox
            // 
            this.autoEditMarkerPropertiesCheckBox.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
            this.autoEditMarkerPropertiesCheckBox.ImeMode = ImeMode.NoControl;
            this.autoEditMarkerPropertiesCheckBox.Location = new Point(8, 184);
            this.autoEditMarkerPropertiesCheckBox.Name = "autoEditMarkerPropertiesCheckBox";
            this.autoEditMarkerPropertiesCheckBox.Size = new Size(316, 32);
            this.autoEditMarkerPropertiesCheckBox.TabIndex = 5;
            this.autoEditMarkerPropertiesCheckBox.Text = "Edit marker properties when a marker is created";
            this.autoEditMarkerPropertiesCheckBox.UseVisualStyleBackColor = true;
            this.autoEditMarkerPropertiesCheckBox.CheckedChanged += new EventHandler(this.autoEditMarkerPropertiesCheckBox_CheckedChanged);
            // 
            // fixedImageCheckBox
            // 
            this.fixedImageCheckBox.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
            this.fixedImageCheckBox.ImeMode = ImeMode.NoControl;
            this.fixedImageCheckBox.Location = new Point(8, 155);
            this.fixedImageCheckBox.Name = "fixedImageCheckBox";
            this.fixedImageCheckBox.Size = new Size(316, 32);
            this.fixedImageCheckBox.TabIndex = 24;
            this.fixedImageCheckBox.Text = "Image stays fixed even when temperatures change";
            this.fixedImageCheckBox.UseVisualStyleBackColor = true;
            this.fixedImageCheckBox.CheckedChanged += new EventHandler(this.fixedImageCheckBox_CheckedChanged);
            // 
            // languageComboBox
            // 
            this.languageComboBox.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
            this.languageComboBox.DropDownStyle = ComboBoxStyle.DropDownList;
            this.languageComboBox.ItemHeight = 13;
            this.languageComboBox.Location = new Point(175, 51);
            this.languageComboBox.MaxDropDownItems = 100;
            this.languageComboBox.Name = "languageComboBox";
            this.languageComboBox.Size = new Size(149, 21);
            this.languageComboBox.TabIndex = 23;
            this.languageComboBox.SelectedIndexChanged += new EventHandler(this.languageComboBox_SelectedIndexChanged);
            // 
            // temperatureUnitComboBox
            // 
            this.temperatureUnitComboBox.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
            this.temperatureUnitComboBox.Location = new Point(175, 112);
            this.temperatureUnitComboBox.Name = "temperatureUnitComboBox";
            this.temperatureUnitComboBox.Size = new Size(149, 21);
            this.temperatureUnitComboBox.TabIndex = 22;
            this.temperatureUnitComboBox.SelectedValueChanged += new EventHandler(this.temperatureUnitComboBox_SelectedValueChanged);
            // 
            // temperatureUnitPrompt
            // 
            this.temperatureUnitPrompt.ImageAlign = ContentAlignment.MiddleLeft;
            this.temperatureUnitPrompt.ImeMode = ImeMode.NoControl;
            this.temperatureUnitPrompt.Location = new Point(8, 106);
            this.temperatureUnitPrompt.Name = "temperatureUnitPrompt";
            this.temperatureUnitPrompt.Size = new Size(161, 32);
            this.temperatureUnitPrompt.TabIndex = 17;
            this.temperatureUnitPrompt.Text = "Temperature Unit:";
            this.temperatureUnitPrompt.TextAlign = ContentAlignment.MiddleRight;
            // 
            // windowSortByPrompt
            // 
            this.windowSortByPrompt.ImageAlign = ContentAlignment.MiddleLeft;
            this.windowSortByPrompt.ImeMode = ImeMode.NoControl;
            this.windowSortByPrompt.Location = new Point(8, 12);
            this.windowSortByPrompt.Name = "windowSortByPrompt";
            this.windowSortByPrompt.Size = new Size(161, 32);
            this.windowSortByPrompt.TabIndex = 6;
            this.windowSortByPrompt.Text = "Windows Sort Method:";
            this.windowSortByPrompt.TextAlign = ContentAlignment.MiddleRight;
            // 
            // languagePrompt
            // 
            this.languagePrompt.ImeMode = ImeMode.NoControl;
            this.languagePrompt.Location = new Point(8, 45);
            this.languagePrompt.Name = "languagePrompt";
            this.languagePrompt.Size = new Size(161, 32);
            this.languagePrompt.TabIndex = 7;
            this.languagePrompt.Text = "Language:";
            this.languagePrompt.TextAlign = ContentAlignment.MiddleRight;
            // 
            // windowSortByComboBox
            // 
            this.windowSortByComboBox.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
            this.windowSortByComboBox.Location = new Point(175, 18);
            this.windowSortByComboBox.Name = "windowSortByComboBox";
            this.windowSortByComboBox.Size = new Size(149, 21);
            this.windowSortByComboBox.TabIndex = 5;
            this.windowSortByComboBox.SelectedValueChanged += new EventHandler(this.windowSortByComboBox_SelectedValueChanged);
            // 
            // reportPrefsTab
            // 
            this.reportPrefsTab.Controls.Add(this.groupBox1);
            this.reportPrefsTab.Controls.Add(this.launchReportCheckBox);
            this.reportPrefsTab.Location = new Point(4, 22);
            this.reportPrefsTab.Name = "reportPrefsTab";
            this.reportPrefsTab.Padding = new Padding(3);
            this.reportPrefsTab.Size = new Size(332, 284);
            this.reportPrefsTab.TabIndex = 3;
            this.reportPrefsTab.Text = "Reports";
            this.reportPrefsTab.UseVisualStyleBackColor = true;
            // 
            // groupBox1
            // 
            this.groupBox1.Controls.Add(this.bothRadioButton);
            this.groupBox1.Controls.Add(this.pdfRadioButton);
            this.groupBox1.Controls.Add(this.docxRadioButton);
            this.groupBox1.Location = new Point(39, 26);
            this.groupBox1.Name = "groupBox1";
            this.groupBox1.Size = new Size(200, 100);
            this.groupBox1.TabIndex = 5;
            this.groupBox1.TabStop = false;
            this.groupBox1.Text = "Output Formats";
            // 
            // bothRadioButton
            // 
            this.bothRadioButton.AutoSize = true;
            this.bothRadioButton.ImeMode = ImeMode.NoControl;
            this.bothRadioButton.Location = new Point(19, 66);
            this.bothRadioButton.Name = "bothRadioButton";
            this.bothRadioButton.Size = new Size(144, 17);
            this.bothRadioButton.TabIndex = 4;
            this.bothRadioButton.TabStop = true;
            this.bothRadioButton.Text = "PDF and MS Word docx ";
            this.bothRadioButton.UseVisualStyleBackColor = true;
            this.bothRadioButton.CheckedChanged += new EventHandler(this.bothRadioButton_CheckedChanged);
            // 
            // pdfRadioButton
            // 
            this.pdfRadioButton.AutoSize = true;
            this.pdfRadioButton.Location = new Point(19, 19);
            this.pdfRadioButton.Name = "pdfRadioButton";
            this.pdfRadioButton.Size = new Size(46, 17);
            this.pdfRadioButton.TabIndex = 2;
            this.pdfRadioButton.TabStop = true;
            this.pdfRadioButton.Text = "PDF";
            this.pdfRadioButton.UseVisualStyleBackColor = true;
            this.pdfRadioButton.CheckedChanged += new EventHandler(this.pdfRadioButton_CheckedChanged);
            // 
            // docxRadioButton
            // 
            this.docxRadioButton.AutoSize = true;
            this.docxRadioButton.ImeMode = ImeMode.NoControl;
            this.docxRadioButton.Location = new Point(19, 42);
            this.docxRadioButton.Name = "docxRadioButton";
            this.docxRadioButton.Size = new Size(96, 17);
            this.docxRadioButton.TabIndex = 3;
            this.docxRadioButton.TabStop = true;
            this.docxRadioButton.Text = "MS Word docx";
            this.docxRadioButton.UseVisualStyleBackColor = true;
            this.docxRadioButton.CheckedChanged += new EventHandler(this.docxRadioButton_CheckedChanged);
            // 
            // launchReportCheckBox
            // 
            this.launchReportCheckBox.AutoSize = true;
            this.launchReportCheckBox.ImeMode = ImeMode.NoControl;
            this.launchReportCheckBox.Location = new Point(62, 153);
            this.launchReportCheckBox.Name = "launchReportCheckBox";
            this.launchReportCheckBox.Size = new Size(168, 17);
            this.launchReportCheckBox.TabIndex = 1;
            this.launchReportCheckBox.Text = "View Report Upon Generation";
            this.launchReportCheckBox.UseVisualStyleBackColor = true;
            this.launchReportCheckBox.CheckedChanged += new EventHandler(this.launchReportCheckBox_CheckedChanged);
            // 
            // filesTab
            // 
            this.filesTab.Controls.Add(this.changeSettingsFileButton);
            this.filesTab.Controls.Add(this.selectReportDirectoryButton);
            this.filesTab.Controls.Add(this.selectSettingsFileButton);
            this.filesTab.Controls.Add(this.reportDirectoryLabel);
            this.filesTab.Controls.Add(this.reportDirectoryTextBox);
            this.filesTab.Controls.Add(this.settingsFileLabel);
            this.filesTab.Controls.Add(this.settingsFileTextBox);
            this.filesTab.Location = new Point(4, 22);
            this.filesTab.Name = "filesTab";
            this.filesTab.Padding = new Padding(3);
            this.filesTab.Size = new Size(332, 284);
            this.filesTab.TabIndex = 2;
            this.filesTab.Text = "Files";
            this.filesTab.UseVisualStyleBackColor = true;
            // 
            // changeSettingsFileButton
            // 
            this.changeSettingsFileButton.Anchor = AnchorStyles.Top | AnchorStyles.Right;
            this.changeSettingsFileButton.ImeMode = ImeMode.NoControl;
            this.changeSettingsFileButton.Location = new Point(219, 67);
            this.changeSettingsFileButton.Name = "changeSettingsFileButton";
            this.changeSettingsFileButton.Size = new Size(105, 38);
            this.changeSettingsFileButton.TabIndex = 12;
            this.changeSettingsFileButton.Text = "Save New As...";
            this.changeSettingsFileButton.UseVisualStyleBackColor = true;
            this.changeSettingsFileButton.Click += new EventHandler(this.changeSettingsFileButton_Click);
            // 
            // selectReportDirectoryButton
            // 
            this.selectReportDirectoryButton.Anchor = AnchorStyles.Top | AnchorStyles.Right;
            this.selectReportDirectoryButton.ImeMode = ImeMode.NoControl;
            this.selectReportDirectoryButton.Location = new Point(247, 133);
            this.selectReportDirectoryButton.Name = "selectReportDirectoryButton";
            this.selectReportDirectoryButton.Size = new Size(75, 40);
            this.selectReportDirectoryButton.TabIndex = 11;
            this.selectReportDirectoryButton.Text = "Change";
            this.selectReportDirectoryButton.UseVisualStyleBackColor = true;
            this.selectReportDirectoryButton.Click += new EventHandler(this.selectReportDirectoryButton_Click);
            // 
            // selectSettingsFileButton
            // 
            this.selectSettingsFileButton.Anchor = AnchorStyles.Top | AnchorStyles.Right;
            this.selectSettingsFileButton.ImeMode = ImeMode.NoControl;
            this.selectSettingsFileButton.Location = new Point(219, 20);
            this.selectSettingsFileButton.Name = "selectSettingsFileButton";
            this.selectSettingsFileButton.Size = new Size(105, 42);
            this.selectSettingsFileButton.TabIndex = 10;
            this.selectSettingsFileButton.Text = "Open New...";
            this.selectSettingsFileButton.UseVisualStyleBackColor = true;
            this.selectSettingsFileButton.Click += new EventHandler(this.selectSettingsFileButton_Click);
            // 
            // reportDirectoryLabel
            // 
            this.reportDirectoryLabel.ImageAlign = ContentAlignment.TopLeft;
            this.reportDirectoryLabel.ImeMode = ImeMode.NoControl;
            this.reportDirectoryLabel.Location = new Point(18, 107);
            this.reportDirectoryLabel.Name = "reportDirectoryLabel";
            this.reportDirectoryLabel.Size = new Size(161, 32);
            this.reportDirectoryLabel.TabIndex = 9;
            this.reportDirectoryLabel.Text = "Report Template Directory:";
            // 
            // reportDirectoryTextBox
            // 
            this.reportDirectoryTextBox.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
            this.reportDirectoryTextBox.Location = new Point(21, 142);
            this.reportDirectoryTextBox.Name = "reportDirectoryTextBox";
            this.reportDirectoryTextBox.ReadOnly = true;
            this.reportDirectoryTextBox.Size = new Size(215, 20);
            this.reportDirectoryTextBox.TabIndex = 8;
            // 
            // settingsFileLabel
            // 
            this.settingsFileLabel.ImageAlign = ContentAlignment.TopLeft;
            this.settingsFileLabel.ImeMode = ImeMode.NoControl;
            this.settingsFileLabel.Location = new Point(18, 20);
            this.settingsFileLabel.Name = "settingsFileLabel";
            this.settingsFileLabel.Size = new Size(161, 32);
            this.settingsFileLabel.TabIndex = 7;
            this.settingsFileLabel.Text = "Settings File:";
            // 
            // settingsFileTextBox
            // 
            this.settingsFileTextBox.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
            this.settingsFileTextBox.Location = new Point(21, 55);
            this.settingsFileTextBox.Name = "settingsFileTextBox";
            this.settingsFileTextBox.ReadOnly = true;
            this.settingsFileTextBox.Size = new Size(192, 20);
            this.settingsFileTextBox.TabIndex = 0;
            // 
            // severityTab
            // 
            this.severityTab.Controls.Add(this.SeverityData);
            this.severityTab.Location = new Point(4, 22);
            this.severityTab.Name = "severityTab";
            this.severityTab.Size = new Size(332, 284);
            this.severityTab.TabIndex = 4;
            this.severityTab.Text = "Severity";
            this.severityTab.UseVisualStyleBackColor = true;
            // 
            // SeverityData
            // 
            this.SeverityData.ColumnHeadersHeightSizeMode = DataGridViewColumnHeadersHeightSizeMode.AutoSize;
            this.SeverityData.Columns.AddRange(new DataGridViewColumn[] { this.Title, this.Description });
            this.SeverityData.Location = new Point(9, 4);
            this.SeverityData.Name = "SeverityData";
            this.SeverityData.Size = new Size(243, 150);
            this.SeverityData.TabIndex = 0;
            this.SeverityData.CellMouseClick += new DataGridViewCellMouseEventHandler(this.SeverityData_CellMouseClick);
            // 
            // Title
            // 
            this.Title.HeaderText = "Title";
            this.Title.Name = "Title";
            // 
            // Description
            // 
            this.Description.HeaderText = "Description";
            this.Description.Name = "Description";
            // 
            // tabControlPanel
            // 
            this.tabControlPanel.Controls.Add(this.tabControl);
            this.tabControlPanel.Dock = DockStyle.Fill;
            this.tabControlPanel.Location = new Point(0, 0);
            this.tabControlPanel.Name = "tabControlPanel";
            this.tabControlPanel.Size = new Size(340, 350);
            this.tabControlPanel.TabIndex = 3;
            // 
            // buttonsPanel
            // 
            this.buttonsPanel.Controls.Add(this.helpButton);
            this.buttonsPanel.Controls.Add(this.okButton);
            this.buttonsPanel.Controls.Add(this.cancelButton);
            this.buttonsPanel.Dock = DockStyle.Bottom;
            this.buttonsPanel.Location = new Point(0, 310);
            this.buttonsPanel.Name = "buttonsPanel";
            this.buttonsPanel.Size = new Size(340, 40);
            this.buttonsPanel.TabIndex = 4;
            // 
            // helpButton
            // 
            this.helpButton.Anchor = AnchorStyles.Right;
            this.helpButton.ImeMode = ImeMode.NoControl;
            this.helpButton.Location = new Point(262, 9);
            this.helpButton.Name = "helpButton";
            this.helpButton.Size = new Size(75, 23);
            this.helpButton.TabIndex = 15;
            this.helpButton.Text = "Help";
            this.helpButton.Click += new EventHandler(this.helpButton_Click);
            // 
            // okButton
            // 
            this.okButton.Anchor = AnchorStyles.Right;
            this.okButton.DialogResult = DialogResult.OK;
            this.okButton.ImeMode = ImeMode.NoControl;
            this.okButton.Location = new Point(100, 9);
            this.okButton.Name = "okButton";
            this.okButton.Size = new Size(75, 23);
            this.okButton.TabIndex = 12;
            this.okButton.Text = "OK";
            this.okButton.Click += new EventHandler(this.okButton_Click);
            // 
            // cancelButton
            // 
            this.cancelButton.Anchor = AnchorStyles.Right;
            this.cancelButton.DialogResult = DialogResult.Cancel;
            this.cancelButton.ImeMode = ImeMode.NoControl;
            this.cancelButton.Location = new Point(181, 9);
            this.cancelButton.Name = "cancelButton";
            this.cancelButton.Size = new Size(75, 23);
            this.cancelButton.TabIndex = 13;
            this.cancelButton.Text = "Cancel";
            this.cancelButton.Click += new EventHandler(this.cancelButton_Click);
            // 
            // settingsLocationOpenFileDialog
            // 
            this.settingsLocationOpenFileDialog.FileName = "settingsLocationOpenFileDialog";
            // 
            // dataGridViewTextBoxColumn1
            // 
            this.dataGridViewTextBoxColumn1.HeaderText = "Title";
            this.dataGridViewTextBoxColumn1.Name = "dataGridViewTextBoxColumn1";
            // 
            // dataGridViewTextBoxColumn2
            // 
            this.dataGridViewTextBoxColumn2.HeaderText = "Description";
            this.dataGridViewTextBoxColumn2.Name = "dataGridViewTextBoxColumn2";
            // 
            // PreferencesForm
            // 
            this.AcceptButton = this.okButton;
            this.CancelButton = this.cancelButton;
            this.ClientSize = new Size(340, 350);
            this.Controls.Add(this.buttonsPanel);
            this.Controls.Add(this.tabControlPanel);
            this.MaximizeBox = false;
            this.MaximumSize = new Size(1024, 768);
            this.MinimizeBox = false;
            this.MinimumSize = new Size(348, 370);
            this.Name = "PreferencesForm";
            this.ShowIcon = false;
            this.Text = "Preferences";
            this.Load += new EventHandler(this.PreferencesForm_Load);
            this.tabControl.ResumeLayout(false);
            this.applicationTab.ResumeLayout(false);
            this.applicationTab.PerformLayout();
            this.reportPrefsTab.ResumeLayout(false);
            this.reportPrefsTab.PerformLayout();
            this.groupBox1.ResumeLayout(false);
            this.groupBox1.PerformLayout();
            this.filesTab.ResumeLayout(false);
            this.filesTab.PerformLayout();
            this.severityTab.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.SeverityData)).EndInit();
            this.tabControlPanel.ResumeLayout(false);
            this.buttonsPanel.ResumeLayout(false);
            this.ResumeLayout(false);
        }

        /// <summary>
        /// Loads the chosen settings file to replace the current settings. The file must already
        /// exist.
        /// </summary>
        private void changeSettingsFileButton_Click(object sender, EventArgs e)
        {
            if (this.settingsLocationOpenFileDialog != null)
            {
                // Uses the same localized filter as the save dialog in
                // selectSettingsFileButton_Click.
                this.settingsLocationOpenFileDialog.Filter = IRAccess.Language.LanguageLookup.GetString("FILESPEC_DESCRIPTION_PREFERENCES_FILES_XML") + "|" + IRAccess.Language.LanguageLookup.GetString("FILESPEC_FILTERSPEC_XML");
                this.settingsLocationOpenFileDialog.FileName = "";
                // Unlike the save dialog, this one requires an existing file, because the file is
                // read at once.
                this.settingsLocationOpenFileDialog.CheckFileExists = true;
                this.settingsLocationOpenFileDialog.Multiselect = false;

                if (this.settingsLocationOpenFileDialog.ShowDialog() == DialogResult.OK)
                {
                    string newDirectory = this.settingsLocationOpenFileDialog.FileName;

                    // Capture changes after a new configuration file is selected.  We want to be able to react
                    // to Language changes for display purposes.
                    //
                    Selmetra.Thermography.IRAccess.Language.OSLanguageHandler beforeLang = Selmetra.Thermography.SmartView.Properties.Settings.Default.Language;

                    // The path is stored before ReloadFromFile reads that file into the settings.
                    Selmetra.Thermography.SmartView.Properties.Settings.Default.userSelectedConfigFilePath = newDirectory;
                    // Replaces the values in Properties.Settings.Default with those read from the
                    // chosen file.
                    Selmetra.Thermography.SmartView.Properties.Settings.Default.ReloadFromFile(newDirectory);

                    Selmetra.Thermography.IRAccess.Language.OSLanguageHandler afterLang = Selmetra.Thermography.SmartView.Properties.Settings.Default.Language;
                    // The reloaded values become the new baseline, so Cancel afterwards restores
                    // the loaded file's values rather than the ones from before. Load is then
                    // re-run to refresh every control.
                    this.GrabInitialSettings();

                    // Load sets and clears initializing itself, so refilling the controls does not
                    // write the settings again.
                    this.PreferencesForm_Load(null, null);
                    // Because GrabInitialSettings already ran, initialLanguage now equals
                    // afterLang. The notice is shown here, and the comparison after OK will not
                    // repeat it unless the language is changed again.
                    if (!beforeLang.Equals(afterLang))
                    {
                        // If the language has changed, need to update language string displays.
                        //
                        HandleLanguageSelectionChange();
                        WarnOfLanguageSelectionChange();
                    }

                    // Set after Load so the box shows the chosen path, whatever the reloaded
                    // settings hold for it.
                    this.settingsFileTextBox.Text = newDirectory;
                }
            }
        }

        private void launchReportCheckBox_CheckedChanged(object sender, EventArgs e)
        {
            if (!this.initializing)
            {
                // Written live. Cancel restores initialLaunchReport.
                Selmetra.Thermography.SmartView.Properties.Settings.Default.LaunchReportOnCompletion = this.launchReportCheckBox.Checked;
            }
        }

        /// <summary>
        /// CheckedChanged fires both on the button being unchecked and on the newly checked one.
        /// Acting only when Checked is true makes the selected format the one that gets written.
        /// </summary>
        private void docxRadioButton_CheckedChanged(object sender, EventArgs e)
        {
            if (!this.initializing && this.docxRadioButton.Checked)
            {
                // Written only when this button becomes checked. Cancel restores
                // initialGenerationFormat.
                Selmetra.Thermography.SmartView.Properties.Settings.Default.ReportOutputFormat = ReportGenerationOutputFormats.DOCX;
            }
        }

        private void pdfRadioButton_CheckedChanged(object sender, EventArgs e)
        {
            if (!this.initializing && this.pdfRadioButton.Checked)
            {
                // Same pattern as the DOCX button: only the newly checked button writes the
                // format.
                Selmetra.Thermography.SmartView.Properties.Settings.Default.ReportOutputFormat = ReportGenerationOutputFormats.PDF;
            }
        }

        private void bothRadioButton_CheckedChanged(object sender, EventArgs e)
        {
            if (!this.initializing && this.bothRadioButton.Checked)
            {
                // Same pattern: BOTH is stored only when this button becomes checked.
                Selmetra.Thermography.SmartView.Properties.Settings.Default.ReportOutputFormat = ReportGenerationOutputFormats.BOTH;
            }
        }
        private void CheckForUpdatesCheckBox_CheckedChanged(object sender, EventArgs e)
        {
            if (!this.initializing)
            {
                // Written live. Cancel restores initialCheckWebUpdates.
                Selmetra.Thermography.SmartView.Properties.Settings.Default.CheckForUpdatesOnStartup = this.CheckForUpdatesCheckBox.Checked;
            }
        }

        /// <summary>
        /// As with the format buttons, only the button that becomes checked writes the precision: 1
        /// for tenths, 2 for hundredths.
        /// </summary>
        private void rbDisplayPrecisionTenths_CheckedChanged(object sender, EventArgs e)
        {
            if (!this.initializing && this.rbDisplayPrecisionTenths.Checked)
            {
                // For example, clicking 0.1 while 0.01 is checked raises both handlers, but only
                // this one sees Checked true, so 1 is stored.
                Selmetra.Thermography.SmartView.Properties.Settings.Default.TemperatureDisplayPrecision = 1;
            }
        }

        private void rbDisplayPrecisionHundredths_CheckedChanged(object sender, EventArgs e)
        {
            if (!this.initializing && this.rbDisplayPrecisionHundredths.Checked)
            {
                // Stores 2, the value that Load maps back to the hundredths button.
                Selmetra.Thermography.SmartView.Properties.Settings.Default.TemperatureDisplayPrecision = 2;
            }
        }

        /// <summary>
        /// Set by SeverityData_CellMouseClick and read later by RowSetForDeletion when the menu
        /// item is chosen.
        /// </summary>
        private int currentRowForDeletion;

        private void SeverityData_CellMouseClick(object sender, DataGridViewCellMouseEventArgs e)
        {
            // The last row is the grid's new-entry row and cannot be deleted, so RowCount - 1
            // excludes it. Header clicks, which have a row index of -1, are ignored as well.
            if (e.Button == MouseButtons.Right && e.RowIndex > -1 && e.RowIndex < SeverityData.RowCount - 1)
            {
                // Only the clicked row is left selected, so it shows which row the menu will
                // delete.
                SeverityData.ClearSelection();
                SeverityData.Rows[e.RowIndex].Selected = true;
                // The click offset within the cell is added to the cell's top-left corner to find
                // where the menu opens.
                Rectangle r = SeverityData.GetCellDisplayRectangle(e.ColumnIndex, e.RowIndex, true);
                Point p = r.Location;
                p.X += e.X;
                p.Y += e.Y;
                this.contextMenu.Show(this, p);
                // The clicked row is remembered for RowSetForDeletion, which the context menu
                // calls later.
                currentRowForDeletion = e.RowIndex;
            }
        }

        private void RowSetForDeletion(object sender, EventArgs e)
        {
            // The index was checked to be below RowCount - 1 when the row was clicked, so the
            // grid's new-entry row is never removed here.
            SeverityData.Rows.RemoveAt(currentRowForDeletion);
        }

    }
}
