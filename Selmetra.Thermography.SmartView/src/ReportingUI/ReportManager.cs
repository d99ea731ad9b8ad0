using System;
using System.Collections;
using System.Windows.Forms;
using System.Drawing;
using System.Collections.Generic;
using System.IO;
using Selmetra.Thermography.IRAccess.Language;
using Selmetra.Thermography.SmartView.Components;

namespace Selmetra.Thermography.SmartView.ReportingUI
{
    /// <summary>
    /// Manages locating and gathering configuration for reports
    /// </summary>
    /// 
    public class ReportManager
    {
        const string basicReportName = "BasicReport";
        const string comparisonReportName = "ComparisonReport";
        const string thumbnailReportName = "ThumbnailReport";
        const int maximumImageSize = 1024 * 300;

        /// <summary>
        /// Returns configuration information, describing which fields are displayed on a report
        /// and which are editable
        /// </summary>
        /// <param name="reportName">The name of the report for which configuration information is
        /// required</param>
        /// <returns>The configuration information for the specified report</returns>
        public IReportTemplateInfo GetReportTemplateInfo(string reportName)
        {
            // Create a hashtable containing configuration information on a field by field basis
            Hashtable ht = new Hashtable();
            // Creating the entry before the indexer read means a report name with no stored
            // configuration gets a fresh one instead of a failed lookup. The fetched config is not
            // used further in this method.
            Properties.Settings.Default.ReportConfigManager.CreateIfMissing(reportName);
            IReportConfig config = Properties.Settings.Default.ReportConfigManager[reportName];

            // The actual report configuration is stored in an IReportTemplateInfo instance
            // which is returned to the caller
            IReportTemplateInfo iRTInfo = new ReportTemplateInfo();
            // The table is attached before it is filled; the default setters fill this same
            // instance and attach it again, so either assignment leaves the object holding the
            // filled table.
            iRTInfo.Name = reportName;
            iRTInfo.ReportElements = ht;

            // Fields displayed and editable for basic, comparison and thumbnails reports
            // are defined in the following three private member functions. Using horrible, hardwired
            // constants in this way doesn't feel like best practice, but it was a pragmatic way
            // of getting the data set up for a prototype. Deal with it!
            LanguageLookup ll = new LanguageLookup();

            // A report is matched either by its fixed English name or by a translated file name
            // for that report type in any language, so a template renamed for another locale still
            // gets the right defaults.
            if (reportName == basicReportName || ll.GetMatchingLanguages("FILENAME_BASICREPORT", reportName).Count > 0)
            {
                SetBasicReportDefaults(ht, iRTInfo);
            }
            else if (reportName == comparisonReportName||ll.GetMatchingLanguages("FILENAME_COMPARISONREPORT", reportName).Count > 0)
            {
                SetComparisonReportDefaults(ht, iRTInfo);
            }
            else if (reportName == thumbnailReportName || ll.GetMatchingLanguages("FILENAME_THUMBNAILSREPORT", reportName).Count > 0)
            {
                SetThumbnailReportDefaults(ht, iRTInfo);
            }
            else
            {
                // Any report name that matches none of the three known types falls back to the
                // basic report layout rather than getting an empty element table.
                SetBasicReportDefaults(ht, iRTInfo);
            }

            // Null styles and black primary and secondary colours are set after the defaults, so
            // every report type starts from the same fonts and colours whatever the branch above
            // chose.
            iRTInfo.Normal = null;
            iRTInfo.Heading3 = null;
            iRTInfo.Heading2 = null;
            iRTInfo.Heading1 = null;

            iRTInfo.Primary = Color.Black;
            iRTInfo.Secondary = Color.Black;

            return iRTInfo;
        }

