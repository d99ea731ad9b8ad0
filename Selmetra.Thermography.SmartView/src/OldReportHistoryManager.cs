using System;
using System.Drawing;
using System.IO;
using System.Collections;
using System.Collections.Generic;
using System.Resources;
using System.Globalization;
using System.Text.RegularExpressions;

using Selmetra.Thermography.SmartView.Components;
using Selmetra.Thermography.SmartView.ReportingUI;

namespace Selmetra.Thermography.SmartView
{
    /// <summary>
    /// Reads the old report history file into the current report managers.
    /// </summary>
    public static class OldReportHistoryManager
    {
        const string storageLocation    = "ReportHistory.resx";
        const string wizardReportConfigName = "Wizard";
        const char separatorChar        = '.';
        const string backupExtension    = ".bak";
        const string matchAll           = ".*";
        const string matchDigits        = "^[0-9]+$";
        const string matchNoDigits      = "[^0-9]";

        const string changePrimaryColorKey      = "changePrimaryColor";
        const string primaryColorKey            = "primaryColor";
        const string changeSecondaryColorKey    = "changeSecondaryColor";
        const string secondaryColorKey          = "secondaryColor";
        const string changeNormalFontStyleKey   = "changeNormalFontStyle";
        const string normalFontStyleKey         = "normalFontStyle";
        const string changeHeading1Key          = "changeHeading1";
        const string heading1Key                = "heading1";
        const string changeHeading2Key          = "changeHeading2";
        const string heading2Key                = "heading2";
        const string changeHeading3Key          = "changeHeading3";
        const string heading3Key                = "heading3";
        const string reportTitleKey             = "reportTitle";
        const string reportSubtitleKey          = "reportSubtitle";
        const string companyNameKey             = "companyName";
        const string companyContactInfoKey      = "companyContactInfo";
        const string clientNameKey              = "clientName";
        const string clientContactInfoKey       = "clientContactInfo";
        const string titlePageImageKey          = "titlePageImage";
        const string logoKey                    = "logo";
        const string incImagePaletteKey         = "incImagePalette";
        const string incIRReferenceImageKey     = "incIRReferenceImage";
        const string incIRPhotoNoteImageKey     = "incIRPhotoNoteImage";
        const string incInspectionSummaryKey    = "incInspectionSummary";
        const string incVLReferenceImageKey     = "incVLReferenceImage";
        const string incHistogramKey            = "incHistogram";
        const string incAnnotationTableKey      = "incAnnotationTable";
        const string incTableOfContentsKey      = "incTableOfContents";
        const string detailPageBreakKey         = "detailPageBreak";
        const string numberPagesKey             = "numberPages";
        const string incMarkerTableKey          = "incMarkerTable";
        const string incEmissivityColumnKey     = "incEmissivityColumn";
        const string incAverageTempColumnKey    = "incAverageTempColumn";
        const string incMinTempColumnKey        = "incMinTempColumn";
        const string incMaxTempColumnKey        = "incMaxTempColumn";
        const string incSigmaColumnKey          = "incSigmaColumn";
        const string incImageInfoKey            = "incImageInfo";
        const string watermarkKey               = "watermark";
        const string pageHeaderKey              = "pageHeader";
        const string pageFooterKey              = "pageFooter";
        const string incReportSummaryKey        = "incReportSummary";
        const string reportSummaryKey           = "reportSummary";
        
        
        #region Public Methods
        /// <summary>
        /// Returns true if the report history file exists.
        /// </summary>
        public static bool ReportHistoryFileExists()
        {
            // Only existence is checked here; the file may still fail to parse later, which the
            // loading methods absorb.
            return (new System.IO.FileInfo(ResourceFileName).Exists);
        }
        
        /// <summary>
        /// Recreate the report templates stored in the old report history file,
        /// adding them to the specified report config manager.  Any exception that occurs
        /// during this process silently aborts the process.  No modifications are made
        /// to the old report history file.
        /// </summary>
        /// <param name="manager">destination for report templates</param>
        public static void UpdateReportConfigManager(IReportConfigManager manager)
        {
            if (manager != null)
            {
                // Each update method reloads the whole file, so calling both reads it twice.
                Hashtable reportHistoryTable = LoadReportHistoryFile();
                if (reportHistoryTable != null)
                {
                    try
                    {
                        // this is the list of names of report templates stored in the report history file.
                        List<string> storedTemplates = GetStoredTemplateNames(reportHistoryTable);

                        // clear out all existing report templates from the config manager
                        manager.ClearAllConfigs();

                        // loop over all stored report template names, adding them to the specified report config manager
                        foreach (string templateName in storedTemplates)
                        {
                            // Each template has its own try, so a template whose values fail to
                            // load or cast is skipped while the others are still added.
                            try
                            {
                                IReportConfig reportConfig = GetStoredReportConfig(reportHistoryTable, templateName);
                                if (reportConfig != null)
                                {
                                    // Assigning by name replaces any config already stored under
                                    // that name.
                                    manager[templateName] = reportConfig;
                                }
                            }
                            catch
                            {
                                // an exception during this process silently aborts the process
                            }
                        }
                    }
                    catch
                    {
                        // an exception during this process silently aborts the process
                    }
                }
            }
        }

