using System;
using System.Drawing;

namespace Selmetra.Thermography.IRAccess.Utilities
{
    /// <summary>
    /// Provides variety of rectangle-geometry oriented helper methods.
    /// </summary>
    public class GeometryHelpers
    {
        /// <summary>
        /// Cohen-Sutherland clipping algorithm "TOP" bit code.
        /// </summary>
        public const int COHEN_SUTHERLAND_TOP = 0b0000_0001;

        /// <summary>
        /// Cohen-Sutherland clipping algorithm "BOTTOM" bit code.
        /// </summary>
        public const int COHEN_SUTHERLAND_BOTTOM = 0b0000_0010;

        /// <summary>
        /// Cohen-Sutherland clipping algorithm "LEFT" bit code.
        /// </summary>
        public const int COHEN_SUTHERLAND_LEFT = 0b0000_1000;

        /// <summary>
        /// Cohen-Sutherland clipping algorithm "RIGHT" bit code.
        /// </summary>
        public const int COHEN_SUTHERLAND_RIGHT = 0b0000_0100;

        /// <summary>
        /// Private constructor disallows public construction
        /// for class that provides static methods only.
        /// </summary>
        private GeometryHelpers()
        {
        }

        /// <summary>
        /// Helps make a normalized rectangle out of the left-to-right and top-to-bottom range inputs
        /// where a top-left corner is defined by min-left-index, min-top-index and 
        /// a bottom-right corner is defined by max-right-index, max-bottom-index.
        /// </summary>
        /// <param name="left">Left-most leading boundary for the desired rectangle.</param>
        /// <param name="top">Top-most leading boundary for the desired rectangle.</param>
        /// <param name="right">Right-most trailing boundary for the desired rectangle.</param>
        /// <param name="bottom">Bottom-most trailing boundary for the desired rectangle.</param>
        /// <returns>Constructed rectangle with properly normalized rectangle construction semantics.</returns>
        public static Rectangle IniRectangleFromLTRB(int left, int top, int right, int bottom)
        {
            // Min and max order the corners, so rectangles given in either direction give a
            // non-negative width and height.
            int l = Math.Min(left, right);
            int r = Math.Max(left, right);
            int t = Math.Min(top, bottom);
            int b = Math.Max(top, bottom);

            return new Rectangle(l, t, r - l, b - t);
        }

        /// <summary>
        /// Helps make a normalized rectangle out of the given rectangle
        /// where a left/top-corner is defined by min-left-index, min-top-index and 
        /// a right/bottom-corner is defined by max-right-index, max-bottom-index.
        /// </summary>
        /// <param name="rect">Left-most leading boundary for the desired rectangle.</param>
        /// <returns>Constructed rectangle with properly normalized rectangle construction semantics.</returns>
        public static Rectangle NormalizeRect(Rectangle rect)
        {
            return IniRectangleFromLTRB(rect.Left, rect.Top, rect.Right, rect.Bottom);
        }

        /// <summary>
        /// Helps make a normalized rectangle with guaranteed non-zero-area field out of the given rectangle
        /// where a left/top-corner is defined by min-left-index, min-top-index and a right/bottom-corner 
        /// is defined by max-right-index, max-bottom-index but with zero-area whole or partial fields promoted to 1-pixel fields.
        /// </summary>
        /// <param name="rect">Left-most leading boundary for the desired rectangle.</param>
        /// <returns>Constructed rectangle with properly normalized rectangle construction semantics
        /// with as needed up-scaled zero-area fields for whole and partial fields when applicable.</returns>
        public static Rectangle MakeSureRectHasNonNullArea(Rectangle rect)
        {
            // Widths and heights of zero are raised to one pixel; the rectangle is normalized
            // first so the check sees non-negative sizes.
            Rectangle normalizedRect = NormalizeRect(rect);

            if ((0 == normalizedRect.Width) || (0 == normalizedRect.Height))
            {
                normalizedRect = IniRectangleFromLTRB(normalizedRect.Left,
                                      normalizedRect.Top,
                                      normalizedRect.Left + (int)Math.Max(1, normalizedRect.Width),
                                      normalizedRect.Top + (int)Math.Max(1, normalizedRect.Height));
            }
            
            return normalizedRect;
        }

