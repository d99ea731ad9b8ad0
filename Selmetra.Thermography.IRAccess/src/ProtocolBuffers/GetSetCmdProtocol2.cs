/*
 * Defines the protobuf-net enum contracts that the ProtocolBuffers message types use for palettes,
 * tri-state flags, alarm modes, temperature units, thumbnail and image data formats, calibration
 * methods and imager families. Each enum carries a ProtoContract name for its schema, and each
 * member carries a ProtoEnum name and value. The value is what is encoded on the wire, so it must
 * stay equal to the C# constant beside it. Both sides of a connection must agree on these numbers;
 * renumbering a member changes how existing data is read back.
 */
namespace Selmetra.Thermography.IRAccess.ProtocolBuffers {

    /// <summary>
    /// Members run 0 to 29 with no gaps, so any integer in that range casts to a defined member. A
    /// C# field of this type defaults to 0, which is PALSCHEME_GRAYSCALE.
    /// </summary>
    [global::ProtoBuf.ProtoContract(Name = @"PaletteSchemes")]
    public enum PaletteSchemes {

        [global::ProtoBuf.ProtoEnum(Name = @"PALSCHEME_GRAYSCALE", Value = 0)]
        PALSCHEME_GRAYSCALE = 0,

        [global::ProtoBuf.ProtoEnum(Name = @"PALSCHEME_GRAYSCALE_INVERTED", Value = 1)]
        PALSCHEME_GRAYSCALE_INVERTED = 1,

        [global::ProtoBuf.ProtoEnum(Name = @"PALSCHEME_BLUERED", Value = 2)]
        PALSCHEME_BLUERED = 2,

        [global::ProtoBuf.ProtoEnum(Name = @"PALSCHEME_HIGHCONTRAST", Value = 3)]
        PALSCHEME_HIGHCONTRAST = 3,

        [global::ProtoBuf.ProtoEnum(Name = @"PALSCHEME_HOTMETAL", Value = 4)]
        PALSCHEME_HOTMETAL = 4,

        [global::ProtoBuf.ProtoEnum(Name = @"PALSCHEME_IRONBOW", Value = 5)]
        PALSCHEME_IRONBOW = 5,

        [global::ProtoBuf.ProtoEnum(Name = @"PALSCHEME_AMBER", Value = 6)]
        PALSCHEME_AMBER = 6,

        [global::ProtoBuf.ProtoEnum(Name = @"PALSCHEME_AMBER_INVERTED", Value = 7)]
        PALSCHEME_AMBER_INVERTED = 7,

        [global::ProtoBuf.ProtoEnum(Name = @"PALSCHEME_RAINBOW", Value = 8)]
        PALSCHEME_RAINBOW = 8,

        [global::ProtoBuf.ProtoEnum(Name = @"PALSCHEME_RAINBOW900", Value = 9)]
        PALSCHEME_RAINBOW900 = 9,

        [global::ProtoBuf.ProtoEnum(Name = @"PALSCHEME_GLOWBOW", Value = 10)]
        PALSCHEME_GLOWBOW = 10,

        /// <summary>
        /// PALSCHEME_CUSTOM sits in the middle of the range, so members added after it (12 and up)
        /// rank higher numerically. Code must not treat "greater than CUSTOM" as meaning
        /// "user-defined".
        /// </summary>
        [global::ProtoBuf.ProtoEnum(Name = @"PALSCHEME_CUSTOM", Value = 11)]
        PALSCHEME_CUSTOM = 11,

        [global::ProtoBuf.ProtoEnum(Name = @"PALSCHEME_HIGH_CONTRAST_VT", Value = 12)]
        PALSCHEME_HIGH_CONTRAST_VT = 12,

        [global::ProtoBuf.ProtoEnum(Name = @"PALSCHEME_RAINBOW_VT", Value = 13)]
        PALSCHEME_RAINBOW_VT = 13,

        [global::ProtoBuf.ProtoEnum(Name = @"PALSCHEME_IRONBOW_VT", Value = 14)]
        PALSCHEME_IRONBOW_VT = 14,

