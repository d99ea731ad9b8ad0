/*
 * Parses a camera information segment into one of two legacy record layouts chosen by byte length,
 * keeps the raw bytes for writing back, and maps the parsed record onto a protocol-buffer camera
 * info object when NextGenRepresentation is read. Load has to run before the other members: Save
 * writes the cached bytes and the mapping reads the parsed record. The record itself is never
 * reserialized, so Save returns exactly the bytes that were loaded.
 */
using System;
using System.IO;

using Selmetra.Thermography.IRAccess.Utilities;
using Selmetra.Thermography.IRAccess.ProtocolBuffers;

namespace Selmetra.Thermography.IRAccess.LegacyIS2
{
	/// <summary>
	/// Camera Information Data Segment implementation for Gladiator
	/// </summary>
	public class CameraInfoDataSegment_Nemesis : DataSegment
    {
        /// <summary>
        /// Holds the layout Load parsed, either THERMAL_IMAGER_INFO_DATA_V1 or
        /// THERMAL_IMAGER_INFO_DATA_V1_1. It stays null when the segment length matches neither
        /// size.
        /// </summary>
        Object _record;

        /// <summary>
        /// Constructor
        /// </summary>
        public CameraInfoDataSegment_Nemesis()
            : base(SegmentTypes.ST_CAMERAINFO_GLADIATOR)
        {
		}

        /// <summary>
        /// Destructor
        /// </summary>
        ~CameraInfoDataSegment_Nemesis()
		{
		}

        /// <summary>
        /// True if the data segment has been initialized; otherwise, false.
        /// </summary>
        public override bool Initialized
        {
            // Depends only on the cached bytes, so a segment of unrecognized length still reports
            // as initialized even though no record was parsed.
            get { return (_cachedData != null); }
        }

        /// <summary>
        /// Deserializes raw data into a camera information data segment object.  
        /// </summary>
        /// <param name="segmentData"></param>
        /// <param name="cameraFamily"></param>
        /// <param name="littleEndianOverride"></param>
        /// <param name="err"></param>
        /// <returns></returns>
        public override int Load(byte[] segmentData, TI_FAMILY cameraFamily, bool littleEndianOverride, ref ErrorCodes err)
        {
			// The layout is picked purely by size: 372 bytes gives V1 and 380 bytes gives V1_1.
			// Any other length skips parsing, still caches the data and returns its length as
			// success.
			if (segmentData.Length == 372)
			{
				Object record = RawDeserialize(segmentData, 0, typeof(THERMAL_IMAGER_INFO_DATA_V1));
				if(record == null)
				{
					// Returning here happens before _cachedData is assigned, so a failed parse
					// leaves the segment uninitialized.
					return -1;
				}

				_record = record;
			}
			else if (segmentData.Length == 380)
			{
				Object record = RawDeserialize(segmentData, 0, typeof(THERMAL_IMAGER_INFO_DATA_V1_1));
				if(record == null)
				{
					return -1;
				}

				_record = record;
			}
			// Cached for every accepted length, including unrecognized ones; Save and Initialized
			// both rely on this buffer.
			_cachedData = segmentData;

			// Reports the whole buffer as consumed, e.g. 380 for a V1_1 segment.
			return segmentData.Length;
        }

        /// <summary>
        /// Serializes a camera information data segment object to a byte array.
        /// </summary>
        /// <param name="writerParam"></param>
        /// <returns></returns>
        public override int Save(BinaryWriter writerParam, ref ErrorCodes err)
        {
            (writerParam as EndianBinaryWriter).BigEndian = true;
            BinaryWriter writer = (BinaryWriter)writerParam;
            long start = writer.BaseStream.Position;

            // Writes the bytes exactly as Load received them; no field of _record is written.
            writer.Write(_cachedData);

            // Bytes written, measured as the change in stream position, which equals the length of
            // the cached buffer.
            return (int)(writer.BaseStream.Position - start);
        }

