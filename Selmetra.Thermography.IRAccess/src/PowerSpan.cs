using System;

namespace Selmetra.Thermography.IRAccess
{
	/// <summary>
	/// This class is intended to hold the difference between two power locations.
	/// </summary>
	public class PowerSpan
	{
		#region Fields...
		private int _powerDelta;
		private const string defaultToStringFormat = "F1";
        #endregion
        #region Events...
        /// <summary>
		/// Called when the underlying data changes.
		/// </summary>
		public event EventHandler PowerSpanChanged;
		#endregion

		/// <summary>
		/// The power difference.
		/// </summary>
		public int PowerDelta
		{
            get{return _powerDelta;}
			set
			{ 
                // PowerDelta is an int, so any change of 1 or more is stored and raises the
                // event.
                if (_powerDelta != value)
				{
                    _powerDelta = value;

                    if (PowerSpanChanged != null)
                        PowerSpanChanged(this, new EventArgs());
				}
			}
		}


		/// <summary>
		/// Create a deep copy of ourselves.
		/// </summary>
        public PowerSpan Clone { get { return new PowerSpan(this); } }


        #region Constructors
		public PowerSpan() { }
		
		/// <summary>
		/// Writes the field directly, so even a delta of 1 is kept and no event is raised.
		/// </summary>
		public PowerSpan(int PowerSpan) : this() { _powerDelta = PowerSpan; }

        public PowerSpan(PowerSpan ts) : this() { _powerDelta = ts.PowerDelta; }

		/// <summary>
		/// Goes through the setter, so a delta that differs is copied and raises the event.
		/// </summary>
		public void CopyFrom(PowerSpan ts) { PowerDelta = ts.PowerDelta; }
		#endregion

		#region Operator overloads.
		public static PowerSpan operator +(PowerSpan ts1, PowerSpan ts2) 
		{ 
            // An object initializer uses the setter on a zero delta, so a result of 1 or -1 is
            // kept.
            return new PowerSpan{ PowerDelta = ts1.PowerDelta + ts2.PowerDelta }; 
		}
		
		public static PowerSpan operator *(PowerSpan ts, int scalar) 
		{ 
			return new PowerSpan{ PowerDelta = ts.PowerDelta * scalar }; 
		}

		public static PowerSpan operator *(int scalar, PowerSpan ts) 
		{ 
			return ts * scalar; 
		}
		
		public static PowerSpan operator /(PowerSpan ts, int scalar) 
		{ 
			// Integer division rounds toward zero, e.g. 9 / 2 gives 4; a scalar of zero throws
			// DivideByZeroException.
			return new PowerSpan { PowerDelta = ts.PowerDelta / scalar };
		}

		public static double operator /(PowerSpan ts1, PowerSpan ts2) 
		{ 
			// Unlike the int division, this gives a double, e.g. 9 / 2 gives 4.5; a zero divisor
			// gives infinity or NaN instead of throwing.
			return (double)ts1.PowerDelta / (double)ts2.PowerDelta; 
		}

		public static bool operator >(PowerSpan ts1, PowerSpan ts2) 
		{ 
			return ts1.PowerDelta > ts2.PowerDelta; 
		}

		public static bool operator <(PowerSpan ts1, PowerSpan ts2) 
		{ 
			return ts1.PowerDelta < ts2.PowerDelta; 
		}

		public static bool operator >=(PowerSpan ts1, PowerSpan ts2) 
		{ 
			return ts1.PowerDelta >= ts2.PowerDelta; 
		}

		public static bool operator <=(PowerSpan ts1, PowerSpan ts2) 
		{ 
			return ts1.PowerDelta <= ts2.PowerDelta; 
		}
		#endregion

        /// <summary>
        /// The hash is by reference while the comparison operators compare values.
        /// </summary>
        public override int GetHashCode() { return base.GetHashCode(); }

        public override String ToString() { return ToString(defaultToStringFormat); }

        public string ToString(string format)
        {
            return PowerDelta.ToString(format);
        }
    }
}
