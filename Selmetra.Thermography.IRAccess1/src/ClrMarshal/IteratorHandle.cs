/*
 * Two disposable owners: IteratorHandle holds the iterator given to its constructor, and
 * GraphicsPathHandle holds a graphics path set through reset. Each hands the held object out
 * unchanged through GetHandle and op_MemberSelection. Public Dispose calls Dispose(true), which
 * runs _dtor to release the held object, then suppresses finalization.
 */
using System;

using Selmetra.Thermography.IRAccess;


namespace ClrMarshal
{
	internal class IteratorHandle : IDisposable
	{
		IRasterizedIRMarkerIterator m_handle;

		public IteratorHandle( IRasterizedIRMarkerIterator _ptr )
		{
			m_handle = _ptr;
		} // constructor

		public IRasterizedIRMarkerIterator GetHandle()
		{
			return m_handle;
		} // GetHandle

		public IRasterizedIRMarkerIterator op_MemberSelection()
		{
			return m_handle;
		} // op_MemberSelection

		void _dtor()
		{
			IRasterizedIRMarkerIterator handle = m_handle;
			if ( handle != null )
			{
				// The iterator interface is not itself disposable, so the cast decides at runtime;
				// an iterator that does not implement IDisposable is kept as is.
				IDisposable to_dispose = handle as IDisposable;
				if (to_dispose != null)
					to_dispose.Dispose();
			} // if
		} // destructor

		[return: System.Runtime.InteropServices.MarshalAs( System.Runtime.InteropServices.UnmanagedType.U1)]
		bool valid()
		{
			return ( m_handle != null );
		} // valid

		#region IDisposable Members

		protected virtual void Dispose( [System.Runtime.InteropServices.MarshalAs( System.Runtime.InteropServices.UnmanagedType.U1 )] bool disposing )
		{
			// Only Dispose(true), the call made by public Dispose, reaches _dtor and releases the
			// held iterator.
			if ( disposing == true )
			{
				_dtor();
			} // if ( disposing == true )
		} // Dispose

		public void Dispose()
		{
			Dispose( true );
			GC.SuppressFinalize( this );
		} // Dispose

		#endregion
	} // class IteratorHandle

	internal class GraphicsPathHandle : IDisposable
	{
		System.Drawing.Drawing2D.GraphicsPath m_handle;

		public GraphicsPathHandle()
		{
			// The handle starts empty; a path arrives only through reset, which takes ownership of
			// it.
			m_handle = null;
			
		} // constructor

		public System.Drawing.Drawing2D.GraphicsPath GetHandle()
		{
			return m_handle;
		} // GetHandle

		public System.Drawing.Drawing2D.GraphicsPath op_MemberSelection()
		{
			return m_handle;
		} // op_MemberSelection

		public void reset( System.Drawing.Drawing2D.GraphicsPath _new_ptr)
		{
			System.Drawing.Drawing2D.GraphicsPath old_ptr = this.m_handle;
			// Passing the path already held does nothing, so reset never disposes the path it
			// keeps. Passing null disposes the current path and leaves the handle empty.
			if ( old_ptr != _new_ptr ) // if we already don't have the handle
			{
				if ( old_ptr != null ) // if our handle is valid
					old_ptr.Dispose(); // delete it

				m_handle = _new_ptr; // remember new handle
			} // if
		} // reset

		void _dtor()
		{
			if ( m_handle == null )
				return;

			try
			{
			}
			finally
			{
				System.Drawing.Drawing2D.GraphicsPath to_dispose = m_handle;
				if ( to_dispose != null )
					to_dispose.Dispose();
			} // try finally
		} // destructor
		[return: System.Runtime.InteropServices.MarshalAs( System.Runtime.InteropServices.UnmanagedType.U1)]
		bool valid()
		{
			return ( m_handle != null );
		} // valid
		#region IDisposable Members

		protected virtual void Dispose( [System.Runtime.InteropServices.MarshalAs( System.Runtime.InteropServices.UnmanagedType.U1 )] bool disposing )
		{
			if ( disposing == true )
			{
				// Disposing the owner disposes the current path but leaves it stored, so GetHandle
				// still returns it afterwards.
				_dtor();
			} // if ( disposing == true )
		} // Dispose

		public void Dispose()
		{
			Dispose( true );
			GC.SuppressFinalize( this );
		} // Dispose

		#endregion
	} // class GraphicsPathHandle
} // ClrMarshal
