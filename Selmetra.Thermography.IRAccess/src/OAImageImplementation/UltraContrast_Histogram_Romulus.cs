/*
 * Sorts float values into equal-width buckets between a given minimum and maximum. Each bucket
 * records its bin bounds, how many values it got, and the lowest and highest of them. Process must
 * run first, because the other histogram methods read the buckets it builds and return defaults
 * while buckets is null. UpdateBinLogCounts turns the counts into a running sum of
 * floor(log2(count)) per bucket. The color index fields and special-color flag are stored for
 * callers and not used here.
 */
using System;

using Selmetra.Thermography.IRAccess.ProtocolBuffers;
using Selmetra.Thermography.IRAccess.LegacyIS2;
using Selmetra.Thermography.IRAccess.Utilities;

namespace Selmetra.Thermography.IRAccess.OAImageImplementation
{
    // image pixel coloring strategy, aka up contrast...
    public class UltraContrast_HistogramBucket_Romulus
    {
        // holds information about the pixels that land in this range
        public int count = 0; // number of data points in this bucket
        public int cumulativeProcessedCount = 0; // log2 of count to get more reasonable count numbers...
        public double lowestValue_Actual = double.MaxValue; // data points range low to high...
        public double highestValue_Actual = double.MinValue; // bucket may or may not contain
        public double lowestValue_Bin = double.MaxValue;
        public double highestValue_Bin = double.MinValue;

        public int lowestColorIndex = 0;
        public int highestColorIndex = 0;

        public bool hasTransparentColors = false;
        /// <summary>
        /// Resets to sentinels of 10000 and -10000 rather than the double extremes the field
        /// initializers use, so the first Update value within that span replaces both.
        /// </summary>
        public void Init()
        {
            count = 0;
            cumulativeProcessedCount = 0;
            lowestValue_Actual = 10000;
            highestValue_Actual = -10000;
            lowestValue_Bin = 10000;
            highestValue_Bin = -10000;
            lowestColorIndex = 0;
            highestColorIndex = 0;
            hasTransparentColors = false;
        }
        public bool GetHasSpecialColorFlag()
        {
            return hasTransparentColors;
        }
        public bool SetHasSpecialColorFlag(bool value)
        {
            hasTransparentColors = value;
            return hasTransparentColors;
        }
        public void Update(double value)
        {
            ++count;
            lowestValue_Actual = Math.Min(lowestValue_Actual, value);
            highestValue_Actual = Math.Max(highestValue_Actual, value);
        }
        public Boolean Contains(double powerValue, double rangeLow, double rangeHigh)
        {
            if ((powerValue >= rangeLow) && (powerValue <= rangeHigh))
            {
                return true;
            }
            return false;
        }
        /// <summary>
        /// Returns true when either bin edge falls inside [minValue, maxValue], so a bin extending
        /// past the range on both sides returns false. Example: a bin from 20 to 25 gives false
        /// against 21 to 24 and true against 24 to 30.
        /// </summary>
        public Boolean BinRangeContainedIn(double minValue, double maxValue)
        {
            if (Contains(lowestValue_Bin, minValue, maxValue)) { return true; }
            if (Contains(highestValue_Bin, minValue, maxValue)) { return true; }
            return false;
        }
    }

    public class UltraContrast_Histogram_Romulus
    {
        public UltraContrast_HistogramBucket_Romulus[] buckets;
        public int bucketsLength;

        public double _minValue = 0;
        public double _maxValue = 0;

