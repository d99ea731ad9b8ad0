/*
 * Maps coordinates between an IR sensor grid and the bitmap the sensor image is drawn into. It
 * uses one GDI+ affine Matrix that scales sensor pixels onto the IR area rectangle and offsets
 * them to that area's corner. The constructor validates the sensor size, derives the integral zoom
 * limits from the base bitmap size and builds the matrix. Zoom, picture-in-picture and bitmap-size
 * changes rebuild the matrix against the zoom-adjusted size, and restore the previous state if
 * that throws. The same matrix serves both directions: it is inverted in place when a caller
 * switches between sensor-to-bitmap and bitmap-to-sensor mapping, and _inverted records which way
 * it currently faces.
 */
using System.Drawing;
using System.Drawing.Drawing2D;
using System;
using Selmetra.Thermography.IRAccess.ProtocolBuffers;
using static Selmetra.Thermography.IRAccess.Utilities.CoordinatesMapper;


namespace Selmetra.Thermography.IRAccess.Utilities
{
	public class CoordinatesMapper
	{
		public static Point UNMAPPED_POINT = new Point(-1, -1);
		public static Rectangle UNMAPPED_RECT = new Rectangle(-1, -1, 0, 0);

		private Size _irSensorGeometry;
		private Size _endUserBitmapSize;
		private Size _pipModeIRBitmapSize; // Size of the IR image in the PIP mode
		/// <summary>
		/// Sensor sizes accepted by the constructor; a geometry must match one entry exactly in
		/// both width and height, so 160x120 and 120x160 are separate entries.
		/// </summary>
		private Size[] _supportedIRSensorGeometries =
		  new Size[] { 
            //160x120, 320x240, 120x120, 120x160, 200x150, 240x180, 15x15
			new Size(160, 120), new Size(320, 240), new Size(120, 120), new Size(120, 160),
			new Size(200, 150), new Size(240, 180), new Size(15, 15), new Size(16, 16),
			// 31x31
			new Size(31, 31),
			// 120x90, 80x80
	        new Size(120, 90), new Size(80, 80),
			// 60x80, 
			new Size(60, 80), new Size(256, 192),
			//384x288, 640x120
			new Size(384, 288), new Size(640, 120), new Size(640, 480), new Size(1280, 960), new Size(1024, 96), new Size(1024, 768), new Size(2048, 1536), new Size(102, 77)
		  };
		/// <summary>
		/// Used only as a gate in CreateMappingMatrix: the centred PIP layout is applied only while
		/// this ratio is finite and at least 1.
		/// </summary>
		private float _VLAreaSizeToIRAreaSizeRatioInPIPMode;

		private bool _pipMode;
		/// <summary>
		/// True while _matrix holds the bitmap-to-sensor inverse; every freshly built matrix maps
		/// sensor to bitmap, so rebuilding resets this to false.
		/// </summary>
		private bool _inverted;
		/// <summary>
		/// Integral zoom limits as exponents of two (factor f means zoom 2^f), derived from
		/// _endUserBitmapSize and recomputed whenever that size changes.
		/// </summary>
		private int _minZoomFactor;
		private int _maxZoomFactor;
		/// <summary>
		/// Current fractional zoom multiplier applied to _endUserBitmapSize; it corresponds to an
		/// integral factor only when it is an exact power of two inside the limits.
		/// </summary>
		private float _zoom;
		/// <summary>
		/// Where the sensor image lands on the zoom-adjusted bitmap: the whole bitmap normally, or
		/// a centred rectangle in PIP mode.
		/// </summary>
		private Rectangle _irAreaLocation;
		private Matrix _matrix;

		private CoordinatesMapper()
			: base()
		{
		}

