/*
 * Holds one NemesisCameraInfoRoot and owns it: the held object is disposed when the holder is
 * disposed, or when reset swaps in a different object. GetPointer and op_MemberSelection both
 * return the same raw reference, and ownership stays with the holder.
 */
using System;
using System.Runtime.InteropServices;

namespace ClrMarshal
{
    internal class CameraInfoHandle : IDisposable
    {
        private Selmetra.Thermography.IS2.NemesisCameraInfoRoot m_handle;

        public CameraInfoHandle(Selmetra.Thermography.IS2.NemesisCameraInfoRoot _ptr)
        {
            m_handle = _ptr;
        }

        public Selmetra.Thermography.IS2.NemesisCameraInfoRoot GetPointer()
        {
            return m_handle;
        }

        [System.Runtime.CompilerServices.SpecialName]
        public Selmetra.Thermography.IS2.NemesisCameraInfoRoot op_MemberSelection()
        {
            return m_handle;
        }

        /// <summary>
        /// Disposes the held object if there is one, but does not clear m_handle.
        /// </summary>
        private void destructor()
        {
            Selmetra.Thermography.IS2.NemesisCameraInfoRoot handle = m_handle;
            if (handle != null)
                handle.Dispose();
        }

        [return: System.Runtime.InteropServices.MarshalAs(UnmanagedType.U1)]
        private bool valid()
        {
            return m_handle != null ? true : false;
        }

        /// <summary>
        /// Only the explicit path (disposing true) releases the held object; no finalizer is
        /// declared here, so false does nothing.
        /// </summary>
        protected virtual void Dispose([MarshalAs(UnmanagedType.U1)] bool disposing)
        {
            if (disposing)
                destructor();
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        public void reset(Selmetra.Thermography.IS2.NemesisCameraInfoRoot _new_ptr)
        {
            Selmetra.Thermography.IS2.NemesisCameraInfoRoot temp = m_handle;
            // Resetting to the object already held does nothing, so it is never disposed while
            // still in use; reset(null) disposes the current object and empties the holder.
            if (temp != _new_ptr)
            {
                if (temp != null)
                    temp.Dispose();
                m_handle = _new_ptr;
            }
        }

    };
}
