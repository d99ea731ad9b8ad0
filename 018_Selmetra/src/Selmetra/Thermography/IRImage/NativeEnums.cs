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
}
