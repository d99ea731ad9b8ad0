/*
 * A fixed field of view for the IR sensor. Its location is the sensor rectangle, sized once at
 * construction; offsets and deltas are always (0, 0), and setting an offset does nothing.
 * ZeroAdjustment returns 1 without using its point. IsFOVAdjustable keeps the base false, so
 * travel queries return 0 and moves return -1.
 */
using System.Drawing;
using Selmetra.Thermography.IRAccess;

namespace Selmetra.Thermography.IRImage
{
	internal sealed class IRSensorFOV : SensorFOV
	{
		protected Rectangle _irSensorRect;

		// The IR sensor's pixels, at the origin.
		public IRSensorFOV(IRImageBase image)
		{
			_irSensorRect = new Rectangle(Point.Empty, image.GetIRSensor().GetSize());
		}

		public IRSensorFOV(IRMovieObjectBase movie)
		{
			_irSensorRect = new Rectangle(Point.Empty, movie.GetIRSensor().GetSize());
		}

		public sealed override Rectangle GetSensorLocation()
		{
			return _irSensorRect;
		}

		public sealed override int ZeroAdjustment(Point zeroPoint)
		{
			return 1;
		}

		public sealed override Point GetCurrentOffset()
		{
			return new Point(0, 0);
		}

		public sealed override void SetCurrentOffset(Point value)
		{
		}

		public sealed override Point GetImageOffsetDelta(FusionAdjustmentDirection direction)
		{
			return new Point(0, 0);
		}
	}
}
