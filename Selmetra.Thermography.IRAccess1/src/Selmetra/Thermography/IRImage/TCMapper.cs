/*
 * Turns temperature buffers into palette color indexes or ARGB colors, and builds the palette-side
 * data that this mapping needs. A caller's conversion request allocates a temporary ARGB table
 * when colors are wanted, prepares it, converts the temperatures in place and frees the table.
 * Index mapping subtracts the palette minimum, divides by the bucket width and rounds down, then
 * clamps out-of-range indexes using the sensor's frame extremes. Isotherm and color-alarm settings
 * are painted into the table as special colors, or are turned into special temperature and
 * sensor-value ranges that mark histogram bins as transparent. The palette range, the bucket width
 * and the special-range fields are state shared between these steps.
 */
using System;
using System.Runtime.ExceptionServices;
using System.Runtime.InteropServices;
using Selmetra.Thermography.IRAccess;
using Selmetra.Thermography.IRData;
using Selmetra.Thermography.LibSupport;
using Selmetra.Thermography.LibSupport1;
using ClrMarshal;

namespace Selmetra.Thermography.IRImage
{
  internal abstract partial class TCMapper : IDisposable
  {
    /// <summary>
    /// Records the ultra contrast decision; TCMapper_Init clears it.
    /// </summary>
    protected bool _usedUltraContrastMode;
    /// <summary>
    /// Total palette table length, including the saturation and out-of-range entries at both ends;
    /// the index helpers below assume the non-saturated colors run from 2 to this value minus 3.
    /// </summary>
    protected uint _numPaletteEntries;
    /// <summary>
    /// Display limits handed to AdjustPalMinPalMax when the palette range is computed.
    /// </summary>
    protected float _lowestDisplayTempC;
    protected float _highestDisplayTempC;
    /// <summary>
    /// Temperature width of one palette entry; GenerateColorMap divides by it, so it must be
    /// positive and finite (see IsValidPaletteBucketDelta).
    /// </summary>
    protected float _bucketDelta;
    /// <summary>
    /// Temperature that maps to index 0; it is subtracted from each input temperature before the
    /// division by _bucketDelta.
    /// </summary>
    protected float _paletteMin;
    protected float _paletteMax;
    /// <summary>
    /// Thresholds used by NormalizePaletteColorIndexes to decide which indexes become the
    /// out-of-range entry and which become the saturation entry.
    /// </summary>
    protected int _lowTemperaturesPaletteIndex;
    protected int _highTemperaturesPaletteIndex;
    protected IRSensor _irSensor;
    protected IIRPaletteScaleSetup _palScaleSetup;
    protected IIRIsothermScaleSetup _isoScaleSetup;
    protected IIRColorAlarmScaleSetup _caScaleSetup;
    /// <summary>
    /// Readonly, so TCMapper_Init does not reset it; Dispose releases it.
    /// </summary>
    protected readonly ScopedArrayHandle _currentPaletteColors;
    /// <summary>
    /// Number of valid leading entries in _specialRangeTemperatures; UpdateSpecialColorRanges sets
    /// it back to zero and then counts up.
    /// </summary>
    protected uint _specialRangeTemperatureCount;
    /// <summary>
    /// Must already hold enough elements before UpdateSpecialColorRanges runs, which writes up to
    /// two entries and never allocates.
    /// </summary>
    protected SpecialColoringRange[] _specialRangeTemperatures;
    /// <summary>
    /// Static and writable, so a change is seen by every mapper instance.
    /// </summary>
    protected static uint HistogramBinCount = 1024U;

    /// <summary>
    /// Puts every resettable field back to its empty state; the references become null, so a sensor
    /// and scale setups must be assigned again before the palette methods run.
    /// </summary>
    protected virtual void TCMapper_Init()
    {
      this._usedUltraContrastMode = false;
      this._numPaletteEntries = 0U;
      this._lowestDisplayTempC = 0.0f;
      this._highestDisplayTempC = 0.0f;
      this._bucketDelta = 0.0f;
      this._paletteMin = 0.0f;
      this._paletteMax = 0.0f;
      this._lowTemperaturesPaletteIndex = 0;
      this._highTemperaturesPaletteIndex = 0;
      this._irSensor = (IRSensor) null;
      this._palScaleSetup = (IIRPaletteScaleSetup) null;
      this._isoScaleSetup = (IIRIsothermScaleSetup) null;
      this._caScaleSetup = (IIRColorAlarmScaleSetup) null;
      this._specialRangeTemperatures = (SpecialColoringRange[]) null;
    }

