/*
 * Converts thermal camera streaming headers between raw frame bytes, the shared header interface
 * and persisted byte arrays. GigEFrameBlobToHeader passes each frame to the Rev2 parser. That
 * parser picks a sensor engine by a 32-bit magic number and reads fields at fixed offsets, or else
 * decodes status bits from the lowest bit of the first pixels. Rev2 persists as a two-byte length,
 * the raw engine header, a binary timestamp and length-prefixed protobuf sections.
 * HeaderFromPersistentForm reads that back through the same FromBytes, with DateTime.MinValue as
 * the timestamp selecting that path. The phantom and legacy types marshal a sequential layout
 * followed by 196 protobuf calibration bytes.
 */
using System;
using System.Runtime.InteropServices;
using System.IO;
using System.Collections.Generic;
using System.Drawing;
using System.Text;
using Selmetra.Thermography.IRAccess.ProtocolBuffers;
using Selmetra.Thermography.IRAccess.LegacyIS2;
using static Selmetra.Thermography.GigE.GigEVision_Utils;
using TI_FAMILY = Selmetra.Thermography.IRAccess.ProtocolBuffers.TI_FAMILY;

namespace Selmetra.Thermography.IRAccess.Streaming
{
    /// <summary>
    /// Only a container: it holds no fields, just the header interface, its implementations and
    /// static helpers that convert between frames, headers and persisted bytes.
    /// </summary>
    public class StreamingHeaderHandler
    {
        #region Interface for all Header types

        /// <summary>
        /// Common view over every header type. Several members are read-only here while the
        /// implementing types also expose setters, so writing them needs the concrete type.
        /// </summary>
        public interface StreamingHeader
        {
            /// <summary>
            /// HeaderToPersistentForm calls this and passes on its result. Each implementation
            /// picks its own byte layout, and only the Rev2 layout is what HeaderFromPersistentForm
            /// reads back.
            /// </summary>
            byte[] ToBytes();

            /// <summary>
            /// In the Rev2, legacy and phantom types this is rebuilt from Timestamp1 on every read,
            /// so it changes whenever Timestamp1 does.
            /// </summary>
            THERMAL_IMAGE_DATE_TIME Timestamp { get; }
            String CameraName { get; set; }
            String LensName { get; set; }
            String LensSpec { get; set; }
            String LensSerialNumber { get; set; }
            byte Palette { get; set; }
            TI_FAMILY CameraFamily
            {
                get;
                set;
            }
            /// <summary>
            /// Read-only through the interface. The concrete types add a setter, and neither Rev2
            /// parser assigns it.
            /// </summary>
            ushort HeaderSize { get; }
            ushort IrWidth { get; set; }
            ushort IrHeight { get; set; }
            /// <summary>
            /// DateTime form of the frame time. Timestamp derives its date and millisecond fields
            /// from it.
            /// </summary>
            DateTime Timestamp1 { get; }
            ushort VisWidth { get; set; }
            ushort VisHeight { get; set; }
            /// <summary>
            /// Calibration range index. The Rev2 parsers fill it from a bit field of the engine
            /// status word or, in the fallback, from four header bits.
            /// </summary>
            ushort CurrentRange { get; set; }
            ushort FrameRate { get; set; }
            ushort Fusion_x_Start { get; set; }
            ushort Fusion_y_Start { get; set; }
            ushort Fusion_x_Stop { get; set; }
            ushort Fusion_y_Stop { get; set; }
            ushort Border_x { get; set; }
            ushort Border_y { get; set; }
            /// <summary>
            /// Read-only here. The engine byte can only be written through the concrete types.
            /// </summary>
            byte Engine { get; }
            byte Camera { get; }
            float ObjDistance { get; }
            float Tmin { get; set; }
            float Tmax { get; set; }
            float PathTemp { get; }
            float Emissivity { get; set; }
            float AmbTemp { get; set; }
            float TauP { get; set; }
            /// <summary>
            /// Read-only here as well. Neither Rev2 parser assigns Span or Level.
            /// </summary>
            float Span { get; }
            float Level { get; }
            ushort ModelNumber { get; set; }
            /// <summary>
            /// Protobuf message for the calibration range. The Rev2 type stores it length-prefixed
            /// after the timestamp, and the phantom and legacy types store it as a plain 196-byte
            /// block.
            /// </summary>
            CALIBRATION_RANGE_INFO_VGPB CalibrationRangeInfo { get; set; }
            /// <summary>
            /// Protobuf message holding the NUC, offset and shutter flags decoded from the engine
            /// status word or the pixel bits.
            /// </summary>
            STREAMING_FRAMEDATA_EXTRAINFORMATION ExtraInformation { get; set; }
        }

        /// <summary>
        /// Backed by a byte, so each value fits the one-byte engine field of the header types.
        /// </summary>
        public enum EngineType : byte { mir320 = 0, cinder320 = 1, cinder640 = 2, phantom = 3 }

        #endregion

        #region Static Methodes to make Headers persistant and (re)produce formats

        /// <summary>
        /// Returns true whenever ToBytes does not throw and passes its result on unchanged. Any
        /// exception gives false with bytes set to null.
        /// </summary>
        public static bool HeaderToPersistentForm(StreamingHeader hdr, out byte[] bytes)
        {
            try
            {
                bytes = hdr.ToBytes();
                return true;
            }
            catch
            {
                bytes = null;
                return false;
            }
        }

        /// <summary>
        /// Accepts a persisted header only when Rev2 parsing consumes exactly all of headerBytes.
        /// Trailing bytes or partial sections give false, with hdr set to null.
        /// </summary>
        public static bool HeaderFromPersistentForm(byte[] fullFrameBytes, byte[] headerBytes, out StreamingHeader hdr)
        {
            try
            {
                MemoryStream ms = new MemoryStream(headerBytes);
                BinaryReader reader = new BinaryReader(ms);

                {
                    // DateTime.MinValue as the timestamp tells FromBytes the input is the
                    // persisted form. It then skips the two-byte length and reads the trailing
                    // timestamp and protobuf sections.
                    int bytesConsumed = 0;
                    StreamingHeader norm = StreamingHeader_NonPhantom_Rev2.FromBytes(fullFrameBytes, headerBytes, DateTime.MinValue,
                                                                                     out bytesConsumed);
                    if (null != norm)
                    {
                        // hdr is set before the length check. When the lengths differ, execution
                        // falls through and hdr is reset to null below.
                        hdr = norm;
                        // Example: a persisted header of 2 + 640 + 8 + 20 = 670 bytes is accepted
                        // only if parsing ends at position 670. Stopping at 650 after a failed
                        // protobuf section gives false.
                        if (bytesConsumed == headerBytes.Length)
                            return true;
                    }
                }

            }
            catch
            {
            }
            // Reached on a length mismatch and on any exception from parsing, which the empty
            // catch swallows.
            hdr = null;
            return false;
        }

        /// <summary>
        /// The output is the marshalled struct followed by protobuf calibration range bytes. The
        /// first two bytes hold the total length, LSB first, truncated to 16 bits. The last four
        /// bytes of the struct block are zeroed.
        /// </summary>
        public static bool HeaderToPersistentForm(StreamingHeader_phantom hdr, out byte[] bytes)
        {
            try
            {
                byte[] imgHeaderBytes;
                // RawSerialize supplies the fixed-size struct block. The length and the zeroed
                // tail are written into this same array before it is copied out.
                imgHeaderBytes = DataSegment.RawSerialize(hdr);

                // bytesToHandle starts as the struct size and grows by the calibration bytes,
                // giving the total length written into the first two bytes.
                int bytesToHandle = imgHeaderBytes.Length;


                byte[] calRangeBytes = null;
                // Without calibration info the output is the struct block alone, and its length
                // field counts only that block.
                if (hdr.calibrationRangeInfo != null)
                {
                    MemoryStream mss = new MemoryStream();
                    // Written without a length prefix, unlike the Rev2 ToBytes. A reader must know
                    // where it ends, which the phantom FromBytes handles by taking a fixed 196
                    // bytes.
                    ProtoBuf.Serializer.NonGeneric.Serialize(mss, hdr.calibrationRangeInfo);
                    calRangeBytes = mss.ToArray();
                    bytesToHandle += calRangeBytes.Length;
                }

                // Example: a total of 600 bytes is 0x0258, stored as 0x58, 0x02. A total of 70000
                // is 0x11170, stored as 0x70, 0x11, so its top bit is lost.
                imgHeaderBytes[0] = (byte)bytesToHandle;
                imgHeaderBytes[1] = (byte)((bytesToHandle >> 8) & 0xFF);

                imgHeaderBytes[imgHeaderBytes.Length - 4] = imgHeaderBytes[imgHeaderBytes.Length - 3] =
                                                             imgHeaderBytes[imgHeaderBytes.Length - 2] = imgHeaderBytes[imgHeaderBytes.Length - 1] = (byte)0;

                // The output is exactly the total size: the struct block first, then the
                // calibration bytes at the offset equal to the struct length.
                bytes = new byte[bytesToHandle];
                Buffer.BlockCopy(imgHeaderBytes, 0, bytes, 0, imgHeaderBytes.Length);
                if (calRangeBytes != null)
                    Buffer.BlockCopy(calRangeBytes, 0, bytes, imgHeaderBytes.Length, calRangeBytes.Length);
                // Any exception, including one from RawSerialize or the protobuf serializer,
                // returns false with bytes null.
                return true;
            }
            catch
            {
                bytes = null;
                return false;
            }
        }

        /// <summary>
        /// Sequential layout with Pack = 1 marshals the fields in declaration order with no padding
        /// between them, which FromBytes relies on to map bytes to fields.
        /// </summary>
        [Serializable]	// strictly not needed, but may help if using clone function for whole struct
        [StructLayout(LayoutKind.Sequential, Pack = 1)]
        public class StreamingHeader_NonPhantom_Rev1_LegacyData : StreamingHeader			// shall have size of 540 bytes/OBE
        {
            /// <summary>
            /// Field order is the byte layout that FromBytes marshals from the start of srcData.
            /// Adding, removing or reordering a field shifts every later value and the offset where
            /// the calibration bytes are read.
            /// </summary>
            private ushort headerSize;
            private ushort irWidth;
            private ushort irHeight;
            private DateTime timestamp1;
            private ushort visWidth;
            private ushort visHeight;
            private ushort currentRange;
            private ushort frameRate;
            private ushort fusion_x_Start;
            private ushort fusion_y_Start;
            private ushort fusion_x_Stop;
            private ushort fusion_y_Stop;
            private ushort border_x;
            private ushort border_y;
            private byte engine;
            private byte camera;
            private byte palette;
            private float objDistance;
            private float tmin;
            private float tmax;
            private float pathTemp;
            private float emissivity;
            private float ambTemp;
            private float tauP;
            private float span;
            private float level;
            private ushort modelNumber;
            private string camera_name;
            private string lens_name;
            private string lens_spec;
            private string lens_sn;

            /// <summary>
            /// Filled by FromBytes from the protobuf bytes that follow the marshalled block,
            /// replacing whatever marshalling put there.
            /// </summary>
            private CALIBRATION_RANGE_INFO_VGPB calibrationRangeInfo;

            #region Implement IRImageHeader_wTS_new

            /// <summary>
            /// Fixed length of the protobuf calibration block that FromBytes reads right after the
            /// marshalled fields.
            /// </summary>
            public const int CAL_RANGE_SIZE = 196;

            /// <summary>
            /// ParseHeader_prov attaches a new instance through this property before decoding, and
            /// fills it afterwards through its own reference.
            /// </summary>
            private STREAMING_FRAMEDATA_EXTRAINFORMATION extraInformation;
            public STREAMING_FRAMEDATA_EXTRAINFORMATION ExtraInformation
            {
                get { return extraInformation; }
                set { extraInformation = value; }
            }



