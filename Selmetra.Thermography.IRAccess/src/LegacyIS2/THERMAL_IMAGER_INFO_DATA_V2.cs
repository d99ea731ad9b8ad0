/*
 * Maps the version 2 imager information block, where the calibration date, serial numbers and
 * component versions arrive as nested structs, not packed integers. Its properties copy those
 * nested members one by one into ProtocolBuffers types, so no masks or shifts are involved. The
 * four name buffers go through StringUtilities.FixedBufferToString. Each property returns a newly
 * built object from the current field values.
 */
using Selmetra.Thermography.IRAccess.Utilities;
using Selmetra.Thermography.IRAccess.ProtocolBuffers;
using System;
using System.Runtime.InteropServices;

namespace Selmetra.Thermography.IRAccess.LegacyIS2
{
    /// <summary>
    /// Same leading fields as the V1 layout, but dates, serial numbers and versions are stored as
    /// structs instead of packed integers, so the byte layout differs from the V1 struct after
    /// numCenterPointPixels.
    /// </summary>
    [Serializable, StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct THERMAL_IMAGER_INFO_DATA_V2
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
        /// These nested structs are marshalled inline, so their own layout sets the offsets of
        /// every later field.
        /// </summary>
        public CALIBRATION_DATE cameraCalibrationDate;
        /// <summary>
        /// These unqualified type names resolve in the enclosing LegacyIS2 namespace before types
        /// brought in by using directives; the properties name ProtocolBuffers types explicitly for
        /// their results. Both serial fields share one struct type.
        /// </summary>
        public TI_SERIAL_NUMBER cameraSerialNumber;
        public TI_SERIAL_NUMBER irEngineSerialNumber;
        public VERSION_DATA softwareVersion;
        /// <summary>
        /// Only softwareVersion has a converting property; mspVersion, fpgaVersion, dspVersion and
        /// otherComponentsVersions are read directly as VERSION_DATA.
        /// </summary>
        public VERSION_DATA mspVersion;
        public VERSION_DATA fpgaVersion;
        public VERSION_DATA dspVersion;

        /// <summary>
        /// Four VERSION_DATA entries inline; the array must have exactly four elements when it is
        /// marshalled.
        /// </summary>
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 4)]
        public VERSION_DATA[] otherComponentsVersions;

        /// <summary>
        /// This is the same inline audio struct as in version 1, and AudioCapability converts it
        /// the same way.
        /// </summary>
        public AUDIO_CAPABILITY_DATA_V1 audioCapabilityData;


        /// <summary>
        /// Four 64-byte UInt16 buffers end the layout; nothing follows irEngineSerialNumber32Chars
        /// in this version.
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
                // The enum cast does no range check, so an unknown format code passes through as
                // its number.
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
                // Field-by-field copy into the protobuf type; no bit decoding is needed because
                // the fields are already separate.
                return new ProtocolBuffers.CALIBRATION_DATE 
                {
                    calibrationYear4Digits = this.cameraCalibrationDate.calibrationYear4Digits,
                    calibrationMonth = this.cameraCalibrationDate.calibrationMonth,
                    calibrationDay = this.cameraCalibrationDate.calibrationDay,
                    calibrationRun = this.cameraCalibrationDate.calibrationRun
                };
            }
        }
        public ProtocolBuffers.TI_SERIAL_NUMBER CameraSerialNumber
        {
            get
            {
                // The sequence is cast explicitly to int, while year and month are assigned as
                // they are; no day is carried.
                return new ProtocolBuffers.TI_SERIAL_NUMBER
                {
                    year4Digits = this.cameraSerialNumber.year4Digits,
                    month = this.cameraSerialNumber.month,
                    sequence = (int)this.cameraSerialNumber.sequence
                };
            }
        }
        /// <summary>
        /// Each call converts the buffer again; a default-constructed struct holds null buffers
        /// until marshalling or code fills them.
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
                // Built like CameraSerialNumber but from irEngineSerialNumber, so both serials
                // come out in the same shape, although version 1 decodes them with different bit
                // widths.
                return new ProtocolBuffers.TI_SERIAL_NUMBER
                {
                    year4Digits = this.irEngineSerialNumber.year4Digits,
                    month = this.irEngineSerialNumber.month,
                    sequence = (int)this.irEngineSerialNumber.sequence
                };
            }
        }
  
        public VERSION_DATA_VGPB SoftwareVersion
        {
            get
            {
                // Copies the three version parts unchanged, with no bit offsets to keep, unlike
                // the packed word of version 1, whose low byte is skipped.
                return new VERSION_DATA_VGPB
                {
                    versionMajor = this.softwareVersion.versionMajor,
                    versionMid = this.softwareVersion.versionMid,
                    versionMin = this.softwareVersion.versionMin
                };
            }
        }
    }
}
