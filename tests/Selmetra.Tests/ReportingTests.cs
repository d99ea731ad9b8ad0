using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Drawing.Imaging;
using System.Globalization;
using System.IO;
using System.IO.Packaging;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Threading;
using System.Windows.Forms;
using System.Xml;
using Selmetra.Thermography.IRAccess.Language;
using Selmetra.Thermography.SmartView;
using Selmetra.Thermography.SmartView.Base.RenderingEngine;
using Selmetra.Thermography.SmartView.Base.Settings;
using Selmetra.Thermography.SmartView.Components;
using Selmetra.Thermography.SmartView.OpenAccessPlugIn;
using Selmetra.Thermography.SmartView.Reporting.Docx;
using Selmetra.Thermography.SmartView.ReportingUI;
using Xunit;
using AppSettings = Selmetra.Thermography.SmartView.Properties.Settings;

namespace Selmetra.Tests
{
    /// <summary>
    /// Reports (003, 021): template conversion, the template list's properties, the rendering
    /// engine's requests, a quick report from images the test makes, as DOCX and as PDF, and the
    /// report wizard; the global editor (Edit All Images) on such images.
    /// </summary>
    public class ReportingTests : IDisposable
    {
        private const string W = "http://schemas.openxmlformats.org/wordprocessingml/2006/main";
        private readonly string dir = Path.Combine(Path.GetTempPath(), "ReportingTests-" + Guid.NewGuid().ToString("N"));

        public ReportingTests()
        {
            Directory.CreateDirectory(dir);
        }

        public void Dispose()
        {
            Directory.Delete(dir, true);
        }

        /// <summary>The report settings as the report configuration answers them, by property name.</summary>
        private class Settings : Dictionary<string, object>, IXMLReportSettings
        {
            public object Get(string name)
            {
                object value;
                return TryGetValue(name, out value) ? value : null;
            }

            public bool GetBool(string name)
            {
                return Get(name) is bool && (bool)Get(name);
            }
        }

        private static string Control(string tag, string content)
        {
            return "<w:sdt><w:sdtPr><w:tag w:val=\"" + tag + "\"/><w:showingPlcHdr/></w:sdtPr><w:sdtContent>" + content + "</w:sdtContent></w:sdt>";
        }

        /// <summary>A .docx with the given body and core properties, written with the packaging classes.</summary>
        private string WriteDocx(string name, string body, string coreProperties)
        {
            string path = Path.Combine(dir, name);
            using (Package package = Package.Open(path, FileMode.Create))
            {
                Uri documentUri = new Uri("/word/document.xml", UriKind.Relative);
                WritePart(package, documentUri, "application/vnd.openxmlformats-officedocument.wordprocessingml.document.main+xml",
                    "<w:document xmlns:w=\"" + W + "\"><w:body>" + body +
                    "<w:sectPr><w:pgSz w:w=\"11906\" w:h=\"16838\"/><w:pgMar w:top=\"1440\" w:right=\"1440\" w:bottom=\"1440\" w:left=\"1440\"/></w:sectPr></w:body></w:document>");
                package.CreateRelationship(documentUri, TargetMode.Internal, "http://schemas.openxmlformats.org/officeDocument/2006/relationships/officeDocument");
                Uri coreUri = new Uri("/docProps/core.xml", UriKind.Relative);
                WritePart(package, coreUri, "application/vnd.openxmlformats-package.core-properties+xml",
                    "<cp:coreProperties xmlns:cp=\"http://schemas.openxmlformats.org/package/2006/metadata/core-properties\" xmlns:dc=\"http://purl.org/dc/elements/1.1/\">" + coreProperties + "</cp:coreProperties>");
                package.CreateRelationship(coreUri, TargetMode.Internal, "http://schemas.openxmlformats.org/package/2006/relationships/metadata/core-properties");
            }
            return path;
        }

        private static void WritePart(Package package, Uri uri, string contentType, string xml)
        {
            using (Stream stream = package.CreatePart(uri, contentType).GetStream())
            {
                byte[] data = Encoding.UTF8.GetBytes(xml);
                stream.Write(data, 0, data.Length);
            }
        }

        private static XmlDocument ReadDocument(string docx)
        {
            using (PackageHelper package = new PackageHelper(docx))
            {
                return package.GetDocPart(PackageHelper.Contextex.Document);
            }
        }

