using System;

namespace Selmetra.Thermography.IRAccess
{
	/// <summary>
	/// This class is intended to hold the irradiation power at a single point.
	/// </summary>
	public class Power
	{

		#region Fields...
		/// <summary>
		/// Flag to indicate that the power has not been assigned.
		/// </summary>
		private bool uninitialized = true;

		/// <summary>
		/// The power value contained in this class.
		/// </summary>
        private int _power = Int32.MinValue;

		/// <summary>
		/// The number of digits after the decimal point in the display format.
		/// </summary>
		private static int displayPrecision = 1;

		/// <summary>
		/// The default power range used by this class and its dependents for display.
		/// </summary>
		private const PowerRange defaultAccurateRange = null;

		/// <summary>
		/// The default power range used by this class and its dependents for display.
		/// </summary>
		private const PowerRange defaultApproximateRange = null;

		/// <summary>
		/// The default display mode for chosing to show the unit selection or not.
		/// </summary>
		private const bool defaultShowUnits = true;

		/// <summary>
		/// The string to prefix a value below its display range.
		/// </summary>
		private const string clipLowIndicator = "<";

		/// <summary>
		/// The string to prefix a value above its display range.
		/// </summary>
		private const string clipHighIndicator = ">";

		/// <summary>
		/// The string to prefix a value slightly outside of its accurate display range.
		/// </summary>
		private const string approximateIndicator = "~";
		#endregion

		#region Events...
		/// <summary>
		/// Called when PowerValue is changed.
		/// </summary>
		public event EventHandler PowerChanged;
		#endregion

      

        #region Properties...
        /// <summary>
		/// Return the flag signifying whether this power object has been given a value.
		/// </summary>
		public bool Uninitialized { get { return uninitialized; } }

		/// <summary>
		/// Any precision other than 2 falls through to the default and formats with one decimal, so
		/// 0 or 3 still give "F1".
		/// </summary>
		public static string DisplayPrecisionFormatString
		{
			get
			{
				switch (displayPrecision)
				{
					default:
					case (1): return "F1";
					case (2): return "F2";
				}
			}
		}

		/// <summary>
		/// The number of digits after the decimal point that will be displayed.
		/// </summary>
		public static int DisplayPrecision
		{
			// The precision is static, so setting it changes the display of every Power in the
			// process.
			get { return displayPrecision; }
			set { displayPrecision = value; }
		}

		/// <summary>
        /// The power value.
		/// </summary>
        public int PowerValue
		{
			get { return _power; }
			set
			{
                // Because both sides are int, a change of 1 already passes this test; only an
                // identical value is ignored and raises no event.
                if (_power != value)
				{
                    _power = value;
                    // A new value of Int32.MinValue equals the starting value and leaves the
                    // object uninitialized.
                    uninitialized = false;

                    if (PowerChanged != null)
                        PowerChanged(this, new EventArgs());
				}

			}
		}
		#endregion

		public Power() { }

        /// <summary>
        /// Goes through the setter, so the object counts as initialized unless the value is
        /// Int32.MinValue.
        /// </summary>
        public Power(int Power) : this() { PowerValue = Power; }

		public Power(Power t) : this() { PowerValue = t.PowerValue; }

        /// <summary>
        /// Writes the field directly: no PowerChanged event is raised and the uninitialized flag is
        /// left as it is.
        /// </summary>
        public void CopyFrom(int p) { _power = p; }

        public void CopyFrom(Power p) { _power = p.PowerValue; }

		public Power Clone { get { return new Power(this); } }


        /// <summary>
        /// These conversions are private and no member shown here calls them.
        /// </summary>
        private static double CToF(double celsiusTemp) { return celsiusTemp * 9.0f / 5.0f + 32; }

        private static double CToK(double celsiusTemp) { return celsiusTemp + 273.15f; }

        private static double FToC(double fahrenheitTemp) { return (fahrenheitTemp - 32) * 5.0f / 9.0f; }

        private static double KToC(double kelvinTemp) { return kelvinTemp - 273.15f; }


        public static Power operator +(Power t, PowerSpan ts) { return new Power { PowerValue = t.PowerValue + ts.PowerDelta }; }

		public static Power operator +(PowerSpan ts, Power t) { return t + ts; }


        public static Power operator -(Power t, PowerSpan ts) { return new Power{PowerValue = t.PowerValue - ts.PowerDelta};}

		/// <summary>
		/// Subtracting two Powers gives a span, e.g. 30 - 12 gives a PowerDelta of 18.
		/// </summary>
		public static PowerSpan operator -(Power t1, Power t2) { return new PowerSpan { PowerDelta = t1.PowerValue - t2.PowerValue }; }

		/// <summary>
		/// A span of zero makes the int remainder throw DivideByZeroException.
		/// </summary>
		public static PowerSpan operator %(Power t, PowerSpan ts) { return new PowerSpan { PowerDelta = t.PowerValue % ts.PowerDelta }; }


        public static bool operator > (Power t1, Power t2) { return t1.PowerValue > t2.PowerValue; }

		public static bool operator < (Power t1, Power t2) { return t1.PowerValue < t2.PowerValue; }


        public static bool operator >=(Power t1, Power t2) { return t1.PowerValue >= t2.PowerValue; }

		public static bool operator <=(Power t1, Power t2) { return t1.PowerValue <= t2.PowerValue; }


		/// <summary>
		/// Constrain this power into the constraint range.
		/// </summary>
		public void Constrain(PowerRange constraint)
		{
			if (constraint != null)
			{
				// Clamping uses CopyFrom, so the change raises no PowerChanged event.
				if (this < constraint.Min)
					CopyFrom(constraint.Min);
				else if (this > constraint.Max)
					CopyFrom(constraint.Max);
			}
		}

		/// <summary>
		/// Adds the given span to the power.
		/// </summary>
		public void AddPowerSpan(PowerSpan ts)
		{
			PowerValue += ts.PowerDelta;
		}

		/// <summary>
		/// Subtracts the given span from the power.
		/// </summary>
		public void SubtractPowerSpan(PowerSpan ts)
		{
            PowerValue -= ts.PowerDelta;
		}

        /// <summary>
        /// The hash follows the value, which can change, so an instance may be lost if it is
        /// mutated while held as a hash key.
        /// </summary>
        public override int GetHashCode() { return PowerValue.GetHashCode(); }

        public override string ToString() { return ToString(DisplayPrecisionFormatString); }

        public string ToString(string format)
        {
            // An unset power renders as an empty string rather than the sentinel value.
            if (Uninitialized)
                return String.Empty;

            return PowerValue.ToString(format);

        }

    }
}
