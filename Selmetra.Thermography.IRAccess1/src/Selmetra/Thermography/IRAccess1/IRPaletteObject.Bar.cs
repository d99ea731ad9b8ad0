using System;
using System.Drawing;

using Selmetra.Thermography.IRAccess;

namespace Selmetra.Thermography.IRAccess1
{
    // The palette bar bitmaps and Color entries, whose native half did not come with the port.
    public sealed partial class IRPaletteObject
    {
        internal Color[] GetLinearPaletteColorEntries(int numEntries, bool useIsothermSettings, bool useColorAlarmsSettings)
        {
            uint[] argb = GetLinearPaletteARGBEntries(numEntries, useIsothermSettings, useColorAlarmsSettings);
            Color[] colors = new Color[argb.Length];
            for (int i = 0; i < argb.Length; i++)
                colors[i] = Color.FromArgb(unchecked((int)argb[i]));
            return colors;
        }

        // A bar of the palette colours from cold to hot: left to right when horizontal, bottom to
        // top when vertical, the other way when inverted. Each end has a saturation area of its
        // saturation colour, set off by a divider in the border colour; a border surrounds it all.
        public Bitmap BuildIRPaletteBarBitmap(bool horizontalBmp, int borderWidthPixels, int saturationAreaLengthPixels, int saturationAreaDividerWidthPixels, int paletteAreaWidthPixels, int paletteAreaHeightPixels, Color borderColor, bool invertedDirection, bool useIsothermSettings, bool useColorAlarmsSettings)
        {
            int border = Math.Max(0, borderWidthPixels);
            int satLength = Math.Max(0, saturationAreaLengthPixels);
            int divider = satLength > 0 ? Math.Max(0, saturationAreaDividerWidthPixels) : 0;
            int paletteLength = Math.Max(1, horizontalBmp ? paletteAreaWidthPixels : paletteAreaHeightPixels);
            int thickness = Math.Max(1, horizontalBmp ? paletteAreaHeightPixels : paletteAreaWidthPixels);
            int barLength = 2 * (border + satLength + divider) + paletteLength;
            int barThickness = 2 * border + thickness;

            uint[] entries = GetLinearPaletteARGBEntries(PaletteEntriesCount, useIsothermSettings, useColorAlarmsSettings);
            Bitmap bmp = horizontalBmp ? new Bitmap(barLength, barThickness) : new Bitmap(barThickness, barLength);
            using (Graphics g = Graphics.FromImage(bmp))
            {
                g.Clear(borderColor);
                int position = border;
                position = FillBarRun(g, horizontalBmp, invertedDirection, barLength, position, satLength, border, thickness, Color.FromArgb(unchecked((int)entries[0])));
                position += divider;
                int paletteColors = entries.Length - 2;
                for (int i = 0; i < paletteLength; i++)
                {
                    int entry = 1 + (int)((long)i * paletteColors / paletteLength);
                    FillBarRun(g, horizontalBmp, invertedDirection, barLength, position + i, 1, border, thickness, Color.FromArgb(unchecked((int)entries[entry])));
                }
                position += paletteLength + divider;
                FillBarRun(g, horizontalBmp, invertedDirection, barLength, position, satLength, border, thickness, Color.FromArgb(unchecked((int)entries[entries.Length - 1])));
            }
            return bmp;
        }

        // Fills length pixels from position along the bar (counted from the cold end) and returns
        // the position after them.
        private static int FillBarRun(Graphics g, bool horizontal, bool inverted, int barLength, int position, int length, int border, int thickness, Color color)
        {
            if (length <= 0)
                return position;
            // Cold starts at the left of a horizontal bar and at the bottom of a vertical one.
            bool fromLowEdge = horizontal != inverted;
            int start = fromLowEdge ? position : barLength - position - length;
            using (SolidBrush brush = new SolidBrush(color))
            {
                if (horizontal)
                    g.FillRectangle(brush, start, border, length, thickness);
                else
                    g.FillRectangle(brush, border, start, thickness, length);
            }
            return position + length;
        }

        // A one-pixel border around the palette colours, without saturation areas; a size of -1
        // takes 20 x 256 (vertical) or 256 x 20. The transparent colour is made transparent.
        public object GetPaletteBarBitmap(BITMAP_OBJECT_TYPE bmpType, bool vertical, Color borderColor, Color transparentColor, int requiredWidth, int requiredHeight)
        {
            int width = requiredWidth > 2 ? requiredWidth : (vertical ? 20 : 256);
            int height = requiredHeight > 2 ? requiredHeight : (vertical ? 256 : 20);
            Bitmap bmp = BuildIRPaletteBarBitmap(!vertical, 1, 0, 0, width - 2, height - 2, borderColor, false, IsIsothermsEnabled, IsColorAlarmsEnabled);
            bmp.MakeTransparent(transparentColor);
            return BmpConverter.ConvertBitmap2SpecifiedType(ref bmp, bmpType, BITMAP_OBJECT_TYPE.NET_BITMAP);
        }
    }
}
