/*
 * Wraps one loaded IS2 movie as a thermal image object, so callers can read temperatures, build IR
 * and fused bitmaps, edit markers and map coordinates between the sensor and the displayed bitmap.
 * Most work is handed to native-backed handles held in fields: the IR sensor for temperatures, the
 * image-info object for markers and emissivity, the video segment for the embedded visible-light
 * stream, and a lazily created coordinates mapper for zoom and PIP geometry. Abstract and virtual
 * `_ImageTypeSpecific` and `_CameraSpecific` hooks let derived types supply per-format values, and
 * the public methods validate, convert units and skip redundant writes around them. Whether a
 * video segment is present decides whether PIP, blending, temperature alarms and the VL field of
 * view are available. Dispose resets the handles and then disposes each field in turn, so one
 * failing release does not stop the rest.
 */
using System;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Drawing.Imaging;
using System.Runtime.ExceptionServices;
using System.Runtime.InteropServices;
using Selmetra.Thermography.IRAccess;
using Selmetra.Thermography.IRAccess1;
using Selmetra.Thermography.IRData;
using Selmetra.Thermography.IS2;
using ClrMarshal;

namespace Selmetra.Thermography.IRImage
{
	internal abstract partial class IRMovieObjectBase : IRImageBase_WithProperties
	{
		/// <summary>
		/// Byte offsets into the data header of the upgraded-features block. Three 32-bit ints
		/// start at 8, 12 and 16 and a float starts at 20, so every header read or written here
		/// must be at least 24 bytes long.
		/// </summary>
		private const int UltraContrastModeOffset = 8;

		private const int IsothermModeOffset = 12;

		private const int IsothermColorOffset = 16;

		private const int TransmissionCorrectionOffset = 20;

		/// <summary>
		/// Error code returned through `err` or as the return value by the marker methods when no
		/// image-info object is attached.
		/// </summary>
		private const int ErrorNoImageInfo = 5023;

		public abstract CompassData CompassInfo { get; }

		public abstract Rectangle GetCenterPointIRSensorLocation();

		protected abstract Size GetStandardTargetImageSize();

		protected abstract Size GetStandardPIPImageSize();

		protected abstract void CheckRadiometryCoefficients_ImageTypeSpecific();

		protected abstract string GetTIDeviceModelName_ImageTypeSpecific();

		protected abstract long GetCaptureDateTimeInWindowsFormat_ImageTypeSpecific();

		protected abstract float GetBackgroundTempC_ImageTypeSpecific();

		protected abstract float SetBackgroundTempC_ImageTypeSpecific(float bgTempC);

		protected abstract Size GetTIDeviceIRModelSensorSize_ImageTypeSpecific();

		protected abstract Size GetTIDeviceVLSensorSize_ImageTypeSpecific();

		protected abstract IRLENS_TYPE GetIRLensType_ImageTypeSpecific();

		protected abstract IIRPaletteData GetPaletteData_ImageTypeSpecific();

		[return: MarshalAs(UnmanagedType.U1)]
		protected abstract bool GetPIPMode_ImageTypeSpecific();

		protected abstract void SetPIPMode_ImageTypeSpecific([MarshalAs(UnmanagedType.U1)] bool pipMode);

		/// <summary>
		/// Loads or creates the upgraded-features block once and caches it in `_upgradedFeatures`.
		/// When the handle is already set the call does nothing. The helpers below assume this has
		/// run and the handle is non-null.
		/// </summary>
		protected unsafe void LoadUpgradedFeaturesData_V1()
		{
			if (this._upgradedFeatures.GetHandle() == null)
			{
				bool blockCreated = false;
				// blockCreated comes back true when the block was created rather than read from the file.
				// A new block gets its defaults written below.
				this._upgradedFeatures.reset(IIRDataServices.GetUpgradedFeaturesData(this._loader.GetLoader(), true, 1U, ref blockCreated));
				if (this._upgradedFeatures.GetHandle() != null)
				{
					// The raw header pointer is read through the fixed offsets above. It stays
					// valid only while `_upgradedFeatures` holds the block.
					byte* header = (byte*)this._upgradedFeatures.op_MemberSelection().GetDataHeader();
					if (blockCreated)
					{
						*(int*)(header + UltraContrastModeOffset) = 0;
						*(int*)(header + IsothermModeOffset) = 0;
						*(int*)(header + IsothermColorOffset) = 0;
						*(float*)(header + TransmissionCorrectionOffset) = 1f;
					}
					else
					{
						// A block read from the file keeps its flags and color as stored. Only a
						// transmission coefficient that fails validation is replaced with 1, so
						// later readers always see a usable coefficient.
						if (!TempHelpers.IsValidTransmissionCorrectionCoefficient(*(float*)(header + TransmissionCorrectionOffset)))
						{
							*(float*)(header + TransmissionCorrectionOffset) = 1f;
						}
					}
				}
			}
		}

		/// <summary>
		/// Reads the float at offset 20 directly from the header. `upgradedFeaturesData` must be
		/// non-null, since the pointer is dereferenced without a check.
		/// </summary>
		protected unsafe static float UpgradedFeatures_GetTransmissionCorrectionCoefficient(IUpgradedFeaturesData upgradedFeaturesData)
		{
			return *(float*)((byte*)upgradedFeaturesData.GetDataHeader() + TransmissionCorrectionOffset);
		}

		/// <summary>
		/// An invalid coefficient is stored as 1 rather than rejected, so the stored value always
		/// passes `IsValidTransmissionCorrectionCoefficient`.
		/// </summary>
		protected unsafe static void UpgradedFeatures_SetTransmissionCorrectionCoefficient(IUpgradedFeaturesData upgradedFeaturesData, float transmissionCorrectionCoeff)
		{
			byte* header = (byte*)upgradedFeaturesData.GetDataHeader();
			if (TempHelpers.IsValidTransmissionCorrectionCoefficient(transmissionCorrectionCoeff))
			{
				*(float*)(header + TransmissionCorrectionOffset) = transmissionCorrectionCoeff;
			}
			else
			{
				*(float*)(header + TransmissionCorrectionOffset) = 1f;
			}
		}

		/// <summary>
		/// Any nonzero int at offset 8 reads as true. The setter below writes only 1 or 0.
		/// </summary>
		[return: MarshalAs(UnmanagedType.U1)]
		protected unsafe static bool UpgradedFeatures_GetUltraContrastModeFlag(IUpgradedFeaturesData upgradedFeaturesData)
		{
			return *(int*)((byte*)upgradedFeaturesData.GetDataHeader() + UltraContrastModeOffset) != 0;
		}

		protected unsafe static void UpgradedFeatures_SetUltraContrastModeFlag(IUpgradedFeaturesData upgradedFeaturesData, [MarshalAs(UnmanagedType.U1)] bool ultraContrastPaletteModeFlag)
		{
			*(int*)((byte*)upgradedFeaturesData.GetDataHeader() + UltraContrastModeOffset) = (ultraContrastPaletteModeFlag ? 1 : 0);
		}

		/// <summary>
		/// Same encoding as the ultra-contrast flag, but at offset 12.
		/// `GetTempAlarmData_ImageTypeSpecific` copies it into the temperature alarm data.
		/// </summary>
		[return: MarshalAs(UnmanagedType.U1)]
		protected unsafe static bool UpgradedFeatures_GetIsothermModeFlagForTemperatureAlarms(IUpgradedFeaturesData upgradedFeaturesData)
		{
			return *(int*)((byte*)upgradedFeaturesData.GetDataHeader() + IsothermModeOffset) != 0;
		}

		protected unsafe static void UpgradedFeatures_SetIsothermModeFlagForTemperatureAlarms(IUpgradedFeaturesData upgradedFeaturesData, [MarshalAs(UnmanagedType.U1)] bool isothermModeFlag)
		{
			*(int*)((byte*)upgradedFeaturesData.GetDataHeader() + IsothermModeOffset) = (isothermModeFlag ? 1 : 0);
		}

		/// <summary>
		/// The 16777215 mask keeps only the low 24 bits, so the top byte of the stored int never
		/// reaches the caller.
		/// </summary>
		protected unsafe static uint UpgradedFeatures_GetIsothermModeColorForTemperatureAlarms(IUpgradedFeaturesData upgradedFeaturesData)
		{
			return (uint)(*(int*)((byte*)upgradedFeaturesData.GetDataHeader() + IsothermColorOffset) & 16777215);
		}

		/// <summary>
		/// The top byte is dropped before storing. For example, a value whose high byte is set
		/// reads back from the getter with that byte cleared.
		/// </summary>
		protected unsafe static void UpgradedFeatures_SetIsothermModeColorForTemperatureAlarms(IUpgradedFeaturesData upgradedFeaturesData, uint colorValue)
		{
			*(int*)((byte*)upgradedFeaturesData.GetDataHeader() + IsothermColorOffset) = (int)(colorValue & 16777215U);
		}

		/// <summary>
		/// Each marker and annotation method below first checks `_iiFlexCam`. With no image-info
		/// object, counts and lookups return 0 or null, `Get`/`Create` set `err` to
		/// `ErrorNoImageInfo` and return null, and `Delete` calls return `ErrorNoImageInfo`.
		/// Otherwise the call goes straight through to the image-info object.
		/// </summary>
		[return: MarshalAs(UnmanagedType.U1)]
		public override bool GetShowRadiometricAnnotations()
		{
			return this._iiFlexCam.GetHandle() != null && this._iiFlexCam.op_MemberSelection().GetShowRadiometricAnnotations();
		}

		public override void SetShowRadiometricAnnotations([MarshalAs(UnmanagedType.U1)] bool showFlag)
		{
			if (this._iiFlexCam.GetHandle() != null)
			{
				this._iiFlexCam.op_MemberSelection().SetShowRadiometricAnnotations(showFlag);
			}
		}

		public override IIRRectMarkerSetup GetCenterBox()
		{
			return (this._iiFlexCam.GetHandle() == null) ? null : this._iiFlexCam.op_MemberSelection().GetCenterBox();
		}

		public override IIRPointMarkerSetup GetCenterPoint()
		{
			return (this._iiFlexCam.GetHandle() == null) ? null : this._iiFlexCam.op_MemberSelection().GetCenterPoint();
		}

		public override IIRPointMarkerSetup GetHotPoint()
		{
			return (this._iiFlexCam.GetHandle() == null) ? null : this._iiFlexCam.op_MemberSelection().GetHotPoint();
		}

		public override IIRPointMarkerSetup GetColdPoint()
		{
			return (this._iiFlexCam.GetHandle() == null) ? null : this._iiFlexCam.op_MemberSelection().GetColdPoint();
		}

		/// <summary>
		/// Returns 0 instead of failing when no image-info object is attached, so callers that loop
		/// up to this count simply do nothing.
		/// </summary>
		public override int GetPointMarkersCount()
		{
			return (this._iiFlexCam.GetHandle() == null) ? 0 : this._iiFlexCam.op_MemberSelection().GetPointMarkersCount();
		}

		/// <summary>
		/// `err` is written only in the no-image-info branch here. Otherwise its value is whatever
		/// the image-info object sets.
		/// </summary>
		public override IIRMarkerSetup GetPointMarker(int markerIdx, ref int err)
		{
			if (this._iiFlexCam.GetHandle() == null)
			{
				err = ErrorNoImageInfo;
				return null;
			}
			return this._iiFlexCam.op_MemberSelection().GetPointMarker(markerIdx, ref err);
		}

		public override IIRMarkerSetup CreatePointMarker(string markerName, ref int err)
		{
			if (this._iiFlexCam.GetHandle() == null)
			{
				err = ErrorNoImageInfo;
				return null;
			}
			return this._iiFlexCam.op_MemberSelection().CreatePointMarker(markerName, ref err);
		}

		public override int DeletePointMarker(int markerIdx)
		{
			return (this._iiFlexCam.GetHandle() == null) ? ErrorNoImageInfo : this._iiFlexCam.op_MemberSelection().DeletePointMarker(markerIdx);
		}

		public override int GetRectMarkersCount()
		{
			return (this._iiFlexCam.GetHandle() == null) ? 0 : this._iiFlexCam.op_MemberSelection().GetRectMarkersCount();
		}

		public override IIRMarkerSetup GetRectMarker(int markerIdx, ref int err)
		{
			if (this._iiFlexCam.GetHandle() == null)
			{
				err = ErrorNoImageInfo;
				return null;
			}
			return this._iiFlexCam.op_MemberSelection().GetRectMarker(markerIdx, ref err);
		}

		public override IIRMarkerSetup CreateRectMarker(string markerName, ref int err)
		{
			if (this._iiFlexCam.GetHandle() == null)
			{
				err = ErrorNoImageInfo;
				return null;
			}
			return this._iiFlexCam.op_MemberSelection().CreateRectMarker(markerName, ref err);
		}

		public override int DeleteRectMarker(int markerIdx)
		{
			return (this._iiFlexCam.GetHandle() == null) ? ErrorNoImageInfo : this._iiFlexCam.op_MemberSelection().DeleteRectMarker(markerIdx);
		}

		public override int GetLineMarkersCount()
		{
			return (this._iiFlexCam.GetHandle() == null) ? 0 : this._iiFlexCam.op_MemberSelection().GetLineMarkersCount();
		}

		public override IIRMarkerSetup GetLineMarker(int markerIdx, ref int err)
		{
			if (this._iiFlexCam.GetHandle() == null)
			{
				err = ErrorNoImageInfo;
				return null;
			}
			return this._iiFlexCam.op_MemberSelection().GetLineMarker(markerIdx, ref err);
		}

		public override IIRMarkerSetup CreateLineMarker(string markerName, ref int err)
		{
			if (this._iiFlexCam.GetHandle() == null)
			{
				err = ErrorNoImageInfo;
				return null;
			}
			return this._iiFlexCam.op_MemberSelection().CreateLineMarker(markerName, ref err);
		}

		public override int DeleteLineMarker(int markerIdx)
		{
			return (this._iiFlexCam.GetHandle() == null) ? ErrorNoImageInfo : this._iiFlexCam.op_MemberSelection().DeleteLineMarker(markerIdx);
		}

		public override int GetEllipseMarkersCount()
		{
			return (this._iiFlexCam.GetHandle() == null) ? 0 : this._iiFlexCam.op_MemberSelection().GetEllipseMarkersCount();
		}

		public override IIRMarkerSetup GetEllipseMarker(int markerIdx, ref int err)
		{
			if (this._iiFlexCam.GetHandle() == null)
			{
				err = ErrorNoImageInfo;
				return null;
			}
			return this._iiFlexCam.op_MemberSelection().GetEllipseMarker(markerIdx, ref err);
		}

