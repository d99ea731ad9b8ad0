/*
 * Adapts a Nemesis-family thermal image to the IRImageBase contract. Most overrides read or write
 * settings through the camera-info and image-info interfaces held in the private fields. Palette
 * and temperature-alarm data come from the palette-info segment. The emissivity and
 * background-temperature setters write both the image info and the IR sensor object, then return
 * the value read back from the image info. Blending, alarms and PIP are gated on the add-on lens
 * type, the embedded control image and image-info support. The nested proxy class tunes ultra
 * contrast and the auto-scale minimum span from the cal-data extension or the sensor's calibration
 * range class.
 */
using System;
using System.Drawing;
using ClrMarshal;
using Selmetra.Thermography.IRAccess;
using Selmetra.Thermography.IRData;
using Selmetra.Thermography.IS2;

namespace Selmetra.Thermography.IRImage
{
	//  this class is the interface to the image data of a Nemesis image; use this class to
	//  query an image file for its image data.
	internal partial class IRImageNemesis : IRImageBase
	{
		/// <summary>
		/// Supplies the model name, serial number and VL sensor size; only the name and
		/// serial-number getters tolerate it being null.
		/// </summary>
		private IIRCameraInfo3 _cameraInfoNemesis;
		/// <summary>
		/// Backs units, emissivity, background temperature, lens, PIP and blending settings;
		/// several accessors dereference it unguarded, so it must be set before they are called.
		/// </summary>
		private IIRImageInfoV1 _imageInfoNemesis;
		/// <summary>
		/// Disposed by Dispose(true) after base disposal, even if the base call throws.
		/// </summary>
		private readonly PaletteScaleHandle3 _internalPaletteScaleSetupView;

		///--------------------------------------------------------------------------------------
		/// Global overrides
		///--------------------------------------------------------------------------------------

		public override IR_CAMERA_FAMILY GetIRCameraFamily()
		{
			return IR_CAMERA_FAMILY.TI_NEMESIS;
		}

		public override unsafe Rectangle GetCenterPointIRSensorLocation()
		{
			// The reported center point becomes a zero-width, zero-height rectangle at that spot.
			Point spot = _imageInfoNemesis.GetCenterpoint( null );
			return new Rectangle( spot.X, spot.Y, 0, 0 );
		}

		///--------------------------------------------------------------------------------------
		/// Public code
		///--------------------------------------------------------------------------------------

		// not all older camera models support color alarms
		public override bool IsTemperatureAlarmsSupported()
		{
			// A missing image info yields false, as does a telephoto add-on lens or the absence of
			// an embedded control image.
			if ( _imageInfoNemesis != null && ( ADDON_IRLENS_TYPE.ADDON_IRLENS_TYPE_TELEPHOTO != _imageInfoNemesis.GetAddOnIRLensType() ) && ContainsEmbeddedControlImage() )
			{
				return true;
			}
			else
			{
				return false;
			}
		}

		public override bool IsBlendingLevelAdjustmentSupported()
		{
			// Both the base check and a non-telephoto add-on lens are required, so a telephoto
			// lens disables blending even when the base class allows it.
			if ( base.IsBlendingLevelAdjustmentSupported() )
			{
				if ( _imageInfoNemesis != null && ( ADDON_IRLENS_TYPE.ADDON_IRLENS_TYPE_TELEPHOTO != _imageInfoNemesis.GetAddOnIRLensType() ) )
				{
					return true;
				}
			}
			return false;
		}

		public override int GetImageTypeCompatibleBlendingLevelValueForFullIR()
		{
			return 255;	// Nemesis reports a 0..255 range for this enum
		}

		public override int GetImageTypeCompatibleBlendingLevelValueForFullVL()
		{
			return 0;	// Nemesis reports a 0..255 range for this enum
		}

		public virtual Rectangle GetCenterBoxRectangle()
		{
			return _imageInfoNemesis.GetCenterBoxRectangle();
		}

		public virtual void SetCenterBoxAverageTemperature( float value )
		{
			_imageInfoNemesis.SetCenterBoxAverageTemperature( value );
		}

