/*
 * Defines the protobuf-net message contracts that carry a thermal image's metadata. The top-level
 * image-info message holds frame and calibration indices, raw IR data geometry and format,
 * captured measurement settings and a palette setup. It can also hold optional compass, distance,
 * GPS, frame palette-range and air-temperature or humidity sub-messages. Each class is a plain
 * property bag whose ProtoMember attributes tell protobuf-net the field number and wire format of
 * every property, and the smaller messages nest by reference inside IR_PALETTE_DATA_VGPB and
 * THERMAL_IMAGE_INFO_DATA_VGPB. Every class implements IExtensible and keeps a private extension
 * store, so fields with tags it does not declare survive a read-write round trip. No member holds
 * logic or validation; the contract is fixed entirely by tags, encodings and default values.
 */
using ProtoBuf;
using System;
using System.Linq;
using System.ComponentModel;

namespace Selmetra.Thermography.IRAccess.ProtocolBuffers
{
    /// <summary>
    /// Six required integer fields, carried as optional field 18 of IR_PALETTE_DATA_VGPB. Tags 1 to
    /// 6 and their DataFormat settings define the wire layout, so renumbering a tag or changing an
    /// encoding makes bytes written earlier decode differently.
    /// </summary>
    [global::System.Serializable, ProtoContract(Name = "ULTRACONTRAST_CONFIG_ROMULUS")]
    public class ULTRACONTRAST_CONFIG_ROMULUS: global::ProtoBuf.IExtensible
    {
        /// <summary>
        /// An unsigned value with TwosComplement is written as a plain varint: 0 takes one byte,
        /// 300 takes two. Because the member is required, it is written even when it is zero.
        /// </summary>
        private uint _ultraContrastLogLinMixTempMaxMin;
        /// <summary>
        /// The offset from the max for min temp midpoint. If zero the midpoint is halfway between min & max.
        /// </summary>
        [global::ProtoBuf.ProtoMember(1, IsRequired = true, Name = @"ultraContrastLogLinMixTempMaxMin", DataFormat = global::ProtoBuf.DataFormat.TwosComplement)]
        public uint ultraContrastLogLinMixTempMaxMin
        {
          get { return _ultraContrastLogLinMixTempMaxMin; }
          set { _ultraContrastLogLinMixTempMaxMin = value; }
        }
  
        /// <summary>
        /// The percentage is held as a uint with no range check in this class, so any limit to
        /// 0..100 has to be enforced by the code that reads or sets it.
        /// </summary>
        private uint _ultraContrastLogLinMix;
        /// <summary>
        /// % Mix of linear and log-linear. Zero is totally linear; greater integer values are more percentage of log-linear.
        /// </summary>
        [global::ProtoBuf.ProtoMember(2, IsRequired = true, Name = @"ultraContrastLogLinMix", DataFormat = global::ProtoBuf.DataFormat.TwosComplement)]
        public uint ultraContrastLogLinMix
        {
          get { return _ultraContrastLogLinMix; }
          set { _ultraContrastLogLinMix = value; }
        }

        /// <summary>
        /// This is a signed value with TwosComplement encoding, so a negative number is
        /// sign-extended to 64 bits and written as a ten-byte varint. For example, -1 costs ten
        /// bytes where 1 costs one. ParamB and both spare fields use the same encoding.
        /// </summary>
        private int _ultraContrastParamA;
        [global::ProtoBuf.ProtoMember(3, IsRequired = true, Name = @"ultraContrastParamA", DataFormat = global::ProtoBuf.DataFormat.TwosComplement)]
        public int ultraContrastParamA
        {
          get { return _ultraContrastParamA; }
          set { _ultraContrastParamA = value; }
        }

        private int _ultraContrastParamB;
        [global::ProtoBuf.ProtoMember(4, IsRequired = true, Name = @"ultraContrastParamB", DataFormat = global::ProtoBuf.DataFormat.TwosComplement)]
        public int ultraContrastParamB
        {
          get { return _ultraContrastParamB; }
          set { _ultraContrastParamB = value; }
        }

        /// <summary>
        /// The spare fields are still required, so every serialize writes them, as zero if they
        /// were never set.
        /// </summary>
        private int _ultraContrastSpare1;
        [global::ProtoBuf.ProtoMember(5, IsRequired = true, Name = @"ultraContrastSpare1", DataFormat = global::ProtoBuf.DataFormat.TwosComplement)]
        public int ultraContrastSpare1
        {
          get { return _ultraContrastSpare1; }
          set { _ultraContrastSpare1 = value; }
        }

        private int _ultraContrastSpare2;
        [global::ProtoBuf.ProtoMember(6, IsRequired = true, Name = @"ultraContrastSpare2", DataFormat = global::ProtoBuf.DataFormat.TwosComplement)]
        public int ultraContrastSpare2
        {
          get { return _ultraContrastSpare2; }
          set { _ultraContrastSpare2 = value; }
        }

        /// <summary>
        /// Holds fields read from the wire whose tags this class does not declare, so that they are
        /// written back out on the next serialize. It stays null until protobuf-net asks for it
        /// with createIfMissing set to true.
        /// </summary>
        private global::ProtoBuf.IExtension extensionObject;
        /// <summary>
        /// The explicit interface implementation keeps this method off the class's public surface.
        /// Extensible.GetExtensionObject creates the store on demand through the ref field and
        /// reuses that same object on later calls.
        /// </summary>
        global::ProtoBuf.IExtension global::ProtoBuf.IExtensible.GetExtensionObject(bool createIfMissing)
          { return global::ProtoBuf.Extensible.GetExtensionObject(ref extensionObject, createIfMissing); }
    }

