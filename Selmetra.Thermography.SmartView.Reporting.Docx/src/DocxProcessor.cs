using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Xml;
using Selmetra.Thermography.IRAccess;
using Selmetra.Thermography.IRAccess.Language;
using Selmetra.Thermography.IRAccess.Utilities;
using Selmetra.Thermography.SmartView.Base.RenderingEngine;
using Selmetra.Thermography.SmartView.Base.Settings;
using Selmetra.Thermography.SmartView.Components;

namespace Selmetra.Thermography.SmartView.Reporting.Docx
{
    /// <summary>
    /// Generates a report in the background. The body of the template is written once per image,
    /// and each content control in it is filled with what the rendering engine answers for the
    /// control's tag (text, a picture or tables). Tags the engine does not know are looked up in
    /// the report settings. With a table of contents, each image's part starts with a "_Toc"
    /// bookmark and a "!~id~!" marker, so that the page numbers can be found in a PDF rendering
    /// and written in by DocxTagTranslator.InsertTOCPageNumbers.
    /// </summary>
    public class DocxProcessor : BackgroundWorker
    {
        private const string UNKNOWN_REQUEST = "MESSAGE_THE_REQUEST_NAME_WAS_NOT_SPECIFIED_OR_IS_INCORRECT";
        private const long MAX_IMAGE_WIDTH_EMU = 5486400; // 6 inches
        private const long EMU_PER_PIXEL = 9525;          // at 96 dpi

        private PackageHelper package;
        private XmlDocument document;
        private int pictureCount;

        public RenderingEngine RenderingEngine { get; set; }
        public string TemplateFile { get; set; }
        public string OutputFileName { get; set; }
        public string ParentLanguage { get; set; }
        public TemperatureUnit DefaultTempUnit { get; set; }
        public MeasurementUnitSystem DefaultDistanceUnit { get; set; }
        public IXMLReportSettings ReportSettings { get; set; }
        public bool SaveFilesAsJPG { get; set; }
        public string SeverityInfoData { get; set; }
        public List<string> IS2FileList { get; set; }
        public ImageCache ImageCache { get; set; }
        public List<TOC> TocEntries { get; private set; }
        public string ErrorMessage { get; set; }
        public string WarningMessage { get; set; }

        public DocxProcessor()
        {
            TocEntries = new List<TOC>();
            IS2FileList = new List<string>();
        }

        /// <summary>
        /// A failure is reported as a cancelled run with the reason in ErrorMessage, which is what
        /// the completion handlers show.
        /// </summary>
        protected override void OnDoWork(DoWorkEventArgs e)
        {
            TocEntries = new List<TOC>();
            pictureCount = 0;
            Constants.SEVERITYINFO = SeverityInfoData ?? string.Empty;
            try
            {
                using (package = new PackageHelper(TemplateFile))
                {
                    document = package.GetDocPart(PackageHelper.Contextex.Document);
                    XmlNode body = document.SelectSingleNode("/w:document/w:body", Namespaces.NamespaceManager);

                    // The template's blocks, without the closing section properties.
                    List<XmlNode> templateBlocks = new List<XmlNode>();
                    foreach (XmlNode node in body.ChildNodes)
                    {
                        if (node.LocalName != "sectPr")
                        {
                            templateBlocks.Add(node);
                        }
                    }
                    foreach (XmlNode node in templateBlocks)
                    {
                        body.RemoveChild(node);
                    }
                    XmlNode sectPr = body.FirstChild;

                    bool withToc = GetSetting("IncTableOfContents");
                    if (withToc)
                    {
                        string heading = LanguageLookup.GetTranslationStatic("TABLE_OF_CONTENTS", Language);
                        body.InsertBefore(Paragraph(Run(string.IsNullOrEmpty(heading) ? "Table of Contents" : heading, null)), sectPr);
                    }
                    XmlNode tocEnd = withToc ? body.InsertBefore(W("p"), sectPr) : null;

                    for (int i = 0; i < IS2FileList.Count; i++)
                    {
                        if (CancellationPending)
                        {
                            e.Cancel = true;
                            return;
                        }

                        string fileName = IS2FileList[i];
                        bool loadedHere = false;
                        IsiImage image = ImageCache != null ? ImageCache.Peek(fileName) as IsiImage : null;
                        if (image == null)
                        {
                            image = ImageLoader.LoadImage(fileName);
                            loadedHere = image != null;
                        }

                        try
                        {
                            if (i > 0 && GetSetting("DetailPageBreak"))
                            {
                                XmlElement pageBreak = W("br");
                                pageBreak.SetAttribute("type", Namespaces.WordprocessingML, "page");
                                XmlElement breakRun = W("r");
                                breakRun.AppendChild(pageBreak);
                                body.InsertBefore(Paragraph(breakRun), sectPr);
                            }
                            if (withToc)
                            {
                                AddTocEntry(body, sectPr, tocEnd, Path.GetFileName(fileName), (i + 1).ToString());
                            }
                            foreach (XmlNode block in templateBlocks)
                            {
                                XmlNode copy = body.InsertBefore(block.CloneNode(true), sectPr);
                                FillContentControls(copy, image);
                            }
                        }
                        finally
                        {
                            if (loadedHere)
                            {
                                ImageLoader.UnloadImage(image);
                            }
                        }

                        ReportProgress((i + 1) * 100 / IS2FileList.Count);
                    }

                    package.SetPart(PackageHelper.Contextex.Document, document);
                    package.Save(OutputFileName);
                }
            }
            catch (Exception ex)
            {
                ErrorMessage = ex.Message;
                e.Cancel = true;
            }
            finally
            {
                package = null;
                document = null;
            }
        }

