/*
 * Adapts a 1280x1024 FLEXCAM visible-light control image to the common ControlImage interface used
 * for IR fusion on the desktop. New checks the image size and works out which photo-sensor
 * rectangle the IR image covers at zero parallax, using the IR sensor size and the lens type. It
 * clamps the stored non-PIP parallax offsets to that rectangle's margins and keeps the margins as
 * bounds. Parallax offsets, PIP mode and alpha level stay in the wrapped control image; the
 * rectangle, movement-limit and adjust methods read and write them there.
 * GetSensorFOVRectForDesktop supplies the geometry that the limit and adjust methods measure from.
 */
#pragma warning disable 0105

using System;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using System.Runtime.ExceptionServices;
using System.Drawing;
using System.Drawing.Imaging; 
using System.Drawing.Drawing2D;

using ClrMarshal;
using Selmetra.Thermography.IRAccess;
using Selmetra.Thermography.IRData;


namespace Selmetra.Thermography.IRAccess1
{
	// This object is intended for image data that comes from the FLEXCAM camera.
	// This class extends the common ControlImage class.

	#region Class ControlImageFlexCam declaration

	internal sealed partial class ControlImageFlexCam : ControlImage
	{
		/// <summary>
		/// New accepts a control image only when its size is exactly 1280 by 1024, and the
		/// unadjusted field of view is centred within these dimensions.
		/// </summary>
		protected const ushort	FLEXCAM_PHOTO_SENSOR_WIDTH = 1280;
		protected const ushort	FLEXCAM_PHOTO_SENSOR_HEIGHT = 1024;

		/// <summary>
		/// Holds the parallax offsets, PIP mode and alpha level; every parallax getter and setter
		/// here reads or writes them through it rather than keeping a copy.
		/// </summary>
		private IControlImageFlexCam	_controlImage;
		/// <summary>
		/// Photo-sensor rectangle covered by the IR image in PIP mode at zero parallax, set once in
		/// New from GetUnadjustedPhotoSensorFOVForDesktop.
		/// </summary>
		private Rectangle				_unadjustedFov;
		/// <summary>
		/// _xLeftLimit holds the negative X bound and _xRightLimit the positive one; for the
		/// standard lens on a 160x120 sensor they are -113 and 113, and the Y pair is -117 and 116.
		/// </summary>
		private int						_xLeftLimit;
		private int						_xRightLimit;
		private int						_yTopLimit;
		private int						_yBottomLimit;

		/// <summary>
		/// Protected, so instances come only from New, which fills every field after construction.
		/// </summary>
		protected ControlImageFlexCam()
		{
			//User level code, constructor
			_controlImage = null;
			_unadjustedFov = Rectangle.Empty;
			_xLeftLimit = _xRightLimit = _yTopLimit = _yBottomLimit = 0;
			//User level code end;
		}

		#region Unique public ControlImageFlexCam methods

		[return:MarshalAs(UnmanagedType.U1)]
		public sealed override bool UsesStandardPIPAreaSizing()
		{
			//User level code, for method UsesStandardPIPAreaSizing
			return true;
			//User level code end;
		}

		/// <summary>
		/// Only the IR sensor width is checked: 160 or 320 both give a 320 by 240 area, and any
		/// other width gives 0 by 0.
		/// </summary>
		public sealed override Size GetPIPAreaSize(Size irSensorSize)
		{
			switch (irSensorSize.Width)
			{
				case 160:
				{
					Size	sizeOfPIPArea = new Size(320, 240);

					return sizeOfPIPArea;
				}

				case 320:
				{
					Size	sizeOfPIPArea = new Size(320, 240);

					return sizeOfPIPArea;
				}
			}

			return new Size(0, 0);
		}

		public sealed override short GetXParallaxOffset([MarshalAs(UnmanagedType.U1)] bool pipMode)
		{
			return _controlImage.GetXParallaxOffset(pipMode);
		}
		public sealed override short GetYParallaxOffset([MarshalAs(UnmanagedType.U1)] bool pipMode)
		{
			return _controlImage.GetYParallaxOffset(pipMode);
		}