    /// <summary>
    /// Returns the total length minus the 2 entries counted as outside this range; with an empty
    /// palette the result is -2.
    /// </summary>
    public int GetPaletteEntriesCountWithSaturationColors()
    {
      return (int) this._numPaletteEntries - 2;
    }

    public uint GetPaletteEntriesTotalCount()
    {
      return this._numPaletteEntries;
    }

    /// <summary>
    /// The temps buffer is overwritten in place with the result. The ARGB table exists only for the
    /// duration of this call.
    /// </summary>
    public unsafe int InplaceConvertTempsIntoARGBColorsOrColorIndexes(int frameIndex, [MarshalAs(UnmanagedType.U1)] bool getPIPScaledData, [MarshalAs(UnmanagedType.U1)] bool convertIntoColorIndexes, [MarshalAs(UnmanagedType.U1)] bool inputTempsRepresentIRSensorTemperatureMap, [MarshalAs(UnmanagedType.U1)] bool trustGivenTemperatures, double* temps, int numTemps, TemperatureUnit tempUnits, float em, float bgTempC, float transmissionCorrectionCoeff, int useUltraContrastMode, int useIsotherms, int useTemperatureAlarms, byte irAlphaValue)
    {
      uint* paletteColors = (uint*) null;
      if (!convertIntoColorIndexes)
      {
        uint paletteEntriesTotalCount = this._numPaletteEntries;
        // Each entry is 4 bytes, so the count is shifted left by 2; counts above 1073741823 would
        // overflow the shift, and the size is then set to uint.MaxValue. Example: 260 entries give
        // 1040 bytes.
        uint tableBytes = paletteEntriesTotalCount > 1073741823U ? uint.MaxValue : paletteEntriesTotalCount << 2;
        // The table is only needed when ARGB colors are requested; otherwise it stays null and
        // PreparePaletteColors gets no table.
        paletteColors = (uint*) Module1.AllocZeroedMemory(tableBytes);
      }
      // Runs even when paletteColors is null, so it has to handle a missing table.
      this.PreparePaletteColors(frameIndex, paletteColors, this._numPaletteEntries, tempUnits);
      uint numPaletteEntries = this._numPaletteEntries;
      int result = this.InplaceConvertTempsIntoARGBColorsOrIntoColorIndexesInternal(frameIndex, getPIPScaledData, paletteColors, numPaletteEntries, convertIntoColorIndexes, true, inputTempsRepresentIRSensorTemperatureMap, trustGivenTemperatures, (void*) temps, numTemps, tempUnits, em, bgTempC, transmissionCorrectionCoeff, useUltraContrastMode, useIsotherms, useTemperatureAlarms, irAlphaValue);
      // Frees the temporary table after conversion; the table belongs to this call alone.
      if ((IntPtr) 0 != (IntPtr) paletteColors)
        Module1.FreeMemory((void*) paletteColors);
      // Keeps this instance reachable until the native buffers are no longer in use.
      GC.KeepAlive((object) this);
      return result;
    }

    public void Invalidate()
    {
    }

    /// <summary>
    /// Accepts only a strictly positive, finite width; NaN fails the comparison and the explicit
    /// NaN check both.
    /// </summary>
    [return: MarshalAs(UnmanagedType.U1)]
    protected static bool IsValidPaletteBucketDelta(float bucketDelta)
    {
      return (double) bucketDelta > 0.0 && !float.IsInfinity(bucketDelta) && !float.IsNaN(bucketDelta);
    }

    /// <summary>
    /// 0.1 degree Celsius expressed as a Fahrenheit span is 0.18, since a Fahrenheit degree is 5/9
    /// of a Celsius degree; Kelvin and Celsius share the same step.
    /// </summary>
    protected static float GetMinAllowedTempSpan(TemperatureUnit tempUnits)
    {
      return tempUnits != TemperatureUnit.Fahrenheit ? 0.1f : 0.17999999f;
    }

    /// <summary>
    /// Makes each bucket equal to palMin plus its index times bucketDelta. Example: palMin 20,
    /// delta 0.5, bucket 4 gives 22.0. When skipColorIndexForming is true, the buffer must already
    /// hold the indexes, because the multiply and add run on what is there.
    /// </summary>
    protected static unsafe void FormLinearPaletteBuckets([MarshalAs(UnmanagedType.U1)] bool skipColorIndexForming, float* buckets, int numBuckets, float palMin, float bucketDelta)
    {
      if (!skipColorIndexForming)
      {
        for (int index = 0; index < numBuckets; ++index)
          buckets[index] = (float) index;
      }
      SIMDHelpers.PackedFloats_MultiplyByValue(buckets, numBuckets, bucketDelta);
      SIMDHelpers.PackedFloats_IncrementByValue(buckets, numBuckets, palMin);
    }

