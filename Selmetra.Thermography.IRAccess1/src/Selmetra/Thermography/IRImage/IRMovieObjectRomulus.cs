/*
 * Adapts one kind of infrared movie to the IRMovieObjectBase contract by answering each
 * _ImageTypeSpecific and _CameraSpecific hook from a camera-info object, an image-info object and
 * several segment holders (_videoSegment, _frameMapSegment, _iiFlexCam, _loader, _irSensor,
 * _colorAlarmSettings). Many getters read straight from _imageInfoRomulus. The emissivity and
 * background-temperature setters write both to it and to _iiFlexCam, call UpdateTDataSegments and
 * then read the value back. Palette and alarm data come from the ST_PALETTE_INFO segment through
 * ReadPaletteSegment. The nested IRPaletteScaleProxyRomulusInternal overrides palette-scale rules,
 * choosing minimum auto-scale spans from the owner's calibration range class and palette scheme.
 */
using System;
using System.Drawing;
using System.Runtime.ExceptionServices;
using System.Runtime.InteropServices;
using ClrMarshal;
using Selmetra.Thermography.IRAccess;
using Selmetra.Thermography.IRData;
using Selmetra.Thermography.IS2;

namespace Selmetra.Thermography.IRImage
{
	internal partial class IRMovieObjectRomulus : IRMovieObjectBase
	{
		// A 2x2 box just up and left of the sensor centre, as the FlexCam images mark it.
		public override Rectangle GetCenterPointIRSensorLocation()
		{
			// Example: a 160x120 sensor gives a box at (79, 59) of size 2x2, because the right
			// shift halves each dimension.
			Size size = _irSensor.GetHandle().GetSize();
			return new Rectangle((size.Width >> 1) - 1, (size.Height >> 1) - 1, 2, 2);
		}

		public override IR_CAMERA_FAMILY GetIRCameraFamily()
		{
			return IR_CAMERA_FAMILY.TI_ROMULUS;
		}

		public override CompassData CompassInfo
		{
			get
			{
				IS2Loader loader = _loader.GetLoader();
				// The as-cast yields null when the movie's sensor data is not compass data, so
				// CompassInfo can be null.
				return IIRDataServices.GetIRTSensorData_Movie(false, loader) as CompassData;
			}
		}

		[return: MarshalAs(UnmanagedType.U1)]
		public override bool IsTemperatureAlarmsSupported()
		{
			int result;
			// Alarms need both the image-info object and an embedded control movie; if either is
			// missing the result is false.
			if (_imageInfoRomulus != null && this.ContainsEmbeddedControlMovie())
			{
				result = 1;
			}
			else
			{
				result = 0;
			}
			return (byte)result != 0;
		}

		[return: MarshalAs(UnmanagedType.U1)]
		public override bool IsBlendingLevelAdjustmentSupported()
		{
			int result;
			if (base.IsBlendingLevelAdjustmentSupported() && _imageInfoRomulus != null)
			{
				result = 1;
			}
			else
			{
				result = 0;
			}
			return (byte)result != 0;
		}

		public override int GetImageTypeCompatibleBlendingLevelValueForFullIR()
		{
			// 255 is the blending value for the IR image alone and 0 (next method) is the value
			// for the visible-light image alone. The getter below falls back to 255.
			return 255;
		}

		public override int GetImageTypeCompatibleBlendingLevelValueForFullVL()
		{
			return 0;
		}

		protected override int GetImageTypeCompatibleBlendingLevelValue_ImageTypeSpecific()
		{
			// When blending is unsupported or no image info exists, the full-IR value is returned,
			// so callers always get a level in the 0 to 255 range.
			if (this.IsBlendingLevelAdjustmentSupported())
			{
				IIRImageInfoV1 imageInfoRomulus = _imageInfoRomulus;
				if (imageInfoRomulus != null)
				{
					return imageInfoRomulus.GetAlphaLevel();
				}
			}
			return this.GetImageTypeCompatibleBlendingLevelValueForFullIR();
		}

