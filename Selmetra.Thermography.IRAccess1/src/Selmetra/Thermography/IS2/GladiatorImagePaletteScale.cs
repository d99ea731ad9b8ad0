using System;
using System.Runtime.InteropServices;
using ClrMarshal;
using Selmetra.Thermography.IRData;
using Selmetra.Thermography.LibSupport1;

namespace Selmetra.Thermography.IS2
{
    // The Gladiator palette scale, a segment of its own (ST_GLADIATOR_IMAGE_PALETTE_SCALE) and
    // nested in the FlexCam/Gladiator image info. Layout, always big-endian (as 011's LegacyIS2
    // ImagePaletteScale_General reads it): a display flag byte, the range minimum and maximum as
    // floats (Celsius), the palette scheme and the scale mode as UInt16 each, then optionally a
    // saturation choice byte and the low and high saturation colours as UInt32 (0x00BBGGRR).
    // Data without the saturation block gets the standard choice. The minimum palette spans and
    // the palette size are not stored; the standard values are reported.
    internal class GladiatorImagePaletteScale : DataSegment, IIRPaletteData, IPaletteDataContainer
    {
        private const int BaseSize = 13;
        private const int SaturationBlockSize = 9;

        protected bool m_displayed;
        protected float m_minimum;
        protected float m_maximum;
        protected int m_paletteScheme;
        protected PaletteScaleMode m_mode;
        protected int m_saturationColorChoice = (int)PaletteSaturationColorChoice.SATURCOLORS_STD;
        protected uint m_customMinSaturationColor;
        protected uint m_customMaxSaturationColor;
        protected bool m_ultraContrastMode;

        public GladiatorImagePaletteScale(DemandLoad_Interface loader) : base(loader)
        {
        }

        protected override DataSerializer GetImageTypeSpecificSerializer()
        {
            return DataSerializer.bigEndianDataSerializer;
        }

        [return: MarshalAs(UnmanagedType.U1)]
        public override bool IsInitialized()
        {
            return true;
        }

        public override SegmentType GetSegmentType()
        {
            return SegmentType.ST_GLADIATOR_IMAGE_PALETTE_SCALE;
        }

        protected internal override int GetSegmentSize(int fileOffset)
        {
            return BaseSize + SaturationBlockSize;
        }

        public override unsafe int LoadFromTopLevelData(MemoryBlockHandle data, [MarshalAs(UnmanagedType.U1)] bool reload, ref int err)
        {
            return LoadFromNestedData(data.op_MemberSelection().GetMemoryPtrDirect(), (int)data.op_MemberSelection().GetNumAllocatedBytes(), ref err);
        }

        // Returns the bytes used, or -1 with err 13 for data shorter than the base layout.
        public override unsafe int LoadFromNestedData(void* dataBuffer, int bufferSizeBytes, ref int err)
        {
            if (null == dataBuffer || bufferSizeBytes < BaseSize)
            {
                err = 13;
                return -1;
            }
            byte* b = (byte*)dataBuffer;
            DataSerializer ds = GetImageTypeSpecificSerializer();
            m_displayed = 0 != b[0];
            m_minimum = ds.FloatFromBuffer(b, 1);
            m_maximum = ds.FloatFromBuffer(b, 5);
            m_paletteScheme = ds.U16FromBuffer(b, 9);
            m_mode = (PaletteScaleMode)ds.U16FromBuffer(b, 11);
            int used = BaseSize;
            if (bufferSizeBytes >= BaseSize + SaturationBlockSize)
            {
                m_saturationColorChoice = b[13];
                m_customMinSaturationColor = ds.U32FromBuffer(b, 14);
                m_customMaxSaturationColor = ds.U32FromBuffer(b, 18);
                used += SaturationBlockSize;
            }
            err = 0;
            return used;
        }

