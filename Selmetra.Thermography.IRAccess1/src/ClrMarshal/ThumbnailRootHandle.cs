/*
 * Holds one PritaraThumbnailDataRoot and ties its lifetime to this wrapper. GetHandle and
 * op_MemberSelection hand out the held object without giving it up, reset swaps in a new object
 * and disposes the previous one, and Dispose disposes whatever is currently held.
 */
using System;

using Selmetra.Thermography.IS2;

namespace ClrMarshal
{
    internal class ThumbnailRootHandle : IDisposable
    {
        private PritaraThumbnailDataRoot m_handle;

        public ThumbnailRootHandle(PritaraThumbnailDataRoot _ptr)
        {
            m_handle = _ptr;
        }

        public PritaraThumbnailDataRoot GetHandle()
        {
            return m_handle;
        }

        public PritaraThumbnailDataRoot op_MemberSelection()
        {
            return m_handle;
        }

        private void ReleaseHandle()
        {
            PritaraThumbnailDataRoot handle = m_handle;
            if (handle != null)
            {
                handle.Dispose();
            }
        }

        protected virtual void Dispose(bool disposing)
        {
            if (disposing)
            {
                ReleaseHandle();
            }
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        public void reset(PritaraThumbnailDataRoot _new_ptr)
        {
            PritaraThumbnailDataRoot handle = m_handle;
            // Resetting to the object already held does nothing, so it is not disposed while still
            // stored.
            if (!ReferenceEquals(handle, _new_ptr))
            {
                if (handle != null)
                {
                    handle.Dispose();
                }
                m_handle = _new_ptr;
            }
        }
    }
}
