/*
 * Turns a live camera-engine stream into rendered frames, temperature data, recordings and timed
 * snapshots. Engine callbacks keep the newest IR and visible frames and push them onto concurrent
 * queues. One background thread drains these queues in batches, rebuilds the image, temperature
 * and color pipeline after a range or marker change, stores each IR frame, writes it to any open
 * recording, and renders the batch's last frame. StartRecording opens files directly. Closing a
 * file, writing attachments and continuous rollover happen on that thread, after StopRecording
 * sets a flag or the auto-stop time passes. A range change stops the listener and restarts it
 * afterwards.
 */
using System;
using System.IO;
using System.Collections.Generic;
using System.Collections.Concurrent;
using System.Collections.Specialized;
using System.Drawing;
using System.Linq;
using System.Resources;
using System.Runtime.InteropServices;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Media;
using Selmetra.Thermography.IRAccess.Configuration;
using Selmetra.Thermography.IRAccess.OAImageImplementation;
using Selmetra.Thermography.IRAccess.Phantom;
using Selmetra.Thermography.IRAccess.ProtocolBuffers;
using Selmetra.Thermography.IRAccess.Utilities;
using static Selmetra.Thermography.IRAccess.Phantom.PhantomWrapper;
using Color = System.Drawing.Color;
using SuperDictionary = System.Collections.Generic.Dictionary<string, object>;

namespace Selmetra.Thermography.IRAccess.Streaming
{
	#region Class: PhantomImageSource

	/// <summary>
	/// Implements both the image-source and recording contracts over one PhantomCamera_Interface
	/// engine, which it owns: Dispose closes it.
	/// </summary>
	public class PhantomImageSource : IrImageSource, Camera_Recording_Interface
	{
		/// <summary>
		/// Byte limit checked by MovieSizeLimitExceeded; 3,000,000,000 is larger than
		/// Int32.MaxValue, hence the long type.
		/// </summary>
		private const long MAXIMUM_IS3_RECORDING_FILESIZE = 3000000000;

		//Streaming data
		readonly private PhantomCamera_Interface _engine;

		/// <summary>
		/// Display label of the active range in the current TempUnit; Calibrate matches it against
		/// the labels produced from _engine.RangeInfo.
		/// </summary>
		private string _calibrationRange;
		private bool _isCalibrated;

		private double _emissivity;
		private double _backgroundTemp;
		/// <summary>
		/// Held as a whole percent, while the engine works with a 0–1 coefficient; the Transmission
		/// setter converts between the two.
		/// </summary>
		private int _transmission;

		//Temperature & Palette attributes
		private int _processedFrames;
		private System.Threading.Thread _listenerThread;
		/// <summary>
		/// Created by the first StartListener call and kept across range changes; it runs
		/// StartProcessing until Dispose sets _processingHaltRequested.
		/// </summary>
		private Thread _frameProcessingThread;
		/// <summary>
		/// Built by CreateOnlineSourceData and passed by ref to ColorEngine_Implementation.New, so
		/// that call can replace it.
		/// </summary>
		private SuperDictionary _sourceData;

		/// <summary>
		/// These five pipeline fields are replaced together by the processing thread from the first
		/// frame after a range or marker change, and HandleFrame reads them.
		/// </summary>
		private PhantomStreamingDataSource_Image _phantomImg;
		private ImageEnergySource_Phantom_Realtime _frameStorage;
		private ImageTemperatureSource _temperatureSource;
		private ColorEngine_Implementation _colorEngine;
		private IRPalette _palette;

		//Recording Data
		private VideoRecorder _videoRecorder;
		private string _videoRecordingFileName;
		/// <summary>
		/// Bytes read once from TemporaryVisualLightData.BIN beside the entry assembly and written
		/// to the visible track whenever an IR frame is recorded without a visible frame. Stays
		/// null if the read fails.
		/// </summary>
		private byte[] _temporaryVLData;

		/// <summary>
		/// Newest frames delivered by the engine callbacks; the Saved* properties hand out clones,
		/// and GetAttachmentsData and SaveIs2 read from them.
		/// </summary>
		private IRDataFrame_Phantom _savedPhantomIRFrame;
		private VisibleDataFrame_Phantom _savedPhantomVisibleFrame;
		private RecordingSettings _recordingSettings;

	    /// <summary>
	    /// Checked by the processing loop once per pass; only Dispose sets it.
	    /// </summary>
	    private bool _processingHaltRequested;
		/// <summary>
		/// Filled on the engine's event thread and drained by the processing thread; StartListener
		/// replaces both queues with new empty ones.
		/// </summary>
		private ConcurrentQueue<IRDataFrame_Phantom> _queuedUpFrames;
		private ConcurrentQueue<VisibleDataFrame_Phantom> _queuedUpFrames_Visible;
		/// <summary>
		/// Key of the cached table in GetCachedEnergyToTempTable; a call with a different key
		/// discards the cache.
		/// </summary>
		private ushort _crcValue;
		private float[] _energyToTempTable;

		/// <summary>
		/// Set by range and marker changes; the processing thread rebuilds the pipeline on the next
		/// IR frame and clears both flags.
		/// </summary>
		private bool _rangeChanged;
		private bool _markersChanged;
		/// <summary>
		/// Set by the public StopRecording and reset only by StartRecording; the processing thread
		/// acts on it while a recording is open.
		/// </summary>
		private bool _shouldStop;

		/// <summary>
		/// Continuous-mode numbering: the base name is chosen once and each rollover appends the
		/// next index. Both are reset when the user stops.
		/// </summary>
		private int _continuousRecordingIndex;
		private string _continousRecordingFile;

		private bool _stopSequencing;

		protected virtual void OnStopRecording()
		{
			// Not raised in continuous mode, where an automatic stop opens the next file instead
			// of ending the recording. Reads _recordingSettings, so StartRecording must have run
			// first.
			if (StopRecordingEvent != null && _recordingSettings.RecordContinuously == false) StopRecordingEvent(this, EventArgs.Empty);
		}

		public event EventHandler StopRecordingEvent;

		protected virtual void OnStopSequencing()
		{
			if (StopSequencingEvent != null) StopSequencingEvent(this, EventArgs.Empty);
		}

		public event EventHandler StopSequencingEvent;

		protected virtual void OnCalibrationRangeChanged()
		{
			// Read by the processing thread, which rebuilds the pipeline from the next IR frame.
			_rangeChanged = true;

			if (CalibrationRangeChanged != null) CalibrationRangeChanged(this, EventArgs.Empty);
		}

		public event EventHandler CalibrationRangeChanged;

		public override bool SupportsSubwindowing { get { return false; } }
		public override bool SupportsMultipleCalRanges { get { return true; } }
		public override string Subwindow { get { return String.Empty; } set { } }

		public override string CalibrationRange
		{
			get { return _calibrationRange; }
			set
			{
				if (_calibrationRange != value)
				{
					_calibrationRange = value;
					// Calibrate runs before the event. When the label matches a known range,
					// listeners therefore see IsCalibrated already false and streaming already
					// stopped.
					Calibrate();
					OnCalibrationRangeChanged();
				}
			}
		}

		public override IEnumerable<String> Subwindows { get { return null; } }

		/// <summary>
		/// Labels are rendered in the current TempUnit, so they change with the unit; Calibrate
		/// renders them the same way to look a label up again.
		/// </summary>
		public override IEnumerable<String> CalibrationRanges { get { return _engine.RangeInfo.Select(x => x.GetDisplayLabel(TempUnit)); } }

		public override bool IsCalibrated
		{
			get { return _isCalibrated; }
			set
			{
				if (_isCalibrated != value)
				{
					_isCalibrated = value;
					RaisePropertyChanged("IsCalibrated");
				}
			}
		}

		/// <summary>
		/// True from the first frame the processing thread writes until a stop resets
		/// _startRecordingTime. It stays false right after StartRecording until a frame arrives at
		/// or after the movie start time.
		/// </summary>
		public bool IsRecording { get { return _startRecordingTime != DateTime.MinValue; } }
		public bool IsSequencing { get; set; }
		public EmissivityBGTempTransmission EBT { get { return _engine.EBT; } }
		public Camera_RemoteControl_Interface RemoteControlInterface { get { return _engine.RemoteControlInterface; } }
		public IRImageRenderingInfo ImageRendering { get { return _engine.ImageRendering; } }
		public override double Emissivity
		{
			get { return _emissivity; }
			set
			{
				if (_emissivity != value)
				{
                    // The engine call runs on a worker task. _emissivity then takes the value the
                    // engine returns, so the getter shows the old value until the task finishes
                    // and afterwards the engine's value, which may differ from the requested one.
                    Task.Factory.StartNew(() =>
                    {
                            if (_phantomImg != null) _phantomImg.SetEmissivity(value);
    						_emissivity = EBT.SetEmissivity(value);
                        }
                    );
				}
			}
		}

