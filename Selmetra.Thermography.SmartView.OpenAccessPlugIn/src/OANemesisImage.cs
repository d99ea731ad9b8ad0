using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using Selmetra.Thermography.IRAccess;
using Selmetra.Thermography.SmartView.Components;
using Selmetra.Thermography.SmartView.Interfaces.CameraTypes;

namespace Selmetra.Thermography.SmartView.OpenAccessPlugIn
{
    /// <summary>
    /// Domain object for a Nemesis image.
    /// </summary>
    public partial class OANemesisImage : IsiImage, IIsiImageFile, IAnnotationsContainer, IEmissivity, IFusion2, IFusion, IHistogram, IImageInfo, IInfraredImage, IMarkers, IRadiometricPalette, ISimplePalette, IRadiometric, IReferenceImagesContainer, IAudioAnnotationContainer, ICapabilities, IRSensorBulkData, CameraType_Interface, CompassData, GPSData, AirTemperatureData, RelativeHumidityData, FusionImageDrawingAttributes
    {
        /// <summary>
        /// Defines the standard (SuperIR) IR sensor width
        /// </summary>
        public const uint IR_SENSOR_WIDTH = 320;

        /// <summary>
        /// Defines the standard (SuperIR) IR sensor height
        /// </summary>
        public const uint IR_SENSOR_HEIGHT = 240;

        /// <summary>
        /// Defines the standard (visible) sensor width
        /// </summary>
        public const uint VL_SENSOR_WIDTH = 1600;

        /// <summary>
        /// Defines the standard (visible) sensor height
        /// </summary>
        public const uint VL_SENSOR_HEIGHT = 1200;

        /// <summary>
        /// Defines the low resolution (visible) data width
        /// </summary>
        public const uint LOW_RES_VL_DATA_WIDTH = 640;

        /// <summary>
        /// Defines the low resolution (visible) data height
        /// </summary>
        public const uint LOW_RES_VL_DATA_HEIGHT = 480;

        /// <summary>
        /// Defines the high resolution (visible) data width
        /// </summary>
        public const uint HIGH_RES_VL_DATA_WIDTH = 1600;

        /// <summary>
        /// Defines the high resolution (visible) data height
        /// </summary>
        public const uint HIGH_RES_VL_DATA_HEIGHT = 1200;

        /// <summary>
        /// Defines the PIP window width (visible) for SuperIR
        /// </summary>
        public const uint PIP_WINDOW_WIDTH = 400;

        /// <summary>
        /// Defines the PIP window height (visible) for SuperIR
        /// </summary>
        public const uint PIP_WINDOW_HEIGHT = 300;

        // snapshot external object
        private Object tct;

        // initializing image
        private bool initializing = false;

        #region --      Attributes              --

        private bool _fusionDataValid = false;

        #region --      Supporting Images   --

        private System.Drawing.Image mainNemesisImage;

        private bool imageIsValid; // If false, mainNemesisImage is probably null.  If true, the nemesis image is not recreated when PaintImage called.

        #endregion

        #region --      Camera Information  --

        // Use the CameraType property to ensure valid context and proper initialization
        private Selmetra.Thermography.SmartView.Interfaces.CameraTypes.CameraType_enum _cameraFamily = 0;

        #endregion

        #region --      Audio Annotation    --

        private int? _audioDurationMs = null;
        private bool? _hasAudioAnnotation = null;

        #endregion

        #region --      Histogram           --

        private int histogramYAxisMin;

        #endregion
        
        #region --      User Image Info     --

        private string comments;
        private string severity;
        private string imageLabel;
        private DateTime imageTime;

        private string model;
        private string manufacturer;
        private string cameraSerialNum;
        private string lensDescription;
        private string lensSerialNum;
        private Selmetra.Thermography.SmartView.Components.IRLens_Type lensType;
        private System.Version dspVersion;
        private string dspVersionLabel = string.Empty;
        private System.Version ocaVersion;
        private string annotationSeg = string.Empty;
        private string commentsSeg = string.Empty;
        private string imageLabelSeg = string.Empty;
        private string referenceImagesSeg = string.Empty;
        private string graphConfigSeg = string.Empty;

        #endregion

        #region --      Markers             --


