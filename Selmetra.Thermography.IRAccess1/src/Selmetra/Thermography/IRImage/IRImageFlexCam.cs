/*
 * Answers the image base class's camera-specific queries for the FlexCam family by reading the
 * shared sensor, control image, camera info, palette and upgraded-features handles. PrepareForSave
 * copies current sensor, palette and alarm state into the upgraded-features block, and
 * GetPaletteData copies the ultra contrast flag back out of it. Radiometry checks repair display
 * units, emissivity and background temperature in place. The device serial number is decoded once
 * from camera info and cached in a string handle that Dispose releases after the base class.
 */
using System;
using System.Drawing;
using System.Globalization;
using System.Runtime.ExceptionServices;
using System.Runtime.InteropServices;

using Selmetra.Thermography.IRAccess;
using Selmetra.Thermography.IRAccess1;
using Selmetra.Thermography.IRData;
using Selmetra.Thermography.IS2;
using ClrMarshal;

namespace Selmetra.Thermography.IRImage
{
	internal partial class IRImageFlexCam : IRImageBase
	{
		/// <summary>
		/// Caches the decoded serial number; it stays null until
		/// GetTIDeviceSerialNumber_ImageTypeSpecific first builds it.
		/// </summary>
		private readonly StringHandle _tiDeviceSerialNumber_;

		public override IR_CAMERA_FAMILY GetIRCameraFamily()
		{
			return IR_CAMERA_FAMILY.FLEXCAM;
		}

		public override Rectangle GetCenterPointIRSensorLocation()
		{
			var iiIRSensor = _irSensor.GetHandle();
			// Returns a 2x2 box just up and left of the sensor centre, e.g. a 160x120 sensor gives
			// (79, 59, 2, 2).
			var rectangle = new Rectangle((iiIRSensor.GetWidth() >> 1) - 1, (iiIRSensor.GetHeight() >> 1) - 1, 2, 2);
			return rectangle;
		}

		public override void PrepareForSave([MarshalAs(UnmanagedType.U1)] bool persistingToDisk)
		{
			if (_upgradedFeatures.GetHandle() != null)
			{
				var iiIRSensor = _irSensor.GetHandle();
				UpgradedFeatures_SetTransmissionCorrectionCoefficient(
					_upgradedFeatures.GetHandle(), iiIRSensor.GetTransmissionCorrectionCoeff());

				UpgradedFeatures_SetUltraContrastModeFlag(
                    _upgradedFeatures.GetHandle(),
                    _paletteSettings.op_MemberSelection().GetIRPaletteData().ReadUltraContrastModeField());
                // Alarm isotherm settings are copied only when a color alarm block exists; the
                // other two values are written whenever upgraded features exist.
                if (_colorAlarmSettings.GetHandle() != null)
                {
                    UpgradedFeatures_SetIsothermModeFlagForTemperatureAlarms(
                        _upgradedFeatures.GetHandle(), _colorAlarmSettings.op_MemberSelection().IsIsothermModeEnabled());

                    UpgradedFeatures_SetIsothermModeColorForTemperatureAlarms(
                        _upgradedFeatures.GetHandle(), _colorAlarmSettings.op_MemberSelection().GetIsothermModeColor(false));
                }
			}
		}

		protected override Size GetStandardTargetImageSize()
		{
			var irSensorWidth = _irSensor.GetHandle().GetWidth();
			// Sensor widths 160 and 320 both map to 640x480; any other width yields an empty size.
			switch (irSensorWidth)
			{
				case 160:
					return new Size(640, 480);
				case 320:
					return new Size(640, 480);
			}

			return new Size(0, 0);
		}

		protected override Size GetStandardPIPImageSize()
		{
			// An image with no embedded control image always reports an empty PIP size.
			if (ContainsEmbeddedControlImage())
			{
				var irSensorWidth = _irSensor.GetHandle().GetWidth();
				switch (irSensorWidth)
				{
					case 160:
						return new Size(320, 240);
					case 320:
						return new Size(320, 240);
				}
			}
			return new Size(0, 0);
		}

		public override CompassData CompassInfo
		{
			get
			{
				return null;
			}
		}

		protected override Size GetTIDeviceIRModelSensorSize_ImageTypeSpecific()
		{
			return _irSensor.GetHandle().GetSize();
		}

		protected override Size GetTIDeviceVLSensorSize_ImageTypeSpecific()
		{
			return new Size((int)_controlImage.GetHandle().GetWidth(), (int)_controlImage.GetHandle().GetHeight());
		}

