/*
 * Receives GigE Vision stream-channel UDP datagrams from one camera, reassembles them into whole
 * frames and raises ImageReceived for each one. The constructor starts three threads. The listener
 * opens a UDP socket and starts an async receive chain that pushes raw datagrams into _packetDump.
 * The builder parses them and groups payload packets by block id in two in-progress slots; when a
 * trailer or late payload completes a block, it concatenates the block into a CompleteFrame on
 * _completeFrames. The monitor takes those frames and calls the event handler, and all loops stop
 * on the shared volatile _stopRequested flag, which StopThread sets.
 */
using System;
using System.Linq;
using System.Net;
using System.Drawing.Imaging;
using System.Net.Sockets;
using System.Net.NetworkInformation;
using System.Threading;
using Selmetra.Thermography.IRAccess;
using Selmetra.Thermography.IRAccess.Utilities;
using System.Collections.Concurrent;



namespace Selmetra.Thermography.GigE
{
    /// <summary>
    /// Listens to the stream channel of a camera and assembles the received packets into frames.
    /// </summary>
    public class GigEVision_StreamChannelListener : IDisposable
    {
        /// <summary>
        /// Set by StopThread and never cleared here, so once set every worker loop ends and the
        /// receive callback stops re-arming itself.
        /// </summary>
        private volatile bool _stopRequested;
        private Thread _listenerThread;
        private Thread _builderThread;
        private Thread _frameMonitorThread;
        // Receiving UDP client object
        private UdpClient _receivingUdpClient;

        /// <summary>
        /// Remote port the receive socket connects to and that gev_unlockbytes is sent to.
        /// </summary>
        public int GigEVision_ConnectedCamera_Port {get;set;}
        public string GigEVision_ConnectedCamera_IPAddress {get;set;}
        public string GigEVision_Host_IPAddress {get;set;}
        /// <summary>
        /// ClientPort and ClientIp are written by the listener thread after binding, so they stay
        /// zero until that thread has bound the socket, which can be after the constructor returns.
        /// </summary>
        public int ClientPort {get;set;}
        public uint ClientIp {get;set;}

        private Socket GigEVision_StreamChannel_ReceiveSocket {get;set;}
        /// <summary>
        /// Hand-off from the receive callback (producer) to the builder thread (consumer); each
        /// item is one raw datagram.
        /// </summary>
        private BlockingCollectionSpin<byte[]> _packetDump = new BlockingCollectionSpin<byte[]>();
        /// <summary>
        /// Hand-off from the builder thread to the monitor thread; each item is one concatenated
        /// frame.
        /// </summary>
        private BlockingCollectionSpin<GigEVision_Utils.CompleteFrame> _completeFrames = new BlockingCollectionSpin<GigEVision_Utils.CompleteFrame>();

        /// <summary>
        /// Both addresses must parse as IPv4 strings; the listener thread parses them, and a parse
        /// failure is swallowed there, so no socket is opened and no error reaches the caller.
        /// </summary>
        public GigEVision_StreamChannelListener(string hostAddr, string cameraAddr, int cameraPort)
        {
            GigEVision_ConnectedCamera_Port = cameraPort;
            GigEVision_Host_IPAddress = hostAddr;
            GigEVision_ConnectedCamera_IPAddress = cameraAddr;

            CreateListenerThreads();
        }


        /// <summary>
        /// Runs the same shutdown sequence as Dispose when the object is finalized.
        /// </summary>
        ~GigEVision_StreamChannelListener()
        {
            CloseConnection();
            StopThread();

        }

        /// <summary>
        /// Dispose
        /// </summary>
        public void Dispose()
        {
            // CloseConnection already calls StopThread, so the second call finds the thread fields
            // null and does nothing.
            CloseConnection();
            StopThread();
        }

