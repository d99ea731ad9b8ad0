/*
 * Collects enums, const holders and one iterator interface used across the IR access API. They
 * cover camera families, annotation kinds, blending limits, image-open flags, lens types, marker
 * types, object kinds and standard palettes. Four of the enums reserve -1 for an unrecognised,
 * unknown or invalid value.
 */
namespace Selmetra.Thermography.IRAccess
{
    /// <summary>
    /// Every value is explicit, so the numbers stay fixed if members are reordered; 0 to 11 form
    /// one contiguous block.
    /// </summary>
    public enum IR_CAMERA_FAMILY
    {
        TI_UNRECOGNIZED = -1,

        FLEXCAM = 0,
        TI_GLADIATOR = 1,
        TI_NEMESIS = 2,
        TI_ROMULUS = 3,
        TI_PRITARA = 4,
        TI_GEMINI = 5,
        TI_PHANTOM = 6,
        TI_AURORA = 7,
        TI_COMBOTOOL = 8,
        TI_STREAMING = 9,
        TI_REX = 10,
        TI_MCLAREN = 11,

        // Camera models and hardware platforms that the IR library tells apart by serial number,
        // stream or model; they are no file family code, so they sit above the file codes.
        CAMERA_FAMILY_KESSEL = 100,
        CAMERA_FAMILY_KATANA = 101,
        CAMERA_FAMILY_YUKON = 102,
        IR_CAMERA_LEONARDO_FAMILY = 103,
        STX = 104,
        DPA = 105,
        IP7 = 106,
        PK410 = 107,
        PT1x = 108,
        PT = 109,
        IRCameraFamaily_InternalUse_PASS_THROUGH = 110,
        IR_CAMERA_FAMILY_VULCAN_HD = 111,
        IRC_UGC_1 = 112,
        IRC_UGC_2 = 113,
        IRC_UGC_3 = 114,
        TR32Family = 115,
        JupiterFamily = 116,
        IR_CAMERA_FAMILY_LUCAS_UX = 117,
        IR_CAMERA_FAMILY_V = 118,
        IR_CAMERA_FAMILY_VENUS_PLUS = 119,
        IR_CAMERA_FAMILY_VENUS_PLUS_2 = 120,
        IR_CAMERA_FAMILY_RAGEXB = 121,
        IR_CAMERA_FAMILY_OUTLAND_20931 = 122,
        VLSTREAM = 123,
        CAMERA_FAMILY_A_SERIES = 124,
        CAMERA_FAMILY_E_SERIES = 125,
        CAMERA_FAMILY_F_SERIES = 126,
        CAMERA_FAMILY_GFW_1DETECTOR = 127,
        CAMERA_FAMILY_GFW_2DETECTORS = 128,
        CAMERA_FAMILY_P_SERIES = 129,
        CAMERA_FAMILY_S_SERIES = 130,
        CAMERA_FAMILY_TOPAZ_SPLIT = 131,
        CAMERA_FAMILY_TP640x480_SERIES = 132,
        CAMERA_FAMILY_VL1280x1024_SERIES = 133,
        CAMERA_FAMILY_VL640x480_SERIES = 134,
        DIAMOND = 135,
        EXPORESOLUTIONSAFETY = 136,
        IR_CAMERA_FAMILY_E = 137,
        IR_CAMERA_FAMILY_E_OR_P_SERIES = 138,
        IR_CAMERA_FAMILY_NEMESIS_11UM = 139,
        IR_CAMERA_FAMILY_NEMESIS_B = 140,
        IR_CAMERA_FAMILY_NEMESIS_B_20HZ = 141,
        IR_CAMERA_FAMILY_NEMESIS_SC = 142,
        IR_CAMERA_FAMILY_P = 143,
        IR_CAMERA_FAMILY_T = 144,
        IR_CAMERA_FAMILY_TLT = 145,
        IR_CAMERA_FAMILY_TS = 146,
        NIGHTHAWK = 147,
        PerformIR = 148,
        PerformIR_NoCompress = 149,
        SCOPEPRO = 150,
        SD511 = 151,
        SelmetraBCamT300Series = 152,
        SelmetraTiS = 153,
        SymsIR = 154,
        T62x = 155,
        TiSeries = 156,
        UltraMax = 157,
        VIS2 = 158,
        FILTERLESS = 159,
        TIXXX01 = 160,
        IRT_AR_LASER = 161,
        IRT_FIXED = 162,
        SelmetraRSeries = 163,
        SelmetraTSeries = 164,
    }

    public enum IR_ANNOTATION_TYPE
    {
        SINGLE_VALUE = 0,
        MULTIPLE_VALUE = 1,
        USER_ENTERED = 2,
    }

    /// <summary>
    /// IR_CONSTANT and IR_IMAGE_OPEN_FLAGS are structs used here only to hold const ints. The full
    /// blending range is 0 to 255, so BLENDING_LEVEL_FULL_VL is 0 and BLENDING_LEVEL_FULL_IR is
    /// 255, while legacy cameras stop at 31.
    /// </summary>
    public struct IR_CONSTANT
    {
        public const int MIN_BLENDING_LEVEL = 0;
        public const int MAX_BLENDING_LEVEL = 255;
        public const int MAX_BLENDING_LEVEL_LEGACY_CAMERAS = 31;
        public const int BLENDING_LEVEL_FULL_IR = MAX_BLENDING_LEVEL;
        public const int BLENDING_LEVEL_FULL_VL = MIN_BLENDING_LEVEL;
    }

