/*
 * Parses legacy radiometric marker segments for ellipse, line and point markers, keeps each
 * segment's raw bytes for writing back, and builds the protocol buffer marker. Load reads a
 * visibility byte, emissivity, background temperature, a length-checked label and the coordinates.
 * It then hands the remaining bytes to ConfigData, which must consume the segment exactly, or Load
 * returns -1. Only a successful Load stores segmentData in _cachedData, which Initialized reports
 * and Save writes back unchanged, so in these classes edits to parsed fields are not saved.
 * NextGenRepresentation maps the parsed fields and falls back to image-wide values when stored
 * ones are physically impossible.
 */
using System;
using System.Linq;
using System.IO;
using Selmetra.Thermography.IRAccess.Utilities;
using Selmetra.Thermography.IRAccess.ProtocolBuffers;

namespace Selmetra.Thermography.IRAccess.LegacyIS2
{
    //---------------------------------------

    public class Marker_Common_General : DataSegment
    {
        /// <summary>
        /// Filled by the derived Load methods and read by their NextGenRepresentation getters; this
        /// class itself never assigns them.
        /// </summary>
        protected float _emissivity;
        protected float _bgTempC;
        protected bool _visible;
        protected string _markerLabel;
        /// <summary>
        /// Replaced by a new ConfigData on each derived Load that gets past the label and
        /// coordinate checks.
        /// </summary>
        protected ConfigData _configData;

        // always call the base class constructor explicitly from derived class as a member initializer to set the segment type enumeration value
        public Marker_Common_General(SegmentTypes st) : base(st) {}
        ~Marker_Common_General() {}
        /// <summary>
        /// Nothing in this class assigns _cachedData, so a plain instance reports true only if
        /// something outside it does.
        /// </summary>
        public override bool Initialized { get { return (this._cachedData != null); } }
        /// <summary>
        /// Reports failure with -1 without reading segmentData, and leaves err untouched.
        /// </summary>
        protected override int Load(byte[] segmentData, ref ErrorCodes err)
        {
            return (-1);
        }
        /// <summary>
        /// Writes nothing and returns -1.
        /// </summary>
        public override int Save(System.IO.BinaryWriter writerParam, ref ErrorCodes err)
        {
            return (-1);
        }
        /// <summary>
        /// Yields no protocol buffer marker and discards assignments; only the derived getters
        /// build one.
        /// </summary>
        public virtual USER_DEFINED_MARKER_WRAPPER NextGenRepresentation
        {
            get { return null; }
            set { }
        }
    }

    //---------------------------------------
    
    //---------------------------------------

    public class Marker_Ellipse_General : Marker_Common_General
    {
        /// <summary>
        /// Two corner points, kept in the order the segment stores them, not sorted.
        /// </summary>
        protected Int16 _irSensorX1;
        protected Int16 _irSensorY1;
        protected Int16 _irSensorX2;
        protected Int16 _irSensorY2;

