/*
 * Reads and edits a fixed-layout binary image-info record that sits in an IS2 data block, for one
 * thermal device family. The abstract root reaches the record only through size-checked pointer
 * accessors, so each field is read or written at a fixed byte offset. Most display switches live
 * as single bits in the 32-bit flag word at offset 24. The V3 subclass checks a freshly loaded
 * record. The data segment builds that subclass only for a matching version and size header, keeps
 * it in a SmartHandleHolder, and drops it whenever loading reports an error.
 */
using System;
using System.Runtime.InteropServices;
using System.Runtime.ExceptionServices;
using Selmetra.Thermography.IRAccess;
using Selmetra.Thermography.IRData;
using Selmetra.Thermography.LibSupport1;
using ClrMarshal;
using System.Drawing;

namespace Selmetra.Thermography.IS2
{
	/// <summary>
	/// Every record access goes through a GetDataPtr_ accessor that returns null when the embedded
	/// size is not a known layout. Getters then fall back to fixed defaults, and setters either do
	/// nothing or return an error code.
	/// </summary>
	internal abstract class PritaraImageInfoRoot : IS2DataProxy, IIRImageInfoV1
	{
		/// <summary>
		/// Emissivity, background temperature and transmission are kept only in these fields. Their
		/// setters here never write to the record bytes.
		/// </summary>
		protected float _emissivity;

		protected float _bgTempC;

		protected float _transmissionFactor;

		protected PritaraImageInfoRoot(IS2DataHost dataHost, TI_FAMILY tiDeviceFamily, MemoryBlockHandle imageInfoData)
			: base(dataHost, tiDeviceFamily, imageInfoData)
		{
			checked
			{
				_emissivity = 0f;
				// Starts below absolute zero (-273.15 °C), a value no real background can have,
				// until SetBgTempC is called.
				_bgTempC = -274f;
				_transmissionFactor = 0f;
			}
		}

		/// <summary>
		/// Accepts both the 48-byte and the 52-byte layout. The result is typed as V3 even for 52
		/// bytes, so callers must read only the offsets the two layouts share.
		/// </summary>
		protected unsafe THERMAL_IMAGE_INFO_DATA_V3* GetDataPtr_Common()
		{
			THERMAL_IMAGE_INFO_DATA_V3* result;
			if (((IS2DataProxy)this).GetIS2DataEmbeddedSize() != 48 && ((IS2DataProxy)this).GetIS2DataEmbeddedSize() != 52)
			{
				result = null;
			}
			else
			{
				result = (THERMAL_IMAGE_INFO_DATA_V3*)((IS2DataProxy)this).GetIS2DataPtr();
			}
			return result;
		}

		/// <summary>
		/// Exact-size variant, used where a field is read only from the 48-byte layout.
		/// </summary>
		protected unsafe THERMAL_IMAGE_INFO_DATA_V3* GetDataPtr_V3()
		{
			THERMAL_IMAGE_INFO_DATA_V3* result;
			if (((IS2DataProxy)this).GetIS2DataEmbeddedSize() != 48)
			{
				result = null;
			}
			else
			{
				result = (THERMAL_IMAGE_INFO_DATA_V3*)((IS2DataProxy)this).GetIS2DataPtr();
			}
			return result;
		}

		/// <summary>
		/// Null unless the embedded size is 52, the only layout that carries the field at offset
		/// 48.
		/// </summary>
		protected unsafe THERMAL_IMAGE_INFO_DATA_V4* GetDataPtr_V4()
		{
			THERMAL_IMAGE_INFO_DATA_V4* result;
			if (((IS2DataProxy)this).GetIS2DataEmbeddedSize() != 52)
			{
				result = null;
			}
			else
			{
				result = (THERMAL_IMAGE_INFO_DATA_V4*)((IS2DataProxy)this).GetIS2DataPtr();
			}
			return result;
		}

		/// <summary>
		/// Reads a 32-character fixed-length Unicode string at the primary offset. It gives an
		/// empty string, never null, when the layout is unknown or extraction yields null.
		/// </summary>
		protected unsafe string ExtractIRLensString(int primaryIRLensStringOffset, int addOnIRLensStringOffset)
		{
			string result;
			if (GetDataPtr_Common() == null)
			{
				result = string.Empty;
			}
			else
			{
				string lensName = IS2DataProxy.ExtractFixedLengthUnicodeString(((IS2DataProxy)this).GetIS2DataPtr(), primaryIRLensStringOffset, 32);
				if (lensName == null)
				{
					lensName = string.Empty;
				}
				result = lensName;
			}
			return result;
		}

		/// <summary>
		/// True only when both visible-light dimensions are nonzero. Both read 0 without a known
		/// layout, so an unrecognized record counts as having no control image.
		/// </summary>
		[return: MarshalAs(UnmanagedType.U1)]
		protected bool HasAssociatedControlImage()
		{
			return (byte)((GetVLDataWidth() != 0 && GetVLDataHeight() != 0) ? 1u : 0u) != 0;
		}

		protected uint GetNumCenterPointPixels()
		{
			return 1u;
		}

