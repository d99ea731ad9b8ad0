/*
 * Holds the settings of a colour temperature alarm: mode, which side of the thresholds triggers,
 * the threshold range and the isotherm colour. It raises TemperatureAlarmChanged when any of them
 * changes. The alarm owns its threshold range and subscribes to that range's change event in the
 * constructor, so edits made through MinThreshold, MaxThreshold or directly on the returned range
 * reach the same event. Static Convert overloads map between the range-selection enum and the
 * protocol-buffer TEMP_ALARM_MODE enum for serialization.
 */
using System;
using System.Drawing;

using Selmetra.Thermography.IRAccess.ProtocolBuffers;

namespace Selmetra.Thermography.IRAccess
{
	public class TemperatureAlarm
	{
		#region Class Members
		private ColorAlarmRangeSelection alarmRange;
		/// <summary>
		/// Starts at 0..0 °C. It is only ever updated in place, never replaced, so the subscription
		/// made in the constructor stays attached.
		/// </summary>
		private TemperatureRange temperatureRange = new TemperatureRange(TemperatureUnit.Celsius, 0.0, 0.0);
		private Color isothermColor;
		private ColorAlarmMode alarmMode;

		#region Serialization helper routines
		/// <summary>
		/// Any value not listed falls back to TEMP_ALARM_DISABLED.
		/// </summary>
		public static TEMP_ALARM_MODE Convert(ColorAlarmRangeSelection alarmMode)
		{
			TEMP_ALARM_MODE mode = TEMP_ALARM_MODE.TEMP_ALARM_DISABLED;
			switch (alarmMode) {
				case ColorAlarmRangeSelection.AlarmAboveThreshold: mode = TEMP_ALARM_MODE.TEMP_ALARM_ENABLED_ABOVE_MAX_THRESHOLD; break;
				case ColorAlarmRangeSelection.AlarmBelowThreshold: mode = TEMP_ALARM_MODE.TEMP_ALARM_ENABLED_BELOW_MIN_THRESHOLD; break;
				case ColorAlarmRangeSelection.AlarmInsideRange: mode = TEMP_ALARM_MODE.TEMP_ALARM_ENABLED_BETWEEN_MIN_MAX_THRESHOLDS; break;
				case ColorAlarmRangeSelection.AlarmOutsideRange: mode = TEMP_ALARM_MODE.TEMP_ALARM_ENABLED_OUTSIDE_MIN_MAX_THRESHOLDS; break;
				case ColorAlarmRangeSelection.AlarmDewPoint: mode = TEMP_ALARM_MODE.TEMP_ALARM_DEWPOINT; break;
			}
			return mode;
		}
		/// <summary>
		/// Not a strict inverse. TEMP_ALARM_DISABLED and the between-thresholds mode both read back
		/// as AlarmInsideRange, and any unlisted value does too.
		/// </summary>
		public static ColorAlarmRangeSelection Convert(TEMP_ALARM_MODE alarmMode)
		{
			ColorAlarmRangeSelection mode = ColorAlarmRangeSelection.AlarmInsideRange;
			switch (alarmMode) {
				case TEMP_ALARM_MODE.TEMP_ALARM_DISABLED: mode = ColorAlarmRangeSelection.AlarmInsideRange; break;
				case TEMP_ALARM_MODE.TEMP_ALARM_ENABLED_ABOVE_MAX_THRESHOLD: mode = ColorAlarmRangeSelection.AlarmAboveThreshold; break;
				case TEMP_ALARM_MODE.TEMP_ALARM_ENABLED_BELOW_MIN_THRESHOLD: mode = ColorAlarmRangeSelection.AlarmBelowThreshold; break;
				case TEMP_ALARM_MODE.TEMP_ALARM_ENABLED_BETWEEN_MIN_MAX_THRESHOLDS: mode = ColorAlarmRangeSelection.AlarmInsideRange; break;
				case TEMP_ALARM_MODE.TEMP_ALARM_ENABLED_OUTSIDE_MIN_MAX_THRESHOLDS: mode = ColorAlarmRangeSelection.AlarmOutsideRange; break;
				case TEMP_ALARM_MODE.TEMP_ALARM_DEWPOINT: mode = ColorAlarmRangeSelection.AlarmDewPoint; break;
			}
			return mode;
		}
		#endregion

		#endregion

		#region Public interface (mostly property accessors)

		#region Events

		public event EventHandler TemperatureAlarmChanged;

		#endregion

		#region Properties

