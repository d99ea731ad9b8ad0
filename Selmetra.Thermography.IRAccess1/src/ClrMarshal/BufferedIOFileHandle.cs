/*
 * Wraps single disposable objects (a drawing brush, a buffered I/O file and an IS2 file
 * descriptor) in owner handles that dispose whatever they hold. Each handle keeps one reference.
 * reset swaps in a new object and disposes the previous one, and Dispose disposes the current one.
 * BufferedIOFileHandle and IS2FileDescriptorHandle also offer release, which hands the object back
 * and clears the field so the handle no longer disposes it. None of these classes declares a
 * finalizer, so the held object is disposed only through an explicit Dispose call, a using
 * statement or reset.
 */
using System;

namespace ClrMarshal
{
    class BrushHandle : IDisposable
    {
        /// <summary>
        /// The owned brush, or null when empty; disposed when replaced through reset and when the
        /// handle is disposed.
        /// </summary>
        private System.Drawing.Brush m_handle;

        public BrushHandle()
        {
            this.m_handle = null;
        }

        public System.Drawing.Brush get()
        {
            return m_handle;
        }

        public void reset()
        {
            reset(null);
        }

        /// <summary>
        /// Passing the brush already held does nothing, so it is not disposed under the caller.
        /// Otherwise the old brush is disposed first and then replaced. reset(null) therefore
        /// disposes the current brush and leaves the handle empty.
        /// </summary>
        public void reset(System.Drawing.Brush _new_ptr)
        {
            System.Drawing.Brush managedPtr = m_handle;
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
        /// Disposes the held brush but leaves m_handle pointing at it, so get still returns that
        /// same, now disposed, object afterwards.
        /// </summary>
        private void privateFinalize()
        {
            System.Drawing.Brush managedPtr = m_handle;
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
        /// With disposing false nothing is released.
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
            // SuppressFinalize keeps any finalizer a derived class might add from running after an
            // explicit Dispose.
            GC.SuppressFinalize(this);
        }
    }

    class BufferedIOFileHandle : IDisposable
    {
        private Selmetra.Thermography.LibSupport1.BufferedIO_File m_handle;

        public BufferedIOFileHandle()
        {
            this.m_handle = null;
        }

        public Selmetra.Thermography.LibSupport1.BufferedIO_File get()
        {
            return m_handle;
        }

        /// <summary>
        /// Returns the same reference as get, with no null check, so calling through it on an empty
        /// handle throws.
        /// </summary>
        public Selmetra.Thermography.LibSupport1.BufferedIO_File op_MemberSelection()
        {
            return m_handle;
        }

        /// <summary>
        /// Same rules as BrushHandle.reset: an identical reference is left untouched, and a
        /// different one causes the old file object to be disposed before the new one is stored.
        /// </summary>
        public void reset(Selmetra.Thermography.LibSupport1.BufferedIO_File _new_ptr)
        {
            Selmetra.Thermography.LibSupport1.BufferedIO_File managedPtr = m_handle;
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
        /// Ownership moves to the caller, because the field is cleared before returning, so a later
        /// Dispose or reset will not dispose the returned object. An empty handle returns null.
        /// </summary>
        public Selmetra.Thermography.LibSupport1.BufferedIO_File release()
        {
            Selmetra.Thermography.LibSupport1.BufferedIO_File managedPtr = m_handle;
            m_handle = null;
            return managedPtr;
        }

        private void privateFinalize()
        {
            Selmetra.Thermography.LibSupport1.BufferedIO_File managedPtr = m_handle;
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

    class IS2FileDescriptorHandle : IDisposable
    {
        private Selmetra.Thermography.IS2.IS2FileDescriptor m_handle;
        
        /// <summary>
        /// Takes ownership of _ptr at once; it is disposed by Dispose or by a later reset to a
        /// different object.
        /// </summary>
        public IS2FileDescriptorHandle(Selmetra.Thermography.IS2.IS2FileDescriptor _ptr)
        {
            m_handle = _ptr;
        }

        public IS2FileDescriptorHandle()
        {
            this.m_handle = null;
        }
        
        public Selmetra.Thermography.IS2.IS2FileDescriptor get()
        {
            return m_handle;
        }
        
        public void reset(Selmetra.Thermography.IS2.IS2FileDescriptor _new_ptr)
        {
            Selmetra.Thermography.IS2.IS2FileDescriptor managedPtr = m_handle;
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
        /// Clears the handle and returns the descriptor undisposed, leaving its disposal to the
        /// caller.
        /// </summary>
        public Selmetra.Thermography.IS2.IS2FileDescriptor release()
        {
            Selmetra.Thermography.IS2.IS2FileDescriptor managedPtr = m_handle;
            m_handle = null;
            return managedPtr;
        }
        private void privateFinalize()
        {
            Selmetra.Thermography.IS2.IS2FileDescriptor managedPtr = m_handle;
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
