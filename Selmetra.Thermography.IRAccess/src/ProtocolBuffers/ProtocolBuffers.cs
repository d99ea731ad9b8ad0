/*
 * Declares protobuf-net message contracts that carry thermal-imaging metadata: per-frame infrared
 * image info, visible-light image geometry, calibration ranges with their curve descriptors, and a
 * movie header. Each class keeps private fields behind properties, and the ProtoMember attributes
 * alone decide how an instance is written to and read from the protobuf wire format. Messages
 * nest: the frame info and the movie header embed a date-time message, CALIBRATION_DATA_VGPB holds
 * a list of CALIBRATION_RANGE_INFO_VGPB, and each range holds a list of
 * GEMINI_UINVERSE_CURVE_DESCRIPTOR_VGPB. Every class implements IExtensible, so fields with tags
 * it does not declare are kept and written back on a read-then-write round trip.
 */
namespace Selmetra.Thermography.IRAccess.ProtocolBuffers {
  using ProtoBuf;
  using System;
  using System.Collections.Generic;
  using System.ComponentModel;

  /// <summary>
  /// The Name in ProtoContract fixes the message name independently of any later rename of the CLR
  /// type, and Serializable additionally lets .NET's own serializers handle the type.
  /// </summary>
  [global::System.Serializable, global::ProtoBuf.ProtoContract(Name=@"THERMAL_IMAGE_INFO_DATA_VGPB_OLD")]
  public class THERMAL_IMAGE_INFO_DATA_VGPB_OLD : global::ProtoBuf.IExtensible
  {
    /// <summary>
    /// protobuf-net creates an instance through this parameterless constructor before filling it
    /// from the stream, so members absent from the data keep the values left by the constructor and
    /// field initializers.
    /// </summary>
    public THERMAL_IMAGE_INFO_DATA_VGPB_OLD() {}

