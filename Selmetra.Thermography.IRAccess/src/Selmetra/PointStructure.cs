/*
 * Describes one pixel position as a protobuf-net message of two required 32-bit integers. The
 * marker messages use it for every point, corner and polygon vertex. Both values are written even
 * when 0, and both use ZigZag encoding.
 */
namespace Selmetra
{
    namespace Thermography
    {
        namespace IRAccess
        {
            namespace ProtocolBuffers
            {
                #region "Pixel indexing structure used in all functions in the library" // /////////////
                [global::ProtoBuf.ProtoContract(Name = @"PointStructure")]
                [global::System.Serializable]
                public class PointStructure : global::ProtoBuf.IExtensible // /////////////////////////PointStructure/////////////////////////
                {

                    //'  required int32 X = 1;
                    private int _X = default(int);
                    /// <summary>
                    /// ZigZag maps n to (n &lt;&lt; 1) ^ (n &gt;&gt; 31), so X = -3 is sent as 5
                    /// and X = 3 as 6, one byte each. A plain varint would spend ten bytes on any
                    /// negative value.
                    /// </summary>
                    [global::ProtoBuf.ProtoMember(1, IsRequired = true, Name = @"X", DataFormat = global::ProtoBuf.DataFormat.ZigZag)]
                    public int X
                    {
                        get { return this._X; }
                        set { this._X = value; }
                    }

                    //'  required int32 Y = 2;
                    private int _Y = default(int);
                    /// <summary>
                    /// Encoded the same way as X. A pixel at (0, 0) therefore still costs two tags
                    /// and two zero bytes, because IsRequired keeps zeros on the wire.
                    /// </summary>
                    [global::ProtoBuf.ProtoMember(2, IsRequired = true, Name = @"Y", DataFormat = global::ProtoBuf.DataFormat.ZigZag)]
                    public int Y
                    {
                        get { return this._Y; }
                        set { this._Y = value; }
                    }
                    private global::ProtoBuf.IExtension extensionObject;
                    global::ProtoBuf.IExtension global::ProtoBuf.IExtensible.GetExtensionObject(bool createIfMissing)
                      => global::ProtoBuf.Extensible.GetExtensionObject(ref extensionObject, createIfMissing);
                }

                #endregion "Pixel indexing structure used in all functions in the library"
            }
        }
    }
}
