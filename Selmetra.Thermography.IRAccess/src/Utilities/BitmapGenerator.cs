/*
 * Turns numeric arrays into System.Drawing bitmaps. Values are mapped through a Palette's lookup
 * table into indexed or 32-bit images, bin counts become bar-chart histogram bitmaps, and packed
 * 4:2:2 YUV or RGB565 frames are decoded into an existing bitmap. Each method that locks bitmap
 * bits walks a raw pointer row by row and unlocks before it returns or throws its own exceptions.
 * The Array2D and Array methods share one rule: values below min take the low saturation color,
 * values above max take the high one, and the rest index the lookup table. One Array overload
 * caches its lookup table and minimum in static fields shared by all callers, and Histogram draws
 * sideways with HistogramRight and then rotates.
 */
using System;
using System.Drawing;
using System.Drawing.Imaging;
using Selmetra.Thermography.IRAccess.Utilities.Histograms;

namespace Selmetra.Thermography.IRAccess.Utilities
{
    public static class BitmapGenerator
    {
        #region Array2D

        /// <summary>
        /// Generate Bitmap from 2D array
        /// </summary> 
        public static unsafe Bitmap Array2D(double[] data, Size size, double min, double max, Palette pal, int zoom)
        {
            // A null array yields a null bitmap rather than an exception. A length other than
            // Width × Height, or a zoom outside 1 to 16, throws before any bitmap is created.
            if (data == null) return null;
            int numCols = size.Width;
            int numRows = size.Height;
            if (data.Length != numCols * numRows) throw new ArgumentException("data.Length != size");
            if (zoom < 1 || zoom > 16) throw new ArgumentOutOfRangeException("zoom", zoom, "zoom level out of range");
            // Each source sample becomes a zoom × zoom block, so a 320 × 240 array at zoom 2 gives
            // a 640 × 480 bitmap.
            Size bmSize = new Size(numCols * zoom, numRows * zoom);
            Bitmap b = new Bitmap(bmSize.Width, bmSize.Height, PixelFormat.Format8bppIndexed);
            BitmapData bd = b.LockBits(new Rectangle(0, 0, bmSize.Width, bmSize.Height), ImageLockMode.WriteOnly, PixelFormat.Format8bppIndexed);
            // Rows of an 8-bit bitmap are padded to a multiple of four bytes, so offset is the
            // padding to skip after each written row; a 10-pixel-wide row has stride 12 and offset
            // 2.
            int offset = bd.Stride - bmSize.Width;
            if (pal == null)
                pal = CommonPalettes.GrayScaleNoSat;
            double range = max - min;
            // Bitmap.Palette returns a copy, so the entries are filled in this copy and the whole
            // palette is assigned back at the end.
            ColorPalette newPal = b.Palette;
            double inc;
            int setlow, sethi;
            if (pal.UseSaturationColors)
            {
                // palette has 256 entries (0-255)
                // non-saturation colors are palette values 1 to 254
                //    (254 levels for non-saturation colors)
                // saturate low color is palette value 0
                // saturate high color is palette value 255
                const int numLevels = 254;
                // In-range values are spread over indices 1 to 254 at inc levels per unit. min2
                // lowers the origin by one level so that min itself maps to index 1, not 0.
                // Example: min 0 and max 254 give inc 1 and min2 −1, so 0 → 1, 100.5 → 101, and
                // 254 → 255, which the clamp below pulls back to 254.
                inc = numLevels / range;
                double shift = range / numLevels;
                double min2 = min - shift;
                // The palette's lookup table supplies the 254 in-range colors, which sit between
                // the two saturation colors at indices 0 and 255.
                int[] lookup = pal.Generate32bppLookupTable(numLevels);
                newPal.Entries[0] = pal.SaturateLowColor;
                for (int i = 0; i < numLevels; ++i)
                    newPal.Entries[i + 1] = Color.FromArgb(lookup[i]);
                newPal.Entries[255] = pal.SaturateHighColor;
                setlow = 1; sethi = 254;
                switch (zoom)
                {
                    case 1:
                        {
                            byte* p = (byte*)bd.Scan0;
                            double value;
                            int setVal;
                            int ii = 0;
                            for (int y = 0; y < numRows; ++y)
                            {
                                for (int x = 0; x < numCols; ++x)
                                {
                                    value = data[ii++];
                                    // Out-of-range values go straight to the saturation indices.
                                    // Only in-range values are scaled and clamped, so rounding at
                                    // the ends can never reach index 0 or 255.
                                    if (value < min)
                                        *p++ = 0;
                                    else if (value > max)
                                        *p++ = 255;
                                    else
                                    {
                                        // The cast truncates toward zero, so each index covers a
                                        // slice of values 1/inc wide.
                                        setVal = (int)((value - min2) * inc);
                                        if (setVal < setlow)
                                            setVal = setlow;
                                        else if (setVal > sethi)
                                            setVal = sethi;
                                        *p++ = (byte)setVal;
                                    }
                                }
                                // Skips the row padding so the next source row starts at the next
                                // stride boundary.
                                p += offset;
                            }
                        }
                        break;
                    default:
                        {
                            double value;
                            int setVal;
                            // Each source row is converted once into line and then copied zoom
                            // times vertically, with each index repeated zoom times horizontally.
                            // At zoom 3, a row of indices a, b becomes three bitmap rows of a a a
                            // b b b.
                            byte[] line = new byte[numCols];
                            byte* p = (byte*)bd.Scan0;
                            int ii = 0;
                            for (int y = 0; y < numRows; ++y)
                            {
                                for (int x = 0; x < numCols; ++x)
                                {
                                    value = data[ii++];
                                    if (value < min)
                                        line[x] = 0;
                                    else if (value > max)
                                        line[x] = 255;
                                    else
                                    {
                                        setVal = (int)((value - min2) * inc);
                                        if (setVal < setlow)
                                            setVal = setlow;
                                        else if (setVal > sethi)
                                            setVal = sethi;
                                        line[x] = (byte)setVal;
                                    }
                                }
                                for (int yy = 0; yy < zoom; ++yy)
                                {
                                    for (int xx = 0; xx < numCols; ++xx)
                                    {
                                        byte pixelByte = line[xx];
                                        for (int knt = 0; knt < zoom; ++knt)
                                            *p++ = pixelByte;
                                    }
                                    p += offset;
                                }
                            }
                        }
                        break;
                }
            }
            else
            {
                // no saturation colors
                // palette has 256 entries (0-255)
                // non-saturation colors are palette values 0 to 255
                const int numLevels = 256;
                // Without saturation colors all 256 indices are palette colors, so inc is 256 per
                // range and the origin is min itself. Example: min 0 and max 100 give inc 2.56, so
                // 50 → 128 and 100 → 256, which is clamped to 255. Values outside the range fall
                // to indices 0 and 255, the palette's own end colors.
                inc = numLevels / range;
                double min2 = min;
                int[] lookup = pal.Generate32bppLookupTable(numLevels);
                for (int i = 0; i < numLevels; ++i)
                    newPal.Entries[i] = Color.FromArgb(lookup[i]);
                setlow = 0; sethi = 255;
                switch (zoom)
                {
                    case 1:
                        {
                            byte* p = (byte*)bd.Scan0;
                            double value;
                            int setVal;
                            int ii = 0;
                            for (int y = 0; y < numRows; ++y)
                            {
                                for (int x = 0; x < numCols; ++x)
                                {
                                    value = data[ii++];
                                    if (value < min)
                                        *p++ = 0;
                                    else if (value > max)
                                        *p++ = 255;
                                    else
                                    {
                                        setVal = (int)((value - min2) * inc);
                                        if (setVal < setlow)
                                            setVal = setlow;
                                        else if (setVal > sethi)
                                            setVal = sethi;
                                        *p++ = (byte)setVal;
                                    }
                                }
                                p += offset;
                            }
                        }
                        break;
                    default:
                        {
                            double value;
                            int setVal;
                            byte[] line = new byte[numCols];
                            byte* p = (byte*)bd.Scan0;
                            int ii = 0;
                            for (int y = 0; y < numRows; ++y)
                            {
                                for (int x = 0; x < numCols; ++x)
                                {
                                    value = data[ii++];
                                    if (value < min)
                                        line[x] = 0;
                                    else if (value > max)
                                        line[x] = 255;
                                    else
                                    {
                                        setVal = (int)((value - min2) * inc);
                                        if (setVal < setlow)
                                            setVal = setlow;
                                        else if (setVal > sethi)
                                            setVal = sethi;
                                        line[x] = (byte)setVal;
                                    }
                                }
                                for (int yy = 0; yy < zoom; ++yy)
                                {
                                    for (int xx = 0; xx < numCols; ++xx)
                                    {
                                        byte pixelByte = line[xx];
                                        for (int knt = 0; knt < zoom; ++knt)
                                            *p++ = pixelByte;
                                    }
                                    p += offset;
                                }
                            }
                        }
                        break;
                }
            }
            // Assigning the filled copy back is what makes the new entries take effect on the
            // bitmap.
            b.Palette = newPal;
            b.UnlockBits(bd);
            return b;
        }

