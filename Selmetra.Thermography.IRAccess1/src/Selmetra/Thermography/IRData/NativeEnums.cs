// Enums of the native half of the original mixed-mode library, which the port calls but never
// declared; the members are the ones the callers use.
namespace Selmetra.Thermography.IRData
{
    public enum IRLENS_TYPE
    {
        IRLENS_TYPE_UNDEFINED = 0,
        IRLENS_TYPE_SOFD,
        IRLENS_TYPE_NONSTANDARD__UNDEFINED,
        IRLENS_TYPE_UNUSED__OLD_SMALL_40X20,
        IRLENS_TYPE_ADD_ON_CPTREL,
        SIERRA_LENS_WIDE_ANGLE,
        SIERRA_LENS_STANDARD_TELEPHOTO,
        SIERRA_LENS_EXTENDED_RANGE_TELEPHOTO,
        SIERRA_LENS_MICRO,
        WIDE_ANGLE_9_MM,
        WIDE_ANGLE_16MM,
        FFC,
        INVERSE_GALILEO,
    }

    // The public IR_LENS_TYPE of a native lens type. The FlexCam lenses keep their control image
    // codes 0..2; lens types with no public counterpart (micro, straight add-on, undefined) are
    // UNKNOWN.
    public static class IRLensTypes
    {
        public static Selmetra.Thermography.IRAccess.IR_LENS_TYPE ToIRLensType(IRLENS_TYPE type)
        {
            switch (type)
            {
                case IRLENS_TYPE.WIDE_ANGLE_9_MM:
                    return Selmetra.Thermography.IRAccess.IR_LENS_TYPE.FLEXCAM_10mm;
                case IRLENS_TYPE.FFC:
                    return Selmetra.Thermography.IRAccess.IR_LENS_TYPE.FLEXCAM_20mm;
                case IRLENS_TYPE.WIDE_ANGLE_16MM:
                    return Selmetra.Thermography.IRAccess.IR_LENS_TYPE.FLEXCAM_54mm;
                case IRLENS_TYPE.INVERSE_GALILEO:
                    return Selmetra.Thermography.IRAccess.IR_LENS_TYPE.GLADIATOR_20mm;
                case IRLENS_TYPE.IRLENS_TYPE_SOFD:
                    return Selmetra.Thermography.IRAccess.IR_LENS_TYPE.STANDARD_IR_LENS;
                case IRLENS_TYPE.SIERRA_LENS_STANDARD_TELEPHOTO:
                case IRLENS_TYPE.SIERRA_LENS_EXTENDED_RANGE_TELEPHOTO:
                case IRLENS_TYPE.IRLENS_TYPE_UNUSED__OLD_SMALL_40X20:
                    return Selmetra.Thermography.IRAccess.IR_LENS_TYPE.TELEPHOTO_IR_LENS;
                case IRLENS_TYPE.SIERRA_LENS_WIDE_ANGLE:
                    return Selmetra.Thermography.IRAccess.IR_LENS_TYPE.WIDE_ANGLE_IR_LENS;
            }
            return Selmetra.Thermography.IRAccess.IR_LENS_TYPE.UNKNOWN;
        }
    }

    // The radiometric computation of the calibration data, in the codes of 011's LegacyIS2
    // RadiometricComputationType (Gladiator's U-inverse coefficients take 4 and 5); COLD_WARM
    // is the Romulus method (TI_CAL_METHOD_ROMULUS).
    public enum TemperatureComputationID
    {
        RC_LEIGHTON_20070510 = 4,
        RC_LEIGHTON_20070808 = 5,
        COLD_WARM = 6,
        PRITARA = 16,
        NEMESIS_THIRD_ORDER = 20090301,
        NEMESIS_FOURTH_ORDER = 20090601,
    }

    public enum ADDON_IRLENS_TYPE
    {
        ADDON_IRLENS_TYPE_NONE = 0,
        ADDON_IRLENS_TYPE_TELEPHOTO,
        ADDON_IRLENS_TYPE_STRAIGHT,
        ADDON_IRLENS_TYPE_SOFD_4_4,
        ADDON_IRLENS_TYPE_SOFD_1_7,
    }

    public enum T_DATA_FORMAT
    {
        FMT_NONE = 0,
        FMT_UINT8_T,
        FMT_SINT16_CELSIUS,
        FMT_SINT16_Multispectral,
        FMT_FLOAT_CELSIUS,
    }

    public enum CAL_RANGE_CLASSIFIER
    {
        NO_CALIBRATION = -1,
        CAL_RANGE_CLASS_0 = 0,
        CAL_RANGE_CLASS_1,
        CAL_RANGE_CLASS_2,
        CAL_RANGE_CLASS_3,
    }

    public enum PaletteSaturationColorChoice
    {
        SATURCOLORS_NONE = 0,
        SATURCOLORS_STD,
        SATURCOLORS_STD_OLD,
        SATURCOLORS_B_W,
        SATURCOLORS_USER,
    }

    public enum IsothermColorChoice
    {
        IRA_ISOTHERM_COLORCHOICE_RED = 0,
        IRA_ISOTHERM_COLORCHOICE_BLACK,
        IRA_ISOTHERM_COLORCHOICE_WHITE,
        IRA_ISOTHERM_COLORCHOICE_CUSTOM,
    }

    public enum PaletteScaleMode
    {
        PALETTE_SCALE_MODE_AUTO = 0,
        PALETTE_SCALE_MODE_MANUAL,
    }
}
