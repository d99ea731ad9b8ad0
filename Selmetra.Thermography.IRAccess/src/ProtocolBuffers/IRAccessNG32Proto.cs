/*
 * Declares protobuf-net message contracts for imager description, version, serial number,
 * calibration date, image timestamp, audio capability and presentation flags, plus static helpers
 * for user-defined markers. The helpers treat USER_DEFINED_MARKER_WRAPPER as a one-of container.
 * WrapMarker fills exactly one shape field, and the three lookup helpers probe the shapes in the
 * same fixed order: point, rectangle, ellipse, line, polygon. The stock factories build markers
 * with placeholder coordinates and temperatures and a fresh GUID, which GetMarkerIDKey turns into
 * a key. The message classes only store values and keep an extension object for fields this
 * contract does not know.
 */
using System;
using System.ComponentModel;
using System.Drawing.Imaging;
namespace Selmetra.Thermography.IRAccess.ProtocolBuffers
{
    /// <summary>
    /// Stateless static helpers, so they can be called from any thread without setup; none of them
    /// checks its argument for null, so a null wrapper or characteristics object throws
    /// NullReferenceException on first field access.
    /// </summary>
    public class GProtoHelpers
    {
        /// <summary>
        /// Returns the first non-null shape in the order point, rectangle, ellipse, line, polygon,
        /// typed as object so callers must test the runtime type. If a wrapper carries both a point
        /// and a line, only the point comes back, so the order here must stay in step with
        /// GetMarkerCharacteristics and GetMarkerGroupName.
        /// </summary>
        public static object UnwrapMarker(USER_DEFINED_MARKER_WRAPPER w)
        {
            object marker = null;
            // Each branch is reached only when every earlier shape is null, which makes this a
            // priority chain rather than a set of independent checks.
            if (w.markerPoint != null)
            {
                marker = w.markerPoint;
            } else
            {
                if (w.markerRectangle != null)
                {
                    marker = w.markerRectangle;
                } else
                {
                    if (w.markerEllipse != null)
                    {
                        marker = w.markerEllipse;
                    } else
                    {
                        if (w.markerLine != null)
                        {
                            marker = w.markerLine;
                        } else
                        {
                            // Polygon is the last shape checked, so marker stays null when the
                            // wrapper carries no shape at all.
                            if (w.markerPolygon != null)
                            {
                                // This will be null if nothing is set                                                   
                                marker = w.markerPolygon;
                            }
                        }
                    }
                }
            }
            return marker;
        }

        /// <summary>
        /// Each overload sets a single shape field, so UnwrapMarker on the result returns the same
        /// object that was passed in. Passing a null shape yields a wrapper with nothing set, for
        /// which UnwrapMarker returns null and GetMarkerGroupName returns an empty string.
        /// </summary>
        public static USER_DEFINED_MARKER_WRAPPER WrapMarker(USER_DEFINED_MARKER_POINT m)
        {
            USER_DEFINED_MARKER_WRAPPER w = new USER_DEFINED_MARKER_WRAPPER { markerPoint = m };
            return w;
        }

        /// <summary>
        /// Chosen by the static type of the argument; a bare null literal would match every
        /// overload and not compile without a cast.
        /// </summary>
        public static USER_DEFINED_MARKER_WRAPPER WrapMarker (USER_DEFINED_MARKER_RECTANGLE m)
        {
            USER_DEFINED_MARKER_WRAPPER w = new USER_DEFINED_MARKER_WRAPPER { markerRectangle = m };
            return w;
        }

        public static USER_DEFINED_MARKER_WRAPPER WrapMarker(USER_DEFINED_MARKER_POINT_ELLIPSE m)
        {
            USER_DEFINED_MARKER_WRAPPER w = new USER_DEFINED_MARKER_WRAPPER { markerEllipse = m };
            return w;
        }

        public static USER_DEFINED_MARKER_WRAPPER WrapMarker(USER_DEFINED_MARKER_POINT_LINE m)
        {
            USER_DEFINED_MARKER_WRAPPER w = new USER_DEFINED_MARKER_WRAPPER { markerLine = m };
            return w;
        }

        public static USER_DEFINED_MARKER_WRAPPER WrapMarker(USER_DEFINED_MARKER_POINT_POLYGON m)
        {
            USER_DEFINED_MARKER_WRAPPER w = new USER_DEFINED_MARKER_WRAPPER { markerPolygon = m };
            return w;
        }

