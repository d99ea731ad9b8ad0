/*
 * Presents one raw palette block as the palette, palette-container and temperature-alarm
 * interfaces. It returns itself for palette and alarm data, and null for the isotherm object and
 * the ultracontrast parameters. No accessor keeps a copy of a field: each call asks GetIS2DataPtr
 * for the pointer at that moment and reads or writes at a fixed offset, so a write is seen by the
 * very next read. Most fields are independent words. The flag word at 56, however, is shared by
 * five setters, and each one rewrites the whole word while changing only its own bits. Dispose
 * only forwards to the base proxy.
 */
using Selmetra.Thermography.IRAccess;
using Selmetra.Thermography.IRData;
using Selmetra.Thermography.LibSupport1;
using System.Runtime.InteropServices;

namespace Selmetra.Thermography.IS2
{
    /// <summary>
    /// Accessor for the version 1 palette block. Each field is read and written at a fixed byte
    /// offset from GetIS2DataPtr. When there is no data, reads return defaults (0, false, or 1 for
    /// the saturation choice) and writes are silently ignored.
    /// </summary>
    internal abstract class NemesisPaletteDataRoot : Selmetra.Thermography.IS2.IS2DataProxy, global::Selmetra.Thermography.IRData.IPaletteDataContainer, global::Selmetra.Thermography.IRData.IIRPaletteData, global::Selmetra.Thermography.IRData.ITempAlarmData
    {
        /// <summary>
        /// All three arguments go straight to the base proxy, which supplies the GetIS2DataPtr
        /// pointer that every accessor below uses. Nothing in this class checks the block's size or
        /// version before the fixed offsets are used.
        /// </summary>
        protected NemesisPaletteDataRoot(global::Selmetra.Thermography.IS2.IS2DataHost dataHost, TI_FAMILY tiDeviceFamily, global::ClrMarshal.MemoryBlockHandle cameraInfoData) : base(dataHost, tiDeviceFamily, cameraInfoData)
        {
        }

        /// <summary>
        /// Reports true even when GetIS2DataPtr would return null. A missing block shows up only as
        /// the default values the readers return.
        /// </summary>
        [return: global::System.Runtime.InteropServices.MarshalAs(global::System.Runtime.InteropServices.UnmanagedType.U1)]
        public virtual bool IsInitialized()
        {
            return true;
        }

        /// <summary>
        /// The palette view and the alarm view are this same object, so a write through either
        /// interface lands in the same block.
        /// </summary>
        public virtual IIRPaletteData GetPaletteData()
        {
            return this;
        }

        /// <summary>
        /// This root exposes no separate isotherm object; the isotherm state is kept in the alarm
        /// flag word at offset 56.
        /// </summary>
        public virtual ITempIsothermData GetIsothermData()
        {
            return null;
        }

        public virtual ITempAlarmData GetTempAlarmData()
        {
            // Returns this object, so the alarm accessors below, which use the flag word at 56 and
            // the thresholds at 60 and 64, share one block with the palette fields.
            return this;
        }

        /// <summary>
        /// The palette size and the two span fields have read accessors only; this class never
        /// writes to offsets 8, 12 or 16.
        /// </summary>
        public unsafe virtual uint ReadPaletteSizeField()
        {
            global::Selmetra.Thermography.IS2.IR_PALETTE_DATA_V1* paletteData = (global::Selmetra.Thermography.IS2.IR_PALETTE_DATA_V1*)GetIS2DataPtr();
            int paletteSize;
            if (paletteData == null)
            {
                paletteSize = 0;
            }
            else
            {
                // Offset 8 is the palette size field, and the layout continues with spans at 12
                // and 16, scheme at 20, scale mode at 24, saturation choice at 28, range at 32 and
                // 36, custom colours at 40 and 44, contrast at 48, flags at 56, and alarm
                // temperatures at 60 and 64.
                paletteSize = *(int*)((byte*)paletteData + 8);
            }
            return (uint)paletteSize;
        }

