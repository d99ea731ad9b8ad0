namespace Selmetra.Thermography.SmartView
{
    partial class ExportForm
    {
        private System.ComponentModel.IContainer components = null;

        #region Windows Form Designer generated code

        private void InitializeComponent()
        {
            exportAsImageRadioButton = new System.Windows.Forms.RadioButton();
            exportAsDataRadioButton = new System.Windows.Forms.RadioButton();
            includeMarkersCheckBox = new System.Windows.Forms.CheckBox();
            markersOnlyCheckBox = new System.Windows.Forms.CheckBox();
            singleFileCheckBox = new System.Windows.Forms.CheckBox();
            helpButton = new System.Windows.Forms.Button();
            cancelButton = new System.Windows.Forms.Button();
            okButton = new System.Windows.Forms.Button();
            locationLabel = new System.Windows.Forms.Label();
            exportLocationTextBox = new System.Windows.Forms.TextBox();
            browseButton = new System.Windows.Forms.Button();
            dataFormatComboBox = new System.Windows.Forms.ComboBox();
            dataFormatLabel = new System.Windows.Forms.Label();
            imageFormatLabel = new System.Windows.Forms.Label();
            imageFormatComboBox = new System.Windows.Forms.ComboBox();
            imageTypeLabel = new System.Windows.Forms.Label();
            includeDateTimeCheckBox = new System.Windows.Forms.CheckBox();
            includeScaleCheckBox = new System.Windows.Forms.CheckBox();
            imageTypeComboBox = new Components.EnumComboBox();
            this.FileLabel = new System.Windows.Forms.Label();
            this.exportFileTextBox = new System.Windows.Forms.TextBox();
            this.fullPathTextBox = new System.Windows.Forms.TextBox();
            this.SuspendLayout();
            // 
            // exportAsImageRadioButton
            // 
            this.exportAsImageRadioButton.Anchor = System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left | System.Windows.Forms.AnchorStyles.Right;
            this.exportAsImageRadioButton.Checked = true;
            this.exportAsImageRadioButton.ImeMode = System.Windows.Forms.ImeMode.NoControl;
            this.exportAsImageRadioButton.Location = new System.Drawing.Point(16, 8);
            this.exportAsImageRadioButton.Name = "exportAsImageRadioButton";
            this.exportAsImageRadioButton.Size = new System.Drawing.Size(354, 24);
            this.exportAsImageRadioButton.TabIndex = 0;
            this.exportAsImageRadioButton.TabStop = true;
            this.exportAsImageRadioButton.Text = "&Image";
            this.exportAsImageRadioButton.CheckedChanged += new System.EventHandler(this.exportAsImageRadioButton_CheckedChanged);
            // 
            // exportAsDataRadioButton
            // 
            this.exportAsDataRadioButton.Anchor = System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left | System.Windows.Forms.AnchorStyles.Right;
            this.exportAsDataRadioButton.ImeMode = System.Windows.Forms.ImeMode.NoControl;
            this.exportAsDataRadioButton.Location = new System.Drawing.Point(16, 141);
            this.exportAsDataRadioButton.Name = "exportAsDataRadioButton";
            this.exportAsDataRadioButton.Size = new System.Drawing.Size(354, 24);
            this.exportAsDataRadioButton.TabIndex = 1;
            this.exportAsDataRadioButton.Text = "&Temperature Data";
            this.exportAsDataRadioButton.CheckedChanged += new System.EventHandler(this.exportAsDataRadioButton_CheckedChanged);
            // 
            // includeMarkersCheckBox
            // 
            this.includeMarkersCheckBox.Anchor = System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left | System.Windows.Forms.AnchorStyles.Right;
            this.includeMarkersCheckBox.Enabled = false;
            this.includeMarkersCheckBox.ImeMode = System.Windows.Forms.ImeMode.NoControl;
            this.includeMarkersCheckBox.Location = new System.Drawing.Point(40, 189);
            this.includeMarkersCheckBox.Name = "includeMarkersCheckBox";
            this.includeMarkersCheckBox.Size = new System.Drawing.Size(330, 24);
            this.includeMarkersCheckBox.TabIndex = 9;
            this.includeMarkersCheckBox.Text = "Include Markers";
            this.includeMarkersCheckBox.CheckedChanged += new System.EventHandler(this.includeMarkersCheckBox_CheckedChanged);
            // 
            // markersOnlyCheckBox
            // 
            this.markersOnlyCheckBox.Anchor = System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left | System.Windows.Forms.AnchorStyles.Right;
            this.markersOnlyCheckBox.Enabled = false;
            this.markersOnlyCheckBox.ImeMode = System.Windows.Forms.ImeMode.NoControl;
            this.markersOnlyCheckBox.Location = new System.Drawing.Point(72, 213);
            this.markersOnlyCheckBox.Name = "markersOnlyCheckBox";
            this.markersOnlyCheckBox.Size = new System.Drawing.Size(298, 24);
            this.markersOnlyCheckBox.TabIndex = 10;
            this.markersOnlyCheckBox.Text = "Markers Only";
            this.markersOnlyCheckBox.CheckedChanged += new System.EventHandler(this.markersOnlyCheckBox_CheckedChanged);
            // 
            // singleFileCheckBox
            // 
            this.singleFileCheckBox.Anchor = System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left | System.Windows.Forms.AnchorStyles.Right;
            this.singleFileCheckBox.Enabled = false;
            this.singleFileCheckBox.ImeMode = System.Windows.Forms.ImeMode.NoControl;
            this.singleFileCheckBox.Location = new System.Drawing.Point(104, 237);
            this.singleFileCheckBox.Name = "singleFileCheckBox";
            this.singleFileCheckBox.Size = new System.Drawing.Size(266, 24);
            this.singleFileCheckBox.TabIndex = 11;
            this.singleFileCheckBox.Text = "Single File";
            this.singleFileCheckBox.CheckedChanged += new System.EventHandler(this.singleFileCheckBox_CheckedChanged);
            this.singleFileCheckBox.EnabledChanged += new System.EventHandler(this.singleFileCheckBox_EnabledChanged);
            // 
            // helpButton
            // 
            this.helpButton.Anchor = System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right;
            this.helpButton.ImeMode = System.Windows.Forms.ImeMode.NoControl;
            this.helpButton.Location = new System.Drawing.Point(298, 425);
            this.helpButton.Name = "helpButton";
            this.helpButton.Size = new System.Drawing.Size(75, 23);
            this.helpButton.TabIndex = 17;
            this.helpButton.Text = "Help";
            this.helpButton.Click += new System.EventHandler(this.helpButton_Click);
            // 
            // cancelButton
            // 
            this.cancelButton.Anchor = System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right;
            this.cancelButton.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.cancelButton.ImeMode = System.Windows.Forms.ImeMode.NoControl;
            this.cancelButton.Location = new System.Drawing.Point(218, 425);
            this.cancelButton.Name = "cancelButton";
            this.cancelButton.Size = new System.Drawing.Size(75, 23);
            this.cancelButton.TabIndex = 16;
            this.cancelButton.Text = "Cancel";
            this.cancelButton.Click += new System.EventHandler(this.cancelButton_Click);
            // 
            // okButton
            // 
            this.okButton.Anchor = System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right;
            this.okButton.ImeMode = System.Windows.Forms.ImeMode.NoControl;
            this.okButton.Location = new System.Drawing.Point(138, 425);
            this.okButton.Name = "okButton";
            this.okButton.Size = new System.Drawing.Size(75, 23);
            this.okButton.TabIndex = 15;
            this.okButton.Text = "OK";
            this.okButton.Click += new System.EventHandler(this.okButton_Click);
            // 
            // locationLabel
            // 
            this.locationLabel.Anchor = System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left | System.Windows.Forms.AnchorStyles.Right;
            this.locationLabel.ImeMode = System.Windows.Forms.ImeMode.NoControl;
            this.locationLabel.Location = new System.Drawing.Point(13, 312);
            this.locationLabel.Name = "locationLabel";
            this.locationLabel.Size = new System.Drawing.Size(250, 16);
            this.locationLabel.TabIndex = 12;
            this.locationLabel.Text = "Location:";
            // 
            // exportLocationTextBox
            // 
            this.exportLocationTextBox.Anchor = System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left | System.Windows.Forms.AnchorStyles.Right;
            this.exportLocationTextBox.Location = new System.Drawing.Point(40, 333);
            this.exportLocationTextBox.Name = "exportLocationTextBox";
            this.exportLocationTextBox.Size = new System.Drawing.Size(290, 20);
            this.exportLocationTextBox.TabIndex = 13;
            this.exportLocationTextBox.Leave += new System.EventHandler(this.exportLocationTextBox_Leave);
            // 
            // browseButton
            // 
            this.browseButton.Anchor = System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right;
            this.browseButton.ImeMode = System.Windows.Forms.ImeMode.NoControl;
            this.browseButton.Location = new System.Drawing.Point(346, 333);
            this.browseButton.Name = "browseButton";
            this.browseButton.Size = new System.Drawing.Size(24, 20);
            this.browseButton.TabIndex = 14;
            this.browseButton.Text = "...";
            this.browseButton.Click += new System.EventHandler(this.browseButton_Click);
            // 
            // dataFormatComboBox
            // 
            this.dataFormatComboBox.Anchor = System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left | System.Windows.Forms.AnchorStyles.Right;
            this.dataFormatComboBox.DisplayMember = "Name";
            this.dataFormatComboBox.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.dataFormatComboBox.DropDownWidth = 184;
            this.dataFormatComboBox.Enabled = false;
            this.dataFormatComboBox.ItemHeight = 13;
            this.dataFormatComboBox.Location = new System.Drawing.Point(120, 165);
            this.dataFormatComboBox.Name = "dataFormatComboBox";
            this.dataFormatComboBox.Size = new System.Drawing.Size(226, 21);
            this.dataFormatComboBox.Sorted = true;
            this.dataFormatComboBox.TabIndex = 8;
            this.dataFormatComboBox.SelectedIndexChanged += new System.EventHandler(this.dataFormatComboBox_SelectedIndexChanged);
            // 
            // dataFormatLabel
            // 
            this.dataFormatLabel.Enabled = false;
            this.dataFormatLabel.ImeMode = System.Windows.Forms.ImeMode.NoControl;
            this.dataFormatLabel.Location = new System.Drawing.Point(40, 165);
            this.dataFormatLabel.Name = "dataFormatLabel";
            this.dataFormatLabel.Size = new System.Drawing.Size(72, 16);
            this.dataFormatLabel.TabIndex = 7;
            this.dataFormatLabel.Text = "Format:";
            // 
            // imageFormatLabel
            // 
            this.imageFormatLabel.ImeMode = System.Windows.Forms.ImeMode.NoControl;
            this.imageFormatLabel.Location = new System.Drawing.Point(40, 34);
            this.imageFormatLabel.Name = "imageFormatLabel";
            this.imageFormatLabel.Size = new System.Drawing.Size(72, 16);
            this.imageFormatLabel.TabIndex = 2;
            this.imageFormatLabel.Text = "Format:";
            // 
            // imageFormatComboBox
            // 
            this.imageFormatComboBox.Anchor = System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left | System.Windows.Forms.AnchorStyles.Right;
            this.imageFormatComboBox.DisplayMember = "Name";
            this.imageFormatComboBox.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.imageFormatComboBox.DropDownWidth = 184;
            this.imageFormatComboBox.ItemHeight = 13;
            this.imageFormatComboBox.Location = new System.Drawing.Point(120, 32);
            this.imageFormatComboBox.Name = "imageFormatComboBox";
            this.imageFormatComboBox.Size = new System.Drawing.Size(226, 21);
            this.imageFormatComboBox.Sorted = true;
            this.imageFormatComboBox.TabIndex = 3;
            this.imageFormatComboBox.SelectedIndexChanged += new System.EventHandler(this.imageFormatComboBox_SelectedIndexChanged);
            // 
            // imageTypeLabel
            // 
            this.imageTypeLabel.ImeMode = System.Windows.Forms.ImeMode.NoControl;
            this.imageTypeLabel.Location = new System.Drawing.Point(40, 66);
            this.imageTypeLabel.Name = "imageTypeLabel";
            this.imageTypeLabel.Size = new System.Drawing.Size(72, 16);
            this.imageTypeLabel.TabIndex = 18;
            this.imageTypeLabel.Text = "Type:";
            // 
            // includeDateTimeCheckBox
            // 
            this.includeDateTimeCheckBox.Anchor = System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left | System.Windows.Forms.AnchorStyles.Right;
            this.includeDateTimeCheckBox.ImeMode = System.Windows.Forms.ImeMode.NoControl;
            this.includeDateTimeCheckBox.Location = new System.Drawing.Point(43, 91);
            this.includeDateTimeCheckBox.Name = "includeDateTimeCheckBox";
            this.includeDateTimeCheckBox.Size = new System.Drawing.Size(303, 26);
            this.includeDateTimeCheckBox.TabIndex = 20;
            this.includeDateTimeCheckBox.Text = "Include Date Time Stamp";
            this.includeDateTimeCheckBox.UseVisualStyleBackColor = true;
            // 
            // includeScaleCheckBox
            // 
            this.includeScaleCheckBox.Anchor = System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left | System.Windows.Forms.AnchorStyles.Right;
            this.includeScaleCheckBox.ImeMode = System.Windows.Forms.ImeMode.NoControl;
            this.includeScaleCheckBox.Location = new System.Drawing.Point(43, 114);
            this.includeScaleCheckBox.Name = "includeScaleCheckBox";
            this.includeScaleCheckBox.Size = new System.Drawing.Size(303, 21);
            this.includeScaleCheckBox.TabIndex = 21;
            this.includeScaleCheckBox.Text = "Include Scale";
            this.includeScaleCheckBox.UseVisualStyleBackColor = true;
            // 
            // imageTypeComboBox
            // 
            this.imageTypeComboBox.Anchor = System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left | System.Windows.Forms.AnchorStyles.Right;
            this.imageTypeComboBox.Location = new System.Drawing.Point(120, 64);
            this.imageTypeComboBox.Name = "imageTypeComboBox";
            this.imageTypeComboBox.Size = new System.Drawing.Size(226, 21);
            this.imageTypeComboBox.TabIndex = 19;
            // 
            // FileLabel
            // 
            this.FileLabel.AutoSize = true;
            this.FileLabel.Location = new System.Drawing.Point(13, 260);
            this.FileLabel.Name = "FileLabel";
            this.FileLabel.Size = new System.Drawing.Size(26, 13);
            this.FileLabel.TabIndex = 22;
            this.FileLabel.Text = "File:";
            // 
            // exportFileTextBox
            // 
            this.exportFileTextBox.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.exportFileTextBox.Location = new System.Drawing.Point(40, 280);
            this.exportFileTextBox.Name = "exportFileTextBox";
            this.exportFileTextBox.Size = new System.Drawing.Size(290, 20);
            this.exportFileTextBox.TabIndex = 23;
            this.exportFileTextBox.Leave += new System.EventHandler(exportFileTextBox_Leave);
            // 
            // fullPathTextBox
            // 
            this.fullPathTextBox.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.fullPathTextBox.BackColor = System.Drawing.SystemColors.Control;
            this.fullPathTextBox.Enabled = false;
            this.fullPathTextBox.Location = new System.Drawing.Point(40, 380);
            this.fullPathTextBox.Name = "fullPathTextBox";
            this.fullPathTextBox.Size = new System.Drawing.Size(290, 20);
            this.fullPathTextBox.TabIndex = 24;
            // 
            // ExportForm
            // 
            this.ClientSize = new System.Drawing.Size(380, 457);
            this.Controls.Add(this.fullPathTextBox);
            this.Controls.Add(this.exportFileTextBox);
            this.Controls.Add(this.FileLabel);
            this.Controls.Add(this.includeScaleCheckBox);
            this.Controls.Add(this.includeDateTimeCheckBox);
            this.Controls.Add(this.imageTypeLabel);
            this.Controls.Add(this.imageTypeComboBox);
            this.Controls.Add(this.browseButton);
            this.Controls.Add(this.exportLocationTextBox);
            this.Controls.Add(this.exportAsImageRadioButton);
            this.Controls.Add(this.locationLabel);
            this.Controls.Add(this.helpButton);
            this.Controls.Add(this.okButton);
            this.Controls.Add(this.cancelButton);
            this.Controls.Add(this.imageFormatLabel);
            this.Controls.Add(this.imageFormatComboBox);
            this.Controls.Add(this.exportAsDataRadioButton);
            this.Controls.Add(this.dataFormatLabel);
            this.Controls.Add(this.dataFormatComboBox);
            this.Controls.Add(this.includeMarkersCheckBox);
            this.Controls.Add(this.markersOnlyCheckBox);
            this.Controls.Add(this.singleFileCheckBox);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "ExportForm";
            this.ShowIcon = false;
            this.ShowInTaskbar = false;
            this.Text = "Export";
            this.Load += new System.EventHandler(ExportForm_Load);
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        #endregion

        private System.Windows.Forms.RadioButton exportAsImageRadioButton;
        private System.Windows.Forms.RadioButton exportAsDataRadioButton;
        private System.Windows.Forms.CheckBox includeMarkersCheckBox;
        private System.Windows.Forms.CheckBox markersOnlyCheckBox;
        private System.Windows.Forms.CheckBox singleFileCheckBox;
        private System.Windows.Forms.Button okButton;
        private System.Windows.Forms.Button cancelButton;
        private System.Windows.Forms.Label locationLabel;
        private System.Windows.Forms.TextBox exportLocationTextBox;
        private System.Windows.Forms.Button browseButton;
        private System.Windows.Forms.ComboBox dataFormatComboBox;
        private System.Windows.Forms.Label dataFormatLabel;
        private System.Windows.Forms.Label imageFormatLabel;
        private System.Windows.Forms.ComboBox imageFormatComboBox;
        private System.Windows.Forms.Label imageTypeLabel;
        private Selmetra.Thermography.SmartView.Components.EnumComboBox imageTypeComboBox;
        private System.Windows.Forms.CheckBox includeDateTimeCheckBox;
        private System.Windows.Forms.CheckBox includeScaleCheckBox;
        private System.Windows.Forms.Label FileLabel;
        private System.Windows.Forms.TextBox exportFileTextBox;
        private System.Windows.Forms.TextBox fullPathTextBox;
        private System.Windows.Forms.Button helpButton;
    } // end class partial ExportForm
} // end ns SmartView
