using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
//
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Drawing.Imaging;
//
using Selmetra.Thermography.AudioLib;
using Selmetra.Thermography.IRAccess.Utilities;
using Selmetra.Thermography.IRAccess.ProtocolBuffers;
//
using Selmetra.Thermography.LibSupport;



namespace Selmetra.Thermography.IRAccess.OAImageImplementation
{
	/// <summary>
	/// An image implementation to eliminate dependence on FFF, SST/JPEG, IS2/IS3 formats
	/// </summary>
	/// <remarks>
	/// Created: 24 Jan 2013
	///
	/// This image implementation is a temporary, fail-safe mechanism to prepare Selmetra software
	/// for decoupling from the FFF format. Dec. 20, 2012
	/// The new implementation will get IR sensor data from a raw device, currently the Phantom
	/// camera, via a large shared memory buffer.
	/// The meta data for the image will come from the Dictionary object "sourceData" as with all
	/// the other image styles.
	///
	/// An IR image can be considered to contain the following information.
	/// 0)	An Id
	/// 1)	A date and time stamp
	/// 2)	The size of the original sensor
	/// 3)	An IR pallet
	/// 4)	A mechanism to get and set the pallet ecx
	/// 5)	ebt values for emissivity, background temperature and transmission
	/// 6)	A mechanism to get and set ebt values
	/// 7)	A mechanism to get image data based on
	///		a)	a frame index
	///		b)	a temperature source (the USE_PRIMARY_TEMP_SOURCE or USE_SECONDARY_TEMP_SOURCE constants)
	///		c)	the requested image type (FFF_ALL_TEMPS, FFF_RAW_TEMPS)
	///		d)	the absolute area of sensor samples to include in the operation, may be null to indicate all samples
	///		e)	a location for the min value to be put, may be null
	///		f)	a location for the max value to be put, may be null
	///		g)	the EBT object to use to get the current EBT settings, may be null to indicate the IRImage objects EBT settings should be used.
	/// 8)	A mechanism to get display image data based on
	///		a) a frame index
	///		b)	a temperature source (the USE_PRIMARY_TEMP_SOURCE or USE_SECONDARY_TEMP_SOURCE constants)
	///		c)	the requested image type (FFF_ALL_TEMPS, FFF_RAW_TEMPS)
	///		d)	the absolute area of sensor samples to include in the operation, may be null to indicate all samples
	///		e)	a location for the min value to be put, may be null
	///		f)	a location for the max value to be put, may be null
	///		g)	the EBT object to use to get the current EBT settings, may be null to indicate the IRImage objects EBT settings should be used.
	/// 9)	A mechanism to provide sub-bitmaps of an image based on
	///		a) a frame index
	///		b) a temperature source
	///		c)	the requested image type (FFF_ALL_TEMPS, FFF_RAW_TEMPS)
	///		d) a rectangle indicating where on the sensor the image should be taken
	///		e) destination bitmap width and height, may be have one or both be -1 to indicate maximum values
	///		f) destination color depth, null to indicate 32bpp
	///		g)	A blending factor to use to merge the VLImage with the IRImage (IR image overlaid on VL image)
	/// 10)	A mechanism to provide bitmap pixel to sensor and sensor to bitmap pixel transforms
	/// 11)	Image editing attributes, title, comment, display time stamp, size of emissivity, bgTemp and transmission in the sensed image, display temp units
	/// 12)	Markers and secondary Markers, in standard and user-defined (sometimes called polygon) classes, with calculated max, min, mean values and positions.
	/// 13)	Stored Readings
	///
	/// Visual Capture Version 1.99.218 of 20 Jan 2013 does not call functions that use sub-bitmaps,
	/// suggesting their functionality is not available with FFF through the IRImage Base Class.
	/// </remarks>
	public class PhantomStreamingDataSource_Image : Selmetra.Thermography.IRAccess.IRImg, IRLoadable, IDisposable, IRImageCommonAttributes, IRImageRenderingInfo, EmissivityBGTempTransmission, MarkersCollection, ISimpleMarkerCollection, CalibrationInfo, IRImageInfo, SensorTemperatureAccess
	{
		#region private data

		/// <summary>
		/// A calibration object to process external coeffs from the improved image meta data
		/// </summary>
		private CalibrationInfo _calInfo;
		
		/// <summary>
		/// Information about camera settings, hardware and in some cases software install
		/// </summary>
		private IRCameraInfo_Implementation _cameraInfo;

		/// <summary>
		/// The image type
		/// </summary>
		private ImageTypes _imageType;

		/// <summary>
		/// A descriptor of the disk file used to create the image
		/// </summary>
		private ImageSourceDescriptor _sourceDescriptor;

		/// <summary>
		/// An IO implementation for reading and writing various file types depending
		/// upon the filename extension and a flag setting a little hacky and a little backwards.
		/// </summary>
		private IRFileEx _fileObject;

		/// <summary>
		/// Meta data associated with the sensed image
		/// </summary>
		private Dictionary<string, Object> _sourceData;

		/// <summary>
		/// A objectmanaging the source of sensor data for the image, sourceData is consumed
		/// </summary>
		/// <remarks>
		/// This can be a new chunk of raw device data or data that has gone through modification
		/// such as image merge, tracking or stabilization
		/// </remarks>
		private ImageEnergySource _imageEnergySource;

		/// <summary>
		/// A reference to an object meant to handle conversion of sensor data to temperature data.
		/// </summary>
		/// <remarks>
		/// This is a separate object from ImageEnergySource because such a mechanism is expected
		/// to grow in complexity.
		/// </remarks>
		private ImageTemperatureSource _imageTemperatureSource;

		/// <summary>
		/// If the image is a movie, a reference to the object containing the movie
		/// </summary>
		private Movie_Implementation _movie;

		/// <summary>
		/// An engine for converting sensor maps to image bitmaps
		/// </summary>
		private ColorEngine_Implementation _colorEngine;

		/// <summary>
		///	An object for managing emissivity background temperature and transmission values
		/// </summary>
		private EBT_Implementation _ebtInfo;

		/// <summary>
		/// Reference Images
		/// </summary>
		private ReferenceImages_Implementation _referenceImages;





		/// <summary>
		/// A value indicating which frame in an image is current
		/// </summary>
		int currentFrameIndex;

		/// <summary>
		/// A dictionary containing all the private properties passed into the class via the sourceData dictionary
		/// </summary>
		private Dictionary<string,string> _privateProperties;

		#endregion

		#region public data
		/// <summary>
		/// This is the default frame to use when a frame index is required but in fact it is not required
		/// </summary>
		public static int DEFAULT_SINGLE_FRAME_INDEX = 0;
        #endregion

		private IRPalette _palette;

		#region Construction and loading

		/// <summary>
		/// Default constructor
		/// </summary>
		public PhantomStreamingDataSource_Image()
		{
		}

		/// <summary>
		/// Create an image from the meta data supplied in sourceData
		/// </summary>
		/// <param name="imageType"></param>
		/// <param name="filename"></param>
		/// <param name="openFlags"></param>
		/// <param name="sourceData"></param>
		/// <returns>The new image, or null if no meta data was supplied</returns>
		public static PhantomStreamingDataSource_Image Load(ImageTypes imageType, string filename, int openFlags, Dictionary<string, Object> sourceData)
		{
			PhantomStreamingDataSource_Image image = null;
			// With null meta data, no image is built and the caller gets null.
			if (sourceData != null)
			{
				ImageSourceDescriptor descriptor = new ImageSourceDescriptor(filename, openFlags);
				image = new PhantomStreamingDataSource_Image();
				image.LoadFrom(imageType, descriptor, sourceData);
			}
			return image;
		}

