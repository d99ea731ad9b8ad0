/*
 * Holds dimensions, a format enum, an orientation and a flat list of ints under tags 1 to 5. It
 * follows the same layout as THUMBNAIL_DATA_HEADER_VGPB but has no generator field.
 */
using ProtoBuf;
using System.ComponentModel;
using System.Collections.Generic;

namespace Selmetra.Thermography.IRAccess.ProtocolBuffers
{

	///<summary>
	/// Describes the data associated with a captured visible light image
	///</summary>
	[global::System.Serializable, global::ProtoBuf.ProtoContract(Name=@"VL_IRPHOTONOTE_VGPB")]
	public partial class VL_IRPHOTONOTE_VGPB : global::ProtoBuf.IExtensible
	{
		/// <summary>
		/// Required with ZigZag encoding, so a width of 0 is still written and negative values stay
		/// short.
		/// </summary>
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
		private VL_DATA_FORMAT _vlDataFormat;
		[global::ProtoBuf.ProtoMember(3, IsRequired = true, Name=@"vlDataFormat", DataFormat = global::ProtoBuf.DataFormat.TwosComplement)]
		public VL_DATA_FORMAT vlDataFormat
		{
			get { return _vlDataFormat; }
			set { _vlDataFormat = value; }
		}
		/// <summary>
		/// Optional: when it equals DATA_ORIENT_NO_CHANGE it is skipped on write, and a missing tag
		/// 4 leaves that value in place.
		/// </summary>
		private DATA_ORIENT _vlOrientation = DATA_ORIENT.DATA_ORIENT_NO_CHANGE;
		[global::ProtoBuf.ProtoMember(4, IsRequired = false, Name=@"vlOrientation", DataFormat = global::ProtoBuf.DataFormat.TwosComplement)]
		[global::System.ComponentModel.DefaultValue(DATA_ORIENT.DATA_ORIENT_NO_CHANGE)]
		public DATA_ORIENT vlOrientation
		{
			get { return _vlOrientation; }
			set { _vlOrientation = value; }
		}

		/// <summary>
		/// A read-only list filled by appending during deserialization. Elements are ZigZag
		/// encoded, so -1 costs one byte while 300 becomes 600 and costs two.
		/// </summary>
		private readonly List<int> _vlData = new List<int>();
		[global::ProtoBuf.ProtoMember(5, Name = @"vlData", DataFormat = global::ProtoBuf.DataFormat.ZigZag)]
		public List<int> vlData
		{
			get { return _vlData; }
		}

		private global::ProtoBuf.IExtension extensionObject;
		global::ProtoBuf.IExtension global::ProtoBuf.IExtensible.GetExtensionObject(bool createIfMissing)
		{ return global::ProtoBuf.Extensible.GetExtensionObject(ref extensionObject, createIfMissing); }
	}
}
