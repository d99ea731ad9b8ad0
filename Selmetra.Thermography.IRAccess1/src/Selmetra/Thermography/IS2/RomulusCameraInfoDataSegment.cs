/*
 * Loads a Romulus-family camera info segment from a top-level memory block into one owned
 * CameraInfoHandle2, which starts empty. LoadFromTopLevelData checks the detected device family
 * and the section header, builds a RomulusCameraInfo_V2, and then passes the same block to that
 * object's own load. GetDataInterface and IsInitialized read the same handle, so they return null
 * or false until a load succeeds. Once a segment is loaded, any later load is refused, and Dispose
 * releases the handle after the base segment.
 */
using System;
using System.Runtime.InteropServices;

using ClrMarshal;
using Selmetra.Thermography;
using Selmetra.Thermography.IRAccess;
using Selmetra.Thermography.IRData;
using Selmetra.Thermography.LibSupport1;

namespace Selmetra.Thermography.IS2
{
    class RomulusCameraInfoDataSegment : DataSegment
    {
        public RomulusCameraInfoDataSegment(DemandLoad_Interface loader) : base(loader)
        {
            // The handle starts empty, and only a successful LoadFromTopLevelData fills it.
            m_cameraInfo = new CameraInfoHandle2(null);
        }

        private readonly CameraInfoHandle2 m_cameraInfo;

        public override IIRRelatedData GetDataInterface()
        {
            return (m_cameraInfo.GetHandle() == null ? null : (IIRRelatedData)m_cameraInfo.GetHandle());
        }

        public override SegmentType GetSegmentType()
        {
            return SegmentType.ST_GLADIATOR_CAMERA_INFO_PACKET;
        }

        [return: MarshalAs(UnmanagedType.U1)]
        public override bool IsInitialized()
        {
            // With no loaded camera info this returns false; otherwise the loaded object reports
            // its own state.
            return (m_cameraInfo.GetHandle() == null ? false : m_cameraInfo.op_MemberSelection().IsInitialized());
        }

        public override unsafe Int32 LoadFromTopLevelData(MemoryBlockHandle data, [MarshalAs(UnmanagedType.U1)] bool reload, ref Int32 err)
        {
            DataSerializer decoder = null;
            Int32 result = -1;            
            void* buffer = data.op_MemberSelection().GetMemoryPtrDirect();
            Int32 buffSize = (Int32)data.op_MemberSelection().GetNumAllocatedBytes();
            TI_FAMILY family = m_loader.GetDetectedTIDeviceFamily();
            decoder = m_loader.GetDataSerializer();

            // err stays 13 unless the nested load changes it, so a wrong family, a short buffer or
            // an unexpected header all return -1 with err 13.
            err = 13;

            // A reload request, or a handle that is already filled, is refused with err 50, and
            // the existing camera info is kept.
            if (reload || m_cameraInfo.GetHandle() != null)
            {
                err = 50;
            }
            else
            {
                // A Romulus camera segment should always begin as follows:
                //   section version - (U32) - at offset 0
                //   section length  - (U32) - at offset 4
                // so the minimum valid length will be 8 Bytes (we require > for good measure).
                if (family == TI_FAMILY.ROMULUS_TI_FAMILY && buffSize > 0 &&
                    buffSize > 8)
                {
                    UInt32 sectVer = decoder.U32FromBuffer((Byte*)buffer, 0);
                    UInt32 sectLen = decoder.U32FromBuffer((Byte*)buffer, 4);
                    // Only version 2 with section length 372 is accepted; for example, version 2
                    // with length 368 is skipped and leaves err at 13.
                    if (sectVer == 2 && sectLen == 372)
                    {
                        try
                        {
                            m_cameraInfo.reset(new RomulusCameraInfo_V2(this, TI_FAMILY.ROMULUS_TI_FAMILY, data));
                        }
                        catch (OutOfMemoryException)
                        {
                            // If allocation fails, the handle is left empty, which the check below
                            // turns into err 8.
                            m_cameraInfo.reset(null);
                        }

                        if (m_cameraInfo.GetHandle() == null)
                        {
                            err = 8;
                        }
                        else
                        {
                            // The nested load reads the whole block, not just the header, and sets
                            // err and the result.
                            result = m_cameraInfo.op_MemberSelection().LoadFromTopLevelData(data, reload, ref err);
                        }
                    }
                }
            }

            // Every non-zero err except the err 50 refusal, whether an early rejection or a failure
            // inside the nested load, discards the camera info, so a failed load never leaves a
            // partly loaded segment.
            if (err != 0)
            {
                result = -1;
                if (err != 50)
                {
                    m_cameraInfo.reset(null);
                }
            }
            return result;
        }

        [return: MarshalAs(UnmanagedType.U1)]
        public override bool SupportsDirectToFileSerialization()
        {
            return true;
        }

        protected override void Dispose([MarshalAs(UnmanagedType.U1)] Boolean disposing)
        {
            if (disposing)
            {
                // The base segment is disposed first, and the nested finally still disposes the
                // camera info handle if the base disposal throws.
                try
                {
                }
                finally
                {
                    try
                    {
                        base.Dispose(disposing);
                    }
                    finally
                    {
                        ((IDisposable)m_cameraInfo).Dispose();
                    }
                }
            }
            else
            {
                // When disposing is false, only the base is disposed and the handle is not
                // touched.
                base.Dispose(disposing);
            }
        }
    }
}