    private int _frameIndex;
    /// <summary>
    /// ZigZag maps signed values to small unsigned ones before varint encoding (0→0, -1→1, 1→2,
    /// -2→3), so -1 costs one byte instead of the ten that a plain two's-complement varint needs.
    /// IsRequired = true makes protobuf-net write the field even when it is 0.
    /// </summary>
    [global::ProtoBuf.ProtoMember(1, IsRequired = true, Name=@"frameIndex", DataFormat = global::ProtoBuf.DataFormat.ZigZag)]
    public int frameIndex
    {
      get { return _frameIndex; }
      set { _frameIndex = value; }
    }
    private int _calRangeIndex;
    /// <summary>
    /// Same name and ZigZag encoding as CALIBRATION_RANGE_INFO_VGPB.calRangeIndex, but here under
    /// tag 2; nothing in this class checks it against any maximum.
    /// </summary>
    [global::ProtoBuf.ProtoMember(2, IsRequired = true, Name=@"calRangeIndex", DataFormat = global::ProtoBuf.DataFormat.ZigZag)]
    public int calRangeIndex
    {
      get { return _calRangeIndex; }
      set { _calRangeIndex = value; }
    }
    private THERMAL_IMAGE_DATE_TIME _imageDateTime;
    /// <summary>
    /// DataFormat.Default on a message-typed member writes the THERMAL_IMAGE_DATE_TIME as a
    /// length-prefixed nested message under tag 3.
    /// </summary>
    [global::ProtoBuf.ProtoMember(3, IsRequired = true, Name=@"imageDateTime", DataFormat = global::ProtoBuf.DataFormat.Default)]
    public THERMAL_IMAGE_DATE_TIME imageDateTime
    {
      get { return _imageDateTime; }
      set { _imageDateTime = value; }
    }
    private int _irDataWidth;
    /// <summary>
    /// Width and height are encoded independently; nothing here checks that they are positive or
    /// that their product fits in an int, so such checks rest with code that sizes buffers from
    /// them.
    /// </summary>
    [global::ProtoBuf.ProtoMember(4, IsRequired = true, Name=@"irDataWidth", DataFormat = global::ProtoBuf.DataFormat.ZigZag)]
    public int irDataWidth
    {
      get { return _irDataWidth; }
      set { _irDataWidth = value; }
    }
    private int _irDataHeight;
    [global::ProtoBuf.ProtoMember(5, IsRequired = true, Name=@"irDataHeight", DataFormat = global::ProtoBuf.DataFormat.ZigZag)]
    public int irDataHeight
    {
      get { return _irDataHeight; }
      set { _irDataHeight = value; }
    }
    private int _numHeaderRows;
    /// <summary>
    /// Header and footer row counts travel separately from irDataHeight; this class does not relate
    /// them, so how they combine with the height is decided by whatever reads the pixel data.
    /// </summary>
    [global::ProtoBuf.ProtoMember(6, IsRequired = true, Name=@"numHeaderRows", DataFormat = global::ProtoBuf.DataFormat.ZigZag)]
    public int numHeaderRows
    {
      get { return _numHeaderRows; }
      set { _numHeaderRows = value; }
    }
    private int _numFooterRows;
    [global::ProtoBuf.ProtoMember(7, IsRequired = true, Name=@"numFooterRows", DataFormat = global::ProtoBuf.DataFormat.ZigZag)]
    public int numFooterRows
    {
      get { return _numFooterRows; }
      set { _numFooterRows = value; }
    }
    private IR_DATA_FORMAT _irDataFormat;
    /// <summary>
    /// Enums use TwosComplement, so the underlying int is written as an ordinary varint:
    /// non-negative members cost one to five bytes, a negative member would take ten.
    /// </summary>
    [global::ProtoBuf.ProtoMember(8, IsRequired = true, Name=@"irDataFormat", DataFormat = global::ProtoBuf.DataFormat.TwosComplement)]
    public IR_DATA_FORMAT irDataFormat
    {
      get { return _irDataFormat; }
      set { _irDataFormat = value; }
    }
    private int _irScaleFactor;
    /// <summary>
    /// Only carried here as a ZigZag int; this class applies no scaling itself.
    /// </summary>
    [global::ProtoBuf.ProtoMember(9, IsRequired = true, Name=@"irScaleFactor", DataFormat = global::ProtoBuf.DataFormat.ZigZag)]
    public int irScaleFactor
    {
      get { return _irScaleFactor; }
      set { _irScaleFactor = value; }
    }
    private float _capturedEmissivity;
    /// <summary>
    /// FixedSize on a float always writes four bytes with the 32-bit wire type, so a value such as
    /// 0.95 round-trips bit for bit whatever its magnitude.
    /// </summary>
    [global::ProtoBuf.ProtoMember(10, IsRequired = true, Name=@"capturedEmissivity", DataFormat = global::ProtoBuf.DataFormat.FixedSize)]
    public float capturedEmissivity
    {
      get { return _capturedEmissivity; }
      set { _capturedEmissivity = value; }
    }
    private float _capturedBackgroundTempC;
    [global::ProtoBuf.ProtoMember(11, IsRequired = true, Name=@"capturedBackgroundTempC", DataFormat = global::ProtoBuf.DataFormat.FixedSize)]
    public float capturedBackgroundTempC
    {
      get { return _capturedBackgroundTempC; }
      set { _capturedBackgroundTempC = value; }
    }
    private float _capturedTransmissionFactor;
    [global::ProtoBuf.ProtoMember(12, IsRequired = true, Name=@"capturedTransmissionFactor", DataFormat = global::ProtoBuf.DataFormat.FixedSize)]
    public float capturedTransmissionFactor
    {
      get { return _capturedTransmissionFactor; }
      set { _capturedTransmissionFactor = value; }
    }
    private THERMAL_IMAGE_BASIC_PRESENTATION_FLAGS_VGPB _basicPresentationFlags;
    /// <summary>
    /// Required sub-message: with IsRequired set, tag 13 is emitted as a nested message even when
    /// the flags object holds only default values.
    /// </summary>
    [global::ProtoBuf.ProtoMember(13, IsRequired = true, Name=@"basicPresentationFlags", DataFormat = global::ProtoBuf.DataFormat.Default)]
    public THERMAL_IMAGE_BASIC_PRESENTATION_FLAGS_VGPB basicPresentationFlags
    {
      get { return _basicPresentationFlags; }
      set { _basicPresentationFlags = value; }
    }
    private IR_PALETTE_DATA_VGPB _irPaletteSetup;
    /// <summary>
    /// Also a required nested message, written under tag 14 like the presentation flags above.
    /// </summary>
    [global::ProtoBuf.ProtoMember(14, IsRequired = true, Name=@"irPaletteSetup", DataFormat = global::ProtoBuf.DataFormat.Default)]
    public IR_PALETTE_DATA_VGPB irPaletteSetup
    {
      get { return _irPaletteSetup; }
      set { _irPaletteSetup = value; }
    }
    private DATA_ORIENT _irOrientation;
    /// <summary>
    /// Optional member: protobuf-net skips writing it whenever it equals the DefaultValue,
    /// DATA_ORIENT_NO_CHANGE, which keeps unrotated frames a little smaller.
    /// </summary>
    [global::ProtoBuf.ProtoMember(15, IsRequired = false, Name=@"irOrientation", DataFormat = global::ProtoBuf.DataFormat.TwosComplement), DefaultValue(DATA_ORIENT.DATA_ORIENT_NO_CHANGE)]
    public DATA_ORIENT irOrientation
    {
      get { return _irOrientation; }
      set { _irOrientation = value; }
    }

