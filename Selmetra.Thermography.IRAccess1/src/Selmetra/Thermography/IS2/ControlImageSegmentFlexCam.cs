using System;
using System.Runtime.InteropServices;
using System.Runtime.ExceptionServices;
using Selmetra.Thermography.IRData;
using Selmetra.Thermography.IRAccess;
using Selmetra.Thermography.LibSupport1;

namespace Selmetra.Thermography.IS2
{
    /// <summary>
    /// Represents the Visual Light information in an SDF file.
    /// </summary>
    internal partial class ControlImageSegmentFlexCam : DataSegment, IControlImageFlexCam
    {
        public ControlImageSegmentFlexCam(DemandLoad_Interface loader) : base(loader)
        {
        }

        /// <summary>
        /// The control image is fixed at 1280x1024; a segment whose header gives any other size is
        /// rejected on load.
        /// </summary>
        const ushort CONTROL_IMAGE_WIDTH = 1280;
        const ushort CONTROL_IMAGE_HEIGHT = 1024;
        /// <summary>
        /// 1280 * 1024 = 1,310,720 pixels, so an uncompressed rgb565 image takes 2,621,440 bytes.
        /// </summary>
        const int NUM_PIXELS = CONTROL_IMAGE_WIDTH * CONTROL_IMAGE_HEIGHT;

        protected ushort            m_compressionType;
        protected short             m_xParallax;
        protected short             m_yParallax;
        protected ushort            m_irLensType;
        protected byte              m_alphaLevel;
        protected int               m_vlSensorDescriptorOffset;
        protected int               m_vlSensorDescriptorSize;
        /// <summary>
        /// Set to true by every successful load, so cached data starts in storage format.
        /// </summary>
        protected bool              m_dataIsInStorageFormat; // true - in storage (i.e. compressed) format, false - in display (i.e rgb565) format
        protected bool              m_pipMode; // whether the VL image taken in PIP mode
        public override Selmetra.Thermography.IRData.IIRRelatedData GetDataInterface() { return this; }
        [return: MarshalAs(UnmanagedType.U1)] public override bool IsInitialized() { return (GetSegmentVer() == 1 || GetSegmentVer() == 2) ? true : false; }
        [return: MarshalAs(UnmanagedType.U1)] public override bool SupportsDirectToFileSerialization() { return true; }
        public override SegmentType GetSegmentType() { return SegmentType.ST_CONTROL_IMAGE_FLEXCAM; }
        public override ushort GetSegmentVer() { return (ushort) m_segmentVersion; }

        // Switches the cached pixels between storage and display (rgb565) format. Only
        // uncompressed images are supported (50 otherwise, the decompressor did not come with the
        // port); their storage format differs in byte order only, when the file's differs from
        // the platform's.
        protected int ChangeVLDataFormat(bool storageFormatRequired)
        {
            if (m_dataIsInStorageFormat == storageFormatRequired)
                return 0;
            if (0 != m_compressionType)
                return 50;
            if (GetImageTypeSpecificSerializer().IsLittleEndianSerializer() != DataSerializer.IsLittleEndianPlatform())
                m_cachedData.op_MemberSelection().SwapUShortsInplaceStartingAtInternalOffset((uint)m_cachedDataOffset);
            m_dataIsInStorageFormat = storageFormatRequired;
            return 0;
        }

        // IMPLEMENTATION