        /// <summary>
        /// The manual-mode minimum span is at 12 and the auto-mode one is at 16. With no block both
        /// read as 0, which cannot be told apart from a stored 0.
        /// </summary>
        public unsafe virtual float ReadMinPaletteSpanCForManualScaleMode()
        {
            float result;
            global::Selmetra.Thermography.IS2.IR_PALETTE_DATA_V1* paletteData = (global::Selmetra.Thermography.IS2.IR_PALETTE_DATA_V1*)GetIS2DataPtr();
            if (paletteData == null)
            {
                result = 0f;
            }
            else
            {
                result = *(float*)((byte*)paletteData + 12);
            }
            return result;
        }

        public unsafe virtual float ReadMinPaletteSpanCForAutoScaleMode()
        {
            float result;
            global::Selmetra.Thermography.IS2.IR_PALETTE_DATA_V1* paletteData = (global::Selmetra.Thermography.IS2.IR_PALETTE_DATA_V1*)GetIS2DataPtr();
            if (paletteData == null)
            {
                result = 0f;
            }
            else
            {
                result = *(float*)((byte*)paletteData + 16);
            }
            return result;
        }

        [return: global::System.Runtime.InteropServices.MarshalAs(global::System.Runtime.InteropServices.UnmanagedType.U1)]
        public unsafe virtual bool ReadAutoScaleModeField()
        {
            bool result;
            global::Selmetra.Thermography.IS2.IR_PALETTE_DATA_V1* paletteData = (global::Selmetra.Thermography.IS2.IR_PALETTE_DATA_V1*)GetIS2DataPtr();
            if (paletteData == null)
            {
                result = false;
            }
            else
            {
                // Auto scale is true only when the stored mode is 0; every other mode reads back
                // as manual.
                result = *(int*)((byte*)paletteData + 24) == 0;
            }
            return result;
        }

        /// <summary>
        /// Writes 0 for auto and 3 for manual, so an earlier nonzero manual mode other than 3 is
        /// not preserved by a round trip.
        /// </summary>
        public unsafe virtual void WriteAutoScaleModeField([global::System.Runtime.InteropServices.MarshalAs(global::System.Runtime.InteropServices.UnmanagedType.U1)] bool autoScaleMode)
        {
            global::Selmetra.Thermography.IS2.IR_PALETTE_DATA_V1* paletteData = (global::Selmetra.Thermography.IS2.IR_PALETTE_DATA_V1*)GetIS2DataPtr();
            if (paletteData != null)
            {
                int scaleModeValue;
                if (!autoScaleMode)
                {
                    scaleModeValue = 3;
                }
                else
                {
                    scaleModeValue = 0;
                }
                // The enum cast only changes the type; the word stored at 24 is still the plain 0
                // or 3.
                PaletteScaleMode paletteScaleMode = (PaletteScaleMode)scaleModeValue;
                *(int*)((byte*)paletteData + 24) = (int)paletteScaleMode;
            }
        }

        public unsafe virtual int ReadPaletteSchemeField()
        {
            global::Selmetra.Thermography.IS2.IR_PALETTE_DATA_V1* paletteData = (global::Selmetra.Thermography.IS2.IR_PALETTE_DATA_V1*)GetIS2DataPtr();
            int result;
            if (paletteData == null)
            {
                result = 0;
            }
            else
            {
                result = *(int*)((byte*)paletteData + 20);
            }
            return result;
        }

        /// <summary>
        /// The scheme is stored exactly as given, with no range check, so any int reads back
        /// unchanged.
        /// </summary>
        public unsafe virtual void WritePaletteSchemeField(int palScheme)
        {
            global::Selmetra.Thermography.IS2.IR_PALETTE_DATA_V1* paletteData = (global::Selmetra.Thermography.IS2.IR_PALETTE_DATA_V1*)GetIS2DataPtr();
            if (paletteData != null)
            {
                *(int*)((byte*)paletteData + 20) = palScheme;
            }
        }

        public unsafe virtual float ReadPaletteRangeMinTempCField()
        {
            float result;
            global::Selmetra.Thermography.IS2.IR_PALETTE_DATA_V1* paletteData = (global::Selmetra.Thermography.IS2.IR_PALETTE_DATA_V1*)GetIS2DataPtr();
            if (paletteData == null)
            {
                result = 0f;
            }
            else
            {
                result = *(float*)((byte*)paletteData + 32);
            }
            return result;
        }

