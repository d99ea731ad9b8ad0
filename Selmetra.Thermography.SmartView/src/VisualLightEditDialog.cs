/*
 * Modal dialog that previews brightness changes on a visible-light image. The constructor keeps
 * the source image, builds a copy scaled down to fit the image panel when the source is larger,
 * sets the track bar from the given brightness and draws the first preview. Each slider scroll,
 * context-menu reset or checkbox change calls adjustImageForVLEdits, which brightens the scaled
 * copy through ImageBrightnessAdjuster, passes the result through the sharpness step and shows a
 * panel-fitted, centred bitmap. When the dialog closes, OK and Cancel set DialogResult, and
 * callers read BrightnessLevel, ImageSharpnessLevel and AdjustedImage.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;

using Selmetra.Thermography.IRAccess.Language;
using Selmetra.Thermography.IRAccess.Utilities.ImageProcessing;

namespace Selmetra.Thermography.SmartView
{
    public class VisualLightEditDialog : Form
    {
        // Properties
        public double BrightnessLevel
        {
            // The track bar stores tenths: a value of 15 reads as 1.5. The setter truncates, so
            // 1.57 becomes 15, and a level outside 0.0–3.0 is rejected by the track bar's range
            // check.
            get { return this.trackBarBrightness.Value / (double)10.0; }
            set { this.trackBarBrightness.Value = (int)(value * 10.0); }
        }
        /// <summary>
        /// Only 1.0 or 0.0, taken from the checkbox.
        /// </summary>
        public double ImageSharpnessLevel
        {
            get
            {
                if (this.checkBoxImageSharpness.Checked)
                    return 1.0;
                else
                    return 0.0;
            }
        }
        /// <summary>
        /// This is the preview bitmap, scaled to fit the panel, not the full-resolution source.
        /// </summary>
        public Image AdjustedImage
        {
            get { return this.pictureBoxImage.Image; }
        }

        // Fields
        private const double DefaultBrightness = 1.0;
        /// <summary>
        /// These bounds match the track bar's 0 to 30 when read in tenths.
        /// </summary>
        private const double MinBrightnessRange = 0.0;
        private const double MaxBrightnessRange = 3.0;

        private Image _originalImage;
        /// <summary>
        /// Either a new bitmap that fits the panel or the same object as _originalImage when the
        /// source already fits; every brightness pass starts from it.
        /// </summary>
        private Image _originalImage_Scaled;
        /// <summary>
        /// Starts null and is passed by ref on each brightness call, so whatever the adjuster
        /// stores here is kept for later calls.
        /// </summary>
        private ColorTriple[] _original_pixels_LAB;

        private System.ComponentModel.IContainer components;
        private System.Windows.Forms.Button btnOK;
        private System.Windows.Forms.Button btnCancel;
        private System.Windows.Forms.TrackBar trackBarBrightness;
        private System.Windows.Forms.Label lblBrightness;
        private System.Windows.Forms.ContextMenuStrip contextMenuStripBrightness;
        private System.Windows.Forms.ToolStripMenuItem restoreDefaultBrightnessToolStripMenuItem;
        private System.Windows.Forms.Panel panelImage;
        private System.Windows.Forms.PictureBox pictureBoxImage;

        private System.Windows.Forms.CheckBox checkBoxImageSharpness;

        #region Public Methods

        #region Class Construction
        public VisualLightEditDialog(Image vlImage, double brightnessLevel, double imageSharpness)
        {
            this.InitializeComponent();

            this.UpdateTranslations();

            _originalImage = vlImage;

            // Example: a 640x480 image in the 590x374 panel has ratio 1.333, below the panel's
            // 1.578, so the size is bound by height and gives 498x374; because that is smaller, a
            // scaled copy is made.
            Size displaySize = this.ResizedImageSize(this.panelImage.Size, vlImage.Size);

            if (displaySize.Width < _originalImage.Width || displaySize.Height < _originalImage.Height)
            {
                _originalImage_Scaled = new Bitmap(displaySize.Width, displaySize.Height, _originalImage.PixelFormat);
                using (Graphics graph = Graphics.FromImage(_originalImage_Scaled))
                {
                    graph.DrawImage(_originalImage, 0, 0, _originalImage_Scaled.Width, _originalImage_Scaled.Height);
                }
            }
            else
            {
                // Images that already fit are not enlarged; adjustImageForVLEdits casts this to
                // Bitmap, so the source must be a Bitmap in that case.
                _originalImage_Scaled = _originalImage;
            }

            // The range is set before BrightnessLevel so that the setter's value is checked
            // against 0 to 30.
            this.trackBarBrightness.Minimum = 0;
            this.trackBarBrightness.Maximum = 30;
            this.BrightnessLevel = brightnessLevel;


            // Presently the desktop is not hadling the sharpness changes.
            // So don't show the control to the user just for now.
            this.checkBoxImageSharpness.Visible = false;

            // Only exactly 1.0 checks the box; any other value, such as 0.5, leaves it unchecked.
            if (imageSharpness == 1.0)
                this.checkBoxImageSharpness.Checked = true;
            else
                this.checkBoxImageSharpness.Checked = false;

            // Setting Value in code raises no Scroll event, so the first preview is drawn
            // explicitly.
            this.adjustImageForVLEdits();
        }

        private void UpdateTranslations()
        {
            this.Text = LanguageLookup.GetString("VISIBLE_LIGHT_EDIT_DIALOG");
            this.btnOK.Text = LanguageLookup.GetString("OK");
            this.btnCancel.Text = LanguageLookup.GetString("CANCEL");
            this.lblBrightness.Text = LanguageLookup.GetString("BRIGHTNESS_COLON");
            this.restoreDefaultBrightnessToolStripMenuItem.Text = LanguageLookup.GetString("RESTORE_DEFAULT_BRIGHTNESS_LEVEL");
            this.checkBoxImageSharpness.Text = LanguageLookup.GetString("IMAGE_SHARPNESS");
        }
        #endregion

        #region Event Handlers
        private void trackBarBrightness_Scroll(object sender, EventArgs e)
        {
            this.adjustImageForVLEdits();
        }

        private void trackBarBrightness_MouseDown(object sender, MouseEventArgs e)
        {
            // Only the right button opens the reset menu.
            if (e.Button == MouseButtons.Right)
            {
                // Create a new point using the screen coordinates of the MouseDown event
                Point pt = new Point(e.X, this.trackBarBrightness.Location.Y);
                // Pops up the context menu at the location the mouse was clicked.

                this.contextMenuStripBrightness.Show(this, pt);
                
                // Note: If a point is not defined, the context menu is popped up at (0, 0).
            }
        }

        private void restoreDefaultBrightnessToolStripMenuItem_Click(object sender, EventArgs e)
        {
            // 10 is the track bar value for the default brightness of 1.0; the preview is redrawn
            // here because setting Value raises no Scroll event.
            this.trackBarBrightness.Value = 10;

            this.adjustImageForVLEdits();
        }


        private void checkBoxImageSharpness_CheckedChanged(object sender, EventArgs e)
        {
            this.adjustImageForVLEdits();
        }
        #endregion

        #endregion

        #region Private Methods
        private void adjustImageForVLEdits()
        {
            // Each pass starts from the scaled copy rather than from the current preview.
            Bitmap pictureBoxImage = this.AdjustBrightness((Bitmap)_originalImage_Scaled, this.BrightnessLevel);
            pictureBoxImage = this.AdjustImageSharpness(pictureBoxImage, this.ImageSharpnessLevel);
            this.setPictureBoxImage(pictureBoxImage);
        }

        public Bitmap AdjustBrightness(Bitmap image, double brightnessLevel)
        {
            return ImageBrightnessAdjuster.AdjustBrightness(image, brightnessLevel, ref _original_pixels_LAB);
           
        }

        private Bitmap AdjustImageSharpness(Bitmap image, double imageSharpnessLevel)
        {
            return image;
        }

        private void setPictureBoxImage(Image image)
        {
            // The result is fitted to the panel again and centred in it: 498x374 in 590x374 is
            // placed at (46, 0).
            Size pictureBoxSize = ResizedImageSize(this.panelImage.Size, image.Size); 
            Bitmap newBitmap = new Bitmap(image, pictureBoxSize);

            this.pictureBoxImage.Size = newBitmap.Size;
            Point pictureBoxLocation = new Point((this.panelImage.Width - newBitmap.Width) / 2, (this.panelImage.Height - newBitmap.Height) / 2);
            this.pictureBoxImage.Location = pictureBoxLocation;
            this.pictureBoxImage.Image = newBitmap;
        }

        /// <summary>
        /// Returns the largest size with the image's aspect ratio that fits in displayWindowSize;
        /// if either side of the window is zero or negative, the window size is returned unchanged.
        /// Example: an 800x200 image has ratio 4, above the panel's 1.578, so in 590x374 the width
        /// stays 590 and the height is 590/4 = 147.
        /// </summary>
        private Size ResizedImageSize(Size displayWindowSize, Size originalDimensions)
        {
            Size shiftValue = displayWindowSize;
            try
            {
                if (shiftValue.Width > 0 && shiftValue.Height > 0)
                {
                    double imageRatio = (double)originalDimensions.Width / (double)originalDimensions.Height;
                    double displayRatio = (double)shiftValue.Width / (double)shiftValue.Height;

                    if (imageRatio > displayRatio)
                    {
                        shiftValue.Width = shiftValue.Width;
                        shiftValue.Height = (int)(shiftValue.Width * (1 / imageRatio));
                    }
                    else
                    {
                        shiftValue.Width = (int)(shiftValue.Height * imageRatio);
                        shiftValue.Height = shiftValue.Height;
                    }
                }
            }
            catch
            {
                shiftValue = new Size(-1, -1);
            }
            return shiftValue;
        }
        #endregion

        /// <summary>
        /// Releases the designer components, which include the brightness context menu.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Windows Form Designer generated code

        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            this.btnOK = new System.Windows.Forms.Button();
            this.btnCancel = new System.Windows.Forms.Button();
            this.trackBarBrightness = new System.Windows.Forms.TrackBar();
            this.lblBrightness = new System.Windows.Forms.Label();
            this.contextMenuStripBrightness = new System.Windows.Forms.ContextMenuStrip(this.components);
            this.restoreDefaultBrightnessToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.panelImage = new System.Windows.Forms.Panel();
            this.pictureBoxImage = new System.Windows.Forms.PictureBox();
            this.checkBoxImageSharpness = new System.Windows.Forms.CheckBox();
            ((System.ComponentModel.ISupportInitialize)(this.trackBarBrightness)).BeginInit();
            this.contextMenuStripBrightness.SuspendLayout();
            this.panelImage.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.pictureBoxImage)).BeginInit();
            this.SuspendLayout();
            // 
            // btnOK
            // 
            this.btnOK.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.btnOK.DialogResult = System.Windows.Forms.DialogResult.OK;
            this.btnOK.Location = new System.Drawing.Point(371, 532);
            this.btnOK.Name = "btnOK";
            this.btnOK.Size = new System.Drawing.Size(113, 46);
            this.btnOK.TabIndex = 0;
            this.btnOK.Text = "OK";
            this.btnOK.UseVisualStyleBackColor = true;
            // 
            // btnCancel
            // 
            this.btnCancel.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.btnCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.btnCancel.Location = new System.Drawing.Point(490, 532);
            this.btnCancel.Name = "btnCancel";
            this.btnCancel.Size = new System.Drawing.Size(113, 46);
            this.btnCancel.TabIndex = 1;
            this.btnCancel.Text = "Cancel";
            this.btnCancel.UseVisualStyleBackColor = true;
            // 
            // trackBarBrightness
            // 
            this.trackBarBrightness.Location = new System.Drawing.Point(88, 421);
            this.trackBarBrightness.Maximum = 30;
            this.trackBarBrightness.Name = "trackBarBrightness";
            this.trackBarBrightness.Size = new System.Drawing.Size(491, 45);
            this.trackBarBrightness.TabIndex = 2;
            this.trackBarBrightness.Value = 10;
            this.trackBarBrightness.Scroll += new System.EventHandler(this.trackBarBrightness_Scroll);
            this.trackBarBrightness.MouseDown += new System.Windows.Forms.MouseEventHandler(this.trackBarBrightness_MouseDown);
            // 
            // lblBrightness
            // 
            this.lblBrightness.AutoSize = true;
            this.lblBrightness.Location = new System.Drawing.Point(10, 421);
            this.lblBrightness.Name = "lblBrightness";
            this.lblBrightness.Size = new System.Drawing.Size(59, 13);
            this.lblBrightness.TabIndex = 3;
            this.lblBrightness.Text = "Brightness:";
            // 
            // contextMenuStripBrightness
            // 
            this.contextMenuStripBrightness.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.restoreDefaultBrightnessToolStripMenuItem});
            this.contextMenuStripBrightness.Name = "contextMenuStrip1";
            this.contextMenuStripBrightness.Size = new System.Drawing.Size(213, 26);
            // 
            // restoreDefaultBrightnessToolStripMenuItem
            // 
            this.restoreDefaultBrightnessToolStripMenuItem.Name = "restoreDefaultBrightnessToolStripMenuItem";
            this.restoreDefaultBrightnessToolStripMenuItem.Size = new System.Drawing.Size(212, 22);
            this.restoreDefaultBrightnessToolStripMenuItem.Text = "Restore Default Brightness";
            this.restoreDefaultBrightnessToolStripMenuItem.Click += new System.EventHandler(this.restoreDefaultBrightnessToolStripMenuItem_Click);
            // 
            // panelImage
            // 
            this.panelImage.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom)
                        | System.Windows.Forms.AnchorStyles.Left)
                        | System.Windows.Forms.AnchorStyles.Right)));
            this.panelImage.Controls.Add(this.pictureBoxImage);
            this.panelImage.Location = new System.Drawing.Point(13, 13);
            this.panelImage.Name = "panelImage";
            this.panelImage.Size = new System.Drawing.Size(590, 374);
            this.panelImage.TabIndex = 4;
            // 
            // pictureBoxImage
            // 
            this.pictureBoxImage.Location = new System.Drawing.Point(75, 26);
            this.pictureBoxImage.Name = "pictureBoxImage";
            this.pictureBoxImage.Size = new System.Drawing.Size(421, 333);
            this.pictureBoxImage.TabIndex = 0;
            this.pictureBoxImage.TabStop = false;
            // 
            // checkBoxImageSharpness
            // 
            this.checkBoxImageSharpness.AutoSize = true;
            this.checkBoxImageSharpness.Location = new System.Drawing.Point(13, 472);
            this.checkBoxImageSharpness.Name = "checkBoxImageSharpness";
            this.checkBoxImageSharpness.Size = new System.Drawing.Size(153, 17);
            this.checkBoxImageSharpness.TabIndex = 5;
            this.checkBoxImageSharpness.Text = "checkBoxImageSharpness";
            this.checkBoxImageSharpness.UseVisualStyleBackColor = true;
            this.checkBoxImageSharpness.CheckedChanged += new System.EventHandler(this.checkBoxImageSharpness_CheckedChanged);
            // 
            // VisualLightEditDialog
            // 
            this.AcceptButton = this.btnOK;
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.CancelButton = this.btnCancel;
            this.ClientSize = new System.Drawing.Size(615, 590);
            this.Controls.Add(this.checkBoxImageSharpness);
            this.Controls.Add(this.panelImage);
            this.Controls.Add(this.lblBrightness);
            this.Controls.Add(this.trackBarBrightness);
            this.Controls.Add(this.btnCancel);
            this.Controls.Add(this.btnOK);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.Name = "VisualLightEditDialog";
            this.Text = "Visual Light Edit Dialog";
            ((System.ComponentModel.ISupportInitialize)(this.trackBarBrightness)).EndInit();
            this.contextMenuStripBrightness.ResumeLayout(false);
            this.panelImage.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.pictureBoxImage)).EndInit();
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        #endregion
    }
}