            /// <summary>
            /// Returns an empty string, since nothing is appended to the builder.
            /// </summary>
            public override string ToString()
            {
                return (new StringBuilder()).ToString();
            }


            public byte[] ToBytes()
            {
                return null;
            }

            /// <summary>
            /// Marshals a fixed-size block from the start of srcData, then reads exactly
            /// CAL_RANGE_SIZE (196) protobuf bytes right after it. srcData must hold at least size
            /// + 196 bytes or the copy throws.
            /// </summary>
            public static StreamingHeader FromBytes(byte[] srcData, out int bytesConsumed)
            {
                bytesConsumed = 0;
                // Size of the marshalled layout of this class. It is also the offset where the
                // calibration block starts in srcData.
                int size = System.Runtime.InteropServices.Marshal.SizeOf(typeof(StreamingHeader_NonPhantom_Rev1_LegacyData));

                IntPtr buffer = System.Runtime.InteropServices.Marshal.AllocHGlobal(size);
                // Throws if srcData is shorter than size. GigEFrameBlobToHeader catches that and
                // reports false.
                System.Runtime.InteropServices.Marshal.Copy(srcData, 0, buffer, size);

                // PtrToStructure runs with disposal off, so the buffer is freed once on the next
                // line.
                StreamingHeader_NonPhantom_Rev1_LegacyData struc = (StreamingHeader_NonPhantom_Rev1_LegacyData)ConvertBufferToObject(ref buffer, typeof(StreamingHeader_NonPhantom_Rev1_LegacyData), false);
                System.Runtime.InteropServices.Marshal.FreeHGlobal(buffer);
                // bytesConsumed becomes size here, and size + 196 after the calibration block,
                // which is the full span read from srcData.
                bytesConsumed += size;

                byte[] calRangeBytes = new byte[CAL_RANGE_SIZE];
                // Copying into a separate 196-byte array keeps the protobuf reader from seeing
                // anything past the block.
                Buffer.BlockCopy(srcData, size, calRangeBytes, 0, CAL_RANGE_SIZE);
                MemoryStream mss = new MemoryStream(calRangeBytes);
                // NonGeneric.Deserialize takes the target type at run time, so the result is cast
                // back to CALIBRATION_RANGE_INFO_VGPB.
                var calInfo = (CALIBRATION_RANGE_INFO_VGPB)ProtoBuf.Serializer.NonGeneric.Deserialize(typeof(CALIBRATION_RANGE_INFO_VGPB), mss);
                // If ConvertBufferToObject returned null, struc is null and this assignment
                // throws, so a marshalling failure surfaces as an exception rather than as a null
                // result.
                struc.calibrationRangeInfo = calInfo;
                bytesConsumed += calRangeBytes.Length;

                return struc;
            }

            /// <summary>
            /// Example: a Timestamp1 of 13:45:30.250 gives millisecondsSinceStartOfTheDay =
            /// 49,530,250. The largest value, just before midnight, is 86,399,999 and fits the int
            /// cast, which drops fractions of a millisecond.
            /// </summary>
            public THERMAL_IMAGE_DATE_TIME Timestamp
            {
                get
                {
                    return new THERMAL_IMAGE_DATE_TIME()
                                            {
                                                year4Digits = Timestamp1.Year,
                                                month = Timestamp1.Month,
                                                day = Timestamp1.Day,
                                                millisecondsSinceStartOfTheDay = (int)Timestamp1.TimeOfDay.TotalMilliseconds
                                            };
                }
            }
            /// <summary>
            /// Returns the stored string as it is, with no NUL stripping, unlike the Rev2 getter.
            /// </summary>
            public string CameraName
            {
                get
                {
                    return camera_name;
                }
                set
                {
                    camera_name = value;
                }
            }

            public string LensName
            {
                get
                {
                    return lens_name;
                }
                set
                {
                    lens_name = value;
                }
            }

            public string LensSpec
            {
                get
                {
                    return lens_spec;
                }
                set
                {
                    lens_spec = value;
                }
            }

            public string LensSerialNumber
            {
                get
                {
                    return lens_sn;
                }
                set
                {
                    lens_sn = value;
                }
            }
            /// <summary>
            /// ParseHeader_prov leaves the palette at 0 on the header it builds.
            /// </summary>
            public byte Palette { get { return palette; } set { palette = value; } }

            /// <summary>
            /// The family is fixed, and assignments are ignored.
            /// </summary>
            public TI_FAMILY CameraFamily
            {
                get
                {
                    return TI_FAMILY.TI_FAMILY_STREAMING;
                }
                set
                {
                }
            }
            /// <summary>
            /// Settable on this class although the interface exposes only a getter.
            /// </summary>
            public ushort HeaderSize
            {
                get
                {
                    return headerSize;
                }
                set
                {
                    headerSize = value;
                }
            }

            public ushort IrWidth
            {
                get
                {
                    return irWidth;
                }
                set
                {
                    irWidth = value;
                }
            }
            public ushort IrHeight
            {
                get
                {
                    return irHeight;
                }
                set
                {
                    irHeight = value;
                }
            }

            #endregion

            #region OBE compatibility

            /// <summary>
            /// The setter exists only on the class. ParseHeader_prov leaves Timestamp1 at the
            /// default DateTime on the header it builds.
            /// </summary>
            public DateTime Timestamp1
            {
                get
                {
                    return timestamp1;
                }
                set
                {
                    timestamp1 = value;
                }
            }

            public ushort VisWidth
            {
                get
                {
                    return visWidth;
                }
                set
                {
                    visWidth = value;
                }
            }
            public ushort VisHeight
            {
                get
                {
                    return visHeight;
                }
                set
                {
                    visHeight = value;
                }
            }
            public ushort CurrentRange
            {
                get
                {
                    return currentRange;
                }
                set
                {
                    currentRange = value;
                }
            }

            public ushort FrameRate
            {
                get
                {
                    return frameRate;
                }
                set
                {
                    frameRate = value;
                }
            }
            public ushort Fusion_x_Start
            {
                get
                {
                    return fusion_x_Start;
                }
                set
                {
                    fusion_x_Start = value;
                }
            }
            public ushort Fusion_y_Start
            {
                get
                {
                    return fusion_y_Start;
                }
                set
                {
                    fusion_y_Start = value;
                }
            }
            public ushort Fusion_x_Stop
            {
                get
                {
                    return fusion_x_Stop;
                }
                set
                {
                    fusion_x_Stop = value;
                }
            }
            public ushort Fusion_y_Stop
            {
                get
                {
                    return fusion_y_Stop;
                }
                set
                {
                    fusion_y_Stop = value;
                }
            }
            public ushort Border_x
            {
                get
                {
                    return border_x;
                }
                set
                {
                    border_x = value;
                }
            }
            public ushort Border_y
            {
                get
                {
                    return border_y;
                }
                set
                {
                    border_y = value;
                }
            }
            /// <summary>
            /// ParseHeader_prov leaves Engine and Camera at 0 on the header it builds.
            /// </summary>
            public byte Engine
            {
                get
                {
                    return engine;
                }
                set
                {
                    engine = value;
                }
            }
            public byte Camera
            {
                get
                {
                    return camera;
                }
                set
                {
                    camera = value;
                }
            }
            /// <summary>
            /// Neither ParseHeader_prov nor ParseEngineHeader in this class sets ObjDistance,
            /// PathTemp, Span or Level, so they keep their default of 0 there.
            /// </summary>
            public float ObjDistance
            {
                get
                {
                    return objDistance;
                }
                set
                {
                    objDistance = value;
                }
            }
            public float Tmin
            {
                get
                {
                    return tmin;
                }
                set
                {
                    tmin = value;
                }
            }
            public float Tmax
            {
                get
                {
                    return tmax;
                }
                set
                {
                    tmax = value;
                }
            }
            public float PathTemp
            {
                get
                {
                    return pathTemp;
                }
                set
                {
                    pathTemp = value;
                }
            }
            public float Emissivity
            {
                get
                {
                    return emissivity;
                }
                set
                {
                    emissivity = value;
                }
            }
            public float AmbTemp
            {
                get
                {
                    return ambTemp;
                }
                set
                {
                    ambTemp = value;
                }
            }
            public float TauP
            {
                get
                {
                    return tauP;
                }
                set
                {
                    tauP = value;
                }
            }
            public float Span
            {
                get
                {
                    return span;
                }
                set
                {
                    span = value;
                }
            }
            public float Level
            {
                get
                {
                    return level;
                }
                set
                {
                    level = value;
                }
            }
            /// <summary>
            /// ParseHeader_prov copies this value from the instance it runs on into the header it
            /// builds.
            /// </summary>
            public ushort ModelNumber
            {
                get { return modelNumber; }
                set { modelNumber = value; }
            }
            /// <summary>
            /// FromBytes sets it from the protobuf block. ParseHeader_prov leaves it null on the
            /// new header.
            /// </summary>
            public CALIBRATION_RANGE_INFO_VGPB CalibrationRangeInfo
            {
                get
                {
                    return calibrationRangeInfo;
                }
                set
                {
                    calibrationRangeInfo = value;
                }
            }
            #endregion


