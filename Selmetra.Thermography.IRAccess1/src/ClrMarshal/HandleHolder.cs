/*
 * Keeps at most one NemesisImageInfoRoot and decides when it gets disposed. Callers read the block
 * through GetHandle or op_MemberSelection, both of which return the same field, and swap it with
 * reset. Dispose is called once at teardown, and a replaced or disposed block is released through
 * its IDisposable.
 */
using Selmetra.Thermography.IS2;
using System;
using System.Runtime.InteropServices;

namespace ClrMarshal
{
    /// <summary>
    /// Single-owner holder for an info block. Replacing or disposing the holder disposes the
    /// previous block, so callers must not keep using a block after calling reset.
    /// </summary>
    internal class HandleHolder : IDisposable
    {
        /// <summary>
        /// Null means the holder is empty; every path here that disposes the block checks for null
        /// first.
        /// </summary>
        private NemesisImageInfoRoot m_handle;

        public HandleHolder(NemesisImageInfoRoot _ptr)
        {
            m_handle = _ptr;
        }

        public NemesisImageInfoRoot GetHandle()
        {
            return m_handle;
        }

        private void DisposeHandle()
        {
            NemesisImageInfoRoot handle = m_handle;
            int hasHandle;
            if (handle == null)
            {
                hasHandle = 0;
            }
            else
            {
                hasHandle = 1;
            }
            if ((byte)hasHandle != 0)
            {
                NemesisImageInfoRoot toDispose = handle;
                if (toDispose != null)
                {
                    ((IDisposable)toDispose).Dispose();
                }
            }
        }

        [return: MarshalAs(UnmanagedType.U1)]
        private bool valid()
        {
            int hasHandle;
            if (m_handle == null)
            {
                hasHandle = 0;
            }
            else
            {
                hasHandle = 1;
            }
            return (byte)hasHandle != 0;
        }

        /// <summary>
        /// Only the disposing branch does any work. With false the held block is left alone, and
        /// this class declares no finalizer that would pass false.
        /// </summary>
        protected virtual void Dispose([MarshalAs(UnmanagedType.U1)] bool disposing)
        {
            if (disposing)
            {
                DisposeHandle();
                return;
            }
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        [global::System.Runtime.CompilerServices.SpecialName]
        public NemesisImageInfoRoot op_MemberSelection()
        {
            return m_handle;
        }

        public void reset(NemesisImageInfoRoot _new_ptr)
        {
            NemesisImageInfoRoot handle = m_handle;
            // Passing the object already held does nothing, so reset(GetHandle()) never disposes
            // the live block. reset(null) on a full holder disposes the block and leaves the
            // holder empty.
            if (handle != _new_ptr)
            {
                int hasHandle;
                if (handle == null)
                {
                    hasHandle = 0;
                }
                else
                {
                    hasHandle = 1;
                }
                if ((byte)hasHandle != 0)
                {
                    NemesisImageInfoRoot toDispose = handle;
                    if (toDispose != null)
                    {
                        ((IDisposable)toDispose).Dispose();
                    }
                }
                // The field changes only after the old block's Dispose has returned. If that call
                // throws, the holder still refers to the old block.
                m_handle = _new_ptr;
            }
        }
    }
}
