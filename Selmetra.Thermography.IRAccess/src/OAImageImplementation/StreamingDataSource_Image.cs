/*
 * Adapts a dictionary of streamed image data to the thermal image interfaces, so callers can treat
 * a live stream like a loaded image. The static Load builds an instance, and LoadFrom then
 * creates, in a fixed order, the helper objects that read the shared source dictionary:
 * emissivity/background/transmission settings, palette, energy source, temperature source and
 * color engine. Markers are read from a nested "Markers" dictionary: four standard markers and a
 * whole-sensor marker go into a five-slot array, and user-defined markers go into a list. New user
 * markers are written into both that dictionary and the list. Most bitmap, geometry and per-pixel
 * temperature members return fixed values, and their setters discard what they are given.
 */
using Selmetra.Thermography.IRAccess.ProtocolBuffers;
using Selmetra.Thermography.LibSupport;
using System;
using System.Collections.Generic;
using System.Drawing;
#pragma warning disable CS0108, CS8600, CS8602, CS8603, CS8618, CS9104

namespace Selmetra.Thermography.IRAccess.OAImageImplementation
{
    /// <summary>
    /// The class implements its many interfaces itself, and properties such as EBT, Markers and
    /// ImageInfo return this object cast to an interface, so every view shares the fields below.
    /// Load creates an instance and fills it through LoadFrom. An instance made with the implicit
    /// constructor and never loaded has null helpers, so the members that forward to them would
    /// throw NullReferenceException.
    /// </summary>
    public class StreamingDataSource_Image
        : IRImg, IRLoadable, IDisposable, IRImageCommonAttributes, IRImageRenderingInfo, EmissivityBGTempTransmission,
          MarkersCollection, ISimpleMarkerCollection, CalibrationInfo, IRImageInfo, SensorTemperatureAccess
    {
        #region Data Members
        /// <summary>
        /// Nothing in this class assigns the field, so IRCameraFamily always reports
        /// TI_UNRECOGNIZED.
        /// </summary>
        private IR_CAMERA_FAMILY _camFam = IR_CAMERA_FAMILY.TI_UNRECOGNIZED;
        /// <summary>
        /// Filled lazily by the CalInfo getter. The range getters read this field directly, so they
        /// need CalInfo to have been read first; LoadFrom reads it when it builds the palette.
        /// </summary>
        private CalibrationInfo? _calInfo;
        /// <summary>
        /// Built on the first read of CameraInfo and reused after that.
        /// </summary>
        private IRCameraInfo_Implementation? _cameraInfo;
        /// <summary>
        /// Holds the image type passed to LoadFrom and handed to the energy and temperature source
        /// factories. The ImageType property does not read it.
        /// </summary>
        private ImageTypes _imageType;
        /// <summary>
        /// The descriptor made by Load from the file name and open flags. Its FullPath is given to
        /// the energy source factory.
        /// </summary>
        private ImageSourceDescriptor? _sourceDescriptor;
        private IRFileEx? _fileObject;
        /// <summary>
        /// The dictionary shared by all helpers. LoadFrom passes it by ref to several factory
        /// methods, so any of them may replace the reference this field holds. Markers are read
        /// from and written into its nested dictionaries in place.
        /// </summary>
        private Dictionary<string, object>? _sourceData;
        private ImageEnergySource? _imageEnergySource;
        private ImageTemperatureSource? _imageTemperatureSource;
        /// <summary>
        /// One slot per standard marker, indexed by its IR_MARKER_TYPE value cast to int: center
        /// point, center box, hottest point, coldest point and full sensor. A slot stays null when
        /// building its marker threw during loading.
        /// </summary>
        private IRMarker_Implementation?[] _standardMarkers = new IRMarker_Implementation?[5];
        /// <summary>
        /// User-defined markers, first in load order and then in creation order. The index-based
        /// getters use this order.
        /// </summary>
        private List<IRMarker_Implementation?> _userDefinedMarkers = new List<IRMarker_Implementation?>();
        private Movie_Implementation? _movie;
        private ColorEngine_Implementation? _colorEngine;
        private EBT_Implementation? _ebtInfo;
        private ReferenceImages_Implementation? _referenceImages;
        int currentFrameIndex;
        private Dictionary<string, string>? _privateProperties;
        /// <summary>
        /// The frame index used for autoscaling and for MarkersVisible. Because it is a mutable
        /// static field, changing it affects every instance.
        /// </summary>
        public static int DEFAULT_SINGLE_FRAME_INDEX = 0;
      #endregion

      #region AttributeInterfaceHelpers
      /// <summary>
      /// The four calibration and display range getters forward to _calInfo and pass the requested
      /// units through unchanged.
      /// </summary>
      public double GetCalibrationRangeMinTemp(TemperatureUnit desiredTempUnits)
      { return _calInfo.GetCalibrationRangeMinTemp(desiredTempUnits); }
      public double GetCalibrationRangeMaxTemp(TemperatureUnit desiredTempUnits)
      { return _calInfo.GetCalibrationRangeMaxTemp(desiredTempUnits); }
      public double GetDisplayRangeMinTemp(TemperatureUnit desiredTempUnits)
      { return _calInfo.GetDisplayRangeMinTemp(desiredTempUnits); }
      public double GetDisplayRangeMaxTemp(TemperatureUnit desiredTempUnits)
      { return _calInfo.GetDisplayRangeMaxTemp(desiredTempUnits); }
      /// <summary>
      /// The background range reuses the display range: the minimum and maximum background
      /// temperatures are the display range minimum and maximum in the requested units.
      /// </summary>
      public double GetBackgroundTemp_Min(TemperatureUnit desiredTempUnits)
      { return GetDisplayRangeMinTemp(desiredTempUnits); }
      public double GetBackgroundTemp_Max(TemperatureUnit desiredTempUnits)
      { return GetDisplayRangeMaxTemp(desiredTempUnits); }
    #endregion


    #region IRImg implementation
      /// <summary>
      /// Returns this object, so calls through EBT reach GetEmissivity and the related methods
      /// below, which forward to _ebtInfo.
      /// </summary>
      public EmissivityBGTempTransmission EBT
      {
      get
      {
        return (EmissivityBGTempTransmission)this;
      }
      }
      /// <summary>
      /// Returns this object, so marker calls through Markers reach the standard-marker array and
      /// the user-marker list kept here.
      /// </summary>
      public MarkersCollection Markers
      {
      get
      {
        return (MarkersCollection)this;
      }
      }
      /// <summary>
      /// Loads the calibration data on first use. If the helper returns null, the field stays null
      /// and the lookup is tried again on the next read.
      /// </summary>
      public CalibrationInfo? CalInfo
      {
         get {
            if (_calInfo == null)
                _calInfo = DictionaryBufferHelpers.GetCalibrationData(_sourceData);
            return _calInfo;
         }
      }
      public IRImageInfo? ImageInfo
      {
      get
      {
        return (IRImageInfo)this;
      }
      }
      /// <summary>
      /// Wraps the camera info buffer taken from the source dictionary, with a back-reference to
      /// this image, and caches the result.
      /// </summary>
      public IRCameraInfo? CameraInfo
      {
        get
        {
          if (_cameraInfo == null)
          {
            _cameraInfo =
                IRCameraInfo_Implementation.New(DictionaryBufferHelpers.GetCameraInfo(_sourceData), this);
          }
          return _cameraInfo;
        }
      }
      /// <summary>
      /// The as-cast yields this object only when it also implements IRMovie through one of its
      /// interfaces; otherwise the result is null.
      /// </summary>
      public IRMovie? Movie
      {
        get 
        {
          return this as IRMovie;
        }
      }
      /// <summary>
      /// Set once in LoadFrom. The Palette getter returns it unchanged, including while it is still
      /// null before loading.
      /// </summary>
      IRPalette? _palette;
      public IRPalette? Palette
      {
         get 
         {
            return _palette;
         }
      }
      /// <summary>
      /// The stream carries no capture time here, so DateTime.MinValue is returned.
      /// </summary>
      public DateTime Timestamp
      {
        get
        {
          return DateTime.MinValue;
        }
      }
      /// <summary>
      /// Units are fixed at Celsius, and the setter ignores the value assigned.
      /// </summary>
      public TemperatureUnit TempUnits
      {
        get
        {
          return TemperatureUnit.Celsius;
        }
        set
        {
        }
      }
      public bool HasEmbeddedControlImage
      {
        get
        {
          return false;
        }
      }
      public bool HasEmbeddedControlMovie
      {
        get
        {
          return false;
        }
      }

      /// <summary>
      /// Like the other image-feature properties below, this returns a fixed value and its setter
      /// discards input.
      /// </summary>
      public System.Drawing.Bitmap? ThumbnailSourceControlImage
      {
        get
        {
          return null;
        }
        set
        {
        }
      }
      /// <summary>
      /// Picture-in-picture is reported as off and unsupported, and full-screen mode as required,
      /// with no way to change either through these setters.
      /// </summary>
      public bool PIPMode
      {
        get
        {
          return false;
        }
        set
        {
        }
      }
      /// <summary>
      /// -1 is returned as the reference point index, and assignments are ignored.
      /// </summary>
      public int DeltaTRefPoint
      {
        get
        {
          return -1;
        }
        set
        {
        }
      }
      /// <summary>
      /// The blending level reads as 0xFF, which is 255, whatever is assigned.
      /// </summary>
      public int BlendingLevel
      {
        get
        {
          return 0xFF;
        }
        set
        {
        }
      }
      public bool IsPIPModeSupported
      {
        get
        {
          return false;
        }
      }
      public bool IsPIPModeRequired
      {
        get
        {
          return false;
        }
      }
      public bool IsFSModeRequired
      {
        get
        {
          return true;
        }
      }
      public ISensorFOV? IRSensorFOV
      {
        get
        {
          return null;
        }
      }
      public ISensorFOV? VLSensorFOV
      {
         get
         {
            return null;
         }
      }
      /// <summary>
      /// The bitmap and full-screen window sizes are reported as -1 by -1 fixed values.
      /// </summary>
      public Size IRBitmapSize
      {
        get
        {
          return new Size(-1, -1);
        }
      }
      public Size FSModeFOVWindowSize
      {
        get
        {
          return new Size(-1, -1);
        }
      }

      public IIRBitmapGenerationSettings? BitmapGenerationSettings {
         get { return null; }
         set {}
      }

      public Selmetra.Thermography.AudioLib.AudioDataStream? AudioAnnotation { 
         get {return null;} 
         set {}
      }

      /// <summary>
      /// Returns null even though LoadFrom builds _referenceImages; the field is not exposed
      /// through this property.
      /// </summary>
      public ReferenceImages? ReferenceImagesList 
      { 
         get{ return null; }
      }
      public Size GetPIPAreaSize()
      {
        return new Size(-1, -1);
      }

      public bool IsAnnotated {
         get { return false;}
      }
      #endregion

      #region IRAnnotatable Members

      public IRAnnotationsBlock? Annotations {
         get {return null;}
      }
      public string Comments {
         get {return string.Empty;}
         set { }
      }
      #endregion
    
      /// <summary>
      /// Both single-point mappings copy the input point to the output unchanged and return false.
      /// </summary>
      public bool MapIRBitmapPoint2IRSensorPoint(ref System.Drawing.Point ptOnIRBitmap, out System.Drawing.Point ptOnIRSensor)
      {
          ptOnIRSensor = ptOnIRBitmap;
          return false;
      }
      public bool MapIRSensorPoint2IRBitmapPoint(ref System.Drawing.Point ptOnIRSensor, out System.Drawing.Point ptOnIRBitmap)
      {
          ptOnIRBitmap = ptOnIRSensor;
          return false;
      }
      /// <summary>
      /// Meter data is never available from this source.
      /// </summary>
      public ISelmetraWirelessMeterData? MeterData
      {
          get
          {
              return null;
          }
      }

      /// <summary>
      /// Sharpening is fixed at ES_NONE and reported unsupported; the mode and settings setters
      /// discard input.
      /// </summary>
      public IMAGE_SHARPENING_MODE ImageSharpeningMode
      {
          get
          {
              return IMAGE_SHARPENING_MODE.ES_NONE;
          }
          set
          {
          }
      }

      public bool IsImageSharpeningModeSupported
      {
          get
          {
              return false;
          }
      }

      public string ImageSharpeningModeSettings
      {
          get
          {
              return string.Empty;
          }
          set
          {
              return;
          }
      }

   



      /// <summary>
      /// Disposes the file object and movie, empties the source dictionary and user-marker list,
      /// and drops every reference. After this the marker array and list are null, so marker
      /// members other than GetUserDefinedMarkerCount and GetUserDefinedMarkerByIndex throw
      /// NullReferenceException.
      /// </summary>
      public void Dispose()
      {
         _colorEngine = null;
         _ebtInfo = null;
         _fileObject?.Dispose();
         _fileObject = null;
         _imageEnergySource = null;
         _imageTemperatureSource = null;

         if (_movie != null)
         {
            _movie.Dispose();
            _movie = null;
         }

         _palette = null;
         _privateProperties = null;
         _referenceImages = null;

         // Clear empties the dictionary object itself, so any other holder of the same dictionary,
         // such as the helpers built in LoadFrom, sees it empty too.
         _sourceData?.Clear();
         _sourceData=null;

         _userDefinedMarkers?.Clear();
         _userDefinedMarkers = null;
         _standardMarkers = null;

         _referenceImages = null;
         _ebtInfo = null;
         _colorEngine = null;
         _sourceDescriptor = null;
      }
      /// <summary>
      /// The temperature source built in LoadFrom. Every marker created here is handed this same
      /// object.
      /// </summary>
      public ImageTemperatureSource? ImageTemperatureSource
      {
         get
         {
            return _imageTemperatureSource;
         }
      }
      public ImageEnergySource? ImageEnergySource
      {
         get
         {
            return _imageEnergySource;
         }
      }
    
    
      #region Load and Save
      /// <summary>
      /// Returns null when sourceData is null. Otherwise it wraps filename and openFlags in a
      /// descriptor, creates the image and loads it; the bool returned by LoadFrom is not checked.
      /// </summary>
      public static StreamingDataSource_Image? Load(ImageTypes imageType, string filename, 
                                       int openFlags, 
                                       Dictionary<string, object>? sourceData)
      {
         StreamingDataSource_Image? retImage = null;
         if (sourceData != null)
         {
            ImageSourceDescriptor? isd = new ImageSourceDescriptor(filename, openFlags);
         
            if (isd != null)
            {
               retImage = new StreamingDataSource_Image();
               retImage.LoadFrom(imageType, isd, sourceData);
            }
         }
         return retImage;
      }
      #endregion
    

      #region Load/Save Support Functions
      /// <summary>
      /// The order of steps matters. The palette needs CalInfo, the temperature source needs the
      /// energy source, the color engine needs both sources and the palette, markers need the
      /// temperature source, and autoscaling needs the temperature source and EBT. Every step reads
      /// the shared dictionary.
      /// </summary>
      protected bool LoadFrom(ImageTypes imageType, ImageSourceDescriptor sourceDescriptor, 
                              Dictionary<string, object> sourceData)
      {
         _imageType = imageType;
         _sourceDescriptor = sourceDescriptor;
         _sourceData = sourceData;

         // EBT comes first so that the EBT view passed to GetMinMax during autoscaling is backed
         // by real settings.
         _ebtInfo = EBT_Implementation.New(ref _sourceData);
         // Reading CalInfo here fills _calInfo, which the calibration and display range getters
         // read directly.
         IRPalette_Implementation? inew_ = IRPalette_Implementation.New(ref _sourceData, CalInfo);
         _palette = inew_;
         ImageEnergySource_Streaming_Realtime? i_ = ImageEnergySource_Streaming_Realtime.New(ImageTypes.Streaming, null, ref _sourceData);
         // The energy source receives this image as a back-reference along with the descriptor's
         // full path.
         _imageEnergySource = ImageEnergySource_Factory.New(sourceDescriptor.FullPath, _imageType, ref _sourceData, null, this);
         _imageTemperatureSource = ImageTemperatureSource_Factory.New(imageType, _imageEnergySource, ref _sourceData);
         _colorEngine = ColorEngine_Implementation.New(_imageEnergySource, _imageTemperatureSource, Palette, ref _sourceData);
         // The palette is created before the color engine, which needs it, so the engine is
         // attached back to the palette only afterwards.
         inew_.OperatingColorEngine = _colorEngine;

         // Runs after the temperature source exists because every marker is built with
         // ImageTemperatureSource.
         LoadMarkersCollection();

         // With autoscale on, the palette range is set to the frame's min and max, each widened by
         // one percent of the span. Example: min 20 and max 30 give a span of 10, so the
         // boundaries become 19.9 and 30.1. If min equals max, no padding is added.
         if (_palette.Settings.AutoscaleMode)
         {
            float minTemp, maxTemp;
            // Reads frame DEFAULT_SINGLE_FRAME_INDEX and uses this object's EBT view for
            // emissivity and background.
            _imageTemperatureSource.GetMinMax(DEFAULT_SINGLE_FRAME_INDEX, out minTemp, out maxTemp, EBT);
            double range = maxTemp - minTemp;
            minTemp -= (float)(range/100.0);
            maxTemp += (float)(range/100.0);
            _palette.Settings.TempRange.SetLowBoundaryTemp((double)minTemp);
            _palette.Settings.TempRange.SetHighBoundaryTemp((double)maxTemp);
         }
        
         // Built last from the dictionary and kept only in the field.
         _referenceImages = 
            ReferenceImages_Implementation.New(_sourceData);


         // Always returns true. A failing helper surfaces as an exception rather than as a false
         // result.
         return true;
      }
      #endregion

        #region IRImage

      /// <summary>
      /// The bitmap, zoom and area members below return fixed values: no bitmap, zoom fixed at 1,
      /// and an empty rectangle at (-1, -1).
      /// </summary>
      public object? IRBitmap
      {
         get
         {
           return null;
         }
      }

      public bool IRCameraBehaviorMode
      {
         get
         {
            return false;
         }
         set
         {
         }
      }
      public int MinSupportedZoomFactor
      {
        get
        {
          return 1;
        }
      }
      public int MaxSupportedZoomFactor
      {
        get
        {
          return 1;
        }
      }
      public int ZoomFactor
      {
        get
        {
          return 1;
        }
        set
        {
        }
      }
      public Rectangle IRAreaLocationOnIRBitmap
      {
         get
         {
           return new Rectangle(-1, -1, 0, 0);
         }
      }
      public object? GetIRBitmap(BITMAP_OBJECT_TYPE bmpType, int requiredWidth, int requiredHeight)
      {
         return null;
      }
      public object? GetControlImageBitmap(BITMAP_OBJECT_TYPE bmpType, int requiredWidth, int requiredHeight)
      {
         return null;
      }
      public object? GetFusedBitmap(BITMAP_OBJECT_TYPE bmpType, int requiredWidth, int requiredHeight, int requiredBlendingLevel)
      {
          return null;
      }
      /// <summary>
      /// This overload delegates with IRImage_Implementation.DEFAULT_SINGLE_FRAME_INDEX, a constant
      /// of another class, not the static field of this one.
      /// </summary>
      public double GetIRSensorTemp(int sensorCol, int sensorRow, TemperatureUnit desiredTempUnits)
      {
          return GetIRSensorTemp(IRImage_Implementation.DEFAULT_SINGLE_FRAME_INDEX, sensorCol, sensorRow, desiredTempUnits);
      }
      /// <summary>
      /// Every per-pixel temperature query returns TempConstFloatC.ABSOLUTE_ZERO, read as Celsius
      /// and converted to the requested units, whatever the frame and position.
      /// </summary>
      public double GetIRSensorTemp(int frameIndex, int sensorCol, int sensorRow, TemperatureUnit desiredTempUnits)
      {
          return Selmetra.Thermography.IRAccess.Utilities.TemperatureMath.ConvertTemperatureUnits(Utilities.TempConstFloatC.ABSOLUTE_ZERO, TemperatureUnit.Celsius, desiredTempUnits);
      }
      /// <summary>
      /// Delegates to the frame-indexed overload, which ignores emissivity and background and
      /// returns the same absolute-zero value.
      /// </summary>
      public double GetIRSensorTempEx(int sensorCol, int sensorRow, double emissivity, double backgroundTempCelsius, TemperatureUnit desiredTempUnits)
      {
          return GetIRSensorTempEx(IRImage_Implementation.DEFAULT_SINGLE_FRAME_INDEX, sensorCol, sensorRow, emissivity, backgroundTempCelsius, desiredTempUnits);
      }
      public double GetIRSensorTempEx(int frameIndex, int sensorCol, int sensorRow, double emissivity, double backgroundTempCelsius, TemperatureUnit desiredTempUnits)
      {
          return Selmetra.Thermography.IRAccess.Utilities.TemperatureMath.ConvertTemperatureUnits(Utilities.TempConstFloatC.ABSOLUTE_ZERO, TemperatureUnit.Celsius, desiredTempUnits);
      }
      public double GetIRImageBitmapTemp(int bitmapCol, int bitmapRow, TemperatureUnit desiredTempUnits)
      {
          return Selmetra.Thermography.IRAccess.Utilities.TemperatureMath.ConvertTemperatureUnits(Utilities.TempConstFloatC.ABSOLUTE_ZERO, TemperatureUnit.Celsius, desiredTempUnits);
      }
      public double GetIRImageBitmapTempEx(int bitmapCol, int bitmapRow, double emissivity, double backgroundTempCelsius, TemperatureUnit desiredTempUnits)
      {
          return Selmetra.Thermography.IRAccess.Utilities.TemperatureMath.ConvertTemperatureUnits(Utilities.TempConstFloatC.ABSOLUTE_ZERO, TemperatureUnit.Celsius, desiredTempUnits);
      }
      /// <summary>
      /// The average comes back as absolute zero in the requested units, both indices as 0, and no
      /// array.
      /// </summary>
      public double[] GetTempMapOfIRSensor(Rectangle rectOnSensor, 
                                            out double average, 
                                            out int minTempArrayIndex,
                                            out int maxTempArrayIndex,
                                            TemperatureUnit desiredTempUnits)
      {
         average = Selmetra.Thermography.IRAccess.Utilities.TemperatureMath.ConvertTemperatureUnits(Utilities.TempConstFloatC.ABSOLUTE_ZERO, TemperatureUnit.Celsius, desiredTempUnits);
         minTempArrayIndex = 0;
         maxTempArrayIndex = 0;
         return null;
      }
      /// <summary>
      /// Same result as GetTempMapOfIRSensor; emissivity and background are not consulted.
      /// </summary>
      public double[] GetTempMapOfIRSensorEx(Rectangle rectOnSensor, 
                                            double emissivity, 
                                            double backgroundTempCelsius,
                                            out double average, 
                                            out int minTempArrayIndex,
                                            out int maxTempArrayIndex,
                                            TemperatureUnit desiredTempUnits)
      {
         double convertedAverage =
            Selmetra.Thermography.IRAccess.Utilities.TemperatureMath.ConvertTemperatureUnits(Utilities.TempConstFloatC.ABSOLUTE_ZERO, TemperatureUnit.Celsius, desiredTempUnits);
         average = convertedAverage;
         minTempArrayIndex = 0;
         maxTempArrayIndex = 0;
         return null;
      }
      /// <summary>
      /// Fixed at 1, and assignments are ignored.
      /// </summary>
      public float FractionalZoom
      {
         get
         {
            return 1;
         }
         set
         {
         }
      }
       #endregion

      /// <summary>
      /// The four array mappings leave their arrays untouched and return 0.
      /// </summary>
      public ulong MapIRBitmapPoints2IRSensorPoints(ref System.Drawing.Point[] pointsOnIRBitmap, float floatZoom, bool pipMode)
      {
          return 0;
      }

      public ulong MapIRSensorPoints2IRBitmapPoints(ref System.Drawing.Point[] pointsOnIRSensor, float floatZoom, bool pipMode)
      {
          return 0;
      }

      public ulong MapIRBitmapRects2IRSensorRects(ref System.Drawing.Rectangle[] rectsOnIRBitmap, float floatZoom, bool pipMode)
      {
          return 0;
      }

      public ulong MapIRSensorRects2IRBitmapRects(ref System.Drawing.Rectangle[] rectsOnIRSensor, float floatZoom, bool pipMode)
      {
          return 0;
      }

      /// <summary>
      /// The bitmap-producing overloads below all return null, whatever size, pixel format,
      /// interpolation or rotation is requested.
      /// </summary>
      public Bitmap? GetIRBitmap(int requiredWidth, int requiredHeight, System.Drawing.Imaging.PixelFormat requiredPixelFormat, System.Drawing.Drawing2D.InterpolationMode requiredInterpolation)
      {
          return null;
      }

      public Bitmap? GetControlImageBitmap(int requiredWidth, int requiredHeight, System.Drawing.Imaging.PixelFormat requiredPixelFormat, System.Drawing.Drawing2D.InterpolationMode requiredInterpolation)
      {
          return null;
      }

      public Bitmap? GetFusedBitmap(int requiredWidth, int requiredHeight, int requiredBlendingLevel, bool requiredPIP, System.Drawing.Imaging.PixelFormat requiredPixelFormat, System.Drawing.Drawing2D.InterpolationMode requiredIRInterpolation, System.Drawing.Drawing2D.InterpolationMode requiredVLInterpolation)
      {
          return null;
      }

  
      public Bitmap? GetFusedBitmap(int requiredWidth,
                                             int requiredHeight,
                                             int requiredBlendingLevel,
                                             bool requiredPIP,
                                             int useImageSharpening,
                                             string imageSharpeningModeSettings,
                                             System.Drawing.Imaging.PixelFormat requiredPixelFormat,
                                             System.Drawing.Drawing2D.InterpolationMode requiredIRInterpolation,
                                             System.Drawing.Drawing2D.InterpolationMode requiredVLInterpolation,
                                             float rotationAngle)
     
      {
          return null;
      }
        
      /// <summary>
      /// The color-map request returns null for any rectangle or settings.
      /// </summary>
      public Selmetra.Thermography.LibSupport.IDisposableDataBlock? GetColorMapOfIRSensor3Ex(bool getPIPScaledData, System.Drawing.Rectangle rectOnSensor, double emissivity, double backgroundTempCelsius)
      {
          return null;
      }

      public object? GetOriginalControlImageBitmap(BITMAP_OBJECT_TYPE bmpType, int requiredWidth, int requiredHeight)
      {
          return null;
      }

      /// <summary>
      /// The emissivity, background and transmission accessors forward to _ebtInfo from LoadFrom.
      /// Each setter returns whatever EBT_Implementation reports for the new value.
      /// </summary>
      public double GetEmissivity()
      {
        return _ebtInfo.GetEmissivity();
      }
      public double SetEmissivity(Double newEmissivity)
      {
        return _ebtInfo.SetEmissivity(newEmissivity);
      }
      public double GetBackgroundTemp(TemperatureUnit desiredTempUnits)
      {
        return _ebtInfo.GetBackgroundTemp(desiredTempUnits);
      }
      public double SetBackgroundTemp(double newBgTemp, TemperatureUnit newBgTempUnits)
      {
        return _ebtInfo.SetBackgroundTemp(newBgTemp, newBgTempUnits);
      }

      public float GetTransmissionCorrectionCoefficient()
      {
        return _ebtInfo.GetTransmissionCorrectionCoefficient();
      }
      public float SetTransmissionCorrectionCoefficient(float transmissionCorrectionCoeff)
      {
        return _ebtInfo.SetTransmissionCorrectionCoefficient(transmissionCorrectionCoeff);
      }
      /// <summary>
      /// Humidity and distance read as 0, their setters ignore the argument and return 0, and
      /// humidity transmission reads as 1.
      /// </summary>
      public int GetHumidityPercent()
      {
        return 0;
      }
      public int SetHumidityPercent(int humidityPercent)
      {
        return 0;
      }
      public int GetDistanceMeters()
      {
        return 0;
      }
      public int SetDistanceMeters(int distanceMeters)
      {
        return 0;
      }
      public float GetHumidityTransmission()
      {
        return 1;
      }
      /// <summary>
      /// The input temperature is returned unchanged whatever the old and new emissivity,
      /// background and transmission are.
      /// </summary>
      public double GetTemperatureValueUnderDifferentAssumptions(double temperatureC, 
                                                                 double origEmiss, double origBGTemp, double origTransmission, 
                                                                 double newEmiss, double newBGTemp, double newTransmission)
      {
        return temperatureC;
      }
      /// <summary>
      /// A sensor value always converts to ABSOLUTE_ZERO in Celsius, and any temperature converts
      /// to sensor value 0.
      /// </summary>
      public double ConvertSensorValue2TempC(int frameIndex, float sensorValue, float em, float bgTempC, float transmissionCoeff)
      { 
          return Utilities.TempConstFloatC.ABSOLUTE_ZERO ;
      }
      public double ConvertTempC2SensorValue(int frameIndex, float tempC, float em, float bgTempC, float transmissionCoeff)
      {
          return 0;
      }
      #region IRImageCommonAttributes
      public IR_CAMERA_FAMILY IRCameraFamily
      {
        get
        {
          return _camFam;
        }
      }
      /// <summary>
      /// The image-level attributes below are fixed: an empty GUID, empty strings with setters that
      /// discard input, and null compass, GPS, air temperature and humidity data.
      /// </summary>
      public bool IsSupportedIRCameraBehaviorMode
      { 
         get
         {
            return false;
         }
      }
      public Guid ImageDataGuid
      { 
         get
         {
            return Guid.Empty;
         }
      }
      public string Title
      { 
         get
         {
            return string.Empty;
         }
         set
         {
         }
      }
      public string AssetInformation
      { 
         get
         {
            return string.Empty;
         }
         set
         {
         }
      }
      public CompassData? CompassInfo
      {
         get
         {
            return null;
         }
      }
      public GPSData? GPSInfo
      {
         get
         {
            return null;
         }
      }
      public AirTemperatureData? AirTemperatureInfo
      {
         get
         {
            return null;
         }
      }
      public RelativeHumidityData? RelativeHumidityInfo
      {
         get
         {
            return null;
         }
      }
      /// <summary>
      /// The dew point is NaN because no air temperature or humidity data is available.
      /// </summary>
      public double GetDewpointValue()
      {
         return Double.NaN;
      }
      public DistanceMeasurementData? GetDistanceMeasurement(int frameIndex)
      {
         return null;
      }
      /// <summary>
      /// Delegates with IRImage_Implementation.DEFAULT_SINGLE_FRAME_INDEX.
      /// </summary>
      public void GetAutoscaleTemperatureRange( TemperatureUnit desiredTempUnits, 
                                                       ref float rangeMin, ref float rangeMax)
      {
         GetAutoscaleTemperatureRange(IRImage_Implementation.DEFAULT_SINGLE_FRAME_INDEX, desiredTempUnits, ref rangeMin, ref rangeMax);
      }
      /// <summary>
      /// Both ref arguments are overwritten with absolute zero in the requested units, so any
      /// values passed in are lost. LoadFrom's autoscaling does not use this method; it reads the
      /// temperature source.
      /// </summary>
      public void GetAutoscaleTemperatureRange(int frameIndex,  
                                                       TemperatureUnit desiredTempUnits, 
                                                       ref float rangeMin, ref float rangeMax)
      {
         double desiredABSOLUTE_ZERO_C =
             Selmetra.Thermography.IRAccess.Utilities.TemperatureMath.ConvertTemperatureUnits(Utilities.TempConstFloatC.ABSOLUTE_ZERO, TemperatureUnit.Celsius, desiredTempUnits);
         rangeMin = (float)desiredABSOLUTE_ZERO_C;
         rangeMax = (float)desiredABSOLUTE_ZERO_C;
      }
      public float RotationAngle
      {
         get
         {
            return 0F;
         }
         set
         {
         }
      }
      /// <summary>
      /// This -1 by -1 size is also what LoadMarkersCollection uses for the lower-right corner of
      /// the full-sensor marker.
      /// </summary>
      public Size ModelIRSensorSize
      {
        get
        {
          return new Size(-1, -1);
        }
      }
   
      public String Severity
      {
         get
         {
            return string.Empty;
         }
         set
         {
         }
      }
      public double VLAlphaMultiplier
      { 
         get
         {
            return 1;
         }
      }
      /// <summary>
      /// Returns null; the _fileObject field is not exposed here.
      /// </summary>
      public IRFile_Base? File
      {
         get
         {
             return null;
         }
      }
      #endregion
      public Object? StillImage
      {
        get
        {
           return null;
        }
      } 
      
      public Object? MultiframeImage
      {
        get
        {
           return null;
        }
      } 
      
      public Object? MovieObject
      {
        get
        {
           return null;
        }
      } 
      /// <summary>
      /// Always reports IRImage, whatever image type was passed to Load.
      /// </summary>
      public ImageTypes ImageType
      {
        get { return ImageTypes.IRImage;}
      }
      #region File Reading Support
      #region MarkersCollection
      /// <summary>
      /// Reads the "Markers" dictionary into the standard-marker slots and the user-marker list.
      /// Each of the four named standard markers is built in its own try block, so a failure leaves
      /// only that slot null. A missing entry is replaced by a default marker sized from the
      /// camera's sensor dimensions.
      /// </summary>
      protected bool LoadMarkersCollection()
      {
         bool loaded= false;

         object? oil = null;
         Dictionary<string, object>? mil = null;

         // The camera info is read before any try block, so if it throws, the exception leaves the
         // method without loading any marker.
         THERMAL_IMAGER_INFO_DATA_GPB icGpb = DictionaryBufferHelpers.GetCameraInfo(_sourceData);

         // ZipFileLoader.GetKeyFor turns each logical name into the key used in the dictionary;
         // the same calls are used when saving.
         _sourceData.TryGetValue(ZipFileLoader.GetKeyFor("Markers"), out oil);
         mil = oil as Dictionary<string, object>;
         // Without a Markers dictionary nothing is loaded: all five slots stay null and the user
         // list stays empty.
         if(mil != null)
         {
            Dictionary<string, object>? esm_ = null;
            mil.TryGetValue(ZipFileLoader.GetKeyFor("Standard"), out oil);
            esm_ = oil as Dictionary<string, object>;
            // If Standard is missing, none of the five standard slots is filled, but user markers
            // are still read below.
            if(esm_ != null)
            {
               /*
                  The standard markers live in their own dictionary, under the "standard" key.
                  The four, true standard markers are easy to get - if they weren't there,
                  create one. Then create an IRMarker_Implementation around
                  the marker object.

                  The fifth "standard marker" is the whole image.
               */
               #region Get the centerpoint marker from the image
               try
               {
                  string stringKey;
                  object? cpo;
                  stringKey = ZipFileLoader.GetKeyFor("Centerpoint");
                  cpo = null;
                  // A missing center point defaults to the sensor center using integer division.
                  // Example: a 320 by 240 sensor gives (160, 120), and a width of 321 still gives
                  // 160.
                  if (esm_.TryGetValue(stringKey, out cpo) == false)
                  {
                     USER_DEFINED_MARKER_WRAPPER cp = CreateMarkerPoint();
                     cp.markerPoint.characteristics.markerName = "Centerpoint";
                     cp.markerPoint.characteristics.useImageEBT = true;
                     cp.markerPoint.markerPixelIndex = new PointStructure();
                     cp.markerPoint.markerPixelIndex.X = icGpb.irSensorWidth /2;
                     cp.markerPoint.markerPixelIndex.Y = icGpb.irSensorHeight /2;

                     cpo = cp.markerPoint;
                  }

                  // An empty catch follows, so any failure here leaves the center-point slot null
                  // and loading continues with the next marker.
                  _standardMarkers[(int)IR_MARKER_TYPE.STD_CENTER_POINT] = IRMarker_Implementation.New(this,
                                                                                                       true, // It's standard
                                                                                                       IR_MARKER_TYPE.STD_CENTER_POINT,       // Type of marker
                                                                                                       cpo,      // Marker object
                                                                                                       ImageTemperatureSource, null);
               }
               catch { }
               #endregion
               #region Get the centerbox marker from the image
               try
               {
                  string stringKey;
                  object? cbo;
                  stringKey = ZipFileLoader.GetKeyFor("Centerbox");
                  cbo = null;
                  // A missing center box defaults to the middle half of the sensor. Example: 320
                  // by 240 gives upper-left (80, 60) and lower-right (240, 180); the
                  // multiplication by 3 happens before the division by 4.
                  if (esm_.TryGetValue(stringKey, out cbo) == false)
                  {
                     USER_DEFINED_MARKER_WRAPPER cp = CreateMarkerRectangle();

                     cp.markerRectangle.characteristics.markerName = "Centerbox";
                     cp.markerRectangle.characteristics.useImageEBT = true;
                     cp.markerRectangle.markerPixelIndexUL = new PointStructure();
                     cp.markerRectangle.markerPixelIndexLR = new PointStructure();

                     cp.markerRectangle.markerPixelIndexUL.X = icGpb.irSensorWidth /4;
                     cp.markerRectangle.markerPixelIndexUL.Y = icGpb.irSensorHeight /4;

                     cp.markerRectangle.markerPixelIndexLR.X = icGpb.irSensorWidth *3 /4;
                     cp.markerRectangle.markerPixelIndexLR.Y = icGpb.irSensorHeight * 3 /4;
                     
                     cbo = cp.markerRectangle;
                  }
                  // Reading CameraInfo here creates the cached camera info if needed. If that
                  // throws, the center-box slot stays null.
                  System.Drawing.Size IRSensorSize = this.CameraInfo.IRSensorSize;
                  if(IRSensorSize != this.ImageInfo.ModelIRSensorSize) { }

                  _standardMarkers[(int)IR_MARKER_TYPE.STD_CENTER_BOX] = IRMarker_Implementation.New(this,
                                                                                                             true, // It's standard
                                                                                                             IR_MARKER_TYPE.STD_CENTER_BOX,       // Type of marker
                                                                                                             cbo,      // Marker object
                                                                                                             ImageTemperatureSource, null);
               }
               catch { }
               #endregion
               #region Get the hotpoint marker from the image
               try
               {
                  string stringKey;
                  object? hpo;
                  stringKey = ZipFileLoader.GetKeyFor("Hotpoint");
                  hpo = null;
                  // A missing hot point is created at (-1, -1) instead of at a sensor pixel.
                  if (esm_.TryGetValue(stringKey, out hpo) == false)
                  {
                     USER_DEFINED_MARKER_WRAPPER cp = CreateMarkerPoint();
                     cp.markerPoint.characteristics.markerName = "Hotpoint";
                     cp.markerPoint.characteristics.useImageEBT = true;
                     cp.markerPoint.markerPixelIndex = new PointStructure();
                     cp.markerPoint.markerPixelIndex.X = -1;
                     cp.markerPoint.markerPixelIndex.Y = -1;
                     hpo = cp.markerPoint;
                  }
                  _standardMarkers[(int)IR_MARKER_TYPE.STD_HOTTEST_POINT] = IRMarker_Implementation.New(this,
                                                                                                         true, // It's standard
                                                                                                         IR_MARKER_TYPE.STD_HOTTEST_POINT,        // Type of marker
                                                                                                         hpo,      // Marker object
                                                                                                         ImageTemperatureSource, null);
               }
               catch { }
               #endregion
               #region Get the coldpoint marker from the image
               try
               {
                  string stringKey;
                  object? cpo;
                  stringKey = ZipFileLoader.GetKeyFor("Coldpoint");
                  cpo = null;
                  // A missing cold point is also created at (-1, -1).
                  if (esm_.TryGetValue(stringKey, out cpo) == false)
                  {
                     USER_DEFINED_MARKER_WRAPPER cp = CreateMarkerPoint();
                     cp.markerPoint.characteristics.markerName = "Coldpoint";
                     cp.markerPoint.characteristics.useImageEBT = true;
                     cp.markerPoint.markerPixelIndex = new PointStructure();
                     cp.markerPoint.markerPixelIndex.X = -1;
                     cp.markerPoint.markerPixelIndex.Y = -1;
                     cpo = cp.markerPoint;
                  }
                  _standardMarkers[(int)IR_MARKER_TYPE.STD_COLDEST_POINT] = IRMarker_Implementation.New(this,
                                                                                                          true, // It's standard
                                                                                                          IR_MARKER_TYPE.STD_COLDEST_POINT,        // Type of marker
                                                                                                          cpo,      // Marker object
                                                                                                          ImageTemperatureSource, null);
               }
               catch { }
               #endregion
               #region The whole image marker
               // The full-sensor marker is always built fresh and never read from the dictionary.
               // It sits outside any try block, so an exception here reaches LoadFrom. It is
               // disabled, uses the image settings, has emissivity 0 and has transmission 1.
               USER_DEFINED_MARKER_RECTANGLE wholeImageMarker = new USER_DEFINED_MARKER_RECTANGLE();
               wholeImageMarker.characteristics = new MARKER_COMMON_CHARACTERISTICS();
               wholeImageMarker.characteristics.markerEnabledFlag = false;
               wholeImageMarker.characteristics.markerEmissivity = 0;
               wholeImageMarker.characteristics.useImageEBT = true;
               wholeImageMarker.characteristics.markerTransmission = 1;

               wholeImageMarker.markerPixelIndexUL = new PointStructure();
               wholeImageMarker.markerPixelIndexLR = new PointStructure();
               // The chained assignment sets both coordinates of the upper-left corner to 0.
               wholeImageMarker.markerPixelIndexUL.X = wholeImageMarker.markerPixelIndexUL.Y = 0;
               // With ModelIRSensorSize fixed at -1 by -1, the lower-right corner becomes (-1,
               // -1).
               wholeImageMarker.markerPixelIndexLR.X = ModelIRSensorSize.Width;
               wholeImageMarker.markerPixelIndexLR.Y = ModelIRSensorSize.Height;

               _standardMarkers[(int)IR_MARKER_TYPE.STD_FULL_IR_SENSOR] = IRMarker_Implementation.New(this,
                                                                                                               true, // It's standard
                                                                                                               IR_MARKER_TYPE.STD_FULL_IR_SENSOR,// Type of marker
                                                                                                               wholeImageMarker,                     // Marker object
                                                                                                               ImageTemperatureSource, null);
               #endregion
            }
            /*
               Now, get all other user defined markers into our internal list
            */
            Dictionary<string, object>? udm_ = null;
            // User markers are nested two levels deep: group name, then marker id, then the marker
            // object.
            mil.TryGetValue(ZipFileLoader.GetKeyFor("UserDefined"), out oil);
            udm_ = oil as Dictionary<string, object>;
            if(udm_ != null)
            {
               foreach (string groupName in udm_.Keys)
               {
                  // Each group value is cast to a dictionary keyed by marker id. The group and id
                  // keys themselves are not passed on to the marker.
                  Dictionary<string, object>? markersById = udm_[groupName] as Dictionary<string, object>;
                  foreach(string markerId in markersById.Keys)
                  {
                     // Passing false and IR_MARKER_TYPE.INVALID marks the marker as non-standard.
                     // The stored object is passed through as found.
                     IRMarker_Implementation? mark = 
                        IRMarker_Implementation.New(this, 
                                                         false, //Standard flag
                                                         IR_MARKER_TYPE.INVALID,    // Marker type
                                                         markersById[markerId],            // Marker itself
                                                         ImageTemperatureSource, null);
                     // A null result from IRMarker_Implementation.New is skipped, so the list
                     // never gains null entries from loading.
                     if(mark != null)
                     {
                        _userDefinedMarkers.Add(mark);
                     }
                  }
               }
            }
         }
         return loaded;
      }
        #endregion
        #region MarkerCollectionInternalSupport
      /// <summary>
      /// The standard markers are written back under the same keys they were read from. The
      /// whole-image slot is prepared for serialization but never stored. A slot whose load failed
      /// is skipped, so its stored entry stays as it was.
      /// </summary>
      protected bool SaveMarkersCollection()
      {
         // Always returns true. If the Markers or Standard dictionaries are absent, the matching
         // part is skipped without any signal.
         bool result = true;
         object? oil = null;
         Dictionary<string, object>? mil = null;
         _sourceData.TryGetValue(ZipFileLoader.GetKeyFor("Markers"), out oil);
         mil = oil as Dictionary<string, object>;
         if(mil != null)
         {
            Dictionary<string, object>? esm_ = null;
            mil.TryGetValue(ZipFileLoader.GetKeyFor("Standard"), out oil);
            esm_ = oil as Dictionary<string, object>;
            if(esm_ != null)
            {
               /*
                  Put the standard markers into their own dictionary, under the "standard" key.
               */
               foreach (IRMarker_Implementation? sm in _standardMarkers)
               {
                  // Each marker's State is refreshed before it is read, including the full-sensor
                  // slot, which is not written afterwards.
                  sm?.PrepareForSerialization();
               }

               if(_standardMarkers[(int)IR_MARKER_TYPE.STD_CENTER_POINT] != null)
               {
                  // Each assignment overwrites the entry under the same key it was loaded from.
                  esm_[ZipFileLoader.GetKeyFor("Centerpoint")] = 
                     _standardMarkers[(int)IR_MARKER_TYPE.STD_CENTER_POINT].State;
               }

               if(_standardMarkers[(int)IR_MARKER_TYPE.STD_CENTER_BOX] != null)
               {
                  esm_[ZipFileLoader.GetKeyFor("Centerbox")] = 
                     _standardMarkers[(int)IR_MARKER_TYPE.STD_CENTER_BOX].State;
               }

               if(_standardMarkers[(int)IR_MARKER_TYPE.STD_HOTTEST_POINT] != null)
               {
                  esm_[ZipFileLoader.GetKeyFor("Hotpoint")] = 
                     _standardMarkers[(int)IR_MARKER_TYPE.STD_HOTTEST_POINT].State;
               }

               if(_standardMarkers[(int)IR_MARKER_TYPE.STD_COLDEST_POINT] != null)
               {
                  esm_[ZipFileLoader.GetKeyFor("Coldpoint")] = 
                     _standardMarkers[(int)IR_MARKER_TYPE.STD_COLDEST_POINT].State;
               }
            }
            /*
               Next, create a new dictionary to house our user markers.
            */
            Dictionary<string, object> udm_ = new Dictionary<string, object>();

            /*
              Build the new dictionary of user markers, one group at a time.
            */
            foreach (IRMarker_Implementation? mark in _userDefinedMarkers)
            {
               // User markers are regrouped into a new dictionary by GetMarkerGroupName and keyed
               // by their id string. Two markers with the same id in one group leave only the
               // later one.
               mark.PrepareForSerialization();
               USER_DEFINED_MARKER_WRAPPER? markerBuffer = mark.State as USER_DEFINED_MARKER_WRAPPER;
               if(markerBuffer != null)
               {
                  string markerGroupName = GProtoHelpers.GetMarkerGroupName(markerBuffer);
                  Dictionary<string, object>? markerGroup = null;
                  object? magytemp = null;

                  // The first marker of a group creates that group's dictionary; later markers
                  // reuse it.
                  udm_.TryGetValue(markerGroupName, out magytemp);
                  if(magytemp == null)
                  {
                     markerGroup = new Dictionary<string, object>();
                     udm_[markerGroupName] = markerGroup;
                  }
                  else
                  {
                     markerGroup = magytemp as Dictionary<string, object>;
                  }
                  string idString = GProtoHelpers.GetMarkerIDKey(GProtoHelpers.GetMarkerCharacteristics(markerBuffer));
                  // The unwrapped marker is stored, not the wrapper held in State.
                  markerGroup[idString] = GProtoHelpers.UnwrapMarker(markerBuffer);
               }
            }
            // Replaces the whole user-marker entry, so markers removed from the list with
            // DeleteMarker drop out of the dictionary at this point.
            mil["UserDefined"] = udm_;
         }
         return result;
      }
      #endregion
      #endregion
      #region IRAnnotationsExtensions
      /// <summary>
      /// Returns null for a type whose int value is past the five slots, and null for a slot whose
      /// marker failed to load.
      /// </summary>
      public IRMarker? GetStdMarker(IR_MARKER_TYPE stdMarkerType)
      {
          IRMarker? markReturn = null;
          if (_standardMarkers.Length > (int)stdMarkerType)
          {
              markReturn = _standardMarkers[(int)stdMarkerType];
          }
          return markReturn;
      }
      /// <summary>
      /// Counts every user-defined marker; the type argument is not consulted.
      /// </summary>
      public int GetMarkerCount(IR_MARKER_TYPE userDefinedMarkerType)
      {    
          return _userDefinedMarkers.Count;
      }
      public IRMarker? GetPointMarkerByIndex(int pointMarkerIndex)
      {    
          return null;
      }
      public int GetUserDefinedMarkerCount()
      {
          // Returns 0 after Dispose has nulled the list.
          if (_userDefinedMarkers != null)
          {
              return _userDefinedMarkers.Count;
          }
          return 0;
      }
      public IRMarker? GetUserDefinedMarkerByIndex(int markerIndex)
      {
          IRMarker? markReturn = null;
          // Any index outside 0 to Count-1 yields null instead of throwing.
          if(_userDefinedMarkers != null && _userDefinedMarkers.Count > 0 && markerIndex >= 0 && _userDefinedMarkers.Count > markerIndex)
          {
              markReturn = _userDefinedMarkers[markerIndex];
          }
          return markReturn;
      }
      public IRMarker? GetRectangleMarkerByIndex(int markerIndex)
      {
          return null;
      }
      /// <summary>
      /// Returns null. Markers are created by CreatePointRectEllipseMarker, CreateLineMarker and
      /// CreatePolygonMarker.
      /// </summary>
      public IRMarker? CreateMarker(IR_MARKER_TYPE userDefinedMarkerType, ref System.Drawing.Rectangle markerLocation, string markerName, bool visible, bool sensorLocation)
      {
         return null;
      }
      /// <summary>
      /// Removes the marker from the list only; its dictionary entry remains until
      /// SaveMarkersCollection rebuilds the user markers. A marker of another class casts to null,
      /// and any exception is swallowed.
      /// </summary>
      public void DeleteMarker(IRMarker markerParam)
      {
         try
         {
            IRMarker_Implementation? toDelete = markerParam as IRMarker_Implementation;

            _userDefinedMarkers.Remove(toDelete);
         }
         catch { }
      }
      /// <summary>
      /// Returns -1 and deletes nothing.
      /// </summary>
      public int DeleteSpecifiedMarkers(IR_MARKER_TYPE typeOfMarkersToDelete)
      {
          return -1;
      }
       #endregion

       #region IRAnnotationsExtensions2
      /// <summary>
      /// Reads and writes the radiometric-annotation flag on the image info of frame
      /// DEFAULT_SINGLE_FRAME_INDEX. The setter assigns to whatever object GetImageInfo returns.
      /// </summary>
      public bool MarkersVisible 
      {
        get
        {
          return DictionaryBufferHelpers.GetImageInfo(DEFAULT_SINGLE_FRAME_INDEX, _sourceData).basicPresentationFlags.showRadiometricAnnotations;
        }
        set
        {
          DictionaryBufferHelpers.GetImageInfo(DEFAULT_SINGLE_FRAME_INDEX, _sourceData).basicPresentationFlags.showRadiometricAnnotations = value;
        }
      }
      /// <summary>
      /// Indexes the user-defined list only; markerType is not consulted, and an out-of-range index
      /// yields null.
      /// </summary>
      public IRMarker2? GetMarkerByIndex(IR_MARKER_TYPE markerType, int markerIndex)
      {
          if (markerIndex >= 0 && markerIndex < _userDefinedMarkers.Count)
          {
              return _userDefinedMarkers[markerIndex];
          }
          return null;
      }
      /// <summary>
      /// Builds a wrapper for the requested shape, stores it in the dictionary, and only then adds
      /// it to the list, so the list holds only markers that were also stored.
      /// </summary>
      public IRMarker2? CreatePointRectEllipseMarker(
                                    IR_MARKER_TYPE markerType, 
                                    Rectangle markerLocation, 
                                    string markerName, 
                                    bool visible, 
                                    bool sensorLocation)
      {
          IRMarker2? markReturn = null;
          USER_DEFINED_MARKER_WRAPPER? marker = null;
          MARKER_COMMON_CHARACTERISTICS? common = null;
          switch(markerType)
          {
          // A point goes to the rectangle's center using integer division. Example: Rectangle(10,
          // 20, 30, 40) gives (25, 40).
          case IR_MARKER_TYPE.POINT:
              {
                 marker = CreateMarkerPoint();
                 marker.markerPoint.markerPixelIndex.X = markerLocation.X + markerLocation.Width/2;
                 marker.markerPoint.markerPixelIndex.Y = markerLocation.Y + markerLocation.Height/2;
                 common = marker.markerPoint.characteristics;
                 break;
              }
          // Rectangle corners come from Left/Top and Right/Bottom, where Right = X + Width.
          // Example: Rectangle(10, 20, 30, 40) gives upper-left (10, 20) and lower-right (40, 60).
          case IR_MARKER_TYPE.RECTANGLE:
              {
                 marker = CreateMarkerRectangle();
                 marker.markerRectangle.markerPixelIndexUL.X = markerLocation.Left;
                 marker.markerRectangle.markerPixelIndexUL.Y = markerLocation.Top;
                 marker.markerRectangle.markerPixelIndexLR.X = markerLocation.Right;
                 marker.markerRectangle.markerPixelIndexLR.Y = markerLocation.Bottom;
                 common = marker.markerRectangle.characteristics;
                 break;
              }
          // An ellipse is stored by the same two corners as its bounding rectangle.
          case IR_MARKER_TYPE.ELLIPSE:
              {
                 marker = CreateMarkerEllipse();
                 marker.markerEllipse.markerPixelIndexUL.X = markerLocation.Left;
                 marker.markerEllipse.markerPixelIndexUL.Y = markerLocation.Top;
                 marker.markerEllipse.markerPixelIndexLR.X = markerLocation.Right;
                 marker.markerEllipse.markerPixelIndexLR.Y = markerLocation.Bottom;
                 common = marker.markerEllipse.characteristics;
                 break;
              }
          // For any other type, marker and common stay null. AddUserDefinedMarkerToImageState
          // stores nothing for a null marker and returns false, so the result is null.
          default:
              {
                 break;
              }
          }
          // The name and visibility go into the shared characteristics, whose id was set when the
          // factory made them.
          if(common != null)
          {
              common.markerName = markerName;
              common.markerEnabledFlag = visible;
          }
          // The id key is derived from the characteristics, and the same key is used when the
          // marker is saved.
          if (
             AddUserDefinedMarkerToImageState(GProtoHelpers.GetMarkerIDKey(common), marker))
          {
              IRMarker_Implementation newMarker = 
                  IRMarker_Implementation.New(this, false, IR_MARKER_TYPE.INVALID, // Not standard marker
                                                   marker, ImageTemperatureSource, null);
              _userDefinedMarkers.Add(newMarker);
              markReturn = newMarker;
          }
          return markReturn;
      }
      /// <summary>
      /// The name is stored as given, including null, and the start and end points are copied field
      /// by field.
      /// </summary>
      public IRMarker2? CreateLineMarker(System.Drawing.Point lineStart, System.Drawing.Point lineEnd, string? markerName, bool visible, bool sensorLocation)
      {
          IRMarker2? markReturn = null;
          USER_DEFINED_MARKER_WRAPPER marker = CreateMarkerLine();
          marker.markerLine.characteristics.markerName = markerName;
          marker.markerLine.characteristics.markerEnabledFlag = visible;
          marker.markerLine.markerPixelIndexStart.X = lineStart.X;
          marker.markerLine.markerPixelIndexStart.Y = lineStart.Y;
          marker.markerLine.markerPixelIndexFinish.X = lineEnd.X;
          marker.markerLine.markerPixelIndexFinish.Y = lineEnd.Y;
          // If the source dictionary has no Markers entry, nothing is stored and the method
          // returns null without adding to the list.
          if (
             AddUserDefinedMarkerToImageState(GProtoHelpers.GetMarkerIDKey(marker.markerLine.characteristics), marker))
          {
              IRMarker_Implementation newMarker = 
                  IRMarker_Implementation.New(this, false, IR_MARKER_TYPE.INVALID, // Not a standard marker
                                                                     marker, ImageTemperatureSource, null);
              _userDefinedMarkers.Add(newMarker);
              markReturn = newMarker;
          }
          return markReturn;
      }
      public IRMarker2? CreatePolygonMarker(System.Drawing.Point[] polygonPoints, string? markerName, bool visible, bool sensorLocation)
      {
          IRMarker2? markReturn = null;
          USER_DEFINED_MARKER_WRAPPER marker = CreateMarkerPolygon();
          marker.markerPolygon.characteristics.markerName = markerName;
          marker.markerPolygon.characteristics.markerEnabledFlag = visible;
          // CreateMarkerPolygon seeds six points, so they are cleared here before the caller's
          // points are copied in. An empty array leaves a polygon with no points.
          marker.markerPolygon.markerPixelXIndices.Clear();
          for(int x = 0; x < polygonPoints.Length; x++)
          {
              PointStructure fsPoint = new PointStructure();
              fsPoint.X = polygonPoints[x].X;
              fsPoint.Y = polygonPoints[x].Y;
              marker.markerPolygon.markerPixelXIndices.Add(fsPoint);
          }

          // As with the other creators, the marker is added to the list only after it has been
          // stored in the dictionary.
          if (
             AddUserDefinedMarkerToImageState(GProtoHelpers.GetMarkerIDKey(marker.markerPolygon.characteristics), marker))
          {
              IRMarker_Implementation newMarker = 
                  IRMarker_Implementation.New(this, false, IR_MARKER_TYPE.INVALID, // Not a standard marker
                                                                     marker, ImageTemperatureSource, null);
              _userDefinedMarkers.Add(newMarker);
              markReturn = newMarker;
          }
          return markReturn;
      }
      /// <summary>
      /// Stores a new marker under Markers, then UserDefined, then group name, then id. The
      /// UserDefined and group dictionaries are created when missing. An existing entry with the
      /// same id is overwritten. Returns true only when something was stored.
      /// </summary>
      bool AddUserDefinedMarkerToImageState(string idString, object? marker)
      {
          bool loaded = false;
          object? oil;
          // Only objects implementing the protocol-buffer IExtensible interface are accepted;
          // anything else, including null, returns false.
          ProtoBuf.IExtensible? marker2result = marker as ProtoBuf.IExtensible;
          if(marker2result != null)
          {
              // Without a Markers entry, oil is null, nothing is stored and false is returned.
              _sourceData.TryGetValue(ZipFileLoader.GetKeyFor("Markers"), out oil);
              Dictionary<string, object>? mil = oil as Dictionary<string, object>;
              if(mil != null)
              {
                  mil.TryGetValue(ZipFileLoader.GetKeyFor("UserDefined"), out oil);
                  if(oil == null)
                  {
                      oil = new Dictionary<string, object>();
                      mil[ZipFileLoader.GetKeyFor("UserDefined")] = oil;
                  }
                  Dictionary<string, object>? markersByGroup = oil as Dictionary<string, object>;
                  if(markersByGroup != null)
                  {
                      // The group name is computed from the wrapper, and the wrapper itself, not
                      // the unwrapped marker, is what gets stored.
                      string groupName = GProtoHelpers.GetMarkerGroupName(marker as USER_DEFINED_MARKER_WRAPPER);
                      Dictionary<string, object>? markersById = null;
                      object? oob = null;
                      markersByGroup.TryGetValue(groupName, out oob);
                      if(oob == null)
                      {
                          markersById = new Dictionary<string, object>();
                          markersByGroup[groupName] = markersById;
                      }
                      else
                      {
                          markersById = oob as Dictionary<string, object>;
                      }
                      markersById[idString] = marker;
                      loaded = true;
                  }
              }
          }
          return loaded;
      }
      public IRMarker? GetEllipseMarkerByIndex(int markerIndex)
      {
          return null;
      }
      public IRMarker? GetPolygonMarkerByIndex(int markerIndex)
      {
          return null;
      }
      public IRMarker? GetLineMarkerByIndex(int markerIndex)
      {
          return null;
      }
      /// <summary>
      /// Returns -1 and leaves resultsArray untouched.
      /// </summary>
      public int GetMarkerStatistics(IRMarker[]? markerList, MarkerStatisticType[] statsTypes, int frameSkipCount, float[][] resultsArray)
      {
          return -1;
      }
      /// <summary>
      /// Visits all five standard slots and clears each marker's statistics cache for the given
      /// frame.
      /// </summary>
      bool ClearStandardMarkerStatisticsCache(int frameIndex)
      {
         foreach(IRMarker_Implementation? im in _standardMarkers)
         {
            im.ClearMarkerStatisticsCache(frameIndex);
         }
          return true;
      }
      /// <summary>
      /// Each call makes a fresh GUID string for the unique id, so no two markers built here share
      /// one. New markers are enabled, use the image settings and have an empty name.
      /// </summary>
      static MARKER_COMMON_CHARACTERISTICS CreateMarkerCharacteristics()
      {
          MARKER_COMMON_CHARACTERISTICS mcc = 
              new MARKER_COMMON_CHARACTERISTICS(){uniqueIDString=Guid.NewGuid().ToString(), useImageEBT=true, markerEnabledFlag=true,  markerName=""};
          return mcc;
      }

      /// <summary>
      /// Each factory allocates the nested coordinate objects, so callers can assign X and Y
      /// directly.
      /// </summary>
      static USER_DEFINED_MARKER_WRAPPER CreateMarkerPoint()
      {
          USER_DEFINED_MARKER_WRAPPER wrap = new USER_DEFINED_MARKER_WRAPPER();
          wrap.markerPoint = new USER_DEFINED_MARKER_POINT();
          wrap.markerPoint.markerPixelIndex = new PointStructure();
          wrap.markerPoint.characteristics = CreateMarkerCharacteristics();
          return wrap;
      }

      static USER_DEFINED_MARKER_WRAPPER CreateMarkerRectangle()
      {
          USER_DEFINED_MARKER_WRAPPER wrap = new USER_DEFINED_MARKER_WRAPPER();
          wrap.markerRectangle = new USER_DEFINED_MARKER_RECTANGLE();
          wrap.markerRectangle.markerPixelIndexUL = new PointStructure();
          wrap.markerRectangle.markerPixelIndexLR = new PointStructure();
          wrap.markerRectangle.characteristics = CreateMarkerCharacteristics();
          return wrap;
      }

      static USER_DEFINED_MARKER_WRAPPER CreateMarkerEllipse()
      {
          USER_DEFINED_MARKER_WRAPPER wrap = new USER_DEFINED_MARKER_WRAPPER();
          wrap.markerEllipse = new USER_DEFINED_MARKER_POINT_ELLIPSE();
          wrap.markerEllipse.markerPixelIndexUL = new PointStructure();
          wrap.markerEllipse.markerPixelIndexLR = new PointStructure();
          wrap.markerEllipse.characteristics = CreateMarkerCharacteristics();
          return wrap;
      }

      static USER_DEFINED_MARKER_WRAPPER CreateMarkerLine()
      {
          USER_DEFINED_MARKER_WRAPPER wrap = new USER_DEFINED_MARKER_WRAPPER();
          wrap.markerLine = new USER_DEFINED_MARKER_POINT_LINE();
          wrap.markerLine.markerPixelIndexStart = new PointStructure();
          wrap.markerLine.markerPixelIndexFinish = new PointStructure();
          wrap.markerLine.characteristics = CreateMarkerCharacteristics();
          return wrap;
      }

      /// <summary>
      /// Seeds six diagonal points, (0, 0), (10, 10) and so on up to (50, 50). CreatePolygonMarker
      /// clears them before copying in its own points.
      /// </summary>
      static USER_DEFINED_MARKER_WRAPPER CreateMarkerPolygon()
      {
          USER_DEFINED_MARKER_WRAPPER wrap = new USER_DEFINED_MARKER_WRAPPER();
          wrap.markerPolygon = new USER_DEFINED_MARKER_POINT_POLYGON();
          for(int x = 0; x < 6; x++)
          {
              PointStructure fsPoint = new PointStructure();
              fsPoint.X = x * 10;
              fsPoint.Y = x * 10;
              wrap.markerPolygon.markerPixelXIndices.Add(fsPoint);
          }
          wrap.markerPolygon.characteristics = CreateMarkerCharacteristics();
          return wrap;
      }
      #endregion
        #region IRFileReference_Extensions
        /// <summary>
        /// All of the temperature-map variants below give the same result: average at absolute zero
        /// in the requested units, standard deviation 0, both indices 0, and no data block.
        /// </summary>
        public IDisposableDataBlock? GetTempMapOfIRSensor2(
                                                           bool tempsInDoubles,
                                                           Rectangle rectOnSensor, 
                                                           TemperatureUnit desiredTempUnits, 
                                                           out double average,
                                                           out double stdDev,
                                                           out int minTempArrayIndex,
                                                           out int maxTempArrayIndex
                                                      )

        {
          average = Selmetra.Thermography.IRAccess.Utilities.TemperatureMath.ConvertTemperatureUnits(Utilities.TempConstFloatC.ABSOLUTE_ZERO, TemperatureUnit.Celsius, desiredTempUnits);
          stdDev= 0.0;
          minTempArrayIndex = maxTempArrayIndex = 0;
          return null;
        }

      public IDisposableDataBlock? GetTempMapOfIRSensor2Ex(
                                            bool tempsInDoubles,
                                            Rectangle rectOnSensor, 
                                            double emissivity, 
                                            double backgroundTempCelsius,
                                            TemperatureUnit desiredTempUnits, 
                                            out double average,
                                            out double stdDev,
                                            out int minTempArrayIndex,
                                            out int maxTempArrayIndex
                                   )
      {
          average = Selmetra.Thermography.IRAccess.Utilities.TemperatureMath.ConvertTemperatureUnits(Utilities.TempConstFloatC.ABSOLUTE_ZERO, TemperatureUnit.Celsius, desiredTempUnits);
          stdDev = 0.0;
          minTempArrayIndex = maxTempArrayIndex = 0;
          return null;
      }

      public IDisposableDataBlock? GetTempMapOfIRSensor2(
                                                            int frameIndex,
                                                            bool tempsInDoubles,
                                                            Rectangle rectOnSensor, 
                                                            TemperatureUnit desiredTempUnits, 
                                                            out double average,
                                                            out double stdDev,
                                                            out int minTempArrayIndex,
                                                            out int maxTempArrayIndex
                                                      )

          {
          average = Selmetra.Thermography.IRAccess.Utilities.TemperatureMath.ConvertTemperatureUnits(Utilities.TempConstFloatC.ABSOLUTE_ZERO, TemperatureUnit.Celsius, desiredTempUnits);
          stdDev= 0.0;
          minTempArrayIndex = maxTempArrayIndex = 0;
          return null;
          }

      public IDisposableDataBlock? GetTempMapOfIRSensor2Ex(
                                            int frameIndex,
                                            bool tempsInDoubles,
                                            Rectangle rectOnSensor, 
                                            double emissivity, 
                                            double backgroundTempCelsius,
                                            TemperatureUnit desiredTempUnits, 
                                            out double average,
                                            out double stdDev,
                                            out int minTempArrayIndex,
                                            out int maxTempArrayIndex
                                   )
      {
          average = Selmetra.Thermography.IRAccess.Utilities.TemperatureMath.ConvertTemperatureUnits(Utilities.TempConstFloatC.ABSOLUTE_ZERO, TemperatureUnit.Celsius, desiredTempUnits);
          stdDev = 0.0;
          minTempArrayIndex = maxTempArrayIndex = 0;
          return null;
      }

      public IDisposableDataBlock? GetTempMapOfIRSensor3Ex(
                                            bool tempsInDoubles, 
                                            bool getPIPScaledData, 
                                            Rectangle rectOnSensor, 
                                            double emissivity, 
                                            double backgroundTempCelsius,
                                            TemperatureUnit desiredTempUnits, 
                                            out double average,
                                            out double stdDev,
                                            out int minTempArrayIndex,
                                            out int maxTempArrayIndex
                                           )
      {
          average = Selmetra.Thermography.IRAccess.Utilities.TemperatureMath.ConvertTemperatureUnits(Utilities.TempConstFloatC.ABSOLUTE_ZERO, TemperatureUnit.Celsius, desiredTempUnits);
          stdDev = 0.0;
          minTempArrayIndex = maxTempArrayIndex = 0;
          return null;
      }

      public IDisposableDataBlock? GetTempMapOfIRSensor3Ex(
                                          int frameIndex,
                                          bool tempsInDoubles, 
                                          bool getPIPScaledData, 
                                          Rectangle rectOnSensor, 
                                          double emissivity, 
                                          double backgroundTempCelsius,
                                          TemperatureUnit desiredTempUnits, 
                                          out double average,
                                          out double stdDev,
                                          out int minTempArrayIndex,
                                          out int maxTempArrayIndex)
      {
          average = Selmetra.Thermography.IRAccess.Utilities.TemperatureMath.ConvertTemperatureUnits(Utilities.TempConstFloatC.ABSOLUTE_ZERO, TemperatureUnit.Celsius, desiredTempUnits);
          stdDev = 0.0;
          minTempArrayIndex = maxTempArrayIndex = 0;
          return null;
      }


      /// <summary>
      /// Returns null for any frame, rectangle or settings.
      /// </summary>
      public IDisposableDataBlock? GetColorMapOfIRSensor3Ex(
                                            int frameIndex,
                                            bool getPIPScaledData, 
                                            Rectangle rectOnSensor, 
                                            double emissivity, 
                                            double backgroundTempCelsius)
      {
          return null;
      }
        #endregion
   }
}