		protected override void CheckRadiometryCoefficients_ImageTypeSpecific()
		{
			if (_iiFlexCam.GetHandle() == null)
			{
				throw new ApplicationException("");
			}

			// Absolute zero in Celsius, written only when the stored background temperature fails
			// validation.
			const float defaultBackgroundTempC = -273.15f;

			var temperatureUnit = _iiFlexCam.op_MemberSelection().GetDisplayTemperatureUnits();

			// Unknown display units are overwritten with Celsius in the image data itself, not
			// just in the returned value.
			switch (temperatureUnit)
			{
				case TemperatureUnit.Celsius:
				case TemperatureUnit.Fahrenheit:
				case TemperatureUnit.Kelvin:
					break;

				default:
					_iiFlexCam.op_MemberSelection().SetDisplayTemperatureUnits(TemperatureUnit.Celsius);
					break;
			}

			var emissivity = _iiFlexCam.op_MemberSelection().GetEmissivity();
			var bgTempC = _iiFlexCam.op_MemberSelection().GetBgTempC();

			// NaN or infinity in either value aborts with an exception and nothing is written;
			// otherwise emissivity is normalized and stored back.
			if (!float.IsNaN(emissivity) && !float.IsInfinity(emissivity) &&
				!float.IsNaN(bgTempC) && !float.IsInfinity(bgTempC))
			{
				TempHelpers.NormalizeEmissivity(ref emissivity);
				_iiFlexCam.op_MemberSelection().SetEmissivity(emissivity);

				if (!TempHelpers.IsValidTempC(bgTempC))
				{
					_iiFlexCam.op_MemberSelection().SetBgTempC(defaultBackgroundTempC);
				}

				// Keeps this instance reachable until the native setters above have finished.
				GC.KeepAlive(this);
			}
			else
			{
				throw new ApplicationException("em/bgTempC");
			}
		}

		protected override int GetTIDeviceCalibrationRun_ImageTypeSpecific()
		{
			if (_cameraInfo.GetHandle() == null)
			{
				return 0;
			}

			// Masking with int.MaxValue keeps the low 31 bits, so the result is never negative.
			return (int)(_cameraInfo.op_MemberSelection().GetEncodedCalibrationDate64() & int.MaxValue);
		}

		protected override string GetTIDeviceModelName_ImageTypeSpecific()
		{
			if (_cameraInfo.GetHandle() == null)
			{
				return null;
			}

			return _cameraInfo.op_MemberSelection().GetModelName();
		}

		protected override string GetTIDeviceSerialNumber_ImageTypeSpecific()
		{
			if (_cameraInfo.GetHandle() == null)
			{
				return null;
			}

			// A missing camera info block returns null before the cache is consulted; once built,
			// the cached string is returned without decoding again.
			var theResultString = _tiDeviceSerialNumber_.get();
			if (theResultString != null)
			{
				return theResultString;
			}

			var serialNumberEncoded = _cameraInfo.op_MemberSelection().GetEncodedSerialNumber64();

			// Bits 48–63 feed the first group, bits 40–47 the second, and the low 32 bits the
			// third.
			var dataForFirstNumberGroup = (UInt32)(serialNumberEncoded >> 48) & 0xFFFFu;
			var dataForSecondNumberGroup = (UInt32)(serialNumberEncoded >> 40) & 0xFFu;
			var dataForThirdNumberGroup = (UInt32)serialNumberEncoded;

			var ciFormatInfo = NumberFormatInfo.InvariantInfo;
			var sasBuilder = new System.Text.StringBuilder();

			var thirdNumberGroup = dataForThirdNumberGroup;
			var secondNumberGroup = dataForSecondNumberGroup;
			// Keeps only the last two decimal digits, e.g. 1234 becomes 34.
			var firstNumberGroup = dataForFirstNumberGroup - ((dataForFirstNumberGroup / 100) * 100);

			{
				// With first 1234, second 5 and third 42 this builds "34" + "05" + "042" =
				// "3405042"; "d3" pads but never truncates a longer third group.
				sasBuilder.Append(firstNumberGroup.ToString("d2", ciFormatInfo));
				sasBuilder.Append(secondNumberGroup.ToString("d2", ciFormatInfo));
				sasBuilder.Append(thirdNumberGroup.ToString("d3", ciFormatInfo));

				_tiDeviceSerialNumber_.reset(sasBuilder.ToString());
				return _tiDeviceSerialNumber_.get();
			}
		}

        protected override long GetCaptureDateTimeInWindowsFormat_ImageTypeSpecific()
		{
			return _cameraInfo.op_MemberSelection().GetImageTimestampInWindowsFormat();
		}

		protected override float GetBackgroundTempC_ImageTypeSpecific()
		{
			var bgTempC = _iiFlexCam.op_MemberSelection().GetBgTempC();
			return bgTempC;
		}

		protected override float SetBackgroundTempC_ImageTypeSpecific(float bgTempC)
		{
			_iiFlexCam.op_MemberSelection().SetBgTempC(bgTempC);

			return _iiFlexCam.op_MemberSelection().GetBgTempC(); 
		}