        /// <summary>
        /// Walks the same priority chain as UnwrapMarker and returns the characteristics object of
        /// the winning shape itself, not a copy, so edits to the result change the marker.
        /// </summary>
        public static MARKER_COMMON_CHARACTERISTICS GetMarkerCharacteristics(USER_DEFINED_MARKER_WRAPPER w)
        {
            // Stays null when no shape is set, and is also null when the selected shape has no
            // characteristics assigned; callers cannot tell these two cases apart from the return
            // value.
            MARKER_COMMON_CHARACTERISTICS res = null;

            if (w.markerPoint != null)
            {
                res = w.markerPoint.characteristics;
            } else
            {
                if (w.markerRectangle != null)
                {
                    res = w.markerRectangle.characteristics;
                } else
                {
                    if (w.markerEllipse != null)
                    {
                        res = w.markerEllipse.characteristics;
                    } else
                    {
                        if (w.markerLine != null)
                        {
                            res = w.markerLine.characteristics;
                        } else
                        {
                            if (w.markerPolygon != null)
                            {
                                res = w.markerPolygon.characteristics;
                            }
                        }
                    }
                }
            }

            return res;
        }

        /// <summary>
        /// Maps the first non-null shape, in the shared priority order, to a fixed plural group
        /// label.
        /// </summary>
        public static string GetMarkerGroupName(USER_DEFINED_MARKER_WRAPPER w)
        {
            // Returned unchanged when the wrapper holds no shape, so an empty string, not null,
            // signals an empty wrapper.
            string res = string.Empty;

            if (w.markerPoint != null)
            {
                res = "Points";
            } else
            {
                if (w.markerRectangle != null)
                {
                    res = "Rectangles";
                } else
                {
                    if (w.markerEllipse != null)
                    {
                        res = "Ellipses";
                    } else
                    {
                        if (w.markerLine != null)
                        {
                            res = "Lines";
                        } else
                        {
                            if (w.markerPolygon != null)
                            {
                                res = "Polygons";
                            }
                        }
                    }
                }
            }
            return res;
        }

        /// <summary>
        /// Builds a key from the marker's unique ID plus a fixed suffix. It writes to its argument:
        /// an ID that is null or empty is replaced by a new GUID, so later calls on the same object
        /// return the same key and the new ID stays with the marker.
        /// </summary>
        public static string GetMarkerIDKey (MARKER_COMMON_CHARACTERISTICS c)
        {
            if (string.IsNullOrEmpty(c.uniqueIDString))
            {
                // Guid.ToString() with no format gives the 36-character hyphenated form, for
                // example 8-4-4-4-12 hex digits.
                c.uniqueIDString = System.Guid.NewGuid().ToString();
            }

            // With a 36-character GUID the key is 36 + 7 = 43 characters long.
            return c.uniqueIDString + ".gpbenc";
        }

        /// <summary>
        /// Factory for a point marker that has no position yet and carries stock characteristics
        /// with their own fresh unique ID.
        /// </summary>
        public static USER_DEFINED_MARKER_POINT CreateStockPoint ()
        {
            USER_DEFINED_MARKER_POINT received = new USER_DEFINED_MARKER_POINT();

            // The pixel index is a new object, so changing it on one stock point does not affect
            // another.
            received.markerPixelIndex = new PointStructure();
            // Chained assignment sets Y to -1 first, then X to the same value, leaving the point
            // at (-1, -1), which lies outside any zero-based pixel grid.
            received.markerPixelIndex.X = received.markerPixelIndex.Y = -1;

            // Each call generates a new GUID through CreateStockCharacteristics, so two stock
            // markers never share an ID key.
            received.characteristics = CreateStockCharacteristics();

            return received;
        }

        /// <summary>
        /// Factory for a rectangle marker whose upper-left and lower-right corners both start at
        /// (-1, -1), each in its own PointStructure instance.
        /// </summary>
        public static USER_DEFINED_MARKER_RECTANGLE CreateStockRectangle ()
        {
            USER_DEFINED_MARKER_RECTANGLE received = new USER_DEFINED_MARKER_RECTANGLE();
            received.markerPixelIndexUL = new PointStructure();
            received.markerPixelIndexUL.X = received.markerPixelIndexUL.Y = -1;
            received.markerPixelIndexLR = new PointStructure();
            received.markerPixelIndexLR.X = received.markerPixelIndexLR.Y = -1;
            // Characteristics come from the same factory as points, so rectangles and points start
            // with identical placeholder values apart from the GUID.
            received.characteristics = CreateStockCharacteristics();
            return received;
        }

        /// <summary>
        /// Used by various created markers.
        /// </summary>
        public static MARKER_COMMON_CHARACTERISTICS CreateStockCharacteristics ()
        {
            // Fills every field read by the marker helpers so that a freshly created marker never
            // has a null name, XML string or ID.
            MARKER_COMMON_CHARACTERISTICS received = new MARKER_COMMON_CHARACTERISTICS();
            received.markerName = received.annotationsXML = string.Empty;
            received.markerEnabledFlag = true;
            received.useImageEBT = true;
            // A new GUID on every call; GetMarkerIDKey keeps this value because it is non-empty.
            received.uniqueIDString = System.Guid.NewGuid().ToString();

            // -274 is below absolute zero on the Celsius scale, so no real reading can equal it,
            // and average, minimum, maximum and background all start at that same value.
            received.markerTempC_Average = -274f;
            received.markerTempC_Min = -274f;
            received.markerTempC_Max = -274f;
            // Emissivity starts at 0 and transmission at 1; these two use plain numeric starting
            // values rather than the -274 placeholder.
            received.markerEmissivity = 0f;
            received.markerBackgroundTempC = -274f;
            received.markerTransmission = 1f;

            // The XML string fields start as empty strings, not null.
            received.presentationSettingsXML = string.Empty;
            received.annotationsXML = string.Empty;

            return received;
        }

    }

