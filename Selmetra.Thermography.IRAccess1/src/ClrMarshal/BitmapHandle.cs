/*
 * Owns at most one Bitmap and disposes it when it is replaced or when the handle is disposed.
 * PeekBitmap and op_MemberSelection return the bitmap while the handle keeps ownership, and
 * release hands ownership back to the caller.
 */
namespace ClrMarshal
{
    internal class BitmapHandle : System.IDisposable
    {
        System.Drawing.Bitmap m_handle;

        public BitmapHandle()
        {
            this.m_handle = null;
        }

        public BitmapHandle(System.Drawing.Bitmap _ptr)
        {
            this.m_handle = _ptr;
        }

        public void reset()
        {
            reset(null);
        }

        /// <summary>
        /// Disposes the old bitmap before storing the new one. Passing the bitmap already held
        /// changes nothing, so it is not disposed under the caller. reset() with no argument
        /// empties the handle.
        /// </summary>
        public void reset(System.Drawing.Bitmap _new_ptr)
        {
            if (m_handle != _new_ptr)
            {
                if (m_handle != null)
                {
                    if (m_handle != null)
                    {
                        ((System.IDisposable)(m_handle)).Dispose();
                    }
                }

                m_handle = _new_ptr;
            }
        }

        private void DisposeHandle()
        {
            if (m_handle != null)
            {
                if (m_handle != null)
                {
                    ((System.IDisposable)(m_handle)).Dispose();
                }
            }
        }

        [return: System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.U1)]
        private bool valid()
        {
            return (m_handle != null);
        }

        /// <summary>
        /// Only the disposing path disposes the bitmap; with false, nothing is touched.
        /// </summary>
        protected virtual void Dispose([System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.U1)] bool disposing)
        {
            if (disposing)
            {
                DisposeHandle();
            }
        }

        public void Dispose()
        {
            Dispose(true);
            System.GC.SuppressFinalize(this);
        }

        public System.Drawing.Bitmap PeekBitmap()
        {
            return m_handle;
        }

        public System.Drawing.Bitmap op_MemberSelection()
        {
            return m_handle;
        }

        /// <summary>
        /// Empties the handle without disposing the bitmap, so a later reset or Dispose leaves it
        /// alone. The caller then becomes responsible for disposing it.
        /// </summary>
        public System.Drawing.Bitmap release()
        {
            System.Drawing.Bitmap previous = this.m_handle;
            this.m_handle = null;
            return previous;
        }
    }
}
