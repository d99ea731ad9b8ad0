using System;
using Selmetra.Thermography.IRAccess.ProtocolBuffers;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using OpenCvSharp;
namespace Selmetra.Thermography.IRAccess.Utilities
{
    /// <summary>
    /// Holds only static helpers. It derives from AxHost so it can reach AxHost's protected
    /// members, and the empty-class-ID constructor exists only to satisfy the base class.
    /// </summary>
    public abstract class BitmapUtilities : System.Windows.Forms.AxHost
    {
        /// <summary>
        /// Draw circles on the bitmap.
        /// </summary>
        /// <param name="img">In place bitmap.</param>
        /// <param name="circles">Circles to draw.</param>
        /// <param name="pen">Pen to use to draw the circles.</param>
        public static Bitmap DrawCirclesOnBitmap(Bitmap img, CircleSegment[] circles, Pen pen = null)
        {
            // A pen passed in by the caller stays owned by the caller. Only a pen created here is
            // disposed below.
            Pen p = pen;
            if (p == null)
            {
                p = new Pen(Color.White);
            }
            using (Graphics gr = Graphics.FromImage(img))
            {
                foreach (CircleSegment cs in circles)
                {
                    CircleSegment c = cs;
                    // Converts a center and radius into a bounding box. For example, center (50.7,
                    // 20.2) with radius 10.5 gives x=40, y=9, w=21, h=21, because each cast
                    // truncates toward zero.
                    Rectangle rect = new Rectangle((int)(c.Center.X - c.Radius), (int)(c.Center.Y - c.Radius), (int)(c.Radius * 2), (int)(c.Radius * 2));
                    gr.DrawEllipse(p, rect);
                }
            }

            // Disposes only the default white pen made above. A caller's pen is never disposed
            // here.
            if (p != pen)
            {
                p.Dispose();
                p = null;
            }

            // The same bitmap that was passed in is returned, now drawn on. No copy is made.
            return img;
        }

        protected BitmapUtilities() : base("")
        {
        }

        /// <summary>
        /// Function to convert a bitmap from one format to another.  This is necessary because the demosaicing
        /// code only offers a few options and IR Access needs to support many displays so that it can be used
        /// by customers.
        /// </summary>
        /// <param name="src">src bitmap</param>
        /// <param name="fmt">the new format</param>
        /// <returns>The converted bitmap.</returns>
        public static Bitmap ConvertFormat(Bitmap src, PixelFormat fmt)
        {
            // Convert to a format supported by the display.
            Bitmap convertedBmp = new Bitmap(src.Width, src.Height, fmt);

            using (Graphics g = Graphics.FromImage(convertedBmp))
            {
                g.DrawImageUnscaled(src, new System.Drawing.Point(0, 0));
            }

            return convertedBmp;
        }

        /// <summary>
        /// Convert from RGB to ARGB.  Special code because the .Net framework doesn't appear to offer
        /// a native set of tools to perform the conversion,
        /// </summary>
        public static void RGB_to_ARGB32(byte[] rgb, int colCount, int rowCount, out Bitmap targetBitmap)
        {
            // The input is packed R,G,B with 3 bytes per pixel and no row padding, so rgb must
            // hold at least colCount*rowCount*3 bytes. The output is B,G,R,A in memory, which is
            // how GDI+ lays out Format32bppArgb.
            Rectangle rect = new Rectangle(0, 0, colCount, rowCount);
            Bitmap bmp = new Bitmap(colCount, rowCount, PixelFormat.Format32bppArgb);
            BitmapData bmpData = bmp.LockBits(rect, ImageLockMode.ReadWrite, bmp.PixelFormat);
            unsafe
            {
                int rgbIndex = 0;
                for (int R = 0; R < rowCount; R++)
                {
                    // Each row starts at Scan0 + R*Stride because the bitmap's rows can be padded.
                    // The input index, by contrast, runs on continuously across rows.
                    byte* row = (byte*)bmpData.Scan0.ToPointer();
                    row += R * bmpData.Stride;
                    for (int C = 0; C < colCount; C++)
                    {
                        byte r = rgb[rgbIndex];
                        byte g = rgb[rgbIndex + 1];
                        byte b = rgb[rgbIndex + 2];
                        *row++ = b;
                        *row++ = g;
                        *row++ = r;
                        *row++ = 255;
                        rgbIndex += 3;
                    }
                }
            }
            bmp.UnlockBits(bmpData);
            targetBitmap = bmp;
        }

