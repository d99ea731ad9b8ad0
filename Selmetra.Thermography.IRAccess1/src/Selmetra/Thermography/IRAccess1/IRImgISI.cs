using System;
using System.Collections;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Drawing.Imaging;
using System.Runtime.ExceptionServices;
using System.Runtime.InteropServices;
using Selmetra.Thermography.AudioLib;
using Selmetra.Thermography.IRAccess;
using Selmetra.Thermography.IRData;
using Selmetra.Thermography.IRImage;
using Selmetra.Thermography.IS2;
using Selmetra.Thermography.LibSupport1;
using ClrMarshal;
using Selmetra.Thermography.LibSupport;

namespace Selmetra.Thermography.IRAccess1;

[System.ComponentModel.DefaultProperty("IRBitmap")]
internal abstract partial class IRImgISI : PrivatePropertiesContainer, IRImg5, System.ComponentModel.INotifyPropertyChanged, IPropertyChangeWatcher
{
	/// <summary>
	/// Supported session interpolation modes for the IR bitmap.
	/// </summary>
	internal static readonly InterpolationMode[] SupportedIRPortionInterpolationModes = 
	{
		InterpolationMode.Bicubic,
		InterpolationMode.Bilinear,
		InterpolationMode.Default,
		InterpolationMode.High,
		InterpolationMode.HighQualityBicubic,
		InterpolationMode.HighQualityBilinear,
		InterpolationMode.Low,
		InterpolationMode.NearestNeighbor
	};

	/// <summary>
	/// Supported session interpolation modes for the visible light bitmap.
	/// </summary>
	internal static readonly InterpolationMode[] SupportedVLPortionInterpolationModes = SupportedIRPortionInterpolationModes;

	/// <summary>
	/// Supported session bitmap formats.
	/// </summary>
	internal static readonly PixelFormat[] SupportedBitmapFormats = new PixelFormat[]
	{
		PixelFormat.Format32bppRgb,
		PixelFormat.Format32bppArgb,
		PixelFormat.Format24bppRgb,
		PixelFormat.Format16bppRgb565
	};

	protected IRImageBase _imageObj;

	protected bool? _pipModeSetting;

	protected int? _blendingLevelSetting;

	protected System.ComponentModel.PropertyChangedEventHandler _handlers;

	protected PropertyChangesCollector _accumulatedChanges;

	protected IRFile_Base _irFile;

	protected IRBitmapGenerationSettings _bmpGenerationSettings;

	protected readonly ControlImageHandle _controlImage;

	protected IRCameraInfo _cameraInfo;

	protected IIRImageInfo _iiFlexCam;

	protected ISensorFOV _irSensorFOV;

	protected ISensorFOV _vlSensorFOV;

	protected IRPaletteObject _palette;

	protected IRMarkerImpl _centerPoint;

	protected IRMarkerImpl _centerBox;

	protected IRMarkerImpl _hotPoint;

	protected IRMarkerImpl _coldPoint;

	protected IRMarkerImpl _fullIRSensorBox;

	protected ArrayList _userDefinedMarkers;

	protected IRAnnotationsBlockObject _annotationsBlock;

	protected string _comments;

	protected ISelmetraWirelessMeterData _meterData;

	protected IMAGE_SHARPENING_MODE _imageSharpeningMode;

	/// <summary>
	/// Checks to see if the specified pixel format is supported by the IR camera.
	/// </summary>
	/// <param name="pixelFormat">A PixelFormat, representing the format to check.</param>
	/// <returns> <c>true</c> if the pixel format is supported; otherwise, <c>false</c>.</returns>
	[return: MarshalAs(UnmanagedType.U1)]
	internal static bool IsSupportedPixelFormat(PixelFormat pixelFormat)
	{
		return IRImageBase.IsSupportedPixelFormat(pixelFormat);
	}

	/// <summary>
	/// Checks to see if the specified interpolation mode can be used to scale the IR or Visible Light image part.
	/// </summary>
	/// <param name="mode">The specified interpolation mode.</param>
	/// <returns> <c>true</c> if the specified interpolation mode can be used to scale the IR or Visible Light image part; otherwise, <c>false</c>.</returns>
	[return: MarshalAs(UnmanagedType.U1)]
	internal static bool IsSupportedIRInterpolationMode(InterpolationMode mode)
	{
		return IRImageBase.IsSupportedIRInterpolationMode(mode);
	}

	/// <summary>
	/// Checks to see if the specified interpolation mode can be used to scale the Visible Light image part.
	/// </summary>
	/// <param name="mode">The specified interpolation mode.</param>
	/// <returns> <c>true</c> if the specified interpolation mode can be used to scale the Visible Light image part; otherwise, <c>false</c>.</returns>
	[return: MarshalAs(UnmanagedType.U1)]
	internal static bool IsSupportedVLInterpolationMode(InterpolationMode mode)
	{
		return IRImageBase.IsSupportedVLInterpolationMode(mode);
	}

	/// <summary>
	/// Releases the resources used by the object.
	/// </summary>
	private void ReleaseResources()
	{
		// The file is released first, then the control image handle is reset to null, and the
		// image object is disposed last.
		IRFile_Base irFile = _irFile;
		if (irFile != null)
		{
			irFile.Dispose();
		}
		_controlImage.reset(null);
		IRImageBase iRImageBase = _imageObj;
		if (iRImageBase != null)
		{
			iRImageBase.Dispose();
		}
	}

	/// <summary>
	/// Gets the interface to work with emissivity and background temperature settings.
	/// </summary>
	public virtual EmissivityBGTempTransmission EmissivityBgTempView
	{
		get
		{
			return this;
		}
	}

	/// <summary>
	/// Wraps a loaded image of the file; the family classes then build the markers. Without
	/// bitmap settings the medium quality defaults apply.
	/// </summary>
	protected IRImgISI(IRFile_Base irFile, IRImageBase imageObj, IRBitmapGenerationSettings bmpGenerationSettings, [MarshalAs(UnmanagedType.U1)] bool irCameraBehaviorMode)
		: base(imageObj.GetLoader())
	{
		_irFile = irFile;
		_imageObj = imageObj;
		_bmpGenerationSettings = bmpGenerationSettings ?? IRBitmapGenerationSettings.DefaultMediumQualityMediumSpeedSettings;
		_controlImage = new ControlImageHandle(null);
		_userDefinedMarkers = new ArrayList();
		InitBlendingLevelSetting();
	}

	/// <summary>
	/// Gets the emissivity, background temperature and transmission used for temperatures.
	/// </summary>
	public virtual EmissivityBGTempTransmission EBT
	{
		get
		{
			return this;
		}
	}

	/// <summary>
	/// Gets the IR image measurement markers collection.
	/// </summary>
	public virtual MarkersCollection Markers
	{
		get
		{
			return this;
		}
	}

	/// <summary>
	/// Gets the calibration information of the thermal imaging device that has produced the recording.
	/// </summary>
	public virtual CalibrationInfo CalInfo
	{
		get
		{
			return this;
		}
	}

	/// <summary>
	/// Gets the image information (an information that is not tied to image being still or motion one).
	/// </summary>
	public virtual IRImageInfo ImageInfo
	{
		get
		{
			return this;
		}
	}

	/// <summary>
	/// Gets a Bitmap or BITMAPINFO containing the image.
	/// </summary>
	/// <value> a System::Drawing::Bitmap or BITMAPINFO containing the image </value>
	/// <exception cref="Selmetra.Thermography.IRAccess.IRAccessLibException">
	/// on failure to retrieve the bitmap
	/// </exception>
	/// <exception cref="System.OutOfMemoryException">
	/// on failure to allocate memory in order to produce a bitmap object
	/// </exception>
	public virtual object IRBitmap
	{
		get
		{
			return GetFusedBitmap(_bmpGenerationSettings.BitmapObjectType, -1, -1, BlendingLevel);
		}
	}

	/// <summary>
	/// For normal still image, this is same as the IRBitmap the property. For Multiframe image this is the current displayed frame.
	/// <br>Not supported in the file open mode.</br></summary>
	public virtual object StillImage
	{
		get
		{
			return IRBitmap;
		}
	}

	/// <summary>
	/// Available information for multiframe type of image.
	/// For normal still image, the return value is null;
	/// <br>Not supported in the file open mode.</br></summary>
	public virtual object MultiframeImage
	{
		get
		{
			return null;
		}
	}

	public virtual object MovieObject
	{
		get
		{
			return null;
		}
	}

	/// <summary>
	/// Gets the IR file.
	/// </summary>
	public virtual IRFile_Base File
	{
		get
		{
			return _irFile;
		}
	}

	/// <summary>
	/// Gets the IR camera specific information (such as camera sensor and lens).
	/// </summary>
	public virtual IRCameraInfo CameraInfo
	{
		get
		{
			IRCameraInfoImpl iRCameraInfoImpl;
			if (_cameraInfo == null)
			{
				iRCameraInfoImpl = new IRCameraInfoImpl(this);
				_cameraInfo = iRCameraInfoImpl;
				return iRCameraInfoImpl;
			}
			return _cameraInfo;
		}
	}

	public virtual IRMovie Movie
	{
		get
		{
			return null;
		}
	}

	public virtual IRPalette Palette
	{
		get
		{
			IRPaletteObject iRPaletteObject;
			IRPaletteObject iRPaletteObject3 = _palette;
			if (iRPaletteObject3 != null)
			{
				return iRPaletteObject3;
			}
			iRPaletteObject = new IRPaletteObject(this);
			_palette = iRPaletteObject;
			return iRPaletteObject;
		}
	}

	/// <summary>
	/// Timestamp when the image was taken.
	/// </summary>
	public virtual DateTime Timestamp
	{
		get
		{
			DateTime result;
			IRImageBase imageObj = _imageObj;
			// The capture value is used as DateTime ticks with the kind marked UTC; no time zone
			// conversion is applied.
			result = new DateTime(imageObj.GetCaptureDateTimeInWindowsFormat(), DateTimeKind.Utc);
			return result;
		}
	}

	/// <summary>
	/// The Image Type ( still image or movie )
	/// </summary>
	public virtual ImageTypes ImageType
	{
		get
		{
			return ImageTypes.IRImage;
		}
	}

	public virtual bool IRCameraBehaviorMode
	{
		[return: MarshalAs(UnmanagedType.U1)]
		get
		{
			return false;
		}
		[param: MarshalAs(UnmanagedType.U1)]
		set
		{
			throw new NotSupportedException();
		}
	}

	public virtual double GetDisplayRangeMinTemp(TemperatureUnit desiredTempUnits)
	{
		// -1 is passed to GetMinDisplayTempC, and the value comes back in Celsius; it is converted
		// to the requested unit afterwards.
		double minDisplayTempC = _imageObj.GetIRSensor().GetMinDisplayTempC(-1);
		TempHelpers.ConvertTemp(ref minDisplayTempC, TemperatureUnit.Celsius, desiredTempUnits);
		return minDisplayTempC;
	}

	public virtual double GetDisplayRangeMaxTemp(TemperatureUnit desiredTempUnits)
	{
		double maxDisplayTempC = _imageObj.GetIRSensor().GetMaxDisplayTempC(-1);
		TempHelpers.ConvertTemp(ref maxDisplayTempC, TemperatureUnit.Celsius, desiredTempUnits);
		return maxDisplayTempC;
	}

	public virtual double GetBackgroundTemp_Min(TemperatureUnit desiredTempUnits)
	{
		double backgroundTemp_MinTempC = _imageObj.GetBackgroundTemp_MinTempC(-1);
		TempHelpers.ConvertTemp(ref backgroundTemp_MinTempC, TemperatureUnit.Celsius, desiredTempUnits);
		return backgroundTemp_MinTempC;
	}

	public virtual double GetBackgroundTemp_Max(TemperatureUnit desiredTempUnits)
	{
		double backgroundTemp_MaxTempC = _imageObj.GetBackgroundTemp_MaxTempC(-1);
		TempHelpers.ConvertTemp(ref backgroundTemp_MaxTempC, TemperatureUnit.Celsius, desiredTempUnits);
		return backgroundTemp_MaxTempC;
	}

	public virtual double GetCalibrationRangeMinTemp(TemperatureUnit desiredTempUnits)
	{
		return _imageObj.GetMinCalibratedTemp(-1, desiredTempUnits);
	}

	public virtual double GetCalibrationRangeMaxTemp(TemperatureUnit desiredTempUnits)
	{
		return _imageObj.GetMaxCalibratedTemp(-1, desiredTempUnits);
	}

	/// <summary>
	/// Gets/Sets the temperature display units for the image.
	/// </summary>
	public virtual TemperatureUnit TempUnits
	{
		get
		{
			return _imageObj.GetDefaultTempUnits();
		}
		set
		{
			_imageObj.SetDefaultTempUnits(value);
		}
	}

	/// <summary>
	/// Gets the minimum zoom factor supported by the image.
	/// </summary>
	public virtual int MinSupportedZoomFactor
	{
		get
		{
			return _imageObj.GetMinSupportedIntegralZoomFactor();
		}
	}

	/// <summary>
	/// Gets the maximum zoom factor supported the image.
	/// </summary>
	public virtual int MaxSupportedZoomFactor
	{
		get
		{
			return _imageObj.GetMaxSupportedIntegralZoomFactor();
		}
	}

	/// <summary>
	/// Gets/Sets the zoom factor.
	/// </summary>
	public virtual int ZoomFactor
	{
		get
		{
			int currentZoomFactor = 0;
			// A zoom that cannot be expressed as an integral factor is reported as 0.
			return _imageObj.GetCurrentIntegralZoomFactor(true, ref currentZoomFactor) ? currentZoomFactor : 0;
		}
		set
		{
			// Every setter follows the same pattern: collect change notifications, drop them if
			// the change throws, and fire them together on success.
			StartAccumulatingChanges();
			try
			{
				ChangeIntegralZoomFactor(value);
			}
			catch (Exception)
			{
				StopAccumulatingChanges(fireChanges: false);
				throw;
			}
			StopAccumulatingChanges(fireChanges: true);
		}
	}

	/// <summary>
	/// Gets/Sets the rotation angle of the image.
	/// </summary>
	public virtual float RotationAngle
	{
		get
		{
			return GetCurrentRotationAngle();
		}
		set
		{
			StartAccumulatingChanges();
			try
			{
				ChangeRotationAngle(value);
			}
			catch (Exception)
			{
				StopAccumulatingChanges(fireChanges: false);
				throw;
			}
			StopAccumulatingChanges(fireChanges: true);
		}
	}

	/// <summary>
	/// Gets a value that identifies whether the image contains an embedded visible light image.
	/// </summary>
	public virtual bool HasEmbeddedControlImage
	{
		[return: MarshalAs(UnmanagedType.U1)]
		get
		{
			return _imageObj.ContainsEmbeddedControlImage();
		}
	}

	/// <summary>
	/// Gets a value that identifies whether the image contains an embedded visible light movie.
	/// </summary>
	public virtual bool HasEmbeddedControlMovie
	{
		[return: MarshalAs(UnmanagedType.U1)]
		get
		{
			return false;
		}
	}

	public virtual Bitmap ThumbnailSourceControlImage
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
	/// Gets/Sets the picture-in-picture mode.
	/// </summary>
	public virtual bool PIPMode
	{
		[return: MarshalAs(UnmanagedType.U1)]
		get
		{
			IRImageBase imageObj = _imageObj;
			if (!imageObj.IsPIPModeSupported())
			{
				return false;
			}
			// A local override, when present, takes precedence over the mode stored in the image.
			// Images without PIP support always report false.
			return _pipModeSetting.HasValue ? _pipModeSetting.Value : imageObj.GetPIPMode();
		}
		[param: MarshalAs(UnmanagedType.U1)]
		set
		{
			StartAccumulatingChanges();
			try
			{
				ChangePIPMode(throwOnInvalidPIP: true, value, clientCall: true);
			}
			catch (Exception)
			{
				StopAccumulatingChanges(fireChanges: false);
				throw;
			}
			StopAccumulatingChanges(fireChanges: true);
		}
	}

	public virtual int DeltaTRefPoint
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
	/// Gets/Sets the level of blending between the visible light and IR images (0 to 255).
	/// </summary>
	public virtual int BlendingLevel
	{
		get
		{
			IRImageBase imageObj = _imageObj;
			if (!imageObj.IsBlendingLevelAdjustmentSupported())
			{
				// Images that cannot adjust blending always report 255.
				return 255;
			}
			// As with PIP, a local override takes precedence over the image's stored level.
			return _blendingLevelSetting.HasValue ? _blendingLevelSetting.Value : imageObj.GetBlendingLevel();
		}
		set
		{
			StartAccumulatingChanges();
			try
			{
				ChangeBlendingLevel(throwOnInvalidLevel: true, value, clientCall: true);
			}
			catch (Exception)
			{
				StopAccumulatingChanges(fireChanges: false);
				throw;
			}
			StopAccumulatingChanges(fireChanges: true);
		}
	}

	/// <summary>
	/// Gets the size of the IR bitmap.
	/// </summary>
	public virtual Size IRBitmapSize
	{
		get
		{
			return _imageObj.GetIRBitmapSize();
		}
	}

	public virtual Size FSModeFOVWindowSize
	{
		get
		{
			return _imageObj.GetIRBitmapSize();
		}
	}

	/// <summary>
	/// Gets the location of the IR area on the IR bitmap.
	/// </summary>
	public virtual Rectangle IRAreaLocationOnIRBitmap
	{
		get
		{
			return _imageObj.GetIRAreaRect();
		}
	}

	public virtual double GetEmissivity()
	{
		return _imageObj.GetEmissivity();
	}

	public virtual double SetEmissivity(double newEmissivity)
	{
		IRImageBase imageObj = _imageObj;
		double oldEmissivity = imageObj.GetEmissivity();
		// The emissivity is narrowed to float before it is stored, and the value the image
		// actually keeps is returned.
		double emissivity = imageObj.SetEmissivity((float)newEmissivity);
		// Marker statistics are invalidated only when the stored value really changed. Setting the
		// same emissivity keeps the cached statistics.
		if (emissivity != oldEmissivity)
		{
			InvalidateTempMarkersStatistics();
		}
		return emissivity;
	}

	public virtual double GetBackgroundTemp(TemperatureUnit desiredTempUnits)
	{
		return _imageObj.GetBackgroundTemp(desiredTempUnits);
	}

	public virtual double SetBackgroundTemp(double newBg, TemperatureUnit newBgTempUnits)
	{
		IRImageBase imageObj = _imageObj;
		// The old value is read in the same units as the new one, so the comparison is made in a
		// single unit.
		double oldBackgroundTemp = imageObj.GetBackgroundTemp(newBgTempUnits);
		double backgroundTemp = imageObj.SetBackgroundTemp((float)newBg, newBgTempUnits);
		if (oldBackgroundTemp != backgroundTemp)
		{
			InvalidateTempMarkersStatistics();
		}
		return backgroundTemp;
	}

	/// <summary>
	/// Gets a bitmap of the specified height and width, formatted to the specified pixel format.
	/// </summary>
	/// <param name="requiredWidth">
	/// Width of the image to obtain.  If the bitmap size is set to negative value, 
	/// the width of the required bitmap will be set to the natural image width.
	/// </param>
	/// <param name="requiredHeight">
	/// Height of the image to obtain.  If the bitmap size is set to zero or negative value, 
	/// the height of the required bitmap will be set to the natural image height.
	/// </param>
	/// <param name="requiredPixelFormat">Bitmap pixel format, represented by a PixelFormat.</param>
	/// <param name="requiredInterpolation">
	/// Interpolation mode for the IR portion of the bitmap, represented by the InterpolationMode.
	/// Only the following interpolation mode selectors are currently supported by the IR camera: 
	/// <br>- Bicubic </br> 
	/// <br>- Bilinear </br>
	/// <br>- Default </br>
	/// <br>- High </br> 
	/// <br>- HighQualityBicubic </br> 
	/// <br>- HighQualityBilinear </br> 
	/// <br>- Low </br>
	/// <br>- NearestNeighbor </br>
	/// </param>
	/// <remarks>
	/// <br>- To learn what interpolation modes are supported by the current image, use IRImgISI.IsSupportedIRInterpolationMode() method.</br>
	/// <br>- To learn what pixel formats are supported by the current image, use IRImgISI.IsSupportedPixelFormat() method.</br>
	/// </remarks>
	/// <returns>
	/// A Bitmap of the specified width, height and bitformat.
	/// </returns>
	public virtual Bitmap GetIRBitmap(int requiredWidth, int requiredHeight, PixelFormat requiredPixelFormat, InterpolationMode requiredInterpolation)
	{
		// A NaN rotation asks for the current rotation angle. A null result is turned into an
		// exception, so callers never receive null from this method.
		Bitmap iRBitmap = _imageObj.GetIRBitmap(false, requiredWidth, requiredHeight, requiredPixelFormat, requiredInterpolation, float.NaN);
		if (iRBitmap == null)
		{
			throw new ApplicationException();
		}
		return iRBitmap;
	}

