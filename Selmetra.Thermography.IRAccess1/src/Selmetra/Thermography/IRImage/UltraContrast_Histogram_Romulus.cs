/*
 * Builds a histogram of float samples over a fixed [`minValue`, `maxValue`] range split into
 * `bucketCount` bins. Each bin records its count and the actual lowest and highest samples it
 * received. `Process` must run first: it lays out the bin edges, rounding inner lower edges down
 * to hundredths. It then places each sample by an arithmetic index guess, corrected by walking to
 * the bin whose edges hold the value. The query methods then report the first or last non-empty
 * bin, map a value to a bin index, or accumulate log-scaled counts.
 */
using Selmetra.Thermography.IRAccess;
using System;

namespace Selmetra.Thermography.IRImage
{
    internal struct UltraContrast_HistogramBucket_Romulus
    {
        public uint count;
        public uint cumulativeProcessedCount;
        public double lowestValue_Actual;
        public double highestValue_Actual;
        public double lowestValue_Bin;
        public double highestValue_Bin;
        public uint lowestColorIndex;
        public uint highestColorIndex;
        public bool hasTransparentColors;

        /// <summary>
        /// The actual and bin extremes start inverted (10000 and -10000), so the first `Update`
        /// sets both actual extremes to that sample. This holds only for samples within ±10000.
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
            return hasTransparentColors = value;
        }

        public void Update(double value)
        {
            ++count;
            lowestValue_Actual = Math.Min(lowestValue_Actual, value);
            highestValue_Actual = Math.Max(highestValue_Actual, value);
        }

        /// <summary>
        /// Uses only its arguments, not the bucket's own fields. The range test is inclusive at
        /// both ends.
        /// </summary>
        public bool Contains(double powerValue, double rangeLow, double rangeHigh)
        {
            if (powerValue >= rangeLow && powerValue <= rangeHigh)
                return true;
            return false;
        }

