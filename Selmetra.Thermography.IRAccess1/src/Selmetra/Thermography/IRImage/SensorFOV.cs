/*
 * Abstract field-of-view contract for a sensor. Subclasses supply the location and offset members.
 * The public travel and move methods check the direction, and for moves the pixel count, then
 * check IsFOVAdjustable. Only then do they dispatch to GetTravelLimit or MoveXY, with an axis flag
 * that is true for X. The base versions of those two hooks throw NotSupportedException, so a
 * subclass that reports itself adjustable has to override both.
 */
using System;
using System.Drawing;
using System.Runtime.InteropServices;
using Selmetra.Thermography.IRAccess;

namespace Selmetra.Thermography.IRImage
{
	internal abstract class SensorFOV
	{
		public abstract Rectangle GetSensorLocation();

		public abstract int ZeroAdjustment(Point zeroPoint);

		public abstract Point GetCurrentOffset();

		public abstract void SetCurrentOffset(Point value);

		public abstract Point GetImageOffsetDelta(FusionAdjustmentDirection direction);

		[return: MarshalAs(UnmanagedType.U1)]
		public virtual bool IsFOVAdjustable()
		{
			return false;
		}

		public int GetXTravelLimit(int direction)
		{
			// Direction is tested first, so a zero direction returns -1 even for a non-adjustable
			// FOV, which otherwise reports 0 travel.
			if (direction == 0)
			{
				return -1;
			}
			if (!IsFOVAdjustable())
			{
				return 0;
			}
			return GetTravelLimit(true, direction);
		}

		public int GetYTravelLimit(int direction)
		{
			if (direction == 0)
			{
				return -1;
			}
			if (!IsFOVAdjustable())
			{
				return 0;
			}
			return GetTravelLimit(false, direction);
		}

		public int MoveX(int direction, int numPixels)
		{
			// A zero direction, a negative pixel count or a non-adjustable FOV each returns -1
			// without reaching MoveXY; a count of 0 is passed on.
			if (direction == 0 || numPixels < 0 || !IsFOVAdjustable())
			{
				return -1;
			}
			return MoveXY(true, direction, numPixels);
		}

		public int MoveY(int direction, int numPixels)
		{
			if (direction == 0 || numPixels < 0 || !IsFOVAdjustable())
			{
				return -1;
			}
			return MoveXY(false, direction, numPixels);
		}

		[return: MarshalAs(UnmanagedType.U1)]
		protected static bool IsValidDirection(int dir)
		{
			return dir != 0;
		}

		protected static void ThrowFOVAdjustmentNotSupported()
		{
			throw new NotSupportedException("FOV adjustment");
		}

		protected virtual int GetTravelLimit([MarshalAs(UnmanagedType.U1)] bool xAxis, int direction)
		{
			ThrowFOVAdjustmentNotSupported();
			return 0;
		}

		protected virtual int MoveXY([MarshalAs(UnmanagedType.U1)] bool xAxis, int direction, int numPixels)
		{
			ThrowFOVAdjustmentNotSupported();
			return 0;
		}
	}
}
