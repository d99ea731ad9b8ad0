using System;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Drawing.Imaging;
using Selmetra.Thermography.IRData;

namespace Selmetra.Thermography.IRAccess1
{
    // The desktop bitmaps of the RGB565 control images, whose native half did not come with the
    // port: the _width x _height photo, or the part of it sourceRect covers, scaled with the
    // required interpolation into the required size (the source size where 0 or less) and pixel
    // format. Parts of sourceRect outside the photo stay black.
    internal abstract partial class ControlImage
    {
        protected unsafe Bitmap BuildBitmapFromRGB565(IControlImageDataRGB565 data, Rectangle sourceRect, int requiredWidth, int requiredHeight,
            PixelFormat pixFormat, InterpolationMode interpolationMode, ref int err)
        {
            err = 0;
            ushort* pixels = null == data ? null : data.GetImageDataRGB565Direct(ref err);
            if (null == pixels || 0 != err || 0 == _width || 0 == _height)
            {
                if (0 == err) err = 5023;
                return null;
            }
            using (Bitmap photo = new Bitmap(_width, _height, PixelFormat.Format32bppArgb))
            {
                BitmapData bits = photo.LockBits(new Rectangle(0, 0, _width, _height), ImageLockMode.WriteOnly, PixelFormat.Format32bppArgb);
                try
                {
                    for (int y = 0; y < _height; y++)
                    {
                        uint* row = (uint*)((byte*)bits.Scan0 + y * bits.Stride);
                        for (int x = 0; x < _width; x++)
                        {
                            uint p = pixels[y * _width + x];
                            uint r = (p >> 11) & 0x1F, g = (p >> 5) & 0x3F, b = p & 0x1F;
                            row[x] = 0xFF000000u | ((r << 3 | r >> 2) << 16) | ((g << 2 | g >> 4) << 8) | (b << 3 | b >> 2);
                        }
                    }
                }
                finally
                {
                    photo.UnlockBits(bits);
                }
                int width = requiredWidth > 0 ? requiredWidth : sourceRect.Width;
                int height = requiredHeight > 0 ? requiredHeight : sourceRect.Height;
                Bitmap result = new Bitmap(Math.Max(1, width), Math.Max(1, height), pixFormat);
                using (Graphics gfx = Graphics.FromImage(result))
                {
                    gfx.Clear(Color.Black);
                    gfx.InterpolationMode = interpolationMode;
                    gfx.PixelOffsetMode = PixelOffsetMode.Half;
                    // Only the part of the source inside the photo is drawn, to its place in the
                    // result.
                    Rectangle inside = Rectangle.Intersect(sourceRect, new Rectangle(0, 0, _width, _height));
                    if (inside.Width > 0 && inside.Height > 0 && sourceRect.Width > 0 && sourceRect.Height > 0)
                    {
                        float sx = (float)result.Width / sourceRect.Width, sy = (float)result.Height / sourceRect.Height;
                        RectangleF dest = new RectangleF((inside.X - sourceRect.X) * sx, (inside.Y - sourceRect.Y) * sy, inside.Width * sx, inside.Height * sy);
                        gfx.DrawImage(photo, dest, inside, GraphicsUnit.Pixel);
                    }
                }
                return result;
            }
        }
    }

    internal sealed partial class ControlImageFlexCam
    {
        // The whole photo, or the FOV at the given offsets for blending.
        private Bitmap GetBitmapForDesktopInternal(int frameIndex, bool wholeSensor, bool pipMode, int requiredWidth, int requiredHeight,
            short xParallaxOffset, short yParallaxOffset, PixelFormat pixFormat, InterpolationMode interpolationMode, ref int err)
        {
            Rectangle source = wholeSensor ? new Rectangle(0, 0, _width, _height) : GetSensorFOVRectForDesktop(pipMode, xParallaxOffset, yParallaxOffset);
            return BuildBitmapFromRGB565(_controlImage, source, requiredWidth, requiredHeight, pixFormat, interpolationMode, ref err);
        }
    }

    internal sealed partial class ControlImageGladiator
    {
        private Bitmap GetBitmapForIRBlendingOnDesktopInternal(int frameIndex, bool pipMode, int requiredWidth, int requiredHeight,
            short xParallaxOffset, short yParallaxOffset, PixelFormat pixFormat, InterpolationMode interpolationMode, ref int err)
        {
            return BuildBitmapFromRGB565(_controlImage, GetSensorFOVRectForDesktop(pipMode, xParallaxOffset, yParallaxOffset),
                requiredWidth, requiredHeight, pixFormat, interpolationMode, ref err);
        }
    }
}