		/// <summary>
		/// Build the image helper objects from the meta data
		/// </summary>
		/// <param name="imageType"></param>
		/// <param name="sourceDescriptor"></param>
		/// <param name="sourceData"></param>
		/// <returns></returns>
		protected bool LoadFrom(ImageTypes imageType, ImageSourceDescriptor sourceDescriptor, Dictionary<string, Object> sourceData)
		{
			_imageType = imageType;
			_sourceDescriptor = sourceDescriptor;
			_sourceData = sourceData;
			// The steps run in order because each helper reads or adds entries in the shared
			// _sourceData, and later helpers take earlier ones as arguments. The palette needs
			// CalInfo, the temperature source needs the energy source, and the color engine needs
			// both.
			_ebtInfo = EBT_Implementation.New(ref _sourceData);
			// Reading CalInfo here fills _calInfo. The calibration and display range getters use
			// _calInfo directly, so they depend on this load having run first.
			IRPalette_Implementation palette = IRPalette_Implementation.New(ref _sourceData, CalInfo);
			_palette = palette;
			// The object returned here is discarded. It is kept only for its effect on
			// _sourceData, which is passed by ref, before the factory runs.
			ImageEnergySource_Phantom_Realtime.New(ImageTypes.Streaming, null, ref _sourceData);
			_imageEnergySource = ImageEnergySource_Factory.New(sourceDescriptor.FullPath, _imageType, ref _sourceData, null, this);
			_imageTemperatureSource = ImageTemperatureSource_Factory.New(imageType, _imageEnergySource, ref _sourceData);
			_colorEngine = ColorEngine_Implementation.New(_imageEnergySource, _imageTemperatureSource, Palette, ref _sourceData);
			palette.OperatingColorEngine = _colorEngine;
			// The markers are loaded after the temperature source is set, because each marker is
			// built with ImageTemperatureSource.
			LoadMarkersCollection();
			// Autoscale reads the temperature range of frame 0 only, once, at load. It is not
			// recomputed for later frames.
			if (_palette.Settings.AutoscaleMode)
			{
				float minTemp, maxTemp;
				_imageTemperatureSource.GetMinMax(DEFAULT_SINGLE_FRAME_INDEX, out minTemp, out maxTemp, EBT);
				// widen the range by one percent on each side
				double span = maxTemp - minTemp;
				minTemp -= (float)(span / 100.0);
				maxTemp += (float)(span / 100.0);
				_palette.Settings.TempRange.SetLowBoundaryTemp(minTemp);
				_palette.Settings.TempRange.SetHighBoundaryTemp(maxTemp);
			}
			_referenceImages = ReferenceImages_Implementation.New(_sourceData);
			return true;
		}

		/// <summary>
		/// Release the helper objects
		/// </summary>
		public void Dispose()
		{
			// Only the file object and the movie own resources that this class disposes. Every
			// other helper is simply dropped. After this call, members that use these fields
			// throw.
			_calInfo = null;
			_cameraInfo = null;
			_colorEngine = null;
			_ebtInfo = null;
			if (_fileObject != null)
			{
				((IDisposable)_fileObject).Dispose();
				_fileObject = null;
			}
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
			_sourceData = null;
		}
		#endregion

		#region IRImg Members

		/// <summary>
		/// The calibration information, created from the meta data on first use
		/// </summary>
		public CalibrationInfo CalInfo
		{
			get
			{
				if (_calInfo == null)
				{
					_calInfo = DictionaryBufferHelpers.GetCalibrationData(_sourceData);
				}
				return _calInfo;
			}
		}

		/// <summary>
		/// This readonly property is the container for image information operations
		/// </summary>
		public IRImageInfo ImageInfo
		{
			get { return this; }
		}

		/// <summary>
		/// The camera information, created from the meta data on first use
		/// </summary>
		public IRCameraInfo CameraInfo
		{
			get
			{
				if (_cameraInfo == null)
				{
					_cameraInfo = IRCameraInfo_Implementation.New(DictionaryBufferHelpers.GetCameraInfo(_sourceData), this);
				}
				return _cameraInfo;
			}
		}

		public IRMovie Movie
		{
			get { return this as IRMovie; }
		}

		public IRPalette Palette
		{
			get { return _palette; }
		}

		public DateTime Timestamp
		{
			get { return DateTime.MinValue; }
		}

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
			get { return false; }
		}

		public bool HasEmbeddedControlMovie
		{
			get { return false; }
		}

		public Bitmap ThumbnailSourceControlImage
		{
			get
			{
				return null;
			}
			set
			{
			}
		}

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

		public int BlendingLevel
		{
			get
			{
				return 255;
			}
			set
			{
			}
		}

		public bool IsPIPModeSupported
		{
			get { return false; }
		}

		public bool IsPIPModeRequired
		{
			get { return false; }
		}

		public bool IsFSModeRequired
		{
			get { return true; }
		}

		public ISensorFOV IRSensorFOV
		{
			get { return null; }
		}

		public ISensorFOV VLSensorFOV
		{
			get { return null; }
		}

		public Size IRBitmapSize
		{
			get { return new Size(-1, -1); }
		}

		public Size FSModeFOVWindowSize
		{
			get { return new Size(-1, -1); }
		}

		public IIRBitmapGenerationSettings BitmapGenerationSettings
		{
			get
			{
				return null;
			}
			set
			{
			}
		}

		public AudioDataStream AudioAnnotation
		{
			get
			{
				return null;
			}
			set
			{
			}
		}

		public ReferenceImages ReferenceImagesList
		{
			get { return null; }
		}

		public Size GetPIPAreaSize()
		{
			return new Size(-1, -1);
		}

		public bool IsAnnotated
		{
			get { return false; }
		}

		public IRAnnotationsBlock Annotations
		{
			get { return null; }
		}

		public string Comments
		{
			get
			{
				return String.Empty;
			}
			set
			{
			}
		}

		public bool MapIRBitmapPoint2IRSensorPoint(ref Point ptOnIRBitmap, out Point ptOnIRSensor)
		{
			// The point is copied through unchanged, and false reports that no mapping was done.
			ptOnIRSensor = ptOnIRBitmap;
			return false;
		}

		public bool MapIRSensorPoint2IRBitmapPoint(ref Point ptOnIRSensor, out Point ptOnIRBitmap)
		{
			ptOnIRBitmap = ptOnIRSensor;
			return false;
		}

		public ISelmetraWirelessMeterData MeterData
		{
			get { return null; }
		}

		public IMAGE_SHARPENING_MODE ImageSharpeningMode
		{
			get
			{
				return default(IMAGE_SHARPENING_MODE);
			}
			set
			{
			}
		}

		public bool IsImageSharpeningModeSupported
		{
			get { return false; }
		}

		public string ImageSharpeningModeSettings
		{
			get
			{
				return String.Empty;
			}
			set
			{
			}
		}

		/// <summary>
		/// The object converting sensor data to temperature data
		/// </summary>
		public ImageTemperatureSource ImageTemperatureSource
		{
			get { return _imageTemperatureSource; }
		}

		/// <summary>
		/// The object managing the source of sensor data
		/// </summary>
		public ImageEnergySource ImageEnergySource
		{
			get { return _imageEnergySource; }
		}
		#endregion

		#region IRImageRenderingInfo Members

		public Object IRBitmap
		{
			get { return null; }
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
			get { return 1; }
		}

		public int MaxSupportedZoomFactor
		{
			get { return 1; }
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
			get { return new Rectangle(-1, -1, 0, 0); }
		}

		public Object GetIRBitmap(BITMAP_OBJECT_TYPE bmpType, int requiredWidth, int requiredHeight)
		{
			return null;
		}

		public Object GetControlImageBitmap(BITMAP_OBJECT_TYPE bmpType, int requiredWidth, int requiredHeight)
		{
			return null;
		}

		public Object GetFusedBitmap(BITMAP_OBJECT_TYPE bmpType, int requiredWidth, int requiredHeight, int requiredBlendingLevel)
		{
			return null;
		}

		public float FractionalZoom
		{
			get
			{
				return 1.0F;
			}
			set
			{
			}
		}

		public ulong MapIRBitmapPoints2IRSensorPoints(ref Point[] pointsOnIRBitmap, float floatZoom, bool pipMode)
		{
			return 0;
		}

		public ulong MapIRSensorPoints2IRBitmapPoints(ref Point[] pointsOnIRSensor, float floatZoom, bool pipMode)
		{
			return 0;
		}

		public ulong MapIRBitmapRects2IRSensorRects(ref Rectangle[] rectsOnIRBitmap, float floatZoom, bool pipMode)
		{
			return 0;
		}

		public ulong MapIRSensorRects2IRBitmapRects(ref Rectangle[] rectsOnIRSensor, float floatZoom, bool pipMode)
		{
			return 0;
		}

		public Bitmap GetIRBitmap(int requiredWidth, int requiredHeight, PixelFormat requiredPixelFormat, InterpolationMode requiredInterpolation)
		{
			return null;
		}

		public Bitmap GetControlImageBitmap(int requiredWidth, int requiredHeight, PixelFormat requiredPixelFormat, InterpolationMode requiredInterpolation)
		{
			return null;
		}

		public Bitmap GetFusedBitmap(int requiredWidth, int requiredHeight, int requiredBlendingLevel, bool requiredPIP, PixelFormat requiredPixelFormat, InterpolationMode requiredIRInterpolation, InterpolationMode requiredVLInterpolation)
		{
			return null;
		}

		public Bitmap GetFusedBitmap(int requiredWidth, int requiredHeight, int requiredBlendingLevel, bool requiredPIP, int useImageSharpening, string imageSharpeningModeSettings, PixelFormat requiredPixelFormat, InterpolationMode requiredIRInterpolation, InterpolationMode requiredVLInterpolation, float rotationAngle)
		{
			return null;
		}

