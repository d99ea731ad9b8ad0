/*
 * Adds Windows-format timestamps and 64-bit encodings of the calibration date and the serial
 * number.
 */
namespace Selmetra.Thermography.IRData
{
    internal interface IIRCameraInfo2 : IIRCameraInfo
    {
        long GetImageTimestampInWindowsFormat();
        long GetCalibrationDateInWindowsFormat();
        ulong GetEncodedCalibrationDate64();
        ulong GetEncodedSerialNumber64();
    }
}
