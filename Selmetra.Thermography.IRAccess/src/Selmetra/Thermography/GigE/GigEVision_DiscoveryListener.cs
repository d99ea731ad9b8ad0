/*
 * Listens on one local IPv4 address for replies to GigE Vision discovery requests.
 * StartListening_Async runs on its own thread: it binds a UDP socket to the address, starts an
 * asynchronous receive, and then sleeps until StopThread is called. Each completed receive is
 * handled by udp_AsyncCallback, which parses the packet, merges the camera into
 * GigEVision_DiscoveryAgent.AvailableGigEVisionDevices, and starts the next receive.
 * SendGigEVisionSearchRequest sends from the same socket, so replies come back to the port that is
 * being listened on. The request goes out as a broadcast, or straight to the listener's own
 * address when UnicastToHost is set.
 */
namespace Selmetra.Thermography.GigE
{
    using System;
    using System.Collections.Concurrent;
    using System.Net;
    using System.Net.Sockets;
    using System.Text;
    using System.Threading;

    using Selmetra.Thermography.IRAccess.Streaming;

    public class GigEVision_DiscoveryListener
    {
        /// <summary>
        /// The discovery port. Requests are sent to it, and in broadcast mode the socket is also
        /// bound to it.
        /// </summary>
        private const int MulticastPort = 3956;
        /// <summary>
        /// Volatile because it is written by StopThread on another thread and read both by the
        /// sleep loop and by the receive callback.
        /// </summary>
        private volatile bool _stopThread;
        private UdpClient _receivingUdpClient;
        private readonly IPAddress _multicastAddress = IPAddress.Parse("255.255.255.255");

        public string GigEVision_Discovery_CameraIPAddress { get; set; }

        private Socket GigEVision_Discovery_ReceiveSocket { get; set; }

        #region Gige Vision Constants

        private readonly byte[] _broadcastMessage = Encoding.UTF8.GetBytes("M-SEARCH * HTTP/1.1\r\nHost: 239.255.255.250:1900\r\nMan: \"ssdp:discover\"\r\nST: ssdp:all\r\nMX: 3\r\nUser-Agent:  GSSDP/0.14.6\r\n\r\n");
        
        #endregion
        
        /// <summary>
        /// Increases with every request and wraps from 65535 to 0 under C#'s default unchecked
        /// arithmetic.
        /// </summary>
        private ushort _reqId;

        public GigEVision_DiscoveryListener(string hostAddr)
        {
            GigEVision_Discovery_CameraIPAddress = hostAddr;
        }

        /// <summary>
        /// A listener for an address named in the discovery setting (see
        /// GigEVision_DiscoveryAgent.DiscoveryAddressesVariable): it sends its search requests
        /// straight to that address, from a port of its own, since a camera on the same machine
        /// (such as a fake camera on loopback) holds the discovery port there and broadcasts do
        /// not cross the loopback interface.
        /// </summary>
        public GigEVision_DiscoveryListener(string hostAddr, bool unicastToHost)
            : this(hostAddr)
        {
            UnicastToHost = unicastToHost;
        }

        public bool UnicastToHost { get; private set; }

        ~GigEVision_DiscoveryListener()
        {
            StopThread();
        }

        public void StopThread()
        {
            _stopThread = true;
        }

        public void udp_AsyncCallback(IAsyncResult ar)
        {
            // The listener comes in through the async state, which StartListening_Async sets to
            // this instance.
            GigEVision_DiscoveryListener discoveryListener = (GigEVision_DiscoveryListener)ar.AsyncState;
            UdpClient u = discoveryListener._receivingUdpClient;
            IPEndPoint ipEnd = null;
            byte[] receivedBytes = null;

            try
            {
                // EndReceive throws once the client has been closed. The exception is swallowed,
                // which leaves receivedBytes null so that nothing is handled.
                receivedBytes = u.EndReceive(ar, ref ipEnd);
            }
            catch{}

            if ((receivedBytes != null) && (receivedBytes.Length > 0))
            {
                HandlePacket(receivedBytes);
            }

            // Each completed receive arms the next one, which keeps the loop going without a
            // dedicated receiving thread until the stop flag is set.
            if (!_stopThread)
            {
                // Start receiving packets again...
                u.BeginReceive(udp_AsyncCallback, discoveryListener);
            }
        }