		public IDisposableDataBlock GetColorMapOfIRSensor3Ex(bool getPIPScaledData, System.Drawing.Rectangle rectOnSensor, double emissivity, double backgroundTempCelsius)
		{
			return null;
		}

		public Object GetOriginalControlImageBitmap(BITMAP_OBJECT_TYPE bmpType, int requiredWidth, int requiredHeight)
		{
			return null;
		}
		#endregion

		#region SensorTemperatureAccess Members

		public double GetIRSensorTemp(int sensorCol, int sensorRow, TemperatureUnit desiredTempUnits)
		{
			return GetIRSensorTemp(IRImage_Implementation.DEFAULT_SINGLE_FRAME_INDEX, sensorCol, sensorRow, desiredTempUnits);
		}

		public double GetIRSensorTemp(int frameIndex, int sensorCol, int sensorRow, TemperatureUnit desiredTempUnits)
		{
			// Every sensor temperature read returns absolute zero converted to the requested unit.
			// Callers can treat this value as "no data".
			return TemperatureMath.ConvertTemperatureUnits(TempConstFloatC.ABSOLUTE_ZERO, TemperatureUnit.Celsius, desiredTempUnits);
		}

		public double GetIRSensorTempEx(int sensorCol, int sensorRow, double emissivity, double backgroundTempCelsius, TemperatureUnit desiredTempUnits)
		{
			return GetIRSensorTempEx(IRImage_Implementation.DEFAULT_SINGLE_FRAME_INDEX, sensorCol, sensorRow, emissivity, backgroundTempCelsius, desiredTempUnits);
		}

		public double GetIRSensorTempEx(int frameIndex, int sensorCol, int sensorRow, double emissivity, double backgroundTempCelsius, TemperatureUnit desiredTempUnits)
		{
			return TemperatureMath.ConvertTemperatureUnits(TempConstFloatC.ABSOLUTE_ZERO, TemperatureUnit.Celsius, desiredTempUnits);
		}

		public double GetIRImageBitmapTemp(int bitmapCol, int bitmapRow, TemperatureUnit desiredTempUnits)
		{
			return TemperatureMath.ConvertTemperatureUnits(TempConstFloatC.ABSOLUTE_ZERO, TemperatureUnit.Celsius, desiredTempUnits);
		}

		public double GetIRImageBitmapTempEx(int bitmapCol, int bitmapRow, double emissivity, double backgroundTempCelsius, TemperatureUnit desiredTempUnits)
		{
			return TemperatureMath.ConvertTemperatureUnits(TempConstFloatC.ABSOLUTE_ZERO, TemperatureUnit.Celsius, desiredTempUnits);
		}

		public double[] GetTempMapOfIRSensor(Rectangle rectOnSensor, out double average, out int minTempArrayIndex, out int maxTempArrayIndex, TemperatureUnit desiredTempUnits)
		{
			average = TemperatureMath.ConvertTemperatureUnits(TempConstFloatC.ABSOLUTE_ZERO, TemperatureUnit.Celsius, desiredTempUnits);
			minTempArrayIndex = maxTempArrayIndex = 0;
			return null;
		}

		public double[] GetTempMapOfIRSensorEx(Rectangle rectOnSensor, double emissivity, double backgroundTempCelsius, out double average, out int minTempArrayIndex, out int maxTempArrayIndex, TemperatureUnit desiredTempUnits)
		{
			average = TemperatureMath.ConvertTemperatureUnits(TempConstFloatC.ABSOLUTE_ZERO, TemperatureUnit.Celsius, desiredTempUnits);
			minTempArrayIndex = maxTempArrayIndex = 0;
			return null;
		}
		#endregion

		#region IRImageCommonAttributes Members

		
		/// <summary>
		/// The lower end of the calibration range
		/// </summary>
		/// <param name="desiredTempUnits"></param>
		/// <returns></returns>
		public double GetCalibrationRangeMinTemp(TemperatureUnit desiredTempUnits)
		{
			// _calInfo is read directly, not through CalInfo, so on an image that was not loaded
			// this throws NullReferenceException.
			return _calInfo.GetCalibrationRangeMinTemp(desiredTempUnits);
		}
		/// <summary>
		/// The upper end of the calibration range
		/// </summary>
		/// <param name="desiredTempUnits"></param>
		/// <returns></returns>
		public double GetCalibrationRangeMaxTemp(TemperatureUnit desiredTempUnits)
		{
			return _calInfo.GetCalibrationRangeMaxTemp(desiredTempUnits);
		}
		
		/// <summary>
		/// The lower end of the ir display range Fixed or Auto
		/// </summary>
		/// <param name="desiredTempUnits"></param>
		/// <returns></returns>
		public double GetDisplayRangeMinTemp(TemperatureUnit desiredTempUnits)
		{
			return _calInfo.GetDisplayRangeMinTemp(desiredTempUnits);
		}

		/// <summary>
		/// The upper end of the ir display range Fixed or Auto
		/// </summary>
		/// <param name="desiredTempUnits"></param>
		/// <returns></returns>
		public double GetDisplayRangeMaxTemp(TemperatureUnit desiredTempUnits)
		{
			return _calInfo.GetDisplayRangeMaxTemp(desiredTempUnits);
		}

		/// <summary>
		/// The low boundary temperature setting for the current isotherm processing
		/// </summary>
		/// <param name="desiredTempUnits"></param>
		/// <returns></returns>
		public double GetBackgroundTemp_Min(TemperatureUnit desiredTempUnits)
		{
			// The isotherm bounds are the display range bounds and have no separate setting of
			// their own.
			return GetDisplayRangeMinTemp( desiredTempUnits);
		}

		/// <summary>
		/// The high boundary temperature setting for the current isotherm processing
		/// </summary>
		/// <param name="desiredTempUnits"></param>
		/// <returns></returns>
		public double GetBackgroundTemp_Max(TemperatureUnit desiredTempUnits)
		{
			return GetDisplayRangeMaxTemp(desiredTempUnits);
		}

		#endregion

		#region ISimpleMarkerCollection Members

		
		#endregion

		#region EmissivityBGTempTransmission Members

		/// <summary>
		/// Get the image file emissivity
		/// </summary>
		/// <returns>Emissivity</returns>
		/// <remarks>
		/// Values should be in the range 0.01 to 1.00
		///
		/// For this implementation, the EBT_Implementation class is handling the management of such values
		/// </remarks>
		public double GetEmissivity()
		{
			return _ebtInfo.GetEmissivity();
		}

		/// <summary>
		/// Set the image file emissivity
		/// </summary>
		/// <param name="newEmissivity"></param>
		/// <returns>The old emissivity</returns>
		/// <remarks>
		/// Values should be in the range 0.01 to 1.00
		///
		/// For this implementation, the EBT_Implementation class is handling the management of such values
		/// </remarks>
		public double SetEmissivity(double newEmissivity)
		{
			return _ebtInfo.SetEmissivity(newEmissivity);
		}
		/// <summary>
		/// Get the image file background temperature
		/// </summary>
		/// <returns>Background temperature in the desired units</returns>
		/// <remarks>
		/// For this implementation, the EBT_Implementation class is handling the management of such values
		/// </remarks>
		public double GetBackgroundTemp(TemperatureUnit desiredTempUnits)
		{
			return _ebtInfo.GetBackgroundTemp(desiredTempUnits);
		}

		/// <summary>
		/// Set the image file background temperature
		/// </summary>
		/// <param name="newBgTemp"></param>
		/// <param name="newBgTempUnits"></param>
		/// <returns>The old background temperature</returns>
		/// <remarks>
		/// For this implementation, the EBT_Implementation class is handling the management of such values.
		/// Also see GetBackgroundTemp().
		/// </remarks>
		public double SetBackgroundTemp(double newBgTemp, TemperatureUnit newBgTempUnits)
		{
			return _ebtInfo.SetBackgroundTemp(newBgTemp, newBgTempUnits);
		}

		/// <summary>
		/// Get the image file transmission correction coefficient
		/// </summary>
		/// <returns>Transmission correction coefficient</returns>
		/// <remarks>
		/// Values should be in the range 0.01 to 1.00
		///
		/// For this implementation, the EBT_Implementation class is handling the management of such values
		/// </remarks>
		public float GetTransmissionCorrectionCoefficient()
		{
			return _ebtInfo.GetTransmissionCorrectionCoefficient();
		}

		/// <summary>
		/// Set the image file transmission correction coefficient
		/// </summary>
		/// <remarks>
		/// Values should be in the range 0.01 to 1.00
		///
		/// For this implementation, the EBT_Implementation class is handling the management of such values
		/// </remarks>
		/// <param name="transmissionCorrectionCoeff"></param>
		/// <returns>The old transmission correction factor</returns>
		public float SetTransmissionCorrectionCoefficient(float transmissionCorrectionCoeff)
		{
			return _ebtInfo.SetTransmissionCorrectionCoefficient(transmissionCorrectionCoeff);
		}

