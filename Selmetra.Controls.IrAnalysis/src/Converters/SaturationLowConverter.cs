/*
 * Picks the brush for the low end of a palette from a multi-binding. It takes the first Saturation
 * and first Palette found anywhere in the values, whatever their order, and returns a transparent
 * brush if either is missing. The saturation type then chooses the color.
 */
namespace Selmetra.Controls.IrAnalysis.Converters
{
    using Selmetra.Controls.IrAnalysis.Models;
    using Selmetra.Thermography.SmartView.Components;
    using System;
    using System.Linq;
    using System.Windows.Data;
    using System.Windows.Media;
    using Palette = Selmetra.Controls.IrAnalysis.Models.Palette;
    
    public class SaturationLowConverter : IMultiValueConverter
    {
        public object Convert(object[] values, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            var saturations = values.OfType<Saturation>().ToArray();
            var palettes = values.OfType<Palette>().ToArray();
            if (!saturations.Any() || !palettes.Any())
            {
                return new SolidColorBrush(Colors.Transparent);
            }

            var saturation = saturations.First();
            var palette = palettes.First();

            Color color;
            // Standard uses the palette's own low color, BlackWhite and BlueRed use fixed black
            // and blue, and None as well as any unlisted type fall back to the palette's cold
            // color.
            switch (saturation.Type)
            {
                case PaletteSaturationType.Standard:
                    color = palette.StandardSaturationLowColor;
                    break;

                case PaletteSaturationType.BlackWhite:
                    color = Colors.Black;
                    break;

                case PaletteSaturationType.None:
                    color = palette.ColdColor;
                    break;

                case PaletteSaturationType.BlueRed:
                    color = Colors.Blue;
                    break;

                default:
                    color = palette.ColdColor;
                    break;
            }

            return new SolidColorBrush(color);
        }

        /// <summary>
        /// Always throws, so bindings using this converter must not write values back.
        /// </summary>
        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
