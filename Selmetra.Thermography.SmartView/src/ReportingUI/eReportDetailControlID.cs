/*
 * Defines two enums: which property of a report control is addressed (text, enabled state,
 * visibility or image), and identifiers for the individual controls in a report's detail section.
 */
namespace Selmetra.Thermography.SmartView.ReportingUI
{
	public enum eReportControlField
	{
		Text,
		Enabled,
		Visible,
		Image
	}
	public enum eReportDetailControlID
	{
		MainImagePalette,
		MainImageDescription,

		VLImagePic,
		VLImageLabel,
		VLImageDescription,

		IRImagePic,
		IRImagePalette,
		IRImageLabel,
		IRImageTimeStamp,
		IRImageDescription,

		HistogramPic,
		HistogramLabel,

		/// <summary>
		/// After the section label, each image-data row has a Label member followed by its Value
		/// member.
		/// </summary>
		ImageDataSectionLabel,
		BackgroundTempLabel,
		BackgroundTempValue,
		AverageTempLabel,
		AverageTempValue,
		CalibrationRangeLabel,
		CalibrationRangeValue,
		CameraModelLabel,
		CameraModelValue,
		FileLocationLabel,
		FileLocationValue,
		ImageRangeLabel,
		ImageRangeValue,
		ImageTimeLabel,
		ImageTimeValue,
		LensDescriptionLabel,
		LensDescriptionValue,
		LensSerialNumLabel,
		LensSerialNumValue,
		ManufacturerLabel,
		ManufacturerValue,
		OCAVersionLabel,
		OCAVersionValue,

		AnnotationSectionLabel,
		MarkerSectionLabel,
		Marker2DLabel,
		MarkerLabelColumn,
		MarkerAverageColumn,
		MarkerMinColumn,
		MarkerMaxColumn,
		MarkerEmissivityColumn,
		MarkerBackgroundTempColumn,
		MarkerSigmaColumn,
		MarkerAnnotation,
		MarkerSubReport,

		/// <summary>
		/// Point marker rows carry both an absolute and a delta temperature member.
		/// </summary>
		PointMarkerLabel,
		PointMarkerTemp,
		PointMarkerDeltaTemp,
		PointMarkerEmissivity,
		PointMarkerBackgroundTemp,
		PointMarkerAnnotation,

		/// <summary>
		/// The three sub-report identifiers, for point markers, annotations and image information.
		/// </summary>
		PointMarkerSubReport,
		AnnotationSubReport,
		ImageInfoSubReport
	}
}