		/// <summary>
		/// Like the other setters, this raises the event only when the value actually differs.
		/// </summary>
		public ColorAlarmMode AlarmMode
		{
			get { return alarmMode; }
			set
			{
				if (alarmMode != value) {
					alarmMode = value;
					SendChangedEvent();
				}
			}
		}

		/// <summary>
		/// Does nothing when no handler is attached.
		/// </summary>
		protected void SendChangedEvent()
		{
			if (TemperatureAlarmChanged != null) {
				TemperatureAlarmChanged(this, new EventArgs());
			}
		}

		public ColorAlarmRangeSelection AlarmRange
		{
			get { return alarmRange; }
			set
			{
				if (alarmRange != value) {
					alarmRange = value;
					SendChangedEvent();
				}
			}
		}

		/// <summary>
		/// The setter applies only the bounds that matter for the current AlarmRange, so AlarmRange
		/// should be set first. Above-threshold takes only value.Min, below-threshold and dew point
		/// take only value.Max, and inside/outside copy both. Example: with AlarmAboveThreshold on
		/// 0..50, setting 20..30 gives 20..50, and setting 60..70 gives 50..60 because
		/// SetMinMaxValues orders the pair. A change can also arrive through threshold_Changed, so
		/// listeners may be notified more than once.
		/// </summary>
		public TemperatureRange ThresholdValues
		{
			get { return temperatureRange; }
			set
			{
				bool changed = false;
				Temperature minThreshold = temperatureRange.Min;
				Temperature maxThreshold = temperatureRange.Max;
				switch (AlarmRange) {
					case ColorAlarmRangeSelection.AlarmAboveThreshold:
						if (minThreshold != value.Min) {
							minThreshold = value.Min;
							temperatureRange.SetMinMaxValues(minThreshold, this.temperatureRange.Max);
							changed = true;
						}
						break;

					case ColorAlarmRangeSelection.AlarmBelowThreshold:
					case ColorAlarmRangeSelection.AlarmDewPoint:
						if (maxThreshold != value.Max) {
							maxThreshold = value.Max;
							temperatureRange.SetMinMaxValues(temperatureRange.Min, maxThreshold);
							changed = true;
						}
						break;

					case ColorAlarmRangeSelection.AlarmInsideRange:
					case ColorAlarmRangeSelection.AlarmOutsideRange:
						if (temperatureRange != value) {
							temperatureRange.CopyFrom(value);
							changed = true;
						}
						break;
				}
				if (changed) {
					SendChangedEvent();
				}
			}
		}

		/// <summary>
		/// Writes the Celsius value into the range's existing Min object. Ordering against Max and
		/// the alarm's change notification come from the range's own handlers for that object.
		/// </summary>
		public Temperature MinThreshold
		{
			get { return temperatureRange.Min; }
			set { temperatureRange.Min.Celsius = value.Celsius; }
		}

		/// <summary>
		/// Writes into the existing Max object in the same way as MinThreshold.
		/// </summary>
		public Temperature MaxThreshold
		{
			get { return temperatureRange.Max; }
			set { temperatureRange.Max.Celsius = value.Celsius; }
		}

		public Color IsothermColor
		{
			get { return isothermColor; }
			set
			{
				if (isothermColor != value) {
					isothermColor = value;
					SendChangedEvent();
				}
			}
		}

		/// <summary>
		/// Builds a new instance on every read, so two reads never return the same object.
		/// </summary>
		public TemperatureAlarm Clone
		{
			get
			{
				TemperatureAlarm newTempAlarm = new TemperatureAlarm();
				newTempAlarm.CopyFrom(this);
				return newTempAlarm;
			}
		}

		/// <summary>
		/// Copies the mode, the threshold bounds and the range selection. Each setter and the range
		/// copy may raise TemperatureAlarmChanged on this instance while it runs.
		/// </summary>
		public void CopyFrom(TemperatureAlarm i)
		{
			AlarmMode = i.AlarmMode;
			temperatureRange.CopyFrom(i.temperatureRange);
			AlarmRange = i.AlarmRange;
		}
		#endregion

		#region Constructors / Destructor

		public TemperatureAlarm()
		{
			// Forwards every change of the owned range, including direct edits to its Min or Max,
			// as a TemperatureAlarmChanged event.
			temperatureRange.TemperatureRangeChanged += new EventHandler(threshold_Changed);
		}
		#endregion

		#endregion

		#region Private methods

		private void threshold_Changed(object sender, EventArgs e)
		{
			SendChangedEvent();
		}

		#endregion

	}
}
