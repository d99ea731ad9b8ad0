namespace Selmetra.Thermography.IRAccess
{
    /// <summary>
    /// By definition, this object is an IR "loadable", an object that can be loaded from disk.
    /// It knows whether it is a still image, a multiframe image or a movie.
    /// </summary>
    [System.Runtime.InteropServices.GuidAttribute("6CE10D65-355D-4B8D-BF29-DBC74ED50813")]
    public interface IRLoadable : System.IDisposable
    {
        /// <summary>
        /// Only one of StillImage, MultiframeImage or MovieObject is expected to match ImageType;
        /// read ImageType before picking one.
        /// </summary>
        [System.Runtime.InteropServices.DispIdAttribute(1)]
        IRFile_Base File { get; }
        object StillImage { get; }
        object MultiframeImage { get; }
        object MovieObject { get; }
        ImageTypes ImageType { get; }

    }

}
