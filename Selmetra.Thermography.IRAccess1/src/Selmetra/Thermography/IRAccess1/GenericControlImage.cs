/*
 * Wraps a visible-light image source for thermography views: every query and bitmap request goes
 * to the `_vlData` object, while parallax offset fields are read and written through the
 * `_vlDataItf` interface. Error codes from `_vlData` become sentinel results (`Rectangle.Empty`
 * for a field of view, -1 for an adjustment) instead of exceptions. The current offset is always
 * the non-PIP offset pair. Disposal drops the interface reference first, then disposes the base
 * class, and disposes `_vlData` last.
 */
using System;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Drawing.Imaging;
using System.Windows.Forms;
using Selmetra.Thermography.IRAccess;
using Selmetra.Thermography.IRData;
using Selmetra.Thermography.IRImage;
using Microsoft.Win32.SafeHandles;

namespace Selmetra.Thermography.IRAccess1
{
    internal sealed class GenericControlImage : ControlImage
    {
        public sealed override bool IsFOVAdjustmentSupported()
        {
            return _vlData.IsFOVAdjustmentSupported();
        }

        public sealed override bool IsPIPModeSupported()
        {
            return _vlData.IsPIPModeSupported();
        }

        public sealed override bool IsPIPModeRequired()
        {
            return _vlData.IsPIPModeRequired();
        }

        public sealed override bool IsFSModeRequired()
        {
            return _vlData.IsFSModeRequired();
        }

        public sealed override bool UsesStandardPIPAreaSizing()
        {
            if (!IsPIPModeSupported())
                return false;

            // The PIP area is asked for with a 0×0 sensor size, not with this image's own `_width`
            // and `_height`.
            var size = new Size(0, 0);
            var pipSize = GetPIPAreaSize(size);
            var pipWidth = pipSize.Width;
            var pipHeight = pipSize.Height;

            // All four zero checks run before the division and modulo below, which would otherwise
            // throw `DivideByZeroException` on integer zero.
            var width = _width;
            if (width == 0) return false;
            var height = _height;
            if (height == 0) return false;
            if (pipWidth == 0) return false;
            if (pipHeight == 0) return false;

            // Standard sizing means the image is exactly twice the PIP area on both axes. For
            // example, 640×480 with a 320×240 area returns true, while 640×480 with 300×240 fails
            // the remainder test (640 % 300 = 40).
            if (width % pipWidth == 0 && width / pipWidth == 2 && height % pipHeight == 0 && height / pipHeight == 2)
                return true;

            return false;
        }

        public sealed override Size GetPIPAreaSize(Size irSensorSize)
        {
            return _vlData.GetPIPAreaSize(irSensorSize);
        }

        public sealed override float GetVLAreaSizeToIRAreaSizeRatioInPIPMode()
        {
            // Without PIP support the visible-light and IR areas are treated as equal, so the
            // ratio is 1.
            if (!IsPIPModeSupported())
                return 1.0f;

            var sensorSize = new Size(0, 0);
            var pipSize = GetPIPAreaSize(sensorSize);
            float VLWidth = _vlData.GetVLDataWidth();
            // For example, a visible-light width of 640 over a PIP width of 320 gives 2.0. This is
            // floating-point division, so a zero PIP width yields infinity rather than an
            // exception.
            var ratio = (float)((double)VLWidth / (float)pipSize.Width);
            return ratio;
        }

        public sealed override short GetXParallaxOffset(bool pipMode)
        {
            // The field value is narrowed to `short`; the setters below take a `short` directly.
            return (short)_vlDataItf.ReadXParallaxOffsetField(pipMode);
        }

        public sealed override short GetYParallaxOffset(bool pipMode)
        {
            return (short)_vlDataItf.ReadYParallaxOffsetField(pipMode);
        }

        public sealed override void SetXParallaxOffset(bool pipMode, short value)
        {
            _vlDataItf.WriteXParallaxOffsetField(pipMode, value);
        }