	/// <summary>
	/// Gets a bitmap of the specified height and width, formatted to the specified pixel format.
	/// </summary>
	/// <param name="bmpType">A buffer type of GDI bitmap to get</param>
	/// <param name="requiredWidth">
	/// Width of the image to obtain.  If the bitmap size is set to negative value, 
	/// the width of the required bitmap will be set to the natural image width.
	/// </param>
	/// <param name="requiredHeight">
	/// Height of the image to obtain.  If the bitmap size is set to zero or negative value, 
	/// the height of the required bitmap will be set to the natural image height.
	/// </param>
	/// <remarks>
	/// <br>- The bitmap will be provided in the format and with interpolation mode that are specified 
	/// for the bitmap via IIRBitmapGenerationSettings interface.</br>
	/// </remarks>
	/// <returns>
	/// A GDI bitmap with required width, height, bitformat and interpolation.
	/// </returns>
	public virtual object GetIRBitmap(BITMAP_OBJECT_TYPE bmpType, int requiredWidth, int requiredHeight)
	{
		Bitmap bmp = null;
		// The format and interpolation come from the current generation settings, not from the
		// caller.
		bmp = GetIRBitmap(requiredWidth, requiredHeight, _bmpGenerationSettings.BitmapFormat, _bmpGenerationSettings.IRPortionInterpolationMode);
		return BmpConverter.ConvertBitmap2SpecifiedType(ref bmp, bmpType, _bmpGenerationSettings.BitmapObjectType);
	}

	/// <summary>
	/// Gets the orignal bitmap for the visible light image with the specified frame index.
	/// </summary>
	/// <param name="requiredWidth">
	/// Width of the image to obtain.  If the bitmap size is set to negative value, 
	/// the width of the required bitmap will be set to the natural image width.
	/// </param>
	/// <param name="requiredHeight">
	/// Height of the image to obtain.  If the bitmap size is set to zero or negative value, 
	/// the height of the required bitmap will be set to the natural image height.
	/// </param>
	/// <param name="requiredPixelFormat">Bitmap pixel format, represented by a PixelFormat.</param>
	/// <param name="requiredInterpolation">
	/// Interpolation mode for the VL portion of the bitmap, represented by the InterpolationMode.
	/// Only the following interpolation mode selectors are currently supported by the IR camera: 
	/// <br>- Bicubic </br>
	/// <br>- Bilinear </br>
	/// <br>- Default </br>
	/// <br>- High </br> 
	/// <br>- HighQualityBicubic </br> 
	/// <br>- HighQualityBilinear </br> 
	/// <br>- Low </br>
	/// <br>- NearestNeighbor </br>
	/// </param>
	/// <remarks>
	/// <br>- To learn what interpolation modes are supported by the current image, use IRImg5.IsSupportedVLInterpolationMode() method.</br>
	/// <br>- To learn what pixel formats are supported by the current image, use IRImg5.IsSupportedPixelFormat() method.</br>
	/// </remarks>
	/// <returns>
	/// A Bitmap of the specified width, height and bitformat or null if image does not contain embedded control image.
	/// </returns>
	public virtual Bitmap GetControlImageBitmap(int frameIndex, int requiredWidth, int requiredHeight, PixelFormat requiredPixelFormat, InterpolationMode requiredInterpolation)
	{
		Bitmap controlImageBitmap;
		IRImageBase imageObj = _imageObj;
		// Null here means the image has no control image; a failed render throws instead.
		if (!imageObj.ContainsEmbeddedControlImage())
		{
			return null;
		}
		controlImageBitmap = imageObj.GetControlImageBitmap(requiredWidth, requiredHeight, requiredPixelFormat, requiredInterpolation);
		if (controlImageBitmap == null)
		{
			throw new ApplicationException();
		}
		return controlImageBitmap;
	}

	/// <summary>
	/// Gets the orignal bitmap for the visible light image with the specified frame index.
	/// </summary>
	/// <param name="requiredWidth">
	/// Width of the bitmap to obtain.  If the bitmap size is set to negative value, 
	/// the width of the required bitmap will be set to the natural image width.
	/// </param>
	/// <param name="requiredHeight">
	/// Height of the bitmap to obtain.  If the bitmap size is set to zero or negative value, 
	/// the height of the required bitmap will be set to the natural image height.
	/// </param>
	/// <param name="requiredPixelFormat">Bitmap pixel format, represented by a PixelFormat.</param>
	/// <param name="requiredInterpolation">
	/// Interpolation mode for the VL portion of the bitmap, represented by the InterpolationMode.
	/// Only the following interpolation mode selectors are currently supported by the IR camera: 
	/// <br>- Bicubic </br>
	/// <br>- Bilinear </br>
	/// <br>- Default </br>
	/// <br>- High </br> 
	/// <br>- HighQualityBicubic </br> 
	/// <br>- HighQualityBilinear </br> 
	/// <br>- Low </br>
	/// <br>- NearestNeighbor </br>
	/// </param>
	/// <remarks>
	/// <br>- To learn what interpolation modes are supported by the current image, use IRImg5.IsSupportedVLInterpolationMode() method.</br>
	/// <br>- To learn what pixel formats are supported by the current image, use IRImg5.IsSupportedPixelFormat() method.</br>
	/// </remarks>
	/// <returns>
	/// A Bitmap of the specified width, height and bitformat or null if image does not contain embedded control image.
	/// </returns>
	public virtual Bitmap GetControlImageBitmap(int requiredWidth, int requiredHeight, PixelFormat requiredPixelFormat, InterpolationMode requiredInterpolation)
	{
		return GetControlImageBitmap(0, requiredWidth, requiredHeight, requiredPixelFormat, requiredInterpolation);
	}

	/// <summary>
	/// Gets the original image portion from the visible light image with the specified frame index.
	/// </summary>
	/// <param name="bmpType">A buffer type of GDI bitmap to get</param>
	/// <param name="requiredWidth">
	/// Width of the visible light bitmap portion to obtain.  If requiredWidth is set to negative value, 
	/// the width of the required image portion will be set to the width of the visible light bitmap portion.
	/// </param>
	/// <param name="requiredHeight">
	/// Height of the visible light bitmap portion to obtain.  If requiredHeight is set to zero or negative value, 
	/// the height of the required image portion will be set to the height of the visible light bitmap portion.
	/// </param>
	/// <remarks>
	/// <br>- The bitmap will be provided in the format and with interpolation mode that are specified 
	/// for the bitmap via IIRBitmapGenerationSettings interface.</br>
	/// </remarks>
	/// <returns>
	/// A GDI bitmap with required width, height, bitformat and interpolation, 
	/// or null if image does not contain embedded control image.
	/// </returns>
	public virtual object GetControlImageBitmap(int frameIndex, BITMAP_OBJECT_TYPE bmpType, int requiredWidth, int requiredHeight)
	{
		Bitmap bmp = null;
		if (!HasEmbeddedControlImage)
		{
			return null;
		}
		bmp = GetControlImageBitmap(frameIndex, requiredWidth, requiredHeight, _bmpGenerationSettings.BitmapFormat, _bmpGenerationSettings.VLPortionInterpolationMode);
		if (bmp == null)
		{
			return null;
		}
		return BmpConverter.ConvertBitmap2SpecifiedType(ref bmp, bmpType, _bmpGenerationSettings.BitmapObjectType);
	}

	/// <summary>
	/// Gets the original image portion from the visible light image with the specified frame index.
	/// </summary>
	/// <param name="bmpType">A buffer type of GDI bitmap to get</param>
	/// <param name="requiredWidth">
	/// Width of the visible light bitmap portion to obtain.  If requiredWidth is set to negative value, 
	/// the width of the required image portion will be set to the width of the visible light bitmap portion.
	/// </param>
	/// <param name="requiredHeight">
	/// Height of the visible light bitmap portion to obtain.  If requiredHeight is set to zero or negative value, 
	/// the height of the required image portion will be set to the height of the visible light bitmap portion.
	/// </param>
	/// <remarks>
	/// <br>- The bitmap will be provided in the format and with interpolation mode that are specified 
	/// for the bitmap via IIRBitmapGenerationSettings interface.</br>
	/// </remarks>
	/// <returns>
	/// A GDI bitmap with required width, height, bitformat and interpolation, 
	/// or null if image does not contain embedded control image.
	/// </returns>
	public virtual object GetControlImageBitmap(BITMAP_OBJECT_TYPE bmpType, int requiredWidth, int requiredHeight)
	{
		return GetControlImageBitmap(0, bmpType, requiredWidth, requiredHeight);
	}

	/// <summary>
	/// Gets the orignal bitmap for the visible light image with the specified frame index.
	/// Currently this function is functionally identical to GetControlImageBitmap() method.
	/// </summary>
	/// <param name="bmpType">A buffer type of GDI bitmap to get</param>
	/// <param name="requiredWidth">
	/// Width of the visible light bitmap portion to obtain.  If requiredWidth is set to negative value, 
	/// the width of the required image portion will be set to the width of the visible light bitmap portion.
	/// </param>
	/// <param name="requiredHeight">
	/// Height of the visible light bitmap portion to obtain.  If requiredHeight is set to zero or negative value, 
	/// the height of the required image portion will be set to the height of the visible light bitmap portion.
	/// </param>
	/// <remarks>
	/// <br>- The bitmap will be provided in the format and with interpolation mode that are specified 
	/// for the bitmap via IIRBitmapGenerationSettings interface.</br>
	/// </remarks>
	/// <returns>
	/// A GDI bitmap with required width, height, bitformat and interpolation,
	/// or null if image does not contain embedded control image.
	/// This function always returns an 'original' visible light image.
	/// </returns>
	public virtual object GetOriginalControlImageBitmap(int frameIndex, BITMAP_OBJECT_TYPE bmpType, int requiredWidth, int requiredHeight)
	{
		Bitmap bmp = null;
		if (!HasEmbeddedControlImage)
		{
			return null;
		}
		bmp = GetControlImageBitmap(frameIndex, requiredWidth, requiredHeight, _bmpGenerationSettings.BitmapFormat, _bmpGenerationSettings.VLPortionInterpolationMode);
		if (bmp == null)
		{
			return null;
		}
		return BmpConverter.ConvertBitmap2SpecifiedType(ref bmp, bmpType, _bmpGenerationSettings.BitmapObjectType);
	}

	/// <summary>
	/// Gets the orignal bitmap for the visible light image with the specified frame index.
	/// Currently this function is functionally identical to GetControlImageBitmap() method.
	/// </summary>
	/// <param name="bmpType">A buffer type of GDI bitmap to get</param>
	/// <param name="requiredWidth">
	/// Width of the visible light bitmap portion to obtain.  If requiredWidth is set to negative value, 
	/// the width of the required image portion will be set to the width of the visible light bitmap portion.
	/// </param>
	/// <param name="requiredHeight">
	/// Height of the visible light bitmap portion to obtain.  If requiredHeight is set to zero or negative value, 
	/// the height of the required image portion will be set to the height of the visible light bitmap portion.
	/// </param>
	/// <remarks>
	/// <br>- The bitmap will be provided in the format and with interpolation mode that are specified 
	/// for the bitmap via IIRBitmapGenerationSettings interface.</br>
	/// </remarks>
	/// <returns>
	/// A GDI bitmap with required width, height, bitformat and interpolation,
	/// or null if image does not contain embedded control image.
	/// This function always returns an 'original' visible light image.
	/// </returns>
	public virtual object GetOriginalControlImageBitmap(BITMAP_OBJECT_TYPE bmpType, int requiredWidth, int requiredHeight)
	{
		return GetOriginalControlImageBitmap(0, bmpType, requiredWidth, requiredHeight);
	}

	/// <summary>
	/// Gets a bitmap that is a fusion of registered Visible Light and IR images in the specified frame.
	/// </summary>
	/// <param name="frameIndex">
	/// Zero-based index of the frame in the multi-frame object to get.  Negative value means that the bitmap for the "current" frame should be provided.
	/// For still image objects this parameter is ignored.
	/// </param>
	/// <param name="requiredWidth">
	/// Width of the image to obtain.  If the bitmap size is set to negative value, 
	/// the width of the required bitmap will be set to the natural image width.
	/// </param>
	/// <param name="requiredHeight">
	/// Height of the image to obtain.  If the bitmap size is set to zero or negative value, 
	/// the height of the required bitmap will be set to the natural image height.
	/// </param>
	/// <param name="requiredPixelFormat">Bitmap pixel format, represented by a PixelFormat.</param>
	/// <param name="requiredBlendingLevel">
	/// A value between 0 and 255 that identifies how much Visible Light image is blended into the IR bitmap.
	/// A value of 0 means that only IR part of the image will be used.  A value of 255 means that 
	/// the IR bitmap shows only Visible Light image.  All values between 0 and 255 are valid, showing some level
	/// of IR image blended into Visible Light image.
	/// </param>
	/// <param name="requiredPIP">
	/// A flag that, if set to "true", specifies that the IR image must be returned in the PIP (Picture-In-Picture)
	/// mode.  "PIP" mode means that the area that represents the IR imaging sensor FOV is moved into a small
	/// window located somewhere within the Visible Light image.When the flag is set to "false", the image 
	/// is returned in FS (Full Screen) mode.  In this mode, the normal IR imaging sensor FOV area is expanded 
	/// via interpolation to the whole IR image rectangle. This mode effectively results into the IR image
	/// displayed in a "digitally zoomed in" fashion.  PIP flag is valid only when 
	/// the image in the file is in PIP mode (that is, IRAccess.IRImg5.IsPIPModeSupported property is "true").
	/// For all other images this flag is ignored and image is provided in a format native to what has been
	/// established in the IR camera.
	/// </param>
	/// <param name="useImageSharpening">
	/// Specifies parameters for the "Image Sharpening".  When this parameter is set to negative value,
	/// "Image Sharpening" is disabled.
	/// </param>
	/// <param name="imageSharpeningModeSettings">
	/// A string a key/value pairs that specifies parameters for the "Image Sharpening" algorithm. This parameter is used only
	/// when 'useImageSharpening' value is nonnegative. For compatible with mode #1, pass null. This parameter is not used
	/// and is ignored by mode #2
	/// </param>
	/// <param name="requiredIRInterpolation">
	/// Interpolation mode for the IR portion of the bitmap, represented by the InterpolationMode.
	/// Only the following interpolation mode selectors are currently supported by the IR camera: 
	/// <br>- Bicubic </br>
	/// <br>- Bilinear </br> 
	/// <br>- Default </br>
	/// <br>- High </br> 
	/// <br>- HighQualityBicubic </br> 
	/// <br>- HighQualityBilinear </br> 
	/// <br>- Low </br> 
	/// <br>- NearestNeighbor </br>
	/// </param>
	/// <param name="requiredVLInterpolation">
	/// Interpolation mode for the VL portion of the bitmap, represented by the InterpolationMode.
	/// Only the following interpolation mode selectors are currently supported by the IR camera: 
	/// <br>- Bicubic </br> 
	/// <br>- Bilinear </br> 
	/// <br>- Default </br> 
	/// <br>- High </br> 
	/// <br>- HighQualityBicubic </br>
	/// <br>- HighQualityBilinear </br> 
	/// <br>- Low </br> 
	/// <br>- NearestNeighbor </br>
	/// </param>
	/// <param name="rotationAngle">
	/// Desired bitmap rotation angle.  Set this parameter to NaN to use current IR image rotation angle
	/// (as it is returned by IIRBitmapGenerationSettings.RotationAngle). When rotating image, 
	/// it is recommended to specify interpolation modes with pretty high quality, like Bicubic.
	/// </param>
	/// <remarks>
	/// <br>- To learn what interpolation modes are supported by the current image, use IRImg5.IsSupportedIRInterpolationMode() and
	/// IRImg5.IsSupportedVLInterpolationMode() methods.</br>
	/// <br>- To learn what pixel formats are supported by the current image, use IRImg5.IsSupportedPixelFormat() method.</br>
	/// </remarks>
	/// <returns>
	/// A Bitmap of the specified width, height, bitformat and interpolation.
	/// </returns>
	public virtual Bitmap GetFusedBitmap(int frameIndex, int requiredWidth, int requiredHeight, int requiredBlendingLevel, [MarshalAs(UnmanagedType.U1)] bool requiredPIP, int useImageSharpening, string imageSharpeningModeSettings, PixelFormat requiredPixelFormat, InterpolationMode requiredIRInterpolation, InterpolationMode requiredVLInterpolation, float rotationAngle)
	{
		// frameIndex is not forwarded to the image object; the image object is called the same way
		// for every frame index.
		Bitmap fusedBitmap = _imageObj.GetFusedBitmap(requiredWidth, requiredHeight, requiredBlendingLevel, requiredPIP, useImageSharpening, imageSharpeningModeSettings, requiredPixelFormat, requiredIRInterpolation, requiredVLInterpolation, rotationAngle);
		if (fusedBitmap == null)
		{
			throw new ApplicationException();
		}
		return fusedBitmap;
	}

	/// <summary>
	/// Gets a bitmap that is a fusion of registered Visible Light and IR images in the first frame.
	/// </summary>
	/// <param name="requiredWidth">
	/// Width of the image to obtain.  If the bitmap size is set to negative value, 
	/// the width of the required bitmap will be set to the natural image width.
	/// </param>
	/// <param name="requiredHeight">
	/// Height of the image to obtain.  If the bitmap size is set to zero or negative value, 
	/// the height of the required bitmap will be set to the natural image height.
	/// </param>
	/// <param name="requiredPixelFormat">Bitmap pixel format, represented by a PixelFormat.</param>
	/// <param name="requiredBlendingLevel">
	/// A value between 0 and 255 that identifies how much Visible Light image is blended into the IR bitmap.
	/// A value of 0 means that only IR part of the image will be used.  A value of 255 means that 
	/// the IR bitmap shows only Visible Light image.  All values between 0 and 255 are valid, showing some level
	/// of IR image blended into Visible Light image.
	/// </param>
	/// <param name="requiredPIP">
	/// A flag that, if set to "true", specifies that the IR image must be returned in the PIP (Picture-In-Picture)
	/// mode.  "PIP" mode means that the area that represents the IR imaging sensor FOV is moved into a small
	/// window located somewhere within the Visible Light image.When the flag is set to "false", the image 
	/// is returned in FS (Full Screen) mode.  In this mode, the normal IR imaging sensor FOV area is expanded 
	/// via interpolation to the whole IR image rectangle. This mode effectively results into the IR image
	/// displayed in a "digitally zoomed in" fashion.  PIP flag is valid only when 
	/// the image in the file is in PIP mode (that is, IRAccess.IRImg5.IsPIPModeSupported property is "true").
	/// For all other images this flag is ignored and image is provided in a format native to what has been
	/// established in the IR camera.
	/// </param>
	/// <param name="requiredIRInterpolation">
	/// Interpolation mode for the IR portion of the bitmap, represented by the InterpolationMode.
	/// Only the following interpolation mode selectors are currently supported by the IR camera: 
	/// <br>- Bicubic </br> 
	/// <br>- Bilinear </br>
	/// <br>- Default </br> 
	/// <br>- High </br> 
	/// <br>- HighQualityBicubic </br> 
	/// <br>- HighQualityBilinear </br> 
	/// <br>- Low </br>
	/// <br>- NearestNeighbor </br>
	/// </param>
	/// <param name="requiredVLInterpolation">
	/// Interpolation mode for the VL portion of the bitmap, represented by the InterpolationMode.
	/// Only the following interpolation mode selectors are currently supported by the IR camera: 
	/// <br>- Bicubic </br> 
	/// <br>- Bilinear </br>
	/// <br>- Default </br>
	/// <br>- High </br> 
	/// <br>- HighQualityBicubic </br>
	/// <br>- HighQualityBilinear </br> 
	/// <br>- Low </br>
	/// <br>- NearestNeighbor </br>
	/// </param>
	/// <remarks>
	/// <br>- To learn what interpolation modes are supported by the current image, use IRImg5.IsSupportedIRInterpolationMode() and
	/// IRImg5.IsSupportedVLInterpolationMode() methods.</br>
	/// <br>- To learn what pixel formats are supported by the current image, use IRImg5.IsSupportedPixelFormat() method.</br>
	/// </remarks>
	/// <returns>
	/// A Bitmap of the specified width, height, bitformat and interpolation.
	/// </returns>
	public virtual Bitmap GetFusedBitmap(int requiredWidth, int requiredHeight, int requiredBlendingLevel, [MarshalAs(UnmanagedType.U1)] bool requiredPIP, int useImageSharpening, string imageSharpeningModeSettings, PixelFormat requiredPixelFormat, InterpolationMode requiredIRInterpolation, InterpolationMode requiredVLInterpolation, float rotationAngle)
	{
		return GetFusedBitmap(0, requiredWidth, requiredHeight, requiredBlendingLevel, requiredPIP, useImageSharpening, imageSharpeningModeSettings, requiredPixelFormat, requiredIRInterpolation, requiredVLInterpolation, rotationAngle);
	}

