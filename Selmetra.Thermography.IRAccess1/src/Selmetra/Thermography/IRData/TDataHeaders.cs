using System.Runtime.InteropServices;

// Temperature data headers of the native IS2 reader (byte-packed, fields in stored order).
namespace Selmetra.Thermography.IRData
{
    // Romulus temperature data (011 LegacyIS2 T_DATA_HEADER_V2): the offsets TDataSegment reads (width 12, height 16, format 20,
    // scale factor 28, detector temperature 32, emissivity 36, transmission 40, background 44,
    // compass 48..56); the pixels follow at 60.
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct T_DATA_HEADER_V2
    {
        public uint version;
        public uint headerSize;
        public uint fileOffset;
        public uint width;
        public uint height;
        public uint bytesPerPixel;
        public int rangeIndex;
        public uint temperatureDivisor;
        public float detectorTemperature;
        public float capturedEmissivity;
        public float capturedTransmissionFactor;
        public float capturedBackgroundTempC;
        public float capturedCompass;
        public float heading;
        public float cameraPitch;
    }

    // Pritara temperature data; the pixels follow at 60.
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct T_DATA_HEADER_V3
    {
        public int version;
        public int headerSize;
        public int irDataFormat;
        public int irDataWidth;
        public int irDataHeight;
        public float irDataEmissivity;
        public float irDataBackgroundTemp;
        public float irDataTransmission;
        public int irDataCompassValid;
        public float irDataCompassHeading;
        public float irDataCompassPitch;
        public int reserved0;
        public int reserved1;
        public int reserved2;
        public int reserved3;
    }

    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct T_DATA_HEADER_V4
    {
        public int version;
        public int headerSize;
    }

    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct T_DATA_HEADER_V5
    {
        public int version;
        public int headerSize;
    }
}
