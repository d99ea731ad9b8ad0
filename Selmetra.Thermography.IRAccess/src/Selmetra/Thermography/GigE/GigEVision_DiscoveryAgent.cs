/*
 * Finds GigE Vision cameras on the local network by keeping one GigEVision_DiscoveryListener per
 * usable local IPv4 address, each running on its own thread. A timer fires every TimerInterval and
 * does three things in turn: it creates listeners for addresses that have newly appeared, drops
 * cameras that have not answered for ExpiredEntryTime seconds, and makes every listener send a
 * fresh search request. The listeners write their replies into the shared
 * AvailableGigEVisionDevices dictionary, keyed by camera serial, and the timer prunes the same
 * dictionary. All of this state is static, so every instance shares it, and
 * StopThreads/StartThreads switch the whole mechanism off and on.
 */
namespace Selmetra.Thermography.GigE
{
    using System;
    using System.Collections.Concurrent;
    using System.Collections.Generic;
    using System.Net;
    using System.Net.NetworkInformation;
    using System.Net.Sockets;
    using System.Threading;

    using Selmetra.Thermography.IRAccess.Streaming;
    
    public class GigEVision_DiscoveryAgent
    {
        /// <summary>
        /// Guarded by locking the list itself. Each entry is tied to one local address, and an
        /// address that already has a listener in this list never gets a second one.
        /// </summary>
        private static List<GigEVision_DiscoveryListener> _GigEVision_Discovery_ListenerList = new List<GigEVision_DiscoveryListener>();
        /// <summary>
        /// Written by the listener threads when replies arrive and pruned by the timer thread. The
        /// key is the record's CameraSerial.
        /// </summary>
        private static ConcurrentDictionary<string, StreamingCamera_DiscoveredDevice> _availableGigEVisionDevices = new ConcurrentDictionary<string, StreamingCamera_DiscoveredDevice>();

        /// <summary>
        /// Once set, each timer tick returns at once, until StartThreads clears the flag again.
        /// </summary>
        private static bool _stopRequested;
        private static Timer _checkAvailableCamerasTimer;

        /// <summary>
        /// Seconds without a reply before a camera is dropped. Searches go out every 2 s, so a
        /// camera that falls silent disappears on the first tick more than 6 s after its last
        /// reply, which is roughly 6 to 8 s later.
        /// </summary>
        private const int ExpiredEntryTime = 6;

        /// <summary>
        /// Environment variable naming further local addresses to search for cameras on,
        /// separated by commas or semicolons (e.g. "127.0.0.1" for a fake camera on this
        /// machine). Search requests go straight to each of these addresses.
        /// </summary>
        public const string DiscoveryAddressesVariable = "SELMETRA_GIGE_DISCOVERY_ADDRESSES";

        /// <summary>
        /// The addresses the DiscoveryAddressesVariable setting names, IPv4 ones only.
        /// </summary>
        public static List<IPAddress> GetConfiguredDiscoveryAddresses()
        {
            List<IPAddress> r = new List<IPAddress>();
            string setting = Environment.GetEnvironmentVariable(DiscoveryAddressesVariable);
            // If the variable is unset or empty, the list is empty. Entries are trimmed, and any
            // entry that fails to parse or is not IPv4 is skipped silently.
            if (!string.IsNullOrEmpty(setting))
            {
                foreach (string part in setting.Split(new[] { ',', ';' }, StringSplitOptions.RemoveEmptyEntries))
                {
                    IPAddress a;
                    if (IPAddress.TryParse(part.Trim(), out a) && a.AddressFamily == AddressFamily.InterNetwork)
                    {
                        r.Add(a);
                    }
                }
            }
            return r;
        }
        private const int TimerInterval = 2000;

        public static ConcurrentDictionary<string, StreamingCamera_DiscoveredDevice> AvailableGigEVisionDevices
        {
            get { return _availableGigEVisionDevices; }
            set { _availableGigEVisionDevices = value; }
        }

        public GigEVision_DiscoveryAgent()
        {
            CreateListenerThreads();

            // The due time is 0, so the first tick runs immediately. That tick calls
            // CreateListenerThreads again, but it only adds listeners for addresses not yet
            // covered.
            _checkAvailableCamerasTimer = new Timer(CheckAvailableCamerasTimerEventProcessor, null, 0, TimerInterval);
        }