	/// <summary>
	/// Gets a bitmap that is a fusion of registered Visible Light and IR images in the specified frame.
	/// This function is a shortened version of GetFusedBitmap() method, which allows to omit some rare used 
	/// parameters (useImageSharpening, imageSharpeningModeSettings and rotationAngle). 
	/// </summary>
	/// <param name="frameIndex">
	/// Zero-based index of the frame in the multi-frame object to get.  Negative value means that the bitmap for the "current" frame should be provided.
	/// For still image objects this parameter is ignored.
	/// </param>
	/// <param name="requiredWidth">
	/// Width of the image to obtain.  If the bitmap size is set to negative value, 
	/// the width of the required bitmap will be set to the natural image width.
	/// </param>
	/// <param name="requiredHeight">
	/// Height of the image to obtain.  If the bitmap size is set to zero or negative value, 
	/// the height of the required bitmap will be set to the natural image height.
	/// </param>
	/// <param name="requiredPixelFormat">Bitmap pixel format, represented by a PixelFormat.</param>
	/// <param name="requiredBlendingLevel">
	/// A value between 0 and 255 that identifies how much Visible Light image is blended into the IR bitmap.
	/// A value of 0 means that only IR part of the image will be used.  A value of 255 means that 
	/// the IR bitmap shows only Visible Light image.  All values between 0 and 255 are valid, showing some level
	/// of IR image blended into Visible Light image.
	/// </param>
	/// <param name="requiredPIP">
	/// A flag that, if set to "true", specifies that the IR image must be returned in the PIP (Picture-In-Picture)
	/// mode.  "PIP" mode means that the area that represents the IR imaging sensor FOV is moved into a small
	/// window located somewhere within the Visible Light image.When the flag is set to "false", the image 
	/// is returned in FS (Full Screen) mode.  In this mode, the normal IR imaging sensor FOV area is expanded 
	/// via interpolation to the whole IR image rectangle. This mode effectively results into the IR image
	/// displayed in a "digitally zoomed in" fashion.  PIP flag is valid only when 
	/// the image in the file is in PIP mode (that is, IRAccess.IRImg5.IsPIPModeSupported property is "true").
	/// For all other images this flag is ignored and image is provided in a format native to what has been
	/// established in the IR camera.
	/// </param>
	/// <param name="requiredIRInterpolation">
	/// Interpolation mode for the IR portion of the bitmap, represented by the InterpolationMode.
	/// Only the following interpolation mode selectors are currently supported by the IR camera: 
	/// <br>- Bicubic </br> 
	/// <br>- Bilinear </br>
	/// <br>- Default </br>
	/// <br>- High </br> 
	/// <br>- HighQualityBicubic </br>
	/// <br>- HighQualityBilinear </br> 
	/// <br>- Low </br> 
	/// <br>- NearestNeighbor </br>
	/// </param>
	/// <param name="requiredVLInterpolation">
	/// Interpolation mode for the VL portion of the bitmap, represented by the InterpolationMode.
	/// Only the following interpolation mode selectors are currently supported by the IR camera: 
	/// <br>- Bicubic </br>
	/// <br>- Bilinear </br> 
	/// <br>- Default </br> 
	/// <br>- High </br> 
	/// <br>- HighQualityBicubic </br> 
	/// <br>- HighQualityBilinear </br>
	/// <br>- Low </br> 
	/// <br>- NearestNeighbor </br>
	/// </param>
	/// <remarks>
	/// <br>- To learn what interpolation modes are supported by the current image, use IRImg5.IsSupportedIRInterpolationMode() and
	/// IRImg5.IsSupportedVLInterpolationMode() methods.</br>
	/// <br>- To learn what pixel formats are supported by the current image, use IRImg5.IsSupportedPixelFormat() method.</br>
	/// </remarks>
	/// <returns>
	/// A Bitmap of the specified width, height, bitformat and interpolation.
	/// </returns>
	public virtual Bitmap GetFusedBitmap(int frameIndex, int requiredWidth, int requiredHeight, int requiredBlendingLevel, [MarshalAs(UnmanagedType.U1)] bool requiredPIP, PixelFormat requiredPixelFormat, InterpolationMode requiredIRInterpolation, InterpolationMode requiredVLInterpolation)
	{
		// This shortened form disables sharpening (0 with null settings) and uses NaN for the
		// current rotation angle.
		return GetFusedBitmap(frameIndex, requiredWidth, requiredHeight, requiredBlendingLevel, requiredPIP, 0, null, requiredPixelFormat, requiredIRInterpolation, requiredVLInterpolation, float.NaN);
	}

	/// <summary>
	/// Gets a bitmap that is a fusion of registered Visible Light and IR images in the first frame.
	/// This function is a shortened version of GetFusedBitmap() method, which allows to omit some rare used 
	/// parameters (useImageSharpening, imageSharpeningModeSettings and rotationAngle). 
	/// </summary>
	/// <param name="requiredWidth">
	/// Width of the image to obtain.  If the bitmap size is set to negative value, 
	/// the width of the required bitmap will be set to the natural image width.
	/// </param>
	/// <param name="requiredHeight">
	/// Height of the image to obtain.  If the bitmap size is set to zero or negative value, 
	/// the height of the required bitmap will be set to the natural image height.
	/// </param>
	/// <param name="requiredPixelFormat">Bitmap pixel format, represented by a PixelFormat.</param>
	/// <param name="requiredBlendingLevel">
	/// A value between 0 and 255 that identifies how much Visible Light image is blended into the IR bitmap.
	/// A value of 0 means that only IR part of the image will be used.  A value of 255 means that 
	/// the IR bitmap shows only Visible Light image.  All values between 0 and 255 are valid, showing some level
	/// of IR image blended into Visible Light image.
	/// </param>
	/// <param name="requiredPIP">
	/// A flag that, if set to "true", specifies that the IR image must be returned in the PIP (Picture-In-Picture)
	/// mode.  "PIP" mode means that the area that represents the IR imaging sensor FOV is moved into a small
	/// window located somewhere within the Visible Light image.When the flag is set to "false", the image 
	/// is returned in FS (Full Screen) mode.  In this mode, the normal IR imaging sensor FOV area is expanded 
	/// via interpolation to the whole IR image rectangle. This mode effectively results into the IR image
	/// displayed in a "digitally zoomed in" fashion.  PIP flag is valid only when 
	/// the image in the file is in PIP mode (that is, IRAccess.IRImg5.IsPIPModeSupported property is "true").
	/// For all other images this flag is ignored and image is provided in a format native to what has been
	/// established in the IR camera.
	/// </param>
	/// <param name="requiredIRInterpolation">
	/// Interpolation mode for the IR portion of the bitmap, represented by the InterpolationMode.
	/// Only the following interpolation mode selectors are currently supported by the IR camera: 
	/// <br>- Bicubic </br>
	/// <br>- Bilinear </br> 
	/// <br>- Default </br>
	/// <br>- High </br> 
	/// <br>- HighQualityBicubic </br>
	/// <br>- HighQualityBilinear </br> 
	/// <br>- Low </br> 
	/// <br>- NearestNeighbor </br>
	/// </param>
	/// <param name="requiredVLInterpolation">
	/// Interpolation mode for the VL portion of the bitmap, represented by the InterpolationMode.
	/// Only the following interpolation mode selectors are currently supported by the IR camera: 
	/// <br>- Bicubic </br> 
	/// <br>- Bilinear </br>
	/// <br>- Default </br>
	/// <br>- High </br> 
	/// <br>- HighQualityBicubic </br> 
	/// <br>- HighQualityBilinear </br>
	/// <br>- Low </br>
	/// <br>- NearestNeighbor </br>
	/// </param>
	/// <remarks>
	/// <br>- To learn what interpolation modes are supported by the current image, use IRImg5.IsSupportedIRInterpolationMode() and
	/// IRImg5.IsSupportedVLInterpolationMode() methods.</br>
	/// <br>- To learn what pixel formats are supported by the current image, use IRImg5.IsSupportedPixelFormat() method.</br>
	/// </remarks>
	/// <returns>
	/// A Bitmap of the specified width, height, bitformat and interpolation.
	/// </returns>
	public virtual Bitmap GetFusedBitmap(int requiredWidth, int requiredHeight, int requiredBlendingLevel, [MarshalAs(UnmanagedType.U1)] bool requiredPIP, PixelFormat requiredPixelFormat, InterpolationMode requiredIRInterpolation, InterpolationMode requiredVLInterpolation)
	{
		return GetFusedBitmap(0, requiredWidth, requiredHeight, requiredBlendingLevel, requiredPIP, requiredPixelFormat, requiredIRInterpolation, requiredVLInterpolation);
	}

	/// <summary>
	/// Gets a bitmap that is a fusion of registered Visible Light and IR images in the specified frame.
	/// Currently this function is functionally identical to GetFusedBitmap() method, except the bitmap is being constructed
	/// based entirely on the settings that are currently set on the file by IIRBitmapGenerationSettings interface.
	/// So, this function is a simple version of the GetFusedBitmap() function,
	/// which allows specifying several rare-using parameters. In the context of this function, these parameters
	/// are implicitly specified via settings currently done on the file object by IIRBitmapGenerationSettings interface.
	/// </summary>
	/// <param name="frameIndex">
	/// Zero-based index of the frame in the multi-frame object to get.  Negative value means that the bitmap for the "current" frame should be provided.
	/// For still image objects this parameter is ignored.
	/// </param>
	/// <param name="bmpType">A buffer type of GDI bitmap to get</param>
	/// <param name="requiredWidth">
	/// Width of the image to obtain.  If the bitmap size is set to negative value, 
	/// the width of the required bitmap will be set to the natural image width.
	/// </param>
	/// <param name="requiredHeight">
	/// Height of the image to obtain.  If the bitmap size is set to zero or negative value, 
	/// the height of the required bitmap will be set to the natural image height.
	/// </param>
	/// <param name="requiredBlendingLevel">
	/// A value between 0 and 255 that identifies how much Visible Light image is blended into the IR bitmap.
	/// A value of 0 means that only IR part of the image will be used.  A value of 255 means that 
	/// the IR bitmap shows only Visible Light image.  All values between 0 and 255 are valid, showing some level
	/// of IR image blended into Visible Light image.
	/// </param>
	/// <remarks>
	/// <br>- The bitmap will be provided in the format, with interpolation mode and with PIP/FS preferences that are specified 
	/// for the bitmap via IIRBitmapGenerationSettings interface.</br>
	/// </remarks>
	/// <returns>
	/// A GDI bitmap with required width, height, bitformat and interpolation.
	/// </returns>
	public virtual object GetFusedBitmap(int frameIndex, BITMAP_OBJECT_TYPE bmpType, int requiredWidth, int requiredHeight, int requiredBlendingLevel)
	{
		Bitmap bmp = null;
		// The PIP mode used is the current effective PIPMode, including any override.
		bmp = GetFusedBitmap(frameIndex, requiredWidth, requiredHeight, requiredBlendingLevel, PIPMode, _bmpGenerationSettings.BitmapFormat, _bmpGenerationSettings.IRPortionInterpolationMode, _bmpGenerationSettings.VLPortionInterpolationMode);
		return BmpConverter.ConvertBitmap2SpecifiedType(ref bmp, bmpType, _bmpGenerationSettings.BitmapObjectType);
	}

	/// <summary>
	/// Gets a bitmap that is a fusion of registered Visible Light and IR images in the specified frame.
	/// Currently this function is functionally identical to GetFusedBitmap() method, except the bitmap is being constructed
	/// based entirely on the settings that are currently set on the file by IIRBitmapGenerationSettings interface.
	/// So, this function is a simple version of the GetFusedBitmap() function,
	/// which allows specifying several rare-using parameters. In the context of this function, these parameters
	/// are implicitly specified via settings currently done on the file object by IIRBitmapGenerationSettings interface.
	/// </summary>
	/// <param name="bmpType">A buffer type of GDI bitmap to get</param>
	/// <param name="requiredWidth">
	/// Width of the image to obtain.  If the bitmap size is set to negative value, 
	/// the width of the required bitmap will be set to the natural image width.
	/// </param>
	/// <param name="requiredHeight">
	/// Height of the image to obtain.  If the bitmap size is set to zero or negative value, 
	/// the height of the required bitmap will be set to the natural image height.
	/// </param>
	/// <param name="requiredBlendingLevel">
	/// A value between 0 and 255 that identifies how much Visible Light image is blended into the IR bitmap.
	/// A value of 0 means that only IR part of the image will be used.  A value of 255 means that 
	/// the IR bitmap shows only Visible Light image.  All values between 0 and 255 are valid, showing some level
	/// of IR image blended into Visible Light image.
	/// </param>
	/// <remarks>
	/// <br>- The bitmap will be provided in the format, with interpolation mode and with PIP/FS preferences that are specified 
	/// for the bitmap via IIRBitmapGenerationSettings interface.</br>
	/// </remarks>
	/// <returns>
	/// A GDI bitmap with required width, height, bitformat and interpolation.
	/// </returns>
	public virtual object GetFusedBitmap(BITMAP_OBJECT_TYPE bmpType, int requiredWidth, int requiredHeight, int requiredBlendingLevel)
	{
		return GetFusedBitmap(0, bmpType, requiredWidth, requiredHeight, requiredBlendingLevel);
	}

	/// <summary>
	/// Gets the temperature at the specified sensor coordinates.
	/// </summary>
	/// <param name="sensorCol">The column index on the sensor (zero-based).</param>
	/// <param name="sensorRow">The row index on the sensor (zero-based).</param>
	/// <param name="desiredTempUnits">Desired temperature units for the temperature value to be returned.</param>
	/// <returns>A single precision floating point value that specifies the temperature value in the requested units.</returns>
	public virtual double GetIRSensorTemp(int frameIndex, int sensorCol, int sensorRow, TemperatureUnit desiredTempUnits)
	{
		IRImageBase imageObj = _imageObj;
		// The current emissivity, background temperature and transmission coefficient are read at
		// the time of the call, so later changes to them affect later readings.
		float transmissionCorrectionCoeff = imageObj.GetIRSensor().GetTransmissionCorrectionCoeff();
		return _imageObj.GetIRSensorTemp(frameIndex, sensorCol, sensorRow, imageObj.GetEmissivity(), imageObj.GetBackgroundTempC(), transmissionCorrectionCoeff, desiredTempUnits);
	}

	/// <summary>
	/// Gets the temperature at the specified sensor coordinates.
	/// This is a function with the same semantic as IIRSensorTemp_Public2(), except it works with the first image frame.
	/// </summary>
	/// <param name="sensorCol">The column index on the sensor (zero-based).</param>
	/// <param name="sensorRow">The row index on the sensor (zero-based).</param>
	/// <param name="desiredTempUnits">Desired temperature units for the temperature value to be returned.</param>
	/// <returns>A single precision floating point value that specifies the temperature value in the requested units.</returns>
	public virtual double GetIRSensorTemp(int sensorCol, int sensorRow, TemperatureUnit desiredTempUnits)
	{
		return GetIRSensorTemp(0, sensorCol, sensorRow, desiredTempUnits);
	}

	/// <summary>
	/// Gets the temperature at the specified sensor coordinates,
	/// with the temperature calculation will be executed with the given set of values of emissivity and background temp.
	/// </summary>
	/// <param name="sensorCol">The column index on the sensor (zero-based).</param>
	/// <param name="sensorRow">The row index on the sensor (zero-based).</param>
	/// <param name="emissivity">An emissivity value to be used for temperature computation.</param>
	/// <param name="bgTempC">A background temperature value (in Celsius) to be used for temperature computation.</param>
	/// <param name="desiredTempUnits">Desired temperature units for the temperature value to be returned.</param>
	/// <returns>A single precision floating point value that specifies the temperature value in the requested units.</returns>
	public virtual double GetIRSensorTempEx(int frameIndex, int sensorCol, int sensorRow, double emissivity, double bgTempC, TemperatureUnit desiredTempUnits)
	{
		float transmissionCorrectionCoeff = _imageObj.GetIRSensor().GetTransmissionCorrectionCoeff();
		// The caller's values are narrowed to float before use, so any precision beyond single
		// precision is lost.
		return _imageObj.GetIRSensorTemp(frameIndex, sensorCol, sensorRow, (float)emissivity, (float)bgTempC, transmissionCorrectionCoeff, desiredTempUnits);
	}

	/// <summary>
	/// Gets the temperature at the specified sensor coordinates,
	/// with the temperature calculation will be executed with the given set of values of emissivity and background temp.
	/// This is a function with the same semantic as IIRSensorTempEx_Public2, except it works with the first image frame.
	/// </summary>
	/// <param name="sensorCol">The column index on the sensor (zero-based).</param>
	/// <param name="sensorRow">The row index on the sensor (zero-based).</param>
	/// <param name="emissivity">An emissivity value to be used for temperature computation.</param>
	/// <param name="bgTempC">A background temperature value (in Celsius) to be used for temperature computation.</param>
	/// <param name="desiredTempUnits">Desired temperature units for the temperature value to be returned.</param>
	/// <returns>A single precision floating point value that specifies the temperature value in the requested units.</returns>
	public virtual double GetIRSensorTempEx(int sensorCol, int sensorRow, double emissivity, double bgTempC, TemperatureUnit desiredTempUnits)
	{
		return GetIRSensorTempEx(0, sensorCol, sensorRow, emissivity, bgTempC, desiredTempUnits);
	}

	/// <summary>
	/// Gets the temperature at the specified coordinates on the IR bitmap.
	/// </summary>
	/// <param name="bitmapCol">The column index on the IR bitmap (zero-based).</param>
	/// <param name="bitmapRow">The row index on the IR bitmap (zero-based).</param>
	/// <param name="desiredTempUnits">Desired temperature units for the temperature value to be returned.</param>
	/// <remarks>
	/// This function is similar to GetIRSensorTemp, except that it operates on bitmap coordinates rather than on raw sensor ones.
	/// </remarks>
	/// <returns>A single precision floating point value that specifies the temperature value in the requested units.</returns>
	public virtual double GetIRImageBitmapTemp(int bitmapCol, int bitmapRow, TemperatureUnit desiredTempUnits)
	{
		IRImageBase imageObj = _imageObj;
		float transmissionCorrectionCoeff = imageObj.GetIRSensor().GetTransmissionCorrectionCoeff();
		return _imageObj.GetIRImageBitmapTemp(bitmapCol, bitmapRow, imageObj.GetEmissivity(), imageObj.GetBackgroundTempC(), transmissionCorrectionCoeff, desiredTempUnits);
	}

	/// <summary>
	/// Gets the temperature at the specified coordinates on the IR bitmap,
	/// with the temperature calculation will be executed with the given set of values of emissivity and background temp.
	/// </summary>
	/// <param name="bitmapCol">The column index on the IR bitmap (zero-based).</param>
	/// <param name="bitmapRow">The row index on the IR bitmap (zero-based).</param>
	/// <param name="emissivity">An emissivity value to be used for temperature computation.</param>
	/// <param name="bgTempC">A background temperature value (in Celsius) to be used for temperature computation.</param>
	/// <param name="desiredTempUnits">Desired temperature units for the temperature value to be returned.</param>
	/// <remarks>
	/// This function is similar to GetIRSensorTemp, except that it operates on bitmap coordinates rather than on raw sensor ones.
	/// </remarks>
	/// <returns>A single precision floating point value that specifies the temperature value in the requested units.</returns>
	public virtual double GetIRImageBitmapTempEx(int bitmapCol, int bitmapRow, double emissivity, double bgTempC, TemperatureUnit desiredTempUnits)
	{
		float transmissionCorrectionCoeff = _imageObj.GetIRSensor().GetTransmissionCorrectionCoeff();
		return _imageObj.GetIRImageBitmapTemp(bitmapCol, bitmapRow, (float)emissivity, (float)bgTempC, transmissionCorrectionCoeff, desiredTempUnits);
	}

	/// <summary>
	/// Gets the standard marker determined by the specified type.
	/// </summary>
	/// <param name="stdMarkerType">The type of the standard marker to find.</param>
	/// <returns>The standard marker.</returns>
	public virtual IRMarker GetStdMarker(IR_MARKER_TYPE stdMarkerType)
	{
		switch (stdMarkerType)
		{
		case IR_MARKER_TYPE.STD_CENTER_POINT:
			return _centerPoint;
		case IR_MARKER_TYPE.STD_CENTER_BOX:
			return _centerBox;
		case IR_MARKER_TYPE.STD_HOTTEST_POINT:
			return _hotPoint;
		case IR_MARKER_TYPE.STD_COLDEST_POINT:
			return _coldPoint;
		case IR_MARKER_TYPE.STD_FULL_IR_SENSOR:
			return _fullIRSensorBox;
		default:
			// Only the five standard types are accepted; user-defined types throw
			// ArgumentException.
			throw new ArgumentException("stdMarkerType");
		}
	}

