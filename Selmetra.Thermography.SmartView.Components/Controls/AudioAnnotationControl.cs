using System;
using System.ComponentModel;
using System.IO;
using System.Windows.Forms;
using Selmetra.Thermography.AudioLib;
using Selmetra.Thermography.IRAccess.Language;

namespace Selmetra.Thermography.SmartView.Components
{
    /// <summary>
    /// The voice note of an image: its length, play and stop, import from and export to a WAVE
    /// file (the dialogs start in ImportExportFolder), and delete. Usable when the image supports
    /// voice notes (Initialize); UpdateControls shows the current state.
    /// </summary>
    public class AudioAnnotationControl : UserControl
    {
        private readonly Label lengthLabel = new Label { AutoSize = true };
        private readonly Button playButton = new Button { Text = "\u25B6", AutoSize = true };
        private readonly Button stopButton = new Button { Text = "\u25A0", AutoSize = true };
        private readonly Button importButton = new Button { AutoSize = true };
        private readonly Button exportButton = new Button { AutoSize = true };
        private readonly Button deleteButton = new Button { AutoSize = true };
        private ICapabilities capabilities;
        private IAudioAnnotationContainer container;
        private AudioPlayer player;
        private AudioDataStream playing;

        public AudioAnnotationControl()
        {
            importButton.Text = "Import...";
            exportButton.Text = "Export...";
            deleteButton.Text = LanguageLookup.GetString("DELETE_ROW") ?? "Delete";
            FlowLayoutPanel panel = new FlowLayoutPanel { Dock = DockStyle.Fill, AutoSize = true };
            panel.Controls.AddRange(new Control[] { playButton, stopButton, lengthLabel, importButton, exportButton, deleteButton });
            Controls.Add(panel);
            playButton.Click += delegate { Play(); };
            stopButton.Click += delegate { StopPlaying(); };
            importButton.Click += delegate { Import(); };
            exportButton.Click += delegate { Export(); };
            deleteButton.Click += delegate
            {
                if (MessageBox.Show(this, LanguageLookup.GetString("MESSAGE_CONFIRM_DELETE") ?? "Delete?", Application.ProductName, MessageBoxButtons.YesNo) == DialogResult.Yes)
                {
                    StopPlaying();
                    container.DropAudioAnnotation();
                    UpdateControls();
                }
            };
            UpdateControls();
        }

        public string ImportExportFolder { get; set; }

        public void Initialize(ICapabilities capabilities, IAudioAnnotationContainer container)
        {
            StopPlaying();
            this.capabilities = capabilities;
            this.container = container;
            UpdateControls();
        }

        private bool Supported
        {
            get { return capabilities != null && container != null && capabilities.AreAudioAnnotationsSupported; }
        }

        public void UpdateControls()
        {
            bool has = Supported && container.HasAudioAnnotation;
            bool isPlaying = player != null && player.IsPlaying;
            lengthLabel.Text = has ? TimeSpan.FromMilliseconds(Math.Max(0, container.DurationMs)).ToString(@"m\:ss\.f") : string.Empty;
            playButton.Enabled = has && !isPlaying;
            stopButton.Enabled = isPlaying;
            importButton.Enabled = Supported && !isPlaying;
            exportButton.Enabled = has && !isPlaying;
            deleteButton.Enabled = has && !isPlaying;
        }

        private void Play()
        {
            StopPlaying();
            player = container.CreateAudioAnnotationPlayer();
            playing = container.AudioAnnotationStream;
            if (player == null || playing == null)
            {
                StopPlaying();
                return;
            }
            player.AudioPlaybackCompleted += PlaybackCompleted;
            player.PlayAsync(playing, player.MinBufferSizeSecs);
            UpdateControls();
        }

        private void PlaybackCompleted(object sender, AsyncCompletedEventArgs e)
        {
            if (InvokeRequired)
                BeginInvoke((MethodInvoker)StopPlaying);
            else
                StopPlaying();
        }

        private void StopPlaying()
        {
            if (player != null)
            {
                player.AudioPlaybackCompleted -= PlaybackCompleted;
                if (player.IsPlaying)
                    player.Stop();
                player.Dispose();
                player = null;
            }
            if (playing != null)
            {
                playing.Dispose();
                playing = null;
            }
            UpdateControls();
        }

        private void Import()
        {
            using (OpenFileDialog dialog = new OpenFileDialog { Filter = "WAVE (*.wav)|*.wav" })
            {
                if (!string.IsNullOrEmpty(ImportExportFolder) && Directory.Exists(ImportExportFolder))
                    dialog.InitialDirectory = ImportExportFolder;
                if (dialog.ShowDialog(this) != DialogResult.OK)
                    return;
                ImportExportFolder = Path.GetDirectoryName(dialog.FileName);
                container.ImportFromAudioFile(dialog.FileName, true);
            }
            UpdateControls();
        }

        private void Export()
        {
            using (SaveFileDialog dialog = new SaveFileDialog { Filter = "WAVE (*.wav)|*.wav", FileName = container.DefaultAudioAnnotationExportFileName })
            {
                if (!string.IsNullOrEmpty(ImportExportFolder) && Directory.Exists(ImportExportFolder))
                    dialog.InitialDirectory = ImportExportFolder;
                if (dialog.ShowDialog(this) != DialogResult.OK)
                    return;
                ImportExportFolder = Path.GetDirectoryName(dialog.FileName);
                container.ExportToAudioFile(dialog.FileName);
            }
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
                StopPlaying();
            base.Dispose(disposing);
        }
    }
}
