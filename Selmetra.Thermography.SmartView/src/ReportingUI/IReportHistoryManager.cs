/*
 * Declares read-only access to history collections for report inputs: colors, watermark, logo and
 * title page images, and the text fields for titles, company, client, summary, header and footer.
 * Each is a typed IHistory, except the summary field histories, which are held in an untyped
 * Hashtable.
 */
using System.Collections;
using System.Drawing;

using Selmetra.Thermography.IRAccess;
using Selmetra.Thermography.SmartView.Components;


namespace Selmetra.Thermography.SmartView.ReportingUI
{
	public interface IReportHistoryManager
	{
		IHistory<Color> ColorHistory { get; }
		IHistory<Image> WatermarkHistory { get; }
		IHistory<Image> LogoHistory { get; }
		IHistory<Image> TitlePageImageHistory { get; }
		IHistory<string> ReportTitleHistory { get; }
		IHistory<string> ReportSubtitleHistory { get; }
		IHistory<string> CompanyNameHistory { get; }
		IHistory<string> CompanyContactInfoHistory { get; }
		IHistory<string> ClientNameHistory { get; }
		IHistory<string> ClientContactInfoHistory { get; }
		IHistory<string> ReportSummaryHistory { get; }
		IHistory<string> PageHeaderHistory { get; }
		IHistory<string> PageFooterHistory { get; }
		Hashtable ReportSummaryFieldHistories { get; }
	}
	
}
