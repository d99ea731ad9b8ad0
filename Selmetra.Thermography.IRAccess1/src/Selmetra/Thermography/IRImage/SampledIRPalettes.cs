/*
 * Holds fixed tables of 32-bit palette entries in static arrays, filled once by the static
 * constructor the first time the class is used. Some tables have values and others are
 * deliberately null.
 */
namespace Selmetra.Thermography.IRImage
{
    class SampledIRPalettes
    {
        /// <summary>
        /// Public, writable static fields, so any code that changes an array or a field changes it
        /// for every later reader.
        /// </summary>
        public static uint[] HotterMetalVTPaletteEntries;
        public static uint[] HighContrastPaletteEntries;
        public static uint[] HighContrastVTPaletteEntries;
        public static uint[] RainbowVTPaletteEntries;
        public static uint[] IronbowVTPaletteEntries;
        public static uint[] IronbowPaletteEntries;

        /// <summary>
        /// Private constructor: only the static tables are meant to be used, not instances.
        /// </summary>
        private SampledIRPalettes()
        {
        }

        static SampledIRPalettes()
        {
            // Static constructor
            uint[] hotterMetalEntries = new uint[]
            {
                0U,
                255U,
                65535U,
                16777215U
            };
            // Four entries.
            SampledIRPalettes.HotterMetalVTPaletteEntries = hotterMetalEntries;
            uint[] highContrastEntries = new uint[]
            {
                0U,
                16711935U,
                12582912U,
                16776960U,
                32768U,
                65535U,
                192U,
                16777215U
            };
            // Eight entries.
            SampledIRPalettes.HighContrastPaletteEntries = highContrastEntries;
            // These three tables are left null, so code reading them must check for null before
            // indexing.
            SampledIRPalettes.HighContrastVTPaletteEntries = null;
            SampledIRPalettes.RainbowVTPaletteEntries = null;
            SampledIRPalettes.IronbowVTPaletteEntries = null;
            uint[] ironbowEntries = new uint[]
            {
                0U,
                5570568U,
                8978475U,
                10092641U,
                10223763U,
                9766072U,
                8132557U,
                3815391U,
                677612U,
                29683U,
                37369U,
                46333U,
                709374U,
                5303295U,
                11860735U,
                16777215U
            };
            // Sixteen entries, the longest table; it starts and ends with the same values as the
            // other two filled tables.
            SampledIRPalettes.IronbowPaletteEntries = ironbowEntries;
        }
    }
}
