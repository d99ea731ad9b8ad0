/*
 * Wraps one RomulusImageInfoRoot so its owner can swap it, drop it or dispose it in one place.
 * GetHandle and op_MemberSelection both return the held object, and reset and Dispose release it.
 */
using System;
using Selmetra.Thermography.IS2;

namespace ClrMarshal
{
    internal class ImageInfoHandle : IDisposable
    {
        private RomulusImageInfoRoot m_handle;

        public ImageInfoHandle(RomulusImageInfoRoot _ptr)
        {
            m_handle = _ptr;
        }

        public RomulusImageInfoRoot GetHandle()
        {
            return m_handle;
        }

        private void ReleaseHandle()
        {
            if (m_handle != null)
            {
                ((IDisposable)m_handle).Dispose();
            }
        }

        private bool valid()
        {
            return (m_handle != null);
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

        public RomulusImageInfoRoot op_MemberSelection()
        {
            return m_handle;
        }

        public void reset(RomulusImageInfoRoot _new_ptr)
        {
            // Passing the object already held does nothing, so reset never disposes the block it
            // is about to keep; otherwise the old block is disposed first, then the new one, which
            // may be null, is stored.
            if ((object)m_handle != (object)_new_ptr)
            {
                if (m_handle != null)
                {
                    ((IDisposable)m_handle).Dispose();
                }
                m_handle = _new_ptr;
            }
        }
    }
}