        /// <summary>
        /// frameIndex receives the frame's BlockId.
        /// </summary>
        public delegate void FrameReceivedEventHandler(object sender, uint frameIndex, GigEVision_Utils.CompleteFrame frame);
        /// <summary>
        /// Received image delegate
        /// </summary>
        public event FrameReceivedEventHandler ImageReceived;

        /// <summary>
        /// Close the ports and end the listening thread
        /// </summary>
        public void StopThread()
        {
            // Try and shutdown the listener threads, but if they dont
            // stop then an abort is required.
            _stopRequested = true;
            // ShutdownThread polls msToWait / 10 = 1 time, so each thread gets about 10 ms to see
            // the flag before an abort is attempted, roughly 30 ms for all three.
            int ms_to_wait = 10;

            ShutdownThread(_listenerThread, ms_to_wait);
            ShutdownThread(_builderThread, ms_to_wait);
            ShutdownThread(_frameMonitorThread, ms_to_wait);
            _listenerThread = null;
            _builderThread = null;
            _frameMonitorThread = null;
        }

        /// <summary>
        /// Polls IsAlive in 10 ms steps and then calls Abort if the thread is still running; a
        /// msToWait below 10 gives zero steps and goes straight to the abort attempt. Exceptions
        /// from Abort are ignored.
        /// </summary>
        private void ShutdownThread(Thread thr, int msToWait)
        {
            if (thr != null)
            {
                for (int i = msToWait / 10; i > 0 && thr.IsAlive == true; i--)
                {
                    Thread.Sleep(10);
                }

                if (thr.IsAlive == true)
                {
                    try
                    {
                        thr.Abort();
                    }
                    catch
                    {

                    }
                }

            }
        }

        /// <summary>
        /// Threads are stopped before the queues are drained so that no producer adds items during
        /// the drain; the method returns true in every case.
        /// </summary>
        public bool CloseConnection()
        {
            StopThread();
            Thread.Sleep(1);

            while (_packetDump.Count > 0)
            {
                _packetDump.Take();
            }
            while (_completeFrames.Count > 0)
            {
                _completeFrames.Take();
            }
            return true;

        }


        /// <summary>
        /// Starts the listener, builder and monitor in that order, waiting until each reports
        /// IsAlive before starting the next. An exception is swallowed, which can leave the later
        /// threads unstarted.
        /// </summary>
        private void CreateListenerThreads()
        {
            try
            {
                this._listenerThread = new Thread(() => { this.StartListening_Async(); });
                this._listenerThread.Name = "GigEVision.GigEVision_StreamChannelListener.ListenerThread(" + GigEVision_ConnectedCamera_IPAddress + ")";

                // Increased priority to help fix issue with dropped packets leading to intra-dummy frame.
                this._listenerThread.Priority = ThreadPriority.Highest;
                this._listenerThread.Start();

                // Wait for thread to initialize
                while (this._listenerThread.IsAlive == false)
                {
                    Thread.Sleep(10);
                }

                this._builderThread = new Thread(() => { this.StartBuilding_Async(); });
                this._builderThread.Name = "GigEVision_BuilderThread(" + GigEVision_ConnectedCamera_IPAddress + ")";
                this._builderThread.Priority = ThreadPriority.AboveNormal;
                this._builderThread.Start();

                // Wait for thread to initialize
                while (this._builderThread.IsAlive == false)
                {
                    Thread.Sleep(10);
                }
                this._frameMonitorThread = new Thread(() => { this.StartFrameMonitoring_Async(); });
                this._frameMonitorThread.Name = "GigEVision_FrameMonitorThread(" + GigEVision_ConnectedCamera_IPAddress + ")";
                this._frameMonitorThread.Start();

                // Wait for thread to initialize
                while (this._frameMonitorThread.IsAlive == false)
                {
                    Thread.Yield();
                }
            }
            catch (Exception)
            {
            }

        }

