/*
 * Defines two protobuf-net contracts that gather optional parts under tags 1 to 14: imageInfo,
 * markers, cnxReadings, cameraInfo, calibrationData, a JPEG byte array, vlImageMetadata,
 * fwcsHeader, audio, two XML strings, photo notes, thumbnails and a frame map list. Every member
 * except the list is optional and has a DefaultValue, so protobuf-net leaves it out when it equals
 * that default. A parsed message keeps the initializer value for any tag that is missing.
 * SELMETRA_ATTACHMENTS_GPB_OLD repeats the same tags and differs only in the type used for
 * imageInfo, so fields 2 to 14 decode identically under either class.
 */
using ProtoBuf;
using System.ComponentModel;
using System.Collections.Generic;

namespace Selmetra.Thermography.IRAccess.ProtocolBuffers
{

	///<summary>
	/// Describes all the files attached to a VGPB
	///</summary>
	[global::System.Serializable, global::ProtoBuf.ProtoContract(Name=@"SELMETRA_ATTACHMENTS_GPB")]
	public partial class SELMETRA_ATTACHMENTS_GPB : global::ProtoBuf.IExtensible
	{
		/// <summary>
		/// Tag 1 is the only member whose type differs from the _OLD class. A message parsed with
		/// that class reads these bytes using the THERMAL_IMAGE_INFO_DATA_VGPB_OLD layout instead.
		/// </summary>
		private THERMAL_IMAGE_INFO_DATA_VGPB _imageInfo = null;
		/// <summary>
		/// IsRequired = false with DefaultValue(null) means a null reference writes nothing, and
		/// the property stays null when tag 1 is absent.
		/// </summary>
		[global::ProtoBuf.ProtoMember(1, IsRequired = false, Name=@"imageInfo", DataFormat = global::ProtoBuf.DataFormat.Default)]
		[global::System.ComponentModel.DefaultValue(null)]
		public THERMAL_IMAGE_INFO_DATA_VGPB imageInfo
		{
			get { return _imageInfo; }
			set { _imageInfo = value; }
		}

		/// <summary>
		/// Nested messages like this one are written length-prefixed, so a reader without the type
		/// can still skip over their bytes.
		/// </summary>
		private USER_DEFINED_MARKER_COLLECTION _markers = null;
		[global::ProtoBuf.ProtoMember(2, IsRequired = false, Name = @"markers", DataFormat = global::ProtoBuf.DataFormat.Default)]
		[global::System.ComponentModel.DefaultValue(null)]
		public USER_DEFINED_MARKER_COLLECTION markers
		{
			get { return _markers; }
			set { _markers = value; }
		}

		/// <summary>
		/// Readings come inside a CNX_READINGS_GPB wrapper rather than as a bare list. Null here
		/// means no readings section, while an empty wrapper still writes tag 3 with zero length.
		/// </summary>
		private CNX_READINGS_GPB _cnxReadings = null;
		[global::ProtoBuf.ProtoMember(3, IsRequired = false, Name = @"cnxReadings", DataFormat = global::ProtoBuf.DataFormat.Default)]
		[global::System.ComponentModel.DefaultValue(null)]
		public CNX_READINGS_GPB cnxReadings
		{
			get { return _cnxReadings; }
			set { _cnxReadings = value; }
		}

		/// <summary>
		/// As with the other message members, setting this back to null removes tag 4 from the next
		/// serialization.
		/// </summary>
		private THERMAL_IMAGER_INFO_DATA_GPB _cameraInfo = null;
		[global::ProtoBuf.ProtoMember(4, IsRequired = false, Name = @"cameraInfo", DataFormat = global::ProtoBuf.DataFormat.Default)]
		[global::System.ComponentModel.DefaultValue(null)]
		public THERMAL_IMAGER_INFO_DATA_GPB cameraInfo
		{
			get { return _cameraInfo; }
			set { _cameraInfo = value; }
		}

		private CALIBRATION_DATA_VGPB _calibrationData = null;
		[global::ProtoBuf.ProtoMember(5, IsRequired = false, Name = @"calibrationData", DataFormat = global::ProtoBuf.DataFormat.Default)]
		[global::System.ComponentModel.DefaultValue(null)]
		public CALIBRATION_DATA_VGPB calibrationData
		{
			get { return _calibrationData; }
			set { _calibrationData = value; }
		}

