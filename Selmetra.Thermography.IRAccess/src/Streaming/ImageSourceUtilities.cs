using Selmetra.Thermography.IRAccess.Phantom;

namespace Selmetra.Thermography.IRAccess.Streaming
{
    /// <summary>
    /// Casts with 'as', so a camera of the other kind yields null rather than throwing.
    /// </summary>
    internal static class ImageSourceUtilities
    {
        /// <summary>
        /// Quick convert from Camera_Interface to a StreamingCamera_Interface
        /// </summary>
        public static StreamingCamera_Interface StreamingCamera(Camera_Interface ci)
        {
            return ci as StreamingCamera_Interface;
        }

        /// <summary>
        /// Quick convert from Camera_Interface to a PhantomCamera_Interface
        /// </summary>
        public static PhantomCamera_Interface PhantomCamera(Camera_Interface ci)
        {
            return ci as PhantomCamera_Interface;
        }
    }
}
