/*
 * Exposes an IRImage SensorFOV object through the IRAccess ISensorFOV interface by forwarding each
 * property and method to it. The wrapped object is set once in the constructor and never replaced,
 * so every call acts on the same underlying field-of-view state. Direction, pixel-count and point
 * arguments pass through unchanged.
 */
using System;
using System.Drawing;

namespace Selmetra.Thermography.IRAccess1
{
	internal sealed class SensorFOVProxy : Selmetra.Thermography.IRAccess.ISensorFOV
	{
		private Selmetra.Thermography.IRImage.SensorFOV _sensorFOVObj;

		public SensorFOVProxy(Selmetra.Thermography.IRImage.SensorFOV sensorFOVObj)
		{
			_sensorFOVObj = sensorFOVObj;
			// A null argument throws here, so the forwarding members below need no null checks.
			if (sensorFOVObj == null)
			{
				throw new ArgumentNullException("sensorFOVObj");
			}
		}

		public Rectangle SensorLocation
		{
			get
			{
				return _sensorFOVObj.GetSensorLocation();
			}
		}

		public bool IsAdjustable
		{
			get
			{
				return _sensorFOVObj.IsFOVAdjustable();
			}
		}

		public int GetXTravelLimit(int direction)
		{
			return _sensorFOVObj.GetXTravelLimit(direction);
		}

		public int GetYTravelLimit(int direction)
		{
			return _sensorFOVObj.GetYTravelLimit(direction);
		}

		public int MoveX(int direction, int numPixels)
		{
			return _sensorFOVObj.MoveX(direction, numPixels);
		}

		public int MoveY(int direction, int numPixels)
		{
			return _sensorFOVObj.MoveY(direction, numPixels);
		}

		public int ZeroAdjustment(Point zeroPoint)
		{
			return _sensorFOVObj.ZeroAdjustment(zeroPoint);
		}

		public Point CurrentOffset
		{
			get
			{
				return _sensorFOVObj.GetCurrentOffset();
			}
			// Writing the offset goes straight to the wrapped object, so the next read returns
			// whatever that object then reports.
			set
			{
				_sensorFOVObj.SetCurrentOffset(value);
			}
		}

		public Point GetImageOffsetDelta(Selmetra.Thermography.IRAccess.FusionAdjustmentDirection direction)
		{
			return _sensorFOVObj.GetImageOffsetDelta(direction);
		}
	}
}
