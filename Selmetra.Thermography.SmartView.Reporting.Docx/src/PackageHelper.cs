/*
 * Wraps a Word package opened from a copy of its bytes in a MemoryStream, so every edit stays in
 * memory until Save writes the whole stream to a file. Callers name parts through Contextex.
 * GetPackageUri maps the body, settings, styles and core properties to fixed paths. It resolves
 * header and footer paths lazily from the body's section references and caches each result behind
 * a flag that Invalidate clears. GetDocPart parses a fresh XmlDocument from a part, and SetPart
 * replaces the part's bytes with an edited document; after Save the package is closed.
 */
using System;
using System.IO;
using System.Text;
using System.IO.Packaging;
using System.Xml;
using Selmetra.Thermography.IRAccess.Language;
using Selmetra.Thermography.IRAccess.Utilities;
using System.Windows;


namespace Selmetra.Thermography.SmartView.Reporting.Docx
{
    public class PackageHelper : IDisposable
    {
        private const string HEADER = "headerReference";
        private const string FOOTER = "footerReference";
        private const string DEFAULT = "default";
        private const string EVEN = "even";
        private const string FIRST = "first";

        /// <summary>
        /// Backing store for the package: the package writes into it, and Save copies it to disk.
        /// </summary>
        private MemoryStream packageStream;
        private Package package;

