/*
 * Wraps a repeated list of IMAGE_DATA under tag 1. SELMETRA_ATTACHMENTS_GPB refers to this type
 * under tag 13.
 */
using ProtoBuf;
using System.Collections.Generic;

namespace Selmetra.Thermography.IRAccess.ProtocolBuffers
{
	///<summary>
	/// Describes the image data
	///</summary>
	[global::System.Serializable, global::ProtoBuf.ProtoContract(Name=@"THUMBNAILS")]
	public partial class THUMBNAILS : global::ProtoBuf.IExtensible
	{


		/// <summary>
		/// The list is never null. Deserialization appends each incoming image in stream order, and
		/// an empty list contributes no bytes.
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
}
