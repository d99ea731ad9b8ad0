/*
 * A WPF templated control that plays an AVI through a MediaElement but shows each frame by drawing
 * its own bitmap, taken from an IsiImageSource for the current Position, into an Image part.
 * Initialize runs from both OnApplyTemplate and the ImageSource change callback, so it takes
 * effect once both the template parts and a source exist. Initialize waits for the file, loads it,
 * and hooks the media events and the source's PropertyChanged. Play, FastForward and Rewind set
 * the shared mode flags and start a 5 ms DispatcherTimer whose OnTick copies the playback position
 * into Position and re-renders. Stepping and seeking move the media position directly, reuse
 * OnTick, and report first or last frames to the source.
 */
using Selmetra.Controls.IrAnalysis.Models;
using System;
using System.ComponentModel;
using System.IO;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Threading;
using Image = System.Windows.Controls.Image;

namespace Selmetra.Controls.IrAnalysis.Controls
{
    [TemplatePart(Name = "PART_MediaElement", Type = typeof (MediaElement))]
    [TemplatePart(Name = "PART_Image", Type = typeof (Image))]
    public class IrMovieControl : Control
    {
        /// <summary>
        /// Both template parts are resolved in OnApplyTemplate; the playback methods dereference
        /// them, and ImageSource, without null checks, so they need the template applied and a
        /// source set first.
        /// </summary>
        private MediaElement _mediaElement;
        private Image _partImage;
        private readonly DispatcherTimer _timer;
        private readonly DispatcherTimer _seekTimer;
        private bool _isPlaying;
        /// <summary>
        /// Passed to GetFrameBitmap on every render: true for normal play and frame stepping, false
        /// for fast-forward, rewind and seeking.
        /// </summary>
        private bool _isGraphing;
        /// <summary>
        /// In rewind the media element is not played; OnTick instead moves Position back by 100 ms
        /// per tick.
        /// </summary>
        private bool _isRewind;
        private bool _isFastForward;

        public static readonly DependencyProperty ImageSourceProperty;
        public static readonly DependencyProperty DurationProperty;
        public static readonly DependencyProperty PositionProperty;

        /// <summary>
        /// Frame map index last handled by SeekTimer_Tick, so a seek tick re-renders only when the
        /// frame changes; MediaOpened resets it to 0.
        /// </summary>
        private int _oldSeekFrameIndex;

        static IrMovieControl()
        {
            // OnImageSourceChanged re-wires the control whenever a new source object is assigned.
            ImageSourceProperty = DependencyProperty.Register("ImageSource", typeof (IsiImageSource),
                typeof (IrMovieControl), new PropertyMetadata(null, OnImageSourceChanged));

            DurationProperty = DependencyProperty.Register("Duration", typeof (int), typeof (IrMovieControl),
                new PropertyMetadata(0));

            PositionProperty = DependencyProperty.Register("Position", typeof (int), typeof (IrMovieControl),
                new PropertyMetadata(0));

            DefaultStyleKeyProperty.OverrideMetadata(typeof (IrMovieControl),
                new FrameworkPropertyMetadata(typeof (IrMovieControl)));
        }

        public bool IsPlaying
        {
            get { return _isPlaying; }
            // Only writes the flag; it neither starts nor stops the timer or the media element.
            set { _isPlaying = value; }
        }

        public IrMovieControl()
        {
            _timer = new DispatcherTimer();
            // DispatcherTimer ticks on the dispatcher thread, so the handlers can touch the
            // MediaElement and the Image directly.
            _timer.Interval = new TimeSpan(0, 0, 0, 0, 5);
            _timer.Tick += Timer_Tick;

            _seekTimer = new DispatcherTimer();
            _seekTimer.Interval = new TimeSpan(0, 0, 0, 0, 5);
            // Runs only between StartSeek and StopSeek, polling Position for changes made by other
            // code.
            _seekTimer.Tick += SeekTimer_Tick;
        }

        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();

            _mediaElement = GetTemplateChild("PART_MediaElement") as MediaElement;
            if (_mediaElement == null)
            {
                throw new NullReferenceException("PART_MediaElement");
            }

            _partImage = GetTemplateChild("PART_Image") as Image;
            if (_partImage == null)
            {
                throw new NullReferenceException("PART_Image");
            }

            // Initialize reads ImageSource.AviFilePath, so a control whose template is applied
            // before ImageSource is set is initialised once ImageSource is assigned.
            Initialize();
        }

        /// <summary>
        ///     The image source to use for file(s) containing the image data.
        /// </summary>
        public IsiImageSource ImageSource
        {
            get { return (IsiImageSource) GetValue(ImageSourceProperty); }
            set { SetValue(ImageSourceProperty, value); }
        }

        private static void OnImageSourceChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var control = d as IrMovieControl;
            if (control == null)
                return;

