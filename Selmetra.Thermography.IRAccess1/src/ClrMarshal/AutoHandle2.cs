/*
 * Holds at most one DisposableDataBlock at a time. The block is disposed when reset replaces it or
 * when the wrapper is disposed, while release hands it back to the caller without disposing it.
 */
namespace ClrMarshal
{
    // Owning wrapper around a disposable data block; the held block is disposed on reset or dispose.
    internal class AutoHandle2 : System.IDisposable
    {
        private Selmetra.Thermography.LibSupport1.DisposableDataBlock m_handle;

        public AutoHandle2()
        {
            this.m_handle = null;
        }

        public Selmetra.Thermography.LibSupport1.DisposableDataBlock GetHandle()
        {
            return m_handle;
        }

        /// <summary>
        /// Passing the block that is already held does nothing, so a block is never disposed while
        /// it is still stored. Passing null disposes the current block and leaves the wrapper
        /// empty.
        /// </summary>
        public void reset(Selmetra.Thermography.LibSupport1.DisposableDataBlock _new_ptr)
        {
            if (m_handle != _new_ptr)
            {
                if (m_handle != null)
                {
                    m_handle.Dispose();
                }
                m_handle = _new_ptr;
            }
        }

        /// <summary>
        /// Ownership moves to the caller: the block comes back undisposed and the wrapper becomes
        /// empty, so a later Dispose does not touch it.
        /// </summary>
        public Selmetra.Thermography.LibSupport1.DisposableDataBlock release()
        {
            Selmetra.Thermography.LibSupport1.DisposableDataBlock res_ptr = this.m_handle;

            this.m_handle = null;

            return res_ptr;
        }
        #region IDispose implementation.
        protected virtual void Dispose(bool disposing)
        {
            if (disposing)
            {
                cleanup();
            }
        }

        public void Dispose()
        {
            Dispose(true);
            System.GC.SuppressFinalize(this);
        }

        private void cleanup()
        {
            if (m_handle != null)
            {
                m_handle.Dispose();
            }
        }

        private bool valid()
        {
            return (m_handle != null);
        }
        #endregion IDispose implementation.
    }
}
