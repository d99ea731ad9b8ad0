/*
 * Adapts thermal images from one camera family to the shared image base class. Sensor sizes, model
 * name and serial number come from the camera-info object; display settings such as PIP, blending,
 * units and annotations come from the image-info object; radiometric parameters come from IR
 * sensor data fetched through the loader. Changing emissivity or background temperature follows a
 * fixed order: back up the calibrated centre point if no backup exists, write the new value to
 * image info and sensor data, then recalculate the centre point against that backup. Average, hot
 * and cold point temperatures are reported as NaN, and transmission correction is fixed at zero.
 */
namespace Selmetra.Thermography.IRImage
{
	using System;
	using System.Drawing;
	using System.Runtime.InteropServices;
	using System.Runtime;
	using System.Runtime.ExceptionServices;
	using System.Security.Permissions;
	using System.Windows.Forms;

	using Selmetra.Thermography.IRAccess;
	using Selmetra.Thermography.IS2;
	using Selmetra.Thermography.IRData;

	using IO = System.IO;
	using Drawing = System.Drawing;

	/// <summary>
	/// Image handler for the PRITARA camera family. Camera details come from _cameraInfoPritara, and
	/// display and measurement settings from _imageInfoPritara. Radiometric values are read from the
	/// IR sensor data segment held by the loader.
	/// </summary>
	internal partial class IRImagePritara : Selmetra.Thermography.IRImage.IRImageBase
	{
		/// <summary>
		/// Camera description used for sensor sizes and identity. The model-name and serial getters
		/// tolerate null, but the sensor-size methods dereference it directly, so it must be set
		/// before they run. _cleanupMembers disposes it only if it implements IDisposable.
		/// </summary>
		protected IRData.IIRCameraInfo3 _cameraInfoPritara = null;

		/// <summary>
		/// Per-image settings store. Its presence gates temperature-alarm and blending support.
		/// Many getters and setters below call it without a null check, so those require it to be
		/// set.
		/// </summary>
		protected IRData.IIRImageInfoV1 _imageInfoPritara;

		/// <summary>
		/// Readonly, so the handle object itself is never replaced. _cleanupMembers resets it to
		/// null, and Dispose then disposes the handle last.
		/// </summary>
		protected readonly ClrMarshal.GcRootHandle _internalPaletteScaleSetupView = 
			new ClrMarshal.GcRootHandle();