    /// <summary>
    /// Palette and temperature-alarm setup, carried as required field 14 of
    /// THERMAL_IMAGE_INFO_DATA_VGPB. Tags 1 to 10 are required and always written. Tags 11 to 22
    /// are optional, and because of their DefaultValue attributes they are left out of the output
    /// while they hold that default.
    /// </summary>
    [global::System.Serializable, ProtoContract(Name = @"IR_PALETTE_DATA_VGPB")]
    public class IR_PALETTE_DATA_VGPB : global::ProtoBuf.IExtensible
    {
        /// <summary>
        /// ZigZag maps a signed value to an unsigned one before varint encoding: 0 becomes 0, -1
        /// becomes 1, 1 becomes 2 and 256 becomes 512. Small magnitudes of either sign therefore
        /// stay short.
        /// </summary>
        private int _paletteSize;
        [global::ProtoBuf.ProtoMember(1, IsRequired = true, Name = @"paletteSize", DataFormat = global::ProtoBuf.DataFormat.ZigZag)]
        public int paletteSize
        {
            get { return _paletteSize; }
            set { _paletteSize = value; }
        }
        /// <summary>
        /// An enum property with TwosComplement is written as the varint of the enum's underlying
        /// integer. Renumbering enum members therefore changes what previously stored data means.
        /// </summary>
        private PaletteSchemes _paletteScheme;
        [global::ProtoBuf.ProtoMember(2, IsRequired = true, Name = @"paletteScheme", DataFormat = global::ProtoBuf.DataFormat.TwosComplement)]
        public PaletteSchemes paletteScheme
        {
            get { return _paletteScheme; }
            set { _paletteScheme = value; }
        }
        /// <summary>
        /// Scale mode and saturation colour choice are enums at tags 3 and 4. Both are required, so
        /// even their zero value is written.
        /// </summary>
        private PaletteScaleMode _paletteScaleMode;
        [global::ProtoBuf.ProtoMember(3, IsRequired = true, Name = @"paletteScaleMode", DataFormat = global::ProtoBuf.DataFormat.TwosComplement)]
        public PaletteScaleMode paletteScaleMode
        {
            get { return _paletteScaleMode; }
            set { _paletteScaleMode = value; }
        }
        private PaletteSaturationColorChoice _paletteSaturationColorsChoice;
        [global::ProtoBuf.ProtoMember(4, IsRequired = true, Name = @"paletteSaturationColorsChoice", DataFormat = global::ProtoBuf.DataFormat.TwosComplement)]
        public PaletteSaturationColorChoice paletteSaturationColorsChoice
        {
            get { return _paletteSaturationColorsChoice; }
            set { _paletteSaturationColorsChoice = value; }
        }
        /// <summary>
        /// This holds a PaletteModeType at tag 5. It is a separate field from the
        /// ULTRACONTRAST_CONFIG_ROMULUS settings at tag 18, which are present only when assigned.
        /// </summary>
        private PaletteModeType _ultraContrastMode;
        [global::ProtoBuf.ProtoMember(5, IsRequired = true, Name = @"ultraContrastMode", DataFormat = global::ProtoBuf.DataFormat.TwosComplement)]
        public PaletteModeType ultraContrastMode
        {
            get { return _ultraContrastMode; }
            set { _ultraContrastMode = value; }
        }
        /// <summary>
        /// FixedSize on a float selects the 32-bit fixed wire type, so the field always takes four
        /// bytes whatever its value. The min and max are independent fields, and nothing in this
        /// class orders them.
        /// </summary>
        private float _paletteRangeMinTempC;
        [global::ProtoBuf.ProtoMember(6, IsRequired = true, Name = @"paletteRangeMinTempC", DataFormat = global::ProtoBuf.DataFormat.FixedSize)]
        public float paletteRangeMinTempC
        {
            get { return _paletteRangeMinTempC; }
            set { _paletteRangeMinTempC = value; }
        }
        private float _paletteRangeMaxTempC;
        [global::ProtoBuf.ProtoMember(7, IsRequired = true, Name = @"paletteRangeMaxTempC", DataFormat = global::ProtoBuf.DataFormat.FixedSize)]
        public float paletteRangeMaxTempC
        {
            get { return _paletteRangeMaxTempC; }
            set { _paletteRangeMaxTempC = value; }
        }
        /// <summary>
        /// The alarm mode and its two limits at tags 8 to 10 are required, so all three are written
        /// even when they hold zero.
        /// </summary>
        private TEMP_ALARM_MODE _tempAlarmMode;
        [global::ProtoBuf.ProtoMember(8, IsRequired = true, Name = @"tempAlarmMode", DataFormat = global::ProtoBuf.DataFormat.TwosComplement)]
        public TEMP_ALARM_MODE tempAlarmMode
        {
            get { return _tempAlarmMode; }
            set { _tempAlarmMode = value; }
        }
        /// <summary>
        /// The alarm limits have the same shape as the palette range fields: two required four-byte
        /// floats, at tags 9 and 10.
        /// </summary>
        private float _tempAlarmRangeMinTempC;
        [global::ProtoBuf.ProtoMember(9, IsRequired = true, Name = @"tempAlarmRangeMinTempC", DataFormat = global::ProtoBuf.DataFormat.FixedSize)]
        public float tempAlarmRangeMinTempC
        {
            get { return _tempAlarmRangeMinTempC; }
            set { _tempAlarmRangeMinTempC = value; }
        }
        private float _tempAlarmRangeMaxTempC;
        [global::ProtoBuf.ProtoMember(10, IsRequired = true, Name = @"tempAlarmRangeMaxTempC", DataFormat = global::ProtoBuf.DataFormat.FixedSize)]
        public float tempAlarmRangeMaxTempC
        {
            get { return _tempAlarmRangeMaxTempC; }
            set { _tempAlarmRangeMaxTempC = value; }
        }
        /// <summary>
        /// The optional members start here. With DefaultValue false, protobuf-net skips this member
        /// while it is false. A reader that finds it absent keeps the field's initial value, which
        /// is also false.
        /// </summary>
        private bool _tempAlarmIsothermColorMode;
        [global::ProtoBuf.ProtoMember(11, IsRequired = false, Name = @"tempAlarmIsothermColorMode", DataFormat = global::ProtoBuf.DataFormat.Default)]
        [global::System.ComponentModel.DefaultValue(default(bool))]
        public bool tempAlarmIsothermColorMode
        {
            get { return _tempAlarmIsothermColorMode; }
            set { _tempAlarmIsothermColorMode = value; }
        }
        /// <summary>
        /// The two minimum spans are written only when they are nonzero. An incoming message
        /// without them leaves both at 0.0.
        /// </summary>
        private float _minManualPaletteSpanTempC;
        [global::ProtoBuf.ProtoMember(12, IsRequired = false, Name = @"minManualPaletteSpanTempC", DataFormat = global::ProtoBuf.DataFormat.FixedSize)]
        [global::System.ComponentModel.DefaultValue(default(float))]
        public float minManualPaletteSpanTempC
        {
            get { return _minManualPaletteSpanTempC; }
            set { _minManualPaletteSpanTempC = value; }
        }
        private float _minAutoPaletteSpanTempC;
        [global::ProtoBuf.ProtoMember(13, IsRequired = false, Name = @"minAutoPaletteSpanTempC", DataFormat = global::ProtoBuf.DataFormat.FixedSize)]
        [global::System.ComponentModel.DefaultValue(default(float))]
        public float minAutoPaletteSpanTempC
        {
            get { return _minAutoPaletteSpanTempC; }
            set { _minAutoPaletteSpanTempC = value; }
        }
        /// <summary>
        /// A colour packed into a signed int. ZigZag keeps any 32-bit pattern to at most five
        /// bytes. A pattern with the top bit set is negative as an int, and through ZigZag it
        /// avoids the ten-byte sign-extended form.
        /// </summary>
        private int _paletteMinSaturationColorRGB32;
        [global::ProtoBuf.ProtoMember(14, IsRequired = false, Name = @"paletteMinSaturationColorRGB32", DataFormat = global::ProtoBuf.DataFormat.ZigZag)]
        [global::System.ComponentModel.DefaultValue(default(int))]
        public int paletteMinSaturationColorRGB32
        {
            get { return _paletteMinSaturationColorRGB32; }
            set { _paletteMinSaturationColorRGB32 = value; }
        }
        /// <summary>
        /// The max saturation colour uses the same ZigZag packing as the min colour at tag 14 and
        /// is written only when it is nonzero.
        /// </summary>
        private int _paletteMaxSaturationColorRGB32;
        [global::ProtoBuf.ProtoMember(15, IsRequired = false, Name = @"paletteMaxSaturationColorRGB32", DataFormat = global::ProtoBuf.DataFormat.ZigZag)]
        [global::System.ComponentModel.DefaultValue(default(int))]
        public int paletteMaxSaturationColorRGB32
        {
            get { return _paletteMaxSaturationColorRGB32; }
            set { _paletteMaxSaturationColorRGB32 = value; }
        }
        /// <summary>
        /// The writer leaves this member out while it equals ICC_RED. The backing field has no
        /// initializer, so a new instance starts at the enum's zero value, and reading a message
        /// that lacks tag 16 leaves it there.
        /// </summary>
        private IsothermColorChoice _isothermColorChoice;
        [global::ProtoBuf.ProtoMember(16, IsRequired = false, Name = @"isothermColorChoice", DataFormat = global::ProtoBuf.DataFormat.TwosComplement)]
        [global::System.ComponentModel.DefaultValue(IsothermColorChoice.ICC_RED)]
        public IsothermColorChoice isothermColorChoice
        {
            get { return _isothermColorChoice; }
            set { _isothermColorChoice = value; }
        }
        /// <summary>
        /// Custom isotherm colour as a ZigZag int, written only when it is nonzero. A packed value
        /// of 0 therefore reads back the same as an absent field.
        /// </summary>
        private int _isothermColorRGB;
        [global::ProtoBuf.ProtoMember(17, IsRequired = false, Name = @"isothermColorRGB", DataFormat = global::ProtoBuf.DataFormat.ZigZag)]
        [global::System.ComponentModel.DefaultValue(default(int))]
        public int isothermColorRGB
        {
            get { return _isothermColorRGB; }
            set { _isothermColorRGB = value; }
        }
        /// <summary>
        /// A nested message whose DefaultValue is null: it is written only when it has been set.
        /// After reading a message without tag 18 it stays null, so readers must check it before
        /// dereferencing.
        /// </summary>
        private ULTRACONTRAST_CONFIG_ROMULUS _ultracontrastRomulus;
        [global::ProtoBuf.ProtoMember(18, IsRequired = false, Name = @"ultracontrastRomulus", DataFormat = global::ProtoBuf.DataFormat.Default)]
        [global::System.ComponentModel.DefaultValue(default(ULTRACONTRAST_CONFIG_ROMULUS))]
        public ULTRACONTRAST_CONFIG_ROMULUS ultracontrastRomulus
        {
            get { return _ultracontrastRomulus; }
            set { _ultracontrastRomulus = value; }
        }
        private int _irDisplayRampThreshold;
        [global::ProtoBuf.ProtoMember(19, IsRequired = false, Name = @"irDisplayRampThreshold", DataFormat = global::ProtoBuf.DataFormat.ZigZag)]
        [global::System.ComponentModel.DefaultValue(default(int))]
        public int irDisplayRampThreshold
        {
            get { return _irDisplayRampThreshold; }
            set { _irDisplayRampThreshold = value; }
        }
        /// <summary>
        /// Ramp threshold and shift are optional ZigZag ints at tags 19 and 20. For example, -4
        /// encodes as 7 and takes one byte.
        /// </summary>
        private int _irDisplayRampShift;
        [global::ProtoBuf.ProtoMember(20, IsRequired = false, Name = @"irDisplayRampShift", DataFormat = global::ProtoBuf.DataFormat.ZigZag)]
        [global::System.ComponentModel.DefaultValue(default(int))]
        public int irDisplayRampShift
        {
            get { return _irDisplayRampShift; }
            set { _irDisplayRampShift = value; }
        }
        /// <summary>
        /// The gas-find centre value and span are independent optional fields, each written only
        /// when it is nonzero.
        /// </summary>
        private int _gasFindModePaletteCenterPValue;
        [global::ProtoBuf.ProtoMember(21, IsRequired = false, Name = @"gasFindModePaletteCenterPValue", DataFormat = global::ProtoBuf.DataFormat.ZigZag)]
        [global::System.ComponentModel.DefaultValue(default(int))]
        public int gasFindModePaletteCenterPValue
        {
            get { return _gasFindModePaletteCenterPValue; }
            set { _gasFindModePaletteCenterPValue = value; }
        }
        /// <summary>
        /// The span percent is a float, so a fractional value such as 12.5 is kept. Like the other
        /// optional floats, it is left out when it is exactly 0.0.
        /// </summary>
        private float _gasFindModePaletteSpanPercent;
        [global::ProtoBuf.ProtoMember(22, IsRequired = false, Name = @"gasFindModePaletteSpanPercent", DataFormat = global::ProtoBuf.DataFormat.FixedSize)]
        [global::System.ComponentModel.DefaultValue(default(float))]
        public float gasFindModePaletteSpanPercent
        {
            get { return _gasFindModePaletteSpanPercent; }
            set { _gasFindModePaletteSpanPercent = value; }
        }

