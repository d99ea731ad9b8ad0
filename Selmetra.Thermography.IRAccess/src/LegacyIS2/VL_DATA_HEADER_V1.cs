using Selmetra.Thermography.IRAccess.ProtocolBuffers;
using Selmetra.Thermography.IRAccess.Utilities;
using System;
using System.Runtime.InteropServices;

namespace Selmetra.Thermography.IRAccess.LegacyIS2
{
    /// <summary>
    /// Visible-light image header, version 1; the Pack = 1 sequential layout must match the bytes
    /// that precede the image data.
    /// </summary>
    [Serializable, StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct VL_DATA_HEADER_V1
    {
        public UInt32 version;
        public UInt32 structSize;
        public UInt32 dataIsInBigEndianFormat;
        public UInt32 vlDataWidth;
        public UInt32 vlDataHeight;
        public Int32 vlDataFormat;
        public Int32 xParallaxOffset;
        public Int32 yParallaxOffset;
        public Int32 pipModeAreaWidth;
        public Int32 pipModeAreaHeight;
        public Int32 pipModeFOVWindowWidth;
        public Int32 pipModeFOVWindowHeight;
        public Int32 fsModeFOVWindowWidth;
        public Int32 fsModeFOVWindowHeight;

        /// <summary>
        /// The next generation firmware data structure
        /// </summary>
        public VL_IMAGE_METADATA_VGPB NextGenRepresentation
        {
            get
            {
                // NOTE: We cannot guarantee that structSize part of the header is 
                // correct.  Ergo, ImageDataLength will also be wrong.  Consumers
                // are warned about this and are expected not to use ImageDataLength.
                VL_IMAGE_METADATA_VGPB rep = new VL_IMAGE_METADATA_VGPB();
                rep.vlDataWidth = Convert.ToInt32(vlDataWidth);
                rep.vlDataHeight = Convert.ToInt32(vlDataHeight);

                // FOV image size and format are fixed for this version, because the header has no
                // fields for them.
                rep.fovImageWidth = 640;
                rep.fovImageHeight = 480;
                rep.fovDataRequired = 0;
                rep.fovDataFormat = VL_DATA_FORMAT.VL_DATA_FORMAT_TOP_DOWN_RGB565;
                rep.vlDataFormat = (VL_DATA_FORMAT)vlDataFormat;

                rep.vlOrientation = ProtocolBuffers.DATA_ORIENT.DATA_ORIENT_NO_CHANGE;

                // In this version the parallax offsets are read directly as the PIP window origin.
                rep.pipModeFOVWindowX = xParallaxOffset;
                rep.pipModeFOVWindowY = yParallaxOffset;

                // The full-screen origin centres the PIP area inside the PIP FOV window, then adds
                // the parallax. Example: window 320 wide, area 240, offset 5 gives (320-240)/2+5 =
                // 45. Integer division rounds toward zero.
                rep.fsModeFOVWindowX = (pipModeFOVWindowWidth - pipModeAreaWidth) / 2 + xParallaxOffset;
                rep.fsModeFOVWindowY = (pipModeFOVWindowHeight - pipModeAreaHeight) / 2 + yParallaxOffset;

                rep.pipModeAreaWidth = pipModeAreaWidth;
                rep.pipModeAreaHeight = pipModeAreaHeight;

                rep.pipModeFOVWindowWidth = pipModeFOVWindowWidth;
                rep.pipModeFOVWindowHeight = pipModeFOVWindowHeight;

                rep.fsModeFOVWindowWidth = fsModeFOVWindowWidth;
                rep.fsModeFOVWindowHeight = fsModeFOVWindowHeight;

                return rep;
            }

            set
            {
                version = 1;
                // structSize is zeroed here, and only ImageDataLength sets it again, so assigning
                // this property clears any image length set earlier.
                structSize = 0; // We don't know thus will force we be calculated as zero later
                dataIsInBigEndianFormat = 0;
                vlDataWidth = (UInt32)value.vlDataWidth;
                vlDataHeight = (UInt32)value.vlDataHeight;
                vlDataFormat = (Int32)value.vlDataFormat;
                // The PIP origin is written back as the parallax, matching the getter, which
                // reads the parallax offsets as the PIP origin.
                xParallaxOffset = value.pipModeFOVWindowX;
                yParallaxOffset = value.pipModeFOVWindowY;
                pipModeAreaWidth = value.pipModeAreaWidth;
                pipModeAreaHeight = value.pipModeAreaHeight;
                pipModeFOVWindowWidth = value.pipModeFOVWindowWidth;
                pipModeFOVWindowHeight = value.pipModeFOVWindowHeight;
                fsModeFOVWindowWidth = value.fsModeFOVWindowWidth;
                fsModeFOVWindowHeight = value.fsModeFOVWindowHeight;
            }
        }

        /// <summary>
        /// Convenience function to get/set the image data length in structSize.  By directly
        /// setting the structSize value, we get around the problem of structSize not being
        /// able to be trusted and directly representing the length of the image data.
        /// </summary>
        public UInt32 ImageDataLength
        {
            get { return (structSize); }
            set
            {
                // Marshal.SizeOf(this) covers the fixed header: 56 bytes for the 14 four-byte
                // fields. The getter returns the header plus data, not the data alone, so a get
                // after a set returns 56 more than was set.
                structSize = (UInt32)Marshal.SizeOf(this) + value;
            }
        }

        /// <summary>
        /// Convenience function to set the parallax offset values based on the new values.
        /// </summary>
        public bool BlendInParallaxOffsets(VL_IMAGE_METADATA_VGPB value)
        {
            xParallaxOffset = value.fsModeFOVWindowX;
            // Y is flipped: the offset is measured from the bottom edge. Example: height 480,
            // window height 360, window Y 20 gives 100. vlDataHeight must already hold the target
            // height.
            yParallaxOffset = (int)vlDataHeight - value.fsModeFOVWindowHeight - value.fsModeFOVWindowY;
            return (true);
        }
    }
}
