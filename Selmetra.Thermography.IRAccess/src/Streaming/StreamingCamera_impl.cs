/*
 * Drives a GigE Vision thermal camera: it opens the control channel, reads calibration ranges,
 * turns each streamed frame into 16-bit IR pixel rows plus trailing visible-light bytes raised as
 * events, and sends engine commands over HTTP. Models whose names match certain prefixes set
 * _provCam and use the _prov variants for calibration, headers, pixel layout and range selection.
 * Open comes first: it connects, streams briefly so a frame handler keeps a first frame, reads
 * resolution, range and frame rate from it, then stops until StartStreaming. A thread started by
 * the constructor runs queued commands until Close sets the halt flag.
 */
using System;
using System.Text;
using System.Runtime.Serialization.Json;
using System.Runtime.Serialization;
using System.Threading;
using System.IO;
using System.Net;
using Selmetra.Thermography.IRAccess.ProtocolBuffers;
using Selmetra.Thermography.IRAccess.Utilities;
using System.Linq;
using System.Drawing;
using Selmetra.Thermography.GigE;
using System.Resources;
using System.Collections.Generic;
using System.Collections.Concurrent;
using Newtonsoft.Json;

namespace Selmetra.Thermography.IRAccess.Streaming
{
    /// <summary>
    /// Implements the streaming, emissivity/background/transmission, rendering-info and
    /// remote-control interfaces on one object; EBT, ImageRendering and RemoteControlInterface each
    /// return this same instance.
    /// </summary>
    public class StreamingCamera_impl : StreamingCamera_Interface, EmissivityBGTempTransmission, IRImageRenderingInfo, Camera_RemoteControl_Interface
    {
        /// <summary>
        /// Passed as the heartbeat argument of the control listener's Configure call during
        /// Connect; its unit is whatever that listener expects.
        /// </summary>
        private const uint DEFAULT_HEARTBEAT_PERIOD = 3000;
        /// <summary>
        /// Limits checked by GetCalData on the blob header: a range count above 100, or a per-range
        /// byte count outside 10 to 2000, rejects the whole blob before any range is read.
        /// </summary>
        private const int NumRangesMax = 100;
        private const int SingleRangeMinSize = 10;
        private const int SingleRangeMaxSize = 2000;

        bool _engineIsConnected = false;
        /// <summary>
        /// Set true by a successful AcquisitionStart and by StartStreaming, and false by
        /// AcquisitionStop and StopStreaming; Disconnect and GetCurrentResolutionRangeFPS read it
        /// to decide whether frames are flowing.
        /// </summary>
        public bool IsStreaming { get; protected set; }

        public event ImageReceivedEventHandler ImageReceived;
        /// <summary>
        /// Raised from FramePusher or FramePusher_prov on the thread the stream listener uses for
        /// its ImageReceived event. Both handlers check this event before raising anything, so
        /// VisibleImageReceived subscribers get no frames unless this event also has a subscriber.
        /// </summary>
        public event IRFrameReceivedEventHandler IRImageReceived;
        public event VisibleFrameReceivedEventHandler VisibleImageReceived;
        /// <summary>
        /// Raised by OnDisconnected after StopStreaming and Disconnect have run, when the control
        /// listener reports ConnectionLost.
        /// </summary>
        public event UnexpectedDisconnectEventHandler UnexpectedDisconnect;

        private ProtocolBuffers.CALIBRATION_DATA_VGPB _calibrationData;
        /// <summary>
        /// Bytes of the first frame FramePusher gets far enough to store while this is null;
        /// GetCurrentResolutionRangeFPS decodes the header from it to learn resolution, frame rate
        /// and range.
        /// </summary>
        private byte[] _localFrame;
        /// <summary>
        /// First frame seen by FramePusher_prov; its arrival sets _cameraNativeResolution from the
        /// header, and LoadCameraCharacteristics_prov polls for it to become non-null.
        /// </summary>
        private GigEVision_Utils.CompleteFrame _localFrame_prov;
        private Thread _thread_CameraControl;
        /// <summary>
        /// Checked by the command loop between commands; Close and Dispose set it to end the loop.
        /// Only the constructor sets it false, and only the constructor starts the command thread.
        /// </summary>
        private bool _processingHaltRequested;
        /// <summary>
        /// Chosen in Open from the model name and read by every path split below; StopStreaming
        /// removes the handler that matches its value at the moment of the call.
        /// </summary>
        private bool _provCam;
        /// <summary>
        /// Created in Connect and set to null in Disconnect; the acquisition, stream-mode, focus,
        /// framerate and control-command wrappers check it for null before use.
        /// </summary>
        private GigEVision_ControlChannelListener _controlListener;
        /// <summary>
        /// Opened from the control listener at the end of Connect; StartStreaming attaches the
        /// frame handlers to its ImageReceived event.
        /// </summary>
        private GigEVision_StreamChannelListener _streamListener;
        private readonly System.Globalization.CultureInfo _usCulture = System.Globalization.CultureInfo.GetCultureInfo("en-US");

        #region Camera shutdown and disconnect
        /// <summary>
        /// Starts the command thread before any connection exists, so commands queued through
        /// EnqueueCameraCommand on a fresh instance are picked up; any exception while starting it
        /// is swallowed.
        /// </summary>
        public StreamingCamera_impl()
        {
            try
            {
                if (_thread_CameraControl == null)
                {
                    _processingHaltRequested = false;
                    _thread_CameraControl = new Thread(() => { this.StartCameraControl_Async(); });
                    _thread_CameraControl.Name = "TemperatureScreening.CameraControlThread()";
                    _thread_CameraControl.Start();
                    // Busy-waits in 2 ms steps until the thread reports alive, so Close's IsAlive
                    // checks never see a thread that has not started yet.
                    while (_thread_CameraControl.IsAlive == false)
                        Thread.Sleep(2);
                }
            }
            catch
            {
            }
        }

        public bool Open(GEVCamera device)
        {
            // The camera takes the _prov path when its upper-cased model name starts with "TV" or
            // "RSE" or contains "INVALID"; for a model name of "rse300", ToUpper gives "RSE300"
            // and _provCam becomes true.
            try
            {
                // Bug3852
                _provCam = (device.Device.DiscoveryInfo.ModelName.ToUpper().StartsWith("TV")) ||
                    (device.Device.DiscoveryInfo.ModelName.ToUpper().Contains("INVALID")) ||
                        (device.Device.DiscoveryInfo.ModelName.ToUpper().StartsWith("RSE") ? true : false);

                // Connect must succeed first, because StartStreaming attaches handlers to the
                // stream listener that Connect opens.
                if (Connect(device))
                {
                    // Streaming is switched on so that the frame handlers store a first frame,
                    // which the characteristic loaders below wait for.
                    StartStreaming();
                    _camInfo = new CameraInfo();
                    _camInfo.CameraSerialNumber = device.CameraSerial;
                    // _ipAddress is set here rather than in Connect, so every HTTP call that
                    // builds its URL from it (SendCameraCommand, PostCameraData, CameraMode) needs
                    // Open to have run.
                    System.Net.IPAddress temp = new IPAddress(device.Device.DiscoveryInfo.CurrentIP);
                    _ipAddress = temp.ToString();
                    _camInfo.IsConnected = true;
                    // Both loaders run while frames are arriving; they poll for a stored frame and
                    // retry calibration reads that Connect may have failed.
                    if (_provCam)
                        LoadCameraCharacteristics_prov();
                    else
                        LoadCameraCharacteristics();
                    // The object is left connected but not streaming; the caller starts frame
                    // delivery with StartStreaming.
                    StopStreaming();
                    return true;
                }
                else return false;
            }
            catch (Exception ex)
            {
            }
            return false;
        }

        /// <summary>
        /// current engine state
        /// </summary>
        public EngineState EngineState { get; set; } 

        /// <summary>
        /// Assigned only at the end of a successful Connect; ModelNumber, CameraName, RangeInfo,
        /// ParseHeader_prov and the HTTP range and focus requests dereference it, so they need a
        /// prior connection.
        /// </summary>
        GEVCamera _gevCamera;
        /// <summary>
        /// the currently connected device
        /// </summary>
        public GEVCamera CurrentConnectedDevice { get { return _gevCamera; } }

        /// <summary>
        /// only call this when state is DISCONNECTED
        /// </summary>
        /// <param name="device">the target network device</param>
        /// <returns>the result (OK if sucess)</returns>
        public bool Connect(GEVCamera device)
        {
            // Disconnect resets _currentStreamMode to IrOnly, so the mode is saved first and put
            // back afterwards; a mode set while no listener existed was only cached, and is resent
            // further down.
            StreamMode requestedStreamMode = _currentStreamMode;
            Disconnect();
            _currentStreamMode = requestedStreamMode;

            // A null device still tears down any previous connection before returning false.
            if (device == null)
                return false;

            try
            {
                var host = new System.Net.IPAddress(device.Device.DiscoveryInfo.CurrentIP);
                // The connection string comes from the host adapter address and the camera's IP; a
                // null listener for it ends Connect with false.
                String connectionString = GigEVision_ControlChannelAgent.CreateCameraConnection(device.Device.HostAddress, host.ToString());
                _controlListener = GigEVision_ControlChannelAgent.GetListener(connectionString);
                if (_controlListener == null)
                    return false;
                // Control is requested before Configure sends the heartbeat settings; a failure of
                // either returns false.
                if (GetControl() == false)
                    return false;
                if (Configure() == false)
                    return false;

                EngineState = EngineState.CONNECTED;
                // This re-sends the cached stream mode to the device now that a control listener
                // exists. The mode cached before the Disconnect above is kept for this.
                CurrentStreamMode = _currentStreamMode;

                // Up to three attempts: retries-- > 0 lets the loop go on after failures while
                // retries is 2 and 1, and stops when it is 0; a success ends the loop before the
                // counter is touched. A final failure does not fail Connect, because the Load
                // methods retry when _calData is still null.
                int retries = 2;
                if (_provCam) //Bug3852
                    while (GetCalData_prov() == false && retries-- > 0)
                    { }
                else
                    while (GetCalData() == false && retries-- > 0)
                    { }

                // The stream channel is opened only after calibration reading, on channel 0 of the
                // same device.
                _streamListener = _controlListener.OpenStreamChannel(device.Device, 0);
                _gevCamera = device;
                // The connection-lost callback is attached last, so only a fully opened connection
                // can raise UnexpectedDisconnect.
                _controlListener.ConnectionLost += LostConnection_CallBack;
                return true;
            }
            catch (Exception ex)
            {
                // Any exception tears down whatever listeners were already created before
                // returning false.
                Disconnect();
                return false;
            }
        }

        void LostConnection_CallBack(object sender, EventArgs e)
        {
            OnDisconnected();
        }

        private bool Unlock()
        {
            return _controlListener.Unlock();
        }

        private bool GetControl()
        {
            return _controlListener.GetControl();
        }

        private bool Configure()
        {
            return _controlListener.Configure(DEFAULT_HEARTBEAT_PERIOD, 0);
        }

        /// <summary>
        /// Returns false when there is no control listener, when the device refuses or when the
        /// call throws; IsStreaming changes only on success.
        /// </summary>
        private bool AcquisitionStart()
        {
            try
            {
                bool result = false;
                if (_controlListener != null)
                    result = _controlListener.AcquisitionStart();
                if (result)
                {
                    IsStreaming = true;
                    return true;
                }
            }
            catch (Exception e)
            {
            }
            return false;
        }
        private bool AcquisitionStop()
        {
            try
            {
                // The result starts true, so with no control listener the stop counts as done and
                // IsStreaming is cleared.
                bool result = true;
                if (_controlListener != null)
                    result = _controlListener.AcquisitionStop();
                if (result)
                {
                    IsStreaming = false;
                    return true;
                }
            }
            catch (Exception e)
            {
            }
            return false;
        }

        /// <summary>
        /// Success is judged only by whether the listener produced a buffer, not by its contents;
        /// parsing and validation happen in GetCalData or GetCalData_prov.
        /// </summary>
        private bool CalDataFromDevice(out byte[] calData)
        {
            calData = null;
            _controlListener.CalDataFromDevice(out calData);
            if (calData == null)
                return false;
            return true;
        }

        private uint NegotiatePacketSize()
        {
            return (uint)0x400005A4;
        }