    /// <summary>
    /// protobuf-net contract of three required signed integers; the Serializable attribute also
    /// allows the older .NET runtime serializers to handle the type. Field numbers 1 to 3 identify
    /// the values on the wire, so renumbering them breaks reading of data already encoded.
    /// </summary>
    [global::System.Serializable, global::ProtoBuf.ProtoContract(Name = @"VERSION_DATA_VGPB")]
    public class VERSION_DATA_VGPB : global::ProtoBuf.IExtensible
    {
        private int _versionMajor;
        /// <summary>
        /// ZigZag maps signed values to unsigned before varint encoding, for example 0 to 0, -1 to
        /// 1 and 1 to 2, so small negative numbers take one byte instead of ten. IsRequired makes
        /// protobuf-net write the field even when it holds 0.
        /// </summary>
        [global::ProtoBuf.ProtoMember(1, IsRequired = true, Name = @"versionMajor", DataFormat = global::ProtoBuf.DataFormat.ZigZag)]
        public int versionMajor
        {
            get { return _versionMajor; }
            set { _versionMajor = value; }
        }
        private int _versionMid;
        [global::ProtoBuf.ProtoMember(2, IsRequired = true, Name = @"versionMid", DataFormat = global::ProtoBuf.DataFormat.ZigZag)]
        public int versionMid
        {
            get { return _versionMid; }
            set { _versionMid = value; }
        }
        private int _versionMin;
        [global::ProtoBuf.ProtoMember(3, IsRequired = true, Name = @"versionMin", DataFormat = global::ProtoBuf.DataFormat.ZigZag)]
        public int versionMin
        {
            get { return _versionMin; }
            set { _versionMin = value; }
        }
        /// <summary>
        /// Filled lazily by protobuf-net with fields that are not declared in this class, so they
        /// are written back out again when the object is re-serialized.
        /// </summary>
        private global::ProtoBuf.IExtension extensionObject;
        /// <summary>
        /// Explicit interface implementation: the extension object is reachable only through an
        /// IExtensible reference. Extensible.GetExtensionObject creates the store only when
        /// createIfMissing is true.
        /// </summary>
        global::ProtoBuf.IExtension global::ProtoBuf.IExtensible.GetExtensionObject(bool createIfMissing)
        { return global::ProtoBuf.Extensible.GetExtensionObject(ref extensionObject, createIfMissing); }
    }

    /// <summary>
    /// Three required signed integers under field numbers 1 to 3, all ZigZag encoded; the class
    /// does not check that month or year fall in any range.
    /// </summary>
    [global::System.Serializable, global::ProtoBuf.ProtoContract(Name = @"TI_SERIAL_NUMBER")]
    public class TI_SERIAL_NUMBER : global::ProtoBuf.IExtensible
    {
        private int _sequence;
        [global::ProtoBuf.ProtoMember(1, IsRequired = true, Name = @"sequence", DataFormat = global::ProtoBuf.DataFormat.ZigZag)]
        public int sequence
        {
            get { return _sequence; }
            set { _sequence = value; }
        }
        private int _month;
        [global::ProtoBuf.ProtoMember(2, IsRequired = true, Name = @"month", DataFormat = global::ProtoBuf.DataFormat.ZigZag)]
        public int month
        {
            get { return _month; }
            set { _month = value; }
        }
        /// <summary>
        /// A four-digit year such as 2000 becomes 4000 after ZigZag and needs two varint bytes.
        /// </summary>
        private int _year4Digits;
        [global::ProtoBuf.ProtoMember(3, IsRequired = true, Name = @"year4Digits", DataFormat = global::ProtoBuf.DataFormat.ZigZag)]
        public int year4Digits
        {
            get { return _year4Digits; }
            set { _year4Digits = value; }
        }
        private global::ProtoBuf.IExtension extensionObject;
        global::ProtoBuf.IExtension global::ProtoBuf.IExtensible.GetExtensionObject(bool createIfMissing)
        { return global::ProtoBuf.Extensible.GetExtensionObject(ref extensionObject, createIfMissing); }
    }

