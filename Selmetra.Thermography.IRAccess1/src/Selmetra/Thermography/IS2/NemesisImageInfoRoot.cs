/*
 * Reads and writes one thermal image-info record held in an IS2 data block, through raw pointers
 * into that block, and presents it as IIRImageInfoV1. The block's embedded size selects the view:
 * 356 or 376 bytes allow the V1_0 fields, only 376 allows the V1_1 centre-box fields, and with any
 * other size getters return fixed fallbacks while setters return 5023 or do nothing. The display
 * switches, unit, language code and alpha level share the 32-bit word flags00, and each setter
 * rewrites only its own bits. PIP, blending and alarm support depend on the visible-light size and
 * the add-on lens type, and the PIP and alpha accessors check that support first.
 */
using System;
using System.Runtime.ExceptionServices;
using System.Runtime.InteropServices;
using System.Diagnostics.CodeAnalysis;
using ClrMarshal;
using Selmetra.Thermography.IRAccess;
using Selmetra.Thermography.IRData;
using Selmetra.Thermography.IRImage;

namespace Selmetra.Thermography.IS2
{
    internal abstract class NemesisImageInfoRoot : IS2DataProxy, IIRImageInfoV1
    {
        /// <summary>
        /// Add-on lens type that makes all three support checks (PIP, blending level, temperature
        /// alarms) return false.
        /// </summary>
        private const ADDON_IRLENS_TYPE PipBlockingAddOnIRLensType = (ADDON_IRLENS_TYPE)1025;
        /// <summary>
        /// Returned by GetIRLensType when no V1_0 view is available.
        /// </summary>
        private const IRLENS_TYPE InvalidIRLensType = (IRLENS_TYPE)(-1);

        /// <summary>
        /// Adds no state of its own; all three arguments go straight to the IS2DataProxy base.
        /// </summary>
        protected NemesisImageInfoRoot(IS2DataHost dataHost, TI_FAMILY tiDeviceFamily, MemoryBlockHandle imageInfoData)
          : base(dataHost, tiDeviceFamily, imageInfoData)
        {
        }

        // V1_1 (376 bytes) starts with the V1_0 layout (356 bytes).
        protected unsafe THERMAL_IMAGE_INFO_DATA_V1_0* GetDataPtr_V1_0()
        {
            // Any size other than the two known layouts yields null, and every V1_0 accessor below
            // checks for null before dereferencing.
            uint size = this.GetIS2DataEmbeddedSize();
            return size == 356U || size == 376U ? (THERMAL_IMAGE_INFO_DATA_V1_0*)this.GetIS2DataPtr() : (THERMAL_IMAGE_INFO_DATA_V1_0*)null;
        }

        protected unsafe THERMAL_IMAGE_INFO_DATA_V1_1* GetDataPtr_V1_1()
        {
            // Only the larger layout carries the V1_1 fields, so a 356-byte block gives null here
            // even though GetDataPtr_V1_0 accepts it.
            return this.GetIS2DataEmbeddedSize() == 376U ? (THERMAL_IMAGE_INFO_DATA_V1_1*)this.GetIS2DataPtr() : (THERMAL_IMAGE_INFO_DATA_V1_1*)null;
        }

        /// <summary>
        /// A lens string is read only when the lens-type indicator equals 4; otherwise, or with no
        /// V1_0 view, the result is empty. With add-on type 0 the primary offset is used, else the
        /// add-on offset; each is a byte offset from the block start read as 32 characters, and a
        /// null read becomes empty so callers never get null.
        /// </summary>
        protected unsafe string ExtractIRLensString(int primaryIRLensStringOffset, int addOnIRLensStringOffset)
        {
            THERMAL_IMAGE_INFO_DATA_V1_0* dataPtrV10 = this.GetDataPtr_V1_0();
            if (dataPtrV10 != null && dataPtrV10->irLensTypeIndicator == 4)
            {
                if (dataPtrV10->addOnIRLensType == 0)
                {
                    string str = IS2DataProxy.ExtractFixedLengthUnicodeString(this.GetIS2DataPtr(), primaryIRLensStringOffset, 32);
                    if (str == null)
                        str = string.Empty;
                    return str;
                }
                string lensName = IS2DataProxy.ExtractFixedLengthUnicodeString(this.GetIS2DataPtr(), addOnIRLensStringOffset, 32);
                if (lensName == null)
                    lensName = string.Empty;
                return lensName;
            }
            return string.Empty;
        }