        [global::ProtoBuf.ProtoEnum(Name = @"PALSCHEME_HOTMETAL_VT", Value = 15)]
        PALSCHEME_HOTMETAL_VT = 15,

        [global::ProtoBuf.ProtoEnum(Name = @"PALSCHEME_PHANTOM_BLRED", Value = 16)]
        PALSCHEME_PHANTOM_BLRED = 16,

        [global::ProtoBuf.ProtoEnum(Name = @"PALSCHEME_PHANTOM_VBW", Value = 17)]
        PALSCHEME_PHANTOM_VBW = 17,

        [global::ProtoBuf.ProtoEnum(Name = @"PALSCHEME_PHANTOM_VIRON", Value = 18)]
        PALSCHEME_PHANTOM_VIRON = 18,

        [global::ProtoBuf.ProtoEnum(Name = @"PALSCHEME_PHANTOM_VVARIO", Value = 19)]
        PALSCHEME_PHANTOM_VVARIO = 19,

        [global::ProtoBuf.ProtoEnum(Name = @"PALSCHEME_PHANTOM_RAINBOW", Value = 20)]
        PALSCHEME_PHANTOM_RAINBOW = 20,

        [global::ProtoBuf.ProtoEnum(Name = @"PALSCHEME_PHANTOM_STUF10", Value = 21)]
        PALSCHEME_PHANTOM_STUF10 = 21,

        [global::ProtoBuf.ProtoEnum(Name = @"PALSCHEME_PHANTOM_BKRED", Value = 22)]
        PALSCHEME_PHANTOM_BKRED = 22,

        [global::ProtoBuf.ProtoEnum(Name = @"PALSCHEME_PHANTOM_FIRE", Value = 23)]
        PALSCHEME_PHANTOM_FIRE = 23,

        [global::ProtoBuf.ProtoEnum(Name = @"PALSCHEME_PHANTOM_MENTHOL", Value = 24)]
        PALSCHEME_PHANTOM_MENTHOL = 24,

        [global::ProtoBuf.ProtoEnum(Name = @"PALSCHEME_PHANTOM_SEPIA", Value = 25)]
        PALSCHEME_PHANTOM_SEPIA = 25,

        [global::ProtoBuf.ProtoEnum(Name = @"PALSCHEME_PHANTOM_SWVARIO", Value = 26)]
        PALSCHEME_PHANTOM_SWVARIO = 26,

        [global::ProtoBuf.ProtoEnum(Name = @"PALSCHEME_MUSE_GRAYSCALE", Value = 27)]
        PALSCHEME_MUSE_GRAYSCALE = 27,

        [global::ProtoBuf.ProtoEnum(Name = @"PALSCHEME_MUSE_HOTMETAL", Value = 28)]
        PALSCHEME_MUSE_HOTMETAL = 28,

        /// <summary>
        /// To add a palette, take the next free value (30) and give the ProtoEnum attribute the
        /// same name and value as the member. Reusing a number would make two names decode the same
        /// way.
        /// </summary>
        [global::ProtoBuf.ProtoEnum(Name = @"PALSCHEME_MUSE_IRONBOW", Value = 29)]
        PALSCHEME_MUSE_IRONBOW = 29
    }

    /// <summary>
    /// The flag has three states rather than two, so a zero or unset value is read as UNKNOWN and
    /// not as false. FALSE is 1 and TRUE is 2, so a direct cast to bool or a nonzero test would
    /// treat FALSE as true.
    /// </summary>
    [global::ProtoBuf.ProtoContract(Name = @"STREAMING_FRAMEDATA_BOOLEANSTATEFLAG")]
    public enum STREAMING_FRAMEDATA_BOOLEANSTATEFLAG {

        /// <summary>
        /// UNKNOWN must be handled separately whenever the flag is turned into a plain bool.
        /// </summary>
        [global::ProtoBuf.ProtoEnum(Name = @"BOOLEANSTATEFLAG_UNKNOWN", Value = 0)]
        BOOLEANSTATEFLAG_UNKNOWN = 0,

