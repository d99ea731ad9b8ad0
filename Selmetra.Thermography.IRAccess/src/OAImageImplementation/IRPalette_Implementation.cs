/*
 * Presents the palette of a single thermal image on top of the shared source dictionary. It owns a
 * palette-settings object built on the same dictionary and calibration data, and passes the
 * isotherm and colour-alarm settings through from it. Isotherms and colour alarms are switched by
 * writing one tempAlarmMode field, so at most one of them can be active. Temperature-to-colour
 * lookup goes through a ColorEngine that has to be assigned after construction. Several interface
 * members return fixed values, and static helpers check enum values against the accepted sets.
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
    public class IRPalette_Implementation : IRPalette3
    {
        private Dictionary<String, Object> _sourceData;
        private IRPaletteSettings_Implementation _paletteSettings;
        private ColorEngine _operatingColorEngine;
        private const int SATURATION_COLOR_ROWCOUNT = 2;
        /// <summary>
        /// Raised only for this class's own enable changes; the settings object's events are not
        /// subscribed here.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;

        // ************************* constructors ************************** //
        #region Constructors
        public static IRPalette_Implementation New(ref Dictionary<String, Object> sourceData, CalibrationInfo calInfo)
        {
            IRPalette_Implementation rc = null;
            // Both arguments are required here, and the settings object is therefore never null,
            // because its own factory fails only on a null calInfo.
            if (sourceData != null && calInfo != null)
            {
                rc = new IRPalette_Implementation();
                rc.LoadFrom(ref sourceData, calInfo);   // dictionary is referenced, but not copied, so any changes in EditImageData made via this object will be reflected in the source data
            }
            return rc;
        }

        private bool LoadFrom(ref Dictionary<String, Object> sourceData, CalibrationInfo calInfo)
        {
            _sourceData = sourceData;

            // create composite objects at this level, pass dictionary & calInfo to all of them
            _paletteSettings = IRPaletteSettings_Implementation.New(sourceData, calInfo);

            return true;
        }
        #endregion

        /// <summary>
        /// Not set by construction; until a caller assigns it, GetPaletteColorForTemp returns
        /// black.
        /// </summary>
        public ColorEngine OperatingColorEngine { get { return _operatingColorEngine; } set { _operatingColorEngine = value; } }


        /// <summary>
        /// Fetches the current palette record from the dictionary on each access, like the matching
        /// property in the settings class.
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

        #region IRPalette
        public IRPaletteSettings Settings { get { return _paletteSettings; } }

        public IRImg IRImage { get { return null; } }

        public IRIsothermSettings IsothermSettings { get { return _paletteSettings.IsothermSettings; } }

        public IRColorAlarmSettings ColorAlarmSettings { get { return _paletteSettings.ColorAlarmSettings; } }

        /// <summary>
        /// Isotherms and colour alarms share the tempAlarmMode field, so this is true only in
        /// isotherm mode, and IsColorAlarmsEnabled is then false.
        /// </summary>
        public Boolean IsIsothermsEnabled
        {
            get { return PaletteData.tempAlarmMode == TEMP_ALARM_MODE.TEMP_ALARM_ISOTHERM ? true : false; }
        }

        public Boolean IsColorAlarmsEnabled
        {
            get
            {
                // The two threshold modes, the above-max and below-min modes, and dewpoint mode
                // all count as colour alarms; disabled, isotherm and any other value do not.
                switch (PaletteData.tempAlarmMode)
                {
                    case TEMP_ALARM_MODE.TEMP_ALARM_ENABLED_BETWEEN_MIN_MAX_THRESHOLDS:
                    case TEMP_ALARM_MODE.TEMP_ALARM_ENABLED_OUTSIDE_MIN_MAX_THRESHOLDS:
                    case TEMP_ALARM_MODE.TEMP_ALARM_ENABLED_ABOVE_MAX_THRESHOLD:
                    case TEMP_ALARM_MODE.TEMP_ALARM_ENABLED_BELOW_MIN_THRESHOLD:
                    case TEMP_ALARM_MODE.TEMP_ALARM_DEWPOINT:
                        return true;
                    default:
                        return false;
                }
            }
        }

        public Boolean EnableIsotherms(Boolean enable)
        {
            Boolean change = false;
            if (enable)
            {
                if (PaletteData.tempAlarmMode != TEMP_ALARM_MODE.TEMP_ALARM_ISOTHERM)
                {
                    PaletteData.tempAlarmMode = TEMP_ALARM_MODE.TEMP_ALARM_ISOTHERM;
                    change = true;
                }
            }
            else
            {
                // Disabling only clears isotherm mode, so a colour-alarm mode that is active is
                // left alone.
                if (PaletteData.tempAlarmMode == TEMP_ALARM_MODE.TEMP_ALARM_ISOTHERM)
                {
                    PaletteData.tempAlarmMode = TEMP_ALARM_MODE.TEMP_ALARM_DISABLED;
                    change = true;
                }
            }
            if (change && this.PropertyChanged != null)
            {
                this.PropertyChanged.Invoke(this, new PropertyChangedEventArgs("IsothermsEnabled"));
            }
            return false;
        }

        public Boolean EnableColorAlarms(Boolean enable)
        {
            Boolean change = false;
            IR_PALETTE_DATA_VGPB data = null;
            DictionaryBufferHelpers.GetPaletteData(DictionaryBufferHelpers.DEFAULT_SINGLE_FRAME_INDEX, ref _sourceData, out data);
            if (enable)
            {
                // Every listed mode, including isotherm and dewpoint, is reset to the
                // between-thresholds alarm and marked as a change, so the event fires even if that
                // mode was already set; a value not listed is left as it is.
                switch (PaletteData.tempAlarmMode)
                {
                    case TEMP_ALARM_MODE.TEMP_ALARM_DISABLED:
                    case TEMP_ALARM_MODE.TEMP_ALARM_ENABLED_BETWEEN_MIN_MAX_THRESHOLDS:
                    case TEMP_ALARM_MODE.TEMP_ALARM_ENABLED_OUTSIDE_MIN_MAX_THRESHOLDS:
                    case TEMP_ALARM_MODE.TEMP_ALARM_ENABLED_ABOVE_MAX_THRESHOLD:
                    case TEMP_ALARM_MODE.TEMP_ALARM_ENABLED_BELOW_MIN_THRESHOLD:
                    case TEMP_ALARM_MODE.TEMP_ALARM_ISOTHERM:
                    case TEMP_ALARM_MODE.TEMP_ALARM_DEWPOINT:
                        data.tempAlarmMode = TEMP_ALARM_MODE.TEMP_ALARM_ENABLED_BETWEEN_MIN_MAX_THRESHOLDS;
                        change = true;
                        break;
                }
            }
            else
            {
                // Disabling always writes DISABLED and raises the event, which also switches off
                // isotherms if they were active.
                data.tempAlarmMode = TEMP_ALARM_MODE.TEMP_ALARM_DISABLED;
                change = true;
            }
            if (change && this.PropertyChanged != null)
            {
                this.PropertyChanged.Invoke(this, new PropertyChangedEventArgs("ColorAlarmsEnabled"));
            }
            return false;
        }

        /// <summary>
        /// Converts the temperature to Celsius as a float and maps it through colour map 0. It
        /// returns black when there is no engine or no map.
        /// </summary>
        public System.Drawing.Color GetPaletteColorForTemp([In] double dblTemp, [In] TemperatureUnit tu)
        {
            System.Drawing.Color rc = System.Drawing.Color.Black;
            if (OperatingColorEngine != null)
            {
                ColorMapper mapper = OperatingColorEngine.GetColorMap(0);
                if (mapper != null)
                {
                    float tempC = (float)TemperatureMath.ConvertTemperatureUnits(dblTemp, tu, TemperatureUnit.Celsius);
                    rc = mapper.MapTemperature(tempC);
                }
            }
            return rc;
        }

        public Object GetPaletteBarBitmap([In] BITMAP_OBJECT_TYPE bmpType, Boolean vertical, [In] System.Drawing.Color borderColor, [In] System.Drawing.Color transparentColor, [In] int requiredWidth, [In] int requiredHeight)
        {
            int colorMapIndex = 0;
            int paletteEntryCount = 256;
            if (_operatingColorEngine != null)
                _operatingColorEngine.GetColorMap(colorMapIndex);
            // The bar image comes from a 256-entry definition of the record's current scheme,
            // drawn at the requested width and height.
            return IRPaletteDef.GetIRPaletteDefinition(PaletteData.paletteScheme, paletteEntryCount).GetPaletteImage(false, requiredWidth, requiredHeight);
        }

        public Boolean IsAssociatedWithIRImage
        {
            get { return true; }
        }

        public int PaletteEntriesCount
        {
            get { return 0; }
        }

        public float[] GetPaletteTemperatureEntries(int numEntries, TemperatureUnit desiredTempUnits)
        {
            return null;
        }

        [CLSCompliant(false)]
        public uint[] GetPaletteARGBEntries(int numEntries, Boolean useIsothermSettings, Boolean useColorAlarmsSettings)
        {
            return null;
        }

        public System.Drawing.Color[] GetPaletteColorEntries(int numEntries, Boolean useIsothermSettings, Boolean useColorAlarmsSettings)
        {
            return null;
        }

        public System.Drawing.Bitmap BuildIRPaletteBarBitmap(Boolean horizontalBmp, int borderWidthPixels, int saturationAreaLengthPixels, int saturationAreaDividerWidthPixels, int paletteAreaWidthPixels, int paletteAreaHeightPixels, System.Drawing.Color borderColor, Boolean invertedDirection, Boolean useIsothermSettings, Boolean useColorAlarmsSettings)
        {
            return null;
        }

        public void AutoScale(TemperatureUnit desiredTempUnits, ref float rangeMin, ref float rangeMax)
        {
        }

        public ColorAlarmMode AlarmMode
        {
            get { return default(ColorAlarmMode); }
            set { }
        }
        #endregion

        #region Local Methods
        /// <summary>
        /// The standard schemes are always valid. CUSTOM is valid only when allowCustom is true, and
        /// any other value is rejected.
        /// </summary>
        public static Boolean IsValidIRPaletteScheme(IR_PALETTE scheme, Boolean allowCustom)
        {
            switch (scheme)
            {
                case IR_PALETTE.BLUE_RED:
                case IR_PALETTE.HIGH_CONTRAST:
                case IR_PALETTE.HOT_METAL:
                case IR_PALETTE.GRAYSCALE:
                case IR_PALETTE.GRAYSCALE_INVERTED:
                case IR_PALETTE.AMBER:
                case IR_PALETTE.IRONBOW:
                case IR_PALETTE.AMBER_INVERTED:
                case IR_PALETTE.HIGH_CONTRAST_VT:
                case IR_PALETTE.RAINBOW_VT:
                case IR_PALETTE.RAINBOW:
                case IR_PALETTE.IRONBOW_VT:
                case IR_PALETTE.HOT_METAL_VT:
                    return true;
                case IR_PALETTE.CUSTOM:
                    return allowCustom;
                default:
                    return false;
            }
        }

        /// <summary>
        /// Accepts the auto mode and the three fixed modes (min, max, both); any other numeric
        /// value is rejected.
        /// </summary>
        public static Boolean IsValidPaletteScaleMode(PaletteScaleMode mode)
        {
            switch (mode)
            {
                case PaletteScaleMode.PSM_AUTO:
                case PaletteScaleMode.PSM_FIX_MAX:
                case PaletteScaleMode.PSM_FIX_BOTH:
                case PaletteScaleMode.PSM_FIX_MIN:
                    return true;
                default: return false;
            }
        }

        /// <summary>
        /// Accepts the five named saturation-colour choices, custom included.
        /// </summary>
        public static Boolean IsValidPaletteSaturationColorChoice(PaletteSaturationColorChoice choice)
        {
            switch (choice)
            {
                case PaletteSaturationColorChoice.PSCC_OFF:
                case PaletteSaturationColorChoice.PSCC_REDBLUE:
                case PaletteSaturationColorChoice.PSCC_STANDARD:
                case PaletteSaturationColorChoice.PSCC_WHITEBLACK:
                case PaletteSaturationColorChoice.PSCC_CUSTOM:
                    return true;
                default: return false;
            }
        }
        #endregion
    }
}
