// Enum of the native half of the original mixed-mode library, which the port calls but never
// declared; the members are the ones the callers use.
namespace Selmetra.Thermography.IRImage
{
    public enum IR_SENSOR_DATA_TYPE
    {
        IR_SENSOR_DATA_TYPE_RADIOMETRIC = 0,
        IR_SENSOR_DATA_TYPE_NON_RADIOMETRIC,
        IR_SENSOR_DATA_TYPE_SERIAL,
        IR_SENSOR_DATA_TYPE_S16,
        SENSOR_DATA_VALUE_SHORT,
        SPYRO_DATA_TYPE,
        IR_SENSOR_VALUE_UINT16,
        IR_SENSOR_VALUE_FLOAT32,
        TEMPERATURE_DATA_TYPE,
        SUP_DATA_TYPE,
    }

    // Result codes of the native sensor code (Win32 codes: 8 out of memory, 13 invalid data, 87
    // invalid parameter).
    public enum ErrorCode
    {
        NO_ERROR = 0,
        ERR_ALLOC_FAILED = 8,
        ERR_INVALID_DIMENSIONS = 13,
        ERR_INVALID_PARAMETER = 87,
    }

    public enum IR_ERROR
    {
        IR_ERROR_SUCCESS = 0,
    }
}
