/*
 * Carries a connection flag and, from the two-argument constructor, the port path that
 * EngineManager hands to AddEngine; the one-argument constructor leaves DevicePath null.
 */
using System;

namespace Selmetra.Thermography.SmartView.ComboToolPlugIn
{
    /// <summary>
    /// Event arguments that provide connection status
    /// </summary>
    public class ConnectEventArgs : EventArgs
    {
        public readonly bool Connected;
        public readonly string DevicePath;

        public ConnectEventArgs(bool connected)
        {
            this.Connected = connected;
        }

        public ConnectEventArgs(string devicePath, bool connected)
        {
            this.Connected = connected;
            this.DevicePath = devicePath;
        }
    }
}
