/*
 * Represents a language as a culture code pair, compares instances by UI culture code alone, and
 * applies that language to a thread's culture settings. The supported list is built lazily from
 * LanguageLookup.Languages and cached in a static field. GetClosestSupportedLanguage matches a
 * thread's UI culture against that list and falls back to en-US/en. Custom serialization writes a
 * null culture code as an empty string and reads it back as null.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Runtime.Serialization;
using System.Threading;

namespace Selmetra.Thermography.IRAccess.Language
{
	[Serializable]
	public class OSLanguageHandler : ISerializable
	{
		/// <summary>
		/// Returned by GetClosestSupportedLanguage when no supported language matches the thread.
		/// </summary>
		private static OSLanguageHandler defaultLanguage = new OSLanguageHandler("en-US", "en");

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

		public CultureInfo UICulture
		{
			// A new CultureInfo is built on every access, so a null or unrecognised UI code throws
			// here.
			get { return new CultureInfo(this.UICultureCode); }
		}

		/// <summary>
		/// The name of the language translated in to the target language
		/// </summary>
		public string NativeName
		{
			get { return this.SelmetraTranslatedName; }
		}

		private string SelmetraTranslatedName
		{
			get { return LanguageLookup.GetTranslationStatic("ENGLISH", UICultureCode); }
		}

		private string CombinedName
		{
			// For "de" this gives "Deutsch [ German ]".
			get { return UICulture.NativeName + " [ " + UICulture.EnglishName + " ]"; }
		}

		#region Constructor

		public OSLanguageHandler()
		{
		}

		public OSLanguageHandler(string cultureCode, string uiCultureCode)
		{
			this.CultureCode = cultureCode;
			this.UICultureCode = uiCultureCode;
		}

		#endregion

		#region Standard Methods

		/// <summary>
		/// The culture code is ignored, so handlers with equal UI codes compare equal even if their
		/// culture codes differ.
		/// </summary>
		public override bool Equals(object obj)
		{
			bool retVal = false;

			if (null != obj)
				if (obj is OSLanguageHandler)
					retVal = uiCultureCode.Equals(((OSLanguageHandler)obj).uiCultureCode);

			return retVal;
		}

		/// <summary>
		/// Hashing on the UI code keeps this consistent with Equals; the culture code is used only
		/// when the UI code is null.
		/// </summary>
		public override int GetHashCode()
		{
			if (null == cultureCode)
				return uiCultureCode.GetHashCode();

			if (null == uiCultureCode)
				return cultureCode.GetHashCode();

			return uiCultureCode.GetHashCode();
		}

		#endregion

		public void UseThisLanguageForThread(Thread thread)
		{
			// Don't do anything if we're already set to the desired languages.
			if (AreSimilarCultures(thread.CurrentUICulture, this.UICulture) && AreSimilarCultures(thread.CurrentCulture, this.UICulture))
				return;

			// A specific culture such as "fr-FR" is assigned directly to both thread properties.
			if (!this.UICulture.IsNeutralCulture)
			{
				thread.CurrentUICulture = thread.CurrentCulture = this.UICulture;
				return;
			}

			// Mainly for the Chinese Cultures but may help with other neutral languages.

			if (this.UICultureCode != "zh-CHS" && this.UICultureCode != "zh-CHT")
				thread.CurrentUICulture = thread.CurrentCulture = CultureInfo.CreateSpecificCulture(this.UICultureCode);
			else if (this.UICultureCode == "zh-CHS")
				thread.CurrentUICulture = thread.CurrentCulture = new CultureInfo("zh-CN");
			else
				thread.CurrentUICulture = thread.CurrentCulture = new CultureInfo("zh-HK");
		}

		/// <summary>
		/// Maps a two-letter code to one region-specific code, e.g. "pt" gives "pt-BR", but both
		/// Chinese codes map to "zh". Any other input returns an empty string.
		/// </summary>
		public static string GetNonNeutralCultureCode(string languageCultureCode)
		{
			switch (languageCultureCode)
			{
				case "cs" : return "cs-CZ";
				case "de" : return "de-DE";
				case "en" : return "en-US";
				case "es" : return "es-ES";
				case "fi" : return "fi-FI";
				case "fr" : return "fr-FR";
				case "it" : return "it-IT";
				case "ja" : return "ja-JP";
				case "ko" : return "ko-KR";
				case "pl" : return "pl-PL";
				case "pt" : return "pt-BR";
				case "ru" : return "ru-RU";
				case "sv" : return "sv-SE";
				case "tr" : return "tr-TR";
				case "zh-CHS" : return "zh";
				case "zh-CHT" : return "zh";
			}

			return string.Empty;
		}

		/// <summary>
		/// Both cultures are reduced to their base before LCIDs are compared, so en-US, en-GB and
		/// en all count as similar.
		/// </summary>
		private static bool AreSimilarCultures(CultureInfo culture1, CultureInfo culture2)
		{
			CultureInfo culture1Base = GetCultureBase(culture1);
			CultureInfo culture2Base = GetCultureBase(culture2);

			return culture1Base.LCID == culture2Base.LCID;
		}

		private static CultureInfo GetCultureBase(CultureInfo culture)
		{
			CultureInfo newCulture = culture;

			if (culture != null)
			{
				// A neutral culture's parent is the invariant culture, so the neutral culture
				// itself is kept; a specific culture is replaced by its parent.
				if (culture.Parent != CultureInfo.InvariantCulture)
					newCulture = culture.Parent;
			}

			return newCulture;
		}

		private static List<OSLanguageHandler> supportedLanguages = null;

		private static List<OSLanguageHandler> SupportedLanguages
		{
			get
			{
				if (null == supportedLanguages)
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
			List<OSLanguageHandler> retVal = new List<OSLanguageHandler>();

			foreach (string languageCode in LanguageLookup.Languages)
				retVal.Add(new OSLanguageHandler("", languageCode));

			return retVal;
		}

		/// <summary>
		/// 20101219 - Returns the languages that most fits the particular thread that
		/// we are trying to use.
		/// </summary>
		public static OSLanguageHandler GetClosestSupportedLanguage(Thread thread)
		{
			OSLanguageHandler closestLanguage = null;

			// The first match in LanguageLookup.Languages order wins; for example, a thread in
			// en-GB matches "en".
			foreach (OSLanguageHandler supportedLanguage in SupportedLanguages)
				if (AreSimilarCultures(thread.CurrentUICulture, supportedLanguage.UICulture))
				{
					closestLanguage = supportedLanguage;
					return closestLanguage;
				}

			// Reached only when no supported language matched.
			if (closestLanguage == null)
				closestLanguage = defaultLanguage;

			return closestLanguage;
		}

		public override string ToString()
		{
			// For "de" this returns "German".
			return this.UICulture.EnglishName;
		}

		#region ISerializable Members

		/// <summary>
		/// Deserialization constructor: an empty stored culture code is turned back into null.
		/// </summary>
		private OSLanguageHandler(SerializationInfo info, StreamingContext context)
		{
			string serializedCultureCode = info.GetString("cultureCode");

			this.cultureCode = ("" == serializedCultureCode) ? null : serializedCultureCode;
			this.uiCultureCode = info.GetString("uiCultureCode");
		}

		void ISerializable.GetObjectData(SerializationInfo info, StreamingContext context)
		{
			// A null culture code is written as "" so the stored value is always a string.
			info.AddValue("cultureCode", (null == this.cultureCode) ? "" : this.cultureCode);
			info.AddValue("uiCultureCode", this.uiCultureCode);
		}

		#endregion
	}
}
