/*
 * Turns a top-level data block from a Romulus-family device into a thumbnail data object held in a
 * ThumbnailHandle. LoadFromTopLevelData checks that the first 32-bit word names a version 2 or 3
 * header, builds a RomulusThumbnailData_V2 over the block and lets it load the block. On any
 * failure the handle is emptied and m_failure is returned. GetDataInterface and IsInitialized
 * report through the held object, and give null or false when nothing is held. The subclass
 * differs only in the segment type it reports.
 */
using System;
using System.Drawing.Imaging;
using System.Runtime.ExceptionServices;
using System.Runtime.InteropServices;
using ClrMarshal;
using Selmetra.Thermography.IRAccess;
using Selmetra.Thermography.IRData;
using Selmetra.Thermography.LibSupport1;


namespace Selmetra.Thermography.IS2
{
    unsafe internal class RomulusThumbnailDataSegment
        : DataSegment
    {
        public RomulusThumbnailDataSegment(DemandLoad_Interface loader)
            : base(loader)
        {
            m_thumbnailData = new ThumbnailHandle(null);
        }

        public override IIRRelatedData GetDataInterface()
        {
            return (null != m_thumbnailData.get()) ? (IIRRelatedData)m_thumbnailData.get() : null;
        }

        public override SegmentType GetSegmentType() { return SegmentType.ST_THUMBNAIL_IMAGE_INDEX_BASED; }

        [return: MarshalAs(UnmanagedType.U1)]
        public override bool IsInitialized()
        {
            return (null == m_thumbnailData.get()) ? false : m_thumbnailData.op_MemberSelection().IsInitialized();
        }


        /// <summary>
        /// err starts as a non-success code, so any path that never loads the object ends in
        /// failure. A reload sets a different code and always fails.
        /// </summary>
        public override int LoadFromTopLevelData(MemoryBlockHandle data, [MarshalAs(UnmanagedType.U1)] bool reload, ref int err)
        {
            void* find_data = data.op_MemberSelection().GetMemoryPtrDirect();
            int find_data_size = (int)data.op_MemberSelection().GetNumAllocatedBytes();
            int ret_expanded_size = errors.m_failure;
            TI_FAMILY tiFamily = m_loader.GetDetectedTIDeviceFamily();
            DataSerializer ser = m_loader.GetDataSerializer();
            err = 13;
            if(reload)
            {
                err = 50;
            }
            else if(TI_FAMILY.ROMULUS_TI_FAMILY == tiFamily && (find_data_size > 0 && find_data_size > 8))
            {
                uint u32Vers = ser.U32FromBuffer((byte*)find_data, 0);
                // The second word is read and its value is discarded.
                ser.U32FromBuffer((byte*)find_data, 4);
                if(THUMBNAIL_DATA_HEADER_V2.hdrVersion == u32Vers || THUMBNAIL_DATA_HEADER_V3.hdrVersion == u32Vers)
                {
                    try {
                        m_thumbnailData.reset(new RomulusThumbnailData_V2(this, TI_FAMILY.ROMULUS_TI_FAMILY, data));
                    }
                    catch(OutOfMemoryException)
                    {
                        // An out-of-memory error while building the object leaves the handle
                        // empty, and that is then reported through err = 8.
                        m_thumbnailData.reset(null);
                    }
                    if(null == m_thumbnailData.get())
                    {
                        err = 8;
                    }
                    else
                    {
                        // Whether the load succeeds now depends on the err value set by the
                        // object's own load.
                        ret_expanded_size = m_thumbnailData.op_MemberSelection().LoadFromTopLevelData(data, reload, ref err);
                    }
                }
                // If the version word did not match, err keeps its starting code and the method
                // falls through to failure.
                if(errors.m_success == err)
                {
                    GC.KeepAlive(this);
                    return ret_expanded_size;
                }
            }
            // Disposes any object that was built or held before, so a failed load leaves the
            // segment empty.
            m_thumbnailData.reset(null);
            GC.KeepAlive(this);
            return errors.m_failure;
    }

        [return: MarshalAs(UnmanagedType.U1)]
        public override bool SupportsDirectToFileSerialization() { return true; }

        [HandleProcessCorruptedStateExceptions]     // since we're accessing unmanaged memory
        protected override void Dispose([MarshalAs(UnmanagedType.U1)]  bool disposing)
        {
            if(disposing)
            {
                try {
                    base.Dispose(true);
                } finally { 
                    ((IDisposable)m_thumbnailData).Dispose();
                }
            }
            else
            {
                // finalizer call, so no access to managed resources
                base.Dispose(false);
            }
        }
        /// <summary>
        /// Starts empty in the constructor. Being readonly, the holder never changes; only its
        /// content is replaced through reset. It is disposed after the base segment.
        /// </summary>
        protected readonly ThumbnailHandle m_thumbnailData;
    }

    /// <summary>
    /// Same loading and data access as its base. Only the reported segment type differs.
    /// </summary>
    unsafe internal class RomulusThumbnailDataSegmentSourceControlImage 
        : RomulusThumbnailDataSegment
    {
        public RomulusThumbnailDataSegmentSourceControlImage(DemandLoad_Interface loader)
            : base(loader)
        {
        }

        public override IIRRelatedData GetDataInterface()
        {
            return (null != m_thumbnailData.get()) ? (IIRRelatedData)m_thumbnailData.get() : null;
        }

        public override SegmentType GetSegmentType() { return SegmentType.ST_THUMBNAIL_IMAGE_INDEX_BASED_2; }

        [HandleProcessCorruptedStateExceptions]     // since we're accessing unmanaged memory
        protected override void Dispose([MarshalAs(UnmanagedType.U1)] bool disposing)
        {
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

    }
}
