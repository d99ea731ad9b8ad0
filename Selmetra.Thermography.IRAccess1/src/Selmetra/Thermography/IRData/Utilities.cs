/*
 * Declares internal contracts for reading and changing thermal image data: sensor and temperature
 * frames with conversions between energy and temperature, calibration data, palette, alarm and
 * isotherm settings, visible-light and video segments, thumbnails and named string properties.
 * Most interfaces extend IIRRelatedData, and IVLData and IVideoData also inherit their own
 * field-reading interfaces. Every bool crossing these signatures carries MarshalAs U1, so it is
 * passed as a single byte rather than the default four-byte BOOL. Radiometric settings
 * (emissivity, background temperature in C and transmission coefficient) appear on several
 * interfaces, each with its own getter and setter. A public InterpolationScheme enum closes the
 * file.
 */
namespace Selmetra.Thermography.IRData
{
	using System.Runtime.InteropServices;
	using Selmetra.Thermography.LibSupport1;
	
	/// <summary>
	/// Energy here is a short, while IIRTemperatureData uses a float for the same conversions, so
	/// values are not interchangeable between the two without a cast.
	/// </summary>
	internal interface IIRSensorData2 : IIRSensorData
	{
		/// <summary>
		/// The _Orig arguments give the emissivity, background temperature and transmission
		/// coefficient that the conversion for the given frame is evaluated under, separate from
		/// whatever the Get methods below currently return.
		/// </summary>
		short EnergyFromTempC(int frameIndex, float tempC_Target,
			float em_Orig, float bgTempC_Orig, float transmissionCoeff_Orig);
		float TempCFromEnergy(int frameIndex, short energy_Target,
			float em_Orig, float bgTempC_Orig, float transmissionCoeff_Orig);
		float GetEmissivity();
		float GetBgTempC();
		float GetTransmissionCorrectionCoefficient();
		float SetEmissivity (float value);
		float SetBgTempC (float value);
		float SetTransmissionCorrectionCoefficient (float value);
	}

	/// <summary>
	/// Sensor width and height are ushort, so each is limited to 65535, and the timestamp is an
	/// encoded long rather than a DateTime.
	/// </summary>
	internal interface IIRSimpleImageInfo : IIRImageInfoV1
	{
		ushort GetIRSensorWidth();
		ushort GetIRSensorHeight();
		long GetEncodedImageTimestamp();
		Selmetra.Thermography.IRAccess.TemperatureUnit GetTemperatureUnits();

		/// <summary>
		/// Parallax offsets are addressed by both axis and the pipMode flag, and Get and Set take
		/// the same flag.
		/// </summary>
		short GetXParallaxOffset([MarshalAs(UnmanagedType.U1)] bool pipMode);
		void SetXParallaxOffset([MarshalAs(UnmanagedType.U1)] bool pipMode, short xParallax);
		short GetYParallaxOffset([MarshalAs(UnmanagedType.U1)] bool pipMode);
		void SetYParallaxOffset([MarshalAs(UnmanagedType.U1)] bool pipMode, short yParallax);

		void SetAreaSubsetDefinition(ICameraAvailableIRData subsetSegment);
	}

	/// <summary>
	/// The float energy variant of the sensor interface, adding raw per-frame pointer access and
	/// recalculation into another IIRTemperatureData.
	/// </summary>
	internal interface IIRTemperatureData : IIRRelatedData
	{
		ushort GetIRDataWidth();
		ushort GetIRDataHeight();

		/// <summary>
		/// The err argument receives an error code beside the pointer, so it should be checked
		/// before the pointer is dereferenced; the grid it points into is described by
		/// GetIRDataWidth and GetIRDataHeight, e.g. 320 by 240 gives 76800 cells.
		/// </summary>
		unsafe float* GetIRSensorDataPtrDirect(int frameIndex, ref int err);

		float EnergyFromTempC(int frameIndex, float tempC_Target,
			float em_Orig, float bgTempC_Orig, float transmissionCoeff_Orig);
		float TempCFromEnergy(int frameIndex, float energy_Target,
			float em_Orig, float bgTempC_Orig, float transmissionCoeff_Orig);

		/// <summary>
		/// Both this and Recalculate write into a caller-supplied destination for one frame using
		/// the three radiometric values passed in, and report success as a bool.
		/// </summary>
		[return: MarshalAs(UnmanagedType.U1)]
		bool CopyToAndCalculate(int frameIndex, IIRTemperatureData destination,
			float emissivity, float bgTempC, float transmissionFactor);

		[return: MarshalAs(UnmanagedType.U1)]
		bool Recalculate(int frameIndex, IIRTemperatureData destination,
			float emissivity_new, float bgTempC_new, float transmissionFactor_new);

