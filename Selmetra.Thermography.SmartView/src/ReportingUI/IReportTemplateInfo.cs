/*
 * Describes a report template: its thumbnail, names, description, a Hashtable of report elements,
 * four fonts and two colors. Text is its only read-only member.
 */
using System.Collections;
using System.Drawing;

namespace Selmetra.Thermography.SmartView.ReportingUI
{
	public interface IReportTemplateInfo
	{
		Image ThumbNail { get; set; }
		string Name { get; set; }
		string Text { get ; }
		string LocalizedName { get; set; }
		string Description { get; set; }

		Hashtable ReportElements { get; set; }
		
		Font Normal { get; set; }
		Font Heading1 { get; set; }
		Font Heading2 { get; set; }
		Font Heading3 { get; set; }

		Color Primary { get; set; }
		Color Secondary { get; set; }
	}
}