        [global::ProtoBuf.ProtoEnum(Name = @"BOOLEANSTATEFLAG_FALSE", Value = 1)]
        BOOLEANSTATEFLAG_FALSE = 1,

        [global::ProtoBuf.ProtoEnum(Name = @"BOOLEANSTATEFLAG_TRUE", Value = 2)]
        BOOLEANSTATEFLAG_TRUE = 2
    }

    /// <summary>
    /// Zero means disabled, so a default-initialised field leaves alarms off. Values 1 to 4 select
    /// threshold comparisons. ISOTHERM and DEWPOINT do not fit that threshold pattern and should
    /// not be assumed to use the same min/max tests.
    /// </summary>
    [global::ProtoBuf.ProtoContract(Name = @"TEMP_ALARM_MODE")]
    public enum TEMP_ALARM_MODE {

        [global::ProtoBuf.ProtoEnum(Name = @"TEMP_ALARM_DISABLED", Value = 0)]
        TEMP_ALARM_DISABLED = 0,

        [global::ProtoBuf.ProtoEnum(Name = @"TEMP_ALARM_ENABLED_ABOVE_MAX_THRESHOLD", Value = 1)]
        TEMP_ALARM_ENABLED_ABOVE_MAX_THRESHOLD = 1,

        [global::ProtoBuf.ProtoEnum(Name = @"TEMP_ALARM_ENABLED_BELOW_MIN_THRESHOLD", Value = 2)]
        TEMP_ALARM_ENABLED_BELOW_MIN_THRESHOLD = 2,

        [global::ProtoBuf.ProtoEnum(Name = @"TEMP_ALARM_ENABLED_BETWEEN_MIN_MAX_THRESHOLDS", Value = 3)]
        TEMP_ALARM_ENABLED_BETWEEN_MIN_MAX_THRESHOLDS = 3,

        [global::ProtoBuf.ProtoEnum(Name = @"TEMP_ALARM_ENABLED_OUTSIDE_MIN_MAX_THRESHOLDS", Value = 4)]
        TEMP_ALARM_ENABLED_OUTSIDE_MIN_MAX_THRESHOLDS = 4,

        [global::ProtoBuf.ProtoEnum(Name = @"TEMP_ALARM_ISOTHERM", Value = 5)]
        TEMP_ALARM_ISOTHERM = 5,

        [global::ProtoBuf.ProtoEnum(Name = @"TEMP_ALARM_DEWPOINT", Value = 6)]
        TEMP_ALARM_DEWPOINT = 6
    }

    /// <summary>
    /// default(TEMP_UNIT) is KELVIN, because KELVIN is 0. It is not INVALID or DEFAULT, so an
    /// unassigned field silently means Kelvin unless code sets it explicitly.
    /// </summary>
    [global::ProtoBuf.ProtoContract(Name = @"TEMP_UNIT")]
    public enum TEMP_UNIT {

        /// <summary>
        /// The two sentinel values are negative. Protobuf encodes a negative int32 varint in ten
        /// bytes, so these cost more on the wire than the real units.
        /// </summary>
        [global::ProtoBuf.ProtoEnum(Name = @"INVALID", Value = -2)]
        INVALID = -2,

        [global::ProtoBuf.ProtoEnum(Name = @"DEFAULT", Value = -1)]
        DEFAULT = -1,

        /// <summary>
        /// The real units start at 0 and run upward, so a check of value &gt;= 0 separates actual
        /// units from the two sentinels.
        /// </summary>
        [global::ProtoBuf.ProtoEnum(Name = @"KELVIN", Value = 0)]
        KELVIN = 0,

        [global::ProtoBuf.ProtoEnum(Name = @"CELSIUS", Value = 1)]
        CELSIUS = 1,

        [global::ProtoBuf.ProtoEnum(Name = @"FAHRENHEIT", Value = 2)]
        FAHRENHEIT = 2
    }