        // at least always call the base class constructor explicitly from derived class as a member initializer
        public Marker_Ellipse_General() : base(SegmentTypes.ST_RADIOMETRICANNOTATION_ELLIPSE) {}
        ~Marker_Ellipse_General() {}
        public override bool Initialized { get { return (this._cachedData != null); } }
        protected override int Load(byte[] segmentData, ref ErrorCodes err)
        {
            // The reader comes from GetReaderForData for the camera family; for IS2_ADPA it is
            // then switched to big-endian explicitly.
            EndianBinaryReader reader = IS2V2FileLoader.GetReaderForData(segmentData, CameraFamily);

            if (this.CameraFamily == TI_FAMILY.IS2_ADPA)
            {
                reader.BigEndian = true;
            }

            // Layout before the label: 1 visibility byte (any non-zero value means visible),
            // 4-byte emissivity, 4-byte background temperature and a 2-byte label length, 11 bytes
            // in all.
            byte b = reader.ReadByte();
            _visible = (b != 0) ? true : false;
            _emissivity = reader.ReadSingle();
            _bgTempC = reader.ReadSingle();

            // The stored length counts the terminator, so the label "Sp1" must carry 4. Any other
            // count returns -1, leaving the fields read so far overwritten but _cachedData
            // unchanged.
            UInt16 markerLabelLen = reader.ReadUInt16();
            _markerLabel = reader.ReadNullTerminatedUnicodeString();
            if ((_markerLabel.Length + 1) != markerLabelLen)
            {
                return (-1);
            }

            // Four signed 16-bit coordinates, 8 bytes, in the order X1, Y1, X2, Y2.
            _irSensorX1 = reader.ReadInt16();
            _irSensorY1 = reader.ReadInt16();
            _irSensorX2 = reader.ReadInt16();
            _irSensorY2 = reader.ReadInt16();

            // At least 20 bytes must follow the coordinates, so an ellipse segment that passes
            // this test always reaches ConfigData.Load below.
            const int MINIMAL_USABLE_CONFIG_LENGTH = 20;
            if ((reader.BaseStream.Position + MINIMAL_USABLE_CONFIG_LENGTH <= 0) || (reader.BaseStream.Position + MINIMAL_USABLE_CONFIG_LENGTH > segmentData.Length))
            {
                return (-1);
            }

            _configData = new ConfigData();
            if (reader.BaseStream.Position != segmentData.Length)
            {
                if ((reader.BaseStream.Position > 0) && (reader.BaseStream.Position < segmentData.Length))
                {
                    // Success is judged by the reader stopping exactly at the end of segmentData;
                    // leftover bytes return -1, and err carries whatever ConfigData reports.
                    _configData.Load(reader, this.CameraFamily, this.LittleEndianOverride, ref err);
                    if (reader.BaseStream.Position != segmentData.Length)
                    {
                        return (-1);
                    }
                }
                else
                {
                    return (-1);
                }
            }

            // Stored only after every check has passed, which makes Initialized true and gives
            // Save its bytes.
            _cachedData = segmentData;

            // The whole segment counts as consumed.
            return segmentData.Length;
        }
        /// <summary>
        /// Writes the cached segment bytes unchanged, so it needs a successful Load first. The
        /// parameter must be an EndianBinaryWriter, since any other writer makes the cast yield
        /// null. The big-endian flag stays set on the caller's writer after return.
        /// </summary>
        public override int Save(System.IO.BinaryWriter writerParam, ref ErrorCodes err)
        {
            (writerParam as EndianBinaryWriter).BigEndian = true;
            BinaryWriter writer = (BinaryWriter)(writerParam as EndianBinaryWriter);

            long enterPos = writer.BaseStream.Position;

            writer.Write(_cachedData);

            // Bytes written, which equals _cachedData.Length.
            return (int)(writer.BaseStream.Position - enterPos);
        }

        public override ProtocolBuffers.USER_DEFINED_MARKER_WRAPPER NextGenRepresentation
        {
            get
            {
                USER_DEFINED_MARKER_POINT_ELLIPSE newStyleMarker = new USER_DEFINED_MARKER_POINT_ELLIPSE();
                newStyleMarker.characteristics = new MARKER_COMMON_CHARACTERISTICS();
                newStyleMarker.characteristics.annotationsXML = string.Empty;  // not supported yet

                // Emissivity outside (0, 1] or a background below absolute zero sets useImageEBT:
                // emissivity 0 or 1.2, or -300 C, trip it, while 0.95 with 20 C leaves it unset.
                // The stored values are still copied below, and since NaN fails every comparison,
                // a NaN does not trigger the fallback.
                if ((_emissivity <= 0.0f) || ( _emissivity >1.0) ||( _bgTempC < (float)(-273.15))) // outside physically possible range
                {
                    newStyleMarker.characteristics.useImageEBT=true;
                }
                newStyleMarker.characteristics.markerEmissivity = _emissivity;
                newStyleMarker.characteristics.markerBackgroundTempC = _bgTempC;

                // The segment carries no transmission value, so 1.0 is used.
                newStyleMarker.characteristics.markerTransmission = 1.0f;
                newStyleMarker.characteristics.markerName = this._markerLabel;
                newStyleMarker.characteristics.markerEnabledFlag = this._visible;
                // The first coordinate pair becomes the upper-left index and the second the
                // lower-right, with no swapping if the stored order differs.
                newStyleMarker.markerPixelIndexUL = new PointStructure();
                newStyleMarker.markerPixelIndexUL.X = this._irSensorX1;
                newStyleMarker.markerPixelIndexUL.Y = this._irSensorY1;
                newStyleMarker.markerPixelIndexLR = new PointStructure();
                newStyleMarker.markerPixelIndexLR.X = this._irSensorX2;
                newStyleMarker.markerPixelIndexLR.Y = this._irSensorY2;
                return ProtocolBuffers.GProtoHelpers.WrapMarker(newStyleMarker);
            }
        }
    }

    //---------------------------------------
    
    //---------------------------------------

    public class Marker_Line_General : Marker_Common_General
    {
        /// <summary>
        /// Start and end points, kept in stored order.
        /// </summary>
        protected Int16 _irSensorX1;
        protected Int16 _irSensorY1;
        protected Int16 _irSensorX2;
        protected Int16 _irSensorY2;

