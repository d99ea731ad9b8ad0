/*
 * Holds one short[] reference that callers install with reset, read with GetArray, or take back
 * with release; disposing drops the reference without touching the array itself.
 */
using System;
using System.Runtime.InteropServices;

namespace ClrMarshal
{
    /// <summary>
    /// Owns a reference to an array of 16-bit values.
    /// </summary>
    internal class ShortArrayHandle : IDisposable
    {
        private short[] m_handle;

        public ShortArrayHandle()
        {
            m_handle = null;
        }

        public short[] GetArray()
        {
            return m_handle;
        }

        private void DestroyHandle()
        {
            if (m_handle != null)
                m_handle = null;
        }

        [return: MarshalAs(UnmanagedType.U1)]
        private bool valid()
        {
            return m_handle != null;
        }

        protected virtual void Dispose([MarshalAs(UnmanagedType.U1)] bool disposing)
        {
            if (disposing)
            {
                DestroyHandle();
            }
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Passing the array already held does nothing; any other value, null included, replaces
        /// the stored reference.
        /// </summary>
        public void reset(short[] _new_ptr)
        {
            if (m_handle != _new_ptr)
            {
                if (m_handle != null)
                    m_handle = null;

                m_handle = _new_ptr;
            }
        }

        /// <summary>
        /// The caller gets the array and the field is cleared, so later GetArray calls return null.
        /// </summary>
        public short[] release()
        {
            short[] _old_ptr = m_handle;
            m_handle = null;

            return _old_ptr;
        }
    }
}