        /// <summary>
        /// Convert from ABGR to ARGB32.  Special code because the .Net framework doesn't appear to offer
        /// a native set of tools to perform the conversion,
        /// </summary>
        public static void ABGR32_to_ARGB32Bmp(int[][] ARGB32, int colCount, int rowCount, out Bitmap targetBitmap)
        {
            // Each int is read as 0x??RRGGBB, and its top byte is ignored. The jagged array is
            // indexed [row][column].
            Rectangle rect = new Rectangle(0, 0, colCount, rowCount);
            Bitmap bmp = new Bitmap(colCount, rowCount, PixelFormat.Format32bppArgb);
            BitmapData bmpData = bmp.LockBits(rect, ImageLockMode.ReadWrite, bmp.PixelFormat);
            unsafe
            {
                for (int R = 0; R < rowCount; R++)
                {
                    byte* row = (byte*)bmpData.Scan0.ToPointer();
                    row += R * bmpData.Stride;
                    for (int C = 0; C < colCount; C++)
                    {
                        int argb = ARGB32[R][C];
                        int R1 = ((argb >> 16) & 0xFF);
                        int G1 = ((argb >> 8) & 0xFF);
                        int B1 = (argb & 0xFF);

                        *row++ = (byte)B1;
                        *row++ = (byte)G1;
                        *row++ = (byte)R1;
                        *row++ = 255;
                    }

                }
            }
            bmp.UnlockBits(bmpData);
            targetBitmap = bmp;
        }

        /// <summary>
        /// Same conversion as above, but this 2D array is indexed [column, row], so its first
        /// dimension must be at least colCount.
        /// </summary>
        public static void ABGR32_to_ARGB32Bmp(int[,] ARGB32, int colCount, int rowCount, out Bitmap targetBitmap)
        {
            Rectangle rect = new Rectangle(0, 0, colCount, rowCount);
            Bitmap bmp = new Bitmap(colCount, rowCount, PixelFormat.Format32bppArgb);
            BitmapData bmpData = bmp.LockBits(rect, ImageLockMode.ReadWrite, bmp.PixelFormat);
            unsafe
            {
                for (int R = 0; R < rowCount; R++)
                {
                    byte* row = (byte*)bmpData.Scan0.ToPointer();
                    row += R * bmpData.Stride;
                    for (int C = 0; C < colCount; C++)
                    {
                        int argb = ARGB32[C, R];
                        int R1 = ((argb >> 16) & 0xFF);
                        int G1 = ((argb >> 8) & 0xFF);
                        int B1 = (argb & 0xFF);

                        *row++ = (byte)B1;
                        *row++ = (byte)G1;
                        *row++ = (byte)R1;
                        *row++ = 255;
                    }

                }
            }
            bmp.UnlockBits(bmpData);
            targetBitmap = bmp;
        }

        /// <summary>
        /// A 32bpp ARGB bitmap of RGB565 pixels (two bytes each, low byte first) whose rows lie
        /// sourceStride bytes apart in data. 16-bit GDI+ bitmaps cannot be locked or drawn on
        /// under libgdiplus (Mono), so RGB565 payloads are widened here instead. Rows the data
        /// does not reach stay transparent black.
        /// </summary>
        public static unsafe Bitmap BitmapFromRGB565(byte[] data, int width, int height, int sourceStride)
        {
            Bitmap bmp = new Bitmap(width, height, PixelFormat.Format32bppArgb);
            BitmapData bmpData = bmp.LockBits(new Rectangle(0, 0, width, height), ImageLockMode.WriteOnly, PixelFormat.Format32bppArgb);
            try
            {
                for (int y = 0; y < height; y++)
                {
                    uint* row = (uint*)((byte*)bmpData.Scan0.ToPointer() + y * bmpData.Stride);
                    for (int x = 0; x < width; x++)
                    {
                        int i = y * sourceStride + 2 * x;
                        if (data == null || i + 1 >= data.Length)
                        {
                            row[x] = 0;
                            continue;
                        }
                        ushort c = (ushort)(data[i] | (data[i + 1] << 8));
                        row[x] = 0xFF000000u | ((uint)RGB565Red(c) << 16) | ((uint)RGB565Green(c) << 8) | RGB565Blue(c);
                    }
                }
            }
            finally
            {
                bmp.UnlockBits(bmpData);
            }
            return bmp;
        }

        /// <summary>
        /// The pixels of an image of any pixel format as RGB565 values, row after row with no
        /// padding (width x height entries). Counterpart of BitmapFromRGB565: 8-bit channels lose
        /// their low bits, so a widened pixel packs back to the same value.
        /// </summary>
        public static unsafe ushort[] ToRGB565(Image image)
        {
            Bitmap bmp = image as Bitmap ?? new Bitmap(image);
            int width = bmp.Width, height = bmp.Height;
            ushort[] r = new ushort[width * height];
            BitmapData bmpData = bmp.LockBits(new Rectangle(0, 0, width, height), ImageLockMode.ReadOnly, PixelFormat.Format32bppArgb);
            try
            {
                for (int y = 0; y < height; y++)
                {
                    uint* row = (uint*)((byte*)bmpData.Scan0.ToPointer() + y * bmpData.Stride);
                    for (int x = 0; x < width; x++)
                    {
                        uint p = row[x];
                        r[y * width + x] = (ushort)((((p >> 16) & 0xF8) << 8) | (((p >> 8) & 0xFC) << 3) | ((p & 0xF8) >> 3));
                    }
                }
            }
            finally
            {
                bmp.UnlockBits(bmpData);
            }
            return r;
        }

