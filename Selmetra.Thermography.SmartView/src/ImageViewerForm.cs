/*
 * Shows one thermal image, video or movie in an MDI child window, with File, Edit and View menus
 * that merge into the parent's menu and a context menu that mirrors them. Assigning IsiImage
 * stores the image in the image control and runs OnNewImage, which enables menu items, applies the
 * temperature unit and precision, and chooses whether the image control or the movie host displays
 * it. The Zoom property drives OnNewZoom, which sets the border style, after which ZoomTo and
 * CorrectFormSize fit the form around the image control in every mode except manual. Editing works
 * on a clone in a modal ImageEditorForm, and its ApplyChanges event swaps a further clone back in
 * and passes it to the info window and to the parent's image cache. Annotations come from the
 * clipboard or from drag and drop and are merged into the image's categories by name. Load, move,
 * resize, close and zoom changes all mark the shared workspace dirty.
 */
namespace Selmetra.Thermography.SmartView
{
	using System;
	using System.Collections.Generic;
	using System.Drawing;
	using System.Diagnostics;
	using System.Windows.Forms;
	using System.Xml;
	using System.IO;
    using Selmetra.Thermography.IRAccess;
	using Selmetra.Thermography.IRAccess.Language;
	using Selmetra.Thermography.IRAccess.Utilities;
    using Selmetra.Thermography.IRAccess.OAImageImplementation;
    using Selmetra.Thermography.SmartView;
    using Selmetra.Thermography.SmartView.Components;
    using static Selmetra.Thermography.SmartView.Components.FileUtilities;
	using Selmetra.Thermography.SmartView.Properties;
	using Selmetra.Thermography.SmartView.MovieControlLibrary;
    using System.Drawing.Imaging;
    using Selmetra.Controls.IrAnalysis;
    using Selmetra.Controls.IrAnalysis.ViewModels;
    using Selmetra.Controls.IrAnalysis.Models;
    using System.Windows.Interop;

	public partial class ImageViewerForm : Form
	{
		/// <summary>
		/// For the percentage modes the numeric value is the percentage itself, so OnNewZoom can
		/// divide it by 100 to get a scale. ZoomManual and ZoomThumbnail use 0 and 1, which are not
		/// scales, and each has its own branch.
		/// </summary>
		public enum ZoomMode
		{
			ZoomManual = 0,
			/// <summary>
			/// The thumbnail scale comes from thumbnailSize, not from this value.
			/// </summary>
			ZoomThumbnail = 1,
			Zoom25 = 25,
			Zoom50 = 50,
			Zoom100 = 100,
			Zoom200 = 200,
			Zoom400 = 400
		}

		/// <summary>
		/// Base image height at 100% zoom, used by PreferredUnscaledImageHeight. It is also
		/// returned when no image is loaded.
		/// </summary>
		private const int unscaledImageHeightPx = 240;
		/// <summary>
		/// Scale that OnNewZoom passes to ZoomTo for thumbnails. It gives the same size as Zoom25,
		/// but the form has no border.
		/// </summary>
		private const double thumbnailSize = 0.25;

		/// <summary>
		/// Created on first use by GetInfoWindow and set back to null by infoWindow_Closed, so null
		/// means no info window is open for this image.
		/// </summary>
		private InfoWindow infoWindow;
		/// <summary>
		/// Backing field for Zoom. Changing it through the setter is what makes OnNewZoom run.
		/// </summary>
		private ZoomMode zoomMode;
		/// <summary>
		/// Target size of the image control. ZoomTo computes it and CorrectFormSize applies it. It
		/// stays at 0x0 until ZoomTo has run with an image.
		/// </summary>
		private Size desiredImageCtrlSize;
		/// <summary>
		/// Appended to the title by SetTitle while the file has unsaved changes.
		/// </summary>
		private const string dirtyIndicator = "*";
		private const string rootNodeName = "annotations";

		// Form designer variables.
		private System.ComponentModel.IContainer components;
		/// <summary>
		/// Attached to both the image control and the form. Its items call the same handlers as the
		/// matching main-menu items.
		/// </summary>
		private ContextMenu contextMenu;
		private MenuItem viewInfoContextMenuItem;
		private MenuItem viewGraphContextMenuItem;
		private MenuItem viewDataContextMenuItem;
        private MenuItem viewVisibleContextMenuItem;
		private MenuItem viewZoomContextMenuItem;
		private MenuItem viewZoomManualContextMenuItem;
		private MenuItem viewZoomThumbnailContextMenuItem;
		private MenuItem viewZoom25ContextMenuItem;
		private MenuItem viewZoom50ContextMenuItem;
		private MenuItem viewZoom100ContextMenuItem;
		private MenuItem viewZoom200ContextMenuItem;
		private MenuItem viewZoom400ContextMenuItem;
		private MenuItem contextMenuSeparator2;
		private MenuItem editImageContextMenuItem;
		private MenuItem contextMenuSeparator1;
		private Selmetra.Thermography.SmartView.Components.IsiImageCtrl imageCtrl;
        /// <summary>
        /// Created by NewMovieHost in InitializeComponent. Dispose detaches its movie and sets the
        /// field to null.
        /// </summary>
        private IMovieHost movieHost;
        private MenuItem editCopyContextMenuItem;
        private MenuItem exportImageContextMenuItem;
        private MenuItem pasteAnnotationsContextMenuItem;
        private MenuItem fileSaveMenuItem;
        private MenuItem fileSaveAsMenuItem;
        private MenuItem fileExportMenuItem;
        private MenuItem fileMenu;
        private MenuItem editImageMenuItem;
        private MenuItem editCopyMenuItem;
        private MenuItem editPasteAnnotationsMenuItem;
        private MenuItem editMenu;
        private MenuItem viewInfoMenuItem;
        private MenuItem viewGraphMenuItem;
        private MenuItem viewDataMenuItem;
        private MenuItem viewVisibleMenuItem;
        private MenuItem viewMenuSeparator;
        private MenuItem viewZoomManualMenuItem;
        private MenuItem viewZoomThumbnailMenuItem;
        private MenuItem viewZoom25MenuItem;
        private MenuItem viewZoom50MenuItem;
        private MenuItem viewZoom100MenuItem;
        private MenuItem viewZoom200MenuItem;
        private MenuItem viewZoom400MenuItem;
        /// <summary>
        /// Submenu that holds the zoom items in the main menu. OnNewImage replaces its text with
        /// the image title.
        /// </summary>
        private MenuItem viewZoomActiveImageMenuItem;
        private MenuItem viewZoomMenu;
        private MenuItem viewMenu;
        private MenuItem fileCloseImageMenuItem;
        /// <summary>
        /// Holds the File, Edit and View menus. Their MergeOrder and MergeType values decide where
        /// they appear after merging into the MDI parent's menu.
        /// </summary>
        private MainMenu mainMenu;

        /// <summary>
        /// Raised from editMenu_Popup with the parent's merged Edit menu item as the sender.
        /// </summary>
        public event EventHandler EditMenuPopup;

		/// <summary>
		/// InitializeComponent must run first, because it creates the menu items that
		/// UpdateTranslations writes to.
		/// </summary>
		public ImageViewerForm()
		{
			this.InitializeComponent();

			this.UpdateTranslations();

			// The handler reacts only to the TemperatureUnit and TemperatureDisplayPrecision
			// settings.
			Selmetra.Thermography.SmartView.Properties.Settings.Default.PropertyChanged += new System.ComponentModel.PropertyChangedEventHandler(Settings_PropertyChanged);
		}

		/// <summary>
		/// Replaces the designer's English menu texts with looked-up strings. The percentage zoom
		/// items are not touched, so they keep their designer texts such as "&amp;200%".
		/// </summary>
		private void UpdateTranslations()
		{
			this.editCopyContextMenuItem.Text = LanguageLookup.GetString("MENU_ITEM_COPY");
			this.editCopyMenuItem.Text = LanguageLookup.GetString("MENU_ITEM_COPY");
			this.editImageContextMenuItem.Text = LanguageLookup.GetString("MENU_ITEM_EDIT_ELL");
			this.editImageMenuItem.Text = LanguageLookup.GetString("MENU_ITEM_IMAGE_ELL");
			this.editMenu.Text = LanguageLookup.GetString("MENU_ITEM_EDIT");
			this.editPasteAnnotationsMenuItem.Text = LanguageLookup.GetString("PASTE_ANNOTATIONS");
			this.exportImageContextMenuItem.Text = LanguageLookup.GetString("MENU_ITEM_EXPORT_ELL");
			this.fileCloseImageMenuItem.Text = LanguageLookup.GetString("MENU_ITEM_CLOSE_IMAGE");
			this.fileExportMenuItem.Text = LanguageLookup.GetString("MENU_ITEM_EXPORT_ELL");
			this.fileMenu.Text = LanguageLookup.GetString("MENU_ITEM_FILE");
			this.fileSaveAsMenuItem.Text = LanguageLookup.GetString("MENU_ITEM_SAVE_AS_ELL_AMP");
			this.fileSaveMenuItem.Text = LanguageLookup.GetString("MENU_ITEM_SAVE");
			this.pasteAnnotationsContextMenuItem.Text = LanguageLookup.GetString("PASTE_ANNOTATIONS");
			this.viewDataContextMenuItem.Text = LanguageLookup.GetString("MENU_ITEM_VIEW_DATA");
			this.viewDataMenuItem.Text = LanguageLookup.GetString("MENU_ITEM_DATA");
			this.viewGraphContextMenuItem.Text = LanguageLookup.GetString("MENU_ITEM_VIEW_GRAPH");
			this.viewGraphMenuItem.Text = LanguageLookup.GetString("MENU_ITEM_GRAPH");
			this.viewInfoContextMenuItem.Text = LanguageLookup.GetString("MENU_ITEM_VIEW_IMAGE_INFO");
			this.viewInfoMenuItem.Text = LanguageLookup.GetString("MENU_ITEM_IMAGE_INFO");
			this.viewMenu.Text = LanguageLookup.GetString("MENU_ITEM_VIEW");
			// The literal "-" is kept so that the item still draws as a separator.
			this.viewMenuSeparator.Text = "-";
			this.viewVisibleContextMenuItem.Text = LanguageLookup.GetString("MENU_ITEM_VIEW_IRPHOTONOTES");
			this.viewVisibleMenuItem.Text = LanguageLookup.GetString("MENU_ITEM_VIEW_IRPHOTONOTES");
			// Only a first value. OnNewImage overwrites it with the image title once an image is
			// set.
			this.viewZoomActiveImageMenuItem.Text = LanguageLookup.GetString("ACTIVE_IMAGE_DO_NOT_TRANSLATE");
			this.viewZoomContextMenuItem.Text = LanguageLookup.GetString("MENU_ITEM_ZOOM");
			this.viewZoomManualContextMenuItem.Text = LanguageLookup.GetString("MENU_ITEM_MANUAL");
			this.viewZoomManualMenuItem.Text = LanguageLookup.GetString("MENU_ITEM_MANUAL");
			this.viewZoomMenu.Text = LanguageLookup.GetString("MENU_ITEM_ZOOM");
			this.viewZoomThumbnailContextMenuItem.Text = LanguageLookup.GetString("MENU_ITEM_THUMBNAIL");
			this.viewZoomThumbnailMenuItem.Text = LanguageLookup.GetString("MENU_ITEM_THUMBNAIL");
		}