    /// <summary>
    /// Zero is INVALID, so a message that never sets its format reads as invalid, not as one of the
    /// pixel layouts.
    /// </summary>
    [global::ProtoBuf.ProtoContract(Name = @"THUMBNAIL_DATA_FORMAT")]
    public enum THUMBNAIL_DATA_FORMAT {

        [global::ProtoBuf.ProtoEnum(Name = @"THUMBNAIL_DATA_FORMAT_INVALID", Value = 0)]
        THUMBNAIL_DATA_FORMAT_INVALID = 0,

        /// <summary>
        /// RGB565 packs each pixel into 2 bytes. For example, a 160 by 120 thumbnail in this format
        /// needs 160 * 120 * 2 = 38400 bytes, whereas the JPEG entry is a compressed stream of
        /// variable length.
        /// </summary>
        [global::ProtoBuf.ProtoEnum(Name = @"THUMBNAIL_DATA_FORMAT_TOP_DOWN_RGB565", Value = 1)]
        THUMBNAIL_DATA_FORMAT_TOP_DOWN_RGB565 = 1,

        [global::ProtoBuf.ProtoEnum(Name = @"THUMBNAIL_DATA_FORMAT_JPEG", Value = 2)]
        THUMBNAIL_DATA_FORMAT_JPEG = 2,

        [global::ProtoBuf.ProtoEnum(Name = @"THUMBNAIL_DATA_FORMAT_YUV422", Value = 3)]
        THUMBNAIL_DATA_FORMAT_YUV422 = 3
    }

    /// <summary>
    /// Records whether the imager or the desktop side produced a thumbnail. Zero is INVALID, so an
    /// unset field is distinguishable from both real sources.
    /// </summary>
    [global::ProtoBuf.ProtoContract(Name = @"THUMBNAIL_DATA_GENERATOR")]
    public enum THUMBNAIL_DATA_GENERATOR {

        [global::ProtoBuf.ProtoEnum(Name = @"THUMBNAIL_DATA_GENERATOR_INVALID", Value = 0)]
        THUMBNAIL_DATA_GENERATOR_INVALID = 0,

        [global::ProtoBuf.ProtoEnum(Name = @"THUMBNAIL_DATA_GENERATOR_IS_THERMAL_IMAGER", Value = 1)]
        THUMBNAIL_DATA_GENERATOR_IS_THERMAL_IMAGER = 1,

        [global::ProtoBuf.ProtoEnum(Name = @"THUMBNAIL_DATA_GENERATOR_IS_WINDOWS_DESKTOP", Value = 2)]
        THUMBNAIL_DATA_GENERATOR_IS_WINDOWS_DESKTOP = 2
    }

    /// <summary>
    /// The values are sparse and not in ascending order of declaration: ROMULUS (6) appears after
    /// three eight-digit values. Code must not assume a contiguous range or index arrays by this
    /// value; use Enum.IsDefined to validate a decoded number.
    /// </summary>
    [global::ProtoBuf.ProtoContract(Name = @"TI_CALIBRATION_METHOD")]
    public enum TI_CALIBRATION_METHOD {

        /// <summary>
        /// INVALID is -1, but default(TI_CALIBRATION_METHOD) is the member with value 0. A field
        /// that is never assigned therefore looks like a real method, not INVALID.
        /// </summary>
        [global::ProtoBuf.ProtoEnum(Name = @"TI_CAL_METHOD_INVALID", Value = -1)]
        TI_CAL_METHOD_INVALID = -1,

        [global::ProtoBuf.ProtoEnum(Name = @"TI_CAL_METHOD_RC_THIEDE_20021114", Value = 0)]
        TI_CAL_METHOD_RC_THIEDE_20021114 = 0,

        [global::ProtoBuf.ProtoEnum(Name = @"TI_CAL_METHOD_RC_THIEDE_20030313", Value = 1)]
        TI_CAL_METHOD_RC_THIEDE_20030313 = 1,

