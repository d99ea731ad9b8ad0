using System;
using System.Windows.Data;
using System.Windows.Media;

namespace Selmetra.Controls.IrAnalysis.Converters
{
    /// <summary>
    /// A Color becomes a SolidColorBrush of that colour; back, a SolidColorBrush gives its colour.
    /// </summary>
    public class ColorToBrushConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            return value is Color ? new SolidColorBrush((Color)value) : null;
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            SolidColorBrush brush = value as SolidColorBrush;
            return brush != null ? (object)brush.Color : null;
        }
    }
}
