/*
 * Loads and holds the thumbnail data for the Pritara device family. LoadFromTopLevelData rejects
 * reloads, checks the loader's detected family and block size, and reads a leading 32-bit version
 * through the loader's serializer. For version 4 it builds a PritaraThumbnailData_V4 over the same
 * memory block and passes loading on to it. The result lives in m_thumbnailData, which the
 * reporting methods query and Dispose releases after the base. The derived class reuses all of
 * this and differs only in the segment type it reports.
 */
using System;

using ClrMarshal;
using Selmetra.Thermography.IRAccess;
using Selmetra.Thermography.IRData;
using Selmetra.Thermography.LibSupport1;

namespace Selmetra.Thermography.IS2
{
    //-------------------------------------------------------------
    // Serialized segment envelope that contains the thumbnail image data section.
    //-------------------------------------------------------------
    internal partial class PritaraThumbnailDataSegment : DataSegment
    {
        public PritaraThumbnailDataSegment(DemandLoad_Interface loader) : base(loader)
        {
            // The handle starts empty, so IsInitialized reports false and GetDataInterface returns
            // null until a load succeeds.
            m_thumbnailData = new ThumbnailRootHandle(null);
        }

        /// <summary>
        /// These codes are written to the err argument of LoadFromTopLevelData, and only
        /// ERROR_SUCCESS lets a load result be returned.
        /// </summary>
        private const int ERROR_SUCCESS = 0;
        private const int ERROR_NOT_ENOUGH_MEMORY = 8;
        private const int ERROR_INVALID_DATA = 13;
        private const int ERROR_NOT_SUPPORTED = 50;

        protected readonly ThumbnailRootHandle m_thumbnailData;

        //-------------------------------------------------------------
        // Type reporting
        //-------------------------------------------------------------
        public override IIRRelatedData GetDataInterface()
        {
            // The conditional returns GetHandle() either way; null stands for no loaded data.
            return ((null == m_thumbnailData.GetHandle()) ? null : m_thumbnailData.GetHandle());
        }

        public override SegmentType GetSegmentType()
        {
            return SegmentType.ST_THUMBNAIL_IMAGE_INDEX_BASED;
        }

        //-------------------------------------------------------------
        // State reporting
        //-------------------------------------------------------------
        public override bool IsInitialized()
        {
            // An empty handle reports false; otherwise the loaded thumbnail object decides.
            return ((null == m_thumbnailData.GetHandle()) ? false : m_thumbnailData.op_MemberSelection().IsInitialized());
        }

        //-------------------------------------------------------------
        // Top-level action
        //-------------------------------------------------------------
        public override unsafe int LoadFromTopLevelData(
            MemoryBlockHandle data,
            bool reload,
            ref int err)
        {
            // -1 is the result returned on every path that does not end with ERROR_SUCCESS.
            int loaded = -1;
            DataSerializer serializer;

            void* dataPtr = data.op_MemberSelection().GetMemoryPtrDirect();
            int dataSize = (int)data.op_MemberSelection().GetNumAllocatedBytes();

            TI_FAMILY tiDeviceFamily = m_loader.GetDetectedTIDeviceFamily();
            serializer = m_loader.GetDataSerializer();

            // Invalid data is the default, so a wrong device family or a block of 8 bytes or fewer
            // returns -1 with this code.
            err = ERROR_INVALID_DATA;

            if (reload)
            {
                // A reload falls through to the final reset, so any thumbnail already held is
                // dropped and -1 is returned.
                err = ERROR_NOT_SUPPORTED;
            }
            else if ((tiDeviceFamily == TI_FAMILY.PRITARA_TI_FAMILY) && (0 < dataSize) && (8 < dataSize))
            {
                // The version is read through the serializer so that the file's byte order is
                // respected.
                UInt32 version = serializer.U32FromBuffer((byte*)dataPtr, 0);
                if (version == 4)
                {
                    try
                    {
                        // The V4 object receives this segment, the family and the same memory
                        // block it will parse.
                        m_thumbnailData.reset(new PritaraThumbnailData_V4(
                            this,
                            TI_FAMILY.PRITARA_TI_FAMILY,
                            data));
                    }
                    catch (OutOfMemoryException)
                    {
                        // An allocation failure leaves the handle empty, which the next check
                        // reports as ERROR_NOT_ENOUGH_MEMORY.
                        m_thumbnailData.reset(null);
                    }

                    if (null == m_thumbnailData.GetHandle())
                    {
                        err = ERROR_NOT_ENOUGH_MEMORY;
                    }
                    else
                    {
                        // The V4 object sets err itself, and its loaded value is returned only if
                        // err comes back as ERROR_SUCCESS.
                        loaded = m_thumbnailData.op_MemberSelection().LoadFromTopLevelData(data, reload, ref err);
                    }
                }
                // A version other than 4 leaves err as invalid data and falls through to clear the
                // handle.
                if (err == ERROR_SUCCESS)
                {
                    return (loaded);
                }
            }

            // Every failure path drops any partially built thumbnail data.
            m_thumbnailData.reset(null);
            return (-1);
        }

        public override bool SupportsDirectToFileSerialization()
        {
            // This segment reports direct-to-file serialization support unconditionally.
            return (true);
        }

        //-------------------------------------------------------------
        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                try
                {
                    // The finally block makes sure the thumbnail handle is disposed even if base
                    // disposal throws.
                    base.Dispose(true);
                }
                finally
                {
                    m_thumbnailData.Dispose();
                }
            }
            else
            {
                // On the finalizer path only the base is disposed, and the managed thumbnail
                // handle is left alone.
                base.Dispose(false);
            }
        }
    }

    //-------------------------------------------------------------
    // Serialized segment envelope that contains the source control image's thumbnail section.
    internal class PritaraThumbnailDataSegmentSourceControlImage : PritaraThumbnailDataSegment
    {
        /// <summary>
        /// Differs from the base only in the segment type it reports.
        /// </summary>
        public PritaraThumbnailDataSegmentSourceControlImage(DemandLoad_Interface loader) : base(loader)
        {
        }

        public override IIRRelatedData GetDataInterface()
        {
            // Same null-or-handle result as the base override.
            return ((null == m_thumbnailData.GetHandle()) ? null : m_thumbnailData.GetHandle());
        }

        public override SegmentType GetSegmentType()
        {
            // This second index-based type is the only thing that tells this segment apart from
            // its base.
            return (SegmentType.ST_THUMBNAIL_IMAGE_INDEX_BASED_2);
        }
    }
}
