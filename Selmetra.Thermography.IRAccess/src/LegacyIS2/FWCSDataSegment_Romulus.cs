/*
 * Parses a wireless FWCS segment laid out as a header, then numDevices device-info records, then
 * numRecords data records, each marshalled in turn at a running offset. The raw bytes are cached
 * for Save, which writes them back unchanged. The parsed arrays feed NextGenRepresentation, which
 * builds a protocol-buffer header holding one entry per device and per record.
 */
using Selmetra.Thermography.IRAccess.ProtocolBuffers;
using Selmetra.Thermography.IRAccess.Utilities;
using System.IO;
using System.Runtime.InteropServices;

namespace Selmetra.Thermography.IRAccess.LegacyIS2
{
    public class FWCSDataSegment_Romulus : DataSegment
    {

        /// <summary>
        /// Header whose numDevices and numRecords counts decide how many entries follow it.
        /// </summary>
        private WIRELESS_FWCS_HEADER_V1 _fwcsHeader;
        /// <summary>
        /// Null when the header reports no devices, since the array is created only for a positive
        /// count.
        /// </summary>
        private WIRELESS_FWCS_DEVICE_INFO[] _fwcsDevices;
        /// <summary>
        /// Null when the header reports no records, for the same reason.
        /// </summary>
        private WIRELESS_FWCS_DEVICE_DATA_RECORD[] _fwcsDataRecords;

        #region constructors/destructor

        public FWCSDataSegment_Romulus() : base(SegmentTypes.ST_FWCS) { }

        ~FWCSDataSegment_Romulus() { }
        #endregion

        #region properties

        public override bool Initialized

        {
            get { return (null != _cachedData); }
        }

        #endregion

        #region methods

        public override int Load(byte[] segmentData, TI_FAMILY cameraFamily, bool littleEndianOverride, ref ErrorCodes err)
        {
            // Caching happens before parsing, so Initialized reports true even when a later step
            // fails and -1 is returned.
            _cachedData = segmentData;
            int pos = 0;
            object deserializedUnknown = RawDeserialize(segmentData, pos, typeof(WIRELESS_FWCS_HEADER_V1));
            if (null == deserializedUnknown)
            {
                return -1;
            }

            _fwcsHeader = (WIRELESS_FWCS_HEADER_V1)deserializedUnknown;
            // Offsets advance by each marshalled size: with a header of H bytes and device records
            // of D bytes, two devices put the first data record at H + 2D.
            pos += Marshal.SizeOf<WIRELESS_FWCS_HEADER_V1>(_fwcsHeader);

            if (_fwcsHeader.numDevices > 0)
            {
                _fwcsDevices = new WIRELESS_FWCS_DEVICE_INFO[_fwcsHeader.numDevices];
                for (int i = 0; i < _fwcsHeader.numDevices; i++)
                {
                    object deserializedUnknown2 = RawDeserialize(segmentData, pos, typeof(WIRELESS_FWCS_DEVICE_INFO));
                    if (null == deserializedUnknown2)
                    {
                        // A device record cut short by the end of the data stops the load with -1;
                        // the array keeps whatever entries were already filled.
                        return -1;
                    }

                    _fwcsDevices[i] = (WIRELESS_FWCS_DEVICE_INFO)deserializedUnknown2;
                    pos += Marshal.SizeOf<WIRELESS_FWCS_DEVICE_INFO>(_fwcsDevices[i]);
                }
            }

            if (_fwcsHeader.numRecords > 0)
            {
                _fwcsDataRecords = new WIRELESS_FWCS_DEVICE_DATA_RECORD[_fwcsHeader.numRecords];
                for (int i = 0; i < _fwcsHeader.numRecords; i++)
                {
                    object deserializedUnknown2 = RawDeserialize(segmentData, pos, typeof(WIRELESS_FWCS_DEVICE_DATA_RECORD));
                    if (null == deserializedUnknown2)
                    {
                        return -1;
                    }

                    _fwcsDataRecords[i] = (WIRELESS_FWCS_DEVICE_DATA_RECORD)deserializedUnknown2;
                    pos += Marshal.SizeOf<WIRELESS_FWCS_DEVICE_DATA_RECORD>(_fwcsDataRecords[i]);
                }
            }

            // The full length is reported even if bytes remain after the last record.
            return segmentData.Length;

        }

        public override int Save(BinaryWriter writerParam, ref ErrorCodes err)
        {
            // Requires an EndianBinaryWriter; otherwise the as-cast gives null and the next line
            // throws.
            EndianBinaryWriter writer = writerParam as EndianBinaryWriter;

            writer.BigEndian = true;
            BinaryWriter br = (BinaryWriter)writer;


            long startPos = br.BaseStream.Position;
            br.Write(_cachedData);
            return (int)(br.BaseStream.Position - startPos);
        }
        #endregion

        public override object NextGenRepresentation
        {

            get
            {
                // A segment with zero devices or zero records leaves one array null, so no
                // representation is produced even when the other list has entries.
                if ((null == _fwcsDevices) || (null == _fwcsDataRecords))
                {
                    return null;
                }
                WIRELESS_FWCS_HEADER_VGPB representation =
                    new WIRELESS_FWCS_HEADER_VGPB();
                representation.fwcsVersion = _fwcsHeader.FwcsVersion;
                representation.numDevices = (int)_fwcsHeader.numDevices;
                representation.numRecords = (int)_fwcsHeader.numRecords;

                foreach (var device in _fwcsDevices)
                {
                    WIRELESS_FWCS_DEVICE_INFO_VGPB repDevice = new WIRELESS_FWCS_DEVICE_INFO_VGPB();
                    // Every device gets W_DISPLAY as its save mode.
                    repDevice.deviceDisplaySaveMode = ProtocolBuffers.FWCS_WDeviceItemMode.W_DISPLAY; //Save Mode is not available in the original IS2
                    repDevice.deviceInfo = device.DeviceInfo;
                    repDevice.deviceNumber = (int)device.deviceNumber;
                    repDevice.deviceUserString = device.DeviceUserString;
                    representation.deviceInfoArray.Add(repDevice);
                }

                foreach (var record in _fwcsDataRecords)
                {
                    ProtocolBuffers.WIRELESS_FWCS_DEVICE_DATA_RECORD repRecord = new ProtocolBuffers.WIRELESS_FWCS_DEVICE_DATA_RECORD();
                    repRecord.deviceNumber = (int)record.deviceNumber;
                    repRecord.frameIndex = record.frameIndex;
                    repRecord.measurement = record.Measurement;
                    repRecord.recordOffset_ms = (int)record.recordOffset_ms;
                    representation.dataRecordArray.Add(repRecord);
                }
                return representation;
            }
        }
    }
}
