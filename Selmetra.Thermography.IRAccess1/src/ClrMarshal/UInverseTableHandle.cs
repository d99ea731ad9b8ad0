/*
 * Owns one UInverseTableBase and disposes it when this handle is disposed or when reset installs a
 * different table. GetTable and op_MemberSelection return the same object and leave ownership with
 * the handle.
 */
using System;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using Selmetra.Thermography.IRImage;

namespace ClrMarshal
{
    /// <summary>
    /// Owns a UInverse table and disposes it when released or replaced.
    /// </summary>
    internal class UInverseTableHandle : IDisposable
    {
        private UInverseTableBase m_handle;

        /// <summary>
        /// The handle owns the passed table from here on, and it may be null.
        /// </summary>
        public UInverseTableHandle(UInverseTableBase _ptr)
        {
            m_handle = _ptr;
        }

        [SpecialName]
        public UInverseTableBase op_MemberSelection()
        {
            return m_handle;
        }

        private void DestroyHandle()
        {
            if (m_handle != null)
            {
                ((IDisposable)m_handle).Dispose();
            }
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

        public UInverseTableBase GetTable()
        {
            return m_handle;
        }

        /// <summary>
        /// The comparison is by reference, since the casts to object bypass any overloaded
        /// operator. Passing the table already held keeps it alive, while any other value,
        /// including null, first disposes the old table.
        /// </summary>
        public void reset(UInverseTableBase _new_ptr)
        {
            if ((object)m_handle != (object)_new_ptr)
            {
                if (m_handle != null)
                    ((IDisposable)m_handle).Dispose();

                m_handle = _new_ptr;
            }
        }
    }
}