		float GetEmissivity();
		float GetBgTempC();
		float GetTransmissionCorrectionCoefficient();
		float SetEmissivity (float value);
		float SetBgTempC (float value);
		float SetTransmissionCorrectionCoefficient (float value);

		int GetMovieTimeOffsetInMilliseconds(int frameIndex);
	}

	/// <summary>
	/// Calibration data exposing the valid sensor value range and raw pointers to two coefficient
	/// arrays.
	/// </summary>
	internal interface INemesisCalData : ICalDataInfo
	{
		int GetMinValidSensorValue();
		int GetMaxValidSensorValue();
		unsafe float* GetNCoeffsPtr();
		unsafe float* GetDCoeffsPtr();

		float ComputeEnergyFromTemperature(float bgTempC);

		/// <summary>
		/// The caller supplies writable locations for the two uint indexes and a float table of at
		/// least weightsTableLength entries; zeroWeightsTable is passed as one byte, and the
		/// weighted result comes back as a float.
		/// </summary>
		unsafe float ComputePSpanWeights_VAR3(
			int minPValue,
			int maxPValue,
			uint* minTableIndex,
			uint* maxTableIndex,
			float* weightsTable, uint weightsTableLength,
			[MarshalAs(UnmanagedType.U1)] bool zeroWeightsTable);
	}

	/// <summary>
	/// Each reading here is separate from ICalDataInfo, and the minimum auto span is looked up per
	/// palette.
	/// </summary>
	internal interface INemesisCalDataExtension : IIRRelatedData
	{
		uint GetHallEffectSensorReading();
		int GetMaxDistinctPaletteColors();
		float GetMinAutoSpanForLinearPaletteMode (Selmetra.Thermography.IRAccess.IR_PALETTE schemeName);
	}

	/// <summary>
	/// Groups palette, isotherm and alarm settings so all three are reached through one
	/// related-data object.
	/// </summary>
	internal interface IPaletteDataContainer : IIRRelatedData
	{
		IIRPaletteData GetPaletteData();
		ITempIsothermData GetIsothermData();
		ITempAlarmData GetTempAlarmData();
	}

	/// <summary>
	/// Unlike IIRSensorData2 and IIRTemperatureData, whose setters return a float, these setters
	/// return an int.
	/// </summary>
	internal interface IRadiometryInfo : IIRRelatedData
	{
		float GetEmissivity();
		int SetEmissivity (float em);
	
		float GetBgTempC();
		int SetBgTempC (float bgTempC);
	}

	internal interface IRomulusCalData : ICalDataInfo
	{
		float ComputeEnergyFromTemperature(float bgTempC);
	}

	/// <summary>
	/// Each Read has a Write of the same type, and the ultracontrast and display-ramp fields mix
	/// ushort, short and uint widths.
	/// </summary>
	internal interface IRomulusUltracontrastParameters
	{
		[return: MarshalAs(UnmanagedType.U1)]
		bool HasUltracontrastParameters();
		ushort ReadUltraContrastLogLinMixTempMaxMin();
		void WriteUltraContrastLogLinMixTempMaxMin (ushort value);

		ushort ReadUltraContrastLogLinMix();
		void WriteUltraContrastLogLinMix (ushort value);

		short ReadUltraContrastParamA();
		void WriteUltraContrastParamA (short value);

		short ReadUltraContrastParamB();
		void WriteUltraContrastParamB (short value);

		short ReadUltraContrastSpare1();
		void WriteUltraContrastSpare1 (short value);

		short ReadUltraContrastSpare2();
		void WriteUltraContrastSpare2 (short value);

		uint ReadIRDisplayRampThreshold();
		void WriteIRDisplayRampThreshold (uint value);

		uint ReadIRDisplayRampShift();
		void WriteIRDisplayRampShift (uint value);
	}

	/// <summary>
	/// CanSetPropertyName and CanSetPropertyValue let a caller test a string before calling the
	/// int-returning setters.
	/// </summary>
	internal interface IStringProperty : IIRRelatedData
	{
		string GetPropertyName();
		int SetPropertyName (string propName);

		string GetPropertyValue();
		int SetPropertyValue (string propValue);

		/**
		See if custom property name is approved.
		@param[in] custom property name to be set.
		@return true if it is OK to set it.
		*/
		[return: MarshalAs(UnmanagedType.U1)]
		bool CanSetPropertyName (string propName);

		/**
		See if custom property value is approved.
		@param[in] custom property value to be set.
		@return true if it is OK to set it.
		*/
		[return: MarshalAs(UnmanagedType.U1)]
		bool CanSetPropertyValue (string propValue);
	}

