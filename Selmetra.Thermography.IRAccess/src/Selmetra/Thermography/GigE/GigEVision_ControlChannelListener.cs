/*
 * Talks to one GigE Vision camera over its UDP control channel. Every register or memory read and
 * write becomes a SendQueueRecord in a queue. A 10 ms timer sends those records one at a time,
 * resends the one on the wire after 50 ms without a reply, and sends heartbeat register reads when
 * idle. A background thread binds one socket to the host address and keeps an asynchronous receive
 * running on it; HandlePacket matches each reply to the request on the wire by id and releases
 * that request's pooled semaphore, waking the caller blocked in ReadMem, WriteMem, ReadRegister or
 * WriteRegister. Higher-level calls such as GetControl, Configure, OpenStreamChannel and the
 * range, focus and frame rate setters are built from these four primitives and report the camera's
 * status as a bool or number.
 */
using Selmetra.Thermography.IRAccess.Streaming;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using System.Threading.Tasks;

namespace Selmetra.Thermography.GigE
{
    /// <summary>
    /// Camera Control Maintenance and Communication Components
    /// </summary>
    public class GigEVision_ControlChannelListener
    {
        #region Fields
        /// <summary>
        /// Wraps GigEVision_ControlChannel_ReceiveSocket after binding; udp_AsyncCallback keeps
        /// re-arming its asynchronous receive until a stop is requested.
        /// </summary>
        private UdpClient                                           _receivingUdpClient;
        /// <summary>
        /// Camera IP and control port; ResendRequest sends every request here, first sends and
        /// resends alike.
        /// </summary>
        private IPEndPoint                                          _remoteEndPoint;
        /// <summary>
        /// Read by the timer and receive callback threads and set by StopThread; volatile so those
        /// threads see the change without taking a lock.
        /// </summary>
        private volatile bool                                       _stopRequested;
        /// <summary>
        /// Fires CheckProtocolProgressTimerEventProcessor every TimerIntervalInMilliseconds; it is
        /// created inside a Task in StartHeartbeatTimer.
        /// </summary>
        private Timer                                               _checkProtocolProgressTimer;
        /// <summary>
        /// Timer period, and also the number of CCP release writes ReleaseControl queues.
        /// </summary>
        private const int                                           TimerIntervalInMilliseconds = 10;
        /// <summary>
        /// Set once by OnConnectionLost; after that, timer ticks return without doing anything.
        /// </summary>
        private bool                                                _connectionLostTriggered;
        private int                                                 _deviceControlChannelPort = (int)DefaultGigEVision.ControlChannelPort;
        /// <summary>
        /// Idle time after which a tick sends a heartbeat; Configure recomputes it from the
        /// camera's heartbeat timeout and caps it at 500 ms.
        /// </summary>
        private int                                                 _heartbeatIntervalInMilliseconds = (int)(DefaultGigEVision.HeartbeatTimeoutMilliseconds / DefaultGigEVision.HeartbeatRatio);
        /// <summary>
        /// Timeout used by the tick's loss check, which closes the connection once no successful
        /// register read has been seen for this plus 10000 ms.
        /// </summary>
        private uint                                                _heartbeatTimeout = DefaultGigEVision.HeartbeatTimeoutMilliseconds;
        /// <summary>
        /// Last id handed out by IncrementRequestId; it starts at 0, so the first request gets id
        /// 1.
        /// </summary>
        private ushort                                              _requestId;
        /// <summary>
        /// Requests waiting to be sent, in order; StopThread drains it and sets it to null.
        /// </summary>
        private ConcurrentQueue<SendQueueRecord>                    _outboundRequests = new ConcurrentQueue<SendQueueRecord>();
        /// <summary>
        /// Pool of reusable semaphores, each with count 0 and maximum 1, so WaitOne blocks until
        /// the reply handler releases it once.
        /// </summary>
        private ConcurrentQueue<Semaphore>                          _mutexPool = new ConcurrentQueue<Semaphore>();
        /// <summary>
        /// ReturnCritSection disposes a semaphore instead of pooling it when the pool already holds
        /// more than this many.
        /// </summary>
        private int                                                 _mutexPoolLimit = 20;
        /// <summary>
        /// The single request on the wire. Only one is outstanding at a time, so each reply can be
        /// matched to it; the send, receive and stop paths change it under lock(this).
        /// </summary>
        private SendQueueRecord                                     _currentRequest;
        private const int                                           MinMillisecondsBeforeResend = 50;
        private const int                                           MaxBytesPerMemread = 512;
        /// <summary>
        /// Time of the last successful waited ReadRegister; starting at now gives a fresh
        /// connection a full timeout before the loss check can fire.
        /// </summary>
        private DateTime                                            _lastHeartbeat = DateTime.Now;
        /// <summary>
        /// Task that created the timer; StopHeartbeatTimer waits on it.
        /// </summary>
        private Task                                                _heartbeatTask;
        /// <summary>
        /// Cache for XmlDescriptionUrls; it stays null while the camera reports no URL, so each
        /// access reads the camera again.
        /// </summary>
        private string[]                                            _xmlDescriptionUrls;
        #endregion
        #region Public Enums
        /// <summary>
        /// Command codes written to the ControlCommand register by ExecuteControlCommand and by the
        /// named setters below.
        /// </summary>
        public enum ControlCommands
        {
            CalRange1 = 1,
            CalRange2,              // 2
            CalRange3,              // 3
            AutoCalRange = 9,
            RequestFineOffest,      // 10
            ExecuteFineOffset,      // 11
            EnableAutoFineOffset,   // 12
            DisableAutoFineOffset,  // 13
            OpenShutter,            // 14
            CloseShutter,           // 15
            ReduceDataResolutionBy2, // 16
            RestoreNativeDataResolution, // 17
            EnableLensDistortionCorrection, // 18
            DisableLensDistortionCorrection, // 19
        } 
        #endregion
        #region Contructors/Destructors
        /// <summary>
        /// Creates a camera control socket listener instance
        /// </summary>
        /// <param name="hostAddr">Host address</param>
        /// <param name="cameraAddr">Camera address</param>
        public GigEVision_ControlChannelListener(string hostAddr, string cameraAddr)
        {
            // Both addresses must be set before CreateListenerThreads, which parses them when
            // binding and uses the camera address to name the listener thread.
            this.GigEVision_Host_IPAddress = hostAddr;
            this.GigEVision_ConnectedCamera_IPAddress = cameraAddr;
            // Blocks until the socket is bound, so the timer started next has a socket to send on.
            CreateListenerThreads();
            StartHeartbeatTimer(TimerIntervalInMilliseconds);
        } 
        /// <summary>
        /// The finalizer closes the connection, which includes ReleaseControl's ten CCP writes and
        /// the timer shutdown.
        /// </summary>
        ~GigEVision_ControlChannelListener()
        {
            CloseConnection();
        }
        #endregion

        #region Properties
        /// <summary>
        /// Addresses in dotted text; they are parsed with IPAddress.Parse when binding, when
        /// building the camera endpoint and when checking control ownership.
        /// </summary>
        public string GigEVision_ConnectedCamera_IPAddress { get; set; }
        public string GigEVision_Host_IPAddress { get; set; }

        /// <summary>
        /// One UDP socket both sends requests (ResendRequest) and receives replies (through
        /// _receivingUdpClient), so the camera answers to the same port it received from.
        /// </summary>
        private Socket GigEVision_ControlChannel_ReceiveSocket { get; set; } 
        #endregion
        #region Public Events
        public event EventHandler ConnectionLost;
        /// <summary>
        /// Raises the connection lost event once
        /// </summary>
        protected virtual void OnConnectionLost()
        {
            // Raises the event at most once per instance, because the flag is set before invoking
            // and never cleared; with no subscriber nothing is raised and the flag stays false.
            if (ConnectionLost != null && !_connectionLostTriggered)
            {
                _connectionLostTriggered = true;
                ConnectionLost.Invoke(this, EventArgs.Empty);
            }
        } 
        #endregion