        /// <summary>
        /// True only when both visible-light dimensions are non-zero; without a V1_0 view both read
        /// 0, so the answer is false and every support check that uses it fails.
        /// </summary>
        [return: MarshalAs(UnmanagedType.U1)]
        protected bool HasAssociatedControlImage()
        {
            return this.GetVLDataWidth() != (ushort)0 && this.GetVLDataHeight() != (ushort)0;
        }

        protected unsafe uint GetNumCenterPointPixels()
        {
            THERMAL_IMAGE_INFO_DATA_V1_0* dataPtrV10 = this.GetDataPtr_V1_0();
            return dataPtrV10 != null ? (uint)dataPtrV10->numCenterpointPixels : 0U;
        }

        /// <summary>
        /// pixelIndex02 is the linear index that GetCenterpoint splits into x and y; 0 without a
        /// V1_0 view, as for the pixel count above.
        /// </summary>
        protected unsafe uint GetFirstCenterPointPixelIndex()
        {
            THERMAL_IMAGE_INFO_DATA_V1_0* dataPtrV10 = this.GetDataPtr_V1_0();
            return dataPtrV10 != null ? (uint)dataPtrV10->pixelIndex02 : 0U;
        }

        [return: MarshalAs(UnmanagedType.U1)]
        public virtual bool IsInitialized()
        {
            // Reports true unconditionally, even when the block size matches no layout.
            return true;
        }

        public virtual unsafe float GetEmissivity()
        {
            THERMAL_IMAGE_INFO_DATA_V1_0* dataPtrV10 = this.GetDataPtr_V1_0();
            return dataPtrV10 != null ? dataPtrV10->emissivity : 0.0f;
        }

        public virtual unsafe int SetEmissivity(float em)
        {
            float normalizedEm = em;
            THERMAL_IMAGE_INFO_DATA_V1_0* dataPtrV10 = this.GetDataPtr_V1_0();
            if (dataPtrV10 == null)
                return 5023;
            // TempHelpers adjusts the value in place; a non-zero error is returned as is and
            // nothing is stored, otherwise the adjusted value, not em itself, is written.
            int err = TempHelpers.NormalizeEmissivity(ref normalizedEm);
            if (err != 0)
                return err;
            dataPtrV10->emissivity = normalizedEm;
            return 0;
        }

        public virtual unsafe float GetBgTempC()
        {
            THERMAL_IMAGE_INFO_DATA_V1_0* dataPtrV10 = this.GetDataPtr_V1_0();
            return dataPtrV10 != null ? dataPtrV10->bgTempC : 0.0f;
        }

        public virtual unsafe int SetBgTempC(float bgTempC)
        {
            THERMAL_IMAGE_INFO_DATA_V1_0* dataPtrV10 = this.GetDataPtr_V1_0();
            if (dataPtrV10 == null)
                return 5023;
            // A temperature rejected by IsValidTemp in Celsius returns 87 and leaves the field
            // untouched; the tuple expression stores the value first and then yields 0.
            return !TempHelpers.IsValidTemp(false, bgTempC, TemperatureUnit.Celsius) ? 87 : (dataPtrV10->bgTempC = bgTempC, 0).Item2;
        }

        public virtual unsafe TemperatureUnit GetDisplayTemperatureUnits()
        {
            THERMAL_IMAGE_INFO_DATA_V1_0* dataPtrV10 = this.GetDataPtr_V1_0();
            // Bits 20–22 of flags00 hold the unit; without a V1_0 view the result is the
            // TemperatureUnit with value 0.
            var x = dataPtrV10 != null ? dataPtrV10->flags00 >> 20 & 7 : 0;
            return (TemperatureUnit)x;
        }