	/// <summary>
	/// Gets the count of markers that have the specified type.
	/// </summary>
	/// <param name="userDefinedMarkerType">The type of the user defined marker.</param>
	/// <returns>The count of markers with the specified type.</returns>
	public virtual int GetMarkerCount(IR_MARKER_TYPE userDefinedMarkerType)
	{
		int idx;
		int count;
		count = 0;
		idx = 0;
		// The do/while is guarded by the count check, so an empty list returns 0 without indexing.
		if (0 < _userDefinedMarkers.Count)
		{
			do
			{
				if (((IRMarker)_userDefinedMarkers[idx]).Type == userDefinedMarkerType)
				{
					count++;
				}
				idx++;
			}
			while (idx < _userDefinedMarkers.Count);
		}
		return count;
	}

	/// <summary>
	/// Gets the point marker by its zero-based index.
	/// </summary>
	/// <param name="pointMarkerIndex">The zero-based index of the point marker to find.</param>
	/// <returns>
	/// The point marker with the specified index.NULL if marker have not been found.
	/// <br>Are applied to all the rest of markers types.</br>
	/// </returns>
	public virtual IRMarker GetPointMarkerByIndex(int pointMarkerIndex)
	{
		return GetMarkerByIndex(IR_MARKER_TYPE.POINT, pointMarkerIndex);
	}

	/// <summary>
	/// Gets the Rectangle marker by its zero-based index.
	/// </summary>
	/// <param name="rectMarkerIndex">The zero-based index of the rectangle marker to find.</param>
	/// <returns>
	/// The rectangle marker with the specified index.NULL if marker have not been found.
	/// <br>Are applied to all the rest of markers types.</br>
	/// </returns>
	public virtual IRMarker GetRectangleMarkerByIndex(int rectMarkerIndex)
	{
		return GetMarkerByIndex(IR_MARKER_TYPE.RECTANGLE, rectMarkerIndex);
	}

	/// <summary>
	/// Gets the Ellipse marker by its zero-based index.
	/// </summary>
	/// <param name="markerIndex">The zero-based index of the Ellipse marker to find.</param>
	/// <returns>
	/// The Ellipse marker with the specified index.NULL if marker have not been found.
	/// <br>Are applied to all the rest of markers types.</br>
	/// </returns>
	public virtual IRMarker GetEllipseMarkerByIndex(int markerIndex)
	{
		return GetMarkerByIndex(IR_MARKER_TYPE.ELLIPSE, markerIndex);
	}

	/// <summary>
	/// Gets the Polygon marker by its zero-based index.
	/// </summary>
	/// <param name="markerIndex">The zero-based index of the Polygon marker to find.</param>
	/// <returns>
	/// The Polygon marker with the specified index.NULL if marker have not been found.
	/// <br>Are applied to all the rest of markers types.</br>
	/// </returns>
	public virtual IRMarker GetPolygonMarkerByIndex(int markerIndex)
	{
		return GetMarkerByIndex(IR_MARKER_TYPE.POLYGON, markerIndex);
	}

	/// <summary>
	/// Gets the Line marker by its zero-based index.
	/// </summary>
	/// <param name="markerIndex">The zero-based index of the Line marker to find.</param>
	/// <returns>
	/// The Line marker with the specified index.NULL if marker have not been found.
	/// <br>Are applied to all the rest of markers types.</br>
	/// </returns>
	public virtual IRMarker GetLineMarkerByIndex(int markerIndex)
	{
		return GetMarkerByIndex(IR_MARKER_TYPE.LINE, markerIndex);
	}

	/// <summary>
	/// Gets the marker statistics.
	/// </summary>
	/// <param name="markerList">The marker list for which get statistic.</param>
	/// <param name="statsTypes">The statistics types.</param>
	/// <param name="frameSkipCount">
	/// The count of frames to skip for estimation.
	/// The parameter is ignored for still IR image.
	/// </param>
	/// <param name="resultsArray">
	/// An output two-dimensional array filled with floating point values corresponding to
	/// markers statistics in the coordinate [m,n],
	/// where 'm' is the marker index as it has been specified in the 'markerList' parameter,
	/// and 'n' is the statistic type as it has been specified in the 'statsTypes' parameter.
	/// Must be pre-allocated to hold the expected amount of floating point values.
	/// </param>
	/// <returns>Always -1.</returns>
	public virtual int GetMarkerStatistics(IRMarker[] markerList, MarkerStatisticType[] statsTypes, int frameSkipCount, float[][] resultsArray)
	{
		return -1;
	}

	/// <summary>
	/// Gets the user defined marker count.
	/// </summary>
	/// <returns>The count of user defined markers.</returns>
	public virtual int GetUserDefinedMarkerCount()
	{
		int result = 0;
		ArrayList userDefinedMarkers = _userDefinedMarkers;
		if (null != userDefinedMarkers)
		{
			result = userDefinedMarkers.Count;
		}
		return result;
	}

	/// <summary>
	/// Gets the user-defined marker by its zero-based index.
	/// </summary>
	/// <param name="pointMarkerIndex">The zero-based index of the marker to find.</param>
	/// <returns>
	/// The marker with the specified index.NULL if marker have not been found.
	/// </returns>
	public virtual IRMarker GetUserDefinedMarkerByIndex(int pointMarkerIndex)
	{
		int userDefinedMarkerCount = GetUserDefinedMarkerCount();
		// Indices outside 0 to count-1 throw IndexOutOfRangeException.
		if (pointMarkerIndex >= 0 && pointMarkerIndex < userDefinedMarkerCount)
		{
			return (IRMarker2)_userDefinedMarkers[pointMarkerIndex];
		}
		throw new IndexOutOfRangeException("markerIndex");
	}

	/// <summary>
	/// Creates a new marker with the specified properties.
	/// </summary>
	/// <param name="userDefinedMarkerType">Type of user defined marker. Only Point, Rectangle and Ellipse Marker Types are Supported.</param>
	/// <param name="markerLocation">The coordinates of the marker location. Of Point type when marker is Point Type, of Rectangle type otherwise</param>
	/// <param name="markerName">The name of the marker to display on the image. May be null.</param>
	/// <param name="visible">if set to <c>true</c> the specified marker makes visible.</param>
	/// <param name="sensorLocation">
	/// if set to <c>true</c> the 'markerLocation' parameter specifies the coordinates on the IR sensor.
	/// If set to <c>false</c> then 'markerLocation' specifies coordinates on the displayed IR bitmap.
	/// </param>
	/// <returns>
	/// The newly created marker.
	/// </returns>
	public virtual IRMarker CreateMarker(IR_MARKER_TYPE userDefinedMarkerType, ref Rectangle markerLocation, string markerName, [MarshalAs(UnmanagedType.U1)] bool visible, [MarshalAs(UnmanagedType.U1)] bool sensorLocation)
	{
		return CreatePointRectEllipseMarker(userDefinedMarkerType, markerLocation, markerName, visible, sensorLocation);
	}

	/// <summary>
	/// Deletes the specified marker.
	/// </summary>
	/// <param name="marker">The marker to delete.</param>
	/// <exception cref="System.ArgumentNullException">marker</exception>
	/// <exception cref="System.ArgumentException">
	/// Marker has already been deleted
	/// </exception>
	/// <exception cref="IRAccessLibException">
	/// Unable to find marker
	/// </exception>
	public virtual void DeleteMarker(IRMarker marker)
	{
		if ((object)marker == null)
		{
			throw new ArgumentNullException("marker");
		}
		if (marker.IsOrphan)
		{
			throw new ArgumentException("Marker has already been deleted");
		}
		if (marker.IsStandard)
		{
			throw new ArgumentException("Standard marker can't be deleted");
		}
		// Only markers created by this library are accepted; the cast throws InvalidCastException
		// for any other IRMarker implementation.
		IRMarkerImpl iRMarkerImpl = (IRMarkerImpl)marker;
		ArrayList userDefinedMarkers = _userDefinedMarkers;
		int index;
		if (userDefinedMarkers == null || (index = userDefinedMarkers.IndexOf(iRMarkerImpl)) < 0)
		{
			throw new IRAccessLibException("Unable to find marker");
		}
		// Order matters: the image-side marker is deleted first, then the list entry is removed,
		// and finally the wrapper is orphaned so later use of it is detected as IsOrphan.
		_imageObj.DeleteMarker(iRMarkerImpl.GetMarkerSetup());
		userDefinedMarkers.RemoveAt(index);
		iRMarkerImpl.MakeOrphan();
	}

	/// <summary>
	/// Deletes the specified markers.
	/// </summary>
	/// <param name="typeOfMarkersToDelete">The type of markers to delete.</param>
	/// <returns>The count of really deleted markers.</returns>
	/// <exception cref="System.ArgumentException"> typeOfMarkersToDelete</exception>
	public virtual int DeleteSpecifiedMarkers(IR_MARKER_TYPE typeOfMarkersToDelete)
	{
		int slotIdx;
		int markerIdx;
		SegmentType segmentType;
		switch (typeOfMarkersToDelete)
		{
		case IR_MARKER_TYPE.POINT:
			segmentType = SegmentType.POINT_MARK_DATA;
			break;
		case IR_MARKER_TYPE.RECTANGLE:
			segmentType = SegmentType.RECT_MARK_DATA;
			break;
		case IR_MARKER_TYPE.LINE:
			segmentType = SegmentType.LINE_MARK_DATA;
			break;
		case IR_MARKER_TYPE.ELLIPSE:
			segmentType = SegmentType.ELLIPSE_MARK_DATA;
			break;
		case IR_MARKER_TYPE.POLYGON:
			segmentType = SegmentType.POLYGON_MARK_DATA;
			break;
		default:
			throw new ArgumentException("typeOfMarkersToDelete");
		}
		// First pass: orphan each matching marker and null its slot instead of removing it.
		// Removing here would shift later entries down under the forward index and skip one.
		markerIdx = 0;
		if (0 < _userDefinedMarkers.Count)
		{
			do
			{
				IRMarker iRMarker = (IRMarker)_userDefinedMarkers[markerIdx];
				if (iRMarker.Type == typeOfMarkersToDelete)
				{
					((IRMarkerImpl)iRMarker).MakeOrphan();
					_userDefinedMarkers[markerIdx] = null;
				}
				markerIdx++;
			}
			while (markerIdx < _userDefinedMarkers.Count);
		}
		// Second pass runs backwards, so RemoveAt never moves an entry that is still to be
		// visited. removedCount counts the removed null slots, and that count is returned as the number of
		// deleted markers.
		int removedCount = 0;
		slotIdx = _userDefinedMarkers.Count - 1;
		if (slotIdx >= 0)
		{
			object marker;
			do
			{
				marker = _userDefinedMarkers[slotIdx];
				if (null == marker)
				{
					_userDefinedMarkers.RemoveAt(slotIdx);
					removedCount++;
				}
				slotIdx--;
			}
			while (slotIdx >= 0);
		}
		// The image object is cleared for the whole segment type only after the managed list is
		// purged. The call is made even when no managed marker of the type was found.
		_imageObj.DeleteAllMarkers((int)segmentType);
		return removedCount;
	}

	/// <summary>
	/// Gets a value that identifies whether the PIP mode is supported or not.
	/// </summary>
	public virtual bool IsPIPModeSupported
	{
		[return: MarshalAs(UnmanagedType.U1)]
		get
		{
			return _imageObj.IsPIPModeSupported();
		}
	}

	/// <summary>
	/// Gets a value that identifies whether the PIP mode is required or not.
	/// </summary>
	public virtual bool IsPIPModeRequired
	{
		[return: MarshalAs(UnmanagedType.U1)]
		get
		{
			return _imageObj.IsPIPModeRequired();
		}
	}

	/// <summary>
	/// Gets a value that identifies whether the FS mode is required or not.
	/// </summary>
	public virtual bool IsFSModeRequired
	{
		[return: MarshalAs(UnmanagedType.U1)]
		get
		{
			return _imageObj.IsFSModeRequired();
		}
	}

	/// <summary>
	/// Gets a value that identifies whether the infrared image is annotated.
	/// </summary>
	public virtual bool IsAnnotated
	{
		[return: MarshalAs(UnmanagedType.U1)]
		get
		{
			// The image counts as annotated only if some annotation is selected.
			object firstSelectedAnnotation = Annotations.GetFirstSelectedAnnotation();
			int hasSelection;
			if (firstSelectedAnnotation == null)
			{
				hasSelection = 0;
			}
			else
			{
				hasSelection = 1;
			}
			return hasSelection != 0;
		}
	}

	/// <summary>
	/// Gets a collection of annotations.
	/// </summary>
	public virtual IRAnnotationsBlock Annotations
	{
		get
		{
			IRAnnotationsBlockObject iRAnnotationsBlockObject;
			IRAnnotationsBlockObject iRAnnotationsBlockObject3 = _annotationsBlock;
			if (iRAnnotationsBlockObject3 != null)
			{
				return iRAnnotationsBlockObject3;
			}
			string privatePropertyInternal = GetPrivatePropertyInternal(PrivatePropertiesContainer._aGuid, true);
			// The annotations block is built once from the stored private property. A missing or
			// empty value falls back to the empty block XML, so the getter never parses an empty
			// string.
			if (string.IsNullOrEmpty(privatePropertyInternal))
			{
				privatePropertyInternal = IRAnnotationsBlockObject.EMPTY_ANNOTATIONS_BLOCK_XML;
			}
			iRAnnotationsBlockObject = new IRAnnotationsBlockObject(this, IR_OBJECT_TYPE.IR_IMAGE, privatePropertyInternal);
			_annotationsBlock = iRAnnotationsBlockObject;
			return iRAnnotationsBlockObject;
		}
	}

	/// <summary>
	/// Gets or sets image comments
	/// </summary>
	public virtual string Comments
	{
		get
		{
			return _imageObj.GetComments();
		}
		set
		{
			_imageObj.SetComments(value);
		}
	}

	/// <summary>
	/// Gets a collection of IR Sensor Field Of View (FOV) properties for a thermography device.
	/// </summary>
	public virtual ISensorFOV IRSensorFOV
	{
		get
		{
			SensorFOVProxy sensorFOVProxy;
			ISensorFOV irSensorFOV = _irSensorFOV;
			if (irSensorFOV != null)
			{
				return irSensorFOV;
			}
			sensorFOVProxy = new SensorFOVProxy(_imageObj.GetIRSensorFOVControl());
			_irSensorFOV = sensorFOVProxy;
			return sensorFOVProxy;
		}
	}

	/// <summary>
	/// Gets a collection of Visible Light Sensor Field Of View (FOV) properties for a thermography device.
	/// </summary>
	public virtual ISensorFOV VLSensorFOV
	{
		get
		{
			SensorFOVProxy sensorFOVProxy;
			ISensorFOV vLSensorFOV = _vlSensorFOV;
			if (vLSensorFOV != null)
			{
				return vLSensorFOV;
			}
			SensorFOV vLSensorFOVControl = _imageObj.GetVLSensorFOVControl();
			// When there is no VL sensor, null is returned and not cached, so the next call asks
			// the image again.
			if (vLSensorFOVControl == null)
			{
				return _vlSensorFOV;
			}
			sensorFOVProxy = new SensorFOVProxy(vLSensorFOVControl);
			_vlSensorFOV = sensorFOVProxy;
			return sensorFOVProxy;
		}
	}

	/// <summary>
	/// Gets the IR camera family that has been used to create this image.
	/// </summary>
	public virtual IR_CAMERA_FAMILY IRCameraFamily
	{
		get
		{
			return _imageObj.GetIRCameraFamily();
		}
	}

	/// <summary>
	/// Gets a value that identifies whether the IR camera supports the "IRCameraBehaviorMode" behavior.
	/// </summary>
	public virtual bool IsSupportedIRCameraBehaviorMode
	{
		[return: MarshalAs(UnmanagedType.U1)]
		get
		{
			return false;
		}
	}

	/// <summary>
	/// Gets or sets the fractional zoom value of an infrared image.
	/// </summary>
	public virtual float FractionalZoom
	{
		get
		{
			return _imageObj.GetCurrentFractionalZoom();
		}
		set
		{
			StartAccumulatingChanges();
			try
			{
				ChangeFractionalZoom(thowOnInvalidZoom: true, value);
			}
			catch (Exception)
			{
				StopAccumulatingChanges(fireChanges: false);
				throw;
			}
			StopAccumulatingChanges(fireChanges: true);
		}
	}

	/// <summary>
	/// Gets the size of the picture-in-picture area.
	/// </summary>
	public virtual Size GetPIPAreaSize()
	{
		Size result = default(Size);
		Rectangle sensorPixelsRect = _imageObj.GetSensorPixelsRect(expandedData: true);
		// The size is taken from the PIP-scaled sensor pixel rectangle, not from the bitmap.
		result = new Size(sensorPixelsRect.Width, sensorPixelsRect.Height);
		return result;
	}

	/// <summary>
	/// Maps the IR bitmap points into IR sensor points.
	/// </summary>
	/// <param name="pointsOnIRBitmap">The points on IR bitmap.</param>
	/// <param name="floatZoom">Float zoom value.</param>
	/// <param name="pipMode">if set to <c>true</c> then PIP mode is used.</param>
	/// <returns>Count of actually converted points.</returns>
	public virtual ulong MapIRBitmapPoints2IRSensorPoints(ref Point[] pointsOnIRBitmap, float floatZoom, [MarshalAs(UnmanagedType.U1)] bool pipMode)
	{
		Point[] points = pointsOnIRBitmap;
		if (points == null)
		{
			throw new ArgumentNullException("pointsOnIRBitmap");
		}
		// The array is mapped in place, and the returned count may be lower than the array length.
		// Re-assigning the ref parameter keeps the caller's reference to the same array.
		ulong result = _imageObj.MapIRImageBitmapPointsIntoIRSensorPoints(points, points.Length, floatZoom, pipMode);
		pointsOnIRBitmap = points;
		return result;
	}

	/// <summary>
	/// Maps the IR sensor points into IR bitmap points.
	/// </summary>
	/// <param name="pointsOnIRSensor">The points on IR sensor.</param>
	/// <param name="floatZoom">Float zoom value.</param>
	/// <param name="pipMode">if set to <c>true</c> then PIP mode is used.</param>
	/// <returns>Count of actually converted points.</returns>
	public virtual ulong MapIRSensorPoints2IRBitmapPoints(ref Point[] pointsOnIRSensor, float floatZoom, [MarshalAs(UnmanagedType.U1)] bool pipMode)
	{
		Point[] points = pointsOnIRSensor;
		if (points == null)
		{
			throw new ArgumentNullException("pointsOnIRSensor");
		}
		ulong result = _imageObj.MapIRSensorPointsIntoIRImageBitmapPoints(points, points.Length, floatZoom, pipMode);
		pointsOnIRSensor = points;
		return result;
	}

	/// <summary>
	/// Maps the IR bitmap rectangles into IR sensor rectangles.
	/// </summary>
	/// <param name="rectsOnIRBitmap">The rectangles on IR bitmap.</param>
	/// <param name="floatZoom">Float zoom value.</param>
	/// <param name="pipMode">if set to <c>true</c> the PIP mode is used.</param>
	/// <returns>Count of actually converted rectangles.</returns>
	public virtual ulong MapIRBitmapRects2IRSensorRects(ref Rectangle[] rectsOnIRBitmap, float floatZoom, [MarshalAs(UnmanagedType.U1)] bool pipMode)
	{
		Rectangle[] rects = rectsOnIRBitmap;
		if (rects == null)
		{
			throw new ArgumentNullException("rectsOnIRBitmap");
		}
		ulong result = _imageObj.MapIRImageBitmapRectsIntoIRSensorRects(rects, rects.Length, floatZoom, pipMode);
		rectsOnIRBitmap = rects;
		return result;
	}

	/// <summary>
	/// Maps the IR sensor rectangles into IR bitmap rectangles.
	/// </summary>
	/// <param name="rectsOnIRSensor">The rectangles on IR sensor.</param>
	/// <param name="floatZoom">Float zoom value.</param>
	/// <param name="pipMode">if set to <c>true</c> then PIP mode is used.</param>
	/// <returns>Count of actually converted rectangles.</returns>
	public virtual ulong MapIRSensorRects2IRBitmapRects(ref Rectangle[] rectsOnIRSensor, float floatZoom, [MarshalAs(UnmanagedType.U1)] bool pipMode)
	{
		Rectangle[] rects = rectsOnIRSensor;
		if (rects == null)
		{
			throw new ArgumentNullException("rectsOnIRSensor");
		}
		ulong result = _imageObj.MapIRSensorRectsIntoIRImageBitmapRects(rects, rects.Length, floatZoom, pipMode);
		rectsOnIRSensor = rects;
		return result;
	}

