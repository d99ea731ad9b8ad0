/*
 * Groups a version string and two counts with two repeated submessage lists: device info under tag
 * 4 and data records under tag 5. The counts are plain fields, and nothing in the class sets them
 * from the list sizes or checks them against those sizes.
 */
using ProtoBuf;
using System.Collections.Generic;

namespace Selmetra.Thermography.IRAccess.ProtocolBuffers
{

	[global::System.Serializable, global::ProtoBuf.ProtoContract(Name=@"WIRELESS_FWCS_HEADER_VGPB")]
	public partial class WIRELESS_FWCS_HEADER_VGPB : global::ProtoBuf.IExtensible
	{
		private string _fwcsVersion;
		[global::ProtoBuf.ProtoMember(1, IsRequired = true, Name=@"fwcsVersion", DataFormat = global::ProtoBuf.DataFormat.Default)]
		public string fwcsVersion
		{
			get { return _fwcsVersion; }
			set { _fwcsVersion = value; }
		}
		/// <summary>
		/// Required ZigZag ints, written even when zero.
		/// </summary>
		private int _numDevices;
		[global::ProtoBuf.ProtoMember(2, IsRequired = true, Name=@"numDevices", DataFormat = global::ProtoBuf.DataFormat.ZigZag)]
		public int numDevices
		{
			get { return _numDevices; }
			set { _numDevices = value; }
		}
		private int _numRecords;
		[global::ProtoBuf.ProtoMember(3, IsRequired = true, Name=@"numRecords", DataFormat = global::ProtoBuf.DataFormat.ZigZag)]
		public int numRecords
		{
			get { return _numRecords; }
			set { _numRecords = value; }
		}

		/// <summary>
		/// Both lists are get-only and filled by appending on read, so their order matches the
		/// order of entries in the message.
		/// </summary>
		private readonly List<WIRELESS_FWCS_DEVICE_INFO_VGPB> _deviceInfoArray = new List<WIRELESS_FWCS_DEVICE_INFO_VGPB>();
		[global::ProtoBuf.ProtoMember(4, Name = @"deviceInfoArray", DataFormat = global::ProtoBuf.DataFormat.Default)]
		public List<WIRELESS_FWCS_DEVICE_INFO_VGPB> deviceInfoArray
		{
			get { return _deviceInfoArray; }
		}

		private readonly List<WIRELESS_FWCS_DEVICE_DATA_RECORD> _dataRecordArray = new List<WIRELESS_FWCS_DEVICE_DATA_RECORD>();
		[global::ProtoBuf.ProtoMember(5, Name = @"dataRecordArray", DataFormat = global::ProtoBuf.DataFormat.Default)]
		public List<WIRELESS_FWCS_DEVICE_DATA_RECORD> dataRecordArray
		{
			get { return _dataRecordArray; }
		}

		/// <summary>
		/// Extension storage is created lazily and keeps unknown tags from parsed input.
		/// </summary>
		private global::ProtoBuf.IExtension extensionObject;
		global::ProtoBuf.IExtension global::ProtoBuf.IExtensible.GetExtensionObject(bool createIfMissing)
		{ return global::ProtoBuf.Extensible.GetExtensionObject(ref extensionObject, createIfMissing); }
	}
}
