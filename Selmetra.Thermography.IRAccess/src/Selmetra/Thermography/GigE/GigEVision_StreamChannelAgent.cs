/*
 * A process-wide registry of stream-channel listeners keyed by local host address, with at most
 * one listener per address. CreateCameraConnection replaces any listener already registered for
 * that address, and CloseCameraConnection removes and closes one. StopThreads stops and clears all
 * of them and sets a flag. From then on every method returns null or false, and the list property
 * returns null. This class has no method that clears the flag again.
 */
namespace Selmetra.Thermography.GigE
{
    using System.Collections.Concurrent;

    public class GigEVision_StreamChannelAgent
    {
        private static bool _stopRequested;


        public GigEVision_StreamChannelAgent() { }

        /// <summary>
        /// The shared listeners outlive any single instance; they are stopped only by StopThreads.
        /// </summary>
        ~GigEVision_StreamChannelAgent()
        {
        }

        /// <summary>
        /// Calls StopThread on each listener rather than CloseConnection, then empties the
        /// dictionary.
        /// </summary>
        public static void StopThreads()
        {
            _stopRequested = true;

            lock (_GigEVision_StreamChannel_ListenerList)
            {
                foreach (var t in _GigEVision_StreamChannel_ListenerList.Values)
                {
                    if (t != null)
                    {
                        t.StopThread();
                    }
                }
                _GigEVision_StreamChannel_ListenerList.Clear();
            }
        }

        public static ConcurrentDictionary<string, GigEVision_StreamChannelListener> GigEVisionStreamChannelListenerList
        {
            get
            {
                if (_stopRequested)
                {
                    return null;
                }
                return _GigEVision_StreamChannel_ListenerList;
            }
        }

        public static GigEVision_StreamChannelListener GetListener(string hostAddr)
        {
            if (_stopRequested)
            {
                return null;
            }

            GigEVision_StreamChannelListener listener = null;
            // The null-conditional covers the case where the property returns null because a stop
            // was requested in the meantime.
            GigEVisionStreamChannelListenerList?.TryGetValue(hostAddr, out listener);
            return listener;
        }

        private static ConcurrentDictionary<string, GigEVision_StreamChannelListener> _GigEVision_StreamChannel_ListenerList = new ConcurrentDictionary<string, GigEVision_StreamChannelListener>();

        public static string CreateCameraConnection(string hostAddr, string cameraAddr, int cameraPort)
        {
            if (_stopRequested)
            {
                return null;
            }
            GigEVision_StreamChannelListener oldListener;
            // The old listener is removed and closed before the new one is constructed, so two
            // listeners are never registered for one address.
            if (GigEVisionStreamChannelListenerList.TryRemove(hostAddr, out oldListener) && oldListener != null)
            {
                oldListener.CloseConnection();
            }
            GigEVision_StreamChannelListener newListner = new GigEVision_StreamChannelListener(hostAddr, cameraAddr, cameraPort);
            // Any listener already on this adapter is closed above; only one listener per host
            // address is kept.
            GigEVisionStreamChannelListenerList[hostAddr] = newListner;

            // The host address itself is the handle the caller later passes to
            // CloseCameraConnection.
            return hostAddr;
        }

        public static bool CloseCameraConnection(string hostAddr)
        {
            if (_stopRequested)
            {
                return false;
            }

            GigEVision_StreamChannelListener listener;
            // Returns true only if a listener was registered for this address and has been closed.
            GigEVisionStreamChannelListenerList.TryRemove(hostAddr, out listener);
            if (listener != null)
            {
                listener.CloseConnection();
                return true;
            }
            return false;
        }
    }
}
