namespace Selmetra.Thermography.IRAccess
{
	/// <summary>
	/// Collects some global constants applicable for IR_ACCESS commonissues
	/// </summary>
	public struct IR_ACCESS_CONSTANT
	{
		//-- Bitmap dimensions constraints --
		public const int MIN_IR_BITMAP_WIDTH = 16;
		public const int MIN_IR_BITMAP_HEIGHT = 12;

		// 20141028: Increased the size constraints to accomodate newly 
		// increased image size coming from IRS007 V1.1 code. 
		public const int MAX_IR_BITMAP_WIDTH = 3200;
		public const int MAX_IR_BITMAP_HEIGHT = 2400;

		// ALWAYS USE THESE 2 FUNCTION FOR BITMAP SIZE VALIDATION
		//
		public static bool IsValidBitmapSize(int width, int height)
		{
			// Both bounds are inclusive. 16x12 and 3200x2400 pass, while a width of 15 or a height
			// of 2401 fails.
			if (width < IR_ACCESS_CONSTANT.MIN_IR_BITMAP_WIDTH || width > IR_ACCESS_CONSTANT.MAX_IR_BITMAP_WIDTH
				|| height < IR_ACCESS_CONSTANT.MIN_IR_BITMAP_HEIGHT || height > IR_ACCESS_CONSTANT.MAX_IR_BITMAP_HEIGHT)
				return false;
			return true;
		}
		public static bool IsValidBitmapSize(System.Drawing.Size sz)
		{
			if (sz.Width < IR_ACCESS_CONSTANT.MIN_IR_BITMAP_WIDTH || sz.Width > IR_ACCESS_CONSTANT.MAX_IR_BITMAP_WIDTH
				|| sz.Height < IR_ACCESS_CONSTANT.MIN_IR_BITMAP_HEIGHT || sz.Height > IR_ACCESS_CONSTANT.MAX_IR_BITMAP_HEIGHT)
				return false;
			return true;
		}
		/// <summary>
		/// SizeF values are compared without rounding, so a width of 15.5 fails and 3200.0 passes.
		/// </summary>
		public static bool IsValidBitmapSize(System.Drawing.SizeF sz)
		{
			if (sz.Width < IR_ACCESS_CONSTANT.MIN_IR_BITMAP_WIDTH || sz.Width > IR_ACCESS_CONSTANT.MAX_IR_BITMAP_WIDTH
			    || sz.Height < IR_ACCESS_CONSTANT.MIN_IR_BITMAP_HEIGHT || sz.Height > IR_ACCESS_CONSTANT.MAX_IR_BITMAP_HEIGHT)
				return false;
			return true;
		}
		// This one is only for backward compatability
		public static bool IsValidIRBitmapSize1(int width, int height, bool irPortionInPIPMode)
		{
			int MIN_WIDTH = (irPortionInPIPMode) ? 8 : IR_ACCESS_CONSTANT.MIN_IR_BITMAP_WIDTH;
			int MIN_HEIGHT = (irPortionInPIPMode) ? 6 : IR_ACCESS_CONSTANT.MIN_IR_BITMAP_HEIGHT;

			if (width < MIN_WIDTH || width > IR_ACCESS_CONSTANT.MAX_IR_BITMAP_WIDTH || height < MIN_HEIGHT || height > IR_ACCESS_CONSTANT.MAX_IR_BITMAP_HEIGHT)
				return false;
			return true;
		}

		// ALWAYS USE THIS FUNCTION FOR BITMAP FORMAT VALIDATION
		//
		public static bool IsSupportedPixelFormat(System.Drawing.Imaging.PixelFormat pixelFormat)
		{
            // Only these four formats return true. Every other PixelFormat, including indexed
            // ones, returns false.
            switch (pixelFormat)
            {
                case System.Drawing.Imaging.PixelFormat.Format16bppRgb565:
                case System.Drawing.Imaging.PixelFormat.Format24bppRgb:
                case System.Drawing.Imaging.PixelFormat.Format32bppArgb:
                case System.Drawing.Imaging.PixelFormat.Format32bppRgb:
                    return true;
                default:
                    return false;
            }
		}
    }
}
