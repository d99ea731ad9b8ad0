/*
 * Holds the raw version 1 imager information block, plus read-only properties that turn its packed
 * integers and fixed character buffers into ProtocolBuffers types and strings. The fields only
 * hold raw values. Every property builds a new result from them on each read, so nothing is
 * cached, and changing a returned object does not write back into the struct. Dates, serial
 * numbers and the software version are decoded with masks and shifts, and the names go through
 * StringUtilities.FixedBufferToString.
 */
using Selmetra.Thermography.IRAccess.Utilities;
using Selmetra.Thermography.IRAccess.ProtocolBuffers;
using System;
using System.Runtime.InteropServices;

namespace Selmetra.Thermography.IRAccess.LegacyIS2
{
    /// <summary>
    /// Field order, types and Pack = 1 define the byte layout read from the camera, so reordering,
    /// retyping or adding a field shifts every later field.
    /// </summary>
    [Serializable, StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct THERMAL_IMAGER_INFO_DATA_V1
    {
        public UInt32 version;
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
        /// <summary>
        /// Calibration date packed into one 64-bit value: run in bits 24-31, month in 32-39, day in
        /// 40-47, four-digit year in 48-63.
        /// </summary>
        public Int64 encodedCalibrationDate64;
        /// <summary>
        /// Serial number packed as 16-bit sequence in bits 24-39, month in 40-47, four-digit year
        /// in 48-63.
        /// </summary>
        public Int64 encodedCameraSerialNumber64;
        /// <summary>
        /// IREngineSerialNumber decodes this with a 24-bit sequence in bits 16-39, eight bits wider
        /// than the camera serial's sequence; month and year use the same bits as the camera
        /// serial.
        /// </summary>
        public Int64 encodedIREngineSerialNumber64;
        /// <summary>
        /// Only encodedSoftwareVersion32 has a decoding property; the MSP, FPGA and DSP words and
        /// otherComponentsVersions stay raw integers.
        /// </summary>
        public Int32 encodedSoftwareVersion32;
        public Int32 encodedMSPSoftwareVersion32;
        public Int32 encodedFPGAVersion32;
        public Int32 encodedDSPSoftwareVersion32;

        /// <summary>
        /// ByValArray with SizeConst keeps the array inline in the struct; arrays assigned from
        /// managed code must have exactly this many elements or marshalling fails.
        /// </summary>
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 4)]
        public Int32[] otherComponentsVersions;

        /// <summary>
        /// This nested struct is marshalled inline, so its size sets the offset of
        /// companyName32Chars and of every buffer after it.
        /// </summary>
        public AUDIO_CAPABILITY_DATA_V1 audioCapabilityData;


        /// <summary>
        /// Fixed 32-element buffers of 16-bit characters, 64 bytes each, converted to strings by
        /// the properties below.
        /// </summary>
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 32)]
        public UInt16[] companyName32Chars;

        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 32)]
        public UInt16[] modelName32Chars;

        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 32)]
        public UInt16[] cameraSerialNumber32Chars;

        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 32)]
        public UInt16[] irEngineSerialNumber32Chars;

        public AUDIO_CAPABILITY_DATA_VGPB AudioCapability
        {
            get
            {
                // Casting to the ProtocolBuffers enum does not check the value, so a format code
                // with no matching member passes through as a bare number.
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
                // Each byte is masked before shifting. The year is shifted first and then masked
                // with 0xFFFF, so the arithmetic shift of a negative Int64 cannot carry sign bits
                // into it. Bits 0-23 are not read.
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
                // Example: bits 24-39 holding 0x0123 give sequence 291 whatever bits 0-23 contain,
                // since no member reads them.
                return new ProtocolBuffers.TI_SERIAL_NUMBER
                {
                    sequence = (int)((this.encodedCameraSerialNumber64 & 0x000000FFFF000000) >> 24),
                    month = (int)((this.encodedCameraSerialNumber64 & 0x0000FF0000000000) >> 40),
                    year4Digits = (int)((this.encodedCameraSerialNumber64 >> 48) & 0xFFFF)
                };
            }
        }
        /// <summary>
        /// Each string property converts its buffer on every call; the buffers are null in a
        /// default-constructed struct until they are assigned or filled by marshalling.
        /// </summary>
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
                // Example: bits 16-39 holding 0x000102 give sequence 258; this mask overlaps the
                // camera serial's bits 24-39 but starts eight bits lower.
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
                // >> binds tighter than &, so each byte is shifted down and then masked, which
                // also clears sign bits from a negative Int32. Example: 0x01020300 gives major 1,
                // mid 2, min 3, and the low byte is ignored.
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