	/// <summary>
	/// Maps the IR bitmap point to IR sensor point.
	/// </summary>
	/// <param name="ptOnIRBitmap">The point on IR bitmap.</param>
	/// <param name="ptOnIRSensor">The point on the IR sensor.</param>
	/// <returns>True on success.</returns>
	[return: MarshalAs(UnmanagedType.U1)]
	public virtual bool MapIRBitmapPoint2IRSensorPoint(ref Point ptOnIRBitmap, out Point ptOnIRSensor)
	{
		ptOnIRSensor = new Point();
		return _imageObj.MapIRImageBitmapPointIntoIRSensorPoint(ref ptOnIRBitmap, ref ptOnIRSensor);
	}

	/// <summary>
	/// Maps the IR sensor point to IR bitmap point.
	/// </summary>
	/// <param name="ptOnIRSensor">The point on a sensor.</param>
	/// <param name="ptOnIRBitmap">The point on an IR bitmap.</param>
	/// <returns>True on sucess.</returns>
	[return: MarshalAs(UnmanagedType.U1)]
	public virtual bool MapIRSensorPoint2IRBitmapPoint(ref Point ptOnIRSensor, out Point ptOnIRBitmap)
	{
		ptOnIRBitmap = new Point();
		return _imageObj.MapIRSensorPointIntoIRImageBitmapPoint(ref ptOnIRSensor, ref ptOnIRBitmap);
	}

	/// <summary>
	/// Gets the value of the private property as it has been established when the image was created.
	/// </summary>
	/// <returns>The property value.</returns>
	public virtual string GetPrivatePropertyValue(Guid propertySetGuid, string keyName)
	{
		string value = string.Empty;
		string privatePropertyInternal = GetPrivatePropertyInternal(propertySetGuid, true);
		if (null != privatePropertyInternal)
		{
			// The first character of the stored value is skipped, and the rest is read as
			// comma-separated "key:value" pairs. For example, "#a:1,b:2" with key "b" gives "2". A
			// missing key, or a null value, gives an empty string.
			string str = privatePropertyInternal.Substring(1, privatePropertyInternal.Length - 1);
			string[] pairs = str.Split(',');
			for (int i = 0; i < pairs.Length; i++)
			{
				string[] keyValue = pairs[i].Split(':');
				// The first matching key wins. A pair without ':' has no element 1, so reading
				// keyValue[1] for a matching key with no value throws IndexOutOfRangeException.
				if (null != keyValue && keyValue.Length > 0 && 0 == keyName.CompareTo(keyValue[0]))
				{
					value = keyValue[1];
					break;
				}
			}
		}
		return value;
	}

	/// <summary>
	/// Gets a bitmap to use as a thumbnail.
	/// </summary>
	/// <param name="rotationAngle">Desired rotation angle; NaN means the current rotation angle.</param>
	/// <returns>
	/// A Bitmap to use as a thumbnail for the IR image.
	/// </returns>
	public virtual Bitmap GetThumbnail(float rotationAngle)
	{
		// NaN selects the current rotation angle.
		if (float.IsNaN(rotationAngle))
		{
			rotationAngle = GetCurrentRotationAngle();
		}
		return _imageObj.GetThumbnail(rotationAngle);
	}

	/// <summary>
	/// Gets the temperature values at the specified sensor pixels.
	/// </summary>
	/// <param name="tempsInDoubles">A 'false' value specifies that the output data are of type Single, otherwise the output data are of data Double.</param>
	/// <param name="rectOnSensor">The rectangle that identifies the sensor pixels area for which to obtain the temperature values.</param>
	/// <param name="desiredTempUnits">Desired temperature units for the output values.</param>
	/// <param name="average">An output parameter that will receive the average temperature over the specified sensor pixels area.</param>
	/// <param name="stdDev">An output parameter that will receive the standard deviation of the temperature over the specified sensor pixels area.</param>
	/// <param name="minTempArrayIndex">
	/// An output parameter that will receive a zero-based index of the sub-region within the original region,
	/// specified by 'rectOnSensor', corresponding to the sensor pixels with the minimal temperature value.
	/// This value is a row-major representation of the column-row values, so
	/// minTempArrayIndex = columnIndex + (rowIndex * regionWidth), where 'regionWidth' standst for the width of the region for which to obtain temperatures  data.
	/// </param>
	/// <param name="maxTempArrayIndex">
	/// An output parameter that will receive a zero-based index of the 'spot' within the original region,
	/// specified by 'rectOnSensor', corresponding to the sensor pixels with a maximum temperature value.
	/// See the description of the 'minTempArrayIndex' parameter for a note how the index value can be decoded to column and row limits.
	/// </param>
	public virtual IDisposableDataBlock GetTempMapOfIRSensor2(int frameIndex, [MarshalAs(UnmanagedType.U1)] bool tempsInDoubles, Rectangle rectOnSensor, TemperatureUnit desiredTempUnits, out double average, out double stdDev, out int minTempArrayIndex, out int maxTempArrayIndex)
	{
		IRImageBase imageObj = _imageObj;
		// Uses the current emissivity and background temperature. The frame index is not passed
		// on.
		return GetTempMapOfIRSensor2Ex(tempsInDoubles, rectOnSensor, imageObj.GetEmissivity(), imageObj.GetBackgroundTempC(), desiredTempUnits, out average, out stdDev, out minTempArrayIndex, out maxTempArrayIndex);
	}

	/// <summary>
	/// Gets the temperature values at the specified sensor pixels.
	/// </summary>
	/// <param name="tempsInDoubles">A 'false' value specifies that the output data are of type Single, otherwise the output data are of data Double.</param>
	/// <param name="rectOnSensor">The rectangle that identifies the sensor pixels area for which to obtain the temperature values.</param>
	/// <param name="desiredTempUnits">Desired temperature units for the output values.</param>
	/// <param name="average">An output parameter that will receive the average temperature over the specified sensor pixels area.</param>
	/// <param name="stdDev">An output parameter that will receive the standard deviation of the temperature over the specified sensor pixels area.</param>
	/// <param name="minTempArrayIndex">
	/// An output parameter that will receive a zero-based index of the sub-region within the original region,
	/// specified by 'rectOnSensor', corresponding to the sensor pixels with the minimal temperature value.
	/// This value is a row-major representation of the column-row values, so
	/// minTempArrayIndex = columnIndex + (rowIndex * regionWidth), where 'regionWidth' standst for the width of the region for which to obtain temperatures  data.
	/// </param>
	/// <param name="maxTempArrayIndex">
	/// An output parameter that will receive a zero-based index of the 'spot' within the original region,
	/// specified by 'rectOnSensor', corresponding to the sensor pixels with a maximum temperature value.
	/// See the description of the 'minTempArrayIndex' parameter for a note how the index value can be decoded to column and row limits.
	/// </param>
	public virtual IDisposableDataBlock GetTempMapOfIRSensor2([MarshalAs(UnmanagedType.U1)] bool tempsInDoubles, Rectangle rectOnSensor, TemperatureUnit desiredTempUnits, out double average, out double stdDev, out int minTempArrayIndex, out int maxTempArrayIndex)
	{
		return GetTempMapOfIRSensor2(0, tempsInDoubles, rectOnSensor, desiredTempUnits, out average, out stdDev, out minTempArrayIndex, out maxTempArrayIndex);
	}

	/// <summary>
	/// Gets the temperature values at the specified sensor pixels.
	/// </summary>
	/// <param name="tempsInDoubles">A 'false' value specifies that the output data are of type Single, otherwise the output data are of data Double.</param>
	/// <param name="rectOnSensor">The rectangle that identifies the sensor pixels area for which to obtain the temperature values.</param>
	/// <param name="emissivity">An emissivity value to be used for temperature computation.</param>
	/// <param name="bgTempC">A background temperature value (in Celsius) to be used for temperature computation.</param>
	/// <param name="desiredTempUnits">Desired temperature units for the output values.</param>
	/// <param name="average">An output parameter that will receive the average temperature over the specified sensor pixels area.</param>
	/// <param name="stdDev">An output parameter that will receive the standard deviation of the temperature over the specified sensor pixels area.</param>
	/// <param name="minTempArrayIndex">
	/// An output parameter that will receive a zero-based index of the sub-region within the original region,
	/// specified by 'rectOnSensor', corresponding to the sensor pixels with the minimal temperature value.
	/// This value is a row-major representation of the column-row values, so
	/// minTempArrayIndex = columnIndex + (rowIndex * regionWidth), where 'regionWidth' standst for the width of the region for which to obtain temperatures  data.
	/// </param>
	/// <param name="maxTempArrayIndex">
	/// An output parameter that will receive a zero-based index of the 'spot' within the original region,
	/// specified by 'rectOnSensor', corresponding to the sensor pixels with a maximum temperature value.
	/// See the description of the 'minTempArrayIndex' parameter for a note how the index value can be decoded to column and row limits.
	/// </param>
	public virtual IDisposableDataBlock GetTempMapOfIRSensor2Ex(int frameIndex, [MarshalAs(UnmanagedType.U1)] bool tempsInDoubles, Rectangle rectOnSensor, double emissivity, double bgTempC, TemperatureUnit desiredTempUnits, out double average, out double stdDev, out int minTempArrayIndex, out int maxTempArrayIndex)
	{
		// The frame index is not passed on, and the data is always unscaled, not PIP-scaled.
		return GetTempMapOfIRSensor3Ex(tempsInDoubles, getPIPScaledData: false, rectOnSensor, emissivity, bgTempC, desiredTempUnits, out average, out stdDev, out minTempArrayIndex, out maxTempArrayIndex);
	}

	/// <summary>
	/// Gets the temperature values at the specified sensor pixels.
	/// </summary>
	/// <param name="tempsInDoubles">A 'false' value specifies that the output data are of type Single, otherwise the output data are of data Double.</param>
	/// <param name="rectOnSensor">The rectangle that identifies the sensor pixels area for which to obtain the temperature values.</param>
	/// <param name="emissivity">An emissivity value to be used for temperature computation.</param>
	/// <param name="bgTempC">A background temperature value (in Celsius) to be used for temperature computation.</param>
	/// <param name="desiredTempUnits">Desired temperature units for the output values.</param>
	/// <param name="average">An output parameter that will receive the average temperature over the specified sensor pixels area.</param>
	/// <param name="stdDev">An output parameter that will receive the standard deviation of the temperature over the specified sensor pixels area.</param>
	/// <param name="minTempArrayIndex">
	/// An output parameter that will receive a zero-based index of the sub-region within the original region,
	/// specified by 'rectOnSensor', corresponding to the sensor pixels with the minimal temperature value.
	/// This value is a row-major representation of the column-row values, so
	/// minTempArrayIndex = columnIndex + (rowIndex * regionWidth), where 'regionWidth' standst for the width of the region for which to obtain temperatures  data.
	/// </param>
	/// <param name="maxTempArrayIndex">
	/// An output parameter that will receive a zero-based index of the 'spot' within the original region,
	/// specified by 'rectOnSensor', corresponding to the sensor pixels with a maximum temperature value.
	/// See the description of the 'minTempArrayIndex' parameter for a note how the index value can be decoded to column and row limits.
	/// </param>
	public virtual IDisposableDataBlock GetTempMapOfIRSensor2Ex([MarshalAs(UnmanagedType.U1)] bool tempsInDoubles, Rectangle rectOnSensor, double emissivity, double bgTempC, TemperatureUnit desiredTempUnits, out double average, out double stdDev, out int minTempArrayIndex, out int maxTempArrayIndex)
	{
		return GetTempMapOfIRSensor2Ex(0, tempsInDoubles, rectOnSensor, emissivity, bgTempC, desiredTempUnits, out average, out stdDev, out minTempArrayIndex, out maxTempArrayIndex);
	}

	/// <summary>
	/// The temperature map of the given sensor area of a frame, from the IR sensor with the given
	/// emissivity and background temperature (and the image's transmission); throws when the
	/// sensor cannot give it.
	/// </summary>
	public virtual IDisposableDataBlock GetTempMapOfIRSensor3Ex(int frameIndex, [MarshalAs(UnmanagedType.U1)] bool tempsInDoubles, [MarshalAs(UnmanagedType.U1)] bool getPIPScaledData, Rectangle rectOnSensor, double emissivity, double bgTempC, TemperatureUnit desiredTempUnits, out double average, out double stdDev, out int minTempArrayIndex, out int maxTempArrayIndex)
	{
		IRSensor sensor = _imageObj.GetIRSensor();
		Rectangle roi = rectOnSensor;
		int err = 0;
		average = 0;
		stdDev = 0;
		minTempArrayIndex = -1;
		maxTempArrayIndex = -1;
		using (MemoryBlockHandle tempMap = new MemoryBlockHandle(sensor.GetTempMap(frameIndex, tempsInDoubles, getPIPScaledData, (float)emissivity, sensor.GetTransmissionCorrectionCoeff(), (float)bgTempC, desiredTempUnits, ref roi, ref err, ref average, ref stdDev, ref minTempArrayIndex, ref maxTempArrayIndex)))
		{
			if (err != 0 || tempMap.GetBlock() == null)
				IRAccessLibException.ThrowIOException(null, err != 0 ? err : 8);
			int count = 0;
			return DisposableDataBlockImpl.New(new MemoryBlockHandle(tempMap), tempsInDoubles ? sizeof(double) : sizeof(float), roi, ref count);
		}
	}

	/// <summary>
	/// The temperatures of the given sensor area as an array, with the image's emissivity and
	/// background temperature.
	/// </summary>
	public virtual double[] GetTempMapOfIRSensor(Rectangle rectOnSensor, out double average, out int minTempArrayIndex, out int maxTempArrayIndex, TemperatureUnit desiredTempUnits)
	{
		return GetTempMapOfIRSensorEx(rectOnSensor, _imageObj.GetEmissivity(), _imageObj.GetBackgroundTempC(), out average, out minTempArrayIndex, out maxTempArrayIndex, desiredTempUnits);
	}

	public virtual double[] GetTempMapOfIRSensorEx(Rectangle rectOnSensor, double emissivity, double backgroundTempCelsius, out double average, out int minTempArrayIndex, out int maxTempArrayIndex, TemperatureUnit desiredTempUnits)
	{
		double stdDev;
		using (IDisposableDataBlock block = GetTempMapOfIRSensor2Ex(true, rectOnSensor, emissivity, backgroundTempCelsius, desiredTempUnits, out average, out stdDev, out minTempArrayIndex, out maxTempArrayIndex))
		{
			if (null == block)
				return null;
			double[] temps = new double[block.GetNumElements()];
			Marshal.Copy(block.GetDataPtrDirectCLI(), temps, 0, temps.Length);
			return temps;
		}
	}

	/// <summary>
	/// Gets the temperature values at the specified sensor pixels.
	/// </summary>
	/// <param name="tempsInDoubles">A 'false' value specifies that the output data are of type Single, otherwise the output data are of data Double.</param>
	/// <param name="getPIPScaledData">
	/// When a thermography image is acquired in PIP (Picture-In-Picture) mode - i.e. IRAccess::IRImg5::IsPIPModeSupported() equals to 'true' -
	/// a parameter with this name specifies if the temperature data should be obtained over the sensor pixels area the way they are shown in PIP mode - 
	/// in this case this parameter must be 'true' - or in the unscaled way - when this flag must be set to 'false'. For images that do not support PIP mode this parameter is ignored.
	/// </param>
	/// <param name="rectOnSensor">
	/// The rectangle that identifies the sensor pixels area for which to obtain the temperature values if the "getUnscaledData" parameter is zero.
	/// If the "getUnscaledData" parameter is non-zero, the rectangle is calculated automatically.
	/// </param>
	/// <param name="emissivity">An emissivity value to be used for temperature computation.</param>
	/// <param name="bgTempC">A background temperature value (in Celsius) to be used for temperature computation.</param>
	/// <param name="desiredTempUnits">Desired temperature units for the output values.</param>
	/// <param name="average">An output parameter that will receive the average temperature over the specified sensor pixels area.</param>
	/// <param name="stdDev">An output parameter that will receive the standard deviation of the temperature over the specified sensor pixels area.</param>
	/// <param name="minTempArrayIndex">
	/// An output parameter that will receive a zero-based index of the sub-region within the original region,
	/// specified by 'rectOnSensor', corresponding to the sensor pixels with the minimal temperature value.
	/// This value is a row-major representation of the column-row values, so
	/// minTempArrayIndex = columnIndex + (rowIndex * regionWidth), where 'regionWidth' standst for the width of the region for which to obtain temperatures  data.
	/// </param>
	/// <param name="maxTempArrayIndex">
	/// An output parameter that will receive a zero-based index of the 'spot' within the original region,
	/// specified by 'rectOnSensor', corresponding to the sensor pixels with a maximum temperature value.
	/// See the description of the 'minTempArrayIndex' parameter for a note how the index value can be decoded to column and row limits.
	/// </param>
	public virtual IDisposableDataBlock GetTempMapOfIRSensor3Ex([MarshalAs(UnmanagedType.U1)] bool tempsInDoubles, [MarshalAs(UnmanagedType.U1)] bool getPIPScaledData, Rectangle rectOnSensor, double emissivity, double bgTempC, TemperatureUnit desiredTempUnits, out double average, out double stdDev, out int minTempArrayIndex, out int maxTempArrayIndex)
	{
		return GetTempMapOfIRSensor3Ex(0, tempsInDoubles, getPIPScaledData, rectOnSensor, emissivity, bgTempC, desiredTempUnits, out average, out stdDev, out minTempArrayIndex, out maxTempArrayIndex);
	}

	/// <summary>
	/// Gets the color map values for the IR sensor with the properties of a specified thermal image.
	/// </summary>
	/// <returns>
	/// The returned data is a set of 3-byte index starting from the top-left corner of the thermal image. 
	/// No blending will be performed on the color map. 
	/// </returns>
	public virtual IDisposableDataBlock GetColorMapOfIRSensor3Ex(int frameIndex, [MarshalAs(UnmanagedType.U1)] bool getPIPScaledData, Rectangle rectOnSensor, double emissivity, double bgTempC)
	{
		IRImageBase imageObj = _imageObj;
		int currentElementCount = 0;
		// The rectangle comes from the image itself, PIP-scaled or not, and is passed by ref so
		// the color map call can adjust it before the data block is sized from it.
		Rectangle sensorPixelsRect = imageObj.GetSensorPixelsRect(getPIPScaledData);
		float transmissionCorrectionCoeff = imageObj.GetIRSensor().GetTransmissionCorrectionCoeff();
		MemoryBlockHandle colorMap = new MemoryBlockHandle(_imageObj.GetColorMapOfIRSensor(frameIndex, getPIPScaledData, ref sensorPixelsRect, (float)emissivity, (float)bgTempC, transmissionCorrectionCoeff));
		try
		{
			MemoryBlockHandle colorMapCopy = new MemoryBlockHandle(colorMap);
			// The block is copied into a second handle that the returned data block keeps. The
			// original handle is disposed in the finally block whether or not wrapping succeeds.
			// The element size is 4, and sensorPixelsRect is the rectangle updated by the call
			// above, not rectOnSensor, which this method never uses.
			return DisposableDataBlockImpl.New(colorMapCopy, 4, sensorPixelsRect, ref currentElementCount);
		}
		finally
		{
			((IDisposable)colorMap).Dispose();
		}
	}

	/// <summary>
	/// Gets the color map values for the IR sensor of the first frame.
	/// </summary>
	public virtual IDisposableDataBlock GetColorMapOfIRSensor3Ex([MarshalAs(UnmanagedType.U1)] bool getPIPScaledData, Rectangle rectOnSensor, double emissivity, double bgTempC)
	{
		return GetColorMapOfIRSensor3Ex(0, getPIPScaledData, rectOnSensor, emissivity, bgTempC);
	}

