/*
 * Holds at most one MemoryBlock as its sole owner and passes ownership on by moving. The
 * constructor that takes another handle and op_Assign both empty the source. reset disposes the
 * previous block before storing a new one, and release returns the block without disposing it.
 * Dispose frees whatever is still held. The constructor taking a MemoryBlock adopts that block, so
 * the caller must not dispose it separately.
 */
using System;
using System.Runtime.InteropServices;
using Selmetra.Thermography.LibSupport1;

namespace ClrMarshal
{
    public class MemoryBlockHandle : IDisposable
    {
        public MemoryBlockHandle(MemoryBlockHandle _right)
        {
            m_handle = _right.m_handle;
            _right.m_handle = null;
        }
        public MemoryBlockHandle(MemoryBlock _ptr)
        {
            m_handle = _ptr;
        }

        public MemoryBlockHandle()
        {
            m_handle = null;
        }

        // Assignment
        public MemoryBlockHandle op_Assign(MemoryBlockHandle _right)
        {
            // The source is emptied before reset runs. If both handles hold the same block, or
            // _right is this object, the block ends up held here and is not disposed.
            MemoryBlock _temp_handle = _right.m_handle;
            _right.m_handle = null;
            this.reset(_temp_handle);
            return this;
        }

        public MemoryBlock GetBlock()
        {
            return m_handle;
        }

        public MemoryBlock op_MemberSelection()
        {
            return m_handle;
        }

        // Accessors
        public void reset()
        {
            reset((MemoryBlock)null);
        }
        public void reset(MemoryBlock _new_handle)
        {
            // Resetting to the block already held does nothing, so a block is never disposed while
            // it is still stored.
            if (m_handle != _new_handle)
            {
                // ignore return type
                if (null != m_handle)
                    ((IDisposable)m_handle).Dispose();
                m_handle = _new_handle;
            }
        }

        // 'release' for auto_handle <-> 'Dispose'+return
        public MemoryBlock release()
        {
            MemoryBlock _temp_handle = m_handle;
            // After this the handle forgets the block, so its Dispose will not free it; the caller
            // owns the returned block.
            m_handle = null;
            return _temp_handle;
        }

        private void DisposeHeldBlock()
        {
            if (null != m_handle)
                ((IDisposable)m_handle).Dispose();
        }

        [return: MarshalAs(UnmanagedType.U1)]
        private Boolean valid()
        {
            return (m_handle != null);
        }

        private MemoryBlock m_handle;

        protected virtual void Dispose([MarshalAs(UnmanagedType.U1)] Boolean disposing)
        {
            if (disposing)
            {
                // Dispose of managed resource
                DisposeHeldBlock();
            }
        }

        public void Dispose()
        {
            this.Dispose(true);
            GC.SuppressFinalize(this);
        }
    }
}