        [global::ProtoBuf.ProtoEnum(Name = @"TI_CAL_METHOD_RC_THIEDE_20030515", Value = 2)]
        TI_CAL_METHOD_RC_THIEDE_20030515 = 2,

        [global::ProtoBuf.ProtoEnum(Name = @"TI_CAL_METHOD_RC_THIEDE_20030715", Value = 3)]
        TI_CAL_METHOD_RC_THIEDE_20030715 = 3,

        [global::ProtoBuf.ProtoEnum(Name = @"TI_CAL_METHOD_RC_LEIGHTON_20070510", Value = 4)]
        TI_CAL_METHOD_RC_LEIGHTON_20070510 = 4,

        [global::ProtoBuf.ProtoEnum(Name = @"TI_CAL_METHOD_RC_LEIGHTON_20070808", Value = 5)]
        TI_CAL_METHOD_RC_LEIGHTON_20070808 = 5,

        /// <summary>
        /// These three members use eight-digit values far outside the small blocks used elsewhere.
        /// Any range check on this enum must allow for them.
        /// </summary>
        [global::ProtoBuf.ProtoEnum(Name = @"TI_CAL_METHOD_NEMESIS_THIRD_ORDER", Value = 20090301)]
        TI_CAL_METHOD_NEMESIS_THIRD_ORDER = 20090301,

        [global::ProtoBuf.ProtoEnum(Name = @"TI_CAL_METHOD_NEMESIS_FOURTH_ORDER", Value = 20090601)]
        TI_CAL_METHOD_NEMESIS_FOURTH_ORDER = 20090601,

        [global::ProtoBuf.ProtoEnum(Name = @"TI_CAL_METHOD_GEMINI_20130306", Value = 20130306)]
        TI_CAL_METHOD_GEMINI_20130306 = 20130306,

        /// <summary>
        /// From PRITARA on, values are grouped in blocks starting at multiples of 16 (16, 32, 48,
        /// 64, 80, 96). Each block leaves room for extra members, including the RESERVED and SPARE
        /// entries.
        /// </summary>
        [global::ProtoBuf.ProtoEnum(Name = @"TI_CAL_METHOD_ROMULUS", Value = 6)]
        TI_CAL_METHOD_ROMULUS = 6,

        [global::ProtoBuf.ProtoEnum(Name = @"TI_CAL_METHOD_PRITARA", Value = 16)]
        TI_CAL_METHOD_PRITARA = 16,

        [global::ProtoBuf.ProtoEnum(Name = @"TI_CAL_METHOD_REX", Value = 32)]
        TI_CAL_METHOD_REX = 32,

        [global::ProtoBuf.ProtoEnum(Name = @"TI_CAL_METHOD_REX_DISTANCE", Value = 33)]
        TI_CAL_METHOD_REX_DISTANCE = 33,

        [global::ProtoBuf.ProtoEnum(Name = @"TI_CAL_METHOD_REX_DISTANCE_EMISS_BG_TRANSMISSIVITY", Value = 34)]
        TI_CAL_METHOD_REX_DISTANCE_EMISS_BG_TRANSMISSIVITY = 34,

        [global::ProtoBuf.ProtoEnum(Name = @"TI_CAL_METHOD_REX_DISTANCE_EMISS_BG_TRANSMISSIVITY_2", Value = 35)]
        TI_CAL_METHOD_REX_DISTANCE_EMISS_BG_TRANSMISSIVITY_2 = 35,

        [global::ProtoBuf.ProtoEnum(Name = @"TI_CAL_METHOD_REX_RESERVED_3", Value = 36)]
        TI_CAL_METHOD_REX_RESERVED_3 = 36,

        [global::ProtoBuf.ProtoEnum(Name = @"TI_CAL_METHOD_REX_RESERVED_4", Value = 37)]
        TI_CAL_METHOD_REX_RESERVED_4 = 37,

        [global::ProtoBuf.ProtoEnum(Name = @"TI_CAL_METHOD_REX_RESERVED_5", Value = 38)]
        TI_CAL_METHOD_REX_RESERVED_5 = 38,