		public sealed override void SetXParallaxOffset([MarshalAs(UnmanagedType.U1)] bool pipMode, short value)
		{
			_controlImage.SetXParallaxOffset(pipMode, value);
		}
		public sealed override void SetYParallaxOffset([MarshalAs(UnmanagedType.U1)] bool pipMode, short value)
		{
			_controlImage.SetYParallaxOffset(pipMode, value);
		}

		public sealed override Rectangle GetSensorFOVRectForDesktop([MarshalAs(UnmanagedType.U1)] bool pipMode,
			short xParallaxOffset, short yParallaxOffset)
		{
			// Check the validity of parallax
			if (xParallaxOffset != 0)
			{
				// Offsets are clamped into the stored bounds for this call only, without changing
				// the stored values; with bounds -113 and 113 an offset of 200 is treated as 113.
				if (xParallaxOffset < 0)
					xParallaxOffset = (short)Math.Max(_xLeftLimit, xParallaxOffset);
				else
					xParallaxOffset = (short)Math.Min(_xRightLimit, xParallaxOffset);
			}
			if (yParallaxOffset != 0)
			{
				if (yParallaxOffset < 0)
					yParallaxOffset = (short)Math.Max(_yTopLimit, yParallaxOffset);
				else
					yParallaxOffset = (short)Math.Min(_yBottomLimit, yParallaxOffset);
			}

			// In PIP-mode of FlexCam, we can simply return the unadjusted field of view
			// with parallax offset values.
			if (pipMode)
			{
				// The rectangle moves opposite to the parallax offset, so a positive X offset
				// shifts the field of view to the left.
				Rectangle	rcPIP = _unadjustedFov;
				rcPIP.Offset(-xParallaxOffset, -yParallaxOffset);
				return rcPIP;
			}

			// In blending-mode, we have to compose the rectangle with parallax offset using
			// a default rectangle which is as half as big as the PIP-mode rectangle while 
			// both of them should cover the same area at the center.
			int		wid = _unadjustedFov.Width >> 1;
			// Example: a 1054 by 791 field of view at (113,116) gives a 527 by 395 rectangle at
			// (376,314), which has the same centre as the PIP rectangle.
			int		hgt = _unadjustedFov.Height >> 1;
			int		left = _unadjustedFov.Left + ((_unadjustedFov.Width - wid) >> 1);
			int		top = _unadjustedFov.Top + ((_unadjustedFov.Height - hgt) >> 1);
			Rectangle	rc = new Rectangle(left, top, wid, hgt);

			rc.Offset(-xParallaxOffset, -yParallaxOffset);
			return rc;
		}

		/// <summary>
		/// The limit is the gap between the current field of view, built from the stored offsets,
		/// and the opposite frame edge. A negative move subtracts from the offset, and because
		/// Offset negates it, the rectangle shifts right or down. Returns -1 for dir 0.
		/// </summary>
		public sealed override int GetParallaxMovementLimitForDesktop([MarshalAs(UnmanagedType.U1)] bool xDir,
			int dir, [MarshalAs(UnmanagedType.U1)] bool pipMode)
		{
			if (dir == 0)
			{
				return -1;
			}

			int		limit;

			Rectangle	rcFov1 = GetSensorFOVRectForDesktop(pipMode, _controlImage.GetXParallaxOffset(pipMode),
				_controlImage.GetYParallaxOffset(pipMode));

			// Example: in PIP mode at zero offset, with the standard lens on a 160x120 sensor,
			// Right is 1167, so moving left allows 1280 - 1167 = 113 pixels, which matches the
			// clamp bound.
			if (dir < 0)	// To the left/top side
			{
				if (xDir)
					limit = _width - rcFov1.Right;
				else
					limit = _height - rcFov1.Bottom;
			}
			else		// To the right/bottom
			{
				if (xDir)
					limit = rcFov1.Left;
				else
					limit = rcFov1.Top;
			}

			return limit;
		}