    /// <summary>
    /// The initializer matches the DefaultValue below, so a value equal to it is never written and
    /// a message without tag 16 still reads back as T_ENCODING_ENDIANNESS_THERMAL_IMAGER; changing
    /// one without the other would make round trips lossy.
    /// </summary>
    private ENCODING_ENDIANNESS _irDataEncoding = ENCODING_ENDIANNESS.T_ENCODING_ENDIANNESS_THERMAL_IMAGER;
    [global::ProtoBuf.ProtoMember(16, IsRequired = false, Name=@"irDataEncoding", DataFormat = global::ProtoBuf.DataFormat.TwosComplement)]
    [global::System.ComponentModel.DefaultValue(ENCODING_ENDIANNESS.T_ENCODING_ENDIANNESS_THERMAL_IMAGER)]
    public ENCODING_ENDIANNESS irDataEncoding
    {
      get { return _irDataEncoding; }
      set { _irDataEncoding = value; }
    }

    private float _irFpaTempC;
    /// <summary>
    /// DefaultValue(default(float)) is 0, so a reading of exactly 0.0 is left out of the output and
    /// comes back as 0 from the field's own default; any other reading is written as a four-byte
    /// float.
    /// </summary>
    [global::ProtoBuf.ProtoMember(17, IsRequired = false, Name=@"irFpaTempC", DataFormat = global::ProtoBuf.DataFormat.FixedSize), DefaultValue(default(float))]
    public float irFpaTempC
    {
      get { return _irFpaTempC; }
      set { _irFpaTempC = value; }
    }

    private COMPASS_READING _compassReading;
    /// <summary>
    /// Optional sub-messages for compass, distance, GPS, palette scaling, air temperature and
    /// humidity share one pattern: a null reference writes nothing under its tag and an absent tag
    /// reads back as null, so consumers have to null-check each before use.
    /// </summary>
    [global::ProtoBuf.ProtoMember(18, IsRequired = false, Name=@"compassReading", DataFormat = global::ProtoBuf.DataFormat.Default), DefaultValue(null)]
    public COMPASS_READING compassReading
    {
      get { return _compassReading; }
      set { _compassReading = value; }
    }

    private DISTANCE_READING _distanceReading;
    [global::ProtoBuf.ProtoMember(19, IsRequired = false, Name=@"distanceReading", DataFormat = global::ProtoBuf.DataFormat.Default), DefaultValue(null)]
    public DISTANCE_READING distanceReading
    {
      get { return _distanceReading; }
      set { _distanceReading = value; }
    }
  
    private GPS_READING _gpsReading;
    [global::ProtoBuf.ProtoMember(20, IsRequired = false, Name=@"gpsReading", DataFormat = global::ProtoBuf.DataFormat.Default), DefaultValue(null)]
    public GPS_READING gpsReading
    {
      get { return _gpsReading; }
      set { _gpsReading = value; }
    }

    private FRAME_PALETTESCALE_RANGE _cameraPaletteScaling;
    /// <summary>
    /// Tags 21 to 23 continue the numbering; a new optional member needs a fresh tag above 23,
    /// since reusing one would make existing data decode into the wrong member.
    /// </summary>
    [global::ProtoBuf.ProtoMember(21, IsRequired = false, Name=@"cameraPaletteScaling", DataFormat = global::ProtoBuf.DataFormat.Default), DefaultValue(null)]
    public FRAME_PALETTESCALE_RANGE cameraPaletteScaling
    {
      get { return _cameraPaletteScaling; }
      set { _cameraPaletteScaling = value; }
    }

    private AIR_TEMPERATURE_ADJUSTMENT _airTemperatureAdjustment;
    [global::ProtoBuf.ProtoMember(22, IsRequired = false, Name=@"airTemperatureAdjustment", DataFormat = global::ProtoBuf.DataFormat.Default), DefaultValue(null)]
    public AIR_TEMPERATURE_ADJUSTMENT airTemperatureAdjustment
    {
      get { return _airTemperatureAdjustment; }
      set { _airTemperatureAdjustment = value; }
    }

    private HUMIDITY_ADJUSTMENT _humidityAdjustment;
    [global::ProtoBuf.ProtoMember(23, IsRequired = false, Name=@"humidityAdjustment", DataFormat = global::ProtoBuf.DataFormat.Default), DefaultValue(null)]
    public HUMIDITY_ADJUSTMENT humidityAdjustment
    {
      get { return _humidityAdjustment; }
      set { _humidityAdjustment = value; }
    }
    /// <summary>
    /// Backing store for unknown fields, created by protobuf-net only when data carries a tag this
    /// class does not declare; for messages with only known tags it stays null.
    /// </summary>
    private global::ProtoBuf.IExtension extensionObject;
    /// <summary>
    /// The explicit interface implementation keeps this off the public surface;
    /// Extensible.GetExtensionObject returns the existing store, or builds one into the field
    /// through the ref when createIfMissing is true.
    /// </summary>
    global::ProtoBuf.IExtension global::ProtoBuf.IExtensible.GetExtensionObject(bool createIfMissing)
      { return global::ProtoBuf.Extensible.GetExtensionObject(ref extensionObject, createIfMissing); }
  }
  
