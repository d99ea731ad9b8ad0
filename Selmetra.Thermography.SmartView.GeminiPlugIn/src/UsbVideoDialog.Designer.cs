namespace Selmetra.Thermography.SmartView.GeminiPlugIn
{
    partial class UsbVideoDialog
    {
        /// <summary>
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;
        private System.Windows.Forms.PictureBox pictureBox;
        private System.Windows.Forms.ToolStrip toolStrip1;
        private System.Windows.Forms.ToolStripButton saveToolStripButton;
        private System.Windows.Forms.ToolStripButton pauseToolStripButton;
        private System.Windows.Forms.SaveFileDialog saveFileDialog;
        private Components.ToolStripCheckBox onScreenDisplayCheckBox;
        private System.Windows.Forms.ToolStripButton playToolStripButton;
        protected System.Windows.Forms.Button button_HideShowControls;
        protected System.Windows.Forms.Button button_Trigger;
        protected System.Windows.Forms.Button button_F1;
        protected System.Windows.Forms.Button buttonRightArrow;
        protected System.Windows.Forms.Button buttonLeftArrow;
        protected System.Windows.Forms.Button buttonUpArrow;
        protected System.Windows.Forms.Button buttonDownArrow;
        protected System.Windows.Forms.Button button_F2;
        protected System.Windows.Forms.Button button_F3;
        protected System.Windows.Forms.Button button_Laser;
        protected System.Windows.Forms.Button button_TopMenu;
        private System.Windows.Forms.Panel panelCameraControl;
        private System.Windows.Forms.RadioButton radioButtonSmartView;
        private System.Windows.Forms.RadioButton radioButtonCamera;
        private System.Windows.Forms.Label lblCameraControl;
        private System.Windows.Forms.Label lbl_FPS;
        private System.Windows.Forms.Timer timer1;
        public System.Windows.Forms.SplitContainer splitContainer1;

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
        protected override void Dispose(bool disposing)
        {
            base.Dispose(disposing);
            if (disposing && (components != null))
            {
                components.Dispose();
            }
        }

        #region Windows Form Designer generated code
        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(UsbVideoDialog));
            this.toolStrip1 = new System.Windows.Forms.ToolStrip();
            this.saveToolStripButton = new System.Windows.Forms.ToolStripButton();
            this.playToolStripButton = new System.Windows.Forms.ToolStripButton();
            this.pauseToolStripButton = new System.Windows.Forms.ToolStripButton();
            this.onScreenDisplayCheckBox = new Selmetra.Thermography.SmartView.Components.ToolStripCheckBox();
            this.saveFileDialog = new System.Windows.Forms.SaveFileDialog();
            this.splitContainer1 = new System.Windows.Forms.SplitContainer();
            this.button_HideShowControls = new System.Windows.Forms.Button();
            this.pictureBox = new System.Windows.Forms.PictureBox();
            this.button_TopMenu = new System.Windows.Forms.Button();
            this.button_Laser = new System.Windows.Forms.Button();
            this.button_F2 = new System.Windows.Forms.Button();
            this.button_F3 = new System.Windows.Forms.Button();
            this.button_Trigger = new System.Windows.Forms.Button();
            this.button_F1 = new System.Windows.Forms.Button();
            this.buttonRightArrow = new System.Windows.Forms.Button();
            this.buttonLeftArrow = new System.Windows.Forms.Button();
            this.buttonUpArrow = new System.Windows.Forms.Button();
            this.buttonDownArrow = new System.Windows.Forms.Button();
            this.panelCameraControl = new System.Windows.Forms.Panel();
            this.radioButtonSmartView = new System.Windows.Forms.RadioButton();
            this.radioButtonCamera = new System.Windows.Forms.RadioButton();
            this.lblCameraControl = new System.Windows.Forms.Label();
            this.lbl_FPS = new System.Windows.Forms.Label();
            this.timer1 = new System.Windows.Forms.Timer(this.components);
            this.toolStrip1.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.splitContainer1)).BeginInit();
            this.splitContainer1.Panel1.SuspendLayout();
            this.splitContainer1.Panel2.SuspendLayout();
            this.splitContainer1.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.pictureBox)).BeginInit();
            this.panelCameraControl.SuspendLayout();
            this.SuspendLayout();
            // 
            // toolStrip1
            // 
            this.toolStrip1.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.saveToolStripButton,
            this.playToolStripButton,
            this.pauseToolStripButton,
            this.onScreenDisplayCheckBox});
            this.toolStrip1.Location = new System.Drawing.Point(0, 0);
            this.toolStrip1.Name = "toolStrip1";
            this.toolStrip1.Size = new System.Drawing.Size(588, 25);
            this.toolStrip1.TabIndex = 1;
            this.toolStrip1.Text = "toolStrip1";
            // 
            // saveToolStripButton
            // 
            this.saveToolStripButton.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
            this.saveToolStripButton.Image = ((System.Drawing.Image)(resources.GetObject("saveToolStripButton.Image")));
            this.saveToolStripButton.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.saveToolStripButton.Name = "saveToolStripButton";
            this.saveToolStripButton.Size = new System.Drawing.Size(23, 22);
            this.saveToolStripButton.Text = "&Save";
            this.saveToolStripButton.Click += new System.EventHandler(this.SaveToolStripButtonClick);
            // 
            // playToolStripButton
            // 
            this.playToolStripButton.Image = ((System.Drawing.Image)(resources.GetObject("playToolStripButton.Image")));
            this.playToolStripButton.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.playToolStripButton.Name = "playToolStripButton";
            this.playToolStripButton.Size = new System.Drawing.Size(23, 22);
            this.playToolStripButton.Visible = false;
            this.playToolStripButton.Click += new System.EventHandler(this.PlayPauseToolStripButtonClick);
            // 
            // pauseToolStripButton
            // 
            this.pauseToolStripButton.Image = ((System.Drawing.Image)(resources.GetObject("pauseToolStripButton.Image")));
            this.pauseToolStripButton.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.pauseToolStripButton.Name = "pauseToolStripButton";
            this.pauseToolStripButton.Size = new System.Drawing.Size(23, 22);
            this.pauseToolStripButton.Click += new System.EventHandler(this.PlayPauseToolStripButtonClick);
            // 
            // onScreenDisplayCheckBox
            // 
            this.onScreenDisplayCheckBox.Checked = true;
            this.onScreenDisplayCheckBox.Name = "onScreenDisplayCheckBox";
            this.onScreenDisplayCheckBox.Size = new System.Drawing.Size(113, 22);
            this.onScreenDisplayCheckBox.Text = "Display Graphics";
            this.onScreenDisplayCheckBox.Click += new System.EventHandler(this.onScreenDisplayCheckBox_Click);
            // 
            // saveFileDialog
            // 
            this.saveFileDialog.DefaultExt = "bmp";
            // 
            // splitContainer1
            // 
            this.splitContainer1.Dock = System.Windows.Forms.DockStyle.Fill;
            this.splitContainer1.FixedPanel = System.Windows.Forms.FixedPanel.Panel2;
            this.splitContainer1.IsSplitterFixed = true;
            this.splitContainer1.Location = new System.Drawing.Point(0, 25);
            this.splitContainer1.Name = "splitContainer1";
            this.splitContainer1.Orientation = System.Windows.Forms.Orientation.Horizontal;
            // 
            // splitContainer1.Panel1
            // 
            this.splitContainer1.Panel1.Controls.Add(this.button_HideShowControls);
            this.splitContainer1.Panel1.Controls.Add(this.pictureBox);
            // 
            // splitContainer1.Panel2
            // 
            this.splitContainer1.Panel2.BackColor = System.Drawing.SystemColors.ControlDarkDark;
            this.splitContainer1.Panel2.Controls.Add(this.button_TopMenu);
            this.splitContainer1.Panel2.Controls.Add(this.button_Laser);
            this.splitContainer1.Panel2.Controls.Add(this.button_F2);
            this.splitContainer1.Panel2.Controls.Add(this.button_F3);
            this.splitContainer1.Panel2.Controls.Add(this.button_Trigger);
            this.splitContainer1.Panel2.Controls.Add(this.button_F1);
            this.splitContainer1.Panel2.Controls.Add(this.buttonRightArrow);
            this.splitContainer1.Panel2.Controls.Add(this.buttonLeftArrow);
            this.splitContainer1.Panel2.Controls.Add(this.buttonUpArrow);
            this.splitContainer1.Panel2.Controls.Add(this.buttonDownArrow);
            this.splitContainer1.Size = new System.Drawing.Size(588, 444);
            this.splitContainer1.SplitterDistance = 307;
            this.splitContainer1.TabIndex = 2;
            // 
            // button_HideShowControls
            // 
            this.button_HideShowControls.Anchor = System.Windows.Forms.AnchorStyles.None;
            this.button_HideShowControls.BackgroundImageLayout = System.Windows.Forms.ImageLayout.Stretch;
            this.button_HideShowControls.Location = new System.Drawing.Point(546, 274);
            this.button_HideShowControls.Name = "button_HideShowControls";
            this.button_HideShowControls.Size = new System.Drawing.Size(39, 33);
            this.button_HideShowControls.TabIndex = 1;
            this.button_HideShowControls.UseVisualStyleBackColor = true;
            this.button_HideShowControls.Visible = false;
            this.button_HideShowControls.Click += new System.EventHandler(this.button_HideShowControls_Click);
            // 
            // pictureBox
            // 
            this.pictureBox.BackColor = System.Drawing.Color.Black;
            this.pictureBox.Dock = System.Windows.Forms.DockStyle.Fill;
            this.pictureBox.Image = ((System.Drawing.Image)(resources.GetObject("pictureBox.Image")));
            this.pictureBox.Location = new System.Drawing.Point(0, 0);
            this.pictureBox.Name = "pictureBox";
            this.pictureBox.Size = new System.Drawing.Size(588, 307);
            this.pictureBox.SizeMode = System.Windows.Forms.PictureBoxSizeMode.Zoom;
            this.pictureBox.TabIndex = 0;
            this.pictureBox.TabStop = false;
            this.pictureBox.MouseDown += new System.Windows.Forms.MouseEventHandler(this.pictureBox_MouseDown);
            this.pictureBox.MouseMove += new System.Windows.Forms.MouseEventHandler(this.pictureBox_MouseMove);
            this.pictureBox.MouseUp += new System.Windows.Forms.MouseEventHandler(this.pictureBox_MouseUp);
            // 
            // button_TopMenu
            // 
            this.button_TopMenu.Image = ((System.Drawing.Image)(resources.GetObject("button_TopMenu.Image")));
            this.button_TopMenu.Location = new System.Drawing.Point(0, 0);
            this.button_TopMenu.Name = "button_TopMenu";
            this.button_TopMenu.Size = new System.Drawing.Size(75, 23);
            this.button_TopMenu.TabIndex = 0;
            // 
            // button_Laser
            // 
            this.button_Laser.Location = new System.Drawing.Point(0, 0);
            this.button_Laser.Name = "button_Laser";
            this.button_Laser.Size = new System.Drawing.Size(75, 23);
            this.button_Laser.TabIndex = 1;
            // 
            // button_F2
            // 
            this.button_F2.Location = new System.Drawing.Point(0, 0);
            this.button_F2.Name = "button_F2";
            this.button_F2.Size = new System.Drawing.Size(75, 23);
            this.button_F2.TabIndex = 2;
            // 
            // button_F3
            // 
            this.button_F3.Location = new System.Drawing.Point(0, 0);
            this.button_F3.Name = "button_F3";
            this.button_F3.Size = new System.Drawing.Size(75, 23);
            this.button_F3.TabIndex = 3;
            // 
            // button_Trigger
            // 
            this.button_Trigger.Location = new System.Drawing.Point(0, 0);
            this.button_Trigger.Name = "button_Trigger";
            this.button_Trigger.Size = new System.Drawing.Size(75, 23);
            this.button_Trigger.TabIndex = 4;
            // 
            // button_F1
            // 
            this.button_F1.Location = new System.Drawing.Point(0, 0);
            this.button_F1.Name = "button_F1";
            this.button_F1.Size = new System.Drawing.Size(75, 23);
            this.button_F1.TabIndex = 5;
            // 
            // buttonRightArrow
            // 
            this.buttonRightArrow.Location = new System.Drawing.Point(0, 0);
            this.buttonRightArrow.Name = "buttonRightArrow";
            this.buttonRightArrow.Size = new System.Drawing.Size(75, 23);
            this.buttonRightArrow.TabIndex = 6;
            // 
            // buttonLeftArrow
            // 
            this.buttonLeftArrow.Location = new System.Drawing.Point(0, 0);
            this.buttonLeftArrow.Name = "buttonLeftArrow";
            this.buttonLeftArrow.Size = new System.Drawing.Size(75, 23);
            this.buttonLeftArrow.TabIndex = 7;
            // 
            // buttonUpArrow
            // 
            this.buttonUpArrow.Location = new System.Drawing.Point(0, 0);
            this.buttonUpArrow.Name = "buttonUpArrow";
            this.buttonUpArrow.Size = new System.Drawing.Size(75, 23);
            this.buttonUpArrow.TabIndex = 8;
            // 
            // buttonDownArrow
            // 
            this.buttonDownArrow.Location = new System.Drawing.Point(0, 0);
            this.buttonDownArrow.Name = "buttonDownArrow";
            this.buttonDownArrow.Size = new System.Drawing.Size(75, 23);
            this.buttonDownArrow.TabIndex = 9;
            // 
            // panelCameraControl
            // 
            this.panelCameraControl.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.panelCameraControl.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.panelCameraControl.Controls.Add(this.radioButtonSmartView);
            this.panelCameraControl.Controls.Add(this.radioButtonCamera);
            this.panelCameraControl.Controls.Add(this.lblCameraControl);
            this.panelCameraControl.Location = new System.Drawing.Point(302, 0);
            this.panelCameraControl.Name = "panelCameraControl";
            this.panelCameraControl.Size = new System.Drawing.Size(274, 26);
            this.panelCameraControl.TabIndex = 2;
            // 
            // radioButtonSmartView
            // 
            this.radioButtonSmartView.AutoSize = true;
            this.radioButtonSmartView.Location = new System.Drawing.Point(184, 3);
            this.radioButtonSmartView.Name = "radioButtonSmartView";
            this.radioButtonSmartView.Size = new System.Drawing.Size(75, 17);
            this.radioButtonSmartView.TabIndex = 2;
            this.radioButtonSmartView.TabStop = true;
            this.radioButtonSmartView.Text = "SmartView";
            this.radioButtonSmartView.UseVisualStyleBackColor = true;
            this.radioButtonSmartView.CheckedChanged += new System.EventHandler(this.radioButtonSmartView_CheckedChanged);
            // 
            // radioButtonCamera
            // 
            this.radioButtonCamera.AutoSize = true;
            this.radioButtonCamera.Location = new System.Drawing.Point(103, 3);
            this.radioButtonCamera.Name = "radioButtonCamera";
            this.radioButtonCamera.Size = new System.Drawing.Size(61, 17);
            this.radioButtonCamera.TabIndex = 1;
            this.radioButtonCamera.TabStop = true;
            this.radioButtonCamera.Text = "Camera";
            this.radioButtonCamera.UseVisualStyleBackColor = true;
            // 
            // lblCameraControl
            // 
            this.lblCameraControl.AutoSize = true;
            this.lblCameraControl.Location = new System.Drawing.Point(15, 5);
            this.lblCameraControl.Name = "lblCameraControl";
            this.lblCameraControl.Size = new System.Drawing.Size(82, 13);
            this.lblCameraControl.TabIndex = 0;
            this.lblCameraControl.Text = "Camera Control:";
            // 
            // lbl_FPS
            // 
            this.lbl_FPS.AutoSize = true;
            this.lbl_FPS.Location = new System.Drawing.Point(245, 5);
            this.lbl_FPS.Name = "lbl_FPS";
            this.lbl_FPS.Size = new System.Drawing.Size(30, 13);
            this.lbl_FPS.TabIndex = 4;
            this.lbl_FPS.Text = "FPS:";
            // 
            // timer1
            // 
            this.timer1.Interval = 10;
            this.timer1.Tick += new System.EventHandler(this.TimerTick);
            // 
            // UsbVideoDialog
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(588, 469);
            this.Controls.Add(this.lbl_FPS);
            this.Controls.Add(this.panelCameraControl);
            this.Controls.Add(this.splitContainer1);
            this.Controls.Add(this.toolStrip1);
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.MinimumSize = new System.Drawing.Size(540, 225);
            this.Name = "UsbVideoDialog";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
            this.Text = "Remote Display";
            this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.UsbVideoDialog_FormClosing);
            this.Load += new System.EventHandler(this.UsbVideoDialogLoad);
            this.SizeChanged += new System.EventHandler(this.UsbVideoDialog_SizeChanged);
            this.toolStrip1.ResumeLayout(false);
            this.toolStrip1.PerformLayout();
            this.splitContainer1.Panel1.ResumeLayout(false);
            this.splitContainer1.Panel2.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.splitContainer1)).EndInit();
            this.splitContainer1.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.pictureBox)).EndInit();
            this.panelCameraControl.ResumeLayout(false);
            this.panelCameraControl.PerformLayout();
            this.ResumeLayout(false);
            this.PerformLayout();
        }
        #endregion
    }
}
