namespace Selmetra.Thermography.SmartView.GeminiPlugIn
{
    public partial class EnableRadioForm
    {
        /// <summary>
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }

            base.Dispose(disposing);
        }

        #region Windows Form Designer generated code

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.CancelButton = new System.Windows.Forms.Button();
            this.updateButton = new System.Windows.Forms.Button();
            this.progressBar = new System.Windows.Forms.ProgressBar();
            this.labelCameraSerialNum = new System.Windows.Forms.Label();
            this.textActualSerialNum = new System.Windows.Forms.TextBox();
            this.SuspendLayout();
            // 
            // CancelButton
            // 
            this.CancelButton.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.CancelButton.Location = new System.Drawing.Point(12, 205);
            this.CancelButton.Name = "CancelButton";
            this.CancelButton.Size = new System.Drawing.Size(75, 23);
            this.CancelButton.TabIndex = 6;
            this.CancelButton.Text = "Cancel";
            this.CancelButton.UseVisualStyleBackColor = true;
            this.CancelButton.Click += new System.EventHandler(this.CancelButton_Click);
            // 
            // updateButton
            // 
            this.updateButton.AutoSize = true;
            this.updateButton.Location = new System.Drawing.Point(107, 124);
            this.updateButton.Name = "updateButton";
            this.updateButton.Size = new System.Drawing.Size(116, 23);
            this.updateButton.TabIndex = 5;
            this.updateButton.Text = "Enable CNX";
            this.updateButton.UseVisualStyleBackColor = true;
            this.updateButton.Click += new System.EventHandler(this.UpdateButtonClick);
            // 
            // progressBar
            // 
            this.progressBar.Location = new System.Drawing.Point(12, 176);
            this.progressBar.Name = "progressBar";
            this.progressBar.Size = new System.Drawing.Size(410, 23);
            this.progressBar.TabIndex = 7;
            // 
            // labelCameraSerialNum
            // 
            this.labelCameraSerialNum.AutoSize = true;
            this.labelCameraSerialNum.Font = new System.Drawing.Font("Microsoft Sans Serif", 9.75F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.labelCameraSerialNum.Location = new System.Drawing.Point(30, 62);
            this.labelCameraSerialNum.Name = "labelCameraSerialNum";
            this.labelCameraSerialNum.Size = new System.Drawing.Size(85, 16);
            this.labelCameraSerialNum.TabIndex = 11;
            this.labelCameraSerialNum.Text = "Camera S/N:";
            // 
            // textActualSerialNum
            // 
            this.textActualSerialNum.Location = new System.Drawing.Point(223, 58);
            this.textActualSerialNum.Name = "textActualSerialNum";
            this.textActualSerialNum.ReadOnly = true;
            this.textActualSerialNum.Size = new System.Drawing.Size(142, 20);
            this.textActualSerialNum.TabIndex = 15;
            // 
            // EnableRadioForm
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(433, 255);
            this.ControlBox = false;
            this.Controls.Add(this.textActualSerialNum);
            this.Controls.Add(this.labelCameraSerialNum);
            this.Controls.Add(this.CancelButton);
            this.Controls.Add(this.updateButton);
            this.Controls.Add(this.progressBar);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.Fixed3D;
            this.Name = "EnableRadioForm";
            this.SizeGripStyle = System.Windows.Forms.SizeGripStyle.Hide;
            this.Text = "EnableCnxForm";
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        #endregion
        private System.Windows.Forms.Button CancelButton;
        private System.Windows.Forms.Button updateButton;
        private System.Windows.Forms.ProgressBar progressBar;
        private System.Windows.Forms.Label labelCameraSerialNum;
        private System.Windows.Forms.TextBox textActualSerialNum;
    }
}
