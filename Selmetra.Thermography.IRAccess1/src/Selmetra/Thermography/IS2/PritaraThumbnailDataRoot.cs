/*
 * Exposes an IS2 thumbnail as a header of 32-bit words plus 16-bit RGB565 pixels, and converts
 * between that layout and System.Drawing bitmaps. The header comes from a separate block once
 * SetThumbnailImage has built one; otherwise it comes from the start of the IS2 data, where loaded
 * data keeps it in front of the pixels. The getters return zero or the original orientation unless
 * the header's first word is version 4. SetThumbnailImageBlobPtr refuses to write without such a
 * header, so SetThumbnailImage writes the header before copying pixels. PritaraThumbnailData_V4
 * adds loading, validation, endian swapping and writing to a stream.
 */
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.Windows.Forms;
using System.ComponentModel;

using ClrMarshal;
using Selmetra.Thermography.IRAccess;
using Selmetra.Thermography.IRData;
using Selmetra.Thermography.LibSupport1;

namespace Selmetra.Thermography.IS2
{
    internal abstract partial class PritaraThumbnailDataRoot : IS2DataProxy,
        Selmetra.Thermography.IRData.IThumbnailImageData
    {
        /// <summary>
        /// Both handles start empty, so header reads fall back to the start of the IS2 data until
        /// SetThumbnailImage allocates a separate header block.
        /// </summary>
        public PritaraThumbnailDataRoot(IS2DataHost dataHost, TI_FAMILY tiDeviceFamily, MemoryBlockHandle data) : base(dataHost, tiDeviceFamily, data)
        {
            m_thumbnailDataHeader = new MemoryBlockHandle();
            m_thumbnailDataRotated = new MemoryBlockHandle();
        }

        protected const int ERROR_SUCCESS = 0;
        protected const int ERROR_NOT_ENOUGH_MEMORY = 8;
        protected const int ERROR_INVALID_PARAMETER = 87;
        protected const int ERROR_INVALID_STATE = 5023;

        /// <summary>
        /// Version 4 is the only header version any method here accepts; the header is 56 bytes,
        /// fourteen 32-bit words.
        /// </summary>
        protected const int THUMBNAIL_DATA_HEADER_VERSION = 4;
        protected const int THUMBNAIL_DATA_HEADER_SIZE = 56;
        protected const int TI_IMG_BLOB_FORMAT_16BPP_RGB565 = 1;

        /// <summary>
        /// Byte offset from the start of the IS2 data to the first pixel. It is set to the header
        /// size on load and back to zero whenever the data is released, so pixels written after a
        /// reallocation start at the beginning of the new block.
        /// </summary>
        protected uint m_thumbnailDataBlobOffset;
        /// <summary>
        /// When this holds a block, GetThumbnailDataHeader_b reads the header from it instead of
        /// from the IS2 data; SetThumbnailImage replaces it with a fresh 56-byte block each time.
        /// </summary>
        protected readonly MemoryBlockHandle m_thumbnailDataHeader;
        /// <summary>
        /// Only created here and disposed in Dispose; no method in this class reads or writes its
        /// contents.
        /// </summary>
        protected readonly MemoryBlockHandle m_thumbnailDataRotated;

        // Thumbnail header fields, as 32-bit words:
        //  [0] version, [1] size, [2] reserved0, [4] blob format, [5] width, [6] height, [7] data orientation

        //-----------------------------------------------------------------
        // Obtain the thumbnail image data description
        public virtual unsafe bool IsInitialized()
        {
            // Initialized means a version-4 header can be found and pixel data is present; a
            // header alone is not enough.
            int* pThumbnailDataHeader = (int*)GetThumbnailDataHeader_b();
            return (
                (null != pThumbnailDataHeader) &&
                (THUMBNAIL_DATA_HEADER_VERSION == pThumbnailDataHeader[0]) &&
                (null != GetIS2DataPtr())
                );
        }

        public virtual unsafe DATA_ORIENT GetThumbnailOrientation()
        {
            int* pThumbnailDataHeader = (int*)GetThumbnailDataHeader_b();
            DATA_ORIENT tiDataOrientation = DATA_ORIENT.DATA_ORIENT_ORIGINAL;
            if (
                (null != pThumbnailDataHeader) &&
                (THUMBNAIL_DATA_HEADER_VERSION == pThumbnailDataHeader[0]))
            {
                // Word 7 is cast straight to DATA_ORIENT with no range check.
                tiDataOrientation = (DATA_ORIENT)pThumbnailDataHeader[7];
            }
            return (tiDataOrientation);
        }

        public virtual unsafe UInt16 GetThumbnailImageWidth()
        {
            int* pThumbnailDataHeader = (int*)GetThumbnailDataHeader_b();
            UInt16 u16Width = 0;
            if (
                (null != pThumbnailDataHeader) &&
                (THUMBNAIL_DATA_HEADER_VERSION == pThumbnailDataHeader[0]))
            {
                // Width and height are truncated to 16 bits, so a stored 70000 would read as 4464.
                u16Width = (UInt16)(pThumbnailDataHeader[5]);
            }
            return (u16Width);
        }

        public virtual unsafe UInt16 GetThumbnailImageHeight()
        {
            int* pThumbnailDataHeader = (int*)GetThumbnailDataHeader_b();
            UInt16 u16Height = 0;
            if (
                (null != pThumbnailDataHeader) &&
                (THUMBNAIL_DATA_HEADER_VERSION == pThumbnailDataHeader[0]))
            {
                u16Height = (UInt16)(pThumbnailDataHeader[6]);
            }
            return (u16Height);
        }

        public virtual unsafe int GetThumbnailImageBlobFormat()
        {
            int* pThumbnailDataHeader = (int*)GetThumbnailDataHeader_b();
            int tiBlobFormat = 0;
            if (
                (null != pThumbnailDataHeader) &&
                (THUMBNAIL_DATA_HEADER_VERSION == pThumbnailDataHeader[0]))
            {
                tiBlobFormat = pThumbnailDataHeader[4];
            }
            return (tiBlobFormat);
        }

        //-----------------------------------------------------------------
        // Obtain the thumbnail image and description

        public virtual unsafe Bitmap GetThumbnailImage()
        {
            Bitmap thumbnail;

            using (BitmapHandle outbtmp = new BitmapHandle())
            {
                PixelFormat tiOutPixFormat = PixelFormat.Format32bppArgb;
                int width = GetThumbnailImageWidth();
                int height = GetThumbnailImageHeight();
                DATA_ORIENT tiTnOrient = GetThumbnailOrientation();

                // Width, height and format read as zero when the header is absent or its version
                // is not 4, so the placeholder path is also taken then, with a 1x1 placeholder.
                if (GetThumbnailImageBlobFormat() != TI_IMG_BLOB_FORMAT_16BPP_RGB565)
                {
                    // Unsupported blob formats yield a solid placeholder image
                    using (GraphicsHandle gfx = new GraphicsHandle())
                    {
                        try
                        {
                            // Math.Max keeps the placeholder at least 1x1, since a Bitmap cannot
                            // be created with a zero dimension.
                            outbtmp.reset(new Bitmap(Math.Max(width, 1), Math.Max(height, 1), PixelFormat.Format32bppArgb));
                        }
                        catch (OutOfMemoryException)
                        {
                            outbtmp.reset(null);
                        }

                        gfx.reset(Graphics.FromImage(outbtmp.PeekBitmap()));
                        using (BrushHandle txtblk = new BrushHandle())
                        {
                            txtblk.reset(new SolidBrush(Color.ForestGreen));
                            // The fill covers the whole bitmap in one solid colour, giving a
                            // visible placeholder for formats that are not decoded.
                            gfx.op_MemberSelection().FillRectangle(txtblk.get(), 0, 0, outbtmp.PeekBitmap().Width, outbtmp.PeekBitmap().Height);
                            txtblk.reset(null);
                            gfx.reset(null);
                        }
                    }
                }
                else
                {
                    // Pixels start m_thumbnailDataBlobOffset bytes into the IS2 data, which for
                    // loaded data is just past the embedded 56-byte header.
                    byte* pThumbnailBits = (byte*)GetIS2DataPtr() + m_thumbnailDataBlobOffset;

                    // Only the original orientation is decoded; for any other orientation no
                    // bitmap is built here before release.
                    if (tiTnOrient == DATA_ORIENT.DATA_ORIENT_ORIGINAL)
                    {
                        using (BitmapDataHandle bmpData = new BitmapDataHandle())
                        {
                            bmpData.reset(new BitmapData());

                            try
                            {
                                outbtmp.reset(new Bitmap(width, height, tiOutPixFormat));
                            }
                            catch (OutOfMemoryException)
                            {
                                outbtmp.reset(null);
                            }

                            Rectangle lockBitmap = new Rectangle(0, 0, width, height);
                            // Rows of a 32bpp bitmap are always a multiple of 4 bytes, so im can
                            // run on contiguously from the end of one row to the start of the
                            // next.
                            outbtmp.op_MemberSelection().LockBits(lockBitmap, ImageLockMode.ReadWrite, tiOutPixFormat, bmpData.get());
                            byte* im = (byte*)bmpData.op_MemberSelection().Scan0.ToPointer();

                            if (0 < height)
                            {
                                // Source rows are packed with no padding at 2 bytes per pixel; for
                                // width 80 each row advances 160 bytes.
                                int tiRowAdv = width * 2;
                                int numRows = height;
                                // These do-while loops run at least once, which is why each is
                                // guarded by a positive count first.
                                do
                                {
                                    if (0 < width)
                                    {
                                        UInt16* original = (UInt16*)pThumbnailBits;
                                        int numCols = width;

                                        byte bpp565MsbG, bpp565MsbR, bpp565LsbB;
                                        UInt16 bpp565;

                                        do
                                        {
                                            // Each RGB565 word becomes four bytes in
                                            // Format32bppArgb memory order (blue, green, red,
                                            // alpha); for example 0xF800 gives 00 00 F8 FF and
                                            // 0x07E0 gives 00 FC 00 FF.
                                            bpp565 = *original++;

                                            // The top five bits go to the third byte written, the
                                            // middle six to the second and the low five to the
                                            // first, each shifted to the top of its byte with the
                                            // low bits left zero.
                                            bpp565MsbG = (byte)(bpp565 >> 8 & 0xf8);
                                            bpp565MsbR = (byte)(bpp565 >> 3 & 0xfc);
                                            bpp565LsbB = (byte)(bpp565 << 3 & 0xf8);

                                            *im++ = bpp565LsbB;
                                            *im++ = bpp565MsbR;
                                            *im++ = bpp565MsbG;
                                            *im++ = 0xff;

                                        } while (0 < --numCols);
                                    }

                                    // pThumbnailBits is advanced by whole rows rather than through
                                    // original, so each row starts at a fixed boundary in the
                                    // source.
                                    pThumbnailBits += tiRowAdv;

                                } while (0 < --numRows);
                            }

                            //The source bitmap is locked into system memory
                            outbtmp.op_MemberSelection().UnlockBits(bmpData.get());
                        }
                    }
                }

                // Whatever bitmap outbtmp holds at this point is taken out with release and
                // returned to the caller.
                thumbnail = outbtmp.release();
            }

            return thumbnail;
        }

        //-------------------------------------------------------------
        // Set the thumbnail image data

        public virtual unsafe int SetThumbnailImageBlobPtr(void* thumbnailBlobPtr, UInt32 stride, UInt32 blobSizeBytes)
        {
            {
                // Precondition: a version-4 header must already exist, either in the separate
                // block or at the start of the IS2 data; otherwise nothing is changed.
                int* pThumbnailDataHeader = (int*)GetThumbnailDataHeader_b();
                if (
                    (null == pThumbnailDataHeader) ||
                    (THUMBNAIL_DATA_HEADER_VERSION != pThumbnailDataHeader[0]))
                {
                    return ERROR_INVALID_STATE;
                }
            }

            // A null pointer with size zero clears the pixel data and offset; a null pointer with
            // a non-zero size is rejected.
            if (null == thumbnailBlobPtr)
            {
                if (blobSizeBytes != 0)
                {
                    return ERROR_INVALID_PARAMETER;
                }
                ReleaseIS2Data();
                m_thumbnailDataBlobOffset = 0;
                return ERROR_SUCCESS;
            }

            // A non-null pointer with zero size falls through to ERROR_INVALID_PARAMETER at the
            // end.
            if (blobSizeBytes != 0)
            {
                // A new block is allocated when no data exists yet or the stored block is too small
                // for the pixels; otherwise existing data is written into in place.
                if ((null != GetIS2DataPtr()) &&
                    ((long)GetIS2DataSizeBytes() < (long)m_thumbnailDataBlobOffset + (long)GetThumbnailImageWidth() * GetThumbnailImageHeight() * 2))
                {
                    // Required size is offset plus width*height*2, computed as long. With offset
                    // 56 and a 100x75 header that is 15056 bytes. A smaller existing block is
                    // dropped and the offset reset to zero.
                    ReleaseIS2Data();
                    m_thumbnailDataBlobOffset = 0;
                }
                // A new block is sized from blobSizeBytes, not from the header dimensions; an
                // allocation failure returns ERROR_NOT_ENOUGH_MEMORY.
                if ((null == GetIS2DataPtr()) && (null == AllocateIS2DataBlock(blobSizeBytes)))
                {
                    return ERROR_NOT_ENOUGH_MEMORY;
                }

                {
                    int width = GetThumbnailImageWidth();
                    int height = GetThumbnailImageHeight();
                    DATA_ORIENT tiTnOrient = GetThumbnailOrientation();

                    // Width, height, format and orientation come from the header, not the
                    // arguments. Pixels are copied only for RGB565 in original orientation, yet
                    // success is returned in every case past this point.
                    if (GetThumbnailImageBlobFormat() == TI_IMG_BLOB_FORMAT_16BPP_RGB565)
                    {
                        byte* datPtr = (byte*)GetIS2DataPtr();
                        if (tiTnOrient == DATA_ORIENT.DATA_ORIENT_ORIGINAL)
                        {
                            // Destination rows are packed back-to-back at 2 bytes per pixel,
                            // dropping any padding in the source stride.
                            UInt16* dstPtr = (UInt16*)(datPtr + m_thumbnailDataBlobOffset);

                            if (0 < height)
                            {
                                UInt32 rowAbsOffset = 0;
                                UInt16* rowBlobPtr;

                                int rowCount = height;
                                do
                                {
                                    if (0 < width)
                                    {
                                        // Rounding the row offset down to an even number keeps the
                                        // read 16-bit aligned; with stride 7, row 1 starts at byte
                                        // 6 rather than 7.
                                        rowBlobPtr = (UInt16*)((byte*)thumbnailBlobPtr + rowAbsOffset / 2 * 2);

                                        int colCount = width;
                                        do
                                        {
                                            *dstPtr++ = *rowBlobPtr++;
                                        } while (0 < --colCount);
                                    }

                                    // The source advances by the caller's stride per row, e.g. 204
                                    // bytes for a 101-pixel-wide RGB565 bitmap whose rows are
                                    // padded to a multiple of 4.
                                    rowAbsOffset += stride;
                                } while (0 < --rowCount);
                            }
                        }
                    }

                    return ERROR_SUCCESS;
                }
            }

            return ERROR_INVALID_PARAMETER;
        }

        public virtual unsafe int SetThumbnailImage(Bitmap bmp)
        {
            // A null bitmap clears the pixel data and offset, but leaves any separate header block
            // in place.
            if (null == bmp)
            {
                ReleaseIS2Data();
                m_thumbnailDataBlobOffset = 0;
                return ERROR_SUCCESS;
            }

            int* thumbnailDataHeader;
            int setErr = ERROR_SUCCESS;

            // A fresh 56-byte header block replaces any previous one and becomes the source
            // GetThumbnailDataHeader_b reads from.
            m_thumbnailDataHeader.reset(MemoryBlock.New((UInt32)THUMBNAIL_DATA_HEADER_SIZE));
            using (BitmapHandle tnSink = new BitmapHandle())
            {
                bool bTnSinkModified = false;
                thumbnailDataHeader = (int*)GetThumbnailDataHeader_b();

                // RGB565 input is used as is. Any other format is drawn into a new RGB565 copy of
                // the same size, and bTnSinkModified records that the copy was made here.
                if (PixelFormat.Format16bppRgb565 == bmp.PixelFormat)
                {
                    tnSink.reset(bmp);
                }
                else
                {
                    //the incoming image is copied into our own memory as a bitmap of the appropriate format
                    using (BitmapHandle swapBmp = new BitmapHandle())
                    {
                        try
                        {
                            swapBmp.reset(new Bitmap(bmp.Width, bmp.Height, PixelFormat.Format16bppRgb565));
                        }
                        catch (OutOfMemoryException)
                        {
                            swapBmp.reset(null);
                        }

                        using (GraphicsHandle gfx = new GraphicsHandle())
                        {
                            gfx.reset(Graphics.FromImage(swapBmp.PeekBitmap()));
                            if (null != gfx.GetHandle())
                            {
                                // DrawImage is skipped when no Graphics object is held, leaving
                                // the copy undrawn.
                                gfx.op_MemberSelection().DrawImage(bmp, 0, 0);
                            }
                            gfx.reset(null);

                            tnSink.reset(swapBmp.release());
                            bTnSinkModified = true;
                        }
                    }
                }

                {
                    Rectangle rimage = new Rectangle(0, 0, tnSink.op_MemberSelection().Width, tnSink.op_MemberSelection().Height);
                    // The header's width and height are taken from the locked data, and the lock
                    // is held until the pixels have been copied.
                    BitmapData bmpData = tnSink.op_MemberSelection().LockBits(rimage, ImageLockMode.ReadOnly, tnSink.op_MemberSelection().PixelFormat);

                    // The version word is written as the version the getters and
                    // SetThumbnailImageBlobPtr require.
                    thumbnailDataHeader[0] = THUMBNAIL_DATA_HEADER_VERSION;
                    thumbnailDataHeader[1] = THUMBNAIL_DATA_HEADER_SIZE;
                    thumbnailDataHeader[2] = 0;
                    // Words 3, 8 and 9 get fixed values; word 8 must be 4 for IsLoadedDataValid to
                    // accept the data.
                    thumbnailDataHeader[3] = 2;
                    thumbnailDataHeader[4] = TI_IMG_BLOB_FORMAT_16BPP_RGB565;
                    thumbnailDataHeader[5] = bmpData.Width;
                    thumbnailDataHeader[6] = bmpData.Height;
                    thumbnailDataHeader[7] = (int)DATA_ORIENT.DATA_ORIENT_ORIGINAL;
                    thumbnailDataHeader[8] = 4;
                    thumbnailDataHeader[9] = 16;
                    thumbnailDataHeader[10] = 0;
                    thumbnailDataHeader[11] = 0;
                    thumbnailDataHeader[12] = 0;
                    thumbnailDataHeader[13] = 0;

                    // Only a positive stride is passed on; otherwise no pixels are copied and
                    // setErr stays ERROR_SUCCESS.
                    if (0 < bmpData.Stride)
                    {
                        IntPtr scan0_Ptr = bmpData.Scan0;

                        {
                            byte* bPtr = (byte*)scan0_Ptr.ToPointer();
                            // The header is complete at this point, which SetThumbnailImageBlobPtr
                            // checks before copying. The size passed is stride times height, e.g.
                            // 204 * 50 = 10200 bytes for a 101x50 image.
                            setErr = SetThumbnailImageBlobPtr(
                                (void*)bPtr,
                                (UInt32)(Math.Abs(bmpData.Stride)),
                                (UInt32)(Math.Abs(bmpData.Stride) * bmpData.Height));
                        }
                    }

                    tnSink.op_MemberSelection().UnlockBits(bmpData);

                    // Handling differs by origin: the converted copy made here is reset away,
                    // while the caller's bitmap is released from tnSink rather than reset.
                    if (bTnSinkModified)
                    {
                        tnSink.reset(null);
                    }
                    else
                    {
                        tnSink.release();
                    }
                }
            }
            return setErr;
        }

        protected unsafe void* GetThumbnailDataHeader_b()
        {
            void* pThumbnailDataHeader;

            // A separate header block, when present, takes priority; without one the header is
            // taken to sit at the start of the IS2 data.
            if (null != m_thumbnailDataHeader.GetBlock())
            {
                pThumbnailDataHeader = m_thumbnailDataHeader.op_MemberSelection().GetMemoryPtrDirect();
            }
            else
            {
                pThumbnailDataHeader = (void*)(GetIS2DataPtr());
            }

            return (pThumbnailDataHeader);
        }

        //-------------------------------------------------------------
        protected override void Dispose(bool disposing)
        {
            // Nested finally blocks keep the rotated and header blocks disposed even if the base
            // disposal throws, and the header block even if the rotated one throws.
            if (disposing)
            {
                try
                {
                    base.Dispose(true);
                }
                finally
                {
                    try
                    {
                        m_thumbnailDataRotated.Dispose();
                    }
                    finally
                    {
                        m_thumbnailDataHeader.Dispose();
                    }
                }
            }
            else
            {
                // On the non-disposing path only the base class is called; the handle fields are
                // left alone.
                base.Dispose(false);
            }
        }
    }

