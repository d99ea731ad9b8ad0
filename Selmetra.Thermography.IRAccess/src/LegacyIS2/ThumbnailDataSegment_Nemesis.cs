using System;
using System.Linq;
using System.IO;
using System.Drawing;
using System.Runtime.InteropServices;
using Selmetra.Thermography.IRAccess.ProtocolBuffers;

namespace Selmetra.Thermography.IRAccess.LegacyIS2
{
    /// <summary class="public">
    /// This class defines the in memory representation of typical data segment which contains a
    /// thumbnail image.  The specific Thumbnail version dictates the expected operation within each
    /// of these methods... A thumbnail data segment will typically be in the .IS2 portion of the file
    /// </summary>
    public class ThumbnailDataSegment_Nemesis:DataSegment 
    {
        private object _record; // contains an iS2 compliant header for some version of thumbnail data in an is2 stream
        private byte[] _imagePayload; // contains the raw thumbnail pixels
        private Selmetra.Thermography.IRAccess.ProtocolBuffers.THUMBNAIL_DATA_HEADER_VGPB _convertedRecord;

        /// <summary>
        /// Default constructor intializes a thumbnail record
        /// </summary>
        public ThumbnailDataSegment_Nemesis():base(SegmentTypes.ST_THUMBNAILIMAGE)
        {
        }

        /// <summary>
        /// Destructor should simply cause the garbage collection process to dispose of the heap allocated memory
        /// for arrays and any other managed memory references
        /// </summary>
        ~ThumbnailDataSegment_Nemesis()
        {
        }

        /// <summary>
        /// Returns true if our data segment has been initialized with valid contextual data
        /// </summary>
        override public bool Initialized
        {
            get { return (null != _cachedData ); }
        }

        /// <summary>
        /// This helper routine takes an array of bytes and coerces the contents into the in-memory
        /// representation of a thumbnail data segment which is stored in the is2 file
        /// </summary>
        /// <param name="segmentData"></param>
        /// <param name="err"></param>
        /// <returns></returns>
        protected override int Load(byte[] segmentData, ref ErrorCodes err)
        {
            // Stays zero when the V1 header cannot be read, so the whole segment is then kept as
            // payload and the record is null.
            int structSize=0;
            /// There are many versions of the THUMBNAIL_DATA_HEADER.... We'll update the in memory representation
            /// to have major version V, minor version N as we find them
            object consensusCheck=DataSegment.RawDeserialize(segmentData, 0,typeof(THUMBNAIL_DATA_HEADER_V1));
            // A null result means the bytes could not be read as a V1 header; the version field is
            // not checked here.
            if (null != consensusCheck)
            {
                structSize = System.Runtime.InteropServices.Marshal.SizeOf(typeof(THUMBNAIL_DATA_HEADER_V1));
            }

            /// What remains of the segment payload is the raw thumbnail image
            Utilities.EndianBinaryReader reader = new Utilities.EndianBinaryReader(segmentData);
            reader.BaseStream.Seek(structSize, SeekOrigin.Begin);
            try
            {
                Stream inputStream = reader.BaseStream;
                // With a header of 40 bytes and a segment of 9640 bytes, the payload is 9600
                // bytes, which is 80x60 pixels at 2 bytes each.
                _imagePayload = new byte[segmentData.Length - structSize];
                // A segment shorter than the header makes this length negative, and the exception
                // is swallowed, so _imagePayload keeps its earlier value.
                inputStream.Read(_imagePayload, 0, _imagePayload.Length);
            }
            catch (System.Exception)
            {
            }

            _record = consensusCheck;
            // The input array is kept as given, not copied, and Initialized reports only whether
            // this is set.
            _cachedData = (byte[])segmentData;
            return segmentData.Length;
        }

