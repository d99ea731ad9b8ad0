/*
 * Table palette that cycles through eight strongly differing colors. The lookup itself is left to
 * the inherited GetTableColor.
 */
namespace Selmetra.Thermography.IRAccess.Utilities
{
	using System;
	using System.Drawing;

	public class HighContrastPalette : TablePalette
	{
		public HighContrastPalette()
		{
		}

		public HighContrastPalette(bool inverted)
		{
			this.Inverted = inverted;
		}

		public HighContrastPalette(bool inverted, bool saturationColors)
		{
			this.Inverted = inverted;
			this.UseSaturationColors = saturationColors;
		}

		public override String Name
		{
			get
			{
				return "High Contrast";
			}
		}

		/// <summary>
		/// A new value is built on each get. ColorF(Color) divides each component by 255, so 92
		/// becomes about 0.361.
		/// </summary>
		public override ColorF SaturateLowColor
		{
			get
			{
				return new ColorF(Color.FromArgb(92, 64, 51)); //Dark Brown
			}
		}

		public override ColorF SaturateHighColor
		{
			get
			{
				return new ColorF(Color.FromArgb(82, 127, 118)); //Sea Green
			}
		}

		/// <summary>
		/// The table has eight entries, from white in the first to black in the last. The static
		/// array is shared by all instances.
		/// </summary>
		public override ColorF GetColor(double intensity)
		{
			return GetTableColor(highContrastTable, intensity);
		}

		//Table of high contrast palette which is a static immutable array
		private static ColorF[] highContrastTable = new ColorF[]
		{
			new ColorF(1.0, 1.0, 1.0),		 // .231 (59) 255/255/255 White
			new ColorF(.75, 0, 0),		 // .227 (58) 191/0/0 Red
			new ColorF(1.0, 1.0, 0),		 // .224 (57) 255/255/0 Yellow
			new ColorF(0, .5, 0),		 // .220 (56) 0/128/0 Green
			new ColorF(0, 1.0, 1.0),		 // .216 (55) 0/255/255 Cyan
			new ColorF(0, 0, .75),		 // .212 (54) 0/0/191 Blue
			new ColorF(1.0, 0, 1.0),		 // .208 (53) 255/0/255 Magenta
			new ColorF(0, 0, 0)		 // .000 (00) 0/0/0 Black
		};
	}
}
