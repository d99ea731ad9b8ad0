/*
 * Exposes readings recorded from devices. Per device it gives a number, an info text, a user
 * string and a display mode. Per record it gives the device number, a millisecond offset, a frame
 * index and a measurement text. SelectReadings builds another IFWCSData from a final frame index
 * and a transient storage flag.
 */
namespace Selmetra.Thermography.IRData
{
    using System.Runtime.InteropServices;

    public interface IFWCSData : IIRRelatedData
    {
        int GetDeviceCount();
        int GetRecordCount();
        int GetDeviceNumber(int deviceID);
        string GetDeviceInfo(int deviceID);
        string GetDeviceUserString(int deviceID);
        int GetDeviceDisplaySaveMode(int deviceID);
        int GetRecordDeviceNumber(int recordID);
        uint GetRecordOffset_ms(int recordID);
        int GetRecordFrameIndex(int recordID);
        string GetRecordMeasurement(int recordID);
        IFWCSData SelectReadings(int finalFrameIndex, [MarshalAs(UnmanagedType.U1)] bool transientStorage);
    }
}
