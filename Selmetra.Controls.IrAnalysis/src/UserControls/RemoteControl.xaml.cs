/*
 * Code-behind for a remote-control panel that sets its quick-guide header and description, its
 * label and the subwindowing text from localized strings as soon as the XAML is loaded.
 */
using Selmetra.Thermography.IRAccess;
using Selmetra.Thermography.IRAccess.Language;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Markup;

namespace Selmetra.Controls.IrAnalysis.UserControls
{
    /// <summary>
    /// Interaction logic for RemoteControl.xaml
    /// </summary>
    public partial class RemoteControl
    {
        public RemoteControl()
        {
            InitializeComponent();
            SetLanguageContent();
        }

        /// <summary>
        /// Called only from the constructor, so the texts reflect the language lookup at
        /// construction time.
        /// </summary>
        void SetLanguageContent()
        {
            this.tbQuickGuideHeader.Text = LanguageLookup.GetString("QUICK_GUIDE");
            this.tbQuickGuideText.Text = LanguageLookup.GetString("QUICK_GUIDE_DESCRIPTION");
            this.lbRemoteControl.Content = LanguageLookup.GetString("REMOTE_CONTROL");
            this.txtSubwindow.Text = LanguageLookup.GetString("SUBWINDOWING");
        }
    }
}