		/// <summary>
		/// Get the image file humidity value
		/// </summary>
		/// <returns>Humidity value</returns>
		/// <remarks>
		/// Not supported in this implementation
		/// </remarks>
		public int GetHumidityPercent()
		{
			return 0;
		}

		/// <summary>
		/// Set the image file humidity value
		/// </summary>
		/// <param name="humidityPercent"></param>
		/// <returns>Old image file humidity value</returns>
		/// <remarks>
		/// Not supported in this implementation
		/// </remarks>
		public int SetHumidityPercent(int humidityPercent)
		{
			return 0;
		}

		/// <summary>
		/// Get the image file distance value in meters
		/// </summary>
		/// <returns>Distance in meters</returns>
		/// <remarks>
		/// Not supported in this implementation
		/// </remarks>
		public int GetDistanceMeters()
		{
			return 0;
		}


		/// <summary>
		/// Set the image file distance value in meters
		/// </summary>
		/// <param name="distanceMeters"></param>
		/// <returns>Old distance value in meters</returns>
		/// <remarks>
		/// Not supported in this implementation
		/// </remarks>
		public int SetDistanceMeters(int distanceMeters)
		{
			return 0;
		}

		/// <summary>
		/// Get the current humidity transmission value based on the current humidity settings
		/// </summary>
		/// <returns>A value in the range 0 to 1</returns>
		/// <remarks>
		/// Not supported in this implementation
		/// </remarks>
		public float GetHumidityTransmission()
		{
			return (float)1.0;
		}

		/// <summary>
		/// Calculate a temperature value given a different set of initial conditions
		/// </summary>
		/// <param name="temperatureC"></param>
		/// <param name="origEmiss"></param>
		/// <param name="origBGTemp"></param>
		/// <param name="origTransmission"></param>
		/// <param name="newEmiss"></param>
		/// <param name="newBGTemp"></param>
		/// <param name="newTransmission"></param>
		/// <returns></returns>
		public double GetTemperatureValueUnderDifferentAssumptions(double temperatureC, double origEmiss, double origBGTemp, double origTransmission, double newEmiss, double newBGTemp, double newTransmission)
		{
			// The input temperature is returned unchanged, whatever the old and new assumptions
			// are.
			return temperatureC;
		}

		#endregion

		#region Data access
		public double ConvertSensorValue2TempC(int frameIndex, float sensorValue, float em, float bgTempC, float transmissionCoeff)
		{
			return TempConstFloatC.ABSOLUTE_ZERO;
		}

		public double ConvertTempC2SensorValue(int frameIndex, float tempC, float em, float bgTempC, float transmissionCoeff)
		{
			return 0;
		}
		#endregion

		#region IRImageCommonAttributes Members

		public IR_CAMERA_FAMILY IRCameraFamily
		{
			get { return IR_CAMERA_FAMILY.IRCameraFamaily_InternalUse_PASS_THROUGH; } 
		}

		public bool IsSupportedIRCameraBehaviorMode
		{
			get
			{
				return false;
			}
		}
		#endregion
		#region IRImageInfo Members

		public Guid ImageDataGuid
		{
			get { return Guid.Empty; }
		}

		public string Title
		{
			get
			{
				return String.Empty;
			}
			set
			{
			}
		}

		public string AssetInformation
		{
			get
			{
				return String.Empty;
			}
			set
			{
			}
		}

		public CompassData CompassInfo
		{
			get { return null; }
		}

		public GPSData GPSInfo
		{
			get { return null; }
		}

		public AirTemperatureData AirTemperatureInfo
		{
			get { return null; }
		}

		public RelativeHumidityData RelativeHumidityInfo
		{
			get { return null; }
		}

		public double GetDewpointValue()
		{
			return Double.NaN;
		}

		public DistanceMeasurementData GetDistanceMeasurement(int frameIndex)
		{
			return null;
		}

		public void GetAutoscaleTemperatureRange(TemperatureUnit desiredTempUnits, ref float rangeMin, ref float rangeMax)
		{
			GetAutoscaleTemperatureRange(IRImage_Implementation.DEFAULT_SINGLE_FRAME_INDEX, desiredTempUnits, ref rangeMin, ref rangeMax);
		}

		public void GetAutoscaleTemperatureRange(int frameIndex, TemperatureUnit desiredTempUnits, ref float rangeMin, ref float rangeMax)
		{
			// The autoscale range comes back as a single point at absolute zero, in the requested
			// unit.
			float val = (float)TemperatureMath.ConvertTemperatureUnits(TempConstFloatC.ABSOLUTE_ZERO, TemperatureUnit.Celsius, desiredTempUnits);
			rangeMin = val;
			rangeMax = val;
		}

		public float RotationAngle
		{
			get
			{
				return 0.0F;
			}
			set
			{
			}
		}
		#endregion
		#region IRImageRenderingInfo Members

		/// <summary>
		/// The size of the model sensor in this class of IR camera
		/// </summary>
		public Size ModelIRSensorSize
		{
			get 
			{
				return new Size(-1, -1);
			}
		}
		#endregion
		#region These are properties for a bit of a yucky hack.
		/// <summary>
		/// The severity value for the image
		/// </summary>
		/// <remarks>Not supported on this platform</remarks>
		public string Severity
		{
			get
			{
				return String.Empty;
			}
			set
			{
			}
		}
		#endregion

		/// <summary>
		/// The alpha muliplier value for blending the VLImage on top of the IR Image
		/// </summary>
		/// <remarks>Not supported on this platform</remarks>
		public double VLAlphaMultiplier
		{
			get { return 1.0; }
		}
		#region IRImage overriddes
		/// <summary>
		/// The image container associated with the image
		/// </summary>
		public IRFile_Base File
		{
			get
			{
				return null;
			}
		}

		/// <summary>
		/// The FFF still bitmap object in the class implementing the IRImage interface
		/// </summary>
		/// <remarks>
		/// I hope this goes away soon.
		/// </remarks>
		public Object StillImage
		{
			get { return null; }
		}

		/// <summary>
		/// The FFF multiframe bitmap object in the class implementing the IRImage interface
		/// </summary>
		/// <remarks>
		/// I hope this goes away soon.
		/// </remarks>
		public Object MultiframeImage
		{
			get { return null; }
		}

		/// <summary>
		/// The FFF movie bitmap object in the class implementing the IRImage interface
		/// </summary>
		/// <remarks>
		///  I hope this goes away soon.
		/// </remarks>
		public Object MovieObject
		{
			get { return null; }
		}

		/// <summary>
		/// A value indicating if this image did not come from a file
		/// </summary>
		/// <remarks>
		/// I hope this goes away soon</remarks>
		public ImageTypes ImageType
		{
			get
			{
				// This always reports Streaming, whatever _imageType was passed to LoadFrom.
				return ImageTypes.Streaming;
			}
		}
		#endregion

