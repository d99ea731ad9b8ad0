using System;
using System.Linq;
using System.IO;
using System.Runtime.InteropServices;
using System.Drawing;
using Selmetra.Thermography.IRAccess.ProtocolBuffers;

namespace Selmetra.Thermography.IRAccess.LegacyIS2
{
    /// <summary class="public">
    /// This class defines the in memory representation of typical data segment which contains VL image
    /// data.  The specific dictates the expected operation within each
    /// of these methods... A Normal Flir SmartIR's version of the VL data segment will
    /// typically be in the .IS2 portion of the file; although it is useful to note that
    /// this class works equally well for ultracam rugged..... and other similar class
    /// cameras which are supported historically by iRframe.
    /// </summary>
    public class VLDataSegment_Romulus : DataSegment
    {
        private object _record; // contains an iS2 compliant header for some version of VL data in an is2 stream
        private byte[] _imagePayload; // contains raw image data according to the file format of the imagePayload file....
        private Selmetra.Thermography.IRAccess.ProtocolBuffers.VL_IMAGE_METADATA_VGPB _convertedRecord;
        private Selmetra.Thermography.IRAccess.ProtocolBuffers.VL_DATA_FORMAT _vlDataFormat;
        private int _sensorColumnCount = 120;
        /// <summary>
        /// Default constructor initializes the internal data record
        /// </summary>
        public VLDataSegment_Romulus()
            : base(SegmentTypes.ST_VLDATA)
        {
        }

        public VLDataSegment_Romulus(SegmentTypes st)
            : base(st)
        {
        }

        /// <summary>
        /// destructor, simply causes the GC to dispose of managed memory
        /// </summary>
        ~VLDataSegment_Romulus()
        {
        }

        /// <summary>
        /// Returns true if our dat asegment has been initialized with valid contextual data
        /// </summary>
        override public bool Initialized
        {
            get { return (null != _cachedData); }
        }

        /// <summary>
        /// This helper routine takes an array of bytes and coerces the contents into the in-memory
        /// representation of the header+gps+imu sections of the VL data segment found in is2 files
        /// </summary>
        /// <param name="segmentData"></param>
        /// <param name="err"></param>
        /// <returns></returns>
        protected override int Load(byte[] segmentData, ref ErrorCodes err)
        {
            int structSize = 0;
            // Headers are tried newest first: V5, then V3, then V2. Each one is accepted only when
            // its version field matches.
            object consensusCheck = DataSegment.RawDeserialize(segmentData, 0, typeof(VL_DATA_HEADER_V5));
            if (null != consensusCheck)
            {
                try
                {
                     VL_DATA_HEADER_V5 safety = (VL_DATA_HEADER_V5)consensusCheck;
                    if (5 == safety.version)
                    {
                        structSize = System.Runtime.InteropServices.Marshal.SizeOf(typeof(VL_DATA_HEADER_V5));
                    }
                    else
                    {
                        consensusCheck = null;
                    }
                }
                catch
                {
                }
            }
            // The V3 check runs only when V5 was not accepted.
            if (null == consensusCheck)
            {
                consensusCheck = DataSegment.RawDeserialize(segmentData, 0, typeof(VL_DATA_HEADER_V3));
                if (null != consensusCheck)
                {
                    try
                    {
                        VL_DATA_HEADER_V3 safety = (VL_DATA_HEADER_V3)consensusCheck;
                        if (3 == safety.version)
                        {
                            structSize = System.Runtime.InteropServices.Marshal.SizeOf(typeof(VL_DATA_HEADER_V3));
                        }
                        else
                        {
                            consensusCheck = null;
                        }
                    }
                    catch
                    {
                    }
                }
            }
            if (null == consensusCheck)
            {
                consensusCheck = DataSegment.RawDeserialize(segmentData, 0, typeof(VL_DATA_HEADER_V2));
                if (null != consensusCheck)
                {
                    VL_DATA_HEADER_V2 safety = (VL_DATA_HEADER_V2)consensusCheck;
                    if (2 == safety.version)
                    {
                        structSize = System.Runtime.InteropServices.Marshal.SizeOf(typeof(VL_DATA_HEADER_V2));
                    }
                    else
                    {
                        consensusCheck = null;
                    }
                }
                else
                {
                    // -1 is returned only when the V2 read itself fails. When V2 reads but its
                    // version does not match, loading goes on with a null record and the whole
                    // segment as payload.
                    return -1;
                }
            }

            /// What remains of the segment payload is an image in jpeg format
            Utilities.EndianBinaryReader reader = new Utilities.EndianBinaryReader(segmentData);
            reader.BaseStream.Seek(structSize, SeekOrigin.Begin);
            try
            {
                Stream inputStream = reader.BaseStream;
                _imagePayload = new byte[segmentData.Length - structSize];
                inputStream.Read(_imagePayload, 0, _imagePayload.Length);
            }
            catch (System.Exception)
            {
            }

            // The record can be null at this point, and Save passes it on to RawSerialize as it
            // is.
            _record = consensusCheck;
            _cachedData = segmentData;
            return segmentData.Length;
        }

