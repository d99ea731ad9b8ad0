/*
 * Holds one compass reading fixed at construction: a validity flag, a bearing and a pitch. The
 * three getters accept a frame index but ignore it, so every frame reports the same values.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Runtime.InteropServices;
using System.Windows;
using System.Xml.Serialization;
using System.Xml.XPath;
using System.Security;

using Selmetra.Thermography.IRAccess;

namespace Selmetra.Thermography.IS2
{
    internal class CompassData_Impl : CompassData, IDisposable
    {
        protected bool _compassReadingValid;
        protected double _compassBearing;
        protected double _compassPitch;

        public CompassData_Impl(
                   [MarshalAs(UnmanagedType.U1)] bool compassReadingValid,
                   double compassBearing,
                   double compassPitch)
        {
            _compassReadingValid = compassReadingValid;
            _compassBearing = compassBearing;
            _compassPitch = compassPitch;
        }

        void DisposeUnmanagedResources()
        {
        }

        [return: MarshalAs(UnmanagedType.U1)]
        public virtual bool GetCompassReadingValid(int frameIndex)
        {
            return _compassReadingValid;
        }

        public virtual double GetCompassBearing(int frameIndex)
        {
            return _compassBearing;
        }

        public virtual double GetCompassPitch(int frameIndex)
        {
            return _compassPitch;
        }

        /// <summary>
        /// There is nothing to release, because the object holds only value fields. Neither Dispose
        /// overload does any cleanup beyond suppressing finalization.
        /// </summary>
        protected virtual void Dispose([MarshalAs(UnmanagedType.U1)] bool disposing)
        {
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

    }
}
