/*
 * Defines the protobuf-net messages for user-placed measurement markers. One shared block holds a
 * marker's name, flags, temperatures and XML text, and five shape messages each pair that block
 * with PointStructure pixel positions. Every shape holds the block in a member named
 * characteristics, so code handling any marker reads name, enabled state and readings the same
 * way. Point, ellipse and line shapes use fixed single positions. The polygon keeps an ordered
 * vertex list, and the rectangle can also carry a list of further rectangles of its own type. Each
 * class keeps fields it does not declare in its own extension object.
 */
using System.Collections.Generic;
namespace Selmetra
{
    namespace Thermography
    {
        namespace IRAccess
        {
            namespace ProtocolBuffers
            {
                #region "IR LIVE - MARKER_COMMON_CHARACTERISTICS" // ///////////////////////////////

                //'message MARKER_COMMON_CHARACTERISTICS {
                //'  required string uniqueIDString = 1;
                //'  required string markerName = 2;
                //'  required bool  markerEnabledFlag= 3;
                //'  required bool  useImageEBT= 4;
                //'  optional float markerTempC_Average = 5  [default = 0.0];
                //'  optional float markerTempC_Min = 6      [default = 0.0];
                //'  optional float markerTempC_Max = 7      [default = 0.0];
                //'  optional float markerEmissivity = 8  [default = 0.0];
                //'  optional float markerBackgroundTempC = 9     [default = -274.0];
                //'  optional float markerTransmission = 10    [default = 0.0];
                //'  optional string presentationSettingsXML = 11 [default = ""];
                //'  optional string annotationsXML = 12          [default = ""];

                //'}

                [global::ProtoBuf.ProtoContract(Name = @"MARKER_COMMON_CHARACTERISTICS")]
                [global::System.Serializable]
                public class MARKER_COMMON_CHARACTERISTICS : global::ProtoBuf.IExtensible // //MARKER_COMMON_CHARACTERISTICS //
                {

                    //'  required string uniqueIDString = 1;
                    private string _uniqueIDString;
                    /// <summary>
                    /// Required strings are written as a length prefix followed by UTF-8 bytes.
                    /// This member and markerName have no initializer, so a new instance holds null
                    /// in both until a caller assigns them.
                    /// </summary>
                    [global::ProtoBuf.ProtoMember(1, IsRequired = true, Name = @"uniqueIDString", DataFormat = global::ProtoBuf.DataFormat.Default)]
                    public string uniqueIDString
                    {
                        get { return this._uniqueIDString; }
                        set { this._uniqueIDString = value; }
                    }

                    //'  required string markerName = 2;
                    private string _markerName;
                    /// <summary>
                    /// Written right after uniqueIDString because protobuf-net emits members in
                    /// number order, whatever order they are declared in.
                    /// </summary>
                    [global::ProtoBuf.ProtoMember(2, IsRequired = true, Name = @"markerName", DataFormat = global::ProtoBuf.DataFormat.Default)]
                    public string markerName
                    {
                        get { return this._markerName; }
                        set { this._markerName = value; }
                    }

                    //'  required bool  markerEnabledFlag= 3;
                    private bool _markerEnabledFlag;
                    /// <summary>
                    /// A bool goes out as a one-byte varint. IsRequired means false is sent
                    /// explicitly instead of being left out, so a stored false and a missing field
                    /// stay distinguishable on the wire.
                    /// </summary>
                    [global::ProtoBuf.ProtoMember(3, IsRequired = true, Name = @"markerEnabledFlag", DataFormat = global::ProtoBuf.DataFormat.Default)]
                    public bool markerEnabledFlag
                    {
                        get { return this._markerEnabledFlag; }
                        set { this._markerEnabledFlag = value; }
                    }

