using System;
using System.Threading;
using System.Windows.Forms;
using Selmetra.Thermography.IRAccess.Language;

namespace Selmetra.Thermography.SmartView.PTIToolPlugin
{
    /// <summary>
    /// Holds the type of the completion callback that EngineManager.UpdateFirmware takes.
    /// </summary>
    public static class FirmwareUploader
    {
        public delegate void UploadFinishedHandler(object sender, UpdateCompleteEventArgs e);
    }

    /// <summary>
    /// Offers the downloaded firmware zip; Update hands it to EngineManager.UpdateFirmware on a worker thread and
    /// shows its progress and result. Cancel before an update records the decline for the camera's serial number.
    /// </summary>
    public class FirmwareUpdateForm : Form
    {
        private readonly Label message = new Label { Left = 12, Top = 12, Width = 410, Height = 60 };
        private readonly ProgressBar progressBar = new ProgressBar { Left = 12, Top = 80, Width = 410 };
        private readonly Button updateButton = new Button { Left = 12, Top = 112, Width = 116 };
        private readonly Button cancelButton = new Button { Left = 134, Top = 112, Width = 75 };

        public event EventHandler<UpdateEventArgs> UpdateInProgressEventHandler;

        public EngineManager Manager { get; set; }
        public string ZipFile { get; set; }

        public FirmwareUpdateForm()
        {
            Text = Phrase("CAMERA_FIRMWARE");
            message.Text = Phrase("MESSAGE_A_FIRMWARE_UPDATE_IS_AVAILABLE");
            updateButton.Text = Phrase("UPDATE_FIRMWARE");
            cancelButton.Text = Phrase("CANCEL");
            updateButton.Click += UpdateButtonClick;
            cancelButton.Click += CancelButtonClick;
            Controls.AddRange(new Control[] { message, progressBar, updateButton, cancelButton });
            ClientSize = new System.Drawing.Size(434, 147);
            ControlBox = false;
            TopMost = true;
        }

        /// <summary>
        /// The phrase in the user's language, its literal "\n" as line breaks.
        /// </summary>
        private static string Phrase(string id)
        {
            return (LanguageLookup.GetString(id) ?? string.Empty).Replace("\\n", Environment.NewLine);
        }

        private void SetUpdating(bool updating)
        {
            if (UpdateInProgressEventHandler != null)
            {
                UpdateInProgressEventHandler(this, new UpdateEventArgs(updating, progressBar.Value));
            }
        }

        private void UpdateButtonClick(object sender, EventArgs e)
        {
            SetUpdating(true);
            updateButton.Text = Phrase("UPDATING");
            updateButton.Enabled = false;
            cancelButton.Enabled = false;
            message.Text = Phrase("MESSAGE_DO_NOT_DISCONNECT");
            new Thread(() => Manager.UpdateFirmware(ZipFile, UploaderProgressChanged, UploaderUploadFinished)) { IsBackground = true }.Start();
        }

        private void UploaderProgressChanged(object sender, EventArgs e)
        {
            int percent = Manager.ProgressPercent;
            Invoke(new MethodInvoker(() => progressBar.Value = Math.Max(0, Math.Min(100, percent))));
        }

        private void UploaderUploadFinished(object sender, UpdateCompleteEventArgs e)
        {
            Invoke(new MethodInvoker(() =>
            {
                message.Text = Phrase(e.updateSuccessful ? "MESSAGE_THE_FIRMWARE_UPDATE_FINISHING" : "MESSAGE_FAILED_TO_UPLOAD_FIRMWARE");
                cancelButton.Text = Phrase("CLOSE");
                cancelButton.Enabled = true;
                SetUpdating(false);
            }));
        }

        private void CancelButtonClick(object sender, EventArgs e)
        {
            if (updateButton.Enabled && Manager != null && Manager.Engine != null)
            {
                Manager.FirmwareUpdateDeclined[Manager.Engine.DeviceSerialNumber.ToUpperInvariant()] = true;
            }
            Close();
        }

        /// <summary>
        /// Closes from any thread.
        /// </summary>
        public new void Close()
        {
            if (InvokeRequired)
            {
                Invoke(new MethodInvoker(Close));
            }
            else
            {
                base.Close();
            }
        }

        public void BringToFrontThreadSafe()
        {
            if (InvokeRequired)
            {
                Invoke(new MethodInvoker(BringToFront));
            }
            else
            {
                BringToFront();
            }
        }
    }
}
