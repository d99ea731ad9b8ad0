/*
 * Lets the user edit the palette, emissivity and markers of many thermal images at once through
 * one analysis control. Assigning Images wraps every image in three proxy managers, whose proxies
 * feed the analysis control, and fills the combo box with the base file names of images that have
 * a palette or emissivity and a file. Picking a name shows that image as the sample in imageCtrl
 * and tells the palette proxy which image is selected. viewPanel_Resize fits the sample into the
 * image panel at its own aspect ratio and places the palette scale, combo box and prompt around
 * it.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Drawing;
using System.Windows.Forms;
using System.IO;

using Selmetra.Thermography.IRAccess;
using Selmetra.Thermography.IRAccess.Language;
using Selmetra.Thermography.SmartView.Components;

namespace Selmetra.Thermography.SmartView
{
	public partial class GlobalEditorForm : Form
	{
		public List<IsiImage> Images {
			get { return images;}
			// Rebuilds all three proxies from scratch on each assignment, so nothing from an
			// earlier image list is kept.
			set {
				images = value;
				
				selectImageComboBox.Items.Clear();

				paletteProxy = new MultiplePalettesProxyManager();
				emissivityProxy = new MultipleEmissivitiesProxy();
				markerCollectionProxy = new MultipleMarkerCollectionsProxyManager();
				foreach (IsiImage img in images) 
				{
					ISimplePalette palette = img as ISimplePalette;
					IEmissivity emissivity = img as IEmissivity;
					IMarkers markers = img as IMarkers;

					// Every image is added to all three proxies, even when a cast yields null.
					paletteProxy.Add(palette);
					emissivityProxy.Add(emissivity);
					markerCollectionProxy.Add(markers);

					// Only images with a palette or emissivity and a file get a combo entry. The
					// selection handler applies the same test, so an entry's name can be matched
					// back to its image.
					if (palette != null || emissivity != null) 
					{
						IIsiImageFile file = img as IIsiImageFile;
						if (file != null) 
						{
							string fileName = Path.GetFileNameWithoutExtension(file.FileName);
							selectImageComboBox.Items.Add(fileName);
						}
					}
				}

				// This must run before SelectedIndex is set below, because the selection handler
				// calls paletteProxy.SelectImage.
				paletteProxy.FinalizeBuilding();
				// Setting SelectedIndex raises SelectedIndexChanged, which loads the matching
				// image into imageCtrl and lays out the view. If no image had a file name, the
				// list is empty and no image is selected.
				if (selectImageComboBox.Items.Count > 0)
					selectImageComboBox.SelectedIndex = 0;				
				
				analysisCtrl.PaletteInterface = paletteProxy.Proxy;
				analysisCtrl.EmissivityInterface = emissivityProxy.Proxy;
				analysisCtrl.MarkersInterface = markerCollectionProxy.Proxy;

				TemperatureUnit unit = Properties.Settings.Default.TemperatureUnit;
				analysisCtrl.TemperatureUnit = unit;
				analysisCtrl.EnableColorAlarm = false;

				// Reads imageCtrl.IsiImage, which the selection handler has just set when the list
				// is not empty.
				paletteScaleCtrl.PaletteInterface = imageCtrl.IsiImage as IRadiometricPalette;
				paletteScaleCtrl.Fusion = imageCtrl.IsiImage as IFusion;
				paletteScaleCtrl.TemperatureUnit = unit;

				viewPanel_Resize(null, null);
			}
		}

		public GlobalEditorForm()
		{
			// UpdateTranslations and the layout below need the controls that InitializeComponent
			// creates.
			InitializeComponent();

			UpdateTranslations();

			imageCtrl.TemperatureUnit = Properties.Settings.Default.TemperatureUnit;
			analysisCtrl.TemperatureUnit = Properties.Settings.Default.TemperatureUnit;

			// Puts the palette scale right beside the image at the same height; viewPanel_Resize
			// repeats this whenever the image is resized.
			paletteScaleCtrl.Location = new Point(imageCtrl.Location.X + imageCtrl.Width, imageCtrl.Location.Y);
			paletteScaleCtrl.Size = new Size(paletteScaleCtrl.Size.Width, imageCtrl.Size.Height);

			formConfig = new SplitterFormConfigurationHelper(this, new SplitterFormSettings());
		}

		public void UpdateTranslations() 
		{
			analysisTab.Text			= LanguageLookup.GetString("ANALYSIS");
			closeButton.Text			= LanguageLookup.GetString("CLOSE");
			helpButton.Text				= LanguageLookup.GetString("HELP");
			selectImagePrompt.Text	    = LanguageLookup.GetString("SELECT_SAMPLE_IMAGE");
			this.Text					= LanguageLookup.GetString("EDIT_ALL_IMAGES");
		}
	
		protected override void Dispose(bool disposing)
		{
			base.Dispose(disposing);

		}

		private void GlobalEditorForm_Load(object sender, EventArgs e)
		{
			// Restores the form's saved layout through the helper built in the constructor.
			formConfig.ReapplyConfiguration();

			if (!Properties.Settings.Default.DoNotWarnAboutGlobalEditorChanges) 
			{
				ExtendedMessageBox msgWarn = new ExtendedMessageBox();
				msgWarn.Message = LanguageLookup.GetString("ANY_CHANGES_MADE_IN_THIS_DIALOG_WILL_BE_IMMEDIATELY_APPLIED_TO_ALL_OPEN_IMAGES_THESE_CHANGES_CANNOT_BE_CANCELED");
				msgWarn.IncludeDoNotTellMeAgainCheckBox = false;
				msgWarn.AddButton(LanguageLookup.GetString("OK"));
				msgWarn.MessageBoxIcon = SystemIcons.Warning;
				msgWarn.StartPosition = FormStartPosition.CenterParent;
				msgWarn.ShowDialog();
				if (msgWarn.DoNotTellMeAgain) 
				{
					Properties.Settings.Default.DoNotWarnAboutGlobalEditorChanges = true;
					Properties.Settings.Default.Save();
				}
			}
		}

		private void selectImageComboBox_SelectedIndexChanged(object sender, EventArgs e) 
		{
			// Combo entries are base file names, so the first image whose base name matches is
			// chosen; a second image with the same name in another folder cannot be selected.
			string fileName = selectImageComboBox.SelectedItem as string;

			foreach (IsiImage img in images) 
			{							
				ISimplePalette palette = img as ISimplePalette;
				IEmissivity emissivity = img as IEmissivity;
				if (palette != null || emissivity != null) 
				{
					IIsiImageFile file = img as IIsiImageFile;
					if (file != null) 
					{
						string name = Path.GetFileNameWithoutExtension(file.FileName);
						if (fileName == name) 
						{
							paletteProxy.SelectImage(img);

							imageCtrl.IsiImage = img;
							analysisCtrl.PaletteInterface = paletteProxy.Proxy;
							analysisCtrl.EnableColorAlarm = false;
							analysisCtrl.MarkersInterface = markerCollectionProxy.Proxy;

							paletteScaleCtrl.PaletteInterface = imageCtrl.IsiImage as IRadiometricPalette;
							paletteScaleCtrl.Fusion = imageCtrl.IsiImage as IFusion;

                            viewPanel_Resize(null, null);
							imageCtrl.Invalidate();

							return;
						}
					}
				}
			}
		}

		private const string helpTopic = "4.13 ";

        private void helpButton_Click(object sender, EventArgs e)
        {
			// The help file name comes from the settings, and helpTopic is passed as the topic.
			Utils.PDFHelp.ShowHelp(this, Properties.Settings.Default.HelpFileName, HelpNavigator.Topic,helpTopic);
		}

		private void viewPanel_Resize (object sender, EventArgs e) 
		{
			// Space left for the image once its margins and the combo box row above it are taken
			// off the panel height.
			int maxHeight = imagePanel.Size.Height
				- imageCtrl.Margin.Top - imageCtrl.Margin.Bottom
				- selectImageComboBox.Height - selectImageComboBox.Margin.Top - selectImageComboBox.Margin.Bottom
				;

			// The 2 pixels are an extra gap taken off along with the palette scale's width.
			int maxWidth = imagePanel.Size.Width
				- imageCtrl.Margin.Left - imageCtrl.Margin.Right
				- paletteScaleCtrl.Width - 2
				;

			// With no image chosen (no image had a file name) there is nothing to lay out.
			if (imageCtrl.IsiImage == null)
				return;

			double requestedAspectRatio = (double) imageCtrl.IsiImage.MainImage.Size.Width / (double) imageCtrl.IsiImage.MainImage.Size.Height;
			double actualAspectRatio = (double) maxWidth / (double) maxHeight;

			// A wider image is limited by width and centred vertically; otherwise it is limited by
			// height and centred horizontally. Example: panel 600x400, margins of 3, combo height
			// 21, scale width 60 give maxHeight 367 and maxWidth 532 (ratio 1.45). A 320x240 image
			// (1.33) is height-limited, so it becomes 489x367 at x = 3 + (532 − 489) / 2 = 24.
			if (requestedAspectRatio > actualAspectRatio) 
			{
				imageCtrl.Size = new Size(maxWidth, (int)(maxWidth / requestedAspectRatio));
				imageCtrl.Location = new Point(imageCtrl.Margin.Left, selectImageComboBox.Height + selectImageComboBox.Margin.Top + selectImageComboBox.Margin.Bottom + imageCtrl.Margin.Top + (maxHeight - imageCtrl.Size.Height) / 2);
			}
			else 
			{
				imageCtrl.Size = new Size((int)(maxHeight * requestedAspectRatio), maxHeight);
				imageCtrl.Location = new Point(imageCtrl.Margin.Left + (maxWidth - imageCtrl.Size.Width) / 2, selectImageComboBox.Height + selectImageComboBox.Margin.Top + selectImageComboBox.Margin.Bottom + imageCtrl.Margin.Top);
			}

			paletteScaleCtrl.Location = new Point(imageCtrl.Location.X + imageCtrl.Width, imageCtrl.Location.Y);
			paletteScaleCtrl.Size = new Size(paletteScaleCtrl.Size.Width, imageCtrl.Size.Height);

			// Right-aligns the combo box with the image, just above it, and puts the prompt to its
			// left, vertically centred on it.
			selectImageComboBox.Location = new Point(imageCtrl.Right - selectImageComboBox.Width, imageCtrl.Top - imageCtrl.Margin.Top - selectImageComboBox.Margin.Bottom - selectImageComboBox.Height);
			selectImagePrompt.Location = new Point(selectImageComboBox.Left - selectImageComboBox.Margin.Left - selectImagePrompt.Margin.Right - selectImagePrompt.Width, selectImageComboBox.Top + (selectImageComboBox.Height - selectImagePrompt.Height) / 2);
		  
			imageCtrl.Invalidate ();
		}
	}
}
