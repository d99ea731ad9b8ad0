namespace Selmetra.Thermography.IRAccess
{
	/// <summary>
	/// What an image, a loadable or an image-loader plug-in holds, and which kind of source the
	/// IR library loads an image from. InvalidImage (0) is "no type". The IR image kinds are
	/// distinct bits, so IsiImageMask selects all of them at once.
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
		IsiImageMask = IRImage | PIP | IRMovie | IR_VIDEO | Streaming,

		Sequence = 0x20,
		PowerImage,
		ProIRImage,
		IR_OVERLAY_IMAGE,
		Audio,

		// Image sources and file formats the IR library reads
		MatroskaMKV,
		MAXFileV2_SplitVector,
		ImageTypes_ExtensionBased,
		RTVImages,
		RexAhab,
		SelmetraVideoIS3,
		IMAGE_TYPE_COMBOTOOL,
		IR_IMAGE_TYPE_RAPTOR,
		IR_IMAGE_TYPE_DAYTONA_MPI,

		// Other images and sources
		VISIBLE_LIGHT_IMAGE,
		JPG,
		MOV,
		Camera
	}
}
