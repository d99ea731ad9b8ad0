using Selmetra.Thermography.IRAccess.LegacyIS2;

namespace Selmetra.Thermography.IRAccess.LegacyIS2
{
    /// <summary>
    /// Members past RC_LEIGHTON_20070808 carry explicit values because they are stored numerically,
    /// e.g. 16 and 20090301; renumbering would misread existing files.
    /// </summary>
    enum RadiometricComputationType
    {
        RC_THIEDE_20021114 = 0,
        RC_THIEDE_20030313,
        RC_THIEDE_20030515,
        RC_THIEDE_20030715,
        RC_LEIGHTON_20070510,
        RC_LEIGHTON_20070808,
        TI_CAL_METHOD_ROMULUS,
        /// <summary>
        /// Without the explicit 16 this member would follow TI_CAL_METHOD_ROMULUS as 7.
        /// </summary>
        TI_CAL_METHOD_PRITARA = 16,
        TI_CAL_METHOD_NEMESIS_THIRD_ORDER  = 20090301,
        TI_CAL_METHOD_NEMESIS_FOURTH_ORDER = 20090601,
    }

    enum CAL_RANGE_CLASSIFIER
    {
        STD_TEMP_CAL_RANGE = 0,
        LOW_TEMP_CAL_RANGE = 1,
        MEDIUM_TEMP_CAL_RANGE = 2,
        HIGH_TEMP_CAL_RANGE = 3
    }

    public enum DATA_ORIENT
    {
        DATA_ORIENT_NO_CHANGE = 0,
        DATA_ORIENT_ROTATE_90CW = 1,
        DATA_ORIENT_ROTATE_90CCW = 2,
        DATA_ORIENT_ROTATE_180 = 3,
        DATA_ORIENT_FLIP_VERT_ROTATE_90CW = 4,
        DATA_ORIENT_FLIP_VERT_ROTATE_90CCW = 5,
        DATA_ORIENT_FLIP_VERT_ROTATE_180 = 6,
        DATA_ORIENT_FLIP_HORZ_ROTATE_90CW = 7,
        DATA_ORIENT_FLIP_HORZ_ROTATE_90CCW = 8,
        DATA_ORIENT_FLIP_HORZ_ROTATE_180 = 9,
    }

    // Present the result that was being returned from a collection of function
    // calls with a single value.
    //
    // Always use values in the default enum in your code, i.e. LIB_NO_ERR,
    // never merely '0'. For example, if you compare a returned value to
    // LIB_NO_ERR, the typechecker will assure that the returned value is
    // correct; if, instead you compared it to 0, typos such as LIB_NO_ER
    // would not be caught by the typechecker.
    //
    // This is consistent with Microsoft COM errors.
    public enum ErrorCodes
    {
        /// <summary>
        /// ERROR_NOT_IMPLEMENTED is implicitly 1; the following members are pinned so the numeric
        /// codes stay fixed.
        /// </summary>
        LIB_NO_ERR = 0,
        ERROR_NOT_IMPLEMENTED,
        LIB_ERR_INVALID_DATA                   =  2,
        LIB_ERR_NOT_ENOUGH_MEMORY              =  3,
        LIB_ERR_INVALID_PARAMETER              =  4,
        LIB_ERR_INVALID_STATE                  =  5,
        LIB_ERR_NOT_SUPPORTED                  =  6
    };

    public enum FWCS_WDeviceItemMode
    {
        /// <summary>
        /// Values form a two-bit mask: 1 is display, 2 is save, and 3 combines both.
        /// </summary>
        W_NO_DISPLAY_SAVE = 0,
        W_DISPLAY = 1,
        W_SAVE = 2,
        W_DISPLAY_AND_SAVE = 3
    }

    public enum IR_DATA_FORMAT
    {
        IR_DATA_FORMAT_INVALID = 0,
        IR_DATA_FORMAT_TOP_DOWN_PDATA_U16 = 1,
        IR_DATA_FORMAT_TOP_DOWN_FIXEDPOINTTEMPERATURE = 2,
        IR_DATA_FORMAT_TOP_DOWN_SCALAR_INTENSITY = 3
    }

    internal enum AUDIO_DATA_FORMAT
    {
        AUDIO_DATA_FORMAT_INVALID             = 0,
        AUDIO_DATA_FORMAT_8KHZ_16BIT_PCM      = 1,
        AUDIO_DATA_FORMAT_8KHZ_8BIT_PCM       = 2,
        AUDIO_DATA_FORMAT_16KHZ_16BIT_PCM     = 3,
        AUDIO_DATA_FORMAT_16KHZ_8BIT_PCM      = 4
    }
}
