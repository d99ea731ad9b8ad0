/*
 * Supplies the TI_ROMULUS behaviour for IRImageBase: the base class calls the _ImageTypeSpecific
 * and _CameraSpecific overrides, which read and write the camera info, the image info and the
 * temperature data segments reached through the IS2 loader. The emissivity, background temperature
 * and transmission setters share one order. First they back up the temperature data once into an
 * ST_T_DATA_ORIG segment, then they write the new value wherever it is kept, and last they
 * recalculate through UpdateTDataSegments. A nested palette proxy answers some palette queries
 * with fixed values and serves as its own palette data. Dispose releases the camera info, the
 * image info and the internal palette view before the base class runs.
 */
using System;
using System.Drawing;
using System.Runtime.ExceptionServices;
using ClrMarshal;
using Selmetra.Thermography.IRAccess;
using Selmetra.Thermography.IRData;
using Selmetra.Thermography.IS2;

namespace Selmetra.Thermography.IRImage
{
    internal partial class IRImageRomulus : IRImageBase
    {
        /// <summary>
        /// Palette scale proxy for this image type; it gives fixed answers for palette size and
        /// ultra-contrast support and forwards the other reads to IRPaletteScaleProxy.
        /// </summary>
        internal class IRPaletteScaleProxyRomulusInternal : IRPaletteScaleProxy
        {
            public IRImageBase _ownerImage;

            public bool _privatePaletteScaleSetupView;

            public IRPaletteScaleProxyRomulusInternal(
                IRImageBase ownerImage,
                IIRPaletteData irPaletteData,
                bool privatePaletteScaleSetupView
                )
                : base(irPaletteData)
            {
                _ownerImage = ownerImage;
                _privatePaletteScaleSetupView = privatePaletteScaleSetupView;
            }

            public override uint ReadPaletteSizeField()
            {
                // Fixed for this image type, whatever the palette data holds.
                return 239;
            }

            public override bool ReadUltraContrastModeField()
            {
                bool ucMode = base.ReadUltraContrastModeField();

                return ucMode;
            }

            public override bool ReadUltraContrastModeSupported()
            {
                // Ultra contrast is reported as supported regardless of the palette data.
                return true;
            }

            public override float ReadMinPaletteSpanCForAutoScaleMode()
            {
                if (base.ReadUltraContrastModeField())
                {
                    return base.ReadMinPaletteSpanCForAutoScaleMode();
                }
                else
                {
                    return base.ReadMinPaletteSpanCForAutoScaleMode();
                }
            }

            /// <summary>
            /// Returns the proxy itself, not the irPaletteData passed to the constructor, so
            /// callers asking for palette data reach these overrides.
            /// </summary>
            public override IIRPaletteData GetIRPaletteData()
            {
                return this;
            }
        }

        /// <summary>
        /// Many getters below use these without a null check, so they must be set first; others
        /// return null, empty or a default when they are missing.
        /// </summary>
        protected IIRCameraInfo3 _cameraInfoRomulus;
        protected IIRImageInfoV1 _imageInfoRomulus;
        /// <summary>
        /// ReleaseResources empties this holder, and Dispose then disposes the holder itself.
        /// </summary>
        protected readonly ManagedHandleHolder _internalPaletteScaleSetupView = new ManagedHandleHolder();

        /// <summary>
        /// Disposes the camera info and image info only when their objects implement IDisposable,
        /// then resets the palette view holder to empty.
        /// </summary>
        private void ReleaseResources()
        {
            if (_cameraInfoRomulus != null)
            {
                IDisposable cameraInfo = _cameraInfoRomulus as IDisposable;
                if (cameraInfo != null)
                {
                    cameraInfo.Dispose();
                }
            }

            if (_imageInfoRomulus != null)
            {
                IDisposable imageInfo = _imageInfoRomulus as IDisposable;
                if (imageInfo != null)
                {
                    imageInfo.Dispose();
                }
            }
            _internalPaletteScaleSetupView.reset(null);
        }