		public override double BackgroundTemp
		{
			get { return _backgroundTemp; }
			set
			{
				if (_backgroundTemp != value)
				{
				    Task.Factory.StartNew(() =>
				    {
					        if (_phantomImg != null) _phantomImg.SetBackgroundTemp(value, TempUnit);
    						// Rounded to two decimals, e.g. 23.456 becomes 23.46.
    						_backgroundTemp = Math.Round(EBT.SetBackgroundTemp(value, TempUnit),2);
                        }
                    );
				}
			}
		}

		public override double Transmission
		{
			get { return _transmission; }
			set
			{
				if (_transmission != value)
				{
                    Task.Factory.StartNew(() =>
                    {
                            // Percent to coefficient: 95 becomes 0.95. The coefficient the engine
                            // returns is scaled back by 100 and truncated by the int cast, e.g.
                            // 0.949 gives 94.
                            if (_phantomImg != null) _phantomImg.SetTransmissionCorrectionCoefficient((float)(value * 0.01));
    						_transmission = (int)(EBT.SetTransmissionCorrectionCoefficient((float)(value * 0.01))*100);
	    				}
		            );
				}
			}
		}

		public override int AutoFocus
		{
			set
			{
				// Cleared while the engine focuses; the continuation on the captured
				// synchronization context sets it back once Autofocus returns.
				IsCalibrated = false;
                Task.Factory.StartNew(() => RemoteControlInterface.Autofocus(1)).ContinueWith(t => IsCalibrated = true, TaskScheduler.FromCurrentSynchronizationContext());
			}
		}

		public bool NonLaserSharpAutoFocus { get { return true; } }

		/// <summary>
		/// Each read returns a fresh clone of the newest IR frame; SavedIRDataFrame below also
		/// returns null when no frame has arrived yet.
		/// </summary>
		public IRDataFrame_Phantom SavedPhantomIRFrame { get { return IRDataFrame_Phantom.Clone(_savedPhantomIRFrame); } }
		public override IRDataFrame SavedIRDataFrame { get { return _savedPhantomIRFrame != null ? IRDataFrame_Phantom.Clone(_savedPhantomIRFrame) : null; } }
		public override VisibleDataFrame SavedVisibleDataFrame { get { return VisibleDataFrame_Phantom.Clone(_savedPhantomVisibleFrame); } }

		private DateTime _startRecordingTime = DateTime.MinValue;
		private DateTime _lastFrameDateTime = DateTime.MinValue;

		private int _minEnergyValue = -1;
		private int _maxEnergyValue = -1;

		/// <summary>
		/// Sets the default palette, saturation, alarm color and blending level, lets
		/// SetCalibration read the engine's current values, then subscribes to its own
		/// PropertyChanged and starts streaming and the processing thread.
		/// </summary>
		public PhantomImageSource(PhantomCamera_Interface engine)
		{
			_engine = engine;
			FrameEventController = new FrameEventController();

			Palettes = AllPalettes;
			// Single throws unless AllPalettes contains exactly one ironbow scheme.
			Palette = Palettes.Single(p => p.PaletteScheme == PaletteSchemes.PALSCHEME_IRONBOW);
			Saturation = Saturations.First();

			AlarmColor = Colors.Red;
			BlendingLevel = _engine.ImageRendering.BlendingLevel;

			SetCalibration();

			PropertyChanged += PhantomImageSource_PropertyChanged;
			StartListener(engine);
		}

		private void PhantomImageSource_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
		{
			switch (e.PropertyName)
			{
				// A unit change re-reads the background temperature and the range label in the new
				// unit; emissivity and transmission are refreshed as well.
				case "TempUnit":
					SetCalibration();
					break;

				default:
					if (e.PropertyName.CompareTo("BlendingLevel") == 0)
					{
						// Pushed to the engine's renderer so that the blending change takes effect
						// there.
						_engine.ImageRendering.BlendingLevel = BlendingLevel;
					}
					break;
			}
		}

        private void _listener_IRImageReceived(object sender, int frameIndex, StreamMode imageType, IRDataFrame frame)
		{
            // Frames of any other type are dropped.
            if (!(frame is IRDataFrame_Phantom))return;

            // The same object is kept as the newest frame and also queued for processing.
            _savedPhantomIRFrame = frame as IRDataFrame_Phantom;
            _queuedUpFrames.Enqueue(frame as IRDataFrame_Phantom);		    
		}

        private void _listener_VisibleImageReceived(object sender, int frameIndex, StreamMode imageType, VisibleDataFrame frame)
		{
            if (!(frame is VisibleDataFrame_Phantom))return;

            _savedPhantomVisibleFrame = frame as VisibleDataFrame_Phantom;
            _queuedUpFrames_Visible.Enqueue(frame as VisibleDataFrame_Phantom);		    
		}

		private void Markers_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
		{
			var ccea = e.Action;

			// Any change to the markers collection, whatever its action, forces a pipeline rebuild
			// on the next IR frame.
			_markersChanged = true;
		}

		/// <summary>
		/// Copies the engine's current emissivity, transmission, background temperature and range
		/// label into the backing fields without calling the engine setters, then notifies
		/// bindings. Example: a coefficient of 0.93 becomes transmission 93.
		/// </summary>
		private void SetCalibration()
		{
			_emissivity = EBT.GetEmissivity();
			_transmission = (int)(EBT.GetTransmissionCorrectionCoefficient()*100);
			_backgroundTemp = EBT.GetBackgroundTemp(TempUnit);
			_calibrationRange = _engine.CurrentRangeInfo.GetDisplayLabel(TempUnit);

			RaisePropertyChanged("CalibrationRange");
			RaisePropertyChanged("CalibrationRanges");
			RaisePropertyChanged("Subwindows");
			RaisePropertyChanged("Emissivity");
			RaisePropertyChanged("BackgroundTemp");
			RaisePropertyChanged("Transmission");

			IsCalibrated = true;
		}

		/// <summary>
		/// Finds the engine range whose label matches _calibrationRange; an unmatched label does
		/// nothing here. Otherwise it stops streaming and drains the queues, sets the engine range
		/// on a worker task, then clears markers, restarts the listener and sets IsCalibrated on
		/// the captured context.
		/// </summary>
		private void Calibrate()
		{
			var rangeInfo = _engine.RangeInfo.FirstOrDefault(x => x.GetDisplayLabel(TempUnit) == _calibrationRange);
			if (rangeInfo == null) return;

			IsCalibrated = false;
			StopListener();

            Task.Factory.StartNew(() => { _engine.CurrentRangeInfo = rangeInfo; })
                .ContinueWith(t =>
                    {
                        ClearMarkersGraphData();
                        StartListener(_engine);
                        IsCalibrated = true;
                    }, TaskScheduler.FromCurrentSynchronizationContext());
		}

		/// <summary>
		/// Width and Height come from the current range's resolution, so they are refreshed on each
		/// restart. The processing thread is created only once, and the call blocks in 50 ms steps
		/// until that thread is alive.
		/// </summary>
		private void StartListener(PhantomCamera_Interface engine)
		{
			var res = engine.CurrentRangeInfo.Resolution;
			Width = res.Width;
			Height = res.Height;

		    _queuedUpFrames = new ConcurrentQueue<IRDataFrame_Phantom>();
		    _queuedUpFrames_Visible = new ConcurrentQueue<VisibleDataFrame_Phantom>();

			try
			{
				// Only IR streaming is requested here; visible frames are still queued if the
				// engine delivers them.
				engine.CurrentStreamMode = StreamMode.IrOnly;
                engine.IRImageReceived += _listener_IRImageReceived;
                engine.VisibleImageReceived += _listener_VisibleImageReceived;

                engine.StartStreaming();

				if (_frameProcessingThread == null)
				{
				    _frameProcessingThread = new Thread(() => StartProcessing()) {Name = "Processing Thread"};
					_frameProcessingThread.Start();

					while (!_frameProcessingThread.IsAlive) Thread.Sleep(50);
				}
			}
			catch (Exception)
			{
            }
		}