        public sealed override void SetYParallaxOffset(bool pipMode, short value)
        {
            _vlDataItf.WriteYParallaxOffsetField(pipMode, value);
        }

        public sealed override Rectangle GetSensorFOVRectForDesktop(
          bool pipMode,
          short xParallaxOffset,
          short yParallaxOffset)
        {
            var rect = new Rectangle();
            var err = _vlData.GetFOV(pipMode, xParallaxOffset, yParallaxOffset, ref rect);
            // Any nonzero error code from `GetFOV` discards `rect`, so callers get
            // `Rectangle.Empty` rather than a partly filled rectangle.
            return err != 0 ? Rectangle.Empty : rect;
        }

        public sealed override int GetParallaxMovementLimitForDesktop(bool xDir, int dir, bool pipMode)
        {
            // Only the sign of `dir` is used; its magnitude has no effect on the limit.
            bool neg = dir < 0;
            var limit = _vlData.GetRemainingFOVTravelLimit(pipMode, xDir, neg);
            return limit;
        }

        public sealed override int AdjustParallaxForDesktop(
          bool xDir,
          int dir,
          bool pipMode,
          int numPixels)
        {
            var actualNumPixels = 0;
            var neg = dir < 0;
            var err = _vlData.AdjustFOV(xDir, neg, numPixels, ref actualNumPixels);
            // Returns -1 on any nonzero error, otherwise the pixel count that `AdjustFOV` reports
            // back. `pipMode` is not passed on.
            return err != 0 ? -1 : actualNumPixels;
        }

        public sealed override int ZeroAdjustment(Point zeroPoint)
        {
            return _vlData.ZeroAdjustment(zeroPoint);
        }

        public sealed override Point GetCurrentOffset()
        {
            // The current offset is always the `pipMode == false` pair of fields.
            return new Point(GetXParallaxOffset(false), GetYParallaxOffset(false));
        }

        public sealed override void SetCurrentOffset(Point value)
        {
            // X and Y are cast to `short`, so values outside -32768..32767 wrap.
            SetXParallaxOffset(false, (short)value.X);
            SetYParallaxOffset(false, (short)value.Y);
        }

        public sealed override Point GetImageOffsetDelta(FusionAdjustmentDirection direction)
        {
            return _vlData.GetImageOffsetDelta(direction);
        }

        public sealed override Bitmap GetWholeSensorBitmap(
          int frameIndex,
          int requiredWidth,
          int requiredHeight,
          PixelFormat requiredPixelFormat,
          InterpolationMode interpolationMode,
          ref int err)
        {
            // `frameIndex` is not passed on; the bitmap depends only on the size, format and
            // interpolation arguments.
            return _vlData.GetVLDataBitmap(requiredWidth, requiredHeight, requiredPixelFormat, interpolationMode, ref err);
        }

        public sealed override Bitmap GetBitmapForIRBlendingOnDesktop(
          int frameIndex,
          bool pipMode,
          int requiredWidth,
          int requiredHeight,
          short xParallaxOffset,
          short yParallaxOffset,
          PixelFormat requiredPixelFormat,
          InterpolationMode interpolationMode,
          ref int err)
        {
            return _vlData.GetFOVBitmap(pipMode, requiredWidth, requiredHeight, xParallaxOffset, yParallaxOffset, requiredPixelFormat, interpolationMode, ref err);
        }

        private void ReleaseDataInterface()
        {
            _vlDataItf = null;
        }

        protected sealed override void Dispose(bool disposing)
        {
            // On the finalizer path only the base class is cleaned up; `_vlData` is not touched
            // there.
            if (!disposing)
            {
                base.Dispose(false);
                return;
            }

            try
            {
                _vlDataItf = null;
            }
            finally
            {
                // The nested `finally` ensures `_vlData` is disposed even if `base.Dispose(true)`
                // throws.
                try
                {
                    base.Dispose(true);
                }
                finally
                {
                    ((IDisposable)_vlData).Dispose();
                }
            }
        }

        private readonly VLData _vlData;
        private IVLData _vlDataItf;
    }
}