		#region Markers support
		/// <summary>
		/// Grab the image Markers state from the image and refer to it so it can be updated.
		/// </summary>
		/// <returns></returns>
		protected bool LoadMarkersCollection()
		{
			bool returnValue = false;
			Object entry = null;
			Dictionary<String, Object> markerData = null;
			THERMAL_IMAGER_INFO_DATA_GPB  cameraInfo = DictionaryBufferHelpers.GetCameraInfo(_sourceData);

			_sourceData.TryGetValue(ZipFileLoader.GetKeyFor("Markers"), out entry);
			markerData = entry as Dictionary<String, Object>;
			if (markerData != null)
			{
				Dictionary<String, Object> standardMarkers = null;

				// fill in the standard markers
				markerData.TryGetValue(ZipFileLoader.GetKeyFor("Standard"), out entry);
				standardMarkers = entry as Dictionary<String, Object>;
				if (standardMarkers != null)
				{
					//
					// Centerpoint
					//
					try
					{
						String key = ZipFileLoader.GetKeyFor("Centerpoint");
						Object stateObj = null;
						if (!standardMarkers.TryGetValue(key, out stateObj))
						{
							USER_DEFINED_MARKER_POINT userPointMarker = CreateMarkerPoint().markerPoint;
							userPointMarker.characteristics.markerName = "Centerpoint";
							userPointMarker.characteristics.useImageEBT = true;
							userPointMarker.markerPixelIndex = new PointStructure();
							// The default centerpoint sits at the integer middle of the sensor.
							// For example, a 640 x 480 sensor gives 320, 240, and an odd width of
							// 321 gives 160.
							userPointMarker.markerPixelIndex.X = cameraInfo.irSensorWidth / 2;
							userPointMarker.markerPixelIndex.Y = cameraInfo.irSensorHeight / 2;
							stateObj = userPointMarker;
						}
						// The dictionary key is the name passed through ZipFileLoader.GetKeyFor,
						// and SaveMarkersCollection writes back under the same key, so a marker
						// that was created here because the key was missing is stored on the next
						// save.
						_standardMarkers[(int)IR_MARKER_TYPE.STD_CENTER_POINT] = IRMarker_Implementation.New(this, true, IR_MARKER_TYPE.STD_CENTER_POINT, stateObj, this.ImageTemperatureSource, null);
					}
					catch { }
					//
					// Centerbox
					//
					try
					{
						String key = ZipFileLoader.GetKeyFor("Centerbox");
						Object stateObj = null;
						if (!standardMarkers.TryGetValue(key, out stateObj))
						{
							USER_DEFINED_MARKER_RECTANGLE userRectMarker = CreateMarkerRectangle().markerRectangle;
							userRectMarker.characteristics.markerName = "Centerbox";
							userRectMarker.characteristics.useImageEBT = true;
							userRectMarker.markerPixelIndexUL = new PointStructure();
							userRectMarker.markerPixelIndexLR = new PointStructure();
							// The default centerbox covers the middle half of the sensor in each
							// direction. For example, 640 x 480 gives a corner at 160, 120 and the
							// opposite corner at 480, 360. The multiply comes before the divide so
							// that integer division truncates only once.
							userRectMarker.markerPixelIndexUL.X = cameraInfo.irSensorWidth / 4;
							userRectMarker.markerPixelIndexUL.Y = cameraInfo.irSensorHeight / 4;
							userRectMarker.markerPixelIndexLR.X = cameraInfo.irSensorWidth * 3 / 4;
							userRectMarker.markerPixelIndexLR.Y = cameraInfo.irSensorHeight * 3 / 4;
							stateObj = userRectMarker;
						}

						_standardMarkers[(int)IR_MARKER_TYPE.STD_CENTER_BOX] = IRMarker_Implementation.New(this, true, IR_MARKER_TYPE.STD_CENTER_BOX, stateObj, this.ImageTemperatureSource, null);
					}
					catch { }

					//
					// Hot point marker
					//
					try
					{
						String key = ZipFileLoader.GetKeyFor("Hotpoint");
						Object stateObj = null;
						if (!standardMarkers.TryGetValue(key, out stateObj))
						{
							USER_DEFINED_MARKER_POINT userPointMarker = CreateMarkerPoint().markerPoint;
							userPointMarker.characteristics.markerName = "Hotpoint";
							userPointMarker.characteristics.useImageEBT = true;
							userPointMarker.markerPixelIndex = new PointStructure();
							// A -1, -1 position marks a point with no fixed place yet. The hot and
							// cold point markers get their position from the temperature data, not
							// from the saved state.
							userPointMarker.markerPixelIndex.X = -1;
							userPointMarker.markerPixelIndex.Y = -1;
							stateObj = userPointMarker;
						}
						_standardMarkers[(int)IR_MARKER_TYPE.STD_HOTTEST_POINT] = IRMarker_Implementation.New(this, true, IR_MARKER_TYPE.STD_HOTTEST_POINT, stateObj, this.ImageTemperatureSource, null);
					}
					catch { }

					//
					// Cold Point marker
					//
					try
					{
						String key = ZipFileLoader.GetKeyFor("Coldpoint");
						Object stateObj = null;
						if (!standardMarkers.TryGetValue(key, out stateObj))
						{
							USER_DEFINED_MARKER_POINT userPointMarker = CreateMarkerPoint().markerPoint;
							userPointMarker.characteristics.markerName = "Coldpoint";
							userPointMarker.characteristics.useImageEBT = true;
							userPointMarker.markerPixelIndex = new PointStructure();
							userPointMarker.markerPixelIndex.X = -1;
							userPointMarker.markerPixelIndex.Y = -1;
							stateObj = userPointMarker;
						}
						_standardMarkers[(int)IR_MARKER_TYPE.STD_COLDEST_POINT] = IRMarker_Implementation.New(this, true, IR_MARKER_TYPE.STD_COLDEST_POINT, stateObj, this.ImageTemperatureSource, null);
					}
					catch { }


					// The full sensor marker is always rebuilt with default values and is never
					// read from the stored state. SaveMarkersCollection writes back only the other
					// four standard markers.
					USER_DEFINED_MARKER_RECTANGLE markerRect = new USER_DEFINED_MARKER_RECTANGLE();
					
					markerRect.characteristics = new MARKER_COMMON_CHARACTERISTICS();
					markerRect.characteristics.markerEnabledFlag = false;
					// An emissivity of 0 is given together with useImageEBT = true, so the marker
					// takes its emissivity from the image EBT settings.
					markerRect.characteristics.markerEmissivity = 0.0F;
					markerRect.characteristics.useImageEBT = true;
					markerRect.characteristics.markerTransmission = 1.0F;
					markerRect.markerPixelIndexUL = new PointStructure();
					markerRect.markerPixelIndexLR = new PointStructure();
					markerRect.markerPixelIndexUL.X = markerRect.markerPixelIndexUL.Y = 0;
					// ModelIRSensorSize returns -1, -1, so the lower right corner here is -1, -1
					// and not the real sensor size.
					markerRect.markerPixelIndexLR.X = ModelIRSensorSize.Width;
					markerRect.markerPixelIndexLR.Y = ModelIRSensorSize.Height;
					_standardMarkers[(int)IR_MARKER_TYPE.STD_FULL_IR_SENSOR] = IRMarker_Implementation.New(this, true, IR_MARKER_TYPE.STD_FULL_IR_SENSOR, markerRect, this.ImageTemperatureSource, null);
				}

				Dictionary<String, Object> userMarkers = null;

				markerData.TryGetValue(ZipFileLoader.GetKeyFor("UserDefined"), out entry);
				userMarkers = entry as Dictionary<String, Object>;
				if (userMarkers != null)
				{
					foreach (String key in userMarkers.Keys)
					{
						Dictionary<String, Object> idDictionary = userMarkers[key] as Dictionary<String, Object>;
						// Stored user markers are grouped two levels deep, first by group name and
						// then by marker id key. Every marker in every group is loaded. An entry
						// that is not a dictionary makes idDictionary null, and the inner loop
						// would then throw.
						foreach (String key2 in idDictionary.Keys)
						{
							IRMarker_Implementation marker = IRMarker_Implementation.New(this, false, IR_MARKER_TYPE.INVALID, idDictionary[key2], this.ImageTemperatureSource, null);
							if (marker != null)
							{
								_userDefinedMarkers.Add(marker);
							}
						}
					}
				}

			}
			// returnValue is never set to true, so this method always returns false, even when
			// markers were loaded.
			return returnValue;
		}

		/// <summary>
		/// Update image meta data Markers collection from internal objects
		/// </summary>
		/// <returns></returns>
		protected bool SaveMarkersCollection()
		{
			bool returnValue = true;
			Object entry = null;
			Dictionary<String, Object> markerData = null;

			_sourceData.TryGetValue(ZipFileLoader.GetKeyFor("Markers"), out entry);
			markerData = entry as Dictionary<String, Object>;
			if (markerData != null)
			{
				Dictionary<String, Object> standardMarkers = null;

				// fill in the standard markers
				markerData.TryGetValue(ZipFileLoader.GetKeyFor("Standard"), out entry);
				standardMarkers = entry as Dictionary<String, Object>;
				if (standardMarkers != null)
				{
					// Each marker is prepared before its State is read, so that the stored state
					// reflects any changes made through the marker object.
					// A slot whose load failed stays null and is skipped, so its stored entry stays as it was.
					foreach (IRMarker_Implementation marker in _standardMarkers)
					{
						marker?.PrepareForSerialization();
					}
					if (null != _standardMarkers[(int)IR_MARKER_TYPE.STD_CENTER_POINT])
						standardMarkers[ZipFileLoader.GetKeyFor("Centerpoint")] = _standardMarkers[(int)IR_MARKER_TYPE.STD_CENTER_POINT].State;
					if (null != _standardMarkers[(int)IR_MARKER_TYPE.STD_CENTER_BOX])
						standardMarkers[ZipFileLoader.GetKeyFor("Centerbox")] = _standardMarkers[(int)IR_MARKER_TYPE.STD_CENTER_BOX].State;
					if (null != _standardMarkers[(int)IR_MARKER_TYPE.STD_HOTTEST_POINT])
						standardMarkers[ZipFileLoader.GetKeyFor("Hotpoint")] = _standardMarkers[(int)IR_MARKER_TYPE.STD_HOTTEST_POINT].State;
					if (null != _standardMarkers[(int)IR_MARKER_TYPE.STD_COLDEST_POINT])
						standardMarkers[ZipFileLoader.GetKeyFor("Coldpoint")] = _standardMarkers[(int)IR_MARKER_TYPE.STD_COLDEST_POINT].State;
				}


				Dictionary<String, Object> userMarkers = new Dictionary<String, Object>();

				foreach (IRMarker_Implementation marker in _userDefinedMarkers)
				{
					//
					// Loop through user defined markers
					//
					marker.PrepareForSerialization();
					USER_DEFINED_MARKER_WRAPPER wrapper = marker.State as USER_DEFINED_MARKER_WRAPPER;
					if (wrapper != null)
					{
						//
						// Organize them by group name
						//
						String group = GProtoHelpers.GetMarkerGroupName(wrapper);
						Dictionary<String, Object> groupLayer = null;
						// Do we have this group name?
						Object groupObject = null;
						userMarkers.TryGetValue(group, out groupObject);
						if (groupObject == null)
						{
							// No, create it
							groupLayer = new Dictionary<String, Object>();
							userMarkers[group] = groupLayer;
						}
						else
						{
							groupLayer = groupObject as Dictionary<String, Object>;
						}

						//
						// Within the group name, organize it by a xyz location identifier
						//
						String locationKey = GProtoHelpers.GetMarkerIDKey(GProtoHelpers.GetMarkerCharacteristics(wrapper));
						// Within one group, two markers with the same id key overwrite each other,
						// so the last one written is kept.
						groupLayer[locationKey] = GProtoHelpers.UnwrapMarker(wrapper);
					}
				}
				// This write uses the plain "UserDefined" string, while the load uses
				// ZipFileLoader.GetKeyFor("UserDefined"). The collection is also rebuilt from
				// _userDefinedMarkers, which replaces whatever was stored there before.
				markerData["UserDefined"] = userMarkers;
			}
			return returnValue;
		}
		#endregion
		#region EmissivityBGTempTransmission Members

