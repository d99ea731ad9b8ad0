/*
 * Runs the export dialog in which the user picks image export in a chosen bitmap format, or
 * temperature data export as comma or tab separated text, with options for fusion type, date
 * stamp, scale, markers and a single file, plus a folder and file name. Public properties read and
 * write the controls directly, so the controls hold the state. Check and radio handlers cascade
 * enable and check states, and most changes reassign ExportFileName to itself, which rebuilds the
 * name, its extension and the read-only full path. A nested helper copies user-scoped settings
 * onto the form, and back again when the dialog closes with OK.
 */
using System;
using System.Drawing.Imaging;
using System.IO;
using System.Windows.Forms;
using Selmetra.Thermography.IRAccess.Language;
using Components = Selmetra.Thermography.SmartView.Components;
using Selmetra.Thermography.SmartView.Properties;
using Selmetra.Thermography.Utils;

namespace Selmetra.Thermography.SmartView
{
    public partial class ExportForm : System.Windows.Forms.Form
    {
        /// <summary>
        /// Pairs a localized display name, shown through the combo box's DisplayMember "Name", with
        /// the GDI+ format to encode with and the extension appended to the export file name.
        /// </summary>
        private class ImageFormatRecord
        {
            private string name;
            private ImageFormat format;
            private string extension;

            public ImageFormatRecord(string name, ImageFormat format, string extension)
            { Name = name; Format = format; Extension = extension; }

            public string Name      { get { return name; }      set { name = value; }         }
            public ImageFormat Format { get { return format; }    set { format = value; }       }
            public string Extension { get { return extension; } set { extension = value; }    }

        } // end class private ImageFormatRecord
        
        /// <summary>
        /// Describes one text data format; Format and Extension are the same stored value, so the
        /// DataFormat setting saved by the helper is the extension string, such as csv or txt.
        /// </summary>
        private class DataFormatRecord
        {
            private string name;
            private string extension;

            public DataFormatRecord(string name, string extension)
            { Name = name; Extension = extension; }

            public string Name
            {
                get { return name; }
                set { name = value; }
            }

            /// <summary>
            /// Alias of Extension: reading or writing Format reads or writes the extension.
            /// </summary>
            public string Format
            {
                get { return Extension; }
                set { Extension = value; }
            }

            public string Extension
            {
                get { return extension; }
                set { extension = value; }
            }
        } // end class private DataFormatRecord

        /// <summary>
        /// Moves the dialog's choices between the form and an ExportFormSettings object, using the
        /// form and formSettings members kept by the base helper.
        /// </summary>
        public class ExportFormConfigurationHelper : Components.FormConfigurationHelper
        {
            public ExportFormConfigurationHelper(Form form, ExportFormSettings formSettings)
                : base(form, formSettings)
            {}

            /// <summary>
            /// Pushes the stored settings onto the form's controls. Each property is assigned in
            /// its own try block, so a NullReferenceException from one assignment does not skip the
            /// rest. The format setters can only find a match once Load has filled the combo boxes.
            /// </summary>
            protected override void ApplyConfiguration()
            {
                base.ApplyConfiguration();

                if (form != null)
                {
                    ExportForm exportForm = form as ExportForm;
                    
                    if (exportForm != null)
                    {
                        ExportFormSettings settings = formSettings as ExportFormSettings;

                        if (settings != null)
                        {
                            try
                            {
                                // A stored false only selects the data radio button when data
                                // export is allowed; otherwise the radio buttons keep their
                                // current state.
                                if (settings.ExportAsImage)
                                {
                                    exportForm.ExportAsImage = true;
                                }
                                else if (exportForm.AllowDataExport)
                                {
                                    // do not allow setting ExportAsData, if AllowDataExport is false
                                    exportForm.ExportAsData = true;
                                }
                            }
                            catch (System.NullReferenceException)
                            {
                                // No way to prevent an exception being thrown if we're running in the Designer, so just swallow it.
                            }                            
                            
                            try
                            {
                                exportForm.ImageFormat      = settings.ImageFormat;
                            }
                            catch (System.NullReferenceException)
                            {
                                // No way to prevent an exception being thrown if we're running in the Designer, so just swallow it.
                            }                             
    					
                            try
                            {
                                exportForm.FusionImageType  = settings.FusionImageType;
                            }
                            catch (System.NullReferenceException)
                            {
                                // No way to prevent an exception being thrown if we're running in the Designer, so just swallow it.
                            }
                            try
                            {
                                exportForm.IncludeDateTime  = settings.IncludeDateTime;
                            }
                            catch (System.NullReferenceException)
                            {
                                // No way to prevent an exception being thrown if we're running in the Designer, so just swallow it.
                            }
                            try
                            {
                                exportForm.IncludeScale     = settings.IncludeScale;
                            }
                            catch (System.NullReferenceException)
                            {
                                // No way to prevent an exception being thrown if we're running in the Designer, so just swallow it.
                            }
                            try
                            {
                                exportForm.DataFormat       = settings.DataFormat;
                            }
                            catch (System.NullReferenceException)
                            {
                                // No way to prevent an exception being thrown if we're running in the Designer, so just swallow it.
                            }
                            try
                            {
                                exportForm.IncludeMarkers   = settings.IncludeMarkers;
                            }
                            catch (System.NullReferenceException)
                            {
                                // No way to prevent an exception being thrown if we're running in the Designer, so just swallow it.
                            }
                            try
                            {
                                exportForm.MarkersOnly      = settings.MarkersOnly;
                            }
                            catch (System.NullReferenceException)
                            {
                                // No way to prevent an exception being thrown if we're running in the Designer, so just swallow it.
                            }
                            try
                            {
                                exportForm.SingleFile       = settings.SingleFile;
                            }
                            catch (System.NullReferenceException)
                            {
                                // No way to prevent an exception being thrown if we're running in the Designer, so just swallow it.
                            }
                        }
                    }
                }
            }

