/*
 * Holds the array of ListArrayNode structs behind a ListArray and exposes it through an ownership
 * API. The array can be given at construction, swapped with reset, read with GetHandle, or taken
 * back with release. Dispose and reset only drop the reference, because the nodes are plain
 * structs in a managed array and need no separate freeing.
 */
namespace ClrMarshal
{
    internal partial class NodeBufferHandle : global::System.IDisposable
    {
        private Selmetra.Thermography.LibSupport1.ListArray.ListArrayNode[] m_handle;

        public NodeBufferHandle()
        {
            m_handle = null;
        }

        #region "Method '_dtor'"

        private void DestroyHandle()
        {
            if (m_handle != null)
            {
                m_handle = null;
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

        #region "Ctor/dtor variation modified as 'CtObjOwn'"

        /// <summary>
        /// Stores the given array as is, and null is accepted.
        /// </summary>
        public NodeBufferHandle(Selmetra.Thermography.LibSupport1.ListArray.ListArrayNode[] _ptr)
        {
            m_handle = _ptr;
        }

        #endregion

        #region "Method 'get_ptr'"

        public Selmetra.Thermography.LibSupport1.ListArray.ListArrayNode[] GetHandle()
        {
            return m_handle;
        }

        #endregion

        #region "Method 'reset_ptr'"

        /// <summary>
        /// Passing the array already held does nothing. Otherwise the old reference is simply
        /// replaced.
        /// </summary>
        public void reset(Selmetra.Thermography.LibSupport1.ListArray.ListArrayNode[] _new_ptr)
        {
            Selmetra.Thermography.LibSupport1.ListArray.ListArrayNode[] previous = m_handle;
            if (previous != _new_ptr)
            {
                if (previous != null)
                {
                    m_handle = null;
                }
                m_handle = _new_ptr;
            }
        }

        #endregion

        #region "Method 'remove_ptr'"
        /// <summary>
        /// Returns the held array and clears the handle, so a later Dispose or reset no longer
        /// refers to the returned array.
        /// </summary>
        public Selmetra.Thermography.LibSupport1.ListArray.ListArrayNode[] release()
        {
            Selmetra.Thermography.LibSupport1.ListArray.ListArrayNode[] result = m_handle;
            m_handle = null;
            return result;
        }
        #endregion
    }
}
