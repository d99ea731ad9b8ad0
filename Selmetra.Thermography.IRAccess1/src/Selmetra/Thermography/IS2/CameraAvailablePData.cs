/*
 * Reads and writes a fixed 10-byte record of five little fields, a version word and the corners of
 * a rectangle, and answers width, height and pixel-count queries from it. LoadFromTopLevelData
 * fills the fields from a memory block, and GetSerializedSegmentData writes them back at the same
 * offsets, so the two must keep the same layout. Both byte orders come from the loader's data
 * serializer rather than being fixed here.
 */
using System;
using System.Runtime.InteropServices;
using System.Runtime.ExceptionServices;
using ClrMarshal;
using Selmetra.Thermography.IRData;
using Selmetra.Thermography.LibSupport1;

namespace Selmetra.Thermography.IS2
{
    /// <summary>
    /// Segment holding an inclusive pixel rectangle given by upper-left and lower-right corners,
    /// read through the ICameraAvailableIRData interface.
    /// </summary>
    class CameraAvailablePData : DataSegment, ICameraAvailableIRData
    {
        public CameraAvailablePData(DemandLoad_Interface loader) : base(loader)
        {
        }

        /// <summary>
        /// Corner values are stored exactly as read; nothing checks that the lower-right corner
        /// lies at or beyond the upper-left one.
        /// </summary>
        protected ushort m_segmentVersion;
        protected ushort m_UpperLeft_X;
        protected ushort m_UpperLeft_Y;
        protected ushort m_LowerRight_X;
        protected ushort m_LowerRight_Y;

        [return: MarshalAs(UnmanagedType.U1)]
        public override bool IsInitialized()
        {
            return true;
        }

        public override unsafe int LoadFromTopLevelData(MemoryBlockHandle data, [MarshalAs(UnmanagedType.U1)] bool reload, ref int err)
        {
            void* dataPtr = data.op_MemberSelection().GetMemoryPtrDirect();
            int dataSize = (int)data.op_MemberSelection().GetNumAllocatedBytes();
            // Rejects an empty block or one shorter than the 10 bytes that version 0 needs, before
            // any read at offsets 0 to 8.
            if ((dataSize > 0) && (dataSize >= (int)GetMinSegmentSize(0)))
            {
                ushort segmentVer = m_loader.GetDataSerializer().U16FromBuffer((byte*)dataPtr, 0);
                // Any version above 0 fails with error 13 and leaves the stored fields unchanged.
                if (segmentVer > 0)
                {
                    err = 13; // Only version 0 is known
                    GC.KeepAlive(this);
                    return -1;
                }

                // Record layout, each field 2 bytes: version at 0, upper-left X and Y at 2 and 4,
                // lower-right X and Y at 6 and 8.
                ushort uLeft_x = m_loader.GetDataSerializer().U16FromBuffer((byte*)dataPtr, 2);
                ushort uLeft_y = m_loader.GetDataSerializer().U16FromBuffer((byte*)dataPtr, 4);

                ushort bottomRight_x  = m_loader.GetDataSerializer().U16FromBuffer((byte*)dataPtr, 6);
                ushort bottomRight_y  = m_loader.GetDataSerializer().U16FromBuffer((byte*)dataPtr, 8);

                // Fields are assigned only after every read has finished, so a failed load never
                // leaves a half-updated rectangle.
                m_segmentVersion = 0;
                m_UpperLeft_X = uLeft_x;
                m_UpperLeft_Y = uLeft_y;
                m_LowerRight_X = bottomRight_x;
                m_LowerRight_Y = bottomRight_y;

                err = 0;
                GC.KeepAlive(this);
                // Returns 10 on success, or -1 with err set on failure.
                return 5 * sizeof(ushort); // Bytes consumed
            }
            else
            {
                err = 13;
                GC.KeepAlive(this);
                return -1;
            }
        }

        public override SegmentType GetSegmentType()
        {
            return SegmentType.ST_CAMERA_AVAILABLE_P_DATA;
        }

        protected internal override int GetSegmentSize(int fileOffset)
        {
            // Fixed at 10 bytes whatever the offset, matching what the serializer writes.
            return (5 * sizeof(ushort));
        }

        [HandleProcessCorruptedStateExceptions]
        protected override void Dispose([MarshalAs(UnmanagedType.U1)] bool disposing)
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

        public override unsafe MemoryBlock GetSerializedSegmentData(int fileOffset, ref int err)
        {
            // The handle owns the buffer until release() hands it to the caller; an early return
            // lets the using block free it.
            using (MemoryBlockHandle Mm_mb = new MemoryBlockHandle(AllocateMemForSerialization(fileOffset, ref err)))
            {
                if (err != 0)
                    return null;

                byte* data = (byte*)Mm_mb.op_MemberSelection().GetMemoryPtrDirect();
                uint dataLen = Mm_mb.op_MemberSelection().GetNumAllocatedBytes();

                m_loader.GetDataSerializer().U16ToBuffer(data, 0, GetSegmentVer());
                m_loader.GetDataSerializer().U16ToBuffer(data, 2, m_UpperLeft_X);
                m_loader.GetDataSerializer().U16ToBuffer(data,  4, m_UpperLeft_Y);
                m_loader.GetDataSerializer().U16ToBuffer(data, 6, m_LowerRight_X);
                m_loader.GetDataSerializer().U16ToBuffer(data, 8, m_LowerRight_Y);

                if (err != 0)
                    return null;

                return Mm_mb.release();
            }
        }

        public virtual ushort GetSegmentVersion()
        {
            return m_segmentVersion;
        }

        public virtual ushort GetEffectiveWidth()
        {
            // The corners are inclusive, hence the +1: upper-left X 0 and lower-right X 639 give a
            // width of 640.
            return (ushort)(GetLowerRight_X() - GetUpperLeft_X() + 1);
        }

        public virtual ushort GetEffectiveHeight()
        {
            return (ushort)(GetLowerRight_Y() - GetUpperLeft_Y() + 1);
        }

        public virtual uint GetPixelCount()
        {
            int width = GetEffectiveWidth();
            int height = GetEffectiveHeight();

            // Multiplied as int, so 640 by 480 gives 307200 before the cast to uint.
            return ((uint)(height * width));
        }

        public virtual ushort GetUpperLeft_X()
        {
            return m_UpperLeft_X;
        }

        public virtual ushort GetUpperLeft_Y()
        {
            return m_UpperLeft_Y;
        }

        public virtual ushort GetLowerRight_X()
        {
            return m_LowerRight_X;
        }

        public virtual ushort GetLowerRight_Y()
        {
            return m_LowerRight_Y;
        }

        protected static uint GetMinSegmentSize(ushort ver)
        {
            // Only version 0 has a known size of 10 bytes; any other version yields 0.
            if (ver == 0)
            {
                return (uint)(5 * sizeof(ushort));
            }
            else
            {
                return 0; // Unknown version
            }
        }
    }
}
