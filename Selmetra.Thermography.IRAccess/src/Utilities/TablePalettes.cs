namespace Selmetra.Thermography.IRAccess.Utilities
{
	// Table palettes offered by CommonPalettes and the colour engine. Each table runs from the
	// colour of intensity 1 (first entry) to the colour of intensity 0 (last entry).

	/// <summary>
	/// Defines a table palette from blue through purple to red.
	/// </summary>
	public class PhantomPalette_thvblred : TablePalette
	{
		public PhantomPalette_thvblred()
		{
		}

		public PhantomPalette_thvblred(bool inverted)
		{
			this.Inverted = inverted;
		}

		public PhantomPalette_thvblred(bool inverted, bool saturationColors)
		{
			this.Inverted = inverted;
			this.UseSaturationColors = saturationColors;
		}

		public override string Name => "PhantomPalette_thvblred";

		public override ColorF SaturateLowColor => ColorF.Black;

		public override ColorF SaturateHighColor => ColorF.White;

		public override ColorF GetColor(double intensity)
		{
			return GetTableColor(_table, intensity);
		}

		private static ColorF[] _table = new ColorF[]
		{
			new ColorF(1.0, 0.0, 0.0),
			new ColorF(0.5, 0.0, 0.5),
			new ColorF(0.0, 0.0, 1.0)
		};
	}

	/// <summary>
	/// Defines a table palette from black to white.
	/// </summary>
	public class PhantomPalette_thvbw : TablePalette
	{
		public PhantomPalette_thvbw()
		{
		}

		public PhantomPalette_thvbw(bool inverted)
		{
			this.Inverted = inverted;
		}

		public PhantomPalette_thvbw(bool inverted, bool saturationColors)
		{
			this.Inverted = inverted;
			this.UseSaturationColors = saturationColors;
		}

		public override string Name => "PhantomPalette_thvbw";

		public override ColorF SaturateLowColor => ColorF.Black;

		public override ColorF SaturateHighColor => ColorF.White;

		public override ColorF GetColor(double intensity)
		{
			return GetTableColor(_table, intensity);
		}

		private static ColorF[] _table = new ColorF[]
		{
			new ColorF(1.0, 1.0, 1.0),
			new ColorF(0.0, 0.0, 0.0)
		};
	}

	/// <summary>
	/// Defines a table palette from black through blue, purple, red and yellow to white.
	/// </summary>
	public class PhantomPalette_thviron : TablePalette
	{
		public PhantomPalette_thviron()
		{
		}

		public PhantomPalette_thviron(bool inverted)
		{
			this.Inverted = inverted;
		}

		public PhantomPalette_thviron(bool inverted, bool saturationColors)
		{
			this.Inverted = inverted;
			this.UseSaturationColors = saturationColors;
		}

		public override string Name => "PhantomPalette_thviron";

		public override ColorF SaturateLowColor => ColorF.Black;

		public override ColorF SaturateHighColor => ColorF.White;

		public override ColorF GetColor(double intensity)
		{
			return GetTableColor(_table, intensity);
		}

		private static ColorF[] _table = new ColorF[]
		{
			new ColorF(1.0, 1.0, 1.0),
			new ColorF(1.0, 0.9, 0.2),
			new ColorF(1.0, 0.5, 0.0),
			new ColorF(0.8, 0.1, 0.2),
			new ColorF(0.5, 0.0, 0.6),
			new ColorF(0.1, 0.0, 0.4),
			new ColorF(0.0, 0.0, 0.0)
		};
	}

	/// <summary>
	/// Defines a table palette from black through blue, cyan, green, yellow and red to white.
	/// </summary>
	public class PhantomPalette_thvvario : TablePalette
	{
		public PhantomPalette_thvvario()
		{
		}

		public PhantomPalette_thvvario(bool inverted)
		{
			this.Inverted = inverted;
		}

		public PhantomPalette_thvvario(bool inverted, bool saturationColors)
		{
			this.Inverted = inverted;
			this.UseSaturationColors = saturationColors;
		}

		public override string Name => "PhantomPalette_thvvario";

		public override ColorF SaturateLowColor => ColorF.Black;

		public override ColorF SaturateHighColor => ColorF.White;

		public override ColorF GetColor(double intensity)
		{
			return GetTableColor(_table, intensity);
		}

		private static ColorF[] _table = new ColorF[]
		{
			new ColorF(1.0, 1.0, 1.0),
			new ColorF(1.0, 0.0, 0.0),
			new ColorF(1.0, 1.0, 0.0),
			new ColorF(0.0, 1.0, 0.0),
			new ColorF(0.0, 1.0, 1.0),
			new ColorF(0.0, 0.0, 1.0),
			new ColorF(0.0, 0.0, 0.0)
		};
	}

	/// <summary>
	/// Defines a table palette of ten colour steps from black to white.
	/// </summary>
	public class PhantomPalette_stuf10 : TablePalette
	{
		public PhantomPalette_stuf10()
		{
		}

		public PhantomPalette_stuf10(bool inverted)
		{
			this.Inverted = inverted;
		}

		public PhantomPalette_stuf10(bool inverted, bool saturationColors)
		{
			this.Inverted = inverted;
			this.UseSaturationColors = saturationColors;
		}

		public override string Name => "PhantomPalette_stuf10";

		public override ColorF SaturateLowColor => ColorF.Black;

		public override ColorF SaturateHighColor => ColorF.White;

		public override ColorF GetColor(double intensity)
		{
			return GetTableColor(_table, intensity);
		}

		private static ColorF[] _table = new ColorF[]
		{
			new ColorF(1.0, 1.0, 1.0),
			new ColorF(1.0, 0.0, 0.0),
			new ColorF(1.0, 0.5, 0.0),
			new ColorF(1.0, 1.0, 0.0),
			new ColorF(0.0, 1.0, 0.0),
			new ColorF(0.0, 1.0, 1.0),
			new ColorF(0.0, 0.0, 1.0),
			new ColorF(0.5, 0.0, 1.0),
			new ColorF(0.5, 0.5, 0.5),
			new ColorF(0.0, 0.0, 0.0)
		};
	}

	/// <summary>
	/// Defines a table palette from black to red.
	/// </summary>
	public class PhantomPalette_thvbkred : TablePalette
	{
		public PhantomPalette_thvbkred()
		{
		}

		public PhantomPalette_thvbkred(bool inverted)
		{
			this.Inverted = inverted;
		}

		public PhantomPalette_thvbkred(bool inverted, bool saturationColors)
		{
			this.Inverted = inverted;
			this.UseSaturationColors = saturationColors;
		}

		public override string Name => "PhantomPalette_thvbkred";

		public override ColorF SaturateLowColor => ColorF.Black;

		public override ColorF SaturateHighColor => ColorF.White;

		public override ColorF GetColor(double intensity)
		{
			return GetTableColor(_table, intensity);
		}

		private static ColorF[] _table = new ColorF[]
		{
			new ColorF(1.0, 0.0, 0.0),
			new ColorF(0.0, 0.0, 0.0)
		};
	}

	/// <summary>
	/// Defines a table palette from black through red, orange and yellow to white.
	/// </summary>
	public class PhantomPalette_thvfire : TablePalette
	{
		public PhantomPalette_thvfire()
		{
		}

		public PhantomPalette_thvfire(bool inverted)
		{
			this.Inverted = inverted;
		}

		public PhantomPalette_thvfire(bool inverted, bool saturationColors)
		{
			this.Inverted = inverted;
			this.UseSaturationColors = saturationColors;
		}

		public override string Name => "PhantomPalette_thvfire";

		public override ColorF SaturateLowColor => ColorF.Black;

		public override ColorF SaturateHighColor => ColorF.White;

		public override ColorF GetColor(double intensity)
		{
			return GetTableColor(_table, intensity);
		}

		private static ColorF[] _table = new ColorF[]
		{
			new ColorF(1.0, 1.0, 1.0),
			new ColorF(1.0, 1.0, 0.0),
			new ColorF(1.0, 0.5, 0.0),
			new ColorF(1.0, 0.0, 0.0),
			new ColorF(0.0, 0.0, 0.0)
		};
	}

	/// <summary>
	/// Defines a table palette from black through dark blue and teal to cyan and white.
	/// </summary>
	public class PhantomPalette_thvmenthol : TablePalette
	{
		public PhantomPalette_thvmenthol()
		{
		}

		public PhantomPalette_thvmenthol(bool inverted)
		{
			this.Inverted = inverted;
		}

		public PhantomPalette_thvmenthol(bool inverted, bool saturationColors)
		{
			this.Inverted = inverted;
			this.UseSaturationColors = saturationColors;
		}

		public override string Name => "PhantomPalette_thvmenthol";

		public override ColorF SaturateLowColor => ColorF.Black;

		public override ColorF SaturateHighColor => ColorF.White;

		public override ColorF GetColor(double intensity)
		{
			return GetTableColor(_table, intensity);
		}

		private static ColorF[] _table = new ColorF[]
		{
			new ColorF(1.0, 1.0, 1.0),
			new ColorF(0.0, 1.0, 1.0),
			new ColorF(0.0, 0.5, 0.5),
			new ColorF(0.0, 0.0, 0.3),
			new ColorF(0.0, 0.0, 0.0)
		};
	}

	/// <summary>
	/// Defines a table palette from dark brown through sepia to cream.
	/// </summary>
	public class PhantomPalette_thvsepia : TablePalette
	{
		public PhantomPalette_thvsepia()
		{
		}

		public PhantomPalette_thvsepia(bool inverted)
		{
			this.Inverted = inverted;
		}

		public PhantomPalette_thvsepia(bool inverted, bool saturationColors)
		{
			this.Inverted = inverted;
			this.UseSaturationColors = saturationColors;
		}

		public override string Name => "PhantomPalette_thvsepia";

		public override ColorF SaturateLowColor => ColorF.Black;

		public override ColorF SaturateHighColor => ColorF.White;

		public override ColorF GetColor(double intensity)
		{
			return GetTableColor(_table, intensity);
		}

		private static ColorF[] _table = new ColorF[]
		{
			new ColorF(1.0, 0.94, 0.82),
			new ColorF(0.7, 0.5, 0.3),
			new ColorF(0.2, 0.1, 0.05)
		};
	}

	/// <summary>
	/// Defines a table palette from black through blue, green and red to grey and white.
	/// </summary>
	public class PhantomPalette_thvswvario : TablePalette
	{
		public PhantomPalette_thvswvario()
		{
		}

		public PhantomPalette_thvswvario(bool inverted)
		{
			this.Inverted = inverted;
		}

		public PhantomPalette_thvswvario(bool inverted, bool saturationColors)
		{
			this.Inverted = inverted;
			this.UseSaturationColors = saturationColors;
		}

		public override string Name => "PhantomPalette_thvswvario";

		public override ColorF SaturateLowColor => ColorF.Black;

		public override ColorF SaturateHighColor => ColorF.White;

		public override ColorF GetColor(double intensity)
		{
			return GetTableColor(_table, intensity);
		}

		private static ColorF[] _table = new ColorF[]
		{
			new ColorF(1.0, 1.0, 1.0),
			new ColorF(0.5, 0.5, 0.5),
			new ColorF(1.0, 0.0, 0.0),
			new ColorF(0.0, 1.0, 0.0),
			new ColorF(0.0, 0.0, 1.0),
			new ColorF(0.0, 0.0, 0.0)
		};
	}

	/// <summary>
	/// Defines a table palette from blue through cyan, green and yellow to red.
	/// </summary>
	public class Rainbow_VT : TablePalette
	{
		public Rainbow_VT()
		{
		}

		public Rainbow_VT(bool inverted)
		{
			this.Inverted = inverted;
		}

		public Rainbow_VT(bool inverted, bool saturationColors)
		{
			this.Inverted = inverted;
			this.UseSaturationColors = saturationColors;
		}

		public override string Name => "Rainbow VT";

		public override ColorF SaturateLowColor => ColorF.Black;

		public override ColorF SaturateHighColor => ColorF.White;

		public override ColorF GetColor(double intensity)
		{
			return GetTableColor(_table, intensity);
		}

		private static ColorF[] _table = new ColorF[]
		{
			new ColorF(1.0, 0.0, 0.0),
			new ColorF(1.0, 1.0, 0.0),
			new ColorF(0.0, 1.0, 0.0),
			new ColorF(0.0, 1.0, 1.0),
			new ColorF(0.0, 0.0, 1.0)
		};
	}
}
