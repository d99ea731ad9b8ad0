/*
 * Wraps a live streaming thermal camera engine as an image source. The engine's frame events push
 * IR and visible frames into concurrent queues, and a dedicated processing thread drains them.
 * That thread rebuilds the temperature and color pipeline whenever the calibration range or marker
 * set changes, renders color maps and cropped visible images, updates marker graphs and writes
 * frames to an .is3 recorder. Emissivity, background, transmission, subwindow and range changes
 * run on background tasks and set IsCalibrated back to true on the UI context. Focus and motor
 * commands go to the device as HTTP GET requests, snapshots are zipped into .is2 archives, and
 * Dispose stops both worker threads and closes the engine.
 */
using Selmetra.Controls.IrAnalysis.Models.Markers;
using Selmetra.Thermography.IRAccess;
using Selmetra.Thermography.IRAccess.OAImageImplementation;
using Selmetra.Thermography.IRAccess.ProtocolBuffers;
using Selmetra.Thermography.IRAccess.Streaming;
using Selmetra.Thermography.IRAccess.Utilities;
using Selmetra.Thermography.SmartView.Components;
using ProtoBuf;
using SciChart.Charting.Model.DataSeries;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Net;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Media;
using Size = System.Drawing.Size;
using Marker = Selmetra.Controls.IrAnalysis.Models.Markers.Marker;
using PaletteSaturationType = Selmetra.Thermography.SmartView.Components.PaletteSaturationType;

namespace Selmetra.Controls.IrAnalysis.Models
{
    /// <summary>
    /// Frames cross threads only through the concurrent queues; the flags and fields below are read
    /// and written by the engine event threads, the processing thread, the focus thread and the UI
    /// thread.
    /// </summary>
    public class StreamingImageSource : IrImageSource, IDisposable
    {
        #region Private fields
        private const long MAXIMUM_IS3_RECORDING_FILESIZE = 3000000000; // The maximum filesize for .is3 recordings is 3 gigabytes.
        /// <summary>
        /// Stays DateTime.MinValue until the processing thread writes the first frame of a
        /// recording, and goes back to MinValue on stop; IsRecording is true only while it holds
        /// another value.
        /// </summary>
        private DateTime _startRecordingTime = DateTime.MinValue;
        /// <summary>
        /// Receive time of the frame that ended the previous recording; StartRecording uses it as
        /// the start of the next continuous segment so consecutive files join without a gap.
        /// </summary>
        private DateTime _lastFrameDateTime = DateTime.MinValue;
        private DateTime _startSequencingTime = DateTime.MinValue;

        private StreamingCamera_Interface _engine;
        /// <summary>
        /// Display label of the selected range, matched against GetDisplayLabel(TempUnit) of each
        /// engine range to find it; the label "Autorange" selects the range whose CalibRangeIndex
        /// is 9.
        /// </summary>
        private string _calibrationRange;
        private bool _isCalibrated;
        /// <summary>
        /// A width of zero or less means the mode has not been read yet; the Subwindow getter then
        /// loads it from the engine.
        /// </summary>
        private Size _subwindowMode;
        private double _emissivity;
        private double _backgroundTemp;
        /// <summary>
        /// Whole percent, e.g. 95 for a transmission coefficient of 0.95; the getter returns it
        /// widened to double.
        /// </summary>
        private int _transmission;
        private int _blendingLevel;
        private int _focusValue;
        private string ip;
        private string _focusDistance;
        /// <summary>
        /// Counts dequeue iterations of the processing loop for the FPS estimate; reset every two
        /// seconds by the FPS code and by StopListener.
        /// </summary>
        private int _processedFrames;
        private Thread _frameProcessingThread;
        private Thread _focusPollingThread;
        /// <summary>
        /// Loop condition for UpdateFocus on the focus thread; StartPolling sets it and StopPolling
        /// clears it.
        /// </summary>
        private bool _pollFocus;
        /// <summary>
        /// Source-data dictionary from which _irImg was last loaded; it is passed by ref to
        /// ColorEngine_Implementation.New.
        /// </summary>
        private Dictionary<string, object> _sourceData;

        /// <summary>
        /// This field and the four after it are recreated together whenever the range or marker set
        /// changes, so they always describe the same calibration and marker layout.
        /// </summary>
        private StreamingDataSource_Image _irImg;
        private ImageEnergySource_Streaming_Realtime _frameStorage;
        private ImageTemperatureSource_Gemini _temperatureSource;
        private ColorEngine_Implementation _colorEngine;
        private IRPalette _palette;
        private VideoRecorder _videoRecorder;
        private String _videoRecordingFileName;
        /// <summary>
        /// Visible-image bytes read from TemporaryVisualLightData.BIN beside the entry assembly;
        /// null when the file could not be read.
        /// </summary>
        private byte[] _temporaryVLData;
        /// <summary>
        /// Latest IR frame from the engine event, written on the engine's thread and read by saves,
        /// attachments and the Saved* properties.
        /// </summary>
        IRDataFrame_Streaming _savedIRFrame;
        VisibleDataFrame_Streaming _savedVisibleFrame;
        private RecordingSettings _recordingSettings;
        /// <summary>
        /// Set only by Dispose; the processing loop checks it once per pass and exits.
        /// </summary>
        private bool _processingHaltRequested;
        /// <summary>
        /// Non-null only while GetMultiSharpIRDataFrames runs; while it is set, incoming IR frames
        /// go here instead of to _queuedUpFrames.
        /// </summary>
        private ConcurrentQueue<IRDataFrame_Streaming> _queuedUpMultiSharpFrames;
        private ConcurrentQueue<IRDataFrame_Streaming> _queuedUpFrames;
        private ConcurrentQueue<VisibleDataFrame_Streaming> _queuedUpFrames_Visible;
        /// <summary>
        /// Key of the cached energy-to-temperature table: a different CRC passed to
        /// GetCachedEnergyToTempTable discards the table and its min and max energy values.
        /// </summary>
        private ushort _crcValue;
        private float[] _energyToTempTable;
        /// <summary>
        /// Set when the range or marker set changes; the processing thread rebuilds _irImg and the
        /// color engine on the next IR frame when either flag is set, then clears both.
        /// </summary>
        private bool _rangeChanged;
        private bool _subwindowModeChanged;
        private bool _markersChanged;
        /// <summary>
        /// Per marker type, maps each marker's position among markers of that type, in Markers
        /// order, to the Marker object; rebuilt by FillUserDefinedMarkers(Dictionary) and read by
        /// FillUserDefinedMarkers(frame).
        /// </summary>
        private Dictionary<IR_MARKER_TYPE, Dictionary<int, Marker>> _userDefMarkersMap;
        /// <summary>
        /// Last focus distance sent to the camera, so UpdateFocus only sends a command when the
        /// computed distance changes.
        /// </summary>
        private double dist_last;
        /// <summary>
        /// Set by the public StopRecording to ask the processing thread to close the recording at
        /// the next frame it writes; StartRecording clears it.
        /// </summary>
        private bool _shouldStop = false;
        /// <summary>
        /// Segment counter and base file name for continuous recording; both are reset when the
        /// user stops a recording.
        /// </summary>
        private int _continuousRecordingIndex;
        private string _continousRecordingFile;
        private bool _stopSequencing;

        /// <summary>
        /// Focus poll interval in milliseconds: UpdateFocus sets 1000 when the first engine range
        /// runs at 9 frames per second, otherwise 100.
        /// </summary>
        private int msBetweenPoll = 100;
        private int _minEnergyValue = -1;
        private int _maxEnergyValue = -1;
        /// <summary>
        /// Index into _engine.RangeInfo of the range reported by the last IR frame; -1 until the
        /// first frame arrives, which makes the first frame always count as a range change.
        /// </summary>
        private int _mostRecentCalibrationRangeIndex = -1;
        /// <summary>
        /// Written by the FinishCameraRequest callback thread and polled by SendCameraCommand on
        /// the caller's thread.
        /// </summary>
        private string _cameraCommandStringResult = string.Empty;
        #endregion

        #region Events
        public event EventHandler StopRecordingEvent;

        public event EventHandler StopSequencingEvent;

        /// <summary>
        /// No event is raised while RecordContinuously is set, including when the user stops a
        /// continuous recording; only single recordings raise it, after StopRecording(bool) has
        /// closed the file.
        /// </summary>
        protected virtual void OnStopRecording()
        {
            if (StopRecordingEvent != null && !_recordingSettings.RecordContinuously)
            {
                StopRecordingEvent(this, EventArgs.Empty);
            }
        }

        protected virtual void OnStopSequencing()
        {
            if (StopSequencingEvent != null)
            {
                StopSequencingEvent(this, EventArgs.Empty);
            }
        }

        public event EventHandler SubwindowModeChanged;

        /// <summary>
        /// The flag is set before listeners run, so a handler that inspects the source already sees
        /// the change marked.
        /// </summary>
        protected virtual void OnSubwindowModeChanged()
        {
            _subwindowModeChanged = true;
            if (SubwindowModeChanged != null)
            {
                SubwindowModeChanged(this, EventArgs.Empty);
            }
        }

        public event EventHandler CalibrationRangeChanged;

        /// <summary>
        /// Marks the range as changed so the processing thread rebuilds its pipeline on the next IR
        /// frame, then notifies listeners and refreshes the CalibrationRangeID label. It is called
        /// from the processing thread when a frame reports a new range index, so listeners cannot
        /// assume they run on the UI thread.
        /// </summary>
        protected virtual void OnCalibrationRangeChanged()
        {
            _rangeChanged = true;
            if (CalibrationRangeChanged != null)
            {
                CalibrationRangeChanged(this, EventArgs.Empty);
            }

            RaisePropertyChanged(nameof(CalibrationRangeID));
        }
        #endregion

        #region Methods
        /// <summary>
        /// Produces labels such as "640x480", the form that Subwindows lists and
        /// ParseSubwindowLabel reads back.
        /// </summary>
        string FormatSubwindowLabel(Size sz)
        {
            return string.Format("{0}x{1}", sz.Width, sz.Height);
        }

        /// <summary>
        /// Inverse of FormatSubwindowLabel: "320x240" gives Size(320, 240), while any text that
        /// does not split on 'x' into exactly two integers, such as "auto", gives Size(-1, -1).
        /// </summary>
        Size ParseSubwindowLabel(string s)
        {
            string[] parts = s.Split('x');
            if (parts.Length == 2)
            {
                int w, h;
                if (int.TryParse(parts[0], out w) && int.TryParse(parts[1], out h))
                {
                    return new Size(w, h);
                }
            }
            return new Size(-1, -1);
        }
        #endregion

        #region Public attributes

        /// <summary>
        /// Label for the current subwindow mode w/x h
        /// </summary>
        public override string Subwindow
        {
            // Lazily reads the mode from the engine the first time; if the engine throws, the
            // first entry of AvailableSubwindows is used instead.
            get
            {
                if (_subwindowMode.Width <= 0)
                {
                    try
                    {
                        _subwindowMode = _engine.Subwindow;
                    }
                    catch
                    {
                        _subwindowMode = _engine.AvailableSubwindows.First();
                    }
                }
                return string.Format("{0}x{1}", _subwindowMode.Width, _subwindowMode.Height);
            }
            set
            {
                // The change is applied only after the user confirms in a modal dialog, so this
                // setter has to run on the UI thread.
                if (MessageBox.Show(Selmetra.Thermography.IRAccess.Language.LanguageLookup.GetString("CONFIRM_SUBWINDOW_CHANGE"), "", MessageBoxButton.YesNo, MessageBoxImage.Question) == MessageBoxResult.Yes)
                {
                    Size s = this.ParseSubwindowLabel(value);
                    if (_subwindowMode != s)
                    {
                        _subwindowMode = s;
                        // SetSubwindowMode issues the engine change before OnSubwindowModeChanged
                        // notifies listeners.
                        this.SetSubwindowMode();
                        this.OnSubwindowModeChanged();
                    }
                }
            }
        }

        public override string CalibrationRange
        {
            get
            {
                return _calibrationRange;
            }
            set
            {
                // Same confirmation as the Subwindow setter; declining leaves the range unchanged.
                if (MessageBox.Show(Selmetra.Thermography.IRAccess.Language.LanguageLookup.GetString("CONFIRM_CALIBRATION_CHANGE"), "", MessageBoxButton.YesNo, MessageBoxImage.Question) == MessageBoxResult.Yes)
                {
                    if (_calibrationRange != value)
                    {
                        _calibrationRange = value;
                        // Calibrate looks up the range by this new label, so the field must be
                        // assigned first.
                        this.Calibrate();
                        this.OnCalibrationRangeChanged();
                        this.RaisePropertyChanged(nameof(CalibrationRangeID));
                    }
                }
            }
        }

        public string CalibrationRangeID
        {
            get
            {
                // Reads the index last written by the processing thread and checks it against the
                // range list; a range with CalibRangeIndex 2 shows "Active: 3", and -1 gives an
                // empty string.
                int idx = _mostRecentCalibrationRangeIndex;
                if (idx >= 0 && idx < _engine.RangeInfo.Count)
                {
                    return string.Format("Active: {0:0}", _engine.RangeInfo[_mostRecentCalibrationRangeIndex].CalibRangeIndex + 1);
                }
                else
                {
                    return string.Empty;
                }
            }
        }

        public override IEnumerable<string> Subwindows
        {
            get
            {
                // Each engine size becomes a label such as "640x480", which the Subwindow setter
                // parses back into a Size.
                return _engine.AvailableSubwindows.Select(x => FormatSubwindowLabel(x));
            }
        }

        public override IEnumerable<string> CalibrationRanges
        {
            get
            {
                List<string> list = new List<string>();
                foreach (CalibrationRangeInfo_Interface r in _engine.RangeInfo)
                {
                    // Ranges with CalibRangeIndex 9 or more are not listed by label; a single
                    // "Autorange" entry is appended instead, which Calibrate maps to the range
                    // with index 9.
                    if (r.CalibRangeIndex < 9)
                    {
                        list.Add(r.GetDisplayLabel(this.TempUnit));
                    }
                }
                list.Add("Autorange");
                return list;
            }
        }

        public override bool IsCalibrated
        {
            get
            {
                return _isCalibrated;
            }
            set
            {
                if (_isCalibrated != value)
                {
                    _isCalibrated = value;
                    this.RaisePropertyChanged(nameof(IsCalibrated));
                }
            }
        }

        public virtual bool SupportsLaserSharp
        {
            get
            {
                // True for every model that IsProvOrCreed does not match.
                return !IsProvOrCreed;
            }
        }

        public bool IsRecording
        {
            get
            {
                return _startRecordingTime != DateTime.MinValue;
            }
        }

        public bool IsSequencing
        {
            get;
            set;
        }

        public EmissivityBGTempTransmission EBT
        {
            get
            {
                return _engine.EBT;
            }
        }

        public Camera_RemoteControl_Interface RemoteControlInterface
        {
            get
            {
                // Always returns null for this source.
                return null;
            }
        }

        public IRImageRenderingInfo ImageRendering
        {
            get
            {
                // Requires the engine to also implement Camera_Interface; the cast throws
                // otherwise.
                return ((Camera_Interface)_engine).ImageRendering;
            }
        }

        public override double Emissivity
        {
            get
            {
                return _emissivity;
            }
            set
            {
                // The background task sends the value to the engine, which returns the value it
                // accepted; that returned value, not the requested one, is stored and announced.
                if (_emissivity != value)
                {
                    // IsCalibrated is false from here until the continuation runs on the UI
                    // context.
                    this.IsCalibrated = false;

                    Task.Factory.StartNew(() =>
                    {
                        if (_irImg != null)
                        {
                            _irImg.SetEmissivity(value);
                        }
                        // Continuations created with
                        // TaskScheduler.FromCurrentSynchronizationContext need a synchronization
                        // context, so this setter must be called from the UI thread; the
                        // continuation runs whether or not the task faulted.
                        _emissivity = EBT.SetEmissivity(value);
                    }).ContinueWith(t =>
                    {
                        this.IsCalibrated = true;
                        this.RaisePropertyChanged(nameof(Emissivity));
                    },
                    TaskScheduler.FromCurrentSynchronizationContext());
                }
            }
        }