        /// <summary>
        /// True when either bin edge lies inside [`minValue`, `maxValue`]. A bin that fully
        /// encloses that range, with both edges outside it, returns false.
        /// </summary>
        public bool BinRangeContainedIn(double minValue, double maxValue)
        {
            var lowestBin = lowestValue_Bin;
            if (lowestBin >= minValue && lowestBin <= maxValue)
            {
                return true;
            }

            var highestBin = highestValue_Bin;
            if (highestBin >= minValue && highestBin <= maxValue)
            {
                return true;
            }

            return false;
        }
    }

    internal class UltraContrast_Histogram_Romulus
    {
        public UltraContrast_HistogramBucket_Romulus[] buckets;
        public uint bucketsLength;
        public double _minValue;
        public double _maxValue;

        public UltraContrast_Histogram_Romulus()
        {
            bucketsLength = 0;
            _minValue = 0;
            _maxValue = 0;
        }

        public unsafe void Process(
          float* originalData,
          uint originalDataLength,
          int bucketCount,
          float minValue,
          float maxValue)
        {
            bucketsLength = (uint)bucketCount;
            try
            {
                buckets = new UltraContrast_HistogramBucket_Romulus[(int)bucketsLength];
            }
            catch (OutOfMemoryException)
            {
                buckets = null;
            }
            var binMin = _minValue = minValue;

            var binMax = _maxValue = maxValue;
            // For example, min 20, max 30 and 100 buckets give a span of 0.1.
            double binSpan = (binMax - binMin) / (float)bucketsLength;
            double binSpan_adjusted = binSpan;

            // Spans below 0.001 are widened to 0.01. For example, when min equals max the span
            // would be 0, and would otherwise give a zero divisor when placing samples.
            if (binSpan_adjusted < 0.001)
            {
                binSpan_adjusted = 0.01;
            }

            buckets[0].Init();
            buckets[0].lowestValue_Bin = binMin;
            double binMaxNew = binSpan_adjusted + binMin;
            // Each upper edge sits 0.00001 below the next bin's start, so neighbouring bins do not
            // share a boundary value.
            buckets[0].highestValue_Bin = binMaxNew - 0.000009999999747378752;
            binMin = binMaxNew;

            for (var bucketIdx = 1; bucketIdx < bucketsLength; ++bucketIdx)
            {
                buckets[bucketIdx].Init();
                // The lower edge is truncated to hundredths, for example 20.123 becomes 20.12.
                // Truncation goes toward zero, so a negative edge like -5.678 becomes -5.67.
                buckets[bucketIdx].lowestValue_Bin = (int)(binMin * 100.0) / 100.0;
                buckets[bucketIdx].highestValue_Bin = buckets[bucketIdx].lowestValue_Bin + binSpan_adjusted - 0.000009999999747378752;
                binMin = binSpan_adjusted + binMin;
            }

            // The last bin's upper edge is pinned to the range maximum so that `maxValue` itself
            // falls inside a bin.
            buckets[(int)bucketsLength - 1].highestValue_Bin = _maxValue;

            for (int sampleIdx = 0; sampleIdx < (int)originalDataLength; ++sampleIdx)
            {
                var _value = (double)originalData[sampleIdx];
                // First guess by plain division, clamped into 0..`bucketCount`-1. Values below the
                // minimum land in bucket 0 and values above the maximum land in the last bucket.
                var bucketIdx = (int)((_value - minValue) / binSpan_adjusted);
                if (bucketIdx < 0)
                {
                    bucketIdx = 0;
                }
                else if (bucketIdx >= bucketCount)
                {
                    bucketIdx = bucketCount - 1;
                }

                var buckets1 = buckets;

                // Because the edges are rounded, the guess can miss. In that case the index walks
                // down while the bin starts above the value, or up while the bin ends below it.
                if (buckets1[bucketIdx].lowestValue_Bin > _value)
                {
                    if (bucketIdx > 0)
                    {
                        do
                        {
                            if (buckets1[bucketIdx].lowestValue_Bin <= _value)
                                break;
                            --bucketIdx;
                        } while (bucketIdx > 0);
                    }
                }
                else if (buckets1[bucketIdx].highestValue_Bin < _value)
                {
                    if (bucketIdx < bucketCount)
                    {
                        while (buckets1[bucketIdx].highestValue_Bin < _value)
                        {
                            ++bucketIdx;
                            if (bucketIdx >= bucketCount)
                                break;
                        }
                    }
                }
                // The upward walk can stop at `bucketCount`, so the index is clamped again before
                // use.
                if (bucketIdx < 0)
                {
                    bucketIdx = 0;
                }
                else if (bucketIdx >= bucketCount)
                {
                    bucketIdx = bucketCount - 1;
                }
                // Out-of-range samples still update the actual extremes of the edge bucket they
                // were clamped into.
                buckets1[bucketIdx].Update(_value);
            }
        }

        /// <summary>
        /// Returns 0 when bucket 0 is the first non-empty bucket, and also when every bucket is
        /// empty or `buckets` is null.
        /// </summary>
        public uint GetFirstNonemptyBucket()
        {
            var buckets1 = buckets;
            if (null != buckets1)
            {
                for (uint index = 0; index < bucketsLength; ++index)
                {
                    if (buckets1[(int)index].count > 0U)
                    {
                        return index;
                    }
                }
            }
            return 0;
        }

        public uint GetLastNonemptyBucket()
        {
            var buckets1 = buckets;
            if (null != buckets1)
            {
                // The loop stops before index 0, so 0 is returned both when only bucket 0 holds
                // samples and when none do.
                for (uint index = bucketsLength - 1; index > 0U; --index)
                {
                    if (buckets1[(int)index].count > 0U)
                    {
                        return index;
                    }
                }
            }
            return 0;
        }

        public int FindBucketEntry(float Value)
        {
            var _index = -1;
            if (null != buckets)
            {
                var minValue = _minValue;
                var maxValue = _maxValue;
                // Linear mapping with no clamping. For example, range 20..30 with 100 buckets maps
                // 25 to 50. The result is -1 only when `buckets` is null.
                _index = (int)(uint)((Value - minValue) / (maxValue - minValue) * (double)bucketsLength);
            }
            return _index;
        }

        public uint FindBucketEntry(double temperatureC)
        {
            var _index1 = bucketsLength - 1U;
            var _index2 = _index1;
            if (null != buckets)
            {
                var minValue = _minValue;
                var maxValue = _maxValue;
                _index2 = (uint)((temperatureC - minValue) / (maxValue - minValue) * (double)bucketsLength);
            }

            // An index past the end is clamped to the last bucket. For example, 35 with range
            // 20..30 and 100 buckets gives 150, which becomes 99.
            var _index3 = _index2 >= bucketsLength ? _index1 : _index2;
            return _index3;
        }

        /// <summary>
        /// Each bucket contributes floor(log2(count)), capped at 15, to a running sum stored in
        /// `cumulativeProcessedCount`. For example, counts 1, 4 and 1000 contribute 0, 2 and 9,
        /// giving cumulative values 0, 2 and 11. Counts of 0 and 1 both contribute 0.
        /// </summary>
        public void UpdateBinLogCounts()
        {
            if (null != buckets)
            {
                uint cumulativeCount = 0;
                for (var index = 0; index < (int)bucketsLength; ++index)
                {
                    var buckets1 = buckets;
                    int logCount = 0;
                    for (uint count = buckets1[index].count >> 1; (int)count != 0; count >>= 1)
                    {
                        ++logCount;
                        if (logCount >= 15)
                            break;
                    }
                    cumulativeCount += (uint)logCount;
                    buckets1[index].cumulativeProcessedCount = cumulativeCount;
                }
            }
        }

        /// <summary>
        /// Same capped floor-log2 as in `UpdateBinLogCounts`, for a single count. For example, 8
        /// gives 3, and 70000 hits the cap of 15.
        /// </summary>
        public uint FloorLog2OfCount(uint count)
        {
            var index = 0;
            for (var count1 = count >> 1; (int)count1 != 0; count1 >>= 1)
            {
                ++index;
                if (index >= 15)
                {
                    break;
                }
            }
            return (uint)index;
        }
    }
}