		protected override void SetImageTypeCompatibleBlendingLevelValue_ImageTypeSpecific(byte blendingLevelValue)
		{
			// When blending is unsupported this is a silent no-op rather than an error.
			if (this.IsBlendingLevelAdjustmentSupported())
			{
				IIRImageInfoV1 imageInfoRomulus = _imageInfoRomulus;
				if (imageInfoRomulus != null)
				{
					imageInfoRomulus.SetAlphaLevel(blendingLevelValue);
				}
			}
		}

		protected override Size GetStandardTargetImageSize()
		{
			// Width 480 and height 640, a portrait frame; GetStandardPIPImageSize passes the same
			// size to the video segment.
			return new Size(480, 640);
		}

		protected override Size GetStandardPIPImageSize()
		{
			Size size = this.GetStandardTargetImageSize();
			// Without an embedded control movie the PIP size equals the full target size. With
			// one, the video segment reports the PIP area that fits inside a 480x640 target.
			if (this.ContainsEmbeddedControlMovie())
			{
				Size target = new Size(480, 640);
				size = _videoSegment.op_MemberSelection().GetPIPAreaSize(target);
			}
			return new Size(size.Width, size.Height);
		}

		public override byte[] GetMovieBlob(ref Size nativeMovieDimensions)
		{
			// The dimensions are set to -1 x -1 first, so a movie without a video segment returns
			// null together with that size rather than leaving the caller's old value.
			nativeMovieDimensions = new Size(-1, -1);
			byte[] result = null;
			if (null != _videoSegment.GetHandle())
			{
				result = _videoSegment.op_MemberSelection().GetMovieBlob(ref nativeMovieDimensions);
			}
			return result;
		}

		public override FILE_TYPE GetFileType()
		{
			return FILE_TYPE.IRVIDEO;
		}

		[return: MarshalAs(UnmanagedType.U1)]
		public override bool GetOverlays(int frameIndex, OverlayFrameChoice frameChoice, Rectangle displayRect, ref IImageFrame[] frameArray, TemperatureUnit units)
		{
			// This image type produces no overlays: the array argument is left unchanged and false
			// is returned, and the overload below returns null.
			return false;
		}

		public override IImageFrame[] GetOverlays(int frameIndex, OverlayFrameChoice frameChoice, Rectangle displayRect, TemperatureUnit units)
		{
			return null;
		}

		public override FrameMapEntry[] GetFrameMap()
		{
			FrameMapEntry[] result = null;
			if (null != _videoSegment.GetHandle())
			{
				// Encoded-frame flag values below 3 are passed on as Motion JPEG. The frame map
				// needs both the video segment and the frame-map segment; otherwise the result is
				// null.
				bool bIsMotionJPEG = _videoSegment.op_MemberSelection().ReadEncodedVideoFrameMapFlags() < 3U;
				if (null != _frameMapSegment.GetHandle())
				{
					result = _frameMapSegment.op_MemberSelection().GetFrameMap(bIsMotionJPEG);
				}
			}
			return result;
		}

		protected override Size GetTIDeviceIRModelSensorSize_ImageTypeSpecific()
		{
			return _irSensor.GetHandle().GetSize();
		}

		protected override Size GetTIDeviceVLSensorSize_ImageTypeSpecific()
		{
			return new Size((int)_cameraInfoRomulus.GetVLSensorWidth(), (int)_cameraInfoRomulus.GetVLSensorHeight());
		}

		protected override void CheckRadiometryCoefficients_ImageTypeSpecific()
		{
			// Throws if image info is missing. A display unit other than Fahrenheit, Celsius or
			// Kelvin is replaced with Celsius, so later conversions always see one of those three
			// units.
			IIRImageInfoV1 imageInfoRomulus = _imageInfoRomulus;
			if (imageInfoRomulus == null)
			{
				throw new ApplicationException("");
			}
			TemperatureUnit temperatureUnit = imageInfoRomulus.GetDisplayTemperatureUnits();
			switch (temperatureUnit)
			{
			case TemperatureUnit.Fahrenheit:
			case TemperatureUnit.Celsius:
			case TemperatureUnit.Kelvin:
				break;
			default:
				_imageInfoRomulus.SetDisplayTemperatureUnits(TemperatureUnit.Celsius);
				break;
			}
			// Keeps this object reachable until the unit check finishes, so it cannot be collected
			// while the image-info calls are still running.
			GC.KeepAlive(this);
		}

