/*
 * Holds one Point[] reference for an owner. reset swaps in a new array, release hands the array
 * back and leaves the handle empty, and Dispose only drops the reference.
 */
using System;
using System.Drawing;
using System.Runtime.InteropServices;

namespace ClrMarshal
{
  /// <summary>
  /// Owning handle for an array of points
  /// </summary>
  internal class PointArrayHandle : IDisposable
  {
    private Point[] m_handle;

    public PointArrayHandle(Point[] points)
    {
      this.m_handle = points;
    }

    public PointArrayHandle()
    {
      this.m_handle = null;
    }

    public Point[] GetPoints()
    {
      return this.m_handle;
    }

    /// <summary>
    /// Passing the array that is already held does nothing.
    /// </summary>
    public void reset(Point[] newPoints)
    {
      if (this.m_handle != newPoints)
      {
        this.ClearHandle();
        this.m_handle = newPoints;
      }
    }

    public Point[] release()
    {
      Point[] points = this.m_handle;
      this.m_handle = null;
      return points;
    }

    private void ClearHandle()
    {
      if (this.m_handle != null)
      {
        this.m_handle = null;
      }
    }

    protected virtual void Dispose(
        [MarshalAs(UnmanagedType.U1)]
      bool disposing)
    {
      if (disposing)
      {
        this.ClearHandle();
      }
    }

    public void Dispose()
    {
      this.Dispose(true);
      GC.SuppressFinalize(this);
    }
  }
}