		protected override IRLENS_TYPE GetIRLensType_ImageTypeSpecific()
		{
			if (ContainsEmbeddedControlImage())
			{
				// Maps the stored lens codes 0, 1 and 2; any other code falls through to the
				// exception at the end.
				var iiControlImageFlexCam = (ControlImageFlexCam)_controlImage.GetHandle();
				var lensTypeValue = iiControlImageFlexCam.GetIRLensType();
				switch (lensTypeValue)
				{
					case 0:
						return IRLENS_TYPE.WIDE_ANGLE_9_MM;

					case 1:
                        return IRLENS_TYPE.FFC;

					case 2:
						return IRLENS_TYPE.WIDE_ANGLE_16MM;
				}
			}
			else
			{
				// Without a control image the lens is inferred from its description: "10" gives
				// WIDE_ANGLE_9_MM, "54" gives WIDE_ANGLE_16MM, and any other non-empty text gives
				// FFC. A null or empty description throws.
				var iiIRSensorDescription = GetIRLensDescription();

				if (!string.IsNullOrEmpty(iiIRSensorDescription))
                {
                    if (iiIRSensorDescription.Length > 0)
                    {
                        if (iiIRSensorDescription.IndexOf("10", StringComparison.OrdinalIgnoreCase) >= 0)
                        {
                            return IRLENS_TYPE.WIDE_ANGLE_9_MM;
                        }

                        if (iiIRSensorDescription.IndexOf("54", StringComparison.OrdinalIgnoreCase) >= 0)
                        {
                            return IRLENS_TYPE.WIDE_ANGLE_16MM;
                        }


                    }
                    return IRLENS_TYPE.FFC;
                }
			}

			throw new ApplicationException("IRLensType");
		}

		protected override IIRPaletteData GetPaletteData_ImageTypeSpecific()
		{
			IIRPaletteData iiIRPaletteData;
			if (_iiFlexCam.GetHandle() == null)
			{
				iiIRPaletteData = null;
			}
			else
			{
				iiIRPaletteData = _iiFlexCam.op_MemberSelection().GetPaletteData();
			}

			// The ultra contrast flag held in upgraded features overwrites the palette's own
			// field, the reverse of the copy made in PrepareForSave.
			if (iiIRPaletteData != null && 
                _upgradedFeatures.GetHandle() != null)
            {
                iiIRPaletteData.WriteUltraContrastModeField(UpgradedFeatures_GetUltraContrastModeFlag(_upgradedFeatures.GetHandle()));
            }
			
			return iiIRPaletteData;
		}

		protected IControlImageFlexCam GetControlImage()
		{
			// A negative segment index means no FlexCam control image segment exists.
			var segmentNumber = _loader.GetLoader().FindFirstSegmentOfType(SegmentType.ST_CONTROL_IMAGE_FLEXCAM);
			if (segmentNumber < 0)
			{
				return null;
			}

			return _loader.GetLoader().GetControlImageSegmentFlexCamAt(segmentNumber);
		}

		[return: MarshalAs(UnmanagedType.U1)]
		protected override bool GetPIPMode_ImageTypeSpecific()
		{
			// Assumes the control image handle is a ControlImageFlexCam; the cast throws
			// otherwise.
			return ((ControlImageFlexCam)_controlImage.GetHandle()).GetPIPMode();
		}

		protected override void SetPIPMode_ImageTypeSpecific([MarshalAs(UnmanagedType.U1)] bool pipMode)
		{
			((ControlImageFlexCam)_controlImage.GetHandle()).SetPIPMode(pipMode);
		}

        protected override int GetImageTypeCompatibleBlendingLevelValue_ImageTypeSpecific()
		{
			// When blending adjustment is unsupported, the full-IR value is reported and the
			// setter below ignores writes.
			if (!IsBlendingLevelAdjustmentSupported())
			{
				return GetImageTypeCompatibleBlendingLevelValueForFullIR();
			}

            return ((ControlImageFlexCam)_controlImage.GetHandle()).GetAlphaLevel();
        }

		protected override void SetImageTypeCompatibleBlendingLevelValue_ImageTypeSpecific(byte blendingLevelValue)
		{
			if (IsBlendingLevelAdjustmentSupported())
			{
				((ControlImageFlexCam)_controlImage.GetHandle()).SetAlphaLevel(blendingLevelValue);
			}
		}

        public void NoOpFlexCam()
		{ }

		[HandleProcessCorruptedStateExceptions]
		protected override void Dispose([MarshalAs(UnmanagedType.U1)] bool disposing)
		{
			if (disposing)
			{
				// The finally makes sure the serial number handle is released even if base
				// disposal throws.
				try
				{
					base.Dispose(true);
				}
				finally
				{
					((IDisposable)_tiDeviceSerialNumber_).Dispose();
				}
				return;
			}
			// On the non-disposing path only the base class runs; the string handle is left alone.
			base.Dispose(false);
		}
	}
}