        private const short centerPointIndex = 2;
        private const short centerBoxIndex = 3;
        private const short hotPointIndex = 4;
        private const short coldPointIndex = 5;
        private const string displayNameOnLabelMarkerConfigKey = "DisplayNameOnLabel";
        private const string displayTempOnLabelMarkerConfigKey = "DisplayTempOnLabel";
        private const string displayMinOnLabelMarkerConfigKey = "DisplayMinOnLabel";
        private const string displayMaxOnLabelMarkerConfigKey = "DisplayMaxOnLabel";
        private const string displayAvgOnLabelMarkerConfigKey = "DisplayAvgOnLabel";
        private const string userAnnotationsMarkerConfigKey = "UserAnnotations";
        private const string labelAlignmentMarkerConfigKey = "LabelAlignment";
        private const string markerColorMakerConfigKey = "MarkerColor";

        // Determine how a marker "location" is selected when someone clicks on the GUI
        Selmetra.Thermography.SmartView.Components.Marker selectedMarker;

        //Turn Marker Change events on/off
        bool ignoreMarkerChanges = false;

        #endregion

        #region --      Radiometry          --

        // area to calculate radiometric data
        protected Rectangle radiometricArea;

        // results of radiometric calculatoins
        private double stdev;
        private Point coldPoint;
        private Point hotPoint;

        // validity flags
        private bool radiometryIsValid;
        private bool radiometricAreaIsValid;

        // current calibration range
        private TemperatureRange calibrationRange;

        // current display range
        private TemperatureRange displayRange;

        // calibration table range. This holds min/max for all temperature ranges; 
        // the other ranges hold min/max for the current calibration range.
        private TemperatureRange calibrationTableRange;

        #endregion
        #region --      Reference Images    --

        const string referenceImagesRootNodeName = "ReferenceImages";
        /// <summary>
        /// IMPORTANT: Define nodes in same order as ReferenceImageCategory enum!
        /// </summary>
        string[] referenceImageNodeNames;
        bool referenceImagesAreValid;
        bool initializingReferenceImages;
        List<IReferenceImage> infraredReferenceImages;
        List<IReferenceImage> visibleReferenceImages;
        List<IReferenceImage> otherReferenceImages;

        #endregion
        #region --      Save Attributes     --

        #region --      General Attributes  --

        const string tempFileSuffix1 = "-tmp";
        const string tempFileSuffix2 = "-tmp-move";

        // save attributes

        private string fileName;
        private bool dirty;
        protected bool allowDirtyChanges = true;

        #endregion

        List<PaletteColorScheme> availableColorSchemes;
        bool isFixedImage;
        double paletteMin_EnergyValue;
        double paletteMax_EnergyValue;
        bool calculatingFixedImagePalette;
        #endregion
        #endregion

        #region --      Implementation      --

        #region --      Interface IIsiImage     --

        public override Selmetra.Thermography.SmartView.Components.IsiImage NewTypeOfThis()
        {
            return new OANemesisImage();
        }

        public override void CopyPropertiesTo(IsiImage newImage, bool showProgressBar)
        {
            if (IrLoaded != null)
            {
                // Dirty tracking is switched off while the clone is filled in, so property setters
                // do not mark it as modified. The source's Dirty flag is then copied again after
                // the base copy, because that copy can change it.
                AllowDirtyChanges = false;

                OANemesisImage newNemImage = newImage as OANemesisImage;
                if (newNemImage != null)
                {
                    IRCloneObject irCloner = new IRCloneObject();
                    String tempFileName = this.FileName;
                    IRLoadable loadable = null;
                    // A loadable with no file name has no backing file to reread, so it is cloned
                    // from memory. Otherwise it is cloned through the file.
                    if (String.IsNullOrEmpty(this.IrLoaded.File.Name))
                    {
                        loadable = irCloner.LoadFromClone(this.IrLoaded, null, showProgressBar); // doesn't load from file
                    }
                    else
                    {
                        loadable = irCloner.Clone(this.IrLoaded, null, showProgressBar);
                    }
                    newNemImage.IrLoaded = loadable;
                    newNemImage.FileName = tempFileName;
                    newNemImage.Dirty = this.Dirty;
                    newNemImage.IsFixedImage = this.IsFixedImage;
                    newNemImage.paletteMin_EnergyValue = this.paletteMin_EnergyValue;
                    newNemImage.paletteMax_EnergyValue = this.paletteMax_EnergyValue;
                }
                base.CopyPropertiesTo(newImage, showProgressBar);

                // after we have copied everything over, we need to reset the ParentImage member (which is transient)
                // so that the child Marker doesn't reference the viewsettings ISIImage.
                foreach (Marker newMarker in newNemImage.Markers)
                {
                    newMarker.ParentImage = newImage;
                    newMarker.IsiImageChanged += new EventHandler(newNemImage.marker_IsiImageChanged);
                }

                if (newNemImage != null)
                {
                    newNemImage.Dirty = this.Dirty;
                }
                AllowDirtyChanges = true;
            }
        }
        #endregion
        #region --      Interface IAnnotationContainer / IIsiImageFile  --

