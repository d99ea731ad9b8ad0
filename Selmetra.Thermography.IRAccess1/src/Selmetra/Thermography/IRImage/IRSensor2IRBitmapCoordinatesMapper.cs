/*
 * Builds a GDI+ affine Matrix that maps IR sensor pixel coordinates onto the end-user bitmap. It
 * scales the sensor size to the zoom-adjusted bitmap size, or in PIP mode to a centred inner
 * rectangle, and translates to that rectangle's origin. Zoom is stored as a float. Integral zoom
 * factors are powers of two (factor n gives 2^n, negative n gives 1/2^|n|), bounded by limits
 * derived from the base bitmap size. ReCreateMappingMatrix rebuilds the matrix and the IR area
 * rectangle from the fields. The one matrix is inverted in place for reverse mapping, with
 * _inverted recording which direction it currently holds.
 */
using System;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Runtime.ExceptionServices;
using System.Runtime.InteropServices;
using Selmetra.Thermography.IRAccess;
using ClrMarshal;

namespace Selmetra.Thermography.IRImage
{
	internal partial class IRSensor2IRBitmapCoordinatesMapper : IDisposable
	{
		/// <summary>
		/// Largest allowed |zoomFactor|. The checks below use the literal 15 with the same value,
		/// so 2^15 is the largest factor and 1 &lt;&lt; 15 fits an int.
		/// </summary>
		private const int MAX_ZOOM_FACTOR_SHIFT = 15;

		/// <summary>
		/// Sensor sizes accepted by IsSupportedIRSensorGeometry, compared by exact width and
		/// height.
		/// </summary>
		private static readonly Size[] _supportedIRSensorGeometries;

		/// <summary>
		/// Sentinel (-1, -1) lies outside any bitmap and marks a point that could not be mapped;
		/// UNMAPPED_RECT is an empty rectangle at the same place.
		/// </summary>
		public static readonly Point UNMAPPED_POINT;

		public static readonly Rectangle UNMAPPED_RECT;

		private Size _irSensorGeometry;

		/// <summary>
		/// Base bitmap size before zoom. The zoom limits are derived from it, while the matrix uses
		/// it only after the zoom is applied.
		/// </summary>
		private Size _endUserBitmapSize;

		private Size _pipModeIRBitmapSize;

		/// <summary>
		/// Used only as a gate: the PIP rectangle is applied only when this ratio is finite and
		/// greater than 1.
		/// </summary>
		private float _VLAreaSizeToIRAreaSizeRatioInPIPMode;

		/// <summary>
		/// CreateMappingMatrix throws when this is set, so a matrix can only be built with it
		/// false.
		/// </summary>
		private bool _cameraMode;

		private bool _pipMode;

		/// <summary>
		/// True while _matrix holds the inverse, bitmap-to-sensor mapping rather than the
		/// sensor-to-bitmap one.
		/// </summary>
		private bool _inverted;

		/// <summary>
		/// Power-of-two exponents filled by DetermineIntegralMinAndMaxZoomFactors; the minimum is
		/// zero or negative and the maximum zero or positive.
		/// </summary>
		private int _minZoomFactor;

		private int _maxZoomFactor;

		/// <summary>
		/// Fractional zoom applied to _endUserBitmapSize. It must be finite and positive, or
		/// GetZoomAdjustedBitmapSize throws.
		/// </summary>
		private float _zoom;

		/// <summary>
		/// Rectangle the IR image covers on the zoom-adjusted bitmap, written together with the
		/// matrix.
		/// </summary>
		private Rectangle _irAreaLocation;

		private readonly MatrixHolder _matrix;

		static IRSensor2IRBitmapCoordinatesMapper()
		{
			Size[] geometries = new Size[10];
			geometries[0] = new Size(160, 120);
			geometries[1] = new Size(320, 240);
			geometries[2] = new Size(120, 120);
			geometries[3] = new Size(120, 160);
			geometries[4] = new Size(15, 15);
			geometries[5] = new Size(16, 16);
			geometries[6] = new Size(31, 31);
			geometries[7] = new Size(80, 80);
			geometries[8] = new Size(60, 80);
			geometries[9] = new Size(64, 72);
			_supportedIRSensorGeometries = geometries;
			UNMAPPED_POINT = new Point(-1, -1);
			UNMAPPED_RECT = new Rectangle(-1, -1, 0, 0);
		}