		/// <summary>
		/// The JPEG is stored as one length-prefixed bytes field. Null writes nothing, but a
		/// zero-length array is not null and is still written with length 0.
		/// </summary>
		private byte[] _firstVideoFrameJPEG = null;
		[global::ProtoBuf.ProtoMember(6, IsRequired = false, Name = @"firstVideoFrameJPEG", DataFormat = global::ProtoBuf.DataFormat.Default)]
		[global::System.ComponentModel.DefaultValue(null)]
		public byte[] firstVideoFrameJPEG
		{
			get { return _firstVideoFrameJPEG; }
			set { _firstVideoFrameJPEG = value; }
		}

		private VL_IMAGE_METADATA_VGPB _vlImageMetadata = null;
		[global::ProtoBuf.ProtoMember(7, IsRequired = false, Name = @"vlImageMetadata", DataFormat = global::ProtoBuf.DataFormat.Default)]
		[global::System.ComponentModel.DefaultValue(null)]
		public VL_IMAGE_METADATA_VGPB vlImageMetadata
		{
			get { return _vlImageMetadata; }
			set { _vlImageMetadata = value; }
		}

		/// <summary>
		/// The header type carries its own record list, separate from the readings wrapper at tag
		/// 3. Nothing here keeps the two lists in step.
		/// </summary>
		private WIRELESS_FWCS_HEADER_VGPB _fwcsHeader = null;
		[global::ProtoBuf.ProtoMember(8, IsRequired = false, Name = @"fwcsHeader", DataFormat = global::ProtoBuf.DataFormat.Default)]
		[global::System.ComponentModel.DefaultValue(null)]
		public WIRELESS_FWCS_HEADER_VGPB fwcsHeader
		{
			get { return _fwcsHeader; }
			set { _fwcsHeader = value; }
		}

		/// <summary>
		/// AUDIO_DATA declares both of its own fields required, unlike the optional members of this
		/// class.
		/// </summary>
		private AUDIO_DATA _audioDataHeader = null;
		[global::ProtoBuf.ProtoMember(9, IsRequired = false, Name = @"audioDataHeader", DataFormat = global::ProtoBuf.DataFormat.Default)]
		[global::System.ComponentModel.DefaultValue(null)]
		public AUDIO_DATA audioDataHeader
		{
			get { return _audioDataHeader; }
			set { _audioDataHeader = value; }
		}

		/// <summary>
		/// The field starts as an empty string, which matches DefaultValue(""). An empty value is
		/// therefore not written, and a message without tag 10 leaves it empty rather than null.
		/// </summary>
		private string _annotationsXML = "";
		[global::ProtoBuf.ProtoMember(10, IsRequired = false, Name=@"annotationsXML", DataFormat = global::ProtoBuf.DataFormat.Default)]
		[global::System.ComponentModel.DefaultValue("")]
		public string annotationsXML
		{
			get { return _annotationsXML; }
			set { _annotationsXML = value; }
		}

		/// <summary>
		/// Follows the same rule as annotationsXML: an empty value is omitted on write and comes
		/// back as empty on read. The XML text itself is not parsed or validated here.
		/// </summary>
		private string _privatePropertiesXML = "";
		[global::ProtoBuf.ProtoMember(11, IsRequired = false, Name=@"privatePropertiesXML", DataFormat = global::ProtoBuf.DataFormat.Default)]
		[global::System.ComponentModel.DefaultValue("")]
		public string privatePropertiesXML
		{
			get { return _privatePropertiesXML; }
			set { _privatePropertiesXML = value; }
		}

		/// <summary>
		/// Nested two levels deep: this wrapper holds notes, and each note holds IMAGE_DATA
		/// entries.
		/// </summary>
		private IRPHOTONOTES _irPhotoNotes = null;
		[global::ProtoBuf.ProtoMember(12, IsRequired = false, Name=@"irPhotoNotes", DataFormat = global::ProtoBuf.DataFormat.Default)]
		[global::System.ComponentModel.DefaultValue(null)]
		public IRPHOTONOTES irPhotoNotes
		{
			get { return _irPhotoNotes; }
			set { _irPhotoNotes = value; }
		}

		/// <summary>
		/// THUMBNAILS also holds IMAGE_DATA entries, so thumbnails and photo note images share one
		/// element layout.
		/// </summary>
		private THUMBNAILS _thumbnails = null;
		[global::ProtoBuf.ProtoMember(13, IsRequired = false, Name=@"thumbnails", DataFormat = global::ProtoBuf.DataFormat.Default)]
		[global::System.ComponentModel.DefaultValue(null)]
		public THUMBNAILS thumbnails
		{
			get { return _thumbnails; }
			set { _thumbnails = value; }
		}

