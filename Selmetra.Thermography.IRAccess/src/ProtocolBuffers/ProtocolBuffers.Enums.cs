using System.Linq;
using System.IO;
using ProtoBuf;

namespace Selmetra.Thermography.IRAccess.ProtocolBuffers
{
    /// <summary>
    /// used on S2, V2, p-preview, visible, and touch.  Pre-renamed from solarcam/viewfinder
    ///         struct THOR3050VIDEO_DATA
    /// </summary>
    [ProtoContract(Name = "PaletteModeType")]
    public enum PaletteModeType
    {
        /// <summary>
        /// The Name and Value in each ProtoEnum are the wire contract. Changing them breaks data
        /// that has already been serialized.
        /// </summary>
        [ProtoEnum(Name = "LINEAR", Value = 0)]
        LINEAR = 0,
        [ProtoEnum(Name = "ULTRA_CONTRAST", Value = 1)]
        ULTRA_CONTRAST = 1,
        [ProtoEnum(Name = "GAS_FIND_MODE", Value = 2)]
        GAS_FIND_MODE = 2
    }

    /// <summary>
    /// used on S2, V2, p-preview, visible, and touch.  Pre-renamed from solarcam/viewfinder
    ///         struct THOR3050VIDEO_DATA
    /// </summary>
    [ProtoContract(Name = "PaletteSaturationColorChoice")]
    public enum PaletteSaturationColorChoice
    {
        [ProtoEnum(Name = "PSCC_OFF", Value = 0)]
        PSCC_OFF = 0,
        [ProtoEnum(Name = "PSCC_STANDARD", Value = 1)]
        PSCC_STANDARD = 1,
        [ProtoEnum(Name = "PSCC_WHITEBLACK", Value = 2)]
        PSCC_WHITEBLACK = 2,
        [ProtoEnum(Name = "PSCC_REDBLUE", Value = 3)]
        PSCC_REDBLUE = 3,
        /// <summary>
        /// CUSTOM is 153, not 4, so code must not assume the values are contiguous.
        /// </summary>
        [ProtoEnum(Name = "PSCC_CUSTOM", Value = 153)]
        PSCC_CUSTOM = 153
    }

    /// <summary>
    /// used on S2, V2, p-preview, visible, and touch.  Pre-renamed from solarcam/viewfinder
    ///         struct THOR3050VIDEO_DATA
    /// </summary>
    [ProtoContract(Name = "IsothermColorChoice")]
    public enum IsothermColorChoice
    {
        [ProtoEnum(Name = "ICC_RED", Value = 0)]
        ICC_RED = 0,
        [ProtoEnum(Name = "ICC_BLACK", Value = 1)]
        ICC_BLACK = 1,
        [ProtoEnum(Name = "ICC_WHITE", Value = 2)]
        ICC_WHITE = 2,
        [ProtoEnum(Name = "ICC_CUSTOM", Value = 3)]
        ICC_CUSTOM = 3
    }

    /// <summary>
    /// used on S2, V2, p-preview, visible, and touch.  Pre-renamed from solarcam/viewfinder
    ///         struct THOR3050VIDEO_DATA
    /// </summary>
    [ProtoContract(Name = "PaletteScaleMode")]
    public enum PaletteScaleMode
    {
        [ProtoEnum(Name = "PSM_AUTO", Value = 0)]
        PSM_AUTO = 0,
        [ProtoEnum(Name = "PSM_FIX_MAX", Value = 1)]
        PSM_FIX_MAX = 1,
        [ProtoEnum(Name = "PSM_FIX_MIN", Value = 2)]
        PSM_FIX_MIN = 2,
        [ProtoEnum(Name = "PSM_FIX_BOTH", Value = 3)]
        PSM_FIX_BOTH = 3
    }

