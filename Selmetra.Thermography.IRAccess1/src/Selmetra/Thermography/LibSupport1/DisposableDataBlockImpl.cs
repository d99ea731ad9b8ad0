using System;
using System.Drawing;

namespace Selmetra.Thermography.LibSupport1
{
    // The data block the image objects hand out (temperature and colour maps over a sensor area).
    internal class DisposableDataBlockImpl : DisposableDataBlock
    {
        private DisposableDataBlockImpl(ClrMarshal.MemoryBlockHandle memBlock, Int32 eltSizeBytes, Rectangle associatedRect)
            : base(memBlock, eltSizeBytes, BlockOrganization.BlockOrg_RECT, associatedRect)
        {
        }

        // Takes over the block in memBlock when it covers associatedRect exactly with elements of
        // eltSizeBytes, and gives their count; otherwise null, and memBlock keeps its block.
        public static DisposableDataBlockImpl New(ClrMarshal.MemoryBlockHandle memBlock, Int32 eltSizeBytes, Rectangle associatedRect, ref int numElements)
        {
            if (eltSizeBytes <= 0 || eltSizeBytes > UInt16.MaxValue || !IsValidRectangularBlock(memBlock.GetBlock(), (UInt16)eltSizeBytes, associatedRect))
                return null;
            numElements = associatedRect.Width * associatedRect.Height;
            return new DisposableDataBlockImpl(memBlock, eltSizeBytes, associatedRect);
        }
    }
}
