/*
 * Converts a two-level dictionary of firmware module data to XML and back. Serializing writes a
 * FirmwarePackage root with one Module element per outer key, each holding ID, Version and
 * Filename children. Deserializing reads every Module under the root, uses its ID child as the
 * outer key and stores each other child under its element name. A round trip keeps only the
 * Version and Filename entries of each inner dictionary, since no other inner keys are written.
 */
using System;
using System.Collections.Generic;
using System.Xml;

namespace Selmetra.Thermography.SmartView.GeminiPlugIn
{
    public class DictionaryHelpers
    {
        static string firmwarePackageRootNodeName = "FirmwarePackage";
        static string moduleNodeName = "Module";
        static string moduleKeyNodeName = "ID";
        /// <summary>
        /// These names are also the inner-dictionary keys read while serializing, so every module's
        /// dictionary must contain "Version" and "Filename" or the indexer throws
        /// KeyNotFoundException.
        /// </summary>
        static string moduleVersionValueNodeName = "Version";
        static string moduleFilenameNodeName = "Filename";

        public static string SerializeFirmwarePackage(Dictionary<string, Dictionary<string,string>> dict)
        {
            string serializedString = string.Empty;

            // A null dictionary yields string.Empty, which DeserializeFirmwarePackage in turn maps
            // to an empty dictionary.
            if (dict != null)
            {
                XmlDocument doc = new XmlDocument();
                XmlNode rootNode = doc.CreateNode(XmlNodeType.Element, firmwarePackageRootNodeName, string.Empty);

                doc.AppendChild(rootNode);

                foreach (string s in dict.Keys)
                {
                    XmlNode moduleNode = doc.CreateNode(XmlNodeType.Element, moduleNodeName, string.Empty);
                    rootNode.AppendChild(moduleNode);

                    XmlNode keyNode = doc.CreateNode(XmlNodeType.Element, moduleKeyNodeName, string.Empty);
                    // Assigning InnerXml parses the value as markup, so a key or value containing
                    // '<' or '&' is read as XML rather than text and may throw.
                    keyNode.InnerXml = s;
                    moduleNode.AppendChild(keyNode);

                    XmlNode versionNode = doc.CreateNode(XmlNodeType.Element, moduleVersionValueNodeName, string.Empty);
                    versionNode.InnerXml = dict[s][moduleVersionValueNodeName];
                    moduleNode.AppendChild(versionNode);

                    XmlNode filenameNode = doc.CreateNode(XmlNodeType.Element, moduleFilenameNodeName, string.Empty);
                    filenameNode.InnerXml = dict[s][moduleFilenameNodeName];
                    moduleNode.AppendChild(filenameNode);
                }

                // The document's InnerXml has no declaration, e.g.
                // <FirmwarePackage><Module><ID>A</ID><Version>1.0</Version><Filename>a.bin</Filename></Module></FirmwarePackage>.
                serializedString = doc.InnerXml;
            }
            return serializedString;
        }

        public static Dictionary<string, Dictionary<string,string>> DeserializeFirmwarePackage(string serializedData)
        {
            Dictionary<string, Dictionary<string, string>> dict = new Dictionary<string, Dictionary<string, string>>();
            if (!string.IsNullOrEmpty(serializedData))
            {
                XmlDocument doc = new XmlDocument();
                doc.LoadXml(serializedData);
                // The path "/FirmwarePackage/Module" selects only Module elements directly under
                // the root element.
                string xpath = "/" + firmwarePackageRootNodeName + "/" + moduleNodeName;
                foreach (XmlNode moduleNode in doc.SelectNodes(xpath))
                {
                    Dictionary<string, string> node = new Dictionary<string, string>();
                    string keyString = string.Empty;
                    foreach (XmlNode n in moduleNode.ChildNodes)
                    { 
                        // The ID child is matched case-insensitively; if two modules share an ID,
                        // the later one replaces the earlier in the result.
                        if (n.Name.ToUpper().CompareTo("ID") == 0)
                        {
                            keyString = n.InnerXml;
                        }
                        else
                        {
                            // Other children are keyed by their element name exactly as written,
                            // so a lowercase <version> would not be found under "Version".
                            node[n.Name] = n.InnerXml;
                        }
                    }
                    dict[keyString] = node;
                }

            }
            return dict;
        }

    }
}