        public override double BackgroundTemp
        {
            get
            {
                return _backgroundTemp;
            }
            set
            {
                if (_backgroundTemp != value)
                {
                    this.IsCalibrated = false;

                    Task.Factory.StartNew(() =>
                    {
                        if (_irImg != null)
                        {
                            _irImg.SetBackgroundTemp(value, TempUnit);
                        }
                        // The accepted value is rounded to two decimals, e.g. 21.4567 becomes
                        // 21.46.
                        _backgroundTemp = Math.Round(EBT.SetBackgroundTemp(value, TempUnit), 2);
                    }).ContinueWith(t =>
                    {
                        this.IsCalibrated = true;
                        this.RaisePropertyChanged(nameof(BackgroundTemp));
                    }, TaskScheduler.FromCurrentSynchronizationContext());
                }
            }
        }
        /// <summary>
        /// Transmission coefficient expressed as an integer percentage
        /// </summary>
        public override double Transmission
        {
            get
            {
                return _transmission;
            }
            set
            {
                // Compares the stored whole percent with the requested value, so setting 95 twice
                // does nothing the second time.
                if (_transmission != value)
                {
                    this.IsCalibrated = false;

                    Task.Factory.StartNew(() =>
                    {
                        if (_irImg != null)
                        {
                            // Percent becomes a coefficient: 95 is sent as 0.95.
                            _irImg.SetTransmissionCorrectionCoefficient((float)(value * 0.01));
                        }
                        float temp = EBT.SetTransmissionCorrectionCoefficient((float)(value * 0.01)) * 100.0F;
                        // The accepted coefficient is scaled back and rounded half away from zero:
                        // 0.955 becomes 95.5, then 96.
                        _transmission = (int)Math.Round(temp, 0, MidpointRounding.AwayFromZero);
                        // Values below 10 percent are held at 10, e.g. an accepted 0.05 is stored
                        // as 10.
                        if (_transmission < 10)
                        {
                            _transmission = 10;
                        }

                    }).ContinueWith(t =>
                    {
                        this.IsCalibrated = true;
                        this.RaisePropertyChanged(nameof(Transmission));
                    }, TaskScheduler.FromCurrentSynchronizationContext());
                }
            }
        }
        public override int AutoFocus
        {
            set
            {
                // Only toggles IsCalibrated to false and back to true through an empty task; no
                // focus command is sent.
                this.IsCalibrated = false;
                Task.Factory.StartNew(() =>
                {
                    // nop
                }).ContinueWith(t =>
                {
                    this.IsCalibrated = true;
                }, TaskScheduler.FromCurrentSynchronizationContext());
            }
        }

        public bool NonLaserSharpAutoFocus
        {
            get
            {
                return true;
            }
        }

        public IRDataFrame_Streaming SavedIRFrame
        {
            get
            {
                // Returns a clone of the latest frame so the caller can keep it while the engine
                // thread replaces _savedIRFrame.
                return IRDataFrame_Streaming.Clone(_savedIRFrame);
            }
        }

        public VisibleDataFrame_Streaming SavedVisibleFrame
        {
            get
            {
                // Prefers the last real visible frame; otherwise builds one from the file bytes,
                // tagged with the latest IR frame's index, receive time and header, and returns
                // null when either is missing.
                if (_savedVisibleFrame != null)
                {
                    return VisibleDataFrame_Streaming.Clone(_savedVisibleFrame);
                }
                else if (_temporaryVLData != null && _savedIRFrame != null)
                {
                    return VisibleDataFrame_Streaming.Clone(VisibleDataFrame_Streaming.New(_savedIRFrame.FrameIndex, _savedIRFrame.FrameReceivedTime, _savedIRFrame.IrHeader, _temporaryVLData));
                }
                else
                {
                    return null;
                }
            }
        }

        /// <summary>
        /// Blocks the caller until at least 60 IR frames have arrived during a focus motor sweep,
        /// then returns them in arrival order.
        /// </summary>
        public override IRDataFrame[] GetMultiSharpIRDataFrames()
        {
            int framesToCapture = 60; //stated in multisharp module

            // Creating the queue diverts incoming IR frames from the processing queue to this one,
            // so normal rendering and recording receive no IR frames while the capture runs.
            _queuedUpMultiSharpFrames = new ConcurrentQueue<IRDataFrame_Streaming>();
            // The sweep parameters are sent as raw float bit patterns by SweepMotor; the reply
            // text is not checked.
            SweepMotor(10.0F, 10.0F, 150.0F, 20000.0F);


            // Frames arriving during this 300 ms pause are already queued and count toward the 60.
            Thread.Sleep(300);

            // The wait ends only when the queue reaches the count.
            while (_queuedUpMultiSharpFrames.Count < framesToCapture)
            {
                Thread.Sleep(10);
            }

            var results = _queuedUpMultiSharpFrames;
            // Clearing the field restores normal routing; frames queued between reaching 60 and
            // this line are also returned, so the result can hold more than 60.
            _queuedUpMultiSharpFrames = null;
            var list = new List<IRDataFrame>();
            foreach (var item in results)
            {
                list.Add(item);
            }
            return list.ToArray();

        }
        //Performs a sweep() operation
        private string SweepMotor(float fmAcceleration, float maxVelocity, float nearFocus, float farFocus)
        {

            // Builds a MOTOR SWEEP command whose four arguments are the lowercase hex bit patterns
            // of the floats: (10, 10, 150, 20000) gives
            // /engine/:MOTOR%20SWEEP%2041200000%2041200000%2043160000%20469c4000. The camera's
            // reply text is returned.
            var sBuilder = new System.Text.StringBuilder();
            sBuilder.Append("/engine/:MOTOR%20SWEEP");
            sBuilder.Append("%20" + ConvertFloatParameterToHex(fmAcceleration).ToString("x"));
            sBuilder.Append("%20" + ConvertFloatParameterToHex(maxVelocity).ToString("x"));
            sBuilder.Append("%20" + ConvertFloatParameterToHex(nearFocus).ToString("x"));
            sBuilder.Append("%20" + ConvertFloatParameterToHex(farFocus).ToString("x"));

            var cameraCommand = sBuilder.ToString();
            //Wait until we got a result.
            return SendCameraCommand(cameraCommand);

        }


        /// <summary>
        /// Sends a GET to the camera and polls up to 500 times at 5 ms intervals, so at least 2.5
        /// s, for FinishCameraRequest to store a reply. Returns the trimmed body, or an empty
        /// string on timeout or any exception.
        /// </summary>
        public string SendCameraCommand(string cmdString)
        {
            var result = string.Empty;

            try
            {
                var req = (HttpWebRequest)WebRequest.Create(("http://" + ip) + cmdString);
                req.Method = "GET";
                req.Timeout = 2000;

                // Cleared before the request so a reply left over from an earlier command is not
                // returned for this one.
                _cameraCommandStringResult = string.Empty;
                var beginResult = req.BeginGetResponse(new AsyncCallback(FinishCameraRequest), req);
                var cycleDelay = 500;
                // The wait ends on whichever comes first: the cycles run out, the async operation
                // reports completion, or a non-empty reply has been stored.
                while (cycleDelay-- > 0 && !beginResult.IsCompleted && string.IsNullOrEmpty(_cameraCommandStringResult))
                {
                    Thread.Sleep(5);
                }
                result = _cameraCommandStringResult;

            }
            catch (Exception ex)
            {

            }

            return result;


        }

        /// <summary>
        /// Runs on a thread-pool callback and stores the trimmed body in _cameraCommandStringResult
        /// for SendCameraCommand to pick up; an exception from EndGetResponse is not caught here.
        /// </summary>
        private void FinishCameraRequest(IAsyncResult result)
        {
            var requester = (HttpWebRequest)result.AsyncState;

            if (requester != null)
            {
                using (var response = requester.EndGetResponse(result))
                {
                    using (var stream = new StreamReader(response.GetResponseStream()))
                    {
                        _cameraCommandStringResult = stream.ReadToEnd().Trim();
                        response.Close();

                        stream.Close();
                    }
                }
            }
        }


        /// <summary>
        /// Synchronous variant: asks for JSON, reads and trims the whole body, and returns an empty
        /// string when the request throws.
        /// </summary>
        private static string SendHttpRequestAndReceiveTextResponse(HttpWebRequest req)
        {
            var responseText = string.Empty;
            try
            {
                req.Accept = "application/json";
                var respText = string.Empty;
                using (var response = req.GetResponse())
                {
                    if (response == null)
                    {
                        throw new ArgumentNullException("The response to the HttpWebRequest was NULL");
                    }

                    using (var stream = new StreamReader(response.GetResponseStream()))
                    {
                        respText = stream.ReadToEnd().Trim();
                        response.Close();
                        stream.Close();
                    }

                    responseText = respText;
                }

            }
            catch (Exception ex)
            {

            }

            return responseText;

        }
        /// <summary>
        /// Reinterprets the float's IEEE 754 bits as an unsigned integer rather than converting its
        /// value: 10.0f gives 0x41200000 and 150.0f gives 0x43160000.
        /// </summary>
        public uint ConvertFloatParameterToHex(float f)
        {
            return BitConverter.ToUInt32(BitConverter.GetBytes(f), 0);

        }


        /// <summary>
        /// Same clone-on-read behaviour as SavedIRFrame, exposed through the base type.
        /// </summary>
        public override IRDataFrame SavedIRDataFrame
        {
            get
            {
                return IRDataFrame_Streaming.Clone(_savedIRFrame);
            }
        }

        /// <summary>
        /// Same as SavedVisibleFrame, except it first tries to load the file bytes when they are
        /// not loaded yet.
        /// </summary>
        public override VisibleDataFrame SavedVisibleDataFrame
        {
            get
            {
                if (_savedVisibleFrame != null)
                {
                    return VisibleDataFrame_Streaming.Clone(_savedVisibleFrame);
                }
                else
                {
                    if (_temporaryVLData == null)
                    {
                        SetTempVL();
                    }

                    if (_temporaryVLData != null && _savedIRFrame != null)
                    {
                        return VisibleDataFrame_Streaming.Clone(VisibleDataFrame_Streaming.New(_savedIRFrame.FrameIndex, _savedIRFrame.FrameReceivedTime, _savedIRFrame.IrHeader, _temporaryVLData));
                    }
                    else
                    {
                        return null;
                    }
                }
            }
        }

        public override bool SupportsIRFusionBlending_internal
        {
            get
            {
                return true;
            }
        }

        public override bool SupportsIRFusionBlending
        {
            get
            {
                return SupportsIRFusionBlending_internal;
            }
        }

        public override bool FpsEnabled
        {
            get
            {
                return true;
            }
        }

        public override bool FocusEnabled
        {
            get
            {
                // Focus control is offered only for models matched by IsProvOrCreed; the null test
                // comes first because IsProvOrCreed dereferences _engine.
                return _engine != null && IsProvOrCreed;
            }
        }

        public bool IsProvOrCreed
        {
            get
            {
                // Case-insensitive substring test on the discovered model name: a name containing
                // RSE, INVALID or TV anywhere in it matches.
                return _engine.CurrentConnectedDevice.Device.DiscoveryInfo.ModelName.ToUpper().Contains("RSE") ||
                    _engine.CurrentConnectedDevice.Device.DiscoveryInfo.ModelName.ToUpper().Contains("INVALID") ||
                    _engine.CurrentConnectedDevice.Device.DiscoveryInfo.ModelName.ToUpper().Contains("TV");
            }
        }

        public override int FocusValue
        {
            get
            {
                return _focusValue; // Value expected to be between 0 and 300.
            }
            set
            {
                if (_focusValue != value)
                {
                    _focusValue = value;
                    this.RaisePropertyChanged(nameof(FocusValue));
                }
            }
        }

        public override string FocusDistance
        {
            get
            {
                return _focusDistance;
            }
            set
            {
                if (_focusDistance != value)
                {
                    _focusDistance = value;
                    this.RaisePropertyChanged(nameof(FocusDistance));
                }
            }
        }

        public override bool SupportsSubwindowing
        {
            get
            {
                return true;
            }
        }
        public override bool SupportsMultipleCalRanges
        {
            get
            {
                return true;
            }
        }

        public override bool SupportsMultiSharpCapture
        {
            get
            {
                return IsProvOrCreed;
            }
        }

        public override bool SupportsAutocapture
        {
            get
            {
                return IsProvOrCreed;
            }
        }




        /// <summary>
        /// Opens a new .is3 file for the processing thread to fill. The recorder receives no frames
        /// until StartProcessing writes them, and that loop also sets _startRecordingTime.
        /// </summary>
        public void StartRecording(RecordingSettings recordingSettings)
        {
            // Clears a stop request left from an earlier recording; otherwise the new recording
            // would close at its first written frame.
            _shouldStop = false;
            _recordingSettings = recordingSettings;
            int frameWidthToUse = 640; // which should be _engine.SensorWidth.
            int frameHeightToUse = 480; // which should be _engine.ImageRenderingInfo.PixelHeightOfFrame;
            var displayWidth = 640;
            var displayHeight = 480;
            if (_engine != null)
            {
                try
                {
                    // Display size follows the engine's current subwindow; if reading it throws,
                    // 640x480 is kept.
                    displayWidth = _engine.Subwindow.Width;
                    displayHeight = _engine.Subwindow.Height;
                }
                catch
                {

                }
            }

            // The recorder is created once and reused, so its sensor and display sizes are those
            // in effect at the first call.
            if (_videoRecorder == null)
            {
                _videoRecorder = new VideoRecorder(
                    true, //infraredExists
                    true, //visualExists
                    false, //updatesExist
                    true, //renderVisualAsAbgr // Use BGRA instead of YUY2 for backwards-compatibility
                    frameWidthToUse,//sensorWidth
                    frameHeightToUse, //sensorHeight
                    displayWidth, //displayWidth
                    displayHeight, //displayHeight
                    CompressionScheme.None, //compressionScheme
                    1, //numCompressionTracks
                    0, //GOP_ms
                    16, //workerThreads
                    0); //numSeconds
            }

            // A call while a recording is already running only replaces _recordingSettings and
            // clears the stop flag.
            if (!_videoRecorder.IsRecording)
            {

                // Continuous mode names segments base_NNN, e.g. Run_0001_001 and then
                // Run_0001_002; single recordings take the next free base name, such as Run_0002.
                string saveFile = _recordingSettings.RecordContinuously ? GetNextContinuousFileName() : GetNextSaveFilename();

                var filePath = Path.Combine(_recordingSettings.SaveLocation, saveFile + ".is3");

                // The file bytes are needed when the camera streams visible light only, because
                // frames are then written with them as visible data.
                if (_temporaryVLData == null)
                {
                    SetTempVL();
                }

                _videoRecordingFileName = filePath;

                // A continuous segment after the first starts at the receive time of the frame
                // that ended the previous segment; otherwise the start time is now.
                if (_lastFrameDateTime != DateTime.MinValue && _recordingSettings.RecordContinuously)
                {
                    _videoRecorder.StartRecording(filePath, _lastFrameDateTime);
                }
                else
                {
                    _videoRecorder.StartRecording(filePath, DateTime.Now);
                }
            }
        }

        /// <summary>
        /// Only sets a flag; the processing thread closes the file when it next writes a frame.
        /// </summary>
        public void StopRecording()
        {
            _shouldStop = true;
        }

        /// <summary>
        /// Closes the file by stopping the clock, writing serialized attachments (camera, image,
        /// calibration, visible metadata, markers) and closing the container. After an automatic
        /// stop in continuous mode, the next segment is opened at once.
        /// </summary>
        private void StopRecording(bool isStoppedByUser)
        {
            if (_videoRecorder != null && _videoRecorder.IsRecording)
            {
                _videoRecorder.StopRecording(DateTime.Now);
                var attachmentsData = GetAttachmentsData();
                _videoRecorder.WriteAttachmentsData(attachmentsData);
                _videoRecorder.CloseMatroskaFile();
                _startRecordingTime = DateTime.MinValue;

                // A user stop resets the segment counter and base name, so the next continuous
                // recording starts a new series of files.
                if (isStoppedByUser)
                {
                    _continuousRecordingIndex = 0;
                    _continousRecordingFile = null;
                }
                else
                {
                    if (_recordingSettings.RecordContinuously)
                    {
                        StartRecording(_recordingSettings);
                    }
                }

            }
        }

        /// <summary>
        /// Runs Sequencing on a thread-pool task and returns at once.
        /// </summary>
        public void StartSequencing(SequenceSettings sequenceSettings)
        {
            _stopSequencing = false;
            Task.Factory.StartNew(() =>
            {
                Sequencing(sequenceSettings);
            });
        }

