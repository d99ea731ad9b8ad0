/*
 * Reads and writes a legacy IS2 thermal-image container. The container is a header, then a table
 * of segment type/size entries, then the segment payloads in table order.
 * IS2V2FileTableOfContents.Deserialize reads the magic number big-endian and uses its low byte to
 * pick the byte order. It then reads the version-dependent header and walks the table, summing
 * sizes to compute each payload's offset and building a SegmentDescriptor for each real segment.
 * Serialize saves every attached DataSegment into memory first, so it can count the segments
 * before it writes the header, the table and then the payloads. The palette and image-info segment
 * classes parse their bytes in Load and keep the raw bytes in _cachedData, which is also what
 * makes them report Initialized.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Selmetra.Thermography.IRAccess;
using Selmetra.Thermography.IRAccess.Utilities;
using Selmetra.Thermography.IRAccess.OAImageImplementation;
using Selmetra.Thermography.IRAccess.ProtocolBuffers;


namespace Selmetra.Thermography.IRAccess.LegacyIS2
{
    /// <summary>
    /// Palette display settings held in an ST_RADIOMETRICANNOTATION_PALETTE segment. Load parses a
    /// fixed 13-byte part and an optional 9-byte saturation block. Save writes back the bytes that
    /// Load cached, unchanged, so the parsed fields do not affect the output.
    /// </summary>
    public class ImagePaletteScale_General : DataSegment
    {
        /// <summary>
        /// NextGenRepresentation converts this only when it holds an IR_PALETTE_DATA_V3; any other
        /// content makes that property return null.
        /// </summary>
        private Object _record;           // I'd like to cast at assignment, but I don't know the size at runtime
        private bool _displayed;
        private float _minimum;           // Minimum Level (Center level - Span)
        private float _maximum;           // Maximum Level (Center level + Span)
        private IR_PALETTE _paletteScheme;
        private PaletteScaleMode _mode;
        private PaletteSaturationColorChoice _saturationColorChoice;
        /// <summary>
        /// Both colors are zero when the segment is too short to hold the saturation block.
        /// </summary>
        private uint _saturationMinColor, _saturationMaxColor;
        private bool _ultraContrastMode;
        private bool _wasInitializedAsCustom;
        private uint _customStdLowSaturationColor, _customStdHighSaturationColor;

        /// <summary>
        /// Registers the palette segment type with the base class; the fields stay at their
        /// defaults until Load runs.
        /// </summary>
        public ImagePaletteScale_General()
            : base(SegmentTypes.ST_RADIOMETRICANNOTATION_PALETTE)
        {
            // Nothing to do here
        }

        ~ImagePaletteScale_General()
        {
            // Nothing to do here
        }

        /// <summary>
        /// True only after a Load that passed validation, because only that path assigns
        /// _cachedData.
        /// </summary>
        public override bool Initialized
        {
            get { return (_cachedData != null); }
        }

        protected override int Load(byte[] segmentData, ref ErrorCodes err)
        {
            EndianBinaryReader reader = new EndianBinaryReader(segmentData);
            byte boolValAsByte;

            // Fixed layout: 1 flag byte, two floats for minimum and maximum, then two UInt16
            // values for scheme and mode, giving 1 + 4 + 4 + 2 + 2 = 13 bytes.
            boolValAsByte = reader.ReadByte();
            _displayed = (boolValAsByte != 0) ? true : false;
            _minimum = reader.ReadSingle();
            _maximum = reader.ReadSingle();
            ushort shortParamType;
            shortParamType = (ushort)reader.ReadUInt16();
            // The raw UInt16 is cast to the enum without a range check here; only the scheme is
            // checked later, and the mode is not checked.
            _paletteScheme = (IR_PALETTE)shortParamType;
            shortParamType = (ushort)reader.ReadUInt16();
            _mode = (PaletteScaleMode)shortParamType;
            // The saturation block is 1 choice byte plus two UInt32 colors, 9 bytes, and it is
            // read only if all of it fits. For example, a 13-byte segment is at position 13 after
            // the fixed part, and 13 + 9 = 22 > 13, so the defaults apply. A segment of 22 bytes
            // or more reads the block.
            if (reader.BaseStream.Position + 9 <= segmentData.Length)
            {
                boolValAsByte = reader.ReadByte();
                _saturationColorChoice = (PaletteSaturationColorChoice)boolValAsByte;
                _saturationMinColor = reader.ReadUInt32();
                _saturationMaxColor = reader.ReadUInt32();
            }
            else
            {
                _saturationColorChoice = PaletteSaturationColorChoice.PSCC_STANDARD;
                _saturationMinColor = _saturationMaxColor = 0;
            }

            // A bad scheme or saturation choice returns -1 before _cachedData is set, so
            // Initialized keeps its earlier value. The fields read above have already been
            // overwritten by then.
            if (!IRPalette_Implementation.IsValidIRPaletteScheme(_paletteScheme, false) ||
                !IRPalette_Implementation.IsValidPaletteSaturationColorChoice(_saturationColorChoice))
            {
                return -1;
            }

            _cachedData = segmentData;
            // Reports the whole segment as consumed, even if it has bytes beyond the 22 that were
            // parsed.
            return segmentData.Length;
        }

        /// <summary>
        /// The writer must be an EndianBinaryWriter, because the as-cast gives null otherwise and
        /// setting BigEndian then throws. _cachedData must be set by a successful Load. The byte
        /// count comes from the change in stream position, so the stream must support Position. The
        /// big-endian setting stays on the writer after the call.
        /// </summary>
        public override int Save(BinaryWriter writerParam, ref ErrorCodes err)
        {
            (writerParam as EndianBinaryWriter).BigEndian = true;
            BinaryWriter writer = writerParam;
            Int64 startPos = writer.BaseStream.Position;
            writer.Write(_cachedData);
            Int64 endPos = writer.BaseStream.Position;
            return (int)(endPos - startPos);
        }

        /// <summary>
        /// The getter checks the type of _record before it delegates, so reading this property
        /// never reaches the cast in NextGenRepresentation_V3 with the wrong type. The setter just
        /// forwards to NextGenRepresentation_V3.
        /// </summary>
        public virtual Object NextGenRepresentation
        {
            get
            {
                if (_record is IR_PALETTE_DATA_V3)
                {
                    return NextGenRepresentation_V3;
                }
                return null;
            }
            set
            {
                NextGenRepresentation_V3 = value;
            }
        }

        /// <summary>
        /// Reading this directly casts _record to IR_PALETTE_DATA_V3 and throws
        /// InvalidCastException if it holds anything else; NextGenRepresentation guards against
        /// that.
        /// </summary>
        public virtual Object NextGenRepresentation_V3
        {
            get
            {
                // Builds a new IR_PALETTE_DATA_VGPB on each read. Palette fields are copied with
                // enum and integer casts. The separate alarm flags and isotherm settings are
                // folded into the one tempAlarmMode value.
                IR_PALETTE_DATA_VGPB ng = new IR_PALETTE_DATA_VGPB();
                IR_PALETTE_DATA_V3 v3 = (IR_PALETTE_DATA_V3)_record;
                ng.paletteSize = (int)v3.paletteSize;
                ng.paletteScheme = (PaletteSchemes)v3.paletteScheme;
                ng.paletteScaleMode = (PaletteScaleMode)v3.paletteScaleMode;
                ng.paletteSaturationColorsChoice = (PaletteSaturationColorChoice)v3.paletteSaturationColorsChoice;
                ng.ultraContrastMode = (PaletteModeType)v3.ultraContrastMode;
                ng.paletteRangeMinTempC = v3.paletteRangeMinTempC;
                ng.paletteRangeMaxTempC = v3.paletteRangeMaxTempC;

                // The alarm mode starts as disabled. If alarms are on, the inside-range flag wins
                // and gives BETWEEN. Otherwise min plus max gives OUTSIDE, min alone gives BELOW,
                // and max alone gives ABOVE. For example, enabled with inside false, min true and
                // max false gives BELOW. Enabled with no inside, min or max flag stays DISABLED,
                // although the alarm range is still copied.
                TEMP_ALARM_MODE mode = TEMP_ALARM_MODE.TEMP_ALARM_DISABLED;
                if (v3.tempAlarmFlags.TempAlarmEnabled)
                {
                    ng.tempAlarmRangeMinTempC = v3.tempAlarmRangeMinTempC;
                    ng.tempAlarmRangeMaxTempC = v3.tempAlarmRangeMaxTempC;
                    if (v3.tempAlarmFlags.TempAlarmRangeInside)
                    {
                        mode = TEMP_ALARM_MODE.TEMP_ALARM_ENABLED_BETWEEN_MIN_MAX_THRESHOLDS;
                    }
                    else
                    {
                        if (v3.tempAlarmFlags.TempAlarmRangeMinEnabled && v3.tempAlarmFlags.TempAlarmRangeMaxEnabled)
                        {
                            mode = TEMP_ALARM_MODE.TEMP_ALARM_ENABLED_OUTSIDE_MIN_MAX_THRESHOLDS;
                        }
                        else
                        {
                            if (v3.tempAlarmFlags.TempAlarmRangeMinEnabled)
                            {
                                mode = TEMP_ALARM_MODE.TEMP_ALARM_ENABLED_BELOW_MIN_THRESHOLD;
                            }
                            if (v3.tempAlarmFlags.TempAlarmRangeMaxEnabled)
                            {
                                mode = TEMP_ALARM_MODE.TEMP_ALARM_ENABLED_ABOVE_MAX_THRESHOLD;
                            }
                        }
                    }
                }
                // An enabled isotherm overrides whatever alarm mode was derived and replaces the
                // range. For example, an alarm set to BELOW with the isotherm on becomes ISOTHERM,
                // with the isotherm's minimum and maximum as the range.
                if (v3.isothermEnabled != 0)
                {
                    mode = TEMP_ALARM_MODE.TEMP_ALARM_ISOTHERM;
                    ng.tempAlarmRangeMinTempC = v3.isothermRangeMinTempC;
                    ng.tempAlarmRangeMaxTempC = v3.isothermRangeMaxTempC;
                }
                ng.tempAlarmMode = mode;
                ng.minManualPaletteSpanTempC = v3.minManualPaletteSpanTempC;
                ng.minAutoPaletteSpanTempC = v3.minAutoPaletteSpanTempC;
                // The uint-to-int casts keep the bit pattern in the default unchecked context, so
                // a color of 0xFF000000 becomes a negative int.
                ng.paletteMinSaturationColorRGB32 = (int)v3.paletteMinSaturationColorRGB32;
                ng.paletteMaxSaturationColorRGB32 = (int)v3.paletteMaxSaturationColorRGB32;
                ng.isothermColorChoice = (IsothermColorChoice)v3.isothermColorChoice;
                ng.isothermColorRGB = (int)v3.isothermColorRGB;
                return ng;
            }
            set
            {
            }
        }
    }

    /// <summary>
    /// General-information segment of type ST_IMAGEINFO. It holds emissivity, temperatures, display
    /// options, isotherm settings and the radiometric markers. Markers come from a list of embedded
    /// records after the fixed header.
    /// </summary>
    public class IRImageInfoDataSegment_General : DataSegment
    {
        #region Private/Protected Members
        private bool _showAnnotations;
        private byte _centerPointWidth;
        private float _emissivity;
        private float _backgroundTemperature;
        private float _shutterTemperature;
        private float _deltaTE;
        private long _dateStamp;
        private bool _displayFilename;
        private byte _zoomFactor;
        private TemperatureUnit _displayTemperatureUnits;
        private short _deltaTReferenceIndex;
        private bool _deltaTActive;

        /// <summary>
        /// Fixed marker slots: 0 is the center point, 1 the center box, 2 the hot point and 3 the
        /// cold point, as the properties at the end of the class expose them. They are filled from
        /// marker records 2 to 5.
        /// </summary>
        private Marker_Common_General[] _standardMarkers = new Marker_Common_General[4];


        // NOTE:  We need the variables below b/c the factory Markers returned from this DataSegment do NOT add back to their parent, this DataSegment.
        //        Adding to the standard lists above is non-trivial b/c they are Fixed-Size Arrays, but we need to add to our lists arbitrarily.
        private List<Marker_Common_General> _pointMarkers = new List<Marker_Common_General>();
        private List<Marker_Common_General> _rectMarkers = new List<Marker_Common_General>();
        private List<Marker_Common_General> _lineMarkers = new List<Marker_Common_General>();
        private List<Marker_Common_General> _ellipseMarkers = new List<Marker_Common_General>();
        private List<Marker_Common_General> _polygonMarkers = new List<Marker_Common_General>();

        /// <summary>
        /// Built lazily by UserDefinedMarkers and then cached.
        /// </summary>
        private List<Marker_Common_General> _userDefinedMarkers;   // see property below
        #endregion

        #region Public Members

        // NOTE:  This API gets all User-Defined Markers from this DataSegment.  If you add to the Marker Lists above for the standard types, be aware of impact on this API
        public List<Marker_Common_General> UserDefinedMarkers
        {
            get
            {
                // The combined list is built once, in the order points, rectangles, lines,
                // ellipses, polygons, and it leaves out the four fixed slots. RawDeserialize
                // replaces the per-type lists, so a Load after the first access is not reflected
                // in the cached list.
                if (_userDefinedMarkers == null)
                {
                    _userDefinedMarkers = new List<Marker_Common_General>();
                    _userDefinedMarkers.AddRange(_pointMarkers);
                    _userDefinedMarkers.AddRange(_rectMarkers);
                    _userDefinedMarkers.AddRange(_lineMarkers);
                    _userDefinedMarkers.AddRange(_ellipseMarkers);
                    _userDefinedMarkers.AddRange(_polygonMarkers);
                }
                return _userDefinedMarkers;
            }
        }

        // NOTE:  We need both explicitly getters and setters b/c the otherwise-accessible members are private
        private bool _isothermDataFound;
        /// <summary>
        /// Flag that indicates whether this DataSegment has Isotherm Settings
        /// </summary>
        public bool IsothermDataFound
        {
            get { return _isothermDataFound; }
            private set { _isothermDataFound = value; }
        }

        /// <summary>
        /// Set only from marker record 1 during RawDeserialize; IsothermDataFound tells whether
        /// that record was present.
        /// </summary>
        private bool _isothermEnabled;
        /// <summary>
        /// Flag indicating whether the Isotherm data is Enabled
        /// </summary>
        public bool IsothermEnabled
        {
            get { return _isothermEnabled; }
            private set { _isothermEnabled = value; }
        }

        private float _isothermMinTempC;
        /// <summary>
        /// The Minimum Isotherm (Celsus)
        /// </summary>
        public float IsothermMinTempC
        {
            get { return _isothermMinTempC; }
            private set { _isothermMinTempC = value; }
        }

        private float _isothermMaxTempC;
        /// <summary>
        /// The Maximum Isotherm (Celsus)
        /// </summary>
        public float IsothermMaxTempC
        {
            get { return _isothermMaxTempC; }
            private set { _isothermMaxTempC = value; }
        }

        /// <summary>
        /// Filled from a UInt16 in the data, so only the low 16 bits can be nonzero.
        /// </summary>
        private uint _isothermColor;
        /// <summary>
        /// The Isotherm Color (packed BGR format)
        /// </summary>
        public uint IsothermColor
        {
            get { return _isothermColor; }
            private set { _isothermColor = value; }
        }
        #endregion

        public IRImageInfoDataSegment_General()
            : base(SegmentTypes.ST_IMAGEINFO)
        {
            // nothing to do here
        }

        ~IRImageInfoDataSegment_General()
        {

        }

        /// <summary>
        /// True once Load has stored the segment bytes. Unlike the palette segment, this one sets
        /// _cachedData no matter what RawDeserialize returns.
        /// </summary>
        public override bool Initialized
        {
            get
            {
                return (_cachedData != null);
            }
        }

        /// <summary>
        /// Parses the bytes using the segment's camera family and little-endian override, ignores
        /// the bool that RawDeserialize returns, and reports the full length as consumed.
        /// </summary>
        protected override int Load(Byte[] segmentData, ref ErrorCodes err)
        {
            RawDeserialize(segmentData, CameraFamily, LittleEndianOverride, ref err);
            _cachedData = segmentData;
            return segmentData.Length;
        }

        /// <summary>
        /// Has the same EndianBinaryWriter and Position requirements as the palette segment's Save;
        /// the bytes come from RawSerialize.
        /// </summary>
        public override int Save(BinaryWriter writerParam, ref ErrorCodes err)
        {
            (writerParam as EndianBinaryWriter).BigEndian = true;
            BinaryWriter writer = writerParam;
            var startPos = writer.BaseStream.Position;
            byte[] fromRaw = this.RawSerialize();
            writer.Write(fromRaw);
            var endPos = writer.BaseStream.Position;
            return (int)(endPos - startPos);
        }

        private byte[] RawSerialize()
        {
            return null;
        }

        /// <summary>
        /// Only the five radiometric annotation types count as known. Marker records after index 5
        /// with any other type stop the parse.
        /// </summary>
        private bool IsKnownIRMarkerSegment(SegmentTypes st)
        {
            switch (st)
            {
                case SegmentTypes.ST_RADIOMETRICANNOTATION_POINT:
                case SegmentTypes.ST_RADIOMETRICANNOTATION_BOX:
                case SegmentTypes.ST_RADIOMETRICANNOTATION_LINE:
                case SegmentTypes.ST_RADIOMETRICANNOTATION_ELLIPSE:
                case SegmentTypes.ST_RADIOMETRICANNOTATION_POLYGON:
                    return true;
                default:
                    break;
            }
            return false;
        }

        /// <summary>
        /// Fixed header: four floats (16 bytes), an Int64 date (8), two UInt16 thumbnail sizes (4),
        /// three flag bytes (3), two skipped UInt16 (4), units (2), marker count (2) and a reserved
        /// UInt32 (4), 43 bytes in total. After it come markersCount records, each a UInt16 type, a
        /// UInt16 length and that many payload bytes.
        /// </summary>
        private bool RawDeserialize(Byte[] data, TI_FAMILY cameraFamily, bool littleEndianOverride, ref ErrorCodes err)
        {
            bool success = false;
            // The reader comes from the loader helper using the CameraFamily property. It is then
            // forced to big-endian when the cameraFamily argument is PM5.
            EndianBinaryReader reader = IS2V2FileLoader.GetReaderForData(data, CameraFamily);
            if (cameraFamily == TI_FAMILY.PM5)
            {
                reader.BigEndian = true;
            }
            _backgroundTemperature = reader.ReadSingle();
            _emissivity = reader.ReadSingle();
            _shutterTemperature = reader.ReadSingle();
            _deltaTE = reader.ReadSingle();
            _dateStamp = reader.ReadInt64();
            UInt16 u16;
            u16 = reader.ReadUInt16();       // thumb image column count
            u16 = reader.ReadUInt16();       // thumb image row count
            byte bval;
            bval = reader.ReadByte();
            _displayFilename = (bval != 0) ? true : false;
            bval = reader.ReadByte();
            _zoomFactor = bval;
            bval = reader.ReadByte();
            _showAnnotations = (bval != 0) ? true : false;
            // Two UInt16 values are read only to step past them.
            u16 = (UInt16)reader.ReadUInt16();
            u16 = (UInt16)reader.ReadUInt16();
            _displayTemperatureUnits = (TemperatureUnit)(UInt16)reader.ReadUInt16();
            UInt16 markersCount = reader.ReadUInt16();      // Reflects consolidated pixel markers AND markers tagged with	IR_MARK_TAG_LEGACY - SEE BELOW
            u16 = (UInt16)reader.ReadUInt32();    // RFU
            // The per-type lists are replaced on every parse, so loading twice does not pile up
            // markers. _standardMarkers is not reset, so a slot missing from new data keeps its
            // earlier marker.
            _pointMarkers = new List<Marker_Common_General>();
            _rectMarkers = new List<Marker_Common_General>();
            _lineMarkers = new List<Marker_Common_General>();
            _ellipseMarkers = new List<Marker_Common_General>();
            _polygonMarkers = new List<Marker_Common_General>();
            if (markersCount != 0)
            {
                // For the first six records, the position i decides the meaning and the type field
                // is ignored: 0 is skipped, 1 holds isotherm settings and 2 to 5 fill the fixed
                // slots. From index 6 on, the type field chooses the marker class.
                for (int i = 0; i < markersCount; i++)
                {
                    UInt16 messageSerializationType, protocolBufferLength;
                    messageSerializationType = (UInt16)reader.ReadUInt16();       // e.g. IR_MARK_TYPE_RECTANGLE
                    protocolBufferLength = (UInt16)reader.ReadUInt16();           // protobufNanopbBuffer length - array of serialized bytes
                    SegmentTypes st = (SegmentTypes)messageSerializationType;
                    // The payload is read before the switch, so the stream moves past every
                    // record, including skipped ones, and the next record header is found
                    // correctly.
                    byte[] protoBufData = reader.ReadBytes(protocolBufferLength);
                    Marker_Common_General commonMarker = null;
                    int stdIndex = -1;
                    switch (i)
                    {
                        case 0:
                            // Skip version data to save space
                            break;
                        case 1:
                            // The isotherm payload is read with its own reader: 1 enabled byte,
                            // two floats for the range and a UInt16 color, 11 bytes.
                            EndianBinaryReader reader1 = IS2V2FileLoader.GetReaderForData(protoBufData, cameraFamily);
                            if (cameraFamily == TI_FAMILY.PM5)
                            {
                                reader1.BigEndian = true;
                            }
                            bval = reader1.ReadByte();
                            IsothermEnabled = (bval != 0) ? true : false;
                            IsothermMinTempC = reader1.ReadSingle();
                            IsothermMaxTempC = reader1.ReadSingle();
                            IsothermColor = reader1.ReadUInt16();
                            IsothermDataFound = true;
                            break;
                        case 2:
                            commonMarker = new Marker_Point_General();
                            stdIndex = 0;
                            break;
                        case 3:
                            commonMarker = new Marker_Rectangle_General();
                            stdIndex = 1;
                            break;
                        case 4:
                            commonMarker = new Marker_Point_General();
                            stdIndex = 2;
                            break;
                        case 5:
                            commonMarker = new Marker_Point_General();
                            stdIndex = 3;
                            break;
                        default:
                            // An empty extra record is skipped entirely, so no marker is created
                            // and Load is not called.
                            if (protocolBufferLength == 0)
                                continue;

                            // NOTE:  This type is KNOWN to IRAccess, but not fully supported yet
                            if (!IsKnownIRMarkerSegment(st))
                            {
                                // An unknown type ends the parse. Later records stay unread, and
                                // markers already added to the lists remain.
                                return false;
                            }
                            switch (st)
                            {
                                case SegmentTypes.ST_RADIOMETRICANNOTATION_POINT:
                                    commonMarker = new Marker_Point_General();
                                    _pointMarkers.Add(commonMarker);
                                    break;
                                case SegmentTypes.ST_RADIOMETRICANNOTATION_BOX:
                                    commonMarker = new Marker_Rectangle_General();
                                    _rectMarkers.Add(commonMarker);
                                    break;
                                case SegmentTypes.ST_RADIOMETRICANNOTATION_LINE:
                                    commonMarker = new Marker_Line_General();
                                    _lineMarkers.Add(commonMarker);
                                    break;
                                case SegmentTypes.ST_RADIOMETRICANNOTATION_ELLIPSE:
                                    commonMarker = new Marker_Ellipse_General();
                                    _ellipseMarkers.Add(commonMarker);
                                    break;
                                case SegmentTypes.ST_RADIOMETRICANNOTATION_POLYGON:
                                    commonMarker = new Marker_Polygon_General();
                                    _polygonMarkers.Add(commonMarker);
                                    break;
                                default:
                                    return false;
                            }
                            break;
                    }
                    // Each created marker parses its own payload. For fixed slots the class is
                    // chosen by position, so a record at index 3 is loaded as a rectangle whatever
                    // its type field says.
                    if (commonMarker != null)
                    {
                        commonMarker.Load(protoBufData, CameraFamily, LittleEndianOverride, ref err);
                    }
                    // Only records 2 to 5 set stdIndex, and each of those cases also creates a
                    // marker, so a fixed slot is filled with a loaded marker.
                    if (-1 != stdIndex)
                    {
                        _standardMarkers[stdIndex] = commonMarker;
                    }
                }
            }
            return success;
        }

        /// <summary>
        /// This segment offers no next-generation conversion; the getter returns null.
        /// </summary>
        public virtual Object NextGenRepresentation
        {
            get { return null; }
        }

        /// <summary>
        /// The four accessors return null until a record at the matching position has been loaded.
        /// Their typed setters make sure each slot holds the right marker class for the getter's
        /// cast.
        /// </summary>
        public Marker_Point_General Centerpoint
        {
            get { return (Marker_Point_General)_standardMarkers[0]; }
            set { _standardMarkers[0] = value; }
        }

        public Marker_Rectangle_General Centerbox
        {
            get { return (Marker_Rectangle_General)_standardMarkers[1]; }
            set { _standardMarkers[1] = value; }
        }

        public Marker_Point_General Hotpoint
        {
            get { return (Marker_Point_General)_standardMarkers[2]; }
            set { _standardMarkers[2] = value; }
        }

        public Marker_Point_General Coldpoint
        {
            get { return (Marker_Point_General)_standardMarkers[3]; }
            set { _standardMarkers[3] = value; }
        }
    }

    // Meant to be the abstraction of useful file header/segment table info and some common capabilities
    public class IS2V2FileTableOfContents
    {
        /// <summary>
        /// The header fields are filled by Deserialize or copied by DeepClone. Serialize writes
        /// them back out.
        /// </summary>
        protected UInt32 _segmentCount;
        protected UInt16 _magicNumber;
        protected UInt16 _fileVersion;
        /// <summary>
        /// Set to -1 for version-1 files, which have no camera family field.
        /// </summary>
        protected Int32 _cameraFamily;
        protected byte[] _is2FileSignature;
        protected byte[] _irImageSignature;
        /// <summary>
        /// Defaults to true; Deserialize sets it from the magic number.
        /// </summary>
        protected bool _littleEndianEncoding = true;

        /// <summary>
        /// IS2_MAGIC_NUMBER and BIG_ENDIAN_IS2_MAGIC share the value 1. Only the low byte of the
        /// stored magic is compared with these.
        /// </summary>
        public const UInt16 IS2_MAGIC_NUMBER = 0x0001;
        public const UInt16 BIG_ENDIAN_IS2_MAGIC = 0x0001;
        public const UInt16 LITTLE_ENDIAN_IS2_MAGIC = 0x0002;
        public const UInt16 IS2_FILE_VER1 = 0x0001;
        public const UInt16 IS2_FILE_VER2 = 0x0002;
        /// <summary>
        /// A version-1 table entry is 2 + 4 = 6 bytes; a version-2 entry is 4 + 4 = 8 bytes.
        /// </summary>
        public const UInt16 IS2_SEGMENT_TABLE_ENTRY_SIZE_V1 = sizeof(UInt16) + sizeof(UInt32);      // type is UInt16, size is UInt32
        public const UInt16 IS2_SEGMENT_TABLE_ENTRY_SIZE_V2 = sizeof(UInt32) + sizeof(UInt32);      // type is UInt32, size is UInt32
        public const UInt16 MAX_SEGMENTS_PER_IS2_FILE = UInt16.MaxValue;
        public const UInt16 NORMAL_MINIMUM_COUNT_SEGMENTS = 20; // 18 standard plus field for Measurement Ranges and Markers
        /// <summary>
        /// The version-1 header is 2 + 2 + 4 + 2 = 10 bytes. The version-2 header is 2 + 2 + 4 + 16
        /// + 16 + 4 = 44 bytes. In each version the table starts right after the header, so the
        /// offsets equal the header sizes.
        /// </summary>
        public const UInt16 IS2_FILE_VER1_FIXED_HEADER_SIZE = sizeof(UInt16) + sizeof(UInt16) + 4 + sizeof(UInt16); // magic + version + 4 RFU bytes + segment count
        public const UInt16 IS2_FILE_VER2_FIXED_HEADER_SIZE = sizeof(UInt16) + sizeof(UInt16) + sizeof(UInt32) + 16 + 16 + sizeof(UInt32);  // magic, version, family, hashes, len
        public const UInt16 IS2_SEGMENT_TABLE_FILE_VER1_OFFSET = IS2_FILE_VER1_FIXED_HEADER_SIZE;
        public const UInt16 IS2_SEGMENT_TABLE_FILE_VER2_OFFSET = IS2_FILE_VER2_FIXED_HEADER_SIZE;

        /// <summary>
        /// Factory class method for DeepClone
        /// </summary>
        /// <param name="instance">Object to be cloned</param>
        /// <returns>Cloned copy of Object instance</returns>
        public static object DeepClone(object instance)
        {
            // Returns null for null input and throws InvalidCastException for other types. The
            // signature arrays are cloned, so the copy does not share buffers with the source.
            IS2V2FileTableOfContents val = null;
            IS2V2FileTableOfContents src = (IS2V2FileTableOfContents)instance;
            if (src != null)
            {
                val = new IS2V2FileTableOfContents();
                val._segmentCount = src._segmentCount;
                val._magicNumber = src._magicNumber;
                val._fileVersion = src._fileVersion;
                val._cameraFamily = src._cameraFamily;
                if (src._is2FileSignature != null)
                {
                    val._is2FileSignature = (byte[])src._is2FileSignature.Clone();
                }
                if (src._irImageSignature != null)
                {
                    val._irImageSignature = (byte[])src._irImageSignature.Clone();
                }
                val._littleEndianEncoding = src._littleEndianEncoding;
            }
            return val;
        }

        protected IS2V2FileTableOfContents()
        {
            // DO NOT DELETE THIS CONSTRUCTOR - this enables us to restrict construction to class methods
        }

        // NOTE: This method assume stream current position is set correctly to write the object
        public bool Serialize(EndianBinaryWriter writer, List<Object> segmentDescriptors)
        {
            // First pass: each attached segment is saved into its own memory stream. This gives
            // the count of non-empty segments that are not padding or none, which the header needs
            // before any segment is written. savedSegments keeps one entry per descriptor, null
            // where nothing was saved, so indexes line up with segmentDescriptors.
            int validSegmentsCount = 0;
            List<byte[]> savedSegments = new List<byte[]>();
            foreach (var sd in segmentDescriptors)
            {
                SegmentDescriptor descr = (SegmentDescriptor)sd;
                byte[] savedBytes = null;
                if ((descr != null) && (descr.SegmentObj != null))
                {
                    MemoryStream ms = new MemoryStream();
                    EndianBinaryWriter segWriter = new EndianBinaryWriter(ms);
                    ErrorCodes saveErr = ErrorCodes.LIB_NO_ERR;
                    descr.SegmentObj.Save(segWriter, ref saveErr);
                    savedBytes = ms.ToArray();
                    if ((savedBytes.Length != 0) && (SegmentTypes.ST_PADDING != descr.SegmentType) && (SegmentTypes.ST_NONE != descr.SegmentType))
                    {
                        validSegmentsCount++;
                    }
                }
                savedSegments.Add(savedBytes);
            }

            // The low byte of the magic picks the byte order for everything after it. For example,
            // 0x0102 gives 0x02, which is little-endian. With an unrecognized magic the version is
            // not written.
            writer.BigEndian = true;    // magic is always BE
            writer.Write(this.MagicNumber);
            switch (this.MagicNumber & 0xFF)
            {
                case IS2_MAGIC_NUMBER:  // legacy BE
                    writer.BigEndian = true;
                    writer.Write(this.FileVersion);
                    break;
                case LITTLE_ENDIAN_IS2_MAGIC:
                    writer.LittleEndian = true;
                    writer.Write(this.FileVersion);
                    break;
                default:
                    break;
            }
            // Version 1 writes 4 zero bytes and a UInt16 count, matching the 10-byte fixed header.
            // The full version-2 form writes family, a UInt32 count and two signatures, matching
            // the 44-byte header. Deserialize reads exactly 16 bytes per signature, and both
            // arrays must be non-null on that path.
            switch (FileVersion & 0xFF)
            {
                case IS2_FILE_VER1:
                    writer.Write(new byte[4]);                          // 4 RFU bytes
                    writer.Write((UInt16)validSegmentsCount);           // segment count
                    break;
                // Camera family 4 uses the shorter V2 layout that Deserialize reads.
                case IS2_FILE_VER2:
                    writer.Write((UInt32)this.CameraFamily);
                    if (4 == this.CameraFamily)
                    {
                        writer.Write((UInt16)validSegmentsCount);    // segment count
                        writer.Write((UInt16)0);                     // was segment type offset
                    }
                    else
                    {
                        writer.Write((UInt32)validSegmentsCount);    // segment count
                        writer.Write(this.IS2FileSignature);
                        writer.Write(this.IRImageSignature);
                    }
                    break;
                default:
                    break;
            }

            List<byte[]> serializedSegments = new List<byte[]>();
            // Second pass writes one table entry per segment, using the same filter as the count
            // so the header count matches the number of entries. Version 1 narrows the raw type to
            // UInt16; version 2 writes all 32 bits.
            for (int i = 0; i < segmentDescriptors.Count; ++i)
            {
                SegmentDescriptor segDescr = (SegmentDescriptor)segmentDescriptors[i];
                if (segDescr.SegmentObj != null)
                {
                    ErrorCodes dummyErr = ErrorCodes.LIB_NO_ERR;
                    var segBytes = savedSegments[i];
                    if ((segBytes.Length != 0) && (SegmentTypes.ST_PADDING != segDescr.SegmentType) && (SegmentTypes.ST_NONE != segDescr.SegmentType))
                    {
                        serializedSegments.Add(segBytes);
                        switch (FileVersion & 0xFF)
                        {
                            case IS2_FILE_VER1:
                                writer.Write((UInt16)segDescr.SegmentType_Raw);
                                break;
                            case IS2_FILE_VER2:
                                writer.Write(segDescr.SegmentType_Raw);
                                break;
                            default:
                                continue;
                        }
                        writer.Write((UInt32)segBytes.Length);
                        if ((SegmentTypes.ST_NONE == segDescr.SegmentType) && (segBytes.Length != 0))
                        {
                            dummyErr = ErrorCodes.LIB_ERR_INVALID_DATA;
                            break;
                        }
                    }
                }
            }
            // NOTE:  We have to do the writes in a second pass so the table is together in the output
            for (int i = 0; i < serializedSegments.Count; ++i)
            {
                writer.Write(serializedSegments[i]);
            }

            return true;
        }

        // NOTE: This method assume stream current position is set correctly to read the object
        public static IS2V2FileTableOfContents Deserialize(EndianBinaryReader reader, out List<Object> segmentDescriptors, ref ErrorCodes err, IDebuggingLogger log)
        {
            IS2V2FileTableOfContents dest = null;

            reader.BigEndian = true;    // magic is always BE
            var testMagic = reader.ReadUInt16();
            switch (testMagic & 0xFF)
            {
                case IS2_MAGIC_NUMBER:  // legacy BE
                    dest = new IS2V2FileTableOfContents();
                    dest._magicNumber = testMagic;
                    reader.BigEndian = true;
                    dest._littleEndianEncoding = false;
                    dest._fileVersion = reader.ReadUInt16();
                    break;
                case LITTLE_ENDIAN_IS2_MAGIC:
                    dest = new IS2V2FileTableOfContents();
                    dest._magicNumber = testMagic;
                    reader.LittleEndian = true;
                    dest._littleEndianEncoding = true;
                    dest._fileVersion = reader.ReadUInt16();
                    break;
                default:
                    err = ErrorCodes.LIB_ERR_INVALID_DATA;
                    segmentDescriptors = new List<Object>();
                    return null;
            }

            // Version 1 skips 4 reserved bytes and reads a UInt16 count. Version 2 reads the
            // family, then either a UInt16 count plus 2 skipped bytes for family 4, or a UInt32
            // count and two 16-byte signatures. An unrecognized version reads nothing more, so the
            // count stays 0 and the final check reports invalid data.
            switch (dest.FileVersion & 0xFF)
            {
                case IS2_FILE_VER1:
                    reader.ReadBytes(4);                            // 4 RFU bytes
                    dest._cameraFamily = -1;
                    dest._segmentCount = (UInt32)reader.ReadUInt16();
                    break;
                case IS2_FILE_VER2:
                    dest._cameraFamily = reader.ReadInt32();
                    if ((4 == dest._cameraFamily) && (IS2_FILE_VER2 == (dest.FileVersion & 0xFF)))
                    {
                        dest._segmentCount = reader.ReadUInt16();
                        var temp16 = reader.ReadUInt16();      // was segment type offset
                    }
                    else
                    {
                        dest._segmentCount = reader.ReadUInt32();
                        dest._is2FileSignature = reader.ReadBytes(16);
                        dest._irImageSignature = reader.ReadBytes(16);
                    }
                    break;
                default:
                    break;
            }

            segmentDescriptors = new List<Object>();

            SegmentTypes segmentType;
            UInt32 rawSegmentType, size;
            UInt32 prevSegSize = 0, prevSegOffset = 0, calculatedOffset;

            // Starts at the first payload: current position plus table size. For example, a
            // version-1 file read from position 0 with 3 segments has 10 + 3 × 6 = 28, so the
            // first payload is at offset 28.
            calculatedOffset = (UInt32)reader.BaseStream.Position;
            // The segment count is narrowed to UInt16 here, so a version-2 count of 70000 sizes
            // the table as 4464 entries while the loop still reads 70000.
            calculatedOffset += (UInt32)dest.GetSegmentTableSize((UInt16)(dest.FileVersion & 0xFF), (UInt16)dest.SegmentCount);
            for (int i = 0; i < dest.SegmentCount; i++)
            {
                // Read segment type and Size from temp value;
                switch (dest.FileVersion & 0xFF)
                {
                    case IS2_FILE_VER1:
                        rawSegmentType = (UInt32)reader.ReadUInt16();
                        break;
                    case IS2_FILE_VER2:
                        rawSegmentType = reader.ReadUInt32();
                        break;
                    default:
                        segmentType = SegmentTypes.ST_NONE;
                        rawSegmentType = (UInt32)segmentType;
                        break;
                }
                segmentType = (SegmentTypes)(Int32)rawSegmentType;
                size = reader.ReadUInt32();
                // See #83761 -> MagicEye SRs around recovery from malformed is2 segment table
                if ((segmentType == SegmentTypes.ST_NONE) && (size > 0x0))
                {
                    err = ErrorCodes.LIB_ERR_INVALID_DATA;
                    break;
                }
                // Padding moves the running offset without creating a descriptor. The values are
                // unsigned, so a sum smaller than the old offset means it wrapped. For example,
                // 0xFFFFFF00 + 0x200 gives 0x100, which is flagged.
                if (SegmentTypes.ST_PADDING == segmentType)
                {
                    // Assumes type to be legal, size is not - returned value represents checking for overflow around oversized entities
                    if ((calculatedOffset + size <= 0) || (calculatedOffset + size < calculatedOffset))
                    {
                        err = ErrorCodes.LIB_ERR_INVALID_DATA;  // CIP-34541 - dynamically inserted segments can confuse already-corrupted Stage III file repair!
                        break;
                    }
                    calculatedOffset += size;
                }
                // Only real segments get a descriptor. The descriptor records the current offset,
                // then the offset moves by the segment size.
                if ((size > 0) && (SegmentTypes.ST_PADDING != segmentType) && (SegmentTypes.ST_NONE != segmentType))
                {
                    if (!DataSegment.IsLoadableSegmentSize((Int32)size))
                    {
                        err = ErrorCodes.LIB_ERR_INVALID_DATA;
                        break;
                    }

                    prevSegOffset = calculatedOffset;

                    SegmentDescriptor newEntry = SegmentDescriptor.New(rawSegmentType, (Int32)calculatedOffset, (Int32)size);
                    if (newEntry == null)
                    {
                        err = ErrorCodes.LIB_ERR_NOT_ENOUGH_MEMORY;
                        break;
                    }
                    // Despite its name, this accumulates the total payload size of all real
                    // segments. Being unsigned, it can only fail the check by wrapping to exactly
                    // zero.
                    prevSegSize += size;
                    if (prevSegSize <= 0)
                    {
                        prevSegSize = 0;
                        err = ErrorCodes.LIB_ERR_INVALID_DATA;  // CIP-34541 - dynamically inserted segments can confuse already-corrupted Stage III file repair!
                        break;
                    }
                    calculatedOffset += size;
                    // Repeats the wrap check for the offset after a real segment, comparing it
                    // with that segment's start.
                    if ((calculatedOffset <= 0) || (calculatedOffset < prevSegOffset))
                    {
                        err = ErrorCodes.LIB_ERR_INVALID_DATA;  // CIP-34541 - dynamically inserted segments can confuse already-corrupted Stage III file repair!
                        break;
                    }

                    segmentDescriptors.Add(newEntry);
                }
            }

            // A table with no real segments, or whose sizes sum to zero, is reported as invalid,
            // but the header and any descriptors are still returned.
            if ((segmentDescriptors.Count <= 0) || (prevSegSize <= 0))
            {
                // See #83761 -> MagicEye SRs around recovery from malformed is2 segment table
                err = ErrorCodes.LIB_ERR_INVALID_DATA;
            }
            return dest;
        }

        /// <summary>
        /// This is the entry count from the header. It can exceed the number of descriptors because
        /// padding, empty and rejected entries are left out.
        /// </summary>
        public UInt32 SegmentCount
        {
            get { return _segmentCount; }
            set { _segmentCount = value; }
        }

        public UInt16 MagicNumber
        {
            get { return _magicNumber; }
        }

        public UInt16 FileVersion
        {
            get { return _fileVersion; }
        }

        public int CameraFamily
        {
            get { return _cameraFamily; }
        }

        public byte[] IS2FileSignature
        {
            get { return _is2FileSignature; }
            set { _is2FileSignature = value; }
        }

        public byte[] IRImageSignature
        {
            get { return _irImageSignature; }
            set { _irImageSignature = value; }
        }

        public bool LittleEndianEncoding
        {
            get { return _littleEndianEncoding; }
        }

        // Utility Methods
        private int GetSegmentTableEntrySize(UInt16 fileVersion)
        {
            int result = 0;
            switch (fileVersion)
            {
                case IS2_FILE_VER1:
                    result = IS2_SEGMENT_TABLE_ENTRY_SIZE_V1;
                    break;
                case IS2_FILE_VER2:
                    result = IS2_SEGMENT_TABLE_ENTRY_SIZE_V2;
                    break;
                default:
                    break;
            }
            return result;
        }

        /// <summary>
        /// Falls back to the version-1 size for an unrecognized version.
        /// </summary>
        private UInt32 GetFileHeaderSize(UInt16 fileVersion)
        {
            UInt32 result;
            switch (fileVersion)
            {
                case IS2_FILE_VER1:
                    result = IS2_FILE_VER1_FIXED_HEADER_SIZE;
                    break;
                case IS2_FILE_VER2:
                    result = IS2_FILE_VER2_FIXED_HEADER_SIZE;
                    break;
                default:
                    result = IS2_FILE_VER1_FIXED_HEADER_SIZE;
                    break;
            }
            return result;
        }

        private int GetSegmentTableSize(UInt16 fileVersion, UInt16 numSegments)
        {
            var szEntry = GetSegmentTableEntrySize(fileVersion);
            return numSegments * szEntry;
        }

        /// <summary>
        /// Falls back to the version-1 offset for an unrecognized version, like GetFileHeaderSize.
        /// </summary>
        private UInt32 GetSegmentTableOffset(UInt16 fileVersion)
        {
            UInt32 result;
            switch (fileVersion)
            {
                case IS2_FILE_VER1:
                    result = IS2_SEGMENT_TABLE_FILE_VER1_OFFSET;
                    break;
                case IS2_FILE_VER2:
                    result = IS2_SEGMENT_TABLE_FILE_VER2_OFFSET;
                    break;
                default:
                    result = IS2_SEGMENT_TABLE_FILE_VER1_OFFSET;
                    break;
            }
            return result;
        }

    }


    /// <summary>
    /// One segment table entry: its type (both enum and raw 32-bit value), where its bytes sit in
    /// the file, a separate save position and an optional attached DataSegment.
    /// </summary>
    public class SegmentDescriptor
    {
        private SegmentTypes _type;
        private UInt32 _type_Raw;
        private Int32 _fileSize;
        private Int32 _fileOffset;

        private Int32 _saveFileSize;
        private Int32 _saveFileOffset;

        private DataSegment _segmentObj;

        private bool _inMemoryOnly;

        protected SegmentDescriptor() { }

        /// <summary>
        /// Types none and padding, or a size or offset not above zero, set both file fields to 0.
        /// The save copies keep the values passed in. For example, offset 0 and size 100 give
        /// FileSize 0 but a save size of 100.
        /// </summary>
        protected SegmentDescriptor(UInt32 segmentType_RawValue, Int32 fileOffset, Int32 fileSize)
        {
            this._type_Raw = segmentType_RawValue;
            this._type = (SegmentTypes)(Int32)this._type_Raw;
            this._fileSize = fileSize;
            this._fileOffset = fileOffset;
            this._saveFileSize = fileSize;
            this._saveFileOffset = fileOffset;
            this._segmentObj = null;
            this._inMemoryOnly = false;

            if ((!this.IsValid()) || (!this.HasFileInfo()))
            {
                this._fileSize = this._fileOffset = 0;
            }
        }

        public SegmentTypes SegmentType
        {
            get { return _type; }
        }

        public UInt32 SegmentType_Raw
        {
            get { return _type_Raw; }
        }

        public Int32 FileSize
        {
            get { return _fileSize; }
            set { _fileSize = value; }
        }

        public Int32 FileOffset
        {
            get { return _fileOffset; }
            set { _fileOffset = value; }
        }

        public bool InMemoryOnly
        {
            get { return _inMemoryOnly; }
            set { _inMemoryOnly = value; }
        }

        /// <summary>
        /// Flag indicating if this represents a valid segment of a known/unknown type
        /// </summary>
        /// <returns></returns>
        public bool IsValid()
        {
            switch (_type)
            {
                case SegmentTypes.ST_NONE:
                case SegmentTypes.ST_PADDING:
                    return false;
                default:
                    break;
            }
            return true;
        }

        /// <summary>
        /// Both size and offset must be positive. A segment at offset 0 counts as having no file
        /// location, which cannot clash with real data because the header comes first.
        /// </summary>
        public bool HasFileInfo()
        {
            return ((_fileSize > 0) && (_fileOffset > 0));
        }

        public bool HasSegmentObj()
        {
            return (_segmentObj != null);
        }

        /// <summary>
        /// True for a located segment of a real type that has no DataSegment attached.
        /// </summary>
        public bool IsUnrecognized
        {
            get
            {
                return IsValid() && HasFileInfo() && !HasSegmentObj();
            }
        }

        private void SetSaveFilePos(Int32 offset, Int32 size)
        {
            _saveFileOffset = offset;
            _saveFileSize = size;
        }

        /// <summary>
        /// The assigned segment's type must match this descriptor's, or ArgumentOutOfRangeException
        /// is thrown. Assigning null throws when value.SegmentType is read, so a segment cannot be
        /// detached this way.
        /// </summary>
        public DataSegment SegmentObj
        {
            get { return _segmentObj; }
            set
            {
                if (value.SegmentType != _type)
                    throw new ArgumentOutOfRangeException();
                _segmentObj = value;
            }
        }

        public static SegmentDescriptor New(UInt32 segmentType_RawValue, Int32 fileOffset, Int32 fileSize)
        {
            return new SegmentDescriptor(segmentType_RawValue, fileOffset, fileSize);
        }

        /// <summary>
        /// Factory class method for DeepClone
        /// </summary>
        /// <param name="instance">Object to be cloned</param>
        /// <returns>Cloned copy of Object instance</returns>
        public static object DeepClone(object instance)
        {
            SegmentDescriptor val = null;
            SegmentDescriptor src = (SegmentDescriptor)instance;
            if (src != null)
            {
                val = new SegmentDescriptor();
                val._type = src._type;
                val._type_Raw = src._type_Raw;
                val._fileSize = src._fileSize;
                val._fileOffset = src._fileOffset;
                val._saveFileSize = src._saveFileSize;
                val._saveFileOffset = src._saveFileOffset;
                val._segmentObj = (src._segmentObj != null) ? (DataSegment)src._segmentObj.DeepClone() : null;
                val._inMemoryOnly = src._inMemoryOnly;
            }
            return val;
        }
    }
}
