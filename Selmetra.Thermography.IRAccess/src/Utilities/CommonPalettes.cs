/*
 * Keeps one shared instance of each standard palette in static fields, and registers eight of them
 * under IR_PALETTE codes whenever a collection is built. GetPalette instead constructs a fresh
 * palette for each code, including the _VT and Phantom variants, which no collection registers.
 * Every collection registers the same static objects. So a change to the state of a registered
 * palette is seen by every collection and by any code that reads the field directly.
 */
namespace Selmetra.Thermography.IRAccess.Utilities
{
	/// <summary>
	/// Populates a palettecollection with the most commonly used ('standard') palettes
	/// </summary>
	public class CommonPalettes : PaletteCollection
	{
		/// <summary>
		/// These fields are created once, when the class is first used. Of the twelve, Rainbow,
		/// GlowBow, BlueYellow and GrayScaleNoSat are not added by InitPalettes and can only be
		/// reached through the fields.
		/// </summary>
		public static readonly GrayScalePalette GrayScale = new GrayScalePalette();
		public static readonly BlueRedPalette BlueRed = new BlueRedPalette();
		public static readonly IronBowPalette IronBow = new IronBowPalette();
		public static readonly RainbowPalette Rainbow = new RainbowPalette();
		public static readonly HighContrastPalette HighContrast  = new HighContrastPalette();
		public static readonly AmberPalette Amber = new AmberPalette();
		public static readonly AmberPalette AmberInverted = new AmberPalette(true);
		public static readonly GlowBowPalette GlowBow = new GlowBowPalette();
		public static readonly HotMetalPalette HotMetal = new HotMetalPalette();

		public static readonly GrayScalePalette GrayScaleInv = new GrayScalePalette(true);
		public static readonly BlueYellowPalette BlueYellow = new BlueYellowPalette();
		/// <summary>
		/// Passing false for saturation makes this instance clamp out-of-range intensities instead
		/// of showing blue or red.
		/// </summary>
		public static readonly GrayScalePalette GrayScaleNoSat = new GrayScalePalette(false, false);

		/// <summary>
		/// Delegates to InitPalettes with 255, the same call the other constructor makes with a
		/// caller-chosen value.
		/// </summary>
		public CommonPalettes()
		{
			InitPalettes(255);
		}	

		public CommonPalettes(int tableLength)
		{
			InitPalettes(tableLength);
		}

		/// <summary>
		/// Registers the shared instances in a fixed order: gray scale, inverted gray scale,
		/// blue-red, iron bow, then the four on the next line.
		/// </summary>
		public void InitPalettes(int tableLength) 
		{
			this.AddPalette(IR_PALETTE.GRAYSCALE, GrayScale);
			this.AddPalette(IR_PALETTE.GRAYSCALE_INVERTED, GrayScaleInv);
			this.AddPalette(IR_PALETTE.BLUE_RED, BlueRed);
			this.AddPalette(IR_PALETTE.IRONBOW, IronBow);		
			// This line holds four statements, which register HIGH_CONTRAST, AMBER, AMBER_INVERTED
			// and HOT_METAL in that order.
			this.AddPalette(IR_PALETTE.HIGH_CONTRAST, HighContrast);						this.AddPalette(IR_PALETTE.AMBER, Amber);			this.AddPalette(IR_PALETTE.AMBER_INVERTED, AmberInverted);			this.AddPalette(IR_PALETTE.HOT_METAL, HotMetal);
		}

		/// <summary>
		/// Prefixes the collection's own text so that output can be told apart from a plain
		/// PaletteCollection.
		/// </summary>
		public override string ToString()
		{
			return "CommonPalettes: " + base.ToString();
		}

		/// <summary>
		/// Unlike the static fields, this builds a new palette on every call. Any code not listed
		/// returns null, which callers must handle.
		/// </summary>
		public static Palette GetPalette(IR_PALETTE palScheme)
		{
			// Each matching case allocates a new object, so a caller can change the returned
			// palette without touching the shared static instances.
			Palette pal = null;
			switch (palScheme)
			{
				case IR_PALETTE.GRAYSCALE:
					pal = new GrayScalePalette();
					break;
				case IR_PALETTE.GRAYSCALE_INVERTED:
					pal = new GrayScalePalette(true);
					break;
					case (IR_PALETTE.BLUE_RED):
					pal = new BlueRedPalette();
					break;
				case IR_PALETTE.HIGH_CONTRAST:
					pal = new HighContrastPalette();
					break;
				case (IR_PALETTE.HOT_METAL):
					pal = new HotMetalPalette();
					break;
				case (IR_PALETTE.IRONBOW):
					pal = new IronBowPalette();
					break;
				case (IR_PALETTE.AMBER):
					pal = new AmberPalette();
					break;
				case (IR_PALETTE.AMBER_INVERTED):
					pal = new AmberPalette(true);
					break;

				// These variants come only from here; InitPalettes does not add them to a
				// collection.
				case (IR_PALETTE.HIGH_CONTRAST_VT):				
					pal = new HighContrastPalette_VT();
					break;
				case (IR_PALETTE.RAINBOW_VT):
					pal = new Rainbow_VT();
					break;
				case (IR_PALETTE.IRONBOW_VT):				
					pal = new IronBowPalette_VT();
					break;
				case IR_PALETTE.PALSCHEME_PHANTOM_BLRED:
					pal = new PhantomPalette_thvblred();
					break;
				case IR_PALETTE.PALSCHEME_PHANTOM_VBW:
					pal = new PhantomPalette_thvbw();
					break;
				case IR_PALETTE.PALSCHEME_PHANTOM_VIRON:
					pal = new PhantomPalette_thviron();
					break;
				case IR_PALETTE.PALSCHEME_PHANTOM_RAINBOW:
					pal = new PhantomPalette_thvrainb();
					break;
				case IR_PALETTE.PALSCHEME_PHANTOM_VVARIO:
					pal = new PhantomPalette_thvvario();
					break;
				case IR_PALETTE.PALSCHEME_PHANTOM_STUF10:
					pal = new PhantomPalette_stuf10();
					break;
				case IR_PALETTE.PALSCHEME_PHANTOM_BKRED:
					pal = new PhantomPalette_thvbkred();
					break;
				case IR_PALETTE.PALSCHEME_PHANTOM_FIRE:
					pal = new PhantomPalette_thvfire();
					break;
				case IR_PALETTE.PALSCHEME_PHANTOM_MENTHOL:
					pal = new PhantomPalette_thvmenthol();
					break;
				case IR_PALETTE.PALSCHEME_PHANTOM_SEPIA:
					pal = new PhantomPalette_thvsepia();
					break;
				case IR_PALETTE.PALSCHEME_PHANTOM_SWVARIO:
					pal = new PhantomPalette_thvswvario();
					break;
			}

			return pal;

		}


	}
}