        public new void ReportProgress(int percentProgress)
        {
            if (WorkerReportsProgress)
            {
                base.ReportProgress(percentProgress);
            }
        }

        /// <summary>
        /// Takes a node out of the document. A run left with nothing but its properties goes too.
        /// </summary>
        public void RemoveNode(XmlDocument document, XmlNode node)
        {
            XmlNode parent = node.ParentNode;
            if (parent == null)
            {
                return;
            }
            parent.RemoveChild(node);
            if (parent.LocalName == "r" && parent.ParentNode != null && parent.SelectSingleNode("*[local-name()!='rPr']") == null)
            {
                parent.ParentNode.RemoveChild(parent);
            }
        }

        private string Language
        {
            get { return string.IsNullOrEmpty(ParentLanguage) ? "en" : ParentLanguage; }
        }

        private bool GetSetting(string name)
        {
            return ReportSettings != null && ReportSettings.GetBool(name);
        }

        /// <summary>
        /// A heading paragraph with the bookmark "_Toc{id}" and the marker "!~id~!", and at the end
        /// of the contents list a line with the name and a PAGEREF field for the page number.
        /// </summary>
        private void AddTocEntry(XmlNode body, XmlNode sectPr, XmlNode tocEnd, string name, string id)
        {
            TocEntries.Add(new TOC(name, id));

            XmlElement start = W("bookmarkStart");
            start.SetAttribute("id", Namespaces.WordprocessingML, id);
            start.SetAttribute("name", Namespaces.WordprocessingML, "_Toc" + id);
            XmlElement end = W("bookmarkEnd");
            end.SetAttribute("id", Namespaces.WordprocessingML, id);
            XmlElement heading = Paragraph(start);
            heading.AppendChild(Run(name, null));
            heading.AppendChild(Run("!~" + id + "~!", null));
            heading.AppendChild(end);
            body.InsertBefore(heading, sectPr);

            XmlElement line = Paragraph(Run(name + "\t", null));
            line.AppendChild(FieldChar("begin"));
            XmlElement instr = W("instrText");
            instr.SetAttribute("xml:space", "preserve");
            instr.InnerText = " PAGEREF _Toc" + id + " \\h ";
            XmlElement instrRun = W("r");
            instrRun.AppendChild(instr);
            line.AppendChild(instrRun);
            line.AppendChild(FieldChar("end"));
            body.InsertBefore(line, tocEnd);
        }

