/*
 * Holds the inputs for a temperature range display as WPF dependency properties: a palette, a
 * saturation, a temperature alarm, six range values and an alarm colour, so that templates and
 * bindings can read them. Each property is registered once in the static constructor and exposed
 * through a wrapper that calls only GetValue or SetValue. The class adds no logic of its own; any
 * drawing comes from the style selected by the default style key.
 */
using Selmetra.Controls.IrAnalysis.Models;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace Selmetra.Controls.IrAnalysis.Controls
{
    public class TemperatureRangeControl : Control
    {
        /// <summary>
        /// These are assigned in the static constructor, which runs before any instance is created,
        /// so every wrapper below can use them.
        /// </summary>
        public static readonly DependencyProperty PaletteProperty;
        public static readonly DependencyProperty SaturationProperty;
        public static readonly DependencyProperty TemperatureAlarmProperty;
        public static readonly DependencyProperty MinRangeProperty;
        public static readonly DependencyProperty MaxRangeProperty;
        public static readonly DependencyProperty LowRangeProperty;
        public static readonly DependencyProperty HighRangeProperty;
        public static readonly DependencyProperty AlarmLowRangeProperty;
        public static readonly DependencyProperty AlarmHighRangeProperty;
        public static readonly DependencyProperty AlarmColorProperty;

        static TemperatureRangeControl()
        {
            // Each registration names a property, sets its value type and sets the owner type.
            // Bindings and styles reach the property by the name string, so it must match the
            // wrapper property's name.
            PaletteProperty = DependencyProperty.Register("Palette", typeof(Palette), typeof(TemperatureRangeControl), new PropertyMetadata(null));
            SaturationProperty = DependencyProperty.Register("Saturation", typeof(Saturation), typeof(TemperatureRangeControl), new PropertyMetadata(null));
            TemperatureAlarmProperty = DependencyProperty.Register("TemperatureAlarm", typeof(TemperatureAlarm), typeof(TemperatureRangeControl), new PropertyMetadata(null));
            MinRangeProperty = DependencyProperty.Register("MinRange", typeof(double), typeof(TemperatureRangeControl), new PropertyMetadata(null));
            MaxRangeProperty = DependencyProperty.Register("MaxRange", typeof(double), typeof(TemperatureRangeControl), new PropertyMetadata(null));
            LowRangeProperty = DependencyProperty.Register("LowRange", typeof(double), typeof(TemperatureRangeControl), new PropertyMetadata(null));
            HighRangeProperty = DependencyProperty.Register("HighRange", typeof(double), typeof(TemperatureRangeControl), new PropertyMetadata(null));
            AlarmLowRangeProperty = DependencyProperty.Register("AlarmLowRange", typeof(double), typeof(TemperatureRangeControl), new PropertyMetadata(null));
            AlarmHighRangeProperty = DependencyProperty.Register("AlarmHighRange", typeof(double), typeof(TemperatureRangeControl), new PropertyMetadata(null));
            AlarmColorProperty = DependencyProperty.Register("AlarmColor", typeof(System.Windows.Media.Color), typeof(TemperatureRangeControl), new PropertyMetadata(null));

            // Makes WPF look up a style keyed by this type, normally from the theme dictionary.
            // Without it the control would take the plain Control style and show no visual tree.
            DefaultStyleKeyProperty.OverrideMetadata(typeof(TemperatureRangeControl), new FrameworkPropertyMetadata(typeof(TemperatureRangeControl)));
        }

        /// <summary>
        /// Only calls the base. No template parts are looked up, so the template is free to contain
        /// any elements.
        /// </summary>
        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();
        }

        public Palette Palette
        {
            get { return (Palette)GetValue(PaletteProperty); }
            set { SetValue(PaletteProperty, value); }
        }

        public Saturation Saturation
        {
            get { return (Saturation)GetValue(SaturationProperty); }
            set { SetValue(SaturationProperty, value); }
        }

        public TemperatureAlarm TemperatureAlarm
        {
            get { return (TemperatureAlarm)GetValue(TemperatureAlarmProperty); }
            set { SetValue(TemperatureAlarmProperty, value); }
        }

        /// <summary>
        /// Bindings write through SetValue directly, not through this setter, so any validation or
        /// side effect added to the wrapper would be bypassed.
        /// </summary>
        public double MinRange
        {
            // The stored object is unboxed to double, so any value held in the property has to be
            // a boxed double or the cast throws.
            get { return (double)GetValue(MinRangeProperty); }
            set { SetValue(MinRangeProperty, value); }
        }

        public double MaxRange
        {
            get { return (double)GetValue(MaxRangeProperty); }
            set { SetValue(MaxRangeProperty, value); }
        }

        public double LowRange
        {
            get { return (double)GetValue(LowRangeProperty); }
            set { SetValue(LowRangeProperty, value); }
        }

        public double HighRange
        {
            get { return (double)GetValue(HighRangeProperty); }
            set { SetValue(HighRangeProperty, value); }
        }

        public double AlarmLowRange
        {
            get { return (double)GetValue(AlarmLowRangeProperty); }
            set { SetValue(AlarmLowRangeProperty, value); }
        }

        public double AlarmHighRange
        {
            get { return (double)GetValue(AlarmHighRangeProperty); }
            set { SetValue(AlarmHighRangeProperty, value); }
        }

        /// <summary>
        /// The colour is a value type, so the getter's cast unboxes the value that was stored.
        /// </summary>
        public System.Windows.Media.Color AlarmColor
        {
            get { return (System.Windows.Media.Color)GetValue(AlarmColorProperty); }
            set { SetValue(AlarmColorProperty, value); }
        }
    }
}
