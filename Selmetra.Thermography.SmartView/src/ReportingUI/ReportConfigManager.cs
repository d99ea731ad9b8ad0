/*
 * Keeps named report configurations in a Hashtable and builds new ones on demand, either from the
 * user's settings alone or from those settings overlaid with a report template's element rules,
 * colors and fonts. Callers normally call CreateIfMissing before reading a name through the
 * indexer, because the indexer returns null for a name that has not been created. For
 * serialization, each stored config is written under its name and read back into the table under
 * the same name. MarkerTableConfig and ColorScheme are small value types with field-by-field
 * equality and cloning.
 */
using System;
using Selmetra.Thermography.SmartView.Properties;
using System.Collections;
using System.Drawing;
using System.Runtime.Serialization;
using Selmetra.Thermography.SmartView.Interfaces;

namespace Selmetra.Thermography.SmartView.ReportingUI
{
	[Serializable]
	public class ReportConfigManager : ISerializable, IReportConfigManager
	{
		/// <summary>
		/// Only units and folders are seeded from Settings.Default; every other property keeps
		/// whatever the ReportConfiguration constructor gives it.
		/// </summary>
		public static IReportConfig CreateReportConfig()
		{
			IReportConfig rc = new ReportConfiguration();
			rc.TempUnits = Settings.Default.TemperatureUnit;
			rc.DistanceUnits = Settings.Default.MeasurementSystem;
			rc.ReportSavePath = Settings.Default.ReportFolder;
			rc.PreferredExportPath = Settings.Default.ReportExportFolder;
			return rc;
		}
		
		/// <summary>
		/// The order matters: settings are applied first, then the template overrides inclusion
		/// flags, colors and fonts.
		/// </summary>
		private static IReportConfig CreateReportConfig( IReportTemplateInfo template )
		{
			IReportConfig rc = CreateReportConfig();

			//copy settings based on Template
			Hashtable reportElements = template.ReportElements;
			// Every enum value is looked up, not just the keys present, so the template table must
			// hold an entry for each ReportElements value; casting a missing (null) entry to
			// ReportInclusion throws.
			foreach( ReportElements key in Enum.GetValues( typeof(ReportElements) ) )
			{
				ReportInclusion ri = (ReportInclusion)reportElements[key];

				UpdateReportConfig( rc, key, ri );
			}

			//copy color settings from Template
			rc.PrimaryColor = template.Primary;
			rc.SecondaryColor = template.Secondary;

			//copy font settings from Template
			rc.NormalFontStyle = template.Normal;
			rc.Heading1 = template.Heading1;
			rc.Heading2 = template.Heading2;
			rc.Heading3 = template.Heading3;		

			return rc;
		}

