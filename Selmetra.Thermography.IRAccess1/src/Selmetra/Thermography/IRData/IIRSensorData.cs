/*
 * Gives raw 16-bit sensor data for a frame index through an unsafe pointer, along with the data
 * size and an area subset setting.
 */
namespace Selmetra.Thermography.IRData
{
    using Selmetra.Thermography.IRAccess;

    internal interface IIRSensorData : IIRRelatedData
    {
        ushort GetIRDataWidth();
        ushort GetIRDataHeight();
        unsafe short* GetIRSensorDataPtrDirect(int frameIndex, ref int err);
        void SetAreaSubsetDefinition(ICameraAvailableIRData subsetSegment);
    }
}
