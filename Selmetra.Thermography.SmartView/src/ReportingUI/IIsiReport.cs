/*
 * Declares a report's configuration, image data set and current batch number as settable
 * properties.
 */
namespace Selmetra.Thermography.SmartView.ReportingUI
{
	public interface IIsiReport
	{
		IReportConfig ReportConfig { get; set; }
		ReportImages ReportDataSet { get; set; }
		int BatchBeingProcessed { get; set; }
	}
}