	/// <summary>
	/// Sets/gets a set of properties that control the generation of bitmaps by the current image.
	/// </summary>
	public virtual IIRBitmapGenerationSettings BitmapGenerationSettings
	{
		get
		{
			return _bmpGenerationSettings;
		}
		set
		{
			// Null is rejected before anything is detached, so the current settings remain
			// attached.
			if ((object)value == null)
			{
				throw new ArgumentNullException("settings");
			}
			IRBitmapGenerationSettings bmpGenerationSettings = _bmpGenerationSettings;
			// Swapping settings objects is done only for a different instance. Re-assigning the
			// same object does nothing and fires no events.
			if (!object.ReferenceEquals(value, _bmpGenerationSettings))
			{
				IRBitmapGenerationSettings oldSettings = bmpGenerationSettings;
				// The watcher is detached from the old settings before attaching to the new ones.
				// Otherwise this image would keep reacting to changes on an object it no longer
				// uses.
				bmpGenerationSettings.DetachPropertyChangeWatcher(this);
				_bmpGenerationSettings = (IRBitmapGenerationSettings)value;
				((PropertyChangeInitiator)value).AttachPropertyChangeWatcher(this);
				StartAccumulatingChanges();
				IRBitmapGenerationSettings newSettings = _bmpGenerationSettings;
				NotifyBitmapGenerationSettingsChange();
				// Each stored setting of the new object is re-applied without throwing, so an
				// invalid value in it is ignored rather than aborting the assignment halfway.
				bool zoomChanged = ChangeFractionalZoom(thowOnInvalidZoom: false, newSettings.FractionalZoom);
				Size iRBitmapSize = newSettings.IRBitmapSize;
				bool sizeChanged = ChangeIRBitmapSize(iRBitmapSize);
				bool? nullable3 = newSettings.PIPModeOverride;
				bool pipChanged = ChangePIPMode(throwOnInvalidPIP: false, nullable3, clientCall: false);
				int? nullable5 = newSettings.BlendingLevelOverride;
				bool blendingChanged = ChangeBlendingLevel(throwOnInvalidLevel: false, nullable5, clientCall: false);
				// When none of zoom, size, PIP or blending changed, an IRBitmap change is still
				// raised if the bitmap object type, pixel format or either interpolation mode
				// differ between the old and new settings. Any of the four changes above has
				// already queued IRBitmap itself.
				if (!zoomChanged && !sizeChanged && !pipChanged && !blendingChanged)
				{
					if (oldSettings.BitmapObjectType != newSettings.BitmapObjectType || oldSettings.BitmapFormat != newSettings.BitmapFormat || oldSettings.IRPortionInterpolationMode != newSettings.IRPortionInterpolationMode || oldSettings.VLPortionInterpolationMode != newSettings.VLPortionInterpolationMode)
					{
						NotifyIRBitmapChange();
					}
				}
				StopAccumulatingChanges(fireChanges: true);
			}
		}
	}

	/// <summary>
	/// Gets/sets an audio voice annotation attached to an IR image.
	/// </summary>
	public virtual AudioDataStream AudioAnnotation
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
	/// Gets a system-wide unique GUID that identifies this image.
	/// </summary>
	public virtual Guid ImageDataGuid
	{
		get
		{
			return _imageObj.GetLoader().GetImageDataGuid();
		}
	}

	/// <summary>
	/// Gets or sets a value that contains the user-specified title for the IR image.
	/// </summary>
	public virtual string Title
	{
		get
		{
			return _imageObj.GetTitle();
		}
		set
		{
			_imageObj.SetTitle(value);
		}
	}

	/// <summary>
	/// Gets and sets asset information for an IR image.
	/// </summary>
	public virtual string AssetInformation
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
	/// Gets or sets user-specified severity information for an IR image.
	/// </summary>
	public virtual string Severity
	{
		get
		{
			return _imageObj.GetSeverity();
		}
		set
		{
			_imageObj.SetSeverity(value);
		}
	}

	/// <summary>
	/// Specifies whether measurement markers are to be visible when the image is opened in interactive mode by IR Flash Report.
	/// Returns always false for normal image file operations.
	/// </summary>
	public virtual bool MarkersVisible
	{
		[return: MarshalAs(UnmanagedType.U1)]
		get
		{
			IRImageBase imageObj = _imageObj;
			// A null image object reports false and ignores writes, so this property works even
			// after release.
			if (null != imageObj)
			{
				return imageObj.GetShowRadiometricAnnotations();
			}
			return false;
		}
		[param: MarshalAs(UnmanagedType.U1)]
		set
		{
			IRImageBase imageObj = _imageObj;
			if (null != imageObj)
			{
				imageObj.SetShowRadiometricAnnotations(value);
			}
		}
	}

	/// <summary>
	/// Gets the marker by its type and zero-based index.
	/// </summary>
	/// <param name="markerType">Type of the marker.</param>
	/// <param name="markerIndex">The zero-based index of the marker to find.</param>
	/// <returns>
	/// The marker with the specified type and index.NULL if marker have not been found.
	/// </returns>
	public virtual IRMarker2 GetMarkerByIndex(IR_MARKER_TYPE markerType, int markerIndex)
	{
		// Standard types ignore markerIndex and return the single standard marker.
		switch (markerType)
		{
		case IR_MARKER_TYPE.STD_CENTER_POINT:
			return _centerPoint;
		case IR_MARKER_TYPE.STD_CENTER_BOX:
			return _centerBox;
		case IR_MARKER_TYPE.STD_HOTTEST_POINT:
			return _hotPoint;
		case IR_MARKER_TYPE.STD_COLDEST_POINT:
			return _coldPoint;
		case IR_MARKER_TYPE.STD_FULL_IR_SENSOR:
			return _fullIRSensorBox;
		}
		int typeIdx = 0;
		// User-defined markers are numbered per type in list order. For example, with the list
		// [Point, Rect, Point], POINT index 1 is the third entry. A miss returns null.
		for (int i = 0; i < _userDefinedMarkers.Count; i++)
		{
			IRMarker iRMarker = (IRMarker)_userDefinedMarkers[i];
			if (iRMarker.Type == markerType)
			{
				if (typeIdx == markerIndex)
				{
					return (IRMarker2)iRMarker;
				}
				typeIdx++;
			}
		}
		return null;
	}

	/// <summary>
	/// Creates the marker with a specified parameters.
	/// </summary>
	/// <param name="markerType">Type of the marker to be created (Point, Rectangle or Ellipse).</param>
	/// <param name="markerLocation">The coordinates of the marker. Of Point type when marker is Point Type, of Rectangle type otherwise.</param>
	/// <param name="markerName">The name of the marker to display in the image. May be null.</param>
	/// <param name="visible">if set to <c>true</c> the marker is visible.</param>
	/// <param name="sensorLocation">
	/// if set to <c>true</c> the 'markerLocation' parameter specifies the coordinates on an IR sensor.
	/// If set to <c>false</c> then 'markerLocation' specifies coordinates on the displayed IR bitmap.
	/// </param>
	/// <returns>The newly created marker.</returns>
	public virtual IRMarker2 CreatePointRectEllipseMarker(IR_MARKER_TYPE markerType, Rectangle markerLocation, string markerName, [MarshalAs(UnmanagedType.U1)] bool visible, [MarshalAs(UnmanagedType.U1)] bool sensorLocation)
	{
		switch (markerType)
		{
		case IR_MARKER_TYPE.POINT:
		case IR_MARKER_TYPE.RECTANGLE:
		case IR_MARKER_TYPE.ELLIPSE:
		{
			Rectangle irSensorRect = GetIRSensorRect();
			Rectangle iRBitmapRect = _imageObj.GetIRBitmapRect();
			Rectangle iRAreaRect = _imageObj.GetIRAreaRect();
			Rectangle rectangle = ((!sensorLocation) ? ((!IsMarkerCoordinatesConstrainedByIRAreaOnly()) ? iRBitmapRect : iRAreaRect) : irSensorRect);
			// Degenerate rectangles are widened to non-zero area before the containment check.
			// This lets a Point marker passed as a zero-size rectangle pass Contains.
			Rectangle targetRect = GeometryHelpers.MakeSureRectHasNonNullArea(markerLocation);
			// Bounds are enforced only for sensor coordinates, or for bitmap coordinates when the
			// file restricts markers to the IR area. Otherwise any bitmap location is accepted and
			// left to the mapper.
			if ((sensorLocation || IsMarkerCoordinatesConstrainedByIRAreaOnly()) && !rectangle.Contains(targetRect))
			{
				throw new ArgumentException("markerLocation");
			}
			Rectangle[] markerRects = new Rectangle[1] { targetRect };
			// Markers are always stored in sensor coordinates, so bitmap input is converted in
			// place in the local array first.
			if (!sensorLocation)
			{
				_imageObj.GetCoordinatesMapper().MapIRImageBitmapRectsIntoIRSensorRects(markerRects, markerRects.Length);
			}
			string name = IRMarkerImpl.NormalizeMarkerName(markerName);
			if (string.IsNullOrEmpty(name))
			{
				switch (markerType)
				{
				case IR_MARKER_TYPE.POINT:
					// Default names carry the count of existing markers of that type. With two
					// point markers present, the new one is named "P2". Rectangle and polygon
					// markers share the "A" prefix.
					name = "P" + GetMarkerCount(IR_MARKER_TYPE.POINT);
					break;
				case IR_MARKER_TYPE.RECTANGLE:
					name = "A" + GetMarkerCount(IR_MARKER_TYPE.RECTANGLE);
					break;
				case IR_MARKER_TYPE.ELLIPSE:
					name = "E" + GetMarkerCount(IR_MARKER_TYPE.ELLIPSE);
					break;
				}
			}
			int result = 0;
			IIRMarkerSetup iIRMarkerSetup = null;
			ArrayList userDefinedMarkers = _userDefinedMarkers;
			switch (markerType)
			{
			case IR_MARKER_TYPE.POINT:
			{
				IIRPointMarkerSetup iIRPointMarkerSetup = (IIRPointMarkerSetup)_imageObj.CreatePointMarker(name, ref result);
				iIRMarkerSetup = iIRPointMarkerSetup;
				if (iIRPointMarkerSetup != null)
				{
					// A point marker takes only the top-left corner of the mapped rectangle.
					Point ptLocation = new Point(markerRects[0].Left, markerRects[0].Top);
					iIRPointMarkerSetup.SetPointLocation(ptLocation);
				}
				break;
			}
			case IR_MARKER_TYPE.RECTANGLE:
			{
				IIRRectMarkerSetup iIRRectMarkerSetup = (IIRRectMarkerSetup)_imageObj.CreateRectMarker(name, ref result);
				iIRMarkerSetup = iIRRectMarkerSetup;
				if (iIRRectMarkerSetup != null)
				{
					iIRRectMarkerSetup.SetRectLocation(markerRects[0]);
				}
				break;
			}
			case IR_MARKER_TYPE.ELLIPSE:
			{
				IIREllipseMarkerSetup iIREllipseMarkerSetup = (IIREllipseMarkerSetup)_imageObj.CreateEllipseMarker(name, ref result);
				iIRMarkerSetup = iIREllipseMarkerSetup;
				if (iIREllipseMarkerSetup != null)
				{
					iIREllipseMarkerSetup.SetEllipseLocation(markerRects[0]);
				}
				break;
			}
			}
			if (iIRMarkerSetup == null)
			{
				throw new IRAccessLibException();
			}
			// Visibility is applied to the image-side marker before the managed wrapper exists. If
			// the wrapper or list insert fails, the catch removes the image-side marker, so the
			// two never disagree.
			iIRMarkerSetup.SetVisible(visible);
			IRMarkerImpl iRMarkerImpl = null;
			try
			{
				iRMarkerImpl = new IRMarkerImpl(this, markerType, iIRMarkerSetup);
				userDefinedMarkers.Add(iRMarkerImpl);
			}
			catch (Exception)
			{
				GetImageObj().DeleteMarker(iIRMarkerSetup);
				throw;
			}
			return iRMarkerImpl;
		}
		default:
			throw new ArgumentException("markerType");
		}
	}

	/// <summary>
	/// Creates the line marker with specified parameters.
	/// </summary>
	/// <param name="lineStart">The coordinates of the marker start point.</param>
	/// <param name="lineEnd">The coordinates of the marker end point.</param>
	/// <param name="markerName">The name of the marker to display in the image. May be null.</param>
	/// <param name="visible">if set to <c>true</c> the marker is visible.</param>
	/// <param name="sensorLocation">
	/// if set to <c>true</c> the 'markerLocation' parameter specifies the coordinates on an IR sensor.
	/// If set to <c>false</c> then 'markerLocation' specifies coordinates on the displayed IR bitmap.
	/// </param>
	/// <returns>The newly created marker.</returns>
	public virtual IRMarker2 CreateLineMarker(Point lineStart, Point lineEnd, string markerName, [MarshalAs(UnmanagedType.U1)] bool visible, [MarshalAs(UnmanagedType.U1)] bool sensorLocation)
	{
		Rectangle irSensorRect = GetIRSensorRect();
		Rectangle iRBitmapRect = _imageObj.GetIRBitmapRect();
		Rectangle iRAreaRect = _imageObj.GetIRAreaRect();
		Rectangle rectangle = ((!sensorLocation) ? ((!IsMarkerCoordinatesConstrainedByIRAreaOnly()) ? iRBitmapRect : iRAreaRect) : irSensorRect);
		if (sensorLocation || IsMarkerCoordinatesConstrainedByIRAreaOnly())
		{
			if (!rectangle.Contains(lineStart))
			{
				throw new ArgumentException("lineStart");
			}
			if (!rectangle.Contains(lineEnd))
			{
				throw new ArgumentException("lineEnd");
			}
		}
		Point[] linePoints = new Point[2] { lineStart, lineEnd };
		if (!sensorLocation)
		{
			_imageObj.GetCoordinatesMapper().MapIRImageBitmapPointsIntoIRSensorPoints(linePoints, linePoints.Length);
		}
		string name = IRMarkerImpl.NormalizeMarkerName(markerName);
		if (string.IsNullOrEmpty(name))
		{
			name = "L" + GetMarkerCount(IR_MARKER_TYPE.LINE);
		}
		int result = 0;
		IIRLineMarkerSetup iIRLineMarkerSetup = (IIRLineMarkerSetup)_imageObj.CreateLineMarker(name, ref result);
		if (iIRLineMarkerSetup == null)
		{
			throw new IRAccessLibException();
		}
		iIRLineMarkerSetup.SetStartLocation(linePoints[0]);
		iIRLineMarkerSetup.SetEndLocation(linePoints[1]);
		iIRLineMarkerSetup.SetVisible(visible);
		IRMarkerImpl iRMarkerImpl = null;
		try
		{
			iRMarkerImpl = new IRMarkerImpl(this, IR_MARKER_TYPE.LINE, iIRLineMarkerSetup);
			_userDefinedMarkers.Add(iRMarkerImpl);
		}
		catch (Exception)
		{
			GetImageObj().DeleteMarker(iIRLineMarkerSetup);
			throw;
		}
		return iRMarkerImpl;
	}

	/// <summary>
	/// Creates the polygon marker with specified parameters.
	/// </summary>
	/// <param name="polygonPoints">A set of points that determines the vertices of the polygon markers.</param>
	/// <param name="markerName">The name of the marker to display in the image. May be null.</param>
	/// <param name="visible">if set to <c>true</c> the marker is visible.</param>
	/// <param name="sensorLocation">
	/// if set to <c>true</c> the 'polygonPoints' parameter specifies the coordinates on an IR sensor,
	/// otherwise the coordinates are on the displayed IR bitmap.
	/// </param>
	/// <returns>The newly created marker.</returns>
	public virtual IRMarker2 CreatePolygonMarker(Point[] polygonPoints, string markerName, [MarshalAs(UnmanagedType.U1)] bool visible, [MarshalAs(UnmanagedType.U1)] bool sensorLocation)
	{
		if (polygonPoints == null)
		{
			throw new ArgumentNullException("polygonPoints");
		}
		// The unsigned cast folds both bounds into one test: only 3 to 65535 points pass. Two
		// points give (uint)(-1), which is far above 65532 and is rejected; 65536 points give
		// 65533, which is also rejected. The upper bound matters because the point count is cast
		// to ushort at SetPointList below, so a larger count would wrap.
		if ((uint)(polygonPoints.Length - 3) > 65532u)
		{
			throw new ArgumentException("polygonPoints");
		}
		Rectangle irSensorRect = GetIRSensorRect();
		Rectangle iRBitmapRect = _imageObj.GetIRBitmapRect();
		Rectangle iRAreaRect = _imageObj.GetIRAreaRect();
		Rectangle rectangle = ((!sensorLocation) ? ((!IsMarkerCoordinatesConstrainedByIRAreaOnly()) ? iRBitmapRect : iRAreaRect) : irSensorRect);
		if (sensorLocation || IsMarkerCoordinatesConstrainedByIRAreaOnly())
		{
			for (int i = 0; i < polygonPoints.Length; i++)
			{
				if (!rectangle.Contains(polygonPoints[i]))
				{
					throw new ArgumentException("polygonPoints");
				}
			}
		}
		// Bitmap input is cloned before in-place mapping so that the caller's array is not
		// rewritten. Sensor input is passed through uncloned.
		Point[] sensorPoints = ((!sensorLocation) ? ((Point[])polygonPoints.Clone()) : polygonPoints);
		if (!sensorLocation)
		{
			_imageObj.GetCoordinatesMapper().MapIRImageBitmapPointsIntoIRSensorPoints(sensorPoints, sensorPoints.Length);
		}
		string name = IRMarkerImpl.NormalizeMarkerName(markerName);
		if (string.IsNullOrEmpty(name))
		{
			name = "A" + GetMarkerCount(IR_MARKER_TYPE.POLYGON);
		}
		int result = 0;
		IIRPolygonMarkerSetup iIRPolygonMarkerSetup = (IIRPolygonMarkerSetup)_imageObj.CreatePolygonMarker(name, ref result);
		if (iIRPolygonMarkerSetup == null)
		{
			throw new IRAccessLibException();
		}
		// A non-zero result means the point list was refused. The half-created marker is removed
		// from the image before throwing.
		result = iIRPolygonMarkerSetup.SetPointList(sensorPoints, (ushort)sensorPoints.Length, sensorLocation);
		if (result != 0)
		{
			GetImageObj().DeleteMarker(iIRPolygonMarkerSetup);
			throw new IRAccessLibException();
		}
		iIRPolygonMarkerSetup.SetVisible(visible);
		IRMarkerImpl iRMarkerImpl = null;
		try
		{
			iRMarkerImpl = new IRMarkerImpl(this, IR_MARKER_TYPE.POLYGON, iIRPolygonMarkerSetup);
			_userDefinedMarkers.Add(iRMarkerImpl);
		}
		catch (Exception)
		{
			GetImageObj().DeleteMarker(iIRPolygonMarkerSetup);
			throw;
		}
		// Keeps this object reachable until the marker has been added, so a finalizer cannot
		// release the image while the native calls are running.
		GC.KeepAlive(this);
		return iRMarkerImpl;
	}

	/// <summary>
	/// Gets the transmission correction coefficient.
	/// </summary>
	/// <returns>Coefficient.</returns>
	public virtual float GetTransmissionCorrectionCoefficient()
	{
		return _imageObj.GetIRSensor().GetTransmissionCorrectionCoeff();
	}

	/// <summary>
	/// Sets the transmission correction coefficient.
	/// </summary>
	/// <param name="transmissionCorrectionCoeff">The transmission correction coefficient to set.</param>
	/// <returns>Old transmission correction coefficient value.</returns>
	public virtual float SetTransmissionCorrectionCoefficient(float transmissionCorrectionCoeff)
	{
		double previousCoeff = _imageObj.GetIRSensor().GetTransmissionCorrectionCoeff();
		double newCoeff = _imageObj.SetTransmissionCorrectionCoefficient(transmissionCorrectionCoeff);
		// Same rule as for emissivity: cached marker statistics are dropped only on an actual
		// change. The value returned is the coefficient now stored, not the previous one.
		if (newCoeff != previousCoeff)
		{
			InvalidateTempMarkersStatistics();
		}
		return (float)newCoeff;
	}

	/// <summary>
	/// Gets the humidity in percents from 0 to 100.
	/// </summary>
	/// <returns>Humidity percents.</returns>
	public virtual int GetHumidityPercent()
	{
		return 0;
	}

	/// <summary>
	/// Sets the humidity in percents from 0 to 100.
	/// </summary>
	/// <param name="value">New percent level.</param>
	/// <returns>Old humidity percents.</returns>
	public virtual int SetHumidityPercent(int value)
	{
		return 0;
	}

	/// <summary>
	/// Gets the distance in meters.
	/// </summary>
	/// <returns>Distance in meters.</returns>
	public virtual int GetDistanceMeters()
	{
		return 0;
	}

	/// <summary>
	/// Sets the distance in meters.
	/// </summary>
	/// <param name="value">New distance in meters.</param>
	/// <returns>Old distance in meters.</returns>
	public virtual int SetDistanceMeters(int value)
	{
		return 0;
	}

	/// <summary>
	/// Gets the humidity transmission.
	/// </summary>
	/// <returns>Transmission value.</returns>
	public virtual float GetHumidityTransmission()
	{
		return 1f;
	}