	/// <summary>
	/// The minimum and maximum range bounds each have their own enable flag alongside a temperature
	/// in C, and isotherm mode keeps its own RGB32 color here.
	/// </summary>
	internal interface ITempAlarmData
	{
		[return: MarshalAs(UnmanagedType.U1)]
		bool ReadTempAlarmEnabledField();
		void WriteTempAlarmEnabledField ([MarshalAs(UnmanagedType.U1)] bool enabled);

		[return: MarshalAs(UnmanagedType.U1)]
		bool ReadTempAlarmRangeInvertedField();
		void WriteTempAlarmRangeInvertedField ([MarshalAs(UnmanagedType.U1)] bool insideRange);

		[return: MarshalAs(UnmanagedType.U1)]
		bool ReadTempAlarmRangeMinEnabledField();
		void WriteTempAlarmRangeMinEnabledField ([MarshalAs(UnmanagedType.U1)] bool minRangeEnabled);

		float ReadTempAlarmRangeMinTempCField();
		void WriteTempAlarmRangeMinTempCField (float rangeMinTempC);
	
		[return: MarshalAs(UnmanagedType.U1)]
		bool ReadTempAlarmRangeMaxEnabledField();
		void WriteTempAlarmRangeMaxEnabledField ([MarshalAs(UnmanagedType.U1)] bool maxRangeEnabled);

		float ReadTempAlarmRangeMaxTempCField();
		void WriteTempAlarmRangeMaxTempCField (float rangeMaxTempC);

		[return: MarshalAs(UnmanagedType.U1)]
		bool ReadIsothermModeField();
		void WriteIsothermModeField ([MarshalAs(UnmanagedType.U1)] bool isothermModeFlag);

		uint ReadIsothermModeColorRGB32();
		void WriteIsothermModeColorRGB32 (uint isothermModeColorRGB32);
	}

	/// <summary>
	/// The color can come either from an int choice field or from a uint RGB32 custom color, both
	/// stored as separate fields.
	/// </summary>
	internal interface ITempIsothermData
	{
		[return: MarshalAs(UnmanagedType.U1)]
		bool ReadTempIsothermEnabledField();
		void WriteTempIsothermEnabledField ([MarshalAs(UnmanagedType.U1)] bool enabled);

		float ReadTempIsothermRangeMinTempCField();
		void WriteTempIsothermRangeMinTempCField (float rangeMinTempC);

		float ReadTempIsothermRangeMaxTempCField();
		void WriteTempIsothermRangeMaxTempCField (float rangeMaxTempC);

		int ReadTempIsothermColorChoiceField();
		void WriteTempIsothermColorChoiceField (int isothermColorChoice);

		uint ReadTempIsothermCustomColor();
		void WriteTempIsothermCustomColor (uint colorValueRGB32);
	}

	/// <summary>
	/// A thumbnail can be set from a Bitmap or from a raw blob, where stride is the byte length of
	/// one row and blobSizeBytes the total, e.g. 80 pixels at 4 bytes give a stride of 320.
	/// </summary>
	internal interface IThumbnailImageData : IIRRelatedData
	{
		ushort GetThumbnailImageWidth();
		ushort GetThumbnailImageHeight();
		int GetThumbnailImageBlobFormat();

		System.Drawing.Bitmap GetThumbnailImage();
	
		unsafe int SetThumbnailImageBlobPtr (void* thumbnailBlobPtr, uint stride, uint blobSizeBytes);

		int SetThumbnailImage (System.Drawing.Bitmap bmp);
	}

	/// <summary>
	/// Put reports success as a bool, while the setters on the sensor interfaces return a float.
	/// </summary>
	internal interface ITransmissionDataSegment : IIRRelatedData
	{
		float GetTransmissionCorrectionCoefficient();
		[return: MarshalAs(UnmanagedType.U1)]
		bool PutTransmissionCorrectionCoefficient (float newVal);
	}

	/// <summary>
	/// GetDataHeaderSize gives the length of the block behind the untyped pointer from
	/// GetDataHeader, and GetDataHeaderVersion its version.
	/// </summary>
	internal interface IUpgradedFeaturesData : IIRRelatedData
	{
		uint GetDataHeaderVersion();
		uint GetDataHeaderSize();

		unsafe void* GetDataHeader();
	}

	/// <summary>
	/// GetFOV writes its result into the ref rectangle and returns an int, with the offsets and
	/// maximum size bounding that rectangle.
	/// </summary>
	internal interface IVLData : IIRRelatedData, IVLDataInfo
	{
		int GetFOV([MarshalAs(UnmanagedType.U1)] bool pipMode,
			int fovOffsetX, int fovOffsetY,
			int maxFOVRectWidth, int maxFOVRectHeight,
			ref System.Drawing.Rectangle fovRect);