                    //'  required bool  useImageEBT= 4;
                    private bool _useImageEBT;
                    /// <summary>
                    /// Encoded like markerEnabledFlag. The code here only stores the flag; nothing
                    /// in these classes reads it.
                    /// </summary>
                    [global::ProtoBuf.ProtoMember(4, IsRequired = true, Name = @"useImageEBT", DataFormat = global::ProtoBuf.DataFormat.Default)]
                    public bool useImageEBT
                    {
                        get { return this._useImageEBT; }
                        set { this._useImageEBT = value; }
                    }

                    //'  optional float markerTempC_Average = 5 [ default = 0.0 ];
                    private float _markerTempC_Average = default(float);
                    /// <summary>
                    /// Each optional float from field 5 to field 10 is left out when it equals its
                    /// DefaultValue. A marker whose average is exactly 0 therefore costs no bytes
                    /// for it and reads back as 0 from the initializer. Any other value costs a
                    /// one-byte tag plus four bytes.
                    /// </summary>
                    [global::ProtoBuf.ProtoMember(5, IsRequired = false, Name = @"markerTempC_Average", DataFormat = global::ProtoBuf.DataFormat.FixedSize)]
                    [global::System.ComponentModel.DefaultValue(default(float))]
                    public float markerTempC_Average
                    {
                        get { return this._markerTempC_Average; }
                        set { this._markerTempC_Average = value; }
                    }

                    //'  optional float markerTempC_Min = 6     [ default = 0.0 ];
                    private float _markerTempC_Min = default(float);
                    /// <summary>
                    /// Min and Max are stored independently. Nothing here keeps Min at or below
                    /// Average, or Average at or below Max.
                    /// </summary>
                    [global::ProtoBuf.ProtoMember(6, IsRequired = false, Name = @"markerTempC_Min", DataFormat = global::ProtoBuf.DataFormat.FixedSize)]
                    [global::System.ComponentModel.DefaultValue(default(float))]
                    public float markerTempC_Min
                    {
                        get { return this._markerTempC_Min; }
                        set { this._markerTempC_Min = value; }
                    }

                    //'  optional float markerTempC_Max = 7     [ default = 0.0 ];
                    private float _markerTempC_Max = default(float);
                    [global::ProtoBuf.ProtoMember(7, IsRequired = false, Name = @"markerTempC_Max", DataFormat = global::ProtoBuf.DataFormat.FixedSize)]
                    [global::System.ComponentModel.DefaultValue(default(float))]
                    public float markerTempC_Max
                    {
                        get { return this._markerTempC_Max; }
                        set { this._markerTempC_Max = value; }
                    }

                    //'  optional float markerEmissivity = 8 [ default = 0.0 ];
                    private float _markerEmissivity = default(float);
                    [global::ProtoBuf.ProtoMember(8, IsRequired = false, Name = @"markerEmissivity", DataFormat = global::ProtoBuf.DataFormat.FixedSize)]
                    [global::System.ComponentModel.DefaultValue(default(float))]
                    public float markerEmissivity
                    {
                        get { return this._markerEmissivity; }
                        set { this._markerEmissivity = value; }
                    }

                    //'  optional float markerBackgroundTempC = 9     [ default = -274.0 ];
                    private float _markerBackgroundTempC = (float)-274;
                    /// <summary>
                    /// The default here is -274, not 0. A value of -274 is not written, and a
                    /// reader that finds no field 9 keeps -274 from this initializer. A value of 0,
                    /// by contrast, is written as a five-byte field. The initializer and the
                    /// DefaultValue attribute must match for that round trip to hold.
                    /// </summary>
                    [global::ProtoBuf.ProtoMember(9, IsRequired = false, Name = @"markerBackgroundTempC", DataFormat = global::ProtoBuf.DataFormat.FixedSize)]
                    [global::System.ComponentModel.DefaultValue((float)-274)]
                    public float markerBackgroundTempC
                    {
                        get { return this._markerBackgroundTempC; }
                        set { this._markerBackgroundTempC = value; }
                    }