    /// <summary>
    /// enum DataOrientation is used in the following structures and functions:
    ///        struct THERMAL_IMAGER_INFO_DATA_V2 (only written by IrccDll, though value is in downstream code)
    ///        struct VL_IMAGE_METADATA_V4  (used by Camera firmware)
    ///        struct TTargetImageInfo (used by S2, V2, p-preview, visible, and touch)
    /// DenseData to SoA.AcquisitionSir.CameraOrientation <p/>
    /// NOTE: This does NOT match what is in the video stream.  The video stream is rotated 180 such that and orientation of DataOrientationNotRotated is really 
    /// DataOrientationRotate180 to match what is in the Live Video Stream and in PIP mode.  So you must add 4 mod 8 to this value to have what is in the live video stream and PIP and have the correct VL-IR alignment.
    /// </summary>
    [ProtoContract(Name = "DATA_ORIENT")]
    public enum DATA_ORIENT
    {
        /// <summary>
        /// Members have no explicit initializers and rely on declaration order to match the
        /// ProtoEnum values. Inserting or reordering members shifts every value after that point.
        /// </summary>
        [ProtoEnum(Name = "DATA_ORIENT_NO_CHANGE", Value = 0)]
        DATA_ORIENT_NO_CHANGE,                // No changes required
        [ProtoEnum(Name = "DATA_ORIENT_ROTATE_90CW", Value = 1)]
        DATA_ORIENT_ROTATE_90CW,              // Image must be rotated 90 degrees clockwise
        [ProtoEnum(Name = "DATA_ORIENT_ROTATE_90CCW", Value = 2)]
        DATA_ORIENT_ROTATE_90CCW,             // Image must be rotated 90 degrees counterclockwise
        [ProtoEnum(Name = "DATA_ORIENT_ROTATE_180", Value = 3)]
        DATA_ORIENT_ROTATE_180,               // Image must be rotated 180 degrees
        [ProtoEnum(Name = "DATA_ORIENT_FLIP_VERT_ROTATE_90CW", Value = 4)]
        DATA_ORIENT_FLIP_VERT_ROTATE_90CW,    // Image must be flipped vertical and rotated 90 degrees CW
        [ProtoEnum(Name = "DATA_ORIENT_FLIP_VERT_ROTATE_90CCW", Value = 5)]
        DATA_ORIENT_FLIP_VERT_ROTATE_90CCW,   // Image must be flipped vertical and rotated 90 degrees CCW
        [ProtoEnum(Name = "DATA_ORIENT_FLIP_VERT_ROTATE_180", Value = 6)]
        DATA_ORIENT_FLIP_VERT_ROTATE_180,     // Image must be flipped vertical and rotated 180
        [ProtoEnum(Name = "DATA_ORIENT_FLIP_HORZ_ROTATE_90CW", Value = 7)]
        DATA_ORIENT_FLIP_HORZ_ROTATE_90CW,    // Image must be flipped horizontally and rotated 90 degrees CW
        [ProtoEnum(Name = "DATA_ORIENT_FLIP_HORZ_ROTATE_90CCW", Value = 8)]
        DATA_ORIENT_FLIP_HORZ_ROTATE_90CCW,   // Image must be flipped horizontally and rotated 90 degrees CCW
        [ProtoEnum(Name = "DATA_ORIENT_FLIP_HORZ_ROTATE_180", Value = 9)]
        DATA_ORIENT_FLIP_HORZ_ROTATE_180,       // Image must be flipped horizontally and rotated 180 degrees
    }

    /// <summary>
    /// This enum is also in Gladiator HW_Defines.h
    /// </summary>
    [ProtoContract(Name = "ENCODING_ENDIANNESS")]
    public enum ENCODING_ENDIANNESS
    {
        /// <summary>
        /// -1 means use the thermal imager's own endianness rather than a fixed one.
        /// </summary>
        [ProtoEnum(Name = "T_ENCODING_ENDIANNESS_THERMAL_IMAGER", Value = -1)]
        T_ENCODING_ENDIANNESS_THERMAL_IMAGER = -1,
        [ProtoEnum(Name = "T_ENCODING_LITTLE_ENDIAN", Value = 0)]
        T_ENCODING_LITTLE_ENDIAN = 0,
        [ProtoEnum(Name = "T_ENCODING_BIG_ENDIAN", Value = 1)]
        T_ENCODING_BIG_ENDIAN = 1,
    }

    /// <summary>
    /// enum AudioDataFormat used in THERMAL_IMAGER_INFO_DATA_V2, pre-renamed from Gladiator/Nemesis HW_Defines.h
    /// </summary>
    [ProtoContract(Name = "AUDIO_DATA_FORMAT")]
    public enum AUDIO_DATA_FORMAT
    {
        [ProtoEnum(Name = "AUDIO_DATA_FORMAT_INVALID", Value = 0)]
        AUDIO_DATA_FORMAT_INVALID = 0,
        [ProtoEnum(Name = "AUDIO_DATA_FORMAT_8KHZ_16BIT_PCM", Value = 1)]
        AUDIO_DATA_FORMAT_8KHZ_16BIT_PCM = 1,
        [ProtoEnum(Name = "AUDIO_DATA_FORMAT_8KHZ_8BIT_PCM", Value = 2)]
        AUDIO_DATA_FORMAT_8KHZ_8BIT_PCM = 2,
        [ProtoEnum(Name = "AUDIO_DATA_FORMAT_16KHZ_16BIT_PCM", Value = 3)]
        AUDIO_DATA_FORMAT_16KHZ_16BIT_PCM = 3,
        [ProtoEnum(Name = "AUDIO_DATA_FORMAT_16KHZ_8BIT_PCM", Value = 4)]
        AUDIO_DATA_FORMAT_16KHZ_8BIT_PCM = 4,
    }

