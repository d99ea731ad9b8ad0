/*
 * Exposes a video frame index block held by the IS2 data host as per-frame lookups and as a frame
 * map. The block is a 12-byte header, read as T_VIDEO_INDEX_V1 for the frame count and version.
 * Entries of 16 bytes follow from byte 12, each read as T_VIDEO_INDEX_ENTRY_V1 for type, file
 * offset and time. LoadFromTopLevelData hands the raw block to the host's cache when the host has
 * none yet, and then validates it. The readers and SerializeToFile all work on the pointer and
 * size the host reports afterwards.
 */
namespace Selmetra.Thermography.IS2
{
    internal class VideoIRFrameIndexSegment : DataSegment,
        Selmetra.Thermography.IRData.IVideoIRFrameData
    {
        public VideoIRFrameIndexSegment(DemandLoad_Interface loader) : base(loader)
        {
        }

        protected int m_sizeOfTIndexDataInMemory;

        /// <summary>
        /// Reports the host's data size; the fileOffset argument plays no part.
        /// </summary>
        protected internal override int GetSegmentSize(int fileOffset)
        {
            if (!IsInitialized())
                return 0;

            return (int)((IS2DataHost)this).GetIS2DataSizeBytes();
        }

        [return: System.Runtime.InteropServices.MarshalAs(
            System.Runtime.InteropServices.UnmanagedType.U1)]
        public override bool IsInitialized()
        {
            return true;
        }

        [return: System.Runtime.InteropServices.MarshalAs(
            System.Runtime.InteropServices.UnmanagedType.U1)]
        public override bool SupportsDirectToFileSerialization()
        {
            return true;
        }

        public override SegmentType GetSegmentType()
        {
            return SegmentType.ST_VIDEO_INDEXES_V3;
        }

        public override Selmetra.Thermography.IRData.IIRRelatedData GetDataInterface()
        {
            return this;
        }

        public override unsafe int LoadFromTopLevelData(
            ClrMarshal.MemoryBlockHandle data,
            [System.Runtime.InteropServices.MarshalAs(
            System.Runtime.InteropServices.UnmanagedType.U1)] bool reload,
            ref int err)
        {
            DataSegment baseDataSegment = (DataSegment)m_dataHost;
            // The incoming block is taken only when the host has no data yet: ownership moves out
            // of data through release into the host's cached block, which is read from offset 0.
            // If data is already present, the new block stays with the caller and the existing
            // data is validated instead.
            if (null == ((IS2DataHost)this).GetIS2DataPtr())
            {
                baseDataSegment.m_cachedData.reset(data.release());
                baseDataSegment.m_cachedDataOffset = 0;
                baseDataSegment.m_cachedDataCookie = 0;
            }
            // On success err is set to 0 and the size is returned. On failure -1 is returned and
            // err keeps whatever value the caller passed in.
            if (IsLoadedDataValid())
            {
                err = 0;
                return (int)((IS2DataHost)this).GetIS2DataSizeBytes();
            }
            return -1;
        }

        public override unsafe int SerializeToFile(
            Selmetra.Thermography.LibSupport1.BufferedIO outStream,
            int outStreamOffset, ref int err)
        {
            // Writes the whole block in one call. A null stream or a negative offset skips the
            // write and gives -1 with err 87.
            if ((null != outStream) && (outStreamOffset >= 0))
            {
                if (!IsInitialized())
                {
                    err = 5023;
                    return -1;
                }
                Selmetra.Thermography.LibSupport1.DataSerializer nS2Serializer =
                    ((DataSegment)m_dataHost).m_loader.GetDataSerializer();
                int encodeRes;
                int segSizeBytes =
                    (int)((IS2DataHost)this).GetIS2DataSizeBytes();
                encodeRes = outStream.Write(((IS2DataHost)this).GetIS2DataPtr(),
                    segSizeBytes, outStreamOffset, true);
                // err carries the stream's result code. Any nonzero code maps to -1, and zero maps
                // to the number of bytes written.
                err = encodeRes;
                return 0 != encodeRes ? -1 : segSizeBytes;
            }
            err = 87;
            return -1;
        }

        /// <summary>
        /// Returns 0 when the host has no data, so an unloaded segment reads as an empty index.
        /// </summary>
        public virtual unsafe uint ReadNumIRFramesField()
        {
            Selmetra.Thermography.IS2.T_VIDEO_INDEX_V1* indexHeader
                = (Selmetra.Thermography.IS2.T_VIDEO_INDEX_V1*)((IS2DataHost)this).GetIS2DataPtr();
            if (null == indexHeader)
                return 0;
            return (uint)indexHeader->numIRFrames;
        }

        public virtual unsafe uint ReadVersionField()
        {
            Selmetra.Thermography.IS2.T_VIDEO_INDEX_V1* indexHeader
                = (Selmetra.Thermography.IS2.T_VIDEO_INDEX_V1*)((IS2DataHost)this).GetIS2DataPtr();
            if (null == indexHeader)
                return 0;
            return (uint)indexHeader->headerVersion;
        }

        /// <summary>
        /// Checks that the whole 16-byte entry for frameIndex lies inside the data. Frame 2 starts
        /// at 2*16+12 = 44 and needs 60 bytes. The product is computed as ulong so a large index
        /// cannot wrap around.
        /// </summary>
        private bool IsFrameIndexEntryInRange(int frameIndex)
        {
            if (frameIndex < 0)
                return false;
            ulong dataSize = ((IS2DataHost)this).GetIS2DataSizeBytes();
            return (ulong)frameIndex * 16 + 12 + 16 <= dataSize;
        }

        /// <summary>
        /// An out-of-range index returns 0xFFFFFFFF, which callers must tell apart from a real
        /// field value; the two readers below follow the same rule.
        /// </summary>
        public virtual unsafe uint ReadFrameTypeField(int frameIndex)
        {
            if (!IsFrameIndexEntryInRange(frameIndex))
                return unchecked((uint)-1);
            Selmetra.Thermography.IS2.T_VIDEO_INDEX_ENTRY_V1* indexEntry
                = (Selmetra.Thermography.IS2.T_VIDEO_INDEX_ENTRY_V1*)
                ((byte*)((IS2DataHost)this).GetIS2DataPtr() + frameIndex * 16 + 12);
            if (null == indexEntry)
                return unchecked((uint)-1);
            return (uint)indexEntry->frameType;
        }

        public virtual unsafe uint ReadFrameOffsetBytesField(int frameIndex)
        {
            if (!IsFrameIndexEntryInRange(frameIndex))
                return unchecked((uint)-1);
            Selmetra.Thermography.IS2.T_VIDEO_INDEX_ENTRY_V1* indexEntry
                = (Selmetra.Thermography.IS2.T_VIDEO_INDEX_ENTRY_V1*)
                ((byte*)((IS2DataHost)this).GetIS2DataPtr() + frameIndex * 16 + 12);
            if (null == indexEntry)
                return unchecked((uint)-1);
            return (uint)indexEntry->fileOffset;
        }

        public virtual unsafe uint ReadFrameOffsetBytesMillisecond(int frameIndex)
        {
            if (!IsFrameIndexEntryInRange(frameIndex))
                return unchecked((uint)-1);
            Selmetra.Thermography.IS2.T_VIDEO_INDEX_ENTRY_V1* indexEntry
                = (Selmetra.Thermography.IS2.T_VIDEO_INDEX_ENTRY_V1*)
                ((byte*)((IS2DataHost)this).GetIS2DataPtr() + frameIndex * 16 + 12);
            if (null == indexEntry)
                return unchecked((uint)-1);
            return (uint)indexEntry->time;
        }

        /// <summary>
        /// Builds one FrameMapEntry per indexed frame. The recorded frame count is capped by how
        /// many entries fit after the header: 100 bytes of data hold at most (100-12)/16 = 5
        /// entries, even if the header claims more. A null result means there is no data, the block
        /// is too short or the count is zero.
        /// </summary>
        public virtual unsafe Selmetra.Thermography.IRAccess.FrameMapEntry[] GetFrameMap(
            [System.Runtime.InteropServices.MarshalAs(
            System.Runtime.InteropServices.UnmanagedType.U1)] bool overrideRecordedFramemap)
        {
            Selmetra.Thermography.IS2.T_VIDEO_INDEX_V1* indexHeader
                = (Selmetra.Thermography.IS2.T_VIDEO_INDEX_V1*)((IS2DataHost)this).GetIS2DataPtr();
            if (null == indexHeader)
                return null;
            uint dataSizeBytes = ((IS2DataHost)this).GetIS2DataSizeBytes();
            if (dataSizeBytes < 12)
                return null;
            uint numIRFrames = (uint)indexHeader->numIRFrames;
            uint maxIRFrames = (dataSizeBytes - 12) / 16;
            if (numIRFrames > maxIRFrames)
                numIRFrames = maxIRFrames;
            if (!(numIRFrames > 0))
                return null;
            Selmetra.Thermography.IRAccess.FrameMapEntry[] frameMap
                = new Selmetra.Thermography.IRAccess.FrameMapEntry[(int)numIRFrames];
            byte* indexEntry = (byte*)((IS2DataHost)this).GetIS2DataPtr() + 12;
            if (null == indexEntry)
                return frameMap;
            uint frameTime = 0;
            uint averageFrameTime = 0;
            // With overrideRecordedFramemap the recorded times are replaced by evenly spaced ones,
            // using the last entry's time divided by the frame count. A last time of 1000 over 10
            // frames gives an average of 100, so the frames get 100, 200, ..., 1000. Without the
            // flag each frame keeps its own recorded time.
            if (overrideRecordedFramemap)
            {
                Selmetra.Thermography.IS2.T_VIDEO_INDEX_ENTRY_V1* lastEntry
                    = (Selmetra.Thermography.IS2.T_VIDEO_INDEX_ENTRY_V1*)(indexEntry + (numIRFrames - 1) * 16);
                averageFrameTime = frameTime
                    = (uint)((double)(uint)lastEntry->time / numIRFrames);
            }
            for (uint frameIndex = 0; frameIndex < numIRFrames; frameIndex++)
            {
                Selmetra.Thermography.IS2.T_VIDEO_INDEX_ENTRY_V1* indexEntryP
                    = (Selmetra.Thermography.IS2.T_VIDEO_INDEX_ENTRY_V1*)(indexEntry + frameIndex * 16);
                if (!overrideRecordedFramemap)
                {
                    frameTime = (uint)indexEntryP->time;
                }
                frameMap[(int)frameIndex] = new Selmetra.Thermography.IS2.IRMovie_VideoIndexEntry((int)frameIndex, frameTime);
                // The running sum only matters in override mode. Otherwise averageFrameTime is 0
                // and frameTime is reloaded from the next entry.
                frameTime = averageFrameTime + frameTime;
            }
            return frameMap;
        }

        protected TI_FAMILY GetDetectedTIDeviceFamily()
        {
            return m_loader.GetDetectedTIDeviceFamily();
        }

        protected uint GetWholeVideoIRFrameIndexSegmentSerializationSize()
        {
            return ((IS2DataHost)this).GetIS2DataSizeBytes();
        }

        protected static uint GetVideoIRFrameIndexDataHeaderSize_V1()
        {
            return 12;
        }

        protected static uint GetVideoIRFrameIndexSize()
        {
            return 12;
        }

        /// <summary>
        /// Accepts dimensions that are nonzero, multiples of 4 and below 65536; OR-ing the two
        /// values tests both at once. 640x480 passes, 642x480 fails on the low bits and 70000x480
        /// fails on the high ones.
        /// </summary>
        [return: System.Runtime.InteropServices.MarshalAs(
            System.Runtime.InteropServices.UnmanagedType.U1)]
        protected static bool IsValidIRDataDims(uint irDataWidth, uint irDataHeight)
        {
            if ((0 != irDataWidth) && (0 != irDataHeight) &&
                (0 == ((irDataWidth | irDataHeight) & 3)) &&
                (0 == ((irDataWidth | irDataHeight) & 0xffff0000)))
                return true;
            return false;
        }

        protected unsafe Selmetra.Thermography.IS2.T_VIDEO_INDEX_V1* GetHeaderDataPtr_V1()
        {
            return (Selmetra.Thermography.IS2.T_VIDEO_INDEX_V1*)((IS2DataHost)this).GetIS2DataPtr();
        }

        /// <summary>
        /// Computes the entry address with no range check, unlike the Read*Field methods, so
        /// callers must keep frameIndex in range.
        /// </summary>
        protected unsafe Selmetra.Thermography.IS2.T_VIDEO_INDEX_ENTRY_V1* GetVideoIndexEntryDataPtr_V1(
            int frameIndex)
        {
            return (Selmetra.Thermography.IS2.T_VIDEO_INDEX_ENTRY_V1*)
                ((byte*)((IS2DataHost)this).GetIS2DataPtr() + frameIndex * 16 + 12);
        }

        /// <summary>
        /// The data counts as valid only when it is present and its embedded version is exactly 1;
        /// any other version is rejected.
        /// </summary>
        [return: System.Runtime.InteropServices.MarshalAs(
            System.Runtime.InteropServices.UnmanagedType.U1)]
        protected override unsafe bool IsLoadedDataValid()
        {
            if (null == ((IS2DataHost)this).GetIS2DataPtr())
                return false;

            bool result = false;
            if (1 == GetIS2DataEmbeddedVersion())
            {
                return true;
            }
            return result;
        }

        /// <summary>
        /// Both branches forward the same flag to DataSegment.
        /// </summary>
        [System.Runtime.ExceptionServices.HandleProcessCorruptedStateExceptions()]
        protected override void Dispose(
            [System.Runtime.InteropServices.MarshalAs(
            System.Runtime.InteropServices.UnmanagedType.U1)] bool disposing)
        {
            if (disposing)
            {
                base.Dispose(true);
            }
            else
            {
                base.Dispose(false);
            }
        }
    }
}
