namespace Selmetra.Thermography.IRAccess
{
	/// <summary>
	/// Palette scaling mode; the first three follow the palette data's PaletteModeType codes.
	/// </summary>
	public enum PALETTE_MODE_TYPE
	{
		LINEAR = 0,
		PALETTE_SCALING_ULTRACONTRAST = 1,
		GAS_FIND_MODE = 2,
		STATEFUL_PALETTE = 3
	}
}
