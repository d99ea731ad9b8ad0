/*
 * Owns a single PritaraCameraInfoRoot reference and disposes it when the wrapper is disposed or
 * when reset swaps in another object. Get and op_MemberSelection both return the held object,
 * which stays null until a reset supplies one.
 */
using System;
using Selmetra.Thermography.IS2;

namespace ClrMarshal;

internal class CameraInfoHandle3 : IDisposable
{
	private PritaraCameraInfoRoot m_handle;

	public CameraInfoHandle3(PritaraCameraInfoRoot _ptr)
	{
		m_handle = _ptr;
	}

	public PritaraCameraInfoRoot Get()
	{
		return m_handle;
	}

	public PritaraCameraInfoRoot op_MemberSelection()
	{
		return m_handle;
	}

	private void ReleaseHandle()
	{
		PritaraCameraInfoRoot pritaraCameraInfoRoot = m_handle;
		if (pritaraCameraInfoRoot != null)
		{
			((IDisposable)pritaraCameraInfoRoot).Dispose();
		}
	}

	private bool valid()
	{
		if (m_handle != null)
		{
			return true;
		}
		return false;
	}

	protected virtual void Dispose(bool disposing)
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

	public void reset(PritaraCameraInfoRoot _new_ptr)
	{
		PritaraCameraInfoRoot pritaraCameraInfoRoot = m_handle;
		// Resetting to the object already held does nothing, so it is not disposed while still in
		// use.
		if (pritaraCameraInfoRoot != _new_ptr)
		{
			if (pritaraCameraInfoRoot != null)
			{
				((IDisposable)pritaraCameraInfoRoot).Dispose();
			}
			m_handle = _new_ptr;
		}
	}
}