		/// <summary>
		/// Derives two flags from the inclusion: Always or OptionalDefaultYes gives trueIfAlways =
		/// true and falseIfNever = true, Never gives both false, and any other value gives
		/// trueIfAlways = false and falseIfNever = true. Top-level elements use trueIfAlways, while
		/// their sub-fields use falseIfNever.
		/// </summary>
		private static void UpdateReportConfig( IReportConfig reportConfig, ReportElements element, ReportInclusion inclusion )
		{
			bool falseIfNever = ! (inclusion == ReportInclusion.Never);
			bool trueIfAlways = inclusion == ReportInclusion.Always || inclusion == ReportInclusion.OptionalDefaultYes;

			switch (element)
			{
				case ReportElements.MainImage:
					reportConfig.UseViewStateMainImage = trueIfAlways;
					break;
				case ReportElements.AnnotationTable:
					reportConfig.IncAnnotationTable = trueIfAlways;
					break;
				case ReportElements.ConfigurableColors:
					reportConfig.ChangePrimaryColor = trueIfAlways;
					reportConfig.ChangeSecondaryColor = trueIfAlways;
					break;
				case ReportElements.ConfigurableFonts:
					reportConfig.ChangeNormalFontStyle = trueIfAlways;
					reportConfig.ChangeHeading1 = trueIfAlways;
					reportConfig.ChangeHeading2 = trueIfAlways;
					reportConfig.ChangeHeading3 = trueIfAlways;
					break;
				case ReportElements.Histogram:
					reportConfig.IncHistogram = trueIfAlways;
					break;
				case ReportElements.ImageInfoTable:
					reportConfig.IncImageInfo = trueIfAlways;
					// The individual info fields stay selected unless the table is Never, so they
					// are already on if the user later switches the table on.
					reportConfig.IncImageInfoAverageTemp = falseIfNever;
					reportConfig.IncImageInfoBackgroundTemp = falseIfNever;
					reportConfig.IncImageInfoCalibrationRange = falseIfNever;
					reportConfig.IncImageInfoCameraModel = falseIfNever;
					reportConfig.IncImageInfoCameraSerialNumber = falseIfNever;
					reportConfig.IncImageInfoDSPVersion = falseIfNever;
					reportConfig.IncImageInfoEmissivity = falseIfNever;
					reportConfig.IncImageInfoFileLocation = falseIfNever;
					reportConfig.IncImageInfoImageRange = falseIfNever;
					reportConfig.IncImageInfoLensDescription = falseIfNever;
					reportConfig.IncImageInfoLensSerialNum = falseIfNever;
					reportConfig.IncImageInfoManufacturer = falseIfNever;
					reportConfig.IncImageInfoOCAVersion = falseIfNever;
					reportConfig.IncImageInfoTime = falseIfNever;
					break;
				case ReportElements.ImagePalette:
					reportConfig.IncImagePalette = trueIfAlways;
					break;
				case ReportElements.IRReferenceImage:
					reportConfig.IncIRReferenceImage = trueIfAlways;
					break;
				case ReportElements.IRPhotoNotes:
					reportConfig.IncIRPhotoNoteImage = trueIfAlways;
					break;
				case ReportElements.InspectionSummary:
					reportConfig.IncInspectionSummary = trueIfAlways;
					break;
				case ReportElements.MarkerTable:
					reportConfig.IncMarkerTable = trueIfAlways;
					// The columns follow the same rule as the image info fields: they are cleared
					// only when the marker table is Never.
					reportConfig.IncMaxTempColumn = falseIfNever;
					reportConfig.IncMinTempColumn = falseIfNever;
					reportConfig.IncSigmaColumn = falseIfNever;
					reportConfig.IncAverageTempColumn = falseIfNever;
					reportConfig.IncEmissivityColumn = falseIfNever;
					break;
				case ReportElements.PageNumbers:
					reportConfig.NumberPages = trueIfAlways;
					break;
				case ReportElements.KeepTablesTogether:
					reportConfig.KeepTablesTogether = trueIfAlways;
					break;
				case ReportElements.SeparatePagePerImage:
					reportConfig.DetailPageBreak = trueIfAlways;
					break;
				case ReportElements.TableOfContents:
					reportConfig.IncTableOfContents = trueIfAlways;
					break;
				case ReportElements.TitlePage:
					reportConfig.IncTitlePage = trueIfAlways;
					break;
				case ReportElements.VLReferenceImage:
					reportConfig.IncVLReferenceImage = trueIfAlways;
					break;
				default:
					// the template data model has fields that are not directly exposed in the settings screen;
					// these elements are PointMarkerTable ReportTitle ReportSubtitle TitlePageImage CompanyName CompanyAddress ClientName ClientAddress FooterRTF Logo PageHeader PageFooter DateOnPage
					break;
			}
		}
		

		#region Dictionary of ReportConfigs
		/// <summary>
		/// Maps a config name to its IReportConfig; a missing name reads as null.
		/// </summary>
		private Hashtable configTable = new Hashtable();
		
		public ReportConfigManager()
		{
			
		}

		/// <summary>
		/// The getter returns null for an unknown name, and the setter adds or replaces. Storing
		/// null leaves an entry that CreateIfMissing treats as absent.
		/// </summary>
		IReportConfig IReportConfigManager.this[string reportConfigName]
		{
			get
			{
				return (IReportConfig)configTable[reportConfigName];
			}
			set
			{
				configTable[reportConfigName] = value;
			}
		}

		/// <summary>
		/// Builds a config only when the name is absent or null, so an existing config and its user
		/// edits survive repeated calls.
		/// </summary>
		void IReportConfigManager.CreateIfMissing( string reportConfigName )
		{
			if (configTable[reportConfigName] == null)
				configTable[reportConfigName] = CreateReportConfig();
		}

		/// <summary>
		/// The template is applied only on first creation; once the name exists, a different
		/// template passed later has no effect.
		/// </summary>
		void IReportConfigManager.CreateIfMissing( string reportConfigName, IReportTemplateInfo template )
		{
			if (configTable[reportConfigName] == null)
				configTable[reportConfigName] = CreateReportConfig( template );
		}

		void IReportConfigManager.ClearAllConfigs()
		{
			configTable.Clear();
		}
		#endregion

		#region ISerializable Members

		/// <summary>
		/// Rebuilds the table from the pairs written by GetObjectData, with each entry name
		/// becoming a config name. Names are unique because SerializationInfo rejects duplicate
		/// names when adding.
		/// </summary>
		private ReportConfigManager( SerializationInfo info, StreamingContext context )
		{
			SerializationInfoEnumerator enumerator = info.GetEnumerator();
			while (enumerator.MoveNext())
			{
				SerializationEntry entry = enumerator.Current;
				this.configTable.Add( entry.Name, entry.Value );
			}
		}

		/// <summary>
		/// The foreach casts every key to string, so only string config names can be serialized.
		/// </summary>
		void System.Runtime.Serialization.ISerializable.GetObjectData( SerializationInfo info, StreamingContext context )
		{
			foreach(string key in configTable.Keys)
				info.AddValue(key,configTable[key]);
		}

		#endregion
	}


