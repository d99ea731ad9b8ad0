/*
 * Receives a camera's live image stream over UDP and turns it into bitmaps for subscribers.
 * StartListening subscribes this host with an HTTP PUT, binds port 64501 and then blocks the
 * calling thread until StopThread is called. While it waits, a self-rearming async receive
 * callback pushes raw datagrams into a concurrent queue, and the waiting thread drains that queue
 * through HandlePacket. HandlePacket rebuilds each frame in _frameBuffer from its start, sequence
 * and stop datagrams, keyed by frame number. It then decodes the frame as JPEG, run-length overlay
 * or plain bitmap and raises ImageReceived; on exit an OFF subscription is sent and the socket is
 * closed.
 */
using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Collections.Generic;
using System.Runtime.Serialization.Json;
using System.Drawing;
using System.Drawing.Imaging;
using Selmetra.Thermography.IRAccess.Utilities;
using System.Threading;
using System.Collections.Concurrent;
using System.Linq;


namespace Selmetra.Thermography.SmartView.GeminiPlugIn
{
    /// <summary>
    /// One instance serves one camera at a time, because the UDP client, the frame buffer and the
    /// stop flag are instance fields that StartListening sets up and tears down.
    /// </summary>
    public class LiveViewListener_UDP : ILiveViewListener
    {
        #region const variables

        //UDP Constants
        const string UDP_START_SEQUENCE = "FLUKEGEMINIFRAMESTART";
        const string UDP_STOP_SEQUENCE = "FLUKEGEMINIFRAMESTOP";
        const string UDP_SEQUENCE_INDEX_START = "SEQUENCESTART";
        const string UDP_SEQUENCE_INDEX_STOP = "SEQUENCESTOP";
        const string STARTSHA1 = "STARTSHA1";
        const string ENDSHA1 = "ENDSHA1";
        const string UDP_SEQUENCE_FRAME_NUMBER_START = "FRAMENUMBERSTART";
        const string UDP_SEQUENCE_FRAME_NUMBER_STOP = "FRAMENUMBERSTOP";
        const string UDP_FRAME_TYPE_START = "FRAMETYPESTART";
        const string UDP_FRAME_TYPE_STOP = "FRAMETYPESTOP";



        #endregion const variables

        #region members


        /// <summary>
        /// A width of -1 means the overlay resolution is not yet known; the first GuiOverlay frame
        /// probes 640x480 and then 320x240 and caches whichever decodes.
        /// </summary>
        int _guiOverlayBitmapWidth = -1;
        int _guiOverlayBitmapHeight = -1;
        /// <summary>
        /// Shared by the listening thread and the receive callback; the finally block in
        /// StartListening closes it and sets it to null, and the callback returns early when it
        /// sees null.
        /// </summary>
        private UdpClient _receivingUdpClient;

        private GeminiCamera _engine;


        #endregion members

        #region implts of interface
        /*--------------------- interface calls -------------------*/
        # region - attribute/s -

        #endregion - attribute/s -

        # region - local vars  -

        private volatile bool _stopThread;
        /// <summary>
        /// Hands datagrams from the receive callback thread to the thread running StartListening,
        /// so only that thread ever touches _frameBuffer and the overlay size fields.
        /// </summary>
        private ConcurrentQueue<byte[]> _incomingDatagramQueue = new ConcurrentQueue<byte[]>();
        /// <summary>
        /// Keyed by frame number; each Frame gathers its datagrams until the stop datagram arrives,
        /// and older frames of the same type are pruned after each completed frame.
        /// </summary>
        private Dictionary<int, Frame> _frameBuffer = new Dictionary<int, Frame>();

        bool _inRemoteMode = false;

        public string RemoteCamera_IPAddress { get; set; }
        public Socket RemoteCamera_Listening_Socket { get; set; }

        /// <summary>
        /// Only read by the StartListening loop: while true, a keep-alive is sent to the engine
        /// about every 6 seconds.
        /// </summary>
        public bool InRemoteMode
        {
            get { return _inRemoteMode; }
            set { _inRemoteMode = value; }
        }

        //statistic
        int _totalFrameCounter = 0;