        ~GigEVision_DiscoveryAgent()
        {
            if (_checkAvailableCamerasTimer != null)
            {
                // Drops the reference without disposing of the timer, so a later StartThreads
                // creates a new one.
                _checkAvailableCamerasTimer = null;                
            }

            StopThreads();
        }

        public static bool StopThreads()
        {
            try
            {
                // Set before the listeners are stopped so that a timer tick running concurrently
                // returns early instead of sending searches.
                _stopRequested = true;
                 
                lock (_GigEVision_Discovery_ListenerList)
                {
                    foreach (var rec in _GigEVision_Discovery_ListenerList)
                    {
                        if (rec != null)
                        {
                            rec.StopThread();
                        }
                    }
                    // Clearing the list is what lets a later StartThreads build new listeners for
                    // the same addresses. Without it, the address check in CreateListenerThreads
                    // would skip them.
                    _GigEVision_Discovery_ListenerList.Clear();
                }

                // Returns true after a normal run. Returns false only if an exception escaped,
                // which the empty catch swallows.
                if (_GigEVision_Discovery_ListenerList.Count == 0 && _stopRequested == true)
                {
                    return true;
                }
            }
            catch{}
            return false;
        }

        public static bool StartThreads()
        {
            try
            {
                // Cleared before listeners are created so that the next timer tick does not bail
                // out.
                _stopRequested = false;
                CreateListenerThreads();

                if (_checkAvailableCamerasTimer == null)
                {
                    _checkAvailableCamerasTimer = new Timer(CheckAvailableCamerasTimerEventProcessor, null, 0, TimerInterval);
                }

                // Reports success only if at least one listener exists. On a machine with no
                // usable address this returns false even though the timer is running.
                if (_GigEVision_Discovery_ListenerList.Count > 0 && !_stopRequested && _checkAvailableCamerasTimer != null)
                {
                    return true;
                }
            }
            catch{}

            return false;
        }
        


        private static void CheckAvailableCamerasTimerEventProcessor(object myObject)
        {
            if (_stopRequested)
                return;

            // Timer callbacks run on thread-pool threads. The priority is lowered for the duration
            // of this work and put back at the end, so the reused pool thread does not keep the
            // low priority.
            ThreadPriority currentlevel = Thread.CurrentThread.Priority;
            Thread.CurrentThread.Priority = ThreadPriority.Lowest;
            Thread.Sleep(10);

            // restart the thread if it is not running--this accounts for thread aborts if there was a discovery agent error
            try
            {
                // Called on every tick so that adapters that come up later, or addresses added to
                // the setting, get a listener within one interval.
                CreateListenerThreads();

                DateTime dt = DateTime.Now;

                // ConcurrentDictionary.Values returns a snapshot, so removing entries inside this
                // loop does not disturb the enumeration.
                foreach (var rec in AvailableGigEVisionDevices.Values)
                {
                    if ((dt - rec.TimeStamp).TotalSeconds > ExpiredEntryTime)
                    {
                        StreamingCamera_DiscoveredDevice removed;
                        AvailableGigEVisionDevices.TryRemove(rec.CameraSerial, out removed);
                    }
                }

                lock (_GigEVision_Discovery_ListenerList)
                {
                    foreach (var t in _GigEVision_Discovery_ListenerList)
                    {
                        // Each send is wrapped on its own, so a socket error on one adapter still
                        // lets the others send their requests.
                        try
                        {
                            if (t != null)
                            {
                                t.SendGigEVisionSearchRequest();
                            }
                        }
                        catch (SocketException)
                        {}
                    }
                }                
            }
            catch (SocketException)
            {}
            catch (Exception)
            {}

            // Skipped if an exception other than the two caught above escapes. In practice the
            // catch-all makes sure this line is reached.
            Thread.CurrentThread.Priority = currentlevel;
        }

