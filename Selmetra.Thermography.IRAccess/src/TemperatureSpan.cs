/*
 * Holds a temperature difference as one Celsius double and converts to Fahrenheit and Kelvin on
 * each read or write. Every write path, including Fahrenheit, Kelvin, SetAs, CopyFrom and the
 * constructors, ends in the Celsius setter, so its change threshold and TemperatureSpanChanged
 * apply to all of them. The arithmetic operators build new instances through that same setter, and
 * the comparison operators compare the raw Celsius values. The ToString overloads pass down to the
 * format-taking one, with "F1" and Celsius filled in as defaults.
 */
using System;

namespace Selmetra.Thermography.IRAccess
{
    /// <summary>
    /// Temperature difference stored in Celsius. Offsets are not applied, so Kelvin equals Celsius
    /// and Fahrenheit only scales by 9/5.
    /// </summary>
    public class TemperatureSpan
    {
        #region Class constants
        private const TemperatureUnit defaultTemperatureUnit = TemperatureUnit.Celsius;
        private const string defaultToStringFormat = "F1";
        #endregion

        #region Class members

        /// <summary>
        /// Starts at 0 and is written only by the Celsius setter.
        /// </summary>
        private double temperatureSpanC;

        #endregion

        #region Public interface

        #region Events

        public event EventHandler TemperatureSpanChanged;

        #endregion

        #region Properties

        public double Celsius
        {
            get { return temperatureSpanC; }
            // NaN is never stored, because Math.Abs of NaN compared with 0.005 is false. The
            // filter is per write, so many steps of 0.004 never move the value: 10.000 set to
            // 10.004 stays 10.000.
            set
            {
                // Changes of 0.005 or less are ignored and raise no event. This damps float noise
                // and limits event ping-pong with TemperatureRange.
                if (Math.Abs(this.temperatureSpanC - value) > 0.005) {
                    temperatureSpanC = value;
                    if (TemperatureSpanChanged != null) {
                        TemperatureSpanChanged(this, new EventArgs());
                    }
                }
            }
        }


        public double Fahrenheit
        {
            get { return CToF(temperatureSpanC); }
            // Converts before storing, so 18 °F is stored as 10 °C and then goes through the same
            // 0.005 filter.
            set { Celsius = FToC(value); }
        }


        public double Kelvin
        {
            get { return CToK(temperatureSpanC); }
            set { Celsius = KToC(value); }
        }


        public TemperatureSpan Clone
        {
            get { return new TemperatureSpan(this); }
        }

        #endregion

        #region Constructors / Destructor

        /// <summary>
        /// A new span is 0 and has no subscribers.
        /// </summary>
        public TemperatureSpan()
        {
        }


        public TemperatureSpan(TemperatureUnit unit, double temperatureSpan)
            : this()
        {
            // Nothing is subscribed yet during construction, so this initial write raises no
            // event.
            SetAs(unit, temperatureSpan);
        }


        public TemperatureSpan(TemperatureSpan ts)
            : this()
        {
            // Only the value is copied, never the source's subscribers.
            CopyFrom(ts);
        }
        #endregion

        #region Public helper methods
        /// <summary>
        /// An unknown unit returns 0.
        /// </summary>
        public double GetAs(TemperatureUnit unit)
        {
            double result = 0.0;
            switch (unit) {
                case TemperatureUnit.Celsius:
                    result = Celsius;
                    break;
                case TemperatureUnit.Fahrenheit:
                    result = Fahrenheit;
                    break;
                case TemperatureUnit.Kelvin:
                    result = Kelvin;
                    break;
                default:
                    break;
            }
            return result;
        }


        /// <summary>
        /// An unknown unit is ignored and the value is left unchanged.
        /// </summary>
        public void SetAs(TemperatureUnit unit, double temperatureSpan)
        {
            switch (unit) {
                case TemperatureUnit.Celsius:
                    Celsius = temperatureSpan;
                    break;
                case TemperatureUnit.Fahrenheit:
                    Fahrenheit = temperatureSpan;
                    break;
                case TemperatureUnit.Kelvin:
                    Kelvin = temperatureSpan;
                    break;
                default:
                    break;
            }
        }
        #endregion

        #region Copying methods
        public void CopyFrom(TemperatureSpan ts)
        {
           // Because this goes through the setter, the target's event fires only when the values
           // differ by more than 0.005. A difference of 0.005 or less leaves the target's old
           // value in place.
           Celsius = ts.Celsius;
        }
        #endregion