		public override CompassData CompassInfo
		{
			get
			{
				return null; // not supported in Fli/Nemesis cameras
			}
		}

		///--------------------------------------------------------------------------------------
		/// Local overrides
		///--------------------------------------------------------------------------------------

		protected override Size GetStandardTargetImageSize()
		{
			// This 640x480 size is also the PIP size when no embedded control image exists.
			return new Size( 640, 480 );
		}

		protected override Size GetStandardPIPImageSize()
		{
			Size sizePIP = GetStandardTargetImageSize();
			if ( ContainsEmbeddedControlImage() )
			{
				// The control image converts the 320x240 inner area into its PIP area size.
				Size pipControlInner = new Size( 320, 240 );
				sizePIP = _controlImage.GetHandle().GetPIPAreaSize( pipControlInner );
			}
			return sizePIP;
		}

		// Nemesis supports 256 levels of blending between VL and IR
		protected override int GetImageTypeCompatibleBlendingLevelValue_ImageTypeSpecific()
		{
			// When blending is unsupported or image info is missing, the full-IR value 255 is
			// reported, so the image reads as pure IR.
			if ( IsBlendingLevelAdjustmentSupported() && _imageInfoNemesis != null )
			{
				return _imageInfoNemesis.GetAlphaLevel();
			}
			return GetImageTypeCompatibleBlendingLevelValueForFullIR();
		}

		protected override void SetImageTypeCompatibleBlendingLevelValue_ImageTypeSpecific( byte blendingLevelValue )
		{
			// In unsupported cases the write is silently dropped.
			if ( IsBlendingLevelAdjustmentSupported() && _imageInfoNemesis != null )
			{
				_imageInfoNemesis.SetAlphaLevel( blendingLevelValue );
			}
		}

		protected override Size GetTIDeviceIRModelSensorSize_ImageTypeSpecific()
		{
			// Prefers the model sensor size from the loader's device info; when that is null, it
			// falls back to the actual size of the IR sensor.
			IIRCameraInfo3 tiDevice = IIRDataServices.GetTIDeviceInfo3( _loader.GetLoader() );
			if ( tiDevice != null )
			{
				return new Size( (int)tiDevice.GetModelIRSensorWidth(), (int)tiDevice.GetModelIRSensorHeight() );
			}
			return _irSensor.GetHandle().GetSize();
		}

		protected override Size GetTIDeviceVLSensorSize_ImageTypeSpecific()
		{
			return new Size( (int)_cameraInfoNemesis.GetVLSensorWidth(), (int)_cameraInfoNemesis.GetVLSensorHeight() );
		}

