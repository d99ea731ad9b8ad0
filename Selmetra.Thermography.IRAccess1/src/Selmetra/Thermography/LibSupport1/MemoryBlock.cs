using System;
using System.Drawing;
using System.Runtime.InteropServices;
using Selmetra.Thermography.LibSupport;

namespace Selmetra.Thermography.LibSupport1
{
    public partial class MemoryBlock : IDisposable
    {
        /// <summary>
        /// Parameterized constructor: takes ownership of the supplied pointer and
        /// CoTaskMalloc-allocated memory block of the specified size.
        /// </summary>
        unsafe private MemoryBlock(void* memPtr, UInt32 numAllocatedBytes)
        {
            // No checks here; NewWithDirectOwnership validates the pointer and size first. The
            // block is freed when this object is disposed.
            m_memPtr = memPtr;
            m_numAllocatedBytes = numAllocatedBytes;
        }

        /// <summary>
        /// Default (parameterless) Constructor
        /// </summary>
        unsafe MemoryBlock()
        {
            m_memPtr = null;
            m_numAllocatedBytes = 0;
        }

        /// <summary>
        /// Frees the owned memory block, if any, and marks this object as invalid.
        /// </summary>
        unsafe void ReleaseMemory()
        {
            // A null pointer or zero size frees nothing, and the fields are cleared either way, so
            // repeated calls free nothing more.
            if (IsValid())
            {
                // The size must be the one allocated, since it is what FreeMemoryBlock removes
                // from GC memory pressure.
                FreeMemoryBlock(m_memPtr, m_numAllocatedBytes);
            }
            m_memPtr = null;
            m_numAllocatedBytes = 0;
        }


        // Methods
        #region GetNumAllocatedBytes
        /// <summary>
        /// Returns the size (in bytes) of this MemoryBlock.
        /// <para>
        /// e.g., if the IsValid() method returns false for this
        /// object then the value returned here should be 0.
        /// </para>
        /// </summary>
        /// <returns>
        /// The size (in bytes) of the underlying memory block that
        /// this MemoryBlock object handles.
        /// </returns>
        public UInt32 GetNumAllocatedBytes()
        {
            // Returns 0 once the block has been released or when none was ever held.
            return this.m_numAllocatedBytes;
        }
        #endregion GetNumAllocatedBytes

        #region GetMemoryPtrDirect
        /// <summary>
        /// <para>
        /// Returns the pointer to the underlying memory block that
        /// this MemoryBlock object handles.
        /// </para>
        /// <para>
        /// This will return a valid pointer ONLY if IsValid() returns
        /// true; otherwise this will return 0.
        /// </para>
        /// </summary>
        /// <returns>
        /// The (unmanaged) pointer to the memory block managed by 
        /// this MemoryBlock object, or 0 if IsValid() returns false
        /// for this object.
        /// </returns>
        unsafe public void* GetMemoryPtrDirect()
        {
            return this.m_memPtr;
        }
        #endregion GetMemoryPtrDirect

        #region IsValid
        /// <summary>
        /// Returns true if and only if this MemoryBlock object is
        /// valid (i.e., if this MemoryBlock object currently contains a 
        /// valid memory block).
        /// </summary>
        /// <returns>
        /// true if and only if this MemoryBlock object is currently
        /// valid.
        /// </returns>
        [return: MarshalAs(UnmanagedType.U1)]
        unsafe public Boolean IsValid()
        {
            // Both fields are checked, so a non-null pointer with size 0 still counts as invalid.
            return ((this.m_memPtr != null) && (this.m_numAllocatedBytes > 0));
        }
        #endregion IsValid

        #region ReleaseOwnership
        /// <summary>
        /// <para>
        /// If this MemoryBlock object currently controls a memory
        /// usable memory block, releases ownership of that memory
        /// block and marks this object as invalid.
        /// </para>
        /// <para>
        /// If this MemoryBlock object does not currently control a
        /// usable memory block, this method does nothing.
        /// </para>
        /// </summary>
        unsafe public void ReleaseOwnership()
        {
            // no need to really "delete" anything: just release ownership..
            this.m_memPtr = null;
            // The memory is not freed here; whoever holds the pointer must free it, or it leaks.
            this.m_numAllocatedBytes = 0;
        }
        #endregion ReleaseOwnership