		/// <summary>
		/// Center pixel index is the int at offset 28. It is read only for the 48-byte layout, so a
		/// 52-byte record yields index 0.
		/// </summary>
		protected unsafe uint GetFirstCenterPointPixelIndex()
		{
			THERMAL_IMAGE_INFO_DATA_V3* dataPtr_V = GetDataPtr_V3();
			int result;
			if (dataPtr_V == null)
			{
				result = 0;
			}
			else
			{
				int centerPixelIndex = *(int*)((byte*)dataPtr_V + 28);
				result = centerPixelIndex;
			}
			return (uint)result;
		}

		/// <summary>
		/// Splits a row-major pixel index by the IR width. With width 15, index 37 gives Y = 37/15
		/// = 2 and X = 37 - 2*15 = 7.
		/// </summary>
		protected Point GetPointCoordinates(uint pixelIndex)
		{
			Point result = default(Point);
			uint irWidth = GetIRDataWidth();
			result.Y = (int)(pixelIndex / irWidth);
			result.X = (int)pixelIndex - result.Y * (int)irWidth;
			return result;
		}

		/// <summary>
		/// Only the 52-byte layout stores a scheme, as a 16-bit value at offset 48. Every other
		/// size reports linear interpolation.
		/// </summary>
		public virtual unsafe InterpolationScheme GetInterpolationScheme()
		{
			InterpolationScheme result;
			if (((IS2DataProxy)this).GetIS2DataEmbeddedSize() != 52)
			{
				result = InterpolationScheme.INTERP_LINEAR;
			}
			else
			{
				THERMAL_IMAGE_INFO_DATA_V4* dataPtr_V4 = (THERMAL_IMAGE_INFO_DATA_V4*)((IS2DataProxy)this).GetIS2DataPtr();
				if (dataPtr_V4 == null)
				{
					result = InterpolationScheme.INTERP_LINEAR;
				}
				else
				{
					result = (InterpolationScheme)(*(ushort*)((byte*)dataPtr_V4 + 48));
				}
			}
			return result;
		}

		[return: MarshalAs(UnmanagedType.U1)]
		public virtual bool IsInitialized()
		{
			return true;
		}

		public virtual float GetEmissivity()
		{
			return _emissivity;
		}

		public virtual int SetEmissivity(float em)
		{
			_emissivity = em;
			return 0;
		}

		public virtual float GetBgTempC()
		{
			return _bgTempC;
		}

		public virtual int SetBgTempC(float bgTempC)
		{
			_bgTempC = bgTempC;
			return 0;
		}

		/// <summary>
		/// Display unit is bits 20 to 22 of the flag word. For example, flag word 0x00100000 yields
		/// unit 1. Without a record the word stays 0, so unit 0 is returned.
		/// </summary>
		public virtual unsafe TemperatureUnit GetDisplayTemperatureUnits()
		{
			int flagWord = 0;
			THERMAL_IMAGE_INFO_DATA_V3* dataPtr_Common = GetDataPtr_Common();
			if (dataPtr_Common != null)
			{
				flagWord = *(int*)((byte*)dataPtr_Common + 24);
			}
			return checked((TemperatureUnit)(flagWord >> 20 & 7));
		}

		/// <summary>
		/// Only units 1 and 2 are written. Unit 0 succeeds without touching the record, any other
		/// value returns 87, and a missing record returns 5023. The expression a ^ ((b ^ a) &amp;
		/// m) takes the bits of b under mask m and keeps a elsewhere. Unit 2 therefore puts
		/// 0x200000 into bits 20 to 22 and leaves all other bits as they were.
		/// </summary>
		public virtual unsafe int SetDisplayTemperatureUnits(TemperatureUnit dispTU)
		{
			switch (checked((int)dispTU))
			{
			case 1:
			case 2:
			{
				THERMAL_IMAGE_INFO_DATA_V3* dataPtr_Common = GetDataPtr_Common();
				if (dataPtr_Common != null)
				{
					*(int*)((byte*)dataPtr_Common + 24) = *(int*)((byte*)dataPtr_Common + 24) ^ (((int)dispTU << 20) ^ *(int*)((byte*)dataPtr_Common + 24)) & 0x700000;
					GC.KeepAlive(this);
					return 0;
				}
				GC.KeepAlive(this);
				return 5023;
			}
			case 0:
				GC.KeepAlive(this);
				return 0;
			default:
				GC.KeepAlive(this);
				return 87;
			}
		}

		/// <summary>
		/// Radiometric annotation switch is bit 19 of the flag word. It reads false without a
		/// record.
		/// </summary>
		[return: MarshalAs(UnmanagedType.U1)]
		public virtual unsafe bool GetShowRadiometricAnnotations()
		{
			THERMAL_IMAGE_INFO_DATA_V3* dataPtr_Common = GetDataPtr_Common();
			bool result;
			if (dataPtr_Common == null)
			{
				result = false;
			}
			else
			{
				int bitValue = 0;
				bitValue = *(int*)((byte*)dataPtr_Common + 24) >> 19 & 1;
				result = bitValue != 0;
			}
			return result;
		}

		/// <summary>
		/// Same masked-XOR pattern as for the display unit, limited to bit 19. Without a record the
		/// call does nothing.
		/// </summary>
		public virtual unsafe void SetShowRadiometricAnnotations([MarshalAs(UnmanagedType.U1)] bool showRA)
		{
			checked
			{
				bool flag = true;
				THERMAL_IMAGE_INFO_DATA_V3* dataPtr_Common = GetDataPtr_Common();
				if (dataPtr_Common != null)
				{
					int flagWord = *(int*)((byte*)dataPtr_Common + 24);
					int bitValue = ((showRA == flag) ? 1 : 0);
					*(int*)((byte*)dataPtr_Common + 24) = (((bitValue << 19) ^ flagWord) & 0x80000) ^ flagWord;
				}
			}
		}