        /// <summary>
        /// Sets the current report configuration to the default required for the thumbnail reports
        /// </summary>
        /// <param name="ht">Hash table containing report configuration. Values will be overwritten
        /// as required</param>
        /// <param name="iRTInfo">Report information object. Layout results and thumbnail will be
        /// set as required</param>
        void SetThumbnailReportDefaults(Hashtable ht, IReportTemplateInfo iRTInfo)
        {
            // The thumbnail layout only ever shows the main image among the per-image sections;
            // every table, note, histogram and reference image is set to Never.
            ht[ReportElements.TitlePage] = ReportInclusion.OptionalDefaultYes;
            ht[ReportElements.TableOfContents] = ReportInclusion.OptionalDefaultNo;
            ht[ReportElements.MarkerTable] = ReportInclusion.Never;
            ht[ReportElements.AnnotationTable] = ReportInclusion.Never;
            ht[ReportElements.ImageInfoTable] = ReportInclusion.Never;
            ht[ReportElements.MainImage] = ReportInclusion.Always;
            ht[ReportElements.IRReferenceImage] = ReportInclusion.Never;
            ht[ReportElements.IRPhotoNotes] = ReportInclusion.Never;
            ht[ReportElements.InspectionSummary] = ReportInclusion.Never;
            ht[ReportElements.VLReferenceImage] = ReportInclusion.Never;
            ht[ReportElements.Histogram] = ReportInclusion.Never;
            ht[ReportElements.PointMarkerTable] = ReportInclusion.Never;

            ht[ReportElements.TitlePageImage] = ReportInclusion.OptionalDefaultYes;
            ht[ReportElements.CompanyName] = ReportInclusion.OptionalDefaultYes;
            ht[ReportElements.CompanyAddress] = ReportInclusion.OptionalDefaultNo;
            ht[ReportElements.ClientName] = ReportInclusion.OptionalDefaultYes;
            ht[ReportElements.ClientAddress] = ReportInclusion.OptionalDefaultNo;
            ht[ReportElements.PageNumbers] = ReportInclusion.OptionalDefaultYes;
            // Keeping tables together and a page per image are forced off here, unlike the basic
            // and comparison layouts where both default to yes.
            ht[ReportElements.KeepTablesTogether] = ReportInclusion.Never;
            ht[ReportElements.SeparatePagePerImage] = ReportInclusion.Never;
            ht[ReportElements.ConfigurableColors] = ReportInclusion.OptionalDefaultNo;
            ht[ReportElements.ConfigurableFonts] = ReportInclusion.OptionalDefaultNo;
            ht[ReportElements.ReportTitle] = ReportInclusion.OptionalDefaultYes;
            ht[ReportElements.ReportSubtitle] = ReportInclusion.OptionalDefaultYes;
            ht[ReportElements.FooterRTF] = ReportInclusion.Always;
            ht[ReportElements.Logo] = ReportInclusion.OptionalDefaultYes;
            ht[ReportElements.PageHeader] = ReportInclusion.Always;
            ht[ReportElements.PageFooter] = ReportInclusion.Always;
            ht[ReportElements.DateOnPage] = ReportInclusion.OptionalDefaultYes;
            ht[ReportElements.ImagePalette] = ReportInclusion.Never;
            ht[ReportElements.ReportSummary] = ReportInclusion.Never;
            ht[ReportElements.Watermark] = ReportInclusion.OptionalDefaultNo;

            // The thumbnail image chosen here is what identifies the report type visually, so it
            // must match the layout set above.
            iRTInfo.ThumbNail = ReportingImages.ThumbnailReport;
            iRTInfo.ReportElements = ht;
        }

