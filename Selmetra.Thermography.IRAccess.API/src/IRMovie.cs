/*
 * Movie-level access: raw movie data as a byte array with its native dimensions passed by ref,
 * per-frame overlay frames, the frame map, frame rate, file type and file name.
 */
namespace Selmetra.Thermography.IRAccess
{
    public interface IRMovie
    {
        byte[] GetMovieBlob(ref System.Drawing.Size nativeMovieDimensions);
        IImageFrame[] GetOverlays(int frameIndex, OverlayFrameChoice frameChoice, System.Drawing.Rectangle displayRect, TemperatureUnit units);
        bool GetOverlays(int frameIndex, OverlayFrameChoice frameChoice, System.Drawing.Rectangle displayRect, ref IImageFrame[] frameArray, TemperatureUnit units);
        FrameMapEntry[] GetFrameMap();
        int GetFramesPerSecond();
        FILE_TYPE GetFileType();
        string GetMovieFileName();
    }
}
