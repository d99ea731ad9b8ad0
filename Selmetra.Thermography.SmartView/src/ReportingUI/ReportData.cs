/*
 * Keeps a table that maps field names to arrays of hint strings, seeded in the constructor for
 * four fields. A field's value is its first hint. New hints are added to the end, so adding one
 * never changes that value.
 */
using System.Windows;
using System.Windows.Controls;

namespace Selmetra.Thermography.SmartView.ReportingUI
{
	/// <summary>
	/// Serves as the CustomData object for us. It is currently hardcoded.
	/// </summary>
	public class ReportData : IReportData
	{
		public string ClientName
		{
			get
			{
				return GetCustomFieldValue("Client Name");
			}
		}

		public string ReportTitle
		{
			get
			{
				return GetCustomFieldValue("Report Title");
			}
		}	

		private System.Collections.Hashtable promptHints = new System.Collections.Hashtable();

		public ReportData()
		{
			promptHints = new System.Collections.Hashtable();
			promptHints.Add("Client Name", new string[] { "IBM", "HP", "The Leftorium", "University of Minnesota Athletics" });
			promptHints.Add("Report Title", new string[] { "Kessel to Gophers", "Hell Freezes Over", "asdlf" });
			promptHints.Add("DogName", new string[] {"Snoopy", "Max", "Spot"} );
			promptHints.Add("DogOwnerName", new string[] {"Charlie Brown", "Jimbo", "Spartacus" } );
		}

		public string GetCustomFieldValue(string fieldName)
		{
			// A name with no entry gets a null array here, so reading element 0 throws.
			return GetFieldHints(fieldName)[0];
		}

		public string[] GetFieldHints(string fieldName)
		{
			// The Hashtable indexer gives null for any name that was never seeded.
			return (string[]) promptHints[fieldName];
		}

		public void AddFieldHint(string fieldName, string newHint)
		{
			string[] oldHints = (string[]) promptHints[fieldName];
			// The hints are copied into an array one slot longer, with the new hint placed last.
			string[] newHints = new string[oldHints.Length + 1];
			for ( int pos = 0; pos < oldHints.Length; pos ++)
			{
				newHints[pos] = oldHints[pos];
			}

			newHints[newHints.Length - 1] = newHint;
			promptHints[fieldName] = newHints;
		}
	}
}
