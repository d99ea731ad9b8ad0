/*
 * Supplies IR energy frames for images whose single-frame dataset holds a Romulus header under a
 * current key and, for recomputation, an original key. GetIRDataFrameForSingleFrame rebuilds the
 * current header from the original when the emissivity, background temperature or transmission
 * settings change, then caches a SingleFrameDataProvider built from it. HandleEBTChange discards
 * that provider so the next call builds a new one. The region and point queries leave the stored
 * headers alone: they recompute only the requested pixels from the original header when the
 * supplied settings differ from the current header. Each recomputation turns a scaled pixel into a
 * temperature, then into radiant energy under the old settings, then back into a temperature under
 * the new ones, using a lookup table built on first use.
 */
using Selmetra.Thermography.IRAccess.LegacyIS2;
using Selmetra.Thermography.IRAccess.Utilities;
using System;
using System.Collections.Generic;
using System.Drawing;

using System.Runtime.InteropServices;


namespace Selmetra.Thermography.IRAccess.OAImageImplementation
{
  public class ImageEnergySource_Romulus_IS2 : ImageEnergySource_Common, ImageEnergySource
  {
    /// <summary>
    /// _frameDataProvider wraps the current header and is cleared whenever that header is rewritten
    /// or the settings change; _frameDataProvider_Original wraps the original header, is created on
    /// first use by the region query and is then reused.
    /// </summary>
    private SingleFrameDataProvider _frameDataProvider, _frameDataProvider_Original;
    /// <summary>
    /// The original entry keeps the captured pixels and settings, and the current entry holds the
    /// version adjusted to the latest settings, rewritten from the original on each recompute.
    /// </summary>
    private const string romKey_OriginalFrame = "IRData.Romulus.Original";
    private const string romKey_CurrentFrame = "IRData.Romulus";
    /// <summary>
    /// RecomputeFrom treats settings changes smaller than 0.001 as no change, so a requested
    /// emissivity of 0.9505 against a current 0.95 leaves the pixels alone.
    /// </summary>
    private const double minimumActionableDelta_emissivity = 0.001;
    private const double minimumActionableDelta_bgTempC = 0.001;
    private const double minimumActionableDelta_transmissivity = 0.001;

