using Selmetra.Thermography.IRAccess;
using System;
using System.ComponentModel;
using System.IO;
using System.Threading;
using System.Windows.Forms;
using Selmetra.Thermography.IRAccess.Language;

namespace Selmetra.Thermography.SmartView.GeminiPlugIn
{
    public partial class FirmwareUpdateForm : Form
    {
        FirmwareUploader uploader;

        /// <summary>
        /// Stream containing the Camera files
        /// </summary>
        public MemoryStream ZipFilestream { get; set; }

        /// <summary>
        /// Camera engine used for uploading the new firmware
        /// </summary>
        public GeminiCamera Engine { get; set; }

        /// <summary>
        /// The camera manager that is tracking the camera
        /// </summary>
        public EngineManager Manager { get; set; }

        /// <summary>
        /// The firmware version that is available for download
        /// </summary>
        public VersionInfo AvailableFirmwareVersion;

        /// <summary>
        /// The camera firmware version that is currently on the camera
        /// </summary>
        public VersionInfo CameraFirmwareVersion;

        /// <summary>
        /// Constructor.
        /// </summary>
        public FirmwareUpdateForm()
        {
            InitializeComponent();

            UpdateTranslations();
        }

        /// <summary>
        /// Updates all translations and labels
        /// </summary>
        private void UpdateTranslations()
        {
            Text = LanguageLookup.GetString("CAMERA_FIRMWARE");
            SetTextBoxText(LanguageLookup.GetString("MESSAGE_A_FIRMWARE_UPDATE_IS_AVAILABLE"));
            CancelButton.Text = LanguageLookup.GetString("CANCEL");
            updateButton.Text = LanguageLookup.GetString("UPDATE_FIRMWARE");
        }

        private void SetTextBoxText(string text)
        {
            // The translated strings hold a literal backslash-n as a line break. Empty pieces are
            // dropped.
            string[] arry = text.Split(new string[] { "\\n" }, StringSplitOptions.RemoveEmptyEntries);
            textBox1.Lines = arry;
            textBox1.ReadOnly = true;
        }

        #region Events

        /// <summary>
        /// Check that there is enough battery to update
        /// </summary>
        /// <returns></returns>
        private bool IsPowerOkForUpdate()
        {
            // The battery is read as a percentage. Both 0 and 20 or above are allowed, so a
            // reading of 0 does not block the update.
            const int PRIMARY_BATTERY = 17;

            ushort pb = Manager.Engine.GetBattery(PRIMARY_BATTERY);

            if (pb < 20 && pb > 0)
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Called when user initiates FW update
        /// </summary>           
        private void UpdateButtonClick(object sender, EventArgs e)
        {

            if (!IsPowerOkForUpdate())
            {
                MessageBox.Show(LanguageLookup.GetString("MESSAGE_CHARGE_BATTERY_OR_CONNECT_AC_POWER"),
                    LanguageLookup.GetString("CAMERA_FIRMWARE"),
                    MessageBoxButtons.OK, MessageBoxIcon.Warning, MessageBoxDefaultButton.Button1, MessageBoxOptions.DefaultDesktopOnly);
                return;
            }

            updateButton.Text = LanguageLookup.GetString("UPDATING");
            updateButton.Enabled = false;
            // Both buttons stay disabled until the upload finishes, so the form cannot be closed
            // in the middle of an upload.
            CancelButton.Enabled = false;

            uploader = new FirmwareUploader(Manager, Engine, ZipFilestream, AvailableFirmwareVersion, CameraFirmwareVersion);
            uploader.ProgressChanged += UploaderProgressChanged;
            uploader.UploadFinished += UploaderUploadFinished;
            // Ownership of the stream passes to the uploader, and the form drops its own
            // reference.
            new Thread(uploader.Start).Start();
            ZipFilestream = null;
        }

        private void UploaderUploadFinished(object sender, EventArgs e)
        {
            if (textBox1.InvokeRequired)
            {
                // Only this marshalled branch turns Cancel back on. The same-thread branch leaves
                // it disabled.
                Invoke(new MethodInvoker(() =>
                {
                    SetTextBoxText(LanguageLookup.GetString("MESSAGE_THE_FIRMWARE_UPDATE_FINISHED"));
                    CancelButton.Text = LanguageLookup.GetString("CLOSE");
                    CancelButton.Enabled = true;
                }));
                return;
            }

            SetTextBoxText(LanguageLookup.GetString("MESSAGE_THE_FIRMWARE_UPDATE_FINISHED"));
            CancelButton.Text = LanguageLookup.GetString("CLOSE");
        }

        private void UploaderProgressChanged(object sender, EventArgs e)
        {
            if (uploader != null)
            {
                // Values outside 0 to 100 are skipped, since setting ProgressBar.Value to them
                // throws.
                if (uploader.ProgressPercent >= 0 && uploader.ProgressPercent <= 100)
                    SetProgress(uploader.ProgressPercent);
            }
        }

        private void SetProgress(int percent)
        {
            if (progressBar.InvokeRequired)
            {
                // Invoke blocks the uploader thread until the UI thread has applied the value.
                Invoke(new MethodInvoker(() => { progressBar.Value = percent; }));
                return;
            }

            progressBar.Value = percent;
        }

        /// <summary>
        /// Cancels the update and closes the form
        /// </summary>       
        private void CancelButton_Click(object sender, EventArgs e)
        {
            this.Close();
        }

        /// <summary>
        ///  Cross thread safe implementation of the form close.
        /// </summary>
        new public void Close()
        {
            if (this.InvokeRequired)
            {
                try
                {
                    // Errors are ignored, for example when the handle is already gone.
                    Invoke(new MethodInvoker(Close));
                }
                catch { }
                return;
            }

            base.Close();
        }

        /// <summary>
        /// Cross thread safe implementation of the form bring to front.
        /// </summary>
        public void BringToFrontThreadSafe()
        {
            try
            {
                // Only does something when it is off the UI thread, and then the marshalled call
                // does nothing further.
                if (this.InvokeRequired)
                {
                    Invoke(new MethodInvoker(BringToFrontThreadSafe));
                }
            }
            catch { }
        }

        #endregion
    }
}