            /// <summary>
            /// Copies the dialog's current choices into the settings and saves them, but only when
            /// the dialog was closed with OK; a cancelled dialog leaves the stored settings
            /// untouched.
            /// </summary>
            protected override void SaveConfiguration()
            {
                base.SaveConfiguration();

                if (form != null)
                {
                    ExportForm exportForm = form as ExportForm;
                    
                    if (exportForm != null)
                    {
                        if (this.form.DialogResult == System.Windows.Forms.DialogResult.OK)
                        {
                            ExportFormSettings settings = formSettings as ExportFormSettings;

                            settings.ExportAsImage      = exportForm.ExportAsImage;
                            settings.ImageFormat        = exportForm.ImageFormat;
                            // FusionImageType reads as InfraredOnly while fusion options are not
                            // allowed, so saving it then would overwrite the stored choice; the
                            // value is skipped in that case.
                            if (exportForm.AllowFusionOptions)
                                settings.FusionImageType    = exportForm.FusionImageType;
                            settings.IncludeDateTime    = exportForm.IncludeDateTime;
                            settings.IncludeScale       = exportForm.IncludeScale;
                            settings.DataFormat         = exportForm.DataFormat;
                            settings.IncludeMarkers     = exportForm.IncludeMarkers;
                            settings.MarkersOnly        = exportForm.MarkersOnly;
                            settings.SingleFile         = exportForm.SingleFile;

                            settings.Save();
                        }
                    }
                }
            }
        } // end class public ExportFormConfigurationHelper
        
        /// <summary>
        /// User-scoped settings persisted through the base settings class; each property reads and
        /// writes the indexer under its own name and casts the stored object to the property's
        /// type.
        /// </summary>
        public class ExportFormSettings : Components.FormSettings
        {
            [System.Configuration.UserScopedSetting]
            public bool                     ExportAsImage
            {
                get { return (bool)this["ExportAsImage"]; }
                set { this["ExportAsImage"] = value; }
            }
            [System.Configuration.UserScopedSetting]
            public System.Drawing.Imaging.ImageFormat   ImageFormat
            {
                get { return (System.Drawing.Imaging.ImageFormat)this["ImageFormat"]; }
                set { this["ImageFormat"] = value; }
            }
            [System.Configuration.UserScopedSetting]
            public Components.FusionImageType           FusionImageType
            {
                get { return (Components.FusionImageType)this["FusionImageType"]; }
                set { this["FusionImageType"] = value; }
            }
            [System.Configuration.UserScopedSetting]
            public bool                     IncludeDateTime
            {
                get { return (bool)this["IncludeDateTime"]; }
                set { this["IncludeDateTime"] = value; }
            }
            [System.Configuration.UserScopedSetting]
            public bool                     IncludeScale
            {
                get { return (bool)this["IncludeScale"]; }
                set { this["IncludeScale"] = value; }
            }
            [System.Configuration.UserScopedSetting]
            public string                   DataFormat
            {
                get { return (string)this["DataFormat"]; }
                set { this["DataFormat"] = value; }
            }
            [System.Configuration.UserScopedSetting]
            public bool                     IncludeMarkers
            {
                get { return (bool)this["IncludeMarkers"]; }
                set { this["IncludeMarkers"] = value; }
            }
            [System.Configuration.UserScopedSetting]
            public bool                     MarkersOnly
            {
                get { return (bool)this["MarkersOnly"]; }
                set { this["MarkersOnly"] = value; }
            }

            [System.Configuration.UserScopedSetting]
            public bool                     SingleFile
            {
                get { return (bool)this["SingleFile"]; }
                set { this["SingleFile"] = value; }
            }
            
        } // end class public ExportFormSettings

