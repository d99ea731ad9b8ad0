using System;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Runtime.InteropServices;
using Selmetra.Thermography.IRAccess;

namespace Selmetra.Thermography.IRAccess1
{
    // The marker drawing helpers the overlay code calls, whose bodies did not come with the port.
    // Sensor coordinates are scaled into rectParent as DrawPolygonMarker does; outlines are a
    // black pen under the marker colour pen; labels are drawn unrotated in a box placed by
    // GetLocationOfTextBox.
    internal abstract partial class IRMovieObjectISI
    {
        protected void DrawPolygonLine(Graphics g, float rotationAngle, Pen linePen, Pen markerPen, Point startPoint, Point endPoint, int lineCount)
        {
            g.DrawLine(linePen, startPoint, endPoint);
            g.DrawLine(markerPen, startPoint, endPoint);
        }

        // Moves the label of a line past the end away from the line's origin.
        protected Rectangle CalcTextMarkerLocationForLine(Rectangle rect, Rectangle markerRectOfTextboxQuadrant, LineOriginLocation lineOriginLocation, ContentAlignment textAlignment)
        {
            const int gap = 2;
            switch (lineOriginLocation)
            {
                case LineOriginLocation.FurthestLeft:
                    return new Rectangle(markerRectOfTextboxQuadrant.Right + gap, -rect.Height / 2, rect.Width, rect.Height);
                case LineOriginLocation.FurthestRight:
                    return new Rectangle(markerRectOfTextboxQuadrant.Left - rect.Width - gap, -rect.Height / 2, rect.Width, rect.Height);
                case LineOriginLocation.FurthestUp:
                    return new Rectangle(-rect.Width / 2, markerRectOfTextboxQuadrant.Bottom + gap, rect.Width, rect.Height);
                case LineOriginLocation.FurthestDown:
                    return new Rectangle(-rect.Width / 2, markerRectOfTextboxQuadrant.Top - rect.Height - gap, rect.Width, rect.Height);
            }
            return rect;
        }

        protected void DrawMarkerText(float rotationAngle, ContentAlignment alignment, Font font, string text, Graphics g, Rectangle markerRect,
                                      Size topLevelDrawingSurfaceSize, Rectangle displayRect, Brush textBoxBrush, Brush textBrush,
                                      [MarshalAs(UnmanagedType.U1)] bool isParentALineMarker, [MarshalAs(UnmanagedType.U1)] bool forPrinting)
        {
            if (String.IsNullOrEmpty(text) || null == font)
                return;
            Point center = new Point(markerRect.X + markerRect.Width / 2, markerRect.Y + markerRect.Height / 2);
            LineOriginLocation origin = getLineOriginLocation(rotationAngle, markerRect, isParentALineMarker);
            Rectangle box = GetLocationOfTextBox(text, font, rotationAngle, alignment, g, center, topLevelDrawingSurfaceSize, markerRect, center,
                                                 origin, forPrinting, isParentALineMarker);
            box.Offset(center);
            g.FillRectangle(textBoxBrush, box);
            g.DrawString(text, font, textBrush, box.Location);
        }

        protected void DrawPointMarker_Internal(int frameIndex, float rotationAngle, ContentAlignment alignment, string label, Graphics g,
                                                Rectangle rectParent, Size topLevelDrawingSurfaceSize, Rectangle crosshairRect, Rectangle displayRect,
                                                Brush textBoxBrush, Brush markerBrush, [MarshalAs(UnmanagedType.U1)] bool forPrinting)
        {
            crosshairRect.Offset(rectParent.Location);
            int centerX = crosshairRect.X + crosshairRect.Width / 2;
            int centerY = crosshairRect.Y + crosshairRect.Height / 2;
            using (Pen outline = new Pen(Color.Black, 3f))
            using (Pen pen = new Pen(markerBrush, 1f))
            {
                foreach (Pen p in new Pen[] { outline, pen })
                {
                    g.DrawLine(p, crosshairRect.Left, centerY, crosshairRect.Right, centerY);
                    g.DrawLine(p, centerX, crosshairRect.Top, centerX, crosshairRect.Bottom);
                }
            }
            using (Font font = GetFont(topLevelDrawingSurfaceSize, displayRect, forPrinting))
            {
                DrawMarkerText(rotationAngle, alignment, font, label, g, crosshairRect, topLevelDrawingSurfaceSize, displayRect, textBoxBrush,
                               markerBrush, false, forPrinting);
            }
        }