    internal class PritaraThumbnailData_V4 : PritaraThumbnailDataRoot
    {
        //-------------------------------------------------------------
        //  CONSTRUCTOR
        public PritaraThumbnailData_V4(
            IS2DataHost dataHost,
            TI_FAMILY tiDeviceFamily,
            MemoryBlockHandle thumbnailData)
            : base(dataHost, tiDeviceFamily, thumbnailData)
        {
        }

        //-------------------------------------------------------------
        // Encapsulation actions
        //-------------------------------------------------------------
        public override unsafe int LoadFromTopLevelData(
            MemoryBlockHandle data,
            bool reload,
            ref int err)
        {
            // m_dataHost is cast to DataSegment, so this class works only with a DataSegment host.
            DataSegment DatSeg = (DataSegment)m_dataHost;

            // When no IS2 data is held yet, the given block is taken out of data with release and
            // cached on the host, with its offset and cookie reset to zero.
            if (null == GetIS2DataPtr())
            {
                DatSeg.m_cachedData.reset(data.release());
                DatSeg.m_cachedDataOffset = 0;
                DatSeg.m_cachedDataCookie = 0;
            }

            // Loaded data keeps the 56-byte header in front of the pixels, so the pixel offset is
            // set to the header size before validation uses it.
            m_thumbnailDataBlobOffset = (uint)THUMBNAIL_DATA_HEADER_SIZE;
            // On success this returns the data size in bytes and sets err; on failure it returns
            // -1 and leaves err unchanged.
            if (IsLoadedDataValid())
            {
                err = ERROR_SUCCESS;
                return ((int)GetIS2DataSizeBytes());
            }
            return (-1);
        }