		/// <summary>
		/// Zoom starts at factor 0 (multiplier 1), so building the matrix from the base bitmap size
		/// here gives the same result ReCreateMappingMatrix would give from the zoom-adjusted size.
		/// Throws ArgumentException for a sensor geometry not in the supported list or a bitmap
		/// size IR_ACCESS_CONSTANT rejects.
		/// </summary>
		public CoordinatesMapper(Size irSensorGeometry, Size endUserBitmapSize,
									bool pipMode, Size pipModeIRBitmapSize,
									float VLAreaSizeToIRAreaSizeRatioInPIPMode)
		{
			this._irSensorGeometry = irSensorGeometry;
			this._endUserBitmapSize = endUserBitmapSize;
			this._pipModeIRBitmapSize = pipModeIRBitmapSize;
			this._pipMode = pipMode;
			this._VLAreaSizeToIRAreaSizeRatioInPIPMode = VLAreaSizeToIRAreaSizeRatioInPIPMode;

			this._inverted = false;
			this._minZoomFactor = this._maxZoomFactor = 0;
			this._zoom = ZoomFactor2ZoomValue(0);
			this._matrix = null;

			if (!IsSupportedIRSensorGeometry(irSensorGeometry))
				throw new ArgumentException("Unsupported IR sensor geometry", "irSensorGeometry");
			if (!IR_ACCESS_CONSTANT.IsValidBitmapSize(this._endUserBitmapSize.Width, this._endUserBitmapSize.Height)) throw new ArgumentException("bitmapSize");

			DetermineIntegralMinAndMaxZoomFactors();
			// Also fills _irAreaLocation through the out parameter, so the area and the matrix
			// describe the same layout.
			this._matrix = CreateMappingMatrix(_irSensorGeometry, this._endUserBitmapSize, this._pipMode,
											  this._pipModeIRBitmapSize, 
											  this._VLAreaSizeToIRAreaSizeRatioInPIPMode,
											  out this._irAreaLocation);
		}


		/// <summary>
		/// A factor is valid when its magnitude is at most 15, keeping 1 &lt;&lt; |factor| at 32768
		/// or below.
		/// </summary>
		private static bool IsValidZoomFactor(int zoomFactor) { return Math.Abs(zoomFactor) > MAX_ZOOM_FACTOR_SHIFT ? false : true; }
		/// <summary>
		/// Rejects infinity, zero and negatives; the negated comparison is also true for NaN, so
		/// NaN fails too.
		/// </summary>
		private static bool IsValidZoom(float zoom) { return (float.IsInfinity(zoom) || !(zoom > 0)) ? false : true; }

		private const int MAX_ZOOM_FACTOR_SHIFT = 15;
		/// <summary>
		/// Turns a factor into a power-of-two multiplier: 2 gives 4, -3 gives 1/8 = 0.125, 0 gives
		/// 1. These values are exact in float, which lets GetIntegralZoom compare them with ==.
		/// </summary>
		public static float ZoomFactor2ZoomValue(int zoomFactor)
		{
			int tmpV = 1 << Math.Abs(zoomFactor);
			if (zoomFactor >= 0)
				return (float)tmpV;
			else
				return 1 / (float)tmpV;
		}

		public void DetermineIntegralMinAndMaxZoomFactors()
		{
			// Determine the min and the max zoom factors based on the
			// BaseBitmapSize
			this._minZoomFactor = GetMinPossibleZoomFactorForBitmapSize(this._endUserBitmapSize);
			this._maxZoomFactor = GetMaxPossibleZoomFactorForBitmapSize(this._endUserBitmapSize);
		}

		private Size GetIRSensorSize() { return this._irSensorGeometry; }
		public Rectangle GetIRAreaLocationOnBitmap() { return this._irAreaLocation; }
		public Size GetBaseBitmapSize() { return this._endUserBitmapSize; }
		public Size GetZoomAdjustedBitmapSize() { return GetBitmapSizeWithAppliedZoom(this._endUserBitmapSize, this._zoom); }
		public int GetMinPossibleIntegralZoomFactor() { return this._minZoomFactor; }
		public int GetMaxPossibleIntegralZoomFactor() { return this._maxZoomFactor; }
		public float GetFractionalZoom() { return this._zoom; }
		public bool GetPIPMode() { return this._pipMode; }
		public bool IsSupportedIRSensorGeometry(Size irSensorSize)
		{
			for (Int32 i = 0; i < this._supportedIRSensorGeometries.Length; i++)
			{
				if (irSensorSize.Equals(this._supportedIRSensorGeometries[i]))
					return true;
			}
			return false;
		}

		/// <summary>
		/// The smallest factor keeps the shrunk bitmap at least 16x12. It finds the largest power
		/// of two not above min(Width/16, Height/12) and negates its exponent. For 640x480 both
		/// quotients are 40 and the largest fitting power is 32 = 2^5, so the result is -5 (zoom
		/// 1/32, giving 20x15). A quotient of 0 or 1 yields 0.
		/// </summary>
		public int GetMinPossibleZoomFactorForBitmapSize(Size bitmapSize)
		{
			int horizZoom = bitmapSize.Width / 16;
			int verticalZoom = bitmapSize.Height / 12;
			int zoom = Math.Min(horizZoom, verticalZoom);
			int i, iZoomFactor = 0;
			for (i = 0; i < 16; i++)
			{
				if ((1 << i) > zoom)
					break;
				iZoomFactor = i;
			}
			return -iZoomFactor;
		}
		/// <summary>
		/// The largest factor keeps the enlarged bitmap within 3200x2400, using the same
		/// power-of-two search on min(3200/Width, 2400/Height). For 640x480 both quotients are 5
		/// and 4 = 2^2 is the largest fitting power, so the result is 2 (zoom 4, giving 2560x1920).
		/// Bitmaps wider than 1600 or taller than 1200 get 0.
		/// </summary>
		private int GetMaxPossibleZoomFactorForBitmapSize(Size bitmapSize)
		{
			int horizZoom = 3200 / bitmapSize.Width;
			int verticalZoom = 2400 / bitmapSize.Height;
			int zoom = Math.Min(horizZoom, verticalZoom);
			int i, iZoomFactor = 0;
			for (i = 0; i < 16; i++)
			{
				if ((1 << i) > zoom) break;
				iZoomFactor = i;
			}
			return iZoomFactor;
		}

