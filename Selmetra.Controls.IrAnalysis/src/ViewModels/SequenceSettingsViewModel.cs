using Selmetra.Controls.IrAnalysis.Models;
using Selmetra.Controls.IrAnalysis.Mvvm;
using System.Windows.Forms;
using System.Windows.Input;

namespace Selmetra.Controls.IrAnalysis.ViewModels
{
    /// <summary>
    /// Edits a working copy of the sequence settings and writes it back to the caller's instance
    /// only when the user saves.
    /// </summary>
    public class SequenceSettingsViewModel : PropertyChangedBase
    {
        private SequenceSettings _sequenceSettings;
        private SequenceSettings _LocalSequenceSettings;

        public SequenceSettingsViewModel(SequenceSettings sequenceSettings) 
        {
            _sequenceSettings = sequenceSettings;
            // The dialog binds to this copy, so Cancel leaves the caller's settings untouched.
            // Being shallow, any nested reference objects are still shared with the original.
            _LocalSequenceSettings = _sequenceSettings.ShallowCopy();

            OpenBrowseDialog = new RelayCommand(x => ExecuteOpenBrowseDialog(x));
            CloseSequenceSettingsDialog = new RelayCommand(x => ExecuteCloseRecordingSettingsDialog(x));
            SaveSettings = new RelayCommand(x => ExecuteSaveSettingsAndStart(x));
        }


        #region Properties

        /// <summary>
        /// Modified shallow copy of the sequence settings model.  Copying occurs when user closes GUI with "Ok" button Copying does not occur
        /// if user hits the "Cancel" button.
        /// 
        /// Initialized in the constructor to the current settings.
        /// </summary>
        public SequenceSettings SequenceSettings
        {
            get { return _LocalSequenceSettings; }
            set { _LocalSequenceSettings = value; }
        }
        #endregion

        #region Commands

        /// <summary>
        /// Opens the save location browse.
        /// </summary>
        public ICommand OpenBrowseDialog { get; set; }

        /// <summary>
        /// If the user selects a save location, update sequence settings.
        /// </summary>
        /// <param name="param"></param>
        private void ExecuteOpenBrowseDialog(object param)
        {
            // The dialog opens at the current save location. Choosing Cancel in the folder picker
            // leaves that location unchanged.
            FolderBrowserDialog fbd = new FolderBrowserDialog() { SelectedPath = SequenceSettings.SaveLocation };
            if (fbd.ShowDialog() == DialogResult.OK)
            {
                SequenceSettings.SaveLocation = fbd.SelectedPath;
            }
        }

        /// <summary>
        /// Closes the sequence settings dialog
        /// </summary>
        public ICommand CloseSequenceSettingsDialog { get; set; }

        /// <summary>
        /// Closes the dialog without saving.
        /// </summary>
        /// <param name="param"></param>
        private void ExecuteCloseRecordingSettingsDialog(object param)
        {
            // The command parameter must be the owning SequenceSettingsWindow; any other object
            // makes this cast throw.
            SequenceSettingsWindow window = (SequenceSettingsWindow)param;
            CloseDialog(window);
        }

        /// <summary>
        /// Saves the settings before closing the dialog.  Copy LocalSequenceSettings into _sequenceSettings.
        /// </summary>
        public ICommand SaveSettings { get; set; }

        /// <summary>
        /// Saves and closes the dialog
        /// </summary>
        /// <param name="param"></param>
        private void ExecuteSaveSettingsAndStart(object param)
        {
            SequenceSettingsWindow window = (SequenceSettingsWindow)param;
            // Copies the edited values into the original settings object. Nothing is started here;
            // the caller acts on the true DialogResult.
            _LocalSequenceSettings.Copy(_sequenceSettings);
            CloseDialog(window, true);
        }

        /// <summary>
        /// Close the dialog
        /// </summary>
        /// <param name="window"></param>
        /// <param name="saved"></param>
        private void CloseDialog(SequenceSettingsWindow window, bool saved = false)
        {
            // Setting DialogResult only works on a window opened with ShowDialog, and the caller
            // reads it to know whether the user saved.
            window.DialogResult = saved;
            window.Close();
        }

        #endregion
    }
}
