/*
 * Table palette with sixteen ColorF entries, from white in the first to black in the last, each
 * matching the hex code in its comment. The saturation colors come from ColorHelpers and are built
 * once.
 */
namespace Selmetra.Thermography.IRAccess.Utilities
{
	using System;

	public class IronBowPalette : TablePalette
	{
		public IronBowPalette()
		{
		}

		public IronBowPalette(bool inverted)
		{
			this.Inverted = inverted;
		}

		public IronBowPalette(bool inverted, bool saturationColors)
		{
			this.Inverted = inverted;
			this.UseSaturationColors = saturationColors;
		}

		public override String Name
		{
			get
			{
				return "Iron Bow";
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
		/// Each fraction in the table is the hex byte divided by 255. For example, B4 is 180, and
		/// 180 / 255 ≈ .705882.
		/// </summary>
		public override ColorF GetColor(double intensity)
		{
			return GetTableColor(ironBowTable, intensity);
		}

		//Table of iron bow palette which is a static immutable array
		private static ColorF[] ironBowTable = new ColorF[]
		{
			new ColorF(1.0, 1.0, 1.0),		// FFFFFF
			new ColorF(1.0, .980392, .705882),		// FFFAB4
			new ColorF(1.0, .921569, .313725),		// FFEB50
			new ColorF(.996078, .823529, .039216),		// FED20A
			new ColorF(.992157, .705882, 0.0),		// FDB400
			new ColorF(.976471, .568627, 0.0),		// F99100
			new ColorF(.952941, .45098, 0.0),		// F37300
			new ColorF(.92549, .337255, .039216),		// EC560A
			new ColorF(.87451, .215686, .227451),		// DF373A
			new ColorF(.803922, .090196, .486275),		// CD177C
			new ColorF(.721569, .015686, .584314),		// B80495
			new ColorF(.576471, 0.0, .611765),		// 93009C
			new ColorF(.380392, 0.0, .603922),		// 61009A
			new ColorF(.168627, 0.0, .537255),		// 2B0089
			new ColorF(.031373, 0.0, .333333),		// 080055
			new ColorF(0.0, 0.0, 0.0)		// 000000
		};

		/// <summary>
		/// Both colors are static, so the ColorHelpers conversion runs once when the type is
		/// initialized and all instances share the result.
		/// </summary>
		private static ColorF satLowColor = new ColorF(ColorHelpers.RGB_TAN); // tan
		private static ColorF satHighColor = new ColorF(ColorHelpers.RGB_MEDIUM_GREEN); // medium green
	}
}