        public virtual unsafe int SetDisplayTemperatureUnits(TemperatureUnit dispTU)
        {
            THERMAL_IMAGE_INFO_DATA_V1_0* dataPtrV10 = this.GetDataPtr_V1_0();
            if (dataPtrV10 == null)
                return 5023;
            // Only the three listed units are written; any other value returns 87 with flags00
            // unchanged.
            switch (dispTU)
            {
                case TemperatureUnit.Celsius:
                case TemperatureUnit.Fahrenheit:
                case TemperatureUnit.Kelvin:
                    int flags00 = dataPtrV10->flags00;
                    // ((new ^ old) & mask) ^ old takes the masked bits from the new value and
                    // keeps every other bit of old; mask 7340032 covers bits 20–22.
                    dataPtrV10->flags00 = ((int)dispTU << 20 ^ flags00) & 7340032 ^ flags00;
                    // Keeps the instance reachable until the raw write is done, so it cannot be
                    // finalized while its block is still being addressed through the pointer.
                    GC.KeepAlive(this);
                    return 0;
                default:
                    GC.KeepAlive(this);
                    return 87;
            }
        }

        [return: MarshalAs(UnmanagedType.U1)]
        public virtual unsafe bool GetShowRadiometricAnnotations()
        {
            THERMAL_IMAGE_INFO_DATA_V1_0* dataPtrV10 = this.GetDataPtr_V1_0();
            // Bit 19 of flags00.
            return dataPtrV10 != null && (dataPtrV10->flags00 >> 19 & 1) != 0;
        }

        public virtual unsafe void SetShowRadiometricAnnotations([MarshalAs(UnmanagedType.U1)] bool showRA)
        {
            bool flag = true;
            THERMAL_IMAGE_INFO_DATA_V1_0* dataPtrV10 = this.GetDataPtr_V1_0();
            if (dataPtrV10 == null)
                return;
            uint flags00 = (uint)dataPtrV10->flags00;
            int bitValue = showRA == flag ? 1 : 0;
            // Same masked merge on bit 19 (mask 524288). Example: old 0x80 with showRA true gives
            // ((0x80000 ^ 0x80) & 0x80000) ^ 0x80 = 0x80080; false on 0x80080 gives back 0x80.
            dataPtrV10->flags00 = (bitValue << 19 ^ (int)flags00) & 524288 ^ (int)flags00;
        }

        public virtual unsafe byte GetZoomFactor()
        {
            THERMAL_IMAGE_INFO_DATA_V1_0* dataPtrV10 = this.GetDataPtr_V1_0();
            return dataPtrV10 != null ? (byte)dataPtrV10->zoomFactor : (byte)0;
        }

        public virtual unsafe int SetZoomFactor(byte zoomFactor)
        {
            THERMAL_IMAGE_INFO_DATA_V1_0* dataPtrV10 = this.GetDataPtr_V1_0();
            if (dataPtrV10 == null)
                return 5023;
            // Stored as given, with no range check.
            dataPtrV10->zoomFactor = zoomFactor;
            return 0;
        }

        public virtual byte GetCenterPointWidth()
        {
            // Fixed at 1; the matching setter stores nothing and always returns 50.
            return 1;
        }

        public virtual int SetCenterPointWidth(byte cpWidth)
        {
            return 50;
        }

        [return: MarshalAs(UnmanagedType.U1)]
        public virtual unsafe bool GetShowCenterpoint()
        {
            THERMAL_IMAGE_INFO_DATA_V1_0* dataPtrV10 = this.GetDataPtr_V1_0();
            // Bit 17 of flags00; its setter below merges only that bit (mask 131072).
            return dataPtrV10 != null && (dataPtrV10->flags00 >> 17 & 1) != 0;
        }

        public virtual unsafe void SetShowCenterpoint([MarshalAs(UnmanagedType.U1)] bool showCP)
        {
            bool flag = true;
            THERMAL_IMAGE_INFO_DATA_V1_0* dataPtrV10 = this.GetDataPtr_V1_0();
            if (dataPtrV10 == null)
                return;
            uint flags00 = (uint)dataPtrV10->flags00;
            int bitValue = showCP == flag ? 1 : 0;
            dataPtrV10->flags00 = (bitValue << 17 ^ (int)flags00) & 131072 ^ (int)flags00;
        }