		[return: MarshalAs(UnmanagedType.U1)]
		private static bool IsValidZoomFactor(int zoomFactor)
		{
			return Math.Abs(zoomFactor) <= 15;
		}

		[return: MarshalAs(UnmanagedType.U1)]
		private static bool IsValidZoom(float zoom)
		{
			if (!float.IsNaN(zoom) && !float.IsInfinity(zoom))
			{
				return zoom > 0f;
			}
			return false;
		}

		private static float ZoomFactor2ZoomValue(int zoomFactor)
		{
			// Factor 4 gives 16 and factor -3 gives 0.125. Powers of two are exact in float, which
			// GetIntegralZoom needs for its equality test.
			int power = 1 << Math.Abs(zoomFactor);
			if (zoomFactor < 0)
			{
				return (float)(1.0 / (float)power);
			}
			return power;
		}

		[return: MarshalAs(UnmanagedType.U1)]
		private static bool IsSupportedIRSensorGeometry(Size irSensorSize)
		{
			for (int i = 0; i < _supportedIRSensorGeometries.Length; i++)
			{
				if (irSensorSize == _supportedIRSensorGeometries[i])
				{
					return true;
				}
			}
			return false;
		}

		private static int GetMinPossibleZoomFactorForBitmapSize(Size bitmapSize)
		{
			// Finds the largest power-of-two zoom-out that keeps the bitmap at least 16x12. For
			// 640x480 the divisor is min(40, 40)=40 and the highest power not above it is 32 =
			// 2^5, so -5 is returned. A bitmap narrower than 16 or shorter than 12 gives 0.
			int maxDivisor = Math.Min(bitmapSize.Width / 16, bitmapSize.Height / 12);
			int result = 0;
			int shift = 0;
			while (1 << shift <= maxDivisor)
			{
				result = shift;
				shift++;
				// Caps the exponent at 15, matching the zoom-factor range.
				if (shift >= 16)
				{
					break;
				}
			}
			return -result;
		}

		private static int GetMaxPossibleZoomFactorForBitmapSize(Size bitmapSize)
		{
			// Finds the largest power-of-two zoom-in that keeps the bitmap within 3200x2400. For
			// 640x480 the multiplier is min(5, 5)=5 and the highest power not above it is 4 = 2^2,
			// so 2 is returned.
			int maxMultiplier = Math.Min(3200 / bitmapSize.Width, 2400 / bitmapSize.Height);
			int result = 0;
			int shift = 0;
			while (1 << shift <= maxMultiplier)
			{
				result = shift;
				shift++;
				if (shift >= 16)
				{
					break;
				}
			}
			return result;
		}

		private void DetermineIntegralMinAndMaxZoomFactors()
		{
			_minZoomFactor = GetMinPossibleZoomFactorForBitmapSize(_endUserBitmapSize);
			_maxZoomFactor = GetMaxPossibleZoomFactorForBitmapSize(_endUserBitmapSize);
		}

		[return: MarshalAs(UnmanagedType.U1)]
		private bool CheckZoomFactorAgainstMinAndMax([MarshalAs(UnmanagedType.U1)] bool throwOnError, int zoomFactor)
		{
			bool result = true;
			// A factor outside ±15 or outside the stored limits throws when asked to, otherwise
			// returns false.
			if (Math.Abs(zoomFactor) > 15 || zoomFactor < _minZoomFactor || zoomFactor > _maxZoomFactor)
			{
				result = false;
				if (throwOnError)
				{
					throw new ArgumentException("zoomFactor");
				}
			}
			return result;
		}

		/// <summary>
		/// Unlike CheckZoomFactorAgainstMinAndMax, the limits are computed for the proposed size
		/// rather than read from the stored fields, and every failure throws.
		/// </summary>
		private void CheckZoomFactorAgainstNewMinAndMax(Size newBitmapSize, int zoomFactor)
		{
			if (!IR_ACCESS_CONSTANT.IsValidBitmapSize(newBitmapSize.Width, newBitmapSize.Height))
			{
				throw new ArgumentException("newBitmapSize");
			}
			int minPossibleZoomFactorForBitmapSize = GetMinPossibleZoomFactorForBitmapSize(newBitmapSize);
			int maxPossibleZoomFactorForBitmapSize = GetMaxPossibleZoomFactorForBitmapSize(newBitmapSize);
			if (zoomFactor < minPossibleZoomFactorForBitmapSize || zoomFactor > maxPossibleZoomFactorForBitmapSize)
			{
				throw new ArgumentException("zoomFactor");
			}
		}

