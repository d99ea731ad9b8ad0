namespace Selmetra.Thermography.SmartView.Reporting.Docx
{
    /// <summary>
    /// OpenXML uses prefixes to identify types and namespaces (XML schemes in this case). They are pretty unknown and are not all very obvious.
    /// </summary>
    public static class Prefixes
    {
        /// <summary>
        /// The prefix for the main namespace for a WordprocessingML document as part of Office Open XML file formats.
        /// </summary>
        public const string WordprocessingML = "w";

        /// <summary>
        /// The prefix for the wordprocessingDrawing namespace as part of Office Open XML file formats. This refers to how DrawingML is used in a WordprocessingML file (such as a document or glossary).
        /// </summary>
 
        public const string WordprocessingDrawing = "wp";

        /// <summary>
        /// The prefix for the main DrawingML namespace as part of Office Open XML file formats. Included are constructs that are specific to charts, diagrams, tables, pictures, and shapes.
        /// </summary>
        public const string DrawingML = "a";

        /// <summary>
        /// The prefix for the OfficeDocument namespace as part of Office Open XML file formats. Relationship attributes (such as r:id) use this namespace.
        /// </summary>
        public const string Relationships = "e";

        /// <summary>
        /// The prefix for the office namespace as part of Office Open XML file formats. Includes metadata, encryption, and digital signature schema.
        /// </summary>
        public const string Office = "o";

        /// <summary>
        /// The prefix for the Word10 namespace as part of Office Open XML file formats.
        /// </summary>
        public const string OfficeWord = "w10";

        /// <summary>
        /// The prefix for the main namespace of Vector Markup Language (VML) as part of Office Open XML file formats.
        /// </summary>
        public const string Vrml = "v";

        /// <summary>
        /// The prefix for the DublinCoreMetadataInitiativeCoreProperties namespace as part of Office Open XML file formats. Identifies the Property corpus of the Package.
        /// </summary>
        public const string DocumentCore = "dc";

        /// <summary>
        /// The prefix for the CoreProperties namespace as part of Office Open XML file formats. Identifies the properties related to the core of the Office document.
        /// </summary>
        public const string CoreProperties = "cp";
    }
}