    /// <summary>
    /// Fills an inclusive range, so start 2 and end 5 set 4 entries. A null table, a negative
    /// start, an end past the table or a reversed range makes the call do nothing and report no
    /// error.
    /// </summary>
    protected static unsafe void SetPaletteColor(uint* argbPaletteColorsEntries, int numPaletteColorsEntries, int startIndex, int endIndex, uint argbColorValue)
    {
      if (argbPaletteColorsEntries == null || startIndex < 0 || endIndex >= numPaletteColorsEntries || startIndex > endIndex)
        return;
      for (int index = startIndex; index <= endIndex; ++index)
        argbPaletteColorsEntries[index] = argbColorValue;
    }

    /// <summary>
    /// Releases the palette color handle only on the explicit disposing path.
    /// </summary>
    [HandleProcessCorruptedStateExceptions]
    protected virtual void Dispose([MarshalAs(UnmanagedType.U1)] bool disposing)
    {
      if (disposing)
      {
        ((IDisposable) this._currentPaletteColors).Dispose();
      }
    }

    public void Dispose()
    {
      this.Dispose(true);
      // The owned handle was released by Dispose(true), so finalization is suppressed.
      GC.SuppressFinalize((object) this);
    }

    /// <summary>
    /// A zero flag or a missing sensor turns the mode off. A positive flag turns it on. A negative
    /// flag defers to the ultra contrast field stored in the palette data.
    /// </summary>
    [return: MarshalAs(UnmanagedType.U1)]
    protected bool UseUltraContrastPaletteMode(int usageFlag)
    {
      return usageFlag != 0 && this._irSensor != null && (usageFlag > 0 || this._palScaleSetup.GetIRPaletteData().ReadUltraContrastModeField());
    }

    protected uint GetPaletteColorsEntriesTotalCount(uint preAllocatedTableLength)
    {
      return preAllocatedTableLength;
    }

    protected uint GetPaletteColorsEntriesTotalCount()
    {
      return this._numPaletteEntries;
    }

    /// <summary>
    /// Layout helpers: non-saturated colors occupy indexes 2 through length minus 3. Example:
    /// length 260 gives 256 non-saturated colors (2..257), 258 when the saturation colors are
    /// counted and 256 when they are not.
    /// </summary>
    protected uint GetColorsEntriesCountWithSaturationColors(uint preAllocatedTableLength)
    {
      return preAllocatedTableLength - 2U;
    }

    protected uint GetColorsEntriesCountWithoutSaturationColors(uint preAllocatedTableLength)
    {
      return preAllocatedTableLength - 4U;
    }

    protected int GetLowTemperaturesColorIndex(uint preAllocatedTableLength)
    {
      return 0;
    }

    protected int GetLowSaturationColorIndex(uint preAllocatedTableLength)
    {
      return 0;
    }

    protected int GetFirstNonSaturatedColorIndex(uint preAllocatedTableLength)
    {
      return 2;
    }

    protected int GetLastNonSaturatedColorIndex(uint preAllocatedTableLength)
    {
      return (int) preAllocatedTableLength - 3;
    }

    /// <summary>
    /// Reads the sensor's frame minimum or maximum in Celsius and converts it to the requested
    /// unit. A nonzero status from the sensor gives NaN, which later makes
    /// NormalizePaletteColorIndexes clamp both ends.
    /// </summary>
    protected float GetCurrentMinOrMaxTempOfTheSensor(int frameIndex, [MarshalAs(UnmanagedType.U1)] bool minRequired, TemperatureUnit desiredTempUnits)
    {
      float tempC = 0.0f;
      if (minRequired)
      {
        if (this._irSensor.GetMinTempC(frameIndex, ref tempC) == 0)
        {
          if (desiredTempUnits != TemperatureUnit.Celsius)
          {
            float convertedTemp = tempC;
            TempHelpers.ConvertTemp(ref convertedTemp, TemperatureUnit.Celsius, desiredTempUnits);
            return convertedTemp;
          }
          return tempC;
        }
        return float.NaN;
      }
      if (this._irSensor.GetMaxTempC(frameIndex, ref tempC) == 0)
      {
        if (desiredTempUnits != TemperatureUnit.Celsius)
        {
          float convertedTemp = tempC;
          TempHelpers.ConvertTemp(ref convertedTemp, TemperatureUnit.Celsius, desiredTempUnits);
          return convertedTemp;
        }
        return tempC;
      }
      return float.NaN;
    }