        #endregion - local vars -

        /// <summary>
        /// Raised on the thread that runs StartListening, so handlers run there and delay the
        /// draining of the datagram queue while they work.
        /// </summary>
        public event ImageReceivedEventHandler ImageReceived;
        
        public LiveViewListener_UDP()
        { 
        }

        ~LiveViewListener_UDP()
        {
        }

        /// <summary>
        /// The flag is volatile so that the loop in StartListening, on another thread, sees the
        /// change; the loop exits within one pass (at most 51 datagrams plus a 5 ms sleep) and then
        /// sends the OFF subscription.
        /// </summary>
        public void StopThread()
        {
            _stopThread = true;
        }

        /// <summary>
        /// Blocks until StopThread is called; any exception raised by the setup, the HTTP requests
        /// or HandlePacket lands in the outer catch, is written to the console, and the finally
        /// block still closes the socket.
        /// </summary>
        public void StartListening(GeminiCamera engine)
        {
            _engine = engine;

            var driverStationAddress = _engine.IpAddress;

            var driverStationIpAddress = driverStationAddress;
            if (driverStationAddress.ToUpper().StartsWith("HTTP://"))
            {
                string[] addressParts = driverStationAddress.Split(':');
                if( addressParts.Length > 1 )
                {
                    driverStationIpAddress = addressParts[1].TrimStart('/');
                }
            }

            RemoteCamera_IPAddress = driverStationIpAddress;

            // The same port is bound locally and sent to the camera in the subscription, so the
            // camera sends its datagrams back to this port.
            var driverStationPort = 64501;

            var driverStationAddr = IPAddress.Parse(driverStationIpAddress);

            {
                IPAddress localAddressToConnectTo = null;
                IPHostEntry host = Dns.GetHostEntry(Dns.GetHostName());

                // Holds the camera's address octets; each local IPv4 address is compared to them
                // octet by octet as strings.
                string[] thisHostsAddressParts = driverStationIpAddress.Split('.');

                List<IPAddress> listOfMatches = new List<IPAddress>();

                foreach (IPAddress item in host.AddressList)
                {
                    if (AddressFamily.InterNetwork == item.AddressFamily)
                    {
                        string[] destinationIPParts = item.ToString().Split('.');
                        bool didNotFindMatch = true;

                        int i = 0;
                        for (; i < destinationIPParts.Length; ++i)
                        {
                            if (destinationIPParts[i].CompareTo(thisHostsAddressParts[i]) != 0)
                            {
                                didNotFindMatch = false;
                                break;
                            }
                        }
                        if (!didNotFindMatch)
                        {
                            if (destinationIPParts.Length - 1 == i)
                            {
                                localAddressToConnectTo = item;
                                break;
                            }
                        }
                    }
                }

                if (localAddressToConnectTo == null)
                {
                    // no local address on the same subnet - use the one the system routes to the camera through
                    try
                    {
                        // Connecting a UDP socket sends nothing but makes the OS choose a route,
                        // so LocalEndPoint gives the local address it would use to reach the
                        // camera; on any failure the address stays null.
                        using (var probe = new Socket(AddressFamily.InterNetwork, SocketType.Dgram, ProtocolType.Udp))
                        {
                            probe.Connect(driverStationAddr, driverStationPort);
                            localAddressToConnectTo = ((IPEndPoint)probe.LocalEndPoint).Address;
                        }
                    }
                    catch (Exception)
                    {
                    }
                }

                listOfMatches.Add(localAddressToConnectTo);

                // Binds on all local interfaces at the fixed port, so another process already
                // bound to 64501 makes this throw before any subscription is sent.
                _receivingUdpClient = new UdpClient(driverStationPort);

                _receivingUdpClient.Client.ReceiveTimeout = 5000;

                try
                {
                    // Asks the camera to start sending datagrams to the chosen local address and
                    // port.
                    var enableLiveViewSubscription = new JsonLiveViewSubscription("ON",
                                                                               localAddressToConnectTo.ToString(),
                                                                               driverStationPort.ToString(),
                                                                               "0");

                    var liveViewSubscriptionRequest = (HttpWebRequest)WebRequest.Create("http://" + driverStationAddr + "/camera/udp_broadcast");
                    liveViewSubscriptionRequest.ProtocolVersion = HttpVersion.Version10;
                    liveViewSubscriptionRequest.Method = "PUT";
                    // The response text is discarded; an HTTP error response throws from
                    // GetResponse, which skips the receive loop entirely and goes straight to the
                    // catch and finally.
                    SendHttpRequestWithJsonAndReceiveStringResponse(liveViewSubscriptionRequest, enableLiveViewSubscription);

                    try
                    {
                        // Starts the receive chain; each callback call re-arms the next receive,
                        // so this single call keeps receiving until the client is closed.
                        _receivingUdpClient.BeginReceive(new AsyncCallback(udp_AsyncCallback), this);
                    }
                    catch (Exception)
                    {
                    }

                    DateTime lastTimeFortestingGCLIsAlive = DateTime.Now;

                    // wait here until we are told to quit
                    while (!_stopThread)
                    {
                        // first - do the image processing
                        int iParsed = 0;
                        // Only this thread dequeues, so TryDequeue succeeds whenever Count was
                        // above zero.
                        while (_incomingDatagramQueue.Count > 0)
                        {
                            byte[] datagram = null;
                            _incomingDatagramQueue.TryDequeue(out datagram);
                            HandlePacket(datagram);

                            // The counter is incremented before the check, so a pass handles at
                            // most 51 datagrams before sleeping.
                            if (++iParsed > 50)
                            {
                                // occasionally break out - giving the rest of the program some time to run
                                break;
                            }
                        }

                        // then - let's give ourselves some time to do other things..  and other threads some processing time too..
                        Thread.Sleep(5);


                        // Keep-alives go out only in remote mode, at most once per 6 seconds of
                        // loop time.
                        if (InRemoteMode)
                        {
                            var timespan = DateTime.Now - lastTimeFortestingGCLIsAlive;
                            if (timespan.TotalMilliseconds > 6000)
                            {
                                _engine.SendKeepAlive();

                                lastTimeFortestingGCLIsAlive = DateTime.Now;
                            }
                        }
                        else
                        {
                            // Resetting the timestamp outside remote mode means that after
                            // switching into it, the first keep-alive waits a full 6 seconds.
                            lastTimeFortestingGCLIsAlive = DateTime.Now;
                        }
                    }

                    // Runs only when the loop ends normally; if an exception left the loop, no OFF
                    // request is sent.
                    var disableLiveViewSubscription = new JsonLiveViewSubscription("OFF",
                                                                           localAddressToConnectTo.ToString(),
                                                                           driverStationPort.ToString(),
                                                                           "0");


                    var disableLiveViewSubscriptionRequest = (HttpWebRequest)WebRequest.Create("http://" + driverStationAddr.ToString() + "/camera/udp_broadcast");
                    disableLiveViewSubscriptionRequest.ProtocolVersion = HttpVersion.Version10;
                    disableLiveViewSubscriptionRequest.Method = "PUT";
                    SendHttpRequestWithJsonAndReceiveStringResponse(disableLiveViewSubscriptionRequest, disableLiveViewSubscription);
                }
                catch (Exception excep)
                {
                    Console.WriteLine(excep.ToString());
                }
                finally
                {
                    // Closing here completes any pending BeginReceive, whose callback then hits an
                    // exception in EndReceive and queues nothing.
                    if (_receivingUdpClient != null)
                    {
                        _receivingUdpClient.Close();
                        _receivingUdpClient = null;
                    }
                }
            }
        }


