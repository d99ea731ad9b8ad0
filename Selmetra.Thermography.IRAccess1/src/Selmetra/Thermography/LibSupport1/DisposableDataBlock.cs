using System;
using System.Drawing;
using System.Runtime.InteropServices;
using Selmetra.Thermography.LibSupport;

namespace Selmetra.Thermography.LibSupport1
{
    /// <summary>
    /// C# implementation of the "DisposableDataBlock" class; this class
    /// uses a <see cref="MemoryBlock"/> object as its
    /// memory block member, which it uses as its memory block
    /// container...
    /// </summary>
    public abstract class DisposableDataBlock : IDisposableDataBlock, IDisposable
    {
        /// <summary>
        /// Disposing this object disposes the held block through this handle.
        /// </summary>
        private readonly ClrMarshal.MemoryBlockHandle _memBlock;
        private Int32 _eltSizeBytes;
        private BlockOrganization _blockOrganization;
        private Rectangle _associatedRect;
        [return: MarshalAs(UnmanagedType.U1)]

        // Private methods
        #region IsValidLinearBlock
        static protected Boolean IsValidLinearBlock(MemoryBlock memBlock, UInt16 eltSizeBytes)
        {
            // Valid only when the size is a whole number of elements: 12 bytes of 2-byte elements
            // give 6, while 13 bytes fail.
            return ((memBlock != null) && 
                    (eltSizeBytes > 0) &&
                    (memBlock.GetNumAllocatedBytes() > 0) &&
                    (memBlock.GetNumAllocatedBytes() % eltSizeBytes == 0));

        }
        #endregion IsValidLinearBlock

        #region IsValidRectangularBlock
        [return: MarshalAs(UnmanagedType.U1)]
        static protected Boolean IsValidRectangularBlock(MemoryBlock memBlock, 
                                                         UInt16 eltSizeBytes,
                                                         Rectangle associatedRect)
        {
            // The rectangle must cover the block exactly: 4 x 3 with 2-byte elements needs exactly
            // 24 bytes.
            return ((memBlock != null) &&
                    (eltSizeBytes > 0) &&
                    (memBlock.GetNumAllocatedBytes() > 0) &&
                    (memBlock.GetNumAllocatedBytes() % eltSizeBytes == 0) &&
                    (associatedRect.Width > 0) &&
                    (associatedRect.Height > 0) &&
                    ((associatedRect.Width * associatedRect.Height * eltSizeBytes) == (Int32)memBlock.GetNumAllocatedBytes()));
        }
        #endregion IsValidRectangularBlock

        // Takes over the block held by memBlock, of elements of eltSizeBytes laid out over
        // associatedRect.
        protected DisposableDataBlock(ClrMarshal.MemoryBlockHandle memBlock, Int32 eltSizeBytes, BlockOrganization blockOrganization, Rectangle associatedRect)
        {
            _memBlock = new ClrMarshal.MemoryBlockHandle(memBlock);
            _eltSizeBytes = eltSizeBytes;
            _blockOrganization = blockOrganization;
            _associatedRect = associatedRect;
        }

        #region From IDisposableDataBlock interface...

        /// <summary>
        /// Gets the size (in bytes) of the memory block managed by this object.
        /// </summary>

        public virtual Int32 GetBlockSizeBytes()
        {
            // Needs a held block; with an empty handle op_MemberSelection returns null and the
            // call throws. The cast stays non-negative for sizes accepted by IsValidMemBlockSize.
            return ((Int32)_memBlock.op_MemberSelection().GetNumAllocatedBytes());
        }

        #region GetElementSizeBytes
        /// <summary>
        /// Returns the element-size, in bytes, of the elements managed by this object. 
        /// </summary>
        public virtual Int32 GetElementSizeBytes()
        {
            return (this._eltSizeBytes);
        }
        #endregion GetElementSizeBytes

        #region GetNumElements
        /// <summary>
        /// Integer division, so _eltSizeBytes must be nonzero; 24 bytes of 2-byte elements give 12.
        /// </summary>
        public virtual Int32 GetNumElements()
        {
            // Return the number of elements...
            return ((Int32)(_memBlock.op_MemberSelection().GetNumAllocatedBytes() / (UInt32)_eltSizeBytes));
        }
        #endregion GetNumElements

        #region GetBlockOrganization
        /// <summary>
        ///  Returns the organization (e.g., RECT or LINEAR) of the elements managed by this object...
        /// </summary>
        public virtual BlockOrganization GetBlockOrganization()
        {
            return (_blockOrganization);
        }
        #endregion GetBlockOrganization

        #region GetDataPtrDirectCLI
        /// <summary>
        /// Returns a pointer to the first element in the managed buffer of this object.
        /// This method is therefore meaningful ONLY if this object is valid (i.e.
        /// if IsValid( ) returns true for this object).
        /// </summary>
        /// 
        public virtual unsafe IntPtr GetDataPtrDirectCLI()
        {
            // Yields IntPtr.Zero once the block has been released, since the pointer is then null.
            IntPtr dataPtr = new IntPtr(_memBlock.op_MemberSelection().GetMemoryPtrDirect());
            return dataPtr;
        }
        #endregion GetDataPtrDirectCLI

        #region GetAssociatedRectangle
        /// <summary>
        /// Gets the Rectangle associated with the underlying elements, if available. 
        /// </summary>
        public virtual Rectangle GetAssociatedRectangle()
        {
            // Non-RECT blocks report a single row at the origin: 24 bytes of 2-byte elements give
            // 12 x 1.
            if(_blockOrganization != BlockOrganization.BlockOrg_RECT)
            {
                return ( new Rectangle(0, 0, GetBlockSizeBytes()/_eltSizeBytes, 1) ); 
            }

            return (_associatedRect);
        }
        #endregion GetAssociatedRectangle

        #endregion From IDisposableDataBlock interface...

        public void ReservedHook()
        {
        }

        #region From IDisposable interface

        public void Dispose()
        {
            // C# nuance: Call a helper Dispose interface method...
            Dispose(true);
            // And suppress the destructor...
            GC.SuppressFinalize(this);
        }
        #region Dispose
        /// <summary>
        /// Normal and recommended MS doc on this: The Finalize method's role is to ensure objects are properly cleaned up when the class is made garbage. 
        /// Don't rely on Finalize for production code — it's primarily to help you catch memory leaks during your testing. 
        /// If you often rely on Finalize for production code, you haven't implemented Dispose properly. 
        /// 
        /// Dispose executes faster and uses fewer system resources than the Finalize method, so you should use Dispose to write code for freeing resources. 
        /// 
        /// This is the normal Dispose interface method...
        /// </summary>
        [System.Runtime.ExceptionServices.HandleProcessCorruptedStateExceptions]
        protected virtual void Dispose([MarshalAs(UnmanagedType.U1)] Boolean disposing)
        {
            // Only disposing true releases the block; with false nothing is freed here.
            if (disposing)
            {
                _memBlock.Dispose();
            }
        }
        #endregion Dispose
        #endregion From IDisposable interface
    }
}
