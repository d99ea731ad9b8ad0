/*
 * Adapts a 640x480 RGB565 GLADIATOR control image to the common ControlImage interface for IR
 * fusion on the desktop. New checks the frame and IR sensor sizes and derives parallax bounds,
 * either from fixed constants or from optional fusion parallax parameters. It then clamps the
 * stored non-PIP offsets and keeps the three supplied objects. Offsets live in the image-info
 * object, and every rectangle, limit and adjust method reads or writes them there. Whether fusion
 * parameters are present decides all sizing: without them the IR area is half the frame, and with
 * them it is their field of view, centred.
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
	// This object is intended for image data that comes from the GLADIATOR camera.
	// This class extends the common ControlImage class.

	#region Class ControlImageGladiator declaration

	internal sealed partial class ControlImageGladiator : ControlImage
	{
		/// <summary>
		/// With the 640x480 frame that New requires, 160 and 120 are exactly the margins around a
		/// centred 320x240 half-size area; they bound offsets only when no fusion parallax
		/// parameters exist.
		/// </summary>
		protected const short	ABS_OF_MAX_X_PARALLAX = 160;//Sensor width
		protected const short	ABS_OF_MAX_Y_PARALLAX = 120;//sensor height

		/// <summary>
		/// Holds the stored parallax offsets; every parallax getter and setter here goes through
		/// it.
		/// </summary>
		private IIRSimpleImageInfo		_iiGladiator;
		private IControlImageDataRGB565	_controlImage;
		/// <summary>
		/// May be null, which selects standard half-frame sizing; otherwise its field of view sets
		/// the IR area and the offset bounds.
		/// </summary>
		private IIRFusionParallaxParams	_fusionParallaxParameters;

		protected ControlImageGladiator()
		{
			//User level code, constructor
			_iiGladiator = null;
			_controlImage = null;
			//User level code end;
		}

		#region Unique public ControlImageGladiator methods

		[return:MarshalAs(UnmanagedType.U1)]
		public sealed override bool UsesStandardPIPAreaSizing()
		{
			return (_fusionParallaxParameters == null);
		}

		/// <summary>
		/// irSensorSize is not read; the result is 320x240 for the 640x480 frame, or else the
		/// fusion field of view.
		/// </summary>
		public sealed override Size GetPIPAreaSize(Size irSensorSize)
		{
			if (_fusionParallaxParameters == null)
			{
				Size	sizeOfPIPArea = new Size((_width >> 1), (_height >> 1));

				return sizeOfPIPArea;
			}
			else
			{
				Size	sizeOfPIPArea = new Size((int)_fusionParallaxParameters.GetFieldOfView_X(),
					(int)_fusionParallaxParameters.GetFieldOfView_Y());

				return sizeOfPIPArea;
			}
		}
		/// <summary>
		/// Example: a fusion field of view 400 wide on the 640-wide frame gives 1.6; without
		/// parameters the ratio is 2.
		/// </summary>
		public sealed override float GetVLAreaSizeToIRAreaSizeRatioInPIPMode()
		{
			if (_fusionParallaxParameters == null)
				return (float)2.0;

			return (float)( (double)(uint)_width / (uint)_fusionParallaxParameters.GetFieldOfView_X() );
		}

		public sealed override short GetXParallaxOffset([MarshalAs(UnmanagedType.U1)] bool pipMode)
		{
			return _iiGladiator.GetXParallaxOffset(pipMode);
		}
		public sealed override short GetYParallaxOffset([MarshalAs(UnmanagedType.U1)] bool pipMode)
		{
			return _iiGladiator.GetYParallaxOffset(pipMode);
		}

		public sealed override void SetXParallaxOffset([MarshalAs(UnmanagedType.U1)] bool pipMode, short value)
		{
			_iiGladiator.SetXParallaxOffset(pipMode, value);
		}
		public sealed override void SetYParallaxOffset([MarshalAs(UnmanagedType.U1)] bool pipMode, short value)
		{
			_iiGladiator.SetYParallaxOffset(pipMode, value);
		}

		public sealed override Rectangle GetSensorFOVRectForDesktop([MarshalAs(UnmanagedType.U1)] bool	pipMode,
			short xParallaxOffset, short yParallaxOffset)
		{
			// This rectangle covers entire logical desktop frame
			Rectangle	rcEntire = new Rectangle(0, 0, _width, _height);

			// Check the validity of parallax
			short	maxX = GetXAxisMaxParallaxOffset();
			// Offsets are clamped to plus or minus these bounds for this call only, with maxX and
			// maxY reused to carry the clamped values; with a bound of 120, an offset of -150
			// becomes -120.
			short	maxY = GetYAxisMaxParallaxOffset();

			if (xParallaxOffset != 0)
			{
				if (xParallaxOffset < 0)
					maxX = Math.Max((short)-maxX, xParallaxOffset);
				else
					maxX = Math.Min(maxX, xParallaxOffset);

				xParallaxOffset = maxX;
			}
			if (yParallaxOffset != 0)
			{
				if (yParallaxOffset < 0)
					maxY = Math.Max((short)-maxY, yParallaxOffset);
				else
					maxY = Math.Min(maxY, yParallaxOffset);

				yParallaxOffset = maxY;
			}

			// If in PIP-mode, we can simply return the entire rectangle with the parallax offset.
			if (pipMode)
			{
				// In PIP mode the visible image covers the full frame, shifted opposite to the
				// offset.
				Rectangle	rcPIP = rcEntire;
				rcPIP.Offset(-xParallaxOffset, -yParallaxOffset);
				return rcPIP;
			}

			// In blending-mode, we have to compose the rectangle with parallax offset using
			// a default rectangle centered in the entire-size rectangle.
			int		wid, hgt;
			if (UsesStandardPIPAreaSizing())
			{
				wid = _width >> 1;
				hgt = _height >> 1;
			}
			else
			{
				Size	sizeOfPIPArea = GetPIPAreaSize(new Size(0, 0));

				wid = sizeOfPIPArea.Width;
				hgt = sizeOfPIPArea.Height;
			}
			// Example: a 400x300 fusion field of view is centred at (120,90), and an X offset of
			// 10 then moves it to (110,90).
			Rectangle	rc = new Rectangle((_width - wid) >> 1, (_height - hgt) >> 1, wid, hgt);

			rc.Offset(-xParallaxOffset, -yParallaxOffset);

			return rc;
		}

		/// <summary>
		/// The limit is how far the stored offset can still move before reaching the bound in that
		/// direction: with bound 160 and offset -20, a negative move has 140 left and a positive
		/// one 180. Returns -1 for dir 0.
		/// </summary>
		public sealed override int GetParallaxMovementLimitForDesktop([MarshalAs(UnmanagedType.U1)] bool xDir,
			int dir, [MarshalAs(UnmanagedType.U1)] bool pipMode)
		{
			if (dir == 0)
			{
				return -1;
			}

			int		limit;

			if (xDir)
			{
				int	xOffset = _iiGladiator.GetXParallaxOffset(pipMode);

				if (dir < 0)	// To the left side
					limit = GetXAxisMaxParallaxOffset() + xOffset;
				else			// To the right side
					limit = GetXAxisMaxParallaxOffset() - xOffset;
			}
			else
			{
				int	yOffset = _iiGladiator.GetYParallaxOffset(pipMode);

				if (dir < 0)	// To the top
					limit = GetYAxisMaxParallaxOffset() + yOffset;
				else			// To the bottom
					limit = GetYAxisMaxParallaxOffset() - yOffset;
			}

			return limit;
		}

		/// <summary>
		/// Returns -1 when dir is 0 or numPixels is negative, and the limit when numPixels is 0;
		/// otherwise it moves by at most the limit and returns what is left, so a limit of 140 with
		/// numPixels 200 moves 140 and returns 0.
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

				int		offset = Math.Min(limit, numPixels);
				int		remaining = limit - offset;

				if (dir < 0)
					dirMod = -offset;
				else
					dirMod = offset;

				if (xDir)
				{
					int	xOffset = _iiGladiator.GetXParallaxOffset(pipMode) + dirMod;

					_iiGladiator.SetXParallaxOffset(pipMode, (short)xOffset);
				}
				else
				{
					int	yOffset = _iiGladiator.GetYParallaxOffset(pipMode) + dirMod;

					_iiGladiator.SetYParallaxOffset(pipMode, (short)yOffset);
				}

				return remaining;
			}

			return -1;
		}

		/// <summary>
		/// zeroPoint is not read; both non-PIP offsets go to 0 and 1 is returned.
		/// </summary>
		public sealed override int ZeroAdjustment(Point zeroPoint)
		{
			_iiGladiator.SetXParallaxOffset(false, 0);
			_iiGladiator.SetYParallaxOffset(false, 0);
			return 1;
		}
		/// <summary>
		/// This and SetCurrentOffset act only on the non-PIP offsets; the setter narrows each
		/// coordinate to short.
		/// </summary>
		public sealed override Point GetCurrentOffset()
		{
			Point	point = new Point(_iiGladiator.GetXParallaxOffset(false),
				_iiGladiator.GetYParallaxOffset(false));

			return point;
		}
		public sealed override void SetCurrentOffset(Point value)
		{
			_iiGladiator.SetXParallaxOffset(false, (short)value.X);
			_iiGladiator.SetYParallaxOffset(false, (short)value.Y);
		}

		/// <summary>
		/// Right gives -1 on X because the field-of-view rectangle is shifted by the negated
		/// offset; any other direction gives (0,0).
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
		/// Both bitmap entry points call GetBitmapForIRBlendingOnDesktopInternal; the whole-sensor
		/// one passes true for PIP mode, where the visible image spans the frame, together with
		/// zero offsets.
		/// </summary>
		public sealed override Bitmap GetWholeSensorBitmap(int frameIndex,
			int requiredWidth, int requiredHeight,
			PixelFormat pixFormat, InterpolationMode interpolationMode, ref int err)
		{
			return GetBitmapForIRBlendingOnDesktopInternal(frameIndex, true, requiredWidth, requiredHeight, 0, 0, 
				pixFormat, interpolationMode, ref err);
		}

		public sealed override Bitmap GetBitmapForIRBlendingOnDesktop(int frameIndex,
			[MarshalAs(UnmanagedType.U1)] bool pipMode, int requiredWidth, int requiredHeight, short xParallaxOffset, short yParallaxOffset,
			PixelFormat pixFormat, InterpolationMode interpolationMode, ref int err)
		{
			return GetBitmapForIRBlendingOnDesktopInternal(frameIndex, pipMode, requiredWidth, requiredHeight, xParallaxOffset, yParallaxOffset,
				pixFormat, interpolationMode, ref err);
		}

		#endregion Unique public ControlImageGladiator methods

		/// <summary>
		/// err is 87 when either required argument is null, when the frame is not 640x480, or when
		/// the IR sensor is not 120 or 160 wide and 120 high. It is also 87 when a fusion field of
		/// view is 0 or larger than the frame, 8 when construction runs out of memory, and 0 on
		/// success.
		/// </summary>
		public static ControlImageGladiator New(IControlImageDataRGB565 controlImage,
			IIRSimpleImageInfo iiGladiator, IIRFusionParallaxParams fusionParallaxParameters, ref int err)
		{
			if (controlImage == null || iiGladiator == null)
			{
				err = 87;
				return null;
			}

			ushort	wid = controlImage.GetWidth();
			ushort	hgt = controlImage.GetHeight();
			ushort	irSensorWidth = iiGladiator.GetIRSensorWidth();
			ushort	irSensorHeight = iiGladiator.GetIRSensorHeight();

			if (wid != 640 || hgt != 480 ||
				(irSensorWidth != 120 && irSensorWidth != 160) || irSensorHeight != 120)
			{
				err = 87;
				return null;
			}

			short	offsetX, offsetY;

			offsetX = iiGladiator.GetXParallaxOffset(false);
			offsetY = iiGladiator.GetYParallaxOffset(false);

			short	maxOffsetX, maxOffsetY;

			maxOffsetX = ABS_OF_MAX_X_PARALLAX;
			maxOffsetY = ABS_OF_MAX_Y_PARALLAX;

			if (fusionParallaxParameters != null)
			{
				if (fusionParallaxParameters.GetFieldOfView_X() == 0 ||
					fusionParallaxParameters.GetFieldOfView_X() > (uint)wid)
				{
					err = 87;
					return null;
				}

				if (fusionParallaxParameters.GetFieldOfView_Y() == 0 ||
					fusionParallaxParameters.GetFieldOfView_Y() > (uint)hgt)
				{
					err = 87;
					return null;
				}

				// The size checks above ensure the subtraction cannot go below zero; a 400x300
				// field of view gives bounds of 120 and 90.
				maxOffsetX = (short)((wid - fusionParallaxParameters.GetFieldOfView_X()) >> 1);
				maxOffsetY = (short)((hgt - fusionParallaxParameters.GetFieldOfView_Y()) >> 1);
			}

			// If parallax values are bigger than their limits, they will be clamped.
			if (Math.Abs(offsetX) > maxOffsetX)
			{
				// Example: with a bound of 120, a stored offset of -130 is written back as -120
				// and one of 130 as 120, while values inside the bound are not rewritten.
				int	signMask = -maxOffsetX;
				if (offsetX < signMask)
				{
					iiGladiator.SetXParallaxOffset(false, (short)signMask);
				}
				if (offsetX > maxOffsetX)
				{
					iiGladiator.SetXParallaxOffset(false, maxOffsetX);
				}
			}
			if (Math.Abs(offsetY) > maxOffsetY)
			{
				int	signMask = -maxOffsetY;
				if (offsetY < signMask)
				{
					iiGladiator.SetYParallaxOffset(false, (short)signMask);
				}
				if (offsetY > maxOffsetY)
				{
					iiGladiator.SetYParallaxOffset(false, maxOffsetY);
				}
			}

			using (ControlImageGladiatorHandle instance = new ControlImageGladiatorHandle())
			{
                try
                {
                    // An OutOfMemoryException leaves the handle empty, which is reported below as
                    // err 8.
                    instance.reset(new ControlImageGladiator());
                }
                catch (OutOfMemoryException)
                {
                    instance.reset(null);
                }

                ControlImageGladiator t_this = instance.get();

				if (t_this == null)
				{
					err = 8;
					return null;
				}

				t_this._width = wid;
				t_this._height = hgt;

				t_this._iiGladiator = iiGladiator;
				t_this._controlImage = controlImage;
				t_this._fusionParallaxParameters = fusionParallaxParameters;

				err = 0;

				return instance.release();
			}
		}	// New

		#region Private ControlImageGladiator methods

		/// <summary>
		/// These give the same bounds New clamps to: 160 and 120 without fusion parameters, and
		/// otherwise half the margin between the frame and the field of view.
		/// </summary>
		protected short GetXAxisMaxParallaxOffset()
		{
			if (_fusionParallaxParameters == null)
				return ABS_OF_MAX_X_PARALLAX;

			int		fovX = _fusionParallaxParameters.GetFieldOfView_X();

			return (short)((_width - fovX) / 2);
		}
		protected short GetYAxisMaxParallaxOffset()
		{
			if (_fusionParallaxParameters == null)
				return ABS_OF_MAX_Y_PARALLAX;

			int		fovY = _fusionParallaxParameters.GetFieldOfView_Y();

			return (short)((_height - fovY) / 2);
		}

		#endregion Private ControlImageGladiator methods

		#region Other protected ControlImageGladiator methods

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

		#endregion Other protected ControlImageGladiator methods

	}	// Class ControlImageGladiator

	#endregion Class ControlImageGladiator declaration
}