        private string WriteJpeg(string name, Color color)
        {
            string path = Path.Combine(dir, name);
            using (Bitmap bitmap = new Bitmap(64, 48))
            {
                using (Graphics g = Graphics.FromImage(bitmap))
                {
                    g.Clear(color);
                }
                bitmap.Save(path, ImageFormat.Jpeg);
            }
            return path;
        }

        /// <summary>
        /// Loads an image through the plug-ins, with an English UI (the plug-in reads its file
        /// patterns from the phrase table of the UI language).
        /// </summary>
        private static IsiImage LoadImage(string file)
        {
            CultureInfo before = Thread.CurrentThread.CurrentUICulture;
            Thread.CurrentThread.CurrentUICulture = new CultureInfo("en-US");
            try
            {
                return ImageLoader.LoadImage(file);
            }
            finally
            {
                Thread.CurrentThread.CurrentUICulture = before;
            }
        }

        [Fact]
        public void ConvertTemplate_TurnsCustomXmlTagsIntoContentControlsWithTheirAttributes()
        {
            string old = WriteDocx("old.docx",
                "<w:p><w:customXml w:element=\"MAIN_IMAGE\"><w:customXmlPr><w:attr w:name=\"Palette\" w:val=\"Ironbow\"/>" +
                "<w:attr w:name=\"SHOW_COLOR_BAR\" w:val=\"true\"/></w:customXmlPr><w:r><w:t>image</w:t></w:r></w:customXml></w:p>" +
                "<w:p><w:customXml w:element=\"IMAGE_NAME\"><w:r><w:t>name</w:t></w:r></w:customXml></w:p>", "");
            string converted = Path.Combine(dir, "converted.docx");
            ConvertExistingTemplate conversion = new ConvertExistingTemplate();

            Assert.True(conversion.IsTemplateRequiredConversion(old));
            conversion.ConvertXMLToContentControl(old, converted);

            Assert.False(conversion.IsTemplateRequiredConversion(converted));
            XmlNamespaceManager ns = Namespaces.NamespaceManager;
            XmlDocument document = ReadDocument(converted);
            Assert.Equal("Palette: Ironbow, SHOW_COLOR_BAR: true",
                document.SelectSingleNode("//w:sdt[w:sdtPr/w:tag/@w:val='MAIN_IMAGE']/w:sdtContent", ns).InnerText);
            Assert.Equal("name", document.SelectSingleNode("//w:sdt[w:sdtPr/w:tag/@w:val='IMAGE_NAME']/w:sdtContent", ns).InnerText);
        }

        // The report summary table is kept in the settings in binary form (ReportSummaryFields): a field ticked with its
        // summary left empty is still included once read back.
        [Fact]
        public void ReportSummary_FieldTickedWithAnEmptySummaryIsIncludedAfterItIsReadBack()
        {
            ReportSummary summary = new ReportSummary();
            summary.Add(true.ToString(), "Location", "");
            System.Runtime.Serialization.Formatters.Binary.BinaryFormatter formatter = new System.Runtime.Serialization.Formatters.Binary.BinaryFormatter();
            MemoryStream stored = new MemoryStream();
            formatter.Serialize(stored, summary);
            stored.Position = 0;
            ReportSummary back = (ReportSummary)formatter.Deserialize(stored);
            Assert.Equal(new[] { "Location" }, back.Included.Keys);
        }

        [Fact]
        public void TemplateProperties_GiveTitleAndDescription_OrNullWhenAbsent()
        {
            string described = WriteDocx("described.docx", "<w:p/>", "<dc:title>Site survey</dc:title><dc:description>One page per image</dc:description>");
            string bare = WriteDocx("bare.docx", "<w:p/>", "");
            DocxTagTranslator translator = new DocxTagTranslator();

            Dictionary<DocxTagTranslator.DocxProperties, string> properties = translator.GetDocumentProperties(described);
            Assert.Equal("Site survey", properties[DocxTagTranslator.DocxProperties.TemplateName]);
            Assert.Equal("One page per image", properties[DocxTagTranslator.DocxProperties.TemplateDescription]);

            properties = translator.GetDocumentProperties(bare);
            Assert.Null(properties[DocxTagTranslator.DocxProperties.TemplateName]);
            Assert.Null(properties[DocxTagTranslator.DocxProperties.TemplateDescription]);
        }