        /// <summary>
        /// Topic passed to PDFHelp.ShowHelp by the Help button.
        /// </summary>
        private const string helpTopic = "8 ";

        private ExportFormConfigurationHelper   formConfig;
        /// <summary>
        /// Image format records built in the constructor and copied into the image format combo box
        /// during Load.
        /// </summary>
        private ImageFormatRecord[]             imageTypes;
        /// <summary>
        /// Data format records built in the constructor; Load copies them into the data combo box,
        /// leaving some out depending on the culture.
        /// </summary>
        private DataFormatRecord[]              dataTypes;
        /// <summary>
        /// Set by callers when several inputs are exported at once; together with the mode and
        /// Single File it decides between one named file and a wildcard name per input.
        /// </summary>
        private bool                            multipleInput       = false;
        /// <summary>
        /// Backing flags for the Allow properties; each enable method ANDs its flag with the image
        /// radio button, so the matching controls stay disabled until the caller allows them.
        /// </summary>
        private bool                            allowFusionOptions  = false;
        private bool                            allowScaleOption    = false;
        private bool                            allowTimeStampOption = false;
        /// <summary>
        /// Last base name the user gave. It is restored when the dialog returns from wildcard mode
        /// to a single named file, and starts as markers.
        /// </summary>
        private string                          savedFileName = "markers";

        public bool MultipleInput
        {
            get{ return multipleInput; }
            set
            {
                multipleInput               = value;
                // Shows the Single File checkbox only for multiple inputs; the &= can only clear
                // the check, so turning multiple input off unchecks it, while turning it on leaves
                // it as it was.
                this.singleFileCheckBox.Visible  = this.MultipleInput;
                this.singleFileCheckBox.Checked &= this.MultipleInput;
            }
        }

        /// <summary>
        /// True when several output files will be written: there must be several inputs, and the
        /// user must not have chosen data export with Include Markers, Markers Only and Single File
        /// all checked. For example, multiple inputs exported as data with all three boxes checked
        /// gives false; unchecking Single File gives true.
        /// </summary>
        public bool MultipleOutput
        {
            get
            {
                return (this.MultipleInput &&
                        ( !this.ExportAsData || !this.IncludeMarkers
                          || !this.MarkersOnly || !this.SingleFile));
            }
        }

        public bool ExportAsImage
        {
            get { return exportAsImageRadioButton.Checked; }
            // Only true has an effect; the radio buttons are exclusive, so image export is turned
            // off by checking the data button through ExportAsData.
            internal set { if ( value ) { exportAsImageRadioButton.Checked = true; } }
        }

        public ImageFormat ImageFormat
        {
            get
            {
                // Dereferences the selected record, so reading this before a format is selected
                // throws a NullReferenceException.
                return (imageFormatComboBox.SelectedItem as ImageFormatRecord).Format;
            }
            internal set
            {
                // Selects the record whose format matches; when none matches, the current
                // selection is left unchanged.
                foreach (ImageFormatRecord record in imageFormatComboBox.Items)
                {
                    if (record.Format == value)
                    {
                        imageFormatComboBox.SelectedItem = record;
                        break;
                    } // end if
                } // end foreach
            }
        }

        public Components.FusionImageType FusionImageType
        {
            get
            {
                // Without a type box to choose from, the infrared picture is exported.
                return AllowFusionOptions ? (Components.FusionImageType) imageTypeComboBox.SelectedValue : Components.FusionImageType.InfraredOnly;
            }
            internal set
            {
                // If the assignment leaves nothing selected, for example for a value that is not
                // listed in the box, InfraredOnly is selected instead.
                imageTypeComboBox.SelectedValue = value;
                if (imageTypeComboBox.SelectedIndex < 0)
                    imageTypeComboBox.SelectedValue = Components.FusionImageType.InfraredOnly;
            }
        }

        public bool IncludeDateTime
        {
            get { return includeDateTimeCheckBox.Checked; }
            internal set { includeDateTimeCheckBox.Checked = value; }
        }

        public bool IncludeScale
        {
            get { return includeScaleCheckBox.Checked; }
            internal set { includeScaleCheckBox.Checked = value; }
        }

        public bool ExportAsData
        {
            get { return exportAsDataRadioButton.Checked; }
            internal set { if ( value ) { exportAsDataRadioButton.Checked = true; } }
        }

        public string DataFormat
        {
            get
            {
                // Returns null when no data format is selected, for instance before Load fills the
                // list.
                string format = null;
                
                DataFormatRecord formatRecord = dataFormatComboBox.SelectedItem as DataFormatRecord;
                
                if (formatRecord != null)
                {
                    format = formatRecord.Format;
                }
                
                return format;
            }
            internal set
            {
                // Matches on the extension string, so a stored csv reselects the comma separated
                // entry; if Load filtered that entry out, nothing matches and the selection stays
                // as it was.
                foreach (DataFormatRecord record in dataFormatComboBox.Items)
                {
                    if (record.Format == value)
                    {
                        dataFormatComboBox.SelectedItem = record;
                        break;
                    } // end if
                } // end foreach
            }
        }

