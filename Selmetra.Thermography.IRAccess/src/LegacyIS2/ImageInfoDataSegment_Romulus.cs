/*
 * Parses one fixed-layout image info record from a raw segment and turns it into the newer image
 * info record. Load fills both the record and the raw cache. Save writes the record's marshalled
 * bytes rather than the cache, so a flag change made through the NextGenRepresentation setter
 * reaches the output. The getter fills most fields with fixed placeholder values, because this
 * layout supplies only the date and the flags.
 */
using Selmetra.Thermography.IRAccess.ProtocolBuffers;
using Selmetra.Thermography.IRAccess.Utilities;
using System.IO;

namespace Selmetra.Thermography.IRAccess.LegacyIS2
{
    /// <summary>
    /// Handles the single V2 image info layout; only its date and presentation flags map into the
    /// newer record.
    /// </summary>
    public class ImageInfoDataSegment_Romulus : DataSegment
    {

        #region members

        /// <summary>
        /// The record is held by value in a field, so the setter can assign into it directly
        /// without the copy-and-rebox step a boxed object would need.
        /// </summary>
        private THERMAL_IMAGE_INFO_DATA_V2 _record;

        #endregion

        #region constructors/destructor
        public ImageInfoDataSegment_Romulus() : base(SegmentTypes.ST_SIMPLEIMAGEINFO) { }

        ~ImageInfoDataSegment_Romulus() { }
        #endregion

        #region properties

        public override bool Initialized

        {
            get { return (null != _cachedData); }
        }

        #endregion
        #region methods

        protected override int Load(byte[] segmentData, ref ErrorCodes err)
        {
            // A null result returns -1 before the cache is set, so Initialized stays false and the
            // record keeps its default value.
            object deserializedUnknown = RawDeserialize(segmentData, 0, typeof(THERMAL_IMAGE_INFO_DATA_V2));

            if (null == deserializedUnknown)
            {
                return -1;
            }

            _record = (THERMAL_IMAGE_INFO_DATA_V2)deserializedUnknown;
            // The cache is kept only for Initialized and SegmentSize; Save serializes the record
            // instead.
            _cachedData = segmentData;

            // The full segment length is reported even when it is longer than the record; bytes
            // past the record are not written back by Save.
            return segmentData.Length;
        }

        public override int Save(BinaryWriter writerParam, ref ErrorCodes err)
        {
            EndianBinaryWriter writer = writerParam as EndianBinaryWriter;

            // The writer must be an EndianBinaryWriter, since the as-cast gives null otherwise;
            // the big-endian flag also stays set for the caller's later writes.
            writer.BigEndian = true;
            BinaryWriter br = (BinaryWriter)writer;

            long startPos = br.BaseStream.Position;
            byte[] serializedData = RawSerialize(_record);
            br.Write(serializedData);
            // The count is the marshalled record size, so it can differ from the length Load
            // returned.
            return (int)(br.BaseStream.Position - startPos);
        }
        #endregion

        /// <summary>
        /// The struct is returned by value, so changing the returned copy leaves this segment's
        /// record unchanged.
        /// </summary>
        public THERMAL_IMAGE_INFO_DATA_V2 OriginalRecord
        {

            get
            {
                return _record;
            }
        }

        /// <summary>
        /// This property overrides the base member, so calls made through a DataSegment
        /// reference reach this implementation.
        /// </summary>
        public override object NextGenRepresentation
        {

            get
            {

                // Frame and calibration indexes are fixed at 0, since this layout stores only one
                // frame's info.
                THERMAL_IMAGE_INFO_DATA_VGPB representation = new THERMAL_IMAGE_INFO_DATA_VGPB();
                representation.frameIndex = 0;
                representation.calRangeIndex = 0;
                representation.imageDateTime = _record.ImageDateTime;

                representation.irDataWidth = -1;
                representation.irDataHeight = -1;

                representation.numHeaderRows = 0;
                representation.numFooterRows = 0;
                representation.irDataFormat = ProtocolBuffers.IR_DATA_FORMAT.IR_DATA_FORMAT_TOP_DOWN_FIXEDPOINTTEMPERATURE;
                representation.irScaleFactor = 0;
                representation.capturedEmissivity = 0;
                // -274.15 is below absolute zero, so it marks a background temperature that this
                // layout does not store.
                representation.capturedBackgroundTempC = -274.15f;
                representation.capturedTransmissionFactor = 0;
                representation.basicPresentationFlags = _record.BasicPresentationFlags;
                representation.irPaletteSetup = null;

                representation.irOrientation = ProtocolBuffers.DATA_ORIENT.DATA_ORIENT_NO_CHANGE;
                representation.irDataEncoding = ENCODING_ENDIANNESS.T_ENCODING_LITTLE_ENDIAN;

                representation.irFpaTempC = 0;

                representation.compassReading = null;
                representation.distanceReading = new DISTANCE_READING();
                // NaN marks an unknown distance, and -1 marks missing air temperature and humidity
                // adjustments.
                representation.distanceReading.distanceInMillimeters = float.NaN;
                representation.gpsReading = new GPS_READING();
                representation.gpsReading.readingValid = 0;

                representation.airTemperatureAdjustment = new AIR_TEMPERATURE_ADJUSTMENT();
                representation.airTemperatureAdjustment.airTemperatureAdjustment = -1;
                representation.humidityAdjustment = new HUMIDITY_ADJUSTMENT();
                representation.humidityAdjustment.humidityAdjustment = -1;

                representation.cameraPaletteScaling = null;

                return representation;
            }

            set
            {

                THERMAL_IMAGE_INFO_DATA_VGPB repVal = (THERMAL_IMAGE_INFO_DATA_VGPB)value;
                // Only the presentation flags are taken from the new value, and a non-matching
                // type throws on the cast.
                this._record.BasicPresentationFlags = repVal.basicPresentationFlags;
            }
        }
    }
}