        #region TakeOwnership
        /// <summary>
        /// <para>
        /// Releases ownership of the memory block currently owned by
        /// this MemoryBlock object, if any, and takes ownership of
        /// the memory block specified by the parameters of this
        /// method.
        /// </para>
        /// </summary>
        /// <param name="mem">
        /// The memory block for which ownership is to be taken.
        /// </param>
        /// <param name="size">
        /// The size (in bytes) of the memory block for which ownership
        /// is to be taken.
        /// </param>
        /// <returns>
        /// Returns 0 (for S_Ok) on success and a non-zero value on
        /// any failure.
        /// </returns>
        unsafe public Int32 TakeOwnership(void* mem, UInt32 size)
        {
            // On failure the current block is kept unchanged and 87 is returned.
            if ((mem != null) && MemoryBlock.IsValidMemBlockSize(size))
            {
                // Release ownership of the memory block
                // currently owned by "this"....
                this.ReleaseMemory();

                // Take ownership of the supplied memory block.
                m_memPtr = mem;
                m_numAllocatedBytes = size;

                return (0);
            }
            return (87);
        }
        #endregion TakeOwnership

        #region IsValidMemBlockSize
        /// <summary>
        /// Indicates whether or not the specified size argument
        /// specifies a valid size for a memory block for
        /// this MemoryBlock class.
        /// </summary>
        [return: MarshalAs(UnmanagedType.U1)]
        unsafe public static Boolean IsValidMemBlockSize(UInt32 size)
        {
            // Nonzero with the top bit clear, so at most 0x7FFFFFFF bytes, which keeps the later
            // (Int32) and (int) casts non-negative. 0x80000000 is rejected.
            return ((size != 0) && ((size & 0x80000000) == 0));
        }
        #endregion IsValidMemBlockSize

        #region IsValidMemBlockOffset
        /// <summary>
        /// Indicates whether or not the specified offset argument
        /// specifies a valid offset within a memory block of
        /// this MemoryBlock class whose total allocated size
        /// is given by totalAllocatedBytes.
        /// </summary>
        [return: MarshalAs(UnmanagedType.U1)]
        unsafe public static Boolean IsValidMemBlockOffset(UInt32 offset, UInt32 totalAllocatedBytes)
        {
            // The offset must lie strictly inside the block: for a 16-byte block 15 passes and 16
            // fails.
            return (IsValidMemBlockSize(totalAllocatedBytes) && (offset < totalAllocatedBytes));
        }
        #endregion IsValidMemBlockOffset

        #region SwapUShortsInplace
        /// <summary>
        /// A convenient utility method:
        /// Convert the data inside this MemoryBlock object to big-endian, if currently in
        /// little-endian format, else leave the data untouched.
        /// This re-orders (swaps) the bytes of each successive 16-bit (i.e. each UInt16-sized) element.
        /// Returns 0 if this operation is successful, or an error code otherwise.
        /// </summary>
        unsafe public Int32 SwapUShortsInplace()
        {
            if (!IsValid())
            {
                return (5023);
            }

            UInt32 numBytes = this.m_numAllocatedBytes;
            // The whole block must hold complete 16-bit elements; a 5-byte block returns 13 with
            // nothing swapped.
            if (0 != (numBytes & 0x01))
            {
                return (13);
            }

            // For example 6 bytes give 3 elements; the (int) cast cannot go negative because the
            // size is below 2^31.
            UInt32 numUShorts = (numBytes >> 1);
            SIMDHelpers.PackedShorts_SwapBytes(this.GetMemoryPtrDirect(), (int)numUShorts);
            return (0);
        }
        #endregion SwapUShortsInplace