		/// <summary>
		/// Reports failure as false, or as ArgumentException when throwOnError is set, for a factor
		/// beyond ±15 or outside the current limits.
		/// </summary>
		private bool CheckZoomFactorAgainstMinAndMax(bool throwOnError, int zoomFactor)
		{
			bool ret = true;
			if (!IsValidZoomFactor(zoomFactor) 
                || zoomFactor < this._minZoomFactor || zoomFactor > this._maxZoomFactor)
				ret = false;
			if (!ret && throwOnError) throw new ArgumentException("zoomFactor");
			return ret;
		}
		/// <summary>
		/// Same check against the limits a different bitmap size would have, used before that size
		/// is applied; it always throws on failure.
		/// </summary>
		private void CheckZoomFactorAgainstNewMinAndMax(Size newBitmapSize, int zoomFactor)
		{
			if (!IR_ACCESS_CONSTANT.IsValidBitmapSize(newBitmapSize)) throw new ArgumentException("newBitmapSize");
			if (!IsValidZoomFactor(zoomFactor)) throw new ArgumentException("zoomFactor");
			int min = GetMinPossibleZoomFactorForBitmapSize(newBitmapSize);
			int max = GetMaxPossibleZoomFactorForBitmapSize(newBitmapSize);
			if (zoomFactor < min || zoomFactor > max) throw new ArgumentException("zoomFactor");
		}

		/// <summary>
		/// Builds the sensor-to-bitmap matrix as a pure scale plus offset: x' = x * areaWidth /
		/// sensorWidth + areaLeft, and likewise for y. For a 160x120 sensor on a 640x480 bitmap the
		/// scale is 4 and the offset 0. In PIP mode with a 320x240 IR bitmap the area is centred at
		/// (160,120,320,240), giving scale 2 and offset (160,120).
		/// </summary>
		private Matrix CreateMappingMatrix(Size irSensorGeometry, Size bitmapSize,
									bool pipMode, Size pipModeIRBitmapSize,
									float VLAreaSizeToIRAreaSizeRatioInPIPMode,
									out Rectangle irAreaLocation)
		{
			// NaN fails because !(NaN >= 1) is true; an invalid ratio falls back to the
			// full-bitmap layout even in PIP mode.
			bool validRatio = 
                (float.IsInfinity(VLAreaSizeToIRAreaSizeRatioInPIPMode) 
                || !(VLAreaSizeToIRAreaSizeRatioInPIPMode >= 1) ) ? false : true;

			irAreaLocation = new Rectangle(0, 0,
							 bitmapSize.Width, bitmapSize.Height);
			if (pipMode && validRatio)
			{
				int width = pipModeIRBitmapSize.Width;
				int height = pipModeIRBitmapSize.Height;
			    // Halving by shift centres the area; an odd leftover puts the extra pixel on the
			    // right or bottom, e.g. (641-320)>>1 = 160 leaves 161 on the right.
			    irAreaLocation = new Rectangle((bitmapSize.Width - width) >> 1,
					               (bitmapSize.Height - height) >> 1, width, height);
			}

			float irImageWidth = irSensorGeometry.Width;
			float irImageHeight = irSensorGeometry.Height;

			float scaledIRImageWidth = irAreaLocation.Width;
			float scaledIRImageHeight = irAreaLocation.Height;

			float scaledIRImageLeft = irAreaLocation.Left;
			float scaledIRImageTop = irAreaLocation.Top;
						
			return new Matrix(scaledIRImageWidth / irImageWidth, 0, 
							  0, scaledIRImageHeight / irImageHeight, 
                scaledIRImageLeft, scaledIRImageTop);
		}
		/// <summary>
		/// Rebuilds from the zoom-adjusted size and resets _inverted, since the new matrix maps
		/// sensor to bitmap. Fields are assigned only after CreateMappingMatrix returns, so a throw
		/// from the size computation or matrix creation leaves them unchanged.
		/// </summary>
		private void ReCreateMappingMatrix()
		{
			Rectangle irAreaLocation;
			this._matrix = this.CreateMappingMatrix(this._irSensorGeometry, this.GetZoomAdjustedBitmapSize(),
													this._pipMode, this._pipModeIRBitmapSize,
													  this._VLAreaSizeToIRAreaSizeRatioInPIPMode,
													  out irAreaLocation);
			this._inverted = false;
			this._irAreaLocation = irAreaLocation;
		}
		/// <summary>
		/// Mapping methods call one of these two before TransformPoints; each inverts only when the
		/// matrix faces the other way, so repeated calls in one direction do no work.
		/// </summary>
		private void EstablishDirectMapping()
		{
			if (this._inverted)
			{
				this._matrix.Invert();
				this._inverted = false;
			}
		}
		private void EstablishReverseMapping()
		{
			if (!this._inverted)
			{
				this._matrix.Invert();
				this._inverted = true;
			}
		}

