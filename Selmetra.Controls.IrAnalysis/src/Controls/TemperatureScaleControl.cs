/*
 * Holds the values shown by a temperature scale template: a palette, a minimum and maximum
 * temperature, a low and high range, a saturation setting, a temperature alarm, and the alarm's
 * own low and high range. Every value is a dependency property with no change callback or
 * coercion. The control therefore computes nothing and only stores what bindings or callers set.
 * All of its appearance comes from the control template in the theme style keyed by this type.
 */
using Selmetra.Controls.IrAnalysis.Converters;
using Selmetra.Controls.IrAnalysis.Models;
using Selmetra.Controls.IrAnalysis.ViewModels;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;

namespace Selmetra.Controls.IrAnalysis.Controls
{
    public class TemperatureScaleControl : Control
    {
        /// <summary>
        /// Each property is registered under the same name as its CLR wrapper below, and templates
        /// and bindings must use these exact names, for example "LowRange".
        /// </summary>
        public static readonly DependencyProperty PaletteProperty =
            DependencyProperty.Register("Palette", typeof(Palette), typeof(TemperatureScaleControl), new PropertyMetadata(null));
        /// <summary>
        /// MinTemperature, MaxTemperature, LowRange and HighRange are independent values; nothing
        /// here enforces any order between them, such as LowRange not exceeding HighRange.
        /// </summary>
        public static readonly DependencyProperty MinTemperatureProperty =
            DependencyProperty.Register("MinTemperature", typeof(double), typeof(TemperatureScaleControl), new PropertyMetadata(null));
        public static readonly DependencyProperty MaxTemperatureProperty =
            DependencyProperty.Register("MaxTemperature", typeof(double), typeof(TemperatureScaleControl), new PropertyMetadata(null));
        public static readonly DependencyProperty LowRangeProperty =
            DependencyProperty.Register("LowRange", typeof(double), typeof(TemperatureScaleControl), new PropertyMetadata(null));
        public static readonly DependencyProperty HighRangeProperty =
            DependencyProperty.Register("HighRange", typeof(double), typeof(TemperatureScaleControl), new PropertyMetadata(null));
        public static readonly DependencyProperty SaturationProperty =
            DependencyProperty.Register("Saturation", typeof(Saturation), typeof(TemperatureScaleControl), new PropertyMetadata(null));
        /// <summary>
        /// TemperatureAlarm comes with its own AlarmLowRange and AlarmHighRange, which are stored
        /// apart from LowRange and HighRange and never derived from them.
        /// </summary>
        public static readonly DependencyProperty TemperatureAlarmProperty =
            DependencyProperty.Register("TemperatureAlarm", typeof(TemperatureAlarm), typeof(TemperatureScaleControl), new PropertyMetadata(null));
        public static readonly DependencyProperty AlarmLowRangeProperty =
            DependencyProperty.Register("AlarmLowRange", typeof(double), typeof(TemperatureScaleControl), new PropertyMetadata(null));
        public static readonly DependencyProperty AlarmHighRangeProperty =
            DependencyProperty.Register("AlarmHighRange", typeof(double), typeof(TemperatureScaleControl), new PropertyMetadata(null));

        static TemperatureScaleControl()
        {
            // Without this override the control would not pick up a template keyed by its own
            // type, and since it has no visuals of its own it would show nothing.
            DefaultStyleKeyProperty.OverrideMetadata(typeof(TemperatureScaleControl), new FrameworkPropertyMetadata(typeof(TemperatureScaleControl)));
        }

        /// <summary>
        /// No template parts are looked up, so the template may contain any elements and none is
        /// required.
        /// </summary>
        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();
        }

        /// <summary>
        /// Bindings, styles and XAML set these values through the dependency property system
        /// without calling the CLR wrappers, so logic added to a getter or setter here would be
        /// skipped; reactions to changes belong in a PropertyChangedCallback in the registration.
        /// </summary>
        public Palette Palette
        {
            get
            {
                return (Palette)GetValue(PaletteProperty);
            }
            set
            {
                SetValue(PaletteProperty, value);
            }
        }

        public double MinTemperature
        {
            get
            {
                return (double)GetValue(MinTemperatureProperty);
            }
            set
            {
                SetValue(MinTemperatureProperty, value);
            }
        }

        public double MaxTemperature
        {
            get
            {
                return (double)GetValue(MaxTemperatureProperty);
            }
            set
            {
                SetValue(MaxTemperatureProperty, value);
            }
        }

        public double LowRange
        {
            get
            {
                return (double)GetValue(LowRangeProperty);
            }
            set
            {
                SetValue(LowRangeProperty, value);
            }
        }

        public double HighRange
        {
            get
            {
                return (double)GetValue(HighRangeProperty);
            }
            set
            {
                SetValue(HighRangeProperty, value);
            }
        }

        public Saturation Saturation
        {
            get
            {
                return (Saturation)GetValue(SaturationProperty);
            }
            set
            {
                SetValue(SaturationProperty, value);
            }
        }

        public TemperatureAlarm TemperatureAlarm
        {
            get
            {
                return (TemperatureAlarm)GetValue(TemperatureAlarmProperty);
            }
            set
            {
                SetValue(TemperatureAlarmProperty, value);
            }
        }


        public double AlarmLowRange
        {
            get
            {
                return (double)GetValue(AlarmLowRangeProperty);
            }
            set
            {
                SetValue(AlarmLowRangeProperty, value);
            }
        }

        public double AlarmHighRange
        {
            get
            {
                return (double)GetValue(AlarmHighRangeProperty);
            }
            set
            {
                SetValue(AlarmHighRangeProperty, value);
            }
        }
    }
}