        public bool IncludeMarkers
        {
            get { return includeMarkersCheckBox.Checked; }
            internal set { includeMarkersCheckBox.Checked = value; }
        }
        
        public bool MarkersOnly
        {
            get { return markersOnlyCheckBox.Checked; }
            internal set { markersOnlyCheckBox.Checked = value; }
        }

        public bool SingleFile
        {
            get { return singleFileCheckBox.Checked; }
            internal set { singleFileCheckBox.Checked = value; }
        }
        
        /// <summary>
        /// Gives the path the export writes to: the folder joined with the file name when one file
        /// is produced (single input, or data export with Single File checked), and otherwise just
        /// the folder, since each input then gets its own file. A trailing backslash is not
        /// doubled: folder C:\out with markers.csv gives C:\out\markers.csv, and C:\ gives
        /// C:\markers.csv.
        /// </summary>
        public string ExportLocation
        {
            get
            {
              if (!MultipleInput || (exportAsDataRadioButton.Checked && singleFileCheckBox.Checked))
              {
	              if (this.ExportFolder.Length > 0 && this.ExportFolder[this.ExportFolder.Length - 1] == '\\')
													return this.ExportFolder + this.ExportFileName;
	              else
                    return this.ExportFolder + Path.DirectorySeparatorChar + this.ExportFileName;
              }
              else
                return this.ExportFolder;
            }
        }

        public string ExportFullPath
        {
            get
            {
                return this.fullPathTextBox.Text;
            }
            // The assigned value is ignored; the setter rebuilds the read-only text from
            // ExportFolder and ExportFileName, which is why other code refreshes it with
            // ExportFullPath = ExportFullPath. Unlike ExportLocation it always appends the file
            // name, so in wildcard mode it shows something like C:\out\*.png.
            set
            {
                if (this.ExportFolder.Length > 0 && this.ExportFolder[this.ExportFolder.Length - 1] == '\\')
                    this.fullPathTextBox.Text = this.ExportFolder + this.ExportFileName;
                else
                    this.fullPathTextBox.Text = this.ExportFolder + "\\" + this.ExportFileName;
            }
        }

        public string ExportFileName
        {
            get
            {
                return this.exportFileTextBox.Text;
            }
            // Rebuilds the file name for the current mode and format rather than storing value as
            // given. In multiple-file mode (several inputs with image export, or data export
            // without Single File) the current base name is saved and replaced by the wildcard *.
            // When that mode ends, an empty box or a * name gives way to the saved base name.
            // Otherwise value's base name is used.
            set
            {
                string defaultName = Path.GetFileNameWithoutExtension(value);
                if (multipleInput &&
                    (exportAsImageRadioButton.Checked || (exportAsDataRadioButton.Checked && !singleFileCheckBox.Checked)))
                {
                    // The text box is read before it is overwritten; SavedFileName ignores names
                    // starting with *, so repeated calls in this mode keep the earlier real name.
                    // Example: with multiple image inputs and PNG selected, site1.csv in the box
                    // becomes *.png and site1 is saved.
                    this.SavedFileName = Path.GetFileNameWithoutExtension(exportFileTextBox.Text);
                    defaultName = "*";
                }
                else if (exportFileTextBox.Text.Length == 0 ||
                    Path.GetFileNameWithoutExtension(exportFileTextBox.Text) == "*")
                {
                    // Continuing the example, switching to data export with Single File and CSV
                    // turns *.png back into site1.csv, because a * base name selects the saved
                    // name instead of value; markers is used only when no real name was kept.
                    if (this.SavedFileName.Length > 0 && this.SavedFileName[0] != '*')
                        defaultName = Path.GetFileNameWithoutExtension(this.SavedFileName);
                    else
                        defaultName = "markers";
                }

                // Extension is empty while the active format box has no selection, as in the
                // constructor before Load fills the lists, and bmp or csv is then used according
                // to the radio button. So markers.csv from the constructor becomes markers.bmp,
                // because the image button starts checked, and gets its real extension when Load
                // selects the first format.
                if (Extension != "")
                {
                    exportFileTextBox.Text = defaultName + "." + Extension;
                }
                else if (exportAsImageRadioButton.Checked)
                {
                    exportFileTextBox.Text = defaultName + ".bmp";
                }
                else
                {
                    exportFileTextBox.Text = defaultName + ".csv";
                }
                // Keeps the read-only full path in step with the new name.
                ExportFullPath = ExportFullPath;
            }
        }

