using System;
using System.Runtime.InteropServices;

// The C headers of the native IS2 reader, which the port reads and writes through pointers into the
// segment buffers. Byte-packed, fields in stored order; where 011's LegacyIS2 describes the same
// record, the layout is the same (named as 018's callers name the fields).
namespace Selmetra.Thermography.IS2
{
    // Nemesis palette: the raw offsets NemesisPaletteDataRoot reads (size 8, spans 12/16,
    // scheme 20, scale mode 24, saturation choice 28, range 32/36, custom colours 40/44,
    // contrast 48, flags 56, alarm temperatures 60/64).
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct IR_PALETTE_DATA_V1
    {
        public uint version;
        public uint structSize;
        public uint paletteSize;
        public float minPalSpanManualScale;
        public float minPalSpanAutoScale;
        public int paletteScheme;
        public int scaleMode;
        public int saturationColorChoice;
        public float rangeMin;
        public float rangeMax;
        public uint customLowSaturationColor;
        public uint customHighSaturationColor;
        public uint ultraContrastMode;
        public uint isothermModeColor;
        public uint flags;
        public float alarmRangeMin;
        public float alarmRangeMax;
    }

    // Romulus palette: 96 bytes (RomulusPaletteDataRoot.GetDataPtr_V2).
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public unsafe struct IR_PALETTE_DATA_V2
    {
        public uint uVersion;
        public uint uSizeInBytes;
        public float fMinPalSpanManualScale;
        public float fMinPalSpanAutoScale;
        public int iPaletteScheme;
        public int uScaleMode;
        public int nSatnColorChoice;
        public float fRangeMin;
        public float fRangeMax;
        public uint uUltraContrastMode;
        public int nIsothermModeColorRGB32;
        public uint uAlarmStateFlags;
        public float fAlarmRangeMin;
        public float fAlarmRangeMax;
        public fixed byte reserved[40];
    }

    // Romulus palette, V2 followed by the log/linear display ramp parameters: 116 bytes.
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct IR_PALETTE_DATA_V3
    {
        public IR_PALETTE_DATA_V2 v2;
        public ushort uLogLinMixTempMaxMin;
        public ushort uLogLinMix;
        public short lParamA;
        public short lParamB;
        public short lSpare1;
        public short lSpare2;
        public int iIRDisplayRampThresh;
        public int iIRDisplayRampShift;
    }

    // Pritara palette: 96 bytes (PritaraPaletteDataRoot.GetDataPtr_V4).
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public unsafe struct IR_PALETTE_DATA_V4
    {
        public uint version;
        public uint structSize;
        public uint paletteSize;
        public float paletteMinSpanC_ManualScale;
        public float paletteMinSpanC_AutoScale;
        public int scheme;
        public int scaleMode;
        public int saturationColor;
        public float paletteFixedMinTempC;
        public float paletteFixedMaxTempC;
        public int ultracontrastMode;
        public int isothermColorChoice;
        public int tempAlarmData;
        public float tempAlarmMinTempC;
        public float tempAlarmMaxTempC;
        public fixed byte reserved[36];
    }

    // 011 LegacyIS2.THERMAL_IMAGE_INFO_DATA_V1_0; NemesisImageInfo_V1 writes the timestamp at 16,
    // the centre pixel index at 64 and the centre pixel count at 68; 356 bytes.
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public unsafe struct THERMAL_IMAGE_INFO_DATA_V1_0
    {
        public uint version;
        public uint structSize;
        public uint vldataWidth;
        public uint vldataHeight;
        public long timestamp00;
        public int flags00;
        public float emissivity;
        public float transmissionCoeff;
        public float bgTempC;
        public int pixelIndex04;            // cold point
        public float coldPointBgTempC;
        public float coldPointEmissivity;
        public int pixelIndex03;            // hot point
        public float hotPointBgTempC;
        public float hotPointEmissivity;
        public int pixelIndex02;            // centre point
        public uint numCenterpointPixels;
        public float centerPointBgTempC;
        public float centerPointEmissivity;
        public float centerboxAverageTemp;
        public float centerBoxEmissivity;
        public int zoomFactor;
        public int irLensTypeIndicator;
        public int addOnIRLensType;
        public fixed ushort primaryIRLensDescription32Chars[32];
        public fixed ushort primaryIRLensSerial32Chars[32];
        public fixed ushort addOnIRLensDescription32Chars[32];
        public fixed ushort addOnIRLensSerial32Chars[32];
    }