        /// <summary>
        /// Serializes the passed data into the DataSegment object.
        /// </summary>
        public override unsafe int LoadFromTopLevelData(ClrMarshal.MemoryBlockHandle data, [MarshalAs(UnmanagedType.U1)]bool reload, ref int err)
        {
            // The fixed header takes 20 bytes (ten 16-bit fields), so a shorter block cannot even
            // be parsed; error 13 marks any malformed segment in this file.
            if (data.op_MemberSelection().GetNumAllocatedBytes() <= 0 ||        // empty data?
                data.op_MemberSelection().GetNumAllocatedBytes() < 20)  // too small?
            {
                err = 13;
                GC.KeepAlive(this);
                return -1;
            }

            byte* pInBuf = (byte*) data.op_MemberSelection().GetMemoryPtrDirect();
            int inBufSize = (int) data.op_MemberSelection().GetNumAllocatedBytes();

            int offset = 0;
            // Header fields are read by byte offset, not in file order: version 0, alpha 2, PIP 4,
            // x/y parallax 6/8, lens 10, height 12, width 14, bit depth 16, compression 18.
            ushort segmentVersion = m_loader.GetDataSerializer().U16FromBuffer(pInBuf, 0);
            ushort width = m_loader.GetDataSerializer().U16FromBuffer(pInBuf, 14);
            ushort nPIPMode = m_loader.GetDataSerializer().U16FromBuffer(pInBuf, 4);
            short xParallax = m_loader.GetDataSerializer().S16FromBuffer(pInBuf, 6);
            short yParallax = m_loader.GetDataSerializer().S16FromBuffer(pInBuf, 8);
            ushort irLensType = m_loader.GetDataSerializer().U16FromBuffer(pInBuf, 10);
            ushort height = m_loader.GetDataSerializer().U16FromBuffer(pInBuf, 12);
            ushort bitDepth = m_loader.GetDataSerializer().U16FromBuffer(pInBuf, 16);
            // Alpha is stored as 16 bits but kept as a byte, so only the low 8 bits survive;
            // GetAlphaLevel clamps it to 31 afterwards.
            byte alphaLevel = (byte) m_loader.GetDataSerializer().U16FromBuffer(pInBuf, 2);
            ushort compressionType = m_loader.GetDataSerializer().U16FromBuffer(pInBuf, 18);
            offset = 20;

            switch (segmentVersion)
            {
            case 1:
            case 2:    // the version 2 may be compressed
                if (height != CONTROL_IMAGE_HEIGHT || width != CONTROL_IMAGE_WIDTH)
                {
                    err = 13;
                    GC.KeepAlive(this);
                    return -1;
                }
                else    // height and width are Ok
                {
                    if (bitDepth != 16) // bit depth is neither RGB565 nor RGB4434
                    {
                        err = 13;
                        GC.KeepAlive(this);
                        return -1;
                    }
                    else    // bit depth is Ok
                    {
                        switch (compressionType)
                        {
                        case 0:    // uncompressed
                        case 1:    // SLZ177 compressed
                            int vlSensorDescriptorOffset = -1;
                            int vlSensorDescriptorSize = 0;

                            if (segmentVersion == 2)   // read the VL sensor description block
                            {
                                // Version 2 puts a 32-bit descriptor size right after the header,
                                // then that many descriptor bytes.
                                if (offset + 4 > inBufSize) // no room to read size of VL sensor description block
                                {
                                    err = 13;
                                    GC.KeepAlive(this);
                                    return -1;
                                }
                                else    // have room for VL sensor description block size
                                {
                                    // A stored size of 0x80000000 or more turns negative when cast
                                    // to int, which the < 0 test catches.
                                    vlSensorDescriptorSize = (int) m_loader.GetDataSerializer().U32FromBuffer(pInBuf, offset);
                                    if (vlSensorDescriptorSize < 0 ||
                                        (long) offset + vlSensorDescriptorSize + 4 > inBufSize)    // no room to read VL sensor description block
                                    {
                                        err = 13;
                                        GC.KeepAlive(this);
                                        return -1;
                                    }
                                    else    // have room to read VL sensor description block
                                    {
                                        // skip reading VL sensor description block
                                        offset = offset + vlSensorDescriptorSize + 4;

                                        // The recorded offset points at the 4-byte size field that
                                        // follows the 20-byte header.
                                        vlSensorDescriptorOffset = 20;
                                    }
                                }


                            }

                            // The pixel data, or the 177 block-size header, starts here; this is
                            // the offset stored as m_cachedDataOffset.
                            int dataOffset = offset;

                            // skip over data here
                            if (0 == compressionType)
                            {
                                // Uncompressed data must hold the full 2,621,440 bytes of rgb565
                                // pixels after the header and descriptor.
                                if (offset + NUM_PIXELS * 2 > inBufSize)    // no room to copy rgb565 data
                                {
                                    err = 13;
                                    GC.KeepAlive(this);
                                    return -1;
                                }
                                else    // have room to copy rgb565 data
                                {
                                    offset = offset + NUM_PIXELS * 2;
                                }
                            }

                            else		// check 177 compression
                            {
                                // 177 compressed data starts with three 32-bit sizes: bytes used,
                                // counts bytes and symbols bytes.
                                if (offset + 12 > inBufSize) // no room to read block sizes
                                {
                                    err = 13;
                                    GC.KeepAlive(this);
                                    return -1;
                                }

                                else
                                {
                                    dataOffset = offset;

                                    uint cbUsed177, counts177_bytecount, symbols177_bytecount;

                                    cbUsed177 = m_loader.GetDataSerializer().U32FromBuffer(pInBuf, offset);
                                    offset = offset + 4;
                                    counts177_bytecount = m_loader.GetDataSerializer().U32FromBuffer(pInBuf, offset);
                                    offset = offset + 4;
                                    symbols177_bytecount = m_loader.GetDataSerializer().U32FromBuffer(pInBuf, offset);
                                    offset = offset + 4;

                                    // Each size must be non-zero and at most NUM_PIXELS. This also
                                    // bounds their sum to under 4 million, so the int cast below
                                    // cannot overflow.
                                    if (0 == cbUsed177 || 0 == counts177_bytecount ||
                                        0 == symbols177_bytecount ||				// sanity check
                                        cbUsed177 > NUM_PIXELS ||
                                        counts177_bytecount > NUM_PIXELS ||
                                        symbols177_bytecount > NUM_PIXELS)
                                    {
                                        err = 13;
                                        GC.KeepAlive(this);
                                        return -1;
                                    }

                                    else
                                    {
                                        // Example: sizes of 1000, 200 and 300 with offset 32 give
                                        // after177 = 32 + 1500 = 1532.
                                        int after177 = offset + (int) (symbols177_bytecount + counts177_bytecount + cbUsed177);

                                        if (after177 > inBufSize)		// compressed data exceed buffer size
                                        {
                                            err = 13;
                                            GC.KeepAlive(this);
                                            return -1;
                                        }
                                        else					// copy data
                                        {
                                            offset = after177;
                                        }
                                    }
                                }
                            }
                            // Only the first load takes the header values. A reload keeps the
                            // values already held, so settings changed since the first load are
                            // not overwritten.
                            if (!reload)     // the first timeload; initialize the descriptor info and accessor class
                            {
                                m_segmentVersion = segmentVersion;
                                m_compressionType = compressionType;
                                m_xParallax = xParallax;
                                m_yParallax = yParallax;
                                m_pipMode = (nPIPMode!=0) ? true : false;
                                m_irLensType = irLensType;
                                m_alphaLevel = (byte) alphaLevel;

                                m_vlSensorDescriptorOffset = vlSensorDescriptorOffset;
                                m_vlSensorDescriptorSize = vlSensorDescriptorSize;


                            }
                            else		// this is a reload initiated by cache and is guaranteed to be a reload of the same data
                            {
                                // A reload must describe the same layout as the first load;
                                // otherwise the cached offsets would point into the wrong bytes.
                                if (GetSegmentVer() != segmentVersion ||
                                    m_vlSensorDescriptorOffset != vlSensorDescriptorOffset ||
                                    m_vlSensorDescriptorSize != vlSensorDescriptorSize)
                                {
                                    err = 13;
                                    GC.KeepAlive(this);
                                    return -1;
                                }
                            }
                            m_dataIsInStorageFormat = true;
                            // The loaded block now belongs to the cache and the caller's handle is
                            // released, so data must not be used after this returns.
                            m_cachedData.reset(data.release()); // transfer control of the data block to the cached data block

                            m_cachedDataOffset = dataOffset;    // cached data begins after the descriptor
                            m_cachedDataCookie = 0;         // There is no cookie associated with this cached data yet
				
                            err = 0;
                            GC.KeepAlive(this);
                            // The return value is the number of bytes consumed, which covers the
                            // header, the descriptor and the image data.
                            return offset;	// number of bytes used
                        default:
                            err = 13;
                            GC.KeepAlive(this);
                            return -1;
                        }
                    }
                }
            default:
                err = 13;
                GC.KeepAlive(this);
                return -1;
            }
        }
        /// <summary>
        /// Writes the segment to outStream starting at outStreamOffset. It will return the number of bytes that were written and an error code if any errors occurred.
        /// </summary>
        /// <returns>Number of bytes [written] if successful, -1 otherwise.</returns>
        public override unsafe int SerializeToFile(BufferedIO outStream, int outStreamOffset, ref int err)
        {
            if (outStream == null || outStreamOffset < 0)
            {
                err = 87;
                return -1;
            }

            if (!IsInitialized())
            {
                err = 5023;
                return -1;
            }

            // The image is converted back to storage format first, so the size computed next
            // matches the bytes in the cache.
            int errCVLDF = ChangeVLDataFormat(true);
            err = errCVLDF;
            if (errCVLDF != 0)
                return -1;

            int segmentSize = GetValidInMemoryRepresentationSize();

            byte* pSegment = (byte*) m_cachedData.op_MemberSelection().GetMemoryPtrDirect();

            // The header is rewritten in place in the cached block, so any changes made through
            // the setters reach the file. Bit depth is always written as 16.
            m_loader.GetDataSerializer().U16ToBuffer(pSegment, 0, GetSegmentVer());		// version number written in memory
            m_loader.GetDataSerializer().U16ToBuffer(pSegment, 2, GetAlphaLevel());	// alpha level
            // PIP mode is stored as 0 or 1, no matter what non-zero value was loaded.
            m_loader.GetDataSerializer().U16ToBuffer(pSegment, 4, (ushort) ((m_pipMode ? true : false)?1:0));	// pip mode
            m_loader.GetDataSerializer().S16ToBuffer(pSegment, 6, m_xParallax);		// parallax offset
            m_loader.GetDataSerializer().S16ToBuffer(pSegment, 8, m_yParallax);		// parallax offset
            m_loader.GetDataSerializer().U16ToBuffer(pSegment, 10, m_irLensType);	// IR lens type
            m_loader.GetDataSerializer().U16ToBuffer(pSegment, 12, (ushort)GetHeight());// buffer height
            m_loader.GetDataSerializer().U16ToBuffer(pSegment, 14, (ushort)GetWidth());// buffer width
            m_loader.GetDataSerializer().U16ToBuffer(pSegment, 16, 16);					// bit depth
            m_loader.GetDataSerializer().U16ToBuffer(pSegment, 18, m_compressionType);	// compression type

            int writeErr = outStream.Write(pSegment, segmentSize, outStreamOffset, true);
            err = writeErr;
            return (writeErr == 0) ? segmentSize : -1;
        }

