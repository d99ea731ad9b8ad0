using System;
using System.Runtime.InteropServices;
using Selmetra.Thermography.IRAccess;
using Selmetra.Thermography.IRData;
using ClrMarshal;

namespace Selmetra.Thermography.IRImage
{
    /// <summary>
    /// Helper class which converts sensor data to render data.
    /// This class is a ported version of the TCMapper object originally created
    /// in C++ used on the C4K.
    ///
    /// NOTE:  Based on TCMapper_Romulus.
    /// </summary>
    internal class TCMapper_Nemesis : TCMapper
    {
        ///////////////////////////////////////////////
        //      UC DATA MEMBERS                      
        ///////////////////////////////////////////////

        /// <summary>
        /// Current palette minimum temperature at last histogram calculation for colors.
        /// </summary>
        protected float _colorHistogramPrevPaletteMinC;

        /// <summary>
        /// Current palette maximum temperature at last histogram calculation for colors.
        /// </summary>
        protected float _colorHistogramPrevPaletteMaxC;

        /// <summary>
        /// Current emissivity value at last histogram calculation for colors. 
        /// </summary>
        protected float _colorHistogramPrevEmissivity;

        /// <summary>
        /// Current background temperature at last histogram calculation for colors. 
        /// </summary>
        protected float _colorHistogramPrevBgTempC;

        /// <summary>
        /// Current transmission correction coefficient at last histogram calculation for colors. 
        /// </summary>
        protected float _colorHistogramPrevTransmissionCorrectionCoeff;

        /// <summary>
        /// Color histogram.  Based on the palette min and max, emissivity, background temperature and transfer correction coefficient.
        /// </summary>
        protected readonly ScopedArrayHandle _colorHistogram;

        /// <summary>
        /// The number of bins to use for computing the histogram.
        /// </summary>
        static protected UInt32 HISTOGRAM_BIN_COUNT;

        /// <summary>
        /// The cut off value used when deciding whether we should return the low value for the color map.
        /// If there were more than this number of pixels with those sensor values, we ignore pegging.
        /// This is only used when using the histogram for THE VAR file values. Otherwise we'll apply
        /// more advanced pegging rules only used by this version of the histogram code. Pegging based
        /// on the total number of pixels has been superceded by temperature weighted determination of
        /// pegging for the low and high color values.
        /// </summary>
        static protected UInt32 PALVAR_HCPBinLimit;

        /// <summary>
        /// The cut off value used when deciding whether we should return the low value for the color map.
        /// If there were more than this percent of pixels by TEMPERATURE with those sensor values,
        /// we ignore pegging based on total pixels and use the distance between the lowest bin
        /// containing HCPBinLimit pixels and the next lowest bin containing less than HCBinLimit pixels,
        /// and decide if the distance is greater than HCPTempLimitPercent, in which case we use 
        /// the value corresponding to the boundary of the largest bin instead (raw sensor).
        /// </summary>
        static protected UInt32 PALVAR_HCPTempLimitPercent;

        /// <summary>
        /// Static initialization of the histogram settings.
        /// </summary>
        static TCMapper_Nemesis()
        {
            PALVAR_HCPTempLimitPercent = 0;
            // These fixed values apply to every instance: a 256-bin histogram and a bin-count
            // pegging limit, with the temperature-percent limit switched off.
            PALVAR_HCPBinLimit = 21943;
            HISTOGRAM_BIN_COUNT = 256;
        }

        ///////////////////////////////////////////////
        //      UC METHODS                         
        ///////////////////////////////////////////////

        /// <summary>
        /// Constructor; as TCMapper_Romulus's.
        /// </summary>
        public TCMapper_Nemesis(int numDistinctPaletteColors,
            IRSensor irSensor,
            IIRPaletteScaleSetup palScaleSetup,
            IIRIsothermScaleSetup isoScaleSetup,
            IIRColorAlarmScaleSetup caScaleSetup,
            ref int err)
            :
            base(numDistinctPaletteColors, irSensor, palScaleSetup, isoScaleSetup, caScaleSetup, ref err)
        {
            _colorHistogram = new ScopedArrayHandle();
            TCMapper_Nemesis_Init();
        }

        /// <summary>
        /// Initilaization:
        /// Reset the color histogram.
        /// </summary>
        protected virtual void TCMapper_Nemesis_Init()
        {
            // Initialize UC member variables
            this._colorHistogramPrevPaletteMinC = 0;
            this._colorHistogramPrevPaletteMaxC = 0;
            this._colorHistogramPrevEmissivity = 0.0f;
            this._colorHistogramPrevBgTempC = 0.0f;
            this._colorHistogramPrevTransmissionCorrectionCoeff = 0.0f;

            // Clearing the handle makes IsUltraContrastHistogramRecalcNeeded report true until a
            // new histogram is stored.
            this._colorHistogram.reset(null);
        }