  /// <summary>
  /// Geometry for the visible-light image: its stored size and format, a field-of-view image size
  /// and format, and two window rectangles (pip-mode and fs-mode) each given as X, Y, width and
  /// height.
  /// </summary>
  [global::System.Serializable, global::ProtoBuf.ProtoContract(Name=@"VL_IMAGE_METADATA_VGPB")]
  public class VL_IMAGE_METADATA_VGPB : global::ProtoBuf.IExtensible
  {
    public VL_IMAGE_METADATA_VGPB() {}

    private int _vlDataWidth;
    [global::ProtoBuf.ProtoMember(1, IsRequired = true, Name=@"vlDataWidth", DataFormat = global::ProtoBuf.DataFormat.ZigZag)]
    public int vlDataWidth
    {
      get { return _vlDataWidth; }
      set { _vlDataWidth = value; }
    }
    private int _vlDataHeight;
    [global::ProtoBuf.ProtoMember(2, IsRequired = true, Name=@"vlDataHeight", DataFormat = global::ProtoBuf.DataFormat.ZigZag)]
    public int vlDataHeight
    {
      get { return _vlDataHeight; }
      set { _vlDataHeight = value; }
    }
    private int _fovImageWidth;
    [global::ProtoBuf.ProtoMember(3, IsRequired = true, Name=@"fovImageWidth", DataFormat = global::ProtoBuf.DataFormat.ZigZag)]
    public int fovImageWidth
    {
      get { return _fovImageWidth; }
      set { _fovImageWidth = value; }
    }
    private int _fovImageHeight;
    [global::ProtoBuf.ProtoMember(4, IsRequired = true, Name=@"fovImageHeight", DataFormat = global::ProtoBuf.DataFormat.ZigZag)]
    public int fovImageHeight
    {
      get { return _fovImageHeight; }
      set { _fovImageHeight = value; }
    }
    private int _fovDataRequired;
    /// <summary>
    /// An int rather than a bool, so any value is carried as-is; this class attaches no meaning to
    /// particular values.
    /// </summary>
    [global::ProtoBuf.ProtoMember(5, IsRequired = true, Name=@"fovDataRequired", DataFormat = global::ProtoBuf.DataFormat.ZigZag)]
    public int fovDataRequired
    {
      get { return _fovDataRequired; }
      set { _fovDataRequired = value; }
    }
    private VL_DATA_FORMAT _fovDataFormat;
    /// <summary>
    /// fovDataFormat and vlDataFormat share the VL_DATA_FORMAT enum but are separate tags, so the
    /// two images can be described with different formats.
    /// </summary>
    [global::ProtoBuf.ProtoMember(6, IsRequired = true, Name=@"fovDataFormat", DataFormat = global::ProtoBuf.DataFormat.TwosComplement)]
    public VL_DATA_FORMAT fovDataFormat
    {
      get { return _fovDataFormat; }
      set { _fovDataFormat = value; }
    }
    private VL_DATA_FORMAT _vlDataFormat;
    [global::ProtoBuf.ProtoMember(7, IsRequired = true, Name=@"vlDataFormat", DataFormat = global::ProtoBuf.DataFormat.TwosComplement)]
    public VL_DATA_FORMAT vlDataFormat
    {
      get { return _vlDataFormat; }
      set { _vlDataFormat = value; }
    }
    private DATA_ORIENT _vlOrientation;
    /// <summary>
    /// The only optional member of this message; every other tag from 1 to 18 is written
    /// unconditionally.
    /// </summary>
    [global::ProtoBuf.ProtoMember(8, IsRequired = false, Name=@"vlOrientation", DataFormat = global::ProtoBuf.DataFormat.TwosComplement), DefaultValue(DATA_ORIENT.DATA_ORIENT_NO_CHANGE)]
    public DATA_ORIENT vlOrientation
    {
      get { return _vlOrientation; }
      set { _vlOrientation = value; }
    }
    private int _pipModeAreaWidth;
    /// <summary>
    /// Required tags 9 to 18 follow the optional tag 8; tag numbers, not the required/optional
    /// split, decide where each value sits in the stream.
    /// </summary>
    [global::ProtoBuf.ProtoMember(9, IsRequired = true, Name=@"pipModeAreaWidth", DataFormat = global::ProtoBuf.DataFormat.ZigZag)]
    public int pipModeAreaWidth
    {
      get { return _pipModeAreaWidth; }
      set { _pipModeAreaWidth = value; }
    }
    private int _pipModeAreaHeight;
    [global::ProtoBuf.ProtoMember(10, IsRequired = true, Name=@"pipModeAreaHeight", DataFormat = global::ProtoBuf.DataFormat.ZigZag)]
    public int pipModeAreaHeight
    {
      get { return _pipModeAreaHeight; }
      set { _pipModeAreaHeight = value; }
    }
    private int _pipModeFOVWindowX;
    /// <summary>
    /// Window rectangles are four independent ints; no relation between X, width and the area size
    /// is enforced here, so any four values encode.
    /// </summary>
    [global::ProtoBuf.ProtoMember(11, IsRequired = true, Name=@"pipModeFOVWindowX", DataFormat = global::ProtoBuf.DataFormat.ZigZag)]
    public int pipModeFOVWindowX
    {
      get { return _pipModeFOVWindowX; }
      set { _pipModeFOVWindowX = value; }
    }
    private int _pipModeFOVWindowY;
    [global::ProtoBuf.ProtoMember(12, IsRequired = true, Name=@"pipModeFOVWindowY", DataFormat = global::ProtoBuf.DataFormat.ZigZag)]
    public int pipModeFOVWindowY
    {
      get { return _pipModeFOVWindowY; }
      set { _pipModeFOVWindowY = value; }
    }
    private int _pipModeFOVWindowWidth;
    [global::ProtoBuf.ProtoMember(13, IsRequired = true, Name=@"pipModeFOVWindowWidth", DataFormat = global::ProtoBuf.DataFormat.ZigZag)]
    public int pipModeFOVWindowWidth
    {
      get { return _pipModeFOVWindowWidth; }
      set { _pipModeFOVWindowWidth = value; }
    }
    private int _pipModeFOVWindowHeight;
    [global::ProtoBuf.ProtoMember(14, IsRequired = true, Name=@"pipModeFOVWindowHeight", DataFormat = global::ProtoBuf.DataFormat.ZigZag)]
    public int pipModeFOVWindowHeight
    {
      get { return _pipModeFOVWindowHeight; }
      set { _pipModeFOVWindowHeight = value; }
    }
    private int _fsModeFOVWindowX;
    /// <summary>
    /// The fs-mode window repeats the pip-mode layout under tags 15 to 18, with no area size of its
    /// own in this message.
    /// </summary>
    [global::ProtoBuf.ProtoMember(15, IsRequired = true, Name=@"fsModeFOVWindowX", DataFormat = global::ProtoBuf.DataFormat.ZigZag)]
    public int fsModeFOVWindowX
    {
      get { return _fsModeFOVWindowX; }
      set { _fsModeFOVWindowX = value; }
    }
    private int _fsModeFOVWindowY;
    [global::ProtoBuf.ProtoMember(16, IsRequired = true, Name=@"fsModeFOVWindowY", DataFormat = global::ProtoBuf.DataFormat.ZigZag)]
    public int fsModeFOVWindowY
    {
      get { return _fsModeFOVWindowY; }
      set { _fsModeFOVWindowY = value; }
    }
    private int _fsModeFOVWindowWidth;
    [global::ProtoBuf.ProtoMember(17, IsRequired = true, Name=@"fsModeFOVWindowWidth", DataFormat = global::ProtoBuf.DataFormat.ZigZag)]
    public int fsModeFOVWindowWidth
    {
      get { return _fsModeFOVWindowWidth; }
      set { _fsModeFOVWindowWidth = value; }
    }
    private int _fsModeFOVWindowHeight;
    [global::ProtoBuf.ProtoMember(18, IsRequired = true, Name=@"fsModeFOVWindowHeight", DataFormat = global::ProtoBuf.DataFormat.ZigZag)]
    public int fsModeFOVWindowHeight
    {
      get { return _fsModeFOVWindowHeight; }
      set { _fsModeFOVWindowHeight = value; }
    }
    private global::ProtoBuf.IExtension extensionObject;
    /// <summary>
    /// Same unknown-field handling as the other messages; each class holds its own extension store.
    /// </summary>
    global::ProtoBuf.IExtension global::ProtoBuf.IExtensible.GetExtensionObject(bool createIfMissing)
      { return global::ProtoBuf.Extensible.GetExtensionObject(ref extensionObject, createIfMissing); }
  }
  
