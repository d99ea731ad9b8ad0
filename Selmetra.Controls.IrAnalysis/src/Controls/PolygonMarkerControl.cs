/*
 * The control handles polygon markers in two ways. Its static members let a user draw a new
 * polygon on a MarkerCanvasControl: BeginAddingMarker hooks the canvas mouse events, single clicks
 * add vertices to one shared overlay Polygon, and a double click closes it and raises MarkerAdded
 * with the points. Its instances display an existing PolygonMarker taken from the DataContext view
 * model. OnApplyTemplate builds the polygon and one Thumb per distinct vertex. When the view model
 * allows modification, single thumbs or the whole polygon can be dragged, clamped to the canvas,
 * and the final points are passed back through Modify. _thumbPoints, mapping each thumb to a
 * point, is the state these handlers share.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Shapes;
using Selmetra.Controls.IrAnalysis.Converters;
using Selmetra.Controls.IrAnalysis.Models;
using Selmetra.Controls.IrAnalysis.Models.Markers;
using Selmetra.Thermography.IRAccess.ProtocolBuffers;
using Binding = System.Windows.Data.Binding;

namespace Selmetra.Controls.IrAnalysis.Controls
{
    [TemplatePart(Name = "PART_Polygon", Type = typeof (Polygon))]
    public class PolygonMarkerControl : MarkerControl
    {
        /// <summary>
        /// One static overlay is shared by every instance and canvas, so only one polygon can be
        /// drawn at a time.
        /// </summary>
        private static readonly Polygon _shapeOverlay;

        private Polygon _partPolygon;

        /// <summary>
        /// _isDragging is true between a press and release on the polygon; _pointOfClick is the
        /// press position on the canvas and serves as the drag origin.
        /// </summary>
        private bool _isDragging;
        private Point _pointOfClick;

        /// <summary>
        /// Subscribers receive the canvas as sender and the drawn vertices.
        /// </summary>
        public static event MarkerAddedEventHandler MarkerAdded;

        protected static void OnMarkerAdded(object sender, Point[] points)
        {
            if (MarkerAdded != null)
                MarkerAdded(sender, points);
        }

        static PolygonMarkerControl()
        {
            _shapeOverlay = new Polygon {StrokeThickness = 2.0};
            DefaultStyleKeyProperty.OverrideMetadata(typeof (PolygonMarkerControl),
                new FrameworkPropertyMetadata(typeof (PolygonMarkerControl)));
        }

        /// <summary>
        /// Drawing mode lasts until EndAddingMarker removes these same handlers.
        /// </summary>
        public static void BeginAddingMarker(MarkerCanvasControl markerCanvas)
        {
            markerCanvas.Cursor = Cursors.Cross;
            markerCanvas.MouseLeftButtonDown += MarkerCanvas_MouseLeftButtonDown;
            markerCanvas.MouseDoubleClick += MarkerCanvas_MouseDoubleClick;
        }

        public static void MarkerCanvas_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            var markerCanvas = (MarkerCanvasControl) sender;
            Point point = e.GetPosition(markerCanvas);

            // A bare double click adds two points: one from its first press in
            // MarkerCanvas_MouseLeftButtonDown and one here. For example, clicks at A and B
            // followed by a double click at C give A, B, C, C.
            _shapeOverlay.Points.Add(point);
            _shapeOverlay.Visibility = Visibility.Hidden;
            markerCanvas.OverlayCanvas.Children.Remove(_shapeOverlay);

            // The user click twice in the same spot, so delete the region.
            if (_shapeOverlay.Points.Count == 2)
            {
                _shapeOverlay.Points.Clear();
            }

            // Trigger the marker added event, but only if we have created a valid polygon overlay.
            if (_shapeOverlay.Points.Count > 2)
            {
                OnMarkerAdded(sender, _shapeOverlay.Points.ToArray());
            }
        }

        public static void EndAddingMarker(MarkerCanvasControl markerCanvas)
        {
            markerCanvas.Cursor = Cursors.Arrow;
            markerCanvas.MouseLeftButtonDown -= MarkerCanvas_MouseLeftButtonDown;
            markerCanvas.MouseDoubleClick -= MarkerCanvas_MouseDoubleClick;

            // Clearing the points makes the next click start a new polygon with a new colour.
            _shapeOverlay.Points.Clear();
            _shapeOverlay.Visibility = Visibility.Hidden;
            if (markerCanvas.OverlayCanvas != null)
            {
                markerCanvas.OverlayCanvas.Children.Remove(_shapeOverlay);
            }
        }

        private static void MarkerCanvas_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // The second press of a double click is skipped here because
            // MarkerCanvas_MouseDoubleClick adds that point.
            if (e.ClickCount == 2)
            {
                // Don't add the point again if we got a double click event.
                return;
            }

            var markerCanvas = (MarkerCanvasControl) sender;

            Point point = e.GetPosition(markerCanvas);

            // The first vertex of a new drawing picks the next marker colour and puts the overlay
            // on the canvas; later clicks only append points.
            if (_shapeOverlay.Points.Count == 0)
            {
                _shapeOverlay.Stroke = new SolidColorBrush(MarkerManager.NextColor());
                markerCanvas.OverlayCanvas.Children.Add(_shapeOverlay);
            }

            _shapeOverlay.Points.Add(point);
            _shapeOverlay.Visibility = Visibility.Visible;
        }

        public override void OnApplyTemplate()
        {
            // Apply the base marker control.
            base.OnApplyTemplate();

            // Apply polygon template
            _partPolygon = GetTemplateChild("PART_Polygon") as Polygon;
            if (_partPolygon == null)
            {
                throw new NullReferenceException("PART_Polygon");
            }

            // Apply canvas template
            var partPolygonCanvas = GetTemplateChild("PART_PolygonCanvas") as Canvas;
            if (partPolygonCanvas == null)
            {
                throw new NullReferenceException("PART_PolygonCanvas");
            }

            // Populate the marker points
            // Make using thumbs
            var markerViewModel = GetDataContext();
            // The cast requires the DataContext view model's Marker to be a PolygonMarker.
            var polygonMarker = (PolygonMarker) markerViewModel.Marker;

            var pointCollection = new PointCollection();

            // Add all the marker points
            // Note, last point is the same as the first point

            // Count the point collection to ignore the last point.
            var i = 0;
            var markerLastIndex = polygonMarker.Pixels.Count;

            // Pixels is a closed ring whose last point repeats the first. Every pixel goes into
            // the polygon, but the loop breaks before making a thumb for the last one. For
            // example, 5 pixels give 5 polygon points and 4 thumbs.
            foreach (PointStructure p in polygonMarker.Pixels)
            {
                // Add point to polygon
                pointCollection.Add(new Point(p.X, p.Y));

                // We don't want to add thumb for last item in the array which is the same point as in the first index.
                if (i == markerLastIndex - 1)
                    break;
                i++;

                // Add marker for the moveable point
                var thumb = new Thumb();

                // Bind border to color of the marker
                var bindingMarkerColor = new Binding();
                // Each thumb's border follows the marker Color, and the thumb is visible only
                // while the marker IsSelected.
                bindingMarkerColor.Source = this;
                bindingMarkerColor.Path = new PropertyPath("Color");
                bindingMarkerColor.Converter = new ColorToBrushConverter();
                thumb.SetBinding(BorderBrushProperty, bindingMarkerColor);

                // Bind visibility to the is selected flag
                var bindingVisibility = new Binding();
                bindingVisibility.Source = this;
                bindingVisibility.Path = new PropertyPath("IsSelected");
                bindingVisibility.Converter = new BoolToVisibilityConverter();
                thumb.SetBinding(VisibilityProperty, bindingVisibility);

                // Add to the polygon canvas
                partPolygonCanvas.Children.Add(thumb);
                Canvas.SetLeft(thumb, p.X);
                Canvas.SetTop(thumb, p.Y);

                // Without CanModify the thumbs are drawn but cannot be dragged.
                if (markerViewModel.CanModify)
                {
                    thumb.DragDelta += Thumb_DragDelta;
                    thumb.DragCompleted += Thumb_DragCompleted;
                }

                // Save the dictionary of thumbs and their points
                _thumbPoints.Add(thumb, new Point(p.X, p.Y));
            }

            _partPolygon.Points = pointCollection;

            // Drag the polygon itself
            // Retain initial X and Y
            if (markerViewModel.CanModify)
            {
                // Selection is wired through AddHandler on the control, while polygon dragging is
                // wired on the polygon part itself.
                this.AddHandler(MouseLeftButtonDownEvent,
                    new RoutedEventHandler(PolygonMarkerControl_OnMouseLeftButtonDown));
                _partPolygon.MouseLeftButtonDown += PartPolygon_MouseLeftButtonDown;
                _partPolygon.MouseMove += PartPolygon_MouseMove;
                _partPolygon.MouseLeftButtonUp += PartPolygon_MouseLeftButtonUp;
            }

            // Applying a template also clears the shared drawing overlay.
            _shapeOverlay.Points.Clear();
        }

        /// <summary>
        ///     Update the polygon marker with the new point coordinates.
        /// </summary>
        private void Thumb_DragCompleted(object sender, DragCompletedEventArgs e)
        {
            var points = new List<Point>();
            // The marker's points are rebuilt from the thumbs' current canvas positions.
            foreach (var thumb in _thumbPoints.Keys)
            {
                var currentX = Canvas.GetLeft(thumb);
                var currentY = Canvas.GetTop(thumb);
                points.Add(new Point(currentX, currentY));
            }

            // Finally, repeat the first point at the end of the list.
            if (points.Count > 1)
            {
                // The ring is closed again as in Pixels; a single thumb produces no closing point.
                points.Add(points[0]);
            }

            GetDataContext().Modify(points.ToArray());
        }

        private void PartPolygon_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            _isDragging = false;
            _partPolygon.ReleaseMouseCapture();

            // Each call builds and sends the full point list to Modify, so after a whole-polygon
            // drag Modify runs once per thumb.
            foreach (var thumb in _thumbPoints.Keys)
            {
                Thumb_DragCompleted(thumb, null);
            }
        }

        private void PartPolygon_MouseMove(object sender, MouseEventArgs e)
        {
            if (_isDragging && e.LeftButton == MouseButtonState.Pressed)
            {
                var markerCanvas = MarkerCanvas;
                Point current = e.GetPosition(markerCanvas);

                var x = current.X;
                var y = current.Y;

                // The cursor is clamped to the canvas, and the press position is subtracted to get
                // the offset from the positions stored at press time.
                x = Math.Max(0, x);
                x = Math.Min(markerCanvas.ActualWidth - 1, x);
                y = Math.Max(0, y);
                y = Math.Min(markerCanvas.ActualHeight - 1, y);

                x -= _pointOfClick.X;
                y -= _pointOfClick.Y;

                // Are any points outside of bounds?
                if (!_thumbPoints.Values.Any(
                    p => p.X + x < 0 || markerCanvas.ActualWidth - 1 < p.X + x))
                {
                    // Move all the points in the x axis.
                    foreach (var thumb in _thumbPoints.Keys)
                    {
                        var newX = _thumbPoints[thumb].X + x;
                        newX = Math.Max(newX, 0);
                        newX = Math.Min(newX, markerCanvas.ActualWidth - 1);
                        Canvas.SetLeft(thumb, newX);

                        // Update the polygon marker locations
                        Thumb_DragDelta(thumb, new DragDeltaEventArgs(0, 0));
                    }
                }

                // Are any points outside of bounds?
                if (!_thumbPoints.Values.Any(
                    p => p.Y + y < 0 || markerCanvas.ActualHeight - 1 < p.Y + y))
                {
                    // Move all the points in the y axis.
                    foreach (var thumb in _thumbPoints.Keys)
                    {
                        var newY = _thumbPoints[thumb].Y + y;
                        newY = Math.Max(newY, 0);
                        newY = Math.Min(newY, markerCanvas.ActualHeight - 1);
                        Canvas.SetTop(thumb, newY);
                        Thumb_DragDelta(thumb, new DragDeltaEventArgs(0, 0));
                    }
                }
                foreach (var thumb in _thumbPoints.Keys)
                {
                    // Update the polygon marker locations
                    Thumb_DragDelta(thumb, new DragDeltaEventArgs(0, 0));
                }
            }
        }

        private void PartPolygon_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            _isDragging = true;
            _pointOfClick = e.GetPosition(MarkerCanvas);
            // Positions are snapshotted at the press, so each move applies the offset to the
            // starting positions instead of accumulating.
            Dictionary<Thumb, Point> thumbPoints = new Dictionary<Thumb, Point>();

            foreach (var thumb in _thumbPoints.Keys)
            {
                thumbPoints.Add(thumb, new Point(Canvas.GetLeft(thumb), Canvas.GetTop(thumb)));
            }
            
            _thumbPoints = thumbPoints;

            // Capturing the mouse keeps move and release events coming to the polygon when the
            // cursor leaves it.
            _partPolygon.CaptureMouse();
        }

        private void PolygonMarkerControl_OnMouseLeftButtonDown(object sender, RoutedEventArgs e)
        {
            // If in selecting mode then mark as selected.
            if (IsSelecting)
            {
                // The sender is this control, since the handler was added on it.
                var polygonMarker = (PolygonMarkerControl) sender;
                polygonMarker.IsSelected = true;
            }
        }

        private void Thumb_DragDelta(object sender, DragDeltaEventArgs e)
        {
            var thumb = (Thumb) sender;

            // The new position is clamped to 0..ActualWidth-1 and 0..ActualHeight-1 of the marker
            // canvas.
            var x = Canvas.GetLeft(thumb) + e.HorizontalChange;
            var y = Canvas.GetTop(thumb) + e.VerticalChange;

            x = Math.Max(0, x);
            x = Math.Min(x, MarkerCanvas.ActualWidth - 1);
            y = Math.Max(0, y);
            y = Math.Min(y, MarkerCanvas.ActualHeight - 1);

            Canvas.SetLeft(thumb, x);
            Canvas.SetTop(thumb, y);

            // The rebuilt collection has no repeated closing point; a WPF Polygon closes its
            // outline itself.
            var pointCollection = new PointCollection();

            foreach (var item in _thumbPoints.Keys)
            {
                var left = Canvas.GetLeft(item);
                var top = Canvas.GetTop(item);
                pointCollection.Add(new Point(left, top));
            }

            _partPolygon.Points = pointCollection;
        }

        /// <summary>
        ///     Containing the points in the polygon.
        /// </summary>
        private Dictionary<Thumb, Point> _thumbPoints = new Dictionary<Thumb, Point>();
    }
}
