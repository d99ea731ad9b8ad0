/*
 * Wraps a managed byte array in an owner object that follows the same disposable pattern as the
 * other ClrMarshal handles. The array is held only by reference: reset swaps it, GetHandle exposes
 * it, and Dispose drops the reference and leaves the array to the garbage collector.
 */
namespace ClrMarshal
{
    internal class ByteArrayHandle : global::System.IDisposable
    {
        private byte[] m_handle;

        public ByteArrayHandle()
        {
            m_handle = null;
        }

        public byte[] GetHandle()
        {
            return m_handle;
        }

        private void DestroyHandle()
        {
            if (m_handle != null)
            {
                m_handle = null;
            }
        }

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

        #region "Method 'reset_ptr'"

        /// <summary>
        /// Passing the array already held does nothing. Otherwise the old array is dropped and the
        /// new one is stored, and a null argument leaves the handle empty.
        /// </summary>
        public void reset(byte[] _new_ptr)
        {
            byte[] previous = m_handle;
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

    }
}