        /// <summary>
        /// Color Alarms
        /// </summary>
        TemperatureAlarm colorAlarm = new TemperatureAlarm();

        /// <summary>
        /// Text annotations. These are not written back to Nemesis XML. I am including this for "user" annotations; (i.e. what the user wants to annotate).
        /// Need to keep this as an Annotations so loops through annotations get casts to Annotations.
        /// </summary>
        Annotations annotations = new Annotations();

        #endregion
        #region --      Interface IInfraredImage (Histogram)    --

        protected int audioDataSegmentIdx = -1;  // set at the end of OnLoad

        private TemperatureRange histogramXAxisRange = new TemperatureRange();
        private int histogramBinCount = 10;
        private bool showHistogramXAxis = true;
        private bool showHistogramUnits = true;

        private int histogramYAxisMax = 12;
        private int histogramYTickCount = 5;
        private bool showHistogramYAxis = true;

        #endregion
        #region --      Interface IInfraredImageFile    --

        private Emissivity emissivity = new Emissivity();

        private Temperature backgroundTemp = new Temperature();
        private Transmission transmission = new Transmission(true);
        private HumidityCompensation humidityCompensation = new HumidityCompensation();

        /// <summary>
        /// Average temperature in the current Radiometric Area
        /// </summary>
        private Temperature averageTemp = new Temperature();

        /// <summary>
        /// Temperature range displayed; this is the active palette range
        /// </summary>
        private TemperatureRange imageTempRange = new TemperatureRange();

        #endregion
        #region --      Interface IPalette              --

        Palette palette = new Palette();

        #endregion

        #region --      Class Constructor       --

        /// <summary>
        /// Initializes a new instance of the <see cref="OANemesisImage"/> class.
        /// </summary>
        public OANemesisImage()
        {
            // init list of reference image node names
            referenceImageNodeNames = new string[] {"ReferenceImage",
            "IRReferenceImage",
            "VLReferenceImage"
            };

            ShowChildImages = true;
            palette.PaletteChanged += new Palette.PaletteChangedHandler(palette_PaletteChanged);
            emissivity.EmissivityChanged += new EventHandler(emissivity_EmissivityChanged);
            transmission.TransmissionChanged += new EventHandler(transmission_TransmissionChanged);
            backgroundTemp.TemperatureChanged += new EventHandler(backgroundTemp_TemperatureChanged);
            humidityCompensation.HumidityCompensationChanged += new EventHandler(humidityCompensation_HumidityCompensationChanged);

            annotations.CategoryAdded += new EventHandler(annotations_Changed);
            annotations.CategoryChanged += new EventHandler(annotations_Changed);
            annotations.CategoryRemoved += new EventHandler(annotations_Changed);
            colorAlarm.TemperatureAlarmChanged += new EventHandler(colorAlarm_Changed);

        } // OANemesisImage

        #endregion


        #region --      Dispose                 --

        /// <summary>
        /// Releases the unmanaged resources used by the
        /// <see cref="IsiImage"/> and optionally
        /// releases the managed resources.
        /// </summary>
        /// <param name="disposing">
        /// <e>true</e> to release both managed and unmanaged resources;
        /// <e>false</e> to release only unmanaged resources.
        /// </param>
        protected override void Dispose(bool disposing)
        {
            if (infraredReferenceImages != null)
            {
                foreach (IReferenceImage i in infraredReferenceImages)
                {
                    IDisposable id = i as IDisposable;
                    if (id != null)
                    {
                        id.Dispose();
                        id = null;
                    }

                }
                // Infrared reference images are disposed directly and the list is emptied. Visible
                // and other reference images are released through ImageLoader instead, and their
                // lists are only dropped, not cleared.
                infraredReferenceImages.Clear();
            }
            infraredReferenceImages = null;
            if (visibleReferenceImages != null)
            {
                foreach (IReferenceImage i in visibleReferenceImages)
                {
                    Selmetra.Thermography.SmartView.Components.ImageLoader.UnloadImage(i);
                }
            }
            visibleReferenceImages = null;
            if (otherReferenceImages != null)
            {
                foreach (IReferenceImage i in this.otherReferenceImages)
                {
                    Selmetra.Thermography.SmartView.Components.ImageLoader.UnloadImage(i);
                }

                otherReferenceImages = null;
            }
            base.Dispose(disposing);
            tct = null;
        } // Dispose

