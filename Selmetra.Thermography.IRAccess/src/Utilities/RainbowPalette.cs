namespace Selmetra.Thermography.IRAccess.Utilities
{
	using System;

	/// <summary>
	/// Rainbow palette: blue at intensity 0, through cyan, green and yellow, to red at 1.
	/// </summary>
	public class RainbowPalette : Palette
	{
		public RainbowPalette()
		{
		}

		public RainbowPalette(bool inverted)
		{
			this.Inverted = inverted;
		}

		public RainbowPalette(bool inverted, bool saturationColors)
		{
			this.Inverted = inverted;
			this.UseSaturationColors = saturationColors;
		}

		public override String Name
		{
			get
			{
				return "Rainbow";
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

			// Four equal steps: blue->cyan, cyan->green, green->yellow, yellow->red.
			double x = intensity * 4.0;
			if (x < 1.0)
				return new ColorF(0.0, x, 1.0);
			if (x < 2.0)
				return new ColorF(0.0, 1.0, 2.0 - x);
			if (x < 3.0)
				return new ColorF(x - 2.0, 1.0, 0.0);
			return new ColorF(1.0, 4.0 - x, 0.0);
		}
	}
}
