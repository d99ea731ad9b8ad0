using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Imaging;

namespace Selmetra.Thermography.IRAccess1
{
	/// <summary>
	/// This class provides ISI util methods to convert picture data format
	/// </summary>
	internal sealed class BmpConverter : System.Windows.Forms.AxHost
	{
		/// <summary>
		/// Derives from AxHost only to reach its protected static GetIPictureDispFromPicture; it is
		/// never instantiated.
		/// </summary>
		private BmpConverter() : base(null)
		{
		}

		public static System.Windows.Media.PixelFormat MapGdiPixelFormat2WPFPixelFormat(System.Drawing.Imaging.PixelFormat gdiPixFormat)
		{
			switch(gdiPixFormat) {
			case System.Drawing.Imaging.PixelFormat.Format32bppArgb:
				return PixelFormats.Bgra32;
			case System.Drawing.Imaging.PixelFormat.Format24bppRgb:
				return PixelFormats.Bgr24;
			case System.Drawing.Imaging.PixelFormat.Format16bppRgb555:
				return PixelFormats.Bgr555;
			case System.Drawing.Imaging.PixelFormat.Format16bppRgb565:
				return PixelFormats.Bgr565;
			case System.Drawing.Imaging.PixelFormat.Format32bppRgb:
				return PixelFormats.Bgr32;
			case System.Drawing.Imaging.PixelFormat.Format32bppPArgb:
				return PixelFormats.Pbgra32;
			case System.Drawing.Imaging.PixelFormat.Format48bppRgb:
				return PixelFormats.Rgb48;
			case System.Drawing.Imaging.PixelFormat.Format64bppArgb:
				return PixelFormats.Rgba64;
			case System.Drawing.Imaging.PixelFormat.Format64bppPArgb:
				return PixelFormats.Prgba64;
			}
			// Indexed and other GDI formats have no mapping and throw.
			throw new NotSupportedException("ConvertGdiPixelFormat2WPFPixelFormat");
		}

		/// <summary>
		/// Converts a GDI+ bitmap to the requested object type; DEFAULT takes defaultType. When a
		/// new object is made the bitmap is disposed and bmp set to null, otherwise bmp itself is
		/// returned.
		/// </summary>
		public static Object ConvertBitmap2SpecifiedType(ref Bitmap bmp, Selmetra.Thermography.IRAccess.BITMAP_OBJECT_TYPE requiredType, Selmetra.Thermography.IRAccess.BITMAP_OBJECT_TYPE defaultType)
		{
			if (bmp == null)
				return null;
			if (requiredType == Selmetra.Thermography.IRAccess.BITMAP_OBJECT_TYPE.DEFAULT)
				requiredType = defaultType;
			Object converted;
			switch (requiredType) {
			case Selmetra.Thermography.IRAccess.BITMAP_OBJECT_TYPE.STDOLE_PICTURE:
				converted = ConvertImage2IPictureDisp(bmp);
				break;
			case Selmetra.Thermography.IRAccess.BITMAP_OBJECT_TYPE.WPF_IMAGESOURCE:
				converted = ConvertBitmap2WPFImageSource(bmp);
				break;
			default:
				return bmp;
			}
			bmp.Dispose();
			bmp = null;
			return converted;
		}

		public static Object ConvertImage2IPictureDisp(Image img)
		{
			if (img == null)
			{
				throw new ArgumentNullException("img");
			}
			Object otmp = System.Windows.Forms.AxHost.GetIPictureDispFromPicture(img);
			return otmp;
		}

		public static Object ConvertBitmap2WPFImageSource(Bitmap bmp)
		{
			if (bmp == null)
			{
				throw new ArgumentNullException("bmp");
			}
			BitmapSource bsrc;
			System.Windows.Media.PixelFormat wpfPixFormat;
			Rectangle rectBmp = new Rectangle(0, 0, bmp.Width, bmp.Height);
			System.Drawing.Imaging.PixelFormat gdiPixFormat = bmp.PixelFormat;
			if (gdiPixFormat == System.Drawing.Imaging.PixelFormat.Format48bppRgb ||
				gdiPixFormat == System.Drawing.Imaging.PixelFormat.Format64bppArgb ||
				gdiPixFormat == System.Drawing.Imaging.PixelFormat.Format64bppPArgb) {
				gdiPixFormat = System.Drawing.Imaging.PixelFormat.Format32bppArgb;
			}
			// GDI stores 48/64 bpp data blue-first with a 13-bit range, so those are locked as
			// 32bpp ARGB; other formats lock in the bitmap's own format, so no conversion occurs
			// and the stride matches the mapped WPF format.
			BitmapData bmData = bmp.LockBits(rectBmp, ImageLockMode.ReadOnly, gdiPixFormat);
			bsrc = null;
			try {
				IntPtr ptrScan0 = bmData.Scan0;
				wpfPixFormat = MapGdiPixelFormat2WPFPixelFormat(gdiPixFormat);
				// BitmapSource.Create copies the pixels, so unlocking afterwards is allowed. DPI
				// is fixed at 96. Abs covers bottom-up bitmaps, whose stride is negative.
				bsrc = BitmapSource.Create(rectBmp.Width, rectBmp.Height,
					96, 96, wpfPixFormat, null, ptrScan0,
					Math.Abs(bmData.Stride * rectBmp.Height), bmData.Stride);
			}
			finally {
				// Unlock always runs, even when the format is not supported.
				bmp.UnlockBits(bmData);
			}
			return bsrc;
		}
	}
}
