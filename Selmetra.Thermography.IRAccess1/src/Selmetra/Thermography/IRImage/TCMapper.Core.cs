using System;
using System.Runtime.InteropServices;
using Selmetra.Thermography.IRAccess;
using Selmetra.Thermography.IRData;
using ClrMarshal;

namespace Selmetra.Thermography.IRImage
{
  // The palette range rules of the native library: the span is kept at least minSpan wide and
  // inside lowLimit..highLimit when that is a valid range. 0 on success, 13 for NaN or infinite
  // limits.
  internal static class ConfigurationDependentParams
  {
    public static int AdjustPalMinPalMax(float minSpan, float epsilon, float lowLimit, float highLimit, ref float palMin, ref float palMax)
    {
      if (float.IsNaN(palMin) || float.IsNaN(palMax) || float.IsInfinity(palMin) || float.IsInfinity(palMax))
        return 13;
      if (palMin > palMax)
      {
        float swap = palMin;
        palMin = palMax;
        palMax = swap;
      }
      bool limited = !float.IsNaN(lowLimit) && !float.IsNaN(highLimit) && highLimit - lowLimit >= minSpan;
      if (limited)
      {
        palMin = Math.Max(lowLimit, Math.Min(palMin, highLimit));
        palMax = Math.Max(lowLimit, Math.Min(palMax, highLimit));
      }
      if (palMax - palMin < minSpan - epsilon)
      {
        palMax = palMin + minSpan;
        if (limited && palMax > highLimit)
        {
          palMax = highLimit;
          palMin = highLimit - minSpan;
        }
      }
      return 0;
    }
  }

  // The native half of TCMapper. The palette table of _numPaletteEntries colours is laid out as
  // [0] low temperatures, [1] low saturation, [2..N-3] the palette, [N-2] high saturation and
  // [N-1] high temperatures; colour indexes are positions in it. Temperatures map linearly onto
  // the palette between _paletteMin and _paletteMax.
  internal abstract partial class TCMapper
  {
    protected TCMapper()
    {
      this._currentPaletteColors = new ScopedArrayHandle();
      this.TCMapper_Init();
    }

    protected TCMapper(int numDistinctPaletteColors, IRSensor irSensor, IIRPaletteScaleSetup palScaleSetup, IIRIsothermScaleSetup isoScaleSetup, IIRColorAlarmScaleSetup caScaleSetup, ref int err)
      : this()
    {
      if (irSensor == null || palScaleSetup == null || numDistinctPaletteColors < IRPaletteDef.MIN_SUPPORTED_PALETTE_ENTRIES || numDistinctPaletteColors > IRPaletteDef.MAX_SUPPORTED_PALETTE_ENTRIES)
        numDistinctPaletteColors = IRPaletteDef.STD_PALETTE_ENTRIES_COUNT;
      this._numPaletteEntries = (uint) numDistinctPaletteColors + 2U;
      this._irSensor = irSensor;
      this._palScaleSetup = palScaleSetup;
      this._isoScaleSetup = isoScaleSetup;
      this._caScaleSetup = caScaleSetup;
      this._specialRangeTemperatures = new SpecialColoringRange[2];
      this._lowestDisplayTempC = irSensor != null ? irSensor.GetMinDisplayTempC(-1) : float.NaN;
      this._highestDisplayTempC = irSensor != null ? irSensor.GetMaxDisplayTempC(-1) : float.NaN;
      err = irSensor != null && palScaleSetup != null ? 0 : 87;
    }

    // The float twin of the double overload.
    public unsafe int InplaceConvertTempsIntoARGBColorsOrColorIndexes(int frameIndex, [MarshalAs(UnmanagedType.U1)] bool getPIPScaledData, [MarshalAs(UnmanagedType.U1)] bool convertIntoColorIndexes, [MarshalAs(UnmanagedType.U1)] bool inputTempsRepresentIRSensorTemperatureMap, [MarshalAs(UnmanagedType.U1)] bool trustGivenTemperatures, float* temps, int numTemps, TemperatureUnit tempUnits, float em, float bgTempC, float transmissionCorrectionCoeff, int useUltraContrastMode, int useIsotherms, int useTemperatureAlarms, byte irAlphaValue)
    {
      this.PreparePaletteColors(frameIndex, null, this._numPaletteEntries, tempUnits);
      return this.InplaceConvertTempsIntoARGBColorsOrIntoColorIndexesInternal(frameIndex, getPIPScaledData, null, this._numPaletteEntries, convertIntoColorIndexes, false, inputTempsRepresentIRSensorTemperatureMap, trustGivenTemperatures, (void*) temps, numTemps, tempUnits, em, bgTempC, transmissionCorrectionCoeff, useUltraContrastMode, useIsotherms, useTemperatureAlarms, irAlphaValue);
    }

