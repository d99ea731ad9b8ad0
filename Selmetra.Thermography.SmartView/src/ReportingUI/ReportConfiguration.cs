/*
 * Holds one report's settings: which image information items, images, sections and marker table
 * columns to include, page layout flags, colours, title and contact texts, images, summary fields
 * and chart type. Most settings are reached through explicit IReportConfig properties, or by name
 * through Get and GetBool, which look them up on that interface by reflection. CopyFrom fills this
 * instance from any IReportConfig, Clone builds a new instance, and CompareTo walks non-public
 * fields to tell whether anything differs. The serialization constructor and GetObjectData must
 * use the same key names. Several members read Settings.Default directly instead of stored fields.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Drawing;
using System.Runtime.Serialization;
using System.Text;

using Selmetra.Thermography.IRAccess;
using Selmetra.Thermography.SmartView.Base.Settings;
using static Selmetra.Thermography.SmartView.Components.ProfileCtrl;
using Selmetra.Thermography.SmartView.Properties;

namespace Selmetra.Thermography.SmartView.ReportingUI
{
    /// <summary>
    /// Because the class implements ISerializable, the formatter stores and restores it through
    /// GetObjectData and the private SerializationInfo constructor rather than by copying fields
    /// itself. The attribute is still required, since a type without it is not serializable at all.
    /// </summary>
    [Serializable]
    public sealed class ReportConfiguration : IReportConfig, IDisposable, ICloneable, IXMLReportSettings, ISerializable
    {
        /// <summary>
        /// Public, yet also reached through the explicit PreferredExportPath property, so it can be
        /// read or changed by either route. It is stored under the key preferredExportPath.
        /// </summary>
        public string preferredExportPath;
        private string reportSavePath;
        private Image watermark;
        /// <summary>
        /// Switches for the items listed in each image's information block. Each one is passed
        /// straight through an explicit IReportConfig property whose name is the field name with an
        /// upper-case first letter. Each one is also written to serialized data under the field
        /// name itself.
        /// </summary>
        private bool incImageInfoBackgroundTemp;
        private bool incImageInfoAverageTemp;
        private bool incImageInfoCalibrationRange;
        private bool incImageInfoCameraModel;
        private bool incImageInfoFileLocation;
        private bool incImageInfoImageRange;
        private bool incImageInfoTime;
        private bool incImageInfoLensDescription;
        private bool incImageInfoLensSerialNum;
        private bool incImageInfoManufacturer;
        private bool incImageInfoOCAVersion;
        private bool incImageInfoDSPVersion;
        private bool incImageInfoCompass;
        private bool incImageInfoGPS;
        private bool incImageInfoAirTemperatureAdjustment;
        private bool incImageInfoHumidityAdjustment;
        private bool incImageInfoSelmetraWirelessDeviceMeasurements;
        private bool incImageInfoSeverity;
        private bool incImageInfoEmissivity;
        private bool incImageInfoTransmission;
        private bool incImageInfoCameraSerialNumber;
        private bool useViewStateMainImage;
        private bool useViewStateVLImage;
        private bool useViewStateIRReferenceImage;
        /// <summary>
        /// Switches for whole report sections and extra images. The marker data table switch is not
        /// here; it lives inside markerTableConfig.
        /// </summary>
        private bool includePaletteImage;
        private bool includeRefererenceImage;
        private bool includeIRPhotoNoteImage;
        private bool includeInspectionSummary;
        private bool includeControlImage;
        private bool includeHistogram;
        private bool includeImageInfo;
        private bool includeAnnotations;
        private bool includeTableOfContents;
        /// <summary>
        /// Public like preferredExportPath, and also reachable through IncTitlePage, so both routes
        /// change the same value.
        /// </summary>
        public bool includeTitlePage;
        private bool includeSummary;
        /// <summary>
        /// Layout switches that the matching properties read and write without any checks.
        /// </summary>
        private bool detailPageBreak;
        private bool numberPages;
        private bool keepTablesTogether;
        /// <summary>
        /// These only record whether the chosen colours are to be applied. The colours themselves
        /// are held in colorScheme, and setting a colour does not change these flags.
        /// </summary>
        private bool changePrimaryColor;
        private bool changeSecondaryColor;
        /// <summary>
        /// Dispose releases only this image. CopyFrom clones it from the source, and Clone clones
        /// it without a null check.
        /// </summary>
        private Image imgLogo;
        /// <summary>
        /// Title page and contact texts. They are null on a newly constructed instance and become
        /// String.Empty once CopyFrom has run with an empty source value.
        /// </summary>
        private string companyName;
        private string companyContactInfo;
        private string reportTitle;
        private string reportSubtitle;
        private string clientName;
        private string clientContactInfo;
        /// <summary>
        /// Holds the marker data table switch and the switches for its average, maximum, minimum,
        /// emissivity, background temperature and sigma columns. The IncMarkerTable and
        /// Inc...Column properties read and write its members in place.
        /// </summary>
        private MarkerTableConfig markerTableConfig;
        /// <summary>
        /// The summary in RTF and in plain text. CopyFrom keeps the two paired, but the properties
        /// and deserialization set each one on its own.
        /// </summary>
        private string reportSummaryRTF;
        private string reportSummaryText;
        /// <summary>
        /// Header and footer texts, passed through PageHeader and PageFooter unchanged.
        /// </summary>
        private string pageHeader;
        private string pageFooter;
        private bool arePointMarkersDelta;
        /// <summary>
        /// Shared by reference when it is set through the property or copied by Clone; CopyFrom
        /// instead stores its own clone.
        /// </summary>
        private Image titlePageImage;
        /// <summary>
        /// Cache behind the SummaryFields property. While it is null or empty, the next read
        /// rebuilds it from the application settings.
        /// </summary>
        private List<NameValuePair> summaryFields;
        /// <summary>
        /// Nullable, so a configuration can hold no chart type. GetObjectData writes it as an Int32
        /// when it has a value.
        /// </summary>
        private ChartTypes? chartType;
        public bool testingSerialization = true;

        /// <summary>
        /// Both colours start transparent. PrimaryColor, SecondaryColor and CopyFrom write its
        /// members in place rather than replacing the object.
        /// </summary>
        private ColorScheme colorScheme = new ColorScheme(Color.Transparent, Color.Transparent);
        /// <summary>
        /// Starts as Celsius and is changed only by the TempUnits setter, CopyFrom and Clone. The
        /// TempUnits getter never reads it.
        /// </summary>
        private TemperatureUnit tempUnits = TemperatureUnit.Celsius;
        /// <summary>
        /// Starts as a new ReportSummary, so SummaryFieldsTable can enumerate it on a fresh
        /// instance. CopyFrom, Clone and deserialization may replace it with the shared application
        /// setting object.
        /// </summary>
        private IReportSummary reportSummaryTable = new ReportSummary();

        /// <summary>
        /// Leaves every field at its default apart from the three initialised above. Strings,
        /// images, summaryFields and the chart type are null until they are set or copied.
        /// </summary>
        public ReportConfiguration()
        {
        }

        /// <summary>
        /// Compares two objects using reflection.  Used to determine
        /// if any of the ReportConfiguration Fields have changed, if so
        /// returns false.
        /// </summary>
        /// <param name="obj">Object to compare to self.</param>
        /// <returns>True if the Fields are all equal, otherwise false</returns>
        public bool CompareTo(Object obj)
        {
            // Only another ReportConfiguration can be equal; any other type or null returns false.
            if (obj is ReportConfiguration && obj != null)
            {
                // The fields are listed from the argument's type, which is this same sealed class,
                // so each FieldInfo applies to both objects.
                ReportConfiguration objToCompare = (ReportConfiguration)obj;

                // Only non-public instance fields are walked, so the public fields
                // preferredExportPath, includeTitlePage and testingSerialization never affect the
                // result.
                foreach (System.Reflection.FieldInfo fi in
                    objToCompare.GetType().GetFields(System.Reflection.BindingFlags.NonPublic
                    | System.Reflection.BindingFlags.Instance))
                {
                    // GetValue boxes value-type fields, so bools, enums and the nullable chart
                    // type arrive as objects. That is why the code compares them with Equals
                    // rather than ==.
                    Object thisValue = fi.GetValue(this);
                    Object comparedValue = fi.GetValue(objToCompare);

                    // Nulls, images and lists need special handling; every other field falls
                    // through to its own Equals below.
                    if (thisValue == null || comparedValue == null || fi.FieldType == typeof(Image) || fi.FieldType.ToString().Contains("System.Collections.Generic.List"))
                    {
                        // Image fields take neither branch below, so logo, watermark and title
                        // page image changes never make two configurations unequal.
                        if (fi.FieldType != typeof(Image) && !fi.FieldType.ToString().Contains("System.Collections.Generic.List"))
                        {
                            // A null string and an empty string count as equal, so a field that
                            // was never set matches one cleared by CopyFrom.
                            if (fi.FieldType == typeof(string))
                            {
                                // Example: this side holds null and the other holds "". Both
                                // become String.Empty here, so the field counts as unchanged.
                                if ((thisValue == null) || string.IsNullOrEmpty(thisValue.ToString()))
                                    thisValue = String.Empty;

                                if ((comparedValue == null) || string.IsNullOrEmpty(comparedValue.ToString()))
                                    comparedValue = String.Empty;
                            }

                            // After the string step, a null on only one side of a non-string field
                            // is compared as "" against the real value, which counts as a
                            // difference.
                            if (thisValue == null)
                                thisValue = "";

                            if (comparedValue == null)
                                comparedValue = "";

                            if (!thisValue.Equals(comparedValue))
                                return false;
                        }
                        else
                        {
                            // Lists are assumed to hold NameValuePair items; they are compared in
                            // order by Name and Value, so the same pairs in another order count as
                            // a change.
                            if (fi.FieldType.ToString().Contains("System.Collections.Generic.List"))
                            {
                                // With both lists present, the lengths are compared first and then
                                // each pair by index. If exactly one list is null, the reference
                                // comparison in the else branch returns false.
                                if (thisValue != null && comparedValue != null)
                                {
                                    // summaryFields is the only List field declared in this class,
                                    // which is why the casts to List<NameValuePair> hold.
                                    int count = (thisValue as List<NameValuePair>).Count;
                                    if ((comparedValue as List<NameValuePair>).Count != count)
                                    {
                                        return false;
                                    }

                                    // Example: [(A,1),(B,2)] against [(B,2),(A,1)] has equal
                                    // counts of two, but the first Name check compares A with B
                                    // and returns false.
                                    for (int i = 0; i < count; i++)
                                    {
                                        if ((thisValue as List<NameValuePair>)[i].Name != (comparedValue as List<NameValuePair>)[i].Name)
                                            return false;

                                        if ((thisValue as List<NameValuePair>)[i].Value != (comparedValue as List<NameValuePair>)[i].Value)
                                            return false;
                                    }
                                }
                                else if (thisValue != comparedValue)
                                    return false;
                            }
                        }
                    }
                    else
                    {
                        // Both values are non-null here, so Equals on the boxed value compares
                        // bools, enums, nullable chart types and the colour scheme and marker
                        // table objects by their own rules.
                        if (!thisValue.Equals(comparedValue))
                            return false;
                    }
                }

                // Every compared field matched.
                return true;
            }

            // Reached for null and for any argument that is not a ReportConfiguration.
            return false;
        }

        #region IReportConfig Members

        /// <summary>
        /// Copies every setting from the source. Strings are copied with empty or null mapped to
        /// String.Empty, images are cloned so this instance owns its own copies, and summary fields
        /// get a new list.
        /// </summary>
        void IReportConfig.CopyFrom(IReportConfig sourceConfig)
        {
            // Every value is read through the IReportConfig interface, so the source can be any
            // implementation of it, not only another ReportConfiguration.
            preferredExportPath = sourceConfig.PreferredExportPath;
            reportSavePath = sourceConfig.ReportSavePath;
            incImageInfoBackgroundTemp = sourceConfig.IncImageInfoBackgroundTemp;
            incImageInfoTransmission = sourceConfig.IncImageInfoTransmission;
            incImageInfoAverageTemp = sourceConfig.IncImageInfoAverageTemp;
            incImageInfoCalibrationRange = sourceConfig.IncImageInfoCalibrationRange;
            incImageInfoCameraModel = sourceConfig.IncImageInfoCameraModel;
            incImageInfoFileLocation = sourceConfig.IncImageInfoFileLocation;
            incImageInfoImageRange = sourceConfig.IncImageInfoImageRange;
            incImageInfoTime = sourceConfig.IncImageInfoTime;
            incImageInfoLensDescription = sourceConfig.IncImageInfoLensDescription;
            incImageInfoLensSerialNum = sourceConfig.IncImageInfoLensSerialNum;
            incImageInfoManufacturer = sourceConfig.IncImageInfoManufacturer;
            incImageInfoOCAVersion = sourceConfig.IncImageInfoOCAVersion;
            incImageInfoDSPVersion = sourceConfig.IncImageInfoDSPVersion;
            incImageInfoCompass = sourceConfig.IncImageInfoCompass;
            incImageInfoGPS = sourceConfig.IncImageInfoGPS;
            incImageInfoAirTemperatureAdjustment = sourceConfig.IncImageInfoAirTemperatureAdjustment;
            incImageInfoHumidityAdjustment = sourceConfig.IncImageInfoHumidityAdjustment;
            incImageInfoSelmetraWirelessDeviceMeasurements = sourceConfig.IncImageInfoSelmetraWirelessDeviceMeasurements;
            incImageInfoSeverity = sourceConfig.IncImageInfoSeverity;
            incImageInfoEmissivity = sourceConfig.IncImageInfoEmissivity;
            incImageInfoCameraSerialNumber = sourceConfig.IncImageInfoCameraSerialNumber;
            useViewStateMainImage = sourceConfig.UseViewStateMainImage;
            useViewStateVLImage = sourceConfig.UseViewStateVLImage;
            useViewStateIRReferenceImage = sourceConfig.UseViewStateIRReferenceImage;
            includePaletteImage = sourceConfig.IncImagePalette;
            includeRefererenceImage = sourceConfig.IncIRReferenceImage;
            includeIRPhotoNoteImage = sourceConfig.IncIRPhotoNoteImage;
            includeInspectionSummary = sourceConfig.IncInspectionSummary;
            includeControlImage = sourceConfig.IncVLReferenceImage;
            includeHistogram = sourceConfig.IncHistogram;
            includeImageInfo = sourceConfig.IncImageInfo;
            includeAnnotations = sourceConfig.IncAnnotationTable;
            includeTableOfContents = sourceConfig.IncTableOfContents;
            includeTitlePage = sourceConfig.IncTitlePage;
            includeSummary = sourceConfig.IncReportSummary;
            detailPageBreak = sourceConfig.DetailPageBreak;
            numberPages = sourceConfig.NumberPages;
            keepTablesTogether = sourceConfig.KeepTablesTogether;
            changePrimaryColor = sourceConfig.ChangePrimaryColor;
            changeSecondaryColor = sourceConfig.ChangeSecondaryColor;
            // The colour scheme and marker table objects are kept and their members overwritten,
            // so both must already exist on this instance.
            colorScheme.cPrimary = sourceConfig.PrimaryColor;
            colorScheme.cSecondary = sourceConfig.SecondaryColor;
            markerTableConfig.includeMarkerDataTable = sourceConfig.IncMarkerTable;
            markerTableConfig.includeAverageTempColumn = sourceConfig.IncAverageTempColumn;
            markerTableConfig.includeEmissivityColumn = sourceConfig.IncEmissivityColumn;
            markerTableConfig.includeBackgroundTemperatureColumn = sourceConfig.IncBackgroundTemperatureColumn;
            markerTableConfig.includeMaxTempColumn = sourceConfig.IncMaxTempColumn;
            markerTableConfig.includeMinTempColumn = sourceConfig.IncMinTempColumn;
            markerTableConfig.includeSigmaColumn = sourceConfig.IncSigmaColumn;
            // Reading TempUnits from the source returns the application setting, not the source's
            // stored unit.
            tempUnits = sourceConfig.TempUnits;
            arePointMarkersDelta = sourceConfig.ArePointMarkersDelta;
            // A null chart type is copied as null here. A save and reload instead turns null into
            // Line.
            chartType = sourceConfig.ChartType;
            // The source's summary table is cloned only when both tables exist and it is
            // cloneable; a clone that is not a ReportSummary leaves the field null.
            if (this.reportSummaryTable != null && sourceConfig.ReportSummaryTable != null && sourceConfig.ReportSummaryTable is System.ICloneable)
            {
                this.reportSummaryTable = (sourceConfig.ReportSummaryTable as System.ICloneable).Clone() as ReportSummary;
            }
            else
            {
                // The fallback stores the shared application setting object itself, so later edits
                // to this table also change the application setting.
                if (Settings.Default.ReportSummaryFields != null)
                {
                    this.reportSummaryTable = Settings.Default.ReportSummaryFields;
                }
                else
                {
                    this.reportSummaryTable = new ReportSummary();
                }
            }

            // The plain text is copied only with the RTF. An empty RTF clears both, even if the
            // source has text.
            if (String.IsNullOrEmpty(sourceConfig.ReportSummaryRTF))
            {
                this.reportSummaryRTF = String.Empty;
                this.reportSummaryText = String.Empty;
            }
            else
            {
                // String.Clone returns the same reference. Strings cannot change, so sharing it
                // cannot let either configuration alter the other. ReportSummaryText must be
                // non-null whenever the RTF is non-empty, because Clone is called on it without a
                // check.
                this.reportSummaryRTF = (String)sourceConfig.ReportSummaryRTF.Clone();
                this.reportSummaryText = (String)sourceConfig.ReportSummaryText.Clone();
            }

            // The remaining texts follow one rule: null or empty becomes String.Empty, and
            // anything else is copied, so none of these fields is null afterwards.
            if (String.IsNullOrEmpty(sourceConfig.PageHeader))
                this.pageHeader = String.Empty;
            else
                this.pageHeader = (String)sourceConfig.PageHeader.Clone();

            if (String.IsNullOrEmpty(sourceConfig.PageFooter))
                this.pageFooter = String.Empty;
            else
                this.pageFooter = (String)sourceConfig.PageFooter.Clone();

            if (String.IsNullOrEmpty(sourceConfig.CompanyName))
                this.companyName = String.Empty;
            else
                this.companyName = (String)sourceConfig.CompanyName.Clone();

            if (String.IsNullOrEmpty(sourceConfig.CompanyContactInfo))
                this.companyContactInfo = String.Empty;
            else
                this.companyContactInfo = (String)sourceConfig.CompanyContactInfo.Clone();

            if (String.IsNullOrEmpty(sourceConfig.ClientName))
                this.clientName = String.Empty;
            else
                this.clientName = (String)sourceConfig.ClientName.Clone();

            if (String.IsNullOrEmpty(sourceConfig.ClientContactInfo))
                this.clientContactInfo = String.Empty;
            else
                this.clientContactInfo = (String)sourceConfig.ClientContactInfo.Clone();

            if (String.IsNullOrEmpty(sourceConfig.ReportTitle))
                this.reportTitle = String.Empty;
            else
                this.reportTitle = (String)sourceConfig.ReportTitle.Clone();

            if (String.IsNullOrEmpty(sourceConfig.ReportSubtitle))
                this.reportSubtitle = String.Empty;
            else
                this.reportSubtitle = (String)sourceConfig.ReportSubtitle.Clone();

            // Images are duplicated with Image.Clone, giving this instance separate Image objects
            // from the source's. Disposing the source's images afterwards therefore leaves these
            // in place.
            if (sourceConfig.TitlePageImage == null)
                this.titlePageImage = null;
            else
                this.titlePageImage = (Image)sourceConfig.TitlePageImage.Clone();

            if (sourceConfig.Logo == null)
                this.imgLogo = null;
            else
                this.imgLogo = (Image)sourceConfig.Logo.Clone();

            if (sourceConfig.Watermark == null)
                this.watermark = null;
            else
                this.watermark = (Image)sourceConfig.Watermark.Clone();

            // NameValuePair is a struct, so copying into an array gives new elements, and the new
            // list is not shared with the source.
            if (sourceConfig.SummaryFields == null)
                this.summaryFields = null;
            else
            {
                // An empty source list yields an empty list here. The SummaryFields getter will
                // treat that list as unset and rebuild it from the settings on the next read.
                NameValuePair[] nvPairArray = new NameValuePair[sourceConfig.SummaryFields.Count];
                sourceConfig.SummaryFields.CopyTo(nvPairArray);
                this.summaryFields = new List<NameValuePair>(nvPairArray);
            }
        }

        string IReportConfig.PreferredExportPath
        {
            get { return preferredExportPath; }
            set { preferredExportPath = value; }
        }


        string IReportConfig.ReportSavePath
        {
            get { return reportSavePath; }
            set { reportSavePath = value; }
        }

        /// <summary>
        /// The setter stores the caller's Image as given, so this configuration and the caller hold
        /// the same object.
        /// </summary>
        Image IReportConfig.Watermark
        {
            get { return watermark; }
            set { watermark = value; }
        }

        /// <summary>
        /// Each pass-through property like this one reads and writes its field directly, with no
        /// validation and no change notification. A caller sees its own write at once, and
        /// CompareTo sees it on the next call.
        /// </summary>
        bool IReportConfig.IncImageInfoBackgroundTemp
        {
            get { return incImageInfoBackgroundTemp; }
            set { incImageInfoBackgroundTemp = value; }
        }

        bool IReportConfig.IncImageInfoAverageTemp
        {
            get { return incImageInfoAverageTemp; }
            set { incImageInfoAverageTemp = value; }
        }

        bool IReportConfig.IncImageInfoCalibrationRange
        {
            get { return incImageInfoCalibrationRange; }
            set { incImageInfoCalibrationRange = value; }
        }

        bool IReportConfig.IncImageInfoCameraModel
        {
            get { return incImageInfoCameraModel; }
            set { incImageInfoCameraModel = value; }
        }

        bool IReportConfig.IncImageInfoFileLocation
        {
            get { return incImageInfoFileLocation; }
            set { incImageInfoFileLocation = value; }
        }

        bool IReportConfig.IncImageInfoImageRange
        {
            get { return incImageInfoImageRange; }
            set { incImageInfoImageRange = value; }
        }

        bool IReportConfig.IncImageInfoTime
        {
            get { return incImageInfoTime; }
            set { incImageInfoTime = value; }
        }

        bool IReportConfig.IncImageInfoLensDescription
        {
            get { return incImageInfoLensDescription; }
            set { incImageInfoLensDescription = value; }
        }

        bool IReportConfig.IncImageInfoLensSerialNum
        {
            get { return incImageInfoLensSerialNum; }
            set { incImageInfoLensSerialNum = value; }
        }

        bool IReportConfig.IncImageInfoManufacturer
        {
            get { return incImageInfoManufacturer; }
            set { incImageInfoManufacturer = value; }
        }

        bool IReportConfig.IncImageInfoOCAVersion
        {
            get { return incImageInfoOCAVersion; }
            set { incImageInfoOCAVersion = value; }
        }

        bool IReportConfig.IncImageInfoDSPVersion
        {
            get { return incImageInfoDSPVersion; }
            set { incImageInfoDSPVersion = value; }
        }

        bool IReportConfig.IncImageInfoCompass
        {
            get { return incImageInfoCompass; }
            set { incImageInfoCompass = value; }
        }

        bool IReportConfig.IncImageInfoGPS
        {
            get { return incImageInfoGPS; }
            set { incImageInfoGPS = value; }
        }

        bool IReportConfig.IncImageInfoAirTemperatureAdjustment
        {
            get { return incImageInfoAirTemperatureAdjustment; }
            set { incImageInfoAirTemperatureAdjustment = value; }
        }

        bool IReportConfig.IncImageInfoHumidityAdjustment
        {
            get { return incImageInfoHumidityAdjustment; }
            set { incImageInfoHumidityAdjustment = value; }
        }

        bool IReportConfig.IncImageInfoSelmetraWirelessDeviceMeasurements
        {
            get { return incImageInfoSelmetraWirelessDeviceMeasurements; }
            set { incImageInfoSelmetraWirelessDeviceMeasurements = value; }
        }

        bool IReportConfig.IncImageInfoSeverity
        {
            get { return incImageInfoSeverity; }
            set { incImageInfoSeverity = value; }
        }

        bool IReportConfig.IncImageInfoEmissivity
        {
            get { return incImageInfoEmissivity; }
            set { incImageInfoEmissivity = value; }
        }

        bool IReportConfig.IncImageInfoCameraSerialNumber
        {
            get { return incImageInfoCameraSerialNumber; }
            set { incImageInfoCameraSerialNumber = value; }
        }

        bool IReportConfig.UseViewStateMainImage
        {
            get { return useViewStateMainImage; }
            set { useViewStateMainImage = value; }
        }

        bool IReportConfig.UseViewStateVLImage
        {
            get { return useViewStateVLImage; }
            set { useViewStateVLImage = value; }
        }

        bool IReportConfig.UseViewStateIRReferenceImage
        {
            get { return useViewStateIRReferenceImage; }
            set { useViewStateIRReferenceImage = value; }
        }

        /// <summary>
        /// The interface and field names differ here: IncImagePalette is backed by
        /// includePaletteImage and IncIRReferenceImage by includeRefererenceImage. Trace these
        /// settings by the field name, which is also the serialization key.
        /// </summary>
        bool IReportConfig.IncImagePalette
        {
            get { return includePaletteImage; }
            set { includePaletteImage = value; }
        }

        bool IReportConfig.IncIRReferenceImage
        {
            get { return includeRefererenceImage; }
            set { includeRefererenceImage = value; }
        }

        bool IReportConfig.IncIRPhotoNoteImage
        {
            get { return includeIRPhotoNoteImage; }
            set { includeIRPhotoNoteImage = value; }
        }

        bool IReportConfig.IncInspectionSummary
        {
            get { return includeInspectionSummary; }
            set { includeInspectionSummary = value; }
        }

        /// <summary>
        /// IncVLReferenceImage is backed by includeControlImage, and the key includeControlImage is
        /// what GetObjectData writes for it.
        /// </summary>
        bool IReportConfig.IncVLReferenceImage
        {
            get { return includeControlImage; }
            set { includeControlImage = value; }
        }

        bool IReportConfig.IncHistogram
        {
            get { return includeHistogram; }
            set { includeHistogram = value; }
        }

        bool IReportConfig.IncImageInfo
        {
            get { return includeImageInfo; }
            set { includeImageInfo = value; }
        }

        /// <summary>
        /// IncAnnotationTable is backed by includeAnnotations.
        /// </summary>
        bool IReportConfig.IncAnnotationTable
        {
            get { return includeAnnotations; }
            set { includeAnnotations = value; }
        }

        bool IReportConfig.IncTableOfContents
        {
            get { return includeTableOfContents; }
            set { includeTableOfContents = value; }
        }

        bool IReportConfig.IncTitlePage
        {
            get { return includeTitlePage; }
            set { includeTitlePage = value; }
        }

        /// <summary>
        /// IncReportSummary is backed by includeSummary. IncInspectionSummary above uses its own
        /// separate flag.
        /// </summary>
        bool IReportConfig.IncReportSummary
        {
            get { return includeSummary; }
            set { includeSummary = value; }
        }

        bool IReportConfig.DetailPageBreak
        {
            get { return detailPageBreak; }
            set { detailPageBreak = value; }
        }

        bool IReportConfig.NumberPages
        {
            get { return numberPages; }
            set { numberPages = value; }
        }

        bool IReportConfig.KeepTablesTogether
        {
            get { return keepTablesTogether; }
            set { keepTablesTogether = value; }
        }

        /// <summary>
        /// Independent of PrimaryColor: turning this on or off leaves the stored colour as it is.
        /// </summary>
        bool IReportConfig.ChangePrimaryColor
        {
            get { return changePrimaryColor; }
            set { changePrimaryColor = value; }
        }

        /// <summary>
        /// Reads and writes the colour inside colorScheme, so any code holding that scheme object
        /// sees the change.
        /// </summary>
        Color IReportConfig.PrimaryColor
        {
            get { return colorScheme.cPrimary; }
            set { colorScheme.cPrimary = value; }
        }

        bool IReportConfig.ChangeSecondaryColor
        {
            get { return changeSecondaryColor; }
            set { changeSecondaryColor = value; }
        }

        Color IReportConfig.SecondaryColor
        {
            get { return colorScheme.cSecondary; }
            set { colorScheme.cSecondary = value; }
        }

        /// <summary>
        /// The setter stores the caller's image without copying. Dispose will later dispose that
        /// same object, so the caller must not keep using it after this configuration is disposed.
        /// </summary>
        Image IReportConfig.Logo
        {
            get { return imgLogo; }
            set { imgLogo = value; }
        }

        /// <summary>
        /// The string properties store exactly what is assigned, null included. Within this class,
        /// CopyFrom is the only path that turns null into String.Empty.
        /// </summary>
        string IReportConfig.CompanyName
        {
            get { return companyName; }
            set { companyName = value; }
        }

        string IReportConfig.CompanyContactInfo
        {
            get { return companyContactInfo; }
            set { companyContactInfo = value; }
        }

        string IReportConfig.ReportTitle
        {
            get { return reportTitle; }
            set { reportTitle = value; }
        }

        string IReportConfig.ReportSubtitle
        {
            get { return reportSubtitle; }
            set { reportSubtitle = value; }
        }

        string IReportConfig.ClientName
        {
            get { return clientName; }
            set { clientName = value; }
        }

        string IReportConfig.ClientContactInfo
        {
            get { return clientContactInfo; }
            set { clientContactInfo = value; }
        }

        /// <summary>
        /// Heading and normal font overrides are not kept: the getters return false or null and the
        /// setters discard the value.
        /// </summary>
        bool IReportConfig.ChangeHeading1
        {
            get { return false; }
            set { }
        }

        Font IReportConfig.Heading1
        {
            get { return null; }
            set { }
        }

        bool IReportConfig.ChangeHeading2
        {
            get { return false; }
            set { }
        }

        Font IReportConfig.Heading2
        {
            get { return null; }
            set { }
        }

        bool IReportConfig.ChangeHeading3
        {
            get { return false; }
            set { }
        }

        Font IReportConfig.Heading3
        {
            get { return null; }
            set { }
        }

        bool IReportConfig.ChangeNormalFontStyle
        {
            get { return false; }
            set { }
        }

        Font IReportConfig.NormalFontStyle
        {
            get { return null; }
            set { }
        }

        /// <summary>
        /// These read and write members of markerTableConfig rather than fields of this class.
        /// CopyFrom copies them member by member, while Clone and serialization move the whole
        /// object.
        /// </summary>
        bool IReportConfig.IncMarkerTable
        {
            get { return markerTableConfig.includeMarkerDataTable; }
            set { markerTableConfig.includeMarkerDataTable = value; }
        }

        bool IReportConfig.IncAverageTempColumn
        {
            get { return markerTableConfig.includeAverageTempColumn; }
            set { markerTableConfig.includeAverageTempColumn = value; }
        }

        bool IReportConfig.IncMaxTempColumn
        {
            get { return markerTableConfig.includeMaxTempColumn; }
            set { markerTableConfig.includeMaxTempColumn = value; }
        }

        bool IReportConfig.IncMinTempColumn
        {
            get { return markerTableConfig.includeMinTempColumn; }
            set { markerTableConfig.includeMinTempColumn = value; }
        }

        bool IReportConfig.IncEmissivityColumn
        {
            get { return markerTableConfig.includeEmissivityColumn; }
            set { markerTableConfig.includeEmissivityColumn = value; }
        }

        bool IReportConfig.IncBackgroundTemperatureColumn
        {
            get { return markerTableConfig.includeBackgroundTemperatureColumn; }
            set { markerTableConfig.includeBackgroundTemperatureColumn = value; }
        }

        bool IReportConfig.IncSigmaColumn
        {
            get { return markerTableConfig.includeSigmaColumn; }
            set { markerTableConfig.includeSigmaColumn = value; }
        }

        /// <summary>
        /// The getter always returns the application TemperatureUnit setting. The setter ignores
        /// the value and stores that setting in tempUnits, which is what Clone copies and
        /// GetObjectData writes.
        /// </summary>
        TemperatureUnit IReportConfig.TempUnits
        {
            get { return Settings.Default.TemperatureUnit; }
            set { tempUnits = Settings.Default.TemperatureUnit; }
        }

        /// <summary>
        /// Always follows the application measurement system; assignments are ignored.
        /// </summary>
        public MeasurementUnitSystem DistanceUnits
        {
            get
            {
                return Settings.Default.MeasurementSystem;
            }
            set
            {
            }
        }

        /// <summary>
        /// Setting the RTF leaves ReportSummaryText untouched. Callers that change one must update
        /// the other themselves if they want the two to agree.
        /// </summary>
        string IReportConfig.ReportSummaryRTF
        {
            get { return reportSummaryRTF; }
            set { reportSummaryRTF = value; }
        }

        string IReportConfig.ReportSummaryText
        {
            get { return reportSummaryText; }
            set { reportSummaryText = value; }
        }

        string IReportConfig.PageHeader
        {
            get { return pageHeader; }
            set { pageHeader = value; }
        }

        string IReportConfig.PageFooter
        {
            get { return pageFooter; }
            set { pageFooter = value; }
        }

        bool IReportConfig.ArePointMarkersDelta
        {
            get { return arePointMarkersDelta; }
            set { arePointMarkersDelta = value; }
        }

        /// <summary>
        /// Stores and returns the same Image object the caller supplied, so no copy is made.
        /// </summary>
        Image IReportConfig.TitlePageImage
        {
            get { return titlePageImage; }
            set { titlePageImage = value; }
        }

        /// <summary>
        /// A null or empty list is rebuilt from the application summary fields on each read. It
        /// then holds every field flagged as included, in the settings' field order, with its
        /// summary text or an empty string.
        /// </summary>
        List<NameValuePair> IReportConfig.SummaryFields
        {
            get
            {
                // Example: a stored list holding one pair is returned as it is. An empty list
                // falls through and is replaced by a list built from the settings.
                if (summaryFields != null && summaryFields.Count > 0)
                    return summaryFields;

                // The rebuilt list is cached in summaryFields. Later reads return it until null or
                // an empty list is assigned again.
                summaryFields = new List<NameValuePair>();
                // Fields gives the order. Includes and Summarys are looked up by the same field
                // name, and a name that has no Includes entry is skipped.
                foreach (string field in Settings.Default.ReportSummaryFields.Fields)
                {
                    if (Settings.Default.ReportSummaryFields.Includes.ContainsKey(field))
                    {
                        // Includes stores flags as text, so a field is taken only when its value
                        // equals bool.ToString() for true, "True".
                        if (Settings.Default.ReportSummaryFields.Includes[field] == true.ToString())
                        {
                            // A field with no Summarys entry, or with an empty one, gets an empty
                            // string, so Value is never null in the rebuilt list.
                            string summary = string.Empty;

                            if (Settings.Default.ReportSummaryFields.Summarys.ContainsKey(field))
                            {
                                if (!String.IsNullOrEmpty(Settings.Default.ReportSummaryFields.Summarys[field]))
                                    summary = Settings.Default.ReportSummaryFields.Summarys[field];
                            }
                            // Filled member by member as an unassigned local struct, then copied
                            // into the list by Add.
                            NameValuePair tempEntry;
                            tempEntry.Name = field;
                            tempEntry.Value = summary;
                            summaryFields.Add(tempEntry);
                        }
                    }
                }

                return summaryFields;
            }
            set
            {
                // Null or an empty list is accepted, but the next read will discard it and rebuild
                // from the settings.
                summaryFields = value;
            }
        }

        /// <summary>
        /// Builds a new two-column table on each read from the report summary table's Included
        /// entries, one row per key. This reads reportSummaryTable, not summaryFields.
        /// </summary>
        DataTable IReportConfig.SummaryFieldsTable
        {
            get
            {
                // Nothing is cached, so each read allocates a new DataTable, and edits made to the
                // returned table are not written back.
                DataTable dt = new DataTable();

                // Columns added by name only take the default string data type.
                dt.Columns.Add("Name");
                dt.Columns.Add("Value");

                // Rows follow the key order of Included. An empty Included gives a table with its
                // two columns and no rows. reportSummaryTable must be non-null for this loop to
                // run.
                foreach (string key in this.reportSummaryTable.Included.Keys)
                {
                    dt.Rows.Add(key, this.reportSummaryTable.Included[key]);
                }

                return dt;
            }
        }

        /// <summary>
        /// Assigning null clears the chart choice; the value is stored as given.
        /// </summary>
        ChartTypes? IReportConfig.ChartType
        {
            get { return chartType; }
            set { chartType = value; }
        }

        bool IReportConfig.IncImageInfoTransmission
        {
            get { return incImageInfoTransmission; }
            set { incImageInfoTransmission = value; }
        }

        IReportSummary IReportConfig.ReportSummaryTable
        {
            // Returns the stored object itself, so a caller that edits it changes this
            // configuration. When that object is the shared application setting, the application
            // setting changes too.
            get { return reportSummaryTable; }
            set { reportSummaryTable = value; }
        }
        #endregion  // IReportConfig Members

        /// <summary>
        /// Looks up a property by name on IReportConfig, so explicit interface members can be read
        /// by name. An unknown name or a getter that throws returns null.
        /// </summary>
        public object Get(string name)
        {
            try
            {
                // Example: Get("IncHistogram") finds the interface property and returns
                // includeHistogram boxed. Get("Foo") gets null from GetProperty, the GetValue call
                // then throws, and the catch returns null.
                return typeof(IReportConfig).GetProperty(name).GetValue(this, null);
            }
            catch
            {
                return null;
            }
        }

        /// <summary>
        /// Same lookup as Get. A missing property, a non-bool value or any other failure returns
        /// false, which is indistinguishable from a stored false.
        /// </summary>
        public bool GetBool(string name)
        {
            try
            {
                // Example: GetBool("ReportTitle") reads a string, the cast to bool throws
                // InvalidCastException, and the catch returns false.
                return (bool)typeof(IReportConfig).GetProperty(name).GetValue(this, null);
            }
            catch
            {
                return false;
            }
        }

        #region IDisposable Members

        /// <summary>
        /// Only the logo is disposed and cleared; watermark and title page image are left as they
        /// are.
        /// </summary>
        public void Dispose()
        {
            // Disposing releases the image's underlying GDI+ resources at once rather than waiting
            // for finalization.
            if (imgLogo != null)
                imgLogo.Dispose();
            // Clearing the field means a second Dispose call finds null and does nothing.
            imgLogo = null;
        }

        #endregion IDisposable Members

        #region ICloneable Members

        /// <summary>
        /// Builds a new configuration field by field. The logo, company name, report title, client
        /// name, colour scheme and marker table are cloned through their own Clone, so all of them
        /// must be non-null here.
        /// </summary>
        public object Clone()
        {
            // The new instance starts with the field initialisers' values, and the assignments
            // below then overwrite them.
            ReportConfiguration clone = new ReportConfiguration();
            clone.includeRefererenceImage = this.includeRefererenceImage;
            clone.includeControlImage = this.includeControlImage;
            clone.includeHistogram = this.includeHistogram;
            clone.includeImageInfo = this.includeImageInfo;
            clone.includeAnnotations = this.includeAnnotations;
            clone.includeTableOfContents = this.includeTableOfContents;
            clone.includeTitlePage = this.includeTitlePage;
            clone.includeSummary = this.includeSummary;

            clone.includeIRPhotoNoteImage = this.includeIRPhotoNoteImage;
            clone.includeInspectionSummary = this.includeInspectionSummary;
            clone.detailPageBreak = this.detailPageBreak;
            clone.numberPages = this.numberPages;
            clone.keepTablesTogether = this.keepTablesTogether;

            clone.changePrimaryColor = this.changePrimaryColor;
            clone.changeSecondaryColor = this.changeSecondaryColor;
            // The colour scheme and the marker table are each obtained through their own Clone
            // methods rather than by copying the reference.
            clone.colorScheme = (ColorScheme)this.colorScheme.Clone();

            clone.imgLogo = (Image)this.imgLogo.Clone();
            clone.companyName = (String)this.companyName.Clone();
            clone.reportTitle = (String)this.reportTitle.Clone();
            clone.clientName = (String)this.clientName.Clone();
            clone.markerTableConfig = (MarkerTableConfig)this.markerTableConfig.Clone();
            // Copies the stored field, not the application setting that the TempUnits getter
            // returns.
            clone.tempUnits = this.tempUnits;
            clone.preferredExportPath = this.preferredExportPath;
            clone.reportSavePath = this.reportSavePath;
            // The watermark and title page image are passed by reference, so the clone shares
            // those Image objects with this instance.
            clone.watermark = this.watermark;
            clone.incImageInfoBackgroundTemp = this.incImageInfoBackgroundTemp;
            clone.incImageInfoAverageTemp = this.incImageInfoAverageTemp;
            clone.incImageInfoCalibrationRange = this.incImageInfoCalibrationRange;
            clone.incImageInfoCameraModel = this.incImageInfoCameraModel;
            clone.incImageInfoFileLocation = this.incImageInfoFileLocation;
            clone.incImageInfoImageRange = this.incImageInfoImageRange;
            clone.incImageInfoTime = this.incImageInfoTime;
            clone.incImageInfoLensDescription = this.incImageInfoLensDescription;
            clone.incImageInfoLensSerialNum = this.incImageInfoLensSerialNum;
            clone.incImageInfoManufacturer = this.incImageInfoManufacturer;
            clone.incImageInfoOCAVersion = this.incImageInfoOCAVersion;
            clone.includePaletteImage = this.includePaletteImage;
            // From here on, strings are assigned by reference. Strings cannot change, so the clone
            // and this instance cannot affect each other through them.
            clone.companyContactInfo = this.companyContactInfo;
            clone.reportSubtitle = this.reportSubtitle;
            clone.clientContactInfo = this.clientContactInfo;
            clone.reportSummaryRTF = this.reportSummaryRTF;
            clone.reportSummaryText = this.reportSummaryText;
            clone.pageHeader = this.pageHeader;
            clone.pageFooter = this.pageFooter;
            clone.arePointMarkersDelta = this.arePointMarkersDelta;
            clone.titlePageImage = this.titlePageImage;
            clone.chartType = this.chartType;
            // Summary table handling matches CopyFrom: a clone when possible, otherwise the shared
            // application setting or a new table.
            if (this.reportSummaryTable != null && this.reportSummaryTable is System.ICloneable)
            {
                clone.reportSummaryTable = (this.reportSummaryTable as System.ICloneable).Clone() as ReportSummary;
            }
            else
            {
                if (Settings.Default.ReportSummaryFields != null)
                {
                    clone.reportSummaryTable = Settings.Default.ReportSummaryFields;
                }
                else
                {
                    clone.reportSummaryTable = new ReportSummary();
                }
            }
            return clone;
        }

        #endregion ICloneable Members

        #region ISerializable Members

        /// <summary>
        /// Rebuilds a configuration from stored data. Keys read without try/catch must be present
        /// or deserialization throws; keys wrapped in try/catch may be absent and get the default
        /// shown in the catch.
        /// </summary>
        private ReportConfiguration(SerializationInfo info, StreamingContext context)
        {
            // Field initialisers still run before this body, so colorScheme and reportSummaryTable
            // hold their initial objects until they are replaced below.
            includeRefererenceImage = info.GetBoolean("includeRefererenceImage");
            includeControlImage = info.GetBoolean("includeControlImage");
            includeHistogram = info.GetBoolean("includeHistogram");
            includeImageInfo = info.GetBoolean("includeImageInfo");
            includeAnnotations = info.GetBoolean("includeAnnotations");
            includeTableOfContents = info.GetBoolean("includeTableOfContents");
            includeTitlePage = info.GetBoolean("includeTitlePage");
            includeSummary = info.GetBoolean("includeSummary");
            // A missing key makes GetBoolean throw, so each try/catch lets data written without
            // that key still load.
            try
            {
                includeIRPhotoNoteImage = info.GetBoolean("includeIRPhotoNoteImage");
            }
            catch
            {
                includeIRPhotoNoteImage = false;
            }
            try
            {
                includeInspectionSummary = info.GetBoolean("includeInspectionSummary");
            }
            catch
            {
                includeInspectionSummary = false;
            }

            detailPageBreak = info.GetBoolean("detailPageBreak");
            numberPages = info.GetBoolean("numberPages");
            keepTablesTogether = info.GetBoolean("keepTablesTogether");

            changePrimaryColor = info.GetBoolean("changePrimaryColor");
            changeSecondaryColor = info.GetBoolean("changeSecondaryColor");

            // A stored null comes back as a null image; the Image type is passed so the formatter
            // returns a System.Drawing.Image.
            imgLogo = (System.Drawing.Image)info.GetValue("imgLogo", typeof(System.Drawing.Image));
            // GetObjectData writes these three as empty strings instead of null, so after a round
            // trip through it they load as non-null.
            companyName = info.GetString("companyName");
            reportTitle = info.GetString("reportTitle");
            clientName = info.GetString("clientName");

            // The object read here is the one that IncMarkerTable and the column properties then
            // read and write in place.
            markerTableConfig = (MarkerTableConfig)info.GetValue("markerTableConfig", typeof(MarkerTableConfig));

            // These paths may come back null, since GetObjectData writes them exactly as they are.
            preferredExportPath = info.GetString("preferredExportPath");
            reportSavePath = info.GetString("reportSavePath");
            watermark = (System.Drawing.Image)info.GetValue("watermark", typeof(System.Drawing.Image));
            // Replaces the initial transparent scheme with the stored one.
            colorScheme = (ColorScheme)info.GetValue("colorScheme", typeof(ColorScheme));
            incImageInfoBackgroundTemp = info.GetBoolean("incImageInfoBackgroundTemp");
            incImageInfoEmissivity = info.GetBoolean("incImageInfoEmissivity");
            incImageInfoAverageTemp = info.GetBoolean("incImageInfoAverageTemp");
            incImageInfoCalibrationRange = info.GetBoolean("incImageInfoCalibrationRange");
            incImageInfoCameraModel = info.GetBoolean("incImageInfoCameraModel");
            incImageInfoFileLocation = info.GetBoolean("incImageInfoFileLocation");
            incImageInfoImageRange = info.GetBoolean("incImageInfoImageRange");
            incImageInfoTime = info.GetBoolean("incImageInfoTime");
            incImageInfoCameraSerialNumber = info.GetBoolean("incImageInfoCameraSerialNumber");
            incImageInfoLensDescription = info.GetBoolean("incImageInfoLensDescription");
            incImageInfoLensSerialNum = info.GetBoolean("incImageInfoLensSerialNum");
            incImageInfoManufacturer = info.GetBoolean("incImageInfoManufacturer");
            incImageInfoOCAVersion = info.GetBoolean("incImageInfoOCAVersion");
            incImageInfoDSPVersion = info.GetBoolean("incImageInfoDSPVersion");
            try
            {
                incImageInfoCompass = info.GetBoolean("incImageInfoCompass");
            }
            catch
            {
                incImageInfoCompass = false;
            }
            try
            {
                incImageInfoGPS = info.GetBoolean("incImageInfoGPS");
            }
            catch
            {
                incImageInfoGPS = false;
            }
            try
            {
                incImageInfoAirTemperatureAdjustment = info.GetBoolean("incImageInfoAirTemperatureAdjustment");
            }
            catch
            {
                incImageInfoAirTemperatureAdjustment = false;
            }
            try
            {
                incImageInfoHumidityAdjustment = info.GetBoolean("incImageInfoHumidityAdjustment");
            }
            catch
            {
                incImageInfoHumidityAdjustment = false;
            }
            try
            {
                incImageInfoSeverity = info.GetBoolean("incImageInfoSeverity");
            }
            catch
            {
                incImageInfoSeverity = false;
            }
            try
            {
                incImageInfoSelmetraWirelessDeviceMeasurements = info.GetBoolean("incImageInfoSelmetraWirelessDeviceMeasurements");
            }
            catch
            {
                incImageInfoSelmetraWirelessDeviceMeasurements = false;
            }
            includePaletteImage = info.GetBoolean("includePaletteImage");
            companyContactInfo = info.GetString("companyContactInfo");
            reportSubtitle = info.GetString("reportSubtitle");
            clientContactInfo = info.GetString("clientContactInfo");
            // The RTF and the plain text are read as separate keys, so loaded data can hold one
            // without the other.
            reportSummaryRTF = info.GetString("reportSummaryRTF");
            reportSummaryText = info.GetString("reportSummaryText");
            pageHeader = info.GetString("pageHeader");
            pageFooter = info.GetString("pageFooter");
            arePointMarkersDelta = info.GetBoolean("arePointMarkersDelta");
            titlePageImage = (System.Drawing.Image)info.GetValue("titlePageImage", typeof(System.Drawing.Image));
            // GetObjectData writes null when no chart type is set, so GetInt32 fails and the chart
            // type becomes Line. A stored null therefore reloads as Line, not as no value.
            try
            {
                // The cast from Int32 does not check that the value names a defined ChartTypes
                // member, so any stored number loads.
                chartType = (ChartTypes)info.GetInt32("chartType");
            }
            catch
            {
                chartType = ChartTypes.Line;
            }
            try
            {
                incImageInfoTransmission = info.GetBoolean("incImageInfoTransmission");
            }
            catch
            {
                incImageInfoTransmission = false;
            }
            // A stored null table is replaced with a new ReportSummary. A missing or unreadable
            // entry falls back to the shared application setting object, or a new table when that
            // setting is null.
            try
            {
                this.reportSummaryTable = info.GetValue("reportSummaryTable", typeof(ReportSummary)) as ReportSummary;
                if (this.reportSummaryTable == null)
                {
                    this.reportSummaryTable = new ReportSummary();
                }
            }
            catch
            {
                if (Settings.Default.ReportSummaryFields != null)
                {
                    this.reportSummaryTable = Settings.Default.ReportSummaryFields;
                }
                else
                {
                    this.reportSummaryTable = new ReportSummary();
                }
            }
            // Missing view-state flags default to true, unlike the other optional flags, which
            // default to false.
            try
            {
                useViewStateMainImage = info.GetBoolean("useViewStateMainImage");
            }
            catch
            {
                useViewStateMainImage = true;
            }
            try
            {
                useViewStateVLImage = info.GetBoolean("useViewStateVLImage");
            }
            catch
            {
                useViewStateVLImage = true;
            }
        }

        /// <summary>
        /// Writes every field the deserialization constructor reads, plus tempUnits, which that
        /// constructor never reads back. Key names must match the constructor exactly or values are
        /// lost or loading throws.
        /// </summary>
        void ISerializable.GetObjectData(SerializationInfo info, StreamingContext context)
        {
            // SerializationInfo looks values up by name, so the order of these calls does not have
            // to match the order in which the constructor reads them.
            info.AddValue("includeRefererenceImage", includeRefererenceImage);
            info.AddValue("includeControlImage", includeControlImage);
            info.AddValue("includeHistogram", includeHistogram);
            info.AddValue("includeImageInfo", includeImageInfo);
            info.AddValue("includeAnnotations", includeAnnotations);
            info.AddValue("includeTableOfContents", includeTableOfContents);
            info.AddValue("includeTitlePage", includeTitlePage);
            info.AddValue("includeSummary", includeSummary);
            // Keys that the constructor reads with a fallback are still written here
            // unconditionally, so data saved by this method loads without needing those fallbacks.
            info.AddValue("includeIRPhotoNoteImage", includeIRPhotoNoteImage);
            info.AddValue("includeInspectionSummary", includeInspectionSummary);
            info.AddValue("detailPageBreak", detailPageBreak);
            info.AddValue("numberPages", numberPages);
            info.AddValue("keepTablesTogether", keepTablesTogether);

            info.AddValue("changePrimaryColor", changePrimaryColor);
            info.AddValue("changeSecondaryColor", changeSecondaryColor);
            // Clones of the colour scheme and marker table are stored, so later changes to this
            // instance cannot alter what has been queued for writing.
            info.AddValue("colorScheme", (ColorScheme)this.colorScheme.Clone());

            // Image objects are added as they are and serialized by the formatter. A null image is
            // stored as null and comes back as null.
            info.AddValue("imgLogo", imgLogo);
            // Only these three strings are swapped from null to empty on write; the other strings
            // are written as they are and may be null.
            info.AddValue("companyName",
                companyName == null ? String.Empty : companyName.Clone());
            info.AddValue("reportTitle",
                reportTitle == null ? String.Empty : reportTitle.Clone());
            info.AddValue("clientName",
                clientName == null ? String.Empty : clientName.Clone());

            info.AddValue("markerTableConfig", (MarkerTableConfig)this.markerTableConfig.Clone());

            info.AddValue("tempUnits", this.tempUnits);

            info.AddValue("preferredExportPath", preferredExportPath);
            info.AddValue("reportSavePath", reportSavePath);
            info.AddValue("watermark", watermark);
            info.AddValue("incImageInfoBackgroundTemp", incImageInfoBackgroundTemp);
            info.AddValue("incImageInfoEmissivity", incImageInfoEmissivity);
            info.AddValue("incImageInfoAverageTemp", incImageInfoAverageTemp);
            info.AddValue("incImageInfoCalibrationRange", incImageInfoCalibrationRange);
            info.AddValue("incImageInfoCameraModel", incImageInfoCameraModel);
            info.AddValue("incImageInfoFileLocation", incImageInfoFileLocation);
            info.AddValue("incImageInfoImageRange", incImageInfoImageRange);
            info.AddValue("incImageInfoTime", incImageInfoTime);
            info.AddValue("incImageInfoLensDescription", incImageInfoLensDescription);
            info.AddValue("incImageInfoLensSerialNum", incImageInfoLensSerialNum);
            info.AddValue("incImageInfoManufacturer", incImageInfoManufacturer);
            info.AddValue("incImageInfoOCAVersion", incImageInfoOCAVersion);
            info.AddValue("incImageInfoCameraSerialNumber", incImageInfoCameraSerialNumber);
            info.AddValue("incImageInfoDSPVersion", incImageInfoDSPVersion);
            info.AddValue("incImageInfoCompass", incImageInfoCompass);
            info.AddValue("incImageInfoGPS", incImageInfoGPS);
            info.AddValue("incImageInfoAirTemperatureAdjustment", incImageInfoAirTemperatureAdjustment);
            info.AddValue("incImageInfoHumidityAdjustment", incImageInfoHumidityAdjustment);
            info.AddValue("incImageInfoSelmetraWirelessDeviceMeasurements", incImageInfoSelmetraWirelessDeviceMeasurements);
            info.AddValue("incImageInfoSeverity", incImageInfoSeverity);
            info.AddValue("includePaletteImage", includePaletteImage);
            info.AddValue("companyContactInfo", this.companyContactInfo);
            info.AddValue("reportSubtitle", this.reportSubtitle);
            info.AddValue("clientContactInfo", this.clientContactInfo);
            info.AddValue("reportSummaryRTF", this.reportSummaryRTF);
            info.AddValue("reportSummaryText", this.reportSummaryText);
            info.AddValue("pageHeader", this.pageHeader);
            info.AddValue("pageFooter", this.pageFooter);
            info.AddValue("arePointMarkersDelta", this.arePointMarkersDelta);
            info.AddValue("titlePageImage", this.titlePageImage);
            // A missing chart type is written as null, which the constructor reads back as Line.
            if (!this.chartType.HasValue)
            {
                info.AddValue("chartType", null);
            }
            else
            {
                // The enum is stored as its Int32 value, which matches the GetInt32 call used on
                // load.
                info.AddValue("chartType", (Int32)this.chartType.Value);
            }
            info.AddValue("incImageInfoTransmission", incImageInfoTransmission);
            // The table object itself is added. When it is the shared application setting, that
            // object's current contents are what get written.
            info.AddValue("reportSummaryTable", this.reportSummaryTable);

            info.AddValue("useViewStateMainImage", useViewStateMainImage);
            info.AddValue("useViewStateVLImage", useViewStateVLImage);
        }

        #endregion ISerializable Members
    }
}
