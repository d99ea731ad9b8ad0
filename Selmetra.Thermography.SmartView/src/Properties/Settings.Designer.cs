namespace Selmetra.Thermography.SmartView.Properties {
    using System;
    using System.Collections.Generic;
    using System.Diagnostics;
    using System.Text;
    using System.Text.RegularExpressions;
    using System.Configuration;
    using System.Reflection;
    using System.Xml;
    using System.IO;
    using System.Windows.Forms;

    using Selmetra.Thermography.IRAccess;

    using Selmetra.Thermography.IRAccess.Language;

    using Selmetra.Thermography.SmartView.ReportingUI;
    using Selmetra.Thermography.SmartView.Base.Settings;

    [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute()]
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.VisualStudio.Editors.SettingsDesigner.SettingsSingleFileGenerator", "16.6.0.0")]
    public sealed class Settings : global::System.Configuration.ApplicationSettingsBase, Selmetra.Thermography.SmartView.Base.Settings.ISettings {
        
        private static Settings defaultInstance = ((Settings)(global::System.Configuration.ApplicationSettingsBase.Synchronized(new Settings())));
        
        #region ISettings Members

        public string InstallDir
        {
            get
            {
                string location = Assembly.GetEntryAssembly().Location;
                if (location.Length == 0)
                    return ".";

                location = Path.GetDirectoryName(location);

                return location;
            }
        }

        public string WorkspaceFile
        {
            get
            {
                string result = workspaceFile;
                if (string.IsNullOrEmpty(result) || (File.Exists(result) == false))
                    result = Environment.GetFolderPath(Environment.SpecialFolder.Personal) + @"\workspace.isw";

                return result;
            }
            set
            {
                try
                {
                    workspaceFile = value;
                }
                catch
                {
                }
            }
        }

        public string InfraredImageFolder
        {
            get
            {
                string result = infraredImageFolder;
                if (string.IsNullOrEmpty(result))
                {
                    result = InstallDir + @"\Sample Images\" + Language.UICultureCode + @"\";
                    if (Directory.Exists(result) == false)
                    {
                        result = InstallDir + @"\Sample Images\";
                        if (Directory.Exists(result) == false)
                            result = InstallDir;
                    }
                }

                return result;
            }
            set
            {
                try
                {
                    infraredImageFolder = value;
                }
                catch
                {
                }
            }
        }

        public string IrbImageSourceFolder
        {
            get
            {
                string result = irbImageSourceFolder;
                if (string.IsNullOrEmpty(result))
                {
                    result = InstallDir + @"\Sample Images\" + Language.UICultureCode + @"\";
                    if (Directory.Exists(result) == false)
                    {
                        result = InstallDir + @"\Sample Images\";
                        if (Directory.Exists(result) == false)
                            result = InstallDir;
                    }
                }
                return result;
            }
            set
            {
                try
                {
                    irbImageSourceFolder = value;
                }
                catch
                {
                }
            }
        }

        public string ConvertedIrbImageDestinationFolder
        {
            get
            {
                string result = convertedIrbImageDestinationFolder;
                if (string.IsNullOrEmpty(result))
                {
                    result = InstallDir + @"\Sample Images\" + Language.UICultureCode + @"\";
                    if (Directory.Exists(result) == false)
                    {
                        result = InstallDir + @"\Sample Images\";
                        if (Directory.Exists(result) == false)
                            result = InstallDir;
                    }
                }
                return result;
            }
            set
            {
                try
                {
                    convertedIrbImageDestinationFolder = value;
                }
                catch
                {
                }
            }
        }

        public string VisibleLightImageFolder
        {
            get
            {
                string result = visibleLightImageFolder;
                if (string.IsNullOrEmpty(result))
                    result = Environment.GetFolderPath(Environment.SpecialFolder.MyPictures);

                return result;
            }
            set
            {
                try
                {
                    visibleLightImageFolder = value;
                }
                catch
                {
                }
            }
        }

        public string ImageExportFolder
        {
            get
            {
                string result = imageExportFolder;

                bool invalidImageExportFolder = false;
                if (string.IsNullOrEmpty(result))
                    invalidImageExportFolder = true;

                if (Directory.Exists(result) == false)
                    invalidImageExportFolder = true;

                if (invalidImageExportFolder)
                    result = Environment.GetFolderPath(Environment.SpecialFolder.Personal);

                return result;
            }
            set
            {
                try
                {
                    imageExportFolder = value;
                }
                catch
                {
                }
            }
        }

        public string ReportFolder
        {
            get
            {
                string result = reportFolder;
                return result;
            }
            set
            {
                try
                {
                    reportFolder = value;
                }
                catch
                {
                }
            }
        }

        public string ReportExportFolder
        {
            get
            {
                string result = reportExportFolder;

                System.IO.DirectoryInfo reportFolder;

                if (!string.IsNullOrEmpty(result))
                {
                    reportFolder = new System.IO.DirectoryInfo(result);
                    if (!reportFolder.Exists)
                    {
                        try
                        {
                            reportFolder.Create();
                        }
                        catch
                        {
                            result = string.Empty;
                        }
                    }
                    else
                    {
                        //----- check that it is writable
                        try
                        {
                            System.IO.File.WriteAllText(reportFolder.FullName + @"\test.tmp", "Test writing to file");
                            //----- was able to write, so remove test file and continue
                            System.IO.File.Delete(reportFolder.FullName + @"\test.tmp");
                        }
                        catch
                        {
                            //----- was not able to write so use default folder
                            result = string.Empty;
                        }
                    }
                }
                if (string.IsNullOrEmpty(result))
                {
                    result = System.Environment.GetFolderPath(System.Environment.SpecialFolder.Personal) + @"\SELMETRA";
                }

                reportFolder = new System.IO.DirectoryInfo(result);
                if (!reportFolder.Exists)
                {
                    reportFolder.Create();
                }
                result =  reportExportFolder = reportFolder.FullName;

                return result;
            }
            set
            {
                try
                {
                    reportExportFolder = value;
                }
                catch
                {
                }
            }
        }

        public string HelpFileName
        {
            get
            {
                System.Globalization.CultureInfo ci = System.Globalization.CultureInfo.CurrentUICulture;
                if (ci == null)
                    return string.Empty;

                string fileName = null;
                string culture = ci.Name;
                if (!ci.IsNeutralCulture)
                {
                    fileName = InstallDir + @"\Help\" + AppTitle + "." + culture + ".pdf";
                    if (System.IO.File.Exists(fileName))
                        return fileName;

                    ci = ci.Parent;
                }

                culture = ci.Name;

                return (InstallDir + @"\Help\" + AppTitle + "." + culture + ".pdf");
            }
        }

        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.SettingsProviderAttribute(typeof(SettingsProviderLocalFile))]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.SettingsSerializeAs(global::System.Configuration.SettingsSerializeAs.Binary)]
        public IReportConfigManager ReportConfigManager
        {
            get
            {
                IReportConfigManager result = ((Selmetra.Thermography.SmartView.ReportingUI.ReportConfigManager)(this["ReportConfigManager"]));

                if (result == null)
                {
                    if (privateList.ContainsKey("ReportConfigManager"))
                        result = (Selmetra.Thermography.SmartView.ReportingUI.ReportConfigManager)privateList["ReportConfigManager"];

                    if (result == null)
                        result = new ReportConfigManager() as IReportConfigManager;

                    this["ReportConfigManager"] = result;
                }

                result = ((Selmetra.Thermography.SmartView.ReportingUI.ReportConfigManager)(this["ReportConfigManager"]));

                return result;
            }
            set
            {
                this["ReportConfigManager"] = value;
            }
        }

        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.SettingsProviderAttribute(typeof(SettingsProviderLocalFile))]
        [global::System.Configuration.SettingsSerializeAs(global::System.Configuration.SettingsSerializeAs.Binary)]
        public IReportHistoryManager ReportHistoryManager
        {
            get
            {
                IReportHistoryManager result = ((Selmetra.Thermography.SmartView.ReportingUI.IReportHistoryManager)(this["ReportHistoryManager"]));

                if (result == null)
                {
                    if (privateList.ContainsKey("ReportHistoryManager"))
                        result = (Selmetra.Thermography.SmartView.ReportingUI.IReportHistoryManager)privateList["ReportHistoryManager"];

                    if (result == null)
                        result = new ReportHistoryManager() as IReportHistoryManager;

                    this["ReportHistoryManager"] = result;
                }

                result = ((Selmetra.Thermography.SmartView.ReportingUI.IReportHistoryManager)(this["ReportHistoryManager"]));

                return result;
            }
            set
            {
                this["ReportHistoryManager"] = value;
            }
        }

        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.SettingsProviderAttribute(typeof(SettingsProviderLocalFile))]
        [global::System.Configuration.SettingsSerializeAs(global::System.Configuration.SettingsSerializeAs.Binary)]
        public IReportSummary ReportSummaryFields
        {
            get
            {
                IReportSummary result = ((IReportSummary)(this["ReportSummaryFields"]));

                if (result == null)
                {
                    if (privateList.ContainsKey("ReportSummaryFields"))
                        result = (IReportSummary)privateList["ReportSummaryFields"];

                    if (result == null)
                        result = new ReportSummary();

                    this["ReportSummaryFields"] = result;
                }

                result = ((Selmetra.Thermography.SmartView.ReportingUI.IReportSummary)(this["ReportSummaryFields"]));

                return result;
            }
            set
            {
                this["ReportSummaryFields"] = value;
            }
        }

        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.SettingsProviderAttribute(typeof(SettingsProviderLocalFile))]
        [global::System.Configuration.DefaultSettingValueAttribute("")]
        public string QuickReportTemplateName
        {
            get
            {
                string result = ((string)(this["QuickReportTemplateName"]));
                if (string.IsNullOrEmpty(result))
                    result = LanguageLookup.GetString("FILENAME_BASICREPORT");

                return result;
            }
            set
            {
                this["QuickReportTemplateName"] = value;
            }
        }

        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.SettingsProviderAttribute(typeof(SettingsProviderLocalFile))]
        [global::System.Configuration.DefaultSettingValueAttribute(@"Basic")]
        public string WizardTemplateName
        {
            get
            {
                string result = ((string)(this["WizardTemplateName"]));
                if (string.IsNullOrEmpty(result))
                    result = "Basic";

                return result;
            }
            set
            {
                this["WizardTemplateName"] = value;
            }
        }

        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.SettingsProviderAttribute(typeof(SettingsProviderLocalFile))]
        [global::System.Configuration.DefaultSettingValueAttribute("False")]
        public bool FixedImage
        {
            get
            {
                return ((bool)(this["FixedImage"]));
            }
            set
            {
                this["FixedImage"] = value;
            }
        }

        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.SettingsProviderAttribute(typeof(SettingsProviderLocalFile))]
        [global::System.Configuration.DefaultSettingValueAttribute("")]
        public string workspaceFile
        {
            get
            {
                return ((string)(this["workspaceFile"]));
            }
            set
            {
                this["workspaceFile"] = value;
            }
        }

        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.SettingsProviderAttribute(typeof(SettingsProviderLocalFile))]
        [global::System.Configuration.DefaultSettingValueAttribute("")]
        public string infraredImageFolder
        {
            get
            {
                return ((string)(this["infraredImageFolder"]));
            }
            set
            {
                this["infraredImageFolder"] = value;
            }
        }

        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.SettingsProviderAttribute(typeof(SettingsProviderLocalFile))]
        [global::System.Configuration.DefaultSettingValueAttribute("")]
        public string irbImageSourceFolder
        {
            get
            {
                return ((string)(this["irbImageSourceFolder"]));
            }
            set
            {
                this["irbImageSourceFolder"] = value;
            }
        }

        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.SettingsProviderAttribute(typeof(SettingsProviderLocalFile))]
        [global::System.Configuration.DefaultSettingValueAttribute("")]
        public string convertedIrbImageDestinationFolder
        {
            get
            {
                return ((string)(this["convertedIrbImageDestinationFolder"]));
            }
            set
            {
                this["convertedIrbImageDestinationFolder"] = value;
            }
        }

        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.SettingsProviderAttribute(typeof(SettingsProviderLocalFile))]
        [global::System.Configuration.DefaultSettingValueAttribute("False")]
        public bool OpenConvertedIRBFileFlag
        {
            get
            {
                return ((bool)(this["OpenConvertedIRBFileFlag"]));
            }
            set
            {
                this["OpenConvertedIRBFileFlag"] = value;
            }
        }

        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.SettingsProviderAttribute(typeof(SettingsProviderLocalFile))]
        [global::System.Configuration.DefaultSettingValueAttribute("")]
        public string visibleLightImageFolder
        {
            get
            {
                return ((string)(this["visibleLightImageFolder"]));
            }
            set
            {
                this["visibleLightImageFolder"] = value;
            }
        }

        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.SettingsProviderAttribute(typeof(SettingsProviderLocalFile))]
        [global::System.Configuration.DefaultSettingValueAttribute("")]
        public string imageExportFolder
        {
            get
            {
                return ((string)(this["imageExportFolder"]));
            }
            set
            {
                this["imageExportFolder"] = value;
            }
        }

        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.SettingsProviderAttribute(typeof(SettingsProviderLocalFile))]
        [global::System.Configuration.DefaultSettingValueAttribute("")]
        public string reportFolder
        {
            get
            {
                return ((string)(this["reportFolder"]));
            }
            set
            {
                this["reportFolder"] = value;
            }
        }

        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.SettingsProviderAttribute(typeof(SettingsProviderLocalFile))]
        [global::System.Configuration.DefaultSettingValueAttribute("")]
        public string reportExportFolder
        {
            get
            {
                return ((string)(this["reportExportFolder"]));
            }
            set
            {
                this["reportExportFolder"] = value;
            }
        }

        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.SettingsProviderAttribute(typeof(SettingsProviderLocalFile))]
        [global::System.Configuration.DefaultSettingValueAttribute("Fahrenheit")]
        public TemperatureUnit TemperatureUnit
        {
            get
            {
                TemperatureUnit unit = (TemperatureUnit)this["TemperatureUnit"];
                if ((Language.CultureCode.CompareTo("ja") == 0) || (Language.CultureCode.CompareTo("jp") == 0) || (Language.UICultureCode.CompareTo("ja") == 0) || (Language.UICultureCode.CompareTo("jp") == 0))
                {
                    if (unit == TemperatureUnit.Fahrenheit)
                    {
                        unit = TemperatureUnit.Celsius;
                        TemperatureUnit = unit;
                    }
                }
                return unit;
            }
            set
            {
                this["TemperatureUnit"] = value;
            }
        }

        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.SettingsProviderAttribute(typeof(SettingsProviderLocalFile))]
        [global::System.Configuration.DefaultSettingValueAttribute("SI")]
        public MeasurementUnitSystem MeasurementSystem
        {
            get
            {
                Selmetra.Thermography.IRAccess.MeasurementUnitSystem system = ((Selmetra.Thermography.IRAccess.MeasurementUnitSystem)(this["MeasurementSystem"]));
                if ((Language.CultureCode.CompareTo("ja") == 0) || (Language.CultureCode.CompareTo("jp") == 0) || (Language.UICultureCode.CompareTo("ja") == 0) || (Language.UICultureCode.CompareTo("jp") == 0))
                {
                    if (system == MeasurementUnitSystem.Imperial)
                    {
                        system = MeasurementUnitSystem.SI;
                        MeasurementSystem = system;
                    }
                }
                return system;
            }
            set
            {
                this["MeasurementSystem"] = value;
            }
        }

        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.SettingsProviderAttribute(typeof(SettingsProviderLocalFile))]
        [global::System.Configuration.DefaultSettingValueAttribute("ImageTime")]
        public ImageSortMode ImageSortMode
        {
            get
            {
                return ((ImageSortMode)(this["ImageSortMode"]));
            }
            set
            {
                this["ImageSortMode"] = value;
            }
        }

        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.SettingsProviderAttribute(typeof(SettingsProviderLocalFile))]
        [global::System.Configuration.DefaultSettingValueAttribute("True")]
        public bool NeedsUpgrade
        {
            get
            {
                return ((bool)(this["NeedsUpgrade"]));
            }
            set
            {
                this["NeedsUpgrade"] = value;
            }
        }

        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.SettingsProviderAttribute(typeof(SettingsProviderLocalFile))]
        [global::System.Configuration.DefaultSettingValueAttribute("False")]
        public bool EditMarkerPropertiesUponCreation
        {
            get
            {
                return ((bool)(this["EditMarkerPropertiesUponCreation"]));
            }
            set
            {
                this["EditMarkerPropertiesUponCreation"] = value;
            }
        }

        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.SettingsProviderAttribute(typeof(SettingsProviderLocalFile))]
        [global::System.Configuration.DefaultSettingValueAttribute("")]
        public string SeverityInfo
        {
            get
            {
                string result = ((string)(this["SeverityInfo"]));
                if (string.IsNullOrEmpty(result))
                {
                    result = LoadStandardSeverityPhrases();

                    this["SeverityInfo"] = result;
                }

                return result;
            }
            set
            {
                this["SeverityInfo"] = value;
            }
        }

        public static string LoadStandardSeverityPhrases()
        {
            List<string> levels = new List<string> {    LanguageLookup.GetString("SEVERITY_LEVEL_PHRASE_1"),
                                                        LanguageLookup.GetString("SEVERITY_LEVEL_PHRASE_2"),
                                                        LanguageLookup.GetString("SEVERITY_LEVEL_PHRASE_3"),
                                                        LanguageLookup.GetString("SEVERITY_LEVEL_PHRASE_4"),
                                                        LanguageLookup.GetString("SEVERITY_LEVEL_PHRASE_5"),};

            XmlDocument doc = new XmlDocument();
            XmlNode root = doc.CreateNode(XmlNodeType.Element, "Severities", null);
            doc.AppendChild(root);
            foreach (string level in levels)
            {
                XmlNode node = doc.CreateNode(XmlNodeType.Element, "Severity", null);
                root.AppendChild(node);

                XmlNode title = doc.CreateNode(XmlNodeType.Element, "Title", null);
                title.InnerText = CleanInput(level);
                node.AppendChild(title);

                XmlNode description = doc.CreateNode(XmlNodeType.Element, "Description", null);
                description.InnerText = string.Empty;
                node.AppendChild(description);
            }

            return doc.OuterXml;
        }

        private static string CleanInput(string strIn)
        {
            // Replace invalid characters with underscores.
            if (strIn == null)
                return null;

            return Regex.Replace(strIn, @"[&<>]", "_");
        }

        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.SettingsProviderAttribute(typeof(SettingsProviderLocalFile))]
        [global::System.Configuration.DefaultSettingValueAttribute("True")]
        public bool ResizeLargeImages
        {
            get
            {
                return ((bool)(this["ResizeLargeImages"]));
            }
            set
            {
                this["ResizeLargeImages"] = value;
            }
        }

        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Configuration.SettingsProviderAttribute(typeof(SettingsProviderLocalFile))]
        [global::System.Configuration.DefaultSettingValueAttribute("1111")]
        public int SingleInstanceRemotePort
        {
            get
            {
                return ((int)(this["SingleInstanceRemotePort"]));
            }
        }

        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.SettingsProviderAttribute(typeof(SettingsProviderLocalFile))]
        [global::System.Configuration.DefaultSettingValueAttribute("0")]
        public int SingleInstanceProcessID
        {
            get
            {
                return ((int)(this["SingleInstanceProcessID"]));
            }
            set
            {
                this["SingleInstanceProcessID"] = value;
            }
        }

        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.SettingsProviderAttribute(typeof(SettingsProviderLocalFile))]
        [global::System.Configuration.DefaultSettingValueAttribute("False")]
        public bool DoNotWarnAboutGlobalEditorChanges
        {
            get
            {
                return ((bool)(this["DoNotWarnAboutGlobalEditorChanges"]));
            }
            set
            {
                this["DoNotWarnAboutGlobalEditorChanges"] = value;
            }
        }

        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.SettingsProviderAttribute(typeof(SettingsProviderLocalFile))]
        [global::System.Configuration.DefaultSettingValueAttribute("True")]
        public bool GraphAutoTemperatureRange
        {
            get
            {
                return ((bool)(this["GraphAutoTemperatureRange"]));
            }
            set
            {
                this["GraphAutoTemperatureRange"] = value;
            }
        }

        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.SettingsProviderAttribute(typeof(SettingsProviderLocalFile))]
        [global::System.Configuration.DefaultSettingValueAttribute("0")]
        public int GraphMinTemperatureRange
        {
            get
            {
                return ((int)(this["GraphMinTemperatureRange"]));
            }
            set
            {
                this["GraphMinTemperatureRange"] = value;
            }
        }

        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.SettingsProviderAttribute(typeof(SettingsProviderLocalFile))]
        [global::System.Configuration.DefaultSettingValueAttribute("0")]
        public int GraphMaxTemperatureRange
        {
            get
            {
                return ((int)(this["GraphMaxTemperatureRange"]));
            }
            set
            {
                this["GraphMaxTemperatureRange"] = value;
            }
        }

        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.SettingsProviderAttribute(typeof(SettingsProviderLocalFile))]
        [global::System.Configuration.DefaultSettingValueAttribute("")]
        public string ReportDataConnectionString
        {
            get
            {
                return ((string)(this["ReportDataConnectionString"]));
            }
            set
            {
                this["ReportDataConnectionString"] = value;
            }
        }

        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.SettingsProviderAttribute(typeof(SettingsProviderLocalFile))]
        [global::System.Configuration.DefaultSettingValueAttribute("")]
        public string reportTemplateFolder
        {
            get
            {
                string val = (string)this["reportTemplateFolder"];
                if (string.IsNullOrEmpty(val) || !(new System.IO.DirectoryInfo(val).Exists))
                {
                    this["reportTemplateFolder"] = this.InstallDir + System.IO.Path.DirectorySeparatorChar
                    + this.Language.UICultureCode + System.IO.Path.DirectorySeparatorChar
                    + @"Report Templates" + System.IO.Path.DirectorySeparatorChar;
                }
                return ((string)(this["reportTemplateFolder"]));
            }
            set
            {
                this["reportTemplateFolder"] = value;
            }
        }

        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.SettingsProviderAttribute(typeof(SettingsProviderLocalFile))]
        [global::System.Configuration.DefaultSettingValueAttribute("")]
        public string userSelectedConfigFilePath
        {
            get
            {
                bool mayHaveFilesToRecover = false;
                string filename = null;
                try
                {
                    filename = ((string)(this["userSelectedConfigFilePath"]));
                }
                catch (System.Configuration.ConfigurationErrorsException)
                {
                }
                if (string.IsNullOrEmpty(filename) || (System.IO.File.Exists(filename) == false))
                {
                    DirectoryInfo user = new DirectoryInfo(Application.UserAppDataPath);
                    if (!user.Exists)
                    {
                        System.IO.Directory.CreateDirectory(Application.UserAppDataPath);
                    }
                    if (System.IO.File.Exists(Application.UserAppDataPath + "\\DefaultUserSettings.xml") == false)
                    {
                        DirectoryInfo localUser = new DirectoryInfo(Application.LocalUserAppDataPath);

                        DirectoryInfo[] folders = localUser.Parent.Parent.GetDirectories(
                            "*", System.IO.SearchOption.AllDirectories);
                        Array.Sort(folders, delegate (DirectoryInfo a, DirectoryInfo b)
                        {
                            return b.LastWriteTime.CompareTo(a.LastWriteTime);
                        }
                        );
                        bool foundConfigValue = false;
                        foreach (System.IO.DirectoryInfo folder in folders)
                        {
                            try
                            {
                                string file = folder.FullName + System.IO.Path.DirectorySeparatorChar + "user.config";
                                if (System.IO.File.Exists(file))
                                {
                                    string contents = System.IO.File.ReadAllText(file);
                                    int ixConfigFile = contents.IndexOf("userSelectedConfigFilePath");
                                    if (ixConfigFile >= 0)
                                    {
                                        int ixValue = contents.IndexOf("<value>", ixConfigFile) + "<value>".Length;
                                        if (ixValue >= 0)
                                        {
                                            int end = contents.IndexOf("</value>", ixValue);
                                            if (end >= 0)
                                            {
                                                string val = contents.Substring(ixValue, end - ixValue);
                                                if (System.IO.File.Exists(val))
                                                {
                                                    ReloadFromFile(val);
                                                    mayHaveFilesToRecover = true;
                                                    foundConfigValue = true;
                                                    break;
                                                }
                                            }
                                        }
                                    }
                                }
                            }
                            catch
                            {
                                // do nothing
                            }
                        }
                        if (!foundConfigValue)
                        {
                            mayHaveFilesToRecover = true;
                            userSelectedConfigFilePath = Application.UserAppDataPath + "\\DefaultUserSettings.xml";
                        }
                    }
                    try
                    {
                        if ((this["reportTemplateFolder"] is string) && (System.IO.Directory.Exists((string)this["reportTemplateFolder"])))
                        {
                            System.IO.DirectoryInfo oldtemplateDir = new System.IO.DirectoryInfo((string)this["reportTemplateFolder"]);
                            mayHaveFilesToRecover = true;
                            this["reportTemplateFolder"] = null;
                            System.IO.DirectoryInfo newtemplateDir = new System.IO.DirectoryInfo(this.reportTemplateFolder);
                            if (newtemplateDir.Exists)
                            {

                                foreach (string language in LanguageLookup.Languages)
                                {
                                    System.IO.DirectoryInfo oldLang = new System.IO.DirectoryInfo(oldtemplateDir.Parent.Parent.FullName
                                        + System.IO.Path.DirectorySeparatorChar + language + System.IO.Path.DirectorySeparatorChar + oldtemplateDir.Name);
                                    System.IO.DirectoryInfo newLang = new System.IO.DirectoryInfo(newtemplateDir.Parent.Parent.FullName
                                        + System.IO.Path.DirectorySeparatorChar + language + System.IO.Path.DirectorySeparatorChar + newtemplateDir.Name);
                                    if (oldLang.Exists && newLang.Exists)
                                    {
                                        foreach (System.IO.FileInfo file in oldLang.GetFiles("*.docx"))
                                        {
                                            try
                                            {
                                                if (!System.IO.File.Exists(newLang.FullName + System.IO.Path.DirectorySeparatorChar + file.Name))
                                                    System.IO.File.Copy(file.FullName, newLang.FullName + System.IO.Path.DirectorySeparatorChar + file.Name, false);
                                            }
                                            catch { }  // may not have write rights, but will default to install folder anyway.
                                        }
                                    }
                                }
                                foreach (string language in LanguageLookup.Languages)
                                {
                                    System.IO.DirectoryInfo oldLang = new System.IO.DirectoryInfo(oldtemplateDir.Parent.FullName + System.IO.Path.DirectorySeparatorChar + language + System.IO.Path.DirectorySeparatorChar);
                                    System.IO.DirectoryInfo newLang = new System.IO.DirectoryInfo(newtemplateDir.Parent.Parent.FullName
                                        + System.IO.Path.DirectorySeparatorChar + language + System.IO.Path.DirectorySeparatorChar + newtemplateDir.Name);
                                    if (oldLang.Exists && newLang.Exists)
                                    {
                                        foreach (System.IO.FileInfo file in oldLang.GetFiles("*.docx"))
                                        {
                                            try
                                            {
                                                if (!System.IO.File.Exists(newLang.FullName + System.IO.Path.DirectorySeparatorChar + file.Name))
                                                    System.IO.File.Copy(file.FullName, newLang.FullName + System.IO.Path.DirectorySeparatorChar + file.Name, false);
                                            }
                                            catch { }  // may not have write rights, but will default to install folder anyway.
                                        }
                                    }
                                }

                            }
                        }
                    }
                    catch
                    {
                        // do nothing
                    }
                }
                if (mayHaveFilesToRecover)
                {
                    resetReportTemplateDirUponLoadFromFile = true;
                }
                return ((string)(this["userSelectedConfigFilePath"]));
            }
            set
            {
                string tempFilename = value;
                bool configFileSettingOk = false;
                if ((String.Empty != tempFilename) &&
                    (tempFilename.Length > 0) &&
                    System.IO.Directory.Exists(tempFilename.Substring(0, tempFilename.LastIndexOf('\\'))))
                {
                    if (System.IO.File.Exists(tempFilename))
                    {
                        try
                        {
                            byte[] configFileContents = System.IO.File.ReadAllBytes(tempFilename);
                            if ((configFileContents != null) && (configFileContents.Length > 0))
                            {
                                configFileSettingOk = true;
                            }
                        }
                        catch
                        {
                            configFileSettingOk = false;
                        }
                    }
                    else
                    {
                        try
                        {
                            System.IO.StreamWriter sw = System.IO.File.CreateText(tempFilename);
                            sw.Write("testing");
                            sw.Flush();
                            sw.Close();
                            if (System.IO.File.ReadAllBytes(tempFilename).Length > 0)
                            {
                                configFileSettingOk = true;
                            }
                            System.IO.File.Delete(tempFilename);
                        }
                        catch
                        {
                            configFileSettingOk = false;
                        }
                    }
                }
                if (configFileSettingOk)
                {
                    this["userSelectedConfigFilePath"] = tempFilename;
                }
            }
        }

        [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute()]
        [global::System.Diagnostics.CodeAnalysis.SuppressMessageAttribute("Microsoft.Performance", "CA1822:MarkMembersAsStatic",
            Justification = "Generated code of ApplicationSettingsBase")]
        public OSLanguageHandler Language
        {
            get
            {
                if (internalLanguage == null)
                {
                    internalLanguage = OSLanguageHandler.GetClosestSupportedLanguage(System.Threading.Thread.CurrentThread);
                }
                if ((internalLanguage.UICultureCode == null))
                {
                    internalLanguage = OSLanguageHandler.GetClosestSupportedLanguage(System.Threading.Thread.CurrentThread);
                }
                return internalLanguage;
            }
            set
            {
                this.internalLanguage = value;
            }
        }

        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.SettingsProviderAttribute(typeof(SettingsProviderLocalFile))]
        [global::System.Configuration.DefaultSettingValueAttribute("")]
        [global::System.Configuration.SettingsSerializeAs(global::System.Configuration.SettingsSerializeAs.Xml)]
        public OSLanguageHandler internalLanguage
        {
            get
            {
                return ((OSLanguageHandler)(this["internalLanguage"]));
            }
            set
            {
                this["internalLanguage"] = value;
            }
        }

        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.SettingsProviderAttribute(typeof(SettingsProviderLocalFile))]
        [global::System.Configuration.DefaultSettingValueAttribute("-1")]
        public ReportGenerationOutputFormats ReportOutputFormat
        {
            get
            {
                int qpc_val = (int)this["ReportOutputFormat"];
                if (-1 == qpc_val)
                    return ReportGenerationOutputFormats.DOCX;

                return ((Selmetra.Thermography.SmartView.Base.Settings.ReportGenerationOutputFormats)(this["ReportOutputFormat"]));
            }
            set
            {
                this["ReportOutputFormat"] = value;
            }
        }

        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.SettingsProviderAttribute(typeof(SettingsProviderLocalFile))]
        [global::System.Configuration.DefaultSettingValueAttribute("True")]
        public bool LaunchReportOnCompletion
        {
            get
            {
                return ((bool)(this["LaunchReportOnCompletion"]));
            }
            set
            {
                this["LaunchReportOnCompletion"] = value;
            }
        }

        public void SetProperty(string propertyID, object o)
        {
            privateList[propertyID] = o;
        }

        private bool resetReportTemplateDirUponLoadFromFile = false;

        Dictionary<string,object> privateList = new Dictionary<string, object>();

        public void ReloadFromFile(string filename)
        {
            userSelectedConfigFilePath = filename;

            SettingsProviderLocalFile provider = new SettingsProviderLocalFile();
            provider.Initialize(null, null);

            SettingsPropertyValueCollection col = provider.GetPropertyValues_Reload(filename, this.Context, this.Properties);

            foreach (SettingsPropertyValue v in col)
            {
                this[v.Name] = v.PropertyValue;
            }
            if (resetReportTemplateDirUponLoadFromFile)
            {
                this.reportTemplateFolder = string.Empty;
                resetReportTemplateDirUponLoadFromFile = false;
                string temp = this.reportTemplateFolder;
            }
            Temperature.DisplayPrecision = TemperatureDisplayPrecision;
        }

        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.SettingsProviderAttribute(typeof(SettingsProviderLocalFile))]
        [global::System.Configuration.DefaultSettingValueAttribute("")]
        public string AnnotationFilesFolder
        {
            get
            {
                string result = string.Empty;
                try
                {
                    result = ((string)(this["AnnotationFilesFolder"]));
                }
                catch
                {
                }
                finally
                {
                    if (string.IsNullOrEmpty(result) || (Directory.Exists(result) == false))
                    {
                        string f = (InstallDir + @"\" + Language.UICultureCode + @"\Annotation Files\");
                        if (Directory.Exists(f) == false)
                            f = (InstallDir + @"\");
                        if (Directory.Exists(f) == false)
                            f = Path.Combine(Directory.GetDirectoryRoot(InstallDir), @"\");  //try the root of the drive.

                        this["AnnotationFilesFolder"] = f;
                    }
                }
                return ((string)(this["AnnotationFilesFolder"]));
            }
            set
            {
                this["AnnotationFilesFolder"] = value;
            }
        }

        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("True")]
        public bool UseDefaultAnnotationFilesFolder
        {
            get
            {
                return ((bool)(this["UseDefaultAnnotationFilesFolder"]));
            }
            set
            {
                this["UseDefaultAnnotationFilesFolder"] = value;
            }
        }

        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.SettingsProviderAttribute(typeof(SettingsProviderLocalFile))]
        [global::System.Configuration.DefaultSettingValueAttribute("True")]
        public bool CheckForUpdatesOnStartup
        {
            get
            {
                return ((bool)(this["CheckForUpdatesOnStartup"]));
            }
            set
            {
                this["CheckForUpdatesOnStartup"] = value;
            }
        }

        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.SettingsProviderAttribute(typeof(SettingsProviderLocalFile))]
        [global::System.Configuration.DefaultSettingValueAttribute("1")]
        public int TemperatureDisplayPrecision
        {
            get
            {
                return ((int)(this["TemperatureDisplayPrecision"]));
            }
            set
            {
                this["TemperatureDisplayPrecision"] = value;
                Temperature.DisplayPrecision = value;
            }
        }

        #endregion

        #region Movie File Settings

        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.SettingsProviderAttribute(typeof(SettingsProviderLocalFile))]
        [global::System.Configuration.DefaultSettingValueAttribute("")]
        public string VideoSaveLocation
        {
            get
            {
                var temp = ((string)(this["VideoSaveLocation"]));

                if (string.IsNullOrEmpty(temp))
                {
                    temp = Environment.GetFolderPath(Environment.SpecialFolder.MyVideos);
                    this["VideoSaveLocation"] = temp;
                }

                return temp;
            }
            set
            {
                this["VideoSaveLocation"] = value;
            }
        }

        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.SettingsProviderAttribute(typeof(SettingsProviderLocalFile))]
        [global::System.Configuration.DefaultSettingValueAttribute("SmartViewOnlineMovie")]
        public string VideoFilePrefix
        {
            get
            {
                return ((string)(this["VideoFilePrefix"]));
            }
            set
            {
                this["VideoFilePrefix"] = value;
            }
        }

        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.SettingsProviderAttribute(typeof(SettingsProviderLocalFile))]
        [global::System.Configuration.DefaultSettingValueAttribute("60000")]
        public int VideoAutoStopLength
        {
            get
            {
                return ((int)(this["VideoAutoStopLength"]));
            }
            set
            {
                this["VideoAutoStopLength"] = value;
            }
        }

        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.SettingsProviderAttribute(typeof(SettingsProviderLocalFile))]
        [global::System.Configuration.DefaultSettingValueAttribute("False")]
        public bool VideoRecordContinuously
        {
            get
            {
                return ((bool)(this["VideoRecordContinuously"]));
            }
            set
            {
                this["VideoRecordContinuously"] = value;
            }
        }

        #endregion

        #region Sequence File Settings

        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.SettingsProviderAttribute(typeof(SettingsProviderLocalFile))]
        [global::System.Configuration.DefaultSettingValueAttribute("")]
        public string SequenceSaveLocation
        {
            get
            {
                var temp = ((string)(this["SequenceSaveLocation"]));

                if (string.IsNullOrEmpty(temp))
                {
                    temp = Environment.GetFolderPath(Environment.SpecialFolder.MyVideos);
                    this["SequenceSaveLocation"] = temp;
                }

                return temp;
            }
            set
            {
                this["SequenceSaveLocation"] = value;
            }
        }

        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.SettingsProviderAttribute(typeof(SettingsProviderLocalFile))]
        [global::System.Configuration.DefaultSettingValueAttribute("SmartViewSequence")]
        public string SequenceFilePrefix
        {
            get
            {
                return ((string)(this["SequenceFilePrefix"]));
            }
            set
            {
                this["SequenceFilePrefix"] = value;
            }
        }

        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.SettingsProviderAttribute(typeof(SettingsProviderLocalFile))]
        [global::System.Configuration.DefaultSettingValueAttribute("60000")]
        public int SequenceAutoStopLength
        {
            get
            {
                return ((int)(this["SequenceAutoStopLength"]));
            }
            set
            {
                this["SequenceAutoStopLength"] = value;
            }
        }

        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.SettingsProviderAttribute(typeof(SettingsProviderLocalFile))]
        [global::System.Configuration.DefaultSettingValueAttribute("1000")]
        public int SequenceInterval
        {
            get
            {
                return ((int)(this["SequenceInterval"]));
            }
            set
            {
                this["SequenceInterval"] = value;
            }
        }

        #endregion

        #region Graph Settings

        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.SettingsProviderAttribute(typeof(SettingsProviderLocalFile))]
        [global::System.Configuration.DefaultSettingValueAttribute("#bbbdc0")]
        public string GraphBackground
        {
            get
            {
                return ((string)(this["GraphBackground"]));
            }
            set
            {
                this["GraphBackground"] = value;
            }
        }

        #endregion

        public override void Save()
        {
            SettingsProviderLocalFile provider = new SettingsProviderLocalFile();
            provider.Initialize(null, null);
            provider.SetPropertyValues(this.Context, this.PropertyValues);

        }

        [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute()]
        [global::System.Diagnostics.CodeAnalysis.SuppressMessageAttribute("Microsoft.Performance", "CA1811:AvoidUncalledPrivateCode")]
        public static Settings Default
        {
            get
            {
                return defaultInstance;
            }
        }
        
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("SmartView")]
        public string AppTitle
        {
            get
            {
                return ((string)(this["AppTitle"]));
            }
        }
        
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("Selmetra Thermography")]
        public string CompanyName
        {
            get
            {
                return ((string)(this["CompanyName"]));
            }
        }
        
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("100 Example Street")]
        public string CompanyAddress
        {
            get
            {
                return ((string)(this["CompanyAddress"]));
            }
        }
        
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("Sampletown, ST 00000")]
        public string CompanyCity
        {
            get
            {
                return ((string)(this["CompanyCity"]));
            }
        }

        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("http://www.vendor.example/thermography")]
        public string CompanyWebsite
        {
            get
            {
                return ((string)(this["CompanyWebsite"]));
            }
        }

        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("")]
        public string OpenNotationsFolder
        {
            get
            {
                return ((string)(this["OpenNotationsFolder"]));
            }
            set
            {
                this["OpenNotationsFolder"] = value;
            }
        }
        
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("Copyright© 2006-2020")]
        public string Copyright
        {
            get
            {
                return ((string)(this["Copyright"]));
            }
        }

        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("http://a.vendor.example/registration")]
        public string ProductRegistrationWebsite
        {
            get
            {
                return ((string)(this["ProductRegistrationWebsite"]));
            }
        }
    }
}
