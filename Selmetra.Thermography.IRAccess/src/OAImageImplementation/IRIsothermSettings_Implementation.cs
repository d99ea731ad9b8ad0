/*
 * Exposes the isotherm settings of one thermal image through the IRIsothermSettings and
 * IRTempRange interfaces. It reads and writes the palette record that DictionaryBufferHelpers
 * extracts from a shared source dictionary at the default single-frame index. The isotherm color
 * is stored as one of four choices plus a packed ARGB value that is used only for the custom
 * choice. Boundary temperatures are held in Celsius as floats and converted on each call to the
 * caller's TempUnits. Setters raise PropertyChanged with "Isotherm."-prefixed names, and only on a
 * real change.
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

    public class IRIsothermSettings_Implementation : IRIsothermSettings, IRTempRange
    {
        /// <summary>
        /// Only affects how temperatures are passed in and returned; the palette values stay in
        /// Celsius.
        /// </summary>
        private TemperatureUnit _tempUnits = TemperatureUnit.Celsius;
        private Dictionary<string, object> _sourceData;
        private CalibrationInfo _calData;

        /// <summary>
        /// Returns null when calInfo is null; sourceData is stored without a check.
        /// </summary>
        public static IRIsothermSettings_Implementation New(Dictionary<string, object> sourceData, CalibrationInfo calInfo)
        {
            IRIsothermSettings_Implementation newInstance = null;

            if (calInfo != null)
            {
                newInstance = new IRIsothermSettings_Implementation();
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

        public Color IsothermColor
        {
            get
            {
                // Starts as black, so a choice outside the four cases below also yields black.
                Color returnValue = Color.Black;

                switch (PaletteData.isothermColorChoice)
                {
                    case IsothermColorChoice.ICC_RED: returnValue = Color.Red;
                        break;

                    case IsothermColorChoice.ICC_BLACK: returnValue = Color.Black;
                        break;

                    case IsothermColorChoice.ICC_WHITE: returnValue = Color.White;
                        break;

                    // isothermColorRGB holds a packed ARGB integer, with alpha in the high byte.
                    case IsothermColorChoice.ICC_CUSTOM: returnValue = Color.FromArgb(PaletteData.isothermColorRGB);
                        break;
                }

                return returnValue;
            }

            set
            {
                bool isChanged = false;
                IR_PALETTE_DATA_VGPB palette;

                // The palette is fetched once here, and every comparison and write in this setter
                // uses that one fetched instance.
                DictionaryBufferHelpers.GetPaletteData(DictionaryBufferHelpers.DEFAULT_SINGLE_FRAME_INDEX, ref _sourceData, out palette);

                IsothermColorChoice choice = IsothermColorChoice.ICC_CUSTOM;
                // Color.Equals also compares whether a color is named, so Color.FromArgb(255, 255,
                // 0, 0) does not equal Color.Red and takes the custom path, which stores its ARGB
                // value.
                if (value.Equals(Color.Red))
                {
                    choice = IsothermColorChoice.ICC_RED;
                }
                else if (value.Equals(Color.Black))
                {
                    choice = IsothermColorChoice.ICC_BLACK;
                }
                else if (value.Equals(Color.White))
                {
                    choice = IsothermColorChoice.ICC_WHITE;         
                }
                else
                {
                    // The custom ARGB value is updated only when it differs. A named color never
                    // touches it, so a previous custom value survives a switch to red, black or
                    // white.
                    if (palette.isothermColorRGB != value.ToArgb())
                    {
                        isChanged = true;
                        palette.isothermColorRGB = value.ToArgb();
                    }
                }

                // we always set (vs. comparing prereqs) the choice
                if (palette.isothermColorChoice != choice)
                {
                    isChanged = true;           // e.g., was red, now custom
                }

                palette.isothermColorChoice = choice;

                // Raised at most once, even when both the ARGB value and the choice changed.
                if (isChanged == true && PropertyChanged != null)
                {
                    PropertyChanged(this, new PropertyChangedEventArgs("Isotherm.IsothermColor"));
                }
            }
        }

        /// <summary>
        /// Accepts exactly the four choices that the IsothermColor getter handles, and rejects any
        /// other enum value.
        /// </summary>
        public static bool IsValidIsothermColorChoice(IsothermColorChoice choice)
        {
            if ((choice == IsothermColorChoice.ICC_RED) || (choice == IsothermColorChoice.ICC_BLACK) || 
                (choice == IsothermColorChoice.ICC_WHITE) || (choice == IsothermColorChoice.ICC_CUSTOM))
            {
                return true;
            }

            return false;
        }

        public TemperatureUnit TempUnits
        {
            get
            {
                return _tempUnits;
            }
            set
            {
                // Changing units raises no event and leaves the stored Celsius values as they are;
                // only later conversions change.
                _tempUnits = value;
            }
        }

        /// <summary>
        /// Taken from the calibration's display range in the current units, not from the palette.
        /// </summary>
        public double LowBoundaryTempLimit
        {
            get { return _calData.GetDisplayRangeMinTemp(_tempUnits); }
        }

        public double HighBoundaryTempLimit
        {
            get { return _calData.GetDisplayRangeMaxTemp(_tempUnits); }
        }

        public double GetLowBoundaryTemp()
        {
            return TemperatureMath.ConvertTemperatureUnits(PaletteData.tempAlarmRangeMinTempC, TemperatureUnit.Celsius, _tempUnits);
        }

        public double SetLowBoundaryTemp(double newTemp)
        {
            // Converts to Celsius and narrows to float, then compares exactly, so an input that
            // rounds to the stored float raises no event.
            float max = (float)TemperatureMath.ConvertTemperatureUnits(newTemp, _tempUnits, TemperatureUnit.Celsius);
            bool isChanged = false;

            if (PaletteData.tempAlarmRangeMinTempC != max)
            {
                PaletteData.tempAlarmRangeMinTempC = max;
                isChanged = true;
            }

            if ((isChanged == true) && (PropertyChanged != null))
            {
                // Listeners must match this "Isotherm."-prefixed name.
                PropertyChanged(this, new PropertyChangedEventArgs("Isotherm.LowBoundaryTemp"));
            }

            // Returns the stored float converted back, which may differ slightly from newTemp
            // after the narrowing.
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
                PropertyChanged(this, new PropertyChangedEventArgs("Isotherm.HighBoundaryTemp"));
            }

            return TemperatureMath.ConvertTemperatureUnits(PaletteData.tempAlarmRangeMaxTempC, TemperatureUnit.Celsius, _tempUnits);
        }

        /// <summary>
        /// An explicit implementation that does nothing, so it can only be reached through an
        /// IRTempRange reference.
        /// </summary>
        void IRTempRange.SetAlarmMode(ColorAlarmRangeSelection alarmMode)
        {
            // NA
        }

        ColorAlarmRangeSelection IRTempRange.GetAlarmMode()
        {
            // Always reports AlarmInsideRange, whatever the palette's tempAlarmMode holds.
            return ColorAlarmRangeSelection.AlarmInsideRange;
        }

        /// <summary>
        /// Both adjustment-interval methods report 0.0 for both limits.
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

        public int GetTempLocationWithinRange(double temp, TemperatureUnit tempUnits)
        {
            // Always 0, regardless of its arguments.
            return 0;                  //N/A
        }

        /// <summary>
        /// A fixed 0.1 that is not converted to TempUnits.
        /// </summary>
        public float MinSpan { get { return 0.1f; } }

        /// <summary>
        /// Re-reads the palette at the default single-frame index on every access, passing
        /// _sourceData by ref so the helper may reassign the field.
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
