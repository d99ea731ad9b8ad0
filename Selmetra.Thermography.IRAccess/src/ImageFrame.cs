using System.Drawing;

namespace Selmetra.Thermography.IRAccess
{
	/// <summary>
	/// Represents a single image in a frame. This is meant to hold the blended image + canvas in the future.
	/// </summary>
	public class ImageFrame : IImageFrame
	{
		Image _image;
		Point _location;
		Size _size;

		/// <summary>
		/// Get the placeholder image.
		/// </summary>
		public object OverlayImage { get { return _image; } }

		/// <summary>
		/// Location and size are stored as given; nothing here checks them against the image
		/// bounds.
		/// </summary>
		public Point ImageLocationWithinAVI { get { return _location; } }
		public Size SizeWithinAVI { get { return _size; } }

		/// <summary>
		/// The image is kept by reference and returned as object through OverlayImage.
		/// </summary>
		public ImageFrame(Image image, Point location, Size size)
		{
			_image = image;
			_location = location;
			_size = size;
		}

	}
}
