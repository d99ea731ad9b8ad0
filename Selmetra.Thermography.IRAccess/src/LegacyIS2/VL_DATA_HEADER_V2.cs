/*
 * Maps a packed, byte-for-byte version-2 visible-light header to and from VL_IMAGE_METADATA_VGPB.
 * The getter turns the stored parallax offsets into a top-down full-screen window origin, flipping
 * Y against vlDataHeight, then centers the PIP window on that window. The setter reverses the flip
 * through BlendInParallaxOffsets, so it must store vlDataHeight before that call. ImageDataLength
 * adds the header's own size into structSize.
 */
using Selmetra.Thermography.IRAccess.ProtocolBuffers;
using Selmetra.Thermography.IRAccess.Utilities;
using System;
using System.Runtime.InteropServices;

namespace Selmetra.Thermography.IRAccess.LegacyIS2
{
    [Serializable, StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct VL_DATA_HEADER_V2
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
                VL_IMAGE_METADATA_VGPB rep = new VL_IMAGE_METADATA_VGPB();

                rep.vlDataWidth = Convert.ToInt32(vlDataWidth);
                rep.vlDataHeight = Convert.ToInt32(vlDataHeight);

                // The FOV size, the JPEG format and fovDataRequired are fixed constants here, not
                // read from the header.
                rep.fovImageWidth = 240;
                rep.fovImageHeight = 320;
                rep.fovDataRequired = 0;
                rep.fovDataFormat = VL_DATA_FORMAT.VL_DATA_FORMAT_JPEG;
                rep.vlDataFormat = (VL_DATA_FORMAT)vlDataFormat;

                rep.vlOrientation = ProtocolBuffers.DATA_ORIENT.DATA_ORIENT_NO_CHANGE;

                rep.fsModeFOVWindowX = xParallaxOffset;
                // Example: vlDataHeight 480, fsModeFOVWindowHeight 300 and yParallaxOffset 40 give
                // 480 - 300 - 40 = 140.
                rep.fsModeFOVWindowY = (Int32)vlDataHeight - this.fsModeFOVWindowHeight - yParallaxOffset;

                // The PIP window is shifted left by half of how much wider it is than the
                // full-screen window. With fsW 200 and pipW 240, the ratio is 1.2 and 200 * 0.2 /
                // 2 = 20, so pipX = fsX - 20.
                Double pipModeXConstant = (Double)this.pipModeFOVWindowWidth / (Double)this.fsModeFOVWindowWidth;
                rep.pipModeFOVWindowX = rep.fsModeFOVWindowX -
                                           (Int32)Math.Round((Double)this.fsModeFOVWindowWidth * (pipModeXConstant - 1) / 2);

                // Same centering vertically, using the heights.
                Double pipModeYConstant = (Double)this.pipModeFOVWindowHeight / this.fsModeFOVWindowHeight;
                rep.pipModeFOVWindowY = rep.fsModeFOVWindowY -
                                           (Int32)Math.Round((Double)this.fsModeFOVWindowHeight * (pipModeYConstant - 1) / 2);

                rep.pipModeAreaWidth = this.pipModeAreaWidth;
                rep.pipModeAreaHeight = this.pipModeAreaHeight;

                rep.pipModeFOVWindowWidth = this.pipModeFOVWindowWidth;
                rep.pipModeFOVWindowHeight = this.pipModeFOVWindowHeight;

                rep.fsModeFOVWindowWidth = this.fsModeFOVWindowWidth;
                rep.fsModeFOVWindowHeight = this.fsModeFOVWindowHeight;

                return rep;
            }

            set
            {
                version = 2;
                structSize = 0; // We don't know thus will force we be calculated as zero later
                dataIsInBigEndianFormat = 0;
                vlDataWidth = (UInt32)value.vlDataWidth;
                vlDataHeight = (UInt32)value.vlDataHeight;
                vlDataFormat = (Int32)value.vlDataFormat;
                // Runs after vlDataHeight is assigned, because the Y offset is computed from it.
                // It inverts the getter's flip: 480 - 300 - 140 gives back 40.
                this.BlendInParallaxOffsets(value);
                this.pipModeAreaWidth = value.pipModeAreaWidth;
                this.pipModeAreaHeight = value.pipModeAreaHeight;
                this.pipModeFOVWindowWidth = value.pipModeFOVWindowWidth;
                this.pipModeFOVWindowHeight = value.pipModeFOVWindowHeight;
                this.fsModeFOVWindowWidth = value.fsModeFOVWindowWidth;
                this.fsModeFOVWindowHeight = value.fsModeFOVWindowHeight;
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
                // The struct has 14 four-byte fields packed with no padding, so Marshal.SizeOf
                // gives 56. A value of 1000 therefore stores 1056.
                structSize = (UInt32)Marshal.SizeOf(this) + value;
            }
        }

        /// <summary>
        /// Convenience function to set the parallax offset values based on the new values.
        /// </summary>
        public bool BlendInParallaxOffsets(VL_IMAGE_METADATA_VGPB value)
        {
            this.xParallaxOffset = value.fsModeFOVWindowX;
            // Inverse of the getter's Y flip, using the incoming window height and the header's
            // current vlDataHeight.
            this.yParallaxOffset = (int)this.vlDataHeight - value.fsModeFOVWindowHeight - value.fsModeFOVWindowY;
            return (true);
        }
    }
}