		/// <summary>
		/// Unsubscribes, stops streaming, then discards queued frames. Resetting _processedFrames
		/// makes the first frame after a restart raise OnFirstFrameLoaded again.
		/// </summary>
		private void StopListener()
		{
            _engine.IRImageReceived -= _listener_IRImageReceived;
            _engine.VisibleImageReceived -= _listener_VisibleImageReceived;

			_engine.StopStreaming();

			while (!_queuedUpFrames.IsEmpty)
			{
				IRDataFrame_Phantom val = null;

				_queuedUpFrames.TryDequeue(out val);
			}

			while (!_queuedUpFrames_Visible.IsEmpty)
			{
				VisibleDataFrame_Phantom val = null;

				_queuedUpFrames_Visible.TryDequeue(out val);
			}

			_processedFrames = 0;
		}

		/// <summary>
		/// Main loop of the processing thread. Each pass drains queue items up to a ceiling, then
		/// renders only the frame pair left by the last iteration. The variables are overwritten on
		/// every iteration, and a failed IR dequeue leaves frame null, in which case HandleFrame
		/// just sleeps 1 ms.
		/// </summary>
		private void StartProcessing()
		{
			while (!_processingHaltRequested)
			{
				IRDataFrame_Phantom frame = null;
				VisibleDataFrame_Phantom visFrame = null;

				// 200 iterations per pass, doubled to 400 while recording, so more frames are
				// written between renders. Example: 500 queued IR frames while not recording take
				// three passes of 200, 200 and 100.
				var ceiling = 200;
				if (_videoRecorder != null && _videoRecorder.IsRecording) ceiling *= 2;

				while ((0 < _queuedUpFrames.Count || 0 < _queuedUpFrames_Visible.Count) && 0 < ceiling--)
				{
					var frameDequeueSuccess = _queuedUpFrames.TryDequeue(out frame);
					// Visible frames are paired with IR frames by queue order alone; either
					// dequeue can fail on its own.
					var visFrameDequeueSuccess = _queuedUpFrames_Visible.TryDequeue(out visFrame);

                    if (frameDequeueSuccess)
                    {
                        // Rebuilds the pipeline from this frame's header after a range or marker
                        // change, or when nothing has been built yet. The calibration entry is
                        // then replaced with a second CALIBRATION_DATA_VGPB built from the same
                        // header.
                        if (_markersChanged || _rangeChanged || _frameStorage == null)
                        {
                            _sourceData = CreateOnlineSourceData(frame);

                            var calibData = getCalibrationData(frame.IrbIRHeader);
                            _sourceData["CalibrationData.gpbenc"] = calibData;

                            _phantomImg = PhantomStreamingDataSource_Image.Load(ImageTypes.Streaming, String.Empty, 0, _sourceData);

                            _frameStorage = _phantomImg.ImageEnergySource as ImageEnergySource_Phantom_Realtime;
                            _temperatureSource = _phantomImg.ImageTemperatureSource;
                            _palette = _phantomImg.Palette;

                            _colorEngine = ColorEngine_Implementation.New(_frameStorage, _temperatureSource, _palette, ref _sourceData);

                            _rangeChanged = _markersChanged = false;
						}
					}

					// Every dequeued IR frame goes into the realtime energy store, whether or not
					// it is rendered later.
					if (frameDequeueSuccess && _frameStorage != null)
					{
						_frameStorage.AddFrame(frame);
					}

					// frame is read here only when the IR dequeue succeeded; only frames received at
					// or after the movie start time are written, which lets a continuous rollover
					// file begin exactly at the previous file's last frame time.
					if (frameDequeueSuccess && _videoRecorder != null && _videoRecorder.IsRecording && _videoRecorder.MovieStartTime <= frame.FrameReceivedTime)
					{
						// The recording clock starts at the first written frame: the recorder's
						// movie start time if one is set, otherwise now.
						if (_startRecordingTime == DateTime.MinValue)
						{
							if (_videoRecorder.MovieStartTime != DateTime.MinValue) _startRecordingTime = _videoRecorder.MovieStartTime;
							else _startRecordingTime = DateTime.Now;
						}

						// One visible frame is written per IR frame. Without a dequeued visible
						// frame, the TemporaryVisualLightData.BIN bytes are written with the IR
						// frame's time.
						if (visFrameDequeueSuccess)
						{
							_videoRecorder.WriteVLFrameOfData(0, visFrame.FrameReceivedTime, visFrame.PixelDataInBytes);
						}
						else
						{
							_videoRecorder.WriteVLFrameOfData(0, frame.FrameReceivedTime, _temporaryVLData);
						}

						if (frameDequeueSuccess)
						{
							// ReSharper disable once UseObjectOrCollectionInitializer 
                            var irbIrHeader = frame.IrbIRHeader;
                            var pixData = frame.PixelDataInBytes;

							// The header's raw bytes are marshalled through unmanaged memory and
							// placed in front of the pixel bytes. Example: a header of H bytes and
							// P pixel bytes give a buffer of H+P bytes, with the pixels starting
							// at offset H.
							var iSizeOfIRHeader = Marshal.SizeOf((irbIrHeader.InternalStructure).GetType());
							var arrayOfIrHeader = new byte[iSizeOfIRHeader];

							var ptrIrHeader = Marshal.AllocHGlobal(iSizeOfIRHeader);
							Marshal.StructureToPtr(irbIrHeader, ptrIrHeader, true);
							Marshal.Copy(ptrIrHeader, arrayOfIrHeader, 0, iSizeOfIRHeader);
							Marshal.FreeHGlobal(ptrIrHeader);

							var dataWithHeaders = new byte[arrayOfIrHeader.Length + pixData.Length];
							Buffer.BlockCopy(arrayOfIrHeader, 0, dataWithHeaders, 0, arrayOfIrHeader.Length);
							Buffer.BlockCopy(pixData, 0, dataWithHeaders, arrayOfIrHeader.Length, pixData.Length);

							_videoRecorder.WriteIRFrameOfData(0, frame.FrameReceivedTime, dataWithHeaders);
						}

						// Compression follows the backlog: above 120 queued IR frames, high
						// compression switches to fast, and below 10 it switches back. Between 10
						// and 120 the current scheme is kept.
						var frameQueueSize = _queuedUpFrames.Count;

						if (frameQueueSize > 120 && _videoRecorder.IRTrackCompressionScheme[0] == CompressionScheme.Lossless_HighCompression) _videoRecorder.IRTrackCompressionScheme[0] = CompressionScheme.Lossless_Fast;

						if (_videoRecorder.IRTrackCompressionScheme[0] != CompressionScheme.Lossless_HighCompression && frameQueueSize < 10) _videoRecorder.IRTrackCompressionScheme[0] = CompressionScheme.Lossless_HighCompression;

						// Stops at the first frame received at or after start time plus
						// AutoStopLength milliseconds, or on user request. Example: AutoStopLength
						// 60000 with start T stops at the first frame received at T+60 s or later.
						if (DateTime.Compare(frame.FrameReceivedTime, _startRecordingTime.AddMilliseconds(_recordingSettings.AutoStopLength)) >= 0 || _shouldStop)
						{
							// On a user stop, the number of frames queued when the count was taken
							// are written through ProcessFrame before the file closes; an
							// automatic stop writes none of them here.
							while (0 < frameQueueSize && _shouldStop)
							{
								ProcessFrame();
								frameQueueSize -= 1;
							}

							// Kept so that the next continuous file can start at this frame's
							// time.
							_lastFrameDateTime = frame.FrameReceivedTime;
							// Passing _shouldStop chooses what follows: a user stop resets the
							// continuous numbering, and an automatic stop in continuous mode opens
							// the next file at once.
							StopRecording(_shouldStop);
							OnStopRecording();
						}
					}
				}

				HandleFrame(frame, visFrame);

				// The counter reaches 1 only after the first successful HandleFrame since the last
				// reset.
				if (_processedFrames == 1) OnFirstFrameLoaded();
			}
		}