    /// <summary>
    /// Accepts only IR images whose single-frame dataset has a non-null current entry; any other
    /// image type, a missing dataset or a missing key gives false.
    /// </summary>
    public new static bool CanHandleThis(ImageTypes imageType, Dictionary<string, object> sourceData)
    {
      bool res = false;
      switch (imageType)
      {
        case ImageTypes.IRImage:
          {
            object tmp = null;
            Dictionary<string, object> singleFrame = DictionaryBufferHelpers.GetDatasetForSingleFrame(-1, sourceData);
            if (singleFrame != null)
            {
              singleFrame.TryGetValue(romKey_CurrentFrame, out tmp);  
              if (tmp != null) res = true;
            }
            break;
          }
      }
      return res;
    }
    public static ImageEnergySource_Romulus_IS2 New(ImageTypes imageType, GetControlImageMetaData vlFrameCallback, EmissivityBGTempTransmission ebt, 
      ref Dictionary<string, object> sourceData)
    {
      return new ImageEnergySource_Romulus_IS2() { EBTInfo = ebt, VLFrameCallback = vlFrameCallback, SourceData = sourceData };
    }
    protected override void HandleEBTChange(string propertyName)
    {
      //if we made a provider under the old conditions, we have to remake it under the new conditions.
      _frameDataProvider = null;
    }
    /// <summary>
    /// Looks up one entry of a frame's dataset; a null dataset or a missing key gives null, and
    /// frameIndex is not consulted.
    /// </summary>
    public object GetIRDataFrameSourceStruct(int frameIndex, string frameKey, Dictionary<string, object> singleFrameDataset)
    {
      object data = null;
      if (singleFrameDataset !=null) singleFrameDataset.TryGetValue(frameKey, out data);
      return data;
    }
    /// <summary>
    /// Serves the frame in two phases: if a recalc is pending, the current header is rebuilt from
    /// the original and written back under the current key; then, if no provider is cached, one is
    /// built from whatever the current key holds, parsing raw bytes first when needed.
    /// </summary>
    public override IRDataFrame GetIRDataFrameForSingleFrame(int frameIndex)
    {
      IRDataFrame ret = null;
      object dataSrc_Original = null;
      object dataSrc_Current = null;
      Dictionary<string, object> singleFrame = null;
      bool recalcFailed = false;
      if (_frameRecalcNeeded == true)
      {
        //we need original and current, and then must produce a new current if needed
        singleFrame = DictionaryBufferHelpers.GetDatasetForSingleFrame(frameIndex, this.SourceData);
        if (singleFrame != null)
        {
          dataSrc_Original = GetIRDataFrameSourceStruct(frameIndex, romKey_OriginalFrame, singleFrame);
          if (dataSrc_Original != null)
          {
            dataSrc_Current = GetIRDataFrameSourceStruct(frameIndex, romKey_CurrentFrame, singleFrame);
            if (dataSrc_Current != null)
            {
              // Both the original and the current header must be present. If either is missing,
              // the recalc flag stays set and the next call tries again. A failed recompute also
              // keeps the flag set and returns no frame, so stale pixels are not served.
              dataSrc_Current = RecalculateFrame(dataSrc_Original, dataSrc_Current);
              recalcFailed = (dataSrc_Current == null);
              if (!recalcFailed)
              {
                singleFrame[romKey_CurrentFrame] = dataSrc_Current; //rather unhealthy but OK. 
                _frameRecalcNeeded = false; //need a new provider.
                _frameDataProvider = null;
              }
            }
          }
        }
      }
      if (_frameDataProvider == null)
      {
        // Reuses the dataset already fetched in the recalc phase, and fetches it only when that
        // phase did not run.
        if (singleFrame == null) singleFrame = DictionaryBufferHelpers.GetDatasetForSingleFrame(frameIndex, this.SourceData);
        if (singleFrame != null)
        {
          singleFrame.TryGetValue(romKey_CurrentFrame, out dataSrc_Current);
          if (dataSrc_Current != null)
          {
            // A current entry that is still raw bytes is parsed once into a header and cached
            // under the current key. If parsing throws, null is passed on to the provider
            // factory.
            if (dataSrc_Current is byte[])
            {
              //Doing a deserialize here is OK since the 1 byte payload prefix is IS_DATA_HEADER_V2_LEGACY and there is no unique
              //legacy struct needed for deserialization.
              //So raw deserialize should be adequate.
              object parse = null;
              try
              {
                parse = DataSegment.RawDeserialize((byte[])dataSrc_Current, 0, typeof(T_DATA_HEADER_V2));
                singleFrame[romKey_CurrentFrame] = parse;
              }
              catch
              { }
              dataSrc_Current = parse;
            }

            _frameDataProvider = RomulusSingleFrameData.New((T_DATA_HEADER_V2)dataSrc_Current);
          }
        }
      }
      if (_frameDataProvider != null && !recalcFailed)
      {
        ret = _frameDataProvider.GetIRDataFrameForSingleFrame(frameIndex);
      }
      return ret;
    }