            var oldSource = e.OldValue as IsiImageSource;
            if (oldSource != null)
            {
                // Detaching the old source stops its display-setting changes from re-rendering
                // this control.
                oldSource.PropertyChanged -= control.OnImageSourcePropertyChanged;
            }

            // Always reset the IRMovieImage when the image source has changed.
            control.Reset();

            if (e.NewValue is IsiImageSource)
            {
                control.Initialize();
            }
        }

        /// <summary>
        ///     Duration of the movie in milliseconds
        /// </summary>
        public int Duration
        {
            get { return (int) GetValue(DurationProperty); }
            set { SetValue(DurationProperty, value); }
        }

        /// <summary>
        ///     Current playback position in milliseconds
        /// </summary>
        public int Position
        {
            get { return (int) GetValue(PositionProperty); }
            set { SetValue(PositionProperty, value); }
        }

        /// <summary>
        ///     Plays or pause the movie
        /// </summary>
        public void Play()
        {
            // Should we pause?
            if (_isPlaying)
            {
                // Play is a toggle: calling it while playing pauses.
                Pause();
            }
            else
            {
                _isRewind = false;
                _isFastForward = false;
                _isGraphing = true;

                // Restores normal speed after a fast-forward set it to 2.
                _mediaElement.SpeedRatio = 1;

                // Are we on the last frame?
                if (ImageSource.IsLastVideoFrame)
                {
                    // Playing from the last frame restarts at 0 and clears the marker graph data,
                    // so the graph begins again with the movie.
                    _mediaElement.Stop();
                    Position = 0;
                    ImageSource.ClearMarkersGraphData();
                }

                _Play();
            }
        }

        private void _Play()
        {
            _isPlaying = true;
            // The media is moved to Position first, so playback resumes wherever a seek, step or
            // rewind last left Position.
            _mediaElement.Position = TimeSpan.FromMilliseconds(Position);
            _timer.Start();

            // During rewind only the timer runs; OnTick walks Position backwards while the media
            // stays paused.
            if (!_isRewind)
            {
                _mediaElement.Play();
            }
        }

        /// <summary>
        ///     Pause the movie
        /// </summary>
        public void Pause()
        {
            // Clearing both mode flags means the next FastForward or Rewind starts a mode rather
            // than toggling it off.
            _isPlaying = false;
            _isRewind = false;
            _isFastForward = false;
            _timer.Stop();

            // Pause can be reached before a template is applied, for example through OnMediaEnded
            // or public calls.
            if (_mediaElement != null)
            {
                _mediaElement.Pause();
            }
        }

        /// <summary>
        ///     Forward the movie at twice the normal speed
        /// </summary>
        public void FastForward()
        {
            // A second FastForward or Rewind while either mode is active pauses instead of
            // switching modes.
            if (_isRewind || _isFastForward)
            {
                Pause();
                return;
            }

            _isRewind = false;
            _isFastForward = true;
            _isGraphing = false;
            _mediaElement.SpeedRatio = 2;

            _Play();
        }

        /// <summary>
        ///     Play the movie backward
        /// </summary>
        public void Rewind()
        {
            // Rewind keeps the current SpeedRatio; only the timer-driven Position change moves
            // backwards.
            if (_isRewind || _isFastForward)
            {
                Pause();
                return;
            }

            _isRewind = true;
            _isFastForward = false;
            _isGraphing = false;
            _Play();
        }

        /// <summary>
        ///     Step backward one movie frame
        /// </summary>
        public void StepBackward()
        {
            if (_isRewind || _isFastForward)
            {
                Pause();
                return;
            }

            if (_isPlaying)
            {
                Pause();
            }

            // Position is mapped to a frame index and the previous frame's time is looked up, e.g.
            // index 10 gives GetFrameMilliseconds(9).
            var mapIndex = ImageSource.GetFrameMapIndexFromMilliseconds(Position);

            // Calc previous frame milliseconds.
            var previousMilliseconds = ImageSource.GetFrameMilliseconds(mapIndex - 1);

            _mediaElement.Position = TimeSpan.FromMilliseconds(previousMilliseconds);
            _isGraphing = true;

            // OnTick reads the media position back into Position and renders that frame.
            OnTick();

            // Stepping onto the first frame is treated like reaching the end: playback pauses and
            // OnSourceFinished is raised.
            if (ImageSource.IsFirstVideoFrame)
            {
                OnMediaEnded();
            }
        }

        /// <summary>
        ///     Step forward one movie frame
        /// </summary>
        public void StepForward()
        {
            if (_isRewind || _isFastForward)
            {
                Pause();
                return;
            }

            if (_isPlaying)
            {
                Pause();
            }

            int mapIndex = ImageSource.GetFrameMapIndexFromMilliseconds(Position);

            // Calc next frame milliseconds.
            int nextMilliseconds = ImageSource.GetFrameMilliseconds(mapIndex + 1);

            _mediaElement.Position = TimeSpan.FromMilliseconds(nextMilliseconds);
            _isGraphing = true;

            OnTick();

            // Reaching the last frame by stepping raises the same end handling as playback ending.
            if (ImageSource.IsLastVideoFrame)
            {
                OnMediaEnded();
            }
        }

        public void StartSeek()
        {
            _seekTimer.Start();
        }

        public void StopSeek()
        {
            _seekTimer.Stop();
        }

        private void SeekTimer_Tick(object sender, EventArgs e)
        {
            // Two Positions that map to the same frame index produce no work, so repeated ticks on
            // one frame do not re-render.
            var frameIndex = ImageSource.GetFrameMapIndexFromMilliseconds(Position);

            // Did the index change?

            if (_oldSeekFrameIndex == frameIndex)
            {
                return;
            }

            _oldSeekFrameIndex = frameIndex;

            _isGraphing = false;
            // The media is moved to Position, then OnTick copies the media position back into
            // Position before rendering.
            _mediaElement.Position = TimeSpan.FromMilliseconds(Position);

            OnTick();

            // At either end of the clip the timer stops only if another video exists in that
            // direction, then OnSourceFinished is raised; otherwise each changed frame raises
            // OnSourceSeek.
            if (ImageSource.IsFirstVideoFrame || ImageSource.IsLastVideoFrame)
            {
                if ((ImageSource.HasNextVideo && ImageSource.IsLastVideoFrame) ||
                    (ImageSource.HasPreviousVideo && ImageSource.IsFirstVideoFrame))
                {
                    _seekTimer.Stop();
                }

                ImageSource.OnSourceFinished();
            }
            else
            {
                ImageSource.OnSourceSeek();
            }
        }

        private void Initialize()
        {
            // A no-op until both the template and ImageSource exist, which is why both
            // OnApplyTemplate and the property callback call it.
            if (_mediaElement != null && ImageSource != null)
            {
                // Manual states let the explicit Play, Pause and Stop calls in this class control
                // the media.
                _mediaElement.LoadedBehavior = MediaState.Manual;
                _mediaElement.UnloadedBehavior = MediaState.Manual;
                // Removing before adding keeps repeated Initialize calls from subscribing the
                // handlers twice.
                _mediaElement.MediaOpened -= MediaElement_MediaOpened;
                _mediaElement.MediaEnded -= MediaElement_MediaEnded;
                _mediaElement.MediaOpened += MediaElement_MediaOpened;
                _mediaElement.MediaEnded += MediaElement_MediaEnded;

                // Wait (for a limited number of tries) until the file is ready to be opened.
                int tries = 40;
                // --tries is evaluated only while the file is missing or locked; from 40 it allows
                // 39 sleeps of 250 ms (about 9.75 s) on the calling thread, after which the source
                // is set anyway.
                while ((!File.Exists(ImageSource.AviFilePath) ||
                        IsFileLocked(ImageSource.AviFilePath)) && (--tries > 0))
                {
                    Thread.Sleep(250);
                }

                _mediaElement.Source = new Uri(ImageSource.AviFilePath);

                // This will force the media element to open, triggering the media opened event.
                _mediaElement.Stop();

                // Subscribe to IsiImageSource changed events
                ImageSource.PropertyChanged -= OnImageSourcePropertyChanged;
                // Detach then attach, so a source initialised twice gets one handler.
                ImageSource.PropertyChanged += OnImageSourcePropertyChanged;

                // The frame at the current Position is drawn straight away, then FirstFrameLoaded
                // is raised.
                RenderFrame();
                OnFirstFrameLoaded();
            }
        }

        protected bool IsFileLocked(string fileName)
        {
            var file = new FileInfo(fileName);
            FileStream stream = null;

            try
            {
                // With FileShare.None any other open handle on the file makes this open fail with
                // IOException; a successful open is closed again in the finally block.
                stream = file.Open(FileMode.Open, FileAccess.ReadWrite, FileShare.None);
            }
            catch (IOException)
            {
                //the file is unavailable because it is:
                //still being written to
                //or being processed by another thread
                //or does not exist (has already been processed)
                return true;
            }
            catch (UnauthorizedAccessException)
            {
                //the file cannot be opened for writing; let the media element read it
                return false;
            }
            finally
            {
                if (stream != null)
                {
                    stream.Close();
                }
            }

            //file is not locked
            return false;
        }

        /// <summary>
        ///     The avi file has been opened by the media element.
        /// </summary>
        private void MediaElement_MediaOpened(object sender, RoutedEventArgs e)
        {
            _oldSeekFrameIndex = 0;
            // Play followed by Stop leaves the media stopped at its start; Position and the marker
            // graph are reset to match.
            _mediaElement.Play();
            _mediaElement.Stop();
            Position = 0;

            ImageSource.ClearMarkersGraphData();

            // One millisecond is taken off the natural length, e.g. 10000 ms gives Duration 9999;
            // this reads NaturalDuration.TimeSpan, which needs the opened media to report a time
            // span.
            Duration = (int) (_mediaElement.NaturalDuration.TimeSpan.TotalMilliseconds) - 1;
            // Assign the total duration of the video in milliseconds.
            ImageSource.MediaTotalDuration = Duration;
        }

        /// <summary>
        ///     Handle movie ended
        /// </summary>
        private void MediaElement_MediaEnded(object sender, RoutedEventArgs e)
        {
            // On natural end the control jumps Position to Duration and renders that last frame
            // before stopping.
            Position = Duration;
            RenderFrame();
            OnMediaEnded();
        }

        /// <summary>
        /// Shared end handling for natural media end, stepping onto the first or last frame, and
        /// rewind reaching the start.
        /// </summary>
        private void OnMediaEnded()
        {
            _isRewind = false;
            // Stop the movie.
            Pause();

            // Trigger the source finished event for any user controls that are listening.
            ImageSource.OnSourceFinished();
        }

        private void OnImageSourcePropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Ignore if currently loading a new AVI.
            if (ImageSource.IsLoadingVideo)
            {
                return;
            }

            switch (e.PropertyName)
            {
                case "LowRange":
                case "HighRange":
                case "AlarmLowRange":
                case "AlarmHighRange":
                case "Saturation":
                case "TemperatureAlarm":
                case "IsAutoScale":
                case "BlendingLevel":
                case "Palette":
                    // While playing, the timer re-renders on every tick, so display-setting
                    // changes are drawn immediately only when paused.
                    if (!_isPlaying)
                    {
                        RenderFrame();
                    }
                    break;
                case "Image":
                    // A new image reloads the AVI without the file-ready wait used by Initialize,
                    // and then sets Position back to 0.
                    _mediaElement.Source = new Uri(ImageSource.AviFilePath);
                    _mediaElement.Stop();
                    RenderFrame();
                    OnFirstFrameLoaded();
                    Position = 0;
                    break;
            }
        }

        private void RenderFrame()
        {
            if (_partImage != null && ImageSource != null)
            {
                // The bitmap is locked read-only and its pixels are read as 32-bit BGRA into a WPF
                // BitmapSource; the buffer size is stride times height, e.g. stride 2560 for a
                // 640-pixel-wide row by 480 rows gives 1,228,800 bytes.
                var bitmap = ImageSource.GetFrameBitmap(Position, _isGraphing);
                var rect = new System.Drawing.Rectangle(0, 0, bitmap.Width, bitmap.Height);

                var bitmapData = bitmap.LockBits(rect,
                    System.Drawing.Imaging.ImageLockMode.ReadOnly, bitmap.PixelFormat);

                BitmapSource bitmapSource = BitmapSource.Create(
                    bitmap.Width, bitmap.Height,
                    bitmap.HorizontalResolution, bitmap.VerticalResolution,
                    PixelFormats.Bgra32,
                    null,
                    bitmapData.Scan0,
                    bitmapData.Stride*bitmap.Height,
                    bitmapData.Stride);

                bitmap.UnlockBits(bitmapData);

                _partImage.Source = bitmapSource;
            }
        }

        private void Reset()
        {
            // Does nothing before the template is applied; otherwise it pauses and clears both the
            // shown frame and the media source.
            if (_partImage != null && _mediaElement != null)
            {
                Pause();

                _partImage.Source = null;
                _mediaElement.Source = null;
            }
        }

        private void Timer_Tick(object sender, EventArgs e)
        {
            OnTick();
        }

        private void OnTick()
        {
            // Rewind subtracts 100 ms per tick and clamps at 0 (e.g. 250, 150, 50, 0); other modes
            // copy the media element's position.
            Position = _isRewind
                ? Math.Max(Position - 100, 0)
                : (int) _mediaElement.Position.TotalMilliseconds;

            RenderFrame();

            if (_isRewind)
            {
                // When rewind reaches the first frame, Position is pinned to 0 and the end
                // handling pauses and raises OnSourceFinished.
                if (ImageSource.IsFirstVideoFrame)
                {
                    Position = 0;
                    OnMediaEnded();
                }
            }
        }

        /// <summary>
        /// Raised after each Initialize and after each reload triggered by an "Image" property
        /// change.
        /// </summary>
        public event EventHandler FirstFrameLoaded;

        private void OnFirstFrameLoaded()
        {
            if (FirstFrameLoaded != null)
                FirstFrameLoaded(this, EventArgs.Empty);
        }
    }
}