		/// <summary>
		/// This readonly property is the container for class EBT operations
		/// </summary>
		public EmissivityBGTempTransmission EBT
		{
			get { return this; }
		}

		#endregion

		#region MarkersCollection Members

		/// <summary>
		/// This readonly property is the container for class Markers operations
		/// </summary>
		public MarkersCollection Markers
		{
			get { return this; }
		}

		#endregion

		#region MarkersCollection Members
		private IRMarker_Implementation[] _standardMarkers = new IRMarker_Implementation[5];
		private List<IRMarker_Implementation> _userDefinedMarkers = new List<IRMarker_Implementation>();
		/// <summary>
		/// Get one of the standard markers fromt he image
		/// </summary>
		/// <param name="stdMarkerType"></param>
		/// <returns></returns>
		public IRMarker GetStdMarker(IR_MARKER_TYPE stdMarkerType)
		{
			//
			// Range check the argument
			//
			IRMarker marker = null;
			// Only the upper bound is checked. A negative enum value would index outside the array
			// and throw.
			if (this._standardMarkers.Length > (int)stdMarkerType)
			{
				//
				// return that one
				//
				marker = this._standardMarkers[(int)stdMarkerType];
			}
			return marker;
		}

		/// <summary>
		/// The current count of markers for the specified type
		/// </summary>
		/// <param name="userDefinedMarkerType"></param>
		/// <returns></returns>
		public int GetMarkerCount(IR_MARKER_TYPE userDefinedMarkerType)
		{
			// This counts all user defined markers, whatever type is requested.
			return _userDefinedMarkers.Count;
		}

		/// <summary>
		/// Gets an point marker by index
		/// </summary>
		/// <param name="pointMarkerIndex"></param>
		/// <returns></returns>
		public IRMarker GetPointMarkerByIndex(int pointMarkerIndex)
		{
			return null;
		}

		/// <summary>
		/// The number of user defined markers present in the image
		/// </summary>
		/// <returns></returns>
		public int GetUserDefinedMarkerCount()
		{
			if (null != _userDefinedMarkers)
			{
				return _userDefinedMarkers.Count;
			}
			return 0;
		}

		/// <summary>
		/// Gets an user defined marker object at the requested index, the view part of the MVC model. 
		/// </summary>
		/// <param name="markerIndex"></param>
		/// <returns></returns>
		public IRMarker GetUserDefinedMarkerByIndex(int markerIndex)
		{
			IRMarker ir = null;
			if (null != _userDefinedMarkers && _userDefinedMarkers.Count > 0 && _userDefinedMarkers.Count > markerIndex)
			{
				ir = _userDefinedMarkers[markerIndex];
			}
			return ir;
		}

		/// <summary>
		/// Gets a rectangle marker by index
		/// </summary>
		/// <param name="markerIndex"></param>
		/// <returns></returns>
		public IRMarker GetRectangleMarkerByIndex(int markerIndex)
		{
			return null;
		}

		/// <summary>
		/// Create a point, rectangle or ellipse marker
		/// </summary>
		/// <param name="userDefinedMarkerType"></param>
		/// <param name="markerLocation"></param>
		/// <param name="markerName"></param>
		/// <param name="visible"></param>
		/// <param name="sensorLocation"></param>
		/// <returns></returns>
		public IRMarker CreateMarker(IR_MARKER_TYPE userDefinedMarkerType, ref Rectangle markerLocation, string markerName, bool visible, bool sensorLocation)
		{
			return null;
		}

		/// <summary>
		/// Delete a marker
		/// </summary>
		/// <param name="markerParam"></param>
		public void DeleteMarker(IRMarker markerParam)
		{
			try
			{
				IRMarker_Implementation marker = markerParam as IRMarker_Implementation;
				foreach (IRMarker_Implementation standardMarker in _standardMarkers)
				{
				}
				
				// List.Remove returns false when the marker is not in the list, and also when the
				// argument is not an IRMarker_Implementation and so casts to null. Standard
				// markers are never removed.
				this._userDefinedMarkers.Remove(marker);
			}
			catch { }
		}

		/// <summary>
		/// Delete some or all markers
		/// </summary>
		/// <param name="typeOfMarkersToDelete"></param>
		/// <returns></returns>
		public int DeleteSpecifiedMarkers(IR_MARKER_TYPE typeOfMarkersToDelete)
		{
			return -1;
		}

        /// <summary>
        /// Are (all) markers visible or not? (includes standard and user-defined)
        /// </summary>
        public bool MarkersVisible
        {
            get
            {
                //
                // At this time we only support an all on or all off setting
                //
                return DictionaryBufferHelpers.GetImageInfo(DEFAULT_SINGLE_FRAME_INDEX, _sourceData).basicPresentationFlags.showRadiometricAnnotations;
            }
            set
            {
                DictionaryBufferHelpers.GetImageInfo(DEFAULT_SINGLE_FRAME_INDEX, _sourceData).basicPresentationFlags.showRadiometricAnnotations = value;
            }
        }
		public IRMarker2 GetMarkerByIndex(IR_MARKER_TYPE markerType, int markerIndex)
		{
			// Only the upper bound is checked. A negative index throws ArgumentOutOfRangeException
			// from List. markerType is not used.
			if (markerIndex < this._userDefinedMarkers.Count)
			{
				return this._userDefinedMarkers[markerIndex];
			}
			return null;
		}

		public IRMarker2 CreatePointRectEllipseMarker(IR_MARKER_TYPE markerType, Rectangle markerLocation, string markerName, bool visible, bool sensorLocation)
		{
			IRMarker2 retVal = null;
			USER_DEFINED_MARKER_WRAPPER wrapper = null;
			MARKER_COMMON_CHARACTERISTICS mc = null;

			switch (markerType)
			{
				case IR_MARKER_TYPE.POINT:
					wrapper = CreateMarkerPoint();
					// A point marker is placed at the integer center of the given rectangle. For
					// example, X 10 with Width 5 gives 12.
					wrapper.markerPoint.markerPixelIndex.X = markerLocation.X + markerLocation.Width / 2;
					wrapper.markerPoint.markerPixelIndex.Y = markerLocation.Y + markerLocation.Height / 2;
                    mc = wrapper.markerPoint.characteristics;
					break;

				case IR_MARKER_TYPE.RECTANGLE:
					wrapper = CreateMarkerRectangle();
					wrapper.markerRectangle.markerPixelIndexUL.X = markerLocation.Left;
					wrapper.markerRectangle.markerPixelIndexUL.Y = markerLocation.Top;
					// Right and Bottom are exclusive edges in System.Drawing, so the lower right
					// corner lies one pixel outside the area covered by Width and Height.
					wrapper.markerRectangle.markerPixelIndexLR.X = markerLocation.Right;
					wrapper.markerRectangle.markerPixelIndexLR.Y = markerLocation.Bottom;
					mc = wrapper.markerRectangle.characteristics;
					break;

				case IR_MARKER_TYPE.ELLIPSE:
					wrapper = CreateMarkerEllipse();
					wrapper.markerEllipse.markerPixelIndexUL.X = markerLocation.Left;
					wrapper.markerEllipse.markerPixelIndexUL.Y = markerLocation.Top;
					wrapper.markerEllipse.markerPixelIndexLR.X = markerLocation.Right;
					wrapper.markerEllipse.markerPixelIndexLR.Y = markerLocation.Bottom;
					mc = wrapper.markerEllipse.characteristics;
					break;
			}

			if (mc != null)
			{
				mc.markerName = markerName;
				mc.markerEnabledFlag = visible;
			}

			// The wrapper is written into _sourceData first. The live marker object is created and
			// added to the list only if that write succeeds, so the list never holds a marker with
			// no stored state. If the marker type has no case above, wrapper and mc stay null, and
			// the helpers receive null.
			if (AddUserDefinedMarkerToImageState(GProtoHelpers.GetMarkerIDKey(mc), wrapper) == true)
			{
				IRMarker_Implementation marker = IRMarker_Implementation.New(this, false, IR_MARKER_TYPE.INVALID, wrapper, this.ImageTemperatureSource, null);
				this._userDefinedMarkers.Add(marker);
				retVal = marker;
			}
			return retVal;
		}