            /// <summary>
            /// Same pixel-LSB decoding as the Rev2 fallback. This variant works on a fresh legacy
            /// header and takes the model number and camera name from this instance.
            /// </summary>
            public bool ParseHeader_prov(out StreamingHeader header, byte[] frame, DateTime timestamp)
            {
                // The out parameter gets its new object first, so even a false return leaves a
                // partly filled header rather than null.
                header = new StreamingHeader_NonPhantom_Rev1_LegacyData()
                {
                };
                var _extraInformation = new STREAMING_FRAMEDATA_EXTRAINFORMATION() { };
                // The same extra-information object is kept in _extraInformation and filled at the
                // end, so the flags show up on the header through this shared reference.
                header.ExtraInformation = _extraInformation;
                try
                {
                    using (MemoryStream ms = new MemoryStream(frame))
                    using (BinaryReader reader = new BinaryReader(ms))
                    {
                        // b collects the length byte from the lowest bit of each of the first 8
                        // pixels, read as little-endian 16-bit values.
                        byte b = 0;
                        for (int ii = 0; ii < 8; ii++)
                        {
                            // Each of the first 8 pixels contributes one bit, most significant
                            // first, and the byte wraps at 255.
                            b += (byte)((reader.ReadUInt16() & 0x01) << (7 - ii));
                        }
                        // Example: length bits 0,0,0,0,1,1,0,1 give b = 13 and so 14 command bits.
                        // A b of 255 gives 256.
                        ushort headerPayloadLen = (ushort)(b + 1);
                        // One entry per command pixel, each 0 or 1 after masking. Fewer than 14
                        // entries make the indexing below throw.
                        List<ushort> headerCmds = new List<ushort>();
                        for (int ii = 0; ii < headerPayloadLen; ii++)
                        {
                            headerCmds.Add((ushort)(reader.ReadUInt16() & 0x01));
                        }
                        int headerCnt = 0;
                        // C# evaluates operands left to right, so each headerCnt++ takes the next
                        // bit and the earlier bit always lands in the higher position.
                        ushort emisMode = (ushort)((headerCmds[headerCnt++] << 1) + headerCmds[headerCnt++]);
                        ushort currentRange = (ushort)((headerCmds[headerCnt++] << 3) + (headerCmds[headerCnt++] << 2) + (headerCmds[headerCnt++] << 1) + headerCmds[headerCnt++]);
                        bool fineOffsetModeAuto = headerCmds[headerCnt++] == 0x01;	// (EN_AUTOMATIC_FINE_OFFSET_CORRECTION)
                        bool extOffsetModeAuto = headerCmds[headerCnt++] == 0x01;
                        bool extOffsetPending = headerCmds[headerCnt++] == 0x01;
                        ushort ffcColorMode = (ushort)((headerCmds[headerCnt++] << 1) + headerCmds[headerCnt++]);
                        ushort ffcConfig = (ushort)((headerCmds[headerCnt++] << 2) + (headerCmds[headerCnt++] << 1) + headerCmds[headerCnt++]);
                        ushort NucInProgress = (ushort)headerCmds[headerCnt++];
                        header.CurrentRange = currentRange;
                        // Other ffcConfig values, 2 to 7, leave Fusion_x_Start at its default of
                        // 0.
                        if (1 == ffcConfig)
                        {
                            header.Fusion_x_Start = 0x8001;
                        }
                        if (0 == ffcConfig)
                        {
                            header.Fusion_x_Start = 0x8000;
                        }
                        // Frame sizes of 153600 or 768000 bytes mean 320x240. Any other size is
                        // taken as 640x480.
                        if (frame.Length == 320 * 240 * 2 || frame.Length == 3200 * 240)
                        {
                            header.IrWidth = 320;
                            header.IrHeight = 240;
                        }
                        else
                        {
                            header.IrWidth = 640;
                            header.IrHeight = 480;
                        }

                        header.CurrentRange = currentRange;


                        // Emission mode 1 overrides the size chosen from the frame length. Modes
                        // 0, 2 and 3 keep it.
                        if (emisMode == 1)
                        {
                            header.IrWidth = 320;
                            header.IrHeight = 240;
                        }

                        // The visual size is fixed at 640x480 here, independent of the IR size.
                        header.VisHeight = 480;
                        header.VisWidth = 640;
                        // -274.15 lies below absolute zero, so it marks these values as not
                        // supplied.
                        header.Emissivity = -274.15f;
                        header.AmbTemp = -274.15f;
                        header.TauP = 1.0f;
                        // The setter on this type ignores its value, so the header keeps reporting
                        // the streaming family from its getter.
                        header.CameraFamily = TI_FAMILY.TI_FAMILY_STREAMING;

                        // ModelNumber and CameraName come from the instance this method is called
                        // on, not from the frame.
                        header.ModelNumber = ModelNumber;
                        header.CameraName = this.CameraName;
                        // Fixed text for all three lens fields, as none of the decoded bits carry
                        // lens data.
                        header.LensName = "selmetra ti";
                        header.LensSpec = "selmetra ti";
                        header.LensSerialNumber = "selmetra ti";


                        // The four flags are set only after all bits have been decoded, so a frame
                        // that fails early leaves an empty extra-information object.
                        _extraInformation.NUCInProgress = ffcColorMode != 0 ?
                                    STREAMING_FRAMEDATA_BOOLEANSTATEFLAG.BOOLEANSTATEFLAG_TRUE :
                                    STREAMING_FRAMEDATA_BOOLEANSTATEFLAG.BOOLEANSTATEFLAG_FALSE;
                        _extraInformation.CalRangeSwitchingModeAuto = fineOffsetModeAuto ?
            STREAMING_FRAMEDATA_BOOLEANSTATEFLAG.BOOLEANSTATEFLAG_TRUE :
            STREAMING_FRAMEDATA_BOOLEANSTATEFLAG.BOOLEANSTATEFLAG_FALSE;
                        _extraInformation.FineOffsetModeAuto = extOffsetModeAuto ?
            STREAMING_FRAMEDATA_BOOLEANSTATEFLAG.BOOLEANSTATEFLAG_TRUE :
            STREAMING_FRAMEDATA_BOOLEANSTATEFLAG.BOOLEANSTATEFLAG_FALSE;
                        _extraInformation.FineOffsetPending = extOffsetPending ?
            STREAMING_FRAMEDATA_BOOLEANSTATEFLAG.BOOLEANSTATEFLAG_TRUE :
            STREAMING_FRAMEDATA_BOOLEANSTATEFLAG.BOOLEANSTATEFLAG_FALSE;

                        return true;
                    }
                }
                catch (Exception ex)
                {
                    // Any read past the end of the frame, or too few command bits, lands here.
                    // header keeps the fields set before the failure.
                    return false;
                }
            }

            /// <summary>
            /// Offsets here are absolute from the stream start, unlike the Rev2 parser, which adds
            /// startPos.
            /// </summary>
            private bool ParseEngineHeader(int magicNumber, ref StreamingHeader header, BinaryReader reader)
            {
                try
                {
                    // Each case seeks to absolute offsets, so the reader position on entry does
                    // not matter, but the engine header has to start at stream offset 0.
                    switch (magicNumber)
                    {
                        // MIR_320
                        case 0x43534201:
                            // The two skipped floats take offsets 424..431, so the six ushorts
                            // fill 432..443 and end where the config word at 444 begins.
                            reader.BaseStream.Seek(424, SeekOrigin.Begin);
                            reader.ReadSingle();
                            reader.ReadSingle();
                            header.Fusion_x_Start = (ushort)reader.ReadUInt16();		// start x-coordinate where fusion results are rendered on visual image
                            header.Fusion_y_Start = (ushort)reader.ReadUInt16();		// start y-coordinate
                            header.Fusion_x_Stop = (ushort)reader.ReadUInt16();		// stop x-coordinate
                            header.Fusion_y_Stop = (ushort)reader.ReadUInt16();		// stop y-coordinate
                            header.Border_x = (ushort)reader.ReadUInt16();		// unused, don't really now ??
                            header.Border_y = (ushort)reader.ReadUInt16();		// unused, don't really now ??

                            reader.BaseStream.Seek(444, SeekOrigin.Begin);
                            uint configWord0 = reader.ReadUInt32();
                            reader.BaseStream.Seek(492, SeekOrigin.Begin);
                            // Height comes first at 492 and width at 496. Each is a 32-bit value
                            // cut to 16 bits by the cast.
                            header.IrHeight = (ushort)reader.ReadUInt32();

                            header.IrWidth = (ushort)reader.ReadUInt32();
                            // The frame rate is a fixed 9 for this engine rather than read from
                            // the header.
                            header.FrameRate = 9;
                            // Bits 7..4 give the range with no adjustment. Example: a low byte of
                            // 0x35 gives 3.
                            header.CurrentRange = (ushort)((configWord0 & 0xF0) >> 4);
                            break;
                        // CINDER_320
                        case 0x43494E01:
                            reader.BaseStream.Seek(424, SeekOrigin.Begin);
                            reader.ReadSingle();
                            reader.ReadSingle();
                            header.Fusion_x_Start = (ushort)reader.ReadUInt16();		// start x-coordinate where fusion results are rendered on visual image
                            header.Fusion_y_Start = (ushort)reader.ReadUInt16();		// start y-coordinate
                            header.Fusion_x_Stop = (ushort)reader.ReadUInt16();		// stop x-coordinate
                            header.Fusion_y_Stop = (ushort)reader.ReadUInt16();		// stop y-coordinate
                            header.Border_x = (ushort)reader.ReadUInt16();		// unused, don't really now ??
                            header.Border_y = (ushort)reader.ReadUInt16();		// unused, don't really now ??

                            reader.BaseStream.Seek(444, SeekOrigin.Begin);
                            uint configWord1 = reader.ReadUInt32();
                            reader.BaseStream.Seek(492, SeekOrigin.Begin);
                            header.IrHeight = (ushort)reader.ReadUInt32();
                            header.IrWidth = (ushort)reader.ReadUInt32();
                            // The width and height read above are replaced with a fixed 320x240.
                            header.IrWidth = 320;
                            header.IrHeight = 240;
                            header.FrameRate = 9;
                            // Same range bits as MIR_320, again used as stored.
                            header.CurrentRange = (ushort)((configWord1 & 0xF0) >> 4);
                            break;
                        // PHANTOM
                        case 0x4D495201:
                            // Three ints skip 416..427, the fusion ushorts fill 428..439, and two
                            // more ints skip 440..447. That puts the config words at 448 and 452.
                            reader.BaseStream.Seek(416, SeekOrigin.Begin);
                            reader.ReadInt32();			// unused, don't really now ??
                            reader.ReadInt32();			// unused, don't really now ??
                            reader.ReadInt32();			// unused, don't really now ??
                            header.Fusion_x_Start = (ushort)reader.ReadUInt16();		// start x-coordinate where fusion results are rendered on visual image
                            header.Fusion_y_Start = (ushort)reader.ReadUInt16();		// start y-coordinate
                            header.Fusion_x_Stop = (ushort)reader.ReadUInt16();		// stop x-coordinate
                            header.Fusion_y_Stop = (ushort)reader.ReadUInt16();		// stop y-coordinate
                            header.Border_x = (ushort)reader.ReadUInt16();		// unused, don't really now ??
                            header.Border_y = (ushort)reader.ReadUInt16();		// unused, don't really now ??

                            reader.ReadInt32();			// unused, don't really now ??
                            reader.ReadInt32();			// unused, don't really now ??
                            uint configWord = (uint)reader.ReadUInt32();
                            uint configWord2 = (uint)reader.ReadUInt32();

                            // Same packing as Rev2: rate in bits 31..24, width in 23..12, height
                            // in 11..0.
                            header.IrWidth = (ushort)((configWord & 0x00FFF000) >> 12);
                            header.IrHeight = (ushort)((configWord & 0x00000FFF) >> 0);
                            // Example: 0x0F1400F0 gives rate 0x0F = 15, width 0x140 = 320 and
                            // height 0x0F0 = 240.
                            header.FrameRate = (ushort)((configWord & 0xFF000000) >> 24);
                            // The range is stored one-based. A nibble of 0 wraps to 0xFFFF.
                            header.CurrentRange = (ushort)(((configWord2 & 0x000000F0) >> 4) - 1);
                            break;

                        // unknown sensor -> header not available
                        default:
                            // Unknown magic numbers return false before any field of header is
                            // touched.
                            return false;
                    }
                    return true;
                }
                catch { }
                // A failed seek or read ends here with false. Fields assigned before the failing
                // read stay on header.
                return false;
            }
        }

        /// <summary>
        /// Header type made only of auto-properties, with no parser of its own. Every interface
        /// member, including the read-only ones, can be set on it.
        /// </summary>
        public class StreamingHeader_McLaren : StreamingHeader
        {
            public THERMAL_IMAGE_DATE_TIME Timestamp { get; set; }
            public string CameraName { get; set; }
            public string LensName { get; set; }
            public string LensSpec { get; set; }
            public string LensSerialNumber { get; set; }
            public byte Palette { get; set; }
            public TI_FAMILY CameraFamily { get; set; }
            public ushort HeaderSize { get; set; }
            public ushort IrWidth { get; set; }
            public ushort IrHeight { get; set; }
            public DateTime Timestamp1 { get; set; }
            public ushort VisWidth { get; set; }
            public ushort VisHeight { get; set; }
            public ushort CurrentRange { get; set; }
            /// <summary>
            /// Defaults to 15 frames per second unless it is set.
            /// </summary>
            public ushort FrameRate { get; set; } = 15;
            public ushort Fusion_x_Start { get; set; }
            public ushort Fusion_y_Start { get; set; }
            public ushort Fusion_x_Stop { get; set; }
            public ushort Fusion_y_Stop { get; set; }
            public ushort Border_x { get; set; }
            public ushort Border_y { get; set; }
            public byte Engine { get; set; }
            public byte Camera { get; set; }
            public float ObjDistance { get; set; }
            public float Tmin { get; set; }
            public float Tmax { get; set; }
            public float PathTemp { get; set; }
            public float Emissivity { get; set; }
            public float AmbTemp { get; set; }
            public float TauP { get; set; }
            public float Span { get; set; }
            public float Level { get; set; }
            public ushort ModelNumber { get; set; }
            public CALIBRATION_RANGE_INFO_VGPB CalibrationRangeInfo { get; set; }
            public STREAMING_FRAMEDATA_EXTRAINFORMATION ExtraInformation { get; set; }

