/*
 * Collects the pixels of one image segment and tracks their bounding extents as points are added.
 * A segment starts from one pixel or empty, then grows through AddPoint or by merging another
 * segment with AddSegment. BoundingBox and Center are derived each time from the tracked minimum
 * and maximum coordinates.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Drawing;

namespace Selmetra.Thermography.Utils
{
    public class SegmentInfo
    {
        /// <summary>
        /// x1 and y1 hold the smallest coordinates seen, x2 and y2 the largest, all inclusive pixel
        /// positions.
        /// </summary>
        private int x1; //bounding box
        private int x2;
        private int y1;
        private int y2;

        private List<Point> points; //list of all the pixels associated with this segment.

        public SegmentInfo(int x, int y)
        {
            x1 = x;
            x2 = x;
            y1 = y;
            y2 = y;
            points = new List<Point>();
            points.Add(new Point(x, y));
        }

        public SegmentInfo()
        {
            // Extreme starting values let the first AddPoint set both minimum and maximum to that
            // pixel.
            x1 = int.MaxValue;
            x2 = -int.MaxValue;
            y1 = int.MaxValue;
            y2 = -int.MaxValue;
            points = new List<Point>();
        }

        public Rectangle BoundingBox
        {
            // Width is max minus min, so pixels spanning x 3 to 7 give width 4, and a one-pixel
            // segment has width and height 0.
            get { return new Rectangle(x1, y1, (x2 - x1), (y2 - y1)); }
        }

        public List<Point> Points
        {
            get { return points; }
        }

        public Point Center
        {
            // Integer halving: x 3 to 7 gives Left 3 plus 4 / 2, so the centre X is 5.
            get { return new Point(BoundingBox.Left + (BoundingBox.Width / 2), BoundingBox.Top + (BoundingBox.Height / 2)); }
        }

        public override string ToString()
        {
            return points.Count + " points in " + BoundingBox;
        }

        // function to add a new point to the segment
        public void AddPoint(int x, int y)
        {
            x1 = Math.Min(x, x1);
            x2 = Math.Max(x, x2);
            y1 = Math.Min(y, y1);
            y2 = Math.Max(y, y2);

            points.Add(new Point(x, y));
        }

        public void AddPoint(Point p)
        {
            AddPoint(p.X, p.Y);
        }

        public void AddSegment(SegmentInfo segment)
        {
            // Points are added one by one, widening the box as needed; duplicates are kept.
            foreach (Point p in segment.Points)
            {
                AddPoint(p);
            }
        }
    }
}
