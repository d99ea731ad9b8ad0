/*
 * Holds one IVideoData reference as its sole owner, and disposes that object when the handle is
 * disposed or when reset swaps in a different object. GetHandle and op_MemberSelection both return
 * the held reference but keep ownership, so callers must not dispose what they receive. The object
 * is disposed only if it implements IDisposable; otherwise releasing it just drops the reference.
 */
using System;
using System.Runtime.InteropServices;
using Selmetra.Thermography.IRData;

namespace ClrMarshal
{
  //***************************************************************
  // Owns a video data object and disposes it when released.
  //***************************************************************
  internal class VideoDataHandle : IDisposable
  {
    private IVideoData m_handle;

    //=============================================================
    public VideoDataHandle(IVideoData _ptr)
    {
      m_handle = _ptr;
    }

    //=============================================================
    public IVideoData GetHandle()
    {
      return m_handle;
    }

    //=============================================================
    public IVideoData op_MemberSelection()
    {
      return m_handle;
    }

    //=============================================================
    private void Destroy()
    {
      IVideoData handle = m_handle;
      if(handle != null)
      {
        // The as-cast means a video data object without IDisposable is left alone, with no
        // exception.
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
    public void reset(IVideoData _new_ptr)
    {
      IVideoData oldHandle = m_handle;
      // Resetting to the same reference does nothing; without this check the current object would
      // be disposed and then kept as the live handle.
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