		/// <summary>
		/// Handles one queued IR frame outside the batch loop; it is called only while flushing
		/// after a user stop. It rebuilds the pipeline if flagged, stores the frame and records it
		/// with the TemporaryVisualLightData.BIN bytes. Unlike the main loop, it does not rebuild
		/// when _frameStorage is null and takes no visible frame.
		/// </summary>
		private void ProcessFrame()
		{
			IRDataFrame_Phantom frame = null;
			_queuedUpFrames.TryDequeue(out frame);

			if (frame == null) return;

			if (_markersChanged || _rangeChanged)
			{
				_sourceData = CreateOnlineSourceData(frame);

				var calibData = getCalibrationData(frame.IrbIRHeader);
				_sourceData["CalibrationData.gpbenc"] = calibData;

				_phantomImg = PhantomStreamingDataSource_Image.Load(ImageTypes.Streaming, String.Empty, 0, _sourceData);

				_frameStorage = _phantomImg.ImageEnergySource as ImageEnergySource_Phantom_Realtime;
				_temperatureSource = _phantomImg.ImageTemperatureSource;
				_palette = _phantomImg.Palette;

				_colorEngine = ColorEngine_Implementation.New(_frameStorage, _temperatureSource, _palette, ref _sourceData);

				_rangeChanged = _markersChanged = false;
			}

			if (_frameStorage != null)
			{
				_frameStorage.AddFrame(frame);
			}

			if (_videoRecorder != null && _videoRecorder.IsRecording && _videoRecorder.MovieStartTime <= frame.FrameReceivedTime)
			{
				if (_startRecordingTime == DateTime.MinValue) _startRecordingTime = DateTime.Now;

				_videoRecorder.WriteVLFrameOfData(0, frame.FrameReceivedTime, _temporaryVLData);

				// ReSharper disable once UseObjectOrCollectionInitializer 
				var irbIRHeader = frame.IrbIRHeader;
				var pixData = frame.PixelDataInBytes;

				var iSizeOfIRHeader = Marshal.SizeOf((irbIRHeader.InternalStructure).GetType());
				var arrayOfIRHeader = new byte[iSizeOfIRHeader];

				var ptrIRHeader = Marshal.AllocHGlobal(iSizeOfIRHeader);
				Marshal.StructureToPtr(irbIRHeader, ptrIRHeader, true);
				Marshal.Copy(ptrIRHeader, arrayOfIRHeader, 0, iSizeOfIRHeader);
				Marshal.FreeHGlobal(ptrIRHeader);

				var dataWithHeaders = new byte[arrayOfIRHeader.Length + pixData.Length];
				Buffer.BlockCopy(arrayOfIRHeader, 0, dataWithHeaders, 0, arrayOfIRHeader.Length);
				Buffer.BlockCopy(pixData, 0, dataWithHeaders, arrayOfIRHeader.Length, pixData.Length);

				_videoRecorder.WriteIRFrameOfData(0, frame.FrameReceivedTime, dataWithHeaders);
			}
		}

		/// <summary>
		/// Fills FrameEventController.CurrentFrameEvent with only the outputs whose flags are set,
		/// raises OnRenderFrameReceived if any value was set, then swaps in a new event object. A
		/// NullReferenceException in the IR part, e.g. before the pipeline exists, skips the rest
		/// of that part and leaves the frame uncounted.
		/// </summary>
		private void HandleFrame(IRDataFrame_Phantom frame, VisibleDataFrame_Phantom visFrame)
		{
			if (frame != null)
			{
			    try
			    {
			        FrameEventController.CurrentFrameEvent.FrameIndex = frame.FrameIndex;

			        if (FrameEventController.TemperatureData_Celcius)
			        {
			            var temperatureData_Celcius =
			                ((ImageTemperatureSource_Phantom) _temperatureSource).LookupTemperatureValues(frame.PixelData, EBT);

			            FrameEventController.CurrentFrameEvent.TemperatureData_Celcius =
			                new EventArg<float[,]> {Value = temperatureData_Celcius};
			        }

			        if (FrameEventController.IR_Bitmap)
			        {
			            // Palette settings are copied from the bound properties before every
			            // mapping, so UI changes apply from the next frame.
			            ApplyPaletteCorrections();
			            var colors = _colorEngine.GetColorMap(frame.FrameIndex).MapEnergyGrid(frame.PixelData);
			            colors = PixelUtilities.DiagonalTransform(colors);

			            if (FrameEventController.IR_Bitmap)
			            {
			                var newBitmap = PixelUtilities.CreateBitmap(colors);
			                FrameEventController.CurrentFrameEvent.IR_Bitmap = new EventArg<Image> {Value = newBitmap};
			            }
			        }


			        if (FrameEventController.TemperatureData_Celcius)
			        {
			            // When this flag is set, the value assigned here replaces the one from
			            // LookupTemperatureValues above.
			            var temperatureData_Celcius = _temperatureSource.GetTemperatureValuesCelsius(frame.FrameIndex, false, EBT);
			            FrameEventController.CurrentFrameEvent.TemperatureData_Celcius =
			                new EventArg<float[,]> {Value = temperatureData_Celcius};
			        }

			        if (FrameEventController.IR_PixelData_Energy)
			        {
			            FrameEventController.CurrentFrameEvent.IR_PixelData_Energy = new EventArg<Int32[,]> {Value = frame.PixelData};
			        }

			        _processedFrames += 1;
			    }
			    catch (NullReferenceException)
			    {
			    }

			    if (visFrame != null && FrameEventController.VL_Bitmap)
			    {
			        // Converts the visible bytes with YUVY422_to_ABGR32 and crops a centred region
			        // the size of the IR frame. Example: visible 640x480 with IR 384x288 gives the
			        // offset (128, 96).
			        var vlBitmap = PixelUtilities.YUVY422_to_ABGR32(visFrame.PixelDataInBytes, visFrame.VisibleDataWidth,
			            visFrame.VisibleDataHeight);
			        var regionOfInterest = new Rectangle(new Point((visFrame.VisibleDataWidth - frame.IRDataWidth)/2,
			                (visFrame.VisibleDataHeight - frame.IRDataHeight)/2),
			            new Size(frame.IRDataWidth, frame.IRDataHeight));

			        vlBitmap = PixelUtilities.SelectRegion(vlBitmap, regionOfInterest);

			        if (FrameEventController.VL_Bitmap)
			        {
			            var newBitmap = PixelUtilities.CreateBitmap(vlBitmap);
			            FrameEventController.CurrentFrameEvent.VL_Bitmap = new EventArg<Image> {Value = newBitmap};
			        }
			    }

			    if (FrameEventController.AnyValueSet()) OnRenderFrameReceived(FrameEventController.CurrentFrameEvent);
			    // A new event per frame keeps one frame's values out of the next event.
			    FrameEventController.CurrentFrameEvent = new FrameEventArgs();
			}
			else
				Thread.Sleep(1);
		}

		/// <summary>
		/// Copies the bound palette, saturation and alarm settings into the pipeline palette and
		/// recomputes the range properties in the current unit. In manual scale it also sets the
		/// palette bounds, converted to Celsius.
		/// </summary>
		private void ApplyPaletteCorrections()
		{
			_palette.Settings.PaletteScheme = Palette.PaletteScheme;
			_palette.Settings.TempRange.TempUnits = TempUnit;
			_palette.Settings.AutoscaleMode = IsAutoScale;

			switch (Saturation.Type)
			{
				case PaletteSaturationType.None:
					if (_palette.Settings.AreSaturationColorsInUse) _palette.Settings.EnableSaturationColors(false);
					break;

				case PaletteSaturationType.Standard:
					if (!_palette.Settings.AreStdSaturationColorsInUse) _palette.Settings.SelectStdSaturationColors();
					break;

				case PaletteSaturationType.RedBlue:
					_palette.Settings.SetSaturationColors(Color.Blue, Color.Red);
					break;

				case PaletteSaturationType.WhiteBlack:
					_palette.Settings.SetSaturationColors(Color.Black, Color.White);
					break;

				case PaletteSaturationType.YellowCyan:
					// Yellow/cyan leaves the saturation colors as they are.
					break;
			}

			_palette.IsothermSettings.TempRange.SetLowBoundaryTemp(AlarmLowRange);
			_palette.IsothermSettings.TempRange.SetHighBoundaryTemp(AlarmHighRange);
			_palette.IsothermSettings.IsothermColor = Color.FromArgb(AlarmColor.A, AlarmColor.R, AlarmColor.G, AlarmColor.B);


			// The engine holds the display range in Celsius; it is converted to TempUnit for
			// binding.
			MinRange = TemperatureMath.ConvertTemperatureUnits(_engine.CurrentRangeInfo.DisplayRange_MinC, TemperatureUnit.Celsius, TempUnit);
			MaxRange = TemperatureMath.ConvertTemperatureUnits(_engine.CurrentRangeInfo.DisplayRange_MaxC, TemperatureUnit.Celsius, TempUnit);

			// Calibration limits come in Kelvin; AdjustKelvinTemperature adds 0.15 to whole values
			// before the conversion.
			MinCalibrationRange = TemperatureMath.ConvertTemperatureUnits(AdjustKelvinTemperature(_engine.CurrentRangeInfo.TminKelvin),
				TemperatureUnit.Kelvin, TempUnit);
			MaxCalibrationRange = TemperatureMath.ConvertTemperatureUnits(AdjustKelvinTemperature(_engine.CurrentRangeInfo.TmaxKelvin), TemperatureUnit.Kelvin,
				TempUnit);

			if (IsAutoScale == false)
			{
				switch (TempUnit)
				{
					case TemperatureUnit.Celsius:
						_palette.Settings.TempRange.SetLowBoundaryTemp(LowRange);
						_palette.Settings.TempRange.SetHighBoundaryTemp(HighRange);
						break;

					// Fahrenheit to Celsius: 212 gives (212 − 32) × 5/9 = 100.
					case TemperatureUnit.Fahrenheit:
						_palette.Settings.TempRange.SetLowBoundaryTemp((LowRange - 32)*(5.0/9.0));
						_palette.Settings.TempRange.SetHighBoundaryTemp((HighRange - 32)*(5.0/9.0));
						break;

					case TemperatureUnit.Kelvin:
						// Kelvin to Celsius: 373.15 gives 100.
						_palette.Settings.TempRange.SetLowBoundaryTemp(LowRange - 273.15f);
						_palette.Settings.TempRange.SetHighBoundaryTemp(HighRange - 273.15f);
						break;
				}
			}
		}