        public string SavedFileName
        {
            get
            {
                return this.savedFileName;
            }
            // Keeps only a non-empty base name that does not start with *, so site1.csv stores
            // site1, while *.png or an empty string is ignored and the previous name survives.
            set
            {
                string testName = Path.GetFileNameWithoutExtension(value);
                if (testName.Length > 0 && testName[0] != '*')
                  this.savedFileName = Path.GetFileNameWithoutExtension(value);
            }
        }

        public string ExportFolder
        {
            get
            {
                return this.exportLocationTextBox.Text;
            }
            // Typing in the location box does not go through this setter, so its Leave handler
            // refreshes the full path separately.
            set
            {
                this.exportLocationTextBox.Text = value;
                ExportFullPath = ExportFullPath;
            }
        }

        public bool AllowDataExport
        {
            get { return exportAsDataRadioButton.Enabled; }
            // Disabling data export also clears the data radio button. In every case the image
            // radio button is then checked, so setting this property to either value switches the
            // dialog to image export.
            set { exportAsDataRadioButton.Enabled = value; exportAsDataRadioButton.Checked &= value; exportAsImageRadioButton.Checked = true; }
        }

        bool _markerOnlyDataExport = false;
        /// <summary>
        /// When true, forces Include Markers and Markers Only on and locks both checkboxes; the
        /// data radio handler also reads the backing field, so switching modes does not unlock
        /// Include Markers. When false, both are unlocked whatever export mode is selected.
        /// </summary>
        public bool MarkerOnlyDataExport
        {
            get { return _markerOnlyDataExport; }
            set
            {
                _markerOnlyDataExport = value;
                if ( value )
                {
                    // MarkersOnly is assigned before IncludeMarkers, and the Include Markers
                    // handler then keeps Markers Only checked because both are true.
                    IncludeMarkers = MarkersOnly = true;
                    includeMarkersCheckBox.Enabled = false;
                    markersOnlyCheckBox.Enabled = false;
                } // end if
                else
                {
                    includeMarkersCheckBox.Enabled = true;
                    markersOnlyCheckBox.Enabled = true;
                } // end else
            }
        } // end prop MarkerOnlyDataExport

        /// <summary>
        /// Extension of the selected format in the active mode, or an empty string when neither
        /// radio button is checked or the active combo box has no selection.
        /// </summary>
        public string Extension
        {
            get
            {
                string extension = string.Empty;
                
                if (this.ExportAsImage)
                {
                    ImageFormatRecord record = imageFormatComboBox.SelectedItem as ImageFormatRecord;
                    
                    if (record != null)
                    {
                        extension = record.Extension;
                    }
                }
                else if (this.ExportAsData)
                {
                    DataFormatRecord record = dataFormatComboBox.SelectedItem as DataFormatRecord;
                    
                    if (record != null)
                    {
                        extension = record.Extension;
                    }
                }

                return extension;
            }
        }

        /// <summary>
        /// Display name of the selected format in the active mode; unlike Extension it dereferences
        /// the selection without a null check, so the active combo box must have a selected format.
        /// </summary>
        private string FormatDisplayName
        {
            get
            {
                string displayName = string.Empty;
                
                if (this.ExportAsImage)
                {
                    displayName = (imageFormatComboBox.SelectedItem as ImageFormatRecord).Name;
                }
                else if (this.ExportAsData)
                {
                    displayName = (dataFormatComboBox.SelectedItem as DataFormatRecord).Name;
                }
                
                return displayName;
            }
        }

        /// <summary>
        /// Each Allow setter stores its flag and at once recomputes the enabled state of the
        /// matching controls; Load computes the same states again.
        /// </summary>
        public bool AllowFusionOptions
        {
            get { return allowFusionOptions; }
            set { allowFusionOptions = value; SetFusionControlsEnable(); }
        }

        public bool AllowScaleOption
        {
            get { return allowScaleOption; }
            set { allowScaleOption = value; SetScaleControlEnable(); }
        }

        public bool AllowTimeStampOption
        {
            get { return allowTimeStampOption; }
            set { allowTimeStampOption = value; SetTimeStampControlEnable(); }
        }