		/// <summary>
		/// Each control's image is detached before it is disposed, so no control keeps drawing an
		/// image that is already disposed. The held image is disposed once, after both controls
		/// have let go of it.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			// Managed members are released only on an explicit Dispose, not during finalization.
			if ( disposing )
			{
                System.IDisposable disp = null;
				if (imageCtrl != null)
				{
                    disp = imageCtrl.IsiImage;
                    imageCtrl.IsiImage = null;
					imageCtrl.Dispose();
					imageCtrl = null;
				}

                if (movieHost != null)
                {
                    disp = movieHost.DetachMovie();
                    movieHost = null;
                }

                if (disp != null) disp.Dispose();

				if (components != null)
				{
					components.Dispose();
				}
			}
			// The base form is disposed in both cases.
			base.Dispose( disposing );
		}

		/// <summary>
		/// Builds the two menus, docks the image control to fill the form, and wires the form and
		/// image control events. The movie host is created after the image control is added to
		/// Controls.
		/// </summary>
		private void InitializeComponent()
		{
			this.components = new System.ComponentModel.Container();
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(Selmetra.Thermography.SmartView.ImageViewerForm));
            this.contextMenu = new System.Windows.Forms.ContextMenu();
            this.editCopyContextMenuItem = new System.Windows.Forms.MenuItem();
            this.editImageContextMenuItem = new System.Windows.Forms.MenuItem();
            this.pasteAnnotationsContextMenuItem = new System.Windows.Forms.MenuItem();
            this.exportImageContextMenuItem = new System.Windows.Forms.MenuItem();
            this.contextMenuSeparator1 = new System.Windows.Forms.MenuItem();
            this.viewInfoContextMenuItem = new System.Windows.Forms.MenuItem();
            this.viewGraphContextMenuItem = new System.Windows.Forms.MenuItem();
            this.viewDataContextMenuItem = new System.Windows.Forms.MenuItem();
            this.viewVisibleContextMenuItem = new System.Windows.Forms.MenuItem();
            this.contextMenuSeparator2 = new System.Windows.Forms.MenuItem();
            this.viewZoomContextMenuItem = new System.Windows.Forms.MenuItem();
            this.viewZoomManualContextMenuItem = new System.Windows.Forms.MenuItem();
            this.viewZoomThumbnailContextMenuItem = new System.Windows.Forms.MenuItem();
            this.viewZoom25ContextMenuItem = new System.Windows.Forms.MenuItem();
            this.viewZoom50ContextMenuItem = new System.Windows.Forms.MenuItem();
            this.viewZoom100ContextMenuItem = new System.Windows.Forms.MenuItem();
            this.viewZoom200ContextMenuItem = new System.Windows.Forms.MenuItem();
            this.viewZoom400ContextMenuItem = new System.Windows.Forms.MenuItem();
            this.fileSaveMenuItem = new System.Windows.Forms.MenuItem();
            this.fileSaveAsMenuItem = new System.Windows.Forms.MenuItem();
            this.fileExportMenuItem = new System.Windows.Forms.MenuItem();
            this.fileMenu = new System.Windows.Forms.MenuItem();
            this.fileCloseImageMenuItem = new System.Windows.Forms.MenuItem();
            this.editImageMenuItem = new System.Windows.Forms.MenuItem();
            this.editCopyMenuItem = new System.Windows.Forms.MenuItem();
            this.editPasteAnnotationsMenuItem = new System.Windows.Forms.MenuItem();
            this.editMenu = new System.Windows.Forms.MenuItem();
            this.viewInfoMenuItem = new System.Windows.Forms.MenuItem();
            this.viewGraphMenuItem = new System.Windows.Forms.MenuItem();
            this.viewDataMenuItem = new System.Windows.Forms.MenuItem();
            this.viewVisibleMenuItem = new System.Windows.Forms.MenuItem();
            this.viewMenuSeparator = new System.Windows.Forms.MenuItem();
            this.viewZoomManualMenuItem = new System.Windows.Forms.MenuItem();
            this.viewZoomThumbnailMenuItem = new System.Windows.Forms.MenuItem();
            this.viewZoom25MenuItem = new System.Windows.Forms.MenuItem();
            this.viewZoom50MenuItem = new System.Windows.Forms.MenuItem();
            this.viewZoom100MenuItem = new System.Windows.Forms.MenuItem();
            this.viewZoom200MenuItem = new System.Windows.Forms.MenuItem();
            this.viewZoom400MenuItem = new System.Windows.Forms.MenuItem();
            this.viewZoomActiveImageMenuItem = new System.Windows.Forms.MenuItem();
            this.viewZoomMenu = new System.Windows.Forms.MenuItem();
            this.viewMenu = new System.Windows.Forms.MenuItem();
            this.mainMenu = new System.Windows.Forms.MainMenu(this.components);
            this.imageCtrl = new Selmetra.Thermography.SmartView.Components.IsiImageCtrl();
            this.SuspendLayout();
            // 
            // contextMenu
            // 
            this.contextMenu.MenuItems.AddRange(new System.Windows.Forms.MenuItem[] {
            this.editCopyContextMenuItem,
            this.editImageContextMenuItem,
            this.pasteAnnotationsContextMenuItem,
            this.exportImageContextMenuItem,
            this.contextMenuSeparator1,
            this.viewInfoContextMenuItem,
            this.viewGraphContextMenuItem,
            this.viewDataContextMenuItem,
            this.viewVisibleContextMenuItem,
            this.contextMenuSeparator2,
            this.viewZoomContextMenuItem});
            this.contextMenu.Popup += new System.EventHandler(this.contextMenu_Popup);
            // 
            // editCopyContextMenuItem
            // 
            this.editCopyContextMenuItem.Index = 0;
            this.editCopyContextMenuItem.Text = "&Copy";
            this.editCopyContextMenuItem.Click += new System.EventHandler(this.copyImage_Click);
            // 
            // editImageContextMenuItem
            // 
            this.editImageContextMenuItem.Index = 1;
            this.editImageContextMenuItem.Text = "&Edit...";
            this.editImageContextMenuItem.Click += new System.EventHandler(this.editImage_Click);
            // 
            // pasteAnnotationsContextMenuItem
            // 
            this.pasteAnnotationsContextMenuItem.Index = 2;
            this.pasteAnnotationsContextMenuItem.Text = "Paste Annotations";
            this.pasteAnnotationsContextMenuItem.Click += new System.EventHandler(this.PasteAnnotationsContext_Click);
            // 
            // exportImageContextMenuItem
            // 
            this.exportImageContextMenuItem.Index = 3;
            this.exportImageContextMenuItem.Text = "E&xport...";
            this.exportImageContextMenuItem.Click += new System.EventHandler(this.fileExport_Click);
            // 
            // contextMenuSeparator1
            // 
            this.contextMenuSeparator1.Index = 4;
            this.contextMenuSeparator1.Text = "-";
            // 
            // viewInfoContextMenuItem
            // 
            this.viewInfoContextMenuItem.Index = 5;
            this.viewInfoContextMenuItem.RadioCheck = true;
            this.viewInfoContextMenuItem.Text = "View image &info";
            this.viewInfoContextMenuItem.Click += new System.EventHandler(this.viewInfo_Click);
            // 
            // viewGraphContextMenuItem
            // 
            this.viewGraphContextMenuItem.Index = 6;
            this.viewGraphContextMenuItem.RadioCheck = true;
            this.viewGraphContextMenuItem.Text = "View &graph";
            this.viewGraphContextMenuItem.Click += new System.EventHandler(this.viewGraph_Click);
            // 
            // viewDataContextMenuItem
            // 
            this.viewDataContextMenuItem.Index = 7;
            this.viewDataContextMenuItem.RadioCheck = true;
            this.viewDataContextMenuItem.Text = "View &data";
            this.viewDataContextMenuItem.Click += new System.EventHandler(this.viewData_Click);
            // 
            // viewVisibleContextMenuItem
            // 
            this.viewVisibleContextMenuItem.Index = 8;
            this.viewVisibleContextMenuItem.RadioCheck = true;
            this.viewVisibleContextMenuItem.Text = "View &Visible";
            this.viewVisibleContextMenuItem.Click += new System.EventHandler(this.viewVisible_Click);
            // 
            // contextMenuSeparator2
            // 
            this.contextMenuSeparator2.Index = 9;
            this.contextMenuSeparator2.Text = "-";
            // 
            // viewZoomContextMenuItem
            // 
            this.viewZoomContextMenuItem.Index = 10;
            this.viewZoomContextMenuItem.MenuItems.AddRange(new System.Windows.Forms.MenuItem[] {
            this.viewZoomManualContextMenuItem,
            this.viewZoomThumbnailContextMenuItem,
            this.viewZoom25ContextMenuItem,
            this.viewZoom50ContextMenuItem,
            this.viewZoom100ContextMenuItem,
            this.viewZoom200ContextMenuItem,
            this.viewZoom400ContextMenuItem});
            this.viewZoomContextMenuItem.Text = "&Zoom";
            // 
            // viewZoomManualContextMenuItem
            // 
            this.viewZoomManualContextMenuItem.Index = 0;
            this.viewZoomManualContextMenuItem.RadioCheck = true;
            this.viewZoomManualContextMenuItem.Text = "&Manual";
            this.viewZoomManualContextMenuItem.Click += new System.EventHandler(this.viewZoomManual_Click);
            // 
            // viewZoomThumbnailContextMenuItem
            // 
            this.viewZoomThumbnailContextMenuItem.Index = 1;
            this.viewZoomThumbnailContextMenuItem.MergeOrder = 10;
            this.viewZoomThumbnailContextMenuItem.MergeType = System.Windows.Forms.MenuMerge.MergeItems;
            this.viewZoomThumbnailContextMenuItem.RadioCheck = true;
            this.viewZoomThumbnailContextMenuItem.Text = "&Thumbnail";
            this.viewZoomThumbnailContextMenuItem.Click += new System.EventHandler(this.viewZoomThumbnail_Click);
            // 
            // viewZoom25ContextMenuItem
            // 
            this.viewZoom25ContextMenuItem.Index = 2;
            this.viewZoom25ContextMenuItem.MergeOrder = 25;
            this.viewZoom25ContextMenuItem.MergeType = System.Windows.Forms.MenuMerge.MergeItems;
            this.viewZoom25ContextMenuItem.RadioCheck = true;
            this.viewZoom25ContextMenuItem.Text = "&25%";
            this.viewZoom25ContextMenuItem.Click += new System.EventHandler(this.viewZoom25_Click);
            // 
            // viewZoom50ContextMenuItem
            // 
            this.viewZoom50ContextMenuItem.Index = 3;
            this.viewZoom50ContextMenuItem.MergeOrder = 50;
            this.viewZoom50ContextMenuItem.MergeType = System.Windows.Forms.MenuMerge.MergeItems;
            this.viewZoom50ContextMenuItem.RadioCheck = true;
            this.viewZoom50ContextMenuItem.Text = "&50%";
            this.viewZoom50ContextMenuItem.Click += new System.EventHandler(this.viewZoom50_Click);
            // 
            // viewZoom100ContextMenuItem
            // 
            this.viewZoom100ContextMenuItem.Checked = true;
            this.viewZoom100ContextMenuItem.Index = 4;
            this.viewZoom100ContextMenuItem.MergeOrder = 100;
            this.viewZoom100ContextMenuItem.MergeType = System.Windows.Forms.MenuMerge.MergeItems;
            this.viewZoom100ContextMenuItem.RadioCheck = true;
            this.viewZoom100ContextMenuItem.Text = "&100%";
            this.viewZoom100ContextMenuItem.Click += new System.EventHandler(this.viewZoom100_Click);
            // 
            // viewZoom200ContextMenuItem
            // 
            this.viewZoom200ContextMenuItem.Index = 5;
            this.viewZoom200ContextMenuItem.MergeOrder = 200;
            this.viewZoom200ContextMenuItem.MergeType = System.Windows.Forms.MenuMerge.MergeItems;
            this.viewZoom200ContextMenuItem.RadioCheck = true;
            this.viewZoom200ContextMenuItem.Text = "&200%";
            this.viewZoom200ContextMenuItem.Click += new System.EventHandler(this.viewZoom200_Click);
            // 
            // viewZoom400ContextMenuItem
            // 
            this.viewZoom400ContextMenuItem.Index = 6;
            this.viewZoom400ContextMenuItem.MergeOrder = 400;
            this.viewZoom400ContextMenuItem.MergeType = System.Windows.Forms.MenuMerge.MergeItems;
            this.viewZoom400ContextMenuItem.RadioCheck = true;
            this.viewZoom400ContextMenuItem.Text = "&400%";
            this.viewZoom400ContextMenuItem.Click += new System.EventHandler(this.viewZoom400_Click);
            // 
            // fileSaveMenuItem
            // 
            this.fileSaveMenuItem.Index = 1;
            this.fileSaveMenuItem.MergeOrder = 125;
            this.fileSaveMenuItem.MergeType = System.Windows.Forms.MenuMerge.MergeItems;
            this.fileSaveMenuItem.Text = "&Save";
            this.fileSaveMenuItem.Click += new System.EventHandler(this.fileSave_Click);
            // 
            // fileSaveAsMenuItem
            // 
            this.fileSaveAsMenuItem.Index = 2;
            this.fileSaveAsMenuItem.MergeOrder = 126;
            this.fileSaveAsMenuItem.MergeType = System.Windows.Forms.MenuMerge.MergeItems;
            this.fileSaveAsMenuItem.Text = "Save &As...";
            this.fileSaveAsMenuItem.Click += new System.EventHandler(this.fileSaveAs_Click);
            // 
            // fileExportMenuItem
            // 
            this.fileExportMenuItem.Index = 3;
            this.fileExportMenuItem.MergeOrder = 145;
            this.fileExportMenuItem.MergeType = System.Windows.Forms.MenuMerge.MergeItems;
            this.fileExportMenuItem.Text = "&Export...";
            this.fileExportMenuItem.Click += new System.EventHandler(this.fileExport_Click);
            // 
            // fileMenu
            // 
            this.fileMenu.Index = 0;
            this.fileMenu.MenuItems.AddRange(new System.Windows.Forms.MenuItem[] {
            this.fileCloseImageMenuItem,
            this.fileSaveMenuItem,
            this.fileSaveAsMenuItem,
            this.fileExportMenuItem});
            this.fileMenu.MergeOrder = 100;
            this.fileMenu.MergeType = System.Windows.Forms.MenuMerge.MergeItems;
            this.fileMenu.Text = "&File";
            // 
            // fileCloseImageMenuItem
            // 
            this.fileCloseImageMenuItem.Index = 0;
            this.fileCloseImageMenuItem.MergeOrder = 139;
            this.fileCloseImageMenuItem.MergeType = System.Windows.Forms.MenuMerge.MergeItems;
            this.fileCloseImageMenuItem.Text = "Close Image";
            this.fileCloseImageMenuItem.Click += new System.EventHandler(this.fileCloseImageMenuItem_Click);
            // 
            // editImageMenuItem
            // 
            this.editImageMenuItem.Index = 0;
            this.editImageMenuItem.MergeOrder = 105;
            this.editImageMenuItem.MergeType = System.Windows.Forms.MenuMerge.MergeItems;
            this.editImageMenuItem.Text = "&Image...";
            this.editImageMenuItem.Click += new System.EventHandler(this.editImage_Click);
            // 
            // editCopyMenuItem
            // 
            this.editCopyMenuItem.Index = 1;
            this.editCopyMenuItem.MergeOrder = 205;
            this.editCopyMenuItem.MergeType = System.Windows.Forms.MenuMerge.MergeItems;
            this.editCopyMenuItem.Text = "&Copy";
            this.editCopyMenuItem.Click += new System.EventHandler(this.copyImage_Click);
            // 
            // editPasteAnnotationsMenuItem
            // 
            this.editPasteAnnotationsMenuItem.Index = 2;
            this.editPasteAnnotationsMenuItem.MergeOrder = 206;
            this.editPasteAnnotationsMenuItem.Text = "Paste Annotations";
            this.editPasteAnnotationsMenuItem.Click += new System.EventHandler(this.PasteAnnotations_Click);
            // 
            // editMenu
            // 
            this.editMenu.Index = 1;
            this.editMenu.MenuItems.AddRange(new System.Windows.Forms.MenuItem[] {
            this.editImageMenuItem,
            this.editCopyMenuItem,
            this.editPasteAnnotationsMenuItem});
            this.editMenu.MergeOrder = 200;
            this.editMenu.MergeType = System.Windows.Forms.MenuMerge.MergeItems;
            this.editMenu.Text = "&Edit";
            this.editMenu.Popup += new System.EventHandler(this.editMenu_Popup);
            // 
            // viewInfoMenuItem
            // 
            this.viewInfoMenuItem.Index = 0;
            this.viewInfoMenuItem.MergeOrder = 10;
            this.viewInfoMenuItem.MergeType = System.Windows.Forms.MenuMerge.MergeItems;
            this.viewInfoMenuItem.RadioCheck = true;
            this.viewInfoMenuItem.Text = "Image &info";
            this.viewInfoMenuItem.Click += new System.EventHandler(this.viewInfo_Click);
            // 
            // viewGraphMenuItem
            // 
            this.viewGraphMenuItem.Index = 1;
            this.viewGraphMenuItem.MergeOrder = 20;
            this.viewGraphMenuItem.MergeType = System.Windows.Forms.MenuMerge.MergeItems;
            this.viewGraphMenuItem.RadioCheck = true;
            this.viewGraphMenuItem.Text = "&Graph";
            this.viewGraphMenuItem.Click += new System.EventHandler(this.viewGraph_Click);
            // 
            // viewDataMenuItem
            // 
            this.viewDataMenuItem.Index = 2;
            this.viewDataMenuItem.MergeOrder = 30;
            this.viewDataMenuItem.MergeType = System.Windows.Forms.MenuMerge.MergeItems;
            this.viewDataMenuItem.RadioCheck = true;
            this.viewDataMenuItem.Text = "&Data";
            this.viewDataMenuItem.Click += new System.EventHandler(this.viewData_Click);
            // 
            // viewVisibleMenuItem
            // 
            this.viewVisibleMenuItem.Index = 3;
            this.viewVisibleMenuItem.MergeOrder = 40;
            this.viewVisibleMenuItem.MergeType = System.Windows.Forms.MenuMerge.MergeItems;
            this.viewVisibleMenuItem.RadioCheck = true;
            this.viewVisibleMenuItem.Text = "&Visible";
            this.viewVisibleMenuItem.Click += new System.EventHandler(this.viewVisible_Click);
            // 
            // viewMenuSeparator
            // 
            this.viewMenuSeparator.Index = 4;
            this.viewMenuSeparator.MergeOrder = 50;
            this.viewMenuSeparator.MergeType = System.Windows.Forms.MenuMerge.MergeItems;
            this.viewMenuSeparator.Text = "-";
            // 
            // viewZoomManualMenuItem
            // 
            this.viewZoomManualMenuItem.Index = 0;
            this.viewZoomManualMenuItem.MergeType = System.Windows.Forms.MenuMerge.MergeItems;
            this.viewZoomManualMenuItem.RadioCheck = true;
            this.viewZoomManualMenuItem.Text = "&Manual";
            this.viewZoomManualMenuItem.Click += new System.EventHandler(this.viewZoomManual_Click);
            // 
            // viewZoomThumbnailMenuItem
            // 
            this.viewZoomThumbnailMenuItem.Index = 1;
            this.viewZoomThumbnailMenuItem.MergeOrder = 10;
            this.viewZoomThumbnailMenuItem.MergeType = System.Windows.Forms.MenuMerge.MergeItems;
            this.viewZoomThumbnailMenuItem.RadioCheck = true;
            this.viewZoomThumbnailMenuItem.Text = "&Thumbnail";
            this.viewZoomThumbnailMenuItem.Click += new System.EventHandler(this.viewZoomThumbnail_Click);
            // 
            // viewZoom25MenuItem
            // 
            this.viewZoom25MenuItem.Index = 2;
            this.viewZoom25MenuItem.MergeOrder = 25;
            this.viewZoom25MenuItem.MergeType = System.Windows.Forms.MenuMerge.MergeItems;
            this.viewZoom25MenuItem.RadioCheck = true;
            this.viewZoom25MenuItem.Text = "&25%";
            this.viewZoom25MenuItem.Click += new System.EventHandler(this.viewZoom25_Click);
            // 
            // viewZoom50MenuItem
            // 
            this.viewZoom50MenuItem.Index = 3;
            this.viewZoom50MenuItem.MergeOrder = 50;
            this.viewZoom50MenuItem.MergeType = System.Windows.Forms.MenuMerge.MergeItems;
            this.viewZoom50MenuItem.RadioCheck = true;
            this.viewZoom50MenuItem.Text = "&50%";
            this.viewZoom50MenuItem.Click += new System.EventHandler(this.viewZoom50_Click);
            // 
            // viewZoom100MenuItem
            // 
            this.viewZoom100MenuItem.Checked = true;
            this.viewZoom100MenuItem.Index = 4;
            this.viewZoom100MenuItem.MergeOrder = 100;
            this.viewZoom100MenuItem.MergeType = System.Windows.Forms.MenuMerge.MergeItems;
            this.viewZoom100MenuItem.RadioCheck = true;
            this.viewZoom100MenuItem.Text = "&100%";
            this.viewZoom100MenuItem.Click += new System.EventHandler(this.viewZoom100_Click);
            // 
            // viewZoom200MenuItem
            // 
            this.viewZoom200MenuItem.Index = 5;
            this.viewZoom200MenuItem.MergeOrder = 200;
            this.viewZoom200MenuItem.MergeType = System.Windows.Forms.MenuMerge.MergeItems;
            this.viewZoom200MenuItem.RadioCheck = true;
            this.viewZoom200MenuItem.Text = "&200%";
            this.viewZoom200MenuItem.Click += new System.EventHandler(this.viewZoom200_Click);
            // 
            // viewZoom400MenuItem
            // 
            this.viewZoom400MenuItem.Index = 6;
            this.viewZoom400MenuItem.MergeOrder = 400;
            this.viewZoom400MenuItem.MergeType = System.Windows.Forms.MenuMerge.MergeItems;
            this.viewZoom400MenuItem.RadioCheck = true;
            this.viewZoom400MenuItem.Text = "&400%";
            this.viewZoom400MenuItem.Click += new System.EventHandler(this.viewZoom400_Click);
            // 
            // viewZoomActiveImageMenuItem
            // 
            this.viewZoomActiveImageMenuItem.Index = 0;
            this.viewZoomActiveImageMenuItem.MenuItems.AddRange(new System.Windows.Forms.MenuItem[] {
            this.viewZoomManualMenuItem,
            this.viewZoomThumbnailMenuItem,
            this.viewZoom25MenuItem,
            this.viewZoom50MenuItem,
            this.viewZoom100MenuItem,
            this.viewZoom200MenuItem,
            this.viewZoom400MenuItem});
            this.viewZoomActiveImageMenuItem.Text = "[Active image] - Do not translate";
            // 
            // viewZoomMenu
            // 
            this.viewZoomMenu.Index = 5;
            this.viewZoomMenu.MenuItems.AddRange(new System.Windows.Forms.MenuItem[] {
            this.viewZoomActiveImageMenuItem});
            this.viewZoomMenu.MergeOrder = 150;
            this.viewZoomMenu.MergeType = System.Windows.Forms.MenuMerge.MergeItems;
            this.viewZoomMenu.Text = "&Zoom";
            // 
            // viewMenu
            // 
            this.viewMenu.Index = 2;
            this.viewMenu.MenuItems.AddRange(new System.Windows.Forms.MenuItem[] {
            this.viewInfoMenuItem,
            this.viewGraphMenuItem,
            this.viewDataMenuItem,
            this.viewVisibleMenuItem,
            this.viewMenuSeparator,
            this.viewZoomMenu});
            this.viewMenu.MergeOrder = 300;
            this.viewMenu.MergeType = System.Windows.Forms.MenuMerge.MergeItems;
            this.viewMenu.Text = "&View";
            this.viewMenu.Popup += new System.EventHandler(this.viewMenu_Popup);
            // 
            // mainMenu
            // 
            this.mainMenu.MenuItems.AddRange(new System.Windows.Forms.MenuItem[] {
            this.fileMenu,
            this.editMenu,
            this.viewMenu});
            // 
            // imageCtrl
            // 
            this.imageCtrl.AllowDrop = true;
            this.imageCtrl.Angle = 0F;
            this.imageCtrl.AutoEditMarkerProperties = false;
            this.imageCtrl.AutoSize = true;
            this.imageCtrl.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
            this.imageCtrl.ContextMenu = this.contextMenu;
            this.imageCtrl.Cursor = System.Windows.Forms.Cursors.Default;
            this.imageCtrl.Dock = System.Windows.Forms.DockStyle.Fill;
            this.imageCtrl.Location = new System.Drawing.Point(0, 0);
            this.imageCtrl.MarkerMouseMode = Selmetra.Thermography.SmartView.Components.MarkerTypes.PointMarker;
            this.imageCtrl.MouseMoveDrawingMarker = false;
            this.imageCtrl.MovieFrameIndex = 0;
            this.imageCtrl.Name = "imageCtrl";
            this.imageCtrl.Size = new System.Drawing.Size(368, 42);
            this.imageCtrl.TabIndex = 7;
            this.imageCtrl.OnImageRotated += new System.EventHandler(this.imageCtrl_OnImageRotated);
            this.imageCtrl.SizeChanged += new System.EventHandler(this.imageCtrl_SizeChanged);
            this.imageCtrl.DragDrop += new System.Windows.Forms.DragEventHandler(this.imageCtrl_DragDrop);
            this.imageCtrl.DragEnter += new System.Windows.Forms.DragEventHandler(this.imageCtrl_DragEnter);
            this.imageCtrl.DragOver += new System.Windows.Forms.DragEventHandler(this.imageCtrl_DragOver);
            this.imageCtrl.QueryContinueDrag += new System.Windows.Forms.QueryContinueDragEventHandler(this.imageCtrl_QueryContinueDrag);
            this.imageCtrl.DoubleClick += new System.EventHandler(this.imageCtrl_DoubleClick);
            // 
            // ImageViewerForm
            // 
            this.AllowDrop = true;
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(368, 42);
            this.ContextMenu = this.contextMenu;
            this.Controls.Add(this.imageCtrl);
            this.movieHost = NewMovieHost();
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.Fixed3D;
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.MaximizeBox = false;
            this.Menu = this.mainMenu;
            this.Name = "ImageViewerForm";
            this.ShowInTaskbar = false;
            this.Closed += new System.EventHandler(this.ImageViewerForm_Closed);
            this.Load += new System.EventHandler(this.ImageViewerForm_Load);
            this.LocationChanged += new System.EventHandler(this.ImageViewerForm_LocationChanged);
            this.DragDrop += new System.Windows.Forms.DragEventHandler(this.ImageViewerForm_DragDrop);
            this.DragEnter += new System.Windows.Forms.DragEventHandler(this.ImageViewerForm_DragEnter);
            this.DragOver += new System.Windows.Forms.DragEventHandler(this.ImageViewerForm_DragOver);
            this.QueryContinueDrag += new System.Windows.Forms.QueryContinueDragEventHandler(this.ImageViewerForm_QueryContinueDrag);
            this.Move += new System.EventHandler(this.ImageViewerForm_Move);
            this.Resize += new System.EventHandler(this.ImageViewerForm_Resize);
            this.ResumeLayout(false);
            this.PerformLayout();
		}

		/// <summary>
		/// Opening a viewer changes the workspace layout, so the workspace is marked for saving.
		/// </summary>
		private void ImageViewerForm_Load(object sender, System.EventArgs e)
		{
			Workspace.Dirty = true;
		}

		/// <summary>
		/// Every resize repaints the image so that it is redrawn at the new client size.
		/// </summary>
		private void ImageViewerForm_Resize(object sender, System.EventArgs e)
		{
			Workspace.Dirty = true;
			// After Dispose the image control is null, but late Resize events can still arrive.
			if (imageCtrl == null) return; // We're dying; ignore this event.
			imageCtrl.Invalidate();
		}

		private void ImageViewerForm_Move(object sender, System.EventArgs e)
		{
			Workspace.Dirty = true;
		}

		/// <summary>
		/// The image is detached before the info window closes. The info window's Closed handler
		/// then clears infoWindow.
		/// </summary>
		private void ImageViewerForm_Closed(object sender, System.EventArgs e)
		{
			Workspace.Dirty = true;
			// The image control is cleared directly, not through the IsiImage property, so
			// OnNewImage does not run while the form closes.
			if (imageCtrl.IsiImage != null) imageCtrl.IsiImage = null;
			if (infoWindow != null) infoWindow.Close();
			// The generation-0 collection frees the detached image soon after the window closes.
			GC.Collect(0, GCCollectionMode.Forced);
		}

		/// <summary>
		/// Keeps the form fitted to the image control whenever the control changes size, for
		/// example through its own auto-size.
		/// </summary>
		private void imageCtrl_SizeChanged(object sender, System.EventArgs e)
		{
			CorrectFormSize();
		}

		private void editImage_Click(object sender, System.EventArgs e)
		{
			EditImage();
		}

		private void copyImage_Click(object sender, System.EventArgs e)
		{
			CopyImage();
		}

		/// <summary>
		/// Still images go straight to EditImage. Videos and movies also need the click to land on
		/// the movie.
		/// </summary>
		private void imageCtrl_DoubleClick(object sender, System.EventArgs e)
		{            
            if (imageCtrl != null && imageCtrl.IsiImage != null)
            {
                if (imageCtrl.IsiImage.ImageType == ImageTypes.IR_VIDEO || imageCtrl.IsiImage.ImageType == ImageTypes.IRMovie)
                {
                    // For videos and movies, a double-click opens the editor only when it lands
                    // inside the movie rectangle. A WinForms double-click on a movie is ignored.
                    if (movieHost != null && movieHost.IsInMovie(e))
                    {
                        EditImage();
                    }
                    return;
                }
            }            
            EditImage();
        }

		private void imageCtrl_DoubleClick(object sender, System.Windows.Forms.MouseEventArgs e)
		{
		}

		/// <summary>
		/// Refreshes the check marks just before the context menu shows, then UpdateMenus sets the
		/// paste item from the clipboard.
		/// </summary>
		private void contextMenu_Popup(object sender, System.EventArgs e)
		{
			// The check marks reflect the info window's active tab, and only while that window is
			// visible.
			bool infoWindowVisible = infoWindow != null && infoWindow.Visible;
			viewInfoContextMenuItem.Checked = infoWindowVisible && infoWindow.ActiveTab == InfoWindow.InfoWindowTab.ImageInfo;
			viewGraphContextMenuItem.Checked = infoWindowVisible && infoWindow.ActiveTab == InfoWindow.InfoWindowTab.Graph;
			viewDataContextMenuItem.Checked = infoWindowVisible && infoWindow.ActiveTab == InfoWindow.InfoWindowTab.MarkerData;
			viewVisibleContextMenuItem.Checked = infoWindowVisible && infoWindow.ActiveTab == InfoWindow.InfoWindowTab.VisibleImage;
			// Paste availability can change whenever the clipboard changes, so it is checked again
			// each time the menu opens.
			UpdateMenus();
		}

		/// <summary>
		/// Same check-mark logic as contextMenu_Popup, applied to the main View menu's info, graph
		/// and data items.
		/// </summary>
		private void viewMenu_Popup(object sender, System.EventArgs e)
		{
			bool infoWindowVisible = infoWindow != null && infoWindow.Visible;
			viewInfoMenuItem.Checked = infoWindowVisible && infoWindow.ActiveTab == InfoWindow.InfoWindowTab.ImageInfo;
			viewGraphMenuItem.Checked = infoWindowVisible && infoWindow.ActiveTab == InfoWindow.InfoWindowTab.Graph;
			viewDataMenuItem.Checked = infoWindowVisible && infoWindow.ActiveTab == InfoWindow.InfoWindowTab.MarkerData;
		}

		/// <summary>
		/// Each view handler opens the info window, or reuses it if it is already open, and then
		/// switches it to the requested tab.
		/// </summary>
		private void viewInfo_Click(object sender, System.EventArgs e)
		{
			SetInfoWindowTab(InfoWindow.InfoWindowTab.ImageInfo);
		}

		private void viewGraph_Click(object sender, System.EventArgs e)
		{
			SetInfoWindowTab(InfoWindow.InfoWindowTab.Graph);
		}

		private void viewData_Click(object sender, System.EventArgs e)
		{
			SetInfoWindowTab(InfoWindow.InfoWindowTab.MarkerData);
		}

		private void viewVisible_Click(object sender, System.EventArgs e)
		{
			// This can create and show the info window even when the image has no control image
			// and the tab is not switched.
			InfoWindow info = GetInfoWindow();
			// The visible tab is opened only for images that support a control image.
			if (info != null && info.IsiImage.SupportsControlImage)
			{
				SetInfoWindowTab(InfoWindow.InfoWindowTab.VisibleImage);
			}
		}

		/// <summary>
		/// Returns the open info window, creating and showing one first if none exists.
		/// </summary>
		private InfoWindow GetInfoWindow()
		{
			// The info window is created once and reused. Its Closed handler clears the field, so
			// the next request creates a new one.
			if (infoWindow == null)
			{
				// Create a new info window
				infoWindow = new InfoWindow();

				// Position it just below the current window
				infoWindow.IsiImage = IsiImage;
				// The window is placed one pixel below this form.
				infoWindow.Location = new Point(Left, Bottom + 1);
				// Sharing the MDI parent makes the info window a sibling child window of this
				// viewer.
				infoWindow.MdiParent = MdiParent;

				// Show the info window
				infoWindow.Text = DetermineTitle();
				infoWindow.Show();
				// This subscription is undone in infoWindow_Closed.
				infoWindow.Closed += new EventHandler(this.infoWindow_Closed);
			}
			return infoWindow;
		}

		private void SetInfoWindowTab(InfoWindow.InfoWindowTab tab)
		{
			InfoWindow info = GetInfoWindow();
			if (info != null) info.ActiveTab = tab;
		}

		private void infoWindow_Closed(object sender, System.EventArgs e) 
		{ 
			// The handler is removed before the field is cleared, so the closed window holds no
			// reference back to this form.
			infoWindow.Closed -= new EventHandler(this.infoWindow_Closed);
			infoWindow = null; 
		}

		/// <summary>
		/// The export menu item and the context menu item both end up here.
		/// </summary>
		private void fileExport_Click(object sender, System.EventArgs e)
		{
			Export();
		}

		/// <summary>
		/// The zoom handlers only set Zoom. The setter ignores a click on the mode that is already
		/// active.
		/// </summary>
		private void viewZoomManual_Click(object sender, System.EventArgs e)
		{
			Zoom = ZoomMode.ZoomManual;
		}

		private void viewZoomThumbnail_Click(object sender, System.EventArgs e)
		{
			Zoom = ZoomMode.ZoomThumbnail;
		}

		private void viewZoom25_Click(object sender, System.EventArgs e)
		{
			Zoom = ZoomMode.Zoom25;
		}

		private void viewZoom50_Click(object sender, System.EventArgs e)
		{
			Zoom = ZoomMode.Zoom50;
		}

		private void viewZoom100_Click(object sender, System.EventArgs e)
		{
			Zoom = ZoomMode.Zoom100;
		}

		private void viewZoom200_Click(object sender, System.EventArgs e)
		{
			Zoom = ZoomMode.Zoom200;
		}

		private void viewZoom400_Click(object sender, System.EventArgs e)
		{
			Zoom = ZoomMode.Zoom400;
		}

		/// <summary>
		/// Subscribed in the IsiImage setter. When the file's dirty state changes, the "*" marker
		/// is added to or removed from the title.
		/// </summary>
		private void file_DirtyChanged(object sender, System.EventArgs e)
		{
			SetTitle();
		}

		/// <summary>
		/// Saves with no logger, and reports any problem to the user.
		/// </summary>
		private void fileSave_Click(object sender, System.EventArgs e)
		{
			this.OnSave(null);
		}

		private void fileSaveAs_Click(object sender, System.EventArgs e)
		{
            this.OnSaveAs(null);
		}

		/// <summary>
		/// Property names are compared as plain strings. Changes to any other setting are ignored.
		/// </summary>
		private void Settings_PropertyChanged( object sender, System.ComponentModel.PropertyChangedEventArgs e )
		{
			if ( e.PropertyName == "TemperatureUnit" )
				SetTemperatureUnit();

			if ( e.PropertyName == "TemperatureDisplayPrecision" )
				SetTemperatureDisplayPrecision();
		}

		/// <summary>
		/// Applies the display precision setting and rebuilds the marker labels of the image and of
		/// each of its reference images.
		/// </summary>
		private void SetTemperatureDisplayPrecision()
		{
			// The shared Temperature.DisplayPrecision is set even when the image control is
			// already gone.
			Temperature.DisplayPrecision = Properties.Settings.Default.TemperatureDisplayPrecision;

			if ( imageCtrl == null )
				return;

            IMarkers markers = this.IsiImage as IMarkers;
            if (markers != null)
			{
				foreach ( Marker marker in markers.Markers )
					marker.SetLabelText();

				// Repaints the image so that the rebuilt marker labels show.
				imageCtrl.Invalidate();
			}

            IReferenceImagesContainer referenceImages = this.IsiImage as IReferenceImagesContainer;
            if (referenceImages != null)
            {
                foreach (IReferenceImage referenceImage in referenceImages.InfraredReferenceImages)
                {
                    // Empty slots in the reference image container are null and are skipped.
                    if (referenceImage != null)
                    {
                        IMarkers marker = referenceImage.IsiImage as IMarkers;

                        if (marker != null)
                        {
                            foreach (Marker mark in marker.Markers)
                                mark.SetLabelText();
                        }
                    }
                }
            }
		}

		/// <summary>
		/// Pushes the temperature unit to the image control, the movie host, the image's markers
		/// and the markers of each reference image.
		/// </summary>
		private void SetTemperatureUnit()
		{
			if ( imageCtrl == null )
				return;

			// Starts from the user setting. A palette that requires ultra-contrast replaces it
			// just below.
			TemperatureUnit temperatureUnit = Properties.Settings.Default.TemperatureUnit;

			//force ultracontrast mode if required
            IRadiometricPalette palette = this.IsiImage as IRadiometricPalette;
            // When the palette requires ultra-contrast, that unit replaces the user's setting.
            if (palette != null)
			{
				if (palette.UltraContrastRequired)
				{
					temperatureUnit = TemperatureUnit.UltraContrast;
				}
			}

			// The image control and the movie host get the same unit, so stills and movies display
			// temperatures the same way.
			imageCtrl.TemperatureUnit = temperatureUnit;
			if (movieHost != null) movieHost.DisplayTemperatureUnits = temperatureUnit;
            
            IMarkers markers = this.IsiImage as IMarkers;
            if ( markers != null )
			{
                markers.SetTemperatureUnit(temperatureUnit);
				imageCtrl.Invalidate();
			}

            IReferenceImagesContainer referenceImages = this.IsiImage as IReferenceImagesContainer;
            if ( referenceImages != null )
			{
                foreach (IReferenceImage referenceImage in referenceImages.InfraredReferenceImages)
				{
                    if (referenceImage != null) //a new blank container has null fields!
					{
                        // An exception from one reference image is caught, so the remaining
                        // reference images still get the new unit.
                        try
                        {
                            IMarkers marker = referenceImage.IsiImage as IMarkers;
                            if (marker != null)
                            {
                                marker.SetTemperatureUnit(temperatureUnit);
                            }
                        }
                        catch
						{
						}
					}
				}
			}
		}

		/// <summary>
		/// Uses the file's own icon. Without a file or a file icon, the current icon is kept.
		/// </summary>
		private void SelectIcon()
		{
			if ( this.File != null && this.File.DocumentIcon != null )
				this.Icon = this.File.DocumentIcon;
		}

		/// <summary>
		/// Title is the file name without extension, plus "*" while unsaved: "scan01.is2" with
		/// changes shows "scan01*".
		/// </summary>
		private void SetTitle()
		{
			string title = DetermineTitle();
			if ( this.File != null && this.File.Dirty )
				title += dirtyIndicator;

			this.Text = title;
		}

		/// <summary>
		/// Returns the bare file name, "scan01" for "scan01.is2". It returns an empty string when
		/// the image is not backed by a file.
		/// </summary>
		private string DetermineTitle()
		{
			string title = String.Empty;
			if ( this.File != null )
				title = Path.GetFileNameWithoutExtension(this.File.FileName);
			return title;
		}

		protected int PreferredUnscaledImageHeight
		{
			get
			{
				// With no image there is nothing to measure, so the base height is used.
				if (imageCtrl.IsiImage == null)
				{
					return unscaledImageHeightPx;
				}

				Size drawnSize = imageCtrl.IsiImage.DrawnSize;

				if (drawnSize.Height < drawnSize.Width)
				{
					return unscaledImageHeightPx;
				}
				else
				{
					// A landscape or square image keeps the 240 px base height. A portrait image
					// keeps the 240 px base width, so its height grows with the aspect: 240x320
					// gives 240 * 1.333 = 320.
					double aspect = (double)(drawnSize.Height) / (double)(drawnSize.Width);
					return (int)(unscaledImageHeightPx * aspect);
				}
			}
		}

		/// <summary>
		/// Sets the image control's target size for the given scale and resizes the form to match.
		/// The preferred height and the image aspect are multiplied, and the results are truncated
		/// to whole pixels.
		/// </summary>
		protected void ZoomTo(double zoom)
		{
			// Without an image there is no drawn size to scale, so the form size is left as it is.
			if (imageCtrl.IsiImage == null) return;

			Size drawnSize = imageCtrl.IsiImage.DrawnSize;
			// Width over height: 320x240 gives 1.333, and 240x320 gives 0.75.
			double imageAspect = (double) drawnSize.Width / (double) drawnSize.Height;

			int preferredScaledHeight = PreferredUnscaledImageHeight;

			// For example, a 320x240 image at 200% gives a height of 240 * 2 = 480 and a width of
			// 480 * 1.333 = 640. As a thumbnail (0.25) it gives 80x60.
			desiredImageCtrlSize = new Size(
				(int) (preferredScaledHeight * zoom * imageAspect), 
				(int) (preferredScaledHeight * zoom));

			// The form is resized straight away rather than on the next layout pass.
			CorrectFormSize();
		}

		// Resizes form so that ImageCtrl fills it exactly.
		private void CorrectFormSize()
		{
			// In manual zoom the user sizes the form, so the form is never resized here.
			if (!this.DesignMode && imageCtrl != null && Zoom != ZoomMode.ZoomManual)
			{
				// A thumbnail has no border (see OnNewZoom), so the form size equals the image
				// size.
				if (Zoom == ZoomMode.ZoomThumbnail)
                {
                    // Hide border completely new in 2443
                    this.Size = this.desiredImageCtrlSize;
                }
                else
                {
                    // The frame, 3D border and caption the form has now are added, so that the client
                    // area matches the image control exactly.
                    this.Size = desiredImageCtrlSize + (this.Size - this.ClientSize);
                }

                // The control is sized after the form. Any SizeChanged this raises comes back into
                // CorrectFormSize with the same target, so nothing changes further.
                imageCtrl.Size = desiredImageCtrlSize;
			}
		}

		/// <summary>
		/// When mniCheck is not one of the menu's items, every item ends up unchecked.
		/// </summary>
		protected void RadioCheckMenuItem(MenuItem menu, MenuItem mniCheck )
		{
			foreach (MenuItem menuItem in menu.MenuItems)
			{
				// Exactly one item under the menu ends up checked; all the others are cleared.
				menuItem.Checked = (menuItem == mniCheck);
			}
		}

        /// <summary>
        /// Returns the same issues SaveImage produced, after the user has been told about them.
        /// </summary>
        public ImageSaveIssues OnSave(IDebuggingLogger log)
        {
            ImageSaveIssues issues = this.SaveImage(log);

            // The user is told about any save issue, with the file name.
            FileUtilities.ReportIfSaveError(issues, this.File.FileName);

            return issues;
        }

        /// <summary>
        /// Saves the image's file in place and returns OK or the first problem found. It does not
        /// show any message itself.
        /// </summary>
        public ImageSaveIssues SaveImage(IDebuggingLogger log)
        {
            // Without a file, the result stays OperationFailed.
            ImageSaveIssues issues = ImageSaveIssues.OperationFailed;

            if (this.File != null)
            {
                // The target is checked before writing. Any result other than OK is returned
                // unchanged and nothing is saved.
                issues = FileUtilities.CheckForSaveIssues(this.File.FileName);
                if (issues == ImageSaveIssues.OK)
                {
                    try
                    {
                        string origFilename = this.File.FileName;
                        this.File.SaveFile(log, true);
                        // A save can change the file name, so the workspace references are updated
                        // to the new name.
                        if (!origFilename.Equals(this.File.FileName, StringComparison.InvariantCultureIgnoreCase))
                        {
                            Workspace.FindAndReplaceString(origFilename, this.File.FileName);
                        }
                    }
                    catch
                    {
                        issues = ImageSaveIssues.OperationFailed;
                    }
                }
            }

            return issues;
        }

        /// <summary>
        /// Asks for a new name, saves the file under it, re-keys the loader cache and updates the
        /// title.
        /// </summary>
        private void OnSaveAs(IDebuggingLogger log)
        {
            if (this.File != null)
            {
                string origFileName = this.File.FileName;
                // The dialog opens with the current full name already filled in.
                SaveFileDialog dlg = new SaveFileDialog();

                dlg.FileName = this.File.FileName;
                string saveExt = Path.GetExtension(this.File.FileName);
                // A .pgm file is offered as .is2.
                if (string.Compare(saveExt, ".pgm", true) == 0)
                {
                    saveExt = ".is2";
                }
                // The filter has the form description|pattern, and both parts are the extension:
                // ".is2" gives ".is2|*.is2". This limits the save to the current format.
                string saveFilter = saveExt + "|*" + saveExt;
                dlg.Filter = saveFilter;
                dlg.Title = LanguageLookup.GetString("MENU_ITEM_SAVE_AS");

                // Cancelling the dialog does nothing and reports nothing.
                if (dlg.ShowDialog() == DialogResult.OK)
                {
                    ImageSaveIssues issues = FileUtilities.CheckForSaveIssues(dlg.FileName);
                    if (issues == ImageSaveIssues.OK)
                    {
                        try
                        {
                            this.File.SaveFileAs(dlg.FileName, log, true);

                            //we need to force a SaveAll if this is a new file name
                            if (File.FileName != dlg.FileName)
                            {
                                Workspace.Dirty = true;
                            }

                            // The loader cache is re-keyed from the old name to the new one.
                            ImageLoader.Cache.Rename(origFileName, dlg.FileName, this.File);
                            // The title now shows the new file name.
                            SetTitle();
                        }
                        catch
                        {
                            issues = ImageSaveIssues.OperationFailed;
                        }
                    }

                    // Runs whether the check or the save failed. The user sees the name they
                    // chose.
                    FileUtilities.ReportIfSaveError(issues, dlg.FileName);
                }
            }
        }

		/// <summary>
		/// Clears the info, graph, data and visible check marks in both the context menu and the
		/// main menu.
		/// </summary>
		private void UncheckViewMnis()
		{
			viewInfoContextMenuItem.Checked = false;
			viewGraphContextMenuItem.Checked = false;
			viewDataContextMenuItem.Checked = false;
			viewVisibleContextMenuItem.Checked = false;
			viewInfoMenuItem.Checked = false;
			viewGraphMenuItem.Checked = false;
			viewDataMenuItem.Checked = false;
			viewVisibleMenuItem.Checked = false;
		}

		/// <summary>
		/// Brings the menus, title, icon, units and display control into line with the current
		/// image. With no image it does nothing, so the previous menu state stays.
		/// </summary>
		private void OnNewImage()
		{
            if (IsiImage != null)
            {
                // Zoom is applied first so the form is sized for the new image before anything is
                // drawn.
                OnNewZoom();

                SetTitle();
                SelectIcon();

                // The zoom submenu in the main menu is labeled with the image's name.
                viewZoomActiveImageMenuItem.Text = DetermineTitle();

                // Each view item is enabled only when the image implements the matching interface
                // and also reports data available.
                if (!(this.IsiImage is IImageInfo))
                {
                    viewInfoContextMenuItem.Enabled = false;
                    viewInfoMenuItem.Enabled = false;
                }
                else
                {
                    viewInfoContextMenuItem.Enabled = IsiImage.ImageInfoAvailable;
                    viewInfoMenuItem.Enabled = IsiImage.ImageInfoAvailable;
                }

                if (!(this.IsiImage is IHistogram))
                {
                    viewGraphContextMenuItem.Enabled = false;
                    viewGraphMenuItem.Enabled = false;
                }
                else
                {
                    viewGraphContextMenuItem.Enabled = IsiImage.GraphAvailable;
                    viewGraphMenuItem.Enabled = IsiImage.GraphAvailable;
                }


                if (!(this.IsiImage is IMarkers))
                {
                    viewDataContextMenuItem.Enabled = false;
                    viewDataMenuItem.Enabled = false;
                }
                else
                {
                    viewDataContextMenuItem.Enabled = IsiImage.DataAvailable;
                    viewDataMenuItem.Enabled = IsiImage.DataAvailable;
                }

                // The visible-image item depends on control-image support rather than on an
                // interface check, and then on photo notes being available.
                if (IsiImage.SupportsControlImage)
                {
                    viewVisibleContextMenuItem.Enabled = IsiImage.PhotoNotesAvailable;
                    viewVisibleMenuItem.Enabled = IsiImage.PhotoNotesAvailable;
                }
                else
                {
                    viewVisibleContextMenuItem.Enabled = false;
                    viewVisibleMenuItem.Enabled = false;
                }


                // Copy, edit and export follow the image's own flags. The export item can be
                // changed again later through FileExportEnabled.
                editCopyContextMenuItem.Enabled = IsiImage.Copyable;
                editCopyMenuItem.Enabled = IsiImage.Copyable;

                editImageContextMenuItem.Enabled = IsiImage.Editable;
                editImageMenuItem.Enabled = IsiImage.Editable;

                // Both export items follow the same flag.
                exportImageContextMenuItem.Enabled = IsiImage.Exportable;
                fileExportMenuItem.Enabled = IsiImage.Exportable;

                // These run after the new image is attached, because both read this.IsiImage.
                SetTemperatureUnit();
                SetTemperatureDisplayPrecision();

                // An image with a loadable object is routed by that object's type. One without is
                // routed by the image's own type.
                if (IsiImage.LoadableObject == null)
                {
                    // An image with no loadable object is shown by the movie control if it is
                    // video, or by the image control if it is visual.
                    if (IsiImage.ImageType == ImageTypes.IR_VIDEO)
                    {
                        if (movieHost != null) movieHost.ShowVideo(this.IsiImage as IRMovie);
                        this.imageCtrl.Visible = false;
                    }
                    else if (IsiImage.ImageType == ImageTypes.VISIBLE_LIGHT_IMAGE)
                    {
                        imageCtrl.Invalidate();
                        if (movieHost != null) movieHost.Hide();
                        this.imageCtrl.Visible = true;
                    }
                }
                else
                {
                    // Every loadable type except IR_MOVIE is drawn by the image control; movies go
                    // to the hosted WPF movie control.
                    if (IsiImage.LoadableObject.ImageType != ImageTypes.IRMovie)
                    {
                        imageCtrl.Invalidate();
                        if (movieHost != null) movieHost.Hide();
                        this.imageCtrl.Visible = true;
                    }
                    else
                    {
                        if (movieHost != null) movieHost.ShowMovie(IsiImage);
                        this.imageCtrl.Visible = false;
                    }
                }
            }

		}

		/// <summary>
		/// Applies the current Zoom. The first switch sets the border and size, and the second
		/// moves the radio check in both zoom menus.
		/// </summary>
		private void OnNewZoom()
		{
            
            switch (Zoom)
			{
				// No ZoomTo here, so the form keeps its current size and the user resizes it
				// freely.
				case ZoomMode.ZoomManual: this.FormBorderStyle = FormBorderStyle.Sizable; 
					break;

				case ZoomMode.Zoom25: 
				case ZoomMode.Zoom50:
				case ZoomMode.Zoom100:
				case ZoomMode.Zoom200:
				case ZoomMode.Zoom400: 
					this.FormBorderStyle = FormBorderStyle.Fixed3D;
					// The enum values equal the percentages, so dividing by 100 gives the scale
					// factor: Zoom200 gives 2.0.
					ZoomTo((int) Zoom / 100.0); 
					break;

				case ZoomMode.ZoomThumbnail: 
					// This must agree with CorrectFormSize, which adds no border sizes for a
					// thumbnail.
					this.FormBorderStyle = FormBorderStyle.None; // Hide border at scale new in 2443
					ZoomTo(ImageViewerForm.thumbnailSize); 
					break;
            }

			// Both the main-menu zoom submenu and the context zoom submenu are checked, so the two
			// always show the same mode.
			switch (Zoom)
			{
				case ZoomMode.ZoomManual:
					RadioCheckMenuItem(viewZoomActiveImageMenuItem, viewZoomManualMenuItem);
					RadioCheckMenuItem(viewZoomContextMenuItem, viewZoomManualContextMenuItem);
					break;

				case ZoomMode.ZoomThumbnail:
					RadioCheckMenuItem(viewZoomActiveImageMenuItem, viewZoomThumbnailMenuItem);
					RadioCheckMenuItem(viewZoomContextMenuItem, viewZoomThumbnailContextMenuItem);
					break;

				case ZoomMode.Zoom25:
					RadioCheckMenuItem(viewZoomActiveImageMenuItem, viewZoom25MenuItem);
					RadioCheckMenuItem(viewZoomContextMenuItem, viewZoom25ContextMenuItem);
					break;

				case ZoomMode.Zoom50:
					RadioCheckMenuItem(viewZoomActiveImageMenuItem, viewZoom50MenuItem);
					RadioCheckMenuItem(viewZoomContextMenuItem, viewZoom50ContextMenuItem);
					break;

				case ZoomMode.Zoom100:
					RadioCheckMenuItem(viewZoomActiveImageMenuItem, viewZoom100MenuItem);
					RadioCheckMenuItem(viewZoomContextMenuItem, viewZoom100ContextMenuItem);
					break;

				case ZoomMode.Zoom200:
					RadioCheckMenuItem(viewZoomActiveImageMenuItem, viewZoom200MenuItem);
					RadioCheckMenuItem(viewZoomContextMenuItem, viewZoom200ContextMenuItem);
					break;

				case ZoomMode.Zoom400:
					RadioCheckMenuItem(viewZoomActiveImageMenuItem, viewZoom400MenuItem);
					RadioCheckMenuItem(viewZoomContextMenuItem, viewZoom400ContextMenuItem);
					break;
			}

			// A zoom change is part of the saved layout.
			Workspace.Dirty = true;
		}

		/// <summary>
		/// Every handler here uses the same shared WorkspaceManager.Workspace instance.
		/// </summary>
		private WorkspaceManager Workspace
		{
			get { return WorkspaceManager.Workspace; }
		}

		/// <summary>
		/// The image shown by this form, stored in the image control.
		/// </summary>
		public IsiImage IsiImage
		{
            // Returns null after Dispose, because imageCtrl is then null.
            get { return (this.imageCtrl != null ? this.imageCtrl.IsiImage : null); }

            // File is derived from the current image, so the handler must be removed before the
            // image is swapped and added after. This way only the new file's DirtyChanged reaches
            // this form.
            set
			{
				// HACK: This fixes an annoying bug that causes a Close Window confirmation
				// message to be invoked even if nothing has changed. Just ignore the DirtyChanged
				// event from the old image (which could be the new one).
				if (this.File != null) this.File.DirtyChanged -= new EventHandler(this.file_DirtyChanged);

				// Storing the image in the control must come before OnNewImage, which reads it
				// back through this property.
				this.imageCtrl.IsiImage = value;
				this.OnNewImage();

				// More of above
				if (this.File != null) this.File.DirtyChanged += new EventHandler(this.file_DirtyChanged);
			}
		}

        /// <summary>
        /// Only the main File menu's Export item is affected; the context menu's Export item keeps
        /// its own state.
        /// </summary>
        public bool FileExportEnabled
        {
            get { return this.fileExportMenuItem.Enabled; }
            set { this.fileExportMenuItem.Enabled = value; }
        }

        /// <summary>
        /// The current image seen as a file. It is null when there is no image or the image is not
        /// backed by a file.
        /// </summary>
        private IIsiImageFile File
        {
            get
            {
                IIsiImageFile file = null;
                if (IsiImage != null)
                    file = IsiImage as IIsiImageFile;

                return file;
            }
		}

		/// <summary>
		/// Current zoom mode. Setting a new value resizes the form and updates the menus through
		/// OnNewZoom.
		/// </summary>
		public ZoomMode Zoom
		{
			get { return zoomMode; }

			set
			{
				// Setting the same mode again does nothing, so the form is not resized or the
				// workspace marked dirty. The field starts at 0, which is ZoomManual.
				if (zoomMode != value)
				{
					zoomMode = value;
					OnNewZoom();
				}
			}
		}
		/// <summary>
		/// Movies are exported by the movie host, using the file name and movie object. All other
		/// image types go through ImageExportManager, which prompts the user.
		/// </summary>
		public void Export()
		{
            if (this.IsiImage.ImageType == ImageTypes.IRMovie)
            {
                IRMovieObject movie = this.IsiImage.LoadableObject as IRMovieObject;
                IIsiImageFile ir = this.IsiImage as IIsiImageFile;

                // If any of the three is missing, nothing is exported and no message is shown.
                if (ir != null && movie != null && movieHost != null)
                {
                    movieHost.Export(ir.FileName, movie);
                }
            }
            else
            {
                ImageExportManager.PromptAndExport(this.IsiImage);
            }
		}

        /// <summary>
        /// A plain drop merges the dropped annotations and replaces nothing.
        /// </summary>
        public void imageCtrl_DragDrop(object sender, DragEventArgs e)
        {
            imageCtrl_DragDrop2(false, sender, e);
        }

        /// <summary>
        /// Adds a dragged annotation category or item to the image. Images that do not implement
        /// IAnnotationsContainer ignore the drop.
        /// </summary>
        public void imageCtrl_DragDrop2(bool replaceAnnotations, object sender, DragEventArgs e)
        {

            // We can receive either an AnnotationItem or an AnnotationCategory, but not both at once.
            if (this.imageCtrl.IsiImage is IAnnotationsContainer)
            {
                // A format the drag does not carry reads as null, so at least one of these two
                // stays null.
                AnnotationCategory targetCategory = (AnnotationCategory)e.Data.GetData("AnnotationCategory");
                AnnotationItem targetItem = (AnnotationItem)e.Data.GetData("AnnotationItem");

                // For a null category FindCategory returns -1.
                PlaceAnnotationData(replaceAnnotations, targetCategory, targetItem, FindCategory((targetCategory)));
            }
        }

        /// <summary>
        /// The form-level drag handlers forward to the image control's handlers, so dropping on the
        /// form border behaves the same as dropping on the image.
        /// </summary>
        private void ImageViewerForm_DragDrop(object sender, DragEventArgs e)
		{
			imageCtrl_DragDrop(sender, e);
		}

        private void ImageViewerForm_DragEnter(object sender, DragEventArgs e)
        {
            imageCtrl_DragEnter(sender, e);
        }
        /// <summary>
        /// Enter and over both ask GetDragDropEffect, so the cursor matches what the drop would do.
        /// </summary>
        private void imageCtrl_DragEnter(object sender, DragEventArgs e)
        {
            e.Effect = GetDragDropEffect(e);
        }

        /// <summary>
        /// Always continues; this side never cancels or completes the drag.
        /// </summary>
        private void imageCtrl_QueryContinueDrag(object sender, QueryContinueDragEventArgs e)
        {
            e.Action = DragAction.Continue;
        }
		private void ImageViewerForm_QueryContinueDrag(object sender, QueryContinueDragEventArgs e)
		{
			imageCtrl_QueryContinueDrag(sender, e);
		}
		private void ImageViewerForm_DragOver(object sender, DragEventArgs e)
		{
			imageCtrl_DragOver(sender, e);
		}
		private void imageCtrl_DragOver(object sender, DragEventArgs e)
		{
			e.Effect = GetDragDropEffect(e);
		}

		/// <summary>
		/// Chooses the drop effect. Copy is preferred, and Ctrl changes it to Move: Copy|Move
		/// without Ctrl gives Copy, with Ctrl gives Move, and Move alone gives Move.
		/// </summary>
		private DragDropEffects GetDragDropEffect(DragEventArgs e)
		{
			// None is returned when the source allows neither Copy nor Move, or when reading the
			// event data throws.
			DragDropEffects effect = DragDropEffects.None;
			try
			{
				// Remembered first because the Ctrl rule below only applies when Move is allowed.
				bool allowMove = (e.AllowedEffect & DragDropEffects.Move) != 0;
				
				// first fall back to Copy if that is supported
				if ((e.AllowedEffect & DragDropEffects.Copy) != 0)
				{
					effect = DragDropEffects.Copy;
				}
				else if (allowMove)
				{
					// at least Move is allowed, so use that
					effect = DragDropEffects.Move;
				}
				// Bit value 4 of KeyState is the Ctrl key. With Ctrl held it forces Move, but only
				// when the source allows Move.
				if ((e.KeyState & 4) != 0 & allowMove)
				{
					// ctrl-key means Move
					effect = DragDropEffects.Move;
				}
			}
			catch(Exception)
			{
			}
			return effect;
		}


		/// <summary>
		/// Pastes annotations from the clipboard. A full annotations XML string is used before a
		/// single category or item.
		/// </summary>
		public void PasteAll(bool replaceAnnotations)
		{
			AnnotationCategory category = new AnnotationCategory();
			AnnotationItem item = new AnnotationItem();

            // Mono: an empty clipboard gives no data object, and the merged Edit menu keeps this item enabled
            if (!Clipboard.ContainsData("TreeHandle"))
                return;
            // The clipboard object is cast to DataObject to read the named formats.
            DataObject dtoc = (DataObject)Clipboard.GetDataObject();

            // The "Annotations" format holds XML text that PlaceAllAnnotations parses.
            if (dtoc.GetDataPresent("Annotations"))
            {
                string annotations = (string)dtoc.GetData("Annotations");
                this.PlaceAllAnnotations(annotations, replaceAnnotations);
            }
            else
            {
                // We can get either an AnnotationItem or an AnnotationCategory, but not both at once.
                category = dtoc.GetData("AnnotationCategory") as AnnotationCategory;
                item = dtoc.GetData("AnnotationItem") as AnnotationItem;

                PlaceAnnotationData(replaceAnnotations, category, item, FindCategory(category));
            }
		}

        /// <summary>
        /// Parses annotation XML and places each category. When replaceAll is true, all existing
        /// categories are cleared first.
        /// </summary>
        private void PlaceAllAnnotations(string xd, bool replaceAll )
        {
            IAnnotationsContainer annCont = this.imageCtrl.IsiImage as IAnnotationsContainer;
            if (annCont == null)
            {
                return;
            }
            
            // Existing categories are cleared before the pasted XML is read.
            if (replaceAll)
            {
                annCont.Annotations.Categories.Clear();
            }

            XmlDocument docx = new XmlDocument();
            // Malformed XML throws here, before any category has been placed. Categories that were
            // cleared above stay cleared.
            docx.LoadXml(xd);

            // Only anncat children of an annotations root are read. Each one is merged by name,
            // never replacing the other categories.
            string catNode = "/annotations/anncat";
            
            // Only direct anncat children of an annotations root are selected; other root names
            // give an empty list.
            XmlNodeList nodeCats = docx.SelectNodes(catNode);
                
            foreach (XmlNode nodex in nodeCats)
            {
                AnnotationCategory acat = new AnnotationCategory();
                acat.FromXmlNode(nodex);

                // Each category is placed with replace set to false. Any replacing was already
                // done by the clear above.
                PlaceAnnotationData(false, acat, null, FindCategory(acat));

            }
        }

		/// <summary>
		/// Pastes a category or an item into the image's annotations. New categories are appended,
		/// "many" categories merge their items, other categories replace the one with the same
		/// name, and an item joins its category.
		/// </summary>
		private void PlaceAnnotationData(bool replaceAnnotations, AnnotationCategory catPaste, AnnotationItem annPaste, int nodeDropTarget)
		{
            IAnnotationsContainer annotationsContainer = this.imageCtrl.IsiImage as IAnnotationsContainer;
            if (annotationsContainer == null)
            {
                return;
            }

			// A null item means a whole category is being pasted. When both are null, only the
			// icon refresh at the end runs.
			if (annPaste == null)
			{
				if (catPaste != null)
				{
					// -1 means no category of that name exists yet, so a copy is appended.
					if (nodeDropTarget == -1)
					{
						// A clone is stored, so later changes to the pasted object do not reach
						// the image.
						annotationsContainer.Annotations.Categories.Add(catPaste.Clone);
                    }
                    else if (catPaste != null)
                    {
                        // A "many" category merges its items into the existing category of the
                        // same name.
                        if (catPaste.CategoryType == "many")
                        {
							foreach (AnnotationItem ann in catPaste.AnnotationItems)
							{
                                // The existing category is looked up by name, and each item is
                                // cloned before it is added.
                                annotationsContainer.Annotations[catPaste.Name].AnnotationItems.Add(ann.Clone);
							}
                            annotationsContainer.Annotations[catPaste.Name].CategoryType = "many";
						}
						else
						{
							// A category found at index 2 is removed and the clone is inserted at
							// 2, so the category order stays the same.
							int copyIndex = 0;
							copyIndex = nodeDropTarget;

                            annotationsContainer.Annotations.Categories.RemoveAt(copyIndex);

							if (copyIndex >= 0)
							{
                                annotationsContainer.Annotations.Categories.Insert(copyIndex, catPaste.Clone);
							}
						}
					}
				}
			}
			else if (annPaste != null) 
			{
				AnnotationCategory tagret = new AnnotationCategory();
				tagret = catPaste;
				
				if (tagret != null)
				{
					// The drop target is looked up again from the category's name, overriding the
					// index passed in.
					nodeDropTarget = FindCategory(tagret);
					
					// When no category of that name exists, the item goes into a new empty copy of
					// its category.
					if (nodeDropTarget == -1)
					{
                        // A shallow copy creates an empty category first, so that the cloned item
                        // can then be added by name.
                        annotationsContainer.Annotations.Categories.Add(catPaste.CloneShallow);
                        annotationsContainer.Annotations[catPaste.Name].AnnotationItems.Add(annPaste.Clone);
					}

					// Annotation change: 2008-09-01
					// Add large-sized annotation to small-sized annotation
					if (nodeDropTarget != -1)
					{
                        annotationsContainer.Annotations[catPaste.Name].AnnotationItems.Add(annPaste.Clone);
					}
				}
			}
			// The icon is read again from the file after every paste attempt.
			SelectIcon();
		}

		/// <summary>
		/// Returns the index of the first category whose name equals the given one, or -1 when
		/// there is none, no container or a null category.
		/// </summary>
		private int FindCategory(AnnotationCategory catDragged)
		{
            IAnnotationsContainer annotationsContainer = this.imageCtrl.IsiImage as IAnnotationsContainer;
            if (annotationsContainer == null || catDragged == null)
            {
                return -1;
            }

            // Categories are matched by name only, and the first match wins.
            for (int i=0; i<annotationsContainer.Annotations.Categories.Count; i++)
            {
                if (annotationsContainer.Annotations.Categories.Item(i).Name == catDragged.Name)
                {
                    return i;
                }
            }
			return -1;
		}

		/// <summary>
		/// Enables both paste items only when the clipboard holds a "TreeHandle" entry and the
		/// image can take annotations.
		/// </summary>
		public void UpdateMenus()
		{
            // Debug.Assert is compiled only into debug builds.
            Debug.Assert(Clipboard.GetDataObject() != null);

            // Annotation Copy and Paste Menu Items
            bool itemCopied = Clipboard.ContainsData("TreeHandle");

            ImageTypes imgType = this.imageCtrl.IsiImage.ImageType;
            // Only IR images, IR overlay images and IR movies accept pasted annotations.
            bool isValidImageType = imgType == ImageTypes.IRImage || imgType == ImageTypes.IR_OVERLAY_IMAGE || imgType == ImageTypes.IRMovie;
            bool hasAnnotations = isValidImageType;

            this.editPasteAnnotationsMenuItem.Enabled = (isValidImageType && itemCopied);
			pasteAnnotationsContextMenuItem.Enabled = (hasAnnotations && itemCopied);
		}

		/// <summary>
		/// Both paste handlers merge; neither replaces the existing annotations.
		/// </summary>
		private void PasteAnnotationsContext_Click(object sender, System.EventArgs e)
		{
			PasteAll(false);
		}

		private void PasteAnnotations_Click(object sender, System.EventArgs e)
		{
			PasteAll(false);
		}

        /// <summary>
        /// Opens the editor for radiometric images; other images only get a message. Movies and
        /// videos from the two listed camera families go to EditInAnalysisWindow instead.
        /// </summary>
        public void EditImage()
        {
            //NOTE: Test to see if the system has enough available memory to open this file
            MainForm mf = this.MdiParent as MainForm;

            // The memory check runs before any editor opens; if it fails, nothing is edited.
            MainForm.CurrentFile = (this.IsiImage as IIsiImageFile).FileName;
            if (mf != null)
            {
                if (!mf.IsEnoughMemoryAvailableToOpenImage((this.IsiImage as IIsiImageFile).FileName))
                {
                    return;
                }
            }

			// Images without radiometric data cannot be edited; the user is told so in the else
			// branch.
			if (Selmetra.Thermography.SmartView.Components.IsiImage.IsRadiometric(this.IsiImage))
			{
				Cursor OldCursor = Cursor;
				// The old cursor is put back on both exits below.
				Cursor = Cursors.WaitCursor;

				this.imageCtrl.TurnOffToolTip();
                if (this.imageCtrl.IsiImage.ImageType == ImageTypes.IRMovie || this.imageCtrl.IsiImage.ImageType == ImageTypes.IR_VIDEO)
				{
					// Playback is paused before the editor opens.
					movieHost.Pause();
				}
                // Without camera info the family stays unrecognized, so the image goes to
                // ImageEditorForm.
                IR_CAMERA_FAMILY cameraFamily = IR_CAMERA_FAMILY.TI_UNRECOGNIZED;
                IRImageCommonAttributes irImage = imageCtrl.IsiImage.LoadableObject as IRImageCommonAttributes;
                if (irImage != null && irImage.CameraInfo != null)
                {
                    cameraFamily = irImage.CameraInfo.IRCameraFamily;
                }

                // Only movies and videos from these camera families open the WPF analysis window.
                // Every other radiometric image uses ImageEditorForm.
                if (cameraFamily == IR_CAMERA_FAMILY.SelmetraRSeries || cameraFamily == IR_CAMERA_FAMILY.SelmetraTSeries)
                {
                    if (this.imageCtrl.IsiImage.ImageType == ImageTypes.IRMovie || this.imageCtrl.IsiImage.ImageType == ImageTypes.IR_VIDEO)
                    {
                        EditInAnalysisWindow(mf);

                        System.GC.Collect(0);
                        this.Cursor = OldCursor;
                        return;
                    }
                }

                // The using block disposes the editor after the modal dialog closes.
                using (ImageEditorForm editor = new ImageEditorForm())
                {
                    editor.ApplicationMainForm = this.MdiParent;

                    // The editor works on a clone. Changes reach this form only through
                    // ApplyChanges.
                    Components.IsiImage newImage = this.IsiImage.Clone;

                    editor.IsiImage = newImage;

                    // ApplyChanges can fire while the dialog is still open, and each time it
                    // replaces this form's image.
                    editor.ApplyChanges += new EventHandler(editor_ApplyChanges);

                    // Negative coordinates are raised to 0, so the editor's top-left corner stays
                    // at non-negative coordinates.
                    editor.Location = new Point(Math.Max(editor.Location.X, 0), Math.Max(editor.Location.Y, 0));
                    editor.ShowDialog();

                    if ((editor != null) &&
                        (editor.IsiImage != null) &&
                        (editor.IsiImage.LoadableObject != null) &&
                        (editor.IsiImage.LoadableObject.File != null))
                    {
                        IRFileExObject ir = editor.IsiImage.LoadableObject.File as IRFileExObject;
                        if (ir != null)
                        {
                            // The editor's reader is closed so the file is not held open after the
                            // dialog.
                            ir.CloseIS3Reader();
                        }
                    }

                    // The editor's image is detached before the editor is disposed.
                    editor.IsiImage = null;
                }

                this.SelectIcon();
                Cursor = OldCursor;
            }
            else 
			{
				MessageBox.Show(LanguageLookup.GetString("MESSAGE_THIS_IMAGE_HAS_NO_RADIOMETRIC_DATA"), Application.ProductName);
			}
		}

		/// <summary>
		/// Replaces this form's image with a copy of the editor's current image, and updates the
		/// info window and the parent's cache.
		/// </summary>
		private void editor_ApplyChanges(object sender, EventArgs e)
		{
            Cursor OldCursor = Cursor.Current;
            // Cursor.Current changes the cursor straight away, during this handler's work.
            Cursor.Current = Cursors.WaitCursor;
			ImageEditorForm editor = sender as ImageEditorForm;

			// Other senders are ignored apart from restoring the cursor.
			if (editor != null)
			{
				if ((this.IsiImage != null) && (this.IsiImage.LoadableObject != null)) //stop from caching the old image before changes kick in
				{
					IRImage_Implementation irImage = this.IsiImage.LoadableObject as IRImage_Implementation;
					if (irImage != null) //make sure we have no file handle open with the native DLL
					{
						irImage.CloseIS3Reader();
					}
				}

				// The old image is detached first. With a null image, OnNewImage does nothing, and
				// the clone then triggers a single full refresh.
				this.IsiImage = null;

                // Another clone, so later edits in the open editor do not change the image shown
                // here until the next apply.
                this.IsiImage = editor.IsiImage.Clone;
                if (infoWindow != null)
                {
                    infoWindow.IsiImage = IsiImage;
                }

                // The parent's cache receives the new image, so reopening the file shows the
                // edited version.
                IImageCaching imageCaching = MdiParent as IImageCaching;
                // Parents that do not implement IImageCaching are skipped.
                if (imageCaching != null)
				{
					imageCaching.UpdateImageCache(IsiImage);
				}
                GC.Collect(0);
            }
            Cursor.Current = OldCursor;
		}

		/// <summary>
		/// Puts the image on the clipboard. For videos and movies the movie host supplies a frame
		/// or a fused image.
		/// </summary>
		public void CopyImage()
		{
			if (IsiImage.ImageType == ImageTypes.IR_VIDEO)
			{
				if (movieHost != null)
				{
                    // A video copies the frame that the movie host extracts.
                    Clipboard.SetDataObject(movieHost.ExtractFrame());
                }
			}
			else if (IsiImage.ImageType == ImageTypes.IRMovie)
			{
                if (movieHost != null)
                {
                    Clipboard.SetDataObject(movieHost.GetFusedImageForMovie());
                }
			}
			
			// The composite bitmap is always rendered at 640x480.
			Clipboard.SetDataObject(IsiImage.GetCompositeBitmap(new Size(640, 480)));
        }

        /// <summary>
        /// Closing runs ImageViewerForm_Closed, which detaches the image and closes the info
        /// window.
        /// </summary>
        private void fileCloseImageMenuItem_Click(object sender, System.EventArgs e)
        {
            this.Close();
        }

        /// <summary>
        /// Refreshes the paste items, then raises EditMenuPopup with the parent's merged Edit menu
        /// item.
        /// </summary>
        private void editMenu_Popup(object sender, System.EventArgs e)
        {
            this.UpdateMenus();

            if (this.EditMenuPopup != null)
            {
                // The event is raised with the merged menu item whose text matches, not with this
                // form's own item.
                foreach (MenuItem menuItem in this.MergedMenu.MenuItems)
                {
                    // Merged menus hold separate items, so the match is made by text, and the
                    // first item with the same text is used.
                    if (menuItem.Text == (sender as MenuItem).Text)
                    {
                        this.EditMenuPopup(menuItem, e);
                        break;
                    }
                }
            }
        }

        /// <summary>
        /// Keeps the form's shape in step with the image after a rotation.
        /// </summary>
        private void imageCtrl_OnImageRotated(object sender, EventArgs e)
        {
            float angle = imageCtrl.IsiImage.Angle;
            // A quarter turn swaps the form's width and height. 0 and 180 degrees keep the form
            // size.
            if (90 == angle || 270 == angle)
            {
                // The outer size is swapped, frame included: 400x300 becomes 300x400.
                Size = new Size(Height, Width);
            }
        }

        private void imageCtrl_Resize(object sender, EventArgs e)
        {
        }

        private void imageCtrl_ClientSizeChanged(object sender, EventArgs e)
        {
        }

       
        /// <summary>
        /// When the form has focus the whole MDI parent is repainted. Otherwise only this form is.
        /// </summary>
        private void ImageViewerForm_LocationChanged(object sender, EventArgs e)
        {
            // ContainsFocus is also true when a child control of this form has focus.
            if (this.ContainsFocus)
            {
                if (this.MdiParent != null)
                    this.MdiParent.Refresh();
            }
            else
                this.Refresh();
        }

    }



    
}
