/*
 * Wraps four kinds of disposable objects in small owning handles that dispose what they hold. Each
 * handle keeps one reference in m_handle. Where reset exists, it disposes the previous object
 * before storing the new one. Where release exists, it hands the object out and clears the field,
 * so the handle's own Dispose no longer touches it. Dispose(true) disposes whatever is still held.
 * IRFileBaseHandle has no reset and is filled only through its constructor.
 */
#pragma warning disable 1591

using Selmetra.Thermography.IRAccess;
using Selmetra.Thermography.IRAccess1;
using Selmetra.Thermography.LibSupport1;
using System;
using System.Runtime.InteropServices;

namespace ClrMarshal
{
    /// <summary>
    /// Owning handle for a BufferedIO_RAM; starts empty, and both GetHandle and op_MemberSelection
    /// return the held object without giving up ownership.
    /// </summary>
    internal class BufferedRamHandle : IDisposable
    {
        private BufferedIO_RAM m_handle;

        public BufferedIO_RAM GetHandle()
        {
            return this.m_handle;
        }

        /// <summary>
        /// Replaces the held object. A non-null previous object is disposed first; passing null
        /// just disposes the current one and leaves the handle empty.
        /// </summary>
        public void reset(BufferedIO_RAM _new_ptr)
        {
            // Resetting with the object already held returns early; otherwise that object would be
            // disposed and then stored, leaving a disposed object in the handle.
            if (object.ReferenceEquals(this.m_handle, _new_ptr))
                return;
            BufferedIO_RAM oldHandle = this.m_handle;
            if (oldHandle != null)
                oldHandle.Dispose();
            this.m_handle = _new_ptr;
        }

        /// <summary>
        /// Gives up ownership: the caller gets the object and must dispose it, and a later Dispose
        /// of this handle does nothing because m_handle is null.
        /// </summary>
        public BufferedIO_RAM release()
        {
            BufferedIO_RAM released = this.m_handle;
            this.m_handle = null;
            return released;
        }

        public BufferedRamHandle()
        {
            this.m_handle = null;
        }

        [return: MarshalAs(UnmanagedType.U1)]
        private bool valid()
        {
            return this.m_handle != null;
        }

        private void DeleteHandle()
        {
            if (this.m_handle == null)
                return;
            this.m_handle.Dispose();
        }

        /// <summary>
        /// Only the disposing path releases the held object; a false argument does nothing.
        /// </summary>
        protected virtual void Dispose([MarshalAs(UnmanagedType.U1)] bool disposing)
        {
            if (disposing)
            {
                this.DeleteHandle();
            }
        }

        public void Dispose()
        {
            this.Dispose(true);
            GC.SuppressFinalize(this);
        }

        public BufferedIO_RAM op_MemberSelection()
        {
            return this.m_handle;
        }
    }

    /// <summary>
    /// Same ownership pattern as BufferedRamHandle for an IRFileObject, but with no release, so a
    /// held object is always disposed by reset or Dispose.
    /// </summary>
    internal class IRFileObjectHandle : IDisposable
    {
        private IRFileObject m_handle;

        public IRFileObject op_MemberSelection()
        {
            return this.m_handle;
        }

        public void reset(IRFileObject _new_ptr)
        {
            if (object.ReferenceEquals(this.m_handle, _new_ptr))
                return;
            IRFileObject irFileObject = this.m_handle;
            if (irFileObject != null)
                irFileObject.Dispose();
            this.m_handle = _new_ptr;
        }

        public IRFileObjectHandle()
        {
            this.m_handle = null;
        }

        [return: MarshalAs(UnmanagedType.U1)]
        private bool valid()
        {
            return this.m_handle != null;
        }

        private void DeleteHandle()
        {
            if (this.m_handle == null)
                return;
            this.m_handle.Dispose();
        }

        protected virtual void Dispose([MarshalAs(UnmanagedType.U1)] bool disposing)
        {
            if (disposing)
            {
                this.DeleteHandle();
            }
        }

        public void Dispose()
        {
            this.Dispose(true);
            GC.SuppressFinalize(this);
        }
    }

    /// <summary>
    /// Takes ownership of the IRFile_Base passed to the constructor; release is the only way to
    /// keep it alive past this handle's Dispose.
    /// </summary>
    internal class IRFileBaseHandle : IDisposable
    {
        private IRFile_Base m_handle;

        public IRFile_Base GetHandle()
        {
            return this.m_handle;
        }

        public IRFile_Base release()
        {
            IRFile_Base irFileBase = this.m_handle;
            this.m_handle = null;
            return irFileBase;
        }

        public IRFileBaseHandle(IRFile_Base _ptr)
        {
            this.m_handle = _ptr;
        }

        [return: MarshalAs(UnmanagedType.U1)]
        private bool valid()
        {
            // Casting to object makes this a plain reference test that ignores any == operator
            // IRFile_Base might define.
            return (object)this.m_handle != null;
        }

        private void DeleteHandle()
        {
            if ((object)this.m_handle == null)
                return;
            this.m_handle.Dispose();
        }

        protected virtual void Dispose([MarshalAs(UnmanagedType.U1)] bool disposing)
        {
            if (disposing)
            {
                this.DeleteHandle();
            }
        }

        public void Dispose()
        {
            this.Dispose(true);
            GC.SuppressFinalize(this);
        }
    }

    /// <summary>
    /// Same reset/Dispose pattern for an IRFileExObject_internal, again without release.
    /// </summary>
    internal class IRFileExObjectHandle : IDisposable
    {
        private IRFileExObject_internal m_handle;

        public IRFileExObject_internal op_MemberSelection()
        {
            return this.m_handle;
        }

        public void reset(IRFileExObject_internal _new_ptr)
        {
            if (object.ReferenceEquals(this.m_handle, _new_ptr))
                return;
            IRFileExObject_internal fileExObjectInternal = this.m_handle;
            if (fileExObjectInternal != null)
                fileExObjectInternal.Dispose();
            this.m_handle = _new_ptr;
        }

        public IRFileExObjectHandle()
        {
            this.m_handle = null;
        }

        [return: MarshalAs(UnmanagedType.U1)]
        private bool valid()
        {
            return this.m_handle != null;
        }

        private void DeleteHandle()
        {
            if (this.m_handle == null)
                return;
            this.m_handle.Dispose();
        }

        protected virtual void Dispose([MarshalAs(UnmanagedType.U1)] bool disposing)
        {
            if (disposing)
            {
                this.DeleteHandle();
            }
        }

        public void Dispose()
        {
            this.Dispose(true);
            GC.SuppressFinalize(this);
        }
    }
}

#pragma warning restore 1591