        /// <summary>
        /// Sets the current report configuration to the default required for the comparison reports
        /// </summary>
        /// <param name="ht">Hash table containing report configuration. Values will be overwritten
        /// as required</param>
        /// <param name="iRTInfo">Report information object. Layout results and thumbnail will be
        /// set as required</param>
        void SetComparisonReportDefaults(Hashtable ht, IReportTemplateInfo iRTInfo)
        {
            ht[ReportElements.TitlePage] = ReportInclusion.OptionalDefaultYes;
            ht[ReportElements.TableOfContents] = ReportInclusion.OptionalDefaultNo;
            ht[ReportElements.MarkerTable] = ReportInclusion.OptionalDefaultYes;
            ht[ReportElements.AnnotationTable] = ReportInclusion.OptionalDefaultYes;
            ht[ReportElements.ImageInfoTable] = ReportInclusion.OptionalDefaultNo;
            ht[ReportElements.MainImage] = ReportInclusion.Always;
            // A comparison report always carries the infrared reference image next to the main
            // image; the basic layout only offers it, defaulting to no.
            ht[ReportElements.IRReferenceImage] = ReportInclusion.Always;
            ht[ReportElements.IRPhotoNotes] = ReportInclusion.OptionalDefaultNo;
            ht[ReportElements.InspectionSummary] = ReportInclusion.OptionalDefaultNo;
            ht[ReportElements.VLReferenceImage] = ReportInclusion.OptionalDefaultNo;
            ht[ReportElements.Histogram] = ReportInclusion.OptionalDefaultNo;
            ht[ReportElements.PointMarkerTable] = ReportInclusion.OptionalDefaultYes;

            ht[ReportElements.TitlePageImage] = ReportInclusion.OptionalDefaultYes;
            ht[ReportElements.CompanyName] = ReportInclusion.OptionalDefaultYes;
            ht[ReportElements.CompanyAddress] = ReportInclusion.OptionalDefaultNo;
            ht[ReportElements.ClientName] = ReportInclusion.OptionalDefaultYes;
            ht[ReportElements.ClientAddress] = ReportInclusion.OptionalDefaultNo;
            ht[ReportElements.PageNumbers] = ReportInclusion.OptionalDefaultYes;
            ht[ReportElements.KeepTablesTogether] = ReportInclusion.OptionalDefaultYes;
            ht[ReportElements.SeparatePagePerImage] = ReportInclusion.OptionalDefaultYes;
            ht[ReportElements.ConfigurableColors] = ReportInclusion.OptionalDefaultNo;
            ht[ReportElements.ConfigurableFonts] = ReportInclusion.OptionalDefaultNo;
            ht[ReportElements.ReportTitle] = ReportInclusion.OptionalDefaultYes;
            ht[ReportElements.ReportSubtitle] = ReportInclusion.OptionalDefaultYes;
            ht[ReportElements.FooterRTF] = ReportInclusion.Always;
            ht[ReportElements.Logo] = ReportInclusion.OptionalDefaultYes;
            ht[ReportElements.PageHeader] = ReportInclusion.Always;
            ht[ReportElements.PageFooter] = ReportInclusion.Always;
            ht[ReportElements.DateOnPage] = ReportInclusion.OptionalDefaultYes;
            ht[ReportElements.ImagePalette] = ReportInclusion.OptionalDefaultYes;
            ht[ReportElements.ReportSummary] = ReportInclusion.OptionalDefaultNo;
            ht[ReportElements.Watermark] = ReportInclusion.OptionalDefaultNo;

            iRTInfo.ThumbNail = ReportingImages.ComparisonReport;
            iRTInfo.ReportElements = ht;
        }

        /// <summary>
        /// Sets the current report configuration to the default required for the basic reports
        /// </summary>
        /// <param name="ht">Hash table containing report configuration. Values will be overwritten
        /// as required</param>
        /// <param name="iRTInfo">Report information object. Layout results and thumbnail will be
        /// set as required</param>
        void SetBasicReportDefaults(Hashtable ht, IReportTemplateInfo iRTInfo)
        {
            ht[ReportElements.TitlePage] = ReportInclusion.OptionalDefaultYes;
            ht[ReportElements.TableOfContents] = ReportInclusion.OptionalDefaultNo;
            ht[ReportElements.MarkerTable] = ReportInclusion.OptionalDefaultYes;
            ht[ReportElements.AnnotationTable] = ReportInclusion.OptionalDefaultYes;
            ht[ReportElements.ImageInfoTable] = ReportInclusion.OptionalDefaultNo;
            ht[ReportElements.MainImage] = ReportInclusion.Always;
            ht[ReportElements.IRReferenceImage] = ReportInclusion.OptionalDefaultNo;
            ht[ReportElements.IRPhotoNotes] = ReportInclusion.OptionalDefaultNo;
            ht[ReportElements.InspectionSummary] = ReportInclusion.OptionalDefaultNo;
            ht[ReportElements.VLReferenceImage] = ReportInclusion.OptionalDefaultNo;
            ht[ReportElements.Histogram] = ReportInclusion.OptionalDefaultNo;
            ht[ReportElements.PointMarkerTable] = ReportInclusion.OptionalDefaultYes;

            ht[ReportElements.TitlePageImage] = ReportInclusion.OptionalDefaultYes;
            ht[ReportElements.CompanyName] = ReportInclusion.OptionalDefaultYes;
            ht[ReportElements.CompanyAddress] = ReportInclusion.OptionalDefaultNo;
            ht[ReportElements.ClientName] = ReportInclusion.OptionalDefaultYes;
            ht[ReportElements.ClientAddress] = ReportInclusion.OptionalDefaultNo;
            ht[ReportElements.PageNumbers] = ReportInclusion.OptionalDefaultYes;
            ht[ReportElements.KeepTablesTogether] = ReportInclusion.OptionalDefaultYes;
            ht[ReportElements.SeparatePagePerImage] = ReportInclusion.OptionalDefaultYes;
            ht[ReportElements.ConfigurableColors] = ReportInclusion.OptionalDefaultNo;
            ht[ReportElements.ConfigurableFonts] = ReportInclusion.OptionalDefaultNo;
            ht[ReportElements.ReportTitle] = ReportInclusion.OptionalDefaultYes;
            ht[ReportElements.ReportSubtitle] = ReportInclusion.OptionalDefaultYes;
            ht[ReportElements.FooterRTF] = ReportInclusion.Always;
            ht[ReportElements.Logo] = ReportInclusion.OptionalDefaultYes;
            ht[ReportElements.PageHeader] = ReportInclusion.Always;
            ht[ReportElements.PageFooter] = ReportInclusion.Always;
            ht[ReportElements.DateOnPage] = ReportInclusion.OptionalDefaultYes;
            ht[ReportElements.ImagePalette] = ReportInclusion.OptionalDefaultYes;
            ht[ReportElements.ReportSummary] = ReportInclusion.OptionalDefaultNo;
            ht[ReportElements.Watermark] = ReportInclusion.OptionalDefaultNo;

            iRTInfo.ThumbNail = ReportingImages.BasicReport;
            iRTInfo.ReportElements = ht;
        }