        [HandleProcessCorruptedStateExceptions]
        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                // The nested finally blocks make base.Dispose(true) and the holder's Dispose still
                // run when ReleaseResources throws, with the holder disposed after the base class.
                try
                {
                    ReleaseResources();
                }
                finally
                {
                    try
                    {
                        base.Dispose(true);
                    }
                    finally
                    {
                        _internalPaletteScaleSetupView.Dispose();
                    }
                }
            }
            else
            {
                // On the finalizer path only the base class is called and the managed members here
                // are left alone.
                base.Dispose(false);
            }
        }

        // A 2x2 box just up and left of the sensor centre, as the FlexCam images mark it.
        public override Rectangle GetCenterPointIRSensorLocation()
        {
        	Size size = _irSensor.GetHandle().GetSize();
        	// Example: an 80x60 sensor gives 80>>1 = 40 and 60>>1 = 30, so the box starts at (39,
        	// 29) and is 2x2.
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
                IS2Loader loaderPtr = _loader.GetLoader();
                // Reads the flag-false temperature data; the as cast gives null when that data is
                // missing or is not CompassData.
                return IIRDataServices.GetIRTSensorData(false, loaderPtr) as CompassData;
            }
        }

        public override bool IsTemperatureAlarmsSupported()
        {
            // Both image info and an embedded control image are needed; either one missing gives
            // false.
            return _imageInfoRomulus != null && ContainsEmbeddedControlImage();
        }

        public override bool IsBlendingLevelAdjustmentSupported()
        {
            return base.IsBlendingLevelAdjustmentSupported() && _imageInfoRomulus != null;
        }

        public override int GetImageTypeCompatibleBlendingLevelValueForFullIR()
        {
            //Max
            return 255;
        }

        public override int GetImageTypeCompatibleBlendingLevelValueForFullVL()
        {
            //Min
            return 0;
        }

        //Get default value from image
        protected override int GetImageTypeCompatibleBlendingLevelValue_ImageTypeSpecific()
        {
            // Falls back to the full-IR value of 255 when blending adjustment is not supported or
            // there is no image info.
            if (IsBlendingLevelAdjustmentSupported())
            {
                if (_imageInfoRomulus != null)
                {
                    return _imageInfoRomulus.GetAlphaLevel();
                }
            }
            return GetImageTypeCompatibleBlendingLevelValueForFullIR();
        }

        //Write temporary value into image
        protected override void SetImageTypeCompatibleBlendingLevelValue_ImageTypeSpecific(byte blendingLevelValue)
        {
            // The value is written only when blending is supported and image info exists;
            // otherwise it is dropped.
            if (IsBlendingLevelAdjustmentSupported())
            {
                if (_imageInfoRomulus != null)
                {
                    _imageInfoRomulus.SetAlphaLevel(blendingLevelValue);
                }
            }
        }

        protected override Size GetStandardTargetImageSize()
        {
            Size sz = new Size(240, 320);
            return sz;
        }

        protected override Size GetStandardPIPImageSize()
        {
            // Starts from the 240x320 standard size; with an embedded control image, the control
            // image supplies its PIP area for that same 240x320 target instead.
            Size sz = GetStandardTargetImageSize();
            if (ContainsEmbeddedControlImage())
            {
                Size targetImageSize = new Size(240, 320);
                sz = _controlImage.GetHandle().GetPIPAreaSize(targetImageSize);
            }
            return sz;
        }

        //When a for extreme zoom camera type doesn't support rendering transmission correction coefficient then store
        //it in image file only (no change to rendered image) for future use
        public override float SetTransmissionCorrectionCoefficient(float transmissionCorrectionCoeff)
        {
            // Goes straight to the type-specific setter, which backs up and then recalculates the
            // temperature data.
            return SetTransmissionCorrectionCoefficient_ImageTypeSpecific(transmissionCorrectionCoeff);
        }

        protected override Size GetTIDeviceIRModelSensorSize_ImageTypeSpecific()
        {
            return _irSensor.GetHandle().GetSize();
        }

        protected override Size GetTIDeviceVLSensorSize_ImageTypeSpecific()
        {
            // Needs _cameraInfoRomulus to be set, because there is no null check here, unlike the
            // model-name and serial-number getters; the reported width and height are cast to int.
            return new Size((int)_cameraInfoRomulus.GetVLSensorWidth(),
                (int)_cameraInfoRomulus.GetVLSensorHeight());
        }

        protected override void CheckRadiometryCoefficients_ImageTypeSpecific()
        {
            // Throws when image info is missing, since every step below reads it.
            if (_imageInfoRomulus == null)
            {
                throw new ApplicationException("_imageInfoRomulus");
            }

            // Any unit other than Celsius, Fahrenheit or Kelvin is replaced with Fahrenheit in the
            // image info.
            switch (_imageInfoRomulus.GetDisplayTemperatureUnits())
            {
                case TemperatureUnit.Celsius:
                case TemperatureUnit.Fahrenheit:
                case TemperatureUnit.Kelvin:
                {
                    //No action
                    break;
                }
                default:
                {
                    _imageInfoRomulus.SetDisplayTemperatureUnits(TemperatureUnit.Fahrenheit);
                    break;
                }
            }

            float emissivity = _imageInfoRomulus.GetEmissivity();
            float bgTempC = _imageInfoRomulus.GetBgTempC();
            float transmissionCorrectionCoefficient = _imageInfoRomulus.GetTransmissionCorrectionCoefficient();

            // A NaN or infinite value in any of the three throws before they are written, though
            // the unit fallback above has already been stored by then.
            if (!float.IsNaN(emissivity) && !float.IsInfinity(emissivity) &&
                !float.IsNaN(bgTempC) && !float.IsInfinity(bgTempC) &&
                !float.IsNaN(transmissionCorrectionCoefficient) && !float.IsInfinity(transmissionCorrectionCoefficient))
            {
                // Emissivity is written back after normalizing even when normalizing left it
                // unchanged.
                TempHelpers.NormalizeEmissivity(ref emissivity);
                _imageInfoRomulus.SetEmissivity(emissivity);
                // A background temperature that fails the validity check is replaced with -273.15
                // C.
                if (!TempHelpers.IsValidTempC(bgTempC))
                {
                    _imageInfoRomulus.SetBgTempC(-273.15f);
                }
                // Only coefficients at or below 0.25 or above 1 are changed: 0.2 or 0.25 becomes
                // 0.3 and 1.5 becomes 1, while values above 0.25 up to 1 are kept as read.
                if (transmissionCorrectionCoefficient <= 0.25f || transmissionCorrectionCoefficient > 1f)
                {
                    if (transmissionCorrectionCoefficient < 0.3f)
                    {
                        _imageInfoRomulus.SetTransmissionCorrectionCoefficient(0.3f);
                    }
                    else if (transmissionCorrectionCoefficient > 1f)
                    {
                        _imageInfoRomulus.SetTransmissionCorrectionCoefficient(1f);
                    }
                }
                // This ensures we keep the loader alive while we use this.
                GC.KeepAlive(this);
            }
            else
            {
                throw new ApplicationException("em/bgTempC/transmission");
            }
        }

        protected override string GetTIDeviceModelName_ImageTypeSpecific()
        {
            // With no camera info the result is null.
            if (_cameraInfoRomulus == null)
            {
                return null;
            }

            //Attempt to first grab the model name from the camerainfo
            string modelName = _cameraInfoRomulus.GetModelName();
            if (!string.IsNullOrEmpty(modelName))
            {
                return modelName;
            }

            //If the model name isn't present, attempt to look up the model name via the package sku and reposett-sku
            switch ((int)_cameraInfoRomulus.GetTIDeviceModelID())
            {
                // Example: ID 131 or 133 gives TiR32, and any ID outside 130 to 133 gives the
                // series name.
                case 130:
                case 132:
                    return "Ti32";
                case 131:
                case 133:
                    return "TiR32";
                default:
                    return "Ti32 Series";
            }
        }

        protected override string GetTIDeviceSerialNumber_ImageTypeSpecific()
        {
            // Null when there is no camera info.
            return (_cameraInfoRomulus != null) ? _cameraInfoRomulus.GetTIDeviceSerialNumberString() : null;
        }

        protected override long GetCaptureDateTimeInWindowsFormat_ImageTypeSpecific()
        {
            return _imageInfoRomulus.GetImageTimestampInWindowsFormat();
        }

        /// <summary>
        /// Units are read from and written to image info;
        /// CheckRadiometryCoefficients_ImageTypeSpecific replaces any unit other than the three it
        /// lists with Fahrenheit.
        /// </summary>
        protected override TemperatureUnit GetDefaultTempUnits_ImageTypeSpecific()
        {
            return _imageInfoRomulus.GetDisplayTemperatureUnits();
        }

        protected override void SetDefaultTempUnits_ImageTypeSpecific(TemperatureUnit desiredTempUnits)
        {
            _imageInfoRomulus.SetDisplayTemperatureUnits(desiredTempUnits);
        }

        /// <summary>
        /// With no flag-true data this only makes the one-time backup. Otherwise it creates an
        /// ST_T_DATA segment when the flag-false data is missing and calls Recalculate on the
        /// flag-true data, passing the flag-false data and the current emissivity, background
        /// temperature and transmission coefficient. It returns true in every case.
        /// </summary>
        protected virtual bool UpdateTDataSegments()
        {
            IS2Loader loaderPtr = _loader.GetLoader();

            // Get in-memory, ITemperatureData from loader
            IIRTemperatureData TD = IIRDataServices.GetIRTSensorData(true, loaderPtr);

            // Get from disk, IIRTemperatureData
            IIRTemperatureData TDetc = IIRDataServices.GetIRTSensorData(false, loaderPtr);

            if (null == TD)
            {
                BackupTDataSegment();
            }
            else
            {
                if (null == TDetc)
                {
                    int LastSubSegmentType = 0;
                    // LastSubSegmentType is passed by ref as CreateDataSegment requires, and its
                    // value afterwards is not read.
                    loaderPtr.CreateDataSegment(SegmentType.ST_T_DATA, ref LastSubSegmentType);
                    // Read again after the segment is created; if it is still null, no
                    // recalculation happens.
                    TDetc = IIRDataServices.GetIRTSensorData(false, loaderPtr);
                }
                if (null != TDetc)
                {
                    TD.Recalculate(0,
                        TDetc,
                        GetEmissivity_ImageTypeSpecific(),
                        GetBackgroundTempC_ImageTypeSpecific(),
                        GetTransmissionCorrectionCoefficient_ImageTypeSpecific());
                }
            }

            return true;
        }

        /// <summary>
        /// Only when no flag-true data exists does this create the ST_T_DATA_ORIG segment and copy
        /// the flag-false data into it, using that data's own emissivity, background temperature
        /// and transmission. It returns true only when that copy was made. Once the segment exists,
        /// later calls do nothing and return false, so the copy keeps the values from before the
        /// first change.
        /// </summary>
        protected bool BackupTDataSegment()
        {
            IS2Loader loaderPtr = _loader.GetLoader();
            // Get in-memory, IIRTemperatureData from loader
            IIRTemperatureData TDetc = IIRDataServices.GetIRTSensorData(true, loaderPtr);

            // Get from disk, ITemperatureData
            IIRTemperatureData TD = IIRDataServices.GetIRTSensorData(false, loaderPtr);

            bool TSensorDataBackupDone = false;
            int LastSubSegmentType = 0;

            if (null == TDetc)
            {
                loaderPtr.CreateDataSegment(SegmentType.ST_T_DATA_ORIG, ref LastSubSegmentType);

                TDetc = IIRDataServices.GetIRTSensorData(true, loaderPtr);
                if (null != TDetc && null != TD)
                {
                    TD.CopyToAndCalculate(0,
                        TDetc,
                        TD.GetEmissivity(),
                        TD.GetBgTempC(),
                        TD.GetTransmissionCorrectionCoefficient());

                    TSensorDataBackupDone = true;
                }
            }

            return TSensorDataBackupDone;
        }

        /// <summary>
        /// Emissivity and background temperature are read from image info, while transmission comes
        /// from the temperature data.
        /// </summary>
        protected override float GetEmissivity_ImageTypeSpecific()
        {
            float emissivity = _imageInfoRomulus.GetEmissivity();

            return emissivity;
        }

        protected override float SetEmissivity_ImageTypeSpecific(float emissivity)
        {
            //Backup in case client app doesn't save what it opens (only one emissivity can exist)
            BackupTDataSegment();
            // This runs after the backup, so the copy keeps the old emissivity. The new value then
            // goes to image info, the FlexCam info and the flag-false temperature data before
            // UpdateTDataSegments recalculates.
            _imageInfoRomulus.SetEmissivity(emissivity);
            _iiFlexCam.op_MemberSelection().SetEmissivity(emissivity);

            IS2Loader loaderPtr = _loader.GetLoader();
            IIRTemperatureData TD = IIRDataServices.GetIRTSensorData(false, loaderPtr);
            if (null != TD)
            {
                TD.SetEmissivity(emissivity);
            }
            UpdateTDataSegments();

            // Returns what image info holds after the write, not the argument as passed.
            return _imageInfoRomulus.GetEmissivity();
        }

        protected override float GetTransmissionCorrectionCoefficient_ImageTypeSpecific()
        {
            // Stays 1.0 when the loader has no flag-false temperature data; UpdateTDataSegments
            // uses this getter's value.
            float transmissionCorrectionCoefficient = 1.0f;

            IS2Loader loaderPtr = _loader.GetLoader();
            IIRTemperatureData TD = IIRDataServices.GetIRTSensorData(false, loaderPtr);
            if (null != TD)
            {
                transmissionCorrectionCoefficient = TD.GetTransmissionCorrectionCoefficient();
            }

            return transmissionCorrectionCoefficient;
        }

        //Function doesn't return the transmission coefficient value used for rendering
        protected override float SetTransmissionCorrectionCoefficient_ImageTypeSpecific(float transmissivity)
        {
            float transmissionCorrectionCoefficient = 1.0f;

            //Backup in case client app doesn't save what it opens (only one transmissivity can exist)
            BackupTDataSegment();

            // The sensor gets the new coefficient first; the result comes from the temperature
            // data's setter, or stays 1.0 when there is no such data.
            _irSensor.GetHandle().SetTransmissionCorrectionCoeff(transmissivity);

            IS2Loader loaderPtr = _loader.GetLoader();
            IIRTemperatureData TD = IIRDataServices.GetIRTSensorData(false, loaderPtr);
            if (null != TD)
            {
                transmissionCorrectionCoefficient = TD.SetTransmissionCorrectionCoefficient(transmissivity);
            }
            UpdateTDataSegments();

            return transmissionCorrectionCoefficient;
        }

        protected override float GetBackgroundTempC_ImageTypeSpecific()
        {
            float bgTempC = _imageInfoRomulus.GetBgTempC();

            return bgTempC;
        }

        protected override float SetBackgroundTempC_ImageTypeSpecific(float bgTempC)
        {
            //Backup in case client app doesn't save what it opens (only one emissivity can exist)
            BackupTDataSegment();
            // Same order as the emissivity setter: backup, write to image info, FlexCam info and
            // temperature data, recalculate, then return the value re-read from image info.
            _imageInfoRomulus.SetBgTempC(bgTempC);
            _iiFlexCam.op_MemberSelection().SetBgTempC(bgTempC);

            IS2Loader loaderPtr = _loader.GetLoader();
            IIRTemperatureData TD = IIRDataServices.GetIRTSensorData(false, loaderPtr);
            if (null != TD)
            {
                TD.SetBgTempC(bgTempC);
            }
            UpdateTDataSegments();

            return _imageInfoRomulus.GetBgTempC();
        }

        protected override IRLENS_TYPE GetIRLensType_ImageTypeSpecific()
        {
            return _imageInfoRomulus.GetIRLensType();
        }

        protected override string GetIRLensDescription_ImageTypeSpecific()
        {
            // Without image info, lens description and serial number are an empty string rather
            // than null.
            if (_imageInfoRomulus == null)
            {
                return string.Empty;
            }

            return _imageInfoRomulus.GetIRLensDescription();
        }

        protected override string GetIRLensSerialNumber_ImageTypeSpecific()
        {
            if (_imageInfoRomulus == null)
            {
                return string.Empty;
            }

            return _imageInfoRomulus.GetIRLensSerialNumber();
        }

        protected override IRLENS_TYPE GetAddOnIRLensType_ImageTypeSpecific()
        {
            // Add-on lens data is constant here: the type is -1 cast to IRLENS_TYPE and both texts
            // are empty.
            return (IRLENS_TYPE)(-1);
        }

        protected override string GetAddOnIRLensDescription_ImageTypeSpecific()
        {
            return string.Empty;
        }

        protected override string GetAddOnIRLensSerialNumber_ImageTypeSpecific()
        {
            return string.Empty;
        }

        protected override bool IsPIPModeSupported_CameraSpecific()
        {
            // if at least one of them doesn't support PIP mode, then the option for the other has to be incompatible
            if (_controlImage.GetHandle().IsPIPModeSupported() && _imageInfoRomulus.IsPIPModeSupported())
                return true;

            // PIP is supported only when the control image and the image info both report support.
            return false;
        }

        /// <summary>
        /// Required only when the control image both supports and requires PIP; image info is not
        /// consulted.
        /// </summary>
        protected override bool IsPIPModeRequired_CameraSpecific()
        {
            // if at least one of them doesn't support PIP mode, then the option for the other has to be incompatible
            if (_controlImage.GetHandle().IsPIPModeSupported() && _controlImage.GetHandle().IsPIPModeRequired())
                return true;

            return false;
        }

        /// <summary>
        /// The checks run in order: no embedded control image means full screen is required, and so
        /// does no PIP support. Otherwise a control image 1024 pixels wide needs full screen and
        /// one 1280 wide does not.
        /// </summary>
        protected override bool IsFSModeRequired_CameraSpecific()
        {
            // If there is no embedded control image, we don't need any control
            if (!ContainsEmbeddedControlImage())
                return true;

            // If our camera doesn't support PIP mode, we don't need any control
            if (!IsPIPModeSupported_CameraSpecific())
                return true;

            // Full screen mode is required unless the embedded image is wide enough to display a full IR image
            // 1200 width should be correct, if the embedded image is wide enough for 640*480 format (PDA)
            return _controlImage.GetHandle().GetWidth() < 1200;
        }

        /// <summary>
        /// PIP mode is read from and written to image info only.
        /// </summary>
        protected override bool GetPIPMode_ImageTypeSpecific()
        {
            return _imageInfoRomulus.GetPIPMode();
        }

        protected override void SetPIPMode_ImageTypeSpecific(bool pipMode)
        {
            _imageInfoRomulus.SetPIPMode(pipMode);
        }

        protected override IIRPaletteData GetPaletteData_ImageTypeSpecific()
        {
            // Null when ReadPaletteSegment returns no container for the ST_PALETTE_INFO segment.
            IPaletteDataContainer paletteDataContainer = ReadPaletteSegment(SegmentType.ST_PALETTE_INFO, null);
            return paletteDataContainer == null ? null : paletteDataContainer.GetPaletteData();
        }

        protected override ITempAlarmData GetTempAlarmData_ImageTypeSpecific()
        {
            // We will grab the temperature alarm data from the control image. It's possible the embedded control image 
            // doesn't exist although the temperature alarms are supported.  However it will work
            // out when the IRImageBase class generates a control image itself.
            if (ContainsEmbeddedControlImage() && IsBlendingLevelAdjustmentSupported())
            {
                // With an embedded control image and blending support, missing alarm data throws;
                // when either condition fails the result is null.
                IPaletteDataContainer paletteDataContainer = ReadPaletteSegment(SegmentType.ST_PALETTE_INFO, null);
                ITempAlarmData tempAlarmData = paletteDataContainer == null ? null : paletteDataContainer.GetTempAlarmData();
                if (tempAlarmData == null) throw new ApplicationException("tempAlarmData");
                return tempAlarmData;
            }
            return null;
        }

        /// <summary>
        /// Returns 0 when color alarm settings already exist or were just built from the palette
        /// segment's alarm data. It returns 8 when building left the holder empty, and 13 when
        /// there is no palette container or no alarm data.
        /// </summary>
        protected override int EnsureColorAlarmsSegmentPresence()
        {
            int rtn = 13;

            if (_colorAlarmSettings.GetHandle() != null)
            {
                // Early out - we already have this!
                rtn = 0;
            }
            else
            {
                ITempAlarmData tempAlarmData;
                IPaletteDataContainer paletteDataContainer = ReadPaletteSegment(SegmentType.ST_PALETTE_INFO, null);
                if (paletteDataContainer != null)
                {
                    tempAlarmData = paletteDataContainer.GetTempAlarmData();
                    if (tempAlarmData != null)
                    {
                        try
                        {
                            _colorAlarmSettings.reset(new TempAlarmScaleProxy(tempAlarmData));
                        }
                        catch (OutOfMemoryException)
                        {
                            // An out-of-memory failure while building leaves the holder empty,
                            // which the check below turns into return code 8.
                            _colorAlarmSettings.reset(null);
                        }

                        if (_colorAlarmSettings.GetHandle() != null)
                        {
                            rtn = 0;
                        }
                        else
                        {
                            rtn = 8;
                        }
                    }
                }
            }
            return rtn;
        }

        /// <summary>
        /// Center box reads and writes go straight to image info with no null check.
        /// </summary>
        public virtual Rectangle GetCenterBoxRectangle()
        {
            return _imageInfoRomulus.GetCenterBoxRectangle();
        }

        public virtual void SetCenterBoxAverageTemperature(float value)
        {
            _imageInfoRomulus.SetCenterBoxAverageTemperature(value);
        }
    }
}
