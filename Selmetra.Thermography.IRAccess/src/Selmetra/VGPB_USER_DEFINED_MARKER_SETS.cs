/*
 * Groups the marker shapes into the sets stored with an image or a recording.
 * USER_DEFINED_MARKER_WRAPPER holds at most one marker of each shape in five optional slots.
 * USER_DEFINED_MARKER_COLLECTION puts wrappers in its four named slots and in a repeated list.
 * RECORDING_MARKER_COLLECTION makes its four named markers required and types them directly as
 * point or rectangle, while keeping the same wrapper list. All three are protobuf-net contracts,
 * so field numbers, not names, tie them to stored data.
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
                /// <summary>
                /// Any number of the five slots may be set at once, because the class does not
                /// limit this. Only non-null slots are written. A reader learns the shape from
                /// which slots come back non-null, so a wrapper with no slot set reads back as an
                /// empty marker.
                /// </summary>
                [global::ProtoBuf.ProtoContract(Name = @"USER_DEFINED_MARKER_WRAPPER")]
                [global::System.Serializable]
                public class USER_DEFINED_MARKER_WRAPPER : global::ProtoBuf.IExtensible
                {
                    //message USER_DEFINED_MARKER_WRAPPER {
                    // optional USER_DEFINED_MARKER_POINT markerPoint = 1;
                    private USER_DEFINED_MARKER_POINT _markerPoint = null;
                    /// <summary>
                    /// DefaultValue(null) makes protobuf-net skip null slots. A wrapper holding
                    /// only a line therefore costs the bytes of field 2 alone.
                    /// </summary>
                    [global::ProtoBuf.ProtoMember(1, IsRequired = false, Name = @"markerPoint", DataFormat = global::ProtoBuf.DataFormat.Default)]
                    [global::System.ComponentModel.DefaultValue(null)]
                    public USER_DEFINED_MARKER_POINT markerPoint
                    {
                        get { return this._markerPoint; }
                        set { this._markerPoint = value; }
                    }


                    // optional USER_DEFINED_MARKER_POINT_LINE markerLine = 2;
                    private USER_DEFINED_MARKER_POINT_LINE _markerLine = null;
                    /// <summary>
                    /// The slot order, point, line, rectangle, ellipse, polygon, is fixed by the
                    /// numbers 1 to 5. Reordering the numbers would move stored shapes into
                    /// different slots.
                    /// </summary>
                    [global::ProtoBuf.ProtoMember(2, IsRequired = false, Name = @"markerLine", DataFormat = global::ProtoBuf.DataFormat.Default)]
                    [global::System.ComponentModel.DefaultValue(null)]
                    public USER_DEFINED_MARKER_POINT_LINE markerLine
                    {
                        get { return this._markerLine; }
                        set { this._markerLine = value; }
                    }


                    // optional USER_DEFINED_MARKER_RECTANGLE markerRectangle = 3;
                    private USER_DEFINED_MARKER_RECTANGLE _markerRectangle = null;
                    [global::ProtoBuf.ProtoMember(3, IsRequired = false, Name = @"markerRectangle", DataFormat = global::ProtoBuf.DataFormat.Default)]
                    [global::System.ComponentModel.DefaultValue(null)]
                    public USER_DEFINED_MARKER_RECTANGLE markerRectangle
                    {
                        get { return this._markerRectangle; }
                        set { this._markerRectangle = value; }
                    }

                    // optional USER_DEFINED_MARKER_POINT_ELLIPSE markerEllipse = 4;
                    private USER_DEFINED_MARKER_POINT_ELLIPSE _markerEllipse = null;
                    [global::ProtoBuf.ProtoMember(4, IsRequired = false, Name = @"markerEllipse", DataFormat = global::ProtoBuf.DataFormat.Default)]
                    [global::System.ComponentModel.DefaultValue(null)]
                    public USER_DEFINED_MARKER_POINT_ELLIPSE markerEllipse
                    {
                        get { return this._markerEllipse; }
                        set { this._markerEllipse = value; }
                    }

                    // optional USER_DEFINED_MARKER_POINT_POLYGON markerPolygon = 5;
                    private USER_DEFINED_MARKER_POINT_POLYGON _markerPolygon = null;
                    [global::ProtoBuf.ProtoMember(5, IsRequired = false, Name = @"markerPolygon", DataFormat = global::ProtoBuf.DataFormat.Default)]
                    [global::System.ComponentModel.DefaultValue(null)]
                    public USER_DEFINED_MARKER_POINT_POLYGON markerPolygon
                    {
                        get { return this._markerPolygon; }
                        set { this._markerPolygon = value; }
                    }
                    private global::ProtoBuf.IExtension extensionObject;
                    global::ProtoBuf.IExtension global::ProtoBuf.IExtensible.GetExtensionObject(bool createIfMissing)
                      => global::ProtoBuf.Extensible.GetExtensionObject(ref extensionObject, createIfMissing);
                } // endof USER_DEFINED_MARKER_WRAPPER



                /// <summary>
                /// Fields 1 to 4 use the same numbers as in RECORDING_MARKER_COLLECTION. Here each
                /// carries a wrapper message, while there each carries a point or rectangle
                /// directly, so the two classes do not share a byte layout despite the matching
                /// numbers.
                /// </summary>
                [global::ProtoBuf.ProtoContract(Name = @"USER_DEFINED_MARKER_COLLECTION")]
                [global::System.Serializable]
                public class USER_DEFINED_MARKER_COLLECTION : global::ProtoBuf.IExtensible
                {
                    //message USER_DEFINED_MARKER_COLLECTION {

                    //optional USER_DEFINED_MARKER_WRAPPER centerPoint = 1;
                    private USER_DEFINED_MARKER_WRAPPER _centerPoint = null;
                    /// <summary>
                    /// Because this slot is a wrapper, the shape stored under centerPoint is
                    /// whichever wrapper slot is set. The member's type does not fix it. An unset
                    /// slot stays null and is not written.
                    /// </summary>
                    [global::ProtoBuf.ProtoMember(1, IsRequired = false, Name = @"centerPoint", DataFormat = global::ProtoBuf.DataFormat.Default)]
                    [global::System.ComponentModel.DefaultValue(null)]
                    public USER_DEFINED_MARKER_WRAPPER centerPoint
                    {
                        get { return this._centerPoint; }
                        set { this._centerPoint = value; }
                    }

                    //optional USER_DEFINED_MARKER_WRAPPER centerBox = 2;
                    private USER_DEFINED_MARKER_WRAPPER _centerBox = null;
                    /// <summary>
                    /// Same wrapper typing as centerPoint. The name alone does not restrict the
                    /// wrapper to its rectangle slot.
                    /// </summary>
                    [global::ProtoBuf.ProtoMember(2, IsRequired = false, Name = @"centerBox", DataFormat = global::ProtoBuf.DataFormat.Default)]
                    [global::System.ComponentModel.DefaultValue(null)]
                    public USER_DEFINED_MARKER_WRAPPER centerBox
                    {
                        get { return this._centerBox; }
                        set { this._centerBox = value; }
                    }

                    //optional USER_DEFINED_MARKER_WRAPPER hotPoint = 3;
                    private USER_DEFINED_MARKER_WRAPPER _hotPoint = null;
                    /// <summary>
                    /// Optional like the other named slots, so a collection may carry any subset of
                    /// the four named markers.
                    /// </summary>
                    [global::ProtoBuf.ProtoMember(3, IsRequired = false, Name = @"hotPoint", DataFormat = global::ProtoBuf.DataFormat.Default)]
                    [global::System.ComponentModel.DefaultValue(null)]
                    public USER_DEFINED_MARKER_WRAPPER hotPoint
                    {
                        get { return this._hotPoint; }
                        set { this._hotPoint = value; }
                    }

                    //optional USER_DEFINED_MARKER_WRAPPER coldPoint = 4;
                    //repeated USER_DEFINED_MARKER_WRAPPER userDefinedMarkers = 5;
                    private USER_DEFINED_MARKER_WRAPPER _coldPoint = null;
                    [global::ProtoBuf.ProtoMember(4, IsRequired = false, Name = @"coldPoint", DataFormat = global::ProtoBuf.DataFormat.Default)]
                    [global::System.ComponentModel.DefaultValue(null)]
                    public USER_DEFINED_MARKER_WRAPPER coldPoint
                    {
                        get { return this._coldPoint; }
                        set { this._coldPoint = value; }
                    }

                    /// <summary>
                    /// Getter-only list created with the object and filled by protobuf-net during
                    /// reads. Each wrapper becomes one field-5 entry in list order, and an empty
                    /// list writes no field 5 at all.
                    /// </summary>
                    private readonly System.Collections.Generic.List<USER_DEFINED_MARKER_WRAPPER> _userDefinedMarkers = new System.Collections.Generic.List<USER_DEFINED_MARKER_WRAPPER>();
                    [global::ProtoBuf.ProtoMember(5, Name = @"userDefinedMarkers", DataFormat = global::ProtoBuf.DataFormat.Default)]
                    public global::System.Collections.Generic.List<USER_DEFINED_MARKER_WRAPPER> userDefinedMarkers
                    {
                        get
                        {
                            return this._userDefinedMarkers;
                        }
                    }
                    private global::ProtoBuf.IExtension extensionObject;
                    global::ProtoBuf.IExtension global::ProtoBuf.IExtensible.GetExtensionObject(bool createIfMissing)
                      => global::ProtoBuf.Extensible.GetExtensionObject(ref extensionObject, createIfMissing);
                } // endof USER_DEFINED_MARKER_COLLECTION


                /// <summary>
                /// Recording variant of the marker set: four required named markers with fixed
                /// shapes, plus the same repeated wrapper list as USER_DEFINED_MARKER_COLLECTION.
                /// </summary>
                [global::ProtoBuf.ProtoContract(Name = @"RECORDING_MARKER_COLLECTION")]
                [global::System.Serializable]
                public class RECORDING_MARKER_COLLECTION : global::ProtoBuf.IExtensible
                {
                    //message RECORDING_MARKER_COLLECTION {

                    //required USER_DEFINED_MARKER_POINT centerPoint = 1;
                    private USER_DEFINED_MARKER_POINT _centerPoint = null;
                    /// <summary>
                    /// Required and typed directly, so it is always a point and always written. The
                    /// wrapper-typed slot with the same number in USER_DEFINED_MARKER_COLLECTION
                    /// can hold any shape. New instances start with this member null.
                    /// </summary>
                    [global::ProtoBuf.ProtoMember(1, IsRequired = true, Name = @"centerPoint", DataFormat = global::ProtoBuf.DataFormat.Default)]
                    public USER_DEFINED_MARKER_POINT centerPoint
                    {
                        get { return this._centerPoint; }
                        set { this._centerPoint = value; }
                    }

                    //required USER_DEFINED_MARKER_RECTANGLE centerBox = 2;
                    private USER_DEFINED_MARKER_RECTANGLE _centerBox = null;
                    /// <summary>
                    /// Typed as a rectangle, so it can also carry additional_rect_markers nested
                    /// inside it.
                    /// </summary>
                    [global::ProtoBuf.ProtoMember(2, IsRequired = true, Name = @"centerBox", DataFormat = global::ProtoBuf.DataFormat.Default)]
                    public USER_DEFINED_MARKER_RECTANGLE centerBox
                    {
                        get { return this._centerBox; }
                        set { this._centerBox = value; }
                    }




                    //required USER_DEFINED_MARKER_POINT hotPoint = 3;
                    private USER_DEFINED_MARKER_POINT _hotPoint = null;
                    /// <summary>
                    /// Same point type and required rule as centerPoint. Hot and cold markers are
                    /// separate objects, and nothing here finds the pixels they point to.
                    /// </summary>
                    [global::ProtoBuf.ProtoMember(3, IsRequired = true, Name = @"hotPoint", DataFormat = global::ProtoBuf.DataFormat.Default)]
                    public USER_DEFINED_MARKER_POINT hotPoint
                    {
                        get { return this._hotPoint; }
                        set { this._hotPoint = value; }
                    }



                    //required USER_DEFINED_MARKER_POINT coldPoint = 4;
                    //repeated USER_DEFINED_MARKER_WRAPPER userDefinedMarkers = 5;
                    private USER_DEFINED_MARKER_POINT _coldPoint = null;
                    [global::ProtoBuf.ProtoMember(4, IsRequired = true, Name = @"coldPoint", DataFormat = global::ProtoBuf.DataFormat.Default)]
                    public USER_DEFINED_MARKER_POINT coldPoint
                    {
                        get { return this._coldPoint; }
                        set { this._coldPoint = value; }
                    }

                    /// <summary>
                    /// Same list behavior as in USER_DEFINED_MARKER_COLLECTION. Field 5 is written
                    /// after the four required markers because protobuf-net emits members in number
                    /// order.
                    /// </summary>
                    private readonly System.Collections.Generic.List<USER_DEFINED_MARKER_WRAPPER> _userDefinedMarkers = new System.Collections.Generic.List<USER_DEFINED_MARKER_WRAPPER>();
                    [global::ProtoBuf.ProtoMember(5, Name = @"userDefinedMarkers", DataFormat = global::ProtoBuf.DataFormat.Default)]
                    public global::System.Collections.Generic.List<USER_DEFINED_MARKER_WRAPPER> userDefinedMarkers
                    {
                        get
                        {
                            return this._userDefinedMarkers;
                        }
                    }
                    private global::ProtoBuf.IExtension extensionObject;
                    global::ProtoBuf.IExtension global::ProtoBuf.IExtensible.GetExtensionObject(bool createIfMissing)
                      => global::ProtoBuf.Extensible.GetExtensionObject(ref extensionObject, createIfMissing);
                } // endof RECORDING_MARKER_COLLECTION
            }
        }
    }
}
