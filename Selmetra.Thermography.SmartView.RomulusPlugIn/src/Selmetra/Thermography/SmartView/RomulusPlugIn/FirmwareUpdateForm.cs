/*
 * Shows a top-most dialog that offers a camera firmware update, checks battery power, then runs a
 * FirmwareUploader on a separate thread while showing its progress. The caller sets the file
 * paths, Engine, language data and both versions before the user clicks Update, and the click
 * handler passes them unchanged to the uploader. The uploader raises ProgressChanged and
 * UploadFinished on its own thread, so the form's handlers marshal onto the UI thread with Invoke
 * before they touch controls. The busy state lives in isUpdating, and every change goes through
 * SetUpdating, which also notifies UpdateInProgressEventHandler.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Text;
using System.Windows.Forms;
using Selmetra.Thermography.IRAccess.Language;
using Selmetra.Thermography.IRAccess;
using Raylib.IO.USB.Romulus;

namespace Selmetra.Thermography.SmartView.RomulusPlugIn
{
    /// <summary>
    /// Carries the busy flag to UpdateInProgressEventHandler subscribers; SetUpdating creates one
    /// for each change of state.
    /// </summary>
    public class UpdateEventArgs : EventArgs
    {
        public Boolean updateInProgress;
        public UpdateEventArgs(Boolean updateInProgress)
        {
            this.updateInProgress = updateInProgress;
        }
    }

    /// <summary>
    /// Carries the outcome from FirmwareUploader.UploadFinished to the form; it is false when Start
    /// caught an exception.
    /// </summary>
    public class UpdateCompleteEventArgs : EventArgs
    {
        public Boolean updateSuccessful;
        public UpdateCompleteEventArgs(Boolean updateSuccessful)
        {
            this.updateSuccessful = updateSuccessful;
        }
    }

    public class FirmwareUpdateForm : System.Windows.Forms.Form
    {

        /// <summary>
        /// These five properties must be set before Update is clicked, because UpdateButtonClick
        /// passes them to the FirmwareUploader constructor and IsPowerOkForUpdate reads Engine.
        /// </summary>
        public string AppFile { get; set; }
        public RomDevice Engine { get; set; }
        public string SpiFile { get; set; }
        public string RadioFile { get; set; }
        public byte[][] LanguageFiles { get; set; }

        private Boolean isUpdating;
        /// <summary>
        /// True from the start of UpdateButtonClick until the upload finishes, the power check
        /// fails, or the form closes.
        /// </summary>
        public Boolean IsUpdateInProgress
        {
            get
            {
                return isUpdating;
            }
        }
        public delegate void InProgressHandler(object sender, UpdateEventArgs e);
        /// <summary>
        /// This is a public delegate field, not an event, so it is null until a caller assigns it,
        /// and SetUpdating skips the call while it is null.
        /// </summary>
        public InProgressHandler UpdateInProgressEventHandler;
        /// <summary>
        /// Both versions go to the uploader, where they choose between the update-mode path and the
        /// direct flash path and decide whether the main images are written.
        /// </summary>
        public VersionInfo AvailableFirmwareVersion;
        public VersionInfo CameraFirmwareVersion;

        /// <summary>
        /// A new uploader is created on each click. UploaderProgressChanged reads its
        /// ProgressPercent back, because the event arrives with null arguments.
        /// </summary>
        FirmwareUploader uploader;

        const int batteryNumStatusReadTries = 3;
        const int batteryStatusReadDelay_ms = 330;
        const int batteryMinimumCharge = 34;
        const double batteryChargingCurrentThreshold_amps = -0.050;

        /// <summary>
        /// UpdateTranslations runs after InitializeComponent, so the localized strings replace the
        /// designer's English defaults.
        /// </summary>
        public FirmwareUpdateForm()
        {
            InitializeComponent();

            isUpdating = false ;

            UpdateInProgressEventHandler = null;

            textBoxDisconnectWarning.Visible = false;
            UpdateTranslations();
        }

        private void UpdateTranslations()
        {
            this.Text = LanguageLookup.GetString("CAMERA_FIRMWARE");
            SetTextBoxText(ref this.textBox1, LanguageLookup.GetString("MESSAGE_A_FIRMWARE_UPDATE_IS_AVAILABLE"));
            this.CancelButton.Text = LanguageLookup.GetString("CANCEL");
            this.updateButton.Text = LanguageLookup.GetString("UPDATE_FIRMWARE");
          
        }
        /// <summary>
        /// Runs on whatever thread calls it. When it is reached from UploaderUploadFinished or
        /// Close, it runs inside Invoke on the UI thread.
        /// </summary>
        void SetUpdating(Boolean updating)
        {
            isUpdating = updating;

            if (UpdateInProgressEventHandler != null)
            {
                UpdateEventArgs args = new UpdateEventArgs(updating);
                UpdateInProgressEventHandler(this, args);
            }
        }

        /// <summary>
        /// The separator is the verbatim two-character sequence backslash-n, not a newline, so
        /// "Line one\nLine two" written with a literal backslash becomes two lines. Empty pieces
        /// are dropped.
        /// </summary>
        private void SetTextBoxText(ref TextBox box, String text)
        {
            box.Lines = text.Split(new string[] { @"\n" }, StringSplitOptions.RemoveEmptyEntries);
            box.ReadOnly = true;
        }

        /// <summary>
        /// Reads battery data up to three times, 330 ms apart, skipping reads whose Status is
        /// 0xDEAD. Refuses only when the charge is below 34 and the current is below -0.050 A,
        /// taken here as running on battery without AC. If all three reads are 0xDEAD the third
        /// read's charge is checked.
        /// </summary>
        Boolean IsPowerOkForUpdate()
        {
            BatteryData status = new BatteryData();

            // The catch-all below turns both the low-battery exception and any failure of
            // GetBatteryData into a false result.
            try
            {
                for (int x = 0; x < batteryNumStatusReadTries; x++)
                {
                    Engine.GetBatteryData(ref status);

                    // Example: first read Status 0xDEAD, so the loop sleeps 330 ms and reads
                    // again. If the second read is valid, its charge and current decide the result
                    // and the loop breaks. The charge check happens only once.
                    if (status.Status != 0xDEAD || x == batteryNumStatusReadTries - 1)
                    {
                        if ((status.ChargeLevel < batteryMinimumCharge) &&
                            (status.Current < batteryChargingCurrentThreshold_amps))
                        {
                            throw new Exception("Firmware Upgrade Prevented: Battery is low and AC is not plugged in");
                        }
                        else
                        {
                            break;
                        }
                    }
                    System.Threading.Thread.Sleep(batteryStatusReadDelay_ms);
                }
            }
            catch
            {
                return false;
            }

            return true;
        }

        void UpdateButtonClick(object sender, EventArgs e)
        {
            // The busy flag is raised before the battery check, so listeners already see an update
            // in progress during the up to 660 ms of retry sleeps.
            SetUpdating(true);

            if (IsPowerOkForUpdate() == false)
            {
                MessageBox.Show(LanguageLookup.GetString("MESSAGE_CHARGE_BATTERY_OR_CONNECT_AC_POWER"), LanguageLookup.GetString("CAMERA_FIRMWARE"), MessageBoxButtons.OK, MessageBoxIcon.Warning, MessageBoxDefaultButton.Button1, MessageBoxOptions.DefaultDesktopOnly);
                // A refused update clears the busy flag and leaves both buttons enabled, so the
                // user can retry or cancel.
                SetUpdating(false);
                return;
            }

            // Focus moves off the buttons just before both are disabled. From here until
            // UploadFinished the form offers no way to close.
            this.ActiveControl = this.progressBar;
            this.updateButton.Text = LanguageLookup.GetString("UPDATING");


            this.updateButton.Enabled = false;
            this.CancelButton.Enabled = false;
            SetTextBoxText(ref textBoxDisconnectWarning, LanguageLookup.GetString("MESSAGE_DO_NOT_DISCONNECT"));
            textBoxDisconnectWarning.Visible = true;

            uploader = new FirmwareUploader(Engine, AppFile, SpiFile, RadioFile, LanguageFiles, AvailableFirmwareVersion, CameraFirmwareVersion, false);
            // Both handlers are attached before the thread starts, so the first ProgressPercent =
            // 0 notification is not missed. They run on the upload thread.
            uploader.ProgressChanged += new EventHandler(UploaderProgressChanged);
            uploader.UploadFinished += new FirmwareUploader.UploadFinishedHandler(UploaderUploadFinished);

            // A Thread is a foreground thread by default, so the process stays alive until Start
            // returns. The click handler itself returns at once, which keeps the UI responsive.
            System.Threading.Thread uploadThread = new System.Threading.Thread(uploader.Start);
            uploadThread.Start();
        }

        /// <summary>
        /// Both branches perform the same steps. The Invoke branch is taken when the uploader
        /// raises the event from its worker thread, and it blocks that thread until the UI work is
        /// done.
        /// </summary>
        void UploaderUploadFinished(object sender, UpdateCompleteEventArgs e)
        {
            if (textBox1.InvokeRequired)
            {
                this.Invoke((MethodInvoker)delegate
                {
                    if (e.updateSuccessful)
                    {
                        SetTextBoxText(ref textBox1, LanguageLookup.GetString("MESSAGE_THE_FIRMWARE_UPDATE_FINISHED"));
                    }
                    else
                    {
                        SetTextBoxText(ref textBox1, LanguageLookup.GetString("MESSAGE_FAILED_TO_UPLOAD_FIRMWARE"));
                    }

                    textBoxDisconnectWarning.Visible = false;

                    // The cancel button becomes Close and is enabled again, while updateButton
                    // stays disabled, so each form runs at most one upload.
                    this.CancelButton.Text = LanguageLookup.GetString("CLOSE");

                    this.CancelButton.Enabled = true;

                    SetUpdating(false);
                });
            }
            else
            {
                if (e.updateSuccessful)
                {
                    SetTextBoxText(ref textBox1, LanguageLookup.GetString("MESSAGE_THE_FIRMWARE_UPDATE_FINISHED"));
                }
                else
                {
                    SetTextBoxText(ref textBox1, LanguageLookup.GetString("MESSAGE_FAILED_TO_UPLOAD_FIRMWARE"));
                }

                textBoxDisconnectWarning.Visible = false;

                this.CancelButton.Text = LanguageLookup.GetString("CLOSE");

                this.CancelButton.Enabled = true;

                SetUpdating(false);
            }
        }

        void UploaderProgressChanged(object sender, EventArgs e)
        {
            // ProgressBar.Value throws for values outside Minimum..Maximum, which are 0 and 100 by
            // default, so values out of that range are dropped here.
            if ((uploader != null) && (uploader.ProgressPercent >= 0) && (uploader.ProgressPercent <= 100))
            {
                SetProgress(uploader.ProgressPercent);
            }
        }

        /// <summary>
        /// Invoke is synchronous, so the upload thread waits until the bar has been repainted with
        /// the new value.
        /// </summary>
        void SetProgress(int percent)
        {
            if (progressBar.InvokeRequired)
            {
                this.Invoke((MethodInvoker)delegate
                {
                    progressBar.Value = percent; // runs on UI thread
                });
            }
            else
            {
                progressBar.Value = percent;
            }
        }

        private void CancelButton_Click(object sender, EventArgs e)
        {
            Close();
        }

        /// <summary>
        /// Declared without override, this hides Form.Close for callers that use the
        /// FirmwareUpdateForm type. Off the UI thread it re-invokes itself, and on the UI thread it
        /// clears the busy flag before the base close.
        /// </summary>
        public void Close()
        {
            if (this.InvokeRequired)
            {
                this.Invoke((MethodInvoker)delegate
                {
                    Close();
                });
            }
            else
            {
                SetUpdating(false);
                base.Close();
            }

        }

        public void BringToFrontThreadSafe()
        {
            if (this.InvokeRequired)
            {
                this.Invoke((MethodInvoker)delegate
                {
                    BringToFrontThreadSafe();
                });
            }
        }

        #region Windows Form Designer
        private System.ComponentModel.IContainer components;
        private Button updateButton;
        private Button CancelButton;
        private ProgressBar progressBar;
        private TextBox textBox1;
        private TextBox textBoxDisconnectWarning;

        /// <summary>
        /// ControlBox is false, so the title bar offers no close box, and the Cancel/Close button
        /// is the only way out of the form. TopMost keeps the form above other windows.
        /// </summary>
        void InitializeComponent()
        { 
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(FirmwareUpdateForm));
            this.updateButton = new Button();
            this.CancelButton = new Button();
            this.progressBar = new ProgressBar();
            this.textBox1 = new System.Windows.Forms.TextBox();
            this.textBoxDisconnectWarning = new System.Windows.Forms.TextBox();
            this.SuspendLayout();
            // 
            // updateButton
            // 
            this.updateButton.Location = new System.Drawing.Point(8, 146);
            this.updateButton.Name = "updateButton";
            this.updateButton.Size = new System.Drawing.Size(116, 23);
            this.updateButton.TabIndex = 2;
            this.updateButton.Text = "Update";
            this.updateButton.UseVisualStyleBackColor = true;
            this.updateButton.Click += new System.EventHandler(this.UpdateButtonClick);
            // 
            // CancelButton
            // 
            this.CancelButton.Location = new System.Drawing.Point(130, 146);
            this.CancelButton.Name = "CancelButton";
            this.CancelButton.Size = new System.Drawing.Size(75, 23);
            this.CancelButton.TabIndex = 3;
            this.CancelButton.Text = "Cancel";
            this.CancelButton.UseVisualStyleBackColor = true;
            this.CancelButton.Click += new System.EventHandler(this.CancelButton_Click);
            // 
            // progressBar
            // 
            this.progressBar.Location = new System.Drawing.Point(8, 117);
            this.progressBar.Name = "progressBar";
            this.progressBar.Size = new System.Drawing.Size(410, 23);
            this.progressBar.TabIndex = 4;
            // 
            // textBox1
            // 
            this.textBox1.BackColor = System.Drawing.SystemColors.Control;
            this.textBox1.BorderStyle = System.Windows.Forms.BorderStyle.None;
            this.textBox1.Font = new System.Drawing.Font("Microsoft Sans Serif", 9.75F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.textBox1.Location = new System.Drawing.Point(12, 12);
            this.textBox1.Multiline = true;
            this.textBox1.Name = "textBox1";
            this.textBox1.ReadOnly = true;
            this.textBox1.Size = new System.Drawing.Size(410, 59);
            this.textBox1.TabIndex = 6;
            this.textBox1.Text = "A firmware update is available for the connected camera.\r\nThis update may tak" +
                "e up to 5 minutes. \r\nThe camera will turn off when done.";
            // 
            // textBoxDisconnectWarning
            // 
            this.textBoxDisconnectWarning.BackColor = System.Drawing.SystemColors.Control;
            this.textBoxDisconnectWarning.BorderStyle = System.Windows.Forms.BorderStyle.None;
            this.textBoxDisconnectWarning.Font = new System.Drawing.Font("Microsoft Sans Serif", 9.75F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.textBoxDisconnectWarning.Location = new System.Drawing.Point(12, 76);
            this.textBoxDisconnectWarning.Multiline = true;
            this.textBoxDisconnectWarning.Name = "textBoxDisconnectWarning";
            this.textBoxDisconnectWarning.ReadOnly = true;
            this.textBoxDisconnectWarning.Size = new System.Drawing.Size(406, 35);
            this.textBoxDisconnectWarning.TabIndex = 14;
            this.textBoxDisconnectWarning.Text = "Do not disconnect message.\r\nLine 2";
            // 
            // FirmwareUpdateForm
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(434, 177);
            this.ControlBox = false;
            this.Controls.Add(this.textBoxDisconnectWarning);
            this.Controls.Add(this.textBox1);
            this.Controls.Add(this.CancelButton);
            this.Controls.Add(this.updateButton);
            this.Controls.Add(this.progressBar);
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "FirmwareUpdateForm";
            this.SizeGripStyle = System.Windows.Forms.SizeGripStyle.Hide;
            this.Text = "Camera Firmware";
            this.TopMost = true;
            this.ResumeLayout(false);
            this.PerformLayout();

        }
        /// <summary>
        /// Releases the designer's component container along with the form.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if( disposing )
            {
                if(components != null)
                {
                    components.Dispose();
                }
            }
            base.Dispose( disposing );
        }
        #endregion

    }
}