        private static readonly bool RunsOnMono = Type.GetType("Mono.Runtime") != null;

        /// <summary>
        /// The pixel format to draw a requested bitmap in: 16-bit formats cannot be drawn on or
        /// locked under libgdiplus (Mono), so there 32bpp ARGB stands in for them; elsewhere the
        /// requested format is kept.
        /// </summary>
        public static PixelFormat DrawablePixelFormat(PixelFormat requested)
        {
            if (RunsOnMono)
            {
                switch (requested)
                {
                    case PixelFormat.Format16bppRgb565:
                    case PixelFormat.Format16bppRgb555:
                    case PixelFormat.Format16bppArgb1555:
                    case PixelFormat.Format16bppGrayScale:
                        return PixelFormat.Format32bppArgb;
                }
            }
            return requested;
        }

        // 5- and 6-bit fields widened to 8 bits with their top bits repeated, so white stays 255.
        private static byte RGB565Red(ushort c) { int v = (c >> 11) & 0x1F; return (byte)((v << 3) | (v >> 2)); }
        private static byte RGB565Green(ushort c) { int v = (c >> 5) & 0x3F; return (byte)((v << 2) | (v >> 4)); }
        private static byte RGB565Blue(ushort c) { int v = c & 0x1F; return (byte)((v << 3) | (v >> 2)); }

        /// <summary>
        /// Convert 16-bit pixel data in RGB565 format, into the .Net internal representation,
        /// ARGB32.
        /// </summary>
        public static void RGB565_to_ARGB32(byte[] rgb, int colCount, int rowCount, ref Bitmap targetBitmap)
        {
            Rectangle rect = new Rectangle(0, 0, colCount, rowCount);
            BitmapData bmpData = targetBitmap.LockBits(rect, ImageLockMode.ReadWrite, targetBitmap.PixelFormat);
            unsafe
            {
                int rgbIndex = 0;

                // For each line in the image ...
                for (int rowIndex = 0; rowIndex < rowCount; rowIndex++)
                {
                    byte* row = (byte*)bmpData.Scan0.ToPointer();
                    row += rowIndex * bmpData.Stride;
                    // For each pixel in the line
                    for (int colIndex = 0; colIndex < colCount; colIndex++)
                    {
                        // Get the current pixel. Each pixel is 2 bytes
                        byte lsb = rgb[rgbIndex];
                        byte msb = rgb[rgbIndex + 1];
                        // Each pixel is little-endian. For example, bytes 0x1F,0xF8 give 0xF81F,
                        // which is red 31, green 0 and blue 31.
                        ushort rgbPixel = (ushort)((msb << 8) | lsb);
                        // Split up the pixel. The order is (MSB..LSB) R:5->G:6->B:5
                        int redPixelIntensity = ((rgbPixel >> 11) & 0x1F) << 3;
                        int greenPixelIntensity = ((rgbPixel >> 5) & 0x3F) << 2;
                        int bluePixelIntensity = (rgbPixel & 0x1F) << 3;

                        // 8 bit format to display (B->G->R)
                        *row++ = (byte)bluePixelIntensity;
                        *row++ = (byte)greenPixelIntensity;
                        *row++ = (byte)redPixelIntensity;
                        *row++ = 255; //255 is full opacity

                        // Advance the input by 2 since the incoming format is 16 bits
                        rgbIndex += 2;
                    }
                }
            }
            targetBitmap.UnlockBits(bmpData);
        }