        /// <summary>
        /// Fill the specified report history manager with the values stored in the old
        /// report history file.  Any exception that occurs
        /// during this process silently aborts the process.  No modifications are made
        /// to the old report history file.
        /// </summary>
        /// <param name="manager"></param>
        public static void UpdateReportHistoryManager(IReportHistoryManager manager)
        {
            if (manager != null)
            {
                // All histories share one try, so a failure in one history stops the ones after
                // it, while items already added stay.
                Hashtable reportHistoryTable = LoadReportHistoryFile();
                if (reportHistoryTable != null)
                {
                    try
                    {
                        // Primary and secondary colors go into the same color history.
                        GetStoredHistory(reportHistoryTable, manager.ColorHistory, primaryColorKey, secondaryColorKey);

                        // image dialog
                        GetStoredHistory(reportHistoryTable, manager.WatermarkHistory, watermarkKey);
                        GetStoredHistory(reportHistoryTable, manager.LogoHistory, logoKey);
                        GetStoredHistory(reportHistoryTable, manager.TitlePageImageHistory, titlePageImageKey);
                        
                        // text dialog
                        GetStoredHistory(reportHistoryTable, manager.ReportTitleHistory, reportTitleKey);
                        GetStoredHistory(reportHistoryTable, manager.ReportSubtitleHistory, reportSubtitleKey);
                        GetStoredHistory(reportHistoryTable, manager.CompanyNameHistory, companyNameKey);
                        GetStoredHistory(reportHistoryTable, manager.CompanyContactInfoHistory, companyContactInfoKey);
                        GetStoredHistory(reportHistoryTable, manager.ClientNameHistory, clientNameKey);
                        GetStoredHistory(reportHistoryTable, manager.ClientContactInfoHistory, clientContactInfoKey);

                        // format dialogs
                        GetStoredHistory(reportHistoryTable, manager.ReportSummaryHistory, reportSummaryKey);
                        GetStoredHistory(reportHistoryTable, manager.PageHeaderHistory, pageHeaderKey);
                        GetStoredHistory(reportHistoryTable, manager.PageFooterHistory, pageFooterKey);

                        
                    }
                    catch
                    {
                        // an exception during this process silently aborts the process
                    }
                }
            }
        }

        /// <summary>
        /// Move the report history file, if it exists.  Any exceptions that occur are silently ignored.
        /// </summary>
        public static void HideReportHistoryFile()
        {
            // The file is moved rather than deleted, so its data stays recoverable as a backup.
            FileInfo fi = new FileInfo(ResourceFileName);
            if (fi.Exists)
            {
                // move the report history file to a backup file
                try
                {
                    // assume the only failure condition is that the destination file already exists.
                    int count = 0;
                    // The first backup is "ReportHistory.resx.bak". If that exists, the names
                    // ".bak1", ".bak2" and so on are tried until a free one is found.
                    string backupFileName  = ResourceFileName + backupExtension;
                    FileInfo backupFileInfo = new FileInfo(backupFileName);
                    while (backupFileInfo.Exists)
                    {
                        backupFileName = ResourceFileName + backupExtension + (++count).ToString();
                        backupFileInfo = new FileInfo(backupFileName);
                    }
                    // If the move throws, the original file stays where it is, and a later run
                    // will find it again.
                    fi.MoveTo(backupFileName);
                }
                catch
                {
                    // if move fails, don't rename
                }
            }
        }
        #endregion

