/*
 * Exposes a Romulus palette record held by the IS2 data proxy as palette, temperature alarm and
 * ultracontrast settings, reading and writing its fields in place through typed pointers. The
 * record counts as present when its embedded size is 96 bytes, read through the V2 layout, or 116
 * bytes, where the same V2 fields are read and the extra ultracontrast fields are reached through
 * the V3 layout. Readers backed by the record return a default such as 0 or false when it is
 * absent or of another size, and their writers then do nothing. The alarm switches share one flags
 * word, changed one bit at a time so the other bits keep their values.
 */
using System;
using ClrMarshal;
using Selmetra.Thermography.IRAccess;
using Selmetra.Thermography.IRData;
using Selmetra.Thermography.LibSupport1;

namespace Selmetra.Thermography.IS2
{
    /// <summary>
    /// Abstract: subclasses supply the IS2 data through the base proxy, and each public accessor
    /// here is virtual so a subclass can override it.
    /// </summary>
    internal abstract class RomulusPaletteDataRoot : IS2DataProxy,
        IPaletteDataContainer,
        IIRPaletteData,
        ITempAlarmData,
        IRomulusUltracontrastParameters
    {
        protected RomulusPaletteDataRoot(IS2DataHost dataHost, TI_FAMILY tiDeviceFamily, MemoryBlockHandle cameraInfoData) : base(dataHost, tiDeviceFamily, cameraInfoData)
        { }

        private void init_references()
        {
        }
        /// <summary>
        /// Always true here; whether a usable record exists is shown by IsLoadedDataValid and by
        /// the pointer check in each accessor.
        /// </summary>
        public virtual bool IsInitialized()
        {
            return true;
        }
        
        /// <summary>
        /// The palette view and the alarm view are this same object; no isotherm view is offered,
        /// so GetIsothermData returns null.
        /// </summary>
        public virtual IIRPaletteData GetPaletteData()
        {
            return this;
        }
        
        public virtual ITempIsothermData GetIsothermData()
        {
            return null;
        }
        
        public virtual ITempAlarmData GetTempAlarmData()
        {
            return this;
        }
        
        /// <summary>
        /// The size field is widened to uint; with no 96-byte or 116-byte record the result is 0.
        /// </summary>
        public unsafe virtual uint ReadPaletteSizeField()
        {
            IR_PALETTE_DATA_V2* d = GetDataPtr_V2();
            return d == null ? 0 : (uint)d->uSizeInBytes;
        }
        
        /// <summary>
        /// The minimum spans for manual and auto scale are separate float fields; with no record
        /// each one reads as 0.
        /// </summary>
        public unsafe virtual float ReadMinPaletteSpanCForManualScaleMode()
        {
            IR_PALETTE_DATA_V2* d = GetDataPtr_V2();
            return d == null ? 0 : d->fMinPalSpanManualScale;
        }
        
        public unsafe virtual float ReadMinPaletteSpanCForAutoScaleMode()
        {
            IR_PALETTE_DATA_V2* d = GetDataPtr_V2();
            return d == null ? 0 : d->fMinPalSpanAutoScale;
        }
        
        /// <summary>
        /// True only when the stored mode equals the auto code; any other stored value reads as
        /// false, not just the manual code.
        /// </summary>
        public unsafe virtual bool ReadAutoScaleModeField()
        {
            IR_PALETTE_DATA_V2* d = GetDataPtr_V2();
            return d == null ? false : (d->uScaleMode == (int)PaletteScaleMode.PALETTE_SCALE_MODE_AUTO);
        }
        
        public unsafe virtual void WriteAutoScaleModeField(bool autoScaleMode)
        {
            IR_PALETTE_DATA_V2* d = GetDataPtr_V2();
            if (d != null)
            {
                // Writes the manual or the auto code as an int and replaces whatever mode was
                // stored.
                PaletteScaleMode scaleMode = autoScaleMode switch
                {
                    false => PaletteScaleMode.PALETTE_SCALE_MODE_MANUAL,
                    true => PaletteScaleMode.PALETTE_SCALE_MODE_AUTO,
                };
                d->uScaleMode = (int)scaleMode;
            }
        }
        
        public unsafe virtual int ReadPaletteSchemeField()
        {
            int palScheme = 0;
            IR_PALETTE_DATA_V2* d = GetDataPtr_V2();
            // With no record the result is 0 and is not clamped. Otherwise a stored code below
            // GRAYSCALE reads as GRAYSCALE, one above HOT_METAL_VT reads as HOT_METAL_VT, and
            // codes in between come back as stored.
            if (0 != (nint)d)
            {   
                palScheme = d->iPaletteScheme;
                // The firmware's palette format codes are not known; the field is read as an
                // IR_PALETTE code and clamped to the standard schemes.
                if (palScheme < (int)Selmetra.Thermography.IRAccess.IR_PALETTE.GRAYSCALE)
                {
                    palScheme = (int)Selmetra.Thermography.IRAccess.IR_PALETTE.GRAYSCALE;
                }
                else if (palScheme > (int)Selmetra.Thermography.IRAccess.IR_PALETTE.HOT_METAL_VT)
                {
                    palScheme = (int)Selmetra.Thermography.IRAccess.IR_PALETTE.HOT_METAL_VT;
                }
            }
            return palScheme;
        }
        
        public unsafe virtual void WritePaletteSchemeField(int palScheme)
        {
            IR_PALETTE_DATA_V2* d = GetDataPtr_V2();
            if (d != null)
            {
                // Stored without clamping, so a code outside the standard range reads back as the
                // nearest end of that range.
                d->iPaletteScheme = palScheme;
            }
        }
        
        /// <summary>
        /// Range temperatures are read and written as the stored floats; with no record a read
        /// returns 0.
        /// </summary>
        public unsafe virtual float ReadPaletteRangeMinTempCField()
        {
            IR_PALETTE_DATA_V2* d = GetDataPtr_V2();
            return d == null ? 0 : d->fRangeMin;
        }
        
        public unsafe virtual void WritePaletteRangeMinTempCField(float rangeMinTempC)
        {
            IR_PALETTE_DATA_V2* d = GetDataPtr_V2();
            if (d != null)
            {
                d->fRangeMin = rangeMinTempC;
            }
        }
        
        public unsafe virtual float ReadPaletteRangeMaxTempCField()
        {
            IR_PALETTE_DATA_V2* d = GetDataPtr_V2();
            return d == null ? 0 : d->fRangeMax;
        }
        
        public unsafe virtual void WritePaletteRangeMaxTempCField(float rangeMaxTempC)
        {
            IR_PALETTE_DATA_V2* d = GetDataPtr_V2();
            if (d != null)
            {
                d->fRangeMax = rangeMaxTempC;
            }
        }
        
        public unsafe virtual int ReadSaturationColorChoiceField()
        {
            IR_PALETTE_DATA_V2* d = GetDataPtr_V2();
            // With no record this falls back to the old standard saturation choice rather than to
            // 0.
            return d == null ? (int)Selmetra.Thermography.IRData.PaletteSaturationColorChoice.SATURCOLORS_STD_OLD /* red and blue */ : d->nSatnColorChoice;
        }
        
        public unsafe virtual void WriteSaturationColorChoiceField(int saturationColorChoice)
        {
            IR_PALETTE_DATA_V2* d = GetDataPtr_V2();
            if (d != null)
            {
                d->nSatnColorChoice = saturationColorChoice;
            }
        }
        
        /// <summary>
        /// Reads of both custom saturation colors return 0 and their writes do nothing, whatever
        /// the record holds.
        /// </summary>
        public virtual uint ReadCustomMinSaturationColorRGB32Field()
        {
            return 0;
        }
        
        public virtual void WriteCustomMinSaturationColorRGB32Field(uint rgbColorValue)
        {
        }
        
        public virtual uint ReadCustomMaxSaturationColorRGB32Field()
        {
            return 0;
        }
        
        public virtual void WriteCustomMaxSaturationColorRGB32Field(uint rgbColorValue)
        {
        }

        public unsafe virtual bool ReadUltraContrastModeField()
        {
            IR_PALETTE_DATA_V2* d = GetDataPtr_V2();
            // Any nonzero stored value counts as on, and the writer stores only 1 or 0.
            return d == null ? false : (d->uUltraContrastMode != 0);
        }

        public unsafe virtual void WriteUltraContrastModeField(bool ultraContrastMode)
        {
            IR_PALETTE_DATA_V2* d = GetDataPtr_V2();
            if (d != null)
            {
                int mode = ultraContrastMode switch
                {
                    false => 0,
                    true => 1,
                };
                d->uUltraContrastMode = (uint)mode;
            }
        }

        public virtual bool ReadUltraContrastModeSupported()
        {
            // If the data object is present, then the camera supports this field.
            return true;
        }

        public unsafe virtual bool ReadTempAlarmEnabledField()
        {
            IR_PALETTE_DATA_V2* d = GetDataPtr_V2();
            // Bit 0 of the alarm flags is the alarm on/off switch.
            return d == null ? false : (d->uAlarmStateFlags & 1) != 0;
        }

        public unsafe virtual void WriteTempAlarmEnabledField(bool enabled)
        {
            IR_PALETTE_DATA_V2* d = GetDataPtr_V2();
            if (d != null)
            {
                uint flags = d->uAlarmStateFlags;
                int bit = enabled switch
                {
                    false => 0,
                    true => 1,
                };
                int bitValue = bit;
                // Replaces only bit 0. The flags are XORed with the new bit, masked to bit 0 and
                // XORed back, so matching bits cancel out. For flags 10 (binary 1010) and enabled
                // true: 10 ^ 1 = 11, & 1 gives 1, ^ 10 gives 11. Disabling from 11 gives (11 ^ 0)
                // & 1 = 1, then ^ 11 gives 10.
                d->uAlarmStateFlags = (uint)(((int)flags ^ bitValue) & 1 ^ (int)flags);
            }
        }
        
        public unsafe virtual bool ReadTempAlarmRangeInvertedField()
        {
            IR_PALETTE_DATA_V2* d = GetDataPtr_V2();
            // Bit 6 holds the opposite of this setting: a clear bit reads as inverted and a set
            // bit as not inverted, so flags 0 read as inverted.
            return d == null ? false : ((~(d->uAlarmStateFlags >> 6) & 1) != 0);
        }
        
        public unsafe virtual void WriteTempAlarmRangeInvertedField(bool invertedFlag)
        {
            IR_PALETTE_DATA_V2* d = GetDataPtr_V2();
            if (d != null)
            {
                uint flags = d->uAlarmStateFlags;
                // Inverted is written as 0 and not inverted as 1, the reverse of the other flag
                // bits.
                int bit = invertedFlag switch
                {
                    false => 1,
                    true => 0,
                };
                int bitValue = bit << 6;
                // Uses the same bit merge as the enable flag, on mask 64. With flags 64 and
                // invertedFlag true: (0 ^ 64) & 64 = 64, then ^ 64 gives 0, which clears bit 6 and
                // leaves every other bit alone.
                d->uAlarmStateFlags = (uint)((bitValue ^ (int)flags) & 64 ^ (int)flags);
            }
        }
        
        public unsafe virtual bool ReadTempAlarmRangeMinEnabledField()
        {
            IR_PALETTE_DATA_V2* d = GetDataPtr_V2();
            // Bit 2 (mask 4) switches the lower alarm limit on or off.
            return d == null ? false : ((d->uAlarmStateFlags >> 2 & 1) != 0);
        }
        
        public unsafe virtual void WriteTempAlarmRangeMinEnabledField(bool minRangeEnabled)
        {
            IR_PALETTE_DATA_V2* d = GetDataPtr_V2();
            if (d != null)
            {
                uint flags = d->uAlarmStateFlags;
                int bit = minRangeEnabled switch
                {
                    false => 0,
                    true => 1,
                };
                int bitValue = bit << 2;
                // Merges bit 2 into the flags; for flags 8 and true, (4 ^ 8) & 4 = 4, then ^ 8
                // gives 12.
                d->uAlarmStateFlags = (uint)((bitValue ^ (int)flags) & 4 ^ (int)flags);
            }
        }
        
        public unsafe virtual float ReadTempAlarmRangeMinTempCField()
        {
            IR_PALETTE_DATA_V2* d = GetDataPtr_V2();
            return d == null ? 0 : d->fAlarmRangeMin;
        }
        
        public unsafe virtual void WriteTempAlarmRangeMinTempCField(float rangeMinTempC)
        {
            IR_PALETTE_DATA_V2* d = GetDataPtr_V2();
            // NaN and both infinities are dropped without notice, and the stored lower limit is
            // kept.
            if (d != null && !(float.IsNaN(rangeMinTempC))  && !(float.IsInfinity(rangeMinTempC)))
            {
                d->fAlarmRangeMin = rangeMinTempC;
            }
        }

        public unsafe virtual bool ReadTempAlarmRangeMaxEnabledField()
        {
            IR_PALETTE_DATA_V2* d = GetDataPtr_V2();
            // Bit 3 (mask 8) switches the upper alarm limit on or off.
            return d == null ? false : ((d->uAlarmStateFlags >> 3 & 1) != 0);
        }
        
        public unsafe virtual void WriteTempAlarmRangeMaxEnabledField(bool maxRangeEnabled)
        {
            IR_PALETTE_DATA_V2* d = GetDataPtr_V2();
            if (d != null)
            {
                uint flags = d->uAlarmStateFlags;
                int bit = maxRangeEnabled switch
                {
                    false => 0,
                    true => 1,
                };
                int bitValue = bit << 3;
                // Merges bit 3 the same way; for flags 12 and false, (0 ^ 12) & 8 = 8, then ^ 12
                // gives 4.
                d->uAlarmStateFlags = (uint)((bitValue ^ (int)flags) & 8 ^ (int)flags);
            }
        }

        public unsafe virtual float ReadTempAlarmRangeMaxTempCField()
        {
            IR_PALETTE_DATA_V2* d = GetDataPtr_V2();
            return d == null ? 0 : d->fAlarmRangeMax;
        }
        
        public unsafe virtual void WriteTempAlarmRangeMaxTempCField(float rangeMaxTempC)
        {
            IR_PALETTE_DATA_V2* d = GetDataPtr_V2();
            // Non-finite values are ignored here as well, and the previous upper limit is kept.
            if (d != null && !(float.IsNaN(rangeMaxTempC)) && !(float.IsInfinity(rangeMaxTempC)))
            {
                d->fAlarmRangeMax = rangeMaxTempC;
            }
        }

        public unsafe virtual bool ReadIsothermModeField()
        {
            IR_PALETTE_DATA_V2* d = GetDataPtr_V2();
            // Mask 48 covers bits 4 and 5, so the mode reads as on when either bit is set, as with
            // flags 16 or 32. No writer in this class sets these bits.
            return d == null ? false : ((d->uAlarmStateFlags & 48) != 0);
        }

        public unsafe virtual void WriteIsothermModeField(bool isothermModeFlag)
        {
            IR_PALETTE_DATA_V2* d = GetDataPtr_V2();
            // This field is marked in IS2spec as ignored, do not write to it.
        }
        
        public unsafe virtual uint ReadIsothermModeColorRGB32()
        {
            IR_PALETTE_DATA_V2* d = GetDataPtr_V2();
            // Only the low 24 bits are returned, so a stored 0xFF123456 reads as 0x123456; with no
            // record the result is 0.
            return d == null ? 0 : (uint)(d->nIsothermModeColorRGB32 & 0xffffff);
        }
        
        public unsafe virtual void WriteIsothermModeColorRGB32(uint isothermModeColorRGB32)
        {
            IR_PALETTE_DATA_V2* d = GetDataPtr_V2();
            if (d != null)
            {
                // The top 8 bits of the value are cleared before it is stored as an int.
                d->nIsothermModeColorRGB32 = (int)(isothermModeColorRGB32 & 0xffffff);
            }
        }

        /// <summary>
        /// The ultracontrast view is this object too; HasUltracontrastParameters tells whether its
        /// fields hold any nonzero value.
        /// </summary>
        public virtual IRomulusUltracontrastParameters GetUltracontrastParameters()
        {
            return this;
        }

        public virtual unsafe bool HasUltracontrastParameters()
        {
            const int ROMULUS_PALETTE_DATA_V3_FILE_SIZE = 116;
            // Only a 116-byte record has these fields, and an all-zero extension counts as absent.
            // The result is true when at least one of the eight fields is nonzero, for example
            // when only lParamA is 3.
            if (GetIS2DataEmbeddedSize() == ROMULUS_PALETTE_DATA_V3_FILE_SIZE)
            {
                IR_PALETTE_DATA_V3* palPtr_V3 = (IR_PALETTE_DATA_V3*)GetIS2DataPtr();
                if (palPtr_V3 != null)
                {
                    if(palPtr_V3->uLogLinMixTempMaxMin != 0
                        || palPtr_V3->uLogLinMix != 0
                        || palPtr_V3->lParamA != 0 || palPtr_V3->lParamB != 0 || palPtr_V3->lSpare1 != 0
                        || palPtr_V3->lSpare2 != 0 || palPtr_V3->iIRDisplayRampThresh != 0
                        || palPtr_V3->iIRDisplayRampShift != 0)
                    {
                        return true;
                    }
                }
            }
            return false;
        }

        public virtual unsafe ushort ReadUltraContrastLogLinMixTempMaxMin()
        {
            const int ROMULUS_PALETTE_DATA_V3_FILE_SIZE = 116;
            // Each ultracontrast accessor repeats this size test: on a 96-byte record, or with no
            // record at all, reads return 0 and writes are dropped.
            if (GetIS2DataEmbeddedSize() == ROMULUS_PALETTE_DATA_V3_FILE_SIZE)
            {
                IR_PALETTE_DATA_V3* palPtr_V3 = (IR_PALETTE_DATA_V3*)GetIS2DataPtr();
                if (palPtr_V3 != null)
                {
                    return palPtr_V3->uLogLinMixTempMaxMin;
                }
            }
            return 0;
        }

        public virtual unsafe void WriteUltraContrastLogLinMixTempMaxMin(ushort value)
        {
            const int ROMULUS_PALETTE_DATA_V3_FILE_SIZE = 116;
            if (GetIS2DataEmbeddedSize() == ROMULUS_PALETTE_DATA_V3_FILE_SIZE)
            {
                IR_PALETTE_DATA_V3* palPtr_V3 = (IR_PALETTE_DATA_V3*)GetIS2DataPtr();
                if (palPtr_V3 != null)
                {
                    palPtr_V3->uLogLinMixTempMaxMin = value;
                }
            }
        }

        public virtual unsafe ushort ReadUltraContrastLogLinMix()
        {
            const int ROMULUS_PALETTE_DATA_V3_FILE_SIZE = 116;
            if (GetIS2DataEmbeddedSize() == ROMULUS_PALETTE_DATA_V3_FILE_SIZE)
            {
                IR_PALETTE_DATA_V3* palPtr_V3 = (IR_PALETTE_DATA_V3*)GetIS2DataPtr();
                if (palPtr_V3 != null)
                {
                    return palPtr_V3->uLogLinMix;
                }
            }
            return 0;
        }

        public virtual unsafe void WriteUltraContrastLogLinMix(ushort value)
        {
            const int ROMULUS_PALETTE_DATA_V3_FILE_SIZE = 116;
            if (GetIS2DataEmbeddedSize() == ROMULUS_PALETTE_DATA_V3_FILE_SIZE)
            {
                IR_PALETTE_DATA_V3* palPtr_V3 = (IR_PALETTE_DATA_V3*)GetIS2DataPtr();
                if (palPtr_V3 != null)
                {
                    palPtr_V3->uLogLinMix = value;
                }
            }
        }

        public virtual unsafe short ReadUltraContrastParamA()
        {
            const int ROMULUS_PALETTE_DATA_V3_FILE_SIZE = 116;
            if (GetIS2DataEmbeddedSize() == ROMULUS_PALETTE_DATA_V3_FILE_SIZE)
            {
                IR_PALETTE_DATA_V3* palPtr_V3 = (IR_PALETTE_DATA_V3*)GetIS2DataPtr();
                if (palPtr_V3 != null)
                {
                    return palPtr_V3->lParamA;
                }
            }
            return 0;
        }

        public virtual unsafe void WriteUltraContrastParamA(short value)
        {
            const int ROMULUS_PALETTE_DATA_V3_FILE_SIZE = 116;
            if (GetIS2DataEmbeddedSize() == ROMULUS_PALETTE_DATA_V3_FILE_SIZE)
            {
                IR_PALETTE_DATA_V3* palPtr_V3 = (IR_PALETTE_DATA_V3*)GetIS2DataPtr();
                if (palPtr_V3 != null)
                {
                    palPtr_V3->lParamA = value;
                }
            }
        }

        public virtual unsafe short ReadUltraContrastParamB()
        {
            const int ROMULUS_PALETTE_DATA_V3_FILE_SIZE = 116;
            if (GetIS2DataEmbeddedSize() == ROMULUS_PALETTE_DATA_V3_FILE_SIZE)
            {
                IR_PALETTE_DATA_V3* palPtr_V3 = (IR_PALETTE_DATA_V3*)GetIS2DataPtr();
                if (palPtr_V3 != null)
                {
                    return palPtr_V3->lParamB;
                }
            }
            return 0;
        }

        public virtual unsafe void WriteUltraContrastParamB(short value)
        {
            const int ROMULUS_PALETTE_DATA_V3_FILE_SIZE = 116;
            if (GetIS2DataEmbeddedSize() == ROMULUS_PALETTE_DATA_V3_FILE_SIZE)
            {
                IR_PALETTE_DATA_V3* palPtr_V3 = (IR_PALETTE_DATA_V3*)GetIS2DataPtr();
                if (palPtr_V3 != null)
                {
                    palPtr_V3->lParamB = value;
                }
            }
        }

        public virtual unsafe short ReadUltraContrastSpare1()
        {
            const int ROMULUS_PALETTE_DATA_V3_FILE_SIZE = 116;
            if (GetIS2DataEmbeddedSize() == ROMULUS_PALETTE_DATA_V3_FILE_SIZE)
            {
                IR_PALETTE_DATA_V3* palPtr_V3 = (IR_PALETTE_DATA_V3*)GetIS2DataPtr();
                if (palPtr_V3 != null)
                {
                    return palPtr_V3->lSpare1;
                }
            }
            return 0;
        }

        public virtual unsafe void WriteUltraContrastSpare1(short value)
        {
            const int ROMULUS_PALETTE_DATA_V3_FILE_SIZE = 116;
            if (GetIS2DataEmbeddedSize() == ROMULUS_PALETTE_DATA_V3_FILE_SIZE)
            {
                IR_PALETTE_DATA_V3* palPtr_V3 = (IR_PALETTE_DATA_V3*)GetIS2DataPtr();
                if (palPtr_V3 != null)
                {
                    palPtr_V3->lSpare1 = value;
                }
            }
        }

        public virtual unsafe short ReadUltraContrastSpare2()
        {
            const int ROMULUS_PALETTE_DATA_V3_FILE_SIZE = 116;
            if (GetIS2DataEmbeddedSize() == ROMULUS_PALETTE_DATA_V3_FILE_SIZE)
            {
                IR_PALETTE_DATA_V3* palPtr_V3 = (IR_PALETTE_DATA_V3*)GetIS2DataPtr();
                if (palPtr_V3 != null)
                {
                    return palPtr_V3->lSpare2;
                }
            }
            return 0;
        }

        public virtual unsafe void WriteUltraContrastSpare2(short value)
        {
            const int ROMULUS_PALETTE_DATA_V3_FILE_SIZE = 116;
            if (GetIS2DataEmbeddedSize() == ROMULUS_PALETTE_DATA_V3_FILE_SIZE)
            {
                IR_PALETTE_DATA_V3* palPtr_V3 = (IR_PALETTE_DATA_V3*)GetIS2DataPtr();
                if (palPtr_V3 != null)
                {
                    palPtr_V3->lSpare2 = value;
                }
            }
        }

        public virtual unsafe uint ReadIRDisplayRampThreshold()
        {
            const int ROMULUS_PALETTE_DATA_V3_FILE_SIZE = 116;
            if (GetIS2DataEmbeddedSize() == ROMULUS_PALETTE_DATA_V3_FILE_SIZE)
            {
                IR_PALETTE_DATA_V3* palPtr_V3 = (IR_PALETTE_DATA_V3*)GetIS2DataPtr();
                if (palPtr_V3 != null)
                {
                    // The stored int is reinterpreted as uint, so in the default unchecked context
                    // -1 reads as 4294967295.
                    return (uint)palPtr_V3->iIRDisplayRampThresh;
                }
            }
            return 0;
        }

        public virtual unsafe void WriteIRDisplayRampThreshold(uint value)
        {
            const int ROMULUS_PALETTE_DATA_V3_FILE_SIZE = 116;
            if (GetIS2DataEmbeddedSize() == ROMULUS_PALETTE_DATA_V3_FILE_SIZE)
            {
                IR_PALETTE_DATA_V3* palPtr_V3 = (IR_PALETTE_DATA_V3*)GetIS2DataPtr();
                if (palPtr_V3 != null)
                {
                    // The reverse cast means values above int.MaxValue are stored as negative ints
                    // and still read back unchanged.
                    palPtr_V3->iIRDisplayRampThresh = (int)value;
                }
            }
        }

        public virtual unsafe uint ReadIRDisplayRampShift()
        {
            const int ROMULUS_PALETTE_DATA_V3_FILE_SIZE = 116;
            if (GetIS2DataEmbeddedSize() == ROMULUS_PALETTE_DATA_V3_FILE_SIZE)
            {
                IR_PALETTE_DATA_V3* palPtr_V3 = (IR_PALETTE_DATA_V3*)GetIS2DataPtr();
                if (palPtr_V3 != null)
                {
                    return (uint)palPtr_V3->iIRDisplayRampShift;
                }
            }
            return 0;
        }

        public virtual unsafe void WriteIRDisplayRampShift(uint value)
        {
            const int ROMULUS_PALETTE_DATA_V3_FILE_SIZE = 116;
            if (GetIS2DataEmbeddedSize() == ROMULUS_PALETTE_DATA_V3_FILE_SIZE)
            {
                IR_PALETTE_DATA_V3* palPtr_V3 = (IR_PALETTE_DATA_V3*)GetIS2DataPtr();
                if (palPtr_V3 != null)
                {
                    // Uses the same uint to int reinterpretation as the ramp threshold, so any
                    // uint round-trips through ReadIRDisplayRampShift.
                    palPtr_V3->iIRDisplayRampShift = (int)value;
                }
            }
        }

        // The record is kept in the file's (little-endian) byte order, as the other Romulus
        // records are; it is valid when its embedded size is a V2 or V3 one.
        protected override bool ChangeEndianess(IO_STAGE ioStage)
        {
            return true;
        }

        protected override unsafe bool IsLoadedDataValid()
        {
            // Any embedded size other than 96 or 116 bytes makes the loaded data invalid, because
            // GetDataPtr_V2 returns null for it.
            return null != GetDataPtr_V2();
        }

        protected unsafe IR_PALETTE_DATA_V2* GetDataPtr_V2()
        {
            const int ROMULUS_PALETTE_DATA_V2_FILE_SIZE = 96;
            const int ROMULUS_PALETTE_DATA_V3_FILE_SIZE = 116;
            // A 116-byte record is also read through the V2 layout, so the V2 field accessors work
            // on both sizes; any other size gives null.
            if (!(GetIS2DataEmbeddedSize() == ROMULUS_PALETTE_DATA_V2_FILE_SIZE || GetIS2DataEmbeddedSize() == ROMULUS_PALETTE_DATA_V3_FILE_SIZE))
            {
                return null;
            }
            return (IR_PALETTE_DATA_V2*)GetIS2DataPtr();
        }
        
        protected unsafe IR_PALETTE_DATA_V3* GetDataPtr_V3()
        {
            const int ROMULUS_PALETTE_DATA_V3_FILE_SIZE = 116;
            // Unlike GetDataPtr_V2, only the 116-byte size qualifies here.
            if (GetIS2DataEmbeddedSize() != ROMULUS_PALETTE_DATA_V3_FILE_SIZE)
            {
                return null;
            }
            return (IR_PALETTE_DATA_V3*)GetIS2DataPtr();
        }

        override protected void Dispose(bool disposing)
        {
            // Adds no cleanup of its own: both the disposing path and the finalizer path pass the
            // flag straight to the base proxy.
            if (disposing)
            {
                base.Dispose(true);
            }
            else
            {
                base.Dispose(false);
            }
        }
    }
}