        [Fact]
        public void TranslateTemplate_GivesTagsInTheLanguagesTagFormAndTheKnownTemplatesTitle()
        {
            string template = WriteDocx("Basic.docx", "<w:p>" + Control("IMAGE_TIME", "<w:r><w:t>time</w:t></w:r>") + "</w:p>",
                "<dc:title>old</dc:title><dc:description>old</dc:description>");
            string translated = Path.Combine(dir, "translated.docx");

            new DocxTagTranslator().TranslateDocxToLanguage(template, "en", translated);

            XmlDocument document = ReadDocument(translated);
            Assert.Equal("Image_Time", document.SelectSingleNode("//w:sdt/w:sdtPr/w:tag", Namespaces.NamespaceManager).Attributes["w:val"].Value);
            Dictionary<DocxTagTranslator.DocxProperties, string> properties = new DocxTagTranslator().GetDocumentProperties(translated);
            Assert.Equal("Basic", properties[DocxTagTranslator.DocxProperties.TemplateName]);
            Assert.Equal("A basic report with one image per page.", properties[DocxTagTranslator.DocxProperties.TemplateDescription]);
        }

        [Fact]
        public void RenderingEngine_AnswersByRequestName_AndRefusesUnknownNamesAndMissingImages()
        {
            RenderingEngine engine = new RenderingEngine();
            IsiImage image = LoadImage(WriteJpeg("site.jpg", Color.Red));
            try
            {
                Result date = (Result)engine.Request(new Dictionary<string, object> { { RenderingEngine.REQUEST_NAME, "REPORT_DATE" } });
                Assert.Equal("", date.ErrorMessage);
                Assert.True(DateTime.Now - DateTime.Parse((string)date.Contents) < TimeSpan.FromMinutes(1));

                Result name = (Result)engine.Request(new Dictionary<string, object> { { RenderingEngine.REQUEST_NAME, "IMAGE_NAME" }, { RenderingEngine.REQUEST_IS2, image } });
                Assert.Equal("site.jpg", name.Contents);

                Result withoutImage = (Result)engine.Request(new Dictionary<string, object> { { RenderingEngine.REQUEST_NAME, "IMAGE_NAME" } });
                Assert.Equal("MESSAGE_THE_IR_IMAGE_FILE_SPECIFIED_WAS_NOT_FOUND_OR_WAS_INCORRECT", withoutImage.ErrorMessage);
                Assert.Null(withoutImage.Contents);

                Result unknown = (Result)engine.Request(new Dictionary<string, object> { { RenderingEngine.REQUEST_NAME, "NO_SUCH_TAG" }, { RenderingEngine.REQUEST_IS2, image } });
                Assert.Equal("MESSAGE_THE_REQUEST_NAME_WAS_NOT_SPECIFIED_OR_IS_INCORRECT", unknown.ErrorMessage);
            }
            finally
            {
                ImageLoader.UnloadImage(image);
            }
        }

