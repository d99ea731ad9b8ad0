/*
 * Builds a single-line QMANIFEST command: CR and LF are removed from the JSON so the text cannot
 * end the command early, the text is wrapped in single quotes, the mode is appended as 0 or 1, and
 * a CR ends the command.
 */
using System.Linq;
using System.Text;

namespace Selmetra.Thermography.SmartView.ComboToolPlugIn
{
    public class QManifestCommand
    {
        public const string COMMAND_NAME = "QMANIFEST";
        public enum ManifestMode { DontSaveManifest, SaveManifestCopy };

        public static string BuildCommandStream(string jsonText, ManifestMode partitionMode)
        {
            var worker = new StringBuilder();
            foreach (var ch in jsonText.Where(c => c != '\r' && c != '\n'))
            {
               worker.Append(ch);
            }

            return COMMAND_NAME + " " + "'" + worker.ToString() +"'"  + "," + ((int)partitionMode).ToString() + "\r";
        }
    }
}
