using System;
using System.Drawing;
using Selmetra.Thermography.IRAccess;

namespace Selmetra.Thermography.SmartView.Components
{
    /// <summary>What changed in a Palette.</summary>
    public enum PaletteChangedHint
    {
        MajorChange = 0,
        PaletteRangeChanged,
        ColorSchemeChanged,
        ColorAlarmChanged,
        ColorAlarmThresholdsChanged,
        IsothermPaletteChanged,
        IsothermThresholdsChanged,
        UltraContrastChanged
    }

    /// <summary>
    /// Which colours show temperatures outside the palette range. The values are the bits of the
    /// files' saturation-colour field (bit 0: saturation colours used; then standard, black-white,
    /// blue-red and custom colours).
    /// </summary>
    [Flags]
    public enum PaletteSaturationType
    {
        /// <summary>No saturation colours.</summary>
        None = 0,
        Standard = 2,
        BlackWhite = 4,
        BlueRed = 8,
        Custom = 16,
        /// <summary>Custom colours kept but not applied.</summary>
        Custom_Disabled = 32
    }

    /// <summary>
    /// How an infrared image is coloured: the temperature range the palette spans, its colour
    /// scheme, the alarm or isotherm colouring, saturation colours and ultra contrast. Every change
    /// is reported through PaletteChanged with what changed, so the image can apply it.
    /// </summary>
    public class Palette
    {
        public delegate void PaletteChangedHandler(object sender, PaletteChangedHint hint);

        public event PaletteChangedHandler PaletteChanged;

        private readonly TemperatureRange range = new TemperatureRange();
        private readonly TemperatureAlarm colorAlarm = new TemperatureAlarm();
        private PaletteColorScheme colorScheme;
        private PaletteSaturationType saturationColorType;
        private Color saturationColorLow;
        private Color saturationColorHigh;
        private bool ultraContrastEnabled;

        public Palette()
        {
            range.TemperatureRangeChanged += delegate { OnPaletteChanged(PaletteChangedHint.PaletteRangeChanged); };
            colorAlarm.TemperatureAlarmChanged += delegate { OnPaletteChanged(PaletteChangedHint.ColorAlarmThresholdsChanged); };
        }

        /// <summary>The temperatures the palette's colours span.</summary>
        public TemperatureRange Range
        {
            get { return range; }
        }

        /// <summary>Alarm or isotherm colouring and its thresholds.</summary>
        public TemperatureAlarm ColorAlarm
        {
            get { return colorAlarm; }
        }

        public PaletteColorScheme ColorScheme
        {
            get { return colorScheme; }
            set
            {
                bool changed = colorScheme.key != value.key || colorScheme.title != value.title;
                colorScheme = value;
                if (changed)
                    OnPaletteChanged(PaletteChangedHint.ColorSchemeChanged);
            }
        }

        public PaletteSaturationType SaturationColorType
        {
            get { return saturationColorType; }
            set
            {
                if (saturationColorType != value)
                {
                    saturationColorType = value;
                    OnPaletteChanged(PaletteChangedHint.ColorAlarmChanged);
                }
            }
        }

        public Color SaturationColorLow
        {
            get { return saturationColorLow; }
            set
            {
                if (saturationColorLow != value)
                {
                    saturationColorLow = value;
                    OnPaletteChanged(PaletteChangedHint.ColorAlarmChanged);
                }
            }
        }

        public Color SaturationColorHigh
        {
            get { return saturationColorHigh; }
            set
            {
                if (saturationColorHigh != value)
                {
                    saturationColorHigh = value;
                    OnPaletteChanged(PaletteChangedHint.ColorAlarmChanged);
                }
            }
        }

        public bool UltraContrastEnabled
        {
            get { return ultraContrastEnabled; }
            set
            {
                if (ultraContrastEnabled != value)
                {
                    ultraContrastEnabled = value;
                    OnPaletteChanged(PaletteChangedHint.UltraContrastChanged);
                }
            }
        }

        /// <summary>Whether the image can only be shown with ultra contrast (no temperature scale).</summary>
        public bool UltraContrastRequired { get; set; }

        protected void OnPaletteChanged(PaletteChangedHint hint)
        {
            PaletteChanged?.Invoke(this, hint);
        }
    }
}
