/*
 * Holds one palette data root object and owns it, disposing it when the holder is disposed or when
 * reset replaces it with a different object. Callers should not dispose a held object themselves,
 * because Dispose(true) releases it and reset disposes the old object before storing the new one.
 */
using System.Runtime.InteropServices;

namespace ClrMarshal
{
    internal class HandleHolder3 : System.IDisposable
    {
        private Selmetra.Thermography.IS2.RomulusPaletteDataRoot m_handle;
        public HandleHolder3(Selmetra.Thermography.IS2.RomulusPaletteDataRoot _ptr) { m_handle = _ptr; }

        public Selmetra.Thermography.IS2.RomulusPaletteDataRoot GetHandle() => m_handle;

        void ReleaseHandle()
        {
            Selmetra.Thermography.IS2.RomulusPaletteDataRoot target;
            Selmetra.Thermography.IS2.RomulusPaletteDataRoot current = m_handle;
            if (current != null)
            {
                target = current;
                if (target != null) target.Dispose();
            }
        }

        protected virtual void Dispose([MarshalAs(UnmanagedType.U1)] bool disposing)
        {
            if (disposing)
                ReleaseHandle();
        }

        public void Dispose()
        {
            Dispose(true);
            System.GC.SuppressFinalize(this);
        }

        public Selmetra.Thermography.IS2.RomulusPaletteDataRoot op_MemberSelection() => m_handle;

        /// <summary>
        /// Passing the object already held does nothing, so reset never disposes an object it is
        /// about to keep; reset(null) disposes the current object and leaves the holder empty.
        /// </summary>
        public void reset(Selmetra.Thermography.IS2.RomulusPaletteDataRoot _new_ptr)
        {
            Selmetra.Thermography.IS2.RomulusPaletteDataRoot current = m_handle;
            if (current != _new_ptr)
            {
                if (current != null)
                {
                    Selmetra.Thermography.IS2.RomulusPaletteDataRoot target = current;
                    if (target != null) target.Dispose();
                }
                m_handle = _new_ptr;
            }
        }
    }
}
