/*
 * Holds at most one palette-scale proxy reference and owns it. The holder disposes that reference
 * when reset replaces it with another one, or when the holder itself is disposed. get returns the
 * current reference and the holder keeps ownership of it.
 */
using System;
using Selmetra.Thermography.IRImage;

namespace ClrMarshal
{
    internal partial class ManagedHandleHolder : IDisposable
    {
        private IRImageRomulus.IRPaletteScaleProxyRomulusInternal m_handle;

        private void ReleaseHandle()
        {
            IRImageRomulus.IRPaletteScaleProxyRomulusInternal handle = m_handle;
            if (handle != null)
            {
                ((IDisposable)handle).Dispose();
            }
        }

        private bool valid()
        {
            return m_handle != null;
        }

        /// <summary>
        /// Only a call with true releases the held object; a call with false releases nothing.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (disposing)
            {
                ReleaseHandle();
            }
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        public ManagedHandleHolder()
        {
            m_handle = null;
        }

        public IRImageRomulus.IRPaletteScaleProxyRomulusInternal get()
        {
            return m_handle;
        }

        public void reset()
        {
            reset(null);
        }

        public void reset(IRImageRomulus.IRPaletteScaleProxyRomulusInternal _new_ptr)
        {
            IRImageRomulus.IRPaletteScaleProxyRomulusInternal current = m_handle;
            // Passing the instance already held does nothing, so the object being installed is
            // never disposed. The parameterless reset disposes the current object and leaves the
            // slot null.
            if (!ReferenceEquals(current, _new_ptr))
            {
                if (current != null)
                {
                    ((IDisposable)current).Dispose();
                }
                m_handle = _new_ptr;
            }
        }
    }
}
