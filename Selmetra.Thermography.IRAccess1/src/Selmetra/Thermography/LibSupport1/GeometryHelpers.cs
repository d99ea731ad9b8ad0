/*
 * Collects low-level support code for the thermography library: integer rectangle and point
 * helpers that normalize, clamp, intersect and center areas, a Cohen-Sutherland line clipper, and
 * an aspect-ratio fit. IRPaletteDef members map a palette scheme to fixed saturation colors and
 * read non-saturation colors from palette definitions, which are kept in a static
 * PaletteDefinitionList capped at 40 entries. Palette colors live in a ScopedArrayHandle, a holder
 * for one uint array whose reset, release and move constructor only pass the reference around.
 * DataSerializer declares endian-aware reads and writes on raw buffers and swaps byte order in
 * place, handing long 16-bit runs to SIMDHelpers, whose static constructor prepares its
 * SIMDFunctions field.
 */
using System;
using System.Runtime.InteropServices;
using System.Runtime.ExceptionServices;
using System.Drawing;
using System.Drawing.Imaging;
using ClrMarshal;
using Selmetra.Thermography.IRAccess;
using Selmetra.Thermography.IRImage;
using Selmetra.Thermography.LibSupport1;

namespace Selmetra.Thermography.LibSupport1
{
    /// <summary>
    /// All members are static and the private constructor blocks instances. Rectangles are
    /// System.Drawing.Rectangle values with exclusive Right and Bottom, except in ClipLine, which
    /// counts points on the Right and Bottom edges as inside.
    /// </summary>
    internal sealed class GeometryHelpers
    {
        /// <summary>
        /// Outcode bits for Cohen-Sutherland clipping. The vertical bits (TOP, BOTTOM) and the
        /// horizontal bits (LEFT = 8, RIGHT = 4) are separate, so a corner region carries two bits;
        /// for example, above and to the left gives 0x9.
        /// </summary>
        private const int COHEN_SUTHERLAND_TOP = 0x1;
        private const int COHEN_SUTHERLAND_BOTTOM = 0x2;
        private const int COHEN_SUTHERLAND_LEFT = 0x8;
        private const int COHEN_SUTHERLAND_RIGHT = 0x4;

        private GeometryHelpers()
        {
        }

        /// <summary>
        /// Builds the same outcode that ClipLine computes inline. A point strictly above top gets
        /// TOP, one strictly below bottom gets BOTTOM, and LEFT or RIGHT is then OR-ed in; points
        /// lying exactly on an edge count as inside. Example with a 0..10 window: (12, -1) yields
        /// TOP|RIGHT = 0x5.
        /// </summary>
        private static int CalcCohenSutherlandCode(float x, float y, float left, float top, float right, float bottom)
        {
            int code = 0;
            if (y < top)
            {
                code = COHEN_SUTHERLAND_TOP;
            }
            else if (y > bottom)
            {
                code = COHEN_SUTHERLAND_BOTTOM;
            }
            if (x < left)
            {
                code = code | COHEN_SUTHERLAND_LEFT;
            }
            else if (x > right)
            {
                code = code | COHEN_SUTHERLAND_RIGHT;
            }
            return code;
        }

        /// <summary>
        /// Accepts the two corners in either order and sorts each axis, so the result never has a
        /// negative width or height. Example: (10, 5, 2, 1) becomes Left 2, Top 1, Right 10, Bottom
        /// 5, an 8x4 rectangle.
        /// </summary>
        public static Rectangle InitRectFromLTRB(int left, int top, int right, int bottom)
        {
            int Lf = Math.Min(left, right);
            int Rt = Math.Max(left, right);
            int Tp = Math.Min(top, bottom);
            int Bt = Math.Max(top, bottom);
            return Rectangle.FromLTRB(Lf, Tp, Rt, Bt);
        }

        public static Rectangle NormalizeRect(Rectangle rect)
        {
            // Feeding the edges back through InitRectFromLTRB flips a negative Width or Height; an
            // already normal rectangle comes back equal.
            return InitRectFromLTRB(rect.Left, rect.Top, rect.Right, rect.Bottom);
        }

        public static Rectangle MakeSureRectHasNonNullArea(Rectangle rect)
        {
            // Normalizes first, then widens any zero dimension to 1 while keeping Left and Top
            // fixed. Example: X 3, Y 4, width 0, height 5 becomes a 1x5 rectangle at 3,4. A
            // negative width such as -4 is turned into 4 by normalizing and then left alone.
            Rectangle normRect = NormalizeRect(rect);
            if ((normRect.Width == 0) || (normRect.Height == 0))
            {
                normRect = InitRectFromLTRB(normRect.Left, normRect.Top,
                    Math.Max(1, normRect.Width) + normRect.Left, Math.Max(1, normRect.Height) + normRect.Top);
            }
            return normRect;
        }

        public static bool Rect1_IntersectsWith_Rect2(Rectangle r1, Rectangle r2)
        {
            // Thin wrapper over Rectangle.IntersectsWith, which requires a strict overlap, so
            // rectangles that only share an edge return false.
            return r1.IntersectsWith(r2) ? true : false;
        }

