/*
 * Holds the 1.1 revision of the imager information block, laid out like the version 1 struct with
 * two resolution words appended. Its properties decode the packed calibration date, serial numbers
 * and software version at the same bit positions as version 1. They convert the four 32-character
 * buffers with StringUtilities.FixedBufferToString. All results are rebuilt from the raw fields on
 * each read.
 */
using Selmetra.Thermography.IRAccess.Utilities;
using Selmetra.Thermography.IRAccess.ProtocolBuffers;
using System;
using System.Runtime.InteropServices;

namespace Selmetra.Thermography.IRAccess.LegacyIS2
{
    /// <summary>
    /// Same layout as the V1 struct with two extra UInt32 fields at the end; the shared fields must
    /// keep the same order so both read the same leading bytes.
    /// </summary>
    [Serializable, StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct THERMAL_IMAGER_INFO_DATA_V1_1
    {
        public UInt32 version;
        /// <summary>
        /// The first eleven fields, up to numCenterPointPixels, match both the version 1 and
        /// version 2 structs; the versions differ only after that point.
        /// </summary>
        public UInt32 structSize;
        public Int32 cameraFamily;
        public UInt32 cameraModelNumber;
        public UInt32 cameraCapabilityFlags;
        public UInt32 irSensorWidth;
        public UInt32 irSensorHeight;
        public UInt32 vlSensorWidth;
        public UInt32 vlSensorHeight;
        public Int32 centerPointPixelIndex;
        public UInt32 numCenterPointPixels;
        public Int64 encodedCalibrationDate64;
        public Int64 encodedCameraSerialNumber64;
        public Int64 encodedIREngineSerialNumber64;
        public Int32 encodedSoftwareVersion32;
        public Int32 encodedMSPSoftwareVersion32;
        public Int32 encodedFPGAVersion32;
        public Int32 encodedDSPSoftwareVersion32;

        /// <summary>
        /// Takes 16 bytes inline, between the DSP version word and the audio capability struct.
        /// </summary>
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 4)]
        public Int32[] otherComponentsVersions;

        public AUDIO_CAPABILITY_DATA_V1 audioCapabilityData;


        /// <summary>
        /// Each buffer is 64 bytes, so the four names take 256 bytes and modelIRResolutionWidth
        /// follows directly after irEngineSerialNumber32Chars.
        /// </summary>
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 32)]
        public UInt16[] companyName32Chars;

        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 32)]
        public UInt16[] modelName32Chars;

        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 32)]
        public UInt16[] cameraSerialNumber32Chars;

        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 32)]
        public UInt16[] irEngineSerialNumber32Chars;

        /// <summary>
        /// Appended after the name buffers, so the struct is 8 bytes larger than the V1 layout.
        /// </summary>
        public UInt32 modelIRResolutionWidth;
        /// <summary>
        /// No property reads the two resolution fields; callers use them as raw UInt32 values.
        /// </summary>
        public UInt32 modelIRResolutionHeight;

        public AUDIO_CAPABILITY_DATA_VGPB AudioCapability
        {
            get
            {
                // The format is cast to the ProtocolBuffers enum without a range check, and the
                // duration is cast to int.
                return new AUDIO_CAPABILITY_DATA_VGPB
                {
                    audioDataFormat = (ProtocolBuffers.AUDIO_DATA_FORMAT)this.audioCapabilityData.audioDataFormat,
                    maxInCameraAudioDurationSecs = (int)this.audioCapabilityData.maxInCameraAudioDurationSecs,
                };
            }
        }

        public ProtocolBuffers.CALIBRATION_DATE CalibrationDate
        {
            get
            {
                // Worked example: bits 24-31 = 0x05, 32-39 = 0x06 and 40-47 = 0x09 give run 5,
                // month 6, day 9; the year is shifted down 48 bits before masking.
                return new ProtocolBuffers.CALIBRATION_DATE
                {
                    calibrationRun = (int)((this.encodedCalibrationDate64 & 0x00000000FF000000) >> 24),
                    calibrationMonth = (int)((this.encodedCalibrationDate64 & 0x000000FF00000000) >> 32),
                    calibrationDay = (int)((this.encodedCalibrationDate64 & 0x0000FF0000000000) >> 40),
                    calibrationYear4Digits = (int)((this.encodedCalibrationDate64 >> 48) & 0xFFFF)
                };
            }
        }
        public ProtocolBuffers.TI_SERIAL_NUMBER CameraSerialNumber
        {
            get
            {
                // Bits 0-23 are skipped; the 16-bit sequence comes from bits 24-39 and the month
                // from bits 40-47, so this serial format stores no day.
                return new ProtocolBuffers.TI_SERIAL_NUMBER
                {
                    sequence = (int)((this.encodedCameraSerialNumber64 & 0x000000FFFF000000) >> 24),
                    month = (int)((this.encodedCameraSerialNumber64 & 0x0000FF0000000000) >> 40),
                    year4Digits = (int)((this.encodedCameraSerialNumber64 >> 48) & 0xFFFF)
                };
            }
        }
        public string CameraSerialNumber32Chars
        {
            get
            {
                return ((StringUtilities.FixedBufferToString(this.cameraSerialNumber32Chars)));
            }
        }

        public string CompanyName32Chars
        {
            get
            {
                return ((StringUtilities.FixedBufferToString(this.companyName32Chars)));
            }
        }

        public string ModelName32Chars
        {
            get
            {
                return ((StringUtilities.FixedBufferToString(this.modelName32Chars)));
            }
        }

        public string IREngineSerialNumber32Chars
        {
            get
            {
                return ((StringUtilities.FixedBufferToString(this.irEngineSerialNumber32Chars)));
            }
        }

        public ProtocolBuffers.TI_SERIAL_NUMBER IREngineSerialNumber
        {
            get
            {
                // The sequence mask covers bits 16-39, 24 bits, so values up to 16777215 fit,
                // while the camera serial's sequence tops out at 65535.
                return new ProtocolBuffers.TI_SERIAL_NUMBER
                {
                    sequence = (int)((this.encodedIREngineSerialNumber64 & 0x000000FFFFFF0000) >> 16),
                    month = (int)((this.encodedIREngineSerialNumber64 & 0x0000FF0000000000) >> 40),
                    year4Digits = (int)((this.encodedIREngineSerialNumber64 >> 48) & 0xFFFF)
                };
            }
        }
    
        public VERSION_DATA_VGPB SoftwareVersion
        {
            get
            {
                // The lowest byte of encodedSoftwareVersion32 is discarded; for example,
                // 0x0A0B0C00 gives major 10, mid 11, min 12.
                return new VERSION_DATA_VGPB
                {
                    versionMin = this.encodedSoftwareVersion32 >> 8 & 0x000000FF,
                    versionMid = this.encodedSoftwareVersion32 >> 16 & 0x000000FF,
                    versionMajor = this.encodedSoftwareVersion32 >> 24 & 0x000000FF
                };
            }
        }
    }
}
