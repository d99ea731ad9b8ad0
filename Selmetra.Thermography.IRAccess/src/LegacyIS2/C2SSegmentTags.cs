/*
 * Lays out pixel, audio-header, palette and calibration records field for field so they can be
 * marshalled to and from raw memory. Sequential layout keeps the declaration order and Pack = 1
 * removes all padding, so each field's offset is the sum of the sizes of the fields before it.
 * Fixed-length arrays are embedded inline through ByValArray, and several records nest other
 * records. Most records open with version and structSize words. The three palette versions share
 * one field prefix, and each later version appends its new fields at the end.
 */
using System.Runtime.InteropServices;

namespace Selmetra.Thermography.IRAccess.LegacyIS2
{
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    [System.Serializable()]
    public struct P_DATA_V2
    {
        public uint version;
        public uint structSize;

        public uint dataIsInBigEndianFormat;
        public uint irDataWidth;
        public uint irDataHeight;
        /// <summary>
        /// This is the last of six 4-byte header fields, which together take 24 bytes. The pixel
        /// block that follows is always 320 * 240 = 76800 Int16 values (153600 bytes) inline,
        /// whatever irDataWidth and irDataHeight hold, so the marshalled record is 153624 bytes.
        /// </summary>
        public int irDataFormat;

        // This arraqy is dynamnically allocated by CSegment, but still allocated separately from the C# struct
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 320 * 240, ArraySubType = UnmanagedType.I2)]
        public short[] pixels;
    };

    /// <summary>
    /// Holds only fixed-size fields, so its packed size is the 12 bytes of the three leading uints,
    /// plus the nested capability record, plus 4 bytes for numAudioSamples.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    [System.Serializable()]
    internal struct AUDIO_DATA_HEADER_V1
    {
        public uint versionStr;
        public uint version;
        public uint structSize;
        public AUDIO_CAPABILITY_DATA_V1 audioCapabilityData;
        public uint numAudioSamples;
        // We don't put in the corresponding source segment data here, as our divider between the AUDIO_DATA and AUDIO_DATA_SRC is a
        // void* pointer, which we do not want to consider as data as such for now.  If we did, we'd have to deallocate the pointer first
        // when we are done with it.
    };
    
    /// <summary>
    /// Matches IR_PALETTE_DATA_V2 in type and order up to isothermRangeMaxTempC, so every shared
    /// field sits at the same offset. The six 2-byte fields and two uints that follow add 6 × 2 + 2
    /// × 4 = 20 bytes, with no alignment gaps under Pack = 1.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    [System.Serializable()]
    public struct IR_PALETTE_DATA_V3
    {
      // INPUT: read only
      public uint version;
      public uint structSize;

      public uint paletteSize;

      public float minManualPaletteSpanTempC;
      public float minAutoPaletteSpanTempC;

      public int paletteScheme;
      public int paletteScaleMode;
      public int paletteSaturationColorsChoice;

      public float paletteRangeMinTempC;
      public float paletteRangeMaxTempC;

      // Saved with EMP87 if PALETTE_SATURATION_COLORS_CHOICE = PALETTE_SATURATION_SELECT_USER_SAVED
      public uint paletteMinSaturationColorRGB32;
      public uint paletteMaxSaturationColorRGB32;

      public uint ultraContrastMode;
      public uint ultraContrastModeFlags;

      public TEMP_ALARM_FLAGS_V2 tempAlarmFlags;
      public float tempAlarmRangeMinTempC;
      public float tempAlarmRangeMaxTempC;
      public uint lowTempAlarmColorRGB32;
      public uint highTempAlarmColorRGB32;

      public uint isothermEnabled;
      public int isothermColorChoice;
      public uint isothermColorRGB;
      public float isothermRangeMinTempC;
      public float isothermRangeMaxTempC;

      public ushort ultraContrastLogLinMixTempMaxMin;
      public ushort ultraContrastLogLinMix;
      public short ultraContrastParamA;
      public short ultraContrastParamB;
      public short ultraContrastSpare1;
      public short ultraContrastSpare2;

      // Both for richardson
      public uint irDisplayRampThreshold;
      public uint irDisplayRampShift;
   }

    /// <summary>
    /// Has the same field types in the same order as IR_PALETTE_DATA_V1 through the alarm colours,
    /// then five 4-byte isotherm fields. That makes it 20 bytes longer than V1 and 20 bytes shorter
    /// than V3.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    [System.Serializable()]
    public struct IR_PALETTE_DATA_V2
    {
        // INPUT: read only
        public uint version;
        public uint structSize;

        public uint paletteSize;

        public float minManualPaletteSpanTempC;
        public float minAutoPaletteSpanTempC;

        public int paletteScheme;
        public int paletteScaleMode;
        public int paletteSaturationColorsChoice;

        public float paletteRangeMinTempC;
        public float paletteRangeMaxTempC;

        // Saved with EMP87 if PALETTE_SATURATION_COLORS_CHOICE = PALETTE_SATURATION_SELECT_USER_SAVED
        public uint paletteMinSaturationColorRGB32;
        public uint paletteMaxSaturationColorRGB32;

        public uint ultraContrastMode;
        public uint ultraContrastModeFlags;

        public TEMP_ALARM_FLAGS_V2 tempAlarmFlags;
        public float tempAlarmRangeMinTempC;
        public float tempAlarmRangeMaxTempC;
        public uint lowTempAlarmColorRGB32;
        public uint highTempAlarmColorRGB32;

        public uint isothermEnabled;
        public int isothermColorChoice;
        public uint isothermColorRGB;
        public float isothermRangeMinTempC;
        public float isothermRangeMaxTempC;
    }

    /// <summary>
    /// The saturation and alarm colour fields carry different names than in V2 but have the same
    /// types and offsets, so this shared prefix reads identically through either struct.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    [System.Serializable()]
    public struct IR_PALETTE_DATA_V1
    {
        // INPUT: read only
        public uint version;
        public uint structSize;

        public uint paletteSize;
        public float minManualPaletteSpanTempC;
        public float minAutoPaletteSpanTempC;

        public int paletteScheme;
        public int paletteScaleMode;
        public int paletteSaturationColorsChoice;

        public float paletteRangeMinTempC;
        public float paletteRangeMaxTempC;

        // Saved with EMP87 if PALETTE_SATURATION_COLORS_CHOICE = PALETTE_SATURATION_SELECT_USER_SAVED
        public uint customPaletteMinSaturationColorRGB32;
        public uint customPaletteMaxSaturationColorRGB32;

        public uint ultraContrastMode;
        public uint ultraContrastModeFlags;

        public TEMP_ALARM_FLAGS_V2 tempAlarmFlags;
        public float tempAlarmRangeMinTempC;
        public float tempAlarmRangeMaxTempC;
        public uint tempAlarmRangeMinColorRGB32;
        public uint tempAlarmRangeMaxColorRGB32;
    }

    /// <summary>
    /// Eleven 4-byte scalars (ten unsigned or float, one int) take the first 44 bytes. Then come
    /// 256 inline curve-segment records and 5 + 4 floats (36 bytes) of coefficients.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    [System.Serializable()]
    public struct NEMESIS_P2T_4TH_ORDER_POLYNOMIAL_CURVE_DESCRIPTOR_V1
    {
        public uint curveStructSizeWithoutHeader;
        public uint curveStructVersion;
        public uint curveSegmentsArrayLength;

        public float tempScaleCoefficient;

        public uint eachCurveSegmentSpanScaledTempK;
        public uint firstValidCurveSegmentIdx;
        public uint lastValidCurveSegmentIdx;
        public uint numValidCurveSegments;

        public uint minValidP;
        public uint maxValidP;
        public int scaledTempKForTheMaxValidP;

        /// <summary>
        /// The attribute fixes the marshalled length at 8 * 32 = 256 elements, independent of the
        /// value stored in curveSegmentsArrayLength.
        /// </summary>
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 8 * 32)]
        public NEMESIS_P2T_CURVE_SEGMENT_V1[] curveSegments;

        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 5)]
        public float[] NCoeffs;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 4)]
        public float[] DCoeffs;
    }

    /// <summary>
    /// After three uints (12 bytes) and the overall calibration record come fixed-count inline
    /// tables: 3 range records, 50 TempTab entries and 10 FilterTab entries, always marshalled in
    /// full.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    [System.Serializable()]
    public struct ROMULUS_CALIBRATION_DATA_V3
    {
        public uint version;
        public uint structSize;
        public uint activeRange;
        public THERMAL_IMAGER_OVERALL_CAL_INFO_DATA_V3 overallCalData;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 3)]
        public ROMULUS_CALIBRATION_RANGE_DATA_V3[] range;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 50)]
        public TempTab[] TempTab;

        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 10)]
        public FilterTab[] FilterTab;
    }

    /// <summary>
    /// The nested UInverseCurve is preceded by 48 bytes: the classifier and two range limits (12
    /// bytes), then 5 NCoeffs and 4 DCoeffs floats (36 bytes).
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    [System.Serializable()]
    public struct NEMESIS_CALIBRATION_RANGE_DATA_V1
    {
        public int calRangeClassifier;
        public float calRangeMinTempC;
        public float calRangeMaxTempC;

        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 5)]
        public float[] NCoeffs;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 4)]
        public float[] DCoeffs;

        public UINVERSE_CURVE_V1 UInverseCurve;
    }
}
