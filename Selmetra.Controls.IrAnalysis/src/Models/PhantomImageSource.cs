/*
 * Streams frames from a thermal camera engine, turns them into rendered images, marker temperature
 * series, recordings and saved snapshots. Camera events run on the streaming thread and only copy
 * frames into two concurrent queues. A single dedicated processing thread drains those queues in
 * batches. It rebuilds the image pipeline (source data, energy and temperature sources, palette,
 * color engine) whenever markers or the calibration range change, stores and optionally records
 * every frame, and renders only the last frame of each batch. UI-side setters push emissivity,
 * background temperature, transmission, autofocus and range changes to the camera on thread-pool
 * tasks and clear IsCalibrated until the continuation runs back on the caller's synchronization
 * context.
 */
namespace Selmetra.Controls.IrAnalysis.Models
{
    using Selmetra.Controls.IrAnalysis.Models;
    using Selmetra.Controls.IrAnalysis.Models.Markers;
    using Selmetra.Thermography.IRAccess;
    using Selmetra.Thermography.IRAccess.Language;
    using Selmetra.Thermography.IRAccess.OAImageImplementation;
    using Selmetra.Thermography.IRAccess.Phantom;
    using Selmetra.Thermography.IRAccess.ProtocolBuffers;
    using Selmetra.Thermography.IRAccess.Streaming;
    using Selmetra.Thermography.IRAccess.Utilities;
    using Selmetra.Thermography.SmartView.Components;
    using System;
    using System.Collections.Concurrent;
    using System.Collections.Generic;
    using System.Collections.Specialized;
    using System.ComponentModel;
    using System.IO;
    using System.Linq;
    using System.Reflection;
    using System.Runtime.InteropServices;
    using System.Threading.Tasks;
    using System.Windows;
    using System.Windows.Media;
    using System.Windows.Threading;
    using SciChart.Charting.Model.DataSeries;
    using Color = System.Drawing.Color;
    using Size = System.Drawing.Size;
    using VC_IRB_IRDATA_HEADER = Selmetra.Thermography.IRAccess.Phantom.PhantomWrapper.VC_IRB_IRDATA_HEADER;
    using VC_IRB_VIS_HEADER = Selmetra.Thermography.IRAccess.Phantom.PhantomWrapper.VC_IRB_VIS_HEADER;
    using Marker = Selmetra.Controls.IrAnalysis.Models.Markers.Marker;
    using PaletteSaturationType = Selmetra.Thermography.SmartView.Components.PaletteSaturationType;

    public class PhantomImageSource : IrImageSource
    {
        /// <summary>
        /// Size cap in bytes used by MovieSizeLimitExceeded; a count strictly greater than this
        /// reports the limit as exceeded, equal does not.
        /// </summary>
        private const long MAXIMUM_IS3_RECORDING_FILESIZE = 3000000000L;
        /// <summary>
        /// Camera engine supplied to the constructor; every camera setting, range list, stream
        /// start/stop and frame event goes through it.
        /// </summary>
        private readonly PhantomCamera_Interface _engine;
        /// <summary>
        /// Display label of the active range in the current TempUnit; Calibrate finds the range to
        /// apply by comparing against these same labels.
        /// </summary>
        private string _calibrationRange;
        private bool _isCalibrated;

        // temperature
        private Size _subwindowMode;
        private double _emissivity;
        private double _backgroundTemp;
        /// <summary>
        /// Transmission kept as a whole percentage (for example 85 for a 0.85 coefficient), not as
        /// the coefficient the camera uses.
        /// </summary>
        private Int32 _transmission;
        /// <summary>
        /// Frame counter shared by the FPS calculation and the first-frame check; it is zeroed by
        /// StopListener and at the end of each FPS window.
        /// </summary>
        private int _processedFrames;
        /// <summary>
        /// Created once by the first StartListener call and reused across range changes; it runs
        /// StartProcessing until Dispose sets _processingHaltRequested.
        /// </summary>
        private System.Threading.Thread _frameProcessingThread;
        /// <summary>
        /// Source-data dictionary built from a sample frame; it is passed by ref to the color
        /// engine, which may add to it.
        /// </summary>
        private Dictionary<string, object> _sourceData;
        /// <summary>
        /// Current image pipeline, rebuilt on the processing thread after a range or marker change
        /// and also updated directly by the temperature setters.
        /// </summary>
        private PhantomStreamingDataSource_Image _irImg;
        /// <summary>
        /// Real-time frame store taken from _irImg; every dequeued IR frame is added to it so
        /// marker statistics can be read by frame index.
        /// </summary>
        private ImageEnergySource_Phantom_Realtime _frameStorage;
        private ImageTemperatureSource_Phantom _temperatureSource;
        private ColorEngine_Implementation _colorEngine;
        private IRPalette _palette;
        private VideoRecorder _videoRecorder;
        private string _videoRecordingFileName;
        /// <summary>
        /// Placeholder visible-light bytes loaded once by StartRecording; they are written into the
        /// visible track whenever a recorded step has no real visible frame.
        /// </summary>
        private byte[] _temporaryVLData;
        /// <summary>
        /// Most recent IR frame from the streaming thread; the saved-frame properties, SaveIs2 and
        /// GetAttachmentsData all read clones or headers of it.
        /// </summary>
        private IRDataFrame_Phantom _savedPhantomIRFrame;
        private VisibleDataFrame_Phantom _savedPhantomVisibleFrame;
        /// <summary>
        /// DateTime.MinValue means not recording; the processing thread sets it when it writes the
        /// first recorded frame, and StopRecording resets it.
        /// </summary>
        private DateTime _startRecordingTime = DateTime.MinValue;
        /// <summary>
        /// Time of the last frame written before an automatic or requested stop; a continuous
        /// recording starts its next file from this time so consecutive files join up.
        /// </summary>
        private DateTime _lastFrameDateTime = DateTime.MinValue;
        private RecordingSettings _recordingSettings;
        /// <summary>
        /// Set by Dispose; the processing loop checks it only at the top of each pass, so the
        /// thread ends after finishing its current batch.
        /// </summary>
        private bool _processingHaltRequested;

        // Frame increments due to changed calibration ranges creates gaps
        // Must manage data collections at point of input
        // event data from streaming thread update at the speed the data is received
        // processing thread must start after data appended to collections
        private ConcurrentQueue<IRDataFrame_Phantom> _queuedUpFrames;
        /// <summary>
        /// Visible frames are queued separately from IR frames; the processing loop pairs them by
        /// queue position, not by timestamp.
        /// </summary>
        private ConcurrentQueue<VisibleDataFrame_Phantom> _queuedUpFrames_Visible;

        /// <summary>
        /// CRC that the cached energy-to-temperature table was built for; a different CRC discards
        /// the cached table and its min and max values.
        /// </summary>
        private UInt16 _crcValue;
        private float[] _energyToTempTable;
        private int _minEnergyValue = -1;
        private int _maxEnergyValue = -1;
        /// <summary>
        /// Set by range changes and marker edits, cleared by the processing thread after it
        /// rebuilds the pipeline; either flag forces a rebuild on the next IR frame.
        /// </summary>
        private bool _rangeChanged;
        private bool _markersChanged;
        /// <summary>
        /// Maps each user marker type to an ordinal-indexed set of UI markers, in the order they
        /// were handed to the pipeline; FillUserDefinedMarkers(frame) uses it to match pipeline
        /// statistics back to UI markers.
        /// </summary>
        private Dictionary<IR_MARKER_TYPE, Dictionary<int, Marker>> _userDefMarkersMap;
        /// <summary>
        /// Set by the public StopRecording; the processing thread sees it on the next recorded
        /// frame, flushes the queue into the recording and then stops.
        /// </summary>
        private bool _shouldStop;
        /// <summary>
        /// Suffix counter for continuous recording files; it is pre-incremented, so the first file
        /// gets 001, and resets to 0 on a user stop.
        /// </summary>
        private int _continuousRecordingIndex;
        private string _continousRecordingFile;

        /// <summary>
        /// Polled by the Sequencing loop before each snapshot; StartSequencing clears it and
        /// StopSequencing sets it.
        /// </summary>
        private bool _stopSequencing;

        public event EventHandler StopRecordingEvent;

        public event EventHandler StopSequencingEvent;

        /// <summary>
        /// Called on the processing thread after a recording stops; it raises StopRecordingEvent
        /// only when continuous recording is off, since in continuous mode the next file has
        /// already started. It reads _recordingSettings, so StartRecording must have run first.
        /// </summary>
        protected virtual void OnStopRecording()
        {
            if (this.StopRecordingEvent != null)
            {
                if (!_recordingSettings.RecordContinuously)
                {
                    this.StopRecordingEvent(this, EventArgs.Empty);
                }
            }
        }

        /// <summary>
        /// Raised from the Sequencing task once the loop ends, whether by time-out or by
        /// StopSequencing, so handlers run off the UI thread.
        /// </summary>
        protected virtual void OnStopSequencing()
        {
            if (this.StopSequencingEvent != null)
            {
                this.StopSequencingEvent(this, EventArgs.Empty);
            }
        }

        /// <summary>
        /// Event to indicate calibration range changed
        /// </summary>
        public event EventHandler CalibrationRangeChanged;

        /// <summary>
        /// On Calibration Range Changed
        /// </summary>
        protected virtual void OnCalibrationRangeChanged()
        {
            // The flag is set before handlers run so the processing thread rebuilds its pipeline
            // for the new range even if a handler throws.
            this._rangeChanged = true;
            if (this.CalibrationRangeChanged != null)
            {
                this.CalibrationRangeChanged(this, EventArgs.Empty);
            }
        }

        /// <summary>
        /// Produces labels like "640x480"; ParseSubwindowLabel reads them back.
        /// </summary>
        private string FormatSubwindowLabel(Size sz)
        {
            return string.Format("{0}x{1}", sz.Width, sz.Height);
        }

        /// <summary>
        /// "640x480" gives Size(640, 480); any text without exactly one 'x' separating two
        /// integers, such as "640" or "axb", gives Size(-1, -1).
        /// </summary>
        private Size ParseSubwindowLabel(string s)
        {
            string[] parts = s.Split('x');
            int w, h;
            if (parts.Length == 2 && int.TryParse(parts[0], out w) && int.TryParse(parts[1], out h))
            {
                return new Size(w, h);
            }

            return new Size(-1, -1);
        }

        /// <summary>
        /// Subwindow, not supported by Phantom.
        /// </summary>
        public override string Subwindow
        {
            get
            {
                // Subwindowing is not offered for this source, so the getter is always empty and
                // any value assigned is ignored.
                return string.Empty;
            }

            set
            { //// ignore
            }
        }

        /// <summary>
        /// CalibrationRange for the Phantom
        /// </summary>
        public override string CalibrationRange
        {
            get
            {
                return this._calibrationRange;
            }

            set
            {
                // A Yes/No dialog is shown on every assignment, even when the value matches the
                // current one; the range is applied only on Yes and when the label actually
                // differs.
                if (MessageBox.Show(LanguageLookup.GetString("CONFIRM_CALIBRATION_CHANGE"), string.Empty, MessageBoxButton.YesNo, MessageBoxImage.Question) == MessageBoxResult.Yes && this._calibrationRange != value)
                {
                    this._calibrationRange = value;
                    // Calibrate returns after only scheduling the camera change, so
                    // CalibrationRangeChanged fires before the new range is actually in force on
                    // the camera.
                    this.Calibrate();
                    this.OnCalibrationRangeChanged();
                }
            }
        }

        /// <summary>
        /// List of Subwindows, or null if not supported.
        /// </summary>
        public override IEnumerable<string> Subwindows
        {
            get
            {
                return null; //// not supported by phantom.
            }
        }

        /// <summary>
        /// List of CalibrationRanges supported by the Phantom
        /// </summary>
        public override IEnumerable<string> CalibrationRanges
        {
            get
            {
                // Labels are formatted in the current TempUnit, so the list changes when the unit
                // changes; SetCalibration raises a change notice for it.
                return _engine.RangeInfo.Select(x => x.GetDisplayLabel(TempUnit));
            }
        }

        /// <summary>
        /// Whether the phantom is calibrated
        /// </summary>
        public override bool IsCalibrated
        {
            get
            {
                return this._isCalibrated;
            }

            set
            {
                // Notification is raised only on a real change, so the setters that toggle this
                // flag around background work produce exactly one false and one true notice each.
                if (this._isCalibrated != value)
                {
                    this._isCalibrated = value;
                    this.RaisePropertyChanged("IsCalibrated");
                }
            }
        }

        /// <summary>
        /// Supports Expert Series Laser Sharp.
        /// </summary>
        public virtual bool SupportsLaserSharp
        {
            get
            {
                return true;
            }
        }

        /// <summary>
        /// Whether currently recording.
        /// </summary>
        public bool IsRecording
        {
            get
            {
                // This reflects the processing thread writing frames, not the StartRecording call:
                // it becomes true only once a frame at or after the movie start time has been
                // recorded.
                return this._startRecordingTime != DateTime.MinValue;
            }
        }

        /// <summary>
        /// Set and cleared by the Sequencing task; it is not raised as a property change.
        /// </summary>
        public bool IsSequencing { get; set; }

        /// <summary>
        /// Gets the object used to set temperature controls such as background temperature, emissivity and transmission.
        /// </summary>
        public EmissivityBGTempTransmission EBT
        {
            get
            {
                return this._engine.EBT;
            }
        }

        /// <summary>
        /// Gets the interface used to perform autofocus.
        /// </summary>
        public Camera_RemoteControl_Interface RemoteControlInterface
        {
            get
            {
                return this._engine.RemoteControlInterface;
            }
        }

        /// <summary>
        /// Gets the interface used to control image blending.
        /// </summary>
        public IRImageRenderingInfo ImageRendering
        {
            get
            {
                return this._engine.ImageRendering;
            }
        }

        #region - Temperature Properties

        public override double Emissivity
        {
            get
            {
                return this._emissivity;
            }

            set
            {
                // The camera is called only when the value differs from the stored one; the stored
                // value is then replaced by whatever EBT.SetEmissivity returns, so it may differ
                // from the value assigned.
                if (this._emissivity != value)
                {
                    this.IsCalibrated = false;
                    // The camera call runs on a thread-pool task and the continuation on the
                    // caller's synchronization context, so this setter must be used from a thread
                    // that has one, such as the UI thread. The continuation has no conditions, so
                    // IsCalibrated is restored even if the camera call throws.
                    System.Threading.Tasks.Task.Factory.StartNew(() =>
                            {
                                if (this._irImg != null)
                                {
                                    // The live pipeline is updated as well as the camera, so
                                    // rendered temperatures follow the new value without waiting
                                    // for a rebuild.
                                    this._irImg.SetEmissivity(value);
                                }

                                this._emissivity = this.EBT.SetEmissivity(value);
                            })
                            .ContinueWith(t =>
                                {
                                    // Property change is raised only here, after the camera has
                                    // answered, so bindings read the value the camera accepted.
                                    this.IsCalibrated = true;
                                    this.RaisePropertyChanged("Emissivity");
                                }, TaskScheduler.FromCurrentSynchronizationContext());
                }
            }
        }