    /// <summary>
    /// Each flag is a distinct bit, so options combine by bitwise OR into one int:
    /// ALLOW_256_FUSION_LEVELS | ALLOW_INTERACTIVE_MODE is 1 | 8 = 9, and NONE sets no bit.
    /// </summary>
    public struct IR_IMAGE_OPEN_FLAGS
    {
        public const int NONE = 0;
        public const int ALLOW_256_FUSION_LEVELS = 1;
        public const int ALLOW_NON_IR_SENSOR_MARKER_COORDINATES = 2;
        public const int ALLOW_ISOTHERMS_TOGETHER_WITH_COLOR_ALARMS = 4;
        public const int ALLOW_INTERACTIVE_MODE = 8;
        public const int DISABLE_CACHING_SEMANTICS = 16;
    }

    public enum IR_LENS_TYPE
    {
        UNKNOWN = -1,

        FLEXCAM_10mm = 0,
        FLEXCAM_20mm = 1,
        FLEXCAM_54mm = 2,

        GLADIATOR_20mm = 3,
        STANDARD_IR_LENS = 4,
        TELEPHOTO_IR_LENS = 5,
        WIDE_ANGLE_IR_LENS = 6,
        ROMULUS_STANDARD_IRLENS = 7,
        PHANTOM_STANDARD_IR_LENS = 8,

        // Lenses told apart by model only, above the file codes
        IR_LENS_LENS_TYPE_24_DEGREE_T = 100,
        IR_LENS_LENS_TYPE_D45 = 101,
        LENS_TYPE_VS80 = 102,
    }

    /// <summary>
    /// Values 0 to 4 are the STD_ marker kinds and 5 to 10 the other kinds, with INVALID at -1.
    /// </summary>
    public enum IR_MARKER_TYPE
    {
        INVALID = -1,
        STD_CENTER_POINT = 0,
        STD_CENTER_BOX = 1,
        STD_HOTTEST_POINT = 2,
        STD_COLDEST_POINT = 3,

        STD_FULL_IR_SENSOR = 4,

        POINT = 5,
        RECTANGLE = 6,
        LINE = 7,
        ELLIPSE = 8,
        POLYGON = 9,
        TEXT = 10,
    }

    public enum IR_OBJECT_TYPE
    {
        UNKNOWN = -1,

        IR_IMAGE = 0,
        IR_IMAGE_MARKER = 1,
    }

    /// <summary>
    /// IR_PALETTE defines standard palette types.
    /// </summary>
    public enum IR_PALETTE : int
    {
        GRAYSCALE = 0,
        GRAYSCALE_INVERTED = 1,
        BLUE_RED = 2,
        HIGH_CONTRAST = 3,
        HOT_METAL = 4,
        IRONBOW = 5,
        AMBER = 6,
        AMBER_INVERTED = 7,
        RAINBOW = 8,
        RAINBOW900 = 9,
        GLOWBOW = 10,
        CUSTOM = 11,
        HIGH_CONTRAST_VT = 12,
        RAINBOW_VT = 13,
        IRONBOW_VT = 14,
        HOT_METAL_VT = 15,
        PALSCHEME_PHANTOM_BLRED = 16,
        PALSCHEME_PHANTOM_VBW = 17,
        PALSCHEME_PHANTOM_VIRON = 18,
        PALSCHEME_PHANTOM_VVARIO = 19,
        PALSCHEME_PHANTOM_RAINBOW = 20,
        PALSCHEME_PHANTOM_STUF10 = 21,
        PALSCHEME_PHANTOM_BKRED = 22,
        PALSCHEME_PHANTOM_FIRE = 23,
        PALSCHEME_PHANTOM_MENTHOL = 24,
        PALSCHEME_PHANTOM_SEPIA = 25,
        PALSCHEME_PHANTOM_SWVARIO = 26,
        PALSCHEME_MUSE_GRAYSCALE = 27,
        PALSCHEME_MUSE_HOTMETAL = 28,
        PALSCHEME_MUSE_IRONBOW = 29
    }

    /// <summary>
    /// GetFirstRasterLine and GetNextRasterLine each return an int array and report its sensor row
    /// through an out int. RasterLineCount and IRSensorAreaOverlap describe the raster as a whole.
    /// The interface has MoveNext and Reset but does not derive from IEnumerator, so foreach cannot
    /// iterate it.
    /// </summary>
    public interface IRasterizedIRMarkerIterator
    {
        bool MoveNext();
        void Reset();
        int[] GetFirstRasterLine(out int irSensorRow);
        int[] GetNextRasterLine(out int irSensorRow);
        System.Drawing.Rectangle IRSensorAreaOverlap { get; }
        int RasterLineCount { get; }
    }
}