    // V1_0 followed by the centre box geometry: 376 bytes.
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct THERMAL_IMAGE_INFO_DATA_V1_1
    {
        public THERMAL_IMAGE_INFO_DATA_V1_0 v1_0;
        public int centerboxFlags;
        public int centerboxTopLeft;
        public int centerboxBottomRight;
        public ushort minimumCenterboxWidth;
        public ushort minimumCenterboxHeight;
        public ushort maximumCenterboxWidth;
        public ushort maximumCenterboxHeight;
    }

    // Romulus image info.
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct THERMAL_IMAGE_INFO_DATA_V2
    {
        public uint version;
        public uint structSize;
        public long captureWindowsTimestamp;
        public uint flags;
        public int zoomFactor;
        public uint visualImageWidth;
        public uint visualImageHeight;
        public int firstCenterPoint;
        public int cbUpLeft;
        public int cbRightDown;
        public uint userDefinedMarkerCount;
    }

    // 011 LegacyIS2.USER_DEFINED_MARKER_V1.
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public unsafe struct USER_DEFINED_MARKER_V1
    {
        public fixed ushort markerName[32];
        public uint enabledFlag;
        public uint type;
        public int pixelIndexUL;
        public int pixelIndexLR;
        public float emissivity;
        public float backgroundTemp;
        public float transmission;
    }

    // Pritara image info.
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct THERMAL_IMAGE_INFO_DATA_V3
    {
        public uint version;
        public uint structSize;
    }

    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct THERMAL_IMAGE_INFO_DATA_V4
    {
        public THERMAL_IMAGE_INFO_DATA_V3 v3;
    }

    // 011 LegacyIS2.THERMAL_IMAGER_INFO_DATA_V1 (up to the audio capability data).
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public unsafe struct THERMAL_IMAGER_INFO_DATA_V1
    {
        public uint version;
        public uint structSize;
        public int iDeviceFamily;
        public uint iModelID;
        public uint cameraCapabilityFlags;
        public uint nIRSensorWidth;
        public uint nIRSensorHeight;
        public uint nVLSensorWidth;
        public uint nVLSensorHeight;
        public int iFirstCenterPointPixelIndex;
        public uint nCenterPointPixelsCount;
        public long EncodedCalibrationDate;
        public long EncodedSerialNumber;
        public long encodedIREngineSerialNumber64;
        public int encodedSoftwareVersion32;
        public int encodedMSPSoftwareVersion32;
        public int encodedFPGAVersion32;
        public int OCAModelVersion;
        public fixed int otherComponentsVersions[4];
        public uint audioDataFormat;
        public uint nMaxInCameraAudioAnnotationDurationSecs;
        public fixed ushort companyName32Chars[32];
        public fixed ushort modelName32Chars[32];
        public fixed ushort cameraSerialNumber32Chars[32];
        public fixed ushort irEngineSerialNumber32Chars[32];
    }

    // 011 LegacyIS2.THERMAL_IMAGER_INFO_DATA_V1_1: V1 and the model's IR resolution.
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct THERMAL_IMAGER_INFO_DATA_V1_1
    {
        public THERMAL_IMAGER_INFO_DATA_V1 v1;
        public uint nModelIRSensorWidth;
        public uint nModelIRSensorHeight;
    }

    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct THERMAL_IMAGER_INFO_DATA_V2
    {
        public uint version;
        public uint structSize;
        public int cameraFamily;
        public uint cameraModelNumber;
        public uint cameraCapabilityFlags;
        public uint irSensorWidth;
        public uint irSensorHeight;
        public uint vlSensorWidth;
        public uint vlSensorHeight;
        public int centerPointPixelIndex;
        public uint numCenterPointPixels;
    }

