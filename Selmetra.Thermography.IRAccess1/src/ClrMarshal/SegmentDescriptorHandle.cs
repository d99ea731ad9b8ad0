/*
 * Ownership wrappers for two disposable resources: an IS2 segment descriptor and a GDI+ Graphics.
 * Each holds one reference and disposes it when the wrapper is disposed. reset swaps in a new
 * object and disposes the old one unless it is the same instance. For the descriptor, release
 * gives up ownership, so a later disposal no longer touches it.
 */
using System;
using Selmetra.Thermography.IS2 ;

namespace ClrMarshal
{
    internal class SegmentDescriptorHandle : IDisposable
	{
        private IS2SegmentDescriptor  m_handle ;

        public SegmentDescriptorHandle(IS2SegmentDescriptor _ptr)
        {
            m_handle = _ptr ;
        }

        public SegmentDescriptorHandle()
        {
            m_handle = null ;
        }

        public IS2SegmentDescriptor GetHandle() { return m_handle ; }
        public IS2SegmentDescriptor op_MemberSelection() { return m_handle ; }

		/// <summary>
		/// Ownership passes to the caller; clearing the field means a later Dispose or reset will
		/// not dispose the returned descriptor.
		/// </summary>
		public IS2SegmentDescriptor release()
		{
            IS2SegmentDescriptor tmp = m_handle ;
			m_handle = null ;
			return tmp ;
		}

        public void reset(IS2SegmentDescriptor _new_ptr)
        {
            IS2SegmentDescriptor tmp = m_handle ;
            // Resetting to the object already held is skipped, since disposing it first would
            // leave the wrapper holding a disposed descriptor.
            if ((object)tmp != (object)_new_ptr) 
            {
                if (null != tmp) 
                {
                    ((IDisposable)tmp).Dispose() ;
                }
                m_handle = _new_ptr ;
            }
        }

		private void ReleaseHandle()
		{
            IS2SegmentDescriptor tmp = m_handle ;
            if (null != tmp) 
			{
                ((IDisposable)tmp).Dispose() ;
			}
		}

		private bool valid() { return (m_handle != null) ; }

        /// <summary>
        /// The descriptor is released only on an explicit Dispose; with disposing false nothing
        /// happens.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (disposing)
                ReleaseHandle() ;
        }

        public void Dispose()
        {
            Dispose(true) ;
            GC.SuppressFinalize(this) ;
        }
	}

    internal class GraphicsHandle : IDisposable
    {
        private System.Drawing.Graphics  m_handle ;

        public GraphicsHandle()
        {
            m_handle = null ;
        }

        public System.Drawing.Graphics GetHandle() { return m_handle ; }
        public System.Drawing.Graphics op_MemberSelection() { return m_handle ; }

        /// <summary>
        /// Disposes the current Graphics and leaves the wrapper empty.
        /// </summary>
        public void reset()
        {
            reset((System.Drawing.Graphics)null) ;
        }

        public void reset(System.Drawing.Graphics _new_ptr)
        {
            System.Drawing.Graphics tmp = m_handle ;
            if (tmp != _new_ptr) 
            {
                if (null != tmp) 
                {
                    tmp.Dispose() ;
                }
                m_handle = _new_ptr ;
            }
        }

		private void ReleaseHandle()
		{
            System.Drawing.Graphics tmp = m_handle ;
            if (null != tmp) 
			{
                tmp.Dispose() ;
			}
		}

		private bool valid() { return (m_handle != null) ; }

        protected virtual void Dispose(bool disposing)
        {
            if (disposing)
                ReleaseHandle() ;
        }

        public void Dispose()
        {
            Dispose(true) ;
            GC.SuppressFinalize(this) ;
        }
    }
}