		public override IIRMarkerSetup CreateEllipseMarker(string markerName, ref int err)
		{
			if (this._iiFlexCam.GetHandle() == null)
			{
				err = ErrorNoImageInfo;
				return null;
			}
			return this._iiFlexCam.op_MemberSelection().CreateEllipseMarker(markerName, ref err);
		}

		public override int DeleteEllipseMarker(int markerIdx)
		{
			return (this._iiFlexCam.GetHandle() == null) ? ErrorNoImageInfo : this._iiFlexCam.op_MemberSelection().DeleteEllipseMarker(markerIdx);
		}

		public override int GetPolygonMarkersCount()
		{
			return (this._iiFlexCam.GetHandle() == null) ? 0 : this._iiFlexCam.op_MemberSelection().GetPolygonMarkersCount();
		}

		public override IIRMarkerSetup GetPolygonMarker(int markerIdx, ref int err)
		{
			if (this._iiFlexCam.GetHandle() == null)
			{
				err = ErrorNoImageInfo;
				return null;
			}
			return this._iiFlexCam.op_MemberSelection().GetPolygonMarker(markerIdx, ref err);
		}

		public override IIRMarkerSetup CreatePolygonMarker(string markerName, ref int err)
		{
			if (this._iiFlexCam.GetHandle() == null)
			{
				err = ErrorNoImageInfo;
				return null;
			}
			return this._iiFlexCam.op_MemberSelection().CreatePolygonMarker(markerName, ref err);
		}

		public override int DeletePolygonMarker(int markerIdx)
		{
			return (this._iiFlexCam.GetHandle() == null) ? ErrorNoImageInfo : this._iiFlexCam.op_MemberSelection().DeletePolygonMarker(markerIdx);
		}

		/// <summary>
		/// Deletes by marker object rather than by index, and returns the same error code when
		/// there is no image-info object.
		/// </summary>
		public override int DeleteMarker(IIRMarkerSetup marker)
		{
			return (this._iiFlexCam.GetHandle() == null) ? ErrorNoImageInfo : this._iiFlexCam.op_MemberSelection().DeleteMarker(marker);
		}

		/// <summary>
		/// `markerTypeSelector` is passed through unchanged. Its meaning is defined by the
		/// image-info object.
		/// </summary>
		public override int DeleteAllMarkers(int markerTypeSelector)
		{
			return (this._iiFlexCam.GetHandle() == null) ? ErrorNoImageInfo : this._iiFlexCam.op_MemberSelection().DeleteAllMarkers(markerTypeSelector);
		}

		/// <summary>
		/// Defaults used when a derived type does not override: calibration run 0 and no serial
		/// number (null).
		/// </summary>
		protected virtual int GetTIDeviceCalibrationRun_ImageTypeSpecific()
		{
			return 0;
		}

		protected virtual string GetTIDeviceSerialNumber_ImageTypeSpecific()
		{
			return null;
		}

		/// <summary>
		/// True only when there is an embedded movie, the full-IR and full-VL levels differ, and
		/// both pass `IsValidBlendingLevel` without throwing. With the defaults below (0 and 31),
		/// the answer depends on the movie being present and on both values validating.
		/// </summary>
		[return: MarshalAs(UnmanagedType.U1)]
		public override bool IsBlendingLevelAdjustmentSupported()
		{
			int imageTypeCompatibleBlendingLevelValueForFullIR = this.GetImageTypeCompatibleBlendingLevelValueForFullIR();
			int imageTypeCompatibleBlendingLevelValueForFullVL = this.GetImageTypeCompatibleBlendingLevelValueForFullVL();
			return this.ContainsEmbeddedControlMovie() && imageTypeCompatibleBlendingLevelValueForFullIR != imageTypeCompatibleBlendingLevelValueForFullVL && IRAccess1.Validators.IsValidBlendingLevel(false, imageTypeCompatibleBlendingLevelValueForFullIR) && IRAccess1.Validators.IsValidBlendingLevel(false, imageTypeCompatibleBlendingLevelValueForFullVL);
		}

		/// <summary>
		/// The full-IR and full-VL blending values default to 0 and 31. Derived types can override
		/// them, which changes `IsBlendingLevelAdjustmentSupported` and the clamping in
		/// `GetImageTypeCompatibleBlendingLevelValue`.
		/// </summary>
		public override int GetImageTypeCompatibleBlendingLevelValueForFullIR()
		{
			return 0;
		}

		public override int GetImageTypeCompatibleBlendingLevelValueForFullVL()
		{
			return 31;
		}

		/// <summary>
		/// This getter can write. When adjustment is unsupported and the stored level differs from
		/// the full-IR value, the stored level is overwritten with that value before it is
		/// returned.
		/// </summary>
		public override int GetImageTypeCompatibleBlendingLevelValue()
		{
			int result;
			if (!this.IsBlendingLevelAdjustmentSupported())
			{
				int imageTypeCompatibleBlendingLevelValueForFullIR = this.GetImageTypeCompatibleBlendingLevelValueForFullIR();
				if (this.GetImageTypeCompatibleBlendingLevelValue_ImageTypeSpecific() != imageTypeCompatibleBlendingLevelValueForFullIR)
				{
					// The cast to byte truncates values above 255. The default full-IR value of 0
					// passes through unchanged.
					this.SetImageTypeCompatibleBlendingLevelValue_ImageTypeSpecific((byte)imageTypeCompatibleBlendingLevelValueForFullIR);
				}
				result = imageTypeCompatibleBlendingLevelValueForFullIR;
			}
			else
			{
				result = this.GetImageTypeCompatibleBlendingLevelValue_ImageTypeSpecific();
			}
			return result;
		}

		/// <summary>
		/// Ignored when adjustment is unsupported. The value is cast to byte, so for example 300 is
		/// stored as 44.
		/// </summary>
		public override void SetImageTypeCompatibleBlendingLevelValue(int blendingLevel)
		{
			if (this.IsBlendingLevelAdjustmentSupported())
			{
				this.SetImageTypeCompatibleBlendingLevelValue_ImageTypeSpecific((byte)blendingLevel);
			}
		}

		protected abstract int GetImageTypeCompatibleBlendingLevelValue_ImageTypeSpecific();

		protected abstract void SetImageTypeCompatibleBlendingLevelValue_ImageTypeSpecific(byte blendingLevelValue);

		/// <summary>
		/// Default unit, emissivity and transmission hooks read or write through the image-info
		/// object. The emissivity setter returns the value read back after the write, so any
		/// clamping done by the image-info object shows up in the result.
		/// </summary>
		protected virtual Selmetra.Thermography.IRAccess.TemperatureUnit GetDefaultTempUnits_ImageTypeSpecific()
		{
			return this._iiFlexCam.op_MemberSelection().GetDisplayTemperatureUnits();
		}

		protected virtual void SetDefaultTempUnits_ImageTypeSpecific(Selmetra.Thermography.IRAccess.TemperatureUnit desiredTempUnits)
		{
			this._iiFlexCam.op_MemberSelection().SetDisplayTemperatureUnits(desiredTempUnits);
		}

		protected virtual float GetEmissivity_ImageTypeSpecific()
		{
			float emissivity = this._iiFlexCam.op_MemberSelection().GetEmissivity();
			return emissivity;
		}

		protected virtual float SetEmissivity_ImageTypeSpecific(float emissivity)
		{
			this._iiFlexCam.op_MemberSelection().SetEmissivity(emissivity);
			return this._iiFlexCam.op_MemberSelection().GetEmissivity();
		}

		/// <summary>
		/// Base types report a transmission coefficient of 1 unless a derived type overrides this
		/// hook.
		/// </summary>
		protected virtual float GetTransmissionCorrectionCoefficient_ImageTypeSpecific()
		{
			return 1f;
		}

		protected virtual float SetTransmissionCorrectionCoefficient_ImageTypeSpecific(float emissivity)
		{
			return this._iiFlexCam.op_MemberSelection().GetEmissivity();
		}

		/// <summary>
		/// The cleaned description is cached in `_irLensDescription` after the first non-empty
		/// read. Absent or empty text is not cached, so camera info is asked again on the next
		/// call.
		/// </summary>
		protected virtual string GetIRLensDescription_ImageTypeSpecific()
		{
			string result;
			if (this._irLensDescription.get() != null)
			{
				result = this._irLensDescription.get();
			}
			else
			{
				if (this._cameraInfo.GetHandle() == null)
				{
					result = string.Empty;
				}
				else
				{
					string irLensDescription = this._cameraInfo.op_MemberSelection().GetIRLensDescription();
					// Null, empty or missing camera info all come back as `string.Empty`, never
					// null.
					if (string.IsNullOrEmpty(irLensDescription))
					{
						result = string.Empty;
					}
					else
					{
						// Trims CR, LF and NUL only at the ends. A raw value made only of NULs
						// trims to "" and is then cached as that empty string.
						this._irLensDescription.reset(irLensDescription.Trim(new char[]
						{
							'\r',
							'\n',
							'\0'
						}));
						result = this._irLensDescription.get();
					}
				}
			}
			return result;
		}

		/// <summary>
		/// Same caching and trimming as the lens description, but backed by `_irLensSerialNumber`
		/// and the model serial number from camera info.
		/// </summary>
		protected virtual string GetIRLensSerialNumber_ImageTypeSpecific()
		{
			string result;
			if (this._irLensSerialNumber.get() != null)
			{
				result = this._irLensSerialNumber.get();
			}
			else
			{
				if (this._cameraInfo.GetHandle() == null)
				{
					result = string.Empty;
				}
				else
				{
					string irLensModelSerialNumber = this._cameraInfo.op_MemberSelection().GetIRLensModelSerialNumber();
					if (string.IsNullOrEmpty(irLensModelSerialNumber))
					{
						result = string.Empty;
					}
					else
					{
						this._irLensSerialNumber.reset(irLensModelSerialNumber.Trim(new char[]
						{
							'\r',
							'\n',
							'\0'
						}));
						result = this._irLensSerialNumber.get();
					}
				}
			}
			return result;
		}

		/// <summary>
		/// Default add-on lens hooks report a fixed type and empty description and serial number
		/// unless a derived type overrides them.
		/// </summary>
		protected virtual IRLENS_TYPE GetAddOnIRLensType_ImageTypeSpecific()
		{
			return IRLENS_TYPE.IRLENS_TYPE_ADD_ON_CPTREL;
		}

		protected virtual string GetAddOnIRLensDescription_ImageTypeSpecific()
		{
			return string.Empty;
		}

		protected virtual string GetAddOnIRLensSerialNumber_ImageTypeSpecific()
		{
			return string.Empty;
		}

		/// <summary>
		/// Accepts every `InterpolationMode` member except `Invalid`. The VL check below uses the
		/// same set.
		/// </summary>
		[return: MarshalAs(UnmanagedType.U1)]
		public static bool IsSupportedIRInterpolationMode(InterpolationMode mode)
		{
			return mode == InterpolationMode.Default || mode == InterpolationMode.Low || mode == InterpolationMode.High || mode == InterpolationMode.Bilinear || mode == InterpolationMode.Bicubic || mode == InterpolationMode.NearestNeighbor || mode == InterpolationMode.HighQualityBilinear || mode == InterpolationMode.HighQualityBicubic;
		}

		[return: MarshalAs(UnmanagedType.U1)]
		public static bool IsSupportedVLInterpolationMode(InterpolationMode mode)
		{
			return mode == InterpolationMode.Default || mode == InterpolationMode.Low || mode == InterpolationMode.High || mode == InterpolationMode.Bilinear || mode == InterpolationMode.Bicubic || mode == InterpolationMode.NearestNeighbor || mode == InterpolationMode.HighQualityBilinear || mode == InterpolationMode.HighQualityBicubic;
		}

		/// <summary>
		/// Delegates to the shared `IR_ACCESS_CONSTANT` check, so both this class and the bitmap
		/// builders accept the same pixel formats.
		/// </summary>
		[return: MarshalAs(UnmanagedType.U1)]
		public static bool IsSupportedPixelFormat(PixelFormat pixelFormat)
		{
			return IR_ACCESS_CONSTANT.IsSupportedPixelFormat(pixelFormat);
		}

		/// <summary>
		/// Only Celsius, Fahrenheit and Kelvin pass. Any other value either throws
		/// `ArgumentException` or returns false, depending on `throwIfInvalid`.
		/// </summary>
		[return: MarshalAs(UnmanagedType.U1)]
		public static bool IsValidTU([MarshalAs(UnmanagedType.U1)] bool throwIfInvalid, Selmetra.Thermography.IRAccess.TemperatureUnit tu)
		{
			Selmetra.Thermography.IRAccess.TemperatureUnit temperatureUnit = tu;
			if (temperatureUnit == Selmetra.Thermography.IRAccess.TemperatureUnit.Celsius || temperatureUnit == Selmetra.Thermography.IRAccess.TemperatureUnit.Fahrenheit || temperatureUnit == Selmetra.Thermography.IRAccess.TemperatureUnit.Kelvin)
			{
				return true;
			}
			if (throwIfInvalid)
			{
				throw new ArgumentException("tu");
			}
			return false;
		}

		/// <summary>
		/// The double overload narrows to float before checking, so precision beyond float is lost
		/// before the range test.
		/// </summary>
		[return: MarshalAs(UnmanagedType.U1)]
		public bool IsValidBgTempC([MarshalAs(UnmanagedType.U1)] bool throwOnError, double bgTempC)
		{
			return this.IsValidBgTempC(throwOnError, (float)bgTempC);
		}

		/// <summary>
		/// The allowed range is the sensor's display range, queried with range -1 and checked by
		/// the base class.
		/// </summary>
		[return: MarshalAs(UnmanagedType.U1)]
		public bool IsValidBgTempC([MarshalAs(UnmanagedType.U1)] bool throwOnError, float bgTempC)
		{
			float minDisplayTempC = this._irSensor.GetHandle().GetMinDisplayTempC(-1);
			float maxDisplayTempC = this._irSensor.GetHandle().GetMaxDisplayTempC(-1);
			return base.IsValidBgTempC(throwOnError, bgTempC, minDisplayTempC, maxDisplayTempC);
		}

		/// <summary>
		/// The sensor reports Celsius, and the value is converted only when
		/// `GetTemperatureDataUnits` picks other units. For example, a -20 °C limit with Fahrenheit
		/// chosen comes back as -4.
		/// </summary>
		public float GetMinCalibratedTemp(int selectedRange, Selmetra.Thermography.IRAccess.TemperatureUnit desiredTempUnits)
		{
			IRSensor irsensor = this._irSensor.GetHandle();
			Selmetra.Thermography.IRAccess.TemperatureUnit temperatureDataUnits = this.GetTemperatureDataUnits(desiredTempUnits);
			float minCalibratedTempC = irsensor.GetMinCalibratedTempC(selectedRange);
			float result;
			if (temperatureDataUnits == Selmetra.Thermography.IRAccess.TemperatureUnit.Celsius)
			{
				result = minCalibratedTempC;
			}
			else
			{
				float convertedTemp = minCalibratedTempC;
				TempHelpers.ConvertTemp(ref convertedTemp, Selmetra.Thermography.IRAccess.TemperatureUnit.Celsius, temperatureDataUnits);
				result = convertedTemp;
			}
			return result;
		}