		public virtual byte GetZoomFactor()
		{
			return 0;
		}

		public virtual int SetZoomFactor(byte zoomFactor)
		{
			return 0;
		}

		public virtual byte GetCenterPointWidth()
		{
			return 1;
		}

		/// <summary>
		/// Always returns 50, the same code SetPIPMode returns when it refuses a mode.
		/// </summary>
		public virtual int SetCenterPointWidth(byte cpWidth)
		{
			return 50;
		}

		/// <summary>
		/// Center point switch is bit 17 of the flag word.
		/// </summary>
		[return: MarshalAs(UnmanagedType.U1)]
		public virtual unsafe bool GetShowCenterpoint()
		{
			THERMAL_IMAGE_INFO_DATA_V3* dataPtr_Common = GetDataPtr_Common();
			bool result;
			if (dataPtr_Common == null)
			{
				result = false;
			}
			else
			{
				int bitValue = 0;
				bitValue = *(int*)((byte*)dataPtr_Common + 24) >> 17 & 1;
				result = bitValue != 0;
			}
			return result;
		}

		/// <summary>
		/// Replaces only bit 17, using the masked XOR.
		/// </summary>
		public virtual unsafe void SetShowCenterpoint([MarshalAs(UnmanagedType.U1)] bool showCP)
		{
			checked
			{
				bool flag = true;
				THERMAL_IMAGE_INFO_DATA_V3* dataPtr_Common = GetDataPtr_Common();
				if (dataPtr_Common != null)
				{
					int flagWord = *(int*)((byte*)dataPtr_Common + 24);
					int bitValue = ((showCP == flag) ? 1 : 0);
					*(int*)((byte*)dataPtr_Common + 24) = (((bitValue << 17) ^ flagWord) & 0x20000) ^ flagWord;
				}
			}
		}

		/// <summary>
		/// Has a side effect. If bit 18 is clear while bit 0 of GetCenterBoxFlags is set, it sets
		/// bit 18 in the record, clears that flag bit, and updates the local copy so the result
		/// already reflects the change. GetCenterBoxFlags returns 0 in this class, so this path
		/// runs only under an override.
		/// </summary>
		[return: MarshalAs(UnmanagedType.U1)]
		public virtual unsafe bool GetShowCenterbox()
		{
			THERMAL_IMAGE_INFO_DATA_V3* dataPtr_Common = GetDataPtr_Common();
			bool result;
			if (dataPtr_Common == null)
			{
				result = false;
			}
			else
			{
				uint flagWord = (uint)(*(int*)((byte*)dataPtr_Common + 24));
				if (0 == (flagWord & 0x40000))
				{
					uint centerBoxFlags = GetCenterBoxFlags();
					if (0 != (centerBoxFlags & 1))
					{
						SetShowCenterbox(true);
						SetCenterBoxFlags(centerBoxFlags & 0xFFFFFFFEu);
						flagWord |= 0x40000;
					}
				}
				result = ((flagWord >> 18) & 1) != 0;
			}
			return (byte)(result ? 1u : 0u) != 0;
		}

		/// <summary>
		/// Replaces only bit 18, the bit GetShowCenterbox reads.
		/// </summary>
		public virtual unsafe void SetShowCenterbox([MarshalAs(UnmanagedType.U1)] bool showCB)
		{
			checked
			{
				bool flag = true;
				THERMAL_IMAGE_INFO_DATA_V3* dataPtr_Common = GetDataPtr_Common();
				if (dataPtr_Common != null)
				{
					int flagWord = *(int*)((byte*)dataPtr_Common + 24);
					int bitValue = ((showCB == flag) ? 1 : 0);
					*(int*)((byte*)dataPtr_Common + 24) = (((bitValue << 18) ^ flagWord) & 0x40000) ^ flagWord;
				}
			}
		}

		public virtual int GetHotpointPixelIndex()
		{
			return -1;
		}

		/// <summary>
		/// On a little-endian host, bit 0 of the 16-bit word at offset 26 is bit 16 of the 32-bit
		/// word at offset 24, the bit SetShowHotpoint writes.
		/// </summary>
		[return: MarshalAs(UnmanagedType.U1)]
		public virtual unsafe bool GetShowHotpoint()
		{
			THERMAL_IMAGE_INFO_DATA_V3* dataPtr_Common = GetDataPtr_Common();
			bool result;
			if (dataPtr_Common == null)
			{
				result = false;
			}
			else
			{
				result = (*(ushort*)((byte*)dataPtr_Common + 26) & 1) != 0;
			}
			return result;
		}

		/// <summary>
		/// Replaces only bit 16 of the flag word.
		/// </summary>
		public virtual unsafe void SetShowHotpoint([MarshalAs(UnmanagedType.U1)] bool showHot)
		{
			checked
			{
				bool flag = true;
				THERMAL_IMAGE_INFO_DATA_V3* dataPtr_Common = GetDataPtr_Common();
				if (dataPtr_Common != null)
				{
					int flagWord = *(int*)((byte*)dataPtr_Common + 24);
					int bitValue = ((showHot == flag) ? 1 : 0);
					*(int*)((byte*)dataPtr_Common + 24) = (((bitValue << 16) ^ flagWord) & 0x10000) ^ flagWord;
				}
			}
		}