        #region Private Methods
        // return the report history full name schema
        static string ResourceFileName
        {
            get
            {
                // The path follows the InstallDir setting, so a change to that setting changes
                // which file is read, checked and moved.
                return Path.Combine(Selmetra.Thermography.SmartView.Properties.Settings.Default.InstallDir, storageLocation);
            }
        }
        /// <summary>
        /// Failures are caught here, so the caller gets an empty table, or one holding only the
        /// entries read before the failure, rather than an exception.
        /// </summary>
        private static System.Collections.Hashtable LoadReportHistoryFile()
        {
            Hashtable reportHistoryTable = new Hashtable();
            try
            {
                IResourceReader reportHistory = new ResXResourceReader(ResourceFileName);
                IDictionaryEnumerator reportHistoryEnumerator = reportHistory.GetEnumerator();
                while (reportHistoryEnumerator.MoveNext())
                {
                    // Hashtable.Add throws on a key already present, which ends the read at that
                    // point.
                    reportHistoryTable.Add(reportHistoryEnumerator.Key, reportHistoryEnumerator.Value);
                }
                // The reader is closed only on success; an exception skips this call.
                reportHistory.Close();
            }
            catch
            {
                // an exception during this process silently aborts the process
            }
            return reportHistoryTable;
        }
        /// <summary>
        /// Keys are expected as "itemName.itemVersion"; only string keys are considered. An
        /// unanchored pattern matches a part if any part of it matches, e.g. "[^0-9]" accepts
        /// "Wizard"; the anchored digit pattern accepts only whole numbers such as "12".
        /// </summary>
        private static System.Collections.Hashtable GetHistorySubtable(System.Collections.Hashtable reportHistoryTable, string itemVersionMatch, params string[] itemNameMatches)
        {
            // build the subtable that contains only the items whose name and version match the specified parameters.
            Hashtable subTable = new Hashtable();

            // select the values we want from the report history table into a new subtable
            foreach (object key in reportHistoryTable.Keys)
            {
                if (key is string)
                {
                    // parse item name and item version name from key, which should be formatted as "itemName.itemVersion"
                    string[] parts = ((string)key).Split(separatorChar);
                    string itemName = parts[0];
                    string itemVersion = parts[1];

                    // test item name match
                    bool isItemNameMatched = false;
                    foreach (string nameMatch in itemNameMatches)
                    {
                        // A key is kept if its name matches any one of the given patterns. OR-ing
                        // lets one history collect several items, such as primary and secondary
                        // colors.
                        isItemNameMatched |= Regex.IsMatch(itemName, nameMatch);
                    }

                    // test version match
                    bool isVersionMatched = false;
                    isVersionMatched = Regex.IsMatch(itemVersion, itemVersionMatch);

                    // Both tests must pass; the name alone is not enough, because templates and
                    // history entries share item names and differ only in the version part.
                    if (isItemNameMatched & isVersionMatched)
                    {
                        // key is in subtable, retain key/value pair
                        subTable[key] = reportHistoryTable[key];
                    }
                }
            }
            return subTable;
        }
        
        /// <summary>
        /// Template entries are stored with a non-numeric version part, and that part is the
        /// template name. For example, "reportTitle.Wizard" yields "Wizard".
        /// </summary>
        private static List<string> GetStoredTemplateNames(System.Collections.Hashtable reportHistoryTable)
        {
            List<string> storedTemplates = new List<string>();

            // use all items with non-numeric versions to get all template names in the table
            foreach (object key in GetHistorySubtable(reportHistoryTable, matchNoDigits, matchAll).Keys)
            {
                string[] parts = ((string)key).Split(separatorChar);
                // Only keys with exactly one separator are used. A name containing a further dot
                // would give more parts and is not collected.
                if (parts.Length == 2)
                {
                    string versionString = parts[1];
                    // Every setting of a template repeats the same version part, so each name is
                    // added once, in the order the table enumerates the keys.
                    if (!storedTemplates.Contains(versionString))
                    {
                        storedTemplates.Add(versionString);
                    }
                }
            }
            return storedTemplates;
        }

