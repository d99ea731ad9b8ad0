/*
 * Keeps the raw bytes of a segment whose type the reader does not interpret, together with the
 * type code it arrived with. Loading stores a block made from the whole incoming data in
 * m_dataBuffer. The reported size and segment type then come from that block and the saved code.
 */
using Selmetra.Thermography.LibSupport1;
using ClrMarshal;
using System;
using System.Runtime.ExceptionServices;

namespace Selmetra.Thermography.IS2
{
    class UnrecognizedDataSegment : DataSegment
    {
        public UnrecognizedDataSegment(DemandLoad_Interface loader) : base(loader)
        {
            m_dataBuffer = new MemoryBlockHandle();
        }

        // Keeps the segment type code as delivered, so the segment is written back unchanged.
        public UnrecognizedDataSegment(DemandLoad_Interface loader, uint asDeliveredSegmentType) : this(loader)
        {
            m_asDeliveredSegmentType = asDeliveredSegmentType;
        }

        /// <summary>
        /// Readonly reference to the handle, created in the base constructor chain; the block
        /// inside it changes on each load.
        /// </summary>
        protected readonly MemoryBlockHandle m_dataBuffer;
        /// <summary>
        /// Stays 0 when the single-argument constructor is used.
        /// </summary>
        protected uint m_asDeliveredSegmentType;

        public override System.Boolean IsInitialized()
        {
            return true;
        }

        public unsafe override int LoadFromTopLevelData(MemoryBlockHandle data, System.Boolean reload, ref System.Int32 err)
        {
            data.op_MemberSelection().GetMemoryPtrDirect();
            int dataSize = (int)data.op_MemberSelection().GetNumAllocatedBytes();
            // The reload flag is not consulted, and every call replaces the stored block with one
            // made from all the incoming bytes.
            this.m_dataBuffer.reset(MemoryBlock.NewCopyOfMemory(data.op_MemberSelection().GetMemoryPtrDirect(), (uint)dataSize));
            err = 0;
            // Reports the entire input as consumed, for example 40 for a 40-byte block.
            return dataSize;
        }

        public override SegmentType GetSegmentType()
        {
            // Casts the raw code straight to SegmentType, so a code with no named member still
            // round-trips.
            return (SegmentType)this.m_asDeliveredSegmentType;
        }

        protected internal override System.Int32 GetSegmentSize(System.Int32 fileOffset)
        {
            uint segmentSize = 0u;
            // 0 before any load; fileOffset plays no part in the result.
            if (this.m_dataBuffer.GetBlock() != null)
            {
                segmentSize = this.m_dataBuffer.op_MemberSelection().GetNumAllocatedBytes();
            }
            return (int)segmentSize;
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
                    // Nested finally blocks dispose m_dataBuffer even if base.Dispose throws.
                    try
                    {
                        base.Dispose(true);
                    }
                    finally
                    {
                        ((IDisposable)this.m_dataBuffer).Dispose();
                    }
                }
                return;
            }
            base.Dispose(false);
        }
    }
}
