using System;

namespace Selmetra.Thermography.LibSupport1
{
    public partial class MemoryBlock
    {
        // A block of size bytes from NewMemoryBlock, zero-filled when asked; null for an invalid
        // size or when the memory cannot be had.
        unsafe private static MemoryBlock NewInternal(UInt32 size, bool zeroed)
        {
            if (!IsValidMemBlockSize(size))
                return null;
            void* mem = NewMemoryBlock(size);
            if (null == mem)
                return null;
            if (zeroed)
            {
                byte* b = (byte*)mem;
                for (UInt32 i = 0; i < size; i++)
                    b[i] = 0;
            }
            MemoryBlock block = NewWithDirectOwnership(mem, size);
            if (null == block)
                FreeMemoryBlock(mem, size);
            return block;
        }

        // Clears count bytes from offset, kept inside the block.
        unsafe public void ZeroMem(UInt32 offset, UInt32 count)
        {
            byte* b = (byte*)GetMemoryPtrDirect();
            UInt32 size = (UInt32)GetNumAllocatedBytes();
            if (null == b || offset >= size)
                return;
            UInt32 end = Math.Min(size, offset + count);
            for (UInt32 i = offset; i < end; i++)
                b[i] = 0;
        }

        // A new block holding a copy of size bytes at src.
        unsafe public static MemoryBlock NewCopyOfMemory(void* src, UInt32 size)
        {
            if (null == src)
                return null;
            MemoryBlock block = NewInternal(size, false);
            if (null != block)
                Buffer.MemoryCopy(src, block.GetMemoryPtrDirect(), size, size);
            return block;
        }
    }
}