        /// <summary>
        /// Every value is looked up as "item.templateName". A missing string or image value comes
        /// back null and casts to null. A missing bool, Color or Font flag value cannot be unboxed,
        /// so the whole template fails and is skipped by the caller.
        /// </summary>
        private static IReportConfig GetStoredReportConfig(Hashtable reportHistoryTable, string templateName)
        {
            // create the new report config object that will result from this method
            IReportConfig reportConfig = ReportConfigManager.CreateReportConfig();

            // These settings have no stored counterpart and are always switched on for migrated
            // templates.
            reportConfig.IncTitlePage = true;
            reportConfig.ReportTitle = (string)GetStoredValue(reportHistoryTable, reportTitleKey, templateName);
            reportConfig.ReportSubtitle = (string)GetStoredValue(reportHistoryTable, reportSubtitleKey, templateName);
            reportConfig.CompanyName = (string)GetStoredValue(reportHistoryTable, companyNameKey, templateName);
            reportConfig.CompanyContactInfo = (string)GetStoredValue(reportHistoryTable, companyContactInfoKey, templateName);
            reportConfig.ClientName = (string)GetStoredValue(reportHistoryTable, clientNameKey, templateName);
            reportConfig.ClientContactInfo = (string)GetStoredValue(reportHistoryTable, clientContactInfoKey, templateName);
            reportConfig.TitlePageImage = (Image)GetStoredValue(reportHistoryTable, titlePageImageKey, templateName);
            reportConfig.Logo = (Image)GetStoredValue(reportHistoryTable, logoKey, templateName);

            reportConfig.IncImagePalette = (bool)GetStoredValue(reportHistoryTable, incImagePaletteKey, templateName);
            reportConfig.IncIRReferenceImage = (bool)GetStoredValue(reportHistoryTable, incIRReferenceImageKey, templateName);
            reportConfig.IncIRPhotoNoteImage = (bool)GetStoredValue(reportHistoryTable, incIRPhotoNoteImageKey, templateName);
            reportConfig.IncInspectionSummary = (bool)GetStoredValue(reportHistoryTable, incInspectionSummaryKey, templateName);
            reportConfig.IncVLReferenceImage = (bool)GetStoredValue(reportHistoryTable, incVLReferenceImageKey, templateName);
            reportConfig.IncHistogram = (bool)GetStoredValue(reportHistoryTable, incHistogramKey, templateName);
            reportConfig.IncAnnotationTable = (bool)GetStoredValue(reportHistoryTable, incAnnotationTableKey, templateName);
            reportConfig.IncTableOfContents = (bool)GetStoredValue(reportHistoryTable, incTableOfContentsKey, templateName);
            reportConfig.DetailPageBreak = (bool)GetStoredValue(reportHistoryTable, detailPageBreakKey, templateName);
            reportConfig.NumberPages = (bool)GetStoredValue(reportHistoryTable, numberPagesKey, templateName);

            reportConfig.IncMarkerTable = (bool)GetStoredValue(reportHistoryTable, incMarkerTableKey, templateName);
            reportConfig.IncEmissivityColumn = (bool)GetStoredValue(reportHistoryTable, incEmissivityColumnKey, templateName);
            reportConfig.IncAverageTempColumn = (bool)GetStoredValue(reportHistoryTable, incAverageTempColumnKey, templateName);
            reportConfig.IncMinTempColumn = (bool)GetStoredValue(reportHistoryTable, incMinTempColumnKey, templateName);
            reportConfig.IncMaxTempColumn = (bool)GetStoredValue(reportHistoryTable, incMaxTempColumnKey, templateName);
            reportConfig.IncSigmaColumn = (bool)GetStoredValue(reportHistoryTable, incSigmaColumnKey, templateName);
            reportConfig.IncImageInfo = (bool)GetStoredValue(reportHistoryTable, incImageInfoKey, templateName);
            // The image info detail flags and view state options are likewise not stored and are
            // forced on, whatever IncImageInfo was.
            reportConfig.IncImageInfoAverageTemp = true;
            reportConfig.IncImageInfoBackgroundTemp = true;
            reportConfig.IncImageInfoCalibrationRange = true;
            reportConfig.IncImageInfoCameraModel = true;
            reportConfig.IncImageInfoCameraSerialNumber = true;
            reportConfig.IncImageInfoDSPVersion = true;
            reportConfig.IncImageInfoEmissivity = true;
            reportConfig.IncImageInfoFileLocation = true;
            reportConfig.IncImageInfoImageRange = true;
            reportConfig.IncImageInfoLensDescription = true;
            reportConfig.IncImageInfoLensSerialNum = true;
            reportConfig.IncImageInfoManufacturer = true;
            reportConfig.IncImageInfoOCAVersion = true;
            reportConfig.IncImageInfoTime = true;
            reportConfig.UseViewStateIRReferenceImage = true;
            reportConfig.UseViewStateMainImage = true;
            reportConfig.UseViewStateVLImage = true;

            // The color is read only when its change flag is set, so a template without a stored
            // color still loads when the flag is false.
            reportConfig.ChangePrimaryColor = (bool)GetStoredValue(reportHistoryTable, changePrimaryColorKey, templateName);
            if (reportConfig.ChangePrimaryColor)
            {
                reportConfig.PrimaryColor = (Color)GetStoredValue(reportHistoryTable, primaryColorKey, templateName);
            }

            reportConfig.ChangeSecondaryColor = (bool)GetStoredValue(reportHistoryTable, changeSecondaryColorKey, templateName);
            if (reportConfig.ChangeSecondaryColor)
            {
                reportConfig.SecondaryColor = (Color)GetStoredValue(reportHistoryTable, secondaryColorKey, templateName);
            }

            // The same flag-then-value rule applies to the normal font and the three heading
            // fonts.
            reportConfig.ChangeNormalFontStyle = (bool)GetStoredValue(reportHistoryTable, changeNormalFontStyleKey, templateName);
            if (reportConfig.ChangeNormalFontStyle)
            {
                reportConfig.NormalFontStyle = (Font)GetStoredValue(reportHistoryTable, normalFontStyleKey, templateName);
            }

            reportConfig.ChangeHeading1 = (bool)GetStoredValue(reportHistoryTable, changeHeading1Key, templateName);
            if (reportConfig.ChangeHeading1)
            {
                reportConfig.Heading1 = (Font)GetStoredValue(reportHistoryTable, heading1Key, templateName);
            }

            reportConfig.ChangeHeading2 = (bool)GetStoredValue(reportHistoryTable, changeHeading2Key, templateName);
            if (reportConfig.ChangeHeading2)
            {
                reportConfig.Heading2 = (Font)GetStoredValue(reportHistoryTable, heading2Key, templateName);
            }

            reportConfig.ChangeHeading3 = (bool)GetStoredValue(reportHistoryTable, changeHeading3Key, templateName);
            if (reportConfig.ChangeHeading3)
            {
                reportConfig.Heading3 = (Font)GetStoredValue(reportHistoryTable, heading3Key, templateName);
            }

            reportConfig.Watermark = (Image)GetStoredValue(reportHistoryTable, watermarkKey, templateName);
            reportConfig.PageHeader = (string)GetStoredValue(reportHistoryTable, pageHeaderKey, templateName);
            reportConfig.PageFooter = (string)GetStoredValue(reportHistoryTable, pageFooterKey, templateName);
            reportConfig.IncReportSummary = (bool)GetStoredValue(reportHistoryTable, incReportSummaryKey, templateName);
            reportConfig.ReportSummaryRTF = (string)GetStoredValue(reportHistoryTable, reportSummaryKey, templateName);

            return reportConfig;
        }

