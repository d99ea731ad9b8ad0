namespace Selmetra.Thermography.IRAccess
{
	/// <summary>
	/// Unit system for distances: SI (metres) or Standard (feet and inches). Settings store it by
	/// name ("SI" is the default).
	/// </summary>
	public enum MeasurementUnitSystem
	{
		SI = 0,
		Standard = 1
	}
}
