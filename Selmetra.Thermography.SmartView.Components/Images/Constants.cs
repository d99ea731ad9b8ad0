using System;

namespace Selmetra.Thermography.SmartView.Components
{
    /// <summary>Values the radiometric code shares.</summary>
    public static class RadiometricConstants
    {
        /// <summary>The frame of a single (still) image.</summary>
        public const int DEFAULT_SINGLE_FRAME_INDEX = 0;

        /// <summary>Size of the camera's 640x480 display.</summary>
        public const int DEFAULT_LCD_640X480_XSIZE = 640;
        public const int DEFAULT_LCD_640X480_YSIZE = 480;
    }

    /// <summary>Values of the statistics an image works out for its markers.</summary>
    public static class SmartCamImageStatistics
    {
        /// <summary>
        /// The "no value" statistic [C]: below absolute zero, so below every temperature range;
        /// markers show it blank.
        /// </summary>
        public const float MIN_TEMP = -274.15f;
    }

    /// <summary>Kinds of marker (an image's supported kinds, the kind the mouse places).</summary>
    [Flags]
    public enum MarkerTypes
    {
        None = 0,
        PointMarker = 1,
        LineMarker = 2,
        ShapeMarker = 4
    }

    /// <summary>The temperature units offered for choice; values as TemperatureUnit's.</summary>
    public enum TemperatureUnit_UI
    {
        kelvin_UI = 0,
        centigrade_UI = 1,
        fahrenheit_UI = 2
    }

    /// <summary>The temperature units offered where distances are SI only; values as TemperatureUnit's.</summary>
    public enum TemperatureUnit_UI_SIOnly
    {
        centigrade_UI = 1,
        fahrenheit_UI = 2
    }
}