        ~OANemesisImage()
        {
        }

        #endregion

        #endregion

        #region --      Implementation      --

        #region --      Interface IIsiImateFile     --

        /// <summary>
        /// A still image is preferred over a movie. The result is null when nothing is loaded, and
        /// most members that use Attributes then throw.
        /// </summary>
        public IRImageCommonAttributes Attributes
        {
            get
            {
                if (this.IrImage != null)
                    return this.IrImage;
                if (this.IrMovie != null)
                    return this.IrMovie;
                return null;
            }
        }


        #endregion

        #region --      Handle IsiImage events      --

        public event EventHandler AlphaLevelChanged;
        public event EventHandler DisplayModeChanged;

        public IRLoadable IrLoaded
        {
            get { return _loadableObject; }
            set
            {
                // Assigning a loadable always reloads all derived state through OnNewIrImage, even
                // when the same object is assigned again. A null value fails inside that reload.
                _loadableObject = value;
                OnNewIrImage();
            }
        }
        public IRImg IrImage
        {
            get { return IrLoaded as IRImg; }
        }
        public IRMovieObject IrMovie
        {
            get { return IrLoaded as IRMovieObject; }
        }

        protected virtual void OnNewIrImage()
        {
            // The order of the loaders matters. The palette must be read before GetMarkers,
            // because its UltraContrastRequired flag chooses between the UltraContrast and Celsius
            // units for the markers.
            initializing = true;

            // Reset segments
            this.annotationSeg = string.Empty;
            this.commentsSeg = string.Empty;
            this.imageLabelSeg = string.Empty;
            this.referenceImagesSeg = string.Empty;

            // get radiometry data from ir file
            GetFusionData();

            // get calibration data from ir file
            GetCalibration();

            // Set this before GetMarkers as this now needs to use ARGB palette data to determine if extended temp markers are
            // needed.
            GetPalette();

            // get emissivity from IsiImage
            GetEmissivity();

            // get annotations from IsiImage
            GetAnnotations();

            // get header info from IsiImage
            GetImageInfo();

            TemperatureUnit unit = TemperatureUnit.Celsius;
            if (Palette.UltraContrastRequired)
                unit = TemperatureUnit.UltraContrast;

            GetMarkers(unit);

            // Audio files keep the Audio type. Dual-sensor and GFW two-detector still images open
            // as PIP, and other still images open as IRImage. A movie that is not audio leaves
            // ImageType unchanged.
            if (this.IrLoaded.ImageType == ImageTypes.Audio)
            {
                ImageType = ImageTypes.Audio;
            }
            else if (IrImage != null)
            {
                switch (this.CameraType)
                {
                    case CameraType_enum.CAMERA_TYPE_DUAL_SENSOR:
                    case CameraType_enum.CAMERA_TYPE_GFW_2DETECTORS:
                        ImageType = ImageTypes.PIP;
                        break;
                    default:
                        ImageType = ImageTypes.IRImage;
                        break;
                }
            }

            initializing = false;
        }
        #endregion
        #region --      Interface IRadiometricPalette   --

