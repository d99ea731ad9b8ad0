/*
 * Answers the image base class's camera-specific queries for the Gladiator family, reading
 * radiometry, timestamp, PIP mode and alpha level from the simple image info held in _iiGladiator.
 * Palette data comes from a dedicated Gladiator palette segment and is merged with the ultra
 * contrast flag from upgraded features. Other differences from FlexCam: a fixed visible-light
 * sensor size, a single lens type, and a four-digit third group in the decoded serial number. The
 * cached serial string is released after base disposal.
 */
using System;
using System.Drawing;
using System.Globalization;
using System.Runtime.ExceptionServices;
using System.Runtime.InteropServices;

using Selmetra.Thermography.IRAccess;
using Selmetra.Thermography.IRData;
using Selmetra.Thermography.IS2;
using ClrMarshal;

namespace Selmetra.Thermography.IRImage
{
    internal partial class IRImageGladiator : IRImageBase
	{
        /// <summary>
        /// Holds the decoded serial number after its first computation; null until then.
        /// </summary>
        private readonly StringHandle _tiDeviceSerialNumber_;

        private IIRSimpleImageInfo _iiGladiator;

        public override IR_CAMERA_FAMILY GetIRCameraFamily()
		{
			return IR_CAMERA_FAMILY.TI_GLADIATOR;
		}

		public override unsafe Rectangle GetCenterPointIRSensorLocation()
		{
            // The centre point comes from the image info itself, returned as a zero-size rectangle
            // at that coordinate.
            var center_point_coordinate = _iiGladiator.GetCenterpoint(null);
			return new Rectangle(center_point_coordinate.X, center_point_coordinate.Y, 0, 0);
		}

		protected override Size GetStandardTargetImageSize()
		{
			const int targetImageWidth = 640;
			const int targetImageHeight = 480;
			var cameraSensorSize = GetTIDeviceIRModelSensorSize_ImageTypeSpecific();

			// A square sensor gets a 480x480 target; any other aspect gets 640x480.
			if (cameraSensorSize.Width == cameraSensorSize.Height)
			{
				return new Size(targetImageHeight, targetImageHeight);
			}
			return new Size(targetImageWidth, targetImageHeight);
		}

		protected override Size GetStandardPIPImageSize()
		{
            // Defaults to the target size; with an embedded control image the control image
            // derives the PIP area from the IR sensor size.
            var targetImageSize = GetStandardTargetImageSize();
			if (ContainsEmbeddedControlImage())
			{
				var sensorSize = GetTIDeviceIRModelSensorSize_ImageTypeSpecific();
				targetImageSize = _controlImage.GetHandle().GetPIPAreaSize(sensorSize);
			}
			
			return targetImageSize;
		}

		protected override Size GetTIDeviceIRModelSensorSize_ImageTypeSpecific()
		{
			return _irSensor.GetHandle().GetSize();
		}

		protected override Size GetTIDeviceVLSensorSize_ImageTypeSpecific()
		{
			// Reported regardless of whether a control image is present.
			return new Size(1600, 1200);
		}

		protected override void CheckRadiometryCoefficients_ImageTypeSpecific()
		{
			var iiGladiator = _iiGladiator;

			// Checked before any access; the remaining steps repair units, emissivity and
			// background temperature in place.
			if (iiGladiator == null)
			{
				throw new ApplicationException("");
			}

			const float defaultBackgroundTempC = -273.15f;

			var temperatureUnit = iiGladiator.GetDisplayTemperatureUnits();

			// Unknown units are replaced with Celsius in the stored image info.
			switch (temperatureUnit)
			{
				case TemperatureUnit.Celsius:
				case TemperatureUnit.Fahrenheit:
				case TemperatureUnit.Kelvin:
					break;

				default:
					_iiGladiator.SetDisplayTemperatureUnits(TemperatureUnit.Celsius);
					break;
			}

			var emissivity = _iiGladiator.GetEmissivity();
			var bgTempC = _iiGladiator.GetBgTempC();

			// NaN or infinity in either value throws and leaves the data unchanged; otherwise
			// emissivity is normalized and stored.
			if (!float.IsNaN(emissivity) && !float.IsInfinity(emissivity) &&
				!float.IsNaN(bgTempC) && !float.IsInfinity(bgTempC))
			{
				TempHelpers.NormalizeEmissivity(ref emissivity);
				_iiGladiator.SetEmissivity(emissivity);

				if (!TempHelpers.IsValidTempC(bgTempC))
				{
					// -273.15 °C is absolute zero, used only when the stored value fails
					// validation.
					_iiGladiator.SetBgTempC(defaultBackgroundTempC);
				}

				GC.KeepAlive(this);
			}
			else
			{
				throw new ApplicationException("em/bgTempC");
			}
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
			// A missing camera info block returns null before the cache is checked.
			if (_cameraInfo.GetHandle() == null)
			{
				return null;
			}

			var theResultString = _tiDeviceSerialNumber_.get();
			if (theResultString != null)
			{
				return theResultString;
			}

			var serialNumberEncoded = _cameraInfo.op_MemberSelection().GetEncodedSerialNumber64();

			// Same bit layout as the other camera families: bits 48–63, bits 40–47 and the low 32
			// bits.
			var dataForFirstNumberGroup = (UInt32)(serialNumberEncoded >> 48) & 0xFFFFu;
			var dataForSecondNumberGroup = (UInt32)(serialNumberEncoded >> 40) & 0xFFu;
			var dataForThirdNumberGroup = (UInt32)serialNumberEncoded;

			var ciFormatInfo = NumberFormatInfo.InvariantInfo;
			var sasBuilder = new System.Text.StringBuilder();

			// Keeps the last two decimal digits, e.g. 1234 becomes 34.
			var firstNumberGroup = dataForFirstNumberGroup - ((dataForFirstNumberGroup / 100) * 100);
			var secondNumberGroup = dataForSecondNumberGroup;
			var thirdNumberGroup = dataForThirdNumberGroup;
			{ 
				// With first 1234, second 5 and third 42 this builds "34" + "05" + "0042" =
				// "34050042".
				sasBuilder.Append(firstNumberGroup.ToString("d2", ciFormatInfo));
				sasBuilder.Append(secondNumberGroup.ToString("d2", ciFormatInfo));
				sasBuilder.Append(thirdNumberGroup.ToString("d4", ciFormatInfo));

				_tiDeviceSerialNumber_.reset(sasBuilder.ToString());
				return _tiDeviceSerialNumber_.get();
			}
		}