    // Sets the palette range for the frame and, into _currentPaletteColors and paletteColors when
    // given, the colours of the scheme with the saturation colours of the setup.
    protected unsafe void PreparePaletteColors(int frameIndex, uint* paletteColors, uint paletteTableLength, TemperatureUnit tempUnits)
    {
      float palMin = 0.0f, palMax = 0.0f;
      if (0 != this.GetPaletteMinAndMax(frameIndex, tempUnits, ref palMin, ref palMax))
      {
        palMin = this._lowestDisplayTempC;
        palMax = this._highestDisplayTempC;
        if (tempUnits != TemperatureUnit.Celsius)
        {
          TempHelpers.ConvertTemp(ref palMin, TemperatureUnit.Celsius, tempUnits);
          TempHelpers.ConvertTemp(ref palMax, TemperatureUnit.Celsius, tempUnits);
        }
      }
      this._paletteMin = palMin;
      this._paletteMax = palMax;
      this._bucketDelta = (palMax - palMin) / this.GetColorsEntriesCountWithoutSaturationColors(paletteTableLength);
      // No separate low and high temperature bands: every temperature outside the palette takes
      // the saturation colour.
      this._lowTemperaturesPaletteIndex = int.MinValue;
      this._highTemperaturesPaletteIndex = int.MaxValue;

      uint[] table = new uint[paletteTableLength];
      int err = 0;
      IRPaletteDef def = IRPaletteDef.GetOrCreateIRPaletteDefinition(this._palScaleSetup.GetPaletteScheme(), (int) paletteTableLength - 2, ref err);
      if (def == null)
        def = IRPaletteDef.GetOrCreateIRPaletteDefinition(IR_PALETTE.GRAYSCALE, (int) paletteTableLength - 2, ref err);
      ScopedArrayHandle defColors = null;
      def.GetColors(ref defColors, false);
      Array.Copy(defColors.GetHandle(), 0, table, 1, (int) paletteTableLength - 2);
      int last = (int) paletteTableLength - 1;
      if (this._palScaleSetup.GetSaturationColorChoice() == PaletteSaturationColorChoice.SATURCOLORS_NONE)
      {
        table[1] = table[2];
        table[last - 1] = table[last - 2];
      }
      else
      {
        table[1] = this._palScaleSetup.GetMinSaturationColor(true);
        table[last - 1] = this._palScaleSetup.GetMaxSaturationColor(true);
      }
      table[0] = table[1];
      table[last] = table[last - 1];
      this._currentPaletteColors.reset(table);
      if (paletteColors != null)
      {
        for (int index = 0; index < table.Length; ++index)
          paletteColors[index] = table[index];
      }
    }

    // The palette table index of a temperature in the current palette units; indexes below 2 or
    // above N-3 lie outside the palette.
    protected unsafe int GetPaletteColorIndexForTheTemp(float temp, uint colorHistogramLength, uint* colorHistogramCounts, uint* colorHistogramOffsets)
    {
      return (int) Math.Floor((temp - this._paletteMin) / this._bucketDelta) + this.GetFirstNonSaturatedColorIndex(this._numPaletteEntries);
    }