		public float GetMaxCalibratedTemp(int selectedRange, Selmetra.Thermography.IRAccess.TemperatureUnit desiredTempUnits)
		{
			IRSensor irsensor = this._irSensor.GetHandle();
			Selmetra.Thermography.IRAccess.TemperatureUnit temperatureDataUnits = this.GetTemperatureDataUnits(desiredTempUnits);
			float maxCalibratedTempC = irsensor.GetMaxCalibratedTempC(selectedRange);
			float result;
			if (temperatureDataUnits == Selmetra.Thermography.IRAccess.TemperatureUnit.Celsius)
			{
				result = maxCalibratedTempC;
			}
			else
			{
				float convertedTemp = maxCalibratedTempC;
				TempHelpers.ConvertTemp(ref convertedTemp, Selmetra.Thermography.IRAccess.TemperatureUnit.Celsius, temperatureDataUnits);
				result = convertedTemp;
			}
			return result;
		}

		/// <summary>
		/// Celsius shortcuts that go through the unit-aware methods above with Celsius requested.
		/// </summary>
		public float GetMinCalibratedTempC(int selectedRange)
		{
			return this.GetMinCalibratedTemp(selectedRange, Selmetra.Thermography.IRAccess.TemperatureUnit.Celsius);
		}

		public float GetMaxCalibratedTempC(int selectedRange)
		{
			return this.GetMaxCalibratedTemp(selectedRange, Selmetra.Thermography.IRAccess.TemperatureUnit.Celsius);
		}

		/// <summary>
		/// Range queries below pass `selectedRange` straight to the IR sensor handle without
		/// checking it.
		/// </summary>
		public CAL_RANGE_CLASSIFIER GetCalRangeClassifier(int selectedRange)
		{
			return this._irSensor.GetHandle().GetCalRangeClassifier(selectedRange);
		}

		public override float GetCalRangeMinTempC(int selectedRange)
		{
			return this._irSensor.GetHandle().GetCalRangeMinTempC(selectedRange);
		}

		public override float GetCalRangeMaxTempC(int selectedRange)
		{
			return this._irSensor.GetHandle().GetCalRangeMaxTempC(selectedRange);
		}

		public float GetMinDisplayTempC(int selectedRange)
		{
			return this._irSensor.GetHandle().GetMinDisplayTempC(selectedRange);
		}

		public float GetMaxDisplayTempC(int selectedRange)
		{
			return this._irSensor.GetHandle().GetMaxDisplayTempC(selectedRange);
		}

		/// <summary>
		/// Background-temperature limits default to the display range. They are virtual so derived
		/// types can narrow them.
		/// </summary>
		public virtual float GetBackgroundTemp_MinTempC(int selectedRange)
		{
			return this._irSensor.GetHandle().GetMinDisplayTempC(selectedRange);
		}

		public virtual float GetBackgroundTemp_MaxTempC(int selectedRange)
		{
			return this._irSensor.GetHandle().GetMaxDisplayTempC(selectedRange);
		}

		/// <summary>
		/// Movie objects report no embedded still control image. Embedded visible-light data comes
		/// only as a movie.
		/// </summary>
		[return: MarshalAs(UnmanagedType.U1)]
		public override bool ContainsEmbeddedControlImage()
		{
			return false;
		}

		/// <summary>
		/// The presence of the video segment is the single test for an embedded movie. PIP,
		/// blending, temperature alarms and the VL field of view all depend on it.
		/// </summary>
		[return: MarshalAs(UnmanagedType.U1)]
		public override bool ContainsEmbeddedControlMovie()
		{
			return this._videoSegment.GetHandle() != null;
		}

		/// <summary>
		/// Passing false only looks up an existing thumbnail. When none is stored the result is
		/// null.
		/// </summary>
		public virtual Bitmap GetThumbnailSourceControlImage()
		{
			IThumbnailImageData tideviceSideThumbnailDataSourceControlImage = IIRDataServices.GetTIDeviceSideThumbnailDataSourceControlImage(this._loader.GetLoader(), false);
			Bitmap result;
			if (null != tideviceSideThumbnailDataSourceControlImage)
			{
				result = tideviceSideThumbnailDataSourceControlImage.GetThumbnailImage();
			}
			else
			{
				result = null;
			}
			return result;
		}

		/// <summary>
		/// Tries the existing thumbnail block first, and only when it is absent asks again with
		/// creation enabled. If creation also yields null, the bitmap is silently dropped.
		/// </summary>
		public virtual void SetThumbnailSourceControlImage(Bitmap value)
		{
			IThumbnailImageData tideviceSideThumbnailDataSourceControlImage = IIRDataServices.GetTIDeviceSideThumbnailDataSourceControlImage(this._loader.GetLoader(), false);
			if (null != tideviceSideThumbnailDataSourceControlImage)
			{
				tideviceSideThumbnailDataSourceControlImage.SetThumbnailImage(value);
			}
			else
			{
				tideviceSideThumbnailDataSourceControlImage = IIRDataServices.GetTIDeviceSideThumbnailDataSourceControlImage(this._loader.GetLoader(), true);
				if (null != tideviceSideThumbnailDataSourceControlImage)
				{
					tideviceSideThumbnailDataSourceControlImage.SetThumbnailImage(value);
				}
			}
		}

		/// <summary>
		/// Tests bit 0 of `_openFlags`: the result is true when that bit is clear. For example,
		/// flags 0 or 2 give true, while 1 or 3 give false.
		/// </summary>
		[return: MarshalAs(UnmanagedType.U1)]
		public bool IsFusionLevelConstrained()
		{
			return (~this._openFlags & 1U) != 0U;
		}

		/// <summary>
		/// Each PIP and FS query requires the embedded movie first and then asks the
		/// camera-specific hook. The default PIP-supported hook repeats the movie check, and the
		/// default required hooks return false.
		/// </summary>
		[return: MarshalAs(UnmanagedType.U1)]
		public bool IsPIPModeSupported()
		{
			return this.ContainsEmbeddedControlMovie() && this.IsPIPModeSupported_CameraSpecific();
		}

		[return: MarshalAs(UnmanagedType.U1)]
		public bool IsPIPModeRequired()
		{
			return this.ContainsEmbeddedControlMovie() && this.IsPIPModeRequired_CameraSpecific();
		}

		[return: MarshalAs(UnmanagedType.U1)]
		public bool IsFSModeRequired()
		{
			return this.ContainsEmbeddedControlMovie() && this.IsFSModeRequired_CameraSpecific();
		}

