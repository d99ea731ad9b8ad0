/*
 * Holds at most one palette scale proxy and disposes it when it is replaced or when the holder is
 * disposed. Callers hand an object over with reset and read it back with get, and reset(null)
 * releases the held object and leaves the holder empty.
 */
using System;
using Selmetra.Thermography.IRImage;

namespace ClrMarshal
{
    /// <summary>
    /// Provides automatic object disposal, similar to the C# using statement.
    /// It takes ownership of the held object and ensures that it is properly disposed.
    /// </summary>
    internal class GcRootHandle : IDisposable
    {
        private IRImagePritara.IRPaletteScaleProxyPritaraInternal m_handle;

        // Default ctor
        public GcRootHandle()
        {
            m_handle = null;
        }

        public IRImagePritara.IRPaletteScaleProxyPritaraInternal get()
        {
            return m_handle;
        }

        public void reset()
        {
            reset(null);
        }

        public void reset(IRImagePritara.IRPaletteScaleProxyPritaraInternal _new_ptr)
        {
            // Passing the object already held does nothing, so an instance is never disposed and
            // then kept.
            if (!ReferenceEquals(m_handle, _new_ptr))
            {
                if (valid())
                {
                    IRImagePritara.IRPaletteScaleProxyPritaraInternal _old_ptr = m_handle;
                    _old_ptr.Dispose();
                }

                m_handle = _new_ptr;
            }
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Only the explicit Dispose path releases the held object; with disposing false nothing is
        /// touched.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (disposing)
            {
                DisposeHandle();
            }
        }

        private void DisposeHandle()
        {
            if (valid())
            {
                IRImagePritara.IRPaletteScaleProxyPritaraInternal _old_ptr = m_handle;
                _old_ptr.Dispose();
            }
        }

        private bool valid()
        {
            return m_handle != null;
        }
    }
}
