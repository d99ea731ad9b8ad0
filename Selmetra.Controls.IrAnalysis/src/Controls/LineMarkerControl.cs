/*
 * Lets the user draw a line marker on a MarkerCanvasControl and then move or reshape it. The
 * static half runs the drawing gesture: BeginAddingMarker arms the canvas, a press shows one
 * shared preview line, moves stretch it, and the release raises MarkerAdded with the start and end
 * points. The instance half binds the template's line and two thumbs to the view model's
 * LineMarker. Dragging a thumb moves one end, dragging the line moves both ends, and each finished
 * drag writes both thumb positions back through Modify. Every position is kept inside
 * 0..ActualWidth-1 and 0..ActualHeight-1 of the canvas.
 */
using Selmetra.Controls.IrAnalysis.Models;
using Selmetra.Controls.IrAnalysis.Models.Markers;
using Selmetra.Controls.IrAnalysis.ViewModels;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Shapes;
using Canvas = System.Windows.Controls.Canvas;

namespace Selmetra.Controls.IrAnalysis.Controls
{
    [TemplatePart(Name = "PART_Line", Type = typeof (Line))]
    [TemplatePart(Name = "PART_Thumb1", Type = typeof (Thumb))]
    [TemplatePart(Name = "PART_Thumb2", Type = typeof (Thumb))]
    public class LineMarkerControl : MarkerControl
    {
        #region Add Marker

        /// <summary>
        /// One preview line shared by every canvas and gesture; it is hidden and detached from its
        /// canvas on each release, and re-attached on each press.
        /// </summary>
        private static Line _shapeOverlay;
        /// <summary>
        /// Start point stored on press and end point on release; a fresh array is made per press,
        /// so an array passed to MarkerAdded is not refilled by a later gesture.
        /// </summary>
        private static Point[] _position;

        static LineMarkerControl()
        {
            _shapeOverlay = new Line
            {
                StrokeThickness = 2
            };
            DefaultStyleKeyProperty.OverrideMetadata(typeof (LineMarkerControl), new FrameworkPropertyMetadata(typeof (LineMarkerControl)));
        }

        /// <summary>
        /// Static, so one subscriber hears markers drawn on any canvas; the sender is the canvas
        /// the gesture happened on.
        /// </summary>
        public static event MarkerAddedEventHandler MarkerAdded;

        protected static void OnMarkerAdded(object sender, params Point[] points)
        {
            if (MarkerAdded != null)
                MarkerAdded(sender, points);
        }

        /// <summary>
        /// Pair with EndAddingMarker, which restores the arrow cursor and removes the same press
        /// handler; until then every left press on the canvas starts a new line.
        /// </summary>
        public static void BeginAddingMarker(MarkerCanvasControl markerCanvas)
        {
            markerCanvas.Cursor = Cursors.Cross;
            markerCanvas.MouseLeftButtonDown += MarkerCanvas_MouseLeftButtonDown;
        }

        public static void EndAddingMarker(MarkerCanvasControl markerCanvas)
        {
            markerCanvas.Cursor = Cursors.Arrow;
            markerCanvas.MouseLeftButtonDown -= MarkerCanvas_MouseLeftButtonDown;
        }

        private static void MarkerCanvas_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            var canvas = (MarkerCanvasControl) sender;

            // Capture keeps move and release events coming when the pointer leaves the canvas,
            // which is why both of those handlers clamp the position.
            canvas.CaptureMouse();

            _position = new Point[2];
            _position[0] = e.GetPosition(canvas);
            // The preview starts as a zero-length line at the click point, and only its second end
            // follows the mouse.
            _shapeOverlay.X1 = _shapeOverlay.X2 = _position[0].X;
            _shapeOverlay.Y1 = _shapeOverlay.Y2 = _position[0].Y;
            _shapeOverlay.Visibility = Visibility.Visible;
            _shapeOverlay.Stroke = new SolidColorBrush(MarkerManager.NextColor());
            // A panel cannot hold an element that already has a parent, so the shared line is
            // taken off any earlier canvas first.
            var overlayParent = _shapeOverlay.Parent as Panel;
            if (overlayParent != null)
                overlayParent.Children.Remove(_shapeOverlay);
            canvas.OverlayCanvas.Children.Add(_shapeOverlay);
            // Removing the handlers before adding them keeps each one subscribed once, even when
            // an earlier press never got its release.
            canvas.MouseMove -= MarkerCanvas_MouseMove;
            canvas.MouseLeftButtonUp -= MarkerCanvas_MouseLeftButtonUp;
            canvas.MouseMove += MarkerCanvas_MouseMove;
            canvas.MouseLeftButtonUp += MarkerCanvas_MouseLeftButtonUp;
        }

