/*
 * Iron bow variant driven by a ushort table instead of ColorF entries. GetColor passes that table
 * to the ushort[] form of GetTableColor, and the saturation colors are the same ColorHelpers tan
 * and medium green used by IronBowPalette.
 */
namespace Selmetra.Thermography.IRAccess.Utilities
{
	using System;

	public class IronBowPalette_VT : TablePalette
	{
		/// <summary>
		/// This is an instance field, not a static one as in HighContrastPalette_VT. Every
		/// instance, including each one GetPalette creates, allocates its own copy of the array.
		/// </summary>
		private ushort[] cmap_ironbow_VT = new ushort[] 
		{     0,     0,     0,
          1,  2,  3,
          3,  4,  5,
          6,  6,  7,
          8,  9,  9,
         10, 11, 12,
         12, 13, 14,
         15, 16, 16,
         17, 18, 19,
         19, 20, 21,
         22, 22, 23,
         24, 25, 25,
         26, 27, 28,
         28, 29, 30,
         31, 31, 31,
         31, 2079,2079,   
       2079,4127,4127,
       6175, 6175, 6175,
       8223,8223, 8223,
   10271,10271,12319,
  12319,12319,14367,
  14367,14367,16415,
  16415,18463,18463,
  18463,20511,20511,
  20511,22559,22559,
  24607,24607,24607,
  26655,26655,26655,
  28703,28703,30751,
  30751,30751,32798,
  32798,32797,34844,
  34843,34843,36890,
  36889,38937,38936,
  38935,40982,40982,
  40981,43028,43027,
  45075,45074,45073,
  47121,47120,47119,
  49166,49166,51213,
  51212,51211,53259,
  53258,53257,55305,
  55304,55303,57350,
  57350,59397,59396,
  59395,61443,61442,
  61441,63489,63488,
  63520,63552,63552,
  63584,63616,63648,
  63648,63680,63712,
  63712,63744,63776,
  63808,63808,63840,
  63872,63904,63904,
  63936,63968,64000,
  64000,64032,64064,
  64096,64096,64128,
  64160,64160,64192,
  64224,64256,64256,
  64288,64320,64352,
  64352,64384,64416,
  64448,64448,64480,
  64512,64544,64544,
  64576,64608,64640,
  64640,64672,64704,
  64736,64736,64768,
  64800,64832,64832,
  64864,64896,64928,
  64928,64960,64992,
  65024,65024,65056,
  65088,65120,65120,
  65152,65184,65216,
  65248,65248,65280,
  65312,65344,65344,
  65376,65408,65440,
  65440,65472,65504,
  65504,65505,65506,
  65506,65507,65508,
  65509,65509,65510,
  65511,65512,65512,
  65513,65514,65515,
  65515,65516,65517,
  65518,65518,65519,
  65520,65520,65521,
  65522,65523,65523,
  65524,65525,65526,
  65526,65527,65528,
  65529,65529,65530,
  65531,65532,65532,
  65533,65534,65535,65535
		};

		/// <summary>
		/// Leaves Inverted and UseSaturationColors at the values Palette gives them.
		/// </summary>
		public IronBowPalette_VT()
		{
		}

		public IronBowPalette_VT(bool inverted)
		{
			this.Inverted = inverted;
		}

		public IronBowPalette_VT(bool inverted, bool saturationColors)
		{
			this.Inverted = inverted;
			this.UseSaturationColors = saturationColors;
		}

		public override String Name
		{
			get
			{
				// The name is spelled "IronBow VT", which differs from IronBowPalette's "Iron
				// Bow".
				return "IronBow VT";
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
		/// Reads this instance's own table, so changing one instance's array does not affect the
		/// others.
		/// </summary>
		public override ColorF GetColor(double intensity)
		{
			return GetTableColor(cmap_ironbow_VT, intensity);
		}

		/// <summary>
		/// These colors are static, so every instance shares them, even though each instance has
		/// its own table.
		/// </summary>
		private static ColorF satLowColor = new ColorF(ColorHelpers.RGB_TAN); // tan
		private static ColorF satHighColor = new ColorF(ColorHelpers.RGB_MEDIUM_GREEN); // medium green
	}
}
