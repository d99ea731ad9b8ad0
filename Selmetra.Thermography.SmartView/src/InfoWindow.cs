/*
 * Shows one thermal image in a tool window with four tabs: image info, a profile graph, marker
 * data and a visible-light picture. Assigning IsiImage passes the image to each child control,
 * titles the window from the file name when the image is a file, and clears the cached
 * visible-light picture so the next paint fetches it again. The temperature unit and measurement
 * system come from application settings. The constructor subscribes to settings changes and
 * Dispose unsubscribes, so the two must stay paired. The visible picture is scaled to fit its tab
 * with its aspect ratio kept, and can be copied to the clipboard through the context menu or
 * CopyImage.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using System.ComponentModel;
using System.IO;

using Selmetra.Thermography.IRAccess;
using Selmetra.Thermography.IRAccess.Language;

using Selmetra.Thermography.SmartView.Components;

namespace Selmetra.Thermography.SmartView
{
	public class InfoWindow : System.Windows.Forms.Form
	{
		#region Private fields

		private Selmetra.Thermography.SmartView.Components.IsiImage isiImage;
		private TabControl viewsTabControl;
		private TabPage infoTab;
		private TabPage graphTab;
		private ProfileCtrl profileCtrl;
		private TabPage dataTab;
		private MarkerDataCtrl markerDataCtrl;
		private TabPage visibleTab;
		private PictureBox visibleLightPictureBox;
		private ImageInfoCtrl imageInfoCtrl;
		private ContextMenu contextMenu;
		private MenuItem copyMenuItem;
		/// <summary>
		/// Visible-light image cached by the paint handler; set back to null whenever IsiImage is
		/// assigned, so each image is fetched once and then reused.
		/// </summary>
		Image fusionImage;

		#endregion
		
		#region Properties

		public Selmetra.Thermography.SmartView.Components.IsiImage IsiImage
		{
			get
			{
				return isiImage;
			}
			set
			{
				isiImage = value;
				// Clearing the cache and invalidating makes the next paint request the new image's
				// picture instead of redrawing the previous one.
				fusionImage = null;
				visibleLightPictureBox.Invalidate();
				if (IsiImage != null)
				{
					imageInfoCtrl.ImageInfo = IsiImage as IImageInfo;
					profileCtrl.IsiImage = IsiImage;
					markerDataCtrl.MarkersInterface = IsiImage as IMarkers;
					// Run again after the image changes because a radiometric palette that
					// requires ultra contrast overrides the configured unit.
					SetTemperatureUnit();
                    if (IsiImage is Components.IIsiImageFile)
					    this.Text = LanguageLookup.GetString("PERCENT_1_INFO").Replace("%1", Path.GetFileNameWithoutExtension((IsiImage as Components.IIsiImageFile).FileName));
                    // Hiding the page does not remove it from viewsTabControl, so ActiveTab can
                    // still select it.
                    if (!IsiImage.SupportsControlImage)
					{
						visibleTab.Hide();
					}
					// A blank bitmap sized to the picture box is created only when none exists;
					// the paint handler draws the actual picture over it.
					if (visibleLightPictureBox.Image == null)
					{
						visibleLightPictureBox.Image = new Bitmap(visibleLightPictureBox.Width, visibleLightPictureBox.Height);
					}
				}
			}
		}

		public InfoWindowTab ActiveTab
		{
			get
			{
				// Falls back to ImageInfo when the selected page matches none of the four tabs.
				InfoWindowTab tab = InfoWindowTab.ImageInfo;
				if (viewsTabControl.SelectedTab == infoTab)
				{
					tab = InfoWindowTab.ImageInfo;
				}
				else if (viewsTabControl.SelectedTab == graphTab)
				{
					tab = InfoWindowTab.Graph;
				}
				else if (viewsTabControl.SelectedTab == dataTab)
				{
					tab = InfoWindowTab.MarkerData;
				}
				else if (viewsTabControl.SelectedTab == visibleTab)
				{
					tab = InfoWindowTab.VisibleImage;
				}
				return tab;
			}
			set
			{
				// Any value outside the four enum members leaves the current selection unchanged.
				switch (value)  
				{
					case InfoWindowTab.ImageInfo:
						viewsTabControl.SelectedTab = infoTab;
						break;
					case InfoWindowTab.Graph:
						viewsTabControl.SelectedTab = graphTab;
						break;
					case InfoWindowTab.MarkerData:
						viewsTabControl.SelectedTab = dataTab;
						break;
					case InfoWindowTab.VisibleImage:
						viewsTabControl.SelectedTab = visibleTab;
						break;
				}
			}
		}
		#endregion

		#region Constructor/Destructor
		public InfoWindow()
		{
			InitializeComponent();
			// Replaces the fixed designer texts with strings from the language lookup.
			UpdateTranslations();
			// IsiImage is still null here, so the configured unit is applied without the
			// ultra-contrast override.
			SetTemperatureUnit();
			Selmetra.Thermography.SmartView.Properties.Settings.Default.PropertyChanged += new PropertyChangedEventHandler(Settings_PropertyChanged);
		}

		private void UpdateTranslations()
		{
			copyMenuItem.Text = LanguageLookup.GetString("MENU_ITEM_COPY");
			dataTab.Text = LanguageLookup.GetString("MARKER_DATA");
			graphTab.Text = LanguageLookup.GetString("GRAPH");
			infoTab.Text = LanguageLookup.GetString ("INFO");
			visibleTab.Text = LanguageLookup.GetString ("IR_PHOTONOTES_TM");
		}

		
		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			if( disposing )
			{
	            Selmetra.Thermography.SmartView.Properties.Settings.Default.PropertyChanged -= new PropertyChangedEventHandler(Settings_PropertyChanged);
			}
			base.Dispose( disposing );
		}
		#endregion
		#region Windows Form Designer generated code
		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			this.contextMenu = new System.Windows.Forms.ContextMenu();
			this.copyMenuItem = new System.Windows.Forms.MenuItem();
			this.viewsTabControl = new System.Windows.Forms.TabControl();
			this.infoTab = new System.Windows.Forms.TabPage();
			this.imageInfoCtrl = new ImageInfoCtrl();
			this.dataTab = new System.Windows.Forms.TabPage();
			this.markerDataCtrl = new Selmetra.Thermography.SmartView.Components.MarkerDataCtrl();
			this.graphTab = new System.Windows.Forms.TabPage();
			this.profileCtrl = new Selmetra.Thermography.SmartView.Components.ProfileCtrl();
			this.visibleTab = new System.Windows.Forms.TabPage();
			this.visibleLightPictureBox = new System.Windows.Forms.PictureBox();
			this.viewsTabControl.SuspendLayout();
			this.infoTab.SuspendLayout();
			this.dataTab.SuspendLayout();
			this.graphTab.SuspendLayout();
			this.visibleTab.SuspendLayout();
			((System.ComponentModel.ISupportInitialize)(this.visibleLightPictureBox)).BeginInit();
			this.SuspendLayout();
			// 
			// contextMenu
			// 
			this.contextMenu.MenuItems.AddRange(new System.Windows.Forms.MenuItem[] {
																						this.copyMenuItem});
			// 
			// copyMenuItem
			// 
			this.copyMenuItem.Index = 0;
			this.copyMenuItem.Text = "";
			this.copyMenuItem.Click += new System.EventHandler(this.copyMenuItem_Click);
			// 
			// viewsTabControl
			// 
			this.viewsTabControl.Controls.Add(this.infoTab);
			this.viewsTabControl.Controls.Add(this.dataTab);
			this.viewsTabControl.Controls.Add(this.graphTab);
			this.viewsTabControl.Controls.Add(this.visibleTab);
			this.viewsTabControl.Dock = System.Windows.Forms.DockStyle.Fill;
			this.viewsTabControl.ItemSize = new System.Drawing.Size(42, 18);
			this.viewsTabControl.Location = new System.Drawing.Point(0, 0);
			this.viewsTabControl.Name = "viewsTabControl";
			this.viewsTabControl.SelectedIndex = 0;
			this.viewsTabControl.Size = new System.Drawing.Size(355, 270);
			this.viewsTabControl.TabIndex = 6;
			this.viewsTabControl.Resize += new System.EventHandler(this.viewsTabControl_Resize);
			// 
			// infoTab
			// 
			this.infoTab.Controls.Add(this.imageInfoCtrl);
			this.infoTab.Location = new System.Drawing.Point(4, 22);
			this.infoTab.Name = "infoTab";
			this.infoTab.Size = new System.Drawing.Size(347, 244);
			this.infoTab.TabIndex = 1;
			this.infoTab.Text = "Info";
			this.infoTab.UseVisualStyleBackColor = true;
			// 
			// imageInfoCtrl
			// 
			this.imageInfoCtrl.Dock = System.Windows.Forms.DockStyle.Fill;
			this.imageInfoCtrl.Location = new System.Drawing.Point(0, 0);
			this.imageInfoCtrl.Name = "imageInfoCtrl";
			this.imageInfoCtrl.Size = new System.Drawing.Size(347, 244);
			this.imageInfoCtrl.TabIndex = 0;
			// 
			// dataTab
			// 
			this.dataTab.Controls.Add(this.markerDataCtrl);
			this.dataTab.Location = new System.Drawing.Point(4, 22);
			this.dataTab.Name = "dataTab";
			this.dataTab.Size = new System.Drawing.Size(347, 244);
			this.dataTab.TabIndex = 4;
			this.dataTab.Text = "Marker Data";
			this.dataTab.UseVisualStyleBackColor = true;
			this.dataTab.Visible = false;
			// 
			// markerDataCtrl
			// 
			this.markerDataCtrl.AllowMarkerChanges = false;
			this.markerDataCtrl.Dock = System.Windows.Forms.DockStyle.Fill;
			this.markerDataCtrl.Location = new System.Drawing.Point(0, 0);
			this.markerDataCtrl.Name = "markerDataCtrl";
			this.markerDataCtrl.Size = new System.Drawing.Size(347, 244);
			this.markerDataCtrl.TabIndex = 0;
			// 
			// graphTab
			// 
			this.graphTab.Controls.Add(this.profileCtrl);
			this.graphTab.Location = new System.Drawing.Point(4, 22);
			this.graphTab.Name = "graphTab";
			this.graphTab.Size = new System.Drawing.Size(347, 244);
			this.graphTab.TabIndex = 2;
			this.graphTab.Text = "Graph";
			this.graphTab.UseVisualStyleBackColor = true;
			this.graphTab.Visible = false;
			// 
			// profileCtrl
			// 
			this.profileCtrl.ChartType = Selmetra.Thermography.SmartView.Components.ProfileCtrl.ChartTypes.Line;
			this.profileCtrl.CurrentFrameBackgroundImage = null;
			this.profileCtrl.CurrentFrameIndex = 0;
			this.profileCtrl.Dock = System.Windows.Forms.DockStyle.Fill;
			this.profileCtrl.Fusion = null;
			this.profileCtrl.IsiImage = null;
			this.profileCtrl.Location = new System.Drawing.Point(0, 0);
			this.profileCtrl.MarkersInterface = null;
			this.profileCtrl.Name = "profileCtrl";
			this.profileCtrl.PaletteInterface = null;
			this.profileCtrl.Size = new System.Drawing.Size(347, 244);
			this.profileCtrl.TabIndex = 0;
			this.profileCtrl.TemperatureUnit = TemperatureUnit.Celsius;
			// 
			// visibleTab
			// 
			this.visibleTab.Controls.Add(this.visibleLightPictureBox);
			this.visibleTab.Location = new System.Drawing.Point(4, 22);
			this.visibleTab.Name = "visibleTab";
			this.visibleTab.Size = new System.Drawing.Size(347, 244);
			this.visibleTab.TabIndex = 5;
			this.visibleTab.Text = "IR-PhotoNotes™";
			this.visibleTab.UseVisualStyleBackColor = true;
			// 
			// visibleLightPictureBox
			// 
			this.visibleLightPictureBox.ContextMenu = this.contextMenu;
			this.visibleLightPictureBox.Location = new System.Drawing.Point(0, 0);
			this.visibleLightPictureBox.Name = "visibleLightPictureBox";
			this.visibleLightPictureBox.Size = new System.Drawing.Size(347, 244);
			this.visibleLightPictureBox.TabIndex = 0;
			this.visibleLightPictureBox.TabStop = false;
			this.visibleLightPictureBox.Paint += new System.Windows.Forms.PaintEventHandler(this.visibleLightPictureBox_Paint);
			this.visibleLightPictureBox.Resize += new System.EventHandler(this.visibleLightPictureBox_Resize);
			// 
			// InfoWindow
			// 
			this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
			this.ClientSize = new System.Drawing.Size(355, 270);
			this.Controls.Add(this.viewsTabControl);
			this.Name = "InfoWindow";
			this.ShowIcon = false;
			this.ShowInTaskbar = false;
			this.StartPosition = System.Windows.Forms.FormStartPosition.Manual;
			this.LocationChanged += new System.EventHandler(this.InfoWindow_LocationChanged);
			this.viewsTabControl.ResumeLayout(false);
			this.infoTab.ResumeLayout(false);
			this.dataTab.ResumeLayout(false);
			this.graphTab.ResumeLayout(false);
			this.visibleTab.ResumeLayout(false);
			((System.ComponentModel.ISupportInitialize)(this.visibleLightPictureBox)).EndInit();
			this.ResumeLayout(false);
		
		}
		#endregion

		#region Private methods

		/// <summary>
		/// A change to either the unit or the display precision re-runs SetTemperatureUnit, which
		/// reassigns the unit to all three child controls.
		/// </summary>
		private void Settings_PropertyChanged(object sender, PropertyChangedEventArgs e)
		{
			if (e.PropertyName == "TemperatureUnit")
			{
				SetTemperatureUnit();
			}
            if (e.PropertyName == "TemperatureDisplayPrecision")
            {
                SetTemperatureUnit();
            }
		}

		private void SetTemperatureUnit()
		{
			TemperatureUnit temperatureUnit = Selmetra.Thermography.SmartView.Properties.Settings.Default.TemperatureUnit;
			IRadiometricPalette irPalette = this.IsiImage as IRadiometricPalette;
			// Ultra contrast replaces the user's unit whenever the current image's palette demands
			// it.
			if (irPalette != null  && irPalette.UltraContrastRequired)
				temperatureUnit = TemperatureUnit.UltraContrast;
			imageInfoCtrl.TemperatureUnit = temperatureUnit;
			profileCtrl.TemperatureUnit = temperatureUnit;
			markerDataCtrl.TemperatureUnit = temperatureUnit;
            imageInfoCtrl.MeasurementSystem = Selmetra.Thermography.SmartView.Properties.Settings.Default.MeasurementSystem;
		}
		#region Event handlers
		private void visibleLightPictureBox_Paint(object sender, PaintEventArgs e)
		{
			bool eraseBackground = false;
			IFusion isiImageWithFusion = IsiImage as IFusion;
			if (isiImageWithFusion == null  ||  !IsiImage.SupportsControlImage)
				eraseBackground = true;
			else
			{
				CropSize cropSize = CropSize.Full;
				if (fusionImage == null)
					fusionImage = isiImageWithFusion.GetVisibleLightImage(new Size(-1, -1), cropSize, 0);
				if (fusionImage == null)
					eraseBackground = true;
				else
				{
					double aspectRatio = (double)fusionImage.Width / (double)fusionImage.Height;
					int newWidth;
					int newHeight;

					// Fits the picture inside the tab. For a 640x480 image (ratio 1.333) in a
					// 347x244 tab, 347/1.333 is about 260, which is not below 244, so the height
					// is limited: newHeight 244 and newWidth (int)(244*1.333) = 325.
					if ((double)visibleTab.Width / aspectRatio < visibleTab.Height)
					{
						newWidth = visibleTab.Width;
						newHeight = (int)(newWidth / aspectRatio);
					}
					else
					{
						newHeight = visibleTab.Height;
						newWidth = (int)(newHeight * aspectRatio);
					}
					visibleLightPictureBox.Size = new System.Drawing.Size(newWidth, newHeight);

					GraphicsUnit graphicsUnit = GraphicsUnit.Pixel;
					Rectangle areaToDrawFrom = new Rectangle(0, 0, fusionImage.Width, fusionImage.Height);
					Rectangle areaToDrawTo = visibleLightPictureBox.ClientRectangle;
					// Draws the whole source image stretched onto the resized box's client area.
					e.Graphics.DrawImage(fusionImage, areaToDrawTo, areaToDrawFrom, graphicsUnit);
				}
			}
			// Paints the form's background colour when there is no fusion support, control images
			// are not supported, or no picture was returned.
			if (eraseBackground)
			{
				// Erase picture area when no visible image is available
				e.Graphics.FillRectangle(new SolidBrush(this.BackColor), e.Graphics.VisibleClipBounds);
			}
		}
		
		private void visibleLightPictureBox_Resize(object sender, System.EventArgs e)
		{
		}

		private void viewsTabControl_Resize(object sender, System.EventArgs e)
		{
			visibleLightPictureBox_Resize(sender, e);
		}

		private void copyVisibleImage_Click(object sender, EventArgs e)
		{
			CopyImage();
		}

		/// <summary>
		/// Prefers the visible-light picture from IFusion and falls back to the composite bitmap.
		/// Nothing is placed on the clipboard when control images are not supported or no image is
		/// obtained.
		/// </summary>
		public void CopyImage()
		{
			IFusion isiImageWithFusion = IsiImage as IFusion;
			Image clipboardImage = null;
			if (IsiImage.SupportsControlImage)
			{
				if (isiImageWithFusion != null)
					clipboardImage = isiImageWithFusion.GetVisibleLightImage(new Size(-1, -1), CropSize.Full, 0);
				else
					clipboardImage = IsiImage.GetCompositeBitmap();
			}
			if (clipboardImage != null)
			{
				Clipboard.SetDataObject(clipboardImage);
			}
		}
		private void copyMenuItem_Click(object sender, System.EventArgs e)
		{
			this.CopyImage();
		}

		/// <summary>
		/// After a move, the MDI parent, this form and its direct child controls are each
		/// invalidated, updated and refreshed.
		/// </summary>
		private void InfoWindow_LocationChanged(object sender, System.EventArgs e)
		{
			if (this.MdiParent != null)
			{
				this.MdiParent.Invalidate();
				this.MdiParent.Update();
				this.MdiParent.Refresh();
			}
			this.Invalidate();
			this.Update();
			this.Refresh();
			foreach (Control c in this.Controls)
			{
				c.Invalidate();
				c.Update();
				c.Refresh();
			}
		}
		#endregion//Event handlers
		#endregion

		#region Public enums
		/// <summary>
		/// Each member maps to exactly one tab page in ActiveTab.
		/// </summary>
		public enum InfoWindowTab
		{
			ImageInfo,
			Graph,
			MarkerData,
			VisibleImage
		}
		#endregion

	}
}