        [return: MarshalAs(UnmanagedType.U1)]
        public virtual unsafe bool GetShowCenterbox()
        {
            THERMAL_IMAGE_INFO_DATA_V1_0* dataPtrV10 = this.GetDataPtr_V1_0();
            if (dataPtrV10 == null)
                return false;
            // Reading this flag can write to the block: when bit 18 is clear but bit 0 of the V1_1
            // centre-box flags is set, the setting moves into flags00 bit 18 and bit 0 is cleared
            // (mask 4294967294 keeps all other bits), so later reads find it in flags00.
            uint flags00 = (uint)dataPtrV10->flags00;
            if (0U == (flags00 & 262144U))
            {
                uint centerBoxFlags = this.GetCenterBoxFlags();
                if (0U != (centerBoxFlags & 1U))
                {
                    this.SetShowCenterbox(true);
                    _ = this.SetCenterBoxFlags(centerBoxFlags & 4294967294U);
                    // The local copy is updated too, so this call already returns true after the
                    // move.
                    flags00 |= 262144U;
                }
            }
            return (flags00 >> 18 & 1U) != 0U;
        }

        public virtual unsafe void SetShowCenterbox([MarshalAs(UnmanagedType.U1)] bool showCB)
        {
            bool flag = true;
            THERMAL_IMAGE_INFO_DATA_V1_0* dataPtrV10 = this.GetDataPtr_V1_0();
            if (dataPtrV10 == null)
                return;
            uint flags00 = (uint)dataPtrV10->flags00;
            int bitValue = showCB == flag ? 1 : 0;
            // Merges only bit 18 (mask 262144).
            dataPtrV10->flags00 = (bitValue << 18 ^ (int)flags00) & 262144 ^ (int)flags00;
        }

        public virtual unsafe int GetHotpointPixelIndex()
        {
            THERMAL_IMAGE_INFO_DATA_V1_0* dataPtrV10 = this.GetDataPtr_V1_0();
            // pixelIndex03; -1 without a V1_0 view.
            return dataPtrV10 != null ? dataPtrV10->pixelIndex03 : -1;
        }

        [return: MarshalAs(UnmanagedType.U1)]
        public virtual unsafe bool GetShowHotpoint()
        {
            THERMAL_IMAGE_INFO_DATA_V1_0* dataPtrV10 = this.GetDataPtr_V1_0();
            // Bit 16 of flags00; the setter below merges only that bit (mask 65536).
            return dataPtrV10 != null && (dataPtrV10->flags00 >> 16 & 1) != 0;
        }

        public virtual unsafe void SetShowHotpoint([MarshalAs(UnmanagedType.U1)] bool showHot)
        {
            bool flag = true;
            THERMAL_IMAGE_INFO_DATA_V1_0* dataPtrV10 = this.GetDataPtr_V1_0();
            if (dataPtrV10 == null)
                return;
            uint flags00 = (uint)dataPtrV10->flags00;
            int bitValue = showHot == flag ? 1 : 0;
            dataPtrV10->flags00 = (bitValue << 16 ^ (int)flags00) & 65536 ^ (int)flags00;
        }

        public virtual unsafe int GetColdpointPixelIndex()
        {
            THERMAL_IMAGE_INFO_DATA_V1_0* dataPtrV10 = this.GetDataPtr_V1_0();
            // pixelIndex04; -1 without a V1_0 view.
            return dataPtrV10 != null ? dataPtrV10->pixelIndex04 : -1;
        }

        [return: MarshalAs(UnmanagedType.U1)]
        public virtual unsafe bool GetShowColdpoint()
        {
            THERMAL_IMAGE_INFO_DATA_V1_0* dataPtrV10 = this.GetDataPtr_V1_0();
            // Bit 15 of flags00; the setter below merges only that bit (mask 32768).
            return dataPtrV10 != null && (dataPtrV10->flags00 >> 15 & 1) != 0;
        }

        public virtual unsafe void SetShowColdpoint([MarshalAs(UnmanagedType.U1)] bool showCold)
        {
            bool flag = true;
            THERMAL_IMAGE_INFO_DATA_V1_0* dataPtrV10 = this.GetDataPtr_V1_0();
            if (dataPtrV10 == null)
                return;
            uint flags00 = (uint)dataPtrV10->flags00;
            int bitValue = showCold == flag ? 1 : 0;
            dataPtrV10->flags00 = (bitValue << 15 ^ (int)flags00) & 32768 ^ (int)flags00;
        }

        [return: MarshalAs(UnmanagedType.U1)]
        public virtual bool IsPIPModeSupported()
        {
            // Needs a visible-light image and an add-on lens type other than
            // PipBlockingAddOnIRLensType; the blending and alarm checks below use the identical
            // test.
            return this.HasAssociatedControlImage() && this.GetAddOnIRLensType() != PipBlockingAddOnIRLensType;
        }