        #region SwapUShortsInplaceStartingAtInternalOffset
        /// <summary>
        /// A convenient utility method:
        /// Convert the data inside this MemoryBlock object to big-endian if currently in
        /// little-endian format, else leave the data untouched.
        /// This re-orders (swaps) the bytes of each successive 16-bit (i.e. each UInt16-sized) element.
        /// However, the swapping starts at the specified internal byte offset of the managed
        /// (unmanaged) memory buffer and is done until the end of the buffer.
        /// Returns 0 if this operation is successful, or an error code otherwise.
        /// </summary>
        /// <returns>0 if successful, other nonzero error code on failure.</returns>
        unsafe public Int32 SwapUShortsInplaceStartingAtInternalOffset(UInt32 internalOffset)
        {
            if (!IsValid())
            {
                return (5023);
            }

            UInt32 totalAllocatedBytes = this.m_numAllocatedBytes;
            if (!MemoryBlock.IsValidMemBlockOffset(internalOffset, totalAllocatedBytes))
            {
                return (87);
            }

            // Only the parity of the remainder matters: size 10 with offset 3 leaves 7 bytes and
            // fails, while size 11 with offset 3 leaves 8 and passes.
            UInt32 allocatedBytesRemaining = (totalAllocatedBytes - internalOffset);
            if (0 != (allocatedBytesRemaining & 0x01))
            {
                return (87);
            }

            // Obtain a raw pointer to the first 16-bit element to convert..
            void* first16BitElement = (void*)((byte*)this.GetMemoryPtrDirect() + internalOffset);

            // Determine the number of UInt16's remaining in the current data in this object..
            UInt32 numUShorts = (allocatedBytesRemaining >> 1);
            // Swaps from the offset to the end; size 10 with offset 4 swaps 3 elements.
            SIMDHelpers.PackedShorts_SwapBytes(first16BitElement, (int)numUShorts);
            return (0);
        }
        #endregion SwapUShortsInplaceStartingAtInternalOffset

        #region BatchShortAddStartingAtInternalOffset
        /// <summary>
        /// The value of each successive 16-bit element of this MemoryBlock's data buffer,starting at the specified internalOffset and cnt elements
        /// long is added to the value of the specified value argument.
        /// 
        /// This function requires valid memory that is cnt shorts long. 
        /// </summary>
        /// <param name="internalOffset">The byte offset into this MemoryBlock's data buffer where operation on elements should start.
        /// Note that normally this should be even (i.e. aligned along a 16-bit element boundary) and, in addition, aligned along
        /// a 16-byte boundary for faster performance. However, it is the responsibility of the callers to ensure that.</param>
        /// <param name="cnt">The number of 16-bit elements to operate upon. This should be between 8 and m_numMappedBytes/2 (inclusive).</param>
        /// <param name="value">The (int16) increment to be added to the value of each element to be operated upon.</param>
        /// <returns>Returns 0 if this operation is successful, or an error code otherwise.</returns>
        unsafe public Int32 BatchShortAddStartingAtInternalOffset(UInt32 internalOffset, UInt32 cnt, Int16 value)
        {
            if (!IsValid())
            {
                return (5023);
            }

            UInt32 totalAllocatedBytes = m_numAllocatedBytes;
            if (!IsValidMemBlockOffset(internalOffset, totalAllocatedBytes))
            {
                return (87);
            }

            // cnt 0 succeeds without touching memory, but only after the validity and offset
            // checks, so an invalid block still returns 5023.
            if (cnt == 0)
            {
                return (0);
            }
            else if (cnt > ((totalAllocatedBytes - internalOffset) >> 1))
            {
                // cnt above the remaining bytes halved and rounded down fails: size 100 with
                // offset 10 allows at most 45 elements, and size 101 allows the same.
                return (87);
            }

            // The offset is not required to be even; an odd offset reads unaligned 16-bit values.
            Int16* targetShortPtr = (Int16*)((byte*)this.GetMemoryPtrDirect() + internalOffset);
            UInt32 i;
            // Each sum is computed as int and narrowed to Int16, which truncates in the default
            // unchecked context: 32767 + 1 stores -32768. There is no saturation.
            for (i = 0; i < cnt; ++i)
            {
                *targetShortPtr = (Int16)((Int16)(*targetShortPtr) + value);
                ++targetShortPtr;
            }

            return (0);
        }
        #endregion BatchShortAddStartingAtInternalOffset