        public override double BackgroundTemp
        {
            get
            {
                return this._backgroundTemp;
            }

            set
            {
                if (this._backgroundTemp != value)
                {
                    this.IsCalibrated = false;
                    System.Threading.Tasks.Task.Factory.StartNew(() =>
                            {
                                if (this._irImg != null)
                                {
                                    this._irImg.SetBackgroundTemp(value, TempUnit);
                                }

                                // The returned background temperature is in TempUnit and rounded
                                // to two decimals; for example 23.456 is stored as 23.46.
                                this._backgroundTemp = Math.Round(this.EBT.SetBackgroundTemp(value, TempUnit), 2);
                            })
                            .ContinueWith(t =>
                                {
                                    this.IsCalibrated = true;
                                    this.RaisePropertyChanged("BackgroundTemp");
                                }, TaskScheduler.FromCurrentSynchronizationContext());
                }
            }
        }

        public override double Transmission
        {
            get
            {
                return this._transmission;
            }

            set
            {
                if (this._transmission != value)
                {
                    this.IsCalibrated = false;
                    System.Threading.Tasks.Task.Factory.StartNew(() =>
                            {
                                if (this._irImg != null)
                                {
                                    // The percentage is turned into a coefficient for the pipeline
                                    // and the camera; 85 becomes 0.85.
                                    this._irImg.SetTransmissionCorrectionCoefficient((float)(value * 0.01));
                                }

                                // The coefficient the camera returns is scaled back to a
                                // percentage and rounded half away from zero: 0.855 gives 85.5 and
                                // then 86.
                                this._transmission = (Int32)Math.Round(this.EBT.SetTransmissionCorrectionCoefficient((float)(value * 0.01)) * 100.0f, 0, MidpointRounding.AwayFromZero);
                                if (_transmission < 10)
                                {
                                    this._transmission = 10;    // in order to see image when 0
                                }
                            })
                            .ContinueWith(t =>
                                {
                                    this.IsCalibrated = true;
                                    this.RaisePropertyChanged("Transmission");
                                }, TaskScheduler.FromCurrentSynchronizationContext());
                }
            }
        }