    /// <summary>
    /// In auto scale mode the range comes from the frame's coldest and hottest pixels; otherwise it
    /// comes from the fixed scale settings. Both are handled in Celsius.
    /// </summary>
    protected int GetPaletteMinAndMax(int frameIndex, TemperatureUnit tempUnits, ref float palMin, ref float palMax)
    {
      if (this._palScaleSetup.GetAutoScaleMode())
      {
          int minTempIndex = this._irSensor.GetMinTempIndex(frameIndex);
          int maxTempIndex = this._irSensor.GetMaxTempIndex(frameIndex);
        this._irSensor.GetTempCByIndex(frameIndex, minTempIndex, ref palMin);
        this._irSensor.GetTempCByIndex(frameIndex, maxTempIndex, ref palMax);
      }
      else
      {
        palMin = this._palScaleSetup.GetScaleMin();
        palMax = this._palScaleSetup.GetScaleMax();
      }
      // Status 13 is returned before any adjustment when either end is not a valid Celsius
      // temperature.
      if (!TempHelpers.IsValidTempC(palMin) || !TempHelpers.IsValidTempC(palMax))
        return 13;
      // The span and limit adjustment runs in Celsius against the display limits, with a 0.1
      // degree minimum span.
      int err = ConfigurationDependentParams.AdjustPalMinPalMax(0.1f, 0.001f, this._lowestDisplayTempC, this._highestDisplayTempC, ref palMin, ref palMax);
      // Unit conversion happens only after a successful adjustment, so a failing call may leave
      // palMin and palMax in Celsius.
      if (0 == err && tempUnits != TemperatureUnit.Celsius)
      {
        float convertedMin = palMin;
        TempHelpers.ConvertTemp(ref convertedMin, TemperatureUnit.Celsius, tempUnits);
        palMin = convertedMin;
        float convertedMax = palMax;
        TempHelpers.ConvertTemp(ref convertedMax, TemperatureUnit.Celsius, tempUnits);
        palMax = convertedMax;
      }
      GC.KeepAlive((object) this);
      return err;
    }

    /// <summary>
    /// Paints the isotherm color over the palette entries that cover the isotherm temperature
    /// range. The range is first converted to the caller's unit and kept within the current palette
    /// range.
    /// </summary>
    protected unsafe void SetIsothermColors(uint* paletteColors, TemperatureUnit tempUnits, uint colorHistogramLength, uint* colorHistogramCounts, uint* colorHistogramOffsets)
    {
      float scaleMin = this._isoScaleSetup.GetScaleMin();
      float scaleMax = this._isoScaleSetup.GetScaleMax();
      if (!TempHelpers.IsValidTempC(scaleMin) || !TempHelpers.IsValidTempC(scaleMax))
        return;
      if (tempUnits != TemperatureUnit.Celsius)
      {
        float convertedMin = scaleMin;
        TempHelpers.ConvertTemp(ref convertedMin, TemperatureUnit.Celsius, tempUnits);
        scaleMin = convertedMin;
        float convertedMax = scaleMax;
        TempHelpers.ConvertTemp(ref convertedMax, TemperatureUnit.Celsius, tempUnits);
        scaleMax = convertedMax;
      }
      float minAllowedTempSpan = TCMapper.GetMinAllowedTempSpan(tempUnits);
      // The minimum span depends on the unit, because the values have already been converted; a
      // failed adjustment leaves the table unchanged.
      if (ConfigurationDependentParams.AdjustPalMinPalMax(minAllowedTempSpan, 0.001f, this._paletteMin, this._paletteMax, ref scaleMin, ref scaleMax) != 0)
      {
        GC.KeepAlive((object) this);
      }
      else
      {
        int minColorIndex = this.GetPaletteColorIndexForTheTemp(scaleMin, colorHistogramLength, colorHistogramCounts, colorHistogramOffsets);
        int maxColorIndex = this.GetPaletteColorIndexForTheTemp(scaleMax, colorHistogramLength, colorHistogramCounts, colorHistogramOffsets);
        uint color = this._isoScaleSetup.GetColor(true);
        // The isotherm is painted only when both indexes fall inside the non-saturated band
        // (2..count-3) and are in order, so the saturation entries keep their own colors. Example:
        // count 260, indexes 40 and 60 recolor entries 40..60.
        int lastNormalColorIndex = (int) this._numPaletteEntries - 3;
        if (minColorIndex >= 2 && minColorIndex <= lastNormalColorIndex && (maxColorIndex >= 2 && maxColorIndex <= lastNormalColorIndex) && minColorIndex <= maxColorIndex)
        {
          if (paletteColors != null && minColorIndex >= 0 && maxColorIndex < (int) this._numPaletteEntries)
          {
            for (int index = minColorIndex; index <= maxColorIndex; ++index)
              paletteColors[index] = color;
          }
          this._palScaleSetup.GetSaturationColorChoice();
          GC.KeepAlive((object) this);
        }
        else
        {
          GC.KeepAlive((object) this);
        }
      }
    }