        /// <summary>
        /// Creates the controls and their localized texts, then the format tables, which stay
        /// outside the combo boxes until Load. ExportFileName is set before ExportFolder, so the
        /// name is built with an empty folder. The settings helper is created last, once the
        /// controls it reads and writes exist.
        /// </summary>
        public ExportForm()        
        {
            InitializeComponent();
            UpdateTranslations();
            
            this.imageTypes = new ImageFormatRecord[]
            {
                new ImageFormatRecord( LanguageLookup.GetString("FILESPEC_DESCRIPTION_BITMAP_BMP_DIB"                   ), ImageFormat.Bmp,   "bmp"  ),
                new ImageFormatRecord( LanguageLookup.GetString("FILESPEC_DESCRIPTION_JPEG_JPG_JPE_JPEG_JFIF"          ), ImageFormat.Jpeg,  "jpg"  ),
                new ImageFormatRecord( LanguageLookup.GetString("FILESPEC_DESCRIPTION_PNG_PNG"                          ), ImageFormat.Png,   "png"  ),
                new ImageFormatRecord( LanguageLookup.GetString("FILESPEC_DESCRIPTION_TIFF_TIF_TIFF"                    ), ImageFormat.Tiff,  "tif"  ),
                new ImageFormatRecord( LanguageLookup.GetString("FILESPEC_DESCRIPTION_GIF"                             ), ImageFormat.Gif,   "gif"  )
            };
            
            this.dataTypes = new DataFormatRecord[]
            {
                new DataFormatRecord(LanguageLookup.GetString("FILESPEC_DESCRIPTION_COMMA_SEPARATED_CSV"), "csv"),
                new DataFormatRecord(LanguageLookup.GetString("FILESPEC_DESCRIPTION_TAB_SEPARATED_TXT"), "txt"),
            };

            this.ExportFileName     = "markers.csv";
            // Starts from the application's image export folder setting; the setter also refreshes
            // the full path.
            this.ExportFolder       = Settings.Default.ImageExportFolder;

            formConfig = new ExportFormConfigurationHelper(this, new ExportFormSettings());
        } // end constructor public ExportForm

        protected override void Dispose( bool disposing )
        {
            if( disposing)
            {
                if (components != null) 
                {
                    components.Dispose();
                }
            }
            base.Dispose( disposing );
        }

        /// <summary>
        /// Replaces the initial texts set in InitializeComponent with localized strings looked up
        /// by key.
        /// </summary>
        private void UpdateTranslations()
        {
            this.browseButton.Text          = LanguageLookup.GetString( "ELL"                );
            this.cancelButton.Text          = LanguageLookup.GetString( "CANCEL"             );
            this.dataFormatLabel.Text       = LanguageLookup.GetString( "FORMAT"             ) + ":";
            this.exportAsDataRadioButton.Text = LanguageLookup.GetString( "TEMPERATURE_DATA_AMP" );
            this.exportAsImageRadioButton.Text = LanguageLookup.GetString( "MENU_ITEM_IMAGE" );
            this.helpButton.Text            = LanguageLookup.GetString( "HELP"               );
            this.imageFormatLabel.Text      = LanguageLookup.GetString( "FORMAT"             );
            this.imageTypeLabel.Text        = LanguageLookup.GetString( "TYPE"               ) + ":";
            this.includeDateTimeCheckBox.Text = LanguageLookup.GetString( "INCLUDE_DATE_TIME_STAMP" );
            this.includeMarkersCheckBox.Text = LanguageLookup.GetString( "INCLUDE_MARKERS"     );
            this.includeScaleCheckBox.Text  = LanguageLookup.GetString( "INCLUDE_SCALE"      );
            this.locationLabel.Text         = LanguageLookup.GetString( "LOCATION"           ) + ":";
            this.markersOnlyCheckBox.Text   = LanguageLookup.GetString( "MARKERS_ONLY"       );
            this.okButton.Text              = LanguageLookup.GetString( "OK"                 );
            this.singleFileCheckBox.Text    = LanguageLookup.GetString( "SINGLE_FILE"        );
            this.Text                       = LanguageLookup.GetString( "EXPORT"             );
            this.FileLabel.Text             = LanguageLookup.GetString("MENU_ITEM_FILE"      ) + ":";
        } // end method UpdateTranslations

        /// <summary>
        /// Fills the lists, sets the control enable states, then reapplies the saved settings. The
        /// order matters, because the ImageFormat, DataFormat and FusionImageType setters can only
        /// select entries already in the lists.
        /// </summary>
        private void ExportForm_Load(object sender, System.EventArgs e)
        {
            imageTypeComboBox.EnumeratedType = typeof( Components.FusionImageType );
            // ImageExportManager.ExportAsImage makes no picture for these types.
            imageTypeComboBox.RemoveValue( Components.FusionImageType.REGISTERED );
            imageTypeComboBox.RemoveValue( Components.FusionImageType.Multi );

            foreach( object imageType in this.imageTypes )
            {
                this.imageFormatComboBox.Items.Add(imageType);
            }
            // With Sorted set, index 0 is the first entry in the box's sorted order and not
            // necessarily the first array element; selecting it raises SelectedIndexChanged, which
            // gives the file name its real extension.
            this.imageFormatComboBox.SelectedIndex = 0;

            foreach ( DataFormatRecord dataType in this.dataTypes )
            {
                // Under a culture that writes decimals with a comma, records whose localized name
                // contains csv are left out, since decimal commas would clash with the comma
                // separator; the test is case-sensitive and depends on the name text.
                bool replaceData = System.Globalization.CultureInfo.CurrentCulture.NumberFormat.NumberDecimalSeparator.Contains(",");
                bool csvData = dataType.Name.Contains("csv");
                if (!replaceData || !csvData)
                  this.dataFormatComboBox.Items.Add(dataType);
            }

            // Selecting index 0 needs at least one record to have passed the filter above.
            this.dataFormatComboBox.SelectedIndex = 0;

            SetFusionControlsEnable();
            SetScaleControlEnable();
            SetTimeStampControlEnable();
            SetFileTextBoxEnable();
            // Runs after the lists are filled and the enable states are set, so the stored formats
            // and modes can be matched.
            formConfig.ReapplyConfiguration();
            ExportFullPath = ExportFullPath;
        } // end method ExportForm_Load