        /// <summary>
        /// Gets image attributes and calibrations for supported camera types.
        /// </summary>
        public Selmetra.Thermography.SmartView.Interfaces.CameraTypes.CameraType_enum CameraType
        {
            get
            {
                // The family is mapped once and then cached. CAMERA_TYPE_UNDEFINED is the "not yet
                // read" marker, so a family with no case here stays undefined and is looked up
                // again on every call. This needs Attributes to be non-null, which means an IR
                // image or movie must be loaded.
                if (_cameraFamily == Selmetra.Thermography.SmartView.Interfaces.CameraTypes.CameraType_enum.CAMERA_TYPE_UNDEFINED)
                {
                    switch (Attributes.CameraInfo.IRCameraFamily)
                    {
                        case IR_CAMERA_FAMILY.CAMERA_FAMILY_A_SERIES:
                            _cameraFamily = Selmetra.Thermography.SmartView.Interfaces.CameraTypes.CameraType_enum.CAMERA_TYPE_NON_PIP_FPA;
                            break;
                        case IR_CAMERA_FAMILY.CAMERA_FAMILY_E_SERIES:
                            _cameraFamily = Selmetra.Thermography.SmartView.Interfaces.CameraTypes.CameraType_enum.CAMERA_TYPE_SPLIT_CORE;
                            break;
                        case IR_CAMERA_FAMILY.CAMERA_FAMILY_F_SERIES:
                            _cameraFamily = Selmetra.Thermography.SmartView.Interfaces.CameraTypes.CameraType_enum.CAMERA_TYPE_SPLIT_CORE_VL640x480;
                            break;
                        case IR_CAMERA_FAMILY.CAMERA_FAMILY_P_SERIES:
                            _cameraFamily = Selmetra.Thermography.SmartView.Interfaces.CameraTypes.CameraType_enum.CAMERA_TYPE_SPLIT_CORE1600x1200;
                            break;
                        case IR_CAMERA_FAMILY.CAMERA_FAMILY_S_SERIES:
                            _cameraFamily = Selmetra.Thermography.SmartView.Interfaces.CameraTypes.CameraType_enum.CAMERA_TYPE_DUAL_SENSOR;
                            break;
                        case IR_CAMERA_FAMILY.CAMERA_FAMILY_VL640x480_SERIES:
                        case IR_CAMERA_FAMILY.CAMERA_FAMILY_TP640x480_SERIES:
                            _cameraFamily = Selmetra.Thermography.SmartView.Interfaces.CameraTypes.CameraType_enum.CAMERA_TYPE_VL640X480;
                            break;
                        case IR_CAMERA_FAMILY.CAMERA_FAMILY_VL1280x1024_SERIES:
                            _cameraFamily = Selmetra.Thermography.SmartView.Interfaces.CameraTypes.CameraType_enum.CAMERA_TYPE_VL_1280x1024;
                            break;
                        case IR_CAMERA_FAMILY.CAMERA_FAMILY_GFW_1DETECTOR:
                            _cameraFamily = Selmetra.Thermography.SmartView.Interfaces.CameraTypes.CameraType_enum.CAMERA_TYPE_GFW_1DETECTOR;
                            break;
                        case IR_CAMERA_FAMILY.CAMERA_FAMILY_GFW_2DETECTORS:
                            _cameraFamily = Selmetra.Thermography.SmartView.Interfaces.CameraTypes.CameraType_enum.CAMERA_TYPE_GFW_2DETECTORS;
                            break;
                        case IR_CAMERA_FAMILY.CAMERA_FAMILY_TOPAZ_SPLIT:
                            _cameraFamily = Selmetra.Thermography.SmartView.Interfaces.CameraTypes.CameraType_enum.CAMERA_TYPE_TOPAZ_SPLIT;
                            break;
                    }
                }
                return _cameraFamily;
            }
        }


        /// <summary>
        /// Gets whether this image supports fusion. 
        /// <remarks>This mirrors GetImageType present in IAccess for fusion display</remarks>
        /// </summary>
        public virtual bool SupportsFusion
        {
            get
            {
                bool retVal = HasControlSegment;
                if (retVal)
                {
                    // there's an issue with the VS80; we'll just filter it out based on lens type
                    bool isVisibleAndInfraredCamera =  (Attributes.CameraInfo.IRCameraFamily == IR_CAMERA_FAMILY.CAMERA_FAMILY_F_SERIES);
                    // An F-series camera with a VS80 add-on lens reports no fusion support, even
                    // when it has a control segment.
                    bool isVsx80 = 
                        (Attributes.CameraInfo.AddOnIRLensType == IR_LENS_TYPE.LENS_TYPE_VS80);
                    if ((isVisibleAndInfraredCamera) && (isVsx80))
                    {
                        retVal = false;
                    }
                }
                return retVal;
            }
        }
        /// <summary>
        /// Gets the fusion attributes for this IIsiImage object.
        /// </summary>
        public override Selmetra.Thermography.SmartView.Components.FusionImageDrawingAttributes FusionAttributes
        {
            get { return this; }
        }
        /// <summary>
        /// Gets/Sets whether this image is in PIP mode.
        /// </summary>
        public bool PIPMode
        {
            get
            {
                return this.DisplayMode == FusionDisplayMode.PictureInPicture;
            }
            set
            {
                if (value == true)
                    this.DisplayMode = FusionDisplayMode.PictureInPicture;
                else
                    this.DisplayMode = FusionDisplayMode.Standard;
            }
        }

        /// <summary>
        /// Gets if PIP mode is the preferred mode of this image.
        /// </summary>
        public bool IsPIPModeSupported
        {
            get { return Attributes.IsPIPModeSupported; }
        }

        /// <summary>
        /// Gets if PIP mode is required for this image (LVQ files have full-res VL at standard res).
        /// </summary>
        public bool IsPIPModeRequired
        {
            get { return Attributes.IsPIPModeRequired; }
        }

