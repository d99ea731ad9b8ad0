/*
 * Holds a Nemesis image-info record in one of two layouts, V1_1 or the shorter V1_0, stored as an
 * object and told apart with type checks. Save re-serializes the current record rather than
 * echoing cached bytes, so changes pushed through the NextGenRepresentation setter reach the
 * output. The getter builds a THERMAL_IMAGE_INFO_DATA_VGPB from fixed defaults. It then overlays
 * the date, presentation flags, emissivity, background temperature and transmission factor taken
 * from whichever layout was loaded.
 */
using Selmetra.Thermography.IRAccess.ProtocolBuffers;
using Selmetra.Thermography.IRAccess.Utilities;
using System.IO;

namespace Selmetra.Thermography.IRAccess.LegacyIS2
{
    public class ImageInfoDataSegment_Nemesis : DataSegment
    {
        /// <summary>
        /// Either a THERMAL_IMAGE_INFO_DATA_V1_1 or a THERMAL_IMAGE_INFO_DATA_V1_0, or null before
        /// a successful Load.
        /// </summary>
        private object _record;

        public ImageInfoDataSegment_Nemesis() : base(SegmentTypes.ST_SIMPLEIMAGEINFO) { }

        ~ImageInfoDataSegment_Nemesis() { }

        #region properties

        public override bool Initialized

        {
            get { return (null != _cachedData); }
        }
        #endregion

        #region methods

        /// <summary>
        /// Reached through the base public Load, which has already stored the camera family and
        /// endian flag.
        /// </summary>
        protected override int Load(byte[] segmentData, ref ErrorCodes err)
        {
            // The longer V1_1 layout is tried first; V1_0 is only tried when the data is too short for
            // V1_1, so a V1_1 segment is not taken as V1_0.
            object deserializedUnknown = RawDeserialize(segmentData, 0, typeof(THERMAL_IMAGE_INFO_DATA_V1_1));

            if (null == deserializedUnknown)
            {
                deserializedUnknown = RawDeserialize(segmentData, 0, typeof(THERMAL_IMAGE_INFO_DATA_V1_0));
                if (null == deserializedUnknown)
                {
                    return -1;
                }
            }
            // The raw bytes are cached for Initialized and SegmentSize, though Save does not use
            // them.
            _record = deserializedUnknown;
            _cachedData = segmentData;

            return segmentData.Length;
        }

        public override int Save(BinaryWriter writerParam, ref ErrorCodes err)
        {
            EndianBinaryWriter writer = writerParam as EndianBinaryWriter;

            writer.BigEndian = true;
            BinaryWriter br = (BinaryWriter)writer;

            long startPos = br.BaseStream.Position;
            // Load must have succeeded first, since RawSerialize returns null when there is no
            // record; the output length is the marshalled record size, which can differ from the
            // loaded segment length when it had trailing bytes.
            byte[] serializedData = RawSerialize(_record);
            br.Write(serializedData);
            return (int)(br.BaseStream.Position - startPos);
        }


        #endregion

        public object OriginalRecord
        {

            get
            {
                return _record;
            }
        }

