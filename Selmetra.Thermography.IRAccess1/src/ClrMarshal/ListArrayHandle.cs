/*
 * Owns one ListArray and disposes it whenever it is replaced or the handle is disposed, so the
 * list lives as long as the handle holds it. LargeBuffersCache keeps its buffer list in one of
 * these and creates the list lazily through reset.
 */
namespace ClrMarshal
{
    internal class ListArrayHandle : global::System.IDisposable
    {
        private Selmetra.Thermography.LibSupport1.ListArray m_handle;

        public ListArrayHandle()
        {
            m_handle = null;
        }

        public Selmetra.Thermography.LibSupport1.ListArray GetHandle()
        {
            return m_handle;
        }

        #region "Method 'reset_ptr'"

        /// <summary>
        /// The previous list is disposed before the new one is stored. Passing the list already
        /// held does nothing, which keeps a list in use from being disposed. reset(null) disposes
        /// the current list and leaves the handle empty, and InitCache relies on that after a
        /// failed allocation.
        /// </summary>
        public void reset(Selmetra.Thermography.LibSupport1.ListArray _new_ptr)
        {
            Selmetra.Thermography.LibSupport1.ListArray previous = m_handle;
            if (previous != _new_ptr)
            {
                if (previous != null)
                {
                    ((global::System.IDisposable)previous).Dispose();
                }
                m_handle = _new_ptr;
            }
        }

        #endregion

        #region "Method '_dtor'"

        private void DestroyHandle()
        {
            if (m_handle != null)
            {
                ((global::System.IDisposable)m_handle).Dispose();
            }
        }

        #endregion

        [return: global::System.Runtime.InteropServices.MarshalAs(global::System.Runtime.InteropServices.UnmanagedType.U1)]
        private bool valid()
        {
            return m_handle != null;
        }

        protected virtual void Dispose([global::System.Runtime.InteropServices.MarshalAs(global::System.Runtime.InteropServices.UnmanagedType.U1)] bool disposing)
        {
            if (disposing)
            {
                DestroyHandle();
            }
        }

        public void Dispose()
        {
            Dispose(true);
            global::System.GC.SuppressFinalize(this);
        }
    }
}