        /// <summary>
        /// Completes the pending receive, then keeps reading with synchronous Receive while
        /// Available &gt; 0, so a burst of datagrams is queued in one callback. Each receivedFrame
        /// holds a single stream packet, not a whole image.
        /// </summary>
        public void udp_AsyncCallback(IAsyncResult ar)
        {
            IPEndPoint endpoint = null;
            int numFrames = 0;
            try
            {
                // Elevate the priority a bit to ensure all packets are read
                ThreadPriority previousPriority = Thread.CurrentThread.Priority;
                Thread.CurrentThread.Priority = ThreadPriority.Highest;

                // Read an entire frame. The Endpoint ref will get populated with whove sent this data
                byte[] receivedFrame = _receivingUdpClient.EndReceive(ar, ref endpoint);
                _packetDump.Add(receivedFrame);
                numFrames++;
                while (_stopRequested == false && _receivingUdpClient.Available > 0)
                {
                    receivedFrame = _receivingUdpClient.Receive(ref endpoint);
                    _packetDump.Add(receivedFrame);
                    numFrames++;
                }

                Thread.CurrentThread.Priority = previousPriority;
            }
            catch 
            {
                // The client has closed. Ignore the errors because this is
                // normal behaviour of the system
            }

            // Re-trigger the async call to get more UDP frames, depending on the stop flag.
            if (!_stopRequested)
            {
                // Re-arming only while not stopping ends the callback chain after StopThread;
                // errors from EndReceive or Receive, such as after the client is closed, are
                // caught above before this point.
                this._receivingUdpClient.BeginReceive(udp_AsyncCallback, null);
            }
        }