		// Emissivity, BgTempC, and transmission value range checks
		protected override void CheckRadiometryCoefficients_ImageTypeSpecific()
		{
			IIRImageInfoV1 pImageInfo = _imageInfoNemesis;
			if ( pImageInfo == null )
			{
				// A missing image info aborts with an exception that has an empty message.
				throw new ApplicationException( "" );
			}

			// temperature unit maintenance is in CheckRadiometryCoefficients_ImageTypeSpecific(), cause the ImagingTool save the
			// radiometric data of a image on demand, so here is the one place we are able to fix the
			// image temp unit mismatch issue
			TemperatureUnit	tempUnit	= pImageInfo.GetDisplayTemperatureUnits();
			// Any unit other than Fahrenheit, Celsius or Kelvin is rewritten to Celsius, so later
			// unit reads get a known value.
			switch( tempUnit )
			{
			case TemperatureUnit.Fahrenheit:
			case TemperatureUnit.Celsius:
			case TemperatureUnit.Kelvin:
				break;
			default:
				// Not a valid unit of temperature, set the default
				pImageInfo.SetDisplayTemperatureUnits( TemperatureUnit.Celsius );
				break;
			}

			// bgTemp, emiss and TrCorr range check
			// Range check can fix the coefficients converted from TQA2
			float emiss			= pImageInfo.GetEmissivity();
			float bgTempC		= pImageInfo.GetBgTempC();
			float trCorr		= pImageInfo.GetTransmissionCorrectionCoefficient();
			// If any of the three coefficients is NaN or infinite, the whole check throws instead
			// of repairing. Otherwise each coefficient is normalized or clamped on its own.
			if( ! ( ( ( float.IsNaN( emiss ) || float.IsInfinity( emiss ) )
				 || ( float.IsNaN( bgTempC ) || float.IsInfinity( bgTempC ) ) )
				 || ( float.IsNaN( trCorr ) || float.IsInfinity( trCorr ) ) ) )
			{
				// un-initialized emissivity
				TempHelpers.NormalizeEmissivity( ref emiss );
				// The normalized emissivity is always written back, even when it is unchanged.
				pImageInfo.SetEmissivity( emiss );

				if( ! TempHelpers.IsValidTempC( bgTempC ) )
				{
					// An invalid background temperature is replaced with -273.15 C, which is
					// absolute zero.
					pImageInfo.SetBgTempC( -273.15f );
				}

				// check the transmission correction coefficient
				if ( ! ( trCorr > 0.25f && 
							trCorr <= 1f ) )
				{
					// Only values at or below 0.25, or above 1, reach here. For example, 0.2
					// becomes 0.3 and 1.5 becomes 1, while 0.28 skips this block and is kept.
					if ( trCorr < 0.3f )
					{
						pImageInfo.SetTransmissionCorrectionCoefficient( 0.3f );
					}
					else if( trCorr > 1f )
					{
						pImageInfo.SetTransmissionCorrectionCoefficient( 1f );
					}
				}
			}
			else
			{
				throw new ApplicationException( "em/bgTempC/transmission" );
			}
		}

		protected override string GetTIDeviceModelName_ImageTypeSpecific()
		{
			IIRCameraInfo3 pCameraInfo = _cameraInfoNemesis;
			if( pCameraInfo == null ) 
			{
				return null;
			}
			string retVal = pCameraInfo.GetModelName();
			// A null or empty name falls back to a family name chosen by model ID, and any
			// unlisted ID gets the series name.
			if( ! string.IsNullOrEmpty( retVal ) )
			{
				return retVal;
			}
			else
			{
				// for earlier cameras the name is not returned as part of the image, so build a default based on model type
				switch( (int)_cameraInfoNemesis.GetTIDeviceModelID() )
				{
				case 130: // Ti32-100
				case 132: // Ti32-200
					return "Ti32";
				case 131: // TiR32-101
				case 133: // TiR32-201
					return "TiR32";
				default:
					return "Ti32 Series";
				}
			}
		}

		protected override string GetTIDeviceSerialNumber_ImageTypeSpecific()
		{
			IIRCameraInfo3	cameraInfo = _cameraInfoNemesis;
			return ( cameraInfo == null ) ? null : cameraInfo.GetTIDeviceSerialNumberString();
		}

		protected override long GetCaptureDateTimeInWindowsFormat_ImageTypeSpecific()
		{
			return _imageInfoNemesis.GetImageTimestampInWindowsFormat();
		}

		protected override TemperatureUnit GetDefaultTempUnits_ImageTypeSpecific()
		{
			return _imageInfoNemesis.GetDisplayTemperatureUnits();
		}

		protected override void SetDefaultTempUnits_ImageTypeSpecific( TemperatureUnit desiredTempUnits )
		{
			_imageInfoNemesis.SetDisplayTemperatureUnits( desiredTempUnits );
		}

		protected override float GetEmissivity_ImageTypeSpecific()
		{
			float emissivity = _imageInfoNemesis.GetEmissivity();
			return emissivity;
		}

		protected override float SetEmissivity_ImageTypeSpecific( float emissivity )
		{
			_imageInfoNemesis.SetEmissivity( emissivity );

			// update the ir sensor too
			_iiFlexCam.op_MemberSelection().SetEmissivity( emissivity );
			// Returns what the image info holds after the write, not the argument itself.
			return _imageInfoNemesis.GetEmissivity();
		}