		public virtual int GetColdpointPixelIndex()
		{
			return -1;
		}

		/// <summary>
		/// Cold point switch is bit 15 of the flag word.
		/// </summary>
		[return: MarshalAs(UnmanagedType.U1)]
		public virtual unsafe bool GetShowColdpoint()
		{
			THERMAL_IMAGE_INFO_DATA_V3* dataPtr_Common = GetDataPtr_Common();
			bool result;
			if (dataPtr_Common == null)
			{
				result = false;
			}
			else
			{
				int bitValue = 0;
				bitValue = *(int*)((byte*)dataPtr_Common + 24) >> 15 & 1;
				result = bitValue != 0;
			}
			return result;
		}

		/// <summary>
		/// Replaces only bit 15.
		/// </summary>
		public virtual unsafe void SetShowColdpoint([MarshalAs(UnmanagedType.U1)] bool showCold)
		{
			checked
			{
				bool flag = true;
				THERMAL_IMAGE_INFO_DATA_V3* dataPtr_Common = GetDataPtr_Common();
				if (dataPtr_Common != null)
				{
					int flagWord = *(int*)((byte*)dataPtr_Common + 24);
					int bitValue = ((showCold == flag) ? 1 : 0);
					*(int*)((byte*)dataPtr_Common + 24) = (((bitValue << 15) ^ flagWord) & 0x8000) ^ flagWord;
				}
			}
		}

		/// <summary>
		/// False without a control image. True when the visible-light width is exactly 1200.
		/// Otherwise the result equals the raw PIP flag (bit 14), since ANDing the flag with itself
		/// leaves it unchanged.
		/// </summary>
		[return: MarshalAs(UnmanagedType.U1)]
		public virtual bool IsPIPModeSupported()
		{
			bool pIPModeFlag = false;
			bool num = HasAssociatedControlImage();
			pIPModeFlag = GetPIPModeFlag();
			bool result2;
			if (!num)
			{
				result2 = false;
			}
			else
			{
				num = ((GetVLDataWidth() == 1200) ? true : false);
				if (checked((byte)(num ? 1u : 0u)) != 0)
				{
					result2 = true;
				}
				else
				{
					int result3;
					if (pIPModeFlag)
					{
						result3 = 1;
					}
					else
					{
						result3 = 0;
					}
					result2 = (byte)((uint)result3 & (pIPModeFlag ? 1u : 0u)) != 0;
				}
			}
			return result2;
		}

		[return: MarshalAs(UnmanagedType.U1)]
		public virtual bool IsPIPModeRequired()
		{
			return false;
		}

		/// <summary>
		/// Full-screen is required exactly when no control image exists, so it mirrors
		/// HasAssociatedControlImage.
		/// </summary>
		[return: MarshalAs(UnmanagedType.U1)]
		public virtual bool IsFSModeRequired()
		{
			return (byte)((!HasAssociatedControlImage()) ? 1u : 0u) != 0;
		}

		[return: MarshalAs(UnmanagedType.U1)]
		public virtual bool IsBlendingLevelAdjustmentSupported()
		{
			return HasAssociatedControlImage();
		}

		[return: MarshalAs(UnmanagedType.U1)]
		public virtual bool IsTempAlarmsSupported()
		{
			return HasAssociatedControlImage();
		}

		/// <summary>
		/// IR size is fixed at 15 by 15 here. Pixel-index conversion, center-box limits and the
		/// default center box all derive from these two getters.
		/// </summary>
		public virtual ushort GetIRDataWidth()
		{
			return 15;
		}

		public virtual ushort GetIRDataHeight()
		{
			return 15;
		}

		/// <summary>
		/// Stored as an int at offset 8 and truncated to 16 bits. For example, 0x00010078 becomes
		/// 0x0078, which is 120.
		/// </summary>
		public virtual unsafe ushort GetVLDataWidth()
		{
			THERMAL_IMAGE_INFO_DATA_V3* dataPtr_Common = GetDataPtr_Common();
			ushort result;
			if (dataPtr_Common == null)
			{
				result = 0;
			}
			else
			{
				result = (ushort)(*(int*)((byte*)dataPtr_Common + 8));
			}
			return result;
		}

		public virtual unsafe ushort GetVLDataHeight()
		{
			THERMAL_IMAGE_INFO_DATA_V3* dataPtr_Common = GetDataPtr_Common();
			ushort result;
			if (dataPtr_Common == null)
			{
				result = 0;
			}
			else
			{
				result = (ushort)(*(int*)((byte*)dataPtr_Common + 12));
			}
			return result;
		}

		/// <summary>
		/// Stored stamp is a 64-bit value at offset 16. A missing record or a negative stamp yields
		/// -1. Otherwise the value goes through Module1.TimeStampToTicks.
		/// </summary>
		public virtual unsafe long GetImageTimestampInWindowsFormat()
		{
			long result;
			THERMAL_IMAGE_INFO_DATA_V3* dataPtr_Common = GetDataPtr_Common();
			if (dataPtr_Common == null)
			{
				result = -1L;
			}
			else
			{
				long storedTime = *(long*)((byte*)dataPtr_Common + 16);
				if (storedTime < 0)
				{
					result = -1L;
				}
				else
				{
					long ticks = global::Module1.TimeStampToTicks(storedTime);
					GC.KeepAlive(this);
					result = ticks;
				}
			}
			GC.KeepAlive(this);
			return result;
		}