    /// <summary>
    /// With scaledToPIPDimensions, the frame is stretched by nearest neighbour to the visible-light
    /// frame's picture-in-picture width and height; when no visible frame is available, or no
    /// scaling is asked for, the unscaled frame is returned as it is.
    /// </summary>
    public int[,] GetEnergyValues(int frameIndex, bool scaledToPIPDimensions, out int irScaleFactor, out int calRangeIndex)
    {
      int[,] ret = null;

      int[,] baseEnergyFrame = GetEnergyFrame(frameIndex, out irScaleFactor, out calRangeIndex);
      if (baseEnergyFrame != null)
      {
        if (scaledToPIPDimensions == true)
        {
          ProtocolBuffers.VL_IMAGE_METADATA_VGPB vlFrame = null;
          vlFrame = this.GetVLDataFrame(frameIndex);
          if (vlFrame != null)
          {
            ret = PixelUtilities.RescaleUsingNearestNeighbor<int>(baseEnergyFrame, (int)vlFrame.pipModeAreaWidth, (int)vlFrame.pipModeAreaHeight);
          }
          else
          {
            ret = baseEnergyFrame;
          }
        }
        else
        {
          ret = baseEnergyFrame;
        }
      }
      return ret;
    }
    /// <summary>
    /// Honours the supplied settings without changing the stored headers. Any exact difference from
    /// the current header's captured values (no 0.001 tolerance here) cuts the region from the
    /// original pixels and converts it from the original settings to the supplied ones. Otherwise
    /// the region is cut from the stored current frame.
    /// </summary>
    public int[,] GetEnergyValues(int frameIndex, Rectangle region, EmissivityBGTempTransmission ebtInfo, out int irScaleFactor, out int calRangeIndex)
    {
      int[,] ret = null;

      //Get original from current
      bool doRecompute = false;
      // Defaults (emissivity 1, background 0 C, transmission 1) hold only when ebtInfo is null or
      // either header is unavailable, and in that case no recompute happens.
      double e = 1, t = 0, r = 1, curr_e=1, curr_t = 0, curr_r =1;
      double opts_e = 1, opts_t = 0, opts_r = 1;
      // Scale and focal-plane temperature are taken from the original header only when a recompute
      // is chosen.
      double origscale=1, orig_fpatemp = 0;
      int[,] retraw = null;
      Dictionary<string, object> singleFrame = DictionaryBufferHelpers.GetDatasetForSingleFrame(frameIndex, this.SourceData);
      object dataSrc_Original = GetIRDataFrameSourceStruct(frameIndex, romKey_OriginalFrame, singleFrame);
      object dataSrc_CurrentSrc = GetIRDataFrameSourceStruct(frameIndex, romKey_CurrentFrame, singleFrame);
      if (ebtInfo != null && dataSrc_Original is T_DATA_HEADER_V2 && dataSrc_CurrentSrc is T_DATA_HEADER_V2)
      {
        T_DATA_HEADER_V2 dataSrc_Current = (T_DATA_HEADER_V2)dataSrc_CurrentSrc;
        T_DATA_HEADER_V2 dataSrc_Original2 = (T_DATA_HEADER_V2)dataSrc_Original;

        if (_frameDataProvider_Original == null)
        {
          // Built once from the original header and reused for every later region query.
          _frameDataProvider_Original = RomulusSingleFrameData.New((T_DATA_HEADER_V2)dataSrc_Original);
        }

        e = ebtInfo.GetEmissivity();
        t = ebtInfo.GetBackgroundTemp(TemperatureUnit.Celsius);
        r= ebtInfo.GetTransmissionCorrectionCoefficient();

        curr_e = dataSrc_Current.capturedEmissivity;
        curr_t = dataSrc_Current.capturedBackgroundTempC;
        curr_r = dataSrc_Current.capturedTransmissionFactor;

        opts_e = dataSrc_Original2.capturedEmissivity;
        opts_t = dataSrc_Original2.capturedBackgroundTempC;
        opts_r = dataSrc_Original2.capturedTransmissionFactor;

        // Example: a current emissivity of 0.95 and a requested 0.9 set doRecompute, while
        // identical values in all three fall through to the stored frame.
        if ((e != curr_e) || (t != curr_t) || (r != curr_r))
        {
          doRecompute = true;
          origscale = dataSrc_Original2.irScaleFactor;
          orig_fpatemp = dataSrc_Original2.irFpaTempC;
        }
      }
      if (doRecompute == true)
      {
        // Pixels come from the original frame, so the conversion always starts from the captured
        // data rather than from an already adjusted current frame.
        IRDataFrame origFrameData = _frameDataProvider_Original.GetIRDataFrameForSingleFrame(frameIndex);
        retraw = origFrameData.PixelData;
        irScaleFactor = origFrameData.IRScaleFactor;
        // Selecting before converting limits the per-pixel energy conversion to the region, down
        // to one pixel for GetEnergyValue.
        int[,] preDest = SelectRegion(retraw, region);

        int[,] dest = new int[preDest.GetLength(0), preDest.GetLength(1)];

        RecomputeDataBlock_FIXP_S16(preDest, dest, opts_e, opts_t, opts_r, e, t, r, origscale, orig_fpatemp);
        //This could have defaulted to ctor values or what was left from the last edit.  In any case this will be the best
        //information as to what we have so far - since we just recomputed.
        calRangeIndex = origFrameData.CalRangeIndex;
        ret = dest;
      }
      else
      {
        retraw = GetEnergyFrame(frameIndex, out irScaleFactor, out calRangeIndex);
        if (retraw != null)
        {
          ret = SelectRegion(retraw, region);
        }
      }
      return ret;
    }
    /// <summary>
    /// Rules in order: both dimensions negative returns the full frame; a size equal to the frame
    /// also returns it whole, ignoring X and Y; a size larger in both directions rescales the whole
    /// frame to that size; anything else is cut out by PixelUtilities.SelectRegion. Example: on a
    /// 160×120 frame, 320×240 rescales, while 1×1 at (10, 20) crops a single pixel.
    /// </summary>
    private int[,] SelectRegion(int[,] pixelData, Rectangle region)
    {
      int[,] ret = null;

      if (region.Width < 0 && region.Height < 0)
      {
        ret = pixelData;
      }
      else if (region.Width == pixelData.GetLength(0) && region.Height == pixelData.GetLength(1))
      {
        ret = pixelData;
      }
      else if (region.Width > pixelData.GetLength(0) && region.Height > pixelData.GetLength(1))
      {
        ret = PixelUtilities.RescaleUsingNearestNeighbor<int>(pixelData, region.Width, region.Height);
      }
      else
      {
        ret = PixelUtilities.SelectRegion(pixelData, region);
      }
      return ret;
    }
    /// <summary>
    /// Runs the region query on a 1×1 rectangle at p and returns its only element.
    /// </summary>
    public int GetEnergyValue(int frameIndex, Point p, EmissivityBGTempTransmission ebtInfo, out int irScaleFactor, out int calRangeIndex)
    {
      Rectangle region = new Rectangle(p.X, p.Y, 1, 1);
      int[,] ret = GetEnergyValues(frameIndex, region, ebtInfo, out irScaleFactor, out calRangeIndex);
      return ret[0, 0];
    }
    /// <summary>
    /// Casting or recompute failures are swallowed, and null is then returned.
    /// </summary>
    private object RecalculateFrame(object dataSrc_Original, object dataSrc_Current)
    {
      try
      {
        T_DATA_HEADER_V2 dataCurrent = (T_DATA_HEADER_V2)dataSrc_Current;
        T_DATA_HEADER_V2 dataOriginal = (T_DATA_HEADER_V2)dataSrc_Original;
        // RecomputeFrom reads the instance's stored settings and works on dataCurrent through ref;
        // the result is handed back through that variable.
        RecomputeFrom(dataOriginal, ref dataCurrent, this._ebtInfo);

        dataSrc_Current = dataCurrent;
      }
      catch
      { dataSrc_Current = null; }
      return dataSrc_Current;
    }


