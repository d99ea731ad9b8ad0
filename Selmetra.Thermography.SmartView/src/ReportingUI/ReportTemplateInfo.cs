using System.Collections;

using System.Drawing;


namespace Selmetra.Thermography.SmartView.ReportingUI
{
	/// <summary>
	/// Holds the look of one report template: thumbnail, names, description, fonts and primary and
	/// secondary colours. Every property stores and returns its field unchanged, with no checks.
	/// </summary>
	public class ReportTemplateInfo : IReportTemplateInfo
	{
		Image thumbNail;
		string name = null;
		string localizedName = null;
		string description = null;
		Hashtable reportElements;

		/// <summary>
		/// The style for normal text
		/// </summary>
		Font normal = null;
		
		/// <summary>
		/// The style for a heading
		/// </summary>
		Font heading1 = null;

		/// <summary>
		/// The style for a heading
		/// </summary>
		Font heading2 = null;

		/// <summary>
		/// The style for a heading
		/// </summary>
		Font heading3 = null;



		/// <summary>
		/// Gets or sets the thumb nail image used by the control.
		/// </summary>
		public Image ThumbNail
		{
			set
			{
				this.thumbNail = value;
			}
			get
			{
				return thumbNail;
			}
		}
		public string Name
		{
			set
			{
				this.name = value;
			}
			get
			{
				return name;
			}
		}

		/// <summary>
		/// Text always returns Name and has no setter, so set Name to change it.
		/// </summary>
		public string Text 
		{
			get 
			{
				return this.Name;
			}
		}

		/// <summary>
		/// LocalizedName is kept separately and changes neither Name nor Text.
		/// </summary>
		public string LocalizedName 
		{
			get 
			{
				return this.localizedName;
			}
			set 
			{
				this.localizedName = value;
			}
		}

		public string Description
		{
			set
			{
				this.description = value;
			}
			get
			{
				return description;
			}
		}

		/// <summary>
		/// The same hashtable instance is handed out and stored, so every holder sees changes made
		/// through any of them.
		/// </summary>
		public Hashtable ReportElements
		{
			get
			{
				return reportElements;
			}
			set
			{
				reportElements = value;
			}
		}

		public Font Normal
		{
			get
			{
				return normal;
			}
			set
			{
				normal = value;
			}
		}

		public Font Heading1
		{
			get
			{
				return heading1;
			}
			set
			{
				heading1 = value;
			}
		}

		public Font Heading2
		{
			get
			{
				return heading2;
			}
			set
			{
				heading2 = value;
			}
		}

		public Font Heading3
		{
			get
			{
				return heading3;
			}
			set
			{
				heading3 = value;
			}
		}

		/// <summary>
		/// Colours start as Color.Empty until set, while the fonts start as null.
		/// </summary>
		Color primary;
		Color secondary;
		public Color Primary
		{
			get
			{
				return primary;
			}
			set
			{
				primary = value;
			}
		}
		public Color Secondary
		{
			get
			{
				return secondary;
			}
			set
			{
				secondary = value;
			}
		}
		

	}
}
