/*
 * Shows a draggable point marker on a marker canvas, and provides static helpers that turn canvas
 * clicks into requests for new point markers. BeginAddingMarker and EndAddingMarker attach and
 * detach a click handler, which raises the static MarkerAdded event with the clicked position.
 * Once its template is applied, each control places its cross, selection cross and thumb around
 * the CenterPixel of the marker in its data context. Editable markers move with thumb drags and
 * report their final center to the view model when the drag ends; read-only markers follow
 * CenterPixelChanged from the model.
 */
using Selmetra.Controls.IrAnalysis.Models;
using Selmetra.Controls.IrAnalysis.Models.Markers;
using Selmetra.Controls.IrAnalysis.ViewModels;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Shapes;

namespace Selmetra.Controls.IrAnalysis.Controls
{
    /// <summary>
    /// Point marker control.
    /// </summary>
    [TemplatePart(Name = "PART_Cross", Type = typeof(Thumb))]
    [TemplatePart(Name = "PART_SelectedCross", Type = typeof(Thumb))]
    [TemplatePart(Name = "PART_Thumb", Type = typeof(Thumb))]
    public class PointMarkerControl : MarkerControl
    {
        static PointMarkerControl()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(PointMarkerControl), new FrameworkPropertyMetadata(typeof(PointMarkerControl)));
        }

        #region Field
        private Path _partCross;
        private Path _partSelectedCross;
        private Thumb _partThumb;

        #endregion


        #region Public Method
        /// <summary>
        /// The event is static, so its handlers receive clicks from every canvas put into adding
        /// mode, not from one control.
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
        /// Begin and End must be paired: calling Begin twice attaches the handler twice, and each
        /// click then raises MarkerAdded twice.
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
            MarkerCanvasControl markerCanvas = (MarkerCanvasControl)sender;
            // The position is relative to the canvas, the same space in which the marker parts are
            // placed with Canvas.SetLeft and SetTop.
            Point pos = e.GetPosition(markerCanvas);
            OnMarkerAdded(sender, pos);
        }
        #endregion
        #region Override Method
        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();

            _partCross = GetTemplateChild("PART_Cross") as Path;
            if (_partCross == null)
                throw new NullReferenceException("PART_Cross");

            _partSelectedCross = GetTemplateChild("PART_SelectedCross") as Path;
            if (_partSelectedCross == null)
                throw new NullReferenceException("PART_SelectedCross");

            _partThumb = GetTemplateChild("PART_Thumb") as Thumb;
            if (_partThumb == null)
                throw new NullReferenceException("PART_Thumb");
            // The view model's Marker is cast to PointMarker, so this control expects a point
            // marker; any other marker type throws InvalidCastException here.
            MarkerViewModel? vm = GetDataContext();
            PointMarker? marker = (PointMarker?)vm.Marker;
            Point pixel = marker.CenterPixel;
            // Centers each part on the pixel. Example: a center of (100, 50) with a 20 × 20 thumb
            // puts the thumb at (90, 40), and the selection cross 5 further up and left, at (85,
            // 35).
            Canvas.SetLeft(_partCross, pixel.X - (_partCross.Width / 2));
            Canvas.SetTop(_partCross, pixel.Y - (_partCross.Height / 2));
            Canvas.SetLeft(_partSelectedCross, pixel.X - (_partThumb.Width / 2) - 5);
            Canvas.SetTop(_partSelectedCross, pixel.Y - (_partThumb.Height / 2) - 5);
            Canvas.SetLeft(_partThumb, pixel.X - (_partThumb.Width / 2));
            Canvas.SetTop(_partThumb, pixel.Y - (_partThumb.Height / 2));
            // Only one update path is wired: editable markers are moved by the thumb and push
            // their changes to the view model, while read-only markers are moved by model changes.
            if (vm.CanModify)
            {
                _partThumb.DragDelta += Thumb_DragDelta;
                _partThumb.DragCompleted += Thumb_DragCompleted;
            }
            else
            {
                marker.CenterPixelChanged += PointMarker_CenterPixelChanged;
            }

            // The handler is registered on the control itself, so sender is always this control.
            AddHandler(MouseLeftButtonDownEvent, new RoutedEventHandler(PointMarkerControl_OnMouseLeftButtonDown));
        }

        private void PointMarkerControl_OnMouseLeftButtonDown(object sender, RoutedEventArgs e)
        {
            if (IsSelecting)
            {
                ((PointMarkerControl)sender).IsSelected = true;
            }
        }

        private void PointMarker_CenterPixelChanged(object? sender, Point pixel)
        {
            // Queued on the dispatcher, so the layout changes run on the thread that owns the
            // parts, whichever thread raised the event.
            _partCross.Dispatcher.BeginInvoke(delegate () {
                Canvas.SetLeft(_partCross, pixel.X - (_partCross.Width / 2));
                Canvas.SetTop(_partCross, pixel.Y - (_partCross.Height / 2));
                Canvas.SetLeft(_partSelectedCross, pixel.X - (_partSelectedCross.Width / 2));
                Canvas.SetTop(_partSelectedCross, pixel.Y - (_partSelectedCross.Height / 2));
                Canvas.SetLeft(_partThumb, pixel.X - (_partCross.Width / 2));
                Canvas.SetTop(_partThumb, pixel.Y - (_partCross.Height / 2));
            });
        }

        private void Thumb_DragDelta(object sender, DragDeltaEventArgs e)
        {
            System.Windows.Controls.Primitives.Thumb thumb = (System.Windows.Controls.Primitives.Thumb)sender;
            // Clamps the thumb so its center stays on the canvas. Example: a 20-wide thumb on a
            // 640-wide canvas gets a left edge between -10 and 629, so its center spans 0 to 639.
            double left = Canvas.GetLeft(thumb) + e.HorizontalChange;
            double top = Canvas.GetTop(thumb) + e.VerticalChange;
            left = Math.Max(0 - thumb.ActualWidth / 2, left);
            left = Math.Min(left, MarkerCanvas.ActualWidth - 1 - thumb.ActualWidth / 2);
            top = Math.Max(0 - thumb.ActualHeight / 2, top);
            top = Math.Min(top, MarkerCanvas.ActualHeight - 1 - thumb.ActualHeight / 2);
            // The crosses follow the thumb on screen only; the model is not changed until
            // DragCompleted.
            Canvas.SetLeft(_partCross, left);
            Canvas.SetTop(_partCross, top);
            Canvas.SetLeft(_partSelectedCross, left - 5);
            Canvas.SetTop(_partSelectedCross, top - 5);
            Canvas.SetLeft(thumb, left);
            Canvas.SetTop(thumb, top);
        }
        private void Thumb_DragCompleted(object sender, RoutedEventArgs e)
        {
            System.Windows.Controls.Primitives.Thumb thumb = (System.Windows.Controls.Primitives.Thumb)sender;
            // Converts the thumb's top-left corner back to its center, which is the pixel passed
            // to the view model.
            double left = Canvas.GetLeft(thumb) + thumb.ActualWidth / 2;
            double top = Canvas.GetTop(thumb) + thumb.ActualHeight / 2;

            GetDataContext().Modify(new Point(left, top));
        }
        #endregion
    }
}