        /// <summary>
        /// This method writes the current memory representation of the data segment as a 
        /// collection of bytes into the file.  The intention is that the caller took
        /// the responsibility to cause the type header of this data segment
        /// to be seemlessly written in advance
        /// </summary>
        /// <param name="reader"></param>
        /// <param name="err"></param>
        /// <returns></returns>
        public override int Save(BinaryWriter writerParam, ref ErrorCodes err)
        {
            (writerParam as Utilities.EndianBinaryWriter).BigEndian = true;
            BinaryWriter writer = writerParam as BinaryWriter;
            long startFPosn = writer.BaseStream.Position;
            byte[] bytesOfIS2HeaderversionNRecord = DataSegment.RawSerialize(_record);
            writer.Write(bytesOfIS2HeaderversionNRecord);
            writer.Write(_imagePayload);

            return (int)(writer.BaseStream.Position - startFPosn);
        }


        /// <summary>
        /// Using the nextGen protocol buffer is advantageous in that we can
        /// circumvent the need to modify code paths downstream of the workspace
        /// manager as we expand the cross platform is2 format set.  This
        /// particular instance brokers the nextGen conversion with special knowledge
        /// about the ThermalImager failure to supply the width and valid data
        /// parameters in the VL header segment.
        /// </summary>
        private Selmetra.Thermography.IRAccess.ProtocolBuffers.VL_IMAGE_METADATA_VGPB NextGenRepresentation
        {
            get
            {
                if (null == _convertedRecord)
                {
                    _convertedRecord = GetNextGenRepresentation(_sensorColumnCount);
                }
                return _convertedRecord;
            }
        }

