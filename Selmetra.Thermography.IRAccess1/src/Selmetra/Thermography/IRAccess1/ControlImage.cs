/*
 * Defines the abstract contract for an image that is shown and aligned over an IR sensor image.
 * Subclasses supply parallax offsets, field-of-view rectangles, movement limits, offset deltas and
 * scaled bitmaps, each chosen per PIP mode where a pipMode flag is taken. This base holds the
 * pixel size and answers the capability questions with fixed defaults. The public Dispose routes
 * to the overridable Dispose(bool) and then suppresses finalization.
 */
using mdr = global::System.Runtime.InteropServices;
using nd = global::System.Drawing;
using sys1 = global::System;

namespace Selmetra.Thermography.IRAccess1
{
    internal abstract partial class ControlImage : sys1.IDisposable
    {
        /// <summary>
        /// Pixel width and height start at zero from the constructor and are never assigned here,
        /// so a subclass must set them for GetWidth and GetHeight to report a real size.
        /// </summary>
        protected ushort _width;
        protected ushort _height;

        /// <summary>
        /// Bool parameters marked U1 are marshaled as one byte; pipMode chooses which mode's offset
        /// is read or written.
        /// </summary>
        public abstract short GetXParallaxOffset([mdr.MarshalAs(mdr.UnmanagedType.U1)] bool pipMode);

        public abstract short GetYParallaxOffset([mdr.MarshalAs(mdr.UnmanagedType.U1)] bool pipMode);

        public abstract void SetXParallaxOffset([mdr.MarshalAs(mdr.UnmanagedType.U1)] bool pipMode, short value);

        public abstract void SetYParallaxOffset([mdr.MarshalAs(mdr.UnmanagedType.U1)] bool pipMode, short value);

        public abstract nd.Rectangle GetSensorFOVRectForDesktop([mdr.MarshalAs(mdr.UnmanagedType.U1)] bool pipMode, short xParallaxOffset, short yParallaxOffset);

        public abstract int GetParallaxMovementLimitForDesktop([mdr.MarshalAs(mdr.UnmanagedType.U1)] bool xDir, int dir, [mdr.MarshalAs(mdr.UnmanagedType.U1)] bool pipMode);

        public abstract int AdjustParallaxForDesktop([mdr.MarshalAs(mdr.UnmanagedType.U1)] bool xDir, int dir, [mdr.MarshalAs(mdr.UnmanagedType.U1)] bool pipMode, int numPixels);

        public abstract int ZeroAdjustment(nd.Point zeroPoint);

        public abstract nd.Point GetCurrentOffset();

        public abstract void SetCurrentOffset(nd.Point value);

        public abstract nd.Point GetImageOffsetDelta(Selmetra.Thermography.IRAccess.FusionAdjustmentDirection direction);

        /// <summary>
        /// Both bitmap methods hand back a status code through err as well as returning a bitmap,
        /// so callers inspect err alongside the result.
        /// </summary>
        public abstract nd.Bitmap GetWholeSensorBitmap(int frameIndex, int requiredWidth, int requiredHeight, nd.Imaging.PixelFormat pixFormat, nd.Drawing2D.InterpolationMode interpolationMode, ref int err);

        public abstract nd.Bitmap GetBitmapForIRBlendingOnDesktop(int frameIndex, [mdr.MarshalAs(mdr.UnmanagedType.U1)] bool pipMode, int requiredWidth, int requiredHeight, short xParallaxOffset, short yParallaxOffset, nd.Imaging.PixelFormat pixFormat, nd.Drawing2D.InterpolationMode interpolationMode, ref int err);

        protected ControlImage()
        {
            this._width = 0;
            this._height = 0;
        }

        public ushort GetWidth()
        {
            return this._width;
        }

        public ushort GetHeight()
        {
            return this._height;
        }

        /// <summary>
        /// Capability defaults: each of these queries returns true until a subclass overrides it.
        /// </summary>
        [return: mdr.MarshalAs(mdr.UnmanagedType.U1)]
        public virtual bool IsFOVAdjustmentSupported()
        {
            return true;
        }

        [return: mdr.MarshalAs(mdr.UnmanagedType.U1)]
        public virtual bool IsPIPModeSupported()
        {
            return true;
        }

        [return: mdr.MarshalAs(mdr.UnmanagedType.U1)]
        public virtual bool IsPIPModeRequired()
        {
            return true;
        }

        [return: mdr.MarshalAs(mdr.UnmanagedType.U1)]
        public virtual bool IsFSModeRequired()
        {
            return true;
        }

        [return: mdr.MarshalAs(mdr.UnmanagedType.U1)]
        public virtual bool UsesStandardPIPAreaSizing()
        {
            return true;
        }

        /// <summary>
        /// The default ignores irSensorSize and returns a 0 by 0 size; subclasses that size the PIP
        /// area themselves override this.
        /// </summary>
        public virtual nd.Size GetPIPAreaSize(nd.Size irSensorSize)
        {
            nd.Size nullSize = new nd.Size(0, 0);
            return nullSize;
        }

        /// <summary>
        /// The default is a fixed ratio of 2 between the VL area and the IR area in PIP mode.
        /// </summary>
        public virtual float GetVLAreaSizeToIRAreaSizeRatioInPIPMode()
        {
            return 2f;
        }

        /// <summary>
        /// Empty in the base; overrides release their own resources and then call this with the
        /// same flag.
        /// </summary>
        protected virtual void Dispose([mdr.MarshalAs(mdr.UnmanagedType.U1)] bool disposing)
        {
        }

        public void Dispose()
        {
            this.Dispose(true);
            // Runs after Dispose(true) so the runtime skips finalization of an object that has
            // already been cleaned up.
            sys1.GC.SuppressFinalize(this);
        }
    }
}
