/*
 * Builds each color from three Gaussian bumps, one per channel: blue peaks at intensity 0.25,
 * green at 0.5 and red at 0.75.
 */
namespace Selmetra.Thermography.IRAccess.Utilities
{
	using System;

	public class BlueRedPalette : Palette
	{
		public BlueRedPalette()
		{
		}

		public BlueRedPalette(bool inverted)
		{
			this.Inverted = inverted;
		}

		public BlueRedPalette(bool inverted, bool saturationColors)
		{
			this.Inverted = inverted;
			this.UseSaturationColors = saturationColors;
		}

		/// <summary>
		/// The name stays the same whether or not the palette is inverted.
		/// </summary>
		public override String Name
		{
			get
			{
				return "Blue Red";
			}
		}

		public override ColorF SaturateLowColor
		{
			get
			{
				return ColorF.Black;
			}
		}

		public override ColorF SaturateHighColor
		{
			get
			{
				return ColorF.White;
			}
		}

		/// <summary>
		/// With saturation enabled, out-of-range input returns black or white before inversion.
		/// Otherwise it is clamped to 0..1 first.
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

			// The factor 256 / 75 ≈ 3.41 sets the bump width. At intensity 0.75, red is exp(0) =
			// 1, green is exp(-0.853²) ≈ 0.48 and blue is exp(-1.707²) ≈ 0.05.
			double red = (intensity - 0.75) * 256 / 75.0;
			double green = (intensity - 0.50) * 256 / 75.0;
			double blue = (intensity - 0.25) * 256 / 75.0;

			red = Math.Exp(-(red * red));
			green = Math.Exp(-(green * green));
			blue = Math.Exp(-(blue * blue));

			return new ColorF(red, green, blue);
		}

	}
}
