/*
 * Describes a measurement point that reports its location and its value in a chosen temperature
 * unit. It can be recalculated from an original point with a new emissivity and background
 * temperature. The backup variant is set up from an IS2Loader with the capture-time emissivity and
 * background temperature, and reports an emissivity and a background temperature of its own.
 */
namespace Selmetra.Thermography.IRData
{
    using Selmetra.Thermography.IRAccess;
    using System.Drawing;
    using System.Runtime.InteropServices;

    internal interface ICalibratedMeasurementPoint : IIRRelatedData
    {
        Point GetLocation();
        float GetValue(TemperatureUnit units);
        [return: MarshalAs(UnmanagedType.U1)]
        bool Recalculate(ICalibratedMeasurementPoint originalValue, float newEmissivity, float newBGTempC);
    }

    internal interface ICalibratedMeasurementPointBackup : ICalibratedMeasurementPoint
    {
        [return: MarshalAs(UnmanagedType.U1)]
        bool InitializeNew(Selmetra.Thermography.IS2.IS2Loader loader, float captureEmissivity, float captureBackgroundTempC);
        float GetEmissivity();
        float GetBgTempC();
    }
}
