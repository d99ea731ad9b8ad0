/*
 * A packed, sequential calibration record that can be marshaled byte-for-byte: version and size,
 * overall calibration info, one calibration range, a fixed 50-entry temperature table and a fixed
 * 10-entry filter table. Two read-only properties build V3 shapes from these V2 fields. Each get
 * makes a new value, and nothing is written back into this struct.
 */
using System;
using System.Runtime.InteropServices;

namespace Selmetra.Thermography.IRAccess.LegacyIS2
{
  [Serializable]
  [StructLayout(LayoutKind.Sequential, Pack = 1)]
  public struct ROMULUS_CALIBRATION_DATA_V2
  {
    public uint version;
    public uint structSize;
    public THERMAL_IMAGER_OVERALL_CAL_INFO_DATA_V2 overallCalData;
    public ROMULUS_CALIBRATION_RANGE_DATA_V2 calRangeData;
    /// <summary>
    /// When marshaled to native memory, the array must hold exactly SizeConst entries: 50 here and
    /// 10 for FilterTab below.
    /// </summary>
    [MarshalAs(UnmanagedType.ByValArray, SizeConst = 50)]
    public TempTab[] TempTab;
    [MarshalAs(UnmanagedType.ByValArray, SizeConst = 10)]
    public FilterTab[] FilterTab;

    public THERMAL_IMAGER_OVERALL_CAL_INFO_DATA_V3 OverallCalData_V3
    {
      get
      {
        THERMAL_IMAGER_OVERALL_CAL_INFO_DATA_V3 data = default(THERMAL_IMAGER_OVERALL_CAL_INFO_DATA_V3);
        data.version = 3U;
        // structSize is the marshaled size of the V3 layout, not of this V2 record.
        data.structSize = (uint) Marshal.SizeOf((object) data);
        data.cameraCalibrationDate = this.overallCalData.cameraCalibrationDate;
        data.cameraCalibrationMethod = this.overallCalData.cameraCalibrationMethod;
        data.highestCalTempC = this.overallCalData.highestCalTempC;
        data.lowestCalTempC = this.overallCalData.lowestCalTempC;
        data.minDisplayableTempC = this.overallCalData.minDisplayableTempC;
        data.maxDisplayableTempC = this.overallCalData.maxDisplayableTempC;
        data.minAutoPaletteSpanTempC = this.overallCalData.minAutoPaletteSpanTempC;
        data.minManualPaletteSpanTempC = this.overallCalData.minManualPaletteSpanTempC;
        // The model limits are filled from the displayable limits, so in the result the model pair
        // always equals the displayable pair.
        data.minModelTempC = this.overallCalData.minDisplayableTempC;
        data.maxModelTempC = this.overallCalData.maxDisplayableTempC;
        return data;
      }
    }

    public ROMULUS_CALIBRATION_RANGE_DATA_V3[] Range_V3
    {
      get
      {
        // Every one of the three entries gets the same min/max from the single V2 range. Other V3
        // range fields keep their default values.
        ROMULUS_CALIBRATION_RANGE_DATA_V3[] dataV3Array = new ROMULUS_CALIBRATION_RANGE_DATA_V3[3];
        for (int index = 0; index < dataV3Array.Length; ++index)
        {
          dataV3Array[index].calRangeMinTempC = this.calRangeData.calRangeMinTempC;
          dataV3Array[index].calRangeMaxTempC = this.calRangeData.calRangeMaxTempC;
        }
        return dataV3Array;
      }
    }
  }
}