		public IRMarker2 CreateLineMarker(Point lineStart, Point lineEnd, string markerName, bool visible, bool sensorLocation)
		{
			IRMarker2 retVal = null;
			USER_DEFINED_MARKER_WRAPPER wrapper = CreateMarkerLine();

			wrapper.markerLine.characteristics.markerName = markerName;
			wrapper.markerLine.characteristics.markerEnabledFlag = visible;
			wrapper.markerLine.markerPixelIndexStart.X = lineStart.X;
			wrapper.markerLine.markerPixelIndexStart.Y = lineStart.Y;
			wrapper.markerLine.markerPixelIndexFinish.X = lineEnd.X;
			wrapper.markerLine.markerPixelIndexFinish.Y = lineEnd.Y;
			if (AddUserDefinedMarkerToImageState(GProtoHelpers.GetMarkerIDKey(wrapper.markerLine.characteristics), wrapper) == true)
			{
				IRMarker_Implementation marker = IRMarker_Implementation.New(this, false, IR_MARKER_TYPE.INVALID, wrapper, this.ImageTemperatureSource, null);
				this._userDefinedMarkers.Add(marker);
				retVal = marker;
			}
			return retVal;
		}

		public IRMarker2 CreatePolygonMarker(Point[] polygonPoints, string markerName, bool visible, bool sensorLocation)
		{
			IRMarker2 retVal = null;
			USER_DEFINED_MARKER_WRAPPER wrapper = CreateMarkerPolygon();

			wrapper.markerPolygon.characteristics.markerName = markerName;
			wrapper.markerPolygon.characteristics.markerEnabledFlag = visible;
			wrapper.markerPolygon.markerPixelXIndices.Clear();
			for (int i = 0; i < polygonPoints.Length; i++)
			{
				PointStructure point = new PointStructure();
				point.X = polygonPoints[i].X;
				point.Y = polygonPoints[i].Y;
				wrapper.markerPolygon.markerPixelXIndices.Add(point);
			}
			if (AddUserDefinedMarkerToImageState(GProtoHelpers.GetMarkerIDKey(wrapper.markerPolygon.characteristics), wrapper) == true)
			{
				IRMarker_Implementation marker = IRMarker_Implementation.New(this, false, IR_MARKER_TYPE.INVALID, wrapper, this.ImageTemperatureSource, null);
				this._userDefinedMarkers.Add(marker);
				retVal = marker;
			}
			return retVal;
		}

		private bool AddUserDefinedMarkerToImageState(String idString, Object marker)
		{
			bool retVal = false;
			Object entry;

			
			// Only protobuf-net message objects are stored. Any other object leaves the image
			// state unchanged and returns false.
			if (marker is ProtoBuf.IExtensible)
			{
				// When the image has no "Markers" entry, the lookup leaves entry null, nothing is stored and false is returned.
				// This matches the TryGetValue calls used elsewhere in this class.
				_sourceData.TryGetValue(ZipFileLoader.GetKeyFor("Markers"), out entry);

				Dictionary<String, Object> markerData = entry as Dictionary<String, Object>;
				if (markerData != null)
				{

					markerData.TryGetValue(ZipFileLoader.GetKeyFor("UserDefined"), out entry);
					// The user defined layer is created on first use, so the first marker added to
					// an image that has no user markers still gets stored.
					if (entry == null)
					{
						entry = new Dictionary<String, Object>();
						markerData[ZipFileLoader.GetKeyFor("UserDefined")] = entry;
					}
					Dictionary<String, Object> userMarkers = entry as Dictionary<String, Object>;
					if (userMarkers != null)
					{
						USER_DEFINED_MARKER_WRAPPER wrapper = marker as USER_DEFINED_MARKER_WRAPPER;

						// Organize them by group name
						//
						String group = GProtoHelpers.GetMarkerGroupName(wrapper);
						Dictionary<String, Object> groupLayer = null;
						// Do we have this group name?
						Object groupObject = null;
						userMarkers.TryGetValue(group, out groupObject);
						if (groupObject == null)
						{
							// No, create it
							groupLayer = new Dictionary<String, Object>();
							userMarkers[group] = groupLayer;
						}
						else
						{
							groupLayer = groupObject as Dictionary<String, Object>;
						}

						//
						// Within the group name, organize it by the marker identifier
						//
						groupLayer[idString] = marker;
						retVal = true;
					}
				}
			}
			return retVal;
		}

		public IRMarker GetEllipseMarkerByIndex(int markerIndex)
		{
			return null;
		}

		public IRMarker GetPolygonMarkerByIndex(int markerIndex)
		{
			return null;
		}

		public IRMarker GetLineMarkerByIndex(int markerIndex)
		{
			return null;
		}

        /// <summary>
        /// Get float value statistics from the current frame within the markers provided
        /// </summary>
        /// <param name="markerList"></param>
        /// <param name="statsTypes"></param>
        /// <param name="frameSkipCount"></param>
        /// <param name="resultsArray"></param>
        /// <returns></returns>
        public int GetMarkerStatistics(IRMarker[] markerList, MarkerStatisticType[] statsTypes, int frameSkipCount, float[][] resultsArray)
        {
            return -1;
        }

		/// <summary>
		/// avoid cache redundancy in marker class
		/// </summary>
		/// <param name="frameIndex"></param>
		/// <returns></returns>
		private bool ClearStandardMarkerStatisticsCache(int frameIndex)
		{
			// The loop does not check for null, so a standard marker slot left empty by a failed
			// load would throw here.
			foreach (IRMarker_Implementation marker in _standardMarkers)
			{
				marker.ClearMarkerStatisticsCache(frameIndex);
			}

			return true;
		}

		private static MARKER_COMMON_CHARACTERISTICS CreateMarkerCharacteristics()
		{
			// Each new marker gets a fresh GUID string, so markers created with the same name
			// still get different id keys, provided GetMarkerIDKey is based on the unique id.
			return new MARKER_COMMON_CHARACTERISTICS(){uniqueIDString = Guid.NewGuid().ToString(), useImageEBT = true, markerEnabledFlag = true, markerName = ""};
		}

		private static USER_DEFINED_MARKER_WRAPPER CreateMarkerPoint()
		{
			USER_DEFINED_MARKER_WRAPPER wrapper = new USER_DEFINED_MARKER_WRAPPER();
			wrapper.markerPoint = new USER_DEFINED_MARKER_POINT();
			wrapper.markerPoint.markerPixelIndex = new PointStructure();
			wrapper.markerPoint.characteristics = CreateMarkerCharacteristics();
			return wrapper;
		}

		private static USER_DEFINED_MARKER_WRAPPER CreateMarkerRectangle()
		{
			USER_DEFINED_MARKER_WRAPPER wrapper = new USER_DEFINED_MARKER_WRAPPER();
			wrapper.markerRectangle = new USER_DEFINED_MARKER_RECTANGLE();
			wrapper.markerRectangle.markerPixelIndexUL = new PointStructure();
			wrapper.markerRectangle.markerPixelIndexLR = new PointStructure();
			wrapper.markerRectangle.characteristics = CreateMarkerCharacteristics();
			return wrapper;
		}

		private static USER_DEFINED_MARKER_WRAPPER CreateMarkerEllipse()
		{
			USER_DEFINED_MARKER_WRAPPER wrapper = new USER_DEFINED_MARKER_WRAPPER();
			wrapper.markerEllipse = new USER_DEFINED_MARKER_POINT_ELLIPSE();
			wrapper.markerEllipse.markerPixelIndexUL = new PointStructure();
			wrapper.markerEllipse.markerPixelIndexLR = new PointStructure();
			wrapper.markerEllipse.characteristics = CreateMarkerCharacteristics();
			return wrapper;
		}

