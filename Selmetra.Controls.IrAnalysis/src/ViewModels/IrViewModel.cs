/*
 * Connects one IR image source to the analysis window. The source's markers are wrapped in
 * MarkerViewModel objects, and each one gets a MarkerControl and chart series; two
 * CollectionChanged handlers keep the view-model list and the source's marker list mirrored in
 * both directions. Movie commands drive IrMovieControl and then set CurrentPlayState, whose setter
 * recomputes the movie button flags through setMovieButtons. Capture, recording, sequencing and
 * save commands branch on the concrete source type (Isi, Streaming or Phantom) and write dialog
 * choices into ISettings. The static MarkerAdded subscriptions made in the constructor stay in
 * place until UnregisterListeners is called.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Media;
using Selmetra.Controls.IrAnalysis.Controls;
using Selmetra.Controls.IrAnalysis.Models;
using Selmetra.Controls.IrAnalysis.Models.Markers;
using Selmetra.Controls.IrAnalysis.Mvvm;
using Selmetra.Thermography.IRAccess;
using Selmetra.Thermography.IRAccess.Language;
using Selmetra.Thermography.IRAccess.OAImageImplementation;
using Selmetra.Thermography.IRAccess.Phantom;
using Selmetra.Thermography.IRAccess.ProtocolBuffers;
using Selmetra.Thermography.IRAccess.Streaming;
using Selmetra.Thermography.IRAccess.Utilities;
using Selmetra.Thermography.SmartView.Base.Settings;
using Selmetra.Thermography.SmartView.Components;
using SciChart.Charting.Visuals.RenderableSeries;
using Xceed.Wpf.Toolkit.Zoombox;
using Marker = Selmetra.Controls.IrAnalysis.Models.Markers.Marker;
using Palette = Selmetra.Controls.IrAnalysis.Models.Palette;
using TemperatureAlarm = Selmetra.Controls.IrAnalysis.Models.TemperatureAlarm;

namespace Selmetra.Controls.IrAnalysis.ViewModels
{
	/// <summary>
	/// View model behind the IR analysis window: owns the marker view models, their on-image
	/// controls and graph series, the movie button states, and the capture, recording and save
	/// commands for whichever IrImageSource it was built with.
	/// </summary>
	public class IrViewModel : PropertyChangedBase
	{
		/// <summary>
		/// Each value selects a fixed set of button and flag states in setMovieButtons, and the
		/// CurrentPlayState setter is the only caller of that method in this class.
		/// </summary>
		public enum moviePlayState
		{
			playing,
			//play button
			pausedBeginning,
			//play false || first frame || start over
			pausedMiddle,
			//play( false ) = > true, step backward/forward, fast backward/forward
			pausedEnd,
			//play false || last frame
			seeking,
			//time slider drag, seek
			unplayable,
			//no frames to play
			streaming,
			//streaming mode
			recording,
			//recording mode
		}

		/// <summary>
		/// Backing store for several persisted preferences: temperature unit, graph background, and
		/// the video and sequence save options that the dialogs write back.
		/// </summary>
		private ISettings _settings;
		private IrImageSource _imageSource;
		/// <summary>
		/// Set to true while an adjacent video is being loaded after the end of an ISI video; the
		/// load callbacks set it back to false.
		/// </summary>
		private bool _isLoadingVideo;
		private MarkerViewModel _selectedMarker;

		private string _captureImageLocation = string.Empty;
		/// <summary>
		/// Starts true, but the public getter also requires the source to support multi-sharp
		/// capture, so the button can still read false.
		/// </summary>
		private bool _btnCaptureMultiSharpImageEnabled = true;

		private bool _btnAutoCaptureEnabled = true;

		//button states on the movie control
		private RecordingSettings _movieRecordingSettings;

		private SequenceSettings _sequenceRecordingSettings;
		private bool _isRecording;
		private bool _isSequencing;
		/// <summary>
		/// This flag and the button flags below are mostly written by setMovieButtons, so their
		/// start values matter only until the constructor sets the first play state.
		/// </summary>
		private bool _isFirstFrameLoaded = false;
		private bool _isPlayBack = false;
		private bool _playChecked = false;
		private bool _btnCaptureImageEnabled = false;
		private bool _btnFastBackwardEnabled = false;
		private bool _btnStepBackwardEnabled = false;
		private bool _btnPlayEnabled = false;
		private bool _btnStepForwardEnabled = false;
		private bool _btnFastForwardEnabled = false;
		private bool _isCalibrationRangeChanged = false;
		private bool _isSubwindowModeChanged = false;
		private bool _isImageSourceImageChanged = false;
		private int _graphMinTemperatureRange;
		private int _graphMaxTemperatureRange;
		private bool _graphAutoTemperatureRange;
		/// <summary>
		/// Only the CurrentPlayState setter writes this field, so a state change always passes
		/// through setMovieButtons.
		/// </summary>
		private moviePlayState currentPlayState;
		/// <summary>
		/// Created lazily on the first capture and then kept, so its InitialDirectory and last
		/// FileName carry over between captures.
		/// </summary>
		private Microsoft.Win32.SaveFileDialog _exportIS2Dialog;
		/// <summary>
		/// Records whether playback was running when a time-slider drag began, so OnDragCompleted
		/// knows whether to resume.
		/// </summary>
		private bool _wasPlaying;

		public IrMovieControl IrMovieControl { get; set; }

		/// <summary>
		/// The setter raises no change notification and is private, so the source is fixed for the
		/// lifetime of this view model once the constructor assigns it.
		/// </summary>
		public IrImageSource ImageSource
		{
			get { return _imageSource; }
			private set {
				if (value != _imageSource)
				{
					_imageSource = value;
				}
			}
		}

		public bool IsLoadingVideo
		{
			get { return _isLoadingVideo; }
			set {
				if (value != _isLoadingVideo)
				{
					_isLoadingVideo = value;

					RaisePropertyChanged("IsLoadingVideo");
				}
			}
		}

		/// <summary>
		/// These pass-through lists read from _imageSource on each access, so they need the
		/// constructor to have run first.
		/// </summary>
		public IEnumerable<Palette> Palettes => _imageSource.Palettes;

		public IEnumerable<Saturation> Saturations
		{
			get { return _imageSource.Saturations; }
		}

		public IEnumerable<TemperatureAlarm> TemperatureAlarms
		{
			get { return _imageSource.TemperatureAlarms; }
		}

		public IEnumerable<StreamingMode> StreamingModes
		{
			get { return _imageSource.StreamingModes; }
		}

		/// <summary>
		/// Each material's text carries its emissivity in parentheses; the number between "(" and
		/// ")" is parsed with the current culture. For example "Water (0.96)" yields 0.96 under a
		/// culture using "." as decimal separator.
		/// </summary>
		public IEnumerable<KeyValuePair<string, double>> Materials => Emissivity.Materials.Select(x => {
			var str = x.ToString();
			// IndexOf returns -1 when a character is missing, so a text without both "(" and ")"
			// makes Substring or double.Parse throw; every material text is expected to carry its
			// emissivity in parentheses.
			var startIndex = str.IndexOf("(", StringComparison.InvariantCultureIgnoreCase) + 1;
			var lenghIndex = str.IndexOf(")", StringComparison.InvariantCultureIgnoreCase) - startIndex;
			var em = double.Parse(str.Substring(startIndex, lenghIndex), System.Globalization.CultureInfo.CurrentCulture);

			return new KeyValuePair<string, double>(str, em);
		}).ToArray();

		public System.Collections.ObjectModel.ObservableCollection<MarkerViewModel> Markers { get; private set; }

		public System.Collections.ObjectModel.ObservableCollection<MarkerControl> MarkerControls { get; private set; }

		public System.Collections.ObjectModel.ObservableCollection<IRenderableSeries> MarkerRenderableSeries { get; private set; }

		/// <summary>
		/// The switch maps the three known units; any other value falls back to Fahrenheit for the
		/// image source while the raw value is still stored in settings.
		/// </summary>
		public TemperatureUnit TempUnit
		{
			get { return _settings.TemperatureUnit; }
			set {
				var unit = TemperatureUnit.Fahrenheit;
				switch (value)
				{
					case TemperatureUnit.Celsius:
						unit = TemperatureUnit.Celsius;
						break;

					case TemperatureUnit.Fahrenheit:
						unit = TemperatureUnit.Fahrenheit;
						break;

					case TemperatureUnit.Kelvin:
						unit = TemperatureUnit.Kelvin;
						break;
				}

				// Settings keep the raw value, which the getter returns, while the image source
				// receives the mapped unit. The change event is raised even when the value has not
				// changed.
				_settings.TemperatureUnit = value;
				_imageSource.TempUnit = unit;

				RaisePropertyChanged("TempUnit");
			}
		}

		public MarkerViewModel SelectedMarker
		{
			get { return _selectedMarker; }
			// Selecting through this setter re-enters it: setting IsSelected to true runs
			// MarkerViewModel_PropertyChanged, which assigns SelectedMarker again. That nested
			// call finds the same value and does nothing.
			set {
				if (_selectedMarker != value)
				{
					_selectedMarker = value;
					// The delete command's CanExecute is refreshed only on this branch, where a
					// new, not yet selected marker becomes selected.
					if (_selectedMarker != null &&
					    !_selectedMarker.IsSelected)
					{
						_selectedMarker.IsSelected = true;
						ShowDeleteDialog.RaiseCanExecuteChanged();
					}

					RaisePropertyChanged("SelectedMarker");
				}
			}
		}

		/// <summary>
		/// Computed from SelectedMarker and never notified on its own; ForceHandSelection raises
		/// the change event so bindings re-read it.
		/// </summary>
		public bool HandSelection
		{
			get {
				if (SelectedMarker != null)
				{
					return true;
				}
				else
				{
					return false;
				}
			}
		}

		/// <summary>
		/// Plain auto-property with no change notification and no use inside this class.
		/// </summary>
		public bool IsSelecting { get; set; }

		public bool IsRecording
		{
			get { return _isRecording; }
			set {
				_isRecording = value;
				RaisePropertyChanged("IsRecording");
			}
		}

		public bool IsSequencing
		{
			get { return _isSequencing; }
			set {
				_isSequencing = value;
				RaisePropertyChanged("IsSequencing");
			}
		}

		public bool IsPlayBack
		{
			get { return _isPlayBack; }
			set {
				_isPlayBack = value;
				RaisePropertyChanged("IsPlayBack");
			}
		}

		public bool IsFirstFrameLoaded
		{
			get { return _isFirstFrameLoaded; }
			set {
				_isFirstFrameLoaded = value;
				RaisePropertyChanged("IsFirstFrameLoaded");
			}
		}

		public bool IsCalibrationRangeChanged
		{
			get { return _isCalibrationRangeChanged; }
			set {
				_isCalibrationRangeChanged = value;
				RaisePropertyChanged("IsCalibrationRangeChanged");
				RaisePropertyChanged("CalibrationRange");
			}
		}

		public bool IsSubwindowModeChanged
		{
			get { return _isSubwindowModeChanged; }
			set {
				_isSubwindowModeChanged = value;
				RaisePropertyChanged("IsSubwindowModeChanged");
			}
		}

		public bool IsImageSourceImageChanged
		{
			get { return _isImageSourceImageChanged; }
			set {
				_isImageSourceImageChanged = value;
				RaisePropertyChanged("IsImageSourceImageChanged");
			}
		}

		/// <summary>
		/// Built from settings in the constructor and passed to StartRecording. The setter raises
		/// no change event.
		/// </summary>
		public RecordingSettings MovieRecordingSettings
		{
			get { return _movieRecordingSettings; }
			set {
				if (value != _movieRecordingSettings)
				{
					_movieRecordingSettings = value;
				}
			}
		}

		public SequenceSettings SequenceRecordingSettings
		{
			get {
				return _sequenceRecordingSettings;
			}
			set {
				_sequenceRecordingSettings = value;
			}
		}

		public bool GraphAutoTemperatureRange
		{
			get { return _graphAutoTemperatureRange; }
			set {
				_graphAutoTemperatureRange = value;
				RaisePropertyChanged("GraphAutoTemperatureRange");
			}
		}

		public int GraphMinTemperatureRange
		{
			get { return _graphMinTemperatureRange; }
			set {
				_graphMinTemperatureRange = value;
				RaisePropertyChanged("GraphMinTemperatureRange");
			}
		}

		public int GraphMaxTemperatureRange
		{
			get { return _graphMaxTemperatureRange; }
			set {
				_graphMaxTemperatureRange = value;
				RaisePropertyChanged("GraphMaxTemperatureRange");
			}
		}

		/// <summary>
		/// Stored in settings as an HTML colour string; fully opaque colours round-trip as #RRGGBB.
		/// </summary>
		public Color GraphBackground
		{
			get {
				return (Color) ColorConverter.ConvertFromString(_settings.GraphBackground);
			}
			set {
				var c = value;
				// ColorTranslator.ToHtml writes only red, green and blue for a colour built with
				// FromArgb, so the alpha channel is dropped and a translucent colour reads back
				// opaque.
				System.Drawing.Color color = System.Drawing.Color.FromArgb(c.A, c.R, c.G, c.B);
				_settings.GraphBackground = System.Drawing.ColorTranslator.ToHtml(color);
				RaisePropertyChanged("GraphBackground");
			}
		}

		public bool btnCaptureImageEnabled
		{
			get { return _btnCaptureImageEnabled; }
			set {
				_btnCaptureImageEnabled = value;
				RaisePropertyChanged("btnCaptureImageEnabled");
			}
		}

		/// <summary>
		/// Reads false whenever the source lacks multi-sharp capture, and writes are ignored then,
		/// so no change is raised.
		/// </summary>
		public bool btnCaptureMultiSharpImageEnabled
		{
			get {
				return ImageSource.SupportsMultiSharpCapture && _btnCaptureMultiSharpImageEnabled;
			}
			set {
				if (ImageSource.SupportsMultiSharpCapture)
				{
					_btnCaptureMultiSharpImageEnabled = value;
					RaisePropertyChanged("btnCaptureMultiSharpImageEnabled");
				}
			}
		}

		/// <summary>
		/// Follows the same pattern as the multi-sharp flag: it reads false on sources without
		/// autocapture, and writes are ignored there.
		/// </summary>
		public bool btnAutoCaptureEnabled
		{
			get {
				return ImageSource.SupportsAutocapture && _btnAutoCaptureEnabled;
			}
			set {
				if (ImageSource.SupportsAutocapture)
				{
					_btnAutoCaptureEnabled = value;
					RaisePropertyChanged("btnAutoCaptureEnabled");
				}
			}
		}

		public bool btnFastBackwardEnabled
		{
			get { return _btnFastBackwardEnabled; }
			set {
				_btnFastBackwardEnabled = value;
				RaisePropertyChanged("btnFastBackwardEnabled");
			}
		}

		public bool btnStepBackwardEnabled
		{
			get { return _btnStepBackwardEnabled; }
			set {
				_btnStepBackwardEnabled = value;
				RaisePropertyChanged("btnStepBackwardEnabled");
			}
		}

		public bool btnPlayEnabled
		{
			get { return _btnPlayEnabled; }
			set {
				_btnPlayEnabled = value;
				RaisePropertyChanged("btnPlayEnabled");
			}
		}

		public bool PlayChecked
		{
			get { return _playChecked; }
			set {
				_playChecked = value;
				RaisePropertyChanged("PlayChecked");
			}
		}

		public bool btnStepForwardEnabled
		{
			get { return _btnStepForwardEnabled; }
			set {
				_btnStepForwardEnabled = value;
				RaisePropertyChanged("btnStepForwardEnabled");
			}
		}

		public bool btnFastForwardEnabled
		{
			get { return _btnFastForwardEnabled; }
			set {
				_btnFastForwardEnabled = value;
				RaisePropertyChanged("btnFastForwardEnabled");
			}
		}

		/// <summary>
		/// Every state change re-derives the movie button and flag states through setMovieButtons.
		/// </summary>
		public moviePlayState CurrentPlayState
		{
			get { return currentPlayState; }
			set {
				currentPlayState = value;
				setMovieButtons(currentPlayState);
			}
		}

		public ICommand ToggleMarkers { get; set; }

		/// <summary>
		/// Goes through each view model rather than the controls so the IsDisplayed change triggers
		/// the selection handling.
		/// </summary>
		private void ExecuteToggleMarkers(object param)
		{
			// The hard cast throws if the parameter is not a boxed bool. Passing true shows every
			// marker in turn, and because showing a marker selects it, the last marker in Markers
			// ends up selected.
			var toggleMarkers = (bool) param;
			foreach (var markerVm in Markers)
			{
				markerVm.IsDisplayed = toggleMarkers; //going through ViewModels since it has threshold check between IsDisplayed and IsSelected
			}
		}

		public ICommand ShowRecordingSettingsWindow { get; set; }

		private void ExecuteShowRecordingSettingsWindow(object param)
		{
			// The parameter list holds the current settings at index 0 and the owner window at
			// index 1.
			var paramList = (List<object>) param;
			// The hard cast to List<object> throws for any other parameter type; only a null
			// parameter returns quietly.
			if (paramList == null)
			{
				return;
			}

			var ownerWindow = (IrAnalysisWindow) paramList[1];
			var window = new RecordingSettingsWindow((RecordingSettings) paramList[0]) {
				Owner = ownerWindow
			};
			var recordingDialogResult = window.ShowDialog();

			// A cancelled dialog leaves settings untouched. On OK, the values chosen in the
			// dialog's view model are copied into the persisted settings field by field.
			if (recordingDialogResult == true)
			{
				var recordingSettingsVm = (RecordingSettingsViewModel) window.DataContext;
				var recordingSettings = recordingSettingsVm.RecordingSettings;
				_settings.VideoSaveLocation = recordingSettings.SaveLocation;
				_settings.VideoFilePrefix = recordingSettings.FilePrefix;
				_settings.VideoAutoStopLength = recordingSettings.AutoStopLength;
				_settings.VideoRecordContinuously = recordingSettings.RecordContinuously;
			}
		}

		public ICommand ShowMarkerInfoWindow { get; set; }

		private void ExecuteShowMarkerInfoWindow(object param)
		{
			// A missing or non-window parameter leaves the command doing nothing.
			var ownerWindow = param as IrAnalysisWindow;
			if (ownerWindow == null)
			{
				return;
			}

			var info = new MarkerInfoWindow {
				DataContext = new MarkerInfoViewModel(ImageSource),
				Owner = ownerWindow
			};
			info.ShowDialog();
		}

		public RelayCommand ShowDeleteDialog { get; set; }

		/// <summary>
		/// Markers that cannot be modified are protected from deletion; declining the confirmation
		/// deselects instead.
		/// </summary>
		private void ExecuteShowDeleteDialog()
		{
			if (SelectedMarker != null)
			{
				if (!SelectedMarker.CanModify)
				{
					MessageBox.Show(LanguageLookup.GetString("MESSAGE_MARKERS_OF_PRIMARYTYPE_CANNOT_BE_DELETED"), "", MessageBoxButton.OK, MessageBoxImage.Warning);
					return;
				}

				var result = MessageBox.Show(LanguageLookup.GetString("MESSAGE_CONFIRM_DELETE"), "", MessageBoxButton.YesNo, MessageBoxImage.Question);
				switch (result)
				{
					case MessageBoxResult.Yes:
						// Hiding the marker first runs the IsDisplayed handler, which clears every
						// selection and so sets SelectedMarker to null. Removing it then runs
						// MarkersVm_CollectionChanged, which removes the marker from the source
						// and tears down its control.
						var markerToDelete = SelectedMarker;
						// The view model is held in a local because SelectedMarker becomes null as
						// soon as IsDisplayed is set to false.
						markerToDelete.IsDisplayed = false;
						Markers.Remove(markerToDelete);
						break;

					case MessageBoxResult.No:
						UnselectMarkers();
						break;
				}
			}
			else
			{
				var result = MessageBox.Show(LanguageLookup.GetString("MESSAGE_THERE_IS_NO_SELECTED_MARKER_TO_DELETE"), "", MessageBoxButton.OK, MessageBoxImage.Warning);
			}
		}

		public ICommand VideoRecording { get; set; }

		/// <summary>
		/// Toggles recording on live sources; the stop handler is attached only while recording so
		/// an automatic stop resets IsRecording.
		/// </summary>
		private void ExecuteVideoRecording()
		{
			// A source that is neither Phantom nor Streaming falls through both blocks, so
			// recording does nothing for ISI files.
			if (_imageSource is PhantomImageSource)
			{
				var phantomImageSource = _imageSource as PhantomImageSource;
				if (!phantomImageSource.IsRecording)
				{
					phantomImageSource.StartRecording(MovieRecordingSettings);
					IsRecording = true;

					phantomImageSource.StopRecordingEvent += ImageSource_StopRecordingEvent;
					// Setting the recording state also sets IsRecording to true through
					// setMovieButtons and disables the movie and capture buttons until recording
					// stops.
					CurrentPlayState = moviePlayState.recording;
				}
				else
				{
					phantomImageSource.StopRecording();
					IsRecording = false;

					phantomImageSource.StopRecordingEvent -= ImageSource_StopRecordingEvent;
					CurrentPlayState = moviePlayState.streaming;
				}
			}

			if (_imageSource is StreamingImageSource)
			{
				var streamingImageSource = _imageSource as StreamingImageSource;
				// The streaming branch mirrors the Phantom one. On stop, IsRecording must be
				// cleared explicitly because the streaming state leaves that flag untouched.
				if (!streamingImageSource.IsRecording)
				{
					streamingImageSource.StartRecording(MovieRecordingSettings);
					IsRecording = true;

					streamingImageSource.StopRecordingEvent += ImageSource_StopRecordingEvent;
					CurrentPlayState = moviePlayState.recording;
				}
				else
				{
					streamingImageSource.StopRecording();
					IsRecording = false;

					streamingImageSource.StopRecordingEvent -= ImageSource_StopRecordingEvent;
					CurrentPlayState = moviePlayState.streaming;
				}
			}
		}

		public ICommand PlayBack { get; set; }

		private void ExecutePlayBack(object param)
		{
			if (IrMovieControl.ImageSource != null)
			{
				var play = (bool) param;
				// The flag is read before Play or Pause runs, so it reflects the previous state.
				// Pausing a running movie enables capture (IsPlaying was true), and starting a
				// paused one disables it.
				btnCaptureImageEnabled = IrMovieControl.IsPlaying;

				if (play)
				{
					// The field is written directly, so no IsPlayBack change event is raised here.
					_isPlayBack = true;
					IrMovieControl.Play();
					// The check reads back from the control, so the toggle stays unchecked if Play
					// did not actually start.
					PlayChecked = IrMovieControl.IsPlaying;
					CurrentPlayState = moviePlayState.playing;
				}
				else
				{
					_isPlayBack = false;
					IrMovieControl.Pause();
					CurrentPlayState = moviePlayState.pausedMiddle;
				}
			}
		}

		public ICommand FastForward { get; set; }

		private void ExecuteFastForward(object param)
		{
			if (IrMovieControl.ImageSource != null)
			{
				// As in ExecutePlayBack, capture is enabled only if the movie was playing before
				// the jump. The pausedMiddle state then enables all movie buttons.
				btnCaptureImageEnabled = IrMovieControl.IsPlaying;
				IrMovieControl.FastForward();
				CurrentPlayState = moviePlayState.pausedMiddle;
			}
		}

		public ICommand Rewind { get; set; }

		private void ExecuteRewind(object param)
		{
			if (IrMovieControl.ImageSource != null)
			{
				btnCaptureImageEnabled = IrMovieControl.IsPlaying;
				IrMovieControl.Rewind();
				CurrentPlayState = moviePlayState.pausedMiddle;
			}
		}

		public ICommand StepBackward { get; set; }

		private void ExecuteStepBackward(object param)
		{
			if (IrMovieControl.ImageSource != null)
			{
				// Stepping always leaves a still frame, so capture is enabled regardless of the
				// previous state. The paused state is set before the control moves the frame.
				btnCaptureImageEnabled = true;
				CurrentPlayState = moviePlayState.pausedMiddle;
				IrMovieControl.StepBackward();
			}
		}

		public ICommand StepForward { get; set; }

		private void ExecuteStepForward(object param)
		{
			if (IrMovieControl.ImageSource != null)
			{
				btnCaptureImageEnabled = true;
				CurrentPlayState = moviePlayState.pausedMiddle;
				IrMovieControl.StepForward();
			}
		}

		public ICommand ForceHandSelection { get; set; }

		private void ExecuteForceHandSelection(object param)
		{
			// Only re-raises HandSelection so that bindings re-evaluate it against the current
			// SelectedMarker.
			RaisePropertyChanged("HandSelection");
		}
		
		public ICommand ChangeGraphBackground { get; set; }

		private void ExecuteChangeGraphBackground(object param)
		{
			// The parameter's text goes through the WPF ColorConverter, so a named colour or a hex
			// form such as "#FF00FF00" both work; the result is stored through GraphBackground.
			if (param != null)
			{
				var selectedColor = (Color) ColorConverter.ConvertFromString(param.ToString());
				GraphBackground = selectedColor;
			}
		}

		public ICommand OpenAutoCaptureDialog { get; set; }

		/// <summary>
		/// Only streaming sources support sequences. When starting, settings from the dialog are
		/// persisted and the sequence starts; when already sequencing, it stops.
		/// </summary>
		private void ExecuteOpenAutoCaptureDialog(object param, IDebuggingLogger log, bool showProgressBar)
		{
			if (_imageSource is StreamingImageSource)
			{
				var streamingImageSource = _imageSource as StreamingImageSource;

				if (!IsSequencing)
				{
					// The list carries the current sequence settings at index 0 and the owner
					// window at index 1, as the recording settings dialog does.
					var paramList = (List<object>) param;
					if (paramList == null)
					{
						return;
					}

					var ownerWindow = (IrAnalysisWindow) paramList[1];
					var window = new SequenceSettingsWindow((SequenceSettings) paramList[0]) {
						Owner = ownerWindow
					};
					var recordingDialogResult = window.ShowDialog();

					if (recordingDialogResult == true)
					{
						var sequenceSettingsVm = (SequenceSettingsViewModel) window.DataContext;
						var sequenceSettings = sequenceSettingsVm.SequenceSettings;

						_settings.SequenceSaveLocation = sequenceSettings.SaveLocation;
						_settings.SequenceFilePrefix = sequenceSettings.FilePrefix;
						_settings.SequenceAutoStopLength = sequenceSettings.AutoStopLength;
						_settings.SequenceInterval = sequenceSettings.Interval;

						streamingImageSource.StartSequencing(SequenceRecordingSettings);
						IsSequencing = true;
						streamingImageSource.StopSequencingEvent += ImageSource_StopSequencingEvent;
					}
				}
				else //isSequencing == true
				{
					// A second press while sequencing stops the sequence at once without opening
					// the dialog. The automatic-stop handler clears IsSequencing on its own.
					streamingImageSource.StopSequencing();
					IsSequencing = false;
					streamingImageSource.StopSequencingEvent -= ImageSource_StopSequencingEvent;
				}
			}
		}

		public ICommand OpenCaptureImageDialog { get; set; }

		/// <summary>
		/// Pauses playback, grabs the current IR frame(s) and visible frame, proposes a free file
		/// name, then saves in the format matching the source type.
		/// </summary>
		private void ExecuteOpenCaptureImageDialog(object param, IDebuggingLogger log, bool showProgressBar)
		{
			//pause movie, if needed
			if (IrMovieControl != null)
			{
				// Pausing first keeps the frame being saved the same as the one on screen.
				IrMovieControl.Pause();
			}

			// The dialog is created once and reused, so the folder the user last picked carries
			// over to later captures.
			if (_exportIS2Dialog == null)
			{
				_exportIS2Dialog = new Microsoft.Win32.SaveFileDialog();
				if (!string.IsNullOrEmpty(_settings.VisibleLightImageFolder))
				{
					if (Directory.Exists(_settings.VisibleLightImageFolder))
					{
						_exportIS2Dialog.InitialDirectory = Path.GetFullPath(_settings.VisibleLightImageFolder);
					}
				}
			}

			IRDataFrame[] irToSave = null;
			IRDataFrame[] irMultiSharpListToSave = null;
			VisibleDataFrame vlToSave = null;
			// Multi-sharp capture fills only irMultiSharpListToSave; otherwise a single saved IR
			// frame is wrapped in a one-element array. Both stay null when the source has no saved
			// frame.
			if (_imageSource != null)
			{
				if (_imageSource.IsMultiSharpCapture)
				{
					irMultiSharpListToSave = _imageSource.GetMultiSharpIRDataFrames();
				}
				else
				{
					IRDataFrame temp = _imageSource.SavedIRDataFrame;
					if (temp != null) irToSave = new IRDataFrame[] { temp };
				}
                vlToSave = _imageSource.SavedVisibleDataFrame;
			}
			// Live sources have no movie control, so they use a fixed name stem instead of the
			// playback position.
			string fileName = string.Empty;
			if (IrMovieControl != null)
			{
				fileName = IrMovieControl.Position.ToString();
			}
			else
			{
				fileName = "LiveCapture";
			}

			string saveFile = string.Empty;
			int i = 0;
			string output = string.Empty;
            // Picks the first unused numbered name in the dialog's initial folder, e.g. Position
            // "00:00:05" gives "00:00:05_0000.IS2", then _0001 if that exists.
            do
			{
				output = fileName + "_" + i.ToString("0000") + ".IS2";
				// With no folder set, InitialDirectory is empty and Path.Combine returns just the
				// file name. The existence check then runs against the process's current
				// directory.
				saveFile = Path.Combine(_exportIS2Dialog.InitialDirectory, output);
				i++;
			}
			while (System.IO.File.Exists(saveFile));
			
			// CreatePrompt makes the dialog ask before creating a file that does not exist yet.
			// AddExtension with DefaultExt appends ".IS2" when the user types a name without one.
			_exportIS2Dialog.FileName = saveFile;
			_exportIS2Dialog.CreatePrompt = true;
			_exportIS2Dialog.DefaultExt = "IS2";
			_exportIS2Dialog.Filter = LanguageLookup.GetString("FILESPEC_DESCRIPTION_IS2_FILES_IS2") + "|" + LanguageLookup.GetString("FILESPEC_FILTERSPEC_IS2");
			_exportIS2Dialog.AddExtension = true;

			if (_exportIS2Dialog.ShowDialog() == true)
			{
				// Saving is chosen by source: streaming sources build the container in memory,
				// Phantom sources go through a temporary IRB file, and an ISI source with no saved
				// frames writes the frame at the current movie position itself.
				if (irToSave != null || irMultiSharpListToSave != null)
				{
					if (_imageSource is StreamingImageSource)
					{
						if (irMultiSharpListToSave != null)
						{
							SaveStreamingIs2(_exportIS2Dialog.FileName, _imageSource as StreamingImageSource, irMultiSharpListToSave, vlToSave as VisibleDataFrame_Streaming, log, showProgressBar);
						}
						else
						{
							SaveStreamingIs2(_exportIS2Dialog.FileName, _imageSource as StreamingImageSource, irToSave, vlToSave as VisibleDataFrame_Streaming, log, showProgressBar);
						}
					}
					else if (_imageSource is PhantomImageSource)
					{
						SavePhantomIs2(irToSave[0] as IRDataFrame_Phantom, null, log, showProgressBar);
					}
				}
				else if (ImageSource is IsiImageSource)
				{
					(ImageSource as IsiImageSource).SaveFrameIS2(IrMovieControl.Position, true, _exportIS2Dialog.FileName, showProgressBar);
				}
			}
		}

		/// <summary>
		/// Builds the IS2 container dictionary for a streaming capture, stamps the palette and
		/// current local time into the IR metadata, adds the visible image and raw IR pixel data,
		/// then writes it as a zip.
		/// </summary>
		private void SaveStreamingIs2(string filename, StreamingImageSource sis, IRDataFrame[] basicDFs, VisibleDataFrame_Streaming vl, IDebuggingLogger log, bool showProgressBar)
		{
			// The as cast turns any frame that is not a streaming frame into a null entry, so
			// every element is expected to be streaming.
			var dfs = new IRDataFrame_Streaming[basicDFs.Length];
			for (int i = 0; i < basicDFs.Length; i++)
			{
				dfs[i] = basicDFs[i] as IRDataFrame_Streaming;
			}

			// dfs is never null after allocation, so this returns early only when the source is
			// not a StreamingImageSource.
			if (sis == null || dfs == null)
			{
				return;
			}

			System.Drawing.Bitmap visImage = null;
			if (vl?.GetBitmap() != null)
			{
				visImage = vl.GetBitmap();
			}
			// The container is a nested dictionary: "Images" holds "Main", which maps entry names
			// to objects. Each step below only runs when its key exists, and whatever has been
			// built is zipped at the end.
			var temp = sis.CreateOnlineSourceData(dfs);
			if (temp.ContainsKey("Images"))
			{
				var imgDict = temp["Images"] as System.Collections.Generic.Dictionary<string, object>;

				if (imgDict.ContainsKey("Main"))
				{
					var mainDict = imgDict["Main"] as System.Collections.Generic.Dictionary<string, object>;
					if (mainDict.ContainsKey("IRImageInfo.gpbenc"))
					{
						var metaData = mainDict["IRImageInfo.gpbenc"] as THERMAL_IMAGE_INFO_DATA_VGPB;
						// The date stamp is the save time on the local clock, not the frame's
						// capture time, and the milliseconds count from local midnight.
						if (metaData.imageDateTime == null)
						{
							metaData.imageDateTime = new THERMAL_IMAGE_DATE_TIME();
						}
						// The palette written is the one currently selected on the source, so the
						// saved file opens with the colours that were on screen.
						metaData.irPaletteSetup.paletteScheme = _imageSource.Palette.PaletteScheme;
						var now = DateTime.Now;
						metaData.imageDateTime.year4Digits = now.Year;
						metaData.imageDateTime.month = now.Month;
						metaData.imageDateTime.day = now.Day;
						metaData.imageDateTime.millisecondsSinceStartOfTheDay = (int) now.TimeOfDay.TotalMilliseconds;
					}

					// A visible image is embedded only when a bitmap exists and the stream is not
					// visible-light only.
					if (vl?.GetBitmap() != null && visImage != null && sis.CurrentStreamingMode.Mode != StreamMode.VisibleLightOnly)
					{
						System.Drawing.Size visSize = new System.Drawing.Size(visImage.Width, visImage.Height);
						// The indexer throws if "VLImageInfo.gpbenc" is missing from Main. If the
						// entry exists but is another type, the metadata block is skipped and the
						// uncropped bitmap is embedded.
						var vlMetaData = mainDict["VLImageInfo.gpbenc"] as VL_IMAGE_METADATA_VGPB;
						if (vlMetaData != null)
						{
							visSize = new System.Drawing.Size(vlMetaData.vlDataWidth, vlMetaData.vlDataHeight);

							// Crops the visible image to a centred IR-sized rectangle, e.g.
							// 640x480 visible with 320x240 IR starts at (160,120).
							System.Drawing.Rectangle rect = new System.Drawing.Rectangle(new System.Drawing.Point((visImage.Width - dfs[0].IrHeader.IrWidth) / 2, (visImage.Height - dfs[0].IrHeader.IrHeight) / 2), new System.Drawing.Size((int) dfs[0].IrHeader.IrWidth, (int) dfs[0].IrHeader.IrHeight));
							visImage = visImage.Clone(rect, visImage.PixelFormat);

							// -1 marks picture-in-picture as unused so the visible image is
							// treated as a full-screen field of view matching the IR frame.
							vlMetaData.pipModeAreaHeight = vlMetaData.pipModeAreaWidth = -1; //exclude pipMode or PiP is default
							vlMetaData.pipModeFOVWindowHeight = vlMetaData.pipModeFOVWindowWidth = -1; //exclude pipMode or PiP is default
							vlMetaData.fsModeFOVWindowWidth = (int) dfs[0].IrHeader.IrWidth;
							vlMetaData.fsModeFOVWindowHeight = (int) dfs[0].IrHeader.IrHeight;
							vlMetaData.fsModeFOVWindowX = vlMetaData.fsModeFOVWindowY = 0;
						}

						// The entry name encodes visSize. When metadata exists, that is the
						// metadata's data size, not the cropped bitmap's size.
						var tag = StringUtilities.EncodingSizeIntoFilename(visSize, ".jpg");

						mainDict.Add(tag, visImage);
					}
					else //no VL
					{
						var vlMetaData = mainDict["VLImageInfo.gpbenc"] as VL_IMAGE_METADATA_VGPB;
						if (vlMetaData != null)
						{
							vlMetaData = null;
						}
					}

					// write IR metadata
					if (dfs.Length > 1)
					{
						// Frames are joined in array order into one buffer. For example, three
						// frames of N bytes each give an "IRFrames.data" entry of 3N bytes.
						List<byte> bytes = new List<byte>();
						for (uint count = 0; count < dfs.Length; count++)
						{
							bytes.AddRange(dfs[count].PixelDataInBytes);
						}

						var array = bytes.ToArray();
						if (array != null)
						{
							mainDict.Add("IRFrames.data", array);
							array = null;
						}
					}
					else if (dfs[0].PixelDataInBytes != null)
					{
						mainDict.Add("IR.data", dfs[0].PixelDataInBytes);
					}

					// Only the first frame's header is stored, so every frame in a multi-frame
					// capture is taken to share its dimensions.
					mainDict.Add("Streaming.Header", dfs[0].IrHeader);
				}
			}

			// The zip is written even if some expected keys were missing and the dictionary came
			// back partly filled.
			ZipFileLoader.SaveToZip(filename, temp, log, showProgressBar);
		}

		/// <summary>
		/// Writes the Phantom frame with the current palette to a temporary IRB file, converts that
		/// to the IS2 container and saves it under the dialog's file name.
		/// </summary>
		private void SavePhantomIs2(IRDataFrame_Phantom df, VisibleDataFrame_Phantom vl, IDebuggingLogger log, bool showProgressBar)
		{
			if (df == null)
			{
				return;
			}

			// The on-screen palette is converted to its Phantom equivalent so the exported file
			// keeps the current colouring.
			PaletteSchemes palette = _imageSource.Palette.PaletteScheme;
			PhantomWrapper.VC_IRB_IRDATA_HEADER phantomHeader = df.IrbIRHeader;

			// The header is read, changed and assigned back, so the palette change reaches the
			// header the frame writes out.
			phantomHeader.Palette = PhantomWrapper.OpenAccessPaletteToPhantomPalette(palette);
			df.IrbIRHeader = phantomHeader;

			// GetTempFileName creates an empty file; only its name is reused with ".IRB" appended,
			// so the placeholder is deleted and failure to delete is ignored.
			var tempFileName = System.IO.Path.GetTempFileName();
			var tempFilename = TemporaryFileProxy.New(tempFileName + ".IRB");
			try
			{
				System.IO.File.Delete(tempFileName);
			}
			catch
			{ }

			// The frame is written to the temporary IRB first because the IS2 dictionary is built
			// by importing that file.
			df.WriteToFile(tempFilename.Filename, null);
			var filename = _exportIS2Dialog.FileName;
			// The file name is passed by reference, so the import may change the name that
			// SaveToZip then uses.
			var dict = ZipFileLoader.ImportIRBFile_static(tempFilename.Filename, ref filename, log, showProgressBar);
			ZipFileLoader.SaveToZip(filename, dict, log, showProgressBar);

			// The temporary file's reference is released only after the zip has been written.
			tempFilename.ReleaseReference();
			tempFilename.Dispose();
			tempFilename = null;
		}
		
		public bool InitialImageModified { get; private set; }

		public ICommand SaveVideo { get; set; }

		public void ExecuteSaveVideo()
		{
			// Saving applies only to ISI sources, and nothing is written or shown unless the image
			// is dirty or its markers changed.
			if (ImageSource is IsiImageSource)
			{
				var isiImageSource = (IsiImageSource) ImageSource;
				if (isiImageSource.Image.Dirty || isiImageSource.MarkersChanged)
				{
					Save(isiImageSource, null);
					MessageBox.Show(LanguageLookup.GetString("VIDEO_SAVED"), "", MessageBoxButton.OK,
					                MessageBoxImage.Information);
				}
			}
		}

		public void ShowSaveVideo()
		{
			if (ImageSource is IsiImageSource)
			{
				var isiImageSource = (IsiImageSource) ImageSource;
				if (isiImageSource.Image.Dirty || isiImageSource.MarkersChanged)
				{
					// Declining leaves the unsaved changes in memory. Callers such as
					// IsiImageSource_SourceFinished go on to load another video either way.
					if (MessageBox.Show(LanguageLookup.GetString("VIDEO_SAVE_CHANGES"), "",
					                    MessageBoxButton.YesNo,
					                    MessageBoxImage.Question) == MessageBoxResult.Yes)
					{
						Save(isiImageSource, null);
					}
				}
			}
		}

		public ICommand ZoomIn { get; set; }

		/// <summary>
		/// Scale steps by whole units, so from 1.0 a zoom in gives 2.0 and a zoom out gives 0.
		/// </summary>
		private void ExecuteZoomIn(object param)
		{
			if (param is Zoombox zb)
			{
				var newScale = zb.Scale + 1;
				zb.ZoomTo(newScale);
			}
		}

		public ICommand ZoomOut { get; set; } 

		private void ExecuteZoomOut(object param)
		{
			if (param is Zoombox zb)
			{
				var newScale = zb.Scale - 1;
				zb.ZoomTo(newScale);
			}
		}

		public ICommand AutoFocus { get; set; }

		private void ExecuteAutoFocus(object param)
		{
			var val = true;
			if (param != null)
			{
				// The hard cast throws for a parameter that is not a bool.
				val = (bool) param;
			}
			// The source takes the flag as 1 or 0; a null parameter means on.
			_imageSource.AutoFocus = val ? 1 : 0;
		}

		public ICommand ClearGraph { get; set; }

		private void ExecuteClearGraph(object param)
		{
			_imageSource.ClearMarkersGraphData();
		}

		/// <summary>
		/// Order matters: _settings must be set before TempUnit, and ImageSource before the handler
		/// subscriptions; Markers must exist and have its CollectionChanged handler before
		/// LoadMarkers, so each loaded marker gets a control and series.
		/// </summary>
		public IrViewModel(ISettings settings, IrImageSource imageSource)
		{
			_settings = settings;
			ImageSource = imageSource;
			TempUnit = _settings.TemperatureUnit;

			// Graphs start with automatic temperature scaling; a calibration range change turns it
			// back on later.
			GraphAutoTemperatureRange = true;
			InitialImageModified = false;

			// Subscriptions to instance events on the source are not removed by
			// UnregisterListeners, which detaches only the static handlers.
			ImageSource.FirstFrameLoaded += ImageSource_FirstFrameLoaded;
			// This handler relies on Markers; it runs only for changes made to the source's marker
			// list after the collection is created further down.
			ImageSource.Markers.CollectionChanged += Markers_CollectionChanged;

			// ISI sources are recorded files and start paused at the beginning; all other sources
			// are live streams and start in streaming state.
			if (imageSource is IsiImageSource)
			{
				CurrentPlayState = moviePlayState.pausedBeginning;
				IsPlayBack = true;
				(imageSource as IsiImageSource).SourceSeek += IsiImageSource_SourceSeek;
				(imageSource as IsiImageSource).SourceFinished += IsiImageSource_SourceFinished;
				(imageSource as IsiImageSource).PropertyChanged += IsiImageSource_PropertyChanged;
			}
			else
			{
				CurrentPlayState = moviePlayState.streaming;
				IsPlayBack = false;
				// Phantom and Streaming sources share one calibration handler. Only streaming
				// sources report subwindow mode changes.
				if (imageSource is PhantomImageSource)
				{
					(imageSource as PhantomImageSource).CalibrationRangeChanged += IrViewModel_CalibrationRangeChanged;
				}

				if (imageSource is StreamingImageSource)
				{
					(imageSource as StreamingImageSource).CalibrationRangeChanged += IrViewModel_CalibrationRangeChanged;
				}

				if (imageSource is StreamingImageSource)
				{
					(imageSource as StreamingImageSource).SubwindowModeChanged += IrViewModel_SubwindowModeChanged;
				}
			}

			// The recording and sequence settings objects start from the persisted values that the
			// dialogs write back.
			MovieRecordingSettings = new RecordingSettings(_settings.VideoSaveLocation, _settings.VideoFilePrefix, _settings.VideoAutoStopLength, _settings.VideoRecordContinuously);
			SequenceRecordingSettings = new SequenceSettings(_settings.SequenceSaveLocation, _settings.SequenceFilePrefix, _settings.SequenceAutoStopLength, _settings.SequenceInterval);

			// The MarkerAdded events are static, so this instance stays subscribed until
			// UnregisterListeners is called.
			MarkerManager.ResetColorsAndNames();
			// ResetColorsAndNames runs before LoadMarkers, so loaded and newly drawn markers take
			// names and colours from a fresh sequence.
			MarkerControls = new System.Collections.ObjectModel.ObservableCollection<MarkerControl>();
			PointMarkerControl.MarkerAdded += PointMarkerControl_MarkerAdded;
			LineMarkerControl.MarkerAdded += LineMarkerControl_MarkerAdded;
			RectangleMarkerControl.MarkerAdded += RectangleMarkerControl_MarkerAdded;
			EllipseMarkerControl.MarkerAdded += EllipseMarkerControl_MarkerAdded;
			PolygonMarkerControl.MarkerAdded += PolygonMarkerControl_MarkerAdded;
			Markers = new System.Collections.ObjectModel.ObservableCollection<MarkerViewModel>();
			MarkerRenderableSeries = new System.Collections.ObjectModel.ObservableCollection<IRenderableSeries>();

			// Subscribing before LoadMarkers is what creates a control and chart series for each
			// loaded marker.
			Markers.CollectionChanged += MarkersVm_CollectionChanged;
			LoadMarkers();
			
			ToggleMarkers = new RelayCommand(param => ExecuteToggleMarkers(param));
			ShowRecordingSettingsWindow = new RelayCommand(param => ExecuteShowRecordingSettingsWindow(param));
			ShowMarkerInfoWindow = new RelayCommand(param => ExecuteShowMarkerInfoWindow(param));
			VideoRecording = new RelayCommand(param => ExecuteVideoRecording());
			PlayBack = new RelayCommand(param => ExecutePlayBack(param));
			FastForward = new RelayCommand(param => ExecuteFastForward(param));
			Rewind = new RelayCommand(param => ExecuteRewind(param));
			StepBackward = new RelayCommand(param => ExecuteStepBackward(param));
			StepForward = new RelayCommand(param => ExecuteStepForward(param));
			ForceHandSelection = new RelayCommand(param => ExecuteForceHandSelection(param));
			// The delete command is only executable while a modifiable marker is selected;
			// SelectedMarker refreshes this when a marker becomes selected.
			ShowDeleteDialog = new RelayCommand(param => ExecuteShowDeleteDialog(), param => SelectedMarker != null && SelectedMarker.CanModify);
			ChangeGraphBackground = new RelayCommand(param => ExecuteChangeGraphBackground(param));
			// Both dialog commands run with no logger and no progress bar.
			OpenAutoCaptureDialog = new RelayCommand(param => ExecuteOpenAutoCaptureDialog(param, null, false));
			OpenCaptureImageDialog = new RelayCommand(param => ExecuteOpenCaptureImageDialog(param, null, false));
			SaveVideo = new RelayCommand(param => ExecuteSaveVideo());
			ZoomIn = new RelayCommand(param => ExecuteZoomIn(param));
			ZoomOut = new RelayCommand(param => ExecuteZoomOut(param));
			AutoFocus = new RelayCommand(param => ExecuteAutoFocus(param));
			ClearGraph = new RelayCommand(param => ExecuteClearGraph(param));
		}

		/// <summary>
		/// Only drops the source reference. The static MarkerAdded subscriptions keep this instance
		/// reachable, so the finalizer cannot run before UnregisterListeners.
		/// </summary>
		~IrViewModel()
		{
			_imageSource = null;
		}

		private void IsiImageSource_PropertyChanged(object sender, PropertyChangedEventArgs e)
		{
			// Only changes to the source's Image property are passed on. The flag is set to true
			// here and never cleared within this class.
			if (e.PropertyName == "Image")
			{
				IsImageSourceImageChanged = true;
			}
		}

		private void IrViewModel_CalibrationRangeChanged(object sender, EventArgs e)
		{
			// Auto range is turned back on before the change flag is raised, so listeners to
			// IsCalibrationRangeChanged already see the automatic setting.
			GraphAutoTemperatureRange = true;
			IsCalibrationRangeChanged = true;
		}

		private void IrViewModel_SubwindowModeChanged(object sender, EventArgs e)
		{
			IsSubwindowModeChanged = true;
		}

		private void ImageSource_FirstFrameLoaded(object sender, EventArgs e)
		{
			IsFirstFrameLoaded = true;
			// The streaming state also sets IsFirstFrameLoaded to true through setMovieButtons and
			// enables capture.
			CurrentPlayState = moviePlayState.streaming;
		}

		private void ImageSource_StopRecordingEvent(object sender, EventArgs e)
		{
			IsRecording = false;
			// The handler detaches itself from whichever source type raised it, so a later
			// recording subscribes it once again.
			if (_imageSource is PhantomImageSource phantomImageSource)
			{
				phantomImageSource.StopRecordingEvent -= ImageSource_StopRecordingEvent;
			}
			if (_imageSource is StreamingImageSource streamingImageSource)
			{
				streamingImageSource.StopRecordingEvent -= ImageSource_StopRecordingEvent;
			}
			// Clearing IsRecording explicitly matters because the streaming state leaves that flag
			// as it was.
			CurrentPlayState = moviePlayState.streaming;
		}

		private void ImageSource_StopSequencingEvent(object sender, EventArgs e)
		{
			IsSequencing = false;
		}

		/// <summary>
		/// Mirrors removals from the source's marker collection into Markers. Removing a view model
		/// here raises MarkersVm_CollectionChanged, which finds the marker already gone from the
		/// source and only tears down its control.
		/// </summary>
		private void Markers_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
		{
			// A Reset carries no OldItems, so the view models are cleared here. That raises a
			// Reset in MarkersVm_CollectionChanged, which drops all controls and series.
			if (e.Action == NotifyCollectionChangedAction.Reset)
			{
				Markers.Clear();
			}

			if (e.OldItems != null)
			{
				foreach (Marker marker in e.OldItems.Cast<Marker>())
				{
					// View models are matched by reference to the wrapped Marker; a marker with no
					// view model is skipped.
					var fullMarker = Markers.FirstOrDefault(x => x.Marker == marker);
					if (fullMarker != null)
					{
						Markers.Remove(fullMarker);
					}
				}
			}
		}

		/// <summary>
		/// Keeps Markers (view models) mirrored into _imageSource.Markers and builds one
		/// MarkerControl plus its graph series per added marker. The Contains checks stop a marker
		/// already in the source, as after LoadMarkers, from being added twice.
		/// </summary>
		private void MarkersVm_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
		{
			if (e.Action == NotifyCollectionChangedAction.Reset)
			{
				// A Reset carries no OldItems, so controls and series are cleared wholesale here;
				// event handlers attached to the old view models are not detached on this path.
				MarkerControls.Clear();
				MarkerRenderableSeries.Clear();
			}

			if (e.OldItems != null)
			{
				foreach (MarkerViewModel marker in e.OldItems.Cast<MarkerViewModel>())
				{
					// The Contains check makes removal one-way: when the removal came from the
					// source, the marker is already gone and the source is left untouched.
					if (_imageSource.Markers.Contains(marker.Marker))
					{
						_imageSource.Markers.Remove(marker.Marker);
					}

					// Controls are found by DataContext because each control is created with its
					// view model as DataContext below.
					var markerControl = MarkerControls.FirstOrDefault(m => m.DataContext == marker);
					if (markerControl != null)
					{
						MarkerControls.Remove(markerControl);
					}
					// Unsubscribing stops a removed view model from changing selection on the
					// remaining markers.
					marker.PropertyChanged -= MarkerViewModel_PropertyChanged;
				}
			}

			if (e.NewItems != null)
			{
				foreach (MarkerViewModel marker in e.NewItems.Cast<MarkerViewModel>())
				{
					// Without this check, re-adding an existing source marker (LoadMarkers,
					// AttachMarkers) would insert it into the source twice.
					if (!_imageSource.Markers.Contains(marker.Marker))
					{
						_imageSource.Markers.Add(marker.Marker);
					}

					MarkerControl control = null;
					if (marker.Marker is PointMarker)
					{
						control = new PointMarkerControl();
					}
					else if (marker.Marker is LineMarker)
					{
						control = new LineMarkerControl();
					}
					else if (marker.Marker is RectangleMarker)
					{
						control = new RectangleMarkerControl();
					}
					else if (marker.Marker is EllipseMarker)
					{
						control = new EllipseMarkerControl();
					}
					else if (marker.Marker is PolygonMarker)
					{
						control = new PolygonMarkerControl();
					}
					else
					{
						// Any marker type without a control here throws, so a new Marker subclass
						// needs a branch added.
						throw new NotImplementedException();
					}

					control.DataContext = marker;

					// The two-way bindings let a change made on the image control, such as
					// selecting or recolouring, flow back to the view model and so into the
					// selection handler.
					Binding ColorBinding = new Binding
					{
						Source = marker,
						Mode = BindingMode.TwoWay,
						Path = new PropertyPath("Color")
					};

					Binding IsSelectedBinding = new Binding
					{
						Source = marker,
						Mode = BindingMode.TwoWay,
						Path = new PropertyPath("IsSelected")
					};

					Binding IsDisplayedBinding = new Binding
					{
						Source = marker,
						Mode = BindingMode.TwoWay,
						Path = new PropertyPath("IsDisplayed")
					};

					control.SetBinding(MarkerControl.ColorProperty, ColorBinding);
					control.SetBinding(MarkerControl.IsSelectedProperty, IsSelectedBinding);
					control.SetBinding(MarkerControl.IsDisplayedProperty, IsDisplayedBinding);
					
					// Subscribing after the bindings are set keeps binding setup from running the
					// selection logic for a marker that is not yet in MarkerControls.
					marker.PropertyChanged += MarkerViewModel_PropertyChanged;

					MarkerControls.Add(control);

					var averageSeries = new FastLineRenderableSeries();
					// The data series comes straight from the Marker, while colour and visibility
					// bind to the view model, so hiding a marker also hides its curves.
					averageSeries.SetBinding(BaseRenderableSeries.DataSeriesProperty, new Binding { Source = marker.Marker.AvgTemperaturesData });
					averageSeries.SetBinding(BaseRenderableSeries.StrokeProperty, new Binding { Path = new PropertyPath("Color"), Source = marker });
					averageSeries.SetBinding(BaseRenderableSeries.IsVisibleProperty, new Binding { Path = new PropertyPath("IsDisplayed"), Source = marker });
					
					// Point markers get one solid average line; area markers get a dashed average,
					// separate min and max lines and a shaded min/max band, so each area marker
					// adds four series.
					if (!(marker.Marker is PointMarker))
					{
						averageSeries.StrokeDashArray = new double[] { 3, 3 };
					}

					MarkerRenderableSeries.Add(averageSeries);

					if (!(marker.Marker is PointMarker))
					{
						var minSeries = new FastLineRenderableSeries();
						minSeries.SetBinding(BaseRenderableSeries.DataSeriesProperty, new Binding { Source = marker.Marker.MinTemperaturesData });
						minSeries.SetBinding(BaseRenderableSeries.StrokeProperty, new Binding { Path = new PropertyPath("Color"), Source = marker });
						minSeries.SetBinding(BaseRenderableSeries.IsVisibleProperty, new Binding { Path = new PropertyPath("IsDisplayed"), Source = marker });

						MarkerRenderableSeries.Add(minSeries);

						var maxSeries = new FastLineRenderableSeries();
						maxSeries.SetBinding(BaseRenderableSeries.DataSeriesProperty, new Binding { Source = marker.Marker.MaxTemperaturesData });
						maxSeries.SetBinding(BaseRenderableSeries.StrokeProperty, new Binding { Path = new PropertyPath("Color"), Source = marker });
						maxSeries.SetBinding(BaseRenderableSeries.IsVisibleProperty, new Binding { Path = new PropertyPath("IsDisplayed"), Source = marker });

						MarkerRenderableSeries.Add(maxSeries);
					}

					if (!(marker.Marker is PointMarker))
					{
						var areaSeries = new FastBandRenderableSeries();
						areaSeries.SetBinding(BaseRenderableSeries.DataSeriesProperty, new Binding { Source = marker.Marker.MinMaxTemperaturesData });
						areaSeries.SetBinding(BaseRenderableSeries.StrokeProperty, new Binding { Path = new PropertyPath("Color"), Source = marker });
						areaSeries.SetBinding(FastBandRenderableSeries.FillProperty, new Binding { Path = new PropertyPath("Color"), Source = marker });
						areaSeries.SetBinding(FastBandRenderableSeries.FillY1Property, new Binding { Path = new PropertyPath("Color"), Source = marker });
						// Opacity is bound to a constant so the band fill stays translucent under
						// the marker's colour.
						areaSeries.SetBinding(UIElement.OpacityProperty, new Binding { Source = "0.2" });
						areaSeries.SetBinding(BaseRenderableSeries.IsVisibleProperty, new Binding { Path = new PropertyPath("IsDisplayed"), Source = marker });

						MarkerRenderableSeries.Add(areaSeries);
					}
				}
			}
		}

		/// <summary>
		/// Keeps at most one marker selected. Selecting a marker deselects all others, and it
		/// becomes SelectedMarker only while displayed; showing a marker also selects it, hiding
		/// one clears every selection.
		/// </summary>
		private void MarkerViewModel_PropertyChanged(object sender, PropertyChangedEventArgs e)
		{
			if (e.PropertyName == "IsSelected")
			{
				var property = TypeDescriptor.GetProperties(sender)[e.PropertyName];
				if (property != null)
				{
					var isSelSelected = (bool) property.GetValue(sender);
					if (isSelSelected)
					{
						// Example: with A, B and C where B becomes selected and is displayed, A
						// and C are set to false (each runs this handler with false), then
						// SelectedMarker becomes B. B is still selected, so the zero check below
						// does not clear it.
						foreach (MarkerViewModel markerVm in Markers)
						{
							if (markerVm != sender)
							{
								markerVm.IsSelected = false;
							}
							else if (markerVm.IsDisplayed)
							{
								// Selecting a hidden marker deselects all others but leaves
								// SelectedMarker null, so it cannot be deleted while hidden.
								SelectedMarker = markerVm;
							}
							else
							{
								SelectedMarker = null;
							}
						}
					}

					// Clears SelectedMarker once no marker is selected, so HandSelection and the
					// delete command follow.
					if (Markers.Where(m => m.IsSelected).Count() == 0)
					{
						// Deselecting the last selected marker ends here, which also makes
						// HandSelection false once ForceHandSelection re-raises it.
						SelectedMarker = null;
					}
				}
			}
			else if (e.PropertyName == "IsDisplayed")
			{
				var property = TypeDescriptor.GetProperties(sender)[e.PropertyName];
				if (property != null)
				{
					var isDisplayedSelected = (bool) property.GetValue(sender);
					// Showing a marker makes it SelectedMarker. That setter then sets its
					// IsSelected to true, which runs the IsSelected branch and deselects the rest
					// again.
					if (isDisplayedSelected)
					{
						foreach (MarkerViewModel markerVm in Markers)
						{
							if (markerVm != sender)
							{
								markerVm.IsSelected = false;
							}
							else
							{
								SelectedMarker = markerVm;
							}
						}
					}
					else
					{
						// Hiding any single marker clears selection on every marker, not only on
						// the one being hidden.
						foreach (MarkerViewModel markerVm in Markers)
						{
							markerVm.IsSelected = false;
						}
					}
				}
			}
		}

		private void PointMarkerControl_MarkerAdded(object sender, params System.Windows.Point[] points)
		{
			// Names are taken from the source's current markers; the first point from the control
			// is the marker centre.
			var marker = new PointMarker(MarkerManager.UseNextFreeName(ImageSource.Markers));
			marker.CenterPixel = points[0];
			var newMarker = new MarkerViewModel(marker);
			newMarker.Color = MarkerManager.UseNextColor();

			// Adding to Markers goes through MarkersVm_CollectionChanged, which puts the marker
			// into the source and builds its control and series.
			Markers.Add(newMarker);
			// Any selection is cleared after the add, so no marker is left selected once a new one
			// is drawn.
			UnselectMarkers();
		}

		private void LineMarkerControl_MarkerAdded(object sender, params System.Windows.Point[] points)
		{
			var marker = new LineMarker(MarkerManager.UseNextFreeName(ImageSource.Markers));
			// Line, rectangle and ellipse markers all take the first two points as their bounding
			// corners, in the order the control supplies them.
			marker.UpperLeftPixel = points[0];
			marker.LowerRightPixel = points[1];
			var newMarker = new MarkerViewModel(marker);
			newMarker.Color = MarkerManager.UseNextColor();

			Markers.Add(newMarker);
			UnselectMarkers();
		}

		private void RectangleMarkerControl_MarkerAdded(object sender, params System.Windows.Point[] points)
		{
			var marker = new RectangleMarker(MarkerManager.UseNextFreeName(ImageSource.Markers));
			marker.UpperLeftPixel = points[0];
			marker.LowerRightPixel = points[1];
			var newMarker = new MarkerViewModel(marker);
			newMarker.Color = MarkerManager.UseNextColor();

			Markers.Add(newMarker);
			UnselectMarkers();
		}

		private void EllipseMarkerControl_MarkerAdded(object sender, params System.Windows.Point[] points)
		{
			var marker = new EllipseMarker(MarkerManager.UseNextFreeName(ImageSource.Markers));
			marker.UpperLeftPixel = points[0];
			marker.LowerRightPixel = points[1];
			var newMarker = new MarkerViewModel(marker);
			newMarker.Color = MarkerManager.UseNextColor();

			Markers.Add(newMarker);
			UnselectMarkers();
		}

		private void PolygonMarkerControl_MarkerAdded(object sender, params System.Windows.Point[] points)
		{
			var marker = new PolygonMarker(MarkerManager.UseNextFreeName(ImageSource.Markers));

			var pixels = new List<PointStructure>();
			foreach (var pt in points)
			{
				// Casting to int truncates toward zero, so a click at (10.7, 5.2) becomes pixel
				// (10, 5).
				pixels.Add(new PointStructure { X = (int) pt.X, Y = (int) pt.Y });
			}

			marker.Pixels = pixels;
			var newMarker = new MarkerViewModel(marker);
			newMarker.Color = MarkerManager.UseNextColor();

			Markers.Add(newMarker);
			UnselectMarkers();
		}

		private void IsiImageSource_SourceSeek(object sender, EventArgs e)
		{
			// A seek only changes button states; the source itself does the repositioning.
			if (ImageSource is IsiImageSource)
			{
				CurrentPlayState = moviePlayState.seeking;
			}
		}

		/// <summary>
		/// At either end of an ISI video, sets the paused state and, for continuous recordings,
		/// offers to load the adjacent video after offering to save changes. The setup callback
		/// reloads markers once the new video is in.
		/// </summary>
		private void IsiImageSource_SourceFinished(object sender, EventArgs e)
		{
			var sisentialImageSource = ImageSource as IsiImageSource;
			if (sisentialImageSource != null)
			{
				// Runs after the adjacent video has loaded: markers are read from the new video
				// and playback starts paused at its beginning.
				Action setup = () => {
					LoadMarkers();
					CurrentPlayState = moviePlayState.pausedBeginning;
					IsLoadingVideo = false;
				};
				// On failure only the loading flag is reset; the play state keeps the end state
				// set below.
				Action error = () => {
					MessageBox.Show(LanguageLookup.GetString("MESSAGE_LOAD_FAILURE"), "", MessageBoxButton.OK, MessageBoxImage.Warning);
					IsLoadingVideo = false;
				};

				// A finish in the middle of a video, neither first nor last frame, changes
				// nothing. The paused state is set before asking, so it holds even if the user
				// declines.
				if (sisentialImageSource.IsFirstVideoFrame)
				{
					CurrentPlayState = moviePlayState.pausedBeginning;
					if (sisentialImageSource.IsContinuous && sisentialImageSource.HasPreviousVideo)
					{
						if (MessageBox.Show(LanguageLookup.GetString("MESSAGE_LOAD_PREVIOUS"), "", MessageBoxButton.YesNo) == MessageBoxResult.Yes)
						{
							// Unsaved edits are offered for saving before the current video is
							// replaced.
							ShowSaveVideo();

							IsLoadingVideo = true;
							// -1 loads the previous video of a continuous recording and +1 the
							// next.
							sisentialImageSource.LoadVideo(-1, setup, error, true);
						}
					}
				}
				else if (sisentialImageSource.IsLastVideoFrame)
				{
					CurrentPlayState = moviePlayState.pausedEnd;

					if (sisentialImageSource.IsContinuous && sisentialImageSource.HasNextVideo)
					{
						if (MessageBox.Show(LanguageLookup.GetString("MESSAGE_LOAD_NEXT"), "", MessageBoxButton.YesNo) == MessageBoxResult.Yes)
						{
							ShowSaveVideo();
							IsLoadingVideo = true;
							sisentialImageSource.LoadVideo(+1, setup, error, true);
						}
					}
				}
			}
		}

		public void UnregisterListeners()
		{
			// Counterpart to the static subscriptions in the constructor. It must be called when
			// the window closes, or later marker drawing would still reach this instance.
			PointMarkerControl.MarkerAdded -= PointMarkerControl_MarkerAdded;
			LineMarkerControl.MarkerAdded -= LineMarkerControl_MarkerAdded;
			RectangleMarkerControl.MarkerAdded -= RectangleMarkerControl_MarkerAdded;
			EllipseMarkerControl.MarkerAdded -= EllipseMarkerControl_MarkerAdded;
			PolygonMarkerControl.MarkerAdded -= PolygonMarkerControl_MarkerAdded;
		}

		/// <summary>
		/// Unlike LoadMarkers, clears existing markers and controls first so the source's markers
		/// are not duplicated.
		/// </summary>
		public void AttachMarkers()
		{
			// Clear raises a Reset, which carries no OldItems, so the source's markers are not
			// removed and are wrapped again below. The Contains check keeps them from being added
			// to the source twice.
			Markers.Clear();
			MarkerControls.Clear();
			foreach (var marker in ImageSource.Markers.Select(x => new MarkerViewModel(x)).ToList())
			{
				Markers.Add(marker);
			}
		}

		/// <summary>
		/// Pauses during a time slider drag and remembers whether to resume afterwards.
		/// </summary>
		public void OnDragStarted()
		{
			if (IrMovieControl.IsPlaying)
			{
				_wasPlaying = true;
				// Pausing through ExecutePlayBack also enables capture and sets the pausedMiddle
				// state for the duration of the drag.
				ExecutePlayBack(false);
			}
			else
			{
				_wasPlaying = false;
			}
		}

		public void OnDragCompleted()
		{
			// Resumes only if playback was running and the drag did not land on the last frame.
			if (_wasPlaying && !IrMovieControl.ImageSource.IsLastVideoFrame)
			{
				// Resuming re-runs Play and puts the state back to playing.
				ExecutePlayBack(true);
			}
		}

		private void LoadMarkers()
		{
			// ToList takes a snapshot first, since each Add runs MarkersVm_CollectionChanged,
			// which may write to ImageSource.Markers while the query would otherwise be
			// enumerating it.
			foreach (var marker in ImageSource.Markers.Select(x => new MarkerViewModel(x)).ToList())
			{
				Markers.Add(marker);
			}
		}

		private void UnselectMarkers()
		{
			// The snapshot fixes the list up front, because each IsSelected change runs the
			// selection handler and would otherwise change the filtered sequence mid-loop.
			Markers.Where(m => m.IsSelected).ToList().ForEach(m => {
				m.IsSelected = false;
			});
		}

		/// <summary>
		/// Maps each play state to button enablement. playing, seeking and pausedMiddle leave
		/// btnCaptureImageEnabled as the caller set it; streaming leaves IsRecording untouched so a
		/// running recording is not reported as stopped.
		/// </summary>
		private void setMovieButtons(moviePlayState playState)
		{
			// Example: pausedBeginning disables the two backward buttons and pausedEnd the two
			// forward ones, while pausedMiddle enables all five.
			switch (playState)
			{
				case moviePlayState.playing:
				case moviePlayState.seeking:
					btnFastBackwardEnabled = true;
					btnStepBackwardEnabled = true;
					IsFirstFrameLoaded = false;
					IsRecording = false;
					btnPlayEnabled = true;
					btnStepForwardEnabled = true;
					btnFastForwardEnabled = true;
					break;

				// pausedBeginning and pausedEnd also enable capture, since the movie is stopped on
				// a frame.
				case moviePlayState.pausedBeginning:
					btnFastBackwardEnabled = false;
					IsFirstFrameLoaded = false;
					IsRecording = false;
					btnStepBackwardEnabled = false;
					btnPlayEnabled = true;
					btnStepForwardEnabled = true;
					btnFastForwardEnabled = true;
					btnCaptureImageEnabled = true;
					break;

				case moviePlayState.pausedMiddle:
					btnFastBackwardEnabled = true;
					IsFirstFrameLoaded = false;
					IsRecording = false;
					btnStepBackwardEnabled = true;
					btnPlayEnabled = true;
					btnStepForwardEnabled = true;
					btnFastForwardEnabled = true;
					break;

				case moviePlayState.pausedEnd:
					btnFastBackwardEnabled = true;
					IsFirstFrameLoaded = false;
					IsRecording = false;
					btnStepBackwardEnabled = true;
					btnPlayEnabled = true;
					btnStepForwardEnabled = false;
					btnFastForwardEnabled = false;
					btnCaptureImageEnabled = true;
					break;

				// IsFirstFrameLoaded is true only in unplayable, recording and streaming; the
				// playback states set it to false.
				case moviePlayState.unplayable:
					btnFastBackwardEnabled = false;
					IsFirstFrameLoaded = true;
					IsRecording = false;
					btnStepBackwardEnabled = false;
					btnPlayEnabled = false;
					btnStepForwardEnabled = false;
					btnFastForwardEnabled = false;
					btnCaptureImageEnabled = false;
					break;

				case moviePlayState.recording:
					btnFastBackwardEnabled = false;
					IsFirstFrameLoaded = true;
					IsRecording = true;
					btnStepBackwardEnabled = false;
					btnPlayEnabled = false;
					btnStepForwardEnabled = false;
					btnFastForwardEnabled = false;
					btnCaptureImageEnabled = false;
					break;

				// Streaming disables every movie button but keeps capture enabled for live
				// snapshots.
				case moviePlayState.streaming:
					btnFastBackwardEnabled = false;
					IsFirstFrameLoaded = true;
					btnStepBackwardEnabled = false;
					btnPlayEnabled = false;
					btnStepForwardEnabled = false;
					btnFastForwardEnabled = false;
					btnCaptureImageEnabled = true;
					break;

				default:
					break;
			}
		}

		/// <summary>
		/// Saves marker colours and the file, then clears MarkersChanged so the save prompt is not
		/// shown again. InitialImageModified stays true once any save hit the initial title.
		/// </summary>
		private void Save(IsiImageSource imageSource, IDebuggingLogger log)
		{
			// The cast throws if the source's Image does not implement IIsiImageFile.
			imageSource.SaveMarkersColors();
			((IIsiImageFile) imageSource.Image).SaveFile(log, false);
			// The save is counted as touching the initial file only when the source's current
			// title equals its initial title.
			InitialImageModified = InitialImageModified || imageSource.Title == imageSource.InitialTitle;
			imageSource.MarkersChanged = false;
		}
	}
}