        /// <summary>
        /// Unlike the alarm thresholds further down, the range temperatures at 32 and 36 accept NaN
        /// and infinite values and store them as they are.
        /// </summary>
        public unsafe virtual void WritePaletteRangeMinTempCField(float rangeMinTempC)
        {
            global::Selmetra.Thermography.IS2.IR_PALETTE_DATA_V1* paletteData = (global::Selmetra.Thermography.IS2.IR_PALETTE_DATA_V1*)GetIS2DataPtr();
            if (paletteData != null)
            {
                *(float*)((byte*)paletteData + 32) = rangeMinTempC;
            }
        }

        public unsafe virtual float ReadPaletteRangeMaxTempCField()
        {
            float result;
            global::Selmetra.Thermography.IS2.IR_PALETTE_DATA_V1* paletteData = (global::Selmetra.Thermography.IS2.IR_PALETTE_DATA_V1*)GetIS2DataPtr();
            if (paletteData == null)
            {
                result = 0f;
            }
            else
            {
                result = *(float*)((byte*)paletteData + 36);
            }
            return result;
        }

        /// <summary>
        /// Neither range setter compares its value with the other bound, so a maximum below the
        /// minimum is stored as given.
        /// </summary>
        public unsafe virtual void WritePaletteRangeMaxTempCField(float rangeMaxTempC)
        {
            global::Selmetra.Thermography.IS2.IR_PALETTE_DATA_V1* paletteData = (global::Selmetra.Thermography.IS2.IR_PALETTE_DATA_V1*)GetIS2DataPtr();
            if (paletteData != null)
            {
                *(float*)((byte*)paletteData + 36) = rangeMaxTempC;
            }
        }

        public unsafe virtual int ReadSaturationColorChoiceField()
        {
            global::Selmetra.Thermography.IS2.IR_PALETTE_DATA_V1* paletteData = (global::Selmetra.Thermography.IS2.IR_PALETTE_DATA_V1*)GetIS2DataPtr();
            int result;
            if (paletteData == null)
            {
                // A missing block reads as saturation choice 1, unlike every other field, which
                // defaults to 0 or false.
                result = 1;
            }
            else
            {
                result = *(int*)((byte*)paletteData + 28);
            }
            return result;
        }

        /// <summary>
        /// Any int is written, including values other than the 1 that a missing block reads as.
        /// </summary>
        public unsafe virtual void WriteSaturationColorChoiceField(int saturationColorChoice)
        {
            global::Selmetra.Thermography.IS2.IR_PALETTE_DATA_V1* paletteData = (global::Selmetra.Thermography.IS2.IR_PALETTE_DATA_V1*)GetIS2DataPtr();
            if (paletteData != null)
            {
                *(int*)((byte*)paletteData + 28) = saturationColorChoice;
            }
        }

        /// <summary>
        /// The colour is stored as a signed word and reinterpreted on return, so all 32 bits come
        /// back, top byte included. The isotherm colour reader, by contrast, masks to 24 bits.
        /// </summary>
        public unsafe virtual uint ReadCustomMinSaturationColorRGB32Field()
        {
            global::Selmetra.Thermography.IS2.IR_PALETTE_DATA_V1* paletteData = (global::Selmetra.Thermography.IS2.IR_PALETTE_DATA_V1*)GetIS2DataPtr();
            int rgbColor;
            if (paletteData == null)
            {
                rgbColor = 0;
            }
            else
            {
                rgbColor = *(int*)((byte*)paletteData + 40);
            }
            return (uint)rgbColor;
        }

        public unsafe virtual void WriteCustomMinSaturationColorRGB32Field(uint rgbColorValue)
        {
            global::Selmetra.Thermography.IS2.IR_PALETTE_DATA_V1* paletteData = (global::Selmetra.Thermography.IS2.IR_PALETTE_DATA_V1*)GetIS2DataPtr();
            // The unchecked cast keeps the bit pattern, so for example 0xFF000000 is stored as the
            // int -16777216 and reads back as 0xFF000000.
            if (paletteData != null)
            {
                *(int*)((byte*)paletteData + 40) = unchecked((int)rgbColorValue);
            }
        }