		public override int GetFrameCount()
		{
		    return _processedFrames;
		}

	    /// <summary>
	    /// A snapshot of the IR backlog; the event thread and the processing thread keep changing
	    /// it.
	    /// </summary>
	    public int GetQCount()
	    {
	        return _queuedUpFrames.Count;
	    }

	    /// <summary>
	    /// Builds the nested dictionary passed to PhantomStreamingDataSource_Image.Load: camera
	    /// info and calibration at the top, image info under Images/Main, and empty Standard and
	    /// UserDefined marker groups. The visible metadata assumes a 640x480 visible image.
	    /// </summary>
	    private SuperDictionary CreateOnlineSourceData(IRDataFrame_Phantom sampleFrame)
		{
			var sdata = new SuperDictionary();

			// create camera information data
			var cameraInformationData = getCameraInformation(sampleFrame.IrbIRHeader);

			// create image information data
			var imageInformationData = getImageInformation(sampleFrame.IrbIRHeader);

			// create calibration data
			var calibrationData = getCalibrationData(sampleFrame.IrbIRHeader);

			// create image metadata
			var vlImageInfo = new VC_IRB_VIS_HEADER {visHeight = 480, visWidth = 640};
			// Left empty, so getImageMetadata finds no [Merge] section and keeps unit scaling.
			var definitions = new Dictionary<string, Dictionary<string, string>>();
			var imageMetadata = getImageMetadata(sampleFrame.IrbIRHeader, vlImageInfo, definitions);

			// data results
			var standardData = new SuperDictionary();
			var userDefinedData = new SuperDictionary();

			sdata.Add("CameraInfo.gpbenc", cameraInformationData);
			sdata.Add("CalibrationData.gpbenc", calibrationData);

			var mainData = new SuperDictionary();
			mainData.Add("IRImageInfo.gpbenc", imageInformationData);
			mainData.Add("VLImageInfo.gpbenc", imageMetadata);

			var imagesData = new SuperDictionary {{"Main", mainData}};

			sdata.Add("Images", imagesData);

			var markersData = new SuperDictionary {{"Standard", standardData}, {"UserDefined", userDefinedData}};
			sdata.Add("Markers", markersData);

			return sdata;
		}

		/// <summary>
		/// Describes a single calibration range, index 0, from the header's Tmin/Tmax in Kelvin,
		/// dated today. Returns null if building it throws.
		/// </summary>
		private CALIBRATION_DATA_VGPB getCalibrationData(VC_IRB_IRDATA_HEADER irHeader)
		{
			try
			{
				var calibrationData = new CALIBRATION_DATA_VGPB();

				calibrationData.cameraCalibrationDate = new CALIBRATION_DATE();
				calibrationData.cameraCalibrationDate.calibrationYear4Digits = DateTime.Now.Year;
				calibrationData.cameraCalibrationDate.calibrationMonth = DateTime.Now.Month;
				calibrationData.cameraCalibrationDate.calibrationDay = DateTime.Now.Day;
				calibrationData.cameraCalibrationDate.calibrationRun = 1;

				var caldata = new CALIBRATION_RANGE_INFO_VGPB();
				caldata.calRangeIndex = 0;
				caldata.maxCalRangeIndex = 0;
				// Example: Tmin 253.15 K gives −20 °C.
				caldata.calRangeMinTempC = (float)TemperatureMath.ConvertTemperatureUnits(irHeader.Tmin, TemperatureUnit.Kelvin, TemperatureUnit.Celsius);
				caldata.calRangeMaxTempC = (float)TemperatureMath.ConvertTemperatureUnits(irHeader.Tmax, TemperatureUnit.Kelvin, TemperatureUnit.Celsius);
				caldata.minDisplayableTempC = caldata.calRangeMinTempC;
				// The displayable minimum is never above 0 °C: a range starting at 100 °C can
				// still display from 0, while −20 stays −20.
				if (caldata.calRangeMinTempC > 0) caldata.minDisplayableTempC = 0;
				caldata.maxDisplayableTempC = caldata.calRangeMaxTempC;
				caldata.minManualPaletteSpanDegreesC = 0.01f;
				caldata.minAutoPaletteSpanDegreesC = 1.0f;

				// One linear inverse curve spanning 0 °C to the range maximum.
				var geminiUInverseCurveDescriptor = new GEMINI_UINVERSE_CURVE_DESCRIPTOR_VGPB();
				geminiUInverseCurveDescriptor.startTempC = 0.0f;
				geminiUInverseCurveDescriptor.endTempC = caldata.calRangeMaxTempC;
				geminiUInverseCurveDescriptor.U0 = 0.0f;
				geminiUInverseCurveDescriptor.U1 = 0.1f;
				geminiUInverseCurveDescriptor.U2 = 0.0f;

				caldata.geminiUInverseCurves.Add(geminiUInverseCurveDescriptor);

				calibrationData.calRangesInfo.Add((CALIBRATION_RANGE_INFO_VGPB)caldata);

				return calibrationData;
			}
			catch
			{
			}

			return null;
		}

		/// <summary>
		/// Camera info comes from the header alone, and the model fields depend only on the image
		/// width.
		/// </summary>
		private THERMAL_IMAGER_INFO_DATA_GPB getCameraInformation(VC_IRB_IRDATA_HEADER irHeader)
		{
			try
			{
				THERMAL_IMAGER_INFO_DATA_GPB imageInfoData = null;
				var cameraName = irHeader.CameraName;
				var lensName = irHeader.LensName;
				var lensSpec = irHeader.LensSpec;
				var lensSerialNumber = irHeader.LensSerialNumber;

				imageInfoData = new THERMAL_IMAGER_INFO_DATA_GPB();
				imageInfoData.companyName32Chars = "Selmetra";
				imageInfoData.irEngineSerialNumber32Chars = irHeader.LensSerialNumber;
				imageInfoData.cameraFamily = TI_FAMILY.TI_FAMILY_PHANTOM;
				string modelstring = "Selmetra Expert Series Camera";
				// Widths 1024 and 2048 map to model 1024; every other width, listed or not, maps
				// to 660.
				switch (irHeader.ImgWidth)
				{
					case 1024:
					case 2048:
						imageInfoData.cameraModelNumber = 1024;
						modelstring = "Selmetra TiX1000";
						break;
					case 640:
					case 1280:
					default:
						imageInfoData.cameraModelNumber = 660;
						modelstring = "Selmetra TiX620/TiX640/TiX660";
						break;
				}
				imageInfoData.cameraCapabilityFlags = 0;
				imageInfoData.cameraSerialNumber32Chars = modelstring + ", " + irHeader.LensSerialNumber;
				imageInfoData.modelName32Chars = modelstring;
				imageInfoData.endUserPresentationWidth = 960;
				imageInfoData.endUserPresentationHeight = 720;
				imageInfoData.thermalImagerEndianness = ENCODING_ENDIANNESS.T_ENCODING_LITTLE_ENDIAN;
				imageInfoData.thermalImagerThumbnailWidth = 64;
				imageInfoData.thermalImagerThumbnailHeight = 64;
				imageInfoData.thermalImagerThumbnailFormat = THUMBNAIL_DATA_FORMAT.THUMBNAIL_DATA_FORMAT_JPEG;
				imageInfoData.irSensorHeight = irHeader.ImgHeight;
				imageInfoData.irSensorWidth = irHeader.ImgWidth;
				imageInfoData.minimumCenterBoxWidth = 10;
				imageInfoData.minimumCenterBoxHeight = 10;
				// Integer division comes first: width 640 gives 640/4*3 = 480, and height 480
				// gives 360.
				imageInfoData.maximumCenterBoxWidth = imageInfoData.irSensorWidth/4*3;
				imageInfoData.maximumCenterBoxHeight = imageInfoData.irSensorHeight/4*3;
				imageInfoData.centerPointPixelIndex = -1;
				imageInfoData.numCenterPointPixels = -1;

				imageInfoData.cameraCalibrationDate = new CALIBRATION_DATE();
				imageInfoData.cameraCalibrationDate.calibrationYear4Digits = -1;
				imageInfoData.cameraCalibrationDate.calibrationMonth = -1;
				imageInfoData.cameraCalibrationDate.calibrationDay = -1;
				imageInfoData.cameraCalibrationDate.calibrationRun = -1;

				imageInfoData.softwareVersion = new VERSION_DATA_VGPB();
				imageInfoData.softwareVersion.versionMajor = 1;
				imageInfoData.softwareVersion.versionMid = 0;
				imageInfoData.softwareVersion.versionMin = 0;
				imageInfoData.vlSensorHeight = 480;
				imageInfoData.vlSensorWidth = 640;

				return imageInfoData;
			}
			catch
			{
			}

			return null;
		}