		/// <summary>
		/// The requested width and height are passed in, and err receives a code beside the
		/// returned Bitmap.
		/// </summary>
		System.Drawing.Bitmap GetVLDataBitmap(int requiredWidth, int requiredHeight, ref int err);
	}

	internal interface IVLDataInfo
	{
		int ReadVLDataWidthField();
		int ReadVLDataHeightField();
		int ReadVLDataFormatField();
		int ReadPIPModeAreaWidthField();
		int ReadPIPModeAreaHeightField();
		int ReadPIPModeFOVWidthField();
		int ReadPIPModeFOVHeightField();
		int ReadFSModeFOVWidthField();
		int ReadFSModeFOVHeightField();

		int ReadXParallaxOffsetField([MarshalAs(UnmanagedType.U1)] bool pipMode);
		void WriteXParallaxOffsetField([MarshalAs(UnmanagedType.U1)] bool pipMode, int xParallaxOffset);

		int ReadYParallaxOffsetField([MarshalAs(UnmanagedType.U1)] bool pipMode);
		void WriteYParallaxOffsetField([MarshalAs(UnmanagedType.U1)] bool pipMode, int yParallaxOffset);
	}

	/// <summary>
	/// GetMovieBlob returns the encoded bytes and writes the native movie size into the ref
	/// argument.
	/// </summary>
	internal interface IVideoData : IIRRelatedData, IVideoDataInfo
	{
		int GetFOV([MarshalAs(UnmanagedType.U1)] bool pipMode,
			int fovOffsetX, int fovOffsetY,
			int maxFOVRectWidth, int maxFOVRectHeight,
			ref System.Drawing.Rectangle fovRect);

		byte[] GetMovieBlob(ref System.Drawing.Size nativeMovieDimensions);
	}

	internal interface IVideoDataInfo
	{
		uint ReadEncodedVideoFrameMapFlags();
		int ReadPIPModeAreaWidthField();
		int ReadPIPModeAreaHeightField();
		int ReadPIPModeFOVWidthField();
		int ReadPIPModeFOVHeightField();
		int ReadFSModeFOVWidthField();
		int ReadFSModeFOVHeightField();
		uint ReadVideoFormatField();
		uint ReadNumFramesField();
		uint ReadHasAudioField();
		uint ReadDataWidthField();
		uint ReadDataHeightField();
		uint ReadOrientationField();

		/// <summary>
		/// The area size is derived from the IR sensor size passed in rather than read from a
		/// stored field.
		/// </summary>
		System.Drawing.Size GetPIPAreaSize(System.Drawing.Size irSensorSize);
		[return: MarshalAs(UnmanagedType.U1)]
		bool IsPIPModeSupported();
		[return: MarshalAs(UnmanagedType.U1)]
		bool IsPIPModeRequired();
		[return: MarshalAs(UnmanagedType.U1)]
		bool IsFSModeRequired();
		float GetVLAreaSizeToIRAreaSizeRatioInPIPMode();
	}

	/// <summary>
	/// Per-frame fields are read by frame index, and GetFrameMap takes hasAudio to build the map
	/// entries.
	/// </summary>
	internal interface IVideoIRFrameIndexDataInfo
	{
		uint ReadNumIRFramesField();
		uint ReadVersionField();
		uint ReadFrameTypeField (int frameIndex);
		uint ReadFrameOffsetBytesField (int frameIndex);
		uint ReadFrameOffsetBytesMillisecond (int frameIndex);
		Selmetra.Thermography.IRAccess.FrameMapEntry[] GetFrameMap (
			[MarshalAs(UnmanagedType.U1)] bool hasAudio);
	}

	/// <summary>
	/// Each member has an explicit value, so its integer stays fixed even if the members are
	/// reordered.
	/// </summary>
	public enum InterpolationScheme
	{
		/// <summary>
		/// Copy the target point.
		/// </summary>
		INTERP_COPY = 0,
		/// <summary>
		/// Use linear interpolation of the two points.
		/// </summary>
		INTERP_LINEAR = 1,
		/// <summary>
		/// Use cosine (sinusoidal) interpolation by mapping
		/// the interpolation fraction to the first quadrant
		/// of a sin() curve.
		/// </summary>
		INTERP_COSINE = 2,
		/// <summary>
		/// Use Hermite interpolation to interpolate between
		/// the points using a polynomial.
		/// </summary>
		/// <remarks>
		/// Use of this method would require that we interpolate
		/// between at least four points in order to solve for
		/// the coefficients of a polynomial. Because of diminishing
		/// returns when using higher-order polynomials, and because
		/// of the large expense of precise measurement for NIST
		/// traceability, using only 4 data points to solve for
		/// the coefficients of a 3rd-order polynomial is the wisest
		/// course for using this method of interpolation.
		/// </remarks>
		INTERP_HERMITE = 3
	}
}
