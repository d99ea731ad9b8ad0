using System.Drawing;
using System.Drawing.Drawing2D;
using System.Drawing.Imaging;

namespace Selmetra.Thermography.IRAccess
{
	/// <summary>
	/// How an image's bitmaps are generated; null overrides mean "use the image's own setting".
	/// </summary>
	public interface IIRBitmapGenerationSettings
	{
		Size IRBitmapSize { get; set; }
		float FractionalZoom { get; set; }
		BITMAP_OBJECT_TYPE BitmapObjectType { get; set; }
		PixelFormat BitmapFormat { get; set; }
		InterpolationMode IRPortionInterpolationMode { get; set; }
		InterpolationMode VLPortionInterpolationMode { get; set; }
		bool? PIPModeOverride { get; set; }
		int? BlendingLevelOverride { get; set; }
	}
}