    // 011 LegacyIS2.THERMAL_IMAGER_INFO_DATA_V3 (the leading fields).
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct THERMAL_IMAGER_INFO_DATA_V3
    {
        public uint version;
        public uint structSize;
        public uint thermalImagerFamilyType;
        public uint thermalImagerModelID;
        public uint cameraCapabilityFlags;
        public uint irImagerWidth;
        public uint irImagerHeight;
        public uint vlImagerWidth;
        public uint vlImagerHeight;
        public int centerPointIndex;
        public int nCenterPointPixels;
        public long calibrationDate;
        public long serialNumber;
        public long irEngineSerialNumber;
        public uint dspSWVersion;
    }

    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct FEATURES_UPGRADES_DATA_V1
    {
        public uint version;
        public uint structSize;
        public float transmissionCorrectionCoeff;
        public int isothermModeFlag;
        public int isotherm4StatesModeFlag;
        public int isothermColor;
    }

    // Romulus movie header (T_VIDEO segment): 48 bytes before the first frame.
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct T_VIDEO_V1
    {
        public uint version;
        public uint headerSize;
        public uint compType;
        public uint numFrames;
        public uint width;
        public uint height;
        public int rangeIndex;
        public float bestRawDiv;
        public float emissivity;
        public float transmissionCoeff;
        public float bkgndTemp;
        public uint reserved;
    }

    // One frame of a T_VIDEO segment; 60 bytes before the pixel data.
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public unsafe struct T_VIDEO_FRAME_V2
    {
        public int nextFrameOffset;
        public int fileFrameIndex;
        public int frameType;
        public uint frameTimeDeltaMS;
        public float detectorTemperature;
        public float capturedCompass;
        public float heading;
        public float cameraPitch;
        public fixed byte reserved[28];
    }

    // The in-memory frame table TDataSegment_Movie builds from the frames.
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct FrameLookupEntry
    {
        public long filePositionOffset;
        public int fileFrameIndex;
        public int frameType;
        public int frameTimeDeltaMS;
    }

    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct T_VIDEO_INDEX_V1
    {
        public uint headerVersion;
        public uint headerSize;
        public uint numIRFrames;
    }

    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct T_VIDEO_INDEX_ENTRY_V1
    {
        public uint frameType;
        public uint fileOffset;
        public uint time;
    }

    // 011 LegacyIS2.VL_DATA_HEADER_V1 (Nemesis visible-light header).
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct VL_DATA_HEADER_V1
    {
        public uint version;
        public uint structSize;
        public int m_invertHalfWordsInDataProduction;
        public int m_width;
        public int m_height;
        public int m_ccdFormat;
        public int m_ccdXParallaxOffset;
        public int m_ccdYParallaxOffset;
        public int m_pipModeCCDUsedROIWidth;
        public int m_pipModeCCDUsedROIHeight;
        public int m_pipModeUsedFOVWidth;
        public int m_pipModeUsedFOVHeight;
        public int m_fsModeUsedFOVWidth;
        public int m_fsModeUsedFOVHeight;
    }

    // 011 LegacyIS2.VL_DATA_HEADER_V2.
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct VL_DATA_HEADER_V2
    {
        public uint version;
        public uint structSize;
        public uint dataIsInBigEndianFormat;
        public uint vlDataWidth;
        public uint vlDataHeight;
        public int vlDataFormat;
        public int xParallaxOffset;
        public int yParallaxOffset;
        public int pipModeAreaWidth;
        public int pipModeAreaHeight;
        public int pipModeFOVWindowWidth;
        public int pipModeFOVWindowHeight;
        public int fsModeFOVWindowWidth;
        public int fsModeFOVWindowHeight;
    }

