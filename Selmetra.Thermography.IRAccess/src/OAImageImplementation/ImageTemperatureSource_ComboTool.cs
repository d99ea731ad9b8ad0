/*
 * Reports temperatures for combo tool images, where only the centre point carries a measurement.
 * The full-frame query copies the energy source's centre value into a frame that is otherwise
 * −273.15. The point query reads a centre temperature string from the frame's image information.
 * Min and max come from the energy source and pass through the radiometric pair ComputePMeasured
 * and ComputeTempC, which return their input when no calibration range applies. The
 * energy-to-temperature table is an identity over 0 to 255, matching that fallback.
 */
using Selmetra.Thermography.IRAccess.Utilities;
using System;
using System.Collections.Generic;
using System.Text;
using System.Globalization;
using System.Drawing;


namespace Selmetra.Thermography.IRAccess.OAImageImplementation
{
  internal class ImageTemperatureSource_ComboTool : ImagePixelValue_Temperature_Helper, ImageTemperatureSource
  {
    private ImageEnergySource _energyDataSource;
    private ProtocolBuffers.CALIBRATION_DATA_VGPB _calibrationData;
    private CalibrationInfo _cal;
    private Dictionary<string, object> _sourceDictionary;

    /// <summary>
    /// EnergyToTempTable sizes energyToTempTable as maxEnergy − minEnergy + 1, one entry for each
    /// energy in the inclusive range.
    /// </summary>
    public class EnergyToTempTableRecord
    {
      public int minEnergy;
      public int maxEnergy = 65535;
      public float[] energyToTempTable;
    }

    public static ImageTemperatureSource New(ImageEnergySource energyDataSource, Selmetra.Thermography.IRAccess.ProtocolBuffers.CALIBRATION_DATA_VGPB calibrationData, Dictionary<string, object> sourceDictionary)
    {
      return new ImageTemperatureSource_ComboTool() { _energyDataSource = energyDataSource, _calibrationData = calibrationData, _cal = null, _sourceDictionary = sourceDictionary };
    }

    private Dictionary<string, EnergyToTempTableRecord> _energyToTempTables = new Dictionary<string, EnergyToTempTableRecord>();

    /// <summary>
    /// Sets the base helper's DataSource to this instance.
    /// </summary>
    protected ImageTemperatureSource_ComboTool()
      : base()
    {
      DataSource = this; 
    }


    /// <summary>
    /// Only the pixel at (width / 2, height / 2) keeps its energy value, and every other pixel
    /// becomes −273.15. Example: a 160×120 frame keeps only (80, 60). Without an energy source the
    /// result is null.
    /// </summary>
    public float[,] GetTemperatureValuesCelsius(int frameIndex, bool scaledToPIPDimensions, EmissivityBGTempTransmission ebtInfo)
    {
      float[,] ret = null;

      if (_energyDataSource != null)
      {
        int irScaleFactor = 1, calRangeIndex = 0;

        int[,] energyFrame = _energyDataSource.GetEnergyValues(frameIndex, scaledToPIPDimensions, out irScaleFactor, out calRangeIndex);
        int wid = energyFrame.GetLength(0);
        int ht = energyFrame.GetLength(1);
        ret = new float[wid, ht];
        int horMid = wid / 2;
        int verMid = ht / 2;

        for (int col = 0; col < ht; ++col)
        {
          for (int row = 0; row < wid; ++row)
          {
            if ((horMid == row) && (verMid == col))
            {
              ret[row, col] = energyFrame[row, col];
            }
            else
            {
              ret[row, col] = -273.15f;
            }
          }
        }
        return ret;
      }
      return ret;
    }