            /// <summary>
            /// Extra member outside the interface, so it is reachable only through this concrete
            /// type.
            /// </summary>
            public CalibrationRangeInfo_Interface RangeInfo { get; set; }

            /// <summary>
            /// The auto-property layout is marshalled into bytes. The reference-type members are
            /// part of what gets marshalled.
            /// </summary>
            public byte[] ToBytes()
            {
                int size = System.Runtime.InteropServices.Marshal.SizeOf(typeof(StreamingHeader_McLaren));
                byte[] buffer = new byte[size];
                IntPtr ptr = System.Runtime.InteropServices.Marshal.AllocHGlobal(size);
                System.Runtime.InteropServices.Marshal.StructureToPtr(this, ptr, true);
                // The marshalled bytes are copied into the managed array before the unmanaged
                // block is freed, so the result does not refer to that block.
                System.Runtime.InteropServices.Marshal.Copy(ptr, buffer, 0, size);
                System.Runtime.InteropServices.Marshal.FreeHGlobal(ptr);
                return buffer;
            }
        }
		
		
		

        /// <summary>
        /// Main header type. FromBytes builds it from a live frame or from its own persisted form.
        /// It keeps the raw engine header bytes so ToBytes can write them back unchanged.
        /// </summary>
        public class StreamingHeader_NonPhantom_Rev2 : StreamingHeader
        {
            /// <summary>
            /// This class has no StructLayout attribute and is filled field by field by
            /// ParseEngineHeader or ParseHeader_prov, so the declaration order carries no byte
            /// layout.
            /// </summary>
            private ushort headerSize;
            /// <summary>
            /// Neither parser sets it, so it stays 0 unless assigned through HeaderRevision.
            /// </summary>
            private ushort headerRevision;
            private ushort irWidth;
            private ushort irHeight;
            private DateTime timestamp1;
            private ushort visWidth;
            private ushort visHeight;
            private ushort currentRange;
            private ushort frameRate;
            private ushort fusion_x_Start;
            private ushort fusion_y_Start;
            private ushort fusion_x_Stop;
            private ushort fusion_y_Stop;
            private ushort border_x;
            private ushort border_y;
            private byte engine;
            private byte camera;
            private byte palette;
            private float objDistance;
            private float tmin;
            private float tmax;
            private float pathTemp;
            private float emissivity;
            private float ambTemp;
            private float tauP;
            private float span;
            private float level;
            /// <summary>
            /// Held as a ushort and cast to and from TI_FAMILY in CameraFamily.
            /// </summary>
            private ushort cameraFamily;
            private ushort modelNumber;
            private String camera_name;
            private String lens_name;
            private String lens_spec;
            private String lens_sn;
            /// <summary>
            /// Read from offset 444 for the phantom layouts and from 416 for MIR_320 and
            /// CINDER_320. The fallback decoder leaves it at 0.
            /// </summary>
            private uint frameCounter;

            /// <summary>
            /// Filled only from the last protobuf section of the persisted form, or through
            /// CalibrationRangeInfo.
            /// </summary>
            private CALIBRATION_RANGE_INFO_VGPB _calibrationRangeInfo;

            #region Implement IRImageHeader_wTS_new

            /// <summary>
            /// Each recognised engine header replaces this with a new instance. The persisted form
            /// restores it from its protobuf section.
            /// </summary>
            private STREAMING_FRAMEDATA_EXTRAINFORMATION _extraInformation;
            public STREAMING_FRAMEDATA_EXTRAINFORMATION ExtraInformation
            {
                get { return _extraInformation; }
                set { _extraInformation = value; }
            }





            /// <summary>
            /// Set by ParseEngineHeader to the first IrWidth * 2 bytes from the header start.
            /// ToBytes writes it back verbatim.
            /// </summary>
            private byte[] _headerOriginalData;

            /// <summary>
            /// Returns an empty string, since nothing is appended to the builder.
            /// </summary>
            public override string ToString()
            {
                return (new StringBuilder()).ToString();
            }

            /// <summary>
            /// Persisted layout: two bytes of length (LSB first), the raw engine header, an 8-byte
            /// DateTime.ToBinary, then optional Base128 length-prefixed extra information and
            /// calibration range. The length counts everything after the two prefix bytes. Above
            /// 65535 its high bits are lost.
            /// </summary>
            public byte[] ToBytes()
            {
                // sizeToStore sums every section after the two length bytes: the raw header, 8
                // timestamp bytes, then each protobuf section that is present.
                int sizeToStore = 0;
                if (_headerOriginalData != null)
                    sizeToStore = _headerOriginalData.Length;

                // ToBinary keeps the DateTimeKind along with the ticks, so FromBytes can restore
                // both with FromBinary.
                long timestamp = timestamp1.ToBinary();
                sizeToStore += sizeof(long);

                byte[] _extraInformationBytes = null;
                if (_extraInformation != null)
                {
                    ProtoBuf.IExtensible obj = _extraInformation;
                    if (obj != null)
                    {
                        MemoryStream mss = new MemoryStream();
                        // The Base128 length prefix lets FromBytes read each message without
                        // knowing its size, and find where the next one starts.
                        ProtoBuf.Serializer.SerializeWithLengthPrefix(mss, _extraInformation, ProtoBuf.PrefixStyle.Base128);
                        _extraInformationBytes = mss.ToArray();
                        sizeToStore += _extraInformationBytes.Length;
                    }
                }

                byte[] _calibrationRangeInfoBytes = null;
                // Whether the calibration range is written depends on _extraInformation being
                // non-null as well as on _calibrationRangeInfo.
                if (_extraInformation != null)
                {
                    ProtoBuf.IExtensible obj = _calibrationRangeInfo;
                    if (obj != null)
                    {
                        MemoryStream mss = new MemoryStream();
                        // Written after the extra information. FromBytes reads the two sections in
                        // this same order.
                        ProtoBuf.Serializer.SerializeWithLengthPrefix(mss, _calibrationRangeInfo, ProtoBuf.PrefixStyle.Base128);
                        _calibrationRangeInfoBytes = mss.ToArray();
                        sizeToStore += _calibrationRangeInfoBytes.Length;
                    }
                }

                // BinaryWriter writes little-endian, so the 64-bit timestamp goes out lowest byte
                // first, matching the ReadInt64 in FromBytes.
                MemoryStream memStream = new MemoryStream();
                BinaryWriter output = new BinaryWriter(memStream);

                // Example: 640 header bytes + 8 timestamp bytes + 20 protobuf bytes = 668 =
                // 0x029C, written as 0x9C, 0x02.
                output.Write((Byte)(sizeToStore & 0xff));
                output.Write((Byte)((sizeToStore >> 8) & 0xff));

                // FromBytes has to recognise these bytes again by their magic number, and it reads
                // IrWidth * 2 of them. The timestamp is found only if that width matches the
                // length kept here.
                if (_headerOriginalData != null)
                    output.Write(_headerOriginalData);

                // Example: with 640 header bytes, the timestamp occupies offsets 642..649 of the
                // output, after the two length bytes.
                output.Write(timestamp);

                if (_extraInformationBytes != null)
                    output.Write(_extraInformationBytes);
                if (_calibrationRangeInfoBytes != null)
                    output.Write(_calibrationRangeInfoBytes);

                return memStream.ToArray();
            }

            /// <summary>
            /// Builds a Rev2 header from either a persisted form (srcHeaderData with frameTimestamp
            /// == DateTime.MinValue) or a live frame (srcHeaderData null, frame timestamp given).
            /// It always returns an object, so callers cannot use null to detect failure. Compare
            /// bytesConsumed with the input length instead.
            /// </summary>
            public static StreamingHeader FromBytes(byte[] fullFrameBytes, byte[] srcHeaderData, DateTime frameTimestamp, out int bytesConsumed)
            {
                // Only decides whether the fallback runs. It is not returned, so the caller cannot
                // see it.
                bool headerParsed = false;
                bytesConsumed = 0;

                // A fresh object on every call. Its tSib starts as NaN and its other fields at
                // their defaults.
                StreamingHeader_NonPhantom_Rev2 struc = new StreamingHeader_NonPhantom_Rev2();

                byte[] hdrData = srcHeaderData;
                // With no separate header bytes, the header is read from the start of the full
                // frame.
                if (null == hdrData)
                    hdrData = fullFrameBytes;
                // The streams are disposed on leaving this block, before the fallback opens
                // fullFrameBytes again.
                using (MemoryStream ms = new MemoryStream(hdrData))
                using (BinaryReader reader = new BinaryReader(ms))
                {
                    // The persisted form starts with a two-byte length written by ToBytes. It is
                    // skipped here and not checked.
                    if (DateTime.MinValue == frameTimestamp)
                    {
                        byte sizeLSB = reader.ReadByte();
                        byte sizeMSB = reader.ReadByte();
                    }

                    // On success the stream stands right after the IrWidth * 2 raw header bytes,
                    // counted from the engine header start.
                    if (struc.ParseEngineHeader(reader, frameTimestamp))
                    {
                        long curPos = reader.BaseStream.Position;
                        // Example: the persisted form with a 640-byte engine header gives 2 + 640
                        // = 642. A live frame gives 640.
                        bytesConsumed = (int)curPos;

                        if (DateTime.MinValue == frameTimestamp)
                        {
                            // srcHeaderData is dereferenced here. On this path it must be
                            // non-null, which holds for the persisted-form call.
                            if (bytesConsumed < srcHeaderData.Length)
                            {
                                try
                                {
                                    // The trailing sections follow in the order ToBytes writes
                                    // them: binary DateTime, length-prefixed extra information,
                                    // then length-prefixed calibration range. Each one that parses
                                    // moves bytesConsumed forward. A failure stops the later
                                    // sections from advancing it.
                                    long timestamp = reader.ReadInt64();
                                    if (DateTime.MinValue == frameTimestamp)
                                    {
                                        struc.timestamp1 = DateTime.FromBinary(timestamp);
                                        // Example: 642 + 8 = 650 after the timestamp.
                                        bytesConsumed = (int)reader.BaseStream.Position;
                                    }

                                    try
                                    {
                                        // An exception here only skips the extra information. The
                                        // calibration section is still attempted from wherever the
                                        // stream stopped.
                                        object extraInformation = ProtoBuf.Serializer.DeserializeWithLengthPrefix<STREAMING_FRAMEDATA_EXTRAINFORMATION>(reader.BaseStream, ProtoBuf.PrefixStyle.Base128);
                                        if (null != extraInformation)
                                        {
                                            struc._extraInformation = (STREAMING_FRAMEDATA_EXTRAINFORMATION)extraInformation;
                                            bytesConsumed = (int)reader.BaseStream.Position;
                                        }
                                    }
                                    catch (Exception ex)
                                    {

                                    }

                                    try
                                    {
                                        // Read after the extra information, in the order ToBytes
                                        // writes them. A null result leaves bytesConsumed
                                        // unchanged.
                                        object calRange = ProtoBuf.Serializer.DeserializeWithLengthPrefix<CALIBRATION_RANGE_INFO_VGPB>(reader.BaseStream, ProtoBuf.PrefixStyle.Base128);
                                        if (null != calRange)
                                        {
                                            struc._calibrationRangeInfo = (CALIBRATION_RANGE_INFO_VGPB)calRange;
                                            bytesConsumed = (int)reader.BaseStream.Position;
                                        }

                                    }
                                    catch (Exception ex)
                                    {

                                    }
                                }
                                catch (Exception ex)
                                {
                                }
                            }
                        }

                        // Set even when trailing sections failed. HeaderFromPersistentForm notices
                        // that through bytesConsumed falling short of the input length.
                        headerParsed = true;
                    }
                }

                // Engine header not recognised: falls back to decoding status bits spread over the
                // pixel data.
                if (!headerParsed)
                {
                    try
                    {
                        // The fallback can also throw. It is treated as a parse failure, and struc
                        // is still returned.
                        if (struc.ParseHeader_prov(fullFrameBytes, srcHeaderData, frameTimestamp, out bytesConsumed))
                        {
                            // bytesConsumed now comes from the fallback: 0 for a live frame, or
                            // the end of the timestamp when header bytes were passed.
                            headerParsed = true;
                        }
                    }
                    catch
                    {
                        headerParsed = false;
                    }
                }

                // Returned even when both parsers failed, carrying whatever fields were set before
                // the failure.
                return struc;
            }