        /// <summary>
        /// The quick report's path: the template is filled once per image, the DOCX is rendered to
        /// PDF to find each image's page, the page numbers go into the table of contents, and the
        /// final DOCX is turned into the PDF report.
        /// </summary>
        [Fact]
        public void QuickReport_FillsTemplatePerImage_NumbersTheContentsAndConvertsToPdf()
        {
            List<string> files = new List<string> { WriteJpeg("north wall.jpg", Color.Blue), WriteJpeg("roof.jpg", Color.Green) };
            List<IsiImage> images = files.ConvertAll(LoadImage);
            string template = WriteDocx("template.docx",
                "<w:p><w:r><w:t xml:space=\"preserve\">Image: </w:t></w:r>" + Control("IMAGE_NAME", "<w:r><w:t>name</w:t></w:r>") + "</w:p>" +
                "<w:p><w:r><w:t xml:space=\"preserve\">Company: </w:t></w:r>" + Control("COMPANY_NAME", "<w:r><w:t>company</w:t></w:r>") + "</w:p>" +
                Control("MAIN_IMAGE", "<w:p/>"), "<dc:title>Quick</dc:title>");
            string report = Path.Combine(dir, "report.docx");

            DocxProcessor processor = new DocxProcessor();
            processor.RenderingEngine = new RenderingEngine();
            processor.TemplateFile = template;
            processor.OutputFileName = report;
            processor.ReportSettings = new Settings { { "IncTableOfContents", true }, { "DetailPageBreak", true }, { "CompanyName", "Acme Surveys" } };
            processor.IS2FileList = files;
            processor.ImageCache = ImageLoader.Cache;
            processor.WorkerReportsProgress = true;
            List<int> progress = new List<int>();
            processor.ProgressChanged += (s, e) => { lock (progress) progress.Add(e.ProgressPercentage); };
            RunWorkerCompletedEventArgs completed = null;
            ManualResetEvent done = new ManualResetEvent(false);
            processor.RunWorkerCompleted += (s, e) => { completed = e; done.Set(); };
            SynchronizationContext context = SynchronizationContext.Current;
            SynchronizationContext.SetSynchronizationContext(null);
            try
            {
                processor.RunWorkerAsync();
                Assert.True(done.WaitOne(TimeSpan.FromMinutes(1)));
            }
            finally
            {
                SynchronizationContext.SetSynchronizationContext(context);
                images.ForEach(i => ImageLoader.UnloadImage(i));
            }

            Assert.False(completed.Cancelled, processor.ErrorMessage);
            XmlNamespaceManager ns = Namespaces.NamespaceManager;
            XmlDocument document = ReadDocument(report);
            XmlNodeList names = document.SelectNodes("//w:sdt[w:sdtPr/w:tag/@w:val='IMAGE_NAME']/w:sdtContent", ns);
            Assert.Equal(new[] { "north wall.jpg", "roof.jpg" }, new[] { names[0].InnerText, names[1].InnerText });
            Assert.Equal(2, document.SelectNodes("//w:sdt[w:sdtPr/w:tag/@w:val='COMPANY_NAME' and w:sdtContent='Acme Surveys']", ns).Count);
            Assert.Equal(2, document.SelectNodes("//w:sdt[w:sdtPr/w:tag/@w:val='MAIN_IMAGE']//w:drawing", ns).Count);
            Assert.Equal(0, document.SelectNodes("//w:showingPlcHdr", ns).Count);
            Assert.Contains(100, progress);

            string pdf = Path.ChangeExtension(report, ".pdf");
            Assert.True(Tools.GeneratePdf(report, pdf));
            Tools.GetPageNumber(pdf, processor.TocEntries);
            Assert.Equal(new[] { "1", "2" }, processor.TocEntries.ConvertAll(t => t.Page).ToArray());

            string numbered = Path.Combine(dir, "numbered.docx");
            new DocxTagTranslator().InsertTOCPageNumbers(report, processor.TocEntries, numbered);
            document = ReadDocument(numbered);
            Assert.DoesNotContain("!~", document.OuterXml);
            Assert.Equal(new[] { "1", "2" }, new[] {
                document.SelectNodes("//w:r[w:fldChar/@w:fldCharType='separate']/following-sibling::w:r[1]", ns)[0].InnerText,
                document.SelectNodes("//w:r[w:fldChar/@w:fldCharType='separate']/following-sibling::w:r[1]", ns)[1].InnerText });

            string final = Path.ChangeExtension(numbered, ".pdf");
            Assert.True(Tools.GeneratePdf(numbered, final));
            Assert.Equal("%PDF", Encoding.ASCII.GetString(File.ReadAllBytes(final), 0, 4));
        }

        /// <summary>An IS2 of one temperature everywhere, in the test's folder (FilePlugInTests.WriteIS2).</summary>
        private string WriteIS2(string name, double tempC)
        {
            MethodInfo write = typeof(FilePlugInTests).GetMethod("WriteIS2", BindingFlags.NonPublic | BindingFlags.Static);
            string path = Path.Combine(dir, name);
            File.Move((string)write.Invoke(null, new object[] { (Func<int, int, double>)((x, y) => tempC) }), path);
            return path;
        }

        private static object Field(object form, string name)
        {
            return form.GetType().GetField(name, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(form);
        }