        public override int AutoFocus
        {
            set
            {
                // Autofocus takes a write-only value that is not used; any assignment starts one
                // autofocus run and holds IsCalibrated false until it finishes on the caller's
                // context.
                this.IsCalibrated = false;
                System.Threading.Tasks.Task.Factory.StartNew(() =>
                        {
                            this.RemoteControlInterface.Autofocus(1);
                        })
                        .ContinueWith(t =>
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

        public IRDataFrame_Phantom SavedPhantomIRFrame
        {
            get
            {
                // A clone is returned so the caller never shares the frame object that the
                // streaming thread may replace at any moment.
                return IRDataFrame_Phantom.Clone(this._savedPhantomIRFrame);
            }
        }

        public override IRDataFrame[] GetMultiSharpIRDataFrames()
        {
            return null;
        }

        public override IRDataFrame SavedIRDataFrame
        {
            get
            {
                return IRDataFrame_Phantom.Clone(this._savedPhantomIRFrame);
            }
        }

        public override VisibleDataFrame SavedVisibleDataFrame
        {
            get
            {
                return VisibleDataFrame_Phantom.Clone(this._savedPhantomVisibleFrame);
            }
        }

        public override bool SupportsIRFusionBlending_internal
        {
            get
            {
                // Blending support depends on the camera family derived from the connected
                // device's serial number.
                return CameraInformation.GetCameraFamily(this._engine.CurrentConnectedDevice.CameraSerial) == IR_CAMERA_FAMILY.TI_PHANTOM;
            }
        }

        public override bool SupportsIRFusionBlending
        {
            get
            {
                return this.SupportsIRFusionBlending_internal;
            }
        }

        public override bool SupportsSubwindowing
        {
            get
            {
                return false;
            }
        }

        public override bool SupportsMultipleCalRanges
        {
            get
            {
                return true;
            }
        }

        #endregion

        public PhantomImageSource(PhantomCamera_Interface engine)
        {
            // Setup order matters: camera-backed values are read, SetCalibration runs, and the
            // PropertyChanged handler is attached only afterwards, so copying BlendingLevel from
            // the camera does not write it back.
            this._engine = engine;

            this.Palettes = IrImageSource.AllPalettes;
            this.Palette = Palettes.Single(p => p.PaletteScheme == Selmetra.Thermography.IRAccess.ProtocolBuffers.PaletteSchemes.PALSCHEME_IRONBOW);
            this.Saturation = Saturations.First();
            this.TemperatureAlarm = TemperatureAlarms.First();
            this.AlarmColor = Colors.Red;

            // blending level must match the camera
            this.BlendingLevel = this._engine.ImageRendering.BlendingLevel;

            // Loads emissivity, transmission, background temperature and range label from the
            // camera and sets IsCalibrated true before any frame arrives.
            this.SetCalibration();
            this.PropertyChanged += this.PhantomImageSource_PropertyChanged;

            // Streaming and the processing thread start inside the constructor, so frame events
            // can arrive as soon as construction returns.
            this.StartListener(engine);

            // Marker removals clear their graph series, and every marker edit forces a pipeline
            // rebuild on the next frame.
            this.Markers.CollectionChanged += new NotifyCollectionChangedEventHandler(this.Markers_CollectionChanged);
        }

        private void PhantomImageSource_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // A unit change reloads all camera-backed values, because background temperature and
            // range labels are expressed in TempUnit.
            if (e.PropertyName == "TempUnit")
            {
                // Update models
                this.SetCalibration();
            }
            else
            {
                if (e.PropertyName.CompareTo("BlendingLevel") == 0)
                {
                    // Blending changes made through this object are pushed to the camera so both
                    // stay in step.
                    this._engine.ImageRendering.BlendingLevel = this.BlendingLevel;
                }
            }
        }

        /// <summary>
        /// Runs on the streaming thread; it only records the latest frame and enqueues it, leaving
        /// all heavy work to the processing thread.
        /// </summary>
        private void _listener_IRImageReceived(object sender, int frameIndex, StreamMode imageType, IRDataFrame frame)
        {
            if (frame is IRDataFrame_Phantom)
            {
                // This reference is replaced on every frame, so snapshot and save code must read
                // it once and work on that copy or clone.
                this._savedPhantomIRFrame = frame as IRDataFrame_Phantom;
                this._queuedUpFrames.Enqueue(frame as IRDataFrame_Phantom); // queueing up frames assures they will not be lost due to changed calibration range.
            }
        }

        /// <summary>
        /// Same pattern as the IR handler, on the visible queue; frames of any other type are
        /// ignored.
        /// </summary>
        private void _listener_VisibleImageReceived(object sender, int frameIndex, StreamMode imageType, VisibleDataFrame frame)
        {
            if (frame is VisibleDataFrame_Phantom)
            {
                this._savedPhantomVisibleFrame = frame as VisibleDataFrame_Phantom;
                this._queuedUpFrames_Visible.Enqueue(frame as VisibleDataFrame_Phantom); // queueing up frames assures they will not be lost due to changed calibration range.
            }
        }

        private void Markers_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            // Only removals clear graph data; additions and other actions just mark the markers as
            // changed.
            if (e.Action == NotifyCollectionChangedAction.Remove)
            {
                foreach (Marker marker in e.OldItems.Cast<Marker>())
                {
                    this.ClearMarkerGraphData(marker);
                }
            }

            // The pipeline bakes the marker set into its source data, so any collection change
            // forces a rebuild on the processing thread.
            this._markersChanged = true;
        }

        /// <summary>
        /// Pulls current values from the camera into the fields without going through the setters,
        /// so no camera calls or background tasks are started, then raises change notices for each.
        /// </summary>
        private void SetCalibration()
        {
            this._emissivity = this.EBT.GetEmissivity();
            // Here the coefficient is truncated rather than rounded, so 0.857 becomes 85, while
            // the Transmission setter would give 86.
            this._transmission = (Int32)(this.EBT.GetTransmissionCorrectionCoefficient() * 100.0f);
            this._backgroundTemp = this.EBT.GetBackgroundTemp(TempUnit);
            this._calibrationRange = this._engine.CurrentRangeInfo.GetDisplayLabel(TempUnit);

            this.RaisePropertyChanged("CalibrationRange");
            this.RaisePropertyChanged("CalibrationRanges");
            this.RaisePropertyChanged("Subwindows");
            this.RaisePropertyChanged("Emissivity");
            this.RaisePropertyChanged("BackgroundTemp");
            this.RaisePropertyChanged("Transmission");
            this.IsCalibrated = true;
        }

        private void Calibrate()
        {
            // The range is found by matching display labels in the current unit; when no label
            // matches, nothing changes and the listener keeps running.
            Phantom_CalibrationRangeInfo_Interface rangeInfo = this._engine.RangeInfo.FirstOrDefault(x => x.GetDisplayLabel(TempUnit) == this._calibrationRange);
            if (rangeInfo != null)
            {
                this.IsCalibrated = false;
                // Streaming stops before the range switch so no frames from the old range are
                // queued against the new one; StopListener also empties both queues.
                this.StopListener();

                // Must remove User Defined markers on changing
                foreach (Marker marker in this.Markers.Where(x => x.UserDefinedMarker).ToArray())
                {
                    this.Markers.Remove(marker);
                }

                // The camera range switch runs off the UI thread; the continuation returns to the
                // caller's context, which must therefore have one.
                System.Threading.Tasks.Task.Factory.StartNew(() =>
                        {
                            this._engine.CurrentRangeInfo = rangeInfo;
                        })
                .ContinueWith(t =>
                {
                    // Must clear graph data after changing
                    this.ClearMarkersGraphData();

                    // Restarting the listener reads the new range's resolution into Width and
                    // Height and creates fresh queues; the processing thread already exists and is
                    // reused.
                    this.StartListener(this._engine);
                    this.IsCalibrated = true;
                }, TaskScheduler.FromCurrentSynchronizationContext());
            }
        }

        /// <summary>
        /// Start the listener for the phantom
        /// </summary>
        /// <param name="engine">phantom engine</param>
        private void StartListener(PhantomCamera_Interface engine)
        {
            // Image size comes from the active range's resolution, so it is refreshed on each
            // restart after a range change.
            this.Width = engine.CurrentRangeInfo.Resolution.Width;
            this.Height = engine.CurrentRangeInfo.Resolution.Height;

            // New queues replace the old ones; the processing thread picks them up on its next
            // read because it always goes through the fields.
            this._queuedUpFrames = new ConcurrentQueue<IRDataFrame_Phantom>();
            this._queuedUpFrames_Visible = new ConcurrentQueue<VisibleDataFrame_Phantom>();

            try
            {
                // Only the IR stream is requested, so the visible queue may stay empty and
                // recordings then use the placeholder visible data.
                this.SelectCurrentStreamingMode(StreamMode.IrOnly);
                engine.CurrentStreamMode = StreamMode.IrOnly;

                engine.IRImageReceived += this._listener_IRImageReceived;
                engine.VisibleImageReceived += this._listener_VisibleImageReceived;
                engine.StartStreaming();

                // wait until the processing thread is running.
                if (this._frameProcessingThread == null)
                {
                    // The null check keeps a single processing thread for the object's whole
                    // lifetime, however many times the listener is restarted.
                    this._frameProcessingThread = new System.Threading.Thread(() => this.StartProcessing());
                    this._frameProcessingThread.Name = "Processing Thread";
                    this._frameProcessingThread.Start();

                    // Polls every 50 ms until the thread reports it is running, so the caller
                    // returns only once frames can be consumed.
                    while (!this._frameProcessingThread.IsAlive)
                    {
                        System.Threading.Thread.Sleep(50);
                    }
                }
            }
            catch (Exception)
            {
            }
        }

        private void StopListener()
        {
            // Handlers are removed before streaming stops, so no late event can enqueue into a
            // queue that is being drained.
            this._engine.IRImageReceived -= this._listener_IRImageReceived;
            this._engine.VisibleImageReceived -= this._listener_VisibleImageReceived;
            this._engine.StopStreaming();
            // Draining via TryDequeue discards every frame left over from the old range without
            // processing it.
            while (!this._queuedUpFrames.IsEmpty)
            {
                IRDataFrame_Phantom frame = null;
                this._queuedUpFrames.TryDequeue(out frame); // pick and delete frames out of the queue, since it is processed
            }

            while (!this._queuedUpFrames_Visible.IsEmpty)
            {
                VisibleDataFrame_Phantom frame = null;
                this._queuedUpFrames_Visible.TryDequeue(out frame); // pick and delete frames out of the queue, since it is processed
            }

            // Resetting the counter restarts the FPS window and makes the next processed frame
            // trigger OnFirstFrameLoaded again.
            this._processedFrames = 0;
        }

        /// <summary>
        /// Main loop of the processing thread. Each pass reads up to a batch of frames; every IR
        /// frame is stored and, while recording, written to the file, but only the last dequeued IR
        /// frame of the batch is colored, measured and rendered. Sleeps keep the loop from spinning
        /// when the queues are empty.
        /// </summary>
        private void StartProcessing()
        {
            DateTime fpsStart = DateTime.Now;
            // Both flags start true so the first IR frame always builds the pipeline before any
            // render step uses it.
            this._markersChanged = this._rangeChanged = true;
            while (!this._processingHaltRequested)
            {
                IRDataFrame_Phantom eventArgs = null;
                VisibleDataFrame_Phantom eventArgs_visible = null;
                // Batch limit per pass, doubled to 400 while recording so the recorder can keep up
                // with the incoming frame rate.
                int framesToRead = 200;
                if (_videoRecorder != null && _videoRecorder.IsRecording)
                {
                    framesToRead *= 2;
                }

                // read frames while any queue holds frames, up to the frame limit
                while ((0 < this._queuedUpFrames.Count || 0 < this._queuedUpFrames_Visible.Count) && 0 < framesToRead)
                {
                    // Both queues are read independently; when one is empty, TryDequeue sets its
                    // variable to null, so a pass can hold only an IR frame, only a visible frame,
                    // or both.
                    this._queuedUpFrames.TryDequeue(out eventArgs);
                    this._queuedUpFrames_Visible.TryDequeue(out eventArgs_visible);
                    framesToRead--;

                    // Counts every dequeue step, including visible-only steps, so the FPS figure
                    // reflects queue throughput rather than rendered frames.
                    this._processedFrames++; // use frame count for FPS
                    if (eventArgs != null)
                    {
                        if (this._markersChanged || this._rangeChanged)
                        {
                            // The pipeline is rebuilt from the frame being processed, using its
                            // header for camera, image and calibration data and the current marker
                            // set.
                            this._sourceData = this.CreateOnlineSourceData(eventArgs);

                            CALIBRATION_DATA_VGPB calibrationData = this.getCalibrationData(eventArgs.IrbIRHeader);
                            // CreateOnlineSourceData already puts calibration data under this key;
                            // this line replaces it with freshly built data for the same header.
                            this._sourceData["CalibrationData.gpbenc"] = calibrationData;

                            this._irImg = PhantomStreamingDataSource_Image.Load(ImageTypes.Streaming, string.Empty, 0, this._sourceData);

                            this._frameStorage = this._irImg.ImageEnergySource as ImageEnergySource_Phantom_Realtime;
                            this._temperatureSource = this._irImg.ImageTemperatureSource as ImageTemperatureSource_Phantom;

                            this._palette = this._irImg.Palette;

                            // The color engine is built from the new energy source, temperature
                            // source and palette; the source data is passed by ref, so the engine
                            // may extend it.
                            this._colorEngine = ColorEngine_Implementation.New(this._frameStorage, this._temperatureSource, this._palette, ref this._sourceData);

                            // Flags are cleared only after the whole rebuild succeeds; if an
                            // exception escapes earlier, the rebuild is tried again on the next
                            // frame.
                            this._rangeChanged = this._markersChanged = false;
                        }
                    }

                    // Set frame in continuous list of frames.
                    if (eventArgs != null && this._frameStorage != null)
                    {
                        // Storing happens before rendering, so marker statistics for this frame
                        // index can be read from the store later in the pass.
                        this._frameStorage.AddFrame(eventArgs);
                    }

                    // Frame time of the IR frame, or of the visible frame when no IR frame was read
                    DateTime frameTime = DateTime.MinValue;
                    if (eventArgs != null || eventArgs_visible != null)
                    {
                        // The visible time is set first and then overwritten by the IR time, so
                        // the IR frame's time takes precedence; with neither frame the time stays
                        // MinValue and the recording block is skipped.
                        if (eventArgs_visible != null)
                        {
                            frameTime = eventArgs_visible.FrameReceivedTime;
                        }

                        if (eventArgs != null)
                        {
                            frameTime = eventArgs.FrameReceivedTime;
                        }
                    }

                    // Video recording
                    if (_videoRecorder != null &&
                        _videoRecorder.IsRecording &&
                        _videoRecorder.MovieStartTime <= frameTime)
                    {
                        // The first recorded frame fixes the start time, taken from the movie
                        // start when the recorder has one and otherwise from the clock; this also
                        // makes IsRecording true.
                        if (this._startRecordingTime == DateTime.MinValue)
                        {
                            if (this._videoRecorder.MovieStartTime != DateTime.MinValue)
                            {
                                this._startRecordingTime = this._videoRecorder.MovieStartTime;
                            }
                            else
                            {
                                this._startRecordingTime = DateTime.Now;
                            }
                        }

                        if (eventArgs_visible != null)
                        {
                            // Each recorded step writes one visible frame: the real visible bytes
                            // when a visible frame was dequeued, otherwise the placeholder bytes
                            // with the step's frame time.
                            this._videoRecorder.WriteVLFrameOfData(0, eventArgs_visible.FrameReceivedTime, eventArgs_visible.PixelDataInBytes);
                        }
                        else
                        {
                            this._videoRecorder.WriteVLFrameOfData(0, frameTime, this._temporaryVLData);
                        }

                        if (eventArgs != null)
                        {
                            VC_IRB_IRDATA_HEADER irData = eventArgs.IrbIRHeader;
                            byte[] irImageData = eventArgs.PixelDataInBytes;
                            // The header structure is marshalled through unmanaged memory into a
                            // byte array whose size is the marshalled size of the header's
                            // internal structure.
                            int size = Marshal.SizeOf(irData.InternalStructure.GetType());
                            byte[] rawBytesIrHeader = new byte[size];
                            IntPtr buffPointerIrHeader = Marshal.AllocHGlobal(size);
                            Marshal.StructureToPtr(irData, buffPointerIrHeader, true);
                            Marshal.Copy(buffPointerIrHeader, rawBytesIrHeader, 0, size); // copy the allocated C++ memory to .NET memory
                            Marshal.FreeHGlobal(buffPointerIrHeader); // free the allocated C++ memory

                            // Recorded IR frames are the raw header bytes followed by the pixel
                            // bytes; with a header of H bytes and P pixel bytes the buffer is H+P
                            // bytes long, with pixels starting at offset H.
                            byte[] irData1 = new byte[rawBytesIrHeader.Length + irImageData.Length];
                            System.Buffer.BlockCopy(rawBytesIrHeader, 0, irData1, 0, rawBytesIrHeader.Length);
                            System.Buffer.BlockCopy(irImageData, 0, irData1, rawBytesIrHeader.Length, irImageData.Length);

                            this._videoRecorder.WriteIRFrameOfData(0, eventArgs.FrameReceivedTime, irData1);
                        }

                        // Queue length is used as a back-pressure signal for choosing the
                        // compression scheme of the IR track.
                        int qCount = this._queuedUpFrames.Count;
                        // Above 60 queued frames, high compression is switched off so frames are
                        // written faster.
                        if (qCount > 60 && _videoRecorder.IRTrackCompressionScheme[0] == CompressionScheme.Lossless_HighCompression)
                        {
                            this._videoRecorder.IRTrackCompressionScheme[0] = CompressionScheme.None;
                        }

                        // Compression returns only once fewer than 10 frames are queued; between
                        // 10 and 60 the current scheme is kept, which prevents rapid toggling.
                        if (_videoRecorder.IRTrackCompressionScheme[0] != CompressionScheme.Lossless_HighCompression && qCount < 10)
                        {
                            this._videoRecorder.IRTrackCompressionScheme[0] = CompressionScheme.Lossless_HighCompression;
                        }

                        // If time is past autostop or a stop was requested, stop recording.
                        // On a requested stop, flush out the remaining frames first.
                        if ((DateTime.Compare(eventArgs.FrameReceivedTime, _startRecordingTime.AddMilliseconds(_recordingSettings.AutoStopLength)) >= 0) ||
                            (this._shouldStop == true))
                        {
                            // Only a requested stop flushes; qCount was read before this check, so
                            // the loop records that many frames through ProcessFrame and then
                            // stops, ignoring frames queued later.
                            while (qCount > 0 && this._shouldStop == true)
                            {
                                this.ProcessFrame();
                                qCount--;
                            }

                            // Save off last frame datetime
                            this._lastFrameDateTime = eventArgs.FrameReceivedTime;

                            // Stop the recording!
                            this.StopRecording(this._shouldStop);

                            // Raised after StopRecording so subscribers see IsRecording already
                            // false; in continuous mode it is suppressed.
                            this.OnStopRecording();
                        }
                    }
                }

                // This is the variable from the last dequeue step of the batch; when that step
                // held only a visible frame, it is null and the pass renders nothing.
                if (eventArgs != null)
                {
                    try
                    {
                        // Each cycle, we must update all the processing parameters, they could change at any time.
                        this._palette.Settings.PaletteScheme = (IR_PALETTE)this.Palette.PaletteScheme;
                        // Palette settings are copied from the bound properties on every render,
                        // so UI changes take effect on the next rendered frame without a rebuild.
                        this._palette.Settings.TempRange.TempUnits = this.TempUnit;
                        this._palette.Settings.AutoscaleMode = this.IsAutoScale;
                        // Saturation colors are switched only when the wanted set is not already
                        // active, except for the fixed blue/red and black/white pairs, which are
                        // applied on every frame.
                        switch (this.Saturation.Type)
                        {
                            case PaletteSaturationType.None: // Turn saturation colors off
                                if (this._palette.Settings.AreSaturationColorsInUse)
                                {
                                    this._palette.Settings.EnableSaturationColors(false);
                                }

                                break;
                            case PaletteSaturationType.Standard: // Set to Standard saturation colors
                                if (!this._palette.Settings.AreStdSaturationColorsInUse)
                                {
                                    this._palette.Settings.SelectStdSaturationColors();
                                }

                                break;
                            case PaletteSaturationType.BlueRed: // Set to Blue and Red colors
                                this._palette.Settings.SetSaturationColors(Color.Blue, Color.Red);
                                break;
                            case PaletteSaturationType.BlackWhite: // Set to black and White colors
                                this._palette.Settings.SetSaturationColors(Color.Black, Color.White);
                                break;
                            // Custom saturation leaves the palette as it is.
                            case PaletteSaturationType.Custom:
                                break;
                        }

                        // Alarm settings
                        this._palette.EnableIsotherms(this.TemperatureAlarm.Mode == ColorAlarmMode.Isotherm);
                        // Isotherm coloring is enabled only in Isotherm alarm mode, but its bounds
                        // and color are refreshed every frame either way.
                        this._palette.IsothermSettings.TempRange.SetLowBoundaryTemp(this.AlarmLowRange);
                        this._palette.IsothermSettings.TempRange.SetHighBoundaryTemp(this.AlarmHighRange);
                        this._palette.IsothermSettings.IsothermColor = Color.FromArgb(this.AlarmColor.A, this.AlarmColor.R, this.AlarmColor.G, this.AlarmColor.B);

                        // Display range limits come from the active range in Celsius and are
                        // converted to the current unit.
                        this.MinRange = TemperatureMath.ConvertTemperatureUnits(this._engine.CurrentRangeInfo.DisplayRange_MinC, TemperatureUnit.Celsius, TempUnit);
                        this.MaxRange = TemperatureMath.ConvertTemperatureUnits(this._engine.CurrentRangeInfo.DisplayRange_MaxC, TemperatureUnit.Celsius, TempUnit);

                        //// calibration range limits are given in Kelvin
                        this.MinCalibrationRange =  TemperatureMath.ConvertTemperatureUnits(AdjustKelvinTemperature(this._engine.CurrentRangeInfo.TminKelvin), TemperatureUnit.Kelvin, TempUnit);
                        // Both Kelvin limits are first passed through AdjustKelvinTemperature, so
                        // a whole-number limit such as 273 becomes 273.15 and converts to 0 °C.
                        this.MaxCalibrationRange = TemperatureMath.ConvertTemperatureUnits(AdjustKelvinTemperature(this._engine.CurrentRangeInfo.TmaxKelvin), TemperatureUnit.Kelvin, TempUnit);

                        // convert Manual Low and High Temperature Range
                        if (!this.IsAutoScale)
                        {
                            // Works out which unit the manual LowRange and HighRange values are
                            // expressed in, so they can be converted to Celsius for the palette.
                            TemperatureUnit trickyUnits = TemperatureUnit.Celsius;
                            switch (TempUnit)
                            {
                                case TemperatureUnit.Kelvin:
                                    trickyUnits = TemperatureUnit.Kelvin;
                                    break;
                                case TemperatureUnit.Celsius:
                                    break;
                                case TemperatureUnit.Fahrenheit:
                                    trickyUnits = TemperatureUnit.Fahrenheit;
                                    break;
                            }

                            // Manual bounds are given in the display unit; for example 212 °F
                            // becomes 100 °C before it is set on the palette.
                            this._palette.Settings.TempRange.SetLowBoundaryTemp(new Temperature(trickyUnits, this.LowRange).GetAs(TemperatureUnit.Celsius));
                            this._palette.Settings.TempRange.SetHighBoundaryTemp(new Temperature(trickyUnits, this.HighRange).GetAs(TemperatureUnit.Celsius));
                        }

                        // The color map for this frame index turns the raw pixel data into the
                        // grid that is sent to the renderer.
                        int[,] energyCounts = this._colorEngine.GetColorMap(eventArgs.FrameIndex).MapEnergyGrid(eventArgs.PixelData);

                        // Marker stats
                        this.FillMarkerData(eventArgs, eventArgs.IrbIRHeader.ImgWidth, eventArgs.IrbIRHeader.ImgHeight);

                        // Marker statistics are read after FillMarkerData so the render event
                        // carries values from the same frame.
                        FrameEventArgs args = new FrameEventArgs
                        {
                            PixelData = energyCounts,
                            MarkerStatistics = eventArgs.MarkerStats
                        };
                        this.OnRenderFrameReceived(args);

                        TimeSpan elapsed = DateTime.Now - fpsStart;
                        // FPS is frames counted divided by elapsed seconds: 60 frames over 2.0 s
                        // gives 30.
                        double fps = this._processedFrames / (elapsed.TotalMilliseconds / 1000);
                        this.Fps = (int)fps;
                        // After a window longer than two seconds, the counter and start time are
                        // reset so the figure follows recent throughput.
                        if (elapsed.TotalMilliseconds > 2000)
                        {
                            fpsStart = DateTime.Now;
                            this._processedFrames = 0;
                        }
                    }
                    catch (NullReferenceException) // _colorEngine may be torn down.
                    {
                    }

                    if (eventArgs_visible != null)
                    {
                        // Visible bytes are decoded as three bytes per pixel at the frame's own
                        // width and height; this runs only inside the branch for a non-null IR
                        // frame.
                        var image = PixelUtilities.Deserialize(eventArgs_visible.PixelDataInBytes, 3, eventArgs_visible.VisibleDataWidth, eventArgs_visible.VisibleDataHeight);
                        VisibleFrameEventArgs args = new VisibleFrameEventArgs { PixelData = image };
                        this.OnRenderVisibleFrameReceived(args);
                    }
                }
                else
                {
                    // if no frame was read, rest for 1ms.
                    System.Threading.Thread.Sleep(1);
                }

                // Runs on every pass, giving the thread a wait point even while it is busy.
                System.Threading.Thread.Sleep(1); // allows interruption of this thread.

                // OnFirstFrameLoaded fires whenever the shared counter reads exactly 1 at the end
                // of a pass, which also happens after each counter reset.
                if (this._processedFrames == 1)
                {
                    this.OnFirstFrameLoaded();
                }
            }
        }

        /// <summary>
        /// Used only for the flush when the user stops recording: it takes one IR frame, rebuilds
        /// the pipeline if needed, stores it and records it, but never renders it or reads the
        /// visible queue.
        /// </summary>
        private void ProcessFrame()
        {
            IRDataFrame_Phantom eventArgs = null;
            // Dequeue one frame
            this._queuedUpFrames.TryDequeue(out eventArgs);

            // Returns when the queue is empty; the flush loop in StartProcessing calls this a
            // fixed number of times, so an empty queue ends those calls with no effect.
            if (eventArgs == null)
            {
                return;
            }

            // Rebuild frame processing structures if required
            if (this._markersChanged || this._rangeChanged)
            {
                this._sourceData = this.CreateOnlineSourceData(eventArgs);

                CALIBRATION_DATA_VGPB calibrationData = this.getCalibrationData(eventArgs.IrbIRHeader);
                this._sourceData["CalibrationData.gpbenc"] = calibrationData;

                this._irImg = PhantomStreamingDataSource_Image.Load(ImageTypes.Streaming, string.Empty, 0, this._sourceData);

                this._frameStorage = this._irImg.ImageEnergySource as ImageEnergySource_Phantom_Realtime;
                this._temperatureSource = this._irImg.ImageTemperatureSource as ImageTemperatureSource_Phantom;

                this._palette = this._irImg.Palette;

                this._colorEngine = ColorEngine_Implementation.New(this._frameStorage, this._temperatureSource, this._palette, ref this._sourceData);

                this._rangeChanged = this._markersChanged = false;
            }

            // Set frame in continuous list of frames.
            if (this._frameStorage != null)
            {
                this._frameStorage.AddFrame(eventArgs);
            }

            // Video recording
            if (_videoRecorder != null &&
                _videoRecorder.IsRecording &&
                _videoRecorder.MovieStartTime <= eventArgs.FrameReceivedTime)
            {
                if (this._startRecordingTime == DateTime.MinValue)
                {
                    this._startRecordingTime = DateTime.Now;
                }

                // Flushed frames always pair with the placeholder visible data, since the visible
                // queue is not read here.
                this._videoRecorder.WriteVLFrameOfData(0, eventArgs.FrameReceivedTime, this._temporaryVLData);
                VC_IRB_IRDATA_HEADER irData = eventArgs.IrbIRHeader;
                byte[] irImageData = eventArgs.PixelDataInBytes;
                int size = Marshal.SizeOf(irData.InternalStructure.GetType());
                byte[] rawBytesIrHeader = new byte[size];
                IntPtr buffPointerIrHeader = Marshal.AllocHGlobal(size);
                Marshal.StructureToPtr(irData, buffPointerIrHeader, true);
                Marshal.Copy(buffPointerIrHeader, rawBytesIrHeader, 0, size); // copy the allocated C++ memory to .NET memory
                Marshal.FreeHGlobal(buffPointerIrHeader); // free the allocated C++ memory

                byte[] irData1 = new byte[rawBytesIrHeader.Length + irImageData.Length];
                System.Buffer.BlockCopy(rawBytesIrHeader, 0, irData1, 0, rawBytesIrHeader.Length);
                System.Buffer.BlockCopy(irImageData, 0, irData1, rawBytesIrHeader.Length, irImageData.Length);

                this._videoRecorder.WriteIRFrameOfData(0, eventArgs.FrameReceivedTime, irData1);
            }
        }

        /// <summary>
        /// Builds the nested source-data dictionary that the streaming image loader expects: camera
        /// info, calibration data, a "Main" image entry with IR and visible metadata, and standard
        /// and user-defined marker groups.
        /// </summary>
        private Dictionary<string, object> CreateOnlineSourceData(IRDataFrame_Phantom sampleFrame)
        {
            Dictionary<string, object> onlineSourceData = new Dictionary<string, object>();

            THERMAL_IMAGER_INFO_DATA_GPB cameraInfo = this.getCameraInformation(sampleFrame.IrbIRHeader);
            THERMAL_IMAGE_INFO_DATA_VGPB imageInfo = this.getImageInformation(sampleFrame.IrbIRHeader);
            CALIBRATION_DATA_VGPB calibrationData = this.getCalibrationData(sampleFrame.IrbIRHeader);

            // Although the pixel dimensions are encoded in the IR header also, all PFS cameras
            // have a visible imager resolution of 640x480 that is not reflected in the VC format
            // Separate citations in code in case Phantom departs from this consistency.
            VC_IRB_VIS_HEADER vis = new VC_IRB_VIS_HEADER();
            // Visible dimensions are fixed at 640x480 rather than read from the frame.
            vis.visHeight = 480;
            vis.visWidth = 640;

            Dictionary<string, Dictionary<string, string>> documentDefinitions = new Dictionary<string, Dictionary<string, string>>();
            // The definitions dictionary is always empty here, so getImageMetadata leaves fusion
            // scaling at its defaults.
            VL_IMAGE_METADATA_VGPB imageMetadata = this.getImageMetadata(sampleFrame.IrbIRHeader, vis, documentDefinitions);

            // Markers
            Dictionary<string, object> standardMarkers = new Dictionary<string, object>();

            // Standard markers
            foreach (Marker m in this.Markers)
            {
                // Hot, cold and center point markers and the center box go in as standard markers,
                // keyed by their standard key names; Dictionary.Add throws if two markers share a
                // key.
                if (m is HotPointMarker || m is ColdPointMarker || m is CenterPointMarker || m is CenterBoxMarker)
                {
                    standardMarkers.Add(m.StandardMarkerKeyName, m.Instance);
                }
            }

            // User Defined makers
            Dictionary<string, object> userDefinedMarkers = new Dictionary<string, object>();
            // Also rebuilds _userDefMarkersMap, which FillUserDefinedMarkers(frame) relies on to
            // match pipeline markers back to UI markers.
            this.FillUserDefinedMarkers(userDefinedMarkers);

            // Any of these header-derived objects may be null, because each builder returns null
            // when it throws.
            onlineSourceData.Add("CameraInfo.gpbenc", cameraInfo);
            onlineSourceData.Add("CalibrationData.gpbenc", calibrationData);

            onlineSourceData.Add("Images", new Dictionary<string, object>()
            {
                { "Main", new Dictionary<string, object>()
                            {
                                {
                                    "IRImageInfo.gpbenc", imageInfo
                                },
                                {
                                    "VLImageInfo.gpbenc", imageMetadata
                                }
                            }
                }
            });

            onlineSourceData.Add("Markers", new Dictionary<string, object>
            {
                    { "Standard", standardMarkers },
                    { "UserDefined", userDefinedMarkers }
            });

            return onlineSourceData;
        }

        /// <summary>
        /// Builds a single calibration range (index 0 of a maximum index of 0) from the header's
        /// Kelvin limits, dated today; returns null if anything throws.
        /// </summary>
        private CALIBRATION_DATA_VGPB getCalibrationData(VC_IRB_IRDATA_HEADER irHeader)
        {
            try
            {
                CALIBRATION_DATA_VGPB calData = new CALIBRATION_DATA_VGPB();
                calData.cameraCalibrationDate = new CALIBRATION_DATE
                {
                    calibrationYear4Digits = DateTime.Now.Year,
                    calibrationMonth = DateTime.Now.Month,
                    calibrationDay = DateTime.Now.Day,
                    calibrationRun = 1
                };

                CALIBRATION_RANGE_INFO_VGPB range = new CALIBRATION_RANGE_INFO_VGPB();
                range.calRangeIndex = 0; // first
                range.maxCalRangeIndex = 0;

                //convert temp range in C
                range.calRangeMinTempC = (float)TemperatureMath.ConvertTemperatureUnits((double)irHeader.Tmin, TemperatureUnit.Kelvin, TemperatureUnit.Celsius);
                // Tmin and Tmax are read as Kelvin: 273.15 K becomes 0 °C and 373.15 K becomes 100
                // °C.
                range.calRangeMaxTempC = (float)TemperatureMath.ConvertTemperatureUnits((double)irHeader.Tmax, TemperatureUnit.Kelvin, TemperatureUnit.Celsius);

                // the minimum displayable temperature is capped at 0 C.
                range.minDisplayableTempC = range.calRangeMinTempC;
                // The displayable minimum is the lower of the range minimum and 0 °C: a 100 °C
                // minimum gives 0, while -20 °C stays -20.
                if (range.calRangeMinTempC > 0)
                {
                    range.minDisplayableTempC = 0;
                }

                range.maxDisplayableTempC = range.calRangeMaxTempC;
                range.minManualPaletteSpanDegreesC = 0.01f;
                range.minAutoPaletteSpanDegreesC = 1.0f;

                // The loop runs once, adding one inverse curve that spans 0 °C to the range
                // maximum with fixed coefficients.
                for (int iInverseCurves = 0; iInverseCurves < 1; iInverseCurves++)
                {
                    GEMINI_UINVERSE_CURVE_DESCRIPTOR_VGPB uc = new GEMINI_UINVERSE_CURVE_DESCRIPTOR_VGPB();
                    uc.startTempC = 0; // always zero for now
                    uc.endTempC = range.calRangeMaxTempC;
                    uc.U0 = 0;
                    uc.U1 = 0.1f;
                    uc.U2 = 0;

                    range.geminiUInverseCurves.Add(uc);
                }

                // Only this one range is added, matching calRangeIndex 0.
                calData.calRangesInfo.Add(range); // add range information;
                return calData;
            }
            catch
            {
            }

            return null;
        }

        /// <summary>
        /// Get Camera Information
        /// </summary>
        /// <param name="irHeader">IR Header</param>
        /// <returns>Camera information</returns>
        private THERMAL_IMAGER_INFO_DATA_GPB getCameraInformation(VC_IRB_IRDATA_HEADER irHeader)
        {
            // Fills camera information from the header; the model number depends only on image
            // width, and unsupported fields are set to -1. Returns null if anything throws.
            try
            {
                THERMAL_IMAGER_INFO_DATA_GPB camInfo = null;

                string iRModelName = irHeader.CameraName; // max32 bytes in length
                string vIBModelNum = irHeader.LensName; // max32 bytes in length
                string opticsModelNumber = irHeader.LensSpec; // max32 bytes in length
                string lensSerialNumber = irHeader.LensSerialNumber; // max32 bytes in length
                camInfo = new THERMAL_IMAGER_INFO_DATA_GPB();
                camInfo.companyName32Chars = "Selmetra";
                camInfo.irEngineSerialNumber32Chars = irHeader.LensSerialNumber;
                camInfo.cameraFamily = TI_FAMILY.TI_FAMILY_PHANTOM;
                string modelName = "Selmetra Expert Series Camera";
                // Any width other than 1024 or 2048, including unexpected ones, falls into the 660
                // case.
                switch (irHeader.ImgWidth)
                {
                    case 640: //// using 660 as model just to be consistent with InstaView
                    case 1280:
                    default:

                        camInfo.cameraModelNumber = 660; //// cameraInfo has no value for 620 or 640.
                        modelName = "Selmetra TiX620/TiX640/TiX660";
                        break;

                    case 1024:
                    case 2048:

                        camInfo.cameraModelNumber = 1024;
                        modelName = "Selmetra TiX1000";
                        break;
                }

                // Fixed values follow: no capability flags, a 960x720 presentation size,
                // big-endian encoding and 64x64 JPEG thumbnails.
                camInfo.cameraCapabilityFlags = 0;
                camInfo.cameraSerialNumber32Chars = modelName + ", " + irHeader.LensSerialNumber;
                camInfo.modelName32Chars = modelName;
                camInfo.endUserPresentationWidth = 960;
                camInfo.endUserPresentationHeight = 720;
                camInfo.thermalImagerEndianness = ENCODING_ENDIANNESS.T_ENCODING_BIG_ENDIAN;
                camInfo.thermalImagerThumbnailWidth = 64;
                camInfo.thermalImagerThumbnailHeight = 64;
                camInfo.thermalImagerThumbnailFormat = THUMBNAIL_DATA_FORMAT.THUMBNAIL_DATA_FORMAT_JPEG;
                camInfo.irSensorHeight = (Int32)irHeader.ImgHeight;
                camInfo.irSensorWidth = (Int32)irHeader.ImgWidth;
                camInfo.minimumCenterBoxWidth = 10;
                camInfo.minimumCenterBoxHeight = 10;
                // Integer division happens first: width 640 gives 640/4 = 160, times 3 = 480;
                // width 1022 gives 255 × 3 = 765.
                camInfo.maximumCenterBoxWidth = camInfo.irSensorWidth / 4 * 3;
                camInfo.maximumCenterBoxHeight = camInfo.irSensorHeight / 4 * 3;
                camInfo.centerPointPixelIndex = -1; // defaulted to -1 when not supported.
                camInfo.numCenterPointPixels = -1;
                camInfo.cameraCalibrationDate = new CALIBRATION_DATE();
                camInfo.cameraCalibrationDate.calibrationYear4Digits = -1;
                camInfo.cameraCalibrationDate.calibrationMonth = -1;
                camInfo.cameraCalibrationDate.calibrationDay = -1;
                camInfo.cameraCalibrationDate.calibrationRun = -1;
                camInfo.softwareVersion = new VERSION_DATA_VGPB();
                camInfo.softwareVersion.versionMajor = 1;
                camInfo.softwareVersion.versionMid = 0;
                camInfo.softwareVersion.versionMin = 0;

                // Visible Image Values
                camInfo.vlSensorHeight = 480;
                camInfo.vlSensorWidth = 640;
                return camInfo;
            }
            catch
            {
                // Do nothing
            }

            return null;
        }

        /// <summary>
        /// Get Image Information
        /// </summary>
        /// <param name="irHeader">IR Header</param>
        /// <returns>image infomration</returns>
        private THERMAL_IMAGE_INFO_DATA_VGPB getImageInformation(VC_IRB_IRDATA_HEADER irHeader, bool onSaveRecording = false)
        {
            // Builds the image information for a header: capture time, dimensions, EBT values,
            // palette range and scheme, and distance. With onSaveRecording set, the palette scheme
            // is taken from the current UI palette instead of the header. Returns null if anything
            // throws.
            try
            {
                THERMAL_IMAGE_INFO_DATA_VGPB imageInfo = new THERMAL_IMAGE_INFO_DATA_VGPB();
                imageInfo.frameIndex = 0;
                imageInfo.calRangeIndex = 0;

                imageInfo.imageDateTime = new THERMAL_IMAGE_DATE_TIME();
                double imageTime = irHeader.ImgTime;
                // The whole part of ImgTime is days since this origin and the fraction is part of
                // a day: 2.5 gives 1900-01-01 plus 0.5 × 86,400,000 = 43,200,000 ms, which is
                // noon.
                DateTime origin = new DateTime(1899, 12, 30);
                DateTime imageDateTime = origin.AddDays((int)imageTime);
                imageTime = imageTime - (int)imageTime; // get the decimal part of the day, which is equivalent to the milliseconds since the start of day
                double doubleTime = imageTime * 1000 * 60 * 60 * 24; // total milliseconds since the beginning of the day
                DateTime ts2 = imageDateTime.AddMilliseconds(doubleTime);
                imageInfo.imageDateTime.year4Digits = ts2.Year;
                imageInfo.imageDateTime.month = ts2.Month;
                imageInfo.imageDateTime.day = ts2.Day;
                // The header's separate millisecond field is added on top of the time of day
                // derived from the fractional day.
                imageInfo.imageDateTime.millisecondsSinceStartOfTheDay = (int)ts2.TimeOfDay.TotalMilliseconds + (int)irHeader.ImgMilliTime;

                imageInfo.irDataWidth = (int)irHeader.ImgWidth;
                imageInfo.irDataHeight = (int)irHeader.ImgHeight;

                imageInfo.numHeaderRows = 0;
                imageInfo.numFooterRows = 0;
                imageInfo.irDataFormat = IR_DATA_FORMAT.IR_DATA_FORMAT_TOP_DOWN_FIXEDPOINTTEMPERATURE;
                imageInfo.irScaleFactor = 100;
                imageInfo.capturedEmissivity = irHeader.Emissivity;
                // Ambient temperature is stored in Kelvin and converted by subtracting 273.15:
                // 296.15 K gives 23 °C.
                imageInfo.capturedBackgroundTempC = irHeader.AmbTemp - 273.15f; // [C] in Kelvin should be float.
                imageInfo.capturedTransmissionFactor = irHeader.TauP;
                imageInfo.basicPresentationFlags = new THERMAL_IMAGE_BASIC_PRESENTATION_FLAGS_VGPB();
                imageInfo.basicPresentationFlags.presentationTempUnits = TEMP_UNIT.CELSIUS;
                imageInfo.basicPresentationFlags.showRadiometricAnnotations = true;
                imageInfo.basicPresentationFlags.irAlphaLevel = 255;
                imageInfo.basicPresentationFlags.pipMode = 0;

                imageInfo.irPaletteSetup = new IR_PALETTE_DATA_VGPB();
                imageInfo.irPaletteSetup.paletteSize = 256;
                imageInfo.irPaletteSetup.paletteScaleMode = PaletteScaleMode.PSM_AUTO;
                imageInfo.irPaletteSetup.paletteSaturationColorsChoice = PaletteSaturationColorChoice.PSCC_OFF;
                imageInfo.irPaletteSetup.ultraContrastMode = PaletteModeType.LINEAR;

                // Palette range is centered on Level with a width of Span: Level 300 K and Span 20
                // give 290–310 K, stored as 16.85–36.85 °C.
                double minTempK = irHeader.Level - (irHeader.Span / 2.0f);
                double maxTempK = irHeader.Level + (irHeader.Span / 2.0f);

                if (minTempK != double.NaN)
                {
                    //convert to Celcius
                    imageInfo.irPaletteSetup.paletteRangeMinTempC = (float)minTempK + -273.15f;
                }
                else
                {
                    imageInfo.irPaletteSetup.paletteRangeMinTempC = 0;
                }

                if (minTempK != double.NaN)
                {
                    //convert to Celcius
                    imageInfo.irPaletteSetup.paletteRangeMaxTempC = (float)maxTempK + -273.15f;
                }
                else
                {
                    imageInfo.irPaletteSetup.paletteRangeMaxTempC = 0;
                }
                
                PaletteSchemes palette = PaletteSchemes.PALSCHEME_GRAYSCALE;
                // Palette indices 0–11 in the header map to fixed schemes; any other value falls
                // back to the same scheme as index 0.
                switch(irHeader.Palette)
                {
                    case 0: // grey
                        palette = PaletteSchemes.PALSCHEME_PHANTOM_VVARIO;
                        break;
                    case 1: // ironbow
                        palette = PaletteSchemes.PALSCHEME_PHANTOM_VBW;
                        break;
                    case 2: // rainbow                        
                        palette = PaletteSchemes.PALSCHEME_PHANTOM_VIRON;
                        break;
                    case 3: // inverted grey                        
                        palette = PaletteSchemes.PALSCHEME_PHANTOM_BLRED;
                        break;
                    case 4: // saturation warning
                        palette = PaletteSchemes.PALSCHEME_PHANTOM_VBW;
                        // Index 4 reuses the scheme of index 1 and also turns on red/blue
                        // saturation colors.
                        imageInfo.irPaletteSetup.paletteSaturationColorsChoice = PaletteSaturationColorChoice.PSCC_REDBLUE;
                        break;
                    case 5: // aurora                        
                        palette = PaletteSchemes.PALSCHEME_PHANTOM_RAINBOW;
                        break;
                    case 6: // Glowbow
                        palette = PaletteSchemes.PALSCHEME_PHANTOM_STUF10;
                        break;
                    case 7: // fever                        
                        palette = PaletteSchemes.PALSCHEME_PHANTOM_BKRED;
                        break;
                    case 8: // Rainbow HC                    
                        palette = PaletteSchemes.PALSCHEME_PHANTOM_FIRE;
                        break;
                    case 9: // Amber                        
                        palette = PaletteSchemes.PALSCHEME_PHANTOM_MENTHOL;
                        break;
                    case 10: // Amber Inverted                        
                        palette = PaletteSchemes.PALSCHEME_PHANTOM_SEPIA;
                        break;
                    case 11: // HI                                           
                        palette = PaletteSchemes.PALSCHEME_PHANTOM_SWVARIO;
                        break;
                    default:
                        palette = PaletteSchemes.PALSCHEME_PHANTOM_VVARIO;
                        break;
                }

                imageInfo.irPaletteSetup.paletteScheme = palette;
                // When saving a recording, the current UI palette replaces the header-derived
                // scheme, so the file matches what was on screen.
                if (onSaveRecording)
                {
                    imageInfo.irPaletteSetup.paletteScheme = this.Palette.PaletteScheme;
                }

                imageInfo.irPaletteSetup.tempAlarmMode = TEMP_ALARM_MODE.TEMP_ALARM_DISABLED;
                imageInfo.irPaletteSetup.tempAlarmRangeMinTempC = 0;
                imageInfo.irPaletteSetup.tempAlarmRangeMaxTempC = 0;

                if (irHeader.ObjDistance != float.NaN)
                {
                    imageInfo.distanceReading = new DISTANCE_READING();
                    // Distance is stored in meters and converted to millimeters: 1.5 m gives 1500
                    // mm.
                    imageInfo.distanceReading.distanceInMillimeters = 1000f * irHeader.ObjDistance; // stored in meters
                }

                if (imageInfo.humidityAdjustment == null && imageInfo.humidityAdjustment == null)
                {
                    imageInfo.humidityAdjustment = new HUMIDITY_ADJUSTMENT();
                    imageInfo.humidityAdjustment.humidityAdjustment = 0;
                }

                imageInfo.airTemperatureAdjustment = new AIR_TEMPERATURE_ADJUSTMENT();

                return imageInfo;
            }
            catch
            {
                // Do nothing
            }

            return null;
        }

        /// <summary>
        /// Get Image Metadata
        /// </summary>
        /// <param name="irHeader">IR Header</param>
        /// <param name="visHeader">VIS Header</param>
        /// <returns>image metadata</returns>
        private VL_IMAGE_METADATA_VGPB getImageMetadata(VC_IRB_IRDATA_HEADER irHeader, VC_IRB_VIS_HEADER visHeader, Dictionary<string, Dictionary<string, string>> definitions)
        {
            // Builds visible-image metadata; without an active merge section, all scales stay at 1
            // and the full-screen window equals the visible size, 640x480. Returns null if
            // anything throws.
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
                // Only scaling is read from the definitions; the offsets are fetched but not used
                // in the metadata.
                if (this.IsFusionMergeSupported(definitions))
                {
                    this.GetScalingParams(definitions, out irScaleX, out irScaleY, out BMPScaleX, out BMPScaleY, out irOffsetX, out irOffsetY, out BMPOffsetX, out BMPOffsetY);
                }

                VL_IMAGE_METADATA_VGPB imageMetadata = new VL_IMAGE_METADATA_VGPB();

                // The window is the visible size times the picture scale, truncated: 640 × 0.8
                // gives 512.
                int windowWidth = (int)(visHeader.visWidth * BMPScaleX);
                int windowHeight = (int)(visHeader.visHeight * BMPScaleY);

                imageMetadata.vlDataWidth = (int)visHeader.visWidth;
                imageMetadata.vlDataHeight = (int)visHeader.visHeight;
                imageMetadata.fovImageWidth = (int)irHeader.ImgWidth;
                imageMetadata.fovImageHeight = (int)irHeader.ImgHeight;
                imageMetadata.fovDataRequired = 1;
                imageMetadata.fovDataFormat = VL_DATA_FORMAT.VL_DATA_FORMAT_JPEG;
                imageMetadata.vlDataFormat = VL_DATA_FORMAT.VL_DATA_FORMAT_JPEG;
                imageMetadata.vlOrientation = DATA_ORIENT.DATA_ORIENT_NO_CHANGE;
                imageMetadata.pipModeAreaWidth = -1;
                imageMetadata.pipModeAreaHeight = -1;
                imageMetadata.pipModeFOVWindowX = -1;
                imageMetadata.pipModeFOVWindowY = -1;
                imageMetadata.pipModeFOVWindowWidth = -1;
                imageMetadata.pipModeFOVWindowHeight = -1;
                imageMetadata.fsModeFOVWindowX = 0;
                imageMetadata.fsModeFOVWindowY = 0;
                imageMetadata.fsModeFOVWindowWidth = windowWidth;
                imageMetadata.fsModeFOVWindowHeight = windowHeight;

                return imageMetadata;
            }
            catch
            {
                // Do nothing
            }

            return null;
        }