        private void exportAsImageRadioButton_CheckedChanged(object sender, System.EventArgs e)
        {
            // The date and scale enables set here are recomputed by the Set…Enable calls below,
            // which also require the Allow flags. The event fires for both the checked and the
            // unchecked radio button, so each switch also runs the data handler.
            this.imageFormatLabel.Enabled       = this.exportAsImageRadioButton.Checked;
            this.imageFormatComboBox.Enabled    = this.exportAsImageRadioButton.Checked;
            this.includeDateTimeCheckBox.Enabled = this.exportAsImageRadioButton.Checked;
            this.includeScaleCheckBox.Enabled   = this.exportAsImageRadioButton.Checked;
            SetFusionControlsEnable();
            SetScaleControlEnable();
            SetTimeStampControlEnable();
            // Reassigning the name switches its extension and moves between a named file and a
            // wildcard.
            this.ExportFileName = this.ExportFileName;
            SetFileTextBoxEnable();
        } // end method exportAsImageRadioButton_CheckedChanged

        /// <summary>
        /// Enables the data format controls and recomputes the marker chain from the top, since the
        /// checkbox handlers only react to check changes, not to the radio buttons.
        /// </summary>
        private void exportAsDataRadioButton_CheckedChanged(object sender, System.EventArgs e)
        {
            this.dataFormatLabel.Enabled        = this.exportAsDataRadioButton.Checked;
            this.dataFormatComboBox.Enabled     = this.exportAsDataRadioButton.Checked;
            // Markers Only is enabled here only while Include Markers is enabled and checked.
            // Single File follows Markers Only.
            this.includeMarkersCheckBox.Enabled = this.exportAsDataRadioButton.Checked &&
                                                  !this._markerOnlyDataExport;
            this.markersOnlyCheckBox.Enabled    = this.includeMarkersCheckBox.Enabled &&
                                                  this.includeMarkersCheckBox.Checked;
            // A change in Single File's enabled state raises singleFileCheckBox_EnabledChanged,
            // which rebuilds the file name as well.
            this.singleFileCheckBox.Enabled     = this.markersOnlyCheckBox.Enabled && this.markersOnlyCheckBox.Checked;
            this.ExportFileName = this.ExportFileName;
            SetFileTextBoxEnable();
        } // end method exportAsDataRadioButton_CheckedChanged

        /// <summary>
        /// Unchecking Include Markers disables and unchecks Markers Only, and that check change
        /// runs markersOnlyCheckBox_CheckedChanged, which in turn clears Single File. On these
        /// booleans the non-short-circuit &amp; gives the same result as &amp;&amp;.
        /// </summary>
        private void includeMarkersCheckBox_CheckedChanged(object sender, System.EventArgs e)
        {
            this.markersOnlyCheckBox.Enabled    = this.includeMarkersCheckBox.Enabled &
                                                  this.includeMarkersCheckBox.Checked;
            this.markersOnlyCheckBox.Checked    = this.markersOnlyCheckBox.Checked &
                                                  this.includeMarkersCheckBox.Checked;
        } // end method includeMarkersCheckBox_CheckedChanged

        /// <summary>
        /// Single File is enabled only while Markers Only is enabled and checked, and loses its
        /// check when Markers Only is cleared; it is never checked here.
        /// </summary>
        private void markersOnlyCheckBox_CheckedChanged(object sender, System.EventArgs e)
        {
            this.singleFileCheckBox.Enabled     = this.markersOnlyCheckBox.Enabled & this.markersOnlyCheckBox.Checked;
            this.singleFileCheckBox.Checked     = this.singleFileCheckBox.Checked & this.markersOnlyCheckBox.Checked;
        } // end method markersOnlyCheckBox_CheckedChanged

