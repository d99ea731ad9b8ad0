/*
 * Maps intensity straight to a gray with equal red, green and blue. Out-of-range values are either
 * clamped or shown as blue below 0 and red above 1.
 */
namespace Selmetra.Thermography.IRAccess.Utilities
{
	using System;

	public class GrayScalePalette : Palette
	{
		public GrayScalePalette()
		{
		}

		public GrayScalePalette(bool inverted)
		{
			this.Inverted = inverted;
		}

		public GrayScalePalette(bool inverted, bool saturationColors)
		{
			this.Inverted = inverted;
			this.UseSaturationColors = saturationColors;
		}

		public override String Name
		{
			get
			{
				if (Inverted)
					return "Gray Scale Inverted";

				return "Gray Scale";
			}
		}

		public override ColorF SaturateLowColor
		{
			get
			{
				return ColorF.Blue;
			}
		}

		public override ColorF SaturateHighColor
		{
			get
			{
				return ColorF.Red;
			}
		}

		/// <summary>
		/// The saturation check runs before inversion, so Inverted never swaps the blue and red
		/// markers. For example, an inverted instance turns 0.3 into a gray of 0.7.
		/// </summary>
		public override ColorF GetColor(double intensity)
		{
			if (UseSaturationColors)
			{
				if (intensity < 0)
					return SaturateLowColor;
				else if (intensity > 1.0)
					return SaturateHighColor;
			}
			else
			{
				if (intensity < 0)
					intensity = 0.0;
				else if (intensity > 1.0)
					intensity = 1.0;
			}

			if (Inverted)
				intensity = 1.0 - intensity;

			return new ColorF(intensity, intensity, intensity);
		}
	}
}