		/// <summary>
		/// Builds per-image information from a frame header, converting the header's Kelvin
		/// temperatures to Celsius. With onSaveRecording set, the palette scheme is the one
		/// currently selected instead of the one in the header.
		/// </summary>
		private THERMAL_IMAGE_INFO_DATA_VGPB getImageInformation(VC_IRB_IRDATA_HEADER irHeader, bool onSaveRecording = false)
		{
			try
			{
				var imageInfoData = new THERMAL_IMAGE_INFO_DATA_VGPB();
				imageInfoData.frameIndex = 0;
				imageInfoData.calRangeIndex = 0;
				imageInfoData.imageDateTime = new THERMAL_IMAGE_DATE_TIME();

				// ImgTime holds whole days since the epoch above plus a fraction of a day.
				// Example: 2.25 adds 2 days, then 0.25 × 86,400,000 = 21,600,000 ms, which is
				// 06:00.
				var t_delphi = irHeader.ImgTime;
				var d_delphi = new DateTime(1899, 12, 30);
				var tempDate = d_delphi.AddDays((int)t_delphi);
				t_delphi -= (int)t_delphi;
				t_delphi *= 24*60*60*1000;
				var tempTime = tempDate.AddMilliseconds(t_delphi);

				imageInfoData.imageDateTime.year4Digits = tempTime.Year;
				imageInfoData.imageDateTime.month = tempTime.Month;
				imageInfoData.imageDateTime.day = tempTime.Day;
				// The header's separate millisecond field is added on top of the time of day.
				imageInfoData.imageDateTime.millisecondsSinceStartOfTheDay = (int)tempTime.TimeOfDay.TotalMilliseconds + (int)irHeader.ImgMilliTime;

				imageInfoData.irDataWidth = irHeader.ImgWidth;
				imageInfoData.irDataHeight = irHeader.ImgHeight;
				imageInfoData.numHeaderRows = 0;
				imageInfoData.numFooterRows = 0;
				imageInfoData.irDataFormat = IR_DATA_FORMAT.IR_DATA_FORMAT_TOP_DOWN_FIXEDPOINTTEMPERATURE;
				imageInfoData.irScaleFactor = 100;
				imageInfoData.capturedEmissivity = irHeader.Emissivity;
				imageInfoData.capturedBackgroundTempC = (float)irHeader.AmbTemp - 273.15f;
				imageInfoData.capturedTransmissionFactor = (float)irHeader.TauP;

				imageInfoData.basicPresentationFlags = new THERMAL_IMAGE_BASIC_PRESENTATION_FLAGS_VGPB();
				imageInfoData.basicPresentationFlags.presentationTempUnits = TEMP_UNIT.CELSIUS;
				imageInfoData.basicPresentationFlags.showRadiometricAnnotations = true;
				imageInfoData.basicPresentationFlags.irAlphaLevel = 255;
				imageInfoData.basicPresentationFlags.pipMode = 0;

				imageInfoData.irPaletteSetup = new IR_PALETTE_DATA_VGPB();
				imageInfoData.irPaletteSetup.paletteSize = 256;
				imageInfoData.irPaletteSetup.paletteScaleMode = PaletteScaleMode.PSM_AUTO;
				imageInfoData.irPaletteSetup.paletteSaturationColorsChoice = PaletteSaturationColorChoice.PSCC_OFF;
				imageInfoData.irPaletteSetup.ultraContrastMode = PaletteModeType.LINEAR;

				// Palette bounds are Level ± Span/2 in Kelvin. Example: Level 300 and Span 20 give
				// 290 K and 310 K, which are 16.85 °C and 36.85 °C.
				var paletteRangeMin = irHeader.Level - irHeader.Span/2.0f;
				var paletteRangeMax = irHeader.Level + irHeader.Span/2.0f;

				if (paletteRangeMin != double.NaN) imageInfoData.irPaletteSetup.paletteRangeMinTempC = (float)paletteRangeMin - 273.15f;
				else imageInfoData.irPaletteSetup.paletteRangeMinTempC = 0.0f;

				if (paletteRangeMin != double.NaN) imageInfoData.irPaletteSetup.paletteRangeMaxTempC = (float)paletteRangeMax - 273.15f;
				else imageInfoData.irPaletteSetup.paletteRangeMaxTempC = 0.0f;

				var schemeID = PaletteSchemes.PALSCHEME_GRAYSCALE;
				// Maps the header's palette index to a scheme. Index 4 also turns on red/blue
				// saturation colors, and any index outside 0–11 gets the same scheme as 0.
				switch (irHeader.Palette)
				{
					case 0:
						schemeID = PaletteSchemes.PALSCHEME_PHANTOM_VVARIO;
						break;

					case 1:
						schemeID = PaletteSchemes.PALSCHEME_PHANTOM_VBW;
						break;

					case 2:
						schemeID = PaletteSchemes.PALSCHEME_PHANTOM_VIRON;
						break;

					case 3:
						schemeID = PaletteSchemes.PALSCHEME_PHANTOM_BLRED;
						break;

					case 4:
						schemeID = PaletteSchemes.PALSCHEME_PHANTOM_VBW;
						imageInfoData.irPaletteSetup.paletteSaturationColorsChoice = PaletteSaturationColorChoice.PSCC_REDBLUE;
						break;

					case 5:
						schemeID = PaletteSchemes.PALSCHEME_PHANTOM_RAINBOW;
						break;

					case 6:
						schemeID = PaletteSchemes.PALSCHEME_PHANTOM_STUF10;
						break;

					case 7:
						schemeID = PaletteSchemes.PALSCHEME_PHANTOM_BKRED;
						break;

					case 8:
						schemeID = PaletteSchemes.PALSCHEME_PHANTOM_FIRE;
						break;

					case 9:
						schemeID = PaletteSchemes.PALSCHEME_PHANTOM_MENTHOL;
						break;

					case 10:
						schemeID = PaletteSchemes.PALSCHEME_PHANTOM_SEPIA;
						break;

					case 11:
						schemeID = PaletteSchemes.PALSCHEME_PHANTOM_SWVARIO;
						break;

					default:
						schemeID = PaletteSchemes.PALSCHEME_PHANTOM_VVARIO;
						break;
				}

				imageInfoData.irPaletteSetup.paletteScheme = schemeID;
				if (onSaveRecording) imageInfoData.irPaletteSetup.paletteScheme = Palette.PaletteScheme; //need to set to the current Palette as it is not rendered on dataframe.

				imageInfoData.irPaletteSetup.tempAlarmMode = TEMP_ALARM_MODE.TEMP_ALARM_DISABLED;
				imageInfoData.irPaletteSetup.tempAlarmRangeMinTempC = 0.0f;
				imageInfoData.irPaletteSetup.tempAlarmRangeMaxTempC = 0.0f;

				if (irHeader.ObjDistance != double.NaN)
				{
					imageInfoData.distanceReading = new DISTANCE_READING();
					// Scaled by 1000 to fill the millimetre field.
					imageInfoData.distanceReading.distanceInMillimeters = 1000.0f * irHeader.ObjDistance;
				}

				if (imageInfoData.humidityAdjustment == null && imageInfoData.humidityAdjustment == null)
				{
					imageInfoData.humidityAdjustment = new HUMIDITY_ADJUSTMENT();
					imageInfoData.humidityAdjustment.humidityAdjustment = 0.0;
				}

				imageInfoData.airTemperatureAdjustment = new AIR_TEMPERATURE_ADJUSTMENT();
				imageInfoData.airTemperatureAdjustment.airTemperatureAdjustment = irHeader.PathTemp - 273.15f;

				return imageInfoData;
			}
			catch
			{
			}

			return null;
		}