        /// <summary>
        /// This method writes the current memory representation of the data segment as a 
        /// collection of bytes into the file.  The intention is that the caller took
        ///  the responsibility to cause the type header of this data segment
        ///  to be seemlessly written in advance
        /// </summary>
        /// <param name="reader"></param>
        /// <param name="err"></param>
        /// <returns></returns>
        public override int Save(BinaryWriter writerParam, ref ErrorCodes err)
        {
            (writerParam as Utilities.EndianBinaryWriter).BigEndian = true;
            // Save writes the header and the payload straight after each other, so a payload whose
            // length changed no longer matches the structSize stored in the header.
            BinaryWriter writer=writerParam as BinaryWriter;
            long startFPosn = writer.BaseStream.Position;
            // A record that was never loaded or set by Init is null here, and the header bytes
            // depend on what RawSerialize does with null.
            byte[] bytesOfIS2HeaderversionNRecord = DataSegment.RawSerialize(_record);
            writer.Write(bytesOfIS2HeaderversionNRecord);
            writer.Write(_imagePayload);

            // The count covers only the header and the payload, not any segment type header the
            // caller wrote first.
            return (int)(writer.BaseStream.Position - startFPosn);
        }

        /// <summary>
        /// Using the nextGen protocol buffer is advantageous in that we can
        /// circumvent the need to modify code paths downstream of the workspace
        /// manager as we expand the cross platform is2 format set.  As of
        /// today, however; we may simply test version==3 format and after that
        /// simply return a Null value thus causing the Utilities::HeadIS2Param(&headParam)
        /// to return LIB_RECORD_LOAD_FAILURE.
        /// </summary>
        public Selmetra.Thermography.IRAccess.ProtocolBuffers.THUMBNAIL_DATA_HEADER_VGPB NextGenRepresentation
        {
            get
            {
                // The converted header is built once and cached, so later changes to _record are
                // not seen here.
                if (null==_convertedRecord)
                {
                    /// don't bother to unpack a new protocol buffer header structure if the structure has already been built
                    try
                    {
                        // The cast throws unless _record holds a V1 header, and that failure is
                        // cached as null, so the next read tries again.
                        THUMBNAIL_DATA_HEADER_V1 ver1headerBody = (THUMBNAIL_DATA_HEADER_V1)_record;
                        _convertedRecord = ver1headerBody.NextGenRepresentation;
                    }
                    catch
                    {
                        _convertedRecord = null;
                    }
                }
                return _convertedRecord;
            }
            set
            {
            }
        }


        /// <summary>
        /// Blobs are data stored as raw byte streams.  Good if you would
        /// like to prefer to manage your own destiny after extracting the 
        /// bytes from the library.
        /// </summary>
        public byte[] PayloadData
        {
            // BLOB representation of the payload
            get { return _imagePayload; }
        }

