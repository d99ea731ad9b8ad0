using Selmetra.Thermography.IRAccess;

namespace Selmetra.Thermography.SmartView.Base.Settings
{
    /// <summary>
    /// The program's settings as the parts below the executable read and write them (the analysis
    /// window, the plug-ins); the executable's Settings class implements it.
    /// </summary>
    public interface ISettings
    {
        TemperatureUnit TemperatureUnit { get; set; }
        /// <summary>Graph background colour as an HTML colour string.</summary>
        string GraphBackground { get; set; }
        string VisibleLightImageFolder { get; }
        string VideoSaveLocation { get; set; }
        string VideoFilePrefix { get; set; }
        int VideoAutoStopLength { get; set; }
        bool VideoRecordContinuously { get; set; }
        string SequenceSaveLocation { get; set; }
        string SequenceFilePrefix { get; set; }
        int SequenceAutoStopLength { get; set; }
        int SequenceInterval { get; set; }
    }

    /// <summary>The options of a report (which tables and columns it includes), by name.</summary>
    public interface IXMLReportSettings
    {
        object Get(string name);
        bool GetBool(string name);
    }

    /// <summary>What a report is written as: the Word document, a PDF made from it, or both.</summary>
    public enum ReportGenerationOutputFormats
    {
        DOCX = 0,
        PDF = 1,
        BOTH = 2
    }
}