                    //'  optional float markerTransmission = 10    [ default = 0.0 ];
                    private float _markerTransmission = default(float);
                    /// <summary>
                    /// Back to a default of 0, like fields 5 to 8. Only field 9 in this message
                    /// uses a non-zero default.
                    /// </summary>
                    [global::ProtoBuf.ProtoMember(10, IsRequired = false, Name = @"markerTransmission", DataFormat = global::ProtoBuf.DataFormat.FixedSize)]
                    [global::System.ComponentModel.DefaultValue(default(float))]
                    public float markerTransmission
                    {
                        get { return this._markerTransmission; }
                        set { this._markerTransmission = value; }
                    }

                    //'  optional string presentationSettingsXML = 11 [default = ""];
                    private string _presentationSettingsXML = "";
                    /// <summary>
                    /// A value equal to the default is not written, and a missing field leaves the
                    /// initializer in place. This member therefore reads back as the initializer,
                    /// not null, when nothing was stored. The XML travels as an opaque string and
                    /// is not parsed in this class.
                    /// </summary>
                    [global::ProtoBuf.ProtoMember(11, IsRequired = false, Name = @"presentationSettingsXML", DataFormat = global::ProtoBuf.DataFormat.Default)]
                    [global::System.ComponentModel.DefaultValue("")]
                    public string presentationSettingsXML
                    {
                        get { return this._presentationSettingsXML; }
                        set { this._presentationSettingsXML = value; }
                    }

                    //'  optional string annotationsXML = 12          [default = ""];
                    private string _annotationsXML = "";
                    /// <summary>
                    /// Same default and omission handling as presentationSettingsXML; the two
                    /// strings are independent of each other.
                    /// </summary>
                    [global::ProtoBuf.ProtoMember(12, IsRequired = false, Name = @"annotationsXML", DataFormat = global::ProtoBuf.DataFormat.Default)]
                    [global::System.ComponentModel.DefaultValue("")]
                    public string annotationsXML
                    {
                        get { return this._annotationsXML; }
                        set { this._annotationsXML = value; }
                    }
                    /// <summary>
                    /// Each message class has its own extension object, so unknown fields are
                    /// preserved at the nesting level where they were found.
                    /// </summary>
                    private global::ProtoBuf.IExtension extensionObject;
                    global::ProtoBuf.IExtension global::ProtoBuf.IExtensible.GetExtensionObject(bool createIfMissing)
                      => global::ProtoBuf.Extensible.GetExtensionObject(ref extensionObject, createIfMissing);
                } //message MARKER_COMMON_CHARACTERISTICS /////


                #endregion "IR LIVE - MARKER_COMMON_CHARACTERISTICS"




                // ///////////////////////////////////////////////

                #region "IR LIVE - USER_DEFINED_MARKER_POINT" // ///////////////////////////////

                //'message USER_DEFINED_MARKER_POINT {
                //'  required PointStructure markerPixelIndex = 1;
                //'  required MARKER_COMMON_CHARACTERISTICS characteristics = 2;
                //'}

                [global::ProtoBuf.ProtoContract(Name = @"USER_DEFINED_MARKER_POINT")]
                [global::System.Serializable]
                public class USER_DEFINED_MARKER_POINT : global::ProtoBuf.IExtensible //USER_DEFINED_MARKER_POINT ////
                {

                    //'required PointStructure markerPixelIndex = 1;
                    private PointStructure _markerPixelIndex = null;
                    /// <summary>
                    /// A point marker is one pixel plus the shared block. Both members start null,
                    /// and nothing in this class creates them, so the caller supplies both before
                    /// writing.
                    /// </summary>
                    [global::ProtoBuf.ProtoMember(1, IsRequired = true, Name = @"markerPixelIndex", DataFormat = global::ProtoBuf.DataFormat.Default)]
                    public PointStructure markerPixelIndex
                    {
                        get { return this._markerPixelIndex; }
                        set { this._markerPixelIndex = value; }
                    }