        protected override long GetCaptureDateTimeInWindowsFormat_ImageTypeSpecific()
        {
            return _iiGladiator.GetImageTimestampInWindowsFormat();
        }

		protected override float GetEmissivity_ImageTypeSpecific()
		{
			var emissivity = _iiGladiator.GetEmissivity();
			return emissivity;
		}

		protected override float SetEmissivity_ImageTypeSpecific(float emissivity)
		{
			_iiGladiator.SetEmissivity(emissivity);
            _iiFlexCam.op_MemberSelection().SetEmissivity(emissivity);

			// Returns the value read back from the image info rather than the argument.
			return _iiGladiator.GetEmissivity();
		}

		protected override float GetBackgroundTempC_ImageTypeSpecific()
		{
			var bgTempC = _iiGladiator.GetBgTempC();
			return bgTempC;
		}

		protected override float SetBackgroundTempC_ImageTypeSpecific(float bgTempC)
		{
			_iiGladiator.SetBgTempC(bgTempC);
            _iiFlexCam.op_MemberSelection().SetBgTempC(bgTempC);

			return _iiGladiator.GetBgTempC();
		}

		protected override IRLENS_TYPE GetIRLensType_ImageTypeSpecific()
		{
			// Every Gladiator image reports the same lens type.
			return IRLENS_TYPE.INVERSE_GALILEO;
		}

        protected IControlImageDataRGB565 GetControlImage()
        {
            // A negative segment index means no Gladiator control image segment exists.
            var segmentNumber = _loader.GetLoader().FindFirstSegmentOfType(SegmentType.ST_CONTROL_IMAGE_GLADIATOR);
            if (segmentNumber < 0)
            {
                return null;
            }

            return _loader.GetLoader().GetControlImageSegmentGladiatorAt(segmentNumber);
        }
		
		protected override IIRPaletteData GetPaletteData_ImageTypeSpecific()
        {
            // No palette segment means no palette data, and the ultra contrast merge below is
            // skipped.
            var paletteDataContainer = ReadPaletteSegment(SegmentType.ST_GLADIATOR_IMAGE_PALETTE_SCALE, null);
            IIRPaletteData iiIRPaletteData;
            if (paletteDataContainer == null)
            {
                iiIRPaletteData = null;
            }
            else
            {
                iiIRPaletteData = paletteDataContainer.GetPaletteData();
            }

			if (iiIRPaletteData != null && 
                _upgradedFeatures.GetHandle() != null)
            {
                iiIRPaletteData.WriteUltraContrastModeField(UpgradedFeatures_GetUltraContrastModeFlag(_upgradedFeatures.GetHandle()));
            }
			
			return iiIRPaletteData;
		}

		[return: MarshalAs(UnmanagedType.U1)]
		protected override bool GetPIPMode_ImageTypeSpecific()
        {
            return _iiGladiator.GetPIPMode();
		}

        protected override void SetPIPMode_ImageTypeSpecific([MarshalAs(UnmanagedType.U1)] bool pipMode)
        {
            _iiGladiator.SetPIPMode(pipMode);
        }

        protected override int GetImageTypeCompatibleBlendingLevelValue_ImageTypeSpecific()
		{
            // The alpha level is read only when blending is supported and image info exists;
            // otherwise the full-IR value is returned.
            if (IsBlendingLevelAdjustmentSupported())
            {
                var iiGladiator = _iiGladiator;
                if (iiGladiator != null)
                {
                    return iiGladiator.GetAlphaLevel();
                }
            }
			return GetImageTypeCompatibleBlendingLevelValueForFullIR();
        }

        protected override void SetImageTypeCompatibleBlendingLevelValue_ImageTypeSpecific(byte blendingLevelValue)
        {
            // Writes are dropped silently when blending is unsupported or image info is missing.
            if (IsBlendingLevelAdjustmentSupported())
            {
                var iiGladiator = _iiGladiator;
                if (iiGladiator != null)
                {
                    iiGladiator.SetAlphaLevel(blendingLevelValue);
                }
            }
        }

        public override CompassData CompassInfo
        {
            get
            {
                return null;
            }
        }

        private IIRFusionParallaxParams GetFusionParameters()
        {
            // Returns null when the image holds no fusion parallax segment.
            var segmentNumber = _loader.GetLoader().FindFirstSegmentOfType(SegmentType.ST_IR_FUSION_PARALLAX_PARAMS);
            if (segmentNumber < 0)
            {
                return null;
            }

            return _loader.GetLoader().GetIRFusionParallaxParamsAt(segmentNumber);
        }

        public void NoOpGladiator()
		{ }

		[HandleProcessCorruptedStateExceptions]
		protected override void Dispose([MarshalAs(UnmanagedType.U1)] bool disposing)
		{
			if (disposing)
			{
                // The finally releases the serial number handle even if base disposal throws.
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
			// The non-disposing path forwards to the base class only.
			base.Dispose(false);
		}
	}
}