        public unsafe virtual uint ReadCustomMaxSaturationColorRGB32Field()
        {
            global::Selmetra.Thermography.IS2.IR_PALETTE_DATA_V1* paletteData = (global::Selmetra.Thermography.IS2.IR_PALETTE_DATA_V1*)GetIS2DataPtr();
            int rgbColor;
            if (paletteData == null)
            {
                rgbColor = 0;
            }
            else
            {
                rgbColor = *(int*)((byte*)paletteData + 44);
            }
            return (uint)rgbColor;
        }

        public unsafe virtual void WriteCustomMaxSaturationColorRGB32Field(uint rgbColorValue)
        {
            global::Selmetra.Thermography.IS2.IR_PALETTE_DATA_V1* paletteData = (global::Selmetra.Thermography.IS2.IR_PALETTE_DATA_V1*)GetIS2DataPtr();
            if (paletteData != null)
            {
                *(int*)((byte*)paletteData + 44) = unchecked((int)rgbColorValue);
            }
        }

        [return: global::System.Runtime.InteropServices.MarshalAs(global::System.Runtime.InteropServices.UnmanagedType.U1)]
        public unsafe virtual bool ReadUltraContrastModeField()
        {
            bool result;
            global::Selmetra.Thermography.IS2.IR_PALETTE_DATA_V1* paletteData = (global::Selmetra.Thermography.IS2.IR_PALETTE_DATA_V1*)GetIS2DataPtr();
            if (paletteData == null)
            {
                result = false;
            }
            else
            {
                int bitValue;
                // Any nonzero value counts as enabled; writes always store exactly 0 or 1.
                if (*(int*)((byte*)paletteData + 48) == 0)
                {
                    bitValue = 0;
                }
                else
                {
                    bitValue = 1;
                }
                result = bitValue != 0;
            }
            return result;
        }

        public unsafe virtual void WriteUltraContrastModeField([global::System.Runtime.InteropServices.MarshalAs(global::System.Runtime.InteropServices.UnmanagedType.U1)] bool ultraContrastMode)
        {
            global::Selmetra.Thermography.IS2.IR_PALETTE_DATA_V1* paletteData = (global::Selmetra.Thermography.IS2.IR_PALETTE_DATA_V1*)GetIS2DataPtr();
            if (paletteData != null)
            {
                int bitValue;
                if (!ultraContrastMode)
                {
                    bitValue = 0;
                }
                else
                {
                    bitValue = 1;
                }
                *(int*)((byte*)paletteData + 48) = bitValue;
            }
        }

        /// <summary>
        /// Reports support whether or not a block is present, while GetUltracontrastParameters
        /// below always returns null.
        /// </summary>
        [return: global::System.Runtime.InteropServices.MarshalAs(global::System.Runtime.InteropServices.UnmanagedType.U1)]
        public virtual bool ReadUltraContrastModeSupported()
        {
            return true;
        }

        public virtual global::Selmetra.Thermography.IRData.IRomulusUltracontrastParameters GetUltracontrastParameters()
        {
            return null;
        }

        /// <summary>
        /// The word at 56 packs bit 0 alarm enabled, bit 1 range inverted, bit 2 minimum enabled,
        /// bit 3 maximum enabled, and bits 4 and 5 isotherm mode.
        /// </summary>
        [return: global::System.Runtime.InteropServices.MarshalAs(global::System.Runtime.InteropServices.UnmanagedType.U1)]
        public unsafe virtual bool ReadTempAlarmEnabledField()
        {
            global::Selmetra.Thermography.IS2.IR_PALETTE_DATA_V1* paletteData = (global::Selmetra.Thermography.IS2.IR_PALETTE_DATA_V1*)GetIS2DataPtr();
            if (paletteData != null)
            {
                // Narrowing the word to its low byte before the mask does not change the result,
                // because only bit 0 is tested.
                bool result = ((byte)(*(int*)((byte*)paletteData + 56))
                    & 1U) != 0U;
                return result;
            }
            return false;
        }