  /// <summary>
  /// Five required four-byte floats, so every encoded descriptor is exactly 25 bytes: a one-byte
  /// key plus four bytes of float for each of tags 1 to 5.
  /// </summary>
  [global::System.Serializable, global::ProtoBuf.ProtoContract(Name=@"GEMINI_UINVERSE_CURVE_DESCRIPTOR_VGPB")]
  public class GEMINI_UINVERSE_CURVE_DESCRIPTOR_VGPB : global::ProtoBuf.IExtensible
  {
    public GEMINI_UINVERSE_CURVE_DESCRIPTOR_VGPB() {}

    private float _startTempC;
    /// <summary>
    /// Start and end temperatures are stored as given; nothing here checks that startTempC is below
    /// endTempC.
    /// </summary>
    [global::ProtoBuf.ProtoMember(1, IsRequired = true, Name=@"startTempC", DataFormat = global::ProtoBuf.DataFormat.FixedSize)]
    public float startTempC
    {
      get { return _startTempC; }
      set { _startTempC = value; }
    }
    private float _endTempC;
    [global::ProtoBuf.ProtoMember(2, IsRequired = true, Name=@"endTempC", DataFormat = global::ProtoBuf.DataFormat.FixedSize)]
    public float endTempC
    {
      get { return _endTempC; }
      set { _endTempC = value; }
    }
    private float _U0;
    /// <summary>
    /// U0, U1 and U2 are plain floats written under tags 3 to 5; any evaluation using them happens
    /// outside this class.
    /// </summary>
    [global::ProtoBuf.ProtoMember(3, IsRequired = true, Name=@"U0", DataFormat = global::ProtoBuf.DataFormat.FixedSize)]
    public float U0
    {
      get { return _U0; }
      set { _U0 = value; }
    }
    private float _U1;
    [global::ProtoBuf.ProtoMember(4, IsRequired = true, Name=@"U1", DataFormat = global::ProtoBuf.DataFormat.FixedSize)]
    public float U1
    {
      get { return _U1; }
      set { _U1 = value; }
    }
    private float _U2;
    [global::ProtoBuf.ProtoMember(5, IsRequired = true, Name=@"U2", DataFormat = global::ProtoBuf.DataFormat.FixedSize)]
    public float U2
    {
      get { return _U2; }
      set { _U2 = value; }
    }
    private global::ProtoBuf.IExtension extensionObject;
    /// <summary>
    /// Unknown tags in a curve descriptor are kept here so they survive being re-encoded.
    /// </summary>
    global::ProtoBuf.IExtension global::ProtoBuf.IExtensible.GetExtensionObject(bool createIfMissing)
      { return global::ProtoBuf.Extensible.GetExtensionObject(ref extensionObject, createIfMissing); }
  }
  /// <summary>
  /// Describes one calibration range: its index and the highest index, its measurable and
  /// displayable temperature limits, minimum palette spans for manual and auto modes, and a list of
  /// curve descriptors.
  /// </summary>
  [global::System.Serializable, global::ProtoBuf.ProtoContract(Name=@"CALIBRATION_RANGE_INFO_VGPB")]
  public class CALIBRATION_RANGE_INFO_VGPB : global::ProtoBuf.IExtensible
  {
    public CALIBRATION_RANGE_INFO_VGPB() {}

