/*
 * Code-behind for a playback bar that gives its rewind, step-back, play/pause, step-forward and
 * fast-forward buttons localized tooltips once at construction.
 */
using Selmetra.Thermography.IRAccess.Language;
using System.Windows.Controls;

namespace Selmetra.Controls.IrAnalysis.UserControls
{
    /// <summary>
    /// Interaction logic for VideoControls.xaml
    /// </summary>
    public partial class VideoControls
    {
        public VideoControls()
        {
            InitializeComponent();
            SetLanguageContent();
        }

        /// <summary>
        /// Relies on the buttons created by InitializeComponent, so it must stay after that call.
        /// </summary>
        void SetLanguageContent()
        {
            btnFastBackward.ToolTip = LanguageLookup.GetString("REWIND");
            btnStepBackward.ToolTip = LanguageLookup.GetString("TOOLTIP_MOVIE_BACK_1_FRAME");
            btnPlay.ToolTip = LanguageLookup.GetString("TOOLTIP_MOVIE_PLAYPAUSE");
            btnStepForward.ToolTip = LanguageLookup.GetString("TOOLTIP_MOVIE_FORWARD_1_FRAME");
            btnFastForward.ToolTip = LanguageLookup.GetString("FAST_FORWARD");
        }
    }
}