        public unsafe virtual void WriteTempAlarmEnabledField([global::System.Runtime.InteropServices.MarshalAs(global::System.Runtime.InteropServices.UnmanagedType.U1)] bool enabled)
        {
            global::Selmetra.Thermography.IS2.IR_PALETTE_DATA_V1* paletteData = (global::Selmetra.Thermography.IS2.IR_PALETTE_DATA_V1*)GetIS2DataPtr();
            if (paletteData != null)
            {
                // Each flag setter updates one bit with (old ^ new) & mask ^ old, leaving the
                // other bits untouched. For example, with old 0b1010 and the enabled flag set, the
                // result is 0b1011.
                uint flagWord = unchecked((uint)(*(int*)((byte*)paletteData + 56)));
                int bitValue;
                if (!enabled)
                {
                    bitValue = 0;
                }
                else
                {
                    bitValue = 1;
                }
                *(int*)((byte*)paletteData + 56) = (((int)flagWord ^ bitValue) & 1 ^ (int)flagWord);
            }
        }

        [return: global::System.Runtime.InteropServices.MarshalAs(global::System.Runtime.InteropServices.UnmanagedType.U1)]
        public unsafe virtual bool ReadTempAlarmRangeInvertedField()
        {
            global::Selmetra.Thermography.IS2.IR_PALETTE_DATA_V1* paletteData = (global::Selmetra.Thermography.IS2.IR_PALETTE_DATA_V1*)GetIS2DataPtr();
            if (paletteData != null)
            {
                // Each flag reader shifts the unsigned word right by the bit's position and keeps
                // bit 0 of the result. For example, 0b0110 gives true for bit 1 and for bit 2, and
                // false for bit 0 and for bit 3.
                bool result = ((unchecked((uint)(*(int*)((byte*)paletteData + 56)))
                    >> 1 & 1U) != 0U);
                return result;
            }
            return false;
        }

        public unsafe virtual void WriteTempAlarmRangeInvertedField([global::System.Runtime.InteropServices.MarshalAs(global::System.Runtime.InteropServices.UnmanagedType.U1)] bool invertedFlag)
        {
            global::Selmetra.Thermography.IS2.IR_PALETTE_DATA_V1* paletteData = (global::Selmetra.Thermography.IS2.IR_PALETTE_DATA_V1*)GetIS2DataPtr();
            if (paletteData != null)
            {
                // Same merge as the enabled flag, but on bit 1: with old 0b0101 and inverted true,
                // (2 ^ 5) & 2 is 2, and 2 ^ 5 gives 0b0111.
                uint flagWord = unchecked((uint)(*(int*)((byte*)paletteData + 56)));
                int bitValue;
                if (!invertedFlag)
                {
                    bitValue = 0;
                }
                else
                {
                    bitValue = 1;
                }
                *(int*)((byte*)paletteData + 56) = ((bitValue << 1 ^ (int)flagWord) & 2 ^ (int)flagWord);
            }
        }

        [return: global::System.Runtime.InteropServices.MarshalAs(global::System.Runtime.InteropServices.UnmanagedType.U1)]
        public unsafe virtual bool ReadTempAlarmRangeMinEnabledField()
        {
            global::Selmetra.Thermography.IS2.IR_PALETTE_DATA_V1* paletteData = (global::Selmetra.Thermography.IS2.IR_PALETTE_DATA_V1*)GetIS2DataPtr();
            if (paletteData != null)
            {
                bool result = ((unchecked((uint)(*(int*)((byte*)paletteData + 56))) >> 2 & 1U) != 0U);
                return result;
            }
            return false;
        }

        public unsafe virtual void WriteTempAlarmRangeMinEnabledField([global::System.Runtime.InteropServices.MarshalAs(global::System.Runtime.InteropServices.UnmanagedType.U1)] bool minRangeEnabled)
        {
            global::Selmetra.Thermography.IS2.IR_PALETTE_DATA_V1* paletteData = (global::Selmetra.Thermography.IS2.IR_PALETTE_DATA_V1*)GetIS2DataPtr();
            if (paletteData != null)
            {
                // Clearing bit 2 works the same way. For example, with old 0b1110 and false, (0 ^
                // 14) & 4 is 4, and 4 ^ 14 gives 0b1010, so bits 1 and 3 survive.
                uint flagWord = unchecked((uint)(*(int*)((byte*)paletteData + 56)));
                int bitValue;
                if (!minRangeEnabled)
                {
                    bitValue = 0;
                }
                else
                {
                    bitValue = 1;
                }
                *(int*)((byte*)paletteData + 56) = ((bitValue << 2 ^ (int)flagWord) & 4 ^ (int)flagWord);
            }
        }