    // Paints the colour alarm into the table: the alarm colour (the isotherm mode colour, else
    // transparent) covers the temperatures outside min..max for an inside-range alarm, and those
    // between the enabled limits otherwise.
    protected unsafe void SetTemperatureAlarmColors(uint* paletteColors, TemperatureUnit tempUnits, uint colorHistogramLength, uint* colorHistogramCounts, uint* colorHistogramOffsets)
    {
      if (this._caScaleSetup == null || !this._caScaleSetup.IsEnabled())
        return;
      float scaleMin = this._caScaleSetup.GetScaleMin();
      float scaleMax = this._caScaleSetup.GetScaleMax();
      if (tempUnits != TemperatureUnit.Celsius)
      {
        TempHelpers.ConvertTemp(ref scaleMin, TemperatureUnit.Celsius, tempUnits);
        TempHelpers.ConvertTemp(ref scaleMax, TemperatureUnit.Celsius, tempUnits);
      }
      uint color = this._caScaleSetup.IsIsothermModeEnabled() ? this._caScaleSetup.GetIsothermModeColor(true) : 0x00FFFFFFu;
      int count = (int) this._numPaletteEntries;
      int minIndex = this._caScaleSetup.IsScaleMinEnabled() ? this.GetPaletteColorIndexForTheTemp(scaleMin, colorHistogramLength, colorHistogramCounts, colorHistogramOffsets) : 0;
      int maxIndex = this._caScaleSetup.IsScaleMaxEnabled() ? this.GetPaletteColorIndexForTheTemp(scaleMax, colorHistogramLength, colorHistogramCounts, colorHistogramOffsets) : count - 1;
      minIndex = Math.Max(0, Math.Min(minIndex, count - 1));
      maxIndex = Math.Max(0, Math.Min(maxIndex, count - 1));
      if (this._caScaleSetup.GetInsideRange())
      {
        TCMapper.SetPaletteColor(paletteColors, count, 0, minIndex - 1, color);
        TCMapper.SetPaletteColor(paletteColors, count, maxIndex + 1, count - 1, color);
      }
      else
        TCMapper.SetPaletteColor(paletteColors, count, minIndex, maxIndex, color);
    }

    // A positive flag switches an overlay on, zero off; a negative one follows the setup.
    private static bool UseOverlay(int usageFlag, bool setupEnabled)
    {
      return usageFlag > 0 || (usageFlag < 0 && setupEnabled);
    }

    // Converts numTemps temperatures (doubles when tempsAreDoubles, else floats) in place into
    // ARGB colours or palette table indexes, one 32-bit value per temperature from the start of
    // the buffer. PreparePaletteColors must have run for the frame; paletteColors, when given,
    // receives the table with the overlays applied.
    protected unsafe int InplaceConvertTempsIntoARGBColorsOrIntoColorIndexesInternal(int frameIndex, [MarshalAs(UnmanagedType.U1)] bool getPIPScaledData, uint* paletteColors, uint paletteTableLength, [MarshalAs(UnmanagedType.U1)] bool convertIntoColorIndexes, [MarshalAs(UnmanagedType.U1)] bool tempsAreDoubles, [MarshalAs(UnmanagedType.U1)] bool inputTempsRepresentIRSensorTemperatureMap, [MarshalAs(UnmanagedType.U1)] bool trustGivenTemperatures, void* temps, int numTemps, TemperatureUnit tempUnits, float em, float bgTempC, float transmissionCorrectionCoeff, int useUltraContrastMode, int useIsotherms, int useTemperatureAlarms, byte irAlphaValue)
    {
      if (temps == null || numTemps <= 0 || this._currentPaletteColors.GetHandle() == null)
        return 87;
      float* floats = (float*) temps;
      if (tempsAreDoubles)
      {
        for (int index = 0; index < numTemps; ++index)
          floats[index] = (float) ((double*) temps)[index];
      }
      if (!trustGivenTemperatures)
      {
        for (int index = 0; index < numTemps; ++index)
        {
          if (float.IsNaN(floats[index]))
            floats[index] = this._paletteMin - this._bucketDelta;
        }
      }
      uint[] table = (uint[]) this._currentPaletteColors.GetHandle().Clone();
      bool isotherms = UseOverlay(useIsotherms, this._isoScaleSetup != null && this._isoScaleSetup.IsEnabled());
      bool alarms = UseOverlay(useTemperatureAlarms, this._caScaleSetup != null && this._caScaleSetup.IsEnabled());
      fixed (uint* tablePtr = table)
      {
        int result = 50;
        this._usedUltraContrastMode = false;
        if (this.UseUltraContrastPaletteMode(useUltraContrastMode))
        {
          result = this.GenerateUltraContrastColorMap_Nemesis(frameIndex, getPIPScaledData, tablePtr, paletteTableLength, inputTempsRepresentIRSensorTemperatureMap, floats, numTemps, tempUnits, em, bgTempC, transmissionCorrectionCoeff, isotherms, alarms);
          this._usedUltraContrastMode = 0 == result;
        }
        if (0 != result)
          result = this.GenerateColorMap(frameIndex, tablePtr, paletteTableLength, inputTempsRepresentIRSensorTemperatureMap, floats, numTemps, tempUnits, isotherms && this._isoScaleSetup != null, alarms && this._caScaleSetup != null);
        if (0 != result)
          return result;
        if (irAlphaValue != byte.MaxValue)
          this.ApplyIRAlphaValueToPaletteEntries(tablePtr, irAlphaValue);
        // GenerateColorMap leaves indexes relative to the first palette colour.
        int* indexes = (int*) floats;
        int first = this.GetFirstNonSaturatedColorIndex(paletteTableLength);
        int last = (int) paletteTableLength - 1;
        for (int index = 0; index < numTemps; ++index)
        {
          int tableIndex = Math.Max(0, Math.Min(indexes[index] + first, last));
          ((uint*) temps)[index] = convertIntoColorIndexes ? (uint) tableIndex : tablePtr[tableIndex];
        }
        if (paletteColors != null)
        {
          for (int index = 0; index < table.Length; ++index)
            paletteColors[index] = tablePtr[index];
        }
      }
      GC.KeepAlive((object) this);
      return 0;
    }

