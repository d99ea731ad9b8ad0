/*
 * Holds the settings of one thermal image and exposes them through IIRSimpleImageInfo: emissivity,
 * background temperature, display units, blend alpha, parallax, zoom, marker visibility flags, the
 * centre point index and a float coefficient array. Setters that check their input return 0 on
 * success and 87 on rejection and leave the field unchanged; features this segment lacks answer
 * with fixed values such as false, 0, -1, NaN, empty strings or status 50. Width and height
 * queries prefer an area subset installed by SetAreaSubsetDefinition over the stored sensor size,
 * and the centre point and centre box are derived from those queries. GetSegmentSize reports
 * nothing until IsInitialized accepts the stored sensor size, and Dispose releases the coefficient
 * handle after the base class.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Drawing;
using System.Runtime.ExceptionServices;
using System.Runtime.InteropServices;

namespace Selmetra.Thermography.IS2
{
	[SuppressMessage("Microsoft.Maintainability", "CA1506:AvoidExcessiveClassCoupling")]
	[SuppressMessage("Microsoft.Performance", "CA1806:DoNotIgnoreMethodResults", MessageId = "System.GC.KeepAlive(System.Object)")]
	internal class IRSimpleImageInfoDataSegment : DataSegment, Selmetra.Thermography.IRData.IIRSimpleImageInfo
	{
		public IRSimpleImageInfoDataSegment(DemandLoad_Interface loader) : base(loader)
		{
			// The handle is created once here and released only in Dispose(true), so every
			// instance owns exactly one.
			m_coefficients = new ClrMarshal.FloatArrayHandle();
		}

		/// <summary>
		/// Raw sensor size; IsInitialized accepts only 120x120, 160x120 and 320x240, and the public
		/// getters may report a subset size instead.
		/// </summary>
		protected ushort m_irSensorWidth;
		protected ushort m_irSensorHeight;
		protected bool m_showCenterpoint;
		protected bool m_showCenterbox;
		protected bool m_showHotpoint;
		protected bool m_showColdpoint;
		protected float m_emissivity;
		protected float m_backgroundTemperature;
		protected long m_timeStamp;
		protected Selmetra.Thermography.IRAccess.TemperatureUnit m_displayTemperatureUnits;
		protected byte m_alphaLevel;
		protected bool m_pipMode;
		protected short m_xParallax;
		protected short m_yParallax;
		protected int m_lensType;
		protected bool m_showRadiometricAnnotations;
		protected byte m_zoomFactor;
		protected float m_CPEmissivity;
		protected float m_CPBgTemp;
		protected float m_CBEmissivity;
		protected float m_CBBgTemp;
		protected float m_HotEmissivity;
		protected float m_HotBgTemp;
		protected float m_ColdEmissivity;
		protected float m_ColdBgTemp;
		/// <summary>
		/// Row-major linear pixel index; GetCenterpoint splits it into x and y using a row width.
		/// </summary>
		protected uint m_centerPointIndex;
		/// <summary>
		/// Number of floats counted into the segment size, but only while the coefficient array
		/// exists.
		/// </summary>
		protected ushort m_coeffCount;
		protected readonly ClrMarshal.FloatArrayHandle m_coefficients;
		/// <summary>
		/// When non-null, its effective width and height replace the stored sensor size in every
		/// width and height getter.
		/// </summary>
		protected Selmetra.Thermography.IRData.ICameraAvailableIRData m_availableIRData;
		/// <summary>
		/// Returns 0 until IsInitialized passes; otherwise the 82-byte fixed part, plus 4 bytes if
		/// there is no coefficient array, or 2 bytes plus 4 per coefficient if there is. For
		/// example, 5 coefficients give 82 + 2 + 20 = 104, and no array gives 86. fileOffset is not
		/// used.
		/// </summary>
		protected internal override int GetSegmentSize(int fileOffset)
		{
			if (IsInitialized() == false)
				return 0;

			var size = GetMinSegmentSize(0);
			if (m_coefficients.GetArray() == null)
				size += 4;
			else
				size += 2;

			if (m_coefficients.GetArray() != null)
				size += (m_coeffCount * 4 /* size of float*/);

			return size;
		}

		public override SegmentType GetSegmentType()
		{
			return SegmentType.ST_IR_SIMPLE_IMAGE_INFO;
		}

		[return: MarshalAs(UnmanagedType.U1)]
		public override bool IsInitialized()
		{
			bool ret;
			// Each accepted width allows exactly one height; any other width, including 0 on a
			// segment never filled in, makes the segment uninitialized.
			switch (m_irSensorWidth)
			{
				case 120:
				{
					ret = m_irSensorHeight == 120;
					break;
				}

				case 160:
				{
					ret = m_irSensorHeight == 120;
					break;
				}

				case 320:
				{
					ret = m_irSensorHeight == 240;
					break;
				}

				default:
				{
					ret = false;
					break;
				}
			}

			GC.KeepAlive(this);
			return ret;
		}

		public override Selmetra.Thermography.IRData.IIRRelatedData GetDataInterface()
		{
			return this;
		}

		public virtual float GetEmissivity()
		{
			return m_emissivity;
		}

		public virtual int SetEmissivity(float em)
		{
			m_emissivity = em;
			// The value is adjusted in place after it is stored, so the getter may return
			// something other than what was passed, while the setter still reports 0.
			Selmetra.Thermography.IRImage.TempHelpers.NormalizeEmissivity(ref m_emissivity);
			return 0;
		}

		public virtual float GetBgTempC()
		{
			return m_backgroundTemperature;
		}

		public virtual int SetBgTempC(float bgTempC)
		{
			// A temperature that fails the check is not stored; the previous background
			// temperature stays and 87 is returned.
			if (Selmetra.Thermography.IRImage.TempHelpers.IsValidTempC(bgTempC))
			{
				m_backgroundTemperature = bgTempC;
				return 0;
			}

			return 87;
		}

		// The centre point's sensor coordinates: its pixel index over the width of the given sensor
		// size, or of the IR data when none is given.
		public virtual unsafe System.Drawing.Point GetCenterpoint(System.Drawing.Size* irSensorSize)
		{
			int width = irSensorSize != null ? irSensorSize->Width : GetIRDataWidth();
			uint idx = m_centerPointIndex;
			// For example, width 160 and index 9680 give (80, 60). A zero width returns
			// Point.Empty rather than dividing by zero.
			return width > 0 ? new System.Drawing.Point((int)(idx % (uint)width), (int)(idx / (uint)width)) : System.Drawing.Point.Empty;
		}

		/// <summary>
		/// The IR data size is the same as the sensor size, so a subset set through
		/// SetAreaSubsetDefinition also changes the data size.
		/// </summary>
		public virtual ushort GetIRDataWidth()
		{
			return GetIRSensorWidth();
		}

		public virtual ushort GetIRDataHeight()
		{
			return GetIRSensorHeight();
		}

		public virtual ushort GetIRSensorWidth()
		{
			// The field is read once into a local, so the null check and the call use the same
			// reference.
			var availableData = m_availableIRData;
			if (null != availableData)
				return availableData.GetEffectiveWidth();

			return m_irSensorWidth;
		}

		public virtual ushort GetIRSensorHeight()
		{
			var availableData = m_availableIRData;
			if (null != availableData)
				return availableData.GetEffectiveHeight();

			return m_irSensorHeight;
		}

		/// <summary>
		/// No visible-light image belongs to this segment, so both dimensions are 0.
		/// </summary>
		public virtual ushort GetVLDataWidth()
		{
			return 0;
		}

		public virtual ushort GetVLDataHeight()
		{
			return 0;
		}

		public virtual long GetEncodedImageTimestamp()
		{
			return m_timeStamp;
		}

		public virtual long GetImageTimestampInWindowsFormat()
		{
			// The stored value goes through Module1.TimeStampToTicks unchanged;
			// GetEncodedImageTimestamp still returns the raw value.
			long convertedTimeStamp = Module1.TimeStampToTicks(m_timeStamp);
			GC.KeepAlive(this);

			return convertedTimeStamp;
		}

		public virtual Selmetra.Thermography.IRAccess.TemperatureUnit GetTemperatureUnits()
		{
			// Stored temperatures are always Celsius; the unit chosen for display is kept
			// separately in m_displayTemperatureUnits.
			return Selmetra.Thermography.IRAccess.TemperatureUnit.Celsius;
		}

		public virtual Selmetra.Thermography.IRAccess.TemperatureUnit GetDisplayTemperatureUnits()
		{
			return m_displayTemperatureUnits;
		}

		public virtual int SetDisplayTemperatureUnits(Selmetra.Thermography.IRAccess.TemperatureUnit tuc)
		{
			// Only the three named units are accepted; any other value, including an out-of-range
			// cast, returns 87 and keeps the previous unit.
			switch (tuc)
			{
				case Selmetra.Thermography.IRAccess.TemperatureUnit.Kelvin:
				case Selmetra.Thermography.IRAccess.TemperatureUnit.Celsius:
				case Selmetra.Thermography.IRAccess.TemperatureUnit.Fahrenheit:
				{
					m_displayTemperatureUnits = tuc;
					GC.KeepAlive(this);
					return 0;
				}
			}

			GC.KeepAlive(this);
			return 87;
		}

		public virtual byte GetAlphaLevel()
		{
			// The cap is applied again when reading, so a value above 31 stored by other code
			// still reads as 31; for example, a stored 40 gives 31.
			return Math.Min(m_alphaLevel, (byte)31);
		}

		/// <summary>
		/// Returns the stored, clamped level rather than a status code: 200 in gives 31 back.
		/// </summary>
		public virtual byte SetAlphaLevel(byte alphaLevel)
		{
			m_alphaLevel = alphaLevel;
			if (alphaLevel > 31)
				m_alphaLevel = 31;

			return m_alphaLevel;
		}

		[return: MarshalAs(UnmanagedType.U1)]
		public virtual bool IsPIPModeSupported()
		{
			return false;
		}

		[return: MarshalAs(UnmanagedType.U1)]
		public virtual bool IsPIPModeRequired()
		{
			return false;
		}

		[return: MarshalAs(UnmanagedType.U1)]
		public virtual bool IsFSModeRequired()
		{
			return false;
		}

		[return: MarshalAs(UnmanagedType.U1)]
		public virtual bool IsBlendingLevelAdjustmentSupported()
		{
			return false;
		}

		[return: MarshalAs(UnmanagedType.U1)]
		public virtual bool IsTempAlarmsSupported()
		{
			return false;
		}

		[return: MarshalAs(UnmanagedType.U1)]
		public virtual bool GetPIPMode()
		{
			return m_pipMode;
		}

		public virtual int SetPIPMode([MarshalAs(UnmanagedType.U1)] bool pipMode)
		{
			m_pipMode = pipMode;
			return 0;
		}

		[return: MarshalAs(UnmanagedType.U1)]
		public virtual bool GetPIPModeFlag()
		{
			return GetPIPMode();
		}

		/// <summary>
		/// The pipMode argument is ignored by all four parallax accessors, so one x/y offset pair
		/// serves both modes.
		/// </summary>
		public virtual short GetXParallaxOffset([MarshalAs(UnmanagedType.U1)] bool pipMode)
		{
			return m_xParallax;
		}

		public virtual void SetXParallaxOffset([MarshalAs(UnmanagedType.U1)] bool pipMode, short xParallax)
		{
			m_xParallax = xParallax;
		}

		public virtual short GetYParallaxOffset([MarshalAs(UnmanagedType.U1)] bool pipMode)
		{
			return m_yParallax;
		}

		public virtual void SetYParallaxOffset([MarshalAs(UnmanagedType.U1)] bool pipMode, short yParallax)
		{
			m_yParallax = yParallax;
		}

		public virtual Selmetra.Thermography.IRData.IRLENS_TYPE GetIRLensType()
		{
			// The stored integer is cast without a range check, so an unknown value comes back as
			// an unnamed enum value.
			return (Selmetra.Thermography.IRData.IRLENS_TYPE)m_lensType;
		}

		public virtual Selmetra.Thermography.IRData.ADDON_IRLENS_TYPE GetAddOnIRLensType()
		{
			return Selmetra.Thermography.IRData.ADDON_IRLENS_TYPE.ADDON_IRLENS_TYPE_NONE;
		}

		public virtual string GetIRLensDescription()
		{
			return string.Empty;
		}

		public virtual string GetIRLensSerialNumber()
		{
			return string.Empty;
		}

		[return: MarshalAs(UnmanagedType.U1)]
		public virtual bool GetShowRadiometricAnnotations()
		{
			return m_showRadiometricAnnotations;
		}

		public virtual void SetShowRadiometricAnnotations([MarshalAs(UnmanagedType.U1)] bool show)
		{
			m_showRadiometricAnnotations = show;
		}

		public virtual byte GetZoomFactor()
		{
			return m_zoomFactor;
		}

		public virtual int SetZoomFactor(byte zf)
		{
			m_zoomFactor = zf;
			return 0;
		}

		public virtual int GetLanguageCode()
		{
			return 0;
		}

		public virtual float GetTransmissionCorrectionCoefficient()
		{
			// NaN means there is no transmission coefficient; the setter below stores nothing and
			// returns 50.
			return Single.NaN;
		}

		public virtual int SetTransmissionCorrectionCoefficient(float transmissionCoeff)
		{
			return 50;
		}

		public virtual int PopulatePropertiesTo(IS2Loader loader, Selmetra.Thermography.IRData.IIRImageInfo imageInfo, Selmetra.Thermography.IRData.ICameraAvailableIRData cameraAvailablePData, Selmetra.Thermography.IRData.IGladiatorCenterbox centerboxData, [MarshalAs(UnmanagedType.U1)] bool initialPropertiesMigration)
		{
			// This segment is the source here, while PopulatePropertiesFrom passes it as the
			// target, so the two calls differ only in argument order.
			return Selmetra.Thermography.IRData.ImageInfoV1Helpers.PopulatePropertiesTo(loader, this, imageInfo, cameraAvailablePData, centerboxData, initialPropertiesMigration);
		}

		public virtual int PopulatePropertiesFrom(IS2Loader loader, Selmetra.Thermography.IRData.IIRImageInfo imageInfo, Selmetra.Thermography.IRData.ICameraAvailableIRData cameraAvailablePData, Selmetra.Thermography.IRData.IGladiatorCenterbox centerboxData)
		{
			return Selmetra.Thermography.IRData.ImageInfoV1Helpers.PopulatePropertiesFrom(loader, imageInfo, this, cameraAvailablePData, centerboxData);
		}

		public virtual byte GetCenterPointWidth()
		{
			// The width is fixed at 1 pixel, and SetCenterPointWidth rejects every change with 50.
			return 1;
		}

		public virtual int SetCenterPointWidth(byte cpWidth)
		{
			return 50;
		}

		[return: MarshalAs(UnmanagedType.U1)]
		public virtual bool GetShowCenterpoint()
		{
			return m_showCenterpoint;
		}

		public virtual void SetShowCenterpoint([MarshalAs(UnmanagedType.U1)] bool mode)
		{
			m_showCenterpoint = mode;
		}

		[return: MarshalAs(UnmanagedType.U1)]
		public virtual bool GetShowCenterbox()
		{
			return m_showCenterbox;
		}

		public virtual void SetShowCenterbox([MarshalAs(UnmanagedType.U1)] bool mode)
		{
			m_showCenterbox = mode;
		}

		public virtual int GetHotpointPixelIndex()
		{
			// -1 means no hot point index is recorded; GetColdpointPixelIndex does the same for
			// the cold point.
			return -1;
		}

		[return: MarshalAs(UnmanagedType.U1)]
		public virtual bool GetShowHotpoint()
		{
			return m_showHotpoint;
		}

		public virtual void SetShowHotpoint([MarshalAs(UnmanagedType.U1)] bool mode)
		{
			m_showHotpoint = mode;
		}

		public virtual int GetColdpointPixelIndex()
		{
			return -1;
		}

		[return: MarshalAs(UnmanagedType.U1)]
		public virtual bool GetShowColdpoint()
		{
			return m_showColdpoint;
		}

		public virtual void SetShowColdpoint([MarshalAs(UnmanagedType.U1)] bool mode)
		{
			m_showColdpoint = mode;
		}

		[return: MarshalAs(UnmanagedType.U1)]
		public virtual bool GetCenterBoxTemperatureIsValid()
		{
			// The centre box temperature always reads as valid, and the setter ignores its flag.
			return true;
		}

		public virtual void SetCenterBoxTemperatureIsValid([MarshalAs(UnmanagedType.U1)] bool flag)
		{
		}

		public virtual float GetCenterBoxAverageTemperature()
		{
			// -273.15 is absolute zero in Celsius; it is returned as a fixed value, and the setter
			// discards what it is given.
			return -273.15f;
		}

		public virtual void SetCenterBoxAverageTemperature(float value)
		{
		}

		public virtual uint GetUserDefinedMarkersCount()
		{
			return 0u;
		}

		[return: MarshalAs(UnmanagedType.U1)]
		public virtual bool GetUserDefinedMarkerInfo(uint markerIndex, ref string markerName, ref uint markerEnabledFlag, ref uint markerType, ref int markerPixelIndexUL, ref int markerPixelIndexLR, ref float markerEmissivity, ref float markerBackgroundTemp, ref float markerTransmission)
		{
			return false;
		}

		public virtual uint GetMinimumCenterBoxWidth()
		{
			// The minimum and maximum sizes are both half the data size, so the centre box cannot
			// be resized; 160x120 gives 80x60.
			return (uint)GetIRDataWidth() >> 1;
		}

		public virtual uint GetMinimumCenterBoxHeight()
		{
			return (uint)GetIRDataHeight() >> 1;
		}

		public virtual uint GetMaximumCenterBoxWidth()
		{
			return (uint)GetIRDataWidth() >> 1;
		}

		public virtual uint GetMaximumCenterBoxHeight()
		{
			return (uint)GetIRDataHeight() >> 1;
		}

		public virtual uint GetCenterBoxFlags()
		{
			return 0u;
		}

		public virtual Rectangle GetCenterBoxRectangle()
		{
			// Quarter-size offsets and half-size extents centre the box; for example, 160x120
			// gives (40, 30, 80, 60).
			var rectangle = new Rectangle(GetIRDataWidth() >> 2, GetIRDataHeight() >> 2, GetIRDataWidth() >> 1, GetIRDataHeight() >> 1);
			return rectangle;
		}

		public virtual Selmetra.Thermography.IRData.InterpolationScheme GetInterpolationScheme()
		{
			return Selmetra.Thermography.IRData.InterpolationScheme.INTERP_LINEAR;
		}

		public virtual void SetAreaSubsetDefinition(Selmetra.Thermography.IRData.ICameraAvailableIRData subsetSegment)
		{
			// Passing null restores the stored sensor size in the width and height getters.
			m_availableIRData = subsetSegment;
		}

		/// <summary>
		/// Version 0 is the only one known and has an 82-byte fixed part; any other version yields
		/// 0.
		/// </summary>
		protected static int GetMinSegmentSize(ushort ver)
		{
			int minSize = 0;
			if (ver == 0)
			{
				minSize = 82;
			}
			return minSize;
		}

		[HandleProcessCorruptedStateExceptions]
		protected override void Dispose([MarshalAs(UnmanagedType.U1)] bool disposing)
		{
			// The base class is disposed first, and finally releases the coefficient handle even
			// if that throws; the finalizer path leaves the handle alone.
			if (disposing)
			{
				try
				{
					base.Dispose(true);
				}
				finally
				{
					m_coefficients.Dispose();
				}
			}
			else
			{
				base.Dispose(false);
			}
		}
	}
}
