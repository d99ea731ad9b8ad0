/*
 * Keeps a temperature range in two linked forms, Min/Max and Level/Span, and keeps them
 * consistent. A change to Min or Max recomputes Span = Max − Min and Level = Min + Span/2. A
 * change to Level or Span rebuilds Min and Max around Level. Reentrancy flags set by each handler
 * stop these updates from bouncing back and forth. HoldAndCombineEvents is a nesting counter that
 * suppresses TemperatureRangeChanged while updates run and raises one combined event when the
 * outermost hold is released. ToString overloads format both bounds through a localized range
 * pattern.
 */
using System;
using System.Text;

using Selmetra.Thermography.IRAccess.Language;

namespace Selmetra.Thermography.IRAccess
{
    public class TemperatureRange
    {
        #region Class constants
        private const TemperatureUnit defaultTemperatureUnit = TemperatureUnit.Celsius;
        #endregion

        #region Class members
        /// <summary>
        /// Cleared by the first SetMinMaxValues call. The ToString overloads that take a format
        /// string or reference ranges return an empty string while it is still set.
        /// </summary>
        private bool uninitialized = true;

        private Temperature min;
        private Temperature max;
        private Temperature level;
        private TemperatureSpan span;

        /// <summary>
        /// True only while SetMinMaxValues writes the two bounds, so the Min and Max handlers skip
        /// their ordering correction in between.
        /// </summary>
        private bool settingMinAndMax;
        /// <summary>
        /// Each flag is set while its handler runs, so a change made by that handler does not
        /// re-enter it. The Min/Max side and the Level/Span side also check these flags to avoid
        /// recomputing each other while the other side is driving.
        /// </summary>
        private bool handlingMinChanged;
        private bool handlingMaxChanged;
        private bool handlingLevelChanged;
        private bool handlingSpanChanged;

        /// <summary>
        /// Nesting depth of holds. Each true increments it, and each false decrements it but never
        /// below zero.
        /// </summary>
        private int holdAndCombineEventsFlagCount;
        /// <summary>
        /// Set when an event was suppressed by a hold, so releasing the last hold raises one event
        /// for all the combined changes.
        /// </summary>
        private bool eventBeingHeld;
        #endregion

        #region Public interface

        #region Events

        public event EventHandler TemperatureRangeChanged;

        #endregion

        #region Properties


        public bool Uninitialized
        {
            get { return uninitialized; }
        }


        public Temperature Min
        {
            get { return min; }
        }

        public Temperature Max
        {
            get { return max; }
        }

        public Temperature Level
        {
            get { return level; }
        }


        public TemperatureSpan Span
        {
            get { return span; }
        }


        /// <summary>
        /// Example: SetMinMaxValues holds (count 1), the Min handler holds again (2), and
        /// OnMinOrMaxChanged holds once more (3). Events requested inside only set eventBeingHeld,
        /// and one TemperatureRangeChanged is raised when the count returns to 0.
        /// </summary>
        public bool HoldAndCombineEvents
        {
           get { return (holdAndCombineEventsFlagCount > 0); }
           set
           {
              if (value) {
                 ++holdAndCombineEventsFlagCount;
              }
              else {
                 // Extra releases are clamped at zero. A release while nothing is held still fires
                 // any pending event.
                 holdAndCombineEventsFlagCount = Math.Max(0, holdAndCombineEventsFlagCount-1);
              }
              if (!HoldAndCombineEvents && eventBeingHeld) {
                 FireThisChangedEvent();
              }
           }
        }


        public TemperatureRange Clone
        {
            get { return new TemperatureRange(this); }
        }

        #endregion

        #region Constructors / Destructor

        /// <summary>
        /// Leaves the range uninitialized. The four subscriptions made here are what keep Min/Max
        /// and Level/Span in step.
        /// </summary>
        public TemperatureRange()
        {
            min = new Temperature();
            max = new Temperature();
            level = new Temperature();
            span = new TemperatureSpan();

            min.TemperatureChanged += new EventHandler(min_TemperatureChanged);
            max.TemperatureChanged += new EventHandler(max_TemperatureChanged);

            level.TemperatureChanged += new EventHandler(level_TemperatureChanged);
            span.TemperatureSpanChanged += new EventHandler(span_TemperatureSpanChanged);
        }