        [return: MarshalAs(UnmanagedType.U1)]
        public virtual bool IsPIPModeRequired()
        {
            // Fixed answers; this class never requires either mode.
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
            return this.HasAssociatedControlImage() && this.GetAddOnIRLensType() != PipBlockingAddOnIRLensType;
        }

        [return: MarshalAs(UnmanagedType.U1)]
        public virtual bool IsTempAlarmsSupported()
        {
            return this.HasAssociatedControlImage() && this.GetAddOnIRLensType() != PipBlockingAddOnIRLensType;
        }

        // The centre point's sensor coordinates: its pixel index over the width of the given sensor
        // size, or of the IR data when none is given.
        public virtual unsafe System.Drawing.Point GetCenterpoint(System.Drawing.Size* irSensorSize)
        {
            // A null size falls back to the IR data width, 320 unless overridden.
            int width = irSensorSize != null ? irSensorSize->Width : GetIRDataWidth();
            uint idx = GetFirstCenterPointPixelIndex();
            // Example: width 320 and index 1000 give (1000 % 320, 1000 / 320) = (40, 3); a width
            // of 0 or less yields Point.Empty instead of dividing by zero.
            return width > 0 ? new System.Drawing.Point((int)(idx % (uint)width), (int)(idx / (uint)width)) : System.Drawing.Point.Empty;
        }

        public virtual ushort GetIRDataWidth()
        {
            // Fixed 320×240 IR size; these values also drive the centre-box fallbacks when no V1_1
            // view exists.
            return 320;
        }

        public virtual ushort GetIRDataHeight()
        {
            return 240;
        }

        public virtual unsafe ushort GetVLDataWidth()
        {
            THERMAL_IMAGE_INFO_DATA_V1_0* dataPtrV10 = this.GetDataPtr_V1_0();
            return dataPtrV10 != null ? (ushort)dataPtrV10->vldataWidth : (ushort)0;
        }

        public virtual unsafe ushort GetVLDataHeight()
        {
            THERMAL_IMAGE_INFO_DATA_V1_0* dataPtrV10 = this.GetDataPtr_V1_0();
            return dataPtrV10 != null ? (ushort)dataPtrV10->vldataHeight : (ushort)0;
        }

        public virtual unsafe long GetImageTimestampInWindowsFormat()
        {
            THERMAL_IMAGE_INFO_DATA_V1_0* dataPtrV10 = this.GetDataPtr_V1_0();
            if (dataPtrV10 != null)
            {
                long storedTimestamp;
                // A negative stored timestamp is reported as -1 even when the data is present, the
                // same as when it is absent.
                if ((storedTimestamp = dataPtrV10->timestamp00) >= 0L)
                {
                    var result = Timestamp.GregorianContSince1601JanuaryToWindows_t(storedTimestamp);
                    GC.KeepAlive(this);
                    return result;
                }
            }
            return -1L;
        }

        public virtual unsafe IRLENS_TYPE GetIRLensType()
        {
            THERMAL_IMAGE_INFO_DATA_V1_0* dataPtrV10 = this.GetDataPtr_V1_0();
            return dataPtrV10 != null ? (IRLENS_TYPE)dataPtrV10->irLensTypeIndicator : InvalidIRLensType;
        }

        public virtual unsafe ADDON_IRLENS_TYPE GetAddOnIRLensType()
        {
            THERMAL_IMAGE_INFO_DATA_V1_0* dataPtrV10 = this.GetDataPtr_V1_0();
            // Without a V1_0 view this is the enum's zero value.
            return dataPtrV10 != null ? (ADDON_IRLENS_TYPE)dataPtrV10->addOnIRLensType : default(ADDON_IRLENS_TYPE);
        }

        public virtual unsafe int GetLanguageCode()
        {
            THERMAL_IMAGE_INFO_DATA_V1_0* dataPtrV10 = this.GetDataPtr_V1_0();
            int flagWord = dataPtrV10 != null ? dataPtrV10->flags00 : 0;
            // Bits 8–13 give a code from 0 to 63; without a V1_0 view it is 0.
            return flagWord >> 8 & 63;
        }

        public virtual unsafe float GetTransmissionCorrectionCoefficient()
        {
            THERMAL_IMAGE_INFO_DATA_V1_0* dataPtrV10 = this.GetDataPtr_V1_0();
            // NaN marks missing data here, unlike the 0 used by the emissivity and background
            // getters.
            return dataPtrV10 != null ? dataPtrV10->transmissionCoeff : float.NaN;
        }