    // 011 LegacyIS2.VL_DATA_HEADER_V3.
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct VL_DATA_HEADER_V3
    {
        public uint version;
        public uint structSize;
        public uint dataIsInBigEndianFormat;
        public uint vlDataWidth;
        public uint vlDataHeight;
        public int vlDataFormat;
        public uint vlOrientation;
        public int xParallaxOffset;
        public int yParallaxOffset;
        public int pipModeAreaWindowWidth;
        public int pipModeAreaWindowHeight;
        public int pipModeFOVWindowWidth;
        public int pipModeFOVWindowHeight;
        public int fsModeFOVWindowWidth;
        public int fsModeFOVWindowHeight;
    }

    // Pritara visible-light header.
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct VL_DATA_HEADER_V4
    {
        public uint version;
        public uint structSize;
        public uint thermalOffset;
        public int payloadWidth;
        public int payloadHeight;
        public int payloadFormat;
        public int xParallaxOffset;
        public int yParallaxOffset;
        public int pipImageWidth;
        public int pipImageHeight;
        public int pipFOVWidth;
        public int pipFOVHeight;
        public int fsFOVWidth;
        public int fsFOVHeight;
        public int reserved;
    }

    // 011 LegacyIS2.VL_DATA_HEADER_V5.
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct VL_DATA_HEADER_V5
    {
        public uint version;
        public uint structSize;
        public uint dataIsInBigEndianFormat;
        public uint vlDataWidth;
        public uint vlDataHeight;
        public int vlDataFormat;
        public uint vlOrientation;
        public int xParallaxOffset;
        public int yParallaxOffset;
        public int pipModeAreaWindowWidth;
        public int pipModeAreaWindowHeight;
        public int pipModeFOVWindowWidth;
        public int pipModeFOVWindowHeight;
        public int fsModeFOVWindowWidth;
        public int fsModeFOVWindowHeight;
        public int fovImageWidth;
        public int fovImageHeight;
    }

    // Movie visible-light headers; VideoVLData_V1 finds the payload at 36 (V1, 9 fields) or 60
    // (V2, 15 fields).
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct VL_VIDEO_V1
    {
        public uint version;
        public int headerSize;
        public int videoFormat;
        public uint numFrames;
        public uint hasAudio;
        public int dataWidth;
        public int dataHeight;
        public int orientation;
        public int reserved;
    }

    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct VL_VIDEO_V2
    {
        public uint version;
        public int headerSize;
        public int mapFlags;
        public int videoFormat;
        public int numFrames;
        public int hasAudio;
        public int dataWidth;
        public int dataHeight;
        public int orientation;
        public int pipModeFOVWidth;
        public int pipModeFOVHeight;
        public int fsModeFOVWidth;
        public int fsModeFOVHeight;
        public int pipModeCalibAreaWidth;
        public int pipModeCalibAreaHeight;
    }

    // 011 LegacyIS2 WIRELESS_FWCS_HEADER_V1: 36 bytes, then 192-byte device records, then 32-byte
    // data records (the strides RomulusFWCS uses).
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public unsafe struct WIRELESS_FWCS_HEADER_V1
    {
        public uint version;
        public uint structSize;
        public fixed byte fwcsVersion[20];
        public int deviceCount;
        public int dataRecordCount;
    }

    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public unsafe struct WIRELESS_FWCS_DEVICE_INFO
    {
        public int deviceNumber;
        public fixed byte deviceInfo[92];
        public fixed byte deviceUserString[92];
        public int requestedDisplaySaveModeAtStartup;
    }

    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public unsafe struct WIRELESS_FWCS_DEVICE_DATA_RECORD
    {
        public int deviceNumber;
        public uint offset_ms;
        public int frameIndex;
        public fixed byte measurement[20];
    }

