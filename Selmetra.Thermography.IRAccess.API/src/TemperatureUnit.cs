namespace Selmetra.Thermography.IRAccess
{
	/// <summary>
	/// Temperature units. Kelvin, Celsius and Fahrenheit keep the codes 0, 1 and 2 that the image
	/// files store in their 3-bit display-unit field, so a stored code casts straight to a unit.
	/// UltraContrast (-1) stands for "no unit": ultra-contrast palettes and gas-find images show
	/// no temperatures.
	/// </summary>
	public enum TemperatureUnit
	{
		UltraContrast = -1,
		Kelvin = 0,
		Celsius = 1,
		Fahrenheit = 2
	}
}