        #region BatchShortSubtractStartingAtInternalOffset
        /// <summary>
        /// Subtract the specified 'value' (which may be negative)
        /// from the 16-bit managed data block inside this
        /// MemoryBlock object.
        /// </summary>
        public Int32 BatchShortSubtractStartingAtInternalOffset(UInt32 internalOffset, UInt32 cnt, Int16 value)
        {
            // Negating -32768 as Int16 gives -32768 again, but with wrap-around addition, adding
            // or subtracting 32768 yields the same 16-bit result, so every value works.
            return (BatchShortAddStartingAtInternalOffset(internalOffset, cnt, (Int16)(-value)));
        }
        #endregion BatchShortSubtractStartingAtInternalOffset

        #region static methods

        #region New (two overloads)
        /// <summary>
        /// Attempt to create a new MemoryBlock object that manages a
        /// CoTaskMemMalloc'd memory block of the specified size (in bytes). 
        /// If successful, the
        /// contents of the returned memory block are <i>not</i> initialized.
        /// On success, the caller owns the returned MemoryBlock object .
        /// </summary>
        /// <param name="size">
        /// Size (in bytes) of the memory block to allocate and for which
        /// the returned MemoryBlock will
        /// control usage and lifetime.
        /// </param>
        /// <returns>
        /// On success, returns a valid  MemoryBlock object
        /// that manages the created (CoTaskMemMalloc'd) memory block. On failure,
        /// returns null.
        /// </returns>
        public static MemoryBlock New(UInt32 size)
        {
            return (NewInternal(size, false));
        }
        /// <summary>
        /// Attempt to create a new MemoryBlock object that manages a
        /// CoTaskMemMalloc'd memory block of the specified size (in bytes).
        /// If successful, the contents of the returned memory block are 
        /// zero-initialized (i.e. filled with zeroes).
        /// On success, the caller owns the returned MemoryBlock object .
        /// </summary>
        /// <param name="size">
        /// Size (in bytes) of the memory block to allocate and for which
        /// the returned MemoryBlock will
        /// control usage and lifetime.
        /// </param>
        /// <returns>
        /// On success, returns a valid  MemoryBlock object
        /// that manages the created (CoTaskMemMalloc'd) memory block. On failure,
        /// returns null.
        /// </returns>
        public static MemoryBlock NewZeroed(UInt32 size)
        {
            return (NewInternal(size, true));
        }
        #endregion New (two overloads)

        #region NewWithDirectOwnership
        /// <summary>
        /// <para>
        /// This static function
        /// creates a new MemoryBlock object by taking ownership of the
        /// supplied (pointer to) memory block
        /// of the specified size (in bytes).
        /// </para>
        /// </summary>
        /// <param name="mem">
        /// Pointer to the memory block that the returned MemoryBlock
        /// object will claim ownership of. This must point to a
        /// valid (CoTaskMemMalloc'd) memory block of the specified
        /// length (size argument).
        /// </param>
        /// <param name="size">
        /// Specifies the size, in bytes, of the memory block pointed
        /// to by the mem argument.
        /// </param>
        /// <returns>
        /// On success, returns a valid MemoryBlock handle,
        /// with the caller owning the returned object.
        /// On failure, returns (ZERO) NULL.
        /// </returns>
        unsafe public static MemoryBlock NewWithDirectOwnership(void* mem, UInt32 size)
        {
            // Note: since mem is merely a pointer, we don't care about its ownership..
            if ((null != mem) && MemoryBlock.IsValidMemBlockSize(size))
            {
                // OK, we have a non-NULL pointer to a valid-size memory block;
                // create a MemoryBlock managed object (i.e. handle) and check
                // for exceptions.. Return NULL on exception...
                using (ClrMarshal.MemoryBlockHandle createO =
                       new ClrMarshal.MemoryBlockHandle())
                {
                    try
                    {
                        createO.reset(new MemoryBlock(mem, size));
                    }
                    catch (OutOfMemoryException)
                    {
                        // Ownership of mem is not taken on failure; null is returned and the
                        // caller remains responsible for freeing it.
                        createO.reset(null);
                    }
                    // release() hands the block out before the using block ends; without it,
                    // disposing createO would free the memory just wrapped.
                    if (null != createO.GetBlock())
                    {
                        // OK, so far so good.. We have a valid MemoryBlock object...
                        return (createO.release());
                    }
                }
            }
            return (null);
        }
        #endregion NewWithDirectOwnership