        public unsafe virtual float ReadTempAlarmRangeMinTempCField()
        {
            float result;
            global::Selmetra.Thermography.IS2.IR_PALETTE_DATA_V1* paletteData = (global::Selmetra.Thermography.IS2.IR_PALETTE_DATA_V1*)GetIS2DataPtr();
            if (paletteData == null)
            {
                result = 0f;
            }
            else
            {
                result = *(float*)((byte*)paletteData + 60);
            }
            return result;
        }

        public unsafe virtual void WriteTempAlarmRangeMinTempCField(float rangeMinTempC)
        {
            global::Selmetra.Thermography.IS2.IR_PALETTE_DATA_V1* paletteData = (global::Selmetra.Thermography.IS2.IR_PALETTE_DATA_V1*)GetIS2DataPtr();
            // NaN and infinite thresholds are dropped without an error, so the previous stored
            // value stays in place.
            if (paletteData != null && !float.IsNaN(rangeMinTempC)
                && !float.IsInfinity(rangeMinTempC))
            {
                *(float*)((byte*)paletteData + 60) = rangeMinTempC;
            }
        }

        [return: global::System.Runtime.InteropServices.MarshalAs(global::System.Runtime.InteropServices.UnmanagedType.U1)]
        public unsafe virtual bool ReadTempAlarmRangeMaxEnabledField()
        {
            global::Selmetra.Thermography.IS2.IR_PALETTE_DATA_V1* paletteData = (global::Selmetra.Thermography.IS2.IR_PALETTE_DATA_V1*)GetIS2DataPtr();
            if (paletteData != null)
            {
                bool result = ((unchecked((uint)(*(int*)((byte*)paletteData + 56))) >> 3 & 1U) != 0U);
                return result;
            }
            return false;
        }

        public unsafe virtual void WriteTempAlarmRangeMaxEnabledField([global::System.Runtime.InteropServices.MarshalAs(global::System.Runtime.InteropServices.UnmanagedType.U1)] bool maxRangeEnabled)
        {
            global::Selmetra.Thermography.IS2.IR_PALETTE_DATA_V1* paletteData = (global::Selmetra.Thermography.IS2.IR_PALETTE_DATA_V1*)GetIS2DataPtr();
            if (paletteData != null)
            {
                // Bit 3 holds the maximum-enabled flag; bits 0 to 2 and the isotherm bits 4 and 5
                // pass through unchanged.
                uint flagWord = unchecked((uint)(*(int*)((byte*)paletteData + 56)));
                int bitValue;
                if (!maxRangeEnabled)
                {
                    bitValue = 0;
                }
                else
                {
                    bitValue = 1;
                }
                *(int*)((byte*)paletteData + 56) = ((bitValue << 3 ^ (int)flagWord) & 8 ^ (int)flagWord);
            }
        }

        /// <summary>
        /// The maximum threshold is at 64, right after the minimum at 60. With no block it reads as
        /// 0.
        /// </summary>
        public unsafe virtual float ReadTempAlarmRangeMaxTempCField()
        {
            float result;
            global::Selmetra.Thermography.IS2.IR_PALETTE_DATA_V1* paletteData = (global::Selmetra.Thermography.IS2.IR_PALETTE_DATA_V1*)GetIS2DataPtr();
            if (paletteData == null)
            {
                result = 0f;
            }
            else
            {
                result = *(float*)((byte*)paletteData + 64);
            }
            return result;
        }

        /// <summary>
        /// Same NaN and infinity rule as the minimum threshold. Neither setter compares the two
        /// thresholds, so a maximum below the minimum is stored as given.
        /// </summary>
        public unsafe virtual void WriteTempAlarmRangeMaxTempCField(float rangeMaxTempC)
        {
            global::Selmetra.Thermography.IS2.IR_PALETTE_DATA_V1* paletteData = (global::Selmetra.Thermography.IS2.IR_PALETTE_DATA_V1*)GetIS2DataPtr();
            if (paletteData != null && !float.IsNaN(rangeMaxTempC)
                && !float.IsInfinity(rangeMaxTempC))
            {
                *(float*)((byte*)paletteData + 64) = rangeMaxTempC;
            }
        }