		public virtual IRLENS_TYPE GetIRLensType()
		{
			return IRLENS_TYPE.IRLENS_TYPE_UNDEFINED;
		}

		public virtual ADDON_IRLENS_TYPE GetAddOnIRLensType()
		{
			return ADDON_IRLENS_TYPE.ADDON_IRLENS_TYPE_NONE;
		}

		/// <summary>
		/// Language code is the 6 bits from bit 8 to bit 13 of the flag word. It reads 0 without a
		/// record.
		/// </summary>
		public virtual unsafe int GetLanguageCode()
		{
			uint flagWord = default(uint);
			flagWord &= 4294951167u;
			THERMAL_IMAGE_INFO_DATA_V3* dataPtr_Common = GetDataPtr_Common();
			if (dataPtr_Common != null)
			{
				flagWord = (uint)(*(int*)((byte*)dataPtr_Common + 24));
			}
			return (int)(flagWord >> 8) & 0x3F;
		}

		public virtual float GetTransmissionCorrectionCoefficient()
		{
			return _transmissionFactor;
		}

		public virtual int SetTransmissionCorrectionCoefficient(float transmissionCoeff)
		{
			_transmissionFactor = transmissionCoeff;
			return 0;
		}

		/// <summary>
		/// Returns bit 14 only when PIP is supported. GetPIPModeFlag reads the same bit without
		/// that check, which lets IsPIPModeSupported use it without recursion.
		/// </summary>
		[return: MarshalAs(UnmanagedType.U1)]
		public virtual unsafe bool GetPIPMode()
		{
			uint flagWord = default(uint);
			flagWord &= 4294950911u;
			bool result;
			THERMAL_IMAGE_INFO_DATA_V3* dataPtr_Common = GetDataPtr_Common();
			if (!IsPIPModeSupported() || dataPtr_Common == null)
			{
				result = false;
			}
			else
			{
				flagWord = (uint)(*(int*)((byte*)dataPtr_Common + 24));
				result = (flagWord >> 14 & 1) != 0;
			}
			return result;
		}

		/// <summary>
		/// Writes nothing to the flag word; it only reports whether the requested mode is
		/// acceptable. Example with no control image and pipMode true: GetPIPMode is false, support
		/// is false, and full-screen is required, so 50 is returned. Turning PIP off when
		/// unsupported returns 0.
		/// </summary>
		public virtual unsafe int SetPIPMode([MarshalAs(UnmanagedType.U1)] bool pipMode)
		{
			if (GetDataPtr_Common() == null)
			{
				return 5023;
			}
			if (GetPIPMode() == pipMode)
			{
				return 0;
			}
			bool pipSupported = IsPIPModeSupported();
			if (!pipSupported && !pipMode)
			{
				return 0;
			}
			bool pipRequired = IsPIPModeRequired();
			bool fsRequired = IsFSModeRequired();
			bool pipRequiredButOff = false;
			if (pipRequired)
			{
				pipRequiredButOff = !pipMode;
			}
			if ((fsRequired && pipMode) || pipRequiredButOff)
			{
				return 50;
			}
			checked
			{
				int result;
				if (pipSupported)
				{
					result = 0;
				}
				else
				{
					result = 50;
				}
				return result;
			}
		}

		[return: MarshalAs(UnmanagedType.U1)]
		public virtual unsafe bool GetPIPModeFlag()
		{
			uint flagWord = default(uint);
			flagWord &= 4294950911u;
			THERMAL_IMAGE_INFO_DATA_V3* dataPtr_Common = GetDataPtr_Common();
			checked
			{
				if (dataPtr_Common != null)
				{
					flagWord = (uint)(*(int*)((byte*)dataPtr_Common + 24));
				}
				bool result = (flagWord >> 14 & 1) != 0;
				return result;
			}
		}

		/// <summary>
		/// Alpha is the low byte of the flag word. It reads 255 when there is no record or when
		/// blending is unsupported, that is, when there is no control image.
		/// </summary>
		public virtual unsafe byte GetAlphaLevel()
		{
			THERMAL_IMAGE_INFO_DATA_V3* dataPtr_Common = GetDataPtr_Common();
			byte result;
			if (dataPtr_Common != null && IsBlendingLevelAdjustmentSupported())
			{
				result = checked((byte)Math.Abs(*(int*)((byte*)dataPtr_Common + 24) & 0xFF));
			}
			else
			{
				result = byte.MaxValue;
			}
			return result;
		}

		/// <summary>
		/// Replaces only the low 8 bits and keeps the upper 24. For example, flag word 0x00140080
		/// with level 0x40 becomes 0x00140040. Returns the level written, or 255 when refused.
		/// </summary>
		public virtual unsafe byte SetAlphaLevel(byte alphaLevel)
		{
			THERMAL_IMAGE_INFO_DATA_V3* dataPtr_Common = GetDataPtr_Common();
			checked
			{
				byte result;
				if (dataPtr_Common != null && IsBlendingLevelAdjustmentSupported())
				{
					int flagWord = *(int*)((byte*)dataPtr_Common + 24);
					*(int*)((byte*)dataPtr_Common + 24) = (Math.Abs((int)alphaLevel) & 0xFF) | (flagWord & -256);
					result = alphaLevel;
				}
				else
				{
					result = byte.MaxValue;
				}
				return result;
			}
		}

