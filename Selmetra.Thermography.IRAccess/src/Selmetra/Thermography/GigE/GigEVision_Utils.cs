/*
 * Defines the byte layouts of GigE Vision control messages (discovery, register and memory reads
 * and writes, and their acknowledgements) and of streaming packets, and converts them between
 * structs and byte arrays. There are two conversion routes. RawSerialize and RawDeserialize copy a
 * struct through unmanaged memory with Marshal. Types that implement IGigEVision_Serializer
 * instead write or read their fields one by one with the endian-aware writer and reader, and
 * RawDeserialize also calls their FromBytes after the marshal copy. The CmdToBytes overloads build
 * command datagrams by hand in big-endian order. Discovery acknowledgements are decoded either by
 * marshaling into DISCOVERY_ACK or at fixed offsets into DISCOVERY_ACK_OLD.
 */
using System;
using System.Linq;
using System.Text;
using System.Runtime.InteropServices;
using System.IO;
using Selmetra.Thermography.IRAccess.Utilities;
using Selmetra.Thermography.IRAccess.Streaming;
using System.Collections.Concurrent;

namespace Selmetra.Thermography.GigE
{
    public partial class GigEVision_Utils
    {
        #region Frames

        /// <summary>
        /// Holds a finished frame: the assembled bytes together with the block id they belong to
        /// and a time stamp.
        /// </summary>
        public class CompleteFrame
        {
            public DateTime TimeStamp;
            public UInt32 BlockId;
            public byte[] Frame;
        }

        /// <summary>
        /// Collects a frame while its packets arrive. Because this is a struct that holds a
        /// dictionary reference, every copy shares the same packets dictionary but gets its own
        /// BlockId and PacketsExpected values, so updating those two fields on a copy leaves the
        /// original unchanged.
        /// </summary>
        public struct IncompleteFrame
        {
            /// <summary>
            /// ConcurrentDictionary lets several threads add packets at the same time. Adding an
            /// existing key through its TryAdd leaves the first entry in place, so a duplicate
            /// packet does not overwrite the earlier one.
            /// </summary>
            public ConcurrentDictionary<UInt32, byte[]> packets;
            public UInt16 BlockId;
            public UInt16 PacketsExpected;
        }

        #endregion

        #region Serialize-Deserialize

        /// <summary>
        /// Types that implement IGigEVision_Serializer supply their own byte order and length
        /// through ToBytes. Every other value is copied byte for byte from its marshaled layout, so
        /// multi-byte fields come out in the host's byte order.
        /// </summary>
        public static byte[] RawSerialize(object anything)
        {
            IGigEVision_Serializer structureObj = anything as IGigEVision_Serializer;
            if (structureObj != null)
            {
                return structureObj.ToBytes();
            }
            // Marshal.SizeOf returns the unmanaged size of the layout, so the struct is laid out
            // in a temporary HGlobal block first, and that block is then copied into a managed
            // array of the same size.
            int rawsize = Marshal.SizeOf(anything);
            IntPtr buffer = Marshal.AllocHGlobal(rawsize);
            Marshal.StructureToPtr(anything, buffer, false);
            byte[] rawDatas = new byte[rawsize];
            Marshal.Copy(buffer, rawDatas, 0, rawsize);
            Marshal.FreeHGlobal(buffer);
            return rawDatas;
        }

        /// <summary>
        /// Deserialize a byte Array to any struct.
        /// param : rawData as byte Array
        /// param : position Starting position of the StructureType If it's a datagram =0 if it's a frame you need it to skip the packet headers
        /// param : anyType Struct name
        /// param : bigEndian : passed to the target struct's FromBytes when it implements IGigEVision_Serializer
        /// Return : The Structure
        /// </summary>
        public static object RawDeserialize(byte[] rawData, int position, Type anyType, bool bigEndian)
        {
            object structure;
            // rawSize is the marshaled layout size of anyType. The check that follows returns null
            // rather than reading past the end of the array. For example, when 10 bytes are left
            // after position and the layout needs 12, the result is null.
            int rawSize = Marshal.SizeOf(anyType);
            if (rawData == null || position < 0 || position > rawData.Length || rawSize > rawData.Length - position)
            {
                return null;
            }
            IntPtr buffer = Marshal.AllocHGlobal(rawSize);
            // Marshal.Copy starts at position, and FromBytes below is handed the bytes from
            // position onward, so both parse the same struct.
            Marshal.Copy(rawData, position, buffer, rawSize);
            // PtrToStructure fills the fields straight from the copied bytes. UInt16 and UInt32
            // fields therefore take the host's byte order, while ByValArray fields keep the bytes
            // in wire order.
            structure = Marshal.PtrToStructure(buffer, anyType);
            Marshal.FreeHGlobal(buffer);

            IGigEVision_Serializer structureObj = structure as IGigEVision_Serializer;
            if (structureObj != null)
            {
                // When the target type implements IGigEVision_Serializer, FromBytes parses the
                // same bytes again in the requested byte order. When position is 0 the array is
                // passed as it is, which avoids the copy that Skip().ToArray() makes for any other
                // offset.
                if (structureObj.FromBytes(position == 0 ? rawData : rawData.Skip(position).ToArray(), bigEndian))//only cast structure if and only if true, otherwise not
                {
                    structure = structureObj;
                }
            }

            return structure;
        }

        #endregion

        /// <summary>
        /// The contract for field-by-field serialization: FromBytes fills the instance from a
        /// buffer and reports success, and ToBytes produces the wire bytes. When FromBytes is
        /// called through this interface without a second argument, bigEndian is true.
        /// </summary>
        public interface IGigEVision_Serializer
        {
            bool FromBytes(byte[] src, bool bigEndian = true);

            byte[] ToBytes();
        }


        /// <summary>
        /// 3956 is the UDP port that the GigE Vision control protocol uses.
        /// </summary>
        public const UInt16 GVCP_PORT = 3956;
        public const ushort SizeOfDiscoveryAck = 0xF8;
        public const ushort SizeOfDiscoveryCmd = 0x00;
        public const byte HARD_GIGE_HEADER_CONSTANT = 0x42;
        /// <summary>
        /// The command and acknowledgement codes come in pairs, each acknowledgement being its
        /// command plus one: discovery is 0x0002 and 0x0003, READREG is 0x0080 and 0x0081, WRITEREG
        /// is 0x0082 and 0x0083, and READMEM is 0x0084 and 0x0085. The write-memory pair, 0x0086
        /// and 0x0087, uses the reversed naming.
        /// </summary>
        public const UInt16 GVCP_CMD_DISCOVERY = 0x0002;
        public const UInt16 GVCP_ACK_DISCOVERY = 0x0003;
        public const UInt16 GVCP_CMD_PACKETRESEND = 0x0040;
        public const UInt16 GVCP_CMD_READREG = 0x0080;
        public const UInt16 GVCP_ACK_READREG = 0x0081;
        public const UInt16 GVCP_CMD_WRITEREG = 0x0082;
        public const UInt16 GVCP_ACK_WRITEREG = 0x0083;
        public const UInt16 GVCP_CMD_READMEM = 0x0084;
        public const UInt16 GVCP_ACK_READMEM = 0x0085;
        public const UInt16 GVCP_WRITEMEM_CMD = 0x0086;
        public const UInt16 GVCP_WRITEMEM_ACK = 0x0087;
        public const UInt16 GVCP_PENDING_ACK = 0x0089;

