/*
 * Provides owner handles for two inverse-table objects, one for FlexCam and one for Gladiator,
 * following the pattern of the other handle classes. One field holds the table. reset disposes the
 * old table when a different one is stored, release hands the table out without disposing it, and
 * Dispose disposes whatever is still held. Since neither class declares a finalizer, a table held
 * here is disposed only by an explicit Dispose, a using statement or a reset.
 */
using System;

namespace ClrMarshal
{
    class FlexCamTableHandle : IDisposable
    {
        /// <summary>
        /// The owned FlexCam table, or null; null until reset is first called, because the only
        /// constructor leaves it empty.
        /// </summary>
        private Selmetra.Thermography.IRImage.UInverseTableFlexCam m_handle;
        public FlexCamTableHandle()
        {
            this.m_handle = null;
        }
        
        public Selmetra.Thermography.IRImage.UInverseTableFlexCam get()
        {
            return m_handle;
        }
        
        /// <summary>
        /// Storing the same table again is a no-op; a different table makes the current one be
        /// disposed first, and passing null empties the handle.
        /// </summary>
        public void reset(Selmetra.Thermography.IRImage.UInverseTableFlexCam _new_ptr)
        {
            Selmetra.Thermography.IRImage.UInverseTableFlexCam managedPtr = m_handle;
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
        /// Use this to keep a table beyond the handle's lifetime: the field is nulled, so Dispose
        /// will skip it.
        /// </summary>
        public Selmetra.Thermography.IRImage.UInverseTableFlexCam release()
        {
            Selmetra.Thermography.IRImage.UInverseTableFlexCam managedPtr = m_handle;
            m_handle = null;
            return managedPtr;
        }
        /// <summary>
        /// Disposes the table but does not clear the field, so get can still return the disposed
        /// object.
        /// </summary>
        private void privateFinalize()
        {
            Selmetra.Thermography.IRImage.UInverseTableFlexCam managedPtr = m_handle;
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

    class GladiatorTableHandle : IDisposable
    {
        /// <summary>
        /// The owned Gladiator table, or null; same lifetime rules as the FlexCam handle.
        /// </summary>
        private Selmetra.Thermography.IRImage.UInverseTableGladiator m_handle;
        public GladiatorTableHandle()
        {
            this.m_handle = null;
        }
        
        public Selmetra.Thermography.IRImage.UInverseTableGladiator get()
        {
            return m_handle;
        }
        
        /// <summary>
        /// Old table is disposed before the new reference is stored, so after a change nothing else
        /// should still use the previous table.
        /// </summary>
        public void reset(Selmetra.Thermography.IRImage.UInverseTableGladiator _new_ptr)
        {
            Selmetra.Thermography.IRImage.UInverseTableGladiator managedPtr = m_handle;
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
        /// Returns null when nothing is held.
        /// </summary>
        public Selmetra.Thermography.IRImage.UInverseTableGladiator release()
        {
            Selmetra.Thermography.IRImage.UInverseTableGladiator managedPtr = m_handle;
            m_handle = null;
            return managedPtr;
        }
        private void privateFinalize()
        {
            Selmetra.Thermography.IRImage.UInverseTableGladiator managedPtr = m_handle;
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

        /// <summary>
        /// Only the disposing path releases the table; Dispose(false) leaves it alone.
        /// </summary>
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