    private int _calRangeIndex;
    [global::ProtoBuf.ProtoMember(1, IsRequired = true, Name=@"calRangeIndex", DataFormat = global::ProtoBuf.DataFormat.ZigZag)]
    public int calRangeIndex
    {
      get { return _calRangeIndex; }
      set { _calRangeIndex = value; }
    }
    private int _maxCalRangeIndex;
    /// <summary>
    /// Repeated in every range entry; nothing here checks that calRangeIndex stays at or below it.
    /// </summary>
    [global::ProtoBuf.ProtoMember(2, IsRequired = true, Name=@"maxCalRangeIndex", DataFormat = global::ProtoBuf.DataFormat.ZigZag)]
    public int maxCalRangeIndex
    {
      get { return _maxCalRangeIndex; }
      set { _maxCalRangeIndex = value; }
    }
    private float _calRangeMinTempC;
    /// <summary>
    /// Measurable and displayable limits are four separate floats; no ordering between the min and
    /// max values is enforced.
    /// </summary>
    [global::ProtoBuf.ProtoMember(3, IsRequired = true, Name=@"calRangeMinTempC", DataFormat = global::ProtoBuf.DataFormat.FixedSize)]
    public float calRangeMinTempC
    {
      get { return _calRangeMinTempC; }
      set { _calRangeMinTempC = value; }
    }
    private float _calRangeMaxTempC;
    [global::ProtoBuf.ProtoMember(4, IsRequired = true, Name=@"calRangeMaxTempC", DataFormat = global::ProtoBuf.DataFormat.FixedSize)]
    public float calRangeMaxTempC
    {
      get { return _calRangeMaxTempC; }
      set { _calRangeMaxTempC = value; }
    }
    private float _minDisplayableTempC;
    [global::ProtoBuf.ProtoMember(5, IsRequired = true, Name=@"minDisplayableTempC", DataFormat = global::ProtoBuf.DataFormat.FixedSize)]
    public float minDisplayableTempC
    {
      get { return _minDisplayableTempC; }
      set { _minDisplayableTempC = value; }
    }
    private float _maxDisplayableTempC;
    [global::ProtoBuf.ProtoMember(6, IsRequired = true, Name=@"maxDisplayableTempC", DataFormat = global::ProtoBuf.DataFormat.FixedSize)]
    public float maxDisplayableTempC
    {
      get { return _maxDisplayableTempC; }
      set { _maxDisplayableTempC = value; }
    }
    private float _minManualPaletteSpanDegreesC;
    /// <summary>
    /// Manual and auto spans are independent values under tags 7 and 8, both always written.
    /// </summary>
    [global::ProtoBuf.ProtoMember(7, IsRequired = true, Name=@"minManualPaletteSpanDegreesC", DataFormat = global::ProtoBuf.DataFormat.FixedSize)]
    public float minManualPaletteSpanDegreesC
    {
      get { return _minManualPaletteSpanDegreesC; }
      set { _minManualPaletteSpanDegreesC = value; }
    }
    private float _minAutoPaletteSpanDegreesC;
    [global::ProtoBuf.ProtoMember(8, IsRequired = true, Name=@"minAutoPaletteSpanDegreesC", DataFormat = global::ProtoBuf.DataFormat.FixedSize)]
    public float minAutoPaletteSpanDegreesC
    {
      get { return _minAutoPaletteSpanDegreesC; }
      set { _minAutoPaletteSpanDegreesC = value; }
    }

