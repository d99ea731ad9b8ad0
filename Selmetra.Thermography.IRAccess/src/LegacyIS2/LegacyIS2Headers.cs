using System;
using System.Runtime.InteropServices;

namespace Selmetra.Thermography.IRAccess.LegacyIS2
{
    /// <summary>
    /// Camera family of a legacy IS2 file, as stored in its header.
    /// </summary>
    public enum TI_FAMILY
    {
        INVALID = -1,
        ORION = 0,
        PM5 = 1,
        NEMESIS = 2,
        ROMULUS = 3,
        DAVINCI = 4,
        NEBULA = 5,
        IS2_ADPA = 6,
        FAMILY_RAPTOR = 7,
    }

    [Serializable]
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct VERSION_DATA
    {
        public int versionMajor;
        public int versionMid;
        public int versionMin;
    }

    [Serializable]
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct VERSION_DATA_V2
    {
    }

    [Serializable]
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct TI_SERIAL_NUMBER
    {
        public int year4Digits;
        public int month;
        public uint sequence;
    }

    [Serializable]
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct CALIBRATION_DATE
    {
        public int calibrationYear4Digits;
        public int calibrationMonth;
        public int calibrationDay;
        public int calibrationRun;
    }

    [Serializable]
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct AUDIO_CAPABILITY_DATA_V1
    {
        public int audioDataFormat;
        public uint dataIsInBigEndianFormat;
        public uint inCameraAudioFrequencyHz;
        public uint maxInCameraAudioDurationSecs;
    }

    [Serializable]
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct AUDIO_DATA_HEADER_V2
    {
        public uint versionStr;
        public uint version;
        public uint structSize;
        public AUDIO_CAPABILITY_DATA_V1 audioCapabilityData;
        public uint numAudioSamples;
    }

    [Serializable]
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct NEMESIS_P2T_CURVE_SEGMENT_V1
    {
    }

    [Serializable]
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct UINVERSE_CURVE_V1
    {
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 8)]
        public UINVERSE_CURVE_SEGMENT_V1[] UInverseCurveSegments;
    }

    [Serializable]
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct UINVERSE_CURVE_SEGMENT_V1
    {
        public float segmentMinTempC;
        public float segmentMaxTempC;
        public float coefficient0;
        public float coefficient1;
        public float coefficient2;
    }

    [Serializable]
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct NEMESIS_CALIBRATION_DATA_V1
    {
        public uint version;
        public uint structSize;
        public NEMESIS_CALIBRATION_RANGE_DATA_V1 calRangeData;
    }

    [Serializable]
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct THERMAL_IMAGER_OVERALL_CAL_INFO_DATA_V2
    {
        public CALIBRATION_DATE cameraCalibrationDate;
        public int cameraCalibrationMethod;
        public float highestCalTempC;
        public float lowestCalTempC;
        public float minDisplayableTempC;
        public float maxDisplayableTempC;
        public float minAutoPaletteSpanTempC;
        public float minManualPaletteSpanTempC;
    }

    [Serializable]
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct THERMAL_IMAGER_OVERALL_CAL_INFO_DATA_V3
    {
        public uint version;
        public uint structSize;
        public CALIBRATION_DATE cameraCalibrationDate;
        public int cameraCalibrationMethod;
        public float highestCalTempC;
        public float lowestCalTempC;
        public float minDisplayableTempC;
        public float maxDisplayableTempC;
        public float minAutoPaletteSpanTempC;
        public float minManualPaletteSpanTempC;
        public float minModelTempC;
        public float maxModelTempC;
    }

    [Serializable]
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct ROMULUS_CALIBRATION_RANGE_DATA_V2
    {
        public float calRangeMinTempC;
        public float calRangeMaxTempC;
    }

    [Serializable]
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct ROMULUS_CALIBRATION_RANGE_DATA_V3
    {
        public float calRangeMinTempC;
        public float calRangeMaxTempC;
    }

    [Serializable]
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct TempTab
    {
    }

    [Serializable]
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct FilterTab
    {
    }
}
