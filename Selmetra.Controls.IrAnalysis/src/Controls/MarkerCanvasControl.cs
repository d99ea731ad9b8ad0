/*
 * Hosts the marker layer. The template's canvas is exposed as OverlayCanvas, where line drawing
 * puts its preview, and Markers holds the MarkerControl instances.
 */
using System;
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Controls;

namespace Selmetra.Controls.IrAnalysis.Controls
{
    [TemplatePart(Name = "PART_Canvas", Type = typeof (Canvas))]
    public class MarkerCanvasControl : Control
    {
        private Canvas _partCanvas;

        /// <summary>
        /// Null until OnApplyTemplate has run.
        /// </summary>
        public Canvas OverlayCanvas => _partCanvas;

        /// <summary>
        /// Defaults to an empty collection when no value is set.
        /// </summary>
        public static readonly DependencyProperty MarkersProperty =
            DependencyProperty.Register("Markers", typeof (ObservableCollection<MarkerControl>), typeof (MarkerCanvasControl),
                new PropertyMetadata(new ObservableCollection<MarkerControl>()));

        static MarkerCanvasControl()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof (MarkerCanvasControl),
                new FrameworkPropertyMetadata(typeof (MarkerCanvasControl)));
        }

        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();

            // Throws when the template lacks a Canvas named PART_Canvas.
            _partCanvas = GetTemplateChild("PART_Canvas") as Canvas;
            if (_partCanvas == null)
                throw new NullReferenceException("PART_Canvas");
        }

        public ObservableCollection<MarkerControl> Markers
        {
            get { return (ObservableCollection<MarkerControl>) GetValue(MarkersProperty); }
            set { SetValue(MarkersProperty, value); }
        }
    }
}