        /// <summary>
        /// Runs on a thread pool thread; it does no parsing itself, it only collects the datagram,
        /// restarts the receive and queues the bytes.
        /// </summary>
        public void udp_AsyncCallback(IAsyncResult ar)
        {

            LiveViewListener_UDP parent = (LiveViewListener_UDP)ar.AsyncState;
            // The client is read from the state object each time, so once StartListening has set
            // it to null, the chain stops at the next callback.
            UdpClient socketReceiver = parent._receivingUdpClient;

            if (socketReceiver == null)
            {
                return;
            }

            IPEndPoint remote = null;
            byte[] packet = null;

            try
            {
                // A closed or failed socket throws here, which leaves packet null so nothing is
                // queued.
                packet = socketReceiver.EndReceive(ar, ref remote);
            }
            catch
            {

            }

            // The next receive is posted before the current datagram is queued, which keeps the
            // gap with no pending receive as short as possible.
            try
            {
                // start receiving again
                socketReceiver.BeginReceive(new AsyncCallback(udp_AsyncCallback), parent);
            }
            catch
            {

            }


            // Empty or failed reads are dropped, so the queue only ever holds non-empty arrays.
            if (packet != null && packet.Length > 0)
            {
                // queue it up for another thread to handle.. just so we can reliable trigger off these
                _incomingDatagramQueue.Enqueue(packet);
            }
        }