		/// <summary>
		/// This is the only repeated member and the only one without IsRequired or DefaultValue. It
		/// is never null, writes one tagged submessage per entry, and deserialization appends
		/// entries in stream order.
		/// </summary>
		private readonly List<FRAME_MAP_ENTRY_RECORD> _frameMapEntries = new List<FRAME_MAP_ENTRY_RECORD>();
		[global::ProtoBuf.ProtoMember(14, Name = @"frameMapEntries", DataFormat = global::ProtoBuf.DataFormat.Default)]
		public List<FRAME_MAP_ENTRY_RECORD> frameMapEntries
		{
			get { return _frameMapEntries; }
		}

		/// <summary>
		/// Holds fields with tags this class does not declare. The storage is created only when
		/// protobuf-net asks with createIfMissing true, so unknown data read from a stream is
		/// written back out.
		/// </summary>
		private global::ProtoBuf.IExtension extensionObject;
		global::ProtoBuf.IExtension global::ProtoBuf.IExtensible.GetExtensionObject(bool createIfMissing)
		{ return global::ProtoBuf.Extensible.GetExtensionObject(ref extensionObject, createIfMissing); }
	}

	///<summary>
	/// Describes all the files attached to a VGPB
	///</summary>
	[global::System.Serializable, global::ProtoBuf.ProtoContract(Name=@"SELMETRA_ATTACHMENTS_GPB_OLD")]
	public partial class SELMETRA_ATTACHMENTS_GPB_OLD : global::ProtoBuf.IExtensible
	{
		/// <summary>
		/// This is the one member that differs between the two classes. A stream written by either
		/// class can be read by the other as long as the tag 1 content fits the receiving type.
		/// </summary>
		private THERMAL_IMAGE_INFO_DATA_VGPB_OLD _imageInfo = null;
		[global::ProtoBuf.ProtoMember(1, IsRequired = false, Name=@"imageInfo", DataFormat = global::ProtoBuf.DataFormat.Default)]
		[global::System.ComponentModel.DefaultValue(null)]
		public THERMAL_IMAGE_INFO_DATA_VGPB_OLD imageInfo
		{
			get { return _imageInfo; }
			set { _imageInfo = value; }
		}

		private USER_DEFINED_MARKER_COLLECTION _markers = null;
		[global::ProtoBuf.ProtoMember(2, IsRequired = false, Name = @"markers", DataFormat = global::ProtoBuf.DataFormat.Default)]
		[global::System.ComponentModel.DefaultValue(null)]
		public USER_DEFINED_MARKER_COLLECTION markers
		{
			get { return _markers; }
			set { _markers = value; }
		}

		private CNX_READINGS_GPB _cnxReadings = null;
		[global::ProtoBuf.ProtoMember(3, IsRequired = false, Name = @"cnxReadings", DataFormat = global::ProtoBuf.DataFormat.Default)]
		[global::System.ComponentModel.DefaultValue(null)]
		public CNX_READINGS_GPB cnxReadings
		{
			get { return _cnxReadings; }
			set { _cnxReadings = value; }
		}

		private THERMAL_IMAGER_INFO_DATA_GPB _cameraInfo = null;
		[global::ProtoBuf.ProtoMember(4, IsRequired = false, Name = @"cameraInfo", DataFormat = global::ProtoBuf.DataFormat.Default)]
		[global::System.ComponentModel.DefaultValue(null)]
		public THERMAL_IMAGER_INFO_DATA_GPB cameraInfo
		{
			get { return _cameraInfo; }
			set { _cameraInfo = value; }
		}

		private CALIBRATION_DATA_VGPB _calibrationData = null;
		[global::ProtoBuf.ProtoMember(5, IsRequired = false, Name = @"calibrationData", DataFormat = global::ProtoBuf.DataFormat.Default)]
		[global::System.ComponentModel.DefaultValue(null)]
		public CALIBRATION_DATA_VGPB calibrationData
		{
			get { return _calibrationData; }
			set { _calibrationData = value; }
		}