        private static void MarkerCanvas_MouseMove(object sender, MouseEventArgs e)
        {
            var canvas = (MarkerCanvasControl) sender;
            var pos = e.GetPosition(canvas);
            var px = pos.X;
            var py = pos.Y;

            // Clamp to the canvas: with ActualWidth 200 a pointer at x=250 gives 199, and one at
            // x=-5 gives 0.
            px = Math.Max(px, 0);
            px = Math.Min(px, canvas.ActualWidth - 1);
            py = Math.Max(py, 0);
            py = Math.Min(py, canvas.ActualHeight - 1);

            _shapeOverlay.X2 = px;
            _shapeOverlay.Y2 = py;
        }

        private static void MarkerCanvas_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            var canvas = (MarkerCanvasControl) sender;

            canvas.ReleaseMouseCapture();

            var pos = e.GetPosition(canvas);
            var px = pos.X;
            var py = pos.Y;

            px = Math.Max(px, 0);
            px = Math.Min(px, canvas.ActualWidth - 1);
            py = Math.Max(py, 0);
            py = Math.Min(py, canvas.ActualHeight - 1);

            // Only the end point is clamped here; the start point is the raw press position.
            _position[1] = new Point(px, py);

            // The preview is removed before the event fires, so handlers see the canvas without
            // it.
            _shapeOverlay.Visibility = Visibility.Hidden;
            canvas.OverlayCanvas.Children.Remove(_shapeOverlay);

            OnMarkerAdded(sender, _position);

