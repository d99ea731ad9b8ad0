/*
 * Holds one IVideoIRFrameData reference as its sole owner, and disposes that frame when the handle
 * is disposed or when reset replaces it with a different frame. GetHandle and op_MemberSelection
 * hand out the reference while the handle keeps ownership, so callers must not dispose it.
 * Disposal happens only if the frame implements IDisposable.
 */
using System;
using System.Runtime.InteropServices;
using Selmetra.Thermography.IRData;

namespace ClrMarshal
{
  //***************************************************************
  // Owns a video IR frame object and disposes it when released.
  //***************************************************************
  internal class VideoFrameHandle : IDisposable
  {
    private IVideoIRFrameData m_handle;

    //=============================================================
    public VideoFrameHandle(IVideoIRFrameData _ptr)
    {
      m_handle = _ptr;
    }

    //=============================================================
    private void Destroy()
    {
      IVideoIRFrameData handle = m_handle;
      if(handle != null)
      {
        IDisposable disposable = handle as IDisposable;
        if(disposable != null)
        {
          disposable.Dispose();
        }
      }
    }

    //=============================================================
    [return: MarshalAs(UnmanagedType.U1)]
    private bool valid()
    {
      return m_handle != null;
    }

    //=============================================================
    protected virtual void Dispose([MarshalAs(UnmanagedType.U1)] bool disposing)
    {
      // Only the disposing path releases the frame; with false nothing is touched, because the
      // held object is managed and may already have been finalized.
      if(disposing)
      {
        Destroy();
      }
    }

    //=============================================================
    public void Dispose()
    {
      Dispose(true);
      GC.SuppressFinalize(this);
    }

    //=============================================================
    public IVideoIRFrameData GetHandle()
    {
      return m_handle;
    }

    //=============================================================
    public IVideoIRFrameData op_MemberSelection()
    {
      return m_handle;
    }

    //=============================================================
    public void reset(IVideoIRFrameData _new_ptr)
    {
      IVideoIRFrameData oldHandle = m_handle;
      // Passing the frame already held is a no-op, so it is not disposed and then kept as the
      // current handle.
      if(!object.ReferenceEquals(oldHandle, _new_ptr))
      {
        if(oldHandle != null)
        {
          IDisposable disposable = oldHandle as IDisposable;
          if(disposable != null)
          {
            disposable.Dispose();
          }
        }
        m_handle = _new_ptr;
      }
    }
  }
}