        /// <summary>
        /// Finds the first position where searchdata occurs in databuffer by comparing each byte
        /// with each char; returns -1 if none, and 0 for an empty search array when the buffer is
        /// not empty.
        /// </summary>
        private int IndexOf(byte[] databuffer, char[] searchdata)
        {
            int retVal = -1;
            int originalIndex = 0;
            var databufferLength = databuffer.Length;
            var searchdataLength = searchdata.Length;
            int searchArrayIndex = 0;


            // After the inner match loop has advanced i, the increment resets it to originalIndex
            // + 1, so every start position is tried; for buffer "xxABC" and "ABC" the result is 2.
            for (int i = 0; i < databufferLength; i = originalIndex, ++i)
            {
                originalIndex = i;

                while (i < databufferLength && searchArrayIndex < searchdataLength && databuffer[i] == searchdata[searchArrayIndex])
                {
                    ++i;
                    ++searchArrayIndex;
                }

                if (searchArrayIndex == searchdataLength)
                {
                    retVal = originalIndex;
                    break;
                }

                searchArrayIndex = 0;
            }

            return retVal;
        }


        /// <summary>
        /// Classifies a datagram by the first marker test that passes, in the order start, stop,
        /// then sequence; datagrams that match none, or whose markers fail to parse, are dropped.
        /// </summary>
        private void HandlePacket(byte[] datagram)
        {
            string frameHeader = string.Empty;

            // Each byte becomes one char, so indexes in frameHeader equal byte offsets in the
            // datagram, which the sequence branch relies on when it cuts the payload out of the
            // raw bytes.
            var sb = new StringBuilder(datagram.Length);
            foreach (var b in datagram)
            {
                var c = (char)b;
                sb.Append(c);
            }
            frameHeader = sb.ToString();

            if (frameHeader.Contains(UDP_START_SEQUENCE))
            {
                // first packet of the frame - establish the list of sequence packets we will wait to receive

                // next - make sure we have the necesary data
                // extract we frame number that we use for a key..
                int kiCurrentFrameCount;
                if (!TryReadIntBetween(frameHeader, UDP_SEQUENCE_FRAME_NUMBER_START, UDP_SEQUENCE_FRAME_NUMBER_STOP, out kiCurrentFrameCount))
                {
                    return;
                }

                // this is the first part.. so let's get the SHA
                Frame newFrame = new Frame();
                newFrame.FrameNumber = kiCurrentFrameCount;
                newFrame.FrameIsCompleteAndValid = false;
                // The start datagram itself is kept at key 0 of the rebuild buffer, before any
                // parsing that might still reject the frame.
                newFrame.ReconstructFrameBuffer[0] = datagram;

                // The expected count is the text from just after the first '#' to one character
                // before STARTSHA1; with '#' at 40 and STARTSHA1 at 44, start is 41, end is 43 and
                // Substring(41, 2) is parsed.
                int indexStartExpFrameCount = frameHeader.IndexOf("#") + 1;
                int indexOfStartSha1 = frameHeader.IndexOf(STARTSHA1);
                int indexEndExpFrameCount = indexOfStartSha1 - 1;

                if ((0 == indexStartExpFrameCount) || (-1 == indexOfStartSha1) || (indexEndExpFrameCount < indexStartExpFrameCount))
                {
                    return;
                }

                int expFrameCount;
                if (!int.TryParse(frameHeader.Substring(indexStartExpFrameCount, indexEndExpFrameCount - indexStartExpFrameCount), out expFrameCount))
                {
                    return;
                }
                newFrame.ExpectedFrameCount = expFrameCount;

                int UDPframeType;
                if (!TryReadIntBetween(frameHeader, UDP_FRAME_TYPE_START, UDP_FRAME_TYPE_STOP, out UDPframeType))
                {
                    return;
                }
                newFrame.FrameType = UDPframeType;


                int indexOfSpan2Sha1 = indexOfStartSha1 + STARTSHA1.Length;

                // Exactly 32 characters right after STARTSHA1 are taken as the checksum text; a
                // datagram that is too short to hold them is dropped.
                if (indexOfSpan2Sha1 + 32 > frameHeader.Length)
                {
                    return;
                }

                string sha1 = frameHeader.Substring(indexOfSpan2Sha1, 32);
                newFrame.ReceivedSha1 = sha1;

                // The frame is stored only after every field has parsed, and a repeated frame
                // number replaces the earlier entry along with its collected datagrams.
                _frameBuffer[kiCurrentFrameCount] = newFrame;
            }
            else if (frameHeader.Contains(UDP_STOP_SEQUENCE))
            {
                // Stop datagrams for a frame number whose start datagram was never stored are
                // ignored.
                int kiCurrentFrameCount;
                if (!TryReadIntBetween(frameHeader, UDP_SEQUENCE_FRAME_NUMBER_START, UDP_SEQUENCE_FRAME_NUMBER_STOP, out kiCurrentFrameCount))
                {
                    return;
                }

                Frame frameToRebuild = null;
                _frameBuffer.TryGetValue(kiCurrentFrameCount, out frameToRebuild);

				if (frameToRebuild != null)
				{
					// The stop datagram goes at a key one greater than the rebuild buffer's
					// current Count; with keys 0 to 3 present, Count is 4 and it is stored under
					// 5.
					frameToRebuild.ReconstructFrameBuffer[frameToRebuild.ReconstructFrameBuffer.Count + 1] = datagram;

					// A null result means the frame failed its check; the method returns and the
					// frame stays in _frameBuffer until a later completed frame of the same type
					// prunes it.
					byte[] imgBytes = frameToRebuild.checkDataIntegrityAndSaveFrame(kiCurrentFrameCount);
					if (imgBytes == null)
					{
						// drop this frame!
						return;
					}

					_totalFrameCounter++;
					// Set only when a JPEG or overlay image was actually handed to a subscriber,
					// and it decides below whether the current frame is pruned too.
					bool GotRGBFrame = false;

					switch (frameToRebuild.FrameType)
					{
						case (int)UDPFRAMETYPE.JpegFrame:
							try
							{
								DateTime dts = DateTime.Now;
								// Any decode failure is swallowed, so a bad JPEG only skips this
								// frame.
								Bitmap image = (Bitmap)System.Drawing.Image.FromStream(new MemoryStream(imgBytes));
								TimeSpan tsdiff = DateTime.Now - dts;

                                if (ImageReceived != null)
								{
                                    // notify any subscribers of a new image - 2022-05-08
									ImageReceived(this, frameToRebuild.FrameNumber, frameToRebuild.FrameType, image);
									// With no subscribers attached this stays false, so the
									// current frame remains buffered.
									GotRGBFrame = true;
								}
							}
							catch
							{
							}

							break;
						case (int)UDPFRAMETYPE.GuiOverlay:

							Bitmap guiOverlayImage = null;
							try
							{
								// The first overlay probes 640x480 and then 320x240;
								// DecodeRLLBitmap throws unless the data fills the bitmap exactly,
								// so the size that decodes without error is cached for later
								// frames.
								if (-1 == _guiOverlayBitmapWidth)
								{
									// let's determine the resoltion
									try
									{
										_guiOverlayBitmapWidth = 640;
										_guiOverlayBitmapHeight = 480;

                                        guiOverlayImage = DecodeRLLBitmap(imgBytes, _guiOverlayBitmapWidth, _guiOverlayBitmapHeight);
									}
									catch
									{
										_guiOverlayBitmapWidth = 320;
										_guiOverlayBitmapHeight = 240;
										try
										{
                                            guiOverlayImage = DecodeRLLBitmap(imgBytes, _guiOverlayBitmapWidth, _guiOverlayBitmapHeight);
										}
										catch
										{
											_guiOverlayBitmapWidth = -1;
											_guiOverlayBitmapHeight = -1;
											guiOverlayImage = null;
										}
									}
								}


								// If both probes failed, the size fields are back to -1 and this
								// call throws from creating a -1 by -1 Bitmap, which routes the
								// bytes to the encoded image fallback below.
								if (null == guiOverlayImage)
								{
                                    guiOverlayImage = DecodeRLLBitmap(imgBytes, _guiOverlayBitmapWidth, _guiOverlayBitmapHeight);
								}
							}
							catch
							{
								// maybe caller passed us an Image instead...??  try this case ( for backwards compatibility!
								try
								{
									// Reached whenever run-length decoding throws, including for
									// later frames once a size is cached.
									guiOverlayImage = (Bitmap)System.Drawing.Image.FromStream(new MemoryStream(imgBytes));
								}
								catch
								{
								}
							}

							if (null != guiOverlayImage && ImageReceived != null)
							{
                                // notify any subscribers of a new image - 2022-05-08
                                ImageReceived(this, frameToRebuild.FrameNumber, frameToRebuild.FrameType, guiOverlayImage);
								GotRGBFrame = true;
							}
							break;
						case (int)UDPFRAMETYPE.RGBUncompressedFrame:

							// 3 - raw RGB
							try
							{
								// Decoded the same way as the JPEG case through Image.FromStream,
								// but this case never sets GotRGBFrame, so the current frame is
								// kept by the pruning below.
								Bitmap bmb = (Bitmap)System.Drawing.Image.FromStream(new MemoryStream(imgBytes));

                                ImageReceived?.Invoke(this, frameToRebuild.FrameNumber, frameToRebuild.FrameType, bmb);

							}
							catch
							{
							}

							break;
					}

					// let it know we have consumed all available images up to this point..
                    var decoffset = GotRGBFrame ? 0 : 1;
					// Keys are copied before the loop so entries can be removed while it runs; for
					// frame 10 it removes same-type frames up to 10 if an image was delivered, or
					// up to 9 if not, and frames of other types are left alone.
					foreach (var currentKey in _frameBuffer.Keys.OrderBy(k => k).ToArray())
					{
						if (frameToRebuild.FrameType == _frameBuffer[currentKey].FrameType)
						{
							if (currentKey <= (kiCurrentFrameCount - decoffset))
							{
								_frameBuffer.Remove(currentKey);
							}
						}
					}
				}
            }
            else if (frameHeader.Contains(UDP_SEQUENCE_INDEX_START))
            {
                // wrap this step in some data sanity checks
                int kiCurrentFrameCount;
                // Sequence datagrams carry the frame number and their own position, so they can
                // arrive in any order after the start datagram.
                if (!TryReadIntBetween(frameHeader, UDP_SEQUENCE_FRAME_NUMBER_START, UDP_SEQUENCE_FRAME_NUMBER_STOP, out kiCurrentFrameCount))
                {
                    // still something wrong - get outta here!!
                    return;
                }

                int kiSequenceIndex;
                if (!TryReadIntBetween(frameHeader, UDP_SEQUENCE_INDEX_START, UDP_SEQUENCE_INDEX_STOP, out kiSequenceIndex))
                {
                    return;
                }

                // derive the start of the ACTUAL frame data
                int UDPHeaderPayloadstart = frameHeader.IndexOf(UDP_SEQUENCE_FRAME_NUMBER_STOP) + UDP_SEQUENCE_FRAME_NUMBER_STOP.Length;
                // The payload starts right after the first FRAMENUMBERSTOP marker; as frameHeader
                // has one char per byte, that index is also the byte offset in the datagram.
                byte[] imgBytes = new byte[datagram.Length - UDPHeaderPayloadstart];
                Array.Copy(datagram, UDPHeaderPayloadstart, imgBytes, 0, imgBytes.Length);

                Frame frameToRebuild = null;
                _frameBuffer.TryGetValue(kiCurrentFrameCount, out frameToRebuild);
                if (frameToRebuild != null)
                {
                    // A repeated sequence index overwrites the earlier payload, and payloads for
                    // frames that have no stored start datagram are discarded.
                    frameToRebuild.ReconstructFrameBuffer[kiSequenceIndex] = imgBytes;
                }
            }
        }