        /// <summary>
        /// Gets the width of the control channel image.
        /// </summary>
        public virtual ushort GetWidth() { return CONTROL_IMAGE_WIDTH; }

        /// <summary>
        /// Gets the height of the control channel image.
        /// </summary>
        public virtual ushort GetHeight() { return CONTROL_IMAGE_HEIGHT; }

        /// <summary>
        /// Gets the size in bytes of one pixel.
        /// </summary>
        public virtual ushort GetPixelSize() { return 2; }

        /// <summary>
        /// Returns a pointer to the control channel image data in rgb565 format.
        /// </summary>
        public virtual unsafe void* GetImageDataPtrDirect(ref int err) {return (void*)GetImageDataRGB565Direct(ref err);}

        /// <summary>
        /// Allows direct access to the byte stream.
        /// </summary>
        public virtual unsafe ushort* GetImageDataRGB565Direct(ref int err)
        {
            if (!IsInitialized())
            {
                err = 5023;
                return null;
            }

            // Converts the cache to rgb565 so the returned pointer always sees display-format
            // pixels. A failed conversion is reported through err and yields no pointer.
            int errCVLDF = ChangeVLDataFormat(false);
            err = errCVLDF;
            if (errCVLDF != 0)
                return null;
            // The pointer goes straight into the cached block and stays valid only until the next
            // format change or reload.
            return (ushort*) ((byte*) m_cachedData.op_MemberSelection().GetMemoryPtrDirect() + m_cachedDataOffset);
        }

