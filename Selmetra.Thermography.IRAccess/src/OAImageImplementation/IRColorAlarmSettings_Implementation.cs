/*
 * Exposes the color-alarm settings of one thermal image through the IRColorAlarmSettings and
 * IRTempRange interfaces. It does this by reading and writing the palette record that
 * DictionaryBufferHelpers pulls out of a shared source dictionary. Every member goes through that
 * palette record, which is fetched again at the default single-frame index on each access rather
 * than cached. Boundary temperatures are held in Celsius as floats and converted to and from the
 * caller-chosen TempUnits on each get or set. The calibration data supplies only the display-range
 * limits. Setters raise PropertyChanged with "ColorAlarm."-prefixed names, and only when the
 * stored value actually changes.
 */
namespace Selmetra.Thermography.IRAccess.OAImageImplementation
{
    using System;
    using System.Collections.Generic;
    using System.Drawing;
    using System.ComponentModel;
    using Selmetra.Thermography.IRAccess;
    using Selmetra.Thermography.IRAccess.ProtocolBuffers;
    using Selmetra.Thermography.IRAccess.Utilities;

    public class IRColorAlarmSettings_Implementation : IRColorAlarmSettings, IRTempRange
    {
        /// <summary>
        /// Only selects the units in which callers pass and receive temperatures; the stored
        /// palette values stay in Celsius whatever this is set to.
        /// </summary>
        private TemperatureUnit _tempUnits = TemperatureUnit.Celsius;
        private Dictionary<string, object> _sourceData;
        private CalibrationInfo _calData;

        /// <summary>
        /// Returns null when calInfo is null, so callers must check the result; sourceData is not
        /// checked here and is first used on the first palette read.
        /// </summary>
        public static IRColorAlarmSettings_Implementation New(Dictionary<string, object> sourceData, CalibrationInfo calInfo)
        {
            IRColorAlarmSettings_Implementation newInstance = null;

            if (calInfo != null)
            {
                newInstance = new IRColorAlarmSettings_Implementation();
                // LoadFrom always returns true, so its result is not inspected.
                newInstance.LoadFrom(sourceData, calInfo);
            }

            return newInstance;
        }

        private bool LoadFrom(Dictionary<string, object> sourceData, CalibrationInfo calInfo)
        {
            _sourceData = sourceData;
            _calData = calInfo;

            return true;
        }

        public event PropertyChangedEventHandler PropertyChanged;

        public IRTempRange TempRange { get { return this; } }
        public IRPalette Palette { get { return null; } }     // N/A

        public bool IsothermMode
        {
            get
            {
                // Isotherm is one of the values of tempAlarmMode, so turning isotherm on replaces
                // whatever threshold mode was active.
                return (PaletteData.tempAlarmMode == TEMP_ALARM_MODE.TEMP_ALARM_ISOTHERM);
            }

            set
            {
                if (value)
                {
                    PaletteData.tempAlarmMode = TEMP_ALARM_MODE.TEMP_ALARM_ISOTHERM;
                }
                else if (PaletteData.tempAlarmMode == TEMP_ALARM_MODE.TEMP_ALARM_ISOTHERM)
                {
                    PaletteData.tempAlarmMode = TEMP_ALARM_MODE.TEMP_ALARM_ENABLED_BETWEEN_MIN_MAX_THRESHOLDS;
                }
            }
        }

        public Color IsothermModeColor
        {
            get
            {
                Color returnValue;

                // Any choice not listed here falls to the default and yields black, the same
                // result as ICC_BLACK.
                switch (PaletteData.isothermColorChoice)
                {
                    case IsothermColorChoice.ICC_RED: returnValue = Color.Red;
                        break;

                    case IsothermColorChoice.ICC_BLACK: returnValue = Color.Black;
                        break;

                    case IsothermColorChoice.ICC_WHITE: returnValue = Color.White;
                        break;

                    // isothermColorRGB is treated as a packed 32-bit ARGB integer, with alpha in
                    // the top byte.
                    case IsothermColorChoice.ICC_CUSTOM: returnValue = System.Drawing.Color.FromArgb(PaletteData.isothermColorRGB);
                        break;

                    default: returnValue = Color.Black;     // shouldn't get here
                        break;
                }

                return returnValue;
            }

            set
            {
            }
        }