        [return: global::System.Runtime.InteropServices.MarshalAs(global::System.Runtime.InteropServices.UnmanagedType.U1)]
        public unsafe virtual bool ReadIsothermModeField()
        {
            global::Selmetra.Thermography.IS2.IR_PALETTE_DATA_V1* paletteData = (global::Selmetra.Thermography.IS2.IR_PALETTE_DATA_V1*)GetIS2DataPtr();
            if (paletteData != null)
            {
                int bitValue;
                // Isotherm mode reads as on when either bit 4 or bit 5 is set.
                if ((*(int*)((byte*)paletteData + 56) & 48) != 0)
                {
                    bitValue = 1;
                }
                else
                {
                    bitValue = 0;
                }
                return (byte)bitValue != 0;
            }
            return false;
        }

        public unsafe virtual void WriteIsothermModeField([global::System.Runtime.InteropServices.MarshalAs(global::System.Runtime.InteropServices.UnmanagedType.U1)] bool isothermModeFlag)
        {
            global::Selmetra.Thermography.IS2.IR_PALETTE_DATA_V1* paletteData = (global::Selmetra.Thermography.IS2.IR_PALETTE_DATA_V1*)GetIS2DataPtr();
            if (paletteData != null)
            {
                // Worked example: from 0 with true, bit 4 becomes 16, then (32 ^ 16) & 32 ^ 16
                // gives 48. From 0x20 with false, bit 4 stays 0, and the second merge clears bit
                // 5, giving 0.
                uint flagWord = unchecked((uint)(*(int*)((byte*)paletteData + 56)));
                int bitValue;
                if (!isothermModeFlag)
                {
                    bitValue = 0;
                }
                else
                {
                    bitValue = 1;
                }
                // Bit 4 is set from the flag, and then bit 5 is made a copy of bit 4 by the
                // shift-by-one merge, so both bits always end up equal after a write.
                flagWord ^= ((uint)(bitValue << 4
                    ) ^ flagWord) & 16U;
                *(int*)((byte*)paletteData + 56) = (((int)flagWord << 1 ^ (int)flagWord) & 32 ^ (int)flagWord);
            }
        }

        public unsafe virtual uint ReadIsothermModeColorRGB32()
        {
            global::Selmetra.Thermography.IS2.IR_PALETTE_DATA_V1* paletteData = (global::Selmetra.Thermography.IS2.IR_PALETTE_DATA_V1*)GetIS2DataPtr();
            if (paletteData != null)
            {
                // Only the low 24 RGB bits are returned; the top byte at 68 is masked away.
                return unchecked((uint)(*(int*)((byte*)paletteData + 68) & 16777215));
            }
            return 0U;
        }

        public unsafe virtual void WriteIsothermModeColorRGB32(uint isothermModeColorRGB32)
        {
            // ReadIsothermModeColorRGB32 reads only the copy at 68. The word at 72 is written here
            // but read by no accessor in this class.
            global::Selmetra.Thermography.IS2.IR_PALETTE_DATA_V1* paletteData = (global::Selmetra.Thermography.IS2.IR_PALETTE_DATA_V1*)GetIS2DataPtr();
            if (paletteData != null)
            {
                // The colour is clipped to 24 bits, for example 0xFF123456 becomes 0x123456, and
                // the same value is written to both 72 and 68.
                uint rgbColor = isothermModeColorRGB32 & 16777215U;
                *(int*)((byte*)paletteData + 72) = (int)rgbColor;
                *(int*)((byte*)paletteData + 68) = (int)rgbColor;
            }
        }

        /// <summary>
        /// This class holds no resources of its own, so both branches just pass the flag to the
        /// base proxy. The finally runs base.Dispose(true) even though the try block returns first.
        /// </summary>
        [global::System.Runtime.ExceptionServices.HandleProcessCorruptedStateExceptions]
        protected override void Dispose([global::System.Runtime.InteropServices.MarshalAs(global::System.Runtime.InteropServices.UnmanagedType.U1)] bool disposing)
        {
            if (disposing)
            {
                try
                {
                    return;
                }
                finally
                {
                    base.Dispose(true);
                }
            }
            base.Dispose(false);
        }
    }
}
