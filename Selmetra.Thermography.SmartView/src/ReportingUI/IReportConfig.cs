/*
 * Declares the full set of report settings as read-write properties: paths, text fields, images,
 * fonts, colors and units. Many boolean switches choose which sections, image details and table
 * columns a report shows. CopyFrom and CompareTo act on whole configurations.
 */
using System.Data;
using System.Drawing;
using System.Collections.Generic;

using Selmetra.Thermography.IRAccess;

namespace Selmetra.Thermography.SmartView.ReportingUI
{
	public interface IReportConfig
	{
		/// <summary>
		/// CopyFrom takes another configuration of the same interface, while CompareTo accepts any
		/// object and returns only a bool, not an ordering.
		/// </summary>
		void CopyFrom(IReportConfig sourceConfig);
		bool CompareTo(object obj);
		string PreferredExportPath { get; set; }
		string ReportSavePath { get; set; }

		Image Watermark { get; set; }

		/// <summary>
		/// Per-field switches for the image information section; the interface itself sets no link
		/// between these and IncImageInfo.
		/// </summary>
		bool IncImageInfoBackgroundTemp { get; set; }
		bool IncImageInfoTransmission { get; set; }
		bool IncImageInfoAverageTemp { get; set; }
		bool IncImageInfoCalibrationRange { get; set; }
		bool IncImageInfoCameraModel { get; set; }
		bool IncImageInfoFileLocation { get; set; }
		bool IncImageInfoImageRange { get; set; }
		bool IncImageInfoTime { get; set; }
		bool IncImageInfoLensDescription { get; set; }
		bool IncImageInfoLensSerialNum { get; set; }
		bool IncImageInfoManufacturer { get; set; }
		bool IncImageInfoOCAVersion { get; set; }
		bool IncImageInfoDSPVersion { get; set; }
		bool IncImageInfoCompass { get; set; }
		bool IncImageInfoGPS { get; set; }
		bool IncImageInfoAirTemperatureAdjustment { get; set; }
		bool IncImageInfoHumidityAdjustment { get; set; }
		bool IncImageInfoSelmetraWirelessDeviceMeasurements { get; set; }
		bool IncImageInfoSeverity { get; set; }
		bool IncImageInfoEmissivity { get; set; }
		bool IncImageInfoCameraSerialNumber { get; set; }

		bool UseViewStateMainImage { get; set; }
		bool UseViewStateVLImage { get; set; }
		bool UseViewStateIRReferenceImage { get; set; }

		bool IncImagePalette { get; set; }
		bool IncIRReferenceImage { get; set; }
		bool IncVLReferenceImage { get; set; }
		bool IncIRPhotoNoteImage { get; set; }
		bool IncInspectionSummary { get; set; }
		bool IncHistogram { get; set; }
		bool IncImageInfo { get; set; }
		bool IncAnnotationTable { get; set; }
		bool IncTableOfContents { get; set; }
		bool IncTitlePage { get; set; }
		bool IncReportSummary { get; set; }
		bool DetailPageBreak { get; set; }
		bool NumberPages { get; set; }
		bool KeepTablesTogether { get; set; }

		/// <summary>
		/// Color and font settings come in pairs: a Change* flag beside the value with the matching
		/// name.
		/// </summary>
		bool ChangePrimaryColor { get; set; }
		Color PrimaryColor { get; set; }
		bool ChangeSecondaryColor { get; set; }
		Color SecondaryColor { get; set; }

		Image Logo { get; set; }
		string CompanyName { get; set; }
		string CompanyContactInfo { get; set; }
		string ReportTitle { get; set; }
		string ReportSubtitle { get; set; }
		string ClientName { get; set; }
		string ClientContactInfo { get; set; }

		bool ChangeHeading1 { get; set; }
		Font Heading1 { get; set; }
		bool ChangeHeading2 { get; set; }
		Font Heading2 { get; set; }
		bool ChangeHeading3 { get; set; }
		Font Heading3 { get; set; }
		bool ChangeNormalFontStyle { get; set; }
		Font NormalFontStyle { get; set; }
		/// <summary>
		/// Switches for the marker table and for its temperature, emissivity, background and sigma
		/// columns.
		/// </summary>
		bool IncMarkerTable { get; set; }
		bool IncAverageTempColumn { get; set; }
		bool IncMaxTempColumn { get; set; }
		bool IncMinTempColumn { get; set; }
		bool IncEmissivityColumn { get; set; }
		bool IncBackgroundTemperatureColumn { get; set; }
		bool IncSigmaColumn { get; set; }
		TemperatureUnit TempUnits { get; set; }
		MeasurementUnitSystem DistanceUnits { get; set; }

		/// <summary>
		/// The report summary is held both as RTF and as plain text, and each can be set on its
		/// own.
		/// </summary>
		string ReportSummaryRTF { get; set; }
		string ReportSummaryText { get; set; }
		string PageHeader { get; set; }
		string PageFooter { get; set; }

		bool ArePointMarkersDelta { get; set; }

		Image TitlePageImage { get; set; }

		/// <summary>
		/// SummaryFields is a settable list of name/value pairs; SummaryFieldsTable has only a
		/// getter, so this interface can't replace it.
		/// </summary>
		List<NameValuePair> SummaryFields{ get; set; }
		DataTable SummaryFieldsTable { get; }

		/// <summary>
		/// Nullable, so a configuration can hold no chart type at all.
		/// </summary>
		Selmetra.Thermography.SmartView.Components.ProfileCtrl.ChartTypes? ChartType{ get; set; }

		IReportSummary ReportSummaryTable { get; set; }
	}
}