                    //'required MARKER_COMMON_CHARACTERISTICS characteristics = 2;
                    private MARKER_COMMON_CHARACTERISTICS _characteristics = null;
                    /// <summary>
                    /// Nested as a length-prefixed sub-message, so adding fields to
                    /// MARKER_COMMON_CHARACTERISTICS does not disturb the numbering of this
                    /// message.
                    /// </summary>
                    [global::ProtoBuf.ProtoMember(2, IsRequired = true, Name = @"characteristics", DataFormat = global::ProtoBuf.DataFormat.Default)]
                    public MARKER_COMMON_CHARACTERISTICS characteristics
                    {
                        get { return this._characteristics; }
                        set { this._characteristics = value; }
                    }
                    private global::ProtoBuf.IExtension extensionObject;
                    global::ProtoBuf.IExtension global::ProtoBuf.IExtensible.GetExtensionObject(bool createIfMissing)
                      => global::ProtoBuf.Extensible.GetExtensionObject(ref extensionObject, createIfMissing);
                } //end of USER_DEFINED_MARKER_POINT ///////

                #endregion "IR LIVE - USER_DEFINED_MARKER_POINT"




                // ///////////////////////////////////////////////

                #region "IR LIVE - USER_DEFINED_MARKER_RECTANGLE" // ///////////////////////////////

                //'message USER_DEFINED_MARKER_RECTANGLE {
                //'  required PointStructure markerPixelIndexUL = 1;
                //'  required PointStructure markerPixelIndexLR = 2;
                //'  required MARKER_COMMON_CHARACTERISTICS characteristics = 3;
                //'  repeated USER_DEFINED_MARKER_RECTANGLE additional_rect_markers =4;

                //'}

                [global::ProtoBuf.ProtoContract(Name = @"USER_DEFINED_MARKER_RECTANGLE")]
                [global::System.Serializable]
                public class USER_DEFINED_MARKER_RECTANGLE : global::ProtoBuf.IExtensible
                {//USER_DEFINED_MARKER_RECTANGLE ////

                    //'  required PointStructure markerPixelIndexUL = 1;
                    private PointStructure _markerPixelIndexUL = null;
                    /// <summary>
                    /// UL and LR are two corner pixels stored exactly as given. The class does not
                    /// check their order, so a rectangle whose UL lies right of or below its LR is
                    /// written unchanged.
                    /// </summary>
                    [global::ProtoBuf.ProtoMember(1, IsRequired = true, Name = @"markerPixelIndexUL", DataFormat = global::ProtoBuf.DataFormat.Default)]
                    public PointStructure markerPixelIndexUL
                    {
                        get { return this._markerPixelIndexUL; }
                        set { this._markerPixelIndexUL = value; }
                    }

                    //'  required PointStructure markerPixelIndexLR = 2;
                    private PointStructure _markerPixelIndexLR = null;
                    /// <summary>
                    /// Both corners are separate PointStructure objects. Assigning the same
                    /// instance to both makes later edits through one corner show up in the other.
                    /// </summary>
                    [global::ProtoBuf.ProtoMember(2, IsRequired = true, Name = @"markerPixelIndexLR", DataFormat = global::ProtoBuf.DataFormat.Default)]
                    public PointStructure markerPixelIndexLR
                    {
                        get { return this._markerPixelIndexLR; }
                        set { this._markerPixelIndexLR = value; }
                    }