        /// <summary>
        /// Generate Bitmap from 2D array
        /// </summary> 
        public static Bitmap Array2D(double[] data, Size size, double min, double max, Palette pal)
        {
            // Convenience overload that draws at zoom 1, one pixel per sample.
            return Array2D(data, size, min, max, pal, 1);
        }
        #endregion
        #region Array


        /// <summary>
        /// Lookup table and its minimum value, cached by the Array overload that takes
        /// refreshBitmapPalette. They are static, so every call of that overload, from any caller,
        /// shares them and may replace them.
        /// </summary>
        static int[] standingBitmapPalette;
        static int standingBitMapPaletteMin;
        /// <summary>
        /// Generate Bitmap from 2D array
        /// </summary> 
        public static unsafe Bitmap Array2D(short[,] data, short min, short max, Palette pal)
        {
            if (data == null) return null;
            // The first dimension is the column (x) and the second the row (y), so data[x, y] is
            // read in row order.
            int numCols = data.GetLength(0);
            int numRows = data.GetLength(1);
            // 32-bit rows have no padding, because four bytes per pixel always meet the four-byte
            // stride alignment. This lets p run straight across row ends.
            Bitmap b = new Bitmap(numCols, numRows, System.Drawing.Imaging.PixelFormat.Format32bppRgb);
            BitmapData bd = b.LockBits(new System.Drawing.Rectangle(0, 0, numCols, numRows), ImageLockMode.WriteOnly, PixelFormat.Format32bppRgb);
            // The range is inclusive, so each integer from min to max gets its own lookup entry.
            // Example: min 100 and max 199 give 100 entries; 150 reads lookup[50], 99 gets the low
            // saturation color and 200 the high one.
            int range = max - min + 1;
            // assumes palette has range number of entries
            if (pal == null)
                pal = CommonPalettes.GrayScaleNoSat;
            // The saturation colors are packed with To8bitRGB into the same int form the lookup
            // table holds, so every pixel is a single int store.
            int saturateLowColor = pal.SaturateLowColor.To8bitRGB();
            int saturateHighColor = pal.SaturateHighColor.To8bitRGB();
            int[] lookup = pal.Generate32bppLookupTable(range);
            int* p = (int*)bd.Scan0;
            for (int y = 0; y < numRows; ++y)
                for (int x = 0; x < numCols; ++x)
                {
                    int value = data[x, y] - min;
                    if (value < 0)
                        *p++ = saturateLowColor;
                    else if (value >= range)
                        *p++ = saturateHighColor;
                    else
                        *p++ = lookup[value];
                }
            b.UnlockBits(bd);
            return b;
        }
        /// <summary>
        /// Generate Bitmap from 1D array
        /// </summary> 
        public static unsafe Bitmap Array<T>(T[] data, Size size, T min, T max, Palette pal)
        {
            // Values of any T pass through Convert.ToInt32, which rounds non-integer types such as
            // double to the nearest integer and throws for types it cannot convert. data must hold
            // at least Width × Height items, read row by row.
            if (data == null) return null;
            int numCols = size.Width;
            int numRows = size.Height;
            Bitmap b = new Bitmap(numCols, numRows, System.Drawing.Imaging.PixelFormat.Format32bppRgb);
            BitmapData bd = b.LockBits(new System.Drawing.Rectangle(0, 0, numCols, numRows), ImageLockMode.WriteOnly, PixelFormat.Format32bppRgb);
            int range = Convert.ToInt32(max) - Convert.ToInt32(min) + 1;
            // assumes palette has range number of entries
            if (pal == null)
                pal = CommonPalettes.GrayScaleNoSat;
            int saturateLowColor = pal.SaturateLowColor.To8bitRGB();
            int saturateHighColor = pal.SaturateHighColor.To8bitRGB();
            int[] lookup = pal.Generate32bppLookupTable(range);
            int* p = (int*)bd.Scan0;
            int ii = 0;
            for (int y = 0; y < numRows; ++y)
                for (int x = 0; x < numCols; ++x)
                {
                    int value = Convert.ToInt32(data[ii++]) - Convert.ToInt32(min);
                    if (value < 0)
                        *p++ = saturateLowColor;
                    else if (value >= range)
                        *p++ = saturateHighColor;
                    else
                        *p++ = lookup[value];
                }
            b.UnlockBits(bd);
            return b;
        }
        /// <summary>
        /// Generate Bitmap from 1D array
        /// </summary> 
        public static unsafe Bitmap Array<T>(T[] data, Bitmap bm, T min, T max, Palette pal)
        {
            // Writes into the caller's bitmap in place and returns that same instance, so no
            // bitmap is allocated per call. The whole bitmap area is overwritten, with its bits
            // locked as 32-bit RGB.
            if (data == null) return null;
            Size size = bm.Size;
            int numCols = size.Width;
            int numRows = size.Height;
            BitmapData bd = bm.LockBits(new System.Drawing.Rectangle(0, 0, numCols, numRows), ImageLockMode.WriteOnly, PixelFormat.Format32bppRgb);
            int range = Convert.ToInt32(max) - Convert.ToInt32(min) + 1;
            // assumes palette has range number of entries
            if (pal == null)
                pal = CommonPalettes.GrayScaleNoSat;
            int saturateLowColor = pal.SaturateLowColor.To8bitRGB();
            int saturateHighColor = pal.SaturateHighColor.To8bitRGB();
            int[] lookup = pal.Generate32bppLookupTable(range);
            int* p = (int*)bd.Scan0;
            int ii = 0;
            for (int y = 0; y < numRows; ++y)
                for (int x = 0; x < numCols; ++x)
                {
                    int value = Convert.ToInt32(data[ii++]) - Convert.ToInt32(min);
                    if (value < 0)
                        *p++ = saturateLowColor;
                    else if (value >= range)
                        *p++ = saturateHighColor;
                    else
                        *p++ = lookup[value];
                }
            bm.UnlockBits(bd);
            return bm;
        }
        /// <summary>
        /// Generate Bitmap from 1D array
        /// </summary> 
        public static unsafe Bitmap Array<T>(T[] data, Bitmap bmIn, T min, T max, Palette pal, bool refreshBitmapPalette)
        {
            if (data == null) return null;
            Size size = bmIn.Size;
            int numCols = size.Width;
            int numRows = size.Height;
            BitmapData bd = bmIn.LockBits(new System.Drawing.Rectangle(0, 0, numCols, numRows), ImageLockMode.WriteOnly, PixelFormat.Format32bppRgb);

            // assumes palette has range number of entries
            if (pal == null)
                pal = CommonPalettes.GrayScaleNoSat;
            int saturateLowColor = pal.SaturateLowColor.To8bitRGB();
            int saturateHighColor = pal.SaturateHighColor.To8bitRGB();
            // The table is rebuilt only on the first call or when refreshBitmapPalette is true.
            // Otherwise the cached table and minimum from an earlier call are used, and this
            // call's min, max and palette colors for the table are ignored, though pal still
            // supplies the saturation colors.
            if ((standingBitmapPalette == null) | refreshBitmapPalette)
            {
                int range = Convert.ToInt32(max) - Convert.ToInt32(min) + 1;
                standingBitMapPaletteMin = Convert.ToInt32(min);
                standingBitmapPalette = pal.Generate32bppLookupTable(range);
            }
            int* p = (int*)bd.Scan0;
            int ii = 0;
            for (int y = 0; y < numRows; ++y)
                for (int x = 0; x < numCols; ++x)
                {
                    // Values are classified against the cached minimum and the cached table's
                    // length, not against this call's min and max.
                    int value = Convert.ToInt32(data[ii++]) - Convert.ToInt32(standingBitMapPaletteMin);
                    if (value < 0)
                        *p++ = saturateLowColor;
                    else if (value >= standingBitmapPalette.Length)
                        *p++ = saturateHighColor;
                    else
                        *p++ = standingBitmapPalette[value];
                }
            bmIn.UnlockBits(bd);
            return bmIn;
        }
        #endregion
        #region Histograms