		protected override string GetTIDeviceModelName_ImageTypeSpecific()
		{
			IIRCameraInfo3 cameraInfoRomulus = _cameraInfoRomulus;
			if (cameraInfoRomulus == null)
			{
				return null;
			}
			// A stored model name wins; only an empty or missing name falls back to the numeric
			// model ID.
			string modelName = cameraInfoRomulus.GetModelName();
			if (!string.IsNullOrEmpty(modelName))
			{
				return modelName;
			}
			ushort ti_DEVICE_MODEL_ID = (ushort)_cameraInfoRomulus.GetTIDeviceModelID();
			// The ID is taken relative to 130: IDs 130 and 132 give the first name, and 131 and
			// 133 give the second. Any other ID gives the series name, including IDs below 130,
			// which go negative here.
			switch (ti_DEVICE_MODEL_ID - 130)
			{
			case 0:
			case 2:
				return "Ti32";
			case 1:
			case 3:
				return "TiR32";
			default:
				return "Ti32 Series";
			}
		}

		protected override string GetTIDeviceSerialNumber_ImageTypeSpecific()
		{
			IIRCameraInfo3 cameraInfoRomulus = _cameraInfoRomulus;
			string result;
			if (cameraInfoRomulus == null)
			{
				result = null;
			}
			else
			{
				result = cameraInfoRomulus.GetTIDeviceSerialNumberString();
			}
			return result;
		}

		protected override long GetCaptureDateTimeInWindowsFormat_ImageTypeSpecific()
		{
			return _imageInfoRomulus.GetImageTimestampInWindowsFormat();
		}

		protected override TemperatureUnit GetDefaultTempUnits_ImageTypeSpecific()
		{
			return _imageInfoRomulus.GetDisplayTemperatureUnits();
		}

		protected override void SetDefaultTempUnits_ImageTypeSpecific(TemperatureUnit desiredTempUnits)
		{
			_imageInfoRomulus.SetDisplayTemperatureUnits(desiredTempUnits);
		}

		[return: MarshalAs(UnmanagedType.U1)]
		protected virtual bool UpdateTDataSegments()
		{
			return false;
		}

		protected override float GetEmissivity_ImageTypeSpecific()
		{
			return _imageInfoRomulus.GetEmissivity();
		}

		protected override float SetEmissivity_ImageTypeSpecific(float emissivity)
		{
			// The value goes to both _imageInfoRomulus and _iiFlexCam. The value read back from
			// _imageInfoRomulus is returned, so the caller sees what that store actually holds.
			_imageInfoRomulus.SetEmissivity(emissivity);
			_iiFlexCam.op_MemberSelection().SetEmissivity(emissivity);
			this.UpdateTDataSegments();
			return _imageInfoRomulus.GetEmissivity();
		}

		protected override float GetTransmissionCorrectionCoefficient_ImageTypeSpecific()
		{
			// The transmission coefficient is kept in _iiFlexCam's emissivity field, so
			// SetEmissivity_ImageTypeSpecific also overwrites it with the emissivity value.
			return _iiFlexCam.op_MemberSelection().GetEmissivity();
		}

		protected override float SetTransmissionCorrectionCoefficient_ImageTypeSpecific(float emissivity)
		{
			// Unlike the emissivity setter, this writes only to _iiFlexCam and leaves the
			// emissivity in _imageInfoRomulus unchanged.
			_iiFlexCam.op_MemberSelection().SetEmissivity(emissivity);
			this.UpdateTDataSegments();
			return _iiFlexCam.op_MemberSelection().GetEmissivity();
		}

		protected override float GetBackgroundTempC_ImageTypeSpecific()
		{
			return _imageInfoRomulus.GetBgTempC();
		}

		protected override float SetBackgroundTempC_ImageTypeSpecific(float bgTempC)
		{
			// Same pattern as the emissivity setter: both stores are written, then the value is
			// read back from _imageInfoRomulus.
			_imageInfoRomulus.SetBgTempC(bgTempC);
			_iiFlexCam.op_MemberSelection().SetBgTempC(bgTempC);
			this.UpdateTDataSegments();
			return _imageInfoRomulus.GetBgTempC();
		}

