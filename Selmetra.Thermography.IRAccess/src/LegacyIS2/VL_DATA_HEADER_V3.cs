using Selmetra.Thermography.IRAccess.ProtocolBuffers;
using Selmetra.Thermography.IRAccess.Utilities;
using System;
using System.Runtime.InteropServices;

namespace Selmetra.Thermography.IRAccess.LegacyIS2
{
    [Serializable, StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct VL_DATA_HEADER_V3
    {
        public UInt32 version;
        public UInt32 structSize;
        public UInt32 dataIsInBigEndianFormat;
        public UInt32 vlDataWidth;
        public UInt32 vlDataHeight;
        public Int32 vlDataFormat;
        /// <summary>
        /// The extra vlOrientation field, absent in versions 1 and 2, shifts every later field by 4
        /// bytes.
        /// </summary>
        public UInt32 vlOrientation;
        public Int32 xParallaxOffset;
        public Int32 yParallaxOffset;
        public Int32 pipModeAreaWindowWidth;
        public Int32 pipModeAreaWindowHeight;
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

                rep.fovImageWidth = 240;
                rep.fovImageHeight = 320;
                rep.fovDataRequired = 0;
                rep.fovDataFormat = VL_DATA_FORMAT.VL_DATA_FORMAT_JPEG;
                rep.vlDataFormat = (VL_DATA_FORMAT)vlDataFormat;
                rep.vlOrientation = ProtocolBuffers.DATA_ORIENT.DATA_ORIENT_NO_CHANGE;

                rep.pipModeFOVWindowWidth = pipModeFOVWindowWidth;
                rep.pipModeFOVWindowHeight = pipModeFOVWindowHeight;

                rep.fsModeFOVWindowWidth = fsModeFOVWindowWidth;
                rep.fsModeFOVWindowHeight = fsModeFOVWindowHeight;

                // A width of 480 marks a layout where the FOV windows are forced to 480x640 and
                // the offsets are already top-origin, so no flip or PIP centring is applied. The
                // PIP window origin stays at its default in this branch.
                if (vlDataWidth == 480)
                {
                    rep.pipModeFOVWindowWidth = 480;
                    rep.pipModeFOVWindowHeight = 640;

                    rep.fsModeFOVWindowWidth = 480;
                    rep.fsModeFOVWindowHeight = 640;

                    rep.fsModeFOVWindowX = xParallaxOffset;
                    rep.fsModeFOVWindowY = yParallaxOffset;
                }
                else
                {
                    rep.fsModeFOVWindowX = xParallaxOffset;
                    // Uses rep.fsModeFOVWindowHeight, which in this branch equals the stored
                    // field.
                    rep.fsModeFOVWindowY = (Int32)vlDataHeight - rep.fsModeFOVWindowHeight - yParallaxOffset;

                    // PIP centring as in version 2; a zero full-screen window size gives an
                    // undefined result.
                    Double pipModeXConstant = (double)this.pipModeFOVWindowWidth / (double)this.fsModeFOVWindowWidth;
                    rep.pipModeFOVWindowX = rep.fsModeFOVWindowX -
                                               (Int32)Math.Round((double)this.fsModeFOVWindowWidth * (pipModeXConstant - 1) / 2);

                    Double pipModeYConstant = (double)this.pipModeFOVWindowHeight / this.fsModeFOVWindowHeight;
                    rep.pipModeFOVWindowY = rep.fsModeFOVWindowY -
                                               (Int32)Math.Round((double)this.fsModeFOVWindowHeight * (pipModeYConstant - 1) / 2);
                }

                rep.pipModeAreaWidth = pipModeAreaWindowWidth;
                rep.pipModeAreaHeight = pipModeAreaWindowHeight;

                return rep;
            }

            set
            {
                version = 3;
                structSize = 0; // We don't know thus will force we be calculated as zero later
                dataIsInBigEndianFormat = 0;
                vlDataWidth = (UInt32)value.vlDataWidth;
                vlDataHeight = (UInt32)value.vlDataHeight;
                vlDataFormat = (Int32)value.vlDataFormat;
                // Orientation is always written as zero, and the getter always reports NO_CHANGE
                // regardless of the stored value.
                vlOrientation = 0;
                // Must follow the vlDataWidth and vlDataHeight assignments, because
                // BlendInParallaxOffsets branches on the width and flips Y with the height.
                this.BlendInParallaxOffsets(value);
                this.pipModeAreaWindowWidth = value.pipModeAreaWidth;
                this.pipModeAreaWindowHeight = value.pipModeAreaHeight;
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
                structSize = (UInt32)Marshal.SizeOf(this) + value;
            }
        }

        /// <summary>
        /// Convenience function to set the parallax offset values based on the new values.
        /// </summary>
        public bool BlendInParallaxOffsets(VL_IMAGE_METADATA_VGPB value)
        {
            // Mirrors the getter: at width 480 the offsets are copied unchanged, and otherwise Y
            // is converted from top-origin to bottom-origin.
            if (vlDataWidth == 480)
            {
                xParallaxOffset = value.fsModeFOVWindowX;
                yParallaxOffset = value.fsModeFOVWindowY;
            }
            else
            {
                xParallaxOffset = value.fsModeFOVWindowX;
                yParallaxOffset = (int)vlDataHeight - value.fsModeFOVWindowHeight - value.fsModeFOVWindowY;
            }
            return (true);
        }
    }
}