        /// <summary>
        /// Bins the data and draws bars growing rightward with HistogramRight. It then rotates 270
        /// degrees clockwise, so the result is bins wide and height tall, with bars rising from the
        /// bottom and the first bin at the left.
        /// </summary>
        public static Bitmap Histogram(double[] data, double min, double max, int bins, int height)
        {
            HistogramResult hs = Histograms.Histogram.BinData(data, min, max, bins, false);
            Bitmap bm = HistogramRight(null, hs.bin, height, histForeColor, histBackColor);
            bm.RotateFlip(RotateFlipType.Rotate270FlipNone);
            return bm;
        }
        /// <summary>
        /// Same as the double overload, but binning goes through the short overload of BinData.
        /// </summary>
        public static Bitmap Histogram(short[] data, short min, short max, int bins, int height)
        {
            HistogramResult hs = Histograms.Histogram.BinData(data, min, max, bins, false);
            Bitmap bm = HistogramRight(null, hs.bin, height, histForeColor, histBackColor);
            bm.RotateFlip(RotateFlipType.Rotate270FlipNone);
            return bm;
        }
        /// <summary>
        /// Default bar and background colors for the Histogram methods. A non-empty background
        /// turns on clearing and edge blending in the drawing methods.
        /// </summary>
        static Color histForeColor = Color.Blue;
        static Color histBackColor = Color.White;