        /// <summary>
        /// Converts from gdi+ bitmap to requested type.
        /// </summary>
        /// <param name="bmp">Bitmap to convert.  Note this can be set to null</param>
        /// <param name="requiredType">BITMAP_OBJECT_TYPE of the framework. in this framework, Supported type are only BITMAP_OBJECT_TYPE.WPF_IMAGESOURCE/BITMAP_OBJECT_TYPE.NET_BITMAP/BITMAP_OBJECT_TYPE.DEFAULT/BITMAP_OBJECT_TYPE.DEFAULT.
        /// If the undefined or default was specified as "requiredType", defaultType will be used</param>
        /// <param name="defaultType">Used when the "requiredType" was undefined or default</param>
        /// <returns>converted object</returns>
        public static object ConvertBitmap2SpecifiedType(Bitmap bmp, BITMAP_OBJECT_TYPE requiredType, BITMAP_OBJECT_TYPE defaultType)
        {
            BITMAP_OBJECT_TYPE actual = (requiredType == BITMAP_OBJECT_TYPE.DEFAULT || !Enum.IsDefined(typeof(BITMAP_OBJECT_TYPE), requiredType)) ? defaultType : requiredType;
            object retBmp = null;
            try
            {
                switch (actual)
                {
                    case BITMAP_OBJECT_TYPE.STDOLE_PICTURE:
                        throw new NotSupportedException("ConvertBitmap2SpecifiedType:BITMAP_OBJECT_TYPE.STDOLE_PICTURE");
                    case BITMAP_OBJECT_TYPE.WPF_IMAGESOURCE:
                        retBmp = ConvertBitmap2WPFImageSource(bmp);
                        break;
                    default:
                        retBmp = bmp;
                        break;
                }
            }
            finally
            {
                // "If" to dispose temporary images
                if (retBmp == null || retBmp != bmp)
                {
                    // This only clears the local reference. The bitmap is not disposed, so the
                    // caller still owns the original.
                    bmp = null; // because we got it from if not used or failure
                }
            }
            return retBmp;
        }

        #region public static object ConvertBitmap2WPFImageSource(Bitmap bmp)
        /// <summary>
        /// Convert the specified bitmap data to System.Windows.Media.ImageSource.
        /// </summary>
        /// <remarks>
        /// return retBmp must be scheduled by caller to dispose it.
        /// </remarks>
        /// <param name="bmp">Gdi+ bitmpa to convert</param>
        /// <returns>converted system.windows.media.ImageSource</returns>
        public static object ConvertBitmap2WPFImageSource(Bitmap bmp)
        {
            if (bmp == null)
            {
                throw new ArgumentNullException("bmp");
            }

            Rectangle dimension = new Rectangle(0, 0, bmp.Width, bmp.Height);
            PixelFormat pf = bmp.PixelFormat;

            BitmapData bmpData = bmp.LockBits(dimension, ImageLockMode.ReadOnly, pf);
            System.Windows.Media.Imaging.BitmapSource retBmp = null;

            try
            {

                retBmp = System.Windows.Media.Imaging.BitmapSource.Create(dimension.Width, dimension.Height
                                    , 96.0, 96.0, MapGdiPixelFormat2WPFPixelFormat(pf), null
                                    , bmpData.Scan0, Math.Abs(bmpData.Stride * dimension.Height), bmpData.Stride);
            }
            finally
            {
                // Unlocks even when Create throws, so the bitmap is not left locked.
                bmp.UnlockBits(bmpData);
            }
            return retBmp;
        }
        #endregion

        #region private static System.Windows.Media.PixelFormat MapGdiPixelFormat2WPFPixelFormat(PixelFormat gdiPixFormat)
        /// <summary>
        /// Maps a GDI+ format to the WPF format with the same memory byte order. For example, GDI+
        /// "Argb" is stored as B,G,R,A, so it maps to Bgra32. Indexed formats are not supported.
        /// </summary>
        private static System.Windows.Media.PixelFormat MapGdiPixelFormat2WPFPixelFormat(PixelFormat gdiPixFormat)
        {
            // http://msdn.microsoft.com/ja-jp/library/microsoft.maps.maprenderer.as4/Microsoft.Maps.MapRender/microsoft.maps.maprenderer.it3/pixelformatvalues(v=vs.80).aspx
            switch (gdiPixFormat)
            {
                case PixelFormat.Format24bppRgb:
                    return System.Windows.Media.PixelFormats.Bgr24;
                case PixelFormat.Format16bppRgb565:
                    return System.Windows.Media.PixelFormats.Bgr565;
                case PixelFormat.Format16bppRgb555:
                    return System.Windows.Media.PixelFormats.Bgr555;
                case PixelFormat.Format32bppRgb:
                    return System.Windows.Media.PixelFormats.Bgr32;
                case PixelFormat.Format32bppArgb:
                    return System.Windows.Media.PixelFormats.Bgra32;
                case PixelFormat.Format32bppPArgb:
                    return System.Windows.Media.PixelFormats.Pbgra32;
                case PixelFormat.Format48bppRgb:
                    return System.Windows.Media.PixelFormats.Rgb48;
                case PixelFormat.Format64bppArgb:
                    return System.Windows.Media.PixelFormats.Rgba64;
                case PixelFormat.Format64bppPArgb:
                    return System.Windows.Media.PixelFormats.Prgba64;
                default:
                    throw new NotSupportedException("ConvertGdiPixelFormat2WPFPixelFormat");
            }
        }
        #endregion
    }
}
