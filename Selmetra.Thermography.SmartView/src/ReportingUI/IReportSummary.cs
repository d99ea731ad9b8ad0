/*
 * Exposes a field list and string dictionaries named Summarys, Includes and Included, with Add
 * taking include, field and summary strings, and Clear.
 */
using System.Collections.Generic;

namespace Selmetra.Thermography.SmartView.ReportingUI
{
	public interface IReportSummary
	{
		List <string> Fields{ get; }
		Dictionary <string,string> Summarys{ get; }
		Dictionary <string,string> Includes { get; }
		void Add(string include, string field, string summary);
		void Clear();
		Dictionary<string,string> Included{ get; }

    }
}