        private static void CreateListenerThreads()
        {
            // The adapter addresses come first, and configured addresses are added after them.
            // IPAddress equality compares values, so a configured address that is also an adapter
            // address is kept only once.
            List<IPAddress> networkAddresses = GetListofLocalNetworkAddresses();
            List<IPAddress> configuredAddresses = GetConfiguredDiscoveryAddresses();
            foreach (var addr in configuredAddresses)
            {
                if (!networkAddresses.Contains(addr))
                {
                    networkAddresses.Add(addr);
                }
            }
            
            foreach (var addr in networkAddresses)
            {
                string hostAddr = addr.ToString();
                bool match = false;

                lock (_GigEVision_Discovery_ListenerList)
                {
                    foreach (var listener in _GigEVision_Discovery_ListenerList)
                    {
                        // Compared as strings, using the same ToString form that is stored when
                        // the listener is created.
                        if ((listener.GigEVision_Discovery_CameraIPAddress != null) && string.Compare(listener.GigEVision_Discovery_CameraIPAddress, hostAddr, StringComparison.Ordinal) == 0)
                        {
                            match = true;
                            break;
                        }
                    }
                }
                if (!match)
                {
                    try
                    {
                        // The second argument puts the listener in unicast mode only for addresses
                        // that come from the environment setting.
                        var listener = new GigEVision_DiscoveryListener(hostAddr, configuredAddresses.Contains(addr));

                        lock (_GigEVision_Discovery_ListenerList)
                        {
                            // The listener is added before its thread starts. If the thread later
                            // fails to bind, the entry stays in the list, and that address is not
                            // retried.
                            _GigEVision_Discovery_ListenerList.Add(listener);
                        }

                        Thread udpThread = new Thread(delegate() { listener.StartListening_Async(); });
                        udpThread.Name = "GigEVision.GigEVision_DiscoveryAgent.ListenerThread(" + hostAddr + ")";
                        udpThread.Start();
                        // Blocks until the thread has actually started, so StartListening_Async is
                        // already running when this method returns.
                        while (!udpThread.IsAlive)
                        {
                            Thread.Sleep(2);
                        }
                    }
                    catch (Exception)
                    {}
                }
            }
        }

        #region Multicast Discovery Utilities

        // Get a list of usable local network addresses
        public static List<IPAddress> GetListofLocalNetworkAddresses()
        {
            // Errors never propagate from here: a NullReferenceException anywhere ends the scan
            // and returns whatever addresses were collected up to that point.
            var networkAddresses = new List<IPAddress>();

            try
            {
                NetworkInterface[] networkInterfaces = NetworkInterface.GetAllNetworkInterfaces();
                if (networkInterfaces == null || networkInterfaces.Length < 1)
                {
                    return networkAddresses;
                }

                foreach (NetworkInterface networkInterface in networkInterfaces)
                {
                    bool receiveFromThisInterface = false;
                    IPInterfaceProperties iPInterfaceProperties = networkInterface.GetIPProperties();
                    IPv4InterfaceProperties targetIPv4InterfaceProperties = null;
                    
                    networkInterface.GetIPProperties();


                    // Interfaces that are down are skipped entirely.
                    if (OperationalStatus.Up == networkInterface.OperationalStatus)
                    {
                        try
                        {
                            IPInterfaceProperties ipInterfaceProperties = networkInterface.GetIPProperties();
                            if (ipInterfaceProperties != null)
                            {
                                targetIPv4InterfaceProperties = null;
                                try
                                {
                                    IPInterfaceProperties iPv4NetInterfaceProperties = networkInterface.GetIPProperties();
                                    // Only Ethernet and Gigabit Ethernet interfaces get IPv4
                                    // properties here. Every other type leaves
                                    // targetIPv4InterfaceProperties null and is skipped by the
                                    // continue below.
                                    switch (networkInterface.NetworkInterfaceType)
                                    {
                                        case NetworkInterfaceType.Ethernet:
                                        case NetworkInterfaceType.GigabitEthernet:
                                            {
                                                if (iPv4NetInterfaceProperties != null)
                                                {
                                                    targetIPv4InterfaceProperties = iPv4NetInterfaceProperties.GetIPv4Properties();
                                                }

                                                break;
                                            }
                                    }
                                }
                                catch (NetworkInformationException)
                                {}

                                if (targetIPv4InterfaceProperties == null)
                                {
                                    continue;
                                }
                            }
                        }
                        catch
                        {
                            continue;
                        }

                        // Prefer the camera network
                        if (!receiveFromThisInterface && iPInterfaceProperties.DnsSuffix.Contains("thermography.selmetra.local"))
                        {
                            // An interface whose DNS suffix contains a fixed camera-network domain
                            // contributes only its DHCP-assigned addresses. The address family is
                            // not checked on this path.
                            foreach (var unicastAddress in iPInterfaceProperties.UnicastAddresses)
                            {
                                // Only use addresses assigned by the DHCP server
                                if (unicastAddress.PrefixOrigin == PrefixOrigin.Dhcp)
                                {
                                    // Builds a separate IPAddress from the raw bytes instead of
                                    // keeping the one that came from the interface properties.
                                    IPAddress h = new IPAddress(unicastAddress.Address.GetAddressBytes());

                                    networkAddresses.Add(h);
                                    receiveFromThisInterface = true;
                                }
                            }
                        }
                        
                        // Use any Eth or GigEth network oteherwise
                        if (!receiveFromThisInterface)
                        {
                            // The fallback path: every IPv4 unicast address of the Ethernet
                            // interface is used. Addresses are not de-duplicated across
                            // interfaces.
                            if (networkInterface.NetworkInterfaceType == NetworkInterfaceType.Ethernet || networkInterface.NetworkInterfaceType == NetworkInterfaceType.GigabitEthernet)
                            {
                                foreach (var unicastAddress in iPInterfaceProperties.UnicastAddresses)
                                {
                                    IPv4InterfaceProperties targetIPv4InterfaceProperties2 = networkInterface.GetIPProperties().GetIPv4Properties();
                                    if (targetIPv4InterfaceProperties2 != null && AddressFamily.InterNetwork == unicastAddress.Address.AddressFamily)
                                    {
                                        IPAddress h = new IPAddress(unicastAddress.Address.GetAddressBytes());
                                        networkAddresses.Add(h);
                                    }
                                }
                            }
                        }
                    }
                }
            }
            catch (NullReferenceException)
            {}

            return networkAddresses;
        }