        private void FillContentControls(XmlNode root, IsiImage image)
        {
            XmlNodeList controls = root.SelectNodes("descendant-or-self::w:sdt", Namespaces.NamespaceManager);
            foreach (XmlNode control in controls)
            {
                XmlElement tag = control.SelectSingleNode("w:sdtPr/w:tag", Namespaces.NamespaceManager) as XmlElement;
                XmlNode content = control.SelectSingleNode("w:sdtContent", Namespaces.NamespaceManager);
                // A control inside one that was already filled has left the document.
                if (tag == null || content == null || !IsInDocument(control))
                {
                    continue;
                }

                object contents = Render(tag.GetAttribute("val", Namespaces.WordprocessingML), content.InnerText, image);
                XmlNode placeholder = control.SelectSingleNode("w:sdtPr/w:showingPlcHdr", Namespaces.NamespaceManager);
                if (placeholder != null)
                {
                    placeholder.ParentNode.RemoveChild(placeholder);
                }
                XmlNode runProperties = content.SelectSingleNode(".//w:rPr", Namespaces.NamespaceManager);
                bool inline = control.ParentNode.LocalName == "p" || control.ParentNode.LocalName == "hyperlink";
                content.RemoveAll();

                List<XmlElement> runs = new List<XmlElement>();
                if (contents is Image)
                {
                    runs.Add(Picture((Image)contents));
                }
                else if (contents is List<DataTable>)
                {
                    // Tables stand between paragraphs: an inline control's go after its paragraph.
                    XmlNode anchor = inline ? control.ParentNode : null;
                    foreach (DataTable table in (List<DataTable>)contents)
                    {
                        XmlElement wordTable = Table(table, runProperties);
                        if (wordTable == null)
                        {
                            continue;
                        }
                        if (anchor != null)
                        {
                            anchor = anchor.ParentNode.InsertAfter(wordTable, anchor);
                            anchor = anchor.ParentNode.InsertAfter(W("p"), anchor);
                        }
                        else
                        {
                            content.AppendChild(wordTable);
                            content.AppendChild(W("p"));
                        }
                    }
                    continue;
                }
                else if (contents is Dictionary<string, List<IsiImage>>)
                {
                    foreach (List<IsiImage> references in ((Dictionary<string, List<IsiImage>>)contents).Values)
                    {
                        foreach (IsiImage reference in references)
                        {
                            Image picture = Request("MAIN_IMAGE", reference, null) as Image;
                            if (picture != null)
                            {
                                runs.Add(Picture(picture));
                            }
                        }
                    }
                }
                else if (contents != null)
                {
                    runs.Add(Run(contents.ToString(), runProperties));
                }

                if (inline)
                {
                    runs.ForEach(r => content.AppendChild(r));
                }
                else
                {
                    XmlElement paragraph = W("p");
                    runs.ForEach(r => paragraph.AppendChild(r));
                    content.AppendChild(paragraph);
                }
            }
        }

        private bool IsInDocument(XmlNode node)
        {
            while (node != null && node.NodeType != XmlNodeType.Document)
            {
                node = node.ParentNode;
            }
            return node != null;
        }

        /// <summary>
        /// The tag names a request of the engine (as is, upper-cased, with "_TAG", or as a tag of
        /// ParentLanguage turned back into English), else a report setting. The control's own text
        /// may carry options as "name: value, name: value" (what template conversion writes).
        /// </summary>
        private object Render(string tag, string text, IsiImage image)
        {
            Dictionary<string, object> options = new Dictionary<string, object>();
            foreach (string option in text.Split(','))
            {
                string[] pair = option.Split(':');
                if (pair.Length == 2 && pair[0].Trim().Length > 0)
                {
                    options[pair[0].Trim()] = pair[1].Trim();
                }
            }

            string name = LanguageLookup.MakeIntoTagS(tag).ToUpperInvariant();
            List<string> names = new List<string> { name, name + "_TAG" };
            if (Language != "en")
            {
                try
                {
                    string english = new LanguageLookup().FindInLanguage(tag.Replace('_', ' '), Language, "en");
                    if (!string.IsNullOrEmpty(english))
                    {
                        names.Add(LanguageLookup.MakeIntoTagS(english).ToUpperInvariant());
                    }
                }
                catch (KeyNotFoundException)
                {
                }
            }

            foreach (string requestName in names)
            {
                bool known;
                object contents = Request(requestName, image, options, out known);
                if (known)
                {
                    return contents;
                }
            }

            if (ReportSettings != null)
            {
                string property = name == "COMPANY_LOGO" ? "Logo" : string.Empty;
                if (property.Length == 0)
                {
                    foreach (string word in name.Split('_'))
                    {
                        if (word.Length > 0)
                        {
                            property += word.Substring(0, 1) + word.Substring(1).ToLowerInvariant();
                        }
                    }
                }
                return ReportSettings.Get(property);
            }
            return null;
        }