        /// <summary>
        /// Gets the alpha level of the control channel image.
        /// </summary>
        public virtual byte GetAlphaLevel() { return (byte) Math.Min((byte) m_alphaLevel, (byte) 31); }

        /// <summary>
        /// Sets the alpha level of the control channel image.
        /// </summary>
        public virtual byte SetAlphaLevel(byte alphaLevel)
        {
            // Values above 31 are stored as 31.
            m_alphaLevel = (31 >= alphaLevel) ? alphaLevel : (byte) 31;
            return m_alphaLevel;
        }

        /// <summary>
        /// Gets whether the control image was taken in Picture In Picture mode.
        /// </summary>
        [return: MarshalAs(UnmanagedType.U1)] public virtual bool GetPIPMode() { return m_pipMode; }

        /// <summary>
        /// Sets whether the control image was taken in Picture In Picture mode.
        /// </summary>
        public virtual void SetPIPMode([MarshalAs(UnmanagedType.U1)] bool pipMode) { m_pipMode = pipMode; }


        /// <summary>
        /// Gets the parallax offset.
        /// </summary>
        public virtual short GetXParallaxOffset([MarshalAs(UnmanagedType.U1)] bool  pipMode) { return m_xParallax; }//pipMode not used now

        /// <summary>
        /// Sets the parallax offset.
        /// </summary>
        public virtual void SetXParallaxOffset([MarshalAs(UnmanagedType.U1)] bool  pipMode, short xParallax) { m_xParallax = xParallax; }//pipMode not used now