        public ColorAlarmRangeSelection AlarmRange
        {
            get
            {
                // A tempAlarmMode that matches none of the five branches below, such as isotherm,
                // is reported as AlarmInsideRange.
                ColorAlarmRangeSelection range = ColorAlarmRangeSelection.AlarmInsideRange;       // init to UI expectation
                IR_PALETTE_DATA_VGPB palette;

                DictionaryBufferHelpers.GetPaletteData(DictionaryBufferHelpers.DEFAULT_SINGLE_FRAME_INDEX, ref _sourceData, out palette);
                if (palette.tempAlarmMode == TEMP_ALARM_MODE.TEMP_ALARM_ENABLED_ABOVE_MAX_THRESHOLD)
                {
                    range = ColorAlarmRangeSelection.AlarmAboveThreshold;
                }
                else if (palette.tempAlarmMode == TEMP_ALARM_MODE.TEMP_ALARM_ENABLED_BELOW_MIN_THRESHOLD)
                {
                    range = ColorAlarmRangeSelection.AlarmBelowThreshold;
                }
                else if (palette.tempAlarmMode == TEMP_ALARM_MODE.TEMP_ALARM_ENABLED_BETWEEN_MIN_MAX_THRESHOLDS)
                {
                    range = ColorAlarmRangeSelection.AlarmInsideRange;
                }
                else if (palette.tempAlarmMode == TEMP_ALARM_MODE.TEMP_ALARM_ENABLED_OUTSIDE_MIN_MAX_THRESHOLDS)
                {
                    range = ColorAlarmRangeSelection.AlarmOutsideRange;
                }
                else if (palette.tempAlarmMode == TEMP_ALARM_MODE.TEMP_ALARM_DEWPOINT)
                {
                    range = ColorAlarmRangeSelection.AlarmDewPoint;
                }

                return range;
            }
            set
            {
                IR_PALETTE_DATA_VGPB palette;

                DictionaryBufferHelpers.GetPaletteData(DictionaryBufferHelpers.DEFAULT_SINGLE_FRAME_INDEX, ref _sourceData, out palette);
                // A selection not listed in this switch leaves tempAlarmMode as it was.
                switch (value)
                {
                    case ColorAlarmRangeSelection.AlarmAboveThreshold:
                        palette.tempAlarmMode = TEMP_ALARM_MODE.TEMP_ALARM_ENABLED_ABOVE_MAX_THRESHOLD;
                        break;

                    case ColorAlarmRangeSelection.AlarmBelowThreshold:
                        palette.tempAlarmMode = TEMP_ALARM_MODE.TEMP_ALARM_ENABLED_BELOW_MIN_THRESHOLD;
                        break;

                    case ColorAlarmRangeSelection.AlarmInsideRange:
                        palette.tempAlarmMode = TEMP_ALARM_MODE.TEMP_ALARM_ENABLED_BETWEEN_MIN_MAX_THRESHOLDS;
                        break;

                    case ColorAlarmRangeSelection.AlarmOutsideRange:
                        palette.tempAlarmMode = TEMP_ALARM_MODE.TEMP_ALARM_ENABLED_OUTSIDE_MIN_MAX_THRESHOLDS;
                        break;

                    case ColorAlarmRangeSelection.AlarmDewPoint:
                        palette.tempAlarmMode = TEMP_ALARM_MODE.TEMP_ALARM_DEWPOINT;
                        break;
                }
            }
        }

        public TemperatureUnit TempUnits
        {
            get
            {
                return _tempUnits;
            }
            set
            {
                // NOTE: spec says nothing changes if newValue is same as old value, so we don't check

                _tempUnits = value;
            }
        }

        /// <summary>
        /// These limits come from the calibration's display range in the current units and do not
        /// depend on the palette's thresholds.
        /// </summary>
        public double LowBoundaryTempLimit { get { return _calData.GetDisplayRangeMinTemp(_tempUnits); } }
        public double HighBoundaryTempLimit { get { return _calData.GetDisplayRangeMaxTemp(_tempUnits); } }

        public double GetLowBoundaryTemp()
        {
            return TemperatureMath.ConvertTemperatureUnits(PaletteData.tempAlarmRangeMinTempC, TemperatureUnit.Celsius, _tempUnits);
        }

