/*
 * Presents a camera firmware update as a small top-most dialog and drives it through Manager.
 * Clicking Update disables both buttons, shows a do-not-disconnect warning and hands ZipFile and
 * ManifestFile to Manager.UpdateFirmware together with two callbacks. The progress callback reads
 * Manager.ProgressPercent into the bar. The finished callback shows a success or failure message
 * and turns Cancel into Close. Both callbacks may run on another thread and move their UI work
 * onto the UI thread with Invoke, and every busy-state change goes through SetUpdating so
 * isUpdating and its listener stay in step.
 */
using System;
using System.CodeDom.Compiler;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Drawing;
using System.Text;
using System.Windows.Forms;
using System.IO.Ports;
using System.Net.Sockets;
using Selmetra.Thermography.IRAccess.Language;

namespace Selmetra.Thermography.SmartView.ComboToolPlugIn
{
	public class FirmwareUpdateForm : System.Windows.Forms.Form {
		/// <summary>
		/// True from the Update click until the upload finishes or the form closes; written only by
		/// SetUpdating.
		/// </summary>
		private bool isUpdating;

		/// <summary>
		/// Optional listener told of each busy-state change; every call in this form passes a
		/// percent of 0, since progress goes to the progress bar instead.
		/// </summary>
		public InProgressHandler UpdateInProgressEventHandler;


		/// <summary>
		/// Passed unchanged to Manager.UpdateFirmware; set it, along with ManifestFile and Manager,
		/// before the user can click Update.
		/// </summary>
		public string ZipFile { get; set; }
		public Dictionary<string, string> AvailableFirmwareVersion;
		public Dictionary<string, string> CameraFirmwareVersion;
		/// <summary>
		/// Must be set before Update is clicked: UpdateButtonClick calls it with no null check,
		/// while the progress and cancel handlers skip their work when it is null.
		/// </summary>
		public EngineManager Manager { get; set; }
		public string ManifestFile { get; set; }
		#region Fields
		public bool IsUpdateInProgress
		{
			get
			{
				return isUpdating;
			}
		}
		#endregion
		#region Constructor
		/// <summary>
		/// The warning box stays hidden until an update starts; UpdateTranslations then replaces
		/// the designer's English texts.
		/// </summary>
		public FirmwareUpdateForm()
		{
			InitializeComponent();
			this.isUpdating = false;
			this.UpdateInProgressEventHandler = null;
			textBoxDisconnectWarning.Visible = false;
			UpdateTranslations();

		}
		/// <summary>
		/// The intro text goes through SetTextBoxText so its line markers become separate lines,
		/// and CancelButton_Click later compares the button's text against the same CANCEL string
		/// set here.
		/// </summary>
		private void UpdateTranslations()
		{
			this.Text = LanguageLookup.GetString("CAMERA_FIRMWARE");
			SetTextBoxText(ref textBox1, LanguageLookup.GetString("MESSAGE_A_FIRMWARE_UPDATE_IS_AVAILABLE"));
			CancelButton.Text = LanguageLookup.GetString("CANCEL");
			updateButton.Text = LanguageLookup.GetString("UPDATE_FIRMWARE");
		}

		#endregion
		#region Private Methods
		private void SetUpdating(bool updating, int percent)
		{
			this.isUpdating = updating;
			if (this.UpdateInProgressEventHandler != null)
			{
				UpdateEventArgs UpdateEvent = new UpdateEventArgs(updating, percent);
				this.UpdateInProgressEventHandler(this, UpdateEvent);
			}
		}
		/// <summary>
		/// Translated strings mark line breaks with the two characters backslash and n rather than
		/// a real newline. Splitting there and dropping empty pieces turns A\n\nB into the two
		/// lines A and B.
		/// </summary>
		private void SetTextBoxText(ref TextBox box, string text)
		{
			box.Lines = text.Split(new string[] { "\\n" }, StringSplitOptions.RemoveEmptyEntries);
			box.ReadOnly = true;
		}
		private bool IsPowerOkForUpdate()
		{
			return true;
		}
		#endregion
		#region Public Methods
		/// <summary>
		/// The busy flag is raised before anything else so listeners see it at once, and it is
		/// lowered again if the power check fails.
		/// </summary>
		private void UpdateButtonClick(object sender, EventArgs e)
		{
			SetUpdating(true, 0);
			if(!IsPowerOkForUpdate())
			{
				MessageBox.Show(LanguageLookup.GetString("MESSAGE_CHARGE_BATTERY_OR_CONNECT_AC_POWER"),
					LanguageLookup.GetString("CAMERA_FIRMWARE"), MessageBoxButtons.OK, MessageBoxIcon.Exclamation,
					MessageBoxDefaultButton.Button1, MessageBoxOptions.DefaultDesktopOnly);
				SetUpdating(false, 0);
				return;
			}

			// Focus moves to the progress bar because both buttons are about to be disabled.
			this.ActiveControl = progressBar;
			updateButton.Text = LanguageLookup.GetString("UPDATING");
			updateButton.Enabled = false;
			// With Cancel disabled and the designer's ControlBox off, the user has no way to close
			// the form until the finished callback enables Cancel again.
			CancelButton.Enabled = false;

			SetTextBoxText(ref textBoxDisconnectWarning, LanguageLookup.GetString("MESSAGE_DO_NOT_DISCONNECT"));
			textBoxDisconnectWarning.Visible = true;

			// The callbacks may be raised on another thread, which is why both handlers below
			// marshal their UI work.
			Manager.UpdateFirmware(this.ZipFile, this.ManifestFile,
				new EventHandler(this.UploaderProgressChanged), new FirmwareUploader.UploadFinishedHandler(this.UploaderUploadFinished) );
		}
		