        public TemperatureRange(TemperatureUnit unit, double initialMinTemperature, double initialMaxTemperature)
            : this()
        {
            SetMinMaxValues(unit, initialMinTemperature, initialMaxTemperature);
        }


        public TemperatureRange(Temperature initialMinTemperature, Temperature initialMaxTemperature)
            : this()
        {
            SetMinMaxValues(initialMinTemperature, initialMaxTemperature);
        }

        public TemperatureRange(TemperatureRange tr)
            : this()
        {
            CopyFrom(tr);
        }
        #endregion

        #region Public helper methods
        /// <summary>
        /// Sorts the pair first, so (50, 10) stores Min 10 and Max 50. The hold makes the two bound
        /// writes and the Level/Span recompute they cause produce at most one event, raised when
        /// the outermost hold is released.
        /// </summary>
        public void SetMinMaxValues(TemperatureUnit unit, double newMinTemperature, double newMaxTemperature)
        {
           HoldAndCombineEvents = true;
           settingMinAndMax = true;
           Min.SetAs(unit, Math.Min(newMinTemperature, newMaxTemperature));
           Max.SetAs(unit, Math.Max(newMinTemperature, newMaxTemperature));
           settingMinAndMax = false;
           uninitialized = false;
           HoldAndCombineEvents = false;
        }

        /// <summary>
        /// Reads both inputs in Celsius and stores them with the Celsius default unit.
        /// </summary>
        public void SetMinMaxValues(Temperature newMinTemperature, Temperature newMaxTemperature)
        {
            SetMinMaxValues(defaultTemperatureUnit, newMinTemperature.Celsius, newMaxTemperature.Celsius);
        }

        public void SetMinMaxValues(TemperatureRange tr)
        {
            SetMinMaxValues(defaultTemperatureUnit, tr.Min.Celsius, tr.Max.Celsius);
        }
        #endregion

        #endregion

        #region Private methods

        #region Temperature event handling methods
        private void min_TemperatureChanged(object sender, EventArgs e)
        {
            if (!handlingMinChanged){
                handlingMinChanged = true;
                HoldAndCombineEvents = true;
                // If Min rises above Max outside SetMinMaxValues, Max is raised to match. For
                // example, setting Min to 60 on 10..50 gives 60..60.
                if (!settingMinAndMax && this.Min > this.Max){
                    this.Max.CopyFrom(this.Min);
                }
                OnMinOrMaxChanged();
                HoldAndCombineEvents = false;
                handlingMinChanged = false;
            }
        }

        private void max_TemperatureChanged(object sender, EventArgs e)
        {
            if (!handlingMaxChanged){
                handlingMaxChanged = true;
                HoldAndCombineEvents = true;
                // Mirror of the Min rule. For example, setting Max to 5 on 10..50 gives 5..5.
                if (!settingMinAndMax && this.Max < this.Min){
                    this.Min.CopyFrom(this.Max);
                }
                OnMinOrMaxChanged();
                HoldAndCombineEvents = false;
                handlingMaxChanged = false;
            }
        }

        /// <summary>
        /// Recomputes Level and Span unless the change came from Level or Span. Example: 10..50
        /// gives Span 40 and Level 30.
        /// </summary>
        private void OnMinOrMaxChanged()
        {
            HoldAndCombineEvents = true;
            if (!handlingLevelChanged && !handlingSpanChanged){
                this.span.CopyFrom(this.Max - this.Min);
                this.level.CopyFrom(this.Min + this.Span / 2.0);
            }
            FireThisChangedEvent();
            HoldAndCombineEvents = false;
        }
        #endregion

        #region Span event handling methods
        private void level_TemperatureChanged(object sender, EventArgs e)
        {
            if (!handlingLevelChanged){
                handlingLevelChanged = true;
                OnLevelOrSpanChanged();
                handlingLevelChanged = false;
            }
        }


        private void span_TemperatureSpanChanged(object sender, EventArgs e)
        {
            if (!handlingSpanChanged){
                handlingSpanChanged = true;
                OnLevelOrSpanChanged();
                handlingSpanChanged = false;
            }
        }