        public const UInt16 HeartbeatTimeout_REG = 0x0938;
        public const UInt16 PrimAppPort_REG = 0x0A04; //Only the controlling device is allowed 
        public const UInt16 PrimAppIP_REG = 0x0A14; //Only the controlling device is allowed 
        public const UInt16 SCPx_REG = 0x0D00;
        public const UInt16 SCPSx_REG = 0x0D04;
        public const UInt16 SCDAx_REG = 0x0D18;
        public const UInt16 SCSPx_REG = 0x0D1C;
        public const UInt16 CCP_REG = 0x0A00;

        /// <summary>
        /// Maps the 16-bit status field of an acknowledgement. DISCOVERY_ACK.ToString casts
        /// header_status to this enum, and a status that matches no member prints as its number.
        /// </summary>
        public enum Status : ushort
        {
            SUCCESS = 0x0000,
            PACKET_RESEND = 0x0100,
            NOT_IMPLEMENTED = 0x8001,
            INVALID_PARAMETER = 0x8002,
            INVALID_ADDRESS = 0x8003,
            WRITE_PROTECT = 0x8004,
            BAD_ALIGNMENT = 0x8005,
            ACCESS_DENIED = 0x8006,
            PACKET_UNAVAILABLE = 0x800C,
            DATA_OVERUN = 0x800D,
            INVALID_HEADER = 0x800E,
            PACKET_NOT_YET_AVAILABLE = 0x8010,
            PACKET_AND_PREV_REMOVED_FROM_MEMORY = 0x8011,
            PACKET_REMOVED_FROM_MEMORY = 0x8012,
            NO_REF_TIME = 0x8013,
            PACKET_TEMPORARILY_UNAVAILABLE = 0x0814,
            STATUS_OVERFLOW = 0x0815,
            ACTION_LATE = 0x0816,
            ERROR = 0x8FFF
        }

        public enum TestPattern : uint
        {
            NONE = 0x00000000,
            IPORTTESTPATTERN = 0x80000000
        }

        public enum PixelFormat : uint
        {
            MONO8 = 0x01080001,
            MONO10 = 0x01100003,
            MONO12 = 0x01100005,
            MONO14 = 0x01100025,
            MONO16 = 0x01100007
        }

        #region H264 packet handling

        /// <summary>
        /// Wraps one received stream packet. The 8-byte header is decoded into fields, and the
        /// whole datagram is kept so that the payload can be sliced out on demand. CompareTo orders
        /// packets so that the highest block and packet come first.
        /// </summary>
        [Serializable]
        [StructLayout(LayoutKind.Sequential, Pack = 1)]
        public struct STREAMING_PACKET : IComparable, IGigEVision_Serializer
        {
            public UInt16 status;
            public UInt16 block_id;
            public UInt32 packet_flags_and_packet_id;

            /// <summary>
            /// Holds the same array that was passed to FromBytes. Because it is not a copy, later
            /// changes to that buffer show through both ToBytes and Data.
            /// </summary>
            private byte[] fullPacketData;//link the payload
            private byte packetFormat; //GEV_STREAM_PACKET_FORMAT and GEV_STREAM_PACKET_FLAGS

            /// <summary>
            /// Resets the header fields and drops the payload reference. It returns true in every
            /// case.
            /// </summary>
            public bool Clear()
            {
                status = 0;
                block_id = 0;
                packet_flags_and_packet_id = 0;
                fullPacketData = null;
                return true;
            }

            /// <summary>
            /// Casting o to STREAMING_PACKET throws when o is another type or null.
            /// </summary>
            public int CompareTo(object o)
            {
                STREAMING_PACKET other = (STREAMING_PACKET)o;
                long lhs, rhs;
                // The key combines block and packet into one ordered number, and PacketId never
                // exceeds 0xFFF, so it never spills into the block part. Block 1, packet 5 gives
                // 65541 and block 2, packet 0 gives 131072. Comparing the first to the second
                // returns 1, so a sort puts block 2 first, in descending order.
                lhs = this.BlockId * 65536L + this.PacketId;
                rhs = other.BlockId * 65536L + other.PacketId;
                if (lhs < rhs)
                {
                    return 1;
                }
                else if (lhs > rhs)
                {
                    return -1;
                }
                return 0;
            }

            /// <summary>
            /// Returns the original datagram, header included, exactly as FromBytes received it.
            /// </summary>
            public byte[] ToBytes()
            {
                return fullPacketData;
            }

            /// <summary>
            /// Returns null when src is null or shorter than 8 bytes, because those are the only
            /// cases in which FromBytes reports failure.
            /// </summary>
            public static STREAMING_PACKET? FromBytes_static(byte[] src, bool bigEndian)
            {
                STREAMING_PACKET? cmd = null;
                if (src != null)
                {
                    STREAMING_PACKET OBJ = new STREAMING_PACKET();
                    if (OBJ.FromBytes(src, bigEndian))
                    {
                        cmd = OBJ;
                    }
                }
                return cmd;
            }

            /// <summary>
            /// Any datagram of at least 8 bytes is accepted. All fields are read big-endian from
            /// fixed offsets whatever the bigEndian argument says, and bytes 8 onward are not
            /// inspected here.
            /// </summary>
            public bool FromBytes(byte[] src, bool bigEndian)
            {
                if (!(src == null) && src.Length > 7)
                {
                    status = (ushort)(((src[0] << 8) | src[1]));
                    block_id = (ushort)(((src[2] << 8) | src[3]));
                    packetFormat = src[4];
                    // Byte 4 (the format byte) becomes the top 8 bits, and bytes 5 to 7 become the
                    // low 24 bits. For example, bytes 03 00 12 34 give 0x03001234.
                    packet_flags_and_packet_id = (uint)(((uint)packetFormat << 24) | ((uint)src[5] << 16) | ((uint)src[6] << 8) | src[7]);
                    fullPacketData = src;
                    return true;
                }
                return false;
            }
            /// <summary>
            /// Copies everything after the 8-byte header into a new array, so a 1032-byte datagram
            /// yields 1024 bytes. A successful FromBytes must come first, because after Clear or on
            /// a default instance fullPacketData is null.
            /// </summary>
            public byte[] Data
            {
                get
                {
                    int offSetData = 8;
                    int sizeOfData = (fullPacketData.Length - offSetData);
                    byte[] rawData = new byte[sizeOfData];
                    Buffer.BlockCopy(fullPacketData, offSetData, rawData, 0, sizeOfData);
                    return rawData;
                }
            }

