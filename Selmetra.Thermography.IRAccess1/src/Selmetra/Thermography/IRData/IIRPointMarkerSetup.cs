/*
 * Adds a point marker's location, read and written as a Point.
 */
namespace Selmetra.Thermography.IRData
{
    using System.Drawing;

    internal interface IIRPointMarkerSetup : IIRMarkerSetup
    {
        Point GetPointLocation();
        void SetPointLocation(Point pt);
    }
}