		protected override float GetBackgroundTempC_ImageTypeSpecific()
		{
			float bgTempC = _imageInfoNemesis.GetBgTempC();
			return bgTempC;
		}

		protected override float SetBackgroundTempC_ImageTypeSpecific( float bgTempC )
		{
			_imageInfoNemesis.SetBgTempC( bgTempC );

			// update the ir sensor too
			_iiFlexCam.op_MemberSelection().SetBgTempC( bgTempC );
			// Uses the same order as emissivity: image info first, then the IR sensor, then a
			// read-back from image info.
			return _imageInfoNemesis.GetBgTempC();
		}

		protected override IRLENS_TYPE GetIRLensType_ImageTypeSpecific()
		{
			return _imageInfoNemesis.GetIRLensType();
		}

		protected override string GetIRLensDescription_ImageTypeSpecific()
		{
			if ( _imageInfoNemesis == null )
			{
				return string.Empty;
			}
			ADDON_IRLENS_TYPE lensType = _imageInfoNemesis.GetAddOnIRLensType();
			
			// For straight and telephoto add-on lenses, the main lens reads STANDARD because the
			// stored description is reported by the add-on accessors instead. Other lens types
			// return the stored description.
			switch ( lensType )
			{
				case ADDON_IRLENS_TYPE.ADDON_IRLENS_TYPE_TELEPHOTO:
				case ADDON_IRLENS_TYPE.ADDON_IRLENS_TYPE_STRAIGHT:
					return "STANDARD";
				default:
					return _imageInfoNemesis.GetIRLensDescription();
			}
		}

		protected override string GetIRLensSerialNumber_ImageTypeSpecific()
		{
			if ( _imageInfoNemesis == null )
			{
				return string.Empty;
			}
			ADDON_IRLENS_TYPE lensType = _imageInfoNemesis.GetAddOnIRLensType();
			
			// For straight and telephoto add-on lenses, the stored serial number belongs to the
			// add-on accessor, so the main lens has none.
			switch ( lensType )
			{
			case ADDON_IRLENS_TYPE.ADDON_IRLENS_TYPE_TELEPHOTO:
			case ADDON_IRLENS_TYPE.ADDON_IRLENS_TYPE_STRAIGHT:
				return string.Empty;
			default:
				return _imageInfoNemesis.GetIRLensSerialNumber();
			}
		}

		protected override IRLENS_TYPE GetAddOnIRLensType_ImageTypeSpecific()
		{
			ADDON_IRLENS_TYPE addOnLensType	= _imageInfoNemesis.GetAddOnIRLensType();

			// Maps the add-on lens onto IRLENS_TYPE as follows: straight gives
			// NONSTANDARD__UNDEFINED, telephoto gives UNUSED__OLD_SMALL_40X20, and anything else
			// gives UNDEFINED.
			if( ADDON_IRLENS_TYPE.ADDON_IRLENS_TYPE_STRAIGHT == addOnLensType )
			{
				return IRLENS_TYPE.IRLENS_TYPE_NONSTANDARD__UNDEFINED;
			}
			else if( ADDON_IRLENS_TYPE.ADDON_IRLENS_TYPE_TELEPHOTO == addOnLensType )
			{
				return IRLENS_TYPE.IRLENS_TYPE_UNUSED__OLD_SMALL_40X20;
			}
			else
			{
				return IRLENS_TYPE.IRLENS_TYPE_UNDEFINED;
			}
		}

		protected override string GetAddOnIRLensDescription_ImageTypeSpecific()
		{
			// check if the camera has an add on lens module plugged
			if( _imageInfoNemesis != null && ( ( ADDON_IRLENS_TYPE.ADDON_IRLENS_TYPE_STRAIGHT == _imageInfoNemesis.GetAddOnIRLensType() ) || 
				( ADDON_IRLENS_TYPE.ADDON_IRLENS_TYPE_TELEPHOTO == _imageInfoNemesis.GetAddOnIRLensType() ) ) )
			{
				// The stored lens description is reported as an add-on description only for
				// straight or telephoto lenses, and otherwise belongs to the main lens.
				return _imageInfoNemesis.GetIRLensDescription();
			}
			else
			{
				return string.Empty;
			}
		}