        ///<summary>
        ///  Does not assume that r2 intersects r1!!!
        ///</summary>
        public static Rectangle GetRectsIntersection(Rectangle r1, Rectangle r2)
        {
            Rectangle emptyRect = Rectangle.Empty;
            // IntersectsWith is tested first because Rectangle.Intersect on two rectangles that
            // merely touch along an edge yields a zero-width or zero-height rectangle at that
            // edge. The guard turns that case, like full separation, into Rectangle.Empty.
            return ((!r1.IntersectsWith(r2)) ? (emptyRect) : (Rectangle.Intersect(r1, r2)));
        }

        public static Point MakeSurePointIsWithinRect(Point pt, Rectangle containingRect)
        {
            // Clamps each coordinate independently into [Left, Right-1] and [Top, Bottom-1], so
            // the result is a pixel inside the rectangle. Example: (12, -3) in a 10x10 rectangle
            // at 0,0 becomes (9, 0). The rectangle is used as given, not normalized.
            Point aPt = pt;
            if (pt.X < containingRect.Left)
            {
                aPt.X = containingRect.Left;
            }
            else if (pt.X >= containingRect.Right)
            {
                aPt.X = containingRect.Right - 1;
            }

            if (pt.Y < containingRect.Top)
            {
                aPt.Y = containingRect.Top;
            }
            else if (pt.Y >= containingRect.Bottom)
            {
                aPt.Y = containingRect.Bottom - 1;
            }
            return aPt;
        }

        ///<summary>
        /// Does not assume that the rect required intersects containingRect!!!
        ///</summary>
        public static Rectangle MakeSureRectIsWithinRect(Rectangle rc, Rectangle containingRect)
        {
            // The first three cases use containingRect as given. If rc lies fully inside, it is
            // returned untouched; if rc covers the container, the container is returned; if they
            // truly overlap, the overlap is computed by Rectangle.Intersect on a copy of the
            // container.
            if (containingRect.Contains(rc))
            {
                return rc;
            }

            if (rc.Contains(containingRect))
            {
                return containingRect;
            }

            if (containingRect.IntersectsWith(rc))
            {
                Rectangle resultRect = containingRect;
                resultRect.Intersect(rc);
                return resultRect;
            }

            // No intersection between the two rects
            Rectangle normCtnRect = GeometryHelpers.NormalizeRect(containingRect);
            // With no overlap, the left-top corner is clamped into the container the same way
            // MakeSurePointIsWithinRect clamps a point. On each axis, the right-bottom corner is
            // set one past the clamped corner when rc lies wholly before the container, or capped
            // at the container's Right or Bottom when rc extends past it. The result is a strip at
            // least one pixel wide hugging the nearest edge.
            Point ltPt = new Point(rc.Left, rc.Top);
            Point rbPt = new Point(rc.Right, rc.Bottom);

            if (rc.Left < normCtnRect.Left)
            {
                ltPt.X = normCtnRect.Left;
            }
            else if (rc.Left >= normCtnRect.Right)
            {
                ltPt.X = normCtnRect.Right - 1;
            }

            if (rc.Top < normCtnRect.Top)
            {
                ltPt.Y = normCtnRect.Top;
            }
            else if (rc.Top >= normCtnRect.Bottom)
            {
                ltPt.Y = normCtnRect.Bottom - 1;
            }
            // Example: for a container spanning 0,0 to 10,10 and rc with edges L -8, T 2, R -3, B
            // 5, Left clamps to 0 and Right becomes 0+1, giving LTRB 0,2,1,5. An rc with edges
            // 20,2,25,5 gets Left 9 and Right 10, giving 9,2,10,5.
            if (rc.Right < normCtnRect.Left)
            {
                rbPt.X = (ltPt.X + 1);
            }
            else if (rc.Right > normCtnRect.Right)
            {
                rbPt.X = normCtnRect.Right;
            }

            if (rc.Bottom < normCtnRect.Top)
            {
                rbPt.Y = (ltPt.Y + 1);
            }
            else if (rc.Bottom > normCtnRect.Bottom)
            {
                rbPt.Y = normCtnRect.Bottom;
            }

            // InitRectFromLTRB orders the two corners before the Rectangle is built.
            return InitRectFromLTRB(ltPt.X, ltPt.Y, rbPt.X, rbPt.Y);
        }

        public static Rectangle GetCenteredArea(Rectangle areaBoundary, int requiredAreaWidth, int requiredAreaHeight)
        {
            // Returns Rectangle.Empty unless the boundary and the requested size are both positive
            // and the request fits inside the boundary on both axes.
            if ((areaBoundary.Width > 0) && (areaBoundary.Height > 0) && (requiredAreaWidth > 0) && (requiredAreaHeight > 0) &&
                (requiredAreaWidth <= areaBoundary.Width) && (requiredAreaHeight <= areaBoundary.Height))
            {
                // Halving with a right shift rounds the spare room down, so an odd leftover puts
                // the extra pixel on the right or bottom. Example: a 100x50 boundary at 10,20 with
                // a 33x10 request gives offsets 33 and 20, placing the area at 43,40.
                int leftOffset = (areaBoundary.Width - requiredAreaWidth) >> 1;
                int left = areaBoundary.Left + leftOffset;

                int topOffset = (areaBoundary.Height - requiredAreaHeight) >> 1;
                int top = areaBoundary.Top + topOffset;

                Rectangle area = new Rectangle(left, top, requiredAreaWidth, requiredAreaHeight);

                return area;
            }
            else
            {
                return Rectangle.Empty;
            }
        }

        public static bool IsLineSegmentHorizontal(Point startPoint, Point endPoint)
        {
            // A zero-length segment also passes, so a single point counts as both horizontal and
            // vertical.
            return (startPoint.Y == endPoint.Y);
        }

