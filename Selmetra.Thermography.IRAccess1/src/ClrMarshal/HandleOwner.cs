/*
 * Owns at most one FrameCacheList and disposes it when the owner is disposed or when reset puts a
 * different instance in its place. CurrentHandle returns the held instance and keeps ownership of
 * it.
 */
using System;
using System.Runtime.InteropServices;
using Selmetra.Thermography.LibSupport1;

namespace ClrMarshal;

internal class HandleOwner : IDisposable
{
	private FrameCacheList m_handle;

	private void ReleaseHandle()
	{
		if (valid())
		{
			FrameCacheList handle = m_handle;
			((IDisposable)handle)?.Dispose();
		}
	}

	[return: MarshalAs(UnmanagedType.U1)]
	private bool valid()
	{
		return m_handle != null;
	}

	protected virtual void Dispose([MarshalAs(UnmanagedType.U1)] bool disposing)
	{
		if (disposing)
		{
			ReleaseHandle();
		}
	}

	public void Dispose()
	{
		Dispose(disposing: true);
		GC.SuppressFinalize(this);
	}

	public HandleOwner(FrameCacheList _ptr)
	{
		m_handle = _ptr;
	}

	public FrameCacheList CurrentHandle()
	{
		return m_handle;
	}

	public void reset()
	{
		reset(null);
	}

	/// <summary>
	/// Passing the instance already held does nothing, so it is not disposed while still held. Any
	/// other value, including null, disposes the old instance first.
	/// </summary>
	public void reset(FrameCacheList _new_ptr)
	{
		FrameCacheList handle = m_handle;
		if ((object)handle != _new_ptr)
		{
			if (handle != null)
			{
				((IDisposable)handle).Dispose();
			}
			m_handle = _new_ptr;
		}
	}
}
