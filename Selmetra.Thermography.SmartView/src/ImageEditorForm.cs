/*
 * Lets the user view and edit one thermal still image or IR movie in a dialog. Assigning IsiImage
 * casts the image to each capability interface it may implement (markers, palettes, fusion,
 * annotations, reference images, image info) and hands each result to its child control; an
 * interface the image lacks arrives as null. For IR movies a hosted movie player shows the video.
 * While it is paused, updateIRImageforMovie fuses the IR overlay of the displayed frame with the
 * visible frame and installs the result as the image control's main image. Layout is recomputed
 * from many size and visibility events through imagePanels_SizeChanged and
 * ResizeAndRotateVisibleLightPictureBox. OK and Apply raise ApplyChanges so the caller can store
 * the edits.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Diagnostics.CodeAnalysis;
using System.Drawing;
using System.IO;
using System.Text;
using System.Windows.Forms;
using System.Windows.Forms.Integration;
using System.Xml;

using Selmetra.Thermography.IRAccess;
using Selmetra.Thermography.IRAccess.Language;
using Selmetra.Thermography.SmartView.Components;
using Selmetra.Thermography.SmartView.Interfaces.CameraTypes;
using Selmetra.Thermography.SmartView.MovieControlLibrary;
using Selmetra.Thermography.SmartView.OpenAccessPlugIn;
using Selmetra.Thermography.SmartView.Properties;

using System.Windows.Media.Media3D;
using Selmetra.Thermography.Utils;

namespace Selmetra.Thermography.SmartView
{
	/// <summary>
	/// Summary description for ImageEditorForm.
	/// </summary>
	public partial class ImageEditorForm : Form
	{
		/// <summary>
		/// Image-info view of the current image, set by the IsiImage setter.
		/// SeverityValueComboBox_SelectedIndexChanged writes severity through it; when the image
		/// does not implement IImageInfo this is null and severity changes are dropped.
		/// </summary>
		Selmetra.Thermography.SmartView.Components.IImageInfo _objImageInfo = null;

		/// <summary>
		/// List bound to the severity combo, with "None" as its first entry from
		/// PopulateSeverityComboBox. It stays null when the severity setting is empty, and the
		/// IsiImage setter then skips all severity handling. It is built once in the constructor
		/// and kept across images, so a value inserted for one image stays listed for later ones.
		/// </summary>
		List<string> _lstSeverityInfo = null;

		/// <summary>
		/// Passed as the topic argument to PDFHelp.ShowHelp when the Help button is clicked.
		/// </summary>
		private const string helpTopic = "4 ";
		private AlphaCtrl alphaCtrl;
		private ImageAnalysisCtrl analysisCtrl;
		private TabPage analysisTab;
		private AnnotationsCtrl annotationsCtrl;
		private TabPage annotationsTab;
		private Button applyButton;
		private AudioAnnotationControl audioAnnotationControl;
		private AudioAnnotationControl audioAnnotationControlOnAnnotationsTab;
		private AudioAnnotationControl audioAnnotationControlOnCommentsPage;
		private TabPage audioAnnotationsTab;
		private Button buttonRotateCcw;
		private Button buttonRotateCw;
		private Panel buttonsPanel;
		private Button cancelButton;
		private TabPage commentsTab;
		private ContextMenu contextMenu;
		private MenuItem copyMenuItem;
		private Panel editorsPanel;
		private TabControl editorsTabCtrl;
		private FormConfigurationHelper formConfig;
		private CheckBox fullFrameCheckBox;
		private IFusion fusion;
		private ProfileCtrl graphProfileCtrl;
		private TabPage graphTab;
		private Button helpButton;
		private TabPage histogramTab;
		private PictureBox horizontalDividerPictureBox;
		private IsiImage image;
		private ImageCommentsCtrl imageCommentsCtrl;
		private ImageHeaderCtrl imageHeaderCtrl;
		private ImageInfoCtrl imageInfoCtrl;
		private TabPage imageInfoTab;
		/// <summary>
		/// True while the constructor or OnNewFusion sets controls in code.
		/// pictureInPictureCheckBox_CheckedChanged checks it so that syncing the checkbox from the
		/// fusion does not push a display mode back into that same fusion.
		/// </summary>
		private bool initializing;

		private MarkerDataCtrl markersDataCtrl;
		private TabPage markersDataTab;
		private Components.IMarkers markersInterface;

		private MarkersToolbarCtrl markersToolbarCtrl;
		/// <summary>
		/// Backing field for MovieFrameIndex, which normalizes values before storing them here.
		/// </summary>
		private int movieFrameIndex;
		private Button okButton;
		private ParallaxAdjustmentCtrl parallaxAdjustmentCtrl;
		private CheckBox pictureInPictureCheckBox;
		private ComboBox SeverityValueComboBox;
		private Label SeverityLabel;

		private ReferenceImagesCtrl referenceImagesCtrl;
		private TabPage referenceImagesTab;
		private SplitContainer splitContainer;
		private TabControl viewsTabCtrl;
		private TabPage visibleImageTab;
		private Panel panelFusionSlider;
		private Panel panelMarkerRotateParallax;
		private Panel panelImageVideoPalette;
		private Panel panelImageMoviePalette;
		private IsiImageCtrl imageCtrl;

		private ToolTip toolTip1;
		private System.ComponentModel.IContainer components;
		private IMovieHost movieHost;
		/// <summary>
		/// Casts movieHost to MovieHost on every access, so it throws when movieHost is null or is
		/// a different IMovieHost implementation; movieControl1 below behaves the same way.
		/// </summary>
		private ElementHost elementHost { get { return ((MovieHost)movieHost).elementHost; } }

		private MovieControlLibrary.MovieControl movieControl1 { get { return ((MovieHost)movieHost).movieControl1; } }

		PaletteScaleCtrl paletteScaleCtrl;

		/// <summary>
		/// Computed by OnNewFusion. visibleLightPictureBox_PaintOnce reads it to decide whether the
		/// full-frame checkbox may be enabled while the control image (list index 0) is shown.
		/// </summary>
		private bool fusionImageSupportsFullFrameSwitch = false;

		/// <summary>
		/// Width divided by height of the first movie's main image, cached by
		/// imagePanels_SizeChanged; zero means not yet computed. Nothing resets it, so it keeps the
		/// first movie's value.
		/// </summary>
		private double verticalVideoAspectRatio = 0;

		/// <summary>
		/// Height divided by width of the same image, used when the movie is rotated by 90 or 270
		/// degrees.
		/// </summary>
		private double horizontalVideoAspectRatio = 0;

		private ListView photoNotesVLImagesList;
		/// <summary>
		/// Slot of the movie's extracted visible frame in the photo notes list;
		/// refreshPhotoNotesThumbnailandImages adds that entry only for IR movies.
		/// </summary>
		private const int PhotoNotesControlImageIndex = 0;

		/// <summary>
		/// Selected photo notes entry. Zero makes visibleLightPictureBox_PaintOnce draw the fusion
		/// or movie visible image; any other value draws the chosen reference image. It is updated
		/// by clicks on the list and reset to zero when the list loses its selection.
		/// </summary>
		private int photoNotesSelectedImageIndex = 0;

		private PictureBox visibleLightPictureBox;
		private Form applicationMainForm;

		/// <summary>
		/// Raised by OK and Apply. The form does not save anything itself; listeners are expected
		/// to persist the edited image.
		/// </summary>
		public event EventHandler ApplyChanges;

		public ImageAnalysisCtrl AnalysisCtrl
		{
			get
			{
				return analysisCtrl;
			}
		}

		public Components.IMarkers MarkersInterface
		{
			get
			{
				return markersInterface;
			}

			// Unsubscribes the old container before replacing it, so handlers never stay attached
			// to a previous image or run twice. Of the handlers, only MarkerAdded does any work.
			set
			{
				if (MarkersInterface != null)
				{
					MarkersInterface.MarkerAdded -= MarkerAdded;

					MarkersInterface.MarkerModified -= MarkerModified;
					MarkersInterface.MarkerRemoved -= MarkerRemoved;
					MarkersInterface.ShowMarkersChanged -= ShowMarkersChanged;
				}

				markersInterface = value;

				if (MarkersInterface != null)
				{
					MarkersInterface.MarkerAdded += MarkerAdded;
					MarkersInterface.MarkerModified += MarkerModified;
					MarkersInterface.MarkerRemoved += MarkerRemoved;
					MarkersInterface.ShowMarkersChanged += ShowMarkersChanged;
				}
			}
		}

		public Selmetra.Thermography.SmartView.Components.IsiImage IsiImage
		{
			get
			{
				return image;
			}
			set
			{
				if (image != null)
				{
					// Detaches from the previous image so that its later changes no longer enable
					// Apply or refresh the movie overlay.
					image.IsiImageChanged -= IsiImage_IsiImageChanged;
				}

				// Ensure a playing AVI movie is paused before instantiating a new image.
				// The reason is that the movie control's Start method will throw an exception
				// when trying to start a new video while when an old video hasn't been paused.
				try {
					movieHost.Pause();
				}
				catch {
					//silently avoid catching exception when opening non-IR videos.
				}

				// The field changes before any wiring, so Fusion (through OnNewFusion) and
				// SetTemperatureUnit below already see the new image.
				image = value;

				if (image != null)
				{
					// Change tracking is off while the image is wired to the controls; the
					// severity write-back below and other setup assignments happen during this
					// window. It is switched back on at the end of the setter.
					image.AllowDirtyChanges = false;
					IAnnotationsContainer annotationsContainer = image as IAnnotationsContainer;
					Components.IMarkers markersContainer = image as Components.IMarkers;

					_objImageInfo = image as IImageInfo;
					IRadiometricPalette paletteContainer = image as IRadiometricPalette;

					// A severity that is not among the configured titles is inserted at the front
					// so the drop-down list can show it. DataSource is cleared first so the
					// binding picks up the changed list. Example: list ["None","Low","High"] and
					// image severity "Critical" gives ["Critical","None","Low","High"] with index
					// 0 selected.
					if (_objImageInfo != null && _objImageInfo.Severity != null && _lstSeverityInfo != null)
					{
						if (!_lstSeverityInfo.Contains(_objImageInfo.Severity.ToString()))
						{
							SeverityValueComboBox.DataSource = null;
							_lstSeverityInfo.Insert(0, _objImageInfo.Severity.ToString());
							SeverityValueComboBox.DataSource = _lstSeverityInfo;
						}
						SeverityValueComboBox.SelectedIndex = _lstSeverityInfo.IndexOf(_objImageInfo.Severity.ToString());
					}
					else if (_objImageInfo != null && _lstSeverityInfo != null)
					{
						// An image that has no severity gets "None" selected.
						SeverityValueComboBox.SelectedIndex = _lstSeverityInfo.IndexOf("None");
					}

					// Writes the combo's selection back to the image. If the image had no
					// severity, this stores "None", selected above, as its severity.
					if (_objImageInfo != null && SeverityValueComboBox.SelectedValue != null)
					{
						// Also runs when the image already had a severity; the value written back
						// is then the same string.
						_objImageInfo.Severity = SeverityValueComboBox.SelectedValue.ToString();
					}

					IHistogram histogramContainer = image as IHistogram;
					ISimplePalette simplePaletteContainer = image as ISimplePalette;
					IEmissivity emissivityContainer = image as IEmissivity;
					IFusion fusionContainer = image as IFusion;
					// A fusion interface whose image reports no fusion support is treated as
					// absent, so every control below receives null instead.
					if (fusionContainer != null && !fusionContainer.SupportsFusion)
					{
						fusionContainer = null;
					}

					IIsiImageFile isiImageFileContainer = image as IIsiImageFile;
					IReferenceImagesContainer referenceImagesContainer = image as IReferenceImagesContainer;

					TemperatureUnit units = Settings.Default.TemperatureUnit;
					// Ultra contrast replaces the user's temperature unit. In that branch the
					// image control and the markers container also get the unit directly, and the
					// markers container is used without a null check.
					bool ultra = paletteContainer != null && paletteContainer.UltraContrastRequired;
					if (ultra)
					{
						units = TemperatureUnit.UltraContrast;
						analysisCtrl.TemperatureUnit = units;
						imageInfoCtrl.TemperatureUnit = units;
						if (movieHost != null) movieHost.DisplayTemperatureUnits = units;
						markersDataCtrl.TemperatureUnit = units;
						imageCtrl.TemperatureUnit = units;
						markersContainer.SetTemperatureUnit(units);
					}
					else
					{
						analysisCtrl.TemperatureUnit = units;
						imageInfoCtrl.TemperatureUnit = units;

						if (movieHost != null) movieHost.DisplayTemperatureUnits = units;

						markersDataCtrl.TemperatureUnit = units;
					}

					analysisCtrl.PaletteScaleCtrl = paletteScaleCtrl;

					imageInfoCtrl.MeasurementSystem = Settings.Default.MeasurementSystem;

					// refresh the markers' temperature unit because the markers data will be shown through markerdatactrl
					if (markersContainer != null)
					{
						// Each radiometric marker takes the chosen unit so that MarkerDataCtrl
						// lists its values in the same unit as the other views.
						foreach (Marker marker in markersContainer.Markers)
						{
							MarkerRadiometric radMarker = marker as MarkerRadiometric;
							if (radMarker != null)
							{
								radMarker.TemperatureUnit = units;
							}
						}
					}

					// set ImageCtrl to deal with IRVideo properly
					imageCtrl.IsiImage = image;

					// For a movie the host plays the video and the image control is hidden;
					// movieControl1_StateChange shows it again once playback stops. For other
					// image types the host is hidden.
					if (ImageTypes.IRMovie == image.ImageType) {
						movieHost.ShowMovie(image);
						imageCtrl.Visible = false;					
					} else if (movieHost != null) {
						movieHost.Hide();
					}

					imageInfoCtrl.ImageInfo = image as IImageInfo;

					// An earlier image may have removed the photo notes tab, so it is put back
					// here and removed again below when this image has no photo notes.
					visibleLightPictureBox.Enabled = true;

					visibleImageTab.Show();

					if (viewsTabCtrl.Controls.IndexOf(visibleImageTab) < 0)
					{
						viewsTabCtrl.Controls.Add(this.visibleImageTab);
					}

					// The alpha slider gets the fusion only when the image has a radiometric
					// palette or supports fusion. It is enabled only when a fusion exists.
					if (image is IRadiometricPalette || (fusionContainer != null && fusionContainer.SupportsFusion))
					{
						alphaCtrl.Fusion = fusionContainer;
						alphaCtrl.Enabled = fusionContainer == null ? false : fusionContainer.SupportsFusion;
					}
					else
					{
						alphaCtrl.Fusion = null;
					}

					if (annotationsContainer != null)
					{
						annotationsCtrl.Annotations = annotationsContainer.Annotations;
					}
					
					
					// The graph tab is dropped for ultra contrast images and for images with no
					// graph, and added back otherwise.
					if (ultra || !image.GraphAvailable)
					{
						if (viewsTabCtrl.Controls.IndexOf(graphTab) >= 0)
						{
							viewsTabCtrl.Controls.Remove(graphTab);
						}
					}
					else if (viewsTabCtrl.Controls.IndexOf(graphTab) < 0)
					{
						viewsTabCtrl.Controls.Add(this.graphTab);
					}
					if (!image.PhotoNotesAvailable)
					{
					
						if (viewsTabCtrl.Controls.IndexOf(visibleImageTab) >= 0)
						{
							viewsTabCtrl.Controls.Remove(visibleImageTab);
						}
					}
					// The histogram tab is removed for every image, even though its text is still
					// set in UpdateTranslations.
					if (viewsTabCtrl.Controls.IndexOf(histogramTab) >= 0)
					{
						viewsTabCtrl.Controls.Remove(histogramTab);
					}

					graphProfileCtrl.HistogramInterface = histogramContainer;

					analysisCtrl.IsiImageCtrl = imageCtrl;
					analysisCtrl.Fusion = fusionContainer;
					analysisCtrl.PaletteInterface = simplePaletteContainer;
					analysisCtrl.EmissivityInterface = emissivityContainer;
					analysisCtrl.MarkersInterface = markersContainer;
					markersToolbarCtrl.IsiImageCtrl = imageCtrl;
					markersToolbarCtrl.MarkersInterface = markersContainer;
					// The Fusion setter calls OnNewFusion, which reads the image field. It is set
					// at this point, after image was assigned and before the full-frame state is
					// needed for drawing.
					Fusion = fusionContainer;

					paletteScaleCtrl.PaletteInterface = paletteContainer;
					paletteScaleCtrl.Fusion = fusionContainer;
					paletteScaleCtrl.TemperatureUnit = units;
					// Images without a radiometric palette get a disabled graph control painted in
					// the form's background color.
					if (!(image is IRadiometricPalette))
					{
						graphProfileCtrl.BackColor = BackColor;
						graphProfileCtrl.Enabled = false;
					}
					else // radiometric
					{
						graphProfileCtrl.IsiImage = image;
						graphProfileCtrl.TemperatureUnit = units;
					}

					markersDataCtrl.MarkersInterface = markersContainer;
					// Goes through the property so the marker events are moved from the old
					// container to the new one.
					MarkersInterface = markersContainer;

					// Applies the unit again through SetTemperatureUnit, which reads it from
					// IsiImage and covers the image control, the movie host and the markers.
					this.SetTemperatureUnit();

					referenceImagesCtrl.ReferenceImagesContainer = referenceImagesContainer;
					ResizeAndRotateVisibleLightPictureBox();

					imageCommentsCtrl.ImageInfo = image as IImageInfo;
					imageHeaderCtrl.ImageInfo = image as IImageInfo;

					if (isiImageFileContainer != null)
					{
					    // The title comes from a translated template in which "%1" is replaced by
					    // the file name without its extension; for example "IR_0001.is2" yields
					    // "IR_0001".
					    this.Text =LanguageLookup.GetString("EDIT_PERCENT_1").Replace("%1", Path.GetFileNameWithoutExtension(isiImageFileContainer.FileName));
					}
					

					// Subscribed only after all wiring, so the setup steps above do not enable
					// Apply or refresh the movie.
					image.IsiImageChanged += new EventHandler(IsiImage_IsiImageChanged);

					// Layout is forced with null arguments, because a new image may have a
					// different aspect ratio while the panel sizes stay the same, and then no size
					// event would fire.
					this.splitContainer_SizeChanged(null, null);
					editorsTabCtrl_Resize(null, null);

					image.AllowDirtyChanges = true;

				}
			}
		}

		public IFusion Fusion
		{
			get
			{
				return fusion;
			}
			set
			{
				fusion = value;
				OnNewFusion();
			}
		}

		/// <summary>
		/// Negative values and int.MaxValue, which the movie control uses for a failed frame
		/// lookup, are stored as 0. For example -3 becomes 0 and 12 stays 12. The result is copied
		/// to the image control when that control exists.
		/// </summary>
		public int MovieFrameIndex
		{
			get { return movieFrameIndex; }
			set
			{
				if (value < 0 || value == int.MaxValue)
				{
					movieFrameIndex = 0;
				}
				else
				{
					movieFrameIndex = value;
				}

				if ( imageCtrl != null ) 
				{ 
					imageCtrl.MovieFrameIndex = movieFrameIndex; 
				} 

			}
		}

		public bool FusionImageSupportsFullFrameSwitch
		{
			get
			{
				return fusionImageSupportsFullFrameSwitch;
			}
			set
			{
				fusionImageSupportsFullFrameSwitch = value;
			}
		}

		public Form ApplicationMainForm {
			get {
				return this.applicationMainForm;
			}
			set {
				this.applicationMainForm = value;
			}
		}


		public ImageEditorForm()
		{

			// Stays true until the end of the constructor, so checkbox handlers fired by
			// InitializeComponent do nothing.
			initializing = true;

			// Creates all controls and the movie host; every step below depends on these objects
			// existing.
			InitializeComponent();


			UpdateTranslations();

			// Without this property it flickers badly.
			DoubleBuffered = true;

			referenceImagesCtrl.InfraredImagesFolder = Settings.Default.InfraredImageFolder;
			referenceImagesCtrl.VisibleLightImagesFolder = Settings.Default.VisibleLightImageFolder;

			imageCtrl.AutoEditMarkerProperties = Settings.Default.EditMarkerPropertiesUponCreation;

			imageCtrl.TemperatureUnit = Settings.Default.TemperatureUnit;

			// Set the movie control to display the desired temperature unit and handle the default value.
			if (movieHost != null) movieHost.DisplayTemperatureUnits = Settings.Default.TemperatureUnit;

			// Must run before any image is assigned, because the IsiImage setter selects the
			// image's severity in the list built here.
			PopulateSeverityComboBox();

			MovePaletteScale();
			ResizeAndRotateVisibleLightPictureBox();

			// Created last, after the controls have been laid out.
			formConfig = new FormConfigurationHelper(this, new FormSettings());

			initializing = false;
		}

		/// <summary>
		/// The setting is HTML-decoded and then parsed as XML. The inner text of every non-empty
		/// child named Title (case ignored) of each Severity element is appended after "None".
		/// Example: decoded text
		/// &lt;L&gt;&lt;Severity&gt;&lt;Title&gt;Low&lt;/Title&gt;&lt;/Severity&gt;&lt;Severity&gt;&lt;Title/&gt;&lt;/Severity&gt;&lt;/L&gt;
		/// yields ["None","Low"]. An empty setting leaves the combo unbound, and malformed XML
		/// makes LoadXml throw inside the constructor.
		/// </summary>
		private void PopulateSeverityComboBox()
		{
			SeverityValueComboBox.DropDownStyle = ComboBoxStyle.DropDownList;
			string strSeverityInfo = Settings.Default.SeverityInfo;
			List<string> lstSeverityInfo = new List<string>();
			lstSeverityInfo.Add("None");
			if (strSeverityInfo != string.Empty)
			{
				string strDecoded = System.Web.HttpUtility.HtmlDecode(strSeverityInfo);

				XmlDocument doc = new XmlDocument();
				// With no resolver, the parser does not load external entities or DTDs referenced
				// by the setting's text.
				doc.XmlResolver = null;
				doc.LoadXml(strDecoded);

				foreach (XmlNode childNode in doc.GetElementsByTagName("Severity"))
				{
					foreach (XmlNode subChild in childNode)
					{
						if (string.Compare(subChild.Name, "Title", true) == 0)
						{
							string strValue = subChild.InnerText;
							if (strValue.Length > 0)
							{
								lstSeverityInfo.Add(strValue);
							}
						}
					}
				}
				_lstSeverityInfo = lstSeverityInfo;

                SeverityValueComboBox.DataSource = _lstSeverityInfo;
            }
		}

		/// <summary>
		/// While the movie plays, the image control is hidden so the video is seen. In every other
		/// state it is positioned over the video frame, shown, filled with the IR overlay of the
		/// current frame, and the visible-light box is redrawn.
		/// </summary>
		void movieControl1_StateChange(MovieControlLibrary.MovieControl.moviePlayState playState)
		{
			if (playState == MovieControlLibrary.MovieControl.moviePlayState.playing) {
				imageCtrl.Visible = false;
				return;
			}

			setImageCtrlSizeAndLocation();

			imageCtrl.Visible = true;

			updateIRImageforMovie();

			visibleLightPictureBox_PaintOnce();
			visibleLightPictureBox.Invalidate();
		}

		/// <summary>
		/// When the movie is playing, or when switching through movie frames using the "frame by frame back" and
		/// "frame by frame forward" movie control buttons, we'll want to update the IR image accordingly.
		/// However, this emitter only occurs when frames are moving. When the movie is paused, the frame index does
		/// not change, since it's being paused while on the same frame.
		/// </summary>
		/// <param name="frameIndex"></param>
		void movieControl1_FrameChange(int frameIndex)
		{
			// Runs only for IR movies. It moves the image's frame index and, when autoscaling is
			// on, applies the autoscale range to the palette after passing it through Constrain
			// with the calculation range.
			if (movieControl1 != null && imageCtrl != null && imageCtrl.IsiImage != null && imageCtrl.IsiImage.ImageType == ImageTypes.IRMovie)
			{
				IsiImage isiImage = imageCtrl.IsiImage;

				IRadiometric currentRadiometric = isiImage as IRadiometric;
				isiImage.MovieFrameIndex = frameIndex;

				IRadiometricPalette currentRadiometricPalette = isiImage as IRadiometricPalette;
				bool isAutoScale = false;
				if (isiImage != null)
				{
					// The autoscale flag comes from the palette settings of the loaded object and
					// stays false when that object is not an IRImageCommonAttributes.
					IRImageCommonAttributes renderInfoCommon = isiImage.LoadableObject as IRImageCommonAttributes;
					if (renderInfoCommon != null)
					{
						isAutoScale = renderInfoCommon.Palette.Settings.AutoscaleMode;
					}
				}

				if (currentRadiometricPalette != null && currentRadiometricPalette.Palette != null && isAutoScale == true)
				{
					Point coldPoint = currentRadiometric.ColdPoint;
					Point hotPoint = currentRadiometric.HotPoint;
					Temperature temp = currentRadiometric.GetSensorTemperature(isiImage.MovieFrameIndex, coldPoint.X, coldPoint.Y);
					temp = currentRadiometric.GetSensorTemperature(isiImage.MovieFrameIndex, hotPoint.X, hotPoint.Y);

					TemperatureRange calcRange = currentRadiometric.CalculationsRange;

					TemperatureRange autoScaleRange = currentRadiometricPalette.AutoScaleRange;
					autoScaleRange.Constrain(calcRange);

					currentRadiometricPalette.Palette.Range.SetMinMaxValues(autoScaleRange.Min, autoScaleRange.Max);
				}
			}
		}

		/// <summary>
		/// Update the flir image data with the IR frame data from the movie control.  Can be called from
		/// several places, and is intended to ensure the IR data is in sync with the movie frame number.
		/// </summary>
		private void updateIRImageforMovie()
		{
			// Works only while the image control is visible, which movieControl1_StateChange
			// ensures only when the movie is not playing.
			if (movieControl1 != null && imageCtrl != null && imageCtrl.IsiImage != null && imageCtrl.IsiImage.ImageType == ImageTypes.IRMovie && imageCtrl.Visible == true)
			{
				int irFrameNumber = movieControl1.DisplayedIRFrameNumber;
				// refresh movieframeindex of markers data ctrl
				MovieFrameIndex = irFrameNumber;

				// If the returned IR frame number is int.MaxValue, it means
				// the MMOV functions failed.  In that case, ignore the frame
				// and simply continue to display the current visible bitmap frame.
				if (irFrameNumber != int.MaxValue)
				{
					Bitmap thumbnail = null;

					System.Windows.Rect movieRect = movieControl1.MovieRootRectangle;
					// The movie's layout rectangle, truncated to whole pixels, bounds the overlays
					// requested below.
					Rectangle boundingRect = new Rectangle((int)movieRect.X, (int)movieRect.Y, (int)movieRect.Width, (int)movieRect.Height);

					TemperatureUnit unit = TemperatureUnit.Fahrenheit;

					// Celsius, Kelvin and Fahrenheit are taken from the settings; any other
					// setting falls back to Fahrenheit. A palette that requires ultra contrast
					// overrides both.
					switch (Settings.Default.TemperatureUnit)
					{
						case TemperatureUnit.Celsius:
							unit = TemperatureUnit.Celsius;
							break;
						case TemperatureUnit.Kelvin:
							unit = TemperatureUnit.Kelvin;
							break;
						case TemperatureUnit.Fahrenheit:
							unit = TemperatureUnit.Fahrenheit;
							break;
					}

					if ((movieControl1.Movie as IRImageCommonAttributes).Palette.Settings.IsUltraContrastModeRequired)
					{
						unit = TemperatureUnit.UltraContrast;
					}

					// Only the first returned overlay is used. The frames are released through
					// DeleteFrames below whenever the array is not null.
					IImageFrame[] overlayFrames = movieControl1.Movie.GetOverlays(irFrameNumber, OverlayFrameChoice.ALL, boundingRect, unit);

					if (overlayFrames != null && overlayFrames.Length != 0 && overlayFrames[0] != null)
					{
						movieControl1.UpdateLayout();

						thumbnail = movieControl1.ExtractBitmapFrameFromAVIAsBitmap(1);

						// The extracted visible frame updates both the reference images control
						// and slot 0 of the photo notes list, so both show the paused frame.
						referenceImagesCtrl.UpdateIRVideoVLControlImage(thumbnail);
						if (photoNotesVLImagesList != null && photoNotesVLImagesList.LargeImageList != null && photoNotesVLImagesList.LargeImageList.Images.Count > 0)
						{
							Bitmap newListImage = referenceImagesCtrl.DrawImageIntoBitmap(thumbnail, photoNotesVLImagesList.LargeImageList.Images[0].Size);
							photoNotesVLImagesList.LargeImageList.Images[0] = newListImage;
							photoNotesVLImagesList.Invalidate();
						}

						// On frame 0 the extracted frame becomes the thumbnail source, but only if
						// none has been stored yet.
						if (this.MovieFrameIndex == 0)
						{
							IRImageCommonAttributes renderInfoCommon = image.LoadableObject as IRImageCommonAttributes;
							if (renderInfoCommon.ThumbnailSourceControlImage == null)
							{
								Bitmap first = thumbnail;
								renderInfoCommon.ThumbnailSourceControlImage = first;
							}
						}


						// Undoes the display rotation of the visible frame before fusing, so the
						// fused image is built in the unrotated orientation the image control
						// rotates itself.
						Bitmap thumbnailUnrotated = Selmetra.Thermography.IRAccess.Utilities.ImageUtils.UnRotateBitmap(thumbnail, imageCtrl.Angle);
						Bitmap overlayFrame = overlayFrames[0].OverlayImage as Bitmap;



						//
						// Prepare data for calling the fuser.
						//

						RectangleF overlayBoundsInThumbnailLogicalCoordinates;

						// The overlay's bounds are given as fractions of the thumbnail, with the
						// overlay anchored to the bottom-right corner. Example: thumbnail 640x480
						// and overlay 320x240 give x=(640-320)/640=0.5, y=0.5, width=320/640=0.5,
						// height=0.5. Equal sizes give the whole unit rectangle.
						if (overlayFrame.Width == thumbnail.Width && overlayFrame.Height == thumbnail.Height)
						{
							overlayBoundsInThumbnailLogicalCoordinates = new RectangleF(0, 0, 1, 1);
						}
						else
						{
							float tw = thumbnail.Width;
							float th = thumbnail.Height;
							float ow = overlayFrame.Width;
							float oh = overlayFrame.Height;

							overlayBoundsInThumbnailLogicalCoordinates = new RectangleF((tw - ow) / tw, (th - oh) / th, (tw - (tw - ow)) / tw, (th - (th - oh)) / th);
						}

						// create fusion alpha
						int currentAlpha = 255;
						// Without a fusion the fixed alpha of 255 is passed to FuseImages.
						if (alphaCtrl.Fusion != null)
							currentAlpha = alphaCtrl.Fusion.Alpha;

						Bitmap fusedImage = Selmetra.Thermography.IRAccess.Utilities.ImageUtils.FuseImages(thumbnailUnrotated, overlayFrame, overlayBoundsInThumbnailLogicalCoordinates, currentAlpha);

						// The fused bitmap replaces the image control's main image, so markers and
						// the palette are drawn over the current frame.
						imageCtrl.IsiImage.MainImage = fusedImage;
						movieControl1.UpdateLayout();


						OANemesisImage nemesisImage = imageCtrl.IsiImage as OANemesisImage;
						// For this image type marker statistics are recomputed for the displayed
						// frame, once for each child image.
						if (nemesisImage != null)
						{
							foreach (IsiImage child in imageCtrl.IsiImage.ChildImages)
							{
								MarkerRadiometric marker = child as MarkerRadiometric;
								nemesisImage.GetMarkerStats(marker, MovieFrameIndex);
							}
						}

						graphProfileCtrl.CurrentFrameIndex = MovieFrameIndex;
						graphProfileCtrl.CurrentFrameBackgroundImage = thumbnail;

						(this.viewsTabCtrl.Controls[this.markersDataTab.Name].Controls[this.markersDataCtrl.Name] as MarkerDataCtrl).ResetItems();

						// Realigns the image control with the video area, whose rectangle may have
						// changed with UpdateLayout.
						setImageCtrlSizeAndLocation();

						imageCtrl.BringToFront();
						imageCtrl.Invalidate();
						imageCtrl.Update();
					}

					// Runs even when the array is empty or its first entry is null.
					if (overlayFrames != null)
					{
						MovieControl.DeleteFrames(overlayFrames);
					}
				}
			}
		}

		/// <summary>
		/// Maps the movie rectangle from the movie control's own coordinates to form pixels,
		/// scaling by elementHost size divided by border size. Example: border width 800, movie X
		/// 100 and width 600, host width 400 at X 10 give location X = round(100/800*400)+10 = 60
		/// and width round(600/800*400) = 300. The palette scale is moved afterwards to stay beside
		/// it.
		/// </summary>
		private void setImageCtrlSizeAndLocation()
		{
			System.Windows.Rect borderRect = movieControl1.BorderRootRectangle;
			System.Windows.Rect movieRect = movieControl1.MovieRootRectangle;

			int imageCtrlLocationX = (int)Math.Round(movieRect.X / borderRect.Width * elementHost.Width) + elementHost.Location.X;
			int imageCtrlLocationY = (int)Math.Round(movieRect.Y / borderRect.Height * elementHost.Height) + elementHost.Location.Y;

			int imageCtrlSizeX = (int)Math.Round(movieRect.Width / borderRect.Width * elementHost.Width); 
			int imageCtrlSizeY = (int)Math.Round(movieRect.Height / borderRect.Height * elementHost.Height); 

			imageCtrl.Size = new Size(imageCtrlSizeX, imageCtrlSizeY);
			imageCtrl.Location = new Point(imageCtrlLocationX, imageCtrlLocationY);

			MovePaletteScale();
		}


		/// <summary>
		/// The histogram tab and the graph tab use the same GRAPH string.
		/// </summary>
		private void UpdateTranslations()
		{
			analysisTab.Text = LanguageLookup.GetString("ANALYSIS");
			annotationsTab.Text = LanguageLookup.GetString("ANNOTATIONS");
			applyButton.Text = LanguageLookup.GetString("APPLY");
			cancelButton.Text = LanguageLookup.GetString("CANCEL");
			commentsTab.Text = LanguageLookup.GetString("COMMENTS");
			copyMenuItem.Text = LanguageLookup.GetString("MENU_ITEM_COPY");
			fullFrameCheckBox.Text = LanguageLookup.GetString("FULL_FRAME");
			graphTab.Text = LanguageLookup.GetString("GRAPH");
			helpButton.Text = LanguageLookup.GetString("HELP");
			histogramTab.Text = LanguageLookup.GetString("GRAPH");

			imageInfoTab.Text = LanguageLookup.GetString("IMAGE_INFO");

			markersDataTab.Text = LanguageLookup.GetString("MARKER_DATA");
			okButton.Text = LanguageLookup.GetString("OK");
			pictureInPictureCheckBox.Text = LanguageLookup.GetString("PICTURE_IN_PICTURE");

			referenceImagesTab.Text = LanguageLookup.GetString("REFERENCE_IMAGES");
			visibleImageTab.Text = LanguageLookup.GetString("IR_PHOTONOTES_TM");		
			SeverityLabel.Text = LanguageLookup.GetString("SEVERITY");
		}

		private void viewsTabCtrl_Resize(object sender, EventArgs e)
		{
		}

		protected override void Dispose(bool disposing)
		{
			if (disposing)
			{
				// The image is disposed when it implements IDisposable, and the field is cleared
				// so later handlers see no image.
				IDisposable disposable = image;
				if (disposable != null)
				{
					disposable.Dispose();
				}

				image = null;
			}

			base.Dispose(disposing);
			// Runs for both disposing and finalizing calls, and asks the main form to repaint the
			// area the editor covered.
			refreshOtherForms();
		}

		private void viewsTabCtrl_SizeChanged(object sender, EventArgs e)
		{
			ResizeAndRotateVisibleLightPictureBox();
		}

		private void viewsTabCtrl_VisibleChanged(object sender, EventArgs e)
		{
			if (viewsTabCtrl.Visible)
			{
				ResizeAndRotateVisibleLightPictureBox();
			}
		}

		private void copyMenuItem_Click(object sender, EventArgs e)
		{
			// Copies the bitmap composed by visibleLightPictureBox_PaintOnce, which has the box's
			// size rather than the source image's size.
			Clipboard.SetDataObject(visibleLightPictureBox.Image);
		}

		private void cancelButton_Click(object sender, EventArgs e)
		{
			// The movie is paused before the dialog closes.
			if (movieHost != null) {
				movieHost.Pause();
			}

			DialogResult = DialogResult.Cancel;
			Close();
		}

		private void okButton_Click(object sender, EventArgs e)
		{
			// Clearing the selected marker first means no marker is still selected when listeners
			// save the image.
			imageCtrl.SelectedMarker = null;

			// The movie is paused only when a listener exists; the dialog then closes without
			// restarting it.
			if (ApplyChanges != null)
			{
				if (movieHost != null) movieHost.Pause();

				ApplyChanges(this, new EventArgs());
			}

			DialogResult = DialogResult.OK;
			Close();
		}

		private void applyButton_Click(object sender, EventArgs e)
		{
			if (ApplyChanges != null)
			{
				bool restartMovie = false;
				// A true result from Pause is taken to mean the movie was playing, so playback
				// resumes after the listeners have run.
				if (movieHost != null && movieHost.Pause())
				{
					restartMovie = true;
				}

				ApplyChanges(this, new EventArgs());

				if (restartMovie)
				{
					movieHost.Play();
				}
			}

			// Apply stays disabled until the next image change enables it again.
			applyButton.Enabled = false;
		}

		private void helpButton_Click(object sender, EventArgs e)
		{
			Selmetra.Thermography.Utils.PDFHelp.ShowHelp(this, Settings.Default.HelpFileName, HelpNavigator.Topic, helpTopic);
		}

		private void IsiImage_IsiImageChanged(object sender, EventArgs e)
		{
			if (imageCtrl != null && imageCtrl.IsiImage != null && imageCtrl.IsiImage.ImageType == ImageTypes.IRMovie)
			{
				// Skipped while the movie plays or while a marker is being drawn with the mouse. A
				// failed frame lookup (int.MaxValue) falls back to frame 0 before that frame is
				// invalidated and its overlay rebuilt.
				if (movieHost != null && movieHost.AviIsPlaying == false && imageCtrl.MouseMoveDrawingMarker == false)
				{
					int irFrameNumber = movieHost.DisplayedIRFrameNumber;
					if (irFrameNumber == int.MaxValue)
					{
						irFrameNumber = 0;
					}

					movieHost.InvalidateFrame(irFrameNumber);
					updateIRImageforMovie();
				}
			}

			// Any change to the image, including overlay refreshes, enables Apply.
			applyButton.Enabled = true;
			imageCtrl.Invalidate();
		}


		private void referenceImagesCtrl_InfraredImageFolderChanged(object sender, EventArgs e)
		{
			// Folder changes are written straight to the user settings, so the next editor starts
			// in the same folders.
			Settings.Default.InfraredImageFolder = referenceImagesCtrl.InfraredImagesFolder;
		}

		private void referenceImagesCtrl_VisibleLightImageFolderChanged(object sender, EventArgs e)
		{
			Settings.Default.VisibleLightImageFolder = referenceImagesCtrl.VisibleLightImagesFolder;
			// The visible-light layout is rebuilt because the reference images, and so the photo
			// notes list, may have changed.
			ResizeAndRotateVisibleLightPictureBox();
		}

		private void splitContainer_Resize(object sender, EventArgs e)
		{
		}

		private void splitContainer_SizeChanged(object sender, EventArgs e)
		{
			// The split container and both of its panels all route to the same layout routine, so
			// any splitter or window resize refits the image.
			imagePanels_SizeChanged();
		}

		private void splitContainer_Panel1_SizeChanged(object sender, EventArgs e)
		{
			imagePanels_SizeChanged();
		}

		private void splitContainer_Panel2_SizeChanged(object sender, EventArgs e)
		{
			imagePanels_SizeChanged();
		}

		private void annotationsCtrl_DragEnter(object sender, DragEventArgs e)
		{
			// Every drag over the annotations control is offered as a copy, whatever its data.
			e.Effect = DragDropEffects.Copy;
		}

		#region Dual FUSION user controls

		private void pictureInPictureCheckBox_CheckedChanged(object sender, EventArgs e)
		{
			// Ignored while OnNewFusion or the constructor sets the checkbox. Otherwise the
			// display mode follows the checkbox, and the full-frame handler is reused to redraw
			// the visible image.
			if (!initializing && Fusion != null)
			{
				if (pictureInPictureCheckBox.Checked)
				{
					Fusion.DisplayMode = FusionDisplayMode.PictureInPicture;
				}
				else
				{
					Fusion.DisplayMode = FusionDisplayMode.Standard;
				}

				fullFrameCheckBox_CheckedChanged(null, null);
			}
		}

		private void fullFrameCheckBox_CheckedChanged(object sender, EventArgs e)
		{
			// Draws before invalidating, because the paint event only shows the bitmap composed
			// here.
			visibleLightPictureBox_PaintOnce();
			visibleLightPictureBox.Invalidate();
		}

		#endregion

		#region Analysis events

		private void MarkerAdded(object sender, EventArgs e)
		{
			// A newly added marker turns marker display on in the analysis panel.
			analysisCtrl.ShowMarkers = true;
			analysisCtrl.Invalidate();
		}

		private void MarkerModified(object sender, EventArgs e)
		{
		}

		private void MarkerRemoved(object sender, EventArgs e)
		{
		}

		private void ShowMarkersChanged(object sender, EventArgs e)
		{
		}
		#endregion

		#region Video and audio controls
		private void OnThisLoad(object sender, EventArgs e)
		{
			// Does nothing without an image, so IsiImage must be set before the form is shown for
			// rotation and audio setup to happen.
			if (image == null)
			{
				return;
			}

			ICapabilities capabilities = image as ICapabilities;
			if (capabilities != null)
			{
				// Rotation buttons follow the image's capability; without ICapabilities they keep
				// their designer state.
				buttonRotateCw.Enabled = buttonRotateCcw.Enabled = capabilities.SupportsRotation;
				toolTip1.SetToolTip(buttonRotateCw, LanguageLookup.GetString("ROTATE_RIGHT"));
				toolTip1.SetToolTip(buttonRotateCcw, LanguageLookup.GetString("ROTATE_LEFT"));
			}

			IAudioAnnotationContainer audioAnnotationContainer = image as IAudioAnnotationContainer;
			// Without audio support the embedded audio controls are hidden, the annotations
			// control fills its tab, and the comments control stretches to 12 pixels above the
			// bottom of its tab.
			if (capabilities == null || audioAnnotationContainer == null || !capabilities.AreAudioAnnotationsSupported)
			{
				audioAnnotationControlOnAnnotationsTab.Visible = false;
				annotationsCtrl.Dock = DockStyle.Fill;

				audioAnnotationControlOnCommentsPage.Visible = false;
				imageCommentsCtrl.Size = new Size(imageCommentsCtrl.Size.Width, commentsTab.Bottom - imageCommentsCtrl.Location.Y - 12);
			}
			else
			{
				// With audio support a separate voice annotation tab is created and placed right
				// after the annotations tab, or at the end when that tab is missing.
				audioAnnotationsTab = new TabPage();
				audioAnnotationControl = new Selmetra.Thermography.SmartView.Components.AudioAnnotationControl();
				audioAnnotationsTab.SuspendLayout();
				editorsTabCtrl.SuspendLayout();
				this.SuspendLayout();

				try
				{
					int offset = editorsTabCtrl.TabPages.IndexOf(annotationsTab);
					if (offset >= 0)
					{
						editorsTabCtrl.TabPages.Insert(offset + 1, audioAnnotationsTab);
					}
					else
					{
						editorsTabCtrl.TabPages.Add(audioAnnotationsTab);
					}
				}
				catch (Exception exc)
				{
					// A failed insertion is only written to the debug output; the tab may then be
					// missing from the tab control.
					Debug.WriteLine(exc.ToString() + "\r\n");
				}

				audioAnnotationsTab.Controls.Add(audioAnnotationControl);

				audioAnnotationsTab.Text = LanguageLookup.GetString("VOICE_ANNOTATION");
				audioAnnotationsTab.Name = "audioAnnotationsTab";
				audioAnnotationsTab.UseVisualStyleBackColor = true;
				// 
				// audioAnnotationControl
				// 
				this.audioAnnotationControl.MinimumSize = new System.Drawing.Size(300, 400);
				this.audioAnnotationControl.Name = "audioAnnotationControl";
				this.audioAnnotationControl.Dock = DockStyle.Fill;

				// All three audio controls are bound to the same image, so they show the same
				// recordings.
				audioAnnotationControl.Initialize(image as ICapabilities, image as IAudioAnnotationContainer);
				audioAnnotationControlOnAnnotationsTab.Initialize(image as ICapabilities, image as IAudioAnnotationContainer);
				audioAnnotationControlOnCommentsPage.Initialize(image as ICapabilities, image as IAudioAnnotationContainer);
				audioAnnotationControlOnAnnotationsTab.AutoScroll = false;
				audioAnnotationControlOnCommentsPage.AutoScroll = false;
				
				audioAnnotationsTab.ResumeLayout(false);
				editorsTabCtrl.ResumeLayout(false);
				this.ResumeLayout(false);
				
			}
		}

		/// <summary>
		/// Update the size of the panel containing the annotations and audio annotation
		/// controls when this one changes.
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		private void annotationsCtrl_SizeChanged(object sender, EventArgs e)
		{
			audioControlsResizeHandler();
		}

		/// <summary>
		/// Update the size of the panel containing the annotations and audio annotation
		/// controls when this one changes.
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		private void editorsTabCtrl_Resize(object sender, EventArgs e)
		{
			audioControlsResizeHandler();
		}

		/// <summary>
		/// Update the size of the panel containing the annotations and audio annotation
		/// controls when this one changes.
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		private void editorsTabCtrl_VisibleChanged(object sender, EventArgs e)
		{
			audioControlsResizeHandler();
		}

		/// <summary>
		/// Update the size of the panel containing the annotations and audio annotation
		/// controls when this one changes.
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		private void audioAnnotationControlOnCommentsPage_VisibleChanged(object sender, EventArgs e)
		{
			audioControlsResizeHandler();
		}

		/// <summary>
		/// Update the size of the panel containing the annotations and audio annotation
		/// controls when this one changes.
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		private void annotationsCtrl_VisibleChanged(object sender, EventArgs e)
		{
			audioControlsResizeHandler();
		}
        #endregion

        #region Parollax
        private void parallaxAdjustmentCtrl_Changed(object sender, EventArgs e)
		{
			// Parallax changes move the visible image relative to the IR image, so the
			// visible-light box is recomposed.
			UpdateVisibleLightPictureBox();
		}

		private void visibleLightPictureBox_VisibleChanged(object sender, EventArgs e)
		{
			UpdateVisibleLightPictureBox();
		}
		#endregion

		#region Rotation

		private void ButtonRotateCcwClick(object sender, EventArgs e)
		{
			// Rotates a quarter turn counter-clockwise, then reloads the profile chart for the new
			// orientation.
			RotateImage(-90);
			graphProfileCtrl.ReloadChart();
		}

		private void ButtonRotateCwClick(object sender, EventArgs e)
		{
			// Rotates a quarter turn clockwise, then reloads the profile chart for the new
			// orientation.
			RotateImage(90);
			graphProfileCtrl.ReloadChart();
		}

		public void RotateImage(float rotateBy)
		{
			// IR and visible-light stills rotate only in the image control. Movies also pass the
			// image's new angle, truncated to an int, to the movie host; other image types do not
			// rotate.
			if (ImageTypes.IRImage == image.ImageType || ImageTypes.VISIBLE_LIGHT_IMAGE == image.ImageType)
			{
				imageCtrl.RotateImage(rotateBy);
				imagePanels_SizeChanged();
			}

			if (ImageTypes.IRMovie == image.ImageType)
			{
				imageCtrl.RotateImage(rotateBy);
				movieHost.DegreesOfRotation = (int)image.Angle;
				imagePanels_SizeChanged();
			}
		}

		private void ImageCtrlOnImageRotated(object sender, EventArgs e)
		{
			imagePanels_SizeChanged();
		}

		/// <summary>
		/// When we size up the picture panels, we need to update the images and the displayed size of the images
		/// so that the scaling still works properly.
		/// </summary>
		private void imagePanels_SizeChanged()
		{

			// For stills the image is fitted into the panel beside the palette scale, keeping its
			// aspect ratio. Example with zero margins: panel 800x500, palette 60, image 320x240
			// (ratio 1.333 < 1.6) gives height 500, width 666, X=(800-666-60)/2=37.
			int panHeight = panelImageMoviePalette.Size.Height;
			int panWidth = panelImageMoviePalette.Size.Width;

			int imageCtrlWidth, imageCtrlHeight, imageCtrlX, imageCtrlY;

			if (imageCtrl != null && imageCtrl.IsiImage != null)
			{

				if (imageCtrl.IsiImage.ImageType != ImageTypes.IRMovie)
				{
					double imageAspectRatio = (double)imageCtrl.IsiImage.MainImage.Size.Width / (double)imageCtrl.IsiImage.MainImage.Size.Height;
					// A quarter turn swaps width and height, so the inverse ratio is used.
					if (imageCtrl.Angle == 90 || imageCtrl.Angle == 270)
					{
						imageAspectRatio = (double)imageCtrl.IsiImage.MainImage.Size.Height / (double)imageCtrl.IsiImage.MainImage.Size.Width;
					}
					double panelAspectRatio = (double)panWidth / (double)panHeight;

					// An image wider than the panel fills the width left by the palette scale and
					// is centered vertically.
					if (imageAspectRatio > panelAspectRatio)
					{
						imageCtrlWidth = panWidth - paletteScaleCtrl.Width;
						imageCtrlHeight = (int)((panWidth - paletteScaleCtrl.Width) / imageAspectRatio);

						imageCtrlX = imageCtrl.Margin.Left;
						imageCtrlY = imageCtrl.Margin.Top + (panHeight - imageCtrlHeight) / 2;
					}
					else
					{
						imageCtrlWidth = (int)(panHeight * imageAspectRatio);
						imageCtrlHeight = panHeight;

						imageCtrlX = imageCtrl.Margin.Left + (panWidth - imageCtrlWidth - paletteScaleCtrl.Width) / 2;
						imageCtrlY = imageCtrl.Margin.Top;

						// The panel ratio above ignores the palette width, so a height fit can
						// overflow. Example: panel 700x500 with ratio 1.333 gives width 666 and
						// X=-13, and 713>700, so it falls back to width 640, height 480, X=0.
						if (((imageCtrlX + imageCtrlWidth + paletteScaleCtrl.Width) > panWidth))
						{
							imageCtrlWidth = panWidth - paletteScaleCtrl.Width;
							imageCtrlHeight = (int)((panWidth - paletteScaleCtrl.Width) / imageAspectRatio);

							imageCtrlX = imageCtrl.Margin.Left + (panWidth - imageCtrlWidth - paletteScaleCtrl.Width) / 2;
							imageCtrlY = imageCtrl.Margin.Top;
						}
					}

					imageCtrl.Size = new Size(imageCtrlWidth, imageCtrlHeight);
					imageCtrl.Location = new Point(imageCtrlX, imageCtrlY);
				}

				else if (imageCtrl.IsiImage.ImageType == ImageTypes.IRMovie) {
					// For movies the ratios are taken once from the main image and then reused.
					if (verticalVideoAspectRatio == 0 || horizontalVideoAspectRatio == 0) {
						verticalVideoAspectRatio = (double)imageCtrl.IsiImage.MainImage.Size.Width / (double)imageCtrl.IsiImage.MainImage.Size.Height;
						horizontalVideoAspectRatio = (double)imageCtrl.IsiImage.MainImage.Size.Height / (double)imageCtrl.IsiImage.MainImage.Size.Width;
					}

					double chosenAspectRatio = verticalVideoAspectRatio;
					if (imageCtrl.Angle == 90 || imageCtrl.Angle == 270)
					{
						chosenAspectRatio = horizontalVideoAspectRatio;
					}

                    int elementHostNewWidth;
                    int elementHostNewHeight;

                    // The video fills the panel width less the palette, and the host is made 10%
                    // taller. Example: panel 800x600, palette 60, ratio 1.333 give width 740 and
                    // height 555, so the host height 610 exceeds 600. It then becomes 600, the
                    // video height 545 and the width 726.
                    int defaultWidth = panWidth - paletteScaleCtrl.Width;
                    int defaultHeight = (int)(defaultWidth / chosenAspectRatio);
                    elementHostNewHeight = (int)(defaultHeight + defaultHeight * 0.1); //adding some height to make room for video control buttons

                    if (elementHostNewHeight > panHeight)
                    {
                        elementHostNewHeight = panHeight - imageCtrl.Margin.Top - imageCtrl.Margin.Bottom;
                        defaultHeight = (int)(elementHostNewHeight / 1.1);
                        defaultWidth = (int)(defaultHeight * chosenAspectRatio);
                    }


                    Size elementHostSize = new Size(defaultWidth, elementHostNewHeight);
                    Point elementHostLocation = new Point(imageCtrl.Margin.Left + (panWidth - defaultWidth - paletteScaleCtrl.Width) / 2, imageCtrl.Margin.Top + (panHeight - elementHostNewHeight) / 2);

                    // The host and the image control share the same top-left corner, so the
                    // control covers the video area above the buttons.
                    movieHost.SetBounds(elementHostSize, elementHostLocation);
                    imageCtrl.Size = new Size(defaultWidth, defaultHeight); imageCtrl.Location = elementHostLocation;


					movieHost.UpdateLayout();
					// Refreshes the overlay, which realigns the image control to the actual movie
					// rectangle when the movie is paused.
					updateIRImageforMovie();
				}
			}

			imageCtrl.Invalidate();
			if (movieHost != null) movieHost.Invalidate();


			// The palette scale follows the image control's new position and height.
			MovePaletteScale();

			// The visible-light box is recentered under the image control's new position.
			ResizeAndRotateVisibleLightPictureBox();
			visibleLightPictureBox.Invalidate();
		}

		/// <summary>
		/// Update things about the visible light picture box.  Can be called from anywhere
		/// where the user wants it.  Don't draw with function because it is used in the
		/// paint event and it causes a stack overflow unless I do this.
		/// </summary>
		private void visibleLightPictureBox_PaintOnce()
		{
			// If no height or width, just break now.  Can happen in splitter transitions with
			// zero height.
			if (visibleLightPictureBox.Width == 0 || visibleLightPictureBox.Height == 0)
			{
				// Also keeps the Bitmap constructor below from failing on a zero size.
				return;
			}

			// The backing bitmap is replaced whenever the box has been resized, so drawing always
			// covers the whole box.
			if (visibleLightPictureBox.Image != null && visibleLightPictureBox.Image.Size != visibleLightPictureBox.Size)
			{
				visibleLightPictureBox.Image = null;
			}


			if (visibleLightPictureBox.Image == null)
			{
				visibleLightPictureBox.Image = new Bitmap(visibleLightPictureBox.Width, visibleLightPictureBox.Height);
			}

			Image img = null;

			// Source order: a selected reference image, also used when there is no fusion (and
			// which may be null); then the extracted frame of an opened movie; then the fusion's
			// visible image.
			if (photoNotesSelectedImageIndex !=0 || Fusion == null)
			{
				img = getSelectedVLReferenceImage();
			}
			else if (imageCtrl != null && imageCtrl.IsiImage != null && imageCtrl.IsiImage.ImageType == ImageTypes.IRMovie && movieHost != null && movieHost.MovieOpenedOK)
			{
				img = movieHost.ExtractFrame();
			}
			else if (Fusion != null && Fusion.SupportsFusion)
			{
				CropSize cropSize;
				// Full frame takes precedence over picture-in-picture, which crops; otherwise the
				// view settings decide the crop.
				if (fullFrameCheckBox.Checked)
				{
					cropSize = CropSize.Full;
				}
				else if (pictureInPictureCheckBox.Checked)
				{
					cropSize = CropSize.Cropped;
				}
				else
				{
					cropSize = CropSize.ViewSettings;
				}

				Size vlScaledSize = new Size(-1, -1);
				img = Fusion.GetVisibleLightImage(vlScaledSize, cropSize, 0);
				if (img == null)
				{
					// There does not appear to be an equivalent control image in this image file.  Just use the primary control image.
					img = Fusion.GetVisibleLightImage(vlScaledSize, CropSize.Full, 0);
				}

				// Slot 0 of the photo notes list is refreshed with the same visible image, so the
				// thumbnail matches the crop.
				if (img != null && photoNotesVLImagesList != null && photoNotesVLImagesList.LargeImageList != null && photoNotesVLImagesList.LargeImageList.Images.Count > 0)
				{
					Bitmap newListImage = referenceImagesCtrl.DrawImageIntoBitmap((Bitmap)img, photoNotesVLImagesList.LargeImageList.Images[0].Size);
					photoNotesVLImagesList.LargeImageList.Images[0] = newListImage;
					photoNotesVLImagesList.Invalidate();
				}
			}

			if (img != null)
			{
				Rectangle imageRect = new Rectangle(0, 0, img.Width, img.Height);
				Rectangle pictureRect = new Rectangle(new Point(0, 0), visibleLightPictureBox.Size);

				using (Graphics graphics = Graphics.FromImage(visibleLightPictureBox.Image))
				{
					// The source is stretched to the box. The box was sized to the image's aspect
					// ratio by ResizeAndRotateVisibleLightPictureBox, so it is not distorted
					// there.
					graphics.DrawImage(img, pictureRect, imageRect, GraphicsUnit.Pixel);
				}

				// Full frame can only be switched when the control image is shown and the fusion
				// supports the switch.
				if (photoNotesSelectedImageIndex != 0)
				{
					fullFrameCheckBox.Enabled = false;
				}
				else {
				fullFrameCheckBox.Enabled = fusionImageSupportsFullFrameSwitch;
				}
			}
			else
			{
				// With no image the checkbox is disabled and the box is cleared to the form's
				// background color.
				fullFrameCheckBox.Enabled = false;

				using (Graphics graphics = Graphics.FromImage(visibleLightPictureBox.Image))
				{
					graphics.FillRectangle(new SolidBrush(BackColor), graphics.VisibleClipBounds);
				}
			}
		}

		private void audioControlsResizeHandler()
		{
			if (audioAnnotationControlOnAnnotationsTab.Visible == true)
			{
				audioAnnotationControlOnAnnotationsTab.UpdateControls();

				// The annotations control is stretched down to 2 pixels above the audio control.
				// Example: annotations at Y 10 and audio control at Y 300 give a height of 288.
				annotationsCtrl.Size = new Size(annotationsCtrl.Size.Width, audioAnnotationControlOnAnnotationsTab.Location.Y - annotationsCtrl.Location.Y - 2);
			}

			if (audioAnnotationControlOnCommentsPage.Visible == true)
			{
				audioAnnotationControlOnCommentsPage.UpdateControls();

				// The comments control is sized the same way against the audio control on its tab.
				imageCommentsCtrl.Size = new Size(imageCommentsCtrl.Size.Width, audioAnnotationControlOnCommentsPage.Location.Y - imageCommentsCtrl.Location.Y - 2);
			}
		}

		#endregion

		#region Alpha controls

		private void OnNewFusion()
		{
			// Guards the checkbox handlers while their states are set from the fusion below.
			initializing = true;
			bool canFullFrame = false;
			bool fullFrame = false;

			if (fusion != null)
			{
				// The checkbox mirrors the fusion's current mode. It is disabled for movies and
				// for images that require picture-in-picture or full-screen mode.
				pictureInPictureCheckBox.Checked = Fusion.DisplayMode == FusionDisplayMode.PictureInPicture;

				if (ImageTypes.IRMovie == image.ImageType)
				{
					pictureInPictureCheckBox.Enabled = false;
				}
				
				if (image.FusionAttributes.IsPIPModeRequired || image.FusionAttributes.IsFSModeRequired)
				{
					pictureInPictureCheckBox.Enabled = false;
				}
			}

			//
			// Parallax
			//
			if (fusion != null && ((fusion as IFusion2).SupportsParallaxAdjustment))
			{
				// Without parallax support the control keeps whatever target it had before.
				parallaxAdjustmentCtrl.TargetImage = fusion;
			}

			//
			// Picture-in-Picture
			//
			IRImageCommonAttributes irImage = null;
			// Picture-in-picture support is read only when the loaded object is an IRImg.
			if (image.LoadableObject != null)
			{
				IRImg currentImage = image.LoadableObject as IRImg;
				if (currentImage != null)
				{
					irImage = currentImage;
				}
			}

			// Picture-in-picture is unsupported, so the fusion is forced to standard mode and full
			// frame is shown checked but cannot be changed.
			if (irImage != null && !irImage.IsPIPModeSupported)
			{
				pictureInPictureCheckBox.Checked = false;
				pictureInPictureCheckBox.Enabled = false;
				if (Fusion != null)
				{
					Fusion.DisplayMode = FusionDisplayMode.Standard;
				}
				fullFrame = true;
				canFullFrame = false;
			}
			else if (Fusion != null && image.SupportsControlImage)
			{
				// The full-frame switch is offered only when the cropped and full visible images
				// differ in size. Its checked state then follows the picture-in-picture checkbox.
				Size ScaledSize = new Size(-1, -1);

				Image croppedImage = Fusion.GetVisibleLightImage(ScaledSize, CropSize.Cropped, 0);
				Image fullImage = Fusion.GetVisibleLightImage(ScaledSize, CropSize.Full, 0);

				if (croppedImage != null && fullImage != null && croppedImage.Size != fullImage.Size)
				{
					fullFrame = true;
					canFullFrame = true;
				}

				if (pictureInPictureCheckBox.Checked)
				{
					fullFrame = true;
				}
				else
				{
					fullFrame = false;
				}
			}
			else
			{
				// Without a fusion or a control image, both checkboxes end unchecked and disabled.
				pictureInPictureCheckBox.Checked = false;
				pictureInPictureCheckBox.Enabled = false;
				fullFrame = false;
				canFullFrame = false;
			}

			fullFrameCheckBox.Checked = fullFrame;
			fullFrameCheckBox.Enabled = canFullFrame;
			// Saved so that visibleLightPictureBox_PaintOnce can enable the checkbox again later.
			FusionImageSupportsFullFrameSwitch = canFullFrame;
			initializing = false;
		}
		#endregion

		#region Photo Notes tab
		/// <summary>
		/// Resize the visible light to match the size of the IR image.  Also rotate the
		/// visible light 90 degrees to the left any time that the visible light picture is
		/// on the "right" side and the IR image has been rotate 90 degrees to the right.
		/// Is also the function that repositions the visible light picture in the middle
		/// so that it always looks nice.
		/// </summary>
		private void ResizeAndRotateVisibleLightPictureBox()
		{
			int vlY;
			int vlX;
			// The photo notes list takes the left quarter of the views tab at full height.
			int viewWidth = (int)(viewsTabCtrl.Width * 0.25);
			photoNotesVLImagesList.Bounds = new Rectangle(0, 0, viewWidth, viewsTabCtrl.Size.Height);
			// The box follows the image control's aspect ratio. When both sizes are zero the
			// division gives NaN, and the ratio falls back to the current bitmap's ratio and then
			// to 1.
			double aspectRatio = (double)imageCtrl.Width / (double)imageCtrl.Height;

			if (double.IsNaN(aspectRatio))
			{
				if (visibleLightPictureBox.Image != null)
				{
					aspectRatio = (double)visibleLightPictureBox.Image.Width / (double)visibleLightPictureBox.Image.Height;
				}
				if (double.IsNaN(aspectRatio) || aspectRatio <= 0)
				{
					aspectRatio = 1;
				}
			}

			// A selected reference image uses its own aspect ratio instead.
			if (photoNotesSelectedImageIndex != 0) {
				Image img = getSelectedVLReferenceImage();
				aspectRatio = (double)img.Width / (double)img.Height;
			}
			
			int viewHeight;
			// The widest the box can be after the list, the full-frame checkbox and the box
			// margins are subtracted from the tab width.
			int viewMaxWidth = viewsTabCtrl.Width - this.fullFrameCheckBox.Width - this.visibleLightPictureBox.Margin.Left - this.visibleLightPictureBox.Margin.Right - photoNotesVLImagesList.Size.Width;
			int cx;
			if (aspectRatio < 0)
			{
				viewHeight = visibleImageTab.Height - visibleLightPictureBox.Margin.Top - visibleLightPictureBox.Margin.Bottom;
				cx = (int)(aspectRatio * viewHeight);
			}
			else
			{
				// The visibleImageTab only occupies 2/3 of the container's width, therefore
				// the width is not derived from visibleImageTab.Width - visibleLightPictureBox.Margin.Left - visibleLightPictureBox.Margin.Right;
				viewHeight = visibleImageTab.Height - visibleLightPictureBox.Margin.Top - visibleLightPictureBox.Margin.Bottom; //   in fact, 2/3 the width are precisely equal to the height...
				// The height fills the tab and the width follows the ratio, shrinking to the
				// maximum when needed. Example: height 300 and ratio 1.333 give width 400; with a
				// maximum of 350, width 350 and height 262.
				cx = (int)(viewHeight * aspectRatio);

				if (cx > viewMaxWidth)
				{
					cx = viewMaxWidth;
					viewHeight = (int)(cx / aspectRatio);
				}
			}

			visibleLightPictureBox.Size = new Size(cx, viewHeight);
			// The box is centered below the image control's center and kept to the right of the
			// list. Example: control at X 50 and width 400 give center 250, and width 350 gives X
			// 75; with a list 120 wide, X becomes 121.
			vlX = (this.imageCtrl.Location.X  + this.imageCtrl.Width / 2 - cx / 2);

			if (vlX < 0) {
				vlX = 0;
			} else if (vlX < photoNotesVLImagesList.Size.Width) {
				vlX = photoNotesVLImagesList.Size.Width + 1;
			}
			
			visibleLightPictureBox.Location = new Point(vlX, visibleLightPictureBox.Margin.Top);
			// The full-frame checkbox sits 3 pixels to the right of the box.
			fullFrameCheckBox.Location = new Point(visibleLightPictureBox.Location.X + visibleLightPictureBox.Size.Width + 3, fullFrameCheckBox.Location.Y);

			// The photo notes list is rebuilt on every layout pass, so its thumbnails track the
			// current size and reference images.
			refreshPhotoNotesThumbnailandImages();
			
			if (viewsTabCtrl.Visible)
			{		
				// Composed only while visible, so hidden tabs do no image work.
				visibleLightPictureBox_PaintOnce();
			}
			visibleLightPictureBox.Invalidate();
		}

		/// <summary>
		/// Update the visible light picture box.
		/// Not called from the paint event so it is fine and is designed to causals
		/// refreshes from other places.  Like when the fullFrameCheckbox when the "full frame"
		/// property changes.
		/// </summary>
		private void UpdateVisibleLightPictureBox()
		{

				// Does nothing while the box is hidden; visibleLightPictureBox_VisibleChanged
				// calls it again when the box appears.
				if (visibleLightPictureBox.Visible)
				{
					visibleLightPictureBox_PaintOnce();
					visibleLightPictureBox.Invalidate();
				}
		}
		#endregion

		#region Palette

		private void MovePaletteScale()
		{
			// The palette scale is placed flush against the image control's right edge with the
			// same top and height. Example: control at (20,10) sized 400x300 puts the scale at
			// (420,10) with height 300.
			paletteScaleCtrl.Location = new Point(imageCtrl.Location.X + imageCtrl.Width, imageCtrl.Location.Y);
			paletteScaleCtrl.Size = new Size(paletteScaleCtrl.Size.Width, imageCtrl.Size.Height);
		}


		#endregion


		#region Windows Form Designer generated code
		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			this.components = new System.ComponentModel.Container();
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(ImageEditorForm));
			this.splitContainer = new System.Windows.Forms.SplitContainer();
			this.panelImageMoviePalette = new System.Windows.Forms.Panel();
			this.paletteScaleCtrl = new Selmetra.Thermography.SmartView.Components.PaletteScaleCtrl();
			this.imageCtrl = new Selmetra.Thermography.SmartView.Components.IsiImageCtrl();
			this.panelFusionSlider = new System.Windows.Forms.Panel();
			this.alphaCtrl = new Selmetra.Thermography.SmartView.Components.AlphaCtrl();
			this.panelMarkerRotateParallax = new System.Windows.Forms.Panel();
			this.markersToolbarCtrl = new Selmetra.Thermography.SmartView.Components.MarkersToolbarCtrl();
			this.buttonRotateCcw = new System.Windows.Forms.Button();
			this.buttonRotateCw = new System.Windows.Forms.Button();
			this.pictureInPictureCheckBox = new System.Windows.Forms.CheckBox();
			this.SeverityLabel = new System.Windows.Forms.Label();
			this.SeverityValueComboBox = new System.Windows.Forms.ComboBox();
			this.parallaxAdjustmentCtrl = new Selmetra.Thermography.SmartView.Components.ParallaxAdjustmentCtrl();
			this.horizontalDividerPictureBox = new System.Windows.Forms.PictureBox();
			this.viewsTabCtrl = new System.Windows.Forms.TabControl();
			this.imageInfoTab = new System.Windows.Forms.TabPage();
			this.imageInfoCtrl = new Selmetra.Thermography.SmartView.Components.ImageInfoCtrl();
			this.histogramTab = new System.Windows.Forms.TabPage();
			this.markersDataTab = new System.Windows.Forms.TabPage();
			this.markersDataCtrl = new Selmetra.Thermography.SmartView.Components.MarkerDataCtrl();
			this.graphTab = new System.Windows.Forms.TabPage();
			this.graphProfileCtrl = new Selmetra.Thermography.SmartView.Components.ProfileCtrl();
			this.visibleImageTab = new System.Windows.Forms.TabPage();
			this.photoNotesVLImagesList = new System.Windows.Forms.ListView();
			this.fullFrameCheckBox = new System.Windows.Forms.CheckBox();
			this.visibleLightPictureBox = new System.Windows.Forms.PictureBox();
			this.contextMenu = new System.Windows.Forms.ContextMenu();
			this.copyMenuItem = new System.Windows.Forms.MenuItem();
			this.okButton = new System.Windows.Forms.Button();
			this.cancelButton = new System.Windows.Forms.Button();
			this.buttonsPanel = new System.Windows.Forms.Panel();
			this.helpButton = new System.Windows.Forms.Button();
			this.applyButton = new System.Windows.Forms.Button();
			this.editorsPanel = new System.Windows.Forms.Panel();
			this.editorsTabCtrl = new System.Windows.Forms.TabControl();
			this.analysisTab = new System.Windows.Forms.TabPage();
			this.analysisCtrl = new Selmetra.Thermography.SmartView.Components.ImageAnalysisCtrl();
			this.annotationsTab = new System.Windows.Forms.TabPage();
			this.audioAnnotationControlOnAnnotationsTab = new Selmetra.Thermography.SmartView.Components.AudioAnnotationControl();
			this.annotationsCtrl = new Selmetra.Thermography.SmartView.Components.AnnotationsCtrl();
			this.referenceImagesTab = new System.Windows.Forms.TabPage();
			this.referenceImagesCtrl = new Selmetra.Thermography.SmartView.Components.ReferenceImagesCtrl();
			this.commentsTab = new System.Windows.Forms.TabPage();
			this.audioAnnotationControlOnCommentsPage = new Selmetra.Thermography.SmartView.Components.AudioAnnotationControl();
			this.imageHeaderCtrl = new Selmetra.Thermography.SmartView.Components.ImageHeaderCtrl();
			this.imageCommentsCtrl = new Selmetra.Thermography.SmartView.Components.ImageCommentsCtrl();
			this.panelImageVideoPalette = new System.Windows.Forms.Panel();
			this.toolTip1 = new System.Windows.Forms.ToolTip(this.components);
			((System.ComponentModel.ISupportInitialize)(this.splitContainer)).BeginInit();
			this.splitContainer.Panel1.SuspendLayout();
			this.splitContainer.Panel2.SuspendLayout();
			this.splitContainer.SuspendLayout();
			this.panelImageMoviePalette.SuspendLayout();
			this.panelFusionSlider.SuspendLayout();
			this.panelMarkerRotateParallax.SuspendLayout();
			((System.ComponentModel.ISupportInitialize)(this.horizontalDividerPictureBox)).BeginInit();
			this.viewsTabCtrl.SuspendLayout();
			this.imageInfoTab.SuspendLayout();
			this.markersDataTab.SuspendLayout();
			this.graphTab.SuspendLayout();
			this.visibleImageTab.SuspendLayout();
			((System.ComponentModel.ISupportInitialize)(this.visibleLightPictureBox)).BeginInit();
			this.buttonsPanel.SuspendLayout();
			this.editorsPanel.SuspendLayout();
			this.editorsTabCtrl.SuspendLayout();
			this.analysisTab.SuspendLayout();
			this.annotationsTab.SuspendLayout();
			this.referenceImagesTab.SuspendLayout();
			this.commentsTab.SuspendLayout();
			this.SuspendLayout();
			// 
			// splitContainer
			// 
			resources.ApplyResources(this.splitContainer, "splitContainer");
			this.splitContainer.Name = "splitContainer";
			// 
			// splitContainer.Panel1
			// 
			this.splitContainer.Panel1.Controls.Add(this.panelImageMoviePalette);
			this.splitContainer.Panel1.Controls.Add(this.panelFusionSlider);
			this.splitContainer.Panel1.Controls.Add(this.panelMarkerRotateParallax);
			this.splitContainer.Panel1.Controls.Add(this.horizontalDividerPictureBox);
			resources.ApplyResources(this.splitContainer.Panel1, "splitContainer.Panel1");
			this.splitContainer.Panel1.SizeChanged += new System.EventHandler(this.splitContainer_Panel1_SizeChanged);
			// 
			// splitContainer.Panel2
			// 
			this.splitContainer.Panel2.Controls.Add(this.viewsTabCtrl);
			resources.ApplyResources(this.splitContainer.Panel2, "splitContainer.Panel2");
			this.splitContainer.Panel2.SizeChanged += new System.EventHandler(this.splitContainer_Panel2_SizeChanged);
			this.splitContainer.SizeChanged += new System.EventHandler(this.splitContainer_SizeChanged);
			this.splitContainer.Resize += new System.EventHandler(this.splitContainer_Resize);
			// 
			// panelImageMoviePalette
			// 
			this.panelImageMoviePalette.Controls.Add(this.paletteScaleCtrl);
			this.panelImageMoviePalette.Controls.Add(this.imageCtrl);
			this.movieHost = NewMovieHost(resources);
			resources.ApplyResources(this.panelImageMoviePalette, "panelImageMoviePalette");
			this.panelImageMoviePalette.Name = "panelImageMoviePalette";
			// 
			// paletteScaleCtrl
			// 
			resources.ApplyResources(this.paletteScaleCtrl, "paletteScaleCtrl");
			this.paletteScaleCtrl.Fusion = null;
			this.paletteScaleCtrl.IsothermTicks = false;
			this.paletteScaleCtrl.Name = "paletteScaleCtrl";
			this.paletteScaleCtrl.PaletteInterface = null;
			// 
			// imageCtrl
			// 
			this.imageCtrl.Angle = 0F;
			this.imageCtrl.AutoEditMarkerProperties = false;
			resources.ApplyResources(this.imageCtrl, "imageCtrl");
			this.imageCtrl.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
			this.imageCtrl.Cursor = System.Windows.Forms.Cursors.Default;
			this.imageCtrl.MarkerMouseMode = Selmetra.Thermography.SmartView.Components.MarkerTypes.ShapeMarker;
			this.imageCtrl.MouseMoveDrawingMarker = false;
			this.imageCtrl.MovieFrameIndex = 0;
			this.imageCtrl.Name = "imageCtrl";
			this.imageCtrl.MouseDown += new MouseEventHandler(imageCtrl_MouseDown);
			// 
			// panelFusionSlider
			// 
			this.panelFusionSlider.Controls.Add(this.alphaCtrl);
			resources.ApplyResources(this.panelFusionSlider, "panelFusionSlider");
			this.panelFusionSlider.Name = "panelFusionSlider";
			// 
			// alphaCtrl
			// 
			resources.ApplyResources(this.alphaCtrl, "alphaCtrl");
			this.alphaCtrl.Name = "alphaCtrl";
			// 
			// panelMarkerRotateParallax
			// 
			this.panelMarkerRotateParallax.Controls.Add(this.markersToolbarCtrl);
			this.panelMarkerRotateParallax.Controls.Add(this.buttonRotateCcw);
			this.panelMarkerRotateParallax.Controls.Add(this.buttonRotateCw);
			this.panelMarkerRotateParallax.Controls.Add(this.pictureInPictureCheckBox);
			this.panelMarkerRotateParallax.Controls.Add(this.SeverityLabel);
			this.panelMarkerRotateParallax.Controls.Add(this.SeverityValueComboBox);
			this.panelMarkerRotateParallax.Controls.Add(this.parallaxAdjustmentCtrl);
			resources.ApplyResources(this.panelMarkerRotateParallax, "panelMarkerRotateParallax");
			this.panelMarkerRotateParallax.Name = "panelMarkerRotateParallax";
			// 
			// markersToolbarCtrl
			// 
			resources.ApplyResources(this.markersToolbarCtrl, "markersToolbarCtrl");
			this.markersToolbarCtrl.IsiImageCtrl = null;
			this.markersToolbarCtrl.Name = "markersToolbarCtrl";
			// 
			// buttonRotateCcw
			// 
			resources.ApplyResources(this.buttonRotateCcw, "buttonRotateCcw");
			this.buttonRotateCcw.Image = Selmetra.Thermography.SmartView.Properties.Resources.rotateLEFT;
			this.buttonRotateCcw.Name = "buttonRotateCcw";
			this.buttonRotateCcw.UseVisualStyleBackColor = true;
			this.buttonRotateCcw.Click += new EventHandler(this.ButtonRotateCcwClick);
			// 
			// buttonRotateCw
			// 
			resources.ApplyResources(this.buttonRotateCw, "buttonRotateCw");
			this.buttonRotateCw.Image = Selmetra.Thermography.SmartView.Properties.Resources.rotateRIGHT;
			this.buttonRotateCw.Name = "buttonRotateCw";
			this.toolTip1.SetToolTip(this.buttonRotateCw, resources.GetString("buttonRotateCw.ToolTip"));
			this.buttonRotateCw.UseVisualStyleBackColor = true;
			this.buttonRotateCw.Click += new EventHandler(this.ButtonRotateCwClick);
			// 
			// pictureInPictureCheckBox
			// 
			resources.ApplyResources(this.pictureInPictureCheckBox, "pictureInPictureCheckBox");
			this.pictureInPictureCheckBox.Name = "pictureInPictureCheckBox";
			this.pictureInPictureCheckBox.UseVisualStyleBackColor = true;
			this.pictureInPictureCheckBox.CheckedChanged += new EventHandler(this.pictureInPictureCheckBox_CheckedChanged);
			// 
			// SeverityLabel
			// 
			resources.ApplyResources(this.SeverityLabel, "SeverityLabel");
			this.SeverityLabel.Name = "SeverityLabel";
			// 
			// SeverityValueComboBox
			// 
			resources.ApplyResources(this.SeverityValueComboBox, "SeverityValueComboBox");
			this.SeverityValueComboBox.Name = "SeverityValueComboBox";
			this.SeverityValueComboBox.SelectedIndexChanged += new System.EventHandler(this.SeverityValueComboBox_SelectedIndexChanged);
			// 
			// parallaxAdjustmentCtrl
			// 
			resources.ApplyResources(this.parallaxAdjustmentCtrl, "parallaxAdjustmentCtrl");
			this.parallaxAdjustmentCtrl.Name = "parallaxAdjustmentCtrl";
			this.parallaxAdjustmentCtrl.Changed += new ParallaxAdjustmentCtrl.ParallaxChanged(this.parallaxAdjustmentCtrl_Changed);
			// 
			// horizontalDividerPictureBox
			// 
			this.horizontalDividerPictureBox.BackColor = System.Drawing.SystemColors.ControlDark;
			resources.ApplyResources(this.horizontalDividerPictureBox, "horizontalDividerPictureBox");
			this.horizontalDividerPictureBox.Name = "horizontalDividerPictureBox";
			this.horizontalDividerPictureBox.TabStop = false;
			// 
			// viewsTabCtrl
			// 
			this.viewsTabCtrl.Controls.Add(this.imageInfoTab);
			this.viewsTabCtrl.Controls.Add(this.histogramTab);
			this.viewsTabCtrl.Controls.Add(this.markersDataTab);
			this.viewsTabCtrl.Controls.Add(this.graphTab);
			this.viewsTabCtrl.Controls.Add(this.visibleImageTab);
			resources.ApplyResources(this.viewsTabCtrl, "viewsTabCtrl");
			this.viewsTabCtrl.Name = "viewsTabCtrl";
			this.viewsTabCtrl.SelectedIndex = 0;
			this.viewsTabCtrl.SizeChanged += new System.EventHandler(this.viewsTabCtrl_SizeChanged);
			this.viewsTabCtrl.VisibleChanged += new System.EventHandler(this.viewsTabCtrl_VisibleChanged);
			this.viewsTabCtrl.Resize += new System.EventHandler(this.viewsTabCtrl_Resize);
			// 
			// imageInfoTab
			// 
			this.imageInfoTab.Controls.Add(this.imageInfoCtrl);
			resources.ApplyResources(this.imageInfoTab, "imageInfoTab");
			this.imageInfoTab.Name = "imageInfoTab";
			this.imageInfoTab.UseVisualStyleBackColor = true;
			// 
			// imageInfoCtrl
			// 
			resources.ApplyResources(this.imageInfoCtrl, "imageInfoCtrl");
			this.imageInfoCtrl.Name = "imageInfoCtrl";
			// 
			// histogramTab
			// 
			resources.ApplyResources(this.histogramTab, "histogramTab");
			this.histogramTab.Name = "histogramTab";

			// 
			// markersDataTab
			// 
			this.markersDataTab.Controls.Add(this.markersDataCtrl);
			resources.ApplyResources(this.markersDataTab, "markersDataTab");
			this.markersDataTab.Name = "markersDataTab";
			this.markersDataTab.UseVisualStyleBackColor = true;
			// 
			// markersDataCtrl
			// 
			this.markersDataCtrl.AllowMarkerChanges = true;
			resources.ApplyResources(this.markersDataCtrl, "markersDataCtrl");
			this.markersDataCtrl.Name = "markersDataCtrl";
			// 
			// graphTab
			// 
			this.graphTab.Controls.Add(this.graphProfileCtrl);
			resources.ApplyResources(this.graphTab, "graphTab");
			this.graphTab.Name = "graphTab";
			this.graphTab.UseVisualStyleBackColor = true;
			// 
			// graphProfileCtrl
			// 
			resources.ApplyResources(this.graphProfileCtrl, "graphProfileCtrl");
			this.graphProfileCtrl.ChartType = Selmetra.Thermography.SmartView.Components.ProfileCtrl.ChartTypes.Line;
			this.graphProfileCtrl.CurrentFrameBackgroundImage = null;
			this.graphProfileCtrl.CurrentFrameIndex = 0;
			this.graphProfileCtrl.Fusion = null;
			this.graphProfileCtrl.IsiImage = null;
			this.graphProfileCtrl.MarkersInterface = null;
			this.graphProfileCtrl.Name = "graphProfileCtrl";
			this.graphProfileCtrl.PaletteInterface = null;
			this.graphProfileCtrl.TemperatureUnit = ((Selmetra.Thermography.IRAccess.TemperatureUnit)(Selmetra.Thermography.IRAccess.TemperatureUnit.Fahrenheit));

			// 
			// visibleImageTab
			// 
			this.visibleImageTab.Controls.Add(this.photoNotesVLImagesList);
			this.visibleImageTab.Controls.Add(this.fullFrameCheckBox);
			this.visibleImageTab.Controls.Add(this.visibleLightPictureBox);
			resources.ApplyResources(this.visibleImageTab, "visibleImageTab");
			this.visibleImageTab.Name = "visibleImageTab";
			this.visibleImageTab.UseVisualStyleBackColor = true;
			// 
			// photoNotesVLImagesList
			// 
			this.photoNotesVLImagesList.HideSelection = false;
			resources.ApplyResources(this.photoNotesVLImagesList, "photoNotesVLImagesList");
			this.photoNotesVLImagesList.Name = "photoNotesVLImagesList";
			this.photoNotesVLImagesList.UseCompatibleStateImageBehavior = false;
			this.photoNotesVLImagesList.MouseClick += new System.Windows.Forms.MouseEventHandler(this.photoNotesVLImagesList_MouseClick);
			// 
			// fullFrameCheckBox
			// 
			resources.ApplyResources(this.fullFrameCheckBox, "fullFrameCheckBox");
			this.fullFrameCheckBox.Name = "fullFrameCheckBox";
			this.fullFrameCheckBox.UseVisualStyleBackColor = true;
			this.fullFrameCheckBox.CheckedChanged += new System.EventHandler(this.fullFrameCheckBox_CheckedChanged);
			// 
			// visibleLightPictureBox
			// 
			this.visibleLightPictureBox.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
			this.visibleLightPictureBox.ContextMenu = this.contextMenu;
			resources.ApplyResources(this.visibleLightPictureBox, "visibleLightPictureBox");
			this.visibleLightPictureBox.Name = "visibleLightPictureBox";
			this.visibleLightPictureBox.TabStop = false;
			this.visibleLightPictureBox.VisibleChanged += new System.EventHandler(this.visibleLightPictureBox_VisibleChanged);
			// 
			// contextMenu
			// 
			this.contextMenu.MenuItems.AddRange(new System.Windows.Forms.MenuItem[] {
			this.copyMenuItem});
			// 
			// copyMenuItem
			// 
			this.copyMenuItem.Index = 0;
			resources.ApplyResources(this.copyMenuItem, "copyMenuItem");
			this.copyMenuItem.Click += new System.EventHandler(this.copyMenuItem_Click);
			// 
			// okButton
			// 
			resources.ApplyResources(this.okButton, "okButton");
			this.okButton.DialogResult = System.Windows.Forms.DialogResult.OK;
			this.okButton.Name = "okButton";
			this.okButton.Click += new System.EventHandler(this.okButton_Click);
			// 
			// cancelButton
			// 
			resources.ApplyResources(this.cancelButton, "cancelButton");
			this.cancelButton.DialogResult = System.Windows.Forms.DialogResult.Cancel;
			this.cancelButton.Name = "cancelButton";
			this.cancelButton.Click += new System.EventHandler(this.cancelButton_Click);
			// 
			// buttonsPanel
			// 
			this.buttonsPanel.Controls.Add(this.helpButton);
			this.buttonsPanel.Controls.Add(this.okButton);
			this.buttonsPanel.Controls.Add(this.cancelButton);
			this.buttonsPanel.Controls.Add(this.applyButton);
			resources.ApplyResources(this.buttonsPanel, "buttonsPanel");
			this.buttonsPanel.Name = "buttonsPanel";
			// 
			// helpButton
			// 
			resources.ApplyResources(this.helpButton, "helpButton");
			this.helpButton.Name = "helpButton";
			this.helpButton.Click += new System.EventHandler(this.helpButton_Click);
			// 
			// applyButton
			// 
			resources.ApplyResources(this.applyButton, "applyButton");
			this.applyButton.Name = "applyButton";
			this.applyButton.Click += new System.EventHandler(this.applyButton_Click);
			// 
			// editorsPanel
			// 
			this.editorsPanel.Controls.Add(this.editorsTabCtrl);
			resources.ApplyResources(this.editorsPanel, "editorsPanel");
			this.editorsPanel.Name = "editorsPanel";
			// 
			// editorsTabCtrl
			// 
			this.editorsTabCtrl.Controls.Add(this.analysisTab);
			this.editorsTabCtrl.Controls.Add(this.annotationsTab);
			this.editorsTabCtrl.Controls.Add(this.referenceImagesTab);
			this.editorsTabCtrl.Controls.Add(this.commentsTab);
			resources.ApplyResources(this.editorsTabCtrl, "editorsTabCtrl");
			this.editorsTabCtrl.Name = "editorsTabCtrl";
			this.editorsTabCtrl.SelectedIndex = 0;
			this.editorsTabCtrl.VisibleChanged += new System.EventHandler(this.editorsTabCtrl_VisibleChanged);
			this.editorsTabCtrl.Resize += new System.EventHandler(this.editorsTabCtrl_Resize);
			// 
			// analysisTab
			// 
			this.analysisTab.Controls.Add(this.analysisCtrl);
			resources.ApplyResources(this.analysisTab, "analysisTab");
			this.analysisTab.Name = "analysisTab";
			this.analysisTab.UseVisualStyleBackColor = true;
			// 
			// analysisCtrl
			// 
			this.analysisCtrl.BorderStyle = System.Windows.Forms.BorderStyle.Fixed3D;
			this.analysisCtrl.EmissivityInterface = null;
			this.analysisCtrl.EnableColorAlarm = true;
			this.analysisCtrl.Fusion = null;
			this.analysisCtrl.IsiImageCtrl = null;
			resources.ApplyResources(this.analysisCtrl, "analysisCtrl");
			this.analysisCtrl.MarkersInterface = null;
			this.analysisCtrl.Name = "analysisCtrl";
			this.analysisCtrl.PaletteScaleCtrl = null;
			this.analysisCtrl.RescaleLevelSpanButton_FullTimeAutoEnabled = false;
			this.analysisCtrl.ShowMarkers = false;
			// 
			// annotationsTab
			// 
			this.annotationsTab.Controls.Add(this.audioAnnotationControlOnAnnotationsTab);
			this.annotationsTab.Controls.Add(this.annotationsCtrl);
			resources.ApplyResources(this.annotationsTab, "annotationsTab");
			this.annotationsTab.Name = "annotationsTab";
			this.annotationsTab.UseVisualStyleBackColor = true;
			// 
			// audioAnnotationControlOnAnnotationsTab
			// 
			this.audioAnnotationControlOnAnnotationsTab.ImportExportFolder = "C:\\";
			resources.ApplyResources(this.audioAnnotationControlOnAnnotationsTab, "audioAnnotationControlOnAnnotationsTab");
			this.audioAnnotationControlOnAnnotationsTab.Name = "audioAnnotationControlOnAnnotationsTab";
			// 
			// annotationsCtrl
			// 
			this.annotationsCtrl.AllowDrop = true;
			this.annotationsCtrl.AllowFileCommands = false;
			this.annotationsCtrl.Dirty = false;
			resources.ApplyResources(this.annotationsCtrl, "annotationsCtrl");
			this.annotationsCtrl.Editable = true;
			this.annotationsCtrl.Name = "annotationsCtrl";
			this.annotationsCtrl.SizeChanged += new EventHandler(this.annotationsCtrl_SizeChanged);
			this.annotationsCtrl.VisibleChanged += new System.EventHandler(this.annotationsCtrl_VisibleChanged);
			this.annotationsCtrl.DragEnter += new System.Windows.Forms.DragEventHandler(this.annotationsCtrl_DragEnter);
			// 
			// referenceImagesTab
			// 
			this.referenceImagesTab.Controls.Add(this.referenceImagesCtrl);
			resources.ApplyResources(this.referenceImagesTab, "referenceImagesTab");
			this.referenceImagesTab.Name = "referenceImagesTab";
			this.referenceImagesTab.UseVisualStyleBackColor = true;
			// 
			// referenceImagesCtrl
			// 
			resources.ApplyResources(this.referenceImagesCtrl, "referenceImagesCtrl");
			this.referenceImagesCtrl.ImageSize = new System.Drawing.Size(40, 30);
			this.referenceImagesCtrl.InfraredImagesFolder = null;
			this.referenceImagesCtrl.Name = "referenceImagesCtrl";
			this.referenceImagesCtrl.VisibleLightImagesFolder = null;
			this.referenceImagesCtrl.InfraredImageFolderChanged += new System.EventHandler(this.referenceImagesCtrl_InfraredImageFolderChanged);
			this.referenceImagesCtrl.VisibleLightImageFolderChanged += new System.EventHandler(this.referenceImagesCtrl_VisibleLightImageFolderChanged);
			// 
			// commentsTab
			// 
			this.commentsTab.Controls.Add(this.audioAnnotationControlOnCommentsPage);
			this.commentsTab.Controls.Add(this.imageHeaderCtrl);
			this.commentsTab.Controls.Add(this.imageCommentsCtrl);
			resources.ApplyResources(this.commentsTab, "commentsTab");
			this.commentsTab.Name = "commentsTab";
			this.commentsTab.UseVisualStyleBackColor = true;
			// 
			// audioAnnotationControlOnCommentsPage
			// 
			this.audioAnnotationControlOnCommentsPage.ImportExportFolder = "C:\\";
			resources.ApplyResources(this.audioAnnotationControlOnCommentsPage, "audioAnnotationControlOnCommentsPage");
			this.audioAnnotationControlOnCommentsPage.Name = "audioAnnotationControlOnCommentsPage";
			this.audioAnnotationControlOnCommentsPage.VisibleChanged += new System.EventHandler(this.audioAnnotationControlOnCommentsPage_VisibleChanged);
			// 
			// imageHeaderCtrl
			// 
			resources.ApplyResources(this.imageHeaderCtrl, "imageHeaderCtrl");
			this.imageHeaderCtrl.Name = "imageHeaderCtrl";
			// 
			// imageCommentsCtrl
			// 
			resources.ApplyResources(this.imageCommentsCtrl, "imageCommentsCtrl");
			this.imageCommentsCtrl.Name = "imageCommentsCtrl";
			// 
			// panelImageVideoPalette
			// 
			resources.ApplyResources(this.panelImageVideoPalette, "panelImageVideoPalette");
			this.panelImageVideoPalette.Name = "panelImageVideoPalette";
			// 
			// ImageEditorForm
			// 
			this.AcceptButton = this.okButton;
			resources.ApplyResources(this, "$this");
			this.CancelButton = this.cancelButton;
			this.Controls.Add(this.splitContainer);
			this.Controls.Add(this.editorsPanel);
			this.Controls.Add(this.buttonsPanel);
			this.MinimizeBox = false;
			this.Name = "ImageEditorForm";
			this.Deactivate += new System.EventHandler(this.ImageEditorForm_Deactivate);
			this.Load += new System.EventHandler(this.OnThisLoad);
			this.LocationChanged += new System.EventHandler(this.ImageEditorForm_LocationChanged);
			this.splitContainer.Panel1.ResumeLayout(false);
			this.splitContainer.Panel2.ResumeLayout(false);
			((System.ComponentModel.ISupportInitialize)(this.splitContainer)).EndInit();
			this.splitContainer.ResumeLayout(false);
			this.panelImageMoviePalette.ResumeLayout(false);
			this.panelFusionSlider.ResumeLayout(false);
			this.panelMarkerRotateParallax.ResumeLayout(false);
			((System.ComponentModel.ISupportInitialize)(this.horizontalDividerPictureBox)).EndInit();
			this.viewsTabCtrl.ResumeLayout(false);
			this.imageInfoTab.ResumeLayout(false);
			this.markersDataTab.ResumeLayout(false);
			this.graphTab.ResumeLayout(false);
			this.graphTab.PerformLayout();
			this.visibleImageTab.ResumeLayout(false);
			this.visibleImageTab.PerformLayout();
			((System.ComponentModel.ISupportInitialize)(this.visibleLightPictureBox)).EndInit();
			this.buttonsPanel.ResumeLayout(false);
			this.editorsPanel.ResumeLayout(false);
			this.editorsTabCtrl.ResumeLayout(false);
			this.analysisTab.ResumeLayout(false);
			this.annotationsTab.ResumeLayout(false);
			this.referenceImagesTab.ResumeLayout(false);
			this.commentsTab.ResumeLayout(false);
			this.ResumeLayout(false);

		}
		#endregion

		private void SeverityValueComboBox_SelectedIndexChanged(object sender, EventArgs e)
		{
			// Writes every selection through to the image, including the selections the IsiImage
			// setter makes in code.
			if (_objImageInfo != null && SeverityValueComboBox.SelectedValue != null)
			{
				_objImageInfo.Severity = SeverityValueComboBox.SelectedValue.ToString();
			}
		}

		private void paletteScaleCtrl_Load(object sender, EventArgs e)
		{

		}

		private void buttonExportIS2_Click(object sender, EventArgs e)
		{
			// Passes the file name, the loaded movie object and the movie control to
			// MovieUtilities.ExportIS2FromIS3.
			IRMovieObject IRMovObj = image.LoadableObject as IRMovieObject;
			MovieUtilities.ExportIS2FromIS3((image as IIsiImageFile).FileName, IRMovObj, this.movieControl1);
		}

		private void MovieFrameRequestHandler() {
			  bool restartMovie = false;
			  // A playing movie is paused during the export and restarted afterwards; a paused
			  // movie stays paused.
			  if (movieControl1.CurrentPlayState == MovieControlLibrary.MovieControl.moviePlayState.playing) {
	              restartMovie = true;
				  movieControl1.pauseMovie();
			  }

			  IRMovieObject IRMovObj = image.LoadableObject as IRMovieObject;
			  MovieUtilities.ExportIS2FromIS3((image as IIsiImageFile).FileName, IRMovObj, this.movieControl1);
			
			  if (restartMovie) {
				  movieControl1.playMovie();
			  }
		}

		private void photoNotesVLImagesList_MouseClick(object sender, MouseEventArgs e)
		{
			// A click that leaves nothing selected keeps the previous choice.
			if (photoNotesVLImagesList.SelectedIndices.Count > 0)
			{
				// Rebuilding the layout applies the new image's aspect ratio and redraws the box.
				this.photoNotesSelectedImageIndex = photoNotesVLImagesList.SelectedIndices[0];
				this.ResizeAndRotateVisibleLightPictureBox();
				this.visibleLightPictureBox.Invalidate();
			}
		}

		private Image getSelectedVLReferenceImage()
		{
			Image img = null;
			// Returns the main image of the first selected entry's reference image, or null when
			// nothing is selected.
			if (photoNotesVLImagesList.SelectedIndices.Count > 0)
			{
				int imageIndex = photoNotesVLImagesList.SelectedIndices[0];
				img = (photoNotesVLImagesList.Items[imageIndex].Tag as IReferenceImage).IsiImage.MainImage;
			}
			return img;
		}


		private void refreshPhotoNotesThumbnailandImages() {
			// The previous image list is emptied and detached before a new one is built.
			photoNotesVLImagesList.Items.Clear();
			if (photoNotesVLImagesList.LargeImageList != null)
			{
				photoNotesVLImagesList.LargeImageList.Images.Clear();
				photoNotesVLImagesList.LargeImageList = null;
			}
            ImageList largeImageList = new ImageList();
            largeImageList.ColorDepth = ColorDepth.Depth32Bit;
			// Thumbnails are square, 66% of the list's client width and capped at 256. Example:
			// width 300 gives 198; width 500 gives 330, capped to 256.
			int photoNotesListImageDim = (int)(photoNotesVLImagesList.ClientSize.Width * .66); // equal 2/3 width of the parent control minus fudge factor for item border
			if (photoNotesListImageDim > 256) {
				photoNotesListImageDim = 256;
			}
			largeImageList.ImageSize = new System.Drawing.Size(photoNotesListImageDim, photoNotesListImageDim);
			
			// create the first image, which will either be the primary visible light image or the first frame image of an IR video.
			
			if (imageCtrl != null
			    && imageCtrl.IsiImage != null
			    && imageCtrl.IsiImage.ImageType == ImageTypes.IRMovie) // IR video: get the extracted frame, then draw it contained
			{
				
				// For movies slot 0 holds the extracted visible frame, wrapped as a reference
				// image so that getSelectedVLReferenceImage can return it.
				Bitmap movieControlImage = this.getVLControlImageForMovie(photoNotesListImageDim);
				Bitmap scaledImage = this.referenceImagesCtrl.DrawImageIntoBitmap(movieControlImage, largeImageList.ImageSize);
				largeImageList.Images.Add(scaledImage);
				ReferenceImageFromImage photonNotesRIReference = new ReferenceImageFromImage(movieControlImage, IReferenceImageType.VLImage, true);
				photonNotesRIReference.IsiImage.MainImage = movieControlImage;
				string vlLabel = LanguageLookup.GetString("VISIBLE_LIGHT_REFERENCE_IMAGE");
				photoNotesVLImagesList.Items.Add(vlLabel, PhotoNotesControlImageIndex);
				ListViewItem vlItem = photoNotesVLImagesList.Items[PhotoNotesControlImageIndex];
				vlItem.Tag = photonNotesRIReference;
				vlItem.Selected = false; // will set to true later for the main camera image.
				
			}
			
			// Draw images for this saved vl mutilimage
			if (referenceImagesCtrl.VisibleReferenceImages != null)
			{
				// Reference images follow slot 0 for movies. For stills there is no control entry,
				// so the first reference image takes index 0.
				int noOfRefIms = referenceImagesCtrl.VisibleReferenceImages.Count;
				int imageNo = 0;
				int listItemIndex = photoNotesVLImagesList.Items.Count;
				while (imageNo < noOfRefIms)
				{
					Bitmap bitmap = referenceImagesCtrl.DrawImageIntoBitmap((Bitmap)referenceImagesCtrl.VisibleReferenceImages[imageNo].IsiImage.MainImage, largeImageList.ImageSize);
					largeImageList.Images.Add(bitmap);
					IReferenceImage refImage = referenceImagesCtrl.VisibleReferenceImages[imageNo];
					string label = refImage.Label;
					photoNotesVLImagesList.Items.Add(label, listItemIndex);
					ListViewItem refListItem = photoNotesVLImagesList.Items[listItemIndex];
					refListItem.Tag = refImage;
					
					// Restores the earlier selection by index across the rebuild.
					if (photoNotesSelectedImageIndex == listItemIndex)
					{
						refListItem.Selected = true;
					}
					else
					{
						refListItem.Selected = false;
					}

					imageNo++;
					listItemIndex++;
				}
			}		
			if (photoNotesVLImagesList.Items.Count > 0)
			{
				// must do this after adding the items to the List
				photoNotesVLImagesList.LargeImageList = largeImageList;
				// When nothing is selected, the first entry is selected and the index is reset to
				// 0.
				if (photoNotesVLImagesList.SelectedIndices.Count <= 0 ||
				    photoNotesVLImagesList.SelectedIndices[0] > photoNotesVLImagesList.Items.Count)
				{
					photoNotesSelectedImageIndex = 0;
					photoNotesVLImagesList.Items[0].Selected = true;
				}
			}
			this.photoNotesVLImagesList.Invalidate();
		}

		private Bitmap getVLControlImageForMovie(int thumbNailDim)
		{
			Bitmap image = null;
			// Uses the movie's extracted frame when one is available, otherwise a black square of
			// the thumbnail size.
			if (movieControl1 != null && movieControl1.MovieOpenedOK)
			{	
				image = movieControl1.ExtractBitmapFrameFromAVIAsBitmap(1);
			} 
			if (image == null)
			{
				image = new Bitmap(thumbNailDim, thumbNailDim);
				using (Graphics g = Graphics.FromImage(image))
				{
					g.Clear(Color.Black);
				}
			}
			return image;
		}



		private void ImageEditorForm_LocationChanged(object sender, EventArgs e)
		{
			refreshOtherForms();
		}

		private void ImageEditorForm_Deactivate(object sender, EventArgs e)
		{
			refreshOtherForms();
		}

		private void refreshOtherForms()
		{
			// Invalidates, updates and refreshes the main form, so it repaints at once when the
			// editor moves or loses focus.
			if (this.ApplicationMainForm != null) {
				this.ApplicationMainForm.Invalidate();
				this.ApplicationMainForm.Update();
				this.ApplicationMainForm.Refresh();
			}
		}

		private void SetTemperatureUnit()
		{
			if (imageCtrl == null)
			{
				return;
			}

			// Uses the user's unit, or ultra contrast when the palette requires it, for the image
			// control, the movie host and every marker.
			TemperatureUnit units = Selmetra.Thermography.SmartView.Properties.Settings.Default.TemperatureUnit;
			IRadiometricPalette stats = IsiImage as IRadiometricPalette;
			if (stats != null && stats.UltraContrastRequired)
			{
				units = TemperatureUnit.UltraContrast;
			}
			imageCtrl.TemperatureUnit = units;
			if (movieHost != null) movieHost.DisplayTemperatureUnits = units;

			Components.IMarkers markersContainer = IsiImage as Components.IMarkers;
			if (markersContainer != null)
			{
				markersContainer.SetTemperatureUnit(units);
				imageCtrl.Invalidate();
			}
		}

		private void imageCtrl_MouseDown(object sender, MouseEventArgs e) {
			// A right click opens the visible-light edit dialog, but only for the four listed
			// camera types. The dialog starts from the original control bitmap and the current
			// brightness and sharpness, and both are written back only on OK.
			if (e.Button == MouseButtons.Right) {
				bool isEditableCameraType = false;
				CameraType_Interface camInfo = this.imageCtrl.IsiImage as CameraType_Interface;
				if (null != camInfo) {
					CameraType_enum itsType = camInfo.CameraType;
					if (itsType == CameraType_enum.RTV ||
					    itsType == CameraType_enum.NemesisOLD ||
					    itsType == CameraType_enum.NemesisD50 ||
					    itsType == CameraType_enum.NemesisQ20)
					{
						isEditableCameraType = true;
					}
				}
				
				if (isEditableCameraType) {
					object visibleLightImageData = (this.imageCtrl.IsiImage.LoadableObject as IRImg).GetOriginalControlImageBitmap(IRAccess.BITMAP_OBJECT_TYPE.DEFAULT, -1, -1);
					// Images without an original control bitmap open no dialog.
					if (visibleLightImageData == null) {
						return;
					}
					Image visibleLightImage = visibleLightImageData as Image;
					
					double degree = this.imageCtrl.IsiImage.VisualLightBrightnessLevel;
					double level = this.imageCtrl.IsiImage.VisualLightImageSharpnessLevel;
					
					VisualLightEditDialog visualLightEditDialog = new VisualLightEditDialog(visibleLightImage, degree, level);
					if (visualLightEditDialog.ShowDialog() == DialogResult.OK) {
						degree = visualLightEditDialog.BrightnessLevel;
						this.imageCtrl.IsiImage.VisualLightBrightnessLevel = degree;
						level = visualLightEditDialog.ImageSharpnessLevel;
						this.imageCtrl.IsiImage.VisualLightImageSharpnessLevel = level;
					}
					
				}
			}
		}
	}
}
