using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.Drawing.Printing;

namespace Selmetra.Thermography.IRAccess.Utilities.ImageProcessing
{
	/// <summary>
	/// Brightens bitmaps by scaling the L* channel in CIE LAB space (D50 white point) and
	/// converting back to 32bpp ARGB.
	/// </summary>
	public class ImageBrightnessAdjuster
	{
		/// <summary>
		/// A level of 1.0 returns the input bitmap itself, not a copy, so the caller must not
		/// dispose it as if it were a new image.
		/// </summary>
		public static Bitmap AdjustBrightness(Bitmap bmp, double brightnessLevel)
		{
			Bitmap bmp_result = null;

			// No change is needed if brightness level is 1.
			if (brightnessLevel == 1.0)
			{
				return bmp;
			}

			// FIRST, convert the input bitmap into LAB color space coordinates...
			ColorTriple[] orig_bmp_rgb_data = ColorModelConverter.RGBColorArray_From_Bitmap(bmp);
			// Create output bitmap...
			bmp_result = new Bitmap(bmp.Width, bmp.Height, PixelFormat.Format32bppArgb);
			// The output is first filled with the unmodified RGB pixels, so the result is never
			// left blank even before the L* pass.
			ColorModelConverter.RGB_to_ARGB32(orig_bmp_rgb_data, bmp.Width, bmp.Height, ref bmp_result);
			ColorTriple[] orig_bmp_lab_data = ColorModelConverter.XYZToLAB(ColorModelConverter.RGBToXYZ_Matrix(orig_bmp_rgb_data), "D50");

			// Adjust brightness...
			if (1.0 != brightnessLevel)
			{
				for (int i = 0; i < orig_bmp_lab_data.Length; i++)
				{
					// L* is multiplied, not offset: 1.5 turns L*=40 into 60 and leaves black (0)
					// at 0.
					orig_bmp_lab_data[i].value1 *= brightnessLevel; // <-- the L*
				}
				// ...Convert result back into RGB
				ColorModelConverter.RGB_to_ARGB32(ColorModelConverter.XYZToRGB_Matrix(ColorModelConverter.LABToXYZ(orig_bmp_lab_data, "D50")),
					bmp.Width, bmp.Height, ref bmp_result);
			}
			return bmp_result;
		}

		/// <summary>
		/// Overload with a caller-held LAB cache. When the reference is null it is filled from the
		/// bitmap, and later calls reuse it so repeated slider changes skip the RGB to LAB
		/// conversion.
		/// </summary>
		public static Bitmap AdjustBrightness(Bitmap bmp, double brightnessLevel, ref ColorTriple[] original_pixels_LAB)
		{
			Bitmap bmp_result = null;

			// No change is needed if brightness level is 1.
			if (brightnessLevel == 1.0)
			{
				return bmp;
			}

			// Create output bitmap...
			bmp_result = new Bitmap(bmp.Width, bmp.Height, PixelFormat.Format32bppArgb);

			// FIRST, convert the input bitmap into LAB color space coordinates...
			if (null == original_pixels_LAB)
			{
				ColorTriple[] orig_bmp_rgb_data = ColorModelConverter.RGBColorArray_From_Bitmap(bmp);
				original_pixels_LAB = ColorModelConverter.XYZToLAB(ColorModelConverter.RGBToXYZ_Matrix(orig_bmp_rgb_data), "D50");
			}
			// The adjustment runs on a copy so the cached LAB data stays at the original
			// brightness; scaling it in place would compound across calls.
			ColorTriple[] adjusted_pixels_LAB = new ColorTriple[original_pixels_LAB.Length];
			original_pixels_LAB.CopyTo(adjusted_pixels_LAB, 0);

			// Adjust brightness...
			for (int i = 0; i < original_pixels_LAB.Length; i++)
			{
				adjusted_pixels_LAB[i].value1 *= brightnessLevel; // <-- the L*
			}
			// ...Convert result back into RGB
			ColorModelConverter.RGB_to_ARGB32(ColorModelConverter.XYZToRGB_Matrix(ColorModelConverter.LABToXYZ(adjusted_pixels_LAB, "D50")), bmp.Width, bmp.Height, ref bmp_result);

			return bmp_result;
		}

		/// <summary>
		/// Brightness is applied as an additive offset of (brightness - 1) on every colour channel,
		/// contrast as a channel multiplier, and gamma through ImageAttributes; the source is
		/// stretched to the size of result.
		/// </summary>
		private static Image AdjustImageData(Image originalImage, double brightness, double contrast, double gamma, ref Bitmap result)
		{
			// brightness 1.2 becomes an offset of +0.2, i.e. about +51 on a 0 to 255 channel.
			float tempF = (float)brightness - 1.0F;

			// Define color matrix with brightness and contrast values
			float[][] ptsArray = new float[][] {
				new float[] { (float)contrast, 0, 0, 0, 0 }, // scale red
				new float[] { 0, (float)contrast, 0, 0, 0 }, // scale green
				new float[] { 0, 0, (float)contrast, 0, 0 }, // scale blue
				new float[] { 0, 0, 0, 1.0f, 0 }, // don't scale alpha
				new float[] { tempF, tempF, tempF, 0, 1 }
			};

			ImageAttributes imageAttrib = new ImageAttributes();
			imageAttrib.ClearColorMatrix();
			imageAttrib.SetColorMatrix(new ColorMatrix(ptsArray), ColorMatrixFlag.Default, ColorAdjustType.Bitmap);
			imageAttrib.SetGamma((float)gamma, ColorAdjustType.Bitmap);

			// Draw image with new attributes...
			Graphics outGraphics = Graphics.FromImage(result);
			outGraphics.DrawImage(originalImage, new Rectangle(0, 0, result.Width, result.Height)
				, 0, 0, originalImage.Width, originalImage.Height, GraphicsUnit.Pixel, imageAttrib);

			return result;
		}
	}
}
