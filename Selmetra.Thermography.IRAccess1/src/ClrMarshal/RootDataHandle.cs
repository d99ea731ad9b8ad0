/*
 * Owns at most one RomulusVLDataRoot and disposes it when it is replaced through reset or when the
 * handle is disposed. PeekRoot and op_MemberSelection return it without giving up ownership.
 * Unlike BitmapHandle, this handle has no release, so the held root leaves only by being disposed.
 */
namespace ClrMarshal
{
    internal class RootDataHandle : System.IDisposable
    {
        Selmetra.Thermography.IS2.RomulusVLDataRoot m_handle;

        public RootDataHandle(Selmetra.Thermography.IS2.RomulusVLDataRoot _ptr)
        {
            this.m_handle = _ptr;
        }

        public Selmetra.Thermography.IS2.RomulusVLDataRoot PeekRoot()
        {
            return m_handle;
        }

        public Selmetra.Thermography.IS2.RomulusVLDataRoot op_MemberSelection()
        {
            return m_handle;
        }

        /// <summary>
        /// Disposes the current root before storing the new one. Passing the root already held is a
        /// no-op, so it is not disposed under the caller. reset() with no argument empties the
        /// handle.
        /// </summary>
        public void reset(Selmetra.Thermography.IS2.RomulusVLDataRoot _new_ptr)
        {
            if (m_handle != _new_ptr)
            {
                if (m_handle != null)
                {
                    if (m_handle != null)
                    {
                        ((System.IDisposable)(m_handle)).Dispose();
                    }
                }

                m_handle = _new_ptr;
            }
        }

        private void DisposeHandle()
        {
            if (m_handle != null)
            {
                if (m_handle != null)
                {
                    ((System.IDisposable)(m_handle)).Dispose();
                }
            }
        }

        [return: System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.U1)]
        private bool valid()
        {
            return (m_handle != null);
        }

        /// <summary>
        /// With disposing false, nothing is released, so the root is disposed only through
        /// Dispose() or reset.
        /// </summary>
        protected virtual void Dispose([System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.U1)] bool disposing)
        {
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

        public void reset()
        {
            reset(null);
        }
    }
}
