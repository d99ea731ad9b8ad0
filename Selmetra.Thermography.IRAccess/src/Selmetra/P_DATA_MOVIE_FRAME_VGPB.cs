/*
 * Defines the protobuf-net contract for the capture parameters stored with one movie frame. It
 * holds three required floats that are always written, one optional float that is left off the
 * wire when it equals 0, and six optional nested readings that are written only when they are not
 * null. protobuf-net matches members by their ProtoMember numbers, not by their names, so those
 * numbers are the contract shared with every reader and writer of these bytes. Each nested reading
 * travels as a length-prefixed sub-message. Fields this class does not declare are kept in an
 * extension object, so they survive a read followed by a write.
 */
namespace Selmetra
{
    namespace Thermography
    {
        namespace IRAccess
        {
            namespace ProtocolBuffers
            {
                #region "IR LIVE - P_DATA_MOVIE_FRAME" // ////////////////////////////////////////////////

                //'message P_DATA_MOVIE_FRAME {
                //'  required float capturedEmissivity = 1;
                //'  required float capturedBackgroundTempC = 2;
                //'  required float capturedTransmissionFactor = 3;
                //'  optional float irFpaTempC = 4    [ default = 0.0 ];
                //'  optional COMPASS_READING compassReading = 5;
                //'  optional DISTANCE_READING distanceReading = 6;
                //'  optional GPS_READING gpsReading = 7;
                //'  optional FRAME_PALETTESCALE_RANGE cameraPaletteScaling = 8;
                //'  optional AIR_TEMPERATURE_ADJUSTMENT airTemperatureAdjustment = 9;
                //'  optional HUMIDITY_ADJUSTMENT humidityAdjustment = 10;

                //'}

                [global::ProtoBuf.ProtoContract(Name = @"P_DATA_MOVIE_FRAME_VGPB")]
                [global::System.Serializable]
                public class P_DATA_MOVIE_FRAME_VGPB : global::ProtoBuf.IExtensible // /////////// P_DATA_MOVIE_FRAME //////////////
                {

                    //' required float capturedEmissivity = 1;
                    private float _capturedEmissivity;
                    /// <summary>
                    /// IsRequired makes protobuf-net write this value even when it is 0. With
                    /// FixedSize, each float costs a one-byte tag plus four bytes, so the three
                    /// required fields add at least 15 bytes to every frame.
                    /// </summary>
                    [global::ProtoBuf.ProtoMember(1, IsRequired = true, Name = @"capturedEmissivity", DataFormat = global::ProtoBuf.DataFormat.FixedSize)]
                    public float capturedEmissivity
                    {
                        get { return this._capturedEmissivity; }
                        set { this._capturedEmissivity = value; }
                    }

                    //' required float capturedBackgroundTempC = 2;
                    private float _capturedBackgroundTempC;
                    /// <summary>
                    /// Encoded the same way as capturedEmissivity. Renumbering it would make frames
                    /// written before and after the change disagree about which float is which.
                    /// </summary>
                    [global::ProtoBuf.ProtoMember(2, IsRequired = true, Name = @"capturedBackgroundTempC", DataFormat = global::ProtoBuf.DataFormat.FixedSize)]
                    public float capturedBackgroundTempC
                    {
                        get { return this._capturedBackgroundTempC; }
                        set { this._capturedBackgroundTempC = value; }
                    }

                    //' required float capturedTransmissionFactor = 3;
                    private float _capturedTransmissionFactor;
                    /// <summary>
                    /// This is the last required member. Because protobuf-net emits members in
                    /// number order, these three floats always open the encoded frame.
                    /// </summary>
                    [global::ProtoBuf.ProtoMember(3, IsRequired = true, Name = @"capturedTransmissionFactor", DataFormat = global::ProtoBuf.DataFormat.FixedSize)]
                    public float capturedTransmissionFactor
                    {
                        get { return this._capturedTransmissionFactor; }
                        set { this._capturedTransmissionFactor = value; }
                    }

                    //'optional float irFpaTempC = 4    [ default = 0.0 ];
                    private float _irFpaTempC = default(float);
                    /// <summary>
                    /// DefaultValue is 0, so a value of exactly 0 is not written. A reader that
                    /// finds no field 4 keeps the field initializer, which is also 0. The
                    /// initializer and the attribute must stay equal, or a stored 0 would read back
                    /// as something else.
                    /// </summary>
                    [global::ProtoBuf.ProtoMember(4, IsRequired = false, Name = @"irFpaTempC", DataFormat = global::ProtoBuf.DataFormat.FixedSize)]
                    [global::System.ComponentModel.DefaultValue(default(float))]
                    public float irFpaTempC
                    {
                        get { return this._irFpaTempC; }
                        set { this._irFpaTempC = value; }
                    }