		protected override string GetAddOnIRLensSerialNumber_ImageTypeSpecific()
		{
			// check if the camera has an add on lens module plugged
			if( _imageInfoNemesis != null && ( ( ADDON_IRLENS_TYPE.ADDON_IRLENS_TYPE_STRAIGHT == _imageInfoNemesis.GetAddOnIRLensType() ) || 
				( ADDON_IRLENS_TYPE.ADDON_IRLENS_TYPE_TELEPHOTO == _imageInfoNemesis.GetAddOnIRLensType() ) ) )
			{
				return _imageInfoNemesis.GetIRLensSerialNumber();
			}
			else
			{
				return string.Empty;
			}
		}

		/// <summary>
		/// Both the embedded control image and the image info must report support. The control
		/// image handle is used unguarded here, so it must exist.
		/// </summary>
		protected override bool IsPIPModeSupported_CameraSpecific()
		{
			// Nemesis only turns PIP mode on or off, no granularity
			if ( _controlImage.GetHandle().IsPIPModeSupported() && _imageInfoNemesis.IsPIPModeSupported() )
			{
				return true;
			}
			return false;
		}

		protected override bool GetPIPMode_ImageTypeSpecific()
		{
			return _imageInfoNemesis.GetPIPMode();
		}

		protected override void SetPIPMode_ImageTypeSpecific( bool pipMode )
		{
			_imageInfoNemesis.SetPIPMode( pipMode );
		}

		///--------------------------------------------------------------------------------------
		/// Local code
		///--------------------------------------------------------------------------------------

		protected INemesisCalDataExtension GetCalDataExtension()
		{
			// The null second argument is passed through unchanged to the segment reader.
			return ReadNemesisCalExtensionSegment( SegmentType.ST_CAL_DATA_EXTENSION, null );
		}

		protected override IIRPaletteData GetPaletteData_ImageTypeSpecific()
		{
			IPaletteDataContainer container = ReadPaletteSegment( SegmentType.ST_PALETTE_INFO, null );
			// A missing palette segment yields null rather than an exception.
			return container != null ? container.GetPaletteData() : null;
		}

		protected override ITempAlarmData GetTempAlarmData_ImageTypeSpecific()
		{
			// Alarm data is read only when an embedded control image exists and blending is
			// adjustable. In that case missing alarm data is an error; otherwise null means alarms
			// are unsupported.
			if ( ContainsEmbeddedControlImage() && IsBlendingLevelAdjustmentSupported() )
			{
				ITempAlarmData tempAlarmData;

				IPaletteDataContainer container = ReadPaletteSegment( SegmentType.ST_PALETTE_INFO, null );
				tempAlarmData = container != null ? container.GetTempAlarmData() : null;

				if ( tempAlarmData == null )
				{
					throw new ApplicationException( "tempAlarmData" );
				}

				return tempAlarmData;
			}
			return null;
		}

		protected override int EnsureColorAlarmsSegmentPresence()
		{
			// The alarm-settings proxy is created lazily and only once. The method returns 0 when
			// it already exists or was created, 8 when creation hit OutOfMemoryException, and 13
			// when the palette segment holds no alarm data.
			if ( _colorAlarmSettings.GetHandle() == null )
			{
				IPaletteDataContainer container = ReadPaletteSegment( SegmentType.ST_PALETTE_INFO, null );
				ITempAlarmData tempAlarmData = container != null ? container.GetTempAlarmData() : null;
				if( tempAlarmData != null )
				{
					try
					{
						_colorAlarmSettings.reset( new TempAlarmScaleProxy( tempAlarmData ) );
					}
					catch( OutOfMemoryException )
					{
						// Clears the slot so that the check below reports code 8.
						_colorAlarmSettings.reset( null );
					}
					return ( _colorAlarmSettings.GetHandle() != null ) ? 0 : 8;
				}
				return 13;
			}
			return 0;
		}

