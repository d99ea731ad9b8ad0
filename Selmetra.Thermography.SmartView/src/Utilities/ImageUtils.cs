using System;
using System.Drawing;
using System.Drawing.Imaging;

namespace Selmetra.Thermography.IRAccess.Utilities
{
    /// <summary>
    /// Bitmap helpers the viewer, the editor and the report wizard use for movie frames and thumbnails.
    /// </summary>
    public static class ImageUtils
    {
        /// <summary>
        /// A copy of a bitmap taken from a view rotated by angle degrees, turned back to the unrotated
        /// orientation (quarter turns; other angles give an unturned copy).
        /// </summary>
        public static Bitmap UnRotateBitmap(Bitmap bitmap, float angle)
        {
            Bitmap copy = new Bitmap(bitmap);
            switch ((((int)Math.Round(angle / 90f)) % 4 + 4) % 4)
            {
                case 1: copy.RotateFlip(RotateFlipType.Rotate270FlipNone); break;
                case 2: copy.RotateFlip(RotateFlipType.Rotate180FlipNone); break;
                case 3: copy.RotateFlip(RotateFlipType.Rotate90FlipNone); break;
            }
            return copy;
        }

        /// <summary>
        /// The base bitmap with the overlay drawn over it into bounds, given as fractions of the base
        /// bitmap's size, at an opacity of alpha (0..255).
        /// </summary>
        public static Bitmap FuseImages(Bitmap baseBitmap, Bitmap overlay, RectangleF bounds, int alpha)
        {
            Bitmap fused = new Bitmap(baseBitmap.Width, baseBitmap.Height, PixelFormat.Format32bppArgb);
            using (Graphics g = Graphics.FromImage(fused))
            {
                g.DrawImage(baseBitmap, 0, 0, baseBitmap.Width, baseBitmap.Height);
                if (overlay != null)
                {
                    Rectangle target = Rectangle.Round(new RectangleF(bounds.X * fused.Width, bounds.Y * fused.Height,
                                                                      bounds.Width * fused.Width, bounds.Height * fused.Height));
                    ColorMatrix matrix = new ColorMatrix { Matrix33 = Math.Max(0, Math.Min(255, alpha)) / 255f };
                    using (ImageAttributes attributes = new ImageAttributes())
                    {
                        attributes.SetColorMatrix(matrix);
                        g.DrawImage(overlay, target, 0, 0, overlay.Width, overlay.Height, GraphicsUnit.Pixel, attributes);
                    }
                }
            }
            return fused;
        }

        /// <summary>The largest size within bounds that has the proportions of size.</summary>
        public static Size GetLargestRectangleWithMatchingProportions(Size bounds, Size size)
        {
            if (size.Width <= 0 || size.Height <= 0)
                return bounds;
            float scale = Math.Min((float)bounds.Width / size.Width, (float)bounds.Height / size.Height);
            return new Size((int)(size.Width * scale), (int)(size.Height * scale));
        }
    }
}