		/// <summary>
		/// Returns -1 when dir is 0 or numPixels is negative, and returns the limit without moving
		/// when numPixels is 0; otherwise the move is capped at the limit and the unused remainder
		/// is returned.
		/// </summary>
		public sealed override int AdjustParallaxForDesktop([MarshalAs(UnmanagedType.U1)] bool xDir,
			int dir, [MarshalAs(UnmanagedType.U1)] bool pipMode, int numPixels)
		{
			if (dir != 0 && numPixels >= 0)
			{
				int		dirMod = 0;

				int		limit = GetParallaxMovementLimitForDesktop(xDir, dir, pipMode);
				if (numPixels == 0)
				{
					return limit;
				}

				// Example: a limit of 113 with numPixels 50 moves the offset by 50 (subtracting
				// when dir is negative) and returns 63.
				int		offset = Math.Min(limit, numPixels);
				int		remaining = limit - offset;

				if (dir < 0)
					dirMod = -offset;
				else
					dirMod = offset;

				if (xDir)
				{
					int	xOffset = _controlImage.GetXParallaxOffset(pipMode) + dirMod;

					_controlImage.SetXParallaxOffset(pipMode, (short)xOffset);
				}
				else
				{
					int	yOffset = _controlImage.GetYParallaxOffset(pipMode) + dirMod;

					_controlImage.SetYParallaxOffset(pipMode, (short)yOffset);
				}

				return remaining;
			}

			return -1;
		}

		/// <summary>
		/// zeroPoint is not read; both non-PIP offsets are reset to 0 and 1 is returned.
		/// </summary>
		public sealed override int ZeroAdjustment(Point zeroPoint)
		{
			_controlImage.SetXParallaxOffset(false, 0);
			_controlImage.SetYParallaxOffset(false, 0);
			return 1;
		}
		/// <summary>
		/// This and SetCurrentOffset act only on the non-PIP offsets; the setter narrows each
		/// coordinate to short.
		/// </summary>
		public sealed override Point GetCurrentOffset()
		{
			Point	point = new Point(_controlImage.GetXParallaxOffset(false),
				_controlImage.GetYParallaxOffset(false));

			return point;
		}
		public sealed override void SetCurrentOffset(Point value)
		{
			_controlImage.SetXParallaxOffset(false, (short)value.X);
			_controlImage.SetYParallaxOffset(false, (short)value.Y);
		}

		/// <summary>
		/// Right maps to -1 and Left to +1 because GetSensorFOVRectForDesktop shifts the rectangle
		/// by the negated offset; any other direction yields (0,0).
		/// </summary>
		public sealed override Point GetImageOffsetDelta(FusionAdjustmentDirection direction)
		{
			int		offsetAdjustX = 0;
			int		offsetAdjustY = 0;

			switch (direction)
			{
				case FusionAdjustmentDirection.Right:
					offsetAdjustX = -1;
					break;
				case FusionAdjustmentDirection.Left:
					offsetAdjustX = 1;
					break;
				case FusionAdjustmentDirection.Up:
					offsetAdjustY = -1;
					break;
				case FusionAdjustmentDirection.Down:
					offsetAdjustY = 1;
					break;
			}

			Point	offsetAdjust = new Point(offsetAdjustX, offsetAdjustY);
		
			return offsetAdjust;
		}

		/// <summary>
		/// Shares GetBitmapForDesktopInternal with GetBitmapForIRBlendingOnDesktop, passing true as
		/// the second argument, false for PIP mode and zero for both parallax offsets.
		/// </summary>
		public sealed override Bitmap GetWholeSensorBitmap(int frameIndex,
			int requiredWidth, int requiredHeight,
			PixelFormat pixFormat, InterpolationMode interpolationMode, ref int err)
		{
			return GetBitmapForDesktopInternal(frameIndex, true, false, requiredWidth, requiredHeight, 0, 0,
				pixFormat, interpolationMode, ref err);
		}