        private global::ProtoBuf.IExtension extensionObject;
        global::ProtoBuf.IExtension global::ProtoBuf.IExtensible.GetExtensionObject(bool createIfMissing)
          { return global::ProtoBuf.Extensible.GetExtensionObject(ref extensionObject, createIfMissing); }
    }

    /// <summary>
    /// Orientation reading carried as optional field 18 of the image-info message. All five of its
    /// own fields are required.
    /// </summary>
    [global::System.Serializable, ProtoContract(Name = @"COMPASS_READING")]
    public class COMPASS_READING : global::ProtoBuf.IExtensible
    {
        /// <summary>
        /// Validity is held as a ZigZag int rather than a bool, so it is written as a varint and
        /// any integer is accepted. Bearing, pitch and roll follow as four-byte floats.
        /// </summary>
        private int _compassValid;
        [global::ProtoBuf.ProtoMember(1, IsRequired = true, Name = @"compassValid", DataFormat = global::ProtoBuf.DataFormat.ZigZag)]
        public int compassValid
        {
            get { return _compassValid; }
            set { _compassValid = value; }
        }
        private float _compassBearing;
        [global::ProtoBuf.ProtoMember(2, IsRequired = true, Name = @"compassBearing", DataFormat = global::ProtoBuf.DataFormat.FixedSize)]
        public float compassBearing
        {
            get { return _compassBearing; }
            set { _compassBearing = value; }
        }
        private float _compassPitch;
        [global::ProtoBuf.ProtoMember(3, IsRequired = true, Name = @"compassPitch", DataFormat = global::ProtoBuf.DataFormat.FixedSize)]
        public float compassPitch
        {
            get { return _compassPitch; }
            set { _compassPitch = value; }
        }
        private float _compassRoll;
        [global::ProtoBuf.ProtoMember(4, IsRequired = true, Name = @"compassRoll", DataFormat = global::ProtoBuf.DataFormat.FixedSize)]
        public float compassRoll
        {
            get { return _compassRoll; }
            set { _compassRoll = value; }
        }
        /// <summary>
        /// An enum at tag 5, written as the varint of its underlying value, separate from the
        /// numeric bearing at tag 2.
        /// </summary>
        private COMPASS_DIRECTION _compassDirection;
        [global::ProtoBuf.ProtoMember(5, IsRequired = true, Name = @"compassDirection", DataFormat = global::ProtoBuf.DataFormat.TwosComplement)]
        public COMPASS_DIRECTION compassDirection
        {
            get { return _compassDirection; }
            set { _compassDirection = value; }
        }