        /// <summary>
        /// With a control listener the new mode is sent to the device and cached only if accepted;
        /// an exception leaves the cache unchanged. Without a listener the value is only cached,
        /// and Connect resends it once a listener exists.
        /// </summary>
        public StreamMode CurrentStreamMode
        {
            get { return _currentStreamMode; }
            set
            {
                if (_controlListener != null)
                {
                    try
                    {
                        bool result;
                        switch (value)
                        {
                            case StreamMode.IrOnly:
                                result = _controlListener.SetStreamMode(1);
                                break;
                            // Fusion and every other value send code 3, while the value itself is
                            // cached; for example VisibleLightOnly is stored as given, and the
                            // frame handlers emit visible frames only when the cached mode equals
                            // Fusion.
                            case StreamMode.Fusion:
                            default:
                                result = _controlListener.SetStreamMode(3);
                                break;
                        }
                        if (result)
                            this._currentStreamMode = value;
                    }
                    catch (Exception ex)
                    {
                    }
                }
                else
                {
                    this._currentStreamMode = value;
                }
            }
        }

        /// <summary>
        /// Streaming stops first, then the stream connection and the control connection are closed
        /// and their listener threads told to stop, then the cached mode and engine state are
        /// reset. With nothing connected it only resets those and returns true; an exception part
        /// way returns false with the state partly reset.
        /// </summary>
        public bool Disconnect()
        {
            try
            {
                if (IsStreaming)
                    StopStreaming();
                if (_streamListener != null)
                {
                    // Connections are closed by the host IP address the listener reports, before
                    // StopThread releases its blocking thread.
                    GigEVision_StreamChannelAgent.CloseCameraConnection(_streamListener.GigEVision_Host_IPAddress);
                    if (_streamListener != null)
                        _streamListener.StopThread();				//	allows the thread to exit from blocking
                    _streamListener = null;
                }
                if (_controlListener != null)
                {
                    GigEVision_ControlChannelAgent.CloseCameraConnection(_controlListener.GigEVision_Host_IPAddress);
                    if (_controlListener != null)
                        _controlListener.StopThread();				//	allows the thread to exit from blocking
                    _controlListener = null;
                }
                // The mode drops back to IrOnly on every disconnect, which is why Connect saves
                // and restores it around its own Disconnect call.
                _currentStreamMode = StreamMode.IrOnly;
                EngineState = EngineState.NOT_CONNECTED;
                return true;
            }
            catch { }
            return false;
        }

        /// <summary>
        /// Teardown finishes before UnexpectedDisconnect is raised, so handlers see EngineState
        /// NOT_CONNECTED and null listeners.
        /// </summary>
        private void OnDisconnected()
        {
            StopStreaming();
            this.Disconnect();
            if (UnexpectedDisconnect != null)
                UnexpectedDisconnect(this);
        }

        /// <summary>
        /// Frame handlers are attached even if AcquisitionStart fails, and IsStreaming is set true
        /// either way. Each call adds one subscription; delegates to the same method and target
        /// compare equal, so each StopStreaming removes one, and calls must pair to avoid duplicate
        /// frame events.
        /// </summary>
        public void StartStreaming()
        {
            AcquisitionStart();
            if (_streamListener != null)
                if (_provCam)
                    _streamListener.ImageReceived += new GigEVision_StreamChannelListener.FrameReceivedEventHandler(FramePusher_prov);
                else
                    _streamListener.ImageReceived += new GigEVision_StreamChannelListener.FrameReceivedEventHandler(FramePusher);
            IsStreaming = true;
        }
        /// <summary>
        /// The handler removed is chosen from _provCam at the time of the call; IsStreaming is
        /// cleared even if AcquisitionStop fails.
        /// </summary>
        public void StopStreaming()
        {
            AcquisitionStop();
            if (_provCam)
            {
                if (_streamListener != null)
                    _streamListener.ImageReceived -= new GigEVision_StreamChannelListener.FrameReceivedEventHandler(FramePusher_prov);
            }
            else
            {
                if (_streamListener != null)
                    _streamListener.ImageReceived -= new GigEVision_StreamChannelListener.FrameReceivedEventHandler(FramePusher);
            }
            IsStreaming = false;
        }
        private static DateTime GetDTCTime(UInt64 nanoseconds)
        {
            var time = new DateTime(2000, 1, 1, 0, 0, 0, DateTimeKind.Utc);
            var interval = (long)(nanoseconds / 100);
            return time.AddTicks(interval);
        }