    /// <summary>
    /// Four required ZigZag integers; the class stores them as given and does not check them
    /// against a calendar.
    /// </summary>
    [global::System.Serializable, global::ProtoBuf.ProtoContract(Name = @"CALIBRATION_DATE")]
    public class CALIBRATION_DATE : global::ProtoBuf.IExtensible
    {
        private int _calibrationYear4Digits;
        [global::ProtoBuf.ProtoMember(1, IsRequired = true, Name = @"calibrationYear4Digits", DataFormat = global::ProtoBuf.DataFormat.ZigZag)]
        public int calibrationYear4Digits
        {
            get { return _calibrationYear4Digits; }
            set { _calibrationYear4Digits = value; }
        }
        private int _calibrationMonth;
        [global::ProtoBuf.ProtoMember(2, IsRequired = true, Name = @"calibrationMonth", DataFormat = global::ProtoBuf.DataFormat.ZigZag)]
        public int calibrationMonth
        {
            get { return _calibrationMonth; }
            set { _calibrationMonth = value; }
        }
        private int _calibrationDay;
        [global::ProtoBuf.ProtoMember(3, IsRequired = true, Name = @"calibrationDay", DataFormat = global::ProtoBuf.DataFormat.ZigZag)]
        public int calibrationDay
        {
            get { return _calibrationDay; }
            set { _calibrationDay = value; }
        }
        /// <summary>
        /// Field 4 sits after the three date parts, so its number must stay 4 for existing encoded
        /// data to decode.
        /// </summary>
        private int _calibrationRun;
        [global::ProtoBuf.ProtoMember(4, IsRequired = true, Name = @"calibrationRun", DataFormat = global::ProtoBuf.DataFormat.ZigZag)]
        public int calibrationRun
        {
            get { return _calibrationRun; }
            set { _calibrationRun = value; }
        }
        private global::ProtoBuf.IExtension extensionObject;
        global::ProtoBuf.IExtension global::ProtoBuf.IExtensible.GetExtensionObject(bool createIfMissing)
        { return global::ProtoBuf.Extensible.GetExtensionObject(ref extensionObject, createIfMissing); }
    }

    /// <summary>
    /// Timestamp split into a day offset in milliseconds plus day, month and year, each a required
    /// ZigZag integer.
    /// </summary>
    [global::System.Serializable, global::ProtoBuf.ProtoContract(Name = @"THERMAL_IMAGE_DATE_TIME")]
    public class THERMAL_IMAGE_DATE_TIME : global::ProtoBuf.IExtensible
    {
        /// <summary>
        /// A full day is 86,400,000 ms, well inside int's 2,147,483,647 limit. ZigZag doubles a
        /// positive value to 172,800,000, which is under 2^28 and so fits in four varint bytes.
        /// </summary>
        private int _millisecondsSinceStartOfTheDay;
        [global::ProtoBuf.ProtoMember(1, IsRequired = true, Name = @"millisecondsSinceStartOfTheDay", DataFormat = global::ProtoBuf.DataFormat.ZigZag)]
        public int millisecondsSinceStartOfTheDay
        {
            get { return _millisecondsSinceStartOfTheDay; }
            set { _millisecondsSinceStartOfTheDay = value; }
        }
        private int _day;
        [global::ProtoBuf.ProtoMember(2, IsRequired = true, Name = @"day", DataFormat = global::ProtoBuf.DataFormat.ZigZag)]
        public int day
        {
            get { return _day; }
            set { _day = value; }
        }
        private int _month;
        [global::ProtoBuf.ProtoMember(3, IsRequired = true, Name = @"month", DataFormat = global::ProtoBuf.DataFormat.ZigZag)]
        public int month
        {
            get { return _month; }
            set { _month = value; }
        }
        private int _year4Digits;
        [global::ProtoBuf.ProtoMember(4, IsRequired = true, Name = @"year4Digits", DataFormat = global::ProtoBuf.DataFormat.ZigZag)]
        public int year4Digits
        {
            get { return _year4Digits; }
            set { _year4Digits = value; }
        }
        private global::ProtoBuf.IExtension extensionObject;
        global::ProtoBuf.IExtension global::ProtoBuf.IExtensible.GetExtensionObject(bool createIfMissing)
        { return global::ProtoBuf.Extensible.GetExtensionObject(ref extensionObject, createIfMissing); }
    }

    /// <summary>
    /// Pairs a duration in seconds with an enum format, both required.
    /// </summary>
    [global::System.Serializable, global::ProtoBuf.ProtoContract(Name = @"AUDIO_CAPABILITY_DATA_VGPB")]
    public class AUDIO_CAPABILITY_DATA_VGPB : global::ProtoBuf.IExtensible
    {
        private int _maxInCameraAudioDurationSecs;
        [global::ProtoBuf.ProtoMember(1, IsRequired = true, Name = @"maxInCameraAudioDurationSecs", DataFormat = global::ProtoBuf.DataFormat.ZigZag)]
        public int maxInCameraAudioDurationSecs
        {
            get { return _maxInCameraAudioDurationSecs; }
            set { _maxInCameraAudioDurationSecs = value; }
        }
        private AUDIO_DATA_FORMAT _audioDataFormat;
        /// <summary>
        /// Enums use TwosComplement, a plain varint of the value, so a negative enum member would
        /// cost ten bytes on the wire, unlike ZigZag.
        /// </summary>
        [global::ProtoBuf.ProtoMember(2, IsRequired = true, Name = @"audioDataFormat", DataFormat = global::ProtoBuf.DataFormat.TwosComplement)]
        public AUDIO_DATA_FORMAT audioDataFormat
        {
            get { return _audioDataFormat; }
            set { _audioDataFormat = value; }
        }
        private global::ProtoBuf.IExtension extensionObject;
        global::ProtoBuf.IExtension global::ProtoBuf.IExtensible.GetExtensionObject(bool createIfMissing)
        { return global::ProtoBuf.Extensible.GetExtensionObject(ref extensionObject, createIfMissing); }
    }

