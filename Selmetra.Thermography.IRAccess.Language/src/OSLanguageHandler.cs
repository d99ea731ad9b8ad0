using System;
using System.Runtime.Serialization;
using System.Threading;
using System.Collections.Generic;
using System.Globalization;
using Selmetra.Thermography.IRAccess.Language;

namespace Selmetra.Thermography.IRAccess.Language
{
	/// <summary>
	///  Represents a supported display language and applies it to the culture settings of a thread.
	///  The supported languages are those listed in the translation file LanguageLookup.xml.
	/// </summary>
	[Serializable]
	public class OSLanguageHandler : ISerializable
	{
		private string cultureCode;
		private string uiCultureCode;

		public string CultureCode
		{
			get { return cultureCode; }
			set { cultureCode = value; }
		}

		public string UICultureCode
		{
			get { return uiCultureCode; }
			set { uiCultureCode = value; }
		}

		public System.Globalization.CultureInfo UICulture
		{
			get { return new System.Globalization.CultureInfo(UICultureCode); }
		}

		public string NativeName
		{
			get { return SelmetraTranslatedName; }
		}

		private string SelmetraTranslatedName
		{
			get
			{
				return Language.LanguageLookup.GetTranslationStatic("ENGLISH", UICultureCode);
			}
		}

		private string CombinedName
		{
			get { return UICulture.NativeName + " [ " + UICulture.EnglishName + " ]"; }
		}

		public OSLanguageHandler()
		{
		}

		public OSLanguageHandler(string cultureCode, string uiCultureCode)
		{
			CultureCode = cultureCode;
			UICultureCode = uiCultureCode;
		}

		public override bool Equals(object obj)
		{
			bool rv = false;

			if (obj != null)
			{
				OSLanguageHandler rhs = obj as OSLanguageHandler;
				if (rhs != null)
				{
					// Equality uses only the UI culture code, as GetHashCode does.
					rv = uiCultureCode.Equals(rhs.uiCultureCode);
				}
			}

			return rv;
		}

		public override int GetHashCode()
		{
			return uiCultureCode.GetHashCode();
		}

		/// <summary>
		/// Sets all language-relevant aspects of currently running executable to this language.
		/// </summary>
		/// <param name="thread"></param>
		public void UseThisLanguageForThread(Thread thread)
		{
			// Compares parent cultures, so the thread is left alone when it already runs a sibling
			// culture, such as en-GB when this handler is "en".
			if (AreSimilarCultures(thread.CurrentUICulture, UICulture) && AreSimilarCultures(thread.CurrentCulture, UICulture))
				return;

			// A neutral culture cannot be assigned to CurrentCulture because it has no number or
			// date formats. "en", for example, becomes en-US through CreateSpecificCulture.
			if (!UICulture.IsNeutralCulture) // but when you can, you want to do this, because you usually want full specification of formats for culture info,
				thread.CurrentCulture = thread.CurrentUICulture = UICulture; //not just culture visual designs, which is the difference between culture and UI Culture
			else // but sometimes you can't, in which case you have to make a culture from the UICultureCode, which is odd because you only have a UI culture code, not full specification
				if ((UICultureCode == "zh-CHS") || (UICultureCode == "zh-CHT"))
					if (UICultureCode == "zh-CHS")
						thread.CurrentCulture = thread.CurrentUICulture = new CultureInfo("zh-CN");
					else
						thread.CurrentCulture = thread.CurrentUICulture = new CultureInfo("zh-HK");
				else
					thread.CurrentCulture = thread.CurrentUICulture = System.Globalization.CultureInfo.CreateSpecificCulture(UICultureCode);
		}

		/// <summary>
		/// Maps a neutral code to the regional culture used for it. Portuguese maps to pt-BR, both
		/// Chinese codes map to "zh", and unknown codes give an empty string.
		/// </summary>
		public static string GetNonNeutralCultureCode(string languageCultureCode)
		{
			switch (languageCultureCode)
			{
				case "cs":
					return "cs-CZ";
				case "de":
					return "de-DE";
				case "en":
					return "en-US";
				case "es":
					return "es-ES";
				case "fi":
					return "fi-FI";
				case "fr":
					return "fr-FR";
				case "it":
					return "it-IT";
				case "ja":
					return "ja-JP";
				case "ko":
					return "ko-KR";
				case "pl":
					return "pl-PL";
				case "pt":
					return "pt-BR";
				case "ru":
					return "ru-RU";
				case "sv":
					return "sv-SE";
				case "tr":
					return "tr-TR";
				case "zh-CHS":
					return "zh";
				case "zh-CHT":
					return "zh";
				default:
					return String.Empty;
			}
		}

		private static bool AreSimilarCultures(CultureInfo culture1, CultureInfo culture2)
		{
			CultureInfo base1 = GetCultureBase(culture1);
			CultureInfo base2 = GetCultureBase(culture2);

			return base1.LCID == base2.LCID;
		}

		/// <summary>
		/// Returns the parent unless the parent is the invariant culture. So en-US gives "en", and
		/// "en" stays "en".
		/// </summary>
		private static CultureInfo GetCultureBase(CultureInfo culture)
		{
			CultureInfo cb = culture;

			if (culture != null && culture.Parent != CultureInfo.InvariantCulture)
				cb = culture.Parent;

			return cb;
		}

		/// <summary>
		/// Used when no supported language matches the thread's UI culture.
		/// </summary>
		static readonly OSLanguageHandler defaultLanguage = new OSLanguageHandler("en-US", "en");
		static private List<OSLanguageHandler> supportedLanguages;

		private static List<OSLanguageHandler> SupportedLanguages
		{
			get
			{
				// Filled lazily on first use, with no locking.
				if (supportedLanguages == null)
					supportedLanguages = FindSupportedLanguages();
				return supportedLanguages;
			}
		}

		public static IEnumerable<OSLanguageHandler> GetSupportedLanguages()
		{
			return SupportedLanguages;
		}

		private static List<OSLanguageHandler> FindSupportedLanguages()
		{
			List<OSLanguageHandler> result = new List<OSLanguageHandler>();

			foreach (string supportedLanguage in LanguageLookup.Languages)
				result.Add(new OSLanguageHandler("", supportedLanguage));

			return result;
		}

		public static OSLanguageHandler GetClosestSupportedLanguage(Thread thread)
		{
			OSLanguageHandler result = null;

			// The first match in list order wins, following the order of languages in the
			// translation file.
			foreach (OSLanguageHandler candidate in SupportedLanguages)
			{
				if (AreSimilarCultures(thread.CurrentUICulture, candidate.UICulture))
				{
					result = candidate;
					break;
				}
			}

			if (result == null)
			{
				result = defaultLanguage;
			}

			return result;
		}

		public override string ToString()
		{
			return UICulture.EnglishName;
		}

		private OSLanguageHandler(SerializationInfo info, StreamingContext context)
		{
			string sCultureCode = info.GetString("cultureCode");
			// Empty and null culture codes are stored as "" and read back as null, so the value
			// round-trips.
			cultureCode = ("" == sCultureCode) ? null : sCultureCode;
			uiCultureCode = info.GetString("uiCultureCode");
		}

		#region ISerializable Members

		void ISerializable.GetObjectData(SerializationInfo info, StreamingContext context)
		{
			info.AddValue("cultureCode", (null == cultureCode) ? "" : cultureCode);
			info.AddValue("uiCultureCode", uiCultureCode);
		}

		#endregion
	}
}