        /// <summary>
        /// Parses the integer between the first occurrences of two markers; for
        /// "FRAMENUMBERSTART42FRAMENUMBERSTOP" start becomes 0 + 16 = 16, stop is 18, and "42" is
        /// parsed.
        /// </summary>
        private static bool TryReadIntBetween(string text, string startMarker, string stopMarker, out int value)
        {
            value = 0;
            int start = text.IndexOf(startMarker);
            int stop = text.IndexOf(stopMarker);
            if ((-1 == start) || (-1 == stop))
            {
                return false;
            }
            start += startMarker.Length;
            if (stop < start)
            {
                return false;
            }
            // Fails if either marker is missing, if the stop marker comes before the end of the
            // start marker, or if the text between them is not an int.
            return int.TryParse(text.Substring(start, stop - start), out value);
        }


        /// <summary>
        /// Decodes records of a skipped 4-byte value, a 4-byte colour and a 1-byte run length into
        /// a width by height image, and throws unless the records fill the image and use up all the
        /// bytes; the overlay size probing depends on that throw.
        /// </summary>
        private unsafe Bitmap DecodeRLLBitmap(byte[] bodyContent, int width, int height)
        {
            var DecodingFails = false;

            Bitmap newImage = null;

            EndianBinaryReader reader = new EndianBinaryReader(new MemoryStream(bodyContent));

            var CountTo = 0;

            var currX = 0;

            newImage = new Bitmap(width, height, PixelFormat.Format32bppArgb);
            BitmapData newImageBits = null;

            try
            {
                var isBreakOutOfDecodeLoop = false;

                // let's setup the bitmap data that will represent the RLL'd bitmap..
                newImageBits = newImage.LockBits(new Rectangle(0, 0, width, height), ImageLockMode.ReadWrite, newImage.PixelFormat);
                // For 32 bits per pixel each row is exactly width * 4 bytes with no padding, so
                // one pointer can step across row ends straight into the next row.
                int* ptrImageArray = (int*)newImageBits.Scan0;

                while (!isBreakOutOfDecodeLoop)
                {
                    reader.ReadUInt32();
                    uint bok = reader.ReadUInt32();
                    byte runLength = reader.ReadByte();

                    int red, blue, green;
                    red = (int)(bok >> 24) & 0xFF;
                    blue = (int)(bok >> 16) & 0xFF;
                    green = (int)(bok >> 8) & 0xFF;

                    // The colour bytes go in reversed order: bok 0x11223344 gives alpha 0x44, red
                    // 0x33, green 0x22 and blue 0x11, that is ARGB 0x44332211.
                    Color col = Color.FromArgb(((int)bok & 0xFF), green, blue, red);
                    var argb = col.ToArgb();

                    // Each run is written pixel by pixel with wrap to the next row; once the last
                    // row is full, any remaining run length is dropped.
                    while ((runLength > 0) && (CountTo < height))
                    {
                        while ((runLength > 0) && (currX < width))
                        {
                            *ptrImageArray = argb;

                            ++ptrImageArray;
                            --runLength;

                            if (++currX >= width)
                            {
                                // 2012-02-21
                                // moving from the end width-1 to the START of the new row - (CurrY + 1), 0, width - 1
                                CountTo++;
                                currX = 0;
                            }
                        }
                    }


                    // Decoding ends when all rows are full, or one pixel earlier on the last row;
                    // for 640x480 that is after 307200 or 307199 pixels.
                    if (CountTo >= height)
                    {
                        isBreakOutOfDecodeLoop = true;
                    }
                    else if (CountTo >= (height - 1))
                    {
                        if (currX >= (width - 1))
                        {
                            isBreakOutOfDecodeLoop = true;
                        }
                    }
                }
            }
            catch (Exception excep)
            {
                // Running out of data marks the decode as failed; other exceptions are swallowed
                // here, and only the leftover-bytes check below can still reject the result.
                if (excep.Message.Contains("Unable to read beyond the end of the stream."))
                {
                    DecodingFails = true;
                }
            }
            finally
            {
                if (null != newImageBits)
                {
                    newImage.UnlockBits(newImageBits);
                }
            }

            // Too large a size runs out of data and too small a size leaves unread bytes, so both
            // cases throw and only the matching size returns a bitmap.
            if (DecodingFails || (reader.BaseStream.Position < bodyContent.Length))
            {
                throw new Exception("didn't use all the data");
            }

            return newImage;
        }