        /// <summary>
        /// Handles frames that carry one embedded header line before the IR pixels: the header is
        /// decoded, the calibration range for its range index is attached, IR pixel rows are
        /// extracted, and the bytes after the IR block become a visible frame in Fusion mode.
        /// </summary>
        public void FramePusher(object sender, UInt32 frameNumber, Selmetra.Thermography.GigE.GigEVision_Utils.CompleteFrame frame)
        {
            try
            {
                int bytesRead = 0;
                Streaming.StreamingHeaderHandler.StreamingHeader headerStuct = null;
                Streaming.StreamingHeaderHandler.GigEFrameBlobToHeader(frame, out headerStuct, out bytesRead);
                // Buffers that are missing or under 2000 bytes are ignored. The range lookup just
                // below throws when CurrentRange is past the end of calRangesInfo or no
                // calibration is loaded, and the catch then drops the frame.
                if (frame.Frame == null || frame.Frame.Length < 2000)
                    return;

                // Assign Cal Range Info instance to the header
                headerStuct.CalibrationRangeInfo = _calData.calRangesInfo[(int)headerStuct.CurrentRange];
                // A header without visible dimensions gets 640 by 480 before the frame objects are
                // built.
                if (headerStuct.VisWidth == 0)
                {
                    headerStuct.VisWidth = 640;
                    headerStuct.VisHeight = 480;
                }

                // Parse IR pixels and push them out
                ushort[][] irPixelData = new ushort[_cameraNativeResolution.Height][];
                // One row per native line, each as long as the native width, e.g. 240 rows of 320.
                // While _cameraNativeResolution is still (-1,-1) the allocation above throws and
                // the frame is dropped before _localFrame is stored; LoadCameraCharacteristics
                // sets an assumed 320 by 240 after a failed attempt so later frames get past this
                // point.
                for (int i = 0; i < _cameraNativeResolution.Height; i++)
                    irPixelData[i] = new ushort[_cameraNativeResolution.Width];

                // Only the first frame that gets this far is kept; GetCurrentResolutionRangeFPS
                // reads the real resolution from its header.
                if (_localFrame == null)
                    _localFrame = frame.Frame;

                // Pixel parsing fails, and nothing is raised, when the frame is shorter than one
                // header line plus the full pixel block.
                if (GetIRPixelArray(frame.Frame, ref irPixelData))
                {
                    if (IRImageReceived != null)
                    {
                        VisibleDataFrame_Streaming visFrame = null;
                        IRDataFrame_Streaming irFrame = null;

                        // The IR frame is built before the visible one, and both are built before
                        // either event fires.
                        irFrame = IRDataFrame_Streaming.New((int)frameNumber, frame.TimeStamp, headerStuct, irPixelData);
                        // Visible bytes are extracted only in Fusion mode with a visible
                        // subscriber; headerLines 1 makes ConvertBuffToVL skip the embedded header
                        // line as well as the IR block.
                        if (VisibleImageReceived != null && (CurrentStreamMode == StreamMode.Fusion))
                        {
                            byte[] result = null;
                            if (ConvertBuffToVL(frame.Frame, out result, 1))
                                visFrame = VisibleDataFrame_Streaming.New((int)frameNumber, frame.TimeStamp, headerStuct, result);
                        }
                        if (irFrame != null)
                        {
                            // Only a width change replaces _mostRecentFrameSize, which Subwindow
                            // returns; after the Subwindow setter resets it to (-1,-1), the next
                            // frame refills it.
                            if (_mostRecentFrameSize.Width != irFrame.IRDataWidth)
                                _mostRecentFrameSize = new Size(irFrame.IRDataWidth, irFrame.IRDataHeight);
                            // Events carry StreamMode.IrOnly or VisibleLightOnly to say which part
                            // they hold, whatever the current stream mode is.
                            IRImageReceived(this, (int)frameNumber, StreamMode.IrOnly, irFrame);
                        }
                        if (visFrame != null)
                        {
                            VisibleImageReceived(this, (int)frameNumber, StreamMode.VisibleLightOnly, visFrame);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
            }
        }

        //Bug3852
        public void FramePusher_prov(object sender, UInt32 frameNumber, Selmetra.Thermography.GigE.GigEVision_Utils.CompleteFrame frame)
        {
            try
            {
                Streaming.StreamingHeaderHandler.StreamingHeader headerStuct = null;

                // Frames here have no embedded header line: the header comes from
                // ParseHeader_prov, which fills missing fields from cached values, and pixels
                // start at byte 0.
                if (frame.Frame == null || frame.Frame.Length < 2000)
                    return;

                // A false result, e.g. from a range index past calRangesInfo or a model name
                // without digits, drops the frame.
                if (ParseHeader_prov(out headerStuct, frame, frame.TimeStamp) == false)
                    return;

                // Parse IR pixels and push them out
                ushort[][] irPixelData = new ushort[headerStuct.IrHeight][];
                // Sized from the header rather than from the cached resolution, so the rows follow
                // whatever size the header reports.
                for (int i = 0; i < headerStuct.IrHeight; i++)
                    irPixelData[i] = new ushort[headerStuct.IrWidth];

                // The first frame fixes _cameraNativeResolution from its header and ends the wait
                // in LoadCameraCharacteristics_prov.
                if (_localFrame_prov == null)
                {
                    _localFrame_prov = frame;
                    _cameraNativeResolution = new Size((int)headerStuct.IrWidth, (int)headerStuct.IrHeight);
                }

                // Without an IR subscriber no pixels are parsed and no visible frame is raised
                // either.
                if (IRImageReceived != null)
                {
                    // Failure here, e.g. a buffer shorter than rows times row length times 2
                    // bytes, drops the frame.
                    if (GetIRPixelArray_prov(frame.Frame, ref irPixelData))
                    {
                        // Unlike FramePusher, the IR event is raised before the visible bytes are
                        // extracted.
                        IRDataFrame_Streaming irFrame = IRDataFrame_Streaming.New((int)frameNumber, frame.TimeStamp, headerStuct, irPixelData);
                        IRImageReceived(this, (int)frameNumber, StreamMode.IrOnly, irFrame);

                        if (VisibleImageReceived != null && (CurrentStreamMode == StreamMode.Fusion))
                        {
                            byte[] result = null;
                            // headerLines 0 matches this layout: the visible bytes start right
                            // after the IR block.
                            if (ConvertBuffToVL(frame.Frame, out result, 0))
                            {
                                VisibleDataFrame_Streaming visFrame = VisibleDataFrame_Streaming.New((int)frameNumber, frame.TimeStamp, headerStuct, result);
                                VisibleImageReceived(this, (int)frameNumber, StreamMode.VisibleLightOnly, visFrame);
                            }
                        }
                    }
                }
            }
            catch (Exception E)
            {

            }
        }

        /// <summary>
        /// Copies every byte after the IR block into a new visible-light buffer. The block size
        /// comes from the native resolution plus headerLines extra rows at 2 bytes a pixel: for 320
        /// by 240 with one header line it is 320 × 241 × 2 = 154,240 bytes, so a 200,000-byte frame
        /// yields 45,760 visible bytes. A shorter frame returns false; one exactly that long
        /// returns true with an empty buffer.
        /// </summary>
        bool ConvertBuffToVL(byte[] frame, out byte[] result, int headerLines)
        {
            result = null;
            try
            {
                int visWidth = _cameraNativeResolution.Width;
                int visHeight = _cameraNativeResolution.Height;
                int irBufSize = visWidth * (visHeight + headerLines) * 2;
                if (frame.Length < irBufSize)
                    return false;

                result = new byte[frame.Length - irBufSize];
                System.Buffer.BlockCopy(frame, irBufSize, result, 0, result.Length);
                return true;
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// for ported TiRSE set only
        /// </summary>
        /// <param name="frame">can be one row longer than needed due to embedded header</param>
        /// <param name="result"></param>
        /// <returns></returns>
        bool GetIRPixelArray(byte[] frame, ref UInt16[,] result)
        {
            try
            {
                int width = result.GetLength(1);
                int height = result.GetLength(0);
                int i = height * 2;
                for (int x = 0; x < width; x++)
                {
                    for (int y = 0; y < height; y++)
                    {
                        result[y, x] = (UInt16)(frame[i] + (frame[i + 1] << 8));
                        i += 2;
                    }
                }
                return true;
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// for Th32x and TiR32x OEM models
        /// </summary>
        /// <param name="frame"></param>
        /// <param name="result"></param>
        /// <returns></returns>
        unsafe bool GetIRPixelArray(byte[] frame, ref UInt16[][] result)
        {
            try
            {
                // Here width holds the row count and height the length of a row, matching
                // FramePusher's array of native-height rows. i starts one row of 16-bit pixels in,
                // skipping the embedded header line: with 320-pixel rows it starts at byte 640.
                int width = result.GetLength(0);
                int height = result[0].GetLength(0);
                int i = height * 2;
                // Fixed pointers are not bounds-checked, so a frame shorter than the header line
                // and the buffer is refused like an index error in the other versions.
                if (frame.Length < i + width * height * 2)
                    return false;

                // Pinning the frame and each row lets the loop index raw pointers; the length
                // check above keeps every read inside the frame.
                fixed (byte* pFrame = frame)
                {
                    for (int y = 0; y < width; y++)
                    {
                        // Each row of the jagged array is a separate array, so it is pinned on its
                        // own.
                        fixed (ushort* pix = result[y])
                        {
                            for (int x = 0; x < height; x++)
                            {
                                // Pixels are little-endian 16-bit values: bytes 0x34, 0x12 become
                                // 0x1234.
                                pix[x] = (UInt16)(pFrame[i] + (pFrame[i + 1] << 8));
                                i += 2; // byte2pix
                            }
                        }
                    }
                }
                return true;
            }
            catch
            {
                return false;
            }
        }

        //Bug3852
        bool GetIRPixelArray_prov(byte[] frame, ref UInt16[,] result)
        {
            try
            {
                int width = result.GetLength(1);
                int height = result.GetLength(0);
                int i = 0;
                for (int x = 0; x < width; x++)
                {
                    for (int y = 0; y < height; y++)
                    {
                        result[y, x] = (UInt16)(frame[i] + (frame[i + 1] << 8));
                        i += 2;
                    }
                }
                return true;
            }
            catch
            {
                return false;
            }
        }

        bool GetIRPixelArray_prov(byte[] frame, ref UInt16[][] result)
        {
            try
            {
                // As in the other reader, width is the row count and height the row length; no
                // header line is skipped, and an index past the frame ends in the catch with
                // false, with the rows before it already filled.
                var width = result.GetLength(0);
                var height = result[0].GetLength(0);
                var i = 0;
                for (int y = 0; y < width; y++)
                {
                    for (int x = 0; x < height; x++)
                    {
                        result[y][x] = (UInt16)(frame[i] + (frame[i + 1] << 8));
                        i += 2;
                    }
                }
                return true;
            }
            catch
            {
                return false;
            }
        }

        //Bug3852
        public bool ParseHeader_prov(out Streaming.StreamingHeaderHandler.StreamingHeader header, Selmetra.Thermography.GigE.GigEVision_Utils.CompleteFrame frame, DateTime timestamp)
        {
            // The decoder's return value is ignored; whatever it filled in is then overwritten or
            // completed below.
            int bytesRead = 0;
            Streaming.StreamingHeaderHandler.GigEFrameBlobToHeader(frame, out header, out bytesRead);

            try
            {
                //Fake header manually after decode since Prov TI doesn't support it

                if (_provFrameRate > 0)
                    header.FrameRate = (ushort)_provFrameRate;
                else
                    header.FrameRate = 9;

                // When the decoded header has no IR width, the size comes from
                // _cameraNativeResolution and range and frame rate from the cached fields,
                // replacing the frame rate set just above; the visible size is written as width
                // 480, height 640.
                if (header.IrWidth <= 0)
                {
                    header.IrWidth = (ushort)_cameraNativeResolution.Width;
                    header.IrHeight = (ushort)_cameraNativeResolution.Height;
                    header.VisWidth = 480; 
                    header.VisHeight = 640;
                    header.CurrentRange = (ushort)_currentRange;
                    header.FrameRate = (ushort)_currentFPS;
                }

                // Identity fields are set the same way on every frame: the streaming family, the
                // number taken from the model name, the camera serial and fixed lens text.
                header.CameraFamily = TI_FAMILY.TI_FAMILY_STREAMING;
                header.ModelNumber = ModelNumber;
                header.CameraName = CurrentConnectedDevice.Device.CameraSerial;
                header.LensName = "selmetra ti";
                header.LensSpec = "selmetra ti";
                header.LensSerialNumber = "selmetra ti";
                // The device's reported range becomes the current one, so CurrentRangeInfo's
                // lookup follows the camera; an index past calRangesInfo throws and the frame is
                // dropped.
                _currentRange = header.CurrentRange;
                header.CalibrationRangeInfo = _calData.calRangesInfo[(int)_currentRange];

                return true;
            }
            catch (Exception fe)
            {

            }
            return false;
        }

        /// <summary>
        /// Parses the first run of digits in the model name: "X640" gives 640 and "AB12CD34" gives
        /// 12. A name without digits makes int.Parse throw, and a value above 65535 wraps in the
        /// cast.
        /// </summary>
        public ushort ModelNumber
        {
            get
            {
                return (ushort)int.Parse(System.Text.RegularExpressions.Regex.Match(_gevCamera.Device.DiscoveryInfo.ModelName, @"\d+").Value, System.Globalization.NumberFormatInfo.InvariantInfo);
            }
        }

        string _cameraName;
        /// <summary>
        /// Read from the model name on first use and then kept; Connect does not clear it.
        /// </summary>
        public string CameraName
        {
            get
            {
                if (_cameraName != null)
                    return _cameraName;

                _cameraName = _gevCamera.Device.DiscoveryInfo.ModelName;
                return _cameraName;
            }
        }

        string _ipAddress = string.Empty;
        /// <summary>
        /// (-1,-1) means the native size is not known yet; Open's loaders set it, and Subwindow,
        /// AvailableSubwindows, ConvertBuffToVL and FramePusher's row allocation read it.
        /// </summary>
        private Size _cameraNativeResolution = new System.Drawing.Size(-1,-1);
        /// <summary>
        /// Frame rate read from a _prov camera; 60 is used until LoadCameraCharacteristics_prov or
        /// RangeInfo asks the device, and a value of 0 or less makes ParseHeader_prov use 9.
        /// </summary>
        private int _provFrameRate = 60;
        private string _currentRangeInfoString = string.Empty;

        /// <summary>
        /// Works only while streaming: if no frame has been kept yet it waits 100 ms once, then
        /// decodes the kept frame's header and copies resolution, frame rate and range into the
        /// cached fields. It returns false when not streaming, when no frame arrived, or when the
        /// header can't be decoded.
        /// </summary>
        private bool GetCurrentResolutionRangeFPS()
        {
            if (_streamListener != null && IsStreaming)
            {
                try
                {
                    if (_localFrame == null)
                    {
                        System.Threading.Thread.Sleep(100);
                        if (_localFrame == null)
                            return false;
                    }

                    Streaming.StreamingHeaderHandler.StreamingHeader headerStuct = null;
                    int bytesRead = 0;
                    // The kept bytes are wrapped in a new CompleteFrame, stamped with the current
                    // time, so the same header decoder as FramePusher can read them.
                    GigEVision_Utils.CompleteFrame frame = new GigEVision_Utils.CompleteFrame();
                    frame.TimeStamp = DateTime.Now;
                    frame.Frame = _localFrame;

                    if (Streaming.StreamingHeaderHandler.GigEFrameBlobToHeader(frame, out headerStuct, out bytesRead))
                    {
                        _cameraNativeResolution.Width = (int)headerStuct.IrWidth;
                        _cameraNativeResolution.Height = (int)headerStuct.IrHeight;
                        _currentFPS = headerStuct.FrameRate;
                        _currentRange = headerStuct.CurrentRange;
                        return true;
                    }
                }
                catch (Exception fe) { }
            }
            return false;
        }

        private void LoadCameraCharacteristics()
        {
            // Up to 10 attempts; after each failure the fields are set to 320 by 240, range 0 and
            // 9 fps. When an attempt finds no kept frame because FramePusher can't allocate rows
            // from (-1,-1), the assumed size lets later frames be kept, and the next attempt
            // overwrites the assumption with the header's values. If every attempt fails, the
            // assumed values stay.
            int retries = 10;
            while (GetCurrentResolutionRangeFPS() == false && retries > 0)
            {
                retries--;
                _cameraNativeResolution = new Size(320, 240);			// assume
                _currentRange = 0;
                _currentFPS = 9;
            }

            // Calibration is fetched again, with up to three attempts, only when Connect failed to
            // get it.
            if (_calData == null)
            {
                retries = 2;
                while (GetCalData() == false && retries-- > 0)
                {
                } 
            }

            // Reading RangeInfo builds and caches the range list from the resolution and frame
            // rate found above; later changes to those fields do not rebuild it.
            if (RangeInfo != null)
            {
                var dummy = this.CurrentRangeInfo;
                Dump(RangeInfo);
            }
        }

        //Bug3852
        private void LoadCameraCharacteristics_prov()
        {
            // Waits up to about one second, in 100 ms steps, for FramePusher_prov to store a first
            // frame, and goes on even if none arrives.
            int retries = 10;
            while (_localFrame_prov == null && retries > 0)
            {
                retries--;
                System.Threading.Thread.Sleep(100);
            }

            // The frame rate is asked from the control listener; only a positive answer replaces
            // _currentFPS, while ParseHeader_prov reads _provFrameRate itself.
            _provFrameRate = _controlListener.GetREDataRate();

           
            if (_provFrameRate > 0)
                _currentFPS = (uint)_provFrameRate;

            if (_calData == null)
            {
                retries = 2;
                while (GetCalData_prov() == false && retries-- > 0)
                {
                }
            }
        }

        private void Dump(List<CalibrationRangeInfo_Interface> rangeInfo)
        {
            foreach (var c in rangeInfo)
            {
            }
        }

        public Streaming.StreamingDevice SelfIdentify()
        {
            return StreamingDevice.GigE;
        }

        /// <summary>
        /// Sets the halt flag, throws away queued commands, waits for the command thread to end,
        /// then disconnects. Returns false only if something in that sequence throws.
        /// </summary>
        public bool Close()
        {
            try
            {
                _processingHaltRequested = true;
                CameraCommand junk = null;
                // Pending commands are discarded rather than run, so a command queued just before
                // Close never executes.
                while (_cameraCommandQueue.TryDequeue(out junk)) { }

                if (_thread_CameraControl != null)
                {
                    int i = 5;
                    // The loop notices the flag only between commands, so this waits up to 5 × 100
                    // ms for a running command to finish, then Join gives 100 ms more before the
                    // thread is aborted.
                    while (_thread_CameraControl != null && i-- > 0 && _thread_CameraControl.IsAlive)
                        System.Threading.Thread.Sleep(100);
                    if (_thread_CameraControl != null)
                    {
                        if (!_thread_CameraControl.Join(100))
                            _thread_CameraControl.Abort();
                        _thread_CameraControl = null;
                    }
                }
                Disconnect();
                return true;
            }
            catch { }
            return false;
        }

        public void Dispose()
        {
            _processingHaltRequested = true;
            this.Close();
        }

        /// <summary>
        /// The device currently connected, if this engine level object is connected. Null otherwise.
        /// </summary>
        public GEVCamera CurrentConnectedGEVCamera
        {
            get { return _gevCamera; }
        }
        #endregion

        private uint _droppedFrames = 0;

        #region Camera calibration and characteristics
        /// <summary>
        /// Parsed calibration, replaced as a whole only by a successful GetCalData or
        /// GetCalData_prov; the frame handlers, ParseHeader_prov and RangeInfo index its
        /// calRangesInfo by range number.
        /// </summary>
        private ProtocolBuffers.CALIBRATION_DATA_VGPB _calData;
        /// <summary>
        /// Index of the active calibration range, 0-based; taken from frame headers and used to
        /// pick both a header's range info and CurrentRangeInfo.
        /// </summary>
        private uint _currentRange = 0;
        private uint _currentFPS = 9;
        /// <summary>
        /// Built lazily by RangeInfo and then kept for the life of the object.
        /// </summary>
        private List<CalibrationRangeInfo_Interface> _rangeInfo;
        /// <summary>
        /// Created in Open after a successful Connect; GetCameraInfo returns null until then.
        /// </summary>
        private CameraInfo _camInfo;
        /// <summary>
        /// Both arguments are ignored; the same cached object is returned each time.
        /// </summary>
        public CameraInfo_Interface GetCameraInfo(string cameraIpAddress = null, Action<String> writeLine = null)
        {
            return _camInfo;
        }

        /// <summary>
        /// CalibrationRangeInfo_Interface objects describing each calibration range
        /// camera supports
        /// </summary>
        public List<CalibrationRangeInfo_Interface> RangeInfo
        {
            get
            {
                // The list is built once, only after calibration data exists; until then the
                // getter returns null and tries again on the next read.
                if (_rangeInfo == null && _calData != null)
                {
                    // Models starting with "RSE" or "TV" get a fixed size by model prefix and
                    // refresh the frame rate from the device; every other model, including a _prov
                    // camera matched only by "INVALID", uses the native resolution read from
                    // frames.
                    if (_gevCamera.Device.DiscoveryInfo.ModelName.ToUpper().StartsWith("RSE") || 
                        _gevCamera.Device.DiscoveryInfo.ModelName.ToUpper().StartsWith("TV"))
                    {
                        _provFrameRate = _controlListener.GetREDataRate();
                        if (_provFrameRate > 0)
                            _currentFPS = (uint)_provFrameRate;

                        // E.g. "TV46..." gives 640 by 480 and "RSE300..." gives 320 by 240. A RSE
                        // or TV name matching none of the four prefixes leaves the list null, so
                        // it is retried on the next read.
                        if (_gevCamera.Device.DiscoveryInfo.ModelName.ToUpper().StartsWith("RSE600") || 
                            _gevCamera.Device.DiscoveryInfo.ModelName.ToUpper().StartsWith("TV46"))
                        {
                            _rangeInfo = Streaming_CalibrationRangeInfo.Load(new Size(640, 480), _currentFPS, _calData);
                        }
                        else if (_gevCamera.Device.DiscoveryInfo.ModelName.ToUpper().StartsWith("RSE300") || 
                            _gevCamera.Device.DiscoveryInfo.ModelName.ToUpper().StartsWith("TV43"))
                        {
                            _rangeInfo = Streaming_CalibrationRangeInfo.Load(new Size(320, 240), _currentFPS, _calData);
                        }
                    }
                    else
                    {
                        _rangeInfo = Streaming_CalibrationRangeInfo.Load(_cameraNativeResolution, _currentFPS, _calData);
                    }
                }
                return _rangeInfo;
            }
        }

        /// <summary>
        /// An array of modes supported by this camera (e.g. IrOnly, Fusion ...). Empty, if not available
        /// </summary>
        public StreamMode[] SupportedStreamModes
        {
            get
            {
                List<StreamMode> lstStreamModes = new List<StreamMode>();
                switch (CameraInfo.IRCameraFamily)
                {
                    case IR_CAMERA_FAMILY.TR32Family:
                        lstStreamModes.Add(StreamMode.IrOnly);
                        break;
                    case IR_CAMERA_FAMILY.TI_GEMINI:
                    case IR_CAMERA_FAMILY.JupiterFamily:
                        lstStreamModes.Add(StreamMode.IrOnly);
                        lstStreamModes.Add(StreamMode.Fusion);
                        break;
                }
                return lstStreamModes.ToArray();
            }
        }

        /// <summary>
        /// Reads the standard calibration blob: four Int32 header fields, of which only the range
        /// count and the per-range byte count are checked, then for each range six floats, a curve
        /// count, that many five-float curves, and padding up to 11 curves. The parsed ranges
        /// replace _calData only when the whole blob reads without error.
        /// </summary>
        private bool GetCalData()
        {
            // The previous calibration is remembered so that a failed parse leaves it in place.
            CALIBRATION_DATA_VGPB backupCalData = null;
            if (_calData != null)
                backupCalData = _calData;

            try
            {
                byte[] calData;
                if (CalDataFromDevice(out calData) == false)
                    return false;

                using (var cms = new System.IO.MemoryStream(calData)) // prefix with a 4-byte length field
                using (var reader = new System.IO.BinaryReader(cms))
                {
                    // The date fields get today's local date; no date is read from this blob.
                    CALIBRATION_DATA_VGPB cal = new CALIBRATION_DATA_VGPB();
                    cal.cameraCalibrationDate = new CALIBRATION_DATE();
                    cal.cameraCalibrationDate.calibrationYear4Digits = DateTime.Now.Year;
                    cal.cameraCalibrationDate.calibrationMonth = (int)DateTime.Now.Month;
                    cal.cameraCalibrationDate.calibrationDay = (int)DateTime.Now.Day;
                    cal.cameraCalibrationDate.calibrationRun = 1;

                    int byteCalWithProto = reader.ReadInt32();
                    int byteCalProto = reader.ReadInt32();
                    int numRanges = reader.ReadInt32();
                    int byteCal = reader.ReadInt32();

                    // Example: 3 ranges of 248 bytes each passes; 150 ranges, or a per-range size
                    // of 5 or 4000, returns false. A zero or negative range count passes and
                    // yields an empty range list.
                    if ((NumRangesMax < numRanges) || (byteCal < SingleRangeMinSize) || (byteCal > SingleRangeMaxSize))
                    {
                        return false; // Unlikely. Quick-fail for RSE600 wifi issue
                    }

                    for (int r = 0; r < numRanges; r++)
                    {
                        CALIBRATION_RANGE_INFO_VGPB ri = new CALIBRATION_RANGE_INFO_VGPB();
                        ri.calRangeIndex = (int)r;
                        ri.maxCalRangeIndex = numRanges - 1;	// 0-based
                        ri.calRangeMinTempC = reader.ReadSingle();
                        ri.calRangeMaxTempC = reader.ReadSingle();
                        ri.minDisplayableTempC = reader.ReadSingle();  // normally the C++ impl takes 3rd_value = Min (first_value, second_value)
                        // A range whose minimum is above 0 °C gets a displayable minimum of 0 in
                        // place of the stored value; e.g. a 100 to 650 °C range displays from 0.
                        if (ri.calRangeMinTempC > 0.0f)
                        {
                            ri.minDisplayableTempC = 0.0f;
                        }
                        ri.maxDisplayableTempC = reader.ReadSingle();
                        ri.minManualPaletteSpanDegreesC = reader.ReadSingle();
                        ri.minAutoPaletteSpanDegreesC = reader.ReadSingle();

                        // Each range stores 11 curve slots of 5 floats; the count says how many
                        // are live and the rest are skipped, so a range takes 6 × 4 + 4 + 11 × 20
                        // = 248 bytes.
                        uint uinverseCurveCount = reader.ReadUInt32();
                        for (uint i = 0; i < uinverseCurveCount; i++)
                        {
                            GEMINI_UINVERSE_CURVE_DESCRIPTOR_VGPB ucd = new GEMINI_UINVERSE_CURVE_DESCRIPTOR_VGPB();
                            ucd.U0 = reader.ReadSingle();
                            ucd.U1 = reader.ReadSingle();
                            ucd.U2 = reader.ReadSingle();

                            ucd.startTempC = reader.ReadSingle();
                            ucd.endTempC = reader.ReadSingle();

                            ri.geminiUInverseCurves.Add(ucd);
                        }
                        const int MaxUindexCount = 11;
                        const int NumDoublesPerUData = 5;
                        // With 3 live curves this skips (11 − 3) × 5 = 40 floats, 160 bytes. A
                        // count above 11 makes the difference negative, the uint cast wraps it to
                        // a huge value, and reading runs off the buffer into the catch, so the
                        // parse fails.
                        uint numUCurvesLeftToRead = (uint)(MaxUindexCount - uinverseCurveCount) * NumDoublesPerUData;
                        while (numUCurvesLeftToRead-- > 0)
                        {
                            reader.ReadSingle();	// skip over the old-style U-curve data that is no longer in use
                        }
                        cal.calRangesInfo.Add(ri);
                    }

                    // Assigned only after every range has been read, so readers never see a partly
                    // built calibration.
                    _calData = cal;
                    return true;
                }
            }
            catch (Exception)
            {
                if (backupCalData != null)
                    _calData = backupCalData;
                return false;
            }
        }

        //Provisional impl
        private bool GetCalData_prov()
        {
            // Reads the _prov calibration blob: a tag word that must match, a range count of at
            // most 10, an ignored word, a packed calibration date, then ranges in the same layout
            // as GetCalData.
            CALIBRATION_DATA_VGPB backupCalData = null;
            if (_calData != null)
                backupCalData = _calData;

            try
            {
                byte[] calData;

                if (CalDataFromDevice(out calData) == false)
                    return false;

                using (var cms = new System.IO.MemoryStream(calData)) // prefix with a 4-byte length field
                using (var reader = new System.IO.BinaryReader(cms))
                {
                    CALIBRATION_DATA_VGPB cal = new CALIBRATION_DATA_VGPB();
                    cal.cameraCalibrationDate = new CALIBRATION_DATE();
                    cal.cameraCalibrationDate.calibrationYear4Digits = DateTime.Now.Year;
                    cal.cameraCalibrationDate.calibrationMonth = (int)DateTime.Now.Month;
                    cal.cameraCalibrationDate.calibrationDay = (int)DateTime.Now.Day;
                    cal.cameraCalibrationDate.calibrationRun = 1;

                    // The blob's first Int32 must equal this hex tag, parsed in base 16; any other
                    // value returns false before anything else is read.
                    String[] calDataTag = { "0x52696d01" };
                    int hdr = reader.ReadInt32();
                    bool isHdrValid = false;
                    foreach (var iHdr in calDataTag)
                    {
                        if (hdr == Convert.ToInt32(iHdr, 16))
                        {
                            isHdrValid = true;
                            break;
                        }
                    }
                    if (!isHdrValid)
                    {
                        return false;
                    }

                    int numRanges = reader.ReadInt32();
                    int dummyValue = reader.ReadInt32();    // Read some data we at selmetra don't care about

                    // More than 10 ranges rejects the blob; unlike GetCalData there is no
                    // per-range size check.
                    if (10 < numRanges) {  // Unlikely. Quick-fail
                        return false;
                    }

                    // The arguments pick the same positions and widths CalibrationDateUnion masks:
                    // year offset from 2000 in bits 11–15, month in 7–10, day in 2–6 and run in
                    // 0–1.
                    UInt32 provCalDate = (UInt32)reader.ReadInt32();
                    cal.cameraCalibrationDate.calibrationYear4Digits = 2000
                        + (int)Bit.Get(provCalDate, 11, 5);
                    cal.cameraCalibrationDate.calibrationMonth = (int)Bit.Get(provCalDate, 7, 4);
                    cal.cameraCalibrationDate.calibrationDay = (int)Bit.Get(provCalDate, 2, 5);
                    cal.cameraCalibrationDate.calibrationRun = (int)Bit.Get(provCalDate, 0, 2);

                    for (int calDataIndex = 0; calDataIndex < numRanges; calDataIndex++)
                    {
                        CALIBRATION_RANGE_INFO_VGPB ri = new CALIBRATION_RANGE_INFO_VGPB();
                        ri.calRangeIndex = (int)calDataIndex;
                        ri.maxCalRangeIndex = numRanges - 1;	// 0-based
                        ri.calRangeMinTempC = reader.ReadSingle();
                        ri.calRangeMaxTempC = reader.ReadSingle();
                        ri.minDisplayableTempC = reader.ReadSingle();  // normally the C++ impl takes 3rd_value = Min (first_value, second_value)
                        if (ri.calRangeMinTempC > 0.0f)
                        {
                            ri.minDisplayableTempC = 0.0f;
                        }
                        ri.maxDisplayableTempC = reader.ReadSingle();
                        ri.minManualPaletteSpanDegreesC = reader.ReadSingle();
                        ri.minAutoPaletteSpanDegreesC = reader.ReadSingle();

                        uint uinverseCurveCount = reader.ReadUInt32();
                        for (uint i = 0; i < uinverseCurveCount; i++)
                        {
                            GEMINI_UINVERSE_CURVE_DESCRIPTOR_VGPB ucd = new GEMINI_UINVERSE_CURVE_DESCRIPTOR_VGPB();
                            ucd.U0 = reader.ReadSingle();
                            ucd.U1 = reader.ReadSingle();
                            ucd.U2 = reader.ReadSingle();

                            ucd.startTempC = reader.ReadSingle();
                            ucd.endTempC = reader.ReadSingle();

                            ri.geminiUInverseCurves.Add(ucd);
                        }
                        const int MaxUindexCount = 11;
                        const int NumDoublesPerUData = 5;
                        uint numUCurvesLeftToRead = (uint)(MaxUindexCount - uinverseCurveCount) * NumDoublesPerUData;
                        while (numUCurvesLeftToRead-- > 0)
                        {
                            reader.ReadSingle();	// skip over the old-style U-curve data that is no longer in use
                        }
                        cal.calRangesInfo.Add(ri);
                    }

                    _calData = cal;
                    return true;
                }
            }
            catch (Exception)
            {
                if (backupCalData != null)
                    _calData = backupCalData;
                return false;
            }
        }

        /// <summary>
        /// Get or Set the subwindow size. Gets or sets an array of subwindow sizes. Board model dependent.
        /// </summary>
        public System.Drawing.Size Subwindow
        {
            // An unknown size (width 0 or less) is replaced by the first available subwindow,
            // which is the native resolution.
            get
            {
                if (_mostRecentFrameSize.Width <= 0)
                    _mostRecentFrameSize = AvailableSubwindows.First();
                return _mostRecentFrameSize;
            }
            // A different size stops streaming, sends either the restore-native or the
            // halve-resolution command, and restarts, blocking the caller for about 800 ms in
            // sleeps. Any size other than the native one selects halving, even one such as (100,
            // 100).
            set
            {
                if ((value.Width != _mostRecentFrameSize.Width) || (value.Height != _mostRecentFrameSize.Height))
                {
                    StopStreaming();
                    Thread.Sleep(100);
                    if (value.Width == _cameraNativeResolution.Width && value.Height == _cameraNativeResolution.Height)
                        ExecuteGigEControlCommand(GigEVision_ControlChannelListener.ControlCommands.RestoreNativeDataResolution);
                    else
                        ExecuteGigEControlCommand(GigEVision_ControlChannelListener.ControlCommands.ReduceDataResolutionBy2);
                    Thread.Sleep(500);
                    StartStreaming();
                    Thread.Sleep(200);
                    _mostRecentFrameSize = new Size(-1, -1); // to cause _mostRecentFrameSize = AvailableSubwindows.First(); on next Subwindow get request
                }
            }
        }

        /// <summary>
        /// Filled on the first read of AvailableSubwindows from _cameraNativeResolution and never
        /// recomputed; read before the size is known, it keeps (-1,-1).
        /// </summary>
        Size[] _SubwindowSizesList;

        /// <summary>
        /// Get the list of available subwindow sizes. Board model dependent.
        /// </summary>
        public IEnumerable<Size> AvailableSubwindows
        {
            get
            {
                if (_SubwindowSizesList == null)
                {
                    // _prov cameras offer native and half size, e.g. 640 by 480 and 320 by 240,
                    // with integer division rounding odd sizes down; other cameras list only the
                    // native size.
                    if (_provCam)
                    {
                        _SubwindowSizesList = new Size[2];
                        _SubwindowSizesList[0] = _cameraNativeResolution;
                        _SubwindowSizesList[1] = new Size(_cameraNativeResolution.Width / 2, _cameraNativeResolution.Height / 2);
                    }
                    else
                    {
                        _SubwindowSizesList = new Size[1];
                        _SubwindowSizesList[0] = _cameraNativeResolution;
                    }
                }
                return _SubwindowSizesList;
            }
        }
        #endregion

		/// <summary>
		/// (-1,-1) means no frame size is known; FramePusher sets it from IR frames when the width
		/// changes, and the Subwindow setter resets it after a resolution change.
		/// </summary>
		Size _mostRecentFrameSize = new Size(-1, -1); //bugfix for #297

        /// <summary>
        /// Set only by the CurrentRangeInfo setter; once set, the getter returns it and no longer
        /// follows _currentRange from frame headers.
        /// </summary>
        private CalibrationRangeInfo_Interface _currentRangeInfo = null;
        public CalibrationRangeInfo_Interface CurrentRangeInfo
        {
            get
            {
                if (_currentRangeInfo != null)
                    return _currentRangeInfo;
                CalibrationRangeInfo_Interface retVal = null;
                try
                {
                    // Otherwise the list entry at _currentRange is used; an index past the list
                    // throws into the catch and null is returned, while FirstOrDefault is used
                    // only when that entry is null.
                    if (RangeInfo != null)
                    {
                        retVal = RangeInfo[(int)_currentRange];
                        if (retVal == null)
                            retVal = RangeInfo.FirstOrDefault();
                    }
                }
                catch (Exception fe)
                {
                }
                return retVal;
            }
            set
            {
                // _prov cameras map range index 0, 1, 2 and 9 to control commands 1, 2, 3 and 9
                // through SetCalibrationRange, which restarts streaming; any other index sends
                // nothing.
                if (_provCam)
                {
                    switch (value.CalibRangeIndex)
                    {
                        case 0:
                            SetCalibrationRange(1);
                            break;
                        case 1:
                            SetCalibrationRange(2);
                            break;
                        case 2:
                            SetCalibrationRange(3);
                            break;
                        case 9:
                            SetCalibrationRange(9);
                            break;
                    }
                }
                else
                {
                    // Other cameras get an HTTP request to the device IP with the index lowered by
                    // one: CalibRangeIndex 2 sends "SET RANGE 1" with the spaces URL-encoded. The
                    // request is fire-and-forget and FinishWebRequest completes it.
                    try
                    {
                        string url = "http://";
                        string ip = this.CurrentConnectedGEVCamera.Device.DiscoveryInfo.DeviceIP;
                        string calRange = "/engine/:SET%20RANGE%20";
                        var range = ((int)value.CalibRangeIndex - 1);
                        string httpURL = url + ip + calRange + range;
                        HttpWebRequest net = (HttpWebRequest)HttpWebRequest.Create(httpURL);
                        net.Method = "GET";
                        net.KeepAlive = true;
                        net.Timeout = 5000;
                        net.BeginGetResponse(new AsyncCallback(FinishWebRequest), net);
                    }
                    catch (Exception e) { }

                }
                // Cached whether or not a command was sent or accepted.
                _currentRangeInfo = value;
            }
        }

        /// <summary>
        /// Completes the asynchronous request and disposes the response; errors are ignored, so
        /// callers learn nothing of the outcome.
        /// </summary>
        private void FinishWebRequest(IAsyncResult result)
        {
            try
            {
                HttpWebRequest net = (HttpWebRequest)result.AsyncState;
                if (net != null)
                    using (var web = net.EndGetResponse(result)) { }
            }
            catch (Exception) { }
        }

        #region Stream Mode Setup

        StreamMode _currentStreamMode = StreamMode.IrOnly;

        #endregion

        #region EBT

        public EmissivityBGTempTransmission EBT
        {
            get { return this; }
        }

        /// <summary>
        /// Stored without range checks and read back only by GetEmissivity.
        /// </summary>
        double _emissivity = 1.0;

        /// <summary>
        /// Get emissivity coefficient.
        /// </summary>
        /// <returns>emissivity value, value between 0(1) and 1.0,</returns>
        public Double GetEmissivity()
        {
            return _emissivity;
        }

        /// <summary>
        /// Set the emissivity coefficient.
        /// </summary>
        /// <param name="newEmissivity">input emissivity value, from 0(1) to 1.0</param>
        /// <returns>emissivity value(value between 0(1) and 1.0),-1.0 if fail</returns>
        public Double SetEmissivity(Double newEmissivity)
        {
            _emissivity = newEmissivity;
            return _emissivity;
        }

        /// <summary>
        /// Kept in kelvin: 20 °C + 273.15 = 293.15 K by default.
        /// </summary>
        double _backgroundTempK = 20.0 + 273.15;
        /// <summary>
        /// Get background temperature.
        /// </summary>
        /// <param name="desiredTempUnits">temperature unit(TEMPERATURE_FAHRENHEIT,TEMPERATURE_CELSIUS,TEMPERATURE_KELVIN)</param>
        /// <returns>background temperature</returns>
        public Double GetBackgroundTemp(TemperatureUnit desiredTempUnits)
        {
            // Any unit other than Fahrenheit or Celsius gets the stored kelvin value.
            switch (desiredTempUnits)  //transform the format 
            {
                case TemperatureUnit.Fahrenheit:
                    return TemperatureMath.ConvertTemperatureUnits(_backgroundTempK, TemperatureUnit.Kelvin, TemperatureUnit.Fahrenheit);
                case TemperatureUnit.Celsius:
                    return TemperatureMath.ConvertTemperatureUnits(_backgroundTempK, TemperatureUnit.Kelvin, TemperatureUnit.Celsius);
                default:
                    return _backgroundTempK;
            }
        }
        /// <summary>
        /// Set background temperature value.
        /// </summary>
        /// <param name="newBgTemp">input background temperature value,-273ºC(0K,-459.4ºF) to 3000ºC(3273.15K,5432ºF)</param>
        /// <param name="newBgTempUnits">temperature unit(TEMPERATURE_FAHRENHEIT,TEMPERATURE_CELSIUS,TEMPERATURE_KELVIN)</param>
        /// <returns>background temperature value ,-1.0 if fail</returns>
        public Double SetBackgroundTemp(Double newBgTemp, TemperatureUnit newBgTempUnits)
        {
            // Any unit other than Fahrenheit or Celsius is taken as kelvin.
            switch (newBgTempUnits)  //transform the format 
            {
                case TemperatureUnit.Fahrenheit:
                    _backgroundTempK = TemperatureMath.ConvertTemperatureUnits(newBgTemp, TemperatureUnit.Fahrenheit, TemperatureUnit.Kelvin);
                    break;
                case TemperatureUnit.Celsius:
                    _backgroundTempK = TemperatureMath.ConvertTemperatureUnits(newBgTemp, TemperatureUnit.Celsius, TemperatureUnit.Kelvin);
                    break;
                default:
                    _backgroundTempK = newBgTemp;
                    break;
            }

            // The input is returned in the caller's unit, not the stored kelvin value:
            // SetBackgroundTemp(68, Fahrenheit) stores 293.15 K and returns 68.
            return newBgTemp;
        }

        /// <summary>
        /// Stored as given and read back only by GetTransmissionCorrectionCoefficient.
        /// </summary>
        float _transmission = 1.0f;
        /// <summary>
        /// Get transmission correction value.
        /// </summary>
        /// <returns>transmission correction value, 0.1 to 2.0,1.0 default, -1.0 if fail</returns>
        public float GetTransmissionCorrectionCoefficient()
        {
            return _transmission;
        }
        /// <summary>
        /// Set transmission correction coefficient.
        /// </summary>
        /// <param name="transmissionCorrectionCoeff">input transmission value, 0.1 to 2.0</param>
        /// <returns>transmission correction value, -1.0 if fail</returns>
        public float SetTransmissionCorrectionCoefficient(float transmissionCorrectionCoeff)
        {
            _transmission = transmissionCorrectionCoeff;
            return _transmission;
        }

        /// <summary>
        /// Get humidity percent value.
        /// </summary>
        /// <returns>humidity percent</returns>
        public int GetHumidityPercent()
        {
            // Not implemented
            return 0;
        }

        /// <summary>
        /// Set humidity percent value.
        /// </summary>
        /// <param name="humidityPercent">input humidity value, 10 to 90%</param>
        /// <returns>humidity percent value, ERROR if fail</returns>
        public int SetHumidityPercent(int humidityPercent)
        {
            // Not implemented
            return 0;
        }

        /// <summary>
        /// Get the spec object distance in meters.
        /// </summary>
        /// <returns>object distance in meters</returns>
        public int GetDistanceMeters()
        {
            // Not implemented
            return 0;
        }

        /// <summary>
        /// Set the spec object distance in meters.
        /// </summary>
        /// <param name="distanceMeters">input new object distance in meters</param>
        /// <returns>object distance, in meters</returns>
        public int SetDistanceMeters(int distanceMeters)
        {
            // Not implemented
            return 0;
        }

        /// <summary>
        /// Gets the humidity transmission value.
        /// </summary>
        /// <returns>humidity transmission value, -1.0 if fail</returns>
        public float GetHumidityTransmission()
        {
            // Not implemented
            return 1;
        }

        /// <summary>
        /// Get temperature value with assuming different emissivity .
        /// </summary>
        /// <param name="temperatureC">temperature value</param>
        /// <param name="origEmiss">input emissivity value, 0.1 to 1.0</param>
        /// <param name="origBGTemp">input background temperature value, -273 to 3000</param>
        /// <param name="origTransmission">input transmission correction value, 0.1 to 2.0</param>
        /// <param name="newEmiss">new assuming emissivity value</param>
        /// <param name="newBGTemp">new assuming background temperature value</param>
        /// <param name="newTransmission">new assuming transmission correction value</param>
        /// <returns>temperature value, -1.0 if fail</returns>
        public double GetTemperatureValueUnderDifferentAssumptions(double temperatureC, double origEmiss, double origBGTemp, double origTransmission, double newEmiss, double newBGTemp, double newTransmission)
        {
            // Not implemented
            return Double.NaN;
        }

        public double ConvertSensorValue2TempC(Int32 frameIndex, float sensorValue, float em, float bgTempC, float transmissionCoeff)
        {
            return Double.NaN;
        }

        public double ConvertTempC2SensorValue(Int32 frameIndex, float tempC, float em, float bgTempC, float transmissionCoeff)
        {
            return Double.NaN;
        }


        #endregion

        #region Image Rendering Implementations of region
        /// <summary>
        /// Image Rendering related functions and properties
        /// </summary>
        public IRImageRenderingInfo ImageRendering { get { return this; } }

        /// <summary>
        /// Markers (spot, box, ARL, etc) for the current image
        /// </summary>
        public MarkersCollection Markers { get { return null; } }

        /// <summary>
        /// information about the currently loaded image
        /// </summary>
        public CalibrationInfo CalInfo { get { return null; } }

        /// <summary>
        /// General information about the native image of the currently loaded image
        /// </summary>
        public IRImageInfo ImageInfo { get { return null; } }

        /// <summary>
        /// Camera info struct for the currently loaded image.
        /// If nothing loaded yet, returns null.
        /// </summary>
        public IRCameraInfo CameraInfo { get { return null; } }

        /// <summary>
        /// The palette for the current frame
        /// </summary>
        public IRPalette Palette { get { return null; } }

        /// <summary>
        /// The img timestamp, if available. Otherwise returns now
        /// </summary>
        public DateTime Timestamp { get { return DateTime.Now; } }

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
                //do nothing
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
                //do nothing
            }
        }


        /// <summary>
        /// Starts at 0xff, the top of the accepted 0–255 range.
        /// </summary>
        int _blendingLevel = 0xff;

        public int BlendingLevel
        {
            get
            {
                return _blendingLevel;
            }
            set
            {
                // Out-of-range values, e.g. 300 or -1, are ignored and the previous level stays.
                if (value < 256 && value >= 0)
                    _blendingLevel = value;
            }
        }

        public bool IsPIPModeSupported
        {
            get { return false; }
        }

        public bool IsPIPModeRequired
        {
            get { return false; }
        }

        public bool IsFSModeRequired
        {
            get { return false; }
        }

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
            get { return false; } 
        }

        public string ImageSharpeningModeSettings
        {
            get
            {
                return string.Empty;
            }
            set
            {
            }
        }
        #endregion

        #region region GUI remote implementations
        public Camera_RemoteControl_Interface RemoteControlInterface { get { return this; } }

        /// <summary>
        /// Queues a command for the camera control thread.
        /// </summary>
        /// <param name="cmdDelegate">Command to attempt</param>
        /// <returns>true if the command was queued</returns>
        public bool EnqueueCameraCommand(CameraCommand.CommandWithBoolParam cmdDelegate)
        {
            // A null delegate is refused with false. Queued commands run in order on the thread
            // the constructor started; Close discards any that haven't run.
            if (cmdDelegate != null)
            {
                CameraCommand cmd = new CameraCommand();
                cmd.cmdToRun = cmdDelegate;
                _cameraCommandQueue.Enqueue(cmd);
                return true;
            }
            return false;
        }
        #endregion


        /// <summary>
        /// A concurrent queue because callers enqueue from any thread while the command thread
        /// dequeues.
        /// </summary>
        private ConcurrentQueue<CameraCommand> _cameraCommandQueue = new ConcurrentQueue<CameraCommand>();
        /// <summary>
        /// Runs on the thread started by the constructor; an empty queue makes it sleep 50 ms
        /// before checking again, so an idle loop starts a new command within about that time.
        /// </summary>
        private void StartCameraControl_Async()
        {
            while (_processingHaltRequested == false)
            {
                CameraCommand cmdDelegate;
                // Commands run one at a time on this thread in queue order. An exception from a
                // command is swallowed, so later commands still run.
                if (_cameraCommandQueue.TryDequeue(out cmdDelegate))
                {
                    DateTime start = DateTime.Now;
                    try { cmdDelegate.cmdToRun(); }
                    catch (Exception) { }
                    TimeSpan ts = DateTime.Now - start;
                }
                else
                    System.Threading.Thread.Sleep(50);
            }
        }

        public double GetRangeFinderDistanceInMeters(bool forceNewReading)
        {
            return 0;
        }

        public double Autofocus(int focusingMode = 0)
        {
            return 0;
        }

        public FocusControlActions SupportedRemoteFocus
        {
            get
            {
                return FocusControlActions.LaserFocus | FocusControlActions.DirectSet;
            }
        }

        /// <summary>
        /// Focus in millimetres last sent through SetFocus; only non-_prov cameras report it from
        /// GetFocus.
        /// </summary>
        private int _focusValue = 1000; //Default near focus
        public int GetFocus()
        {
            // _prov cameras ask the control listener; without a listener the method returns 0.
            if (_provCam)
            {
                if (_controlListener != null)
                {
                    return _controlListener.GetFocus();
                }
            }
            else
                return _focusValue;
            return 0;
        }

        /// <summary>
        /// Sends the distance over HTTP as a big-endian IEEE float in hex, e.g. 1000 mm becomes
        /// 0x447A0000. It returns true and stores the value once the request is started, not when
        /// the camera confirms it.
        /// </summary>
        public bool SetFocus(uint mm)
        {
            bool retVal = false;
            string newFocusDistance = this.EncodeFloat((float)mm);
            DateTime start = DateTime.Now;
            if (this.ForceFocusUpdate_GeminiOrion(newFocusDistance))
            {
                retVal = true; 
                _focusValue = (int)mm;
            }
            TimeSpan ts = DateTime.Now - start;
            return retVal;
        }

        public bool SetFocus_GigEPath(uint mm)
        {
            bool retVal = false;
            DateTime start = DateTime.Now;
            // Goes through the control channel instead of HTTP and needs a connected listener.
            retVal = _controlListener.SetFocus(mm);
            TimeSpan ts = DateTime.Now - start;
            return retVal;
        }

        /// <summary>
        /// Response body shared between SendCameraCommand and FinishCameraRequest; the lock in
        /// SendCameraCommand keeps two commands from overwriting it.
        /// </summary>
        string _cameraCommandStringResult = String.Empty;
        /// <summary>
        /// Sends the specified command to the camera over HTTP and returns its response
        /// </summary>
        /// <param name="cmdString">Encoded command path to send</param>
        /// <param name="getValueResponse">true to return the returnString of the JSON response</param>
        /// <returns></returns>
        public string SendCameraCommand(string cmdString, bool getValueResponse)
        {
            // Sends a GET to the camera at _ipAddress and returns either the raw reply text or its
            // returnString field; every failure gives an empty string. Calls from several threads
            // run one at a time under the instance lock.
            string retVal = String.Empty;
            lock (this)
            {
                try
                {
                    string url = String.Format("http://{0}{1}", _ipAddress, cmdString); 
                    HttpWebRequest net = (HttpWebRequest)HttpWebRequest.Create(url); 
                    net.Accept = "application/json";
                    net.Method = "GET";
                    net.Timeout = 5000;
                    // Cleared first so a failed or timed-out request leaves an empty result rather
                    // than the previous command's reply.
                    _cameraCommandStringResult = String.Empty;
                    IAsyncResult res = net.BeginGetResponse(null, net);
                    // Polls every 5 ms for up to 10,000 tries, which is about 50 seconds. This is
                    // longer than the request timeout, and it ends early once the request
                    // completes. The reply is then read on this thread.
                    for (int retries = 10000; retries > 0 && res.IsCompleted == false; retries--)
                    {
                        System.Threading.Thread.Sleep(5);
                    }
                    // A request still pending after the wait is aborted and the result stays
                    // empty.
                    if (res.IsCompleted)
                        FinishCameraRequest(res);
                    else
                        net.Abort();
                    // For a reply such as {"returnString":"Read32 = 0x0000000A"} this returns
                    // "Read32 = 0x0000000A". An empty reply makes deserialization throw, which is
                    // caught, so the empty string is returned.
                    if (getValueResponse)
                    {
                        MemoryStream resultMs = new MemoryStream(Encoding.UTF8.GetBytes(_cameraCommandStringResult));
                        DataContractJsonSerializer resultDs = new DataContractJsonSerializer(typeof(JsonResponse));
                        JsonResponse obj = (JsonResponse)resultDs.ReadObject(resultMs);
                        retVal = obj.returnString;
                    }
                    else
                    {
                        // Without value parsing the whole trimmed reply text is returned, JSON
                        // included.
                        retVal = _cameraCommandStringResult;
                    }

                }
                catch (Exception e) { }
            }
            
            return retVal;
        }

        private void FinishCameraRequest(IAsyncResult result)
        {
            try
            {
                // A WebException, e.g. from an error status, leaves _cameraCommandStringResult
                // empty; other exception types reach the catch in SendCameraCommand.
                HttpWebRequest net = (HttpWebRequest)result.AsyncState;
                if (net != null)
                {
                    using (var web = net.EndGetResponse(result))
                    {
                        using (System.IO.StreamReader reader = new System.IO.StreamReader(web.GetResponseStream()))
                        {
                            // This runs on the thread of SendCameraCommand, under its lock, once
                            // the request has completed.
                            _cameraCommandStringResult = reader.ReadToEnd().Trim();
                            web.Close();
                            reader.Close();
                        }
                    }
                }
            }
            catch (WebException we) { }
        }

        /// <summary>
        /// Posts the body as JSON over HTTP 1.0 with a 4 s timeout; because bodyContent is a
        /// string, the overload that writes raw text is chosen rather than the one that serializes
        /// an object.
        /// </summary>
        private bool PostCameraData(string urlEndpoint, string bodyContent)
        {
            HttpWebRequest req = (HttpWebRequest)HttpWebRequest.Create("http://" + _ipAddress + urlEndpoint);
            req.ProtocolVersion = HttpVersion.Version10;
            req.Timeout = 4000;
            req.Method = "POST";
            string result = SendHttpRequestWithJsonAndReceiveStringResponse(req, bodyContent);
            if (result != null)
                return true;
            return false;
        }

        private string SendHttpRequestWithJsonAndReceiveStringResponse(HttpWebRequest req, string jsonText)
        {
            req.ContentType = "application/json";
            MemoryStream reqMs = new MemoryStream();
            // BinaryWriter writes a char array without the length prefix it adds to strings, in
            // its default UTF-8 encoding, so the stream length is the body's byte count.
            System.IO.BinaryWriter bw = new System.IO.BinaryWriter(reqMs);
            bw.Write(jsonText.ToCharArray()); // string must not be null-terminated
            req.ContentLength = reqMs.Length;
            req.GetRequestStream().Write(reqMs.ToArray(), 0, (int)reqMs.Length);
            return SendHttpRequestAndReceiveTextResponse(req);
        }

        /// <summary>
        /// Sends the request synchronously and returns the trimmed response body; any exception,
        /// including a timeout or error status, gives an empty string rather than null.
        /// </summary>
        private static string SendHttpRequestAndReceiveTextResponse(HttpWebRequest req)
        {
            string resultAsString = string.Empty;
            try
            {
                req.Accept = "application/json";
                StringBuilder responseText = new StringBuilder();
                using (var webResp = req.GetResponse())
                {
                    if (webResp == null)
                        throw new ArgumentNullException("The response to the HttpWebRequest was NULL");
                    using (System.IO.StreamReader reader = new System.IO.StreamReader(webResp.GetResponseStream()))
                    {
                        responseText.Append(reader.ReadToEnd().Trim());
                        webResp.Close();
                        reader.Close();
                    }
                }
                resultAsString = responseText.ToString();
            }
            catch (Exception ex) { }
            return resultAsString;
        }

        private JsonResponse SendHttpRequestWithJsonAndReceiveJsonResponse(HttpWebRequest req, Object body)
        {
            req.ContentType = "application/json";
            MemoryStream reqMs = new MemoryStream();
            DataContractJsonSerializer reqDs = new DataContractJsonSerializer(body.GetType());
            reqDs.WriteObject(reqMs, body);
            req.ContentLength = reqMs.Length;
            req.GetRequestStream().Write(reqMs.ToArray(), 0, (int)reqMs.Length);
            return this.SendHttpRequestAndReceiveJsonResponse(req);
        }

        /// <summary>
        /// Shape of the JSON reply SendCameraCommand parses: only returnString is read, and a
        /// missing field stays null.
        /// </summary>
        [DataContract()]
        internal class JsonResponse
        {
            [DataMember()]
            internal string returnString;
            [DataMember()]
            internal string salt;

            public JsonResponse()
            {
                returnString = null;
                salt = null;
            }
        }

        private JsonResponse SendHttpRequestAndReceiveJsonResponse(HttpWebRequest req)
        {
            req.Accept = "application/json";
            try
            {
                using (var webResp = req.GetResponse())
                {
                    if (webResp == null)
                        throw new ArgumentNullException("The response to the HttpWebRequest was NULL");
                    using (System.IO.StreamReader reader = new System.IO.StreamReader(webResp.GetResponseStream()))
                    {
                        string resultAsString = reader.ReadToEnd().Trim();
                        MemoryStream resultMs = new MemoryStream(Encoding.UTF8.GetBytes(resultAsString));
                        DataContractJsonSerializer resultDs = new DataContractJsonSerializer(typeof(JsonResponse));
                        webResp.Close();
                        reader.Close();
                        return (JsonResponse)resultDs.ReadObject(resultMs);
                    }
                }
            }
            catch (Exception ex) { }
            return null;
        }

        //Lock-Ti

        public uint ReadEngineRegisterUInt32(UInt32 address)
        {
            // Reads a register as hex text: address 0xF8 is sent as "READ32 000000F8" with the
            // space URL-encoded, and a reply value "Read32 = 0x0000000A" gives 10. UInt32.MaxValue
            // is returned on any failure, and SetRawMode and the DistortionCorrectionFlag setter
            // check for it.
            uint retVal = UInt32.MaxValue;
            try
            {
                string encodedCommand = "/engine/:READ32%20" + EncodeUInt32(address);
                string serverResp = SendCameraCommand(encodedCommand, true);
                retVal = ParseLineUInt32(serverResp, "Read32");
                return retVal;
            }
            catch (Exception e) { }
            return retVal;
        }

        public float ReadEngineRegisterFloat(UInt32 address)
        {
            // The failure value is UInt32.MaxValue converted to float, about 4.29e9.
            float retVal = UInt32.MaxValue;
            try
            {
                string encodedCommand = "/engine/:READ32%20" + EncodeUInt32(address);
                string serverResp = SendCameraCommand(encodedCommand, true);
                // The reply's hex digits are read as the bits of an IEEE float: "0x3F800000" gives
                // 1.0.
                retVal = ParseLineFloat(serverResp);
                return retVal;
            }
            catch (Exception e) { }
            return retVal;
        }

        /// <summary>
        /// Writes a register with address and value as 8 hex digits each; returns the reply's
        /// returnString, or empty on failure.
        /// </summary>
        public string WriteEngineRegister(UInt32 address, UInt32 value)
        {
            string retVal = String.Empty;
            try
            {
                string strAddr = EncodeUInt32(address);
                string strVal = EncodeUInt32(value);
                string encodedCommand = "/engine/:WRITE32%20" + strAddr + "%20" + strVal;
                retVal = SendCameraCommand(encodedCommand, true);
            }
            catch (Exception e)
            {
            }
            return retVal;
        }

        /// <summary>
        /// Same command, but the value is the float's bit pattern with a "0x" prefix, e.g. 0.5
        /// becomes 0x3F000000. Overload choice follows the argument's type, so callers cast to
        /// float to reach this one.
        /// </summary>
        public string WriteEngineRegister(UInt32 address, float value)
        {
            string retVal = String.Empty;
            try
            {
                string strAddr = EncodeUInt32(address);
                string strVal = EncodeFloat(value);
                string encodedCommand = "/engine/:WRITE32%20" + strAddr + "%20" + strVal;
                retVal = SendCameraCommand(encodedCommand, true);
            }
            catch (Exception e) { }
            return retVal;
        }

        /// <summary>
        /// Returns the text two characters after the first '=', skipping "= ". The prefix is
        /// compared case-insensitively with the current culture and skipped when null; a wrong
        /// prefix or no '=' throws InvalidDataException, which the register readers turn into their
        /// failure values.
        /// </summary>
        private string ParseLineString(string line, string expectedPrefix)
        {
            if (expectedPrefix == null || line.StartsWith(expectedPrefix, StringComparison.CurrentCultureIgnoreCase) == true)
            {
                var idx = line.IndexOf('=');
                if (idx >= 0)
                {
                    return line.Substring(idx + 2); // = to get past the 2 border spaces
                }
            }
            throw new InvalidDataException("Unexpected camera response: " + line + " (expected " + expectedPrefix + "...)");
        }

        /// <summary>
        /// Hex with or without "0x": "0x0000000A" and "A" both give 10; non-hex text throws.
        /// </summary>
        private UInt32 ParseLineUInt32(string line, string expectedPrefix)
        {
            string valString = ParseLineString(line, expectedPrefix);
            //expect hex for uints only
            if (valString.StartsWith("0x"))
                return UInt32.Parse(valString.Substring(2), System.Globalization.NumberStyles.HexNumber);
            return UInt32.Parse(valString, System.Globalization.NumberStyles.HexNumber);
        }

        private Int32 ParseLineInt32(string line, string expectedPrefix)
        {
            return (Int32)(ParseLineUInt32(line, expectedPrefix));
        }
        private float ParseLineFloat(string line)
        {
            string valueAsString = (ParseLineString(line, "Read32"));
            if (valueAsString.StartsWith("0x"))
                valueAsString = valueAsString.Substring(2);
            return BitConverter.ToSingle(BitConverter.GetBytes(UInt32.Parse(valueAsString
                , System.Globalization.NumberStyles.HexNumber)), 0);
        }
        private uint ConvertFloatParameterToHex(float f)
        {
            return BitConverter.ToUInt32(BitConverter.GetBytes(f), 0);
        }

        /// <summary>
        /// Raw mode is tied to bit 31 of register 0xF8 and to the AUTORANGE and AUTOFINE settings.
        /// Enabling sends the two settings first and sets the bit last; disabling clears the bit
        /// first and sends them in reverse order. A failed register read returns before anything is
        /// sent.
        /// </summary>
        public bool SetRawMode(bool value)
        {
            string offOn = value ? "0" : "1"; // We have to call the SET AUTORANGE with "0" to enable raw, with "1" to disable raw...
            uint regVal = this.ReadEngineRegisterUInt32(0xF8);
            if (regVal == UInt32.MaxValue)
                return false;
            if (value)
            {
                // We have to call the SET AUTORANGE with "0" to enable raw, with "1" to disable raw...
                this.SendCameraCommand("/engine/:SET%20AUTORANGE%20" + offOn, false);
                // We have to call auto fine with "0" to enable raw, with "1" to disable raw...
                this.SendCameraCommand("/engine/:SET%20AUTOFINE%20" + offOn, false);

                // At least for prov - force event when enabling Raw
                uint regValNew = regVal | 0x80000000;
                // E.g. a register value of 0x00000005 becomes 0x80000005; disabling turns
                // 0x80000005 back into 0x00000005.
                this.WriteEngineRegister(0xF8, regValNew);
            }
            else
            {
                uint regValNew = (regVal & 0x7FFFFFFF);
                this.WriteEngineRegister(0xF8, regValNew);
                // We have to call auto fine with "0" to enable raw, with "1" to disable raw...
                this.SendCameraCommand("/engine/:SET%20AUTOFINE%20" + offOn, false);
                // We have to call the SET AUTORANGE with "0" to enable raw, with "1" to disable raw...
                this.SendCameraCommand("/engine/:SET%20AUTORANGE%20" + offOn, false);
            }
            return false;
        }

        /// <summary>
        /// Write-only: sends the coarse-map adjustment enable with 1 for true and 0 for false; the
        /// reply is not checked.
        /// </summary>
        public bool CoarseMapCorrectionFlag
        {
            set
            {
                string offOn = value == true ? "1" : "0";
                string ret = string.Empty; ;

                this.SendCameraCommand("/engine/:SENSOR%20SET_COARSEMAP_ADJ_EN%200%20" + offOn, false);
            }
        }

        /// <summary>
        /// Asks the engine for a packed date, splits the returnString on '=', and decodes the hex
        /// after the first '='; any failure gives DateTime.MinValue.
        /// </summary>
        public DateTime CalibrationDate
        {
            get
            {
                DateTime CAL_MODE0 = DateTime.MinValue; // Cal Mode 0 (legacy, no header) does not produce a CAL date
                DateTime ccd = CAL_MODE0;
                try
                {
                    string ret = string.Empty;

                    var ccd_ = SendCameraCommand("/engine/V%206", true).Split('=');

                    if (ccd_.Length > 1)
                    {
                        // UInt16.Parse with HexNumber accepts surrounding spaces but not a "0x"
                        // prefix, so a reply in that form lands in the catch.
                        CalibrationDateUnion vu = new CalibrationDateUnion(UInt16.Parse(ccd_[1], System.Globalization.NumberStyles.HexNumber));
                        // A packed value of 0x0000 decodes to month 0 and day 0, which DateTime
                        // rejects, so MinValue is returned.
                        ccd = new DateTime(2000 + vu.Year, vu.Month, vu.Day, 0, 0, 0);
                    }
                }
                catch { }
                return ccd;
            }
        }

        /// <summary>
        /// Unpacks a 16-bit date: run in bits 0–1, day in 2–6, month in 7–10 and years since 2000
        /// in 11–15.
        /// </summary>
        private class CalibrationDateUnion
        {
            UInt16 _packedValue;
            public CalibrationDateUnion(UInt16 packedValue)
            {
                _packedValue = packedValue;
            }
            public UInt16 RunNumber { get { return (UInt16)(_packedValue & 0x3); } }
            public UInt16 Day { get { return (UInt16)((_packedValue >> 2) & 0x1F); } }
            public UInt16 Month { get { return (UInt16)((_packedValue >> 7) & 0xF); } }
            public UInt16 Year { get { return (UInt16)((_packedValue >> 11) & 0x1F); } }
        }

        /// <summary>
        /// Serialized in arrays as objects with setting, value and type fields, all sent as
        /// strings.
        /// </summary>
        [DataContract()]
        internal class JsonCameraSetting
        {
            [DataMember()]
            internal string setting;
            [DataMember()]
            internal string value;
            [DataMember()]
            internal string type;
        }

        /// <summary>
        /// Write-only: serializes the full settings array and posts it to /camera/settings; the
        /// flag switches the overlay-related entries while the rest are sent with fixed values. The
        /// post result is ignored.
        /// </summary>
        public bool GUIDisplayEnabled
        {
            set
            {
                bool onOff = value;
                JsonCameraSetting[] srcJson = this.GetGUISettings(onOff);
                MemoryStream srcMs = new MemoryStream();
                DataContractJsonSerializer srcDs = new DataContractJsonSerializer(srcJson.GetType());
                srcDs.WriteObject(srcMs, srcJson);
                string jsBody = Encoding.UTF8.GetString(srcMs.ToArray());
                string httpURL = "/camera/settings";
                this.PostCameraData(httpURL, jsBody);
            }
        }

        private JsonCameraSetting[] GetGUISettings(bool value)
        {
            // true sends "1" and false "0" for each overlay entry; entries such as palette,
            // fusionMode and currentCalRange keep fixed values either way.
            string strVal = value == true ? "1" : "0";
            return new[]{
                new JsonCameraSetting { setting = "centerBoxEnabled", value = strVal, type = "int" },
               new JsonCameraSetting { setting = "currentCalRange", value = "1", type = "int" },
               new JsonCameraSetting { setting = "distanceDisplayMode", value = strVal, type = "int" },
               new JsonCameraSetting { setting = "emissivityType", value = "0", type = "int" },
               new JsonCameraSetting { setting = "emissivityValue", value = "1", type = "int" },
               new JsonCameraSetting { setting = "fusionLevel", value = "1", type = "int" },
               new JsonCameraSetting { setting = "fusionMode", value = "5", type = "int" },
               new JsonCameraSetting { setting = "gigEVisionMode", value = "1", type = "int" },
               new JsonCameraSetting { setting = "logoMode", value = "1", type = "int" },
               new JsonCameraSetting { setting = "markers", value = strVal, type = "int" },
			   new JsonCameraSetting { setting = "multiBoxes", value = strVal, type = "int" },
               new JsonCameraSetting { setting = "palette", value = "2", type = "int" },
               new JsonCameraSetting { setting = "paletteMode", value = "0", type = "int" },
               new JsonCameraSetting { setting = "pipMode", value = "0", type = "int" },
               new JsonCameraSetting { setting = "rangeMode", value = "0", type = "int" },
               new JsonCameraSetting { setting = "showTouchHint", value = strVal, type = "int" },
               new JsonCameraSetting { setting = "spotBoxEnabled", value = strVal, type = "int" },
               new JsonCameraSetting { setting = "spotTempColdEnabled", value = strVal, type = "int" },
               new JsonCameraSetting { setting = "spotTempHotEnabled", value = strVal, type = "int" },
               new JsonCameraSetting { setting = "spotTempsEnabled", value = strVal, type = "int" },
               new JsonCameraSetting { setting = "torchMode", value = strVal, type = "int" },
               new JsonCameraSetting { setting = "zoomLevel", value = strVal, type = "int" }
            };
        }

        /// <summary>
        /// Body of the mode request, e.g. {"mode":"remote"}, using the enum name as the string.
        /// </summary>
        [DataContract()]
        internal class JsonCameraMode
        {
            [DataMember()]
            internal string mode;
        }

        /// <summary>
        /// null means the mode is unknown and the getter must ask the device.
        /// </summary>
        CameraCommunicationMode? _cachedCameraMode = null;

        public CameraCommunicationMode? CameraMode // can return NULL
        {
            get
            {
                // A failed query leaves the cache null, so the local fallback below is not cached
                // and the next read asks the device again.
                if (!_cachedCameraMode.HasValue)
                    _cachedCameraMode = this.GetCameraModeDirect();
                if (!_cachedCameraMode.HasValue)
                    return CameraCommunicationMode.local; // handle worst-case if all that fails during init (most often the device powering-down and falling off the net)
                return _cachedCameraMode.Value;
            }
            // Sends the enum name with an HTTP 1.0 PUT and a 3 s timeout; because jcm is an
            // object, the serializing overload is chosen. The cache takes the new value only if
            // the reply text contains "Success".
            set
            {
                try
                {
                    string url = "http://" + _ipAddress + "/camera/mode";
                    HttpWebRequest net = (HttpWebRequest)HttpWebRequest.Create(url);
                    net.ProtocolVersion = HttpVersion.Version10;
                    net.Method = "PUT";
                    net.Timeout = 3000;
                    JsonCameraMode jcm = new JsonCameraMode();
                    jcm.mode = value.ToString();
                    string statusResult = SendHttpRequestWithJsonAndReceiveStringResponse(net, jcm);
                    if (statusResult.Contains("Success"))
                    {
                        _cachedCameraMode = value;
                    }
                    else
                    {
                        _cachedCameraMode = null; // cause a remote get instead of assuming a value that's STALE, now that SetX() can fail
                    }

                }
                // Camera turns off data port when in remote mode, causes VERY-LONG timeouts from STATUS get
                catch
                {
                    _cachedCameraMode = null; // cause a remote get instead of assuming a value that's STALE, now that SetX() can fail

                }
            }
        }

        /// <summary>
        /// Serializes the body with DataContractJsonSerializer using its runtime type, then reads
        /// the reply as text; the string overload writes raw text instead.
        /// </summary>
        private string SendHttpRequestWithJsonAndReceiveStringResponse(HttpWebRequest req, Object body)
        {
            req.ContentType = "application/json";
            MemoryStream reqMs = new MemoryStream();
            DataContractJsonSerializer reqDs = new DataContractJsonSerializer(body.GetType());
            reqDs.WriteObject(reqMs, body);
            req.ContentLength = reqMs.Length;
            req.GetRequestStream().Write(reqMs.ToArray(), 0, (int)reqMs.Length);
            return SendHttpRequestAndReceiveTextResponse_ported(req);
        }

        /// <summary>
        /// Returns the trimmed body, or an empty string on any exception, as
        /// SendHttpRequestAndReceiveTextResponse does.
        /// </summary>
        private static string SendHttpRequestAndReceiveTextResponse_ported(HttpWebRequest req)
        {
            string resultAsString = string.Empty;
            try
            {
                req.Accept = "application/json";
                string responseText = string.Empty;
                using (var webResp = req.GetResponse())
                {
                    if (webResp == null)
                        throw new ArgumentNullException("The response to the HttpWebRequest was NULL");
                    using (System.IO.StreamReader reader = new System.IO.StreamReader(webResp.GetResponseStream()))
                    {
                        responseText = reader.ReadToEnd().Trim();
                        webResp.Close();
                        reader.Close();
                    }
                }
                resultAsString = responseText;
            }
            catch (Exception ex) { }
            return resultAsString;
        }

        /// <summary>
        /// GETs /camera/mode with a 2 s timeout and reads the mode field with Newtonsoft.Json. Only
        /// an exact, case-sensitive "local" or "remote" is accepted: {"mode":"remote"} gives
        /// remote, while "Remote", another value, a missing field, an empty reply or any error
        /// gives null.
        /// </summary>
        public CameraCommunicationMode? GetCameraModeDirect()
        {
            CameraCommunicationMode? practicalCamOn = null; // default is illegal (indeterminate state)
            try
            {
                HttpWebRequest net = (HttpWebRequest)HttpWebRequest.Create("http://" + _ipAddress + "/camera/mode");
                net.ProtocolVersion = HttpVersion.Version10;
                net.Method = "GET";
                net.Timeout = 2000;
                var poco = JsonConvert.DeserializeObject<Dictionary<string, object>>(SendHttpRequestAndReceiveTextResponse(net));
                object modeAsObj = null;
                if (poco.TryGetValue("mode", out modeAsObj))
                {
                    string modeAsString = (string)modeAsObj;
                    if (0 == String.Compare(modeAsString, CameraCommunicationMode.local.ToString()))
                    {
                        practicalCamOn = CameraCommunicationMode.local;
                    }
                    else if (0 == String.Compare(modeAsString, CameraCommunicationMode.remote.ToString()))
                    {
                        practicalCamOn = CameraCommunicationMode.remote;
                    }
                }
            }
            catch
            {
            }
            return practicalCamOn;
        }

        public bool DistortionCorrectionFlag
        {
            get
            {
                // Bit 28 of register 4.
                uint flag = 0x10000000;
                uint result = this.ReadEngineRegisterUInt32(0x4); // GENERIC_CAL_CORRECTIONS_REG_IDX 4
                return ((result & flag) != 0);
            }
            // Read-modify-write: only bit 28 changes, e.g. 0x00000003 becomes 0x10000003 when
            // enabled; a failed read writes nothing.
            set
            {
                uint distort = 0x10000000; // GENERIC_CAL_DISTORTION_BIT 0x10000000
                uint lastvalue = this.ReadEngineRegisterUInt32(0x4); // GENERIC_CAL_CORRECTIONS_REG_IDX 4
                if (lastvalue == UInt32.MaxValue)
                    return;
                if (value == true)
                {
                    uint val = lastvalue | distort;
                    this.WriteEngineRegister(0x4, val);
                }
                else
                {
                    uint val = lastvalue & (~distort);
                    this.WriteEngineRegister(0x4, val);
                }
            }

        }

        /// <summary>
        /// The getter is true when the returnString contains a "1" anywhere; the setter sends 1 or
        /// 0 and ignores the reply.
        /// </summary>
        public bool AutoNUC
        {
            get
            {
                string ret = string.Empty;

                return (SendCameraCommand("/engine/:GET%20AUTOFINE", true).Contains("1"));
            }
            set
            {
                string onOff = value == true ? "1" : "0";
                string ret = string.Empty;

                this.SendCameraCommand("/engine/:SET%20AUTOFINE%20" + onOff, false);
            }
        }

        public bool SetShutterClosed(bool value)
        {
            // 1 closes and 2 opens the shutter. The result is whether the raw reply text contains
            // "error", not whether the move happened.
            string closeOpen = value == true ? "1" : "2";
            string ret = string.Empty;

            bool retVal = this.SendCameraCommand("/engine/:SHUTTER%20MOVE%201%20" + closeOpen, false).Contains("error");
            return retVal;
        }

        /// <summary>
        /// Sends the fine-offset command; the result is whether the raw reply text contains
        /// "error".
        /// </summary>
        public bool PerformFineOffset()
        {
            string ret = string.Empty;

            bool retVal = this.SendCameraCommand("/engine/f", false).Contains("error");
            return retVal;
        }

        /// <summary>
        /// Both paths set the FRAMEAVERAGING mode, then write threshold, alpha and 1 − alpha to
        /// registers 0x124, 0x128 and 0x12C; _prov cameras get only 1 − alpha in the command,
        /// others alpha and 1 − alpha. With alpha 0.25 the floats go out as 0x3E800000 and
        /// 0x3F400000. The result checks only the last register write's reply for "error".
        /// </summary>
        public bool SetFrameAveraging(bool enabled, uint threshold, double alpha)
        {
            string mode = enabled == true ? "1" : "0";
            string ret = string.Empty; ;
            if (_provCam)
            {
                ret = this.SendCameraCommand("/engine/:SET%20FRAMEAVERAGING%20" + mode + "%20"
                + EncodeFloat((float)(1.0 - alpha)), false);
                ret = this.WriteEngineRegister(0x124, threshold);
                ret = this.WriteEngineRegister(0x128, (float)alpha);
                ret = this.WriteEngineRegister(0x12C, (float)(1.0 - alpha));
            }
            else
            {
                ret = this.SendCameraCommand("/engine/:SET%20FRAMEAVERAGING%20" + mode + "%20"
                + EncodeFloat((float)alpha) + "%20" + EncodeFloat((float)(1.0 - alpha)), false);
                ret = this.WriteEngineRegister(0x124, threshold);
                ret = this.WriteEngineRegister(0x128, (float)alpha);
                ret = this.WriteEngineRegister(0x12C, (float)(1.0 - alpha));
            }
            bool retVal = (ret.Contains("error"));
            return retVal;
        }

        /// <summary>
        /// Enabled when the returnString contains a "1". _prov cameras report a fixed threshold of
        /// 100 and alpha of 1; others read the low 16 bits of register 0x124 and the float at
        /// 0x128, so a failed threshold read gives 0xFFFF.
        /// </summary>
        public void GetFrameAveraging(out bool enabled, out uint threshold, out double alpha)
        {
            if (SendCameraCommand("/engine/:GET%20FRAMEAVERAGING", true).Contains("1"))
                enabled = true;
            else
                enabled = false;

            if (_provCam)
            {
                threshold = 100;
                alpha = 1;
            }
            else
            {
                threshold = 0xFFFF & this.ReadEngineRegisterUInt32(0x124);
                alpha = this.ReadEngineRegisterFloat(0x128);
            }
        }


        /// <summary>
        /// Starts an HTTP focus request to the device IP with a 2 s timeout and returns true as
        /// soon as it is started; FinishWebRequest completes it and ignores the outcome.
        /// </summary>
        private bool ForceFocusUpdate_GeminiOrion(string distance)
        {
            try
            {
                string url = "http://"; ;
                string ip = this.CurrentConnectedGEVCamera.Device.DiscoveryInfo.DeviceIP;
                string focus = "/engine/:FOCUS%20" + distance;
                string httpURL = url + ip + focus;
                HttpWebRequest net = (HttpWebRequest)HttpWebRequest.Create(httpURL);
                net.Method = "GET";
                net.KeepAlive = true;
                net.Timeout = 2000;
                net.BeginGetResponse(new AsyncCallback(this.FinishWebRequest), net);
                return true;
            }
            catch (Exception e) { }
            return false;
        }

        /// <summary>
        /// Encode a float as HEX per LOCKTI HTTP spec
        /// </summary>
        /// <param name="f">float to encode to HEX</param>
        /// <returns>HEX version of the specified floating point value</returns>
        private string EncodeFloat(float f)
        {
            // BitConverter gives the bytes in host order; on a little-endian host reversing them
            // yields most-significant first, so 1.0f becomes "0x3F800000".
            byte[] bytes = BitConverter.GetBytes(f);
            Array.Reverse(bytes, 0, bytes.Length);
            return "0x" + BitConverter.ToString(bytes, 0).Replace("-", "");
        }

        private string EncodeInt32(Int32 value)
        {
            byte[] bytes = BitConverter.GetBytes(value);
            Array.Reverse(bytes, 0, bytes.Length);
            return "0x" + BitConverter.ToString(bytes, 0).Replace("-", "");
        }

        private string EncodeUInt32(uint value)
        {
            byte[] bytes = BitConverter.GetBytes(value);
            Array.Reverse(bytes, 0, bytes.Length);
            // Same byte order as EncodeFloat but with no "0x" prefix: 0xF8 becomes "000000F8".
            return BitConverter.ToString(bytes, 0).Replace("-", "");
        }

        /// <summary>
        /// Convert mm integer distance to a display string
        /// </summary>
        /// <param name="dist">distance to convert</param>
        /// <returns>String version of the specified distance</returns>
        private string ParseDist(double dist)
        {
            double distInMeters = dist / 1000;
            if (distInMeters > 6.99)
            {
                return "∞";
            }
            return distInMeters.ToString("#.##") + " m";
        }

		/// <summary>
		/// Accepts 1 to 9, cast directly to a control command value; streaming is stopped, the
		/// command sent between two 500 ms pauses, and streaming restarted, blocking about one
		/// second. Values outside 1 to 9 return false without touching the stream.
		/// </summary>
		public bool SetCalibrationRange(int range)
		{
			bool retVal = false;
			if ((range >= 1) && (range <= 9))
			{
				GigEVision_ControlChannelListener.ControlCommands cmd;
				cmd = (GigEVision_ControlChannelListener.ControlCommands)range;
				StopStreaming();
				Thread.Sleep(500);
				retVal = ExecuteGigEControlCommand(cmd);
				Thread.Sleep(500);
				StartStreaming();
			}
			return retVal;
		}

		/// <summary>
		/// The framerate calls go through the control listener and return false, with fps 0 for the
		/// getters, when not connected.
		/// </summary>
		public bool SetFramerate(uint fps)
		{
			if (_controlListener != null)
				return _controlListener.SetFramerate(fps);
			return false;
		}

		public bool GetFramerate(out uint fps)
		{
			fps = 0;
			if (_controlListener != null)
				return _controlListener.GetFramerate(out fps);
			return false;
		}
		public bool GetMaxFramerate(out uint fps)
		{
			fps = 0;
			if (_controlListener != null)
				return _controlListener.GetMaxFramerate(out fps);
			return false;
		}

		/// <summary>
		/// Returns false without a control listener; otherwise the listener's own result.
		/// </summary>
		public bool ExecuteGigEControlCommand(GigEVision_ControlChannelListener.ControlCommands command)
		{
			if (_controlListener != null)
				return _controlListener.ExecuteControlCommand(command);
			return false;
		}
	}
}
