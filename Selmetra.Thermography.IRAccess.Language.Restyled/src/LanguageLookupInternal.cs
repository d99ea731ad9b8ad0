/*
 * Builds per-language phrase tables from an XML file, or from an embedded resource when the file
 * is absent. The first non-comment row's child element names define the language list. Each row's
 * ID attribute becomes a phrase ID, and each child's inner text becomes that language's
 * translation. Each language's display name is then read from its LANGUAGE_NAME_TAG entry. All
 * public collections are filled once, inside the constructor.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Xml;

namespace Selmetra.Thermography.IRAccess.Language
{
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
			XmlDocument doc = new XmlDocument();
			// Clearing the resolver stops the document from fetching external resources such as
			// DTDs while loading.
			doc.XmlResolver = null;
			if (File.Exists(xmlFileToLoad) && !String.IsNullOrEmpty(xmlFileToLoad))
			{
				doc.Load(xmlFileToLoad);
			}
			else
			{
				System.IO.Stream stream = System.Reflection.Assembly.GetExecutingAssembly().GetManifestResourceStream("Selmetra.Thermography.IRAccess.Language.LanguageLookup.xml");
				if (stream == null)
				{
					// A second resource name is tried only when the first is not embedded in the
					// executing assembly.
					stream = System.Reflection.Assembly.GetExecutingAssembly().GetManifestResourceStream("Selmetra.Thermography.Install.InstallApp.LanguageLookup.xml");
				}
				doc.Load(stream);
			}

			bool firstRow = true;
			// Index 1 is taken as the root element, i.e. the node following the XML declaration.
			foreach (XmlNode node in doc.ChildNodes[1].ChildNodes)
			{
				if (node as XmlComment != null)
					continue;

				if (firstRow)
				{
					foreach (XmlNode langNode in node.ChildNodes)
					{
						if (langNode as XmlComment != null)
							continue;

						languages.Add(langNode.Name);
						translator.Add(langNode.Name, new Dictionary<string, string>());
					}

					firstRow = false;
				}

				string phraseID = node.Attributes["ID"].Value;
				phraseIDs.Add(phraseID);
				foreach (XmlNode langNode in node.ChildNodes)
				{
					if (langNode as XmlComment != null)
						continue;

					// A duplicate phrase ID, or an element name absent from the first row, throws
					// here and is swallowed, so only the first value for each language is kept.
					try
					{
						translator[langNode.Name].Add(phraseID, langNode.InnerText);
					}
					catch
					{
					}
				}
			}

			foreach (string lang in languages)
			{
				// A language without a LANGUAGE_NAME_TAG entry makes this indexer throw
				// KeyNotFoundException.
				string translatedName = translator[lang]["LANGUAGE_NAME_TAG"];
				languageNames.Add(lang, translatedName);
			}
		}
	}
}