        public static bool IsLineSegmentVertical(Point startPoint, Point endPoint)
        {
            return (startPoint.X == endPoint.X);
        }

        // Cohen-Sutherland line clipping.
        public static bool ClipLine(ref Point startPoint, ref Point endPoint, Rectangle rect)
        {
            // Works in float on copies of the endpoints so intermediate intersections keep their
            // fractions. The ref points are written back only at the end, truncated toward zero by
            // the int casts.
            float x1 = startPoint.X, y1 = startPoint.Y, x2 = endPoint.X, y2 = endPoint.Y;

            // Window edges are inclusive here: a coordinate equal to Right or Bottom gets no
            // outcode bit, unlike the exclusive Right and Bottom used by
            // MakeSurePointIsWithinRect.
            float winLeft = rect.Left;
            float winRight = rect.Right;
            float winTop = rect.Top;
            float winBottom = rect.Bottom;

            bool ok = false;

            // Calculate the first X,Y point code.
            int x1y1Code = 0;
            // Same outcode rule as CalcCohenSutherlandCode, applied to the first endpoint; the
            // block below repeats it for the second endpoint.
            if (y1 < winTop)
            {
                x1y1Code = COHEN_SUTHERLAND_TOP;
            }
            else if (y1 > winBottom)
            {
                x1y1Code = COHEN_SUTHERLAND_BOTTOM;
            }
            if (x1 < winLeft)
            {
                x1y1Code = x1y1Code | COHEN_SUTHERLAND_LEFT;
            }
            else if (x1 > winRight)
            {
                x1y1Code = x1y1Code | COHEN_SUTHERLAND_RIGHT;
            }

            int firstPointCode = x1y1Code;

            // Calculate the second X,Y point code.
            int x2y2Code = 0;
            if (y2 < winTop)
            {
                x2y2Code = COHEN_SUTHERLAND_TOP;
            }
            else if (y2 > winBottom)
            {
                x2y2Code = COHEN_SUTHERLAND_BOTTOM;
            }
            if (x2 < winLeft)
            {
                x2y2Code = x2y2Code | COHEN_SUTHERLAND_LEFT;
            }
            else if (x2 > winRight)
            {
                x2y2Code = x2y2Code | COHEN_SUTHERLAND_RIGHT;
            }

            int secondPointCode = x2y2Code;

            // theClipCode stores the boolean_or of the two end-point codes; when it is 0
            // both end-points lie within the rectangle.
            int theClipCode = firstPointCode | secondPointCode;

            // theBooleanCode represents the boolean_and of the two codes and is used to
            // check if the end-points lie outside the rectangle and can be rejected.
            int theBooleanCode = firstPointCode & secondPointCode;
            int funcCode;

            // This is the algorithm that checks for undrawable lines, and then clips
            // all drawable parts of lines.
            while (theClipCode != 0)
            {
                // If boolean_and is not 0 x 0000, then the line cannot ever be drawn.
                if (theBooleanCode != 0)
                {
                    break;
                }
                // Clips whichever endpoint is outside, with the first endpoint taking precedence.
                // The second endpoint is moved only once the first endpoint's code is 0.
                funcCode = (firstPointCode == 0) ? (secondPointCode) : (firstPointCode);

                // At least one end-point lies outside of the window and so needs clipping against the window.
                // The CLIPCODE determines in which direction the line needs to be clipped.

                // CLIPXMY CLIPYMX TOP.
                float xUp;
                float yUp;
                // One edge is clipped per iteration, tried in the order top, bottom, right, left.
                // The division cannot be by zero here: the loop only gets this far when the AND of
                // the two codes is 0. So if this endpoint is above the window, the other is not,
                // and their Y values differ; the same reasoning holds for X in the right and left
                // branches.
                if ((funcCode & COHEN_SUTHERLAND_TOP) != 0)
                {
                    xUp = (((winTop - y1) * (x2 - x1)) / (y2 - y1)) + x1;
                    yUp = winTop;
                }

                    // CLIPXMY CLIPYMX BOTTOM.
                else if ((funcCode & COHEN_SUTHERLAND_BOTTOM) != 0)
                {
                    xUp = (((winBottom - y1) * (x2 - x1)) / (y2 - y1)) + x1;
                    yUp = winBottom;
                }
                    // CLIPXMY CLIPYPX RIGHT.
                else if ((funcCode & COHEN_SUTHERLAND_RIGHT) != 0)
                {
                    yUp = (((y2 - y1) * (winRight - x1)) / (x2 - x1)) + y1;
                    xUp = winRight;
                }
                    // CLIPXPX CLIPYMX LEFT.
                else
                {
                    // Example: with a 0..10 window and the line (-5,5) to (5,5), the first point
                    // has code LEFT. Then yUp = (0 * 5) / 10 + 5 = 5 and xUp = 0, the new code is
                    // 0, the loop ends, and the line becomes (0,5)-(5,5).
                    yUp = (((y2 - y1) * (winLeft - x1)) / (x2 - x1)) + y1;
                    xUp = winLeft;
                }

                // funcCode equals firstPointCode only when the first endpoint was chosen, because
                // firstPointCode is nonzero then. After a point is moved its recomputed code may
                // still have a bit set, such as a corner point clipped to the top edge that still
                // lies left of the window, so the loop repeats.
                if (funcCode == firstPointCode)
                {
                    x1 = xUp;
                    y1 = yUp;

                    // Re-initialise the code for the first point.
                    int x1y1Fn1 = 0;
                    if (y1 < winTop)
                    {
                        x1y1Fn1 = COHEN_SUTHERLAND_TOP;
                    }
                    else if (y1 > winBottom)
                    {
                        x1y1Fn1 = COHEN_SUTHERLAND_BOTTOM;
                    }
                    if (x1 < winLeft)
                    {
                        x1y1Fn1 = x1y1Fn1 | COHEN_SUTHERLAND_LEFT;
                    }
                    else if (x1 > winRight)
                    {
                        x1y1Fn1 = x1y1Fn1 | COHEN_SUTHERLAND_RIGHT;
                    }
                    firstPointCode = x1y1Fn1;
                }
                else
                {
                    x2 = xUp;
                    y2 = yUp;

                    // Re-initialise the code for the second point.
                    int x2y2Fn2 = 0;
                    if (y2 < winTop)
                    {
                        x2y2Fn2 = COHEN_SUTHERLAND_TOP;
                    }
                    else if (y2 > winBottom)
                    {
                        x2y2Fn2 = COHEN_SUTHERLAND_BOTTOM;
                    }
                    if (x2 < winLeft)
                    {
                        x2y2Fn2 = x2y2Fn2 | COHEN_SUTHERLAND_LEFT;
                    }
                    else if (x2 > winRight)
                    {
                        x2y2Fn2 = x2y2Fn2 | COHEN_SUTHERLAND_RIGHT;
                    }
                    secondPointCode = x2y2Fn2;
                }
                theClipCode = firstPointCode | secondPointCode;
                theBooleanCode = firstPointCode & secondPointCode;
            }

            // ok is true only when the loop ended with both codes at 0. On rejection it stays
            // false, but the endpoints are still overwritten with whatever partial clipping was
            // done before the rejection.
            if (theBooleanCode == 0)
            {
                ok = true;
            }

            Point startPt = new Point((int)x1, (int)y1);
            startPoint = startPt;
            Point endPt = new Point((int)x2, (int)y2);
            endPoint = endPt;

            return ok;
        }

