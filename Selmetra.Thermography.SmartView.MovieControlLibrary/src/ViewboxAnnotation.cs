// The movie control's temperature read-out under the mouse (MovieControl.Image_MouseMove / Image_MouseLeave):
// one text label at a time, drawn in the adorner layer over the viewbox that shows the movie.
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Media;

namespace AnnotatedImageInViewbox
{
    public static class ViewboxAnnotation
    {
        private static LabelAdorner _current;

        /// <summary>
        /// Shows text at location (viewbox coordinates), replacing the label shown before.
        /// </summary>
        public static void Create(string text, Point location, Viewbox viewbox, Style style)
        {
            Delete();
            AdornerLayer layer = AdornerLayer.GetAdornerLayer(viewbox);
            if (layer == null)
                return;
            _current = new LabelAdorner(viewbox, text, location, style);
            layer.Add(_current);
        }

        /// <summary>
        /// Removes the label, if one is shown.
        /// </summary>
        public static void Delete()
        {
            if (_current == null)
                return;
            AdornerLayer layer = AdornerLayer.GetAdornerLayer(_current.AdornedElement);
            if (layer != null)
                layer.Remove(_current);
            _current = null;
        }

        private class LabelAdorner : Adorner
        {
            private readonly TextBlock _label;
            private readonly Point _location;

            public LabelAdorner(UIElement adorned, string text, Point location, Style style) : base(adorned)
            {
                _label = new TextBlock { Text = text, Style = style };
                _location = location;
                IsHitTestVisible = false;
                AddVisualChild(_label);
            }

            protected override int VisualChildrenCount { get { return 1; } }

            protected override Visual GetVisualChild(int index) { return _label; }

            protected override Size MeasureOverride(Size constraint)
            {
                _label.Measure(new Size(double.PositiveInfinity, double.PositiveInfinity));
                return base.MeasureOverride(constraint);
            }

            protected override Size ArrangeOverride(Size finalSize)
            {
                _label.Arrange(new Rect(_location, _label.DesiredSize));
                return finalSize;
            }
        }
    }
}