		/// <summary>
		/// Checks the base size first, then the float size after zoom. When throwIfInvalid is set,
		/// the exception names whichever argument caused the failure; a valid size with a NaN, zero
		/// or infinite zoom is reported as a zoom problem.
		/// </summary>
		public bool IsValidBitmapSizeAndZoomCombination(Size bitmapSize, float zoom, bool throwIfInvalid)
		{
			bool isValid = false, bitmapSizeIsInvalid = false, resultIsInvalid = false;
			if (!IR_ACCESS_CONSTANT.IsValidBitmapSize(bitmapSize))
				bitmapSizeIsInvalid = true;
			else
			{
				resultIsInvalid = true;
				if (IsValidZoom(zoom))
				{
					SizeF sizeTest = new SizeF(bitmapSize.Width * zoom, bitmapSize.Height * zoom);
					if (!float.IsInfinity(sizeTest.Width) && !float.IsInfinity(sizeTest.Height)
						&& IR_ACCESS_CONSTANT.IsValidBitmapSize(sizeTest))
					{
						resultIsInvalid = false;
						isValid = true;
					}
				}
			}
			if (!isValid && throwIfInvalid)
			{
				if (bitmapSizeIsInvalid) throw new ArgumentException("bitmapSize");
				if (resultIsInvalid) throw new ArgumentException("zoom");
			}
			return isValid;
		}
		/// <summary>
		/// Checks the factor range itself, then delegates with its power-of-two multiplier.
		/// </summary>
		private bool IsValidBitmapSizeAndZoomFactorCombination(Size bitmapSize, int zoomFactor, bool throwIfInvalid)
		{
			if (!IsValidZoomFactor(zoomFactor))
			{
				if (throwIfInvalid) throw new ArgumentException("zoomFactor");
				else return false;
			}
			else return this.IsValidBitmapSizeAndZoomCombination(bitmapSize,
								CoordinatesMapper.ZoomFactor2ZoomValue(zoomFactor), throwIfInvalid);
		}
		/// <summary>
		/// Truncates toward zero: 640x480 at zoom 0.3 becomes 192x144. Throws if the zoom, the
		/// input size or the result is invalid.
		/// </summary>
		private Size GetBitmapSizeWithAppliedZoom(Size nonZoomedBitmapSize, float zoom)
		{
			if (!IsValidZoom(zoom)) throw new ArgumentException("zoom");
			if (!IR_ACCESS_CONSTANT.IsValidBitmapSize(nonZoomedBitmapSize)) throw new ArgumentException("nonZoomedBitmapSize");
			Size ret = new Size((int)(nonZoomedBitmapSize.Width * zoom), (int)(nonZoomedBitmapSize.Height * zoom));
			if (!IR_ACCESS_CONSTANT.IsValidBitmapSize(ret))
				throw new ArgumentException("zoom");
			else return ret;
		}
		/// <summary>
		/// Same as GetBitmapSizeWithAppliedZoom but starting from a factor; factor -2 on 640x480
		/// gives 160x120.
		/// </summary>
		private Size GetBitmapSizeWithAppliedZoomFactor(Size nonZoomedBitmapSize, int zoomFactor)
		{
			if (!IsValidZoomFactor(zoomFactor)) throw new ArgumentException("zoomFactor");
			if (!IR_ACCESS_CONSTANT.IsValidBitmapSize(nonZoomedBitmapSize)) throw new ArgumentException("nonZoomedBitmapSize");
			float zoom = CoordinatesMapper.ZoomFactor2ZoomValue(zoomFactor);
			Size ret = new Size((int)(nonZoomedBitmapSize.Width * zoom), (int)(nonZoomedBitmapSize.Height * zoom));
			if (!IR_ACCESS_CONSTANT.IsValidBitmapSize(ret))
				throw new ArgumentException("zoomFactor");
			else
				return ret;
		}