        public static Size GetLargestRectangleWithMatchingProportions(Size envelope, Size sourceDimensions)
        {
            int envelopeWidth = envelope.Width;
            int envelopeHeight = envelope.Height;
            double sourceProportions = ((double)sourceDimensions.Width) / ((double)sourceDimensions.Height);
            // When the source ratio matches the envelope ratio exactly in double precision, the
            // envelope is returned unchanged. Otherwise a rectangle of the source ratio is fitted
            // inside it, and the int casts truncate both sides.
            if (sourceProportions != ((double)envelopeWidth) / ((double)envelopeHeight))
            {
                // Height is set to the smaller envelope side and width scaled from it; for wide
                // sources the height is also capped so the width fits. Example: envelope 640x480,
                // source 4:3 is kept as is; source 16:9 gives about 640x360.
                if (sourceProportions < 1f)
                {
                    // Portrait source: the height becomes the smaller envelope side. Example: a
                    // 640x480 envelope with a 3:4 source gives height 480 and width 360.
                    double minval = Math.Min(envelopeWidth, envelopeHeight);
                    envelopeHeight = (int)minval;
                    envelopeWidth = (int)(minval * sourceProportions);
                }
                else
                {
                    // Landscape or square source: the height is the smaller of the envelope height
                    // and the height that makes the width fill the envelope. Example: a 400x400
                    // envelope with a 2:1 source gives min(400, 200) = 200, so the result is
                    // 400x200.
                    double minval = Math.Min(envelopeHeight, envelopeWidth / sourceProportions);
                    envelopeHeight = (int)minval;
                    envelopeWidth = (int)(minval * sourceProportions);
                }
            }
            Size newSize = new Size(envelopeWidth, envelopeHeight);
            return newSize;
        }

    }   // class GeometryHelpers
}

namespace ClrMarshal
{
    /// <summary>
    /// Holds one uint array reference and offers ownership-transfer helpers. Disposing or resetting
    /// only drops the reference; the array itself is left as it is for any other holder of it.
    /// </summary>
    internal class ScopedArrayHandle : IDisposable
    {
        /// <summary>
        /// Null means nothing is held; GetHandle returns that null as is.
        /// </summary>
        private uint[] m_handle;

        public ScopedArrayHandle(uint[] _ptr)
        {
            m_handle = _ptr;
        }

        public ScopedArrayHandle()
        {
            m_handle = null;
        }

        /// Returns underlying array which is possibly null.
        public uint[] GetHandle()
        {
            return m_handle;
        }

        /// Stops tracking the current handle.
        private void Invalidate()
        {
            if (m_handle != null) m_handle = null;
        }

        /// Returns true if the handle can be safely dereferenced.
        private bool valid()
        {
            return (m_handle != null);
        }