        /// <summary>
        /// Opens the stream socket, publishes the local endpoint, starts receiving and sends
        /// gev_unlockbytes, then idles until stop and closes the socket.
        /// </summary>
        private void StartListening_Async()
        {
             GigEVision_StreamChannel_ReceiveSocket = new Socket(AddressFamily.InterNetwork, SocketType.Dgram, ProtocolType.Udp);

             try
             {
                // Bind the listening port with the local IP address; port 0 means a random
                // port chosen by the pc's network interface
                IPEndPoint localEndPoint;

                // Port 0 lets the OS choose a free port; the chosen port is read back below into
                // ClientPort.
                localEndPoint = new IPEndPoint(IPAddress.Parse(GigEVision_Host_IPAddress), 0);
                IPEndPoint remoteEndpoint = new IPEndPoint(IPAddress.Parse(GigEVision_ConnectedCamera_IPAddress), GigEVision_ConnectedCamera_Port );
             
                // bind to local interface
                GigEVision_StreamChannel_ReceiveSocket.Bind(localEndPoint);
                // Connecting a UDP socket sets its default destination and limits received
                // datagrams to the camera's endpoint.
                GigEVision_StreamChannel_ReceiveSocket.Connect(remoteEndpoint);


                // Wrapping the already bound and connected socket keeps the same local port that
                // ClientPort reports.
                _receivingUdpClient = new UdpClient();
                // Assigns the UDP client to the socket to avoid any conflicts with ports and IP's. This is a trick to allow UdpClient
                // to share our opened IP.
                _receivingUdpClient.Client = GigEVision_StreamChannel_ReceiveSocket;
    
                // The 5000 ms timeout applies to the synchronous Receive calls in
                // udp_AsyncCallback; the 1,000,000-byte buffer lets bursts queue in the kernel
                // while the builder catches up.
                _receivingUdpClient.Client.ReceiveTimeout = 5000;
                _receivingUdpClient.Client.ReceiveBufferSize = 1000000;
                _receivingUdpClient.DontFragment = true;

                IPEndPoint udpEP = (IPEndPoint)_receivingUdpClient.Client.LocalEndPoint;
                int clientPort = udpEP.Port;

                byte[] lIpAddr = udpEP.Address.GetAddressBytes();
                uint clientIP = (uint)lIpAddr[0] << 24;
                clientIP += (uint)(lIpAddr[1] << 16);
                clientIP += (uint)(lIpAddr[2] << 8);
                clientIP += (uint)(lIpAddr[3]);

                this.ClientIp = clientIP;
                this.ClientPort = clientPort;

                string ep1 = ""; 
                if (GigEVision_StreamChannel_ReceiveSocket.RemoteEndPoint != null)
                {
                   ep1 = GigEVision_StreamChannel_ReceiveSocket.RemoteEndPoint.ToString() ;
                }
                string ep2 = "";
                if (GigEVision_StreamChannel_ReceiveSocket.LocalEndPoint != null)
                {
                    ep2 = GigEVision_StreamChannel_ReceiveSocket.LocalEndPoint.ToString() ;
                }

                // Start the asynchronous UDP client reading.
                _receivingUdpClient.BeginReceive(udp_AsyncCallback, this);

                // Lowers this thread from the Highest priority set in CreateListenerThreads, since
                // from here on it only sends and sleeps; the callback raises its own thread's
                // priority on each call.
                Thread.CurrentThread.Priority = ThreadPriority.Normal;

                // send the first 3 times
                int firstCounter = 3;

                // Sent unchanged to the camera endpoint on the first three passes of the loop
                // below.
                byte[] gev_unlockbytes = new byte[]{0x42 ,0x01, 0x00 ,0x80, 0x00, 0x04, 0x00 ,0x01 ,0x00 ,0x00, 0x0a ,0x00};

                // Whilst we are not stoped, then process packets in a buffer.
                while (!_stopRequested)
                {
                    // With a 600 ms sleep per pass, the three sends happen at about 0, 600 and
                    // 1200 ms after receiving starts; send failures are ignored, and afterwards
                    // the loop only keeps the thread alive.
                    if (firstCounter > 0)
                    {
                        firstCounter--;
                        try
                        {
                            this._receivingUdpClient.Client.SendTo(gev_unlockbytes, 0, gev_unlockbytes.Length, SocketFlags.None, remoteEndpoint);
                        }
                        catch
                        {

                        }
                    }

                    System.Threading.Thread.Sleep(600);
                }

                // Stopping: close the current connection to the camera, the async thread on receiving UDP client will close
                // automatically.
                if (_receivingUdpClient != null)
                {
                    try
                    {
                        this._receivingUdpClient.Close();
                    }
                    catch
                    {
                    }
                }
                if (GigEVision_StreamChannel_ReceiveSocket != null)
                {
                    try
                    {
                        GigEVision_StreamChannel_ReceiveSocket.Close();
                        // Cleared so the finally block does not close the socket a second time.
                        GigEVision_StreamChannel_ReceiveSocket = null;
                    }
                    catch
                    {

                    }
                }
            }
            catch (Exception)
            {
            }
            finally
            {
                // Closes the socket on the exception path, such as a failed parse, bind or
                // connect.
                if (GigEVision_StreamChannel_ReceiveSocket != null)
                {
                    GigEVision_StreamChannel_ReceiveSocket.Close();
                }
            }
        }


        /// <summary>
        /// Runs the event handler on this thread, so a slow handler delays later frames in
        /// _completeFrames. When nobody is subscribed, taken frames are discarded and the loop
        /// sleeps 1 ms.
        /// </summary>
        private void StartFrameMonitoring_Async()
        {
            // TimeSpan(long) takes ticks, so 1000 ticks is 0.1 ms.
            TimeSpan timeout = new TimeSpan(1000);

            while (!_stopRequested)
            {
                // Retrieve image if there is any. If nobody listens sleep for 1 ms to prevent starving
                GigEVision_Utils.CompleteFrame block = _completeFrames.Take(timeout);

                FrameReceivedEventHandler handler = this.ImageReceived;
                if (handler != null)
                {
                    if (block != null && block.Frame != null)
                    {
                        handler(this, block.BlockId, block);
                    }
                }
                else
                {
                    Thread.Sleep(1);
                }
            }
        }

