/*
 * Builds the graph settings control and sets its two caption texts from the language table.
 */
using Selmetra.Thermography.IRAccess.Language;
using System.Windows.Controls;

namespace Selmetra.Controls.IrAnalysis.UserControls
{
    /// <summary>
    /// Interaction logic for GraphSettinigsControl.xaml
    /// </summary>
    public partial class GraphSettinigsControl : UserControl
    {
        public GraphSettinigsControl()
        {
            InitializeComponent();
            SetLanguageContent();
        }

        private void SetLanguageContent()
        {
            // Each caption joins two looked-up words with a space and adds a colon, so lookups of
            // "Background" and "Color" give "Background Color:".
            tbBackgroundColor.Text = string.Format("{0} {1}:", LanguageLookup.GetString("BACKGROUND"), LanguageLookup.GetString("COLOR"));
            tbTemperatureRange.Text = string.Format("{0} {1}:", LanguageLookup.GetString("TEMPERATURE"), LanguageLookup.GetString("RANGE"));
        }
    }
}
