namespace Selmetra.Thermography.IRAccess.Utilities
{
	using System;
	using System.Drawing;

	/// <summary>
	/// Provides floating point RBG colors
	/// </summary>
	public struct ColorF
	{
		public double R;
		public double G;
		public double B;

		public ColorF(double r, double g, double b)
		{
			R = r;
			G = g;
			B = b;
		}

		/// <summary>
		/// Scales 0 to 255 down to 0.0 to 1.0, so 128 becomes about 0.502.
		/// </summary>
		public ColorF(Color c)
		{
			// Constant to convert 0-255 color to 0.0-1.0
			const double ConvTo65535 = 1.0 / 255.0;
			R = (double)c.R * ConvTo65535;
			G = (double)c.G * ConvTo65535;
			B = (double)c.B * ConvTo65535;
		}

		public static implicit operator ColorF(Color color)
		{
			return new ColorF(color);
		}

		/// <summary>
		/// ToARGB always sets alpha to 255, so the result is fully opaque.
		/// </summary>
		public static implicit operator Color(ColorF color)
		{
			// Pales in this library are always opaque
			return Color.FromArgb(color.ToARGB());
		}

		/// <summary>
		/// Standard windows 16 bit color (5 bit R, 6 bit G, 5 bit B)
		/// </summary>
		/// <returns></returns>
		public int To565()
		{
			// Constants to convert 0.0-1.0 to specific bit range
			const int ConvTo32 = 31;
			const int ConvTo64 = 63;
			// Adding 0.5 before truncating rounds to the nearest value. There is no clamping, so
			// values outside 0 to 1 spill into the next field. For R = 1, G = 0.5, B = 0 this
			// gives 31, 32 and 0, packed as 0xFC00.
			int r = (int)(R * (double)ConvTo32 + 0.5);
			int g = (int)(G * (double)ConvTo64 + 0.5);
			int b = (int)(B * (double)ConvTo32 + 0.5);
			return ((r << 11) | (g << 5) | b);
		}

		public int To8bitRGB()
		{
			// Constant to convert 0.0-1.0 to specific bit range
			const double ConvTo255 = 255.0;
			int r = (int)(R * ConvTo255 + 0.5);
			int g = (int)(G * ConvTo255 + 0.5);
			int b = (int)(B * ConvTo255 + 0.5);
			return ((r << 16) | (g << 8) | b);
		}

		public int ToARGB()
		{
			// Constant to convert 0.0-1.0 to 0-255 color
			const double ConvTo255 = 255.0;
			int r = (int)(R * ConvTo255 + 0.5);
			int g = (int)(G * ConvTo255 + 0.5);
			int b = (int)(B * ConvTo255 + 0.5);
			// 0xFF000000 exceeds int.MaxValue and so needs unchecked. Any result with full alpha
			// is therefore a negative int.
			const int AlphaMask = unchecked((int)0xFF000000);
			return (r << 16) | (g << 8) | b | AlphaMask;
		}

		public int To10bitRGB()
		{
			const double ConvTo1023 = 1023.0;
			int r = (int)(R * ConvTo1023 + 0.5);
			int g = (int)(G * ConvTo1023 + 0.5);
			int b = (int)(B * ConvTo1023 + 0.5);
			// Three 10-bit fields fill bits 0 to 29. A channel of 1.0 maps to 1023, and the top
			// two bits stay 0.
			return (r << 20) | (g << 10) | b;
		}

		[Obsolete("Use implicit type conversion instead")]
		public Color ToColor()
		{
			return Color.FromArgb(ToARGB());
		}

		public override string ToString()
		{
			return "[ R=" + R.ToString("f3") + ", G=" + G.ToString("f3") + ", B=" + B.ToString("f3") + "]";
		}

		/// <summary>
		/// ColorF is a struct, so reading one of these yields a copy.
		/// </summary>
		public static ColorF Red = new ColorF(1.0, 0.0, 0.0);
		public static ColorF Green = new ColorF(0.0, 1.0, 0.0);
		public static ColorF Blue = new ColorF(0.0, 0.0, 1.0);
		public static ColorF White = new ColorF(1.0, 1.0, 1.0);
		public static ColorF Black = new ColorF(0.0, 0.0, 0.0);
	}
}
