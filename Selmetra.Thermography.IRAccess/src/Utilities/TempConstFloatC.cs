namespace Selmetra.Thermography.IRAccess.Utilities
{
    #region Temp Related
    /// <summary>
    /// Holds shared temperature, emissivity and transmission limits. Despite the class name, many
    /// members are double.
    /// </summary>
    public static class TempConstFloatC
    {
        public const float MIN_PALETTE_SPAN = 0.1F;

        //-273.15C means the same as 0K. It's the absolute zero and we aren't allowed to use temperatures that are lower than this
        public const float ABSOLUTE_ZERO = -273.15F;
        /// <summary>
        /// Adding this to a Celsius value gives Kelvin, for example 25 C + 273.15 = 298.15 K.
        /// </summary>
        public const float OFFSET_FROM_ABSOLUTE_ZERO = 273.15F;

        public const double MIN_EMISSIVITY_VALUE = 0.01;
        public const double MAX_EMISSIVITY_VALUE = 1.0;
        /// <summary>
        /// Tolerance for emissivity comparisons, so values within 0.005 are treated as equal.
        /// </summary>
        public const double EMISSIVITY_EPSILON = 0.005;

        /// <summary>
        /// This is the float 0.3 widened to double, which is why it is not exactly 0.3.
        /// </summary>
        public const double MIN_TRANSMISSION_CORRECTION_COEFFICIENT_VALUE = 0.30000001192092896;
        public const double MAX_TRANSMISSION_CORRECTION_COEFFICIENT_VALUE = 1.0;
        /// <summary>
        /// This is the float 0.05 widened to double.
        /// </summary>
        public const double TRANSMISSION_CORRECTION_COEFFICIENT_EPSILON = 0.05000000074505806;

        //this is to used on comparissons
        public const double TEMP_C_INTERVAL_EPSILON = 0.001;

        //This is for double precision
        public const double ABSOLUTE_ZERO_TEMP_CELSIUS = -273.15;
        public const double ABSOLUTE_ZERO_TEMP_KELVIN = 0.00;
        public const double ABSOLUTE_ZERO_TEMP_FAHRENHEIT = -459.67;

        /// <summary>
        /// Equals 5/9, for example (212 F - 32) * 5/9 = 100 C.
        /// </summary>
        public const double FAHRENHEIT_INTO_C_FACTOR = 0.5555555555555555;
        public const double CELSIUS_INTO_FAHRENHEIT_FACTOR = 1.80;


        public const double MIN_TEMP_C_INTERVAL = 0.1;       //celsius or kelvin -> constants should be the same
        public const double MIN_PAL_SCALE_INTERVAL = 0.1;

        /// <summary>
        /// Equals 0.1 * 1.8, the Celsius minimum interval expressed as a Fahrenheit span.
        /// </summary>
        public const double MIN_PAL_SCALE_INTERVAL_F = 0.18000000000000002;
    }

    public enum CompressionScheme
    {
        None = 0,
        Lossless_Fast = 1,
        Lossless_HighCompression = 2
    }

    public interface IImageCaching
    {
        void UpdateImageCache(object o);
    }
    #endregion
}