    /// <summary>
    /// Readonly and getter-only: protobuf-net adds decoded items to this existing list rather than
    /// replacing it, so reading into an instance that already holds curves appends to them. The
    /// list starts empty and is never null.
    /// </summary>
    private readonly global::System.Collections.Generic.List<GEMINI_UINVERSE_CURVE_DESCRIPTOR_VGPB> _geminiUInverseCurves = new global::System.Collections.Generic.List<GEMINI_UINVERSE_CURVE_DESCRIPTOR_VGPB>();
    /// <summary>
    /// Repeated member without packing: each descriptor is written as its own length-prefixed entry
    /// under tag 9, and an empty list writes nothing.
    /// </summary>
    [global::ProtoBuf.ProtoMember(9, Name=@"geminiUInverseCurves", DataFormat = global::ProtoBuf.DataFormat.Default)]
    public global::System.Collections.Generic.List<GEMINI_UINVERSE_CURVE_DESCRIPTOR_VGPB> geminiUInverseCurves
    {
      get { return _geminiUInverseCurves; }
    }

    private global::ProtoBuf.IExtension extensionObject;
    global::ProtoBuf.IExtension global::ProtoBuf.IExtensible.GetExtensionObject(bool createIfMissing)
      { return global::ProtoBuf.Extensible.GetExtensionObject(ref extensionObject, createIfMissing); }
  }
  
  /// <summary>
  /// Top-level calibration record holding the calibration method, the calibration date and the
  /// per-range info list.
  /// </summary>
  [global::System.Serializable, global::ProtoBuf.ProtoContract(Name=@"CALIBRATION_DATA_VGPB")]
  public class CALIBRATION_DATA_VGPB : global::ProtoBuf.IExtensible
  {
    public CALIBRATION_DATA_VGPB() {}

  /// <summary>
  /// Declared ahead of tags 1 and 2, but protobuf-net orders output by tag number, so the range
  /// list is written after the method and date; declaration order has no effect on the wire.
  /// </summary>
  private readonly global::System.Collections.Generic.List<CALIBRATION_RANGE_INFO_VGPB> _calRangesInfo = new global::System.Collections.Generic.List<CALIBRATION_RANGE_INFO_VGPB>();
    [global::ProtoBuf.ProtoMember(3, DataFormat = global::ProtoBuf.DataFormat.Default, Name=@"calRangesInfo")]
    public global::System.Collections.Generic.List<CALIBRATION_RANGE_INFO_VGPB> calRangesInfo
    {
      get { return _calRangesInfo; }
    }
  