        /// <summary>
        /// True only when a "[Merge]" section exists and both its "Enable" and "Activ" entries
        /// parse as true; a missing key leaves the string null, which TryParse reads as false.
        /// </summary>
        private bool IsFusionMergeSupported(Dictionary<string, Dictionary<string, string>> definitions)
        {
            bool retn = false;
            Dictionary<string, string> section = null;
            if (definitions.TryGetValue("[Merge]", out section))
            {
                if (section != null)
                {
                    string curValue = string.Empty,
                        defaultValue = string.Empty;
                    section.TryGetValue("Enable", out curValue);
                    section.TryGetValue("Activ", out defaultValue);

                    bool enable = false, active = false;
                    Boolean.TryParse(curValue, out enable);
                    Boolean.TryParse(defaultValue, out active);
                    if (enable && active)
                    {
                        retn = true;
                    }
                }
            }

            return retn;
        }

        /// <summary>
        /// Reads fusion scales and offsets from the "[Merge]" section, keeping 1.0 and 0.0 for
        /// missing keys. Double.Parse uses the current culture and throws on bad text; that
        /// exception reaches getImageMetadata's catch, which then returns null. The result is
        /// always true.
        /// </summary>
        private bool GetScalingParams(Dictionary<string, Dictionary<string, string>> definitions,
                out double irScaleX, out double irScaleY,
                out double BMPScaleX, out double BMPScaleY,
                out double irOffsetX, out double irOffsetY,
                out double BMPOffsetX, out double BMPOffsetY)
        {
            bool retn = true;
            Dictionary<string, string> section = null;
            irScaleX = 1.0;
            irScaleY = 1.0;
            BMPScaleX = 1.0;
            BMPScaleY = 1.0;
            irOffsetX = 0.0;
            irOffsetY = 0.0;
            BMPOffsetX = 0.0;
            BMPOffsetY = 0.0;
            if (definitions.TryGetValue("[Merge]", out section))
            {
                if (section != null)
                {
                    string paramVal = string.Empty;
                    if (section.TryGetValue("IR_Scale_X", out paramVal))
                    {
                        irScaleX = Double.Parse(paramVal);
                    }

                    if (section.TryGetValue("IR_Scale_Y", out paramVal))
                    {
                        irScaleY = Double.Parse(paramVal);
                    }

                    if (section.TryGetValue("BMP_Scale_X", out paramVal))
                    {
                        BMPScaleX = Double.Parse(paramVal);
                    }

                    if (section.TryGetValue("BMP_Scale_Y", out paramVal))
                    {
                        BMPScaleY = Double.Parse(paramVal);
                    }

                    if (section.TryGetValue("IR_Offset_X", out paramVal))
                    {
                        irOffsetX = Double.Parse(paramVal);
                    }

                    if (section.TryGetValue("IR_Offset_Y", out paramVal))
                    {
                        irOffsetY = Double.Parse(paramVal);
                    }

                    if (section.TryGetValue("BMP_Offset_X", out paramVal))
                    {
                        BMPOffsetX = Double.Parse(paramVal);
                    }

                    if (section.TryGetValue("BMP_Offset_Y", out paramVal))
                    {
                        BMPOffsetY = Double.Parse(paramVal);
                    }
                }
            }

            return retn;
        }

