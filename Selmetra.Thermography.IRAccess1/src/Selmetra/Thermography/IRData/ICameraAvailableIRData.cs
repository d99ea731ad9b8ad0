/*
 * Describes a rectangular sensor area by its corner coordinates, effective size and pixel count;
 * IIRSensorData accepts one as its area subset definition.
 */
namespace Selmetra.Thermography.IRData
{
    internal interface ICameraAvailableIRData
    {
        uint GetPixelCount();
        ushort GetUpperLeft_X();
        ushort GetUpperLeft_Y();
        ushort GetLowerRight_X();
        ushort GetLowerRight_Y();
        ushort GetEffectiveWidth();
        ushort GetEffectiveHeight();
    }
}