        /// <summary>
        /// Draws one horizontal bar per count: row x shows bin x, and its bar starts at column 0
        /// and extends right. The bitmap is therefore height pixels wide and counts.Length rows
        /// tall. A supplied bitmap must be at least that large or an ArgumentException is thrown,
        /// and only its top-left region is locked and drawn.
        /// </summary>
        public static unsafe Bitmap HistogramRight(Bitmap bm, int[] counts, int height, Color foreground, Color background)
        {
            int width = counts.Length;
            if (bm == null)
                bm = new Bitmap(height, width, PixelFormat.Format32bppRgb);
            else
            {
                if (bm.Height < width || bm.Width < height) throw new ArgumentException("bitmap not big enough for histogram");
            }
            // get max count to determine scale
            int max = counts[0];
            for (int i = 1; i < width; i++)
                if (max < counts[i]) max = counts[i];

            BitmapData bd = bm.LockBits(new System.Drawing.Rectangle(0, 0, height, width), ImageLockMode.WriteOnly, System.Drawing.Imaging.PixelFormat.Format32bppRgb);
            // Stride counted in ints, since each pixel is one 32-bit int.
            int offset = bd.Stride / 4;
            // Color.IsEmpty is true only for Color.Empty. Passing Color.Empty therefore skips both
            // the background clear and edge blending, and existing pixels stay visible behind the
            // bars.
            bool doBlending = !background.IsEmpty;
            int foreArgbColor = foreground.ToArgb();
            int backArgbColor = background.ToArgb();

            double ratio = (double)height / (double)max;
            //  clear
            if (doBlending)
            {
                int* p = (int*)bd.Scan0;
                for (int i = 0; i < width * height; i++)
                    *p++ = backArgbColor;
            }
            for (int x = 0; x < width; ++x)
            {
                int y = 0;
                // Row x begins x × offset ints after Scan0, and y indexes columns along that row.
                int* p = (int*)bd.Scan0 + (x * offset);
                // Zero counts draw nothing, so a row with count 0 keeps the background, or its old
                // pixels when blending is off.
                if (counts[x] != 0)
                {
                    // Bars are whole pixels plus one blended edge pixel. Example: height 100 and a
                    // largest count of 40 give ratio 2.5. A count of 13 reaches 32.5, so pixels 0
                    // to 31 get the foreground and pixel 32 is mixed half and half; blue over
                    // white yields (127, 127, 255).
                    int right = (int)(counts[x] * ratio);
                    // A full-length bar fills the row and skips blending, which would otherwise
                    // write the pixel just past the row's end. The largest count always takes this
                    // path, since its product is exactly height.
                    if (right >= height)
                    {
                        for (; y < height; ++y)
                        {
                            *(p + y) = foreArgbColor;
                        }
                        continue;
                    }
                    while (y < right)
                    {
                        *(p + y) = foreArgbColor;
                        ++y;
                    }
                    if (doBlending)
                    {
                        double fractionf = counts[x] * ratio - right;
                        double fractionb = 1 - fractionf;
                        if (fractionf > 0)
                        {
                            byte r = (byte)((foreground.R * fractionf) + (background.R * fractionb));
                            byte g = (byte)((foreground.G * fractionf) + (background.G * fractionb));
                            byte b = (byte)((foreground.B * fractionf) + (background.B * fractionb));
                            *(p + y) = Color.FromArgb(r, g, b).ToArgb();
                        }
                    }
                }
            }
            bm.UnlockBits(bd);
            return bm;
        }