        /// <summary>
        /// Distributes the non-saturated palette colors over the populated temperature bins,
        /// in proportion to each bin's temperature weight.
        /// </summary>
        /// <returns>The number of colors assigned, at least 1.</returns>
        protected unsafe UInt32 AssignColorWeightsAccordingToTemperatureWeights_VAR3(
            [MarshalAs(UnmanagedType.U1)] Boolean inverted,
            UInt32 firstNotEmptyBinInTemperatureWeightsTable,
            UInt32 lastNotEmptyBinInTemperatureWeightsTable,
            float accumulatedTemperatureWeight,
            float* temperatureWeightsTable,
            UInt32 temperatureWeightsTableLength,
            UInt32* colorWeightsTable,
            UInt32 colorWeightsTableLength,
            UInt32 NUM_NON_SATURATED_COLOR_ENTRIES)
        {
            UInt32 assignedColors = 0;
            // This assumes the last bin index is not below the first. If it were, the unsigned
            // subtraction would wrap to a huge count.
            UInt32 binCount = lastNotEmptyBinInTemperatureWeightsTable - firstNotEmptyBinInTemperatureWeightsTable + 1;

            // A single populated bin receives every color.
            if (binCount <= 1)
            {
                // All non-saturated colors go to the one populated bin. With 224 entries, for
                // example, that bin receives 224.
                colorWeightsTable[firstNotEmptyBinInTemperatureWeightsTable] = NUM_NON_SATURATED_COLOR_ENTRIES;
                return NUM_NON_SATURATED_COLOR_ENTRIES;
            }

            float colorEntries = (float)NUM_NON_SATURATED_COLOR_ENTRIES;
            if (!inverted)
            {
                // Walk down from the last populated bin.
                UInt32 bin = lastNotEmptyBinInTemperatureWeightsTable;
                for (UInt32 n = 0; n < binCount; ++n, --bin)
                {
                    // A bin's share is its weight over the total, rounded to the nearest color.
                    // For example, a weight of 0.1 with 224 entries gives 22 colors.
                    float weight = (float)(temperatureWeightsTable[bin] / (double)accumulatedTemperatureWeight);
                    UInt32 colors = Math.Min(NUM_NON_SATURATED_COLOR_ENTRIES, (UInt32)Math.Floor(weight * (double)colorEntries + 0.5));
                    colorWeightsTable[bin] = colors;
                    assignedColors += colors;
                    // Bins are filled from the top down, so rounding may leave the lower bins with
                    // no colors once the budget has been spent. The overflow is taken off the bin
                    // that crossed the limit, which keeps the total at exactly
                    // NUM_NON_SATURATED_COLOR_ENTRIES.
                    if (assignedColors >= NUM_NON_SATURATED_COLOR_ENTRIES)
                    {
                        // Trim the overflow from the bin just assigned.
                        UInt32 excess = assignedColors - NUM_NON_SATURATED_COLOR_ENTRIES;
                        assignedColors -= excess;
                        colorWeightsTable[bin] = colors - excess;
                        break;
                    }
                }
            }
            else
            {
                float inverseWeightSum = 0.0f;
                // The sum runs through the last populated bin, matching the binCount bins covered
                // by the loop below.
                for (UInt32 bin = firstNotEmptyBinInTemperatureWeightsTable; bin <= lastNotEmptyBinInTemperatureWeightsTable; ++bin)
                {
                    inverseWeightSum = (float)(accumulatedTemperatureWeight - (double)temperatureWeightsTable[bin] + inverseWeightSum);
                }

                for (UInt32 n = 0; n < binCount; ++n)
                {
                    if (assignedColors == NUM_NON_SATURATED_COLOR_ENTRIES)
                    {
                        colorWeightsTable[n] = 0;
                    }
                    else
                    {
                        float weight = (float)(temperatureWeightsTable[n] / (double)inverseWeightSum);
                        // In this branch the weights are read from n and written to the mirrored
                        // bin, and the running total adds that mirrored bin, while the zeroing
                        // uses n.
                        colorWeightsTable[lastNotEmptyBinInTemperatureWeightsTable - n] = Math.Min(NUM_NON_SATURATED_COLOR_ENTRIES, (UInt32)(weight * (double)colorEntries));
                        assignedColors += colorWeightsTable[lastNotEmptyBinInTemperatureWeightsTable - n];
                    }
                }
            }

            // The result is at least 1, so a caller that divides by it never sees zero.
            return Math.Max(1u, assignedColors);
        }