        protected virtual void Dispose(bool disposing)
        {
            // Only the disposing path clears the reference; Dispose(false) does nothing.
            if (disposing) Invalidate();
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// No longer tracks m_handle and sets up new handle.
        public void reset(uint[] _new_ptr)
        {
            // Assigning the array already held is a no-op. Any other value, including null,
            // replaces the held array.
            uint[] _old_ptr = m_handle;
            if (_old_ptr != _new_ptr)
            {
                if (_old_ptr != null) m_handle = null;
                m_handle = _new_ptr;
            }
        }

        /// Stops tracking the handle without deletion.
        public uint[] release()
        {
            // Hands the array to the caller and leaves this holder empty, so the holder no longer
            // refers to it.
            uint[] _rptr = m_handle;
            m_handle = null;
            return _rptr;
        }

        public void reset()
        {
            reset(null);
        }

        /// <summary>
        /// Moves rather than copies: the source holder is emptied, so only the new holder refers to
        /// the array afterward.
        /// </summary>
        public ScopedArrayHandle(ScopedArrayHandle _right)
        {
            uint[] _p = _right.m_handle;
            _right.m_handle = null;
            m_handle = _p;
        }
    }
}

namespace Selmetra.Thermography.IRImage
{
    internal sealed partial class IRPaletteDef : IDisposable
    {
        /// <summary>
        /// Check if the number of entries in a palette is valid.
        /// </summary>
        /// <param name="cnt"> The number of palette entries.</param>
        /// <returns> TRUE if the number of entries in a palette is valid.</returns>
        public static bool IsValidPaletteEntriesCount(int cnt)
        {
            // Only the lower bound is checked: any count of 4 or more passes, including counts
            // above MAX_SUPPORTED_PALETTE_ENTRIES.
            return ((cnt >= MIN_POSSIBLE_PALETTE_ENTRIES) ? true : false);
        }

        /// <summary>
        /// Check if a scheme belongs to those considered 'standard'.
        /// </summary>
        /// <param name="schemeName"> The scheme code name.</param>
        /// <returns> TRUE if the given scheme is one of the 'standard' schemes.</returns>
        public static bool IsSupportedPaletteScheme(IR_PALETTE schemeName)
        {
            // Recognizes 13 schemes. The first switch in GetStdSaturationColor repeats this same
            // list, so the two lists must stay identical.
            switch (schemeName)
            {
                case IR_PALETTE.GRAYSCALE:
                case IR_PALETTE.GRAYSCALE_INVERTED:
                case IR_PALETTE.BLUE_RED:
                case IR_PALETTE.HIGH_CONTRAST:
                case IR_PALETTE.HOT_METAL:
                case IR_PALETTE.IRONBOW:
                case IR_PALETTE.AMBER:
                case IR_PALETTE.AMBER_INVERTED:
                case IR_PALETTE.CUSTOM:
                case IR_PALETTE.HIGH_CONTRAST_VT:
                case IR_PALETTE.RAINBOW_VT:
                case IR_PALETTE.IRONBOW_VT:
                case IR_PALETTE.HOT_METAL_VT:
                    return true;
                default:
                    return false;
            }
        }

        public IR_PALETTE GetScheme()
        {
            return _scheme;
        }

        public int GetNumEntries()
        {
            return _numEntries;
        }

        public uint GetSaturationLowColor()
        {
            // The low saturation color sits at index 0 and the high one at index _numEntries-1.
            // Both reads go through _colors, so its array must be populated and hold at least
            // _numEntries values.
            return _colors.GetHandle()[0];
        }

        public uint GetSaturationHighColor()
        {
            return _colors.GetHandle()[_numEntries - 1];
        }


        // As we add more ('standard') palettes the logic here and in the static helper functions
        // must be extended 
        public static uint GetStdSaturationColor(IR_PALETTE schemeName,
            bool minColor,
            bool argbFormat,
            ref int err)
        {
            // The first switch only filters out unknown schemes, setting err to 87 and returning
            // 0. The second switch then picks the low or high color according to minColor.
            switch (schemeName)
            {
                case IR_PALETTE.GRAYSCALE:
                case IR_PALETTE.GRAYSCALE_INVERTED:
                case IR_PALETTE.BLUE_RED:
                case IR_PALETTE.HIGH_CONTRAST:
                case IR_PALETTE.HOT_METAL:
                case IR_PALETTE.IRONBOW:
                case IR_PALETTE.AMBER:
                case IR_PALETTE.AMBER_INVERTED:
                case IR_PALETTE.CUSTOM:
                case IR_PALETTE.HIGH_CONTRAST_VT:
                case IR_PALETTE.RAINBOW_VT:
                case IR_PALETTE.IRONBOW_VT:
                case IR_PALETTE.HOT_METAL_VT:
                    // Continue execution...
                    break;
                default:
                    err = 87;       // invalid arguments
                    return 0;
            }

            uint RVal;
            switch (schemeName)
            {
                case IR_PALETTE.GRAYSCALE:
                    RVal = ((minColor) ? (0xFF0000u) : (0x0000FFu));      // Blue (0,0,1)
                    break;

                case IR_PALETTE.GRAYSCALE_INVERTED:
                    RVal = ((minColor) ? (0xFF0000u) : (0x0000FFu));      // Blue (0,0,1)
                    break;

                case IR_PALETTE.BLUE_RED:
                    RVal = ((minColor) ? (0x000000u) : (0xFFFFFFu));      // Black (0,0,0)
                    break;

                case IR_PALETTE.HIGH_CONTRAST:
                    RVal = ((minColor) ? (0x33405Cu) : (0x767F52u));
                    break;

                case IR_PALETTE.HOT_METAL:
                case IR_PALETTE.HOT_METAL_VT:
                case IR_PALETTE.AMBER_INVERTED:
                    RVal = ((minColor) ? (0x000000u) : (0xFFFFFFu));      // Black (0,0,0)
                    break;

                case IR_PALETTE.IRONBOW:
                case IR_PALETTE.HIGH_CONTRAST_VT:
                    RVal = ((minColor) ? (0x5096B4u) : (0x008100u));
                    break;

                case IR_PALETTE.AMBER:
                    RVal = ((minColor) ? (0xFF0000u) : (0x0000FFu));      // Blue (0,0,1)
                    break;

                case IR_PALETTE.CUSTOM:
                    RVal = ((minColor) ? (0xFF0000u) : (0x0000FFu));      // Blue (0,0,1)
                    break;

                case IR_PALETTE.RAINBOW_VT:
                    RVal = ((minColor) ? (0x33405Cu) : (0x767F52u));
                    break;

                case IR_PALETTE.IRONBOW_VT:
                    RVal = ((minColor) ? (0x33405Cu) : (0x767F52u));
                    break;

                // Unreachable: every scheme admitted by the first switch has a case above.
                default:
                {
                    err = 5023;     // palette range unavailable
                    return 0;
                }
            }

            // err is cleared only on this successful path.
            err = 0;
            if (argbFormat)
            {
                // Converts the stored value to ARGB by reversing its three low bytes and putting
                // 0xFF in the top byte. Example: 0x0000FF becomes 0xFFFF0000, and 0xFF0000 becomes
                // 0xFF0000FF.
                RVal = (((((RVal & 0xFF) | 0xFFFFFF00u) << 8) | ((RVal & 0xFF00) >> 8)) << 8) | ((RVal & 0xFF0000) >> 16);
            }
            return RVal;
        }

