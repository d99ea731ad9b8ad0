namespace Selmetra.Thermography.IRAccess
{
	/// <summary>
	/// Unit system for distances: SI (metres) or Imperial (feet and inches). Settings store it by
	/// name ("SI" is the default); SI and IMPERIAL are also the UI's phrase IDs for the two.
	/// </summary>
	public enum MeasurementUnitSystem
	{
		SI = 0,
		Imperial = 1
	}
}