    /// <summary>
    /// Clamps indexes computed by bucket division into the special entries around the palette. Each
    /// side is clamped only when the given extremes are invalid or fall outside
    /// _paletteMin.._paletteMax; when all data is known to be inside the palette, no index is
    /// touched.
    /// </summary>
    protected unsafe void NormalizePaletteColorIndexes(int* paletteColorsIndexes, int numPaletteColorsIndexes, int lowSaturationColorIndex, int highSaturationColorIndex, float minTemperature, float maxTemperature)
    {
      bool validExtremes = !float.IsNaN(minTemperature) && !float.IsInfinity(minTemperature) && !float.IsNaN(maxTemperature) && !float.IsInfinity(maxTemperature) && (double) minTemperature <= (double) maxTemperature;
      bool noneBelowPalette = validExtremes && (double) minTemperature >= (double) this._paletteMin;
      bool noneAbovePalette = validExtremes && (double) maxTemperature <= (double) this._paletteMax;
      int belowLowSaturationIndex = lowSaturationColorIndex - 1;
      int firstNormalColorIndex = lowSaturationColorIndex + 1;
      int lastNormalColorIndex = highSaturationColorIndex - 1;
      int aboveHighSaturationIndex = highSaturationColorIndex + 1;
      if (!noneBelowPalette)
      {
        // Example with lowSaturationColorIndex -1 and _lowTemperaturesPaletteIndex 0: the
        // threshold is above the low index, so the else branch runs and an index of -3 becomes -1.
        if (this._lowTemperaturesPaletteIndex <= lowSaturationColorIndex)
        {
          for (int index = 0; index < numPaletteColorsIndexes; ++index)
          {
            int paletteColorsIndex = paletteColorsIndexes[index];
            if (paletteColorsIndex < this._lowTemperaturesPaletteIndex)
              paletteColorsIndexes[index] = belowLowSaturationIndex;
            else if (paletteColorsIndex < firstNormalColorIndex)
              paletteColorsIndexes[index] = lowSaturationColorIndex;
          }
        }
        else
        {
          for (int index = 0; index < numPaletteColorsIndexes; ++index)
          {
            if (paletteColorsIndexes[index] < lowSaturationColorIndex)
              paletteColorsIndexes[index] = lowSaturationColorIndex;
          }
        }
      }
      if (noneAbovePalette)
        return;
      // Example from GenerateColorMap with 260 entries: highSaturationColorIndex is 256. With the
      // threshold not above 256, any index of 257 or more becomes 256.
      if (this._highTemperaturesPaletteIndex > highSaturationColorIndex)
      {
        for (int index = 0; index < numPaletteColorsIndexes; ++index)
        {
          int paletteColorsIndex = paletteColorsIndexes[index];
          if (paletteColorsIndex > this._highTemperaturesPaletteIndex)
            paletteColorsIndexes[index] = aboveHighSaturationIndex;
          else if (paletteColorsIndex > lastNormalColorIndex)
            paletteColorsIndexes[index] = highSaturationColorIndex;
        }
      }
      else
      {
        for (int index = 0; index < numPaletteColorsIndexes; ++index)
        {
          if (paletteColorsIndexes[index] > highSaturationColorIndex)
            paletteColorsIndexes[index] = highSaturationColorIndex;
        }
      }
    }