    #region temperature conversion

    /// <summary>
    /// 87 entries at 5 degree steps cover −30 C to 400 C; InitTempTable fills the two arrays
    /// together on first use, and they share indices.
    /// </summary>
    const int ENERGY_TO_TEMPERATURE_TABLE_LENGTH = 87;
    double[] _temperatureTable, _energyTable;

    /// <summary>
    /// Models the signal seen for a target at tempC_Target: transmission × emissivity × target
    /// energy, plus (1 − emissivity) × transmission × background energy, plus (1 − transmission) ×
    /// the energy at a fixed 22 C.
    /// </summary>
    private double EnergyFromTempC(double tempC_Target, double em_Orig, double bgTempC_Orig, double transmissionCoeff_Orig, double irFpaTempC)
    {
      if (_temperatureTable == null) InitTempTable();

      double originalAmb = Interpolate(_temperatureTable, _energyTable, bgTempC_Orig);
      double saveEm = em_Orig;
      double sinkRadC = 22;
      double SinkRadEnergy = Interpolate(_temperatureTable, _energyTable, (float)sinkRadC);
      double fpaRadEnergy = Interpolate(_temperatureTable, _energyTable, irFpaTempC);
      double emMin = 1 - saveEm;
      double trMin = 1 - transmissionCoeff_Orig;
      double sceneEnergy = Interpolate(_temperatureTable, _energyTable, tempC_Target); //targetTemp is the original sample temperatre from the energy value.

      double ret = transmissionCoeff_Orig * saveEm * sceneEnergy + emMin * transmissionCoeff_Orig * originalAmb + (trMin * SinkRadEnergy);

      return ret;
    }

