/*
 * Maps a normalized intensity to an amber-toned color computed by formula rather than read from a
 * table. Red follows a cosine curve, the second channel falls linearly, and computed colors carry
 * no blue.
 */
namespace Selmetra.Thermography.IRAccess.Utilities
{
	using System;

	public class AmberPalette : Palette
	{
		public AmberPalette()
		{
		}

		public AmberPalette(bool inverted)
		{
			this.Inverted = inverted;
		}

		public AmberPalette(bool inverted, bool saturationColors)
		{
			this.Inverted = inverted;
			this.UseSaturationColors = saturationColors;
		}

		public override String Name
		{
			get
			{
				if (Inverted)
					return "Amber Inverted";

				return "Amber";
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
		/// Saturation colors are returned before the flip, so Inverted never swaps blue and red. A
		/// non-inverted instance flips intensity, so an input of 1.0 is computed as 0.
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
					intensity = 0;
				else if (intensity > 1.0)
					intensity = 1.0;
			}

			if (!Inverted)
				intensity = 1.0 - intensity;

			double red;

			// At a flipped intensity of 0.5, red is cos(0.25 / 0.68 * π) * 102 + 152 ≈ 193, which
			// becomes about 0.758, and the second channel is 0.5. Below 0.2, red moves linearly
			// away from 229 at intensity 0.
			if (intensity >= 0.2)
				red = Math.Cos((intensity - 0.25) / 0.68 * Math.PI) * 102.0 + 152.0;
			else
				red = intensity / 0.2 * Math.Round(Math.Cos(-0.23099945982277884) * 102.0 + 152.0 - 229) + 229;

			red /= 255.0;

			double blue = 1.0 - intensity;
			return new ColorF(red, blue, 0);
		}

	}
}
