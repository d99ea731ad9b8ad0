/*
 * Shows a progress message and bar whose values the caller sets while work runs. WindowWrapper
 * presents a raw window handle as an IWin32Window, so a native window can be passed where WinForms
 * expects an owner. The dialog's Cancel button only raises Canceled; stopping the work and closing
 * the form are left to subscribers.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using Selmetra.Thermography.IRAccess.Language;

namespace Selmetra.Thermography.SmartView.Sources
{
    public class WindowWrapper : IWin32Window
    {
        private IntPtr _hwnd;

        public WindowWrapper(IntPtr handle)
        {
            _hwnd = handle;
        }

        public IntPtr Handle
        {
            get { return _hwnd; }
        }
    }

    /// <summary>
    /// Form that allows the use to cancel an on-going converion
    /// make it non-modal and update it whilst the conversion is busy
    /// </summary>
    public class IRBImportProgressDialog : System.Windows.Forms.Form
    {
        private System.ComponentModel.IContainer components;
        private Label lblProgressMessage;
        private Button btnCancel;
        private ProgressBar progressBar1;

        public string ProgressMessage
        {
            set { this.lblProgressMessage.Text = value; }
        }

        public int ProgressValue
        {
            get { return this.progressBar1.Value; }
            // ProgressBar throws ArgumentOutOfRangeException for a value outside Minimum..Maximum,
            // by default 0 to 100.
            set { this.progressBar1.Value = value; }
        }

        public IRBImportProgressDialog()
        {
            InitializeComponent();

            this.UpdateTranslations();
        }

        private void UpdateTranslations()
        {
            this.Text = LanguageLookup.GetString("PROGRESS");
            this.lblProgressMessage.Text = LanguageLookup.GetString("PROGRESS");
            this.btnCancel.Text = LanguageLookup.GetString("CANCEL");
        }

        public event EventHandler<EventArgs> Canceled;
        private void btnCancel_Click(object sender, EventArgs e)
        {
            // With no subscribers, clicking Cancel does nothing.
            if (Canceled != null)
            {
                Canceled(this, e);
            }
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                if (components != null)
                {
                    components.Dispose();
                }
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// btnCancel has no DialogResult, so clicking it does not close the form by itself.
        /// </summary>
        private void InitializeComponent()
        {
            this.lblProgressMessage = new System.Windows.Forms.Label();
            this.btnCancel = new System.Windows.Forms.Button();
            this.progressBar1 = new System.Windows.Forms.ProgressBar();
            this.SuspendLayout();
            // 
            // lblProgressMessage
            // 
            this.lblProgressMessage.AutoSize = true;
            this.lblProgressMessage.Location = new System.Drawing.Point(13, 23);
            this.lblProgressMessage.Name = "lblProgressMessage";
            this.lblProgressMessage.Size = new System.Drawing.Size(127, 13);
            this.lblProgressMessage.TabIndex = 0;
            this.lblProgressMessage.Text = "In progress, please wait...";
            // 
            // btnCancel
            // 
            this.btnCancel.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.btnCancel.Location = new System.Drawing.Point(286, 122);
            this.btnCancel.Name = "btnCancel";
            this.btnCancel.Size = new System.Drawing.Size(80, 28);
            this.btnCancel.TabIndex = 1;
            this.btnCancel.Text = "Cancel";
            this.btnCancel.UseVisualStyleBackColor = true;
            this.btnCancel.Click += new System.EventHandler(this.btnCancel_Click);
            // 
            // progressBar1
            // 
            this.progressBar1.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Left | System.Windows.Forms.AnchorStyles.Right)));
            this.progressBar1.Location = new System.Drawing.Point(16, 63);
            this.progressBar1.Name = "progressBar1";
            this.progressBar1.Size = new System.Drawing.Size(350, 23);
            this.progressBar1.TabIndex = 2;
            // 
            // IRBImportProgressDialog
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(381, 162);
            this.Controls.Add(this.progressBar1);
            this.Controls.Add(this.btnCancel);
            this.Controls.Add(this.lblProgressMessage);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.Name = "IRBImportProgressDialog";
            this.Text = "Processing";
            this.ResumeLayout(false);
            this.PerformLayout();
        }
    }
}