        /// <summary>
        /// Mirrors HistogramRight: bars are anchored at the right edge (column height − 1) and grow
        /// leftward. Rows are reversed, so row 0 shows the last bin.
        /// </summary>
        public static unsafe Bitmap HistogramLeft(Bitmap bm, int[] counts, int height, Color foreground, Color background)
        {
            int width = counts.Length;
            if (bm == null)
                bm = new Bitmap(height, width, PixelFormat.Format32bppRgb);
            else
            {
                if (bm.Height < width || bm.Width < height) throw new ArgumentException("bitmap not big enough for histogram");
            }
            // get max count to determine scale
            int max = counts[0];
            for (int i = 1; i < width; i++)
                if (max < counts[i]) max = counts[i];

            BitmapData bd = bm.LockBits(new System.Drawing.Rectangle(0, 0, height, width), ImageLockMode.WriteOnly, System.Drawing.Imaging.PixelFormat.Format32bppRgb);
            int offset = bd.Stride / 4;
            bool doBlending = !background.IsEmpty;
            int foreArgbColor = foreground.ToArgb();
            int backArgbColor = background.ToArgb();

            double ratio = (double)height / (double)max;
            //  clear
            if (doBlending)
            {
                int* p = (int*)bd.Scan0;
                for (int i = 0; i < width * height; i++)
                    *p++ = backArgbColor;
            }
            for (int x = 0; x < width; ++x)
            {
                int bx = width - 1 - x;
                int bright = counts[bx];
                if (bright != 0)
                {
                    int* p = (int*)bd.Scan0 + (x * offset);
                    int top = 0;
                    int right = (int)(bright * ratio);
                    if (right >= height)
                    {
                        for (; top < height; ++top)
                        {
                            *(p + top) = foreArgbColor;
                        }
                    }
                    else
                    {
                        // The bar covers columns top to height − 1, and the blended pixel sits
                        // just left of it at top − 1. Example: height 100 and a bar of 32.5 pixels
                        // give right 32 and top 68, so columns 68 to 99 are foreground and column
                        // 67 is blended.
                        top = height - right;
                        if (doBlending)
                        {
                            double fractionf = bright * ratio - right;
                            double fractionb = 1 - fractionf;
                            if (fractionf > 0)
                            {
                                byte r = (byte)((foreground.R * fractionf) + (background.R * fractionb));
                                byte g = (byte)((foreground.G * fractionf) + (background.G * fractionb));
                                byte b = (byte)((foreground.B * fractionf) + (background.B * fractionb));
                                *(p + (top - 1)) = Color.FromArgb(r, g, b).ToArgb();
                            }
                        }
                        while (top < height)
                        {
                            *(p + top) = foreArgbColor;
                            ++top;
                        }
                    }
                }
            }
            bm.UnlockBits(bd);
            return bm;
        }

