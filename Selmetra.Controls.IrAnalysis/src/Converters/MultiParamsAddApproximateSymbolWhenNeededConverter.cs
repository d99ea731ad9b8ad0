using System;
using System.Linq;
using System.Text;
using System.Windows.Data;

namespace Selmetra.Controls.IrAnalysis.Converters
{
    public class MultiParamsAddApproximateSymbolWhenNeededConverter : IMultiValueConverter
    {

        /// <summary>
        /// Converts 3 doubles to a string
        /// The first being the one to evaluate to see if we need to add "~"
        /// The next two values are the upper and lower limit
        /// </summary>
        /// <param name="values"></param>
        /// <param name="targetType"></param>
        /// <param name="parameter"></param>
        /// <param name="culture"></param>
        /// <returns></returns>
        public object Convert(object[] values, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // Values that are not doubles, such as unset binding values, are dropped, and the
            // count check then fails.
            var numbers = values.OfType<double>().ToList();
            // Gives null unless exactly three doubles remain, in the order target, upper limit,
            // lower limit.
            if (numbers != null && numbers.Count == 3)
            {
                var target = numbers[0];
                var upperLimit = numbers[1];
                var lowerLimit = numbers[2];

                StringBuilder sb = new StringBuilder();
                // The "~" is added only when the target lies outside the limits; a target equal to
                // a limit counts as inside. A target of 120 with limits 100 and 0 gives "~120.0º".
                if (target < lowerLimit || target > upperLimit)
                {
                    sb.Append("~");
                }
                // Uses one decimal place and the binding culture, so the decimal separator follows
                // that culture.
                sb.Append(target.ToString("F1", culture));
                sb.Append('º');

                return sb.ToString();
            }
            return null;
        }

        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