        public override object NextGenRepresentation
        {

            get
            {

                // Fields the stored layouts lack get fixed values: zeros, -1 for the IR data size
                // and for the air temperature and humidity adjustments, NaN for distance, and a
                // GPS reading marked invalid.
                THERMAL_IMAGE_INFO_DATA_VGPB representation = new THERMAL_IMAGE_INFO_DATA_VGPB();
                representation.frameIndex = 0;
                representation.calRangeIndex = 0;


                representation.irDataWidth = -1;
                representation.irDataHeight = -1;

                representation.numHeaderRows = 0;
                representation.numFooterRows = 0;
                representation.irDataFormat = ProtocolBuffers.IR_DATA_FORMAT.IR_DATA_FORMAT_TOP_DOWN_FIXEDPOINTTEMPERATURE;
                representation.irScaleFactor = 0;
                representation.capturedEmissivity = 0;
                // Placeholder background temperature, replaced by the record's bgTempC whenever a
                // record is loaded.
                representation.capturedBackgroundTempC = -274.15f;
                representation.capturedTransmissionFactor = 0;
                representation.irPaletteSetup = null;

                representation.irOrientation = ProtocolBuffers.DATA_ORIENT.DATA_ORIENT_NO_CHANGE;
                representation.irDataEncoding = ENCODING_ENDIANNESS.T_ENCODING_LITTLE_ENDIAN;

                representation.irFpaTempC = 0;

                representation.compassReading = null;
                representation.distanceReading = new DISTANCE_READING();
                representation.distanceReading.distanceInMillimeters = float.NaN;
                representation.gpsReading = new GPS_READING();
                representation.gpsReading.readingValid = 0;

                representation.airTemperatureAdjustment = new AIR_TEMPERATURE_ADJUSTMENT();
                representation.airTemperatureAdjustment.airTemperatureAdjustment = -1;
                representation.humidityAdjustment = new HUMIDITY_ADJUSTMENT();
                representation.humidityAdjustment.humidityAdjustment = -1;

                representation.cameraPaletteScaling = null;

                // When _record is null neither branch matches, and the defaults above are returned
                // unchanged.
                if (_record is THERMAL_IMAGE_INFO_DATA_V1_0)
                {
                    var v1_0_rec = (THERMAL_IMAGE_INFO_DATA_V1_0)_record;
                    representation.imageDateTime = v1_0_rec.ImageDateTime;
                    representation.basicPresentationFlags = v1_0_rec.BasicPresentationFlags;
                    representation.capturedEmissivity = v1_0_rec.emissivity;
                    representation.capturedBackgroundTempC = v1_0_rec.bgTempC;
                    representation.capturedTransmissionFactor = v1_0_rec.transmissionCorrectionCoefficient;
                }
                else if (_record is THERMAL_IMAGE_INFO_DATA_V1_1)
                {
                    var v1_0_rec = (THERMAL_IMAGE_INFO_DATA_V1_1)_record;
                    representation.imageDateTime = v1_0_rec.ImageDateTime;
                    representation.basicPresentationFlags = v1_0_rec.BasicPresentationFlags;
                    // In V1_1 the emissivity, background and transmission values sit inside the
                    // nested olderData record.
                    representation.capturedEmissivity = v1_0_rec.olderData.emissivity;
                    representation.capturedBackgroundTempC = v1_0_rec.olderData.bgTempC;
                    representation.capturedTransmissionFactor = v1_0_rec.olderData.transmissionCorrectionCoefficient;
                }


                return representation;

            }

            set
            {
                // The value must be a THERMAL_IMAGE_INFO_DATA_VGPB or the cast throws; only the
                // flags, emissivity, background temperature and transmission factor are copied
                // back, so imageDateTime and every other field are ignored.
                THERMAL_IMAGE_INFO_DATA_VGPB repVal = (THERMAL_IMAGE_INFO_DATA_VGPB)value;
                if (_record is THERMAL_IMAGE_INFO_DATA_V1_0)
                {
                    var v1_0_rec = (THERMAL_IMAGE_INFO_DATA_V1_0)_record;
                    v1_0_rec.BasicPresentationFlags = repVal.basicPresentationFlags;
                    v1_0_rec.emissivity = repVal.capturedEmissivity;
                    v1_0_rec.bgTempC = repVal.capturedBackgroundTempC;
                    v1_0_rec.transmissionCorrectionCoefficient = repVal.capturedTransmissionFactor;
                    // The edited local is stored back into _record, which is what Save serializes.
                    this._record = v1_0_rec;
                }
                else if (_record is THERMAL_IMAGE_INFO_DATA_V1_1)
                {
                    var v1_0_rec = (THERMAL_IMAGE_INFO_DATA_V1_1)_record;
                    v1_0_rec.BasicPresentationFlags = repVal.basicPresentationFlags;
                    v1_0_rec.olderData.emissivity = repVal.capturedEmissivity;
                    v1_0_rec.olderData.bgTempC = repVal.capturedBackgroundTempC;
                    v1_0_rec.olderData.transmissionCorrectionCoefficient = repVal.capturedTransmissionFactor;
                    this._record = v1_0_rec;
                }
                return;

            }
        }
    }
}