    /// <summary>
    /// Special colors are written into the table before indexing, so they take effect through the
    /// indexes produced below. The temps buffer is reused as an int buffer, since float and int are
    /// both 4 bytes.
    /// </summary>
    protected unsafe int GenerateColorMap(int frameIndex, uint* paletteColors, uint paletteTableColorCount, [MarshalAs(UnmanagedType.U1)] bool inputTempsRepresentIRSensorTemperatureMap, float* temps, int numTemps, TemperatureUnit tempUnits, [MarshalAs(UnmanagedType.U1)] bool useIsotherms, [MarshalAs(UnmanagedType.U1)] bool useTemperatureAlarms)
    {
      if (useIsotherms && paletteColors != null)
        this.SetIsothermColors(paletteColors, tempUnits, 0U, (uint*) null, (uint*) null);
      if (useTemperatureAlarms && paletteColors != null)
        this.SetTemperatureAlarmColors(paletteColors, tempUnits, 0U, (uint*) null, (uint*) null);
      if (numTemps == 1)
      {
        // Single-value path. Example: temp 25.3, paletteMin 20, bucketDelta 0.5 gives 10.6, which
        // is floored to index 10 and stored as an int over the float.
        float bucketPosition = (((float) (*temps) - this._paletteMin) / this._bucketDelta);
        *temps = bucketPosition;
        *(int*) temps = (int) Math.Floor(bucketPosition);
      }
      else
      {
        // Vector path with the same subtract, divide and round-down steps as the single-value
        // path.
        SIMDHelpers.PackedFloats_SubtractValue(temps, numTemps, this._paletteMin);
        SIMDHelpers.PackedFloats_DivideByValue(temps, numTemps, this._bucketDelta);
        SIMDHelpers.PackedFloats_Convert2IntsByRoundingDown(temps, numTemps);
      }
      float lowTemp;
      float highTemp;
      // Frame extremes are known only when the input is the sensor map; otherwise NaN forces
      // clamping on both sides.
      if (inputTempsRepresentIRSensorTemperatureMap)
      {
        lowTemp = this.GetCurrentMinOrMaxTempOfTheSensor(frameIndex, true, tempUnits);
        highTemp = this.GetCurrentMinOrMaxTempOfTheSensor(frameIndex, false, tempUnits);
      }
      else
      {
        lowTemp = float.NaN;
        highTemp = float.NaN;
      }
      // Passes -1 as the low saturation index and count minus 4 as the high one, so the clamped
      // indexes are relative to the non-saturated band.
      this.NormalizePaletteColorIndexes((int*) temps, numTemps, -1, (int) paletteTableColorCount - 4, lowTemp, highTemp);
      return 0;
    }

    /// <summary>
    /// Returns status 50 without reading or writing any buffer.
    /// </summary>
    protected virtual unsafe int GenerateUltraContrastColorMap_Nemesis(int frameIndex, [MarshalAs(UnmanagedType.U1)] bool getPIPScaledData, uint* paletteColors, uint paletteTableColorCount, [MarshalAs(UnmanagedType.U1)] bool inputTempsRepresentIRSensorTemperatureMap, float* temps, int numTemps, TemperatureUnit tempUnits, float em, float bgTempC, float transmissionCorrectionCoeff, [MarshalAs(UnmanagedType.U1)] bool useIsotherms, [MarshalAs(UnmanagedType.U1)] bool useTemperatureAlarms)
    {
      return 50;
    }

    /// <summary>
    /// Marks each histogram bucket whose bin range lies inside any special temperature range; the
    /// search for a bucket stops at the first match. The ranges are rebuilt in Celsius on every
    /// call.
    /// </summary>
    protected unsafe void UpdateHistogramWithTransparency(UltraContrast_Histogram_Romulus histogram, uint* pixelCorrectionTable, uint pixelCorrectionTableLength, float em, float bgTempC)
    {
      this.UpdateSpecialColorRanges(em, bgTempC, TemperatureUnit.Celsius);
      if (this._specialRangeTemperatureCount <= 0U)
        return;
      for (int index1 = 0; (long) index1 < (long) histogram.bucketsLength; ++index1)
      {
        for (int index2 = 0; (long) index2 < (long) this._specialRangeTemperatureCount; ++index2)
        {
          if (histogram.buckets[index1].BinRangeContainedIn(this._specialRangeTemperatures[index2].minTemp, this._specialRangeTemperatures[index2].maxTemp))
          {
            histogram.buckets[index1].hasTransparentColors = true;
            break;
          }
        }
      }
    }

