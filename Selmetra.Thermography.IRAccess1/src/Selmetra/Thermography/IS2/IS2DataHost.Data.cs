using ClrMarshal;
using Selmetra.Thermography.LibSupport1;

namespace Selmetra.Thermography.IS2
{
    // The segment's data block and its backup copy, which the port's half of IS2DataHost uses but
    // never declared.
    internal partial class IS2DataHost
    {
        public IS2DataHost()
        {
            m_cachedData = new MemoryBlockHandle();
            m_dataCopy = new MemoryBlockHandle();
            m_cachedDataOffset = -1;
            m_dataHost = this;
        }

        public override unsafe byte* GetIS2DataPtr()
        {
            MemoryBlock block = m_cachedData.GetBlock();
            return null == block ? null : (byte*)block.GetMemoryPtrDirect();
        }

        // Keeps a copy of the data block, so an edit can be undone.
        public override unsafe bool CreateIS2DataCopy()
        {
            MemoryBlock block = m_cachedData.GetBlock();
            if (null == block)
                return false;
            m_dataCopy.reset(MemoryBlock.NewCopyOfMemory(block.GetMemoryPtrDirect(), block.GetNumAllocatedBytes()));
            return null != m_dataCopy.GetBlock();
        }

        // Puts the copy back as the data block; with freeDataCopy the copy is given up, else kept.
        public override unsafe bool RestoreIS2DataFromItsCopy(bool freeDataCopy)
        {
            MemoryBlock copy = m_dataCopy.GetBlock();
            if (null == copy)
                return false;
            if (freeDataCopy)
                m_cachedData.reset(m_dataCopy.release());
            else
                m_cachedData.reset(MemoryBlock.NewCopyOfMemory(copy.GetMemoryPtrDirect(), copy.GetNumAllocatedBytes()));
            return null != m_cachedData.GetBlock();
        }
    }
}
