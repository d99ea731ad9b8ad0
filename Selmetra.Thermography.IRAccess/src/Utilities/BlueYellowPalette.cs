/*
 * Table palette that runs from yellow in the first entry to blue in the last. GetColor does not
 * check Inverted or UseSaturationColors itself; it passes the intensity straight to the inherited
 * GetTableColor.
 */
namespace Selmetra.Thermography.IRAccess.Utilities
{
	using System;

	public class BlueYellowPalette : TablePalette
	{
		public BlueYellowPalette()
		{
		}

		public BlueYellowPalette(bool inverted)
		{
			this.Inverted = inverted;
		}

		public BlueYellowPalette(bool inverted, bool saturationColors)
		{
			this.Inverted = inverted;
			this.UseSaturationColors = saturationColors;
		}

		public override String Name
		{
			get
			{
				return "Blue Yellow";
			}
		}

		public override ColorF SaturateLowColor
		{
			get
			{
				return satLowColor;
			}
		}

		public override ColorF SaturateHighColor
		{
			get
			{
				return satHighColor;
			}
		}


		/// <summary>
		/// Reads the static blueYellowTable, so every instance shares one set of entries.
		/// </summary>
		public override ColorF GetColor(double intensity)
		{
			return GetTableColor(blueYellowTable, intensity);
		}

		// Table of yellow blue palette which is a static immutable array
		private static ColorF[] blueYellowTable = new ColorF[]
		{
			new ColorF(1.0, 1.0, 0.0), // .4	Yellow 1.0 / 1.0 / 0.0
			new ColorF(0.4, 0.4, 0.0), // .2	Dark Yellow .4 / .4 / .0
			new ColorF(0.0, 0.0, 0.4), // .1	Darkish Blue .0 / .0 / .4					
			new ColorF(0.0, 0.0, 1.0) // .0	Blue .0 / .0 / 1.0
		};

		/// <summary>
		/// Both saturation colors are static, built once and shared by all instances. The
		/// properties return copies of these struct values.
		/// </summary>
		private static ColorF satLowColor = new ColorF(0.7, 0.6, 0.3); // dark khaki
		private static ColorF satHighColor = new ColorF(0.0, 0.5, 0.0); // Green
	}
}