    /// <summary>
    /// Builds the full PIP-scaled frame first, then cuts the region from it.
    /// </summary>
    public float[,] GetTemperatureValuesCelsius(int frameIndex, Rectangle region, EmissivityBGTempTransmission ebtInfo)
    {
      return PixelUtilities.SelectRegion(this.GetTemperatureValuesCelsius(frameIndex, true, ebtInfo), region); 
    }
    /// <summary>
    /// Only the exact centre of the image information's width and height returns a value; other
    /// points, missing info or an empty value give NaN. Example: a 320×240 image answers only at
    /// (160, 120). Both spellings of the centre key are tried, and parsing uses the invariant
    /// culture, so '.' is the decimal separator.
    /// </summary>
    public float GetTemperatureValueCelsius(int frameIndex, Point p, EmissivityBGTempTransmission ebtInfo)
    {
      float centerPointValue = float.NaN;
      if (_energyDataSource != null)
      {
        //get the image data source based on the data sources
        Dictionary<string, string> imageInfo = DictionaryBufferHelpers.GetImageInfo_Json(frameIndex, _sourceDictionary);
        if (imageInfo != null)
        {
          int width = int.Parse(imageInfo["width"]);
          int height = int.Parse(imageInfo["height"]);
          if ((p.X == width / 2) && (p.Y == height / 2))
          {
            string value = string.Empty;
            if (!imageInfo.TryGetValue("CenterpointTempC", out value)) imageInfo.TryGetValue("CenterPointTempC", out value);
            if (!string.IsNullOrEmpty(value))
            {
              centerPointValue = float.Parse(value, CultureInfo.InvariantCulture);
            }
          }
        }
      }
      return centerPointValue;
    }


    public static bool AdjustForEBT(ref int[,] pmatrix, EmissivityBGTempTransmission ebtInfo, int minEnergy, int maxEnergy, ProtocolBuffers.CALIBRATION_RANGE_INFO_VGPB currentCalRange)
    {
      return true;
    }
    /// <summary>
    /// Builds a new 256-entry record on each call in which every energy from 0 to 255 maps to the
    /// same number, so energy values are read directly as degrees C.
    /// </summary>
    private EnergyToTempTableRecord EnergyToTempTable()
    {
      if (_energyToTempTables == null) _energyToTempTables = new Dictionary<string, EnergyToTempTableRecord>();

      EnergyToTempTableRecord ret = new EnergyToTempTableRecord();
      ret.minEnergy = 0;
      ret.maxEnergy = 255;
      ret.energyToTempTable = new float[ret.maxEnergy - ret.minEnergy + 1];

      //energy values are just indices.
      for (int idx = 0; idx <= ret.maxEnergy; ++idx)
      {
        ret.energyToTempTable[idx] = idx;
      }
      return ret;
    }

    //API
    public float[] GetEnergyToCelsiusTemperatureTable(int calRangeIndex, EmissivityBGTempTransmission ebtInfo, out int minEnergy, out int maxEnergy)
    {
      // calRangeIndex and ebtInfo play no part, so every caller gets the identity table with the
      // range 0 to 255.
      EnergyToTempTableRecord rec = EnergyToTempTable();

      minEnergy = rec.minEnergy;
      maxEnergy = rec.maxEnergy;
      return rec.energyToTempTable;
    }

