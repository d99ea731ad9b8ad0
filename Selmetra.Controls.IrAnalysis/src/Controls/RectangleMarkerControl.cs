/*
 * Draws and edits rectangular markers on a marker canvas. While adding is switched on for a
 * canvas, a left press starts a rubber-band gesture: one static overlay rectangle follows the
 * mouse, and on release MarkerAdded is raised with the two corner points. Each existing marker
 * instance takes its rectangle and four corner thumbs from its template. It places them from the
 * view model's marker. When the marker can be modified, dragging the body or a thumb moves only
 * these visuals, and the new corners are passed to the view model's Modify when the drag
 * completes. Otherwise the control follows the model's BoundsChanged event.
 */
using Selmetra.Controls.IrAnalysis.Models;
using Selmetra.Controls.IrAnalysis.Models.Markers;
using Selmetra.Controls.IrAnalysis.ViewModels;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Shapes;
using thumbControlType = System.Windows.Controls.Primitives.Thumb;

namespace Selmetra.Controls.IrAnalysis.Controls
{
    [TemplatePart(Name = "PART_Rectangle", Type = typeof(thumbControlType))]
    [TemplatePart(Name = "PART_ThumbTopLeft", Type = typeof(thumbControlType))]
    [TemplatePart(Name = "PART_ThumbBottomRight", Type = typeof(thumbControlType))]
    [TemplatePart(Name = "PART_ThumbTopRight", Type = typeof(thumbControlType))]
    [TemplatePart(Name = "PART_ThumbBottomLeft", Type = typeof(thumbControlType))]
    public class RectangleMarkerControl : MarkerControl
    {
        /// <summary>
        /// A single overlay is shared by every canvas and every gesture. It is moved into whichever
        /// canvas receives the press, so only one rubber-band drawing can be in progress at a time.
        /// </summary>
        private static Rectangle _shapeOverlay;
        private Rectangle _partRectangle;
        private thumbControlType _partThumbTopLeft;
        private thumbControlType _partThumbBottomRight;
        private thumbControlType _partThumbTopRight;
        private thumbControlType _partThumbBottomLeft;
        /// <summary>
        /// Smallest width and height, in canvas units, that a corner-thumb drag may leave the
        /// rectangle with.
        /// </summary>
        private const double minBounds = 10;
        /// <summary>
        /// Anchor of the current rubber-band gesture in canvas coordinates. It is static because
        /// the add-marker handlers are static and shared by all canvases.
        /// </summary>
        private static System.Windows.Point _startPoint;
        private bool _isDragging;
        /// <summary>
        /// Mouse position at the start of a body drag. Together with _pointTopLeft it fixes the
        /// offset between cursor and corner, so the rectangle does not jump to the cursor.
        /// </summary>
        private System.Windows.Point _pointOfClick;
        private System.Windows.Point _pointTopLeft;

        static RectangleMarkerControl()
        {
            _shapeOverlay = new Rectangle
            {
                StrokeThickness = 2
            };
            DefaultStyleKeyProperty.OverrideMetadata(typeof(RectangleMarkerControl), new FrameworkPropertyMetadata(typeof(RectangleMarkerControl)));
        }

        #region Marker_Add

        /// <summary>
        /// Static, so subscribers hear about markers drawn on any canvas. It is raised with two
        /// points: the overlay's upper-left corner and its lower-right corner, in canvas
        /// coordinates.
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
        /// After this call, each left press on the canvas starts a new rectangle. EndAddingMarker
        /// must be called with the same canvas to detach the handler and restore the cursor.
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

        /// <summary>
        /// Starts a gesture at the press position with a zero-size overlay and a stroke colour
        /// taken from MarkerManager.NextColor. The overlay is detached from any previous panel
        /// first, because an element can have only one parent.
        /// </summary>
        private static void MarkerCanvas_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            var markerCanvas = (MarkerCanvasControl)sender;
            // Capture keeps move and up events arriving while the cursor is outside the canvas, so
            // the gesture normally ends with a button-up.
            markerCanvas.CaptureMouse();

            _startPoint = e.GetPosition(markerCanvas);