    /// <summary>
    /// compass direction enum used in HW_Defines.h and TI_Dev.src.
    /// </summary>
    [ProtoContract(Name = "COMPASS_DIRECTION")]
    public enum COMPASS_DIRECTION
    {
        /// <summary>
        /// -1 means the direction should be computed. The eight directions run clockwise in 45°
        /// steps from 0, so direction × 45 gives the heading in degrees, for example 3 gives 135°,
        /// south-east.
        /// </summary>
        [ProtoEnum(Name = "COMPASS_DIRECTION_COMPUTE", Value = -1)]
        COMPASS_DIRECTION_COMPUTE = -1,
        [ProtoEnum(Name = "COMPASS_DIRECTION_NORTH", Value = 0)]
        COMPASS_DIRECTION_NORTH = 0,
        [ProtoEnum(Name = "COMPASS_DIRECTION_NORTH_EAST", Value = 1)]
        COMPASS_DIRECTION_NORTH_EAST = 1,
        [ProtoEnum(Name = "COMPASS_DIRECTION_EAST", Value = 2)]
        COMPASS_DIRECTION_EAST = 2,
        [ProtoEnum(Name = "COMPASS_DIRECTION_SOUTH_EAST", Value = 3)]
        COMPASS_DIRECTION_SOUTH_EAST = 3,
        [ProtoEnum(Name = "COMPASS_DIRECTION_SOUTH", Value = 4)]
        COMPASS_DIRECTION_SOUTH = 4,
        [ProtoEnum(Name = "COMPASS_DIRECTION_SOUTH_WEST", Value = 5)]
        COMPASS_DIRECTION_SOUTH_WEST = 5,
        [ProtoEnum(Name = "COMPASS_DIRECTION_WEST", Value = 6)]
        COMPASS_DIRECTION_WEST = 6,
        [ProtoEnum(Name = "COMPASS_DIRECTION_NORTH_WEST", Value = 7)]
        COMPASS_DIRECTION_NORTH_WEST = 7,
    }

    /// <summary>
    /// see W_DEVICE_ITEM_MODE in Firmware Coordination System, FWCS.H
    /// </summary>
    [ProtoContract(Name = "FWCS_WDeviceItemMode")]
    public enum FWCS_WDeviceItemMode
    {
        /// <summary>
        /// These values act as bit flags: 3 is DISPLAY (1) combined with SAVE (2).
        /// </summary>
        [ProtoEnum(Name = "W_NO_DISPLAY_SAVE", Value = 0)]
        W_NO_DISPLAY_SAVE = 0,
        [ProtoEnum(Name = "W_DISPLAY", Value = 1)]
        W_DISPLAY = 1,
        [ProtoEnum(Name = "W_SAVE", Value = 2)]
        W_SAVE = 2,
        [ProtoEnum(Name = "W_DISPLAY_AND_SAVE", Value = 3)]
        W_DISPLAY_AND_SAVE = 3
    }

    /// <summary>
    /// enum IR_DATA_FORMAT_V2 used by CameraDataBaseModel::CfxControlCalculatePDataFromTData
    /// CameraDataBaseModel::CfxControlCalculatePNormFromPData and 
    /// CameraDataBaseModel::CfxControlCalculateFixedPointCelciusTempFromPData
    /// IF YOU ADD A NEW ENUM, UPDATE CFXControlCalculatePDataFromTData ASSERT 
    /// </summary>
    [ProtoContract(Name = "IR_DATA_FORMAT")]
    public enum IR_DATA_FORMAT
    {
        /// <summary>
        /// Value 0 is reserved to mean the format is invalid or unset.
        /// </summary>
        [ProtoEnum(Name = "IR_DATA_FORMAT_INVALID", Value = 0)]
        IR_DATA_FORMAT_INVALID = 0,
        [ProtoEnum(Name = "IR_DATA_FORMAT_TOP_DOWN_PDATA_U16", Value = 1)]
        IR_DATA_FORMAT_TOP_DOWN_PDATA_U16 = 1,
        [ProtoEnum(Name = "IR_DATA_FORMAT_TOP_DOWN_FIXEDPOINTTEMPERATURE", Value = 2)]
        IR_DATA_FORMAT_TOP_DOWN_FIXEDPOINTTEMPERATURE = 2,
        [ProtoEnum(Name = "IR_DATA_FORMAT_TOP_DOWN_SCALAR_INTENSITY", Value = 3)]
        IR_DATA_FORMAT_TOP_DOWN_SCALAR_INTENSITY = 3,
        [ProtoEnum(Name = "IR_DATA_FORMAT_GUIDE_REX_PRIVATE", Value = 4)]
        IR_DATA_FORMAT_GUIDE_REX_PRIVATE = 4
    }
}
