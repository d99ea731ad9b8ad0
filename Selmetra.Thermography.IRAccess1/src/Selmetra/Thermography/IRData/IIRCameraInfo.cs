/*
 * Reports camera and image metadata: device family, company and model names, lens description and
 * serial, encoded calibration date and serial number, image timestamp in seconds since 1970, and
 * OCA and DSP version numbers.
 */
namespace Selmetra.Thermography.IRData
{
    using Selmetra.Thermography.IRAccess;

    internal interface IIRCameraInfo : IIRRelatedData
    {
        IS2.TI_FAMILY GetTIDeviceFamily();
        string GetCompanyName();
        string GetModelName();
        string GetIRLensDescription();
        string GetIRLensModelSerialNumber();
        ushort GetEncodedCalibrationDate();
        uint GetImageTimestampInSecondsSince1970();
        uint GetEncodedSerialNumber();
        uint GetOCAVersion();
        uint GetDSPVersion();
    }
}