        /// <summary>
        /// Unknown tags inside the compass message are kept here and written out again. This store
        /// is independent of the outer message's own extension store.
        /// </summary>
        private global::ProtoBuf.IExtension extensionObject;
        global::ProtoBuf.IExtension global::ProtoBuf.IExtensible.GetExtensionObject(bool createIfMissing)
          { return global::ProtoBuf.Extensible.GetExtensionObject(ref extensionObject, createIfMissing); }
    }

    /// <summary>
    /// A single-field message carried as optional field 19 of the image-info message. The distance
    /// is a four-byte float in millimetres, not an integer count.
    /// </summary>
    [global::System.Serializable, ProtoContract(Name = @"DISTANCE_READING")]
    public class DISTANCE_READING : global::ProtoBuf.IExtensible
    {
        private float _distanceInMillimeters;
        [global::ProtoBuf.ProtoMember(1, IsRequired = true, Name = @"distanceInMillimeters", DataFormat = global::ProtoBuf.DataFormat.FixedSize)]
        public float distanceInMillimeters
        {
            get { return _distanceInMillimeters; }
            set { _distanceInMillimeters = value; }
        }

        private global::ProtoBuf.IExtension extensionObject;
        global::ProtoBuf.IExtension global::ProtoBuf.IExtensible.GetExtensionObject(bool createIfMissing)
          { return global::ProtoBuf.Extensible.GetExtensionObject(ref extensionObject, createIfMissing); }
    }

