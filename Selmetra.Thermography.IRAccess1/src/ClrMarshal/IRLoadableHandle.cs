/*
 * Wraps an IRLoadable so that disposing the wrapper disposes the wrapped object. Both accessors
 * return the same reference, and a null reference makes disposal do nothing.
 */
using System;
using Selmetra.Thermography.IRAccess ;

namespace ClrMarshal
{
    internal class IRLoadableHandle : IDisposable
	{
        private IRLoadable  m_handle ;

        public IRLoadableHandle(IRLoadable _ptr)
        {
            m_handle = _ptr ;
        }

        public IRLoadable GetHandle() { return m_handle ; }
        public IRLoadable op_MemberSelection() { return m_handle ; }

		private void ReleaseHandle()
		{
            IRLoadable tmp = m_handle ;
            // The object cast makes this a plain reference null check, bypassing any operator
            // overloads on IRLoadable.
            if (null != (object)tmp) 
			{
                ((IDisposable)tmp).Dispose() ;
			}
		}

		private bool valid() { return ((object)m_handle != null) ; }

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
