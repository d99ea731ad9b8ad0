/*
 * Exposes a calibration computation's coefficients as a count and a float array.
 */
namespace Selmetra.Thermography.IRData
{
    internal interface IIRImageCoefficientsFlexCam : ICalDataRoot
    {
        int GetCoefficientCount();
        float[] GetCoefficients();
    }
}
