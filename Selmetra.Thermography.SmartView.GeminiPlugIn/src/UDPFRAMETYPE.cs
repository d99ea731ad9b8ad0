namespace Selmetra.Thermography.SmartView.GeminiPlugIn
{
    /// <summary>
    /// Kind of a frame the camera sends over UDP live view (the header's frame type); the values are the
    /// image types the live-view dialog tells apart (0 camera image, 1 GUI overlay, 3 raw RGB).
    /// </summary>
    public enum UDPFRAMETYPE
    {
        JpegFrame = 0,
        GuiOverlay = 1,
        RGBUncompressedFrame = 3
    }
}
