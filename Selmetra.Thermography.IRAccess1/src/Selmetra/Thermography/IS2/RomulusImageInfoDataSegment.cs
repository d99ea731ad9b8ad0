/*
 * Loads the simple image info segment from a top-level data block. LoadFromTopLevelData checks the
 * device family and the header, builds a RomulusImageInfo_V2 inside an ImageInfoHandle, and passes
 * the block on to that object's own loader. GetDataInterface and IsInitialized both report on the
 * handle, which stays null until a load succeeds. Dispose releases the handle after the base
 * segment.
 */
using System;
using System.Xml.XPath;
using ClrMarshal;
using Selmetra.Thermography.IRAccess;
using Selmetra.Thermography.IRData;
using Selmetra.Thermography.LibSupport1;

namespace Selmetra.Thermography.IS2
{
    internal class RomulusImageInfoDataSegment : DataSegment
    {
        public RomulusImageInfoDataSegment(DemandLoad_Interface loader) : base(loader)
        {
            // Starts empty, so IsInitialized is false and GetDataInterface returns null until a
            // load stores a block.
            m_imageInfo = new ImageInfoHandle(null);
        }

        private readonly ImageInfoHandle m_imageInfo;

        private void init_references()
        {
        }
        public override IIRRelatedData GetDataInterface()
        {
            return m_imageInfo.GetHandle() switch
            {
                null => null,
                _ => m_imageInfo.GetHandle(),
            };
        }

        public override SegmentType GetSegmentType()
        {
            return SegmentType.ST_IR_SIMPLE_IMAGE_INFO;
        }

        public override bool IsInitialized()
        {
            return m_imageInfo.GetHandle() switch
            {
                null => false,
                _ => true,
            };
        }

        /// <summary>
        /// Returns -1 whenever err is not success; a rejected family, version or size leaves err as
        /// the failure code and no image info, while an already loaded block is kept.
        /// </summary>
        public override unsafe int LoadFromTopLevelData(MemoryBlockHandle data, bool reload, ref int err)
        {
            const ushort ROMULUS_IMAGE_LOCAL_SETTINGS_VERSION_VALUE = 2;
            const int ROMULUS_IMAGE_INFO_V2_FILE_SIZE = 332;
            const int ERR_SUCCESS = 0;
            const int ERR_OUT_OF_RESOURCES = 8;
            const int ERR_FAILURE = 13;
            const int ERR_ALREADY_LOADED = 50;

            int res = -1;
            void* dataPtr = data.op_MemberSelection().GetMemoryPtrDirect();
            int dataSize = (int)data.op_MemberSelection().GetNumAllocatedBytes();
            TI_FAMILY tiFamily = m_loader.GetDetectedTIDeviceFamily();
            DataSerializer ds = m_loader.GetDataSerializer();

            err = ERR_FAILURE;

            // Stops here with ERR_ALREADY_LOADED when reload is set or a block is already held,
            // and leaves the held block as it is; a reload call stops here even when nothing was
            // loaded yet.
            if (!((reload == false) && (m_imageInfo.GetHandle() == null)))
            {
                err = ERR_ALREADY_LOADED;
            }
            else if (tiFamily == TI_FAMILY.ROMULUS_TI_FAMILY && dataSize > 0 && dataSize > 8)
            {
                // The block must be larger than 8 bytes so the two 32-bit header fields at offsets
                // 0 and 4 can be read. For example, fields reading 2 and 332 pass, while any other
                // pair, or a non-Romulus family, leaves err at ERR_FAILURE.
                uint versionField = ds.U32FromBuffer((byte*)dataPtr, 0);
                uint fileSizeField = ds.U32FromBuffer((byte*)dataPtr, 4);

                if (versionField == ROMULUS_IMAGE_LOCAL_SETTINGS_VERSION_VALUE &&
                    fileSizeField == ROMULUS_IMAGE_INFO_V2_FILE_SIZE)
                {
                    try
                    {
                        // An OutOfMemoryException while building the block becomes a null handle,
                        // which the next check reports as ERR_OUT_OF_RESOURCES.
                        m_imageInfo.reset(new RomulusImageInfo_V2(this, tiFamily, data));
                    }
                    catch (System.OutOfMemoryException)
                    {
                        m_imageInfo.reset(null);
                    }

                    if (m_imageInfo.GetHandle() == null)
                    {
                        err = ERR_OUT_OF_RESOURCES;
                    }
                    else
                    {
                        // The new block parses the data itself and sets err; its result becomes
                        // this method's return value only when err ends as ERR_SUCCESS.
                        res = m_imageInfo.op_MemberSelection().LoadFromTopLevelData(data, reload, ref err);
                    }
                }
            }

            if (err != ERR_SUCCESS)
            {
                // Drops any partly built block so IsInitialized stays false after a failed load;
                // an already loaded block is kept.
                if (err != ERR_ALREADY_LOADED)
                {
                    m_imageInfo.reset(null);
                }
                // Keeps this segment reachable until the method returns, on the failure path and
                // the success path alike.
                GC.KeepAlive(this);
                return -1;
            }

            GC.KeepAlive(this);
            return res;
        }

        public override bool SupportsDirectToFileSerialization()
        {
            return true;
        }

        /// <summary>
        /// Releases the base segment first; the finally block disposes the image info handle even
        /// if that throws, while the finalizer path touches only the base.
        /// </summary>
        override protected void Dispose(bool disposing)
        {
            if (disposing)
            {
                try
                {
                    base.Dispose(true);
                }
                finally
                {
                    ((IDisposable)m_imageInfo).Dispose();
                }
            }
            else
            {
                base.Dispose(false);
            }
        }
    }
}