        [global::ProtoBuf.ProtoEnum(Name = @"TI_CAL_METHOD_REX_RESERVED_6", Value = 39)]
        TI_CAL_METHOD_REX_RESERVED_6 = 39,

        [global::ProtoBuf.ProtoEnum(Name = @"TI_CAL_METHOD_REX_RESERVED_7", Value = 40)]
        TI_CAL_METHOD_REX_RESERVED_7 = 40,

        [global::ProtoBuf.ProtoEnum(Name = @"TI_CAL_METHOD_REX_RESERVED_8", Value = 41)]
        TI_CAL_METHOD_REX_RESERVED_8 = 41,

        /// <summary>
        /// The ProtoEnum name string must match this member name exactly as spelled, or the
        /// name-based schema mapping breaks.
        /// </summary>
        [global::ProtoBuf.ProtoEnum(Name = @"TI_CAL_METHORD_RAPTOR_DISTANCE_EMISS_BG_TRANSMISSIVITY_2", Value = 48)]
        TI_CAL_METHORD_RAPTOR_DISTANCE_EMISS_BG_TRANSMISSIVITY_2 = 48,

        [global::ProtoBuf.ProtoEnum(Name = @"TI_CAL_METHORD_RAPTOR_DISTANCE_EMISS_BG_TRANSMISSIVITY_3", Value = 49)]
        TI_CAL_METHORD_RAPTOR_DISTANCE_EMISS_BG_TRANSMISSIVITY_3 = 49,

        [global::ProtoBuf.ProtoEnum(Name = @"TI_CAL_METHORD_DAYTONA_DISTANCE_EMISS_BG_TRANSMISSIVITY_2", Value = 64)]
        TI_CAL_METHORD_DAYTONA_DISTANCE_EMISS_BG_TRANSMISSIVITY_2 = 64,

        [global::ProtoBuf.ProtoEnum(Name = @"TI_CAL_METHORD_DAYTONA_DISTANCE_EMISS_BG_TRANSMISSIVITY_3", Value = 65)]
        TI_CAL_METHORD_DAYTONA_DISTANCE_EMISS_BG_TRANSMISSIVITY_3 = 65,

        [global::ProtoBuf.ProtoEnum(Name = @"TI_CAL_METHORD_DAYTONA_DISTANCE_EMISS_BG_TRANSMISSIVITY_4", Value = 66)]
        TI_CAL_METHORD_DAYTONA_DISTANCE_EMISS_BG_TRANSMISSIVITY_4 = 66,

        [global::ProtoBuf.ProtoEnum(Name = @"TI_CAL_METHORD_DAYTONA_DISTANCE_EMISS_BG_TRANSMISSIVITY_5", Value = 67)]
        TI_CAL_METHORD_DAYTONA_DISTANCE_EMISS_BG_TRANSMISSIVITY_5 = 67,

        [global::ProtoBuf.ProtoEnum(Name = @"TI_CAL_METHORD_DAYTONA_DISTANCE_EMISS_BG_TRANSMISSIVITY_6", Value = 68)]
        TI_CAL_METHORD_DAYTONA_DISTANCE_EMISS_BG_TRANSMISSIVITY_6 = 68,

        [global::ProtoBuf.ProtoEnum(Name = @"TI_CAL_METHORD_DAYTONA_DISTANCE_EMISS_BG_TRANSMISSIVITY_7", Value = 69)]
        TI_CAL_METHORD_DAYTONA_DISTANCE_EMISS_BG_TRANSMISSIVITY_7 = 69,

        [global::ProtoBuf.ProtoEnum(Name = @"TI_CAL_METHORD_DAYTONA_DISTANCE_EMISS_BG_TRANSMISSIVITY_8", Value = 70)]
        TI_CAL_METHORD_DAYTONA_DISTANCE_EMISS_BG_TRANSMISSIVITY_8 = 70,