        /// <summary>
        /// Groups user markers by kind into name-to-instance dictionaries for the source data, and
        /// at the same time rebuilds _userDefMarkersMap with per-kind ordinals starting at 0.
        /// Dictionary.Add throws if two markers of the same kind share a name.
        /// </summary>
        private void FillUserDefinedMarkers(Dictionary<string, object> usrDefMarkers)
        {
            // The map is recreated on every pipeline rebuild, so ordinals always reflect the
            // marker set that the pipeline was built with.
            this._userDefMarkersMap = new Dictionary<IR_MARKER_TYPE, Dictionary<int, Marker>>();

            var points = this.Markers.Where(m => m is PointMarker);
            var userPoints = points == null ? null : points.ToList();

            Dictionary<string, object> dpoints = new Dictionary<string, object>();
            this._userDefMarkersMap.Add(IR_MARKER_TYPE.POINT, new Dictionary<int, Marker>());
            int userPointCounter = 0;
            if (userPoints != null)
            {
                foreach (var p in userPoints)
                {
                    // Hot, cold and center points are excluded, since CreateOnlineSourceData
                    // passes them as standard markers.
                    if (!(p is HotPointMarker) && !(p is ColdPointMarker) && !(p is CenterPointMarker))
                    {
                        dpoints.Add(p.Name, p.Instance);
                        this._userDefMarkersMap[IR_MARKER_TYPE.POINT][userPointCounter++] = p;
                    }
                }
            }

            usrDefMarkers["Points"] = dpoints;

            // Lines, ellipses and polygons have no standard variants, so every marker of those
            // kinds is included.
            var lines = this.Markers.Where(m => m is LineMarker).ToList();
            Dictionary<string, object> dlines = new Dictionary<string, object>();
            this._userDefMarkersMap.Add(IR_MARKER_TYPE.LINE, new Dictionary<int, Marker>());
            int userLineCounter = 0;
            foreach (var l in lines)
            {
                dlines.Add(l.Name, l.Instance);
                this._userDefMarkersMap[IR_MARKER_TYPE.LINE][userLineCounter++] = l;
            }

            usrDefMarkers["Lines"] = dlines;

            var rectangles = this.Markers.Where(m => m is RectangleMarker).ToList();
            Dictionary<string, object> rects = new Dictionary<string, object>();
            this._userDefMarkersMap.Add(IR_MARKER_TYPE.RECTANGLE, new Dictionary<int, Marker>());
            int userRectCounter = 0;
            foreach (var r in rectangles)
            {
                // skip center box marker as it will be handeled separately.
                if (!(r is CenterBoxMarker))
                {
                    rects.Add(r.Name, r.Instance);
                    this._userDefMarkersMap[IR_MARKER_TYPE.RECTANGLE][userRectCounter++] = r;
                }
            }

            usrDefMarkers["Rectangles"] = rects;

            var ellipses = this.Markers.Where(m => m is EllipseMarker).ToList();
            Dictionary<string, object> dellipses = new Dictionary<string, object>();
            this._userDefMarkersMap.Add(IR_MARKER_TYPE.ELLIPSE, new Dictionary<int, Marker>());
            int userEllipseCounter = 0;
            foreach (var e in ellipses)
            {
                dellipses.Add(e.Name, e.Instance);
                this._userDefMarkersMap[IR_MARKER_TYPE.ELLIPSE][userEllipseCounter++] = e;
            }

            usrDefMarkers["Ellipses"] = dellipses;

            var polygons = this.Markers.Where(m => m is PolygonMarker).ToList();
            Dictionary<string, object> pols = new Dictionary<string, object>();
            this._userDefMarkersMap.Add(IR_MARKER_TYPE.POLYGON, new Dictionary<int, Marker>());
            int userPolCounter = 0;
            foreach (var p in polygons)
            {
                pols.Add(p.Name, p.Instance);
                this._userDefMarkersMap[IR_MARKER_TYPE.POLYGON][userPolCounter++] = p;
            }

            usrDefMarkers["Polygons"] = pols;
        }

