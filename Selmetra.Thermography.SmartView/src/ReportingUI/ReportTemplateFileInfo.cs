/*
 * Reads a Word template's document properties once, when the object is built, and exposes its file
 * name, display name and description as read-only values. An empty template name falls back to a
 * name derived from the file name.
 */
using System.Collections.Generic;

using Selmetra.Thermography.SmartView.Reporting.Docx;

namespace Selmetra.Thermography.SmartView.ReportingUI
{
    public class ReportTemplateFileInfo
    {
        private readonly string filename;

        private string description;

        private string displayName;

        public ReportTemplateFileInfo(string filenameParam)
        {
            filename = filenameParam;
            GetTemplateFileInfo(filename);
        }

        public string Filename => filename;

        public string DisplayName => displayName;

        public string Description => description;

        private void GetTemplateFileInfo(string filename)
        {
            displayName = string.Empty;
            description = string.Empty;

            DocxTagTranslator tagTranslator = new DocxTagTranslator();
            Dictionary<DocxTagTranslator.DocxProperties, string> dict = tagTranslator.GetDocumentProperties(filename);
            displayName = dict[DocxTagTranslator.DocxProperties.TemplateName];
            if (string.IsNullOrEmpty(displayName))
            {
                // Lowercasing first makes the ".docx" removal ignore case, so "Site.DOCX" becomes
                // "site". Any directory part of the file name is kept.
                displayName = filename.ToLower().Replace(".docx", "");
            }

            description = dict[DocxTagTranslator.DocxProperties.TemplateDescription];
        }
    }
}
