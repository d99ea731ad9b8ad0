/*
 * Wraps one camera-info segment: Load marshals the raw bytes into a THERMAL_IMAGER_INFO_DATA_V2
 * record and keeps the bytes themselves in _cachedData. Save writes those cached bytes back
 * unchanged, so the record is only read and never re-serialized. NextGenRepresentation copies the
 * record's fields into a THERMAL_IMAGER_INFO_DATA_GPB message. Save and NextGenRepresentation read
 * what Load stored, so Load must succeed first.
 */
using Selmetra.Thermography.IRAccess.ProtocolBuffers;
using Selmetra.Thermography.IRAccess.Utilities;
using System.IO;

namespace Selmetra.Thermography.IRAccess.LegacyIS2
{
    public class CameraInfoDataSegment_Romulus : DataSegment
    {
        /// <summary>
        /// Parsed view of the segment; filled only by a successful Load and read only by
        /// NextGenRepresentation.
        /// </summary>
        private THERMAL_IMAGER_INFO_DATA_V2 _record;

        public CameraInfoDataSegment_Romulus() : base(SegmentTypes.ST_CAMERAINFO_GLADIATOR) { }

        ~CameraInfoDataSegment_Romulus() { }

        #region properties

        public override bool Initialized

        {
            // True once Load has accepted the data, because _cachedData is set only after the
            // record parses.
            get { return (null != _cachedData); }
        }

        #endregion

        #region methods

        /// <summary>
        /// Reads the camera info record from the raw segment data.
        /// </summary>
        /// <param name="segmentData"></param>
        /// <param name="cameraFamily"></param>
        /// <param name="littleEndianOverride"></param>
        /// <param name="err"></param>
        /// <returns></returns>
        public override int Load(byte[] segmentData, TI_FAMILY cameraFamily, bool littleEndianOverride, ref ErrorCodes err)
        {
            // RawDeserialize returns null when segmentData holds fewer bytes than the marshalled
            // size of the record; extra trailing bytes are accepted and still cached.
            object deserializedUnknown = RawDeserialize(segmentData, 0, typeof(THERMAL_IMAGER_INFO_DATA_V2));

            if (null == deserializedUnknown)
            {
                // err is left as the caller passed it; only the -1 marks the failure, and _record
                // and _cachedData keep their previous values.
                return -1;
            }

            _record = (THERMAL_IMAGER_INFO_DATA_V2)deserializedUnknown;
            _cachedData = segmentData;

            // The whole input length is reported as consumed, not just the size of the record.
            return segmentData.Length;
        }

        public override int Save(BinaryWriter writerParam, ref ErrorCodes err)
        {
            // The caller must pass an EndianBinaryWriter; with any other BinaryWriter the as-cast
            // yields null and the next line throws.
            EndianBinaryWriter writer = writerParam as EndianBinaryWriter;

            writer.BigEndian = true;
            BinaryWriter br = (BinaryWriter)writer;

            long startPos = br.BaseStream.Position;
            br.Write(_cachedData);
            return (int)(br.BaseStream.Position - startPos);
        }
        #endregion

        public virtual object NextGenRepresentation
        {

            get
            {
                // Presentation size is fixed at 640 by 480, endianness at little-endian and
                // thumbnail format at RGB565, and center-box and thumbnail sizes are set to -1;
                // only the remaining fields come from the loaded record.
                THERMAL_IMAGER_INFO_DATA_GPB representation =
                    new THERMAL_IMAGER_INFO_DATA_GPB
                    {
                        cameraAudioCapability = _record.AudioCapability,
                        cameraCalibrationDate = _record.CalibrationDate,
                        cameraCapabilityFlags = (int)_record.cameraCapabilityFlags,
                        cameraFamily = (ProtocolBuffers.TI_FAMILY)_record.cameraFamily,
                        cameraModelNumber = (int)_record.cameraModelNumber,
                        cameraSerialNumber32Chars = _record.CameraSerialNumber32Chars,
                        modelName32Chars = _record.ModelName32Chars,
                        centerPointPixelIndex = _record.centerPointPixelIndex,
                        companyName32Chars = _record.CompanyName32Chars,
                        endUserPresentationHeight = (int)480,
                        endUserPresentationWidth = (int)640,
                        irEngineSerialNumber32Chars = _record.IREngineSerialNumber32Chars,
                        irSensorHeight = (int)_record.irSensorHeight,
                        irSensorWidth = (int)_record.irSensorWidth,
                        maximumCenterBoxHeight = -1,
                        maximumCenterBoxWidth = -1,
                        minimumCenterBoxHeight = -1,
                        minimumCenterBoxWidth = -1,
                        numCenterPointPixels = (int)_record.numCenterPointPixels,
                        softwareVersion = _record.SoftwareVersion,
                        thermalImagerEndianness = ENCODING_ENDIANNESS.T_ENCODING_LITTLE_ENDIAN,
                        thermalImagerThumbnailHeight = -1,
                        thermalImagerThumbnailWidth = -1,
                        thermalImagerThumbnailFormat = THUMBNAIL_DATA_FORMAT.THUMBNAIL_DATA_FORMAT_TOP_DOWN_RGB565,
                        vlSensorHeight = (int)_record.vlSensorHeight,
                        vlSensorWidth = (int)_record.vlSensorWidth
                    };

                return representation;
            }
        }
    }
}
