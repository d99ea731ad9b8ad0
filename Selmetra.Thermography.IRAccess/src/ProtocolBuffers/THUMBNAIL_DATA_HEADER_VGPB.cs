/*
 * Describes a thumbnail as dimensions, a format enum, a generator enum, an orientation and a flat
 * list of ints, laid out for protobuf-net under tags 1 to 6. The first four fields are required
 * and always written. Orientation is omitted when it equals DATA_ORIENT_NO_CHANGE.
 */
using ProtoBuf;
using System.ComponentModel;
using System.Collections.Generic;

namespace Selmetra.Thermography.IRAccess.ProtocolBuffers
{

	///<summary>
	/// Describes the thumbnail data associated with a thermal image.
	///</summary>
	[global::System.Serializable, global::ProtoBuf.ProtoContract(Name=@"THUMBNAIL_DATA_HEADER_VGPB")]
	public partial class THUMBNAIL_DATA_HEADER_VGPB : global::ProtoBuf.IExtensible
	{
		/// <summary>
		/// Uses ZigZag encoding, so a width of 64 becomes 128 on the wire and takes two bytes.
		/// </summary>
		private int _thumbnailWidth;
		[global::ProtoBuf.ProtoMember(1, IsRequired = true, Name=@"thumbnailWidth", DataFormat = global::ProtoBuf.DataFormat.ZigZag)]
		public int thumbnailWidth
		{
			get { return _thumbnailWidth; }
			set { _thumbnailWidth = value; }
		}
		private int _thumbnailHeight;
		[global::ProtoBuf.ProtoMember(2, IsRequired = true, Name=@"thumbnailHeight", DataFormat = global::ProtoBuf.DataFormat.ZigZag)]
		public int thumbnailHeight
		{
			get { return _thumbnailHeight; }
			set { _thumbnailHeight = value; }
		}
		private THUMBNAIL_DATA_FORMAT _thumbnailDataFormat;
		/// <summary>
		/// Enums use TwosComplement, the plain varint form, so a negative enum value would take ten
		/// bytes.
		/// </summary>
		[global::ProtoBuf.ProtoMember(3, IsRequired = true, Name=@"thumbnailDataFormat", DataFormat = global::ProtoBuf.DataFormat.TwosComplement)]
		public THUMBNAIL_DATA_FORMAT thumbnailDataFormat
		{
			get { return _thumbnailDataFormat; }
			set { _thumbnailDataFormat = value; }
		}
		private THUMBNAIL_DATA_GENERATOR _thumbnailGenerator;
		[global::ProtoBuf.ProtoMember(4, IsRequired = true, Name=@"thumbnailGenerator", DataFormat = global::ProtoBuf.DataFormat.TwosComplement)]
		public THUMBNAIL_DATA_GENERATOR thumbnailGenerator
		{
			get { return _thumbnailGenerator; }
			set { _thumbnailGenerator = value; }
		}
		/// <summary>
		/// The initializer and DefaultValue agree. A stream without tag 5 yields
		/// DATA_ORIENT_NO_CHANGE, and that value is not written.
		/// </summary>
		private DATA_ORIENT _thumbnailOrientation = DATA_ORIENT.DATA_ORIENT_NO_CHANGE;
		[global::ProtoBuf.ProtoMember(5, IsRequired = false, Name=@"thumbnailOrientation", DataFormat = global::ProtoBuf.DataFormat.TwosComplement)]
		[global::System.ComponentModel.DefaultValue(DATA_ORIENT.DATA_ORIENT_NO_CHANGE)]
		public DATA_ORIENT thumbnailOrientation
		{
			get { return _thumbnailOrientation; }
			set { _thumbnailOrientation = value; }
		}

		/// <summary>
		/// Each element is ZigZag encoded and written as its own tagged value. The class does not
		/// tie the element count to width times height.
		/// </summary>
		private readonly List<int> _thumbData = new List<int>();
		[global::ProtoBuf.ProtoMember(6, Name = @"thumbData", DataFormat = global::ProtoBuf.DataFormat.ZigZag)]
		public List<int> thumbData
		{
			get { return _thumbData; }
		}

		private global::ProtoBuf.IExtension extensionObject;
		global::ProtoBuf.IExtension global::ProtoBuf.IExtensible.GetExtensionObject(bool createIfMissing)
		{ return global::ProtoBuf.Extensible.GetExtensionObject(ref extensionObject, createIfMissing); }
	}
}
