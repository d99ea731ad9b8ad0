using System;
using System.Text;
using Selmetra.Thermography.IRAccess.Language;

namespace Selmetra.Thermography.IRAccess
{
	/// <summary>
	/// Holds a range of power values described by min, max, level and span.
	/// </summary>
	public class PowerRange
	{
		#region Fields...
		private Power min;
		private Power max;

		private Power level;
		private PowerSpan span;
		/// <summary>
		/// Set while SetMinMaxValues writes both ends, so the handlers do not push one end into the
		/// other between the two writes.
		/// </summary>
		private bool settingMinAndMax;

		/// <summary>
		/// These re-entry guards stop min, max, level and span from recursing when each one updates
		/// the others.
		/// </summary>
		private bool handlingMinChanged;
		private bool handlingMaxChanged;
		private bool handlingLevelChanged;
		private bool handlingSpanChanged;

		/// <summary>
		/// This is a counter, not a flag, so nested holds release events only when the outermost
		/// hold ends.
		/// </summary>
		private int holdAndCombineEventsFlagCount;
		private bool eventBeingHeld;
		private bool uninitialized = true;
		#endregion

		/// <summary>
		/// Called when the PowerRange properties Min/Max/Span/Level change.
		/// </summary>
        public event EventHandler PowerRangeChanged;

		/// <summary>
		/// Reflect that the range still holds no data.
		/// </summary>
		public bool Uninitialized { get { return uninitialized; } }

		/// <summary>
		/// The low end of the held power range.
		/// </summary>
		public Power Min { get { return min; } }

		/// <summary>
		/// The high end of the held power range
		/// </summary>
		public Power Max { get { return max; } }

		/// <summary>
		/// The center of the power range.
		/// </summary>
		public Power Level { get { return level; } }

		/// <summary>
		/// The size of the power range.
		/// </summary>
		public PowerSpan Span { get { return span; } }

		/// <summary>
		/// Fire the changed event or not.
		/// </summary>
		public bool HoldAndCombineEvents
		{
			get { return holdAndCombineEventsFlagCount > 0; }
			set
			{
				// Each true must be paired with a false; extra falls are clamped at zero.
				if (value)
					holdAndCombineEventsFlagCount++;
				else
					holdAndCombineEventsFlagCount = Math.Max(0, holdAndCombineEventsFlagCount - 1);

				// A single combined event is raised when the last hold ends, and only if something
				// changed during the hold.
				if (!HoldAndCombineEvents && eventBeingHeld)
					FireThisChangedEvent();
			}
		}

		/// <summary>
		/// Return a copy of this object.
		/// </summary>
		public PowerRange Clone { get { return new PowerRange(this); } }

		#region Constructors...
		/// <summary>
		/// Construct a minmax with no range.
		/// </summary>
		public PowerRange()
		{
			min = new Power();
			max = new Power();
			level = new Power();
			span = new PowerSpan();

			min.PowerChanged += new EventHandler(min_PowerChanged);
			max.PowerChanged += new EventHandler(max_PowerChanged);
			level.PowerChanged += new EventHandler(level_PowerChanged);
			span.PowerSpanChanged += new EventHandler(span_PowerSpanChanged);
		}

		/// <summary>
		/// Construct a minmax with a range.
		/// </summary>
		public PowerRange(int initialMinPower, int initialMaxPower)
			: this()
		{
			SetMinMaxValues(initialMinPower, initialMaxPower);
		}

		/// <summary>
		/// Construct a minmax with a range.
		/// </summary>
		public PowerRange(Power initialMinPower, Power initialMaxPower)
			: this()
		{
			SetMinMaxValues(initialMinPower, initialMaxPower);
		}

		/// <summary>
		/// Construct a minmax with a range.
		/// </summary>
		public PowerRange(PowerRange tr)
			: this()
		{
			CopyFrom(tr);
		}
		#endregion

		/// <summary>
		/// Set the min and max with these parameters.
		/// Correct if they are out of order.
		/// </summary>
		public void SetMinMaxValues(int newMinPower, int newMaxPower)
		{
			// Holding events makes the two writes and any level and span updates raise one
			// PowerRangeChanged at the end.
			HoldAndCombineEvents = true;
			settingMinAndMax = true;

			// Arguments in the wrong order are swapped, e.g. (50, 10) gives Min 10 and Max 50.
			Min.PowerValue = Math.Min(newMinPower, newMaxPower);
			Max.PowerValue = Math.Max(newMinPower, newMaxPower);

			settingMinAndMax = false;
			uninitialized = false;
			HoldAndCombineEvents = false;
		}

		/// <summary>
		/// Set the min and max with these parameters.
		/// Correct if they are out of order.
		/// </summary>
		public void SetMinMaxValues(Power newMinPower, Power newMaxPower)
		{
			SetMinMaxValues(
			    newMinPower.PowerValue,
			    newMaxPower.PowerValue);
		}

		/// <summary>
		/// Set the min and max with these parameters.
		/// Correct if they are out of order.
		/// </summary>
		public void SetMinMaxValues(PowerRange tr)
		{
            SetMinMaxValues(
                tr.Min.PowerValue,
                tr.Max.PowerValue);
		}

		/// <summary>
		/// Handle min/max/level/span changes
		/// </summary>
		private void min_PowerChanged(object sender, EventArgs e)
		{
			if (!handlingMinChanged)
			{
				handlingMinChanged = true;
				HoldAndCombineEvents = true;

				// When Min alone rises above Max, Max is moved up to match; the copy raises no
				// event because CopyFrom skips the setter.
				if (!settingMinAndMax && Min > Max)
					Max.CopyFrom(Min);

				OnMinOrMaxChanged();

				HoldAndCombineEvents = false;
				handlingMinChanged = false;
			}
		}