		protected override void Dispose( bool disposing )
		{
			if(disposing)
			{
				// The nested finally blocks ensure the palette scale view is disposed even if base
				// disposal throws.
				try
				{
				}
				finally 
				{
					try
					{
						base.Dispose( true );
					}
					finally
					{
						_internalPaletteScaleSetupView.Dispose();
					}
				}
			}
			else
			{
				// The false path only forwards to base and leaves the palette scale view
				// untouched.
				base.Dispose( false );
			}
		}

		///--------------------------------------------------------------------------------------
		/// Global member data
		///--------------------------------------------------------------------------------------

		internal class IRPaletteScaleProxyNemesisInternal : IRPaletteScaleProxy
		{
			/// <summary>
			/// Consulted only when no cal-data extension exists, to obtain the calibration range
			/// class from the IR sensor.
			/// </summary>
			public IRImageBase _ownerImage;
			/// <summary>
			/// When this is null, the palette size falls back to 1022 and the auto-span minimums
			/// come from the built-in tables.
			/// </summary>
			public INemesisCalDataExtension _calDataExtension;
			/// <summary>
			/// Enables the extra range check on ultra contrast in ReadUltraContrastModeField.
			/// </summary>
			public bool						_privatePaletteScaleSetupView;

			public IRPaletteScaleProxyNemesisInternal( IRImageBase ownerImage, IIRPaletteData irPaletteData, INemesisCalDataExtension calDataExtension, bool privatePaletteScaleSetupView ) : 
				base( irPaletteData )
			{
				_ownerImage = ownerImage;
				_calDataExtension = calDataExtension;
				_privatePaletteScaleSetupView = privatePaletteScaleSetupView;
			}

			public override uint ReadPaletteSizeField() 
			{ 			
				// For example, with no extension the palette reports 1022 distinct colors.
				return _calDataExtension != null ? (uint)_calDataExtension.GetMaxDistinctPaletteColors() : 1022u; 
			}

			// Ultra contrast overrides

			// return true only if ultra contrast mode does make sense for current palette range	
			public override bool ReadUltraContrastModeField()
			{
				// The range check runs only for a private setup view whose stored flag is on; in
				// every other case the stored flag is returned unchanged.
				bool ultraContrastMode = base.ReadUltraContrastModeField();
				if ( _privatePaletteScaleSetupView && ultraContrastMode )
				{
					IR_PALETTE paletteScheme	= (IR_PALETTE) ReadPaletteSchemeField();
					float	minTempC			= ReadPaletteRangeMinTempCField();
					float	maxTempC			= ReadPaletteRangeMaxTempCField();
					// An invalid min or max temperature disables ultra contrast. For example, a
					// 20.0 to 27.5 C range spans 7.5 C, under 10, so GRAYSCALE returns false while
					// IRONBOW keeps ultra contrast.
					if ( TempHelpers.IsValidTempC( minTempC ) && TempHelpers.IsValidTempC( maxTempC ) )
					{
						// scaleRange is less than 10 C, return without ultra contrast
						if ( Math.Abs(maxTempC - minTempC) < 10 )
						{
							if ( IR_PALETTE.GRAYSCALE == paletteScheme || IR_PALETTE.GRAYSCALE_INVERTED == paletteScheme ||
								 IR_PALETTE.AMBER == paletteScheme ||
								 IR_PALETTE.AMBER_INVERTED == paletteScheme )
							{
								return false;
							}
						}
						// when ultra contrast returns true for current range, no modification of scale with automatic mode
						return ultraContrastMode;
					}
					return false;
				}
				return ultraContrastMode;
			}

			// all Nemesis cameras support ultra contrast feature
			public override bool ReadUltraContrastModeSupported()
			{
				return true;
			}

