/*
 * Table palette whose colors come from a static ushort table rather than ColorF entries. GetColor
 * hands that table to the ushort[] form of GetTableColor, which decides how each value becomes a
 * color. The saturation colors come from ColorHelpers constants. This class does not read Inverted
 * or UseSaturationColors itself; the constructors only store them on the base Palette.
 */
namespace Selmetra.Thermography.IRAccess.Utilities
{
	using System;

	public class HighContrastPalette_VT : TablePalette
	{
		/// <summary>
		/// This array is static, so one copy serves every instance, including each new instance
		/// GetPalette builds. It is also writable, so changing any element alters the colors of
		/// every instance at once. The lookup sees the entries in the order they are listed.
		/// </summary>
		private static ushort[] cmap_hc_VT = new ushort[] 
		{     0,     0,     0,
          2048,  2048,  4097,
          6145,  6145,  8194,
          8194, 10242, 12290,
         12291, 14339, 14339,
         16388, 18436, 18436,
         20484, 22533, 22533,
         24581, 24582, 26630,
         28678, 28678, 30727,
         30727, 32775, 34824,
         34824, 34824, 32777,
         32777, 32778, 32778,
         32779, 32779, 32779,
         32780, 32780, 30733,
         30733, 30734, 30734,
         30734, 30735, 30735,
         30736, 30736, 28688,
         28689, 28689, 28690,
         28690, 28691, 28691,
         28691, 26644, 26676,
         24629, 24661, 22645,
         22646, 20630, 20630,
         18615, 18615, 16599,
         16632, 14584, 14616,
         12569, 12601, 10586,
         10586,  8570,  8571,
          6555,  4507,  4540,
          2524,  2524,   509,
           509,   541,   573,
           638,   670,   702,
           734,   766,   798,
           862,   894,   926,
           958,   990,  3102,
          3134,  3166,  3199,
          3231,  3263,  3327,
          3359,  3391,  3423,
          3455,  3519,  5599,
          5631,  5663,  5695,
          7742,  9757, 11803,
         13850, 17913, 19960,
         22007, 24022, 26069,
         28115, 30130, 32177,
         34224, 36239, 38286,
         40333, 42347, 44394,
         46441, 48456, 52551,
         54598, 56613, 58659,
         60706, 62721, 64768,
         64768, 64800, 64832,
         64832, 64864, 64896,
         64928, 64960, 64992,
         65024, 65024, 65056,
         65088, 65120, 65152,
         65184, 65184, 65216,
         65248, 65280, 65312,
         65344, 65344, 65376,
         65408, 65440, 65472,
         65504, 65504, 63456,
         59360, 57312, 55264,
         53216, 51168, 49120,
         47072, 42976, 40928,
         38880, 36832, 34784,
         32736, 30688, 26592,
         24544, 22496, 20448,
         18400, 16352, 14304,
         10208,  8160,  6112,
          4064,  2016,  1984,
          6016,  7968,  9952,
         11936, 13920, 15904,
         17856, 21888, 23872,
         25856, 27808, 29792,
         31776, 33760, 37792,
         39744, 41728, 43712,
         45696, 47680, 49632,
         53664, 55648, 57632,
         59584, 61568, 63552,
         63584, 63649, 63714,
         63780, 63845, 63910,
         63975, 64040, 64105,
         64170, 64235, 64300,
         64365, 64430, 64495,
         64560, 64625, 64690,
         64755, 64820, 64885,
         64950, 65015, 65080,
         65145, 65210, 65275,
         65340, 65405, 65470,
         65535
		};

		/// <summary>
		/// Leaves Inverted and UseSaturationColors at whatever values Palette starts them with.
		/// </summary>
		public HighContrastPalette_VT()
		{
		}

		public HighContrastPalette_VT(bool inverted)
		{
			this.Inverted = inverted;
		}

		public HighContrastPalette_VT(bool inverted, bool saturationColors)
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
				return "High Contrast VT";
			}
		}


		/// <summary>
		/// Unlike the static colors in IronBowPalette, a new ColorF is built from the ColorHelpers
		/// constant on every get.
		/// </summary>
		public override ColorF SaturateLowColor
		{
			get
			{
				return new ColorF(ColorHelpers.RGB_VERY_DARK_BROWN);
			}
		}

		public override ColorF SaturateHighColor
		{
			get
			{
				return new ColorF(ColorHelpers.RGB_GREEN_COPPER);
			}
		}

		/// <summary>
		/// Passes intensity unchanged, so range handling happens in GetTableColor.
		/// </summary>
		public override ColorF GetColor(double intensity)
		{
			return GetTableColor(cmap_hc_VT, intensity);
		}
	}
}