        /// <summary>
        /// Saves an .is2 snapshot every Interval ms until AutoStopLength ms have passed or
        /// StopSequencing is called, then raises StopSequencingEvent. Saves run on their own tasks
        /// and are not awaited, so they can overlap and can still be running when the event fires.
        /// </summary>
        private async void Sequencing(SequenceSettings sequenceSettings)
        {
            IsSequencing = true;
            // AutoStopLength is in milliseconds: 60000 ends the loop one minute after the start.
            var finalTime = DateTime.Now.AddMilliseconds(sequenceSettings.AutoStopLength);
            var counter = 1;
            while (!_stopSequencing && DateTime.Compare(DateTime.Now, finalTime) < 0)
            {
                Task.Factory.StartNew(() =>
                {
                    // Files are named Location\Prefix_N.is2 with N counting from 1; the counter is
                    // read and incremented inside each save task.
                    SaveIs2(sequenceSettings.SaveLocation + "\\" + sequenceSettings.FilePrefix + "_" + counter++, null, false);
                });

                await Task.Delay(sequenceSettings.Interval);

            }
            OnStopSequencing();
            IsSequencing = false;

        }

        public void StopSequencing()
        {
            _stopSequencing = true;

        }

        /// <summary>
        /// Builds the same dictionary tree used for live loading from the latest IR frame and
        /// stamps it with the current time and the UI palette. It adds a cropped visible JPEG, the
        /// raw IR bytes and the stream header under Images/Main, then zips everything to fileName +
        /// ".is2".
        /// </summary>
        public void SaveIs2(string fileName, IDebuggingLogger log, bool showProgressBar)
        {
            IRDataFrame irDataFrame = this.SavedIRDataFrame;
            VisibleDataFrame_Streaming savedVisible = this.SavedVisibleDataFrame as VisibleDataFrame_Streaming;
            IRDataFrame_Streaming savedIR = irDataFrame as IRDataFrame_Streaming;
            bool mirror = false;
            bool flip = false;
            Bitmap bitmap = null;

            // The bitmap is decoded without mirroring or flipping; a missing visible frame leaves
            // bitmap null.
            if (savedVisible?.GetBitmapWithDecodingParam(mirror, flip) != null)
            {
                bitmap = savedVisible.GetBitmapWithDecodingParam(mirror, flip);
            }
            var sourceData = this.CreateOnlineSourceData(savedIR);
            if (sourceData.ContainsKey("Images"))
            {
                var images = sourceData["Images"] as Dictionary<string, object>;
                if (images.ContainsKey("Main"))  // Since all software defined image seems to be stored in "Main".  "User1" appear to be empty and no "users" are being used
                {
                    var main = images["Main"] as Dictionary<string, object>;
                    if (main.ContainsKey("IRImageInfo.gpbenc"))
                    {
                        var imageInfo = main["IRImageInfo.gpbenc"] as THERMAL_IMAGE_INFO_DATA_VGPB;
                        // The header may carry no timestamp; a new date object is created so the
                        // fields below can be set.
                        if (imageInfo.imageDateTime == null)
                        {
                            imageInfo.imageDateTime = new THERMAL_IMAGE_DATE_TIME();
                        }

                        // The saved palette is the one selected in the UI, not the one reported in
                        // the stream header.
                        imageInfo.irPaletteSetup.paletteScheme = this.Palette.PaletteScheme;
                        var now = System.DateTime.Now;
                        imageInfo.imageDateTime.year4Digits = now.Year;
                        imageInfo.imageDateTime.month = now.Month;
                        imageInfo.imageDateTime.day = now.Day;
                        // Time of day is stored as milliseconds since midnight, e.g. 13:30:00 is
                        // 48600000.
                        imageInfo.imageDateTime.millisecondsSinceStartOfTheDay = (int)now.TimeOfDay.TotalMilliseconds;
                    }
                    // A visible image is added only when a visible frame exists and the stream is
                    // not visible-light-only.
                    if (savedVisible?.GetBitmap() != null && bitmap != null && CurrentStreamingMode.Mode != StreamMode.VisibleLightOnly)
                    {
                        var dim = new System.Drawing.Size(bitmap.Width, bitmap.Height);
                        var viiStreaming = main["VLImageInfo.gpbenc"] as VL_IMAGE_METADATA_VGPB;
                        if (viiStreaming != null)
                        {
                            dim = new System.Drawing.Size(viiStreaming.vlDataWidth, viiStreaming.vlDataHeight);

                            // Crops an IR-sized rectangle from the center of the visible bitmap: a
                            // 640x480 bitmap with 320x240 IR data gives origin (160, 120).
                            var rect = new Rectangle(new System.Drawing.Point((bitmap.Width - savedIR.IrHeader.IrWidth) / 2, (bitmap.Height - savedIR.IrHeader.IrHeight) / 2), new System.Drawing.Size((int)savedIR.IrHeader.IrWidth, (int)savedIR.IrHeader.IrHeight));
                            bitmap = bitmap.Clone(rect, bitmap.PixelFormat);

                            // The metadata is rewritten to match the crop: picture-in-picture
                            // fields are disabled with -1, and the full-screen window covers the
                            // IR size at (0, 0).
                            viiStreaming.pipModeAreaHeight = viiStreaming.pipModeAreaWidth = -1;
                            viiStreaming.pipModeFOVWindowHeight = viiStreaming.pipModeFOVWindowWidth = -1;
                            viiStreaming.fsModeFOVWindowWidth = (int)savedIR.IrHeader.IrWidth;
                            viiStreaming.fsModeFOVWindowHeight = (int)savedIR.IrHeader.IrHeight;
                            viiStreaming.fsModeFOVWindowX = viiStreaming.fsModeFOVWindowY = 0;
                        }

                        // The image key encodes dim, which is the size from the visible metadata
                        // when present and otherwise the bitmap size.
                        var filename = StringUtilities.EncodingSizeIntoFilename(dim, ".jpg");
                        main.Add(filename, bitmap);
                    }
                    else
                    {
                        var viiStreaming = main["VLImageInfo.gpbenc"] as VL_IMAGE_METADATA_VGPB;
                        if (viiStreaming != null)
                        {
                            viiStreaming = null;
                        }
                    }

                    if (savedIR.PixelDataInBytes != null)
                    {
                        main.Add("IR.data", savedIR.PixelDataInBytes);
                    }
                    main.Add("Streaming.Header", savedIR.IrHeader);

                }
            }

            // ".is2" is appended to the name, so fileName should be given without an extension.
            Selmetra.Thermography.IRAccess.ZipFileLoader.SaveToZip(fileName + ".is2", sourceData, log, showProgressBar);
        }

        #endregion

        #region Constructor
        /// <summary>
        /// Initializes a new instance of the <see cref="StreamingImageSource"/> class.
        /// </summary>
        /// <param name="engine">The engine.</param>
        public StreamingImageSource(StreamingCamera_Interface engine)
        {
            // Order matters here: FocusEnabled and GetFocus need _engine, TurnOffAutoRange needs
            // ip, and the property-changed handler is attached only after SetCalibration, so the
            // notifications SetCalibration raises here do not reach the handler. StartListener
            // then starts streaming and the processing thread before focus polling starts.
            _engine = engine;
            this.Palettes = AllPalettes;
            // Single throws if the hot-metal scheme is missing from AllPalettes or appears more
            // than once.
            this.Palette = this.Palettes.Single(p => p.PaletteScheme == Selmetra.Thermography.IRAccess.ProtocolBuffers.PaletteSchemes.PALSCHEME_HOTMETAL);
            this.Saturation = this.Saturations.First();
            this.TemperatureAlarm = this.TemperatureAlarms.First();
            this.AlarmColor = Colors.Red;

            // Single requires exactly one listed streaming mode that matches the engine's current
            // mode.
            CurrentStreamingMode = StreamingModes.Single(s => s.Mode == _engine.CurrentStreamMode);
            BlendingLevel = _engine.ImageRendering.BlendingLevel;

            if (FocusEnabled)
            {
                // Reads the camera's focus before polling starts, so UpdateFocus begins from the
                // camera's current position.
                this.GetFocus();
            }

            ip = engine.CurrentConnectedDevice.Device.DiscoveryInfo.DeviceIP;

            // This request runs after ip is assigned above.
            this.TurnOffAutoRange();

            this.SetCalibration();

            this.PropertyChanged += this.StreamingImageSource_PropertyChanged;
            this.StartListener(engine);
            if (FocusEnabled)
            {
                this.StartPolling();
            }

            this.Markers.CollectionChanged += this.Markers_CollectionChanged;
            this.SetTempVL();
        }
        #endregion

        #region Event handlers

        /// <summary>
        /// Pushes UI-side property changes to the engine. Emissivity, background and transmission
        /// are handled in their own setters, so their cases do nothing.
        /// </summary>
        private void StreamingImageSource_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            switch (e.PropertyName)
            {
                case nameof(Emissivity):
                    break;

                case nameof(BackgroundTemp):
                    break;

                case nameof(Transmission):
                    break;

                case nameof(TempUnit):
                    // A unit change re-reads every EBT value and the range label in the new unit
                    // and announces them again.
                    this.SetCalibration();
                    break;

                case nameof(BlendingLevel):
                    _engine.ImageRendering.BlendingLevel = BlendingLevel;
                    break;

                case nameof(StreamingMode):
                    _engine.CurrentStreamMode = CurrentStreamingMode.Mode;
                    // Switching to visible-light-only also sets BlendingLevel to 255.
                    if (CurrentStreamingMode.Mode == StreamMode.VisibleLightOnly)
                    {
                        BlendingLevel = 255;
                    }
                    break;

                case nameof(CalibrationRange):
                    // Calibrate runs only when _calibrationRange no longer matches the label of
                    // the engine's current range.
                    if (_engine.CurrentRangeInfo?.GetDisplayLabel(TempUnit) != _calibrationRange)
                    {
                        this.Calibrate();
                    }
                    break;

                default:
                    break;
            }
        }

        //Camera engine needs to absorb the incoming data ASAP so it will raise events and pass along the data to us.
        private void _listener_IRImageReceived(object sender, int frameIndex, StreamMode imageType, IRDataFrame frame)
        {
            // Runs on the engine's receive thread. Non-streaming frames are ignored; each accepted
            // frame becomes the saved frame and goes to exactly one queue, the multi-sharp one
            // while a capture is running.
            if (!(frame is IRDataFrame_Streaming))
            {
                return;
            }

            // Stored before queuing, so the Saved* properties reflect the newest frame even while
            // the processing thread lags behind.
            _savedIRFrame = frame as IRDataFrame_Streaming;

            if (_queuedUpMultiSharpFrames != null)
            {
                _queuedUpMultiSharpFrames.Enqueue(_savedIRFrame);
            }
            else
            {
                _queuedUpFrames.Enqueue(_savedIRFrame);
            }


        }

        /// <summary>
        /// Visible counterpart of the IR handler, with a single queue and no capture diversion.
        /// </summary>
        private void _listener_VisibleImageReceived(object sender, int frameIndex, StreamMode imageType, VisibleDataFrame frame)
        {
            if (!(frame is VisibleDataFrame_Streaming))
            {
                return;
            }

            _savedVisibleFrame = frame as VisibleDataFrame_Streaming;
            _queuedUpFrames_Visible.Enqueue(_savedVisibleFrame);
        }

