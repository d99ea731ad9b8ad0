namespace Selmetra.Thermography.IRImage
{
	using Selmetra.Thermography.IRAccess;

	/// <summary>
	/// Range of palette indices from _firstPaletteColorIndex to _lastPaletteColorIndex, drawn in
	/// _argbColor; check _valid before using the other fields.
	/// </summary>
	internal struct PaletteColorRange
	{
		public bool _valid;
		public uint _argbColor;
		public int _firstPaletteColorIndex;
		public int _lastPaletteColorIndex;
	}

	/// <summary>
	/// Each range is stored both as temperatures and as power values, so colors can be applied in
	/// either domain.
	/// </summary>
	internal struct SpecialColoringRange
	{
		//TemperatureUnit enum value
		public TemperatureUnit temperatureUnits;
		//min temperature for the palette range (in Deg C..)
		public float minTemp;
		//max temperature for the palette range (in Deg C..)
		public float maxTemp;
		//min power value for the palette range (in results of SetEmissivityAndBackgroundWattage(...))
		public uint minPowerValue;
		//max power value for the palette range (in results of SetEmissivityAndBackgroundWattage(...))
		public uint maxPowerValue;
		//required color (ARGB format)
		public uint color;
	}
}