        public override unsafe MemoryBlock GetSerializedSegmentData(int fileOffset, ref int err)
        {
            using (MemoryBlockHandle packet = new MemoryBlockHandle(AllocateMemForSerialization(fileOffset, ref err)))
            {
                if (err != 0 || null == packet.GetBlock())
                {
                    return null;
                }
                byte* b = (byte*)packet.op_MemberSelection().GetMemoryPtrDirect();
                DataSerializer ds = GetImageTypeSpecificSerializer();
                b[0] = (byte)(m_displayed ? 1 : 0);
                ds.FloatToBuffer(b, 1, m_minimum);
                ds.FloatToBuffer(b, 5, m_maximum);
                ds.U16ToBuffer(b, 9, (ushort)m_paletteScheme);
                ds.U16ToBuffer(b, 11, (ushort)m_mode);
                b[13] = (byte)m_saturationColorChoice;
                ds.U32ToBuffer(b, 14, m_customMinSaturationColor);
                ds.U32ToBuffer(b, 18, m_customMaxSaturationColor);
                return packet.release();
            }
        }

        #region IIRPaletteData

        public virtual uint ReadPaletteSizeField() { return (uint)Selmetra.Thermography.IRImage.IRPaletteDef.STD_PALETTE_ENTRIES_COUNT; }
        public virtual float ReadMinPaletteSpanCForManualScaleMode() { return 0.1f; }
        public virtual float ReadMinPaletteSpanCForAutoScaleMode() { return 0.1f; }
        [return: MarshalAs(UnmanagedType.U1)]
        public virtual bool ReadAutoScaleModeField() { return PaletteScaleMode.PALETTE_SCALE_MODE_AUTO == m_mode; }
        public virtual void WriteAutoScaleModeField([MarshalAs(UnmanagedType.U1)] bool autoScaleMode)
        {
            m_mode = autoScaleMode ? PaletteScaleMode.PALETTE_SCALE_MODE_AUTO : PaletteScaleMode.PALETTE_SCALE_MODE_MANUAL;
        }
        public virtual int ReadPaletteSchemeField() { return m_paletteScheme; }
        public virtual void WritePaletteSchemeField(int palScheme) { m_paletteScheme = palScheme; }
        public virtual float ReadPaletteRangeMinTempCField() { return m_minimum; }
        public virtual void WritePaletteRangeMinTempCField(float rangeMinTempC) { m_minimum = rangeMinTempC; }
        public virtual float ReadPaletteRangeMaxTempCField() { return m_maximum; }
        public virtual void WritePaletteRangeMaxTempCField(float rangeMaxTempC) { m_maximum = rangeMaxTempC; }
        public virtual int ReadSaturationColorChoiceField() { return m_saturationColorChoice; }
        public virtual void WriteSaturationColorChoiceField(int saturationColorChoice) { m_saturationColorChoice = saturationColorChoice; }
        public virtual uint ReadCustomMinSaturationColorRGB32Field() { return m_customMinSaturationColor; }
        public virtual void WriteCustomMinSaturationColorRGB32Field(uint rgbColorValue) { m_customMinSaturationColor = rgbColorValue; }
        public virtual uint ReadCustomMaxSaturationColorRGB32Field() { return m_customMaxSaturationColor; }
        public virtual void WriteCustomMaxSaturationColorRGB32Field(uint rgbColorValue) { m_customMaxSaturationColor = rgbColorValue; }
        // Kept in memory only; the upgraded features segment stores it (IRImageGladiator).
        [return: MarshalAs(UnmanagedType.U1)]
        public virtual bool ReadUltraContrastModeField() { return m_ultraContrastMode; }
        public virtual void WriteUltraContrastModeField([MarshalAs(UnmanagedType.U1)] bool UltraContrastMode) { m_ultraContrastMode = UltraContrastMode; }
        [return: MarshalAs(UnmanagedType.U1)]
        public virtual bool ReadUltraContrastModeSupported() { return false; }
        public virtual IRomulusUltracontrastParameters GetUltracontrastParameters() { return null; }

        #endregion

        #region IPaletteDataContainer

        public virtual IIRPaletteData GetPaletteData() { return this; }
        public virtual ITempIsothermData GetIsothermData() { return null; }
        public virtual ITempAlarmData GetTempAlarmData() { return null; }

        #endregion
    }
}
