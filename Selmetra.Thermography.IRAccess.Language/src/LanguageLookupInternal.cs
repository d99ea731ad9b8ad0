using System;
using System.Collections.Generic;
using System.Reflection;
using System.Xml;
using System.IO;

namespace Selmetra.Thermography.IRAccess.Language
{
	/// <summary>
	/// Holds the phrase table as translator[language][phraseID] = text, built once from the XML
	/// when constructed.
	/// </summary>
	public class LanguageLookupInternal
	{
		public Dictionary<string, Dictionary<string, string>> translator = new Dictionary<string, Dictionary<string, string>>();
		public List<string> phraseIDs = new List<string>();
		public List<string> languages = new List<string>();
		public Dictionary<string, string> languageNames = new Dictionary<string, string>();
		public LanguageLookupInternal(string xmlFileToLoad)
		{
			LoadFromXml(xmlFileToLoad);
		}

		private void LoadFromXml(string xmlFileToLoad)
		{
			XmlDocument xmlDocument = new XmlDocument();
			// With no resolver, the parser fetches no external DTDs or entities while loading.
			xmlDocument.XmlResolver = null;

			// A missing or empty path falls back to the embedded resource, trying the IRAccess
			// name first and then the installer name.
			if (File.Exists(xmlFileToLoad) && (!String.IsNullOrEmpty(xmlFileToLoad)))
				xmlDocument.Load(xmlFileToLoad);
			else
			{
				Stream stream = System.Reflection.Assembly.GetExecutingAssembly().GetManifestResourceStream("Selmetra.Thermography.IRAccess.Language.LanguageLookup.xml");
				if (stream == null)
					stream = System.Reflection.Assembly.GetExecutingAssembly().GetManifestResourceStream("Selmetra.Thermography.Install.InstallApp.LanguageLookup.xml");
				xmlDocument.Load(stream);

			}
			bool firstRow = true; //true until we compile our table of all languages that we support.  Then it'll become false.
			//The first row of this file is special: it contains a list of languages that will be supported by this class.
			foreach (XmlNode row in xmlDocument.ChildNodes[1].ChildNodes) //this gives the child nodes of the document
			{
				if (row is XmlComment) //ignore comments
					continue;
				if (firstRow)
				{
					foreach (XmlNode language in row.ChildNodes)
					{
						if (!(language is XmlComment)) //ignore comments
						{
							languages.Add(language.Name);       //for each piece of data in this row, which we know to be a language name, put that language name into the languages list.
							//since we're making a big translation map here, we can also populate our translator dictionary with the needed stuff per language.
							translator.Add(language.Name, new Dictionary<string, string>());
						}
					}
					firstRow = false; //no more first rows after this single one!
				}
				// The first row also carries phrases, so after its language names are read it is
				// processed like any other row. Every row needs an ID attribute, or this throws.
				string ID = row.Attributes["ID"].Value;        //parse the ID attribute.  That will be our phrase ID.
				phraseIDs.Add(ID);                               //also keep a list of the phrase IDs.
				foreach (XmlNode language in row.ChildNodes)
				{
					if (!(language is XmlComment)) //ignore comments
					{
						// Skips elements whose name was not declared in the first row, and
						// repeated IDs; for a repeated ID the first text stays.
						try
						{
							translator[language.Name].Add(ID, language.InnerText); //For this row, for each language, add a dictionary entry that
						}                                                            //translates the ID string to a translated string.
						catch { }
					}
				}
			}
			// Every declared language must translate LANGUAGE_NAME_TAG, or the lookup throws
			// KeyNotFoundException.
			foreach (string lang in languages)
			{
				string name = translator[lang]["LANGUAGE_NAME_TAG"];
				languageNames.Add(lang, name);
			}
		}

	}
}
