using System;
using System.Drawing;
using System.Drawing.Drawing2D;
using Selmetra.Thermography.IRAccess;

namespace Selmetra.Thermography.SmartView.Components
{
    /// <summary>
    /// The palette scale of an image: its colour bar with the temperatures (or, for ultra contrast,
    /// the percentages) at the ends. This part draws the scale as a picture for exports and reports.
    /// </summary>
    public partial class PaletteScaleCtrl
    {
        /// <summary>Size of the picture when the caller names none.</summary>
        public static readonly Size DefaultImageSize = new Size(64, 256);

        private static int TextHeight
        {
            get { return (int)Math.Ceiling(SystemFonts.DefaultFont.GetHeight()); }
        }

        /// <summary>Where the colour bar lies in a scale of the size: the left third, between the two end labels.</summary>
        private static Rectangle BarArea(Size size)
        {
            return new Rectangle(0, TextHeight / 2, Math.Max(1, size.Width / 3), Math.Max(1, size.Height - TextHeight));
        }

        public static Image GetImage(IRadiometricPalette image, TemperatureUnit unit)
        {
            return GetImage(image, unit, DefaultImageSize);
        }

        /// <summary>
        /// The bar fills the left third, hottest colour at the top; the maximum is written at the top
        /// and the minimum at the bottom of the right part.
        /// </summary>
        public static Image GetImage(IRadiometricPalette image, TemperatureUnit unit, Size size)
        {
            Bitmap bmp = new Bitmap(Math.Max(1, size.Width), Math.Max(1, size.Height));
            using (Graphics g = Graphics.FromImage(bmp))
            {
                g.Clear(Color.White);
                if (image == null)
                    return bmp;
                Font font = SystemFonts.DefaultFont;
                int textHeight = TextHeight;
                Rectangle bar = BarArea(bmp.Size);

                Image colors = image.ColorScheme.paletteColorsImage;
                if (colors != null)
                {
                    using (Bitmap vertical = new Bitmap(colors))
                    {
                        // A horizontal strip runs cold (left) to hot (right): turned so hot is at the top.
                        vertical.RotateFlip(vertical.Width >= vertical.Height ? RotateFlipType.Rotate270FlipNone : RotateFlipType.RotateNoneFlipY);
                        g.InterpolationMode = InterpolationMode.HighQualityBilinear;
                        g.DrawImage(vertical, bar);
                    }
                }
                g.DrawRectangle(Pens.Black, bar.X, bar.Y, bar.Width - 1, bar.Height - 1);

                string top, bottom;
                Palette palette = image.Palette;
                if (unit == TemperatureUnit.UltraContrast || (palette != null && palette.UltraContrastEnabled))
                {
                    top = "100%";
                    bottom = "0%";
                }
                else if (palette != null && palette.Range != null)
                {
                    top = palette.Range.Max.ToString(unit);
                    bottom = palette.Range.Min.ToString(unit);
                }
                else
                {
                    top = bottom = string.Empty;
                }
                float x = bar.Right + 2;
                g.DrawString(top, font, Brushes.Black, x, 0);
                g.DrawString(bottom, font, Brushes.Black, x, bmp.Height - textHeight);
            }
            return bmp;
        }
    }
}