		private static Matrix CreateMappingMatrix([MarshalAs(UnmanagedType.U1)] bool cameraMode, Size irSensorGeometry, Size bitmapSize, [MarshalAs(UnmanagedType.U1)] bool pipMode, Size pipModeIRBitmapSize, float VLAreaSizeToIRAreaSizeRatioInPIPMode, ref Rectangle irAreaLocation)
		{
			if (cameraMode)
			{
				throw new ArgumentException();
			}
			// NaN, infinity or a ratio of at most 1 disables the PIP layout even when pipMode is
			// set, leaving the IR area as the whole bitmap.
			bool invalidPipRatio = float.IsNaN(VLAreaSizeToIRAreaSizeRatioInPIPMode) || float.IsInfinity(VLAreaSizeToIRAreaSizeRatioInPIPMode) || VLAreaSizeToIRAreaSizeRatioInPIPMode <= 1f;
			irAreaLocation = new Rectangle(0, 0, bitmapSize.Width, bitmapSize.Height);
			if (pipMode && !invalidPipRatio)
			{
				int width = pipModeIRBitmapSize.Width;
				int height = pipModeIRBitmapSize.Height;
				// Subtraction binds tighter than >>, so each offset is (bitmap - area) / 2. A
				// 640x480 bitmap with a 320x240 PIP area gives the rectangle (160, 120, 320, 240).
				irAreaLocation = new Rectangle(bitmapSize.Width - width >> 1, bitmapSize.Height - height >> 1, width, height);
			}
			int sensorWidth = irSensorGeometry.Width;
			int sensorHeight = irSensorGeometry.Height;
			int areaWidth = irAreaLocation.Width;
			int areaHeight = irAreaLocation.Height;
			int left = irAreaLocation.Left;
			int top = irAreaLocation.Top;
			// Scale is area size over sensor size, and translation is the area origin. A 160x120
			// sensor on the PIP rectangle above scales by 2 and shifts by (160, 120), so sensor
			// pixel (10, 10) maps to (180, 140).
			return new Matrix((float)((double)areaWidth / (double)sensorWidth), 0f, 0f, (float)((double)areaHeight / (double)sensorHeight), left, top);
		}

		private void ReCreateMappingMatrix()
		{
			Rectangle irAreaLocation = default(Rectangle);
			Size zoomAdjustedBitmapSize = GetZoomAdjustedBitmapSize();
			// The matrix is built from the zoom-adjusted size, so an invalid zoom makes
			// GetZoomAdjustedBitmapSize throw here before anything changes.
			_matrix.reset(CreateMappingMatrix(_cameraMode, _irSensorGeometry, zoomAdjustedBitmapSize, _pipMode, _pipModeIRBitmapSize, _VLAreaSizeToIRAreaSizeRatioInPIPMode, ref irAreaLocation));
			// A freshly built matrix is the direct mapping, so the flag must be cleared along with
			// it.
			_inverted = false;
			_irAreaLocation = irAreaLocation;
		}

		private void EstablishDirectMapping()
		{
			if (_inverted)
			{
				// Invert changes the matrix in place, and the flag decides whether another
				// inversion is needed. Without these guards every call would flip the direction
				// again.
				_matrix.op_MemberSelection().Invert();
				_inverted = false;
			}
		}

		private void EstablishReverseMapping()
		{
			if (!_inverted)
			{
				_matrix.op_MemberSelection().Invert();
				_inverted = true;
			}
		}

		[return: MarshalAs(UnmanagedType.U1)]
		public static bool IsValidBitmapSizeAndZoomCombination(Size bitmapSize, float zoom, [MarshalAs(UnmanagedType.U1)] bool throwIfInvalid)
		{
			if (!IR_ACCESS_CONSTANT.IsValidBitmapSize(bitmapSize.Width, bitmapSize.Height))
			{
				if (throwIfInvalid)
				{
					throw new ArgumentException("bitmapSize");
				}
				return false;
			}
			if (IsValidZoom(zoom))
			{
				// The zoomed size is truncated to int before validation, as
				// GetBitmapSizeWithAppliedZoom does.
				SizeF zoomedSize = new SizeF((float)((double)bitmapSize.Width * (double)zoom), (float)((double)bitmapSize.Height * (double)zoom));
				if (!float.IsNaN(zoomedSize.Width) && !float.IsInfinity(zoomedSize.Width) && !float.IsNaN(zoomedSize.Height) && !float.IsInfinity(zoomedSize.Height) && IR_ACCESS_CONSTANT.IsValidBitmapSize((int)zoomedSize.Width, (int)zoomedSize.Height))
				{
					return true;
				}
			}
			// Reached for an invalid zoom, and also for a valid zoom whose zoomed size is NaN,
			// infinite or not a valid bitmap size.
			if (throwIfInvalid)
			{
				throw new ArgumentException("zoom");
			}
			return false;
		}