			public override float ReadMinPaletteSpanCForAutoScaleMode()
			{
				// Applies only while ultra contrast is off; with it on, the base minimum is used.
				if (!base.ReadUltraContrastModeField())
				{
					IR_PALETTE nPalette = (IR_PALETTE) base.ReadPaletteSchemeField();
					if (_calDataExtension != null)
					{
						// An extension replaces the built-in tables entirely.
						return _calDataExtension.GetMinAutoSpanForLinearPaletteMode(nPalette);
					}
					// Without an extension, each higher class doubles the minimum. GRAYSCALE is 6
					// C in classes 0 and 1, 12 C in class 2 and 24 C in class 3, and HIGH_CONTRAST
					// is 10, 20 and 40 C. Unlisted palettes and classes use the base value.
					CAL_RANGE_CLASSIFIER calRange = _ownerImage.GetIRSensor().GetCalRangeClassifier(-1);
					switch (calRange)
					{
					case CAL_RANGE_CLASSIFIER.CAL_RANGE_CLASS_0:
					case CAL_RANGE_CLASSIFIER.CAL_RANGE_CLASS_1:
						switch (nPalette)
						{
						case IR_PALETTE.GRAYSCALE:
							return 6.0f;
						case IR_PALETTE.GRAYSCALE_INVERTED:
							return 6.0f;
						case IR_PALETTE.BLUE_RED:
							return 7.0f;
						case IR_PALETTE.HIGH_CONTRAST:
							return 10.0f;
						case IR_PALETTE.HOT_METAL:
							return 6.0f;
						case IR_PALETTE.IRONBOW:
							return 6.0f;
						case IR_PALETTE.AMBER:
							return 6.0f;
						case IR_PALETTE.AMBER_INVERTED:
							return 6.0f;
						default:
							return base.ReadMinPaletteSpanCForAutoScaleMode();
						}
					case CAL_RANGE_CLASSIFIER.CAL_RANGE_CLASS_2:
						switch (nPalette)
						{
						case IR_PALETTE.GRAYSCALE:
							return 12.0f;
						case IR_PALETTE.GRAYSCALE_INVERTED:
							return 12.0f;
						case IR_PALETTE.BLUE_RED:
							return 14.0f;
						case IR_PALETTE.HIGH_CONTRAST:
							return 20.0f;
						case IR_PALETTE.HOT_METAL:
							return 12.0f;
						case IR_PALETTE.IRONBOW:
							return 12.0f;
						case IR_PALETTE.AMBER:
							return 12.0f;
						case IR_PALETTE.AMBER_INVERTED:
							return 12.0f;
						default:
							return base.ReadMinPaletteSpanCForAutoScaleMode();
						}
					case CAL_RANGE_CLASSIFIER.CAL_RANGE_CLASS_3:
						switch (nPalette)
						{
						case IR_PALETTE.GRAYSCALE:
							return 24.0f;
						case IR_PALETTE.GRAYSCALE_INVERTED:
							return 24.0f;
						case IR_PALETTE.BLUE_RED:
							return 28.0f;
						case IR_PALETTE.HIGH_CONTRAST:
							return 40.0f;
						case IR_PALETTE.HOT_METAL:
							return 24.0f;
						case IR_PALETTE.IRONBOW:
							return 24.0f;
						case IR_PALETTE.AMBER:
							return 24.0f;
						case IR_PALETTE.AMBER_INVERTED:
							return 24.0f;
						default:
							return base.ReadMinPaletteSpanCForAutoScaleMode();
						}
					default:
						return base.ReadMinPaletteSpanCForAutoScaleMode();
					}
				}
				return base.ReadMinPaletteSpanCForAutoScaleMode();
			}

			// provide the additional functions for documenting Nemesis format IR images. Also the expanded palette
			// handling for some scale-specific calibrations
			public override IIRPaletteData GetIRPaletteData() {	return this; }

			/// <summary>
			/// Adds nothing to base disposal: both paths forward to base with the same flag.
			/// </summary>
			protected override void Dispose( bool disposing )
			{
				if ( disposing )
				{
					try
					{
					}
					finally
					{
						base.Dispose( true );
					}
				}
				else
				{
					base.Dispose( false );
				}
			}
		}
	}
}
