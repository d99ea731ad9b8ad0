namespace Selmetra.Thermography.SmartView.ReportingUI
{
	/// <summary>
	/// Members are numbered implicitly, so inserting one shifts the values of every member after
	/// it.
	/// </summary>
	public enum ReportElements
	{
		TableOfContents,
		MarkerTable,
		AnnotationTable,
		ImageInfoTable,
		MainImage,
		IRReferenceImage,
		IRPhotoNotes,
		InspectionSummary,
		VLReferenceImage,
		Histogram,
		PointMarkerTable,
		TitlePage,
		ReportTitle,
		ReportSubtitle,
		TitlePageImage,
		CompanyName,
		CompanyAddress,
		ClientName,
		ClientAddress,
		PageNumbers,
		KeepTablesTogether,
		SeparatePagePerImage,
		ConfigurableColors,
		ConfigurableFonts,
		FooterRTF,
		Logo,
		PageHeader,
		PageFooter,
		DateOnPage,
		ImagePalette,
		ReportSummary,
		Watermark
	}

	/// <summary>
	/// Only the two Optional values leave the choice to the user.
	/// </summary>
	public enum ReportInclusion
	{
		// Included regardless
		Always,

		// Hide it
		Never,

		// Include by default, but let the user change it 
		OptionalDefaultYes,

		// Hide by default, but let the user change it 
		OptionalDefaultNo
	}
}
