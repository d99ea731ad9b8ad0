/*
 * Builds the blending level control and fills its full-infrared and full-visible labels with text
 * looked up by key from the language table.
 */
using Selmetra.Thermography.IRAccess.Language;
using System.Windows.Controls;

namespace Selmetra.Controls.IrAnalysis.UserControls
{
    /// <summary>
    /// Interaction logic for BlendingLevelUserControl.xaml
    /// </summary>
    public partial class BlendingLevelUserControl : UserControl
    {
        public BlendingLevelUserControl()
        {
            InitializeComponent();
            // Must follow InitializeComponent, which creates the labels this call writes to.
            SetLanguageContent();
        }

        private void SetLanguageContent()
        {
            lbFullInfrared.Content = LanguageLookup.GetString("BLENDING_LEVEL_FULL_INFRARED");
            lbFullVisible.Content = LanguageLookup.GetString("BLENDING_LEVEL_FULL_VISIBLE");
        }
    }
}