        /// <summary>
        /// Returns the energy-to-Celsius table with its energy bounds, rebuilding it from the
        /// temperature source only when the CRC changes or nothing is cached; otherwise repeated
        /// calls reuse the cached table.
        /// </summary>
        private float[] GetCachedEnergyToTempTable(UInt16 crcValue, out int minEnergyValue, out int maxEnergyValue)
        {
            // When the CRC value changes, all bets are off regarding min and max energy values.
            // probably because of new calibrations (range)
            if (crcValue != this._crcValue)
            {
                // A new CRC invalidates the table and resets both bounds to -1 before the rebuild
                // below.
                this._energyToTempTable = null;
                this._minEnergyValue = -1;
                this._maxEnergyValue = -1;
            }

            float[] table = this._energyToTempTable;
            if (table == null)
            {
                int minValue, maxValue;
                table = this._temperatureSource.GetEnergyToCelsiusTemperatureTable(-1, out minValue, out maxValue);
                this._energyToTempTable = table;
                this._minEnergyValue = minValue;
                this._maxEnergyValue = maxValue;
                // The CRC is stored only after a successful load, so a failed load retries on the
                // next call.
                this._crcValue = crcValue;
            }

            minEnergyValue = this._minEnergyValue;
            maxEnergyValue = this._maxEnergyValue;
            return table;
        }

        /// <summary>
        /// Standard markers are filled before user markers; both need _irImg and _palette from a
        /// completed rebuild.
        /// </summary>
        private void FillMarkerData(IRDataFrame_Phantom frame, UInt16 width, UInt16 height)
        {
            this.FillStandardMarkers(frame, width, height);
            this.FillUserDefinedMarkers(frame);
        }

        /// <summary>
        /// Updates standard marker positions and appends their temperatures to chart series for one
        /// frame; returns without doing anything when the frame has no pixel data.
        /// </summary>
        private void FillStandardMarkers(IRDataFrame_Phantom frame, UInt16 width, UInt16 height)
        {
            var data = frame.PixelData;
            if (data == null)
            {
                return;
            }

            // Hot and cold values come from the pipeline's standard markers at this frame index,
            // in the current unit.
            IRMarker hiMarker = _irImg.Markers.GetStdMarker(IR_MARKER_TYPE.STD_HOTTEST_POINT);
            IRMarker loMarker = _irImg.Markers.GetStdMarker(IR_MARKER_TYPE.STD_COLDEST_POINT);

            double minval = loMarker.GetAvgTemp(frame.FrameIndex, TempUnit);
            double maxval = hiMarker.GetAvgTemp(frame.FrameIndex, TempUnit);
            // With autoscale on, the palette bounds and the LowRange/HighRange properties follow
            // the coldest and hottest temperatures of each frame.
            if (this.IsAutoScale)
            {
                this._palette.Settings.TempRange.SetLowBoundaryTemp(minval);
                this._palette.Settings.TempRange.SetHighBoundaryTemp(maxval);
                this.LowRange = minval;
                this.HighRange = maxval;
            }

            // Hotpoint
            Marker hotPointMarker = this.Markers.FirstOrDefault(m => m is HotPointMarker);
            if (hotPointMarker != null)
            {
                USER_DEFINED_MARKER_POINT hotspot = (USER_DEFINED_MARKER_POINT)hotPointMarker.Instance;

                // Hot and cold pixel positions come from the frame's own marker statistics, not
                // from the pipeline.
                int ix = frame.MarkerStats.Hotpoint_Index.X;
                int iy = frame.MarkerStats.Hotpoint_Index.Y;

                hotspot.markerPixelIndex.X = ix;
                hotspot.markerPixelIndex.Y = iy;

                // Force repaint of maker even though it may not have naturally moved.
                ((PointMarker)hotPointMarker).OnCenterPixelChanged(ix, iy);

                // AddToCollection keeps each series ordered by frame time and skips a time that is
                // already present.
                this.AddToCollection(hotPointMarker.AvgTemperaturesData, frame.FrameReceivedTime, maxval);
            }

            // coldpoint
            Marker coldPointMarker = this.Markers.FirstOrDefault(m => m is ColdPointMarker);
            if (coldPointMarker != null)
            {
                USER_DEFINED_MARKER_POINT coldspot = (USER_DEFINED_MARKER_POINT)coldPointMarker.Instance;
                int ix = frame.MarkerStats.Coldpoint_Index.X;
                int iy = frame.MarkerStats.Coldpoint_Index.Y;

                coldspot.markerPixelIndex.X = ix;
                coldspot.markerPixelIndex.Y = iy;

                // Force repaint of maker even though it may not have naturally moved.
                ((PointMarker)coldPointMarker).OnCenterPixelChanged(ix, iy);

                this.AddToCollection(coldPointMarker.AvgTemperaturesData, frame.FrameReceivedTime, minval);
            }

            // centerpoint set
            Marker centerPointMarker = this.Markers.FirstOrDefault(m => m is CenterPointMarker);
            if (centerPointMarker != null)
            {
                USER_DEFINED_MARKER_POINT center = (USER_DEFINED_MARKER_POINT)centerPointMarker.Instance;
                // The center point sits just up and left of the middle: 640x480 gives pixel (319,
                // 239).
                int ix = width / 2 - 1;
                int iy = height / 2 - 1;

                center.markerPixelIndex.X = ix;
                center.markerPixelIndex.Y = iy;

                // Force repaint of maker even though it may not have naturally moved.
                ((PointMarker)centerPointMarker).OnCenterPixelChanged(ix, iy);

                IRMarker centerMarker = _irImg.Markers.GetStdMarker(IR_MARKER_TYPE.STD_COLDEST_POINT);
                this.AddToCollection(centerPointMarker.AvgTemperaturesData, frame.FrameReceivedTime, centerMarker.GetAvgTemp(frame.FrameIndex, TempUnit));
            }

            Marker centerBoxMarker = this.Markers.FirstOrDefault(m => m is CenterBoxMarker);
            if (centerBoxMarker != null)
            {
                USER_DEFINED_MARKER_RECTANGLE centerBox = (USER_DEFINED_MARKER_RECTANGLE)centerBoxMarker.Instance;
                // The center box covers the middle half of the image: 640x480 gives corners (160,
                // 120) and (480, 360).
                int ix = width / 4;
                int iy = height / 4;
                int ix1 = width * 3 / 4;
                int iy1 = height * 3 / 4;

                centerBox.markerPixelIndexUL.X = ix;
                centerBox.markerPixelIndexUL.Y = iy;
                centerBox.markerPixelIndexLR.X = ix1;
                centerBox.markerPixelIndexLR.Y = iy1;

                // Force repaint of maker even though it may not have naturally moved.
                ((RectangleMarker)centerBoxMarker).OnBoundsChanged(ix, iy, ix1, iy1);

                IRMarker boxMarker = _irImg.Markers.GetStdMarker(IR_MARKER_TYPE.STD_CENTER_BOX);
                double avg = boxMarker.GetAvgTemp(frame.FrameIndex, TempUnit);
                double min = boxMarker.GetMinTemp(frame.FrameIndex, TempUnit);
                double max = boxMarker.GetMaxTemp(frame.FrameIndex, TempUnit);
                double sigma = boxMarker.GetStdDev(frame.FrameIndex, TempUnit);

                this.AddToCollection(centerBoxMarker.MinTemperaturesData, frame.FrameReceivedTime, min);
                this.AddToCollection(centerBoxMarker.AvgTemperaturesData, frame.FrameReceivedTime, avg);
                this.AddToCollection(centerBoxMarker.MaxTemperaturesData, frame.FrameReceivedTime, max);
                // The min/max series gets both values at the same time point, so the chart can
                // draw a band.
                this.AddToCollection(centerBoxMarker.MinMaxTemperaturesData, frame.FrameReceivedTime, min, max);
                this.AddToCollection(centerBoxMarker.StandardDeviationsData, frame.FrameReceivedTime, sigma);
            }
        }

        /// <summary>
        /// Matches each pipeline user marker to a UI marker through _userDefMarkersMap and appends
        /// its statistics for this frame. Pipeline markers are taken by index, and a per-kind
        /// counter picks the ordinal, so both sides must list markers of each kind in the same
        /// order.
        /// </summary>
        private void FillUserDefinedMarkers(IRDataFrame_Phantom frame)
        {
            List<Marker> UserMarkers = this.Markers.Where(m => m.UserDefinedMarker).ToList();

            // Per-kind running ordinals, starting at 0 for each kind, used as the second key into
            // _userDefMarkersMap.
            Dictionary<IR_MARKER_TYPE, int> ids = new Dictionary<IR_MARKER_TYPE, int>();
            ids.Add(IR_MARKER_TYPE.POINT, 0);
            ids.Add(IR_MARKER_TYPE.LINE, 0);
            ids.Add(IR_MARKER_TYPE.RECTANGLE, 0);
            ids.Add(IR_MARKER_TYPE.ELLIPSE, 0);
            ids.Add(IR_MARKER_TYPE.POLYGON, 0);

            for (int i = 0; i < UserMarkers.Count; i++)
            {
                try
                {
                    // When the loop index reaches the pipeline's marker count, that index is
                    // skipped.
                    if (i == this._irImg.Markers.GetUserDefinedMarkerCount())
                    {
                        continue;
                    }

                    IRMarker irUserMarker = this._irImg.Markers.GetUserDefinedMarkerByIndex(i);
                    Marker userMarker = this._userDefMarkersMap[irUserMarker.Type][ids[irUserMarker.Type]];

                    double avg = irUserMarker.GetAvgTemp(frame.FrameIndex, TempUnit);
                    double min = irUserMarker.GetMinTemp(frame.FrameIndex, TempUnit);
                    double max = irUserMarker.GetMaxTemp(frame.FrameIndex, TempUnit);
                    double sigma = irUserMarker.GetStdDev(frame.FrameIndex, TempUnit);
                    // The ordinal for this kind advances only after all four statistics have been
                    // read.
                    ids[irUserMarker.Type] = ids[irUserMarker.Type] + 1;

                    // A minimum of 10000 together with an average of 0 is treated as having no
                    // data: NaN is appended so the chart shows a gap, while the standard deviation
                    // is still written as returned.
                    if (min == 10000 && avg == 0)
                    {
                        this.AddToCollection(userMarker.AvgTemperaturesData, frame.FrameReceivedTime, double.NaN);

                        // Points get only an average series; min, max, band and deviation series
                        // are for area and line markers.
                        if (irUserMarker.Type != IR_MARKER_TYPE.POINT)
                        {
                            this.AddToCollection(userMarker.MinTemperaturesData, frame.FrameReceivedTime, double.NaN);
                            this.AddToCollection(userMarker.MaxTemperaturesData, frame.FrameReceivedTime, double.NaN);
                            this.AddToCollection(userMarker.MinMaxTemperaturesData, frame.FrameReceivedTime, double.NaN, double.NaN);
                            this.AddToCollection(userMarker.StandardDeviationsData, frame.FrameReceivedTime, sigma);
                        }
                    }
                    else
                    {
                        // The average is appended directly rather than through AddToCollection, so
                        // it is neither checked for duplicates nor placed in time order.
                        userMarker.AvgTemperaturesData.Append(frame.FrameReceivedTime, avg);
                        if (irUserMarker.Type != IR_MARKER_TYPE.POINT)
                        {
                            this.AddToCollection(userMarker.MinTemperaturesData, frame.FrameReceivedTime, min);
                            this.AddToCollection(userMarker.MaxTemperaturesData, frame.FrameReceivedTime, max);
                            this.AddToCollection(userMarker.MinMaxTemperaturesData, frame.FrameReceivedTime, min, max);
                            this.AddToCollection(userMarker.StandardDeviationsData, frame.FrameReceivedTime, sigma);
                        }
                    }
                }
                catch (ArgumentOutOfRangeException) // there may be changes to the number of user markers.
                {
                }
                catch (IndexOutOfRangeException) // there may be changes to the number of user markers.
                {
                }
                catch (Exception) // there may be changes to the number of user markers.
                {
                }
            }
        }