		/// <summary>
		/// Both branches do the same work; the first runs it on the UI thread through a synchronous
		/// Invoke. Changing the Cancel text to CLOSE also changes what CancelButton_Click does: the
		/// text no longer matches CANCEL, so closing after a finished update records no decline.
		/// </summary>
		void UploaderUploadFinished(object sender, UpdateCompleteEventArgs e)
		{

			// This event is thrown from a different thread, need MTA-safe methods to update UI
			if (textBox1.InvokeRequired)
			{
				this.Invoke(new MethodInvoker(() =>
				{
					if (e.updateSuccessful)
					{
						SetTextBoxText(ref textBox1, LanguageLookup.GetString("MESSAGE_THE_FIRMWARE_UPDATE_FINISHING"));
					}
					else
					{
						SetTextBoxText(ref textBox1, LanguageLookup.GetString("MESSAGE_FAILED_TO_UPLOAD_FIRMWARE"));
					}
					textBoxDisconnectWarning.Visible = false;
					CancelButton.Text = LanguageLookup.GetString("CLOSE");
					CancelButton.Enabled = true;
					SetUpdating(false, 0);
				}));
			}
			else
			{
				if (e.updateSuccessful)
				{
					SetTextBoxText(ref textBox1, LanguageLookup.GetString("MESSAGE_THE_FIRMWARE_UPDATE_FINISHING"));
				}
				else
				{
					SetTextBoxText(ref textBox1, LanguageLookup.GetString("MESSAGE_FAILED_TO_UPLOAD_FIRMWARE"));
				}
				textBoxDisconnectWarning.Visible = false;
				CancelButton.Text = LanguageLookup.GetString("CLOSE");
				CancelButton.Enabled = true;
				SetUpdating(false, 0);
			}
		}

		/// <summary>
		/// The event arguments are ignored and the percent is read from Manager. Values outside 0
		/// to 100, such as -1 or 120, are dropped because setting ProgressBar.Value outside its
		/// default 0 to 100 range throws.
		/// </summary>
		void UploaderProgressChanged(object sender, EventArgs e)
		{
			if (Manager != null)
			{
				Int32 progressPercent = Manager.ProgressPercent;
				if (progressPercent >= 0 && progressPercent <= 100)
				{
					SetProgress(progressPercent);
				}
			}
		}

		/// <summary>
		/// Invoke blocks the calling thread until the UI thread has set the value.
		/// </summary>
		private void SetProgress(Int32 percent)
		{
			if (this.progressBar.InvokeRequired)
			{
				this.Invoke(new MethodInvoker(() =>
				{
					this.progressBar.Value = percent;
				}));
			}
			else
			{
				this.progressBar.Value = percent;
			}
		}

		/// <summary>
		/// The button's text tells the two cases apart. It reads CANCEL before any update and CLOSE
		/// after one finishes, and only the CANCEL case marks this device's serial number as
		/// declined in Manager.
		/// </summary>
		private void CancelButton_Click(object sender, EventArgs e)
		{
			//if the update is not in progress then user has clicked CANCEL.
			if(CancelButton.Text.CompareTo(LanguageLookup.GetString("CANCEL")) == 0)
			{
				if(Manager!=null && Manager.Engine!=null)
				{
					Manager.FirmwareUpdateDeclined[Manager.Engine.DeviceSerialNumber]=true;
				}
			}
			Close();
		}
		/// <summary>
		/// Hides Form.Close rather than overriding it, so only calls made through a
		/// FirmwareUpdateForm reference get the thread marshalling and the busy-flag reset. A call
		/// from another thread re-enters this method on the UI thread.
		/// </summary>
		public new void Close()
		{
			if (this.InvokeRequired)
			{
				this.Invoke(new MethodInvoker(Close));
			}
			else
			{
				this.SetUpdating(false, 0);
				base.Close();
			}
		}
		public void BringToFrontThreadSafe()
		{
			if (this.InvokeRequired)
			{
				this.Invoke(new MethodInvoker(this.BringToFrontThreadSafe));
			}
		}

		#endregion

		#region Form boilerplate

		protected override void Dispose(bool disposing)
		{
			if (disposing && (components != null))
			{
				components.Dispose();
			}
			base.Dispose(disposing);
		}

		/// <summary>
		/// Designer layout. The texts set here are placeholders that UpdateTranslations overwrites,
		/// and TopMost keeps the dialog above other windows.
		/// </summary>
		private void InitializeComponent()
		{
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(FirmwareUpdateForm));
			this.updateButton = new System.Windows.Forms.Button();
			this.CancelButton = new System.Windows.Forms.Button();
			this.progressBar = new System.Windows.Forms.ProgressBar();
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
			this.textBox1.Text = "A firmware update is available for the connected camera.\r\nThis update may take up" +
    " to 5 minutes. \r\nThe camera will turn off when done.";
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
		#region Field
		private System.ComponentModel.IContainer components;

		private System.Windows.Forms.Button updateButton;
		private System.Windows.Forms.Button CancelButton;
		private System.Windows.Forms.ProgressBar progressBar;
		private System.Windows.Forms.TextBox textBox1;
		private System.Windows.Forms.TextBox textBoxDisconnectWarning;

		private const int batteryNumStatusReadTries = 3;
		private const int batteryStatusReadDelay_ms = 330;
		private const int batteryMinimumCharge = 34;
		private const double batteryChargingCurrentThreshold_amps = -0.050;
		#endregion

		#endregion

	}
}
