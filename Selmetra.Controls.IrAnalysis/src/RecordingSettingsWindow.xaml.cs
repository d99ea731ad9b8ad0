/*
 * Builds the recording-settings dialog: it loads the XAML, fills every caption from LanguageLookup
 * by key, and then sets a RecordingSettingsViewModel built from the passed RecordingSettings as
 * the data context that the XAML bindings read.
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
    /// Interaction logic for RecordingSettingsWindow.xaml
    /// </summary>
    public partial class RecordingSettingsWindow : MetroWindow
    {
        public RecordingSettingsWindow(RecordingSettings rs)
        {
            InitializeComponent();

            // This must run after InitializeComponent, because the named labels and buttons it
            // sets exist only once the XAML has been loaded.
            SetLanguageContent();

            this.DataContext = new RecordingSettingsViewModel(rs);
        }

        private void SetLanguageContent()
        {
            this.Title = LanguageLookup.GetString("RECORDING_SETTINGS");
            // Field labels get a trailing colon appended to the looked-up text; the checkbox
            // label, buttons and note do not.
            lbRecordingTimeLimit.Content = LanguageLookup.GetString("RECORDING_TIME_LIMIT") + ":";
            lbRecordContinuously.Content = LanguageLookup.GetString("RECORD_CONTINUOUSLY");
            lbSaveTo.Content = LanguageLookup.GetString("SAVE_TO") + ":";
            btnBrowse.Content = LanguageLookup.GetString("BROWSE");
            lbFilePrefix.Content = LanguageLookup.GetString("FILE_NAME_PREFIX") + ":";
            btnClose.Content = LanguageLookup.GetString("CANCEL");
            btnSave.Content = LanguageLookup.GetString("SAVE");
            lbMaxVideoLength.Content = LanguageLookup.GetString("MAXIMUM_VIDEO_LENGTH_IS");
        }
    }
}