    // The ARGB colour of one Celsius temperature; 0 on success.
    public unsafe int GetPaletteColorARGBForTempC(int frameIndex, float tempC, int useUltraContrastMode, int useIsotherms, int useTemperatureAlarms, ref uint argbColor)
    {
      float temp = tempC;
      int result = this.InplaceConvertTempsIntoARGBColorsOrColorIndexes(frameIndex, false, false, false, true, &temp, 1, TemperatureUnit.Celsius, float.NaN, float.NaN, float.NaN, useUltraContrastMode, useIsotherms, useTemperatureAlarms, byte.MaxValue);
      if (0 == result)
        argbColor = *(uint*) &temp;
      return result;
    }

    // The palette colours with the saturation colours, low to high, with the overlays the flags
    // select applied.
    public unsafe uint[] GetPaletteARGBEntries(int frameIndex, int useUltraContrastMode, int useIsotherms, int useTemperatureAlarms, ref int numPaletteEntriesInstalled)
    {
      this.PreparePaletteColors(frameIndex, null, this._numPaletteEntries, TemperatureUnit.Celsius);
      uint[] table = (uint[]) this._currentPaletteColors.GetHandle().Clone();
      fixed (uint* tablePtr = table)
      {
        if (UseOverlay(useIsotherms, this._isoScaleSetup != null && this._isoScaleSetup.IsEnabled()) && this._isoScaleSetup != null)
          this.SetIsothermColors(tablePtr, TemperatureUnit.Celsius, 0U, null, null);
        if (UseOverlay(useTemperatureAlarms, this._caScaleSetup != null && this._caScaleSetup.IsEnabled()))
          this.SetTemperatureAlarmColors(tablePtr, TemperatureUnit.Celsius, 0U, null, null);
      }
      uint[] entries = new uint[this.GetPaletteEntriesCountWithSaturationColors()];
      Array.Copy(table, 1, entries, 0, entries.Length);
      numPaletteEntriesInstalled = entries.Length;
      return entries;
    }

    // The lowest temperature of each entry GetPaletteARGBEntries returns, in tempUnits; the low
    // saturation entry starts one bucket below the palette.
    public unsafe float[] GetPaletteBucketsSetup(int frameIndex, int useUltraContrastMode, TemperatureUnit tempUnits, ref int numPaletteEntriesInstalled)
    {
      this.PreparePaletteColors(frameIndex, null, this._numPaletteEntries, tempUnits);
      float[] buckets = new float[this.GetPaletteEntriesCountWithSaturationColors()];
      fixed (float* bucketsPtr = buckets)
        TCMapper.FormLinearPaletteBuckets(false, bucketsPtr, buckets.Length, this._paletteMin - this._bucketDelta, this._bucketDelta);
      numPaletteEntriesInstalled = buckets.Length;
      return buckets;
    }
  }
}
