namespace Selmetra.Thermography.IRData
{
    using System.Drawing;

    /// <summary>
    /// The rectangle bounds the area the marker covers.
    /// </summary>
    internal interface IIRRectMarkerSetup : IIRMarkerSetup
    {
        Rectangle GetRectLocation();
        void SetRectLocation(Rectangle rect);
    }
}