            // The move and release handlers are dropped, but the press handler stays until
            // EndAddingMarker.
            canvas.MouseLeftButtonUp -= MarkerCanvas_MouseLeftButtonUp;
            canvas.MouseMove -= MarkerCanvas_MouseMove;
        }

        #endregion

        #region Move marker

        private Line _partLine;
        private Thumb _partThumb1;
        private Thumb _partThumb2;

        /// <summary>
        /// The click point and both endpoints are captured once on press. Each move applies the
        /// offset from that click to the saved endpoints rather than to the current ones, so moves
        /// do not build up drift.
        /// </summary>
        private bool _isDragging;
        private Point _pointOfClick;
        private Point _pointBegin;
        private Point _pointEnd;

        /// <summary>
        /// Throws if a template part is missing. It also needs a DataContext that is a
        /// MarkerViewModel whose Marker is a LineMarker, or the cast fails. Drag handlers are only
        /// wired when CanModify is true, so an unmodifiable marker stays put.
        /// </summary>
        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();

            _partLine = GetTemplateChild("PART_Line") as Line;
            if (_partLine == null)
                throw new NullReferenceException("PART_Line");

            _partThumb1 = GetTemplateChild("PART_Thumb1") as Thumb;
            _partThumb2 = GetTemplateChild("PART_Thumb2") as Thumb;
            if (_partThumb1 == null || _partThumb2 == null)
                throw new NullReferenceException("PART_Thumb");

            var vm = GetDataContext();
            var marker = (LineMarker) vm.Marker;

            _partLine.X1 = marker.UpperLeftPixel.X;
            _partLine.Y1 = marker.UpperLeftPixel.Y;
            _partLine.X2 = marker.LowerRightPixel.X;
            _partLine.Y2 = marker.LowerRightPixel.Y;

            Canvas.SetLeft(_partThumb1, marker.UpperLeftPixel.X);
            Canvas.SetTop(_partThumb1, marker.UpperLeftPixel.Y);
            Canvas.SetLeft(_partThumb2, marker.LowerRightPixel.X);
            Canvas.SetTop(_partThumb2, marker.LowerRightPixel.Y);

            if (vm.CanModify)
            {
                _partThumb1.DragDelta += Thumb_DragDelta;
                _partThumb2.DragDelta += Thumb_DragDelta;
                _partThumb1.DragCompleted += Thumb_DragCompleted;
                _partThumb2.DragCompleted += Thumb_DragCompleted;
                // While the static IsSelecting flag is on, a left press anywhere in this control
                // selects it.
                AddHandler(MouseLeftButtonDownEvent, new RoutedEventHandler(LineMarkerControl_OnMouseLeftButtonDown));
                _partLine.MouseLeftButtonDown += PartLine_MouseLeftButtonDown;
                _partLine.MouseMove += PartLine_MouseMove;
                _partLine.MouseLeftButtonUp += PartLine_MouseLeftButtonUp;
            }
        }

        /// <summary>
        /// Positions are taken relative to the shared static MarkerCanvas, so it must be set before
        /// the line can be dragged.
        /// </summary>
        private void PartLine_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            _isDragging = true;
            _pointOfClick = e.GetPosition(MarkerCanvas);
            _pointBegin = new Point(Canvas.GetLeft(_partThumb1), Canvas.GetTop(_partThumb1));
            _pointEnd = new Point(Canvas.GetLeft(_partThumb2), Canvas.GetTop(_partThumb2));
            _partLine.CaptureMouse();
        }

        /// <summary>
        /// Moves the whole segment by the pointer's offset from the press point. Example: press at
        /// (50,50), saved ends (40,40) and (100,80), pointer at (60,55) gives an offset of (10,5)
        /// and new ends at (50,45) and (110,85).
        /// </summary>
        private void PartLine_MouseMove(object sender, MouseEventArgs e)
        {
            if (_isDragging && e.LeftButton == MouseButtonState.Pressed)
            {
                // 尋找下一個合法 Position
                var markerCanvas = MarkerCanvas;
                var pos = e.GetPosition(markerCanvas);
                var thumbX = pos.X;
                var thumbY = pos.Y;

                // Line 的位置限制在 Canvas 的範圍
                thumbX = Math.Max(0, thumbX);
                thumbX = Math.Min(markerCanvas.ActualWidth - 1, thumbX);
                thumbY = Math.Max(0, thumbY);
                thumbY = Math.Min(markerCanvas.ActualHeight - 1, thumbY);
                thumbX -= _pointOfClick.X;
                thumbY -= _pointOfClick.Y;

                // Line 的位置限制在 Canvas 的範圍
                var point1X = _pointBegin.X + thumbX;
                var point1Y = _pointBegin.Y + thumbY;
                var point2X = _pointEnd.X + thumbX;
                var point2Y = _pointEnd.Y + thumbY;

                // Each endpoint is clamped on its own, which would shorten the segment at an edge.
                // The rules below undo that by placing the other end one original span away from
                // the pinned one.
                point1X = Math.Max(point1X, 0);
                point1X = Math.Min(point1X, markerCanvas.ActualWidth - 1);
                point1Y = Math.Max(point1Y, 0);
                point1Y = Math.Min(point1Y, markerCanvas.ActualHeight - 1);
                point2X = Math.Max(point2X, 0);
                point2X = Math.Min(point2X, markerCanvas.ActualWidth - 1);
                point2Y = Math.Max(point2Y, 0);
                point2Y = Math.Min(point2Y, markerCanvas.ActualHeight - 1);

                // Example with ActualWidth 200: ends at x=40 and x=100 with offset -50 give
                // point1X=-10, clamped to 0. Because 40<=100, point2X is set to 60 instead of 50,
                // so the 60-pixel width is kept.
                if (point1X == 0 && _pointBegin.X <= _pointEnd.X) point2X = Math.Abs(_pointBegin.X - _pointEnd.X);
                if (point1Y == 0 && _pointBegin.Y <= _pointEnd.Y) point2Y = Math.Abs(_pointBegin.Y - _pointEnd.Y);
                if (point1X == markerCanvas.ActualWidth - 1 && _pointBegin.X >= _pointEnd.X)
                    point2X = markerCanvas.ActualWidth - 1 - Math.Abs(_pointBegin.X - _pointEnd.X);
                if (point1Y == markerCanvas.ActualHeight - 1 && _pointBegin.Y >= _pointEnd.Y)
                    point2Y = markerCanvas.ActualHeight - 1 - Math.Abs(_pointBegin.Y - _pointEnd.Y);
                // Same rule with the second endpoint pinned. These checks run last, so when they
                // apply they decide where the first endpoint goes.
                if (point2X == 0) point1X = Math.Abs(_pointBegin.X - _pointEnd.X);
                if (point2Y == 0) point1Y = Math.Abs(_pointBegin.Y - _pointEnd.Y);
                if (point2X == markerCanvas.ActualWidth - 1)
                    point1X = markerCanvas.ActualWidth - 1 - Math.Abs(_pointBegin.X - _pointEnd.X);
                if (point2Y == markerCanvas.ActualHeight - 1)
                    point1Y = markerCanvas.ActualHeight - 1 - Math.Abs(_pointBegin.Y - _pointEnd.Y);

                Canvas.SetLeft(_partThumb1, point1X);
                Canvas.SetTop(_partThumb1, point1Y);
                Canvas.SetLeft(_partThumb2, point2X);
                Canvas.SetTop(_partThumb2, point2Y);

                // A zero change makes Thumb_DragDelta copy each thumb's new position onto its end
                // of the line, clamping it again on the way.
                Thumb_DragDelta(_partThumb1, new DragDeltaEventArgs(0, 0));
                Thumb_DragDelta(_partThumb2, new DragDeltaEventArgs(0, 0));
            }
        }

        private void PartLine_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            _isDragging = false;
            _partLine.ReleaseMouseCapture();
            // Passing the first thumb is enough, because that branch reads both thumbs and commits
            // both endpoints in one Modify call; the null args are never read.
            Thumb_DragCompleted(_partThumb1, null);
        }

        private void LineMarkerControl_OnMouseLeftButtonDown(object sender, RoutedEventArgs e)
        {
            if (IsSelecting)
                ((LineMarkerControl) sender).IsSelected = true;
        }

        /// <summary>
        /// Adds the drag change to the thumb's current Canvas position and clamps it. Any thumb not
        /// named PART_Thumb1 moves the line's second end.
        /// </summary>
        private void Thumb_DragDelta(object sender, DragDeltaEventArgs e)
        {
            var thumb = (Thumb) sender;
            var thumbX = Canvas.GetLeft(thumb) + e.HorizontalChange;
            var thumbY = Canvas.GetTop(thumb) + e.VerticalChange;

            // Thumb 限制在 Canvas 的範圍
            thumbX = Math.Max(0, thumbX);
            thumbX = Math.Min(thumbX, MarkerCanvas.ActualWidth - 1);
            thumbY = Math.Max(0, thumbY);
            thumbY = Math.Min(thumbY, MarkerCanvas.ActualHeight - 1);

            // 調整 Line 位置
            if (thumb.Name == "PART_Thumb1")
            {
                _partLine.X1 = thumbX;
                _partLine.Y1 = thumbY;
            }
            else
            {
                _partLine.X2 = thumbX;
                _partLine.Y2 = thumbY;
            }

            Canvas.SetLeft(thumb, thumbX);
            Canvas.SetTop(thumb, thumbY);
        }

        /// <summary>
        /// Whichever thumb finished, Modify always receives the first thumb's point and then the
        /// second's, read from their Canvas positions.
        /// </summary>
        private void Thumb_DragCompleted(object sender, RoutedEventArgs e)
        {
            var thumb = (Thumb) sender;
            var thumbX = Canvas.GetLeft(thumb);
            var thumbY = Canvas.GetTop(thumb);

            // Modify marker
            if (thumb.Name == "PART_Thumb1")
            {
                GetDataContext()
                    .Modify(new Point(thumbX, thumbY),
                        new Point(Canvas.GetLeft(_partThumb2), Canvas.GetTop(_partThumb2)));
            }
            else
            {
                GetDataContext()
                    .Modify(new Point(Canvas.GetLeft(_partThumb1), Canvas.GetTop(_partThumb1)), new Point(thumbX, thumbY));
            }
        }

        #endregion

    }
}
