/*
 * Exposes a Pritara camera's palette and temperature-alarm settings as typed reads and writes over
 * one 96-byte IR_PALETTE_DATA_V4 block held by the IS2DataProxy base. Every accessor gets its
 * pointer from GetDataPtr_V4. When the embedded data is not exactly 96 bytes, that pointer is
 * null, so reads return fixed defaults and writes are dropped. The alarm flags share one integer,
 * tempAlarmData. Each flag has its own bit, and each writer changes only its bit while keeping the
 * others. The same object serves as palette data and alarm data for IPaletteDataContainer callers.
 */
using System;
using System.Runtime.InteropServices;
using ClrMarshal;
using Selmetra.Thermography.IRAccess;
using Selmetra.Thermography.IRData;

namespace Selmetra.Thermography.IS2
{
	internal abstract class PritaraPaletteDataRoot : IS2DataProxy, IPaletteDataContainer, IIRPaletteData, ITempAlarmData
	{
		protected PritaraPaletteDataRoot(IS2DataHost dataHost, TI_FAMILY tiDeviceFamily, MemoryBlockHandle cameraInfoData) :
			base(dataHost, tiDeviceFamily, cameraInfoData)
		{ }

        /// <summary>
        /// The empty try with the work in finally makes base.Dispose(true) run as a finally block,
        /// so it is not cut off partway through.
        /// </summary>
        [System.Runtime.ExceptionServices.HandleProcessCorruptedStateExceptions()]
        protected override void Dispose([MarshalAs(UnmanagedType.U1)] bool disposing) {
            if (disposing) {
                try { }
                finally { base.Dispose(true); }
            }
            else {
                base.Dispose(false);
            }
        }

		//IPaletteDataContainer members:
		[return: MarshalAs(UnmanagedType.U1)] public virtual bool IsInitialized() { return true; }
		/// <summary>
		/// Palette and alarm views are this same object, while isotherm data is not provided and is
		/// reported as null.
		/// </summary>
		public virtual IIRPaletteData GetPaletteData() { return this; }
		public virtual ITempIsothermData GetIsothermData() { return null; }
		public virtual ITempAlarmData GetTempAlarmData() { return this; }