        // at least always call the base class constructor explicitly from derived class as a member initializer
        public Marker_Line_General() : base(SegmentTypes.ST_RADIOMETRICANNOTATION_LINE) {}
        ~Marker_Line_General() {}
        public override bool Initialized { get { return (this._cachedData != null); } }
        protected override int Load(byte[] segmentData, ref ErrorCodes err)
        {
            // Same byte-order rule as the ellipse: IS2_ADPA forces big-endian.
            EndianBinaryReader reader = IS2V2FileLoader.GetReaderForData(segmentData, CameraFamily);

            if (this.CameraFamily == TI_FAMILY.IS2_ADPA)
            {
                reader.BigEndian = true;
            }

            byte b = reader.ReadByte();
            _visible = (b != 0) ? true : false;
            _emissivity = reader.ReadSingle();
            _bgTempC = reader.ReadSingle();

            // The length includes the terminator, checked exactly as in the ellipse parser.
            UInt16 markerLabelLen = reader.ReadUInt16();
            _markerLabel = reader.ReadNullTerminatedUnicodeString();
            if ((_markerLabel.Length + 1) != markerLabelLen)
            {
                return (-1);
            }

            _irSensorX1 = reader.ReadInt16();
            _irSensorY1 = reader.ReadInt16();
            _irSensorX2 = reader.ReadInt16();
            _irSensorY2 = reader.ReadInt16();

            // Config data reading
            const int MINIMAL_USABLE_CONFIG_LENGTH = 20;
            // Same 20-byte minimum after the coordinates, so line segments that pass it always
            // reach ConfigData.Load.
            if ((reader.BaseStream.Position + MINIMAL_USABLE_CONFIG_LENGTH <= 0) || (reader.BaseStream.Position + MINIMAL_USABLE_CONFIG_LENGTH > segmentData.Length))
            {
                return (-1);
            }

            _configData = new ConfigData();
            if (reader.BaseStream.Position != segmentData.Length)
            {
                if ((reader.BaseStream.Position > 0) && (reader.BaseStream.Position < segmentData.Length))
                {
                    // Must land exactly on the segment end, otherwise Load returns -1.
                    _configData.Load(reader, this.CameraFamily, this.LittleEndianOverride, ref err);
                    if (reader.BaseStream.Position != segmentData.Length)
                    {
                        return (-1);
                    }
                }
                else
                {
                    return (-1);
                }
            }

            _cachedData = segmentData;

            return segmentData.Length;
        }
        /// <summary>
        /// Same raw write-back as the ellipse marker, with the same need for a prior successful
        /// Load.
        /// </summary>
        public override int Save(System.IO.BinaryWriter writerParam, ref ErrorCodes err)
        {
            (writerParam as EndianBinaryWriter).BigEndian = true;
            BinaryWriter writer = (BinaryWriter)(writerParam as EndianBinaryWriter);

            long enterPos = writer.BaseStream.Position;

            writer.Write(_cachedData);

            return (int)(writer.BaseStream.Position - enterPos);
        }

        public override ProtocolBuffers.USER_DEFINED_MARKER_WRAPPER NextGenRepresentation
        {
            get
            {
                USER_DEFINED_MARKER_POINT_LINE newStyleMarker = new USER_DEFINED_MARKER_POINT_LINE();
                newStyleMarker.characteristics = new MARKER_COMMON_CHARACTERISTICS();
                newStyleMarker.characteristics.annotationsXML = String.Empty;  // not supported yet

                // Same out-of-range test as the ellipse: emissivity 1.0 passes, 1.01 does not.
                if ((_emissivity <= 0.0f) || (_emissivity > 1.0) || (_bgTempC < (float)(-273.15))) // outside physically possible range
                {
                    newStyleMarker.characteristics.useImageEBT = true;
                }
                newStyleMarker.characteristics.markerEmissivity = _emissivity;
                newStyleMarker.characteristics.markerBackgroundTempC = _bgTempC;

                newStyleMarker.characteristics.markerTransmission = 1.0f;
                newStyleMarker.characteristics.markerName = this._markerLabel;
                newStyleMarker.characteristics.markerEnabledFlag = this._visible;
                // X1, Y1 become the start and X2, Y2 the finish, preserving the stored direction.
                newStyleMarker.markerPixelIndexStart = new PointStructure();
                newStyleMarker.markerPixelIndexStart.X = this._irSensorX1;
                newStyleMarker.markerPixelIndexStart.Y = this._irSensorY1;
                newStyleMarker.markerPixelIndexFinish = new PointStructure();
                newStyleMarker.markerPixelIndexFinish.X = this._irSensorX2;
                newStyleMarker.markerPixelIndexFinish.Y = this._irSensorY2;
                return ProtocolBuffers.GProtoHelpers.WrapMarker(newStyleMarker);
            }
        }
    }

