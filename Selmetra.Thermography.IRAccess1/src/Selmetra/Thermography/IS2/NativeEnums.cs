// Enums of the native IS2 reader that the port calls but never declared; the members are the ones
// the callers use. SegmentType codes are stored in the files' segment tables: where 011's
// LegacyIS2.SegmentTypes has the same segment, the code is the same.
namespace Selmetra.Thermography.IS2
{
    public enum SegmentType
    {
        ST_NONE = 0,
        ST_CAMERA_INFO_PACKET = 1,
        ST_ENCRYPTED_DATA = 2,
        ST_GLADIATOR_CAMERA_INFO_PACKET = 3,
        ST_CAMERA_INFO_PACKET_2 = 4,
        ST_CAMERA_INFO_PACKET_3,
        ST_CAMERA_INFO_PACKET_4,
        ST_CAMERA_INFO_PACKET_5,
        ST_CAMERA_INFO_PACKET_6,
        ST_CAMERA_INFO_PACKET_7,
        ST_MENTOR2_CAMERA_INFO_PACKET,
        ST_Y_DATA = 16,
        ST_T_DATA = 17,
        ST_CONTROL_IMAGE_GLADIATOR = 19,
        ST_CONTROL_IMAGE_FLEXCAM = 22,
        ST_P_DATA = 23,
        ST_VL_DATA = 24,
        ST_PALETTE_INFO = 25,
        ST_CONTROL_IMAGE_INDEX_BASED_2 = 26,
        ST_THUMBNAIL_IMAGE_FLEXCAM = 32,
        ST_THUMBNAIL_IMAGE_INDEX_BASED = 33,
        ST_THUMBNAIL_IMAGE_INDEX_BASED_2 = 34,
        ST_TRANSMISSION_DATA = 35,
        ST_UPGRADED_FEATURES_DATA = 36,
        ST_VL_DATA_REFERENCE = 37,
        ST_T_DATA_2 = 48,
        ST_T_DATA_ORIG = 49,
        ST_THERMA_DATA_2 = 50,
        ST_ONLINE_IMAGING_CALIBRATED_MEASUREMENT_POINT = 51,
        ST_IR_IMAGE_INFO = 64,
        ST_IR_IMAGE_COEFFICIENTS_FLEXCAM = 65,
        ST_IR_SIMPLE_IMAGE_INFO = 66,
        ST_IR_IMAGE_COEFFICIENTS_GLADIATOR = 68,
        ST_IR_FUSION_PARALLAX_PARAMS = 69,
        ST_CAMERA_AVAILABLE_P_DATA = 70,
        ST_GLADIATOR_CENTER_BOX = 71,
        ST_DOCUMENT_ANNOTATION_TEXT = 80,
        ST_TEXT_BLOB = 81,
        ST_IMAGE_COLOR_ALARM = 82,
        ST_AUDIO_DATA = 83,
        ST_JSCRIPT = 84,
        ST_CAL_DATA = 85,
        ST_CAL_DATA_EXTENSION = 86,
        ST_MOVIE = 87,
        ST_VIDEO_INDEXES_V3 = 88,
        ST_VL_DATA_VIDEO = 89,
        ST_FWCS = 96,
        ST_IMAGE1 = 112,
        ST_IMAGE2,
        ST_IMAGE2_COMPRESSED,
        ST_SDSP_COMPRESSIONDATA,
        ST_IS3IR,
        ST_IS3VL,
        ST_IS3IR_IS3VL,
        ISOTHERM_SEGMENT = 258,
        POINT_MARK_DATA = 259,
        LINE_MARK_DATA = 260,
        RECT_MARK_DATA = 261,
        ELLIPSE_MARK_DATA = 262,
        POLYGON_MARK_DATA = 263,
        ST_GLADIATOR_IMAGE_PALETTE_SCALE = 264,
        ST_INVALIDATED_SEGMENT = 0xfffe,
        ST_INVALID = 0xffff,
    }

    // The stage at which IS2DataRoot.ChangeEndianess is called.
    public enum IO_STAGE
    {
        IO_STAGE_INITIAL_LOAD = 0,
        IO_STAGE_BEFORE_SERIALIZE_OUT,
        IO_STAGE_AFTER_SERIALIZE_OUT,
    }

    // In the order of AudioDataSegment's format tables: 1 is the 8 kHz 16-bit format of the
    // Gladiator and Nemesis audio headers, 4 the 16 kHz 8-bit one of Romulus.
    public enum AUDIO_DATA_FORMAT
    {
        AUDIO_FORMAT_ADPCM = 1,
        AUDIO_FORMAT_U_ALAW = 2,
        AUDIO_FORMAT_LINEAR_8 = 3,
        AUDIO_FORMAT_LINEAR_16 = 4,
    }

    public enum IR_DATA_FORMAT
    {
        IRDF_USER_IR_DATA = 1,
    }

    public enum DATA_ORIENT
    {
        DATA_ORIENT_ORIGINAL = 0,
        DATA_ORIENT_YFLIP = 1,
    }

    public enum T_VIDEO_FRAME_TYPE
    {
        INT16_CT_TDATA = 0,
        INT16_CT = 1,
        INT16_CT_AUDIO = 2,
    }

    // Result codes of the native reader (the Win32 codes the code returns elsewhere: 8 out of
    // memory, 13 invalid data, 87 invalid parameter).
    public enum IS2_StatusCode
    {
        IS2_E_MEMORY = 8,
        IS2_E_SEGMENT_CORRUPTED = 13,
        IS2_E_ENTRY_COUNT = 87,
    }

    public enum AccessError
    {
        IRA_ERR_OUT_OF_MEMORY = 8,
        IRA_ERR_PARAM_CONFLICT = 13,
        IRA_ERR_INVALID_PARAMS = 87,
    }

    public enum IRProcessingErrors
    {
        i_NO_ERROR = 0,
    }

    internal static class errors
    {
        public const int m_success = 0;
        public const int m_failure = -1;
    }

    // The camera family stored in a legacy IS2 file's header and camera-info records. The loader
    // takes header values below 2 as Nemesis (little-endian files) or as unknown (big-endian
    // files, which are the Gladiator ones), and compares families by their numeric order.
    public enum TI_FAMILY
    {
        TI_FAMILY_UNKNOWN = 0,
        GLADIATOR_TI_FAMILY = TI_FAMILY_UNKNOWN,
        NEMESIS_TI_FAMILY = 1,
        ROMULUS_TI_FAMILY = 3,
        PRITARA_TI_FAMILY = 5,
    }
}
