namespace Selmetra.Thermography.IRAccess
{
	/// <summary>
	/// An enumeration used to indicate the direction of one of 4 IR fusion directions.
	/// The IR fusion direction is used in the OA's VLInMSX support.  Note that only one 
	/// correction of the 5 can be non-zero at any given time.
	/// </summary>
	public enum FusionAdjustmentDirection
	{
		/// <summary>
		/// None is zero, so by default there is no fusion shift.
		/// </summary>
		None	= 0,
		Left	= 1,
		Right	= 2,
		Up		= 3,
		Down	= 4
	}
}
