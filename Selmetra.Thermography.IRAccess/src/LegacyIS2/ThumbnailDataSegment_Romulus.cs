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
    public class ThumbnailDataSegment_Romulus : DataSegment
    {
        private object _record; // contains an iS2 compliant header for some version of thumbnail data in an is2 stream
        private byte[] _imagePayload; // contains the encoded thumbnail image
        private Selmetra.Thermography.IRAccess.ProtocolBuffers.THUMBNAIL_DATA_HEADER_VGPB _convertedRecord;

        /// <summary>
        /// Default constructor intializes a thumbnail record
        /// </summary>
        public ThumbnailDataSegment_Romulus()
            : base(SegmentTypes.ST_THUMBNAILIMAGE)
        {
        }

        /// <summary>
        /// Destructor should simply cause the garbage collection process to dispose of the heap allocated memory
        /// for arrays and any other managed memory references
        /// </summary>
        ~ThumbnailDataSegment_Romulus()
        {
        }

        /// <summary>
        /// Returns true if our data segment has been initialized with valid contextual data
        /// </summary>
        override public bool Initialized
        {
            get { return (null != _cachedData); }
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
            /// There are many versions of the THUMBNAIL_DATA_HEADER.... We'll update the in memory representation
            /// to have major version V, minor version N as we find them
            int structSize = 0;
            // V3 is tried before V2; the V3 read is taken unless it fails or its version field is 2.
            object consensusCheck = DataSegment.RawDeserialize(segmentData, 0, typeof(THUMBNAIL_DATA_HEADER_V3));
            if (null != consensusCheck && ((THUMBNAIL_DATA_HEADER_V3)consensusCheck).version != 2)
            {
                structSize = System.Runtime.InteropServices.Marshal.SizeOf(typeof(THUMBNAIL_DATA_HEADER_V3));
            }
            else
            {
                consensusCheck = DataSegment.RawDeserialize(segmentData, 0, typeof(THUMBNAIL_DATA_HEADER_V2));
                if (null != consensusCheck)
                {
                    structSize = System.Runtime.InteropServices.Marshal.SizeOf(typeof(THUMBNAIL_DATA_HEADER_V2));
                }
                else
                {
                    // When neither header can be read, -1 is returned and the payload, record and
                    // cached data are left as they were.
                    return -1;
                }
            }

            /// What remains of the segment payload is the thumbnail image
            Utilities.EndianBinaryReader reader = new Utilities.EndianBinaryReader(segmentData);
            reader.BaseStream.Seek(structSize, SeekOrigin.Begin);
            try
            {
                Stream inputStream = reader.BaseStream;
                // A segment shorter than the header makes this length negative, and the exception
                // is swallowed, so _imagePayload is not replaced.
                _imagePayload = new byte[segmentData.Length - structSize];
                inputStream.Read(_imagePayload, 0, _imagePayload.Length);
            }
            catch (System.Exception)
            {
            }

            _record = consensusCheck;
            // The caller's array is kept without a copy, so changes made to it later also show up
            // here.
            _cachedData = segmentData;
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
            BinaryWriter writer = writerParam as BinaryWriter;
            long startFPosn = writer.BaseStream.Position;
            // The record is written back in whatever version was loaded or built by Init, so the
            // version is kept on a round trip.
            byte[] bytesOfIS2HeaderversionNRecord = DataSegment.RawSerialize(_record);
            writer.Write(bytesOfIS2HeaderversionNRecord);
            writer.Write(_imagePayload);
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
                //avoid repeatedly conversion after the first time.
                if (_convertedRecord == null)
                {
                    /// don't bother to unpack a new protocol buffer header structure if the structure has already been built
                    try
                    {
                        // The casts go from V3 to V2, in the same order as Load; if both fail,
                        // null is cached and the next read tries again.
                        THUMBNAIL_DATA_HEADER_V3 ver3headerBody = (THUMBNAIL_DATA_HEADER_V3)_record;
                        _convertedRecord = ver3headerBody.NextGenRepresentation;
                    }
                    catch
                    {
                        try
                        {
                            THUMBNAIL_DATA_HEADER_V2 ver2headerBody = (THUMBNAIL_DATA_HEADER_V2)_record;
                            _convertedRecord = ver2headerBody.NextGenRepresentation;
                        }
                        catch
                        {
                            _convertedRecord = null;
                        }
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
            get
            {
                // BLOB representation of the payload
                return _imagePayload;
            }
        }

        /// <summary>
        /// A Bitmap representation is available as too
        /// </summary>
        unsafe public System.Drawing.Image PayloadImage
        {
            get
            {
                // Bitmap form of the payload data
                return Image.FromStream(new MemoryStream(PayloadData));
            }
            set
            {
                Bitmap inValue = (Bitmap)value;
                // Only an image that matches the header's width and height is accepted, and
                // NextGenRepresentation must not be null.
                if (null != inValue && inValue.Width == NextGenRepresentation.thumbnailWidth && inValue.Height == NextGenRepresentation.thumbnailHeight)
                {
                    int width = inValue.Width;
                    int height = inValue.Height;
                    try
                    {
                        // The pixels are packed to RGB565 whatever the bitmap's own format (16-bit
                        // bitmaps cannot be locked under libgdiplus).
                        ushort[] pixels = Utilities.BitmapUtilities.ToRGB565(inValue);
                        // The translation has been problematic for quite some time in the historical code.....
                        // Though we may be able to directly unravel what appears to be the algorithm in
                        // CIRITaskOnethreaded::TranslateThumbnail( ... ) I'll switch on the basis of
                        // rval.Orientation to accomodate this historical code further.
                        ushort col;
                        // This writes over the existing payload in place. An encoded payload
                        // shorter than width x height x 2 makes the write throw, and that
                        // exception is swallowed.
                        Utilities.EndianBinaryWriter writer = new Utilities.EndianBinaryWriter(new MemoryStream(_imagePayload));
                        writer.LittleEndian = true;
                        // Only orientations 0 and 1 are handled. Any other value leaves the
                        // payload as it was.
                        switch ((int)NextGenRepresentation.thumbnailOrientation)
                        {
                            case 0:
                                for (int jj = 0; jj < height; jj++)
                                {
                                    int rowStart = jj * width;
                                    for (int ii = 0; ii < width; ii++)
                                    {
                                        col = pixels[rowStart + ii];
                                        if (0 == col)// defect in existing firmware
                                        {
                                            col = 128;  // defect in existing firmware
                                        }
                                        writer.Write((ushort)col);
                                    }
                                }
                                break;
                            // Each source column becomes one output row, read from the bottom up.
                            // Swapping width and height only changes local variables.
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
        /// <param name="cameraFamily"></param>
        /// <returns></returns>
        public bool Init(int versionDesired, TI_FAMILY cameraFamily)
        {
            // Any version other than 2 gets a V3 header. The V2 branch also writes version 3 into
            // its header.
            if (versionDesired != 2)
            {
                THUMBNAIL_DATA_HEADER_V3 latestVersion;
                latestVersion = new THUMBNAIL_DATA_HEADER_V3();
                latestVersion.version = 3;
                latestVersion.dataIsInBigEndianFormat = 1;
                latestVersion.thumbnailGenerator = 2;
                latestVersion.thumbnailDataFormat = 1;
                latestVersion.thumbnailWidth = 240;
                latestVersion.thumbnailHeight = 320;
                latestVersion.thumbnailOrientation = 0;
                latestVersion.cameraFamily = (int)cameraFamily;
                latestVersion.cameraCalibrationMethod = 6;
                latestVersion.irDataWidth = 120;
                latestVersion.irDataHeight = 160;
                latestVersion.vlDataWidth = 1200;
                latestVersion.vlDataHeight = 1600;
                // 240 x 320 x 2 = 153600 bytes for the payload.
                this._imagePayload = new byte[latestVersion.thumbnailWidth * latestVersion.thumbnailHeight * 2];
                // structSize counts both the header and the payload.
                latestVersion.structSize = (UInt32)(System.Runtime.InteropServices.Marshal.SizeOf<THUMBNAIL_DATA_HEADER_V3>(latestVersion) + _imagePayload.Length);
                this._record = latestVersion;
            }
            else
            {
                THUMBNAIL_DATA_HEADER_V2 backwardsCompatible;
                backwardsCompatible = new THUMBNAIL_DATA_HEADER_V2();
                backwardsCompatible.version = 3;
                backwardsCompatible.dataIsInBigEndianFormat = 1;
                backwardsCompatible.thumbnailGenerator = 2;
                backwardsCompatible.thumbnailDataFormat = 1;
                backwardsCompatible.thumbnailWidth = 240;
                backwardsCompatible.thumbnailHeight = 320;
                backwardsCompatible.cameraFamily = (int)cameraFamily;
                backwardsCompatible.cameraCalibrationMethod = 6;
                backwardsCompatible.irDataWidth = 120;
                backwardsCompatible.irDataHeight = 160;
                backwardsCompatible.vlDataWidth = 1200;
                backwardsCompatible.vlDataHeight = 1600;
                this._imagePayload = new byte[backwardsCompatible.thumbnailWidth * backwardsCompatible.thumbnailHeight * 2];
                backwardsCompatible.structSize = (UInt32)(System.Runtime.InteropServices.Marshal.SizeOf<THUMBNAIL_DATA_HEADER_V2>(backwardsCompatible) + _imagePayload.Length);
                this._record = backwardsCompatible;
            }
            return _record != null;
        }
    }
}