        /// <summary>
        /// TIS75 occupies 80 to 86 and TIS55 occupies 96 to 102. Values 87 to 95 are unused, so a
        /// value in that range should not be read as belonging to either block.
        /// </summary>
        [global::ProtoBuf.ProtoEnum(Name = @"TI_CAL_METHOD_TIS75", Value = 80)]
        TI_CAL_METHOD_TIS75 = 80,

        [global::ProtoBuf.ProtoEnum(Name = @"TI_CAL_METHOD_TIS75_EMISS_BG_FIX_1", Value = 81)]
        TI_CAL_METHOD_TIS75_EMISS_BG_FIX_1 = 81,

        [global::ProtoBuf.ProtoEnum(Name = @"TI_CAL_METHOD_TIS75_SPARE_1", Value = 82)]
        TI_CAL_METHOD_TIS75_SPARE_1 = 82,

        [global::ProtoBuf.ProtoEnum(Name = @"TI_CAL_METHOD_TIS75_SPARE_2", Value = 83)]
        TI_CAL_METHOD_TIS75_SPARE_2 = 83,

        [global::ProtoBuf.ProtoEnum(Name = @"TI_CAL_METHOD_TIS75_SPARE_3", Value = 84)]
        TI_CAL_METHOD_TIS75_SPARE_3 = 84,

        [global::ProtoBuf.ProtoEnum(Name = @"TI_CAL_METHOD_TIS75_SPARE_4", Value = 85)]
        TI_CAL_METHOD_TIS75_SPARE_4 = 85,

        [global::ProtoBuf.ProtoEnum(Name = @"TI_CAL_METHOD_TIS75_SPARE_5", Value = 86)]
        TI_CAL_METHOD_TIS75_SPARE_5 = 86,

        [global::ProtoBuf.ProtoEnum(Name = @"TI_CAL_METHOD_TIS55", Value = 96)]
        TI_CAL_METHOD_TIS55 = 96,

        [global::ProtoBuf.ProtoEnum(Name = @"TI_CAL_METHOD_TIS55_EMISS_BG_FIX_1", Value = 97)]
        TI_CAL_METHOD_TIS55_EMISS_BG_FIX_1 = 97,

        [global::ProtoBuf.ProtoEnum(Name = @"TI_CAL_METHOD_TIS55_SPARE_1", Value = 98)]
        TI_CAL_METHOD_TIS55_SPARE_1 = 98,

        [global::ProtoBuf.ProtoEnum(Name = @"TI_CAL_METHOD_TIS55_SPARE_2", Value = 99)]
        TI_CAL_METHOD_TIS55_SPARE_2 = 99,

        [global::ProtoBuf.ProtoEnum(Name = @"TI_CAL_METHOD_TIS55_SPARE_3", Value = 100)]
        TI_CAL_METHOD_TIS55_SPARE_3 = 100,

        [global::ProtoBuf.ProtoEnum(Name = @"TI_CAL_METHOD_TIS55_SPARE_4", Value = 101)]
        TI_CAL_METHOD_TIS55_SPARE_4 = 101,

        [global::ProtoBuf.ProtoEnum(Name = @"TI_CAL_METHOD_TIS55_SPARE_5", Value = 102)]
        TI_CAL_METHOD_TIS55_SPARE_5 = 102
    }

    /// <summary>
    /// Members run 0 to 10 without gaps. Note that these values are separate from
    /// TI_CALIBRATION_METHOD: family ROMULUS is 3, while calibration method ROMULUS is 6, so the
    /// two enums cannot be cast into each other.
    /// </summary>
    [global::ProtoBuf.ProtoContract(Name = @"TI_FAMILY")]
    public enum TI_FAMILY {

        [global::ProtoBuf.ProtoEnum(Name = @"TI_FAMILY_FLEXCAM", Value = 0)]
        TI_FAMILY_FLEXCAM = 0,

        [global::ProtoBuf.ProtoEnum(Name = @"TI_FAMILY_GLADIATOR", Value = 1)]
        TI_FAMILY_GLADIATOR = 1,

