/*
 * Exposes calibration inputs for one computation: display temperature bounds, M0 and M1, a bias
 * value, raw temperature and sensor readings, and inverse segments that are read one at a time.
 */
namespace Selmetra.Thermography.IRData
{
    internal interface IIRImageCoefficientsGladiator : ICalDataRoot
    {
        float GetDisplayMinTempC();
        float GetDisplayMaxTempC();
        float GetM0();
        float GetM1();
        uint GetFPGAVBias();
        ushort GetCavityTemp();
        ushort GetShutterTemp();
        ushort GetLensTemp();
        ushort GetPackageTemp();
        ushort GetHallOUTb();
        ushort GetThermistorOUTb();
        ushort GetFineOffsetAtCenterPixel();
        ushort GetUInverseSegmentsCount();
        /// <summary>
        /// For each segment index below GetUInverseSegmentsCount, the ref arguments receive a min
        /// and max temperature and three float coefficients; the int result is a status.
        /// </summary>
        int GetUInverseSegmentAttributes(ushort segmentIdx, ref short minT, ref short maxT, ref float a0, ref float a1, ref float a2);
    }
}
