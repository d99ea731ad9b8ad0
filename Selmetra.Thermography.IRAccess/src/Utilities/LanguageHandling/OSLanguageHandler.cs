using System;
using System.Collections.Generic;
using System.Text;
using System.Runtime.Serialization;
using System.Threading;
using System.Globalization;

namespace Selmetra.Thermography.IRAccess.Utilities.LanguageHandling
{
    [Serializable]
	public class OSLanguageHandler:ISerializable
	{
		/// <summary>
		/// Serves as the fallback language: culture en-US with UI culture en.
		/// </summary>
		private static OSLanguageHandler defaultLanguage = new OSLanguageHandler( "en-US", "en" );

		private static List<OSLanguageHandler> supportedLanguages;

		private string cultureCode;
		public string CultureCode { get { return cultureCode; } set { cultureCode = value; } }

		private string uiCultureCode;
		public string UICultureCode { get { return uiCultureCode; } set { uiCultureCode = value; } }

		public CultureInfo UICulture { get { return new CultureInfo( UICultureCode ); } }

		private string CombinedName { get { return UICulture.NativeName + " [ " + UICulture.EnglishName + " ]"; } }

		public OSLanguageHandler()
		{
			;
		}

		public OSLanguageHandler ( string cultureCode, string uiCultureCode )
		{
			this.CultureCode = cultureCode;
			this.UICultureCode = uiCultureCode;
		}

		/// <summary>
		/// Equality compares only the UI culture code. A null uiCultureCode on this instance
		/// throws.
		/// </summary>
		public override bool Equals( object obj )
		{
			bool result = false;

			if ( ( obj != null ) && ( obj is OSLanguageHandler ) )
			{
				OSLanguageHandler handler = (OSLanguageHandler)obj;
				result = this.uiCultureCode.Equals( handler.uiCultureCode );
			}

			return result;
		}

		/// <summary>
		/// The hash uses only uiCultureCode, matching Equals.
		/// </summary>
		public override int GetHashCode()
		{
			int hash;

			if ( cultureCode == null )
			{
				hash = uiCultureCode.GetHashCode();
			}
			else
			{
				hash = uiCultureCode.GetHashCode();
			}

			return hash;
		}

		public void UseThisLanguageForThread( Thread thread )
		{
			// Compares by parent culture, so en-GB matches en-US. If both the thread's culture and
			// its UI culture already match, nothing is changed.
			if ( AreSimilarCultures( thread.CurrentUICulture, this.UICulture ) &&
				AreSimilarCultures( thread.CurrentCulture, this.UICulture ) )
			{
				// nothing to do here
			}
			else
			{
				// if culture code is not "exact" (such as en-GB) then
				// just use language code
				if ( UICulture.IsNeutralCulture != true )
				{
					// A specific culture can be assigned directly to both the culture and the UI
					// culture.
					thread.CurrentCulture = thread.CurrentUICulture = this.UICulture;
				}
				else
				{
					// don't create "complete" language strings - they don't work
					//	in the .net setting.  We use only the neutral strings
					//	and hope for the best
					if ( ( this.UICultureCode == "zh-CHS" ) || ( this.UICultureCode == "zh-CHT" ) )
					{
						if ( this.UICultureCode == "zh-CHS" )
						{
							thread.CurrentCulture = thread.CurrentUICulture =
								new CultureInfo( "zh-CN" );
						}
						else
						{
							thread.CurrentCulture = thread.CurrentUICulture =
								new CultureInfo( "zh-HK" );
						}
					}
					else
					{
						// CultureInfo.CreateSpecificCulture chooses the framework's default region
						// for the language.
						thread.CurrentCulture = thread.CurrentUICulture = CultureInfo.CreateSpecificCulture( this.UICultureCode );
					}
				}
			}
		}

		// as we get new languages, we need to update the appropriate
		//	switch statement below as there doesn't appear to be a "simple"
		//	way to do this kind of conversion.
		//  the case for zh-CHS or zh-CHT is odd, the .net framework locale name
		//	for those are zh-CN & zh-HK, but we have existing settings which call
		//	those zh-CHS & zh-CHT.  Confusing, but it works!
		public static string GetNonNeutralCultureCode( string languageCultureCode )
		{
			switch ( languageCultureCode )
			{
				case "cs": return "cs-CZ";
				case "de": return "de-DE";
				case "en": return "en-US";
				case "es": return "es-ES";
				case "fi": return "fi-FI";
				case "fr": return "fr-FR";
				case "it": return "it-IT";
				case "ja": return "ja-JP";
				case "ko": return "ko-KR";
				case "pl": return "pl-PL";
				case "pt": return "pt-BR";
				case "ru": return "ru-RU";
				case "sv": return "sv-SE";
				case "tr": return "tr-TR";
				case "zh-CHS": return "zh";
				case "zh-CHT": return "zh";
				default:
					// Unknown codes give an empty string, not an exception.
					return string.Empty;
			}
		}

		private static bool AreSimilarCultures ( CultureInfo culture1, CultureInfo culture2 )
		{
			CultureInfo base1 = GetCultureBase( culture1 ),
				base2 = GetCultureBase( culture2 );

			return base1.LCID == base2.LCID;
		}

		private static CultureInfo GetCultureBase ( CultureInfo culture )
		{
			CultureInfo result = culture;

			// Climbs only one level toward the invariant culture. A neutral culture is returned
			// unchanged, and a null culture is returned as null.
			if ( ( culture != null ) && ( culture.Parent != CultureInfo.InvariantCulture ) )
			{
				result = culture.Parent;
			}

			return result;
		}

		public override string ToString()
		{
			return UICulture.EnglishName;
		}

		#region ISerializable Members

		private OSLanguageHandler( SerializationInfo info, StreamingContext context )
		{
			string localCulture = info.GetString( "cultureCode" );
			// "normalize" the culture
			this.cultureCode = "" == localCulture ? null : localCulture;
			this.uiCultureCode = info.GetString( "uiCultureCode" );
		}

		void ISerializable.GetObjectData( SerializationInfo info, StreamingContext context )
		{
			info.AddValue( "cultureCode", this.cultureCode == null ? "" : cultureCode );
			info.AddValue( "uiCultureCode", uiCultureCode );
		}

		#endregion
	}
}