		/// <summary>
		/// Returns early on an unchanged size. On any failure during the update it restores the old
		/// size and matrix and recomputes the limits from the old size before rethrowing.
		/// </summary>
		private void SetBaseBitmapSize(Size bitmapSize)
		{
			// Set up the new non-zoomed bitmap size
			if (this._endUserBitmapSize.Equals(bitmapSize)) return;
			if (!IsValidBitmapSizeAndZoomCombination(bitmapSize, this._zoom, false))
				throw new ArgumentException("bitmapSize");
			Matrix oldMatrix = this._matrix;
			Size oldBitmapSize = this._endUserBitmapSize;
			try
			{
				this._endUserBitmapSize = bitmapSize;
				this.DetermineIntegralMinAndMaxZoomFactors();
				this.ReCreateMappingMatrix();
			}
			catch
			{
				this._endUserBitmapSize = oldBitmapSize;
				this._matrix = oldMatrix;
				this.DetermineIntegralMinAndMaxZoomFactors();
				throw;
			}
		}
		/// <summary>
		/// Compares truncated integer sizes, so a zoom that rounds to the current pixel size counts
		/// as no change. At 640x480 and zoom 1, zoom 1.001 gives 640.64x480.48, which truncates to
		/// 640x480, so the result is false.
		/// </summary>
		private bool WillFractionalZoomAffectBitmapSize(bool throwOnInvalidZoom, float zoomToCheck)
		{
			if (!this.IsValidBitmapSizeAndZoomCombination(this._endUserBitmapSize, zoomToCheck, false))
			{
				if (throwOnInvalidZoom)
					throw new ArgumentException("zoomToCheck");
				else return false;
			}
			Size fractionalRes = this.GetBitmapSizeWithAppliedZoom(this._endUserBitmapSize, zoomToCheck);
			Size currentZoom = this.GetZoomAdjustedBitmapSize();
			return !fractionalRes.Equals(currentZoom);
		}
		/// <summary>
		/// Integral variant of the check above; an invalid factor yields false unless
		/// throwOnInvalidZoom is set.
		/// </summary>
		private bool WillIntegralZoomAffectBitmapSize(bool throwOnInvalidZoom, int zoomToCheck)
		{
			if (!this.IsValidBitmapSizeAndZoomFactorCombination(this._endUserBitmapSize, zoomToCheck, false))
			{
				if (throwOnInvalidZoom)
					throw new ArgumentException("zoomToCheck");
				else return false;
			}
			Size fractionalRes = this.GetBitmapSizeWithAppliedZoomFactor(this._endUserBitmapSize, zoomToCheck);
			Size currentZoom = this.GetZoomAdjustedBitmapSize();
			return !fractionalRes.Equals(currentZoom);
		}
		/// <summary>
		/// Returns true only when the matrix was rebuilt. It returns false for an invalid zoom (or
		/// throws when throwOnError is set) and for a zoom that leaves the pixel size unchanged. A
		/// failed rebuild restores the old zoom and matrix.
		/// </summary>
		private bool SetFractionalZoom(bool throwOnError, float zoom)
		{
			bool ret = false;
			if (!this.IsValidBitmapSizeAndZoomCombination(this._endUserBitmapSize, zoom, throwOnError))
				return ret;
			if (!this.WillFractionalZoomAffectBitmapSize(throwOnError, zoom))
				return ret;
			float zoomOld = this._zoom;
			Matrix oldMatrix = this._matrix;
			try
			{
				this._zoom = zoom;
				this.ReCreateMappingMatrix();
				ret = true;
			}
			catch
			{
				this._zoom = zoomOld;
				this._matrix = oldMatrix;
				if (throwOnError) throw;
			}
			return ret;
		}
		/// <summary>
		/// Recovers the current factor by testing each factor from min to max for an exact match. A
		/// fractional zoom such as 1.5, or a power of two outside the limits, yields false and
		/// leaves zoomFactor untouched.
		/// </summary>
		private bool GetIntegralZoom(ref int zoomFactor)
		{
			for (int i = this._minZoomFactor; i <= this._maxZoomFactor; i++)
			{
				float val = CoordinatesMapper.ZoomFactor2ZoomValue(i);
				if (this._zoom == val)
				{
					zoomFactor = i;
					return true;
				}
			}
			return false;
		}
		/// <summary>
		/// Returns false without change when the mapper already sits at this factor, the factor is
		/// outside the limits, or the resulting pixel size would be the same. With throwOnError
		/// set, the range and validity failures throw instead.
		/// </summary>
		private bool SetIntegralZoom(bool throwOnError, int zoomFactor)
		{
			int zoomFactorCurrent = 0;
			if (this.GetIntegralZoom(ref zoomFactorCurrent))
			{
				if (zoomFactorCurrent == zoomFactor) return false;
			}
			if (!this.CheckZoomFactorAgainstMinAndMax(throwOnError, zoomFactor))
				return false;
			if (!this.WillIntegralZoomAffectBitmapSize(throwOnError, zoomFactor))
				return false;
			if (!this.SetFractionalZoom(throwOnError, ZoomFactor2ZoomValue(zoomFactor)))
				return false;
			else return true;
		}