    // One 8-byte entry of the Romulus temperature table (50 from offset 64 of the calibration data).
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct TempTab_t
    {
        public float temp;
        public int value;
    }

    // One 8-byte entry of the Romulus filter table (10 from offset 464).
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct FilterTab_t
    {
        public float temp;
        public int value;
    }

    // Romulus calibration data, 544 bytes: header to 64, TempTab 64..464, FilterTab 464..544.
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public unsafe struct ROMULUS_CALIBRATION_DATA_V2
    {
        public uint version;
        public uint structSize;
        public int m_computationID;
        public int m_selectedCalRange;
        public float m_lowestCalTemp;
        public float m_highestCalTemp;
        public float m_minDisplayableTemp;
        public float m_maxDisplayableTemp;
        public float m_minValidRangeTemp;
        public float m_maxValidRangeTemp;
        public float m_resolution;
        public float m_offset;
        public uint m_thcisize;
        public fixed byte reserved[12];
        public fixed byte tempTab[400];
        public fixed byte filterTab[80];
    }

    // V2 and the valid sensor value range: 568 bytes.
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public unsafe struct ROMULUS_CALIBRATION_DATA_V3
    {
        public uint version;
        public uint structSize;
        public int m_computationID;
        public int m_selectedCalRange;
        public float m_lowestCalTemp;
        public float m_highestCalTemp;
        public float m_minDisplayableTemp;
        public float m_maxDisplayableTemp;
        public float m_minValidRangeTemp;
        public float m_maxValidRangeTemp;
        public float m_resolution;
        public float m_offset;
        public uint m_thcisize;
        public fixed byte reserved[12];
        public fixed byte tempTab[400];
        public fixed byte filterTab[80];
        public int m_minValidSensorValue;
        public int m_maxValidSensorValue;
        public fixed byte reserved2[16];
    }

    // 011 LegacyIS2.THUMBNAIL_DATA_HEADER_V1 (Nemesis): 52 bytes; NemesisThumbnailDataRoot reads
    // the format at 16, the width at 20 and the height at 24.
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct THUMBNAIL_DATA_HEADER_V1
    {
        public uint version;
        public uint structSize;
        public uint dataIsInBigEndianFormat;
        public int thumbnailGenerator;
        public int thumbnailDataFormat;
        public uint thumbnailWidth;
        public uint thumbnailHeight;
        public int cameraFamily;
        public int cameraCalibrationMethod;
        public uint irDataWidth;
        public uint irDataHeight;
        public uint vlDataWidth;
        public uint vlDataHeight;
    }

    // Romulus thumbnail headers.
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct THUMBNAIL_DATA_HEADER_V2
    {
        public const uint hdrVersion = 2;
        public uint dwVersion;
        public uint dwHeaderSize;
        public int dwFormat;
        public uint dwWidth;
        public uint dwHeight;
    }

    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct THUMBNAIL_DATA_HEADER_V3
    {
        public const uint hdrVersion = 3;
        public const int sizeof_me = 52;
        public uint dwVersion;
        public uint dwHeaderSize;
        public int dwFormat;
        public uint dwWidth;
        public uint dwHeight;
        public uint dwImageDataOffset;
        public uint dwImageDataFmt;
        public uint dwImageType;
        public uint dwOrientation;
        public uint dwRotation;
        public uint dwAspect;
        public uint dwAuthAlgo;
        public uint dwByteSwapping;
    }

    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct CALIBRATED_ELEMENT_INFO_V1
    {
        public uint version;
        public uint structSize;
    }

    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct CALIBRATED_ELEMENT_INFO_V2
    {
        public uint version;
        public uint structSize;
    }

    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct UINVERSE_CURVE_SEGMENT_V1
    {
        public uint version;
    }

    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct UINVERSE_CURVE_V1
    {
        public uint version;
    }

    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct NEMESIS_P2T_4TH_ORDER_POLYNOMIAL_CURVE_DESCRIPTOR_V1
    {
        public uint version;
    }
}