        /// <summary>
        /// Gets the parallax offset.
        /// </summary>
        public virtual short GetYParallaxOffset([MarshalAs(UnmanagedType.U1)] bool  pipMode) { return m_yParallax; }//pipMode not used now

        /// <summary>
        /// Sets the parallax offset.
        /// </summary>
        public virtual void SetYParallaxOffset([MarshalAs(UnmanagedType.U1)] bool  pipMode, short yParallax) { m_yParallax = yParallax; }//pipMode not used now

        /// <summary>
        /// Gets the IR lens type.
        /// </summary>
        public virtual IRLENS_TYPE GetIRLensType()
        {
            // The top bit of the stored lens type is masked off; for example 0x8003 gives lens
            // type 3.
            return (IRLENS_TYPE) (m_irLensType & 0x7FFF);
        }

        /// <summary>
        /// Extracts one color channel of the rgb565 image data into chData.
        /// </summary>
        protected unsafe void GetColorChannelData(MemoryBlock chData, byte shift, byte mask)
        {
            // Assumes the cache holds uncompressed rgb565 and that chData has room for at least
            // NUM_PIXELS bytes; no bounds are checked.
            ushort *pData=(ushort *)((byte *)m_cachedData.op_MemberSelection().GetMemoryPtrDirect()+m_cachedDataOffset);
            byte *pOut=(byte *)chData.GetMemoryPtrDirect();
            for(int i=0; i<NUM_PIXELS; ++i)
            {
                // Example: shift 11 with mask 0x1F extracts the 5-bit red channel of an rgb565
                // pixel.
                pOut[i]=(byte) ((pData[i]>>shift) & mask);
            }	
        }

        // when called, assumes that the control channel is in uncompressed rgb565 format
        /// <summary>
        /// This method returns the size in bytes that the uncompressed segment would take up in memory.
        /// </summary>
        protected int GetUncompressedSize()
        {
            if (GetSegmentVer() == 1)		// uncompressed, version 1
                return GetMinSegmentSize() + NUM_PIXELS * 2;							// this is the absolute minimum tolerable for version 1
            else													// assume version 2
                return m_vlSensorDescriptorSize + GetMinSegmentSize() + NUM_PIXELS * 2 + 16;
        }

        // when called, assumes that the control channel is in its storage format
        /// <summary>
        /// This method returns the size in bytes that the segment would take up in memory.
        /// </summary>
        protected unsafe int GetValidInMemoryRepresentationSize()
        {
            // Version 2 adds the descriptor bytes plus their 4-byte size field; version 1 has no
            // descriptor.
            int vlSensorDescriptorSIZE = (GetSegmentVer() == 1)?0:(m_vlSensorDescriptorSize + 4);
            int descriptorSize = vlSensorDescriptorSIZE + GetMinSegmentSize();
            int total;
            if (!m_dataIsInStorageFormat)										// uncompressed already
            {
                total = descriptorSize + NUM_PIXELS * 2;
            }
            else
            {
                if (1 == m_compressionType)				// 177 compressed
                {
                    // Reads the three 177 sizes back from the cached data so the written size
                    // covers exactly the compressed payload plus its 12-byte size header.
                    byte *pData = ((byte *) m_cachedData.op_MemberSelection().GetMemoryPtrDirect() + m_cachedDataOffset);
                    uint cbUsed177, cbCounts177, cbSymbols177;
                    cbUsed177 = m_loader.GetDataSerializer().U32FromBuffer(pData, 0);
                    cbCounts177 = m_loader.GetDataSerializer().U32FromBuffer(pData, 4);
                    cbSymbols177 = m_loader.GetDataSerializer().U32FromBuffer(pData, 8);

                    total = descriptorSize + (int) (cbUsed177 + cbCounts177 + cbSymbols177) + 12;
                }
                else
                {
                    total = descriptorSize + NUM_PIXELS * 2;		// in rgb565 format, we don't know if it was compressed or not
                }
            }

            return total;
        }

        /// <summary>
        /// Gets the minimum segment size. 20 bytes
        /// </summary>
        protected static int GetMinSegmentSize()
        {
            return 20;
        }

        /// <summary>
        /// Releases all resources used by this object.
        /// </summary>
        [HandleProcessCorruptedStateExceptions]
        protected override void Dispose([MarshalAs(UnmanagedType.U1)]bool disposing)
        {
            if (disposing)
            {
                try
                {
                }
                finally
                {
                    base.Dispose( disposing );
                }
            }
            else
            {
                base.Dispose(disposing);
            }
        }

    }
}