                    //'  required MARKER_COMMON_CHARACTERISTICS characteristics = 3;
                    private MARKER_COMMON_CHARACTERISTICS _characteristics = null;
                    /// <summary>
                    /// Same shared block and number position as the ellipse and line shapes, so
                    /// code reading field 3 of those messages handles it the same way.
                    /// </summary>
                    [global::ProtoBuf.ProtoMember(3, IsRequired = true, Name = @"characteristics", DataFormat = global::ProtoBuf.DataFormat.Default)]
                    public MARKER_COMMON_CHARACTERISTICS characteristics
                    {
                        get { return this._characteristics; }
                        set { this._characteristics = value; }
                    }
                    /// <summary>
                    /// The extension object is declared before field 4. protobuf-net orders members
                    /// by number, not by declaration, so this placement does not change the bytes.
                    /// </summary>
                    private global::ProtoBuf.IExtension extensionObject;
                    global::ProtoBuf.IExtension global::ProtoBuf.IExtensible.GetExtensionObject(bool createIfMissing)
                      => global::ProtoBuf.Extensible.GetExtensionObject(ref extensionObject, createIfMissing);


                    //'  repeated USER_DEFINED_MARKER_RECTANGLE additional_rect_markers =4;
                    private readonly global::System.Collections.Generic.List<USER_DEFINED_MARKER_RECTANGLE> _additional_rect_markers = new global::System.Collections.Generic.List<USER_DEFINED_MARKER_RECTANGLE>();
                    /// <summary>
                    /// Each entry is a full USER_DEFINED_MARKER_RECTANGLE that may hold its own
                    /// list, so rectangles can nest to any depth. Every entry is written as a
                    /// separate field-4 sub-message in list order, and an empty list writes
                    /// nothing. This member has no IsRequired, unlike fields 1 to 3.
                    /// </summary>
                    [global::ProtoBuf.ProtoMember(4, Name = @"additional_rect_markers", DataFormat = global::ProtoBuf.DataFormat.Default)]
                    public global::System.Collections.Generic.List<USER_DEFINED_MARKER_RECTANGLE> additional_rect_markers
                    {
                        get
                        {
                            // There is no setter. The list is created once with the object, and
                            // protobuf-net appends decoded entries to this same instance, so
                            // callers add or clear items instead of replacing the list. Merging
                            // bytes into an object that already holds entries adds to them.
                            return this._additional_rect_markers;
                        }
                    }

                } //end of USER_DEFINED_MARKER_RECTANGLE ///////

                #endregion "IR LIVE - USER_DEFINED_MARKER_RECTANGLE"




                // ///////////////////////////////////////////////

                #region "IR LIVE - USER_DEFINED_MARKER_POINT_ELLIPSE" // //////////////////////////////

                //'message USER_DEFINED_MARKER_POINT_ELLIPSE {
                //'  required PointStructure markerPixelIndexUL = 1;
                //'  required PointStructure markerPixelIndexLR = 2;
                //'  required MARKER_COMMON_CHARACTERISTICS characteristics = 3;

                //'}

                [global::ProtoBuf.ProtoContract(Name = @"USER_DEFINED_MARKER_POINT_ELLIPSE")]
                [global::System.Serializable]
                public class USER_DEFINED_MARKER_POINT_ELLIPSE : global::ProtoBuf.IExtensible // //USER_DEFINED_MARKER_POINT_ELLIPSE ////
                {

                    //'  required PointStructure markerPixelIndexUL = 1;
                    private PointStructure _markerPixelIndexUL = null;
                    /// <summary>
                    /// Carries the same two corner fields, with the same numbers and types, as the
                    /// rectangle but no nested list. Its fields 1 to 3 are laid out like a
                    /// rectangle's, and only the message type chosen by the container tells the two
                    /// shapes apart.
                    /// </summary>
                    [global::ProtoBuf.ProtoMember(1, IsRequired = true, Name = @"markerPixelIndexUL", DataFormat = global::ProtoBuf.DataFormat.Default)]
                    public PointStructure markerPixelIndexUL
                    {
                        get { return this._markerPixelIndexUL; }
                        set { this._markerPixelIndexUL = value; }
                    }