		/// <summary>
		/// On failure the mode is restored as !pipMode, which is the old value because the early
		/// return guarantees the two differed.
		/// </summary>
		private void SetPIPMode(bool pipMode)
		{
			// Set up the new desired mode of operation
			if (pipMode == this._pipMode) return;
			Matrix oldMatrix = this._matrix;
			try
			{
				this._pipMode = pipMode;
				this.ReCreateMappingMatrix();
			}
			catch
			{
				this._matrix = oldMatrix;
				this._pipMode = !pipMode;
				throw;
			}
		}
		public void ChangeMode(bool pipMode, float zoom)
		{
			this.ChangeMode(this._endUserBitmapSize, pipMode, zoom);
		}
		public void ChangeMode(bool pipMode, int zoomFactor)
		{
			this.ChangeMode(this._endUserBitmapSize, pipMode, zoomFactor);
		}
		/// <summary>
		/// Applies size, PIP mode and zoom together, so they are validated and rebuilt once; an
		/// invalid combination throws ArgumentException. When only the zoom differs and it does not
		/// change the pixel size, nothing is updated.
		/// </summary>
		public void ChangeMode(Size bitmapSize, bool pipMode, float zoom)
		{
			if (!this.IsValidBitmapSizeAndZoomCombination(bitmapSize, zoom, true)) return;
			float zoomOld = this._zoom;
			bool pipModeOld = this._pipMode;
			Size bitmapSizeOld = this._endUserBitmapSize;
			if (bitmapSizeOld.Equals(bitmapSize) && pipModeOld == pipMode)
			{
				// Nothing to do
				if (zoomOld == zoom || !this.WillFractionalZoomAffectBitmapSize(true, zoom))
					return;
			}
			Matrix oldMatrix = this._matrix;
			try
			{
				this._zoom = zoom;
				this._pipMode = pipMode;
				this._endUserBitmapSize = bitmapSize;
				// Limits depend only on the base size, so they are recomputed only when it
				// changes; the rollback recomputes them unconditionally from the restored size.
				if (!bitmapSizeOld.Equals(bitmapSize))
					this.DetermineIntegralMinAndMaxZoomFactors();
				this.ReCreateMappingMatrix();
			}
			catch
			{
				this._zoom = zoomOld;
				this._pipMode = pipModeOld;
				this._endUserBitmapSize = bitmapSizeOld;
				this._matrix = oldMatrix;
				this.DetermineIntegralMinAndMaxZoomFactors();
				throw;
			}
		}
		/// <summary>
		/// When the size changes, the factor is checked against the limits of the new size, since
		/// the current limits belong to the old one; for 320x240 those limits are -4 to 3.
		/// Out-of-range factors throw ArgumentException.
		/// </summary>
		public void ChangeMode(Size bitmapSize, bool pipMode, int zoomFactor)
		{
			bool resizeRequired = !bitmapSize.Equals(this._endUserBitmapSize);
			if (resizeRequired) this.CheckZoomFactorAgainstNewMinAndMax(bitmapSize, zoomFactor);
			else this.CheckZoomFactorAgainstMinAndMax(true, zoomFactor);
			this.ChangeMode(resizeRequired ? bitmapSize : this._endUserBitmapSize,
							pipMode, CoordinatesMapper.ZoomFactor2ZoomValue(zoomFactor));
		}

