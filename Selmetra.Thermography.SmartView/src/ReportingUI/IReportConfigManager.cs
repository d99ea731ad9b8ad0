/*
 * Declares a store of report configurations indexed by name, with creation of missing entries,
 * optionally from a template, and clearing of all entries.
 */
using Selmetra.Thermography.IRAccess;

namespace Selmetra.Thermography.SmartView.ReportingUI
{
	public interface IReportConfigManager
	{
		IReportConfig this[string reportConfigName] { get ; set ; }
		void CreateIfMissing( string reportConfigName );
		void CreateIfMissing( string reportConfigName, IReportTemplateInfo template );
		void ClearAllConfigs();
	}
}
