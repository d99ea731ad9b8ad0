/*
 * Wraps a plain video file as an image document that the viewer can list and open but not render,
 * edit or save. OpenFile records the path and byte size of a file whose extension passes its
 * checks, and FileName, ImageTime, GetMovieFileName and GetMovieBlob then read from that path. A
 * Video built from an IRMovie carries the movie object instead and has no path of its own. Most
 * IImageInfo and IRMovie members answer with fixed "no value" results (null, empty string, -1, NaN
 * or zero), so callers get the full interfaces with no thermal data behind them.
 */
namespace Selmetra.Thermography.SmartView.VideoPlugIn
{
    using System;
    using System.Drawing;
    using System.Drawing.Drawing2D;
    using System.Drawing.Text;
    using System.IO;
    using System.Runtime.Remoting;
    using System.Windows.Forms;
    using Selmetra.Thermography.IRAccess;
    using Selmetra.Thermography.IRAccess.Language;
    using Selmetra.Thermography.SmartView.Components;
    using ImageTypes = Selmetra.Thermography.IRAccess.ImageTypes;



    public class Video : IsiImage, IIsiImageFile, IImageInfo, IRMovie
	{
        /// <summary>
        /// Byte length taken in OpenFile. It stays 0 when the file is missing, when FileInfo
        /// throws, or when no name was accepted, and GetMovieFileName compares it against its size
        /// threshold.
        /// </summary>
        protected ulong fileSize = 0;
        public event EventHandler DirtyChanged;
        /// <summary>
        /// Empty until OpenFile accepts a name. VideoPlugIn treats a non-empty value as the sign
        /// that the file was taken.
        /// </summary>
        protected string fileName = string.Empty;

        public virtual string FileName 
        {
            get
            {
                return this.fileName;
            }
        }

        public Video()
            : base()
        {
        }

        /// <summary>
        /// Keeps the movie and also stores it in _loadableObject through an "as" cast, which leaves
        /// that field null when the movie does not implement IRLoadable. fileName stays empty, so
        /// the members that read a path see none.
        /// </summary>
        public Video(IRMovie movie)
            : base()
        {
            _loadableObject = movie as IRLoadable;
            Movie = movie;
        }
        /// <summary>
        /// The new instance shares the same Movie reference, but not fileName or fileSize, which
        /// only OpenFile sets.
        /// </summary>
        public override IsiImage NewTypeOfThis()
        {
            return new Video(Movie);

        }

        /// <summary>
        /// Base properties are copied first. The Movie reference is added only when the target is
        /// itself a Video; other image types get only the base copy.
        /// </summary>
        public override void CopyPropertiesTo(IsiImage newImage, bool showProgressBar)
        {
            base.CopyPropertiesTo(newImage, showProgressBar);
            Video v = newImage as Video;
            if (null != v)
            {
                v.Movie = Movie;
            }
        }

        public override ImageTypes ImageType
        {
            get
            {
                // The setter ignores its value, so the type always reads as IR_VIDEO (a video without IR data).
                return ImageTypes.IR_VIDEO;
            }
            set
            {

            }
        }

        #region IIsiImageFile Members

        string IIsiImageFile.FileName
        {
            get { return FileName; }
        }

        public virtual string FileFilter
        {
            get { return VideoPlugIn.FileFilter; }
        }

        public IRMovie Movie
        { get; set; }

        

        /// <summary>
        /// Decides acceptance from the extension alone and never reads the contents. fileName is
        /// set even when the file does not exist, and a rejected name leaves fileName and fileSize
        /// as they were. Path.GetExtension needs a non-null name, which both plug-in callers ensure
        /// before calling.
        /// </summary>
        public virtual void OpenFile(string fileNameToOpen, IDebuggingLogger log, bool showProgressBar) {
            string extension = System.IO.Path.GetExtension(fileNameToOpen).ToLower();
            // First test: the whole extension equals ".avi" under invariant-culture case folding,
            // so ".AVI" passes.
            bool fileIsAVideo = 0 == string.Compare(extension, ".avi", StringComparison.InvariantCultureIgnoreCase);
            if (!fileIsAVideo)
            {
                // The second test compares only the first three characters, ignoring case, with
                // the invariant culture. Any extension starting with ".av" passes, for example
                // ".avs", while ".mkv" fails here and in the other two tests.
                fileIsAVideo = 0 == string.Compare(extension, 0, ".avi", 0, 3, true, new System.Globalization.CultureInfo(""));
            }
            if (!fileIsAVideo)
            {
                // Third test: an ordinal, case-insensitive match of the whole extension.
                fileIsAVideo = 0 == string.Compare(extension, ".avi", StringComparison.OrdinalIgnoreCase);
            }
            if (fileIsAVideo)
            {
                this.fileName = fileNameToOpen;
                // Errors from FileInfo, such as bad paths or denied access, are swallowed. The
                // name stays accepted, with a size of 0.
                try
                {
                    FileInfo fi = new FileInfo(this.fileName);
                    if (fi.Exists)
                    {
                        fileSize = (ulong)fi.Length;
                    }
                }
                catch (Exception)
                {
                    fileSize = 0;
                }
            }
        }

