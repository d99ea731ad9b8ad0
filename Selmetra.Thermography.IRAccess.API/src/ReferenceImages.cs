using System.ComponentModel;
using System.Drawing;

namespace Selmetra.Thermography.IRAccess
{
	/// <summary>
	/// Reference images stored with an image, counted and indexed per type.
	/// </summary>
	public interface ReferenceImages
	{
		event PropertyChangedEventHandler PropertyChanged;
		int GetReferenceImageCount(int type);
		ReferenceImage GetReferenceImageByIndex(int type, int index);
		ReferenceImage GetReferenceImageByIndex(Size requestedSize, int type, int index);
		void DeleteReferenceImageByIndex(int type, int index);
	}

	public interface ReferenceImage
	{
		Image GetImage();
	}
}