    //---------------------------------------
    
    //---------------------------------------

    public class Marker_Point_General : Marker_Common_General
    {
        /// <summary>
        /// The single marker position as read from the segment.
        /// </summary>
        protected Int16 _irSensorX;
        protected Int16 _irSensorY;

        // at least always call the base class constructor explicitly from derived class as a member initializer
        public Marker_Point_General() : base(SegmentTypes.ST_RADIOMETRICANNOTATION_POINT) {}
        ~Marker_Point_General() {}
        public override bool Initialized { get { return (this._cachedData != null); } }
        protected override int Load(byte[] segmentData, ref ErrorCodes err)
        {
            EndianBinaryReader reader = IS2V2FileLoader.GetReaderForData(segmentData, CameraFamily);

            if (this.CameraFamily == TI_FAMILY.IS2_ADPA)
            {
                reader.BigEndian = true;
            }

            byte b = reader.ReadByte();
            _visible = (b != 0) ? true : false;
            _emissivity = reader.ReadSingle();
            _bgTempC = reader.ReadSingle();

            UInt16 markerLabelLen = reader.ReadUInt16();
            _markerLabel = reader.ReadNullTerminatedUnicodeString();
            if ((_markerLabel.Length + 1) != markerLabelLen)
            {
                return (-1);
            }

            // One coordinate pair plus a 2-byte pad makes a 6-byte block; the pad value is read
            // and discarded.
            _irSensorX = reader.ReadInt16();
            _irSensorY = reader.ReadInt16();
            UInt16 pad = reader.ReadUInt16();

            // Config data reading
            _configData = new ConfigData();
            // There is no 20-byte minimum here, so a point segment may end right after the pad;
            // ConfigData.Load is then skipped and the fresh default ConfigData is kept.
            if (reader.BaseStream.Position != segmentData.Length)
            {
                if ((reader.BaseStream.Position > 0) && (reader.BaseStream.Position < segmentData.Length))
                {
                    // Remaining bytes must be consumed exactly, as for the other markers.
                    _configData.Load(reader, this.CameraFamily, this.LittleEndianOverride, ref err);
                    if (reader.BaseStream.Position != segmentData.Length)
                    {
                        return (-1);
                    }
                }
                else
                {
                    return (-1);
                }
            }

            _cachedData = segmentData;

            return segmentData.Length;
        }
        /// <summary>
        /// Same raw write-back as the other markers.
        /// </summary>
        public override int Save(System.IO.BinaryWriter writerParam, ref ErrorCodes err)
        {
            (writerParam as EndianBinaryWriter).BigEndian = true;
            BinaryWriter writer = (BinaryWriter)(writerParam as EndianBinaryWriter);

            long enterPos = writer.BaseStream.Position;

            writer.Write(_cachedData);

            return (int)(writer.BaseStream.Position - enterPos);
        }

        public override ProtocolBuffers.USER_DEFINED_MARKER_WRAPPER NextGenRepresentation
        {
            get
            {
                USER_DEFINED_MARKER_POINT newStyleMarker = new USER_DEFINED_MARKER_POINT();
                newStyleMarker.characteristics = new MARKER_COMMON_CHARACTERISTICS();
                newStyleMarker.characteristics.annotationsXML = String.Empty;  // not supported yet

                // Same fallback test; for example, emissivity -0.1 selects the image values.
                if((_emissivity <=0.0f) ||( _emissivity >1.0) ||( _bgTempC < (float)(-273.15))) // outside physically possible range
                {
                    newStyleMarker.characteristics.useImageEBT=true;
                }
                newStyleMarker.characteristics.markerEmissivity = _emissivity;
                newStyleMarker.characteristics.markerBackgroundTempC = _bgTempC;

                newStyleMarker.characteristics.markerTransmission = 1.0f;
                newStyleMarker.characteristics.markerName = this._markerLabel;
                newStyleMarker.characteristics.markerEnabledFlag = this._visible;
                // The single stored point becomes markerPixelIndex; the pad is not carried over.
                newStyleMarker.markerPixelIndex = new PointStructure();
                newStyleMarker.markerPixelIndex.X = this._irSensorX;
                newStyleMarker.markerPixelIndex.Y = this._irSensorY;
                return ProtocolBuffers.GProtoHelpers.WrapMarker(newStyleMarker);
            }
        }
    }

    //---------------------------------------
}
