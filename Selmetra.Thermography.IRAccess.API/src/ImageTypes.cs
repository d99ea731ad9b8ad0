namespace Selmetra.Thermography.IRAccess
{
	/// <summary>
	/// What an image, a loadable or an image-loader plug-in holds, and which kind of source the
	/// IR library loads an image from. InvalidImage (0) is "no type"; IsiImageMask has every
	/// bit set, so it shares a bit with every kind an image or plug-in can have.
	/// </summary>
	public enum ImageTypes
	{
		InvalidImage = 0,

		// IR images: still, picture-in-picture (IR with visible light), movie, video, live stream
		IRImage = 0x1,
		PIP = 0x2,
		IRMovie = 0x4,
		IR_VIDEO = 0x8,
		Streaming = 0x10,
		IsiImageMask = 0x7FFFFFFF,

		Sequence = 0x20,
		PowerImage = 0x40,
		ProIRImage = 0x60,
		IR_OVERLAY_IMAGE = 0x80,
		Audio = 0xA0,

		// Image sources and file formats the IR library reads
		MatroskaMKV = 0xC0,
		MAXFileV2_SplitVector = 0xE0,
		ImageTypes_ExtensionBased = 0x100,
		RTVImages = 0x120,
		RexAhab = 0x140,
		SelmetraVideoIS3 = 0x160,
		IMAGE_TYPE_COMBOTOOL = 0x180,
		IR_IMAGE_TYPE_RAPTOR = 0x1A0,
		IR_IMAGE_TYPE_DAYTONA_MPI = 0x1C0,

		// Other images and sources
		VISIBLE_LIGHT_IMAGE = 0x1E0,
		JPG = 0x200,
		MOV = 0x220,
		Camera = 0x240
	}
}