        private void HandlePacket(byte[] receiveBytes)
        {
            StreamingCamera_DiscoveredDevice newRecord = GetGigEVisionDevice(receiveBytes);
            // Replies that do not yield a serial are dropped, because the serial is the dictionary
            // key.
            if ((newRecord != null) && (!string.IsNullOrEmpty(newRecord.CameraSerial)))
            {
                bool found = false;
                // A camera that is already known keeps its existing record, and only its timestamp
                // is refreshed. Other details in the newer reply are ignored.
                foreach (var rec in GigEVision_DiscoveryAgent.AvailableGigEVisionDevices.Values)
                {
                    if (string.Compare(rec.CameraSerial, newRecord.CameraSerial, StringComparison.Ordinal) == 0)
                    {
                        found = true;
                        rec.TimeStamp = DateTime.Now;// refresh the time stamp
                        break;
                    }
                }
                if (!found)
                {
                    newRecord.TimeStamp = DateTime.Now;
                    // The indexer overwrites any entry that another listener added in the meantime
                    // for the same serial.
                    GigEVision_DiscoveryAgent.AvailableGigEVisionDevices[newRecord.CameraSerial] = newRecord;
                }
            }
        }

        // This function is called as a thread
        public void StartListening_Async()
        {
            // Created outside the try block, so the catch below can close it if the bind or the
            // setup fails.
            GigEVision_Discovery_ReceiveSocket = new Socket(AddressFamily.InterNetwork, SocketType.Dgram, ProtocolType.Udp);

            try
            {
                // Specify the interface on whic hto pull the dapa
                IPEndPoint localEp = new IPEndPoint(IPAddress.Parse(GigEVision_Discovery_CameraIPAddress), UnicastToHost ? 0 : MulticastPort);


                // Bind to the socket and specify the interface type
                GigEVision_Discovery_ReceiveSocket.Bind(localEp);

                // This line make the packets BC, not MC
                GigEVision_Discovery_ReceiveSocket.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.Broadcast, 1);

                // Wraps the socket that was already bound, so the receives and the sends in
                // SendGigEVisionSearchRequest share one port.
                _receivingUdpClient = new UdpClient();
                _receivingUdpClient.Client = GigEVision_Discovery_ReceiveSocket;
                _receivingUdpClient.Client.ReceiveTimeout = 1000;

                // Begin receiving data on the bound interface
                _receivingUdpClient.BeginReceive(udp_AsyncCallback, this);

                // Loop till we are shut down
                while (!_stopThread)
                    Thread.Sleep(1000);
                // Reached once StopThread has been called, at most about one second later because
                // of the sleep loop. Closing the client ends the pending receive.
                if (_receivingUdpClient != null)
                {
                    try
                    {
                        _receivingUdpClient.Close();
                    }
                    catch {}
                }
                
                if (GigEVision_Discovery_ReceiveSocket != null)
                {
                    try
                    {
                        GigEVision_Discovery_ReceiveSocket.Close();
                        GigEVision_Discovery_ReceiveSocket = null;
                    }
                    catch{}
                }
            }
            catch (Exception)
            {
                // After a failure the listener marks itself stopped and sets the socket to null,
                // so later search requests send nothing.
                _stopThread = true;
                Socket socket = GigEVision_Discovery_ReceiveSocket;
                GigEVision_Discovery_ReceiveSocket = null;
                if (socket != null)
                {
                    socket.Close();
                }
            }
        }
        
        // This is a Bcast
        private StreamingCamera_DiscoveredDevice GetGigEVisionDevice(byte[] receivedMessage)
        {
            GigEVision_Utils.DISCOVERY_ACK device = GigEVision_Utils.GetDiscoveryAckFromBytes(receivedMessage);

            // Always returns a record, even when parsing yields no serial. HostAddress records
            // which local address received the reply.
            var streamingCamDevice = new StreamingCamera_DiscoveredDevice_GigE {DiscoveryInfo_private = device, HostAddress = GigEVision_Discovery_CameraIPAddress};
            return streamingCamDevice;
        }


        // This is the Bcast command sent to the camera
        public void SendGigEVisionSearchRequest()
        {
            GigEVision_Utils.CMD_HEADER cmdHeader;
            // Fixed key and flag bytes followed by the command code, with an empty payload.
            cmdHeader.hardKey = 0x42;
            cmdHeader.flag = 0x11;
            cmdHeader.command = (int)GigEVision_Utils.Commands.QverisonRequest;
            cmdHeader.length = 0x00;
            cmdHeader.reqId = _reqId++;

            byte[] searchRequest = GigEVision_Utils.CmdToBytes(cmdHeader);

            // The socket is null before StartListening_Async has bound it and after any failure.
            // In that case no request is sent, but the request id has still advanced.
            if (GigEVision_Discovery_ReceiveSocket != null)
            {
                // In unicast mode the request goes to the configured address itself, and otherwise
                // to the limited broadcast address, always on the discovery port.
                IPAddress target = UnicastToHost ? IPAddress.Parse(GigEVision_Discovery_CameraIPAddress) : _multicastAddress;
                GigEVision_Discovery_ReceiveSocket.SendTo(searchRequest, 0, searchRequest.Length, SocketFlags.None, new IPEndPoint(target, MulticastPort));
            }
        }
    }
}
