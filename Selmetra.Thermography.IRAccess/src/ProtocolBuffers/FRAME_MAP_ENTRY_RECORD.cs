/*
 * Describes one frame map entry as four required signed integers under tags 1 to 4, all ZigZag
 * encoded. SELMETRA_ATTACHMENTS_GPB keeps a repeated list of these entries under tag 14.
 */
using ProtoBuf;

namespace Selmetra.Thermography.IRAccess.ProtocolBuffers
{
	///<summary>
	/// Describes the frame map entry record
	///</summary>
	[global::System.Serializable, global::ProtoBuf.ProtoContract(Name=@"FRAME_MAP_ENTRY_RECORD")]
	public partial class FRAME_MAP_ENTRY_RECORD : global::ProtoBuf.IExtensible
	{
		private int _msReading;
		/// <summary>
		/// ZigZag maps n to (n &lt;&lt; 1) ^ (n &gt;&gt; 31), so -1 becomes 1 and 100 becomes 200,
		/// which takes two varint bytes. Small negative values therefore stay short on the wire.
		/// </summary>
		[global::ProtoBuf.ProtoMember(1, IsRequired = true, Name=@"msReading", DataFormat = global::ProtoBuf.DataFormat.ZigZag)]
		public int msReading
		{
			get { return _msReading; }
			set { _msReading = value; }
		}
		private int _frameIndex;
		[global::ProtoBuf.ProtoMember(2, IsRequired = true, Name=@"frameIndex", DataFormat = global::ProtoBuf.DataFormat.ZigZag)]
		public int frameIndex
		{
			get { return _frameIndex; }
			set { _frameIndex = value; }
		}
		/// <summary>
		/// This is a 64-bit field, so ZigZag uses the long form and values beyond the int range are
		/// kept intact.
		/// </summary>
		private long _blockPositionInMKVFile;
		[global::ProtoBuf.ProtoMember(3, IsRequired = true, Name=@"blockPositionInMKVFile", DataFormat = global::ProtoBuf.DataFormat.ZigZag)]
		public long blockPositionInMKVFile
		{
			get { return _blockPositionInMKVFile; }
			set { _blockPositionInMKVFile = value; }
		}
		private int _frameType;
		[global::ProtoBuf.ProtoMember(4, IsRequired = true, Name=@"frameType", DataFormat = global::ProtoBuf.DataFormat.ZigZag)]
		public int frameType
		{
			get { return _frameType; }
			set { _frameType = value; }
		}
		private global::ProtoBuf.IExtension extensionObject;
		global::ProtoBuf.IExtension global::ProtoBuf.IExtensible.GetExtensionObject(bool createIfMissing)
		{ return global::ProtoBuf.Extensible.GetExtensionObject(ref extensionObject, createIfMissing); }
	}
}