            #region



            public ushort HeaderRevision
            {
                get
                {
                    return headerRevision;
                }
                set
                {
                    headerRevision = value;
                }
            }

            /// <summary>
            /// Same as Timestamp1 but as THERMAL_IMAGE_DATE_TIME type.
            /// </summary>
            public THERMAL_IMAGE_DATE_TIME Timestamp
            {
                get
                {
                    return new THERMAL_IMAGE_DATE_TIME()
                                                     {
                                                         year4Digits = Timestamp1.Year,
                                                         month = Timestamp1.Month,
                                                         day = Timestamp1.Day,
                                                         millisecondsSinceStartOfTheDay = (int) Timestamp1.TimeOfDay.TotalMilliseconds
                                                     };
                }
            }

            /// <summary>
            /// Embedded NUL characters are dropped. A null field reads as an empty string.
            /// </summary>
            public String CameraName
            {
                // Example: "AB\0C\0\0" reads back as "ABC", since every NUL is dropped, not only
                // trailing ones.
                get
                {
                    if (null != camera_name)
                    {
                        StringBuilder builder = new StringBuilder();
                        for (int ii = 0; ii < camera_name.Length; ii++)
                        {
                            if (camera_name[ii] != 0)
                                builder.Append(camera_name[ii]);
                        }
                        return builder.ToString();
                    }
                    return String.Empty;
                }
                set
                {
                    camera_name = value;
                }
            }

            /// <summary>
            /// Same NUL filtering and null handling as CameraName. LensSpec and LensSerialNumber
            /// below follow the same rule.
            /// </summary>
            public String LensName
            {
                get
                {
                    if (null != lens_name)
                    {
                        StringBuilder builder = new StringBuilder();
                        for (int ii = 0; ii < lens_name.Length; ii++)
                        {
                            if (lens_name[ii] != 0)
                                builder.Append(lens_name[ii]);
                        }
                        return builder.ToString();
                    }
                    return String.Empty;
                }
                set
                {
                    lens_name = value;
                }
            }

            public String LensSpec
            {
                get
                {
                    if (null != lens_spec)
                    {
                        StringBuilder builder = new StringBuilder();
                        for (int ii = 0; ii < lens_spec.Length; ii++)
                        {
                            if (lens_spec[ii] != 0)
                                builder.Append(lens_spec[ii]);
                        }
                        return builder.ToString();
                    }
                    return String.Empty;
                }
                set
                {
                    lens_spec = value;
                }
            }

            public String LensSerialNumber
            {
                get
                {
                    if (null != lens_sn)
                    {
                        StringBuilder builder = new StringBuilder();
                        for (int ii = 0; ii < lens_sn.Length; ii++)
                        {
                            if (lens_sn[ii] != 0)
                                builder.Append(lens_sn[ii]);
                        }
                        return builder.ToString();
                    }
                    return String.Empty;
                }
                set
                {
                    lens_sn = value;
                }
            }
            public byte Palette { get { return palette; } set { palette = value; } }

            /// <summary>
            /// Any ushort value is cast through, including values that match no named TI_FAMILY
            /// member.
            /// </summary>
            public TI_FAMILY CameraFamily
            {
                get
                {
                    return (TI_FAMILY)cameraFamily;
                }
                set
                {
                    cameraFamily = (ushort)value;
                }
            }
            public ushort HeaderSize
            {
                get
                {
                    return headerSize;
                }
                set
                {
                    headerSize = value;
                }
            }

            public ushort IrWidth
            {
                get
                {
                    return irWidth;
                }
                set
                {
                    irWidth = value;
                }
            }
            public ushort IrHeight
            {
                get
                {
                    return irHeight;
                }
                set
                {
                    irHeight = value;
                }
            }

            #endregion

            /// <summary>
            /// Set from the caller's timestamp for MIR_320, from the persisted timestamp section,
            /// or from header bytes in the fallback. Otherwise it stays at the DateTime default.
            /// </summary>
            public DateTime Timestamp1
            {
                get
                {
                    return timestamp1;
                }
                set
                {
                    timestamp1 = value;
                }
            }

            /// <summary>
            /// Set by the MIR_320 case, copied from the IR size, and by the fallback, fixed at
            /// 640x480. The phantom and CINDER_320 cases leave it at 0.
            /// </summary>
            public ushort VisWidth
            {
                get
                {
                    return visWidth;
                }
                set
                {
                    visWidth = value;
                }
            }
            public ushort VisHeight
            {
                get
                {
                    return visHeight;
                }
                set
                {
                    visHeight = value;
                }
            }
            public ushort CurrentRange
            {
                get
                {
                    return currentRange;
                }
                set
                {
                    currentRange = value;
                }
            }

            /// <summary>
            /// Decoded from configWord bits 31..24 for the phantom layouts and fixed at 9 for
            /// MIR_320 and CINDER_320. The fallback leaves it at 0.
            /// </summary>
            public ushort FrameRate
            {
                get
                {
                    return frameRate;
                }
                set
                {
                    frameRate = value;
                }
            }
            /// <summary>
            /// The fallback decoder uses this field as a flag holder, storing 0x8000 or 0x8001
            /// instead of a coordinate when FFC config is 0 or 1.
            /// </summary>
            public ushort Fusion_x_Start
            {
                get
                {
                    return fusion_x_Start;
                }
                set
                {
                    fusion_x_Start = value;
                }
            }
            public ushort Fusion_y_Start
            {
                get
                {
                    return fusion_y_Start;
                }
                set
                {
                    fusion_y_Start = value;
                }
            }
            public ushort Fusion_x_Stop
            {
                get
                {
                    return fusion_x_Stop;
                }
                set
                {
                    fusion_x_Stop = value;
                }
            }
            public ushort Fusion_y_Stop
            {
                get
                {
                    return fusion_y_Stop;
                }
                set
                {
                    fusion_y_Stop = value;
                }
            }
            public ushort Border_x
            {
                get
                {
                    return border_x;
                }
                set
                {
                    border_x = value;
                }
            }
            public ushort Border_y
            {
                get
                {
                    return border_y;
                }
                set
                {
                    border_y = value;
                }
            }
            /// <summary>
            /// None of the Rev2 parsers sets Engine or Camera, so both stay 0.
            /// </summary>
            public byte Engine
            {
                get
                {
                    return engine;
                }
                set
                {
                    engine = value;
                }
            }
            public byte Camera
            {
                get
                {
                    return camera;
                }
                set
                {
                    camera = value;
                }
            }
            /// <summary>
            /// Neither Rev2 parser assigns ObjDistance, Tmin, Tmax, PathTemp, Span or Level, so
            /// they stay 0.
            /// </summary>
            public float ObjDistance
            {
                get
                {
                    return objDistance;
                }
                set
                {
                    objDistance = value;
                }
            }
            public float Tmin
            {
                get
                {
                    return tmin;
                }
                set
                {
                    tmin = value;
                }
            }
            public float Tmax
            {
                get
                {
                    return tmax;
                }
                set
                {
                    tmax = value;
                }
            }
            public float PathTemp
            {
                get
                {
                    return pathTemp;
                }
                set
                {
                    pathTemp = value;
                }
            }
            /// <summary>
            /// Engine headers set 1.0, and the fallback also ends with 1.0 after overriding its
            /// -274.15 placeholder.
            /// </summary>
            public float Emissivity
            {
                get
                {
                    return emissivity;
                }
                set
                {
                    emissivity = value;
                }
            }
            public float AmbTemp
            {
                get
                {
                    return ambTemp;
                }
                set
                {
                    ambTemp = value;
                }
            }
            public float TauP
            {
                get
                {
                    return tauP;
                }
                set
                {
                    tauP = value;
                }
            }
            public float Span
            {
                get
                {
                    return span;
                }
                set
                {
                    span = value;
                }
            }
            public float Level
            {
                get
                {
                    return level;
                }
                set
                {
                    level = value;
                }
            }
            public ushort ModelNumber
            {
                get { return modelNumber; }
                set { modelNumber = value; }
            }
            /// <summary>
            /// Not part of the interface, so it can be read only through the concrete type.
            /// </summary>
            public uint FrameCounter
            {
                get { return frameCounter; }
                set { frameCounter = value; }
            }
            public CALIBRATION_RANGE_INFO_VGPB CalibrationRangeInfo
            {
                get
                {
                    return _calibrationRangeInfo;
                }
                set
                {
                    _calibrationRangeInfo = value;
                }
            }

            #endregion

            /// <summary>
            /// Raw engine header bytes kept by ParseEngineHeader. They are null when the fallback
            /// decoder was used.
            /// </summary>
            public byte[] OriginalEngineHeader
            {
                // Returns the stored array itself, the same one ToBytes writes.
                get { return _headerOriginalData; }
            }

            /// <summary>
            /// Stays NaN unless the MIR_320 or CINDER_320 engine header was parsed.
            /// </summary>
            public float TSib
            {
                get { return this.tSib; }
                private set { this.tSib = value; }
            }

            /// <summary>
            /// NaN marks that no value was read. Only the MIR_320 and CINDER_320 cases assign one.
            /// </summary>
            private float tSib = float.NaN;