        /// <summary>
        /// Flags the histogram buckets whose sensor value range contains a special (transparent) color range.
        /// </summary>
        /// <param name="histogram">The histogram to update.</param>
        /// <param name="em">Emissivity to use.</param>
        /// <param name="bgTempC">Background temperature, in degrees C.</param>
        protected void UpdateHistogramWithTransparency(UltraContrast_Histogram_Nemesis histogram,
            float em,
            float bgTempC)
        {
            // Update the set of transparent-colored sensor values.
            UpdateSpecialColorRanges(em, bgTempC, TemperatureUnit.Celsius);


            // We have to check each bucket to see if it contains a value which would have transparency on...
            // these hit-flags are used by the analysis code for UltraContrast debug.
            if (this._specialRangeTemperatureCount > 0)
            {
                for (Int32 i = 0; i < (Int32)histogram.bucketsLength; ++i)
                {

                    // Check to see if the bucket contains any value in the special colors list (transparent things).
                    for (Int32 j = 0; j < (Int32)this._specialRangeTemperatureCount; ++j)
                    {
                        // A bucket is flagged if its sensor range falls inside any special range.
                        // The inner loop stops at the first match.
                        if (histogram.buckets[i].BinRangeContainedIn(_specialRangeTemperatures[j].minPowerValue, _specialRangeTemperatures[j].maxPowerValue))
                        {
                            histogram.buckets[i].hasTransparentColors = true;
                            break;
                        }
                    }

                }
            }
        }


        /// <summary>
        /// Checks to see if a new histogram recalculation is necessary.
        /// This determination is based on the current active palette setting, emissivity,
        /// background temperature, and transmission correction coefficient.
        /// </summary>
        /// <param name="currentEmissivity"></param>
        /// <param name="currentBgTempC"></param>
        /// <param name="currentTransmissionCorrectionCoeff"></param>
        /// <returns>True if recalculation is required, false otherwise.</returns>
        [return: MarshalAs(UnmanagedType.U1)]
        protected bool IsUltraContrastHistogramRecalcNeeded(float currentEmissivity, float currentBgTempC, float currentTransmissionCorrectionCoeff)
        {
            float paletteMaxC = 0f; // Palette max color value.
            float paletteMinC = 0f; // Palette min color value.

            // Any nonzero status from the palette query forces a recalculation. Note that the
            // limits are requested in Fahrenheit but compared against fields named as Celsius.
            if (0 != GetPaletteMinAndMax(0, TemperatureUnit.Fahrenheit, ref paletteMinC, ref paletteMaxC))
                return true;

            // The cached histogram is reused only when it exists and every input matches its
            // previous value exactly. Any change to a float, however small, triggers a rebuild.
            if (_colorHistogram.GetHandle() != null &&
                _colorHistogramPrevPaletteMinC == paletteMinC &&
                _colorHistogramPrevPaletteMaxC == paletteMaxC &&
                _colorHistogramPrevEmissivity == currentEmissivity &&
                _colorHistogramPrevBgTempC == currentBgTempC &&
                _colorHistogramPrevTransmissionCorrectionCoeff == currentTransmissionCorrectionCoeff)
            {
                return false;
            }

            return true;
        }


        /// <summary>
        /// Given a table of UInt32 values, determine the first and last index which contains a non-zero
        /// value. If no index containst non-zero values, firstNonZeroIndex is equal to tableLen
        /// and lastNonZeroIndex is 0.
        /// </summary>
        /// <returns>True if a non-zero value was found.</returns>
        [return: MarshalAs(UnmanagedType.U1)]
        unsafe protected bool FindFirstAndLastNonZero(UInt32* table, UInt32 tableLen, ref UInt32 firstNonZeroIndex, ref UInt32 lastNonZeroIndex)
        {
            // Initialize indexes
            firstNonZeroIndex = tableLen;
            lastNonZeroIndex = 0;

            // Scan the table to find first and last index containing nonzero weights.
            for (UInt32 i = 0; i < tableLen; ++i)
            {
                if (0 != table[i])
                {
                    // Because tableLen is used as the "not yet set" marker, only the first nonzero
                    // entry updates the first index.
                    if (firstNonZeroIndex == tableLen)
                    {
                        firstNonZeroIndex = i;
                    }
                    lastNonZeroIndex = i;
                }
            }

            // If firstNonZeroIndex has not been updated, we didn't see any nonzeros.
            Boolean result = firstNonZeroIndex != tableLen;
            return result;
        }


        /// <summary>
        /// Dispose of unmanaged memory.
        /// </summary>
        /// <param name="disposing"></param>
        [System.Runtime.ExceptionServices.HandleProcessCorruptedStateExceptions()]
        protected override void Dispose([MarshalAs(UnmanagedType.U1)] bool disposing)
        {
            if (disposing)
            {
                // The empty try keeps the cleanup in finally blocks so that it cannot be cut short
                // by a thread abort. The nested finally releases the histogram even if the base
                // Dispose throws.
                try
                {
                }
                finally
                {
                    try
                    {
                        base.Dispose(disposing);
                    }
                    finally
                    {
                        ((IDisposable)this._colorHistogram).Dispose();
                    }
                }
            }
            else
                base.Dispose(disposing);
        }
    } // class TCMapper
}
