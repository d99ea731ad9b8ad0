// Stand-in for the Xceed WPF toolkit: the controls 020's XAML and view models name, as plain WPF
// controls holding their values (no templates, no rendering of their own).
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Markup;
using System.Windows.Media;

[assembly: XmlnsDefinition("http://schemas.xceed.com/wpf/xaml/toolkit", "Xceed.Wpf.Toolkit")]
[assembly: XmlnsDefinition("http://schemas.xceed.com/wpf/xaml/toolkit", "Xceed.Wpf.Toolkit.Zoombox")]

namespace Xceed.Wpf.Toolkit
{
    public class DateTimeUpDown : Control
    {
        public static readonly DependencyProperty ValueProperty = DependencyProperty.Register("Value", typeof(DateTime?), typeof(DateTimeUpDown),
            new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault));

        public DateTime? Value
        {
            get { return (DateTime?)GetValue(ValueProperty); }
            set { SetValue(ValueProperty, value); }
        }
    }

    public class ColorPicker : Control
    {
        public static readonly DependencyProperty SelectedColorProperty = DependencyProperty.Register("SelectedColor", typeof(Color?), typeof(ColorPicker),
            new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault));

        public Color? SelectedColor
        {
            get { return (Color?)GetValue(SelectedColorProperty); }
            set { SetValue(SelectedColorProperty, value); }
        }
    }
}

namespace Xceed.Wpf.Toolkit.Zoombox
{
    /// <summary>
    /// Shows its content scaled by Scale.
    /// </summary>
    public class Zoombox : ContentControl
    {
        public static readonly DependencyProperty ScaleProperty = DependencyProperty.Register("Scale", typeof(double), typeof(Zoombox),
            new PropertyMetadata(1.0, (d, e) => ((Zoombox)d).ApplyScale()));

        private readonly ScaleTransform _transform = new ScaleTransform(1.0, 1.0);

        public Zoombox()
        {
            LayoutTransform = _transform;
        }

        public double Scale
        {
            get { return (double)GetValue(ScaleProperty); }
            set { SetValue(ScaleProperty, value); }
        }

        public void ZoomTo(double scale)
        {
            Scale = scale;
        }

        private void ApplyScale()
        {
            _transform.ScaleX = Scale;
            _transform.ScaleY = Scale;
        }
    }
}
