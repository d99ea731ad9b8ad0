/*
 * Maps a bool to a SciChart axis AutoRange for WPF bindings: true gives Always and false gives
 * Never, and the back conversion goes by the value's text.
 */
using SciChart.Charting.Visuals.Axes;
using System;
using System.Windows.Data;

namespace Selmetra.Controls.IrAnalysis.Converters
{
    public class BoolToAutoRangeConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            return (bool)value ? AutoRange.Always : AutoRange.Never;
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // Null, Never or any text other than Always converts back to false.
            if(value?.ToString() == "Always")
            {
                return true;
            }
            return false;
        }
    }
}
