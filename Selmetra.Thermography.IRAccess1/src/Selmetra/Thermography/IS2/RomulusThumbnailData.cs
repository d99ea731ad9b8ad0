/*
 * Reads a thumbnail image stored in IS2 data into a Bitmap, and replaces it from a Bitmap or from
 * a raw RGB565 pixel blob. The header comes from the object's own header block when one exists,
 * and otherwise from the start of the IS2 data. Its version field, 2 or 3, selects which header
 * layout is read. GetThumbnailImage copies the pixels found m_thumbnailDataBlobOffset bytes into
 * the IS2 data into a new RGB565 bitmap, and handles Y-flip orientation. SetThumbnailImage writes
 * a fresh V3 header into its own block and passes the locked pixel rows on through
 * SetThumbnailImageBlobPtr. RomulusThumbnailData_V2 adds writing the data to a file and swapping
 * the byte order of the header.
 */
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.Runtime.ExceptionServices;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using ClrMarshal;
using Selmetra.Thermography.IRAccess;
using Selmetra.Thermography.IRData;
using Selmetra.Thermography.LibSupport1;


namespace Selmetra.Thermography.IS2
{
    unsafe internal abstract partial class RomulusThumbnailDataRoot
        : IS2DataProxy, IThumbnailImageData
    {
        public RomulusThumbnailDataRoot(IS2DataHost dataHost, TI_FAMILY tiDeviceFamily, MemoryBlockHandle data) : base(dataHost, tiDeviceFamily, data)
        {
            // Both blocks start empty. Until SetThumbnailImage allocates a header block, header
            // reads fall back to the IS2 data.
            m_thumbnailDataHeader = new MemoryBlockHandle();
            m_thumbnailDataRotated = new MemoryBlockHandle();
        }

        [return: MarshalAs(UnmanagedType.U1)]
        public virtual bool IsInitialized()
        {
            // The version field is read at the same place in both layouts, so the V2 view is
            // enough to tell a version 2 header from a version 3 header.
            THUMBNAIL_DATA_HEADER_V2* pData = (THUMBNAIL_DATA_HEADER_V2*)GetThumbnailDataHeader_b();
            if(2 == pData->dwVersion || 3 == ((THUMBNAIL_DATA_HEADER_V3*)GetThumbnailDataHeader_b())->dwVersion)
            {
                if(null != GetIS2DataPtr())
                    return true;
            }
            return false;
         }

        public virtual int GetThumbnailImageBlobFormat()
        {
            // Stays 0 when the header version is neither 2 nor 3.
            int fmt = 0;
            THUMBNAIL_DATA_HEADER_V2* pData = (THUMBNAIL_DATA_HEADER_V2*)GetThumbnailDataHeader_b();
            if(2 == pData->dwVersion)
            {
                fmt = pData->dwFormat;
            }
            else
            {
                THUMBNAIL_DATA_HEADER_V3* pV3Data = (THUMBNAIL_DATA_HEADER_V3*)GetThumbnailDataHeader_b();
                if(3 == pV3Data->dwVersion)
                {
                    fmt = pV3Data->dwFormat;  
                }
            }
            return fmt;
        }

        public virtual Bitmap GetThumbnailImage()
        {
            using(BitmapHandle pBmp = new BitmapHandle())
            {
                PixelFormat px_fmt = PixelFormat.Format16bppRgb565;
                int width = GetThumbnailImageWidth();
                int height = GetThumbnailImageHeight();
                int n_rows = height;
                int n_cols = width;
                DATA_ORIENT orient = GetThumbnailOrientation();

                // When the blob format is not 1, or the pixels would run past the end of the IS2
                // data, the method returns a bitmap of the header's size filled with ForestGreen.
                // It does not read the data in that case.
                if(1 != GetThumbnailImageBlobFormat() || !ThumbnailBlobFits(width, height))
                {
                    using(GraphicsHandle gr = new GraphicsHandle())
                    {
                        try
                        {
                            pBmp.reset(new Bitmap(width, height, PixelFormat.Format16bppRgb565));
                        }
                        catch(OutOfMemoryException)
                        {
                            pBmp.reset(null);
                        }
                        gr.reset(Graphics.FromImage(pBmp.PeekBitmap()));
                        using(BrushHandle bkg_brush = new BrushHandle())
                        {
                            SolidBrush br = new SolidBrush(Color.ForestGreen);
                            bkg_brush.reset(br);
                            gr.op_MemberSelection().FillRectangle(
                                bkg_brush.get(), 0, 0,
                                (int)GetThumbnailImageWidth(), (int)GetThumbnailImageHeight());
                            bkg_brush.reset(null);
                            gr.reset(null);
                        }
                    }
                }
                else
                {
                    byte* p = GetIS2DataPtr();
                    // The pixel data starts m_thumbnailDataBlobOffset bytes past the start of the
                    // IS2 data.
                    p = (uint)m_thumbnailDataBlobOffset + p; 
                    // Orientations other than the original and Y-flip create no bitmap in this
                    // method.
                    if(DATA_ORIENT.DATA_ORIENT_ORIGINAL != orient)
                    {
                        if(DATA_ORIENT.DATA_ORIENT_YFLIP == orient)
                        {
                            using(BitmapDataHandle dat = new BitmapDataHandle())
                            {
                                dat.reset(new BitmapData());
                                try
                                {
                                    pBmp.reset(new Bitmap(width, height, PixelFormat.Format16bppRgb565));
                                }
                                catch(OutOfMemoryException)
                                {
                                    pBmp.reset(null);
                                }
                                Rectangle rc = new Rectangle(0, 0, n_cols, n_rows);
                                // The bitmap is locked in RGB565, so each pixel is one ushort.
                                // Rows are Stride bytes apart, and Stride may be larger than
                                // width*2.
                                pBmp.op_MemberSelection().LockBits(rc, ImageLockMode.ReadWrite, px_fmt, dat.get());
                                IntPtr scan0 = dat.op_MemberSelection().Scan0;
                                // The source holds each column as a contiguous run of n_rows
                                // 16-bit values, so one output row gathers its pixels n_rows*2
                                // bytes apart. Output rows are taken from the last source index
                                // down to 0, each starting one bitmap stride after the previous.
                                // For width 4 and height 3, output row 0 reads source byte
                                // offsets 4, 10, 16, 22.
                                for(int i = n_rows - 1; i >= 0; i--)
                                {
                                    ushort* u16dst = (ushort*)((byte*)scan0.ToPointer() + (n_rows - 1 - i) * dat.op_MemberSelection().Stride);
                                    byte* src = i * 2 + p;
                                    for(int j = 0; j < n_cols; j++)
                                    {
                                        *u16dst++ = *(ushort*)src;
                                        src += n_rows * 2;
                                    }
                                }
                                // Unlocking writes the filled buffer back into the bitmap before
                                // it is handed out.
                                pBmp.op_MemberSelection().UnlockBits(dat.get());
                            }
                        }
                    }
                    else
                    {
                        using(BitmapDataHandle dat = new BitmapDataHandle())
                        {
                            dat.reset(new BitmapData());
                            try
                            {
                                pBmp.reset(new Bitmap(width, height, PixelFormat.Format16bppRgb565));
                            }
                            catch(OutOfMemoryException)
                            {
                                pBmp.reset(null);
                            }
                            Rectangle rc = new Rectangle(0, 0, n_cols, n_rows);
                            pBmp.op_MemberSelection().LockBits(rc, ImageLockMode.ReadWrite, px_fmt, dat.get());
                            IntPtr scan0 = dat.op_MemberSelection().Scan0;
                            // Straight copy: source rows are packed at n_cols*2 bytes each with no
                            // padding, while destination rows start one bitmap stride apart.
                            for(int i = 0; i < n_rows; i++)
                            {
                                ushort* dst = (ushort*)((byte*)scan0.ToPointer() + i * dat.op_MemberSelection().Stride);
                                ushort* src = (ushort*)p;
                                for(int j = 0; j < n_cols; j++)
                                    *dst++ = *src++;
                                // The source row pitch is exactly n_cols*2. For width 3 that is 6
                                // bytes, while the bitmap stride is 8 bytes, rounded up to a
                                // multiple of 4.
                                p += n_cols * 2;
                            }
                            pBmp.op_MemberSelection().UnlockBits(dat.get());
                        }
                    }
                }
                // Ownership moves to the caller, so the using block does not dispose the returned
                // bitmap.
                Bitmap ret_bmp = pBmp.release();
                return ret_bmp;
            }
       }

        public virtual int SetThumbnailImage(System.Drawing.Bitmap bmp)
        {
            // A null bitmap removes the thumbnail. The IS2 data is released and the offset goes
            // back to 0. The header block is left as it is.
            if(null == bmp)
            {
                ReleaseIS2Data();
                m_thumbnailDataBlobOffset = 0;
                return errors.m_success;
            }
            // A new V3-sized header block replaces any earlier one. From here on, header reads go
            // to this block rather than to the IS2 data.
            m_thumbnailDataHeader.reset(MemoryBlock.New(THUMBNAIL_DATA_HEADER_V3.sizeof_me));
            using(BitmapHandle pBmp = new BitmapHandle())
            {
                bool alt_bitmap_filled = false;
                THUMBNAIL_DATA_HEADER_V3* pHdr = (THUMBNAIL_DATA_HEADER_V3*)GetThumbnailDataHeader_b();
                // An RGB565 bitmap is used as it is. Any other format is drawn at 0,0 into a new
                // RGB565 bitmap of the same size, which converts the pixels.
                if(PixelFormat.Format16bppRgb565 == bmp.PixelFormat)
                {
                    pBmp.reset(bmp);
                }
                else
                {
                    using(BitmapHandle pOut = new BitmapHandle())
                    {
                        try
                        {
                            pOut.reset(new Bitmap(bmp.Width, bmp.Height, PixelFormat.Format16bppRgb565));
                        }
                        catch(OutOfMemoryException)
                        {
                            pOut.reset(null);
                        }
                        using(GraphicsHandle pGraphics = new GraphicsHandle())
                        {
                            pGraphics.reset(Graphics.FromImage(pOut.PeekBitmap()));
                            if(pGraphics.GetHandle() != null)
                            {
                                pGraphics.op_MemberSelection().DrawImage(bmp, 0, 0);
                            }
                            pGraphics.reset(null);
                            // The converted bitmap now belongs to pBmp. alt_bitmap_filled records
                            // that pBmp must dispose it later.
                            pBmp.reset(pOut.release());
                            alt_bitmap_filled = true;
                        }
                    }
                }
                Rectangle rc2 = new Rectangle(0, 0, pBmp.op_MemberSelection().Width, pBmp.op_MemberSelection().Height);
                // In both paths the bitmap is RGB565 here, so the locked rows are in the layout
                // the blob expects.
                BitmapData bmpdata = pBmp.op_MemberSelection().LockBits(rc2, ImageLockMode.ReadOnly, pBmp.op_MemberSelection().PixelFormat);
                // The header describes the new image with its width and height from the locked
                // data. The remaining fields get fixed values.
                pHdr->dwVersion = THUMBNAIL_DATA_HEADER_V3.hdrVersion;
                pHdr->dwHeaderSize = (uint)THUMBNAIL_DATA_HEADER_V3.sizeof_me;
                pHdr->dwImageDataOffset = (uint)0;
                pHdr->dwImageDataFmt = (uint)2;
                pHdr->dwImageType = (uint)1;
                pHdr->dwWidth = (uint)bmpdata.Width;
                pHdr->dwHeight = (uint)bmpdata.Height;
                pHdr->dwOrientation = (uint)0;
                pHdr->dwRotation = (uint)3;
                pHdr->dwAspect = (uint)6;
                pHdr->dwAuthAlgo = (uint)0;
                // reserved space
                uint* pReserved = (uint*)pHdr;
                pReserved[11] = 0;
                pReserved[12] = 0;
                pHdr->dwByteSwapping = 0;
                // The blob is passed on only for a top-down bitmap, which has a positive stride.
                // Its size is stride times height: for width 161 the stride is 324 bytes, so a
                // height of 120 gives 38880 bytes. With a zero or negative stride only the header
                // is rewritten.
                if(bmpdata.Stride > 0)
                {
                    IntPtr iptr = bmpdata.Scan0;
                    SetThumbnailImageBlobPtr((void*)iptr.ToPointer(), (uint)Math.Abs(bmpdata.Stride), (uint)(Math.Abs(bmpdata.Stride) * bmpdata.Height));
                }
                // The bits stay locked until the blob call returns, so Scan0 points to valid
                // pixels for the whole call.
                pBmp.op_MemberSelection().UnlockBits(bmpdata);
                if(alt_bitmap_filled)
                {
                    // in this case the image was replaced
                    pBmp.reset(null);
                }
                else
                {
                    // in this case the stored image has the intended lifetime
                    pBmp.release();
                }
            }
            return errors.m_success;
        }
        
        /// <summary>
        /// Checks that the RGB565 pixels, 2 bytes each, fit after the blob offset. The sums are
        /// done in ulong, so large sizes cannot wrap. For example, offset 64 with 160×120 pixels
        /// needs 64 + 38400 = 38464 bytes. A negative available size counts as not fitting.
        /// </summary>
        private bool ThumbnailBlobFits(int width, int height)
        {
            if(width < 0 || height < 0 || null == GetIS2DataPtr())
                return false;
            long avail = (long)GetIS2DataSizeBytes();
            ulong needed = (ulong)m_thumbnailDataBlobOffset + (ulong)width * (ulong)height * 2UL;
            return avail >= 0 && needed <= (ulong)avail;
        }

        // Width, height and orientation from the thumbnail header (V2 or V3); 0 and the
        // original orientation when there is no header.
        public virtual unsafe ushort GetThumbnailImageWidth()
        {
            THUMBNAIL_DATA_HEADER_V2* v2 = (THUMBNAIL_DATA_HEADER_V2*)GetThumbnailDataHeader_b();
            if (null == v2)
                return 0;
            // The header field is cast to ushort, so only its low 16 bits are kept. A width of
            // 70000 reads back as 4464.
            return (ushort)(3 == v2->dwVersion ? ((THUMBNAIL_DATA_HEADER_V3*)v2)->dwWidth : v2->dwWidth);
        }

        public virtual unsafe ushort GetThumbnailImageHeight()
        {
            THUMBNAIL_DATA_HEADER_V2* v2 = (THUMBNAIL_DATA_HEADER_V2*)GetThumbnailDataHeader_b();
            if (null == v2)
                return 0;
            return (ushort)(3 == v2->dwVersion ? ((THUMBNAIL_DATA_HEADER_V3*)v2)->dwHeight : v2->dwHeight);
        }

        protected unsafe DATA_ORIENT GetThumbnailOrientation()
        {
            THUMBNAIL_DATA_HEADER_V3* v3 = (THUMBNAIL_DATA_HEADER_V3*)GetThumbnailDataHeader_b();
            // Only version 3 headers carry an orientation. Version 2 headers always report the
            // original orientation.
            return (null != v3 && 3 == v3->dwVersion) ? (DATA_ORIENT)v3->dwOrientation : DATA_ORIENT.DATA_ORIENT_ORIGINAL;
        }

        // A blob of RGB565 rows of stride bytes becomes the thumbnail; no blob removes it.
        public virtual unsafe int SetThumbnailImageBlobPtr(void* thumbnailBlobPtr, uint stride, uint blobSizeBytes)
        {
            if (null == thumbnailBlobPtr || 0 == stride)
                return SetThumbnailImage(null);
            // The width is stride/2 and the height is blobSizeBytes/stride. Stride 320 with 76800
            // bytes gives 160×240. The Bitmap uses the caller's memory directly, and it is
            // disposed as soon as SetThumbnailImage returns.
            using (Bitmap bmp = new Bitmap((int)(stride / 2), (int)(blobSizeBytes / stride), (int)stride, PixelFormat.Format16bppRgb565, (IntPtr)thumbnailBlobPtr))
                return SetThumbnailImage(bmp);
        }

        protected unsafe void* GetThumbnailDataHeader_b()
        {
            // A header block of the object's own takes precedence over the header at the start of
            // the IS2 data.
            if(null != m_thumbnailDataHeader.GetBlock())
            {
                return m_thumbnailDataHeader.op_MemberSelection().GetMemoryPtrDirect();
            }
            else
            {
                return GetIS2DataPtr();
            }
            
        }

        [HandleProcessCorruptedStateExceptions]     // since we're accessing unmanaged memory
        protected override void Dispose([MarshalAs(UnmanagedType.U1)] bool disposing)
        {
            if(disposing)
            {
                try {
                    base.Dispose(true);
                } finally {
                    try {
                        ((IDisposable)m_thumbnailDataRotated).Dispose();
                    } finally {
                        ((IDisposable)m_thumbnailDataHeader).Dispose();
                    }
                }
            }
            else
            {
                // finalizer call, so no access to managed resources
                base.Dispose(false);
            }
        }

        /// <summary>
        /// Byte offset of the pixel data within the IS2 data. SetThumbnailImage resets it to 0 when
        /// the thumbnail is removed.
        /// </summary>
        protected uint m_thumbnailDataBlobOffset;
        protected readonly MemoryBlockHandle m_thumbnailDataHeader;
        /// <summary>
        /// Created with the object and disposed with it.
        /// </summary>
        protected readonly MemoryBlockHandle m_thumbnailDataRotated;
    }