        public PackageHelper(string fileName)
        {
            try
            {
                // The file is read in full and closed here, so later work does not keep it open.
                byte[] fileData = File.ReadAllBytes(fileName);
                PackageHelper_Init(fileData);              
            }
            catch (IOException ex)
            {
                // An IOException, for example because the file is open elsewhere, is shown as a
                // localized message box and then rethrown, so the caller still sees the failure.
                String msg = LanguageLookup.GetString("MESSAGE_THE_TEMPLATE_FILE_SPECIFIED_IS_CURRENTLY_IN_USE") + "\r\n" + LanguageLookup.GetString("CLOSE") + "\r\n" + fileName;
                String title = LanguageLookup.GetString("REPORTS");
                
                System.Windows.Forms.MessageBox.Show(msg, title, System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Exclamation);

                throw ex;
            }
        }
        /// <summary>
        /// Same as the file constructor, but there is no message box on failure.
        /// </summary>
        public PackageHelper(Byte[] fileData)
        {
            PackageHelper_Init(fileData);
        }
        /// <summary>
        /// Copies the bytes into a new MemoryStream and opens it for reading and writing;
        /// FileMode.Open needs the bytes to already form a valid package.
        /// </summary>
        private void PackageHelper_Init(Byte[] fileData)
        {
            try
            {
                packageStream = new MemoryStream();
                packageStream.Write(fileData, 0, fileData.Length);
           
                package = Package.Open(packageStream, FileMode.Open, FileAccess.ReadWrite);
            }
            catch (IOException ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// Fixed part paths that do not depend on the document's relationships.
        /// </summary>
        private Uri documentCoreProperties = new Uri("/docProps/core.xml", UriKind.Relative);
        private Uri documentURI = new Uri("/word/document.xml", UriKind.Relative);
        private Uri documentSettingsURI = new Uri("/word/settings.xml", UriKind.Relative);
        private Uri documentStylesURI = new Uri("/word/styles.xml", UriKind.Relative);

        /// <summary>
        /// Each header or footer path is paired with a flag recording whether it has been looked
        /// up; a lookup that found nothing is cached as null with its flag set.
        /// </summary>
        private Uri defaultHeader;
        private bool isDefaultHeaderSet;
        private Uri defaultFooter;
        private bool isdefaultFooterSet;
        private Uri firstPageHeader;
        private bool isFirstPageHeaderSet;
        private Uri firstPageFooter;
        private bool isFirstPageFooterSet;
        private Uri evenPageHeader;
        private bool isEvenPageHeaderSet;
        private Uri evenPageFooter;
        private bool isEvenPageFooterSet;

        /// <summary>
        /// Names the parts callers can ask for. Headers and footers come in default, first-page and
        /// even-page variants, matching the type values of the section's reference elements.
        /// </summary>
        public enum Contextex
        {
            Document,
            DocumentSettings,
            DocumentCoreProperties,
            DefaultHeader,
            FirstPageHeader,
            EvenPageHeader,
            DefaultFooter,
            FirstPageFooter,
            EvenPageFooter,
            Styles
        }

        /// <summary>
        /// Setting a header or footer value clears its flag, so the next GetPackageUri reads the
        /// section reference again; any other value does nothing.
        /// </summary>
        public PackageHelper.Contextex Invalidate
        {
            set
            {
                switch (value)
                {
                    case PackageHelper.Contextex.DefaultFooter:
                        isdefaultFooterSet = false;
                        break;
                    case PackageHelper.Contextex.EvenPageFooter:
                        isEvenPageFooterSet = false;
                        break;
                    case PackageHelper.Contextex.FirstPageFooter:
                        isFirstPageFooterSet = false;
                        break;
                    case PackageHelper.Contextex.DefaultHeader:
                        isDefaultHeaderSet = false;
                        break;
                    case PackageHelper.Contextex.EvenPageHeader:
                        isEvenPageHeaderSet = false;
                        break;
                    case PackageHelper.Contextex.FirstPageHeader:
                        isFirstPageHeaderSet = false;
                        break;

                    default:
                        break;
                }
            }
        }

        /// <summary>
        /// Closes the package and then its stream, skipping each one that is null.
        /// </summary>
        public void Dispose()
        {
            if (package != null)
            {
                package.Close();
            }
            if (packageStream != null)
            {
                packageStream.Close();
            }
        }

        /// <summary>
        /// Returns null for a header or footer that the section does not reference, and GetDocPart
        /// treats null as a missing part. SetPart and CreateRelationship pass the result straight
        /// to GetPart, so they need a path that resolves.
        /// </summary>
        public Uri GetPackageUri(Contextex contex)
        {
            Uri packageUri = null;
            switch (contex)
            {
                case PackageHelper.Contextex.Document:
                    packageUri = documentURI;
                    break;
                case PackageHelper.Contextex.DocumentSettings:
                    packageUri = documentSettingsURI;
                    break;
                case PackageHelper.Contextex.DocumentCoreProperties:
                    packageUri = documentCoreProperties;
                    break;
                case PackageHelper.Contextex.DefaultFooter:
                    // Resolved on first request only: the first DefaultFooter lookup parses
                    // document.xml, and later lookups reuse the cached value.
                    if (!isdefaultFooterSet)
                    {
                        defaultFooter = GetHeaderFooterURI(FOOTER, DEFAULT);
                        isdefaultFooterSet = true;
                    }
                    packageUri = defaultFooter;
                    break;
                case PackageHelper.Contextex.EvenPageFooter:
                    if (!isEvenPageFooterSet)
                    {
                        evenPageFooter = GetHeaderFooterURI(FOOTER, EVEN);
                        isEvenPageFooterSet = true;
                    }
                    packageUri = evenPageFooter;
                    break;
                case PackageHelper.Contextex.FirstPageFooter:
                    if (!isFirstPageFooterSet)
                    {
                        firstPageFooter = GetHeaderFooterURI(FOOTER, FIRST);
                        isFirstPageFooterSet = true;
                    }
                    packageUri = firstPageFooter;
                    break;
                case PackageHelper.Contextex.DefaultHeader:
                    if (!isDefaultHeaderSet)
                    {
                        defaultHeader = GetHeaderFooterURI(HEADER, DEFAULT);
                        isDefaultHeaderSet = true;
                    }
                    packageUri = defaultHeader;
                    break;
                case PackageHelper.Contextex.EvenPageHeader:
                    if (!isEvenPageHeaderSet)
                    {
                        evenPageHeader = GetHeaderFooterURI(HEADER, EVEN);
                        isEvenPageHeaderSet = true;
                    }
                    packageUri = evenPageHeader;
                    break;
                case PackageHelper.Contextex.FirstPageHeader:
                    if (!isFirstPageHeaderSet)
                    {
                        firstPageHeader = GetHeaderFooterURI(HEADER, FIRST);
                        isFirstPageHeaderSet = true;
                    }
                    packageUri = firstPageHeader;
                    break;
                case PackageHelper.Contextex.Styles:
                    packageUri = documentStylesURI;
                    break;
                default:
                    break;
            }
            return packageUri;
        }

        /// <summary>
        /// Flushing and closing the package writes every pending part change into packageStream,
        /// and only then is the stream copied to filename. The stream is then closed and cleared,
        /// so this instance cannot be edited or saved again.
        /// </summary>
        public void Save(string filename)
        {
            package.Flush();
            package.Close();

            // File.Create replaces any existing file at filename.
            using (FileStream outStream = File.Create(filename))
            {
                packageStream.WriteTo(outStream);
            }
            packageStream.Close();
            packageStream = null;
        }

        /// <summary>
        /// Adds a new part at partUri with the given content type and writes all of data into it;
        /// Package.CreatePart throws if a part already exists at that URI.
        /// </summary>
        public PackagePart CreateNewPart(Uri partUri, String contentType, Byte[] data)
        {
            // Create the new package part.
            PackagePart packagePart =
                package.CreatePart(partUri, contentType);

            // Obtain the destination stream.
            using (Stream streamDest = packagePart.GetStream(FileMode.Create, FileAccess.Write))
            {
                streamDest.Write(data, 0, data.Length);

            }

            // Return the new part
            return packagePart;
        }

        /// <summary>
        /// Each call parses a new XmlDocument, so changes made to an earlier copy are not visible
        /// until that copy is passed to SetPart.
        /// </summary>
        public XmlDocument GetDocPart(Contextex contex)
        {
            XmlDocument document = null;

            Uri packageURI = GetPackageUri(contex);
            if (packageURI != null)
            {
                document = GetDocPart(packageURI);
            }
            return document;
        }

        /// <summary>
        /// Writes partXml over an existing part; the part must already exist, because GetPart is
        /// called directly on the resolved path.
        /// </summary>
        public void SetPart(Contextex partUri, XmlDocument partXml)
        {
            using (Stream documentPartStream = package.GetPart(GetPackageUri(partUri)).GetStream(FileMode.Open, FileAccess.Write))
            {
                // Truncating first stops a shorter document from leaving the tail of the old XML
                // behind.
                documentPartStream.SetLength(0);
                partXml.Save(documentPartStream);
            }
            // Mono's Package writes its PackageProperties over the core properties part when it
            // flushes, so the title and description set in the part go there as well.
            if (partUri == Contextex.DocumentCoreProperties)
            {
                XmlNode title = partXml.SelectSingleNode("/cp:coreProperties/dc:title", Namespaces.NamespaceManager);
                XmlNode description = partXml.SelectSingleNode("/cp:coreProperties/dc:description", Namespaces.NamespaceManager);
                package.PackageProperties.Title = title != null ? title.InnerText : null;
                package.PackageProperties.Description = description != null ? description.InnerText : null;
            }
        }

        /// <summary>
        /// Adds an internal relationship of the image type from the named part to uri, and returns
        /// the new relationship id.
        /// </summary>
        public string CreateRelationship(Contextex contex, Uri uri)
        {
            string relationshipId = null;
            PackageRelationship packageRelationship = package.GetPart(GetPackageUri(contex)).CreateRelationship(uri, TargetMode.Internal, "http://schemas.openxmlformats.org/officeDocument/2006/relationships/image");
            if (packageRelationship != null)
            {
                relationshipId = packageRelationship.Id;
            }
            return relationshipId;
        }

        /// <summary>
        /// Searches the package-level relationships, not those of a part such as document.xml, and
        /// returns null when the lookup yields no relationship.
        /// </summary>
        public Uri GetUriOfRelationship(string id)
        {
            PackageRelationship packageRelationship = package.GetRelationship(id);
            if (packageRelationship != null)
            {
                return packageRelationship.TargetUri;
            }
            return null;
        }

        private bool PartExists(Uri partUri)
        {
            return package.PartExists(partUri);
        }

        /// <summary>
        /// Returns null for a missing part rather than throwing, which lets callers skip absent
        /// headers, footers and styles.
        /// </summary>
        private XmlDocument GetDocPart(Uri partUri)
        {
            PackagePart part;
            if (!PartExists(partUri))
            {
                return null;
            }
            part = package.GetPart(partUri);

            XmlDocument partXml = new XmlDocument();

            using (Stream documentPartStream = part.GetStream(FileMode.Open, FileAccess.Read))
            {
                partXml.Load(documentPartStream);
            }

            return partXml;
        }

        /// <summary>
        /// Finds a header or footer path through the w:sectPr that is a direct child of w:body;
        /// section properties held inside paragraphs are not searched. The reference's id
        /// attribute, in the relationships namespace, names a relationship of the document part,
        /// and that relationship's target gives the path.
        /// </summary>
        private Uri GetHeaderFooterURI(string name, string type)
        {
            Uri result = null;
            if (string.IsNullOrEmpty(name) || string.IsNullOrEmpty(type))
            {
                return null;
            }

            XmlDocument doc = GetDocPart(Contextex.Document);
            if (doc != null)
            {
                // For example, name footerReference with type first selects the footerReference
                // whose w:type is first.
                XmlNode refDocPartCore = doc.SelectSingleNode(String.Format(@"w:document/w:body/w:sectPr/w:{0}[@w:type=""{1}""]", name, type), Namespaces.NamespaceManager);
                if (refDocPartCore != null)
                {
                    string refId = (refDocPartCore as XmlElement).GetAttribute("id", Namespaces.Relationships);
                    // The target is read relative to the word folder, so a target of header1.xml
                    // gives /word/header1.xml.
                    result = new Uri("/word/" + package.GetPart(GetPackageUri(Contextex.Document)).GetRelationship(refId).TargetUri.ToString(), UriKind.Relative);
                }
            }
            return result;
        }

    }
}
