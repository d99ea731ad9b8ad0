/*
 * Holds one float array reference and gives it pointer-like ownership operations. reset replaces
 * the array, release hands it out and empties the holder, and op_Assign moves the array out of
 * another holder into this one. Disposing goes through Destroy, which only clears the reference,
 * so GetArray returns null afterwards.
 */
using System;
using System.Runtime.InteropServices;

namespace ClrMarshal
{

	internal class FloatArrayHandle :
        System.IDisposable {
	public float[] GetArray() {
          return m_handle;
      }

    float[] m_handle;

    /// <summary>
    /// Only drops the reference; nothing is done to the array itself.
    /// </summary>
    void Destroy()
    {
            if (m_handle != null)
        {
            m_handle = null;
        }
    }

    [return: MarshalAs(UnmanagedType.U1)]
    bool valid()
    {
        return m_handle != null;
    }

    protected virtual void Dispose([MarshalAs(UnmanagedType.U1)]bool disposing)
    {
        if (disposing)
        {

            Destroy();
        }
    }


    public void Dispose()
    {
        Dispose(true);
        GC.SuppressFinalize(this);
    }

	// Constructor for null pointer
	public FloatArrayHandle()
    {
        m_handle = null;
    }

	// Constructor from pointer
	public FloatArrayHandle(float[] _ptr)
    {
        m_handle = _ptr;
    }

	// Assignment to pointer
	public void reset(float[] _new_ptr)
	{
        float[] _old_ptr = m_handle;
		if (_old_ptr != _new_ptr)
		{
			if (_old_ptr != null)
				m_handle = null;
			m_handle = _new_ptr;
		}
	}

	// release() the pointer
	public float[] release()
	{
        // Hands the array to the caller and leaves this holder empty, so a later Dispose has
        // nothing to clear.
        float[] _ptr = m_handle;
		m_handle = null;
		return _ptr;
	}


	// Assignment operator
    public FloatArrayHandle op_Assign(FloatArrayHandle _right)
	{
        // Moves the array rather than sharing it: _right ends up empty and this holder takes the
        // array through reset.
        float[] rPtr = _right.m_handle;
		_right.m_handle = null;
		reset(rPtr);
		return (this);
	}
}
}