	/// <summary>
	/// Gets the temperature value under different assumptions.
	/// </summary>
	/// <param name="temperatureC">The temperature c.</param>
	/// <param name="origEmiss">The orig EMISS.</param>
	/// <param name="origBGTemp">The orig BG temperature.</param>
	/// <param name="origTransmission">The orig transmission.</param>
	/// <param name="newEmiss">The new emiss.</param>
	/// <param name="newBGTemp">The new BG temperature.</param>
	/// <param name="newTransmission">The new transmission.</param>
	/// <returns>Temperature value.</returns>
	public virtual double GetTemperatureValueUnderDifferentAssumptions(double temperatureC, double origEmiss, double origBGTemp, double origTransmission, double newEmiss, double newBGTemp, double newTransmission)
	{
		return _imageObj.GetTemperatureValueUnderDifferentAssumptions(temperatureC, origEmiss, origBGTemp, origTransmission, newEmiss, newBGTemp, newTransmission);
	}

	/// <summary>
	/// Converts a sensor value to temp c.
	/// </summary>
	/// <param name="sensorValue">The sensor value.</param>
	/// <param name="em">The em.</param>
	/// <param name="bgTempC">The BG temperature c.</param>
	/// <param name="transmissionCoeff">The transmission coeff.</param>
	public virtual double ConvertSensorValue2TempC(int frameIndex, float sensorValue, float em, float bgTempC, float transmissionCoeff)
	{
		return _imageObj.ConvertSensorValue2TempC(frameIndex, sensorValue, em, bgTempC, transmissionCoeff);
	}

	/// <summary>
	/// Converts a temp c value to sensor.
	/// </summary>
	/// <param name="tempC">The temp c.</param>
	/// <param name="em">The em.</param>
	/// <param name="bgTempC">The BG temperature c.</param>
	/// <param name="transmissionCoeff">The transmission coeff.</param>
	public virtual double ConvertTempC2SensorValue(int frameIndex, float tempC, float em, float bgTempC, float transmissionCoeff)
	{
		return _imageObj.ConvertTempC2SensorValue(frameIndex, tempC, em, bgTempC, transmissionCoeff);
	}

	/// <summary>
	/// Gets the autoscaled temperature range.
	/// </summary>
	/// <param name="desiredTempUnits">The desired temp units.</param>
	/// <param name="rangeMin">The range min.</param>
	/// <param name="rangeMax">The range max.</param>
	public virtual void GetAutoscaleTemperatureRange(int frameIndex, TemperatureUnit desiredTempUnits, [In] [Out] ref float rangeMin, [In] [Out] ref float rangeMax)
	{
		IRImageBase imageObj = _imageObj;
		TemperatureUnit temperatureUnit = desiredTempUnits;
		// Any unit other than Celsius, Fahrenheit or Kelvin falls back to the image's default
		// unit.
		switch (desiredTempUnits)
		{
		default:
			temperatureUnit = imageObj.GetDefaultTempUnits();
			break;
		case TemperatureUnit.Celsius:
		case TemperatureUnit.Fahrenheit:
		case TemperatureUnit.Kelvin:
			break;
		}
		float autoscaleMin = 0f;
		float autoscaleMax = 0f;
		imageObj.GetAutoscaleTemperatureRange(frameIndex, temperatureUnit, false, float.NaN, ref autoscaleMin, ref autoscaleMax);
		// The caller's input values are ignored; both outputs are overwritten with the computed
		// range.
		rangeMin = autoscaleMin;
		rangeMax = autoscaleMax;
		// Keeps this object alive until the native range call has completed.
		GC.KeepAlive(this);
	}

	/// <summary>
	/// Gets the autoscaled temperature range of the first frame.
	/// </summary>
	/// <param name="desiredTempUnits">The desired temp units.</param>
	/// <param name="rangeMin">The range min.</param>
	/// <param name="rangeMax">The range max.</param>
	public virtual void GetAutoscaleTemperatureRange(TemperatureUnit desiredTempUnits, [In] [Out] ref float rangeMin, [In] [Out] ref float rangeMax)
	{
		GetAutoscaleTemperatureRange(0, desiredTempUnits, ref rangeMin, ref rangeMax);
	}

	/// <summary>
	/// Starts to demand that someone is listening.
	/// </summary>
	public virtual event System.ComponentModel.PropertyChangedEventHandler PropertyChanged
	{
		add
		{
			// Subscribing outside interactive mode throws, because no changes would ever be
			// reported there. Unsubscribing is always allowed.
			if (!IsOpenedInInteractiveMode())
			{
				throw new IRAccessLibException("Image has not been opened in interactive mode.");
			}
			_handlers = (System.ComponentModel.PropertyChangedEventHandler)System.Delegate.Combine(_handlers, value);
		}
		remove
		{
			_handlers = (System.ComponentModel.PropertyChangedEventHandler)System.Delegate.Remove(_handlers, value);
		}
	}

	/// <summary>
	/// Fires the PropertyChanged event to those that are listening.
	/// </summary>
	protected virtual void raise_PropertyChanged(object o, System.ComponentModel.PropertyChangedEventArgs args)
	{
		// The handler list is called directly without a local copy, so it is read once per raise.
		if (_handlers != null)
		{
			_handlers(o, args);
		}
	}

	/// <summary>
	/// Gets the model IR sensor size.
	/// </summary>
	public virtual Size ModelIRSensorSize
	{
		get
		{
			return _imageObj.GetTIDeviceModelIRSensorSize();
		}
	}

	/// <summary>
	/// Gets the VL alpha multiplier to enable getting VL bitmap with transparent background
	/// </summary>
	public virtual double VLAlphaMultiplier
	{
		get
		{
			return 1.0;
		}
	}

	/// <summary>
	/// Gets the compass infomration if it is available. Returns null otherwise.
	/// </summary>
	public virtual CompassData CompassInfo
	{
		get
		{
			IRImageBase imageObj = _imageObj;
			if (null != imageObj)
			{
				return imageObj.CompassInfo;
			}
			return null;
		}
	}

	/// <summary>
	/// Gets the GPS infomration if it is available. Returns null otherwise.
	/// </summary>
	public virtual GPSData GPSInfo
	{
		get
		{
			return null;
		}
	}

	/// <summary>
	/// Gets the AirTemperature infomration if it is available. Returns null otherwise.
	/// </summary>
	public virtual AirTemperatureData AirTemperatureInfo
	{
		get
		{
			return null;
		}
	}

	/// <summary>
	/// Gets the Relative Humidity infomration if it is available. Returns null otherwise.
	/// </summary>
	public virtual RelativeHumidityData RelativeHumidityInfo
	{
		get
		{
			return null;
		}
	}

	/// <summary>
	/// Gets the measured distance.
	/// </summary>
	public virtual DistanceMeasurementData GetDistanceMeasurement(int frameIndex)
	{
		return null;
	}

	/// <summary>
	/// Gets the dewpoint, if it is available. Returns Double.NaN otherwise.
	/// </summary>
	public virtual double GetDewpointValue()
	{
		return double.NaN;
	}

	/// <summary>
	/// Gets the meter data if it is available. Returns null otherwise.
	/// </summary>
	public virtual ISelmetraWirelessMeterData MeterData
	{
		get
		{
			// Meter data is cached once found. A missing reading is not cached and is looked up
			// again on each call.
			if (null == _meterData)
			{
				IRImageBase imageObj = _imageObj;
				if (null != imageObj)
				{
					IFWCSData meterReading = imageObj.MeterData;
					if (null != meterReading)
					{
						_meterData = new MeterReadingHelper(meterReading);
					}
				}
			}
			return _meterData;
		}
	}

	/// <summary>
	/// Gets/sets an Image Sharpening mode (when on the specified BitmapGenerationSettings has Image Sharpening enabled).
	/// </summary>
	public virtual IMAGE_SHARPENING_MODE ImageSharpeningMode
	{
		get
		{
			return _imageSharpeningMode;
		}
		set
		{
			_imageSharpeningMode = value;
		}
	}

	/// <summary>
	/// Gets a value that identifies whether the image supports "Image Sharpening" or not.
	/// </summary>
	public virtual bool IsImageSharpeningModeSupported
	{
		[return: MarshalAs(UnmanagedType.U1)]
		get
		{
			return false;
		}
	}

	/// <summary>
	/// Gets/sets a string identifying "Image Sharpening" mode and parameters for this specific mode (when on the specified BitmapGenerationSettings has Image Sharpening enabled).
	/// </summary>
	public virtual string ImageSharpeningModeSettings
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
	/// Gets a collection of reference images that belong to an Active Thermal Overlay series.
	/// </summary>
	public virtual ReferenceImages ReferenceImagesList
	{
		get
		{
			// A new wrapper is created on every access; nothing is cached.
			return new ReferenceImagesImpl(_imageObj);
		}
	}

	internal virtual void HandlePropertyChange(object sender, System.ComponentModel.PropertyChangedEventArgs args)
	{
		// Only events from an exact IRBitmapGenerationSettings sender are handled. The setting is
		// applied to the image whether or not anyone is subscribed.
		if (sender == null || !(sender.GetType() == typeof(IRBitmapGenerationSettings)))
		{
			return;
		}
		StartAccumulatingChanges();
		string propertyName = args.PropertyName;
		switch (propertyName)
		{
		case "IRBitmapSize":
		{
			Size iRBitmapSize = _bmpGenerationSettings.IRBitmapSize;
			ChangeIRBitmapSize(iRBitmapSize);
			break;
		}
		case "FractionalZoom":
			ChangeFractionalZoom(thowOnInvalidZoom: false, _bmpGenerationSettings.FractionalZoom);
			break;
		case "PIPModeOverride":
		{
			bool? pIPModeOverride = _bmpGenerationSettings.PIPModeOverride;
			ChangePIPMode(throwOnInvalidPIP: false, pIPModeOverride, clientCall: false);
			break;
		}
		case "BlendingLevelOverride":
		{
			int? blendingLevelOverride = _bmpGenerationSettings.BlendingLevelOverride;
			ChangeBlendingLevel(throwOnInvalidLevel: false, blendingLevelOverride, clientCall: false);
			break;
		}
		// Any other settings property, such as format or interpolation, only affects the generated
		// bitmap, so it is reported as an IRBitmap change.
		default:
			NotifyIRBitmapChange();
			break;
		}
		StopAccumulatingChanges(fireChanges: true);
	}

	[return: MarshalAs(UnmanagedType.U1)]
	internal bool IsFusionLevelConstrained()
	{
		IRFileObject fileObject = _irFile as IRFileObject;
		if (null != fileObject)
		{
			// Bit 0 of the open flags is tested inverted. The fusion level counts as constrained
			// when bit 0 is clear: flags 0b0000 give true, flags 0b0001 give false. A file of
			// neither known type is treated as unconstrained.
			return (~fileObject.GetOpenFlagsInternal() & 1u) != 0;
		}
		IRFileExObject_internal fileExObject = _irFile as IRFileExObject_internal;
		if (null != fileExObject)
		{
			return (~fileExObject.GetOpenFlagsInternal() & 1u) != 0;
		}
		return false;
	}

	void IPropertyChangeWatcher.HandlePropertyChange(object sender, System.ComponentModel.PropertyChangedEventArgs args)
	{
		this.HandlePropertyChange(sender, args);
	}

	[return: MarshalAs(UnmanagedType.U1)]
	internal bool IsMarkerCoordinatesConstrainedByIRAreaOnly()
	{
		IRFile_Base iRFile = _irFile;
		IRFileObject fileObject = iRFile as IRFileObject;
		if (null != fileObject)
		{
			// Bit 1 of the open flags. When it is clear, marker coordinates given on the bitmap
			// must lie inside the IR area; when it is set, the whole bitmap rectangle is allowed.
			// For example, flags 0b0010 give false and flags 0b0000 give true.
			return ((fileObject.GetOpenFlagsInternal() >> 1) & 1u) == 0;
		}
		if (iRFile is IRFileExObject fileExObject)
		{
			return ((fileExObject.GetOpenFlagsInternal() >> 1) & 1u) == 0;
		}
		return false;
	}

	[return: MarshalAs(UnmanagedType.U1)]
	internal bool IsIsothermsAllowedWithColorAlarms()
	{
		IRFile_Base iRFile = _irFile;
		IRFileObject fileObject = iRFile as IRFileObject;
		if (null != fileObject)
		{
			// Bit 2 of the open flags: when set, isotherms may be combined with color alarms.
			return ((fileObject.GetOpenFlagsInternal() >> 2) & 1u) != 0;
		}
		if (iRFile is IRFileExObject fileExObject)
		{
			return ((fileExObject.GetOpenFlagsInternal() >> 2) & 1u) != 0;
		}
		return false;
	}

	[return: MarshalAs(UnmanagedType.U1)]
	internal bool IsOpenedInInteractiveMode()
	{
		IRFile_Base iRFile = _irFile;
		IRFileObject fileObject = iRFile as IRFileObject;
		if (null != fileObject)
		{
			// Bit 3 of the open flags marks interactive mode. PropertyChanged subscription and
			// change accumulation both depend on it, so with the bit clear no change events are
			// ever raised.
			return ((fileObject.GetOpenFlagsInternal() >> 3) & 1u) != 0;
		}
		if (iRFile is IRFileExObject fileExObject)
		{
			return ((fileExObject.GetOpenFlagsInternal() >> 3) & 1u) != 0;
		}
		return false;
	}

	internal Rectangle GetIRBitmapRect()
	{
		return _imageObj.GetIRBitmapRect();
	}

	internal IRSensor GetIRSensor()
	{
		return _imageObj.GetIRSensor();
	}

	internal Rectangle GetIRSensorRect()
	{
		return _imageObj.GetIRSensor().GetSensorRect();
	}

	internal Rectangle GetIRAreaRect()
	{
		return _imageObj.GetIRAreaRect();
	}

	internal virtual double DisplayMinTempC
	{
		get
		{
			return _imageObj.GetIRSensor().GetMinDisplayTempC(-1);
		}
	}

	internal virtual double DisplayMaxTempC
	{
		get
		{
			return _imageObj.GetIRSensor().GetMaxDisplayTempC(-1);
		}
	}

	internal virtual Size IRSensorSize
	{
		get
		{
			return _imageObj.GetTIDeviceIRSensorSize();
		}
	}

	internal virtual Size VLSensorSize
	{
		get
		{
			return _imageObj.GetTIDeviceVLSensorSize();
		}
	}

	internal virtual IR_LENS_TYPE IRLensType
	{
		get
		{
			return IRLensTypes.ToIRLensType(_imageObj.GetIRLensType());
		}
	}

	internal uint GetEncodedTIDeviceSoftwareVersion()
	{
		return _imageObj.GetEncodedTIDeviceSoftwareVersion();
	}

	internal uint GetEncodedTIDeviceFirmwareVersion()
	{
		return _imageObj.GetEncodedTIDeviceFirmwareVersion();
	}

	internal string GetTIDeviceModelName()
	{
		return _imageObj.GetTIDeviceModelName();
	}

	internal string GetTIDeviceSerialNumber()
	{
		return _imageObj.GetTIDeviceSerialNumber();
	}

	internal long GetTIDeviceCalibrationDateInWindowsFormat()
	{
		return _imageObj.GetTIDeviceCalibrationDateInWindowsFormat();
	}

	internal int GetTIDeviceCalibrationRun()
	{
		return _imageObj.GetTIDeviceCalibrationRun();
	}

	internal IR_LENS_TYPE GetPrimaryIRLensType()
	{
		return IRLensTypes.ToIRLensType(_imageObj.GetIRLensType());
	}

	internal string GetPrimaryIRLensDescription()
	{
		return _imageObj.GetIRLensDescription();
	}

	internal string GetPrimaryIRLensSerialNumber()
	{
		return _imageObj.GetIRLensSerialNumber();
	}

	internal IR_LENS_TYPE GetAddOnIRLensType()
	{
		return IRLensTypes.ToIRLensType(_imageObj.GetAddOnIRLensType());
	}

	internal string GetAddOnIRLensDescription()
	{
		return _imageObj.GetAddOnIRLensDescription();
	}

	internal string GetAddOnIRLensSerialNumber()
	{
		return _imageObj.GetAddOnIRLensSerialNumber();
	}

	internal Rectangle GetCenterPointIRSensorLocation()
	{
		return _imageObj.GetCenterPointIRSensorLocation();
	}

	internal Rectangle GetColdPointIRSensorLocation(int frameIndex)
	{
		return _imageObj.GetColdPointIRSensorLocation(frameIndex);
	}

	internal Rectangle GetHotPointIRSensorLocation(int frameIndex)
	{
		return _imageObj.GetHotPointIRSensorLocation(frameIndex);
	}

	internal IIRPaletteScaleSetup InternalPaletteSettings
	{
		get
		{
			return _imageObj.GetPaletteSetup();
		}
	}

	internal IIRIsothermScaleSetup InternalIsothermSettings
	{
		get
		{
			return _imageObj.GetIsothermSetup();
		}
	}

	internal IIRColorAlarmScaleSetup InternalColorAlarmSettings
	{
		get
		{
			return _imageObj.GetTemperatureAlarmSetup();
		}
	}

	internal override void DoAfterSaveProcessing()
	{
		RemoveThumbnails();
	}

	internal IRImageBase GetImageObj()
	{
		return _imageObj;
	}

	protected virtual void RemoveThumbnails()
	{
	}

	protected virtual void UpdateThumbnails([MarshalAs(UnmanagedType.U1)] bool persistingToDisk)
	{
	}

	protected static void ThrowObsoletedMethodCallException(string methodName, string replacementMethodName, string libVersion)
	{
		// The message names the obsolete method and release. A replacement is mentioned only when
		// its name is non-empty, and the exception is always thrown.
		string message = $"Method '{methodName}' has been obsoleted starting from the IRAccess Library release version {libVersion}.";
		if (replacementMethodName != null && replacementMethodName.Length > 0)
		{
			message += $"{Environment.NewLine}Please switch your code on using replacement method '{replacementMethodName}'.";
		}
		throw new NotSupportedException(message);
	}

	protected void StartAccumulatingChanges()
	{
		// Each start discards any collector left from earlier. A collector is created only when
		// there is both interactive mode and at least one handler, so all the Notify methods are
		// no-ops otherwise.
		_accumulatedChanges = null;
		if (IsOpenedInInteractiveMode() && _handlers != null)
		{
			_accumulatedChanges = new PropertyChangesCollector(this, _handlers);
		}
	}

	protected void StopAccumulatingChanges([MarshalAs(UnmanagedType.U1)] bool fireChanges)
	{
		if (IsOpenedInInteractiveMode())
		{
			PropertyChangesCollector accumulatedChanges = _accumulatedChanges;
			if (accumulatedChanges != null)
			{
				// On failure the setters pass false, so queued changes are dropped rather than
				// reported for an operation that threw.
				if (fireChanges)
				{
					accumulatedChanges.FireAccumulatedChanges();
				}
				_accumulatedChanges = null;
			}
		}
	}

	[return: MarshalAs(UnmanagedType.U1)]
	protected bool GetEffectivePIPMode([MarshalAs(UnmanagedType.U1)] bool pipModeOnImageOpen)
	{
		// Without a control image, PIP cannot apply, and the override in the settings is not read
		// or stored.
		if (_controlImage.GetHandle() == null)
		{
			return false;
		}
		bool? pIPModeOverride = _bmpGenerationSettings.PIPModeOverride;
		// The override from the settings always replaces the local setting here, including a null
		// that clears it.
		_pipModeSetting = pIPModeOverride;
		if (_pipModeSetting.HasValue)
		{
			return _pipModeSetting.Value;
		}
		return pipModeOnImageOpen;
	}

	[return: MarshalAs(UnmanagedType.U1)]
	protected bool ChangePIPMode([MarshalAs(UnmanagedType.U1)] bool throwOnInvalidPIP, bool? newPIPMode, [MarshalAs(UnmanagedType.U1)] bool clientCall)
	{
		bool targetPIPMode;
		IRImageBase imageObj = _imageObj;
		bool imagePIPMode = imageObj.GetPIPMode();
		// The current effective mode is read before _pipModeSetting is touched, so the comparison
		// below detects a real change in what callers see.
		bool effectivePIPMode = PIPMode;
		if (newPIPMode.HasValue)
		{
			targetPIPMode = newPIPMode.Value;
			// A requested PIP or FS mode is recorded only when the image does not require the
			// opposite mode. Otherwise the old setting stays, and targetPIPMode may differ from what
			// PIPMode will report afterwards.
			if (imageObj.IsPIPModeSupported())
			{
				if (targetPIPMode)
				{
					if (!imageObj.IsFSModeRequired())
					{
						_pipModeSetting = newPIPMode;
					}
				}
				else if (!imageObj.IsPIPModeRequired())
				{
					_pipModeSetting = newPIPMode;
				}
			}
			else
			{
				// On images without PIP support, an unsupported true request throws only when
				// asked to. Otherwise the request is forced to FS and the override is cleared.
				if (targetPIPMode && throwOnInvalidPIP)
				{
					throw new NotSupportedException("PIP mode adjustment");
				}
				targetPIPMode = false;
				_pipModeSetting = null;
			}
		}
		else
		{
			targetPIPMode = imagePIPMode;
			_pipModeSetting = null;
		}
		if (effectivePIPMode == targetPIPMode)
		{
			return false;
		}
		// The mode is persisted to the image only for client calls, or when no override is held.
		// An override that comes from the bitmap generation settings changes only the session
		// view.
		SetPIPMode_ImageTypeSpecific(targetPIPMode, clientCall || !_pipModeSetting.HasValue);
		PropertyChangesCollector accumulatedChanges = _accumulatedChanges;
		if (accumulatedChanges == null)
		{
			return true;
		}
		// The notifications are queued only while a collector is active; outside interactive mode
		// the change still happens but nobody is told. A PIP switch also moves the IR area and
		// changes the bitmap, so both of those are queued too.
		accumulatedChanges.AddPropertyChange("PIPMode");
		NotifyPIPAreaLocationChange();
		NotifyIRBitmapChange();
		return true;
	}

