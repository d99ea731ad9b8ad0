/*
 * Defines two protobuf-net messages for wireless devices. One describes a device by number, two
 * strings and an FWCS_WDeviceItemMode value. The other holds one measurement string tied to a
 * device number, a frame index and a time offset. Every field in both is required, so each is
 * written even at its default.
 */
namespace Selmetra
{
    namespace Thermography
    {
        namespace IRAccess
        {
            namespace ProtocolBuffers
            {
                [global::ProtoBuf.ProtoContract(Name = @"WIRELESS_FWCS_DEVICE_INFO_VGPB")]
                [global::System.Serializable]
                public class WIRELESS_FWCS_DEVICE_INFO_VGPB : global::ProtoBuf.IExtensible
                {
                    private int _deviceNumber;
                    /// <summary>
                    /// This message writes its number with ZigZag, while
                    /// WIRELESS_FWCS_DEVICE_DATA_RECORD writes its deviceNumber with
                    /// TwosComplement. Device 5 becomes the varint 10 here but 5 in the record, so
                    /// each message must be read with its own contract.
                    /// </summary>
                    [global::ProtoBuf.ProtoMember(1, IsRequired = true, Name = @"deviceNumber", DataFormat = global::ProtoBuf.DataFormat.ZigZag)]
                    public int deviceNumber
                    {
                        get { return this._deviceNumber; }
                        set { this._deviceNumber = value; }
                    }

                    private string _deviceInfo;
                    /// <summary>
                    /// Both strings start null and are free text. The class neither checks nor
                    /// parses their content.
                    /// </summary>
                    [global::ProtoBuf.ProtoMember(2, IsRequired = true, Name = @"deviceInfo", DataFormat = global::ProtoBuf.DataFormat.Default)]
                    public string deviceInfo
                    {
                        get { return this._deviceInfo; }
                        set { this._deviceInfo = value; }
                    }

                    private string _deviceUserString;
                    [global::ProtoBuf.ProtoMember(3, IsRequired = true, Name = @"deviceUserString", DataFormat = global::ProtoBuf.DataFormat.Default)]
                    public string deviceUserString
                    {
                        get { return this._deviceUserString; }
                        set { this._deviceUserString = value; }
                    }

                    private FWCS_WDeviceItemMode _deviceDisplaySaveMode;
                    /// <summary>
                    /// The enum goes out as a varint of its underlying number. Renaming enum
                    /// members leaves stored data intact, but renumbering them changes what stored
                    /// data decodes to.
                    /// </summary>
                    [global::ProtoBuf.ProtoMember(4, IsRequired = true, Name = @"deviceDisplaySaveMode", DataFormat = global::ProtoBuf.DataFormat.TwosComplement)]
                    public FWCS_WDeviceItemMode deviceDisplaySaveMode
                    {
                        get { return this._deviceDisplaySaveMode; }
                        set { this._deviceDisplaySaveMode = value; }
                    }
                    private global::ProtoBuf.IExtension extensionObject;
                    global::ProtoBuf.IExtension global::ProtoBuf.IExtensible.GetExtensionObject(bool createIfMissing)
                      => global::ProtoBuf.Extensible.GetExtensionObject(ref extensionObject, createIfMissing);
                }

                [global::ProtoBuf.ProtoContract(Name = @"WIRELESS_FWCS_DEVICE_DATA_RECORD")]
                [global::System.Serializable]
                public class WIRELESS_FWCS_DEVICE_DATA_RECORD : global::ProtoBuf.IExtensible
                {
                    private int _deviceNumber;
                    /// <summary>
                    /// TwosComplement is a plain varint. Values 0 to 127 take one byte, and any
                    /// negative value takes ten bytes.
                    /// </summary>
                    [global::ProtoBuf.ProtoMember(1, IsRequired = true, Name = @"deviceNumber", DataFormat = global::ProtoBuf.DataFormat.TwosComplement)]
                    public int deviceNumber
                    {
                        get { return this._deviceNumber; }
                        set { this._deviceNumber = value; }
                    }

                    private int _recordOffset_ms;
                    /// <summary>
                    /// Also a plain varint, so negative offsets are stored but cost ten bytes.
                    /// Values beyond the int range cannot be held here at all.
                    /// </summary>
                    [global::ProtoBuf.ProtoMember(2, IsRequired = true, Name = @"recordOffset_ms", DataFormat = global::ProtoBuf.DataFormat.TwosComplement)]
                    public int recordOffset_ms
                    {
                        get { return this._recordOffset_ms; }
                        set { this._recordOffset_ms = value; }
                    }

                    private int _frameIndex;
                    /// <summary>
                    /// The frame index is stored as given. Nothing in this class checks it against
                    /// the frames of a movie.
                    /// </summary>
                    [global::ProtoBuf.ProtoMember(3, IsRequired = true, Name = @"frameIndex", DataFormat = global::ProtoBuf.DataFormat.TwosComplement)]
                    public int frameIndex
                    {
                        get { return this._frameIndex; }
                        set { this._frameIndex = value; }
                    }

                    private string _measurement;
                    /// <summary>
                    /// The measurement travels as a length-prefixed UTF-8 string and is not parsed
                    /// here. Any number format inside it is decided by whoever writes it.
                    /// </summary>
                    [global::ProtoBuf.ProtoMember(4, IsRequired = true, Name = @"measurement", DataFormat = global::ProtoBuf.DataFormat.Default)]
                    public string measurement
                    {
                        get { return this._measurement; }
                        set { this._measurement = value; }
                    }
                    private global::ProtoBuf.IExtension extensionObject;
                    global::ProtoBuf.IExtension global::ProtoBuf.IExtensible.GetExtensionObject(bool createIfMissing)
                      => global::ProtoBuf.Extensible.GetExtensionObject(ref extensionObject, createIfMissing);
                }
            }
        }
    }
}