            public bool EI
            {
                get
                {
                    // The top bit of the format byte is tested here; when it is clear Flag reports 0
                    // instead of the block id.
                    if (0x80000000u == (packet_flags_and_packet_id & 0x80000000u))
                    {
                        return true;
                    }
                    return false;
                }
            }

            /// <summary>
            /// Returns block_id only while EI is set, and 0 otherwise.
            /// </summary>
            public ushort Flag
            {
                get
                {
                    if (this.EI == false)
                    {
                        return 0;
                    }
                    return this.block_id;
                }
            }

            /// <summary>
            /// The cast keeps all 8 bits of the format byte. When the top bit that EI tests is set,
            /// the value includes it, for example 0x83, and that value equals none of the listed
            /// members.
            /// </summary>
            public GEV_STREAM_PACKET_FORMAT PacketFormat
            {
                get
                {
                    return (GEV_STREAM_PACKET_FORMAT)this.packetFormat;
                }
            }

            /// <summary>
            /// Keeps only the low 12 bits. For a packet_flags_and_packet_id of 0x03001234 the id is
            /// 0x234, so the upper nibble of byte 6 is dropped.
            /// </summary>
            public UInt32 PacketId
            {
                get
                {
                    return this.packet_flags_and_packet_id & 0xFFFu;
                }
            }

            public UInt16 BlockId
            {
                get
                {
                    return this.block_id;
                }
            }

            #region GigEVision STREAM FLAGS
            /// <summary>
            /// The bit numbers in the trailing comments match the mask values. None of the members
            /// in this file reads these flags.
            /// </summary>
            [Flags]
            public enum GEV_STREAM_PACKET_FLAGS
            {
                GEV_FLAG_RESEND_RANGE_ERROR = 0x00000020,//Bit 5
                GEV_FLAG_PREVIOUS_BLOCK_DROPPED = 0x00000040,//Bit 6
                GEV_FLAG_PACKET_RESEND = 0x00000080,//Bit 7
            }

            public enum GEV_STREAM_PACKET_FORMAT
            {
                DATA_LEADER_FORMAT = 0x01,
                DATA_TRAILER_FORMAT = 0x02,
                DATA_PAYLOAD_FORMAT_GENERIC = 0x03,
                ALL_IN_FORMAT = 0x04,
                DATA_PAYLOAD_FORMAT_H264 = 0x05,
                DATA_PAYLOAD_FORMAT_MULTIZONE_IMAGE = 0x06,
            };

            #endregion
        }

        #endregion

        #region REGISTERS


        #region ACK - Header - From Device to Client

        /// <summary>
        /// The 8-byte acknowledgement header. GetDiscoveryAckFromBytes_manual fills it big-endian
        /// from bytes 0 to 7, and FixHeader swaps each of its fields.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Pack = 1)]
        public struct ACK_HEADER
        {
            public UInt16 status;
            public UInt16 acknowledge;
            public UInt16 length;
            public UInt16 ackId;
        }

        #endregion

        #region ACK - Discovery - From Device to Client

