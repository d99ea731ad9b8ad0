/*
 * Each class owns one disposable object (an AutoResetEvent, ManualResetEvent, Semaphore or
 * PCMAudioPlaybackBuffer). reset swaps in a new object and disposes the one it replaces, and
 * Dispose disposes whatever is still held. PlaybackBufferPtr can also move its buffer between
 * wrappers with op_Assign, or give it up without disposing through release.
 */
using System;
using System.Runtime.CompilerServices;
using System.Threading;
using Selmetra.Thermography.AudioLib;

namespace HandleWrappers
{
	/// <summary>
	/// Starts empty; GetPointer returns the held event, or null until reset(handle) stores one.
	/// </summary>
	internal class AutoResetEventPtr : IDisposable
	{
		private AutoResetEvent m_handle;
		public AutoResetEventPtr()
		{
			m_handle = null;
		}
		public AutoResetEvent GetPointer()
		{
			return m_handle;
		}
		public void reset()
		{
			reset(null);
		}
		/// <summary>
		/// Passing the event already held does nothing, so an object still in use is not disposed;
		/// otherwise the old event is disposed before the new one, possibly null, is stored.
		/// </summary>
		public void reset(AutoResetEvent _new_ptr)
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
		private void DestroyHandle()
		{
			if (m_handle != null)
			{
				m_handle.Dispose();
			}
		}
		private bool valid()
		{
			return m_handle != null;
		}
		protected virtual void Dispose(bool disposing)
		{
			if (disposing)
			{
				DestroyHandle();
			}
		}
		public void Dispose()
		{
			Dispose(true);
			GC.SuppressFinalize(this);
		}
	}

	/// <summary>
	/// Same ownership rules as AutoResetEventPtr, applied to a ManualResetEvent.
	/// </summary>
	internal class ManualResetEventPtr : IDisposable
	{
		private ManualResetEvent m_handle;
		public ManualResetEventPtr()
		{
			m_handle = null;
		}
		public ManualResetEvent GetPointer()
		{
			return m_handle;
		}
		public void reset()
		{
			reset(null);
		}
		public void reset(ManualResetEvent _new_ptr)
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
		private void DestroyHandle()
		{
			if (m_handle != null)
			{
				m_handle.Dispose();
			}
		}
		private bool valid()
		{
			return m_handle != null;
		}
		protected virtual void Dispose(bool disposing)
		{
			if (disposing)
			{
				DestroyHandle();
			}
		}
		public void Dispose()
		{
			Dispose(true);
			GC.SuppressFinalize(this);
		}
	}

	internal class SemaphorePtr : IDisposable
	{
		private Semaphore m_handle;
		public SemaphorePtr()
		{
			m_handle = null;
		}
		public Semaphore GetPointer()
		{
			return m_handle;
		}
		public void reset()
		{
			reset(null);
		}
		public void reset(Semaphore _new_ptr)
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
		private void DestroyHandle()
		{
			if (m_handle != null)
			{
				m_handle.Dispose();
			}
		}
		private bool valid()
		{
			return m_handle != null;
		}
		protected virtual void Dispose(bool disposing)
		{
			if (disposing)
			{
				DestroyHandle();
			}
		}
		public void Dispose()
		{
			Dispose(true);
			GC.SuppressFinalize(this);
		}
	}

	internal class PlaybackBufferPtr : IDisposable
	{
		private PCMAudioPlaybackBuffer m_handle;
		public PlaybackBufferPtr(PCMAudioPlaybackBuffer _ptr)
		{
			m_handle = _ptr;
		}
		public PlaybackBufferPtr()
		{
			m_handle = null;
		}
		[SpecialName]
		public PlaybackBufferPtr op_Assign(PlaybackBufferPtr _right)
		{
			PCMAudioPlaybackBuffer _ptr = _right.m_handle;
			_right.m_handle = null;
			reset(_ptr);
			return this;
		}
		public PCMAudioPlaybackBuffer GetPointer()
		{
			return m_handle;
		}
		[SpecialName]
		public PCMAudioPlaybackBuffer op_MemberSelection()
		{
			return m_handle;
		}
		public void reset()
		{
			reset(null);
		}
		public void reset(PCMAudioPlaybackBuffer _new_ptr)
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
		/// Returns the buffer and empties the wrapper without disposing it, so the buffer outlives
		/// the wrapper and the caller takes over disposing it.
		/// </summary>
		public PCMAudioPlaybackBuffer release()
		{
			PCMAudioPlaybackBuffer _temp = m_handle;
			m_handle = null;
			return _temp;
		}
		private void DestroyHandle()
		{
			if (m_handle != null)
			{
				m_handle.Dispose();
			}
		}
		private bool valid()
		{
			return m_handle != null;
		}
		protected virtual void Dispose(bool disposing)
		{
			if (disposing)
			{
				DestroyHandle();
			}
		}
		public void Dispose()
		{
			Dispose(true);
			GC.SuppressFinalize(this);
		}
	}
}