    private TI_CALIBRATION_METHOD _cameraCalibrationMethod;
    /// <summary>
    /// Enum written as a plain varint under tag 1 and always present.
    /// </summary>
    [global::ProtoBuf.ProtoMember(1, IsRequired = true, Name=@"cameraCalibrationMethod", DataFormat = global::ProtoBuf.DataFormat.TwosComplement)]
    public TI_CALIBRATION_METHOD cameraCalibrationMethod
    {
      get { return _cameraCalibrationMethod; }
      set { _cameraCalibrationMethod = value; }
    }
    private CALIBRATION_DATE _cameraCalibrationDate;
    /// <summary>
    /// Required nested date message under tag 2.
    /// </summary>
    [global::ProtoBuf.ProtoMember(2, IsRequired = true, Name=@"cameraCalibrationDate", DataFormat = global::ProtoBuf.DataFormat.Default)]
    public CALIBRATION_DATE cameraCalibrationDate
    {
      get { return _cameraCalibrationDate; }
      set { _cameraCalibrationDate = value; }
    }
    private global::ProtoBuf.IExtension extensionObject;
    /// <summary>
    /// Unknown tags at the calibration level are kept here separately from those inside each range
    /// entry.
    /// </summary>
    global::ProtoBuf.IExtension global::ProtoBuf.IExtensible.GetExtensionObject(bool createIfMissing)
      { return global::ProtoBuf.Extensible.GetExtensionObject(ref extensionObject, createIfMissing); }
  }
  
  /// <summary>
  /// Movie-level header repeating the frame fields that describe pixel layout (size, format, scale
  /// factor, orientation) plus a start date-time; unlike THERMAL_IMAGE_INFO_DATA_VGPB_OLD it has no
  /// header or footer row counts and no per-frame measurements.
  /// </summary>
  [global::System.Serializable, global::ProtoBuf.ProtoContract(Name=@"P_DATA_MOVIE_HEADER_VGPB")]
  public class P_DATA_MOVIE_HEADER_VGPB : global::ProtoBuf.IExtensible
  {
    public P_DATA_MOVIE_HEADER_VGPB() {}

    private THERMAL_IMAGE_DATE_TIME _movieDateTime;
    /// <summary>
    /// Tag numbering starts again at 1 here; these tags are independent of the frame message even
    /// where member names match.
    /// </summary>
    [global::ProtoBuf.ProtoMember(1, IsRequired = true, Name=@"movieDateTime", DataFormat = global::ProtoBuf.DataFormat.Default)]
    public THERMAL_IMAGE_DATE_TIME movieDateTime
    {
      get { return _movieDateTime; }
      set { _movieDateTime = value; }
    }
    private int _irDataWidth;
    [global::ProtoBuf.ProtoMember(2, IsRequired = true, Name=@"irDataWidth", DataFormat = global::ProtoBuf.DataFormat.ZigZag)]
    public int irDataWidth
    {
      get { return _irDataWidth; }
      set { _irDataWidth = value; }
    }
    private int _irDataHeight;
    [global::ProtoBuf.ProtoMember(3, IsRequired = true, Name=@"irDataHeight", DataFormat = global::ProtoBuf.DataFormat.ZigZag)]
    public int irDataHeight
    {
      get { return _irDataHeight; }
      set { _irDataHeight = value; }
    }
    private IR_DATA_FORMAT _irDataFormat;
    [global::ProtoBuf.ProtoMember(4, IsRequired = true, Name=@"irDataFormat", DataFormat = global::ProtoBuf.DataFormat.TwosComplement)]
    public IR_DATA_FORMAT irDataFormat
    {
      get { return _irDataFormat; }
      set { _irDataFormat = value; }
    }
    private int _irScaleFactor;
    /// <summary>
    /// Same ZigZag scale factor as the frame message, but under tag 5 instead of 9.
    /// </summary>
    [global::ProtoBuf.ProtoMember(5, IsRequired = true, Name=@"irScaleFactor", DataFormat = global::ProtoBuf.DataFormat.ZigZag)]
    public int irScaleFactor
    {
      get { return _irScaleFactor; }
      set { _irScaleFactor = value; }
    }
    private DATA_ORIENT _irOrientation;
    /// <summary>
    /// Optional like its frame-message counterpart; an orientation equal to DATA_ORIENT_NO_CHANGE
    /// is left out of the encoded header.
    /// </summary>
    [global::ProtoBuf.ProtoMember(6, IsRequired = false, Name=@"irOrientation", DataFormat = global::ProtoBuf.DataFormat.TwosComplement), DefaultValue(DATA_ORIENT.DATA_ORIENT_NO_CHANGE)]
    public DATA_ORIENT irOrientation
    {
      get { return _irOrientation; }
      set { _irOrientation = value; }
    }
    private global::ProtoBuf.IExtension extensionObject;
    /// <summary>
    /// Unknown tags in the movie header are stored here and written back when the header is
    /// re-encoded.
    /// </summary>
    global::ProtoBuf.IExtension global::ProtoBuf.IExtensible.GetExtensionObject(bool createIfMissing)
      { return global::ProtoBuf.Extensible.GetExtensionObject(ref extensionObject, createIfMissing); }
  
  }
  
}
