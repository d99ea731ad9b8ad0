namespace Selmetra.Thermography.IRAccess
{
	/// <summary>
	/// Description of color alarm range selection methods 
	/// as represented in Selmetra V-File format.
	/// Not all methods are supported by all IR cameras.
	/// </summary>
	public enum ColorAlarmRangeSelection
	{
		/// <summary>
		/// These numbers follow the V-File representation, so changing them changes how files are
		/// read.
		/// </summary>
		AlarmAboveThreshold	= 0,
		AlarmBelowThreshold	= 1,
		AlarmInsideRange	= 2,
		AlarmOutsideRange	= 3,
		AlarmDewPoint		= 4
	}
}