        public virtual unsafe int SetTransmissionCorrectionCoefficient(float transmissionCoeff)
        {
            THERMAL_IMAGE_INFO_DATA_V1_0* dataPtrV10 = this.GetDataPtr_V1_0();
            if (dataPtrV10 == null)
                return 5023;
            // Stored without any range check.
            dataPtrV10->transmissionCoeff = transmissionCoeff;
            return 0;
        }

        [return: MarshalAs(UnmanagedType.U1)]
        public virtual unsafe bool GetPIPMode()
        {
            THERMAL_IMAGE_INFO_DATA_V1_0* dataPtrV10 = this.GetDataPtr_V1_0();
            // False whenever PIP is unsupported, even if bit 14 is set; GetPIPModeFlag reads the
            // raw bit.
            return dataPtrV10 != null && this.IsPIPModeSupported() && ((dataPtrV10->flags00 >> 14 & 1) != 0);
        }

        public virtual unsafe int SetPIPMode([MarshalAs(UnmanagedType.U1)] bool pipMode)
        {
            bool flag = true;
            THERMAL_IMAGE_INFO_DATA_V1_0* dataPtrV10 = this.GetDataPtr_V1_0();
            if (dataPtrV10 == null)
                return 5023;
            // Turning PIP off when unsupported, or asking for the current state, succeeds without
            // writing; turning it on when unsupported returns 50. Only a real change on a
            // supported image reaches the merge on bit 14 (mask 16384).
            bool x = !this.IsPIPModeSupported();
            if (x && !pipMode || this.GetPIPMode() == pipMode)
                return 0;
            if (x)
                return 50;
            uint flags00 = (uint)dataPtrV10->flags00;
            int bitValue = pipMode == flag ? 1 : 0;
            dataPtrV10->flags00 = (bitValue << 14 ^ (int)flags00) & 16384 ^ (int)flags00;
            return 0;
        }

        [return: MarshalAs(UnmanagedType.U1)]
        public virtual unsafe bool GetPIPModeFlag()
        {
            THERMAL_IMAGE_INFO_DATA_V1_0* dataPtrV10 = this.GetDataPtr_V1_0();
            return dataPtrV10 != null && (dataPtrV10->flags00 >> 14 & 1) != 0;
        }

        public virtual unsafe byte GetAlphaLevel()
        {
            THERMAL_IMAGE_INFO_DATA_V1_0* dataPtrV10 = this.GetDataPtr_V1_0();
            // The alpha level is the low byte of flags00; 255 when there is no V1_0 view or
            // blending is unsupported.
            return dataPtrV10 != null && this.IsBlendingLevelAdjustmentSupported() ? (byte)dataPtrV10->flags00 : byte.MaxValue;
        }

        public virtual unsafe byte SetAlphaLevel(byte alphaLevel)
        {
            THERMAL_IMAGE_INFO_DATA_V1_0* dataPtrV10 = this.GetDataPtr_V1_0();
            if (dataPtrV10 == null || !this.IsBlendingLevelAdjustmentSupported())
                return byte.MaxValue;
            // Replaces only bits 0–7; the caller gets the stored value back, or 255 when nothing
            // was written.
            dataPtrV10->flags00 = (dataPtrV10->flags00 & ~(int)byte.MaxValue) | alphaLevel;
            return alphaLevel;
        }

        public virtual string GetIRLensDescription()
        {
            // Description and serial number fields sit 64 bytes apart, for the primary lens at 100
            // and 164 and for the add-on lens at 228 and 292.
            return this.ExtractIRLensString(100, 228);
        }

        public virtual string GetIRLensSerialNumber()
        {
            return this.ExtractIRLensString(164, 292);
        }

        public virtual int PopulatePropertiesTo(
          IS2Loader loader,
          IIRImageInfo imageInfo,
          ICameraAvailableIRData cameraAvailablePData,
          IGladiatorCenterbox centerboxData,
          [MarshalAs(UnmanagedType.U1)] bool initialPropertiesMigration)
        {
            // This instance is the source and imageInfo the target; PopulatePropertiesFrom below
            // passes them the other way round.
            return ImageInfoV1Helpers.PopulatePropertiesTo(loader, (IIRImageInfoV1)this, imageInfo, cameraAvailablePData, centerboxData, initialPropertiesMigration);
        }

