using System;
using System.Drawing;
using System.Runtime.InteropServices;
using ClrMarshal;

namespace Selmetra.Thermography.IRImage
{
	// The constructor, mode setters and point/rectangle mapping of the coordinates mapper, whose
	// native half did not come with the port. The map functions return a bit mask whose bit i is
	// set when item i (i < 64) was mapped; items that fall outside get UNMAPPED_POINT or
	// UNMAPPED_RECT.
	internal partial class IRSensor2IRBitmapCoordinatesMapper
	{
		public IRSensor2IRBitmapCoordinatesMapper(Size irSensorGeometry, Size bitmapSize, [MarshalAs(UnmanagedType.U1)] bool pipMode, Size pipModeIRBitmapSize, float VLAreaSizeToIRAreaSizeRatioInPIPMode, [MarshalAs(UnmanagedType.U1)] bool cameraMode)
		{
			_irSensorGeometry = irSensorGeometry;
			_endUserBitmapSize = bitmapSize;
			_pipMode = pipMode;
			_pipModeIRBitmapSize = pipModeIRBitmapSize;
			_VLAreaSizeToIRAreaSizeRatioInPIPMode = VLAreaSizeToIRAreaSizeRatioInPIPMode;
			_cameraMode = cameraMode;
			_zoom = 1f;
			_matrix = new MatrixHolder();
			DetermineIntegralMinAndMaxZoomFactors();
			ReCreateMappingMatrix();
		}

		// Returns whether the zoom changed; an invalid zoom throws or returns false.
		[return: MarshalAs(UnmanagedType.U1)]
		public bool SetFractionalZoom([MarshalAs(UnmanagedType.U1)] bool throwOnError, float zoom)
		{
			if (!IsValidBitmapSizeAndZoomCombination(_endUserBitmapSize, zoom, throwOnError) || zoom == _zoom)
			{
				return false;
			}
			_zoom = zoom;
			ReCreateMappingMatrix();
			return true;
		}

		public void ChangeMode(Size bitmapSize, [MarshalAs(UnmanagedType.U1)] bool pipMode, float zoom)
		{
			IsValidBitmapSizeAndZoomCombination(bitmapSize, zoom, true);
			_endUserBitmapSize = bitmapSize;
			_pipMode = pipMode;
			_zoom = zoom;
			DetermineIntegralMinAndMaxZoomFactors();
			ReCreateMappingMatrix();
		}

		public void SetPIPMode([MarshalAs(UnmanagedType.U1)] bool pipMode)
		{
			ChangeMode(_endUserBitmapSize, pipMode, _zoom);
		}

		// A zoom the new size cannot take falls back to 1.
		public void SetBaseBitmapSize(Size newBaseSize)
		{
			float zoom = IsValidBitmapSizeAndZoomCombination(newBaseSize, _zoom, false) ? _zoom : 1f;
			ChangeMode(newBaseSize, _pipMode, zoom);
		}

		public ulong MapIRImageBitmapPointsIntoIRSensorPoints(Point[] points, int numPoints)
		{
			EstablishReverseMapping();
			return MapPoints(points, numPoints, _irAreaLocation, new Rectangle(Point.Empty, _irSensorGeometry));
		}

		public ulong MapIRSensorPointsIntoIRImageBitmapPoints(Point[] points, int numPoints)
		{
			EstablishDirectMapping();
			return MapPoints(points, numPoints, new Rectangle(Point.Empty, _irSensorGeometry), _irAreaLocation);
		}

		public ulong MapIRImageBitmapRectsIntoIRSensorRects(Rectangle[] rects, int numRects)
		{
			EstablishReverseMapping();
			return MapRects(rects, numRects, new Rectangle(Point.Empty, _irSensorGeometry));
		}

		public ulong MapIRSensorRectsIntoIRImageBitmapRects(Rectangle[] rects, int numRects)
		{
			EstablishDirectMapping();
			return MapRects(rects, numRects, _irAreaLocation);
		}

		// Points are pixel positions: a point maps to the pixel under its transformed position.
		private ulong MapPoints(Point[] points, int numPoints, Rectangle sourceBounds, Rectangle targetBounds)
		{
			ulong mapped = 0UL;
			int count = Math.Min(numPoints, points.Length);
			PointF[] transformed = new PointF[1];
			for (int i = 0; i < count; i++)
			{
				Point target = UNMAPPED_POINT;
				if (sourceBounds.Contains(points[i]))
				{
					transformed[0] = new PointF(points[i].X, points[i].Y);
					_matrix.op_MemberSelection().TransformPoints(transformed);
					Point p = new Point((int)Math.Floor(transformed[0].X), (int)Math.Floor(transformed[0].Y));
					if (targetBounds.Contains(p))
					{
						target = p;
						if (i < 64)
							mapped |= 1UL << i;
					}
				}
				points[i] = target;
			}
			return mapped;
		}

		// A rectangle maps to the pixels its transformed corners cover, clipped to the target.
		private ulong MapRects(Rectangle[] rects, int numRects, Rectangle targetBounds)
		{
			ulong mapped = 0UL;
			int count = Math.Min(numRects, rects.Length);
			PointF[] corners = new PointF[2];
			for (int i = 0; i < count; i++)
			{
				corners[0] = new PointF(rects[i].Left, rects[i].Top);
				corners[1] = new PointF(rects[i].Right, rects[i].Bottom);
				_matrix.op_MemberSelection().TransformPoints(corners);
				int left = (int)Math.Floor(Math.Min(corners[0].X, corners[1].X));
				int top = (int)Math.Floor(Math.Min(corners[0].Y, corners[1].Y));
				int right = (int)Math.Ceiling(Math.Max(corners[0].X, corners[1].X));
				int bottom = (int)Math.Ceiling(Math.Max(corners[0].Y, corners[1].Y));
				Rectangle r = Rectangle.Intersect(Rectangle.FromLTRB(left, top, right, bottom), targetBounds);
				if (r.Width > 0 && r.Height > 0)
				{
					rects[i] = r;
					if (i < 64)
						mapped |= 1UL << i;
				}
				else
				{
					rects[i] = UNMAPPED_RECT;
				}
			}
			return mapped;
		}
	}
}
