/*
 * Wraps one IRSensorNemesis reference with exclusive ownership: whatever is held when Dispose runs
 * is disposed. reset installs a new sensor and disposes the one it replaces, get reads the current
 * one, and release hands it out and empties the handle. The handle may be empty, and every method
 * copes with a null field.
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
    internal class SensorNemesisHandle : IDisposable
    {
        IRSensorNemesis m_handle;

        public SensorNemesisHandle()
        {
            m_handle = null;
        }

        public IRSensorNemesis get()
        {
            return this.m_handle;
        }

        public void reset(IRSensorNemesis _new_ptr)
        {
            // Identity is compared first. Resetting to the same sensor does nothing, while
            // reset(null) disposes the current sensor and leaves the handle empty.
            if (this.m_handle != _new_ptr)
            {
                if (null != m_handle)
                {
                    m_handle.Dispose();
                }

                this.m_handle = _new_ptr;
            }
        }

        public IRSensorNemesis release()
        {
            IRSensorNemesis me = this.m_handle;
            this.m_handle = null;
            return me;
        }

        void DisposeUnmanagedResources()
        {
            // Disposes the held sensor without clearing the field. Within the class, Dispose is
            // its only caller.
            if (null != this.m_handle)
            {
                IRSensorNemesis handle = this.m_handle;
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