    unsafe internal class RomulusThumbnailData_V2 
        : RomulusThumbnailDataRoot
    {
        public RomulusThumbnailData_V2(
            IS2DataHost dataHost, 
            TI_FAMILY tiDeviceFamily,
            MemoryBlockHandle thumbnailData)
            : base(dataHost, tiDeviceFamily, thumbnailData)
        {
        }

        /// <summary>
        /// The header byte order is swapped before the write and swapped back right after it, so
        /// the header in memory stays in platform order. The header block is written at
        /// outStreamOffset, and the IS2 data from the blob offset onward is written directly after
        /// it.
        /// </summary>
        public override int SerializeToFile(BufferedIO outStream, int outStreamOffset, ref int err)
        {
            ChangeEndianess(IO_STAGE.IO_STAGE_BEFORE_SERIALIZE_OUT);
            err = outStream.Write((byte*)m_thumbnailDataHeader.op_MemberSelection().GetMemoryPtrDirect(), (int)m_thumbnailDataHeader.op_MemberSelection().GetNumAllocatedBytes(), outStreamOffset, true);
            ChangeEndianess(IO_STAGE.IO_STAGE_AFTER_SERIALIZE_OUT);
            if(err != errors.m_success)
            {
                return errors.m_failure;
            }
            int n_written = outStream.Write(GetIS2DataPtr() + m_thumbnailDataBlobOffset, (int)(GetIS2DataSizeBytes() - m_thumbnailDataBlobOffset), (int)m_thumbnailDataHeader.op_MemberSelection().GetNumAllocatedBytes()
                                            + outStreamOffset, true);
            // The result of the second write is compared to m_success and is also passed back
            // through err.
            err = n_written;
            if(n_written != errors.m_success)
            {
                return errors.m_failure;
            }
            // The return value is the IS2 size plus the header size minus the blob offset, which
            // equals the header bytes plus the blob bytes written. A 60-byte header, 38464 bytes
            // of IS2 data and offset 64 give 60 + 38400 = 38460. unchecked lets a total above
            // int.MaxValue wrap.
            uint new_total_blob_size = m_thumbnailDataHeader.op_MemberSelection().GetNumAllocatedBytes() - m_thumbnailDataBlobOffset;

            return unchecked((int)(GetIS2DataSizeBytes() + new_total_blob_size));
       }

        [return: MarshalAs(UnmanagedType.U1)]
        protected override bool ChangeEndianess(IO_STAGE ioStage)
        {
            const uint offset_thumbnail_image_data_off = 13;
            const uint offset_thumbnail_image_data_off_20 = 14;
            DataSerializer ser = ((DataSegment)m_dataHost).GetLoader().GetDataSerializer();
            // Works only with a little-endian serializer and an own header block. The swap happens
            // only when the platform order differs from the serializer's. The method returns true
            // whenever the first condition holds, even if nothing was swapped.
            if( ser.IsLittleEndianSerializer() && 
                null != m_thumbnailDataHeader.GetBlock())
            {
                if( ser.IsLittleEndianSerializer() != DataSerializer.IsLittleEndianPlatform() )
                {
                    const uint ENDIAN_UINT32 = 4;
                    uint embedded_vers = GetIS2DataEmbeddedVersion();
                    // The version comes from the embedded IS2 data, not from the header block.
                    // Versions other than 2 and 3 leave the header untouched.
                    switch(embedded_vers)
                    {
                        case THUMBNAIL_DATA_HEADER_V2.hdrVersion:
                            {
                                DataSerializer.ChangeEndianess(m_thumbnailDataHeader.op_MemberSelection().GetMemoryPtrDirect(), offset_thumbnail_image_data_off, ENDIAN_UINT32);
                                break;
                            }
                        case THUMBNAIL_DATA_HEADER_V3.hdrVersion:
                            {
                                DataSerializer.ChangeEndianess(m_thumbnailDataHeader.op_MemberSelection().GetMemoryPtrDirect(), offset_thumbnail_image_data_off_20, ENDIAN_UINT32);
                                break;
                            }
                    }
                }
                return true;
            }
            return false;
        }

        [HandleProcessCorruptedStateExceptions]     // since we're accessing unmanaged memory
        protected override void Dispose([MarshalAs(UnmanagedType.U1)] bool disposing)
        {
            // Both branches just forward to the base, which frees the header and rotated blocks.
            if(disposing)
            {
                base.Dispose(true);
            }
            else
            {
                // finalizer call, so no access to managed resources
                base.Dispose(false);
            }
        }
    };
}
