using System;
using System.Drawing;

namespace Selmetra.Thermography.IRAccess
{
	/// <summary>
	/// The PowerAlarm object stores the settings for the power alarm.
	/// A mechanism is provided for sending events to applications that use the alarm setting.
	/// </summary>
	public class PowerAlarm
	{
		#region Events...
		/// <summary>
		/// If the alarm setting changes, then this event will be fired to whom ever is listening.
		/// </summary>
		public event EventHandler PowerAlarmChanged;
		#endregion

		#region Fields...
		private ColorAlarmRangeSelection alarmRange;
		private PowerRange PowerRange;
		private Color isothermColor;
		private ColorAlarmMode alarmMode;
		#endregion

		/// <summary>
		/// The alarm mode.
		/// </summary>
		public ColorAlarmMode AlarmMode
		{
			get { return alarmMode; }
			set
			{
				if (alarmMode != value)
				{
					alarmMode = value;
					SendChangedEvent();
				}
			}
		}

		/// <summary>
		/// Raise the changed event.
		/// </summary>
		protected void SendChangedEvent()
		{
			if (PowerAlarmChanged != null)
				PowerAlarmChanged(this, new EventArgs());
		}

		/// <summary>
		/// An enumeration indicating whether the ThresholdValues, MinThreshold, or MaxThreshold member are meaningful and used to activate the alarm.
		/// </summary>
		public ColorAlarmRangeSelection AlarmRange
		{
			get { return alarmRange; }
			set
			{
				if (alarmRange != value)
				{
					alarmRange = value;
					SendChangedEvent();
				}
			}
		}

		/// <summary>
		/// The PowerRange object that stores the threshold used to activate the alarm based
		/// upon the values in the AlarmRange member.
		/// </summary>
		public PowerRange ThresholdValues
		{
			get { return PowerRange; }
			set
			{
                bool changed = false;
                // These read the current ends of the held range, not the incoming value.
                Power oldMin = PowerRange.Min;
                Power oldMax = PowerRange.Max;

				// Which end is copied depends on AlarmRange, so set AlarmRange before the
				// thresholds.
				switch (AlarmRange)
				{
					case ColorAlarmRangeSelection.AlarmBelowThreshold:
                        // This compares Power references, so a different object holding the same
                        // value still counts as a change.
                        if (oldMin !=value.Min)
						{
                            oldMin = value.Min;
                            PowerRange.SetMinMaxValues(oldMin, PowerRange.Max);
							changed = true;
						}
						break;

					case ColorAlarmRangeSelection.AlarmAboveThreshold:
                        if (oldMax != value.Max)
						{
                            oldMax = value.Max;
                            PowerRange.SetMinMaxValues(PowerRange.Min, oldMax);
							changed = true;
						}
						break;

					case ColorAlarmRangeSelection.AlarmInsideRange:
					case ColorAlarmRangeSelection.AlarmOutsideRange:
                        // This compares references, so a different range object always counts as
                        // changed and is copied.
                        if (PowerRange != value)
						{
                            // The incoming range is copied into the held one, and the held
                            // instance is kept so the threshold_Changed subscription stays
                            // attached.
                            PowerRange.CopyFrom(value);
							changed = true;
						}
						break;
				}


				// The held range also raises its own change event, so listeners may get this event
				// twice for one assignment.
				if (changed)
					SendChangedEvent();
			}
		}

		/// <summary>
		/// The lower threshold value associated with the alarm in the active range.
		/// </summary>
		public Power MinThreshold
		{
            get { return PowerRange.Min; }
            // Only the value is copied, so the held Power object and its event wiring stay in
            // place.
            set { PowerRange.Min.PowerValue = value.PowerValue; }
		}

		/// <summary>
		/// The upper threshold value associated with the alarm in the active range.
		/// </summary>
		public Power MaxThreshold
		{
            get { return PowerRange.Max; }
            set { PowerRange.Max.PowerValue = value.PowerValue; }
		}

		/// <summary>
		/// The Color to use for the Isotherm if the isotherm alarm mode is active.
		/// </summary>
		public Color IsothermColor
		{
			get { return isothermColor; }
			set
			{
				if (isothermColor != value)
				{
					isothermColor = value;
					SendChangedEvent();
				}
			}
		}

		/// <summary>
		/// Clone the power alarm.
		/// </summary>
		public PowerAlarm Clone { get { PowerAlarm cat = new PowerAlarm(); cat.CopyFrom(this); return cat; } }

		/// <summary>
		/// Copy the given alarm into the calling object.
		/// </summary>
		public void CopyFrom(PowerAlarm i)
		{
			// The range is copied before AlarmRange, and the isotherm colour is not copied.
			AlarmMode = i.AlarmMode;
			PowerRange.CopyFrom(i.PowerRange);
			AlarmRange = i.AlarmRange;
		}

		#region Constructors
		/// <summary>
		/// Create a power alarm with an empty threshold range.
		/// </summary>
		public PowerAlarm()
		{
			PowerRange = new PowerRange(0, 0);
			// Forwards every change of the held range as PowerAlarmChanged.
			PowerRange.PowerRangeChanged += new EventHandler(threshold_Changed);
		}
		#endregion

		/// <summary>
		/// The threshold changed event is handled by this method.
		/// The change event of the threshold range causes this method to raise our change event.
		/// </summary>
		/// <param name="sender">The object calling the event</param>
		/// <param name="e">And event args parameter for the call back handler</param>
		private void threshold_Changed(object sender, EventArgs e)
		{
			SendChangedEvent();
		}
	}
}