        /// <summary>
        /// A Bitmap representation is available as too
        /// </summary>
        unsafe public System.Drawing.Image PayloadImage
        {
            // Bitmap form of the payload data
            get
            {
                // The size is fixed at 80x60 RGB565, which matches the V1 header that Init builds;
                // the header's own width and height are not used. Rows are packed at 160 bytes (80
                // pixels of 2 bytes); a short payload leaves the remaining rows blank. The bitmap
                // is 32bpp ARGB (16-bit bitmaps are unusable under libgdiplus).
                Bitmap rval = Utilities.BitmapUtilities.BitmapFromRGB565(_imagePayload, 80, 60, 160);
                return rval;
            }
            set
            {
                Bitmap rval = (Bitmap)value;
                // Images of any other size are ignored without a message, and every condition
                // reads NextGenRepresentation, which must not be null.
                if (null != rval && rval.Width == NextGenRepresentation.thumbnailWidth && rval.Height == NextGenRepresentation.thumbnailHeight)
                {
                    int width = rval.Width;
                    int height = rval.Height;
                    try
                    {
                        // The pixels are packed to RGB565 whatever the bitmap's own format (16-bit
                        // bitmaps cannot be locked under libgdiplus).
                        ushort[] pixels = Utilities.BitmapUtilities.ToRGB565(rval);
                        // The translation has been problematic for quite some time in the historical code.....
                        // Though we may be able to directly unravel what appears to be the algorithm in
                        // CIRITaskOnethreaded::TranslateThumbnail( ... ) I'll switch on the basis of
                        // rval.Orientation to accomodate this historical code further.
                        ushort col;
                        // The writer writes into the existing payload array and does not grow it,
                        // so width x height x 2 bytes must fit within _imagePayload.
                        Utilities.EndianBinaryWriter writer = new Utilities.EndianBinaryWriter(new MemoryStream(_imagePayload));
                        // Pixels are written little-endian even though Save turns on big-endian
                        // for the header.
                        writer.LittleEndian = true;
                        switch ((int)NextGenRepresentation.thumbnailOrientation)
                        {
                            // Orientation 0 copies each row in order.
                            case 0:
                                for (int jj = 0; jj < height; jj++)
                                {
                                    int rowStart = jj * width;
                                    for (int ii = 0; ii < width; ii++)
                                    {
                                        col = pixels[rowStart + ii];
                                        // A zero pixel is written as 128, so black pixels never
                                        // reach the stored payload.
                                        if (0 == col)// defect in existing firmware
                                        {
                                            col = 128;  // defect in existing firmware
                                        }
                                        writer.Write((ushort)col);
                                    }
                                }
                                break;
                            // Orientation 1 rotates the image: each source column is written as
                            // one output row, from the bottom pixel to the top.
                            case 1:
                                {
                                    int oldWidth, oldHeight;
                                    oldWidth = width;
                                    oldHeight = height;
                                    width = oldHeight;
                                    height = oldWidth;
                                    for (int xx = 0; xx < oldWidth; xx++)
                                    {
                                        for (int yy = oldHeight - 1; yy >= 0; yy--)
                                        {
                                            int index = (yy * oldWidth + xx);
                                            col = pixels[index];
                                            if (0 == col)// defect in existing firmware
                                            {
                                                col = 128;  // defect in existing firmware
                                            }
                                            writer.Write(col);
                                        }
                                    }
                                }
                                break;
                        }
                    }
                    catch
                    {
                    }
                }
            }
        }

        /// <summary>
        /// 
        /// </summary>
        public Size Size
        {
            get { return new Size(NextGenRepresentation.thumbnailWidth, NextGenRepresentation.thumbnailHeight); }
        }
        /// <summary>
        /// 
        /// </summary>
        /// <param name="versionDesired"></param>
        /// <returns></returns>
        public bool Init(int versionDesired, TI_FAMILY cameraFamily)
        {
            THUMBNAIL_DATA_HEADER_V1 backwardsCompatible;
            backwardsCompatible = new THUMBNAIL_DATA_HEADER_V1();
            backwardsCompatible.version = 1;
            backwardsCompatible.dataIsInBigEndianFormat = 0;
            backwardsCompatible.thumbnailGenerator = 1;
            backwardsCompatible.thumbnailDataFormat = 1;
            backwardsCompatible.thumbnailWidth = 80;
            backwardsCompatible.thumbnailHeight = 60;
            backwardsCompatible.cameraFamily = (int)cameraFamily;
            backwardsCompatible.cameraCalibrationMethod = 20090601;
            backwardsCompatible.irDataWidth = 320;
            backwardsCompatible.irDataHeight = 240;
            backwardsCompatible.vlDataWidth = 640;
            backwardsCompatible.vlDataHeight = 480;
            // 80 x 60 x 2 = 9600 bytes, one 16-bit pixel for each position.
            this._imagePayload = new byte[backwardsCompatible.thumbnailWidth * backwardsCompatible.thumbnailHeight * 2];
            backwardsCompatible.structSize = (UInt32)System.Runtime.InteropServices.Marshal.SizeOf<THUMBNAIL_DATA_HEADER_V1>(backwardsCompatible);
            // structSize counts the header and the payload together, for example 9600 plus the
            // size of the header.
            backwardsCompatible.structSize += (UInt32)_imagePayload.Length;
            this._record = backwardsCompatible;
            return _record != null;
        }
    }
}