        public override unsafe int SerializeToFile(
            BufferedIO outStream,
            int outStreamOffset,
            ref int err)
        {
            if ((null != outStream) && (0 <= outStreamOffset))
            {
                if (IsInitialized())
                {
                    // The whole IS2 data is written, including the header when it is embedded. The
                    // method returns the byte count on success and -1 otherwise, with err set in
                    // every case.
                    int outCount = (int)GetIS2DataSizeBytes();
                    int IOErr = outStream.Write(GetIS2DataPtr(), outCount, outStreamOffset, true);
                    err = IOErr;
                    return ((IOErr == ERROR_SUCCESS) ? outCount : -1);
                }
                err = ERROR_INVALID_STATE;
                return (-1);
            }
            err = ERROR_INVALID_PARAMETER;
            return (-1);
        }

        protected override unsafe bool ChangeEndianess(IO_STAGE ioStage)
        {
            DataSerializer serializer = ((DataSegment)m_dataHost).GetLoader().GetDataSerializer();

            // Only the separate header block is swapped, as fourteen 4-byte words; the RGB565
            // pixels are not touched here.
            if (serializer.IsLittleEndianSerializer() && (null != m_thumbnailDataHeader.GetBlock()))
            {
                if (
                    (serializer.IsLittleEndianSerializer() != DataSerializer.IsLittleEndianPlatform()) &&
                    (4 == GetIS2DataEmbeddedVersion()))
                {
                    DataSerializer.ChangeEndianess(m_thumbnailDataHeader.op_MemberSelection().GetMemoryPtrDirect(), (UInt32)(THUMBNAIL_DATA_HEADER_SIZE / 4), 4u);
                }
                // True is returned whenever the serializer is little-endian and a header block
                // exists, whether or not a swap was needed.
                return (true);
            }
            return (false);
        }