        /// <summary>
        /// Provides intersection check between given rectangles.
        /// </summary>
        /// <param name="r1">First rectangle to test. value is considered known to be normalized</param>
        /// <param name="r2">Second rectangle to test. Value is considered known to be normalized</param>
        /// <returns>True when rectangles have non-zero area intersection.</returns>
        private static bool Rect1_IntersectsWith_Rect2(Rectangle r1, Rectangle r2)
        {
            // Rectangle.IntersectsWith needs a shared area, so rectangles that only touch on an
            // edge do not count.
            if (r1.IntersectsWith(r2))
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Provides intersection rectangle between given rectangles.
        /// </summary>
        /// <param name="r1">First rectangle to test. value is considered known to be normalized</param>
        /// <param name="r2">Second rectangle to test. Value is considered known to be normalized</param>
        /// <returns>When rectangles have non-zero area intersection than return the intersection rectangle, otherwise the null rectangle.</returns>
        public static Rectangle GeRectanglesIntersection(Rectangle r1, Rectangle r2)
        {
            // Returns an empty Rectangle at (0,0) when there is no overlap, so callers cannot tell
            // that from a real empty rectangle at the origin.
            Rectangle result_of_intersection = new Rectangle();

            if (r1.IntersectsWith(r2))
            {
                result_of_intersection = Rectangle.Intersect(r1, r2);

                return result_of_intersection;
            }

            return result_of_intersection;
        }

        /// <summary>
        /// Take the given point and follow the 4-different if-then cases to
        /// define an conceputal infinite-bounds-patitioning cells-by-delimiters
        /// stricted to the given bounding rectangle where the return value is
        /// the given point or one of limiting corners of the bounding rectangle.
        /// </summary>
        /// <param name="pt">Point to be adjusted if needed.</param>
        /// <param name="containingRect">Rectangle used for adjustment search</param>
        /// <returns>Adjusted point per rule-set above.</returns>
        public static Point MakeSurePointIsWithinRect(Point pt, Rectangle containingRect)
        {
            // Clamps each axis on its own; Right and Bottom are exclusive, so the largest allowed
            // coordinate is Right - 1 or Bottom - 1.
            Point adjustedPoint = pt;

            if (pt.X < containingRect.Left)
            {
                adjustedPoint.X = containingRect.Left;
            }
            else if (pt.X >= containingRect.Right)
            {
                adjustedPoint.X = containingRect.Right - 1;
            }

            if (pt.Y < containingRect.Top)
            {
                adjustedPoint.Y = containingRect.Top;
            }
            else if (pt.Y >= containingRect.Bottom)
            {
                adjustedPoint.Y = containingRect.Bottom - 1;
            }

            return adjustedPoint;
        }

        /// <summary>
        /// Take the given rectangle and with 
        /// If given rectangle contains given containing rectangle then return containing rectangle,
        /// otherwise, if given rectangle is contained by given containing rectangle then just return given rectangle,
        /// otherwise calculate rectangle intersection when defined and return that which may be "empty", otherwise
        /// we need to chop off all non-overlapping region of the containing rectangle within bounding rectangle area
        /// for the given rectangle and return this cropped rectangle.
        /// </summary>
        /// <param name="rc">Rectangle to be crimped down to confined bounding rectangle.</param>
        /// <param name="containingRect">Rectangle used to define confinement reference.</param>
        /// <returns>Confined rectangle per rule-set above except when given rectangle is not overlapping
        /// containing rectangle and completely outside of containing rectangle bounds in which case
        /// a ONE-PIXEL-or-greater-area rectangle will be found/returned contained by containing rectangle
        /// with closest boundary-to-boundary comparative distance--useful for promoting attempted 
        /// "complete region confinement error" viewer/editor tools to maintain most local area
        /// processing at or around the existing "closest pixel block available" dimensions.
        /// </returns>
        public static Rectangle MakeSureRectIsWithinRect(Rectangle rc, Rectangle containingRect)
        {
            // Rectangle already contained by the containing rectangle
            // is returned unchanged
            if (true == containingRect.Contains(rc))
            {
                return rc;
            }

            // Given rectangle containing containing rectangle is forced down to equal to 
            // the intersection between the given rectangle and containing rectangle
            if (true == rc.Contains(containingRect))
            {
                return containingRect;
            }

            // Attempt intersection usage before running generalized confinement that 
            // puts a ONE-PIXEL-or-greater-area rectangle within containing rectangle 
            // if an actual intersection between given and containing rectangles doesn't exist
            if (true == containingRect.IntersectsWith(rc))
            {
                Rectangle intersection = containingRect;

                intersection.Intersect(rc);
                return intersection;
            }

            // The containing rectangle is normalized so its Left/Right and Top/Bottom comparisons
            // hold even if it was given with negative sizes.
            Rectangle normContainingRect = NormalizeRect(containingRect);

            Point topLeft = new Point(rc.Left, rc.Top);
            Point bottomRight = new Point(rc.Right, rc.Bottom);

            if (rc.Left < normContainingRect.Left)
            {
                topLeft.X = normContainingRect.Left;
            }
            else if (rc.Left >= normContainingRect.Right)
            {
                // Create pixel-wide left edge within containing rect
                topLeft.X = normContainingRect.Right - 1;
            }

            if (rc.Top < normContainingRect.Top)
            {
                topLeft.Y = normContainingRect.Top;
            }
            else if (rc.Top >= normContainingRect.Bottom)
            {
                // Create pixel-tall top edge within containing rect
                topLeft.Y = normContainingRect.Bottom - 1;
            }

            // A rectangle ending before the container's left edge is squeezed to a one-pixel
            // column at its clamped left edge.
            if (rc.Right <= normContainingRect.Left)
            {
                // Create pixel-wide rect
                bottomRight.X = topLeft.X + 1;
            }
            else if (rc.Right > normContainingRect.Right)
            {
                bottomRight.X = normContainingRect.Right;
            }

            // A rectangle ending above the container's top edge becomes a one-pixel row in the
            // same way.
            if (rc.Bottom <= normContainingRect.Top)
            {
                // Create pixel-tall bottom edge
                bottomRight.Y = topLeft.Y + 1;
            }
            else if (rc.Bottom > normContainingRect.Bottom)
            {
                bottomRight.Y = normContainingRect.Bottom;
            }

            return IniRectangleFromLTRB(topLeft.X, topLeft.Y, bottomRight.X, bottomRight.Y);
        }

        /// <summary>
        /// Given a parent boundary area and a required area width and height
        /// return an area positioned centered within the given boundary
        /// that fits within the given boundary and will return a non-zero-area
        /// rectangle when the first four arguments are all non-zero and the
        /// boundary is defined so that width + left > left and height + top > top.
        /// </summary>
        /// <param name="areaBoundary">Given boundary rectangle for return-area containment.</param>
        /// <param name="requiredAreaWidth">Required width of the area to be returned, also used in centering calculation.</param>
        /// <param name="requiredAreaHeight">Required height of the area to be returned, also used in centering calculation.</param>
        /// <returns>Area within given boundary rectangle having required width and height
        /// with deficiency between the given boundary and required area centered on
        /// the returned area evenly distributed to the left and the right sides
        /// of the return value and the same evenly distributed deficiency for the
        /// top and bottom of the required area to be returned as a rectangle
        /// within and conatined within the given boundary area.</returns>
        public static Rectangle GetCenteredArea(Rectangle areaBoundary, int requiredAreaWidth, int requiredAreaHeight)
        {
            // Any empty boundary, non-positive size, or size larger than the boundary gives an
            // empty Rectangle instead of a centered one.
            bool inputIsInvalid = ((0 >= areaBoundary.Width) || (0 >= areaBoundary.Height) ||
                                   (0 >= requiredAreaWidth) || (0 >= requiredAreaHeight) ||
                                   (requiredAreaWidth > areaBoundary.Width) || (requiredAreaHeight > areaBoundary.Height));

            if (inputIsInvalid == true)
            {
                return new Rectangle(); 
            }

            int deficit = areaBoundary.Width - requiredAreaWidth;
            int verticalDeficit = areaBoundary.Height - requiredAreaHeight;
            // Odd leftovers round down, so the extra pixel goes right and bottom; width 10 in 15
            // gives a left margin of 2 and a right margin of 3.
            int quietZone = deficit / 2;
            int verticalQuietZone = verticalDeficit / 2;

            int xLocation = areaBoundary.Left + quietZone;
            int yLocation = areaBoundary.Top + verticalQuietZone;

            return new Rectangle(xLocation,
                                 yLocation,
                                 requiredAreaWidth,
                                 requiredAreaHeight);
        }


        /// <summary>
        /// Checks y members of points are the same.
        /// Defines the concept of a "flat line" where
        /// flat lines are conidered to be horizontal.
        /// </summary>
        /// <param name="startPoint">Line segment starting point.</param>
        /// <param name="endPoint">Line segment ending point.</param>
        /// <returns>True when the y-members of the given points are the same.</returns>
        private static bool IsLineSegmentHorizontal(Point startPoint, Point endPoint)
        {
            if (startPoint.Y != endPoint.Y)
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Checks x members of points are the same.
        /// Defines the concept of a "flat line" where
        /// flat lines are conidered to be vertical.
        /// </summary>
        /// <param name="startPoint">Line segment starting point.</param>
        /// <param name="endPoint">Line segment ending point.</param>
        /// <returns>True when the x-members of the given points are the same.</returns>
        private static bool IsLineSegmentVertical(Point startPoint, Point endPoint)
        {
            if (startPoint.X != endPoint.X)
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Aspect ratios are compared as doubles; a source height of zero gives an infinite or NaN
        /// ratio.
        /// </summary>
        private static Size GetLargestRectangleWithMatchingProportions(Size envelope, Size sourceDimensions)
        {
            int width = envelope.Width;
            int height = envelope.Height;

            int sourceWidth = sourceDimensions.Width;
            int sourceHeight = sourceDimensions.Height;

            double sourceRatio = (double)sourceWidth / (double)sourceHeight;
            double envelopeRatio = (double)width / (double)height;

            if (sourceRatio != envelopeRatio)
            {
                if (sourceRatio < 1.0)
                {
                    // Both branches take the shorter envelope side as the new height and scale
                    // width by the source ratio, e.g. envelope 200x100 and source 4:3 give
                    // 133x100.
                    var limited_height = Math.Min(width, height);
                    height = (int)limited_height;
                    width = (int)(limited_height * sourceRatio);
                }
                else
                {
                    var limited_width = Math.Min(width, height);
                    height = (int)limited_width;
                    width = (int)(limited_width * sourceRatio);
                }
            }

            return new Size(width, height);
        }

        /// <summary>
        /// Calculates Cohen-Sutherland line code category for the final clipped line mask value.
        /// Codes the input points with bits for left, right, top, bottom.
        /// </summary>
        /// <param name="x">Rectangle line-drawing and clipping horizontal X-value in floating-point coordinates.</param>
        /// <param name="y">Rectangle line-drawing and clipping vertical Y-value in floating-point coordinates.</param>
        /// <returns>Line-clippging mask form defined by Cohen-Sutherland code bit flags.</returns>
        private int CalcCohenSutherlandCode(float x, float y, float left, float top, float right, float bottom)
        {
            // Edges count as inside, so only points strictly outside set a bit; a point can carry
            // one vertical and one horizontal bit.
            int code = 0;

            // y is above the clip window
            if (y < top)
            {
                code |= COHEN_SUTHERLAND_TOP;
                // y is below the clip window
            }
            else if (y > bottom)
            {
                code |= COHEN_SUTHERLAND_BOTTOM;
            }
            // x is to the left of the clip window
            if (x < left)
            {
                code |= COHEN_SUTHERLAND_LEFT;
                // x is to the right of the clip window
            }
            else if (x > right)
            {
                code |= COHEN_SUTHERLAND_RIGHT;
            }

            return code;
        }

        /// <summary>
        /// Clips the line segment to be within bounds of rect.
        /// Clips line segment so that defined end points are clipped to boundary lines of the rect.
        /// Applies Cohen-Sutherland algorithm to clip to clip lines veritical and horizontal
        /// to rectangle boundaries.
        /// This algorithm is more than adequate for our rectangle sub-region for the many
        /// bounding boxes we wish to draw.
        /// Reference: https://en.wikipedia.org/wiki/Cohen%E2%80%93Sutherland_algorithm
        /// </summary>
        /// <param name="startPoint">Line segment start point, clipped to qualified range
        /// and usable for cascaded clipping region calculation on line drawing complete successful return.</param>
        /// <param name="endPoint">Line segment start point, clipped to qualified range
        /// and usable for cascaded clipping region calculation on line drawing complete successful return.</param>
        /// <param name="rect">Clipping rectangle to be applied when clipping the provided line segment.</param>
        /// <returns>When line segment definition and rectangle clipping are successful, return true so that
        /// cascaded rectangle calculation can finish line segment draw with clipped start and end points.
        /// When line segment definition and rectangle clipping mechanics fail, return false and
        /// callers should abort line segment draw operation.</returns>
        private bool ClipLine(ref Point startPoint, ref Point endPoint, Rectangle rect)
        {
            // Line segment is considered not visible until it has been accepted.
            bool intersectionMeaningful = false;

            // Flag raised when the clipping loop has reached its conclusion.
            bool lineSegmentIsCompletelyClipped = false;

            float newX, newY;

            // Define local working vars in floating point coordinates.
            float x1 = startPoint.X;
            float y1 = startPoint.Y;
            float x2 = endPoint.X;
            float y2 = endPoint.Y;

            // Define local working vars in floating point clipping boundary coordinates.
            float clipL = rect.Left;
            float clipR = rect.Right;
            float clipT = rect.Top;
            float clipB = rect.Bottom;

            int code = 0;

            int code1 = CalcCohenSutherlandCode(x1, y1, clipL, clipT, clipR, clipB);
            int code2 = CalcCohenSutherlandCode(x2, y2, clipL, clipT, clipR, clipB);

            do
            {
                // Both ends inside gives trivial acceptance; a shared outside bit means both ends
                // lie past the same edge, so the segment is rejected.
                if ((0 == code1) && (0 == code2))
                {
                    intersectionMeaningful = lineSegmentIsCompletelyClipped = true;
                    break;
                }
                else if ((code1 & code2) != 0)
                {
                    lineSegmentIsCompletelyClipped = true;
                    break;
                }

                // Each pass moves one outside end onto the boundary it crosses; the top and bottom
                // edges are tried first, then right, then left.
                code = code1 != 0 ? code1 : code2;

                if (0 != (code & COHEN_SUTHERLAND_TOP))
                {
                    // No divide by zero here: the TOP bit means this end is above and the other
                    // end is not, so y2 - y1 is non-zero.
                    newX = x1 + (x2 - x1) * (clipT - y1) / (y2 - y1);
                    newY = clipT;
                }
                else if (0 != (code & COHEN_SUTHERLAND_BOTTOM))
                {
                    newX = x1 + (x2 - x1) * (clipB - y1) / (y2 - y1);
                    newY = clipB;
                }
                else if (0 != (code & COHEN_SUTHERLAND_RIGHT))
                {
                    newY = y1 + (y2 - y1) * (clipR - x1) / (x2 - x1);
                    newX = clipR;
                }
                else
                {
                    newY = y1 + (y2 - y1) * (clipL - x1) / (x2 - x1);
                    newX = clipL;
                }

                if (code == code1)
                {
                    x1 = newX;
                    y1 = newY;
                    code1 = CalcCohenSutherlandCode(x1, y1, clipL, clipT, clipR, clipB);
                }
                else
                {
                    x2 = newX;
                    y2 = newY;
                    code2 = CalcCohenSutherlandCode(x2, y2, clipL, clipT, clipR, clipB);
                }
            }
            while (false == lineSegmentIsCompletelyClipped);

            // Put back results and clipped range values truncated to integer as final.
            startPoint = new Point((int) x1, (int) y1);
            endPoint = new Point((int) x2, (int) y2);

            return intersectionMeaningful;
        }

        /// <summary>
        /// Make it easy to define float rectangle using the L-T-R-B convention for positional bounds.
        /// </summary>
        /// <param name="l">Left-most boundary of resulting rectangle.</param>
        /// <param name="t">Top-most boundary of resluting rectangle.</param>
        /// <param name="r">Right-most boundary of resulting rectangle.</param>
        /// <param name="b">Bottom-most boundary of resulting rectangle.</param>
        /// <returns>Rectangle with width boundary made by r - l and height bounds of b - t.</returns>
        public static RectangleF RECTF_INIT_LTRB(float l, float t, float r, float b)
        {
            /// <remarks>
            /// See: https://learn.microsoft.com/en-us/dotnet/api/system.drawing.rectangle?view=net-9.0#definition
            /// 
            /// The Rectangle constructor uses the Width or Height dimensions to create (Right - Left) or (Bottom - Top) offsets.
            /// </remarks>

            return new RectangleF(l, t, r - l, b - t);
        }

        /// <summary>
        /// Make it easy to define integer rectangle using the L-T-R-B convention for positional bounds
        /// </summary>
        /// <param name="l">Left-most boundary of resulting rectangle.</param>
        /// <param name="t">Top-most boundary of resluting rectangle.</param>
        /// <param name="r">Right-most boundary of resulting rectangle.</param>
        /// <param name="b">Bottom-most boundary of resulting rectangle.</param>
        /// <returns>Rectangle with width boundary made by r - l and height bounds of b - t.</returns>
        public static Rectangle RECT_INIT_LTRB(int l, int t, int r, int b)
        {
            /// <remarks>
            /// See: https://learn.microsoft.com/en-us/dotnet/api/system.drawing.rectangle?view=net-9.0#definition
            /// 
            /// The Rectangle constructor uses the Width or Height dimensions to create (Right - Left) or (Bottom - Top) offsets.
            /// </remarks>

            return new Rectangle(l, t, r - l, b - t);
        }

        /// <summary>
        /// Make it easy to define integer rectangle using the L-T-R-B convention for positional bounds
        /// after converting from given floating-point types. This is helpful for our internal
        /// plotting machinery in spots where the widths or heights are not integral quantities.
        /// </summary>
        /// <param name="l">Left-most boundary of resulting rectangle, clipped to next smaller integer value.</param>
        /// <param name="t">Top-most boundary of resluting rectangle, clipped to next smaller integer value.</param>
        /// <param name="r">Right-most boundary of resulting rectangle, clipped to next smaller integer value.</param>
        /// <param name="b">Bottom-most boundary of resulting rectangle, clipped to next smaller integer value.</param>
        /// <returns>Rectangle with width boundary made by r - l and height bounds of b - t.</returns>
        public static Rectangle RECT_INIT_LTRB(float l, float t, float r, float b)
        {
            /// <remarks>
            /// See: https://learn.microsoft.com/en-us/dotnet/api/system.drawing.rectangle?view=net-9.0#definition
            /// 
            /// The Rectangle constructor uses the Width or Height dimensions to create (Right - Left) or (Bottom - Top) offsets.
            /// </remarks>

            return new Rectangle((int)l, (int)t, (int)(r - l), (int)(b - t));
        }

        /// <summary>
        /// Make it easy to define integer rectangle using the width and height convention for positional bounds
        /// </summary>
        /// <param name="l">Left-most boundary of resulting rectangle.</param>
        /// <param name="t">Top-most boundary of resluting rectangle.</param>
        /// <param name="w">Right-most boundary of resulting rectangle.</param>
        /// <param name="h">Bottom-most boundary of resulting rectangle.</param>
        /// <returns>Width and height boundaries as explicitly provided for resulting rectangle.</returns>
        public static Rectangle RECT_INIT_WIDTH_HEIGHT(int l, int t, int w, int h)
        {
            return new Rectangle(l, t, w, h);
        }

        /// <summary>
        /// Make it easy to define integer rectangle using the width and height convention for positional bounds
        /// after converting from given floating poiht types. This is helpful for our internal
        /// plotting machinery in spots where the widths or heights are not integral quantities.
        /// </summary>
        /// <param name="l">Left-most boundary of resulting rectangle, clipped to next smaller integer value.</param>
        /// <param name="t">Top-most boundary of resluting rectangle, clipped to next smaller integer value.</param>
        /// <param name="w">Right-most boundary of resulting rectangle, clipped to next smaller integer value.</param>
        /// <param name="h">Bottom-most boundary of resulting rectangle, clipped to next smaller integer value.</param>
        /// <returns>Width and height boundaries as explicitly provided for resulting rectangle.</returns>
        public static Rectangle RECT_INIT_WIDTH_HEIGHT(float l, float t, float w, float h)
        {
            return new Rectangle((int)l, (int)t, (int)w, (int)h);
        }

        /// <summary>
        /// Make sure the rectangle has valid left & top coordinates.
        /// </summary>
        /// <param name="r">Rectangle to be normalized.</param>
        /// <returns>Rectangle normalized so that high x/y-coordinate values are right/bottom respectively.</returns>
        public static Rectangle MakeCanonical(Rectangle r)
        {
            // Rebuilds the rectangle from its sorted edges, so a negative width or height becomes
            // positive with the same corners.
            return RECT_INIT_LTRB(
                Math.Min(r.Left, r.Right),
                Math.Min(r.Top, r.Bottom),
                Math.Max(r.Left, r.Right),
                Math.Max(r.Top, r.Bottom));
        }
    }
}