            Canvas.SetLeft(_shapeOverlay, _startPoint.X);
            Canvas.SetTop(_shapeOverlay, _startPoint.Y);
            _shapeOverlay.Width = 0;
            _shapeOverlay.Height = 0;
            _shapeOverlay.Visibility = Visibility.Visible;
            _shapeOverlay.Stroke = new System.Windows.Media.SolidColorBrush(MarkerManager.NextColor());
            var previousParent = _shapeOverlay.Parent as Panel;
            if (previousParent != null)
                previousParent.Children.Remove(_shapeOverlay);
            markerCanvas.OverlayCanvas.Children.Add(_shapeOverlay);

            // Removing before adding keeps exactly one subscription of each handler, even if a new
            // press arrives while a previous gesture's handlers are still attached.
            markerCanvas.MouseMove -= MarkerCanvas_MouseMove;
            markerCanvas.MouseLeftButtonUp -= MarkerCanvas_MouseLeftButtonUp;
            markerCanvas.MouseMove += MarkerCanvas_MouseMove;
            markerCanvas.MouseLeftButtonUp += MarkerCanvas_MouseLeftButtonUp;
        }

        /// <summary>
        /// Keeps the overlay's left/top at the smaller of the anchor and the cursor, so dragging in
        /// any direction gives a positive size. The position is clamped to the canvas. Example:
        /// anchor (50,40), cursor (20,70), canvas 100x100 gives left 20, top 40, width 30 (min of
        /// 30 and 100-20), height 30.
        /// </summary>
        private static void MarkerCanvas_MouseMove(object sender, MouseEventArgs e)
        {
            var markerCanvas = (MarkerCanvasControl)sender;
            var currentPoint = e.GetPosition(markerCanvas);

            var left = currentPoint.X < _startPoint.X ? currentPoint.X : _startPoint.X;
            var top = currentPoint.Y < _startPoint.Y ? currentPoint.Y : _startPoint.Y;

            // Clamping to 0 means that a cursor past the left edge still yields a width from the
            // anchor to the edge. Example: anchor X 50, cursor X -10 gives left 0 and width 50.
            left = Math.Max(left, 0);
            top = Math.Max(top, 0);

            var width = currentPoint.X < _startPoint.X ? Math.Abs(_startPoint.X - left) : Math.Abs(_startPoint.X - currentPoint.X);
            width = Math.Min(width, markerCanvas.ActualWidth - left);
            var height = currentPoint.Y < _startPoint.Y ? Math.Abs(_startPoint.Y - top) : Math.Abs(_startPoint.Y - currentPoint.Y);
            height = Math.Min(height, markerCanvas.ActualHeight - top);

            Canvas.SetLeft(_shapeOverlay, left);
            Canvas.SetTop(_shapeOverlay, top);
            _shapeOverlay.Width = width;
            _shapeOverlay.Height = height;
        }

        /// <summary>
        /// Reads the final corners back from the overlay rather than from the mouse, so the
        /// reported points carry the clamping done during the moves. A click with no movement
        /// reports two equal points.
        /// </summary>
        private static void MarkerCanvas_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            var markerCanvas = (MarkerCanvasControl)sender;
            markerCanvas.ReleaseMouseCapture();

            var left = Canvas.GetLeft(_shapeOverlay);
            var top = Canvas.GetTop(_shapeOverlay);
            var p1 = new Point(left, top);
            var p2 = new Point(left + _shapeOverlay.Width, top + _shapeOverlay.Height);
            _shapeOverlay.Visibility = Visibility.Hidden;
            markerCanvas.OverlayCanvas.Children.Remove(_shapeOverlay);

            OnMarkerAdded(sender, p1, p2);