		[return: MarshalAs(UnmanagedType.U1)]
		public static bool IsValidBitmapSizeAndZoomFactorCombination(Size bitmapSize, int zoomFactor, [MarshalAs(UnmanagedType.U1)] bool throwIfInvalid)
		{
			if (Math.Abs(zoomFactor) > 15)
			{
				if (throwIfInvalid)
				{
					throw new ArgumentException("zoomFactor");
				}
				return false;
			}
			// For example, factor -2 checks the size scaled by 0.25.
			return IsValidBitmapSizeAndZoomCombination(bitmapSize, ZoomFactor2ZoomValue(zoomFactor), throwIfInvalid);
		}

		public static Size GetBitmapSizeWithAppliedZoom(Size nonZoomedBitmapSize, float zoom)
		{
			if (!IsValidZoom(zoom))
			{
				throw new ArgumentException("zoom");
			}
			if (!IR_ACCESS_CONSTANT.IsValidBitmapSize(nonZoomedBitmapSize.Width, nonZoomedBitmapSize.Height))
			{
				throw new ArgumentException("nonZoomedBitmapSize");
			}
			// Truncation applies: a width of 641 at zoom 0.5 becomes 320, not 321.
			Size result = new Size((int)((double)(float)nonZoomedBitmapSize.Width * (double)zoom), (int)((double)(float)nonZoomedBitmapSize.Height * (double)zoom));
			if (!IR_ACCESS_CONSTANT.IsValidBitmapSize(result.Width, result.Height))
			{
				throw new ArgumentException("zoom");
			}
			return result;
		}

		public static Size GetBitmapSizeWithAppliedZoomFactor(Size nonZoomedBitmapSize, int zoomFactor)
		{
			if (Math.Abs(zoomFactor) > 15)
			{
				throw new ArgumentException("zoomFactor");
			}
			if (!IR_ACCESS_CONSTANT.IsValidBitmapSize(nonZoomedBitmapSize.Width, nonZoomedBitmapSize.Height))
			{
				throw new ArgumentException("nonZoomedBitmapSize");
			}
			float zoom = ZoomFactor2ZoomValue(zoomFactor);
			Size result = new Size((int)((double)(float)nonZoomedBitmapSize.Width * (double)zoom), (int)((double)(float)nonZoomedBitmapSize.Height * (double)zoom));
			if (!IR_ACCESS_CONSTANT.IsValidBitmapSize(result.Width, result.Height))
			{
				throw new ArgumentException("zoomFactor");
			}
			return result;
		}

		public Size GetIRSensorSize()
		{
			return _irSensorGeometry;
		}

		public Rectangle GetIRAreaLocationOnBitmap()
		{
			return _irAreaLocation;
		}

		public Size GetBaseBitmapSize()
		{
			return _endUserBitmapSize;
		}

		public Size GetZoomAdjustedBitmapSize()
		{
			return GetBitmapSizeWithAppliedZoom(_endUserBitmapSize, _zoom);
		}

		public int GetMinPossibleIntegralZoomFactor()
		{
			return _minZoomFactor;
		}

		public int GetMaxPossibleIntegralZoomFactor()
		{
			return _maxZoomFactor;
		}

		[return: MarshalAs(UnmanagedType.U1)]
		public bool WillFractionalZoomAffectBitmapSize([MarshalAs(UnmanagedType.U1)] bool throwOnInvalidZoom, float zoomToCheck)
		{
			if (!IsValidBitmapSizeAndZoomCombination(_endUserBitmapSize, zoomToCheck, false))
			{
				if (throwOnInvalidZoom)
				{
					throw new ArgumentException("zoomToCheck");
				}
				return false;
			}
			Size bitmapSizeWithAppliedZoom = GetBitmapSizeWithAppliedZoom(_endUserBitmapSize, zoomToCheck);
			// Because of truncation, different zooms can yield the same size, and such a zoom
			// reports false.
			return bitmapSizeWithAppliedZoom != GetZoomAdjustedBitmapSize();
		}

