/*
 * Keeps one process-wide table of control-channel listeners keyed by host address, so every agent
 * instance sees the same connections. CreateCameraConnection closes any listener already held for
 * a host and stores a new one under that host. CloseCameraConnection removes and closes one
 * listener, GetListener looks one up, and StopThreads closes every listener and empties the table.
 */
using System;
using System.Collections.Concurrent;
using System.Net.Sockets;

namespace Selmetra.Thermography.GigE
{
    public class GigEVision_ControlChannelAgent
    {
        /// <summary>
        /// Static, so it is shared by all instances; each host address maps to at most one
        /// listener.
        /// </summary>
        private static ConcurrentDictionary<string, GigEVision_ControlChannelListener> _GigEVision_ControlChannel_ListenerList = new ConcurrentDictionary<string, GigEVision_ControlChannelListener>();

        //
        // Listener for multiple IR camera connections..
        //

        public GigEVision_ControlChannelAgent ()
		{
		}
 
        ~GigEVision_ControlChannelAgent()
        {
            // Listeners are shared by the whole process; they are closed through StopThreads
            // or CloseCameraConnection, not when a single agent instance is collected.
        }

        public static void StopThreads()
        {
            // Locks the dictionary object for the close-and-clear pass; the other methods take no
            // lock and rely on the dictionary's own per-call thread safety.
            lock (_GigEVision_ControlChannel_ListenerList)
            {
                foreach (GigEVision_ControlChannelListener listener in _GigEVision_ControlChannel_ListenerList.Values)
                {
                    if (listener != null)
                    {
                        listener.CloseConnection();
                    }
                }
                // After this the table is empty, so GetListener returns null for every host until
                // CreateCameraConnection runs again.
                _GigEVision_ControlChannel_ListenerList.Clear();
            }
        }

        public static ConcurrentDictionary<string, GigEVision_ControlChannelListener> GigEVisionControlChannelListenerList
        {
            get
            {
                // Hands out the live shared dictionary itself, so changes made through it affect
                // every caller.
                return _GigEVision_ControlChannel_ListenerList;
            }
        }

        public static GigEVision_ControlChannelListener GetListener(string hostAddr)
        {
            GigEVision_ControlChannelListener listener;
            var found = _GigEVision_ControlChannel_ListenerList.TryGetValue(hostAddr, out listener);
            // Null when no listener is stored for hostAddr, since TryGetValue leaves the out value
            // at its default.
            return listener;
        }

        public static string CreateCameraConnection (string hostAddr, string cameraAddr)
        {
            GigEVision_ControlChannelListener previous;
            // The old listener is removed and closed before its replacement is built, so one host
            // never keeps two open listeners in the table.
            if (_GigEVision_ControlChannel_ListenerList.TryRemove(hostAddr, out previous) && previous != null)
            {
                previous.CloseConnection();
            }

            GigEVision_ControlChannelListener listener = new GigEVision_ControlChannelListener(hostAddr, cameraAddr);

            // A second connection for the same host closes the old listener and replaces the entry.
            _GigEVision_ControlChannel_ListenerList[hostAddr] = listener;

            // The returned host address is the key that GetListener and CloseCameraConnection
            // expect.
            return hostAddr;
        }

        public static string CloseCameraConnection(string hostAddr)
        {
            GigEVision_ControlChannelListener listener;
            var found = _GigEVision_ControlChannel_ListenerList.TryRemove(hostAddr, out listener);
            if (listener != null)
            {
                listener.CloseConnection();
            }

            // Returns an empty string whether or not a listener was found.
            return String.Empty;
        }
    }
}
