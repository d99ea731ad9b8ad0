/*
 * Code-behind for an optimisation panel. It fills headers and labels from localized strings once
 * at construction. When a material is picked, it writes that material's emissivity into the image
 * source of the bound view model.
 */
using Selmetra.Thermography.IRAccess;
using Selmetra.Thermography.IRAccess.Language;
using System.Windows;
using System.Windows.Controls;

namespace Selmetra.Controls.IrAnalysis.UserControls
{
    /// <summary>
    /// Interaction logic for Optimize.xaml
    /// </summary>
    public partial class Optimize
    {
        public Optimize()
        {
            InitializeComponent();
            SetLanguageContent();
        }

        /// <summary>
        /// Must run after InitializeComponent, since the named elements it sets exist only once the
        /// XAML is loaded.
        /// </summary>
        private void SetLanguageContent()
        {
            this.palette.Header = LanguageLookup.GetString("PALETTE");
            this.saturation.Header = LanguageLookup.GetString("SATURATION");
            this.lbAutoScale.Content = LanguageLookup.GetString("DYNAMIC_AUTO_SCALE");
            this.colorAlarm.Header = LanguageLookup.GetString("COLOR_ALARM");
            this.emissivity.Header = LanguageLookup.GetString("EMISSIVITY");
            this.txtEmissivity.Text = LanguageLookup.GetString("EMISSIVITY");
            this.txtBackgroundTemp.Text = LanguageLookup.GetString("BACKGROUND_TEMP");
            this.txtTransmission.Text = LanguageLookup.GetString("TRANSMISSION");
            this.streamMode.Header = LanguageLookup.GetString("LIVE_STREAMING");
            this.focusSlider.Header = LanguageLookup.GetString("FOCUS");
        }

        /// <summary>
        /// Assumes DataContext is an IrViewModel and SelectedValue holds a boxed double; otherwise
        /// the cast throws, and with no selection the unboxing throws NullReferenceException.
        /// </summary>
        private void materials_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            ((ViewModels.IrViewModel)this.DataContext).ImageSource.Emissivity = (double)this.materials.SelectedValue;
        }
    }
}
