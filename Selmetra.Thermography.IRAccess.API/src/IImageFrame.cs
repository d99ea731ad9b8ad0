/*
 * Describes a frame overlay and its location and size inside an AVI.
 */
using System.Drawing;

namespace Selmetra.Thermography.IRAccess
{
	public interface IImageFrame
	{
		object  OverlayImage { get; }
		Point   ImageLocationWithinAVI { get; }
		Size    SizeWithinAVI { get; }
	}
}