        /// <summary>
        /// Draws vertical bars directly, one column per bin, rising from the bottom row. The bitmap
        /// is counts.Length wide and height tall, while the other two methods swap the axes.
        /// </summary>
        public static unsafe Bitmap HistogramUp(Bitmap bm, int[] counts, int height, Color foreground, Color background)
        {
            int width = counts.Length;
            if (bm == null)
                bm = new Bitmap(width, height, PixelFormat.Format32bppRgb);
            else
            {
                if (bm.Height < height || bm.Width < width) throw new ArgumentException("bitmap not big enough for histogram");
            }
            // get max count to determine scale
            int max = counts[0];
            for (int i = 1; i < width; i++)
                if (max < counts[i]) max = counts[i];

            BitmapData bd = bm.LockBits(new System.Drawing.Rectangle(0, 0, width, height), ImageLockMode.WriteOnly, System.Drawing.Imaging.PixelFormat.Format32bppRgb);
            int offset = bd.Stride / 4;
            bool doBlending = !background.IsEmpty;
            int foreArgbColor = foreground.ToArgb();
            int backArgbColor = background.ToArgb();

            double ratio = (double)height / (double)max;
            //  clear
            if (doBlending)
            {
                int* p = (int*)bd.Scan0;
                for (int i = 0; i < width * height; i++)
                    *p++ = backArgbColor;
            }
            for (int x = 0; x < width; ++x)
            {
                int y = 0;
                // p points at column x of the first row; row r of that column is p + r × offset. y
                // counts up from the bottom through row height − y − 1.
                int* p = (int*)bd.Scan0 + (x);
                if (counts[x] != 0)
                {
                    int top = (int)(counts[x] * ratio);
                    if (top >= height)
                    {
                        for (; y < height; ++y)
                        {
                            *(p + (height - y - 1) * offset) = foreArgbColor;
                        }
                        continue;
                    }
                    while (y < top)
                    {
                        *(p + (height - y - 1) * offset) = foreArgbColor;
                        ++y;
                    }
                    if (doBlending)
                    {
                        double fractionf = counts[x] * ratio - top;
                        double fractionb = 1 - fractionf;
                        // After the loop y equals top, so the blended pixel lands in the row just
                        // above the bar.
                        if (fractionf > 0)
                        {
                            byte r = (byte)((foreground.R * fractionf) + (background.R * fractionb));
                            byte g = (byte)((foreground.G * fractionf) + (background.G * fractionb));
                            byte b = (byte)((foreground.B * fractionf) + (background.B * fractionb));
                            *(p + (height - y - 1) * offset) = Color.FromArgb(r, g, b).ToArgb();
                        }
                    }
                }
            }
            bm.UnlockBits(bd);
            return bm;
        }
        #endregion
        #region Utility

        /// <summary>
        /// Draws the source onto a new 32-bit RGB bitmap of the same pixel size, giving a copy that
        /// the pointer-based methods can lock as 32-bit. The source is left unchanged and the
        /// caller owns the copy.
        /// </summary>
        public static Bitmap ConvertTo32bpp(Bitmap source)
        {
            Bitmap b = new Bitmap(source.Width, source.Height, PixelFormat.Format32bppRgb);
            using (Graphics gr = Graphics.FromImage(b))
                gr.DrawImage(source, 0, 0);
            return b;
        }

