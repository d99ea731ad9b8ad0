/*
 * Polls a Gemini camera for live images on the caller's thread and raises ImageReceived with each
 * blended image and GUI overlay. StartListening resolves the camera address and picks a local IPv4
 * adapter on the same subnet. It then loops every 100 ms, calling UpdateImage until StopThread
 * sets the volatile stop flag. Keypressed asks for an immediate overlay refresh on the next pass.
 * The file also declares the data-contract types for a JSON camera reply and a live-view
 * subscription request.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using System.Windows.Forms;
using System.Runtime.Serialization;

namespace Selmetra.Thermography.SmartView.GeminiPlugIn
{
    public class LiveViewListener_HTTP : ILiveViewListener
    {
        public string RemoteCamera_IPAddress { get; set; }
        public Socket RemoteCamera_Listening_Socket { get; set; }
        private IPEndPoint _localEP;
        private UdpClient _receivingUdpClient;

        private GeminiCamera _engine;

        private bool _keypressed;
        /// <summary>
        /// Volatile so the polling loop, running on another thread, sees a StopThread call without
        /// caching the flag.
        /// </summary>
        private volatile bool _stopThread;

        private bool _inRemoteMode;

        public GeminiCamera Engine
        {
            get { return _engine; }
            set { _engine = value; }
        }

        public bool InRemoteMode
        {
            get { return _inRemoteMode; }
            set { _inRemoteMode = value; }
        }

        public event ImageReceivedEventHandler ImageReceived;

        public LiveViewListener_HTTP()
        {
        }
        
        ~LiveViewListener_HTTP()
        {
        }

        int frameCounter = 0;
        /// <summary>
        /// With a value of 2, an overlay follows every second blended image. When frameCounter goes
        /// from 0 to 1 no overlay is sent; when it goes from 1 to 2 the overlay is sent with
        /// counter 2.
        /// </summary>
        int frameCounterOverlayModValue = 2;	// we will send the overlay every other frame
        public void Keypressed()
        {
            _keypressed = true;
        }

        public void StopThread()
        {
            _stopThread = true;
        }

        /// <summary>
        /// Blocks the calling thread until StopThread is called. Any exception that escapes the
        /// loop is written to the console and ends it.
        /// </summary>
        public void StartListening(GeminiCamera engine)
        {
            _engine = engine;

            // let's find a network adapter IP address that is on the same subnet as the camera
            string path = _engine.IpAddress;
            string IP = path;
            if (path.ToUpper().StartsWith("HTTP://"))
            {
                string[] paths = path.Split(':');
                if (paths.Length > 1)
                {
                    IP = paths[1].TrimStart('/');
                }
            }
            
            RemoteCamera_IPAddress = IP;
            // IPAddress.Parse throws if what remains is not an IP address, which happens before
            // the polling loop starts.
            IPAddress remoteCameraIP = IPAddress.Parse(IP);

            IPHostEntry host = Dns.GetHostEntry(Dns.GetHostName());
            string[] octets = IP.Split('.');
            List<IPAddress> possibleCameraIPs = new List<IPAddress>();
            IPAddress desiredNetworkAdapter = null;
            foreach (IPAddress possibleAddress in host.AddressList)
            {
                if (AddressFamily.InterNetwork == possibleAddress.AddressFamily)
                {
                    string[] localOctets = possibleAddress.ToString().Split(new char[] { '.' });
                    bool m = true;
                    int x = 0;
                    for (x = 0; x < localOctets.Length; x++)
                    {
                        if (localOctets[x].CompareTo(octets[x]) != 0)
                        {
                            m = false;
                            break;
                        }
                    }
                    if (!m && (localOctets.Length - 1 == x))
                    {
                        desiredNetworkAdapter = possibleAddress;
                        break;
                    }
                }
            }
            possibleCameraIPs.Add(desiredNetworkAdapter);

            try
            {
                while (!_stopThread)
                {
                    // The flag is read and cleared before fetching, so a key pressed during
                    // UpdateImage is kept for the next pass.
                    bool userImmediateRefresh = _keypressed;
                    _keypressed = false;
                    UpdateImage(userImmediateRefresh);
                    Thread.Sleep(100);
                }
            }
            catch (System.Exception e)
            {
                
                System.Console.WriteLine(e.ToString());
            }
        }

        /// <summary>
        /// Performs one polling step with the same keypress handling as a pass of the loop in
        /// StartListening.
        /// </summary>
        private void TimerTick(object sender, EventArgs e)
        {
            bool userImmediateRefresh = _keypressed;
            _keypressed = false;
            UpdateImage(userImmediateRefresh);
        }

	    /// <summary>
	    /// Raises at most two images per call, both tagged with the current frameCounter: argument
	    /// 0 marks the blended streaming image and 1 marks the GUI overlay. An immediate refresh
	    /// skips the streaming image and fetches only the overlay.
	    /// </summary>
	    private void UpdateImage(bool immediateGUIRefresh)
	    {
            if (_stopThread) return;

            // used the receive the images from the wifi image stream.

	        Bitmap dataStream = null;
            bool disconnect = false;

            try
            { 
                if (this.Engine != null)
                {
                    // In the connected state no image is fetched, and the camera is switched to
                    // local communication mode below.
                    if (this.Engine.EngineState == GeminiCamera.CameraEngineState.connected)
                    {
                        disconnect = true;
                    }
                    else
                    {
                        // Skip GUI image request, grab only every other time
                        if (!immediateGUIRefresh)
                        {
                            dataStream = Engine.GetGUIStreamingImage(GeminiCamera.CameraStreamingDataType.blended);
                            // The stop flag is checked after each camera request, so no image is
                            // raised once StopThread has been called.
                            if (_stopThread) return;

                            if (ImageReceived != null)
                            {
                                ImageReceived(this, frameCounter, 0, dataStream);
                            }

                            frameCounter++;
                        }
                        // This is really only necessary when we switch modes.. or change overlay modes.
                        if (immediateGUIRefresh || frameCounter % frameCounterOverlayModValue == 0)
                        {
                            dataStream = Engine.GetGUIOverlay(GeminiCamera.GUIOverlayType.all);

                            if (_stopThread) return;

                            if (ImageReceived != null)
                            {
                                ImageReceived(this, frameCounter, 1, dataStream);
                            }
                        }
                    }
                }
                
            }
            catch (Exception)
            {
                // Any failed request also switches the camera to local mode, and an error from
                // that switch is ignored.
                disconnect = true;
            }
            finally
            {
            }
            if(disconnect)
            {
                try
                {                    
                    Engine.CameraMode = GeminiCamera.CameraCommunicationMode.local;
                }
                catch (Exception e)
                {
            
                }
            }
	    }
    }

    /// <summary>
    /// JSON shape of a camera reply. The DataMember field names become the keys returnString and
    /// salt, and the data-contract serializer includes these non-public members.
    /// </summary>
    [DataContract]
    internal class JsonResponse
    {
        [DataMember]
        internal string returnString;

        [DataMember]
        internal string salt;

        public JsonResponse()
        {
            returnString = null;
            salt = null;
        }
    }

    /// <summary>
    /// Live-view subscription request serialized with the keys udp, ip, port and type. Every value
    /// is a string, including the port.
    /// </summary>
    [DataContract]
    public sealed class JsonLiveViewSubscription
    {
        [DataMember]
        internal string udp { get; set; }

        [DataMember]
        internal string ip { get; set; }

        [DataMember]
        internal string port { get; set; }
        
        [DataMember]
        internal string type { get; set; }
        
        public JsonLiveViewSubscription()
        {  
        }

        internal JsonLiveViewSubscription(string udpState, string receiverIP, string receiverPort, string subscriptionType)
        {
            udp = udpState;
            ip = receiverIP;
            port = receiverPort;
            type = subscriptionType;
        }
    }

}
