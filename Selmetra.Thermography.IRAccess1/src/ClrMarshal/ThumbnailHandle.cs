/*
 * Holds at most one thumbnail data object and disposes it when a different one is put in through
 * reset, or when the holder itself is disposed. Both get and op_MemberSelection return the held
 * object and leave it owned by the holder.
 */
using System;
using Selmetra.Thermography.IS2;


namespace ClrMarshal
{
    internal class ThumbnailHandle : IDisposable
    {
        private RomulusThumbnailDataRoot m_handle;

        public ThumbnailHandle(RomulusThumbnailDataRoot _ptr)
        {
            m_handle = _ptr;
        }

        public RomulusThumbnailDataRoot get()
        {
            return m_handle;
        }

        public RomulusThumbnailDataRoot op_MemberSelection()
        {
            return m_handle;
        }

        /// <summary>
        /// If the same instance is passed again, nothing happens, so a held object is not disposed
        /// while it stays held. Otherwise the old object is disposed first and then the new one,
        /// which may be null, is stored.
        /// </summary>
        public void reset(RomulusThumbnailDataRoot _new_ptr)
        {
            RomulusThumbnailDataRoot old_ptr = m_handle;
            if((object)old_ptr != (object)_new_ptr)
            {
                if(null != old_ptr)
                {
                    ((IDisposable)old_ptr).Dispose();
                }
                m_handle = _new_ptr;
            }
        }

        private void DisposeHandle()
        {
            RomulusThumbnailDataRoot handle = m_handle;
            if(null != handle)
            {
                ((IDisposable)handle).Dispose();
            }
        }

        /// <summary>
        /// Only the disposing path frees the held object. A call with false touches nothing.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if(disposing)
            {
                DisposeHandle();
            }
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }
    }
}