		/// <summary>
		/// Visible-image metadata: the visible size comes from visHeader, the field-of-view size
		/// from the IR header, and the full-screen window is scaled by the BMP factors. Both
		/// callers pass empty definitions, so the scales stay 1.0 and a 640x480 visible image gives
		/// a 640x480 window.
		/// </summary>
		private VL_IMAGE_METADATA_VGPB getImageMetadata(VC_IRB_IRDATA_HEADER irHeader, VC_IRB_VIS_HEADER visHeader, Dictionary<string, Dictionary<string, string>> definitions)
		{
			try
			{
				// retrieve scaling values
				var irScaleX = 1.0;
				var irScaleY = 1.0;
				var BMPScaleX = 1.0;
				var BMPScaleY = 1.0;
				var irOffsetX = 0.0;
				var irOffsetY = 0.0;
				var BMPOffsetX = 0.0;
				var BMPOffsetY = 0.0;
				if (IsFusionMergeSupported(definitions))
				{
					GetScalingParams(definitions, out irScaleX, out irScaleY, out BMPScaleX, out BMPScaleY,
						out irOffsetX, out irOffsetY, out BMPOffsetX, out BMPOffsetY);
				}

				var imageMetadata = new VL_IMAGE_METADATA_VGPB();
				var fusionScaledWidth = (int)(visHeader.visWidth * BMPScaleX);
				var fusionScaledHeight = (int)(visHeader.visHeight * BMPScaleY);

				imageMetadata.vlDataWidth = (int)visHeader.visWidth;                        // visible data properties
				imageMetadata.vlDataHeight = (int)visHeader.visHeight;                      // visible data properties
				imageMetadata.fovImageWidth = irHeader.ImgWidth;                            // IR data properties
				imageMetadata.fovImageHeight = irHeader.ImgHeight;                          // IR data properties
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
				imageMetadata.fsModeFOVWindowWidth = fusionScaledWidth;
				imageMetadata.fsModeFOVWindowHeight = fusionScaledHeight;


				return imageMetadata;
			}
			catch
			{
			}

			return null;
		}

		/// <summary>
		/// True only when a [Merge] section exists and both Enable and Activ parse as true.
		/// bool.TryParse accepts "true" in any letter case but not "1", and a missing key counts as
		/// false.
		/// </summary>
		private bool IsFusionMergeSupported(Dictionary<string, Dictionary<string, string>> definitions)
		{
			var supported = false;

			Dictionary<string, string> data = null;
			if (definitions.TryGetValue("[Merge]", out data) && data != null)
			{
				var enable = string.Empty;
				var active = string.Empty;
				data.TryGetValue("Enable", out enable);
				data.TryGetValue("Activ", out active);

				var enabled = false;
				var activ = false;
				bool.TryParse(enable, out enabled);
				bool.TryParse(active, out activ);

				if (enabled && activ) supported = true;
			}
			return supported;
		}

		/// <summary>
		/// Reads scale and offset overrides from the [Merge] section and leaves each missing key at
		/// its identity default. double.Parse uses the current culture and throws on text it cannot
		/// parse. The result is true on every return.
		/// </summary>
		private bool GetScalingParams(Dictionary<string, Dictionary<string, string>> definitions,
			out double irScaleX, out double irScaleY, out double BMPScaleX, out double BMPScaleY, out double irOffsetX, out double irOffsetY, out double BMPOffsetX, out double BMPOffsetY)
		{
			// by default we apply no scaling at all
			bool scaling = true;
			Dictionary<string, string> data = null;
			irScaleX = 1.0;
			irScaleY = 1.0;
			BMPScaleX = 1.0;
			BMPScaleY = 1.0;
			irOffsetX = 0.0;
			irOffsetY = 0.0;
			BMPOffsetX = 0.0;
			BMPOffsetY = 0.0;

			if (definitions.TryGetValue("[Merge]", out data) && data != null)
			{
				var value = string.Empty;
				if (data.TryGetValue("IR_Scale_X", out value)) irScaleX = double.Parse(value);
				if (data.TryGetValue("IR_Scale_Y", out value)) irScaleY = double.Parse(value);
				if (data.TryGetValue("BMP_Scale_X", out value)) BMPScaleX = double.Parse(value);
				if (data.TryGetValue("BMP_Scale_Y", out value)) BMPScaleY = double.Parse(value);
				if (data.TryGetValue("IR_Offset_X", out value)) irOffsetX = double.Parse(value);
				if (data.TryGetValue("IR_Offset_Y", out value)) irOffsetY = double.Parse(value);
				if (data.TryGetValue("BMP_Offset_X", out value)) BMPOffsetX = double.Parse(value);
				if (data.TryGetValue("BMP_Offset_Y", out value)) BMPOffsetY = double.Parse(value);
			}

			return scaling;
		}

		/// <summary>
		/// Caches the engine's energy-to-Celsius table with its energy bounds, keyed by crcValue;
		/// -1 bounds mean nothing is cached. Example: two calls with key 7 compute the table once,
		/// and a later call with key 9 clears it, recomputes it and stores 9.
		/// </summary>
		private float[] GetCachedEnergyToTempTable(ushort crcValue, out int minEnergyValue, out int maxEnergyValue)
		{
			if (crcValue != _crcValue)
			{
				_energyToTempTable = null;
				_minEnergyValue = -1;
				_maxEnergyValue = -1;
			}

			var table = _energyToTempTable;
			if (table == null)
			{
				int minEnergy, maxEnergy;
				table = _temperatureSource.GetEnergyToCelsiusTemperatureTable(-1, null, out minEnergy, out maxEnergy);
				_energyToTempTable = table;
				_minEnergyValue = minEnergy;
				_maxEnergyValue = maxEnergy;
				_crcValue = crcValue;
			}

			minEnergyValue = _minEnergyValue;
			maxEnergyValue = _maxEnergyValue;

			return table;
		}

		/// <summary>
		/// Creates the save folder if needed, returning an empty string if that fails, then counts
		/// up from 1 until no file starts with prefix_NNNN. Example: with Run_0001.is3 and
		/// Run_0002_001.is3 present, prefix Run yields Run_0003, because the wildcard also matches
		/// continuous-mode names.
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

			var counter = 1;
			var filename = string.Empty;

			do
			{
				filename = _recordingSettings.FilePrefix + "_" + counter.ToString("0000");
				counter++;
			} while (Directory.GetFiles(_recordingSettings.SaveLocation, filename + "*").Count() > 0);

			return filename;
		}

		/// <summary>
		/// The base name is chosen once per continuous session, and each call appends the next
		/// three-digit index, e.g. Run_0003_001 and then Run_0003_002.
		/// </summary>
		private string GetNextContinuousFileName()
		{
			if (String.IsNullOrEmpty(_continousRecordingFile))
			{
				_continousRecordingFile = GetNextSaveFilename();
			}
			return _continousRecordingFile + "_" + (++_continuousRecordingIndex).ToString("000");
		}

		/// <summary>
		/// Serializes camera, image, calibration and visible metadata from the newest IR frame with
		/// protobuf-net, dating the image at the recording start. Returns null before any frame has
		/// arrived. StopRecording must call it before it resets _startRecordingTime.
		/// </summary>
		private byte[] GetAttachmentsData()
		{
			byte[] attachmentsData = null;

			if (_savedPhantomIRFrame != null)
			{
				//Create Attachments
				var attachmentData = new ATTACHMENT_DATA_VGPB();
				attachmentData.cameraInfo = getCameraInformation(_savedPhantomIRFrame.IrbIRHeader);
				attachmentData.imageInfo = getImageInformation(_savedPhantomIRFrame.IrbIRHeader, true);
				attachmentData.imageInfo.imageDateTime.year4Digits = _startRecordingTime.Year;
				attachmentData.imageInfo.imageDateTime.month = _startRecordingTime.Month;
				attachmentData.imageInfo.imageDateTime.day = _startRecordingTime.Day;
				attachmentData.imageInfo.imageDateTime.millisecondsSinceStartOfTheDay = (int)_startRecordingTime.TimeOfDay.TotalMilliseconds;

				attachmentData.calibrationData = getCalibrationData(_savedPhantomIRFrame.IrbIRHeader);

				var vlImageInfo = new VC_IRB_VIS_HEADER { visHeight = 480, visWidth = 640 };
				var definitions = new Dictionary<string, Dictionary<string, string>>();
				attachmentData.vlImageMetadata = getImageMetadata(_savedPhantomIRFrame.IrbIRHeader, vlImageInfo, definitions);

				using (var ms = new MemoryStream())
				{
					ProtoBuf.Serializer.NonGeneric.Serialize(ms, attachmentData);
					attachmentsData = ms.ToArray();
				}
			}

			return attachmentsData;
		}