        // Rectangles, ellipses and the centre box as their outline, lines as a line, each with its
        // label.
        protected void DrawRectangleEllipseLineMarker(int frameIndex, IRMarker marker, float rotationAngle, Graphics g, Rectangle rectParent,
                                                      Size topLevelDrawingSurfaceSize, Rectangle displayRect, TemperatureUnit units,
                                                      [MarshalAs(UnmanagedType.U1)] bool forPrinting)
        {
            if (null == marker || !marker.Visible)
                return;
            Size sensorSize = ModelIRSensorSize;
            Func<Point, Point> toParent = p => new Point(
                rectParent.X + (int)Math.Floor((float)rectParent.Width * p.X / sensorSize.Width + 0.5),
                rectParent.Y + (int)Math.Floor((float)rectParent.Height * p.Y / sensorSize.Height + 0.5));

            bool isLine = IR_MARKER_TYPE.LINE == marker.Type;
            Rectangle markerRect;
            Point startPoint = Point.Empty, endPoint = Point.Empty;
            if (isLine)
            {
                marker.GetLineCoordinates(true, out startPoint, out endPoint);
                startPoint = toParent(startPoint);
                endPoint = toParent(endPoint);
                markerRect = Rectangle.FromLTRB(Math.Min(startPoint.X, endPoint.X), Math.Min(startPoint.Y, endPoint.Y),
                                                Math.Max(startPoint.X, endPoint.X), Math.Max(startPoint.Y, endPoint.Y));
            }
            else
            {
                Rectangle sensorRect = marker.GetSensorLocation(frameIndex);
                Point topLeft = toParent(sensorRect.Location);
                Point bottomRight = toParent(new Point(sensorRect.Right, sensorRect.Bottom));
                markerRect = Rectangle.FromLTRB(topLeft.X, topLeft.Y, bottomRight.X, bottomRight.Y);
            }

            Color markerColor = GetMarkerConfig_Color(marker);
            int browsingAreaSize = Math.Min(displayRect.Width, displayRect.Height);
            float penWidth = browsingAreaSize > 0 ? (float)(480.0 / browsingAreaSize * 1.24) : 1f;
            using (Pen linePen = new Pen(Color.Black, penWidth * 3f * 0.75f))
            using (Pen markerPen = new Pen(markerColor, penWidth))
            using (Brush textBoxBrush = new SolidBrush(Color.FromArgb(255, 64, 64, 64)))
            using (Brush markerBrush = new SolidBrush(markerColor))
            using (Font font = GetFont(topLevelDrawingSurfaceSize, displayRect, forPrinting))
            {
                foreach (Pen p in new Pen[] { linePen, markerPen })
                {
                    if (isLine)
                        g.DrawLine(p, startPoint, endPoint);
                    else if (IR_MARKER_TYPE.ELLIPSE == marker.Type)
                        g.DrawEllipse(p, markerRect);
                    else
                        g.DrawRectangle(p, markerRect);
                }
                ContentAlignment alignment = GetMarkerConfig_ContentAlignment(marker, markerRect, ContentAlignment.MiddleRight);
                DrawMarkerText(rotationAngle, alignment, font, GetMarkerLabelText(frameIndex, marker, units), g, markerRect,
                               topLevelDrawingSurfaceSize, displayRect, textBoxBrush, markerBrush, isLine, forPrinting);
            }
        }
    }
}