		private byte[] _firstVideoFrameJPEG = null;
		[global::ProtoBuf.ProtoMember(6, IsRequired = false, Name = @"firstVideoFrameJPEG", DataFormat = global::ProtoBuf.DataFormat.Default)]
		[global::System.ComponentModel.DefaultValue(null)]
		public byte[] firstVideoFrameJPEG
		{
			get { return _firstVideoFrameJPEG; }
			set { _firstVideoFrameJPEG = value; }
		}

		private VL_IMAGE_METADATA_VGPB _vlImageMetadata = null;
		[global::ProtoBuf.ProtoMember(7, IsRequired = false, Name = @"vlImageMetadata", DataFormat = global::ProtoBuf.DataFormat.Default)]
		[global::System.ComponentModel.DefaultValue(null)]
		public VL_IMAGE_METADATA_VGPB vlImageMetadata
		{
			get { return _vlImageMetadata; }
			set { _vlImageMetadata = value; }
		}

		private WIRELESS_FWCS_HEADER_VGPB _fwcsHeader = null;
		[global::ProtoBuf.ProtoMember(8, IsRequired = false, Name = @"fwcsHeader", DataFormat = global::ProtoBuf.DataFormat.Default)]
		[global::System.ComponentModel.DefaultValue(null)]
		public WIRELESS_FWCS_HEADER_VGPB fwcsHeader
		{
			get { return _fwcsHeader; }
			set { _fwcsHeader = value; }
		}

		private AUDIO_DATA _audioDataHeader = null;
		[global::ProtoBuf.ProtoMember(9, IsRequired = false, Name = @"audioDataHeader", DataFormat = global::ProtoBuf.DataFormat.Default)]
		[global::System.ComponentModel.DefaultValue(null)]
		public AUDIO_DATA audioDataHeader
		{
			get { return _audioDataHeader; }
			set { _audioDataHeader = value; }
		}

		/// <summary>
		/// Starts empty to match its DefaultValue, just as in the class above.
		/// </summary>
		private string _annotationsXML = "";
		[global::ProtoBuf.ProtoMember(10, IsRequired = false, Name=@"annotationsXML", DataFormat = global::ProtoBuf.DataFormat.Default)]
		[global::System.ComponentModel.DefaultValue("")]
		public string annotationsXML
		{
			get { return _annotationsXML; }
			set { _annotationsXML = value; }
		}

		private string _privatePropertiesXML = "";
		[global::ProtoBuf.ProtoMember(11, IsRequired = false, Name=@"privatePropertiesXML", DataFormat = global::ProtoBuf.DataFormat.Default)]
		[global::System.ComponentModel.DefaultValue("")]
		public string privatePropertiesXML
		{
			get { return _privatePropertiesXML; }
			set { _privatePropertiesXML = value; }
		}

		private IRPHOTONOTES _irPhotoNotes = null;
		[global::ProtoBuf.ProtoMember(12, IsRequired = false, Name=@"irPhotoNotes", DataFormat = global::ProtoBuf.DataFormat.Default)]
		[global::System.ComponentModel.DefaultValue(null)]
		public IRPHOTONOTES irPhotoNotes
		{
			get { return _irPhotoNotes; }
			set { _irPhotoNotes = value; }
		}

		private THUMBNAILS _thumbnails = null;
		[global::ProtoBuf.ProtoMember(13, IsRequired = false, Name=@"thumbnails", DataFormat = global::ProtoBuf.DataFormat.Default)]
		[global::System.ComponentModel.DefaultValue(null)]
		public THUMBNAILS thumbnails
		{
			get { return _thumbnails; }
			set { _thumbnails = value; }
		}

		/// <summary>
		/// Same read-only list as tag 14 above, appended to on read.
		/// </summary>
		private readonly List<FRAME_MAP_ENTRY_RECORD> _frameMapEntries = new List<FRAME_MAP_ENTRY_RECORD>();
		[global::ProtoBuf.ProtoMember(14, Name = @"frameMapEntries", DataFormat = global::ProtoBuf.DataFormat.Default)]
		public List<FRAME_MAP_ENTRY_RECORD> frameMapEntries
		{
			get { return _frameMapEntries; }
		}

		/// <summary>
		/// Unknown tags from parsed input are kept here and written again on output.
		/// </summary>
		private global::ProtoBuf.IExtension extensionObject;
		global::ProtoBuf.IExtension global::ProtoBuf.IExtensible.GetExtensionObject(bool createIfMissing)
		{ return global::ProtoBuf.Extensible.GetExtensionObject(ref extensionObject, createIfMissing); }
	}
}