        /// <summary>
        /// Locking the source as 32-bit RGB lets GDI+ convert other formats while reading. Each
        /// pixel's color is copied with its alpha replaced, and Color.FromArgb throws
        /// ArgumentException for an alpha outside 0 to 255.
        /// </summary>
        public static unsafe Bitmap GenerateAlphaBitmap(Bitmap bm, int alpha)
        {
            Size size = bm.Size;
            int nPixels = size.Width * size.Height;
            Bitmap b = new Bitmap(size.Width, size.Height, PixelFormat.Format32bppArgb);
            BitmapData bdin = bm.LockBits(new Rectangle(0, 0, size.Width, size.Height), ImageLockMode.ReadOnly, PixelFormat.Format32bppRgb);
            BitmapData bdout = b.LockBits(new Rectangle(0, 0, size.Width, size.Height), ImageLockMode.WriteOnly, PixelFormat.Format32bppArgb);
            int* pin = (int*)bdin.Scan0;
            int* pout = (int*)bdout.Scan0;
            // Both bitmaps are 32-bit with unpadded rows, so one flat loop over width × height
            // pixels covers both.
            for (int i = 0; i < nPixels; ++i)
            {
                Color c = Color.FromArgb(*pin++);
                *pout++ = Color.FromArgb(alpha, c).ToArgb();
            }
            bm.UnlockBits(bdin);
            b.UnlockBits(bdout);
            return b;
        }

        /// <summary>
        /// Decodes packed 4:2:2 data, where each four bytes U, Y0, V, Y1 describe two pixels, into
        /// three bytes per pixel in blue, green, red order, the memory order of 24-bit GDI+
        /// bitmaps. Locking uses the target's own pixel format, so writes line up only for a 24-bit
        /// target. yuv must hold 2 × colCount × rowCount bytes.
        /// </summary>
        public static unsafe void YUVY422_to_RGB24(Byte[] yuv, int colCount, int rowCount, ref Bitmap targetBitmap)
        {
            var rect = new Rectangle(0, 0, targetBitmap.Width, targetBitmap.Height);
            BitmapData bmpData = targetBitmap.LockBits(rect, ImageLockMode.ReadWrite, targetBitmap.PixelFormat);
            var tPtrS = ((byte*)bmpData.Scan0.ToPointer());

            int y, uy, vy, i = 0, c;
            // Only a target of exactly colCount by rowCount is handled. Any other size unlocks the
            // bits first and then throws NotImplementedException, so the bitmap is not left
            // locked.
            if (targetBitmap.Width == colCount && targetBitmap.Height == rowCount)
            {
                // full image
                for (uint aj = 0; aj < rowCount; ++aj)
                {
                    // Each row starts at its own stride boundary because 24-bit rows may be
                    // padded, while the input index i keeps running across rows.
                    tPtrS = (byte*)bmpData.Scan0.ToPointer() + aj * bmpData.Stride;
                    // V for the first pixel of a row is read ahead from the row's first group.
                    // After that, the first pixel of each pair uses the V held from the previous
                    // pair and the second pixel uses the current one.
                    vy = yuv[i + 2] - 128;
                    // Pixels are handled in pairs, so an odd colCount leaves the last column
                    // unwritten.
                    for (uint ai = 0; ai < colCount / 2; ++ai)
                    {
                        uy = yuv[i++] - 128;
                        // Integer BT.601 conversion with 8 fractional bits: c is 298 × (Y − 16),
                        // and each channel adds its chroma terms plus 128 for rounding, shifts
                        // right by 8 and clamps to 0–255. Example: Y 235 with U and V at 128 gives
                        // c 65262, so every channel is (65262 + 128) >> 8 = 255, white; Y 16 gives
                        // 0, black.
                        c = (yuv[i++] - 16) * 298;
                        y = ((c + 516 * uy + 128) >> 8);
                        *tPtrS++ = (byte)Math.Min(Math.Max(y, 0), 255);
                        y = ((c - 100 * uy - 208 * vy + 128) >> 8);
                        *tPtrS++ = (byte)Math.Min(Math.Max(y, 0), 255);
                        y = ((c + 409 * vy + 128) >> 8);
                        *tPtrS++ = (byte)Math.Min(Math.Max(y, 0), 255);
                        vy = yuv[i++] - 128;
                        c = (yuv[i++] - 16) * 298;
                        y = c + 516 * uy + 128;
                        *tPtrS++ = (byte)Math.Min(Math.Max(y >> 8, 0), 255);
                        y = ((c - 100 * uy - 208 * vy + 128));
                        *tPtrS++ = (byte)Math.Min(Math.Max(y >> 8, 0), 255);
                        y = c + 409 * vy + 128;
                        *tPtrS++ = (byte)Math.Min(Math.Max(y >> 8, 0), 255);
                    }
                }
            }
            else
            {
                targetBitmap.UnlockBits(bmpData);
                throw new NotImplementedException();
            }
            targetBitmap.UnlockBits(bmpData);
        }
        /// <summary>
        /// Same decoding as YUVY422_to_RGB24, but writes four bytes per pixel with alpha 255, for a
        /// 32-bit target.
        /// </summary>
        public static unsafe void YUVY422_to_ARGB32(Byte[] yuv, int colCount, int rowCount, ref Bitmap targetBitmap)
        {
            var rect = new Rectangle(0, 0, targetBitmap.Width, targetBitmap.Height);
            BitmapData bmpData = targetBitmap.LockBits(rect, ImageLockMode.ReadWrite, targetBitmap.PixelFormat);
            var tPtrS = ((byte*)bmpData.Scan0.ToPointer());

            int y, uy, vy, i = 0, c;
            if (targetBitmap.Width == colCount && targetBitmap.Height == rowCount)
            {
                // full image
                for (uint aj = 0; aj < rowCount; ++aj)
                {
                    // The output pointer is not reset per row here. 32-bit rows carry no padding,
                    // so continuous writing places each row right after the previous one.
                    vy = yuv[i + 2] - 128;
                    for (uint ai = 0; ai < colCount / 2; ++ai)
                    {
                        uy = yuv[i++] - 128;
                        c = (yuv[i++] - 16) * 298;
                        y = ((c + 516 * uy + 128) >> 8);
                        *tPtrS++ = (byte)Math.Min(Math.Max(y, 0), 255);
                        y = ((c - 100 * uy - 208 * vy + 128) >> 8);
                        *tPtrS++ = (byte)Math.Min(Math.Max(y, 0), 255);
                        y = ((c + 409 * vy + 128) >> 8);
                        *tPtrS++ = (byte)Math.Min(Math.Max(y, 0), 255);
                        *tPtrS++ = 255;
                        vy = yuv[i++] - 128;
                        c = (yuv[i++] - 16) * 298;
                        y = c + 516 * uy + 128;
                        *tPtrS++ = (byte)Math.Min(Math.Max(y >> 8, 0), 255);
                        y = ((c - 100 * uy - 208 * vy + 128));
                        *tPtrS++ = (byte)Math.Min(Math.Max(y >> 8, 0), 255);
                        y = c + 409 * vy + 128;
                        *tPtrS++ = (byte)Math.Min(Math.Max(y >> 8, 0), 255);
                        *tPtrS++ = 255;
                    }
                }
            }
            else
            {
                targetBitmap.UnlockBits(bmpData);
                throw new NotImplementedException();
            }
            targetBitmap.UnlockBits(bmpData);
        }