		/// <summary>
		/// Handle min/max/level/span changes
		/// </summary>
		private void max_PowerChanged(object sender, EventArgs e)
		{
			if (!handlingMaxChanged)
			{
				handlingMaxChanged = true;
				HoldAndCombineEvents = true;

				// When Max alone drops below Min, Min is moved down to match.
				if (!settingMinAndMax && Max < Min)
                    Min.CopyFrom(Max);

				OnMinOrMaxChanged();

				HoldAndCombineEvents = false;
				handlingMaxChanged = false;
			}
		}

		/// <summary>
		/// Handle min/max/level/span changes
		/// </summary>
		private void OnMinOrMaxChanged()
		{
			HoldAndCombineEvents = true;

			// Span and level are derived only when the change did not start from them, which
			// prevents a feedback loop.
			if (!handlingLevelChanged && !handlingSpanChanged)
			{
				span.CopyFrom(Max - Min);
				// Integer halving rounds toward zero, e.g. Min 10 and Max 15 give a span of 5 and
				// a level of 12.
				level.CopyFrom(Min + (Span / 2));
			}

			FireThisChangedEvent();

			HoldAndCombineEvents = false;
		}

		/// <summary>
		/// Handle min/max/level/span changes
		/// </summary>
		private void level_PowerChanged(object sender, EventArgs e)
		{
			if (!handlingLevelChanged)
			{
				handlingLevelChanged = true;
				OnLevelOrSpanChanged();
				handlingLevelChanged = false;
			}
		}

		/// <summary>
		/// Handle min/max/level/span changes
		/// </summary>
		private void span_PowerSpanChanged(object sender, EventArgs e)
		{
			if (!handlingSpanChanged)
			{
				handlingSpanChanged = true;
				OnLevelOrSpanChanged();
				handlingSpanChanged = false;
			}
		}

		/// <summary>
		/// Handle min/max/level/span changes
		/// </summary>
		private void OnLevelOrSpanChanged()
		{
			HoldAndCombineEvents = true;

			// Negative spans are clamped to zero. This assignment raises the span event again, but
			// the re-entry guard blocks it.
			if (Span.PowerDelta < 0)
                Span.PowerDelta = 0;

			if (!handlingMinChanged && !handlingMaxChanged)
				SetMinMaxValues(Level - (Span / 2), Level + (Span / 2));

			FireThisChangedEvent();

			HoldAndCombineEvents = false;
		}

		/// <summary>
		/// Handle the firing of events with HoldAndCombineEvents in mind.
		/// </summary>
		private void FireThisChangedEvent()
		{
            if (PowerRangeChanged != null)
			{
				// While a hold is active the event is only marked as pending, to be fired once
				// when the hold ends.
				if (!HoldAndCombineEvents)
				{
					eventBeingHeld = false;
                    PowerRangeChanged(this, new EventArgs());
				}
				else
				{
					eventBeingHeld = true;
				}
			}
		}

		/// <summary>
		/// Render this range as a string without clip or approximate indicators.
		/// </summary>
		public override String ToString()
        {
            // Unlike ToString(format), this overload does not return an empty string for an
            // uninitialized range.
            string format = Power.DisplayPrecisionFormatString;
            return MakeRangeString(Min.ToString(format), Max.ToString(format));
        }

		/// <summary>
		/// Render this range as a string without clip or approximate indicators.
		/// </summary>
		public String ToString(string format)
		{
			if (Uninitialized)
				return string.Empty;
			return MakeRangeString(Min.ToString(format), Max.ToString(format));
		}

		/// <summary>
		/// Makes the string representing the range.
		/// </summary>
		/// <param name="min">The min power</param>
		/// <param name="max">The max power</param>
		/// <returns>A pretty string that represents "<paramref name="min"/> .. <paramref name="max"/>" in the current culture.</returns>
		private static String MakeRangeString(string min, string max)
		{
			string format = LanguageLookup.GetString("POWER_RANGE_FORMAT");

			// This english default is here to make unit tests that don't
			// have languages loaded work.
			if (string.IsNullOrEmpty(format))
				return min + " .. " + max;

			// The localized pattern takes the minimum at "%1" and the maximum at "%2".
			return format.Replace("%1", min).Replace("%2", max);
		}

		/// <summary>
		/// Copy the given range into this one.
		/// Inform listeners that something happened.
		/// </summary>
		public void CopyFrom(PowerRange tr)
		{
			SetMinMaxValues(tr);
		}

		/// <summary>
		/// Constrain both ends of this PowerRange.
		/// </summary>
		public void Constrain(PowerRange constraint)
		{
			// The hold merges the two clamp changes into at most one event.
			HoldAndCombineEvents = true;

			int oldMinValue = Min.PowerValue;
			int oldMaxValue = Max.PowerValue;

			Min.Constrain(constraint);
			Max.Constrain(constraint);

			// The guard keeps the span update from resetting the ends around the old level.
			if (Min.PowerValue != oldMinValue || Max.PowerValue != oldMaxValue)
			{
				handlingMinChanged = true;
				OnMinOrMaxChanged();
				handlingMinChanged = false;
			}

			HoldAndCombineEvents = false;
		}

		/// <summary>
		/// Return whether or not the given power is covered by
		/// this range.
		/// </summary>
		public bool Contains(Power t)
		{
			// Both ends are inclusive.
			return (Min <= t) && (Max >= t);
		}

		/// <summary>
		/// Return whether or not the given power range is entirely covered by
		/// this range.
		/// </summary>
		public bool Contains(PowerRange tr)
		{
			return (Contains(tr.Min) && Contains(tr.Max));
		}
	}
}