        public virtual int PopulatePropertiesFrom(
          IS2Loader loader,
          IIRImageInfo imageInfo,
          ICameraAvailableIRData cameraAvailablePData,
          IGladiatorCenterbox centerboxData)
        {
            return ImageInfoV1Helpers.PopulatePropertiesFrom(loader, imageInfo, (IIRImageInfoV1)this, cameraAvailablePData, centerboxData);
        }

        public virtual unsafe uint GetMinimumCenterBoxWidth()
        {
            // Same size test as GetDataPtr_V1_1; without V1_1 data the minimum and maximum sizes
            // both fall back to half the IR size, 160×120 by default.
            THERMAL_IMAGE_INFO_DATA_V1_1* v11 = this.GetIS2DataEmbeddedSize() == 376U ? (THERMAL_IMAGE_INFO_DATA_V1_1*)this.GetIS2DataPtr() : (THERMAL_IMAGE_INFO_DATA_V1_1*)null;
            return v11 == null ? (uint)this.GetIRDataWidth() >> 1 : v11->minimumCenterboxWidth;
        }

        public virtual unsafe uint GetMinimumCenterBoxHeight()
        {
            THERMAL_IMAGE_INFO_DATA_V1_1* v11 = this.GetIS2DataEmbeddedSize() == 376U ? (THERMAL_IMAGE_INFO_DATA_V1_1*)this.GetIS2DataPtr() : (THERMAL_IMAGE_INFO_DATA_V1_1*)null;
            // Only the low 16 bits of the stored height are used.
            return v11 == null ? (uint)this.GetIRDataHeight() >> 1 : (uint)v11->minimumCenterboxHeight & 65535U;
        }

        public virtual unsafe uint GetMaximumCenterBoxWidth()
        {
            THERMAL_IMAGE_INFO_DATA_V1_1* v11 = this.GetIS2DataEmbeddedSize() == 376U ? (THERMAL_IMAGE_INFO_DATA_V1_1*)this.GetIS2DataPtr() : (THERMAL_IMAGE_INFO_DATA_V1_1*)null;
            return v11 == null ? (uint)this.GetIRDataWidth() >> 1 : v11->maximumCenterboxWidth;
        }

        public virtual unsafe uint GetMaximumCenterBoxHeight()
        {
            THERMAL_IMAGE_INFO_DATA_V1_1* v11 = this.GetIS2DataEmbeddedSize() == 376U ? (THERMAL_IMAGE_INFO_DATA_V1_1*)this.GetIS2DataPtr() : (THERMAL_IMAGE_INFO_DATA_V1_1*)null;
            return v11 == null ? (uint)this.GetIRDataHeight() >> 1 : (uint)v11->maximumCenterboxHeight & 65535U;
        }

        public virtual unsafe uint GetCenterBoxFlags()
        {
            THERMAL_IMAGE_INFO_DATA_V1_1* v11 = this.GetIS2DataEmbeddedSize() == 376U ? (THERMAL_IMAGE_INFO_DATA_V1_1*)this.GetIS2DataPtr() : (THERMAL_IMAGE_INFO_DATA_V1_1*)null;
            // Only the low byte of the stored flags is reported; 0 without V1_1 data.
            return v11 == null ? 0U : (uint)((uint)v11->centerboxFlags & (uint)byte.MaxValue);
        }

        public virtual unsafe uint SetCenterBoxFlags(uint value)
        {
            THERMAL_IMAGE_INFO_DATA_V1_1* v11 = this.GetIS2DataEmbeddedSize() == 376U ? (THERMAL_IMAGE_INFO_DATA_V1_1*)this.GetIS2DataPtr() : (THERMAL_IMAGE_INFO_DATA_V1_1*)null;
            // Without V1_1 data nothing is written and 0 is returned in place of the value.
            if (v11 == null)
                return 0;
            v11->centerboxFlags = (int)value;
            return value;
        }

