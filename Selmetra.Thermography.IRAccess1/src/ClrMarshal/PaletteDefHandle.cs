/*
 * Owns one IRPaletteDef and disposes it when the handle is disposed or when reset stores a
 * different palette definition. release lets a caller take the definition out without it being
 * disposed. Without a finalizer, an undisposed handle never disposes its palette.
 */
using System;

namespace ClrMarshal
{
    class PaletteDefHandle : IDisposable
    {
        /// <summary>
        /// Null until reset stores a palette definition, since the constructor starts empty.
        /// </summary>
        private Selmetra.Thermography.IRImage.IRPaletteDef m_handle;
        public PaletteDefHandle()
        {
            this.m_handle = null;
        }

        public Selmetra.Thermography.IRImage.IRPaletteDef get()
        {
            return m_handle;
        }

        /// <summary>
        /// A repeated reset with the same object keeps it alive; a different object triggers
        /// disposal of the old one first.
        /// </summary>
        public void reset(Selmetra.Thermography.IRImage.IRPaletteDef _new_ptr)
        {
            Selmetra.Thermography.IRImage.IRPaletteDef managedPtr = m_handle;
            if (managedPtr != _new_ptr)
            {
                if (managedPtr != null)
                {
                    IDisposable disposable = managedPtr;
                    if (disposable != null)
                    {
                        disposable.Dispose();
                    }
                }
                m_handle = _new_ptr;
            }
        }

        /// <summary>
        /// Clears the field before returning, so disposing the handle afterwards no longer touches
        /// the returned definition.
        /// </summary>
        public Selmetra.Thermography.IRImage.IRPaletteDef release()
        {
            Selmetra.Thermography.IRImage.IRPaletteDef managedPtr = m_handle;
            m_handle = null;
            return managedPtr;
        }
        private void privateFinalize()
        {
            Selmetra.Thermography.IRImage.IRPaletteDef managedPtr = m_handle;
            if (managedPtr != null)
            {
                IDisposable disposable = managedPtr;
                if (disposable != null)
                {
                    disposable.Dispose();
                }
            }

        }
        private System.Boolean valid()
        {
            return m_handle != null;
        }

        protected virtual void Dispose(System.Boolean disposing)
        {
            if (disposing)
            {
                privateFinalize();
            }
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }
    }
}
