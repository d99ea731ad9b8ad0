namespace Selmetra.Thermography.IRAccess
{
	/// <summary>
	/// An enumeration used to indicate the image sharpening mode 
	/// in OA's Advanced Fusion (AF).
	/// </summary>
	public enum IMAGE_SHARPENING_MODE
	{
		/// <summary>
		/// ES_NONE is zero, so sharpening is off by default.
		/// </summary>
		ES_NONE         = 0,
		ES_CANNY        = 1,
		ES_EDGESHARP    = 2
	}
}