        /// <summary>
        /// Locates report templates and returns the names of each template file found, and
        /// the text found in the bookmarked report element fields within
        /// </summary>
        /// <returns>An array of ReportTemplateFileInfo instances, each describing a layout for
        /// a report supported by the application</returns>
        public List<ReportTemplateFileInfo> SupportedReports()
        {
            List<ReportTemplateFileInfo> reportTemplates = new List<ReportTemplateFileInfo>();

            // Getting the template list may open a folder picker if the stored folder is missing,
            // so this call can block on user input.
            foreach (FileInfo file in GetReportTemplateList())
            {
                try
                {
                    // A template that cannot be read, for example one locked by another program,
                    // raises an IOException and is skipped so the other templates still load.
                    // Other exception types are not caught here.
                    ReportTemplateFileInfo info = new ReportTemplateFileInfo(file.FullName);
                    reportTemplates.Add(info);
                }
                catch (IOException) { }
            }

            return reportTemplates;
        }

        /// <summary>
        /// Determines if the report referred to by the specified name supports quick report votes
        /// </summary>
        /// <param name="reportName">Name of report to check</param>
        /// <returns>True if current report is quick reportable, otherwise false</returns>
        public bool IsReportQuickReportable(string reportName)
        {
            // Every report name is treated as quick reportable; the name is not examined.
            return true;
        }

        /// <summary>
        /// Returns a list of all report template files found in the report templates folder
        /// </summary>
        /// <returns>A list of report template files found in the report templates folder. If no files found, or
        /// directory not found or is invalid, return an empty array of files</returns>
        public FileInfo[] GetReportTemplateList()
        {
            DirectoryInfo reportDI;
            try
            {
                // An empty, malformed or missing folder setting all end in the ArgumentException
                // handler below, which is why a missing folder throws that exception type.
                reportDI = new DirectoryInfo(Properties.Settings.Default.reportTemplateFolder);
                if (!reportDI.Exists)
                {
                    throw new ArgumentException();
                }
            }
            catch (ArgumentException)
            {
                string description = LanguageLookup.GetString("PLEASE_SELECT_A_VALID_REPORT_TEMPLATE_DIRECTORY");
                FolderBrowserDialog fbd = new FolderBrowserDialog()
                {
                    Description = description
                };
                // A folder chosen here is stored in settings but not saved, so it persists only if
                // the settings are saved elsewhere. Cancelling returns an empty array rather than
                // null.
                if (DialogResult.OK == fbd.ShowDialog())
                {
                    reportDI = new DirectoryInfo(fbd.SelectedPath);
                    Properties.Settings.Default.reportTemplateFolder = fbd.SelectedPath;
                }
                else
                {
                    return new FileInfo[] { };
                }
            }

            List<FileInfo> docxList = new List<FileInfo>();
            // The *.docx pattern matches only files in this folder itself, not in subfolders.
            foreach (FileInfo f in reportDI.GetFiles("*.docx"))
            {
                // Names containing "~$" are the lock files Word creates beside an open document;
                // they match *.docx but are not templates.
                if (!f.Name.Contains("~$"))
                {
                    docxList.Add(f);
                }
            }

            return docxList.ToArray();
        }

        /// <summary>
        /// Generates the specified report type, according to the required configuration and data
        /// Uses current settings for language and measurement unit
        /// </summary>
        /// <param name="images">List of images to include in the report</param>
        /// <param name="config">Object containing report configuration information</param>
        /// <param name="data">Object containing report field data</param>
        /// <param name="reportName">Name of the report to create</param>
        public void GenerateReport(List<IsiImage> images, IReportConfig config, IReportData data, string reportName)
        {
        }
    }
}