        /// <summary>
        /// Gets whether this image is required to be in FS mode ("LVQ file"-type FS image; e.g., EM620 files).
        /// </summary>
        public bool IsFSModeRequired
        {
            get { return Attributes.IsFSModeRequired; }
        }

        /// <summary>
        /// Gets the desired fused image size for display purposes.
        /// </summary>
        public System.Drawing.Size NominalFusedImageSize
        {
            get { return GetDesiredMainImageSize(true); }
        }

        /// <summary>
        /// Gets the IR region of the PIP (visible-and-infrared) images. Depends on the current PiPMode.
        /// </summary>
        public System.Drawing.Rectangle IRRegion
        {
            get
            {
                Rectangle retVal;
                bool useDefaultVal = true;
                switch (this.DisplayMode)
                {
                    case FusionDisplayMode.PictureInPicture:
                        {
                            System.Drawing.Size imageSize = GetDesiredMainImageSize(false);
                            System.Drawing.Size regionSize = Attributes.GetPIPAreaSize();
                            int irRegionWidth = regionSize.Width;
                            int irRegionHeight = regionSize.Height;
                            // The PIP window is centred in the main image. For example, with a
                            // 640x480 image and a 320x240 region, the rectangle is
                            // (160,120,320,240). Integer division drops half a pixel for odd
                            // sizes.
                            retVal = new Rectangle(
                                (imageSize.Width / 2) - (irRegionWidth / 2),
                                (imageSize.Height / 2) - (irRegionHeight / 2),
                                irRegionWidth, irRegionHeight);
                        }
                        break;
                    case FusionDisplayMode.Standard:
                    default:
                        retVal = new Rectangle(new Point(0, 0), Attributes.IRBitmapSize);
                        break;
                }
                if (useDefaultVal)
                {
                    switch ((int)base.Angle)
                    {
                        case 0:
                        case 180:
                            break;
                        case 90:
                        case 270:
                            // At 90 or 270 degrees, x and y swap, and so do width and height. For
                            // example, (160,120,320,240) becomes (120,160,240,320). Other angles
                            // leave the rectangle unchanged.
                            retVal = new Rectangle(retVal.Top, retVal.Left, retVal.Height, retVal.Width);
                            break;
                    }
                }
                return retVal;
            }
        }

        /// <summary>
        /// Provide access to IR sensor size to support zooming in/out
        /// </summary>
        public System.Drawing.Size IRSensorSize
        {
            get
            {
                return this.IrImage.ImageInfo.ModelIRSensorSize;
            }
        }


        /// <summary>
        /// Gets whether this image supports a control image.
        /// </summary>
        public override bool SupportsControlImage
        {
            get
            {
                OANemesisImage o = this as OANemesisImage;
                if (null != o && o.HasControlSegment)
                {
                    return true;
                }
                return false;
            }
        }
        public override bool Supports3DGraph
        {
            get
            {
                if (this.CameraType == CameraType_enum.CAMERA_TYPE_DUAL_SENSOR)
                {
                    return false;
                }
                else
                {
                    if ((null != this) && (this.ImageType != Selmetra.Thermography.IRAccess.ImageTypes.Audio) && (null != this.FusionAttributes))
                    {
                        return true;
                    }
                    else
                    {
                        return false;
                    }
                }
            }
        }
        public int Alpha
        {
            get
            {
                return this.Attributes.BlendingLevel;
            }
            set
            {
                bool valueChanged = false;
                // The change is detected before writing. The event, the invalidation and the dirty
                // flag fire only for a real change, and reading back from Attributes afterwards
                // could reflect any clamping.
                if (this.Alpha != value)
                    valueChanged = true;
                this.Attributes.BlendingLevel = value;
                if (valueChanged)
                {
                    if (AlphaLevelChanged != null)
                    {
                        AlphaLevelChanged(this, new EventArgs());
                    }
                    this.InvalidateImage();
                    Dirty = true;
                }
            }
        }
        public int FullInfraredAlpha
        {
            get
            {
                // These families show full infrared at 255. The same families use 0 for full
                // visible, so the two properties are always exact complements. The P series counts
                // as infrared-only only for still images, not movies.
                switch (this.Attributes.CameraInfo.IRCameraFamily)
                {
                    case IR_CAMERA_FAMILY.CAMERA_FAMILY_VL640x480_SERIES:
                    case IR_CAMERA_FAMILY.CAMERA_FAMILY_GFW_1DETECTOR:
                    case IR_CAMERA_FAMILY.CAMERA_FAMILY_GFW_2DETECTORS:
                    case IR_CAMERA_FAMILY.CAMERA_FAMILY_TP640x480_SERIES:
                    case IR_CAMERA_FAMILY.TI_GEMINI:
                        return 255;
                    case IR_CAMERA_FAMILY.CAMERA_FAMILY_P_SERIES:
                        {
                            if (this.IrImage != null)
                                return 255;
                        }
                        break;
                    case IR_CAMERA_FAMILY.CAMERA_FAMILY_VL1280x1024_SERIES:
                        return 255;
                }
                return 0;
            }
        }