        public Selmetra.Thermography.IRAccess.ProtocolBuffers.VL_IMAGE_METADATA_VGPB GetNextGenRepresentation(int sensorWidth)
        {
            // sensorWidth is used only by a V5 header. V3 and V2 convert without it.
            _sensorColumnCount = sensorWidth;
            if (null == _convertedRecord)
            {
                /// don't bother to unpack a new protocol buffer header structure if the structure has already been built
                try
                {
                    // V3 is tried before V5 here, unlike the order in Load. Each cast throws
                    // unless the boxed type matches, so only the matching version succeeds.
                    VL_DATA_HEADER_V3 safety = (VL_DATA_HEADER_V3)_record;
                    if (3 == safety.version)
                    {
                        _convertedRecord = safety.NextGenRepresentation;
                    }
                }
                catch
                {
                }
            }
            if (null == _convertedRecord)
            {
                /// don't bother to unpack a new protocol buffer header structure if the structure has already been built
                try
                {
                    VL_DATA_HEADER_V5 safety = (VL_DATA_HEADER_V5)_record;
                    if (5 == safety.version)
                    {
                        _convertedRecord = safety.GetNextGenRepresentation(sensorWidth);
                    }
                }
                catch
                {
                }
            }
            if (null == _convertedRecord)
            {
                /// don't bother to unpack a new protocol buffer header structure if the structure has already been built
                try
                {
                    VL_DATA_HEADER_V2 safety = (VL_DATA_HEADER_V2)_record;
                    if (2 == safety.version)
                    {
                        _convertedRecord = safety.NextGenRepresentation;
                    }
                }
                catch
                {
                }
            }

            try
            {
                _vlDataFormat = _convertedRecord.vlDataFormat;
            }
            catch
            {
                _vlDataFormat = VL_DATA_FORMAT.VL_DATA_FORMAT_INVALID;
            }
            return _convertedRecord;
        }
        /// <summary>
        /// Allows alteration of _record, which needs mutating due to the blending-in of parallax
        /// during file conversion.
        /// Unchanged otherwise.
        /// </summary>
        /// <param name="value"></param>
        public void UpdateNextGenRepresentation(Selmetra.Thermography.IRAccess.ProtocolBuffers.VL_IMAGE_METADATA_VGPB value)
        {
            // The flag stops the later versions from being tried once one of them has taken the
            // offsets.
            bool bTranslationSuccess = false;
            if (!bTranslationSuccess)
            {
                try
                {
                    VL_DATA_HEADER_V5 safety = (VL_DATA_HEADER_V5)_record;
                    if (5 == safety.version)
                    {
                        // The unboxed copy is changed and then boxed back into _record. The cached
                        // _convertedRecord is not rebuilt.
                        safety.BlendInParallaxOffsets(value);
                        _record = safety;
                        bTranslationSuccess = true;
                    }
                }
                catch
                {
                }
            }
            if (!bTranslationSuccess)
            {
                try
                {
                    VL_DATA_HEADER_V3 safety = (VL_DATA_HEADER_V3)_record;
                    if (3 == safety.version)
                    {
                        safety.BlendInParallaxOffsets(value);
                        _record = safety;
                        bTranslationSuccess = true;
                    }
                }
                catch
                {
                }
            }
            if (!bTranslationSuccess)
            {
                try
                {
                    VL_DATA_HEADER_V2 safety = (VL_DATA_HEADER_V2)_record;
                    if (2 == safety.version)
                    {
                        safety.BlendInParallaxOffsets(value);
                        _record = safety;
                        bTranslationSuccess = true;
                    }
                }
                catch
                {
                }
            }
        }

        #region VLDataSegment Members

        /// <summary>
        /// Blobs are data stored as raw byte streams.  Good if you would
        /// like to prefer to manage your own destiny after extracting the 
        /// bytes from the library.
        /// </summary>
        public byte[] VL_PayloadData
        {
            // In the case of ultracam, rugged.... we are interested in the jpeg image stream 
            // that we lifted.......
            get
            {
                return _imagePayload;
            }
        }

        unsafe public Image VL_PayloadImage
        {
            get
            {
                if (null != NextGenRepresentation)
                {
                    // This class has no RGB565 case, so that format returns null.
                    switch (NextGenRepresentation.vlDataFormat)
                    {
                        // The IRFormat-2 has necessitated that we support the JPEG format as well
                        // as the top down encoding designed for iRframe 3.x
                        case VL_DATA_FORMAT.VL_DATA_FORMAT_JPEG:
                            try
                            {
                                // the stream must stay open for the lifetime of the image
                                MemoryStream ms = new MemoryStream(VL_PayloadData);
                                return Image.FromStream(ms);
                            }
                            catch
                            {
                            }
                            break;
                        case VL_DATA_FORMAT.VL_DATA_FORMAT_TOP_DOWN_ARGB32:
                            {
                                int width = NextGenRepresentation.vlDataWidth;
                                int height = NextGenRepresentation.vlDataHeight;
                                Bitmap rval = new Bitmap(width, height, System.Drawing.Imaging.PixelFormat.Format32bppArgb);
                                System.Drawing.Imaging.BitmapData bmpData = null;
                                bmpData = rval.LockBits(new Rectangle(0, 0, width, height), System.Drawing.Imaging.ImageLockMode.ReadWrite, rval.PixelFormat);
                                byte[] imageData = VL_PayloadData;
                                // Each row is copied at the bitmap stride. For ARGB32 the stride
                                // is width x 4, so the payload must be packed at 4 bytes per
                                // pixel, top row first.
                                int size = (int)Math.Min((long)imageData.Length, (long)bmpData.Stride * height);
                                byte* pDest = (byte*)bmpData.Scan0.ToPointer();
                                for (int idx = 0; idx < size; idx++)
                                {
                                    *pDest = imageData[idx];
                                    pDest++;
                                }
                                rval.UnlockBits(bmpData);
                                return rval;
                            }
                        default:
                            break;
                    }
                }
                return null;
            }
        }
        #endregion
    }
}