        #region NewMemoryBlock
        /// <summary>
        /// Allocate (using CoTaskMemAlloc), and return, a block of memory of the specified
        /// size (in bytes). Indicate (to the .NET CLI garbage collector) that we have
        /// allocated a memory block of the specified size (AddMemoryPressure).
        ///
        /// Returns 0 if the memory block could not be allocated (e.g., if OOM).
        ///
        /// NOTE: numBytes MUST BE NON-ZERO...
        /// </summary>
        unsafe public static void* NewMemoryBlock(UInt32 numBytes)
        {
            // numBytes must be nonzero and below 0x80000000 so the (Int32) cast passes a positive
            // size.
            IntPtr memPtr = IntPtr.Zero;

            // Memory pressure is added only after allocation succeeds, so a failed call leaves the
            // GC accounting unchanged.
            try
            {
                // Allocate a block of memory of the specified size...
                memPtr = Marshal.AllocCoTaskMem((Int32)numBytes);
            }
            catch (OutOfMemoryException)
            {
                // Only OutOfMemoryException becomes a null return; other exceptions propagate.
                return (null);
            }

            // ** Tell the .NET CLI that we are taking ownership of
            //    the allocated memory at this point **
            GC.AddMemoryPressure((Int64)numBytes);

            return (memPtr.ToPointer());
        }
        #endregion NewMemoryBlock

        #region FreeMemoryBlock
        /// <summary>
        /// Free the specified memory block (of size numBytes)
        /// and indicate (to the .NET CLI garbage collector) that we have
        /// freed the associated memory...
        /// Does NOT fail if the specified pointer is NULL...
        /// This is the reverse operation of NewMemoryBlock( )....
        /// 
        /// The size numBytes argument must be the NONZERO size of the
        /// memory block passed in via the "void* p" argument.
        ///    
        /// </summary>
        unsafe public static void FreeMemoryBlock(void* p, UInt32 numBytes)
        {
            // Null is ignored without touching memory pressure; otherwise numBytes must equal the
            // size given to NewMemoryBlock so that added and removed pressure balance.
            if (null != p)
            {
                IntPtr memPtr = new IntPtr(p);

                // Free the block of memory pointed to by the "p" argument...
                Marshal.FreeCoTaskMem(memPtr);

                // ** Tell the .NET CLI that we are releasing managed memory
                //    at this point (i.e. that we are no longer responsible for
                //    that memory) **
                GC.RemoveMemoryPressure((Int64)numBytes);
            }
        }
        #endregion FreeMemoryBlock
        #endregion static methods

        // Fields
        /// <summary>
        /// Unmanaged pointer to the data inside this MemoryBlock object.
        /// For safety, this should be zero whenever the number of
        /// managed bytes (m_numAllocatedBytes) is 0.
        /// </summary>
        unsafe private void* m_memPtr;

        /// <summary>
        /// Unmanaged number of bytes currently allocated inside this MemoryBlock object.
        /// For safety, this should be zero whenever the master managed pointer
        /// (m_memPtr) is NULL.
        /// </summary>
        unsafe private UInt32 m_numAllocatedBytes;

        [System.Runtime.ExceptionServices.HandleProcessCorruptedStateExceptions]
        protected virtual void Dispose([MarshalAs(UnmanagedType.U1)] Boolean disposing)
        {
            // Both branches free the block, so the unmanaged memory is released even when
            // disposing is false.
            if (disposing)
            {
                // Dispose of managed resource (if there are any)
                ReleaseMemory();
            }
            else
            {
                // Dispose of non-managed resource
                ReleaseMemory();
            }
        }

        public void Dispose()
        {
            // Repeated calls free nothing more, since ReleaseMemory clears the fields.
            this.Dispose(true);
            GC.SuppressFinalize(this);
        }
    }
}
