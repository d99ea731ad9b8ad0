/*
 * Drives an infrared camera through the native PhantomWrapper calls. Open connects to a device
 * location, reads the image size from one grabbed frame and loads the calibration ranges.
 * StartStreaming then runs a background loop that raises events for IR, visible and blended RGB
 * frames until StopStreaming or Close sets the shared stop flag. Settings such as emissivity,
 * background temperature, transmission, blending level, calibration range and rangefinder distance
 * are text commands ("?name" to read, ":name value" to write); the second space-separated token of
 * the reply is parsed with en-US formatting. Nearly every call goes through
 * CurrentConnectedDevice.CameraHandle, so Open must succeed first, and many interface members
 * return fixed defaults.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.Globalization;
using System.Threading;
using Selmetra.Thermography.IRAccess.OAImageImplementation;
using Selmetra.Thermography.IRAccess.Phantom;
using Selmetra.Thermography.IRAccess.Utilities;

namespace Selmetra.Thermography.IRAccess.Streaming
{
    /// <summary>
    /// One object serves all six interfaces; EBT, ImageRendering and RemoteControlInterface each
    /// return this same instance under a different interface type.
    /// </summary>
    public class PhantomCamera_impl : PhantomCamera_Interface, Camera_Interface, IDisposable, EmissivityBGTempTransmission, IRImageRenderingInfo, Camera_RemoteControl_Interface
    {
        /// <summary>
        /// Among the members shown, only the CurrentRangeInfo setter reads this value.
        /// </summary>
        private EngineState _engineState;

        private string _ipAddress = string.Empty;

        private GEVCamera _gevCamera;

        private StreamMode _currentStreamMode = StreamMode.IrOnly;

        private CameraInfo _camInfo;

        private uint _cameraNumber = uint.MaxValue;

        /// <summary>
        /// Stays at -1 by -1 until LoadCameraCharacteristics runs. RangeInfo passes it to
        /// Phantom_CalibrationRangeInfo.Load when it parses the calibration list.
        /// </summary>
        private Size _cameraNativeResolution = new Size(-1, -1);

        /// <summary>
        /// Raw reply to "?calibs". RangeInfo parses it lazily the first time it is read while
        /// non-empty.
        /// </summary>
        private string _rangeInfoString = string.Empty;

        /// <summary>
        /// Filled once by the RangeInfo getter, which is the only place that assigns it.
        /// </summary>
        private List<Phantom_CalibrationRangeInfo_Interface> _rangeInfo;

        /// <summary>
        /// Cached reply to "?calib" or ":calib". Once it is non-empty, the CurrentRangeInfo getter
        /// parses it instead of asking the camera again.
        /// </summary>
        private string _currentRangeInfoString = string.Empty;

        /// <summary>
        /// Set by Keypressed and read and cleared by TimerTick.
        /// </summary>
        private bool _keypressed = false;
        /// <summary>
        /// Volatile, so the listener thread sees a write made by StopThread on another thread on
        /// its next loop check.
        /// </summary>
        private volatile bool _stopThread = false;
        private volatile bool _imageCaptureLoopHasStopped = false;
        private Thread _listenerThread;
        private int frameCounter = 0;
        private int frameCounterOverlayModValue = 2;

        public String RemoteCamera_CameraNumber {get;set;}

        public event ImageReceivedEventHandler ImageReceived;

        public event IRFrameReceivedEventHandler IRImageReceived;

        public event VisibleFrameReceivedEventHandler VisibleImageReceived;

        public event UnexpectedDisconnectEventHandler UnexpectedDisconnect;

        /// <summary>
        /// Commands and replies use '.' as the decimal separator. Parsing and formatting with en-US
        /// keeps 0.95 as "0.95" on systems whose locale would write "0,95".
        /// </summary>
        readonly CultureInfo _usCulture = CultureInfo.GetCultureInfo("en-US");

        public PhantomCamera_impl()
        {

        }

        #region Camera_Interface

        public EngineState EngineState
        {
            get
            {
                return _engineState;
            }
            set
            {
                _engineState = value;
            }
        }

        public bool IsStreaming { get; protected set; }

        /// <summary>
        /// Connect must succeed before anything else runs. Only then are CameraInfo and the
        /// characteristics loaded, because those calls send commands over the new handle. An
        /// exception anywhere is swallowed and gives false. The method can block for a long time,
        /// because LoadCameraCharacteristics keeps asking for calibration data until the camera
        /// answers.
        /// </summary>
        public bool Open(GEVCamera device)
        {
            try
            {
                if (Connect(device))
                {
                    // Populate general info
                    _camInfo = new CameraInfo();
                    _camInfo.CameraSerialNumber = device.CameraSerial;
                    _gevCamera = device;

                    // Must come after _gevCamera is assigned, because GetOneFrame and the command
                    // calls reach the handle through CurrentConnectedDevice.
                    LoadCameraCharacteristics();

                    // Close disconnects only when this flag is true, so it is set only after the
                    // characteristics have loaded.
                    _camInfo.IsConnected = true;
                }
                else
                {
                    return false;
                }
                return true;
            }
            catch  { }
            return false;
        }

        /// <summary>
        /// The native connect returns a handle, and IntPtr.Zero means failure. On success the
        /// handle is stored on the device object, and every later command call reads it from there.
        /// </summary>
        public bool Connect(GEVCamera device)
        {
            try
            {
                var connectReturn = PhantomWrapper.vc_irbonline_connect(device.Location);

                if (IntPtr.Zero != connectReturn)
                {
                    device.CameraHandle = connectReturn;
                    _gevCamera = device;

                    return true;
                }
                else
                {
                    return false;
                }
            }
            catch { }
            return false;
        }

        public bool Disconnect()
        {
            return Close();
        }

        /// <summary>
        /// A listener thread is created when none is running. A second call while it runs just sets
        /// IsStreaming again.
        /// </summary>
        public void StartStreaming()
        {
            // A thread is created only when none exists or the last one has ended. A thread object
            // that ended is replaced, not restarted.
            if (_listenerThread == null || !_listenerThread.IsAlive)
            {
                // StartListening clears _stopThread as its first step, so a stop flag left over
                // from an earlier StopThread does not end the new loop at once.
                _listenerThread = new Thread(() => this.StartListening());
                _listenerThread.Name = "Phantom Listening Thread";
                _listenerThread.Start();
            }

            // Polls every 50 ms until the new thread has left the Unstarted state, and only then
            // reports IsStreaming as true.
            while ((_listenerThread.ThreadState & ThreadState.Unstarted) != 0)
            {
                Thread.Sleep(50);
            }

            IsStreaming = true;
        }

        public void StopStreaming()
        {
            // Blocks until the listener thread is gone, then clears IsStreaming.
            StopThread();
            IsStreaming = false;
        }

        #endregion

        /// <summary>
        /// Reads the image size by grabbing a single IR frame, then asks "?calibs" until the reply
        /// is non-empty. It then parses RangeInfo and reads CurrentRangeInfo, which sends "?calib"
        /// and caches the current range.
        /// </summary>
        private void LoadCameraCharacteristics()
        {
            _cameraNativeResolution = GetCameraResolution();

            bool succeededLoadingRangeInfo = false;
            // This loop has no retry limit and no delay. If the camera never returns calibration
            // data, Open never returns.
            while (!succeededLoadingRangeInfo)
            {
                _rangeInfoString = GetCameraCalibrationRangeInfo();

                // "Cook" until we see calibs come back
                succeededLoadingRangeInfo = !String.IsNullOrEmpty(_rangeInfoString);
            }

            if (RangeInfo != null)
            {
                // Reading the property is what matters here: it fills _currentRangeInfoString from
                // the camera.
                var currRangeInfo = CurrentRangeInfo;
                Dump(RangeInfo);
            }
        }

        private void Dump(List<Phantom_CalibrationRangeInfo_Interface> rangeInfo)
        {
            foreach (Phantom_CalibrationRangeInfo_Interface calInfo in rangeInfo)
            {
            }
        }

        public StreamingDevice SelfIdentify()
        {
            return StreamingDevice.Phantom;
        }

        /// <summary>
        /// Stops the listener first. The thread's finally block stops grabbing while the handle is
        /// still valid, and only then is the handle released. Returns true only when the native
        /// disconnect returns 0; otherwise the connection state is left unchanged and the result is
        /// false.
        /// </summary>
        public bool Close()
        {
            StopThread();

            if (_camInfo != null && _camInfo.IsConnected && _gevCamera != null)
            {
                var retVal = PhantomWrapper.vc_irbonline_disconnect(CurrentConnectedDevice.CameraHandle);

                if (retVal == 0)
                {
                    _gevCamera = null;

                    if (_gevCamera != null)
                    {
                        _gevCamera.CameraHandle = IntPtr.Zero;
                    }

                    _camInfo.IsConnected = false;

                    return true;
                }
            }

            return false;
        }

        public void Dispose()
        {
            this.Close();
        }

        public GEVCamera CurrentConnectedDevice
        {
            get
            {
                return _gevCamera;
            }
        }

        /// <summary>
        /// Both parameters are ignored. Before a successful Open this returns null.
        /// </summary>
        public CameraInfo_Interface GetCameraInfo(string cameraIpAddress = null, Action<String> writeLine = null)
        {
            return _camInfo;
        }

        /// <summary>
        /// Parsed lazily from _rangeInfoString. It stays null while that string is empty, for
        /// example before Open or after a failed "?calibs".
        /// </summary>
        public List<Phantom_CalibrationRangeInfo_Interface> RangeInfo
        {
            get
            {
                if (_rangeInfo == null)
                {
                    if (!String.IsNullOrEmpty(_rangeInfoString))
                    {
                        _rangeInfo = Phantom_CalibrationRangeInfo.Load(_cameraNativeResolution, _rangeInfoString);
                    }
                }

                return _rangeInfo;
            }
        }

        /// <summary>
        /// Sends "?calibs" with a timeout argument of 10000. A non-zero result gives an empty
        /// string, which makes LoadCameraCharacteristics ask again.
        /// </summary>
        private string GetCameraCalibrationRangeInfo()
        {
            string retVal = String.Empty;
            string response = String.Empty;

            int succeeded = PhantomWrapper.vc_irbonline_operate_command(CurrentConnectedDevice.CameraHandle, "?calibs", out response, 10000);

            if (0 == succeeded)
            {
                retVal = response;
            }

            return retVal;
        }

        /// <summary>
        /// When nothing is cached, "?calib" is sent up to five times, with a 25 ms pause after each
        /// of the first four failures. The last reply is cached even if every attempt failed. A
        /// reply whose second token is 2 selects the RangeInfo entry whose CalibRangeIndex is 2.
        /// With no match, a reply that will not parse, or a null RangeInfo, the result is null.
        /// </summary>
        public Phantom_CalibrationRangeInfo_Interface CurrentRangeInfo
        {
            get
            {
                Phantom_CalibrationRangeInfo_Interface currRangeInfo = null;
                if (String.IsNullOrEmpty(_currentRangeInfoString))
                {
                    // Try repeatedly to get the current range info for a while.  If the
                    // current range is being changed by the user, for example, we need to
                    // wait a bit for it to take effect in camd.

                    String response = String.Empty;
                    int responseCount = 5;
                    int iResult = -1;

                    do
                    {
                        iResult = PhantomWrapper.vc_irbonline_operate_command(CurrentConnectedDevice.CameraHandle, "?calib", out response, 2000);
                        responseCount--;
                        if (responseCount <= 0)
                        {
                           break;
                        }
                        System.Threading.Thread.Sleep(25);

                    } while (iResult != 0);

                    _currentRangeInfoString = response;
                }

                if (!String.IsNullOrEmpty(_currentRangeInfoString))
                {
                    try
                    {
                        string[] resp = _currentRangeInfoString.Split(' ');
                        if (resp.Length > 1)
                        {
                            int rangeIndex = int.Parse(resp[1]);
                            // If RangeInfo is null, the exception thrown here is swallowed by the
                            // catch below, and the getter returns null.
                            foreach (Phantom_CalibrationRangeInfo_Interface rangeEntry in this.RangeInfo)
                            {
                                if (rangeIndex == rangeEntry.CalibRangeIndex)
                                {
                                    currRangeInfo = rangeEntry;
                                    break;
                                }
                            }
                        }
                    }
                    catch {}
                }

                return currRangeInfo;
            }

            // Sends ":calib N", where N is the decimal CalibRangeIndex of the given entry, with a
            // timeout argument of 20000. When the reply has at least two tokens it replaces the
            // cached string, so the next read of the getter reflects the camera's answer without
            // sending a new query. A null value throws before any command is sent.
            set
            {
                // ':calib <calRangeIndex>' where <calRangeIndex> is a decimal number
                bool succeeded = false;

                string response = string.Empty;

                string calibrationCmdToSend = ":calib " + value.CalibRangeIndex.ToString();

                // In this state the grab is stopped and the handle is disconnected and
                // reconnected, with a 100 ms pause after each step, before the command is sent.
                if (_engineState == EngineState.CONNECTED && this.CurrentConnectedDevice.CameraHandle == IntPtr.Zero)
                {
                    int nRet2;

                    nRet2 = PhantomWrapper.vc_irbonline_image_grab_stop(CurrentConnectedDevice.CameraHandle);

                    nRet2 = PhantomWrapper.vc_irbonline_disconnect(CurrentConnectedDevice.CameraHandle);

                    Thread.Sleep(100);

                    CurrentConnectedDevice.CameraHandle = PhantomWrapper.vc_irbonline_connect(CurrentConnectedDevice.Location);

                    Thread.Sleep(100);
                }

                int nRet = PhantomWrapper.vc_irbonline_operate_command(CurrentConnectedDevice.CameraHandle, calibrationCmdToSend, out response, 20000);

                if (nRet == 0)
                {
                    try
                    {
                        string[] resp = response.Split(' ');

                        if (resp.Length > 1)
                        {
                            succeeded = int.Parse(resp[1]) == value.CalibRangeIndex;

                            _currentRangeInfoString = response;
                        }
                    }
                    catch { }
                }
            }
        }

        /// <summary>
        /// Falls back to 640 by 480 when no frame arrives within GetOneFrame's retries.
        /// </summary>
        private Size GetCameraResolution()
        {
            Size cameraResolution = new Size(640,480);

            IRDataFrame_Phantom frame = GetOneFrame(StreamMode.IrOnly);

            if (frame != null)
            {
                cameraResolution = new Size((int) frame.IrbIRHeader.ImgWidth, (int) frame.IrbIRHeader.ImgHeight);
            }

            return cameraResolution;
        }

        /// <summary>
        /// Sets the live mode for the requested stream type, starts grabbing, and polls grab_ir up
        /// to 20 times 100 ms apart, roughly two seconds in all. It then stops grabbing and returns
        /// the frame, or null. The return codes of the native calls are not checked.
        /// </summary>
        private IRDataFrame_Phantom GetOneFrame(StreamMode requestedImageType)
        {
            IRDataFrame_Phantom dataFrame = null;

            uint raw = 0;

            uint motoOn;
            uint mode = motoOn = 2;

            int retValue = PhantomWrapper.vc_irbonline_set_livemode(CurrentConnectedDevice.CameraHandle, (uint)requestedImageType, raw, motoOn, mode);

            System.Threading.Thread.Sleep(50);

            retValue = PhantomWrapper.vc_irbonline_image_grab(CurrentConnectedDevice.CameraHandle);

            System.Threading.Thread.Sleep(50);

            dataFrame = null;
            for(int iterCounter = 20; iterCounter > 0; iterCounter--)
            { 
                dataFrame = PhantomWrapper.vc_irbonline_grab_ir(CurrentConnectedDevice.CameraHandle,true);
               if(dataFrame!=null)
                    break;
               System.Threading.Thread.Sleep(100);
            }
            // Grabbing is stopped whether or not a frame arrived, so the camera is not left
            // streaming after a size probe.
            int nResult = PhantomWrapper.vc_irbonline_image_grab_stop(CurrentConnectedDevice.CameraHandle);

            return dataFrame;
        }

        #region Camera_RemoteControl_Interface

        /// <summary>
        /// The listener checks this mode on every loop pass to decide which frames to fetch. The
        /// ":cam" command and the live mode are sent only when the listener starts.
        /// </summary>
        public StreamMode CurrentStreamMode
        {
            get
            {
                return _currentStreamMode;
            }
            set
            {
                _currentStreamMode = value;
            }
        }

        /// <summary>
        /// Maps the camera family to its modes: UGC_2 gives IrOnly; UGC_1 and UGC_3 give IrOnly and
        /// Fusion. A null CameraInfo or any other family gives an empty array.
        /// </summary>
        public StreamMode[] SupportedStreamModes
        {
            get
            {
                List<StreamMode> retVal = new List<StreamMode>();

                if (CameraInfo != null)
                switch (CameraInfo.IRCameraFamily)
                {
                    case IR_CAMERA_FAMILY.IRC_UGC_2:
                        retVal.Add(StreamMode.IrOnly);
                        break;
                    case IR_CAMERA_FAMILY.IRC_UGC_1:
                    case IR_CAMERA_FAMILY.IRC_UGC_3:
                        retVal.Add(StreamMode.IrOnly);
                        retVal.Add(StreamMode.Fusion);
                        break;
                    default:
                        break;
                }

                return retVal.ToArray();
            }
        }

        public void Keypressed()
        {
            _keypressed = true;
        }

        /// <summary>
        /// Sets the stop flag and waits 50 ms to give the loop a chance to exit on its own. While
        /// the thread is still alive, it then sleeps 20 ms and calls Abort, again and again, and
        /// finally drops the thread reference. With no thread, the call just sets the flag and
        /// sleeps.
        /// </summary>
        public void StopThread()
        {
            _stopThread = true;
            
            Thread.Sleep(50);

            if (_listenerThread != null)
            {
                while (_listenerThread.IsAlive)
                {
                    Thread.Sleep(20);
                    _listenerThread.Abort();
                }
                _listenerThread = null;
            }
        }

        public bool ImageCaptureLoopHasStopped
        {
            get
            {
                return _imageCaptureLoopHasStopped;
            }
        }

        /// <summary>
        /// Runs on the listener thread. Before streaming it makes sure a handle exists, reusing a
        /// non-zero one or reconnecting. If already flagged connected, it stops any running grab
        /// first. It then sends ":cam &lt;mode&gt;" until the camera accepts it, sets live mode,
        /// starts grabbing, and loops until _stopThread is set. The events are raised on this
        /// thread, so handlers run here and not on the caller's thread.
        /// </summary>
        public void StartListening()
        {
            _stopThread = false;

            try
            {
                //
                // Ensure we are connected
                //
                int nRet;

                // GetCameraInfo returns _camInfo. Before a successful Open it is null, and the
                // resulting exception ends the method through the catch below.
                if (!GetCameraInfo().IsConnected)
                {
                    if (CurrentConnectedDevice.CameraHandle != IntPtr.Zero) {
                        GetCameraInfo().IsConnected = true;
                    }
                    else
                    {
                        CurrentConnectedDevice.CameraHandle = PhantomWrapper.vc_irbonline_connect(CurrentConnectedDevice.Location);

                        if(IntPtr.Zero != CurrentConnectedDevice.CameraHandle)
                        {
                            GetCameraInfo().IsConnected = true;
                        }
                    }
                }
                else
                {
                    nRet = PhantomWrapper.vc_irbonline_image_grab_stop(CurrentConnectedDevice.CameraHandle);
                }

                string resp = string.Empty;

                // The mode goes out as its numeric value; a mode whose value is 3 is sent as ":cam
                // 3".
                string streamCmd = ":cam " + ((uint)CurrentStreamMode).ToString();

                uint raw = 0;

                uint motoOn;

                motoOn = 10;

                uint mode = 10;

                bool sucess = false;

                // There is no retry limit. After each non-zero result the handle is disconnected
                // and reconnected, and the command is sent again.
                while(!sucess)
                {
                    nRet = PhantomWrapper.vc_irbonline_operate_command(CurrentConnectedDevice.CameraHandle, streamCmd, out resp, 2000);

                    if (nRet != 0)
                    {
                        PhantomWrapper.vc_irbonline_disconnect(CurrentConnectedDevice.CameraHandle);

                        CurrentConnectedDevice.CameraHandle = PhantomWrapper.vc_irbonline_connect(CurrentConnectedDevice.Location);
                    }
                    else
                    {
                        sucess = true;
                    }
                }

                nRet = PhantomWrapper.vc_irbonline_set_livemode(CurrentConnectedDevice.CameraHandle, (uint)CurrentStreamMode, raw, motoOn, mode);
  
                    nRet = PhantomWrapper.vc_irbonline_image_grab(CurrentConnectedDevice.CameraHandle);

                // Counts only the blended images delivered, and serves as their index in
                // ImageReceived. IR and visible events pass the frame's own FrameIndex instead.
                int renderedFrameCount = 0;

                while (!_stopThread)
                {
                    // Grab next frame params
                    if (0 != (CurrentStreamMode & StreamMode.IrOnly))
                    {
                        IRDataFrame_Phantom ir_Frame = PhantomWrapper.vc_irbonline_grab_ir(CurrentConnectedDevice.CameraHandle, true);

                        // When nobody subscribes, fetched frames are simply dropped.
                        if (ir_Frame != null && IRImageReceived != null)
                        {
                            IRImageReceived(this, ir_Frame.FrameIndex, CurrentStreamMode, ir_Frame);
                        }
                    }

                    if (0 != (CurrentStreamMode & StreamMode.VisibleLightOnly))
                    {
                        var vis_Frame = PhantomWrapper.vc_irbonline_grab_visible_frame(CurrentConnectedDevice.CameraHandle, true);

                        if (vis_Frame != null && VisibleImageReceived != null)
                        {
                            VisibleImageReceived(this, vis_Frame.FrameIndex, CurrentStreamMode, vis_Frame);
                        }
                    }

                    // Passes only when every bit of Fusion is set in the current mode.
                    if ((_currentStreamMode & StreamMode.Fusion) == StreamMode.Fusion) // IR + visible blended
                    {
                        byte[] imageData = null;
                        uint width = 0;
                        uint height = 0;

                        int nCameraRet = PhantomWrapper.vc_irbonline_image_grab_latest_rgb(CurrentConnectedDevice.CameraHandle, out imageData, out width, out height, true);

                        if (nCameraRet == 0 && ImageReceived != null)
                        {
                            Bitmap outputImage = RenderImage(imageData, (int) width, (int) height);
                            ImageReceived(this, renderedFrameCount++, CurrentStreamMode, outputImage);
                        }
                    }
                }
            }
            catch(Exception e)
            {
                // Any exception ends the loop after being printed to the console. The finally
                // block still runs.
                System.Console.WriteLine(e.ToString());
            }
            finally
            {
                // Stops grabbing whenever a handle exists, on a normal stop, after an exception,
                // or after an abort. A failure here is ignored.
                if (IntPtr.Zero != CurrentConnectedDevice.CameraHandle)
                {
                    try
                    {
                        int nRet = PhantomWrapper.vc_irbonline_image_grab_stop(CurrentConnectedDevice.CameraHandle);
                    }catch { }
                }
            }
        }

        /// <summary>
        /// Expects 3 bytes per pixel packed row after row with no padding, that is width*height*3
        /// bytes, and returns null for null data. Each group of three is copied into the first
        /// three bytes of a 4-byte destination pixel, with 255 in the fourth. For width 2 and
        /// height 1, source bytes 0-2 fill destination bytes 0-2 and bytes 3-5 fill bytes 4-6,
        /// while bytes 3 and 7 get 255. An array that is too short throws IndexOutOfRangeException.
        /// </summary>
        unsafe public static Bitmap RenderImage(byte[] dataParam_RGBEntries, int width, int height)
        {
            if (dataParam_RGBEntries == null)
            {
                return null;
            }

            Bitmap bmp = new Bitmap(width, height, System.Drawing.Imaging.PixelFormat.Format32bppRgb);

            BitmapData bmpData = bmp.LockBits(new Rectangle(0, 0, width, height), ImageLockMode.WriteOnly, System.Drawing.Imaging.PixelFormat.Format32bppRgb);

            int iDataIndex = 0;
            for (int y = 0; y < height; y++)
            {
                // The row start is recomputed from Scan0 plus y times Stride, because bitmap rows
                // can be padded past width*4 bytes.
                byte* dest = (byte*)bmpData.Scan0.ToPointer();
                dest += y * bmpData.Stride;
                for (int x = 0; x < width; x++)
                {
                    byte alpha = dataParam_RGBEntries[iDataIndex];
                    byte blue = dataParam_RGBEntries[iDataIndex + 1];
                    byte green = dataParam_RGBEntries[iDataIndex + 2];
                    *dest++ = alpha; // blue
                    *dest++ = blue; // green;
                    *dest++ = green; // red;
                    *dest++ = 255; // alpha;

                    iDataIndex += 3;
                }
            }

            // The pixels are not part of the bitmap until UnlockBits is called, so this must come
            // before the bitmap is returned.
            bmp.UnlockBits(bmpData);

            return bmp;
        }

        /// <summary>
        /// Takes and clears the key flag in one pass, so one key press leads to at most one
        /// immediate refresh.
        /// </summary>
        void TimerTick(Object sender, EventArgs e)
        {
            bool immediateGUIRefresh = _keypressed;

            _keypressed = false;

            UpdateImage(immediateGUIRefresh);
        }

        private void UpdateImage(bool immediateGUIRefresh)
        {
        }
        #endregion

        #region EmissivityBGTempTransmission

        public EmissivityBGTempTransmission EBT
        {
            get
            {
                return (EmissivityBGTempTransmission)this;
            }
        }

        /// <summary>
        /// Returns 1.0 when the command fails or the reply has no parsable second token.
        /// </summary>
        public double GetEmissivity()
        {
            double retVal = 1.0;

            string responseMsg = String.Empty;
            string cmd = "?emissivity";

            int nRet = PhantomWrapper.vc_irbonline_operate_command(CurrentConnectedDevice.CameraHandle, cmd, out responseMsg, 1000);

            if (nRet == 0)
            {
                try
                {
                    string[] resp = responseMsg.Split(' ');
                    if (resp.Length > 1)
                    {
                        retVal = double.Parse(resp[1], this._usCulture);
                    }
                }
                catch { }
            }

            return retVal;
        }

        /// <summary>
        /// Returns the value the camera echoes back, which may differ from the value requested. It
        /// is 1.0 when the command fails or the reply will not parse.
        /// </summary>
        public double SetEmissivity(double newEmissivity)
        {
            double retVal = 1.0;

            string responseMsg = String.Empty;

            string cmd =  ":emissivity " + newEmissivity.ToString(this._usCulture);

            int nRet = PhantomWrapper.vc_irbonline_operate_command(CurrentConnectedDevice.CameraHandle, cmd, out responseMsg, 1000);

            if (nRet == 0)
            {
                try
                {
                    string[] resp = responseMsg.Split(' ');
                    if (resp.Length > 1)
                    {
                        retVal = double.Parse(resp[1], this._usCulture);
                    }
                }
                catch { }
            }

            return retVal;
        }

        /// <summary>
        /// The camera value is taken as Kelvin, with 293.15 as the default, and converted to the
        /// requested unit. The default is converted too. A reply of 300 with Celsius requested
        /// gives 26.85.
        /// </summary>
        public double GetBackgroundTemp(TemperatureUnit desiredTempUnits)
        {
           double retVal = 293.15;

            string responseMsg = String.Empty;
            string cmd = "?envtemp";

            int nRet = PhantomWrapper.vc_irbonline_operate_command(CurrentConnectedDevice.CameraHandle, cmd, out responseMsg, 1000);

            if (nRet == 0)
            {
                try
                {
                    string[] resp = responseMsg.Split(' ');
                    if (resp.Length > 1)
                    {
                        retVal = double.Parse(resp[1],this._usCulture);
                    }
                }
                catch { }
            }
           
            retVal = TemperatureMath.ConvertTemperatureUnits(retVal, TemperatureUnit.Kelvin, desiredTempUnits);

            return retVal;
        }

        /// <summary>
        /// The input is converted to Kelvin before sending, so 20 °C goes out as ":envtemp 293.15".
        /// The echoed value is converted back to the caller's unit. On failure the result is 1.0,
        /// with no conversion.
        /// </summary>
        public double SetBackgroundTemp(double newBgTemp, TemperatureUnit newBgTempUnits)
        {
            double retVal = 1.0;

            string responseMsg = String.Empty;

            double bgTemp = TemperatureMath.ConvertTemperatureUnits(newBgTemp, newBgTempUnits, TemperatureUnit.Kelvin);

            string cmd = ":envtemp " + bgTemp.ToString(this._usCulture);

            int nRet = PhantomWrapper.vc_irbonline_operate_command(CurrentConnectedDevice.CameraHandle, cmd, out responseMsg, 1000);

            if (nRet == 0)
            {
                try
                {
                    string[] resp = responseMsg.Split(' ');
                    if (resp.Length > 1)
                    {
                        retVal = double.Parse(resp[1], this._usCulture);

                        retVal = TemperatureMath.ConvertTemperatureUnits(retVal, TemperatureUnit.Kelvin, newBgTempUnits);
                    }
                }
                catch { }
            }

            return retVal;
        }

        /// <summary>
        /// Reads "?tau", defaulting to 1.0 on a failed command or a reply that will not parse.
        /// </summary>
        public float GetTransmissionCorrectionCoefficient()
        {
            float retVal = 1.0f;

            string responseMsg = String.Empty;
            string cmd = "?tau";

            int nRet = PhantomWrapper.vc_irbonline_operate_command(CurrentConnectedDevice.CameraHandle, cmd, out responseMsg, 1000);

            if (nRet == 0)
            {
                try
                {
                    string[] resp = responseMsg.Split(' ');
                    if (resp.Length > 1)
                    {
                        retVal = float.Parse(resp[1], _usCulture);
                    }
                }
                catch { }
            }

            return retVal;
        }

        public float SetTransmissionCorrectionCoefficient(float transmissionCorrectionCoeff)
        {
            // :tau <newTransmission>
            float retVal = 1.0f;

            string responseMsg = String.Empty;

            string cmd = ":tau " + transmissionCorrectionCoeff.ToString(this._usCulture);

            int nRet = PhantomWrapper.vc_irbonline_operate_command(CurrentConnectedDevice.CameraHandle, cmd, out responseMsg, 1000);

            if (nRet == 0)
            {
                try
                {
                    string[] resp = responseMsg.Split(' ');
                    if (resp.Length > 1)
                    {
                        retVal = float.Parse(resp[1], this._usCulture);
                    }
                }
                catch { }
            }

            return retVal;
        }

        /// <summary>
        /// The humidity and distance members send nothing to the camera and return fixed values.
        /// </summary>
        public int GetHumidityPercent()
        {
            return 0;
        }
        public int SetHumidityPercent(int humidityPercent)
        {
            return 0;
        }
        public int GetDistanceMeters()
        {
            return 0;
        }

        public int SetDistanceMeters(int distanceMeters)
        {
            return 0;
        }
        public float GetHumidityTransmission()
        {
            return 1.0f;
        }

        /// <summary>
        /// The three conversion members always return NaN, so callers need to check for NaN.
        /// </summary>
        public double GetTemperatureValueUnderDifferentAssumptions(double temperatureC, double origEmiss, double origBGTemp,
                                        double origTransmission, double newEmiss, double newBGTemp, double newTransmission)
        {
            return Double.NaN;
        }

        public double ConvertSensorValue2TempC(int frameIndex, float sensorValue, float em, float bgTempC, float transmissionCoeff)
        {
            return Double.NaN;
        }

        public double ConvertTempC2SensorValue(int frameIndex, float tempC, float em, float bgTempC, float transmissionCoeff)
        {
            return Double.NaN;
        }



        #endregion

        #region IRImageRenderingInfo

        public IRImageRenderingInfo ImageRendering
        {
            get
            {
                return (IRImageRenderingInfo)this;
            }
        }

        public MarkersCollection Markers
        {
            get
            {
                return null;
            }
        }

        public CalibrationInfo CalInfo
        {
            get
            {
                return null;
            }
        }

        public IRImageInfo ImageInfo
        {
            get
            {
                return null;
            }
        }

        /// <summary>
        /// Returns null; SupportedStreamModes checks for null before reading IRCameraFamily.
        /// </summary>
        public IRCameraInfo CameraInfo
        {
            get
            {
                return null;
            }
        }

        public IRPalette Palette
        {
            get
            {
                return null;
            }
        }
        public DateTime Timestamp
        {
            get
            {
                // Gives the current local time at each read, not the time a frame was captured.
                return DateTime.Now;
            }
        }

        public bool HasEmbeddedControlImage
        {
            get
            {
                return false;
            }

        }

        public bool HasEmbeddedControlMovie
        {
            get
            {
                return false;
            }
        }

        public Bitmap ThumbnailSourceControlImage
        {
            get
            {
                return null;
            }
            set
            {

            }
        }

        public bool PIPMode
        {
            get
            {
                return false;
            }
            set
            {

            }
        }

        public int DeltaTRefPoint
        {
            get
            {
                return -1;
            }
            set
            {

            }
        }

        /// <summary>
        /// The level travels as hexadecimal text. A reply token "FF" reads as 255, which is also
        /// the default on failure. The setter writes 128 as ":alpha 80". It parses the reply but
        /// discards the result, so a failure is not reported.
        /// </summary>
        public int BlendingLevel
        {
            get
            {
                int retVal = 255;

                string responseMsg = String.Empty;

                string cmd = "?alpha";

                int nRet = PhantomWrapper.vc_irbonline_operate_command(CurrentConnectedDevice.CameraHandle, cmd, out responseMsg, 1000);

                if (nRet == 0)
                {
                    try
                    {
                        string[] resp = responseMsg.Split(' ');
                        if (resp.Length > 1)
                        {
                            retVal = int.Parse(resp[1], NumberStyles.HexNumber, this._usCulture);
                        }
                    }
                    catch { }
                }

                return retVal;

            }
            set
            {

                string responseMsg = String.Empty;

                string cmd = ":alpha " + value.ToString("X", this._usCulture);

                int nRet = PhantomWrapper.vc_irbonline_operate_command(CurrentConnectedDevice.CameraHandle, cmd, out responseMsg, 1000);

                if (nRet == 0)
                {
                    try
                    {
                        string[] resp = responseMsg.Split(' ');
                        if (resp.Length > 1)
                        {
                            int.Parse(resp[1], NumberStyles.HexNumber, this._usCulture);
                        }
                    }
                    catch { }
                }
            }
        }

        public bool IsPIPModeSupported
        {
            get
            {
                return false;
            }
        }

        public bool IsPIPModeRequired
        {
            get
            {
                return false;
            }
        }

        public bool IsFSModeRequired
        {
            get
            {
                return false;
            }
        }

        /// <summary>
        /// -1 by -1 here means no PIP area.
        /// </summary>
        public Size GetPIPAreaSize()
        {
            return new Size(-1, -1);
        }
        public IMAGE_SHARPENING_MODE ImageSharpeningMode
        {
            get
            {
                return IMAGE_SHARPENING_MODE.ES_NONE;
            }
            set
            {
                
            }
        }

        public bool IsImageSharpeningModeSupported
        {
            get
            {
                return false;
            }
        }

        public String ImageSharpeningModeSettings
        {
            get
            {
                return String.Empty;
            }
            set
            {
                
            }
        }

        #endregion

        #region not in Camera_Remote

        public Camera_RemoteControl_Interface RemoteControlInterface
        {
            get
            {
                return this;
            }
        }

        public bool EnqueueCameraCommand(CameraCommand.CommandWithBoolParam cmdDelegate)
        {
            return false;
        }

        public CameraCommunicationMode? CameraMode
        {
            get
            {
                return default(CameraCommunicationMode?);
            }
            set
            {

            }
        }

        public FocusControlActions SupportedRemoteFocus
        {
            get
            {
                return FocusControlActions.LaserFocus;
            }
        }

        /// <summary>
        /// Converts metres to whole millimetres, truncating toward zero: 2.3456 m gives 2345. The
        /// rangefinder's default of 1.0 on failure gives 1000.
        /// </summary>
        public int GetFocus()
        {
            return (int)(1000*GetRangeFinderDistanceInMeters(true));
        }

        public bool SetFocus(uint mm)
        {
            return false;
        }

        public bool SetFocus_GigEPath(uint mm)
        {
            return false;
        }

        public bool SetCalibrationRange(int rangeID)
        {
            return false;
        }

        /// <summary>
        /// Sends "?rfdist 1" to force a new reading and "?rfdist 0" otherwise. The token is parsed
        /// as a float and widened to double, and 1.0 is returned when the command fails.
        /// </summary>
        public double GetRangeFinderDistanceInMeters(bool forceNewReading)
        {
            double retVal = 1.0;

            string responseMsg = String.Empty;
            string cmd = "?rfdist ";

            if(forceNewReading)
            {
                cmd += "1";
            }
            else
            {
                cmd += "0";
            }

            int nRet = PhantomWrapper.vc_irbonline_operate_command(CurrentConnectedDevice.CameraHandle, cmd, out responseMsg, 1000);

            if (nRet == 0)
            {
                try
                {
                    string[] resp = responseMsg.Split(' ');
                    if (resp.Length > 1)
                    {
                        retVal = float.Parse(resp[1], this._usCulture);
                    }
                }
                catch { }
            }

            return retVal;
        }

        /// <summary>
        /// Sends ":autofocus &lt;mode&gt;" and returns the reply's second token, or 0.0 when the
        /// command fails or the reply will not parse.
        /// </summary>
        public double Autofocus(int focusingMode = 0)
        {
            double retVal = 0.0;

            string responseMsg = String.Empty;

            string cmd = ":autofocus " + focusingMode.ToString(this._usCulture);

            int nRet = PhantomWrapper.vc_irbonline_operate_command(CurrentConnectedDevice.CameraHandle, cmd, out responseMsg, 1000);

            if (nRet == 0)
            {
                try
                {
                    string[] resp = responseMsg.Split(' ');
                    if (resp.Length > 1)
                    {
                        retVal = float.Parse(resp[1], this._usCulture);
                    }
                }
                catch { }
            }

            return retVal;
        }

        /// <summary>
        /// Nothing is sent to the camera; the result is always an empty string.
        /// </summary>
        public string SendCameraCommand(string cmdString, bool getValueResponse)
        {
            return String.Empty;
        }

        public bool SetRawMode(bool value)
        {
            return false;
        }

        public bool CoarseMapCorrectionFlag
        {
            set
            {

            }
        }

        public DateTime CalibrationDate
        {
            get
            {
                return DateTime.MinValue;
            }
        }

        public bool GUIDisplayEnabled
        {
            set
            {
            }
        }

        public bool DistortionCorrectionFlag
        {
            get
            {
                return false;
            }
            set
            {

            }
        }

        public bool AutoNUC
        {
            get
            {
                return false;
            }
            set
            {

            }
        }

        public bool SetShutterClosed(bool value)
        {
            return false;
        }

        public bool PerformFineOffset()
        {
            return false;
        }

        public bool SetFrameAveraging(bool enabled, uint threshold, double alpha)
        {
            return false;
        }

        /// <summary>
        /// Reports averaging as off, with zero threshold and alpha, without asking the camera.
        /// </summary>
        public void GetFrameAveraging(out bool enabled, out uint threshold, out double alpha)
        {
            enabled = false;
            threshold = 0;
            alpha = 0.0;
        }

        public bool SetFramerate(uint fps)
        {
            return false;
        }

        public bool GetFramerate(out uint fps)
        {
            fps = 0;
            return false;
        }

        public bool GetMaxFramerate(out uint fps)
        {
            fps = 0;
            return false;
        }

        public bool ExecuteGigEControlCommand(Selmetra.Thermography.GigE.GigEVision_ControlChannelListener.ControlCommands command)
        {
            return false;
        }

        #endregion

    }
}
