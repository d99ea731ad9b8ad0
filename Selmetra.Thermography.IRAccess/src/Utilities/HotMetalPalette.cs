/*
 * Table palette with three entries: yellow first, red next and black last. Saturation shows black
 * below the range and white above it.
 */
namespace Selmetra.Thermography.IRAccess.Utilities
{
	using System;

	public class HotMetalPalette : TablePalette
	{
		public HotMetalPalette()
		{
		}

		public HotMetalPalette(bool inverted)
		{
			this.Inverted = inverted;
		}

		public HotMetalPalette(bool inverted, bool saturationColors)
		{
			this.Inverted = inverted;
			this.UseSaturationColors = saturationColors;
		}

		public override String Name
		{
			get
			{
				return "Hot Metal";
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
		/// Passes the intensity straight to GetTableColor with the shared static table.
		/// </summary>
		public override ColorF GetColor(double intensity)
		{
			return GetTableColor(hotMetalTable, intensity);
		}

		// Table of hot metal palette which is a static immutable array
		private static ColorF[] hotMetalTable = new ColorF[]
		{
			new ColorF(1.0, 1.0, 0.0), // yellow
			new ColorF(1.0, 0.0, 0.0), // red
			new ColorF(0.0, 0.0, 0.0) // black
		};
	}
}