            /// <summary>
            /// Identifies the sensor engine by a 32-bit magic number at the current stream
            /// position. All field offsets are relative to startPos, so the engine header may begin
            /// after a two-byte size prefix. Returns false for an unknown magic number and leaves
            /// the stream at startPos.
            /// </summary>
            private bool ParseEngineHeader(BinaryReader reader, DateTime frameTimestamp)
            {
                // In the persisted form startPos is 2, after the length bytes. For a live frame it
                // is 0.
                var startPos = reader.BaseStream.Position;
                // ReadInt32 is little-endian, so the bytes 01 52 49 4D in the stream give
                // 0x4D495201.
                int magicNumber = reader.ReadInt32();
                try
                {
                    switch (magicNumber)
                    {
                        // PHANTOM
                        case 0x4D495201:
                        // Both magic numbers take the same layout. FrameCounter sits at offset 444
                        // here but at 416 for the other engines.
                        case 0x52010280:
                            // In this layout offset 444 falls inside the two ints skipped at
                            // 440..447, so the frame counter overlaps a skipped field.
                            reader.BaseStream.Seek(startPos + 444, SeekOrigin.Begin);
                            FrameCounter = (uint)reader.ReadUInt32();
                            reader.BaseStream.Seek(startPos + 416, SeekOrigin.Begin);
                            reader.ReadInt32();			// unused, don't really now ??
                            reader.ReadInt32();			// unused, don't really now ??
                            reader.ReadInt32();			// unused, don't really now ??
                            this.Fusion_x_Start = (ushort)reader.ReadUInt16();		// start x-coordinate where fusion results are rendered on visual image
                            this.Fusion_y_Start = (ushort)reader.ReadUInt16();		// start y-coordinate
                            this.Fusion_x_Stop = (ushort)reader.ReadUInt16();		// stop x-coordinate
                            this.Fusion_y_Stop = (ushort)reader.ReadUInt16();		// stop y-coordinate
                            this.Border_x = (ushort)reader.ReadUInt16();		// unused, don't really now ??
                            this.Border_y = (ushort)reader.ReadUInt16();		// unused, don't really now ??

                            reader.ReadInt32();			// unused, don't really now ??
                            reader.ReadInt32();			// unused, don't really now ??
                            // configWord sits at 448 and configWord2 at 452, right after the
                            // skipped ints.
                            uint configWord = (uint)reader.ReadUInt32();
                            uint configWord2 = (uint)reader.ReadUInt32();

                            // configWord packs the image geometry. Bits 31..24 hold the frame
                            // rate, bits 23..12 the width and bits 11..0 the height. Example:
                            // 0x09140F0 gives rate 0, width 0x140 = 320, height 0x0F0 = 240.
                            this.IrWidth = (ushort)((configWord & 0x00FFF000) >> 12);
                            this.IrHeight = (ushort)((configWord & 0x00000FFF) >> 0);
                            this.FrameRate = (ushort)((configWord & 0xFF000000) >> 24);
                            // The range is stored one-based in bits 7..4 and converted to
                            // zero-based here. A nibble of 0 wraps to 0xFFFF after the ushort
                            // cast.
                            this.CurrentRange = (ushort)(((configWord2 & 0x000000F0) >> 4) - 1);
                            // This case sets fixed values rather than reading them from the
                            // header: emissivity 1.0, TauP 1.0 and ambient 20.0.
                            this.CameraFamily = TI_FAMILY.TI_FAMILY_STREAMING;
                            Emissivity = 1.0f;
                            TauP = 1.0f;
                            AmbTemp = 20.0f;

                            // A new instance on every parse, so flags from an earlier frame never
                            // carry over.
                            this._extraInformation = new STREAMING_FRAMEDATA_EXTRAINFORMATION()
                                               {
                                               };
                            // Bit 8 of the status word sets NUCInProgress.
                            if ((configWord2 & 0x00000100) == 0)
                                _extraInformation.NUCInProgress =
                                    STREAMING_FRAMEDATA_BOOLEANSTATEFLAG.BOOLEANSTATEFLAG_FALSE;
                            else
                                _extraInformation.NUCInProgress =
                                    STREAMING_FRAMEDATA_BOOLEANSTATEFLAG.BOOLEANSTATEFLAG_TRUE;

                            // Bit 7 of the status word sets FineOffsetPending.
                            if ((configWord2 & 0x00000080) == 0)
                                _extraInformation.FineOffsetPending =
                                    STREAMING_FRAMEDATA_BOOLEANSTATEFLAG.BOOLEANSTATEFLAG_FALSE;
                            else
                                _extraInformation.FineOffsetPending =
                                    STREAMING_FRAMEDATA_BOOLEANSTATEFLAG.BOOLEANSTATEFLAG_TRUE;

							// Bits 7..6 of the status word set ShutterOpen.
							if((configWord2 & 0x000000C0)==0)
								_extraInformation.ShutterOpen = 
								STREAMING_FRAMEDATA_BOOLEANSTATEFLAG.BOOLEANSTATEFLAG_FALSE;
							else
								_extraInformation.ShutterOpen = 
								STREAMING_FRAMEDATA_BOOLEANSTATEFLAG.BOOLEANSTATEFLAG_TRUE;


                            // Example for the status word: 0x40 sets only ShutterOpen, 0x80 sets
                            // FineOffsetPending and ShutterOpen, and 0x100 sets only
                            // NUCInProgress.
                            break;
                        // MIR_320
                        case 0x43534201:
                            // MIR_320 keeps its frame counter at 416, before the two floats
                            // skipped at 424..431.
                            reader.BaseStream.Seek(startPos + 416, SeekOrigin.Begin);
                            FrameCounter = (uint)reader.ReadUInt32();
                            reader.BaseStream.Seek(startPos + 424, SeekOrigin.Begin);
                            reader.ReadSingle();
                            reader.ReadSingle();
                            this.Fusion_x_Start = (ushort)reader.ReadUInt16();		// start x-coordinate where fusion results are rendered on visual image
                            this.Fusion_y_Start = (ushort)reader.ReadUInt16();		// start y-coordinate
                            this.Fusion_x_Stop = (ushort)reader.ReadUInt16();		// stop x-coordinate
                            this.Fusion_y_Stop = (ushort)reader.ReadUInt16();		// stop y-coordinate
                            this.Border_x = (ushort)reader.ReadUInt16();		// unused, don't really now ??
                            this.Border_y = (ushort)reader.ReadUInt16();		// unused, don't really now ??

                            reader.BaseStream.Seek(startPos + 444, SeekOrigin.Begin);
                            // For this engine, one word at 444 holds both the range nibble and the
                            // status bits.
                            uint configWord0 = reader.ReadUInt32();
                            reader.BaseStream.Seek(startPos + 492, SeekOrigin.Begin);
                            // Height is read before width: the engine stores height at offset 492
                            // and width at offset 496.
                            this.IrHeight = (ushort)reader.ReadUInt32();
                            // Unlike CINDER_320, this width is not replaced later, so the value
                            // read here alone sets how many raw bytes are kept after the switch.
                            this.IrWidth = (ushort)reader.ReadUInt32();
                            // TSib is read from 508..511, after the width at 496.
                            reader.BaseStream.Seek(startPos + 508, SeekOrigin.Begin);
                            this.TSib = reader.ReadSingle();
                            // Fixed rate, not decoded from the header for this engine.
                            this.FrameRate = 9;
                            // On this engine the calibration range sits in bits 7..4 of the word
                            // at 444, used as stored without the one-based adjustment.
                            this.CurrentRange = (ushort)((configWord0 & 0xF0) >> 4);
                            this.CameraFamily = TI_FAMILY.TI_FAMILY_STREAMING;
                            Emissivity = 1.0f;
                            TauP = 1.0f;
                            AmbTemp = 20.0f;
                            this._extraInformation = new STREAMING_FRAMEDATA_EXTRAINFORMATION()
                                               {
                                               };
                            // Only this engine takes the timestamp from the caller. The others
                            // keep timestamp1 until FromBytes reads a persisted one.
                            this.timestamp1 = frameTimestamp;
                            // Same bit positions as the phantom status word, taken here from
                            // configWord0.
                            if ((configWord0 & 0x00000100) == 0)
                                _extraInformation.NUCInProgress =
                                    STREAMING_FRAMEDATA_BOOLEANSTATEFLAG.BOOLEANSTATEFLAG_FALSE;
                            else
                                _extraInformation.NUCInProgress =
                                    STREAMING_FRAMEDATA_BOOLEANSTATEFLAG.BOOLEANSTATEFLAG_TRUE;

                            if ((configWord0 & 0x00000080) == 0)
                                _extraInformation.FineOffsetPending =
                                    STREAMING_FRAMEDATA_BOOLEANSTATEFLAG.BOOLEANSTATEFLAG_FALSE;
                            else
                                _extraInformation.FineOffsetPending =
                                    STREAMING_FRAMEDATA_BOOLEANSTATEFLAG.BOOLEANSTATEFLAG_TRUE;

							// Bits 7..6 again, so bit 7 alone sets both FineOffsetPending and
							// ShutterOpen.
							if((configWord0 & 0x000000C0)==0)
								_extraInformation.ShutterOpen =
								STREAMING_FRAMEDATA_BOOLEANSTATEFLAG.BOOLEANSTATEFLAG_FALSE;
							else
								_extraInformation.ShutterOpen =
								STREAMING_FRAMEDATA_BOOLEANSTATEFLAG.BOOLEANSTATEFLAG_TRUE;

                            // Overrides the fusion coordinates read from the header with a fixed
                            // centred window, 80..240 by 60..180, on a 320x240 image.
                            Rectangle rect = new Rectangle(80, 60, 160, 120);
                            this.Fusion_x_Start = (UInt16)rect.Left;
                            this.Fusion_y_Start = (UInt16)rect.Top;
                            this.Fusion_x_Stop = (UInt16)rect.Right;
                            this.Fusion_y_Stop = (UInt16)rect.Bottom;

                            // The visual size mirrors the IR size because this engine has no
                            // separate visual geometry.
                            this.VisWidth = this.IrWidth;
                            this.VisHeight = this.IrHeight;
                            break;
                        // CINDER_320
                        case 0x43494E01:
                            // Same offsets as MIR_320 up to the width at 496.
                            reader.BaseStream.Seek(startPos + 416, SeekOrigin.Begin);
                            FrameCounter = (uint)reader.ReadUInt32();
                            reader.BaseStream.Seek(startPos + 424, SeekOrigin.Begin);
                            reader.ReadSingle();
                            reader.ReadSingle();
                            this.Fusion_x_Start = (ushort)reader.ReadUInt16();		// start x-coordinate where fusion results are rendered on visual image
                            this.Fusion_y_Start = (ushort)reader.ReadUInt16();		// start y-coordinate
                            this.Fusion_x_Stop = (ushort)reader.ReadUInt16();		// stop x-coordinate
                            this.Fusion_y_Stop = (ushort)reader.ReadUInt16();		// stop y-coordinate
                            this.Border_x = (ushort)reader.ReadUInt16();		// unused, don't really now ??
                            this.Border_y = (ushort)reader.ReadUInt16();		// unused, don't really now ??

                            reader.BaseStream.Seek(startPos + 444, SeekOrigin.Begin);
                            uint configWord1 = reader.ReadUInt32();
                            reader.BaseStream.Seek(startPos + 492, SeekOrigin.Begin);
                            this.IrHeight = (ushort)reader.ReadUInt32();
                            this.IrWidth = (ushort)reader.ReadUInt32();
                            // TSib is at offset 528 on this engine and at 508 on the 320 variant
                            // above.
                            reader.BaseStream.Seek(startPos + 528, SeekOrigin.Begin);
                            this.TSib = reader.ReadSingle();
                            // Width and height read from the header are replaced by a fixed
                            // 320x240 for this engine.
                            this.IrWidth = 320;
                            this.IrHeight = 240;
                            this.FrameRate = 9;
                            // Example: a low byte of 0x25 gives range 2.
                            this.CurrentRange = (ushort)((configWord1 & 0xF0) >> 4);
                            this.CameraFamily = TI_FAMILY.TI_FAMILY_STREAMING;
                            Emissivity = 1.0f;
                            TauP = 1.0f;
                            AmbTemp = 20.0f;
                            this._extraInformation = new STREAMING_FRAMEDATA_EXTRAINFORMATION()
                                               {
                                               };
                            // Status bits are decoded as for MIR_320, here from configWord1.
                            if ((configWord1 & 0x00000100) == 0)
                                _extraInformation.NUCInProgress =
                                    STREAMING_FRAMEDATA_BOOLEANSTATEFLAG.BOOLEANSTATEFLAG_FALSE;
                            else
                                _extraInformation.NUCInProgress =
                                    STREAMING_FRAMEDATA_BOOLEANSTATEFLAG.BOOLEANSTATEFLAG_TRUE;

                            if ((configWord1 & 0x00000080) == 0)
                                _extraInformation.FineOffsetPending =
                                    STREAMING_FRAMEDATA_BOOLEANSTATEFLAG.BOOLEANSTATEFLAG_FALSE;
                            else
                                _extraInformation.FineOffsetPending =
                                    STREAMING_FRAMEDATA_BOOLEANSTATEFLAG.BOOLEANSTATEFLAG_TRUE;

							if((configWord1 & 0x000000C0)==0)
								_extraInformation.ShutterOpen =
								STREAMING_FRAMEDATA_BOOLEANSTATEFLAG.BOOLEANSTATEFLAG_FALSE;
							else
								_extraInformation.ShutterOpen =
								STREAMING_FRAMEDATA_BOOLEANSTATEFLAG.BOOLEANSTATEFLAG_TRUE;
                            break;

                        // unknown sensor -> header not available
                        default:

                            // Unknown magic number: the first two bytes are tried as a
                            // little-endian total size. Only when that size equals the bytes
                            // remaining from startPos is parsing retried after the prefix.
                            // Example: bytes 0x40,0x02 give 0x0240 = 576, so 576 bytes must
                            // remain.
                            reader.BaseStream.Position = startPos;
                            // availableBytes counts from startPos, so the size prefix has to
                            // include its own two bytes.
                            long availableBytes = reader.BaseStream.Length - startPos;
                            Byte FrameSizeLSB = reader.ReadByte();
                            Byte FrameSizeMSB = reader.ReadByte();
                            Int32 FrameSize = FrameSizeMSB << 8 | FrameSizeLSB;
                            // The retry starts two bytes later. Each nested attempt moves two
                            // bytes on, so the recursion ends at the stream end or at a recognised
                            // magic number.
                            if (availableBytes == FrameSize)
                                return ParseEngineHeader(reader, frameTimestamp);

                            // Restores the position so the caller sees the stream as it was before
                            // this attempt.
                            reader.BaseStream.Position = startPos;
                            return false;
                    }
                    // Keeps the raw engine header so ToBytes can write it back unchanged. The
                    // length is IrWidth * 2 bytes, one sensor row of 16-bit values. Example: 320
                    // wide keeps 640 bytes, which covers the offsets read above (up to 528 + 4).
                    reader.BaseStream.Seek(startPos, SeekOrigin.Begin);
	                // IrWidth has to be set by the case above before this line runs. A zero width
	                // would keep nothing.
	                this._headerOriginalData = reader.ReadBytes(IrWidth * 2);

                    // The stream is left right after the kept bytes, where the persisted timestamp
                    // follows.
                    return true;
                }
                catch { }
                // Reached when a seek or read fails. Fields assigned before that stay set.
                return false;
            }