	[Serializable]
	public struct MarkerTableConfig : ICloneable, ISerializable
	{
		/// <summary>
		/// Hashing one flag stays consistent with ==, because values equal under == share that
		/// flag; many unequal values will collide.
		/// </summary>
		public override int GetHashCode()
		{
			return includeSigmaColumn.GetHashCode();
		}

		/// <summary>
		/// All seven flags must match for two configs to be equal.
		/// </summary>
		public static bool operator == (MarkerTableConfig x, MarkerTableConfig y)
		{
			if (x.includeMarkerDataTable == y.includeMarkerDataTable
				&& x.includeAverageTempColumn == y.includeAverageTempColumn 
				&& x.includeMaxTempColumn == y.includeMaxTempColumn 
				&& x.includeEmissivityColumn == y.includeEmissivityColumn 
				&& x.includeBackgroundTemperatureColumn == y.includeBackgroundTemperatureColumn 
				&& x.includeMinTempColumn == y.includeMinTempColumn 
				&& x.includeSigmaColumn == y.includeSigmaColumn)
			{
				return true;
			}
			else
			{
				return false;
			}
		}
		
		public static bool operator != (MarkerTableConfig x, MarkerTableConfig y)
		{
			return !(x == y);
		}

		/// <summary>
		/// Returns false for null or any other type, since the type test fails before the cast.
		/// </summary>
		public override bool Equals(object obj)
		{
			return (obj is MarkerTableConfig) && this == (MarkerTableConfig)obj;
		}

		public bool includeMarkerDataTable;
		public bool includeAverageTempColumn;
		public bool includeMaxTempColumn;
		public bool includeMinTempColumn;
		public bool includeEmissivityColumn;
		public bool includeBackgroundTemperatureColumn;
		public bool includeSigmaColumn;

		/// <summary>
		/// Returns a boxed copy; all fields are bools, so the copy shares no state with the
		/// original.
		/// </summary>
		public object Clone()
		{
			return this.MemberwiseClone();
		}

		#region ISerializable Members

		/// <summary>
		/// Each GetBoolean throws if its name is missing, so these names must match the ones
		/// written in GetObjectData.
		/// </summary>
		private MarkerTableConfig( SerializationInfo info, StreamingContext context )
		{
			this.includeMarkerDataTable = info.GetBoolean("includeMarkerDataTable");
			this.includeAverageTempColumn = info.GetBoolean("includeAverageTempColumn");
			this.includeMaxTempColumn = info.GetBoolean("includeMaxTempColumn");
			this.includeMinTempColumn = info.GetBoolean("includeMinTempColumn");
			this.includeEmissivityColumn = info.GetBoolean("includeEmissivityColumn");
			this.includeBackgroundTemperatureColumn = info.GetBoolean("includeBackgroundTemperatureColumn");
			this.includeSigmaColumn = info.GetBoolean("includeSigmaColumn");
		}

		/// <summary>
		/// Writes every flag under its field name so the private constructor above can read them
		/// back one by one.
		/// </summary>
		void System.Runtime.Serialization.ISerializable.GetObjectData( SerializationInfo info,
			StreamingContext context )
		{
			info.AddValue("includeMarkerDataTable", this.includeMarkerDataTable);
			info.AddValue("includeAverageTempColumn", this.includeAverageTempColumn);
			info.AddValue("includeMaxTempColumn", this.includeMaxTempColumn);
			info.AddValue("includeMinTempColumn", this.includeMinTempColumn);
			info.AddValue("includeEmissivityColumn", this.includeEmissivityColumn);
			info.AddValue("includeBackgroundTemperatureColumn", this.includeBackgroundTemperatureColumn);
			info.AddValue("includeSigmaColumn", this.includeSigmaColumn);
		}

		#endregion
	}

	/// <summary>
	/// Without ISerializable, this struct is serialized by its two Color fields.
	/// </summary>
	[Serializable]
	public struct ColorScheme : ICloneable
	{
		public ColorScheme( System.Drawing.Color primary, System.Drawing.Color secondary )
		{
			cPrimary = primary;
			cSecondary = secondary;
		}

		public override int GetHashCode()
		{
			// XOR of both color hashes, so swapping primary and secondary gives the same hash even
			// though the schemes are not equal.
			return cPrimary.GetHashCode() ^ cSecondary.GetHashCode();
		}

		/// <summary>
		/// Color's == also compares name and known-color state, so Color.Red and
		/// Color.FromArgb(255, 0, 0) make unequal schemes.
		/// </summary>
		public static bool operator == (ColorScheme x, ColorScheme y)
		{
			return x.cPrimary == y.cPrimary && x.cSecondary == y.cSecondary;
		}

		public static bool operator != (ColorScheme x, ColorScheme y)
		{
			return !(x == y);
		}

		public override bool Equals(object obj)
		{
			return (obj is ColorScheme) && this == (ColorScheme)obj;
		}

		public Color cPrimary;
		public Color cSecondary;

		/// <summary>
		/// Returns the struct boxed as object; callers must unbox it to get a ColorScheme value.
		/// </summary>
		public object Clone()
		{
			return this.MemberwiseClone();
		}
	}
}
