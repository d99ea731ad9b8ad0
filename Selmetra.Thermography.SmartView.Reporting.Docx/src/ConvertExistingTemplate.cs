/*
 * Turns legacy custom XML markup in a Word package into content controls.
 * ConvertXMLToContentControl opens the source through PackageHelper and has ProcessXmlNodes pass
 * the first remaining w:customXml of the main document to ConvertScript until none is left. It
 * then strips leftover w:customXmlPr, stores the part, runs ConvertHeaderFooter on the six header
 * and footer parts, and saves to the destination path. Every new control takes its w:id from the
 * single static Random.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using System.Xml;

namespace Selmetra.Thermography.SmartView.Reporting.Docx
{
    public class ConvertExistingTemplate
    {
        /// <summary>
        /// Shared across instances and both conversion paths. Each Next() result, a non-negative
        /// int such as 12345, becomes a control's w:id; in the main document it also becomes the
        /// docPart name DefaultPlaceholder_12345 and the run rsidR.
        /// </summary>
        public static Random rdmNumber = new Random();

        public string DocFilePath { get; set; }

        public ConvertExistingTemplate()
        {
        }

        private bool IsTemplateContainsXMLTag(string strExistingTemplatePath)
        {
            return true;
        }
        /// <summary>
        /// Method to read the existingTemplate
        /// </summary>
        /// <returns>Returns 
        ///     0 - Condition Failed</returns>
        private int ReadTemplate(string strExistingTemplatePath)
        {
            return 0;
        }

        private bool ValidateTemplate()
        {
            return true;
        }
        /// <summary>
        /// True only when the main document part has at least one w:customXml at any depth. Any
        /// exception while opening or querying the package gives false instead of propagating.
        /// </summary>
        public bool IsTemplateRequiredConversion(string strExistingTemplatePath)
        {
            try
            {
                using (PackageHelper package = new PackageHelper(strExistingTemplatePath))
                {
                XmlDocument simpDoc = package.GetDocPart(PackageHelper.Contextex.Document);
                XmlNode rootNodeCustomXml = simpDoc.SelectSingleNode("/");
                XmlNodeList allCustomXmlNodes = rootNodeCustomXml.SelectNodes(Constants.SELECT_CUSTOM_XML_ELEMENT_CUSTOM_XML, Namespaces.NamespaceManager);

                if (allCustomXmlNodes.Count > 0)
                {
                    return true;
                }
                else
                {
                    return false;
                }
                }
            }
            catch (Exception)
            {
                return false;                
            }
        }

        /// <summary>
        /// Method to Convert the Existing Template
        /// </summary>
        public void ConvertXMLToContentControl(string strFileSourcePath, string strFileDestPath)
        {
            // There is no catch here, so failures propagate to the caller; the finally block still
            // forces a collection after the using block has disposed the package.
            try
            {
                DocFilePath = strFileSourcePath;
                using (PackageHelper package = new PackageHelper(DocFilePath))
                {
                    XmlDocument docx = package.GetDocPart(PackageHelper.Contextex.Document);
                    XmlNode rootNodeCustomXml = docx.SelectSingleNode("/");
                    XmlNodeList allCustomXmlNodes = rootNodeCustomXml.SelectNodes(Constants.SELECT_CUSTOM_XML_ELEMENT_CUSTOM_XML, Namespaces.NamespaceManager);

                    // Order matters here. InnerXml copied by ConvertScript can carry w:customXmlPr
                    // elements into the new content, and RemoveXmlCustomPr then clears every one
                    // still in the part before the part is stored.
                    ProcessXmlNodes(docx, allCustomXmlNodes, package, PackageHelper.Contextex.Document, rootNodeCustomXml);
                    RemoveXmlCustomPr(docx, rootNodeCustomXml, package, PackageHelper.Contextex.Document);
                    //Set the new part
                    package.SetPart(PackageHelper.Contextex.Document, docx);
                    ConvertHeaderFooter(package, PackageHelper.Contextex.DefaultHeader);
                    ConvertHeaderFooter(package, PackageHelper.Contextex.DefaultFooter);
                    ConvertHeaderFooter(package, PackageHelper.Contextex.EvenPageHeader);
                    ConvertHeaderFooter(package, PackageHelper.Contextex.EvenPageFooter);
                    ConvertHeaderFooter(package, PackageHelper.Contextex.FirstPageHeader);
                    ConvertHeaderFooter(package, PackageHelper.Contextex.FirstPageFooter);
                    package.Save(strFileDestPath);
                }
            }
            finally
            {
                System.GC.Collect();
            }
        }

        public void ProcessXmlNodes(XmlDocument docx, XmlNodeList allCustomXmlNodes, PackageHelper package,
                                                        PackageHelper.Contextex docUri, XmlNode rootNode)
        {
            // Each pass converts the first w:customXml in document order and then re-runs the
            // query. The replacement is freshly parsed from text, including any nested w:customXml
            // copied from the InnerXml, so an earlier list would point at detached nodes.
            while (allCustomXmlNodes.Count != 0)
            {               
                ConvertScript(docx, allCustomXmlNodes.Item(0), package, docUri);
                rootNode = docx.SelectSingleNode("/");
                allCustomXmlNodes = rootNode.SelectNodes(Constants.SELECT_CUSTOM_XML_ELEMENT_CUSTOM_XML, Namespaces.NamespaceManager);
            }
        }

        /// <summary>
        /// Method to Convert the custom XML attributes to SDT attributes
        /// </summary>
        /// <param name="docx">document holding the node</param>
        /// <param name="customXmlParentNode">custom XML node to convert</param>
        private XmlNode ConvertScript(XmlDocument docx, XmlNode customXmlParentNode, PackageHelper package, PackageHelper.Contextex docUri)
        {
            #region variables
            XmlNode parentCustomXmlNode = null;
            List<XmlAttribute> otherAttributes = new List<XmlAttribute>();
            #endregion variables            

            // Clones of every attribute except w:element are taken before any change, because
            // RemoveAll later strips the original element's attributes.
            foreach (XmlAttribute attr in customXmlParentNode.Attributes)
            {
                if (string.Compare(attr.Name, "w:element", StringComparison.OrdinalIgnoreCase) != 0)
                {
                    otherAttributes.Add((XmlAttribute)attr.Clone());
                }
            }
            // Only the first w:element attribute is acted on; with none, nothing changes and null
            // is returned.
            foreach (XmlAttribute attr in customXmlParentNode.Attributes)
            {
                if (string.Compare(attr.Name, "w:element", StringComparison.OrdinalIgnoreCase) == 0)
                {
                    parentCustomXmlNode = customXmlParentNode;
                    string tagAttrbtValue = attr.Value;
                    string strElement = string.Empty;
                    string rdmNum = string.Empty;
                    rdmNum = ConvertExistingTemplate.rdmNumber.Next().ToString();                    
                    // The markup is built as text with its own w namespace declaration so that it
                    // parses on its own. Alias and tag both carry the element name, so
                    // w:element="Customer" yields alias and tag Customer.
                    strElement = "<w:sdt xmlns:w=\"http://schemas.openxmlformats.org/wordprocessingml/2006/main\" ><w:sdtPr><w:alias w:val='" + tagAttrbtValue + "' /><w:tag w:val='" + tagAttrbtValue + "' /><w:id w:val='" + rdmNum + "' /><w:placeholder>";
                    string strCustomPr = "";
                    // Properties are read only when w:customXmlPr is the first child, and
                    // ConvertCustomPr also deletes the w:attr nodes it reads.
                    if (customXmlParentNode.HasChildNodes && customXmlParentNode.FirstChild.Name == "w:customXmlPr")
                    {
                        strCustomPr = ConvertCustomPr(customXmlParentNode);
                    }
                    strElement += "<w:docPart w:val='DefaultPlaceholder_" + rdmNum + "'/>";
                    strElement += "</w:placeholder><w:showingPlcHdr/></w:sdtPr><w:sdtContent>";
                    // With no name/value text, the original content moves into w:sdtContent.
                    // Otherwise that content is dropped and replaced by one run whose text is
                    // escaped, so an & or < in a value becomes an entity.
                    if (strCustomPr == "")
                    {
                        strElement += customXmlParentNode.InnerXml;
                    }
                    else
                    {
                        strElement += "<w:r w:rsidR='" + rdmNum + "'><w:t>" + System.Security.SecurityElement.Escape(strCustomPr) + "</w:t></w:r>";
                    }
                    strElement += "</w:sdtContent></w:sdt>";
                    XmlTextReader xTextReader = new XmlTextReader(new StringReader(strElement));
                    XmlNode newNode = docx.ReadNode(xTextReader);
                    foreach (XmlAttribute otherAttribute in otherAttributes)
                    {
                        newNode.Attributes.Append(otherAttribute);
                    }
                    // A detached element is left in place and returned unchanged; after a
                    // successful replacement the method returns null.
                    if (parentCustomXmlNode.ParentNode == null)
                    {
                        break;
                    }
                    // The new node is inserted first, while the old element still anchors the
                    // position, and the old element is then emptied and detached.
                    parentCustomXmlNode.ParentNode.InsertBefore(newNode, parentCustomXmlNode);
                    parentCustomXmlNode.RemoveAll();
                    parentCustomXmlNode.ParentNode.RemoveChild(parentCustomXmlNode);
                    parentCustomXmlNode = null;
                    break;
                }
            }
            return parentCustomXmlNode;
        }

        /// <summary>
        /// Joins each w:attr found anywhere below the node, nested w:customXml included, as "name:
        /// value", skipping pairs with an empty name or value. ", " follows a pair unless it came
        /// from the last w:attr. For example, Unit/C then Max/80 give "Unit: C, Max: 80".
        /// </summary>
        public string ConvertCustomPr(System.Xml.XmlNode insertNode)
        {
            //Find all attr nodes below the given node
            XmlNodeList xmlNodeList = insertNode.SelectNodes(".//w:attr", Namespaces.NamespaceManager);
            string strCustomPr = string.Empty;
            int nForCnt = 0; int nAttrNodeCnt = xmlNodeList.Count;
            //Build the name/value list from the attr nodes
            foreach (XmlNode attrNode in xmlNodeList)
            {
                string strAttrbtNameValue = "";
                string strAttrbtValValue = "";
                foreach (XmlAttribute attr in attrNode.Attributes)
                {
                    if (String.Compare(attr.Name, "w:name", true) == 0)
                    {
                        strAttrbtNameValue = attr.Value;
                    }
                    if (String.Compare(attr.Name, "w:val", true) == 0)
                    {
                        strAttrbtValValue = attr.Value;
                    }
                }
                nForCnt++;
                if (!string.IsNullOrEmpty(strAttrbtNameValue) && !string.IsNullOrEmpty(strAttrbtValValue))
                {
                    strCustomPr = strCustomPr + strAttrbtNameValue + ": " + strAttrbtValValue;
                    if (nForCnt != nAttrNodeCnt)
                    {
                        strCustomPr = strCustomPr + ", ";
                    }
                }
            }

            //Remove all the attr nodes and their child nodes
            foreach (XmlNode attrNode in xmlNodeList)
            {
                attrNode.RemoveAll();
                attrNode.ParentNode.RemoveChild(attrNode);
            }

            return strCustomPr;
        }
        /// <summary>
        /// Method to remove all the customXmlPr nodes and their child nodes
        /// </summary>
        public void RemoveXmlCustomPr(XmlDocument docx, XmlNode rootNode, PackageHelper package, PackageHelper.Contextex docUri)
        {
            //Find all customXmlPr nodes
            XmlNodeList xmlNodeList = rootNode.SelectNodes(Constants.SELECT_CUSTOM_XML_ELEMENT_CUSTOM_XML_PR, Namespaces.NamespaceManager);
            //Remove all the nodes customPr and its child nodes
            foreach (XmlNode attrNode in xmlNodeList.Cast<XmlNode>().ToList())
            {
                attrNode.RemoveAll();
                attrNode.ParentNode.RemoveChild(attrNode);
            }
        }

        /// <summary>
        /// Rebuilds every w:sdt in the part that carries a w:element attribute as a temporary
        /// content control around its original inner XML, then stores the part. A part that
        /// GetDocPart returns as null is left alone.
        /// </summary>
        public void ConvertHeaderFooter(PackageHelper package, PackageHelper.Contextex docUri)
        {
            XmlDocument simpDoc = package.GetDocPart(docUri);
            if (simpDoc != null)
            {
                XmlNodeList xmlNodeList = simpDoc.SelectNodes(Constants.SELECT_CUSTOM_XML_ELEMENT_STARTING_AT_ROOT_NODE, Namespaces.NamespaceManager);
                // Reverse document order handles inner elements before their ancestors, so an
                // outer element's InnerXml, copied when it is rebuilt, already holds the rebuilt
                // inner controls.
                foreach (XmlNode node in xmlNodeList.Cast<XmlNode>().Reverse())
                {
                    foreach (XmlAttribute attr in node.Attributes)
                    {
                        if (string.Compare(attr.Name, "w:element", StringComparison.OrdinalIgnoreCase) == 0)
                        {
                            XmlNode target = node;
                            string strTag = attr.Value;
                            // Only a direct w:customXmlPr child is removed, so that it is not
                            // copied into the new content. Unlike the main-document pass, other
                            // attributes are not carried over and no text replaces the content.
                            XmlNode customPr = node.SelectSingleNode("w:customXmlPr", Namespaces.NamespaceManager);
                            if (customPr != null) node.RemoveChild(customPr);
                            XmlTextReader xTextReader = new XmlTextReader(new StringReader("<w:sdt xmlns:w=\"http://schemas.openxmlformats.org/wordprocessingml/2006/main\" ><w:sdtPr><w:alias w:val='" + strTag + "' /><w:tag w:val='" + strTag + "' /><w:id w:val='" + ConvertExistingTemplate.rdmNumber.Next() + "' /><w:placeholder/><w:showingPlcHdr /><w:temporary /></w:sdtPr><w:sdtContent>" + node.InnerXml + "</w:sdtContent></w:sdt>"));
                            XmlNode newNode = simpDoc.ReadNode(xTextReader);
                            // If parsing yields nothing or the element is detached, the element
                            // stays as it was, and the break still ends the attribute loop.
                            if (newNode != null && target.ParentNode != null)
                            {
                                target.ParentNode.InsertBefore(newNode, target);
                                target.RemoveAll();
                                target.ParentNode.RemoveChild(target);
                            }
                            break;
                        }
                    }
                }
                // The part's XML is written to standard output before being stored, even when no
                // element changed.
                simpDoc.Save(Console.Out);
                package.SetPart(docUri, simpDoc);
            }
        }


    }
}