        public static bool IsSelmetraCameraDhcpServerAddress(string ipAddress, bool forceCommunicationCheck)
        {
            // Matches one fixed address by ordinal string comparison. A null ipAddress throws a
            // NullReferenceException, and the second argument has no effect on the result.
            if (string.Compare(ipAddress.ToUpper(), "172.31.32.33", StringComparison.Ordinal) == 0)
            {
                return true;
            }
            return false;
        }

        public static bool IsCameraConnected(StreamingCamera_DiscoveredDevice deviceRecord)
        {
            bool result = false;

            // Makes up to four attempts, each with a 1 s timeout, and stops at the first reply
            // that contains "BTMode". A dead camera therefore costs about four timeouts before
            // false is returned.
            for (int retry = 4; retry > 0; retry--)
            {
                try
                {
                    // Any failure, whether it is a bad address, a refused connection or a timeout,
                    // is swallowed and counts as one failed attempt.
                    IPAddress cameraIpAddress = new IPAddress(deviceRecord.DiscoveryInfo.CurrentIP);
                    HttpWebRequest req = (HttpWebRequest)WebRequest.Create("http://" + cameraIpAddress + "/camera/settings?setting=BTMode");
                    // Sends an HTTP/1.0 GET to the camera's current IP, asking for the BTMode
                    // setting.
                    req.ProtocolVersion = HttpVersion.Version10;
                    req.Method = "GET";
                    req.Timeout = 1000;

                    string str_response = SendHttpRequestAndReceiveTextResponse(req);
                    if (str_response.Contains("BTMode"))
                    {
                        result = true;
                        break;
                    }
                }
                catch{}
            }

            return result;
        }

        static string SendHttpRequestAndReceiveTextResponse(HttpWebRequest req)
        {
            try
            {
                // Returns the trimmed response body, or an empty string on a timeout, a web error
                // or any other exception. Callers therefore cannot tell an empty reply from a
                // failed request.
                req.Accept = "application/json";
                string responseVal = string.Empty;
                try
                {
                    using (WebResponse resp = req.GetResponse())
                    {
                        if (resp == null)
                            throw new ArgumentNullException("The response to the HttpWebRequest was NULL");

                        using (var sr = new System.IO.StreamReader(resp.GetResponseStream()))
                        {
                            responseVal = sr.ReadToEnd().Trim();
                            resp.Close();
                            sr.Close();
                        }
                    }
                }
                catch (TimeoutException)
                {
                }
                catch (WebException)
                {
                }
                return responseVal;
            }
            catch (Exception)
            {}
            return string.Empty;
        }

        #endregion

    }
}