        private void OnLevelOrSpanChanged()
        {
            HoldAndCombineEvents = true;
            // A negative span is clamped to zero before Min and Max are rebuilt.
            if (Span.Celsius < 0){
                Span.Celsius = 0;
            }
            if (!handlingMinChanged && !handlingMaxChanged){
                // Example: Level 30 and Span 40 give 10..50. Because a Level or Span flag is set,
                // the Min/Max handlers triggered by this call leave Level and Span alone.
                SetMinMaxValues(this.Level - this.Span / 2.0, this.Level + this.Span / 2.0);
            }
            FireThisChangedEvent();
            HoldAndCombineEvents = false;
        }
        #endregion

        /// <summary>
        /// With no subscribers nothing is recorded, so a hold released later fires nothing for
        /// changes made now.
        /// </summary>
        private void FireThisChangedEvent()
        {
           if (TemperatureRangeChanged != null) {
              if (!HoldAndCombineEvents) {
                 eventBeingHeld = false;
                 TemperatureRangeChanged(this, new EventArgs());
              }
              else {
                 eventBeingHeld = true;
              }
           }
        }
        #endregion

        #region To string methods

        /// <summary>
        /// Unlike the overloads that take a format string or reference ranges, this one and the
        /// next two do not check Uninitialized.
        /// </summary>
        public override string ToString()
        {
            return ToString(defaultTemperatureUnit);
        }

        public string ToString(TemperatureUnit unit)
        {
            return MakeRangeString(Min.ToString(unit), Max.ToString(unit));
        }

        public string ToString(TemperatureUnit unit, bool includeUnits)
        {
            return MakeRangeString(Min.ToString(unit, includeUnits), Max.ToString(unit, includeUnits));
        }

        public string ToString(TemperatureUnit unit, bool includeUnits, string format)
        {
            if (Uninitialized) {
                return string.Empty;
            } else {
                return MakeRangeString(Min.ToString(unit, includeUnits, format), Max.ToString(unit, includeUnits, format));
            }
        }

        public string ToString(TemperatureUnit unit, TemperatureRange accurateRange, TemperatureRange approximateRange)
        {
            if (Uninitialized) {
                return string.Empty;
            } else {
                return MakeRangeString(Min.ToString(unit, accurateRange, approximateRange),
                    Max.ToString(unit, accurateRange, approximateRange));
            }
        }

        public string ToString(TemperatureUnit unit, TemperatureRange accurateRange, TemperatureRange approximateRange, bool includeUnits)
        {
            if (Uninitialized) {
                return string.Empty;
            } else {
                return MakeRangeString(Min.ToString(unit, accurateRange, approximateRange, includeUnits),
                    Max.ToString(unit, accurateRange, approximateRange, includeUnits));
            }
        }

        public string ToString(TemperatureUnit unit, TemperatureRange accurateRange, TemperatureRange approximateRange, bool includeUnits, string format)
        {
            if (Uninitialized) {
                return string.Empty;
            } else {
                return MakeRangeString(Min.ToString(unit, accurateRange, approximateRange, includeUnits, format), Max.ToString(unit, accurateRange, approximateRange, includeUnits, format));
            }
        }

        private static string MakeRangeString(string min, string max)
        {
            // The localized pattern uses %1 for Min and %2 for Max. Without a pattern the result
            // is "min .. max".
            string format = LanguageLookup.GetString("TEMPERATURE_RANGE_FORMAT");
            if (string.IsNullOrEmpty(format)) {
                return min + " .. " + max;
            } else {
                return format.Replace("%1", min).Replace("%2", max);
            }
        }

        #endregion

        #region Copying methods
        /// <summary>
        /// Goes through SetMinMaxValues, so the copy is sorted, marks this range initialized and
        /// raises a single combined event.
        /// </summary>
        public void CopyFrom(TemperatureRange tr)
        {
            SetMinMaxValues(tr);
        }
        #endregion


        /// <summary>
        /// Both bounds are constrained under one hold, so listeners get one combined change event.
        /// </summary>
        public void Constrain(TemperatureRange constraint)
        {
            HoldAndCombineEvents = true;
            Min.Constrain(constraint);
            Max.Constrain(constraint);
            HoldAndCombineEvents = false;
        }


        /// <summary>
        /// Inclusive at both ends.
        /// </summary>
        public bool Contains(Temperature t)
        {
            return ((Min <= t) && (Max >= t));
        }


        /// <summary>
        /// True only if both endpoints of tr lie inside this range, so two equal ranges contain
        /// each other.
        /// </summary>
        public bool Contains(TemperatureRange tr)
        {
            return Contains(tr.Min) && Contains(tr.Max);
        }    

    }

}
