/*
 * Holds one audio payload for protobuf-net serialization: a capability descriptor message under
 * tag 1 and raw bytes under tag 2. Both are marked required, so they are written even when they
 * hold default values.
 */
using ProtoBuf;

namespace Selmetra.Thermography.IRAccess.ProtocolBuffers
{
	///<summary>
	/// Describes the audio data and capabilities
	///</summary>
	[global::System.Serializable, global::ProtoBuf.ProtoContract(Name=@"AUDIO_DATA")]
	public partial class AUDIO_DATA : global::ProtoBuf.IExtensible
	{
		private AUDIO_CAPABILITY_DATA_VGPB _audioDescriptor;
		[global::ProtoBuf.ProtoMember(1, IsRequired = true, Name=@"audioDescriptor", DataFormat = global::ProtoBuf.DataFormat.Default)]
		public AUDIO_CAPABILITY_DATA_VGPB audioDescriptor
		{
			get { return _audioDescriptor; }
			set { _audioDescriptor = value; }
		}
		/// <summary>
		/// Stored as a length-prefixed bytes field. The setter keeps the array reference it is
		/// given, with no copy or length check.
		/// </summary>
		private byte[] _audiodata;
		[global::ProtoBuf.ProtoMember(2, IsRequired = true, Name=@"audiodata", DataFormat = global::ProtoBuf.DataFormat.Default)]
		public byte[] audiodata
		{
			get { return _audiodata; }
			set { _audiodata = value; }
		}
		/// <summary>
		/// Holds fields whose tags this class does not declare, so they survive a read and write
		/// cycle.
		/// </summary>
		private global::ProtoBuf.IExtension extensionObject;
		global::ProtoBuf.IExtension global::ProtoBuf.IExtensible.GetExtensionObject(bool createIfMissing)
		{ return global::ProtoBuf.Extensible.GetExtensionObject(ref extensionObject, createIfMissing); }
	}
}