            /// <summary>
            /// Fallback decoder. Each 16-bit pixel carries one header bit in its least significant
            /// bit. The first 8 pixels give a length byte L, most significant bit first, and the
            /// next L+1 pixels are the command bits. frameHeaderBytes, if present, holds an
            /// 8-byte timestamp, after the two-byte length prefix when timestamp is
            /// DateTime.MinValue.
            /// </summary>
            public bool ParseHeader_prov(byte[] fullFrameBytes, byte[] frameHeaderBytes, DateTime timestamp, out int bytesConsumed)
            {
                try
                {
                    bytesConsumed = 0;
                    bool frameHeaderBytesNull = true;
                    // An empty array counts as absent, the same as null.
                    if ((null != frameHeaderBytes) && (0 != frameHeaderBytes.Length))
                        frameHeaderBytesNull = false;

                    if (!frameHeaderBytesNull)
                    {
                        using (MemoryStream ms = new MemoryStream(frameHeaderBytes))
                        using (BinaryReader reader = new BinaryReader(ms))
                        {
                            if (DateTime.MinValue == timestamp)
                                reader.ReadBytes(2);
                            long timestamp2 = reader.ReadInt64();
                            this.timestamp1 = DateTime.FromBinary(timestamp2);
                            // Example: persisted input gives bytesConsumed 10 after the timestamp,
                            // and a header block without prefix gives 8.
                            bytesConsumed = (int)reader.BaseStream.Position;
                        }
                    }

                    // The bits always come from fullFrameBytes, even when separate header bytes
                    // were given. A null fullFrameBytes makes MemoryStream throw, and the method
                    // returns false.
                    using (MemoryStream ms = new MemoryStream(fullFrameBytes))
                    using (BinaryReader reader = new BinaryReader(ms))
                    {
                        byte b = 0;
                        for (int ii = 0; ii < 8; ii++)
                        {
                            // The byte wraps at 255, so L+1 ranges from 1 to 256. At least 14
                            // command bits are read below. A shorter list throws and the parse
                            // fails.
                            b += (byte)((reader.ReadUInt16() & 0x01) << (7 - ii));
                        }
                        ushort headerPayloadLen = (ushort)(b + 1);
                        List<ushort> headerCmds = new List<ushort>();
                        // Each command bit costs one 16-bit pixel. Example: L = 13 reads 14 more
                        // pixels, so the bits end at byte offset 16 + 28 = 44.
                        for (int ii = 0; ii < headerPayloadLen; ii++)
                        {
                            headerCmds.Add((ushort)(reader.ReadUInt16() & 0x01));
                        }
                        int headerCnt = 0;
                        // The bits are read in sequence: emission mode (2), current range (4),
                        // fine offset auto, external offset auto, offset pending, colour mode (2),
                        // FFC config (3), NUC. Example: range bits 0,1,1,0 give 6.
                        ushort emisMode = (ushort)((headerCmds[headerCnt++] << 1) + headerCmds[headerCnt++]);
                        ushort currentRange = (ushort)((headerCmds[headerCnt++] << 3) + (headerCmds[headerCnt++] << 2) + (headerCmds[headerCnt++] << 1) + headerCmds[headerCnt++]);
                        bool fineOffsetModeAuto = headerCmds[headerCnt++] == 0x01;	// (EN_AUTOMATIC_FINE_OFFSET_CORRECTION)
                        bool extOffsetModeAuto = headerCmds[headerCnt++] == 0x01;
                        bool extOffsetPending = headerCmds[headerCnt++] == 0x01;
                        ushort ffcColorMode = (ushort)((headerCmds[headerCnt++] << 1) + headerCmds[headerCnt++]);
                        ushort ffcConfig = (ushort)((headerCmds[headerCnt++] << 2) + (headerCmds[headerCnt++] << 1) + headerCmds[headerCnt++]);
                        ushort NucInProgress = (ushort)(headerCmds[headerCnt++]);
                        // FFC config 1 or 0 is flagged by setting the top bit of fusion_x_Start.
                        // The low bit distinguishes the two, giving 0x8001 or 0x8000.
                        if (1 == ffcConfig)
                        {
                            this.fusion_x_Start = 0x8001;
                        }
                        if (0 == ffcConfig)
                        {
                            this.fusion_x_Start = 0x8000;
                        }
                        // Frame sizes of 153600 and 768000 bytes mean a 320x240 sensor. Any other
                        // size is taken as 640x480.
                        if (fullFrameBytes.Length == 320 * 240 * 2 || fullFrameBytes.Length == 3200 * 240)
                        {
                            // Writing the fields directly here has the same effect as the property
                            // writes below, since those properties only wrap these fields.
                            irWidth = 320;
                            irHeight = 240;
                        }
                        else
                        {
                            irWidth = 640;
                            irHeight = 480;
                        }

                        this.CurrentRange = currentRange;

                        // Emission mode 1 forces 320x240 regardless of the frame size.
                        if (emisMode == 1)
                        {
                            this.IrWidth = 320;
                            this.IrHeight = 240;
                        }

                        // The visual size is fixed at 640x480 on this path.
                        this.VisHeight = 480;
                        this.VisWidth = 640;
                        this.Emissivity = -274.15f;
                        this.AmbTemp = -274.15f;
                        this.TauP = 1.0f;
                        this.CameraFamily = TI_FAMILY.TI_FAMILY_STREAMING;

                        this.ModelNumber = ModelNumber;
                        this.CameraName = this.CameraName;
                        // Fixed placeholder text for the lens fields on this path.
                        this.LensName = "selmetra ti";
                        this.LensSpec = "selmetra ti";
                        this.LensSerialNumber = "selmetra ti";

                        // Overrides the placeholder values set just above.
                        this.Emissivity = 1.0f;
                        this.TauP = 1.0f;
                        this.AmbTemp = 20.0f;

                        // With no separate header bytes, the pixel-embedded header consumes none
                        // of the input.
                        if (frameHeaderBytesNull)
                            bytesConsumed = 0;
                        return true;
                    }
                }
                catch (Exception ex)
                {
                    // Fields assigned before the exception keep their values. Only bytesConsumed
                    // is reset.
                    bytesConsumed = 0;
                    return false;
                }


            }


        }