        public virtual void SaveFile(IDebuggingLogger log, bool showProgressBar)
        {
        }

        public virtual void SaveFileAs(string newFileName, IDebuggingLogger log, bool showProgressBar)
        {
        }

        public override bool Dirty
        {
            get
            {
                return false; //nobody can save changes, so I'm not dirty
            }
        }

        public Icon DocumentIcon
        {
            get
            {
                return null;
            }
        }

        #endregion

        #region IImageInfo Members

        public event ImageInfoChangedEventHandler ImageInfoChanged;

        string IImageInfo.FileName
        {
            get
            {
                return this.fileName;
            }
        }

        /// <summary>
        /// Falls back to the current time when the file is missing or FileInfo throws. FileInfo
        /// throws on the empty fileName of an unopened or movie-built Video, so two reads there can
        /// differ.
        /// </summary>
        public DateTime ImageTime
        {
            get
            {
                DateTime t = DateTime.Now;
                try
                {
                    FileInfo fi = new FileInfo(this.fileName);
                    if (fi.Exists)
                    {
                        t = fi.LastWriteTime;
                    }
                }
                catch (Exception)
                {
                    t = DateTime.Now;
                }
                return t;

            }
        }

        /// <summary>
        /// From here on the IImageInfo members report no metadata. Object results and some strings
        /// are null, other text is empty, and the setters discard their value.
        /// </summary>
        public HumidityCompensation HumidityCompensation
        {
            get
            {
                return null;
            }
        }

        public Emissivity Emissivity
        {
            get
            {
                return null;
            }
        }

        public string GetFormattedEmissivity()
        {
            return string.Empty;
        }

        public Temperature BackgroundTemp
        {
            get
            {
                return null;
            }
        }
        public string GetFormattedBackgroundTemp(TemperatureUnit unit)
        {
            return string.Empty;
        }

        public Transmission Transmission
        {
            get
            {
                return null;
            }
        }

        public TemperatureRange TempRange
        {
            get
            {
                return null;
            }
        }

        public string GetFormattedTempRange(TemperatureUnit unit)
        {
            return string.Empty;
        }

        public Temperature AverageTemp
        {
            get
            {
                return null;
            }

        }

        public string GetFormattedAverageTemp(TemperatureUnit unit)
        {
            return string.Empty;
        }

        public string Model
        {
            get
            {
                return string.Empty;
            }
        }

        public string Manufacturer
        {
            get
            {
                return string.Empty;
            }
        }

        public TemperatureRange CalRange
        {
            get
            {
                return null;
            }
        }

        public string GetFormattedCalRange(TemperatureUnit unit)
        {
            return string.Empty;
        }

        public TemperatureRange DisplayRange
        {
            get
            {
                return null;
            }
        }

        public string GetFormattedDisplayRange(TemperatureUnit unit)
        {
            return string.Empty;
        }

        public string CameraSerialNum
        {
            get
            {
                return string.Empty;
            }
        }

        public string LensDescription
        {
            get
            {
                return string.Empty;
            }
        }

        public string LensSerialNum
        {
            get
            {
                return string.Empty;
            }
        }

        public IRLens_Type LensType
        {
            get
            {
                return IRLens_Type.Unknown;
            }
        }

        public Version DspVersion
        {
            get
            {
                return null;
            }
        }

        public string DspVersionLabel
        {
            get
            {
                return null;
            }
        }

        public Version OcaVersion
        {
            get
            {
                return null;
            }
        }

        public string Comments
        {
            get
            {
                return string.Empty;
            }
            set { }
        }
        public string Severity
        {
            get
            {
                return string.Empty;
            }
            set { }
        }
        public string ImageHeader
        {
            get
            {
                return string.Empty;
            }
            set { }
        }
        public string GraphConfiguration
        {
            get
            {
                return string.Empty;
            }
            set { }
        }

        /// <summary>
        /// Compass, GPS and distance readings are reported invalid for every frameIndex. The
        /// numeric results are -1.0 or NaN and the string forms are null or empty, so a caller that
        /// checks the Valid methods first skips them.
        /// </summary>
        public bool GetCompassReadingValid(int frameIndex)
        {
            return false;
        }

