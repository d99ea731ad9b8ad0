/*
 * Visible-light field of view that forwards every query to the image's ControlImage. The control
 * image is fetched afresh on each call, together with the image's current PIP mode, so parallax
 * offsets are read and written for that mode. When the control image is null each member falls
 * back: not adjustable, an empty rectangle, (0, 0) offsets and deltas, 0 travel, and -1 from
 * ZeroAdjustment and MoveXY, while SetCurrentOffset does nothing. Travel and move calls reach this
 * class only through the base-class checks of direction and adjustability.
 */
using System.Drawing;
using System.Runtime.InteropServices;
using Selmetra.Thermography.IRAccess;
using Selmetra.Thermography.IRAccess1;

namespace Selmetra.Thermography.IRImage
{
	internal sealed class VLSensorFOV : SensorFOV
	{
		/// <summary>
		/// _image is set only by the image constructor and _movie only by the movie constructor; no
		/// member here reads _movie.
		/// </summary>
		protected IRImageBase _image;

		protected IRMovieObjectBase _movie;

		public VLSensorFOV(IRImageBase image)
		{
			_image = image;
		}

		// Every member reads the control image of _image, which a movie's FOV does not have.
		public VLSensorFOV(IRMovieObjectBase movie)
		{
			_movie = movie;
		}

		[return: MarshalAs(UnmanagedType.U1)]
		public sealed override bool IsFOVAdjustable()
		{
			ControlImage controlImageObj = _image.GetControlImageObj();
			if (null != controlImageObj)
			{
				return controlImageObj.IsFOVAdjustmentSupported();
			}
			return false;
		}

		public sealed override Rectangle GetSensorLocation()
		{
			ControlImage controlImageObj = _image.GetControlImageObj();
			bool pIPMode = _image.GetPIPMode();
			short xOffset = 0;
			short yOffset = 0;
			// Parallax offsets are fetched only when adjustable; otherwise zeros are passed, so
			// the rectangle carries no parallax shift.
			if (IsFOVAdjustable())
			{
				xOffset = controlImageObj.GetXParallaxOffset(pIPMode);
				yOffset = controlImageObj.GetYParallaxOffset(pIPMode);
			}
			// Like IsFOVAdjustable, this null-checks controlImageObj before calling it.
			if (null == controlImageObj)
			{
				return Rectangle.Empty;
			}
			return controlImageObj.GetSensorFOVRectForDesktop(pIPMode, xOffset, yOffset);
		}

		public sealed override int ZeroAdjustment(Point zeroPoint)
		{
			ControlImage controlImageObj = _image.GetControlImageObj();
			if (null != controlImageObj)
			{
				return controlImageObj.ZeroAdjustment(zeroPoint);
			}
			return -1;
		}

		public sealed override Point GetCurrentOffset()
		{
			ControlImage controlImageObj = _image.GetControlImageObj();
			bool pIPMode = _image.GetPIPMode();
			if (null == controlImageObj)
			{
				return new Point(0, 0);
			}
			return new Point(controlImageObj.GetXParallaxOffset(pIPMode), controlImageObj.GetYParallaxOffset(pIPMode));
		}

		public sealed override void SetCurrentOffset(Point value)
		{
			ControlImage controlImageObj = _image.GetControlImageObj();
			bool pIPMode = _image.GetPIPMode();
			if (null == controlImageObj)
			{
				return;
			}
			// In the default unchecked context the cast to short keeps the low 16 bits, so
			// coordinates outside -32768..32767 wrap instead of being clamped.
			controlImageObj.SetXParallaxOffset(pIPMode, (short)value.X);
			controlImageObj.SetYParallaxOffset(pIPMode, (short)value.Y);
		}

		public sealed override Point GetImageOffsetDelta(FusionAdjustmentDirection direction)
		{
			ControlImage controlImageObj = _image.GetControlImageObj();
			if (null != controlImageObj)
			{
				return controlImageObj.GetImageOffsetDelta(direction);
			}
			return new Point(0, 0);
		}

		protected sealed override int GetTravelLimit([MarshalAs(UnmanagedType.U1)] bool xAxis, int direction)
		{
			ControlImage controlImageObj = _image.GetControlImageObj();
			if (null != controlImageObj)
			{
				// Direction is nonzero and the FOV reported adjustable by the time this runs; the
				// control image is still fetched again and null-checked.
				return controlImageObj.GetParallaxMovementLimitForDesktop(xAxis, direction, _image.GetPIPMode());
			}
			return 0;
		}

		protected sealed override int MoveXY([MarshalAs(UnmanagedType.U1)] bool xAxis, int direction, int numPixels)
		{
			ControlImage controlImageObj = _image.GetControlImageObj();
			if (null != controlImageObj)
			{
				// The control image's result is returned unchanged; -1 matches the base-class
				// failure code.
				return controlImageObj.AdjustParallaxForDesktop(xAxis, direction, _image.GetPIPMode(), numPixels);
			}
			return -1;
		}
	}
}
