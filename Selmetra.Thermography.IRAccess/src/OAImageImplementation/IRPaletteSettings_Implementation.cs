/*
 * Exposes a thermal image's palette settings (scheme, saturation colours, scaling and contrast
 * modes, range boundaries) by reading and writing a palette record held in a shared dictionary.
 * Each access fetches that record again through DictionaryBufferHelpers. Setters write the new
 * value into the fetched record and raise PropertyChanged only when the value actually differs.
 * The colour-alarm and isotherm settings objects are built on the same dictionary and calibration
 * data, and their change events are forwarded from here. Temperatures are stored in Celsius and
 * converted to and from the caller-selected TempUnits on every get and set.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Runtime.InteropServices;

using Selmetra.Thermography.IRAccess;
using Selmetra.Thermography.IRAccess.ProtocolBuffers;
using Selmetra.Thermography.IRAccess.Utilities;


namespace Selmetra.Thermography.IRAccess.OAImageImplementation
{
    /// <summary>
    /// Implements both the palette-settings and the temperature-range interfaces, so TempRange
    /// hands back this same object; the range members near the end of the class serve that second
    /// interface.
    /// </summary>
    public class IRPaletteSettings_Implementation : IRPaletteSettings, IRTempRange
    {
        /// <summary>
        /// Held by reference and passed on to both child settings objects, so all three read and
        /// write the same palette data.
        /// </summary>
        private Dictionary<String, Object> _sourceData;
        private CalibrationInfo _calData;

        private IRColorAlarmSettings_Implementation _colorAlarmSettings;
        private IRIsothermSettings_Implementation _isothermSettings;

        /// <summary>
        /// Only affects conversions in this instance; it is not written into the source dictionary,
        /// so two wrappers over the same data can report the same boundary in different units.
        /// </summary>
        private TemperatureUnit _tempUnits = TemperatureUnit.Celsius;

        // ************************* constructors ************************** //
        #region Constructors
        public static IRPaletteSettings_Implementation New(Dictionary<String, Object> sourceData, CalibrationInfo calInfo)
        {
            // Returns null when calInfo is null, so callers must check the result; sourceData
            // itself is not checked here.
            IRPaletteSettings_Implementation rc = null;
            if (calInfo != null)
            {
                rc = new IRPaletteSettings_Implementation();
                rc.LoadFrom(sourceData, calInfo);   // dictionary is referenced, but not copied, so any changes in EditImageData made via this object will be reflected in the source data
            }
            return rc;
        }

        /// <summary>
        /// The fields must be set before the children are created, because the children are built
        /// from _sourceData and _calData.
        /// </summary>
        private bool LoadFrom(Dictionary<String, Object> sourceData, CalibrationInfo calData)
        {
            _calData = calData;
            _sourceData = sourceData;

            // create composite objects at this level, pass dictionary & calInfo to all of them
            // start with color alarms
            _colorAlarmSettings = IRColorAlarmSettings_Implementation.New(_sourceData, _calData);
            // Subscribing here is what lets a single PropertyChanged handler on this object see
            // colour-alarm edits as well.
            _colorAlarmSettings.PropertyChanged += _colorAlarmSettings_PropertyChanged;

            // Then isotherms
            _isothermSettings = IRIsothermSettings_Implementation.New(_sourceData, _calData);
            _isothermSettings.PropertyChanged += _isothermSettings_PropertyChanged;

            return true;
        }
        #endregion

        #region Properties
        public IRColorAlarmSettings ColorAlarmSettings { get { return _colorAlarmSettings; } }
        public IRIsothermSettings IsothermSettings { get { return _isothermSettings; } }
        public IRTempRange TempRange
        {
            // The cast always succeeds because this class implements IRTempRange, so range edits
            // made through this property hit the same palette record.
            get { return this as IRTempRange; }
        }

        /// <summary>
        /// The as cast yields this instance only if it implements IRPalette; otherwise the property
        /// returns null.
        /// </summary>
        public IRPalette Palette
        {
            get { return this as IRPalette; }
        }

        /// <summary>
        /// Fetches the palette record for the default single frame each time it is read, so a
        /// setter that reads PaletteData twice calls the helper twice.
        /// </summary>
        private IR_PALETTE_DATA_VGPB PaletteData
        {
            get
            {
                IR_PALETTE_DATA_VGPB rc = null;
                DictionaryBufferHelpers.GetPaletteData(DictionaryBufferHelpers.DEFAULT_SINGLE_FRAME_INDEX, ref _sourceData, out rc);
                return rc;
            }
        }
        #endregion

        #region Event Handlers
        // our events (pass on events from owned objects)
        public event PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// Re-raises the child's event with the child as sender, so listeners can tell which object
        /// changed by the sender and the property name.
        /// </summary>
        private void _colorAlarmSettings_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (this.PropertyChanged != null)
            {
                this.PropertyChanged.Invoke(sender, e);
            }
        }

        private void _isothermSettings_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (this.PropertyChanged != null)
            {
                this.PropertyChanged.Invoke(sender, e);
            }
        }
        #endregion

        #region IRPaletteSettings
        /// <summary>
        /// The record stores PaletteSchemes and the interface uses IR_PALETTE; both directions are
        /// plain enum casts, so the two enums' numeric values must line up.
        /// </summary>
        public IR_PALETTE PaletteScheme
        {
            get { return (IR_PALETTE)this.PaletteData.paletteScheme; }

            set
            {
                Boolean change = false;
                IR_PALETTE_DATA_VGPB data = null;
                // Uses a single fetched record for both the comparison and the write, instead of
                // going through PaletteData twice.
                DictionaryBufferHelpers.GetPaletteData(DictionaryBufferHelpers.DEFAULT_SINGLE_FRAME_INDEX, ref _sourceData, out data);
                if (data.paletteScheme != (PaletteSchemes)value)
                {
                    change = true;
                    data.paletteScheme = (PaletteSchemes)value;
                }
                if (change && this.PropertyChanged != null)
                {
                    this.PropertyChanged.Invoke(this, new PropertyChangedEventArgs("PaletteScheme"));
                }
            }
        }

        /// <summary>
        /// The result depends only on the saturation-colour choice: false with Color.Empty when
        /// saturation is off, a fixed pair colour for the red/blue and white/black choices, and
        /// otherwise the palette's own low colour.
        /// </summary>
        public Boolean GetLowTempSaturationColor(out System.Drawing.Color saturationColor)
        {
            switch (PaletteData.paletteSaturationColorsChoice)
            {
                case PaletteSaturationColorChoice.PSCC_OFF:
                    saturationColor = System.Drawing.Color.Empty;
                    return false;
                case PaletteSaturationColorChoice.PSCC_REDBLUE:
                    saturationColor = System.Drawing.Color.Blue;
                    break;
                case PaletteSaturationColorChoice.PSCC_WHITEBLACK:
                    saturationColor = System.Drawing.Color.Black;
                    break;
                default:
                    // Covers the standard and custom choices: the colour comes from the common
                    // palette table for the current scheme, with a fixed fallback when the table
                    // has no entry.
                    Palette palette = CommonPalettes.GetPalette((IR_PALETTE)PaletteData.paletteScheme);
                    if (palette != null)
                    {
                        saturationColor = palette.SaturateLowColor;
                    }
                    else
                    {
                        saturationColor = Color.FromArgb(92, 64, 51);   // default REDCHROME
                    }
                    break;
            }
            return true;
        }

        /// <summary>
        /// Stores the colour as a 32-bit ARGB integer and leaves the saturation-colour choice as it
        /// is; the event is raised only when that integer changes.
        /// </summary>
        public void SetLowTempSaturationColor([In] System.Drawing.Color saturationColor)
        {
            Boolean change = false;
            if (PaletteData.paletteMinSaturationColorRGB32 != saturationColor.ToArgb())
            {
                PaletteData.paletteMinSaturationColorRGB32 = saturationColor.ToArgb();
                change = true;
            }
            if (change && this.PropertyChanged != null)
            {
                this.PropertyChanged.Invoke(this, new PropertyChangedEventArgs("Palette.LowTempSaturationColor"));
            }
        }

        /// <summary>
        /// Follows the same choice-to-colour mapping as the low-temperature getter, but returns
        /// true in every branch.
        /// </summary>
        public Boolean GetHighTempSaturationColor(out System.Drawing.Color saturationColor)
        {
            switch (PaletteData.paletteSaturationColorsChoice)
            {
                case PaletteSaturationColorChoice.PSCC_OFF:
                    saturationColor = System.Drawing.Color.Green;
                    break;
                case PaletteSaturationColorChoice.PSCC_REDBLUE:
                    saturationColor = System.Drawing.Color.Red;
                    break;
                case PaletteSaturationColorChoice.PSCC_WHITEBLACK:
                    saturationColor = System.Drawing.Color.White;
                    break;
                default:
                    Palette palette = CommonPalettes.GetPalette((IR_PALETTE)PaletteData.paletteScheme);
                    if (palette != null)
                    {
                        saturationColor = palette.SaturateHighColor;
                    }
                    else
                    {
                        saturationColor = Color.White;  // default GRAY_ASC
                    }
                    break;
            }
            return true;
        }

        /// <summary>
        /// Mirrors SetLowTempSaturationColor for the upper end of the range and raises its own
        /// property name.
        /// </summary>
        public void SetHighTempSaturationColor([In] System.Drawing.Color saturationColor)
        {
            Boolean change = false;
            if (PaletteData.paletteMaxSaturationColorRGB32 != saturationColor.ToArgb())
            {
                PaletteData.paletteMaxSaturationColorRGB32 = saturationColor.ToArgb();
                change = true;
            }
            if (change && this.PropertyChanged != null)
            {
                this.PropertyChanged.Invoke(this, new PropertyChangedEventArgs("Palette.HighTempSaturationColor"));
            }
        }

        /// <summary>
        /// Switches the choice to standard saturation colours. The stored custom ARGB values are
        /// left in place.
        /// </summary>
        public void SelectStdSaturationColors()
        {
            Boolean change = false;
            if (PaletteData.paletteSaturationColorsChoice != PaletteSaturationColorChoice.PSCC_STANDARD)
            {
                PaletteData.paletteSaturationColorsChoice = PaletteSaturationColorChoice.PSCC_STANDARD;
                change = true;
            }
            if (change && this.PropertyChanged != null)
            {
                this.PropertyChanged.Invoke(this, new PropertyChangedEventArgs("Palette.SaturationColors"));
            }
        }

        /// <summary>
        /// Any choice other than off counts as in use, including the red/blue, white/black and
        /// custom choices.
        /// </summary>
        public Boolean AreSaturationColorsInUse
        {
            get
            {
                return PaletteData.paletteSaturationColorsChoice == PaletteSaturationColorChoice.PSCC_OFF ? false : true;
            }
        }

        public Boolean AreStdSaturationColorsInUse
        {
            get
            {
                return PaletteData.paletteSaturationColorsChoice == PaletteSaturationColorChoice.PSCC_STANDARD ? true : false;
            }
        }

        /// <summary>
        /// Enabling always selects the standard colours rather than restoring a red/blue or
        /// white/black choice used earlier; disabling sets the choice to off.
        /// </summary>
        public void EnableSaturationColors(Boolean enable)
        {
            Boolean change = false;
            IR_PALETTE_DATA_VGPB data = null;
            DictionaryBufferHelpers.GetPaletteData(DictionaryBufferHelpers.DEFAULT_SINGLE_FRAME_INDEX, ref _sourceData, out data);
            if (enable)
            {
                if (data.paletteSaturationColorsChoice != PaletteSaturationColorChoice.PSCC_STANDARD)
                {
                    data.paletteSaturationColorsChoice = PaletteSaturationColorChoice.PSCC_STANDARD;
                    change = true;
                }
            }
            else
            {
                if (data.paletteSaturationColorsChoice != PaletteSaturationColorChoice.PSCC_OFF)
                {
                    data.paletteSaturationColorsChoice = PaletteSaturationColorChoice.PSCC_OFF;
                    change = true;
                }
            }
            if (change && this.PropertyChanged != null)
            {
                this.PropertyChanged.Invoke(this, new PropertyChangedEventArgs("Palette.SaturationColorsEnabled"));
            }
        }

        /// <summary>
        /// Stores only which colour pair was chosen, not the colours. System.Drawing.Color equality
        /// also compares the known-colour identity, so Color.FromArgb(0, 0, 255) does not match
        /// Color.Blue and falls through to the standard choice.
        /// </summary>
        public void SetSaturationColors([In] System.Drawing.Color lowSaturationColor, [In] System.Drawing.Color highSaturationColor)
        {
            Boolean change = false;
            PaletteSaturationColorChoice newSaturationColorsChoice = PaletteSaturationColorChoice.PSCC_STANDARD;
            if (lowSaturationColor == System.Drawing.Color.Blue && highSaturationColor == System.Drawing.Color.Red)
            {
                newSaturationColorsChoice = PaletteSaturationColorChoice.PSCC_REDBLUE;
            }
            else if (lowSaturationColor == System.Drawing.Color.Black && highSaturationColor == System.Drawing.Color.White)
            {
                newSaturationColorsChoice = PaletteSaturationColorChoice.PSCC_WHITEBLACK;
            }
            IR_PALETTE_DATA_VGPB data = null;
            DictionaryBufferHelpers.GetPaletteData(DictionaryBufferHelpers.DEFAULT_SINGLE_FRAME_INDEX, ref _sourceData, out data);
            if (data.paletteSaturationColorsChoice != newSaturationColorsChoice)
            {
                data.paletteSaturationColorsChoice = newSaturationColorsChoice;
                change = true;
            }
            if (change && this.PropertyChanged != null)
            {
                this.PropertyChanged.Invoke(this, new PropertyChangedEventArgs("Palette.SaturationColors"));
            }
        }

        /// <summary>
        /// Reads true for both ultra-contrast and gas-find modes, so a true result alone does not
        /// show which of the two is active.
        /// </summary>
        public Boolean UltraContrastMode
        {
            /*
             Returns true if UltraContrast mode or gas find mode is active.
             */
            get
            {
                Boolean ultraComp = PaletteData.ultraContrastMode == PaletteModeType.ULTRA_CONTRAST;
                Boolean gasFind = PaletteData.ultraContrastMode == PaletteModeType.GAS_FIND_MODE;
                return ultraComp || gasFind;
            }
            set
            {
                Boolean change = false;
                // While gas-find mode is active the setter does nothing and raises no event;
                // IsUltraContrastModeRequired reports that state.
                if (PaletteData.ultraContrastMode != PaletteModeType.GAS_FIND_MODE)
                {
                    if (value == true)
                    {
                        if (PaletteData.ultraContrastMode != PaletteModeType.ULTRA_CONTRAST)
                        {
                            PaletteData.ultraContrastMode = PaletteModeType.ULTRA_CONTRAST;
                            change = true;
                        }
                    }
                    else
                    {
                        if (PaletteData.ultraContrastMode != PaletteModeType.LINEAR)
                        {
                            PaletteData.ultraContrastMode = PaletteModeType.LINEAR;
                            change = true;
                        }
                    }
                    // The event name uses a different capitalisation from the property name, so
                    // listeners must match this exact string.
                    if (change && this.PropertyChanged != null) { this.PropertyChanged.Invoke(this, new PropertyChangedEventArgs("Palette.UltracontrastMode")); }
                }
            }
        }

        /// <summary>
        /// A constant false, whatever the stored palette mode is.
        /// </summary>
        public Boolean IsUltraContrastModeSupported
        {
            get { return false; }
        }

        public Boolean IsUltraContrastModeRequired
        {
            get { return PaletteData.ultraContrastMode == PaletteModeType.GAS_FIND_MODE ? true : false; }
        }
        #endregion

        #region Palette
        /// <summary>
        /// Do any palette-related temperature values (such as the min temp and max temp toolbox values) get
        /// represented in terms of autoscaling or as set (fixed) values? (this is a user option provided to the
        /// camera operator)
        /// Standard palette objects will return false, while AutoScale palette objects will return true.
        /// </summary>
        public Boolean AutoscaleMode
        {
            // Any exception while reading the record, such as a null record from the helper, is
            // caught and reported as false (not autoscaled).
            get
            {
                try
                {
                    return PaletteData.paletteScaleMode == PaletteScaleMode.PSM_AUTO;
                }
                catch { }
                return false;
            }

            // Setting false selects fixed minimum and maximum, so a record in fix-min or fix-max
            // mode reads as not autoscaled, and setting false converts it to fix-both.
            set
            {
                Boolean change = false;
                if (value == true)
                {
                    if (PaletteData.paletteScaleMode != PaletteScaleMode.PSM_AUTO)
                    {
                        PaletteData.paletteScaleMode = PaletteScaleMode.PSM_AUTO;
                        change = true;
                    }
                }
                else
                {
                    if (PaletteData.paletteScaleMode != PaletteScaleMode.PSM_FIX_BOTH)
                    {
                        PaletteData.paletteScaleMode = PaletteScaleMode.PSM_FIX_BOTH;
                        change = true;
                    }
                }
                if (change && this.PropertyChanged != null)
                {
                    this.PropertyChanged.Invoke(this, new PropertyChangedEventArgs("Palette.AutoscaleMode"));
                }
            }
        }

        /// <summary>
        /// Casts between PaletteModeType and PALETTE_MODE_TYPE by numeric value. The getter falls
        /// back to LINEAR on any exception, while the setter neither catches exceptions nor raises
        /// PropertyChanged.
        /// </summary>
        public PALETTE_MODE_TYPE PaletteScalingMode
        {
            get
            {
                try
                {
                    return (PALETTE_MODE_TYPE)PaletteData.ultraContrastMode;
                }
                catch { }
                return PALETTE_MODE_TYPE.LINEAR;
            }
            set { PaletteData.ultraContrastMode = (PaletteModeType)value; }
        }

        /// <summary>
        /// Changing the units raises no event, although every boundary value read afterwards is
        /// reported in the new unit.
        /// </summary>
        public TemperatureUnit TempUnits
        {
            get
            {
                return _tempUnits;
            }
            set
            {
                _tempUnits = value;
            }

        }

        // Max and min temp limit values come from calinfo (this is the smart way to handle them for all subclasses)
        public double LowBoundaryTempLimit
        {
            // The outer limits come from the calibration data's display range, in the current
            // units, not from the palette record.
            get { return _calData.GetDisplayRangeMinTemp(_tempUnits); }
        }

        public double HighBoundaryTempLimit
        {
            get { return _calData.GetDisplayRangeMaxTemp(_tempUnits); }
        }

        /// <summary>
        /// The record stores the boundary in Celsius, so it is converted to the current units on
        /// the way out.
        /// </summary>
        public double GetLowBoundaryTemp()
        {
            return TemperatureMath.ConvertTemperatureUnits(PaletteData.paletteRangeMinTempC, TemperatureUnit.Celsius, _tempUnits);
        }

        /// <summary>
        /// Converts the input to Celsius, narrows it to float and returns the stored value
        /// converted back. For example, 100 °F becomes about 37.7778 °C and is reported as roughly
        /// 100 °F again. The value is not clamped to the boundary limits.
        /// </summary>
        public double SetLowBoundaryTemp(Double newTemp)
        {
            double minC = TemperatureMath.ConvertTemperatureUnits(newTemp, _tempUnits, TemperatureUnit.Celsius);

            Boolean change = false;
            // The comparison is done on the narrowed float, so an input that rounds to the stored
            // value raises no event.
            if (PaletteData.paletteRangeMinTempC != (float)minC)
            {
                PaletteData.paletteRangeMinTempC = (float)minC;
                change = true;
            }
            if (change && this.PropertyChanged != null)
            {
                this.PropertyChanged.Invoke(this, new PropertyChangedEventArgs("Palette.LowBoundaryTemp"));
            }
            return TemperatureMath.ConvertTemperatureUnits(PaletteData.paletteRangeMinTempC, TemperatureUnit.Celsius, _tempUnits);
        }

        public double GetHighBoundaryTemp()
        {
            return TemperatureMath.ConvertTemperatureUnits(PaletteData.paletteRangeMaxTempC, TemperatureUnit.Celsius, _tempUnits);
        }

        /// <summary>
        /// Same conversion and rounding as the low boundary, but the value is written even when
        /// unchanged; only the event depends on a real change.
        /// </summary>
        public double SetHighBoundaryTemp(double newTemp)
        {
            double maxC = TemperatureMath.ConvertTemperatureUnits(newTemp, _tempUnits, TemperatureUnit.Celsius);

            Boolean change = (PaletteData.paletteRangeMaxTempC != (float)maxC);
            PaletteData.paletteRangeMaxTempC = (float)maxC;
            if (change && this.PropertyChanged != null)
            {
                this.PropertyChanged.Invoke(this, new PropertyChangedEventArgs("Palette.HighBoundaryTemp"));
            }
            return TemperatureMath.ConvertTemperatureUnits(PaletteData.paletteRangeMaxTempC, TemperatureUnit.Celsius, _tempUnits);
        }

        // below this capabilities as applicable to subclasses of range settings. probably not applicable here
        void IRTempRange.SetAlarmMode(ColorAlarmRangeSelection alarmMode) { /* no action */ }

        /// <summary>
        /// The alarm-mode pair is implemented explicitly and has no effect: set is ignored and get
        /// always returns AlarmInsideRange.
        /// </summary>
        ColorAlarmRangeSelection IRTempRange.GetAlarmMode()
        {
            return ColorAlarmRangeSelection.AlarmInsideRange; // unsupported
        }

        /// <summary>
        /// Both limits come back as 0.0 whatever the constraint flag, so callers cannot derive a
        /// drag interval from this object.
        /// </summary>
        public void GetAdjustmentIntervalForHighBoundary(Boolean constrained, out double boundaryLowerLimit, out double boundaryUpperLimit)
        {
            boundaryLowerLimit = boundaryUpperLimit = 0.0; // unsupported
        }

        public void GetAdjustmentIntervalForLowBoundary(Boolean constrained, out double boundaryLowerLimit, out double boundaryUpperLimit)
        {
            boundaryLowerLimit = boundaryUpperLimit = 0.0; // unsupported
        }

        /// <summary>
        /// Returns 0 for every temperature and unit.
        /// </summary>
        public int GetTempLocationWithinRange([In] double temp, [In] TemperatureUnit tempUnits)
        {
            return 0; // unsupported
        }

        /// <summary>
        /// A fixed 0.1 that does not change with TempUnits.
        /// </summary>
        public float MinSpan
        {
            get { return 0.1f; }
        }
        #endregion
    }
}