		public sealed override Bitmap GetBitmapForIRBlendingOnDesktop(int frameIndex,
			[MarshalAs(UnmanagedType.U1)] bool pipMode, int requiredWidth, int requiredHeight, short xParallaxOffset, short yParallaxOffset,
			PixelFormat pixFormat, InterpolationMode interpolationMode, ref int err)
		{
			return GetBitmapForDesktopInternal(frameIndex, false, pipMode, requiredWidth, requiredHeight, xParallaxOffset, yParallaxOffset,
				pixFormat, interpolationMode, ref err);
		}

		#endregion Unique public ControlImageFlexCam methods

		#region Unique public ControlImageFlexCam methods not in the interface

		/// <summary>
		/// These members forward straight to the wrapped control image and can be reached only
		/// through the concrete type.
		/// </summary>
		[return:MarshalAs(UnmanagedType.U1)]
		public bool GetPIPMode()
		{
			return _controlImage.GetPIPMode();
		}
		public void SetPIPMode([MarshalAs(UnmanagedType.U1)] bool pipMode)
		{
			_controlImage.SetPIPMode(pipMode);
		}

		public byte GetAlphaLevel()
		{
			return _controlImage.GetAlphaLevel();
		}
		public byte SetAlphaLevel(byte alphaLevel)
		{
			return _controlImage.SetAlphaLevel(alphaLevel);
		}

		public int GetIRLensType()
		{
			return (int)(_controlImage.GetIRLensType());
		}

		#endregion Unique public ControlImageFlexCam methods not in the interface

		/// <summary>
		/// err is 87 when controlImage is null, when its size is not 1280x1024, or when the IR
		/// sensor size gives no field of view. It is 8 when construction runs out of memory, and 0
		/// on success. Stored non-PIP offsets outside the bounds are written back clamped before
		/// the object is built.
		/// </summary>
		public static ControlImageFlexCam New(IControlImageFlexCam controlImage,
			ushort irSensorWidth, ushort irSensorHeight, ref int err)
		{
			if (controlImage == null)
			{
				err = 87;
				return null;
			}

			ushort	wid = controlImage.GetWidth();
			ushort	hgt = controlImage.GetHeight();

			if (wid != FLEXCAM_PHOTO_SENSOR_WIDTH || hgt != FLEXCAM_PHOTO_SENSOR_HEIGHT)
			{
				err = 87;
				return null;
			}

			Rectangle	fov = Rectangle.Empty;
			if (!GetUnadjustedPhotoSensorFOVForDesktop(irSensorWidth, irSensorHeight,
				(int)controlImage.GetIRLensType(), ref fov))
			{
				err = 87;
				return null;
			}

			// Get a limitation to adjust parallaxes
			int		xRightLimit = fov.Right - FLEXCAM_PHOTO_SENSOR_WIDTH;
			// Example: the standard lens on a 160x120 sensor gives fov (113,116,1054,791), so
			// xRightLimit = 1167 - 1280 = -113, xLeftLimit = 113, yBottomLimit = 907 - 1024 = -117
			// and yTopLimit = 116.
			int		xLeftLimit = fov.Left;
			int		yBottomLimit = fov.Bottom - FLEXCAM_PHOTO_SENSOR_HEIGHT;
			int		yTopLimit = fov.Top;

			// An offset is rewritten only when it lies beyond its bound: an X offset of -150
			// becomes -113, while one of 50 is left alone.
			int		curOffsetX = controlImage.GetXParallaxOffset(false);
			int		curOffsetY = controlImage.GetYParallaxOffset(false);

			// Adjust the offsets
			if (curOffsetX < 0 && curOffsetX < xRightLimit)		// Non-positive
				controlImage.SetXParallaxOffset(false, (short)xRightLimit);

			if (curOffsetX > 0 && curOffsetX > xLeftLimit)	// Positive
				controlImage.SetXParallaxOffset(false, (short)xLeftLimit);

			if (curOffsetY < 0 && curOffsetY < yBottomLimit)
				controlImage.SetYParallaxOffset(false, (short)yBottomLimit);

			if (curOffsetY > 0 && curOffsetY > yTopLimit)
				controlImage.SetYParallaxOffset(false, (short)yTopLimit);

			using (ControlImageFlexCamHandle instance = new ControlImageFlexCamHandle())
			{
                try
                {
                    // An OutOfMemoryException from the constructor leaves the handle empty, and
                    // the null check below turns that into err 8.
                    instance.reset(new ControlImageFlexCam());
                }
                catch (OutOfMemoryException)
                {
                    instance.reset(null);
                }

                ControlImageFlexCam t_this = instance.get();

                if (t_this == null)
				{
					err = 8;
					return null;
				}

				t_this._width = wid;
				t_this._height = hgt;

				t_this._controlImage = controlImage;
				t_this._unadjustedFov = fov;
			
				// The negative bounds go into _xLeftLimit and _yTopLimit and the positive ones
				// into _xRightLimit and _yBottomLimit, which is the order
				// GetSensorFOVRectForDesktop clamps against.
				t_this._xLeftLimit = xRightLimit;
				t_this._xRightLimit = xLeftLimit;
				t_this._yTopLimit = yBottomLimit;
				t_this._yBottomLimit = yTopLimit;

				err = 0;

				return instance.release();
			}
		}	// New