        // Add to collection only if not there ->testing expensiveness of Collection.Contains
        private bool AddToCollection(XyDataSeries<DateTime, double> collection, DateTime frameTime, double value)
        {
            // Keeps the series sorted by time with at most one value per time. Returns true when
            // the value is appended to an empty series, put before the first point or after the
            // last; a value placed in the middle, or a time already present, returns false.
            bool success = false;
            if (collection.Count == 0)
            {
                collection.Append(frameTime, value);
                success = true;
            }

            if (!success)
            {
                // Contains is a linear scan of all X values, so every insert costs time in
                // proportion to the series length.
                if (!collection.XValues.Contains(frameTime))
                {
                    // An earlier time than the current minimum goes to index 0.
                    if (collection.XMin.CompareTo(frameTime) > 0) // attach at the front of the collection
                    {
                        collection.Insert(0, frameTime, value);
                        success = true;
                    }

                    if (!success)
                    {
                        if (collection.XMax.CompareTo(frameTime) < 0)
                        {
                            collection.Append(frameTime, value);
                            success = true;
                        }
                    }

                    if (!success)
                    {
                        // Middle insert: with times 10, 20, 30 and a new time 25, i=1 fails (25 <
                        // 20 is false) and i=2 inserts before 30 at index 2. The search starts at
                        // 1 because a time below the first point was handled above.
                        for (int i = 1; i < collection.XValues.Count; i++)
                        {
                            DateTime date = collection.XValues[i];
                            if (frameTime < date)
                            {
                                collection.Insert(i, frameTime, value);
                                break;
                            }
                        }
                    }
                }
            }

            return success;
        }

        // Add to collection only if not there ->testing expensiveness of Collection.Contains
        private bool AddToCollection(XyyDataSeries<DateTime, double> collection, DateTime frameTime, double value1, double value2)
        {
            // Same ordering and duplicate rules as the single-value overload, carrying two Y
            // values per time point.
            bool success = false;
            if (collection.Count == 0)
            {
                collection.Append(frameTime, value1, value2);
                success = true;
            }

            if (!success)
            {
                if (!collection.XValues.Contains(frameTime))
                {
                    if (collection.XMin.CompareTo(frameTime) > 0) // attach at the front of the collection
                    {
                        collection.Insert(0, frameTime, value1, value2);
                        success = true;
                    }

                    if (!success)
                    {
                        if (collection.XMax.CompareTo(frameTime) < 0)
                        {
                            collection.Append(frameTime, value1, value2);
                            success = true;
                        }
                    }

                    if (!success)
                    {
                        for (int i = 1; i < collection.XValues.Count; i++)
                        {
                            DateTime date = collection.XValues[i];
                            if (frameTime < date)
                            {
                                collection.Insert(i, frameTime, value1, value2);
                                break;
                            }
                        }
                    }
                }
            }

            return success;
        }

        /// <summary>
        /// Returns the first free name of the form Prefix_0001, Prefix_0002 and so on in
        /// SaveLocation, creating the folder if needed; returns an empty string if the folder
        /// cannot be created.
        /// </summary>
        private string GetNextSaveFilename()
        {
            try
            {
                Directory.CreateDirectory(this._recordingSettings.SaveLocation);
            }
            catch
            {
                return string.Empty;
            }

            int counter = 1;

            string filename = string.Empty;
            do
            {
                // Four-digit counter: with "Run_0001*" and "Run_0002*" already present, the loop
                // returns "Run_0003". The wildcard also matches longer names such as
                // continuous-recording files.
                filename = this._recordingSettings.FilePrefix + "_" + counter.ToString("0000");
                counter++;
            }
            while (Directory.GetFiles(this._recordingSettings.SaveLocation, filename + "*").Count() > 0);

            return filename;
        }

        private string GetNextContinuousFileName()
        {
            // The base name is chosen once per continuous session and kept until a user stop
            // clears it.
            if (string.IsNullOrEmpty(this._continousRecordingFile))
            {
                this._continousRecordingFile = this.GetNextSaveFilename();
            }

            // Adds a three-digit, pre-incremented suffix: Run_0003_001, then Run_0003_002.
            return this._continousRecordingFile + "_" + (++this._continuousRecordingIndex).ToString("000");
        }

        /// <summary>
        /// Serializes camera info, image info, calibration data, visible metadata and markers for
        /// the last frame with protobuf-net; returns null when no frame has been received.
        /// </summary>
        private byte[] GetAttachmentsData()
        {
            byte[] markersData = null;
            if (this._savedPhantomIRFrame != null)
            {
                ATTACHMENT_DATA_VGPB markersCollection = new ATTACHMENT_DATA_VGPB();
                markersCollection.cameraInfo = this.getCameraInformation(this._savedPhantomIRFrame.IrbIRHeader);
                markersCollection.imageInfo = this.getImageInformation(this._savedPhantomIRFrame.IrbIRHeader, true);
                // The image time is replaced with the recording start time, so the attachment
                // describes when recording began rather than when the last frame was taken.
                markersCollection.imageInfo.imageDateTime.year4Digits = this._startRecordingTime.Year;
                markersCollection.imageInfo.imageDateTime.month = this._startRecordingTime.Month;
                markersCollection.imageInfo.imageDateTime.day = this._startRecordingTime.Day;
                markersCollection.imageInfo.imageDateTime.millisecondsSinceStartOfTheDay = (int)this._startRecordingTime.TimeOfDay.TotalMilliseconds;
                markersCollection.calibrationData = this.getCalibrationData(this._savedPhantomIRFrame.IrbIRHeader);

                // Although the pixel dimensions are encoded in the IR header also, all PFS cameras
                // have a visible imager resolution of 640x480 that is not reflected in the VC format
                // Separate citations in code in case Phantom departs from this consistency.
                VC_IRB_VIS_HEADER vis = new VC_IRB_VIS_HEADER()
                {
                    visHeight = 480,
                    visWidth = 640
                };
                // An empty definitions dictionary keeps fusion scaling at its defaults, as in
                // CreateOnlineSourceData.
                Dictionary<string, Dictionary<string, string>> documentDefinitions = new Dictionary<string, Dictionary<string, string>>();
                markersCollection.vlImageMetadata = this.getImageMetadata(this._savedPhantomIRFrame.IrbIRHeader, vis, documentDefinitions);
                markersCollection.markers = this.GetMarkers();

                using (MemoryStream ms = new MemoryStream())
                {
                    ProtoBuf.Serializer.NonGeneric.Serialize(ms, markersCollection);
                    markersData = ms.ToArray();
                }
            }

            return markersData;
        }

        /// <summary>
        /// Create marker characteristics 
        /// </summary>
        /// <returns></returns>
        private MARKER_COMMON_CHARACTERISTICS CreateMarkerCharacteristics()
        {
            // Every call gets a new GUID, so every created marker is unique, with image EBT values
            // used and the marker enabled.
            MARKER_COMMON_CHARACTERISTICS characteristics = new MARKER_COMMON_CHARACTERISTICS();
            characteristics.uniqueIDString = Guid.NewGuid().ToString();
            characteristics.useImageEBT = true;
            characteristics.markerEnabledFlag = true;
            characteristics.markerName = string.Empty;
            return characteristics;
        }

        /// <summary>
        /// Create user-defined point marker 
        /// </summary>
        /// <returns></returns>
        private USER_DEFINED_MARKER_WRAPPER CreateMarkerPoint()
        {
            // The wrapper is filled with empty point coordinates and fresh characteristics;
            // callers may replace the point with a live marker instance.
            USER_DEFINED_MARKER_WRAPPER wrapper = new USER_DEFINED_MARKER_WRAPPER();
            wrapper.markerPoint = new USER_DEFINED_MARKER_POINT();
            wrapper.markerPoint.markerPixelIndex = new PointStructure();
            wrapper.markerPoint.characteristics = this.CreateMarkerCharacteristics();
            return wrapper;
        }

        /// <summary>
        /// Create user-defined rectangle marker 
        /// </summary>
        /// <returns></returns>
        private USER_DEFINED_MARKER_WRAPPER CreateMarkerRectangle()
        {
            USER_DEFINED_MARKER_WRAPPER wrapper = new USER_DEFINED_MARKER_WRAPPER();
            wrapper.markerRectangle = new USER_DEFINED_MARKER_RECTANGLE();
            wrapper.markerRectangle.markerPixelIndexUL = new PointStructure();
            wrapper.markerRectangle.markerPixelIndexLR = new PointStructure();
            wrapper.markerRectangle.characteristics = this.CreateMarkerCharacteristics();
            return wrapper;
        }

        /// <summary>
        /// Create user-defined ellipse marker 
        /// </summary>
        /// <returns></returns>
        private USER_DEFINED_MARKER_WRAPPER CreateMarkerEllipse()
        {
            USER_DEFINED_MARKER_WRAPPER wrapper = new USER_DEFINED_MARKER_WRAPPER();
            wrapper.markerEllipse = new USER_DEFINED_MARKER_POINT_ELLIPSE();
            wrapper.markerEllipse.markerPixelIndexUL = new PointStructure();
            wrapper.markerEllipse.markerPixelIndexLR = new PointStructure();
            wrapper.markerEllipse.characteristics = this.CreateMarkerCharacteristics();
            return wrapper;
        }

        /// <summary>
        /// Create user-defined line marker 
        /// </summary>
        /// <returns></returns>
        private USER_DEFINED_MARKER_WRAPPER CreateMarkerLine()
        {
            USER_DEFINED_MARKER_WRAPPER wrapper = new USER_DEFINED_MARKER_WRAPPER();
            wrapper.markerLine = new USER_DEFINED_MARKER_POINT_LINE();
            wrapper.markerLine.markerPixelIndexStart = new PointStructure();
            wrapper.markerLine.markerPixelIndexFinish = new PointStructure();
            wrapper.markerLine.characteristics = this.CreateMarkerCharacteristics();
            return wrapper;
        }

        /// <summary>
        /// Create user-defined polygon marker 
        /// </summary>
        /// <returns></returns>
        private USER_DEFINED_MARKER_WRAPPER CreateMarkerPolygon()
        {
            USER_DEFINED_MARKER_WRAPPER wrapper = new USER_DEFINED_MARKER_WRAPPER();
            wrapper.markerPolygon = new USER_DEFINED_MARKER_POINT_POLYGON();
            wrapper.markerPolygon.characteristics = this.CreateMarkerCharacteristics();
            return wrapper;
        }

        /// <summary>
        /// Standard markers are placed in their own slots, then user markers are appended to the
        /// list.
        /// </summary>
        private USER_DEFINED_MARKER_COLLECTION GetMarkers()
        {
            USER_DEFINED_MARKER_COLLECTION markersCollection = new USER_DEFINED_MARKER_COLLECTION();
            this.GetStandardMarkers(markersCollection);
            this.GetUserDefinedMarkers(markersCollection);
            return markersCollection;
        }
     
        private void GetStandardMarkers(USER_DEFINED_MARKER_COLLECTION markersCollection)
        {
            // Hotpoint
            Marker hotPointMarker = this.Markers.FirstOrDefault(m => m is HotPointMarker);
            if (hotPointMarker != null)
            {
                USER_DEFINED_MARKER_POINT hotspot = (USER_DEFINED_MARKER_POINT)hotPointMarker.Instance;
                markersCollection.hotPoint = this.CreateMarkerPoint();
                // The placeholder point from CreateMarkerPoint is replaced by the marker's own
                // instance, so the name, flag and color set next change the live marker's
                // characteristics as well.
                markersCollection.hotPoint.markerPoint = hotspot;
                markersCollection.hotPoint.markerPoint.characteristics.markerName = "Hotpoint";
                markersCollection.hotPoint.markerPoint.characteristics.markerEnabledFlag = true;
                this.SetMarkerColor(markersCollection.hotPoint.markerPoint.characteristics, hotPointMarker.Color.ToString());
            }

            // coldpoint
            Marker coldPointMarker = this.Markers.FirstOrDefault(m => m is ColdPointMarker);
            if (coldPointMarker != null)
            {
                USER_DEFINED_MARKER_POINT coldspot = (USER_DEFINED_MARKER_POINT)coldPointMarker.Instance;
                markersCollection.coldPoint = this.CreateMarkerPoint();
                markersCollection.coldPoint.markerPoint = coldspot;
                markersCollection.coldPoint.markerPoint.characteristics.markerName = "Coldpoint";
                markersCollection.coldPoint.markerPoint.characteristics.markerEnabledFlag = true;
                this.SetMarkerColor(markersCollection.coldPoint.markerPoint.characteristics, coldPointMarker.Color.ToString());
            }

            // centerpoint set
            Marker centerPointMarker = this.Markers.FirstOrDefault(m => m is CenterPointMarker);
            if (centerPointMarker != null)
            {
                USER_DEFINED_MARKER_POINT center = (USER_DEFINED_MARKER_POINT)centerPointMarker.Instance;
                markersCollection.centerPoint = this.CreateMarkerPoint();
                markersCollection.centerPoint.markerPoint = center;
                markersCollection.centerPoint.markerPoint.characteristics.markerName = "Centerpoint";
                markersCollection.centerPoint.markerPoint.characteristics.markerEnabledFlag = true;
                this.SetMarkerColor(markersCollection.centerPoint.markerPoint.characteristics, centerPointMarker.Color.ToString());
            }

            Marker centerBoxMarker = this.Markers.FirstOrDefault(m => m is CenterBoxMarker);
            if (centerBoxMarker != null)
            {
                USER_DEFINED_MARKER_RECTANGLE centerBox = (USER_DEFINED_MARKER_RECTANGLE)centerBoxMarker.Instance;
                markersCollection.centerBox = this.CreateMarkerRectangle();
                markersCollection.centerBox.markerRectangle = centerBox;
                markersCollection.centerBox.markerRectangle.characteristics.markerName = "Centerbox";
                markersCollection.centerBox.markerRectangle.characteristics.markerEnabledFlag = true;
                this.SetMarkerColor(markersCollection.centerBox.markerRectangle.characteristics, centerBoxMarker.Color.ToString());
            }
        }