		/// <summary>
		/// Maps sensor points into bitmap points in place and returns a bit mask of the points that
		/// were inside the sensor: bit i stands for points[i], for the first 64 only. Every point
		/// is transformed, but only inside points are clamped and flagged. With a 160x120 sensor on
		/// 640x480, (160,120) maps to (640,480), the area's Right and Bottom, and becomes
		/// (639,479).
		/// </summary>
		public long MapIRSensorPointsIntoIRImageBitmapPoints(Point[] points)
		{
			if (points == null) throw new ArgumentException("points");
			if (points.Length == 0) return 0;

			long bitMask = 0;
			// The far sensor edges count as inside, since a point on them is clamped below.
			Rectangle irSensorRect = new Rectangle(0, 0,
										this._irSensorGeometry.Width + 1, this._irSensorGeometry.Height + 1);
			int[] pointValidities = new int[points.Length];
			for (int i = 0; i < points.Length; i++)
				pointValidities[i] = irSensorRect.Contains(points[i]) ? 1 : 0;

			this.EstablishDirectMapping();

			this._matrix.TransformPoints(points);

			int right = this._irAreaLocation.Right;
			int bottom = this._irAreaLocation.Bottom;
			int rightM1 = right - 1;
			int bottomM1 = bottom - 1;

			for (int i = 0; i < points.Length; i++)
			{
				if (pointValidities[i] == 0) continue;

				if (points[i].X == right) points[i].X = rightM1;
				if (points[i].Y == bottom) points[i].Y = bottomM1;
				if (i < 64)
					bitMask |= (1L << i);
			}
			return bitMask;
		}
		/// <summary>
		/// Every point is flagged here, so the mask has bits 0 to min(n,64)-1 set wherever the
		/// points land. Results equal to the sensor width or height are pulled down by one, so
		/// (640,480) on a 640x480 bitmap with a 160x120 sensor comes back as (159,119).
		/// </summary>
		public long MapIRImageBitmapPointsIntoIRSensorPoints(Point[] points)
		{
			if (points == null) { throw new ArgumentException("points"); }
			if (points.Length == 0) { return 0; }
			long bitMask = 0;
			int[] pointValidities = new int[points.Length];
			for (int i = 0; i < points.Length; i++)
				pointValidities[i] = 1; // All points are valid

			int irSensorWidth = this._irSensorGeometry.Width;
			int irSensorHeight = this._irSensorGeometry.Height;
			int irSensorWidthAdjusted = irSensorWidth - 1;
			int irSensorHeightAdjusted = irSensorHeight - 1;

			this.EstablishReverseMapping();
			this._matrix.TransformPoints(points);

			for (int i = 0; i < points.Length; i++)
			{
				if (pointValidities[i] == 0) continue;

				// Check for X == IR_SENSOR_WIDTH and adjust down
				if (points[i].X == irSensorWidth)
					points[i].X = irSensorWidthAdjusted;
				// Check for Y == IR_SENSOR_HEIGHT and adjust down
				if (points[i].Y == irSensorHeight)
					points[i].Y = irSensorHeightAdjusted;
				if (i < 64)
					bitMask |= (1L << i);
			}
			return bitMask;
		}

		/// <summary>
		/// Maps each sensor rectangle through its top-left and bottom-right corners, stored at
		/// points[2i] and points[2i+1]; the length cap keeps rects.Length &lt;&lt; 1 from
		/// overflowing int. Only rectangles wholly inside the sensor are rewritten and flagged in
		/// the mask; the others keep their original values.
		/// </summary>
		public long MapIRSensorRectsIntoIRImageBitmapRects(Rectangle[] rects)
		{
			if (rects == null) throw new ArgumentException("rects");
			if (rects.Length == 0 ||
				rects.Length > (int.MaxValue >> 1))
				return 0;

			long bitMask = 0;
			Rectangle irSensorRect = new Rectangle(0, 0,
											this._irSensorGeometry.Width, this._irSensorGeometry.Height);
			int[] rectValidities = new int[rects.Length];
			for (int i = 0; i < rects.Length; i++)
				rectValidities[i] = irSensorRect.Contains(rects[i]) ? 1 : 0;

			Point[] points = new Point[rects.Length << 1];

			for (int i = 0; i < rects.Length; i++)
			{
				Rectangle rectangle = rects[i];
				points[i << 1] = new Point(rectangle.Left, rectangle.Top);
				points[(i << 1) + 1] = new Point(rectangle.Right, rectangle.Bottom);
			}

			this.EstablishDirectMapping();
			this._matrix.TransformPoints(points);

			for (int i = 0; i < rects.Length; i++)
			{
				if (rectValidities[i] == 0) continue;
				Point p0 = points[i << 1];
				Point p2 = points[(i << 1) + 1];
				// A rectangle narrower than one bitmap pixel can collapse to zero width after
				// mapping, so it is widened to one pixel. It grows right when it sits on the
				// area's left edge, so it stays within the area, and grows left otherwise; e.g.
				// both corners at x 5 give 4..5.
				if (p2.X == p0.X)
				{
					if (p0.X == this._irAreaLocation.Left)
						p2.X = p0.X + 1;
					else
						p0.X -= 1;
				}
				if (p2.Y == p0.Y)
				{
					if (p0.Y == this._irAreaLocation.Top)
						p2.Y = p0.Y + 1;
					else
						p0.Y -= 1;
				}
				rects[i] = new Rectangle(p0, new Size(p2.X - p0.X, p2.Y - p0.Y));
				if (i < 64)
					bitMask |= (1L << i);
			}
			return bitMask;
		}

