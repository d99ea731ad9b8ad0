/*
 * Holds at most one IRMovieObjectBase and disposes it unless ownership has been handed off. A
 * caller fills it with reset, which disposes any different object held before, and takes the
 * object back with release, after which Dispose leaves it alone. An object still held when
 * Dispose(true) runs is disposed. There is no getter, so the held object can be reached only
 * through release.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Runtime.InteropServices;
using System.Windows;
using System.Xml.Serialization;
using System.Xml.XPath;
using System.Security;
using System.Management;

using Selmetra.Thermography.IRImage;
using Selmetra.Thermography.LibSupport1;
using Selmetra.Thermography.IRData;
using Selmetra.Thermography.IRAccess;

namespace ClrMarshal
{
    internal class MovieObjectHandle : IDisposable
    {
        IRMovieObjectBase m_handle;

        public MovieObjectHandle()
        {
            m_handle = null;
        }

        /// <summary>
        /// Passing the object already held does nothing, so a kept object is never disposed by its
        /// own reset. Passing null disposes the current object and empties the handle.
        /// </summary>
        public void reset(IRMovieObjectBase _new_ptr)
        {
            if (this.m_handle != _new_ptr)
            {
                if (null != m_handle)
                {
                    m_handle.Dispose();
                }

                this.m_handle = _new_ptr;
            }
        }

        public IRMovieObjectBase release()
        {
            IRMovieObjectBase me = this.m_handle;
            this.m_handle = null;
            return me;
        }

        void DisposeUnmanagedResources()
        {
            if (null != this.m_handle)
            {
                IRMovieObjectBase handle = this.m_handle;
                if (null != handle)
                {
                    handle.Dispose();
                }
            }
        }

        [return: MarshalAs(UnmanagedType.U1)]
        bool valid()
        {
            return ((this.m_handle) != null);
        }

        protected virtual void Dispose([MarshalAs(UnmanagedType.U1)] bool disposing)
        {
            if (disposing)
                DisposeUnmanagedResources();
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }
    }
}
