/*
 * Holds one PritaraCalibratedMeasurementPoint_V2 and disposes it when it is replaced through reset
 * or when the holder itself is disposed. GetPoint and op_MemberSelection both return the held
 * object without giving up ownership, so callers must not dispose what they receive.
 */
namespace ClrMarshal
{
    using Selmetra.Thermography.IS2;
    using System;
    using System.Runtime.InteropServices;
    using System.Runtime.CompilerServices;

    internal class PointV2Handle : IDisposable
    {
        private PritaraCalibratedMeasurementPoint_V2 m_handle;

        public PointV2Handle(PritaraCalibratedMeasurementPoint_V2 _ptr)
        {
            this.m_handle = _ptr;
        }

        public PritaraCalibratedMeasurementPoint_V2 GetPoint()
        {
            return this.m_handle;
        }

        /// <summary>
        /// Disposes the old point only when the new one is a different instance, so passing the
        /// point already held leaves it alive; passing null releases the current point.
        /// </summary>
        public void reset(PritaraCalibratedMeasurementPoint_V2 _new_ptr)
        {
            PritaraCalibratedMeasurementPoint_V2 m_handle = this.m_handle;
            if (m_handle != _new_ptr)
            {
                if (m_handle != null)
                {
                    m_handle.Dispose();
                }
                this.m_handle = _new_ptr;
            }
        }

        /// <summary>
        /// Disposes the held point but leaves the field pointing at it, so GetPoint still returns
        /// the disposed object afterwards.
        /// </summary>
        private void ReleaseHandle()
        {
            PritaraCalibratedMeasurementPoint_V2 m_handle;
            if (this.m_handle != null)
            {
                m_handle = this.m_handle;
                if (m_handle != null)
                {
                    m_handle.Dispose();
                }
            }
        }

        [return: MarshalAs(UnmanagedType.U1)]
        private bool valid()
        {
            return (this.m_handle != null);
        }

        protected virtual void Dispose([MarshalAs(UnmanagedType.U1)] bool disposing)
        {
            if (disposing)
            {
                this.ReleaseHandle();
            }
        }

        public void Dispose()
        {
            this.Dispose(true);
            GC.SuppressFinalize(this);
        }

        [SpecialName]
        public PritaraCalibratedMeasurementPoint_V2 op_MemberSelection()
        {
            return this.m_handle;
        }
    }
}