    /// <summary>
    /// GPS message, carried as optional field 20 of the image-info message. It pairs a ZigZag
    /// validity int with the reading as text.
    /// </summary>
    [global::System.Serializable, ProtoContract(Name = @"GPS_READING")]
    public class GPS_READING : global::ProtoBuf.IExtensible
    {
        private int _readingValid;
        [global::ProtoBuf.ProtoMember(1, IsRequired = true, Name = @"readingValid", DataFormat = global::ProtoBuf.DataFormat.ZigZag)]
        public int readingValid
        {
            get { return _readingValid; }
            set { _readingValid = value; }
        }
        /// <summary>
        /// Strings are written as length-prefixed UTF-8. Nothing here parses the reading's text, so
        /// consumers have to interpret its layout themselves.
        /// </summary>
        private string _gpsReading;
        [global::ProtoBuf.ProtoMember(2, IsRequired = true, Name = @"gpsReading", DataFormat = global::ProtoBuf.DataFormat.Default)]
        public string gpsReading
        {
            get { return _gpsReading; }
            set { _gpsReading = value; }
        }

        private global::ProtoBuf.IExtension extensionObject;
        global::ProtoBuf.IExtension global::ProtoBuf.IExtensible.GetExtensionObject(bool createIfMissing)
          { return global::ProtoBuf.Extensible.GetExtensionObject(ref extensionObject, createIfMissing); }
    }

    /// <summary>
    /// Wraps a single double in its own message, so the image-info message can carry it as optional
    /// tag 23 and leave it null when it is not supplied.
    /// </summary>
    [global::System.Serializable, ProtoContract(Name = @"AIR_TEMPERATURE_ADJUSTMENT")]
    public class AIR_TEMPERATURE_ADJUSTMENT : global::ProtoBuf.IExtensible
    {
        private double _airTemperatureAdjustment;
        // input data - temperature degrees in Celcius
        [global::ProtoBuf.ProtoMember(1, IsRequired = true, Name = @"airTemperatureAdjustment", DataFormat = global::ProtoBuf.DataFormat.TwosComplement)]
        public double airTemperatureAdjustment
        {
            get { return _airTemperatureAdjustment; }
            set { _airTemperatureAdjustment = value; }
        }

        private global::ProtoBuf.IExtension extensionObject;
        global::ProtoBuf.IExtension global::ProtoBuf.IExtensible.GetExtensionObject(bool createIfMissing)
          { return global::ProtoBuf.Extensible.GetExtensionObject(ref extensionObject, createIfMissing); }
    }

    /// <summary>
    /// Same single-double shape as the air-temperature message, carried as optional tag 24 of the
    /// image-info message.
    /// </summary>
    [global::System.Serializable, ProtoContract(Name = @"HUMIDITY_ADJUSTMENT")]
    public class HUMIDITY_ADJUSTMENT : global::ProtoBuf.IExtensible
    {
        private double _humidityAdjustment;
        // input data - relative humidity as percentage
        [global::ProtoBuf.ProtoMember(1, IsRequired = true, Name = @"humidityAdjustment", DataFormat = global::ProtoBuf.DataFormat.TwosComplement)]
        public double humidityAdjustment
        {
            get { return _humidityAdjustment; }
            set { _humidityAdjustment = value; }
        }

        private global::ProtoBuf.IExtension extensionObject;
        global::ProtoBuf.IExtension global::ProtoBuf.IExtensible.GetExtensionObject(bool createIfMissing)
          { return global::ProtoBuf.Extensible.GetExtensionObject(ref extensionObject, createIfMissing); }
    }

