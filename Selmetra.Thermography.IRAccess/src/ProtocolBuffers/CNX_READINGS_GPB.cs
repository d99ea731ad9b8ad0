/*
 * Wraps a single repeated field, tag 1, of WIRELESS_FWCS_DEVICE_DATA_RECORD messages.
 * WIRELESS_FWCS_HEADER_VGPB uses the same element type in its data record list.
 */
using ProtoBuf;
using System.Collections.Generic;

namespace Selmetra.Thermography.IRAccess.ProtocolBuffers
{
	[global::System.Serializable, global::ProtoBuf.ProtoContract(Name=@"CNX_READINGS_GPB")]
	public partial class CNX_READINGS_GPB : global::ProtoBuf.IExtensible
	{


		/// <summary>
		/// The list is get-only and created up front, so deserialization appends into it and
		/// callers edit it in place. An empty list writes no bytes.
		/// </summary>
		private readonly List<WIRELESS_FWCS_DEVICE_DATA_RECORD> _readings = new List<WIRELESS_FWCS_DEVICE_DATA_RECORD>();
		[global::ProtoBuf.ProtoMember(1, Name = @"readings", DataFormat = global::ProtoBuf.DataFormat.Default)]
		public List<WIRELESS_FWCS_DEVICE_DATA_RECORD> readings
		{
			get { return _readings; }
		}

		private global::ProtoBuf.IExtension extensionObject;
		global::ProtoBuf.IExtension global::ProtoBuf.IExtensible.GetExtensionObject(bool createIfMissing)
		{ return global::ProtoBuf.Extensible.GetExtensionObject(ref extensionObject, createIfMissing); }
	}
}
