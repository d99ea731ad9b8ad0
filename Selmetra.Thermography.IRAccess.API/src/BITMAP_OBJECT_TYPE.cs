namespace Selmetra.Thermography.IRAccess
{
	/// <summary>
	/// This enum is used to denote the type of a Bitmap object to which an OpenAccess bitmap handle points.
	/// </summary>
	public enum BITMAP_OBJECT_TYPE
	{
		/// <summary>
		/// DEFAULT is -1 so it stays apart from the zero-based concrete types.
		/// </summary>
		DEFAULT = -1,

		// Could be used with AVIFrames_OpenEx() API, IRImg.LoadedIRImage property, and with any other 
		// argument/variable in managed code in IRAccess.dll (managed) that refers to the bitmap objects.
		// It could used with functions returning a HBITMAP value (e.g. - IRImg.Bitmap.GetHbitmap())
		STDOLE_PICTURE = 0,	

		// Could be used with AVIFrames_OpenEx() API, IRImg.LoadedIRImage property, and with any other 
		// argument/variable in managed code in IRAccess.dll (managed) that refers to the bitmap objects
		// It could not be used with functions returning a HBITMAP value (e.g. - IRImg.Bitmap.GetHbitmap())
		NET_BITMAP = 1,

		// Could be used with IRImg.LoadedIRImage property, or with other (but not all!) API functions that
		// that return an image object.
		// Actual API behavior needs to be verified.
		WPF_IMAGESOURCE = 2,

	}
}
