/*
 * XPath expressions and file settings shared by the template conversion code. Each path uses the w
 * prefix, so it resolves only against a namespace manager that maps w, as
 * Namespaces.NamespaceManager does in the conversion calls.
 */
namespace Selmetra.Thermography.SmartView.Reporting.Docx
{
    public static class Constants
    {
        /// <summary>
        /// The {0} placeholder is filled with an element name or tag value, which lands inside
        /// double quotes in the predicate.
        /// </summary>
        public const string SELECT_CUSTOM_XML_ELEMENT_WITH_PARAM_STARTING_AT_CURRENT_NODE = ".//w:customXml[@w:element=\"{0}\"]";
        public const string SELECT_CONTENT_CONTROL_ELEMENT_WITH_PARAM_STARTING_AT_CURRENT_NODE = ".//w:sdt[w:sdtPr/w:tag/@w:val=\"{0}\"]";

        /// <summary>
        /// Despite its name, this selects content controls (w:sdt) at any depth, and those are the
        /// elements ConvertHeaderFooter rebuilds.
        /// </summary>
        public static string SELECT_CUSTOM_XML_ELEMENT_STARTING_AT_ROOT_NODE = ".//w:sdt";
        // Matches no node (w:val is an attribute): the tags' values are translated with their w:sdt, and
        // TranslateCustomXmlPrNodes, which uses this path, expects elements.
        public static string SELECT_CUSTOM_XML_ELEMENT_STARTING_AT_CHILD_NODE = ".//w:sdtPr/w:tag/w:val";
        public static string SELECT_CUSTOM_sdtpr_ELEMENT_STARTING_AT_CHILD_NODE = ".//w:tag";
        public static string SELECT_CUSTOM_SdtContent_ELEMENT_STARTING_AT_CHILD_NODE = ".//w:sdtContent";        
        public static string SELECT_CUSTOM_XML_ELEMENT_CUSTOM_XML_PR = ".//w:customXmlPr";
        public static string SELECT_CUSTOM_XML_ELEMENT_CUSTOM_XML = ".//w:customXml";       
        public static string EXISTING_TEMPLATE_FILENAME = @"F:\SmartView_Reporting\Doc1.docx";
        public static string SEVERITYINFO = string.Empty;
    }
}