        public double GetCompassBearing(int frameIndex)
        {
            return -1.0;
        }

        public double GetCompassPitch(int frameIndex)
        {
            return -1.0;
        }

        public string GetCompassBearingString(int frameIndex)
        {
            return null;
        }

        public string GetCompassPitchString(int frameIndex)
        {
            return null;
        }

        public bool GetGPSReadingValid(int frameIndex)
        {
            return false;
        }

        public string GetGPSReading(int frameIndex)
        {
            return null;
        }

        public string GetGPSReadingString(int frameIndex)
        {
            return null;
        }

        public double GetAirTemperature()
        {
            return -1.0;
        }

        /// <summary>
        /// Returns -1.0, the same result the getter gives, and stores nothing, so a set never
        /// changes a later get. The same holds for SetRelativeHumidity.
        /// </summary>
        public double SetAirTemperature(double value)
        {
            return -1.0;
        }

        public string GetAirTemperatureString()
        {
            return null;
        }

        public double GetRelativeHumidity()
        {
            return -1.0;
        }

        public double SetRelativeHumidity(double value)
        {
            return -1.0;
        }

        public string GetRelativeHumidityString()
        {
            return null;
        }

        /// <summary>
        /// Returns NaN here, unlike the -1.0 returned by the air temperature and humidity getters.
        /// </summary>
        public double GetDewpoint()
        {
            return double.NaN;
        }

        public bool GetDistanceMeasurementValid(int frameIndex)
        {
            return false;
        }

        public double GetDistanceMeasurementInMillimeters(int frameIndex)
        {
            return double.NaN;
        }

        public string GetDistanceMeasurementInMillimetersString(int frameIndex, MeasurementUnitSystem? units)
        {
            return string.Empty;
        }

        public string GetAssetTagString(int frameIndex)
        {
            return string.Empty;
        }

        public string GetAssetFlagString(int frameIndex)
        {
            return string.Empty;
        }

        #endregion
        #region Presentation Settings

        /// <summary>
        /// No presentation settings are stored: every key reads as null, and SetPresentationSetting
        /// drops its writes.
        /// </summary>
        public string GetPresentationSetting(string key)
        {
            return null;
        }

        public void SetPresentationSetting(string key, string value)
        {
        }

        #endregion

        #region IIsiImage Members

        /// <summary>
        /// A 0 by 0 size reports that there is no IR area.
        /// </summary>
        public Size DisplayableIRSize
        {
            get
            {
                return new Size(0, 0);
            }
        }

        #endregion //IisiImage Members

        #region IsiImage overrides
        /// <summary>
        /// Paints nothing onto g, whatever the rectangle or printing mode.
        /// </summary>
        protected override void RenderMe(Graphics g, Rectangle rectParent, Size topLevelDrawingSurfaceSize, bool forPrinting, IsiImage parentImage)
        {
        }
        #endregion // IsiImage overrides
        #region IRMovie Members

        /// <summary>
        /// Reads the whole file at FileName into memory in one call and passes
        /// nativeMovieDimensions back unchanged. When FileName is empty, as on a movie-built Video,
        /// File.ReadAllBytes throws ArgumentException.
        /// </summary>
        public byte[] GetMovieBlob(ref System.Drawing.Size nativeMovieDimensions)
        {
            return File.ReadAllBytes(FileName);
        }

        public IImageFrame[] GetOverlays(int frameIndex, OverlayFrameChoice frameChoice, System.Drawing.Rectangle displayRect, TemperatureUnit units)
        {
            return null;
        }

        public bool GetOverlays(int frameIndex, OverlayFrameChoice frameChoice, System.Drawing.Rectangle displayRect, ref IImageFrame[] frameArray, TemperatureUnit units)
        {
            return false;
        }

        public FrameMapEntry[] GetFrameMap()
        {
            return null;
        }

        /// <summary>
        /// Reports no frame map and a rate of 0 frames per second.
        /// </summary>
        public int GetFramesPerSecond()
        {
            return 0;
        }

        /// <summary>
        /// VideoPlugIn.LoadImage requires a loaded movie to report VIDEO before it wraps that
        /// movie.
        /// </summary>
        public FILE_TYPE GetFileType()
        {
            return FILE_TYPE.VIDEO;
        }

        #endregion

        #region IIsiImageFile Members


        public string GetMovieFileName()
        {
            // Returns the path only for files larger than 100,000,000 bytes. A 150,000,000-byte
            // file gives FileName, while a 50,000,000-byte file, a missing file or an unopened
            // Video gives an empty string.
            if (fileSize > 100000000)
            {
                return FileName;
            }
            return string.Empty;
        }
        #endregion
    }
}
