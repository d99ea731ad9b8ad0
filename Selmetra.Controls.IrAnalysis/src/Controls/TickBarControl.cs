/*
 * Draws the numeric labels of a vertical temperature scale, one every 50 pixels, running from a
 * padded maximum at the top to a padded minimum at the bottom. The base TickBar rendering is not
 * called, so only the labels appear.
 */
using Selmetra.Controls.IrAnalysis.Converters;
using System;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Media;

namespace Selmetra.Controls.IrAnalysis.Controls
{
    public class TickBarControl : TickBar
    {
        protected override void OnRender(DrawingContext dc)
        {
            // Pads the range outward by 10% of each end's magnitude, whatever its sign. Example: a
            // Minimum of 20 becomes 18 and of -20 becomes -22; a Maximum of 100 becomes 110 and of
            // -5 becomes -4.5.
            double topRate = 0.0;
            double bottomRate = 0.0;

            if (Minimum < 0)
                topRate = 1.1;
            else
                topRate = .9;
            if (Maximum < 0)
                bottomRate = .9;
            else
                bottomRate = 1.1;

            Size size = new Size(ActualWidth, ActualHeight);
            double xpos = 50;
            // Sets the value step so labels fall 50 pixels apart. Example: a span of 110 − 18 = 92
            // on a 460-pixel height gives a step of 10, and 92 / 10 truncates to 9, plus 1 gives
            // ten labels.
            base.TickFrequency = (int)xpos * (Math.Abs(Maximum * bottomRate - Minimum * topRate)) / size.Height;
            int item_count = ((int)(Math.Abs(Maximum * bottomRate - Minimum * topRate) / TickFrequency)) + 1;
            string text = "";

            for (int i = 0; i < item_count; i++)
            {
                // The first and last labels show the padded ends exactly, and the middle labels
                // step down from the padded maximum.
                if (i == 0)
                    text = (Maximum * bottomRate).ToString("F1");
                else if (i == item_count - 1)
                    text = (Minimum * topRate).ToString("F1");
                else
                    text = Convert.ToDouble((Maximum * bottomRate) - (TickFrequency * i)).ToString("F1");
                // Uses a fixed en-US culture, so the decimal separator is always a point; each
                // label is drawn as filled and outlined geometry at x = 10.
                FormattedText ft = new FormattedText(text, System.Globalization.CultureInfo.GetCultureInfo("en-us"), FlowDirection.LeftToRight, new Typeface("Verdana"), 12, Brushes.Black);

                ColorToBrushConverter cc = new ColorToBrushConverter();
                SolidColorBrush brush = (SolidColorBrush)cc.Convert(ColorConverter.ConvertFromString("#666666"), null, null, null);
                Geometry geo = ft.BuildGeometry(new Point(10, xpos * i + 3));
                dc.DrawGeometry(brush, new Pen(brush, 0.6), geo);
            }
        }
    }
}
