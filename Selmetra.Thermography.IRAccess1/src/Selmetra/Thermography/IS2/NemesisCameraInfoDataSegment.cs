/*
 * Holds the optional camera-info segment found in older Nemesis-family camera files.
 * LoadFromTopLevelData peeks at the first 8 bytes of the memory block, a key and a size read
 * through the loader's DataSerializer. Only when the key is 1 and the size is 372 or 380 does it
 * create a NemesisCameraInfo_V1, which then loads and validates the block itself. That object
 * lives in a CameraInfoHandle owned by this segment and is exposed through GetDataInterface and
 * IsInitialized. It is released on dispose or on any failed load, and only one load is accepted.
 */
using System;
using System.Runtime.InteropServices;
using Selmetra.Thermography.IRAccess;
using Selmetra.Thermography.LibSupport1;
using Selmetra.Thermography.IRData;
using ClrMarshal;

namespace Selmetra.Thermography.IS2
{
    internal class NemesisCameraInfoDataSegment : DataSegment
    {
        public NemesisCameraInfoDataSegment(DemandLoad_Interface loader) : base(loader)
        {
            // Starts empty, so GetPointer returns null until a load succeeds.
            m_cameraInfo = new CameraInfoHandle(null);
        }

        readonly CameraInfoHandle m_cameraInfo;

        public override IIRRelatedData GetDataInterface()
        {
            return m_cameraInfo.GetPointer();
        }

        /* ---- IS-II public interface -------- */
        public override SegmentType GetSegmentType()
        {
            return SegmentType.ST_GLADIATOR_CAMERA_INFO_PACKET;
        }

        [return: MarshalAs(UnmanagedType.U1)]
        public override bool IsInitialized()
        {
            // The null check comes first because op_MemberSelection returns the raw reference, and
            // calling IsInitialized on an empty holder would throw.
            return m_cameraInfo.GetPointer() != null && m_cameraInfo.op_MemberSelection().IsInitialized();
        }

        /* ---- internal interface ------*/
        public unsafe override int LoadFromTopLevelData(MemoryBlockHandle data, [MarshalAs(UnmanagedType.U1)] bool reload, ref int err)
        {
            // Stays -1 unless the V1 object is created and runs its own load; the final err value
            // decides what is returned.
            int nBytesConsumed = -1;

            void* aPtr = data.op_MemberSelection().GetMemoryPtrDirect();
            int aSize = (int)data.op_MemberSelection().GetNumAllocatedBytes();

            TI_FAMILY family = m_loader.GetDetectedTIDeviceFamily();
            DataSerializer ds = m_loader.GetDataSerializer();
            
            uint key;
            uint sizeInBytes;
            // Pessimistic default: if the family, size or header checks below fail, err stays at
            // 'corrupted' and the call ends in the failure branch.
            err = (Int32)IS2_StatusCode.IS2_E_SEGMENT_CORRUPTED;
            if (!reload && m_cameraInfo.GetPointer() == null)
            {
                // a camera info segment is present in older Selmetra 2000 camera files
                // so we need to detect and load it when we load such files
                if (family == TI_FAMILY.NEMESIS_TI_FAMILY && (aSize > 0) && aSize > (8)) // minimum: k + size
                {
                    // check if the data are a valid camera info entry
                    key =  ds.U32FromBuffer((byte*)aPtr, /*offset*/0);
                    // The size field sits at offset 4, right after the 4-byte key, and requiring
                    // aSize > 8 keeps both reads inside the block.
                    sizeInBytes = ds.U32FromBuffer((byte*)aPtr, /*offset*/4);
                    // Example: a header with key 1 and size 380 is accepted; key 1 with size 376
                    // leaves err as corrupted, and -1 is returned.
                    if (key == 0x1 &&  (sizeInBytes == 372 || sizeInBytes == 380))// CUST_SDK_SIZE_BACK_COMPATIBLE || CUST_SDK_SIZE
                    {
                        // more validation will performed by this object:
                        try
                        {
                            // The new object gets the whole block, with this segment as its data
                            // host.
                            m_cameraInfo.reset(new NemesisCameraInfo_V1(this, TI_FAMILY.NEMESIS_TI_FAMILY, data));
                        }
                        catch (OutOfMemoryException)
                        {
                            // A failed allocation leaves the holder empty, and the next check
                            // turns that into IS2_E_MEMORY.
                            m_cameraInfo.reset(null);
                        }

                        if (m_cameraInfo.GetPointer() == null)
                        {
                            err = (int)IS2_StatusCode.IS2_E_MEMORY;
                        }
                        else
                        {
                            // The V1 object's own load sets both err and the byte count; a nonzero
                            // err is handled below.
                            nBytesConsumed = m_cameraInfo.op_MemberSelection().LoadFromTopLevelData(data, reload, ref err);
                        }
                    }
                }
            }
            else
            {
                // Reached on a reload, or when an object is already held; the call is refused with
                // IS2_E_ENTRY_COUNT, and unlike the failure path below, the holder is not reset.
                err = (Int32)IS2_StatusCode.IS2_E_ENTRY_COUNT;
                // The camera info already held stays loaded.
                GC.KeepAlive(this);
                return -1;
            }

            if (err != 0) // failure
            {
                // Any failure, including a header mismatch, discards a partly created object, so
                // IsInitialized then reports false.
                m_cameraInfo.reset(null);
                GC.KeepAlive(this);
                return -1;
            }

            GC.KeepAlive(this);
            return nBytesConsumed;
        }

        [return: MarshalAs(UnmanagedType.U1)]
        public override bool SupportsDirectToFileSerialization()
        {
            return true;
        }

        [System.Runtime.ExceptionServices.HandleProcessCorruptedStateExceptions]
        protected override void Dispose([MarshalAs(UnmanagedType.U1)]bool disposing)
        {
            if (disposing)
            {
                try
                {
                    base.Dispose(disposing);
                }
                finally
                {
                    // The handle is disposed in finally, so the camera info is released even if
                    // the base dispose throws; on the disposing-false path it is left untouched.
                    m_cameraInfo.Dispose();
                }
            }
            else
            {
                base.Dispose(disposing);
            }
        }

    }
}
