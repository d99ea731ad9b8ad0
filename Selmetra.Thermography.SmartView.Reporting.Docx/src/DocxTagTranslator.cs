/*
 * Rewrites Word report templates by loading each one into a PackageHelper and editing its XML
 * parts. It can read and set the core title and description, fill in table-of-contents page
 * numbers and strip marker text, and translate custom XML tags, content-control tag names and
 * their option text into a target language. Each public operation opens its own PackageHelper from
 * the file's bytes. It edits parts as XmlDocument copies fetched with GetDocPart, writes each
 * changed part back with SetPart, and ends with Save to a separate output file. All text lookups
 * go through LanguageLookup, and TOC entries supply page strings matched by bookmark id.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml;
using System.IO;
using Selmetra.Thermography.IRAccess.Language;

namespace Selmetra.Thermography.SmartView.Reporting.Docx
{
    /// <summary>
    /// Has no fields, so each call works only on the file or package passed to it.
    /// </summary>
    public class DocxTagTranslator
    {
        /// <summary>
        /// Keys of the dictionary returned by GetDocumentProperties: TemplateName comes from the
        /// core title and TemplateDescription from the core description.
        /// </summary>
        public enum DocxProperties
        {
            TemplateName,
            TemplateDescription
        }

        public DocxTagTranslator()
        {
        }

        /// <summary>
        /// Reads the title and description from the core properties part of the file at
        /// docxFileName. Both keys are always present in the result, and a key stays null when its
        /// element is missing or its text is empty. Callers must therefore test the value for null
        /// rather than test whether the key exists.
        /// </summary>
        public Dictionary<DocxProperties, string> GetDocumentProperties(string docxFileName)
        {
            Dictionary<DocxProperties, string> propertyList = new Dictionary<DocxProperties, string>(2);

            propertyList.Add(DocxProperties.TemplateName, null);
            propertyList.Add(DocxProperties.TemplateDescription, null);

            // The package is only read here; nothing is saved, and disposing it closes the
            // in-memory copy.
            using (PackageHelper package = new PackageHelper(docxFileName))
            {
                LanguageLookup translator = new LanguageLookup();

                XmlDocument coreUri = package.GetDocPart(PackageHelper.Contextex.DocumentCoreProperties);

                XmlNode title = coreUri.SelectSingleNode("/cp:coreProperties/dc:title", Namespaces.NamespaceManager);
                if (title != null && !string.IsNullOrEmpty(title.InnerText))
                {
                    propertyList[DocxProperties.TemplateName] = title.InnerText;
                }

                XmlNode description = coreUri.SelectSingleNode("/cp:coreProperties/dc:description", Namespaces.NamespaceManager);
                if (description != null && !string.IsNullOrEmpty(description.InnerText))
                {
                    propertyList[DocxProperties.TemplateDescription] = description.InnerText;
                }
            }

            return propertyList;
        }
        /// <summary>
        /// Overwrites the core title and description in a package that is already open, without
        /// saving it, so the caller's later Save writes the change. Both dc:title and
        /// dc:description must already exist in the core part, because the text is set directly on
        /// each query result. SetPart also copies the two values into the package properties.
        /// </summary>
        public void SetDocumentProperties(PackageHelper package, string title, string description)
        {
            try
            {
                LanguageLookup translator = new LanguageLookup();

                XmlDocument coreUri = package.GetDocPart(PackageHelper.Contextex.DocumentCoreProperties);

                coreUri.SelectSingleNode("/cp:coreProperties/dc:title", Namespaces.NamespaceManager).InnerText = title;

                coreUri.SelectSingleNode("/cp:coreProperties/dc:description", Namespaces.NamespaceManager).InnerText = description;

                package.SetPart(PackageHelper.Contextex.DocumentCoreProperties, coreUri);
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// Completes a table of contents and writes the result to outputFileName, leaving
        /// docxToTranslate unchanged. Each PAGEREF field whose bookmark id matches a TOC entry gets
        /// a separate marker and the entry's page text after its instruction run. Afterwards every
        /// text node wrapped as !~...~! is removed.
        /// </summary>
        public void InsertTOCPageNumbers(string docxToTranslate, List<TOC> tocEntries, string outputFileName)
        {
            // A failure is kept here and rethrown only after the using block has disposed the
            // package.
            Exception exception = null;
            using (PackageHelper package = new PackageHelper(docxToTranslate))
            {
                try
                {
                    LanguageLookup translator = new LanguageLookup();

                    // Only the main body part is processed; headers and footers are not searched
                    // for fields.
                    XmlDocument document = package.GetDocPart(PackageHelper.Contextex.Document);

                    XmlNode root = document.SelectSingleNode("/", Namespaces.NamespaceManager);

                    XmlNodeList instrTextNodes = root.SelectNodes(".//w:instrText", Namespaces.NamespaceManager);
                    foreach (XmlNode instrTextNode in instrTextNodes)
                    {
                        // Only field codes in exactly this form count, including the leading
                        // space; every other instrText node is skipped.
                        if (instrTextNode.InnerText.StartsWith(" PAGEREF _Toc"))
                        {
                            // Strips the prefix and the switch to leave the bare id: " PAGEREF
                            // _Toc123456 \h " gives "123456", which must equal TOC.Id exactly. The
                            // switch is removed only when it has a space on both sides; any other
                            // spacing leaves text in the id, and then it matches no entry.
                            string tocId = instrTextNode.InnerText.Replace(" PAGEREF _Toc", string.Empty).Replace(" \\h ", string.Empty);

                            foreach (TOC tocEntry in tocEntries)
                            {
                                if (tocEntry.Id == tocId)
                                {
                                    XmlElement newRunElement = document.CreateElement("w","r", Namespaces.WordprocessingML);
                                    XmlElement newTextElement = document.CreateElement("w", "t", Namespaces.WordprocessingML);
                                    newTextElement.InnerText = tocEntry.Page;
                                    newRunElement.AppendChild(newTextElement);
                                    // The page run goes directly after the run that holds the
                                    // instrText, inside that run's parent.
                                    instrTextNode.ParentNode.ParentNode.InsertAfter(newRunElement, instrTextNode.ParentNode);

                                    newRunElement = document.CreateElement("w", "r", Namespaces.WordprocessingML);
                                    XmlElement newFloatingTextElement = document.CreateElement("w", "fldChar", Namespaces.WordprocessingML);
                                    newFloatingTextElement.SetAttribute("fldCharType", Namespaces.WordprocessingML, "separate");
                                    newRunElement.AppendChild(newFloatingTextElement);
                                    // This marker is inserted at the same spot as the page run, so
                                    // it lands before it. The field then reads instruction run,
                                    // separate marker, page text, which puts the page number in
                                    // the field's result section.
                                    instrTextNode.ParentNode.ParentNode.InsertAfter(newRunElement, instrTextNode.ParentNode);

                                    // Only the first entry with a matching id is used.
                                    break;
                                }
                            }
                        }
                    }

                    DocxProcessor docProcessor = new DocxProcessor();

                    XmlNodeList contentTextNodes = root.SelectNodes(".//w:t", Namespaces.NamespaceManager);
                    // The node list is copied into a List first, so removing nodes does not change
                    // the sequence being walked.
                    foreach (XmlNode contentText in contentTextNodes.Cast<XmlNode>().ToList())
                    {
                        // A marker counts only when a single text node both starts with !~ and
                        // ends with ~!. A marker split across several runs is left in place.
                        if (!string.IsNullOrEmpty(contentText.InnerText) && contentText.InnerText.StartsWith("!~") && contentText.InnerText.EndsWith("~!"))
                        {
                            docProcessor.RemoveNode(document, contentText);
                        }
                    }

                    package.SetPart(PackageHelper.Contextex.Document, document);
                    package.Save(outputFileName);
                }
                catch (Exception ex)
                {
                    exception = ex;
                }
            }

            if (exception != null)
            {
                throw exception;
            }
        }

        /// <summary>
        /// Produces a translated copy of the template at docxToTranslate in outputFileName. It
        /// translates the body, the six header and footer variants and the settings part, then sets
        /// the core title and description from localized strings chosen by file name. For the
        /// language code ko it also switches the SmartView styles to the Gulim font. Parts the
        /// template lacks are skipped inside TranslatePackagePart.
        /// </summary>
        public void TranslateDocxToLanguage(string docxToTranslate, string languageToTranslateTo, string outputFileName)
        {
            Exception exception = null;
            using (PackageHelper package = new PackageHelper(docxToTranslate))
            {
                try
                {
                    // One LanguageLookup instance serves every part and the file-name lookups
                    // below.
                    LanguageLookup translator = new LanguageLookup();

                    TranslatePackagePart(package, PackageHelper.Contextex.Document, languageToTranslateTo, translator);
                    TranslatePackagePart(package, PackageHelper.Contextex.DefaultHeader, languageToTranslateTo, translator);
                    TranslatePackagePart(package, PackageHelper.Contextex.EvenPageHeader, languageToTranslateTo, translator);
                    TranslatePackagePart(package, PackageHelper.Contextex.FirstPageHeader, languageToTranslateTo, translator);
                    TranslatePackagePart(package, PackageHelper.Contextex.DefaultFooter, languageToTranslateTo, translator);
                    TranslatePackagePart(package, PackageHelper.Contextex.EvenPageFooter, languageToTranslateTo, translator);
                    TranslatePackagePart(package, PackageHelper.Contextex.FirstPageFooter, languageToTranslateTo, translator);
                    // Settings is included so its attached schema reference is retargeted together
                    // with the tags.
                    TranslatePackagePart(package, PackageHelper.Contextex.DocumentSettings, languageToTranslateTo, translator);

                    // Name plus extension is the file name without its folder, so a path ending in
                    // \Basic.docx gives Basic.docx; the cases below compare exactly and are
                    // case-sensitive.
                    string sourceFileName = Path.GetFileNameWithoutExtension(docxToTranslate) + Path.GetExtension(docxToTranslate);
                    string documentDescription = string.Empty;
                    // An unlisted file name falls through, so the title stays the file name itself
                    // and the description stays empty.
                    switch (sourceFileName)
                    {
                        case "Basic.docx":
                          sourceFileName = translator.GetTranslation("FILENAME_BASICREPORT", languageToTranslateTo);
                          documentDescription = translator.GetTranslation("FILEDESC_BASICREPORT", languageToTranslateTo);
                          break;
                        case "Comparison.docx":
                          sourceFileName = translator.GetTranslation("FILENAME_COMPARISONREPORT", languageToTranslateTo);
                          documentDescription = translator.GetTranslation("FILEDESC_COMPARISONREPORT", languageToTranslateTo);
                          break;
                        case "Thumbnail.docx":
                          sourceFileName = translator.GetTranslation("FILENAME_THUMBNAILSREPORT", languageToTranslateTo);
                          documentDescription = translator.GetTranslation("FILEDESC_THUMBNAILSREPORT", languageToTranslateTo);
                          break;
                        case "Basic Building Diagnostic.docx":
                          sourceFileName = translator.GetTranslation("FILENAME_BASICBUILDDIAGNOSTICREPORT", languageToTranslateTo);
                          documentDescription = translator.GetTranslation("FILEDESC_BASICBUILDINGDIAGNOSTICREPORT", languageToTranslateTo);
                          break;
                        case "Basic Electromechanical.docx":
                          sourceFileName = translator.GetTranslation("FILENAME_BASICELECTROMECHANICALREPORT", languageToTranslateTo);
                          documentDescription = translator.GetTranslation("FILEDESC_BASICELECTROMECHANICALREPORT", languageToTranslateTo);
                          break;
                    }

                    // This must happen before Save, because Save closes the package.
                    SetDocumentProperties(package, sourceFileName, documentDescription);

                    // The code is compared exactly, so a value such as ko-KR does not get the font
                    // change.
                    if (languageToTranslateTo == "ko")
                    {
                        SetSmartViewStylesToUseFont(package, "Gulim");
                    }

                    package.Save(outputFileName);
                }
                catch (Exception ex)
                {
                    exception = ex;
                }
            }

            if (exception != null)
            {
                throw exception;
            }
        }
    
        /// <summary>
        /// Processes each custom XML element in two steps. First its uri attribute is pointed at a
        /// schema address built from the language code. Then every content-control tag below it is
        /// translated, and the run text of the related content is rewritten option by option.
        /// </summary>
        private static void TranslateCustomXmlNodes(string language, LanguageLookup translator, XmlNodeList customXmlNodesFound)
        {
            foreach (XmlNode customXmlNode in customXmlNodesFound)
            {
                // The language code is inserted as given, with no checking or case change.
                string uri = string.Format("http://tempuri.org/{0}.xsd", language);
                (customXmlNode as XmlElement).SetAttribute("uri", Namespaces.WordprocessingML, uri);

                XmlNodeList nameNodes = customXmlNode.SelectNodes(".//w:sdtPr/w:tag", Namespaces.NamespaceManager);
                if (nameNodes != null)
                {
                    foreach (XmlNode nameNode in nameNodes)
                    {
                        if (nameNode != null)
                        {
                            string nodeValue = (nameNode as XmlElement).GetAttribute("val", Namespaces.WordprocessingML);
                            // Keys are looked up in upper case, so tags that differ only in case
                            // translate alike; the raw value is kept for the FindInLanguage check.
                            string key = nodeValue.ToUpper();
                            string translatedKey = translator.GetTranslation(key, language, true);



                            // The tag is processed when a translation exists, or when
                            // FindInLanguage finds nothing for the raw value. A tag with no
                            // translation is left untouched only when FindInLanguage does return
                            // something.
                            if (!string.IsNullOrEmpty(translatedKey) || string.IsNullOrEmpty(translator.FindInLanguage(nodeValue, language, "en")) )
                            {
                                // These four keys take their translation from a separate _TAG
                                // entry, replacing whatever the plain lookup returned.
                                if (key == "IMAGE_TIME")
                                {
                                    translatedKey = translator.GetTranslation("IMAGE_TIME_TAG", language);
                                }
                                if (key == "CLIENT_CONTACT_INFO")
                                {
                                    translatedKey = translator.GetTranslation("CLIENT_CONTACT_INFO_TAG", language);
                                }
                                if (key == "COMPANY_LOGO")
                                {
                                    translatedKey = translator.GetTranslation("COMPANY_LOGO_TAG", language);
                                }
                                if (key == "TITLE_PAGE_IMAGE")
                                {
                                    translatedKey = translator.GetTranslation("TITLE_PAGE_IMAGE_TAG", language);
                                }

                                // This is reached with an empty value only when no lookup produced
                                // a name. The exception ends translation of the whole document, so
                                // no output file is written.
                                if (string.IsNullOrEmpty(translatedKey))
                                {
                                    throw new ArgumentException(string.Format("Translation Error >{0}< translated to language >{1}< is >{2}<", key, language, translatedKey));
                                }
                                
                                (nameNode as XmlElement).SetAttribute("val", Namespaces.WordprocessingML, translatedKey);

                                // Climbs from the tag to its sdtPr, then its sdt, then the element
                                // containing that sdt. It then selects every sdtContent run text
                                // below that element, so run text of any content control in the
                                // same container is included.
                                XmlNodeList contentNodes = nameNode.ParentNode.ParentNode.ParentNode.SelectNodes(".//w:sdtContent/w:r/w:t", Namespaces.NamespaceManager);
                                if (contentNodes != null)
                                {
                                    foreach (XmlNode contentNode in contentNodes)
                                    {
                                        // val starts empty, so a node with empty text is set to an
                                        // empty string.
                                        string val = string.Empty;
                                        string nodeText = contentNode.InnerText;
                                        if (!string.IsNullOrEmpty(nodeText ))
                                        {
                                            char[] optionsSplitter = { ',' };
                                            char[] keySplitter = { ':' };
                                            // Option text is a comma-separated list of key:value
                                            // pairs. For example, "Span:Auto,Level:Low" becomes
                                            // "Span: Auto, Level: Low". Each side is replaced by
                                            // its translation when one exists, and otherwise is
                                            // trimmed.
                                            string[] optionsSplitted = nodeText.Split(optionsSplitter);
                                            if (optionsSplitted != null && optionsSplitted.Length > 0)
                                            {
                                                foreach (string option in optionsSplitted)
                                                {
                                                    string[] keyArray = option.Split(keySplitter);

                                                    // Only the first two colon-separated parts are used,
                                                    // so anything after a second colon is dropped.
                                                    if (keyArray.Length >= 2)
                                                    {
                                                        string oKey = keyArray[0];
                                                        string oVal = keyArray[1];
                                                        string oTkey = translator.GetTranslation(oKey.Trim(), language, true);
                                                        if (string.IsNullOrEmpty(oTkey))
                                                            oTkey = oKey.Trim();
                                                        string oTval = translator.GetTranslation(oVal.Trim(), language, true);
                                                        if (string.IsNullOrEmpty(oTval))
                                                            oTval = oVal.Trim();
                                                        if (!string.IsNullOrEmpty(val)) val += ", ";
                                                        val += oTkey + ": " + oTval;
                                                    }
                                                    else
                                                    {
                                                        // A piece without a colon is appended untrimmed and
                                                        // with no separator, so it joins straight onto the
                                                        // text before it.
                                                        val += option;
                                                    }
                                                }
                                            }
                                            else
                                            {
                                                string[] singleKeyArray = nodeText.Split(keySplitter);
                                                string oKey = singleKeyArray[0];
                                                string oVal = singleKeyArray[1];
                                                string oTkey = LanguageLookup.GetTranslationStatic(oKey.Trim(), language);
                                                if (string.IsNullOrEmpty(oTkey))
                                                    oTkey = oKey.Trim();
                                                string oTval = LanguageLookup.GetTranslationStatic(oVal.Trim(), language);
                                                if (string.IsNullOrEmpty(oTval))
                                                    oTval = oVal.Trim();
                                                if (!string.IsNullOrEmpty(val)) val += ", ";
                                                val += oTkey + ": " + oTval;
                                            }
                                        }
                                        contentNode.InnerText = val;
                                    }
                                }
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// For each node found by the child-node query, points its uri attribute at the language's
        /// schema address and then translates its name and val attributes. The name is looked up
        /// with the flag true and the value with false. An empty result for either throws
        /// ArgumentException, so every name and value in the template needs an entry for the target
        /// language.
        /// </summary>
        private static void TranslateCustomXmlPrNodes(string language, LanguageLookup translator, XmlNodeList customXmlNodesFound)
        {
            foreach (XmlNode customXmlNode in customXmlNodesFound)
            {
                string uri = string.Format("http://tempuri.org/{0}.xsd", language);
                (customXmlNode as XmlElement).SetAttribute("uri", Namespaces.WordprocessingML, uri);

                string nameValue = (customXmlNode as XmlElement).GetAttribute("name", Namespaces.WordprocessingML);
                string translatedKey = translator.GetTranslation(nameValue, language, true);
                if (string.IsNullOrEmpty(translatedKey))
                {
                    throw new ArgumentException(string.Format("XmlPr Translation Error >{0}< translated to language >{1}< is >{2}<", nameValue, language, translatedKey));
                }
                (customXmlNode as XmlElement).SetAttribute("name", Namespaces.WordprocessingML, translatedKey);

                string valValue = (customXmlNode as XmlElement).GetAttribute("val", Namespaces.WordprocessingML);
                string translatedVal = translator.GetTranslation(valValue, language, false);
                if (string.IsNullOrEmpty(translatedVal))
                {
                    throw new ArgumentException(string.Format("XmlPr Translation Error >{0}< translated to language >{1}< is >{2}<", valValue, language, translatedVal));
                }
                (customXmlNode as XmlElement).SetAttribute("val", Namespaces.WordprocessingML, translatedVal);
            }
        }


        /// <summary>
        /// Makes the four SmartView styles use the given font by setting w:ascii, w:eastAsia and
        /// w:hAnsi on each style's w:rFonts. It creates w:rFonts, and w:rPr when needed, if they
        /// are absent. A template without a styles part is returned unchanged.
        /// </summary>
        private void SetSmartViewStylesToUseFont(PackageHelper package, string font)
        {
            // Each pattern takes a style id in place of {0}; the doubled quotes produce literal
            // quotes around the id in the XPath.
            string rFontsXpath = @".//w:style[@w:styleId=""{0}""]/w:rPr/w:rFonts";
            string rPrXpath = @".//w:style[@w:styleId=""{0}""]/w:rPr";
            string styleXpath = @".//w:style[@w:styleId=""{0}""]";
            List<string> stylesToUpdate = new List<string>();
            stylesToUpdate.Add("SmartView");
            stylesToUpdate.Add("SmartView1");
            stylesToUpdate.Add("SmartView2");
            stylesToUpdate.Add("SmartView3");
            List<string> styleRFontsToUpdate = new List<string>();
            styleRFontsToUpdate.Add("w:ascii");
            styleRFontsToUpdate.Add("w:eastAsia");
            styleRFontsToUpdate.Add("w:hAnsi");

            XmlDocument styles = package.GetDocPart(PackageHelper.Contextex.Styles);
            if (styles == null)
            {
                return;
            }

            foreach (string styleName in stylesToUpdate)
            {
                XmlNode style = styles.SelectSingleNode(string.Format(rFontsXpath, styleName ), Namespaces.NamespaceManager);

                if (style == null)
                {
                    // if it does not exist then create it
                    style = styles.CreateElement("w:rFonts", Namespaces.WordprocessingML);

                    // A new w:rFonts is appended at the end of w:rPr. When w:rPr itself has to be
                    // added, the style element must exist, because its lookup result is used
                    // directly.
                    XmlNode rPr = styles.SelectSingleNode(string.Format(rPrXpath, styleName), Namespaces.NamespaceManager);
                    if (rPr == null)
                    {
                        rPr = styles.CreateElement("w:rPr", Namespaces.WordprocessingML);
                        styles.SelectSingleNode(string.Format(styleXpath, styleName), Namespaces.NamespaceManager).AppendChild(rPr);
                    }
                    rPr.AppendChild(style);
                }
                foreach (string stylePart in styleRFontsToUpdate)
                {
                    // Attributes are looked up by their qualified name with the w prefix, so
                    // existing values are overwritten and missing ones are added in the
                    // WordprocessingML namespace.
                    XmlAttribute newAttribute = style.Attributes.GetNamedItem(stylePart) as XmlAttribute;
                    if (newAttribute != null)
                    {
                        newAttribute.Value = font;
                    }
                    else
                    {
                        newAttribute = styles.CreateAttribute(stylePart, Namespaces.WordprocessingML);
                        newAttribute.Value = font;
                        style.Attributes.Append(newAttribute);
                    }
                }
            }
            package.SetPart(PackageHelper.Contextex.Styles, styles);
        }

        /// <summary>
        /// Translates one package part and writes it back. A part missing from the package, such as
        /// an absent even-page header, makes it return with no change. Both node lists are selected
        /// before either translation runs. Afterwards every w:attachedSchema val gets the same
        /// per-language schema address used for the custom XML uri attributes.
        /// </summary>
        private void TranslatePackagePart(PackageHelper package, PackageHelper.Contextex uri, string language, LanguageLookup translator)
        {
            XmlDocument doc = package.GetDocPart(uri);
            if (doc == null)
            {
                return;
            }

            XmlNode root = doc.SelectSingleNode("/", Namespaces.NamespaceManager);

            XmlNodeList customXmlNodesFound = root.SelectNodes(Constants.SELECT_CUSTOM_XML_ELEMENT_STARTING_AT_ROOT_NODE, Namespaces.NamespaceManager);
            XmlNodeList customXmlPrNodesFound = root.SelectNodes(Constants.SELECT_CUSTOM_XML_ELEMENT_STARTING_AT_CHILD_NODE, Namespaces.NamespaceManager);

            TranslateCustomXmlNodes(language, translator, customXmlNodesFound);
            TranslateCustomXmlPrNodes(language, translator, customXmlPrNodesFound);

            customXmlNodesFound = root.SelectNodes(".//w:attachedSchema", Namespaces.NamespaceManager);

            foreach (XmlNode node in customXmlNodesFound)
            {
                // This is found in the settings.xml of the docx file.
                (node as XmlElement).SetAttribute("val", Namespaces.WordprocessingML, string.Format("http://tempuri.org/{0}.xsd", language));
            }


            DocxProcessor docProcessor = new DocxProcessor();

            package.SetPart(uri, doc);
        }

    }
}