        /// <returns> A standard first non-saturation color value for the given scheme (since our API can now return
        /// a raw palette adequate for a given IR image)</returns>
        public static uint GetFirstNonSaturationColor(IR_PALETTE schemeName, int numEntries, ref int err)
        {
            // Returns 0 when GetOrCreateIRPaletteDefinition yields null, leaving err as that call
            // set it. Otherwise the colors are fetched into a temporary holder, index 1 (the entry
            // right after the low saturation color at index 0) is read, and the holder is disposed
            // in the finally block.
            ScopedArrayHandle firstNonSaturationColor = null;
            uint retCode = 0;
            IRPaletteDef spaletteDef = GetOrCreateIRPaletteDefinition(schemeName, numEntries, ref err);
            if (spaletteDef != null)
            {
                spaletteDef.GetColors(ref firstNonSaturationColor, true);  // if we really allocate storage for our palette then 
                                                                         // its first non-saturation value must have been populated
                try
                {
                    uint[] fnsc = firstNonSaturationColor.GetHandle();
                    if (fnsc != null)
                        retCode = fnsc[1];
                }
                finally
                {
                    firstNonSaturationColor.Dispose();
                }
            }
            return retCode;
        }


        /// <returns> A standard last non-saturation color value for the given scheme (since our API now return a raw
        /// palette adequate for a given IR image)</returns>
        public static uint GetLastNonSaturationColor(IR_PALETTE schemeName, int numEntries, ref int err)
        {
            // Mirrors GetFirstNonSaturationColor but reads index numEntries-2, the entry just
            // before the high saturation color. That index assumes the fetched array holds
            // numEntries values.
            ScopedArrayHandle lastNonSaturationColor = null;
            uint retCode = 0;
            IRPaletteDef spaletteDef = GetOrCreateIRPaletteDefinition(schemeName, numEntries, ref err);
            if (spaletteDef != null)
            {
                spaletteDef.GetColors(ref lastNonSaturationColor, true);
                    // If we really allocate storage for our palette then its last non-saturation
                    // color value must have been populated appropriately ...
                try
                {
                    uint[] LastNonSatCol = lastNonSaturationColor.GetHandle();
                    if (LastNonSatCol != null)
                        retCode = LastNonSatCol[numEntries - 2];
                }
                finally
                {
                    lastNonSaturationColor.Dispose();
                }
            }
            return retCode;
        }


        static IRPaletteDef()
        {
            // Creates the shared definition store once, with MAX_PALETTE_DEFINITIONS (40) slots
            // preallocated and grow constant 0. Add therefore fills preallocated slots and refuses
            // further entries once 40 are stored.
            _paletteStorage = new PaletteDefinitionList(MAX_PALETTE_DEFINITIONS, MAX_PALETTE_DEFINITIONS, 0);
        }

        public void Touch()
        {
        }

        [HandleProcessCorruptedStateExceptions]
        protected void Dispose(bool disposing)
        {
            // The empty try with the work in finally keeps the dispose of _colors from being cut
            // short by a thread abort. That dispose only clears the held array reference.
            if (disposing)
            {
                try
                { }
                finally
                { ((IDisposable)_colors).Dispose(); }
            }
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// MAX_PALETTE_DEFINITIONS below is this count times 5, which is 40.
        /// </summary>
        private const int NUM_KNOWN_PALETTES = 8;

        /// <summary>
        /// Number of palette definitions we can handle at a time ...
        /// </summary>
        private const int MAX_PALETTE_DEFINITIONS = NUM_KNOWN_PALETTES * 5;

        public const int MIN_POSSIBLE_PALETTE_ENTRIES = 4;
        public const int MIN_SUPPORTED_PALETTE_ENTRIES = 4;
        public const int MAX_SUPPORTED_PALETTE_ENTRIES = 1024;
        public const int STD_PALETTE_ENTRIES_COUNT     = 1024;

        /// <summary>
        /// Shared by every instance and created by the static constructor.
        /// </summary>
        private static PaletteDefinitionList _paletteStorage;

        private IR_PALETTE _scheme;
        private int _numEntries;
        /// <summary>
        /// readonly fixes the holder object for the instance's lifetime, but the array inside it
        /// can still be reset or released.
        /// </summary>
        private readonly ScopedArrayHandle _colors;
    }
}

namespace Selmetra.Thermography.LibSupport1
{
    /// <summary>
    /// Growable array of IRPaletteDef references with an optional upper bound. m_size of the
    /// m_capacity allocated slots are in use, and a positive m_maxCapacity caps both. Failures are
    /// reported as error codes rather than exceptions.
    /// </summary>
    internal class PaletteDefinitionList : IDisposable
    {
        public const int DEFAULT_GROW_CONSTANT = 10;