    /// <summary>
    /// Rebuilds the special ranges from the current settings. An enabled isotherm takes priority,
    /// giving one range; otherwise an enabled color alarm gives one or two ranges. Sensor values
    /// are converted from Celsius for frame 0 with a transmission of 1, while minTemp and maxTemp
    /// are stored in nativeTemperatureUnits.
    /// </summary>
    protected void UpdateSpecialColorRanges(float em, float bgTempC, TemperatureUnit nativeTemperatureUnits)
    {
      this._specialRangeTemperatureCount = 0U;
      bool alarmEnabled = false;
      bool insideRange = true;
      float scaleMax = 0.0f;
      float scaleMin = 0.0f;
      float sensorValue = 0.0f;
      if (this._caScaleSetup != null && this._caScaleSetup.IsEnabled())
      {
        alarmEnabled = true;
        insideRange = this._caScaleSetup.GetInsideRange();
        scaleMin = this._caScaleSetup.GetScaleMin();
        scaleMax = this._caScaleSetup.GetScaleMax();
      }
      if (this._isoScaleSetup != null && this._isoScaleSetup.IsEnabled())
      {
        uint color = this._isoScaleSetup.GetColor(true);
        float scaleMin1 = this._isoScaleSetup.GetScaleMin();
        float scaleMax1 = this._isoScaleSetup.GetScaleMax();
        this._irSensor.ConvertTempC2SensorValue(0, scaleMin1, em, bgTempC, 1f, ref sensorValue);
        this._specialRangeTemperatures[(int) this._specialRangeTemperatureCount].minPowerValue = (uint) sensorValue;
        this._irSensor.ConvertTempC2SensorValue(0, scaleMax1, em, bgTempC, 1f, ref sensorValue);
        this._specialRangeTemperatures[(int) this._specialRangeTemperatureCount].maxPowerValue = (uint) sensorValue;
        this._specialRangeTemperatures[(int) this._specialRangeTemperatureCount].color = color;
        float valCelsius1 = scaleMin1;
        float valCelsius2 = scaleMax1;
        if (TemperatureUnit.Celsius != nativeTemperatureUnits)
        {
          TempHelpers.ConvertTemp(ref valCelsius1, TemperatureUnit.Celsius, nativeTemperatureUnits);
          TempHelpers.ConvertTemp(ref valCelsius2, TemperatureUnit.Celsius, nativeTemperatureUnits);
        }
        this._specialRangeTemperatures[(int) this._specialRangeTemperatureCount].minTemp = valCelsius1;
        this._specialRangeTemperatures[(int) this._specialRangeTemperatureCount].maxTemp = valCelsius2;
        ++this._specialRangeTemperatureCount;
      }
      else
      {
        float valCelsius1 = scaleMin;
        float valCelsius2 = scaleMax;
        if (TemperatureUnit.Celsius != nativeTemperatureUnits)
        {
          TempHelpers.ConvertTemp(ref valCelsius1, TemperatureUnit.Celsius, nativeTemperatureUnits);
          TempHelpers.ConvertTemp(ref valCelsius2, TemperatureUnit.Celsius, nativeTemperatureUnits);
        }
        if (alarmEnabled)
        {
          // A false insideRange maps to case 0, and a true one to case 1.
          switch (insideRange ? 1 : 0)
          {
            case 0:
              // Both limits enabled: one closed range between them.
              if (this._caScaleSetup.IsScaleMinEnabled() && this._caScaleSetup.IsScaleMaxEnabled())
              {
                this._irSensor.ConvertTempC2SensorValue(0, scaleMin, em, bgTempC, 1f, ref sensorValue);
                this._specialRangeTemperatures[(int) this._specialRangeTemperatureCount].minPowerValue = (uint) sensorValue;
                this._irSensor.ConvertTempC2SensorValue(0, scaleMax, em, bgTempC, 1f, ref sensorValue);
                this._specialRangeTemperatures[(int) this._specialRangeTemperatureCount].maxPowerValue = (uint) sensorValue;
                this._specialRangeTemperatures[(int) this._specialRangeTemperatureCount].color = 16777215U;
                this._specialRangeTemperatures[(int) this._specialRangeTemperatureCount].minTemp = valCelsius1;
                this._specialRangeTemperatures[(int) this._specialRangeTemperatureCount].maxTemp = valCelsius2;
                ++this._specialRangeTemperatureCount;
                break;
              }
              // Only the upper limit enabled: a range open downward, with power value 0 and
              // temperature -1000.
              if (this._caScaleSetup.IsScaleMaxEnabled())
              {
                this._specialRangeTemperatures[(int) this._specialRangeTemperatureCount].minPowerValue = 0U;
                this._irSensor.ConvertTempC2SensorValue(0, scaleMax, em, bgTempC, 1f, ref sensorValue);
                this._specialRangeTemperatures[(int) this._specialRangeTemperatureCount].maxPowerValue = (uint) sensorValue;
                this._specialRangeTemperatures[(int) this._specialRangeTemperatureCount].color = 16777215U;
                this._specialRangeTemperatures[(int) this._specialRangeTemperatureCount].minTemp = -1E+03f;
                this._specialRangeTemperatures[(int) this._specialRangeTemperatureCount].maxTemp = valCelsius2;
                ++this._specialRangeTemperatureCount;
                break;
              }
              // Only the lower limit enabled: a range open upward, with power value 65536 and
              // temperature 1E+06. With neither limit enabled, no range is added.
              if (this._caScaleSetup.IsScaleMinEnabled())
              {
                this._irSensor.ConvertTempC2SensorValue(0, scaleMin, em, bgTempC, 1f, ref sensorValue);
                this._specialRangeTemperatures[(int) this._specialRangeTemperatureCount].minPowerValue = (uint) sensorValue;
                this._specialRangeTemperatures[(int) this._specialRangeTemperatureCount].maxPowerValue = 65536U;
                this._specialRangeTemperatures[(int) this._specialRangeTemperatureCount].color = 16777215U;
                this._specialRangeTemperatures[(int) this._specialRangeTemperatureCount].minTemp = valCelsius1;
                this._specialRangeTemperatures[(int) this._specialRangeTemperatureCount].maxTemp = 1E+06f;
                ++this._specialRangeTemperatureCount;
                break;
              }
              break;
            case 1:
              // Two ranges: everything up to the lower limit, and everything from the upper limit
              // up. The array must hold at least two entries.
              this._irSensor.ConvertTempC2SensorValue(0, scaleMin, em, bgTempC, 1f, ref sensorValue);
              this._specialRangeTemperatures[(int) this._specialRangeTemperatureCount].minPowerValue = 0U;
              this._specialRangeTemperatures[(int) this._specialRangeTemperatureCount].maxPowerValue = (uint) sensorValue;
              this._specialRangeTemperatures[(int) this._specialRangeTemperatureCount].minTemp = -1E+03f;
              this._specialRangeTemperatures[(int) this._specialRangeTemperatureCount].maxTemp = valCelsius1;
              this._specialRangeTemperatures[(int) this._specialRangeTemperatureCount].color = 16777215U;
              ++this._specialRangeTemperatureCount;
              this._irSensor.ConvertTempC2SensorValue(0, scaleMax, em, bgTempC, 1f, ref sensorValue);
              this._specialRangeTemperatures[(int) this._specialRangeTemperatureCount].minPowerValue = (uint) sensorValue;
              this._specialRangeTemperatures[(int) this._specialRangeTemperatureCount].maxPowerValue = 65536U;
              // Rounds the upper bound down to hundredths. Example: 35.678 becomes floor(3567.8) /
              // 100 = 35.67.
              float truncatedMax = (float) (Math.Floor(valCelsius2 * 100.0) / 100.0);
              this._specialRangeTemperatures[(int) this._specialRangeTemperatureCount].minTemp = truncatedMax;
              this._specialRangeTemperatures[(int) this._specialRangeTemperatureCount].maxTemp = 1E+06f;
              this._specialRangeTemperatures[(int) this._specialRangeTemperatureCount].color = 16777215U;
              ++this._specialRangeTemperatureCount;
              break;
          }
        }
      }
    }

    /// <summary>
    /// Byte 3 of each 32-bit ARGB entry is the alpha byte on little-endian memory. Entries whose
    /// alpha is already 0 keep it, and every other entry takes irAlphaValue.
    /// </summary>
    protected unsafe void ApplyIRAlphaValueToPaletteEntries(uint* paletteColors, byte irAlphaValue)
    {
      byte* alphaPtr = (byte*) paletteColors + 3;
      uint paletteEntriesTotalCount = this._numPaletteEntries;
      // An empty palette returns before any entry is touched.
      if (0U >= paletteEntriesTotalCount)
        return;
      uint remainingEntries = paletteEntriesTotalCount;
      do
      {
        if (0 != *alphaPtr)
          *alphaPtr = irAlphaValue;
        alphaPtr += 4;
        --remainingEntries;
      }
      while (remainingEntries > 0U);
    }
  }
}
