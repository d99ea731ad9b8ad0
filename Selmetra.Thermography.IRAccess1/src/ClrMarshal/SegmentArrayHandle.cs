/*
 * Holds one reference to an array of U-inverse segment records and moves it between holders. get
 * reads it, reset replaces it, and release hands it out and empties the holder. op_Assign takes
 * another handle's array and leaves that handle empty. Disposing with true only drops the
 * reference, since the array is managed memory.
 */
using System;
using System.Runtime.InteropServices;
using Selmetra.Thermography.IS2;

namespace ClrMarshal
{
    internal class SegmentArrayHandle : IDisposable
    {
        private IRImageCoefficientsGladiator.GLADIATOR_UINVERSE_SEGMENT_ATTRIBUTES[] m_handle;

        public SegmentArrayHandle(IRImageCoefficientsGladiator.GLADIATOR_UINVERSE_SEGMENT_ATTRIBUTES[] ptr)
        {
            m_handle = ptr;
        }

        public IRImageCoefficientsGladiator.GLADIATOR_UINVERSE_SEGMENT_ATTRIBUTES[]
        get()
        {
            return m_handle;
        }

        private void
        DestroyHandle()
        {
            if (m_handle != null)
            {
                m_handle = null;
            }
        }

        [return: MarshalAs(UnmanagedType.U1)]
        private Boolean
        valid()
        {
            return m_handle != null;
        }

        protected virtual void Dispose([MarshalAs(UnmanagedType.U1)]Boolean disposing)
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

        public SegmentArrayHandle
        op_Assign(SegmentArrayHandle right)
        {
            // The source is emptied before reset, so afterwards only this handle holds the array.
            IRImageCoefficientsGladiator.GLADIATOR_UINVERSE_SEGMENT_ATTRIBUTES[] taken = right.m_handle;
            right.m_handle = null;
            reset(taken);
            return this;
        }

        public void
        reset(IRImageCoefficientsGladiator.GLADIATOR_UINVERSE_SEGMENT_ATTRIBUTES[] newPtr)
        {
            // Passing the array already held leaves the handle unchanged.
            if (m_handle != newPtr)
            {
                DestroyHandle();
                m_handle = newPtr;
            }
        }

        public IRImageCoefficientsGladiator.GLADIATOR_UINVERSE_SEGMENT_ATTRIBUTES[]
        release()
        {
            // After release, get returns null and Dispose has nothing to drop.
            IRImageCoefficientsGladiator.GLADIATOR_UINVERSE_SEGMENT_ATTRIBUTES[] taken = m_handle;
            m_handle = null;
            return taken;
        }
    }
}