        protected override unsafe bool IsLoadedDataValid()
        {
            int* pThumbnailDataHeader = (int*)GetThumbnailDataHeader_b();

            bool bIsValid = false;

            // Checks run in order: header found, data at least 56 bytes, version 4 both in the
            // header and embedded, non-zero width and height, word 8 equal to 4, word 2 zero, and
            // room for all pixels. The room check widens 16-bit width and height to long, so for
            // 80x60 with offset 56 the data must hold at least 9656 bytes.
            if ((null != pThumbnailDataHeader) &&
                ((long)GetIS2DataSizeBytes() >= THUMBNAIL_DATA_HEADER_SIZE) &&
                (THUMBNAIL_DATA_HEADER_VERSION == pThumbnailDataHeader[0]) &&
                (GetIS2DataEmbeddedVersion() == 4) &&
                (pThumbnailDataHeader[5] != 0) &&
                (pThumbnailDataHeader[6] != 0) &&
                (pThumbnailDataHeader[8] == 4) &&
                (pThumbnailDataHeader[2] == 0) &&
                (((long)(UInt16)pThumbnailDataHeader[5] * (UInt16)pThumbnailDataHeader[6] * 2 + m_thumbnailDataBlobOffset) <= (long)GetIS2DataSizeBytes())
                )
            {
                bIsValid = true;
            }

            return (bIsValid);
        }
    }
}