		/// <summary>
		/// Lens types other than 0, 1 or 2 are treated as 1. Only 160x120 and 320x240 IR sensors
		/// produce a rectangle; any other size returns false with an empty rectangle.
		/// </summary>
		[return:MarshalAs(UnmanagedType.U1)]
		public static bool GetUnadjustedPhotoSensorFOVForDesktop(ushort irSensorWidth, ushort irSensorHeight,
			int lensType, ref Rectangle fovRect)
		{
			int		limitedLensType = lensType;
			switch(lensType)
			{
				case 0:
				case 1:
				case 2:
					break;
				default:
					limitedLensType = 1;
					break;
			}

			int		fovWid;
			int		fovHgt;

			if (irSensorWidth == 160 && irSensorHeight == 120)
			{
				switch(limitedLensType)
				{
					case 0:		// Wide angle lens
						fovWid = 1040;
						fovHgt = 780;
						break;
					case 1:		// Standard lens
						fovWid = 1054;
						fovHgt = 791;
						break;
					case 2:		// Telephoto lens
						fovWid = 385;
						fovHgt = 289;
						break;

					default:
						fovRect = Rectangle.Empty;
						return false;
				}
			}
			else if (irSensorWidth == 320 && irSensorHeight == 240)
			{
				switch(limitedLensType)
				{
					case 0:		// Wide angle lens
						fovWid = 1040;
						fovHgt = 780;
						break;
					case 1:		// Standard lens
						fovWid = 1020;
						fovHgt = 765;
						break;
					case 2:		// Telephoto lens
						fovWid = 385;
						fovHgt = 289;
						break;

					default:
						fovRect = Rectangle.Empty;
						return false;
				}
			}
			else
			{
				fovRect = Rectangle.Empty;
				return false;
			}

			// The rectangle is centred on the 1280x1024 sensor, and the shift-based halving drops
			// odd remainders: a 320x240 sensor with lens 1 gives 1020x765 at (130,129).
			fovRect = new Rectangle((FLEXCAM_PHOTO_SENSOR_WIDTH - fovWid) >> 1, (FLEXCAM_PHOTO_SENSOR_HEIGHT - fovHgt) >> 1,
				fovWid, fovHgt);

			return true;
		}	// GetUnadjustedPhotoSensorFOVForDesktop

		#region Other protected ControlImageFlexCam methods

		/// <summary>
		/// Releases nothing of its own; release true calls base.Dispose(true) inside a finally
		/// block, and otherwise base.Dispose(false) is called.
		/// </summary>
		[HandleProcessCorruptedStateExceptions]
		protected sealed override void Dispose([MarshalAs(UnmanagedType.U1)] bool release)
		{
			if (release)
			{
				try
				{
				}
				finally
				{
					base.Dispose(true);
				}
			}
			else
			{
				base.Dispose(false);
			}
		}

		#endregion Other protected ControlImageFlexCam methods

	}	// Class ControlImageFlexCam

	#endregion Class ControlImageFlexCam declaration
}
