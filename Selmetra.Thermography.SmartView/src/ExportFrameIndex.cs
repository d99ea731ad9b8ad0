namespace Selmetra.Thermography.SmartView
{
    /// <summary>
    /// Positions in the layer array IRMovie.GetOverlays fills: the IR frame, the marker overlay, the palette scale.
    /// </summary>
    public enum ExportFrameIndex
    {
        Image = 0,
        Marker = 1,
        Palette = 2
    }
}