		private bool MovieSizeLimitExceeded(long bytesAlreadyWritten)
		{
			// Strictly greater: exactly 3,000,000,000 bytes is still within the limit.
			if (bytesAlreadyWritten > MAXIMUM_IS3_RECORDING_FILESIZE)
			{
				return true;
			}
			return false;
		}

		/// <summary>
		/// Whole Kelvin values get 0.15 added, e.g. 273 becomes 273.15, while 273.5 is left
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

		/// <summary>
		/// Clears any pending stop, stores the settings, creates the recorder once and reuses it,
		/// and opens a new .is3 file if none is open; a call while recording only replaces the
		/// settings. Frames are written only by the processing thread, from the movie start time
		/// on.
		/// </summary>
		public void StartRecording(RecordingSettings recordingSettings)
		{
			_shouldStop = false;
			_recordingSettings = recordingSettings;

			var visibleWidth = 640;
			var visibleHeight = 480;
			var visibleSubWindowWidth = 640;
			var visibleSubWindowHeight = 480;

			if (_videoRecorder == null)
			{
				_videoRecorder = new VideoRecorder(true, true, false, true,
					visibleWidth, visibleHeight,
					visibleSubWindowWidth, visibleSubWindowHeight,
					CompressionScheme.None, 1, 0.0, 16);
			}

			if (!_videoRecorder.IsRecording)
			{
				// start capturing
				var filename = _recordingSettings.RecordContinuously ? GetNextContinuousFileName() : GetNextSaveFilename();
				var fullfilename = Path.Combine(_recordingSettings.SaveLocation, filename + ".is3");

				if (_temporaryVLData == null)
				{
					try
					{
						var directory = Path.GetDirectoryName(System.Reflection.Assembly.GetEntryAssembly().Location);
						_temporaryVLData = File.ReadAllBytes(directory + "\\TemporaryVisualLightData.BIN");
					}
					catch
					{
					}
				}
				_videoRecordingFileName = fullfilename;

				// In continuous mode the movie starts at the last frame time recorded when a
				// previous file ended, if there is one; otherwise it starts now.
				if (_lastFrameDateTime != DateTime.MinValue && _recordingSettings.RecordContinuously)
				{
					_videoRecorder.StartRecording(fullfilename, _lastFrameDateTime);
				}
				else
				{
					_videoRecorder.StartRecording(fullfilename, DateTime.Now);
				}
			}
		}

		/// <summary>
		/// Only requests a stop. The processing thread closes the file when it next handles a frame
		/// at or after the movie start, so the file stays open until then.
		/// </summary>
		public void StopRecording()
		{
			_shouldStop = true;
		}

		/// <summary>
		/// Finalizes the open file in the order stop, attachments, close, then clears the start
		/// time so IsRecording turns false. A user stop resets the continuous numbering; an
		/// automatic stop in continuous mode opens the next file with the same settings.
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

				if (isStoppedByUser)
				{
					_continuousRecordingIndex = 0;
					_continousRecordingFile = null;
				}

				if (!isStoppedByUser && _recordingSettings.RecordContinuously)
				{
					StartRecording(_recordingSettings);
				}
			}
		}

		public void StartSequencing(SequenceSettings sequenceSettings)
		{
			_stopSequencing = false;
            // Runs Sequencing on a worker task and returns at once.
            Task.Factory.StartNew(() => Sequencing(sequenceSettings));
		}

		/// <summary>
		/// As an async void method, it loops until the stop flag is set or AutoStopLength elapses,
		/// starting one SaveIs2 task every Interval ms without waiting for it. counter is captured,
		/// so each save reads and increments it when its task runs, giving names prefix_1, prefix_2
		/// and so on.
		/// </summary>
		private async void Sequencing(SequenceSettings sequenceSettings)
		{
			IsSequencing = true;

			var finalTime = DateTime.Now.AddMilliseconds(sequenceSettings.AutoStopLength);
			var counter = 1;

			while (!_stopSequencing && DateTime.Compare(DateTime.Now, finalTime) < 0)
			{
				Task.Factory.StartNew(() => SaveIs2(sequenceSettings.SaveLocation + "\\" + sequenceSettings.FilePrefix + "_" + counter++));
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
		/// Saves the newest IR frame as a zip-based thermal file. It sets the frame header's
		/// palette to the on-screen palette, writes the frame as .IRB to a temporary path, then
		/// imports it and saves it to fileName. Returns without saving when no IR frame exists.
		/// </summary>
		private void SaveIs2(String fileName, IDebuggingLogger log = null, bool showProgressBar = false)
		{
			IRDataFrame irFrame = SavedIRDataFrame;
			VisibleDataFrame visFrame = SavedVisibleDataFrame;

			var phantomFrame = irFrame as IRDataFrame_Phantom;
			if (phantomFrame == null) return;

			var currentPalette = Palette.PaletteScheme; // make sure to save the palette as it shows up on the main GUI.
			var header = phantomFrame.IrbIRHeader;
			header.Palette = PhantomWrapper.OpenAccessPaletteToPhantomPalette(currentPalette);
			phantomFrame.IrbIRHeader = header;

			// Path.GetTempFileName creates an empty file; it is deleted because the export uses
			// that name with .IRB appended.
			var temporarilyExportedFilePath = Path.GetTempFileName();
			var temporarilyExportedFile = TemporaryFileProxy.New(temporarilyExportedFilePath + ".IRB");
			try { File.Delete(temporarilyExportedFilePath); }
			catch { }

			phantomFrame.WriteToFile(temporarilyExportedFile.Filename, null);

			var newThermalFilepath = fileName;
			var newThermalFileData = ZipFileLoader.ImportIRBFile_static(temporarilyExportedFile.Filename, ref newThermalFilepath, log, showProgressBar);
			ZipFileLoader.SaveToZip(newThermalFilepath, newThermalFileData, log, showProgressBar);

			temporarilyExportedFile.ReleaseReference();
			temporarilyExportedFile.Dispose();
			temporarilyExportedFile = null;
		}

		/// <summary>
		/// Sets the halt flag first, then stops streaming and frees stored frames, queued frames
		/// and the frame classes' shared memory. An open recording is closed without attachments
		/// and its file deleted. Finally the engine is closed and a collection forced.
		/// </summary>
		public override void Dispose()
		{
			_processingHaltRequested = true;
			
			if (_engine.IsStreaming)
			{
				_engine.IRImageReceived -= _listener_IRImageReceived;
                _engine.VisibleImageReceived -= _listener_VisibleImageReceived;
                
                _engine.StopStreaming();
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
					IRDataFrame_Phantom val = null;

					_queuedUpFrames.TryDequeue(out val);

					val = null;
				}
			}

			IRDataFrame_Phantom.FreeAllocatedMemory();

			if (_queuedUpFrames_Visible != null)
			{
				while (!_queuedUpFrames_Visible.IsEmpty)
				{
					VisibleDataFrame_Phantom val = null;

					_queuedUpFrames_Visible.TryDequeue(out val);

					val = null;
				}
			}

			VisibleDataFrame_Phantom.FreeAllocatedMemory();


			if (_videoRecorder != null)
			{
				if (_videoRecorder.IsRecording)
				{
					_videoRecorder.StopRecording(DateTime.Now);
					_videoRecorder.CloseMatroskaFile();

					_startRecordingTime = DateTime.MinValue;

					// The unfinished recording file is removed rather than kept.
					if (!string.IsNullOrEmpty(_videoRecordingFileName) && File.Exists(_videoRecordingFileName)) File.Delete(_videoRecordingFileName);
				}

				_videoRecorder = null;
			}

			if (_temperatureSource != null)
			{
				_temperatureSource = null;
			}

			if (_savedPhantomIRFrame != null)
			{
				_savedPhantomIRFrame.Dispose();
				_savedPhantomIRFrame = null;
			}

			if (_engine != null)
			{
				_engine.Close();
			}

			// Collects generation 0, then GetTotalMemory(true) runs a full collection before it
			// returns.
			GC.Collect(0, GCCollectionMode.Forced);
			GC.GetTotalMemory(true);
		}
	}

	#endregion Class: PhantomImageSource
}
