/*
 * Holds one NemesisPaletteDataRoot and owns it. reset swaps in a new object and disposes the one
 * it replaces, and Dispose disposes the held object. GetHandle and op_MemberSelection both return
 * the held object without giving up ownership, so callers must not dispose it themselves.
 */
namespace ClrMarshal
{
    using System;
    using System.Runtime.InteropServices;
    using Selmetra.Thermography.IS2;

    internal class HandleHolder2 : IDisposable
    {
        private NemesisPaletteDataRoot m_handle;

        public HandleHolder2(NemesisPaletteDataRoot _ptr)
        {
            m_handle = _ptr;
        }

        public NemesisPaletteDataRoot GetHandle()
        {
            return m_handle;
        }

        /// <summary>
        /// Disposes the held object but leaves m_handle set, so after Dispose GetHandle still
        /// returns the disposed object and callers must stop using it.
        /// </summary>
        private void DestroyHandle()
        {
            NemesisPaletteDataRoot handle = m_handle;

            if (handle != null)
            {
                handle.Dispose();
            }
        }

        [return: MarshalAs(UnmanagedType.U1)]
        private bool valid()
        {
            return m_handle != null;
        }

        /// <summary> Implements the <see cref="T:System.IDisposable"> </see> finalization
        /// pattern.
        /// </summary>
        protected virtual void Dispose([MarshalAs(UnmanagedType.U1)] bool disposing)
        {
            if (disposing)
            {
                DestroyHandle();
            }
        }

        /// <summary> Implements the <see cref="T:System.IDisposable"> </see> finalization
        /// pattern.
        /// </summary>
        public void Dispose()
        {
            this.Dispose(true);
            System.GC.SuppressFinalize(this);
        }

        [System.Runtime.CompilerServices.SpecialName]
        public NemesisPaletteDataRoot op_MemberSelection()
        {
            return m_handle;
        }

        public void reset(NemesisPaletteDataRoot _new_ptr)
        {
            NemesisPaletteDataRoot oldHandle = m_handle;

            // The comparison stops reset(sameObject) from disposing the object it is about to
            // keep. reset(null) on an empty holder does nothing.
            if (oldHandle != _new_ptr)
            {
                if (oldHandle != null)
                {
                    oldHandle.Dispose();
                }

                m_handle = _new_ptr;
            }
        }
    }
}