    /// <summary>
    /// Inverse of EnergyFromTempC: it removes the background and 22 C terms, divides by emissivity
    /// × transmission, and maps the remaining energy back to a temperature. With the same settings
    /// on both sides, a temperature survives the round trip up to interpolation error.
    /// </summary>
    private double TempCFromEnergy(double deltaCounts, double emiss, double bgTempC, double transmissionCoeff, double irFpaTempC)
    {
      if (_temperatureTable == null) InitTempTable();

      double originalAmb = Interpolate(_temperatureTable, _energyTable, bgTempC);
      double sinkRadC = 22;
      double SinkRadEnergy = Interpolate(_temperatureTable, _energyTable, (float)sinkRadC);
      double fpaRadEnergy = Interpolate(_temperatureTable, _energyTable, irFpaTempC);
      
      double emiss2 = 1 / (emiss * transmissionCoeff);
      double emMin = 1 - emiss;
      double trMin = 1 - transmissionCoeff;
      double eTarg = emiss2 * (deltaCounts - emMin * transmissionCoeff * originalAmb - trMin * SinkRadEnergy);
      
      double retC = Interpolate(_energyTable, _temperatureTable, (float)eTarg);
      return retC;
    }

    /// <summary>
    /// Linear lookup from srcArray to destArray, which must both be ascending and of table length.
    /// Below the first entry it returns the first destination value minus one, and above the last
    /// entry it returns the last destination value plus one. Example: value 12 in the temperature
    /// table lies between 10 and 15 at indices 8 and 9, so per is 0.4 and the result lies 40
    /// percent of the way between those two energies.
    /// </summary>
    private double Interpolate(double[] srcArray, double[] destArray, double value)
    {
      double ret = 0;
      if (srcArray[0] > value)
      {
        ret = (float)destArray[0];
        ret--;
      }
      else if (srcArray[ENERGY_TO_TEMPERATURE_TABLE_LENGTH-1] < value)
      {
        ret = (float)destArray[ENERGY_TO_TEMPERATURE_TABLE_LENGTH-1];
        ret++;
      }
      else
      {
        UInt32 idx = 0;
        UInt32 idx2 = 0;
        // Linear scan for the bracketing pair, which needs srcArray[idx] <= value <
        // srcArray[idx2].
        for (idx = 0; idx < ENERGY_TO_TEMPERATURE_TABLE_LENGTH-1; ++idx)
        {
          idx2 = idx + 1;
          if (srcArray[idx] <= value && srcArray[idx2] > value)
          {
            double dif = srcArray[idx2] - srcArray[idx];
            double per = (value - srcArray[idx]) / dif;
            double dif2 = destArray[idx2] - destArray[idx];

            // The result passes through float, so it carries single precision.
            ret = (float)(destArray[idx] + (per * dif2));
            break;
          }
        }
      }

      return ret;
    }

    /// <summary>
    /// Energy rises with temperature in this formula, so both tables are ascending, which
    /// Interpolate needs in both directions.
    /// </summary>
    private int InitTempTable()
    {
      UInt32 idx = 0;
      double tempC = 0;

      double orig = 0;
      _temperatureTable = new double[ENERGY_TO_TEMPERATURE_TABLE_LENGTH];
      _energyTable = new double[ENERGY_TO_TEMPERATURE_TABLE_LENGTH];
      //Starting at -30C, we step up 5 degrees at a time.

      for (idx = 0; idx < ENERGY_TO_TEMPERATURE_TABLE_LENGTH; ++idx)
      {
        tempC = -30 + (idx * 5);
        orig = 100000 / (Math.Exp(14388 / ((tempC + 273.15f) * 10)) - 1);
        _temperatureTable[idx] = tempC;
        _energyTable[idx] = orig;
      }

      return ENERGY_TO_TEMPERATURE_TABLE_LENGTH;
    }
    #endregion

    #region frame recomputation