		protected override IRLENS_TYPE GetIRLensType_ImageTypeSpecific()
		{
			return _imageInfoRomulus.GetIRLensType();
		}

		protected override string GetIRLensDescription_ImageTypeSpecific()
		{
			IIRImageInfoV1 imageInfoRomulus = _imageInfoRomulus;
			string result;
			if (imageInfoRomulus == null)
			{
				// Missing image info yields an empty string rather than null, unlike the
				// model-name and serial-number getters, which return null when camera info is
				// missing.
				result = string.Empty;
			}
			else
			{
				result = imageInfoRomulus.GetIRLensDescription();
			}
			return result;
		}

		protected override string GetIRLensSerialNumber_ImageTypeSpecific()
		{
			IIRImageInfoV1 imageInfoRomulus = _imageInfoRomulus;
			string result;
			if (imageInfoRomulus == null)
			{
				result = string.Empty;
			}
			else
			{
				result = imageInfoRomulus.GetIRLensSerialNumber();
			}
			return result;
		}

		protected override IRLENS_TYPE GetAddOnIRLensType_ImageTypeSpecific()
		{
			// No add-on lens data exists for this image type, so the three add-on getters return
			// the undefined lens type or empty strings.
			return IRLENS_TYPE.IRLENS_TYPE_UNDEFINED;
		}

		protected override string GetAddOnIRLensDescription_ImageTypeSpecific()
		{
			return string.Empty;
		}

		protected override string GetAddOnIRLensSerialNumber_ImageTypeSpecific()
		{
			return string.Empty;
		}

		[return: MarshalAs(UnmanagedType.U1)]
		protected override bool IsPIPModeSupported_CameraSpecific()
		{
			int result;
			// PIP support here, and PIP requirement below, both need agreement from the video
			// segment and the image info.
			if (_videoSegment.op_MemberSelection().IsPIPModeSupported() && _imageInfoRomulus.IsPIPModeSupported())
			{
				result = 1;
			}
			else
			{
				result = 0;
			}
			return (byte)result != 0;
		}

		[return: MarshalAs(UnmanagedType.U1)]
		protected override bool IsPIPModeRequired_CameraSpecific()
		{
			int result;
			if (_videoSegment.op_MemberSelection().IsPIPModeRequired() && _imageInfoRomulus.IsPIPModeRequired())
			{
				result = 1;
			}
			else
			{
				result = 0;
			}
			return (byte)result != 0;
		}

		[return: MarshalAs(UnmanagedType.U1)]
		protected override bool IsFSModeRequired_CameraSpecific()
		{
			// Full-screen mode is required when PIP is unsupported or when the image's PIP mode
			// flag is off.
			return !this.IsPIPModeSupported_CameraSpecific() || !_imageInfoRomulus.GetPIPModeFlag();
		}

		[return: MarshalAs(UnmanagedType.U1)]
		protected override bool GetPIPMode_ImageTypeSpecific()
		{
			return _imageInfoRomulus.GetPIPMode();
		}

		protected override void SetPIPMode_ImageTypeSpecific([MarshalAs(UnmanagedType.U1)] bool pipMode)
		{
			_imageInfoRomulus.SetPIPMode(pipMode);
		}

		protected override IIRPaletteData GetPaletteData_ImageTypeSpecific()
		{
			// Reads the ST_PALETTE_INFO segment; a movie without that segment has no palette data,
			// and the result is null.
			IPaletteDataContainer paletteDataContainer = this.ReadPaletteSegment(SegmentType.ST_PALETTE_INFO, null);
			IIRPaletteData result;
			if (paletteDataContainer == null)
			{
				result = null;
			}
			else
			{
				result = paletteDataContainer.GetPaletteData();
			}
			return result;
		}

		protected override ITempAlarmData GetTempAlarmData_ImageTypeSpecific()
		{
			// Alarm data is offered only when the movie has an embedded control movie and supports
			// blending. In that case a missing palette segment or missing alarm data throws
			// instead of returning null.
			if (this.ContainsEmbeddedControlMovie() && this.IsBlendingLevelAdjustmentSupported())
			{
				IPaletteDataContainer paletteDataContainer = this.ReadPaletteSegment(SegmentType.ST_PALETTE_INFO, null);
				ITempAlarmData tempAlarmData;
				if (paletteDataContainer == null)
				{
					tempAlarmData = null;
				}
				else
				{
					tempAlarmData = paletteDataContainer.GetTempAlarmData();
				}
				ITempAlarmData tempAlarmData2 = tempAlarmData;
				if (tempAlarmData2 == null)
				{
					throw new ApplicationException("tempAlarmData");
				}
				return tempAlarmData2;
			}
			return null;
		}

