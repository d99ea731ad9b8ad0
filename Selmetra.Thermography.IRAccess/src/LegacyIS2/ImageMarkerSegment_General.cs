using Selmetra.Thermography.IRAccess.ProtocolBuffers;
using System.IO;

namespace Selmetra.Thermography.IRAccess.LegacyIS2
{
    /// <summary>
    /// Kind of a marker in a legacy image info record (USER_DEFINED_MARKER_V1.markerType).
    /// </summary>
    public enum USER_DEFINED_MARKER_TYPE
    {
        MARKER_POINT = 0,
        MARKER_POINT_HOT = 1,
        MARKER_RECT = 2,
    }

    /// <summary>
    /// The image's markers (centre point and box, hot and cold point, user-defined markers), taken
    /// over from the legacy image info segments and stored as one protocol-buffer record.
    /// </summary>
    public class ImageMarkerSegment_General : DataSegment
    {
        private RECORDING_MARKER_COLLECTION _markers = new RECORDING_MARKER_COLLECTION();

        public ImageMarkerSegment_General() : base(SegmentTypes.ST_IMAGEMARKERINFO) { }

        public override bool Initialized
        {
            get { return true; }
        }

        public new RECORDING_MARKER_COLLECTION NextGenRepresentation
        {
            get { return _markers; }
        }

        protected override int Load(byte[] segmentData, ref ErrorCodes err)
        {
            _markers = ProtoBuf.Serializer.Deserialize<RECORDING_MARKER_COLLECTION>(new MemoryStream(segmentData));
            _cachedData = segmentData;
            return segmentData.Length;
        }

        public override int Save(BinaryWriter writer, ref ErrorCodes err)
        {
            MemoryStream ms = new MemoryStream();
            ProtoBuf.Serializer.Serialize(ms, _markers);
            byte[] data = ms.ToArray();
            writer.Write(data);
            return data.Length;
        }

        /// <summary>
        /// Takes the standard and user-defined markers of a radiometric image info segment.
        /// </summary>
        public void ImportFrom(IRImageInfoDataSegment_General imageInfo, DataSegment simpleImageInfo)
        {
            _markers.centerPoint = imageInfo.Centerpoint?.NextGenRepresentation?.markerPoint;
            _markers.centerBox = imageInfo.Centerbox?.NextGenRepresentation?.markerRectangle;
            _markers.hotPoint = imageInfo.Hotpoint?.NextGenRepresentation?.markerPoint;
            _markers.coldPoint = imageInfo.Coldpoint?.NextGenRepresentation?.markerPoint;
            _markers.userDefinedMarkers.Clear();
            foreach (Marker_Common_General marker in imageInfo.UserDefinedMarkers)
            {
                USER_DEFINED_MARKER_WRAPPER wrapper = marker.NextGenRepresentation;
                if (wrapper != null)
                    _markers.userDefinedMarkers.Add(wrapper);
            }
        }

        /// <summary>
        /// Takes the centre markers of a simple (Nemesis) image info segment.
        /// </summary>
        public void ImportFrom(ImageInfoDataSegment_Nemesis imageInfo, int irWidth)
        {
            object record = imageInfo?.OriginalRecord;
            if (record is THERMAL_IMAGE_INFO_DATA_V1_0 v1_0)
            {
                _markers.centerPoint = v1_0.GetCenterpoint(irWidth);
                _markers.centerBox = v1_0.Centerbox;
            }
            else if (record is THERMAL_IMAGE_INFO_DATA_V1_1 v1_1)
            {
                _markers.centerPoint = v1_1.GetCenterpoint(irWidth);
                _markers.centerBox = v1_1.Centerbox;
            }
        }

        /// <summary>
        /// Takes the centre and user-defined markers of a simple (Romulus) image info segment.
        /// </summary>
        public void ImportFrom(ImageInfoDataSegment_Romulus imageInfo, int irWidth)
        {
            if (imageInfo == null)
                return;
            THERMAL_IMAGE_INFO_DATA_V2 record = imageInfo.OriginalRecord;
            _markers.centerPoint = record.GetCenterpoint(irWidth);
            _markers.centerBox = record.GetCenterbox(irWidth);
            _markers.userDefinedMarkers.Clear();
            foreach (USER_DEFINED_MARKER_WRAPPER wrapper in record.GetUserDefinedMarkers(irWidth))
            {
                if (wrapper != null)
                    _markers.userDefinedMarkers.Add(wrapper);
            }
        }
    }

    /// <summary>
    /// The isotherm settings of a radiometric annotation; kept as read and written back unchanged.
    /// </summary>
    public class ImageIsothermScale_General : DataSegment
    {
        public ImageIsothermScale_General() : base(SegmentTypes.ST_RADIOMETRICANNOTATION_ISOTHERM) { }

        public override bool Initialized
        {
            get { return (_cachedData != null); }
        }

        protected override int Load(byte[] segmentData, ref ErrorCodes err)
        {
            _cachedData = segmentData;
            return segmentData.Length;
        }

        public override int Save(BinaryWriter writer, ref ErrorCodes err)
        {
            writer.Write(_cachedData);
            return _cachedData.Length;
        }
    }
}