        /// <summary>
        /// Value type with a sequential Pack = 1 layout. The field order is the byte layout that
        /// ToBytes and FromBytes marshal.
        /// </summary>
        [Serializable]
        [StructLayout(LayoutKind.Sequential, Pack = 1)]
        public struct StreamingHeader_phantom : StreamingHeader
        {
            public ushort headerSize;
            public ushort irWidth;
            public ushort irHeight;
            public DateTime timestamp;
            public ushort visWidth;
            public ushort visHeight;
            public ushort currentRange;
            public ushort frameRate;
            public ushort fusion_x_Start;
            public ushort fusion_y_Start;
            public ushort fusion_x_Stop;
            public ushort fusion_y_Stop;
            public ushort border_x;
            public ushort border_y;
            public byte engine;
            public byte camera;
            public byte palette;
            public float objDistance;
            public float tmin;
            public float tmax;
            public float pathTemp;
            public float emissivity;
            public float ambTemp;
            public float tauP;
            public float span;
            public float level;
            public ushort cameraFamily;
            public ushort modelNumber;
            /// <summary>
            /// Fixed at 22 chars in the marshalled layout. The string setter pads or cuts to this
            /// count.
            /// </summary>
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 22)]
            public char[] camera_name;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 32)]
            public char[] lens_name;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 32)]
            public char[] lens_spec;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 16)]
            public char[] lens_sn;

            /// <summary>
            /// FromBytes replaces this with the protobuf decoded from the 196 bytes after the
            /// block.
            /// </summary>
            public CALIBRATION_RANGE_INFO_VGPB calibrationRangeInfo;


            #region Implement IRImageHeader_wTS_new

            public const int CAL_RANGE_SIZE = 196;

            public override string ToString()
            {
                return (new StringBuilder()).ToString();
            }


            /// <summary>
            /// Marshals a boxed copy of this struct into an array of Marshal.SizeOf bytes. No
            /// calibration bytes are appended here.
            /// </summary>
            public byte[] ToBytes()
            {
                int size = System.Runtime.InteropServices.Marshal.SizeOf(typeof(StreamingHeader_phantom));
                byte[] buffer = new byte[size];
                IntPtr ptr = System.Runtime.InteropServices.Marshal.AllocHGlobal(size);
                System.Runtime.InteropServices.Marshal.StructureToPtr(this, ptr, true);
                System.Runtime.InteropServices.Marshal.Copy(ptr, buffer, 0, size);
                System.Runtime.InteropServices.Marshal.FreeHGlobal(ptr);
                return buffer;
            }

            /// <summary>
            /// Size is taken from StreamingHeader_phantom. 196
            /// calibration bytes must follow that block in srcData.
            /// </summary>
            public static StreamingHeader FromBytes(byte[] srcData, out int bytesConsumed)
            {
                bytesConsumed = 0;
                int size = System.Runtime.InteropServices.Marshal.SizeOf(typeof(StreamingHeader_phantom));

                IntPtr buffer = System.Runtime.InteropServices.Marshal.AllocHGlobal(size);
                System.Runtime.InteropServices.Marshal.Copy(srcData, 0, buffer, size);
                // The cast to the interface keeps the boxed struct, so the CalibrationRangeInfo
                // assignment below changes the same box that is returned. If marshalling failed,
                // struc is null and that assignment throws.
                StreamingHeader struc = (StreamingHeader)ConvertBufferToObject(ref buffer, typeof(StreamingHeader_phantom), false);

                System.Runtime.InteropServices.Marshal.FreeHGlobal(buffer);
                bytesConsumed += size;

                byte[] calRangeBytes = new byte[CAL_RANGE_SIZE];
                // Throws if srcData ends before size + 196. GigEFrameBlobToHeader reaches this
                // call only when the Rev2 parser threw.
                Buffer.BlockCopy(srcData, size, calRangeBytes, 0, CAL_RANGE_SIZE);
                MemoryStream mss = new MemoryStream(calRangeBytes);
                var calInfo = (CALIBRATION_RANGE_INFO_VGPB)ProtoBuf.Serializer.NonGeneric.Deserialize(typeof(CALIBRATION_RANGE_INFO_VGPB), mss);
                struc.CalibrationRangeInfo = calInfo;
                bytesConsumed += calRangeBytes.Length;

                return struc;
            }

            /// <summary>
            /// Same conversion as in the other types, taken from the timestamp field.
            /// </summary>
            public THERMAL_IMAGE_DATE_TIME Timestamp
            {
                get
                {
                    return new THERMAL_IMAGE_DATE_TIME()
                                                     {
                                                         year4Digits = timestamp.Year,
                                                         month = timestamp.Month,
                                                         day = timestamp.Day,
                                                         millisecondsSinceStartOfTheDay = (int)timestamp.TimeOfDay.TotalMilliseconds
                                                     };
                }
            }
            /// <summary>
            /// NUL padding from the fixed-length char arrays is stripped. A null array throws.
            /// </summary>
            public String CameraName
            {
                get
                {
                    StringBuilder builder = new StringBuilder();
                    for (int ii = 0; ii < camera_name.Length; ii++)
                    {
                        if (camera_name[ii] != 0)
                            builder.Append(camera_name[ii]);
                    }
                    return builder.ToString();
                }
                set
                {
                    // The marshalled length is fixed: camera_name 22, lens_name and lens_spec 32,
                    // lens_sn 16. The value is padded with NULs or cut to that length.
                    camera_name = ToFixedChars(value, 22);
                }
            }

            public String LensName
            {
                get
                {
                    StringBuilder builder = new StringBuilder();
                    for (int ii = 0; ii < lens_name.Length; ii++)
                    {
                        if (lens_name[ii] != 0)
                            builder.Append(lens_name[ii]);
                    }
                    return builder.ToString();
                }
                set
                {
                    // Example: "ABC" becomes A, B, C and 29 NULs, and the getter returns "ABC"
                    // again.
                    lens_name = ToFixedChars(value, 32);
                }
            }

            public String LensSpec
            {
                get
                {
                    StringBuilder builder = new StringBuilder();
                    for (int ii = 0; ii < lens_spec.Length; ii++)
                    {
                        if (lens_spec[ii] != 0)
                            builder.Append(lens_spec[ii]);
                    }
                    return builder.ToString();
                }
                set
                {
                    lens_spec = ToFixedChars(value, 32);
                }
            }

            public String LensSerialNumber
            {
                get
                {
                    StringBuilder builder = new StringBuilder();
                    for (int ii = 0; ii < lens_sn.Length; ii++)
                    {
                        if (lens_sn[ii] != 0)
                            builder.Append(lens_sn[ii]);
                    }
                    return builder.ToString();
                }
                set
                {
                    // A 20-character serial keeps its first 16 characters, and the rest is
                    // dropped.
                    lens_sn = ToFixedChars(value, 16);
                }
            }
            public byte Palette { get { return palette; } set { palette = value; } }

            /// <summary>
            /// Always reports the phantom family, and the setter ignores its value.
            /// </summary>
            public TI_FAMILY CameraFamily
            {
                get
                {
                    return TI_FAMILY.TI_FAMILY_PHANTOM;
                }
                set
                {
                }
            }
            public ushort HeaderSize
            {
                get
                {
                    return headerSize;
                }
                set
                {
                    headerSize = value;
                }
            }

            public ushort IrWidth
            {
                get
                {
                    return irWidth;
                }
                set
                {
                    irWidth = value;
                }
            }
            public ushort IrHeight
            {
                get
                {
                    return irHeight;
                }
                set
                {
                    irHeight = value;
                }
            }

            #endregion
            #region OBE compatibility

            /// <summary>
            /// Backed by the same timestamp field that Timestamp reads.
            /// </summary>
            public DateTime Timestamp1
            {
                get
                {
                    return timestamp;
                }
                set
                {
                    timestamp = value;
                }
            }

            public ushort VisWidth
            {
                get
                {
                    return visWidth;
                }
                set
                {
                    visWidth = value;
                }
            }
            public ushort VisHeight
            {
                get
                {
                    return visHeight;
                }
                set
                {
                    visHeight = value;
                }
            }
            public ushort CurrentRange
            {
                get
                {
                    return currentRange;
                }
                set
                {
                    currentRange = value;
                }
            }

            public ushort FrameRate
            {
                get
                {
                    return frameRate;
                }
                set
                {
                    frameRate = value;
                }
            }
            public ushort Fusion_x_Start
            {
                get
                {
                    return fusion_x_Start;
                }
                set
                {
                    fusion_x_Start = value;
                }
            }
            public ushort Fusion_y_Start
            {
                get
                {
                    return fusion_y_Start;
                }
                set
                {
                    fusion_y_Start = value;
                }
            }
            public ushort Fusion_x_Stop
            {
                get
                {
                    return fusion_x_Stop;
                }
                set
                {
                    fusion_x_Stop = value;
                }
            }
            public ushort Fusion_y_Stop
            {
                get
                {
                    return fusion_y_Stop;
                }
                set
                {
                    fusion_y_Stop = value;
                }
            }
            public ushort Border_x
            {
                get
                {
                    return border_x;
                }
                set
                {
                    border_x = value;
                }
            }
            public ushort Border_y
            {
                get
                {
                    return border_y;
                }
                set
                {
                    border_y = value;
                }
            }
            public byte Engine
            {
                get
                {
                    return engine;
                }
                set
                {
                    engine = value;
                }
            }
            public byte Camera
            {
                get
                {
                    return camera;
                }
                set
                {
                    camera = value;
                }
            }
            public float ObjDistance
            {
                get
                {
                    return objDistance;
                }
                set
                {
                    objDistance = value;
                }
            }
            public float Tmin
            {
                get
                {
                    return tmin;
                }
                set
                {
                    tmin = value;
                }
            }
            public float Tmax
            {
                get
                {
                    return tmax;
                }
                set
                {
                    tmax = value;
                }
            }
            public float PathTemp
            {
                get
                {
                    return pathTemp;
                }
                set
                {
                    pathTemp = value;
                }
            }
            public float Emissivity
            {
                get
                {
                    return emissivity;
                }
                set
                {
                    emissivity = value;
                }
            }
            public float AmbTemp
            {
                get
                {
                    return ambTemp;
                }
                set
                {
                    ambTemp = value;
                }
            }
            public float TauP
            {
                get
                {
                    return tauP;
                }
                set
                {
                    tauP = value;
                }
            }
            public float Span
            {
                get
                {
                    return span;
                }
                set
                {
                    span = value;
                }
            }
            public float Level
            {
                get
                {
                    return level;
                }
                set
                {
                    level = value;
                }
            }
            public ushort ModelNumber
            {
                get { return modelNumber; }
                set { modelNumber = value; }
            }
            /// <summary>
            /// Raw array with its NUL padding. Setting it skips ToFixedChars, so the length is
            /// whatever the caller passes.
            /// </summary>
            public char[] Camera_name
            {
                get
                {
                    return camera_name;
                }
                set
                {
                    camera_name = value;
                }
            }

            public char[] Lens_name
            {
                get
                {
                    return lens_name;
                }
                set
                {
                    lens_name = value;
                }
            }

            public char[] Lens_spec
            {
                get
                {
                    return lens_spec;
                }
                set
                {
                    lens_spec = value;
                }
            }

            public char[] Lens_sn
            {
                get
                {
                    return lens_sn;
                }
                set
                {
                    lens_sn = value;
                }
            }
            public CALIBRATION_RANGE_INFO_VGPB CalibrationRangeInfo
            {
                get
                {
                    return calibrationRangeInfo;
                }
                set
                {
                    calibrationRangeInfo = value;
                }
            }

            #endregion

            /// <summary>
            /// This type carries no extra information. Reads return null and writes are ignored.
            /// </summary>
            public STREAMING_FRAMEDATA_EXTRAINFORMATION ExtraInformation
            {
                get { return null; }
                set { }
            }

            /// <summary>
            /// new char[] is zero-filled, so shorter values end in NUL padding. Example: "AB" with
            /// size 4 gives A, B, NUL, NUL. A null value throws.
            /// </summary>
            private static char[] ToFixedChars(string value, int size)
            {
                char[] chars = new char[size];
                value.CopyTo(0, chars, 0, Math.Min(value.Length, size));
                return chars;
            }

        }
        #endregion	
		
		#region helpers

        /// <summary>
        /// Tries the Rev2 parser first. It never returns null, so the phantom and legacy attempts
        /// below only run if it throws.
        /// </summary>
        public static bool GigEFrameBlobToHeader(CompleteFrame frame, out StreamingHeader hdr, out int bytesConsumed)
        {
            // A null frame or Frame array throws before the try below, so the exception reaches
            // the caller.
            byte[] bytes = frame.Frame;

            // Frames of 4 bytes or fewer are rejected before any parser runs.
            if (bytes.Length > 4)   //the header can be at the beginning too, so we have to check for this header
            {
                try
                {
                    StreamingHeader hd;
                    int bc;
                    {
                        // Null header bytes make FromBytes read from the frame start.
                        // frame.TimeStamp also selects the mode, and DateTime.MinValue there would
                        // pick the persisted path.
                        hd = StreamingHeader_NonPhantom_Rev2.FromBytes(bytes, null, frame.TimeStamp, out bc);

                        if (hd != null)
                        {
                            hdr = hd;
                            // For a recognised engine this is the raw header length, IrWidth * 2.
                            // For the fallback it is 0, since that header lives in the pixel bits.
                            bytesConsumed = bc;
                            return true;
                        }
                    }
                    {
                        hd = StreamingHeader_phantom.FromBytes(bytes, out bc);

                        if (hd != null)
                        {
                            hdr = hd;
                            bytesConsumed = bc;
                            return true;
                        }
                    }
                    {
                        hd = StreamingHeader_NonPhantom_Rev1_LegacyData.FromBytes(bytes, out bc);

                        if (hd != null)
                        {
                            hdr = hd;
                            bytesConsumed = bc;
                            return true;
                        }
                    }
                }
                catch { }
            }
            // Reached for frames of 4 bytes or fewer, and when a parser throws.
            hdr = null;
            bytesConsumed = 0;
            return false;
        }



        /// <summary>
        /// Returns null if marshalling throws. The buffer is freed only on success and only when
        /// asked. Otherwise the caller still owns it.
        /// </summary>
        public static object ConvertBufferToObject(ref IntPtr buffer, System.Type objectType, bool disposeOfBufferAfterConversion)
        {
            // Stays null when PtrToStructure throws.
            object returnValue = null;

            try
            {
                // PtrToStructure builds a new object of objectType from the unmanaged bytes. For a
                // struct type it comes back boxed.
                returnValue = System.Runtime.InteropServices.Marshal.PtrToStructure(buffer, objectType);

                if ((returnValue != null) & (disposeOfBufferAfterConversion))
                {
                    // Both FromBytes methods pass false and free the buffer themselves right after
                    // this call.
                    System.Runtime.InteropServices.Marshal.FreeHGlobal(buffer);
                }
            }
            catch
            { }

            return returnValue;
        }

        #endregion 
    }
}
