/*
 * Defines a two-level protobuf-net structure. IRPHOTONOTES holds a repeated list of IRPHOTONOTE
 * messages, and each IRPHOTONOTE holds a repeated list of IMAGE_DATA messages, both under tag 1.
 * SELMETRA_ATTACHMENTS_GPB refers to the outer type under tag 12.
 */
using ProtoBuf;
using System.Collections.Generic;

namespace Selmetra.Thermography.IRAccess.ProtocolBuffers
{
	///<summary>
	/// Describes the image data
	///</summary>
	[global::System.Serializable, global::ProtoBuf.ProtoContract(Name=@"IRPHOTONOTE")]
	public partial class IRPHOTONOTE : global::ProtoBuf.IExtensible
	{
		/// <summary>
		/// The list reference is read-only, so incoming elements are appended to the existing list.
		/// An empty list adds no bytes to the message.
		/// </summary>
		private readonly List<IMAGE_DATA> _images = new List<IMAGE_DATA>();
		[global::ProtoBuf.ProtoMember(1, Name = @"images", DataFormat = global::ProtoBuf.DataFormat.Default)]
		public List<IMAGE_DATA> images
		{
			get { return _images; }
		}

		private global::ProtoBuf.IExtension extensionObject;
		global::ProtoBuf.IExtension global::ProtoBuf.IExtensible.GetExtensionObject(bool createIfMissing)
		{ return global::ProtoBuf.Extensible.GetExtensionObject(ref extensionObject, createIfMissing); }
	}


	///<summary>
	/// Describes the attached irphotonotes
	///</summary>
	[global::System.Serializable, global::ProtoBuf.ProtoContract(Name=@"IRPHOTONOTES")]
	public partial class IRPHOTONOTES : global::ProtoBuf.IExtensible
	{

		/// <summary>
		/// Each note is written as its own length-prefixed submessage, in list order.
		/// </summary>
		private readonly List<IRPHOTONOTE> _irPhotoNotes = new List<IRPHOTONOTE>();
		[global::ProtoBuf.ProtoMember(1, Name = @"irPhotoNotes", DataFormat = global::ProtoBuf.DataFormat.Default)]
		public List<IRPHOTONOTE> irPhotoNotes
		{
			get { return _irPhotoNotes; }
		}

		private global::ProtoBuf.IExtension extensionObject;
		global::ProtoBuf.IExtension global::ProtoBuf.IExtensible.GetExtensionObject(bool createIfMissing)
		{ return global::ProtoBuf.Extensible.GetExtensionObject(ref extensionObject, createIfMissing); }
	}
}