		protected override int EnsureColorAlarmsSegmentPresence()
		{
			// Returns 0 at once if the alarm proxy already exists, so repeated calls do not
			// rebuild it.
			if (_colorAlarmSettings.GetHandle() != null)
			{
				return 0;
			}
			IPaletteDataContainer paletteDataContainer = this.ReadPaletteSegment(SegmentType.ST_PALETTE_INFO, null);
			if (paletteDataContainer != null)
			{
				ITempAlarmData tempAlarmData = paletteDataContainer.GetTempAlarmData();
				if (tempAlarmData != null)
				{
					try
					{
						// reset disposes any previous content before taking the new proxy. An
						// OutOfMemoryException leaves the holder empty, which leads to the 8
						// returned below.
						_colorAlarmSettings.reset(new TempAlarmScaleProxy(tempAlarmData));
					}
					catch (OutOfMemoryException)
					{
						_colorAlarmSettings.reset(null);
					}
					if (_colorAlarmSettings.GetHandle() != null)
					{
						return 0;
					}
					return 8;
				}
			}
			// 13 is returned when the palette segment or its alarm data is absent.
			return 13;
		}

		public virtual Rectangle GetCenterBoxRectangle()
		{
			Rectangle ret = _imageInfoRomulus.GetCenterBoxRectangle();
			return ret;
		}

		public virtual void SetCenterBoxAverageTemperature(float value)
		{
			_imageInfoRomulus.SetCenterBoxAverageTemperature(value);
		}

		public void NoOperation()
		{
		}

		[HandleProcessCorruptedStateExceptions]
		protected override void Dispose([MarshalAs(UnmanagedType.U1)] bool disposing)
		{
			if (disposing)
			{
				// The base is disposed first, and the finally block still releases the
				// palette-scale holder if base disposal throws. The disposing-false path leaves
				// the holder alone.
				try
				{
					base.Dispose(true);
				}
				finally
				{
					this._internalPaletteScaleSetupView.Dispose();
				}
			}
			else
			{
				base.Dispose(false);
			}
		}

		protected Selmetra.Thermography.IRData.IIRCameraInfo3 _cameraInfoRomulus;

		protected IIRImageInfoV1 _imageInfoRomulus;

		/// <summary>
		/// Owns one IRPaletteScaleProxyRomulusInternal through HandleHolder4 and is disposed in
		/// Dispose.
		/// </summary>
		protected readonly HandleHolder4 _internalPaletteScaleSetupView;

		/// <summary>
		/// A palette-scale view over an IIRPaletteData that fixes the palette size and
		/// ultra-contrast support for this camera type. It looks up minimum auto-scale spans
		/// through the owner image's IR sensor.
		/// </summary>
		internal class IRPaletteScaleProxyRomulusInternal : IRPaletteScaleProxy
		{
			public IRPaletteScaleProxyRomulusInternal(IRMovieObjectBase ownerImage, IIRPaletteData irPaletteData, [MarshalAs(UnmanagedType.U1)] bool privatePaletteScaleSetupView) : base(irPaletteData)
			{
				this._ownerImage = ownerImage;
				this._privatePaletteScaleSetupView = privatePaletteScaleSetupView;
			}

			public override uint ReadPaletteSizeField()
			{
				// Fixed at 239, whatever the underlying palette data stores.
				return 239U;
			}

			[return: MarshalAs(UnmanagedType.U1)]
			public override bool ReadUltraContrastModeField()
			{
				bool ultraContrastMode = base.ReadUltraContrastModeField();
				if (!this._privatePaletteScaleSetupView || !ultraContrastMode)
				{
					return ultraContrastMode;
				}
				return ultraContrastMode;
			}

			[return: MarshalAs(UnmanagedType.U1)]
			public override bool ReadUltraContrastModeSupported()
			{
				return true;
			}

