/*
 * Wraps a single PritaraPaletteDataRoot reference and owns it. The wrapper disposes the held
 * object when it is replaced through reset or when the wrapper itself is disposed. Callers read
 * the object through GetHandle or op_MemberSelection; both return the same reference, which may be
 * null.
 */
using System;
using System.Runtime.CompilerServices;

namespace ClrMarshal
{
    internal class AutoPtr : IDisposable
    {

        private Selmetra.Thermography.IS2.PritaraPaletteDataRoot m_handle;


        public AutoPtr(Selmetra.Thermography.IS2.PritaraPaletteDataRoot _ptr)
        {
            this.m_handle = _ptr;
        }

        public Selmetra.Thermography.IS2.PritaraPaletteDataRoot GetHandle()
        {
            return this.m_handle;
        }

        /// <summary>
        /// Only the explicit Dispose path releases the handle. With disposing false nothing
        /// happens, because this class declares no finalizer of its own.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (disposing)
            {
                DisposeHandle();
            }
        }

        void DisposeHandle()
        {
            Selmetra.Thermography.IS2.PritaraPaletteDataRoot handle = this.m_handle;
            if (null != handle)
            {
                ((System.IDisposable)handle).Dispose();
            }
        }

        private bool valid()
        {
            return this.m_handle != null;
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        public Selmetra.Thermography.IS2.PritaraPaletteDataRoot op_MemberSelection()
        {
            return this.m_handle;
        }

        /// <summary>
        /// Replacing the handle with the same reference is a no-op, so the live object is not
        /// disposed. Any other value, including null, disposes the old handle first and then stores
        /// the new one.
        /// </summary>
        public void reset(Selmetra.Thermography.IS2.PritaraPaletteDataRoot _new_ptr)
        {
            Selmetra.Thermography.IS2.PritaraPaletteDataRoot oldHandle = this.m_handle;
            if ((object)oldHandle != (object)_new_ptr)
            {
                if (null != oldHandle)
                {
                    ((System.IDisposable)oldHandle).Dispose();
                }
                this.m_handle = _new_ptr;
            }

        }
    }
}