      /// <summary>
      /// Bitmap-to-sensor counterpart of the method above. Rectangles must lie wholly inside
      /// _irAreaLocation to be mapped and flagged. A collapsed side is widened to one sensor pixel:
      /// rightward or downward at sensor coordinate 0, otherwise leftward or upward.
      /// </summary>
      private long MapIRImageBitmapRectsIntoIRSensorRects(Rectangle[] rects)
      {
         if (rects == null) throw new ArgumentException("rects");
         if (rects.Length == 0 ||
            rects.Length > (int.MaxValue >> 1))
            return 0;

         long bitMask = 0;
         int[] rectValidities = new int[rects.Length];
         for (int i = 0; i < rects.Length; i++)
            rectValidities[i] = this._irAreaLocation.Contains(rects[i]) ? 1 : 0;

         Point[] points = new Point[rects.Length << 1];

         for (int i = 0; i < rects.Length; i++)
         {
            Rectangle rectangle = rects[i];
            points[i << 1] = new Point(rectangle.Left, rectangle.Top);
            points[(i << 1) + 1] = new Point(rectangle.Right, rectangle.Bottom);
         }

         this.EstablishReverseMapping();
         this._matrix.TransformPoints(points);

         for (int i = 0; i < rects.Length; i++)
         {
            if (rectValidities[i] == 0) continue;
            Point p0 = points[i << 1];
            Point p2 = points[(i << 1) + 1];
            if (p2.X == p0.X)
            {
               if (p0.X == 0) p2.X = 1;
               else p0.X -= 1;
            }
            if (p2.Y == p0.Y)
            {
               if (p0.Y == 0) p2.Y = 1;
               else p0.Y -= 1;
            }
            rects[i] = new Rectangle(p0, new Size(p2.X - p0.X, p2.Y - p0.Y));
            if (i < 64)
               bitMask |= (1L << i);
         }
         return bitMask;
      }

      /// <summary>
      /// Takes a rectangle on the zoom-adjusted bitmap in overlapArea and replaces it with the
      /// matching sensor rectangle. It returns false, leaving overlapArea unchanged, when the
      /// rectangle after MakeSureRectHasNonNullArea is not wholly inside the bitmap or does not
      /// touch the IR area. Otherwise it clips the rectangle to the IR area, maps the corners back
      /// to the sensor and clips to the sensor bounds.
      /// </summary>
      private bool GetOverlapAreaOfArbitraryBitmapRectWithIRSensor(ref Rectangle overlapArea)
		{
			Rectangle endUserBitmapRect = 
				new Rectangle(new Point(0, 0), this.GetZoomAdjustedBitmapSize());
			Rectangle mappedIRSensor = GeometryHelpers.MakeSureRectHasNonNullArea(overlapArea);
			if (!endUserBitmapRect.Contains(mappedIRSensor)) return false;
			if (mappedIRSensor == this._irAreaLocation || this._irAreaLocation.Contains(mappedIRSensor))
				mappedIRSensor = GeometryHelpers.GeRectanglesIntersection(this._irAreaLocation, mappedIRSensor);
			else if (mappedIRSensor.IntersectsWith(this._irAreaLocation))
				mappedIRSensor = GeometryHelpers.GeRectanglesIntersection(this._irAreaLocation, mappedIRSensor);
			else return false;
			mappedIRSensor = GeometryHelpers.MakeSureRectHasNonNullArea(mappedIRSensor);

			Point[] points = new Point[2];
			points[0] = new Point(mappedIRSensor.Left, mappedIRSensor.Top);
			points[1] = new Point(mappedIRSensor.Right, mappedIRSensor.Bottom);
			// The matrix stays inverted after this call; the next direct mapping inverts it back.
			this.EstablishReverseMapping();
			this._matrix.TransformPoints(points);
         mappedIRSensor = GeometryHelpers.MakeSureRectHasNonNullArea(GeometryHelpers.IniRectangleFromLTRB(points[0].X, points[0].Y, points[1].X, points[1].Y));
			mappedIRSensor = GeometryHelpers.GeRectanglesIntersection(new Rectangle(new Point(0, 0), this._irSensorGeometry), mappedIRSensor);
         overlapArea = GeometryHelpers.MakeSureRectHasNonNullArea(mappedIRSensor);
			return true;
		}
	}

}