    /// <summary>
    /// Minimum and maximum palette temperatures for a frame, both required four-byte floats. The
    /// message is carried as optional tag 21 of the image-info message and is separate from the
    /// range fields inside the palette setup.
    /// </summary>
    [global::System.Serializable, ProtoContract(Name = @"FRAME_PALETTESCALE_RANGE")]
    public class FRAME_PALETTESCALE_RANGE : global::ProtoBuf.IExtensible
    {
        private float _paletteRangeMinTempC;
        [global::ProtoBuf.ProtoMember(1, IsRequired = true, Name = @"paletteRangeMinTempC", DataFormat = global::ProtoBuf.DataFormat.FixedSize)]
        public float paletteRangeMinTempC
        {
            get { return _paletteRangeMinTempC; }
            set { _paletteRangeMinTempC = value; }
        }
        private float _paletteRangeMaxTempC;
        [global::ProtoBuf.ProtoMember(2, IsRequired = true, Name = @"paletteRangeMaxTempC", DataFormat = global::ProtoBuf.DataFormat.FixedSize)]
        public float paletteRangeMaxTempC
        {
            get { return _paletteRangeMaxTempC; }
            set { _paletteRangeMaxTempC = value; }
        }

        private global::ProtoBuf.IExtension extensionObject;
        global::ProtoBuf.IExtension global::ProtoBuf.IExtensible.GetExtensionObject(bool createIfMissing)
          { return global::ProtoBuf.Extensible.GetExtensionObject(ref extensionObject, createIfMissing); }
    }

    /// <summary>
    /// Top-level image metadata message. Tags 1 to 14 are required and always written; tags 15 to
    /// 24 are optional. Source order does not matter on the wire: irDataEncoding (tag 16) is
    /// declared before irScaleFactor (tag 9), and only the tag numbers decide how a field is
    /// matched on read.
    /// </summary>
    [global::System.Serializable, ProtoContract(Name = @"THERMAL_IMAGE_INFO_DATA_VGPB")]
    public class THERMAL_IMAGE_INFO_DATA_VGPB : global::ProtoBuf.IExtensible
    {
        /// <summary>
        /// protobuf-net creates instances through this parameterless constructor before it fills
        /// properties from the stream. The field initializers below therefore run first and stay in
        /// effect for any tag the stream lacks.
        /// </summary>
        public THERMAL_IMAGE_INFO_DATA_VGPB() { }