    /// <summary>
    /// Large required description of the imager. Fields 1 to 25 are always written; fields 26 to 28
    /// are optional and fall back to their declared defaults when absent. Three fields hold nested
    /// messages.
    /// </summary>
    [global::System.Serializable, global::ProtoBuf.ProtoContract(Name = @"THERMAL_IMAGER_INFO_DATA_GPB")]
    public class THERMAL_IMAGER_INFO_DATA_GPB : global::ProtoBuf.IExtensible
    {
        private TI_FAMILY _cameraFamily;
        [global::ProtoBuf.ProtoMember(1, IsRequired = true, Name = @"cameraFamily", DataFormat = global::ProtoBuf.DataFormat.TwosComplement)]
        public TI_FAMILY cameraFamily
        {
            get { return _cameraFamily; }
            set { _cameraFamily = value; }
        }
        private int _cameraModelNumber;
        [global::ProtoBuf.ProtoMember(2, IsRequired = true, Name = @"cameraModelNumber", DataFormat = global::ProtoBuf.DataFormat.ZigZag)]
        public int cameraModelNumber
        {
            get { return _cameraModelNumber; }
            set { _cameraModelNumber = value; }
        }
        private int _cameraCapabilityFlags;
        /// <summary>
        /// Stored as a plain int; the class gives no meaning to individual bits.
        /// </summary>
        [global::ProtoBuf.ProtoMember(3, IsRequired = true, Name = @"cameraCapabilityFlags", DataFormat = global::ProtoBuf.DataFormat.ZigZag)]
        public int cameraCapabilityFlags
        {
            get { return _cameraCapabilityFlags; }
            set { _cameraCapabilityFlags = value; }
        }
        private int _endUserPresentationWidth;
        [global::ProtoBuf.ProtoMember(4, IsRequired = true, Name = @"endUserPresentationWidth", DataFormat = global::ProtoBuf.DataFormat.ZigZag)]
        public int endUserPresentationWidth
        {
            get { return _endUserPresentationWidth; }
            set { _endUserPresentationWidth = value; }
        }
        private int _endUserPresentationHeight;
        [global::ProtoBuf.ProtoMember(5, IsRequired = true, Name = @"endUserPresentationHeight", DataFormat = global::ProtoBuf.DataFormat.ZigZag)]
        public int endUserPresentationHeight
        {
            get { return _endUserPresentationHeight; }
            set { _endUserPresentationHeight = value; }
        }
        private ENCODING_ENDIANNESS _thermalImagerEndianness;
        /// <summary>
        /// Enum field, encoded with TwosComplement like the other enum members of this contract.
        /// </summary>
        [global::ProtoBuf.ProtoMember(6, IsRequired = true, Name = @"thermalImagerEndianness", DataFormat = global::ProtoBuf.DataFormat.TwosComplement)]
        public ENCODING_ENDIANNESS thermalImagerEndianness
        {
            get { return _thermalImagerEndianness; }
            set { _thermalImagerEndianness = value; }
        }
        private int _thermalImagerThumbnailWidth;
        [global::ProtoBuf.ProtoMember(7, IsRequired = true, Name = @"thermalImagerThumbnailWidth", DataFormat = global::ProtoBuf.DataFormat.ZigZag)]
        public int thermalImagerThumbnailWidth
        {
            get { return _thermalImagerThumbnailWidth; }
            set { _thermalImagerThumbnailWidth = value; }
        }
        private int _thermalImagerThumbnailHeight;
        [global::ProtoBuf.ProtoMember(8, IsRequired = true, Name = @"thermalImagerThumbnailHeight", DataFormat = global::ProtoBuf.DataFormat.ZigZag)]
        public int thermalImagerThumbnailHeight
        {
            get { return _thermalImagerThumbnailHeight; }
            set { _thermalImagerThumbnailHeight = value; }
        }
        private THUMBNAIL_DATA_FORMAT _thermalImagerThumbnailFormat;
        [global::ProtoBuf.ProtoMember(9, IsRequired = true, Name = @"thermalImagerThumbnailFormat", DataFormat = global::ProtoBuf.DataFormat.TwosComplement)]
        public THUMBNAIL_DATA_FORMAT thermalImagerThumbnailFormat
        {
            get { return _thermalImagerThumbnailFormat; }
            set { _thermalImagerThumbnailFormat = value; }
        }
        private int _irSensorWidth;
        [global::ProtoBuf.ProtoMember(10, IsRequired = true, Name = @"irSensorWidth", DataFormat = global::ProtoBuf.DataFormat.ZigZag)]
        public int irSensorWidth
        {
            get { return _irSensorWidth; }
            set { _irSensorWidth = value; }
        }
        private int _irSensorHeight;
        [global::ProtoBuf.ProtoMember(11, IsRequired = true, Name = @"irSensorHeight", DataFormat = global::ProtoBuf.DataFormat.ZigZag)]
        public int irSensorHeight
        {
            get { return _irSensorHeight; }
            set { _irSensorHeight = value; }
        }
        private int _vlSensorWidth;
        [global::ProtoBuf.ProtoMember(12, IsRequired = true, Name = @"vlSensorWidth", DataFormat = global::ProtoBuf.DataFormat.ZigZag)]
        public int vlSensorWidth
        {
            get { return _vlSensorWidth; }
            set { _vlSensorWidth = value; }
        }
        private int _vlSensorHeight;
        [global::ProtoBuf.ProtoMember(13, IsRequired = true, Name = @"vlSensorHeight", DataFormat = global::ProtoBuf.DataFormat.ZigZag)]
        public int vlSensorHeight
        {
            get { return _vlSensorHeight; }
            set { _vlSensorHeight = value; }
        }
        private int _minimumCenterBoxWidth;
        [global::ProtoBuf.ProtoMember(14, IsRequired = true, Name = @"minimumCenterBoxWidth", DataFormat = global::ProtoBuf.DataFormat.ZigZag)]
        public int minimumCenterBoxWidth
        {
            get { return _minimumCenterBoxWidth; }
            set { _minimumCenterBoxWidth = value; }
        }
        private int _minimumCenterBoxHeight;
        [global::ProtoBuf.ProtoMember(15, IsRequired = true, Name = @"minimumCenterBoxHeight", DataFormat = global::ProtoBuf.DataFormat.ZigZag)]
        public int minimumCenterBoxHeight
        {
            get { return _minimumCenterBoxHeight; }
            set { _minimumCenterBoxHeight = value; }
        }
        private int _maximumCenterBoxWidth;
        [global::ProtoBuf.ProtoMember(16, IsRequired = true, Name = @"maximumCenterBoxWidth", DataFormat = global::ProtoBuf.DataFormat.ZigZag)]
        public int maximumCenterBoxWidth
        {
            get { return _maximumCenterBoxWidth; }
            set { _maximumCenterBoxWidth = value; }
        }
        private int _maximumCenterBoxHeight;
        [global::ProtoBuf.ProtoMember(17, IsRequired = true, Name = @"maximumCenterBoxHeight", DataFormat = global::ProtoBuf.DataFormat.ZigZag)]
        public int maximumCenterBoxHeight
        {
            get { return _maximumCenterBoxHeight; }
            set { _maximumCenterBoxHeight = value; }
        }
        private int _centerPointPixelIndex;
        [global::ProtoBuf.ProtoMember(18, IsRequired = true, Name = @"centerPointPixelIndex", DataFormat = global::ProtoBuf.DataFormat.ZigZag)]
        public int centerPointPixelIndex
        {
            get { return _centerPointPixelIndex; }
            set { _centerPointPixelIndex = value; }
        }
        private int _numCenterPointPixels;
        [global::ProtoBuf.ProtoMember(19, IsRequired = true, Name = @"numCenterPointPixels", DataFormat = global::ProtoBuf.DataFormat.ZigZag)]
        public int numCenterPointPixels
        {
            get { return _numCenterPointPixels; }
            set { _numCenterPointPixels = value; }
        }
        private CALIBRATION_DATE _cameraCalibrationDate;
        /// <summary>
        /// DataFormat.Default on a class-typed member makes protobuf-net write the nested message
        /// as a length-prefixed block.
        /// </summary>
        [global::ProtoBuf.ProtoMember(20, IsRequired = true, Name = @"cameraCalibrationDate", DataFormat = global::ProtoBuf.DataFormat.Default)]
        public CALIBRATION_DATE cameraCalibrationDate
        {
            get { return _cameraCalibrationDate; }
            set { _cameraCalibrationDate = value; }
        }
        private VERSION_DATA_VGPB _softwareVersion;
        [global::ProtoBuf.ProtoMember(21, IsRequired = true, Name = @"softwareVersion", DataFormat = global::ProtoBuf.DataFormat.Default)]
        public VERSION_DATA_VGPB softwareVersion
        {
            get { return _softwareVersion; }
            set { _softwareVersion = value; }
        }
        /// <summary>
        /// The property accepts any string; nothing here limits its length to the number in its
        /// name.
        /// </summary>
        private string _companyName32Chars;
        [global::ProtoBuf.ProtoMember(22, IsRequired = true, Name = @"companyName32Chars", DataFormat = global::ProtoBuf.DataFormat.Default)]
        public string companyName32Chars
        {
            get { return _companyName32Chars; }
            set { _companyName32Chars = value; }
        }
        private string _cameraSerialNumber32Chars;
        [global::ProtoBuf.ProtoMember(23, IsRequired = true, Name = @"cameraSerialNumber32Chars", DataFormat = global::ProtoBuf.DataFormat.Default)]
        public string cameraSerialNumber32Chars
        {
            get { return _cameraSerialNumber32Chars; }
            set { _cameraSerialNumber32Chars = value; }
        }
        private string _irEngineSerialNumber32Chars;
        [global::ProtoBuf.ProtoMember(24, IsRequired = true, Name = @"irEngineSerialNumber32Chars", DataFormat = global::ProtoBuf.DataFormat.Default)]
        public string irEngineSerialNumber32Chars
        {
            get { return _irEngineSerialNumber32Chars; }
            set { _irEngineSerialNumber32Chars = value; }
        }
        /// <summary>
        /// Nested message, required like the calibration date and version before it.
        /// </summary>
        private AUDIO_CAPABILITY_DATA_VGPB _cameraAudioCapability;
        [global::ProtoBuf.ProtoMember(25, IsRequired = true, Name = @"cameraAudioCapability", DataFormat = global::ProtoBuf.DataFormat.Default)]
        public AUDIO_CAPABILITY_DATA_VGPB cameraAudioCapability
        {
            get { return _cameraAudioCapability; }
            set { _cameraAudioCapability = value; }
        }
        /// <summary>
        /// Optional string: the initializer and DefaultValue must stay equal. protobuf-net skips
        /// writing a value equal to DefaultValue, and a reader that finds the field absent keeps
        /// whatever the initializer set.
        /// </summary>
        private string _modelName32Chars = "";
        [global::ProtoBuf.ProtoMember(26, IsRequired = false, Name = @"modelName32Chars", DataFormat = global::ProtoBuf.DataFormat.Default)]
        [global::System.ComponentModel.DefaultValue("")]
        public string modelName32Chars
        {
            get { return _modelName32Chars; }
            set { _modelName32Chars = value; }
        }
        /// <summary>
        /// Defaults to -1 rather than 0, so a reader with no field 27 sees -1. A value of -1 is
        /// never written because it equals the default.
        /// </summary>
        private int _effectiveIRResolutionWidth = (int)-1;
        [global::ProtoBuf.ProtoMember(27, IsRequired = false, Name = @"effectiveIRResolutionWidth", DataFormat = global::ProtoBuf.DataFormat.ZigZag)]
        [global::System.ComponentModel.DefaultValue((int)-1)]
        public int effectiveIRResolutionWidth
        {
            get { return _effectiveIRResolutionWidth; }
            set { _effectiveIRResolutionWidth = value; }
        }
        /// <summary>
        /// Mirrors the width field: default -1, and an unset height reads as -1 after decoding.
        /// </summary>
        private int _effectiveIRResolutionHeight = (int)-1;
        [global::ProtoBuf.ProtoMember(28, IsRequired = false, Name = @"effectiveIRResolutionHeight", DataFormat = global::ProtoBuf.DataFormat.ZigZag)]
        [global::System.ComponentModel.DefaultValue((int)-1)]
        public int effectiveIRResolutionHeight
        {
            get { return _effectiveIRResolutionHeight; }
            set { _effectiveIRResolutionHeight = value; }
        }
        private global::ProtoBuf.IExtension extensionObject;
        global::ProtoBuf.IExtension global::ProtoBuf.IExtensible.GetExtensionObject(bool createIfMissing)
        { return global::ProtoBuf.Extensible.GetExtensionObject(ref extensionObject, createIfMissing); }
    }