		/// <summary>
		/// Converts the stored center index with the IR width. Index 112 at width 15 gives (7, 7).
		/// </summary>
		public virtual unsafe Point GetCenterpoint(Size* irSensorSize)
		{
			checked
			{
				Point result = default(Point);
				uint firstCenterPointPixelIndex = GetFirstCenterPointPixelIndex();
				result = GetPointCoordinates(firstCenterPointPixelIndex);
				return result;
			}
		}

		public virtual string GetIRLensDescription()
		{
			return null;
		}

		public virtual string GetIRLensSerialNumber()
		{
			return null;
		}

		/// <summary>
		/// This object is the source here and the target in PopulatePropertiesFrom, so the two
		/// helper calls take their arguments in a different order.
		/// </summary>
		public virtual int PopulatePropertiesTo(IS2Loader loader, IIRImageInfo imageInfo, ICameraAvailableIRData cameraAvailablePData, IGladiatorCenterbox centerboxData, [MarshalAs(UnmanagedType.U1)] bool initialPropertiesMigration)
		{
			return ImageInfoV1Helpers.PopulatePropertiesTo(loader, this, imageInfo, cameraAvailablePData, centerboxData, initialPropertiesMigration);
		}

		public virtual int PopulatePropertiesFrom(IS2Loader loader, IIRImageInfo imageInfo, ICameraAvailableIRData cameraAvailablePData, IGladiatorCenterbox centerboxData)
		{
			return ImageInfoV1Helpers.PopulatePropertiesFrom(loader, imageInfo, this, cameraAvailablePData, centerboxData);
		}

		/// <summary>
		/// Minimum and maximum box sizes are both half the IR dimension, whether or not a record
		/// exists. With the fixed width 15, that is 15 &gt;&gt; 1 = 7.
		/// </summary>
		public virtual unsafe uint GetMinimumCenterBoxWidth()
		{
			checked
			{
				if (GetDataPtr_Common() != null)
				{
					return (uint)GetIRDataWidth() >> 1;
				}
				return (uint)GetIRDataWidth() >> 1;
			}
		}

		public virtual unsafe uint GetMinimumCenterBoxHeight()
		{
			checked
			{
				if (GetDataPtr_Common() != null)
				{
					return (uint)GetIRDataHeight() >> 1;
				}
				return (uint)GetIRDataHeight() >> 1;
			}
		}

		public virtual unsafe uint GetMaximumCenterBoxWidth()
		{
			checked
			{
				if (GetDataPtr_Common() != null)
				{
					return (uint)GetIRDataWidth() >> 1;
				}
				return (uint)GetIRDataWidth() >> 1;
			}
		}

		public virtual unsafe uint GetMaximumCenterBoxHeight()
		{
			checked
			{
				if (GetDataPtr_Common() != null)
				{
					return (uint)GetIRDataHeight() >> 1;
				}
				return (uint)GetIRDataHeight() >> 1;
			}
		}

		public virtual uint GetCenterBoxFlags()
		{
			return 0u;
		}

		public virtual uint SetCenterBoxFlags(uint value)
		{
			return 0u;
		}

		/// <summary>
		/// The box corners are pixel indices at offsets 40 (upper-left) and 44 (lower-right). The
		/// +1 makes the lower-right pixel part of the box. At width 15, indices 48 and 126 give
		/// corners (3, 3) and (6, 8), so the rectangle is LTRB 3, 3, 7, 9. Without a record, a
		/// centered box of half size is used: (3, 3, 7, 7).
		/// </summary>
		public virtual unsafe Rectangle GetCenterBoxRectangle()
		{
			Rectangle result = default(Rectangle);
			THERMAL_IMAGE_INFO_DATA_V3* dataPtr_Common = GetDataPtr_Common();
			if (dataPtr_Common != null)
			{
				Point pointCoordinates = GetPointCoordinates((uint)(*(int*)((byte*)dataPtr_Common + 40)));
				Point pointCoordinates2 = GetPointCoordinates((uint)(*(int*)((byte*)dataPtr_Common + 44)));
				int x = pointCoordinates.X;
				int top = pointCoordinates.Y;
				int right = pointCoordinates2.X + 1;
				int bottom = pointCoordinates2.Y + 1;
				result = Rectangle.FromLTRB(x, top, right, bottom);
			}
			else
			{
				Rectangle rectangle = new Rectangle((int)(GetIRDataWidth() >> 2), (int)(GetIRDataHeight() >> 2), (int)(GetIRDataWidth() >> 1), (int)(GetIRDataHeight() >> 1));
				result = rectangle;
			}
			return result;
		}

		[return: MarshalAs(UnmanagedType.U1)]
		public virtual bool GetCenterBoxTemperatureIsValid()
		{
			return false;
		}

		public virtual void SetCenterBoxTemperatureIsValid([MarshalAs(UnmanagedType.U1)] bool flag)
		{
		}

