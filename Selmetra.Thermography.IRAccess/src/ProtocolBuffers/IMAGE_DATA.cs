/*
 * Pairs an image name with its raw bytes as two required fields. Both THUMBNAILS and IRPHOTONOTE
 * hold lists of these messages.
 */
using ProtoBuf;

namespace Selmetra.Thermography.IRAccess.ProtocolBuffers
{
	///<summary>
	/// Describes the image data
	///</summary>
	[global::System.Serializable, global::ProtoBuf.ProtoContract(Name=@"IMAGE_DATA")]
	public partial class IMAGE_DATA : global::ProtoBuf.IExtensible
	{
		private string _imageName;
		[global::ProtoBuf.ProtoMember(1, IsRequired = true, Name=@"imageName", DataFormat = global::ProtoBuf.DataFormat.Default)]
		public string imageName
		{
			get { return _imageName; }
			set { _imageName = value; }
		}
		/// <summary>
		/// The bytes are written as a single length-prefixed field exactly as given. Their content
		/// format is neither checked nor recorded here.
		/// </summary>
		private byte[] _imageData;
		[global::ProtoBuf.ProtoMember(2, IsRequired = true, Name=@"imageData", DataFormat = global::ProtoBuf.DataFormat.Default)]
		public byte[] imageData
		{
			get { return _imageData; }
			set { _imageData = value; }
		}
		/// <summary>
		/// Keeps unrecognized fields from a parsed message so they are written back out.
		/// </summary>
		private global::ProtoBuf.IExtension extensionObject;
		global::ProtoBuf.IExtension global::ProtoBuf.IExtensible.GetExtensionObject(bool createIfMissing)
		{ return global::ProtoBuf.Extensible.GetExtensionObject(ref extensionObject, createIfMissing); }
	}
}
