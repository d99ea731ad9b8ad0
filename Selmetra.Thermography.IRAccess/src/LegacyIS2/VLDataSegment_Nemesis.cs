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
    public class VLDataSegment_Nemesis : DataSegment
    {
        private object _record; // contains an iS2 compliant header for some version of VL data in an is2 stream
        private byte[] _imagePayload; // contains raw image data according to the file format of the imagePayload file....
        private Selmetra.Thermography.IRAccess.ProtocolBuffers.VL_IMAGE_METADATA_VGPB _convertedRecord;
        private Selmetra.Thermography.IRAccess.ProtocolBuffers.VL_DATA_FORMAT _vlDataFormat;
        /// <summary>
        /// This is the default sensor width used for the lazy conversion, until
        /// GetNextGenRepresentation is called with another value.
        /// </summary>
        private int _sensorColumnCount = 320;
        /// <summary>
        /// Default constructor initializes the internal data record
        /// </summary>
        public VLDataSegment_Nemesis()
            : base(SegmentTypes.ST_VLDATA)
        {
        }

        public VLDataSegment_Nemesis(SegmentTypes st)
            : base(st)
        {
        }

        /// <summary>
        /// destructor, simply causes the GC to dispose of managed memory
        /// </summary>
        ~VLDataSegment_Nemesis()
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
            // The V1 header is used only when its version field equals 1. Otherwise structSize
            // stays 0 and the whole segment is taken as payload.
            object consensusCheck = DataSegment.RawDeserialize(segmentData, 0, typeof(VL_DATA_HEADER_V1));
            if (null != consensusCheck)
            {
                try
                {
                    VL_DATA_HEADER_V1 safety;
                    safety = (VL_DATA_HEADER_V1)consensusCheck;
                    if (1 == safety.version)
                    {
                        structSize = System.Runtime.InteropServices.Marshal.SizeOf(typeof(VL_DATA_HEADER_V1));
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

            /// What remains of the segment payload is the image data
            Utilities.EndianBinaryReader reader = new Utilities.EndianBinaryReader(segmentData);
            reader.BaseStream.Seek(structSize, SeekOrigin.Begin);
            try
            {
                Stream inputStream = reader.BaseStream;
                // A segment shorter than the header makes this length negative, and the exception
                // is swallowed, so the earlier payload is kept.
                _imagePayload = new byte[segmentData.Length - structSize];
                inputStream.Read(_imagePayload, 0, _imagePayload.Length);
            }
            catch (System.Exception)
            {
            }

            // The record is null when the V1 check failed, so the later conversion and the Save
            // calls must cope with a null record.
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
            // The width is stored even when a cached result is returned. A V1 header does not use
            // it when converting.
            _sensorColumnCount = sensorWidth;
            if (null == _convertedRecord)
            {
                /// don't bother to unpack a new protocol buffer header structure if the structure has already been built
                try
                {
                    VL_DATA_HEADER_V1 safety;
                    safety = (VL_DATA_HEADER_V1)_record;
                    if (1 == safety.version)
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
                // Reading the format throws a NullReferenceException when the conversion failed,
                // and that case is recorded as INVALID.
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
            try
            {
                VL_DATA_HEADER_V1 safety;
                safety = (VL_DATA_HEADER_V1)_record;
                if (1 == safety.version)
                {
                    // BlendInParallaxOffsets changes a copy that was unboxed from _record, so the
                    // copy has to be assigned back or the change is lost. The cached
                    // _convertedRecord is left as it was.
                    safety.BlendInParallaxOffsets(value);
                    _record = safety;
                }
            }
            catch
            {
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
                // The format comes from the converted header. An unknown format, or a header that
                // could not be converted, gives null.
                if (null != NextGenRepresentation)
                {
                    switch (NextGenRepresentation.vlDataFormat)
                    {
                        case VL_DATA_FORMAT.VL_DATA_FORMAT_TOP_DOWN_RGB565:
                            {
                                int width = NextGenRepresentation.vlDataWidth;
                                int height = NextGenRepresentation.vlDataHeight;
                                // Rows are packed at the stride a 16-bit bitmap has (width x 2
                                // rounded up to 4 bytes); a short payload leaves the last rows
                                // blank. The bitmap is 32bpp ARGB, as 16-bit bitmaps are unusable
                                // under libgdiplus.
                                Bitmap rval = Utilities.BitmapUtilities.BitmapFromRGB565(VL_PayloadData, width, height, (width * 2 + 3) & ~3);
                                return rval;
                            }
                        // The IRFormat-2 has necessitated that we support the JPEG format as well
                        // as the top down encoding designed for iRframe 3.x
                        case VL_DATA_FORMAT.VL_DATA_FORMAT_JPEG:
                            // A JPEG that fails to decode drops out of the switch and returns null
                            // instead of throwing.
                            Image rval2;
                            try
                            {
                                rval2 = Image.FromStream(new MemoryStream(VL_PayloadData));
                            }
                            catch
                            {
                                break;
                            }
                            return rval2;
                        case VL_DATA_FORMAT.VL_DATA_FORMAT_TOP_DOWN_ARGB32:
                            {
                                int width = NextGenRepresentation.vlDataWidth;
                                int height = NextGenRepresentation.vlDataHeight;
                                Bitmap rval = new Bitmap(width, height, System.Drawing.Imaging.PixelFormat.Format32bppArgb);
                                System.Drawing.Imaging.BitmapData bmpData = null;
                                bmpData = rval.LockBits(new Rectangle(0, 0, width, height), System.Drawing.Imaging.ImageLockMode.ReadWrite, rval.PixelFormat);
                                byte[] imageData = VL_PayloadData;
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
                    }
                }
                return null;
            }
        }
        #endregion
    }
}