        /// <summary>
        /// Serializes the body to JSON in memory first so that ContentLength can be set before the
        /// request stream is written.
        /// </summary>
        private JsonResponse SendHttpRequestWithJsonAndReceiveJsonResponse(HttpWebRequest req, object body)
        {
            req.ContentType = "application/json";
            MemoryStream buffer = new MemoryStream();
            new DataContractJsonSerializer(body.GetType()).WriteObject(buffer, body);
            req.ContentLength = buffer.Length;
            var requestStream = req.GetRequestStream();
            requestStream.Write(buffer.ToArray(), 0, (int)buffer.Length);
            return SendHttpRequestAndReceiveJsonResponse(req);
        }

        /// <summary>
        /// Any failure, including an HTTP error or bad JSON, makes this return null instead of
        /// throwing.
        /// </summary>
        private JsonResponse SendHttpRequestAndReceiveJsonResponse(HttpWebRequest req)
        {
            req.Accept = "application/json";
            try
            {
                using (WebResponse response = req.GetResponse())
                {
                    if (response == null)
                    {
                        throw new ArgumentNullException("The response to the HttpWebRequest was NULL");
                    }
                    else
                    {
                        using (StreamReader sr = new StreamReader(response.GetResponseStream()))
                        {
                            string responseContent = sr.ReadToEnd().Trim();
                            MemoryStream bodyJsonStream = new MemoryStream(Encoding.UTF8.GetBytes(responseContent));
                            DataContractJsonSerializer dcjs = new DataContractJsonSerializer(typeof(JsonResponse));
                            response.Close();
                            sr.Close();
                            // The text was copied into its own memory stream, so closing the
                            // response and reader first does not affect the deserialization.
                            return (JsonResponse)dcjs.ReadObject(bodyJsonStream);
                        }
                    }
                }
            }
            catch
            {
            }
            return null;
        }

