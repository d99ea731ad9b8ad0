/*
 * A WPF user control that plays an infrared movie in the GalneTor MediaElement and keeps two image
 * overlays, infrared and markup, lined up with the video. Setting Movie passes the IRMovie to
 * convertAVItoFile. When the movie has no file name, that method writes the movie blob to a
 * temporary .AVI file, then calls PrepareToPlay. The MediaOpened handler reads the duration, trims
 * the frame map to it, and briefly plays and pauses the player. While the movie plays, a 5 ms
 * DispatcherTimer reads the player position, binary-searches the frame map for the matching
 * overlay frame, and calls setInfraredFileSource, which fetches overlay bitmaps from the movie and
 * raises FrameChange. Button handlers step, seek, rewind and change speed, and the
 * CurrentPlayState setter keeps the buttons' enabled state in step with the play state.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Diagnostics;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Data;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media.Imaging;
using System.Threading;
using System.Drawing;
using System.IO;
using IRAn = Selmetra.Thermography.IRAccess;
using Selmetra.Thermography.IRAccess.Language;
using IEntr = Selmetra.Thermography.IRAccess.FrameMapEntry;
using System.Windows.Threading;
using Selmetra.Thermography.IRAccess;
using Point = System.Windows.Point;
using Size = System.Windows.Size;

using System.Security.Cryptography;


namespace Selmetra.Thermography.SmartView.MovieControlLibrary
{
    public partial class MovieControl : System.Windows.Controls.UserControl
    {

        /// <summary>
        /// DeleteObject releases a GDI object handle. DeleteFrames passes it the handle returned by
        /// Bitmap.GetHbitmap for each overlay image.
        /// </summary>
        [DllImport("gdi32")]

        private static extern bool
            DeleteObject(
                IntPtr hObject
                // handle to graphic object
                );
        #region Class enums and constructors

        /// <summary>
        /// Defines the possible states for the movie control
        /// </summary>
        public enum moviePlayState { playing, pausedBeginning, pausedMiddle, pausedEnd, unplayable };
        /// <summary>
        /// Assigning any of these values through CurrentException also switches the control to the
        /// unplayable state, including noProblem. A caller must set the play state again afterwards
        /// to re-enable the buttons.
        /// </summary>
        public enum exceptionTypes { noProblem, notEnoughDsk, failedTempFile, corruptedFile, unplayableVideo };
        public enum verticalMovement { noMovement, moveUp, moveDown };
        /// <summary>
        /// Stays unknown after construction. GalneTor_MediaOpened sets loadSuccessful and
        /// GalneTor_MediaFailed sets loadFailed. The play, step, seek, speed and export handlers
        /// act only when the status is loadSuccessful.
        /// </summary>
        public enum movieLoadStatus { unknown, loadSuccessful, loadFailed };

        public enum controlToRotate { movie, IRpicture, markupPicture };


        /// <summary>
        /// Signature of MovieFrameRequest, which the export button raises with no arguments after
        /// the load check passes.
        /// </summary>
        public delegate void MovieFrameRequestHandler();
        /// <summary>
        /// Function prototype for the callback provided by the hosting application that will
        /// be invoked when a change in the playback position occurs.
        /// </summary>
        public delegate void FrameChangeHandler(int frameIndex);
        /// <summary>
        /// Signature of StateChange. The AviIsPlaying setter reports only playing or pausedMiddle
        /// through it, while MediaOpened and slider seeks pass whatever CurrentPlayState currently
        /// holds.
        /// </summary>
        public delegate void StateChangeHandler(moviePlayState playState);

        /// <summary>
        /// Backing field of CurrentPlayState. Write through the property so that setMovieButtons
        /// runs; writing the field directly leaves the buttons unchanged.
        /// </summary>
        private moviePlayState currentPlayState = moviePlayState.pausedBeginning;
        private exceptionTypes currentException;
        private movieLoadStatus currentMovieLoadStatus;

        /// <summary>
        /// MediaFailed reloads the same file at most this many times, sleeping 500 ms before each
        /// reload, and only then reports the failure. convertAVItoFile resets movieLoadRetryCount
        /// and movieLoadFailureHandled for each new movie, so the error box appears at most once
        /// per movie.
        /// </summary>
        private const int maxMovieLoadRetries = 20;
        private int movieLoadRetryCount;
        private bool movieLoadFailureHandled;

        /// <summary>
        /// MediaOpened sets this true, and convertAVItoFile sets it false after it hands a file to
        /// the player. btnPlay_Click treats false as an unplayable video.
        /// </summary>
        private bool movieOpenedOK;
        /// <summary>
        /// While true, PrepareToPlay clears both overlay images before the new source shows.
        /// playAVI and MediaOpened set it back to false.
        /// </summary>
        private bool firstTimeOpen = true;
        /// <summary>
        /// atEndOfAVI makes the next playAVI start again from zero and is cleared on any move back.
        /// atStartOfAVI makes btnLast_Click restart the timer before it jumps to the end.
        /// </summary>
        private bool atEndOfAVI;
        private bool atStartOfAVI;
        private bool aviIsPlaying;

        private List<string> IR_ImageSourceList = new List<string>();
        /// <summary>
        /// setInfraredFileSource maps int.MaxValue to frame 0, so this value makes the first
        /// overlay show rather than being used as an index.
        /// </summary>
        private int currentIRFrameNumber = int.MaxValue; // start with an invalid number
        private double IRopacity = 1.0;
        private double Markupopacity = 1.0;
        /// <summary>
        /// startingSpeedRatio is the player's ratio captured after the first open. savedSpeedRatio
        /// is the ratio the user picked; playAVI reapplies it, and the position text shows it, as
        /// in "2x".
        /// </summary>
        private double startingSpeedRatio = 1.0;
        private double savedSpeedRatio = 1.0;

        private int durationInMinutes;
        private int durationInSeconds;
        private int durationInMilleseconds;
        /// <summary>
        /// totalDurationInMilleseconds is the natural duration minus 1 ms and also serves as the
        /// slider maximum. currentVideoPositionInMilleseconds is refreshed from _currentPos by the
        /// timer tick and by CalculateCurrentPosition.
        /// </summary>
        private int totalDurationInMilleseconds;
        private int currentVideoPositionInMilleseconds;

        /// <summary>
        /// Drives overlay and slider updates during playback. It runs only between a play start and
        /// the next pause, end, step or seek.
        /// </summary>
        private DispatcherTimer dispatcherTimer;

        private string tempPathforAVI;               //  "c:\work\Thermal_Movies\Thermal_Movie000_001.avi"
        private string tempFullPathforAVI;   //  "c:\temp\tmpeb0f.tmp.avi"

        /// <summary>
        /// The MediaFailed handler and the frozen-player reload both reopen this path, so it must
        /// hold the path most recently passed to PrepareToPlay.
        /// </summary>
        private string reloadFilePath = "";  // saves the original source file path used when first opened

        /// <summary>
        /// One entry per overlay frame with its millisecond reading. The binary search relies on
        /// the readings ascending. Null means the movie has no overlay frames, and the step buttons
        /// then move by whole seconds instead.
        /// </summary>
        private IRAn.FrameMapEntry[] frameMap = null;
        private IRAccess.IRMovie movie = null;

        /// <summary>
        /// _currentPos is the last player position read by the timer tick. When a frame map exists,
        /// CalculateCurrentPosition snaps it to the start of its overlay frame.
        /// _startingMovieTimestamp is taken from it on each rewind to the beginning.
        /// </summary>
        private TimeSpan _currentPos;
        private DateTime _startingMovieTimestamp;

        /// <summary>
        /// buttonclick_SetVolume reads this to check or uncheck the mute button, and PrepareToPlay
        /// resets it to 100 for each new file.
        /// </summary>
        public double soundVolume = 100.0;

        /// <summary>
        /// Only 0, 90, 180 and 270 get specific handling in getVerticalMovement,
        /// GetAVIScreenShotAsOutputStream and determineNewPosition.
        /// </summary>
        private int degreesOfRotation = 0;

        /// <summary>
        /// Pixel size of the video itself, from one of three sources: fixed for two file types in
        /// convertAVItoFile, read from the movie blob, or copied from the player's natural size in
        /// MediaOpened while still zero. orthogonallyRotateAVI derives its rotation centre from
        /// these values.
        /// </summary>
        private double originalAVIWidth = 0.0;
        private double originalAVIHeight = 0.0;
        /// <summary>
        /// Offsets and pixel sizes of the infrared and markup overlays inside the video frame,
        /// copied from the overlay frames that the movie returns.
        /// </summary>
        private Point IRLocWithinAVI = new Point();
        private Point MarkupLocWithinAVI = new Point();
        private System.Drawing.Size IRsize = new System.Drawing.Size();
        private System.Drawing.Size MUsize = new System.Drawing.Size();

        private TemperatureUnit displayTemperatureUnits = TemperatureUnit.Celsius;

        public const float XposAdjust = .96f; // fudge factor to make 640 use the image properly (probably to be researched further)
        public const float YposAdjust = 0.9580838f; // fudge factor to make 480 use the image properly (probably to be researched further)
        /// <summary>
        /// Each rectangle is overwritten whenever the matching property is read.
        /// setInfraredFileSource falls back to originalAVIHeight when the cached movie rectangle
        /// still has zero height.
        /// </summary>
        private Size viewboxNewSize;
        private Rect borderRootRectangle = new Rect(new Point(0.0, 0.0), new Size());
        private Rect movieRootRectangle = new Rect(new Point(0.0, 0.0), new Size());
        private Rect irRootRectangle = new Rect(new Point(0.0, 0.0), new Size());
        private Rect muRootRectangle = new Rect(new Point(0.0, 0.0), new Size());

        // maximum playback speed ratio change possible on AVIs
        private const double maxSpeedRatio = 4.0;

        // calculated in seconds (sample MOV has last frame number of 1118 ms but actually ends at 1040 because it has 26fps, not 27,
        // and 1400 because it has 35fps not 40
        // now set to be the last frame minus a small fudge factor of 5
        private int lastFrameTimeMS = 0;
        //  time per frame on AVI
        private const int aviFrameTime = 1000;
        // size of a rewind on an AVI when in index-based mode
        private const int lastFrameRewind = 5;
        // finer-tuned rewind when in standard time resolution AVI mode
        private const int lastTimeBasedRewind = 500;

        /// <summary>
        /// -1 means no full overlay refresh has happened yet. Otherwise it holds the frame of the
        /// last full refresh, which lets neighbouring frames skip redrawing the markers.
        /// </summary>
        private int _mostRecentlyDisplayedMarkerOverlay = -1;

        /// <summary>
        /// reloadingMediaElement marks that the next MediaOpened comes from a frozen-player reload,
        /// so playback resumes afterwards. reloadRetryCount counts those reloads and is cleared
        /// once the player is seen moving forward.
        /// </summary>
        private bool reloadingMediaElement = false;
        private int reloadRetryCount = 0;
        private const int reloadRetryMax = 10;  //  numbers 2 or less will cause problems
        /// <summary>
        /// The frame whose overlays were fetched last. During playback, a sync to the same frame
        /// returns early without calling into the movie.
        /// </summary>
        private int displayedIRFrameNumber = int.MaxValue;

        /// <summary>
        /// (-1, -1) means the pointer has not moved over the overlay yet, so RefreshMouseValue has
        /// no readout to redo.
        /// </summary>
        private Point _lastKnownMousePosition = new Point(-1.0, -1.0);

        public MovieControl()
        {
            InitializeComponent();
            UpdateTooltips();
            // The control starts unplayable, with every transport button disabled, until a movie
            // opens successfully.
            CurrentPlayState = moviePlayState.unplayable;
            // The handler is registered on the whole control with handledEventsToo set, so the
            // button release is seen even after the slider has marked the event handled.
            // slider_MouseLeftButtonUp then checks that the pointer is actually over the slider.
            this.AddHandler(Slider.MouseLeftButtonUpEvent, new MouseButtonEventHandler(slider_MouseLeftButtonUp), true);
            // Creates the timer and wires its Tick handler but leaves it stopped.
            initializeDispatcherTimer();
        }

        /// <summary>
        /// The finalizer runs the same temp-file and overlay-bitmap cleanup as the Unloaded
        /// handler, in case that cleanup has not run.
        /// </summary>
        ~MovieControl()
        {
            deleteTempAVIfile();
            if (frameArray != null)
            {
                DeleteFrames(frameArray);
                frameArray = null;
            }
        }


        /// <summary>
        /// The player is stopped, closed and dropped first. With GalneTor null, deleteTempAVIfile
        /// skips its player step and only deletes the temp file.
        /// </summary>
        private void ObdaVan_Unloaded(object sender, RoutedEventArgs e)
        {
            // clean up!
            if (GalneTor != null)
            {
                GalneTor.Stop();
                GalneTor.Close();
                GalneTor = null;
            }
            deleteTempAVIfile();
            if (frameArray != null)
            {
                DeleteFrames(frameArray);
                frameArray = null;
            }

        }

        /// <summary>
        /// Each button gets its own ToolTip instance, whose text LanguageLookup returns for a fixed
        /// key.
        /// </summary>
        private void UpdateTooltips() //1N-EF, Assigned values to Movie player tooltip by calling strings from dictionary
        {
            ToolTip tt; //1N-EF: Created tool tip object
            tt = new ToolTip();
            tt.Content = LanguageLookup.GetString("TOOLTIP_MOVIE_GOTO_BEGINNING");//1N-EF: Fetched tooltip values from dictionary method
            btnFirst.ToolTip = tt;
            tt = new ToolTip();
            tt.Content = LanguageLookup.GetString("TOOLTIP_MOVIE_GOTO_END");//1N-EF: Fetched tooltip values from dictionary method
            btnLast.ToolTip = tt;
            tt = new ToolTip();
            tt.Content = LanguageLookup.GetString("TOOLTIP_MOVIE_EXPORT_TO_IS2");//1N-EF: Fetched tooltip values from dictionary method
            btnExport.ToolTip = tt;
            tt = new ToolTip();
            tt.Content = LanguageLookup.GetString("TOOLTIP_MOVIE_BACK_1_FRAME");//1N-EF: Fetched tooltip values from dictionary method
            btnMoveBackward.ToolTip = tt;
            tt = new ToolTip();
            tt.Content = LanguageLookup.GetString("TOOLTIP_MOVIE_FORWARD_1_FRAME");//1N-EF: Fetched tooltip values from dictionary method
            btnMoveForward.ToolTip = tt;
            tt = new ToolTip();
            tt.Content = LanguageLookup.GetString("TOOLTIP_MOVIE_SPEED_UP");//1N-EF: Fetched tooltip values from dictionary method
            btnSpeedUp.ToolTip = tt;
            tt = new ToolTip();
            tt.Content = LanguageLookup.GetString("TOOLTIP_MOVIE_SLOW_DOWN");//1N-EF: Fetched tooltip values from dictionary method
            btnSlowDown.ToolTip = tt;
            tt = new ToolTip();
            tt.Content = LanguageLookup.GetString("TOOLTIP_MOVIE_PLAYPAUSE");//1N-EF: Fetched tooltip values from dictionary method
            btnPlay.ToolTip = tt;
            tt = new ToolTip();
            tt.Content = LanguageLookup.GetString("TOOLTIP_MOVIE_VOLUME");//1N-EF: Fetched tooltip values from dictionary method
            btnMute.ToolTip = tt;
        } 

 

        /// <summary>
        /// Stops the player and clears its Source before deleting, so the temp video is no longer
        /// the player's source. On the UI thread this runs at once and is followed by a 500 ms
        /// sleep; from another thread the stop is queued with BeginInvoke and the delete goes ahead
        /// without waiting for it. Delete errors are ignored, and the path is cleared either way,
        /// so a second call does nothing to the file.
        /// </summary>
        private void deleteTempAVIfile()
        {
            if (GalneTor != null)
            {
                if (GalneTor.Dispatcher.CheckAccess())
                {
                    GalneTor.Stop();
                    GalneTor.Source = null;

                    Thread.Sleep(lastTimeBasedRewind);
                }
                else
                {
                    GalneTor.Dispatcher.BeginInvoke(
                                        System.Windows.Threading.DispatcherPriority.Normal,
                                        new Action(
                                            delegate ()
                                            {
                                                GalneTor.Stop();
                                                GalneTor.Source = null;

                                                Thread.Sleep(lastTimeBasedRewind);
                                            }
                                        ));
                }
            }

            if (tempFullPathforAVI != null)
            {
                try
                {
                    File.Delete(tempFullPathforAVI);
                }
                catch
                {
                }
                tempFullPathforAVI = null;
            }

        }

        /// <summary>
        /// Removing the handler before adding it keeps a single Tick subscription no matter how
        /// often this is called. Starting and then stopping leaves the timer stopped; playAVI and
        /// atBeginningOfAVIproc start it when playback begins.
        /// </summary>
        private void initializeDispatcherTimer()
        {
            if (dispatcherTimer != null)
            {
                dispatcherTimer.Stop();
            }
            else
            {
                dispatcherTimer = new DispatcherTimer();
            }

            dispatcherTimer.Tick -= dispatcherTimer_Tick;
            dispatcherTimer.Tick += dispatcherTimer_Tick;
            dispatcherTimer.Interval = new TimeSpan(0, 0, 0, 0, 5);
            dispatcherTimer.Start();
            dispatcherTimer.Stop();
        }

        /// <summary>
        /// Accessor for property titled "MovieOpenedOK"
        /// </summary>
        public bool MovieOpenedOK
        {
            get { return movieOpenedOK; }
            set { movieOpenedOK = value; }
        }

        /// <summary>
        /// Access property movieFileName
        /// </summary>
        public string MovieFileName
        {
            // Returns the temp file path while one exists, otherwise the path last passed to
            // PrepareToPlay.
            get
            {
                if (string.IsNullOrEmpty(tempFullPathforAVI))
                    return reloadFilePath;
                else return tempFullPathforAVI;
            }
        }
        /// <summary>  
        /// Original AVI height and width
        /// </summary>
        public System.Drawing.SizeF OriginalAVISize
        {
            // Width first, then height, as floats. Both stay zero until a size source has been
            // found.
            get { return new SizeF((float)originalAVIWidth, (float)originalAVIHeight); }
        }

        /// <summary>
        /// Property that can be set and read to describe the movie's playback state.
        /// </summary>
        public moviePlayState CurrentPlayState
        {
            set { currentPlayState = value; setMovieButtons(currentPlayState); }
            get { return currentPlayState; }
        }

        /// <summary>
        /// Property that can be set to switch the movie to the "unplayable" state and then return information on why it could not be played.
        /// </summary>
        public exceptionTypes CurrentException
        {
            get { return currentException; }
            set { currentException = value; CurrentPlayState = moviePlayState.unplayable; }
        }

        /// <summary>
        /// Property that can be set to domment whether media element playback was successful
        /// </summary>
        public movieLoadStatus CurrentMovieLoadStatus
        {
            get { return currentMovieLoadStatus; }
            set { currentMovieLoadStatus = value; }
        }

        /// <summary>
        /// The setter raises StateChange on every assignment, even when the value does not change.
        /// </summary>
        public bool AviIsPlaying
        {
            get { return aviIsPlaying; }
            set
            {
                aviIsPlaying = value;
                if (StateChange != null)
                {
                    if (!aviIsPlaying)
                        StateChange(moviePlayState.pausedMiddle);
                    else
                        StateChange(moviePlayState.playing);

                }
            }
        }

        public IRAccess.IRMovie Movie
        {
            get { return movie; }
            // Stops the player if it is playing, then loads any non-null movie through
            // convertAVItoFile. Assigning null only drops the reference and leaves the current
            // video in the player.
            set
            {
                if (AviIsPlaying)
                    GalneTor.Stop();
                movie = value;
                if (movie != null)
                    convertAVItoFile(movie);
            }
        }

        /// <summary>
        /// Provides the absolute number of degrees to rotate this control
        /// </summary>
        public int DegreesOfRotation
        {
            get { return degreesOfRotation; }

            // The field is updated before getVerticalMovement runs, so inside that method
            // degreesOfRotation already equals value and only the matching inner case decides. The
            // rotation is applied only when a movie is set.
            set
            {
                degreesOfRotation = value;
                verticalMovement move = verticalMovement.noMovement;

                if (movie != null)
                {
                    move = (verticalMovement)getVerticalMovement(value);
                    orthogonallyRotateAVI(value, move);
                }
            }
        }
        /// <summary>
        /// Tracing through the setter: 0 gives noMovement, 90 gives moveDown, 180 gives noMovement
        /// and 270 gives moveDown. Any other angle, such as 45, gives noMovement. The result goes
        /// back as an int, and the caller casts it again.
        /// </summary>
        private int getVerticalMovement(int value)
        {
            verticalMovement move = verticalMovement.noMovement;
            switch (value)
            {
                case 0:
                case 90:
                case 180:
                case 270:
                    switch (degreesOfRotation)
                    {
                        case 0:
                            if (value == 90 || value == 270)
                                move = verticalMovement.moveDown;
                            else
                                move = verticalMovement.noMovement;
                            break;
                        case 90:
                            if (value == 0 || value == 180)
                                move = verticalMovement.noMovement;
                            else
                                move = verticalMovement.moveDown;
                            break;
                        case 180:
                            if (value == 0 || value == 180)
                                move = verticalMovement.noMovement;
                            else
                                move = verticalMovement.moveDown;
                            break;
                        case 270:
                            if (value == 0 || value == 180)
                                move = verticalMovement.moveDown;
                            else
                                move = verticalMovement.moveDown;
                            break;
                        default: return (int)move;
                    }
                    break;
            }
            return (int)move;
        }

        /// <summary>
        /// Property that controls what temp units are displayed.  If set to be "DevDefault", the device's
        /// native unit setting is displayed.  If set to some other unit, that (celcius, fahrenheit) is
        /// the used temperature unit on the overlays.
        /// </summary>
        public TemperatureUnit DisplayTemperatureUnits
        {
            get { return displayTemperatureUnits; }
            // Overlays are redrawn in the new units at once only while paused with a frame map
            // loaded. During playback the next timer tick draws with the new units.
            set
            {

                displayTemperatureUnits = value;
                if ((frameMap != null) && (CurrentPlayState != moviePlayState.unplayable) && (CurrentPlayState != moviePlayState.playing))
                    setInfraredFileSource(currentIRFrameNumber, true);
            }
        }

        /// <summary>
        /// Property that returns the movie overlay frame currently displayed
        /// </summary>
        public int DisplayedIRFrameNumber
        {
            // Returns currentIRFrameNumber, the frame picked by the last sync or overlay fetch.
            // Before any sync it is int.MaxValue.
            get { return currentIRFrameNumber; }
        }

        public double IROpacity
        {
            get { return IRopacity; }
            set { IRopacity = value; InfraRedImage.Opacity = value; }
        }

        public Rect MovieRootRectangle
        {
            // Reads the border rectangle first, then maps the player's render size into this
            // control's coordinates with TransformToAncestor. The result therefore includes the
            // player's rotation and layout offsets. It is also cached in movieRootRectangle for
            // setInfraredFileSource.
            get
            {
                var dummyBorderRootRectangle = BorderRootRectangle;     // Make sure the border has been arranged
                GeneralTransform movieRoot = GalneTor.TransformToAncestor(this);
                movieRootRectangle = movieRoot.TransformBounds(new Rect(new Point(0.0, 0.0), GalneTor.RenderSize));
                return movieRootRectangle;
            }
        }
        
        public Rect BorderRootRectangle
        {
            get
            {
                GeneralTransform BorderRoot = cntrlBorder.TransformToAncestor(this);
                borderRootRectangle = BorderRoot.TransformBounds(new Rect(new Point(0.0, 0.0), cntrlBorder.RenderSize));
                return borderRootRectangle; 
            }
        }
        public Rect IRRootRectangle
        {
            // Starts from the infrared image's offset inside the video, sized to its render size,
            // and maps that into control coordinates. determineNewPosition and RefreshMouseValue
            // depend on this rectangle.
            get
            {
                GeneralTransform IRRoot = InfraRedImage.TransformToAncestor(this);
                irRootRectangle = IRRoot.TransformBounds(new Rect(new Point(IRLocWithinAVI.X, IRLocWithinAVI.Y), InfraRedImage.RenderSize));
                return irRootRectangle; 
            }
        }
        public Rect MURootRectangle
        {
            // Same mapping as IRRootRectangle, applied to the markup image and its offset inside
            // the video.
            get
            {
                GeneralTransform MURoot = MarkupImage.TransformToAncestor(this);
                muRootRectangle = MURoot.TransformBounds(new Rect(new Point(MarkupLocWithinAVI.X, MarkupLocWithinAVI.Y), MarkupImage.RenderSize));
                return muRootRectangle;
            }
        }

        public double MarkupOpacity
        {
            get { return Markupopacity; }
            set { Markupopacity = value; MarkupImage.Opacity = value; }
        }
        /// <summary>
        /// Converts movie from IRAccess format to a file that's playable by media element
        /// </summary>
        /// <param name="IRmovieObject"></param>
        public void convertAVItoFile(IRAccess.IRMovie IRmovieObject)
        {
            // Cleared for every new movie, so MediaFailed gets a fresh set of retries and may show
            // its error box again.
            movieLoadFailureHandled = false;
            movieLoadRetryCount = 0;

            if (IRmovieObject == null) return;

            // (-1, -1) marks the size as unknown. GetMovieBlob fills it in only when the movie
            // comes as a blob.
            System.Drawing.Size aviSize = new System.Drawing.Size(-1, -1);
            FILE_TYPE movieFileType = IRmovieObject.GetFileType();

            // Export is turned off for the one file type that gets a portrait size below.
            if (movieFileType == FILE_TYPE.selmetra_CHM)
                btnExport.IsEnabled = false;
            else
                btnExport.IsEnabled = true;

            // CHM gets 480 wide by 640 high and JPG gets 640 by 480. Otherwise the size stays zero
            // until the blob supplies one, or MediaOpened copies the player's natural size.
            if (movieFileType == FILE_TYPE.selmetra_CHM)
            {
                originalAVIWidth = 480;
                originalAVIHeight = 640;
            }
            else if (movieFileType == FILE_TYPE.selmetra_JPG)
            {
                originalAVIWidth = 640;
                originalAVIHeight = 480;
            }
            else if (aviSize.Width != -1)
            {
                originalAVIWidth = aviSize.Width;
                originalAVIHeight = aviSize.Height;
            }
            else
            {
                originalAVIWidth = 0.0;
                originalAVIHeight = 0.0;
            }

            // Overlay sizes from the previous movie are cleared before the new frame map is read.
            IRsize.Width = 0;
            IRsize.Height = 0;
            MUsize.Width = 0;
            MUsize.Height = 0;
            movieRootRectangle.X = 0.0;

            // get the frame map information
            frameMap = IRmovieObject.GetFrameMap();
            // Both sentinels are reset so the first overlay fetch for the new movie is not skipped
            // as a repeat.
            currentIRFrameNumber = int.MaxValue;
            displayedIRFrameNumber = int.MaxValue;
            dispatcherTimer.Stop();
            GalneTor.Pause();
            Thread.Sleep(100); // this prevents object locked errors
            GalneTor.Stop();
            // With firstTimeOpen set, PrepareToPlay clears the old overlay images.
            firstTimeOpen = true;

            // The previous movie's temp file is removed before a new one may be written.
            deleteTempAVIfile();

            bool copyOK = true;

            string movieFileName = IRmovieObject.GetMovieFileName();
            // A movie with no file name is written from its blob to a temp .AVI file. When the
            // blob is null, movieFileName stays empty and PrepareToPlay later returns without
            // loading.
            if (string.IsNullOrEmpty(movieFileName))
            {
                var t0 = DateTime.Now;
                byte[] buff = IRmovieObject.GetMovieBlob(ref aviSize);
                if (buff != null)
                {
                    originalAVIWidth = aviSize.Width;
                    originalAVIHeight = aviSize.Height;
                    tempPathforAVI = System.IO.Path.GetTempFileName();  //  "c:\temp\tmpeb0f.tmp"

                    string x = System.IO.Path.GetExtension(tempPathforAVI);
                    int xpos = tempPathforAVI.LastIndexOf(x);
                    //  searches for extension at end of file path in temppathforAVI
                    //  matching with: (.tmp) from tempPathforAVI //  "c:\temp\tmpeb0f.tmp"
                    /*  using the sample temp file, xpos = 14    */
                    tempPathforAVI = tempPathforAVI.Remove(xpos);
                    //  tempPathforAVI : "c:\temp\tmpeb0f."  (length of 16)

                    tempFullPathforAVI = tempPathforAVI + ".AVI";
                    //  "c:\temp\tmpeb0f.AVI"

                    copyOK = writeByteArrayToFile(buff, tempFullPathforAVI);
                    //  creates file: "c:\temp\tmpeb0f.AVI"
                    //  this is the "new path" variable: "c:\temp\tmpeb0f.AVI"
                    //  that's why it's called "reload file path" 
                    if (!copyOK)
                    {
                        // Marks the control unplayable and stops here, leaving nothing loaded. If
                        // writeByteArrayToFile has already set notEnoughDsk, this overwrites it.
                        CurrentException = exceptionTypes.failedTempFile;
                        return;
                    }
                    movieFileName = tempFullPathforAVI;
                    var elapsed = (DateTime.Now - t0).ToString();
                }
            }
            // Without a frame map there are no overlays, so both images are disabled.
            if (frameMap == null)
            {
                InfraRedImage.IsEnabled = false;
                MarkupImage.IsEnabled = false;
            }

            if (copyOK)
            {
                firstTimeOpen = true;
                PrepareToPlay(movieFileName);
                // Reset here and set true again by the MediaOpened handler once the new source has
                // opened.
                MovieOpenedOK = false;
            }
        }

        /// <summary>
        /// playAVI toggles between play and pause, so calling it from a paused state starts
        /// playback. Unplayable is ignored.
        /// </summary>
        public void playMovie()
        {
            if (CurrentPlayState == moviePlayState.pausedBeginning || CurrentPlayState == moviePlayState.pausedEnd || CurrentPlayState == moviePlayState.pausedMiddle)
                playAVI();
        }

        /// <summary>
        /// Only a playing movie is toggled, which pauses it.
        /// </summary>
        public void pauseMovie()
        {
            if (CurrentPlayState == moviePlayState.playing)
                playAVI();
        }

        /// <summary>
        /// When the player is not loaded, the temp file is handed to it again; PrepareToPlay does
        /// nothing for a null or empty path. Then the player is repainted and the overlays get a
        /// full refresh, with int.MaxValue meaning frame 0.
        /// </summary>
        public void invalidateFrame(int frameNumber)
        {
            if (!GalneTor.IsLoaded) PrepareToPlay(tempFullPathforAVI);

            GalneTor.InvalidateVisual();
            // update the overlays
            setInfraredFileSource(frameNumber,true);
        }

        /// <summary>
        /// Event that is called whenever an Export to Greyscale is requested.
        /// </summary>
        public event MovieFrameRequestHandler MovieFrameRequest;

        /// <summary>
        /// Returns the current video frame as a bmp-encoded byte array.
        /// The scale of the screenshot will match the current
        ///   size of the movie control if scale is equal to 1.0.
        /// </summary>
        /// <returns></returns>
        public byte[] ExtractBitmapFrameFromAVI(double scale = 1.0)
        {
            // Returns BMP bytes of the player's current picture. A scale of 0.5 halves both
            // dimensions.
            return GetAVIScreenShot(scale);
        }

        public Bitmap ExtractBitmapFrameFromAVIAsBitmap(double scale = 1.0)
        {
            return GetAVIScreenShotAsBitmap(scale);
        }


        /// <summary>
        /// Extracts the current frame from the video and stores it as
        ///   a bmp with the current file name and path defined by <destinationPath>.
        /// </summary>
        /// <param name="destinationPath"></param>
        public void ExtractFrameToFileFromAVI(string destinationPath, double scale = 1.0)
        {
            // FileMode.Create overwrites any existing file at destinationPath.
            byte[] buffToWrite = GetAVIScreenShot(scale);
            BinaryWriter oWriter = new BinaryWriter(new FileStream(destinationPath, FileMode.Create, FileAccess.ReadWrite));
            oWriter.Write(buffToWrite);
            oWriter.Close();
        }


        /// <summary>
        /// Encodes a bmp screenshot of the movie control.
        /// This function returns the file as a byte array.
        /// </summary>
        /// <returns></returns>
        private byte[] GetAVIScreenShot(double scale = 1.0)
        {
            // The stream is copied to an array and disposed here, so callers get only the bytes.
            MemoryStream stream = GetAVIScreenShotAsOutputStream(scale);
            byte[] result = stream.ToArray();
            stream.Dispose();
            return result;
        }

        /// <summary>
        /// Encodes a bmp screenshot of the movie control.
        /// This function returns the image as a bitmap.
        /// </summary>
        /// <returns></returns>
        private Bitmap GetAVIScreenShotAsBitmap(double scale = 1.0)
        {
            Bitmap result = null;

            using (var stream = GetAVIScreenShotAsOutputStream(scale))
            {
                // A GDI+ Bitmap built from a stream depends on that stream for its lifetime. The
                // pixels are therefore copied into a new Bitmap of the same size and format, which
                // stays valid after both using blocks dispose their objects.
                using (var bitmap = new Bitmap(stream))
                {
                    result = new Bitmap(bitmap.Width, bitmap.Height, bitmap.PixelFormat);

                    var r = new System.Drawing.Rectangle(0, 0, bitmap.Width, bitmap.Height);
                    var bmdFrom = bitmap.LockBits(r, System.Drawing.Imaging.ImageLockMode.ReadOnly, bitmap.PixelFormat);
                    var bmdTo = result.LockBits(r, System.Drawing.Imaging.ImageLockMode.ReadWrite, bitmap.PixelFormat);
                    // One row of a 240-pixel-wide image at 4 bytes per pixel has a stride of 960,
                    // so a 320-row image copies 307,200 bytes.
                    int bytesCount = Math.Abs(bmdFrom.Stride) * bitmap.Height;
                    byte[] buff = new byte[bytesCount];
                    IntPtr pixel = bmdTo.Scan0;
                    System.Runtime.InteropServices.Marshal.Copy(bmdFrom.Scan0, buff, 0, bytesCount);
                    System.Runtime.InteropServices.Marshal.Copy(buff, 0, bmdTo.Scan0, bytesCount);
                    bitmap.UnlockBits(bmdFrom);
                    result.UnlockBits(bmdTo);
                    bitmap.Dispose();
                }
            }
            return result;
        }


        /// <summary>
        /// Encodes a bmp screenshot of the movie control.
        /// This function returns the file as a memory stream.
        ///
        /// <note>
        /// The caller is responsible for disposing this memory stream.
        /// </note>
        /// </summary>
        /// <returns></returns>
        private MemoryStream GetAVIScreenShotAsOutputStream(double scale = 1.0)
        {
            double height = 0.0;
            double width = 0.0;
            
            // RenderSize is taken before the rotation, so at 90 or 270 degrees width and height
            // are swapped. For example, a 640×480 player at 90 degrees gives a 480-wide, 640-high
            // shot, and at scale 0.5 a 240×320 bitmap.
            if (DegreesOfRotation == 0.0 || DegreesOfRotation == 180.0)
            {
                height = GalneTor.RenderSize.Height;
                width = GalneTor.RenderSize.Width;
            }
            else
            {
                width = GalneTor.RenderSize.Height;
                height = GalneTor.RenderSize.Width;
            }
            // scale screenshot
            double scaledHeight = height*scale;
            double scaledWidth = width*scale;
            // end scale screenshot

            RenderTargetBitmap renderTargetBitmap = new RenderTargetBitmap((int)scaledWidth, (int)scaledHeight,
                96, 96, PixelFormats.Pbgra32);
            // A VisualBrush of the player paints a width×height rectangle under a scale transform,
            // and the result is rendered into a 96-dpi Pbgra32 bitmap.
            VisualBrush sourceBrush = new VisualBrush(GalneTor);
            DrawingVisual drawingVisual = new DrawingVisual();
            using (DrawingContext drawingContext = drawingVisual.RenderOpen())
            {
                drawingContext.PushTransform(new ScaleTransform(scale, scale));
                drawingContext.DrawRectangle(sourceBrush, null, new Rect(new Point(0,0), new Point(width, height)));
            }
            renderTargetBitmap.Render(drawingVisual);

            // The rendered frame is BMP-encoded into a new MemoryStream, which the caller must
            // dispose.
            BitmapFrame targetBitmap = BitmapFrame.Create(renderTargetBitmap);
            MemoryStream stream = new MemoryStream();
            BmpBitmapEncoder encoder = new BmpBitmapEncoder();
            encoder.Frames.Add(targetBitmap);
            encoder.Save(stream);

            return stream;
        }

        /// <summary>
        /// Make the current overlay match the displayed frame in the AVI as close as possible
        /// </summary>
        /// 

        private void synchronizeOverlaysWithAVI()
        {
            // With no frame map there is nothing to sync, so the frame number goes back to its
            // sentinel.
            if (frameMap == null)
            {
                currentIRFrameNumber = int.MaxValue;
                return;
            }
            int frameIndex = 0;
            // The position last read by the timer, or snapped by CalculateCurrentPosition, is the
            // search key.
            int APP_Bar_Y = (int)_currentPos.TotalMilliseconds;

            frameIndex = binarySearchOnFrameMap(APP_Bar_Y); //frameMap is a list of data on each frame

            currentIRFrameNumber = frameIndex;

            // The markers are redrawn only when there has been no full refresh yet, or the frame
            // has moved two or more since the last one. For example, if the last full refresh was
            // frame 10, frame 11 refreshes only the background, while frame 12 or frame 8 redraws
            // everything.
            bool mustRedrawMarkeOverlayImages = true;
            if (_mostRecentlyDisplayedMarkerOverlay != -1 &&
                Math.Abs(_mostRecentlyDisplayedMarkerOverlay - currentIRFrameNumber) < 2 )
            {
                mustRedrawMarkeOverlayImages = false; // don't have to redo marker images so long as they are within a couple frames of what they were
                // be sure and reset the previous image frame though since the sensor data is often completely different between frames
            }
            if (frameMap != null)
                setInfraredFileSource(currentIRFrameNumber, mustRedrawMarkeOverlayImages);
        }

        private int getNextFrameIndexForOverlayShift(int numberOfIRFramesToShift)
        {
            // Refreshes currentVideoPositionInMilleseconds from _currentPos, which is the search
            // key below.
            CalculateCurrentPosition();
            int frameIndex = binarySearchOnFrameMap(currentVideoPositionInMilleseconds);
            frameIndex += numberOfIRFramesToShift;
            // The result is clamped to the range 0 to Length - 5. With 100 frames, index 97 + 1 =
            // 98 becomes 95. With 3 frames, the upper limit is -2, and the lower clamp then gives
            // 0.
            if (frameIndex >= frameMap.Length - lastFrameRewind)
                frameIndex = frameMap.Length - lastFrameRewind;
            if (frameIndex < 0)
                frameIndex = 0;
            return frameIndex;
        }

        private int getAVIpositionForOverlayShift(int targetIRFrame)
        {
            // Only the lower bound is clamped here. Callers pass indexes already kept below Length
            // by getNextFrameIndexForOverlayShift.
            if (targetIRFrame < 0)
                targetIRFrame = 0;
            return frameMap[targetIRFrame].GetMSReading();
        }

        private int binarySearchOnFrameMap(int key)
        {

            // Checks if key is greater than the last frame of the map
            if (key > frameMap[frameMap.Length - 1].GetMSReading())
                return frameMap.Length - 1;
            // The function returns the index of the frame whose reading is at or before key. Given
            // readings [0, 40, 80, 120] and key 95: mid 1 (40) sends the search up, then mid 2
            // (80) satisfies 80 ≤ 95 < 120, giving 2. A key of 130 is past the last reading and
            // returns 3 at once. With readings [10, 40, 80, 120], key 5 ends the loop at mid 0 and
            // returns 0.
            int frameIndex = 0;
            int bottomIndex;
            int topIndex;
            int mid_point_index = 0;
            int mid_point = 0;
            int mid_point_next = 0;
            int arrayLen = frameMap.Length;
            {
                bool FOUND = false;
                bottomIndex = 0;
                topIndex = arrayLen - 1;

                // When no case matches before the bounds cross, the loop ends and the last
                // midpoint examined is returned.
                while (!FOUND && bottomIndex <= topIndex)
                {
                    mid_point_index = bottomIndex + (topIndex - bottomIndex) / 2;
                    int nextFrame = mid_point_index + 1;
                    mid_point = frameMap[mid_point_index].GetMSReading();

                    // For the last entry, the next reading is the entry itself, so only an exact
                    // match or the bottomIndex == topIndex case can accept it.
                    if (nextFrame >= arrayLen)
                        nextFrame = mid_point_index; // just in case (this shouldn't be lost, but has intermittently happenned)
                
                    mid_point_next = frameMap[nextFrame].GetMSReading();

                    if (mid_point == key)
                    {
                        FOUND = true;
                    }
                    // include last frame of AVI as valid hit
                    else if ((mid_point <= key) && (key < mid_point_next))
                    {
                        FOUND = true;
                    }
                    else if ((bottomIndex == topIndex) && (mid_point <= key) && (key <= totalDurationInMilleseconds))
                    {
                        FOUND = true;
                    }
                    else if (key < mid_point)
                        topIndex = mid_point_index - 1;

                    else if (key > mid_point)
                        bottomIndex = mid_point_index + 1;

                }
                frameIndex = mid_point_index;
            }
            return frameIndex;
        }

        /// <summary>
        /// Checks the current value of the position on the movie playback, to see if a new overlay frame is needed.
        /// If so, the overlay frame number is requested of the host, the underlying infrared_file_source of the
        /// InfraRedImage is changed, and the frame change handler is called.  The balance of the InfraRedImage
        /// information is controlled by the host via the handler.
        /// </summary>
        private void dispatcherTimer_Tick(object sender, EventArgs e)
        {
            // Runs every 5 ms during playback, on the dispatcher thread.
            if (GalneTor == null)
                return;
            // setting the "_currentPos" variable here keeps it fresh for the mousemove over
            // movie frame element readouts and phase vector calcs
            _currentPos = GalneTor.Position;

            // The near-end window is 8000 ms with no overlay buffer and 2000 ms with one. With a
            // 60,000 ms movie and no buffer, the speed reset starts after 52,000 ms.
            int secondsBuffer = frameArray == null ? 8000 : 2000;

            currentVideoPositionInMilleseconds = (int)_currentPos.TotalMilliseconds;
            if (currentVideoPositionInMilleseconds > (totalDurationInMilleseconds - secondsBuffer))
            {
                // resetING speeds up to the original setting on sequence for starting at the first frame allows playback to start from 
                // the beginning at the same sequence (like fast to a bookmark, play backwards, start playing forwards again) instead of 
                // "remembering" what the last playback frame was to restart from
                // if the movie is close to the end and the speed is not normal, normalize the speed
                if (GalneTor.SpeedRatio > 1.0)
                {
                    savedSpeedRatio = GalneTor.SpeedRatio;
                    GalneTor.SpeedRatio = startingSpeedRatio;
                }
            }
            // The overlays are synced first; CalculateCurrentPosition then snaps _currentPos to
            // the frame start and updates the text; the slider follows last.
            synchronizeOverlaysWithAVI();

            CalculateCurrentPosition();

            setProgressBarPosition(currentVideoPositionInMilleseconds);
        }

        /// <summary>
        /// At the end of playback, the overlays show frame Length - 5 and the player seeks back to
        /// lastFrameTimeMS, so the last view is a valid frame rather than the very end.
        /// </summary>
        private void GalneTor_MediaEnded(object sender, RoutedEventArgs e)
        {
            GalneTor.Stop();
            dispatcherTimer.Stop();
            GalneTor.InvalidateVisual();
            if (frameMap != null)
                invalidateFrame(frameMap.Length - lastFrameRewind);
            setMoviePosition(lastFrameTimeMS);

            atEndOfAVIproc();
        }

        /// <summary>
        /// Event that is invoked (and includes the frame number) whenever the displayed file changes
        /// as the result of a change in the track's frame index.
        /// </summary>
        public event FrameChangeHandler FrameChange;

        public event StateChangeHandler StateChange;

        #endregion


        /// <summary>
        /// Every button handler starts with the load check, which shows the error box when the
        /// movie has not opened successfully.
        /// </summary>
        public void btnPlay_Click(object sender, RoutedEventArgs e)
        {
            if (!handleMovieLoadStatus())
                return;

            // Reading MovieRootRectangle refreshes the cached border and movie rectangles as a
            // side effect.
            var rect = MovieRootRectangle;
            if (MovieOpenedOK == false)
            {
                CurrentException = exceptionTypes.unplayableVideo;
                return;
            }
            // Setting noProblem also sets the unplayable state. playAVI then sets playing or
            // pausedMiddle; on the frozen path the state stays unplayable until the reload opens.
            CurrentException = exceptionTypes.noProblem;
            playAVI();
            rect = MovieRootRectangle;
        }

        /// <summary>
        /// The function reads the position, sleeps 500 ms, and reports frozen unless the position
        /// has moved forward. A player that is not loaded counts as frozen, and real progress
        /// clears the reload counter.
        /// </summary>
        private bool isMediaElementFrozen()
        {
            if (!GalneTor.IsLoaded)
                return true;

            double time = GalneTor.Position.TotalMilliseconds;
            Thread.Sleep(lastTimeBasedRewind);
            if (GalneTor.Position.TotalMilliseconds > time)
            {
                reloadRetryCount = 0;
                return false;
            }
            else
                return true;
        }

        /// <summary>
        /// Rebuilds the player and reopens the same file, at most reloadRetryMax times in a row and
        /// only while the player has a non-empty source. MediaOpened sees reloadingMediaElement and
        /// resumes playback.
        /// </summary>
        private void handleFrozenMediaElement()
        {
            if ((reloadRetryCount < reloadRetryMax) && (GalneTor.Source != null) && (GalneTor.Source.AbsolutePath.Length > 0))
            {
                reloadRetryCount++;
                reloadingMediaElement = true;
                var savedReloadFilePath = reloadFilePath;
                resetMediaElement();
                PrepareToPlay(savedReloadFilePath);
            }
        }

        /// <summary>
        /// Writes a snapshot of the player's properties and the current call stack as plain text.
        /// </summary>
        private void logFrozenMediaElementData(bool append)
        {
            StringBuilder sb = new StringBuilder();

            sb.AppendLine("MediaElement status is:\n");
            sb.AppendLine("-----------------------\n");
            sb.AppendFormat("ActualHeight: {0}", GalneTor.ActualHeight);
            sb.AppendLine();
            sb.AppendFormat("ActualWidth: {0}", GalneTor.ActualWidth);
            sb.AppendLine();
            sb.AppendFormat("AllowDrop: {0}", GalneTor.AllowDrop);
            sb.AppendLine();
            sb.AppendFormat("AreAnyTouchesCaptured: {0}", GalneTor.AreAnyTouchesCaptured);
            sb.AppendLine();
            sb.AppendFormat("AreAnyTouchesCapturedWithin: {0}", GalneTor.AreAnyTouchesCapturedWithin);
            sb.AppendLine();
            sb.AppendFormat("AreAnyTouchesDirectlyOver: {0}", GalneTor.AreAnyTouchesDirectlyOver);
            sb.AppendLine();
            sb.AppendFormat("AreAnyTouchesOver: {0}", GalneTor.AreAnyTouchesOver);
            sb.AppendLine();
            sb.AppendFormat("Balance: {0}", GalneTor.Balance);
            sb.AppendLine();
            sb.AppendFormat("BindingGroup: {0}", GalneTor.BindingGroup);
            sb.AppendLine();
            sb.AppendFormat("BufferingProgress: {0}", GalneTor.BufferingProgress);
            sb.AppendLine();
            sb.AppendFormat("CacheMode: {0}", GalneTor.CacheMode);
            sb.AppendLine();
            sb.AppendFormat("CanPause: {0}", GalneTor.CanPause);
            sb.AppendLine();
            sb.AppendFormat("Clip: {0}", GalneTor.Clip);
            sb.AppendLine();
            sb.AppendFormat("ClipToBounds: {0}", GalneTor.ClipToBounds);
            sb.AppendLine();
            sb.AppendFormat("Clock: {0}", GalneTor.Clock);
            sb.AppendLine();
            sb.AppendFormat("CommandBindings: {0}", GalneTor.CommandBindings);
            sb.AppendLine();
            sb.AppendFormat("ContextMenu: {0}", GalneTor.ContextMenu);
            sb.AppendLine();
            sb.AppendFormat("Cursor: {0}", GalneTor.Cursor);
            sb.AppendLine();
            sb.AppendFormat("DataContext: {0}", GalneTor.DataContext);
            sb.AppendLine();
            sb.AppendFormat("DependencyObjectType: {0}", GalneTor.DependencyObjectType);
            sb.AppendLine();
            sb.AppendFormat("DesiredSize: {0}", GalneTor.DesiredSize);
            sb.AppendLine();
            sb.AppendFormat("Dispatcher: {0}", GalneTor.Dispatcher);
            sb.AppendLine();
            sb.AppendFormat("DownloadProgress: {0}", GalneTor.DownloadProgress);
            sb.AppendLine();
            sb.AppendFormat("Effect: {0}", GalneTor.Effect);
            sb.AppendLine();
            sb.AppendFormat("FlowDirection: {0}", GalneTor.FlowDirection);
            sb.AppendLine();
            sb.AppendFormat("Focusable: {0}", GalneTor.Focusable);
            sb.AppendLine();
            sb.AppendFormat("FocusVisualStyle: {0}", GalneTor.FocusVisualStyle);
            sb.AppendLine();
            sb.AppendFormat("ForceCursor: {0}", GalneTor.ForceCursor);
            sb.AppendLine();
            sb.AppendFormat("HasAudio: {0}", GalneTor.HasAudio);
            sb.AppendLine();
            sb.AppendFormat("HasVideo: {0}", GalneTor.HasVideo);
            sb.AppendLine();
            sb.AppendFormat("Height: {0}", GalneTor.Height);
            sb.AppendLine();
            sb.AppendFormat("HorizontalAlignment: {0}", GalneTor.HorizontalAlignment);
            sb.AppendLine();
            sb.AppendFormat("InputBindings: {0}", GalneTor.InputBindings);
            sb.AppendLine();
            sb.AppendFormat("InputScope: {0}", GalneTor.InputScope);
            sb.AppendLine();
            sb.AppendFormat("IsArrangeValid: {0}", GalneTor.IsArrangeValid);
            sb.AppendLine();
            sb.AppendFormat("IsBuffering: {0}", GalneTor.IsBuffering);
            sb.AppendLine();
            sb.AppendFormat("IsEnabled: {0}", GalneTor.IsEnabled);
            sb.AppendLine();
            sb.AppendFormat("IsFocused: {0}", GalneTor.IsFocused);
            sb.AppendLine();
            sb.AppendFormat("IsHitTestVisible: {0}", GalneTor.IsHitTestVisible);
            sb.AppendLine();
            sb.AppendFormat("IsInitialized: {0}", GalneTor.IsInitialized);
            sb.AppendLine();
            sb.AppendFormat("IsInputMethodEnabled: {0}", GalneTor.IsInputMethodEnabled);
            sb.AppendLine();
            sb.AppendFormat("IsKeyboardFocused: {0}", GalneTor.IsKeyboardFocused);
            sb.AppendLine();
            sb.AppendFormat("IsKeyboardFocusWithin: {0}", GalneTor.IsKeyboardFocusWithin);
            sb.AppendLine();
            sb.AppendFormat("IsLoaded: {0}", GalneTor.IsLoaded);
            sb.AppendLine();
            sb.AppendFormat("IsManipulationEnabled: {0}", GalneTor.IsManipulationEnabled);
            sb.AppendLine();
            sb.AppendFormat("IsMeasureValid: {0}", GalneTor.IsMeasureValid);
            sb.AppendLine();
            sb.AppendFormat("IsMouseCaptured: {0}", GalneTor.IsMouseCaptured);
            sb.AppendLine();
            sb.AppendFormat("IsMouseCaptureWithin: {0}", GalneTor.IsMouseCaptureWithin);
            sb.AppendLine();
            sb.AppendFormat("IsMouseDirectlyOver: {0}", GalneTor.IsMouseDirectlyOver);
            sb.AppendLine();
            sb.AppendFormat("IsMouseOver: {0}", GalneTor.IsMouseOver);
            sb.AppendLine();
            sb.AppendFormat("IsMuted: {0}", GalneTor.IsMuted);
            sb.AppendLine();
            sb.AppendFormat("IsSealed: {0}", GalneTor.IsSealed);
            sb.AppendLine();
            sb.AppendFormat("IsStylusCaptured: {0}", GalneTor.IsStylusCaptured);
            sb.AppendLine();
            sb.AppendFormat("IsStylusCaptureWithin: {0}", GalneTor.IsStylusCaptureWithin);
            sb.AppendLine();
            sb.AppendFormat("IsStylusDirectlyOver: {0}", GalneTor.IsStylusDirectlyOver);
            sb.AppendLine();
            sb.AppendFormat("IsStylusOver: {0}", GalneTor.IsStylusOver);
            sb.AppendLine();
            sb.AppendFormat("IsVisible: {0}", GalneTor.IsVisible);
            sb.AppendLine();
            sb.AppendFormat("Language: {0}", GalneTor.Language);
            sb.AppendLine();
            sb.AppendFormat("LayoutTransform: {0}", GalneTor.LayoutTransform);
            sb.AppendLine();
            sb.AppendFormat("LoadedBehavior: {0}", GalneTor.LoadedBehavior);
            sb.AppendLine();
            sb.AppendFormat("Margin: {0}", GalneTor.Margin);
            sb.AppendLine();
            sb.AppendFormat("MaxHeight: {0}", GalneTor.MaxHeight);
            sb.AppendLine();
            sb.AppendFormat("MaxWidth: {0}", GalneTor.MaxWidth);
            sb.AppendLine();
            sb.AppendFormat("MinHeight: {0}", GalneTor.MinHeight);
            sb.AppendLine();
            sb.AppendFormat("MinWidth: {0}", GalneTor.MinWidth);
            sb.AppendLine();
            sb.AppendFormat("Name: {0}", GalneTor.Name);
            sb.AppendLine();
            sb.AppendFormat("NaturalDuration: {0}", GalneTor.NaturalDuration);
            sb.AppendLine();
            sb.AppendFormat("NaturalVideoHeight: {0}", GalneTor.NaturalVideoHeight);
            sb.AppendLine();
            sb.AppendFormat("NaturalVideoWidth: {0}", GalneTor.NaturalVideoWidth);
            sb.AppendLine();
            sb.AppendFormat("Opacity: {0}", GalneTor.Opacity);
            sb.AppendLine();
            sb.AppendFormat("OpacityMask: {0}", GalneTor.OpacityMask);
            sb.AppendLine();
            sb.AppendFormat("OverridesDefaultStyle: {0}", GalneTor.OverridesDefaultStyle);
            sb.AppendLine();
            sb.AppendFormat("Parent: {0}", GalneTor.Parent);
            sb.AppendLine();
            sb.AppendFormat("Position: {0}", GalneTor.Position);
            sb.AppendLine();
            sb.AppendFormat("RenderSize: {0}", GalneTor.RenderSize);
            sb.AppendLine();
            sb.AppendFormat("RenderTransform: {0}", GalneTor.RenderTransform);
            sb.AppendLine();
            sb.AppendFormat("RenderTransformOrigin: {0}", GalneTor.RenderTransformOrigin);
            sb.AppendLine();
            sb.AppendFormat("Resources: {0}", GalneTor.Resources);
            sb.AppendLine();
            sb.AppendFormat("ScrubbingEnabled: {0}", GalneTor.ScrubbingEnabled);
            sb.AppendLine();
            sb.AppendFormat("SnapsToDevicePixels: {0}", GalneTor.SnapsToDevicePixels);
            sb.AppendLine();
            sb.AppendFormat("Source: {0}", GalneTor.Source);
            sb.AppendLine();
            sb.AppendFormat("SpeedRatio: {0}", GalneTor.SpeedRatio);
            sb.AppendLine();
            sb.AppendFormat("Stretch: {0}", GalneTor.Stretch);
            sb.AppendLine();
            sb.AppendFormat("StretchDirection: {0}", GalneTor.StretchDirection);
            sb.AppendLine();
            sb.AppendFormat("Style: {0}", GalneTor.Style);
            sb.AppendLine();
            sb.AppendFormat("Tag: {0}", GalneTor.Tag);
            sb.AppendLine();
            sb.AppendFormat("TemplatedParent: {0}", GalneTor.TemplatedParent);
            sb.AppendLine();
            sb.AppendFormat("ToolTip: {0}", GalneTor.ToolTip);
            sb.AppendLine();
            sb.AppendFormat("TouchesCaptured: {0}", GalneTor.TouchesCaptured);
            sb.AppendLine();
            sb.AppendFormat("TouchesCapturedWithin: {0}", GalneTor.TouchesCapturedWithin);
            sb.AppendLine();
            sb.AppendFormat("TouchesDirectlyOver: {0}", GalneTor.TouchesDirectlyOver);
            sb.AppendLine();
            sb.AppendFormat("TouchesOver: {0}", GalneTor.TouchesOver);
            sb.AppendLine();
            sb.AppendFormat("Triggers: {0}", GalneTor.Triggers);
            sb.AppendLine();
            sb.AppendFormat("Uid: {0}", GalneTor.Uid);
            sb.AppendLine();
            sb.AppendFormat("UnloadedBehavior: {0}", GalneTor.UnloadedBehavior);
            sb.AppendLine();
            sb.AppendFormat("UseLayoutRounding: {0}", GalneTor.UseLayoutRounding);
            sb.AppendLine();
            sb.AppendFormat("VerticalAlignment: {0}", GalneTor.VerticalAlignment);
            sb.AppendLine();
            sb.AppendFormat("Visibility: {0}", GalneTor.Visibility);
            sb.AppendLine();
            sb.AppendFormat("Volume: {0}", GalneTor.Volume);
            sb.AppendLine();
            sb.AppendFormat("Width: {0}", GalneTor.Width);
            sb.AppendLine();

            sb.AppendLine();
            // Only method names are recorded for each stack frame.
            sb.AppendLine("Call Stack:");
            sb.AppendLine("-----------");
            StackTrace stackTrace = new StackTrace();
            StackFrame[] stackFrames = stackTrace.GetFrames();
            foreach (StackFrame stackFrame in stackFrames)
                sb.AppendLine(stackFrame.GetMethod().Name);

            // The log is written only when that folder already exists. append chooses between
            // adding to the file and replacing it.
            if (Directory.Exists(@"C:\temp"))
            {
                using (StreamWriter outputFile = new StreamWriter(@"C:\temp\FrozenMediaElementLog.txt", append))
                {
                    outputFile.WriteLine(sb.ToString());
                }
            }
        }

        /// <summary>
        /// reset the mediaelement control
        /// </summary>
        private void resetMediaElement()
        {
            // Replaces the player with a new MediaElement that has the same stretch, scrubbing,
            // manual loading and event handlers. Any state not set here, such as RenderTransform
            // and SpeedRatio, starts at its default on the new element.
            if (GalneTor != null)
            {
                GalneTor.Stop();

                GalneTor.Close();
                GalneTor.Source = null;
                movieGrid.Children.Remove(GalneTor);
                GalneTor = null;
                firstTimeOpen = true;

                GalneTor = new MediaElement();
                GalneTor.Focusable = true;
                GalneTor.Stretch = Stretch.Uniform;
                GalneTor.MediaOpened += GalneTor_MediaOpened;
                GalneTor.MediaEnded += GalneTor_MediaEnded;
                GalneTor.MediaFailed += GalneTor_MediaFailed;
                GalneTor.ScrubbingEnabled = true;
                GalneTor.LoadedBehavior = MediaState.Manual;

                // put it into the grid in the base of the hierarchy
                Grid.SetColumn(GalneTor, 0);
                Grid.SetColumn(GalneTor, 0);
                // Inserted at index 0 of movieGrid, so the video draws beneath later children such
                // as the overlays.
                movieGrid.Children.Insert(0, GalneTor);
            }
        }

        private void PrepareToPlay(string AVIfileName)
        {
            // A null or empty path is ignored, leaving the current source and state unchanged.
            if (string.IsNullOrEmpty(AVIfileName)) return;

            // Remembered so that the MediaFailed retries and frozen-player reloads open the same
            // file again.
            reloadFilePath = AVIfileName;

            GalneTor.Stop();
            GalneTor.Source = new Uri(AVIfileName);
            GalneTor.InvalidateVisual();
            GalneTor.Volume = 100;

            if (firstTimeOpen)
            {
                InfraRedImage.Source = null;
                MarkupImage.Source = null;
                GalneTor.InvalidateVisual();
            }

            soundVolume = 100.0;
            btnMute.IsChecked = false;
            // The new file stays unplayable, with its buttons disabled, until MediaOpened
            // finishes.
            CurrentPlayState = moviePlayState.unplayable;
            setProgressBarPosition(0);
            atEndOfAVI = false;
        }

        private void setProgressBarPosition(int progressBarPosition)
        {
            // The value is in milliseconds, on the same scale as the slider maximum set in
            // MediaOpened.
            movieProgressSlider.SetValue(Slider.ValueProperty, (double)progressBarPosition);
        }


        /// <summary>
        /// Toggles playback: starts it when AviIsPlaying is false, otherwise pauses.
        /// </summary>
        private void playAVI()
        {
            atStartOfAVI = false;
            if (!AviIsPlaying)
            {
                // A movie paused at its end restarts from zero, and the overlays and position text
                // are resynced before play.
                if (atEndOfAVI)
                {
                    atEndOfAVI = false;
                    GalneTor.Position = TimeSpan.FromSeconds(0);
                    GalneTor.InvalidateVisual();
                    synchronizeOverlaysWithAVI();
                    CalculateCurrentPosition();
                }
                firstTimeOpen = false;
                if (frameMap != null)
                    setInfraredFileSource(currentIRFrameNumber, true);

                // The timer is re-initialised and started before Play, so overlay sync starts with
                // playback.
                initializeDispatcherTimer();
                dispatcherTimer.Tick -= dispatcherTimer_Tick;
                dispatcherTimer.Tick += dispatcherTimer_Tick;
                dispatcherTimer.Interval = new TimeSpan(0, 0, 0, 0, 5);
                dispatcherTimer.Start();

                if (GalneTor.IsLoaded && GalneTor.IsInitialized)
                {
                    // Waits in one-second sleeps while the player is buffering, for at most the
                    // duration in whole seconds plus 5. A 60-second clip waits at most 65 times.
                    int numOfSec = (int)(GalneTor.NaturalDuration.TimeSpan.TotalMilliseconds / 1000) + 5; //approx 5 sec

                    while (GalneTor.IsBuffering && GalneTor.BufferingProgress < 1 && numOfSec-- > 0)
                    {
                        Thread.Sleep(aviFrameTime);
                    }
                }
                GalneTor.Play();
                // If the position does not move, the timer stops and the player is rebuilt. The
                // state and AviIsPlaying are left unchanged on this path.
                if (isMediaElementFrozen())
                {
                    dispatcherTimer.Stop();
                    handleFrozenMediaElement();
                    return;
                }
                // play back stuck at 4X:
                // restore speed if at max
                if (GalneTor.SpeedRatio == maxSpeedRatio)
                {
                    GalneTor.SpeedRatio = startingSpeedRatio;
                    Thread.Sleep(100);
                }
                GalneTor.SpeedRatio = savedSpeedRatio;
                CurrentPlayState = moviePlayState.playing;
                AviIsPlaying = true;
                

            }
            else
            {
                // Pausing stops the timer, and the overlays and position text are synced to where
                // the player stopped.
                GalneTor.Pause();
                Thread.Sleep(50); // prevent the reading of the position right after a frame has been exited on a pause (so it jumps back to the next frame, just before it pauses)
                dispatcherTimer.Stop();

                CurrentPlayState = moviePlayState.pausedMiddle;
                AviIsPlaying = false;
                synchronizeOverlaysWithAVI();
                CalculateCurrentPosition();
            }

        }

        /// <summary>
        /// Enabling per state: at the beginning, First and Back are off; at the end, Forward and
        /// Last are off; unplayable turns every transport button off. The play button is checked
        /// only while playing. Export and mute are not touched here.
        /// </summary>
        private void setMovieButtons(moviePlayState playState)
        {
            switch (playState)
            {
                case moviePlayState.playing:
                    btnFirst.IsEnabled = true;
                    btnSlowDown.IsEnabled = true;
                    btnMoveBackward.IsEnabled = true;
                    btnPlay.IsEnabled = true;
                    btnPlay.IsChecked = true;
                    btnMoveForward.IsEnabled = true;
                    btnSpeedUp.IsEnabled = true;
                    btnLast.IsEnabled = true;
                    break;
                case moviePlayState.pausedBeginning:
                    btnFirst.IsEnabled = false;
                    btnSlowDown.IsEnabled = true;
                    btnMoveBackward.IsEnabled = false;
                    btnPlay.IsEnabled = true;
                    btnPlay.IsChecked = false;
                    btnMoveForward.IsEnabled = true;
                    btnSpeedUp.IsEnabled = true;
                    btnLast.IsEnabled = true;
                    break;
                case moviePlayState.pausedMiddle:
                    btnFirst.IsEnabled = true;
                    btnSlowDown.IsEnabled = true;
                    btnMoveBackward.IsEnabled = true;
                    btnPlay.IsEnabled = true;
                    btnPlay.IsChecked = false;
                    btnMoveForward.IsEnabled = true;
                    btnSpeedUp.IsEnabled = true;
                    btnLast.IsEnabled = true;
                    break;
                case moviePlayState.pausedEnd:
                    btnFirst.IsEnabled = true;
                    btnSlowDown.IsEnabled = true;
                    btnMoveBackward.IsEnabled = true;
                    btnPlay.IsEnabled = true;
                    btnPlay.IsChecked = false;
                    btnMoveForward.IsEnabled = false;
                    btnSpeedUp.IsEnabled = true;
                    btnLast.IsEnabled = false;
                    break;
                case moviePlayState.unplayable:
                    btnFirst.IsEnabled = false;
                    btnSlowDown.IsEnabled = false;
                    btnMoveBackward.IsEnabled = false;
                    btnPlay.IsEnabled = false;
                    btnPlay.IsChecked = false;
                    btnMoveForward.IsEnabled = false;
                    btnSpeedUp.IsEnabled = false;
                    btnLast.IsEnabled = false;
                    break;
                default:
                    break;
            }

        }

        /// <summary>
        /// Overlay frames kept between calls. setInfraredFileSource fills it on first use and
        /// refills it in place afterwards. The Unloaded handler and the finalizer release it with
        /// DeleteFrames.
        /// </summary>
        IImageFrame[] frameArray;

        private void setInfraredFileSource(int currentFrameNumber, bool fullOverlayRefresh)
        {
            // The unset frame number shows frame 0.
            if (int.MaxValue == currentFrameNumber) //math.maxvalue
                currentFrameNumber = 0;

            // We do not need to call into unmanaged code below if we are at the most recently displayed
            // frame number during playback.
            if (frameArray != null && CurrentPlayState == moviePlayState.playing && displayedIRFrameNumber == currentFrameNumber)
                return;

            // A full refresh fetches the markers too and records this frame. Otherwise only the
            // background image is fetched.
            OverlayFrameChoice ofc = OverlayFrameChoice.ALL;
            if (fullOverlayRefresh == false) // true after marker adjustment for instance
                ofc = OverlayFrameChoice.BackgroundImage;
            else
                _mostRecentlyDisplayedMarkerOverlay = currentFrameNumber;

            // pass in the size that the actual player is set to (including accommodation for any rotation)
            System.Windows.Rect movieRootRect = MovieRootRectangle;
            // The player's rectangle, rotation included, is passed in with each coordinate
            // truncated, so 320.7 becomes 320.
            System.Drawing.Rectangle rectIn = new System.Drawing.Rectangle((int)movieRootRect.X, (int)movieRootRect.Y, (int)movieRootRect.Width, (int)movieRootRect.Height);
            var t00 = DateTime.Now;

            TemperatureUnit tmpUnits = DisplayTemperatureUnits;
            // When the movie's palette needs ultra-contrast, that unit replaces the chosen display
            // unit for the overlays.
            var asIto = movie as Selmetra.Thermography.IRAccess.IRImageCommonAttributes;
            if (asIto != null && asIto.Palette.Settings.IsUltraContrastModeRequired) // 1617071 - if ultracontrast, use ultracontrast mode
                tmpUnits = TemperatureUnit.UltraContrast;

            // The overlay fetch runs at the highest thread priority, and the previous priority is
            // restored once it returns.
            ThreadPriority savedPriority = Thread.CurrentThread.Priority;
            Thread.CurrentThread.Priority = ThreadPriority.Highest;
            // The first call gets a new array from the movie; later calls pass the existing array
            // by ref to be refilled.
            if (frameArray == null)
            {
                 frameArray = movie.GetOverlays(currentFrameNumber, ofc, rectIn, tmpUnits);
            }
            else if(movie!=null)
            {
                movie.GetOverlays(currentFrameNumber, ofc, rectIn, ref frameArray, tmpUnits);
            }
            Thread.CurrentThread.Priority = savedPriority;

            // time taken to get the overlays
            var elapsed = DateTime.Now - t00;
            if (frameArray != null)
            {
                // A fetched array makes this frame both the displayed and the current frame, even
                // when the array is empty.
                displayedIRFrameNumber = currentFrameNumber;
                int overlayCount = frameArray.Length;
                currentIRFrameNumber = currentFrameNumber;
               
                if (overlayCount == 0) return;

                if (movieRootRectangle.Height == 0)
                    movieRootRectangle.Height = originalAVIHeight;

                // Entry 0 is the infrared overlay. Its offset and size inside the video are
                // recorded, and its bitmap becomes the InfraRedImage source at that size.
                if (frameArray[0] != null)
                {
                    IRLocWithinAVI.X = frameArray[0].ImageLocationWithinAVI.X;
                    IRLocWithinAVI.Y = frameArray[0].ImageLocationWithinAVI.Y;

                    IRsize.Width = frameArray[0].SizeWithinAVI.Width;
                    IRsize.Height = frameArray[0].SizeWithinAVI.Height;
                    InfraRedImage.Width = IRsize.Width;
                    InfraRedImage.Height = IRsize.Height;
                    // convert bitmap to BitmapSource
                    BitmapSource imageSource = CreateBitmapSource(frameArray[0].OverlayImage as System.Drawing.Bitmap);
                    // assign imagesource
                    InfraRedImage.Source = imageSource;
                }

                // Entry 1, when present, is the markup overlay and is applied to MarkupImage the
                // same way.
                if ((overlayCount > 1) && (frameArray[1] != null))
                {
                    MarkupLocWithinAVI.X = frameArray[1].ImageLocationWithinAVI.X;
                    MarkupLocWithinAVI.Y = frameArray[1].ImageLocationWithinAVI.Y;

                    MUsize.Width = frameArray[1].SizeWithinAVI.Width;
                    MUsize.Height = frameArray[1].SizeWithinAVI.Height;
                    MarkupImage.Width = MUsize.Width;
                    MarkupImage.Height = MUsize.Height;
                    // convert bitmap to BitmapSource
                    BitmapSource imageSource = CreateBitmapSource(frameArray[1].OverlayImage as System.Drawing.Bitmap);
                    // assign imagesource
                    MarkupImage.Source = imageSource;
                }
                // The host is told about every frame whose overlays were fetched, including
                // repeated frames while paused.
                if (FrameChange != null)
                    FrameChange(currentFrameNumber);
            }
            // Refreshes the temperature readout under the pointer, so it matches the new frame.
            RefreshMouseValue();
        }

        // remove any dangling GDI+ handles from overlay images to prevent leaks
        public static void DeleteFrames(IImageFrame[] frameArray)
        {
            // Each overlay bitmap is passed through GetHbitmap, and the handle it returns is
            // released with DeleteObject. Any exception is ignored, so one bad frame does not stop
            // the rest. A forced generation-0 collection follows.
            foreach (var frame in frameArray)
            {
                if (frame != null)
                {
                    System.Drawing.Bitmap asBitmap = frame.OverlayImage as System.Drawing.Bitmap;
                    if (asBitmap != null)
                    {
                        try
                        {
                            DeleteObject(asBitmap.GetHbitmap());
                        }
                        catch
                        {
                            //eat execptions 
                        }
                    }
                }
            }
            GC.Collect(0, GCCollectionMode.Forced);
        }

        private static BitmapSource CreateBitmapSource(System.Drawing.Bitmap bitmap)
        {
            // The bitmap is read as 32-bit BGRA. A 480-pixel-wide bitmap with a 1920-byte stride
            // and 640 rows gives a 1,228,800-byte buffer. The bits are unlocked only after
            // BitmapSource.Create returns.
            Rectangle window = new System.Drawing.Rectangle(0, 0, bitmap.Width, bitmap.Height);
            BitmapSource source;
            {
                System.Drawing.Imaging.BitmapData data;
                data = bitmap.LockBits(window, System.Drawing.Imaging.ImageLockMode.ReadOnly, bitmap.PixelFormat);
                source = BitmapSource.Create(bitmap.Width,
                   bitmap.Height,
                   bitmap.HorizontalResolution,
                   bitmap.VerticalResolution,
                   System.Windows.Media.PixelFormats.Bgra32,
                   null,
                   data.Scan0, //this gets changed right away, but lockbits makes it constant so it has to be on top
                   data.Stride * bitmap.Height,
                   data.Stride);
                bitmap.UnlockBits(data);
            }
            return source;
        }

        #region AVI rotation and resizing
        private void Image_MouseMove(object sender, MouseEventArgs e)
        {
            // Without a frame map there are no overlays to read temperatures from.
            if (frameMap == null) return;
            Point p;
            //1N-EF: Mouse track refreshed to new size of AVI overlay 
            p = e.GetPosition(this);
            determineNewPosition(p);
        }

        private void RefreshMouseValue()
        {
            // Repeats the readout at the last pointer position. Without one, it only refreshes the
            // cached infrared rectangle.
            if (_lastKnownMousePosition.X != -1.0 && _lastKnownMousePosition.Y != -1.0)
            {
                determineNewPosition(_lastKnownMousePosition);
                return;
            }
            var rect = IRRootRectangle;
        }

        private void determineNewPosition(Point p)
        {
            // Stored so that RefreshMouseValue can redo this readout after the frame changes.
            _lastKnownMousePosition = new Point(p.X, p.Y);
            Point adjustedPoint = new Point(), newP = new Point();
            adjustedPoint.X = 0;
            adjustedPoint.Y = 0;
            newP.X = 0.0;
            newP.Y = 0.0;
            var rect = BorderRootRectangle;
            Rect irrootrect = IRRootRectangle;  //pull the border size and its lower left corner coords relative to the root
            double ratio = 1.0;
            double adjustedHeight = irrootrect.Height;

            // Maps the pointer into infrared bitmap pixels. ratio is the bitmap width over the
            // on-screen width, or over the on-screen height when the image is turned 90 or 270
            // degrees. At 0 degrees, with the rectangle at X 100 and 320 wide and a 640-wide
            // bitmap, pointer X 260 becomes (260 − 100) × 2 = 320.
            switch (DegreesOfRotation)
            {
                case 0:
                    adjustedPoint.X = p.X - irrootrect.X;
                    adjustedPoint.Y = p.Y - irrootrect.Y;
                    ratio = IRsize.Width / irrootrect.Width;
                    break;
                // At 90 degrees, for a rectangle 240 wide and 320 high, a pointer offset of (60,
                // 40) becomes (40, 240 − 60) = (40, 180), which is (80, 360) at ratio 2.
                case 90:
                    adjustedPoint.X = p.X - irrootrect.X;
                    adjustedPoint.Y = p.Y - irrootrect.Y;
                    newP = adjustedPoint;
                    adjustedPoint.Y = irrootrect.Width - newP.X;
                    adjustedPoint.X = newP.Y;
                    ratio = IRsize.Width / irrootrect.Height;
                    break;
                // At 180 degrees only Y is flipped against the rectangle height; X is used as
                // measured.
                case 180:
                    adjustedPoint.X = p.X - irrootrect.X;
                    adjustedPoint.Y = irrootrect.Height - (p.Y - irrootrect.Y);
                    ratio = IRsize.Width / irrootrect.Width;
                    break;
                // At 270 degrees, a pointer offset of (60, 40) in a 320-high rectangle becomes
                // (320 − 40, 60) = (280, 60), which is (560, 120) at ratio 2.
                case 270:
                    adjustedPoint.X = p.X - irrootrect.X;
                    adjustedPoint.Y = p.Y - irrootrect.Y;
                    newP = adjustedPoint;
                    adjustedPoint.Y = irrootrect.Width - (irrootrect.Width - newP.X);
                    adjustedPoint.X = irrootrect.Height - newP.Y;
                    ratio = IRsize.Width / irrootrect.Height;
                    break;
            }

            adjustedPoint.X = adjustedPoint.X * ratio;
            adjustedPoint.Y = adjustedPoint.Y * ratio;

            System.Drawing.Point originalPoint = new System.Drawing.Point((int)adjustedPoint.X, (int)adjustedPoint.Y), pointInsensor = new System.Drawing.Point();
            // The pixel point is converted to a sensor point, and the temperature string comes
            // from the displayed frame in the chosen display units.
            if (movie == null)
                return;
            (movie as IRAn.IRImageCommonAttributes).MapIRBitmapPoint2IRSensorPoint(ref originalPoint, out pointInsensor);

            string readOut = (movie as IRAccess.IRMovieObject).GetIRSensorTempString(DisplayedIRFrameNumber, pointInsensor.X, pointInsensor.Y, DisplayTemperatureUnits);
            Point ViewBoxPoint = new Point(0.0, 0.0);

            // Unrotated, the label sits 20 pixels right of the pointer, measured from the infrared
            // rectangle.
            if ((DegreesOfRotation == 0) || (DegreesOfRotation == 180))
            {
                //The following offsets are purely cosmetic to avoid the annotation text from being
                //close to the mouse cursor and having the mouse cursor hide part of the annotation.
                ViewBoxPoint.X = p.X - irrootrect.X + 20;
                ViewBoxPoint.Y = p.Y - irrootrect.Y;
            }
            else
            {
                //This block is used when de-rotating the cursor point from the rotated image back
                //to the non-rotated image. Do not apply the same X inversion as in the block above.
                Point offset = new Point(0.0, 0.0);
                // Rotated, the offset lines up the centre of the infrared rectangle with the
                // centre of the viewbox, and the label sits 20 pixels right of and 20 above the
                // pointer.
                offset.X = (irrootrect.Width / 2 + irrootrect.X) - (viewBox.ActualWidth / 2);
                offset.Y = (irrootrect.Height / 2 + irrootrect.Y) - (viewBox.ActualHeight / 2);
                ViewBoxPoint.X = p.X - offset.X + 20;
                ViewBoxPoint.Y = p.Y - offset.Y - 20;
            }

            // The readout is drawn as a viewbox annotation in the control's AnnotationStyle
            // resource. Image_MouseLeave deletes it again.
            Style annotationStyle = this.FindResource("AnnotationStyle") as Style;
            AnnotatedImageInViewbox.ViewboxAnnotation.Create(readOut, ViewBoxPoint, viewBox, annotationStyle);
        }


        private void Image_MouseLeave(object sender, MouseEventArgs e)
        {
            AnnotatedImageInViewbox.ViewboxAnnotation.Delete();
        }

        private void viewboxSizeChange(object sender, SizeChangedEventArgs e)
        {
            // Resizing while playing pauses the movie through the playAVI toggle, and playback
            // stays paused afterwards.
            if (GalneTor != null)
            {
                // 4044120 - iROSHIVAE-45 - caused by slightly altered aspect ratio - for correct aspect ratio calculations, the video should be paused (and unpaused) BEFORE
                // recalculating AVI dims and overlay dims
                if (AviIsPlaying)
                    playAVI();
            }

            viewboxNewSize = e.NewSize;
        }

        private void cntrlBorderSizeChanged(object sender, SizeChangedEventArgs e)
        {
        }

        /// <summary>
        /// This function orthogonally rotates the AVI in the movie control image box, and
        /// then shifts it so that it fits in the image box properly
        /// </summary>
        /// <param name="numberOfDegreesToRotate"></param>
        /// <param name="moveVertically"></param>
        private void orthogonallyRotateAVI(int numberOfDegreesToRotate, verticalMovement moveVertically)
        {
            var border_MovieControl_Height = cntrlBorder.ActualHeight;
            var border_MovieControl_Width = cntrlBorder.ActualWidth;
            int yAxisChange = 0;
            // Rotation pivot at the video's centre, for example (320, 240) for 640×480.
            double AVIcenterHeight = originalAVIWidth / 2;
            double AVIcenterWidth = originalAVIHeight / 2;
            double Xsize, Ysize;

            TemperatureUnit tmpUnits = DisplayTemperatureUnits;
            var asIto = movie as Selmetra.Thermography.IRAccess.IRImageCommonAttributes;
            if (asIto != null && asIto.Palette.Settings.IsUltraContrastModeRequired) // 1617071 - if ultracontrast, use ultracontrast mode
                tmpUnits = TemperatureUnit.UltraContrast;

            // Overlays for the displayed frame, or frame 0, are fetched with an empty rectangle
            // only to learn where each overlay sits inside the video. This local array hides the
            // frameArray field.
            int overlayIndex = (DisplayedIRFrameNumber != int.MaxValue) ? DisplayedIRFrameNumber : 0;
            IImageFrame[] frameArray
                    = movie.GetOverlays(overlayIndex,
                    OverlayFrameChoice.ALL, new System.Drawing.Rectangle(0, 0, 0, 0), tmpUnits);
            if (frameArray != null)
            {
                if (frameArray[0] != null)
                {
                    IRLocWithinAVI.X = frameArray[0].ImageLocationWithinAVI.X;
                    IRLocWithinAVI.Y = frameArray[0].ImageLocationWithinAVI.Y;
                }
                if (frameArray[1] != null)
                {
                    MarkupLocWithinAVI.X = frameArray[1].ImageLocationWithinAVI.X;
                    MarkupLocWithinAVI.Y = frameArray[1].ImageLocationWithinAVI.Y;
                }
            }

            // For the three defined movements, the switch computes a height difference. Any other
            // value leaves without applying any transform.
            switch (moveVertically)
            {
                case verticalMovement.moveUp:
                    yAxisChange = (int)(originalAVIHeight - originalAVIWidth) / 2; //measures the height change
                    break;

                case verticalMovement.moveDown:
                    yAxisChange = (int)(originalAVIHeight - originalAVIWidth) / 2;
                    break;

                case verticalMovement.noMovement:
                    yAxisChange = 0;
                    break;

                default:
                    return;
            }

            // The video turns about its centre. Each overlay turns about the same point expressed
            // in its own coordinates: the centre minus its offset. An overlay at (160, 120) in a
            // 640×480 video pivots at (160, 120).
            TransformGroup AVIRotation = new TransformGroup();
            RotateTransform rotatedAVItransform = new RotateTransform(numberOfDegreesToRotate, AVIcenterHeight, AVIcenterWidth);
            AVIRotation.Children.Add(rotatedAVItransform);
            GalneTor.RenderTransform = AVIRotation;

            {
                Xsize = AVIcenterHeight - IRLocWithinAVI.X;
                Ysize = AVIcenterWidth - IRLocWithinAVI.Y;
                rotatedAVItransform = new RotateTransform(numberOfDegreesToRotate, Xsize, Ysize);
                TransformGroup IRRotation = new TransformGroup();
                IRRotation.Children.Add(rotatedAVItransform);
                InfraRedImage.RenderTransform = IRRotation;
            }

            {
                Xsize = AVIcenterHeight - MarkupLocWithinAVI.X;
                Ysize = AVIcenterWidth - MarkupLocWithinAVI.Y;
                rotatedAVItransform = new RotateTransform(numberOfDegreesToRotate, Xsize, Ysize);
                TransformGroup MarkupRotation = new TransformGroup();
                MarkupRotation.Children.Add(rotatedAVItransform);
                MarkupImage.RenderTransform = MarkupRotation;
            }
        }
        #endregion

        #region GUI behavior
        private void setMoviePosition(int positionInMS)
        {
            // Converts milliseconds to a TimeSpan for the seek below.
            TimeSpan newTime = TimeSpan.FromMilliseconds((double)positionInMS);
            setMoviePosition(newTime);
        }

        private void setMoviePosition(TimeSpan newTime)
        {
            GalneTor.Position = newTime;

            double lowerTolerance = newTime.TotalMilliseconds - 1.0;
            double upperTolerance = newTime.TotalMilliseconds + 1.0;
            double playergTime = GalneTor.Position.TotalMilliseconds;

            // retry loop to prevent stuck frames during play back
            int ilime =0;
            // The position is re-set until it reads back within ±1 ms, sleeping 500 ms after each
            // miss. The counter advances twice per pass, so at most five re-seeks run.
            while (ilime++ < reloadRetryMax && ((playergTime) < lowerTolerance || (playergTime) > upperTolerance))
            {
                GalneTor.Position = newTime;
                playergTime = GalneTor.Position.TotalMilliseconds;
                if ((playergTime) < lowerTolerance || (playergTime) > upperTolerance)
                {
                    GalneTor.InvalidateVisual();
                    Thread.Sleep(lastTimeBasedRewind);
                }
                ilime++;
            }
        }

        private void btnFirst_Click(object sender, RoutedEventArgs e)
        {
            if (!handleMovieLoadStatus())
                return;
            atBeginningOfAVIproc();
        }

        /// <summary>
        /// Rewinds to zero with the timer stopped and shows overlay frame 0. If the state was still
        /// playing, playback resumes after the buffering wait and the freeze check; otherwise the
        /// movie ends up paused at the beginning.
        /// </summary>
        private void atBeginningOfAVIproc()
        {
            if (atEndOfAVI) atEndOfAVI = false;
            dispatcherTimer.Stop();
            GalneTor.Pause();
            setMoviePosition(0);
            GalneTor.UpdateLayout();
            CalculateCurrentPosition();
            // The rewind timestamp is taken from the position after it has been snapped to its
            // frame start.
            _startingMovieTimestamp = new DateTime(_currentPos.Ticks);
            setProgressBarPosition(0);

            if (frameMap != null)
            {
                setInfraredFileSource(0, true);
            }

            atStartOfAVI = true;
            if (CurrentPlayState == moviePlayState.playing)
            {
                if (GalneTor.IsLoaded && GalneTor.IsInitialized)
                {
                    int numOfSec = (int)(GalneTor.NaturalDuration.TimeSpan.TotalMilliseconds / 1000) + 5; //approx 5 sec

                    while (GalneTor.IsBuffering && GalneTor.BufferingProgress < 1 && numOfSec-- > 0)
                    {
                        Thread.Sleep(aviFrameTime);
                    }
                }
                GalneTor.Play();
                // A frozen player is rebuilt, and the timer is not started on that path.
                if (isMediaElementFrozen())
                {
                    handleFrozenMediaElement();
                    return;
                }
                dispatcherTimer.Start();
                AviIsPlaying = true;
            }
            else
            {
                CurrentPlayState = moviePlayState.pausedBeginning;
                AviIsPlaying = false;

                invalidateFrame(0);
            }
        }

        private void btnLast_Click(object sender, RoutedEventArgs e)
        {
            if (!handleMovieLoadStatus())
                return;
            dispatcherTimer.Stop();
            GalneTor.Pause();

            // Starting the timer here is undone when atEndOfAVIproc stops it again below.
            if (atStartOfAVI)
            {
                atStartOfAVI = false;
                dispatcherTimer.Start();
            }
            int lastMediaPosition = 0;
            // Without a frame map the target is 500 ms before the end. Otherwise it is the reading
            // of entry Length - 5, clamped at 0; with 100 frames that is entry 95.
            if (frameMap == null)
            {
                lastMediaPosition = totalDurationInMilleseconds - lastTimeBasedRewind;
            }
            else
            {
                int lastFrame = frameMap.Length - lastFrameRewind;

                if (lastFrame < 0)
                    lastFrame = 0;

                lastMediaPosition = frameMap[lastFrame].GetMSReading();
            }

            if (lastMediaPosition < 0)
                lastMediaPosition = 0;

            setMoviePosition(lastMediaPosition);
            GalneTor.InvalidateVisual();

            if (frameMap != null)
            {
                setInfraredFileSource(frameMap.Length - lastFrameRewind, true);
            }
            atEndOfAVIproc();
            if (frameMap != null)
            {
                invalidateFrame(frameMap.Length - lastFrameRewind);
            }
            else
            {
                invalidateFrame(int.MaxValue);
            }

            // The position text shows lastFrameTimeMS, and the slider sits at its maximum.
            CalculateCurrentPosition(lastFrameTimeMS);
            setProgressBarPosition(totalDurationInMilleseconds);
           

        }

        private void atEndOfAVIproc()
        {

            // Marks the movie as paused at its end, so the next play restarts from zero.
            AviIsPlaying = false;
            atEndOfAVI = true;
            setProgressBarPosition(totalDurationInMilleseconds);
            CalculateCurrentPosition(lastFrameTimeMS);
            dispatcherTimer.Stop();
            CurrentPlayState = moviePlayState.pausedEnd;
        }

        private void btnMoveForward_Click(object sender, RoutedEventArgs e)
        {
            if (!handleMovieLoadStatus())
                return;
            dispatcherTimer.Stop();

            if (CurrentPlayState == moviePlayState.playing)
                GalneTor.Pause();
            // The buttons are disabled only visually during the step; the state assignments below
            // enable them again.
            setMovieButtons(moviePlayState.unplayable);

            CalculateCurrentPosition();
            int frameIndex = 0;

            // Without a frame map the step is one second. With a 10,000 ms movie, 8400 moves to
            // 9400, because 9400 < 9500. From 8600, the step would reach 9600, so the movie jumps
            // to 9500 and is marked at the end.
            if (frameMap == null)
            {
                // forward one second
                if (GalneTor.Position.TotalMilliseconds + aviFrameTime < totalDurationInMilleseconds - lastTimeBasedRewind)
                {
                    GalneTor.Position = GalneTor.Position + TimeSpan.FromMilliseconds(1000);
                    CalculateCurrentPosition();
                }
                else
                {
                    GalneTor.Position = TimeSpan.FromMilliseconds(totalDurationInMilleseconds - lastTimeBasedRewind);
                    atEndOfAVIproc();
                }
            }
            else
            {
                int milliseconds = 0;

                // Before the first frame's reading, the movie moves 1 ms past that reading and
                // frameIndex stays 0. Otherwise it moves to the next frame's reading + 1 ms, so
                // the search lands inside that frame. For readings [0, 40, 80] at 45 ms, index 1
                // becomes 2 and the seek goes to 81 ms.
                if (frameMap.Length != 0)
                {
                    if (GalneTor.Position.TotalMilliseconds < frameMap[0].GetMSReading()) //1N-AB -Guard for mediaplayer.position that is less than the first frame
                    {
                        milliseconds = frameMap[0].GetMSReading() + 1;

                    }
                    else
                    {
                        frameIndex = getNextFrameIndexForOverlayShift(1);
                        milliseconds = getAVIpositionForOverlayShift(frameIndex) + 1;
                    }
                }
                else
                {
                    frameIndex = getNextFrameIndexForOverlayShift(1);
                    milliseconds = getAVIpositionForOverlayShift(frameIndex) + 1;
                }

                setMoviePosition(milliseconds);
                CalculateCurrentPosition();
                setInfraredFileSource(frameIndex, true);
            }

            if (frameMap == null)
            {
                if (GalneTor.Position >= TimeSpan.FromMilliseconds(totalDurationInMilleseconds - lastTimeBasedRewind))
                {
                    atEndOfAVIproc();
                    CurrentPlayState = moviePlayState.pausedEnd;
                }
                else if (GalneTor.Position == TimeSpan.Zero)
                {
                    CurrentPlayState = moviePlayState.pausedBeginning;
                }
                else
                {
                    CurrentPlayState = moviePlayState.pausedMiddle;
                }
            }
            else    // if (frameMap != null)
            {
                // An index that has reached the last-frame margin counts as the end, even though
                // the player position itself is before the end.
                if (frameIndex >= (frameMap.Length - lastFrameRewind))
                {
                    atEndOfAVIproc();
                    CurrentPlayState = moviePlayState.pausedEnd;
                }
                else if (GalneTor.Position == TimeSpan.Zero)
                {
                    CurrentPlayState = moviePlayState.pausedBeginning;
                }
                else
                {
                    CurrentPlayState = moviePlayState.pausedMiddle;
                }
            }
            setProgressBarPosition(currentVideoPositionInMilleseconds);
            AviIsPlaying = false;
            synchronizeOverlaysWithAVI();

            if (frameMap != null)
            {
                invalidateFrame(currentIRFrameNumber);
            }
            else
            {
                invalidateFrame(int.MaxValue);
            }

        }

        private void btnMoveBackward_Click(object sender, RoutedEventArgs e)
        {
            if (!handleMovieLoadStatus())
                return;
            dispatcherTimer.Stop();
            if (CurrentPlayState == moviePlayState.playing)
                GalneTor.Pause();
            setMovieButtons(moviePlayState.unplayable);

            // Leaving the end clears the flag; the timer started here is stopped again further
            // down.
            if (atEndOfAVI)
            {
                atEndOfAVI = false;
                dispatcherTimer.Start();
            }

            int frameIndex = 0;

            // Without a frame map the step is one second back. A position under 1000 ms goes to
            // the beginning instead.
            if (frameMap == null)
            {
                if (GalneTor.Position.TotalMilliseconds - aviFrameTime >= 0)
                {
                    GalneTor.Position = GalneTor.Position - TimeSpan.FromMilliseconds(1000);  //1000 ms == 1 sec
                }
                else
                {
                    setMoviePosition(0);
                    atBeginningOfAVIproc();
                }
            }
            else    //  if (frameMap != null)
            {
                int milliseconds = 0;

                // Before the second frame's reading the movie goes to 0 ms with frameIndex 0.
                // Otherwise it goes to the previous frame's reading + 1 ms. For readings [0, 40,
                // 80, 120] at 85 ms, index 2 becomes 1 and the seek goes to 41 ms.
                if (frameMap.Length > 1)
                {
                    if (GalneTor.Position.TotalMilliseconds < frameMap[1].GetMSReading())
                    {
                        milliseconds = 0;
                    }
                    else
                    {
                        frameIndex = getNextFrameIndexForOverlayShift(-1);
                        milliseconds = getAVIpositionForOverlayShift(frameIndex) + 1;
                    }
                }
                else
                {
                    frameIndex = getNextFrameIndexForOverlayShift(-1);
                    milliseconds = getAVIpositionForOverlayShift(frameIndex) + 1;
                }
                setMoviePosition(milliseconds);
                setInfraredFileSource(frameIndex, true);
            }

            // Any negative position goes back to zero through the beginning routine.
            if (GalneTor.Position < TimeSpan.FromMilliseconds(0))
            {
                GalneTor.Position = TimeSpan.FromMilliseconds(0);
                atBeginningOfAVIproc();
            }

            GalneTor.InvalidateVisual();
            dispatcherTimer.Stop();
            CalculateCurrentPosition();
            setProgressBarPosition(currentVideoPositionInMilleseconds);
            synchronizeOverlaysWithAVI();
            if (frameMap == null)
            {
                if (GalneTor.Position >= TimeSpan.FromMilliseconds(totalDurationInMilleseconds - lastTimeBasedRewind))
                {
                    CurrentPlayState = moviePlayState.pausedEnd;
                }
                else if (GalneTor.Position == TimeSpan.Zero)
                {
                    CurrentPlayState = moviePlayState.pausedBeginning;
                }
                else
                {
                    CurrentPlayState = moviePlayState.pausedMiddle;
                }
            }
            else    // if (frameMap != null)
            {
                if (frameIndex >= (frameMap.Length - lastFrameRewind))
                {
                    CurrentPlayState = moviePlayState.pausedEnd;
                }
                else if (GalneTor.Position == TimeSpan.Zero)
                {
                    CurrentPlayState = moviePlayState.pausedBeginning;
                }
                else
                {
                    CurrentPlayState = moviePlayState.pausedMiddle;
                }
            }
            AviIsPlaying = false;
            if (frameMap != null)
            {
                invalidateFrame(currentIRFrameNumber);
            }
            else
            {
                invalidateFrame(int.MaxValue);
            }
        }

        private void btnExportFrame(object sender, RoutedEventArgs e)
        {
            if (!handleMovieLoadStatus())
                return;
            // The export button only notifies the host. Nothing is exported here when no handler
            // is attached.
            if (MovieFrameRequest != null)
            {
                MovieFrameRequest();
            }
        }

        public byte[] ReadByteArrayFromFile(String fileName)
        {
            // Reads the whole file, using its length from FileInfo as the byte count. The count is
            // cast to Int32.
            BinaryReader oReader = new BinaryReader(new FileStream(fileName, FileMode.Open, FileAccess.Read));
            long totalBytes = new System.IO.FileInfo(fileName).Length;
            byte[] buff = oReader.ReadBytes((Int32)totalBytes);
            return buff;
        }

        public bool writeByteArrayToFile(byte[] buff, String fileName)
        {
            bool success = false;
            try
            {
                // The data is flushed through to disk, and a 500 ms sleep follows before success
                // is reported.
                FileStream iStream = new FileStream(fileName, FileMode.Create, FileAccess.ReadWrite);
                BinaryWriter oWriter = new BinaryWriter(iStream);
                oWriter.Write(buff);
                oWriter.Flush();
                iStream.Flush(true);
                oWriter.Close();
                Thread.Sleep(lastTimeBasedRewind);
                success = true;
            }
            catch (Exception e)
            {
                // Any exception is reported as notEnoughDsk, which also marks the control
                // unplayable, and the method returns false.
                CurrentException = exceptionTypes.notEnoughDsk;
                Console.WriteLine(e.Message);
            }

            return success;
        }

        private void GalneTor_MediaOpened(object sender, RoutedEventArgs e)
        {
            CurrentMovieLoadStatus = movieLoadStatus.loadSuccessful;

            Duration dur = GalneTor.NaturalDuration;
            if (dur.HasTimeSpan)
            {
                if (originalAVIWidth == 0.0f)
                {
                    originalAVIWidth = (float)GalneTor.NaturalVideoWidth;
                    originalAVIHeight = (float)GalneTor.NaturalVideoHeight;
                }
                // For a natural duration of 65.250 s this gives 1 minute, 5 seconds, 249 ms, and a
                // total of 65,249 ms.
                durationInMinutes = dur.TimeSpan.Minutes;
                durationInSeconds = dur.TimeSpan.Seconds;
                durationInMilleseconds = dur.TimeSpan.Milliseconds - 1;
                totalDurationInMilleseconds = (int)(GalneTor.NaturalDuration.TimeSpan.TotalMilliseconds) - 1;

                if (frameMap != null)
                {
                    int i;
                    // Walks back from the end past every frame that starts after the media's
                    // duration, so the overlays never point beyond the playable video. The walk
                    // stops at index 0, so at least one entry is kept unless the map is empty.
                    for (i = frameMap.Length - 1; (i > 0) && (frameMap[i].GetMSReading() > totalDurationInMilleseconds); i--)
                    { }

                    IEntr[] shortenedFrameMap = new IEntr[i + 1];
                    for (int j = 0; j <= i; j++)
                        shortenedFrameMap[j] = frameMap[j];
                    frameMap = shortenedFrameMap;
                    // The "last frame" time sits lastFrameRewind - 1 entries before the final kept
                    // entry, but not before the first (an empty map takes the time-based rewind).
                    // Example: with i = 100 it is the reading of entry 96. Seeking to the very end
                    // is avoided this way.
                    lastFrameTimeMS = (frameMap.Length > 0) ? frameMap[Math.Max(0, i - (lastFrameRewind - 1))].GetMSReading() : totalDurationInMilleseconds - lastTimeBasedRewind;
                }
                else
                {
                    lastFrameTimeMS = totalDurationInMilleseconds - lastTimeBasedRewind;
                }
                // Once the frame map is trimmed, the end-of-movie time is known, so the position
                // text can show the full duration.
                CalculateCurrentPosition();
                movieProgressSlider.Maximum = totalDurationInMilleseconds;
                firstTimeOpen = false;
                MovieOpenedOK = true;
                CurrentPlayState = moviePlayState.pausedBeginning;
                // The player is muted for a brief start-and-stop. Sound returns at the end only
                // when that start actually reached playing.
                GalneTor.Volume = 0;
                GalneTor.IsMuted = true;
                atBeginningOfAVIproc();
                // playAVI starts playback. After 500 ms, a second playAVI pauses it again. If the
                // freeze check failed instead, the reload takes over and the rest waits for the
                // next MediaOpened.
                playAVI();
                Thread.Sleep(lastTimeBasedRewind);
                if (AviIsPlaying)
                {
                    playAVI();
                    displayedIRFrameNumber = 1;

                    // Without a frame map, the infrared image gets an empty bitmap 480 wide and
                    // 640 high.
                    if (frameMap == null)
                    {
                        IRLocWithinAVI.X = 0;
                        IRLocWithinAVI.Y = 0;
                        IRsize.Width = 480;
                        IRsize.Height = 640;

                        InfraRedImage.Width = IRsize.Width;
                        InfraRedImage.Height = IRsize.Height;
                        // convert bitmap to BitmapSource
                        BitmapSource imageSource = CreateBitmapSource(new Bitmap(IRsize.Width, IRsize.Height));

                        // assign imagesource
                        InfraRedImage.Source = imageSource;
                    }
                    // The pause has left the state at pausedMiddle, so this takes the paused
                    // branch: it seeks to 0, sets pausedBeginning and redraws frame 0.
                    atBeginningOfAVIproc();
                    if (StateChange != null)
                        StateChange(CurrentPlayState);
                    // The player's current ratio becomes both the starting ratio and the user's
                    // ratio.
                    startingSpeedRatio = GalneTor.SpeedRatio;
                    savedSpeedRatio = GalneTor.SpeedRatio;
                    invalidateFrame(0);

                    // After a frozen-player reload, playback resumes: the state is reset to paused
                    // and playAVI starts playing again.
                    if (reloadingMediaElement)
                    {
                        reloadingMediaElement = false;
                        atEndOfAVI = false;
                        AviIsPlaying = false;
                        CurrentPlayState = moviePlayState.pausedBeginning;
                        GalneTor.Pause();
                        playAVI();
                    }
                    GalneTor.Volume = 100;
                    GalneTor.IsMuted = false;

                    // The transport controls become visible only after the first successful start
                    // and pause.
                    btnExport.Visibility = Visibility.Visible;
                    btnSlowDown.Visibility = Visibility.Visible;
                    btnFirst.Visibility = Visibility.Visible;
                    btnMoveBackward.Visibility = Visibility.Visible;
                    btnPlay.Visibility = Visibility.Visible;
                    btnMoveForward.Visibility = Visibility.Visible;
                    btnSpeedUp.Visibility = Visibility.Visible;
                    btnLast.Visibility = Visibility.Visible;
                    btnMute.Visibility = Visibility.Visible;
                    AVIEndPosition.Visibility = Visibility.Visible;
                    movieProgressSlider.Visibility = Visibility.Visible;
                }
            }
        }

        private void GalneTor_MediaFailed(object sender, RoutedEventArgs e)
        {
            CurrentMovieLoadStatus = movieLoadStatus.loadFailed;

            // Each retry closes the player, waits 500 ms and reopens the same path. The 20 retries
            // add at least 10 seconds of sleeps before the error is shown.
            if (movieLoadRetryCount < maxMovieLoadRetries)
            {
                movieLoadRetryCount++;
                GalneTor.Stop();
                GalneTor.Close();
                GalneTor.Source = null;
                Thread.Sleep(lastTimeBasedRewind);
                PrepareToPlay(reloadFilePath);
                return;
            }
            else if (movieLoadFailureHandled == false)
            {
                movieLoadFailureHandled = true;
                handleMovieLoadStatus();
            }
        }

        private void CalculateCurrentPosition()
        {
            // The millisecond value is taken before _currentPos is snapped to the start of its
            // frame. The text then shows the snapped position against lastFrameTimeMS.
            currentVideoPositionInMilleseconds = (int)_currentPos.TotalMilliseconds;
            TimeSpan totalMovieDuration = TimeSpan.FromMilliseconds((double)lastFrameTimeMS);
            if (frameMap != null)
                _currentPos = GetStartTimeOfCurrentFrame();
            AVIEndPosition.Text = FormatCurrentPosition(_currentPos, totalMovieDuration);
        }

        private void CalculateCurrentPosition(int timeInMS)
        {
            // Formats an explicit time, for example lastFrameTimeMS at the end, instead of the
            // player position.
            TimeSpan currentMediaPosition = TimeSpan.FromMilliseconds((double)timeInMS);
            TimeSpan totalMovieDuration = TimeSpan.FromMilliseconds((double)lastFrameTimeMS);

            AVIEndPosition.Text = FormatCurrentPosition(currentMediaPosition, totalMovieDuration);
        }

        private TimeSpan GetStartTimeOfCurrentFrame()
        {
            long segment = 0;
            // Reads the live player position, not _currentPos.
            var t = GalneTor.Position;

            //1N-AD - Guard for mediaplayer.position that is less than the first frame.
            if (frameMap.Length != 0)
            {
                if (t.TotalMilliseconds < frameMap[0].GetMSReading())
                    segment = 0;
                else
                {
                    var index = binarySearchOnFrameMap((int)t.TotalMilliseconds);
                    segment = frameMap[index].GetMSReading();
                }
            }
            else
            {
                var index = binarySearchOnFrameMap((int)t.TotalMilliseconds);
                segment = frameMap[index].GetMSReading();
            }

            // Converts milliseconds to ticks at 10,000 per ms, so 1040 ms becomes 10,400,000
            // ticks.
            return new TimeSpan(segment * 10000);
        }

        private string FormatCurrentPosition(TimeSpan current, TimeSpan duration)
        {
            StringBuilder sb;
            // The hours field is shown only when the duration is an hour or more. A position of
            // 65.250 s in a 130.5 s movie at 2x gives "(01:05.250 / 02:10.500)  2x".
            if (duration.Hours > 0)
            {
                sb = new StringBuilder("(" + current.Hours.ToString("00") + ":" + current.Minutes.ToString("00")
                    + ":" + current.Seconds.ToString("00") + "." + current.Milliseconds.ToString("000") + " / "
                    + duration.Hours.ToString("00") + ":" + duration.Minutes.ToString("00") + ":"
                    + duration.Seconds.ToString("00") + "." + duration.Milliseconds.ToString("000") + ")  "
                    + savedSpeedRatio.ToString() + "x");
            }
            else
            {
                sb = new StringBuilder("(" + current.Minutes.ToString("00") + ":" + current.Seconds.ToString("00")
                    + "." + current.Milliseconds.ToString("000") + " / " + duration.Minutes.ToString("00") + ":"
                    + duration.Seconds.ToString("00") + "." + duration.Milliseconds.ToString("000") + ")  "
                    + savedSpeedRatio.ToString() + "x");
            }
            return sb.ToString();
        }

        private void buttonclick_SetVolume(object sender, RoutedEventArgs e)
        {
            // The mute button shows as checked whenever soundVolume is 0 or less.
            btnMute.IsChecked = (soundVolume > 0) ? false : true;
            global::ObdaVan.SoundControlPopup SoundWindow = new global::ObdaVan.SoundControlPopup(this);

            SoundWindow.Left = this.ActualWidth / 2;
            SoundWindow.Top = this.ActualHeight / 2;

            // The control is disabled while the modal popup is open, and the mute state is read
            // again once the popup closes.
            this.IsEnabled = false;
            SoundWindow.ShowDialog();
            this.IsEnabled = true;
            btnMute.IsChecked = (soundVolume > 0) ? false : true;
        }

        private void actuateSliderMotion(double positionOnSlider)
        {
            double sliderWidth = (double)movieProgressSlider.Width;

            // The slider position is scaled by the slider's Width to a time, then truncated to
            // whole seconds. For a 60,000 ms movie on a 300-wide slider, X 149 gives 29,800 ms and
            // a seek to 29 s.
            double newMoviePositionValue = (double)(totalDurationInMilleseconds) * (positionOnSlider / sliderWidth);
            TimeSpan newTime = new TimeSpan(0, 0, 0, (int)newMoviePositionValue / aviFrameTime);

            GalneTor.Position = newTime;

            Thread.Sleep(50);
            // The seek is repeated through setMoviePosition, which re-seeks until the position
            // reads back close enough.
            setMoviePosition(newTime);

            setProgressBarPosition((int)newMoviePositionValue);
            if (StateChange != null)
                StateChange(CurrentPlayState);
            CalculateCurrentPosition();
            synchronizeOverlaysWithAVI();
        }

        private void slider_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            // compare mouse position with position relative to slider
            Point pos = Mouse.GetPosition(this.movieProgressSlider);
            // Releases below the top pixel row and above the slider's height count as slider
            // clicks.
            if (pos.Y >= 1 && pos.Y <= movieProgressSlider.ActualHeight)
            {
                actuateSliderMotion(pos.X);
            }
        }

        private void movieProgressSlider_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            Point pos = Mouse.GetPosition(this.movieProgressSlider);
            if (pos.Y >= 1 && pos.Y <= movieProgressSlider.ActualHeight)
            {
              
            }
        }

        private void btnSpeedUp_Click(object sender, RoutedEventArgs e)
        {
            if (!handleMovieLoadStatus())
                return;
            // Doubles the speed up to the 4x cap: 1 becomes 2, then 4, then stays at 4. A playing
            // movie takes the new speed immediately.
            GalneTor.SpeedRatio = GalneTor.SpeedRatio * 2.0;
            if (GalneTor.SpeedRatio > maxSpeedRatio)
            {
                GalneTor.SpeedRatio = maxSpeedRatio;     // MAX is 4x
            }
            savedSpeedRatio = GalneTor.SpeedRatio;

            if (CurrentPlayState == moviePlayState.playing)
                resumeAvi();
        }

        private void btnSlowDown_Click(object sender, RoutedEventArgs e)
        {
            if (!handleMovieLoadStatus())
                return;
            // Halves the speed from 1 or more: 4, 2, 1, 0.5. Below 1 nothing changes, so 0.5 is
            // the slowest speed.
            if (GalneTor.SpeedRatio < 1.0)
                return;
            GalneTor.SpeedRatio = GalneTor.SpeedRatio / 2.0;
            savedSpeedRatio = GalneTor.SpeedRatio;
            if (CurrentPlayState ==moviePlayState.playing) // 1234701 - Sometimes playback would stop after 0.25 and 0.5x playbacks because CurrentPlayState would not have been properly set
                resumeAvi();
        }

        private bool handleMovieLoadStatus()
        {
            // Any status other than loadSuccessful, including unknown before a movie opens, shows
            // the error box and blocks the action.
            if (CurrentMovieLoadStatus != movieLoadStatus.loadSuccessful)
            {
                global::ObdaVan.VideoLoadErrorMessageBox.ShowMsgBox();
                return false;
            }
            return true;
        }

        private void resumeAvi()
        {
            // Applies a speed change by calling Play again, without the freeze check or any change
            // to the timer.
            CurrentPlayState = moviePlayState.playing;
            GalneTor.Play();
        }

        #endregion
    }

}