        private object Request(string requestName, IsiImage image, Dictionary<string, object> options)
        {
            bool known;
            return Request(requestName, image, options, out known);
        }

        private object Request(string requestName, IsiImage image, Dictionary<string, object> options, out bool known)
        {
            Dictionary<string, object> args = new Dictionary<string, object>();
            if (options != null)
            {
                foreach (KeyValuePair<string, object> option in options)
                {
                    args[option.Key] = option.Value;
                }
            }
            args[RenderingEngine.REQUEST_NAME] = requestName;
            args[RenderingEngine.REQUEST_IS2] = image;
            args[RenderingEngine.REQUEST_LANGUAGE] = Language;
            args[RenderingEngine.REQUEST_SETTINGS] = ReportSettings;
            args[RenderingEngine.REQUEST_TEMP_UNIT] = DefaultTempUnit;
            args[RenderingEngine.REQUEST_DISTANCE_UNIT] = DefaultDistanceUnit;

            Result result = RenderingEngine.Request(args) as Result;
            known = result != null && result.ErrorMessage != UNKNOWN_REQUEST;
            if (result != null && !string.IsNullOrEmpty(result.WarningMessage))
            {
                WarningMessage += result.WarningMessage;
            }
            return result != null ? result.Contents : null;
        }

        private XmlElement W(string localName)
        {
            return document.CreateElement("w", localName, Namespaces.WordprocessingML);
        }

        private XmlElement Paragraph(XmlNode child)
        {
            XmlElement paragraph = W("p");
            paragraph.AppendChild(child);
            return paragraph;
        }

        private XmlElement FieldChar(string type)
        {
            XmlElement fieldChar = W("fldChar");
            fieldChar.SetAttribute("fldCharType", Namespaces.WordprocessingML, type);
            XmlElement run = W("r");
            run.AppendChild(fieldChar);
            return run;
        }

        /// <summary>
        /// A run of text; line breaks become w:br and tabs w:tab.
        /// </summary>
        private XmlElement Run(string text, XmlNode runProperties)
        {
            XmlElement run = W("r");
            if (runProperties != null)
            {
                run.AppendChild(runProperties.CloneNode(true));
            }
            string[] lines = text.Replace("\r\n", "\n").Split('\n');
            for (int i = 0; i < lines.Length; i++)
            {
                if (i > 0)
                {
                    run.AppendChild(W("br"));
                }
                string[] parts = lines[i].Split('\t');
                for (int j = 0; j < parts.Length; j++)
                {
                    if (j > 0)
                    {
                        run.AppendChild(W("tab"));
                    }
                    if (parts[j].Length == 0)
                    {
                        continue;
                    }
                    XmlElement t = W("t");
                    t.SetAttribute("xml:space", "preserve");
                    t.InnerText = parts[j];
                    run.AppendChild(t);
                }
            }
            return run;
        }

