/*
 * Downloads a file from a given address into memory and shows its progress in a dialog with a
 * cancel button. The constructor starts the asynchronous download and a timer at once. Progress
 * events update the bar and reset an inactivity count, which the timer raises on each tick and
 * which cancels the download after too many ticks without progress. The completion handler sets
 * DialogResult, which closes the dialog when it is shown modally. On success it also exposes the
 * bytes through DownloadedFileStream.
 */
using System;
using System.ComponentModel;
using System.IO;
using System.Net;
using System.Windows.Forms;
using Selmetra.Thermography.IRAccess.Language;

namespace Selmetra.Thermography.SmartView.GeminiPlugIn
{
    public class FirmwareDownloadForm : Form
    {
        WebClient webClient;
        /// <summary>
        /// Set while Application.DoEvents runs, so a progress event raised during that message
        /// pumping returns early instead of starting a nested DoEvents.
        /// </summary>
        bool doEvents;
        private int timeoutCount;
        MemoryStream downloadedFileStream;

        /// <summary>
        /// Null until a download completes without error or cancellation.
        /// </summary>
        public MemoryStream DownloadedFileStream { get { return downloadedFileStream; } }

        public FirmwareDownloadForm(string address)
        {
            InitializeComponent();
            UpdateTranslations();

            lblPercent.Text = "0 %";

            webClient = new WebClient();
            webClient.DownloadProgressChanged += client_DownloadProgressChanged;
            webClient.DownloadDataCompleted += client_DownloadDataCompleted;
            webClient.DownloadDataAsync(new Uri(address));

            timeoutCount = 0;
            tmTimer.Enabled = true;
        }

        private void UpdateTranslations()
        {
            Text = LanguageLookup.GetString("CAMERA_FIRMWARE_DOWNLOAD_STATUS");
            lblMessage.Text = LanguageLookup.GetString("DOWNLOADING_CAMERA_FIRMWARE_MESSAGE");
            lblPercentCompleteLabel.Text = LanguageLookup.GetString("PERCENT_COMPLETED_COLON");
            brnCancel.Text = LanguageLookup.GetString("CANCEL");
        }

        void client_DownloadProgressChanged(object sender, DownloadProgressChangedEventArgs e)
        {
            if (doEvents)
                return;

            timeoutCount = 0;
            // Clamped so that a percentage above the bar's Maximum cannot make the Value
            // assignment throw.
            progressBar1.Value = Math.Min(e.ProgressPercentage, progressBar1.Maximum);
            lblPercent.Text = progressBar1.Value.ToString() + "%";

            if (Visible)
                Invalidate();

            doEvents = true;
            Application.DoEvents();
            doEvents = false;
        }

        void client_DownloadDataCompleted(object sender, DownloadDataCompletedEventArgs e)
        {
            tmTimer.Stop();
            timeoutCount = 0;

            // A cancel from the button or from the timer arrives here with Cancelled set, so both
            // end as DialogResult.Cancel. e.Result is read only on success.
            if (e.Cancelled || e.Error != null)
                DialogResult = DialogResult.Cancel;
            else
            {
                downloadedFileStream = new MemoryStream(e.Result);
                DialogResult = DialogResult.OK;
            }

            webClient.Dispose();
        }

        private void brnCancel_Click(object sender, EventArgs e)
        {
            webClient.CancelAsync();
        }

        private void tmTimer_Tick(object sender, EventArgs e)
        {
            try
            {
                // The designer leaves the timer's Interval at its default of 100 ms. So 300 ticks
                // without a progress event is roughly 30 seconds before the download is cancelled.
                if (++timeoutCount > 300)
                    webClient.CancelAsync();
            }
            catch { }
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
                components.Dispose();

            base.Dispose(disposing);
        }

        #region Windows Form Designer generated code

        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            this.lblPercentCompleteLabel = new System.Windows.Forms.Label();
            this.progressBar1 = new System.Windows.Forms.ProgressBar();
            this.brnCancel = new System.Windows.Forms.Button();
            this.lblPercent = new System.Windows.Forms.Label();
            this.lblMessage = new System.Windows.Forms.Label();
            this.tmTimer = new System.Windows.Forms.Timer(this.components);
            this.SuspendLayout();
            // 
            // lblPercentCompleteLabel
            // 
            this.lblPercentCompleteLabel.AutoSize = true;
            this.lblPercentCompleteLabel.Location = new System.Drawing.Point(12, 93);
            this.lblPercentCompleteLabel.Name = "lblPercentCompleteLabel";
            this.lblPercentCompleteLabel.Size = new System.Drawing.Size(100, 13);
            this.lblPercentCompleteLabel.TabIndex = 0;
            this.lblPercentCompleteLabel.Text = "Percent Completed:";
            // 
            // progressBar1
            // 
            this.progressBar1.Location = new System.Drawing.Point(12, 55);
            this.progressBar1.Name = "progressBar1";
            this.progressBar1.Size = new System.Drawing.Size(584, 23);
            this.progressBar1.TabIndex = 1;
            // 
            // brnCancel
            // 
            this.brnCancel.Location = new System.Drawing.Point(450, 93);
            this.brnCancel.Name = "brnCancel";
            this.brnCancel.Size = new System.Drawing.Size(146, 43);
            this.brnCancel.TabIndex = 2;
            this.brnCancel.Text = "Cancel";
            this.brnCancel.UseVisualStyleBackColor = true;
            this.brnCancel.Click += new System.EventHandler(this.brnCancel_Click);
            // 
            // lblPercent
            // 
            this.lblPercent.AutoSize = true;
            this.lblPercent.Location = new System.Drawing.Point(118, 93);
            this.lblPercent.Name = "lblPercent";
            this.lblPercent.Size = new System.Drawing.Size(35, 13);
            this.lblPercent.TabIndex = 3;
            this.lblPercent.Text = "label2";
            // 
            // lblMessage
            // 
            this.lblMessage.AutoSize = true;
            this.lblMessage.Location = new System.Drawing.Point(12, 18);
            this.lblMessage.Name = "lblMessage";
            this.lblMessage.Size = new System.Drawing.Size(416, 13);
            this.lblMessage.TabIndex = 4;
            this.lblMessage.Text = "Downloading camera firmware from the server.  This process may take several minut" +
    "es.";
            // 
            // tmTimer
            // 
            this.tmTimer.Tick += new System.EventHandler(this.tmTimer_Tick);
            // 
            // FirmwareDownloadForm
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(608, 153);
            this.Controls.Add(this.lblMessage);
            this.Controls.Add(this.lblPercent);
            this.Controls.Add(this.brnCancel);
            this.Controls.Add(this.progressBar1);
            this.Controls.Add(this.lblPercentCompleteLabel);
            this.Name = "FirmwareDownloadForm";
            this.Text = "Camera Firmware Download Status";
            this.ResumeLayout(false);
            this.PerformLayout();

		}

        #endregion
        private System.Windows.Forms.Label lblPercentCompleteLabel;
        private System.Windows.Forms.ProgressBar progressBar1;
        private System.Windows.Forms.Button brnCancel;
        private System.Windows.Forms.Label lblPercent;
        private System.Windows.Forms.Label lblMessage;
        private System.Windows.Forms.Timer tmTimer;
        private IContainer components;
    }
}
