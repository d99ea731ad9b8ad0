/*
 * Turns a streaming thermal camera engine into a live image source that renders frames, records
 * them and saves snapshots. The engine's IR and visible frame events push frames into two
 * concurrent queues, and a single processing thread drains them. Whenever the range or markers
 * change, that thread rebuilds the image, temperature, palette and colour pipeline from the newest
 * frame header. It renders the last frame of each batch through FrameEventController and, while a
 * recording runs, writes every frame to an .is3 file. Changing the calibration range or subwindow
 * stops the listener, applies the change on a worker task, and restarts the listener on the
 * caller's synchronization context. Stopping a recording only sets flags, which the processing
 * loop acts on; Dispose halts that thread before anything it uses is released.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using System.Drawing;
using System.ComponentModel;
using System.Threading;
using System.IO;
using System.Collections.Concurrent;
using System.Collections.Specialized;
using Selmetra.Thermography.IRAccess.OAImageImplementation;
using Selmetra.Thermography.IRAccess.ProtocolBuffers;
using Selmetra.Thermography.IRAccess.Utilities;
using System.Threading.Tasks;
using System.Windows.Media;
using Selmetra.Thermography.IRAccess.Phantom;
using Selmetra.Thermography.IRAccess.Spotlight;
using Selmetra.Shared.Services.Logging;
using ProtoBuf;
using Colors = System.Windows.Media.Colors;
using PaletteLibrary = Selmetra.Thermography.IRAccess.OAImageImplementation.PaletteLibrary;

namespace Selmetra.Thermography.IRAccess.Streaming
{
    public class StreamingImageSource : IrImageSource, Camera_Recording_Interface
    {
        /// <summary>
        /// Declared as long because 3,000,000,000 is larger than int.MaxValue (2,147,483,647).
        /// MovieSizeLimitExceeded compares written byte counts against it.
        /// </summary>
        private const long MAXIMUM_IS3_RECORDING_FILESIZE = 3000000000; // 3.0GB  limit -- NOT 4GB, which is too close.
        /// <summary>
        /// The camera engine behind almost every property of this class: frames, range list,
        /// current range, subwindow, EBT values and rendering settings all come from it, so it must
        /// be non-null from construction until Dispose closes it.
        /// </summary>
        private readonly StreamingCamera_Interface _engine;
        
        private string _calibrationRange;
        private bool _isCalibrated;
        private Size _subwindowMode;
        double _emissivity;
        double _backgroundTemp;
        int _transmission;
        private int _blendingLevel;
        /// <summary>
        /// Counts frames that HandleFrame rendered without a NullReferenceException. StopListener
        /// resets it to 0, so OnFirstFrameLoaded fires again after each range or subwindow change,
        /// and GetFrameCount reports it.
        /// </summary>
        int _processedFrames;

        System.Threading.Thread _listenerThread;
        /// <summary>
        /// Created by the first StartListener call only. Later restarts find it non-null and keep
        /// the same thread, which reads the queue fields afresh on every pass. Dispose joins it.
        /// </summary>
        System.Threading.Thread _frameProcessingThread;

        Dictionary<string, object> _sourceData;
        StreamingDataSource_Image _irImg;
        /// <summary>
        /// _frameStorage, _temperatureSource, _palette and _colorEngine are replaced together from
        /// _irImg whenever the processing loop rebuilds the pipeline. HandleFrame and
        /// ApplyPaletteCorrections read them, so they stay null until the first IR frame has been
        /// dequeued.
        /// </summary>
        ImageEnergySource_Streaming_Realtime _frameStorage;
        ImageTemperatureSource _temperatureSource;
        ColorEngine_Implementation _colorEngine;
        IRPalette _palette;
        VideoRecorder _videoRecorder;
        string _videoRecordingFileName;
        /// <summary>
        /// When non-null, this stands in for a visible payload: it is written to the recording in
        /// IrOnly mode when no visible frame was dequeued, and the saved-visible-frame getters wrap
        /// it for previews.
        /// </summary>
        byte[] _temporaryVLData;
        /// <summary>
        /// DateTime.MinValue means no frame has been written to the current file yet, and
        /// IsRecording reads this field. The first recorded frame sets it, the auto-stop deadline
        /// is measured from it, and StopRecording and Dispose set it back to MinValue.
        /// </summary>
        DateTime _startRecordingTime = DateTime.MinValue;
        /// <summary>
        /// Receive time of the frame that ended the previous file. In continuous mode the next file
        /// is started at this time, so frames that arrive between the two files still pass the
        /// MovieStartTime check and are written.
        /// </summary>
        DateTime _lastFrameDateTime = DateTime.MinValue;
        /// <summary>
        /// Written by the IR event handler on the engine's thread each time a frame arrives, so it
        /// always holds the newest frame, even when the processing loop lags behind. Previews,
        /// attachments and snapshots read it.
        /// </summary>
        IRDataFrame_Streaming _savedIRFrame;
        VisibleDataFrame_Streaming _savedVisibleFrame;
        /// <summary>
        /// Set by StartRecording before the recorder exists. The auto-stop check, OnStopRecording
        /// and file naming read it, so none of them can run before the first StartRecording call.
        /// </summary>
        RecordingSettings _recordingSettings;

        /// <summary>
        /// Volatile so that the processing loop sees the halt request written by Dispose on another
        /// thread and does not keep a cached false.
        /// </summary>
        private volatile bool _processingHaltRequested;
        /// <summary>
        /// Both queues are filled by engine event handlers and emptied by the processing thread.
        /// StartListener swaps in new instances, which drops any frames that were still pending.
        /// </summary>
        private ConcurrentQueue<IRDataFrame_Streaming> _queuedUpFrames;
        private ConcurrentQueue<VisibleDataFrame_Streaming> _queuedUpFrames_Visible;
        /// <summary>
        /// Key for GetCachedEnergyToTempTable: a different CRC clears the cached table and sets the
        /// min and max energy values back to -1.
        /// </summary>
        private ushort _crcValue;
        private float[] _energyToTempTable;
        private int _minEnergyValue = -1;
        private int _maxEnergyValue = -1;
        /// <summary>
        /// _rangeChanged and _markersChanged tell the processing loop to rebuild its pipeline from
        /// the next dequeued IR frame. The loop clears them only after that rebuild.
        /// </summary>
        private bool _rangeChanged;
        private bool _subwindowModeChanged;
        private bool _markersChanged;
        private string ip;
        /// <summary>
        /// Chosen from the camera serial in StartListener. These flags pick the YUV conversion
        /// HandleFrame uses for visible frames; when both are false, no visible bitmap is produced.
        /// </summary>
        private bool _isGeminiOrion;
        private bool _isProvCreed;
        /// <summary>
        /// Set by the public StopRecording and cleared by StartRecording. The processing loop reads
        /// it to end a file early and flush the queue, and OnStopRecording reads it to decide
        /// whether to raise the event.
        /// </summary>
        private bool _shouldStop;
        /// <summary>
        /// Continuous recording picks one base name per session and appends this running index. A
        /// user stop clears both, so the next session picks a fresh base name.
        /// </summary>
        private int _continuousRecordingIndex;
        private string _continousRecordingFile;
        /// <summary>
        /// Polled by the Sequencing loop once per interval; setting it ends the loop after its
        /// current wait.
        /// </summary>
        private bool _stopSequencing;

        public event EventHandler StopRecordingEvent;

        public event EventHandler StopSequencingEvent;

        /// <summary>
        /// In continuous mode nothing is raised unless the user stopped, because otherwise the
        /// recording immediately continues in a new file.
        /// </summary>
        protected virtual void OnStopRecording()
        {
            // Example: in continuous mode, when the auto-stop length elapses, _shouldStop is false
            // and the event is suppressed, because StopRecording(false) has already opened the
            // next file. Any user stop raises it. Only the recording branch of the processing loop
            // calls this, after StartRecording has set _recordingSettings.
            if (StopRecordingEvent != null && (_shouldStop || !_recordingSettings.RecordContinuously))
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
        /// The flag is set before handlers run, so a handler that inspects state already sees the
        /// change marked.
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
        /// Calibrate has only scheduled the engine switch when this runs. The rebuild requested by
        /// _rangeChanged happens on the first IR frame the processing thread dequeues afterwards.
        /// </summary>
        protected virtual void OnCalibrationRangeChanged()
        {
            _rangeChanged = true;
            if (CalibrationRangeChanged != null)
            {
                CalibrationRangeChanged(this, EventArgs.Empty);
            }
        }

        /// <summary>
        /// Writes straight to the engine. It skips the "StreamingMode" property-change handling,
        /// which also forces BlendingLevel to 255 for IrOnly.
        /// </summary>
        public StreamMode CurrentStreamMode
        {
            get
            {
                return _engine.CurrentStreamMode;
            }
            set
            {
                _engine.CurrentStreamMode = value;
            }
        }
        
        public override bool SupportsSubwindowing
        {
            get { return true; }
        }
        public override bool SupportsMultipleCalRanges
        {
            get { return true; }
        }
        
        /// <summary>
        /// Produces the labels in the Subwindows list; for example Size(320, 240) becomes
        /// "320x240". ParseSubwindowLabel reverses it.
        /// </summary>
        string FormatSubwindowLabel(Size sz)
        {
            return String.Format("{0}x{1}", sz.Width, sz.Height);
        }

        /// <summary>
        /// Anything that does not split on 'x' into exactly two integers yields the sentinel (-1,
        /// -1). For example "320x240" gives (320, 240), while "320x" or "320x240x1" give (-1, -1).
        /// </summary>
        Size ParseSubwindowLabel(string s)
        {
            var split = s.Split('x');
            int w,h;
            if (split.Length == 2 && int.TryParse(split[0],out w) && int.TryParse(split[1], out h))
                return new Size(w,h);
            return new Size(-1,-1);
        }

        public override string Subwindow
        {
            get
            {

                return String.Format("{0}x{1}", _subwindowMode.Width, _subwindowMode.Height);
            }
            set
            {
                                // Only a changed size has any effect. SetSubwindowMode starts an
                                // asynchronous restart, and OnSubwindowModeChanged raises the
                                // event right away, before the engine has applied the new size.
                                Size parsedSubwindow = ParseSubwindowLabel(value);
                if (_subwindowMode!= parsedSubwindow)
                {                                        _subwindowMode = parsedSubwindow;
                    SetSubwindowMode();
                    OnSubwindowModeChanged();
                }
            }
        }
        
        public override string CalibrationRange
        {
            get
            {                return _calibrationRange;
            }
            set
            {
                // The value is a display label in the current TempUnit. Calibrate looks up the
                // engine range with the same label; a label that matches none is still stored and
                // the changed event still fires, but the engine is left as it was.
                if (_calibrationRange != value)
                {                                        _calibrationRange = value;
                    Calibrate();
                    OnCalibrationRangeChanged();
                }
            }
        }
        
        public override IEnumerable<string> Subwindows
        {
            get
            {
                // Built anew from the engine on every enumeration, so it reflects whatever the
                // engine offers at that moment.
                return _engine.AvailableSubwindows.Select(x => FormatSubwindowLabel(x));
            }
        }
        
        public override IEnumerable<string> CalibrationRanges
        {
            get
            {
                // The labels depend on TempUnit, so after a unit change the old labels no longer
                // match; SetCalibration re-reads the current label and raises CalibrationRanges.
                return _engine.RangeInfo.Select(x => x.GetDisplayLabel(TempUnit));
            }
        }
        public bool IsCalibrated
        {
            get
            {
                return _isCalibrated;
            }
            set
            {
                // False while a range or subwindow change is in flight. A notification is raised
                // only when the value actually changes, so repeated writes of the same value stay
                // silent.
                if (_isCalibrated != value)
                {                                        _isCalibrated = value;
                    RaisePropertyChanged("IsCalibrated");
                }
            }
        }
        /// <summary>
        /// This is derived from the first written frame, not from StartRecording. Until a frame at
        /// or after the recorder's MovieStartTime is processed, it reads false even though a file
        /// is open.
        /// </summary>
        public bool IsRecording => _startRecordingTime != DateTime.MinValue;
        public bool IsSequencing { get; set; }

        public EmissivityBGTempTransmission EBT
        {
            get
            {
                return _engine.EBT;
            }
        }
        public IRImageRenderingInfo ImageRendering
        {
            get
            {
                return _engine.ImageRendering;
            }
        }

        public override double Emissivity
        {
            get
            {                return _emissivity;
            }
            set
            {

                // The update runs on a worker task, so the getter returns the old value until the
                // task finishes. The stored value is whatever EBT.SetEmissivity returns, which may
                // differ from the value requested.
                if (_emissivity != value)
                {
                    System.Threading.Tasks.Task.Factory.StartNew(() =>                    {                        if (_irImg != null)
                        {
                            _irImg.SetEmissivity(value);
                        }

                        _emissivity = EBT.SetEmissivity(value);                    });
                }            }
        }
        public override double BackgroundTemp
        {
            get
            {                return this._backgroundTemp;            }
            set
            {
                if (this._backgroundTemp != value)
                {
                    Task.Factory.StartNew(() =>
                        {
                            if (_irImg != null)
                                _irImg.SetBackgroundTemp(value, this.TempUnit);
                            
                            // The engine's accepted value is rounded to two decimals before it is
                            // stored; for example 21.456 is stored as 21.46.
                            _backgroundTemp = Math.Round(EBT.SetBackgroundTemp(value, this.TempUnit),2);
                        });                }            }
        }
        public override double Transmission
        {
            get
            {                return _transmission;            }
            set
            {
                // Transmission is held as a whole percent: 95 is sent as 0.95f. The coefficient
                // the engine returns is multiplied by 100 and truncated, so a returned 0.949 is
                // stored as 94.
                if (_transmission != value)
                {
                    System.Threading.Tasks.Task.Factory.StartNew(() =>                        {
                            if (_irImg != null)
                                _irImg.SetTransmissionCorrectionCoefficient((float)(value*.01));


                            _transmission= (int)(EBT.SetTransmissionCorrectionCoefficient((float)(value*.01))*100);                        });                }            }
        }

        public override int AutoFocus
        {
            set
            {
                this.IsCalibrated = false;
                Task.Factory.StartNew(() =>
                {
                }).ContinueWith(t =>
                {                    this.IsCalibrated = true;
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

        public IRDataFrame_Streaming SavedIRFrame => IRDataFrame_Streaming.Clone(_savedIRFrame);

        public VisibleDataFrame_Streaming SavedVisibleFrame
        {
            get
            {
                // A real visible frame takes precedence. Without one, a frame is built from
                // _temporaryVLData using the last IR frame's index, time and header. Unlike
                // SavedVisibleDataFrame, this getter never calls SetTempVL.
                if (_savedVisibleFrame != null)
                {
                    return VisibleDataFrame_Streaming.Clone(_savedVisibleFrame);
                }
                if (_temporaryVLData != null && _savedIRFrame != null)
                {
                    // This may or may not be guranteed to always match the saved IR frame,
                    // but we are only using this visible image as a preview, so if it is off
                    // a frame or two, that should not be a problem.
                    return VisibleDataFrame_Streaming.Clone(VisibleDataFrame_Streaming.New(
                        _savedIRFrame.FrameIndex, _savedIRFrame.FrameReceivedTime,
                        _savedIRFrame.IrHeader, _temporaryVLData));
                }
                return null;
            }
        }
        public override IRDataFrame SavedIRDataFrame
        {
            get
            {
                if (_savedIRFrame != null)
                    return IRDataFrame_Streaming.Clone(_savedIRFrame);
                return null;
            }
        }
        public override VisibleDataFrame SavedVisibleDataFrame
        {
            get
            {
                if (_savedVisibleFrame != null)
                {
                    return VisibleDataFrame_Streaming.Clone(_savedVisibleFrame);
                }
                // SetTempVL is called once before the fallback below is tried; SaveIs2 reads this
                // getter when it takes a snapshot.
                if (_temporaryVLData == null)
                {
                    SetTempVL();
                }
                if (_temporaryVLData != null && _savedIRFrame != null)
                {
                    // This may or may not be guranteed to always match the saved IR frame,
                    // but we are only using this visible image as a preview, so if it is off
                    // a frame or two, that should not be a problem.
                    return VisibleDataFrame_Streaming.Clone(VisibleDataFrame_Streaming.New(
                        _savedIRFrame.FrameIndex, _savedIRFrame.FrameReceivedTime,
                        _savedIRFrame.IrHeader, _temporaryVLData));
                }
                return null;
            }
        }
        public override bool SupportsIRFusionBlending
        {
            get
            {
                // The camera family is looked up from the connected device's serial on every call.
                // Only the SHRIKE family returns true.
                var cameraFamily = CameraInformation.GetCameraFamily(this._engine.CurrentConnectedDevice.CameraSerial);
                if (cameraFamily == IR_CAMERA_FAMILY.IR_CAMERA_FAMILY_SHRIKE)
                {
                    return true;
                }
                return false;
            }
        }

        public StreamingImageSource(StreamingCamera_Interface engine)
        {
            // Setup order matters: the defaults and the calibration values are read from the
            // engine before PropertyChanged is subscribed, so these first assignments are not
            // pushed back to the engine. StartListener then starts streaming and the processing
            // thread.
            _engine = engine;
            ip = _engine.CurrentConnectedDevice.Device.DiscoveryInfo.DeviceIP;            FrameEventController = new FrameEventController();
            Palettes = IrImageSource.AllPalettes;
            // Single throws unless exactly one palette uses the IRONBOW scheme; the same holds for
            // the streaming mode matched against the engine's current mode.
            Palette = Palettes.Single(p => p.PaletteScheme == PaletteSchemes.PALSCHEME_IRONBOW);
            Saturation = Saturations.First();
            AlarmColor = Colors.Red;
            this.CurrentStreamingMode = StreamingModes.Single(s => s.Mode == this._engine.CurrentStreamMode);            BlendingLevel = this._engine.ImageRendering.BlendingLevel;            this.SetCalibration();
            PropertyChanged += StreamingImageSource_PropertyChanged;
            StartListener(engine);
            SetTempVL();
        }

        private void StreamingImageSource_PropertyChanged(Object sender, PropertyChangedEventArgs e)
        {
            // A unit change re-reads the EBT values and range labels in the new unit. A blending
            // change is pushed to the engine. A mode change is forwarded, and IrOnly also sets
            // full blending (255).
            switch (e.PropertyName)
            {
                case "TempUnit":
                    {
                        this.SetCalibration();
                        break;
                    }
                case "BlendingLevel":
                    {
                        _engine.ImageRendering.BlendingLevel = BlendingLevel;
                        break;
                    }
                case "StreamingMode":
                    {
                        _engine.CurrentStreamMode = CurrentStreamingMode.Mode;                        if (CurrentStreamingMode.Mode == StreamMode.IrOnly)
                            BlendingLevel = 255;
                        break;
                    }

            }
        }

        private void _listener_IRImageReceived(object sender, int frameIndex, StreamMode imageType, IRDataFrame frame)
        {
            // Runs on the engine's thread. The frame becomes the saved frame before it is queued,
            // so snapshots and attachments see it even while the queue is backlogged.
            if (!(frame is IRDataFrame_Streaming)) return;
            _savedIRFrame = frame as IRDataFrame_Streaming;
            _queuedUpFrames.Enqueue(_savedIRFrame);
        }

        private void _listener_VisibleImageReceived(object sender, int frameIndex, StreamMode imageType, VisibleDataFrame frame)
        {
            // Same as the IR handler, for visible frames: frames of other types are dropped, and
            // the newest frame is kept for previews before it is queued.
            if (!(frame is VisibleDataFrame_Streaming)) return;
            _savedVisibleFrame = frame as VisibleDataFrame_Streaming;
            _queuedUpFrames_Visible.Enqueue(_savedVisibleFrame);
        }
        private void Markers_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            NotifyCollectionChangedAction action = e.Action;
            // Makes the processing loop rebuild its source data and colour engine from the next IR
            // frame.
            _markersChanged = true;
        }

        private void SetTempVL()
        {
            if (this._temporaryVLData != null)
                return;
        }

        /// <summary>
        /// Updates the settings pertaining to the calibration range.  Intended for use with the custom temp range calibration.
        /// </summary>
        private void SetCalibration()
        {
            // Values go into the backing fields directly rather than through the setters, so
            // nothing is written back to the engine. The transmission fraction becomes a percent
            // (0.92 becomes 92), and the range label is null when the engine has no current range.
            _emissivity = EBT.GetEmissivity();
            _transmission = (int)(EBT.GetTransmissionCorrectionCoefficient() * 100);
            _backgroundTemp = EBT.GetBackgroundTemp(TempUnit);
            _calibrationRange = _engine.CurrentRangeInfo?.GetDisplayLabel(TempUnit);
            RaisePropertyChanged("CalibrationRange");
            RaisePropertyChanged("CalibrationRanges");
            RaisePropertyChanged("Subwindows");
            RaisePropertyChanged("Emissivity");
            RaisePropertyChanged("BackgroundTemp");
            RaisePropertyChanged("Transmission");
            IsCalibrated = true;
        }

        private void SetSubwindowMode()
        {
            // Works only when the stored range label still matches an engine range. The
            // continuation runs on the scheduler captured here, so the caller needs a
            // synchronization context such as the UI thread; otherwise
            // FromCurrentSynchronizationContext throws.
            var cr = _engine.RangeInfo.FirstOrDefault(x => x.GetDisplayLabel(TempUnit) == _calibrationRange);
            if (cr != null)
            {
                IsCalibrated = false;
                StopListener();
                Task.Factory.StartNew(() =>
                {
                    // Runs on the thread pool while the listener is stopped. The continuation then
                    // clears marker graphs and restarts the listener, which reads Width and Height
                    // from the new subwindow.
                    _engine.Subwindow = _subwindowMode;
                }).ContinueWith(t =>
                {
                    ClearMarkersGraphData();
                    StartListener(_engine);
                    IsCalibrated = true;
                }, TaskScheduler.FromCurrentSynchronizationContext());
            }
        }

        private void Calibrate()
        {
            // Same stop, apply and restart pattern as SetSubwindowMode. Here the engine is
            // switched to the range whose display label equals _calibrationRange, and the same
            // synchronization-context requirement applies.
            var cr = _engine.RangeInfo.FirstOrDefault(x => x.GetDisplayLabel(TempUnit) == _calibrationRange);
            if (cr != null)
            {
                IsCalibrated = false;
                StopListener();

                Task.Factory.StartNew(() =>
                {
                    _engine.CurrentRangeInfo = cr;
                }).ContinueWith(t =>
                {
                    ClearMarkersGraphData();
                    StartListener(_engine);
                    IsCalibrated = true;
                }, TaskScheduler.FromCurrentSynchronizationContext());
            }
        }
        private void StartListener(StreamingCamera_Interface engine)
        {
            
            // The image size follows the engine's current subwindow, so this must run after any
            // subwindow change has been applied.
            Width = engine.Subwindow.Width;
            Height = engine.Subwindow.Height;
            _queuedUpFrames = new ConcurrentQueue<IRDataFrame_Streaming>();
            _queuedUpFrames_Visible = new ConcurrentQueue<VisibleDataFrame_Streaming>();
            try
            {
                string cameraSerial = engine.CurrentConnectedDevice.CameraSerial;

                _isGeminiOrion = EngineManager.IsGeminiOrion(cameraSerial);
                _isProvCreed = EngineManager.IsProvCreed(cameraSerial);

                // Removing the handlers before adding them keeps exactly one subscription each,
                // however many times StartListener runs.
                engine.IRImageReceived -= _listener_IRImageReceived;
                engine.VisibleImageReceived -= _listener_VisibleImageReceived;
                engine.IRImageReceived += _listener_IRImageReceived;                engine.VisibleImageReceived += _listener_VisibleImageReceived;
                engine.StartStreaming();
                if (_frameProcessingThread == null)
                {                    _frameProcessingThread =
                        new Thread(StartProcessing) { Name = "Processing Thread" };
                    _frameProcessingThread.Start();
                    // Waits in 50 ms steps until the new thread reports alive before this method
                    // returns.
                    while (!_frameProcessingThread.IsAlive)
                    {
                        System.Threading.Thread.Sleep(50);
                    }
                }
            }
            catch (Exception)
            {
                //Ignored
            }
        }
        private void StopListener()
        {
            // Drains both queues and resets the rendered-frame count. It does not unsubscribe or
            // stop streaming, so frames that arrive while a change is in flight are still queued.
            if (_queuedUpFrames != null)
            {
                while (!_queuedUpFrames.IsEmpty)
                {
                    IRDataFrame_Streaming temp = null;
                    _queuedUpFrames.TryDequeue(out temp);
                }
            }
            if (_queuedUpFrames_Visible != null)
            {
                while (!_queuedUpFrames_Visible.IsEmpty)
                {
                    VisibleDataFrame_Streaming temp = null;
                    _queuedUpFrames_Visible.TryDequeue(out temp);
                }
            }
            _processedFrames = 0;
        }

        private void StartProcessing()
        {
            // Each pass drains a batch and then renders only the last IR and visible frames
            // dequeued. Earlier frames in the batch are stored and recorded but never drawn.
            // Example: with five IR frames queued, frames 1 to 4 go to storage and the recorder,
            // and frame 5 is rendered.
            while (!_processingHaltRequested)
            {
                IRDataFrame_Streaming currentFrame = null;
                VisibleDataFrame_Streaming currentVisFrame = null;
                // Caps one batch at 200 frames, or 400 while recording, so the loop still renders
                // regularly when frames arrive faster than they are drained.
                int framelimit = 200;
                if (_videoRecorder != null && _videoRecorder.IsRecording)
                    framelimit *= 2;
                while ((0 < _queuedUpFrames.Count ||
                        0 < _queuedUpFrames_Visible.Count) && 0 < framelimit)
                {
                    var bDequeued = _queuedUpFrames.TryDequeue(out currentFrame);
                    // The two queues are read in step. A failed TryDequeue sets its out variable
                    // to null, so when only visible frames remain, currentFrame ends the batch
                    // null and HandleFrame just sleeps.
                    var bDequeuedVis = _queuedUpFrames_Visible.TryDequeue(out currentVisFrame);
                    --framelimit;

                    if (bDequeued)
                    {
                        // The pipeline is rebuilt on the first frame or after a range or marker
                        // change. The source data comes from this frame's header, and the image,
                        // energy storage, temperature source, palette and colour engine are then
                        // taken from the loaded image.
                        if ((_markersChanged) || (_rangeChanged) || (null == _frameStorage))
                        {
                            _sourceData = CreateOnlineSourceData(currentFrame);

                            CALIBRATION_DATA_VGPB m_calibrationData = this.getCalibrationData(currentFrame.IrHeader);
                            _sourceData["CalibrationData.gpbenc"] = m_calibrationData;

                            _irImg = StreamingDataSource_Image.Load(ImageTypes.Streaming, string.Empty, 0, _sourceData);
                            _frameStorage = _irImg.ImageEnergySource as ImageEnergySource_Streaming_Realtime;
                            _temperatureSource = _irImg.ImageTemperatureSource;
                            _palette = _irImg.Palette;
                            _colorEngine = ColorEngine_Implementation.New(_frameStorage, _temperatureSource, _palette, ref _sourceData);

                            // Since the streaming source is updated now, we can reset these flag variables.
                            _rangeChanged = false;
                            _markersChanged = false;
                        }
                    }
                    // Keep a copy of this for recording later.
                    if (bDequeued && _frameStorage != null)
                    {
                        // Every dequeued IR frame goes into storage, whether or not it is
                        // rendered.
                        _frameStorage.AddFrame(currentFrame);
                    }
                    if (_videoRecorder != null && _videoRecorder.IsRecording)
                    {
                        // Only frames received at or after the recorder's MovieStartTime are
                        // written, so frames that were already queued before StartRecording are
                        // left out of the file.
                        if (currentFrame != null && _videoRecorder.MovieStartTime <= currentFrame.FrameReceivedTime)
                        {
                            // Sets IR track 0 to uncompressed on every written frame, matching the
                            // CompressionScheme.None the recorder was built with.
                            _videoRecorder.IRTrackCompressionScheme[0] = CompressionScheme.None;

                            // The first written frame fixes the start time: the recorder's
                            // MovieStartTime if it has one, otherwise now. From then on
                            // IsRecording is true and the auto-stop deadline counts from this
                            // moment.
                            if (_startRecordingTime == DateTime.MinValue)
                            {
                                if (_videoRecorder.MovieStartTime != DateTime.MinValue)
                                    _startRecordingTime = _videoRecorder.MovieStartTime;
                                else
                                    _startRecordingTime = DateTime.Now;
                            }

                            // The visible frame is stamped with the IR frame's receive time, so
                            // both tracks share timestamps. In IrOnly mode _temporaryVLData fills
                            // in; otherwise no visible frame is written for this step.
                            if (bDequeuedVis)
                                _videoRecorder.WriteVLFrameOfData(0, currentFrame.FrameReceivedTime, currentVisFrame.PixelDataInBytes);
                            else
                            {
                                if (_temporaryVLData != null && this._engine.CurrentStreamMode==StreamMode.IrOnly)
                                    _videoRecorder.WriteVLFrameOfData(0, currentFrame.FrameReceivedTime, _temporaryVLData);
                            }

                            // Each recorded IR frame is the persistent header followed by the raw
                            // pixel bytes in one buffer. Example: a 100-byte header and 153,600
                            // pixel bytes give a 153,700-byte record, with the pixels starting at
                            // offset 100.
                            if (bDequeued)
                            {
                                //Write IR data
                                StreamingHeaderHandler.StreamingHeader header = currentFrame.IrHeader;
                                var ir = currentFrame.PixelDataInBytes;
                                byte[] headerBytes;
                                StreamingHeaderHandler.HeaderToPersistentForm(header, out headerBytes);
                                var finalB = new byte[headerBytes.Length + ir.Length];
                                Buffer.BlockCopy(headerBytes, 0, finalB, 0, headerBytes.Length);
                                Buffer.BlockCopy(ir, 0, finalB, headerBytes.Length, ir.Length);
                                _videoRecorder.WriteIRFrameOfData(0, currentFrame.FrameReceivedTime, finalB);
                            }

                            //When stopping, the frames still queued are recorded at once inside the while loop to prevent frame drop.
                            var count = _queuedUpFrames.Count;
                            // The count of pending IR frames is taken before this check. The loop
                            // continues while the frame time is earlier than start plus
                            // AutoStopLength and no stop was requested. Example: with a start time
                            // T and a length of 60000 ms, the first frame received at T+60 s or
                            // later closes the file.
                            if (DateTime.Compare(currentFrame.FrameReceivedTime, _startRecordingTime.AddMilliseconds(_recordingSettings.AutoStopLength)) < 0 && !_shouldStop)
                                continue;
                            // On a user stop, the IR frames that were pending when the count was
                            // taken are written through ProcessFrame, so they reach the file
                            // before it closes.
                            while (count > 0 && _shouldStop)
                            {
                                ProcessFrame();
                                --count;
                            }
                            // The end time is kept so a continuous follow-on file starts exactly
                            // here. StopRecording(_shouldStop) closes the file and, after an
                            // auto-stop in continuous mode, opens the next one before the stop
                            // event is considered.
                            _lastFrameDateTime = currentFrame.FrameReceivedTime;
                            StopRecording(_shouldStop);
                            OnStopRecording();
                        }
                    }
                }

                // Renders the last frame pair of the batch. The first successful render after a
                // start or restart raises OnFirstFrameLoaded.
                HandleFrame(currentFrame, currentVisFrame);
                if (_processedFrames == 1)
                    OnFirstFrameLoaded();
            }


        }

        private void ProcessFrame()
        {
            // Called in this file only by the stop flush. It differs from the main loop in four
            // ways: it rebuilds only on the change flags, sets the start time to now, stamps the
            // visible frame with its own time, and serializes the header with ToBytes.
            IRDataFrame_Streaming currentFrame = null;
            VisibleDataFrame_Streaming currentVisFrame = null;
            _queuedUpFrames.TryDequeue(out currentFrame);
            var bDequeuedVis = _queuedUpFrames_Visible.TryDequeue(out currentVisFrame);
            // If the IR queue is empty, the method returns here, and any visible frame dequeued
            // above is discarded.
            if (currentFrame == null) return;
            if ((_markersChanged) || (_rangeChanged))
            {
                _sourceData = CreateOnlineSourceData(currentFrame);

                CALIBRATION_DATA_VGPB m_calibrationData = this.getCalibrationData(currentFrame.IrHeader);
                _sourceData["CalibrationData.gpbenc"] = m_calibrationData;

                _irImg = StreamingDataSource_Image.Load(ImageTypes.Streaming, string.Empty, 0, _sourceData);
                _frameStorage = _irImg.ImageEnergySource as ImageEnergySource_Streaming_Realtime;
                _temperatureSource = _irImg.ImageTemperatureSource;
                _palette = _irImg.Palette;
                _colorEngine = ColorEngine_Implementation.New(_frameStorage, _temperatureSource, _palette, ref _sourceData);

                // Since the streaming source is updated now, we can reset these flag variables.
                _rangeChanged = false;
                _markersChanged = false;
            }
            // Keep a copy of this for recording later.
            if (_frameStorage != null)
            {
                _frameStorage.AddFrame(currentFrame);
            }
            if (_videoRecorder != null && _videoRecorder.IsRecording)
            {
                if (_videoRecorder.MovieStartTime <= currentFrame.FrameReceivedTime)
                {
                    if (_startRecordingTime == DateTime.MinValue)
                    {
                        _startRecordingTime = DateTime.Now;
                    }

                    if (bDequeuedVis)
                        _videoRecorder.WriteVLFrameOfData(0, currentVisFrame.FrameReceivedTime, currentVisFrame.PixelDataInBytes);
                    else
                    {
                        if (_temporaryVLData != null && this._engine.CurrentStreamMode == StreamMode.IrOnly)
                            _videoRecorder.WriteVLFrameOfData(0, currentFrame.FrameReceivedTime, _temporaryVLData);
                    }

                    //Write IR data
                    StreamingHeaderHandler.StreamingHeader header = currentFrame.IrHeader;
                    var ir = currentFrame.PixelDataInBytes;
                    byte[] headerBytes = header.ToBytes();
                    var finalB = new byte[headerBytes.Length + ir.Length];
                    Buffer.BlockCopy(headerBytes, 0, finalB, 0, headerBytes.Length);
                    Buffer.BlockCopy(ir, 0, finalB, headerBytes.Length, ir.Length);
                    _videoRecorder.WriteIRFrameOfData(0, currentFrame.FrameReceivedTime, finalB);
                }
            }
        }

        private void HandleFrame(IRDataFrame_Streaming frame, VisibleDataFrame_Streaming visFrame)
        {
            // Fills the shared FrameEventArgs with only the outputs FrameEventController asks for.
            // A null frame means the queues were empty, and the 1 ms sleep keeps the loop from
            // spinning.
            if (frame != null)
            {
                try
                {
                    FrameEventController.CurrentFrameEvent.FrameIndex = frame.FrameIndex;
                    // First do the temperature data
                    if (FrameEventController.TemperatureData_Celcius)
                    {
                        // Celsius temperatures for this frame index, computed with the current EBT
                        // values.
                        float[,] tempC = _temperatureSource.GetTemperatureValuesCelsius(frame.FrameIndex, false, EBT);
                        FrameEventController.CurrentFrameEvent.TemperatureData_Celcius = new EventArg<float[,]> { Value = tempC };
                    }

                    if (FrameEventController.IR_Bitmap)
                    {
                        // The palette is synchronised with the UI settings before mapping. The
                        // mapped energy grid then goes through DiagonalTransform before it becomes
                        // a bitmap.
                        ApplyPaletteCorrections();
                        int[,] mapped = _colorEngine.GetColorMap(frame.FrameIndex).MapEnergyGrid(frame.PixelData);
                        mapped = PixelUtilities.DiagonalTransform(mapped);
                        if (FrameEventController.IR_Bitmap)
                        {
                            var irimage = PixelUtilities.CreateBitmap(mapped);
                            FrameEventController.CurrentFrameEvent.IR_Bitmap = new EventArg<Image> {Value = irimage};
                        }
                    }

                    {
                        // We do temperature data on both passes because MapEnergyGrid() sets the background temperature, and I don't want to mess this up.
                        if (FrameEventController.TemperatureData_Celcius)
                        {
                            float[,] tempC = _temperatureSource.GetTemperatureValuesCelsius(frame.FrameIndex, false, EBT);
                            FrameEventController.CurrentFrameEvent.TemperatureData_Celcius = new EventArg<float[,]> {Value = tempC};
                        }

                        if (FrameEventController.IR_PixelData_Energy)
                        {
                            FrameEventController.CurrentFrameEvent.IR_PixelData_Energy = new EventArg<int[,]> { Value = frame.PixelData};
                        }
                    }

                    // Reached only if nothing above threw. A NullReferenceException skips this
                    // count and the remaining IR outputs, but the visible bitmap and event raising
                    // below still run.
                    _processedFrames++;
                }
                catch (NullReferenceException)
                {
                    //do nothing
                }
                

                if (visFrame != null && FrameEventController.VL_Bitmap)
                {
                    int[,] vlFrameMap = null;
                    
                    // The YUV422 conversion is chosen by the camera flags from StartListener. For
                    // any other camera vlFrameMap stays null and no visible bitmap is produced.
                    if (_isGeminiOrion)
                    {
                        vlFrameMap = PixelUtilities.YUVY422_to_ABGR32(visFrame.PixelDataInBytes,
                            visFrame.VisibleDataWidth, visFrame.VisibleDataHeight);
                    }
                    else if (_isProvCreed)
                    {
                        Bitmap bitmap = null;
                        vlFrameMap = PixelUtilities.YVUY422_to_ABGR32(visFrame.PixelDataInBytes,
                            visFrame.VisibleDataWidth, visFrame.VisibleDataHeight, ref bitmap);
                    }

                    if (vlFrameMap != null)
                    {
                        // Crops a region of IR size from the centre of the visible image. Example:
                        // with 640×480 visible and 320×240 IR, the crop starts at (160, 120) and
                        // is 320×240.
                        var selectionArea = new Rectangle(new Point(
                            (visFrame.VisibleDataWidth - frame.IRDataWidth) / 2,
                            (visFrame.VisibleDataHeight - frame.IRDataHeight) / 2),
                            new Size(frame.IRDataWidth, frame.IRDataHeight));

                        vlFrameMap = PixelUtilities.SelectRegion(vlFrameMap, selectionArea);

                        if (FrameEventController.VL_Bitmap)
                        {
                            var vlimage = PixelUtilities.CreateBitmap(vlFrameMap);
                            FrameEventController.CurrentFrameEvent.VL_Bitmap = new EventArg<Image> { Value = vlimage };
                        }
                    }
                }

                // The event is raised only when at least one output was filled. A fresh
                // FrameEventArgs then replaces the old one, so values from this frame cannot reach
                // the next event.
                if (FrameEventController.AnyValueSet())
                {
                    OnRenderFrameReceived(FrameEventController.CurrentFrameEvent);
                }

                FrameEventController.CurrentFrameEvent = new FrameEventArgs();              
            }
            else
            {
                System.Threading.Thread.Sleep(1);
            }
        }

        private void ApplyPaletteCorrections()
        {
            // Runs on every rendered IR frame. It copies the UI palette scheme, units and
            // autoscale mode into the pipeline palette, so any UI change takes effect on the next
            // frame.
            _palette.Settings.PaletteScheme = Palette.PaletteScheme;
            _palette.Settings.TempRange.TempUnits = TempUnit;
            _palette.Settings.AutoscaleMode = IsAutoScale;
            // None and Standard change the palette only when its current state differs. RedBlue
            // and WhiteBlack set their colour pair every time.
            switch (Saturation.Type)
            {
                case PaletteSaturationType.None:
                    {
                        if (_palette.Settings.AreSaturationColorsInUse)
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
                case PaletteSaturationType.RedBlue:
                    {
                        _palette.Settings.SetSaturationColors(System.Drawing.Color.Blue, System.Drawing.Color.Red);
                        break;
                    }
                case PaletteSaturationType.WhiteBlack:
                    {
                        _palette.Settings.SetSaturationColors(System.Drawing.Color.Black, System.Drawing.Color.White);
                        break;
                    }
            }

            // The alarm bounds and colour from the UI feed the palette's isotherm. The WPF alarm
            // colour is converted to a System.Drawing colour channel by channel.
            _palette.IsothermSettings.TempRange.SetLowBoundaryTemp(AlarmLowRange);
            _palette.IsothermSettings.TempRange.SetHighBoundaryTemp(AlarmHighRange);
            _palette.IsothermSettings.IsothermColor = System.Drawing.Color.FromArgb(AlarmColor.A, AlarmColor.R,
                AlarmColor.G, AlarmColor.B);

            // Publishes the engine's display range, which is given in Celsius, in the current
            // unit.
            MinRange = TemperatureMath.ConvertTemperatureUnits(_engine.CurrentRangeInfo.DisplayRange_MinC, TemperatureUnit.Celsius, TempUnit);
            MaxRange = TemperatureMath.ConvertTemperatureUnits(_engine.CurrentRangeInfo.DisplayRange_MaxC, TemperatureUnit.Celsius, TempUnit);

            // The calibration limits are given in Kelvin and are shifted by
            // AdjustKelvinTemperature before conversion. For example 253 K becomes 253.15 K, which
            // is -20 °C.
            MinCalibrationRange = TemperatureMath.ConvertTemperatureUnits(
                AdjustKelvinTemperature(_engine.CurrentRangeInfo.TminKelvin), TemperatureUnit.Kelvin, TempUnit);

            MaxCalibrationRange = TemperatureMath.ConvertTemperatureUnits(
                AdjustKelvinTemperature(_engine.CurrentRangeInfo.TmaxKelvin), TemperatureUnit.Kelvin, TempUnit);

            // In manual scaling the palette bounds are set in Celsius, so LowRange and HighRange
            // are converted from the UI unit first; in autoscale they are left alone.
            if (_palette.Settings.AutoscaleMode == false)
            {
                switch (TempUnit)
                {
                    case TemperatureUnit.Celsius:
                        {
                            _palette.Settings.TempRange.SetLowBoundaryTemp(LowRange);
                            _palette.Settings.TempRange.SetHighBoundaryTemp(HighRange);
                        }
                        break;
                    case TemperatureUnit.Fahrenheit:
                        {
                            // Example: 68 °F to 212 °F becomes 20 °C to 100 °C, since (68-32)×5/9
                            // = 20 and (212-32)×5/9 = 100.
                            _palette.Settings.TempRange.SetLowBoundaryTemp((LowRange - 32) * (5.0 / 9.0));
                            _palette.Settings.TempRange.SetHighBoundaryTemp((HighRange - 32) * (5.0 / 9.0));
                        }
                        break;
                    case TemperatureUnit.Kelvin:
                        {
                            // Kelvin bounds are converted to Celsius by subtracting the offset;
                            // for example 293.15 K becomes about 20 °C.
                            _palette.Settings.TempRange.SetLowBoundaryTemp(LowRange - 273.14999389648438);
                            _palette.Settings.TempRange.SetHighBoundaryTemp(HighRange - 273.14999389648438);
                        }
                        break;
                    default:
                        break;
                }
            }


        }

        public override int GetFrameCount()
        {
            // Counts frames rendered since the last listener restart, not frames queued or
            // recorded.
            return _processedFrames;
        }
        public int GetQCount()
        {
            // Number of IR frames still waiting for the processing thread.
            return _queuedUpFrames.Count;
        }

        public Dictionary<string, object> CreateOnlineSourceData(IRDataFrame_Streaming sampleFrame)
        {
            // Builds the nested dictionary that StreamingDataSource_Image.Load reads. At the top
            // are camera info and calibration data; "Images" maps to "Main", which holds the IR
            // and VL info; "Markers" holds empty "Standard" and "UserDefined" maps. Each builder
            // returns null on an exception, so an entry can be null.
            var sourceData = new Dictionary<string, object>();


            THERMAL_IMAGER_INFO_DATA_GPB cameraInfoProto = this.getCameraInformation(sampleFrame.IrHeader);

            THERMAL_IMAGE_INFO_DATA_VGPB irImageInfoProto = this.getImageInformation(sampleFrame.IrHeader);
                        
            CALIBRATION_DATA_VGPB calibrationDataProto = this.getCalibrationData(sampleFrame.IrHeader);


            var definitions = new Dictionary<string, Dictionary<string, string>>();
            // The definitions map is empty here, so fusion merge counts as off and the VL window
            // is built with scale 1.
            VL_IMAGE_METADATA_VGPB vlImageInfoProto = this.getImageMetadata(sampleFrame.IrHeader, definitions);


            var standardMarkersList = new Dictionary<string, object>();
            var userDefinedMarkersList = new Dictionary<string, object>();


            sourceData.Add("CameraInfo.gpbenc", cameraInfoProto);
            sourceData.Add("CalibrationData.gpbenc", calibrationDataProto);
            

            var mainImagesList = new Dictionary<string, object>();            mainImagesList.Add("IRImageInfo.gpbenc", irImageInfoProto);

            mainImagesList.Add("VLImageInfo.gpbenc", vlImageInfoProto);


            var newImageInfoList = new Dictionary<string, object>();            newImageInfoList.Add("Main", mainImagesList);
            sourceData.Add("Images", newImageInfoList);


            var markersList = new Dictionary<string, object>();            markersList.Add("Standard", standardMarkersList);
            markersList.Add("UserDefined", userDefinedMarkersList);
            
            sourceData.Add("Markers", markersList);

            return sourceData;
        }

        public CALIBRATION_DATA_VGPB getCalibrationData(StreamingHeaderHandler.StreamingHeader irHeader)
        {
            try
            {
                // The calibration date is set to today's date with run 1, and the single
                // calibration range is taken from the frame header. Any exception makes this
                // method return null.
                CALIBRATION_DATA_VGPB calibrationDataProto = new CALIBRATION_DATA_VGPB();
                calibrationDataProto.cameraCalibrationDate = new CALIBRATION_DATE();
                calibrationDataProto.cameraCalibrationDate.calibrationYear4Digits = DateTime.Now.Year;
                calibrationDataProto.cameraCalibrationDate.calibrationMonth = DateTime.Now.Month;
                calibrationDataProto.cameraCalibrationDate.calibrationDay = DateTime.Now.Day;
                calibrationDataProto.cameraCalibrationDate.calibrationRun = 1;
                calibrationDataProto.calRangesInfo.Add(irHeader.CalibrationRangeInfo);                return calibrationDataProto;
            }
            catch
            { }
            return null;
        }
        private THERMAL_IMAGER_INFO_DATA_GPB getCameraInformation(StreamingHeaderHandler.StreamingHeader irHeader)
        {
            try
            {
                // Fills the camera description from the header. The presentation size ends up as
                // the engine's current subwindow, the serial text joins the camera name and lens
                // serial with ", ", and the calibration date fields are all -1.
                THERMAL_IMAGER_INFO_DATA_GPB cameraInfoProto = null;
                string lensSerialNumber = irHeader.LensSerialNumber;
                cameraInfoProto = new THERMAL_IMAGER_INFO_DATA_GPB();
                cameraInfoProto.companyName32Chars = "Selmetra";
                cameraInfoProto.irEngineSerialNumber32Chars = lensSerialNumber;
                cameraInfoProto.cameraFamily = irHeader.CameraFamily;
                var cameraName = irHeader.CameraName;
                cameraInfoProto.cameraModelNumber = irHeader.ModelNumber;
                cameraInfoProto.cameraCapabilityFlags = 0;
                cameraInfoProto.cameraSerialNumber32Chars = cameraName + ", " + lensSerialNumber;
                cameraInfoProto.modelName32Chars = cameraName;
                cameraInfoProto.endUserPresentationWidth = 960;
                cameraInfoProto.endUserPresentationHeight = 720;

                // IR screen size
                var currentIrScreenSize = this._engine.Subwindow; // This is actual IR screen size.
                cameraInfoProto.endUserPresentationWidth = _engine.Subwindow.Width;
                cameraInfoProto.endUserPresentationHeight = _engine.Subwindow.Height;
                // IR screen size

                cameraInfoProto.thermalImagerEndianness = ENCODING_ENDIANNESS.T_ENCODING_LITTLE_ENDIAN;
                cameraInfoProto.thermalImagerThumbnailWidth = 64;
                cameraInfoProto.thermalImagerThumbnailHeight = 64;
                cameraInfoProto.thermalImagerThumbnailFormat = THUMBNAIL_DATA_FORMAT.THUMBNAIL_DATA_FORMAT_JPEG;
                cameraInfoProto.irSensorHeight = irHeader.IrHeight;
                cameraInfoProto.irSensorWidth = irHeader.IrWidth;
                cameraInfoProto.minimumCenterBoxWidth = 10;
                cameraInfoProto.minimumCenterBoxHeight = 10;
                // The largest centre box is three quarters of the sensor, using integer division:
                // a width of 320 gives 320/4*3 = 240, and 382 gives 95*3 = 285.
                cameraInfoProto.maximumCenterBoxWidth = cameraInfoProto.irSensorWidth / 4 * 3;
                cameraInfoProto.maximumCenterBoxHeight = cameraInfoProto.irSensorHeight / 4 * 3;
                cameraInfoProto.centerPointPixelIndex = -1;
                cameraInfoProto.numCenterPointPixels = -1;
                cameraInfoProto.cameraCalibrationDate = new CALIBRATION_DATE();
                cameraInfoProto.cameraCalibrationDate.calibrationYear4Digits = -1;
                cameraInfoProto.cameraCalibrationDate.calibrationMonth = -1;
                cameraInfoProto.cameraCalibrationDate.calibrationDay = -1;
                cameraInfoProto.cameraCalibrationDate.calibrationRun = -1;
                cameraInfoProto.softwareVersion = new VERSION_DATA_VGPB();
                cameraInfoProto.softwareVersion.versionMajor = 1;
                cameraInfoProto.softwareVersion.versionMid = 0;
                cameraInfoProto.softwareVersion.versionMin = 0;
                cameraInfoProto.vlSensorHeight = 480;
                cameraInfoProto.vlSensorWidth = 640;
                return cameraInfoProto;
            }
            catch
            { }
            return null;
        }

        private THERMAL_IMAGE_INFO_DATA_VGPB getImageInformation(StreamingHeaderHandler.StreamingHeader irHeader, bool onSaveRecording = false)
        {
            try
            {
                THERMAL_IMAGE_INFO_DATA_VGPB irImageInfoProto = null;
                irImageInfoProto = new THERMAL_IMAGE_INFO_DATA_VGPB();
                // Describes one frame from the header. The header's Kelvin temperatures become
                // Celsius by adding -273.15, the transmission comes from TauP, and the palette
                // starts in auto scale with saturation colours off.
                irImageInfoProto.frameIndex = 0;
                irImageInfoProto.calRangeIndex = 0;
                irImageInfoProto.imageDateTime = irHeader.Timestamp;
                irImageInfoProto.irDataWidth = irHeader.IrWidth;
                irImageInfoProto.irDataHeight = irHeader.IrHeight;
                irImageInfoProto.numHeaderRows = 0;
                irImageInfoProto.numFooterRows = 0;
                irImageInfoProto.irDataFormat = IR_DATA_FORMAT.IR_DATA_FORMAT_TOP_DOWN_FIXEDPOINTTEMPERATURE;
                irImageInfoProto.irScaleFactor = 100;
                irImageInfoProto.capturedEmissivity = irHeader.Emissivity;
                irImageInfoProto.capturedBackgroundTempC = irHeader.AmbTemp + -273.15f;
                irImageInfoProto.capturedTransmissionFactor = irHeader.TauP;
                irImageInfoProto.basicPresentationFlags = new THERMAL_IMAGE_BASIC_PRESENTATION_FLAGS_VGPB();
                irImageInfoProto.basicPresentationFlags.presentationTempUnits = TEMP_UNIT.CELSIUS;
                irImageInfoProto.basicPresentationFlags.showRadiometricAnnotations = true;
                irImageInfoProto.basicPresentationFlags.irAlphaLevel = 255;
                irImageInfoProto.basicPresentationFlags.pipMode = 0;
                irImageInfoProto.irPaletteSetup = new IR_PALETTE_DATA_VGPB();
                irImageInfoProto.irPaletteSetup.paletteSize = 256;
                irImageInfoProto.irPaletteSetup.paletteScaleMode = PaletteScaleMode.PSM_AUTO;
                irImageInfoProto.irPaletteSetup.paletteSaturationColorsChoice = PaletteSaturationColorChoice.PSCC_OFF;
                irImageInfoProto.irPaletteSetup.ultraContrastMode = PaletteModeType.LINEAR;

                //WORKAROUND for the minimum temperature is 0, maximum temperature is nonzero(30.0625 as of now) show no IR image issue.
                double irLevel = irHeader.Level;
                double irSpan = irHeader.Span;

                // The palette range is centred on the level and spans the span. Example: level 300
                // K and span 20 K give 290 to 310 K, stored as 16.85 °C to 36.85 °C.
                double irSpanMin = irLevel - (irSpan / 2);
                double irSpanMax = irLevel + (irSpan / 2);

                if (irSpanMin != double.NaN)
                {
                    irImageInfoProto.irPaletteSetup.paletteRangeMinTempC = ((float)irSpanMin + -273.15f);
                }
                else
                {
                    irImageInfoProto.irPaletteSetup.paletteRangeMinTempC = 0;
                }

                if (irSpanMax != double.NaN)
                {
                    irImageInfoProto.irPaletteSetup.paletteRangeMaxTempC = ((float)irSpanMax + -273.15f);
                }
                else
                {
                    irImageInfoProto.irPaletteSetup.paletteRangeMaxTempC = 0;
                }
                PaletteSchemes paletteScheme = PaletteSchemes.PALSCHEME_GRAYSCALE;

                // Header palette indexes 0 to 11 map to schemes; any other index falls back to the
                // same scheme as 0. Index 4 reuses the scheme of index 1 and also turns on
                // red/blue saturation colours.
                switch(irHeader.Palette)
                {
                    case 0:
                        paletteScheme = PaletteSchemes.PALSCHEME_PHANTOM_VVARIO;
                        break;
                    case 1:
                        paletteScheme = PaletteSchemes.PALSCHEME_PHANTOM_VBW;
                        break;
                    case 2:
                        paletteScheme = PaletteSchemes.PALSCHEME_PHANTOM_VIRON;
                        break;
                    case 3:
                        paletteScheme = PaletteSchemes.PALSCHEME_PHANTOM_BLRED;
                        break;
                    case 4:
                        paletteScheme = PaletteSchemes.PALSCHEME_PHANTOM_VBW;
                        irImageInfoProto.irPaletteSetup.paletteSaturationColorsChoice = PaletteSaturationColorChoice.PSCC_REDBLUE;
                        break;
                    case 5:
                        paletteScheme = PaletteSchemes.PALSCHEME_PHANTOM_RAINBOW;
                        break;
                    case 6:
                        paletteScheme = PaletteSchemes.PALSCHEME_PHANTOM_STUF10;
                        break;
                    case 7:
                        paletteScheme = PaletteSchemes.PALSCHEME_PHANTOM_BKRED;
                        break;
                    case 8:
                        paletteScheme = PaletteSchemes.PALSCHEME_PHANTOM_FIRE;
                        break;
                    case 9:
                        paletteScheme = PaletteSchemes.PALSCHEME_PHANTOM_MENTHOL;
                        break;
                    case 10:
                        paletteScheme = PaletteSchemes.PALSCHEME_PHANTOM_SEPIA;
                        break;
                    case 11:
                        paletteScheme = PaletteSchemes.PALSCHEME_PHANTOM_SWVARIO;
                        break;
                    default:
                        paletteScheme = PaletteSchemes.PALSCHEME_PHANTOM_VVARIO;
                        break;
                }

                irImageInfoProto.irPaletteSetup.paletteScheme = paletteScheme;
                // Only GetAttachmentsData passes true, so a recording stores the palette selected
                // in the UI rather than the camera's palette.
                if (onSaveRecording)
                {
                    irImageInfoProto.irPaletteSetup.paletteScheme = this.Palette.PaletteScheme;
                }
                irImageInfoProto.irPaletteSetup.tempAlarmMode = TEMP_ALARM_MODE.TEMP_ALARM_DISABLED;
                irImageInfoProto.irPaletteSetup.tempAlarmRangeMinTempC = 0;
                irImageInfoProto.irPaletteSetup.tempAlarmRangeMaxTempC = 0;


                if (irHeader.ObjDistance != float.NaN)
                {
                    irImageInfoProto.distanceReading = new DISTANCE_READING();
                    // Example: a distance of 2.5 in the header is stored as 2500.
                    irImageInfoProto.distanceReading.distanceInMillimeters = irHeader.ObjDistance * 1000;//need to convert meters to millimeters
                }

                if (irImageInfoProto.humidityAdjustment == null && irImageInfoProto.humidityAdjustment == null)
                {
                    irImageInfoProto.humidityAdjustment = new HUMIDITY_ADJUSTMENT();
                    irImageInfoProto.humidityAdjustment.humidityAdjustment = 0;
                }

                irImageInfoProto.airTemperatureAdjustment = new AIR_TEMPERATURE_ADJUSTMENT();
                // The path temperature arrives in Kelvin and is stored in Celsius, the same way as
                // the background temperature.
                irImageInfoProto.airTemperatureAdjustment.airTemperatureAdjustment = irHeader.PathTemp + -273.15f;
                return irImageInfoProto;
            }
            catch
            { }
            return null;
        }

        private VL_IMAGE_METADATA_VGPB getImageMetadata(StreamingHeaderHandler.StreamingHeader irHeader, Dictionary<string, Dictionary<string, string>> definitions)
        {
            try
            {
                // Starts from identity scale and zero offsets; the [Merge] values replace them
                // only when both merge flags are true.
                double irScaleX = 1.0;
                double irScaleY = 1.0;
                double BMPScaleX = 1.0;
                double BMPScaleY = 1.0;
                double irOffsetX = 0;
                double irOffsetY = 0;
                double BMPOffsetX = 0;
                double BMPOffsetY = 0;
                bool bFusionMergeSupported = IsFusionMergeSupported(definitions);
                if (bFusionMergeSupported)
                {
                    GetScalingParams(definitions,out irScaleX, out irScaleY, out BMPScaleX, out BMPScaleY, out irOffsetX, out irOffsetY, out BMPOffsetX, out BMPOffsetY);
                }

                VL_IMAGE_METADATA_VGPB vlImageInfoProto;
                vlImageInfoProto = new VL_IMAGE_METADATA_VGPB();

                // The full-screen FOV window is the visible size times the BMP scale, truncated to
                // int. Example: 640 × 0.5 gives 320. PiP fields are set to -1.
                int IR_Width = (int)(irHeader.VisWidth * BMPScaleX);
                int IR_Height = (int)(irHeader.VisHeight * BMPScaleY);

                vlImageInfoProto.vlDataWidth = irHeader.VisWidth;
                vlImageInfoProto.vlDataHeight = irHeader.VisHeight;
                vlImageInfoProto.fovImageWidth = irHeader.IrWidth;
                vlImageInfoProto.fovImageHeight = irHeader.IrHeight;
                vlImageInfoProto.fovDataRequired = 1;
                vlImageInfoProto.fovDataFormat = VL_DATA_FORMAT.VL_DATA_FORMAT_JPEG;
                vlImageInfoProto.vlDataFormat = VL_DATA_FORMAT.VL_DATA_FORMAT_JPEG;
                vlImageInfoProto.vlOrientation = DATA_ORIENT.DATA_ORIENT_NO_CHANGE;
                vlImageInfoProto.pipModeAreaWidth = -1;
                vlImageInfoProto.pipModeAreaHeight = -1;
                vlImageInfoProto.pipModeFOVWindowX = -1;
                vlImageInfoProto.pipModeFOVWindowY = -1;
                vlImageInfoProto.pipModeFOVWindowWidth = -1;
                vlImageInfoProto.pipModeFOVWindowHeight = -1;
                vlImageInfoProto.fsModeFOVWindowX = 0;
                vlImageInfoProto.fsModeFOVWindowY = 0;
                vlImageInfoProto.fsModeFOVWindowWidth = IR_Width;
                vlImageInfoProto.fsModeFOVWindowHeight = IR_Height;
                return vlImageInfoProto;
            }
            catch { }
            return null;
        }

        private bool IsFusionMergeSupported(Dictionary<string, Dictionary<string, string>> definitions)
        {            
            // Both "Enable" and "Activ" must parse as true. bool.TryParse ignores case, so "true"
            // and "True" both count. A missing key leaves the string null, which does not parse
            // and counts as false.
            var bIsFusionMergeSupported = false;            
            Dictionary<string, string> mergeData = null;
            if(definitions.TryGetValue("[Merge]", out mergeData))
            {
                if(mergeData!=null)
                {                    
                    string mergeEnable = string.Empty;
                    string mergeActivate = string.Empty;
                    mergeData.TryGetValue("Enable", out mergeEnable);
                    mergeData.TryGetValue("Activ", out mergeActivate);
                    var bMergeEnabled = false;
                    var bMergeActivated = false;
                    bool.TryParse(mergeEnable, out bMergeEnabled);
                    bool.TryParse(mergeActivate, out bMergeActivated);
                    if (bMergeEnabled && bMergeActivated)
                    {
                        bIsFusionMergeSupported = true;
                    }
                }
            }
            
            return bIsFusionMergeSupported;
        }

        private bool GetScalingParams
            (Dictionary<string, Dictionary<string, string>> definitions,
            out double irScaleX, out double irScaleY, out double BMPScaleX, out double BMPScaleY, out double irOffsetX, out double irOffsetY, out double BMPOffsetX, out double BMPOffsetY)
        {            
            // Each [Merge] key that is present overrides its default. double.Parse uses the
            // current culture and throws on malformed text, which getImageMetadata's catch turns
            // into a null result.
            var bResult = true;            
            Dictionary<string, string> mergeData = null;

            irScaleX = 1.0;
            irScaleY = 1.0;
            BMPScaleX = 1.0;
            BMPScaleY = 1.0;
            irOffsetX = 0;
            irOffsetY = 0;
            BMPOffsetX = 0;
            BMPOffsetY = 0;

            if (definitions.TryGetValue("[Merge]", out mergeData))
            {
                if (mergeData != null)
                {                    
                    var itemValue = string.Empty;
                    if (mergeData.TryGetValue("IR_Scale_X", out itemValue))
                    {
                        irScaleX = double.Parse(itemValue);
                    }
                    if (mergeData.TryGetValue("IR_Scale_Y", out itemValue))
                    {
                        irScaleY = double.Parse(itemValue);
                    }
                    if (mergeData.TryGetValue("BMP_Scale_X", out itemValue))
                    {
                        BMPScaleX = double.Parse(itemValue);
                    }
                    if (mergeData.TryGetValue("BMP_Scale_Y", out itemValue))
                    {
                        BMPScaleY = double.Parse(itemValue);
                    }
                    if (mergeData.TryGetValue("IR_Offset_X", out itemValue))
                    {
                        irOffsetX = double.Parse(itemValue);
                    }
                    if (mergeData.TryGetValue("IR_Offset_Y", out itemValue))
                    {
                        irOffsetY = double.Parse(itemValue);
                    }
                    if (mergeData.TryGetValue("BMP_Offset_X", out itemValue))
                    {
                        BMPOffsetX = double.Parse(itemValue);
                    }
                    if (mergeData.TryGetValue("BMP_Offset_Y", out itemValue))
                    {
                        BMPOffsetY = double.Parse(itemValue);
                    }
                }
            }

            return bResult;
        }

        private float[] GetCachedEnergyToTempTable(ushort crcValue, out int minEnergyValue, out int maxEnergyValue)
        {
            // A CRC that differs from the cached one clears the cached table and sets the energy
            // bounds to -1 before they are returned.
            if (crcValue != _crcValue)
            {
                _energyToTempTable = null;
                _minEnergyValue = -1;
                _maxEnergyValue = -1;
            }
            var res = _energyToTempTable;
            if (res == null)
            {
                _energyToTempTable = res;
                _crcValue = crcValue;
            }
            minEnergyValue = _minEnergyValue;
            maxEnergyValue = _maxEnergyValue;
            return res;
        }
        
        private string GetNextSaveFilename()
        {
            // If the folder cannot be created, the method returns an empty name.
            try { Directory.CreateDirectory(_recordingSettings.SaveLocation); }
            catch { return string.Empty; }
            int index = 1;
            string baseName = string.Empty;
            // Tries prefix_0001, prefix_0002 and so on until no file in the folder starts with
            // that base. Example: with scan_0001.is3 present, the result is scan_0002.
            do
            {
                baseName = _recordingSettings.FilePrefix + "_" + index.ToString("0000");
                index++;
            } while (Directory.GetFiles(_recordingSettings.SaveLocation, baseName + "*").Count() > 0);
            return baseName;
        }

        private string GetNextContinuousFileName()
        {
            if (string.IsNullOrEmpty(_continousRecordingFile))
            {
                _continousRecordingFile = GetNextSaveFilename();
            }

            // The base name is picked once and then gets a three-digit index that is incremented
            // before use. Example: scan_0003_001, then scan_0003_002.
            return _continousRecordingFile + "_" + (++_continuousRecordingIndex).ToString("000");
        }

        private byte[] GetAttachmentsData()
        {
            byte[] finalOutBytes = null;
            // Returns null until an IR frame has been received. Otherwise it packs camera info,
            // image info, calibration and VL metadata from the newest header and serializes them
            // with protobuf-net.
            if (_savedIRFrame != null)
            {
                ATTACHMENT_DATA_VGPB attachmentData = new ATTACHMENT_DATA_VGPB();
                attachmentData.cameraInfo = getCameraInformation(_savedIRFrame.IrHeader);
                attachmentData.imageInfo = getImageInformation(_savedIRFrame.IrHeader, true);
                attachmentData.calibrationData = getCalibrationData(_savedIRFrame.IrHeader);
                Dictionary<string, Dictionary<string, string>> definitions = new Dictionary<string, Dictionary<string, string>>();
                attachmentData.vlImageMetadata = getImageMetadata(_savedIRFrame.IrHeader, definitions);

                using (MemoryStream ms = new MemoryStream())
                {
                    ProtoBuf.Serializer.NonGeneric.Serialize(ms, attachmentData);
                    finalOutBytes = ms.ToArray();
                }
            }

            return finalOutBytes;
        }

        private MARKER_COMMON_CHARACTERISTICS CreateMarkerCharacteristics()
        {
            // Each new marker gets a fresh GUID string as its ID, is enabled, has an empty name
            // and uses the image's EBT values.
            return new MARKER_COMMON_CHARACTERISTICS()
            {
                uniqueIDString = Guid.NewGuid().ToString(),
                useImageEBT = true,
                markerEnabledFlag = true,
                markerName = ""
            };
        }

        private USER_DEFINED_MARKER_WRAPPER CreateMarkerPoint()
        {
            // Each CreateMarker helper fills exactly one shape field of the wrapper with new point
            // structures and shared-style characteristics.
            USER_DEFINED_MARKER_WRAPPER ret = new USER_DEFINED_MARKER_WRAPPER();
            ret.markerPoint = new USER_DEFINED_MARKER_POINT();
            ret.markerPoint.markerPixelIndex = new PointStructure();
            ret.markerPoint.characteristics = CreateMarkerCharacteristics();
            return ret;
        }

        private USER_DEFINED_MARKER_WRAPPER CreateMarkerRectangle()
        {
            USER_DEFINED_MARKER_WRAPPER ret = new USER_DEFINED_MARKER_WRAPPER();
            ret.markerRectangle = new USER_DEFINED_MARKER_RECTANGLE();
            ret.markerRectangle.markerPixelIndexUL = new PointStructure();
            ret.markerRectangle.markerPixelIndexLR = new PointStructure();
            ret.markerRectangle.characteristics = CreateMarkerCharacteristics();
            return ret;
        }

        private USER_DEFINED_MARKER_WRAPPER CreateMarkerEllipse()
        {
            USER_DEFINED_MARKER_WRAPPER ret = new USER_DEFINED_MARKER_WRAPPER();
            ret.markerEllipse = new USER_DEFINED_MARKER_POINT_ELLIPSE();
            ret.markerEllipse.markerPixelIndexUL = new PointStructure();
            ret.markerEllipse.markerPixelIndexLR = new PointStructure();
            ret.markerEllipse.characteristics = CreateMarkerCharacteristics();
            return ret;
        }

        private USER_DEFINED_MARKER_WRAPPER CreateMarkerLine()
        {
            USER_DEFINED_MARKER_WRAPPER ret = new USER_DEFINED_MARKER_WRAPPER();
            ret.markerLine = new USER_DEFINED_MARKER_POINT_LINE();
            ret.markerLine.markerPixelIndexStart = new PointStructure();
            ret.markerLine.markerPixelIndexFinish = new PointStructure();
            ret.markerLine.characteristics = CreateMarkerCharacteristics();
            return ret;
        }

        private USER_DEFINED_MARKER_WRAPPER CreateMarkerPolygon()
        {
            USER_DEFINED_MARKER_WRAPPER ret = new USER_DEFINED_MARKER_WRAPPER();
            ret.markerPolygon = new USER_DEFINED_MARKER_POINT_POLYGON();
            ret.markerPolygon.characteristics = CreateMarkerCharacteristics();
            return ret;
        }

        void SetMarkerColor(MARKER_COMMON_CHARACTERISTICS characteristics, string colorName)
        {
            int iDummy = 0;
            // The colour is stored as serialized config XML under the key "MarkerColor" in the
            // marker's presentation settings.
            ConfigData_Implementation configData = ConfigData_Implementation.New(string.Empty);
            configData.AddConfigItem("MarkerColor", colorName, ref iDummy);
            characteristics.presentationSettingsXML = configData.GetSerializedState();
        }

        bool MovieSizeLimitExceeded(long bytesAlreadyWritten)
        {
            // The comparison is strict: exactly 3,000,000,000 bytes is not over the limit, while
            // 3,000,000,001 is.
            if (bytesAlreadyWritten > MAXIMUM_IS3_RECORDING_FILESIZE)
            {
                return true;
            }
            return false;
        }

        private double AdjustKelvinTemperature(double kelvinTemp)
        {
            // integer Kelvin values are shifted by 0.15
            if (kelvinTemp % 1 == 0)
            {
                // Example: 273.0 becomes 273.15, while 273.15 has a fraction and stays as it is. A
                // whole-number Kelvin value therefore converts to a whole-number Celsius value.
                kelvinTemp += 0.15;
            }
            return kelvinTemp;
        }

        public void StartRecording(RecordingSettings recordingSettings)
        {
            // The stop flag is cleared and the settings are stored first, because file naming and
            // the processing loop read them.
            _shouldStop = false;
            _recordingSettings = recordingSettings;
            int captureWidth = 640;
            int captureHeight = 480;
            int irWritingWidth = 640;
            int irWritingHeight = 480;

            if (_engine != null)
            {
                try
                {
                    // The IR track takes the current subwindow size. If the engine throws, the
                    // 640×480 default is kept, and capture is always 640×480.
                    irWritingWidth = _engine.Subwindow.Width;
                    irWritingHeight = _engine.Subwindow.Height;
                }
                catch
                {
                    // _engine.get_Sunwindow() can cause null exceptions when engine is shutting down.  
                }

            }

            // One recorder is created and reused for every later file. A call made while a file is
            // already open does nothing.
            if (_videoRecorder == null)
            {
                _videoRecorder = new VideoRecorder(true, true, false, true, captureWidth, captureHeight, irWritingWidth, irWritingHeight,
                    CompressionScheme.None, 1, 0.0, 16, 0);
            }
            if (_videoRecorder.IsRecording == false)
            {
                var fileName = _recordingSettings.RecordContinuously ? GetNextContinuousFileName() : GetNextSaveFilename();
                string fullPath = Path.Combine(_recordingSettings.SaveLocation, fileName + ".is3");

                if (_temporaryVLData == null)
                    SetTempVL();

                this._videoRecordingFileName = fullPath;

                // A continuous follow-on file starts at the previous file's last frame time.
                // Otherwise the file starts now, and only frames received after that are written.
                if (_lastFrameDateTime != DateTime.MinValue && _recordingSettings.RecordContinuously)
                {
                    _videoRecorder.StartRecording(fullPath, this._lastFrameDateTime);
                }
                else
                {
                    _videoRecorder.StartRecording(fullPath, DateTime.Now);
                }
            }
        }
        public void StopRecording()
        {
            // Only sets a flag. The processing loop flushes the queue and closes the file when it
            // handles the next recorded frame, so the file stays open until a frame arrives.
            _shouldStop = true;
        }

        private void StopRecording(bool isStoppedByUser)
        {
            if (_videoRecorder != null)
            {
                if (_videoRecorder.IsRecording == true)
                {
                    // Order matters: stop the recorder, attach the metadata from the newest frame,
                    // close the file, then clear the start time so IsRecording turns false.
                    _videoRecorder.StopRecording(DateTime.Now);
                    var finalBytes = GetAttachmentsData();
                    _videoRecorder.WriteAttachmentsData(finalBytes);
                    _videoRecorder.CloseMatroskaFile();
                    _startRecordingTime = DateTime.MinValue;
                    // A user stop resets continuous naming. An auto-stop in continuous mode opens
                    // the next file at once, on the processing thread.
                    if (isStoppedByUser)
                    {
                        _continuousRecordingIndex = 0;
                        _continousRecordingFile = null;
                    }
                    if (isStoppedByUser == false && _recordingSettings.RecordContinuously)
                    {
                        StartRecording(_recordingSettings);
                    }
                }
            }
        }

        public void StartSequencing(SequenceSettings sequenceSettings)
        {
            _stopSequencing = false;
            // Runs Sequencing on the thread pool; Sequencing is async void, so its errors are not
            // seen through this task.
            Task.Factory.StartNew(() =>
            {
                Sequencing(sequenceSettings);
            });
        }

        private async void Sequencing(SequenceSettings sequenceSettings)
        {
            IsSequencing = true;
            // Takes a snapshot every Interval ms until AutoStopLength has elapsed or
            // StopSequencing is called. Example: a length of 10000 and an interval of 2000 give
            // about five snapshots. Each save runs on its own task so a slow save does not delay
            // the schedule.
            DateTime finalTime = DateTime.Now.AddMilliseconds(sequenceSettings.AutoStopLength);
            int counter = 1;
            while (_stopSequencing == false && DateTime.Compare(DateTime.Now, finalTime) < 0)
            {
                Task.Factory.StartNew(() =>
                {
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

        private void SaveIs2(string fileName, IDebuggingLogger log, bool showProgressBar)
        {
            // Saves only when the saved IR frame is an IRDataFrame_Phantom; otherwise it returns
            // without writing anything.
            IRDataFrame irDataFrame = this.SavedIRDataFrame;            VisibleDataFrame visibleDataFrame = SavedVisibleDataFrame;
            IRDataFrame_Phantom phantomFrame = irDataFrame as IRDataFrame_Phantom;
            if (phantomFrame == null)
            {             
                return;
            }            
            PaletteSchemes ps = Palette.PaletteScheme;
            PhantomWrapper.VC_IRB_IRDATA_HEADER header = phantomFrame.IrbIRHeader;
            // The UI palette is converted to the camera's palette code and written into the frame
            // header before the file is written.
            header.Palette = PhantomWrapper.OpenAccessPaletteToPhantomPalette(ps);
            phantomFrame.IrbIRHeader = header;
            // GetTempFileName creates an empty file; that file is deleted and a name with ".IRB"
            // added is used for the real frame file, which is then imported and saved as a zip
            // under the given name.
            string tempFilename = Path.GetTempFileName();
            TemporaryFileProxy tempFile = TemporaryFileProxy.New(tempFilename + ".IRB");
            try
            {
                File.Delete(tempFilename);
            }
            catch { }
            phantomFrame.WriteToFile(tempFile.Filename, null);
            string reqFileName = fileName;
            Dictionary<string, object> data = ZipFileLoader.ImportIRBFile_static(tempFile.Filename, ref reqFileName, log, showProgressBar);
            ZipFileLoader.SaveToZip(reqFileName, data, log, showProgressBar);
            tempFile.ReleaseReference();
            tempFile.Dispose();
            tempFile = null;
        }

        public override void Dispose()
        {
            // The halt flag and Join come first, so the processing loop has stopped touching the
            // engine, storage and recorder before they are released. Join is skipped when Dispose
            // runs on that thread itself, because joining it there would never return.
            _processingHaltRequested = true;
            if (_frameProcessingThread != null && _frameProcessingThread != Thread.CurrentThread)
            {
                _frameProcessingThread.Join();
            }
            if (_engine != null)
            {
                _engine.Close();
            }
            if (_frameStorage != null)
            {
                _frameStorage.Dispose();
                _frameStorage = null;
            }
            // Pending frames are drained before the frame types' allocated memory is freed.
            if (_queuedUpFrames != null)
            {
                while (!_queuedUpFrames.IsEmpty)
                {
                    IRDataFrame_Streaming temp = null;
                    _queuedUpFrames.TryDequeue(out temp);
                    temp = null;
                }
            }

            IRDataFrame_Streaming.FreeAllocatedMemory();
            if (_queuedUpFrames_Visible != null)
            {
                while (!_queuedUpFrames_Visible.IsEmpty)
                {
                    VisibleDataFrame_Streaming temp = null;
                    _queuedUpFrames_Visible.TryDequeue(out temp);
                    temp = null;
                }
            }

            VisibleDataFrame_Streaming.FreeAllocatedMemory();
            if (_videoRecorder != null)
            {
                // A recording still in progress is stopped and closed without attachments, and its
                // file is then deleted.
                if (_videoRecorder.IsRecording == true)
                {
                    _videoRecorder.StopRecording(System.DateTime.Now);
                    _videoRecorder.CloseMatroskaFile();
                    _startRecordingTime = DateTime.MinValue;

                    if (!string.IsNullOrEmpty(_videoRecordingFileName))
                    {
                        if (File.Exists(_videoRecordingFileName))
                        {
                            File.Delete(_videoRecordingFileName);
                        }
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
            // Drops the remaining frame and temperature references, then forces a generation-0
            // collection and a full collection, so freed frame buffers are reclaimed before
            // Dispose returns.
            GC.Collect(0, GCCollectionMode.Forced);
            GC.GetTotalMemory(true);

        }
    }
}