        /// <summary>
        /// ZigZag suits the -1 marker, which encodes as the single byte 1, where TwosComplement
        /// would need ten bytes.
        /// </summary>
        private int _frameIndex;
        /// <summary>
        /// signed - value of -1 indicates single frame
        /// </summary>
        [global::ProtoBuf.ProtoMember(1, IsRequired = true, Name = @"frameIndex", DataFormat = global::ProtoBuf.DataFormat.ZigZag)]
        public int frameIndex
        {
            get { return _frameIndex; }
            set { _frameIndex = value; }
        }
        /// <summary>
        /// Encoded with ZigZag like frameIndex. Because the member is required, an index of zero is
        /// still written.
        /// </summary>
        private int _calRangeIndex;
        /// <summary>
        /// signed - zero based index of currect sensor range when capurushoot was performed
        /// </summary>
        [global::ProtoBuf.ProtoMember(2, IsRequired = true, Name = @"calRangeIndex", DataFormat = global::ProtoBuf.DataFormat.ZigZag)]
        public int calRangeIndex
        {
            get { return _calRangeIndex; }
            set { _calRangeIndex = value; }
        }
        private THERMAL_IMAGE_DATE_TIME _imageDateTime;
        /// <summary>
        /// yyyy:MM:dd HH:mm:ss
        /// </summary>
        [global::ProtoBuf.ProtoMember(3, IsRequired = true, Name = @"imageDateTime", DataFormat = global::ProtoBuf.DataFormat.Default)]
        public THERMAL_IMAGE_DATE_TIME imageDateTime
        {
            get { return _imageDateTime; }
            set { _imageDateTime = value; }
        }
        /// <summary>
        /// Width and height are separate ZigZag ints. Nothing in this class ties them, or the
        /// header and footer row counts, to the size of a pixel buffer or checks them for zero or
        /// negative values.
        /// </summary>
        private int _irDataWidth;
        [global::ProtoBuf.ProtoMember(4, IsRequired = true, Name = @"irDataWidth", DataFormat = global::ProtoBuf.DataFormat.ZigZag)]
        public int irDataWidth
        {
            get { return _irDataWidth; }
            set { _irDataWidth = value; }
        }
        private int _irDataHeight;
        [global::ProtoBuf.ProtoMember(5, IsRequired = true, Name = @"irDataHeight", DataFormat = global::ProtoBuf.DataFormat.ZigZag)]
        public int irDataHeight
        {
            get { return _irDataHeight; }
            set { _irDataHeight = value; }
        }
        private int _numHeaderRows;
        [global::ProtoBuf.ProtoMember(6, IsRequired = true, Name = @"numHeaderRows", DataFormat = global::ProtoBuf.DataFormat.ZigZag)]
        public int numHeaderRows
        {
            get { return _numHeaderRows; }
            set { _numHeaderRows = value; }
        }
        private int _numFooterRows;
        [global::ProtoBuf.ProtoMember(7, IsRequired = true, Name = @"numFooterRows", DataFormat = global::ProtoBuf.DataFormat.ZigZag)]
        public int numFooterRows
        {
            get { return _numFooterRows; }
            set { _numFooterRows = value; }
        }
        /// <summary>
        /// The format enum at tag 8, written as the varint of its underlying value.
        /// </summary>
        private IR_DATA_FORMAT _irDataFormat;
        [global::ProtoBuf.ProtoMember(8, IsRequired = true, Name = @"irDataFormat", DataFormat = global::ProtoBuf.DataFormat.TwosComplement)]
        public IR_DATA_FORMAT irDataFormat
        {
            get { return _irDataFormat; }
            set { _irDataFormat = value; }
        }
        /// <summary>
        /// The initializer and the DefaultValue name the same member. The writer leaves the field
        /// out while it holds that value, and a reader that finds tag 16 absent keeps the
        /// initializer's value, so the two agree. Changing one without the other would make a
        /// left-out field read back as a different value.
        /// </summary>
        private ENCODING_ENDIANNESS _irDataEncoding = global::Selmetra.Thermography.IRAccess.ProtocolBuffers.ENCODING_ENDIANNESS.T_ENCODING_ENDIANNESS_THERMAL_IMAGER;
        [global::ProtoBuf.ProtoMember(16, IsRequired = false, Name = @"irDataEncoding", DataFormat = global::ProtoBuf.DataFormat.TwosComplement)]
        [global::System.ComponentModel.DefaultValue(global::Selmetra.Thermography.IRAccess.ProtocolBuffers.ENCODING_ENDIANNESS.T_ENCODING_ENDIANNESS_THERMAL_IMAGER)]
        public ENCODING_ENDIANNESS irDataEncoding
        {
            get { return _irDataEncoding; }
            set { _irDataEncoding = value; }
        }
        /// <summary>
        /// Scale factor as a ZigZag int. Because the member is required, a value of zero is still
        /// written.
        /// </summary>
        private int _irScaleFactor;
        [global::ProtoBuf.ProtoMember(9, IsRequired = true, Name = @"irScaleFactor", DataFormat = global::ProtoBuf.DataFormat.ZigZag)]
        public int irScaleFactor
        {
            get { return _irScaleFactor; }
            set { _irScaleFactor = value; }
        }
        /// <summary>
        /// Emissivity, background temperature and transmission factor are required four-byte
        /// floats, written even when they are zero.
        /// </summary>
        private float _capturedEmissivity;
        [global::ProtoBuf.ProtoMember(10, IsRequired = true, Name = @"capturedEmissivity", DataFormat = global::ProtoBuf.DataFormat.FixedSize)]
        public float capturedEmissivity
        {
            get { return _capturedEmissivity; }
            set { _capturedEmissivity = value; }
        }
        private float _capturedBackgroundTempC;
        [global::ProtoBuf.ProtoMember(11, IsRequired = true, Name = @"capturedBackgroundTempC", DataFormat = global::ProtoBuf.DataFormat.FixedSize)]
        public float capturedBackgroundTempC
        {
            get { return _capturedBackgroundTempC; }
            set { _capturedBackgroundTempC = value; }
        }
        private float _capturedTransmissionFactor;
        [global::ProtoBuf.ProtoMember(12, IsRequired = true, Name = @"capturedTransmissionFactor", DataFormat = global::ProtoBuf.DataFormat.FixedSize)]
        public float capturedTransmissionFactor
        {
            get { return _capturedTransmissionFactor; }
            set { _capturedTransmissionFactor = value; }
        }
        /// <summary>
        /// The nested messages at tags 13 and 14 are required members. The palette setup is an
        /// IR_PALETTE_DATA_VGPB, and its own required and optional rules apply inside it.
        /// </summary>
        private THERMAL_IMAGE_BASIC_PRESENTATION_FLAGS_VGPB _basicPresentationFlags;
        [global::ProtoBuf.ProtoMember(13, IsRequired = true, Name = @"basicPresentationFlags", DataFormat = global::ProtoBuf.DataFormat.Default)]
        public THERMAL_IMAGE_BASIC_PRESENTATION_FLAGS_VGPB basicPresentationFlags
        {
            get { return _basicPresentationFlags; }
            set { _basicPresentationFlags = value; }
        }
        private IR_PALETTE_DATA_VGPB _irPaletteSetup;
        [global::ProtoBuf.ProtoMember(14, IsRequired = true, Name = @"irPaletteSetup", DataFormat = global::ProtoBuf.DataFormat.Default)]
        public IR_PALETTE_DATA_VGPB irPaletteSetup
        {
            get { return _irPaletteSetup; }
            set { _irPaletteSetup = value; }
        }
        /// <summary>
        /// Same initializer-plus-DefaultValue pairing as irDataEncoding: DATA_ORIENT_NO_CHANGE is
        /// left out on write and restored when tag 15 is absent.
        /// </summary>
        private DATA_ORIENT _irOrientation = global::Selmetra.Thermography.IRAccess.ProtocolBuffers.DATA_ORIENT.DATA_ORIENT_NO_CHANGE;
        [global::ProtoBuf.ProtoMember(15, IsRequired = false, Name = @"irOrientation", DataFormat = global::ProtoBuf.DataFormat.TwosComplement)]
        [global::System.ComponentModel.DefaultValue(global::Selmetra.Thermography.IRAccess.ProtocolBuffers.DATA_ORIENT.DATA_ORIENT_NO_CHANGE)]
        public DATA_ORIENT irOrientation
        {
            get { return _irOrientation; }
            set { _irOrientation = value; }
        }
        /// <summary>
        /// An optional float for which 0.0 is both the default and the value that is never written.
        /// A reading of exactly zero therefore reads back the same as a missing one.
        /// </summary>
        private float _irFpaTempC;
        [global::ProtoBuf.ProtoMember(17, IsRequired = false, Name = @"irFpaTempC", DataFormat = global::ProtoBuf.DataFormat.FixedSize)]
        [global::System.ComponentModel.DefaultValue(default(float))]
        public float irFpaTempC
        {
            get { return _irFpaTempC; }
            set { _irFpaTempC = value; }
        }
        /// <summary>
        /// The optional nested readings at tags 18 to 21, 23 and 24 default to null. They are
        /// serialized only when assigned and stay null after reading a message that lacks them.
        /// </summary>
        private COMPASS_READING _compassReading;
        [global::ProtoBuf.ProtoMember(18, IsRequired = false, Name = @"compassReading", DataFormat = global::ProtoBuf.DataFormat.Default)]
        [global::System.ComponentModel.DefaultValue(default(COMPASS_READING))]
        public COMPASS_READING compassReading
        {
            get { return _compassReading; }
            set { _compassReading = value; }
        }
        private DISTANCE_READING _distanceReading;
        [global::ProtoBuf.ProtoMember(19, IsRequired = false, Name = @"distanceReading", DataFormat = global::ProtoBuf.DataFormat.Default)]
        [global::System.ComponentModel.DefaultValue(default(DISTANCE_READING))]
        public DISTANCE_READING distanceReading
        {
            get { return _distanceReading; }
            set { _distanceReading = value; }
        }
        /// <summary>
        /// GPS, distance and compass are separate fields, so any subset of them can be present in
        /// one image.
        /// </summary>
        private GPS_READING _gpsReading;
        [global::ProtoBuf.ProtoMember(20, IsRequired = false, Name = @"gpsReading", DataFormat = global::ProtoBuf.DataFormat.Default)]
        [global::System.ComponentModel.DefaultValue(default(GPS_READING))]
        public GPS_READING gpsReading
        {
            get { return _gpsReading; }
            set { _gpsReading = value; }
        }
        /// <summary>
        /// Frame palette range at tag 21, separate from the range fields inside irPaletteSetup.
        /// Both can be present and hold different values.
        /// </summary>
        private FRAME_PALETTESCALE_RANGE _cameraPaletteScaling;
        [global::ProtoBuf.ProtoMember(21, IsRequired = false, Name = @"cameraPaletteScaling", DataFormat = global::ProtoBuf.DataFormat.Default)]
        [global::System.ComponentModel.DefaultValue(default(FRAME_PALETTESCALE_RANGE))]
        public FRAME_PALETTESCALE_RANGE cameraPaletteScaling
        {
            get { return _cameraPaletteScaling; }
            set { _cameraPaletteScaling = value; }
        }
        /// <summary>
        /// An optional ZigZag int, written only when it is nonzero. This class does not decode its
        /// packed contents.
        /// </summary>
        private int _encoded_humidity_coeffs;
        [global::ProtoBuf.ProtoMember(22, IsRequired = false, Name = @"encoded_humidity_coeffs", DataFormat = global::ProtoBuf.DataFormat.ZigZag)]
        [global::System.ComponentModel.DefaultValue(default(int))]
        public int encoded_humidity_coeffs
        {
            get { return _encoded_humidity_coeffs; }
            set { _encoded_humidity_coeffs = value; }
        }
        /// <summary>
        /// The air-temperature and humidity adjustments are each wrapped in a one-field message, so
        /// their absence shows as null rather than 0.0, unlike the optional float irFpaTempC.
        /// </summary>
        private AIR_TEMPERATURE_ADJUSTMENT _airTemperatureAdjustment;
        [global::ProtoBuf.ProtoMember(23, IsRequired = false, Name = @"airTemperatureAdjustment", DataFormat = global::ProtoBuf.DataFormat.Default)]
        [global::System.ComponentModel.DefaultValue(default(AIR_TEMPERATURE_ADJUSTMENT))]
        public AIR_TEMPERATURE_ADJUSTMENT airTemperatureAdjustment
        {
            get { return _airTemperatureAdjustment; }
            set { _airTemperatureAdjustment = value; }
        }
        private HUMIDITY_ADJUSTMENT _humidityAdjustment;
        [global::ProtoBuf.ProtoMember(24, IsRequired = false, Name = @"humidityAdjustment", DataFormat = global::ProtoBuf.DataFormat.Default)]
        [global::System.ComponentModel.DefaultValue(default(HUMIDITY_ADJUSTMENT))]
        public HUMIDITY_ADJUSTMENT humidityAdjustment
        {
            get { return _humidityAdjustment; }
            set { _humidityAdjustment = value; }
        }

        /// <summary>
        /// Unknown-field store for the top-level message. Fields from a writer that declares more
        /// tags are kept here and go back out unchanged on the next serialize.
        /// </summary>
        private global::ProtoBuf.IExtension extensionObject;
        global::ProtoBuf.IExtension global::ProtoBuf.IExtensible.GetExtensionObject(bool createIfMissing)
          { return global::ProtoBuf.Extensible.GetExtensionObject(ref extensionObject, createIfMissing); }
    }
}
