/*
 * Defines the steps for converting an existing template: deciding whether it needs conversion,
 * reading and validating it, then turning selected XML nodes into content controls.
 */
using System.Xml;

namespace Selmetra.Thermography.SmartView.Reporting.Docx
{
    internal interface IConvertExistingTemplate
    {
        bool IsTemplateRequiredConversion(string strExistingTemplatePath);
        bool IsTemplateContainsXMLTag(string strExistingTemplatePath);
        int ReadTemplate(string strExistingTemplatePath);
        bool ValidateTemplate();
        void ConvertXMLToContentControl(XmlNodeList xmlnodelstForTheSelectNodes);
    }
}