                    //'  required PointStructure markerPixelIndexLR = 2;
                    private PointStructure _markerPixelIndexLR = null;
                    /// <summary>
                    /// As with the rectangle, the corners are not ordered or validated here.
                    /// </summary>
                    [global::ProtoBuf.ProtoMember(2, IsRequired = true, Name = @"markerPixelIndexLR", DataFormat = global::ProtoBuf.DataFormat.Default)]
                    public PointStructure markerPixelIndexLR
                    {
                        get { return this._markerPixelIndexLR; }
                        set { this._markerPixelIndexLR = value; }
                    }

                    //'  required MARKER_COMMON_CHARACTERISTICS characteristics = 3;
                    private MARKER_COMMON_CHARACTERISTICS _characteristics = null;
                    /// <summary>
                    /// Same shared-block member as every other shape, so name and temperatures are
                    /// read the same way for an ellipse.
                    /// </summary>
                    [global::ProtoBuf.ProtoMember(3, IsRequired = true, Name = @"characteristics", DataFormat = global::ProtoBuf.DataFormat.Default)]
                    public MARKER_COMMON_CHARACTERISTICS characteristics
                    {
                        get { return this._characteristics; }
                        set { this._characteristics = value; }
                    }
                    private global::ProtoBuf.IExtension extensionObject;
                    global::ProtoBuf.IExtension global::ProtoBuf.IExtensible.GetExtensionObject(bool createIfMissing)
                      => global::ProtoBuf.Extensible.GetExtensionObject(ref extensionObject, createIfMissing);
                } //end of USER_DEFINED_MARKER_POINT_ELLIPSE /////

                #endregion "IR LIVE - USER_DEFINED_MARKER_POINT_ELLIPSE"








                // ///////////////////////////////////////////////

                #region "IR LIVE - USER_DEFINED_MARKER_POINT_LINE" // /////////////////////////////

                //'message USER_DEFINED_MARKER_POINT_LINE {
                //'  required PointStructure markerPixelIndexStart = 1;
                //'  required PointStructure markerPixelIndexFinish = 2;
                //'  required MARKER_COMMON_CHARACTERISTICS characteristics = 3;

                //'}

                [global::ProtoBuf.ProtoContract(Name = @"USER_DEFINED_MARKER_POINT_LINE")]
                [global::System.Serializable]
                public class USER_DEFINED_MARKER_POINT_LINE : global::ProtoBuf.IExtensible // //USER_DEFINED_MARKER_POINT_LINE ////
                {

                    //'  required PointStructure markerPixelIndexStart = 1;
                    private PointStructure _markerPixelIndexStart = null;
                    /// <summary>
                    /// Start and finish are separate numbered fields, so the direction of the line
                    /// survives a round trip. Swapping them changes the stored marker.
                    /// </summary>
                    [global::ProtoBuf.ProtoMember(1, IsRequired = true, Name = @"markerPixelIndexStart", DataFormat = global::ProtoBuf.DataFormat.Default)]
                    public PointStructure markerPixelIndexStart
                    {
                        get { return this._markerPixelIndexStart; }
                        set { this._markerPixelIndexStart = value; }
                    }

                    //'  required PointStructure markerPixelIndexFinish = 2;
                    private PointStructure _markerPixelIndexFinish = null;
                    /// <summary>
                    /// A line whose start and finish are the same pixel is accepted and written
                    /// like any other.
                    /// </summary>
                    [global::ProtoBuf.ProtoMember(2, IsRequired = true, Name = @"markerPixelIndexFinish", DataFormat = global::ProtoBuf.DataFormat.Default)]
                    public PointStructure markerPixelIndexFinish
                    {
                        get { return this._markerPixelIndexFinish; }
                        set { this._markerPixelIndexFinish = value; }
                    }

