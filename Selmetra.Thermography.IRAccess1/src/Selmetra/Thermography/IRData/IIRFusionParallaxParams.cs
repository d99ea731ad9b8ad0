/*
 * Reports fusion parallax settings: a segment version, the X and Y field of view, and an algorithm
 * identifier.
 */
namespace Selmetra.Thermography.IRData
{
    internal interface IIRFusionParallaxParams : IIRRelatedData
    {
        ushort GetSegmentVersion();
        ushort GetFieldOfView_X();
        ushort GetFieldOfView_Y();
        ushort GetAlgorithmID();
    }
}