        /// <summary>
        /// currentFrame holds the newest block and newFrame holds the one before it, so payloads
        /// arriving after the next block has begun can still complete the older frame. Any
        /// exception ends this loop, and no further frames are built.
        /// </summary>
        private void StartBuilding_Async()
        {
            // Raised priority due to issue with missing center dummy frame.
            Thread.CurrentThread.Priority = ThreadPriority.AboveNormal;

            GigEVision_Utils.IncompleteFrame currentFrame = new GigEVision_Utils.IncompleteFrame() { BlockId = 0, PacketsExpected = 0, packets = new ConcurrentDictionary<uint, byte[]>() };
            GigEVision_Utils.IncompleteFrame newFrame = new GigEVision_Utils.IncompleteFrame() { BlockId = 0xFFFF, PacketsExpected = 0, packets = new ConcurrentDictionary<uint, byte[]>() };

                try
            {
                byte[] buffer = null;
                GigEVision_Utils.STREAMING_PACKET packet;
                // 1 second timeout
                TimeSpan timeout = new TimeSpan(1000);

                // Whilst we are not stoped, then process packets in a buffer.
                while (!_stopRequested)
                {

                    buffer = _packetDump.Take(timeout);
                    if (buffer == null || buffer.Length == 0) 
                    {
                        continue;
                    }
                    // Buffers that FromBytes_static cannot parse come back null and are skipped.
                    Object parsedPacket = GigEVision_Utils.STREAMING_PACKET.FromBytes_static(buffer, true);
                    if (parsedPacket == null)
                    {
                        continue;
                    }

                    packet = (GigEVision_Utils.STREAMING_PACKET)parsedPacket;

                    GigEVision_Utils.STREAMING_PACKET.GEV_STREAM_PACKET_FORMAT type = packet.PacketFormat;
                    ushort blockId = packet.BlockId;

                    // Work out what type of packet we have received, trailer/leader/payload
                    if (GigEVision_Utils.STREAMING_PACKET.GEV_STREAM_PACKET_FORMAT.DATA_LEADER_FORMAT == type)
                    {
                        // A leader for a block in neither slot moves currentFrame into newFrame,
                        // discarding whatever newFrame held, and opens a fresh slot; a leader for
                        // a block already tracked changes nothing.
                        if (blockId != newFrame.BlockId && blockId != currentFrame.BlockId)
                        {
                            newFrame = currentFrame;
                            currentFrame = new GigEVision_Utils.IncompleteFrame() { BlockId = blockId, PacketsExpected = 0, packets = new ConcurrentDictionary<uint, byte[]>() };
                        }
                    }

                    else if (GigEVision_Utils.STREAMING_PACKET.GEV_STREAM_PACKET_FORMAT.DATA_TRAILER_FORMAT == type)
                    {
                        if (blockId == currentFrame.BlockId)
                        {
                            // Payload packets are keyed from 1 upward, so a trailer with PacketId
                            // 6 gives PacketsExpected 5, and EnqueueBlock then reads keys 1 to 5.
                            currentFrame.PacketsExpected = (ushort)(packet.PacketId - 1);

                            // If the trailer arrives before the last payload, this check fails;
                            // later payloads for currentFrame are not re-checked, but the frame
                            // can still complete once a new block moves it into newFrame.
                            if (currentFrame.PacketsExpected > 0 && currentFrame.PacketsExpected == currentFrame.packets.Count)
                            {
                                EnqueueBlock(ref currentFrame, DateTime.Now);

                                // After a current block is emitted, both slots reset to block id
                                // 0, which drops any unfinished older block in newFrame.
                                currentFrame = new GigEVision_Utils.IncompleteFrame() { BlockId = 0, PacketsExpected = 0, packets = new ConcurrentDictionary<uint, byte[]>() };
                                newFrame = new GigEVision_Utils.IncompleteFrame() { BlockId = 0, PacketsExpected = 0, packets = new ConcurrentDictionary<uint, byte[]>() };

                            }
                        }
                        else if (blockId == newFrame.BlockId)
                        {
                            // Late trailer for the older block: it completes here if all of its
                            // payloads are already stored.
                            newFrame.PacketsExpected = (ushort)(packet.PacketId - 1);

                            if (newFrame.PacketsExpected > 0 && newFrame.PacketsExpected == newFrame.packets.Count)
                            {
                                EnqueueBlock(ref newFrame, DateTime.Now);

                                newFrame = new GigEVision_Utils.IncompleteFrame() { BlockId = 0, PacketsExpected = 0, packets = new ConcurrentDictionary<uint, byte[]>() };

                            }
                        }

                    }
                    else if (GigEVision_Utils.STREAMING_PACKET.GEV_STREAM_PACKET_FORMAT.DATA_PAYLOAD_FORMAT_GENERIC == type)
                    {
                        // Adding packets from currentFrame
                        if (blockId == currentFrame.BlockId)
                        {
                            // Keyed by PacketId, so a duplicate packet overwrites its earlier copy
                            // instead of raising the count.
                            currentFrame.packets[packet.PacketId] = packet.Data;

                        }
                        else if (blockId == newFrame.BlockId)
                        {
                            newFrame.packets[packet.PacketId] = packet.Data;

                            // Completion check for the older block when its trailer arrived before
                            // this payload.
                            if (newFrame.PacketsExpected > 0 && newFrame.PacketsExpected == newFrame.packets.Count)
                            {
                                EnqueueBlock(ref newFrame, DateTime.Now);

                                newFrame = new GigEVision_Utils.IncompleteFrame() { BlockId = 0, PacketsExpected = 0, packets = new ConcurrentDictionary<uint, byte[]>() };
                            }

                        }
                        else
                        {
                            // A payload from an untracked block, for example when its leader was
                            // lost, promotes slots the same way a leader does; this first payload
                            // itself is not stored.
                            newFrame = currentFrame;
                            currentFrame = new GigEVision_Utils.IncompleteFrame() { BlockId = blockId, PacketsExpected = 0, packets = new ConcurrentDictionary<uint, byte[]>() };

                            continue;
                        }

                    }
                }

            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Sums the payload sizes first so the frame is allocated once, then copies the payloads in
        /// PacketId order; for example, sizes 1400, 1400 and 600 give 3400 bytes at offsets 0, 1400
        /// and 2800. A missing key throws, is caught and returns false. The frame's BlockId and
        /// PacketsExpected are reset through ref, but its packets dictionary is kept; callers
        /// replace the slot afterwards.
        /// </summary>
        private bool EnqueueBlock(ref GigEVision_Utils.IncompleteFrame frame, DateTime timestamp)
        {
            if (frame.PacketsExpected == 0)
                return false;

            try
            {
                int bufferSize = 0;
                for (uint i = 0; i < frame.PacketsExpected; i++)
                {
                    bufferSize += frame.packets[i + 1].Length;
                }

                byte[] bytes = new byte[bufferSize];

                int index = 0;
                for (uint i = 0; i < frame.PacketsExpected; i++)
                {
                    int packetSize = frame.packets[i + 1].Length;
                    System.Array.Copy(frame.packets[i + 1], 0, bytes, index, packetSize);

                    index += packetSize;
                }

                GigEVision_Utils.CompleteFrame block = new GigEVision_Utils.CompleteFrame();
                block.BlockId = frame.BlockId;
                block.TimeStamp = timestamp;
                block.Frame = bytes;
                // Queued for the monitor thread, which raises ImageReceived.
                this._completeFrames.Add(block);
                frame.BlockId = 0;
                frame.PacketsExpected = 0;

                return true;
            }
            catch
            {

            }
            return false;
        }

    }
}
