/*
 * Keeps per-bucket statistics for a histogram of sensor power values: a hit count, the lowest and
 * highest values actually seen, bin-level power and Kelvin bounds, color index bounds, and a flag
 * marking overlap with a special-color range. Init must run before Update, because the minimum and
 * maximum start from their extreme values. Update changes only the count and the actual bounds.
 * BinRangeContainedIn reads only the separate bin bounds, which Update never writes.
 */
using System;
using System.Runtime.InteropServices;

namespace Selmetra.Thermography.IRImage
{
  internal struct UltraContrast_HistogramBucket_Nemesis
  {
    public void Init()
    {
      this.count = 0U;
      // The lows start at uint.MaxValue and the highs at 0, so the first Update sets both to that
      // value.
      this.lowestPowerValue_Bin = uint.MaxValue;
      this.highestPowerValue_Bin = 0U;
      this.lowestPowerValue_Actual = uint.MaxValue;
      this.highestPowerValue_Actual = 0U;
      this.lowestTemperatureValueKelvin_Actual = 0.0f;
      this.highestTemperatureValueKelvin_Actual = 0.0f;
      this.lowestTemperatureValueKelvin_Bin = 0.0f;
      this.highestTemperatureValueKelvin_Bin = 0.0f;
      this.lowestColorIndex = 0U;
      this.highestColorIndex = 0U;
      this.hasTransparentColors = false;
    }

    [return: MarshalAs(UnmanagedType.U1)]
    public bool GetHasSpecialColorFlag()
    {
      return this.hasTransparentColors;
    }

    [return: MarshalAs(UnmanagedType.U1)]
    public bool SetHasSpecialColorFlag([MarshalAs(UnmanagedType.U1)] bool value)
    {
      this.hasTransparentColors = value;
      // This returns the stored value, so the setter can also be used as a condition.
      return value;
    }

    public void Update(uint value)
    {
      // For example, Update(500) and then Update(300) after Init give count 2, lowest actual 300
      // and highest actual 500.
      ++this.count;
      this.lowestPowerValue_Actual = Math.Min(this.lowestPowerValue_Actual, value);
      this.highestPowerValue_Actual = Math.Max(this.highestPowerValue_Actual, value);
    }

    [return: MarshalAs(UnmanagedType.U1)]
    public bool Contains(uint powerValue, uint rangeLow, uint rangeHigh)
    {
      // Both range ends are inclusive.
      return rangeLow <= powerValue && rangeHigh >= powerValue;
    }

    /// <summary>
    /// This reports whether the bin's power range overlaps the given range, including touching at
    /// an endpoint. It checks each end of one range against the other.
    /// </summary>
    [return: MarshalAs(UnmanagedType.U1)]
    public bool BinRangeContainedIn(uint minPowerValue, uint maxPowerValue)
    {
      // Only the _Bin bounds are compared here. The _Actual bounds kept by Update play no part in
      // this test.
      uint powerValueBin1 = this.lowestPowerValue_Bin;
      uint powerValueBin2 = this.highestPowerValue_Bin;
      if (minPowerValue >= powerValueBin1 && minPowerValue <= powerValueBin2)
        return true;
      // For example, a bin of 100–200 against the range 50–120 fails the first test but passes
      // here, because 120 lies inside the bin.
      if (maxPowerValue >= powerValueBin1 && maxPowerValue <= powerValueBin2)
        return true;
      if (powerValueBin1 >= minPowerValue && powerValueBin1 <= maxPowerValue)
        return true;
      return powerValueBin2 >= minPowerValue && powerValueBin2 <= maxPowerValue;
    }

    public uint count;
    public uint lowestPowerValue_Bin;
    public uint highestPowerValue_Bin;
    public uint lowestPowerValue_Actual;
    public uint highestPowerValue_Actual;
    public float lowestTemperatureValueKelvin_Actual;
    public float highestTemperatureValueKelvin_Actual;
    public float lowestTemperatureValueKelvin_Bin;
    public float highestTemperatureValueKelvin_Bin;
    public uint lowestColorIndex;
    public uint highestColorIndex;
    public bool hasTransparentColors;
  }
}
