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
    }

    [Serializable]
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct CALIBRATION_DATE
    {
    }

    [Serializable]
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct AUDIO_CAPABILITY_DATA_V1
    {
    }

    [Serializable]
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct AUDIO_DATA_HEADER_V2
    {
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
    }

    [Serializable]
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct NEMESIS_CALIBRATION_DATA_V1
    {
    }

    [Serializable]
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct THERMAL_IMAGER_OVERALL_CAL_INFO_DATA_V2
    {
    }

    [Serializable]
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct THERMAL_IMAGER_OVERALL_CAL_INFO_DATA_V3
    {
    }

    [Serializable]
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct ROMULUS_CALIBRATION_RANGE_DATA_V2
    {
    }

    [Serializable]
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct ROMULUS_CALIBRATION_RANGE_DATA_V3
    {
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
