/*
 * Lets the user draw, move and resize an elliptical marker on a canvas. The static members run the
 * drawing gesture. BeginAddingMarker hooks mouse-down on a MarkerCanvasControl. The press places
 * one shared Ellipse overlay, mouse moves stretch it as a rubber band, and the release removes it
 * and raises MarkerAdded with its upper-left and lower-right corners. EndAddingMarker unhooks the
 * press. Each instance shows an EllipseMarker from its view model as a templated ellipse with four
 * corner thumbs. When the view model allows changes, dragging the ellipse moves it and dragging a
 * thumb resizes it. Both end by passing the top-left and bottom-right thumb positions to the view
 * model's Modify.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Shapes;
using Selmetra.Controls.IrAnalysis.Models;
using Selmetra.Controls.IrAnalysis.Models.Markers;
using Selmetra.Controls.IrAnalysis.ViewModels;

namespace Selmetra.Controls.IrAnalysis.Controls
{
    [TemplatePart(Name = "PART_Elipse", Type = typeof(Thumb))]
    [TemplatePart(Name = "PART_ThumbTopLeft", Type = typeof(Thumb))]
    [TemplatePart(Name = "PART_ThumbBottomRight", Type = typeof(Thumb))]
    [TemplatePart(Name = "PART_ThumbTopRight", Type = typeof(Thumb))]
    [TemplatePart(Name = "PART_ThumbBottomLeft", Type = typeof (Thumb))]
    public class EllipseMarkerControl : MarkerControl
    {
        #region static members

        /// <summary>
        /// A single overlay is shared by every canvas and instance, so only one drawing gesture can
        /// be in progress at a time. Mouse-down moves it from any previous parent panel into the
        /// current canvas's overlay layer.
        /// </summary>
        private static readonly Ellipse _shapeOverlay;

        static EllipseMarkerControl()
        {
            _shapeOverlay = new Ellipse { StrokeThickness = 2 };
            // Points the default style lookup at this type, so the control picks up the template
            // that declares its ellipse and thumb parts.
            DefaultStyleKeyProperty.OverrideMetadata(typeof(EllipseMarkerControl), new FrameworkPropertyMetadata(typeof(EllipseMarkerControl)));
        }

        /// <summary>
        /// Raised once per finished drawing gesture with two points, upper-left then lower-right,
        /// in canvas coordinates. The event is static, so subscribers hear about ellipses drawn on
        /// any canvas.
        /// </summary>
        public static event MarkerAddedEventHandler MarkerAdded;

        protected static void OnMarkerAdded(object sender, params Point[] points)
        {
            if (MarkerAdded != null)
            {
                MarkerAdded(sender, points);
            }
        }

        /// <summary>
        /// Puts the canvas into drawing mode, where each press starts a new ellipse. It stays in
        /// this mode until EndAddingMarker is called on the same canvas, which restores the arrow
        /// cursor and detaches this press handler.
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

        private static Point _startPoint;

        /// <summary>
        /// Starts a gesture: capturing the mouse keeps move and release events coming to the canvas
        /// even after the pointer leaves it. The overlay starts at the press point with zero size
        /// and a stroke colour from MarkerManager.NextColor.
        /// </summary>
        private static void MarkerCanvas_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            var markerCanvas = (MarkerCanvasControl)sender;
            markerCanvas.CaptureMouse();
            _startPoint = e.GetPosition(markerCanvas);

            Canvas.SetLeft(_shapeOverlay, _startPoint.X);
            Canvas.SetTop(_shapeOverlay, _startPoint.Y);
            _shapeOverlay.Width = 0;
            _shapeOverlay.Height = 0;
            _shapeOverlay.Visibility = Visibility.Visible;
            _shapeOverlay.Stroke = new SolidColorBrush(MarkerManager.NextColor());

            var previousParent = _shapeOverlay.Parent as Panel;
            if (previousParent != null)
                previousParent.Children.Remove(_shapeOverlay);
            markerCanvas.OverlayCanvas.Children.Add(_shapeOverlay);

            // Removing the handlers before adding them keeps one subscription of each, even if a
            // press arrives while an earlier gesture's handlers are still attached.
            markerCanvas.MouseMove -= MarkerCanvas_MouseMove;
            markerCanvas.MouseLeftButtonUp -= MarkerCanvas_MouseLeftButtonUp;
            markerCanvas.MouseMove += MarkerCanvas_MouseMove;
            markerCanvas.MouseLeftButtonUp += MarkerCanvas_MouseLeftButtonUp;
        }

        private static void MarkerCanvas_MouseMove(object sender, MouseEventArgs e)
        {
            var markerCanvas = (MarkerCanvasControl)sender;
            Point point = e.GetPosition(markerCanvas);

            // The overlay's left and top take the smaller of the press and pointer coordinates, so
            // dragging up or left also works. Both are clamped at 0 so the box cannot start past
            // the canvas's left or top edge. Example: press (50,40), pointer (20,70) gives left
            // 20, top 40.
            double startPointX = point.X < _startPoint.X ? point.X : _startPoint.X;
            startPointX = Math.Max(startPointX, 0);
            double startPointY = point.Y < _startPoint.Y ? point.Y : _startPoint.Y;
            startPointY = Math.Max(startPointY, 0);

            // Define width and height of the rectangle
            double width = point.X < _startPoint.X ? Math.Abs(_startPoint.X - startPointX) : Math.Abs(_startPoint.X - point.X);
            // When dragging left, the width runs from the press point to the clamped left edge;
            // otherwise it runs from the press to the pointer. It is then cut so the right edge
            // stays within ActualWidth. Continuing the example, width is 30; a pointer at x -10
            // gives left 0 and width 50.
            width = Math.Min(width, markerCanvas.ActualWidth - startPointX);

            // Same rule vertically: in the example, height is 70 - 40 = 30, capped so the bottom
            // stays within ActualHeight.
            double height = point.Y < _startPoint.Y ? Math.Abs(_startPoint.Y - startPointY) : Math.Abs(_startPoint.Y - point.Y);
            height = Math.Min(height, markerCanvas.ActualHeight - startPointY);

            // Set position and size
            Canvas.SetLeft(_shapeOverlay, startPointX);
            Canvas.SetTop(_shapeOverlay, startPointY);
            _shapeOverlay.Width = width;
            _shapeOverlay.Height = height;
        }

        /// <summary>
        /// Ends the gesture. It reads the overlay bounds before hiding and detaching the overlay,
        /// then raises MarkerAdded. It detaches the move and release handlers so later moves no
        /// longer resize anything. The press handler stays attached, so the canvas remains in
        /// drawing mode.
        /// </summary>
        private static void MarkerCanvas_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            var markerCanvas = (MarkerCanvasControl)sender;
            markerCanvas.ReleaseMouseCapture();

            // These are the values set by the last move, or the press point if the mouse never
            // moved; in that case width and height are still 0 and both corners coincide.
            double left = Canvas.GetLeft(_shapeOverlay);
            double top = Canvas.GetTop(_shapeOverlay);

            var upperLeftPixel = new Point(left, top);
            var lowerRightPixel = new Point(left + _shapeOverlay.Width, top + _shapeOverlay.Height);

            _shapeOverlay.Visibility = Visibility.Hidden;
            markerCanvas.OverlayCanvas.Children.Remove(_shapeOverlay);

            OnMarkerAdded(sender, upperLeftPixel, lowerRightPixel);

            // remove handlers
            markerCanvas.MouseMove -= MarkerCanvas_MouseMove;
            markerCanvas.MouseLeftButtonUp -= MarkerCanvas_MouseLeftButtonUp;
        }

        #endregion

        /// <summary>
        /// Template parts bound in OnApplyTemplate. While editing, the ellipse's Canvas position
        /// and size, together with the thumbs' Canvas positions, hold the live geometry.
        /// </summary>
        private Ellipse _partEllipse;
        private Thumb _partThumbTopLeft;
        private Thumb _partThumbBottomRight;
        private Thumb _partThumbTopRight;
        private Thumb _partThumbBottomLeft;

        /// <summary>
        /// Binds the parts and lays them out from the marker's pixel bounds, throwing if any part
        /// is missing. Each thumb's Canvas.Left and Canvas.Top are set to one corner of the
        /// ellipse's box, and the drag code relies on that layout. The cast fails if the view
        /// model's Marker is not an EllipseMarker.
        /// </summary>
        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();

            _partEllipse = GetTemplateChild("PART_Ellipse") as Ellipse;
            if (_partEllipse == null)
                throw new NullReferenceException("PART_Ellipse");

            _partThumbTopLeft = GetTemplateChild("PART_ThumbTopLeft") as Thumb;
            _partThumbBottomRight = GetTemplateChild("PART_ThumbBottomRight") as Thumb;
            _partThumbTopRight = GetTemplateChild("PART_ThumbTopRight") as Thumb;
            _partThumbBottomLeft = GetTemplateChild("PART_ThumbBottomLeft") as Thumb;

            if (_partThumbTopLeft == null || _partThumbBottomRight == null || _partThumbTopRight == null || _partThumbBottomLeft == null)
                throw new NullReferenceException("PART_Thumb");

            var viewModel = GetDataContext();
            var ellipse = (EllipseMarker)viewModel.Marker;

            Canvas.SetLeft(_partEllipse, ellipse.UpperLeftPixel.X);
            Canvas.SetTop(_partEllipse, ellipse.UpperLeftPixel.Y);
            // Math.Abs keeps the size non-negative even if the stored corners are reversed; the
            // position still comes from UpperLeftPixel.
            _partEllipse.Width = Math.Abs(ellipse.LowerRightPixel.X - ellipse.UpperLeftPixel.X);
            _partEllipse.Height = Math.Abs(ellipse.LowerRightPixel.Y - ellipse.UpperLeftPixel.Y);

            Canvas.SetLeft(_partThumbTopLeft, ellipse.UpperLeftPixel.X);
            Canvas.SetTop(_partThumbTopLeft, ellipse.UpperLeftPixel.Y);

            Canvas.SetLeft(_partThumbBottomRight, ellipse.LowerRightPixel.X);
            Canvas.SetTop(_partThumbBottomRight, ellipse.LowerRightPixel.Y);

            Canvas.SetLeft(_partThumbTopRight, ellipse.LowerRightPixel.X);
            Canvas.SetTop(_partThumbTopRight, ellipse.UpperLeftPixel.Y);

            Canvas.SetLeft(_partThumbBottomLeft, ellipse.UpperLeftPixel.X);
            Canvas.SetTop(_partThumbBottomLeft, ellipse.LowerRightPixel.Y);

            // Read-only markers get their layout but no handlers, so they cannot be moved, resized
            // or selected through this control.
            if (viewModel.CanModify)
            {
                _partThumbTopLeft.DragDelta += Thumb_DragDelta;
                _partThumbBottomRight.DragDelta += Thumb_DragDelta;
                _partThumbTopRight.DragDelta += Thumb_DragDelta;
                _partThumbBottomLeft.DragDelta += Thumb_DragDelta;

                _partThumbTopLeft.DragCompleted += Thumb_DragCompleted;
                _partThumbBottomRight.DragCompleted += Thumb_DragCompleted;
                _partThumbTopRight.DragCompleted += Thumb_DragCompleted;
                _partThumbBottomLeft.DragCompleted += Thumb_DragCompleted;

                // Registered on the control itself, so left presses raised inside the template
                // bubble up to it.
                AddHandler(MouseLeftButtonDownEvent, new RoutedEventHandler(EllipseMarkerControl_OnMouseLeftButtonDown));

                _partEllipse.MouseLeftButtonDown += PartEllipse_MouseLeftButtonDown;
                _partEllipse.MouseMove += PartEllipse_MouseMove;
                _partEllipse.MouseLeftButtonUp += PartEllipse_MouseLeftButtonUp;
            }
        }

        /// <summary>
        /// Smallest width and height, in canvas units, that a thumb resize lets the ellipse shrink
        /// to; moving the whole ellipse is not limited by it.
        /// </summary>
        private const double minBounds = 10;

        private bool _isDragging;
        private Point _pointOfClick;
        private Point _pointTopLeft;

        /// <summary>
        /// Records the pointer and the ellipse's top-left at the press, both in MarkerCanvas
        /// coordinates. The offset between them is kept through the drag so the ellipse does not
        /// jump to the pointer. Capture keeps moves arriving when the pointer leaves the ellipse.
        /// </summary>
        private void PartEllipse_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            _isDragging = true;

            _pointOfClick = e.GetPosition(MarkerCanvas);
            _pointTopLeft = new Point(Canvas.GetLeft(_partEllipse), Canvas.GetTop(_partEllipse));

            _partEllipse.CaptureMouse();
        }

        private void PartEllipse_MouseMove(object sender, MouseEventArgs e)
        {
            // Ignores moves outside a drag, and moves where the left button is already up, for
            // example when the release went elsewhere.
            if (!_isDragging || e.LeftButton == MouseButtonState.Released)
                return;

            var markerCanvas = MarkerCanvas;
            Point currentPoint = e.GetPosition(markerCanvas);
            // Example: click at (120,80) with the ellipse's top-left at (100,60), then the pointer
            // moves to (130,95); the new top-left is (110,75).
            double left = currentPoint.X - (_pointOfClick.X - _pointTopLeft.X);
            double top = currentPoint.Y - (_pointOfClick.Y - _pointTopLeft.Y);

            // Keeps the left and top edges at or past 0, and the right and bottom edges within the
            // canvas, using the ellipse's rendered size.
            left = Math.Max(0, left);
            left = Math.Min(markerCanvas.ActualWidth - _partEllipse.ActualWidth, left);
            top = Math.Max(0, top);
            top = Math.Min(markerCanvas.ActualHeight - _partEllipse.ActualHeight, top);

            Canvas.SetLeft(_partEllipse, left);
            Canvas.SetTop(_partEllipse, top);

            // The four thumbs follow to the new corners, so a later resize or Thumb_DragCompleted
            // reads correct bounds.
            Canvas.SetLeft(_partThumbTopLeft, left);
            Canvas.SetTop(_partThumbTopLeft, top);

            Canvas.SetLeft(_partThumbBottomLeft, left);
            Canvas.SetTop(_partThumbBottomLeft, top + _partEllipse.ActualHeight);

            Canvas.SetLeft(_partThumbTopRight, left + _partEllipse.ActualWidth);
            Canvas.SetTop(_partThumbTopRight, top);

            Canvas.SetLeft(_partThumbBottomRight, left + _partEllipse.ActualWidth);
            Canvas.SetTop(_partThumbBottomRight, top + _partEllipse.ActualHeight);
        }

        private void PartEllipse_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            _isDragging = false;
            _partEllipse.ReleaseMouseCapture();
            // Commits the move through the same path as a resize; that method ignores its sender
            // and arguments, so passing null is harmless.
            Thumb_DragCompleted(_partThumbTopLeft, null);
        }

        private void EllipseMarkerControl_OnMouseLeftButtonDown(object sender, RoutedEventArgs e)
        {
            // Marks the marker selected only while the base control's IsSelecting is on; the
            // sender is this control because the handler is registered on it.
            if (IsSelecting)
            {
                ((EllipseMarkerControl) sender).IsSelected = true;
            }
        }

        /// <summary>
        /// Resizes from a corner thumb. The thumb's new position is its current position plus the
        /// drag change, clamped to the canvas. The opposite edges are read from neighbouring thumbs
        /// and stay fixed. Each axis is handled separately: if the resulting size is at least
        /// minBounds, the moved edge follows the thumb. Otherwise the size is pinned to minBounds
        /// and the edge is placed minBounds from the fixed edge. The thumbs sharing the moved edge
        /// are updated too, and the ellipse's Canvas position changes only when its top or left
        /// edge moves.
        /// </summary>
        private void Thumb_DragDelta(object sender, DragDeltaEventArgs e)
        {
            var thumb = (Thumb)sender;
            double left = Canvas.GetLeft(thumb) + e.HorizontalChange;
            double top = Canvas.GetTop(thumb) + e.VerticalChange;

            left = Math.Max(0, left);
            left = Math.Min(left, MarkerCanvas.ActualWidth);

            top = Math.Max(0, top);
            top = Math.Min(top, MarkerCanvas.ActualHeight);

            double height;
            double width;

            // Dispatch is by the thumb's template name, so a thumb whose name matches no case does
            // not resize anything.
            switch (thumb.Name)
            {
                // Moves the top and left edges. The bottom comes from the bottom-left thumb and
                // the right from the top-right thumb. Example: bottom 100, thumb dragged to top 95
                // gives height 5, so the height becomes 10 and the top 90.
                case "PART_ThumbTopLeft":
                    {
                        double bottom = Canvas.GetTop(_partThumbBottomLeft);
                        double right = Canvas.GetLeft(_partThumbTopRight);

                        height = bottom - top;
                        width = right - left;

                        if (height >= minBounds)
                        {
                            _partEllipse.Height = height;
                            Canvas.SetTop(thumb, top);
                            Canvas.SetTop(_partEllipse, top);
                            Canvas.SetTop(_partThumbTopRight, top);
                        }
                        else
                        {
                            _partEllipse.Height = minBounds;
                            Canvas.SetTop(thumb, bottom - minBounds);
                            Canvas.SetTop(_partEllipse, bottom - minBounds);
                            Canvas.SetTop(_partThumbTopRight, bottom - minBounds);
                        }

                        if (width >= minBounds)
                        {
                            _partEllipse.Width = width;
                            Canvas.SetLeft(thumb, left);
                            Canvas.SetLeft(_partEllipse, left);
                            Canvas.SetLeft(_partThumbBottomLeft, left);
                        }
                        else
                        {
                            _partEllipse.Width = minBounds;
                            Canvas.SetLeft(thumb, right - minBounds);
                            Canvas.SetLeft(_partEllipse, right - minBounds);
                            Canvas.SetLeft(_partThumbBottomLeft, right - minBounds);
                        }
                    }
                    break;

                // Moves the bottom and right edges. The ellipse is anchored at its top-left, so
                // only its size changes; the top comes from the top-right thumb and the left from
                // the bottom-left thumb.
                case "PART_ThumbBottomRight":
                    {
                        double top1 = Canvas.GetTop(_partThumbTopRight);
                        double left1 = Canvas.GetLeft(_partThumbBottomLeft);

                        height = top - top1;
                        width = left - left1;

                        if (height >= minBounds)
                        {
                            _partEllipse.Height = height;
                            Canvas.SetTop(thumb, top);
                            Canvas.SetTop(_partThumbBottomLeft, top);
                        }
                        else
                        {
                            _partEllipse.Height = minBounds;
                            Canvas.SetTop(thumb, top1 + minBounds);
                            Canvas.SetTop(_partThumbBottomLeft, top1 + minBounds);
                        }

                        if (width >= minBounds)
                        {
                            _partEllipse.Width = width;
                            Canvas.SetLeft(thumb, left);
                            Canvas.SetLeft(_partThumbTopRight, left);
                        }
                        else
                        {
                            _partEllipse.Width = minBounds;
                            Canvas.SetLeft(thumb, left1 + minBounds);
                            Canvas.SetLeft(_partThumbTopRight, left1 + minBounds);
                        }
                    }
                    break;

                // Moves the top and right edges. The bottom comes from the bottom-right thumb and
                // the left from the top-left thumb, and the ellipse's top is updated along with
                // the thumbs.
                case "PART_ThumbTopRight":
                    {
                        double top2 = Canvas.GetTop(_partThumbBottomRight);
                        double left2 = Canvas.GetLeft(_partThumbTopLeft);

                        height = top2 - top;
                        width = left - left2;

                        if (height >= minBounds)
                        {
                            _partEllipse.Height = height;
                            Canvas.SetTop(thumb, top);
                            Canvas.SetTop(_partThumbTopLeft, top);
                            Canvas.SetTop(_partEllipse, top);
                        }
                        else
                        {
                            _partEllipse.Height = minBounds;
                            Canvas.SetTop(thumb, top2 - minBounds);
                            Canvas.SetTop(_partThumbTopLeft, top2 - minBounds);
                            Canvas.SetTop(_partEllipse, top2 - minBounds);
                        }

                        if (width >= minBounds)
                        {
                            _partEllipse.Width = width;
                            Canvas.SetLeft(thumb, left);
                            Canvas.SetLeft(_partThumbBottomRight, left);
                        }
                        else
                        {
                            _partEllipse.Width = minBounds;
                            Canvas.SetLeft(thumb, left2 + minBounds);
                            Canvas.SetLeft(_partThumbBottomRight, left2 + minBounds);
                        }
                    }
                    break;

                // Moves the bottom and left edges. The top comes from the top-left thumb and the
                // right from the bottom-right thumb, and the ellipse's left is updated along with
                // the thumbs.
                case "PART_ThumbBottomLeft":
                    {

                        double top3 = Canvas.GetTop(_partThumbTopLeft);
                        double left3 = Canvas.GetLeft(_partThumbBottomRight);

                        height = top - top3;
                        width = left3 - left;

                        if (height >= minBounds)
                        {
                            _partEllipse.Height = height;
                            Canvas.SetTop(thumb, top);
                            Canvas.SetTop(_partThumbBottomRight, top);
                        }
                        else
                        {
                            _partEllipse.Height = minBounds;
                            Canvas.SetTop(thumb, top3 + minBounds);
                            Canvas.SetTop(_partThumbBottomRight, top3 + minBounds);
                        }

                        if (width >= minBounds)
                        {
                            _partEllipse.Width = width;
                            Canvas.SetLeft(thumb, left);
                            Canvas.SetLeft(_partThumbTopLeft, left);
                            Canvas.SetLeft(_partEllipse, left);
                        }
                        else
                        {
                            _partEllipse.Width = minBounds;
                            Canvas.SetLeft(thumb, left3 - minBounds);
                            Canvas.SetLeft(_partThumbTopLeft, left3 - minBounds);
                            Canvas.SetLeft(_partEllipse, left3 - minBounds);
                        }
                    }
                    break;
            }
        }

        /// <summary>
        /// Passes the box to the view model as the top-left and bottom-right thumb positions in
        /// canvas coordinates. It reads the thumbs rather than the ellipse, so it depends on the
        /// thumbs staying on the corners. It runs at the end of each thumb drag and after a body
        /// move.
        /// </summary>
        private void Thumb_DragCompleted(object sender, RoutedEventArgs e)
        {
            var viewModel = GetDataContext();
            viewModel.Modify(
                new Point(Canvas.GetLeft(_partThumbTopLeft), Canvas.GetTop(_partThumbTopLeft)),
                new Point(Canvas.GetLeft(_partThumbBottomRight), Canvas.GetTop(_partThumbBottomRight)));
        }
    }
}