    /// <summary>
    /// Evaluates U2·t² + U1·t + U0 for the first segment whose inclusive start–end range contains
    /// t, rounded to int; if no segment matches, the result is 0. Example: U2 0, U1 10 and U0 100
    /// at t = 20 give 300.
    /// </summary>
    public static int GraybodyEnergyForTemperature(double temperatureValueCelsius, Selmetra.Thermography.IRAccess.ProtocolBuffers.CALIBRATION_RANGE_INFO_VGPB calRange)
    {
      int u = 0;
      for (int idx = 0; idx < calRange.geminiUInverseCurves.Count; ++idx)
      {
        Selmetra.Thermography.IRAccess.ProtocolBuffers.GEMINI_UINVERSE_CURVE_DESCRIPTOR_VGPB segment = calRange.geminiUInverseCurves[idx];

        if (segment.startTempC <= temperatureValueCelsius && segment.endTempC >= temperatureValueCelsius)
        {
          u = (int)Math.Round((((float)temperatureValueCelsius * segment.U2 + segment.U1) * (float)temperatureValueCelsius + segment.U0));
          break;
        }
      }
      return u;
    }
    public bool GetMinMax(int frameIndex, out float minFrameValue, out float maxFrameValue)
    {
      return GetMinMax(frameIndex, out minFrameValue, out maxFrameValue, null);
    }
    /// <summary>
    /// Without ebtInfo the raw extremes are converted with emissivity 1, background 0 C and
    /// transmission 1. Without an energy source both values are −274.15 and false is returned. When
    /// calibration info is attached, NaN results take the display range limits and both values are
    /// clamped into that range.
    /// </summary>
    public bool GetMinMax(int frameIndex, out float minFrameValue, out float maxFrameValue, EmissivityBGTempTransmission ebtInfo)
    {
      bool ret = false;
      if (_energyDataSource != null)
      {
        int irScaleFactor = 0;
        int calRangeIndex = 0;
        int rawMinValue = 0;
        int rawMaxValue = 0;
        double em = 1, bgTempC = 0, tr = 1;
        if (ebtInfo != null)
        {
          em = ebtInfo.GetEmissivity();
          bgTempC = ebtInfo.GetBackgroundTemp(TemperatureUnit.Celsius);
          tr = ebtInfo.GetTransmissionCorrectionCoefficient();
        }

        bool minMaxValid = _energyDataSource.GetMinMax(frameIndex, out rawMinValue, out rawMaxValue, out calRangeIndex);
        minFrameValue = (float)ComputeTempC(calRangeIndex, rawMinValue, em, bgTempC, tr);
        maxFrameValue = (float)ComputeTempC(calRangeIndex, rawMaxValue, em, bgTempC, tr);
        ret = minMaxValid;
      }
      else
      {
        minFrameValue = -274.15f;
        maxFrameValue = -274.15f;
      }

      if (_cal != null)
      {
        if (float.IsNaN(minFrameValue)) minFrameValue = (float)_cal.GetDisplayRangeMinTemp(TemperatureUnit.Celsius);
        if (float.IsNaN(maxFrameValue)) maxFrameValue = (float)_cal.GetDisplayRangeMaxTemp(TemperatureUnit.Celsius);
        minFrameValue = (float)Math.Max((double)(minFrameValue), _cal.GetDisplayRangeMinTemp(TemperatureUnit.Celsius));
        maxFrameValue = (float)Math.Min((double)(maxFrameValue), _cal.GetDisplayRangeMaxTemp(TemperatureUnit.Celsius));
      }

      return ret;
    }
    #region radiometric equations
    /// <summary>
    /// Maps a temperature to the signal expected through emissivity em and transmission tr:
    /// tr·em·E(t) + (1 − tr)·E(bg) + tr·(1 − em)·E(bg), where E comes from
    /// GraybodyEnergyForTemperature; the result is clamped to 0..65535.
    /// </summary>
    public int ComputePMeasured(int calRangeIndex, double tempC, double em, double bgTempC, double tr)
    {
      // Without calibration curves (the factory passes none for combo tool files) the energy
      // values are degrees Celsius, as EnergyToTempTable has them.
      if (_calibrationData == null || calRangeIndex < 0 || calRangeIndex >= _calibrationData.calRangesInfo.Count)
      {
        return (int)Math.Round(tempC);
      }
      bool isEmissivity1 = false;
      bool isTranmissivity1 = false;
      float graybodyEnergyAmb;
      Selmetra.Thermography.IRAccess.ProtocolBuffers.CALIBRATION_RANGE_INFO_VGPB calRange = _calibrationData.calRangesInfo[calRangeIndex];
      float measuredEnergy = GraybodyEnergyForTemperature(tempC, calRange);
      // isTranmissivity1 is set only when em is 1, so with any other em the general branch runs
      // even when tr is 1; there 1 − tr is 0 and 1/tr is 1, so it gives the same value the
      // emissivity-only formula would.
      if (isEmissivity1 = ((em == 1.0f)))
      {
        if (isTranmissivity1 = ((tr == 1.0f)))
        {
          if (measuredEnergy >= 0) measuredEnergy += 0.5f;
          return (int)Math.Round(Math.Max(0f, Math.Min(65535f, measuredEnergy)));
        }
      }

      graybodyEnergyAmb = GraybodyEnergyForTemperature(bgTempC, calRange);
      float pmeasured;
      if (isEmissivity1)
      {
        float trinv = (float)((1.0f / tr));
        float emmin = (float)((1.0f - tr));
        pmeasured = (float)((measuredEnergy + trinv * emmin * graybodyEnergyAmb) * tr);

      }
      else if (isTranmissivity1)
      {
        float eminv = (float)((1.0f / em));
        float emmin = (float)((1.0f - em));
        pmeasured = (float)((measuredEnergy + eminv * emmin * graybodyEnergyAmb) * em);
      }
      else
      {
        float trinv = (float)((1.0f / tr));
        float emmin = (float)((1.0f - tr));
        float eminv = (float)((1.0f / em));
        float trmin = (float)((1.0f - em));
        pmeasured = (float)((measuredEnergy + eminv * trinv * emmin * graybodyEnergyAmb + eminv * trmin * graybodyEnergyAmb) * em * tr);
      }

      if (pmeasured >= 0) pmeasured += 0.5f;

      return (Math.Max(0, Math.Min(65535, (int)Math.Round(pmeasured))));
    }
    /// <summary>
    /// Solves ComputePMeasured's general formula for the graybody energy, gb = P/(em·tr) − (1 −
    /// tr)·E(bg)/(em·tr) − (1 − em)·E(bg)/em, and returns it rounded, with no temperature lookup.
    /// Without a matching calibration range, Pmeasured comes back unchanged; under the identity
    /// table that value is already in degrees C.
    /// </summary>
    public double ComputeTempC(int calRangeIndex, int Pmeasured, double em, double bgTempC, double tr)
    {
      if (_calibrationData == null || calRangeIndex < 0 || calRangeIndex >= _calibrationData.calRangesInfo.Count)
      {
        return Pmeasured;
      }
      Selmetra.Thermography.IRAccess.ProtocolBuffers.CALIBRATION_RANGE_INFO_VGPB calRange = _calibrationData.calRangesInfo[calRangeIndex];

      bool isEmissivity1 = false;
      bool isTranmissivity1 = false;
      float graybodyEnergyAmb;
      float gb;
      // Because of &&, tr is tested only when em is 1; with any other em the general branch is
      // taken.
      if ((isEmissivity1 = (em == 1.0f)) && (isTranmissivity1 = (tr == 1.0f)))
      {
        gb = (Pmeasured);
      }
      else
      {
        //If we are here, at least one of em or tr are != 1.
        graybodyEnergyAmb = GraybodyEnergyForTemperature(bgTempC, calRange);
        if (isEmissivity1)
        {
          float trinv = (float)((1.0f / tr));
          float emmin = (float)((1.0f - tr));
          gb = (float)((Pmeasured) * trinv - trinv * emmin * (graybodyEnergyAmb));
        }
        else if (isTranmissivity1)
        {
          float invem = (float)((1.0f / em));
          float diffEm = (float)((1.0f - em));
          gb = (Pmeasured) * invem - invem * diffEm * (graybodyEnergyAmb);
        }
        else
        {
          float trinv = (float)((1.0f / tr));
          float emmin = (float)((1.0f - tr));
          float eminv = (float)((1.0f / em));
          float trmin = (float)((1.0f - em));
          gb = (float)(trinv * eminv * (Pmeasured) - trinv * eminv * emmin * (graybodyEnergyAmb) - eminv * trmin * (graybodyEnergyAmb));
        }
      }

      // Non-negative values get 0.5 added before Math.Round; for example 2.7 becomes 3.2 and
      // rounds to 3.
      return (float)((int)Math.Round((gb >= 0 ? gb + 0.5f : gb)));
    }
    /// <summary>
    /// Builds a key string from the range index and the three settings, formatted with the current
    /// culture. With '.' as the decimal separator, range 1, emissivity 0.95, background 22.5 C and
    /// transmission 1 give "1,0.95,0022.50,1.00"; a null ebtInfo gives just "1,".
    /// </summary>
    private string GetKeyForData(int calRangeIndex, EmissivityBGTempTransmission ebtInfo)
    {
      StringBuilder sb = new StringBuilder();
      sb.Append(calRangeIndex.ToString("0") + ",");
      if (ebtInfo != null)
      {
        sb.Append(ebtInfo.GetEmissivity().ToString("0.00") + ",");
        sb.Append(ebtInfo.GetBackgroundTemp(TemperatureUnit.Celsius).ToString("0000.00") + ",");
        sb.Append(ebtInfo.GetTransmissionCorrectionCoefficient().ToString("0.00"));
      }
      return sb.ToString();
    }
    #endregion
  }
}