        public double SetLowBoundaryTemp(double newTemp)
        {
            // The input is converted to Celsius and narrowed to float before the exact comparison
            // below, so two inputs that round to the same float count as no change.
            float max = (float)TemperatureMath.ConvertTemperatureUnits(newTemp, _tempUnits, TemperatureUnit.Celsius);
            bool isChanged = false;

            if (PaletteData.tempAlarmRangeMinTempC != max)
            {
                PaletteData.tempAlarmRangeMinTempC = max;
                isChanged = true;
            }

            // Listeners must match the "ColorAlarm."-prefixed property name, and they get no event
            // when the value is unchanged.
            if ((isChanged == true) && (PropertyChanged != null))
            {
                PropertyChanged(this, new PropertyChangedEventArgs("ColorAlarm.LowBoundaryTemp"));
            }

            // Returns the stored value read back and converted, not the input. For example, a
            // Celsius input of 0.1 comes back as about 0.100000001 after the float narrowing.
            return TemperatureMath.ConvertTemperatureUnits(PaletteData.tempAlarmRangeMinTempC, TemperatureUnit.Celsius, _tempUnits);
        }

        public double GetHighBoundaryTemp()
        {
            return TemperatureMath.ConvertTemperatureUnits(PaletteData.tempAlarmRangeMaxTempC, TemperatureUnit.Celsius, _tempUnits);
        }

        public double SetHighBoundaryTemp(double newTemp)
        {
            float max = (float)TemperatureMath.ConvertTemperatureUnits(newTemp, _tempUnits, TemperatureUnit.Celsius);
            bool isChanged = false;

            if (PaletteData.tempAlarmRangeMaxTempC != max)
            {
                PaletteData.tempAlarmRangeMaxTempC = max;
                isChanged = true;
            }

            if ((isChanged == true) && (PropertyChanged != null))
            {
                PropertyChanged(this, new PropertyChangedEventArgs("ColorAlarm.HighBoundaryTemp"));
            }

            return TemperatureMath.ConvertTemperatureUnits(PaletteData.tempAlarmRangeMaxTempC, TemperatureUnit.Celsius, _tempUnits);
        }

        public ColorAlarmRangeSelection GetAlarmMode()
        {
            // Maps through TemperatureAlarm.Convert, unlike the AlarmRange getter's own chain of
            // branches, so the two can differ for modes that the getter's branches do not list.
            return TemperatureAlarm.Convert(PaletteData.tempAlarmMode);
        }

        public void SetAlarmMode(ColorAlarmRangeSelection alarmMode)
        {
            // The mode is captured before it is overwritten, because the change test compares
            // against it after the write.
            TEMP_ALARM_MODE origMode = PaletteData.tempAlarmMode;
            PaletteData.tempAlarmMode = TemperatureAlarm.Convert(alarmMode);
            bool isChanged = false;

            if (origMode != PaletteData.tempAlarmMode)
            {
                isChanged = true;
            }

            if ((isChanged == true) && (PropertyChanged != null))
            {
                PropertyChanged(this, new PropertyChangedEventArgs("ColorAlarm.AlarmMode"));
            }
        }

        /// <summary>
        /// This and the low-boundary variant always report a zero-width interval of 0.0 to 0.0,
        /// whatever the value of constrained.
        /// </summary>
        public void GetAdjustmentIntervalForHighBoundary(bool constrained, out double boundaryLowerLimit, out double boundaryUpperLimit)
        {
            // N/A
            boundaryLowerLimit = boundaryUpperLimit = 0.0;
        }

        public void GetAdjustmentIntervalForLowBoundary(bool constrained, out double boundaryLowerLimit, out double boundaryUpperLimit)
        {
            // N/A
            boundaryLowerLimit = boundaryUpperLimit = 0.0;
        }

        /// <summary>
        /// Always 0, whatever the temperature or units passed in.
        /// </summary>
        public int GetTempLocationWithinRange(double temp, TemperatureUnit tempUnits)
        {
            return 0;                   // N/A
        }

        /// <summary>
        /// A fixed 0.1, not scaled by TempUnits.
        /// </summary>
        public float MinSpan { get { return 0.1f; } }

        /// <summary>
        /// Each access calls GetPaletteData afresh. _sourceData is passed by ref, so the helper may
        /// reassign this instance's field.
        /// </summary>
        private IR_PALETTE_DATA_VGPB PaletteData
        {
            get
            {
                IR_PALETTE_DATA_VGPB pal;

                DictionaryBufferHelpers.GetPaletteData(DictionaryBufferHelpers.DEFAULT_SINGLE_FRAME_INDEX, ref _sourceData, out pal);
                return pal;
            }
        }
    }
}
