/*
 * Holds one SafeFileHandle as its sole owner and passes it on by moving it. The constructor that
 * takes another AudioFileHandle moves the handle out of the source. reset disposes the old handle
 * before storing a new one, and release hands the handle back without disposing it. Dispose closes
 * whatever is still held. GetHandle and op_MemberSelection only lend the handle, so callers must
 * not dispose what they get from them.
 */
using System;
using System.Runtime.InteropServices;
using Microsoft.Win32.SafeHandles;

namespace ClrMarshal
{
    internal class AudioFileHandle : IDisposable
    {
        private SafeFileHandle m_handle;

        // Constructors
        public AudioFileHandle()
        {
            m_handle = null;
        }

        /// <summary>
        /// This moves the handle rather than copying it: _right is left holding null, so disposing
        /// _right no longer closes the handle now held here.
        /// </summary>
        public AudioFileHandle(AudioFileHandle _right)
        {
            SafeFileHandle _temp_handle = _right.m_handle;
            _right.m_handle = null;
            m_handle = _temp_handle;
        }

        // Accessors
        public SafeFileHandle GetHandle()
        {
            return m_handle;
        }

        public SafeFileHandle op_MemberSelection()
        {
            return m_handle;
        }

        public void reset(SafeFileHandle _new_handle)
        {
            // Passing in the handle that is already held does nothing; without this check that
            // handle would be disposed and then stored again.
            if (m_handle != _new_handle)
            {
                if (null != m_handle)
                    ((IDisposable)m_handle).Dispose();
                m_handle = _new_handle;
            }
        }

        // 'release' for auto_handle <-> 'Dispose'+return for unique_handle
        public SafeFileHandle release()
        {
            SafeFileHandle _temp_handle = m_handle;
            // The field is cleared before returning, so a later reset or Dispose leaves the
            // returned handle open and the caller now owns it.
            m_handle = null;
            return _temp_handle;
        }

        private void DisposeHeldHandle()
        {
            if (null != m_handle)
                ((IDisposable)m_handle).Dispose();
        }

        [return: MarshalAs(UnmanagedType.U1)]
        private bool valid() { return m_handle != null; } // internal 'safe' valid semantics

        /// <summary>
        /// The handle is closed only on the disposing path, which is reached through Dispose().
        /// </summary>
        protected virtual void Dispose([MarshalAs(UnmanagedType.U1)] Boolean disposing)
        {
            if (disposing)
            {
                DisposeHeldHandle();
            }
        }

        public void Dispose()
        {
            this.Dispose(true);
            GC.SuppressFinalize(this);
        }
    }
}