        public virtual unsafe System.Drawing.Rectangle GetCenterBoxRectangle()
        {
            THERMAL_IMAGE_INFO_DATA_V1_1* v11 = this.GetIS2DataEmbeddedSize() != 376U ? (THERMAL_IMAGE_INFO_DATA_V1_1*)null : (THERMAL_IMAGE_INFO_DATA_V1_1*)this.GetIS2DataPtr();
            System.Drawing.Rectangle rectangle = new System.Drawing.Rectangle();
            int topLeft;
            int bottomRight;
            if (v11 == null)
            {
                // Fallback box centred in the IR image: for 320×240 it starts at (80, 60) with
                // size 160×120.
                rectangle = new System.Drawing.Rectangle((int)this.GetIRDataWidth() >> 2, (int)this.GetIRDataHeight() >> 2, (int)this.GetIRDataWidth() >> 1, (int)this.GetIRDataHeight() >> 1);
            }
            else
            {
                bottomRight = v11->centerboxBottomRight;
                topLeft = v11->centerboxTopLeft;
                // Each corner packs x in the high 16 bits and y in the low 16, and the
                // bottom-right corner is inclusive, hence the +1. Example: top-left (10 << 16) |
                // 20 and bottom-right (49 << 16) | 59 give x 10, y 20, width 40, height 40.
                rectangle = System.Drawing.Rectangle.FromLTRB((int)((uint)topLeft >> 16), topLeft & (int)ushort.MaxValue, (int)((uint)bottomRight >> 16) + 1, (bottomRight & (int)ushort.MaxValue) + 1);
            }
            return rectangle;
        }

        [return: MarshalAs(UnmanagedType.U1)]
        public virtual unsafe bool GetCenterBoxTemperatureIsValid()
        {
            THERMAL_IMAGE_INFO_DATA_V1_0* dataPtrV10 = this.GetDataPtr_V1_0();
            // Bit 23 of flags00; the setter below merges only that bit (mask 8388608).
            return dataPtrV10 != null && (dataPtrV10->flags00 >> 23 & 1) != 0;
        }

        public virtual unsafe void SetCenterBoxTemperatureIsValid([MarshalAs(UnmanagedType.U1)] bool flag)
        {
            bool flag1 = true;
            THERMAL_IMAGE_INFO_DATA_V1_0* dataPtrV10 = this.GetDataPtr_V1_0();
            if (dataPtrV10 == null)
                return;
            uint flags00 = (uint)dataPtrV10->flags00;
            int bitValue = flag == flag1 ? 1 : 0;
            dataPtrV10->flags00 = (bitValue << 23 ^ (int)flags00) & 8388608 ^ (int)flags00;
        }

        public virtual unsafe float GetCenterBoxAverageTemperature()
        {
            THERMAL_IMAGE_INFO_DATA_V1_0* dataPtrV10 = this.GetDataPtr_V1_0();
            // -273.15 °C, absolute zero, stands for missing data; the setter silently does nothing
            // in that case.
            return dataPtrV10 != null ? dataPtrV10->centerboxAverageTemp : -273.15f;
        }

        public virtual unsafe void SetCenterBoxAverageTemperature(float value)
        {
            THERMAL_IMAGE_INFO_DATA_V1_0* dataPtrV10 = this.GetDataPtr_V1_0();
            if (dataPtrV10 == null)
                return;
            dataPtrV10->centerboxAverageTemp = value;
        }

        public virtual uint GetUserDefinedMarkersCount()
        {
            // No user-defined markers exist here, so the info lookup returns false for every index
            // and leaves all ref arguments untouched.
            return 0;
        }

        [return: MarshalAs(UnmanagedType.U1)]
        public virtual bool GetUserDefinedMarkerInfo(
          uint markerIndex,
          ref string markerName,
          ref uint markerEnabledFlag,
          ref uint markerType,
          ref int markerPixelIndexUL,
          ref int markerPixelIndexLR,
          ref float markerEmissivity,
          ref float markerBackgroundTemp,
          ref float markerTransmission)
        {
            return false;
        }

        public virtual InterpolationScheme GetInterpolationScheme()
        {
            // Linear interpolation is reported regardless of the stored data.
            return InterpolationScheme.INTERP_LINEAR;
        }

        /// <summary>
        /// Releases resources used by this instance.
        /// </summary>
        [HandleProcessCorruptedStateExceptions]
        protected override void Dispose([MarshalAs(UnmanagedType.U1)] bool disposing)
        {
            // Both branches pass the disposing value on to the base; the finally block runs the
            // base call even if the empty try block is later filled and throws.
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
                base.Dispose(false);
        }
    }
}
