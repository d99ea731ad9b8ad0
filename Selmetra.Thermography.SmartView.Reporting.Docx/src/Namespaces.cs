/*
 * Holds the namespace URIs used in a Word package's WordprocessingML, DrawingML, VML, relationship
 * and core-properties XML. It also holds one shared XmlNamespaceManager that binds the prefixes
 * the XPath queries in PackageHelper and DocxTagTranslator depend on.
 */
using System.Xml;

namespace Selmetra.Thermography.SmartView.Reporting.Docx
{
  public static class Namespaces
  {
    public const string WordprocessingML = "http://schemas.openxmlformats.org/wordprocessingml/2006/main";
    public const string DrawingML = "http://schemas.openxmlformats.org/drawingml/2006/main";
    public const string WordprocessingDrawing = "http://schemas.openxmlformats.org/drawingml/2006/wordprocessingDrawing";
    public const string Relationships = "http://schemas.openxmlformats.org/officeDocument/2006/relationships";
    public const string Office = "urn:schemas-microsoft-com:office:office";
    public const string OfficeWord = "urn:schemas-microsoft-com:office:word";
    public const string Vrml = "urn:schemas-microsoft-com:vml";
    public const string CoreProperties = "http://schemas.openxmlformats.org/package/2006/metadata/core-properties";
    public const string DocumentCore = "http://purl.org/dc/elements/1.1/";
    
    /// <summary>
    /// Built once by the static constructor, and the same instance is handed to every caller.
    /// </summary>
    private static XmlNamespaceManager namespaceManager;
    
    /// <summary>
    /// Queries must use exactly these prefixes: dc and cp for core.xml, w for body markup and e for
    /// the relationships namespace. A prefix that is not bound here cannot be resolved in an XPath
    /// query.
    /// </summary>
    static Namespaces()
    {
      namespaceManager = new XmlNamespaceManager(new NameTable());
      namespaceManager.AddNamespace("w", Namespaces.WordprocessingML);
      namespaceManager.AddNamespace("wp", Namespaces.WordprocessingDrawing);
      namespaceManager.AddNamespace("a", Namespaces.DrawingML);
      namespaceManager.AddNamespace("e", Namespaces.Relationships);
      namespaceManager.AddNamespace("o", Namespaces.Office);
      namespaceManager.AddNamespace("w10", Namespaces.OfficeWord);
      namespaceManager.AddNamespace("v", Namespaces.Vrml);
      namespaceManager.AddNamespace("dc", Namespaces.DocumentCore);
      namespaceManager.AddNamespace("cp", Namespaces.CoreProperties);
    
    }
    
    public static System.Xml.XmlNamespaceManager NamespaceManager
    {
      get
      {
        return Namespaces.namespaceManager;
      }
    }
  }
}
