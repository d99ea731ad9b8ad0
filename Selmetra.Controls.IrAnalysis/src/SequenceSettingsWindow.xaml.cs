/*
 * Builds the sequence-settings dialog in the same order: it loads the XAML, sets the captions, and
 * then binds a SequenceSettingsViewModel made from the passed SequenceSettings.
 */
using System.Text;
using System.Windows;
using System.Windows.Controls;
using MahApps.Metro.Controls;
using Selmetra.Controls.IrAnalysis.ViewModels;
using Selmetra.Controls.IrAnalysis.Models;
using Selmetra.Controls.IrAnalysis;
using System.Windows.Interop;
using Selmetra.Controls.IrAnalysis.Mvvm;
using Selmetra.Thermography.IRAccess.Language;

namespace Selmetra.Controls.IrAnalysis
{
    /// <summary>
    /// Interaction logic for SequenceSettingsWindow.xaml
    /// </summary>
    public partial class SequenceSettingsWindow : MetroWindow
    {
        public SequenceSettingsWindow(SequenceSettings ss)
        {  
            InitializeComponent();

            // This runs after InitializeComponent, since the controls it names are created by the
            // XAML load.
            SetLanguageContent();

            this.DataContext = new SequenceSettingsViewModel(ss);
        }

        private void SetLanguageContent()
        {
            // The title, the three length labels and the Start button take literal English text,
            // while the save-to, browse, prefix and cancel captions come from LanguageLookup.
            this.Title = "Sequence Settings";
            lbSMaxLength.Content = "Max Length";
            lbSequenceLength.Content = "Sequence Time";
            lbIntervalLength.Content = "Interval Length";            
            lbSaveTo.Content = LanguageLookup.GetString("SAVE_TO") + ":";
            btnBrowse.Content = LanguageLookup.GetString("BROWSE");
            lbFilePrefix.Content = LanguageLookup.GetString("FILE_NAME_PREFIX") + ":";
            btnClose.Content = LanguageLookup.GetString("CANCEL");
            btnStart.Content = "Start";
        }


    }
}
