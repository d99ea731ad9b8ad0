/*
 * Adds a device model identifier, IR and visible sensor sizes, the center point pixel range, the
 * maximum in-camera audio annotation length in seconds, and the serial number as a string. The
 * model IR sensor size has separate getters from the IR sensor size.
 */
namespace Selmetra.Thermography.IRData
{
    internal interface IIRCameraInfo3 : IIRCameraInfo2
    {
        uint GetTIDeviceModelID();
        ushort GetIRSensorWidth();
        ushort GetIRSensorHeight();
        ushort GetVLSensorWidth();
        ushort GetVLSensorHeight();
        int GetFirstCenterPointPixelIndex();
        uint GetCenterPointPixelsCount();
        uint GetMaxInCameraAudioAnnotationDurationSecs();
        string GetTIDeviceSerialNumberString();
        ushort GetModelIRSensorHeight();
        ushort GetModelIRSensorWidth();
    }
}
