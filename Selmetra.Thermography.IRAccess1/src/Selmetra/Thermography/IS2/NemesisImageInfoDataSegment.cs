/*
 * Loads one image-info segment from a raw memory block and keeps it in a handle holder.
 * LoadFromTopLevelData checks the loader's detected device family and an eight-byte header holding
 * a version and a size. It then builds a NemesisImageInfo_V1 over the same block and passes the
 * loading on to it, and it clears the holder whenever the error code ends nonzero. IsInitialized
 * and GetDataInterface only test whether the holder has a handle, so they report data only after a
 * successful first load. Dispose releases the held image info after the base segment.
 */
using System;

namespace Selmetra.Thermography.IS2
{
    internal class NemesisImageInfoDataSegment : Selmetra.Thermography.IS2.DataSegment
    {
        public NemesisImageInfoDataSegment(DemandLoad_Interface loader) : base(loader)
        {
            // Starts empty, which is what lets the first LoadFromTopLevelData proceed and makes
            // IsInitialized report false.
            m_imageInfo = new global::ClrMarshal.HandleHolder(null);
        }

        /// <summary>
        /// Owns the loaded image info; it is cleared on any failed load and disposed with this
        /// segment.
        /// </summary>
        private readonly global::ClrMarshal.HandleHolder m_imageInfo;

        /// <summary>
        /// Returns null until a load has succeeded, otherwise the held image info as the interface.
        /// </summary>
        public override global::Selmetra.Thermography.IRData.IIRRelatedData GetDataInterface()
        {
            NemesisImageInfoRoot NemesisImageInfoRoot;
            if (m_imageInfo.GetHandle() == null)
            {
                NemesisImageInfoRoot = null;
            }
            else
            {
                NemesisImageInfoRoot = m_imageInfo.GetHandle();
            }

            return (global::Selmetra.Thermography.IRData.IIRRelatedData)NemesisImageInfoRoot;
        }

        public override global::Selmetra.Thermography.IS2.SegmentType GetSegmentType()
        {
            return global::Selmetra.Thermography.IS2.SegmentType.ST_IR_SIMPLE_IMAGE_INFO;
        }

        /// <summary>
        /// True exactly when the holder has a handle, which after LoadFromTopLevelData means the
        /// load ended with err at 0.
        /// </summary>
        [return: global::System.Runtime.InteropServices.MarshalAs(global::System.Runtime.InteropServices.UnmanagedType.U1)]
        public override unsafe bool IsInitialized()
        {
            int initialized;
            if (m_imageInfo.GetHandle() == null)
            {
                initialized = 0;
            }
            else
            {
                initialized = 1;
            }
            return initialized != 0;
        }

        /// <summary>
        /// Returns the inner loader's result on success and -1 otherwise, with err holding the
        /// reason; a handle is kept only when err ends as 0.
        /// </summary>
        public unsafe override int LoadFromTopLevelData(global::ClrMarshal.MemoryBlockHandle data, [global::System.Runtime.InteropServices.MarshalAs(global::System.Runtime.InteropServices.UnmanagedType.U1)] bool reload, ref int err)
        {
            uint embeddedSize;
            Selmetra.Thermography.LibSupport1.DataSerializer dataSerializer;
            int dataSize;
            void* dataPtr;
            int rv = -1;
            dataPtr = data.op_MemberSelection().GetMemoryPtrDirect();
            dataSize = (int)data.op_MemberSelection().GetNumAllocatedBytes();
            TI_FAMILY detectedTiDeviceFamily = m_loader.GetDetectedTIDeviceFamily();
            dataSerializer = m_loader.GetDataSerializer();
            // Preset failure code: any path that skips the inner load leaves it in place, so the
            // block is rejected and -1 is returned.
            err = 13;
            // Only a first load into an empty holder goes ahead; a reload or a second call sets
            // err to 50, and the shared cleanup below then also discards any image info already
            // held.
            if (!reload && m_imageInfo.GetHandle() == null)
            {
                // dataSize must exceed 8 before the version word at byte 0 and the size word at
                // byte 4 are read.
                if (detectedTiDeviceFamily == TI_FAMILY.NEMESIS_TI_FAMILY && (byte)((dataSize > 0) ? 1 : 0) != 0 && dataSize > 8)
                {
                    uint embeddedVersion = dataSerializer.U32FromBuffer((byte*)dataPtr, 0);
                    embeddedSize = dataSerializer.U32FromBuffer((byte*)dataPtr, 4);
                    // Only version 1 with an embedded size of 356 or 376 bytes gets built; any
                    // other header leaves err at 13.
                    if (embeddedVersion == 1U && (embeddedSize == 356U || embeddedSize == 376U))
                    {
                        try
                        {
                            // The new object receives this segment as its data host and the whole
                            // block, header included.
                            m_imageInfo.reset(new NemesisImageInfo_V1(this, TI_FAMILY.NEMESIS_TI_FAMILY, data));
                        }
                        catch (OutOfMemoryException)
                        {
                            // An allocation failure becomes an empty holder, which the next check
                            // turns into err 8.
                            m_imageInfo.reset(null);
                        }
                        if (m_imageInfo.GetHandle() == null)
                        {
                            err = 8;
                        }
                        else
                        {
                            // The inner load sets err itself; its return value becomes this
                            // method's result only if err comes back 0.
                            rv = m_imageInfo.op_MemberSelection().LoadFromTopLevelData(data, reload, ref err);
                        }
                    }
                }
            }
            else
            {
                err = 50;
            }

            // Single exit for every failure, so a rejected block never leaves a partly loaded
            // handle behind.
            if (err != 0)
            {
                m_imageInfo.reset(null);
                // Keeps this object reachable until the work on its native data above is finished.
                GC.KeepAlive(this);
                return -1;
            }
            GC.KeepAlive(this);
            return rv;
        }

        [return: global::System.Runtime.InteropServices.MarshalAs(global::System.Runtime.InteropServices.UnmanagedType.U1)]
        public override bool SupportsDirectToFileSerialization()
        {
            // Reports support regardless of whether anything has been loaded.
            return true;
        }

        [global::System.Runtime.ExceptionServices.HandleProcessCorruptedStateExceptions]
        protected override void Dispose([global::System.Runtime.InteropServices.MarshalAs(global::System.Runtime.InteropServices.UnmanagedType.U1)] bool disposing)
        {
            // When disposing, the base segment goes first, and the finally makes sure the held
            // image info is disposed even if that throws; the finalizer path only calls the base.
            if (disposing)
            {
                try
                {
                }
                finally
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
                return;
            }
            base.Dispose(false);
        }
    }
}