            // Detaching here ends the gesture. The press handler stays attached until
            // EndAddingMarker is called.
            markerCanvas.MouseMove -= MarkerCanvas_MouseMove;
            markerCanvas.MouseLeftButtonUp -= MarkerCanvas_MouseLeftButtonUp;
        }

        #endregion

        /// <summary>
        /// Throws when the template lacks the rectangle or any of the four thumbs. The view model's
        /// Marker must be a RectangleMarker, or the cast fails.
        /// </summary>
        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();

            _partRectangle = GetTemplateChild("PART_Rectangle") as Rectangle;
            if (_partRectangle == null)
                throw new NullReferenceException("PART_Rectangle");

            _partThumbTopLeft = GetTemplateChild("PART_ThumbTopLeft") as thumbControlType;
            _partThumbBottomRight = GetTemplateChild("PART_ThumbBottomRight") as thumbControlType;
            _partThumbTopRight = GetTemplateChild("PART_ThumbTopRight") as thumbControlType;
            _partThumbBottomLeft = GetTemplateChild("PART_ThumbBottomLeft") as thumbControlType;
            if (_partThumbTopLeft == null || _partThumbBottomRight == null || _partThumbTopRight == null || _partThumbBottomLeft == null)
                throw new NullReferenceException("PART_Thumb");

            var vm = GetDataContext();
            var marker = (RectangleMarker)vm.Marker;
            Canvas.SetLeft(_partRectangle, marker.UpperLeftPixel.X);
            Canvas.SetTop(_partRectangle, marker.UpperLeftPixel.Y);
            // Math.Abs keeps the size non-negative even if the stored corners are not ordered. The
            // thumbs below are still placed at the raw corner coordinates.
            _partRectangle.Width = Math.Abs(marker.LowerRightPixel.X - marker.UpperLeftPixel.X);
            _partRectangle.Height = Math.Abs(marker.LowerRightPixel.Y - marker.UpperLeftPixel.Y);

            Canvas.SetLeft(_partThumbTopLeft, marker.UpperLeftPixel.X);
            Canvas.SetTop(_partThumbTopLeft, marker.UpperLeftPixel.Y);
            Canvas.SetLeft(_partThumbBottomRight, marker.LowerRightPixel.X);
            Canvas.SetTop(_partThumbBottomRight, marker.LowerRightPixel.Y);
            Canvas.SetLeft(_partThumbTopRight, marker.LowerRightPixel.X);
            Canvas.SetTop(_partThumbTopRight, marker.UpperLeftPixel.Y);
            Canvas.SetLeft(_partThumbBottomLeft, marker.UpperLeftPixel.X);
            Canvas.SetTop(_partThumbBottomLeft, marker.LowerRightPixel.Y);

            // Editable markers update visuals during drags and commit on completion. Read-only
            // markers instead redraw whenever the model reports new bounds.
            if (vm.CanModify)
            {
                _partThumbTopLeft.DragDelta += Thumb_DragDelta;
                _partThumbBottomRight.DragDelta += Thumb_DragDelta;
                _partThumbTopRight.DragDelta += Thumb_DragDelta;
                _partThumbBottomLeft.DragDelta += Thumb_DragDelta;

                _partThumbTopLeft.DragCompleted += Thumb_DragCompleted;
                _partThumbBottomRight.DragCompleted += Thumb_DragCompleted;
                _partThumbTopRight.DragCompleted += Thumb_DragCompleted;
                _partThumbBottomLeft.DragCompleted += Thumb_DragCompleted;

                _partRectangle.MouseLeftButtonDown += PartRectangle_MouseLeftButtonDown;
                _partRectangle.MouseMove += PartRectangle_MouseMove;
                _partRectangle.MouseLeftButtonUp += PartRectangle_MouseLeftButtonUp;
            }
            else
            {
                marker.BoundsChanged += RectangleMarker_BoundsChanged;
            }

            // Registered whether or not the marker is editable, so any marker can be selected.
            AddHandler(MouseLeftButtonDownEvent, new RoutedEventHandler(RectangleMarkerControl_OnMouseLeftButtonDown));
        }

        /// <summary>
        /// Remembers where the press hit and where the rectangle's corner was, and captures the
        /// mouse so that moves keep arriving outside the rectangle.
        /// </summary>
        private void PartRectangle_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            _isDragging = true;

            _pointOfClick = e.GetPosition(MarkerCanvas);
            _pointTopLeft = new Point(Canvas.GetLeft(_partRectangle), Canvas.GetTop(_partRectangle));

            _partRectangle.CaptureMouse();
        }

        private void PartRectangle_MouseMove(object sender, MouseEventArgs e)
        {
            // Ignores moves that happen when no body drag is active, or after the button was
            // released without an up event reaching this element.
            if (!_isDragging || e.LeftButton != MouseButtonState.Pressed)
            {
                return;
            }

            var trueTestCanvas = MarkerCanvas;

            var currentPoint = e.GetPosition(trueTestCanvas);
            // Keeps the cursor-to-corner offset from the press. Example: press at (60,50) with the
            // corner at (40,30) gives an offset of (20,20), so the cursor at (200,50) puts the
            // corner at (180,30).
            var left = currentPoint.X - (_pointOfClick.X - _pointTopLeft.X);
            var top = currentPoint.Y - (_pointOfClick.Y - _pointTopLeft.Y);

            left = Math.Max(0, left);
            // Caps the left at canvas width minus rectangle width so that the whole rectangle
            // stays inside. Continuing the example with canvas width 220 and rectangle width 50,
            // the left of 180 becomes 170.
            left = Math.Min(trueTestCanvas.ActualWidth - _partRectangle.ActualWidth, left);
            top = Math.Max(0, top);
            top = Math.Min(trueTestCanvas.ActualHeight - _partRectangle.ActualHeight, top);

            Canvas.SetLeft(_partRectangle, left);
            Canvas.SetTop(_partRectangle, top);

            // All four thumbs are moved to the new corners, because Thumb_DragCompleted later
            // reads the top-left and bottom-right thumbs as the marker's bounds.
            Canvas.SetLeft(_partThumbTopLeft, left);
            Canvas.SetTop(_partThumbTopLeft, top);
            Canvas.SetLeft(_partThumbBottomLeft, left);
            Canvas.SetTop(_partThumbBottomLeft, top + _partRectangle.ActualHeight);
            Canvas.SetLeft(_partThumbTopRight, left + _partRectangle.ActualWidth);
            Canvas.SetTop(_partThumbTopRight, top);
            Canvas.SetLeft(_partThumbBottomRight, left + _partRectangle.ActualWidth);
            Canvas.SetTop(_partThumbBottomRight, top + _partRectangle.ActualHeight);
        }

        private void PartRectangle_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            _isDragging = false;

            _partRectangle.ReleaseMouseCapture();

            // Commits through the same path as a corner drag. Thumb_DragCompleted reads neither
            // its sender nor its arguments, so passing a thumb and null is enough.
            Thumb_DragCompleted(_partThumbTopLeft, null);
        }

        private void RectangleMarkerControl_OnMouseLeftButtonDown(object sender, RoutedEventArgs e)
        {
            // IsSelecting comes from the base class. When it is off, a press on the marker does
            // not change its selection.
            if (IsSelecting)
            {
                var markerControl = (RectangleMarkerControl)sender;
                markerControl.IsSelected = true;
            }
        }

        /// <summary>
        /// BeginInvoke queues the update on the rectangle's dispatcher, so the handler can be
        /// raised from any thread. The visuals change asynchronously, after the handler returns.
        /// </summary>
        private void RectangleMarker_BoundsChanged(object sender, System.Windows.Point markerPixelIndexUL, System.Windows.Point markerPixelIndexLR)
        {
            _partRectangle.Dispatcher.BeginInvoke(new Action(() =>
                {
                    Canvas.SetLeft(_partRectangle, markerPixelIndexUL.X);
                    Canvas.SetTop(_partRectangle, markerPixelIndexUL.Y);
                    _partRectangle.Width = Math.Abs(markerPixelIndexLR.X - markerPixelIndexUL.X);
                    _partRectangle.Height = Math.Abs(markerPixelIndexLR.Y - markerPixelIndexUL.Y);

                    Canvas.SetLeft(_partThumbTopLeft, markerPixelIndexUL.X);
                    Canvas.SetTop(_partThumbTopLeft, markerPixelIndexUL.Y);
                    Canvas.SetLeft(_partThumbBottomRight, markerPixelIndexLR.X);
                    Canvas.SetTop(_partThumbBottomRight, markerPixelIndexLR.Y);
                    // The right edge is derived from the upper-left corner plus the absolute
                    // width. For ordered corners this equals the lower-right X.
                    Canvas.SetLeft(_partThumbTopRight, markerPixelIndexUL.X + _partRectangle.Width);
                    Canvas.SetTop(_partThumbTopRight, markerPixelIndexUL.Y);
                    Canvas.SetLeft(_partThumbBottomLeft, markerPixelIndexLR.X - _partRectangle.Width);
                    Canvas.SetTop(_partThumbBottomLeft, markerPixelIndexLR.Y);

                }));


        }

        /// <summary>
        /// The dragged thumb's new position is first clamped to the canvas. Each branch then treats
        /// the two edges opposite the dragged corner as fixed, reading them from the neighbouring
        /// thumbs. It updates the size and the thumbs that share the moving edges, and handles
        /// width and height separately.
        /// </summary>
        private void Thumb_DragDelta(object sender, DragDeltaEventArgs e)
        {
            var thumb = (thumbControlType)sender;

            var left = Canvas.GetLeft(thumb) + e.HorizontalChange;
            var top = Canvas.GetTop(thumb) + e.VerticalChange;

            left = Math.Max(0, left);
            left = Math.Min(left, MarkerCanvas.ActualWidth);
            top = Math.Max(0, top);
            top = Math.Min(top, MarkerCanvas.ActualHeight);

            // Dispatches on the thumb's Name, so the template's thumbs must carry exactly these
            // part names. A thumb with any other name is clamped but not moved.
            var name = thumb.Name;
            double topRightTop, bottomLeftLeft, height, width;
            switch (name)
            {
                case "PART_ThumbTopLeft":
                    var pt = Canvas.GetTop(_partThumbBottomLeft);
                    var pl = Canvas.GetLeft(_partThumbTopRight);

                    height = pt - top;
                    width = pl - left;

                    // Below minBounds, the moving edge is pinned minBounds away from the fixed
                    // edge. Example: bottom at 100 and top dragged to 95 gives height 5, so the
                    // height becomes 10 and the top becomes 90.
                    if (height >= minBounds)
                    {
                        _partRectangle.Height = height;
                        Canvas.SetTop(thumb, top);
                        Canvas.SetTop(_partRectangle, top);
                        Canvas.SetTop(_partThumbTopRight, top);
                    }
                    else
                    {
                        _partRectangle.Height = minBounds;
                        Canvas.SetTop(thumb, pt - minBounds);
                        Canvas.SetTop(_partRectangle, pt - minBounds);
                        Canvas.SetTop(_partThumbTopRight, pt - minBounds);
                    }

                    if (width >= minBounds)
                    {
                        _partRectangle.Width = width;
                        Canvas.SetLeft(thumb, left);
                        Canvas.SetLeft(_partRectangle, left);
                        Canvas.SetLeft(_partThumbBottomLeft, left);
                    }
                    else
                    {
                        _partRectangle.Width = minBounds;
                        Canvas.SetLeft(thumb, pl - minBounds);
                        Canvas.SetLeft(_partRectangle, pl - minBounds);
                        Canvas.SetLeft(_partThumbBottomLeft, pl - minBounds);
                    }
                    break;
                // The top and left edges are fixed here, so the rectangle's own Canvas position
                // never changes. Only its size and the thumbs on the bottom and right edges
                // change.
                case "PART_ThumbBottomRight":
                    topRightTop = Canvas.GetTop(_partThumbTopRight);
                    bottomLeftLeft = Canvas.GetLeft(_partThumbBottomLeft);

                    height = top - topRightTop;
                    width = left - bottomLeftLeft;

                    if (height >= minBounds)
                    {
                        _partRectangle.Height = height;
                        Canvas.SetTop(thumb, top);
                        Canvas.SetTop(_partThumbBottomLeft, top);
                    }
                    else
                    {
                        _partRectangle.Height = minBounds;
                        Canvas.SetTop(thumb, topRightTop + minBounds);
                        Canvas.SetTop(_partThumbBottomLeft, topRightTop + minBounds);
                    }

                    if (width >= minBounds)
                    {
                        _partRectangle.Width = width;
                        Canvas.SetLeft(thumb, left);
                        Canvas.SetLeft(_partThumbTopRight, left);
                    }
                    else
                    {
                        _partRectangle.Width = minBounds;
                        Canvas.SetLeft(thumb, bottomLeftLeft + minBounds);
                        Canvas.SetLeft(_partThumbTopRight, bottomLeftLeft + minBounds);
                    }
                    break;
                // The bottom and left edges are fixed. The top moves the rectangle's Canvas top,
                // and the right edge only changes its width.
                case "PART_ThumbTopRight":
                    var bottomRightTop = Canvas.GetTop(_partThumbBottomRight);
                    var topLeftLeft = Canvas.GetLeft(_partThumbTopLeft);

                    height = bottomRightTop - top;
                    width = left - topLeftLeft;

                    if (height >= minBounds)
                    {
                        _partRectangle.Height = height;
                        Canvas.SetTop(thumb, top);
                        Canvas.SetTop(_partThumbTopLeft, top);
                        Canvas.SetTop(_partRectangle, top);
                    }
                    else
                    {
                        _partRectangle.Height = minBounds;
                        Canvas.SetTop(thumb, bottomRightTop - minBounds);
                        Canvas.SetTop(_partThumbTopLeft, bottomRightTop - minBounds);
                        Canvas.SetTop(_partRectangle, bottomRightTop - minBounds);
                    }

                    if (width >= minBounds)
                    {
                        _partRectangle.Width = width;
                        Canvas.SetLeft(thumb, left);
                        Canvas.SetLeft(_partThumbBottomRight, left);
                    }
                    else
                    {
                        _partRectangle.Width = minBounds;
                        Canvas.SetLeft(thumb, topLeftLeft + minBounds);
                        Canvas.SetLeft(_partThumbBottomRight, topLeftLeft + minBounds);
                    }
                    break;
                // The top and right edges are fixed. The left moves the rectangle's Canvas left,
                // and the bottom edge only changes its height.
                case "PART_ThumbBottomLeft":
                    var topLeftTop = Canvas.GetTop(_partThumbTopLeft);
                    var bottomRightLeft = Canvas.GetLeft(_partThumbBottomRight);

                    height = top - topLeftTop;
                    width = bottomRightLeft - left;

                    if (height >= minBounds)
                    {
                        _partRectangle.Height = height;
                        Canvas.SetTop(thumb, top);
                        Canvas.SetTop(_partThumbBottomRight, top);
                    }
                    else
                    {
                        _partRectangle.Height = minBounds;
                        Canvas.SetTop(thumb, topLeftTop + minBounds);
                        Canvas.SetTop(_partThumbBottomRight, topLeftTop + minBounds);
                    }

                    if (width >= minBounds)
                    {
                        _partRectangle.Width = width;
                        Canvas.SetLeft(thumb, left);
                        Canvas.SetLeft(_partThumbTopLeft, left);
                        Canvas.SetLeft(_partRectangle, left);
                    }
                    else
                    {
                        _partRectangle.Width = minBounds;
                        Canvas.SetLeft(thumb, bottomRightLeft - minBounds);
                        Canvas.SetLeft(_partThumbTopLeft, bottomRightLeft - minBounds);
                        Canvas.SetLeft(_partRectangle, bottomRightLeft - minBounds);
                    }
                    break;
                default:
                    break;
            }

        }

        /// <summary>
        /// Commits the top-left and bottom-right thumb positions to the view model as the new
        /// bounds. Drag deltas change only the visuals, so the model sees one update per completed
        /// drag.
        /// </summary>
        private void Thumb_DragCompleted(object sender, RoutedEventArgs e)
        {
            var vm = GetDataContext();
            vm.Modify(new System.Windows.Point(Canvas.GetLeft(_partThumbTopLeft), Canvas.GetTop(_partThumbTopLeft)),
                new System.Windows.Point(Canvas.GetLeft(_partThumbBottomRight), Canvas.GetTop(_partThumbBottomRight)));
        }
    }
}