        /// <summary>
        /// Converts 16-bit RGB565 pixels, stored low byte first, into 32-bit blue, green, red,
        /// alpha bytes with alpha 255. rgb must hold 2 × colCount × rowCount bytes, and the target
        /// must be exactly colCount by rowCount.
        /// </summary>
        public static unsafe void RGB565_to_ARGB32(Byte[] rgb, int colCount, int rowCount, ref Bitmap targetBitmap)
        {
            var rect = new Rectangle(0, 0, targetBitmap.Width, targetBitmap.Height);
            BitmapData bmpData = targetBitmap.LockBits(rect, ImageLockMode.ReadWrite, targetBitmap.PixelFormat);

            // We know that our image is RGB565
            UInt16 c;
            int red, green, blue, i = 0;
            if (targetBitmap.Width == colCount && targetBitmap.Height == rowCount)
            {
                // full image
                for (int aj = 0; aj < rowCount; ++aj)
                {
                    // Each row is addressed from Scan0 by stride, while i advances two input bytes
                    // per pixel across all rows.
                    var tPtrS = ((byte*)bmpData.Scan0.ToPointer());
                    tPtrS += aj * bmpData.Stride;

                    for (int ai = 0; ai < colCount; ++ai)
                    {
                        byte r1 = rgb[i];
                        // Example: bytes 0x1F then 0xF8 give c 0xF81F, so red is 31 << 3 = 248,
                        // green 0 and blue 31 << 3 = 248. Channels are scaled by shifting alone,
                        // so red and blue peak at 248 and green at 252, not 255.
                        c = (UInt16)(((rgb[i + 1] << 8) | r1));
                        red = ((c & 0xF800) >> 11) << 3;
                        green = ((c & 0x7E0) >> 5) << 2;
                        blue = ((c & 0x1F)) << 3;
                        *tPtrS++ = (Byte)blue;
                        *tPtrS++ = (Byte)green;
                        *tPtrS++ = (Byte)red;
                        *tPtrS++ = 255;

                        i += 2;
                    }
                }
            }
            else
            {
                // Unlocking before the throw leaves the bitmap usable for the caller.
                targetBitmap.UnlockBits(bmpData);
                throw new NotImplementedException();
            }
            targetBitmap.UnlockBits(bmpData);
        }
        #endregion
    }
}