        #region Temperature conversion methods
        /// <summary>
        /// Span conversion only scales, so a 10 °C span is an 18 °F span and not 50.
        /// </summary>
        static private double CToF(double celsiusTemp)
        {
            return celsiusTemp * 9.0 / 5.0;
        }


        static private double CToK(double celsiusTemp)
        {
            return celsiusTemp;
        }


        static private double FToC(double fahrenheitTemp)
        {
            return fahrenheitTemp * 5.0 / 9.0;
        }


        static private double KToC(double kelvinTemp)
        {
            return kelvinTemp;
        }
        #endregion

        #region Temperature *,/,-,+ operators

        /// <summary>
        /// Results are new detached instances with no subscribers.
        /// </summary>
        public static TemperatureSpan operator +(TemperatureSpan ts1, TemperatureSpan ts2)
        {
            // The initializer writes onto a fresh 0, so any result within 0.005 of zero comes out
            // as exactly 0.
            return new TemperatureSpan() { Celsius = ts1.Celsius + ts2.Celsius };
        }


        public static TemperatureSpan operator *(TemperatureSpan ts, double scalar)
        {
            return new TemperatureSpan() { Celsius = ts.Celsius * scalar };
        }


        public static TemperatureSpan operator *(double scalar, TemperatureSpan ts)
        {
            // Delegates to the span-first overload, so both operand orders give the same result.
            return ts * scalar;
        }


        public static TemperatureSpan operator /(TemperatureSpan ts, double scalar)
        {
            // A zero scalar gives Infinity for a nonzero span, which is stored. A zero span
            // divided by zero gives NaN, which the setter rejects, so the result is a span of 0.
            return new TemperatureSpan() { Celsius = ts.Celsius / scalar };
        }

        /// <summary>
        /// Dividing by a zero span gives Infinity or NaN, not an exception.
        /// </summary>
        public static double operator /(TemperatureSpan ts1, TemperatureSpan ts2)
        {
            return (double)(ts1.Celsius / ts2.Celsius);
        }
        #endregion

        #region Temperature comparison operators

        /// <summary>
        /// These compare exact values with no 0.005 tolerance. No == or != is defined, so == on two
        /// spans compares references.
        /// </summary>
        public static bool operator >(TemperatureSpan ts1, TemperatureSpan ts2)
        {
            return (ts1.Celsius > ts2.Celsius);
        }


        public static bool operator <(TemperatureSpan ts1, TemperatureSpan ts2)
        {
            return (ts1.Celsius < ts2.Celsius);
        }


        public static bool operator >=(TemperatureSpan ts1, TemperatureSpan ts2)
        {
            return (ts1.Celsius >= ts2.Celsius);
        }


        public static bool operator <=(TemperatureSpan ts1, TemperatureSpan ts2)
        {
            return (ts1.Celsius <= ts2.Celsius);
        }


        public override int GetHashCode()
        {
            // Keeps the default object hash, so two spans with equal values usually hash
            // differently.
            return base.GetHashCode();
        }
        #endregion

        #region To string methods

        public override string ToString()
        {
            return ToString(defaultTemperatureUnit);
        }


        public string ToString(TemperatureUnit unit)
        {
            // Units are included by default.
            return ToString(unit, true);
        }


        public string ToString(TemperatureUnit unit, bool includeUnits)
        {
            // Uses "F1", so 12.345 °C prints as 12.3 followed by a space and the unit
            // abbreviation. The number is formatted with the current culture, so the decimal
            // separator can differ.
            return ToString(defaultToStringFormat, unit, includeUnits);
        }


        /// <summary>
        /// An unknown unit yields an empty number, followed by the unit text if includeUnits is
        /// set.
        /// </summary>
        public string ToString(string format, TemperatureUnit unit, bool includeUnits)
        {
            string tr = string.Empty;
            switch (unit) {
                case TemperatureUnit.Celsius:
                    // Each case reads through the unit property, so Fahrenheit text is the scaled
                    // value: 10 °C prints as 18.0.
                    tr = Celsius.ToString(format);
                    break;
                case TemperatureUnit.Fahrenheit:
                    tr = Fahrenheit.ToString(format);
                    break;
                case TemperatureUnit.Kelvin:
                    tr = Kelvin.ToString(format);
                    break;
                default:
                    break;
            }
            if (includeUnits) {
                tr += (" " + Temperature.GetUnitAbbreviation(unit));
            }
            return tr;
        }

        #endregion
 
		#endregion
	}
}
