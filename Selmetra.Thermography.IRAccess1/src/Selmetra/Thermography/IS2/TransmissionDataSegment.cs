/*
 * Stores one transmission correction coefficient as a data segment in a fixed 6-byte layout: a
 * 16-bit version at offset 0 and a float at offset 2. LoadFromTopLevelData parses that layout
 * through the loader's data serializer, and GetSerializedSegmentData writes it back the same way.
 * The coefficient methods read and change the stored value between those two steps.
 */
using Selmetra.Thermography.IRData;
using Selmetra.Thermography.LibSupport1;
using ClrMarshal;
using System;
using System.Runtime.ExceptionServices;

namespace Selmetra.Thermography.IS2
{
    class TransmissionDataSegment : DataSegment, Selmetra.Thermography.IRData.ITransmissionDataSegment
    {
        public TransmissionDataSegment(DemandLoad_Interface loader) : base(loader)
        {
        }

        /// <summary>
        /// Coefficient parsed by LoadFromTopLevelData or set through
        /// PutTransmissionCorrectionCoefficient.
        /// </summary>
        protected float m_transmission;

        /// <summary>
        /// Always 6 bytes (2 for the version plus 4 for the float), whatever fileOffset is.
        /// </summary>
        protected internal override System.Int32 GetSegmentSize(System.Int32 fileOffset)
        {
            return 6;
        }

        public override SegmentType GetSegmentType()
        {
            return SegmentType.ST_TRANSMISSION_DATA;
        }

        public override System.Boolean IsInitialized()
        {
            return true;
        }

        public unsafe override int LoadFromTopLevelData(MemoryBlockHandle data, bool reload, ref int err)
        {
            void* tempData = data.op_MemberSelection().GetMemoryPtrDirect();
            int numAllocatedBytes = (int)data.op_MemberSelection().GetNumAllocatedBytes();
            ushort segmentVersion;
            // Fewer than 6 bytes cannot hold both fields, so such input fails with err 13 and -1.
            if (numAllocatedBytes > 0 && numAllocatedBytes >= 6)
            {
                segmentVersion = this.m_loader.GetDataSerializer().U16FromBuffer((byte*)tempData, 0);
                this.m_segmentVersion = segmentVersion;
                // Only version 1 is accepted; any other version stores the version but leaves
                // m_transmission unchanged and fails with err 13.
                if (segmentVersion != 1)
                {
                    err = 13;
                    // Keeps this object reachable until after the raw-pointer reads, on every
                    // return path.
                    GC.KeepAlive(this);
                    return -1;
                }
                this.m_transmission = this.m_loader.GetDataSerializer().FloatFromBuffer((byte*)tempData, 2);
                err = 0;
                GC.KeepAlive(this);
                // Returns the number of bytes consumed, 6 on success.
                return 6;
            }
            err = 13;
            GC.KeepAlive(this);
            return -1;
        }

        public unsafe override MemoryBlock GetSerializedSegmentData(int fileOffset, ref int err)
        {
            using (MemoryBlockHandle buffer = new MemoryBlockHandle(AllocateMemForSerialization(fileOffset, ref err)))
            {
                // On an allocation error the method returns null and the using statement disposes
                // the handle.
                if (err != 0)
                {
                    return null;
                }
                byte* buff = (byte*)buffer.op_MemberSelection().GetMemoryPtrDirect();
                buffer.op_MemberSelection().GetNumAllocatedBytes();
                this.m_loader.GetDataSerializer().U16ToBuffer(buff, 0, this.GetSegmentVer());
                this.m_loader.GetDataSerializer().FloatToBuffer(buff, 2, this.m_transmission);
                // release is called before the using statement disposes the handle, and the block
                // it returns is what the caller receives.
                MemoryBlock serializedData = buffer.release();
                return serializedData;
            }
        }

        public virtual ushort GetSegmentVersion()
        {
            return (ushort)this.m_segmentVersion;
        }

        public virtual float GetTransmissionCorrectionCoefficient()
        {
            return this.m_transmission;
        }

        public virtual bool PutTransmissionCorrectionCoefficient(float newVal)
        {
            this.m_transmission = newVal;
            return true;
        }

        /// <summary>
        /// Version 0 gives 6; any other version, including 1, gives 0.
        /// </summary>
        protected static uint GetMinSegmentSize(ushort ver)
        {
            int result;
            if (ver == 0)
            {
                result = 6;
            }
            else
            {
                result = 0;
            }
            return (uint)result;
        }

        [HandleProcessCorruptedStateExceptions]
        protected override void Dispose(System.Boolean disposing)
        {
            if (disposing)
            {
                try
                {
                }
                finally
                {
                    // base.Dispose sits in a finally block, so it runs even if the empty try were
                    // to be interrupted.
                    base.Dispose(true);
                }
                return;
            }
            base.Dispose(false);
        }
    }
}