        /// <summary>
        /// The separator is written literally here and must stay equal to separatorChar, or the
        /// lookups no longer match the parsed keys.
        /// </summary>
        private static object GetStoredValue(Hashtable reportHistoryTable, string itemName, string versionName) 
        {
            return reportHistoryTable[itemName +  "." + versionName];
        }

        /// <summary>
        /// History entries use a numeric version part. The highest version is added first, down to
        /// version 0. For example, with versions 0, 1 and 2, the items of version 2 are added, then
        /// 1, then 0.
        /// </summary>
        private static void GetStoredHistory(System.Collections.Hashtable reportHistoryTable, IHistory iHistory, params string[] itemNameMatches)
        {
            // select the values we want from the report history table into a new subtable
            Hashtable subTable = GetHistorySubtable(reportHistoryTable, matchDigits, itemNameMatches);

            // historical items are keyed by the item name and version number of the form "key.version".
            // here we find the highest version number present.
            int maxTempVersion = -1;
            foreach (object key in subTable.Keys)
            {
                if (key is string)
                {
                    // parse item name and item version name from key, which should be formatted as "itemName.itemVersion"
                    string[] parts = ((string)key).Split(separatorChar);
                    // Versions are parsed with the invariant culture so the number does not depend
                    // on the user's regional settings.
                    maxTempVersion = Math.Max(maxTempVersion, int.Parse(parts[1], CultureInfo.InvariantCulture));
                }
            }

            // loop over the versions, adding the items of each version to the history
            // add them in order of decreasing version
            int minVersion = maxTempVersion;
            int maxVersion = 0;
            // Versions missing from the range simply add nothing. Items sharing one version, such
            // as a primary and secondary color, are added in the table's enumeration order, which
            // is not defined.
            for (int currVer = minVersion; currVer >= maxVersion; currVer--)
            {
                foreach (object key in subTable.Keys)
                {
                    if (key is string && int.Parse(((string)key).Split(separatorChar)[1], 
                        CultureInfo.InvariantCulture) == currVer)
                    {
                        iHistory.AddItem(subTable[key]);
                    }
                }
            }
        }
        #endregion
    }
}
