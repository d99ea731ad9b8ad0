/*
 * Represents a visible-light video segment by delegating to a single VideoVLDataRoot held in a
 * VideoVLDataHandle, which starts empty. LoadFromTopLevelData checks the block's leading flags,
 * creates a VideoVLData_V1 on the first load and lets that object parse the data.
 * GetDataInterface, IsInitialized and SetupFrame then work through that object, and Dispose
 * releases it.
 */
namespace Selmetra.Thermography.IS2
{
    internal class VideoVLDataSegment : DataSegment
    {
        public VideoVLDataSegment(DemandLoad_Interface loader) : base(loader)
        {
            m_videoData = new ClrMarshal.VideoVLDataHandle(null);
        }

        private readonly ClrMarshal.VideoVLDataHandle m_videoData;

        private void ReleaseVideoData()
        {
            m_videoData.reset();
        }

        /// <summary>
        /// Returns null until a load has created the video object; IsInitialized likewise reports
        /// false until then.
        /// </summary>
        public override Selmetra.Thermography.IRData.IIRRelatedData GetDataInterface()
        {
            VideoVLDataRoot data = null;
            if (null != m_videoData.get())
                data = (m_videoData.get());
            return data;
        }

        public override SegmentType GetSegmentType()
        {
            return SegmentType.ST_VL_DATA_VIDEO;
        }

        [return: System.Runtime.InteropServices.MarshalAs(
            System.Runtime.InteropServices.UnmanagedType.U1)]
        public override bool IsInitialized()
        {
            bool initialized = false;
            if (null != m_videoData.get())
            {
                initialized = m_videoData.get().IsInitialized();
            }
            return initialized;
        }

        public override unsafe int LoadFromTopLevelData(ClrMarshal.MemoryBlockHandle data,
            [System.Runtime.InteropServices.MarshalAs(
            System.Runtime.InteropServices.UnmanagedType.U1)] bool reload,
            ref int err)
        {
            int loadedBytes = -1;
            bool needAllocVideoDataObj = false;
            void* rawData = data.GetBlock().GetMemoryPtrDirect();
            int bufferSize = (int)data.GetBlock().GetNumAllocatedBytes();
            TI_FAMILY detectedTIDevice = m_loader.GetDetectedTIDeviceFamily();
            Selmetra.Thermography.LibSupport1.DataSerializer nS2TestSerializer = m_loader.GetDataSerializer();
            // err starts at 13. Every rejected path, such as a non-Romulus device, a buffer of 8
            // bytes or less, or an unknown flag value, reaches the cleanup below with that code
            // unless a later step has overwritten it.
            err = 13;
            if ((TI_FAMILY.ROMULUS_TI_FAMILY == detectedTIDevice) && (bufferSize > 0) && (bufferSize > 8))
            {
                // The first 32-bit word is read with the loader's serializer, so the file's byte
                // order is respected, and it must be 1, 2 or 3.
                uint mapFlags = nS2TestSerializer.U32FromBuffer((byte*)rawData, 0);
                uint videoFormat = nS2TestSerializer.U32FromBuffer((byte*)rawData, 4);
                if ((1 == mapFlags) || (2 == mapFlags) || (3 == mapFlags))
                {
                    // A video object is created only on the first load, and later loads reuse it.
                    // An OutOfMemoryException leaves the holder empty and sets err 8.
                    if (m_videoData.get() == null)
                    {
                        try
                        {
                            m_videoData.reset((Selmetra.Thermography.IS2.VideoVLDataRoot)(new VideoVLData_V1(this, TI_FAMILY.ROMULUS_TI_FAMILY, data)));
                        }
                        catch (System.OutOfMemoryException)
                        {
                            m_videoData.reset((Selmetra.Thermography.IS2.VideoVLDataRoot)null);
                        }
                        if (m_videoData.get() == null)
                        {
                            err = 8;
                        }
                        else
                        {
                            needAllocVideoDataObj = true;
                        }
                    }
                    if (m_videoData.get() != null)
                    {
                        // The video object's own load sets err and the byte count, and only err 0
                        // counts as success.
                        loadedBytes = m_videoData.get().LoadFromTopLevelData(data, reload, ref err);
                    }
                }
                if (err == 0)
                {
                    System.GC.KeepAlive(this);
                    return loadedBytes;
                }
            }
            // On failure the cached data is dropped. If the video object was created in this same
            // call it is disposed too, so an object from an earlier successful load survives.
            // KeepAlive keeps the segment from being collected before the method returns.
            ClearCachedData();
            if (needAllocVideoDataObj)
            {
                m_videoData.reset();
            }
            System.GC.KeepAlive(this);
            return -1;
        }

        [return: System.Runtime.InteropServices.MarshalAs(
            System.Runtime.InteropServices.UnmanagedType.U1)]
        public override bool SupportsDirectToFileSerialization()
        {
            return true;
        }

        [return: System.Runtime.InteropServices.MarshalAs(
            System.Runtime.InteropServices.UnmanagedType.U1)]
        public virtual bool SetupFrame(RomulusVLDataSegment vlSeg, System.Drawing.Bitmap visibleFrame)
        {
            // Uses the held object directly, so a successful load must come first.
            return m_videoData.get().SetupFrame(vlSeg, visibleFrame);
        }

        [System.Runtime.ExceptionServices.HandleProcessCorruptedStateExceptions()]
        protected override void Dispose(
            [System.Runtime.InteropServices.MarshalAs(
            System.Runtime.InteropServices.UnmanagedType.U1)] bool disposing)
        {
            // Nested finally blocks make each step run even if an earlier one throws. The video
            // object is disposed first, then the base segment, then the now-empty holder.
            if (disposing)
            {
                try
                {
                    m_videoData.reset();
                }
                finally
                {
                    try
                    {
                        base.Dispose(true);
                    }
                    finally
                    {
                        ((System.IDisposable)(m_videoData)).Dispose();
                    }
                }
            }
            else
            {
                base.Dispose(false);
            }
        }
    }
}
