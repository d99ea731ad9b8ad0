namespace Selmetra.Thermography.SmartView.WebUpdate
{
    partial class WebUpdateForm
    {
        private System.ComponentModel.IContainer components = null;

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Windows Form Designer generated code

        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(WebUpdateForm));
            this.lbStatus = new System.Windows.Forms.Label();
            this.progressBar1 = new System.Windows.Forms.ProgressBar();
            this.pnButtons = new System.Windows.Forms.Panel();
            this.btnCancel = new System.Windows.Forms.Button();
            this.btnOK = new System.Windows.Forms.Button();
            this.tmTimeBase = new System.Windows.Forms.Timer(this.components);
            this.niUpdates = new System.Windows.Forms.NotifyIcon(this.components);
            this.pnButtons.SuspendLayout();
            this.SuspendLayout();
            // 
            // lbStatus
            // 
            this.lbStatus.Location = new System.Drawing.Point(8, 8);
            this.lbStatus.Name = "lbStatus";
            this.lbStatus.Size = new System.Drawing.Size(276, 125);
            this.lbStatus.TabIndex = 0;
            this.lbStatus.Text = "Trying to connect to update website.";
            this.lbStatus.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
            // 
            // progressBar1
            // 
            this.progressBar1.Location = new System.Drawing.Point(8, 136);
            this.progressBar1.Name = "progressBar1";
            this.progressBar1.Size = new System.Drawing.Size(276, 16);
            this.progressBar1.TabIndex = 1;
            // 
            // pnButtons
            // 
            this.pnButtons.Controls.Add(this.btnCancel);
            this.pnButtons.Controls.Add(this.btnOK);
            this.pnButtons.Location = new System.Drawing.Point(8, 155);
            this.pnButtons.Name = "pnButtons";
            this.pnButtons.Size = new System.Drawing.Size(276, 48);
            this.pnButtons.TabIndex = 2;
            // 
            // btnCancel
            // 
            this.btnCancel.Location = new System.Drawing.Point(159, 7);
            this.btnCancel.Name = "btnCancel";
            this.btnCancel.Size = new System.Drawing.Size(100, 32);
            this.btnCancel.TabIndex = 1;
            this.btnCancel.Text = "Cancel";
            this.btnCancel.UseVisualStyleBackColor = true;
            this.btnCancel.Click += new System.EventHandler(this.btnCancel_Click);
            // 
            // btnOK
            // 
            this.btnOK.Location = new System.Drawing.Point(17, 7);
            this.btnOK.Name = "btnOK";
            this.btnOK.Size = new System.Drawing.Size(100, 32);
            this.btnOK.TabIndex = 0;
            this.btnOK.Text = "OK";
            this.btnOK.UseVisualStyleBackColor = true;
            this.btnOK.Click += new System.EventHandler(this.btnOK_Click);
            // 
            // tmTimeBase
            // 
            this.tmTimeBase.Tick += new System.EventHandler(this.tmTimeBase_Tick);
            // 
            // niUpdates
            // 
            this.niUpdates.Icon = ((System.Drawing.Icon)(resources.GetObject("niUpdates.Icon")));
            this.niUpdates.Text = "notifyIcon1";
            this.niUpdates.Click += new System.EventHandler(this.niUpdates_DoubleClick);
            this.niUpdates.DoubleClick += new System.EventHandler(this.niUpdates_DoubleClick);
            // 
            // WebUpdateForm
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(294, 202);
            this.Controls.Add(this.pnButtons);
            this.Controls.Add(this.progressBar1);
            this.Controls.Add(this.lbStatus);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedSingle;
            this.MaximizeBox = false;
            this.Name = "WebUpdateForm";
            this.ShowIcon = false;
            this.ShowInTaskbar = false;
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = "Web Update";
            this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.WebUpdateForm_FormClosing);
            this.FormClosed += new System.Windows.Forms.FormClosedEventHandler(this.WebUpdateForm_FormClosed);
            this.Shown += new System.EventHandler(this.WebUpdateForm_Shown);
            this.Click += new System.EventHandler(this.WebUpdateForm_Click);
            this.Resize += new System.EventHandler(this.WebUpdateForm_Resize);
            this.pnButtons.ResumeLayout(false);
            this.ResumeLayout(false);

        }

        #endregion

        private System.Windows.Forms.Label lbStatus;
        private System.Windows.Forms.ProgressBar progressBar1;
        private System.Windows.Forms.Panel pnButtons;
        private System.Windows.Forms.Button btnCancel;
        private System.Windows.Forms.Button btnOK;
        private System.Windows.Forms.Timer tmTimeBase;
        private System.Windows.Forms.NotifyIcon niUpdates;
    }
}
