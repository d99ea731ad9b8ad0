/*
 * Abstract base for thermal-image objects. It holds handles to the IR sensor, the optional
 * visible-light control image, palette, isotherm and alarm settings, camera and image info, and
 * lazily built helpers such as the coordinates mapper, FOV controls and blending control.
 * Image-type subclasses supply raw reads and writes through the `_ImageTypeSpecific` and
 * `_CameraSpecific` hooks. The public methods here add validation, unit conversion, clamping and
 * defaults around those hooks. Bitmap, temperature and zoom calls all share the single cached
 * mapper, and several mapping calls switch its zoom and PIP mode for one call and then restore
 * them. `Dispose(true)` resets every handle field.
 */
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.Drawing.Drawing2D;
using System.Runtime.ExceptionServices;
using System.Runtime.InteropServices;

using ClrMarshal;

using Selmetra.Thermography.LibSupport1;
using Selmetra.Thermography.IRAccess;
using Selmetra.Thermography.IRAccess1;
using Selmetra.Thermography.IRData;
using Selmetra.Thermography.IS2;


namespace Selmetra.Thermography.IRImage
{

	internal abstract partial class IRImageBase 
		: IRImageBase_WithProperties
	{

		//
		// Common object fields
		//

		protected readonly SensorHandle _irSensor;
		/// <summary>
		/// A null handle here is the single test `ContainsEmbeddedControlImage` uses, and that
		/// result gates PIP, blending, temperature alarms, VL sensor size and the control bitmap.
		/// </summary>
		protected readonly ControlImageHandle _controlImage;
        
		/// <summary>
		/// Passed with the IR sensor to `IRBitmapGenerator.Init` each time an IR or fused bitmap is
		/// generated.
		/// </summary>
		protected readonly TCMapperHandle _tcMapper;
		/// <summary>
		/// Empty until `GetCoordinatesMapper` first builds a mapper. After that, all zoom, PIP and
		/// point/rect mapping calls share that one cached instance.
		/// </summary>
		protected readonly SensorMapperHandle _mapper;

		/// <summary>
		/// Only bit 0 is read in this class, by `IsFusionLevelConstrained`, which reports
		/// constrained when the bit is clear.
		/// </summary>
		protected uint _openFlags;
		/// <summary>
		/// Filled on first use by `GetBlendingLevelControl`, and only when blending adjustment is
		/// supported.
		/// </summary>
		protected readonly BlendingLevelHandle _blendingLevel;
		/// <summary>
		/// Filled by `LoadUpgradedFeaturesData_V1`. Its data header is read as
		/// `FEATURES_UPGRADES_DATA_V1` by the static accessors and by
		/// `GetTempAlarmData_ImageTypeSpecific`.
		/// </summary>
		protected readonly UpgradedFeaturesHandle _upgradedFeatures;
		/// <summary>
		/// Source of the calibration dates, encoded version numbers and IR lens text. The lens
		/// getters tolerate an empty handle, but the date and version getters call through it
		/// directly.
		/// </summary>
		protected readonly CameraInfoHandle4 _cameraInfo;
		
		/// <summary>
		/// Image-info object behind the marker methods, the radiometric annotation flag, the
		/// default temperature units and the base emissivity. The marker methods check it for null
		/// and answer 0, null or 5023; the unit and emissivity hooks do not check.
		/// </summary>
		protected readonly ImageInfoHandle2 _iiFlexCam;
		/// <summary>
		/// Created by `CreatePaletteSettings`. `GetAutoscaleTemperatureRange` reads its stored
		/// minimum span and can write the scale minimum and maximum through it.
		/// </summary>
		protected readonly PaletteScaleHandle2 _paletteSettings;
		/// <summary>
		/// Stays empty when the image type supplies no isotherm data; see `CreateIsothermSettings`.
		/// </summary>
		protected readonly IsothermScaleHandle2 _isothermSettings;
		/// <summary>
		/// Filled by `CreateTemperatureAlarmSettings` or `EnsureColorAlarmsSegmentPresence`. When
		/// present and enabled, it forces the fused bitmap path in `IsBlendingRequired`.
		/// </summary>
		protected readonly AlarmScaleHandle _colorAlarmSettings;

		/// <summary>
		/// Each FOV control is created on first request and cached; the VL one only exists when a
		/// control image is present.
		/// </summary>
		protected readonly SensorFovHandle _irFOVControl;
		protected readonly SensorFovHandle _vlFOVControl;

		/// <summary>
		/// Lens text is cached after its first non-empty read, with CR, LF and NUL trimmed from
		/// both ends. A null cached value means it has not been read yet.
		/// </summary>
		protected readonly StringHandle _irLensDescription;
		protected readonly StringHandle _irLensSerialNumber;


		/// <summary>
		/// Raw blending level stored by the image type. The public get/set pair below decides
		/// whether this stored value is honoured or forced to the full-IR level.
		/// </summary>
		protected abstract int GetImageTypeCompatibleBlendingLevelValue_ImageTypeSpecific();
		protected abstract void SetImageTypeCompatibleBlendingLevelValue_ImageTypeSpecific(
			Byte blendingLevelValue
			);

		public abstract CompassData CompassInfo { get; }


		/// <summary>
		/// The rectangle `GetCenterPointTempC` passes to the sensor's temperature map.
		/// </summary>
		public abstract Rectangle GetCenterPointIRSensorLocation();
		/// <summary>
		/// Both sizes feed the coordinates mapper when `GetCoordinatesMapper` builds it, so they
		/// must be available before the first zoom or bitmap call.
		/// </summary>
		protected abstract Size GetStandardTargetImageSize();
		protected abstract Size GetStandardPIPImageSize();
        
		protected abstract void CheckRadiometryCoefficients_ImageTypeSpecific();
		protected abstract string GetTIDeviceModelName_ImageTypeSpecific();
		protected abstract long GetCaptureDateTimeInWindowsFormat_ImageTypeSpecific();

		/// <summary>
		/// Raw background temperature in Celsius. `SetBackgroundTemp` calls the setter only after a
		/// range check and reports the setter's return value as the stored result.
		/// </summary>
		protected abstract float GetBackgroundTempC_ImageTypeSpecific();
		protected abstract float SetBackgroundTempC_ImageTypeSpecific(float bgTempC);

		protected abstract Size GetTIDeviceIRModelSensorSize_ImageTypeSpecific();
		protected abstract Size GetTIDeviceVLSensorSize_ImageTypeSpecific();
		protected abstract IRLENS_TYPE GetIRLensType_ImageTypeSpecific();

		/// <summary>
		/// Wrapped into an `IRPaletteScaleProxy` by `CreatePaletteSettings`.
		/// </summary>
		protected abstract IIRPaletteData GetPaletteData_ImageTypeSpecific();

		/// <summary>
		/// Raw PIP flag of the file. `GetPIPMode` reads it only when PIP is supported, and
		/// `SetPIPMode` writes it only when asked to adjust the file.
		/// </summary>
		[return: MarshalAs(UnmanagedType.U1)]
		protected abstract bool GetPIPMode_ImageTypeSpecific();
		protected abstract void SetPIPMode_ImageTypeSpecific(
			[MarshalAs(UnmanagedType.U1)]
			bool pipMode
			);



		/// <summary>
		/// Adjustment needs a control image, distinct full-IR and full-VL levels, and both levels
		/// accepted by the blending validator. With this class's levels 0 and 31 the inequality
		/// holds, so the answer depends on the control image and the validator. An override making
		/// both ends equal turns adjustment off.
		/// </summary>
		[return: MarshalAs(UnmanagedType.U1)]
		public override bool IsBlendingLevelAdjustmentSupported()
		{
			if (
				ContainsEmbeddedControlImage()
				&& (	GetImageTypeCompatibleBlendingLevelValueForFullIR()
						!= GetImageTypeCompatibleBlendingLevelValueForFullVL() ) 
				&& IRAccess1.Validators.IsValidBlendingLevel(false, 
						GetImageTypeCompatibleBlendingLevelValueForFullIR()
						)
				&& IRAccess1.Validators.IsValidBlendingLevel(false, 
						GetImageTypeCompatibleBlendingLevelValueForFullVL()
						)
				)
			{
				return true;
			}
			else
			{
				return false;
			}
		}

		public override int GetImageTypeCompatibleBlendingLevelValueForFullIR()
		{
			// Standard, no transparency
			return 0;
		}
		
		/// <summary>
		/// Opposite end of the blending range from the full-IR level.
		/// `IsBlendingLevelAdjustmentSupported` requires the two ends to differ.
		/// </summary>
		public override int GetImageTypeCompatibleBlendingLevelValueForFullVL()
		{
			return 31;
		}

		/// <summary>
		/// When adjustment is not supported, the stored level is forced to the full-IR value. A
		/// file without a control image storing 12 is rewritten to 0 and 0 is returned, so reading
		/// this value can change the image data.
		/// </summary>
		public override int GetImageTypeCompatibleBlendingLevelValue()
		{
			if (IsBlendingLevelAdjustmentSupported())
			{
				return GetImageTypeCompatibleBlendingLevelValue_ImageTypeSpecific();
			}
			else
			{
				int compatibleBlendingLevel = GetImageTypeCompatibleBlendingLevelValueForFullIR();

				if (
					GetImageTypeCompatibleBlendingLevelValue_ImageTypeSpecific()
					!= compatibleBlendingLevel
					)
				{
					SetImageTypeCompatibleBlendingLevelValue_ImageTypeSpecific(
						(Byte)compatibleBlendingLevel
						);
				}

				return compatibleBlendingLevel;
			}
		}

		/// <summary>
		/// When adjustment is not supported the request is ignored, leaving the stored level as is.
		/// Otherwise the level goes to the image type as a `Byte`.
		/// </summary>
		public override void SetImageTypeCompatibleBlendingLevelValue(
			int blendingLevel
			)
		{
			if (IsBlendingLevelAdjustmentSupported())
			{
				SetImageTypeCompatibleBlendingLevelValue_ImageTypeSpecific(
					(Byte)blendingLevel
					);
			}
			else
			{
				return;
			}
		}

		/// <summary>
		/// These static accessors cast the upgraded-features data header to
		/// `FEATURES_UPGRADES_DATA_V1` and read or write its fields through the pointer. Writes
		/// therefore land in that header, and the header must be at least that structure's size.
		/// </summary>
		protected static unsafe float UpgradedFeatures_GetTransmissionCorrectionCoefficient(
			IUpgradedFeaturesData upgradedFeaturesData
			)
		{
			FEATURES_UPGRADES_DATA_V1*	upgradedFeatures 
				= (FEATURES_UPGRADES_DATA_V1*)upgradedFeaturesData.GetDataHeader();

			return upgradedFeatures->transmissionCorrectionCoeff;
		}

		/// <summary>
		/// An invalid coefficient is not rejected but replaced by 1.0. The header field therefore
		/// always ends up either valid or exactly 1.0.
		/// </summary>
		protected static unsafe void UpgradedFeatures_SetTransmissionCorrectionCoefficient(
			IUpgradedFeaturesData upgradedFeaturesData,
			float transmissionCorrectionCoeff
			)
		{
			FEATURES_UPGRADES_DATA_V1*	upgradedFeatures 
				= (FEATURES_UPGRADES_DATA_V1*)upgradedFeaturesData.GetDataHeader();

			if ( TempHelpers.IsValidTransmissionCorrectionCoefficient(
					transmissionCorrectionCoeff
					) 
				)
			{
				upgradedFeatures->transmissionCorrectionCoeff
					= transmissionCorrectionCoeff;
			}
			else
			{
				upgradedFeatures->transmissionCorrectionCoeff = 1.0f;
			}
		}


		/// <summary>
		/// Stored in the `isotherm4StatesModeFlag` field. Any nonzero value reads as true, and the
		/// setter below writes only 1 or 0.
		/// </summary>
		[return: MarshalAs(UnmanagedType.U1)]
		protected static unsafe bool UpgradedFeatures_GetUltraContrastModeFlag(
			IUpgradedFeaturesData upgradedFeaturesData
			)
		{
			FEATURES_UPGRADES_DATA_V1*	upgradedFeatures 
				= (FEATURES_UPGRADES_DATA_V1*)upgradedFeaturesData.GetDataHeader();

			return ((0 != upgradedFeatures->isotherm4StatesModeFlag) ? true : false);
		}
		
		protected static unsafe void UpgradedFeatures_SetUltraContrastModeFlag(
				IUpgradedFeaturesData upgradedFeaturesData,
				[MarshalAs(UnmanagedType.U1)] 
				bool ultraContrastPaletteModeFlag
				)
		{
			FEATURES_UPGRADES_DATA_V1*	upgradedFeatures 
				= (FEATURES_UPGRADES_DATA_V1*)upgradedFeaturesData.GetDataHeader();

			upgradedFeatures->isotherm4StatesModeFlag
				= ( ultraContrastPaletteModeFlag
					? 1
					: 0
					);
		}

		/// <summary>
		/// Any nonzero `isothermModeFlag` reads as true; the setter writes only 1 or 0.
		/// </summary>
		[return: MarshalAs(UnmanagedType.U1)]
		protected static unsafe bool UpgradedFeatures_GetIsothermModeFlagForTemperatureAlarms(
			IUpgradedFeaturesData upgradedFeaturesData
			)
		{
			FEATURES_UPGRADES_DATA_V1*	upgradedFeatures 
				= (FEATURES_UPGRADES_DATA_V1*)upgradedFeaturesData.GetDataHeader();

			return ((0 != upgradedFeatures->isothermModeFlag) ? true : false);
		}
		
		protected static unsafe void UpgradedFeatures_SetIsothermModeFlagForTemperatureAlarms(
				IUpgradedFeaturesData upgradedFeaturesData,
				[MarshalAs(UnmanagedType.U1)] 
				bool isothermModeFlag
				)
		{
			FEATURES_UPGRADES_DATA_V1*	upgradedFeatures 
				= (FEATURES_UPGRADES_DATA_V1*)upgradedFeaturesData.GetDataHeader();

			upgradedFeatures->isothermModeFlag
				= ( isothermModeFlag
					? 1
					: 0
					);
		}


		/// <summary>
		/// Only the low 24 bits are kept, both on read and on write. A value of 0xFF123456 is
		/// stored and returned as 0x00123456, so a top byte never survives.
		/// </summary>
		protected static unsafe UInt32 UpgradedFeatures_GetIsothermModeColorForTemperatureAlarms(
			IUpgradedFeaturesData upgradedFeaturesData
			)
		{
			FEATURES_UPGRADES_DATA_V1*	upgradedFeatures 
				= (FEATURES_UPGRADES_DATA_V1*)upgradedFeaturesData.GetDataHeader();

			return ( (UInt32)(upgradedFeatures->isothermColor & 0x00FFFFFF) );
		}

		protected static unsafe void UpgradedFeatures_SetIsothermModeColorForTemperatureAlarms(
			IUpgradedFeaturesData upgradedFeaturesData,
			UInt32 colorValue
			)
		{
			FEATURES_UPGRADES_DATA_V1*	upgradedFeatures 
				= (FEATURES_UPGRADES_DATA_V1*)upgradedFeaturesData.GetDataHeader();

			upgradedFeatures->isothermColor = (int)(colorValue & 0x00FFFFFF);
		}


		/// <summary>
		/// Without an image-info object the flag reads as false, and
		/// `SetShowRadiometricAnnotations` silently drops the write.
		/// </summary>
		[return: MarshalAs(UnmanagedType.U1)]
		public override bool GetShowRadiometricAnnotations()
		{
			if (_iiFlexCam.GetHandle() != null)
			{
				return _iiFlexCam.GetHandle().GetShowRadiometricAnnotations();
			}
			else
			{
				return false;
			}
		}
		
		/// <summary>
		/// Mirrors the getter: the flag is forwarded only when image info exists; otherwise the
		/// call does nothing.
		/// </summary>
		public override void SetShowRadiometricAnnotations(		
			[MarshalAs(UnmanagedType.U1)]
			bool showFlag
			)
		{
			if (_iiFlexCam.GetHandle() != null)
			{
				_iiFlexCam.GetHandle().SetShowRadiometricAnnotations(showFlag);
			}
			else
			{
				return;
			}
		}

		// Point, line and area markers support: IIRMarkersControl

		public override IIRRectMarkerSetup GetCenterBox()
		{
			// The centre box, centre, hot and cold point getters all return null when no
			// image-info object exists.
			if (_iiFlexCam.GetHandle() != null)
			{
				return _iiFlexCam.GetHandle().GetCenterBox();
			}
			else
			{
				return null;
			}
		}

		public override IIRPointMarkerSetup GetCenterPoint()
		{
			if (_iiFlexCam.GetHandle() != null)
			{
				return _iiFlexCam.GetHandle().GetCenterPoint();
			}
			else
			{
				return null;
			}
		}


		public override IIRPointMarkerSetup GetHotPoint()
		{
			if (_iiFlexCam.GetHandle() != null)
			{
				return _iiFlexCam.GetHandle().GetHotPoint();
			}
			else
			{
				return null;
			}
		}


		public override IIRPointMarkerSetup GetColdPoint()
		{
			if (_iiFlexCam.GetHandle() != null)
			{
				return _iiFlexCam.GetHandle().GetColdPoint();
			}
			else
			{
				return null;
			}
		}


		/// <summary>
		/// Every marker count reads 0 without image info, so a loop from 0 to the count does
		/// nothing in that case.
		/// </summary>
		public override int GetPointMarkersCount()
		{
			if (_iiFlexCam.GetHandle() != null)
			{
				return _iiFlexCam.GetHandle().GetPointMarkersCount();
			}
			else
			{
				return 0;
			}
		}

		/// <summary>
		/// Without image info, `err` is set to 5023 and null returned. Otherwise `err` holds
		/// whatever the image-info object writes. The create and get methods for the other marker
		/// kinds follow the same rule.
		/// </summary>
		public override IIRMarkerSetup GetPointMarker(
			int markerIdx,
			ref int err
			)
		{
			if (_iiFlexCam.GetHandle() != null)
			{
				return _iiFlexCam.GetHandle().GetPointMarker(markerIdx, ref err);
			}
			else
			{
				err = 5023;
				return null;
			}
		}


		public override IIRMarkerSetup CreatePointMarker(
			string markerName,
			ref int err
			)
		{
			if (_iiFlexCam.GetHandle() != null)
			{
				return _iiFlexCam.GetHandle().CreatePointMarker(markerName, ref err);
			}
			else
			{
				err = 5023;
				return null;
			}
		}

		/// <summary>
		/// Returns the image-info object's own code, or 5023 when there is none. The other delete
		/// methods behave the same way.
		/// </summary>
		public override int DeletePointMarker(
			int markerIdx
			)
		{
			if (_iiFlexCam.GetHandle() != null)
			{
				return _iiFlexCam.GetHandle().DeletePointMarker(markerIdx);
			}
			else
			{
				return 5023;
			}
		}


		public override int GetRectMarkersCount()
		{
			if (_iiFlexCam.GetHandle() != null)
			{
				return _iiFlexCam.GetHandle().GetRectMarkersCount();
			}
			else
			{
				return 0;
			}
		}

		public override IIRMarkerSetup GetRectMarker(
			int markerIdx,
			ref int err
			)
		{
			if (_iiFlexCam.GetHandle() != null)
			{
				return _iiFlexCam.GetHandle().GetRectMarker(markerIdx, ref err);
			}
			else
			{
				err = 5023;
				return null;
			}
		}


		public override IIRMarkerSetup CreateRectMarker(
			string markerName,
			ref int err
			)
		{
			if (_iiFlexCam.GetHandle() != null)
			{
				return _iiFlexCam.GetHandle().CreateRectMarker(markerName, ref err);
			}
			else
			{
				err = 5023;
				return null;
			}
		}

		public override int DeleteRectMarker(
			int markerIdx
			)
		{
			if (_iiFlexCam.GetHandle() != null)
			{
				return _iiFlexCam.GetHandle().DeleteRectMarker(markerIdx);
			}
			else
			{
				return 5023;
			}
		}


		public override int GetLineMarkersCount()
		{
			if (_iiFlexCam.GetHandle() != null)
			{
				return _iiFlexCam.GetHandle().GetLineMarkersCount();
			}
			else
			{
				return 0;
			}
		}

		public override IIRMarkerSetup GetLineMarker(
			int markerIdx,
			ref int err
			)
		{
			if (_iiFlexCam.GetHandle() != null)
			{
				return _iiFlexCam.GetHandle().GetLineMarker(markerIdx, ref err);
			}
			else
			{
				err = 5023;
				return null;
			}
		}


		public override IIRMarkerSetup CreateLineMarker(
			string markerName,
			ref int err
			)
		{
			if (_iiFlexCam.GetHandle() != null)
			{
				return _iiFlexCam.GetHandle().CreateLineMarker(markerName, ref err);
			}
			else
			{
				err = 5023;
				return null;
			}
		}

		public override int DeleteLineMarker(
			int markerIdx
			)
		{
			if (_iiFlexCam.GetHandle() != null)
			{
				return _iiFlexCam.GetHandle().DeleteLineMarker(markerIdx);
			}
			else
			{
				return 5023;
			}
		}


		public override int GetEllipseMarkersCount()
		{
			if (_iiFlexCam.GetHandle() != null)
			{
				return _iiFlexCam.GetHandle().GetEllipseMarkersCount();
			}
			else
			{
				return 0;
			}
		}

		public override IIRMarkerSetup GetEllipseMarker(
			int markerIdx,
			ref int err
			)
		{
			if (_iiFlexCam.GetHandle() != null)
			{
				return _iiFlexCam.GetHandle().GetEllipseMarker(markerIdx, ref err);
			}
			else
			{
				err = 5023;
				return null;
			}
		}


		public override IIRMarkerSetup CreateEllipseMarker(
			string markerName,
			ref int err
			)
		{
			if (_iiFlexCam.GetHandle() != null)
			{
				return _iiFlexCam.GetHandle().CreateEllipseMarker(markerName, ref err);
			}
			else
			{
				err = 5023;
				return null;
			}
		}

		public override int DeleteEllipseMarker(
			int markerIdx
			)
		{
			if (_iiFlexCam.GetHandle() != null)
			{
				return _iiFlexCam.GetHandle().DeleteEllipseMarker(markerIdx);
			}
			else
			{
				return 5023;
			}
		}

		public override int GetPolygonMarkersCount()
		{
			if (_iiFlexCam.GetHandle() != null)
			{
				return _iiFlexCam.GetHandle().GetPolygonMarkersCount();
			}
			else
			{
				return 0;
			}
		}

		public override IIRMarkerSetup GetPolygonMarker(
			int markerIdx,
			ref int err
			)
		{
			if (_iiFlexCam.GetHandle() != null)
			{
				return _iiFlexCam.GetHandle().GetPolygonMarker(markerIdx, ref err);
			}
			else
			{
				err = 5023;
				return null;
			}
		}


		public override IIRMarkerSetup CreatePolygonMarker(
			string markerName,
			ref int err
			)
		{
			if (_iiFlexCam.GetHandle() != null)
			{
				return _iiFlexCam.GetHandle().CreatePolygonMarker(markerName, ref err);
			}
			else
			{
				err = 5023;
				return null;
			}
		}

		public override int DeletePolygonMarker(
			int markerIdx
			)
		{
			if (_iiFlexCam.GetHandle() != null)
			{
				return _iiFlexCam.GetHandle().DeletePolygonMarker(markerIdx);
			}
			else
			{
				return 5023;
			}
		}

		/// <summary>
		/// Deletes by marker object rather than by index and kind, so it works for any of the
		/// marker kinds above.
		/// </summary>
		public override int DeleteMarker(
			IIRMarkerSetup marker
			)
		{
			if (_iiFlexCam.GetHandle() != null)
			{
				return _iiFlexCam.GetHandle().DeleteMarker(marker);
			}
			else
			{
				return 5023;
			}
		}

		/// <summary>
		/// The selector is passed through unchanged; its meaning is decided by the image-info
		/// object.
		/// </summary>
		public override int DeleteAllMarkers(int markerTypeSelector)
		{
			if (_iiFlexCam.GetHandle() != null)
			{
				return _iiFlexCam.GetHandle().DeleteAllMarkers(markerTypeSelector);
			}
			else
			{
				return 5023;
			}
		}


		//
		// Class methods
		//
		
		[return: MarshalAs(UnmanagedType.U1)]
		public static bool IsSupportedIRInterpolationMode(
			InterpolationMode mode
			)
		{
			// Accepts every named `InterpolationMode` member except `Invalid`. `Invalid` and any
			// other cast integer fall through to false.
			switch (mode)
			{
				case InterpolationMode.Default:
				case InterpolationMode.Low:
				case InterpolationMode.High:
				case InterpolationMode.Bilinear:
				case InterpolationMode.Bicubic:
				case InterpolationMode.NearestNeighbor:
				case InterpolationMode.HighQualityBilinear:
				case InterpolationMode.HighQualityBicubic:
					return true;
			}

			return false;
		}


		[return: MarshalAs(UnmanagedType.U1)]
		public static bool IsSupportedVLInterpolationMode(
			InterpolationMode mode
			)
		{
			// Same accepted set as the IR check. `GetFusedBitmap` runs both, one for each input
			// image.
			switch (mode)
			{
				case InterpolationMode.Default:
				case InterpolationMode.Low:
				case InterpolationMode.High:
				case InterpolationMode.Bilinear:
				case InterpolationMode.Bicubic:
				case InterpolationMode.NearestNeighbor:
				case InterpolationMode.HighQualityBilinear:
				case InterpolationMode.HighQualityBicubic:
					return true;
			}

			return false;
		}

		[return: MarshalAs(UnmanagedType.U1)]
		public static bool IsSupportedPixelFormat(
			PixelFormat pixelFormat
			)
		{
			// Defers to the shared constant table, the same check the bitmap builders run before
			// generating.
			return IR_ACCESS_CONSTANT.IsSupportedPixelFormat(pixelFormat);
		}

		[return: MarshalAs(UnmanagedType.U1)]
		public static bool IsValidTU(
			[MarshalAs(UnmanagedType.U1)]
			bool throwIfInvalid,
			TemperatureUnit tu
			)
		{
			// Only Celsius, Fahrenheit and Kelvin pass. With `throwIfInvalid` set, any other value
			// raises `ArgumentException` instead of returning false.
			switch (tu)
			{
				case TemperatureUnit.Celsius:
				case TemperatureUnit.Fahrenheit:
				case TemperatureUnit.Kelvin:
					return true;
			}

			if (throwIfInvalid)
			{
				throw new ArgumentException("tu");
			}
			return false;
		}


		// Local helper class methods
        
		[return: MarshalAs(UnmanagedType.U1)]
		public bool IsValidBgTempC(
				[MarshalAs(UnmanagedType.U1)]
				bool throwOnError,
				double bgTempC
				)
		{
			// Narrows to float before checking; a double beyond float range becomes infinity and
			// is judged as such.
			return IsValidBgTempC(throwOnError, (float)bgTempC);
		}
		
		[return: MarshalAs(UnmanagedType.U1)]
		public bool IsValidBgTempC(
				[MarshalAs(UnmanagedType.U1)]
				bool throwOnError,
				float bgTempC
				)
		{
			float	sensor_lowTempC;
			float	sensor_hiTempC;

			// The allowed range is the sensor's display range with selector -1, the same selector
			// `GetAutoscaleTemperatureRange` uses. The base class compares the value against it.
			sensor_lowTempC = _irSensor.GetHandle().GetMinDisplayTempC(-1);
			sensor_hiTempC = _irSensor.GetHandle().GetMaxDisplayTempC(-1);

			return base.IsValidBgTempC(
											throwOnError,
											bgTempC,
											sensor_lowTempC,
											sensor_hiTempC
											);
		}



		
		/// <summary>
		/// Resets every handle field of this class to null, releasing what each holds. It is called
		/// only from `Dispose(true)`, so no getter here may run afterwards.
		/// </summary>
		private void TryToFreeUnmanagedResources()
		{
			_irSensor.reset(null);
			_controlImage.reset(null);

			_tcMapper.reset(null);
			_mapper.reset(null);

			_blendingLevel.reset(null);
			_upgradedFeatures.reset(null);
			
			_cameraInfo.reset(null);
			_iiFlexCam.reset(null);
			_paletteSettings.reset(null);
			_isothermSettings.reset(null);
			_colorAlarmSettings.reset(null);

			_irFOVControl.reset(null);
			_vlFOVControl.reset(null);

			_irLensDescription.reset(null);
			_irLensSerialNumber.reset(null);
		}


		//
		// IRImage object public methods
		//


		public float GetMinCalibratedTemp(int selectedRange, TemperatureUnit desiredTempUnits)
		{
			// Reads the sensor's calibrated minimum in Celsius and resolves the requested unit
			// through `GetTemperatureDataUnits`. It converts only when that unit is not Celsius;
			// for example, 0 °C asked in Fahrenheit returns 32.
			float			tempC;
			TemperatureUnit	tu;
            
			IRSensor irSensor = _irSensor.GetHandle();

			tu = GetTemperatureDataUnits(desiredTempUnits);
			tempC = irSensor.GetMinCalibratedTempC(selectedRange);
			if (TemperatureUnit.Celsius != tu)
			{
				TempHelpers.ConvertTemp(
								ref tempC,
								TemperatureUnit.Celsius,
								tu
								);
			}
			return tempC;
		}

		/// <summary>
		/// Same path as the minimum getter for the sensor's calibrated maximum.
		/// </summary>
		public float GetMaxCalibratedTemp(int selectedRange, TemperatureUnit desiredTempUnits)
		{
			float			tempC;
			TemperatureUnit	tu;
            
			IRSensor irSensor = _irSensor.GetHandle();

			tu = GetTemperatureDataUnits(desiredTempUnits);
			tempC = irSensor.GetMaxCalibratedTempC(selectedRange);
			if (TemperatureUnit.Celsius != tu)
			{
				TempHelpers.ConvertTemp(
								ref tempC,
								TemperatureUnit.Celsius,
								tu
								);
			}
			return tempC;
		}

		/// <summary>
		/// Both Celsius wrappers still pass through `GetTemperatureDataUnits`, so any unit
		/// resolution it applies to Celsius applies here too.
		/// </summary>
		public float GetMinCalibratedTempC(int selectedRange)	
		{
			return GetMinCalibratedTemp(selectedRange, TemperatureUnit.Celsius);
		}
		public float GetMaxCalibratedTempC(int selectedRange)
		{
			return GetMaxCalibratedTemp(selectedRange, TemperatureUnit.Celsius);
		}

		/// <summary>
		/// Direct pass-through to the sensor. Unlike `GetMinCalibratedTemp`, no unit resolution or
		/// conversion takes place.
		/// </summary>
		public override float GetCalRangeMinTempC(int selectedRange)
		{
			return _irSensor.GetHandle().GetCalRangeMinTempC(selectedRange);
		}
		
		public override float GetCalRangeMaxTempC(int selectedRange)
		{
			return _irSensor.GetHandle().GetCalRangeMaxTempC(selectedRange);
		}

		public CAL_RANGE_CLASSIFIER GetCalRangeClassifier(int selectedRange)
		{
			return _irSensor.GetHandle().GetCalRangeClassifier(selectedRange);
		}



		/// <summary>
		/// Display limits come straight from the sensor. Callers in this class pass -1 as the range
		/// selector.
		/// </summary>
		public float GetMinDisplayTempC(int selectedRange)		
		{
			return _irSensor.GetHandle().GetMinDisplayTempC(selectedRange);
		}
		public float GetMaxDisplayTempC(int selectedRange)
		{
			return _irSensor.GetHandle().GetMaxDisplayTempC(selectedRange);
		}


		public virtual float GetBackgroundTemp_MinTempC(int selectedRange)
		{
			return _irSensor.GetHandle().GetBackgroundTemp_MinTempC(selectedRange);
		}
		public virtual float GetBackgroundTemp_MaxTempC(int selectedRange)
		{
			return _irSensor.GetHandle().GetBackgroundTemp_MaxTempC(selectedRange);
		}


		/// <summary>
		/// The single presence test for the control image that PIP, blending, alarms, VL sensor
		/// size and the control bitmap all rest on.
		/// </summary>
		[return: MarshalAs(UnmanagedType.U1)]
		public override bool ContainsEmbeddedControlImage()
		{
			return ((_controlImage.GetHandle() != null) ? true : false);
		}

		/// <summary>
		/// This class never reports a control movie.
		/// </summary>
		[return: MarshalAs(UnmanagedType.U1)]
		public override bool ContainsEmbeddedControlMovie()
		{
			return false;
		}


		/// <summary>
		/// Reports constrained when bit 0 of the open flags is clear. Flags 0x3 give false and 0x2
		/// give true.
		/// </summary>
		[return: MarshalAs(UnmanagedType.U1)]
		public bool IsFusionLevelConstrained()
		{
			return ( ((_openFlags & 1u) == 0) ? true : false );
		}

		/// <summary>
		/// Needs both a control image and the camera hook. The base hook itself only checks the
		/// control image again, so by default this equals `ContainsEmbeddedControlImage`.
		/// </summary>
		[return: MarshalAs(UnmanagedType.U1)]
		public bool IsPIPModeSupported()
		{
			if ( ContainsEmbeddedControlImage()
				 && IsPIPModeSupported_CameraSpecific() 
				)
			{
				return true;
			}
			else
			{
				return false;
			}
		}

		/// <summary>
		/// True only when a control image exists and the camera hook demands PIP. `SetPIPMode` then
		/// refuses to turn PIP off.
		/// </summary>
		[return: MarshalAs(UnmanagedType.U1)]
		public bool IsPIPModeRequired()
		{
			if ( ContainsEmbeddedControlImage()
				 && IsPIPModeRequired_CameraSpecific()
				)
			{
				return true;
			}
			else
			{
				return false;
			}
		}


		/// <summary>
		/// Not gated on the control image, unlike the PIP checks. `SetPIPMode` reads the camera
		/// hook directly for the same test.
		/// </summary>
		[return: MarshalAs(UnmanagedType.U1)]
		public bool IsFSModeRequired()
		{
			return IsFSModeRequired_CameraSpecific();
		}

				
		public override TemperatureUnit GetDefaultTempUnits()
		{
			return GetDefaultTempUnits_ImageTypeSpecific();
		}

		/// <summary>
		/// An invalid unit throws through `IsValidTU(true, ...)`. An unchanged unit skips the write
		/// to the image type.
		/// </summary>
		public override void SetDefaultTempUnits(TemperatureUnit desiredTempUnits)
		{
			if (	IsValidTU(true, desiredTempUnits)
				&&	(GetDefaultTempUnits() != desiredTempUnits)
				)
			{
				SetDefaultTempUnits_ImageTypeSpecific(desiredTempUnits);
			}
		}


		/// <summary>
		/// Reports false whenever PIP is unsupported, even if the file's own flag is set.
		/// </summary>
		[return: MarshalAs(UnmanagedType.U1)]
		public virtual bool GetPIPMode()
		{
			if (!IsPIPModeSupported())
			{
				return false;
			}
			else
			{
				return GetPIPMode_ImageTypeSpecific();
			}
		}

		/// <summary>
		/// The request is dropped when PIP is unsupported, when it would turn PIP off while PIP is
		/// required, or when it would turn PIP on while full-screen is required. Otherwise the
		/// mapper is always switched. The file flag is written only when `adjustPIPModeOnFile` is
		/// set, so a caller can change the view without changing stored data.
		/// </summary>
		public virtual void SetPIPMode(
				[MarshalAs(UnmanagedType.U1)]
				bool pipModeOn,
				[MarshalAs(UnmanagedType.U1)]
				bool adjustPIPModeOnFile
				)
		{
			if (IsPIPModeSupported())
			{
				if (	(IsPIPModeRequired() && !pipModeOn)
					||	(IsFSModeRequired_CameraSpecific() && pipModeOn)
					)
				{
					// Nothing happens
				}
				else
				{
					if (adjustPIPModeOnFile)
					{
						SetPIPMode_ImageTypeSpecific(pipModeOn);
					}
					// `GetCoordinatesMapper` builds the mapper if none exists yet, so this call
					// can create it.
					GetCoordinatesMapper().SetPIPMode(pipModeOn);
				}
			}
		}



		/// <summary>
		/// By default alarms are supported exactly when a control image exists.
		/// `CreateTemperatureAlarmSettings` consults this first.
		/// </summary>
		[return: MarshalAs(UnmanagedType.U1)]
		public virtual bool IsTemperatureAlarmsSupported()
		{
			return this.ContainsEmbeddedControlImage();
		}

		/// <summary>
		/// Returns 255 when adjustment is unsupported. Otherwise it reads through the lazily
		/// created `BlendingLevel` control, which is only created in that supported case.
		/// </summary>
		public virtual int GetBlendingLevel()
		{
			if (!IsBlendingLevelAdjustmentSupported())
			{
				return 255;
			}
			else
			{
				return GetBlendingLevelControl().GetBlendingLevel();
			}
		}

		/// <summary>
		/// Ignored when adjustment is unsupported; otherwise forwarded to the blending control.
		/// </summary>
		public virtual void SetBlendingLevel(int blendingLevel)
		{
			if (!IsBlendingLevelAdjustmentSupported())
			{
				return;
			}
			else
			{
				GetBlendingLevelControl().SetBlendingLevel(blendingLevel);
			}
		}


		/// <summary>
		/// Read from the sensor, not from the upgraded-features header the static accessors use.
		/// </summary>
		public float GetTransmissionCorrectionCoefficient()
		{
			return _irSensor.GetHandle().GetTransmissionCorrectionCoeff();
		}
		/// <summary>
		/// Returns what the sensor reports after the write, rather than echoing the argument back.
		/// </summary>
		public virtual float SetTransmissionCorrectionCoefficient(float transmissionCorrectionCoeff)
		{
			IRSensor irSensor = _irSensor.GetHandle();

			irSensor.SetTransmissionCorrectionCoeff(transmissionCorrectionCoeff);
			return irSensor.GetTransmissionCorrectionCoeff();
		}


		/// <summary>
		/// Converts in two steps on frame 0. The temperature becomes a raw sensor value under the
		/// original emissivity, background and transmission, then goes back to Celsius under the
		/// new ones. If all new values equal the originals, the result equals the input up to float
		/// rounding.
		/// </summary>
		public virtual double GetTemperatureValueUnderDifferentAssumptions(
					double temperatureC,
					double origEmiss,
					double origBGTemp,
					double origTransmission,
					double newEmiss,
					double newBGTemp,
					double newTransmission
					)
		{
			float sensorVal = 0.0f;
			float newTemperatureC = 0.0f;
			float origTemperatureC = (float)temperatureC;
			float bgTempC = (float)origBGTemp;
			float correctionCoeff = (float)origTransmission;


			//
			// NOTE:
			// We convert temperature first using original passed data, not the ones that
			// are carried by the sensor, as they may differ. Particularly a case
			// when a group synchronization (with different measurement parameters)
			// occurs. In case measurement data always remain the same for
			// multiple images, this conversion is still valid to be used!
			//
            
			_irSensor.GetHandle().ConvertTempC2SensorValue(0, origTemperatureC, (float)origEmiss, bgTempC, correctionCoeff, ref sensorVal);
			
			// Second step: the same raw value interpreted under the new assumptions gives the new
			// temperature, returned widened to double.
			_irSensor.GetHandle().ConvertSensorValue2TempC(0, sensorVal, (float)newEmiss, (float)newBGTemp, (float)newTransmission, ref newTemperatureC);

			return newTemperatureC;
		}


		public double ConvertSensorValue2TempC(
				int frameIndex,
				float sensorValue,
				float em,
				float bgTempC,
				float transmissionCoeff
				)
		{
			// The sensor writes the result through the ref argument; if it does not, the initial
			// 0.0 is returned.
			float tempC = 0.0f;

			_irSensor.GetHandle().ConvertSensorValue2TempC(
					0,
					sensorValue,
					em,
					bgTempC,
					transmissionCoeff,
					ref tempC
					);

			return tempC;
		}
		public double ConvertTempC2SensorValue(
				int frameIndex,
				float tempC,
				float em,
				float bgTempC,
				float transmissionCoeff
				)
		{
			// Inverse of `ConvertSensorValue2TempC`: the sensor fills the raw value from a Celsius
			// temperature, and it is returned as double.
			float sensorValue = 0.0f;

			_irSensor.GetHandle().ConvertTempC2SensorValue(
					0,
					tempC,
					em,
					bgTempC,
					transmissionCoeff,
					ref sensorValue
					);
			return sensorValue;
		}

		public override float GetEmissivity()
		{
			// The base hook reads emissivity from the image-info object; image types may store it
			// elsewhere.
			return GetEmissivity_ImageTypeSpecific();
		}

		// Extension (emissivity value returned !!!) 
		public override float SetEmissivity(float newEmissivity)
		{
			// Normalisation runs with throw enabled, so an invalid emissivity raises rather than
			// being stored. An equal value skips the write, and the return is what the image type
			// reports as stored.
			float emissivity = GetNormalizedEmissivityValue(true, newEmissivity);

			if (GetEmissivity() != emissivity)
			{
				emissivity = SetEmissivity_ImageTypeSpecific(emissivity);
			}
			
			return emissivity;
		}


		public override float GetBackgroundTemp(
			TemperatureUnit desiredTempUnits
			)
		{
			// The background temperature is always kept in Celsius and converted on the way out;
			// 20 °C asked in Kelvin returns 293.15.
			TemperatureUnit tu = GetTemperatureDataUnits(desiredTempUnits);
			
			if (tu != TemperatureUnit.Celsius)
			{
				float tempC = GetBackgroundTempC_ImageTypeSpecific();
				TempHelpers.ConvertTemp(
								ref tempC, 
								TemperatureUnit.Celsius,
								tu
								);
				return tempC;
			}
			else
			{
				return GetBackgroundTempC_ImageTypeSpecific();
			}
		}

		// Extension (actual background temperature value returned !!!)
		public override float SetBackgroundTemp(
			float newBgTemp,
			TemperatureUnit newBgTempUnits
			)
		{
			// Validates in the caller's unit first, then converts to Celsius. 0.0 is returned only
			// if the check reports invalid without throwing.
			TemperatureUnit tu = GetTemperatureDataUnits(newBgTempUnits);

			if (!TempHelpers.IsValidTemp(true, newBgTemp, tu))
			{
				return 0.0f;
			}

			float tempC = newBgTemp;
			float bgTemp;

			TempHelpers.ConvertTemp(
							ref tempC,
							tu,
							TemperatureUnit.Celsius
							);

			// The value is checked against the sensor's display range without throwing. A value
			// out of range leaves the stored temperature unchanged, and the current one is
			// reported instead.
			bgTemp = GetBackgroundTempC();
			if (	IsValidBgTempC(false, tempC)
				&&	(bgTemp != tempC)
				)
			{
				bgTemp = SetBackgroundTempC_ImageTypeSpecific(tempC);
			}

			// The result goes back in the caller's unit. Setting 68 °F when 20 °C is already
			// stored skips the write and returns 68.
			if (tu != TemperatureUnit.Celsius)
			{
				TempHelpers.ConvertTemp(
								ref bgTemp, 
								TemperatureUnit.Celsius,
								tu
								);
			}

			return bgTemp;
		}



		public override float GetBackgroundTempC()
		{
			return GetBackgroundTemp(TemperatureUnit.Celsius);
		}

		/// <summary>
		/// A zero or negative capture time raises `ApplicationException` rather than being
		/// returned.
		/// </summary>
		public override long GetCaptureDateTimeInWindowsFormat()
		{
			long captureDateTime = GetCaptureDateTimeInWindowsFormat_ImageTypeSpecific();
			if (captureDateTime <= 0)
			{
				throw new ApplicationException("captureDateTime");
			}

			return captureDateTime;
		}

		public override long GetCalibrationDate()
		{
			// Unlike the device calibration date further below, this returns the camera info's
			// value without decoding or validation.
			return _cameraInfo.GetHandle().GetCalibrationDateInWindowsFormat();
		}


		
		public override string GetTIDeviceModelName()
		{
			return GetTIDeviceModelName_ImageTypeSpecific();
		}

		public override string GetTIDeviceSerialNumber()
		{
			return GetTIDeviceSerialNumber_ImageTypeSpecific();
		}

		/// <summary>
		/// Software and firmware versions are returned in their encoded form as read from camera
		/// info.
		/// </summary>
		public UInt32 GetEncodedTIDeviceSoftwareVersion()
		{
			return _cameraInfo.GetHandle().GetOCAVersion();
		}

		public UInt32 GetEncodedTIDeviceFirmwareVersion()
		{
			return _cameraInfo.GetHandle().GetDSPVersion();
		}

		public override long GetTIDeviceCalibrationDateInWindowsFormat()
		{
			// A negative encoded date returns -1 at once, before any decoding.
			long	encodedCalibrationDate64
						= (long)_cameraInfo.GetHandle().GetEncodedCalibrationDate64();
			if (encodedCalibrationDate64 < 0)
			{
				return -1;
			}

			Byte	day = 0;
			Byte	month = 0;
			UInt16	year = 0;
			UInt32	time = 0;

			bool	checkResult;
			// Decoding fills year, month, day and time of day; failure also returns -1.
			checkResult = Helpers.IR_DecodeDate(
							encodedCalibrationDate64,
							ref year,
							ref month,
							ref day,
							ref time
							);
			if (!checkResult)
			{
				// Keeps this object reachable up to this point so a finalizer cannot free its
				// handles while the camera info result is in use.
				GC.KeepAlive(this);

				return -1;
			}

			// Only year, month and day are used; time is passed as 0, so the decoded time of day
			// does not reach the result.
			long captureDateTime
					= Helpers.ConvertToWindowsFileTime(
											year,
											month,
											day,
											0u
											);

			GC.KeepAlive(this);

			return captureDateTime;
		}

		public int GetTIDeviceCalibrationRun()
		{
			return GetTIDeviceCalibrationRun_ImageTypeSpecific();
		}

		public override IRLENS_TYPE GetIRLensType()
		{
			return GetIRLensType_ImageTypeSpecific();
		}

		public override string GetIRLensDescription()
		{
			return GetIRLensDescription_ImageTypeSpecific();
		}

		public override string GetIRLensSerialNumber()
		{
			return GetIRLensSerialNumber_ImageTypeSpecific();
		}


		/// <summary>
		/// The base hooks for add-on lenses return type -1 and empty strings; image types that
		/// carry add-on lens data override them.
		/// </summary>
		public IRLENS_TYPE GetAddOnIRLensType()
		{
			return GetAddOnIRLensType_ImageTypeSpecific();
		}

		public string GetAddOnIRLensDescription()
		{
			return GetAddOnIRLensDescription_ImageTypeSpecific();
		}

		public string GetAddOnIRLensSerialNumber()
		{
			return GetAddOnIRLensSerialNumber_ImageTypeSpecific();
		}

		
		// Extension

		public override Rectangle GetColdPointIRSensorLocation(int frameIndex)
		{
			// The sensor location is wrapped as a zero-sized rectangle, so callers get a point in
			// rectangle form. The hot point getter does the same.
			Point	point = _irSensor.GetHandle().GetMinTempLocation(frameIndex);
			Rectangle rect = new Rectangle(point.X, point.Y, 0, 0);
			return rect;
		}

		public override float GetColdPointTempC(int frameIndex)
		{
			float tempC = 0.0f;

			// The sensor writes the temperature through the ref argument; 0.0 stays if nothing is
			// written.
			_irSensor.GetHandle().GetMinTempC(frameIndex, ref tempC);

			return tempC;
		}

		public override Rectangle GetHotPointIRSensorLocation(int frameIndex)
		{
			Point point = _irSensor.GetHandle().GetMaxTempLocation(frameIndex);
			Rectangle rect = new Rectangle(point.X, point.Y, 0, 0);
			return rect;
		}

		public override float GetHotPointTempC(int frameIndex)
		{
			float tempC = 0.0f;
			_irSensor.GetHandle().GetMaxTempC(frameIndex, ref tempC);

			return tempC;
		}


		/// <summary>
		/// Requests a Celsius temperature map limited to the centre rectangle; the statistic of
		/// interest arrives through `tempC`. The same `secondaryValue` variable receives both
		/// trailing outputs, and neither is read. A nonzero `err` returns 0.0.
		/// </summary>
		public override float GetCenterPointTempC(int frameIndex)
		{
			int			err = 0;
			double		tempC = 0.0;
			double		secondaryTempC = 0.0;
			int			secondaryValue = 0;

			Rectangle rect = GetCenterPointIRSensorLocation();

			// The map itself is only held so the using block releases it; the value returned comes
			// from the ref outputs.
			using (MemoryBlockHandle tempMap = new MemoryBlockHandle(
						_irSensor.GetHandle().GetTempMap(
											frameIndex,
											false,
											false,
											TemperatureUnit.Celsius,
											ref rect,
											ref err,
											ref tempC,
											ref secondaryTempC,
											ref secondaryValue,
											ref secondaryValue
											)))
			{
				if (err != 0)
				{
					return 0.0f;
				}

				return (float)tempC;
			}
		}

		/// <summary>
		/// Same as the centre point query, using the overload without a rectangle. It returns the
		/// value written into `avgTempC`, or 0.0 when `err` is nonzero.
		/// </summary>
		public override float GetAvgTempC(int frameIndex)
		{
			int			err = 0;
			double		avgTempC = 0.0;
			double		secondaryTempC = 0.0;
			int			secondaryValue = 0;

			using (MemoryBlockHandle tempMap = new MemoryBlockHandle(
						_irSensor.GetHandle().GetTempMap(
											frameIndex,
											false,
											false,
											TemperatureUnit.Celsius,
											ref err,	
											ref avgTempC,
											ref secondaryTempC,
											ref secondaryValue,
											ref secondaryValue
											)))
			{
				if (err != 0)
				{
					return 0.0f;
				}

				return (float)avgTempC;
			}
		}


		public virtual void GetAutoscaleTemperatureRange(
				int frameIndex,
				TemperatureUnit desiredTempUnits,
				[MarshalAs(UnmanagedType.U1)]
				bool setMinAndMax,
				float minSpanC,
				ref float rangeMin,
				ref float rangeMax
				)
		{
			int result;

			float tempMin;
			float tempMax;

			// The limits passed to step 3 are the wider of the display and calibrated ranges. A
			// display low of -20 with a calibrated low of -10 gives -20, and the same rule applies
			// on the high side.
			float	sensor_lowTempC	= _irSensor.GetHandle().GetMinDisplayTempC(-1);
			float	sensor_minTempC
					= GetMinCalibratedTemp(
											-1,
											TemperatureUnit.Celsius
										);
			float	calTempMinC = Math.Min(sensor_minTempC, sensor_lowTempC);

			float	sensor_hiTempC	= _irSensor.GetHandle().GetMaxDisplayTempC(-1);
			float	sensor_maxTempC
					= GetMaxCalibratedTemp(
											-1,
											TemperatureUnit.Celsius
										);
			float	calTempMaxC = Math.Max(sensor_maxTempC, sensor_hiTempC);


			// A finite `minSpanC` overrides the palette's stored minimum span. NaN or infinity
			// falls back to the stored one, which is what callers pass for "use the default".
			float	minAllowedRangeSpanC
					= ( (!Single.IsNaN(minSpanC) && !Single.IsInfinity(minSpanC)) 
						? minSpanC
						: _paletteSettings.GetHandle().GetIRPaletteData().ReadMinPaletteSpanCForAutoScaleMode()
						);

			//
			// Step 1.
			// Figure out expected temperature range data

			tempMin = GetColdPointTempC(frameIndex);
			// The start range is the current frame's cold and hot point temperatures in Celsius.
			tempMax = GetHotPointTempC(frameIndex);

			rangeMin = tempMin;
			rangeMax = tempMax;

			//
			// Step 2.
			// Adjust temperature range to make sure we comply with the rule
			// of minimum required span size (helps effectively to eliminate
			// high contrast 'noise' in static IR images

			if (minAllowedRangeSpanC < (float)0.1)
			{
				// Unexpected value. Should never happen, but if so..
				throw new ApplicationException();
			}

			// Too narrow a range is widened around its centre. Cold 20.0 and hot 20.4 with a 2.0
			// span give centre 20.2 and range 19.2 to 21.2. Doubles are used so the centre and
			// edges do not lose precision.
			double diffC = (double)tempMax - (double)tempMin;
			if (diffC < minAllowedRangeSpanC)
			{
				float	spanHalfSize = minAllowedRangeSpanC * (float)0.5;
				float	rangeCenter = (float)((double)tempMin + diffC * 0.5);

				rangeMin = (float)((double)rangeCenter - (double)spanHalfSize);
				rangeMax = (float)((double)rangeCenter + (double)spanHalfSize);
			}


			//
			// Step 3.
			// Figure out low temperature endpoint of the palette
			// considering low preset value (if any), using
			// 0.001 deg.C resolution (to avoid infinitely small spans,
			// oscillations and alike)

			result = Helpers.AdjustAutoscaleRange(
									minAllowedRangeSpanC,
									0.001f,
									calTempMinC,
									calTempMaxC,
									ref rangeMin,
									ref rangeMax
									);
			// Any nonzero result from the range adjustment aborts with `ApplicationException`,
			// before the palette is touched.
			if (result != 0)
			{
				throw new ApplicationException();
			}
			

			//
			// Step 4.
			// Set final directly if requested

			if (setMinAndMax)
			{
				// The minimum is written before the maximum. If the minimum fails nothing is
				// written; if the maximum fails, the new minimum is already stored when the
				// exception is thrown.
				result = _paletteSettings.GetHandle().SetScaleMin(rangeMin);
				if (result == 0)
				{
					result = _paletteSettings.GetHandle().SetScaleMax(rangeMax);
					if (result != 0)
					{
						throw new ApplicationException();
					}
				}
				else
				{
					throw new ApplicationException();
				}
			}
			
			//
			// Step 5.
			// Convert temperature if needed

			if (desiredTempUnits != TemperatureUnit.Celsius)
			{
				// Conversion happens after the palette write, so the palette always receives
				// Celsius and only the returned values use the caller's unit.
				TempHelpers.ConvertTemp(
								ref rangeMin,
								TemperatureUnit.Celsius,
								desiredTempUnits
								);
				TempHelpers.ConvertTemp(
								ref rangeMax,
								TemperatureUnit.Celsius,
								desiredTempUnits
								);
			}


			// Keeps this object alive until the native sensor and palette calls above have
			// finished.
			GC.KeepAlive(this);
		}


		public virtual void GetAutoscaleTemperatureRange(
				TemperatureUnit desiredTempUnits,
				[MarshalAs(UnmanagedType.U1)]
				bool setMinAndMax,
				float minSpanC,
				ref float rangeMin,
				ref float rangeMax
				)
		{
			// Frame 0 is used for callers that do not name a frame.
			GetAutoscaleTemperatureRange(
							0,
							desiredTempUnits,
							setMinAndMax,
							minSpanC,
							ref rangeMin,
							ref rangeMax
							);
		}



		public override Size GetIRBitmapSize()
		{
			// This is the mapper's zoom-adjusted size, so it changes with fractional zoom and with
			// `ChangeBaseIRImageBitmapSize`.
			return GetCoordinatesMapper().GetZoomAdjustedBitmapSize();
		}

		public override Rectangle GetIRBitmapRect()
		{
			Size size = GetIRBitmapSize();
			Point point = new Point(0, 0);
			return new Rectangle(point, size);
		}

		/// <summary>
		/// Where the IR area sits inside the bitmap, as the mapper reports it for the current mode.
		/// </summary>
		public override Rectangle GetIRAreaRect()
		{
			return GetCoordinatesMapper().GetIRAreaLocationOnBitmap();
		}


		public override Size GetTIDeviceIRSensorSize()
		{
			return _irSensor.GetHandle().GetSize();
		}

		public Size GetTIDeviceVLSensorSize()
		{
			// Reports the control image size as the VL sensor size, and 0 x 0 when there is no
			// control image.
			if (!this.ContainsEmbeddedControlImage())
			{
				Size zeroSize = new Size(0, 0);
				return zeroSize; 
			}
			
			return GetControlImageSize();
		}


		public Rectangle GetIRSensorRect()
		{
			return _irSensor.GetHandle().GetSensorRect();
		}




		public Bitmap GetIRBitmap(
				[MarshalAs(UnmanagedType.U1)]
				bool getPIPScaledData,
				int requiredWidth,
				int requiredHeight,
				PixelFormat requiredPixelFormat,
				InterpolationMode requiredInterpolation,
				float rotationAngle
				)
		{
			using (BitmapHandle bmp = new BitmapHandle())
			{
				// Builds without PIP sizing and with alpha -1, then hands the bitmap to
				// `RotateImageDirect`, which rotates it in place and returns the same object.
				bmp.reset(BuildIRBitmapInternal(
								getPIPScaledData,
								requiredWidth,
								requiredHeight,
								false,
								-1,
								requiredPixelFormat,
								requiredInterpolation));

				return RotateImageDirect(bmp.release(), rotationAngle);
			}
		}

		public Bitmap GetIRBitmap(
				[MarshalAs(UnmanagedType.U1)]
				bool getPIPScaledData,
				int requiredWidth,
				int requiredHeight,
				PixelFormat requiredPixelFormat,
				InterpolationMode requiredInterpolation
				)
		{
			// NaN means no rotation for `RotateImageDirect`.
			return GetIRBitmap(
							getPIPScaledData,
							requiredWidth,
							requiredHeight,
							requiredPixelFormat,
							requiredInterpolation,
							Single.NaN
							);
		}

		public Bitmap GetFusedBitmap(
				int requiredWidth,
				int requiredHeight,
				int requiredBlendingLevel,
				[MarshalAs(UnmanagedType.U1)]
				bool requiredPIP,
				PixelFormat requiredPixFormat,
				InterpolationMode requiredIRInterpolation,
				InterpolationMode requiredVLInterpolation
				)
		{
			// Defaults: sharpening 0, empty sharpening settings and NaN rotation, so the image is
			// not rotated.
			return GetFusedBitmap(
							requiredWidth,
							requiredHeight,
							requiredBlendingLevel,
							requiredPIP,
							0,
							String.Empty,
							requiredPixFormat,
							requiredIRInterpolation,
							requiredVLInterpolation,
							Single.NaN
							);
		}


		public Bitmap GetFusedBitmap(
				int requiredWidth,
				int requiredHeight,
				int requiredBlendingLevel,
				[MarshalAs(UnmanagedType.U1)]
				bool requiredPIP,
				Int32 useImageSharpening,
				string imageSharpeningModeSettings,
				PixelFormat requiredPixFormat,
				InterpolationMode requiredIRInterpolation,
				InterpolationMode requiredVLInterpolation,
				float rotationAngle
				)
		{
			int blendingLevel;

			// Out-of-range levels are clamped rather than rejected: -5 becomes 0 and 400 becomes
			// 255.
			if (requiredBlendingLevel < 0)
			{
				blendingLevel = 0;
			}
			else if (requiredBlendingLevel > 255)
			{
				blendingLevel = 255;
			}
			else
			{
				blendingLevel = requiredBlendingLevel;
			}


			Size	baseBitmapSize = GetIRBitmapSize();
			// A PIP request is honoured only when PIP is supported; otherwise PIP is off for both
			// the blending decision and the generator.
			bool	pipMode = (IsPIPModeSupported() ? requiredPIP : false);

			int w = requiredWidth;
			int h = requiredHeight;
			// Each non-positive dimension independently falls back to the current IR bitmap size.
			// The result is then fitted to the base bitmap's proportions.
			if (requiredWidth <= 0)
			{
				w = baseBitmapSize.Width;
			}
			if (requiredHeight <= 0)
			{
				h = baseBitmapSize.Height;
			}

			Size requiredSize = new Size(w ,h);
			
			Size bitmapSize
					= GeometryHelpers.GetLargestRectangleWithMatchingProportions(
																requiredSize,
																baseBitmapSize
																);
			int bitmapWidth = bitmapSize.Width;
			int bitmapHeight = bitmapSize.Height;

			// Validation runs on the fitted size, not on the requested one, so an odd request can
			// still pass after fitting.
			if (!IR_ACCESS_CONSTANT.IsValidBitmapSize(bitmapWidth, bitmapHeight))
			{
				throw new ArgumentException(
						"requiredWidth/requiredHeight"
						);
			}

			if (!IR_ACCESS_CONSTANT.IsSupportedPixelFormat(requiredPixFormat))
			{
				throw new ArgumentException("requiredPixFormat");
			}
			if (!IsSupportedIRInterpolationMode(requiredIRInterpolation))
			{
				throw new ArgumentException("requiredIRInterpolation");
			}
			if (!IsSupportedVLInterpolationMode(requiredVLInterpolation))
			{
				throw new ArgumentException("requiredVLInterpolation");
			}


			Bitmap destBmp;

			// Without blending, a plain IR bitmap is returned. Rotation 0.0 is used there so the
			// image is rotated only once, below.
			if (!IsBlendingRequired(blendingLevel, pipMode))
			{
				destBmp = GetIRBitmap(
							false,
							bitmapWidth,
							bitmapHeight,
							requiredPixFormat,
							requiredIRInterpolation,
							0.0f
							);
			}
			else
			{
				int err = 0;

				IRSensor irSensor = _irSensor.GetHandle();

				// The fused generator wraps an IR generator built from the same tone mapper and
				// sensor as plain IR bitmaps, together with the control image.
				FusedIRBitmapGenerator	fusedGenerator
						= FusedIRBitmapGenerator.Init(
												IRBitmapGenerator.Init(
																	_tcMapper.GetHandle(),
																	irSensor
																	),
												_controlImage.GetHandle()
												);

				// Frame 0 is always rendered with the current emissivity, background and
				// transmission. Parallax offsets come from the control image for the chosen PIP
				// mode.
				destBmp = fusedGenerator.GenerateFusedIRBitmap(
										0,
										pipMode,
										GetEmissivity(),
										GetBackgroundTempC(),
										GetTransmissionCorrectionCoefficient(),
										-1,
										-1,
										-1,
										useImageSharpening,
										imageSharpeningModeSettings,
										blendingLevel,
										bitmapWidth,
										bitmapHeight,
										_controlImage.GetHandle().GetXParallaxOffset(pipMode),
										_controlImage.GetHandle().GetYParallaxOffset(pipMode),
										requiredPixFormat,
										requiredIRInterpolation,
										requiredVLInterpolation,
										ref err
										);
			}

			// NaN is not equal to 0.0, so NaN also goes to RotateImageDirect, which treats
			// NaN as no rotation.
			if (0.0 != rotationAngle)
			{
				destBmp = RotateImageDirect(destBmp, rotationAngle);
			}

			return destBmp;
		}


		public Bitmap GetThumbnail(float rotationAngle)
		{
			using (BitmapHandle bmp = new BitmapHandle())
			{
				// A missing thumbnail yields a null bitmap, which RotateImageDirect is given as is.
				IThumbnailImageData
					thumbnail = IIRDataServices.GetTIDeviceSideThumbnailData(
															_loader.GetLoader(),
															false
															);
				if (thumbnail != null)
				{
					bmp.reset(thumbnail.GetThumbnailImage());
				}

				return RotateImageDirect(bmp.release(), rotationAngle);
			}
		}


		public Bitmap GetControlImageBitmap(
				int requiredWidth,
				int requiredHeight,
				PixelFormat requiredPixelFormat,
				InterpolationMode requiredInterpolation
				)
		{
			// Returns null when there is no control image, before any argument is checked.
			if (!ContainsEmbeddedControlImage())
			{
				return null;
			}

			int		w = requiredWidth;
			int		h = requiredHeight;

			int		baseWidth = _controlImage.GetHandle().GetWidth();
			int		baseHeight = _controlImage.GetHandle().GetHeight();

			// Positive sizes below 16 x 12 are raised and sizes above 3200 x 2400 capped. If
			// either dimension ends up non-positive, both fall back to the control image's own
			// size; a request of 10 x 0 therefore yields the native size.
			if ((w > 0) && (w < 16))
			{
				w = 16;
			}

			if ((h > 0) && (h < 12))
			{
				h = 12;
			}

			if (w > 3200)
			{
				w = 3200;
			}

			if (h > 2400)
			{
				h = 2400;
			}

			if (w <= 0 || h <= 0)
			{
				w = baseWidth;
				h = baseHeight;
			}

			Size baseSize = new Size(baseWidth, baseHeight);
			Size requiredSize = new Size(w, h);

			// The clamped size is then fitted to the control image's proportions before the format
			// and interpolation checks.
			Size bitmapSize
					= GeometryHelpers.GetLargestRectangleWithMatchingProportions(
																requiredSize,
																baseSize
																);
			w = bitmapSize.Width;
			h = bitmapSize.Height;

			if (!IR_ACCESS_CONSTANT.IsSupportedPixelFormat(requiredPixelFormat))
			{
				throw new ArgumentException("requiredPixelFormat");
			}
			if (!IsSupportedVLInterpolationMode(requiredInterpolation))
			{
				throw new ArgumentException("requiredInterpolation");
			}


			int err = 0;

			// Frame 0 of the control image is rendered at the fitted size; `err` is filled but not
			// inspected here.
			return _controlImage.GetHandle().GetWholeSensorBitmap(
								0,
								w,
								h,
								requiredPixelFormat,
								requiredInterpolation,
								ref err
								);
		}



		//
		// Class static methods
		//

		public static IRImageBase LoadFromFile(
				string fileName,
				UInt32 openFlags,
				ref ImageTypes fileType,
				ref int err
				)
		{
			// The file type is reset first, so every early return reports `InvalidImage` unless
			// the IS2 loader path sets it.
			fileType = ImageTypes.InvalidImage;

			// A null or empty name returns null with `err` set to 87, without touching the file
			// system.
			if ((fileName == null) || (fileName.Length == 0))
			{
				err = 87;
				return null;
			}

			using (LoaderHandle loaderS = new LoaderHandle(IS2Loader.LoadIS2(fileName, openFlags, ref err)))
			{
				// On a failed load, null is returned with `err` as written by `LoadIS2`.
				if (loaderS.GetLoader() == null)
				{
					return null;
				}

				// Ownership of the loaded image data is handed over to a new
				// handle; the local handle still frees it if something fails
				// before that point.
				LoaderHandle loader = new LoaderHandle(loaderS);

				// The new handle goes to `LoadFromIS2Loader`; the using block still disposes the
				// local handle when this method exits.
				return LoadFromIS2Loader(loader, openFlags, ref fileType, ref err);
			}
		}


		public static IRImageBase LoadFromRAM(
				LoaderHandle loader,
				UInt32 openFlags,
				ref ImageTypes fileType,
				ref int err
				)
		{
			try
			{ 
				fileType = ImageTypes.InvalidImage;

				// The caller's loader is always disposed in the finally block, even when loading
				// throws. The data continues only through the copy handle built from it, so
				// callers must not use `loader` afterwards.
				LoaderHandle loaderCopy = new LoaderHandle(loader);
				return LoadFromIS2Loader(loaderCopy, openFlags, ref fileType, ref err);
			}
			finally
			{
				if (loader != null)
				{
					loader.Dispose();
				}
			}
		}


		/// <summary>
		/// Hook run before saving; the base version does nothing.
		/// </summary>
		public virtual void PrepareForSave(
				[MarshalAs(UnmanagedType.U1)]
				bool persistingToDisk
				)
		{
			// By default does nothing
			return;
		}


		public override Size GetControlImageSize()
		{
			// Reports 0 x 0 without a control image, otherwise the control image's width and
			// height.
			if (!ContainsEmbeddedControlImage())
			{
				Size zeroSize = new Size(0, 0);
				return zeroSize; 
			}

			Size rect = new Size(_controlImage.GetHandle().GetWidth(), _controlImage.GetHandle().GetHeight());
			return rect;
		}

		public virtual Rectangle GetSensorPixelsRect(
				[MarshalAs(UnmanagedType.U1)]
				bool expandedData
				)
		{
			IRSensor	irSensor = _irSensor.GetHandle();
			Rectangle	rect = Rectangle.Empty;

			// Expanded data with a control image gives a rectangle at the origin sized to the PIP
			// area for this sensor; otherwise the sensor's own rectangle is used.
			if (expandedData && (_controlImage.GetHandle() != null))
			{
				Size	sensorSize = irSensor.GetSize();
				Size	pipAreaSize
							= _controlImage.GetHandle().GetPIPAreaSize(sensorSize);

				rect = new Rectangle(0, 0, pipAreaSize.Width, pipAreaSize.Height);
			}
			else
			{
				rect = irSensor.GetSensorRect();
			}

			return rect;
		}

		/// <summary>
		/// Parses a flat settings string such as {"mode":"x","level":"3"}. It drops the first and
		/// last characters, splits on commas, splits each pair on colons, trims double quotes and
		/// returns the first matching value; asking for level gives 3. A missing key, null or empty
		/// input gives an empty string.
		/// </summary>
		public static string GetSettingsValue(
				string settingsString,
				string keyName
				)
		{
			string result = String.Empty;

			if (!String.IsNullOrEmpty(settingsString))
			{
				string	attribStr
						= settingsString.Substring(1, settingsString.Length - 2);
				if (attribStr.Length > 0)
				{
					string[] attribs = attribStr.Split(new char[] { ',' });
					for (int j = 0; j < attribs.Length; j++)
					{
						// A value containing a comma or colon is cut at that character, and spaces
						// around keys are not trimmed, so " level" would not match.
						string[] keyValue = attribs[j].Split(new char[] { ':' });
						if ((keyValue != null) && (keyValue.Length > 1))
						{
							string key = keyValue[0].Trim('"');
							string value = keyValue[1].Trim('"');
							
							// Uses culture-sensitive `string.CompareTo`; 0 means equal.
							if (0 == keyName.CompareTo(key))
							{
								result = value;
								break;
							}
						}

					}
				}
			}
							
			return result;
		}


		public override string GetPresentationSettingsValue(string keyName) 
		{
			// Same parser applied to the image's presentation settings string.
			return GetSettingsValue(GetPresentationSettings(), keyName);
		}



		public override Size GetTIDeviceModelIRSensorSize()
		{
			return GetTIDeviceIRModelSensorSize_ImageTypeSpecific();
		}

		[return: MarshalAs(UnmanagedType.U1)]
		public override bool ContainsAudioSegment()
		{
			// A segment index of 0 or more means an audio segment exists.
			return ( (_loader.GetLoader().FindFirstSegmentOfType(SegmentType.ST_AUDIO_DATA) >= 0)
							? true : false
					);
		}




		public IRSensor2IRBitmapCoordinatesMapper GetCoordinatesMapper()
		{
			// Once built, the mapper is reused for the object's lifetime. Later PIP changes reach
			// it only through `SetPIPMode` or `ChangeMode`, never by rebuilding.
			IRSensor2IRBitmapCoordinatesMapper mapper = _mapper.GetHandle();

			if (mapper != null)
			{
				return mapper;
			}

			Size tiCurrentSize = GetStandardTargetImageSize();
			Size tiPIPAreaSize = GetStandardPIPImageSize();

			float zoomAdjustedControlImageSizeRatio;

			// Without a control image the VL-to-IR ratio is 1.0. Otherwise the control image
			// supplies its PIP-mode area ratio.
			if (!ContainsEmbeddedControlImage())
			{
				zoomAdjustedControlImageSizeRatio = 1.0f;
			}
			else
			{
				zoomAdjustedControlImageSizeRatio
					= _controlImage.GetHandle().GetVLAreaSizeToIRAreaSizeRatioInPIPMode();
			}

			// The mapper starts from the sensor size, the standard target and PIP sizes, the ratio
			// and the current PIP mode.
			mapper
				= new IRSensor2IRBitmapCoordinatesMapper(
							_irSensor.GetHandle().GetSize(),
							tiCurrentSize,
							GetPIPMode(),
							tiPIPAreaSize,
							zoomAdjustedControlImageSizeRatio,
							false
							);

			_mapper.reset(mapper);

			return mapper;
		}

		public float GetCurrentFractionalZoom()
		{
			return GetCoordinatesMapper().GetFractionalZoom();
		}
		
		public int GetMinSupportedIntegralZoomFactor()
		{
			return GetCoordinatesMapper().GetMinPossibleIntegralZoomFactor();
		}
		
		public int GetMaxSupportedIntegralZoomFactor()
		{
			return GetCoordinatesMapper().GetMaxPossibleIntegralZoomFactor();
		}
		
		/// <summary>
		/// Bounds are inclusive. With a minimum of 1 and a maximum of 4, factor 4 is valid and 5 is
		/// not.
		/// </summary>
		[return: MarshalAs(UnmanagedType.U1)]
		public bool IsValidIntegralZoomFactor(
				[MarshalAs(UnmanagedType.U1)]
				bool throwOnError,
				int zoomFactor
				)
		{
			IRSensor2IRBitmapCoordinatesMapper coordMapper = GetCoordinatesMapper();

			bool result
					= ( (	(zoomFactor >= coordMapper.GetMinPossibleIntegralZoomFactor())
						&&	(zoomFactor <= coordMapper.GetMaxPossibleIntegralZoomFactor())
						)
						? true : false
						);
			
			if (!result && throwOnError)
			{
				throw new ArgumentException("zoomFactor");
			}

			return result;
		}
		

		[return: MarshalAs(UnmanagedType.U1)]
		public bool GetCurrentIntegralZoomFactor(
				[MarshalAs(UnmanagedType.U1)]
				bool throwOnError,
				ref int zoomFactor
				)
		{
			// False means the mapper has no integral zoom in effect; with `throwOnError` this
			// becomes an `ApplicationException`.
			bool result = GetCoordinatesMapper().GetIntegralZoom(ref zoomFactor);
			
			if (!result && throwOnError)
			{
				throw new ApplicationException(
						"Fractional zoom is in effect. Use 'FractionalZoom' property for zoom adjustments."
					);
			}

			return result;
		}


		/// <summary>
		/// `integralZoomChanged` is true when integral zoom comes into effect, or when its factor
		/// changes while it stays in effect. Going from factor 2 to zoom 3.0 reports true; moving
		/// from integral to a non-integral zoom reports false.
		/// </summary>
		[return: MarshalAs(UnmanagedType.U1)]
		public bool ChangeFractionalZoom(
				[MarshalAs(UnmanagedType.U1)]
				bool throwOnError,
				float zoom,
				ref bool integralZoomChanged
				)
		{
			integralZoomChanged = false;
            
			IRSensor2IRBitmapCoordinatesMapper coordMapper = GetCoordinatesMapper();

			int oldIntegralZoomFactor = 0;
			bool oldIntegralZoomInEffect
					= coordMapper.GetIntegralZoom(ref oldIntegralZoomFactor);
			
			// A rejected zoom returns false and leaves `integralZoomChanged` false; with
			// `throwOnError` the mapper may throw instead.
			if (!coordMapper.SetFractionalZoom(throwOnError, zoom))
			{
				return false;
			}
			
			int newIntegralZoomFactor = 0;
			bool newIntegralZoomInEffect
					= coordMapper.GetIntegralZoom(ref newIntegralZoomFactor);

			if ((!oldIntegralZoomInEffect && newIntegralZoomInEffect)
				|| (    oldIntegralZoomInEffect 
					&&  newIntegralZoomInEffect
					&&  (oldIntegralZoomFactor != newIntegralZoomFactor)
					)
				)
			{
				integralZoomChanged = true;
			}

			return true;
		}

		
		[return: MarshalAs(UnmanagedType.U1)]
		public bool ChangeIntegralZoom(
				[MarshalAs(UnmanagedType.U1)]
				bool throwOnError,
				int integralZoom,
				ref bool fractionalZoomChanged
				)
		{
			fractionalZoomChanged = false;
            
			IRSensor2IRBitmapCoordinatesMapper coordMapper = GetCoordinatesMapper();

			// `fractionalZoomChanged` compares exact float values before and after the integral
			// zoom is set.
			float oldFractionalZoom = coordMapper.GetFractionalZoom();
			if (!coordMapper.SetIntegralZoom(throwOnError, integralZoom))
			{
				return false;
			}

			if (coordMapper.GetFractionalZoom() != oldFractionalZoom)
			{
				fractionalZoomChanged = true;
			}

			return true;
		}
		
		
		
		[return: MarshalAs(UnmanagedType.U1)]
		public bool GetCurrentRotationAngle(
				[MarshalAs(UnmanagedType.U1)]
				bool throwOnError,
				ref float rotationAngle
				)
		{
			// Always reports NaN with success, and NaN is the angle `RotateImageDirect` treats as
			// no rotation.
			rotationAngle = Single.NaN;
			return true;
		}

		
		[return: MarshalAs(UnmanagedType.U1)]
		public bool ChangeRotationAngle(
				[MarshalAs(UnmanagedType.U1)]
				bool throwOnError,
				float rotationAngle,
				ref bool rotationAngleChanged
				)
		{
			rotationAngleChanged = true;
			return true;
		}
		
		
		
		[return: MarshalAs(UnmanagedType.U1)]
		public bool ChangeBaseIRImageBitmapSize(
				Size newBaseSize,
				ref bool sizeChanged,
				ref bool fractionalZoomChanged,
				ref bool integralZoomChanged,
				ref bool minIntegralZoomChanged,
				ref bool maxIntegralZoomChanged
				)
		{
			IRSensor2IRBitmapCoordinatesMapper coordMapper = GetCoordinatesMapper();

			Size oldBaseSize = coordMapper.GetBaseBitmapSize();

			// Nothing changes when the size is unchanged or invalid for the current fractional
			// zoom: every flag is cleared and false is returned.
			if ((newBaseSize != oldBaseSize)
				&& IRSensor2IRBitmapCoordinatesMapper.IsValidBitmapSizeAndZoomCombination(
															newBaseSize,
															coordMapper.GetFractionalZoom(),
															false
															)
				)
			{
				Size			newZoomAdjustedSize;
				int				oldIntegralZoomFactor;

				int				newIntegralZoomFactor;

				int				newMinPossibleIntegralZoomFactor;
				int				newMaxPossibleIntegralZoomFactor;

				float			oldFractionalZoom;

				Size			oldZoomAdjustedSize;

				bool			oldIntegralZoomInEffect;
				bool			newIntegralZoomInEffect;


				oldIntegralZoomFactor = newIntegralZoomFactor = 0;
				oldIntegralZoomInEffect
						= coordMapper.GetIntegralZoom(ref oldIntegralZoomFactor);

				oldZoomAdjustedSize = coordMapper.GetZoomAdjustedBitmapSize();
				// Despite their names, these two hold the limits read before the resize. They are
				// compared with the mapper's limits afterwards to set the min and max flags.
				newMinPossibleIntegralZoomFactor
						= coordMapper.GetMinPossibleIntegralZoomFactor();
				newMaxPossibleIntegralZoomFactor
						= coordMapper.GetMaxPossibleIntegralZoomFactor();
				oldFractionalZoom = coordMapper.GetFractionalZoom();

				// Every "old" value must be captured before this call, because the mapper
				// recomputes zoom and limits from the new base size.
				coordMapper.SetBaseBitmapSize(newBaseSize);

				newIntegralZoomInEffect
						= coordMapper.GetIntegralZoom(ref newIntegralZoomFactor);

				newZoomAdjustedSize = coordMapper.GetZoomAdjustedBitmapSize();

				integralZoomChanged = false;
				sizeChanged
						= ( (newZoomAdjustedSize != oldZoomAdjustedSize)
							? true : false
							);
				fractionalZoomChanged
						= ( (oldFractionalZoom != coordMapper.GetFractionalZoom())
							? true : false
							);

				minIntegralZoomChanged
						= ( (newMinPossibleIntegralZoomFactor != coordMapper.GetMinPossibleIntegralZoomFactor())
							? true : false
							);
				maxIntegralZoomChanged
						= ( (newMaxPossibleIntegralZoomFactor != coordMapper.GetMaxPossibleIntegralZoomFactor())
							? true : false
							);

				// Same integral-zoom rule as `ChangeFractionalZoom`: entering integral zoom, or
				// changing its factor, counts as a change.
				if ((!oldIntegralZoomInEffect && newIntegralZoomInEffect)
					|| (    oldIntegralZoomInEffect 
						&&  newIntegralZoomInEffect
						&&  (oldIntegralZoomFactor != newIntegralZoomFactor)
						)
					)
				{
					integralZoomChanged = true;
				}

				return true;
			}

			maxIntegralZoomChanged = false;
			minIntegralZoomChanged = false;
			integralZoomChanged = false;
			fractionalZoomChanged = false;
			sizeChanged = false;
			return false;
		}


		public UInt64 MapIRImageBitmapPointsIntoIRSensorPoints(
				Point[] pointsOnIRBitmap,
				int numPoints,
				float floatZoom,
				[MarshalAs(UnmanagedType.U1)]
				bool pipMode
				)
		{
			// A null array, a non-positive count or a count differing from the array length
			// throws. A size/zoom combination the mapper rejects returns 0; with the throw flag
			// set, the mapper may throw instead.
			IRSensor2IRBitmapCoordinatesMapper coordMapper = GetCoordinatesMapper();

			if (pointsOnIRBitmap == null)
			{
				throw new ArgumentNullException("pointsOnIRBitmap");
			}
			if (numPoints <= 0)
			{
				throw new ArgumentException("numPoints");
			}
			if (numPoints != pointsOnIRBitmap.Length)
			{
				throw new ArgumentException("numPoints");
			}
			if (!IRSensor2IRBitmapCoordinatesMapper.IsValidBitmapSizeAndZoomCombination(
								coordMapper.GetBaseBitmapSize(),
								floatZoom,
								true
								)
				)
			{
				return 0;
			}


			// The mapper is switched to the requested zoom and PIP mode for this call only, and
			// restored afterwards. PIP is requested only when supported, and the switch is skipped
			// when nothing differs.
			bool	tempPipMode = ((IsPIPModeSupported()) ? pipMode : false);
			float	oldFractionalZoom	= coordMapper.GetFractionalZoom();
			bool	oldPipMode			= coordMapper.GetPIPMode();

			
			bool	changeMode
						= ( ( (floatZoom != oldFractionalZoom)
							||(tempPipMode != oldPipMode)
							)
							? true
							: false
							);

			if (changeMode)
			{
				coordMapper.ChangeMode(tempPipMode, floatZoom);
			}
			
			// Results are written back into the caller's array, which the single-point wrappers
			// read afterwards. The returned flag set is the mapper's; the wrappers test its bit 0.
			UInt64 result
					= coordMapper.MapIRImageBitmapPointsIntoIRSensorPoints(
							pointsOnIRBitmap,
							numPoints
							);
			
			if (changeMode)
			{
				coordMapper.ChangeMode(oldPipMode, oldFractionalZoom);
			}

			return result;
		}
		
		/// <summary>
		/// Same validation and temporary mode switch as the bitmap-to-sensor batch, in the reverse
		/// direction.
		/// </summary>
		public UInt64 MapIRSensorPointsIntoIRImageBitmapPoints(
				Point[] pointsOnIRSensor,
				int numPoints,
				float floatZoom,
				[MarshalAs(UnmanagedType.U1)]
				bool pipMode
				)
		{
			IRSensor2IRBitmapCoordinatesMapper coordMapper = GetCoordinatesMapper();

			if (pointsOnIRSensor == null)
			{
				throw new ArgumentNullException("pointsOnIRSensor");
			}
			if (numPoints <= 0)
			{
				throw new ArgumentException("numPoints");
			}
			if (numPoints != pointsOnIRSensor.Length)
			{
				throw new ArgumentException("numPoints");
			}
			if (!IRSensor2IRBitmapCoordinatesMapper.IsValidBitmapSizeAndZoomCombination(
								coordMapper.GetBaseBitmapSize(),
								floatZoom,
								true
								)
				)
			{
				return 0;
			}


			bool	tempPipMode = ((IsPIPModeSupported()) ? pipMode : false);
			float	oldFractionalZoom	= coordMapper.GetFractionalZoom();
			bool	oldPipMode			= coordMapper.GetPIPMode();

			
			bool	changeMode
						= ( ( (floatZoom != oldFractionalZoom)
							||(tempPipMode != oldPipMode)
							)
							? true
							: false
							);

			if (changeMode)
			{
				coordMapper.ChangeMode(tempPipMode, floatZoom);
			}
			
			UInt64 result
					= coordMapper.MapIRSensorPointsIntoIRImageBitmapPoints(
							pointsOnIRSensor,
							numPoints
							);
			
			if (changeMode)
			{
				coordMapper.ChangeMode(oldPipMode, oldFractionalZoom);
			}

			return result;
		}


		/// <summary>
		/// Rectangle version of the bitmap-to-sensor mapping, with the same checks and mode
		/// restore.
		/// </summary>
		public UInt64 MapIRImageBitmapRectsIntoIRSensorRects(
				Rectangle[] rectsOnBitmap,
				int numRects,
				float floatZoom,
				[MarshalAs(UnmanagedType.U1)]
				bool pipMode
				)
		{
			IRSensor2IRBitmapCoordinatesMapper coordMapper = GetCoordinatesMapper();

			if (rectsOnBitmap == null)
			{
				throw new ArgumentNullException("rectsOnBitmap");
			}
			if (numRects <= 0)
			{
				throw new ArgumentException("numRects");
			}
			if (numRects != rectsOnBitmap.Length)
			{
				throw new ArgumentException("numRects");
			}
			if (!IRSensor2IRBitmapCoordinatesMapper.IsValidBitmapSizeAndZoomCombination(
								coordMapper.GetBaseBitmapSize(),
								floatZoom,
								true
								)
				)
			{
				return 0;
			}


			bool	tempPipMode = ((IsPIPModeSupported()) ? pipMode : false);
			float	oldFractionalZoom	= coordMapper.GetFractionalZoom();
			bool	oldPipMode			= coordMapper.GetPIPMode();

			
			bool	changeMode
						= ( ( (floatZoom != oldFractionalZoom)
							||(tempPipMode != oldPipMode)
							)
							? true
							: false
							);

			if (changeMode)
			{
				coordMapper.ChangeMode(tempPipMode, floatZoom);
			}
			
			UInt64 result
					= coordMapper.MapIRImageBitmapRectsIntoIRSensorRects(
							rectsOnBitmap,
							numRects
							);
			
			if (changeMode)
			{
				coordMapper.ChangeMode(oldPipMode, oldFractionalZoom);
			}

			return result;
		}

		/// <summary>
		/// Rectangle version of the sensor-to-bitmap mapping, with the same checks and mode
		/// restore.
		/// </summary>
		public UInt64 MapIRSensorRectsIntoIRImageBitmapRects(
				Rectangle[] rectsOnIRSensor,
				int numRects,
				float floatZoom,
				[MarshalAs(UnmanagedType.U1)]
				bool pipMode
				)
		{
			IRSensor2IRBitmapCoordinatesMapper coordMapper = GetCoordinatesMapper();

			if (rectsOnIRSensor == null)
			{
				throw new ArgumentNullException("rectsOnIRSensor");
			}
			if (numRects <= 0)
			{
				throw new ArgumentException("numRects");
			}
			if (numRects != rectsOnIRSensor.Length)
			{
				throw new ArgumentException("numRects");
			}
			if (!IRSensor2IRBitmapCoordinatesMapper.IsValidBitmapSizeAndZoomCombination(
								coordMapper.GetBaseBitmapSize(),
								floatZoom,
								true
								)
				)
			{
				return 0;
			}


			bool	tempPipMode = ((IsPIPModeSupported()) ? pipMode : false);
			float	oldFractionalZoom	= coordMapper.GetFractionalZoom();
			bool	oldPipMode			= coordMapper.GetPIPMode();

			
			bool	changeMode
						= ( ( (floatZoom != oldFractionalZoom)
							||(tempPipMode != oldPipMode)
							)
							? true
							: false
							);

			if (changeMode)
			{
				coordMapper.ChangeMode(tempPipMode, floatZoom);
			}
			
			UInt64 result
					= coordMapper.MapIRSensorRectsIntoIRImageBitmapRects(
							rectsOnIRSensor,
							numRects
							);
			
			if (changeMode)
			{
				coordMapper.ChangeMode(oldPipMode, oldFractionalZoom);
			}

			return result;
		}


		[return: MarshalAs(UnmanagedType.U1)]
		public bool MapIRImageBitmapPointIntoIRSensorPoint(
				ref Point ptOnBitmap,
				ref Point ptOnIRSensor
				)
		{
			IRSensor2IRBitmapCoordinatesMapper coordMapper = GetCoordinatesMapper();

			Size zoomAdjustedSize = coordMapper.GetZoomAdjustedBitmapSize();
			Rectangle bitmapRect = new Rectangle(0, 0, zoomAdjustedSize.Width, zoomAdjustedSize.Height);

			// Points outside the zoom-adjusted bitmap are rejected before mapping.
			// `Rectangle.Contains` excludes the right and bottom edge, so with width 320, x = 319
			// maps and x = 320 does not.
			if (!bitmapRect.Contains(ptOnBitmap))
			{
				ptOnIRSensor = IRSensor2IRBitmapCoordinatesMapper.UNMAPPED_POINT;
				return false;
			}
				
			using (PointArrayHandle pointsH = new PointArrayHandle())
			{
				pointsH.reset(new Point[1]);

				Point[] points = pointsH.GetPoints();
				points[0] = ptOnBitmap;

				// Passes the mapper's own zoom and the current PIP mode, so the batch call
				// performs no mode switch.
				UInt64 flagSet
						= MapIRImageBitmapPointsIntoIRSensorPoints(
														points,
														1,
														coordMapper.GetFractionalZoom(),
														GetPIPMode()
														);
				// The sensor point is written even when bit 0 is clear, although false is returned
				// then.
				ptOnIRSensor = points[0];
				
				if ((flagSet & (UInt64)1) != 0)
				{
					return true;
				}
			}

			return false;
		}


		[return: MarshalAs(UnmanagedType.U1)]
		public bool MapIRSensorPointIntoIRImageBitmapPoint(
				ref Point ptOnIRSensor,
				ref Point ptOnBitmap
				)
		{
			IRSensor2IRBitmapCoordinatesMapper coordMapper = GetCoordinatesMapper();

			// Unlike the bitmap-to-sensor version there is no bounds pre-check; the mapper's flag
			// alone decides, and failure yields `UNMAPPED_POINT`.
			using (PointArrayHandle pointsH = new PointArrayHandle())
			{
				pointsH.reset(new Point[1]);

				Point[] points = pointsH.GetPoints();
				points[0] = ptOnIRSensor;

				UInt64 flagSet
						= MapIRSensorPointsIntoIRImageBitmapPoints(
														points,
														1,
														coordMapper.GetFractionalZoom(),
														GetPIPMode()
														);
				
				if ((flagSet & (UInt64)1) != 0)
				{
					ptOnBitmap = points[0];
					return true;
				}

				ptOnBitmap = IRSensor2IRBitmapCoordinatesMapper.UNMAPPED_POINT;
				return false;
			}
		}

		public virtual float GetIRSensorTemp(
			int frameIndex,
			int sensorCol, 
			int sensorRow, 
			float emissivity,
			float bgTempC,
			float transmissionCorrectionCoeff,
			TemperatureUnit desiredTempUnits
			)
		{
			// The validators run with throw enabled, so the 0.0 returns are reached only if a
			// validator reports false without throwing.
			if (!IsValidEmissivity(true, emissivity))
			{ 
				return 0.0f;
			}
			if (!IsValidBgTempC(true, bgTempC))
			{ 
				return 0.0f;
			}
			if (!IsValidTransmissionCorrectionCoeff(true, transmissionCorrectionCoeff))
			{ 
				return 0.0f;
			}

			IRSensor irSensor = _irSensor.GetHandle();

			float tempC = 0.0f;
			Point sensorPoint;
			TemperatureUnit tu = GetTemperatureDataUnits(desiredTempUnits);

			sensorPoint = new Point(sensorCol, sensorRow);

			int err;
			// The sensor expects emissivity, then transmission, then background, an order that
			// differs from this method's parameter list. A nonzero code raises
			// `ArgumentException`.
			err = irSensor.GetTempC(
							frameIndex,
							sensorPoint,
							emissivity,
							transmissionCorrectionCoeff,
							bgTempC,
							ref tempC
							);
			if (err != 0)
			{
				throw new ArgumentException();
			}

			float outTemp = tempC;
			// Conversion runs even for Celsius, where it leaves the value unchanged.
			TempHelpers.ConvertTemp(
				ref outTemp,
				TemperatureUnit.Celsius,
				tu
				);

			return outTemp;
		}

		public virtual float GetIRSensorTemp(
			int sensorCol, 
			int sensorRow, 
			float emissivity,
			float bgTempC,
			float transmissionCorrectionCoeff,
			TemperatureUnit desiredTempUnits
			)
		{
			return GetIRSensorTemp(0,
							sensorCol, 
							sensorRow, 
							emissivity,
							bgTempC,
							transmissionCorrectionCoeff,
							desiredTempUnits
							);
		}
				

		public virtual float GetIRImageBitmapTemp(
			int bitmapCol, 
			int bitmapRow, 
			float emissivity,
			float bgTempC,
			float transmissionCorrectionCoeff,
			TemperatureUnit desiredTempUnits
			) 
		{
			if (!IsValidEmissivity(true, emissivity))
			{ 
				return 0.0f;
			}
			if (!IsValidBgTempC(true, bgTempC))
			{ 
				return 0.0f;
			}
			if (!IsValidTransmissionCorrectionCoeff(true, transmissionCorrectionCoeff))
			{ 
				return 0.0f;
			}


			float tempC = 0.0f;
			Point sensorPoint;
			Point bitmapPoint = new Point(bitmapCol, bitmapRow);
			float normalizedEmissivity;
			TemperatureUnit tu;

			sensorPoint = new Point(0, 0);

			// Bitmap coordinates are first mapped to a sensor pixel at the current zoom and PIP
			// mode; a point outside the bitmap or unmappable throws.
			if (!MapIRImageBitmapPointIntoIRSensorPoint(ref bitmapPoint, ref sensorPoint))
			{
				throw new ArgumentException("bitmapCol/bitmapRow");
			}

			// Emissivity is normalised before use, and the reading comes from frame 0.
			normalizedEmissivity = GetNormalizedEmissivityValue(true, emissivity);

			IRSensor irSensor = _irSensor.GetHandle();

			int err;
			tu = GetTemperatureDataUnits(desiredTempUnits);
			err = irSensor.GetTempC(
							0,
							sensorPoint,
							normalizedEmissivity,
							transmissionCorrectionCoeff,
							bgTempC,
							ref tempC
							);
			if (err != 0)
			{
				throw new ArgumentException();
			}
			
            
			float outTemp = tempC;
			TempHelpers.ConvertTemp(
				ref outTemp,
				TemperatureUnit.Celsius,
				tu
				);

			return outTemp;
		}


		public virtual MemoryBlock GetColorMapOfIRSensor(
				[MarshalAs(UnmanagedType.U1)]
				bool getPIPScaledData,
				ref Rectangle rectOnSensor,
				float emissivity,
				float bgTempC,
				float transmissionCorrectionCoeff
				)
		{
			// Frame 0 is used when no frame is named.
			return GetColorMapOfIRSensor(0,
				getPIPScaledData,
				ref rectOnSensor,
				emissivity,
				bgTempC,
				transmissionCorrectionCoeff
				);
		}



		public SensorFOV GetIRSensorFOVControl()
		{
			// Created once with this image as owner and cached; later calls return the same
			// control.
			SensorFOV fovControl = _irFOVControl.GetHandle();

			if (fovControl != null)
			{
				return fovControl;
			}


			fovControl = new IRSensorFOV(this);
			_irFOVControl.reset(fovControl);

			return _irFOVControl.GetHandle();
		}


		public SensorFOV GetVLSensorFOVControl()
		{
			// There is no VL field-of-view control without a control image, so null is returned.
			if (!ContainsEmbeddedControlImage())
			{
				return null;
			}

			SensorFOV fovControl = _vlFOVControl.GetHandle();

			if (fovControl != null)
			{
				return fovControl;
			}


			fovControl = new VLSensorFOV(this);
			_vlFOVControl.reset(fovControl);

			return _vlFOVControl.GetHandle();
		}


		public ControlImage GetControlImageObj()
		{
			return _controlImage.GetHandle();
		}

		public IRSensor GetIRSensor()
		{
			return _irSensor.GetHandle();
		}

		public IIRPaletteScaleSetup GetPaletteSetup()
		{
			return _paletteSettings.GetHandle();
		}

		public IIRIsothermScaleSetup GetIsothermSetup()
		{
			return _isothermSettings.GetHandle();
		}

		public IIRColorAlarmScaleSetup GetTemperatureAlarmSetup()
		{
			return _colorAlarmSettings.GetHandle();
		}

		protected BlendingLevel GetBlendingLevelControl()
		{
			// Created only when adjustment is supported. Otherwise whatever is cached is returned,
			// which can be null, so callers check support first as `GetBlendingLevel` does.
			BlendingLevel ctrl = _blendingLevel.GetHandle();

			if ((ctrl == null) && this.IsBlendingLevelAdjustmentSupported())
			{ 
				ctrl = new BlendingLevel(
									(IBlendingLevelControl)this,
									false
									);
				_blendingLevel.reset(ctrl);
				return ctrl;
			}
			else
			{
				return ctrl;
			}
		}


		/// <summary>
		/// Same clamps as `GetControlImageBitmap`, but a non-positive dimension turns both values
		/// into -1 for the caller to replace. 10 x 3000 becomes 16 x 2400, and 0 x 100 becomes -1 x
		/// -1.
		/// </summary>
		protected static void NormalizeBitmapWidthAndHeight(ref int width, ref int height)
		{
			int wTemp = width;
			if ((wTemp > 0) && (wTemp < 16))
			{
				width = 16;
			}

			int hTemp = height;
			if ((hTemp > 0) && (hTemp < 12))
			{
				height = 12;
			}

			if (width > 3200)
			{
				width = 3200;
			}
			if (height > 2400)
			{
				height = 2400;
			}
			
			if ((width <= 0) || (height <= 0))
			{
				width = -1;
				height = -1;
			}
		}


		
		/// <summary>
		/// Base defaults: calibration run 0 and no serial number; image types that store these
		/// override them.
		/// </summary>
		protected virtual int GetTIDeviceCalibrationRun_ImageTypeSpecific()
		{
			return 0;
		}
		
		protected virtual string GetTIDeviceSerialNumber_ImageTypeSpecific()
		{
			return null;
		}
		


		protected virtual TemperatureUnit GetDefaultTempUnits_ImageTypeSpecific()
		{
			// Assumes the image-info object is present; unlike the marker methods, there is no
			// null check here.
			return _iiFlexCam.GetHandle().GetDisplayTemperatureUnits();
		}
		
		protected virtual void SetDefaultTempUnits_ImageTypeSpecific(
			TemperatureUnit desiredTempUnits
			)
		{
			_iiFlexCam.GetHandle().SetDisplayTemperatureUnits(desiredTempUnits);
		}


		protected virtual float GetEmissivity_ImageTypeSpecific()
		{
			float	emissivity  = _iiFlexCam.GetHandle().GetEmissivity();
			return emissivity;
		}

		protected virtual float SetEmissivity_ImageTypeSpecific(float emissivity)
		{
			_iiFlexCam.GetHandle().SetEmissivity(emissivity);
			return _iiFlexCam.GetHandle().GetEmissivity();
		}
		

		/// <summary>
		/// The base version reports 1.0 for both read and write; the public transmission methods
		/// use the sensor instead.
		/// </summary>
		protected virtual float GetTransmissionCorrectionCoefficient_ImageTypeSpecific()
		{
			return 1.0f;
		}
		
		protected virtual float SetTransmissionCorrectionCoefficient_ImageTypeSpecific(float emissivity)
		{
			return GetTransmissionCorrectionCoefficient_ImageTypeSpecific();
		}
		


		protected virtual string GetIRLensDescription_ImageTypeSpecific()
		{
			// A cached value is returned as is. An empty or missing description is not cached, so
			// it is read again on the next call.
			if (_irLensDescription.get() != null)
			{
				return _irLensDescription.get();
			}

			if (_cameraInfo.GetHandle() == null)
			{
				return String.Empty;
			}

			string strModel = _cameraInfo.GetHandle().GetIRLensDescription();
			if (String.IsNullOrEmpty(strModel))
			{
				return String.Empty;
			}

			_irLensDescription.reset(strModel.Trim('\r', '\n', '\0'));

			return _irLensDescription.get();
		}
		
		/// <summary>
		/// Same caching and trimming rule as the lens description, applied to the serial number.
		/// </summary>
		protected virtual string GetIRLensSerialNumber_ImageTypeSpecific()
		{
			if (_irLensSerialNumber.get() != null)
			{
				return _irLensSerialNumber.get();
			}

			if (_cameraInfo.GetHandle() == null)
			{
				return String.Empty;
			}

			string serialNumber = _cameraInfo.GetHandle().GetIRLensModelSerialNumber();
			if (String.IsNullOrEmpty(serialNumber))
			{
				return String.Empty;
			}

			_irLensSerialNumber.reset(serialNumber.Trim('\r', '\n', '\0'));
			return _irLensSerialNumber.get();
		}

		/// <summary>
		/// The base type is -1 cast to `IRLENS_TYPE`, and the description and serial number are
		/// empty.
		/// </summary>
		protected virtual IRLENS_TYPE GetAddOnIRLensType_ImageTypeSpecific()
		{
			return ((IRLENS_TYPE)(-1));
		}
		
		protected virtual string GetAddOnIRLensDescription_ImageTypeSpecific()
		{
			return String.Empty;
		}
		
		protected virtual string GetAddOnIRLensSerialNumber_ImageTypeSpecific()
		{
			return String.Empty;
		}



		protected unsafe void LoadUpgradedFeaturesData_V1()
		{
			// Loads the version 1 data only once. The `true` argument lets the services create the
			// data, and `newUpgradeDataCreated` reports whether they did.
			if (_upgradedFeatures.GetHandle() == null)
			{
				bool newUpgradeDataCreated = false;
				
				_upgradedFeatures.reset(
						IIRDataServices.GetUpgradedFeaturesData(
												_loader.GetLoader(),
												true,
												1u,
												ref newUpgradeDataCreated
												)
						);
				if (_upgradedFeatures.GetHandle() != null)
				{
					FEATURES_UPGRADES_DATA_V1*	upgradedFeatures 
						= (FEATURES_UPGRADES_DATA_V1*)_upgradedFeatures.GetHandle().GetDataHeader();

					// New data gets zeroed flags and color and a transmission of 1.0. Existing
					// data keeps its fields, except that an invalid transmission is reset to 1.0.
					if (newUpgradeDataCreated)
					{
						upgradedFeatures->isotherm4StatesModeFlag = 0;
						upgradedFeatures->isothermModeFlag = 0;
						upgradedFeatures->isothermColor = 0;
						upgradedFeatures->transmissionCorrectionCoeff = 1.0f;
					}
					else
					{
						if (!TempHelpers.IsValidTransmissionCorrectionCoefficient(
							upgradedFeatures->transmissionCorrectionCoeff
							)
							)
						{
							upgradedFeatures->transmissionCorrectionCoeff = 1.0f;
						}
					}
				}
			}
		}



		protected Bitmap RotateImageDirect(
				Bitmap bmp, 
				float rotationAngle
				)
		{
			// A null bitmap passes straight through.
			if (null == bmp)
			{
				return bmp;
			}

			using (BitmapHandle bmpH = new BitmapHandle())
			{
				bmpH.reset(bmp);

				// NaN is turned into 0, which skips rotation.
				if ((null != bmpH.PeekBitmap()) && Single.IsNaN(rotationAngle))
				{ 
					rotationAngle = 0.0f;
				}

				if ( (null != bmpH.PeekBitmap()) && (0.0 != rotationAngle) )
				{
					RotateFlipType rfType = RotateFlipType.RotateNoneFlipNone;

					// Angles are brought into 0 to 360: -90 becomes 270 and 450 becomes 90.
					if (rotationAngle < 0.0f)
					{
						do 
						{
							rotationAngle = rotationAngle + 360.0f;
						}
						while (rotationAngle < 0.0f);
					}
					if (rotationAngle > 360.0f)
					{
						do 
						{
							rotationAngle = rotationAngle - 360.0f;
						}
						while (rotationAngle > 360.0f);
					}

					// Only exact 90, 180 and 270 rotate. Any other angle, such as 45 or 360,
					// leaves `RotateNoneFlipNone`, so the pixels stay unchanged.
					if (90.0 == rotationAngle)
					{
						rfType = RotateFlipType.Rotate90FlipNone;
					}
					else if (180.0 == rotationAngle)
					{
						rfType = RotateFlipType.Rotate180FlipNone;
					}
					else if (270.0 == rotationAngle)
					{
						rfType = RotateFlipType.Rotate270FlipNone;
					}

					// Rotates in place, so the same object the caller passed comes back.
					bmpH.PeekBitmap().RotateFlip(rfType);
				}

				return bmpH.release();
			}
		}


		[return: MarshalAs(UnmanagedType.U1)]
		protected virtual bool IsPIPModeSupported_CameraSpecific()
		{
			return ContainsEmbeddedControlImage();
		}
		[return: MarshalAs(UnmanagedType.U1)]
		protected virtual bool IsPIPModeRequired_CameraSpecific()
		{
			return false;
		}
		[return: MarshalAs(UnmanagedType.U1)]
		protected virtual bool IsFSModeRequired_CameraSpecific()
		{
			return false;
		}


		/// <summary>
		/// May return null; `CreateIsothermSettings` then leaves the isotherm settings empty.
		/// </summary>
		protected virtual ITempIsothermData GetIsothermData_ImageTypeSpecific()
		{
			// Not all systems support isotherm segments
			return ((_iiFlexCam.GetHandle() != null) ? _iiFlexCam.GetHandle().GetIsothermData() : null);
		}

		protected virtual unsafe ITempAlarmData GetTempAlarmData_ImageTypeSpecific()
		{
			// When upgraded-features data is loaded, its isotherm mode flag and 24-bit color
			// overwrite those in the alarm data. `LoadUpgradedFeaturesData_V1` must run first for
			// this copy to happen.
			ITempAlarmData tempAlarmData = IIRDataServices.GetTempAlarmData(
												_loader.GetLoader(),
												true
												);

			if ((tempAlarmData != null) && (_upgradedFeatures.GetHandle() != null))
			{
				FEATURES_UPGRADES_DATA_V1*	upgradedFeatures 
					= (FEATURES_UPGRADES_DATA_V1*)_upgradedFeatures.GetHandle().GetDataHeader();

				tempAlarmData.WriteIsothermModeField((upgradedFeatures->isothermModeFlag != 0) ? true : false);
				tempAlarmData.WriteIsothermModeColorRGB32((UInt32)(upgradedFeatures->isothermColor & 0x00FFFFFF));
			}

			return tempAlarmData;
		}


		protected void CreatePaletteSettings()
		{
			// Created only once; later calls keep the existing proxy.
			if (_paletteSettings.GetHandle() == null)
			{
				_paletteSettings.reset(
						new IRPaletteScaleProxy(
									GetPaletteData_ImageTypeSpecific()
									)
						);
			}
		}

		protected void CreateIsothermSettings()
		{
			if (_isothermSettings.GetHandle() == null)
			{
				ITempIsothermData isothermData = GetIsothermData_ImageTypeSpecific();
				if (null != isothermData)
				{
					_isothermSettings.reset(
							new TempIsothermScaleProxy(
										isothermData
										)
							);
				}
			}
		}

		/// <summary>
		/// Returns false without creating anything when alarms are unsupported. Otherwise it
		/// returns true, whether the proxy was created now or already existed.
		/// </summary>
		[return: MarshalAs(UnmanagedType.U1)]
		protected bool CreateTemperatureAlarmSettings()
		{
			if (!IsTemperatureAlarmsSupported())
			{
				return false;
			}

			if (_colorAlarmSettings.GetHandle() == null)
			{
				_colorAlarmSettings.reset(
						new TempAlarmScaleProxy(
									GetTempAlarmData_ImageTypeSpecific()
									)
						);
			}

			return true;
		}

		protected virtual int EnsureColorAlarmsSegmentPresence() 
		{ 
			// Returns 0 at once when alarm settings already exist. Otherwise it finds the first
			// color-alarm segment, or creates one.
			if (_colorAlarmSettings.GetHandle() != null)
			{
				return 0;
			}

			int segNum = _loader.GetLoader().FindFirstSegmentOfType(SegmentType.ST_IMAGE_COLOR_ALARM);
			ImageColorAlarm seg;
			if (segNum < 0)
			{
				int err = 0;
				seg = _loader.GetLoader().CreateImageColorAlarm(SegmentType.ST_IMAGE_COLOR_ALARM, ref err);
				// Segment creation failure returns the loader's own error code.
				if (seg == null)
				{
					return err;
				}
			}
			else
			{
				seg = _loader.GetLoader().GetImageColorAlarmAt(segNum);
			}
			
			// An out-of-memory error while wrapping the segment leaves the settings empty, and 8
			// is returned instead of 0.
			try
			{
				_colorAlarmSettings.reset(new TempAlarmScaleProxy(seg));
			}
			catch (OutOfMemoryException)
			{
				_colorAlarmSettings.reset(null);
			}

			return ((_colorAlarmSettings.GetHandle() != null) 
					? 0
					: 8
					);
		}

		
		protected string SetTextProperty(
				ref IStringProperty cachedTextPropertyObject,
				string propName,
				string propValue
				)
		{
			// The property is created only for a non-empty value. An empty value clears an
			// existing property to the empty string and never creates one. The read-back value is
			// returned for non-empty input, and the passed value otherwise.
			bool needToCreateProperty = (!String.IsNullOrEmpty(propValue));

			IStringProperty strProperty =
							 GetNamedProperty(
										ref cachedTextPropertyObject,
										propName,
										needToCreateProperty);

			if (String.IsNullOrEmpty(propValue))
			{
				if (strProperty != null)
				{
					int err = strProperty.SetPropertyValue(String.Empty);
					if (err != 0)
					{
						throw new ApplicationException();
					}
				}
			}
			else
			{
				int err = strProperty.SetPropertyValue(propValue);
				if (err != 0)
				{
					throw new ApplicationException();
				}

				return strProperty.GetPropertyValue();
			}

			return propValue;
		}



		[return: MarshalAs(UnmanagedType.U1)]
		protected bool IsBlendingRequired(
				int blendingLevel,
				[MarshalAs(UnmanagedType.U1)]
				bool pipMode
				)
		{
			// Blending needs a control image, plus either blending adjustment or PIP. Within that,
			// it needs a level above 0, PIP, or an enabled alarm. A control image with level 0, no
			// PIP and alarms off gives false, and a plain IR bitmap is drawn.
			bool bmpBlendingRequired = false;

			if (ContainsEmbeddedControlImage())
			{
				if (IsBlendingLevelAdjustmentSupported() || pipMode)
				{
					if ((blendingLevel > 0) 
						|| pipMode 
						|| ((_colorAlarmSettings.GetHandle() != null) 
							&& _colorAlarmSettings.GetHandle().IsEnabled()
							)
						)
					{
						bmpBlendingRequired = true;
					}
				}
			}

			return bmpBlendingRequired;
		}

		protected Bitmap BuildIRBitmapInternal(
				[MarshalAs(UnmanagedType.U1)]
				bool getPIPScaledData,
				int requiredWidth,
				int requiredHeight,
				[MarshalAs(UnmanagedType.U1)]
				bool pipModeSize,
				int alphaValue,
				PixelFormat requiredPixelFormat,
				InterpolationMode requiredInterpolation
				)
		{
			IRSensor irSensor = _irSensor.GetHandle();

			int rawWidth = requiredWidth;
			int rawHeight = requiredHeight;

			Size bitmapSize = GetIRBitmapSize();
			// Each non-positive dimension falls back to the current zoom-adjusted bitmap size
			// before validation.
			if (requiredWidth <= 0)
			{
				rawWidth = bitmapSize.Width;
			}
			if (requiredHeight <= 0)
			{
				rawHeight = bitmapSize.Height;
			}


			if (!IR_ACCESS_CONSTANT.IsValidBitmapSize(rawWidth, rawHeight))
			{
				throw new ArgumentException(
						"requiredWidth/requiredHeight"
						);
			}
			if (!IR_ACCESS_CONSTANT.IsSupportedPixelFormat(requiredPixelFormat))
			{
				throw new ArgumentException("requiredPixelFormat");
			}
			if (!IsSupportedIRInterpolationMode(requiredInterpolation))
			{
				throw new ArgumentException("requiredInterpolation");
			}


			int err = 0;
			IRBitmapGenerator	bmpGenerator
					= IRBitmapGenerator.Init(
									_tcMapper.GetHandle(),
									irSensor
									);

			Rectangle sensorRect;
			sensorRect = irSensor.GetSensorRect();

			// Renders frame 0 over the whole sensor rectangle with the current emissivity,
			// background and transmission; a null bitmap raises `ApplicationException`.
			Bitmap destBmp = bmpGenerator.GenerateIRBitmap(
						0,
						getPIPScaledData,
						sensorRect,
						GetEmissivity(),
						GetBackgroundTempC(),
						GetTransmissionCorrectionCoefficient(),
						-1,
						-1,
						0,
						alphaValue,
						rawWidth,
						rawHeight,
						requiredPixelFormat,
						requiredInterpolation,
						ref err
						);
			if (null == destBmp)
			{
				throw new ApplicationException();
			}

			return destBmp;
		}



		[HandleProcessCorruptedStateExceptions]
		protected override void Dispose([MarshalAs(UnmanagedType.U1)] bool disposing)
		{
			// On explicit dispose every handle is reset first, and the base disposal runs even if
			// that throws. The finalizer path goes only to the base class.
			if (disposing)
			{
				try
				{
					TryToFreeUnmanagedResources();
				}
				finally
				{
					base.Dispose(true);
				}
			}
			else
			{
				base.Dispose(false);
			}
		}

	}

}