        #region Private Properties
        /// <summary>
        /// Current request id, without advancing it; only IncrementRequestId hands out new ids.
        /// </summary>
        private ushort RequestId
        {
            get 
            {
                return _requestId;
            }
        } 
        /// <summary>
        /// Reads the URL blocks from camera memory on first use, blocking the caller for two waited
        /// ReadMem round trips.
        /// </summary>
        public string[] XmlDescriptionUrls
        {
            get
            {
                if (null == _xmlDescriptionUrls)
                {
                    _xmlDescriptionUrls = GetXmlDescriptionUrls();
                }
                return _xmlDescriptionUrls;
            }
        }
        #endregion

        #region Private Methods

        /// <summary>
        /// Shuts the channel down: wakes every blocked caller, closes the socket and stops the
        /// timer. Woken callers find Result null and return a default acknowledgement.
        /// </summary>
        public void StopThread()
        {
            // Set first, so the receive callback stops re-arming and timer ticks return early.
            _stopRequested = true;
            if (_outboundRequests != null)
            {
                // Each queued waiter is released without a Result, so its ReadMem, ReadRegister or
                // similar call returns the default response.
                while (_outboundRequests.Count > 0)
                {
                    if (_outboundRequests.TryDequeue(out var r) && r.CritSection != null)
                    {
                        r.CritSection.Release();
                    }
                }
                _outboundRequests = null;
            }
            // Let a caller waiting for the reply to the request on the wire go, without a result
            SendQueueRecord current;
            // Taken under the same lock that HandlePacket uses, so only one of this code and a
            // late reply gets the record and releases its semaphore.
            lock (this)
            {
                current = _currentRequest;
                _currentRequest = null;
            }
            if (current != null && current.CritSection != null)
            {
                current.CritSection.Release();
            }
            // Close errors are swallowed so shutdown still reaches the timer stop.
            if (null != _receivingUdpClient)
            {
                try
                {
                    _receivingUdpClient.Close();
                    _receivingUdpClient = null;
                }
                catch
                {

                }
            }
            if (GigEVision_ControlChannel_ReceiveSocket != null)
            {
                try
                {
                    GigEVision_ControlChannel_ReceiveSocket.Close();
                    GigEVision_ControlChannel_ReceiveSocket = null;
                }
                catch
                {

                }
            }
            // Disposes the timer and waits for the task that created it.
            StopHeartbeatTimer();
        }

        /// <summary>
        /// Closes the connection
        /// </summary>
        public bool CloseConnection()
        {
            // Release runs first, while the timer still ticks: its CCP writes are only queued and
            // reach the camera during the 10 ms sleeps between them. Once StopThread sets
            // _stopRequested, ticks return early and queued writes are never sent.
            ReleaseControl();
            StopThread();
            // Disposes the timer if StopHeartbeatTimer left it, which happens when _heartbeatTask
            // was already null.
            if (_checkProtocolProgressTimer != null)
            {
                _checkProtocolProgressTimer.Dispose();
                _checkProtocolProgressTimer = null;
            }
            return true;
        }

        /// <summary>
        /// Protocol progress check
        /// </summary>
        /// <param name="myObject">User-defined object</param>
        private void CheckProtocolProgressTimerEventProcessor(Object myObject)
        {
            // Each 10 ms tick puts at most one datagram on the wire; nothing happens once stopping
            // or after the connection-lost event has been raised.
            if (_stopRequested || _connectionLostTriggered)
                return;

            bool heartbeatRequired = true; // Check if a heartbeat is required

            // Did we ever send a heart beat?
            if (DateTime.MinValue == _lastHeartbeat)
            {
                _lastHeartbeat = DateTime.Now;    //  Suppress initial false timeout
            }
            else
            {
                //  Check if no heart Beats for gvcpHeartbeatTimeout seconds, we might have lost our camera connection
                var millisecondsSinceLastHeartbeat = (int)(DateTime.Now - _lastHeartbeat).TotalMilliseconds;
                // Example: with a 500 ms interval, a tick 620 ms after the last successful read
                // asks for a heartbeat, while a tick at 300 ms does not.
                heartbeatRequired = millisecondsSinceLastHeartbeat > _heartbeatIntervalInMilliseconds;
                // Example: with a 3000 ms timeout this fires after 13000 ms without a successful
                // waited ReadRegister, and the close also stops this timer.
                if (millisecondsSinceLastHeartbeat > (_heartbeatTimeout + 10000))
                {
                    CloseConnection();
                    return;
                }
            }

            //  Check if retry is ready
            try
            {
                // A request is on the wire, so it is resent with the same id once 50 ms have
                // passed since its last send; a lost request or lost reply is retried this way.
                if (_currentRequest != null)
                {
                    if ((DateTime.Now - _currentRequest.SendTime).TotalMilliseconds >= MinMillisecondsBeforeResend)
                    {
                        if(ResendRequest())
                        {
                            // Set Heartbeat to false if we are sending a request
                            heartbeatRequired = false;
                        }
                    }
                }
                else
                {
                    // If hearbeatRequired is false we know we are sending a request above.
                    // We only want to send 1 request at a time so we will get our responce in order.

                    // see if request is available
                    if (_outboundRequests.Count > 0 &&
                        SendNextRequest())
                    {
                        // Set Heartbeat to false if we are sending a request
                        heartbeatRequired = false;
                    }
                }
                // The heartbeat is a waited ReadRegister: it queues a read and blocks this tick
                // until a later tick sends it and the reply arrives. Timer ticks run on pool
                // threads, so later ticks keep running meanwhile, and a successful reply refreshes
                // _lastHeartbeat.
                if (heartbeatRequired)
                {
                    SendHeartbeatMessage(true);
                }
            }
            catch (SocketException)
            {

            }
            catch (Exception)
            {

            }
        }