        /// <summary>
        /// A run holding the picture, stored in the package as PNG (JPEG with SaveFilesAsJPG) and
        /// scaled down to the text width.
        /// </summary>
        private XmlElement Picture(Image picture)
        {
            pictureCount++;
            string extension = SaveFilesAsJPG ? "jpeg" : "png";
            string partName = "media/report_image" + pictureCount + "." + extension;
            byte[] data;
            using (MemoryStream stream = new MemoryStream())
            {
                picture.Save(stream, SaveFilesAsJPG ? ImageFormat.Jpeg : ImageFormat.Png);
                data = stream.ToArray();
            }
            package.CreateNewPart(new Uri("/word/" + partName, UriKind.Relative), "image/" + extension, data);
            string relationshipId = package.CreateRelationship(PackageHelper.Contextex.Document, new Uri(partName, UriKind.Relative));

            long cx = picture.Width * EMU_PER_PIXEL;
            long cy = picture.Height * EMU_PER_PIXEL;
            if (cx > MAX_IMAGE_WIDTH_EMU)
            {
                cy = cy * MAX_IMAGE_WIDTH_EMU / cx;
                cx = MAX_IMAGE_WIDTH_EMU;
            }

            XmlDocumentFragment fragment = document.CreateDocumentFragment();
            fragment.InnerXml = string.Format(
                "<w:r xmlns:w=\"{0}\"><w:drawing><wp:inline xmlns:wp=\"{1}\" distT=\"0\" distB=\"0\" distL=\"0\" distR=\"0\">" +
                "<wp:extent cx=\"{2}\" cy=\"{3}\"/><wp:docPr id=\"{4}\" name=\"Picture {4}\"/>" +
                "<a:graphic xmlns:a=\"{5}\"><a:graphicData uri=\"http://schemas.openxmlformats.org/drawingml/2006/picture\">" +
                "<pic:pic xmlns:pic=\"http://schemas.openxmlformats.org/drawingml/2006/picture\">" +
                "<pic:nvPicPr><pic:cNvPr id=\"{4}\" name=\"{6}\"/><pic:cNvPicPr/></pic:nvPicPr>" +
                "<pic:blipFill><a:blip xmlns:r=\"{7}\" r:embed=\"{8}\"/><a:stretch><a:fillRect/></a:stretch></pic:blipFill>" +
                "<pic:spPr><a:xfrm><a:off x=\"0\" y=\"0\"/><a:ext cx=\"{2}\" cy=\"{3}\"/></a:xfrm><a:prstGeom prst=\"rect\"><a:avLst/></a:prstGeom></pic:spPr>" +
                "</pic:pic></a:graphicData></a:graphic></wp:inline></w:drawing></w:r>",
                Namespaces.WordprocessingML, Namespaces.WordprocessingDrawing, cx, cy, 1000 + pictureCount,
                Namespaces.DrawingML, Path.GetFileName(partName), Namespaces.Relationships, relationshipId);
            return (XmlElement)fragment.FirstChild;
        }

        /// <summary>
        /// A bordered table of the data table's filled columns; index columns stay out. A header row
        /// is written when the columns carry captions of their own. Null for a table with no rows.
        /// </summary>
        private XmlElement Table(DataTable table, XmlNode runProperties)
        {
            if (table.Rows.Count == 0)
            {
                return null;
            }
            List<DataColumn> columns = new List<DataColumn>();
            bool header = false;
            foreach (DataColumn column in table.Columns)
            {
                bool filled = false;
                foreach (DataRow row in table.Rows)
                {
                    filled |= !row.IsNull(column) && row[column].ToString().Length > 0;
                }
                if (filled && !column.ColumnName.EndsWith("Index"))
                {
                    columns.Add(column);
                    header |= column.Caption != column.ColumnName;
                }
            }

            XmlElement wordTable = W("tbl");
            XmlDocumentFragment properties = document.CreateDocumentFragment();
            properties.InnerXml = string.Format("<w:tblPr xmlns:w=\"{0}\"><w:tblW w:w=\"0\" w:type=\"auto\"/><w:tblBorders>" +
                "<w:top w:val=\"single\" w:sz=\"4\"/><w:left w:val=\"single\" w:sz=\"4\"/><w:bottom w:val=\"single\" w:sz=\"4\"/>" +
                "<w:right w:val=\"single\" w:sz=\"4\"/><w:insideH w:val=\"single\" w:sz=\"4\"/><w:insideV w:val=\"single\" w:sz=\"4\"/>" +
                "</w:tblBorders></w:tblPr>", Namespaces.WordprocessingML);
            wordTable.AppendChild(properties);
            XmlElement grid = W("tblGrid");
            columns.ForEach(c => grid.AppendChild(W("gridCol")));
            wordTable.AppendChild(grid);

            if (header)
            {
                wordTable.AppendChild(TableRow(columns.ConvertAll(c => c.Caption), runProperties));
            }
            foreach (DataRow row in table.Rows)
            {
                wordTable.AppendChild(TableRow(columns.ConvertAll(c => row.IsNull(c) ? string.Empty : row[c].ToString()), runProperties));
            }
            return wordTable;
        }

        private XmlElement TableRow(List<string> cells, XmlNode runProperties)
        {
            XmlElement row = W("tr");
            foreach (string cell in cells)
            {
                XmlElement wordCell = W("tc");
                wordCell.AppendChild(Paragraph(Run(cell, runProperties)));
                row.AppendChild(wordCell);
            }
            return row;
        }
    }
}
