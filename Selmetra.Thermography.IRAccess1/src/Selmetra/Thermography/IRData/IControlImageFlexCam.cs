/*
 * Extends the RGB565 control image with blending and picture-in-picture settings: an alpha level,
 * the PIP mode flag, X and Y parallax offsets, and the IR lens type.
 */
namespace Selmetra.Thermography.IRData
{
    using System.Runtime.InteropServices;

    internal interface IControlImageFlexCam : IControlImageDataRGB565
    {
        byte GetAlphaLevel();
        byte SetAlphaLevel(byte alphaLevel);
        [return: MarshalAs(UnmanagedType.U1)]
        bool GetPIPMode();
        void SetPIPMode([MarshalAs(UnmanagedType.U1)] bool pipMode);
        /// <summary>
        /// The pipMode argument selects which mode's offset is read or written, so each mode can
        /// carry its own X and Y offset.
        /// </summary>
        short GetXParallaxOffset([MarshalAs(UnmanagedType.U1)] bool pipMode);
        void SetXParallaxOffset([MarshalAs(UnmanagedType.U1)] bool pipMode, short xParallax);
        short GetYParallaxOffset([MarshalAs(UnmanagedType.U1)] bool pipMode);
        void SetYParallaxOffset([MarshalAs(UnmanagedType.U1)] bool pipMode, short yParallax);
        IRLENS_TYPE GetIRLensType();
    }
}