			public override float ReadMinPaletteSpanCForAutoScaleMode()
			{
				// In ultra-contrast mode the base rule applies. Otherwise the minimum span in
				// degrees Celsius depends on the calibration range class and the palette, doubling
				// from class 1 to class 2 and again to class 3. For example, high contrast gives
				// 10, 20 and 40, and grayscale gives 6, 12 and 24.
				if (this.ReadUltraContrastModeField())
				{
					return base.ReadMinPaletteSpanCForAutoScaleMode();
				}
				IR_PALETTE ir_PALETTE = (IR_PALETTE)this.ReadPaletteSchemeField();
				CAL_RANGE_CLASSIFIER calRangeClassifier = this._ownerImage.GetIRSensor().GetCalRangeClassifier(-1);
				switch (calRangeClassifier)
				{
				case CAL_RANGE_CLASSIFIER.CAL_RANGE_CLASS_0:
				case CAL_RANGE_CLASSIFIER.CAL_RANGE_CLASS_1:
					switch (ir_PALETTE)
					{
					case IR_PALETTE.GRAYSCALE:
					case IR_PALETTE.GRAYSCALE_INVERTED:
						return 6f;
					case IR_PALETTE.BLUE_RED:
						return 7f;
					case IR_PALETTE.HIGH_CONTRAST:
						return 10f;
					case IR_PALETTE.HOT_METAL:
					case IR_PALETTE.IRONBOW:
					case IR_PALETTE.AMBER:
					case IR_PALETTE.AMBER_INVERTED:
						return 6f;
					default:
						// Palettes not listed, and range classes other than 0 to 3, fall back to
						// the base class value.
						return base.ReadMinPaletteSpanCForAutoScaleMode();
					}
				case CAL_RANGE_CLASSIFIER.CAL_RANGE_CLASS_2:
					switch (ir_PALETTE)
					{
					case IR_PALETTE.GRAYSCALE:
						return 12f;
					case IR_PALETTE.GRAYSCALE_INVERTED:
						return 12f;
					case IR_PALETTE.BLUE_RED:
						return 14f;
					case IR_PALETTE.HIGH_CONTRAST:
						return 20f;
					case IR_PALETTE.HOT_METAL:
						return 12f;
					case IR_PALETTE.IRONBOW:
						return 12f;
					case IR_PALETTE.AMBER:
						return 12f;
					case IR_PALETTE.AMBER_INVERTED:
						return 12f;
					default:
						return base.ReadMinPaletteSpanCForAutoScaleMode();
					}
				case CAL_RANGE_CLASSIFIER.CAL_RANGE_CLASS_3:
					switch (ir_PALETTE)
					{
					case IR_PALETTE.GRAYSCALE:
						return 24f;
					case IR_PALETTE.GRAYSCALE_INVERTED:
						return 24f;
					case IR_PALETTE.BLUE_RED:
						return 28f;
					case IR_PALETTE.HIGH_CONTRAST:
						return 40f;
					case IR_PALETTE.HOT_METAL:
						return 24f;
					case IR_PALETTE.IRONBOW:
						return 24f;
					case IR_PALETTE.AMBER:
						return 24f;
					case IR_PALETTE.AMBER_INVERTED:
						return 24f;
					default:
						return base.ReadMinPaletteSpanCForAutoScaleMode();
					}
				default:
					return base.ReadMinPaletteSpanCForAutoScaleMode();
				}
			}

			public override IIRPaletteData GetIRPaletteData()
			{
				// Returns the proxy itself, so consumers read palette fields through these
				// overrides (such as the fixed palette size) rather than directly from the wrapped
				// data.
				return this;
			}

			[HandleProcessCorruptedStateExceptions]
			protected override void Dispose([MarshalAs(UnmanagedType.U1)] bool disposing)
			{
				if (disposing)
				{
					base.Dispose(true);
				}
				else
				{
					base.Dispose(false);
				}
			}

			/// <summary>
			/// Used to reach the owning movie's IR sensor for the calibration range class.
			/// </summary>
			public IRMovieObjectBase _ownerImage;

			public bool _privatePaletteScaleSetupView;
		}
	}
}