        /// <summary>
        ///  On subscription, get the equivalent nextgen representation of this data segment, based on legacy format.
        /// </summary>
        public virtual Object NextGenRepresentation
        {
            get
            {
				// A new object is built on every read. If _record is null or of another type, it
				// is returned with neither branch applied.
				THERMAL_IMAGER_INFO_DATA_GPB _camameraInfo = new THERMAL_IMAGER_INFO_DATA_GPB();

				if(_record is THERMAL_IMAGER_INFO_DATA_V1)
				{
					THERMAL_IMAGER_INFO_DATA_V1 camInfo = (THERMAL_IMAGER_INFO_DATA_V1)_record;
					_camameraInfo.cameraAudioCapability = camInfo.AudioCapability;
					_camameraInfo.cameraCalibrationDate = camInfo.CalibrationDate;
					_camameraInfo.cameraCapabilityFlags = (int)camInfo.cameraCapabilityFlags;
					_camameraInfo.cameraFamily = (ProtocolBuffers.TI_FAMILY)camInfo.cameraFamily;
					_camameraInfo.cameraModelNumber = (int)camInfo.cameraModelNumber;
					_camameraInfo.cameraSerialNumber32Chars = camInfo.CameraSerialNumber32Chars;
					_camameraInfo.modelName32Chars = camInfo.ModelName32Chars;
					_camameraInfo.centerPointPixelIndex = camInfo.centerPointPixelIndex;
					_camameraInfo.companyName32Chars = camInfo.CompanyName32Chars;
					// Presentation size is fixed at 640 by 480 whatever the sensor dimensions, and
					// the center box and thumbnail sizes below are set to -1 rather than taken
					// from the record.
					_camameraInfo.endUserPresentationHeight = 480;
					_camameraInfo.endUserPresentationWidth = 640;
					_camameraInfo.irEngineSerialNumber32Chars = camInfo.IREngineSerialNumber32Chars;
					_camameraInfo.irSensorHeight = (int)camInfo.irSensorHeight;
					_camameraInfo.irSensorWidth = (int)camInfo.irSensorWidth;
					_camameraInfo.maximumCenterBoxHeight = -1;
					_camameraInfo.maximumCenterBoxWidth = -1;
					_camameraInfo.minimumCenterBoxHeight = -1;
					_camameraInfo.minimumCenterBoxWidth = -1;
					_camameraInfo.numCenterPointPixels = (int)camInfo.numCenterPointPixels;
					_camameraInfo.softwareVersion = camInfo.SoftwareVersion;
					// Endianness and thumbnail format are constants here, not values read from the
					// record.
					_camameraInfo.thermalImagerEndianness = ENCODING_ENDIANNESS.T_ENCODING_LITTLE_ENDIAN;
					_camameraInfo.thermalImagerThumbnailFormat = THUMBNAIL_DATA_FORMAT.THUMBNAIL_DATA_FORMAT_TOP_DOWN_RGB565;
					_camameraInfo.thermalImagerThumbnailHeight = -1;
					_camameraInfo.thermalImagerThumbnailWidth = -1;
					_camameraInfo.vlSensorHeight = (int)camInfo.vlSensorHeight;
					_camameraInfo.vlSensorWidth = (int)camInfo.vlSensorWidth;
				}
				else if(_record is THERMAL_IMAGER_INFO_DATA_V1_1)
				{
					// Mirrors the V1 branch field for field, so a mapping change in one branch
					// must be repeated in the other.
					THERMAL_IMAGER_INFO_DATA_V1_1 camInfo = (THERMAL_IMAGER_INFO_DATA_V1_1)_record;
					_camameraInfo.cameraAudioCapability = camInfo.AudioCapability;
					_camameraInfo.cameraCalibrationDate = camInfo.CalibrationDate;
					_camameraInfo.cameraCapabilityFlags = (int)camInfo.cameraCapabilityFlags;
					_camameraInfo.cameraFamily = (ProtocolBuffers.TI_FAMILY)camInfo.cameraFamily;
					_camameraInfo.cameraModelNumber = (int)camInfo.cameraModelNumber;
					_camameraInfo.cameraSerialNumber32Chars = camInfo.CameraSerialNumber32Chars;
					_camameraInfo.modelName32Chars = camInfo.ModelName32Chars;
					_camameraInfo.centerPointPixelIndex = camInfo.centerPointPixelIndex;
					_camameraInfo.companyName32Chars = camInfo.CompanyName32Chars;
					_camameraInfo.endUserPresentationHeight = 480;
					_camameraInfo.endUserPresentationWidth = 640;
					_camameraInfo.irEngineSerialNumber32Chars = camInfo.IREngineSerialNumber32Chars;
					_camameraInfo.irSensorHeight = (int)camInfo.irSensorHeight;
					_camameraInfo.irSensorWidth = (int)camInfo.irSensorWidth;
					_camameraInfo.maximumCenterBoxHeight = -1;
					_camameraInfo.maximumCenterBoxWidth = -1;
					_camameraInfo.minimumCenterBoxHeight = -1;
					_camameraInfo.minimumCenterBoxWidth = -1;
					_camameraInfo.numCenterPointPixels = (int)camInfo.numCenterPointPixels;
					_camameraInfo.softwareVersion = camInfo.SoftwareVersion;
					_camameraInfo.thermalImagerEndianness = ENCODING_ENDIANNESS.T_ENCODING_LITTLE_ENDIAN;
					_camameraInfo.thermalImagerThumbnailFormat = THUMBNAIL_DATA_FORMAT.THUMBNAIL_DATA_FORMAT_TOP_DOWN_RGB565;
					_camameraInfo.thermalImagerThumbnailHeight = -1;
					_camameraInfo.thermalImagerThumbnailWidth = -1;
					_camameraInfo.vlSensorHeight = (int)camInfo.vlSensorHeight;
					_camameraInfo.vlSensorWidth = (int)camInfo.vlSensorWidth;
				}

				return _camameraInfo;
            }
        }
	}
}