                    //'  required MARKER_COMMON_CHARACTERISTICS characteristics = 3;
                    private MARKER_COMMON_CHARACTERISTICS _characteristics = null;
                    /// <summary>
                    /// The shared block is field 3 here but field 2 in the point and polygon
                    /// shapes, so code that reads raw field numbers must know which shape it has.
                    /// </summary>
                    [global::ProtoBuf.ProtoMember(3, IsRequired = true, Name = @"characteristics", DataFormat = global::ProtoBuf.DataFormat.Default)]
                    public MARKER_COMMON_CHARACTERISTICS characteristics
                    {
                        get { return this._characteristics; }
                        set { this._characteristics = value; }
                    }
                    private global::ProtoBuf.IExtension extensionObject;
                    global::ProtoBuf.IExtension global::ProtoBuf.IExtensible.GetExtensionObject(bool createIfMissing)
                      => global::ProtoBuf.Extensible.GetExtensionObject(ref extensionObject, createIfMissing);
                } //end of USER_DEFINED_MARKER_POINT_LINE /////

                #endregion "IR LIVE - USER_DEFINED_MARKER_POINT_LINE"




                // ///////////////////////////////////////////////

                #region "IR LIVE - USER_DEFINED_MARKER_POINT_POLYGON" // /////////////////////////////

                //'message USER_DEFINED_MARKER_POINT_POLYGON {
                //'  repeated PointStructure markerPixelXIndices = 1;
                //'  required MARKER_COMMON_CHARACTERISTICS characteristics = 2;
                //'}

                [global::ProtoBuf.ProtoContract(Name = @"USER_DEFINED_MARKER_POINT_POLYGON")]
                [global::System.Serializable]
                public class USER_DEFINED_MARKER_POINT_POLYGON : global::ProtoBuf.IExtensible // //USER_DEFINED_MARKER_POINT_POLYGON ////
                {
                    //'  repeated PointStructure markerPixelXIndices = 1;
                    private readonly global::System.Collections.Generic.List<PointStructure> _markerPixelXIndices = new global::System.Collections.Generic.List<PointStructure>();
                    /// <summary>
                    /// Vertices keep list order. Each PointStructure is written as its own field-1
                    /// sub-message, so a three-vertex polygon emits three field-1 entries followed
                    /// by field 2. Nothing here sets a minimum count, and an empty list writes no
                    /// field 1.
                    /// </summary>
                    [global::ProtoBuf.ProtoMember(1, Name = @"markerPixelXIndices", DataFormat = global::ProtoBuf.DataFormat.Default)]
                    public global::System.Collections.Generic.List<PointStructure> markerPixelXIndices
                    {
                        get
                        {
                            // Getter-only, like the rectangle's list, so reading into an object
                            // that already holds vertices appends the decoded ones after them.
                            return this._markerPixelXIndices;
                        }
                    }

                    //'  required MARKER_COMMON_CHARACTERISTICS characteristics = 2;
                    private MARKER_COMMON_CHARACTERISTICS _characteristics = null;
                    /// <summary>
                    /// Field 2 here because the vertex list takes field 1. In the point shape, the
                    /// shared block is also field 2.
                    /// </summary>
                    [global::ProtoBuf.ProtoMember(2, IsRequired = true, Name = @"characteristics", DataFormat = global::ProtoBuf.DataFormat.Default)]
                    public MARKER_COMMON_CHARACTERISTICS characteristics
                    {
                        get { return this._characteristics; }
                        set { this._characteristics = value; }
                    }
                    private global::ProtoBuf.IExtension extensionObject;
                    /// <summary>
                    /// Unknown fields read into a polygon stay with that polygon object and are
                    /// written back with it.
                    /// </summary>
                    global::ProtoBuf.IExtension global::ProtoBuf.IExtensible.GetExtensionObject(bool createIfMissing)
                      => global::ProtoBuf.Extensible.GetExtensionObject(ref extensionObject, createIfMissing);
                } //end of USER_DEFINED_MARKER_POINT_POLYGON /////

                #endregion "IR LIVE - USER_DEFINED_MARKER_POINT_POLYGON"
            }
        }
    }
}