        /// <summary>
        /// The bin width is (max - min) / bucketCount, replaced by 0.01 when it is below 0.001, for
        /// example when min equals max. Example: min 20, max 30 and 4 buckets give width 2.5 and
        /// bins starting at 20, 22.5, 25 and 27.5. Each bin ends 0.00001 below the next start, and
        /// the last ends at exactly 30.
        /// </summary>
        public void Process(float[] originalData, int bucketCount, double minValue, double maxValue)
        {
            int dataLength = originalData.Length;
            bucketsLength = bucketCount;
            buckets = new UltraContrast_HistogramBucket_Romulus[bucketsLength];
            _minValue = minValue;
            _maxValue = maxValue;

            double min = _minValue;
            double binIncrement = (_maxValue - _minValue) / bucketsLength;
            if (binIncrement < 0.001)
            {
                binIncrement = 0.01;
            }

            buckets[0] = new UltraContrast_HistogramBucket_Romulus();
            buckets[0].Init();
            buckets[0].lowestValue_Bin = min;
            buckets[0].highestValue_Bin = min + binIncrement - 0.00001F;
            min += binIncrement;

            for (int j = 1; j < bucketsLength; ++j)
            {
                buckets[j] = new UltraContrast_HistogramBucket_Romulus();
                buckets[j].Init();
                // Later bin starts are truncated toward zero to two decimals, so 22.505 becomes
                // 22.5 and -12.345 becomes -12.34. This can leave small gaps or overlaps, which
                // the walk below accounts for.
                buckets[j].lowestValue_Bin = ((int)(min * 100)) / 100.0;
                buckets[j].highestValue_Bin = buckets[j].lowestValue_Bin + binIncrement - 0.00001F;
                min += binIncrement;
            }
            buckets[bucketsLength - 1].highestValue_Bin = (double)_maxValue;

            for (int k = 0; k < dataLength; ++k)
            {
                // assign count to data-to-bucket and
                // determine the actual  low-high for the bucket
                double d = (double)originalData[k];
                // Example with the bins above: 25 gives index 2, and 24.999995 gives index 1,
                // whose end of 24.99999 is below it, so the upward walk moves it to bucket 2.
                // Values below min or above max land in the first or last bucket.
                int bucketEntry = (int)((d - minValue) / binIncrement);
                if (bucketEntry < 0)
                {
                    bucketEntry = 0;
                }
                else if (bucketEntry >= bucketCount)
                {
                    bucketEntry = bucketCount - 1;
                }
                // do a check to see if there is rounding error in bucket assignment
                if (buckets[bucketEntry].lowestValue_Bin > d)
                {
                    for (; bucketEntry > 0 && buckets[bucketEntry].lowestValue_Bin > d; --bucketEntry)
                    {
                        ;
                    }
                }
                else if (buckets[bucketEntry].highestValue_Bin < d)
                {
                    // The upward walk can stop at bucketCount, which the clamp below pulls back to
                    // the last bucket.
                    for (; bucketEntry < bucketCount && buckets[bucketEntry].highestValue_Bin < d; ++bucketEntry)
                    {
                        ;
                    }
                }
                // guard around rounding error...
                if (bucketEntry < 0)
                {
                    bucketEntry = 0;
                }
                else if (bucketEntry >= bucketCount)
                {
                    bucketEntry = bucketCount - 1;
                }
                buckets[bucketEntry].Update(d);
            }
        }

        /// <summary>
        /// Returns 0 both when bucket 0 is the first nonempty one and when none is, including
        /// before Process.
        /// </summary>
        public UInt32 GetFirstNonemptyBucket()
        {
            if (buckets != null)
            {
                for (UInt32 k = 0; k < bucketsLength; ++k)
                {
                    if (buckets[k].count > 0)
                    {
                        return k;
                    }
                }
            }
            return 0;
        }

        public UInt32 GetLastNonemptyBucket()
        {
            if (buckets != null)
            {
                // The unsigned index breaks out at 0 instead of decrementing past it, which would
                // wrap to UInt32.MaxValue.
                for (UInt32 k = (UInt32)(bucketsLength - 1); ; --k)
                {
                    if (buckets[k].count > 0)
                    {
                        return k;
                    }
                    else if (k == 0)
                    {
                        break;
                    }
                }
            }
            return 0;
        }

        /// <summary>
        /// Maps by plain proportion rather than the truncated bin starts, then clamps the result to
        /// a valid index. For example, 25 with min 20, max 30 and 4 buckets gives 2.
        /// </summary>
        public int FindBucketEntry(double temperatureC)
        {
            int bucketEntry = bucketsLength - 1;
            double dtemp = temperatureC;
            if (buckets != null)
            {
                dtemp -= _minValue;
                dtemp /= (_maxValue - _minValue);
                dtemp *= bucketsLength;
                bucketEntry = (int)dtemp;
            }
            if (bucketEntry < 0) { bucketEntry = 0; }
            if (bucketEntry >= bucketsLength) { bucketEntry = bucketsLength - 1; }
            return bucketEntry;
        }

        /// <summary>
        /// Uses the same proportion without clamping, so values outside the range give indices
        /// outside 0 to bucketsLength - 1, and -1 comes back before Process. A float argument
        /// selects this overload and a double selects the clamped one.
        /// </summary>
        public int FindBucketEntry(float Value)
        {
            int bucketEntry = -1;
            if (buckets != null)
            {
                bucketEntry = (int)((Value - _minValue) / (_maxValue - _minValue) * bucketsLength);
            }
            return bucketEntry;
        }

        /// <summary>
        /// Example: counts 1, 8, 0 and 3 give floors 0, 3, 0 and 1, and running sums 0, 3, 3 and 4.
        /// </summary>
        public void UpdateBinLogCounts()
        {
            if (buckets != null)
            {
                int log2Counts = 0;
                for (int j = 0; j < bucketsLength; ++j)
                {
                    log2Counts += FloorLog2OfCount(buckets[j].count);
                    buckets[j].cumulativeProcessedCount = log2Counts;
                }
            }
        }
        /// <summary>
        /// Counts how many halvings it takes for half the count to reach zero. That equals
        /// floor(log2(count)) for counts 1 to 65535, capped at 15 above that; 0 gives 0 and 8 gives
        /// 3.
        /// </summary>
        public int FloorLog2OfCount(int count)
        {
            UInt32 scale = ((UInt32)count) >> 1;

            int log2 = 0;
            for (; (log2 < 15) && (scale != 0); scale >>= 1, ++log2)
            {
                ;
            }
            return log2;
        }
    }
}
