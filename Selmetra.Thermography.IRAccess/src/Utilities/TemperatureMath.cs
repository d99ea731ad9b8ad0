/*
 * Converts temperatures between Celsius, Kelvin and Fahrenheit, for single values, for spreads and
 * for whole arrays. The absolute-value conversions clamp each result at absolute zero in the
 * target unit. The spread conversion applies only the scale factor, since the offset cancels out
 * of a difference. The array overload repeats the scalar formulas element by element into a new
 * array. A constant background-temperature lower limit of -100 °C is also exposed.
 */
using System;

namespace Selmetra.Thermography.IRAccess.Utilities
{
    public static class TemperatureMath
    {
        /// <summary>
        /// A constant -100 in Celsius; none of the conversions in this class apply it.
        /// </summary>
        public static double BackgroundTemperature_LowerLimit_Celsius
        {
            get { return -100; }
        }

        /// <summary>
        /// Convert from one temperature unit to another
        /// </summary>
        /// <param name="temp">temperature to convert</param>
        /// <param name="srcTU">current unit</param>
        /// <param name="desiredTU">desired unit</param>
        /// <returns>Converted temperate value</returns>
        public static double ConvertTemperatureUnits(double temp, TemperatureUnit srcTU, TemperatureUnit desiredTU)
        {
            double t = temp;
            // Equal units return the input unchanged and skip the clamp, so -300 °C in gives -300
            // out.
            if (srcTU == desiredTU)
            {
                return t;
            }

            if (srcTU == TemperatureUnit.Celsius)
            {
                if (desiredTU == TemperatureUnit.Kelvin)
                {
                    // Clamped at absolute zero: 25 °C gives 298.15 K, while -300 °C would give
                    // -26.85 and becomes 0.
                    t = Math.Max(0.0, temp + 273.15);
                }
                else // fahrenheit
                {
                    // Any target other than Kelvin takes this branch. 100 °C gives about 212 °F,
                    // and anything below -459.67 °F is raised to it.
                    t = Math.Max(-459.67, temp * 1.8f + 32);
                }
            }
            else if (srcTU == TemperatureUnit.Kelvin)
            {
                if (desiredTU == TemperatureUnit.Celsius)
                {
                    t = Math.Max(-273.15, temp - 273.15);
                }
                else // fahrenheit
                {
                    // 273.15 K × 1.8 − 459.67 gives about 32 °F.
                    t = Math.Max(-459.67, temp * 1.8f + -459.67);
                }
            }
            else // fahrenheit
            {
                if (desiredTU == TemperatureUnit.Celsius)
                {
                    // 212 °F gives (212 − 32) × 5 / 9 = 100 °C, floored at -273.15.
                    t = Math.Max(-273.15, (temp - 32) * 5 / 9);
                }
                else // kelvin
                {
                    // Subtracting -459.67 shifts to the absolute scale first: 32 °F gives 491.67 ×
                    // 5 / 9 = 273.15 K.
                    t = Math.Max(0.0, (temp - -459.67) * 5 / 9);
                }
            }
            return t;
        }

        /// <summary>
        /// Convert from one temperature unit to another
        /// </summary>
        /// <param name="temp">temperature to convert</param>
        /// <param name="srcTU">current unit</param>
        /// <param name="desiredTU">desired unit</param>
        /// <returns>Converted temperate value</returns>
        public static double ConvertStdDeviationTemperatureUnits(double temp, TemperatureUnit srcTU, TemperatureUnit desiredTU)
        {
            double t = temp;
            if (srcTU == desiredTU)
            {
                return t;
            }

            // A spread is a difference of two temperatures, so the offsets cancel and only the
            // scale factor matters; no clamp is applied, since a spread has no absolute-zero
            // floor.
            if (srcTU == TemperatureUnit.Kelvin)
            {
                if (desiredTU == TemperatureUnit.Celsius)
                {
                    t = temp;
                }
                else // fahrenheit
                {
                    // 2 K of spread gives 3.6 °F.
                    t = temp * 1.8f;
                }
            }
            else if (srcTU == TemperatureUnit.Celsius)
            {
                if (desiredTU == TemperatureUnit.Kelvin)
                {
                    t = temp;
                }
                else // fahrenheit
                {
                    t = temp * 1.8f;
                }
            }
            else // fahrenheit
            {
                // From Fahrenheit the factor is 5/9 whatever the target, so 9 °F of spread gives
                // 5.
                t = temp * 5 / 9;
            }
            return t;
        }

        /// <summary>
        /// Convert Array from one temperature unit to another
        /// </summary>
        /// <param name="temp">temperature values to convert</param>
        /// <param name="srcTU">current unit</param>
        /// <param name="desiredTU">desired unit</param>
        /// <returns>Converted temperatue value array</returns>
        public static float[] ConvertTemperatureUnits(float[] temp, TemperatureUnit srcTU, TemperatureUnit desiredTU)
        {
            // A new array is returned in every case, even for equal units, and the input array is
            // only read. A null array throws at temp.Length, and an empty one yields an empty
            // result.
            float[] t = new float[temp.Length];
            if (srcTU == desiredTU)
            {
                for (int i = 0; i < temp.Length; i++)
                {
                    t[i] = temp[i];
                }
                return t;
            }

            // The unit tests are repeated for each element, using the scalar formulas and clamps,
            // and each result is narrowed to float.
            for (int i = 0; i < temp.Length; i++)
            {
                if (srcTU == TemperatureUnit.Celsius)
                {
                    if (desiredTU == TemperatureUnit.Kelvin)
                    {
                        t[i] = (float)Math.Max(0.0, temp[i] + 273.15);
                    }
                    else // fahrenheit
                    {
                        t[i] = (float)Math.Max(-459.67, temp[i] * 1.8f + 32);
                    }
                }
                else if (srcTU == TemperatureUnit.Kelvin)
                {
                    if (desiredTU == TemperatureUnit.Celsius)
                    {
                        t[i] = (float)Math.Max(-273.15, temp[i] - 273.15);
                    }
                    else // fahrenheit
                    {
                        t[i] = (float)Math.Max(-459.67, temp[i] * 1.8f + -459.67);
                    }
                }
                else // fahrenheit
                {
                    if (desiredTU == TemperatureUnit.Celsius)
                    {
                        t[i] = (float)Math.Max(-273.15, (temp[i] - 32) * 5.0f / 9.0f);
                    }
                    else // kelvin
                    {
                        t[i] = (float)Math.Max(0.0, (temp[i] - -459.67) * 5 / 9);
                    }
                }
            }
            return t;
        }
    }
}
