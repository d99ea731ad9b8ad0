/*
 * Holds one VideoVLDataRoot and owns it, so replacing or disposing the holder disposes the held
 * object. get and op_MemberSelection both return the stored reference without passing ownership
 * on, and reset swaps in a new object after disposing the old one.
 */
namespace ClrMarshal
{
    internal class VideoVLDataHandle : System.IDisposable
    {
        private Selmetra.Thermography.IS2.VideoVLDataRoot m_handle;

        public VideoVLDataHandle(Selmetra.Thermography.IS2.VideoVLDataRoot _ptr)
        {
            m_handle = _ptr;
        }

        public Selmetra.Thermography.IS2.VideoVLDataRoot get()
        {
            return m_handle;
        }

        [System.Runtime.CompilerServices.SpecialName]
        public Selmetra.Thermography.IS2.VideoVLDataRoot op_MemberSelection()
        {
            return m_handle;
        }

        public void reset()
        {
            reset(null);
        }

        public void reset(Selmetra.Thermography.IS2.VideoVLDataRoot _new_ptr)
        {
            Selmetra.Thermography.IS2.VideoVLDataRoot old_ptr = m_handle;
            // Passing the reference already held does nothing, so the live object is never
            // disposed out from under the holder. Otherwise the old object is disposed before the
            // new one is stored, and reset() with null just empties the holder.
            if ((object)old_ptr != (object)_new_ptr)
            {
                if (null != old_ptr)
                {
                    ((System.IDisposable)(old_ptr)).Dispose();
                }
                m_handle = _new_ptr;
            }
        }

        private void DisposeHandle()
        {
            Selmetra.Thermography.IS2.VideoVLDataRoot h = m_handle;
            if (null != h)
            {
                ((System.IDisposable)(h)).Dispose();
            }
        }

        [return: System.Runtime.InteropServices.MarshalAs(
            System.Runtime.InteropServices.UnmanagedType.U1)]
        private bool valid()
        {
            return ((null == m_handle) ? false : true);
        }

        protected virtual void Dispose(
            [System.Runtime.InteropServices.MarshalAs(
            System.Runtime.InteropServices.UnmanagedType.U1)] bool disposing)
        {
            // Only the disposing path releases the held object; with disposing false nothing
            // happens.
            if (disposing)
            {
                DisposeHandle();
            }
        }

        public void Dispose()
        {
            Dispose(true);
            System.GC.SuppressFinalize(this);
        }
    }
}
