using System;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Drawing.Imaging;

namespace Selmetra.Thermography.IRData
{
    // The FOV moves and VL bitmaps of VLData, whose native half did not come with the port. The
    // bitmaps come from IVLData.GetVLDataBitmap at the data's own size and are scaled with the
    // required interpolation into the required size (the source size where 0 or less) and pixel
    // format.
    partial class VLData
    {
        // Moves the full-screen FOV by up to numPixels towards left/up (leftOrUp) or right/down,
        // as far as the data allows; actualNumPixels gets the pixels moved.
        public virtual Int32 AdjustFOV(Boolean xDirSelector, Boolean leftOrUp, Int32 numPixels, ref Int32 actualNumPixels)
        {
            actualNumPixels = 0;
            if (0 == (_flags & (UInt32)flag_bits.VLDI_BIT0))
            {
                return 5023;
            }
            actualNumPixels = Math.Max(0, Math.Min(numPixels, GetRemainingFOVTravelLimit(false, xDirSelector, leftOrUp)));
            int step = leftOrUp ? -actualNumPixels : actualNumPixels;
            if (xDirSelector)
            {
                _vlData.WriteXParallaxOffsetField(false, _vlData.ReadXParallaxOffsetField(false) + step);
            }
            else
            {
                _vlData.WriteYParallaxOffsetField(false, _vlData.ReadYParallaxOffsetField(false) + step);
            }
            return 0;
        }

        public virtual Bitmap GetVLDataBitmap(Int32 requiredWidth, Int32 requiredHeight, PixelFormat requiredPixelFormat, InterpolationMode interpolationMode, ref Int32 err)
        {
            using (Bitmap source = GetSourceBitmap(ref err))
            {
                return null == source ? null : Scale(source, new Rectangle(Point.Empty, source.Size), requiredWidth, requiredHeight, requiredPixelFormat, interpolationMode);
            }
        }

        // The part of the VL image the FOV at the given parallax offsets covers.
        public virtual Bitmap GetFOVBitmap(Boolean pipMode, Int32 requiredWidth, Int32 requiredHeight, Int16 xParallaxOffset, Int16 yParallaxOffset,
            PixelFormat requiredPixelFormat, InterpolationMode interpolationMode, ref Int32 err)
        {
            Rectangle fovRect = Rectangle.Empty;
            err = GetFOV(pipMode, xParallaxOffset, yParallaxOffset, ref fovRect);
            if (0 != err)
            {
                return null;
            }
            using (Bitmap source = GetSourceBitmap(ref err))
            {
                if (null == source)
                {
                    return null;
                }
                fovRect.Intersect(new Rectangle(Point.Empty, source.Size));
                if (fovRect.Width <= 0 || fovRect.Height <= 0)
                {
                    err = 13;
                    return null;
                }
                return Scale(source, fovRect, requiredWidth, requiredHeight, requiredPixelFormat, interpolationMode);
            }
        }

        private Bitmap GetSourceBitmap(ref Int32 err)
        {
            err = 0;
            if (0 == (_flags & (UInt32)flag_bits.VLDI_BIT0) || null == _vlData)
            {
                err = 5023;
                return null;
            }
            return _vlData.GetVLDataBitmap(_vlData.ReadVLDataWidthField(), _vlData.ReadVLDataHeightField(), ref err);
        }

        private static Bitmap Scale(Bitmap source, Rectangle sourceRect, Int32 width, Int32 height, PixelFormat pixelFormat, InterpolationMode interpolationMode)
        {
            Bitmap result = new Bitmap(width > 0 ? width : sourceRect.Width, height > 0 ? height : sourceRect.Height, pixelFormat);
            using (Graphics g = Graphics.FromImage(result))
            {
                g.InterpolationMode = interpolationMode;
                g.PixelOffsetMode = PixelOffsetMode.Half;
                g.DrawImage(source, new Rectangle(0, 0, result.Width, result.Height), sourceRect, GraphicsUnit.Pixel);
            }
            return result;
        }
    }
}
