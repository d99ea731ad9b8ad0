namespace Selmetra.Thermography.IRAccess
{
	/// <summary>
	/// An enumeration with possible color alarm modes.
	/// </summary>
	/// 
	public enum ColorAlarmMode
	{
		/// <summary>
		/// Disabled is zero, so a default-initialized value means no alarm.
		/// </summary>
		Disabled	= 0,
		Isotherm	= 1,
		ColorAlarm	= 2
	}
}