    /// <summary>
    /// Makes currentData reflect ebtInfo, with three outcomes. If all three settings are within
    /// 0.001 of the current ones, nothing changes. If they are within 0.001 of the original ones,
    /// the original settings and pixels are copied back. Otherwise the new settings are stored as
    /// float and every pixel is converted from the original pixels, so repeated edits do not
    /// compound rounding.
    /// </summary>
    public void RecomputeFrom(T_DATA_HEADER_V2 origData, ref T_DATA_HEADER_V2 currentData, EmissivityBGTempTransmission ebtInfo)
    {
      bool no_compute = false;
      double current_e = currentData.capturedEmissivity;
      double current_t = currentData.capturedBackgroundTempC;
      double current_r = currentData.capturedTransmissionFactor;

      double orig_e = origData.capturedEmissivity;
      double orig_t = origData.capturedBackgroundTempC;
      double orig_r = origData.capturedTransmissionFactor;

      double new_e = ebtInfo.GetEmissivity();
      double new_t = ebtInfo.GetBackgroundTemp(TemperatureUnit.Celsius);
      double new_r = ebtInfo.GetTransmissionCorrectionCoefficient();

      if (Math.Abs(new_e - current_e) < minimumActionableDelta_emissivity && Math.Abs(new_t - current_t) < minimumActionableDelta_bgTempC && Math.Abs(new_r - current_r) < minimumActionableDelta_transmissivity)
      {
        no_compute = true;
      }

      if (!no_compute && 
        Math.Abs(new_e - orig_e) < minimumActionableDelta_emissivity && 
        Math.Abs(new_t - orig_t) < minimumActionableDelta_bgTempC && 
        Math.Abs(new_r - orig_r) < minimumActionableDelta_transmissivity)
      {
        //Copy the input to the output.
        currentData.capturedEmissivity = origData.capturedEmissivity;
        currentData.capturedBackgroundTempC = origData.capturedBackgroundTempC;
        currentData.capturedTransmissionFactor = origData.capturedTransmissionFactor;
        //copy the memory
        origData.pixels.CopyTo(currentData.pixels, 0);
        no_compute = true;
      }

      if (!no_compute)
      {
        currentData.capturedEmissivity = (float)new_e;
        currentData.capturedBackgroundTempC = (float)new_t;
        currentData.capturedTransmissionFactor = (float)new_r;
        // Uses the current header's scale and focal-plane temperature, whereas the region query
        // uses the original header's values.
        double currentScale = currentData.irScaleFactor;
        RecomputeDataBlock_FIXP_S16(origData.pixels, currentData.pixels, orig_e, orig_t, orig_r, new_e, new_t, new_r, currentScale, (double)currentData.irFpaTempC);
        int len = currentData.pixels.Length;
      }
    }
    /// <summary>
    /// Per pixel: divide by scaleFactor to get degrees C, model the energy under the original
    /// settings, invert it under the new settings, multiply back and truncate to short. Example:
    /// with scaleFactor 10, a pixel of 253 is read as 25.3 C, and the stored result is ten times
    /// the temperature that gives the same signal under the new settings.
    /// </summary>
    private void RecomputeDataBlock_FIXP_S16(int[,] originalPixels, int[,] newPixels, double em_Orig, double bgTempC_Orig, double transm_Orig, double em_New, double bgTempC_New, double transm_New, double scaleFactor, double irFpaTempC)
    {
      int len = originalPixels.GetLength(1);
      int len2 = originalPixels.GetLength(0);
      for (int idx = 0; idx < len; ++idx)
      {
        for (int idx2 = 0; idx2 < len2; idx2++)
        {
          double curr_pixel = (double)originalPixels[idx2, idx];
          curr_pixel = curr_pixel / scaleFactor;
          double targetEnergy = EnergyFromTempC(curr_pixel, em_Orig, bgTempC_Orig, transm_Orig, irFpaTempC);
          curr_pixel = TempCFromEnergy(targetEnergy, em_New, bgTempC_New, transm_New, irFpaTempC);
          curr_pixel *= scaleFactor;
          newPixels[idx2, idx] = (short)curr_pixel;
        }
      }
    }
    /// <summary>
    /// The same conversion over a flat array, as the headers store their pixels.
    /// </summary>
    private void RecomputeDataBlock_FIXP_S16(Int16[] originalPixels, Int16[] newPixels, double em_Orig, double bgTempC_Orig, double transm_Orig, double em_New, double bgTempC_New, double transm_New, double scaleFactor, double irFpaTempC)
    {
      int len = originalPixels.GetLength(0);
      for (int idx = 0; idx < len; ++idx)
      {
        double curr_pixel = (double)originalPixels[idx];
        curr_pixel = curr_pixel / scaleFactor;
        double targetEnergy = EnergyFromTempC(curr_pixel, em_Orig, bgTempC_Orig, transm_Orig, irFpaTempC);
        curr_pixel = TempCFromEnergy(targetEnergy, em_New, bgTempC_New, transm_New, irFpaTempC);
        curr_pixel *= scaleFactor;
        newPixels[idx] = (short)curr_pixel;
      }
    }

    #endregion
  }
}
