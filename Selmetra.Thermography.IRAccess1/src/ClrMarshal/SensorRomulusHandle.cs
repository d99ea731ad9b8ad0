/*
 * Manages the lifetime of one IRSensorRomulus. The handle starts empty, takes ownership through
 * reset and gives it up through release. Until release, disposing the handle disposes the sensor,
 * so an error path that simply leaves a using block cleans up. get lets the owner use the sensor
 * while keeping ownership.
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
    internal class SensorRomulusHandle : IDisposable
    {
        IRSensorRomulus m_handle;

        public SensorRomulusHandle()
        {
            m_handle = null;
        }

        public IRSensorRomulus get()
        {
            return this.m_handle;
        }

        public void reset(IRSensorRomulus _new_ptr)
        {
            // A different sensor is stored only after the previous one has been disposed. A sensor
            // passed twice is kept as it is.
            if (this.m_handle != _new_ptr)
            {
                if (null != m_handle)
                {
                    m_handle.Dispose();
                }

                this.m_handle = _new_ptr;
            }
        }

        public IRSensorRomulus release()
        {
            IRSensorRomulus me = this.m_handle;
            this.m_handle = null;
            return me;
        }

        void DisposeUnmanagedResources()
        {
            if (null != this.m_handle)
            {
                IRSensorRomulus handle = this.m_handle;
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
            // Only disposing true disposes the held sensor, and the public Dispose passes true.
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