        /// <summary>
        /// based on hardware documentaion and wireshark capture 
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Pack = 1)]
        public struct DISCOVERY_ACK_OLD
        {
            /// <summary>
            /// Uses the same byte offsets as DISCOVERY_ACK, with the header nested as one
            /// ACK_HEADER. The manual parser fills only the header, the numeric fields and the
            /// address arrays; the reserved and character arrays stay null.
            /// </summary>
            public ACK_HEADER header;
            public ushort specVersionMajor;
            public ushort specVersionMinor;
            public UInt32 deviceMode;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 2)]
            public byte[] reserved1;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 2)]
            public byte[] deviceMACAddressHigh;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 4)]
            public byte[] deviceMACAddressLow;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 4)]
            public byte[] ipConfigOptions;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 4)]
            public byte[] ipConfigCurrent;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 12)]
            public byte[] reserved2;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 4)]
            public byte[] currentIP;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 12)]
            public byte[] reserved3;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 4)]
            public byte[] currentSubnetMask;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 12)]
            public byte[] reserved4;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 4)]
            public byte[] defaultGateway;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 32)]
            public char[] manufacturerName;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 32)]
            public char[] modelName;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 32)]
            public char[] deviceVersion;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 48)]
            public char[] manufacturerSpecificInformation;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 16)]
            public char[] serialNumber;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 16)]
            public char[] userDefinedName;
        };

        /// <summary>
        /// based on hardware documentaion and wireshark capture 
        /// </summary>

        [StructLayout(LayoutKind.Sequential, Pack = 1)]
        public struct DISCOVERY_ACK : DISCOVERED_DEVICE_INTERFACE
        {
            /// <summary>
            /// The header is flattened into four fields so that RawDeserialize can marshal it at
            /// offset 0. Counting bytes: currentIP sits at 44, currentSubnetMask at 60 and
            /// defaultGateway at 76, which are the same offsets that
            /// GetDiscoveryAckFromBytes_manual reads.
            /// </summary>
            public UInt16 header_status;
            public UInt16 header_acknowledge;
            public UInt16 header_length;
            public UInt16 header_ackId;
            public ushort specVersionMajor;
            public ushort specVersionMinor;
            public UInt32 deviceMode;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 2)]
            public byte[] reserved1;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 2)]
            public byte[] deviceMACAddressHigh;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 4)]
            public byte[] deviceMACAddressLow;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 4)]
            public byte[] ipConfigOptions;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 4)]
            public byte[] ipConfigCurrent;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 12)]
            public byte[] reserved2;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 4)]
            public byte[] currentIP;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 12)]
            public byte[] reserved3;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 4)]
            public byte[] currentSubnetMask;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 12)]
            public byte[] reserved4;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 4)]
            public byte[] defaultGateway;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 32)]
            char[] manufacturerName;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 32)]
            char[] modelName;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 32)]
            char[] deviceVersion;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 48)]
            char[] manufacturerSpecificInformation;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 16)]
            public char[] serialNumber;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 16)]
            char[] userDefinedName;

            public string SerialNumber
            {
                get { return GigEVision_StringUtils.ZeroFilledCharArrayToString(serialNumber); }
            }
            public string UserDefinedName
            {
                get { return GigEVision_StringUtils.ZeroFilledCharArrayToString(userDefinedName); }
            }
            public string ManufacturerSpecificInformation
            {
                get { return GigEVision_StringUtils.ZeroFilledCharArrayToString(manufacturerSpecificInformation); }
            }
            public string DeviceVersion
            {
                get { return GigEVision_StringUtils.ZeroFilledCharArrayToString(deviceVersion); }
            }
            public string ModelName
            {
                get { return GigEVision_StringUtils.ZeroFilledCharArrayToString(modelName); }
            }
            public string ManufacturerName
            {
                get { return GigEVision_StringUtils.ZeroFilledCharArrayToString(manufacturerName); }
            }
            public byte[] CurrentIP
            {
                get { return this.currentIP; }
            }
            public string DeviceIP
            {
                get { return currentIP[0] + "." + currentIP[1] + "." + currentIP[2] + "." + currentIP[3]; }
            }


            /// <summary>
            /// Formats the header and payload as labeled lines for display. Header values are shown
            /// as they were marshaled, so on a little-endian host the multi-byte fields appear
            /// byte-swapped.
            /// </summary>
            public override string ToString()
            {
                StringBuilder str = new StringBuilder();
                str.AppendLine("HEADER");
                str.AppendLine("\tSTATUS:\t" + ((Status)this.header_status).ToString());
                str.AppendLine("\tPayload Size:\t" + this.header_length.ToString());
                str.AppendLine("\tAcknowledge:\t" + this.header_acknowledge.ToString());
                str.AppendLine("\tAck Id:\t" + this.header_ackId.ToString());

                str.AppendLine("PAYLOAD");
                str.AppendLine("\tName:\t" + this.UserDefinedName);
                str.AppendLine("\tModel Name:\t" + this.ModelName);
                str.AppendLine("\tManufacturer Name:\t" + this.ManufacturerName);
                str.AppendLine("\tSerial:\t" + this.SerialNumber);
                str.AppendLine("\tDevice Version:\t" + this.DeviceVersion);
                str.AppendLine("\tDevice Mode:\t" + this.deviceMode.ToString());
                str.AppendLine("\tManufacturer Info:\t" + this.ManufacturerSpecificInformation);

                str.AppendLine("\tSpec Version:\t" + "major:\t" + this.specVersionMajor.ToString() + "minor:\t" + specVersionMinor.ToString());
                // Uses the "x" format with no padding, so a byte of 0x0A prints as "a" rather than
                // "0a", and the pieces do not always have two digits.
                str.AppendLine("\tMac Info:\t" + this.deviceMACAddressHigh[0].ToString("x") + ":" + this.deviceMACAddressHigh[1].ToString("x") + ":" + this.deviceMACAddressLow[0].ToString("x") + ":" + this.deviceMACAddressLow[1].ToString("x") + ":" + this.deviceMACAddressLow[2].ToString("x") + ":" + this.deviceMACAddressLow[3].ToString("x"));
                str.AppendLine("\tIP Address:\t" + this.currentIP[0].ToString() + "." + this.currentIP[1].ToString() + "." + this.currentIP[2].ToString() + "." + this.currentIP[3].ToString());
                str.AppendLine("\tSubnet:\t" + this.currentSubnetMask[0].ToString() + "." + this.currentSubnetMask[1].ToString() + "." + this.currentSubnetMask[2].ToString() + "." + this.currentSubnetMask[3].ToString());
                return str.ToString();
            }
        }

        #endregion

        #region CMD - Header General - From Client to Device all other Cmds - will be use for building datagram

        /// <summary>
        /// The 8-byte command header: a key byte, a flag byte, then command, payload length and
        /// request id as 16-bit values.
        /// </summary>
        [Serializable]
        [StructLayout(LayoutKind.Sequential, Pack = 1)]
        public struct CMD_HEADER
        {
            public byte hardKey;
            public byte flag;
            public ushort command;
            public ushort length;
            public ushort reqId;
        }
        /// <summary>
        /// Writes the header big-endian by hand whatever the host's byte order. For example,
        /// command 0x0080 becomes bytes 00 80. The result is always 8 bytes long.
        /// </summary>
        public static byte[] CmdToBytes(CMD_HEADER cmd)
        {
            return new byte[]
            {
                cmd.hardKey,
                cmd.flag,
                (byte)(cmd.command >> 8),
                (byte)cmd.command,
                (byte)(cmd.length >> 8),
                (byte)cmd.length,
                (byte)(cmd.reqId >> 8),
                (byte)cmd.reqId
            };
        }

        #endregion

        #region CMD - READ REGISTER - From Client to Device

        /// <summary>
        /// A 12-byte read-register request: the 8-byte header followed by one 32-bit address.
        /// </summary>
        [Serializable]
        [StructLayout(LayoutKind.Sequential, Pack = 1)]
        public struct CMD_HEADER_READREGISTER : IGigEVision_Serializer
        {
            public byte hardKey;//bigEndian
            public byte flag;//bigEndian
            public ushort command;
            public ushort length;
            public ushort reqId;//bigEndian
            public UInt32 registerAddress;//bigEndian
            /// <summary>
            /// Writes the fields in declaration order, 1 + 1 + 2 + 2 + 2 + 4 = 12 bytes. Byte order
            /// depends on the writer's default, because BigEndian is not set here.
            /// </summary>
            public byte[] ToBytes()
            {
                using (var stream = new MemoryStream())
                {
                    BinaryWriter binWriter = new EndianBinaryWriter(stream);
                    binWriter.Write(hardKey);
                    binWriter.Write(flag);
                    binWriter.Write(command);
                    binWriter.Write(length);
                    binWriter.Write(reqId);
                    binWriter.Write(registerAddress);
                    return stream.ToArray();
                }
            }
            /// <summary>
            /// Returns null only for a null src, because FromBytes fails only in that case.
            /// </summary>
            public static CMD_HEADER_READREGISTER? FromBytes_static(byte[] src, bool bigEndian)// no more inherited static method,  don't use this, is there to make bool conversion (if passed))
            {
                CMD_HEADER_READREGISTER OBJ = new CMD_HEADER_READREGISTER();
                if (OBJ.FromBytes(src, bigEndian))
                {
                    return OBJ;
                }
                return null;
            }

            /// <summary>
            /// The reader is forced to big-endian, so the bigEndian argument does not change the
            /// result. Fields are read from the start of src, in the same order that ToBytes writes
            /// them.
            /// </summary>
            public bool FromBytes(byte[] src, bool bigEndian)
            {
                if (src != null)
                {
                    using (MemoryStream stream = new MemoryStream(src))
                    {
                        EndianBinaryReader binReader = new EndianBinaryReader(stream);
                        binReader.BigEndian = true;
                        hardKey = binReader.ReadByte();
                        flag = binReader.ReadByte();
                        command = binReader.ReadUInt16();
                        length = binReader.ReadUInt16();
                        reqId = binReader.ReadUInt16();
                        registerAddress = binReader.ReadUInt32();
                        return true;
                    }
                }
                else { return false; }
            }
        }




        /// <summary>
        /// The 8-byte header shared by every acknowledgement. Unlike the command structs, its
        /// FromBytes honours the bigEndian argument.
        /// </summary>
        [Serializable]
        [StructLayout(LayoutKind.Sequential, Pack = 1)]
        public struct CMD_HEADER_GENERIC_ACK_HEADER : IGigEVision_Serializer
        {
            public UInt16 status;
            public UInt16 ack;
            public UInt16 length;
            public UInt16 ackId;
            public byte[] ToBytes()
            {
                using (var stream = new MemoryStream())
                {
                    BinaryWriter binWriter = new EndianBinaryWriter(stream);
                    binWriter.Write(status);
                    binWriter.Write(ack);
                    binWriter.Write(length);
                    binWriter.Write(ackId);
                    return stream.ToArray();
                }
            }
            public static CMD_HEADER_GENERIC_ACK_HEADER? FromBytes_static(byte[] src, bool bigEndian)// no more inherited static method,  don't use this, is there to make bool conversion (if passed))
            {
                CMD_HEADER_GENERIC_ACK_HEADER OBJ = new CMD_HEADER_GENERIC_ACK_HEADER();
                if (OBJ.FromBytes(src, bigEndian))
                {
                    return OBJ;
                }
                return null;
            }

            /// <summary>
            /// Reads four 16-bit values and ignores any bytes after them. The result is true
            /// whenever src is not null.
            /// </summary>
            public bool FromBytes(byte[] src, bool bigEndian)
            {
                if (src != null)
                {
                    using (MemoryStream stream = new MemoryStream(src))
                    {
                        EndianBinaryReader binReader = new EndianBinaryReader(stream);
                        binReader.BigEndian = bigEndian;
                        status = binReader.ReadUInt16();
                        ack = binReader.ReadUInt16();
                        length = binReader.ReadUInt16();
                        ackId = binReader.ReadUInt16();
                        return true;
                    }
                }
                else { return false; }
            }
        }


        /// <summary>
        /// A read-register acknowledgement: the 8-byte header followed by as many 32-bit register
        /// values as its payload holds.
        /// </summary>
        [Serializable]
        [StructLayout(LayoutKind.Sequential, Pack = 1)]
        public struct CMD_HEADER_READREGISTER_ACK : IGigEVision_Serializer
        {
            public UInt16 status;
            public UInt16 ack;
            public UInt16 length;
            public UInt16 ackId;
            public UInt32[] data;
            public byte[] ToBytes()
            {
                using (var stream = new MemoryStream())
                {
                    EndianBinaryWriter binWriter = new EndianBinaryWriter(stream);
                    binWriter.Write(status);
                    binWriter.Write(ack);
                    binWriter.Write(length);
                    binWriter.Write(ackId);
                    binWriter.Write(data);
                    return stream.ToArray();
                }
            }
            /// <summary>
            /// Returns null only for a null src. The FromBytes result is not checked here, because
            /// for a non-null src it is always true.
            /// </summary>
            public static CMD_HEADER_READREGISTER_ACK? FromBytes_static(byte[] src, bool bigEndian)//don't use or change static method  , is there to make bool conversion (if passed))
            {
                CMD_HEADER_READREGISTER_ACK? cmd = null;
                if (src != null)
                {
                    CMD_HEADER_READREGISTER_ACK OBJ = new CMD_HEADER_READREGISTER_ACK();
                    OBJ.FromBytes(src, bigEndian);
                    cmd = OBJ;
                }
                return cmd;
            }

            /// <summary>
            /// No BigEndian setting is made, so the reader's default byte order applies and the
            /// bigEndian argument is not used.
            /// </summary>
            public bool FromBytes(byte[] src, bool bigEndian)
            {
                if (src != null)
                {
                    using (MemoryStream stream = new MemoryStream(src))
                    {
                        EndianBinaryReader binReader = new EndianBinaryReader(stream);
                        status = binReader.ReadUInt16();
                        ack = binReader.ReadUInt16();
                        length = binReader.ReadUInt16();
                        ackId = binReader.ReadUInt16();
                        // Data is read only for an acknowledgement of a register read that has a
                        // payload. For any other ack code, or for a length of 0, data stays as it
                        // was.
                        if (ack == GVCP_ACK_READREG && length > 0)
                        {
                            // The count of values comes from the smaller of the announced length
                            // and the bytes actually present after the header. A length of 8 in a
                            // 16-byte datagram gives min(8, 8) / 4 = 2 values. The same length in
                            // a 12-byte datagram gives min(8, 4) / 4 = 1 value.
                            int numData = Math.Min((int)length, src.Length - 8) / 4;
                            data = binReader.ReadUInt32Array(numData);
                        }
                        return true;
                    }
                }
                else { return false; }
            }
        }
        #endregion

        #region CMD - WRITE REGISTER- From Client to Device

        /// <summary>
        /// A 16-byte write-register request: the 8-byte header, the register address and the value
        /// to write.
        /// </summary>
        [Serializable]
        [StructLayout(LayoutKind.Sequential, Pack = 1)]
        public struct CMD_HEADER_WRITEREGISTER : IGigEVision_Serializer
        {
            public byte hardKey;
            public byte flag;
            public ushort command;
            public ushort length;
            public ushort reqId;
            public UInt32 registerAddress;
            public UInt32 registerValue;
            /// <summary>
            /// BigEndian is set explicitly, so the 16 bytes match the layout that CmdToBytes(cmd,
            /// register, value) builds by hand.
            /// </summary>
            public byte[] ToBytes()
            {
                using (var stream = new MemoryStream())
                {
                    EndianBinaryWriter binWriter = new EndianBinaryWriter(stream) { BigEndian = true };
                    binWriter.Write(hardKey);
                    binWriter.Write(flag);
                    binWriter.Write(command);
                    binWriter.Write(length);
                    binWriter.Write(reqId);
                    binWriter.Write(registerAddress);
                    binWriter.Write(registerValue);
                    return stream.ToArray();
                }
            }
            public static CMD_HEADER_WRITEREGISTER? FromBytes_static(byte[] src, bool bigEndian)//don't use or change static method, is there to make bool conversion (if passed))
            {
                CMD_HEADER_WRITEREGISTER? cmd = null;
                if (src != null)
                {
                    CMD_HEADER_WRITEREGISTER OBJ = new CMD_HEADER_WRITEREGISTER();
                    OBJ.FromBytes(src, bigEndian);
                    cmd = OBJ;
                }
                return cmd;
            }

            /// <summary>
            /// Like the read-register request, it forces big-endian reading and ignores the
            /// bigEndian argument, then reads the address and value after the header.
            /// </summary>
            public bool FromBytes(byte[] src, bool bigEndian)
            {
                if (src != null)
                {
                    using (MemoryStream stream = new MemoryStream(src))
                    {
                        EndianBinaryReader binReader = new EndianBinaryReader(stream);
                        binReader.BigEndian = true;
                        hardKey = binReader.ReadByte();
                        flag = binReader.ReadByte();
                        command = binReader.ReadUInt16();
                        length = binReader.ReadUInt16();
                        reqId = binReader.ReadUInt16();
                        registerAddress = binReader.ReadUInt32();
                        registerValue = binReader.ReadUInt32();
                        return true;
                    }
                }
                else { return false; }
            }
        }

        /// <summary>
        /// A write-register acknowledgement: the 8-byte header, plus a reserved word and an index
        /// when a payload is present.
        /// </summary>
        [Serializable]
        [StructLayout(LayoutKind.Sequential, Pack = 1)]
        public struct CMD_HEADER_WRITEREGISTER_ACK : IGigEVision_Serializer
        {
            public UInt16 status;
            public UInt16 ack;
            public UInt16 length;
            public UInt16 ackId;
            public UInt16 reserved;
            public UInt16 index;
            public byte[] ToBytes()
            {
                using (var stream = new MemoryStream())
                {
                    BinaryWriter binWriter = new EndianBinaryWriter(stream);
                    binWriter.Write(status);
                    binWriter.Write(ack);
                    binWriter.Write(length);
                    binWriter.Write(ackId);
                    binWriter.Write(reserved);
                    binWriter.Write(index);
                    return stream.ToArray();
                }
            }
            public static CMD_HEADER_WRITEREGISTER_ACK? FromBytes_static(byte[] src, bool bigEndian)//don't use or change static method , is there to make bool conversion (if passed))
            {
                CMD_HEADER_WRITEREGISTER_ACK? cmd = null;
                if (src != null)
                {
                    CMD_HEADER_WRITEREGISTER_ACK OBJ = new CMD_HEADER_WRITEREGISTER_ACK();
                    OBJ.FromBytes(src, bigEndian);
                    cmd = OBJ;
                }
                return cmd;
            }

            public bool FromBytes(byte[] src, bool bigEndian)
            {
                if (src != null)
                {
                    using (MemoryStream stream = new MemoryStream(src))
                    {
                        EndianBinaryReader binReader = new EndianBinaryReader(stream);
                        status = binReader.ReadUInt16();
                        ack = binReader.ReadUInt16();
                        length = binReader.ReadUInt16();
                        ackId = binReader.ReadUInt16();
                        // With a length of 0, reserved and index are not read. They stay at 0 on a
                        // fresh instance from FromBytes_static, but keep earlier values when
                        // FromBytes is called on a reused instance.
                        if (length > 0)
                        {
                            reserved = binReader.ReadUInt16();
                            index = binReader.ReadUInt16();
                        }
                        return true;
                    }
                }
                else { return false; }
            }
        }

        #endregion

        #region CMD - Read Memory Register - From Client to Device

        /// <summary>
        /// A 16-byte read-memory request: the 8-byte header, a 32-bit address, a reserved word and
        /// a 16-bit byte count.
        /// </summary>
        [Serializable]
        [StructLayout(LayoutKind.Sequential, Pack = 1)]
        public struct CMD_HEADER_READMEM : IGigEVision_Serializer
        {
            public byte hardKey;
            public byte flag;
            public ushort command;
            public ushort length;
            public ushort reqId;
            public UInt32 address;
            public UInt16 reserved;
            public UInt16 count;
            public byte[] ToBytes()
            {
                using (var stream = new MemoryStream())
                {
                    BinaryWriter binWriter = new EndianBinaryWriter(stream);
                    binWriter.Write(hardKey);
                    binWriter.Write(flag);
                    binWriter.Write(command);
                    binWriter.Write(length);
                    binWriter.Write(reqId);
                    binWriter.Write(address);
                    binWriter.Write(reserved);
                    binWriter.Write(count);
                    return stream.ToArray();
                }
            }
            public static CMD_HEADER_READMEM? FromBytes_static(byte[] src, bool bigEndian)//don't use or change static method , is there to make bool conversion (if passed))
            {

                CMD_HEADER_READMEM OBJ = new CMD_HEADER_READMEM();
                if (OBJ.FromBytes(src, bigEndian))
                {
                    return OBJ;
                }

                return null;
            }

            /// <summary>
            /// Honours the bigEndian argument and reads the fields in the same order that ToBytes
            /// writes them.
            /// </summary>
            public bool FromBytes(byte[] src, bool bigEndian)
            {
                if (src != null)
                {
                    using (MemoryStream stream = new MemoryStream(src))
                    {
                        EndianBinaryReader binReader = new EndianBinaryReader(stream);
                        binReader.BigEndian = bigEndian;
                        hardKey = binReader.ReadByte();
                        flag = binReader.ReadByte();
                        command = binReader.ReadUInt16();
                        length = binReader.ReadUInt16();
                        reqId = binReader.ReadUInt16();
                        address = binReader.ReadUInt32();
                        reserved = binReader.ReadUInt16();
                        count = binReader.ReadUInt16();
                        return true;
                    }
                }
                else { return false; }
            }
        }

        /// <summary>
        /// Unlike the other acknowledgements, it has a static FromBytes and does not implement
        /// IGigEVision_Serializer, so RawDeserialize does not call this parser.
        /// </summary>
        [Serializable]
        [StructLayout(LayoutKind.Sequential, Pack = 1)]
        public struct CMD_HEADER_READMEM_ACK
        {
            public UInt16 status;
            public UInt16 ack;
            public UInt16 length;
            public UInt16 ackID;
            public UInt32 address;
            public byte[] data;
            public byte[] ToBytes()
            {
                using (var stream = new MemoryStream())
                {
                    BinaryWriter binWriter = new EndianBinaryWriter(stream);
                    binWriter.Write(status);
                    binWriter.Write(ack);
                    binWriter.Write(length);
                    binWriter.Write(ackID);
                    binWriter.Write(address);
                    binWriter.Write(data);
                    return stream.ToArray();
                }
            }
            /// <summary>
            /// Returns null only for a null src. The address and data are parsed only for a
            /// read-memory acknowledgement with a non-zero length; otherwise they stay 0 and null.
            /// </summary>
            public static CMD_HEADER_READMEM_ACK? FromBytes(byte[] src)
            {
                CMD_HEADER_READMEM_ACK? cmd = null;
                if (src != null)
                {
                    CMD_HEADER_READMEM_ACK OBJ = new CMD_HEADER_READMEM_ACK();
                    using (MemoryStream stream = new MemoryStream(src))
                    {
                        EndianBinaryReader binReader = new EndianBinaryReader(stream);
                        OBJ.status = binReader.ReadUInt16();
                        OBJ.ack = binReader.ReadUInt16();
                        OBJ.length = binReader.ReadUInt16();
                        OBJ.ackID = binReader.ReadUInt16();
                        if (OBJ.ack == GVCP_ACK_READMEM && OBJ.length > 0)
                        {
                            OBJ.address = binReader.ReadUInt32();
                            // The announced length counts the 4-byte address as well, so the data
                            // is length − 4 bytes. A length of 12 gives 8 data bytes. Max keeps a
                            // length below 4, such as 2, from producing a negative count, giving
                            // an empty array instead.
                            int sizeOfData = Math.Max(0, OBJ.length - 4);
                            OBJ.data = binReader.ReadBytes(sizeOfData);
                        }
                        cmd = OBJ;
                    }
                }
                return cmd;
            }

        }

        #endregion

        #region CMD - Register General Header - From Client to Device all other Cmds - will be use for building datagram

        /// <summary>
        /// The same 8-byte layout as CMD_HEADER, with explicit UInt16 field types.
        /// </summary>
        [Serializable]
        [StructLayout(LayoutKind.Sequential, Pack = 1)]
        public struct CMD_REG_HEADER
        {
            public byte hardKey;
            public byte flag;
            public UInt16 command;
            public UInt16 length;
            public UInt16 reqId;
        }

        /// <summary>
        /// Produces the 12-byte read-register datagram: the header as in the single-argument
        /// overload, followed by the register address big-endian. For example, register 0x0A00
        /// becomes 00 00 0A 00.
        /// </summary>
        public static byte[] CmdToBytes(CMD_HEADER cmd, UInt32 register)
        {
            return new byte[]
            {
                cmd.hardKey,
                cmd.flag,
                (byte)(cmd.command >> 8),
                (byte)cmd.command,
                (byte)(cmd.length >> 8),
                (byte)cmd.length,
                (byte)(cmd.reqId >> 8),
                (byte)cmd.reqId,
                (byte)(register >> 24),
                (byte)(register >> 16),
                (byte)(register >> 8),
                (byte)register,
            };
        }

        /// <summary>
        /// Produces the 16-byte write-register datagram by appending the value big-endian after the
        /// register. Value 1 becomes 00 00 00 01.
        /// </summary>
        public static byte[] CmdToBytes(CMD_HEADER cmd, UInt32 register, UInt32 value)
        {
            return new byte[]
            {
                cmd.hardKey,
                cmd.flag,
                (byte)(cmd.command >> 8),
                (byte)cmd.command,
                (byte)(cmd.length >> 8),
                (byte)cmd.length,
                (byte)(cmd.reqId >> 8),
                (byte)cmd.reqId,
                (byte)(register >> 24),
                (byte)(register >> 16),
                (byte)(register >> 8),
                (byte)register,
                (byte)(value >> 24),
                (byte)(value >> 16),
                (byte)(value >> 8),
                (byte)value,

            };
        }

        #region ACK/CMD - General Register Header - From Client to Device

        /// <summary>
        /// The fixed 8-byte header of a read-register acknowledgement, without the register values
        /// that follow it.
        /// </summary>
        [Serializable]
        [StructLayout(LayoutKind.Sequential, Pack = 1)]
        public struct CMD_HEADER_READREGISTER_ACK_HEADER
        {
            public UInt16 status;
            public UInt16 ack;
            public UInt16 length;
            public UInt16 ackId;
        }

        #endregion

        #region ACK/CMD - Memory Register Header - From Client to Device

        /// <summary>
        /// The fixed 12-byte start of a read-memory acknowledgement: the header followed by the
        /// echoed address.
        /// </summary>
        [Serializable]
        [StructLayout(LayoutKind.Sequential, Pack = 1)]
        public struct CMD_HEADER_READMEM_ACK_HEADER
        {
            public UInt16 status;
            public UInt16 ack;
            public UInt16 length;
            public UInt16 ackID;
            public UInt32 address;
        }
        #endregion

        #endregion

        #region CMD - Memory  - From Client to Device

        /// <summary>
        /// A write-memory request: the 8-byte header, the target address and the bytes to write.
        /// </summary>
        [Serializable]
        [StructLayout(LayoutKind.Sequential, Pack = 1)]
        public struct CMD_HEADER_WRITEMEM : IGigEVision_Serializer
        {
            public byte hardKey;
            public byte flag;
            public ushort command;
            public ushort length;
            public ushort reqId;
            public UInt32 memoryAddress;
            public Byte[] data;

            /// <summary>
            /// The data array is written after the address. Its size is not compared with the
            /// length field, so the caller has to keep the two consistent.
            /// </summary>
            public byte[] ToBytes()
            {
                using (var stream = new MemoryStream())
                {
                    BinaryWriter binWriter = new EndianBinaryWriter(stream);
                    binWriter.Write(hardKey);
                    binWriter.Write(flag);
                    binWriter.Write(command);
                    binWriter.Write(length);
                    binWriter.Write(reqId);
                    binWriter.Write(memoryAddress);
                    binWriter.Write(data);
                    return stream.ToArray();
                }
            }
            public bool FromBytes(byte[] src, bool bigEndian)
            {
                if (src != null)
                {
                    using (MemoryStream stream = new MemoryStream(src))
                    {
                        EndianBinaryReader binReader = new EndianBinaryReader(stream);
                        binReader.BigEndian = bigEndian;
                        hardKey = binReader.ReadByte();
                        flag = binReader.ReadByte();
                        command = binReader.ReadUInt16();
                        length = binReader.ReadUInt16();
                        reqId = binReader.ReadUInt16();
                        memoryAddress = binReader.ReadUInt32();
                        // The header length field is used directly as the count of data bytes to
                        // read after the address.
                        data = binReader.ReadBytes(length);
                        return true;
                    }
                }
                else { return false; }
            }
        }

        /// <summary>
        /// A write-memory acknowledgement. Only the 8-byte header is parsed; reserved and index
        /// stay 0.
        /// </summary>
        [Serializable]
        [StructLayout(LayoutKind.Sequential, Pack = 1)]
        public struct CMD_HEADER_WRITEMEM_ACK
        {
            public UInt16 status;
            public UInt16 ack;
            public UInt16 length;
            public UInt16 ackID;
            public UInt16 reserved;
            public UInt16 index;
            /// <summary>
            /// Returns null only for a null src. Multi-byte values take the reader's default byte
            /// order.
            /// </summary>
            public static CMD_HEADER_WRITEMEM_ACK? FromBytes(byte[] src)
            {
                CMD_HEADER_WRITEMEM_ACK? cmd = null;
                if (src != null)
                {
                    CMD_HEADER_WRITEMEM_ACK OBJ = new CMD_HEADER_WRITEMEM_ACK();
                    using (MemoryStream stream = new MemoryStream(src))
                    {
                        EndianBinaryReader binReader = new EndianBinaryReader(stream);
                        OBJ.status = binReader.ReadUInt16();
                        OBJ.ack = binReader.ReadUInt16();
                        OBJ.length = binReader.ReadUInt16();
                        OBJ.ackID = binReader.ReadUInt16();
                        cmd = OBJ;
                    }
                }
                return cmd;
            }
        }


        #endregion

        #region CMD - Discovery - From Client to Device

        /// <summary>
        /// A discovery command consists of the header alone, with no payload fields after it.
        /// </summary>
        [Serializable]
        [StructLayout(LayoutKind.Sequential, Pack = 1)]
        public struct DISCOVERY_CMD
        {
            public CMD_HEADER header;
        }        
        #endregion

        #region STATIC Functions

        /// <summary>
        /// Decodes a discovery acknowledgement by marshaling it into DISCOVERY_ACK. If the datagram
        /// is shorter than the marshaled layout, RawDeserialize returns null and the default
        /// instance is returned, with all its arrays null. The datagram must not be null, because
        /// its Length is read before the try.
        /// </summary>
        public static DISCOVERY_ACK GetDiscoveryAckFromBytes(byte[] datagram)
        {
            DISCOVERY_ACK myAck = new DISCOVERY_ACK();
            // Datagrams shorter than the 8-byte header return the default struct straight away.
            if (datagram.Length < 8) return myAck;
            try
            {
                // Position 0 is used because the acknowledgement starts at the first byte of the
                // datagram.
                object ack = GigEVision_Utils.RawDeserialize(datagram, 0, typeof(GigEVision_Utils.DISCOVERY_ACK), true);
                if (ack != null)
                    myAck = (GigEVision_Utils.DISCOVERY_ACK)ack;
            }
            catch
            {
                GetDiscoveryAckFromBytes_manual(datagram);
            }
            return myAck;
        }

        /// <summary>
        /// Decodes a discovery acknowledgement at fixed offsets, reading each multi-byte field
        /// big-endian. The header is always filled once 8 bytes are present. The body is filled
        /// only when the datagram is exactly the header length plus 8 bytes and at least 80 bytes
        /// long; for a length of 0xF8 that means 256 bytes.
        /// </summary>
        public static DISCOVERY_ACK_OLD GetDiscoveryAckFromBytes_manual(byte[] datagram)
        {
            DISCOVERY_ACK_OLD ack = new DISCOVERY_ACK_OLD();
            if (datagram.Length < 8) return ack;
            ACK_HEADER ackHeader = new ACK_HEADER();
            ackHeader.status = (UInt16)((datagram[0] << 8) + datagram[1]);
            ackHeader.acknowledge = (UInt16)((datagram[2] << 8) + datagram[3]);
            ackHeader.length = (UInt16)((datagram[4] << 8) + datagram[5]);
            ackHeader.ackId = (UInt16)((datagram[6] << 8) + datagram[7]);
            ack.header = ackHeader;
            //for ACK
            if (datagram.Length != ackHeader.length + 8) return ack;
            // The 80-byte floor covers the highest offset read below, byte 79 of the gateway
            // address, so none of the fixed indexes can run off the end.
            if (datagram.Length < 80) return ack;
            ack.specVersionMajor = (UInt16)((datagram[8] << 8) + datagram[9]);
            ack.specVersionMinor = (UInt16)((datagram[10] << 8) + datagram[11]);
            // Combines four bytes most-significant first: 00 00 00 01 gives 1.
            ack.deviceMode = (UInt32)((datagram[12] << 24) + (datagram[13] << 16) + (datagram[14] << 8) + (datagram[15]));
            // Bytes 16 and 17 form the reserved field and are skipped, so the six MAC bytes are
            // taken from offsets 18 to 23.
            ack.deviceMACAddressHigh = new byte[] { datagram[18], datagram[19] };
            ack.deviceMACAddressLow = new byte[] { datagram[20], datagram[21], datagram[22], datagram[23] };
            ack.ipConfigOptions = new byte[] { datagram[24], datagram[25], datagram[26], datagram[27] };
            ack.ipConfigCurrent = new byte[] { datagram[28], datagram[29], datagram[30], datagram[31] };
            // Offsets 32 to 43, 48 to 59 and 64 to 75 are reserved blocks that are not read.
            ack.currentIP = new byte[] { datagram[44], datagram[45], datagram[46], datagram[47] };
            ack.currentSubnetMask = new byte[] { datagram[60], datagram[61], datagram[62], datagram[63] };
            ack.defaultGateway = new byte[] { datagram[76], datagram[77], datagram[78], datagram[79] };
            return ack;
        }

        /// <summary>
        /// Swaps the two bytes of every header field in place through ref. Swapping twice restores
        /// the original values.
        /// </summary>
        public static void FixHeader(ref DISCOVERY_ACK_OLD ack)
        {
            // Casting to UInt16 drops the bits shifted above 16. For example, 0x00F8 becomes
            // 0xF800 and 0x1234 becomes 0x3412.
            ack.header.length = (UInt16)(ack.header.length << 8 | (byte)(ack.header.length >> 8));
            ack.header.ackId = (UInt16)(ack.header.ackId << 8 | (byte)(ack.header.ackId >> 8));
            ack.header.acknowledge = (UInt16)(ack.header.acknowledge << 8 | (byte)(ack.header.acknowledge >> 8));
            ack.header.status = (UInt16)(ack.header.status << 8 | (byte)(ack.header.status >> 8));
        }
        #endregion




        #endregion
    }
}
