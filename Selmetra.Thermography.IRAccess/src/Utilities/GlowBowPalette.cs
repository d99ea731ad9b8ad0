namespace Selmetra.Thermography.IRAccess.Utilities
{
	using System;

	public class GlowBowPalette : TablePalette
	{
		public GlowBowPalette()
		{
		}

		public GlowBowPalette(bool inverted)
		{
			this.Inverted = inverted;
		}

		public GlowBowPalette(bool inverted, bool saturationColors)
		{
			this.Inverted = inverted;
			this.UseSaturationColors = saturationColors;
		}

		public override String Name
		{
			get
			{
				return "Glow Bow";
			}
		}

		public override ColorF SaturateLowColor
		{
			get
			{
				// These match the two end entries of the table, black and white, so they add no
				// colour of their own for out-of-range values.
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
			// Five static entries, from white down to black, are shared by every instance.
			return GetTableColor(glowBowTable, intensity);
		}

		// Table of glow bow palette which is a static immutable array
		private static ColorF[] glowBowTable = new ColorF[]
		{
			  new ColorF(1.0, 1.0, 1.0) // 1.0 White
			,new ColorF(1.0, 0.862745, 0.0) // 0.759	Golden Yellow 1.0 / 0.862745 / 0.0
			,new ColorF(1.0, 0.352941, 0.0) // 0.616	Bright Orange 1.0 / 0.352941 / 0.0
			,new ColorF(0.803922, 0.098039, 0.156863) 	// 0.498 90 Some what Salmon Red .803922 / .098039 / .156863
			,new ColorF(0.0, 0.0, 0.0) // 0.4 Black (Source palette doesn't have a palette entry for this value).

		};
	}
}