		[return: MarshalAs(UnmanagedType.U1)]
		public bool WillIntegralZoomAffectBitmapSize([MarshalAs(UnmanagedType.U1)] bool throwOnInvalidZoom, int zoomToCheck)
		{
			if (!IsValidBitmapSizeAndZoomFactorCombination(_endUserBitmapSize, zoomToCheck, false))
			{
				if (throwOnInvalidZoom)
				{
					throw new ArgumentException("zoomToCheck");
				}
				return false;
			}
			Size bitmapSizeWithAppliedZoomFactor = GetBitmapSizeWithAppliedZoomFactor(_endUserBitmapSize, zoomToCheck);
			return bitmapSizeWithAppliedZoomFactor != GetZoomAdjustedBitmapSize();
		}

		public float GetFractionalZoom()
		{
			return _zoom;
		}

		[return: MarshalAs(UnmanagedType.U1)]
		public bool GetIntegralZoom(ref int zoomFactor)
		{
			// Only factors within the stored limits are tried. A zoom that is not an exact power
			// of two in that range returns false and leaves zoomFactor unchanged.
			for (int i = _minZoomFactor; i <= _maxZoomFactor; i++)
			{
				float zoom = ZoomFactor2ZoomValue(i);
				if (_zoom == zoom)
				{
					zoomFactor = i;
					return true;
				}
			}
			return false;
		}

		[return: MarshalAs(UnmanagedType.U1)]
		public bool SetIntegralZoom([MarshalAs(UnmanagedType.U1)] bool throwOnError, int zoomFactor)
		{
			int currentZoomFactor = 0;
			// Asking for the current factor again returns false before any range check.
			if (GetIntegralZoom(ref currentZoomFactor) && currentZoomFactor == zoomFactor)
			{
				return false;
			}
			if (!CheckZoomFactorAgainstMinAndMax(throwOnError, zoomFactor))
			{
				return false;
			}
			// A factor whose truncated size equals the current one is also refused with false.
			if (!WillIntegralZoomAffectBitmapSize(throwOnError, zoomFactor))
			{
				return false;
			}
			return SetFractionalZoom(throwOnError, ZoomFactor2ZoomValue(zoomFactor));
		}

		[return: MarshalAs(UnmanagedType.U1)]
		public bool GetPIPMode()
		{
			return _pipMode;
		}

		public void ChangeMode([MarshalAs(UnmanagedType.U1)] bool pipMode, int zoomFactor)
		{
			ChangeMode(_endUserBitmapSize, pipMode, zoomFactor);
		}

		public void ChangeMode([MarshalAs(UnmanagedType.U1)] bool pipMode, float zoom)
		{
			ChangeMode(_endUserBitmapSize, pipMode, zoom);
		}

		public void ChangeMode(Size bitmapSize, [MarshalAs(UnmanagedType.U1)] bool pipMode, int zoomFactor)
		{
			// A new size changes the limits, so the factor is checked against limits computed for
			// that size; otherwise the stored limits apply. Both paths throw on failure.
			bool sizeChanged = bitmapSize != _endUserBitmapSize;
			if (sizeChanged)
			{
				CheckZoomFactorAgainstNewMinAndMax(bitmapSize, zoomFactor);
			}
			else
			{
				CheckZoomFactorAgainstMinAndMax(true, zoomFactor);
			}
			Size effectiveBitmapSize = (!sizeChanged ? _endUserBitmapSize : bitmapSize);
			ChangeMode(effectiveBitmapSize, pipMode, ZoomFactor2ZoomValue(zoomFactor));
		}

		public void Reset()
		{
		}

		[HandleProcessCorruptedStateExceptions]
		protected virtual void Dispose([MarshalAs(UnmanagedType.U1)] bool disposing)
		{
			// The matrix holder is disposed only when disposing is true.
			if (disposing)
			{
				try
				{
				}
				finally
				{
					((IDisposable)_matrix).Dispose();
				}
			}
		}

		public void Dispose()
		{
			Dispose(true);
			GC.SuppressFinalize(this);
		}
	}
}
