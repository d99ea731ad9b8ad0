namespace Selmetra.Thermography.IRAccess
{
	//-- Specific file type

	public enum FILE_TYPE
	{
		/// <summary>
		/// Each value is a single distinct bit, and NONE is zero.
		/// </summary>
		NONE			= 0x00000000,
		INFRARED		= 0x00000001,
		VISIBLELIGHT	= 0x00000002,
		VIDEO			= 0x00000004,
		IRVIDEO			= 0x00000008,
		// Camera movies of fixed frame size: CHM portrait 480x640, JPG landscape 640x480
		selmetra_CHM	= 0x00000010,
		selmetra_JPG	= 0x00000020
	}
}