        protected int m_capacity;    // the actual capacity
        protected int m_maxCapacity; // the maximum capacity (set by the constructor to a given value which cannot be changed)
        protected int m_grow;        // the grow constant
        protected int m_size;        // the actual size of the container
        protected IRPaletteDef[] m_elements;    // the array storing the elements

        public PaletteDefinitionList(int initialCapacity, int maxCapacity, int growConstant)
        {
            // A negative initial capacity is treated as 0. If allocating the initial array fails,
            // the list starts empty with capacity 0 and allocates on the first Add.
            m_capacity = Math.Max(initialCapacity, 0);
            m_maxCapacity = maxCapacity;
            m_grow = growConstant;
            m_size = 0;
            m_elements = null;
            int capacity = m_capacity;
            if ((capacity > 0) && (SetCapacity(capacity) != 0))
            {
                m_capacity = 0;
            }
        }

        public int SetCapacity(int newCapacity)
        {
            // Only a capacity strictly above the current size is accepted, and, when a maximum is
            // set, it must not exceed that maximum. Shrinking to or below m_size, or going over
            // the cap, returns 87 without touching storage. Example: with a maximum of 40 and size
            // 0, SetCapacity(40) succeeds and SetCapacity(41) fails.
            if (newCapacity > m_size)
            {
                int maxCapacity = m_maxCapacity;
                if ((maxCapacity <= 0) || (newCapacity <= maxCapacity))
                {
                    IRPaletteDef[] newStorage = NewStorage(newCapacity);
                    if (newStorage == null)
                    {
                        return 8;       // not enough memory
                    }
                    ChangeStorage(newStorage, newCapacity);
                    return 0;
                }
            }
            return 87;      // invalid arguments
        }

        public void DeleteAll()
        {
            // Drops the array and resets capacity and size to 0; the stored definitions are not
            // disposed here.
            ChangeStorage(null, 0);
        }

        protected IRPaletteDef[] GetArrayElementsPtr()
        {
            return m_elements;
        }

        protected void ChangeStorage(IRPaletteDef[] ptrNewStorage, int newCapacity)
        {
            // Copies only the first m_size references into the new array, which must be at least
            // that long. Passing null or 0 clears everything instead.
            if ((ptrNewStorage != null) && (newCapacity != 0))
            {
                IRPaletteDef[] oldStorage = m_elements;
                if (oldStorage != null)
                {
                    for (int i = 0; i < m_size; i++)
                    {
                        ptrNewStorage[i] = oldStorage[i];
                    }
                }
                m_elements = ptrNewStorage;
                m_capacity = newCapacity;
            }
            else
            {
                m_elements = null;
                m_capacity = 0;
                m_size = 0;
            }
        }

        /// <summary>
        /// Turns an OutOfMemoryException into a null return, which SetCapacity reports as 8.
        /// </summary>
        protected static IRPaletteDef[] NewStorage(int numElements)
        {
            IRPaletteDef[] storage = null;
            try
            {
                storage = new IRPaletteDef[numElements];
            }
            catch (OutOfMemoryException)
            {
                storage = null;
            }
            return storage;
        }

        protected virtual void Dispose(bool disposing)
        {
            if (disposing) ChangeStorage(null, 0);
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        public int GetLength()
        {
            return m_size;
        }

        public bool IsAtMaximumCapacity()
        {
            return (m_size == m_maxCapacity ? true : false);
        }

        public int Add(IRPaletteDef obj_ptr, ref int err)
        {
            int size = m_size;
            int idx;
            // Fast path: a free preallocated slot takes the object at index m_size.
            if (m_capacity - size > 0)
            {
                idx = size;
                m_elements[idx] = obj_ptr;
                m_size = m_size + 1;
                err = 0;
                return idx;
            }
            // With no free slot, a positive maximum that is already reached returns -1 with err 8.
            // Otherwise capacity grows by m_grow, or by 10 when m_grow is 0 or negative, and any
            // SetCapacity error is passed back through err. Example: capacity 10, size 10, grow 0
            // and no maximum grows to 20 and stores the object at index 10.
            int maxCapacity = m_maxCapacity;
            if ((maxCapacity > 0) && (size == maxCapacity))
            {
                err = 8;        // not enough memory
                return -1;
            }
            int grow = (m_grow > 0) ? m_grow : DEFAULT_GROW_CONSTANT;
            int result = SetCapacity(size + grow);
            err = result;
            if (result != 0)
            {
                return -1;
            }
            m_elements[m_size] = obj_ptr;
            idx = m_size;
            m_size = idx + 1;
            err = 0;
            return idx;
        }

        public IRPaletteDef GetAt(int idx, ref int err)
        {
            // Valid indexes are 0 to m_size-1; anything else returns null with err 87. A null
            // result with err 0 therefore means a null reference was stored at that index.
            if ((idx < 0) || (idx >= m_size))
            {
                err = 87;       // invalid arguments
                return null;
            }
            err = 0;
            return m_elements[idx];
        }

        protected IRPaletteDef GetRawObjectPtr(int idx, bool releaseOwnership)
        {
            // Unlike GetAt, this indexes the array directly without checking idx against m_size.
            return m_elements[idx];
        }
    }