        /// <summary>
        /// The wizard's Finish fills the chosen template for the checked images only, with its own
        /// report configuration's settings, and offers the renamed report for saving (declined here,
        /// which removes it).
        /// </summary>
        [Fact]
        public void Wizard_ReportsTheCheckedImagesWithItsConfiguration_AndOffersTheReportForSaving()
        {
            List<IsiImage> images = new List<IsiImage> { LoadImage(WriteIS2("a.is2", 30)), LoadImage(WriteIS2("b.is2", 40)) };
            string templates = Directory.CreateDirectory(Path.Combine(dir, "templates")).FullName;
            string output = Directory.CreateDirectory(Path.Combine(dir, "out")).FullName;
            WriteDocx(Path.Combine("templates", "Site.docx"),
                "<w:p>" + Control("IMAGE_NAME", "<w:r><w:t>name</w:t></w:r>") + Control("COMPANY_NAME", "<w:r><w:t>company</w:t></w:r>") + "</w:p>",
                "<dc:title>Site</dc:title>");
            AppSettings.Default.reportTemplateFolder = templates;
            AppSettings.Default.ReportExportFolder = output;
            AppSettings.Default.ReportOutputFormat = ReportGenerationOutputFormats.DOCX;
            AppSettings.Default.LaunchReportOnCompletion = false;
            IReportConfig config = ReportConfigManager.CreateReportConfig();
            config.CompanyName = "Acme Surveys";
            // the windows' texts come from the language table
            LanguageLookup.CurrentUICulture = LanguageLookup.EN;
            string report = Path.Combine(dir, "wizard.docx");
            try
            {
                using (ReportWizard wizard = new ReportWizard())
                {
                    wizard.RenderingEngine = new RenderingEngine();
                    wizard.AvailableImages = images;
                    wizard.ReportConfig = config;
                    wizard.ImageCache = ImageLoader.Cache;
                    List<Form> before = null;
                    System.Windows.Forms.Timer timer = new System.Windows.Forms.Timer { Interval = 200 };
                    timer.Tick += (s, e) =>
                    {
                        if (before == null)
                        {
                            before = Application.OpenForms.Cast<Form>().ToList();
                            ((ListView)Field(wizard, "availableImagesListCtrl")).Items[1].Checked = false;
                            wizard.GetType().GetMethod("finishButton_Click", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(wizard, new object[] { null, EventArgs.Empty });
                            return;
                        }
                        // the save dialog (or a message) the wizard opens
                        Form over = Application.OpenForms.Cast<Form>().FirstOrDefault(f => !before.Contains(f) && f.Visible);
                        if (over == null) return;
                        timer.Stop();
                        string[] made = Directory.GetFiles(output, "*.docx");
                        if (made.Length == 1) File.Copy(made[0], report);
                        over.Close();
                    };
                    timer.Start();
                    Assert.Equal(DialogResult.OK, wizard.ShowDialog());
                    timer.Dispose();
                }
            }
            finally
            {
                images.ForEach(i => ImageLoader.UnloadImage(i));
            }

            Assert.Empty(Directory.GetFiles(output));
            XmlNamespaceManager ns = Namespaces.NamespaceManager;
            XmlDocument document = ReadDocument(report);
            Assert.Equal(new[] { "a.is2" }, document.SelectNodes("//w:sdt[w:sdtPr/w:tag/@w:val='IMAGE_NAME']/w:sdtContent", ns).Cast<XmlNode>().Select(n => n.InnerText).ToArray());
            Assert.Equal("Acme Surveys", document.SelectSingleNode("//w:sdt[w:sdtPr/w:tag/@w:val='COMPANY_NAME']/w:sdtContent", ns).InnerText);
        }

        /// <summary>An emissivity typed once in the global editor (Edit All Images) goes to every open image.</summary>
        [Fact]
        public void GlobalEditor_EmissivityTypedOnceGoesToEveryImage()
        {
            List<IsiImage> images = new List<IsiImage> { LoadImage(WriteIS2("a.is2", 30)), LoadImage(WriteIS2("b.is2", 40)) };
            try
            {
                using (GlobalEditorForm editor = new GlobalEditorForm())
                {
                    editor.Images = images;
                    ((NumericUpDown)Field(Field(editor, "analysisCtrl"), "emissivityBox")).Value = 0.8m;
                }
                Assert.All(images, i => Assert.Equal(0.8, (double)((OANemesisImage)i).Emissivity.Value, 5));
            }
            finally
            {
                images.ForEach(i => ImageLoader.UnloadImage(i));
            }
        }
    }
}
