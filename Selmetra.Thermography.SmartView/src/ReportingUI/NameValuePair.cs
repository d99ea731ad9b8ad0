/*
 * A serializable value type holding one name string and one value string.
 */
using System;

namespace Selmetra.Thermography.SmartView.ReportingUI
{
	[Serializable]
	public struct NameValuePair
	{
		public string Name;
		public string Value;
	}
}