        /// <summary>
        /// Used for both subscription requests; unlike the JSON variant, errors from the request
        /// propagate to the caller.
        /// </summary>
        private string SendHttpRequestWithJsonAndReceiveStringResponse(HttpWebRequest req, object body)
        {
            req.ContentType = "application/json";
            MemoryStream buffer = new MemoryStream();
            new DataContractJsonSerializer(body.GetType()).WriteObject(buffer, body);
            req.ContentLength = buffer.Length;
            var requestStream = req.GetRequestStream();
            requestStream.Write(buffer.ToArray(), 0, (int)buffer.Length);
            return SendHttpRequestAndReceiveTextResponse(req);
        }

        /// <summary>
        /// Returns the trimmed response body; exceptions from GetResponse, such as HTTP error
        /// statuses, are not caught here.
        /// </summary>
        private string SendHttpRequestAndReceiveTextResponse(HttpWebRequest req)
        {
            req.Accept = "application/json";

            WebResponse response = req.GetResponse();

            if (response == null)
            {
                throw new ArgumentNullException("The response to the HttpWebRequest was NULL");
            }
            else
            {
                string retstr = new StreamReader(response.GetResponseStream()).ReadToEnd().Trim();
                response.Close();
                return retstr;
            }
        }

        public void sendSSDPSearchRequest()
        {
        }
    }
}
#endregion implts of interface
