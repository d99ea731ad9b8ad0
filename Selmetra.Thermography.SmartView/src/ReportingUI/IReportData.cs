/*
 * Exposes a report's client name, title, custom field values and per-field hint strings, to which
 * new hints can be added.
 */
namespace Selmetra.Thermography.SmartView.ReportingUI
{
	public interface IReportData
	{
		string ClientName { get; }
		string ReportTitle { get; }
		string GetCustomFieldValue(string fieldName);
		string[] GetFieldHints(string fieldName);
		void AddFieldHint( string fieldName, string newHint );
	}
}