        /// <summary>
        /// Single File decides between one named file and a wildcard per input, so the name and the
        /// file box's enabled state are recomputed.
        /// </summary>
        private void singleFileCheckBox_CheckedChanged(object sender, System.EventArgs e)
        {
            this.ExportFileName = this.ExportFileName;
            SetFileTextBoxEnable();
        }

        /// <summary>
        /// Runs the same refresh as a check change whenever the checkbox's enabled state changes.
        /// </summary>
        private void singleFileCheckBox_EnabledChanged(object sender, System.EventArgs e)
        {
            this.ExportFileName = this.ExportFileName;
            SetFileTextBoxEnable();
        }

        /// <summary>
        /// SaveConfiguration stores the choices only when DialogResult is OK, so it is set before
        /// closing.
        /// </summary>
        private void okButton_Click(object sender, System.EventArgs e)
        {
            this.DialogResult = DialogResult.OK;
            this.Close();
        }

        /// <summary>
        /// Marks the dialog as cancelled, so SaveConfiguration leaves the stored settings alone.
        /// </summary>
        private void cancelButton_Click(object sender, System.EventArgs e)
        {
            this.DialogResult = DialogResult.Cancel;
            this.Close();
        }

        private void helpButton_Click(object sender, System.EventArgs e)
        {
            // Opens the help file named in the application settings at this dialog's topic.
            PDFHelp.ShowHelp(this, Settings.Default.HelpFileName, HelpNavigator.Topic, helpTopic);
        }

        private void browseButton_Click(object sender, System.EventArgs e)
        {
            // Starts browsing at the current folder; only an OK result replaces it, and the
            // ExportFolder setter then refreshes the full path.
            FolderBrowserDialog dlg = new FolderBrowserDialog();

            dlg.SelectedPath = this.ExportFolder;

            if (dlg.ShowDialog() == DialogResult.OK)
            {
                this.ExportFolder = dlg.SelectedPath;
            }
        }

        /// <summary>
        /// A new format changes the extension, so the file name is rebuilt with it.
        /// </summary>
        private void imageFormatComboBox_SelectedIndexChanged(object sender, System.EventArgs e)
        {
            this.ExportFileName = this.ExportFileName;
            SetFileTextBoxEnable();
        }

        /// <summary>
        /// Same refresh as the image format handler, for the data extension.
        /// </summary>
        private void dataFormatComboBox_SelectedIndexChanged(object sender, System.EventArgs e)
        {
            this.ExportFileName = this.ExportFileName;
            SetFileTextBoxEnable();
        }

        /// <summary>
        /// The file box is editable only when one named file is written, the same condition
        /// ExportLocation uses to append the file name; in wildcard mode the user cannot edit the *
        /// name.
        /// </summary>
        private void SetFileTextBoxEnable()
        {
            if (!this.MultipleInput || (exportAsDataRadioButton.Checked && singleFileCheckBox.Checked))
                this.exportFileTextBox.Enabled = true;
            else
                this.exportFileTextBox.Enabled = false;
        }

        /// <summary>
        /// The fusion type controls apply only to image export, and only when the caller allows
        /// them.
        /// </summary>
        private void SetFusionControlsEnable()
        {
            imageTypeLabel.Enabled      = exportAsImageRadioButton.Checked && AllowFusionOptions;
            imageTypeComboBox.Enabled   = exportAsImageRadioButton.Checked && AllowFusionOptions;
        }

        /// <summary>
        /// The scale option needs both image export and the caller's permission.
        /// </summary>
        private void SetScaleControlEnable()
        {
            includeScaleCheckBox.Enabled = exportAsImageRadioButton.Checked && AllowScaleOption;
        }

        /// <summary>
        /// The date stamp option needs both image export and the caller's permission.
        /// </summary>
        private void SetTimeStampControlEnable()
        {
            this.includeDateTimeCheckBox.Enabled = this.exportAsImageRadioButton.Checked && this.AllowTimeStampOption;
        } // end method SetTimeStampControlEnable

        /// <summary>
        /// Folder text typed by the user bypasses the ExportFolder setter, so leaving the box
        /// refreshes the full path.
        /// </summary>
        private void exportLocationTextBox_Leave(object sender, System.EventArgs e)
        {
            ExportFullPath = ExportFullPath;
        }

        /// <summary>
        /// Remembers what the user typed, then passes it through the ExportFileName setter so the
        /// extension always matches the selected format. Example: typing run2.txt while a single
        /// PNG image export is chosen saves run2 and turns the box into run2.png; typing *.txt
        /// afterwards is not saved, and the box shows run2.png again.
        /// </summary>
        private void exportFileTextBox_Leave(object sender, System.EventArgs e)
        {
            SavedFileName = Path.GetFileNameWithoutExtension(this.exportFileTextBox.Text);
            ExportFileName = this.exportFileTextBox.Text;
        }
    } // end partial class public ExportForm
} // end ns SmartView