                    //' optional COMPASS_READING compassReading = 5;
                    private COMPASS_READING _compassReading = null;
                    /// <summary>
                    /// Reference members start null and are written only when set. A frame read
                    /// without field 5 leaves this null, so callers check before they dereference
                    /// it.
                    /// </summary>
                    [global::ProtoBuf.ProtoMember(5, IsRequired = false, Name = @"compassReading", DataFormat = global::ProtoBuf.DataFormat.Default)]
                    [global::System.ComponentModel.DefaultValue(null)]
                    public COMPASS_READING compassReading
                    {
                        get { return this._compassReading; }
                        set { this._compassReading = value; }
                    }

                    //' optional DISTANCE_READING distanceReading = 6;
                    private DISTANCE_READING _distanceReading = null;
                    /// <summary>
                    /// Same null handling as compassReading. Setting one optional reading never
                    /// causes another to be written.
                    /// </summary>
                    [global::ProtoBuf.ProtoMember(6, IsRequired = false, Name = @"distanceReading", DataFormat = global::ProtoBuf.DataFormat.Default)]
                    [global::System.ComponentModel.DefaultValue(null)]
                    public DISTANCE_READING distanceReading
                    {
                        get { return this._distanceReading; }
                        set { this._distanceReading = value; }
                    }

                    //' optional GPS_READING gpsReading = 7;
                    private GPS_READING _gpsReading = null;
                    [global::ProtoBuf.ProtoMember(7, IsRequired = false, Name = @"gpsReading", DataFormat = global::ProtoBuf.DataFormat.Default)]
                    [global::System.ComponentModel.DefaultValue(null)]
                    public GPS_READING gpsReading
                    {
                        get { return this._gpsReading; }
                        set { this._gpsReading = value; }
                    }

                    //' optional FRAME_PALETTESCALE_RANGE cameraPaletteScaling = 8;
                    private FRAME_PALETTESCALE_RANGE _cameraPaletteScaling = null;
                    /// <summary>
                    /// Field numbers up to 15, including field 10 below, still need only a one-byte
                    /// tag. Adding members numbered above 15 would cost two tag bytes each.
                    /// </summary>
                    [global::ProtoBuf.ProtoMember(8, IsRequired = false, Name = @"cameraPaletteScaling", DataFormat = global::ProtoBuf.DataFormat.Default)]
                    [global::System.ComponentModel.DefaultValue(null)]
                    public FRAME_PALETTESCALE_RANGE cameraPaletteScaling
                    {
                        get { return this._cameraPaletteScaling; }
                        set { this._cameraPaletteScaling = value; }
                    }

                    //' optional AIR_TEMPERATURE_ADJUSTMENT airTemperatureAdjustment = 9;
                    private AIR_TEMPERATURE_ADJUSTMENT _airTemperatureAdjustment = null;
                    /// <summary>
                    /// A nested message that is set but has all of its own fields at their defaults
                    /// is still written, as a field with an empty length-prefixed body.
                    /// </summary>
                    [global::ProtoBuf.ProtoMember(9, IsRequired = false, Name = @"airTemperatureAdjustment", DataFormat = global::ProtoBuf.DataFormat.Default)]
                    [global::System.ComponentModel.DefaultValue(null)]
                    public AIR_TEMPERATURE_ADJUSTMENT airTemperatureAdjustment
                    {
                        get { return this._airTemperatureAdjustment; }
                        set { this._airTemperatureAdjustment = value; }
                    }

                    //' optional HUMIDITY_ADJUSTMENT humidityAdjustment = 10;
                    private HUMIDITY_ADJUSTMENT _humidityAdjustment = null;
                    [global::ProtoBuf.ProtoMember(10, IsRequired = false, Name = @"humidityAdjustment", DataFormat = global::ProtoBuf.DataFormat.Default)]
                    [global::System.ComponentModel.DefaultValue(null)]
                    public HUMIDITY_ADJUSTMENT humidityAdjustment
                    {
                        get { return this._humidityAdjustment; }
                        set { this._humidityAdjustment = value; }
                    }
                    /// <summary>
                    /// Holds fields whose numbers this contract does not declare. protobuf-net
                    /// creates it only when first needed, so data from a writer with more fields is
                    /// carried through a read and re-write instead of being dropped.
                    /// </summary>
                    private global::ProtoBuf.IExtension extensionObject;
                    /// <summary>
                    /// With createIfMissing false, this returns the stored object, which may be
                    /// null. With true, it allocates one and stores it through the ref, so later
                    /// calls get the same instance.
                    /// </summary>
                    global::ProtoBuf.IExtension global::ProtoBuf.IExtensible.GetExtensionObject(bool createIfMissing)
                      => global::ProtoBuf.Extensible.GetExtensionObject(ref extensionObject, createIfMissing);
                } // ////////// end of P_DATA_MOVIE_FRAME //////////////

                #endregion "IR LIVE - P_DATA_MOVIE_FRAME"
            }
        }
    }
}
