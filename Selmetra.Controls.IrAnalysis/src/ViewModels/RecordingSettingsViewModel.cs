using Selmetra.Controls.IrAnalysis.Models;
using Selmetra.Controls.IrAnalysis.Mvvm;
using System.Windows.Forms;
using System.Windows.Input;

namespace Selmetra.Controls.IrAnalysis.ViewModels
{
    /// <summary>
    /// Edits a working copy of the recording settings and writes it back to the caller's instance
    /// only when the user saves.
    /// </summary>
    public class RecordingSettingsViewModel : PropertyChangedBase
    {
        private RecordingSettings _recordingSettings;
        private RecordingSettings _LocalRecordingSettings;

        public RecordingSettingsViewModel(RecordingSettings recordingSettings) 
        {
            _recordingSettings = recordingSettings;
            // The dialog binds to this copy, so Cancel leaves the caller's settings untouched.
            // Being shallow, any nested reference objects are still shared with the original.
            _LocalRecordingSettings = recordingSettings.ShallowCopy();

            OpenBrowseDialog = new RelayCommand(x => ExecuteOpenBrowseDialog(x));
            CloseRecordingSettingsDialog = new RelayCommand(x => ExecuteCloseRecordingSettingsDialog(x));
            SaveSettings = new RelayCommand(x => ExecuteSaveSettings(x));
        }


        #region Properties

        /// <summary>
        /// Modified shallow copy of the recording settings model.  Copying occurs when user closes GUI with "Ok" button Copying does not occur
        /// if user hits the "Cancel" button.
        /// 
        /// Initialized in the constructor to the current settings.
        /// </summary>
        public RecordingSettings RecordingSettings 
        {
            get { return _LocalRecordingSettings; }
            set { _LocalRecordingSettings = value; }
        }
        #endregion

        #region Commands

        /// <summary>
        /// Opens the save location browse.
        /// </summary>
        public ICommand OpenBrowseDialog { get; set; }

        /// <summary>
        /// If the user selects a save location, update recording settings.
        /// </summary>
        /// <param name="param"></param>
        private void ExecuteOpenBrowseDialog(object param)
        {
            // The dialog opens at the current save location. Choosing Cancel in the folder picker
            // leaves that location unchanged.
            FolderBrowserDialog fbd = new FolderBrowserDialog() { SelectedPath = RecordingSettings.SaveLocation };
            if (fbd.ShowDialog() == DialogResult.OK) 
            {
                RecordingSettings.SaveLocation = fbd.SelectedPath;
            }
        }

        /// <summary>
        /// Closes the recording settings dialog
        /// </summary>
        public ICommand CloseRecordingSettingsDialog { get; set; }

        /// <summary>
        /// Closes the dialog without saving.
        /// </summary>
        /// <param name="param"></param>
        private void ExecuteCloseRecordingSettingsDialog(object param)
        {
            // The command parameter must be the owning RecordingSettingsWindow; any other object
            // makes this cast throw.
            RecordingSettingsWindow window = (RecordingSettingsWindow) param;
            CloseDialog(window);
        }

        /// <summary>
        /// Saves the settings before closing the dialog.  Copy LocalRecordingSettings into _recordingSettings.
        /// </summary>
        public ICommand SaveSettings { get; set; }

        /// <summary>
        /// Saves and closes the dialog
        /// </summary>
        /// <param name="param"></param>
        private void ExecuteSaveSettings(object param)
        { 
           RecordingSettingsWindow window = (RecordingSettingsWindow)param;
           // Copies the edited values into the original settings object, so the caller's reference
           // sees the changes.
           _LocalRecordingSettings.Copy(_recordingSettings);
           CloseDialog(window, true); 
        }

        /// <summary>
        /// Close the dialog
        /// </summary>
        /// <param name="window"></param>
        /// <param name="saved"></param>
        private void CloseDialog(RecordingSettingsWindow window, bool saved = false) 
        {
            // Setting DialogResult only works on a window opened with ShowDialog, and the caller
            // reads it to know whether the user saved.
            window.DialogResult = saved;
            window.Close();
        }

        #endregion
    }
}