        /// <summary>
        /// Removed markers lose their graph data. Any change, including additions, flags the
        /// processing thread to rebuild _irImg so that its marker set matches Markers.
        /// </summary>
        private void Markers_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            if (e.Action == NotifyCollectionChangedAction.Remove)
            {
                foreach (var marker in e.OldItems.Cast<Marker>())
                {
                    this.ClearMarkerGraphData(marker);
                }
            }
            _markersChanged = true;
        }

        #endregion

        #region Private methods
        /// <summary>
        /// Focus thread body, running until StopPolling. It converts FocusValue to a distance in
        /// millimetres with d = round(101·e^(0.0142·FocusValue) + 50) and sends it when it changes.
        /// FocusValue 200 gives 101·e^2.84 ≈ 1728.7 + 50, so 1779, shown as 1.78 m; FocusValue 300
        /// gives 7202, shown as ∞.
        /// </summary>
        private void UpdateFocus()
        {
            // The interval is fixed once at thread start, from the frame rate of the first engine
            // range.
            if (_engine.RangeInfo[0].FramesPerSecond == 9)
            {
                msBetweenPoll = 1000;
            }
            else
            {
                msBetweenPoll = 100;
            }

            while (_pollFocus)
            {
                //pow(e,log(a)+b*U1_focus_val)

                var dist = Math.Round((101 * Math.Exp(Math.Log(1) + 0.0142 * _focusValue)) + 50);
                if (dist != dist_last)
                {
                    // Force the new position
                    var fd = EncodeFloat(Convert.ToSingle(dist));
                    // The distance is sent as the big-endian hex of the float, so 1779 becomes
                    // 0x44DE6000. FocusDistance and dist_last change only when the request was
                    // started without an exception, so a failed send is tried again on the next
                    // poll.
                    if (this.ForceFocusUpdate_GeminiOrion(fd))
                    {
                        FocusDistance = ParseDist(dist);
                        dist_last = dist;
                    }

                }

                Thread.Sleep(msBetweenPoll);
            }

        }

        /// <summary>
        /// Reads the camera's focus distance, treated as millimetres, and derives FocusDistance and
        /// FocusValue using the inverse of UpdateFocus's formula. A reply of 1779 gives 1.78 m and
        /// floor(70.4225·ln((1779 − 50)/101)) = 200. Returns true on every path.
        /// </summary>
        private bool GetFocus()
        {
            if (IsProvOrCreed)
            {
                // Only StreamingCamera_impl engines can report focus; other engines, and replies
                // of 0 or less, fall through to the defaults below.
                var creedEngine = _engine as StreamingCamera_impl;
                if (creedEngine != null)
                {
                    int focusValue = creedEngine.GetFocus();
                    if ( focusValue > 0)
                    {
                        //Convert the focus distance reported by the camera into a usable focus value (reference equation below)
                        // d = EXP(LN(1) + 0.0142 * FocusValue) * 101 + 50
                        // FocusValue= 70.4225 * LN(0.00990099 *(d - 50))

                         var foc = focusValue / (decimal)1000;
                        // Anything above 6.99 m is shown as infinity, e.g. a reply of 7202.
                        if (foc > 6.99m)
                        {
                            FocusDistance = "∞";
                        }
                        else
                        {
                            FocusDistance = foc.ToString("#.##") + " m";
                        }
                        // 0.00990099 is 1/101, undoing the factor 101 that UpdateFocus applies.
                        int newFocus = (int)Math.Floor(70.4225 * Math.Log(0.00990099 * (focusValue - 50)));

                        // The value is clamped to 0..300. Replies just above 50 give negative
                        // values: 100 gives floor(70.4225·ln(0.495)) = −50, which is stored as 0.
                        if (newFocus > 300)
                        {
                            newFocus = 300;
                        }

                        if (newFocus < 0)
                        {
                            newFocus = 0;
                        }


                        FocusValue = newFocus;
                        return true;

                    }
                }

            }

            //Default to empty & mid Focus Distance if we don't get a response from the camera request.
            this._focusDistance = "";
            // The defaults are written to the backing fields directly, so no property-change
            // notification is raised for them.
            this._focusValue = 150;
            return true;
        }

        /// <summary>
        /// Sends SET AUTORANGE 0 without waiting; true means only that the request was started, and
        /// FinishWebRequest closes the reply later.
        /// </summary>
        private bool TurnOffAutoRange()
        {
            try
            {
                var req = (HttpWebRequest)WebRequest.Create("http://" + ip + "/engine/:SET%20AUTORANGE%200");
                req.Method = "GET";
                req.KeepAlive = true;
                req.Timeout = 2000;
                req.BeginGetResponse(new AsyncCallback(FinishWebRequest), req);
                return true;
            }
            // Exception subclasses:
            // SocketException|IOException -- HTTP Server not available.
            catch (Exception e)
            {
            }
            return false;

        }

        /// <summary>
        /// Same fire-and-forget pattern as TurnOffAutoRange, with the distance already formatted by
        /// EncodeFloat; true means only that the request was started.
        /// </summary>
        private bool ForceFocusUpdate_GeminiOrion(string distance)
        {
            try
            {

                var req = (HttpWebRequest)WebRequest.Create("http://" + ip + "/engine/:FOCUS%20" + distance);
                req.Method = "GET";
                req.KeepAlive = true;
                req.Timeout = 2000;
                req.BeginGetResponse(new AsyncCallback(FinishWebRequest), req);
                return true;
            }
            // Exception subclasses:
            // SocketException|IOException -- HTTP Server not available.
            catch (Exception e)
            {
            }

            return false;
        }

        /// <summary>
        /// Closes the response, or the error response carried by a WebException, so the connection
        /// is released; every exception is swallowed.
        /// </summary>
        private void FinishWebRequest(IAsyncResult result)
        {
            try
            {
                var requester = result.AsyncState as HttpWebRequest;
                if (requester != null)
                {
                    using (var response = requester.EndGetResponse(result))
                    {
                        response.Close();
                    }
                }
            }
            catch (WebException ex)
            {
                ex.Response?.Close();
            }
            catch (Exception ex)
            {
            }
        }


        /// <summary>
        /// Converts millimetres to a metre label: 1779 gives "1.78 m", and anything above 6.99 m
        /// gives "∞".
        /// </summary>
        private string ParseDist(double dist)
        {
            decimal foc = (decimal)dist / 1000;
            if (foc > 6.99m)
            {
                return "∞";
            }
            return foc.ToString("#.##") + " m";
        }

        /// <summary>
        /// BitConverter returns bytes in host order; reversing them gives big-endian on a
        /// little-endian host, so 1779f becomes "0x44DE6000".
        /// </summary>
        private string EncodeFloat(float f)
        {
            return "0x" + BitConverter.ToString(Enumerable.Reverse(BitConverter.GetBytes(f)).ToArray()).Replace("-", "");
        }

        /// <summary>
        /// Reads the file beside the entry assembly once. When the read fails the field stays null,
        /// so a later call tries again.
        /// </summary>
        private void SetTempVL()
        {
            if (_temporaryVLData == null)
            {
                try
                {
                    string assemblyPath = Path.GetDirectoryName(System.Reflection.Assembly.GetEntryAssembly().Location);
                    _temporaryVLData = File.ReadAllBytes(assemblyPath + @"\TemporaryVisualLightData.BIN");
                }
                catch (Exception ex)
                {

                }
            }
        }

        /// <summary>
        /// Copies the engine's EBT values and current range into the backing fields without going
        /// through the setters, so no engine calls or background tasks run. It then announces each
        /// property and marks the source calibrated.
        /// </summary>
        private void SetCalibration()
        {
            _emissivity = EBT.GetEmissivity();
            // Truncates: a coefficient of 0.955 gives 95, whereas the Transmission setter would
            // round it to 96.
            _transmission = (int)(EBT.GetTransmissionCorrectionCoefficient() * 100);
            _backgroundTemp = EBT.GetBackgroundTemp(TempUnit);
            // Null when the engine has no current range.
            _calibrationRange = _engine.CurrentRangeInfo?.GetDisplayLabel(TempUnit);

            this.RaisePropertyChanged(nameof(CalibrationRange));
            this.RaisePropertyChanged(nameof(CalibrationRanges));
            this.RaisePropertyChanged(nameof(Subwindows));
            this.RaisePropertyChanged(nameof(Emissivity));
            this.RaisePropertyChanged(nameof(BackgroundTemp));
            this.RaisePropertyChanged(nameof(Transmission));
            this.IsCalibrated = true;
        }

        private void SetSubwindowMode()
        {
            // Determine if the current CalRange will be valid for the new subwindow

            if (_engine.RangeInfo.FirstOrDefault(x => x.GetDisplayLabel(TempUnit) == _calibrationRange) != null)
            {
                // Reached only when the current calibration label is among the engine's ranges;
                // otherwise the engine keeps its mode while _subwindowMode already holds the new
                // size.
                this.IsCalibrated = false;
                Task.Factory.StartNew(() =>
                {
                    // Runs on a background task; Width and Height follow the new mode, and the UI
                    // continuation clears marker graphs afterwards.
                    _engine.Subwindow = _subwindowMode;
                    this.Width = _subwindowMode.Width;
                    this.Height = _subwindowMode.Height;
                }).ContinueWith(t =>
                {
                    this.ClearMarkersGraphData();
                    this.IsCalibrated = true;
                }, TaskScheduler.FromCurrentSynchronizationContext());
            }
        }

        /// <summary>
        /// Resolves the label in _calibrationRange to an engine range, with "Autorange" mapping to
        /// the range whose CalibRangeIndex is 9, and applies it in the background. Nothing happens
        /// when no range matches.
        /// </summary>
        private void Calibrate()
        {
            CalibrationRangeInfo_Interface rangeInfo = _engine.RangeInfo.FirstOrDefault(x => x.GetDisplayLabel(TempUnit) == _calibrationRange);
            if (rangeInfo == null && _calibrationRange.StartsWith("Autorange"))
            {
                foreach (CalibrationRangeInfo_Interface r in _engine.RangeInfo)
                {
                    if (9 == r.CalibRangeIndex)
                    {
                        rangeInfo = r;
                        break;
                    }
                }
            }

            if (rangeInfo != null)
            {
                this.IsCalibrated = false;
                // User-defined markers are removed before the switch. ToArray is needed because
                // removing items while enumerating Markers directly would throw, and each removal
                // clears that marker's graph through Markers_CollectionChanged.
                foreach (Marker marker in this.Markers.Where(x => x.UserDefinedMarker).ToArray())
                {
                    this.Markers.Remove(marker);
                }

                Task.Factory.StartNew(() =>
                {
                    // The next IR frame then reports the new range index, which makes the
                    // processing thread rebuild its pipeline.
                    _engine.CurrentRangeInfo = rangeInfo;
                }).ContinueWith(t =>
                {
                    this.ClearMarkersGraphData();
                    this.IsCalibrated = true;
                },
                TaskScheduler.FromCurrentSynchronizationContext());
            }
        }

        /// <summary>
        /// Starts the focus thread at most once per instance.
        /// </summary>
        private void StartPolling()
        {
            if (_focusPollingThread == null)
            {
                _pollFocus = true;
                _focusPollingThread = new Thread(new ThreadStart(this.UpdateFocus))
                {
                    Name = "Polling Focus Thread"
                };
                _focusPollingThread.Start();
            }
        }

        /// <summary>
        /// Waits up to 2 s for UpdateFocus to see the cleared flag, which can take one sleep of up
        /// to 1 s, then aborts the thread.
        /// </summary>
        private void StopPolling()
        {
            if (_focusPollingThread != null)
            {
                _pollFocus = false;
                if (!_focusPollingThread.Join(2000))
                {
                    _focusPollingThread.Abort();
                }
            }
        }

        /// <summary>
        /// Queues are created before the event handlers are attached, because the handlers start
        /// enqueuing as soon as streaming starts. Any exception is swallowed, which leaves the
        /// source without streaming.
        /// </summary>
        private void StartListener(StreamingCamera_Interface engine)
        {
            Width = engine.Subwindow.Width;
            Height = engine.Subwindow.Height;

            _queuedUpFrames = new ConcurrentQueue<IRDataFrame_Streaming>();
            _queuedUpFrames_Visible = new ConcurrentQueue<VisibleDataFrame_Streaming>();

            try
            {

                engine.IRImageReceived += _listener_IRImageReceived;
                engine.VisibleImageReceived += _listener_VisibleImageReceived;

                engine.StartStreaming();

                if (_frameProcessingThread == null)
                {
                    _frameProcessingThread = new Thread(new ThreadStart(this.StartProcessing))
                    {
                        Name = "Processing Thread"
                    };
                    _frameProcessingThread.Start();

                    // Returns only once the processing thread is running.
                    while (!_frameProcessingThread.IsAlive)
                    {
                        Thread.Sleep(50);
                    }

                }
            }
            catch (Exception ex)
            {

            }
        }

        /// <summary>
        /// Discards queued frames and resets the frame counter; it does not stop the engine or any
        /// thread.
        /// </summary>
        private void StopListener()
        {
            if (_queuedUpFrames != null)
            {
                while (!_queuedUpFrames.IsEmpty)
                {
                    IRDataFrame_Streaming frame = null;
                    _queuedUpFrames.TryDequeue(out frame);
                }
            }

            if (_queuedUpFrames_Visible != null)
            {
                while (!_queuedUpFrames_Visible.IsEmpty)
                {
                    VisibleDataFrame_Streaming frame = null;
                    _queuedUpFrames_Visible.TryDequeue(out frame);
                }
            }
            _processedFrames = 0;
        }

        /// <summary>
        /// Processing thread body, running until Dispose sets _processingHaltRequested. Each pass
        /// drains up to 200 queue pairs (400 while recording), storing and recording every frame,
        /// then renders only the last IR frame dequeued and its visible frame. Under load,
        /// intermediate frames therefore reach storage and the file but are not displayed.
        /// </summary>
        private void StartProcessing()
        {
            int sourcePixelCount = 0;
            int finalPixelCount = 0;
            DateTime dtStart = DateTime.Now;
            _mostRecentCalibrationRangeIndex = -1;
            bool frameIsOlderRelease = false;


            if (_engine.CurrentConnectedDevice.Device.DiscoveryInfo.ModelName.ToUpper().StartsWith("TV") ||
                        _engine.CurrentConnectedDevice.Device.DiscoveryInfo.ModelName.ToUpper().Contains("INVALID") ||
                        _engine.CurrentConnectedDevice.Device.DiscoveryInfo.ModelName.ToUpper().StartsWith("RSE"))
            {
                frameIsOlderRelease = true;
            }


            while (!_processingHaltRequested)
            {
                IRDataFrame_Streaming passedFrame = null;
                VisibleDataFrame_Streaming passedVisibleFrame = null;

                // A count of loop iterations, not a time.
                long maxDequeueTime = 200;

                if (_videoRecorder != null && _videoRecorder.IsRecording)
                {
                    maxDequeueTime *= 2;
                }

                while ((_queuedUpFrames.Count > 0 || _queuedUpFrames_Visible.Count > 0) && maxDequeueTime > 0)
                {
                    // One IR and one visible frame are taken per iteration. TryDequeue writes null
                    // when a queue is empty, so after the loop passedFrame and passedVisibleFrame
                    // hold whatever the last iteration got.
                    var gotFrame = _queuedUpFrames.TryDequeue(out passedFrame);
                    var gotVisibleFrame = _queuedUpFrames_Visible.TryDequeue(out passedVisibleFrame);
                    --maxDequeueTime;
                    _processedFrames++;

                    if (gotFrame)
                    {
                        int rangeIndex = passedFrame.CalRangeIndex;
                        // A change in the range index carried by the frame marks the range as
                        // changed and notifies listeners. This includes the first frame after
                        // start, since the stored index is -1.
                        if (_mostRecentCalibrationRangeIndex != rangeIndex)
                        {
                            this._rangeChanged = true;
                            _mostRecentCalibrationRangeIndex = rangeIndex;
                            this.OnCalibrationRangeChanged();
                        }
                    }

                    // The pipeline is also built for the very first frame, when _frameStorage is
                    // still null. The image source, temperature source, palette and color engine
                    // are all recreated from fresh source data carrying this frame's calibration
                    // record.
                    if (gotFrame && (_markersChanged || _rangeChanged || _frameStorage == null))
                    {
                        _sourceData = this.CreateOnlineSourceData(passedFrame);
                        var update = this.getCalibrationData(passedFrame.IrHeader);
                        _sourceData["CalibrationData.gpbenc"] = update;
                        _irImg = StreamingDataSource_Image.Load(ImageTypes.Streaming, string.Empty, 0, _sourceData);
                        _frameStorage = _irImg.ImageEnergySource as ImageEnergySource_Streaming_Realtime;
                        _temperatureSource = _irImg.ImageTemperatureSource as ImageTemperatureSource_Gemini;
                        _palette = _irImg.Palette;
                        _colorEngine = ColorEngine_Implementation.New(_frameStorage, _temperatureSource, _palette, ref _sourceData);
                        _rangeChanged = _markersChanged = false;
                    }

                    if (gotFrame && _frameStorage != null)
                    {
                        _frameStorage.AddFrame(passedFrame);
                    }

                    // Frames received before the movie start time are not written.
                    if (_videoRecorder != null && _videoRecorder.IsRecording && passedFrame != null && _videoRecorder.MovieStartTime <= passedFrame.FrameReceivedTime)
                    {
                        _videoRecorder.IRTrackCompressionScheme[0] = CompressionScheme.None;
                        // The recording start time is taken from the recorder, or from now if the
                        // recorder has none, on the first frame written.
                        if (_startRecordingTime == DateTime.MinValue)
                        {
                            if (_videoRecorder.MovieStartTime != DateTime.MinValue)
                            {
                                _startRecordingTime = _videoRecorder.MovieStartTime;
                            }
                            else
                            {
                                _startRecordingTime = DateTime.Now;
                            }
                        }

                        if (gotVisibleFrame)
                        {
                            // Visible frames are written raw here; without a visible frame in
                            // visible-light-only mode, the file bytes are written instead.
                            _videoRecorder.WriteVLFrameOfData(0, passedFrame.FrameReceivedTime, passedVisibleFrame.PixelDataInBytes);
                        }
                        else if (_temporaryVLData != null && _engine.CurrentStreamMode == StreamMode.VisibleLightOnly)
                        {
                            _videoRecorder.WriteVLFrameOfData(0, passedFrame.FrameReceivedTime, _temporaryVLData);
                        }


                        if (gotFrame)
                        {
                            // Each IR record is the serialized header followed by the pixel bytes:
                            // a header of H bytes and P pixel bytes give one record of H + P
                            // bytes.
                            var pixelBytes = passedFrame.PixelDataInBytes;
                            var headerBytes = passedFrame.IrHeader.ToBytes();
                            byte[] combined = new byte[headerBytes.Length + pixelBytes.Length];

                            System.Buffer.BlockCopy(headerBytes, 0, combined, 0, headerBytes.Length);
                            System.Buffer.BlockCopy(pixelBytes, 0, combined, headerBytes.Length, pixelBytes.Length);

                            _videoRecorder.WriteIRFrameOfData(0, passedFrame.FrameReceivedTime, combined);

                        }

                        // Snapshot of the backlog at this moment, which bounds the drain below.
                        int numExtraFramesToQueue = _queuedUpFrames.Count;

                        // Stops when this frame's time reaches start + AutoStopLength ms, or when
                        // the user asked to stop. A start of 10:00:00 with 30000 ms stops at the
                        // first frame received at or after 10:00:30.
                        if ((DateTime.Compare(passedFrame.FrameReceivedTime, _startRecordingTime.AddMilliseconds(_recordingSettings.AutoStopLength))) >= 0 || _shouldStop)
                        {
                            // Retrieve 0 or more frames to handle buildup due to overloaded processing 
                            while (numExtraFramesToQueue-- > 0 && _shouldStop)
                            {
                                // Only on a user stop, the frames that were queued at the snapshot
                                // are written through ProcessFrame before the file closes.
                                ProcessFrame();
                            }
                            // Remembered so the next continuous segment starts at this frame's
                            // receive time.
                            _lastFrameDateTime = passedFrame.FrameReceivedTime;
                            StopRecording(_shouldStop);
                            OnStopRecording();
                        }

                    }




                }



                // Render step for the last frame of the pass. Palette settings are copied from the
                // UI properties on every pass, so UI changes take effect on the next rendered
                // frame.
                if (passedFrame != null)
                {
                    try
                    {



                        // The UI palette scheme is cast to the library's IR_PALETTE value.
                        _palette.Settings.PaletteScheme = (IR_PALETTE)this.Palette.PaletteScheme;
                        _palette.Settings.TempRange.TempUnits = this.TempUnit;
                        _palette.Settings.AutoscaleMode = this.IsAutoScale;
                        // Maps the UI saturation choice onto the palette; Custom leaves the
                        // colours as they are.
                        switch (this.Saturation.Type)
                        {
                            case PaletteSaturationType.None:
                                {
                                    if (_palette.Settings.AreSaturationColorsInUse == true)
                                    {
                                        _palette.Settings.EnableSaturationColors(false);
                                    }
                                    break;
                                }
                            case PaletteSaturationType.Standard:
                                {
                                    if (_palette.Settings.AreStdSaturationColorsInUse == false)
                                    {
                                        _palette.Settings.SelectStdSaturationColors();
                                    }
                                    break;
                                }
                            case PaletteSaturationType.BlueRed:
                                {
                                    _palette.Settings.SetSaturationColors(System.Drawing.Color.Blue, System.Drawing.Color.Red);
                                    break;
                                }
                            case PaletteSaturationType.BlackWhite:
                                {
                                    _palette.Settings.SetSaturationColors(System.Drawing.Color.Black, System.Drawing.Color.White);
                                    break;
                                }
                            case PaletteSaturationType.Custom:
                                {
                                    break;
                                }
                            default:
                                {
                                    break;
                                }
                        }

                        // Isotherm colouring is on only in isotherm alarm mode; its bounds and
                        // colour come from the alarm properties.
                        _palette.EnableIsotherms(this.TemperatureAlarm.Mode == ColorAlarmMode.Isotherm);
                        _palette.IsothermSettings.TempRange.SetLowBoundaryTemp(this.AlarmLowRange);
                        _palette.IsothermSettings.TempRange.SetHighBoundaryTemp(this.AlarmHighRange);
                        _palette.IsothermSettings.IsothermColor = System.Drawing.Color.FromArgb(AlarmColor.A, AlarmColor.R, AlarmColor.G, AlarmColor.B);

                        // Display range limits are stored in Celsius by the engine and converted
                        // to the UI unit.
                        MinRange = TemperatureMath.ConvertTemperatureUnits(_engine.CurrentRangeInfo.DisplayRange_MinC, TemperatureUnit.Celsius, this.TempUnit);
                        MaxRange = TemperatureMath.ConvertTemperatureUnits(_engine.CurrentRangeInfo.DisplayRange_MaxC, TemperatureUnit.Celsius, this.TempUnit);

                        // Kelvin limits pass through AdjustKelvinTemperature first, so a
                        // whole-number 273 K becomes 273.15 K before conversion.
                        MinCalibrationRange = TemperatureMath.ConvertTemperatureUnits(AdjustKelvinTemperature(_engine.CurrentRangeInfo.TminKelvin), TemperatureUnit.Kelvin, this.TempUnit);
                        MaxCalibrationRange = TemperatureMath.ConvertTemperatureUnits(AdjustKelvinTemperature(_engine.CurrentRangeInfo.TmaxKelvin), TemperatureUnit.Kelvin, this.TempUnit);

                        // With manual scaling, the UI's low and high values are read in the
                        // display unit and converted to Celsius for the palette; for example, a 68
                        // °F low becomes 20 °C. Unit values outside the three cases fall back to
                        // Celsius.
                        if (!this.IsAutoScale)
                        {
                            TemperatureUnit displayUnit = TemperatureUnit.Celsius;
                            switch (this.TempUnit)
                            {
                                case TemperatureUnit.Celsius:
                                    displayUnit = TemperatureUnit.Celsius;
                                    break;
                                case TemperatureUnit.Fahrenheit:
                                    displayUnit = TemperatureUnit.Fahrenheit;
                                    break;
                                case TemperatureUnit.Kelvin:
                                    displayUnit = TemperatureUnit.Kelvin;
                                    break;
                            }
                            _palette.Settings.TempRange.SetLowBoundaryTemp(new Temperature(displayUnit, this.LowRange).GetAs(TemperatureUnit.Celsius));
                            _palette.Settings.TempRange.SetHighBoundaryTemp(new Temperature(displayUnit, this.HighRange).GetAs(TemperatureUnit.Celsius));
                        }

                        // Energy values for this frame index are mapped to palette colours, giving
                        // the pixel grid that is passed to renderers.
                        int[,] pixelsCM = _colorEngine.GetColorMap(passedFrame.FrameIndex).MapEnergyGrid(_frameStorage.GetEnergyValues(passedFrame.FrameIndex, false, out sourcePixelCount, out finalPixelCount));
                        // Markers are updated for the same frame before it is passed to renderers.
                        FillMarkerData(passedFrame, passedFrame.IrHeader.IrWidth, passedFrame.IrHeader.IrHeight);
                        var frameArgs = new FrameEventArgs { PixelData = pixelsCM, MarkerStatistics = passedFrame.MarkerStats };
                        OnRenderFrameReceived(frameArgs);

                        System.TimeSpan durTime = DateTime.Now - dtStart;
                        // Frames are counted over a window: 60 dequeue iterations in 2.1 s show 28
                        // fps. The window restarts once it is longer than 2 s.
                        double fps = _processedFrames / (durTime.TotalMilliseconds / 1000);
                        this.Fps = (int)fps;

                        if (durTime.TotalMilliseconds > 2000)
                        {
                            dtStart = DateTime.Now;
                            _processedFrames = 0;
                        }

                    }
                    catch (NullReferenceException ex)
                    {

                    }


                    if (passedVisibleFrame != null)
                    {


                        if (frameIsOlderRelease == false)
                        {
                            if (passedVisibleFrame._visibleHeader.ModelNumber < 600)
                            {
                                frameIsOlderRelease = true;
                            }
                        }

                        int[,] pixelsVisible;
                        // Models whose name starts with TV or RSE, or contains INVALID, use the
                        // YVUY422 converter; all other models use YUVY422.
                        if (_engine.CurrentConnectedDevice.Device.DiscoveryInfo.ModelName.ToUpper().StartsWith("TV") ||
                        _engine.CurrentConnectedDevice.Device.DiscoveryInfo.ModelName.ToUpper().Contains("INVALID") ||
                        _engine.CurrentConnectedDevice.Device.DiscoveryInfo.ModelName.ToUpper().StartsWith("RSE"))
                        {
                            Bitmap bmp = null;
                            pixelsVisible = PixelUtilities.YVUY422_to_ABGR32(passedVisibleFrame.PixelDataInBytes, passedVisibleFrame.VisibleDataWidth, passedVisibleFrame.VisibleDataHeight, ref bmp);

                        }

                        else
                        {
                            pixelsVisible = PixelUtilities.YUVY422_to_ABGR32(passedVisibleFrame.PixelDataInBytes, passedVisibleFrame.VisibleDataWidth, passedVisibleFrame.VisibleDataHeight);

                        }
                        


                        // Default crop: an IR-sized rectangle centred in the visible image. For
                        // example, 640x480 visible with 320x240 IR gives (160, 120, 320, 240).
                        var rect = new Rectangle(new System.Drawing.Point((passedVisibleFrame.VisibleDataWidth - passedFrame.IRDataWidth) / 2, (passedVisibleFrame.VisibleDataHeight - passedFrame.IRDataHeight) / 2), new System.Drawing.Size(passedFrame.IRDataWidth, passedFrame.IRDataHeight));

                        //Check for Codyn.
                        if (passedFrame.IRDataWidth == 320 && passedVisibleFrame._visibleHeader.Fusion_x_Start == 0x8000)
                        {
                            // With 320-wide IR data and Fusion_x_Start 0x8000, the whole visible
                            // image is kept.
                            rect.X = 0;
                            rect.Y = 0;
                            rect.Width = passedVisibleFrame.VisibleDataWidth;
                            rect.Height = passedVisibleFrame.VisibleDataHeight;
                        }

                        //And now for Ti's.
                        if (passedVisibleFrame._visibleHeader.Fusion_x_Start == 0x8001)
                        {
                            // Fusion_x_Start 0x8001 keeps the middle three quarters: 640x480 gives
                            // (80, 60, 480, 360).
                            rect = new Rectangle(new System.Drawing.Point(passedVisibleFrame.VisibleDataWidth / 8, passedVisibleFrame.VisibleDataHeight / 8), new System.Drawing.Size((passedVisibleFrame.VisibleDataWidth) * 3 / 4, (passedVisibleFrame.VisibleDataHeight) * 3 / 4));
                        }

                        pixelsVisible = PixelUtilities.SelectRegion(pixelsVisible, rect);

                        
                        VisibleFrameEventArgs visargs = new VisibleFrameEventArgs { PixelData = pixelsVisible };
                        OnRenderVisibleFrameReceived(visargs);
                    }

                }
                else
                {
                    // Together with the sleep below, a pass waits 2 ms when nothing was rendered
                    // and 1 ms otherwise.
                    Thread.Sleep(1);
                }

                Thread.Sleep(1);

                // Raised at the end of any pass in which _processedFrames is exactly 1.
                if (_processedFrames == 1)
                {
                    OnFirstFrameLoaded();
                }
            }

        }

        /// <summary>
        /// Merges range records by calRangeIndex, with update records replacing originals, and
        /// returns them sorted by index with the update's calibration date and method. Originals
        /// {0, 1, 2} plus update {1} give 0, the updated 1, then 2.
        /// </summary>
        private CALIBRATION_DATA_VGPB UpdateCalDataRecords(CALIBRATION_DATA_VGPB original, CALIBRATION_DATA_VGPB updates)
        {
            CALIBRATION_DATA_VGPB merged = null;
            Dictionary<int, CALIBRATION_RANGE_INFO_VGPB> items = new Dictionary<int, CALIBRATION_RANGE_INFO_VGPB>();

            for (int i = 0; i < original.calRangesInfo.Count; i++)
            {
                var item = original.calRangesInfo[i];
                items[item.calRangeIndex] = item;
            }

            for (int i = 0; i < updates.calRangesInfo.Count; i++)
            {
                var item = updates.calRangesInfo[i];
                items[item.calRangeIndex] = item;
            }

            var keys = items.Keys.ToArray();
            Array.Sort(keys);

            merged = new CALIBRATION_DATA_VGPB();
            for (int i = 0; i < keys.Length; i++)
            {
                merged.calRangesInfo.Add(items[keys[i]]);
            }
            merged.cameraCalibrationDate = updates.cameraCalibrationDate;
            merged.cameraCalibrationMethod = updates.cameraCalibrationMethod;

            return merged;
        }

        /// <summary>
        /// Handles one queued frame outside the main loop, for draining the backlog when the user
        /// stops a recording. It rebuilds the pipeline if flagged, stores the frame and writes it
        /// to the recorder. It returns at once when the IR queue is empty, though one visible frame
        /// is still consumed.
        /// </summary>
        private void ProcessFrame()
        {
            IRDataFrame_Streaming passedFrame = null;
            VisibleDataFrame_Streaming passedVisibleFrame = null;

            _queuedUpFrames.TryDequeue(out passedFrame);
            var gotVisibleFrame = _queuedUpFrames_Visible.TryDequeue(out passedVisibleFrame);

            if (passedFrame == null)
            {
                return;
            }

            if (_markersChanged || this._rangeChanged)
            {
                _sourceData = this.CreateOnlineSourceData(passedFrame);
                // Unlike the main loop, the calibration record is merged with the one built by
                // CreateOnlineSourceData, via UpdateCalDataRecords.
                var existing = _sourceData["CalibrationData.gpbenc"] as CALIBRATION_DATA_VGPB;
                var update = this.getCalibrationData(passedFrame.IrHeader);
                _sourceData["CalibrationData.gpbenc"] = this.UpdateCalDataRecords(existing, update);
                _irImg = StreamingDataSource_Image.Load(ImageTypes.Streaming, string.Empty, 0, _sourceData);
                _frameStorage = _irImg.ImageEnergySource as ImageEnergySource_Streaming_Realtime;
                _temperatureSource = _irImg.ImageTemperatureSource as ImageTemperatureSource_Gemini;
                _palette = _irImg.Palette;
                _colorEngine = ColorEngine_Implementation.New(_frameStorage, _temperatureSource, _palette, ref _sourceData);
                this._rangeChanged = this._markersChanged = false;
            }

            if (_frameStorage != null)
            {
                _frameStorage.AddFrame(passedFrame);
            }

            if (_videoRecorder != null && _videoRecorder.IsRecording && _videoRecorder.MovieStartTime <= passedFrame.FrameReceivedTime)
            {

                if (_startRecordingTime == DateTime.MinValue)
                {
                    _startRecordingTime = DateTime.Now;
                }

                if (gotVisibleFrame)
                {

                    // Visible frames here are converted to ABGR, scaled to the IR size from the
                    // visible header, before writing.
                    _videoRecorder.WriteVLFrameOfData(0, passedVisibleFrame.FrameReceivedTime, PixelUtilities.YUVY422_to_ABGR32_Scaled_Img(passedVisibleFrame.PixelDataInBytes, passedVisibleFrame.VisibleDataWidth, passedVisibleFrame.VisibleDataHeight, (int)passedVisibleFrame._visibleHeader.IrWidth, (int)passedVisibleFrame._visibleHeader.IrHeight));

                }
                else if (_temporaryVLData != null && _engine.CurrentStreamMode == StreamMode.VisibleLightOnly)
                {
                    _videoRecorder.WriteVLFrameOfData(0, passedFrame.FrameReceivedTime, _temporaryVLData);
                }

                var pixelBytes = passedFrame.PixelDataInBytes;
                var headerBytes = passedFrame.IrHeader.ToBytes();
                byte[] combined = new byte[headerBytes.Length + pixelBytes.Length];

                System.Buffer.BlockCopy(headerBytes, 0, combined, 0, headerBytes.Length);
                System.Buffer.BlockCopy(pixelBytes, 0, combined, headerBytes.Length, pixelBytes.Length);

                _videoRecorder.WriteIRFrameOfData(0, passedFrame.FrameReceivedTime, combined);

            }

        }

        /// <summary>
        /// Provides a dictionary containing Selmetra Connect *.gpbenc types with data based on the stream
        /// </summary>
        /// <param name="sampleFrame">A sample frame that the image meta data will be based on</param>
        /// <returns>An dictionary which contains structured information relative to the camera, area of interest and image properties</returns>
        public Dictionary<string, object> CreateOnlineSourceData(IRDataFrame_Streaming sampleFrame)
        {
            return this.CreateOnlineSourceData(new IRDataFrame_Streaming[] { sampleFrame });
        }

        /// <summary>
        /// Provides a dictionary containing Selmetra Connect *.gpbenc types with data based on the stream
        /// </summary>
        /// <param name="sampleFrame">A sample frame that the image meta data will be based on</param>
        /// <returns>An dictionary which contains structured information relative to the camera, area of interest and image properties</returns>
        public Dictionary<string, object> CreateOnlineSourceData(IRDataFrame_Streaming[] sampleFrame)
        {
            // Only sampleFrame[0] is read, so an empty array throws. The tree holds
            // CameraInfo.gpbenc, CalibrationData.gpbenc, Images/Main with IRImageInfo.gpbenc and
            // VLImageInfo.gpbenc, and Markers with Standard and UserDefined.
            Dictionary<string, object> sourceData = new Dictionary<string, object>();
            var camInfo = this.getCameraInformation(sampleFrame[0].IrHeader);
            var imgInfo = this.getImageInformation(sampleFrame[0].IrHeader, false);
            var calDats = this.getCalibrationData(sampleFrame[0].IrHeader);
            // Passed empty, so getImageMetadata finds no [Merge] section and uses unit scales.
            var decodingParams = new Dictionary<string, Dictionary<string, string>>();
            var meta = this.getImageMetadata(sampleFrame[0].IrHeader, decodingParams);
            var markers = new Dictionary<string, object>();
            var users = new Dictionary<string, object>();

            foreach (var marker in this.Markers)
            {
                // Only the four standard marker kinds go under Standard, keyed by their
                // StandardMarkerKeyName.
                if (marker is HotPointMarker || marker is ColdPointMarker || marker is CenterPointMarker || marker is CenterBoxMarker)
                {
                    markers.Add(marker.StandardMarkerKeyName, marker.Instance);
                }
            }

            // Also rebuilds _userDefMarkersMap, which the per-frame marker update relies on.
            this.FillUserDefinedMarkers(users);

            sourceData.Add("CameraInfo.gpbenc", camInfo);
            sourceData.Add("CalibrationData.gpbenc", calDats);
            var main = new Dictionary<string, object>();
            main.Add("IRImageInfo.gpbenc", imgInfo);
            main.Add("VLImageInfo.gpbenc", meta);

            var images = new Dictionary<string, object>();
            images.Add("Main", main);
            sourceData.Add("Images", images);

            var markerCollection = new Dictionary<string, object>();
            markerCollection.Add("Standard", markers);
            markerCollection.Add("UserDefined", users);
            sourceData.Add("Markers", markerCollection);
            return sourceData;
        }

        /// <summary>
        /// Builds a one-range calibration record from the header, dated today with run 1; returns
        /// null if anything throws.
        /// </summary>
        public CALIBRATION_DATA_VGPB getCalibrationData(StreamingHeaderHandler.StreamingHeader irHeader)
        {
            try
            {
                CALIBRATION_DATA_VGPB calDat = new CALIBRATION_DATA_VGPB();
                calDat.cameraCalibrationDate = new CALIBRATION_DATE();
                calDat.cameraCalibrationDate.calibrationYear4Digits = System.DateTime.Now.Year;
                calDat.cameraCalibrationDate.calibrationMonth = System.DateTime.Now.Month;
                calDat.cameraCalibrationDate.calibrationDay = System.DateTime.Now.Day;
                calDat.cameraCalibrationDate.calibrationRun = 1;
                calDat.calRangesInfo.Add(irHeader.CalibrationRangeInfo);

                return calDat;
            }
            catch { }

            return null;
        }

        /// <summary>
        /// Fills camera identity from the header and fixed values for everything else; returns null
        /// if anything throws.
        /// </summary>
        private THERMAL_IMAGER_INFO_DATA_GPB getCameraInformation(StreamingHeaderHandler.StreamingHeader irHeader)
        {
          
            try
            {
                THERMAL_IMAGER_INFO_DATA_GPB info = null;

                var serial = irHeader.LensSerialNumber;
                info = new THERMAL_IMAGER_INFO_DATA_GPB();

                info.companyName32Chars = "Selmetra";
                info.irEngineSerialNumber32Chars = serial;
                info.cameraFamily = irHeader.CameraFamily;
                var cameraName = irHeader.CameraName;
                info.cameraModelNumber = (int)irHeader.ModelNumber;

                info.cameraCapabilityFlags = 0;

                var modelName = cameraName;
                info.cameraSerialNumber32Chars = modelName + ", " + serial;
                info.modelName32Chars = modelName;

                // Camera display information
                info.endUserPresentationWidth = 960;
                info.endUserPresentationHeight = 720;
                var subWindow = _engine.Subwindow;
                // Presentation size follows the engine's subwindow, replacing the 960x720 set just
                // above.
                info.endUserPresentationWidth = this._engine.Subwindow.Width;
                info.endUserPresentationHeight = this._engine.Subwindow.Height;

                // Video file information (Not applicable for IS2 save)
                info.thermalImagerEndianness = ENCODING_ENDIANNESS.T_ENCODING_BIG_ENDIAN;
                info.thermalImagerThumbnailWidth = 64;
                info.thermalImagerThumbnailHeight = 64;
                info.thermalImagerThumbnailFormat = THUMBNAIL_DATA_FORMAT.THUMBNAIL_DATA_FORMAT_YUV422;

                // Sensor information
                info.irSensorHeight = (int)irHeader.IrHeight;
                info.irSensorWidth = (int)irHeader.IrWidth;

                info.minimumCenterBoxWidth = 10;
                info.minimumCenterBoxHeight = 10;
                // The centre box is limited to three quarters of the sensor: a 320x240 sensor
                // gives at most 240x180.
                info.maximumCenterBoxWidth = (info.irSensorWidth / 4) * 3;
                info.maximumCenterBoxHeight = (info.irSensorHeight / 4) * 3;
                info.centerPointPixelIndex = -1;
                info.numCenterPointPixels = -1;

                // Calibration information
                info.cameraCalibrationDate = new CALIBRATION_DATE();
                info.cameraCalibrationDate.calibrationYear4Digits = -1;
                info.cameraCalibrationDate.calibrationMonth = -1;
                info.cameraCalibrationDate.calibrationDay = -1;
                info.cameraCalibrationDate.calibrationRun = -1;

                // Software version is not available at this point: using a default.
                info.softwareVersion = new VERSION_DATA_VGPB();
                info.softwareVersion.versionMajor = 1;
                info.softwareVersion.versionMid = 0;
                info.softwareVersion.versionMin = 0;

                // Visual Data Information
                info.vlSensorHeight = 480;
                info.vlSensorWidth = 640;

                return info;

            }
            catch { }

            return null;
        }

        /// <summary>
        /// Describes one IR image: dimensions, data format, captured EBT, palette and distance, all
        /// taken from the header. Passing onSaveRecording true makes the palette follow the UI
        /// choice instead of the header.
        /// </summary>
        private THERMAL_IMAGE_INFO_DATA_VGPB getImageInformation(StreamingHeaderHandler.StreamingHeader irHeader, bool onSaveRecording = false)
        {
            try
            {
                THERMAL_IMAGE_INFO_DATA_VGPB info = new THERMAL_IMAGE_INFO_DATA_VGPB();

                info.frameIndex = 0;
                info.calRangeIndex = 0;

                var dt = irHeader.Timestamp;

                info.imageDateTime = dt;
                DateTime d = System.DateTime.Now;

                // A header year older than the current year, e.g. 1970, is replaced with the
                // current date and time.
                if (info.imageDateTime.year4Digits < d.Year)
                {
                    info.imageDateTime.year4Digits = d.Year;
                    info.imageDateTime.month = d.Month;
                    info.imageDateTime.day = d.Day;
                    info.imageDateTime.millisecondsSinceStartOfTheDay = (int)d.TimeOfDay.TotalMilliseconds;
                }

                info.irDataWidth = (int)irHeader.IrWidth;
                info.irDataHeight = (int)irHeader.IrHeight;
                info.numHeaderRows = 0;
                info.numFooterRows = 0;
                info.irDataFormat = IR_DATA_FORMAT.IR_DATA_FORMAT_TOP_DOWN_FIXEDPOINTTEMPERATURE; // Linear temperature, 10mK per count with resolution scaled by value in irScaleFactor.
                info.irScaleFactor = 100; // Given in K (35C = 30315K)
                info.capturedEmissivity = irHeader.Emissivity;
                // Header temperatures are in Kelvin: AmbTemp 293.15 gives 20 °C.
                info.capturedBackgroundTempC = irHeader.AmbTemp - 273.15F;
                info.capturedTransmissionFactor = irHeader.TauP;

                info.basicPresentationFlags = new THERMAL_IMAGE_BASIC_PRESENTATION_FLAGS_VGPB();
                info.basicPresentationFlags.presentationTempUnits = TEMP_UNIT.CELSIUS;
                info.basicPresentationFlags.showRadiometricAnnotations = true;
                info.basicPresentationFlags.irAlphaLevel = 255;
                info.basicPresentationFlags.pipMode = 0;


                info.irPaletteSetup = new IR_PALETTE_DATA_VGPB();
                info.irPaletteSetup.paletteSize = 256;
                info.irPaletteSetup.paletteScaleMode = PaletteScaleMode.PSM_AUTO;
                info.irPaletteSetup.paletteSaturationColorsChoice = PaletteSaturationColorChoice.PSCC_STANDARD;
                info.irPaletteSetup.ultraContrastMode = PaletteModeType.LINEAR;

                // Palette limits are level ± span/2 in Kelvin, converted to Celsius below. Level
                // 300 with span 20 gives 290..310 K, which is 16.85..36.85 °C.
                var minTempC = irHeader.Level - (irHeader.Span / 2);
                var maxTempC = irHeader.Level + (irHeader.Span / 2);
                if (minTempC != double.NaN)
                {
                    info.irPaletteSetup.paletteRangeMinTempC = (float)minTempC - 273.15F; // Celsius
                }
                else
                {
                    info.irPaletteSetup.paletteRangeMinTempC = 0F;
                }

                if (minTempC != double.NaN)
                {
                    info.irPaletteSetup.paletteRangeMaxTempC = (float)maxTempC - 273.15F; // Celsius
                }
                else
                {
                    info.irPaletteSetup.paletteRangeMaxTempC = 0F;
                }

                PaletteSchemes scheme;
                // Maps the header's palette number to a scheme. Unknown numbers fall back to the
                // same scheme as 0, and 4 also selects red-blue saturation colours.
                switch (irHeader.Palette)
                {
                    case 0: // Grayscale
                        {
                            scheme = PaletteSchemes.PALSCHEME_PHANTOM_VVARIO;
                            break;
                        }
                    case 1: //  IronRed_Saturation
                        {
                            scheme = PaletteSchemes.PALSCHEME_PHANTOM_VBW;
                            break;
                        }
                    case 2: // Iron Red_IronRed
                        {
                            scheme = PaletteSchemes.PALSCHEME_PHANTOM_VIRON;
                            break;
                        }
                    case 3: // IronRed_Grayscale
                        {
                            scheme = PaletteSchemes.PALSCHEME_PHANTOM_BLRED;
                            break;
                        }
                    case 4: // Saturation Red_Blue
                        {
                            scheme = PaletteSchemes.PALSCHEME_PHANTOM_VBW;
                            info.irPaletteSetup.paletteSaturationColorsChoice = PaletteSaturationColorChoice.PSCC_REDBLUE;
                            break;
                        }
                    case 5: // Neva
                        {
                            scheme = PaletteSchemes.PALSCHEME_PHANTOM_RAINBOW;
                            break;
                        }
                    case 6: // Fe-Rainbow
                        {
                            scheme = PaletteSchemes.PALSCHEME_PHANTOM_STUF10;
                            break;
                        }
                    case 7: // Splital_blue-red
                        {
                            scheme = PaletteSchemes.PALSCHEME_PHANTOM_BKRED;
                            break;
                        }
                    case 8: // BluRed
                        {
                            scheme = PaletteSchemes.PALSCHEME_PHANTOM_FIRE;
                            break;
                        }
                    case 9: // GreenBlack
                        {
                            scheme = PaletteSchemes.PALSCHEME_PHANTOM_MENTHOL;
                            break;
                        }
                    case 10: // BlueGreenBlack
                        {
                            scheme = PaletteSchemes.PALSCHEME_PHANTOM_SEPIA;
                            break;
                        }
                    case 11:
                        {
                            scheme = PaletteSchemes.PALSCHEME_PHANTOM_SWVARIO;
                            break;
                        }
                    default:
                        {
                            scheme = PaletteSchemes.PALSCHEME_PHANTOM_VVARIO;
                            break;
                        }
                }

                info.irPaletteSetup.paletteScheme = scheme;

                if (onSaveRecording)
                {
                    info.irPaletteSetup.paletteScheme = this.Palette.PaletteScheme;
                }

                info.irPaletteSetup.tempAlarmMode = TEMP_ALARM_MODE.TEMP_ALARM_DISABLED;
                info.irPaletteSetup.tempAlarmRangeMinTempC = 0; // Celsius
                info.irPaletteSetup.tempAlarmRangeMaxTempC = 0; // Celsius

                if (irHeader.ObjDistance != double.NaN)
                {
                    info.distanceReading = new DISTANCE_READING();
                    // ObjDistance in metres becomes millimetres: 2.5 gives 2500.
                    info.distanceReading.distanceInMillimeters = 1000 * irHeader.ObjDistance; // Distance is in meters, so convert to mm.
                }

                if (info.humidityAdjustment == null && info.humidityAdjustment == null)
                {
                    info.humidityAdjustment = new HUMIDITY_ADJUSTMENT();
                    info.humidityAdjustment.humidityAdjustment = (0);
                }
                //This should always be set for newer files to avoid crashing SmartView by passing a null Object.
                info.airTemperatureAdjustment = new AIR_TEMPERATURE_ADJUSTMENT();
                // PathTemp converts from Kelvin to Celsius: 295.15 gives 22.
                info.airTemperatureAdjustment.airTemperatureAdjustment = Convert.ToDouble(irHeader.PathTemp + (-273.15F)); // Convert Kelvin to celius.



                return info;

            }
            catch { }

            return null;
        }

        /// <summary>
        /// Builds visible metadata from the header. Fusion scale factors apply only when
        /// definitions hold an enabled [Merge] section; otherwise the full-screen window is the
        /// visible size.
        /// </summary>
        private VL_IMAGE_METADATA_VGPB getImageMetadata(StreamingHeaderHandler.StreamingHeader irHeader, Dictionary<string, Dictionary<string, string>> definitions)
        {
            try
            {
                double irScaleX = 1;
                double irScaleY = 1;
                double BMPScaleX = 1;
                double BMPScaleY = 1;
                double irOffsetX = 0;
                double irOffsetY = 0;
                double BMPOffsetX = 0;
                double BMPOffsetY = 0;
                if (this.IsFusionMergeSupported(definitions))
                {
                    this.GetScalingParams(definitions, out irScaleX, out irScaleY, out BMPScaleX, out BMPScaleY, out irOffsetX, out irOffsetY, out BMPOffsetX, out BMPOffsetY);
                }

                VL_IMAGE_METADATA_VGPB info = new VL_IMAGE_METADATA_VGPB();

                // With BMP_Scale_X 0.5 and a 640-wide visible image, the window is 320 wide; the
                // cast truncates fractions.
                int width = (int)(irHeader.VisWidth * BMPScaleX);
                int height = (int)(irHeader.VisHeight * BMPScaleY);


                info.vlDataWidth = irHeader.VisWidth;
                info.vlDataHeight = irHeader.VisHeight;
                info.fovImageWidth = irHeader.IrWidth;
                info.fovImageHeight = irHeader.IrHeight;
                info.fovDataRequired = 1;
                info.fovDataFormat = VL_DATA_FORMAT.VL_DATA_FORMAT_JPEG;
                info.vlDataFormat = VL_DATA_FORMAT.VL_DATA_FORMAT_JPEG;
                info.vlOrientation = DATA_ORIENT.DATA_ORIENT_NO_CHANGE;
                info.pipModeAreaWidth = -1;
                info.pipModeAreaHeight = -1;
                info.pipModeFOVWindowX = -1;
                info.pipModeFOVWindowY = -1;
                info.pipModeFOVWindowWidth = -1;
                info.pipModeFOVWindowHeight = -1;
                info.fsModeFOVWindowX = 0;
                info.fsModeFOVWindowY = 0;
                info.fsModeFOVWindowWidth = width;
                info.fsModeFOVWindowHeight = height;

                return info;
            }
            catch { }

            return null;
        }

        /// <summary>
        /// True only when [Merge] has Enable and Activ both parsing as true, e.g. "True" or "true";
        /// a missing key or any other text gives false.
        /// </summary>
        private bool IsFusionMergeSupported(Dictionary<string, Dictionary<string, string>> definitions)
        {
            bool supported = false;
            Dictionary<string, string> mergeParams = null;
            if (definitions.TryGetValue("[Merge]", out mergeParams) && mergeParams != null)
            {
                string enabled = string.Empty;
                string active = string.Empty;
                mergeParams.TryGetValue("Enable", out enabled);
                mergeParams.TryGetValue("Activ", out active);
                bool isItEnabled = false;
                bool isItActive = false;
                bool.TryParse(enabled, out isItEnabled);
                bool.TryParse(active, out isItActive);
                if (isItEnabled && isItActive)
                {
                    supported = true;
                }
            }
            return supported;
        }

        /// <summary>
        /// Starts from identity values (scale 1, offset 0) and overrides each one found in [Merge].
        /// double.Parse throws on text it cannot parse, and the method always returns true.
        /// </summary>
        private bool GetScalingParams(Dictionary<string, Dictionary<string, string>> definitions, out double irScaleX, out double irScaleY, out double BMPScaleX, out double BMPScaleY, out double irOffsetX, out double irOffsetY, out double BMPOffsetX, out double BMPOffsetY)
        {
            bool success = true;
            Dictionary<string, string> mergeParams = null;
            irScaleX = 1;
            irScaleY = 1;
            BMPScaleX = 1;
            BMPScaleY = 1;
            irOffsetX = 0;
            irOffsetY = 0;
            BMPOffsetX = 0;
            BMPOffsetY = 0;
            if (definitions.TryGetValue("[Merge]", out mergeParams) && mergeParams != null)
            {
                string str = string.Empty;
                if (mergeParams.TryGetValue("IR_Scale_X", out str))
                {
                    irScaleX = double.Parse(str);
                }
                if (mergeParams.TryGetValue("IR_Scale_Y", out str))
                {
                    irScaleY = double.Parse(str);
                }
                if (mergeParams.TryGetValue("BMP_Scale_X", out str))
                {
                    BMPScaleX = double.Parse(str);
                }
                if (mergeParams.TryGetValue("BMP_Scale_Y", out str))
                {
                    BMPScaleY = double.Parse(str);
                }
                if (mergeParams.TryGetValue("IR_Offset_X", out str))
                {
                    irOffsetX = double.Parse(str);
                }
                if (mergeParams.TryGetValue("IR_Offset_Y", out str))
                {
                    irOffsetY = double.Parse(str);
                }
                if (mergeParams.TryGetValue("BMP_Offset_X", out str))
                {
                    BMPOffsetX = double.Parse(str);
                }
                if (mergeParams.TryGetValue("BMP_Offset_Y", out str))
                {
                    BMPOffsetY = double.Parse(str);
                }
            }
            return success;
        }

        /// <summary>
        /// Groups Markers by shape into name-keyed dictionaries under Points, Lines, Rectangles,
        /// Ellipses and Polygons, skipping the standard markers, and records each marker's per-type
        /// position in _userDefMarkersMap. Names must be unique within a type, because Add throws
        /// on a duplicate and the catch then ends the whole method.
        /// </summary>
        private void FillUserDefinedMarkers(Dictionary<string, object> usrDefMarkers)
        {
            try
            {

                this._userDefMarkersMap = new Dictionary<IR_MARKER_TYPE, Dictionary<int, Marker>>();

                var markersPoint = this.Markers.Where(m => m is PointMarker).ToList();
                var pointMarkers = new Dictionary<string, object>();
                this._userDefMarkersMap[IR_MARKER_TYPE.POINT] = new Dictionary<int, Marker>();
                var i = 0;
                foreach (var marker in markersPoint)
                {
                    // Hot, cold and centre points are PointMarkers but belong to the standard set.
                    if (marker is HotPointMarker || marker is ColdPointMarker || marker is CenterPointMarker)
                    {
                        continue;
                    }

                    pointMarkers.Add(marker.Name, marker.Instance);
                    this._userDefMarkersMap[IR_MARKER_TYPE.POINT][i++] = marker;
                }

                usrDefMarkers["Points"] = pointMarkers;

                var markersLine = this.Markers.Where(m => m is LineMarker).ToList();
                var lineMarkers = new Dictionary<string, object>();
                this._userDefMarkersMap[IR_MARKER_TYPE.LINE] = new Dictionary<int, Marker>();
                i = 0;
                foreach (var marker in markersLine)
                {
                    lineMarkers.Add(marker.Name, marker.Instance);
                    this._userDefMarkersMap[IR_MARKER_TYPE.LINE][i++] = marker;
                }

                usrDefMarkers["Lines"] = lineMarkers;

                var markersRectangle = this.Markers.Where(m => m is RectangleMarker)?.ToList();
                var rectangleMarkers = new Dictionary<string, object>();
                this._userDefMarkersMap[IR_MARKER_TYPE.RECTANGLE] = new Dictionary<int, Marker>();
                i = 0;
                foreach (var marker in markersRectangle)
                {
                    // Skip over the CenterBoxMarker
                    if (marker is CenterBoxMarker)
                    {
                        continue;
                    }

                    rectangleMarkers.Add(marker.Name, marker.Instance);
                    this._userDefMarkersMap[IR_MARKER_TYPE.RECTANGLE][i++] = marker;
                }

                usrDefMarkers["Rectangles"] = rectangleMarkers;

                var markersEllipse = this.Markers.Where(m => m is EllipseMarker).ToList();
                var ellipseMarkers = new Dictionary<string, object>();
                this._userDefMarkersMap[IR_MARKER_TYPE.ELLIPSE] = new Dictionary<int, Marker>();
                i = 0;
                foreach (var marker in markersEllipse)
                {
                    ellipseMarkers.Add(marker.Name, marker.Instance);
                    this._userDefMarkersMap[IR_MARKER_TYPE.ELLIPSE][i++] = marker;
                }

                usrDefMarkers["Ellipses"] = ellipseMarkers;

                var markersPolygon = this.Markers.Where(m => m is PolygonMarker).ToList();
                var polygonMarkers = new Dictionary<string, object>();
                this._userDefMarkersMap[IR_MARKER_TYPE.POLYGON] = new Dictionary<int, Marker>();
                i = 0;
                foreach (var marker in markersPolygon)
                {
                    polygonMarkers.Add(marker.Name, marker.Instance);
                    this._userDefMarkersMap[IR_MARKER_TYPE.POLYGON][i++] = marker;
                }

                usrDefMarkers["Polygons"] = polygonMarkers;



            }
            catch { }
        }

        /// <summary>
        /// Returns the energy-to-Celsius table from the temperature source together with its min
        /// and max energy, recomputing them only when crcValue differs from the cached key.
        /// </summary>
        private float[] GetCachedEnergyToTempTable(ushort crcValue, out int minEnergyValue, out int maxEnergyValue)
        {
            if (crcValue != _crcValue)
            {
                _energyToTempTable = null;
                _minEnergyValue = -1;
                _maxEnergyValue = -1;
            }

            float[] table = _energyToTempTable;
            if (table == null)
            {
                int minEnergyVal, maxEnergyVal;
                table = _temperatureSource.GetEnergyToCelsiusTemperatureTable(-1, EBT, out minEnergyVal, out maxEnergyVal);
                _energyToTempTable = table;
                _minEnergyValue = minEnergyVal;
                _maxEnergyValue = maxEnergyVal;
                _crcValue = crcValue;
            }

            minEnergyValue = _minEnergyValue;
            maxEnergyValue = _maxEnergyValue;
            return table;
        }

        /// <summary>
        /// Standard markers go first, so autoscaling sets the palette bounds before user-defined
        /// markers are read for the same frame.
        /// </summary>
        private void FillMarkerData(IRDataFrame_Streaming frame, ushort width, ushort height)
        {
            this.FillStandardMarkers(frame, width, height);
            this.FillUserDefinedMarkers(frame);
        }


        /// <summary>
        /// Skips frames without pixel data. Hot and cold temperatures come from _irImg's standard
        /// markers, and with autoscale they also become the palette bounds and LowRange/HighRange.
        /// Each standard UI marker gets its position and a graph point; any exception is swallowed.
        /// </summary>
        private void FillStandardMarkers(IRDataFrame_Streaming frame, ushort width, ushort height)
        {
            if (frame.PixelData != null)
            {
                try
                {
                    var hotPointMarker = _irImg.Markers.GetStdMarker(IR_MARKER_TYPE.STD_HOTTEST_POINT);
                    var coldPointMarker = _irImg.Markers.GetStdMarker(IR_MARKER_TYPE.STD_COLDEST_POINT);
                    var hotTemp = hotPointMarker.GetAvgTemp(frame.FrameIndex, this.TempUnit);
                    var coldTemp = coldPointMarker.GetAvgTemp(frame.FrameIndex, this.TempUnit);

                    if (this.IsAutoScale)
                    {
                        _palette.Settings.TempRange.SetLowBoundaryTemp(coldTemp);
                        _palette.Settings.TempRange.SetHighBoundaryTemp(hotTemp);
                        this.LowRange = coldTemp;
                        this.HighRange = hotTemp;
                    }

                    var hotpointMarker = this.Markers.FirstOrDefault(m => m is HotPointMarker);
                    if (hotpointMarker != null)
                    {
                        USER_DEFINED_MARKER_POINT hotpointMarkerInstance = (USER_DEFINED_MARKER_POINT)hotpointMarker.Instance;
                        // Hot and cold positions come from the frame's own marker statistics.
                        var x = frame.MarkerStats.Hotpoint_Index.X;
                        var y = frame.MarkerStats.Hotpoint_Index.Y;
                        hotpointMarkerInstance.markerPixelIndex.X = x;
                        hotpointMarkerInstance.markerPixelIndex.Y = y;
                        ((PointMarker)hotpointMarker).OnCenterPixelChanged(x, y);

                        AddToCollection(hotpointMarker.AvgTemperaturesData, frame.FrameReceivedTime, hotTemp);
                    }

                    var coldpointMarker = this.Markers.FirstOrDefault(m => m is ColdPointMarker);
                    if (coldpointMarker != null)
                    {
                        USER_DEFINED_MARKER_POINT coldpointMarkerInstance = (USER_DEFINED_MARKER_POINT)coldpointMarker.Instance;
                        var x = frame.MarkerStats.Coldpoint_Index.X;
                        var y = frame.MarkerStats.Coldpoint_Index.Y;
                        coldpointMarkerInstance.markerPixelIndex.X = x;
                        coldpointMarkerInstance.markerPixelIndex.Y = y;
                        ((PointMarker)coldpointMarker).OnCenterPixelChanged(x, y);
                        AddToCollection(coldpointMarker.AvgTemperaturesData, frame.FrameReceivedTime, coldTemp);
                    }

                    var centerpointMarker = this.Markers.FirstOrDefault(m => m is CenterPointMarker);
                    if (centerpointMarker != null)
                    {
                        USER_DEFINED_MARKER_POINT centerpointMarkerInstance = (USER_DEFINED_MARKER_POINT)centerpointMarker.Instance;
                        // The centre pixel of a 320x240 frame is (159, 119).
                        var x = (int)width / 2 - 1;
                        var y = (int)height / 2 - 1;
                        centerpointMarkerInstance.markerPixelIndex.X = x;
                        centerpointMarkerInstance.markerPixelIndex.Y = y;
                        ((PointMarker)centerpointMarker).OnCenterPixelChanged(x, y);
                        var centerpointMarkerTemp = _irImg.Markers.GetStdMarker(IR_MARKER_TYPE.STD_COLDEST_POINT);
                        AddToCollection(centerpointMarker.AvgTemperaturesData, frame.FrameReceivedTime, centerpointMarkerTemp.GetAvgTemp(frame.FrameIndex, this.TempUnit));
                    }

                    var centerboxMarker = this.Markers.FirstOrDefault(m => m is CenterBoxMarker);
                    if (centerboxMarker != null)
                    {
                        USER_DEFINED_MARKER_RECTANGLE centerboxMarkerInstance = (USER_DEFINED_MARKER_RECTANGLE)centerboxMarker.Instance;
                        // The centre box spans the middle half: 320x240 gives (80, 60) to (240,
                        // 180).
                        var x1 = (int)width / 4;
                        var y1 = (int)height / 4;
                        var x2 = (int)width * 3 / 4;
                        var y2 = (int)height * 3 / 4;
                        centerboxMarkerInstance.markerPixelIndexUL.X = x1;
                        centerboxMarkerInstance.markerPixelIndexUL.Y = y1;
                        centerboxMarkerInstance.markerPixelIndexLR.X = x2;
                        centerboxMarkerInstance.markerPixelIndexLR.Y = y2;
                        ((RectangleMarker)centerboxMarker).OnBoundsChanged(x1, y1, x2, y2);
                        var centerBoxMarkerTemp = _irImg.Markers.GetStdMarker(IR_MARKER_TYPE.STD_CENTER_BOX);
                        var avgTemp = centerBoxMarkerTemp.GetAvgTemp(frame.FrameIndex, this.TempUnit);
                        var minTemp = centerBoxMarkerTemp.GetMinTemp(frame.FrameIndex, this.TempUnit);
                        var maxTemp = centerBoxMarkerTemp.GetMaxTemp(frame.FrameIndex, this.TempUnit);
                        var stdDev = centerBoxMarkerTemp.GetStdDev(frame.FrameIndex, this.TempUnit);
                        AddToCollection(centerboxMarker.MinTemperaturesData, frame.FrameReceivedTime, minTemp);
                        AddToCollection(centerboxMarker.AvgTemperaturesData, frame.FrameReceivedTime, avgTemp);
                        AddToCollection(centerboxMarker.MaxTemperaturesData, frame.FrameReceivedTime, maxTemp);
                        AddToCollection(centerboxMarker.MinMaxTemperaturesData, frame.FrameReceivedTime, minTemp, maxTemp);
                        AddToCollection(centerboxMarker.StandardDeviationsData, frame.FrameReceivedTime, stdDev);
                    }
                }
                catch { }
            }
        }

        #region Markers

        /// <summary>
        /// Adds the value to the marker graph
        /// </summary>
        /// <param name="collection"> Name of the marker to add to</param>
        /// <param name="frameTime">The time of the current frame to add</param>
        /// <param name="value"> Value of the marker to add</param>
        /// <returns></returns>
        private bool AddToCollection(XyDataSeries<DateTime, double> collection, DateTime frameTime, double value)
        {
            // Keeps the series sorted by time and skips a time already present. An empty series
            // gets an append, a time earlier than all others is prepended, a later one is
            // appended, and anything else is inserted before the first later point. The result is
            // true only for the first three cases.
            bool added = false;

            if (collection.Count == 0)
            {
                collection.Append(frameTime, value);
                added = true;
            }

            // Assume that if you're trying to import a value with the same timestamp as another then you don't want to.
            if (!added && !collection.XValues.Contains(frameTime))
            {
                if (collection.XMin.CompareTo(frameTime) > 0)
                {
                    collection.Insert(0, frameTime, value);
                    added = true;
                }

                if (!added && collection.XMax.CompareTo(frameTime) < 0)
                {
                    collection.Append(frameTime, value);
                    added = true;
                }

                if (!added)
                {
                    // Starts at 1 because a time before index 0 was already handled by the prepend
                    // case.
                    for (int i = 1; i < collection.XValues.Count; i++)
                    {
                        DateTime x = collection.XValues[i];
                        if (frameTime < x)
                        {
                            collection.Insert(i, frameTime, value);
                            break;
                        }
                    }
                }
            }

            return added;
        }

        /// <summary>
        /// Adds the min and max values to the marker graph
        /// </summary>
        /// <param name="collection"> Name of the marker to add to</param>
        /// <param name="frameTime">The time of the current frame to add</param>
        /// <param name="value1"> Value1 of the marker to add</param>
        /// <param name="value2"> Value2 of the marker to add</param>
        /// <returns></returns>
        private bool AddToCollection(XyyDataSeries<DateTime, double> collection, DateTime frameTime, double value1, double value2)
        {
            // Same ordered insert for series with two values per time, used for the min/max band.
            bool added = false;

            if (collection.Count == 0)
            {
                collection.Append(frameTime, value1, value2);
                added = true;
            }

            // Assume that if you're trying to import a value with the same timestamp as another then you don't want to.
            if (!added && !collection.XValues.Contains(frameTime))
            {
                if (collection.XMin.CompareTo(frameTime) > 0)
                {
                    collection.Insert(0, frameTime, value1, value2);
                    added = true;
                }

                if (!added && collection.XMax.CompareTo(frameTime) < 0)
                {
                    collection.Append(frameTime, value1, value2);
                    added = true;
                }

                if (!added)
                {
                    for (int i = 1; i < collection.XValues.Count; i++)
                    {
                        DateTime x = collection.XValues[i];
                        if (frameTime < x)
                        {
                            collection.Insert(i, frameTime, value1, value2);
                            break;
                        }
                    }
                }
            }

            return added;
        }

        /// <summary>
        /// Pairs the i-th user-defined marker of _irImg with the UI marker of the same type at the
        /// same per-type position in _userDefMarkersMap, then adds its statistics to that marker's
        /// graphs. This relies on both lists keeping the same order.
        /// </summary>
        private void FillUserDefinedMarkers(IRDataFrame_Streaming frame)
        {
            var results = this.Markers.Where(m => m.UserDefinedMarker).ToList();
            var counters = new Dictionary<IR_MARKER_TYPE, int>();

            // Initialize to 0
            counters.Add(IR_MARKER_TYPE.POINT, 0);
            counters.Add(IR_MARKER_TYPE.LINE, 0);
            counters.Add(IR_MARKER_TYPE.RECTANGLE, 0);
            counters.Add(IR_MARKER_TYPE.ELLIPSE, 0);
            counters.Add(IR_MARKER_TYPE.POLYGON, 0);

            for (int i = 0; i < results.Count; i++)
            {
                try
                {
                    // Skips an index equal to the image's marker count, as happens right after a
                    // marker is added and before the processing thread rebuilds _irImg.
                    if (i == _irImg.Markers.GetUserDefinedMarkerCount())
                    {
                        continue;
                    }

                    var udm = _irImg.Markers.GetUserDefinedMarkerByIndex(i);

                    var defaultMarker = _userDefMarkersMap[udm.Type][counters[udm.Type]];

                    var avgTemp = udm.GetAvgTemp(frame.FrameIndex, this.TempUnit);
                    var minTemp = udm.GetMinTemp(frame.FrameIndex, this.TempUnit);
                    var maxTemp = udm.GetMaxTemp(frame.FrameIndex, this.TempUnit);
                    var stdDev = udm.GetStdDev(frame.FrameIndex, this.TempUnit);
                    counters[udm.Type]++;

                    // minTemp 10000 together with avgTemp 0 is treated as no reading: NaN is
                    // plotted, leaving a gap, although the standard deviation is still added.
                    if (minTemp == 10000 && avgTemp == 0)
                    {
                        AddToCollection(defaultMarker.AvgTemperaturesData, frame.FrameReceivedTime, double.NaN);
                        if (udm.Type != IR_MARKER_TYPE.POINT)
                        {
                            AddToCollection(defaultMarker.MinTemperaturesData, frame.FrameReceivedTime, double.NaN);
                            AddToCollection(defaultMarker.MaxTemperaturesData, frame.FrameReceivedTime, double.NaN);
                            AddToCollection(defaultMarker.MinMaxTemperaturesData, frame.FrameReceivedTime, double.NaN, double.NaN);
                            AddToCollection(defaultMarker.StandardDeviationsData, frame.FrameReceivedTime, stdDev);
                        }
                    }
                    else
                    {
                        // Averages are appended directly, assuming frames arrive in time order;
                        // the other series go through the ordered insert.
                        defaultMarker.AvgTemperaturesData.Append(frame.FrameReceivedTime, avgTemp);
                        if (udm.Type != IR_MARKER_TYPE.POINT)
                        {
                            AddToCollection(defaultMarker.MinTemperaturesData, frame.FrameReceivedTime, minTemp);
                            AddToCollection(defaultMarker.MaxTemperaturesData, frame.FrameReceivedTime, maxTemp);
                            AddToCollection(defaultMarker.MinMaxTemperaturesData, frame.FrameReceivedTime, minTemp, maxTemp);
                            AddToCollection(defaultMarker.StandardDeviationsData, frame.FrameReceivedTime, stdDev);
                        }
                    }
                }
                catch (ArgumentOutOfRangeException ex)
                {
                    // We can ignore this exception.
                }
                catch (IndexOutOfRangeException ex)
                {

                }
                catch (Exception ex)
                {

                }
            }
        }

        #endregion

        /// <summary>
        /// Returns the first Prefix_NNNN for which no file starting with it exists, e.g. Run_0002
        /// when Run_0001.is3 exists. Returns an empty string if the folder cannot be created.
        /// </summary>
        private string GetNextSaveFilename()
        {
            try
            {
                Directory.CreateDirectory(_recordingSettings.SaveLocation);
            }
            catch
            {
                return string.Empty;
            }

            int index = 1;
            string prefix = string.Empty;
            do
            {
                prefix = _recordingSettings.FilePrefix + "_" + index.ToString("D4");
                index++;
            }
            while (Directory.GetFiles(_recordingSettings.SaveLocation, prefix + "*").Count() > 0);

            return prefix;

        }

        private string GetNextContinuousFileName()
        {
            if (string.IsNullOrEmpty(_continousRecordingFile))
            {
                _continousRecordingFile = GetNextSaveFilename();
            }

            // Pre-increment gives _001 for the first segment.
            return _continousRecordingFile + "_" + (++_continuousRecordingIndex).ToString("000");
        }

        /// <summary>
        /// Serializes camera, image, calibration, visible metadata and marker data for the latest
        /// IR frame with protobuf-net; returns null when no frame has arrived.
        /// </summary>
        private byte[] GetAttachmentsData()
        {
            byte[] data = null;

            if (_savedIRFrame != null)
            {
                ATTACHMENT_DATA_VGPB attachments = new ATTACHMENT_DATA_VGPB();
                attachments.cameraInfo = this.getCameraInformation(_savedIRFrame.IrHeader);
                // onSaveRecording is true, so the stored palette is the one chosen in the UI.
                attachments.imageInfo = this.getImageInformation(_savedIRFrame.IrHeader, true);
                attachments.calibrationData = this.getCalibrationData(_savedIRFrame.IrHeader);


                var vlFormat = new Dictionary<string, Dictionary<string, string>>();
                attachments.vlImageMetadata = this.getImageMetadata(_savedIRFrame.IrHeader, vlFormat);
                attachments.markers = this.GetMarkers();
                byte[] protoData;
                using (var ms = new MemoryStream())
                {
                    Serializer.NonGeneric.Serialize(ms, attachments);
                    protoData = ms.ToArray();
                    data = protoData;



                }
            }

            return data;
        }

        /// <summary>
        /// Each call makes a fresh GUID string, so every marker built here gets a distinct ID; the
        /// empty name keeps the field non-null.
        /// </summary>
        private MARKER_COMMON_CHARACTERISTICS CreateMarkerCharacteristics()
        {
            return new MARKER_COMMON_CHARACTERISTICS()
            {
                uniqueIDString = Guid.NewGuid().ToString(),
                useImageEBT = true,
                markerEnabledFlag = true,
                markerName = "" // To avoid null values.
            };
        }

        /// <summary>
        /// Wrapper with only the point shape set; the other Create methods do the same for their
        /// own shape.
        /// </summary>
        private USER_DEFINED_MARKER_WRAPPER CreateMarkerPoint()
        {
            var marker = new USER_DEFINED_MARKER_WRAPPER();
            marker.markerPoint = new USER_DEFINED_MARKER_POINT()
            {
                markerPixelIndex = new PointStructure()
            };
            marker.markerPoint.characteristics = this.CreateMarkerCharacteristics();

            return marker;
        }

        private USER_DEFINED_MARKER_WRAPPER CreateMarkerRectangle()
        {
            var marker = new USER_DEFINED_MARKER_WRAPPER();
            marker.markerRectangle = new USER_DEFINED_MARKER_RECTANGLE()
            {
                markerPixelIndexUL = new PointStructure(),
                markerPixelIndexLR = new PointStructure()
            };
            marker.markerRectangle.characteristics = this.CreateMarkerCharacteristics();

            return marker;
        }

        private USER_DEFINED_MARKER_WRAPPER CreateMarkerEllipse()
        {
            var marker = new USER_DEFINED_MARKER_WRAPPER();
            marker.markerEllipse = new USER_DEFINED_MARKER_POINT_ELLIPSE()
            {
                markerPixelIndexUL = new PointStructure(),
                markerPixelIndexLR = new PointStructure()
            };
            marker.markerEllipse.characteristics = this.CreateMarkerCharacteristics();

            return marker;
        }

        private USER_DEFINED_MARKER_WRAPPER CreateMarkerLine()
        {
            var marker = new USER_DEFINED_MARKER_WRAPPER();
            marker.markerLine = new USER_DEFINED_MARKER_POINT_LINE()
            {
                markerPixelIndexStart = new PointStructure(),
                markerPixelIndexFinish = new PointStructure()
            };
            marker.markerLine.characteristics = this.CreateMarkerCharacteristics();

            return marker;
        }

        private USER_DEFINED_MARKER_WRAPPER CreateMarkerPolygon()
        {
            var marker = new USER_DEFINED_MARKER_WRAPPER();
            marker.markerPolygon = new USER_DEFINED_MARKER_POINT_POLYGON();
            marker.markerPolygon.characteristics = this.CreateMarkerCharacteristics();

            return marker;
        }

        private USER_DEFINED_MARKER_COLLECTION GetMarkers()
        {
            USER_DEFINED_MARKER_COLLECTION collection = new USER_DEFINED_MARKER_COLLECTION();
            this.GetStandardMarkers(collection);
            this.GetUserDefinedMarkers(collection);
            return collection;
        }

        /// <summary>
        /// For each standard marker present, the wrapper's shape is replaced by the marker's live
        /// Instance, so the characteristics built by CreateMarkerPoint or CreateMarkerRectangle are
        /// dropped. The name, enabled flag and colour written afterwards land on that live
        /// instance.
        /// </summary>
        private void GetStandardMarkers(USER_DEFINED_MARKER_COLLECTION markersCollection)
        {
            // Hotpoint marker
            var hotPoint = this.Markers.FirstOrDefault(m => m is HotPointMarker);
            if (hotPoint != null)
            {
                var point = (USER_DEFINED_MARKER_POINT)hotPoint.Instance;
                markersCollection.hotPoint = this.CreateMarkerPoint();
                markersCollection.hotPoint.markerPoint = point;
                markersCollection.hotPoint.markerPoint.characteristics.markerName = "Hotpoint";
                markersCollection.hotPoint.markerPoint.characteristics.markerEnabledFlag = true;
                this.SetMarkerColor(markersCollection.hotPoint.markerPoint.characteristics, hotPoint.Color.ToString());
            }

            // Coldpoint marker
            var coldPoint = this.Markers.FirstOrDefault(m => m is ColdPointMarker);
            if (coldPoint != null)
            {
                var point = (USER_DEFINED_MARKER_POINT)coldPoint.Instance;
                markersCollection.coldPoint = this.CreateMarkerPoint();
                markersCollection.coldPoint.markerPoint = point;
                markersCollection.coldPoint.markerPoint.characteristics.markerName = "Coldpoint";
                markersCollection.coldPoint.markerPoint.characteristics.markerEnabledFlag = true;
                this.SetMarkerColor(markersCollection.coldPoint.markerPoint.characteristics, coldPoint.Color.ToString());
            }

            // Centerpoint marker
            var centerPoint = this.Markers.FirstOrDefault(m => m is CenterPointMarker);
            if (centerPoint != null)
            {
                var point = (USER_DEFINED_MARKER_POINT)centerPoint.Instance;
                markersCollection.centerPoint = this.CreateMarkerPoint();
                markersCollection.centerPoint.markerPoint = point;
                markersCollection.centerPoint.markerPoint.characteristics.markerName = "Centerpoint";
                markersCollection.centerPoint.markerPoint.characteristics.markerEnabledFlag = true;
                this.SetMarkerColor(markersCollection.centerPoint.markerPoint.characteristics, centerPoint.Color.ToString());
            }

            // Centerbox marker
            var centerBox = this.Markers.FirstOrDefault(m => m is CenterBoxMarker);
            if (centerBox != null)
            {
                var rect = (USER_DEFINED_MARKER_RECTANGLE)centerBox.Instance;
                markersCollection.centerBox = this.CreateMarkerRectangle();
                markersCollection.centerBox.markerRectangle = rect;
                markersCollection.centerBox.markerRectangle.characteristics.markerName = "Centerbox";
                markersCollection.centerBox.markerRectangle.characteristics.markerEnabledFlag = true;
                this.SetMarkerColor(markersCollection.centerBox.markerRectangle.characteristics, centerBox.Color.ToString());
            }
        }

        private void GetUserDefinedMarkers(USER_DEFINED_MARKER_COLLECTION markersCollection)
        {
            // Each user-defined marker becomes a wrapper with only the field for its shape set; a
            // marker of none of the five types adds an empty wrapper.
            var userDefinedMarkers = this.Markers.Where(m => m.UserDefinedMarker).ToList();
            foreach (var marker in userDefinedMarkers)
            {
                USER_DEFINED_MARKER_WRAPPER wrapper = new USER_DEFINED_MARKER_WRAPPER();
                // PointMarker is tested first, so any subclass of it lands in this branch.
                if (marker is PointMarker)
                {
                    var point = (USER_DEFINED_MARKER_POINT)marker.Instance;
                    wrapper.markerPoint = point;
                    wrapper.markerPoint.characteristics.markerName = marker.Name;
                    wrapper.markerPoint.characteristics.markerEnabledFlag = true;
                    this.SetMarkerColor(wrapper.markerPoint.characteristics, marker.Color.ToString());
                }
                else if (marker is LineMarker)
                {
                    var line = (USER_DEFINED_MARKER_POINT_LINE)marker.Instance;
                    wrapper.markerLine = line;
                    wrapper.markerLine.characteristics.markerName = marker.Name;
                    wrapper.markerLine.characteristics.markerEnabledFlag = true;
                    this.SetMarkerColor(wrapper.markerLine.characteristics, marker.Color.ToString());
                }
                else if (marker is RectangleMarker)
                {
                    var rect = (USER_DEFINED_MARKER_RECTANGLE)marker.Instance;
                    wrapper.markerRectangle = rect;
                    wrapper.markerRectangle.characteristics.markerName = marker.Name;
                    wrapper.markerRectangle.characteristics.markerEnabledFlag = true;
                    this.SetMarkerColor(wrapper.markerRectangle.characteristics, marker.Color.ToString());
                }
                else if (marker is EllipseMarker)
                {
                    var ellipse = (USER_DEFINED_MARKER_POINT_ELLIPSE)marker.Instance;
                    wrapper.markerEllipse = ellipse;
                    wrapper.markerEllipse.characteristics.markerName = marker.Name;
                    wrapper.markerEllipse.characteristics.markerEnabledFlag = true;
                    this.SetMarkerColor(wrapper.markerEllipse.characteristics, marker.Color.ToString());
                }
                else if (marker is PolygonMarker)
                {
                    var polygon = (USER_DEFINED_MARKER_POINT_POLYGON)marker.Instance;
                    wrapper.markerPolygon = polygon;
                    wrapper.markerPolygon.characteristics.markerName = marker.Name;
                    wrapper.markerPolygon.characteristics.markerEnabledFlag = true;
                    this.SetMarkerColor(wrapper.markerPolygon.characteristics, marker.Color.ToString());
                }

                markersCollection.userDefinedMarkers.Add(wrapper);
            }
        }

        /// <summary>
        /// Stores the colour as a one-item config under the key MarkerColor, serialized into
        /// presentationSettingsXML; a WPF Color string looks like #FFFF0000.
        /// </summary>
        private void SetMarkerColor(MARKER_COMMON_CHARACTERISTICS characteristics, string colorName)
        {
            int count = 0;
            var settings = ConfigData_Implementation.New(String.Empty);
            settings.AddConfigItem("MarkerColor", colorName, ref count);
            characteristics.presentationSettingsXML = settings.GetSerializedState();
        }

        /// <summary>
        /// True only above 3,000,000,000 bytes; a file of exactly that size still passes.
        /// </summary>
        private bool MovieSizeLimitExceeded(long bytesAlreadyWritten)
        {
            if (bytesAlreadyWritten > MAXIMUM_IS3_RECORDING_FILESIZE)
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Adds 0.15 to whole-number Kelvin values only: 373 becomes 373.15, while 373.15 stays
        /// unchanged.
        /// </summary>
        private double AdjustKelvinTemperature(double kelvinTemp)
        {
            if (kelvinTemp % 1 == 0)
            {
                kelvinTemp += 0.15;
            }

            return kelvinTemp;
        }
        #endregion Private methods

        #region IDisposable Support
        /// <summary>
        /// Stops the processing thread first so nothing dequeues or records while resources are
        /// released. It then drains the queues, stops focus polling, closes the engine and frees
        /// frame memory. A recording still open is stopped and its file deleted without
        /// attachments.
        /// </summary>
        public override void Dispose()
        {
            _processingHaltRequested = true;
            // Waits up to 2 s, then aborts the thread and waits for the abort to finish.
            if (_frameProcessingThread != null && !_frameProcessingThread.Join(2000))
            {
                _frameProcessingThread.Abort();
                _frameProcessingThread.Join();
            }
            this.StopListener();
            this.StopPolling();

            if (_engine != null)
            {
                _engine.Close();
            }

            if (_frameStorage != null)
            {
                _frameStorage.Dispose();
                _frameStorage = null;
            }

            if (_queuedUpFrames != null)
            {
                while (!_queuedUpFrames.IsEmpty)
                {
                    IRDataFrame_Streaming frame = null;
                    _queuedUpFrames.TryDequeue(out frame);
                    frame = null;
                }
            }

            // Called after the processing thread has stopped and the IR queue is empty.
            IRDataFrame_Streaming.FreeAllocatedMemory();


            if (_queuedUpFrames_Visible != null)
            {
                while (!_queuedUpFrames_Visible.IsEmpty)
                {
                    VisibleDataFrame_Streaming frame = null;
                    _queuedUpFrames_Visible.TryDequeue(out frame);
                    frame = null;
                }
            }

            VisibleDataFrame_Streaming.FreeAllocatedMemory();
            if (_videoRecorder != null)
            {
                if (_videoRecorder.IsRecording)
                {
                    _videoRecorder.StopRecording(DateTime.Now);
                    _videoRecorder.CloseMatroskaFile();
                    _startRecordingTime = DateTime.MinValue;

                    if (!string.IsNullOrEmpty(_videoRecordingFileName) && File.Exists(_videoRecordingFileName))
                    {
                        File.Delete(_videoRecordingFileName);
                    }
                }

                _videoRecorder = null;
            }

            if (_temperatureSource != null)
            {
                _temperatureSource = null;
            }

            if (_savedIRFrame != null)
            {
                _savedIRFrame = null;
            }

            if (_savedVisibleFrame != null)
            {
                _savedVisibleFrame = null;
            }

            // This causes the memory to be collected immediately without being add to the finalization queue. 
            GC.Collect(0, GCCollectionMode.Forced);
            // Passing true makes GetTotalMemory wait for a full collection before returning.
            GC.GetTotalMemory(true);

        }
        #endregion IDisposable Support
    }
}
