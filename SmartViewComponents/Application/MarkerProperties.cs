namespace Selmetra.Thermography.SmartView.Components
{
    /// <summary>
    /// The marker properties dialog (its window comes with the visual controls): the help topic and
    /// help file it opens.
    /// </summary>
    public partial class MarkerProperties
    {
        public static string HelpTopic { get; private set; }
        public static string HelpFileName { get; private set; }

        public static void SetHelpTopicAndFileName(string helpTopic, string helpFileName)
        {
            HelpTopic = helpTopic;
            HelpFileName = helpFileName;
        }
    }
}