		[HandleProcessCorruptedStateExceptions]
		protected override void Dispose([MarshalAs(UnmanagedType.U1)] bool disposing)
		{
			if(disposing)
			{
				// Do member fields destructor cleanup FIRST
				// (Otherwise we get exceptions thrown when code in IRImageBase.Dispose() accesses "null" members deleted here.)
				//
				try
				{
					_cleanupMembers();
				}
				finally
				{
					// The nested finally blocks make the base disposal and the handle disposal run
					// even if member cleanup or the base Dispose throws.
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
				// The finalizer path only calls the base class and touches none of the managed
				// members owned here.
				base.Dispose(false);
			}
		}

		private void _cleanupMembers()
		{
			IRData.IIRCameraInfo3 cameraInfoPritara = this._cameraInfoPritara;
			if(cameraInfoPritara != null)
			{
				IDisposable disposable1 = cameraInfoPritara as IDisposable;
				if(disposable1 != null)
				{
					disposable1.Dispose();
				}
			}
			IIRImageInfoV1 imageInfoPritara = this._imageInfoPritara;
			if(imageInfoPritara != null)
			{
				IDisposable disposable2 = imageInfoPritara as IDisposable;
				if(disposable2 != null)
				{
					disposable2.Dispose();
				}
			}
			// Only the view held by the handle is released here; the handle object stays alive so
			// Dispose can dispose it afterwards.
			this._internalPaletteScaleSetupView.reset(null);
		}

		// A 2x2 box just up and left of the sensor centre, as the FlexCam images mark it.
		public override Rectangle GetCenterPointIRSensorLocation()
		{
			Size size = _irSensor.GetHandle().GetSize();
			// Halving by shift and stepping back one pixel puts the box across the middle. For a
			// 320x240 sensor: (160-1, 120-1) = (159,119), covering columns 159 to 160 and rows 119
			// to 120.
			return new Rectangle((size.Width >> 1) - 1, (size.Height >> 1) - 1, 2, 2);
		}

		public override IR_CAMERA_FAMILY GetIRCameraFamily()
		{
			return IR_CAMERA_FAMILY.TI_PRITARA;
		}

		public override float GetCenterPointTempC(int frameIndex)
		{
			// NaN is returned when there is no centre point segment; the cast to float keeps NaN.
			// frameIndex is not used, so every frame reports the same point.
			double temperature = double.NaN;
			IRData.ICalibratedMeasurementPoint calibratedMeasurementPoint = this.ReadCalibratedPointSegment(SegmentType.ST_THERMA_DATA_2, null);
			if(null != calibratedMeasurementPoint)
			{
				temperature = calibratedMeasurementPoint.GetValue(TemperatureUnit.Celsius);
			}
			return (float)temperature;
		}

		/// <summary>
		/// This method and the hot and cold point getters below return NaN for every frame, so
		/// callers must handle a missing value.
		/// </summary>
		public override float GetAvgTempC(int frameIndex)
		{
			return float.NaN;
		}

		public override float GetHotPointTempC(int frameIndex)
		{
			return float.NaN;
		}

		public override float GetColdPointTempC(int frameIndex)
		{
			return float.NaN;
		}

		public override CompassData CompassInfo
		{
			get
			{
				return new CompassData_Impl(false, -1.0, -1.0);
			}
		}

		[return: MarshalAs(UnmanagedType.U1)]
		public override bool IsTemperatureAlarmsSupported()
		{
			// Alarms need both the image-info object and an embedded control image; either one
			// missing gives false.
			return (null != this._imageInfoPritara && this.ContainsEmbeddedControlImage());
		}

		[return: MarshalAs(UnmanagedType.U1)]
		public override bool IsBlendingLevelAdjustmentSupported()
		{
			return base.IsBlendingLevelAdjustmentSupported() && null != this._imageInfoPritara;
		}

		/// <summary>
		/// Blending levels use a 0 to 255 scale: 255 means full IR and 0 (below) means full visible
		/// light. The type-specific getter falls back to 255.
		/// </summary>
		public override int GetImageTypeCompatibleBlendingLevelValueForFullIR()
		{
			return (int)255;
		}

		public override int GetImageTypeCompatibleBlendingLevelValueForFullVL()
		{
			return (int)0;
		}

		[return: MarshalAs(UnmanagedType.U1)]
		public override bool GetShowRadiometricAnnotations()
		{
			// No null check here, so the image-info object must be set; the same holds for the hot
			// and cold point flags below.
			return this._imageInfoPritara.GetShowRadiometricAnnotations();
		}

		public override void SetShowRadiometricAnnotations([MarshalAs(UnmanagedType.U1)] bool showFlag)
		{
			this._imageInfoPritara.SetShowRadiometricAnnotations(showFlag);
		}

		public virtual void SetShowHotpoint([MarshalAs(UnmanagedType.U1)] bool showFlag)
		{
			this._imageInfoPritara.SetShowHotpoint(showFlag);
		}

		public virtual void SetShowColdpoint([MarshalAs(UnmanagedType.U1)] bool showFlag)
		{
			this._imageInfoPritara.SetShowColdpoint(showFlag);
		}

		protected override int GetImageTypeCompatibleBlendingLevelValue_ImageTypeSpecific()
		{
			// When blending is unsupported, or image info is null, the result is 255 (full IR),
			// not the stored alpha level.
			if(this.IsBlendingLevelAdjustmentSupported())
			{
				IIRImageInfoV1 imageInfoPritara = this._imageInfoPritara;
				if(null != imageInfoPritara)
				{
					return imageInfoPritara.GetAlphaLevel();
				}
			}
			return this.GetImageTypeCompatibleBlendingLevelValueForFullIR();
		}

		protected override void SetImageTypeCompatibleBlendingLevelValue_ImageTypeSpecific(byte blendingLevelValue)
		{
			// When blending is unsupported the request is dropped without error; the byte
			// parameter already limits the value to 0 to 255.
			if(this.IsBlendingLevelAdjustmentSupported())
			{
				IIRImageInfoV1 imageInfoPritara = this._imageInfoPritara;
				if(null != imageInfoPritara)
				{
					imageInfoPritara.SetAlphaLevel(blendingLevelValue);
				}
			}
		}

		public override void PrepareForSave([MarshalAs(UnmanagedType.U1)] bool persistingToDisk)
		{
		}

		/// <summary>
		/// The target image uses the visible-light sensor dimensions from camera info.
		/// </summary>
		protected override Drawing.Size GetStandardTargetImageSize()
		{
			Drawing.Size size = new Drawing.Size((int)this._cameraInfoPritara.GetVLSensorWidth(), (int)this._cameraInfoPritara.GetVLSensorHeight());
			return size;
		}

		protected override Drawing.Size GetStandardPIPImageSize()
		{
			Drawing.Size pipAreaSize = this.GetStandardTargetImageSize();
			// Without an embedded control image the PIP area is the full target size. With one,
			// the control image works the area out from the visible-light sensor size.
			if(this.ContainsEmbeddedControlImage())
			{
				Drawing.Size targetAreaSize = new Size((int)this._cameraInfoPritara.GetVLSensorWidth(), (int)this._cameraInfoPritara.GetVLSensorHeight());
				pipAreaSize = this._controlImage.GetHandle().GetPIPAreaSize(targetAreaSize);
			}
			return pipAreaSize;
		}

		public override float SetTransmissionCorrectionCoefficient(float transmissionCorrectionCoeff)
		{
			// The type-specific setter returns 0.0f and stores nothing, so this call leaves the
			// coefficient unchanged and returns 0.
			return this.SetTransmissionCorrectionCoefficient_ImageTypeSpecific(transmissionCorrectionCoeff);
		}

		public override Size GetTIDeviceIRSensorSize()
		{
			return this.GetTIDeviceIRModelSensorSize_ImageTypeSpecific();
		}

		protected override Size GetTIDeviceIRModelSensorSize_ImageTypeSpecific()
		{
			Drawing.Size size = new Drawing.Size((int)this._cameraInfoPritara.GetIRSensorWidth(), (int)this._cameraInfoPritara.GetIRSensorHeight());
			return size;
		}

		protected override Size GetTIDeviceVLSensorSize_ImageTypeSpecific()
		{
			Drawing.Size size = new Drawing.Size((int)this._cameraInfoPritara.GetVLSensorWidth(), (int)this._cameraInfoPritara.GetVLSensorHeight());
			return size;
		}

		/// <summary>
		/// Validates and repairs the radiometric inputs in the sensor data. It throws if image info
		/// is null or if emissivity, background temperature or transmission is NaN or infinite.
		/// Emissivity is normalized and written back, and an invalid background temperature is
		/// replaced with -273.15.
		/// </summary>
		protected override void CheckRadiometryCoefficients_ImageTypeSpecific()
		{
			IIRImageInfoV1 imageInfoPritara = this._imageInfoPritara;
			if (imageInfoPritara == null)
			{ 
				throw new ApplicationException();
			}

			IIRSensorData2 sensorData2 = (IIRSensorData2)IIRDataServices.GetIRSensorData(this._loader.GetLoader());

			float emissivity = sensorData2.GetEmissivity();
			float bgTempC = sensorData2.GetBgTempC();
			float transmissionCorrectionCoeff = sensorData2.GetTransmissionCorrectionCoefficient();

			if (!float.IsNaN(emissivity) && !float.IsInfinity(emissivity)
				&& !float.IsNaN(bgTempC) && !float.IsInfinity(bgTempC)
				&& !float.IsNaN(transmissionCorrectionCoeff) && !float.IsInfinity(transmissionCorrectionCoeff))
			{
				TempHelpers.NormalizeEmissivity(ref emissivity);
				sensorData2.SetEmissivity(emissivity);
				if (!TempHelpers.IsValidTempC(bgTempC))
				{
					sensorData2.SetBgTempC(-273.15f);
				}
				// Only values at or below 0.25 or above 1 reach the inner branch: 0.2 and 0.25
				// become 0.3, and 1.5 becomes 1. A value such as 0.27 fails the outer test and
				// stays as it is.
				if (transmissionCorrectionCoeff <= 0.25f || transmissionCorrectionCoeff > 1)
				{
					if (transmissionCorrectionCoeff < 0.3f)
					{
						sensorData2.SetTransmissionCorrectionCoefficient(0.3f);
					}
					else if (transmissionCorrectionCoeff > 1)
					{
						sensorData2.SetTransmissionCorrectionCoefficient(1);
					}
				}
			}
			else
			{
				throw new System.ApplicationException("em/bgTempC/transmission");
			}
		}

		protected override string GetTIDeviceModelName_ImageTypeSpecific()
		{
			// Null camera info gives null; a null or empty model name falls back to the fixed
			// series string.
			if (this._cameraInfoPritara == null)
			{
				return null;
			}
			string cameraModelDescription = this._cameraInfoPritara.GetModelName();
			if (!string.IsNullOrEmpty(cameraModelDescription))
			{
				return cameraModelDescription;
			}

			return "VT Series";
		}

		protected override string GetTIDeviceSerialNumber_ImageTypeSpecific()
		{
			IIRCameraInfo3 cameraInfoPritara = this._cameraInfoPritara;
			// Null when there is no camera info.
			return (cameraInfoPritara == null) ? ((string)null) : cameraInfoPritara.GetTIDeviceSerialNumberString();
		}

		protected override long GetCaptureDateTimeInWindowsFormat_ImageTypeSpecific()
		{
			// This method and the two unit accessors below call image info directly, so it must be
			// set.
			return this._imageInfoPritara.GetImageTimestampInWindowsFormat();
		}

		protected override TemperatureUnit GetDefaultTempUnits_ImageTypeSpecific()
		{
			return this._imageInfoPritara.GetDisplayTemperatureUnits();
		}

		protected override void SetDefaultTempUnits_ImageTypeSpecific(TemperatureUnit desiredTempUnits)
		{
			this._imageInfoPritara.SetDisplayTemperatureUnits(desiredTempUnits);
		}

		[return: MarshalAs(UnmanagedType.U1)]
		protected virtual bool UpdateTDataSegments()
		{
			bool recalcOk = false;
			// Dereferenced without a null check whenever a backup exists. BackupTDataSegment
			// creates that backup from the current sensor data, and only when this centre point
			// exists.
			IRData.ICalibratedMeasurementPoint tDataCenter = ReadCalibratedPointSegment(SegmentType.ST_THERMA_DATA_2, null);
			IRData.ICalibratedMeasurementPointBackup backupTDataCenter =
				ReadCalibratedPointBackupSegment(SegmentType.ST_ONLINE_IMAGING_CALIBRATED_MEASUREMENT_POINT, null);
			// Without a backup there is nothing to compare against, and the result stays false.
			// Otherwise Recalculate gets the backup, which holds the parameters captured when it
			// was made, together with the current emissivity and background temperature from the T
			// data segment.
			if (null != backupTDataCenter)
			{ 
				// compute new values based on refreshed emissivity/bgtemp
				IIRSensorData2 irSensorData2 = this.ReadIRSensorDataSegment(SegmentType.ST_T_DATA, null);
				recalcOk = tDataCenter.Recalculate(backupTDataCenter,
					irSensorData2.GetEmissivity(), irSensorData2.GetBgTempC());
			}
			return recalcOk;
		}

		/// <summary>
		/// Creates the reference backup at most once. If a backup already exists it is kept, so
		/// every later change is recalculated from the parameters captured on the first edit.
		/// createErr is not inspected, and the method returns true in every case.
		/// </summary>
		[return: MarshalAs(UnmanagedType.U1)]
		protected bool BackupTDataSegment()
		{
			IRData.ICalibratedMeasurementPoint tDataCenter = ReadCalibratedPointSegment(SegmentType.ST_THERMA_DATA_2, null);

			// no reference-backup data present yet, and a centre point for it to refer to
			if (null != tDataCenter && null == ReadCalibratedPointSegment(SegmentType.ST_ONLINE_IMAGING_CALIBRATED_MEASUREMENT_POINT, null))  
			{
				IIRSensorData2 irSensorData2 = this.ReadIRSensorDataSegment(SegmentType.ST_T_DATA, null);

				// instantiate new T (DATA) ReferenceBackup (segment)
				// A failed creation is seen below, where the segment is read back.
				int createErr = 0;
				this._loader.GetLoader().CreateDataSegment(SegmentType.ST_ONLINE_IMAGING_CALIBRATED_MEASUREMENT_POINT, ref createErr);
				IRData.ICalibratedMeasurementPointBackup tDataCenterBackup =
					this.ReadCalibratedPointSegment(SegmentType.ST_ONLINE_IMAGING_CALIBRATED_MEASUREMENT_POINT, null)
					as IRData.ICalibratedMeasurementPointBackup;

				if (null != tDataCenterBackup)
				{
					tDataCenterBackup.InitializeNew(this._loader.GetLoader(),
						irSensorData2.GetEmissivity(),
						irSensorData2.GetBgTempC());
				}
			}

			return true;
		}

		protected override float GetEmissivity_ImageTypeSpecific()
		{
			// Emissivity reads as 0 when the loader has no IR sensor data.
			float emissivity = 0.0f;
			IIRSensorData2 irSensorData2;

			irSensorData2 = (IIRSensorData2)IIRDataServices.GetIRSensorData(this._loader.GetLoader());
			if (null != irSensorData2)
			{
				emissivity = irSensorData2.GetEmissivity();
			}
			return emissivity;
		}

		protected override float SetEmissivity_ImageTypeSpecific(float emissivity)
		{

			// The backup must come before any write: if it ran after the new value was stored, it
			// would capture the new emissivity, and the recalculation would see no change.
			BackupTDataSegment();

			this._imageInfoPritara.SetEmissivity(emissivity);

			IIRSensorData2 irSensorData2 =
				(IIRSensorData2)IIRDataServices.GetIRSensorData(this._loader.GetLoader());
			if (null != irSensorData2)
			{
				irSensorData2.SetEmissivity(emissivity);

				// trigger (user-requested) update
				this.UpdateTDataSegments();

				// The result is read back from sensor data, not echoed from the argument. Image
				// info is the fallback source only when no sensor data exists.
				return irSensorData2.GetEmissivity();
			}
			else
			{
				return this._imageInfoPritara.GetEmissivity();
			}
		}

		/// <summary>
		/// Transmission correction is not held for this camera: the getter and setter both return 0
		/// and store nothing.
		/// </summary>
		protected override float GetTransmissionCorrectionCoefficient_ImageTypeSpecific()
		{
			return 0.0f;
		}

		protected override float SetTransmissionCorrectionCoefficient_ImageTypeSpecific(float transmissivity)
		{
			return 0.0f;
		}

		protected override float GetBackgroundTempC_ImageTypeSpecific()
		{
			// When there is no sensor data the result is -274, which is below -273.15 and so can
			// never be a real reading.
			float backgroundTempC = -274f;

			IIRSensorData2 irSensorData2 = (IIRSensorData2)IIRDataServices.GetIRSensorData(this._loader.GetLoader());
			if(null != irSensorData2)
			{
				backgroundTempC = irSensorData2.GetBgTempC();
			}

			return backgroundTempC;
		}

		protected override float SetBackgroundTempC_ImageTypeSpecific(float bgTempC)
		{
			// Same sequence as the emissivity setter: back up the old parameters, write image info
			// and sensor data, then recalculate and read the stored value back.
			BackupTDataSegment();

			this._imageInfoPritara.SetBgTempC(bgTempC);

			IIRSensorData2 irSensorData2 =
				(IIRSensorData2)IIRDataServices.GetIRSensorData(this._loader.GetLoader());
			if (null != irSensorData2)
			{
				irSensorData2.SetBgTempC(bgTempC);

				// trigger (user-requested) update
				this.UpdateTDataSegments();
	
				return irSensorData2.GetBgTempC();
			}
			else
			{
				return this._imageInfoPritara.GetBgTempC();
			}
		}

		protected override IRLENS_TYPE GetIRLensType_ImageTypeSpecific()
		{
			// Unlike the lens description and serial getters below, which return an empty string
			// on null image info, this one dereferences it directly.
			return this._imageInfoPritara.GetIRLensType();
		}

		protected override string GetIRLensDescription_ImageTypeSpecific()
		{
			IIRImageInfoV1 imageInfoPritara = this._imageInfoPritara;
			return (imageInfoPritara == null) ? string.Empty : imageInfoPritara.GetIRLensDescription();
		}

		protected override string GetIRLensSerialNumber_ImageTypeSpecific()
		{
			IIRImageInfoV1 imageInfoPritara = this._imageInfoPritara;
			return (imageInfoPritara == null) ? string.Empty : imageInfoPritara.GetIRLensSerialNumber();
		}

		protected override IRLENS_TYPE GetAddOnIRLensType_ImageTypeSpecific()
		{
			// No add-on lens is reported: the type is undefined and the description and serial are
			// empty.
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
			// Requires both the control image and the image-info object to allow PIP; the control
			// image handle is dereferenced, so one must be present.
			return (this._controlImage.GetHandle().IsPIPModeSupported() && this._imageInfoPritara.IsPIPModeSupported());
		}

		[return: MarshalAs(UnmanagedType.U1)]
		protected override bool IsPIPModeRequired_CameraSpecific()
		{
			// Requirement is decided by the control image alone, and only when that image also
			// supports PIP.
			return (this._controlImage.GetHandle().IsPIPModeSupported() && this._controlImage.GetHandle().IsPIPModeRequired());
		}

		/// <summary>
		/// Full screen is forced when there is no control image or no PIP support. Otherwise the
		/// control image width decides: 104 returns true and 105 returns false.
		/// </summary>
		[return: MarshalAs(UnmanagedType.U1)]
		protected override bool IsFSModeRequired_CameraSpecific()
		{
			// No associated fusion control image? Then the default display mode must be full screen.
			if(false == this.ContainsEmbeddedControlImage())
			{
				return true;
			}

			// If not PiP mode supported, then the only available display mode must be full screen.
			if(false == this.IsPIPModeSupported_CameraSpecific())
			{
				return true;
			}

			// The control image size determines whether the fusion image can be displayed in PIP mode
			return this._controlImage.GetHandle().GetWidth() < 105;
		}
			
		[return: MarshalAs(UnmanagedType.U1)]
		protected override bool GetPIPMode_ImageTypeSpecific()
		{
			return _imageInfoPritara.GetPIPMode();
		}

		protected override void SetPIPMode_ImageTypeSpecific([MarshalAs(UnmanagedType.U1)] bool pipMode)
		{
			_imageInfoPritara.SetPIPMode(pipMode);
		}

		protected override IIRPaletteData GetPaletteData_ImageTypeSpecific()
		{
			IPaletteDataContainer containerWeb =
				this.ReadPaletteSegment(SegmentType.ST_PALETTE_INFO, null);
			// Null when the palette info segment is absent.
			return (containerWeb == null) ? ((IIRPaletteData)null) : containerWeb.GetPaletteData();
		}

		protected override ITempAlarmData GetTempAlarmData_ImageTypeSpecific()
		{
			// Returns null unless there is an embedded control image and blending is supported. In
			// that case a missing palette segment or missing alarm data throws instead of
			// returning null.
			if(this.ContainsEmbeddedControlImage() && this.IsBlendingLevelAdjustmentSupported())
			{
				IPaletteDataContainer containerWeb =
					this.ReadPaletteSegment(SegmentType.ST_PALETTE_INFO, null);
				ITempAlarmData tempAlarmData = (containerWeb == null) ? ((ITempAlarmData)null) : containerWeb.GetTempAlarmData();
				if(null == tempAlarmData)
				{
					throw new System.ApplicationException("tempAlarmData");
				}
				return tempAlarmData;
			}
			return null;
		}

		protected override int EnsureColorAlarmsSegmentPresence()
		{
			// Existing alarm settings are kept as they are, so repeated calls do not rebuild the
			// proxy.
			if(null != this._colorAlarmSettings.GetHandle())
			{
				return (int)0;
			}
			ITempAlarmData tempAlarmData;
			IPaletteDataContainer containerWeb =
				this.ReadPaletteSegment(SegmentType.ST_PALETTE_INFO, null);
			if(null != containerWeb)
			{
				tempAlarmData = containerWeb.GetTempAlarmData();
				if(null != tempAlarmData)
				{
					try
					{
						// Running out of memory while building the proxy is caught and leaves the
						// handle null, which is reported as 8 below.
						this._colorAlarmSettings.reset(new TempAlarmScaleProxy(tempAlarmData));
					}
					catch (OutOfMemoryException)
					{
						this._colorAlarmSettings.reset(null);
					}
					return (null == this._colorAlarmSettings.GetHandle()) ? ((int)8) : ((int)0);
				}
			}
			// 13 is returned when the palette segment or its alarm data is missing; the method
			// returns 0 only when settings exist or were just built.
			return (int)13;
		}

		public virtual Drawing.Rectangle GetCenterBoxRectangle()
		{
			// Both centre-box accessors pass straight through to image info and require it to be
			// set.
			return this._imageInfoPritara.GetCenterBoxRectangle();
		}

		public virtual void SetCenterBoxAverageTemperature(float value)
		{
			this._imageInfoPritara.SetCenterBoxAverageTemperature(value);
		}

		/// <summary>
		/// Palette scale proxy with PRITARA-specific fixed answers: a palette size of 0xef and ultra
		/// contrast always supported. It hands back itself as the palette data.
		/// </summary>
		internal class IRPaletteScaleProxyPritaraInternal : IRPaletteScaleProxy
		{
			/// <summary>
			/// Owner image and flag as passed to the constructor; the overrides in this class do
			/// not use them.
			/// </summary>
			public IRImageBase _ownerImage;
			public bool        _privatePaletteScaleSetupView;


			public IRPaletteScaleProxyPritaraInternal(
				IRImageBase ownerImage, IIRPaletteData irPaletteData, 
				[MarshalAs(UnmanagedType.U1)] bool privatePaletteScaleSetupView) : 
					base(irPaletteData)
			{
				this._ownerImage = ownerImage;
				this._privatePaletteScaleSetupView = privatePaletteScaleSetupView;
			}

			[HandleProcessCorruptedStateExceptions]
			protected override void Dispose([MarshalAs(UnmanagedType.U1)] bool disposing)
			{
				// There is nothing of its own to release, so only the base disposal runs, inside
				// finally.
				if(disposing)
				{

					try
					{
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

			public override uint ReadPaletteSizeField()
			{
				// Fixed size, whatever the wrapped palette data contains.
				return 0xef;
			}

			[return: MarshalAs(UnmanagedType.U1)]
			public override bool ReadUltraContrastModeField()
			{
				// Defers to the base reading, as does the auto-scale span getter below.
				bool res = base.ReadUltraContrastModeField();
				return res;
			}

			[return: MarshalAs(UnmanagedType.U1)]
			public override bool ReadUltraContrastModeSupported()
			{
				return true;
			}

			public override float ReadMinPaletteSpanCForAutoScaleMode()
			{
				return base.ReadMinPaletteSpanCForAutoScaleMode();
			}

			public override IIRPaletteData GetIRPaletteData()
			{
				// Returning the proxy itself means callers asking for palette data read through
				// the overrides above, not through the wrapped data.
				return this;
			}
		}
	}
}