    /// <summary>
    /// Abstract byte-order codec whose paired members write or read one value at a byte offset in a
    /// raw buffer. The static constructor creates one shared instance of each of the two concrete
    /// serializers and exposes them through static fields.
    /// </summary>
    internal abstract class DataSerializer : IDisposable
    {
        public static DataSerializer bigEndianDataSerializer;
        public static DataSerializer littleEndianDataSerializer;

        public abstract bool IsLittleEndianSerializer();
        public abstract unsafe void ByteArrayToBuffer(void* dstBuffer, uint dstStartingPosition, void* srcByteArray, uint numElements);
        public abstract unsafe void ByteArrayFromBuffer(void* dstByteArray, void* srcBuffer, uint srcStartingPosition, uint numElements);

        public abstract unsafe void U16ToBuffer(byte* buffer, int offs, ushort U16_value);
        public abstract unsafe ushort U16FromBuffer(byte* buffer, int offs);
        public abstract unsafe void S16ToBuffer(byte* buffer, int offs, short S16_value);
        public abstract unsafe short S16FromBuffer(byte* buffer, int offs);

        public abstract unsafe void S32ToBuffer(byte* buffer, int offs, int int_value);
        public abstract unsafe int S32FromBuffer(byte* buffer, int offs);
        public abstract unsafe void U32ToBuffer(byte* buffer, int offs, uint U32_value);
        public abstract unsafe uint U32FromBuffer(byte* buffer, int offs);
        public abstract unsafe void S64ToBuffer(byte* buffer, int offs, long int64_value);
        public abstract unsafe long S64FromBuffer(byte* buffer, int offs);
        public abstract unsafe void U64ToBuffer(byte* buffer, int offs, ulong uint64_value);
        public abstract unsafe ulong U64FromBuffer(byte* buffer, int offs);

        public abstract unsafe void FloatToBuffer(byte* buffer, int offs, float float_value);
        public abstract unsafe float FloatFromBuffer(byte* buffer, int offs);

        public abstract unsafe void GuidToBuffer(byte* buffer, int offs, Guid guid);
        public abstract unsafe Guid GuidFromBuffer(byte* buffer, int offs);

        static DataSerializer()
        {
            bigEndianDataSerializer = new BigEndianDataSerializer();
            littleEndianDataSerializer = new LittleEndianDataSerializer();
        }

        protected DataSerializer()
        {
        }

        public static bool IsLittleEndianPlatform()
        {
            // Reports little-endian unconditionally, without inspecting the running machine.
            return true;
        }

        public static unsafe void ChangeEndianess(void* buffer, uint numElements, uint elementSize)
        {
            // Reverses the bytes of each element in place; the buffer must hold numElements *
            // elementSize bytes.
            if (elementSize == 1)
                return;     // avoid useless work...

            // 16-bit buffers with at least 16 elements go to SIMDHelpers.PackedShorts_SwapBytes.
            // Shorter 16-bit buffers and 4- and 8-byte elements use the loop below, and any other
            // element size is returned untouched.
            if ((elementSize == 2) && (numElements >= 16))
            {
                SIMDHelpers.PackedShorts_SwapBytes(buffer, (int)numElements);
                return;
            }
            else if ((elementSize != 2) && (elementSize != 4) && (elementSize != 8))
                return;

            // Byte b is swapped with byte elementSize-1-b for the first half of each element.
            // Example for the 4 bytes 01 02 03 04: b=0 swaps positions 0 and 3, b=1 swaps 1 and 2,
            // giving 04 03 02 01.
            uint halfElementSize = elementSize >> 1;
            uint lastByteIndex = (elementSize - 1);

            byte* srcLoc = (byte*)buffer;
            for (uint n = 0; n < numElements; n++)
            {
                for (uint b = 0; b < halfElementSize; b++)
                {
                    uint bOpp = ((lastByteIndex) - b);
                    byte bTmp = *(srcLoc + bOpp);
                    *(srcLoc + bOpp) = *(srcLoc + b);
                    *(srcLoc + b) = bTmp;
                }
                srcLoc += elementSize;
            }
        }

        protected virtual void Dispose(bool disposing)
        {
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }
    }

    //-----------------------------------------------------------------------------

    internal partial class SIMDHelpers
    {
        /// <summary>
        /// The private constructor leaves the class usable only through its static members.
        /// </summary>
        private SIMDHelpers()
        {
        }

        /// <summary>
        /// The field ends up holding whatever SIMDFunctionsInitialize returns, replacing the
        /// SIMDFunctions created on the line before. Because ChangeEndianess calls a static member
        /// of this class, this constructor runs before that first call.
        /// </summary>
        static SIMDHelpers()
        {
            simdFunctions = new SIMDFunctions();
            simdFunctions = SIMDFunctionsInitialize();
        }
    }
    //-----------------------------------------------------------------------------
}