        public int FullVisibleAlpha
        {
            get
            {
                switch (this.Attributes.CameraInfo.IRCameraFamily)
                {
                    case IR_CAMERA_FAMILY.CAMERA_FAMILY_VL640x480_SERIES:
                    case IR_CAMERA_FAMILY.CAMERA_FAMILY_GFW_1DETECTOR:
                    case IR_CAMERA_FAMILY.CAMERA_FAMILY_GFW_2DETECTORS:
                    case IR_CAMERA_FAMILY.CAMERA_FAMILY_TP640x480_SERIES:
                    case IR_CAMERA_FAMILY.TI_GEMINI:
                        return 0;
                    case IR_CAMERA_FAMILY.CAMERA_FAMILY_P_SERIES:
                        {
                            if (this.IrImage != null)
                                return 0;
                        }
                        break;
                    case IR_CAMERA_FAMILY.CAMERA_FAMILY_VL1280x1024_SERIES:
                        return 0;
                }
                return 255;
            }
        }
        public FusionDisplayMode DisplayMode
        {
            get
            {
                if (this.Attributes.PIPMode)
                    return FusionDisplayMode.PictureInPicture;
                return FusionDisplayMode.Standard;
            }
            set
            {
                FusionDisplayMode preValue = (this.Attributes.PIPMode) ? FusionDisplayMode.PictureInPicture : FusionDisplayMode.Standard;
                FusionDisplayMode tempValue = value;
                // The three overrides run in a fixed order, so the last matching rule wins. A
                // required full-screen mode beats a required PIP mode, and both beat "PIP not
                // supported". For example, a PIP request on a file that requires full-screen mode
                // ends up Standard.
                if (!this.Attributes.IsPIPModeSupported)
                    tempValue = FusionDisplayMode.Standard;
                if (this.Attributes.IsPIPModeRequired)
                    tempValue = FusionDisplayMode.PictureInPicture;
                if (this.Attributes.IsFSModeRequired)
                    tempValue = FusionDisplayMode.Standard;

                if (preValue != tempValue)
                {
                    this.Attributes.PIPMode = FusionDisplayMode.PictureInPicture == tempValue;
                    this.InvalidateImage();
                    this.InvalidateRadiometricArea();
                    // Markers are converted from the old mode to the requested value, not to the
                    // coerced tempValue. When support or requirement flags overrode the request,
                    // the markers receive a different target mode than the one actually stored.
                    this.ConvertMarkers(preValue, value);
                    Dirty = true;
                    if (null != this.DisplayModeChanged)
                    {
                        // The radiometric area is recalculated only when someone subscribes to
                        // DisplayModeChanged. With no subscribers, the area stays invalid until it
                        // is next requested.
                        this.GetRadiometricArea();
                        this.DisplayModeChanged(this, new EventArgs());
                    }
                }
            }
        }

        public System.Drawing.Point ImageOffset
        {
            get
            {
                return Attributes.VLSensorFOV.CurrentOffset;
            }
            set
            {
                bool changed = false;
                if (!((CameraType == CameraType_enum.CAMERA_TYPE_VL640X480) || (CameraType == CameraType_enum.CAMERA_TYPE_GFW_1DETECTOR)))
                {
                    // Setting the offset back to the original fusion offset goes through
                    // ZeroAdjustment rather than a plain assignment, and it always counts as a
                    // change. Cameras of type VL640X480 and GFW_1DETECTOR skip this and only store
                    // the value when it differs.
                    if ((this.OriginalFusionOffset.X == value.X) && (this.OriginalFusionOffset.Y == value.Y))
                    {
                        Attributes.VLSensorFOV.ZeroAdjustment(this.OriginalFusionOffset);
                        changed = true;
                    }
                    else
                    {
                        Point prevOffset = this.Attributes.VLSensorFOV.CurrentOffset;
                        if (value != prevOffset)
                        {
                            this.Attributes.VLSensorFOV.CurrentOffset = value;
                            changed = true;
                        }
                    }
                }
                else
                {
                    Point prevOffset = this.Attributes.VLSensorFOV.CurrentOffset;
                    if (value != prevOffset)
                    {
                        this.Attributes.VLSensorFOV.CurrentOffset = value;
                        changed = true;
                    }
                }
                if (changed)
                {
                    InvalidateImage();
                    Dirty = true;
                }
            }
        }