		[return: MarshalAs(UnmanagedType.U1)]
		protected virtual bool IsPIPModeSupported_CameraSpecific()
		{
			return this.ContainsEmbeddedControlMovie();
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
		/// Invalid units throw through `IsValidTU(true, …)`. A request equal to the current units
		/// causes no write.
		/// </summary>
		public override Selmetra.Thermography.IRAccess.TemperatureUnit GetDefaultTempUnits()
		{
			return this.GetDefaultTempUnits_ImageTypeSpecific();
		}

		public override void SetDefaultTempUnits(Selmetra.Thermography.IRAccess.TemperatureUnit desiredTempUnits)
		{
			bool isNoOp = !IRMovieObjectBase.IsValidTU(true, desiredTempUnits) || desiredTempUnits == this.GetDefaultTempUnits();
			if (!isNoOp)
			{
				this.SetDefaultTempUnits_ImageTypeSpecific(desiredTempUnits);
			}
		}

		/// <summary>
		/// Returns false whenever PIP is unsupported, whatever the image-type hook has stored.
		/// </summary>
		[return: MarshalAs(UnmanagedType.U1)]
		public virtual bool GetPIPMode()
		{
			return this.IsPIPModeSupported() && this.GetPIPMode_ImageTypeSpecific();
		}

		/// <summary>
		/// Nothing happens when PIP is unsupported. `adjustPIPModeOnFile` decides only whether the
		/// stored mode is written. When the inner conditions pass, the coordinates mapper's mode is
		/// updated either way.
		/// </summary>
		public virtual void SetPIPMode([MarshalAs(UnmanagedType.U1)] bool pipModeOn, [MarshalAs(UnmanagedType.U1)] bool adjustPIPModeOnFile)
		{
			if (this.IsPIPModeSupported())
			{
				if (!this.IsPIPModeRequired() || pipModeOn)
				{
					if (this.IsFSModeRequired() || !pipModeOn)
					{
						if (adjustPIPModeOnFile)
						{
							this.SetPIPMode_ImageTypeSpecific(pipModeOn);
						}
						this.GetCoordinatesMapper().SetPIPMode(pipModeOn);
					}
				}
			}
		}

		/// <summary>
		/// Alarm support defaults to having an embedded movie. `CreateTemperatureAlarmSettings`
		/// uses this as its gate.
		/// </summary>
		[return: MarshalAs(UnmanagedType.U1)]
		public virtual bool IsTemperatureAlarmsSupported()
		{
			return this.ContainsEmbeddedControlMovie();
		}

		/// <summary>
		/// Returns 255 when blending adjustment is unsupported, and the setter then does nothing.
		/// Otherwise both go through the lazily created blending-level control.
		/// </summary>
		public virtual int GetBlendingLevel()
		{
			return this.IsBlendingLevelAdjustmentSupported() ? this.GetBlendingLevelControl().GetBlendingLevel() : 255;
		}

		public virtual void SetBlendingLevel(int blendingLevel)
		{
			if (this.IsBlendingLevelAdjustmentSupported())
			{
				this.GetBlendingLevelControl().SetBlendingLevel(blendingLevel);
			}
		}

		/// <summary>
		/// The transmission coefficient lives on the IR sensor. The setter returns the value read
		/// back, so any adjustment the sensor makes is what the caller sees.
		/// </summary>
		public float GetTransmissionCorrectionCoefficient()
		{
			return this._irSensor.GetHandle().GetTransmissionCorrectionCoeff();
		}

		public float SetTransmissionCorrectionCoefficient(float transmissionCorrectionCoeff)
		{
			IRSensor irsensor = this._irSensor.GetHandle();
			irsensor.SetTransmissionCorrectionCoeff(transmissionCorrectionCoeff);
			return irsensor.GetTransmissionCorrectionCoeff();
		}

		public virtual double GetTemperatureValueUnderDifferentAssumptions(double temperatureC, double origEmiss, double origBGTemp, double origTransmission, double newEmiss, double newBGTemp, double newTransmission)
		{
			return -274.15;
		}

		/// <summary>
		/// Native results come back through a ref float initialized to 0 and are widened to double.
		/// The reverse conversion below follows the same pattern.
		/// </summary>
		public double ConvertSensorValue2TempC(int frameIndex, float sensorValue, float em, float bgTempC, float transmissionCoeff)
		{
			float tempC = 0f;
			this._irSensor.GetHandle().ConvertSensorValue2TempC(0, sensorValue, em, bgTempC, transmissionCoeff, ref tempC);
			return (double)tempC;
		}

		public double ConvertTempC2SensorValue(int frameIndex, float tempC, float em, float bgTempC, float transmissionCoeff)
		{
			float sensorValue = 0f;
			this._irSensor.GetHandle().ConvertTempC2SensorValue(0, tempC, em, bgTempC, transmissionCoeff, ref sensorValue);
			return (double)sensorValue;
		}

		public override float GetEmissivity()
		{
			return this.GetEmissivity_ImageTypeSpecific();
		}

		/// <summary>
		/// The value is normalized first, with throwing enabled, and the image-type setter runs
		/// only when it differs from the current emissivity. The returned value is the normalized
		/// one, or the one read back after the write.
		/// </summary>
		public override float SetEmissivity(float newEmissivity)
		{
			float normalizedEmissivityValue = this.GetNormalizedEmissivityValue(true, newEmissivity);
			if (this.GetEmissivity() != normalizedEmissivityValue)
			{
				normalizedEmissivityValue = this.SetEmissivity_ImageTypeSpecific(normalizedEmissivityValue);
			}
			return normalizedEmissivityValue;
		}

		/// <summary>
		/// The background temperature is stored in Celsius and converted only when
		/// `GetTemperatureDataUnits` picks other units.
		/// </summary>
		public override float GetBackgroundTemp(Selmetra.Thermography.IRAccess.TemperatureUnit desiredTempUnits)
		{
			Selmetra.Thermography.IRAccess.TemperatureUnit temperatureDataUnits = this.GetTemperatureDataUnits(desiredTempUnits);
			float result;
			if (temperatureDataUnits != Selmetra.Thermography.IRAccess.TemperatureUnit.Celsius)
			{
				float backgroundTempC_ImageTypeSpecific = this.GetBackgroundTempC_ImageTypeSpecific();
				TempHelpers.ConvertTemp(ref backgroundTempC_ImageTypeSpecific, Selmetra.Thermography.IRAccess.TemperatureUnit.Celsius, temperatureDataUnits);
				result = backgroundTempC_ImageTypeSpecific;
			}
			else
			{
				result = this.GetBackgroundTempC_ImageTypeSpecific();
			}
			return result;
		}

		/// <summary>
		/// Validates in the caller's units, converts to Celsius, and writes only when the value
		/// lies within the display range and differs from the current one. Either way the current
		/// value is returned in the caller's units. For example, 77 °F becomes 25 °C; if the
		/// current value is 20 °C and 25 is in range, 25 is written and 77 comes back.
		/// </summary>
		public override float SetBackgroundTemp(float newBgTemp, Selmetra.Thermography.IRAccess.TemperatureUnit newBgTempUnits)
		{
			Selmetra.Thermography.IRAccess.TemperatureUnit temperatureDataUnits = this.GetTemperatureDataUnits(newBgTempUnits);
			float result;
			// 0 is returned only when `IsValidTemp` reports false rather than throwing.
			if (!TempHelpers.IsValidTemp(true, newBgTemp, temperatureDataUnits))
			{
				result = 0f;
			}
			else
			{
				float newBgTempC = newBgTemp;
				TempHelpers.ConvertTemp(ref newBgTempC, temperatureDataUnits, Selmetra.Thermography.IRAccess.TemperatureUnit.Celsius);
				float currentBgTempC = this.GetBackgroundTempC();
				// An out-of-range request is not an error here. The existing value is kept and
				// returned converted.
				if (this.IsValidBgTempC(false, newBgTempC) && currentBgTempC != newBgTempC)
				{
					currentBgTempC = this.SetBackgroundTempC_ImageTypeSpecific(newBgTempC);
				}
				if (temperatureDataUnits != Selmetra.Thermography.IRAccess.TemperatureUnit.Celsius)
				{
					float convertedTemp = currentBgTempC;
					TempHelpers.ConvertTemp(ref convertedTemp, Selmetra.Thermography.IRAccess.TemperatureUnit.Celsius, temperatureDataUnits);
					currentBgTempC = convertedTemp;
				}
				result = currentBgTempC;
			}
			return result;
		}

		public override float GetBackgroundTempC()
		{
			return this.GetBackgroundTemp(Selmetra.Thermography.IRAccess.TemperatureUnit.Celsius);
		}

		/// <summary>
		/// Any non-positive capture time from the image-type hook is turned into an
		/// `ApplicationException`, so callers always receive a positive value.
		/// </summary>
		public override long GetCaptureDateTimeInWindowsFormat()
		{
			long captureDateTimeInWindowsFormat_ImageTypeSpecific = this.GetCaptureDateTimeInWindowsFormat_ImageTypeSpecific();
			if (captureDateTimeInWindowsFormat_ImageTypeSpecific <= 0L)
			{
				throw new ApplicationException("captureDateTime");
			}
			return captureDateTimeInWindowsFormat_ImageTypeSpecific;
		}

		/// <summary>
		/// Negative offsets from the sensor raise `ApplicationException`. Valid offsets are 0 or
		/// more milliseconds.
		/// </summary>
		public virtual int GetMovieTimeOffsetInMilliseconds(int frameIndex)
		{
			int movieTimeOffsetInMilliseconds = this._irSensor.GetHandle().GetMovieTimeOffsetInMilliseconds(frameIndex);
			if (movieTimeOffsetInMilliseconds < 0)
			{
				throw new ApplicationException("captureOffset");
			}
			return movieTimeOffsetInMilliseconds;
		}

		public override long GetCalibrationDate()
		{
			return this._cameraInfo.op_MemberSelection().GetCalibrationDateInWindowsFormat();
		}

		public override string GetTIDeviceModelName()
		{
			return this.GetTIDeviceModelName_ImageTypeSpecific();
		}

		public override string GetTIDeviceSerialNumber()
		{
			return this.GetTIDeviceSerialNumber_ImageTypeSpecific();
		}

		/// <summary>
		/// Both encoded versions are returned exactly as camera info reports them, with no
		/// decoding.
		/// </summary>
		public uint GetEncodedTIDeviceSoftwareVersion()
		{
			return this._cameraInfo.op_MemberSelection().GetOCAVersion();
		}

		public uint GetEncodedTIDeviceFirmwareVersion()
		{
			return this._cameraInfo.op_MemberSelection().GetDSPVersion();
		}

		/// <summary>
		/// Converts the encoded calibration date to .NET ticks for year, month and day only. The
		/// decoded time part is dropped, and any failure yields -1.
		/// </summary>
		public override long GetTIDeviceCalibrationDateInWindowsFormat()
		{
			// The unsigned value is reinterpreted as signed, so an encoding with the top bit set
			// counts as negative and returns -1.
			long encodedDate = (long)this._cameraInfo.op_MemberSelection().GetEncodedCalibrationDate64();
			long result;
			if (encodedDate < 0L)
			{
				result = -1L;
			}
			else
			{
				ushort year = 0;
				byte mon = 0;
				byte day = 0;
				uint ms = 0U;
				if (!Module1.DecodeTimeStamp(encodedDate, ref year, ref mon, ref day, ref ms))
				{
					// Keeps this object and its handles alive until the native decode has finished
					// on both paths.
					GC.KeepAlive(this);
					result = -1L;
				}
				else
				{
					long ticks = Module1.DateToTicks(year, mon, day, 0U);
					GC.KeepAlive(this);
					result = ticks;
				}
			}
			return result;
		}

		public int GetTIDeviceCalibrationRun()
		{
			return this.GetTIDeviceCalibrationRun_ImageTypeSpecific();
		}

		/// <summary>
		/// Lens getters below only forward to their image-type or add-on hooks.
		/// </summary>
		public override IRLENS_TYPE GetIRLensType()
		{
			return this.GetIRLensType_ImageTypeSpecific();
		}

		public override string GetIRLensDescription()
		{
			return this.GetIRLensDescription_ImageTypeSpecific();
		}

		public override string GetIRLensSerialNumber()
		{
			return this.GetIRLensSerialNumber_ImageTypeSpecific();
		}

		public IRLENS_TYPE GetAddOnIRLensType()
		{
			return this.GetAddOnIRLensType_ImageTypeSpecific();
		}

		public string GetAddOnIRLensDescription()
		{
			return this.GetAddOnIRLensDescription_ImageTypeSpecific();
		}

		public string GetAddOnIRLensSerialNumber()
		{
			return this.GetAddOnIRLensSerialNumber_ImageTypeSpecific();
		}

		/// <summary>
		/// Hot and cold point locations come back as zero-size rectangles at the sensor pixel where
		/// the extreme was found.
		/// </summary>
		public override Rectangle GetColdPointIRSensorLocation(int frameIndex)
		{
			Point minTempLocation = this._irSensor.GetHandle().GetMinTempLocation(frameIndex);
			return new Rectangle(minTempLocation.X, minTempLocation.Y, 0, 0);
		}

		/// <summary>
		/// The sensor fills the temperature through a ref. It stays 0 if the sensor writes nothing.
		/// </summary>
		public override float GetColdPointTempC(int frameIndex)
		{
			float result = 0f;
			this._irSensor.GetHandle().GetMinTempC(frameIndex, ref result);
			return result;
		}

		public override Rectangle GetHotPointIRSensorLocation(int frameIndex)
		{
			Point maxTempLocation = this._irSensor.GetHandle().GetMaxTempLocation(frameIndex);
			return new Rectangle(maxTempLocation.X, maxTempLocation.Y, 0, 0);
		}

		public override float GetHotPointTempC(int frameIndex)
		{
			float result = 0f;
			this._irSensor.GetHandle().GetMaxTempC(frameIndex, ref result);
			return result;
		}

		/// <summary>
		/// Center temperature is the mean of the sensor area returned by
		/// `GetCenterPointIRSensorLocation`, computed by the temperature-map call. Any error from
		/// that call yields 0 instead of an exception.
		/// </summary>
		public override float GetCenterPointTempC(int frameIndex)
		{
			double average = 0.0;
			int err = 0;
			double stdDev = 0.0;
			int minTempArrayIndex = 0;
			int maxTempArrayIndex = 0;
			Rectangle centerPointIRSensorLocation = this.GetCenterPointIRSensorLocation();
			// The sensor rectangle is passed by reference, and the native call fills average with the
			// mean over it. The memory block is freed by the using whatever the outcome.
			using (MemoryBlockHandle memoryBlockHandle = new MemoryBlockHandle(this._irSensor.GetHandle().GetTempMap(frameIndex, false, false, Selmetra.Thermography.IRAccess.TemperatureUnit.Celsius, ref centerPointIRSensorLocation, ref err, ref average, ref stdDev, ref minTempArrayIndex, ref maxTempArrayIndex)))
			{
				if (err != 0)
				{
					return 0f;
				}
				return (float)average;
			}
		}

		/// <summary>
		/// Same temperature-map call as for the center point but without a rectangle argument, so
		/// the average is taken over the data that overload covers. Any error also yields 0.
		/// </summary>
		public override float GetAvgTempC(int frameIndex)
		{
			double average = 0.0;
			int err = 0;
			double stdDev = 0.0;
			int minTempArrayIndex = 0;
			int maxTempArrayIndex = 0;
			using (MemoryBlockHandle memoryBlockHandle = new MemoryBlockHandle(this._irSensor.GetHandle().GetTempMap(frameIndex, false, false, Selmetra.Thermography.IRAccess.TemperatureUnit.Celsius, ref err, ref average, ref stdDev, ref minTempArrayIndex, ref maxTempArrayIndex)))
			{
				if (err != 0)
				{
					return 0f;
				}
				return (float)average;
			}
		}

		/// <summary>
		/// Autoscale starts from the frame's cold and hot point temperatures, widens them around
		/// their midpoint to at least the minimum span, and fits them inside the combined
		/// calibrated and display limits. Optionally it stores the result as the palette scale,
		/// then converts it to the requested units. Every failure throws `ApplicationException`.
		/// </summary>
		public virtual void GetAutoscaleTemperatureRange(int frameIndex, Selmetra.Thermography.IRAccess.TemperatureUnit desiredTempUnits, [MarshalAs(UnmanagedType.U1)] bool setMinAndMax, float minSpanC, ref float rangeMin, ref float rangeMax)
		{
			float minDisplayTempC = this._irSensor.GetHandle().GetMinDisplayTempC(-1);
			float minCalibratedTemp = this.GetMinCalibratedTemp(-1, Selmetra.Thermography.IRAccess.TemperatureUnit.Celsius);
			// The lower limit is the lower of the calibrated and display minimums, and the upper
			// limit below is the higher of the two maximums, so the fit uses the wider of both
			// ranges.
			float lowerLimitC = Math.Min(minCalibratedTemp, minDisplayTempC);
			float maxDisplayTempC = this._irSensor.GetHandle().GetMaxDisplayTempC(-1);
			float maxCalibratedTemp = this.GetMaxCalibratedTemp(-1, Selmetra.Thermography.IRAccess.TemperatureUnit.Celsius);
			float upperLimitC = Math.Max(maxCalibratedTemp, maxDisplayTempC);
			float minSpan;
			// A NaN or infinite `minSpanC` means "use the palette's own minimum autoscale span".
			if (float.IsNaN(minSpanC) || float.IsInfinity(minSpanC))
			{
				minSpan = this._paletteSettings.op_MemberSelection().GetIRPaletteData().ReadMinPaletteSpanCForAutoScaleMode();
			}
			else
			{
				minSpan = minSpanC;
			}
			// `rangeMin` and `rangeMax` are assigned before the span check, so the caller's refs
			// are already changed if the check below throws.
			rangeMin = this.GetColdPointTempC(frameIndex);
			float hotPointTempC = this.GetHotPointTempC(frameIndex);
			rangeMax = hotPointTempC;
			// Spans under 0.1 °C are rejected, whether they came from the caller or from the
			// palette.
			if ((double)minSpan < 0.1)
			{
				throw new ApplicationException("");
			}
			double span = (double)rangeMax - (double)rangeMin;
			// Example: cold 20, hot 21, minimum span 5. The span of 1 is below 5, the midpoint is
			// 20.5, and the range becomes 18 to 23.
			if (span < (double)minSpan)
			{
				float halfMinSpan = minSpan * 0.5f;
				float midpoint = (float)((double)rangeMin + span * 0.5);
				rangeMin = (float)((double)midpoint - (double)halfMinSpan);
				rangeMax = (float)((double)midpoint + (double)halfMinSpan);
			}
			// `FitRangeWithin` may move the range to lie within the limits. A nonzero return means
			// it could not, and this throws.
			if (Module1.FitRangeWithin(minSpan, 0.001f, lowerLimitC, upperLimitC, ref rangeMin, ref rangeMax) != 0)
			{
				throw new ApplicationException("");
			}
			if (setMinAndMax)
			{
				// The scale is stored in Celsius, before any unit conversion, so the palette never
				// holds Fahrenheit or Kelvin values.
				if (this._paletteSettings.op_MemberSelection().SetScaleMin(rangeMin) != 0 || this._paletteSettings.op_MemberSelection().SetScaleMax(rangeMax) != 0)
				{
					throw new ApplicationException("");
				}
			}
			if (desiredTempUnits != Selmetra.Thermography.IRAccess.TemperatureUnit.Celsius)
			{
				float convertedMin = rangeMin;
				TempHelpers.ConvertTemp(ref convertedMin, Selmetra.Thermography.IRAccess.TemperatureUnit.Celsius, desiredTempUnits);
				rangeMin = convertedMin;
				float convertedMax = rangeMax;
				TempHelpers.ConvertTemp(ref convertedMax, Selmetra.Thermography.IRAccess.TemperatureUnit.Celsius, desiredTempUnits);
				rangeMax = convertedMax;
			}
			GC.KeepAlive(this);
		}

		/// <summary>
		/// Convenience overload that always uses frame 0.
		/// </summary>
		public virtual void GetAutoscaleTemperatureRange(Selmetra.Thermography.IRAccess.TemperatureUnit desiredTempUnits, [MarshalAs(UnmanagedType.U1)] bool setMinAndMax, float minSpanC, ref float rangeMin, ref float rangeMax)
		{
			this.GetAutoscaleTemperatureRange(0, desiredTempUnits, setMinAndMax, minSpanC, ref rangeMin, ref rangeMax);
		}

		/// <summary>
		/// Bitmap size and IR area come from the coordinates mapper, so they follow the current
		/// zoom and PIP mode.
		/// </summary>
		public override Size GetIRBitmapSize()
		{
			return this.GetCoordinatesMapper().GetZoomAdjustedBitmapSize();
		}

		public override Rectangle GetIRBitmapRect()
		{
			Size irbitmapSize = this.GetIRBitmapSize();
			Point location = new Point(0, 0);
			return new Rectangle(location, irbitmapSize);
		}

		public override Rectangle GetIRAreaRect()
		{
			return this.GetCoordinatesMapper().GetIRAreaLocationOnBitmap();
		}

		public override Size GetTIDeviceIRSensorSize()
		{
			return this._irSensor.GetHandle().GetSize();
		}

		/// <summary>
		/// With an embedded movie, the VL sensor size is the movie's frame size. Without one it is
		/// 0×0.
		/// </summary>
		public Size GetTIDeviceVLSensorSize()
		{
			Size result;
			if (!this.ContainsEmbeddedControlMovie())
			{
				result = new Size(0, 0);
			}
			else
			{
				result = this.GetControlImageSize();
			}
			return result;
		}

		public Rectangle GetIRSensorRect()
		{
			return this._irSensor.GetHandle().GetSensorRect();
		}

		/// <summary>
		/// Plain IR bitmap: no PIP-size override and an alpha of -1, with validation done in
		/// `BuildIRBitmapInternal`.
		/// </summary>
		public Bitmap GetIRBitmap(int frameIndex, [MarshalAs(UnmanagedType.U1)] bool getPIPScaledData, int requiredWidth, int requiredHeight, PixelFormat requiredPixelFormat, InterpolationMode requiredInterpolation)
		{
			return this.BuildIRBitmapInternal(frameIndex, getPIPScaledData, requiredWidth, requiredHeight, false, -1, requiredPixelFormat, requiredInterpolation);
		}

		/// <summary>
		/// Builds either a plain IR bitmap or a fused IR/VL bitmap, depending on
		/// `IsBlendingRequired`, and then optionally rotates it. Width or height of 0 or less means
		/// "use the current IR bitmap size".
		/// </summary>
		public Bitmap GetIRBitmapForFusion(int frameIndex, [MarshalAs(UnmanagedType.U1)] bool includeVLImage, int requiredWidth, int requiredHeight, int requiredBlendingLevel, [MarshalAs(UnmanagedType.U1)] bool requiredPIP, PixelFormat requiredPixFormat, InterpolationMode requiredIRInterpolation, InterpolationMode requiredVLInterpolation, float rotationAngle)
		{
			// Clamps the blending level into 0…255. For example, -5 becomes 0, 300 becomes 255,
			// and 128 is unchanged.
			int blendingLevel = (requiredBlendingLevel >= 0) ? ((requiredBlendingLevel > (int)byte.MaxValue) ? ((int)byte.MaxValue) : requiredBlendingLevel) : 0;
			Size irbitmapSize = this.GetIRBitmapSize();
			// PIP is used only when it is both supported and requested, so requesting PIP on a
			// file without a movie silently falls back to no PIP.
			bool pipmodeSupported = this.IsPIPModeSupported();
			bool usePIP = pipmodeSupported;
			if (usePIP)
			{
				usePIP = requiredPIP;
			}
			bool pipMode = usePIP;
			int bmpWidth = requiredWidth;
			int bmpHeight = requiredHeight;
			if (requiredWidth <= 0)
			{
				bmpWidth = irbitmapSize.Width;
			}
			if (requiredHeight <= 0)
			{
				bmpHeight = irbitmapSize.Height;
			}
			// All four checks run before any bitmap work, and each throws `ArgumentException`
			// naming the bad argument.
			if (!Selmetra.Thermography.IRAccess.IR_ACCESS_CONSTANT.IsValidBitmapSize(bmpWidth, bmpHeight))
			{
				throw new ArgumentException("requiredWidth/requiredHeight");
			}
			if (!Selmetra.Thermography.IRAccess.IR_ACCESS_CONSTANT.IsSupportedPixelFormat(requiredPixFormat))
			{
				throw new ArgumentException("requiredPixFormat");
			}
			if (!IRMovieObjectBase.IsSupportedIRInterpolationMode(requiredIRInterpolation))
			{
				throw new ArgumentException("requiredIRInterpolation");
			}
			if (!IRMovieObjectBase.IsSupportedVLInterpolationMode(requiredVLInterpolation))
			{
				throw new ArgumentException("requiredVLInterpolation");
			}
			Bitmap result;
			// The non-blended path ignores `includeVLImage` and the VL interpolation, and never
			// uses PIP-scaled data.
			if (!this.IsBlendingRequired(blendingLevel, pipMode))
			{
				result = this.BuildIRBitmapInternal(frameIndex, false, bmpWidth, bmpHeight, false, -1, requiredPixFormat, requiredIRInterpolation);
			}
			else
			{
				int err = 0;
				IRSensor irsensor = this._irSensor.GetHandle();
				// A fresh generator pair is built on each call from the current handles. Nothing
				// is cached between calls.
				IRBitmapGenerator irbitmapGenerator = IRBitmapGenerator.Init(this._tcMapper.GetHandle(), irsensor);
				IThumbnailImageData thumbnailImageData = null;
				// Without `includeVLImage`, no thumbnail is passed to the fused generator.
				if (includeVLImage)
				{
					thumbnailImageData = IIRDataServices.GetTIDeviceSideThumbnailDataSourceControlImage(this._loader.GetLoader(), false);
				}
				FusedIRBitmapGenerator fusedIRBitmapGenerator = FusedIRBitmapGenerator.Init(irbitmapGenerator, this._videoSegment.GetHandle(), this._frameMapSegment.GetHandle(), thumbnailImageData);
				// Current emissivity, background temperature and transmission are read at call
				// time, so the bitmap reflects settings changed just before.
				result = fusedIRBitmapGenerator.GenerateIRBitmapForFusion(frameIndex, pipMode, this.GetEmissivity(), this.GetBackgroundTempC(), this.GetTransmissionCorrectionCoefficient(), -1, -1, -1, blendingLevel, bmpWidth, bmpHeight, 0, 0, requiredPixFormat, requiredIRInterpolation, requiredVLInterpolation, ref err);
			}
			// A NaN angle compares unequal to 0, so it still goes through RotateImageDirect. That is the
			// path the overload without an angle takes.
			if (0.0 != (double)rotationAngle)
			{
				result = IRMovieObjectBase.RotateImageDirect(result, rotationAngle);
			}
			return result;
		}

		/// <summary>
		/// Blending is needed when adjustment is supported or PIP is on, and in addition the level
		/// is positive, PIP is on, or temperature alarms exist and are enabled. For example, with
		/// adjustment supported, level 0, no PIP and alarms disabled, the result is false.
		/// </summary>
		[return: MarshalAs(UnmanagedType.U1)]
		protected bool IsBlendingRequired(int blendingLevel, [MarshalAs(UnmanagedType.U1)] bool pipMode)
		{
			bool result = false;
			if (this.IsBlendingLevelAdjustmentSupported() || pipMode)
			{
				if (blendingLevel > 0 || pipMode)
				{
					result = true;
				}
				else
				{
					if (this._colorAlarmSettings.GetHandle() != null && this._colorAlarmSettings.op_MemberSelection().IsEnabled())
					{
						result = true;
					}
				}
			}
			return result;
		}

		/// <summary>
		/// Fused bitmaps always ask for the VL image. This overload passes NaN as the angle.
		/// </summary>
		public Bitmap GetFusedBitmap(int frameIndex, int requiredWidth, int requiredHeight, int requiredBlendingLevel, [MarshalAs(UnmanagedType.U1)] bool requiredPIP, PixelFormat requiredPixFormat, InterpolationMode requiredIRInterpolation, InterpolationMode requiredVLInterpolation)
		{
			return this.GetIRBitmapForFusion(frameIndex, true, requiredWidth, requiredHeight, requiredBlendingLevel, requiredPIP, requiredPixFormat, requiredIRInterpolation, requiredVLInterpolation, float.NaN);
		}

		public Bitmap GetFusedBitmap(int frameIndex, int requiredWidth, int requiredHeight, int requiredBlendingLevel, [MarshalAs(UnmanagedType.U1)] bool requiredPIP, PixelFormat requiredPixFormat, InterpolationMode requiredIRInterpolation, InterpolationMode requiredVLInterpolation, float rotationAngle)
		{
			return this.GetIRBitmapForFusion(frameIndex, true, requiredWidth, requiredHeight, requiredBlendingLevel, requiredPIP, requiredPixFormat, requiredIRInterpolation, requiredVLInterpolation, rotationAngle);
		}

		/// <summary>
		/// Reads the stored thumbnail without creating one and rotates it. When no thumbnail is
		/// stored, the result is null.
		/// </summary>
		public Bitmap GetThumbnail(float rotationAngle)
		{
			Bitmap result;
			using (BitmapHandle bitmapHandle = new BitmapHandle())
			{
				IThumbnailImageData tideviceSideThumbnailData = IIRDataServices.GetTIDeviceSideThumbnailData(this._loader.GetLoader(), false);
				if (null != tideviceSideThumbnailData)
				{
					// An absent thumbnail leaves the handle empty, so null is passed to
					// RotateImageDirect.
					bitmapHandle.reset(tideviceSideThumbnailData.GetThumbnailImage());
				}
				// `release` takes the bitmap out of the handle, so the using block's dispose does
				// not free the bitmap being returned.
				result = IRMovieObjectBase.RotateImageDirect(bitmapHandle.release(), rotationAngle);
			}
			return result;
		}

		/// <summary>
		/// Movie objects return no control-image bitmap from this base method.
		/// </summary>
		public Bitmap GetControlImageBitmap(int frameIndex, int requiredWidth, int requiredHeight, PixelFormat requiredPixelFormat, InterpolationMode requiredInterpolation)
		{
			return null;
		}

		/// <summary>
		/// `fileType` is reset to `InvalidImage` before anything else, so it never keeps a stale
		/// value after a failure. A null or empty name sets `err` to 87 and returns null without
		/// touching the file system.
		/// </summary>
		public static IRMovieObjectBase LoadFromFile(string fileName, uint openFlags, ref ImageTypes fileType, ref int err)
		{
			fileType = ImageTypes.InvalidImage;
			IRMovieObjectBase result;
			if (fileName == null || fileName.Length == 0)
			{
				err = 87;
				result = null;
			}
			else
			{
				// `LoadIS2` reports problems through `err`. A null loader then gives a null
				// result, with `err` left as the loader set it.
				using (LoaderHandle loaderHandle = new LoaderHandle(IS2Loader.LoadIS2(fileName, openFlags, ref err)))
				{
					if (loaderHandle.GetLoader() == null)
					{
						result = null;
					}
					else
					{
						// `LoadFromIS2Loader` receives a separate handle built from the local one.
						// The local handle is disposed when the using block ends, whatever the
						// outcome.
						result = IRMovieObjectBase.LoadFromIS2Loader(new LoaderHandle(loaderHandle), openFlags, ref fileType, ref err);
					}
				}
			}
			return result;
		}

		/// <summary>
		/// This method takes over the caller's handle. It is disposed in the finally block even if
		/// loading throws, so the caller must not use `loader` afterwards.
		/// </summary>
		public static IRMovieObjectBase LoadFromRAM(LoaderHandle loader, uint openFlags, ref ImageTypes fileType, ref int err)
		{
			IRMovieObjectBase result;
			try
			{
				result = IRMovieObjectBase.LoadFromIS2Loader(new LoaderHandle(loader), openFlags, ref fileType, ref err);
			}
			finally
			{
				if (loader != null)
				{
					loader.Dispose();
				}
			}
			return result;
		}

		/// <summary>
		/// Base defaults for save preparation, movie blob, overlays, frame map, frame rate and file
		/// type do nothing or report empty values: null, 0, `NONE`, and dimensions of -1×-1.
		/// </summary>
		public virtual void PrepareForSave([MarshalAs(UnmanagedType.U1)] bool persistingToDisk)
		{
		}

		public virtual byte[] GetMovieBlob(ref Size nativeMovieDimensions)
		{
			nativeMovieDimensions = new Size(-1, -1);
			return null;
		}

		[return: MarshalAs(UnmanagedType.U1)]
		public virtual bool GetOverlays(int frameIndex, OverlayFrameChoice frameChoice, Rectangle displayRect, ref IImageFrame[] frameArray, Selmetra.Thermography.IRAccess.TemperatureUnit units)
		{
			return false;
		}

		public virtual IImageFrame[] GetOverlays(int frameIndex, OverlayFrameChoice frameChoice, Rectangle displayRect, Selmetra.Thermography.IRAccess.TemperatureUnit units)
		{
			return null;
		}

		public virtual FrameMapEntry[] GetFrameMap()
		{
			return null;
		}

		public virtual int GetFramesPerSecond()
		{
			return 0;
		}

		public virtual FILE_TYPE GetFileType()
		{
			return FILE_TYPE.NONE;
		}

		/// <summary>
		/// Width and height come from the video segment's data fields. Without a movie the size is
		/// 0×0.
		/// </summary>
		public override Size GetControlImageSize()
		{
			Size result;
			if (!this.ContainsEmbeddedControlMovie())
			{
				result = new Size(0, 0);
			}
			else
			{
				result = new Size((int)this._videoSegment.op_MemberSelection().ReadDataWidthField(), (int)this._videoSegment.op_MemberSelection().ReadDataHeightField());
			}
			return result;
		}

		/// <summary>
		/// With `expandedData` and a movie, the result is a rectangle at the origin sized to the
		/// PIP area derived from the sensor size. Otherwise it is the sensor rectangle itself.
		/// </summary>
		public virtual Rectangle GetSensorPixelsRect([MarshalAs(UnmanagedType.U1)] bool expandedData)
		{
			IRSensor irsensor = this._irSensor.GetHandle();
			Rectangle rectangle = default(Rectangle);
			if (expandedData && null != this._videoSegment.GetHandle())
			{
				Size size = irsensor.GetSize();
				Size size2 = this._videoSegment.op_MemberSelection().GetPIPAreaSize(size);
				rectangle = new Rectangle(0, 0, size2.Width, size2.Height);
			}
			else
			{
				rectangle = irsensor.GetSensorRect();
			}
			return rectangle;
		}

		/// <summary>
		/// Positive sizes are raised to at least 16×12 and capped at 3200×2400. If either side is 0
		/// or less, both become -1. For example, (10, 3000) becomes (16, 2400), and (0, 500)
		/// becomes (-1, -1).
		/// </summary>
		protected static void NormalizeBitmapWidthAndHeight(ref int width, ref int height)
		{
			if (width > 0 && width < 16)
			{
				width = 16;
			}
			if (height > 0 && height < 12)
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
			if (width <= 0 || height <= 0)
			{
				width = (height = -1);
			}
		}

		/// <summary>
		/// Parses a flat settings string shaped like {"key":"value",…}. The first and last
		/// characters are dropped, the body is split on commas and then each entry on colons, and
		/// the value for the first matching key is returned. `string.Empty` is returned when
		/// nothing matches.
		/// </summary>
		public static string GetSettingsValue(string settingsString, string keyName)
		{
			string result = string.Empty;
			if (!string.IsNullOrEmpty(settingsString))
			{
				// Example: {"RotationAngle":"90","Zoom":"2"} gives a body of
				// "RotationAngle":"90","Zoom":"2", whose first entry yields key RotationAngle and
				// value 90.
				string body = settingsString.Substring(1, settingsString.Length - 2);
				if (body.Length > 0)
				{
					string[] entries = body.Split(new char[]
					{
						','
					});
					for (int i = 0; i < entries.Length; i++)
					{
						// Only the text between the first and second colon becomes the value. Any
						// later colon-separated part is ignored.
						string[] parts = entries[i].Split(new char[]
						{
							':'
						});
						if (parts != null && parts.Length >= 2)
						{
							// Only surrounding double quotes are trimmed. Spaces around keys or
							// values stay, and a key with spaces does not match.
							string key = parts[0].Trim(new char[]
							{
								'"'
							});
							string value = parts[1].Trim(new char[]
							{
								'"'
							});
							// `string.CompareTo` uses a culture-sensitive comparison under the
							// current culture, and the first match stops the search.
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
			return IRMovieObjectBase.GetSettingsValue(this.GetPresentationSettings(), keyName);
		}

		/// <summary>
		/// Returns null when the "PresentationSettings" text segment is missing or unreadable, and
		/// empty when the segment exists but lacks the key. `GetCurrentRotationAngle` relies on
		/// telling these two cases apart.
		/// </summary>
		public static string GetPresentationSettingsValue(IS2Loader loader, string keyName)
		{
			string settingsValue = null;
			int segmentIdx = loader.FindNamedTextSegment("PresentationSettings");
			if (segmentIdx >= 0)
			{
				TextDataSegment textDataSegment = loader.GetTextDataSegmentAt(segmentIdx);
				if (null != textDataSegment)
				{
					settingsValue = IRMovieObjectBase.GetSettingsValue(textDataSegment.GetPropertyValue(), keyName);
				}
			}
			return settingsValue;
		}

		/// <summary>
		/// The model sensor size reported here is the IR sensor size.
		/// </summary>
		public override Size GetTIDeviceModelIRSensorSize()
		{
			return GetTIDeviceIRSensorSize();
		}

		[return: MarshalAs(UnmanagedType.U1)]
		public override bool ContainsAudioSegment()
		{
			// A negative index from `FindFirstSegmentOfType` means no audio segment exists.
			return this._loader.GetLoader().FindFirstSegmentOfType(SegmentType.ST_AUDIO_DATA) >= 0;
		}

		/// <summary>
		/// Creates the coordinates mapper on first use and caches it in `_mapper`. Every later call
		/// returns the same instance, so zoom and PIP changes made through it persist.
		/// </summary>
		public IRSensor2IRBitmapCoordinatesMapper GetCoordinatesMapper()
		{
			IRSensor2IRBitmapCoordinatesMapper irsensor2IRBitmapCoordinatesMapper = this._mapper.GetHandle();
			IRSensor2IRBitmapCoordinatesMapper result;
			if (irsensor2IRBitmapCoordinatesMapper != null)
			{
				result = irsensor2IRBitmapCoordinatesMapper;
			}
			else
			{
				Size standardTargetImageSize = this.GetStandardTargetImageSize();
				Size standardPIPImageSize = this.GetStandardPIPImageSize();
				float vlToIRAreaRatio;
				// Without a movie, the VL-to-IR area ratio is 1. With one, it comes from the video
				// segment's PIP geometry.
				if (!this.ContainsEmbeddedControlMovie())
				{
					vlToIRAreaRatio = 1f;
				}
				else
				{
					vlToIRAreaRatio = this._videoSegment.op_MemberSelection().GetVLAreaSizeToIRAreaSizeRatioInPIPMode();
				}
				Size size = this._irSensor.GetHandle().GetSize();
				// The sensor size, standard sizes and current PIP mode are read only once, at
				// creation. Later PIP changes reach the mapper only through `SetPIPMode`.
				irsensor2IRBitmapCoordinatesMapper = new IRSensor2IRBitmapCoordinatesMapper(size, standardTargetImageSize, this.GetPIPMode(), standardPIPImageSize, vlToIRAreaRatio, false);
				this._mapper.reset(irsensor2IRBitmapCoordinatesMapper);
				result = irsensor2IRBitmapCoordinatesMapper;
			}
			return result;
		}

		/// <summary>
		/// Zoom queries below act on the shared mapper, so they reflect the last zoom or size
		/// change made through any of these methods.
		/// </summary>
		public float GetCurrentFractionalZoom()
		{
			return this.GetCoordinatesMapper().GetFractionalZoom();
		}

		public int GetMinSupportedIntegralZoomFactor()
		{
			return this.GetCoordinatesMapper().GetMinPossibleIntegralZoomFactor();
		}

		public int GetMaxSupportedIntegralZoomFactor()
		{
			return this.GetCoordinatesMapper().GetMaxPossibleIntegralZoomFactor();
		}

		[return: MarshalAs(UnmanagedType.U1)]
		public bool IsValidIntegralZoomFactor([MarshalAs(UnmanagedType.U1)] bool throwOnError, int zoomFactor)
		{
			IRSensor2IRBitmapCoordinatesMapper coordinatesMapper = this.GetCoordinatesMapper();
			// Both bounds are inclusive. For example, with a minimum of 1 and a maximum of 4, a
			// zoom of 4 is valid and 5 is not.
			bool inRange = zoomFactor >= coordinatesMapper.GetMinPossibleIntegralZoomFactor() && zoomFactor <= coordinatesMapper.GetMaxPossibleIntegralZoomFactor();
			bool result = (byte)(inRange ? 1 : 0) != 0;
			if (!result && throwOnError)
			{
				throw new ArgumentException("zoomFactor");
			}
			return result;
		}

		/// <summary>
		/// Returns false, or throws when asked, while the mapper is in fractional zoom.
		/// `zoomFactor` is changed only through the mapper's own ref write.
		/// </summary>
		[return: MarshalAs(UnmanagedType.U1)]
		public bool GetCurrentIntegralZoomFactor([MarshalAs(UnmanagedType.U1)] bool throwOnError, ref int zoomFactor)
		{
			bool result;
			if (!this.GetCoordinatesMapper().GetIntegralZoom(ref zoomFactor))
			{
				if (throwOnError)
				{
					throw new ApplicationException("Fractional zoom is in effect. Use 'FractionalZoom' property for zoom adjustments.");
				}
				result = false;
			}
			else
			{
				result = true;
			}
			return result;
		}

		/// <summary>
		/// `integralZoomChanged` is set when the new zoom is integral and either the old zoom was
		/// fractional or the integral factor differs. Going from integral 2 to fractional 2.5
		/// leaves it false; going from 1.5 to 2 sets it true.
		/// </summary>
		[return: MarshalAs(UnmanagedType.U1)]
		public bool ChangeFractionalZoom([MarshalAs(UnmanagedType.U1)] bool throwOnError, float zoom, ref bool integralZoomChanged)
		{
			integralZoomChanged = false;
			IRSensor2IRBitmapCoordinatesMapper coordinatesMapper = this.GetCoordinatesMapper();
			int previousZoomFactor;
			int newZoomFactor = previousZoomFactor = 0;
			bool wasIntegral = coordinatesMapper.GetIntegralZoom(ref previousZoomFactor);
			bool result;
			// When the mapper rejects the zoom, the result is false and `integralZoomChanged`
			// stays false.
			if (!coordinatesMapper.SetFractionalZoom(throwOnError, zoom))
			{
				result = false;
			}
			else
			{
				bool isIntegral = coordinatesMapper.GetIntegralZoom(ref newZoomFactor);
				if ((!wasIntegral && isIntegral) || (wasIntegral && isIntegral && newZoomFactor != previousZoomFactor))
				{
					integralZoomChanged = true;
				}
				result = true;
			}
			return result;
		}

		/// <summary>
		/// `fractionalZoomChanged` is true when the mapper's fractional zoom differs before and
		/// after the integral change. A rejected change leaves it false.
		/// </summary>
		[return: MarshalAs(UnmanagedType.U1)]
		public bool ChangeIntegralZoom([MarshalAs(UnmanagedType.U1)] bool throwOnError, int integralZoom, ref bool fractionalZoomChanged)
		{
			fractionalZoomChanged = false;
			IRSensor2IRBitmapCoordinatesMapper coordinatesMapper = this.GetCoordinatesMapper();
			float fractionalZoom = coordinatesMapper.GetFractionalZoom();
			bool result;
			if (!coordinatesMapper.SetIntegralZoom(throwOnError, integralZoom))
			{
				result = false;
			}
			else
			{
				if (coordinatesMapper.GetFractionalZoom() != fractionalZoom)
				{
					fractionalZoomChanged = true;
				}
				result = true;
			}
			return result;
		}

		/// <summary>
		/// Reads RotationAngle from the file's presentation settings. With no settings segment, the
		/// angle is 0 and the result false. With the segment present but the key missing or empty,
		/// the angle is 0 and the result true. Otherwise the text is parsed.
		/// </summary>
		[return: MarshalAs(UnmanagedType.U1)]
		public static bool GetCurrentRotationAngle(IS2Loader loader, [MarshalAs(UnmanagedType.U1)] bool throwOnError, ref float rotationAngle)
		{
			rotationAngle = 0f;
			bool result = false;
			string presentationSettingsValue = IRMovieObjectBase.GetPresentationSettingsValue(loader, "RotationAngle");
			if (null != presentationSettingsValue)
			{
				if (!string.IsNullOrEmpty(presentationSettingsValue))
				{
					// `float.Parse` uses the current culture and throws on text it cannot parse,
					// whatever `throwOnError` says.
					rotationAngle = float.Parse(presentationSettingsValue);
				}
				result = true;
			}
			return result;
		}

		/// <summary>
		/// The instance form reports NaN, which `RotateImageDirect` treats as no rotation.
		/// </summary>
		[return: MarshalAs(UnmanagedType.U1)]
		public bool GetCurrentRotationAngle([MarshalAs(UnmanagedType.U1)] bool throwOnError, ref float rotationAngle)
		{
			rotationAngle = float.NaN;
			return true;
		}

		[return: MarshalAs(UnmanagedType.U1)]
		public bool ChangeRotationAngle([MarshalAs(UnmanagedType.U1)] bool throwOnError, float rotationAngle, ref bool rotationAngleChanged)
		{
			rotationAngleChanged = true;
			return true;
		}

		/// <summary>
		/// Applies a new base bitmap size only when it differs from the current one and is valid
		/// with the current fractional zoom. Each ref flag then reports whether its quantity
		/// changed. When nothing is applied, all flags are false.
		/// </summary>
		[return: MarshalAs(UnmanagedType.U1)]
		public bool ChangeBaseIRImageBitmapSize(Size newBaseSize, ref bool sizeChanged, ref bool fractionalZoomChanged, ref bool integralZoomChanged, ref bool minIntegralZoomChanged, ref bool maxIntegralZoomChanged)
		{
			IRSensor2IRBitmapCoordinatesMapper coordinatesMapper = this.GetCoordinatesMapper();
			Size baseBitmapSize = coordinatesMapper.GetBaseBitmapSize();
			bool canChange = newBaseSize != baseBitmapSize && IRSensor2IRBitmapCoordinatesMapper.IsValidBitmapSizeAndZoomCombination(newBaseSize, coordinatesMapper.GetFractionalZoom(), false);
			bool result;
			if (canChange)
			{
				int newZoomFactor = 0;
				int previousZoomFactor = 0;
				// Snapshots of zoom, size and zoom limits are taken before `SetBaseBitmapSize`,
				// because the mapper recomputes all of them once the size changes.
				bool wasIntegral = coordinatesMapper.GetIntegralZoom(ref previousZoomFactor);
				Size zoomAdjustedBitmapSize = coordinatesMapper.GetZoomAdjustedBitmapSize();
				int minPossibleIntegralZoomFactor = coordinatesMapper.GetMinPossibleIntegralZoomFactor();
				int maxPossibleIntegralZoomFactor = coordinatesMapper.GetMaxPossibleIntegralZoomFactor();
				float fractionalZoom = coordinatesMapper.GetFractionalZoom();
				coordinatesMapper.SetBaseBitmapSize(newBaseSize);
				bool isIntegral = coordinatesMapper.GetIntegralZoom(ref newZoomFactor);
				Size size = coordinatesMapper.GetZoomAdjustedBitmapSize();
				integralZoomChanged = false;
				sizeChanged = size != zoomAdjustedBitmapSize;
				fractionalZoomChanged = (double)fractionalZoom != (double)coordinatesMapper.GetFractionalZoom();
				minIntegralZoomChanged = minPossibleIntegralZoomFactor != coordinatesMapper.GetMinPossibleIntegralZoomFactor();
				maxIntegralZoomChanged = maxPossibleIntegralZoomFactor != coordinatesMapper.GetMaxPossibleIntegralZoomFactor();
				// Same integral-zoom change rule as in `ChangeFractionalZoom`.
				if ((!wasIntegral && isIntegral) || (wasIntegral && isIntegral && newZoomFactor != previousZoomFactor))
				{
					integralZoomChanged = true;
				}
				result = true;
			}
			else
			{
				maxIntegralZoomChanged = false;
				minIntegralZoomChanged = false;
				integralZoomChanged = false;
				fractionalZoomChanged = false;
				sizeChanged = false;
				result = false;
			}
			return result;
		}

		/// <summary>
		/// Maps points from bitmap space to sensor space in place, as if the given zoom and PIP
		/// mode were active. The returned mask comes from the mapper, and the single-point helpers
		/// read bit 0 as success for their one point.
		/// </summary>
		public ulong MapIRImageBitmapPointsIntoIRSensorPoints(Point[] pointsOnIRBitmap, int numPoints, float floatZoom, [MarshalAs(UnmanagedType.U1)] bool pipMode)
		{
			IRSensor2IRBitmapCoordinatesMapper coordinatesMapper = this.GetCoordinatesMapper();
			// The array must be non-null and exactly `numPoints` long, with at least one entry.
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
			ulong result;
			// The validity check runs with throwing enabled, so an invalid zoom for the base size
			// normally throws. Any false result returns a mask of 0.
			if (!IRSensor2IRBitmapCoordinatesMapper.IsValidBitmapSizeAndZoomCombination(coordinatesMapper.GetBaseBitmapSize(), floatZoom, true))
			{
				result = 0UL;
			}
			else
			{
				bool pipmodeSupported = this.IsPIPModeSupported();
				bool usePIP = pipmodeSupported;
				if (usePIP)
				{
					usePIP = pipMode;
				}
				bool effectivePIPMode = usePIP;
				float fractionalZoom = coordinatesMapper.GetFractionalZoom();
				bool pipmode = coordinatesMapper.GetPIPMode();
				bool modeChanged = false;
				// The shared mapper is switched to the requested mode only when it differs, and
				// switched back afterward, so other callers keep seeing the previous zoom and PIP
				// state.
				if (effectivePIPMode != pipmode || (double)floatZoom != (double)fractionalZoom)
				{
					coordinatesMapper.ChangeMode(effectivePIPMode, floatZoom);
					modeChanged = true;
				}
				ulong mappedMask = coordinatesMapper.MapIRImageBitmapPointsIntoIRSensorPoints(pointsOnIRBitmap, numPoints);
				if (modeChanged)
				{
					coordinatesMapper.ChangeMode(pipmode, fractionalZoom);
				}
				result = mappedMask;
			}
			return result;
		}

		/// <summary>
		/// Inverse of the method above: the same argument checks, temporary mode switch and
		/// restore, mapping sensor points to bitmap points in place.
		/// </summary>
		public ulong MapIRSensorPointsIntoIRImageBitmapPoints(Point[] pointsOnIRSensor, int numPoints, float floatZoom, [MarshalAs(UnmanagedType.U1)] bool pipMode)
		{
			IRSensor2IRBitmapCoordinatesMapper coordinatesMapper = this.GetCoordinatesMapper();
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
			ulong result;
			if (!IRSensor2IRBitmapCoordinatesMapper.IsValidBitmapSizeAndZoomCombination(coordinatesMapper.GetBaseBitmapSize(), floatZoom, true))
			{
				result = 0UL;
			}
			else
			{
				bool pipmodeSupported = this.IsPIPModeSupported();
				bool usePIP = pipmodeSupported;
				if (usePIP)
				{
					usePIP = pipMode;
				}
				bool effectivePIPMode = usePIP;
				float fractionalZoom = coordinatesMapper.GetFractionalZoom();
				bool pipmode = coordinatesMapper.GetPIPMode();
				bool modeChanged = false;
				if (effectivePIPMode != pipmode || (double)floatZoom != (double)fractionalZoom)
				{
					coordinatesMapper.ChangeMode(effectivePIPMode, floatZoom);
					modeChanged = true;
				}
				ulong mappedMask = coordinatesMapper.MapIRSensorPointsIntoIRImageBitmapPoints(pointsOnIRSensor, numPoints);
				if (modeChanged)
				{
					coordinatesMapper.ChangeMode(pipmode, fractionalZoom);
				}
				result = mappedMask;
			}
			return result;
		}

		/// <summary>
		/// Rectangle version of the bitmap-to-sensor mapping, with identical validation and the
		/// same temporary mode switch.
		/// </summary>
		public ulong MapIRImageBitmapRectsIntoIRSensorRects(Rectangle[] rectsOnBitmap, int numRects, float floatZoom, [MarshalAs(UnmanagedType.U1)] bool pipMode)
		{
			IRSensor2IRBitmapCoordinatesMapper coordinatesMapper = this.GetCoordinatesMapper();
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
			ulong result;
			if (!IRSensor2IRBitmapCoordinatesMapper.IsValidBitmapSizeAndZoomCombination(coordinatesMapper.GetBaseBitmapSize(), floatZoom, true))
			{
				result = 0UL;
			}
			else
			{
				bool pipmodeSupported = this.IsPIPModeSupported();
				bool usePIP = pipmodeSupported;
				if (usePIP)
				{
					usePIP = pipMode;
				}
				bool effectivePIPMode = usePIP;
				float fractionalZoom = coordinatesMapper.GetFractionalZoom();
				bool pipmode = coordinatesMapper.GetPIPMode();
				bool modeChanged = false;
				if (effectivePIPMode != pipmode || (double)floatZoom != (double)fractionalZoom)
				{
					coordinatesMapper.ChangeMode(effectivePIPMode, floatZoom);
					modeChanged = true;
				}
				ulong mappedMask = coordinatesMapper.MapIRImageBitmapRectsIntoIRSensorRects(rectsOnBitmap, numRects);
				if (modeChanged)
				{
					coordinatesMapper.ChangeMode(pipmode, fractionalZoom);
				}
				result = mappedMask;
			}
			return result;
		}

		/// <summary>
		/// Rectangle version of the sensor-to-bitmap mapping, with identical validation and the
		/// same temporary mode switch.
		/// </summary>
		public ulong MapIRSensorRectsIntoIRImageBitmapRects(Rectangle[] rectsOnIRSensor, int numRects, float floatZoom, [MarshalAs(UnmanagedType.U1)] bool pipMode)
		{
			IRSensor2IRBitmapCoordinatesMapper coordinatesMapper = this.GetCoordinatesMapper();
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
			ulong result;
			if (!IRSensor2IRBitmapCoordinatesMapper.IsValidBitmapSizeAndZoomCombination(coordinatesMapper.GetBaseBitmapSize(), floatZoom, true))
			{
				result = 0UL;
			}
			else
			{
				bool pipmodeSupported = this.IsPIPModeSupported();
				bool usePIP = pipmodeSupported;
				if (usePIP)
				{
					usePIP = pipMode;
				}
				bool effectivePIPMode = usePIP;
				float fractionalZoom = coordinatesMapper.GetFractionalZoom();
				bool pipmode = coordinatesMapper.GetPIPMode();
				bool modeChanged = false;
				if (effectivePIPMode != pipmode || (double)floatZoom != (double)fractionalZoom)
				{
					coordinatesMapper.ChangeMode(effectivePIPMode, floatZoom);
					modeChanged = true;
				}
				ulong mappedMask = coordinatesMapper.MapIRSensorRectsIntoIRImageBitmapRects(rectsOnIRSensor, numRects);
				if (modeChanged)
				{
					coordinatesMapper.ChangeMode(pipmode, fractionalZoom);
				}
				result = mappedMask;
			}
			return result;
		}

		/// <summary>
		/// Maps one bitmap point at the current zoom and PIP mode, so the batch call does not
		/// switch modes. A point outside the zoom-adjusted bitmap returns false without calling the
		/// mapper.
		/// </summary>
		[return: MarshalAs(UnmanagedType.U1)]
		public bool MapIRImageBitmapPointIntoIRSensorPoint(ref Point ptOnBitmap, ref Point ptOnIRSensor)
		{
			Size zoomAdjustedBitmapSize = this.GetCoordinatesMapper().GetZoomAdjustedBitmapSize();
			Rectangle rectangle = new Rectangle(0, 0, zoomAdjustedBitmapSize.Width, zoomAdjustedBitmapSize.Height);
			bool result;
			// `Rectangle.Contains` excludes the right and bottom edges. For a 320×240 bitmap,
			// (320, 0) counts as outside.
			if (!rectangle.Contains(ptOnBitmap))
			{
				ptOnIRSensor = IRSensor2IRBitmapCoordinatesMapper.UNMAPPED_POINT;
				result = false;
			}
			else
			{
				using (PointArrayHandle pointArrayHandle = new PointArrayHandle())
				{
					pointArrayHandle.reset(new Point[1]);
					Point[] points = pointArrayHandle.GetPoints();
					ref Point firstPoint = ref points[0];
					firstPoint = ptOnBitmap;
					ulong mappedFlags = this.MapIRImageBitmapPointsIntoIRSensorPoints(points, 1, this.GetCurrentFractionalZoom(), this.GetPIPMode());
					ptOnIRSensor = points[0];
					// `ptOnIRSensor` is written even when bit 0 reports failure, so check the
					// return value before trusting it.
					result = (mappedFlags & 1UL) != 0UL;
				}
			}
			return result;
		}

		/// <summary>
		/// Maps one sensor point at the current zoom and PIP mode. On failure `ptOnBitmap` is set
		/// to `UNMAPPED_POINT` rather than left unchanged.
		/// </summary>
		[return: MarshalAs(UnmanagedType.U1)]
		public bool MapIRSensorPointIntoIRImageBitmapPoint(ref Point ptOnIRSensor, ref Point ptOnBitmap)
		{
			IRSensor2IRBitmapCoordinatesMapper coordinatesMapper = this.GetCoordinatesMapper();
			using (PointArrayHandle pointArrayHandle = new PointArrayHandle())
			{
				pointArrayHandle.reset(new Point[1]);
				Point[] points = pointArrayHandle.GetPoints();
				ref Point firstPoint = ref points[0];
				firstPoint = ptOnIRSensor;
				if ((this.MapIRSensorPointsIntoIRImageBitmapPoints(points, 1, coordinatesMapper.GetFractionalZoom(), this.GetPIPMode()) & 1UL) != 0UL)
				{
					ptOnBitmap = points[0];
					return true;
				}
			}
			ptOnBitmap = IRSensor2IRBitmapCoordinatesMapper.UNMAPPED_POINT;
			return false;
		}

		/// <summary>
		/// Each validator runs with throwing enabled. A 0 result appears only if one returns false
		/// instead of throwing. A sensor read error throws `ArgumentException`, and the Celsius
		/// result is converted to the chosen units.
		/// </summary>
		public virtual float GetIRSensorTemp(int frameIndex, int sensorCol, int sensorRow, float emissivity, float bgTempC, float transmissionCorrectionCoeff, Selmetra.Thermography.IRAccess.TemperatureUnit desiredTempUnits)
		{
			float result;
			if (!this.IsValidEmissivity(true, emissivity))
			{
				result = 0f;
			}
			else
			{
				if (!this.IsValidBgTempC(true, bgTempC))
				{
					result = 0f;
				}
				else
				{
					if (!this.IsValidTransmissionCorrectionCoeff(true, transmissionCorrectionCoeff))
					{
						result = 0f;
					}
					else
					{
						IRSensor irsensor = this._irSensor.GetHandle();
						Selmetra.Thermography.IRAccess.TemperatureUnit temperatureDataUnits = this.GetTemperatureDataUnits(desiredTempUnits);
						Point point = new Point(sensorCol, sensorRow);
						float sensorTempC = 0f;
						// The sensor point is built as (column, row), which is x then y.
						int err = irsensor.GetTempC(frameIndex, point, emissivity, transmissionCorrectionCoeff, bgTempC, ref sensorTempC);
						if (err != 0)
						{
							throw new ArgumentException();
						}
						float convertedTemp = sensorTempC;
						TempHelpers.ConvertTemp(ref convertedTemp, Selmetra.Thermography.IRAccess.TemperatureUnit.Celsius, temperatureDataUnits);
						result = convertedTemp;
					}
				}
			}
			return result;
		}

		/// <summary>
		/// Maps the bitmap pixel to a sensor pixel at the current zoom and PIP mode, then reads it
		/// like `GetIRSensorTemp`. A pixel that does not map throws `ArgumentException`.
		/// </summary>
		public virtual float GetIRImageBitmapTemp(int frameIndex, int bitmapCol, int bitmapRow, float emissivity, float bgTempC, float transmissionCorrectionCoeff, Selmetra.Thermography.IRAccess.TemperatureUnit desiredTempUnits)
		{
			float result;
			if (!this.IsValidEmissivity(true, emissivity))
			{
				result = 0f;
			}
			else
			{
				if (!this.IsValidBgTempC(true, bgTempC))
				{
					result = 0f;
				}
				else
				{
					if (!this.IsValidTransmissionCorrectionCoeff(true, transmissionCorrectionCoeff))
					{
						result = 0f;
					}
					else
					{
						Point pointOnBitmap = new Point(bitmapCol, bitmapRow);
						Point pointOnIRSensor = new Point(0, 0);
						if (!this.MapIRImageBitmapPointIntoIRSensorPoint(ref pointOnBitmap, ref pointOnIRSensor))
						{
							throw new ArgumentException("bitmapCol/bitmapRow");
						}
						// Emissivity is normalized here before the sensor read, while the
						// `GetIRSensorTemp` path passes it through unchanged.
						float normalizedEmissivity = this.GetNormalizedEmissivityValue(true, emissivity);
						IRSensor irsensor = this._irSensor.GetHandle();
						Selmetra.Thermography.IRAccess.TemperatureUnit temperatureDataUnits = this.GetTemperatureDataUnits(desiredTempUnits);
						float sensorTempC = 0f;
						int err = irsensor.GetTempC(frameIndex, pointOnIRSensor, normalizedEmissivity, transmissionCorrectionCoeff, bgTempC, ref sensorTempC);
						if (err != 0)
						{
							throw new ArgumentException();
						}
						float convertedTemp = sensorTempC;
						TempHelpers.ConvertTemp(ref convertedTemp, Selmetra.Thermography.IRAccess.TemperatureUnit.Celsius, temperatureDataUnits);
						result = convertedTemp;
					}
				}
			}
			return result;
		}

		/// <summary>
		/// Field-of-view controls are created on first request and cached. The VL control exists
		/// only when an embedded movie is present, and is null otherwise.
		/// </summary>
		public SensorFOV GetIRSensorFOVControl()
		{
			SensorFOV sensorFOV = this._irFOVControl.GetHandle();
			SensorFOV result;
			if (sensorFOV != null)
			{
				result = sensorFOV;
			}
			else
			{
				this._irFOVControl.reset(new IRSensorFOV(this));
				result = this._irFOVControl.GetHandle();
			}
			return result;
		}

		public SensorFOV GetVLSensorFOVControl()
		{
			SensorFOV result;
			if (!this.ContainsEmbeddedControlMovie())
			{
				result = null;
			}
			else
			{
				SensorFOV sensorFOV = this._vlFOVControl.GetHandle();
				if (sensorFOV != null)
				{
					result = sensorFOV;
				}
				else
				{
					this._vlFOVControl.reset(new VLSensorFOV(this));
					result = this._vlFOVControl.GetHandle();
				}
			}
			return result;
		}

		public IRSensor GetIRSensor()
		{
			return this._irSensor.GetHandle();
		}

		public IVideoData GetMovieStream()
		{
			return this._videoSegment.GetHandle();
		}

		public IIRPaletteScaleSetup GetPaletteSetup()
		{
			return this._paletteSettings.GetHandle();
		}

		public IIRIsothermScaleSetup GetIsothermSetup()
		{
			return this._isothermSettings.GetHandle();
		}

		public IIRColorAlarmScaleSetup GetTemperatureAlarmSetup()
		{
			return this._colorAlarmSettings.GetHandle();
		}

		/// <summary>
		/// Creates the blending-level control lazily, and only when adjustment is supported.
		/// Otherwise it returns the cached control, which may be null.
		/// </summary>
		protected BlendingLevel GetBlendingLevelControl()
		{
			BlendingLevel blendingLevel = this._blendingLevel.GetHandle();
			BlendingLevel result;
			if (blendingLevel == null && this.IsBlendingLevelAdjustmentSupported())
			{
				blendingLevel = new BlendingLevel(this, false);
				this._blendingLevel.reset(blendingLevel);
				result = blendingLevel;
			}
			else
			{
				result = blendingLevel;
			}
			return result;
		}

		/// <summary>
		/// Rotates the bitmap in place by a quarter-turn and returns the same object. NaN counts as
		/// 0, and 0 means no change.
		/// </summary>
		protected static Bitmap RotateImageDirect(Bitmap bmp, float rotationAngle)
		{
			if (null == bmp)
			{
				return bmp;
			}
			Bitmap result;
			using (BitmapHandle bitmapHandle = new BitmapHandle())
			{
				bitmapHandle.reset(bmp);
				if (null != bitmapHandle.PeekBitmap() && float.IsNaN(rotationAngle))
				{
					rotationAngle = 0f;
				}
				if (null != bitmapHandle.PeekBitmap() && 0.0 != (double)rotationAngle)
				{
					RotateFlipType rotateFlipType = RotateFlipType.RotateNoneFlipNone;
					// The loops bring the angle into (0, 360]. For example, -90 becomes 270 and
					// 450 becomes 90. An exact 360 stays 360.
					while (rotationAngle < 0f)
					{
						rotationAngle += 360f;
					}
					while (rotationAngle > 360f)
					{
						rotationAngle -= 360f;
					}
					// Only exact 90, 180 and 270 select a rotation. Any other angle, including 360
					// or 45, leaves `RotateNoneFlipNone`, which changes nothing.
					if (90.0 == (double)rotationAngle)
					{
						rotateFlipType = RotateFlipType.Rotate90FlipNone;
					}
					else if (180.0 == (double)rotationAngle)
					{
						rotateFlipType = RotateFlipType.Rotate180FlipNone;
					}
					else if (270.0 == (double)rotationAngle)
					{
						rotateFlipType = RotateFlipType.Rotate270FlipNone;
					}
					bitmapHandle.op_MemberSelection().RotateFlip(rotateFlipType);
				}
				// `release` hands the bitmap back out, so the using block's dispose does not free
				// it.
				result = bitmapHandle.release();
			}
			return result;
		}

		/// <summary>
		/// Isotherm data comes from the image-info object, and is null without one.
		/// </summary>
		protected virtual ITempIsothermData GetIsothermData_ImageTypeSpecific()
		{
			return (this._iiFlexCam.GetHandle() == null) ? null : this._iiFlexCam.op_MemberSelection().GetIsothermData();
		}

		/// <summary>
		/// Temperature alarm data is requested with creation enabled. When upgraded features are
		/// loaded, their isotherm flag and 24-bit color are copied into it on every call.
		/// </summary>
		protected virtual ITempAlarmData GetTempAlarmData_ImageTypeSpecific()
		{
			ITempAlarmData tempAlarmData = IIRDataServices.GetTempAlarmData(this._loader.GetLoader(), true);
			if (tempAlarmData != null && this._upgradedFeatures.GetHandle() != null)
			{
				IUpgradedFeaturesData upgradedFeaturesData = this._upgradedFeatures.GetHandle();
				tempAlarmData.WriteIsothermModeField(IRMovieObjectBase.UpgradedFeatures_GetIsothermModeFlagForTemperatureAlarms(upgradedFeaturesData));
				tempAlarmData.WriteIsothermModeColorRGB32(IRMovieObjectBase.UpgradedFeatures_GetIsothermModeColorForTemperatureAlarms(upgradedFeaturesData));
			}
			return tempAlarmData;
		}

		/// <summary>
		/// The palette, isotherm and alarm settings proxies are each created once. Later calls keep
		/// the existing handle even if the underlying data would now differ.
		/// </summary>
		protected void CreatePaletteSettings()
		{
			if (this._paletteSettings.GetHandle() == null)
			{
				this._paletteSettings.reset(new IRPaletteScaleProxy(this.GetPaletteData_ImageTypeSpecific()));
			}
		}

		protected void CreateIsothermSettings()
		{
			if (this._isothermSettings.GetHandle() == null)
			{
				this._isothermSettings.reset(new TempIsothermScaleProxy(this.GetIsothermData_ImageTypeSpecific()));
			}
		}

		/// <summary>
		/// Returns false without creating anything when alarms are unsupported. Otherwise it
		/// returns true whether the proxy was just created or already existed.
		/// </summary>
		[return: MarshalAs(UnmanagedType.U1)]
		protected bool CreateTemperatureAlarmSettings()
		{
			if (!this.IsTemperatureAlarmsSupported())
			{
				return false;
			}
			if (this._colorAlarmSettings.GetHandle() == null)
			{
				this._colorAlarmSettings.reset(new TempAlarmScaleProxy(this.GetTempAlarmData_ImageTypeSpecific()));
			}
			return true;
		}

		/// <summary>
		/// Makes sure a color-alarm settings proxy exists, reusing an existing
		/// `ST_IMAGE_COLOR_ALARM` segment or creating one. Returns 0 on success, the loader's error
		/// when creation fails, or 8 when the proxy cannot be built.
		/// </summary>
		protected virtual int EnsureColorAlarmsSegmentPresence()
		{
			int result;
			if (this._colorAlarmSettings.GetHandle() != null)
			{
				result = 0;
			}
			else
			{
				int index = this._loader.GetLoader().FindFirstSegmentOfType(SegmentType.ST_IMAGE_COLOR_ALARM);
				ImageColorAlarm imageColorAlarm;
				// No segment of this type yet, so the loader is asked to create one. A null result
				// returns the loader's error code directly.
				if (index < 0)
				{
					int err = 0;
					imageColorAlarm = this._loader.GetLoader().CreateImageColorAlarm(SegmentType.ST_IMAGE_COLOR_ALARM, ref err);
					if (imageColorAlarm == null)
					{
						return err;
					}
				}
				else
				{
					imageColorAlarm = this._loader.GetLoader().GetImageColorAlarmAt(index);
				}
				try
				{
					this._colorAlarmSettings.reset(new TempAlarmScaleProxy(imageColorAlarm));
				}
				catch (OutOfMemoryException)
				{
					// An `OutOfMemoryException` while building the proxy leaves the handle empty,
					// and the check below turns that into a return code instead of an exception.
					this._colorAlarmSettings.reset(null);
				}
				if (this._colorAlarmSettings.GetHandle() != null)
				{
					result = 0;
				}
				else
				{
					result = 8;
				}
			}
			return result;
		}

		/// <summary>
		/// Writes a named text property through the cached property object. An empty or null value
		/// clears an existing property and returns the input unchanged. A non-empty value is
		/// written and the stored value is read back. Write errors throw `ApplicationException`.
		/// </summary>
		protected string SetTextProperty(ref IStringProperty cachedTextPropertyObject, string propName, string propValue)
		{
			bool isEmpty = string.IsNullOrEmpty(propValue);
			// The third argument to `GetNamedProperty` is true only for a non-empty value.
			bool isOptional = !isEmpty;
			IStringProperty namedProperty = base.GetNamedProperty(ref cachedTextPropertyObject, propName, isOptional);
			string result;
			if (isEmpty)
			{
				if (namedProperty != null)
				{
					int err = namedProperty.SetPropertyValue(string.Empty);
					if (err != 0)
					{
						throw new ApplicationException("");
					}
				}
				result = propValue;
			}
			else
			{
				int err = namedProperty.SetPropertyValue(propValue);
				if (err != 0)
				{
					throw new ApplicationException("");
				}
				result = namedProperty.GetPropertyValue();
			}
			return result;
		}

		/// <summary>
		/// Builds a plain IR bitmap over the whole sensor rectangle using the current emissivity,
		/// background temperature and transmission. Width or height of 0 or less takes the current
		/// IR bitmap size. Invalid arguments or a null bitmap throw.
		/// </summary>
		protected Bitmap BuildIRBitmapInternal(int frameIndex, [MarshalAs(UnmanagedType.U1)] bool getPIPScaledData, int requiredWidth, int requiredHeight, [MarshalAs(UnmanagedType.U1)] bool pipModeSize, int alphaValue, PixelFormat requiredPixelFormat, InterpolationMode requiredInterpolation)
		{
			IRSensor irsensor = this._irSensor.GetHandle();
			int bmpWidth = requiredWidth;
			int bmpHeight = requiredHeight;
			Size irbitmapSize = this.GetIRBitmapSize();
			if (requiredWidth <= 0)
			{
				bmpWidth = irbitmapSize.Width;
			}
			if (requiredHeight <= 0)
			{
				bmpHeight = irbitmapSize.Height;
			}
			if (!Selmetra.Thermography.IRAccess.IR_ACCESS_CONSTANT.IsValidBitmapSize(bmpWidth, bmpHeight))
			{
				throw new ArgumentException("requiredWidth/requiredHeight");
			}
			if (!Selmetra.Thermography.IRAccess.IR_ACCESS_CONSTANT.IsSupportedPixelFormat(requiredPixelFormat))
			{
				throw new ArgumentException("requiredPixelFormat");
			}
			if (!IRMovieObjectBase.IsSupportedIRInterpolationMode(requiredInterpolation))
			{
				throw new ArgumentException("requiredInterpolation");
			}
			int err = 0;
			// A fresh generator is built for every call from the current `_tcMapper` and IR sensor
			// handles.
			Rectangle sensorRect = irsensor.GetSensorRect();
			IRBitmapGenerator irbitmapGenerator = IRBitmapGenerator.Init(this._tcMapper.GetHandle(), irsensor);
			Bitmap result = irbitmapGenerator.GenerateIRBitmap(frameIndex, getPIPScaledData, sensorRect, this.GetEmissivity(), this.GetBackgroundTempC(), this.GetTransmissionCorrectionCoefficient(), -1, -1, 0, alphaValue, bmpWidth, bmpHeight, requiredPixelFormat, requiredInterpolation, ref err);
			// The generator's `err` is not inspected. Only a null bitmap counts as failure here.
			if (result == null)
			{
				throw new ApplicationException("");
			}
			return result;
		}

		/// <summary>
		/// Disposing first resets the cached handles, then lets the base class dispose, then
		/// disposes each field. Each step sits in a finally, so an exception in one still lets all
		/// later fields be disposed. The finalizer path only calls the base with false.
		/// </summary>
		[HandleProcessCorruptedStateExceptions]
		protected override void Dispose([MarshalAs(UnmanagedType.U1)] bool disposing)
		{
			if (disposing)
			{
				try
				{
					// Resetting before disposal releases the objects the handles point to while
					// the base class and other fields are still intact.
					this.ResetHandles();
				}
				finally
				{
					try
					{
						base.Dispose(true);
					}
					finally
					{
						try
						{
							this._irLensSerialNumber.Dispose();
						}
						finally
						{
							try
							{
								this._irLensDescription.Dispose();
							}
							finally
							{
								try
								{
									this._vlFOVControl.Dispose();
								}
								finally
								{
									try
									{
										this._irFOVControl.Dispose();
									}
									finally
									{
										try
										{
											this._colorAlarmSettings.Dispose();
										}
										finally
										{
											try
											{
												this._isothermSettings.Dispose();
											}
											finally
											{
												try
												{
													this._paletteSettings.Dispose();
												}
												finally
												{
													try
													{
														this._iiFlexCam.Dispose();
													}
													finally
													{
														try
														{
															this._cameraInfo.Dispose();
														}
														finally
														{
															try
															{
																this._upgradedFeatures.Dispose();
															}
															finally
															{
																try
																{
																	this._blendingLevel.Dispose();
																}
																finally
																{
																	try
																	{
																		this._mapper.Dispose();
																	}
																	finally
																	{
																		try
																		{
																			this._tcMapper.Dispose();
																		}
																		finally
																		{
																			try
																			{
																				this._frameMapSegment.Dispose();
																			}
																			finally
																			{
																				try
																				{
																					this._videoSegment.Dispose();
																				}
																				finally
																				{
																					this._irSensor.Dispose();
																				}
																			}
																		}
																	}
																}
															}
														}
													}
												}
											}
										}
									}
								}
							}
						}
					}
				}
				return;
			}
			base.Dispose(false);
		}

		/// <summary>
		/// Clears each cached handle's target, dropping lazily built objects such as the mapper,
		/// FOV controls and cached lens strings.
		/// </summary>
		private void ResetHandles()
		{
			this._irSensor.reset(null);
			this._tcMapper.reset(null);
			this._mapper.reset(null);
			this._blendingLevel.reset(null);
			this._upgradedFeatures.reset(null);
			this._cameraInfo.reset(null);
			this._iiFlexCam.reset(null);
			this._paletteSettings.reset(null);
			this._isothermSettings.reset(null);
			this._colorAlarmSettings.reset(null);
			this._irFOVControl.reset(null);
			this._vlFOVControl.reset(null);
			this._irLensDescription.reset(null);
			this._irLensSerialNumber.reset(null);
		}

		/// <summary>
		/// IR sensor handle. Temperatures, calibration and display ranges, hot and cold points and
		/// bitmap generation all read through it.
		/// </summary>
		protected readonly ClrMarshal.SensorHandle _irSensor;

		/// <summary>
		/// Embedded visible-light video segment. A non-null handle is what
		/// `ContainsEmbeddedControlMovie` reports.
		/// </summary>
		protected readonly ClrMarshal.VideoDataHandle _videoSegment;

		/// <summary>
		/// Frame map segment, passed to the fused bitmap generator together with the video segment.
		/// </summary>
		protected readonly ClrMarshal.VideoFrameHandle _frameMapSegment;

		/// <summary>
		/// Handle passed with the IR sensor to every `IRBitmapGenerator.Init` call.
		/// </summary>
		protected readonly ClrMarshal.TCMapperHandle _tcMapper;

		/// <summary>
		/// Lazily created coordinates mapper shared by zoom, bitmap-size and mapping methods. The
		/// mapping methods switch its mode temporarily and restore it afterward.
		/// </summary>
		protected readonly ClrMarshal.SensorMapperHandle _mapper;

		/// <summary>
		/// Flags the object was opened with. Bit 0 is read by `IsFusionLevelConstrained`.
		/// </summary>
		protected uint _openFlags;

		/// <summary>
		/// Cached blending-level control, created only when blending adjustment is supported.
		/// </summary>
		protected readonly ClrMarshal.BlendingLevelHandle _blendingLevel;

		/// <summary>
		/// Upgraded-features block filled by `LoadUpgradedFeaturesData_V1` and read through the
		/// fixed header offsets above.
		/// </summary>
		protected readonly ClrMarshal.UpgradedFeaturesHandle _upgradedFeatures;

		/// <summary>
		/// Camera info: lens text, encoded versions and calibration dates.
		/// </summary>
		protected readonly ClrMarshal.CameraInfoHandle4 _cameraInfo;

		/// <summary>
		/// Image-info object behind markers, annotations, emissivity, display units and isotherm
		/// data. Most callers tolerate it being null.
		/// </summary>
		protected readonly ClrMarshal.ImageInfoHandle2 _iiFlexCam;

		/// <summary>
		/// Palette, isotherm and color-alarm proxies, each created on demand by its `Create…`
		/// method. `IsBlendingRequired` checks whether the alarm settings are enabled.
		/// </summary>
		protected readonly ClrMarshal.PaletteScaleHandle2 _paletteSettings;

		protected readonly ClrMarshal.IsothermScaleHandle2 _isothermSettings;

		protected readonly ClrMarshal.AlarmScaleHandle _colorAlarmSettings;

		/// <summary>
		/// IR and VL field-of-view controls, built on first request and cached.
		/// </summary>
		protected readonly ClrMarshal.SensorFovHandle _irFOVControl;

		protected readonly ClrMarshal.SensorFovHandle _vlFOVControl;

		/// <summary>
		/// Cached lens description and serial number after trimming. These stay null until a
		/// non-empty value has been read.
		/// </summary>
		protected readonly ClrMarshal.StringHandle _irLensDescription;

		protected readonly ClrMarshal.StringHandle _irLensSerialNumber;
	}
}