        [global::ProtoBuf.ProtoEnum(Name = @"TI_FAMILY_NEMESIS", Value = 2)]
        TI_FAMILY_NEMESIS = 2,

        [global::ProtoBuf.ProtoEnum(Name = @"TI_FAMILY_ROMULUS", Value = 3)]
        TI_FAMILY_ROMULUS = 3,

        [global::ProtoBuf.ProtoEnum(Name = @"TI_FAMILY_PRITARA", Value = 4)]
        TI_FAMILY_PRITARA = 4,

        [global::ProtoBuf.ProtoEnum(Name = @"TI_FAMILY_GEMINI", Value = 5)]
        TI_FAMILY_GEMINI = 5,

        [global::ProtoBuf.ProtoEnum(Name = @"TI_FAMILY_PHANTOM", Value = 6)]
        TI_FAMILY_PHANTOM = 6,

        [global::ProtoBuf.ProtoEnum(Name = @"TI_FAMILY_AURORA", Value = 7)]
        TI_FAMILY_AURORA = 7,

        [global::ProtoBuf.ProtoEnum(Name = @"TI_FAMILY_COMBOTOOL", Value = 8)]
        TI_FAMILY_COMBOTOOL = 8,

        [global::ProtoBuf.ProtoEnum(Name = @"TI_FAMILY_STREAMING", Value = 9)]
        TI_FAMILY_STREAMING = 9,

        [global::ProtoBuf.ProtoEnum(Name = @"TI_FAMILY_REX", Value = 10)]
        TI_FAMILY_REX = 10
    }

    /// <summary>
    /// Zero is INVALID, so an unset format field is never taken as a usable temperature layout.
    /// </summary>
    [global::ProtoBuf.ProtoContract(Name = @"T_DATA_FORMAT")]
    public enum T_DATA_FORMAT {

        [global::ProtoBuf.ProtoEnum(Name = @"T_DATA_FORMAT_INVALID", Value = 0)]
        T_DATA_FORMAT_INVALID = 0,

        /// <summary>
        /// The S16 member and its HUF variant differ only in the suffix. Code that decodes the
        /// temperature buffer has to branch on this value before reading samples.
        /// </summary>
        [global::ProtoBuf.ProtoEnum(Name = @"T_DATA_FORMAT_C_FIXP_S16", Value = 1)]
        T_DATA_FORMAT_C_FIXP_S16 = 1,

        [global::ProtoBuf.ProtoEnum(Name = @"T_DATA_FORMAT_C_FIXP_S16_HUF", Value = 2)]
        T_DATA_FORMAT_C_FIXP_S16_HUF = 2
    }

    /// <summary>
    /// Zero is INVALID, matching the thumbnail format enum. Values 1 and 2 share meaning with
    /// THUMBNAIL_DATA_FORMAT, but value 3 does not: here it is ARGB32, there it is YUV422.
    /// </summary>
    [global::ProtoBuf.ProtoContract(Name = @"VL_DATA_FORMAT")]
    public enum VL_DATA_FORMAT {

        [global::ProtoBuf.ProtoEnum(Name = @"VL_DATA_FORMAT_INVALID", Value = 0)]
        VL_DATA_FORMAT_INVALID = 0,

        [global::ProtoBuf.ProtoEnum(Name = @"VL_DATA_FORMAT_TOP_DOWN_RGB565", Value = 1)]
        VL_DATA_FORMAT_TOP_DOWN_RGB565 = 1,

        [global::ProtoBuf.ProtoEnum(Name = @"VL_DATA_FORMAT_JPEG", Value = 2)]
        VL_DATA_FORMAT_JPEG = 2,

        /// <summary>
        /// ARGB32 uses 4 bytes per pixel, twice the size of the RGB565 layout at value 1. Buffer
        /// sizes computed for one format are wrong for the other.
        /// </summary>
        [global::ProtoBuf.ProtoEnum(Name = @"VL_DATA_FORMAT_TOP_DOWN_ARGB32", Value = 3)]
        VL_DATA_FORMAT_TOP_DOWN_ARGB32 = 3
    }
}
