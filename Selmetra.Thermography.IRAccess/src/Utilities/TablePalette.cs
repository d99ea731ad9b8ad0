namespace Selmetra.Thermography.IRAccess.Utilities
{
	using System;

	/// <summary>
	/// Base of the palettes given as a colour table. The first table entry is the colour of
	/// intensity 1 and the last the colour of intensity 0; colours between entries are blended
	/// linearly.
	/// </summary>
	public abstract class TablePalette : Palette
	{
		/// <summary>
		/// The saturation colour of an intensity outside 0..1 where saturation colours are used; else
		/// null, with the intensity clamped to 0..1 and inverted where the palette is.
		/// </summary>
		private ColorF? Saturate(ref double intensity)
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
			return null;
		}

		protected ColorF GetTableColor(ColorF[] table, double intensity)
		{
			ColorF? saturated = Saturate(ref intensity);
			if (saturated.HasValue)
				return saturated.Value;

			double position = (1.0 - intensity) * (table.Length - 1);
			int index = (int)Math.Floor(position);
			if (index >= table.Length - 1)
				return table[table.Length - 1];

			double fraction = position - index;
			ColorF a = table[index];
			ColorF b = table[index + 1];
			return new ColorF(a.R + (b.R - a.R) * fraction, a.G + (b.G - a.G) * fraction, a.B + (b.B - a.B) * fraction);
		}

		/// <summary>
		/// Table of RGB565 values, the first entry the colour of intensity 0 and the last the colour
		/// of intensity 1.
		/// </summary>
		protected ColorF GetTableColor(ushort[] table565, double intensity)
		{
			ColorF? saturated = Saturate(ref intensity);
			if (saturated.HasValue)
				return saturated.Value;

			int v = table565[(int)Math.Round(intensity * (table565.Length - 1))];
			return new ColorF(((v >> 11) & 31) / 31.0, ((v >> 5) & 63) / 63.0, (v & 31) / 31.0);
		}
	}
}