        /// <summary>
        /// Creates Listener Threads
        /// </summary>
        private void CreateListenerThreads()
        {
            // Starts the listener thread and blocks until that thread has bound the socket and set
            // the remote endpoint.
            try
            {
                // Use a semaphore to wait for the listener to bind to the port
                var sem = new Semaphore(0, 1);

                // Create and start thread
                var t = new Thread(() => StartListening_Async(sem));
                t.Name = "GigEVision.GigEVision_ControlChannelListener.ListenerThread(" + GigEVision_ConnectedCamera_IPAddress + ")";
                t.Start();

                // Wait for thread to actually start (it binds and starts receiving, so it may have ended already)
                while (t.ThreadState == ThreadState.Unstarted)
                {
                    Thread.Sleep(2);
                }

                // Wait until thread has bound to listener
                sem.WaitOne();
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Starts the protocol progress and heartbeat timer
        /// </summary>
        private void StartHeartbeatTimer(int heartbeatInterval)
        {
            // The timer is created on a pool task with due time 0, so the first tick runs as soon
            // as the timer exists and then every heartbeatInterval ms.
            _heartbeatTask = Task.Run(() =>
            {
                // Create timer to run every TimerIntervalInMilliseconds and continue forever
                _checkProtocolProgressTimer = new Timer(CheckProtocolProgressTimerEventProcessor, null, 0, heartbeatInterval);
            });
        }

        private void StopHeartbeatTimer()
        {
            // Disposing the timer stops new ticks; the Wait covers only the task that created the
            // timer, not a tick that is still running.
            if (_heartbeatTask != null && _checkProtocolProgressTimer != null)
            {
                _checkProtocolProgressTimer.Dispose();
                _heartbeatTask.Wait();
                _checkProtocolProgressTimer = null;
                _heartbeatTask = null;
            }
        }

        /// <summary>
        /// Receive function asynchronous callback
        /// </summary>
        /// <param name="ar">Asynchronous operation status</param>
        public void udp_AsyncCallback(IAsyncResult ar)
        {
            // State is the listener passed to BeginReceive; the client is read from it, so a
            // client that has been closed and set to null is seen here.
            var state = (GigEVision_ControlChannelListener)ar.AsyncState;
            var udpClient = state._receivingUdpClient;
            IPEndPoint remoteEP = null;
            byte[] receiveBytes = null;
            try
            {
                if (udpClient != null)
                {
                    // EndReceive returns the datagram and fills in the sender; once the socket is
                    // closed it throws, and the empty catch lets shutdown end quietly.
                    receiveBytes = udpClient.EndReceive(ar, ref remoteEP);                
                }
            }
            catch
            {
                ;
            }

            if (receiveBytes != null && receiveBytes.Length > 0)
            {
                HandlePacket(receiveBytes);
            }

            // Re-arms the receive; each datagram is fully handled on the callback thread before
            // the next receive starts.
            if (!_stopRequested)
            {
                udpClient.BeginReceive(udp_AsyncCallback, state);
            }
        }

        /// <summary>
        /// Matches a reply to the request on the wire and hands its bytes to the waiting caller. A
        /// reply that arrives with nothing on the wire is dropped, as is one whose id matches in
        /// neither byte order.
        /// </summary>
        private void HandlePacket(byte[] receiveBytes)
        {
            if(_currentRequest == null)
            {
                // For now lets also discard acks that we are not waiting for, Once we have a better idea on how to handle
                // Exceptional cases like calibration, we can start processing async packets in case they are needed.
                return;
            }

            // First parses the generic ack header with the big-endian flag set; its ackId is then
            // compared with the id of the request on the wire.
            var unackHeader = GigEVision_Utils.RawDeserialize(receiveBytes, 0, typeof(GigEVision_Utils.CMD_HEADER_GENERIC_ACK_HEADER), true) as GigEVision_Utils.CMD_HEADER_GENERIC_ACK_HEADER?;
            if (unackHeader.HasValue)
            {
                GigEVision_Utils.CMD_HEADER_GENERIC_ACK_HEADER ackheader = unackHeader.Value;
                SendQueueRecord queueRecord = null;
                lock (this)
                {
                    // If the ids disagree, the same bytes are parsed again with the flag off, and
                    // that header is used instead when its ackId matches.
                    if (_currentRequest != null && _currentRequest.ReqId != ackheader.ackId)
                    {
                        // Big endian header deserialization can fail don't fail out, try to get what we can
                        var littleEndianAckheader = (GigEVision_Utils.CMD_HEADER_GENERIC_ACK_HEADER)GigEVision_Utils.RawDeserialize(receiveBytes, 0, typeof(GigEVision_Utils.CMD_HEADER_GENERIC_ACK_HEADER), false);
                        if (_currentRequest.ReqId == littleEndianAckheader.ackId)
                        {
                            ackheader = littleEndianAckheader;
                        }
                    }
                    // On a match the record leaves the wire under the lock and gets the raw
                    // datagram as its Result, so the next tick can send the next queued request. A
                    // duplicate reply to a resend then finds nothing on the wire or a different
                    // id, and is dropped.
                    if (_currentRequest != null && _currentRequest.ReqId == ackheader.ackId)
                    {
                        queueRecord = _currentRequest;
                        _currentRequest = null;
                        if (queueRecord != null)
                        {
                            queueRecord.Result = receiveBytes;
                        }
                    }
                }

                // A request sent without waiting for its result has no critical section (as in ConcludeRequest): its
                // acknowledgement can arrive before ResendRequest lets go of it.
                if (queueRecord != null && queueRecord.CritSection != null)
                {
                    queueRecord.CritSection.Release();
                }
            }
        }

        #endregion
        #region Public Methods

        /// <summary>
        /// Starts listening async
        /// </summary>
        /// <param name="sem">The semaphore to signal</param>
        public void StartListening_Async(Semaphore sem)
        {
            // Runs on the listener thread; the socket is created here only when it does not exist
            // yet.
            if (GigEVision_ControlChannel_ReceiveSocket == null)
            {
                GigEVision_ControlChannel_ReceiveSocket = new Socket(AddressFamily.InterNetwork, SocketType.Dgram, ProtocolType.Udp);
            }

            try
            {
                // Port 0 lets the system pick a free local port on the host address.
                var endPoint = new IPEndPoint(IPAddress.Parse(GigEVision_Host_IPAddress), 0);
                // Camera endpoint built from the camera address and the control channel port.
                var remoteEp = new IPEndPoint(IPAddress.Parse(GigEVision_ConnectedCamera_IPAddress), _deviceControlChannelPort);
                _remoteEndPoint = remoteEp;
                GigEVision_ControlChannel_ReceiveSocket.Bind(endPoint);
                _receivingUdpClient = new UdpClient();
                // The UdpClient wraps the socket that is already bound, so sends on the socket and
                // receives on the client share one local port.
                _receivingUdpClient.Client = GigEVision_ControlChannel_ReceiveSocket;
                _receivingUdpClient.Client.ReceiveTimeout = 5000;
                // Wakes the constructor, which is waiting in CreateListenerThreads.
                sem.Release();

                // Starts the receive loop that udp_AsyncCallback keeps re-arming; this thread then
                // ends.
                _receivingUdpClient.BeginReceive(udp_AsyncCallback, this);
            }
            catch (Exception)
            {
            }
        }

        #endregion



        #region Heartbeat and Body Communication
        /// <summary>
        /// Reads the HeartbeatTimeout register as the keepalive; in ReadRegister, any successful
        /// waited read refreshes _lastHeartbeat.
        /// </summary>
        public void SendHeartbeatMessage(bool waitForResult)
        {
            ReadRegister((uint)GigEVision_Utils.GigEVisionDeviceRegisters.HeartbeatTimeout, waitForResult);
        }


        /// <summary>
        /// Queues a READMEM for byteCount bytes at address and blocks on the record's semaphore
        /// until HandlePacket releases it. Returns the parsed ack, or a default ack when no reply
        /// bytes arrived (as after StopThread) or when the bytes cannot be parsed.
        /// </summary>
        public GigEVision_Utils.CMD_HEADER_READMEM_ACK ReadMem(uint address, uint byteCount, bool waitForResult)
        {
            var response = new GigEVision_Utils.CMD_HEADER_READMEM_ACK();
            byte[] result = null;

            // Build our request command
            var request = new GigEVision_Utils.CMD_HEADER_READMEM();
            // The length field is fixed at 8 whatever byteCount is, and flag 1 is set on every
            // memory read.
            request.length = 8;
            request.hardKey = 0x42;
            request.flag = 1;
            request.command = (ushort)GigEVision_Utils.GigEVisionCommands.READMEM_REQ;

            request.address = address;
            // byteCount is cut to 16 bits; ReadBigMem keeps each read at 512 bytes or less.
            request.count = (ushort)byteCount;


            SendQueueRecord sendRecord;
            // Id assignment and enqueue happen under one lock, so queue order matches id order.
            lock (this)
            {
                request.reqId = IncrementRequestId();
                sendRecord = AddToSendQueue(request.reqId, request, waitForResult);
            }
            if (sendRecord != null)
            {
                // This wait brings the semaphore back to zero before it is pooled, so its next
                // user starts out blocked.
                sendRecord.CritSection.WaitOne();
                result = sendRecord.Result;
                ReturnCritSection(sendRecord.CritSection);
                sendRecord.CritSection = null;
                sendRecord = null;
            }

            if (result != null)
            {
                var ack = GigEVision_Utils.CMD_HEADER_READMEM_ACK.FromBytes(result);
                if (ack.HasValue)
                {
                    response = ack.Value;
                }
            }
            return response;
        }

        public GigEVision_Utils.CMD_HEADER_WRITEMEM_ACK WriteMem(uint address, byte[] value, bool waitForResult)
        {
            var response = new GigEVision_Utils.CMD_HEADER_WRITEMEM_ACK();
            byte[] result = null;

            // Build our request command
            var request = new GigEVision_Utils.CMD_HEADER_WRITEMEM();
            // The length field comes from the data written, for example 64 for the hash text that
            // Unlock sends.
            request.length = (ushort)value.Length;
            request.hardKey = 0x42;
            request.flag = 1;
            request.command = (ushort)GigEVision_Utils.GigEVisionCommands.WRITEMEM_REQ;

            request.memoryAddress = address;
            request.data = value;


            SendQueueRecord sendRecord;
            lock (this)
            {
                request.reqId = IncrementRequestId();
                sendRecord = AddToSendQueue(request.reqId, request, waitForResult);
            }
            if (sendRecord != null)
            {
                sendRecord.CritSection.WaitOne();
                result = sendRecord.Result;
                ReturnCritSection(sendRecord.CritSection);
                sendRecord.CritSection = null;
                sendRecord = null;
            }

            if (result != null)
            {
                var ack = GigEVision_Utils.CMD_HEADER_WRITEMEM_ACK.FromBytes(result);
                if (ack.HasValue)
                {
                    response = ack.Value;
                }
            }
            return response;
        }

        /// <summary>
        /// Queues a READREG, length 4 by default. With waitForResult it sets the ack flag and
        /// blocks for the reply; without it the request is sent once and forgotten, and a default
        /// ack is returned at once.
        /// </summary>
        public GigEVision_Utils.CMD_HEADER_READREGISTER_ACK ReadRegister(uint address, bool waitForResult, ushort length = 0x4)
        {
            var response = new GigEVision_Utils.CMD_HEADER_READREGISTER_ACK();
            var request = new GigEVision_Utils.CMD_HEADER_READREGISTER();
            request.length = length; 
            request.hardKey = 0x42;
            // Without the flag the camera is not asked to answer, and ResendRequest drops the
            // record from the wire right after sending it.
            if (waitForResult)
            {
                request.flag = 1;
            }
            request.command = (ushort)GigEVision_Utils.GigEVisionCommands.READREG_REQ;
            request.registerAddress = address;

            SendQueueRecord sendRecord;
            lock (this)
            {
                request.reqId = IncrementRequestId();
                sendRecord = AddToSendQueue(request.reqId, request, waitForResult);
            }
            if (sendRecord != null)
            {
                if (null != sendRecord.CritSection)
                {
                    sendRecord.CritSection.WaitOne();
                }
                var result = sendRecord.Result;
                if (result != null)
                {
                    // The reply is parsed with the big-endian flag set.
                    var ack = GigEVision_Utils.CMD_HEADER_READREGISTER_ACK.FromBytes_static(result, true);
                    if (ack.HasValue)
                    {
                        response = ack.Value;
                    }
                }

                // Any successful read counts as a heartbeat. Request ids are never 0, so a nonzero
                // ackId means a real reply was parsed; a default response leaves the time
                // unchanged.
                if (response.ackId != 0 && response.status == 0)
                {
                    _lastHeartbeat = DateTime.Now;
                }
                // Returns the semaphore to the pool; for a fire-and-forget read it is null and
                // nothing happens.
                ReturnCritSection(sendRecord.CritSection);
                sendRecord.CritSection = null;
                sendRecord = null;
            }
            return response;
        }

        /// <summary>
        /// Same queue-and-wait path as ReadRegister, for a WRITEREG; once a stop has been requested
        /// it returns a default ack without queuing anything.
        /// </summary>
        public GigEVision_Utils.CMD_HEADER_WRITEREGISTER_ACK WriteRegister(uint address, uint value, bool waitForResult, ushort length = 8)
        {
            var response = new GigEVision_Utils.CMD_HEADER_WRITEREGISTER_ACK();
            if (!_stopRequested)
            {
                var request = new GigEVision_Utils.CMD_HEADER_WRITEREGISTER();
                request.length = length;
                request.hardKey = 0x42;
                if (waitForResult)
                {
                    request.flag = 1;
                }
                request.command = (ushort)GigEVision_Utils.GigEVisionCommands.WRITEREG_REQ;
                request.registerAddress = address;
                request.registerValue = value;

                SendQueueRecord sendRecord;
                lock (this)
                {
                    request.reqId = IncrementRequestId();
                    sendRecord = AddToSendQueue(request.reqId, request, waitForResult);
                }
                if (sendRecord != null)
                {
                    if (null != sendRecord.CritSection)
                    {
                        sendRecord.CritSection.WaitOne();
                    }
                    var result = sendRecord.Result;
                    if (result != null)
                    {
                        var ack = GigEVision_Utils.CMD_HEADER_WRITEREGISTER_ACK.FromBytes_static(result, true);
                        if (ack.HasValue)
                        {
                            response = ack.Value;
                        }
                    }
                    ReturnCritSection(sendRecord.CritSection);
                    sendRecord.CritSection = null;
                    sendRecord = null;
                }
            }
            return response;
        }

        private string[] GetXmlDescriptionUrls()
        {
            // Reads two 512-byte blocks, at memory addresses 512 and 1024, and turns each
            // zero-padded block into text.
            var   resp0 = ReadMem(512, 512, true);
            var resp1 = ReadMem(1024, 512, true);

            var firstDataString = GigEVision_StringUtils.ZeroFilledByteArrayToString(resp0.data);
            var secondDataString = GigEVision_StringUtils.ZeroFilledByteArrayToString(resp1.data);

            var urls = new List<string>();
            if (!string.IsNullOrEmpty(firstDataString))
          {
              urls.Add(firstDataString);
          }
          if (!string.IsNullOrEmpty(secondDataString))
          {
              urls.Add(secondDataString);
          }
          // Returns null when both blocks are empty, so XmlDescriptionUrls tries again on the next
          // access.
          if(0 == urls.Count)
          {
              return null;
          }
          return urls.ToArray();
        }

        /// <summary>
        /// Only URLs that begin with local:, in any letter case, and split into exactly three parts
        /// on ';' are fetched, from camera memory. The second and third parts are address and
        /// length in hex: local:desc.xml;10000;3A2 reads 0x3A2 = 930 bytes from 0x10000. Any other
        /// form gives an empty string.
        /// </summary>
        public string GetXmlDescription(string url)
        {
            var result = string.Empty;
            if (url.ToLower().StartsWith("local:"))
            {
                var urlParts = url.Split(';');
                if (3 == urlParts.Length)
                {
                    uint address = 0;
                    int len = 0;
                    try
                    {
                        address = uint.Parse(urlParts[1], NumberStyles.HexNumber);
                    }
                    catch
                    {

                    }

                    try
                    {
                        len = int.Parse(urlParts[2], NumberStyles.HexNumber);
                    }
                    catch
                    {

                    }

                    // A field that fails to parse stays 0, and an address of 0 or a non-positive
                    // length skips the read.
                    if (0 != address && len > 0)
                    {
                        var firstDataString = GigEVision_StringUtils.ZeroFilledByteArrayToString(ReadBigMem(address, len));
                        if (!string.IsNullOrEmpty(firstDataString))
                        {
                            result = firstDataString;
                        }
                    }
                }
            }
            return result;
        }

        /// <summary>
        /// Reads length bytes in chunks of at most 512 with waited ReadMem calls and joins them.
        /// Returns null if any chunk fails or comes back empty, and an empty array for length 0.
        /// Example: 930 bytes are read as 512 at address, then 418 at address + 512.
        /// </summary>
        public byte[] ReadBigMem (uint address, int length)
        {
            var bytes = new byte[length];
            int destIndex = 0;
            int remaining = length;
            var currAddress  = address;

            var readSize = MaxBytesPerMemread;
            while (remaining > 0)
            {
                byte[] data = null;
                var er = ReadMem(currAddress, (uint)readSize, true);
                if (er.ack == (int)GigEVision_Utils.GigEVisionCommands.READMEM_ACK && er.status == (int)GigEVision_Utils.GigEVisionErrorStatus.GEV_STATUS_SUCCESS)
                {
                    data = er.data;
                }

                if (data != null && data.Length > 0)
                {
                    // A reply longer than what is left is clipped; a shorter one advances address
                    // and index by its own length, and the loop asks for the rest.
                    var count = Math.Min(data.Length, remaining);
                    Array.Copy(data, 0, bytes, destIndex, count);
                    currAddress += (uint)count;
                    destIndex += count;
                    remaining -= count;
                }
                else
                {
                    // The camera refused the read or sent no data: the memory cannot be read
                    return null;
                }
                // Only the last chunk shrinks; while 512 or more bytes remain, reads stay at 512.
                if (remaining < MaxBytesPerMemread)
                {
                    readSize = (ushort)remaining;
                }

            }

            return bytes;
        }

        /// <summary>
        /// Sets up a stream channel. It clears and then sets the stream destination registers,
        /// reads back the port to open, sends a packet to the camera, starts a stream listener and
        /// writes the listener's address and port. Returns null after any failed step; failures
        /// after the listener exists also close that connection.
        /// </summary>
        public GigEVision_StreamChannelListener OpenStreamChannel(StreamingCamera_DiscoveredDevice device, int streamNumber)
        {
            GigEVision_StreamChannelListener rVal;
            // Get the host ip
            var hostIp = IPAddress.Parse(device.HostAddress);
            // Bound to port 0 so the system picks a free local port; this client's address and
            // port are the first destination written to the camera.
            var client = new UdpClient(new IPEndPoint(hostIp, 0));

            // Get the local endpoint
            var localEp = (IPEndPoint)client.Client.LocalEndPoint;

            var port = localEp.Port;
            var addrBytes = localEp.Address.GetAddressBytes();
            var ip = (ulong)addrBytes[0] << (int)24;
            ip += (ulong)addrBytes[1] << (int)16;
            ip += (ulong)addrBytes[2] << (int)8;
            ip += (ulong)addrBytes[3];

            // Negotiate port to receive on for stream 0
            var wr_ack = WriteRegister((uint)GigEVision_Utils.GigEVisionDeviceRegisters.SCP, 0, true);
            if(wr_ack.status != 0)
            {
                // Problem Writing to camera
                return null;
            }
            var wr_ack1 = WriteRegister((uint)GigEVision_Utils.GigEVisionDeviceRegisters.SCDA, 0, true);
            if (wr_ack1.status != 0)
            {
                // Problem Writing to camera
                return null;
            }
            var wr_ack2 = WriteRegister((uint)GigEVision_Utils.GigEVisionDeviceRegisters.SCDA, (uint)ip, true);
            if (wr_ack2.status != 0)
            {
                // Problem Writing to camera
                return null;
            }
            var wr_ack3 = WriteRegister((uint)GigEVision_Utils.GigEVisionDeviceRegisters.SCP, (uint)port, true);
            if (wr_ack3.status != 0)
            {
                // Problem Writing to camera
                return null;
            }
            // Read the port we will listen on for the camera from the ReadableSCP Register
            var r_ack = ReadRegister((uint)GigEVision_Utils.GigEVisionDeviceRegisters.StreamChannelPort, true);
            if (r_ack.data.Length == 0
                || r_ack.status != (int)GigEVision_Utils.GigEVisionErrorStatus.GEV_STATUS_SUCCESS)
            {
                // Problem Writing to camera
                return null;
            }
            // The last data word of the read is taken as the camera's port.
            var listenPort = r_ack.data[r_ack.data.Length - 1];

            // Send camera a UDP packet to open a hole in the NAT
            var b = new byte[] { 0x42, 0x01, 0x00, 0x80, 0x00, 0x04, 0x00, 0x01, 0x00, 0x00, 0x0A, 0x00 };
            var ep = new IPEndPoint(IPAddress.Parse(this.GigEVision_ConnectedCamera_IPAddress), (int)listenPort);
            // Sent from the client whose address and port were just written, to the port read back
            // from the camera.
            client.Send(b, b.Length, ep);

            // Open our thread to listen to the camera
            var camIpAddr = new IPAddress(device.DiscoveryInfo.CurrentIP);
            var con = GigEVision_StreamChannelAgent.CreateCameraConnection(device.HostAddress, camIpAddr.ToString(), (int)listenPort);
            rVal = GigEVision_StreamChannelAgent.GetListener(con);

            // Wait for thread to spin up
            Thread.Sleep(500);

            // Checked only after the fixed 500 ms pause above.
            if (rVal.ClientPort == 0)
            {
                // The listener could not bind or connect its socket
                GigEVision_StreamChannelAgent.CloseCameraConnection(device.HostAddress);
                return null;
            }

            // Register the port we are listening on
            wr_ack2 = WriteRegister((uint)GigEVision_Utils.GigEVisionDeviceRegisters.SCDA, rVal.ClientIp, true);

            if (wr_ack2.status != 0)
            {
                // Problem Writing to camera
                GigEVision_StreamChannelAgent.CloseCameraConnection(device.HostAddress);
                return null;
            }
            wr_ack3 = WriteRegister((uint)GigEVision_Utils.GigEVisionDeviceRegisters.SCP, (uint)rVal.ClientPort, true);
            if (wr_ack3.status != 0)
            {
                // Problem Writing to camera
                GigEVision_StreamChannelAgent.CloseCameraConnection(device.HostAddress);
                return null;
            }
            return rVal;
        }

        /// <summary>
        /// Tries for exclusive control up to 5 times.
        /// </summary>
        public bool GetControl()
        {
            int numTries = 5;
            return GetControl_retry(numTries);
        }

        /// <summary>
        /// Returns true when the CCP exclusive bit is already set and the primary application
        /// address equals the host address, or when writing the exclusive bit succeeds. Returns
        /// false when another host holds control, a read returns no data, or the retries run out;
        /// for example, five failed writes in a row give false after the fifth.
        /// </summary>
        private bool GetControl_retry(int retries)
        {
            if(retries == 0)
            {
                return false;
            }
            try
            {
                var r_ack = ReadRegister((uint)GigEVision_Utils.GigEVisionDeviceRegisters.CCP, true);
                if (r_ack.data.Length == 0)
                {
                    return false;
                }
                // Only the last data word is tested for the exclusive bit.
                if ((r_ack.data[r_ack.data.Length - 1] & (uint)GigEVision_Utils.GigEVisionDeviceRegisters_CCP.Exclusive) == (uint)GigEVision_Utils.GigEVisionDeviceRegisters_CCP.Exclusive)
                {
                    // Check if we are the current owner
                    r_ack = ReadRegister((uint)GigEVision_Utils.GigEVisionDeviceRegisters.PrimaryApplicationSocket, true);
                    if (r_ack.data.Length == 0)
                    {
                        return false;
                    }
                    var deviceIp = r_ack.data[r_ack.data.Length - 1];

                    Byte[] ourIpBytes = IPAddress.Parse(GigEVision_Host_IPAddress).GetAddressBytes();
                    if (ourIpBytes[0] != (byte)(deviceIp >> 24)
                        || ourIpBytes[1] != (byte)(deviceIp >> 16)
                        || ourIpBytes[2] != (byte)(deviceIp >> 8)
                        || ourIpBytes[3] != (byte)(deviceIp)
                        )
                    {
                        return false;
                    }
                    else
                        return true;

                }

                // Try again to get control of the camera
                var c_ack = WriteRegister((uint)GigEVision_Utils.GigEVisionDeviceRegisters.CCP, (uint)GigEVision_Utils.GigEVisionDeviceRegisters_CCP.Exclusive, true);

                if (c_ack.status != (int)GigEVision_Utils.GigEVisionErrorStatus.GEV_STATUS_SUCCESS)
                {
                    // Each failed write recurses with one try fewer; a count of 0 returns false.
                    return GetControl_retry(retries = retries - 1);
                }
                else
                {
                    return true;
                }
            }
            catch (Exception)
            {

            }
            return false;
        }

        /// <summary>
        /// Queues ten fire-and-forget writes of 0 to CCP, 10 ms apart, taking about 100 ms. None
        /// waits for an acknowledgement, so the repeats are the only guard against a lost datagram.
        /// Returns true unless an exception escapes.
        /// </summary>
        public bool ReleaseControl()
        {
            try
            {
                var i = TimerIntervalInMilliseconds;
                while (i > 0)
                {
                    WriteRegister((uint)GigEVision_Utils.GigEVisionDeviceRegisters.CCP, 0, false);
                    Thread.Sleep(TimerIntervalInMilliseconds);
                    i--;
                }
              return true;
            }
            catch (Exception)
            {

            }
            return false;
        }

        /// <summary>
        /// Writes the heartbeat timeout and then the stream packet size, each tried up to twice and
        /// each required to succeed; packetSize 0 uses NegotiatePacketSize. Between the two writes
        /// it sets the local heartbeat interval.
        /// </summary>
        public bool Configure(uint heartbeatInMs, uint packetSize = 0)
        {
            int nRetry;
            GigEVision_Utils.CMD_HEADER_WRITEREGISTER_ACK  ack = new GigEVision_Utils.CMD_HEADER_WRITEREGISTER_ACK();
            try
            {
                if (packetSize == 0)
                {
                    packetSize = NegotiatePacketSize();
                }

                // Fail if we cant set our heartbeat time
                nRetry = 2;
                // Status starts as a failure code, so the check after the loop fails unless a
                // write succeeded.
                ack.status = (int)GigEVision_Utils.GigEVisionErrorStatus.GEV_STATUS_UNKNOWN_MESSAGE_ID;
                while (nRetry > 0)
                {
                    ack = WriteRegister((uint)GigEVision_Utils.GigEVisionDeviceRegisters.HeartbeatTimeout, heartbeatInMs, true);
                    if(ack.status == (int)GigEVision_Utils.GigEVisionErrorStatus.GEV_STATUS_SUCCESS)
                    {
                        break;
                    }

                    nRetry--;
                }
                if (ack.status != (int)GigEVision_Utils.GigEVisionErrorStatus.GEV_STATUS_SUCCESS)
                {
                    return false;
                }

                uint heartbeatRatio = DefaultGigEVision.HeartbeatRatio;

                // Example: 3000 ms with a ratio of 4 gives 750, which is capped to 500.
                // _heartbeatTimeout, used by the loss check, is not changed here.
                _heartbeatIntervalInMilliseconds = (int)(heartbeatInMs / heartbeatRatio);
                if (_heartbeatIntervalInMilliseconds > 500)
                {
                    _heartbeatIntervalInMilliseconds = 500;
                }
                // Fail if we cant set our packet size
                nRetry = 2;
                ack.status = (int)GigEVision_Utils.GigEVisionErrorStatus.GEV_STATUS_UNKNOWN_MESSAGE_ID;
                while (nRetry > 0)
                {
                    ack = WriteRegister((uint)GigEVision_Utils.GigEVisionDeviceRegisters.GEV_StreamChannelPacketSize, packetSize, true);
                    if(ack.status == (int)GigEVision_Utils.GigEVisionErrorStatus.GEV_STATUS_SUCCESS)
                    {
                        break;
                    }
                    nRetry--;
                }
                if (ack.status != (int)GigEVision_Utils.GigEVisionErrorStatus.GEV_STATUS_SUCCESS)
                {
                    return false;
                }

                return true;
            }
            catch 
            {

            }

            return false;
        }

        /// <summary>
        /// Returns a fixed value; nothing is measured on the network.
        /// </summary>
        private uint NegotiatePacketSize()
        {
            return 0x40000000 | 1444;
        }

        /// <summary>
        /// Writes 1 to the acquisition start register and waits; true only when the camera reports
        /// success.
        /// </summary>
        public virtual bool AcquisitionStart()
        {
	        try
	        {
                var address = (uint)GigEVision_Utils.GigEVisionDeviceRegisters.NewAcquistionStart;

                var a_ack = WriteRegister(address, 0x01, true);
                if (a_ack.status != (int)GigEVision_Utils.GigEVisionErrorStatus.GEV_STATUS_SUCCESS)
                {
                    return false;
                }
                return true;
	        }
	        catch 
	        {

	        }
	        return false;
        }

        /// <summary>
        /// Fire-and-forget write of 1; returns true once queued, whether or not the camera acts on
        /// it.
        /// </summary>
        public virtual bool AcquisitionStop()
        {
	        try
	        {
                var address = (uint)GigEVision_Utils.GigEVisionDeviceRegisters.NewAcquistionStop;
                WriteRegister(address, 0x01, false);
                return true;
	        }
	        catch 
	        {

	        }
	        return false;
        }

        /// <summary>
        /// The register at CalDataStart gives the byte count, summed over its data words, and the
        /// data begins 4 bytes later. Example: a count of 4096 reads 4096 bytes from CalDataStart +
        /// 4 in eight 512-byte chunks. A count of 0 yields an empty array and true; a failed chunk
        /// yields false.
        /// </summary>
        public bool CalDataFromDevice(out byte[] calData)
        {
            calData = null;
            try
            {
                var calDataStart = (uint)GigEVision_Utils.GigEVisionDeviceRegisters.CalDataStart;
                var lenResult = ReadRegister(calDataStart, true);
                if (lenResult.status == 0 && lenResult.data.Length != 0)
                {
                    var calDataLen = lenResult.data.Aggregate(0u, (current, u) => u + current);
                    calData = ReadBigMem(calDataStart + 4, (int)calDataLen);
                }

                if (calData == null)
                {
                    return false;
                }
                return true;
            }
            catch
            {

            }
            return false;
        }

        /// <summary>
        /// Writes value, widened to 32 bits, to the StreamMode register; true on a success status.
        /// </summary>
        public bool SetStreamMode(ushort value)
        {
            try
            {
                var address = (uint)GigEVision_Utils.GigEVisionDeviceRegisters.StreamMode;
                var ack = WriteRegister(address, value, true);
                if (ack.status == (int)GigEVision_Utils.GigEVisionErrorStatus.GEV_STATUS_SUCCESS)
                {
                    return true;
                }
            }
            catch
            {
            }
            return false;
        }

        /// <summary>
        /// Sends ReduceDataResolutionBy2 (16) through the ControlCommand register;
        /// RestoreNativeREDataResolution below sends 17 the same way.
        /// </summary>
        public bool ReduceREDataResolutionBy2()
        {
            try
            {
                var address = (uint)GigEVision_Utils.GigEVisionDeviceRegisters.ControlCommand;
                var reduceRDataResolutionBy2Value = (UInt32)ControlCommands.ReduceDataResolutionBy2;
                var ack = WriteRegister(address, reduceRDataResolutionBy2Value, true);
                if (ack.status == (int)GigEVision_Utils.GigEVisionErrorStatus.GEV_STATUS_SUCCESS)
                {
                    return true;
                }
            }
            catch
            {
            }
            return false;
        }

        public bool RestoreNativeREDataResolution()
        {
            try
            {
                var address = (uint)GigEVision_Utils.GigEVisionDeviceRegisters.ControlCommand;
                var reduceRDataResolutionBy2Value = (UInt32)ControlCommands.RestoreNativeDataResolution;
                var ack = WriteRegister(address, reduceRDataResolutionBy2Value, true);
                if (ack.status == (int)GigEVision_Utils.GigEVisionErrorStatus.GEV_STATUS_SUCCESS)
                {
                    return true;
                }
            }
            catch
            {
            }
            return false;
        }

        /// <summary>
        /// Returns the last data word of the REDataRate register, -1 when the read returns an empty
        /// data array, and -2 when data is null or an exception occurs.
        /// </summary>
        public int GetREDataRate()
        {
            try
            {
                var r_ack = ReadRegister((uint)GigEVision_Utils.GigEVisionDeviceRegisters.REDataRate, true);
                if (null != r_ack.data)
                {
                    if (r_ack.data.Length == 0)
                    {
                        return -1;
                    }
                    return (int)r_ack.data[r_ack.data.Length - 1];
                }
            }
            catch
            {

            }
            return -2;
        }

        /// <summary>
        /// Writes rangeID to ControlCommand four times whatever the outcome, and succeeds if any
        /// write did. Example: fail, success, fail, fail gives setCounter 1 and true. rangeID 1 and
        /// 2 equal CalRange1 and CalRange2.
        /// </summary>
        public bool SetRange(int rangeID)
        {
            try
            {
                var registerAddress = (uint)GigEVision_Utils.GigEVisionDeviceRegisters.ControlCommand;
                var value = (uint)rangeID;
                var setCounter = 0;
                // Retry a few times
                for (var i = 0; i < 4; i++)
                {
                    var ack = WriteRegister(registerAddress, value, true);
                    if (ack.status == (int)GigEVision_Utils.GigEVisionErrorStatus.GEV_STATUS_SUCCESS)
                    {
                        setCounter++;
                    }
                    else
                        Thread.Sleep(1);
                }
                if (setCounter > 0)
                {
                    return true;
                }
            }
            catch
            {
            }
            return false;
        }

        public bool SetFirstRange()
        {
            return SetRange(1);
        }

        public bool SetSecondRange()
        {
            return SetRange(2);
        }

        /// <summary>
        /// Sends AutoCalRange (9) through the ControlCommand register.
        /// </summary>
        public bool SetAutoRange()
        {
            try
            {
                // Auto Range
                var AutoRangeIndex = (uint)GigEVision_Utils.GigEVisionDeviceRegisters.ControlCommand;
                var AutoRangeValue = (uint)ControlCommands.AutoCalRange;
                var ack = WriteRegister(AutoRangeIndex, AutoRangeValue, true);
                if (ack.status == (int)GigEVision_Utils.GigEVisionErrorStatus.GEV_STATUS_SUCCESS)
                {
                    return true;
                }
            }
            catch
            {

            }
            return false;
        }

        /// <summary>
        /// Sends DisableAutoFineOffset (13) through the ControlCommand register.
        /// </summary>
        public bool DisableFineOffsets()
        {
            try
            {
                // Disable Fine Offset Calibration
                var DisableAutoOffsetIndex = (uint)GigEVision_Utils.GigEVisionDeviceRegisters.ControlCommand;
                var DisableAutoOffsetValue = (uint)ControlCommands.DisableAutoFineOffset;
                var ack = WriteRegister(DisableAutoOffsetIndex, DisableAutoOffsetValue, true);
                if (ack.status == (int)GigEVision_Utils.GigEVisionErrorStatus.GEV_STATUS_SUCCESS)
                {
                    return true;
                }
            }
            catch
            {

            }
            return false;
        }

        /// <summary>
        /// Sends EnableAutoFineOffset (12) through the ControlCommand register.
        /// </summary>
        public bool EnableFineOffsets()
        {
            try
            {
                // Enable Fine Offset Calibration
                var EnableAutoOffsetIndex = (uint)GigEVision_Utils.GigEVisionDeviceRegisters.ControlCommand;
                var EnableAutoOffsetValue = (uint)ControlCommands.EnableAutoFineOffset;
                var ack = WriteRegister(EnableAutoOffsetIndex, EnableAutoOffsetValue, true);
                if (ack.status == (int)GigEVision_Utils.GigEVisionErrorStatus.GEV_STATUS_SUCCESS)
                {
                    return true;
                }
            }
            catch
            {

            }
            return false;
        }

        /// <summary>
        /// Clamps mm to 150..10000 before writing it to FFocus: 50 becomes 150 and 20000 becomes
        /// 10000.
        /// </summary>
        public bool SetFocus(uint mm)
        {
            if (mm < 150)
            {
                mm = 150;
            }
            if (mm > 10000)
            {
                mm = 10000;
            }
            try
            {
                // Set focus distance
                var FocusIndex = (uint)GigEVision_Utils.GigEVisionDeviceRegisters.FFocus;
                var FocusValue = mm;
                var ack = WriteRegister(FocusIndex, FocusValue, true);
                if (ack.status == (int)GigEVision_Utils.GigEVisionErrorStatus.GEV_STATUS_SUCCESS)
                {
                    return true;
                }
            }
            catch
            {

            }
            return false;
        }

        /// <summary>
        /// Same return convention as GetREDataRate: the last data word, -1 for empty data, -2 for
        /// null data or an exception.
        /// </summary>
        public int GetFocus()
        {
            try
            {
                var r_ack = ReadRegister(0x20A13C, true);
                if (null != r_ack.data)
                {
                    if (r_ack.data.Length == 0)
                    {
                        return -1;
                    }
                    return (int)r_ack.data[r_ack.data.Length - 1];
                }
            }
            catch
            {

            }
            return -2;
        }

        /// <summary>
        /// Reads 64 bytes at HwUnlock1, appends fixed text to them as ASCII, hashes the result with
        /// SHA-256 and writes the lowercase hex digest back to the same address. True only when
        /// both the read and the write report success.
        /// </summary>
        public bool Unlock()
        {
            try
            {
                uint     _lock_val_addr = (uint)GigEVision_Utils.GigEVisionDeviceRegisters.HwUnlock1;
                var sha256 = SHA256.Create();
                var input_text = "<HW_UNLOCK_SECRET>";
                var r = ReadMem(_lock_val_addr, 64, true);
                if (r.status != (int)GigEVision_Utils.GigEVisionErrorStatus.GEV_STATUS_SUCCESS)
                {
                    return false;
                }
                var retrievedKey = r.data;
                var keyToHash = Encoding.ASCII.GetString(retrievedKey) + input_text;
                var haskResult = sha256.ComputeHash(Encoding.ASCII.GetBytes(keyToHash));
                var sb = new StringBuilder();
                // Two hex digits per byte turn the 32-byte digest into 64 characters.
                foreach (byte b in haskResult)
                {
                    sb.Append(b.ToString("x2"));
                }
                var x = sb.ToString().ToLower();

                var bytesToSend = Encoding.ASCII.GetBytes(x);
                var a_ack = WriteMem(_lock_val_addr, bytesToSend, true);

                if (a_ack.status != (int)GigEVision_Utils.GigEVisionErrorStatus.GEV_STATUS_SUCCESS)
                {
                    return false;
                }

                return true;
            }
            catch
            {

            }

            return false;
        }

        /// <summary>
        /// Writes fps to FCurFramerate and waits; true on a success status.
        /// </summary>
        public bool SetFramerate(uint fps)
        {
            try
            {
                var         framerate_addr = (uint)GigEVision_Utils.GigEVisionDeviceRegisters.FCurFramerate;
                var a_ack = WriteRegister(framerate_addr, fps, true);

                return (a_ack.status == (int)GigEVision_Utils.GigEVisionErrorStatus.GEV_STATUS_SUCCESS);
            }
            catch
            {

            }

            return false;
        }
        /// <summary>
        /// Reads FCurFramerate; fps is the first data word, whereas the getters above take the
        /// last.
        /// </summary>
        public bool GetFramerate(out uint fps)
        {
            fps = 0;
            try
            {
                uint        framerate_addr = (uint)GigEVision_Utils.GigEVisionDeviceRegisters.FCurFramerate;
                var ack = ReadRegister(framerate_addr, true);
                if (ack.status != (int)GigEVision_Utils.GigEVisionErrorStatus.GEV_STATUS_SUCCESS)
                {
                    return false;
                }
                fps = ack.data[0];

                return true;
            }
            catch
            {

            }

            return false;
        }

        /// <summary>
        /// Reads the FCurFramerate register and returns its first data word, as GetFramerate does.
        /// </summary>
        public bool GetMaxFramerate(out uint fps)
        {
            fps = 0;
            try
            {
                uint framerate_addr = (uint)GigEVision_Utils.GigEVisionDeviceRegisters.FCurFramerate;
                var ack = ReadRegister(framerate_addr, true);
                if (ack.status != (int)GigEVision_Utils.GigEVisionErrorStatus.GEV_STATUS_SUCCESS)
                {
                    return false;
                }
                fps = ack.data[0];
                return true;
            }
            catch
            {
            }
            return false;
        }
        #endregion

        /// <summary>
        /// Writes the enum's numeric value to the ControlCommand register; true on a success
        /// status.
        /// </summary>
        public bool ExecuteControlCommand(ControlCommands command)
        {
            return ControlCommand((uint)command);
        }

        private bool ControlCommand(uint command)
        {
            try
            {
                var b = BitConverter.GetBytes(command);
                if (BitConverter.IsLittleEndian)
                {
                    Array.Reverse(b);
                }
            var a_ack = WriteRegister((uint)GigEVision_Utils.GigEVisionDeviceRegisters.ControlCommand, command, true);
            return (a_ack.status == (int)GigEVision_Utils.GigEVisionErrorStatus.GEV_STATUS_SUCCESS);
            }
            catch
            {

            }
            return false;
        }


        /// <summary>
        /// One queued request. A null CritSection means fire-and-forget: the record leaves the wire
        /// as soon as it is sent and never gets a Result. Otherwise HandlePacket stores the reply
        /// datagram in Result and releases CritSection.
        /// </summary>
        public class SendQueueRecord
        {
            public ushort ReqId { get; set; }
            public object Request { get; set; }
            public Semaphore CritSection { get; set; }
            public byte[] Result { get; set; }
            /// <summary>
            /// Set on each send; the timer resends once 50 ms have passed since this time.
            /// </summary>
            public DateTime SendTime { get; set; }
        }

        /// <summary>
        /// Hands out ids from 1 to 0xfffe: after 0xfffe the increment gives 0xffff, which is reset
        /// to 1, so 0 and 0xffff are never used. The lock is reentrant, so callers already holding
        /// lock(this) can call this method.
        /// </summary>
        private ushort IncrementRequestId()
        {
            ushort reqId = 0;
            lock(this)
            {
                _requestId++;
                if(_requestId == 0xffff)
                {
                    _requestId = 1;
                }
                reqId = _requestId;
            }
            
            return reqId;
        }

        #region Queue Management
        /// <summary>
        /// Takes the request off the wire and returns its semaphore to the pool without releasing
        /// it; always returns true.
        /// </summary>
        private bool ConcludeRequest()
        {
            SendQueueRecord queueRecord = null;
            lock (this)
            {
                queueRecord = _currentRequest;
                if (null != _currentRequest)
                {
                    _currentRequest = null;
                }
            }
            if (null != queueRecord)
            {
                if(null != queueRecord.CritSection)
                {
                    ReturnCritSection(queueRecord.CritSection);
                    queueRecord.CritSection = null;
                }
            }
            return true;
        }

        /// <summary>
        /// When nothing is on the wire, moves the head of the queue onto the wire and sends it.
        /// Returns false if something is already on the wire; ResendRequest returns false when the
        /// queue was empty.
        /// </summary>
        private bool SendNextRequest()
        {
            lock (this)
            {
                if (_currentRequest == null)
                {
                    SendQueueRecord queueRecord = null;
                    _outboundRequests.TryDequeue(out queueRecord);

                    if (null != queueRecord)
                    {
                        _currentRequest = queueRecord;
                    }
                    return ResendRequest();
                }
            }
            return false;
        }

        /// <summary>
        /// Sends the request on the wire through the bound socket and stamps its SendTime;
        /// fire-and-forget requests are removed from the wire right after. Returns false when there
        /// is no socket, no request or a send error.
        /// </summary>
        private bool ResendRequest()
        {
            //  Begin an asynchronous receive operation
            if (null == GigEVision_ControlChannel_ReceiveSocket)
                return false;
            try
            {
                if (null != _currentRequest)
                {
                    var encodedRequest = GigEVision_Utils.RawSerialize(_currentRequest.Request);
                    GigEVision_ControlChannel_ReceiveSocket.SendTo(encodedRequest, 0, encodedRequest.Length, SocketFlags.None, _remoteEndPoint);
                    if (null != _currentRequest)
                    {
                        _currentRequest.SendTime = DateTime.Now;
                        // With no semaphore nobody is waiting, so the record is dropped and the
                        // next tick can send the next request.
                        if (null == _currentRequest.CritSection)
                        {
                            _currentRequest = null;
                        }
                    }
                    return true;
                }
            }
            catch
            {

            }
            return false;
        }

        /// <summary>
        /// Waited requests get a pooled semaphore; the record is returned so the caller can wait on
        /// it.
        /// </summary>
        private SendQueueRecord AddToSendQueue(ushort requestId, object cmd, bool waitForResult)
        {
            var queueRecord = new SendQueueRecord();
            queueRecord.ReqId = requestId;
            queueRecord.Request = cmd;
            if (waitForResult)
            {
                queueRecord.CritSection = GetCritSection();   
            }
            _outboundRequests.Enqueue(queueRecord);
            return queueRecord;
        }


        /// <summary>
        /// Reuses a pooled semaphore when one is available; otherwise creates one with count 0 and
        /// maximum 1.
        /// </summary>
        private Semaphore GetCritSection()
        {
            Semaphore m;

            lock (_mutexPool)
            {
                if (0 == _mutexPool.Count)
                {
                    m = new Semaphore(0, 1);

                }
                else if (!_mutexPool.TryDequeue(out m))
                {
                    m = new Semaphore(0, 1);
                }
            }

            return m;
        }

        /// <summary>
        /// Pools m unless more than 20 are already pooled; with 21 pooled, for example, m is
        /// disposed instead. Returns false for null, the case of fire-and-forget records.
        /// </summary>
        private bool ReturnCritSection(Semaphore m)
        {
            if (m != null)
            {
                if(_mutexPool.Count > _mutexPoolLimit)
                {
                    // too many mutexes, we have to bail.
                    m.Dispose();
                    m.Close();
                        
                }
                else
                {
                    lock (_mutexPool)
                    {
                        _mutexPool.Enqueue(m);
                    }
                }

                return true;
            }
            return false;
        }
        #endregion
    }
}
