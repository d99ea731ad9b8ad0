namespace Selmetra.Thermography.SmartView
{
    partial class IS2ExportDialog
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

        private void InitializeComponent()
        {
            this.btnCancel = new System.Windows.Forms.Button();
            this.btnImportIS2Files = new System.Windows.Forms.Button();
            this.lblIS2FilesToBeProcessed = new System.Windows.Forms.Label();
            this.lblSelectIS2FileSourceFolder = new System.Windows.Forms.Label();
            this.lblSelectOutputCSVFileDestinationFolder = new System.Windows.Forms.Label();
            this.listIS2FilesToBeProcessed = new System.Windows.Forms.ListBox();
            this.txtSourceFolder = new System.Windows.Forms.TextBox();
            this.txtDestinationFolder = new System.Windows.Forms.TextBox();
            this.btnBrowseSourceFolder = new System.Windows.Forms.Button();
            this.btnBrowseDestinationFolder = new System.Windows.Forms.Button();
            this.SuspendLayout();
            // 
            // btnCancel
            // 
            this.btnCancel.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.btnCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.btnCancel.Location = new System.Drawing.Point(750, 376);
            this.btnCancel.Name = "btnCancel";
            this.btnCancel.Size = new System.Drawing.Size(127, 53);
            this.btnCancel.TabIndex = 0;
            this.btnCancel.Text = "Cancel";
            this.btnCancel.UseVisualStyleBackColor = true;
            // 
            // btnImportIS2Files
            // 
            this.btnImportIS2Files.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.btnImportIS2Files.Location = new System.Drawing.Point(617, 376);
            this.btnImportIS2Files.Name = "btnImportIRBFiles";
            this.btnImportIS2Files.Size = new System.Drawing.Size(127, 53);
            this.btnImportIS2Files.TabIndex = 1;
            this.btnImportIS2Files.Text = "Process IS2 Files";
            this.btnImportIS2Files.UseVisualStyleBackColor = true;
            this.btnImportIS2Files.Click += new System.EventHandler(this.btnProcessIS2Files_Click);
            // 
            // lblIS2FilesToBeProcessed
            // 
            this.lblIS2FilesToBeProcessed.AutoSize = true;
            this.lblIS2FilesToBeProcessed.Location = new System.Drawing.Point(12, 21);
            this.lblIS2FilesToBeProcessed.Name = "lblIS2FilesToBeProcessed";
            this.lblIS2FilesToBeProcessed.Size = new System.Drawing.Size(135, 13);
            this.lblIS2FilesToBeProcessed.TabIndex = 2;
            this.lblIS2FilesToBeProcessed.Text = "IS2 Files To Be Processed:";
            // 
            // lblSelectIS2FileSourceFolder
            // 
            this.lblSelectIS2FileSourceFolder.AutoSize = true;
            this.lblSelectIS2FileSourceFolder.Location = new System.Drawing.Point(302, 21);
            this.lblSelectIS2FileSourceFolder.Name = "lblSelectIS2FileSourceFolder";
            this.lblSelectIS2FileSourceFolder.Size = new System.Drawing.Size(147, 13);
            this.lblSelectIS2FileSourceFolder.TabIndex = 3;
            this.lblSelectIS2FileSourceFolder.Text = "Select IS2 File Source Folder:";
            // 
            // lblSelectOutputCSVFileDestinationFolder
            // 
            this.lblSelectOutputCSVFileDestinationFolder.AutoSize = true;
            this.lblSelectOutputCSVFileDestinationFolder.Location = new System.Drawing.Point(302, 130);
            this.lblSelectOutputCSVFileDestinationFolder.Name = "lblSelectOutputCSVFileDestinationFolder";
            this.lblSelectOutputCSVFileDestinationFolder.Size = new System.Drawing.Size(171, 13);
            this.lblSelectOutputCSVFileDestinationFolder.TabIndex = 4;
            this.lblSelectOutputCSVFileDestinationFolder.Text = "Select CSV File Destination Folder:";
            // 
            // listIS2FilesToBeProcessed
            // 
            this.listIS2FilesToBeProcessed.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Left)));
            this.listIS2FilesToBeProcessed.FormattingEnabled = true;
            this.listIS2FilesToBeProcessed.Location = new System.Drawing.Point(15, 46);
            this.listIS2FilesToBeProcessed.Name = "listIS2FilesToBeProcessed";
            this.listIS2FilesToBeProcessed.Size = new System.Drawing.Size(259, 368);
            this.listIS2FilesToBeProcessed.TabIndex = 5;
            // 
            // txtSourceFolder
            // 
            this.txtSourceFolder.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.txtSourceFolder.Location = new System.Drawing.Point(333, 59);
            this.txtSourceFolder.Name = "txtSourceFolder";
            this.txtSourceFolder.Size = new System.Drawing.Size(446, 20);
            this.txtSourceFolder.TabIndex = 6;
            this.txtSourceFolder.TextChanged += new System.EventHandler(this.txtSourceFolder_TextChanged);
            // 
            // txtDestinationFolder
            // 
            this.txtDestinationFolder.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.txtDestinationFolder.Location = new System.Drawing.Point(333, 167);
            this.txtDestinationFolder.Name = "txtDestinationFolder";
            this.txtDestinationFolder.Size = new System.Drawing.Size(446, 20);
            this.txtDestinationFolder.TabIndex = 7;
            // 
            // btnBrowseSourceFolder
            // 
            this.btnBrowseSourceFolder.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.btnBrowseSourceFolder.Location = new System.Drawing.Point(802, 57);
            this.btnBrowseSourceFolder.Name = "btnBrowseSourceFolder";
            this.btnBrowseSourceFolder.Size = new System.Drawing.Size(75, 23);
            this.btnBrowseSourceFolder.TabIndex = 8;
            this.btnBrowseSourceFolder.Text = "Browse...";
            this.btnBrowseSourceFolder.UseVisualStyleBackColor = true;
            this.btnBrowseSourceFolder.Click += new System.EventHandler(this.btnBrowseSourceFolder_Click);
            // 
            // btnBrowseDestinationFolder
            // 
            this.btnBrowseDestinationFolder.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.btnBrowseDestinationFolder.Location = new System.Drawing.Point(802, 167);
            this.btnBrowseDestinationFolder.Name = "btnBrowseDestinationFolder";
            this.btnBrowseDestinationFolder.Size = new System.Drawing.Size(75, 23);
            this.btnBrowseDestinationFolder.TabIndex = 9;
            this.btnBrowseDestinationFolder.Text = "Browse...";
            this.btnBrowseDestinationFolder.UseVisualStyleBackColor = true;
            this.btnBrowseDestinationFolder.Click += new System.EventHandler(this.btnBrowseDestinationFolder_Click);
            // 
            // IS2ExportDialog
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.CancelButton = this.btnCancel;
            this.ClientSize = new System.Drawing.Size(889, 441);
            this.Controls.Add(this.btnBrowseDestinationFolder);
            this.Controls.Add(this.btnBrowseSourceFolder);
            this.Controls.Add(this.txtDestinationFolder);
            this.Controls.Add(this.txtSourceFolder);
            this.Controls.Add(this.listIS2FilesToBeProcessed);
            this.Controls.Add(this.lblSelectOutputCSVFileDestinationFolder);
            this.Controls.Add(this.lblSelectIS2FileSourceFolder);
            this.Controls.Add(this.lblIS2FilesToBeProcessed);
            this.Controls.Add(this.btnImportIS2Files);
            this.Controls.Add(this.btnCancel);
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "IS2ExportDialog";
            this.Text = "Export CSV Data";
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        private System.Windows.Forms.Button btnCancel;
        private System.Windows.Forms.Button btnImportIS2Files;
        private System.Windows.Forms.Label lblIS2FilesToBeProcessed;
        private System.Windows.Forms.Label lblSelectIS2FileSourceFolder;
        private System.Windows.Forms.Label lblSelectOutputCSVFileDestinationFolder;
        private System.Windows.Forms.ListBox listIS2FilesToBeProcessed;
        private System.Windows.Forms.TextBox txtSourceFolder;
        private System.Windows.Forms.TextBox txtDestinationFolder;
        private System.Windows.Forms.Button btnBrowseSourceFolder;
        private System.Windows.Forms.Button btnBrowseDestinationFolder;
    }
}
