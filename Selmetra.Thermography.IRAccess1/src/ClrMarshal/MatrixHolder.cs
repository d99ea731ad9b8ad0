/*
 * Owns at most one Drawing2D Matrix and disposes it. Dispose and reset dispose the held matrix.
 * release returns it without disposing and leaves the holder empty. A matrix passed to the
 * constructor or to reset belongs to the holder from then on, so it must not be disposed
 * elsewhere.
 */
namespace ClrMarshal
{
    using System;
    using System.Drawing.Drawing2D;
    using System.Runtime.CompilerServices;
    using System.Runtime.InteropServices;

    internal class MatrixHolder : IDisposable
    {
        private Matrix m_handle;

        public MatrixHolder()
        {
            this.m_handle = null;
        }

        public MatrixHolder(Matrix _ptr)
        {
            this.m_handle = _ptr;
        }

        private void DestroyHandle()
        {
            Matrix handle = this.m_handle;
            if (handle != null)
            {
                ((IDisposable) handle).Dispose();
            }
        }

        [return: MarshalAs(UnmanagedType.U1)]
        private bool valid()
        {
            return this.m_handle != null;
        }

        /// <summary>
        /// Only the disposing path frees the matrix, so the matrix is disposed only if Dispose() is
        /// called.
        /// </summary>
        protected virtual void Dispose([MarshalAs(UnmanagedType.U1)] bool disposing)
        {
            if (disposing)
            {
                this.DestroyHandle();
            }
        }

        public void Dispose()
        {
            this.Dispose(true);
            GC.SuppressFinalize(this);
        }

        [SpecialName]
        public Matrix op_MemberSelection()
        {
            return this.m_handle;
        }

        public void reset(Matrix _new_ptr)
        {
            Matrix handle = this.m_handle;
            // Resetting to the matrix already held does nothing. Disposing it first would leave
            // the holder pointing at a disposed matrix.
            if ((object) handle != (object) _new_ptr)
            {
                if (handle != null)
                {
                    ((IDisposable) handle).Dispose();
                }
                this.m_handle = _new_ptr;
            }
        }

        public Matrix release()
        {
            Matrix handle = this.m_handle;
            // The field is cleared before returning, so a later Dispose leaves the returned matrix
            // alone and the caller now owns it.
            this.m_handle = null;
            return handle;
        }
    }
}
