/*
 * Adds an ellipse marker's bounding rectangle, read and written as a Rectangle.
 */
namespace Selmetra.Thermography.IRData
{
    using System.Drawing;

    internal interface IIREllipseMarkerSetup : IIRMarkerSetup
    {
        Rectangle GetEllipseLocation();
        void SetEllipseLocation(Rectangle rect);
    }
}
