/*
 * Adds a line marker's start and end points, each read and written separately.
 */
namespace Selmetra.Thermography.IRData
{
    using System.Drawing;

    internal interface IIRLineMarkerSetup : IIRMarkerSetup
    {
        Point GetStartLocation();
        void SetStartLocation(Point start);
        Point GetEndLocation();
        void SetEndLocation(Point end);
    }
}