        private void GetUserDefinedMarkers(USER_DEFINED_MARKER_COLLECTION markersCollection)
        {
            // Each user marker adds one wrapper with only the field for its kind filled; a marker
            // of any other kind still adds an empty wrapper.
            var UserMarkers = this.Markers.Where(m => m.UserDefinedMarker).ToList();
            foreach (var marker in UserMarkers)
            {
                USER_DEFINED_MARKER_WRAPPER userMarker = new USER_DEFINED_MARKER_WRAPPER();
                // PointMarker is checked before the other kinds and is only named here; its
                // instance is cast to a point structure.
                if (marker is PointMarker)
                {
                    USER_DEFINED_MARKER_POINT p = (USER_DEFINED_MARKER_POINT)marker.Instance;
                    userMarker.markerPoint = p;
                    userMarker.markerPoint.characteristics.markerName = marker.Name;
                    userMarker.markerPoint.characteristics.markerEnabledFlag = true;
                    this.SetMarkerColor(userMarker.markerPoint.characteristics, marker.Color.ToString());
                }
                else if (marker is LineMarker)
                {
                    USER_DEFINED_MARKER_POINT_LINE l = (USER_DEFINED_MARKER_POINT_LINE)marker.Instance;
                    userMarker.markerLine = l;
                    userMarker.markerLine.characteristics.markerName = marker.Name;
                    userMarker.markerLine.characteristics.markerEnabledFlag = true;
                    this.SetMarkerColor(userMarker.markerLine.characteristics, marker.Color.ToString());
                }
                else if (marker is RectangleMarker)
                {
                    USER_DEFINED_MARKER_RECTANGLE r = (USER_DEFINED_MARKER_RECTANGLE)marker.Instance;
                    userMarker.markerRectangle = r;
                    userMarker.markerRectangle.characteristics.markerName = marker.Name;
                    userMarker.markerRectangle.characteristics.markerEnabledFlag = true;
                    this.SetMarkerColor(userMarker.markerRectangle.characteristics, marker.Color.ToString());
                }
                else if (marker is EllipseMarker)
                {
                    USER_DEFINED_MARKER_POINT_ELLIPSE e = (USER_DEFINED_MARKER_POINT_ELLIPSE)marker.Instance;
                    userMarker.markerEllipse = e;
                    userMarker.markerEllipse.characteristics.markerName = marker.Name;
                    userMarker.markerEllipse.characteristics.markerEnabledFlag = true;
                    this.SetMarkerColor(userMarker.markerEllipse.characteristics, marker.Color.ToString());
                }
                else if (marker is PolygonMarker)
                {
                    USER_DEFINED_MARKER_POINT_POLYGON pol = (USER_DEFINED_MARKER_POINT_POLYGON)marker.Instance;
                    userMarker.markerPolygon = pol;
                    userMarker.markerPolygon.characteristics.markerName = marker.Name;
                    userMarker.markerPolygon.characteristics.markerEnabledFlag = true;
                    this.SetMarkerColor(userMarker.markerPolygon.characteristics, marker.Color.ToString());
                }

                // The wrapper shares the marker's live instance rather than a copy.
                markersCollection.userDefinedMarkers.Add(userMarker);
            }
        }
        
        /// <summary>
        /// Stores the color's string form as the "MarkerColor" entry in a serialized configuration
        /// block on the characteristics.
        /// </summary>
        private void SetMarkerColor(MARKER_COMMON_CHARACTERISTICS characteristics, string colorName)
        {
            int counter = 0;
            ConfigData_Implementation data = ConfigData_Implementation.New(string.Empty);
            data.AddConfigItem("MarkerColor", colorName, ref counter); // pass the color as a string
            characteristics.presentationSettingsXML = data.GetSerializedState();
        }

        /// <summary>
        /// Strict comparison against the cap: exactly 3,000,000,000 bytes returns false and one
        /// byte more returns true.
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
        /// Whole-number Kelvin values get 0.15 added, so 273 becomes 273.15 and converts to exactly
        /// 0 °C; values with any fraction, such as 273.5, are left as they are.
        /// </summary>
        private double AdjustKelvinTemperature(double kelvinTemp)
        {
            if (kelvinTemp % 1 == 0)
            {
                kelvinTemp = kelvinTemp + 0.15;
            }

            return kelvinTemp;
        }
        #region - Recording and Sequencing

        /// <summary>
        /// Start recording.  Recording of frames occurs on the processing thread.
        /// </summary>
        public void StartRecording(RecordingSettings recordingSettings)
        {
            // Clears any pending stop and stores the settings that the processing thread and
            // StopRecording read later.
            this._shouldStop = false;
            this._recordingSettings = recordingSettings;

            // Recorder dimensions are fixed at 640x480 for both tracks, not taken from the stream.
            int imageWidth = 640;
            int imageHeight = 480;
            int visibleWidth = 640;
            int visibleHeight = 480;

            // The recorder is created once and reused for later recordings, including each new
            // file in continuous mode.
            if (this._videoRecorder == null)
            {
                // So create the video recorder with the dimensions of the frame data.
                this._videoRecorder = new VideoRecorder(true, true, false, true, imageWidth, imageHeight, visibleWidth, visibleHeight, CompressionScheme.Lossless_HighCompression, 1, 0, 16);
            }

            // While the recorder is already recording, this call only updates the settings and the
            // stop flag.
            if (!this._videoRecorder.IsRecording)
            {
                // Continuous mode uses numbered suffixes on one base name; otherwise a fresh base
                // name is picked for each recording.
                string filename = this._recordingSettings.RecordContinuously ? this.GetNextContinuousFileName() : this.GetNextSaveFilename();
                string filepath = Path.Combine(this._recordingSettings.SaveLocation, filename + ".is3");

                if (this._temporaryVLData == null)
                {
                    try
                    {
                        string directory = Path.GetDirectoryName(Assembly.GetEntryAssembly().Location);
                        // The placeholder file is read from the entry assembly's folder once; on
                        // any failure the field stays null and the next call tries again.
                        this._temporaryVLData = File.ReadAllBytes(directory + "\\TemporaryVisualLightData.BIN");
                    }
                    catch
                    {
                    }
                }

                this._videoRecordingFileName = filepath;
                // The next continuous file starts at the previous file's last frame time so there
                // is no gap; otherwise recording starts at the current time.
                if (_lastFrameDateTime != DateTime.MinValue && _recordingSettings.RecordContinuously)
                {
                    this._videoRecorder.StartRecording(filepath, this._lastFrameDateTime);
                }
                else
                {
                    this._videoRecorder.StartRecording(filepath, DateTime.Now);
                }
            }
        }

        /// <summary>
        /// Stop recording.  Recording of frames occurs on the processing thread.
        /// </summary>
        public void StopRecording()
        {
            // Only sets the flag; the processing thread performs the stop on its next recorded
            // frame, after flushing queued frames.
            this._shouldStop = true;
        }

        /// <summary>
        /// Stop recording.  Handles the shutting down of recording operations.
        /// </summary>
        /// <param name="isStoppedByUser">Stopped by user</param>
        private void StopRecording(bool isStoppedByUser)
        {
            // Shutdown order: stop the recorder, write the marker attachment, close the file, then
            // clear the start time so IsRecording turns false.
            if (this._videoRecorder != null && this._videoRecorder.IsRecording)
            {
                this._videoRecorder.StopRecording(DateTime.Now);
                // The attachment is built from the last received frame and can be null when none
                // has arrived.
                byte[] markersData = this.GetAttachmentsData();
                this._videoRecorder.WriteAttachmentsData(markersData);
                this._videoRecorder.CloseMatroskaFile();
                this._startRecordingTime = DateTime.MinValue;

                // A user stop ends the continuous session, so the next recording starts a new base
                // name and numbering from 001.
                if (isStoppedByUser)
                {
                    this._continuousRecordingIndex = 0;
                    this._continousRecordingFile = null;
                }

                // Automatic stops in continuous mode immediately start the next file with the same
                // settings, on the processing thread.
                if (!isStoppedByUser && _recordingSettings.RecordContinuously)
                {
                    StartRecording(this._recordingSettings);
                }
            }
        }

        /// <summary>
        /// Returns at once; snapshots are taken by a background task until time runs out or
        /// StopSequencing is called.
        /// </summary>
        public void StartSequencing(SequenceSettings sequenceSettings)
        {
            this._stopSequencing = false;
            // Async
            System.Threading.Tasks.Task.Factory.StartNew(() =>
            {
                this.Sequencing(sequenceSettings);
            });
        }

        private async void Sequencing(SequenceSettings sequenceSettings)
        {
            // This async void method is started from a thread-pool task, so exceptions from it are
            // not observed by the caller.
            this.IsSequencing = true;
            DateTime finalTime = DateTime.Now.AddMilliseconds(sequenceSettings.AutoStopLength);
            int counter = 1;
            // The loop runs until the stop flag is set or AutoStopLength milliseconds have passed
            // since it started; the check happens once per interval.
            while (!this._stopSequencing && DateTime.Compare(System.DateTime.Now, finalTime) < 0)
            {
                System.Threading.Tasks.Task.Factory.StartNew(() =>
                {
                    // Each snapshot is saved on its own task and is not awaited, so slow saves can
                    // overlap; files are named Location\Prefix_N using a counter that starts at 1.
                    this.SaveIs2(sequenceSettings.SaveLocation + "\\" + sequenceSettings.FilePrefix + "_" + counter++.ToString(), null, false);
                });
                // The wait between snapshots is Interval milliseconds, counted from when the save
                // was started rather than when it finished.
                await System.Threading.Tasks.Task.Delay(sequenceSettings.Interval);
            }

            this.OnStopSequencing();
            this.IsSequencing = false;
        }

        public void StopSequencing()
        {
            // The flag is read only between intervals, so the sequence ends after the current
            // delay.
            this._stopSequencing = true;
        }

        // Saves the last received IR frame to the file name provided.
        public void SaveIs2(string fileName, IDebuggingLogger log, bool showProgressBar)
        {
            // Both saved-frame properties return clones, so changing the header palette below does
            // not affect the live frame.
            IRDataFrame irFrame = this.SavedIRDataFrame;
            VisibleDataFrame visFrame = this.SavedVisibleDataFrame;
            IRDataFrame_Phantom phantomFrame = irFrame as IRDataFrame_Phantom;
            // Nothing is written when no IR frame has been received yet.
            if (phantomFrame == null)
            {
                return;
            }

            PaletteSchemes palette = this.Palette.PaletteScheme;

            VC_IRB_IRDATA_HEADER ih = phantomFrame.IrbIRHeader;
            // The current UI palette is written into the header so the saved file uses the palette
            // shown on screen.
            ih.Palette = Selmetra.Thermography.IRAccess.Phantom.PhantomWrapper.OpenAccessPaletteToPhantomPalette(palette);

            phantomFrame.IrbIRHeader = ih;

            // GetTempFileName creates an empty file; only its name with ".IRB" appended is used,
            // so the empty file is deleted.
            string tempFile = Path.GetTempFileName();
            TemporaryFileProxy irbFile = TemporaryFileProxy.New(tempFile + ".IRB");
            try
            {
                File.Delete(tempFile);
            }
            catch
            {
            }

            // The frame is written to a temporary IRB file, which is then imported and saved in
            // the zip format.
            phantomFrame.WriteToFile(irbFile.Filename, null);

            string newFile = fileName;
            // The import may change the target name through the ref argument, and SaveToZip then
            // writes to that returned name.
            Dictionary<string, object> data = ZipFileLoader.ImportIRBFile_static(irbFile.Filename, ref newFile, log, showProgressBar); // import the IRB and come back with the source data

            ZipFileLoader.SaveToZip(newFile, data, log, showProgressBar); // now save the file to our zip format
            // The temporary file is released and disposed only on success; an exception in the
            // steps above skips this cleanup.
            irbFile.ReleaseReference();
            irbFile.Dispose();
            irbFile = null;
        }
        #endregion

        #region - Disposing

        /// <summary>
        /// Dispose
        /// </summary>
        public override void Dispose()
        {
            // Tells the processing thread to leave its loop after the current pass; the thread is
            // not joined.
            this._processingHaltRequested = true;
            // Handlers are detached only while the engine reports streaming; otherwise they stay
            // attached.
            if (this._engine.IsStreaming)
            {
                // Eliminate dependency
                this._engine.IRImageReceived -= this._listener_IRImageReceived;
                this._engine.VisibleImageReceived -= this._listener_VisibleImageReceived;
                this._engine.StopStreaming();
            }

            if (this._frameStorage != null)
            {
                // The frame store is disposed while the processing thread may still be ending its
                // pass; the render step catches NullReferenceException for a torn-down pipeline.
                this._frameStorage.Dispose();
                this._frameStorage = null;
            }

            if (this._queuedUpFrames != null)
            {
                while (!this._queuedUpFrames.IsEmpty)
                {
                    IRDataFrame_Phantom frame = null;
                    this._queuedUpFrames.TryDequeue(out frame); // pick and delete frames out of the queue, since it is processed
                    frame = null;
                }
            }

            // Static memory shared by all IR frames is freed after the queue is emptied.
            IRDataFrame_Phantom.FreeAllocatedMemory();

            if (this._queuedUpFrames_Visible != null)
            {
                while (!this._queuedUpFrames_Visible.IsEmpty)
                {
                    VisibleDataFrame_Phantom frame = null;
                    this._queuedUpFrames_Visible.TryDequeue(out frame); // pick and delete frames out of the queue, since it is processed
                    frame = null;
                }
            }

            VisibleDataFrame_Phantom.FreeAllocatedMemory();

            if (this._videoRecorder != null)
            {
                // A recording still open at disposal is stopped without writing attachments, and
                // its file is then deleted.
                if (this._videoRecorder.IsRecording)
                {
                    this._videoRecorder.StopRecording(DateTime.Now);
                    this._videoRecorder.CloseMatroskaFile();
                    this._startRecordingTime = DateTime.MinValue;

                    // Deletion is tried only when the file exists, and any failure is ignored.
                    if (!string.IsNullOrEmpty(this._videoRecordingFileName) && File.Exists(this._videoRecordingFileName))
                    {
                        try
                        {
                            File.Delete(this._videoRecordingFileName);
                        }
                        catch
                        {
                        }
                    }
                }

                this._videoRecorder = null;
            }

            if (this._temperatureSource != null)
            {
                //// required to unload dll and close memory stream connection to MMF
                this._temperatureSource.Dispose();
                this._temperatureSource = null;
            }

            if (this._savedPhantomIRFrame != null)
            {
                this._savedPhantomIRFrame.Dispose();
                this._savedPhantomIRFrame = null;
            }

            // Garbage Collection to release the processing dll resources.
            System.GC.Collect(0, GCCollectionMode.Forced);
            // Forces a full collection after the generation-0 pass so unmanaged resources held by
            // finalizable objects are released.
            System.GC.GetTotalMemory(true);
        }

        #endregion
    }
}