		//IIRPaletteData members:
		public virtual unsafe UInt32 ReadPaletteSizeField() {
			IR_PALETTE_DATA_V4* pInfo = GetDataPtr_V4();
			// A missing block reads as size 0.
			return (UInt32)(null == pInfo ? 0 : pInfo->paletteSize);
		}
		public virtual unsafe Single ReadMinPaletteSpanCForManualScaleMode() {
			IR_PALETTE_DATA_V4* pInfo = GetDataPtr_V4();
			return null == pInfo ? 0.0f : pInfo->paletteMinSpanC_ManualScale;
		}
		public virtual unsafe Single ReadMinPaletteSpanCForAutoScaleMode() {
			IR_PALETTE_DATA_V4* pInfo = GetDataPtr_V4();
			return null == pInfo ? 0.0f : pInfo->paletteMinSpanC_AutoScale;
		}
		[return: MarshalAs(UnmanagedType.U1)]
        public virtual unsafe Boolean ReadAutoScaleModeField() {
			IR_PALETTE_DATA_V4* pInfo = GetDataPtr_V4();
			// Only the stored AUTO value counts as auto scaling; any other stored value reads as
			// manual.
			return (null == pInfo ? false : ((PaletteScaleMode)pInfo->scaleMode == PaletteScaleMode.PALETTE_SCALE_MODE_AUTO));
		}
		public virtual unsafe void WriteAutoScaleModeField([MarshalAs(UnmanagedType.U1)] Boolean autoScaleMode) {
			IR_PALETTE_DATA_V4* pInfo = GetDataPtr_V4();
			if (null != pInfo) {
				PaletteScaleMode scaleMode = (autoScaleMode ? PaletteScaleMode.PALETTE_SCALE_MODE_AUTO : PaletteScaleMode.PALETTE_SCALE_MODE_MANUAL);
				pInfo->scaleMode = (Int32)scaleMode;
			}
		}
		/// <summary>
		/// Stored schemes are clamped to 0..15, and stored 5 is reported as 14. For example, a
		/// stored 20 reads as 15, -3 reads as 0, and 5 reads as 14.
		/// </summary>
		public virtual unsafe Int32 ReadPaletteSchemeField() {
			Int32 palScheme = 0;
			IR_PALETTE_DATA_V4* pInfo = GetDataPtr_V4();
			if (null != pInfo) {
				palScheme = pInfo->scheme;
				if (15 < palScheme) { palScheme = 15; }
				if (0 > palScheme) { palScheme = 0; }
                if (5 == palScheme) { palScheme = 14; }
			}
			return palScheme;
		}
		public virtual unsafe void WritePaletteSchemeField(Int32 palScheme) {
			// This is the inverse of the read mapping: caller value 14 is stored as 5. Other
			// values are stored unclamped.
			if (14 == palScheme) { palScheme = 5; }
			IR_PALETTE_DATA_V4* pInfo = GetDataPtr_V4();
			if (null != pInfo) { pInfo->scheme = palScheme; }
		}
		public virtual unsafe Single ReadPaletteRangeMinTempCField() {
			IR_PALETTE_DATA_V4* pInfo = GetDataPtr_V4();
			return null == pInfo ? 0.0f : pInfo->paletteFixedMinTempC;
		}
		public virtual unsafe void WritePaletteRangeMinTempCField(Single rangeMinTempC) {
			IR_PALETTE_DATA_V4* pInfo = GetDataPtr_V4();
			if (null != pInfo) { pInfo->paletteFixedMinTempC = rangeMinTempC; }
		}
		public virtual Single ReadPaletteRangeMaxTempCField() { return 32767.0f; }
		public virtual unsafe void WritePaletteRangeMaxTempCField(Single rangeMaxTempC) {
			IR_PALETTE_DATA_V4* pInfo = GetDataPtr_V4();
			if (null != pInfo) { pInfo->paletteFixedMaxTempC = rangeMaxTempC; }
		}
		public virtual unsafe Int32 ReadSaturationColorChoiceField() {
			IR_PALETTE_DATA_V4* pInfo = GetDataPtr_V4();
			// Without a block, saturation colour choice reads as 1 rather than 0.
			return (null == pInfo ? 1 : pInfo->saturationColor);
		}
		public virtual unsafe void WriteSaturationColorChoiceField(Int32 saturationColorChoice) {
			IR_PALETTE_DATA_V4* pInfo = GetDataPtr_V4();
			if (null != pInfo) { pInfo->saturationColor = saturationColorChoice; }
		}
		public virtual UInt32 ReadCustomMinSaturationColorRGB32Field() { return 0; }
		public virtual void WriteCustomMinSaturationColorRGB32Field(UInt32 rgbColorValue) { }
		public virtual UInt32 ReadCustomMaxSaturationColorRGB32Field() { return 0; }
		public virtual void WriteCustomMaxSaturationColorRGB32Field(UInt32 rgbColorValue) { }
		[return: MarshalAs(UnmanagedType.U1)]
        public virtual unsafe Boolean ReadUltraContrastModeField() {
			IR_PALETTE_DATA_V4* pInfo = GetDataPtr_V4();
			// Any nonzero stored mode counts as enabled; writes store exactly 1 or 0.
			return (null == pInfo ? false : (0 == pInfo->ultracontrastMode ? false : true));
		}
		public virtual unsafe void WriteUltraContrastModeField([MarshalAs(UnmanagedType.U1)] Boolean ultraContrastMode) {
			IR_PALETTE_DATA_V4* pInfo = GetDataPtr_V4();
			if (null != pInfo) {
                Int32 mode = (ultraContrastMode ? 1 : 0);
				pInfo->ultracontrastMode = mode;
			}
		}
		[return: MarshalAs(UnmanagedType.U1)] public virtual Boolean ReadUltraContrastModeSupported() { return true; }
		[return: MarshalAs(UnmanagedType.U1)]
		public virtual unsafe Boolean ReadTempAlarmEnabledField() {
			IR_PALETTE_DATA_V4* pInfo = GetDataPtr_V4();
			// Bit 0 of tempAlarmData is the alarm-enabled flag.
			return (null != pInfo && (0 != ((UInt32)pInfo->tempAlarmData & 0x1)));
		}
		public virtual unsafe void WriteTempAlarmEnabledField([MarshalAs(UnmanagedType.U1)] Boolean enabled) {
			IR_PALETTE_DATA_V4* pInfo = GetDataPtr_V4();
			if (null != pInfo) {
				UInt32 alarmData = (UInt32)(pInfo->tempAlarmData);

				const UInt32 kMask = 0x1;
				UInt32 newBits = kMask & (enabled ? kMask : 0);
                // ((old ^ new) & mask) ^ old replaces only the masked bits with new and keeps all
                // other bits. For example, with old 0xA, mask 0x1 and new 0x1, the result is 0xB.
                pInfo->tempAlarmData = (Int32)(((alarmData ^ newBits) & kMask) ^ alarmData);
			}
		}
		[return: MarshalAs(UnmanagedType.U1)]
		public virtual unsafe Boolean ReadTempAlarmRangeInvertedField() {
			IR_PALETTE_DATA_V4* pInfo = GetDataPtr_V4();
			// Bit 6 is stored inverted: a clear bit means the range is inverted. For example,
			// tempAlarmData 0x40 reads as false.
			return (null != pInfo && (0 != (~((UInt32)pInfo->tempAlarmData >> 6) & (UInt32)0x1)));
		}
		public virtual unsafe void WriteTempAlarmRangeInvertedField([MarshalAs(UnmanagedType.U1)] Boolean invertedFlag) {
			IR_PALETTE_DATA_V4* pInfo = GetDataPtr_V4();
			if (null != pInfo) {
				UInt32 alarmData = (UInt32)(pInfo->tempAlarmData);

				const UInt32 kMask = 0x40;
				// Matches the inverted read: the bit is set to 1 when invertedFlag is false.
				UInt32 newBits = kMask & ((UInt32)(invertedFlag ? 0 : 1) << 6);
				pInfo->tempAlarmData = (Int32)(((alarmData ^ newBits) & kMask) ^ alarmData);
			}
		}
		[return: MarshalAs(UnmanagedType.U1)]
		public virtual unsafe Boolean ReadTempAlarmRangeMinEnabledField() {
			IR_PALETTE_DATA_V4* pInfo = GetDataPtr_V4();
			// Bit 2 flags the minimum alarm bound and bit 3 the maximum bound.
			return (null != pInfo && (0 != ((UInt32)pInfo->tempAlarmData >> 2 & (UInt32)0x1)));
		}
		public virtual unsafe void WriteTempAlarmRangeMinEnabledField([MarshalAs(UnmanagedType.U1)] Boolean minRangeEnabled) {
			IR_PALETTE_DATA_V4* pInfo = GetDataPtr_V4();
			if (null != pInfo) {
				UInt32 alarmData = (UInt32)(pInfo->tempAlarmData);

				const UInt32 kMask = 0x4;
				UInt32 newBits = kMask & ((UInt32)(minRangeEnabled ? 1 : 0) << 2);
                pInfo->tempAlarmData = (Int32)(((alarmData ^ newBits) & kMask) ^ alarmData);
			}
		}
		public virtual unsafe Single ReadTempAlarmRangeMinTempCField() {
			IR_PALETTE_DATA_V4* pInfo = GetDataPtr_V4();
			return (null == pInfo ? 0.0f : pInfo->tempAlarmMinTempC);
		}
		public virtual unsafe void WriteTempAlarmRangeMinTempCField(Single rangeMinTempC) {
			IR_PALETTE_DATA_V4* pInfo = GetDataPtr_V4();
			// NaN and infinite temperatures are ignored, so the stored minimum keeps its previous
			// value.
			if (null != pInfo && !Single.IsNaN(rangeMinTempC) && !Single.IsInfinity(rangeMinTempC)) { pInfo->tempAlarmMinTempC = rangeMinTempC; }
		}
		[return: MarshalAs(UnmanagedType.U1)]
		public virtual unsafe Boolean ReadTempAlarmRangeMaxEnabledField() {
			IR_PALETTE_DATA_V4* pInfo = GetDataPtr_V4();
			return (null != pInfo && (0 != ((UInt32)pInfo->tempAlarmData >> 3 & (UInt32)0x1)));
		}
		public virtual unsafe void WriteTempAlarmRangeMaxEnabledField([MarshalAs(UnmanagedType.U1)] Boolean maxRangeEnabled) {
			IR_PALETTE_DATA_V4* pInfo = GetDataPtr_V4();
			if (null != pInfo) {
				UInt32 alarmData = (UInt32)(pInfo->tempAlarmData);

				const UInt32 kMask = 0x8;
				UInt32 newBits = kMask & ((UInt32)(maxRangeEnabled ? 1 : 0) << 3);
                pInfo->tempAlarmData = (Int32)(((alarmData ^ newBits) & kMask) ^ alarmData);
			}
		}
		public virtual unsafe Single ReadTempAlarmRangeMaxTempCField() {
			IR_PALETTE_DATA_V4* pInfo = GetDataPtr_V4();
			return null == pInfo ? 0.0f : pInfo->tempAlarmMaxTempC;
		}
		public virtual unsafe void WriteTempAlarmRangeMaxTempCField(Single rangeMaxTempC) {
			IR_PALETTE_DATA_V4* pInfo = GetDataPtr_V4();
            // The maximum bound rejects NaN and infinity in the same way as the minimum.
            if (null != pInfo && !Single.IsNaN(rangeMaxTempC) && !Single.IsInfinity(rangeMaxTempC)) { pInfo->tempAlarmMaxTempC = rangeMaxTempC; }
		}
		[return: MarshalAs(UnmanagedType.U1)]
        public virtual unsafe Boolean ReadIsothermModeField() {
			IR_PALETTE_DATA_V4* pInfo = GetDataPtr_V4();
			// Isotherm mode is on when either bit 4 or bit 5 of tempAlarmData is set (mask 0x30).
			return (null != pInfo ? (0 != (pInfo->tempAlarmData & 0x30)) : false);
		}
		public virtual unsafe void WriteIsothermModeField([MarshalAs(UnmanagedType.U1)] Boolean isothermModeFlag) {
			GetDataPtr_V4();
		}
		public virtual unsafe UInt32 ReadIsothermModeColorRGB32() {
			IR_PALETTE_DATA_V4* pInfo = GetDataPtr_V4();
            // Only the low 24 bits are kept as the RGB colour, on both read and write. For
            // example, 0xFF123456 becomes 0x123456.
            return (null != pInfo ? (UInt32)(pInfo->isothermColorChoice & 0x00FFFFFF) : 0);
		}
		public virtual unsafe void WriteIsothermModeColorRGB32(UInt32 isothermModeColorRGB32) {
			IR_PALETTE_DATA_V4* pInfo = GetDataPtr_V4();
            if (null != pInfo) { pInfo->isothermColorChoice = (Int32)isothermModeColorRGB32 & 0x00FFFFFF; }
		}

		public virtual IRomulusUltracontrastParameters GetUltracontrastParameters() { return null; }

		// Internal helper members:
		protected unsafe IR_PALETTE_DATA_V4* GetDataPtr_V4() {
            // The block is used only when the embedded data size is exactly 96. Any other size
            // yields null, which every accessor treats as "no data".
            return (IR_PALETTE_DATA_V4*)(GetIS2DataEmbeddedSize() == 96 ? GetIS2DataPtr() : null);
		}
	}
}