        public Point GetImageOffsetDelta(FusionAdjustmentDirection direction)
        {
            return Attributes.VLSensorFOV.GetImageOffsetDelta(direction);
        }

        /// <summary>
        /// Resets image offset and opacity to that of the default
        /// </summary>
        public void ResetImageOffset()
        {
            ImageOffset = this.ImageOffsetDefault;
        }

        private Point ImageOffsetDefault
        {
            get
            {
                return base.OriginalFusionOffset;
            }
            set
            {
            }
        }

        public System.Drawing.Rectangle ImageOffsetLimits
        {
            get
            {
                // return an empty rectangle since the shifting function is not supported by the owner application (SOL#2460)
                return new Rectangle(0, 0, 0, 0);
            }
        }
        #endregion
        #region --      Interface IAnnotationContainer / IImageInfo     --

        public TemperatureAlarm ColorAlarm
        {
            get
            {
                // The fusion data is reloaded lazily whenever it has been flagged invalid, so the
                // alarm read here is current with the file.
                if (_fusionDataValid == false)
                {
                    GetFusionData();
                }
                return colorAlarm;
            }
        }

        public TemperatureRange AlarmLimits
        {
            get
            {
                // SOL#2072 (cont.)
                return AccurateRange.Clone;
            }
        }

        #endregion
        #region --      Interface IInfraredImage (Telescoped Images)    --

        /// <summary>
        /// Gets the current image drawn with fusion and palette components at the current size, offset, etc.
        /// </summary>
        /// <returns>Returns the current image.</returns>
        public System.Drawing.Image GetViewSettingsImage()
        {
            return GetCompositeBitmap();

        }

        /// <summary>
        /// Gets the current image drawn with fusion and palette components at the specified size, offset, etc.
        /// </summary>
        /// <param name="size">Desired size of view image.</param>
        /// <returns>Returns the desired composited image.</returns>
        public System.Drawing.Image GetViewSettingsImage(System.Drawing.Size size)
        {
            return GetCompositeBitmap(size);
        }

        public System.Drawing.Image GetInfraredImage()
        {
            this.AllowDirtyChanges = false;

            // in fusion mode the reported image does not appear as expected on the settings tab of 
            // Smart View. This is a work around to make the reportable image look reasonable

            this.imageIsValid = false;
            // Clearing both validity flags makes the next composite rebuild the image and re-read
            // the fusion data, so the temporarily disabled color alarm takes effect in this
            // render.
            this._fusionDataValid = false; // It appears that ColorAlarms defines the palette and I'm to lazy to figure out where exactly
            // So instead I flag the fusion data for re-evaluation so colorAlarm.AlarmMode = ColorAlarmMode.Disabled will work.

            FusionDisplayMode displayMode = this.DisplayMode;
            Selmetra.Thermography.IRAccess.ColorAlarmMode alarmMode = this.colorAlarm.AlarmMode;
            this.colorAlarm.AlarmMode = ColorAlarmMode.Disabled;

            int fullAlpha = this.Alpha;
            this.Alpha = this.FullInfraredAlpha;
            this.DisplayMode = FusionDisplayMode.Standard;

            // Alpha, display mode and alarm mode are switched to a plain full-infrared,
            // full-screen state only for this render, and are put back in reverse order
            // afterwards. Because AllowDirtyChanges is false across the whole sequence, the
            // temporary setter calls do not leave the image marked as modified. If
            // GetCompositeBitmap throws, none of these values are restored.
            Bitmap btm = GetCompositeBitmap();
            this.Alpha = fullAlpha;
            this.DisplayMode = displayMode;
            this.colorAlarm.AlarmMode = alarmMode;
            this.AllowDirtyChanges = true;
            return btm;
        }
        #endregion

        #region --      Interface IReferenceImage       --

        /// <summary>
        /// Gets the number of visible reference images contained within this image.
        /// </summary>
        /// <returns>An integer that represents the number of visible reference images contained within this image.</returns>
        public int GetVLReferenceImageCount()
        {
            // Reference images are counted for category index 0 only. This returns 0 when the file
            // holds no reference image list.
            ReferenceImages riArray = this.Attributes.ReferenceImagesList;
            int retVal = 0;
            if (riArray != null)
            {
                retVal = riArray.GetReferenceImageCount(0);
            }
            return retVal;
        }
        #endregion

        #endregion
    }
}
