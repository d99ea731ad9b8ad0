using System.Drawing;

namespace Selmetra.Thermography.IRAccess
{
	/// <summary>
	/// Field of view of the IR or visible-light sensor within the image, and its adjustment.
	/// </summary>
	public interface ISensorFOV
	{
		Rectangle SensorLocation { get; }
		bool IsAdjustable { get; }
		int GetXTravelLimit(int direction);
		int GetYTravelLimit(int direction);
		int MoveX(int direction, int numPixels);
		int MoveY(int direction, int numPixels);
		int ZeroAdjustment(Point zeroPoint);
		Point CurrentOffset { get; set; }
		Point GetImageOffsetDelta(FusionAdjustmentDirection direction);
	}
}