		private static USER_DEFINED_MARKER_WRAPPER CreateMarkerLine()
		{
			USER_DEFINED_MARKER_WRAPPER wrapper = new USER_DEFINED_MARKER_WRAPPER();
			wrapper.markerLine = new USER_DEFINED_MARKER_POINT_LINE();
			wrapper.markerLine.markerPixelIndexStart = new PointStructure();
			wrapper.markerLine.markerPixelIndexFinish = new PointStructure();
			wrapper.markerLine.characteristics = CreateMarkerCharacteristics();
			return wrapper;
		}

		private static USER_DEFINED_MARKER_WRAPPER CreateMarkerPolygon()
		{
			USER_DEFINED_MARKER_WRAPPER wrapper = new USER_DEFINED_MARKER_WRAPPER();
			wrapper.markerPolygon = new USER_DEFINED_MARKER_POINT_POLYGON();
			// Every new polygon starts with six placeholder points along a diagonal: (0,0),
			// (10,10) and so on up to (50,50). CreatePolygonMarker clears them before adding
			// its own points, so they do not remain in the marker.
			for (int i = 0; i < 6; i++)
			{
				PointStructure pt = new PointStructure();
				pt.X = i * 10;
				pt.Y = i * 10;
				wrapper.markerPolygon.markerPixelXIndices.Add(pt);
			}
			wrapper.markerPolygon.characteristics = CreateMarkerCharacteristics();
			return wrapper;
		}
		#endregion

		#region StoredReadings Details
		/// <summary>
		///
		/// </summary>
		/// <param name="tempsInDoubles"></param>
		/// <param name="rectOnSensor"></param>
		/// <param name="desiredTempUnits"></param>
		/// <param name="average"></param>
		/// <param name="stdDev"></param>
		/// <param name="minTempArrayIndex"></param>
		/// <param name="maxTempArrayIndex"></param>
		/// <returns></returns>
		public IDisposableDataBlock GetTempMapOfIRSensor2(bool tempsInDoubles, System.Drawing.Rectangle rectOnSensor, TemperatureUnit desiredTempUnits, out double average, out double stdDev, out int minTempArrayIndex, out int maxTempArrayIndex)
		{
			average = TemperatureMath.ConvertTemperatureUnits(TempConstFloatC.ABSOLUTE_ZERO, TemperatureUnit.Celsius, desiredTempUnits);
			stdDev = 0.0;
			minTempArrayIndex = maxTempArrayIndex = 0;
			return null;
		}

        /// <summary>
        /// 
        /// </summary>
        /// <param name="tempsInDoubles"></param>
        /// <param name="rectOnSensor"></param>
        /// <param name="emissivity"></param>
        /// <param name="backgroundTempCelsius"></param>
        /// <param name="desiredTempUnits"></param>
        /// <param name="average"></param>
        /// <param name="stdDev"></param>
        /// <param name="minTempArrayIndex"></param>
        /// <param name="maxTempArrayIndex"></param>
        /// <returns></returns>
		public IDisposableDataBlock GetTempMapOfIRSensor2Ex(bool tempsInDoubles, System.Drawing.Rectangle rectOnSensor, double emissivity, double backgroundTempCelsius, TemperatureUnit desiredTempUnits, out double average, out double stdDev, out int minTempArrayIndex, out int maxTempArrayIndex)
		{
			average = TemperatureMath.ConvertTemperatureUnits(TempConstFloatC.ABSOLUTE_ZERO, TemperatureUnit.Celsius, desiredTempUnits);
			stdDev = 0.0;
			minTempArrayIndex = maxTempArrayIndex = 0;
			return null;
		}

        /// <summary>
        /// 
        /// </summary>
        /// <param name="frameIndex"></param>
        /// <param name="tempsInDoubles"></param>
        /// <param name="rectOnSensor"></param>
        /// <param name="desiredTempUnits"></param>
        /// <param name="average"></param>
        /// <param name="stdDev"></param>
        /// <param name="minTempArrayIndex"></param>
        /// <param name="maxTempArrayIndex"></param>
        /// <returns></returns>
		public IDisposableDataBlock GetTempMapOfIRSensor2(int frameIndex, bool tempsInDoubles, System.Drawing.Rectangle rectOnSensor, TemperatureUnit desiredTempUnits, out double average, out double stdDev, out int minTempArrayIndex, out int maxTempArrayIndex)
		{
			average = TemperatureMath.ConvertTemperatureUnits(TempConstFloatC.ABSOLUTE_ZERO, TemperatureUnit.Celsius, desiredTempUnits);
			stdDev = 0.0;
			minTempArrayIndex = maxTempArrayIndex = 0;
			return null;
		}

        /// <summary>
        /// 
        /// </summary>
        /// <param name="frameIndex"></param>
        /// <param name="tempsInDoubles"></param>
        /// <param name="rectOnSensor"></param>
        /// <param name="emissivity"></param>
        /// <param name="backgroundTempCelsius"></param>
        /// <param name="desiredTempUnits"></param>
        /// <param name="average"></param>
        /// <param name="stdDev"></param>
        /// <param name="minTempArrayIndex"></param>
        /// <param name="maxTempArrayIndex"></param>
        /// <returns></returns>
		public IDisposableDataBlock GetTempMapOfIRSensor2Ex(int frameIndex, bool tempsInDoubles, System.Drawing.Rectangle rectOnSensor, double emissivity, double backgroundTempCelsius, TemperatureUnit desiredTempUnits, out double average, out double stdDev, out int minTempArrayIndex, out int maxTempArrayIndex)
		{
			average = TemperatureMath.ConvertTemperatureUnits(TempConstFloatC.ABSOLUTE_ZERO, TemperatureUnit.Celsius, desiredTempUnits);
			stdDev = 0.0;
			minTempArrayIndex = maxTempArrayIndex = 0;
			return null;
		}

        /// <summary>
        /// 
        /// </summary>
        /// <param name="tempsInDoubles"></param>
        /// <param name="getPIPScaledData"></param>
        /// <param name="rectOnSensor"></param>
        /// <param name="emissivity"></param>
        /// <param name="backgroundTempCelsius"></param>
        /// <param name="desiredTempUnits"></param>
        /// <param name="average"></param>
        /// <param name="stdDev"></param>
        /// <param name="minTempArrayIndex"></param>
        /// <param name="maxTempArrayIndex"></param>
        /// <returns></returns>
		public IDisposableDataBlock GetTempMapOfIRSensor3Ex(bool tempsInDoubles, bool getPIPScaledData, System.Drawing.Rectangle rectOnSensor, double emissivity, double backgroundTempCelsius, TemperatureUnit desiredTempUnits, out double average, out double stdDev, out int minTempArrayIndex, out int maxTempArrayIndex)
		{
			average = TemperatureMath.ConvertTemperatureUnits(TempConstFloatC.ABSOLUTE_ZERO, TemperatureUnit.Celsius, desiredTempUnits);
			stdDev = 0.0;
			minTempArrayIndex = maxTempArrayIndex = 0;
			return null;
		}

        /// <summary>
        /// 
        /// </summary>
        /// <param name="frameIndex"></param>
        /// <param name="tempsInDoubles"></param>
        /// <param name="getPIPScaledData"></param>
        /// <param name="rectOnSensor"></param>
        /// <param name="emissivity"></param>
        /// <param name="backgroundTempCelsius"></param>
        /// <param name="desiredTempUnits"></param>
        /// <param name="average"></param>
        /// <param name="stdDev"></param>
        /// <param name="minTempArrayIndex"></param>
        /// <param name="maxTempArrayIndex"></param>
        /// <returns></returns>
		public IDisposableDataBlock GetTempMapOfIRSensor3Ex(int frameIndex, bool tempsInDoubles, bool getPIPScaledData, System.Drawing.Rectangle rectOnSensor, double emissivity, double backgroundTempCelsius, TemperatureUnit desiredTempUnits, out double average, out double stdDev, out int minTempArrayIndex, out int maxTempArrayIndex)
		{
			average = TemperatureMath.ConvertTemperatureUnits(TempConstFloatC.ABSOLUTE_ZERO, TemperatureUnit.Celsius, desiredTempUnits);
			stdDev = 0.0;
			minTempArrayIndex = maxTempArrayIndex = 0;
			return null;
		}

        /// <summary>
        /// 
        /// </summary>
        /// <param name="frameIndex"></param>
        /// <param name="getPIPScaledData"></param>
        /// <param name="rectOnSensor"></param>
        /// <param name="emissivity"></param>
        /// <param name="backgroundTempCelsius"></param>
        /// <returns></returns>
		public IDisposableDataBlock GetColorMapOfIRSensor3Ex(int frameIndex, bool getPIPScaledData, System.Drawing.Rectangle rectOnSensor, double emissivity, double backgroundTempCelsius)
		{
			return null;
		}
		#endregion
	}
}