		/// <summary>
		/// -273.15 °C is absolute zero, reported as the average because no measured value exists.
		/// </summary>
		public virtual float GetCenterBoxAverageTemperature()
		{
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

		[HandleProcessCorruptedStateExceptions]
		protected override void Dispose([MarshalAs(UnmanagedType.U1)] bool disposing)
		{
			if (disposing)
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
	}

	/// <summary>
	/// Serves both the version 3 (48-byte) and the version 4 (52-byte) layout. The loader creates
	/// it for either one.
	/// </summary>
	internal class PritaraImageInfo_V3 : PritaraImageInfoRoot
	{
		public PritaraImageInfo_V3(IS2DataHost dataHost, TI_FAMILY tiDeviceFamily, MemoryBlockHandle data) : base(dataHost, tiDeviceFamily, data)
		{
		}

		[return: MarshalAs(UnmanagedType.U1)]
		protected override bool ChangeEndianess(IO_STAGE ioStage)
		{
			return true;
		}

		/// <summary>
		/// Accepts a record only when all of these hold: version 3 or 4, total size 48 or 52,
		/// square visible-light dimensions of 105, 120 or 240, default lens types, and a timestamp
		/// that passes Module1.IsValidTimeStamp. The version and size are checked separately here;
		/// the segment loader has already required them to match as a pair.
		/// </summary>
		[return: MarshalAs(UnmanagedType.U1)]
		protected override unsafe bool IsLoadedDataValid()
		{
			bool result = false;
			TemperatureUnit displayTemperatureUnits;
			bool versionKnown = false;
			uint iS2DataEmbeddedVersion = ((IS2DataProxy)this).GetIS2DataEmbeddedVersion();
			if (3u == iS2DataEmbeddedVersion || 4u == iS2DataEmbeddedVersion)
			{
				versionKnown = true;
			}
			bool sizeKnown = false;
			int dataSize = (int)((IS2DataProxy)this).GetIS2DataSizeBytes();
			if (dataSize == 48 || dataSize == 52)
			{
				sizeKnown = true;
			}
			ushort vLDataWidth = GetVLDataWidth();
			ushort vLDataHeight = GetVLDataHeight();
			bool vlSizeKnown = (vLDataWidth == 105 && vLDataHeight == 105)
				|| (vLDataWidth == 120 && vLDataHeight == 120)
				|| (vLDataWidth == 240 && vLDataHeight == 240);
			if (versionKnown && sizeKnown && vlSizeKnown && GetIRLensType() == IRLENS_TYPE.IRLENS_TYPE_UNDEFINED && GetAddOnIRLensType() == ADDON_IRLENS_TYPE.ADDON_IRLENS_TYPE_NONE)
			{
				// Reads the 8-byte stamp at offset 16 only when IsValidIS2DataOffset(24) holds,
				// since 24 is where that stamp ends. Otherwise -1 is tested.
				long timeStamp = IsValidIS2DataOffset(24) ? *(long*)((byte*)((IS2DataProxy)this).GetIS2DataPtr() + 16) : (-1);
				if (global::Module1.IsValidTimeStamp(timeStamp))
				{
					displayTemperatureUnits = GetDisplayTemperatureUnits();
					switch (displayTemperatureUnits)
					{
					case TemperatureUnit.Kelvin:
					case TemperatureUnit.Celsius:
					case TemperatureUnit.Fahrenheit:
						break;
					// An unknown unit is not a rejection; it is replaced by a request for Celsius.
					default:
						SetDisplayTemperatureUnits(TemperatureUnit.Celsius);
						break;
					}
					result = true;
				}
			}
			GC.KeepAlive(this);
			return result;
		}

		[HandleProcessCorruptedStateExceptions]
		protected override void Dispose([MarshalAs(UnmanagedType.U1)] bool disposing)
		{
			if (disposing)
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
	}

	/// <summary>
	/// Owns at most one image-info object, through the holder, and hands it out as its data
	/// interface.
	/// </summary>
	internal class PritaraImageInfoDataSegment : DataSegment
	{
		public PritaraImageInfoDataSegment(DemandLoad_Interface loader) : base(loader)
		{
			m_imageInfo = new SmartHandleHolder(null);
		}

		private readonly SmartHandleHolder m_imageInfo;

		public override IIRRelatedData GetDataInterface()
		{
			PritaraImageInfoRoot result;
			if (m_imageInfo.GetHandle() == null)
			{
				result = null;
			}
			else
			{
				result = m_imageInfo.GetHandle();
			}
			return result;
		}

		public override SegmentType GetSegmentType()
		{
			return SegmentType.ST_IR_SIMPLE_IMAGE_INFO;
		}

		[return: MarshalAs(UnmanagedType.U1)]
		public override bool IsInitialized()
		{
			return (byte)((m_imageInfo.GetHandle() != null) ? 1u : 0u) != 0;
		}

		/// <summary>
		/// Loads only once. A reload, or a second load, sets error 50. The error starts at 13, so
		/// any unmatched path fails. The header version is read at byte 0 and the size at byte 4,
		/// and only the pairs (3, 48) and (4, 52) build an object. Running out of memory sets error
		/// 8. Otherwise the new object's own load sets the error.
		/// </summary>
		public override unsafe int LoadFromTopLevelData(MemoryBlockHandle data, [MarshalAs(UnmanagedType.U1)] bool reload, ref int err)
		{
			int dataSize = (int)data.op_MemberSelection().GetNumAllocatedBytes();
			void* memoryPtrDirect = data.op_MemberSelection().GetMemoryPtrDirect();
			TI_FAMILY systemTIDeviceFamily = m_loader.GetDetectedTIDeviceFamily();
			DataSerializer dataSerializer = m_loader.GetDataSerializer();
			int result = -1;
			err = 13;
			if (!reload && m_imageInfo.GetHandle() == null)
			{
				// More than 8 bytes are needed to read both 4-byte header words.
				if (systemTIDeviceFamily == TI_FAMILY.PRITARA_TI_FAMILY && dataSize > 0 && dataSize > 8)
				{
					uint embeddedVersion = dataSerializer.U32FromBuffer((byte*)memoryPtrDirect, 0);
					uint embeddedSize = dataSerializer.U32FromBuffer((byte*)memoryPtrDirect, 4);
					if ((embeddedVersion == 3 && embeddedSize == 48) || (embeddedVersion == 4 && embeddedSize == 52))
					{
						try
						{
							m_imageInfo.reset(new PritaraImageInfo_V3(this, TI_FAMILY.PRITARA_TI_FAMILY, data));
						}
						catch (OutOfMemoryException)
						{
							m_imageInfo.reset(null);
						}
						if (m_imageInfo.GetHandle() == null)
						{
							err = 8;
						}
						else
						{
							result = m_imageInfo.op_MemberSelection().LoadFromTopLevelData(data, reload, ref err);
						}
					}
				}
			}
			else
			{
				err = 50;
			}
			if (err != 0)
			{
				// Any error drops and disposes the held object, including one from an earlier
				// successful load. After a rejected reload the segment is therefore left empty.
				m_imageInfo.reset(null);
				GC.KeepAlive(this);
				return -1;
			}
			GC.KeepAlive(this);
			return result;
		}

		[return: MarshalAs(UnmanagedType.U1)]
		public override bool SupportsDirectToFileSerialization()
		{
			return true;
		}

		/// <summary>
		/// Base cleanup runs first. The inner finally still disposes the holder, and the image-info
		/// object with it, if base cleanup throws.
		/// </summary>
		[HandleProcessCorruptedStateExceptions]
		protected override void Dispose([MarshalAs(UnmanagedType.U1)] bool disposing)
		{
			checked
			{
				if (disposing)
				{
					try
					{
					}
					finally
					{
						try
						{
							base.Dispose(true);
						}
						finally
						{
							((IDisposable)m_imageInfo).Dispose();
						}
					}
				}
				else
				{
					base.Dispose(false);
				}
			}
		}
	}
}

namespace ClrMarshal
{
	using Selmetra.Thermography.IS2;

	/// <summary>
	/// This holds one PritaraImageInfoRoot and disposes it when replaced or when the holder is
	/// disposed.
	/// </summary>
	internal class SmartHandleHolder : IDisposable
	{
		private PritaraImageInfoRoot m_handle;

		public SmartHandleHolder(PritaraImageInfoRoot _ptr)
		{
			m_handle = _ptr;
		}

		public PritaraImageInfoRoot GetHandle()
		{
			return m_handle;
		}

		/// <summary>
		/// Disposes the held object but leaves m_handle pointing at it, so GetHandle returns that
		/// object even after disposal.
		/// </summary>
		private void DisposeHandle()
		{
			PritaraImageInfoRoot unsafeHandle = m_handle;
			int result;
			if (unsafeHandle != null)
			{
				result = 1;
			}
			else
			{
				result = 0;
			}
			if ((byte)result == 0)
			{
				return;
			}
			PritaraImageInfoRoot pritaraImageInfoRoot;
			if ((pritaraImageInfoRoot = unsafeHandle) != null)
			{
				((IDisposable)pritaraImageInfoRoot).Dispose();
			}
		}

		[return: MarshalAs(UnmanagedType.U1)]
		private bool valid()
		{
			return (byte)((m_handle != null) ? 1u : 0u) != 0;
		}

		protected virtual void Dispose([MarshalAs(UnmanagedType.U1)] bool disposing)
		{
			if (disposing)
			{
				DisposeHandle();
			}
		}

		public void Dispose()
		{
			Dispose(true);
			GC.SuppressFinalize(this);
		}

		/// <summary>
		/// Returns the held object, which may be null. LoadFromTopLevelData calls it only after
		/// GetHandle has been checked.
		/// </summary>
		public PritaraImageInfoRoot op_MemberSelection()
		{
			return m_handle;
		}

		/// <summary>
		/// Passing the object already held does nothing, which keeps it from being disposed. Any
		/// other value disposes the old object first, and reset(null) on an empty holder changes
		/// nothing.
		/// </summary>
		public void reset(PritaraImageInfoRoot _new_ptr)
		{
			PritaraImageInfoRoot pritaraImageInfoRoot = m_handle;
			if (pritaraImageInfoRoot != _new_ptr)
			{
				int result;
				if (pritaraImageInfoRoot != null)
				{
					result = 1;
				}
				else
				{
					result = 0;
				}
				if ((byte)result != 0)
				{
					PritaraImageInfoRoot pritaraImageInfoRoot2;
					if ((pritaraImageInfoRoot2 = pritaraImageInfoRoot) != null)
					{
						((IDisposable)pritaraImageInfoRoot2).Dispose();
					}
				}
				m_handle = _new_ptr;
			}
		}
	}
}