	protected void InitBlendingLevelSetting()
	{
		// The blending override is taken from the settings only when a control image exists;
		// otherwise the local setting is left as it was.
		if (_controlImage.GetHandle() != null)
		{
			int? blendingLevelOverride = _bmpGenerationSettings.BlendingLevelOverride;
			_blendingLevelSetting = blendingLevelOverride;
		}
	}

	[return: MarshalAs(UnmanagedType.U1)]
	protected bool ChangeBlendingLevel([MarshalAs(UnmanagedType.U1)] bool throwOnInvalidLevel, int? newBlendingLevel, [MarshalAs(UnmanagedType.U1)] bool clientCall)
	{
		IRImageBase imageObj = _imageObj;
		if (imageObj.IsBlendingLevelAdjustmentSupported())
		{
			int storedLevel = imageObj.GetBlendingLevel();
			// This is the effective level before the change: the local override when one exists,
			// otherwise the level stored in the image. The early return below compares against
			// this value, so re-applying the same effective level raises no change.
			int previousLevel = (_blendingLevelSetting.HasValue ? _blendingLevelSetting.Value : storedLevel);
			int newLevel;
			if (newBlendingLevel.HasValue)
			{
				int requestedLevel = newBlendingLevel.Value;
				// Out-of-range levels are clamped rather than rejected: 300 becomes 255 and -5
				// becomes 0.
				newLevel = ((requestedLevel < 0) ? 0 : ((requestedLevel > 255) ? 255 : requestedLevel));
				if (imageObj.IsBlendingLevelAdjustmentSupported())
				{
					_blendingLevelSetting = newLevel;
				}
				else
				{
					if (throwOnInvalidLevel)
					{
						throw new NotSupportedException("Blending adjustment");
					}
					_blendingLevelSetting = null;
					return false;
				}
			}
			else
			{
				// A null override clears the local setting and falls back to the image's stored
				// level.
				newLevel = storedLevel;
				_blendingLevelSetting = null;
			}
			if (previousLevel == newLevel)
			{
				return false;
			}
			// The image's stored level is written only for a client call, or when no override
			// remains. A settings-driven override stays local to this object and leaves the
			// image's stored level untouched.
			if (clientCall || !_blendingLevelSetting.HasValue)
			{
				imageObj.SetBlendingLevel(newLevel);
			}
			PropertyChangesCollector accumulatedChanges = _accumulatedChanges;
			if (accumulatedChanges == null)
			{
				return true;
			}
			accumulatedChanges.AddPropertyChange("BlendingLevel");
			NotifyIRBitmapChange();
		}
		return true;
	}

	[return: MarshalAs(UnmanagedType.U1)]
	protected bool ChangeIRBitmapSize(Size newSize)
	{
		bool bitmapSizeChanged = false;
		bool fractionalZoomChanged = false;
		bool zoomFactorChanged = false;
		bool minZoomChanged = false;
		bool maxZoomChanged = false;
		// Each flag set by the image object maps to exactly one notification, and notifications
		// fire only when the call succeeds.
		bool succeeded = _imageObj.ChangeBaseIRImageBitmapSize(newSize, ref bitmapSizeChanged, ref fractionalZoomChanged, ref zoomFactorChanged, ref minZoomChanged, ref maxZoomChanged);
		if (succeeded)
		{
			if (bitmapSizeChanged)
			{
				NotifyIRBitmapSizeChange();
			}
			if (fractionalZoomChanged)
			{
				NotifyFractionalZoomChange();
			}
			if (zoomFactorChanged)
			{
				NotifyZoomFactorChange();
			}
			if (minZoomChanged)
			{
				NotifyMinSupportedZoomFactorChange();
			}
			if (maxZoomChanged)
			{
				NotifyMaxSupportedZoomFactorChange();
			}
		}
		return succeeded;
	}

	protected void NotifyIRBitmapSizeChange()
	{
		PropertyChangesCollector accumulatedChanges = _accumulatedChanges;
		if (accumulatedChanges != null)
		{
			// A size change also moves the PIP area and changes the bitmap, so both of those are
			// queued with it.
			accumulatedChanges.AddPropertyChange("IRBitmapSize");
			NotifyPIPAreaLocationChange();
			NotifyIRBitmapChange();
		}
	}

	protected float GetCurrentRotationAngle()
	{
		float rotationAngle = 0.0f;
		_imageObj.GetCurrentRotationAngle(true, ref rotationAngle);
		return rotationAngle;
	}

	[return: MarshalAs(UnmanagedType.U1)]
	protected bool ChangeRotationAngle(float newRotationAngle)
	{
		bool zoomFactorChanged = false;
		// Rotation goes through the same size-change notification, since a rotated bitmap has new
		// dimensions.
		if (!_imageObj.ChangeRotationAngle(true, newRotationAngle, ref zoomFactorChanged))
		{
			return false;
		}
		NotifyIRBitmapSizeChange();
		return true;
	}

	[return: MarshalAs(UnmanagedType.U1)]
	protected bool ChangeIntegralZoomFactor(int integralZoom)
	{
		bool fractionalZoomChanged = false;
		// The fractional zoom is reported only when the integral change altered it. The bitmap
		// size change is reported either way.
		if (!_imageObj.ChangeIntegralZoom(true, integralZoom, ref fractionalZoomChanged))
		{
			return false;
		}
		if (fractionalZoomChanged)
		{
			NotifyFractionalZoomChange();
		}
		NotifyIRBitmapSizeChange();
		return true;
	}

	[return: MarshalAs(UnmanagedType.U1)]
	protected bool ChangeFractionalZoom([MarshalAs(UnmanagedType.U1)] bool thowOnInvalidZoom, float fractionalZoom)
	{
		bool zoomFactorChanged = false;
		if (!_imageObj.ChangeFractionalZoom(thowOnInvalidZoom, fractionalZoom, ref zoomFactorChanged))
		{
			return false;
		}
		// FractionalZoom is always reported after a successful change, ZoomFactor only when the
		// integral factor moved, and the bitmap size change always.
		NotifyFractionalZoomChange();
		if (zoomFactorChanged)
		{
			NotifyZoomFactorChange();
		}
		NotifyIRBitmapSizeChange();
		return true;
	}

	protected void NotifyMinSupportedZoomFactorChange()
	{
		PropertyChangesCollector accumulatedChanges = _accumulatedChanges;
		if (accumulatedChanges != null)
		{
			accumulatedChanges.AddPropertyChange("MinSupportedZoomFactor");
		}
	}

	protected void NotifyMaxSupportedZoomFactorChange()
	{
		PropertyChangesCollector accumulatedChanges = _accumulatedChanges;
		if (accumulatedChanges != null)
		{
			accumulatedChanges.AddPropertyChange("MaxSupportedZoomFactor");
		}
	}

	protected void NotifyZoomFactorChange()
	{
		PropertyChangesCollector accumulatedChanges = _accumulatedChanges;
		if (accumulatedChanges != null)
		{
			accumulatedChanges.AddPropertyChange("ZoomFactor");
		}
	}

	protected void NotifyFractionalZoomChange()
	{
		PropertyChangesCollector accumulatedChanges = _accumulatedChanges;
		if (accumulatedChanges != null)
		{
			accumulatedChanges.AddPropertyChange("FractionalZoom");
		}
	}

	protected void NotifyBitmapGenerationSettingsChange()
	{
		PropertyChangesCollector accumulatedChanges = _accumulatedChanges;
		if (accumulatedChanges != null)
		{
			accumulatedChanges.AddPropertyChange("BitmapGenerationSettings");
		}
	}

	protected void NotifyIRBitmapChange()
	{
		PropertyChangesCollector accumulatedChanges = _accumulatedChanges;
		if (accumulatedChanges != null)
		{
			accumulatedChanges.AddPropertyChange("IRBitmap");
		}
	}

	protected void NotifyPIPAreaLocationChange()
	{
		PropertyChangesCollector accumulatedChanges = _accumulatedChanges;
		if (accumulatedChanges != null)
		{
			accumulatedChanges.AddPropertyChange("IRAreaLocationOnIRBitmap");
		}
	}

	protected virtual void InvalidateTempMarkersStatistics()
	{
		if (null != _centerPoint)
		{
			_centerPoint.InvalidateTempStatistics();
		}
		if (null != _centerBox)
		{
			_centerBox.InvalidateTempStatistics();
		}
		if (null != _hotPoint)
		{
			_hotPoint.InvalidateTempStatistics();
		}
		if (null != _coldPoint)
		{
			_coldPoint.InvalidateTempStatistics();
		}
		if (null != _fullIRSensorBox)
		{
			_fullIRSensorBox.InvalidateTempStatistics();
		}
		// The lists are visited through an array, here holding only the user-defined list. Every
		// entry must be an IRMarkerImpl, or the cast throws.
		ArrayList[] markerLists = new ArrayList[1] { _userDefinedMarkers };
		int listIdx = 0;
		if (0 < markerLists.Length)
		{
			do
			{
				ArrayList markerList = markerLists[listIdx];
				int markerIdx = 0;
				if (0 < markerList.Count)
				{
					do
					{
						((IRMarkerImpl)markerList[markerIdx]).InvalidateTempStatistics();
						markerIdx++;
					}
					while (markerIdx < markerList.Count);
				}
				listIdx++;
			}
			while (listIdx < markerLists.Length);
		}
	}

	protected void SetPIPMode_ImageTypeSpecific([MarshalAs(UnmanagedType.U1)] bool pip, [MarshalAs(UnmanagedType.U1)] bool setPIPOnFile)
	{
		IRImageBase imageObj = _imageObj;
		if (!imageObj.IsPIPModeSupported())
		{
			// Callers must check PIP support first; here an unsupported image always throws.
			throw new NotSupportedException("PIP Mode adjustment");
		}
		imageObj.SetPIPMode(pip, setPIPOnFile);
	}

	protected virtual void CheckImageLevelRadiometryData_FlexCam()
	{
		IIRImageInfo iiFlexCam = _iiFlexCam;
		if (iiFlexCam == null)
		{
			throw new IRAccessLibException("IR image file error: Image information not found");
		}
		TemperatureUnit displayTemperatureUnits = iiFlexCam.GetDisplayTemperatureUnits();
		// An out-of-range display unit stored in the file is coerced to Celsius instead of failing
		// the load. An invalid background temperature, by contrast, is fatal.
		switch (displayTemperatureUnits)
		{
		default:
			_iiFlexCam.SetDisplayTemperatureUnits(TemperatureUnit.Celsius);
			break;
		case TemperatureUnit.Celsius:
		case TemperatureUnit.Fahrenheit:
		case TemperatureUnit.Kelvin:
			break;
		}
		if (!TempHelpers.IsValidTempC(_iiFlexCam.GetBgTempC()))
		{
			throw new IRAccessLibException("IR image file error: Detected invalid background temperature value");
		}
		GC.KeepAlive(this);
	}

	protected virtual void InitMarkers_FlexCam()
	{
		IRImageBase imageObj = _imageObj;
		_centerPoint = new IRMarkerImpl(this, IR_MARKER_TYPE.STD_CENTER_POINT, imageObj.GetCenterPoint());
		// The full-sensor box is a detached rectangle setup (no owning segment) covering the whole
		// sensor rectangle, so it is never written back as a file marker.
		IIRRectMarkerSetup iIRRectMarkerSetup = new RectMarkerSegment(null);
		Rectangle sensorRect = imageObj.GetIRSensor().GetSensorRect();
		iIRRectMarkerSetup.SetRectLocation(sensorRect);
		IIRRectMarkerSetup centerBox = imageObj.GetCenterBox();
		// Only these two families have their center box placed from the image's own rectangle;
		// other families keep the location stored in the center box setup.
		switch (CameraInfo.IRCameraFamily)
		{
		case IR_CAMERA_FAMILY.TI_NEMESIS:
		{
			Rectangle centerBoxRectangle3 = ((IRImage.IRImageNemesis)_imageObj).GetCenterBoxRectangle();
			centerBox.SetRectLocation(centerBoxRectangle3);
			break;
		}
		case IR_CAMERA_FAMILY.TI_ROMULUS:
		{
			Rectangle centerBoxRectangle2 = ((IRImage.IRImageRomulus)_imageObj).GetCenterBoxRectangle();
			centerBox.SetRectLocation(centerBoxRectangle2);
			break;
		}
		}
		_centerBox = new IRMarkerImpl(this, IR_MARKER_TYPE.STD_CENTER_BOX, centerBox);
		_hotPoint = new IRMarkerImpl(this, IR_MARKER_TYPE.STD_HOTTEST_POINT, imageObj.GetHotPoint());
		_coldPoint = new IRMarkerImpl(this, IR_MARKER_TYPE.STD_COLDEST_POINT, imageObj.GetColdPoint());
		_fullIRSensorBox = new IRMarkerImpl(this, IR_MARKER_TYPE.STD_FULL_IR_SENSOR, iIRRectMarkerSetup);
		int resultCode = 0;
		for (int i = 0; i < imageObj.GetPointMarkersCount(); i++)
		{
			_userDefinedMarkers.Add(new IRMarkerImpl(this, IR_MARKER_TYPE.POINT, imageObj.GetPointMarker(i, ref resultCode)));
		}
		for (int j = 0; j < imageObj.GetRectMarkersCount(); j++)
		{
			_userDefinedMarkers.Add(new IRMarkerImpl(this, IR_MARKER_TYPE.RECTANGLE, imageObj.GetRectMarker(j, ref resultCode)));
		}
		for (int k = 0; k < imageObj.GetEllipseMarkersCount(); k++)
		{
			_userDefinedMarkers.Add(new IRMarkerImpl(this, IR_MARKER_TYPE.ELLIPSE, imageObj.GetEllipseMarker(k, ref resultCode)));
		}
		for (int l = 0; l < imageObj.GetLineMarkersCount(); l++)
		{
			_userDefinedMarkers.Add(new IRMarkerImpl(this, IR_MARKER_TYPE.LINE, imageObj.GetLineMarker(l, ref resultCode)));
		}
		for (int m = 0; m < imageObj.GetPolygonMarkersCount(); m++)
		{
			IIRPolygonMarkerSetup polygonMarker = (IIRPolygonMarkerSetup)imageObj.GetPolygonMarker(m, ref resultCode);
			// Polygon markers read from the file that were never initialized are deleted from the
			// image on load instead of being exposed.
			if (!polygonMarker.IsInitialized())
			{
				imageObj.DeleteMarker(polygonMarker);
				m--;
			}
			else
			{
				_userDefinedMarkers.Add(new IRMarkerImpl(this, IR_MARKER_TYPE.POLYGON, polygonMarker));
			}
		}
	}

	protected unsafe void SetAudioDataStream(AudioDataStream strm)
	{
		int currentElementCount = 0;
		IS2Loader loader = _imageObj.GetLoader();
		// Any existing audio segment is deleted before the null check, so passing null removes the
		// stored audio and then throws.
		int audioSegmentIdx = loader.FindFirstSegmentOfType(SegmentType.ST_AUDIO_DATA);
		if (audioSegmentIdx >= 0)
		{
			loader.DeleteSegment(_loader.GetAudioSegmentAt(audioSegmentIdx));
		}
		if (strm == null)
		{
			throw new IRAccessLibException();
		}
		AudioDataSegment audioDataSegment = loader.CreateAudioSegment(SegmentType.ST_AUDIO_DATA, ref currentElementCount);
		// The segment is looked up again after creation and the loader's stored instance is used,
		// if one is found.
		audioSegmentIdx = loader.FindFirstSegmentOfType(SegmentType.ST_AUDIO_DATA);
		if (audioSegmentIdx >= 0)
		{
			audioDataSegment = loader.GetAudioSegmentAt(audioSegmentIdx);
		}
		// This cast throws InvalidCastException for any stream type other than
		// GladiatorAudioStream.
		GladiatorAudioStream audioDataStream = (GladiatorAudioStream)strm;
		if (audioDataStream != null)
		{
			MemoryBlockHandle memoryBlock = new MemoryBlockHandle();
			try
			{
				switch (audioDataStream.AudioDataFormat.BitsPerSample)
				{
				case 8:
				{
					byte[] hardwareCompatibleAudioData = (byte[])audioDataStream.GetHardwareCompatibleAudioData(0, typeof(byte));
					int sampleCount = hardwareCompatibleAudioData.Length;
					memoryBlock.reset(MemoryBlock.New((uint)sampleCount));
					if (sampleCount > 0)
					{
						byte* blockData = (byte*)memoryBlock.op_MemberSelection().GetMemoryPtrDirect();
						for (int i = 0; i < sampleCount; i++)
						{
							blockData[i] = hardwareCompatibleAudioData[i];
						}
					}
					break;
				}
				case 16:
				{
					short[] hardwareCompatibleAudioData = (short[])audioDataStream.GetHardwareCompatibleAudioData(0, typeof(short));
					int sampleCount = hardwareCompatibleAudioData.Length;
					// 16-bit samples take two bytes each, so 1000 samples need a 2000-byte block.
					memoryBlock.reset(MemoryBlock.New((uint)(sampleCount << 1)));
					if (sampleCount > 0)
					{
						short* blockData = (short*)memoryBlock.op_MemberSelection().GetMemoryPtrDirect();
						for (int i = 0; i < sampleCount; i++)
						{
							blockData[i] = hardwareCompatibleAudioData[i];
						}
					}
					break;
				}
				}
				// Other sample sizes allocate nothing, so the block stays empty and no audio is
				// loaded into the segment.
				if (null != memoryBlock.GetBlock())
				{
					audioDataSegment.LoadAudioStream(memoryBlock, ref currentElementCount);
				}
			}
			finally
			{
				((IDisposable)memoryBlock).Dispose();
			}
		}
	}

	protected AudioDataStream GetAudioDataStream()
	{
		AudioFileHandle audioFile = default(AudioFileHandle);
		AudioDataSegment audioDataSegment;
		int currentElementCount = 0;
		IS2Loader loader = _imageObj.GetLoader();
		int audioSegmentIdx = loader.FindFirstSegmentOfType(SegmentType.ST_AUDIO_DATA);
		if (audioSegmentIdx < 0)
		{
			// Reading audio from an image without any creates an empty audio segment as a side
			// effect.
			audioDataSegment = loader.CreateAudioSegment(SegmentType.ST_AUDIO_DATA, ref currentElementCount);
			if (audioDataSegment == null)
			{
				throw new IRAccessLibException();
			}
		}
		else
		{
			audioDataSegment = loader.GetAudioSegmentAt(audioSegmentIdx);
		}
		audioDataSegment.GetAudioFile(ref audioFile, ref currentElementCount);
		AudioDataStream result;
		try
		{
			// release() hands ownership of the native file to the new stream, so disposing the
			// emptied handle in finally does not close it. If the constructor throws, that same
			// Dispose frees the handle.
			result = new GladiatorAudioStream(audioFile.release(), AudioStreamType.AudioDataSource);
		}
		finally
		{
			audioFile.Dispose();
		}
		return result;
	}

	/// <summary>
	/// This attribute lets corrupted-state exceptions from native release code reach the finally
	/// block during disposal.
	/// </summary>
	[HandleProcessCorruptedStateExceptions]
	protected virtual void Dispose([MarshalAs(UnmanagedType.U1)] bool disposing)
	{
		if (disposing)
		{
			// The finally block guarantees the control image handle is disposed even if releasing
			// the file or image object throws.
			try
			{
				ReleaseResources();
			}
			finally
			{
				((IDisposable)_controlImage).Dispose();
			}
		}
	}

	public void Dispose()
	{
		Dispose(disposing: true);
		// Everything is released by the explicit call, so finalization is suppressed.
		GC.SuppressFinalize(this);
	}
}