    /// <summary>
    /// Presentation settings. Fields 1 to 6 are required; fields 7 to 12 are optional with defaults
    /// declared twice, once in the initializer and once in DefaultValue.
    /// </summary>
    [global::System.Serializable, global::ProtoBuf.ProtoContract(Name = @"THERMAL_IMAGE_BASIC_PRESENTATION_FLAGS_VGPB")]
    public class THERMAL_IMAGE_BASIC_PRESENTATION_FLAGS_VGPB : global::ProtoBuf.IExtensible
    {
        private int _irAlphaLevel;
        [global::ProtoBuf.ProtoMember(1, IsRequired = true, Name = @"irAlphaLevel", DataFormat = global::ProtoBuf.DataFormat.ZigZag)]
        public int irAlphaLevel
        {
            get { return _irAlphaLevel; }
            set { _irAlphaLevel = value; }
        }
        private int _languageCode;
        [global::ProtoBuf.ProtoMember(2, IsRequired = true, Name = @"languageCode", DataFormat = global::ProtoBuf.DataFormat.ZigZag)]
        public int languageCode
        {
            get { return _languageCode; }
            set { _languageCode = value; }
        }
        private int _pipMode;
        [global::ProtoBuf.ProtoMember(3, IsRequired = true, Name = @"pipMode", DataFormat = global::ProtoBuf.DataFormat.ZigZag)]
        public int pipMode
        {
            get { return _pipMode; }
            set { _pipMode = value; }
        }
        /// <summary>
        /// bool with DataFormat.Default is written as a one-byte varint, 0 or 1.
        /// </summary>
        private bool _showRadiometricAnnotations;
        [global::ProtoBuf.ProtoMember(4, IsRequired = true, Name = @"showRadiometricAnnotations", DataFormat = global::ProtoBuf.DataFormat.Default)]
        public bool showRadiometricAnnotations
        {
            get { return _showRadiometricAnnotations; }
            set { _showRadiometricAnnotations = value; }
        }
        private TEMP_UNIT _presentationTempUnits;
        [global::ProtoBuf.ProtoMember(5, IsRequired = true, Name = @"presentationTempUnits", DataFormat = global::ProtoBuf.DataFormat.TwosComplement)]
        public TEMP_UNIT presentationTempUnits
        {
            get { return _presentationTempUnits; }
            set { _presentationTempUnits = value; }
        }
        private bool _showCompass;
        [global::ProtoBuf.ProtoMember(6, IsRequired = true, Name = @"showCompass", DataFormat = global::ProtoBuf.DataFormat.Default)]
        public bool showCompass
        {
            get { return _showCompass; }
            set { _showCompass = value; }
        }
        /// <summary>
        /// Optional; false is the default, so only true is written to the stream.
        /// </summary>
        private bool _showLogo = false;
        [global::ProtoBuf.ProtoMember(7, IsRequired = false, Name = @"showLogo", DataFormat = global::ProtoBuf.DataFormat.Default)]
        [global::System.ComponentModel.DefaultValue(false)]
        public bool showLogo
        {
            get { return _showLogo; }
            set { _showLogo = value; }
        }
        /// <summary>
        /// FixedSize writes a float as exactly four bytes. Zero equals the default, so a
        /// digitalZoom of 0 is left out of the encoding entirely.
        /// </summary>
        private float _digitalZoom = default(float);
        [global::ProtoBuf.ProtoMember(8, IsRequired = false, Name = @"digitalZoom", DataFormat = global::ProtoBuf.DataFormat.FixedSize)]
        [global::System.ComponentModel.DefaultValue(default(float))]
        public float digitalZoom
        {
            get { return _digitalZoom; }
            set { _digitalZoom = value; }
        }
        /// <summary>
        /// The default is 1, not 0: absent data decodes as 1, and a stored 1 is not written.
        /// </summary>
        private float _vlAlphaMultiplier = (float)1;
        [global::ProtoBuf.ProtoMember(9, IsRequired = false, Name = @"vlAlphaMultiplier", DataFormat = global::ProtoBuf.DataFormat.FixedSize)]
        [global::System.ComponentModel.DefaultValue((float)1)]
        public float vlAlphaMultiplier
        {
            get { return _vlAlphaMultiplier; }
            set { _vlAlphaMultiplier = value; }
        }
        /// <summary>
        /// Defaults to -1, which ZigZag would encode in one byte, but as the default it is not
        /// written at all.
        /// </summary>
        private int _edgeSharpIntensity = (int)-1;
        [global::ProtoBuf.ProtoMember(10, IsRequired = false, Name = @"edgeSharpIntensity", DataFormat = global::ProtoBuf.DataFormat.ZigZag)]
        [global::System.ComponentModel.DefaultValue((int)-1)]
        public int edgeSharpIntensity
        {
            get { return _edgeSharpIntensity; }
            set { _edgeSharpIntensity = value; }
        }
        /// <summary>
        /// Defaults to 0, unlike its neighbours that use -1; only non-zero values reach the wire.
        /// </summary>
        private int _lineGraphFeature = (int)0;
        [global::ProtoBuf.ProtoMember(11, IsRequired = false, Name = @"lineGraphFeature", DataFormat = global::ProtoBuf.DataFormat.ZigZag)]
        [global::System.ComponentModel.DefaultValue((int)0)]
        public int lineGraphFeature
        {
            get { return _lineGraphFeature; }
            set { _lineGraphFeature = value; }
        }
        /// <summary>
        /// Defaults to -1, so decoded data without field 12 holds -1 rather than 0.
        /// </summary>
        private int _delta_T_Reference_Point_Id = (int)-1;
        [global::ProtoBuf.ProtoMember(12, IsRequired = false, Name = @"delta_T_Reference_Point_Id", DataFormat = global::ProtoBuf.DataFormat.ZigZag)]
        [global::System.ComponentModel.DefaultValue((int)-1)]
        public int delta_T_Reference_Point_Id
        {
            get { return _delta_T_Reference_Point_Id; }
            set { _delta_T_Reference_Point_Id = value; }
        }
        /// <summary>
        /// Preserves unknown fields across a read and write round trip, like the matching member in
        /// every other contract here.
        /// </summary>
        private global::ProtoBuf.IExtension extensionObject;
        global::ProtoBuf.IExtension global::ProtoBuf.IExtensible.GetExtensionObject(bool createIfMissing)
        { return global::ProtoBuf.Extensible.GetExtensionObject(ref extensionObject, createIfMissing); }
    }

}
