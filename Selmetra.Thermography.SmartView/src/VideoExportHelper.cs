/*
 * Exports a recorded IR movie as video, image frames or data, using a shared temp folder and
 * ffmpeg run as a child process. The constructor reads the movie's frame map and derives the
 * recorded frame rate from the first and last frame times. It asks ffmpeg for the frame rate of
 * the movie's visual-light AVI and turns the two rates into a sync ratio, or turns visual light
 * off. It then sizes the output from the first overlay image, prepares the temp folder and sets
 * default options, which callers can change through the properties. Composited frames written by
 * WriteFrame as MIX_n.jpg must exist before MakeAvi assembles them, and VL_n.jpg files extracted
 * by CreateVLTempFiles or CreateSingleFrameVLTempFiles must exist before GetNextVLFrame or
 * GetSyncVLFrame read them.
 */
namespace Selmetra.Thermography.SmartView;

using Selmetra.Thermography.IRAccess;
using Selmetra.Thermography.IRAccess.Utilities;
using Selmetra.Thermography.SmartView.Components;
using Selmetra.Thermography.SmartView.MovieControlLibrary;
using Selmetra.Thermography.SmartView.Properties;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;
using System.Drawing.Imaging;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Threading;
using Rect = System.Windows.Rect;
using Selmetra.Thermography.IRAccess.Language;
using Math = System.Math;

/// <summary>
/// Holds the export settings as properties and owns the temp folder whose files Dispose removes;
/// the folder is found by a fixed name, so files left by an earlier run are deleted when the folder
/// already exists.
/// </summary>
public class VideoExportHelper:IDisposable{
    private IRMovieObject _movieObject;
    private IRMovie _movie;
    // Mono host: the WPF movie control is held untyped, so that the class loads where WPF is absent (the movie
    // and its display values are handed to the constructor apart).
    private object _movieControl1;
    private string _originalFilename;
    /// <summary>
    /// One entry per recorded frame; its length sets _lastFrame and the derived frame rate, and
    /// GetMS reads each frame's millisecond time from it.
    /// </summary>
    private FrameMapEntry[] _frameMap;
    private OverlayFrameChoice _ofc;
    private Rectangle _displayRect;
    private TemperatureUnit _irAccessTemperatureUnits;
    private int _lastFrame;

    /// <summary>
    /// Inclusive frame range; CreateVLTempFiles uses it to size and seek the visual-light
    /// extraction, and GetSyncVLFrame measures frames from _startFrame.
    /// </summary>
    private int _startFrame;
    private int _endFrame;

    private bool _isRangeOfFramesOption;
    private int _scaledWidth;
    private int _scaledHeight;
    private int _tickFrequency;

    private string _exportFolder;
    private string _exportFullPath;
    private string _exportFileName;
    private string _savedFileName;
    private int _width;
    private int _height;

    /// <summary>
    /// Path of the movie's visual-light AVI; an empty value turns visual light off in the
    /// constructor.
    /// </summary>
    private string _tempAvi;
    /// <summary>
    /// Rate ffmpeg reports for the AVI, compared with _targetFrameRate, the rate of the recorded IR
    /// frames, to get _sourceToTargetSyncRate.
    /// </summary>
    private double _sourceFrameRate;
    private double _targetFrameRate;

    private string _extension;

    private VidExFormat _exportFormat;
    private int _percentageCompleted;

    private ImageFormat _imageType;
    private string _dataType;
    private string _videoType;
    private string _individualFrames;
    private List<int> _individualFrameNumbers;

    public int PipWidth{get{ return _pipWidth;}}
    public int PipHeight{get{ return _pipHeight;}}

    /// <summary>
    /// Needs a control from the constructor that takes one or from the MovieControl setter; without
    /// it the cast yields null and reading IROpacity throws NullReferenceException.
    /// </summary>
    public float Opacity{get{ return (float)((MovieControlLibrary.MovieControl)_movieControl1).IROpacity;}}
    /// <summary>
    /// Takes the name without folder or extension, so an ExportFullPath of out/run1.avi gives run1.
    /// </summary>
    public string BaseFileName{get{ return Path.GetFileNameWithoutExtension(ExportFullPath);}}

    public string Extension{ get{ return _extension; }set{ _extension=value; }}
    
    public enum VidExFormat{
        Video,
        Image,
        Data,
        Is2 };

    public VidExFormat ExportFormat
    {
        get { return _exportFormat; }
        set { _exportFormat = value; }
    }

    public int PerecentCompleted
    {
        get { return _percentageCompleted; }
        set { _percentageCompleted = value; }
    }

    /// <summary>
    /// One video choice: a display name, a codec key that MakeAvi switches on (such as "AVI") and
    /// an extension without a leading dot.
    /// </summary>
    public class VideoFormatRecord{
        private string _name;
        private string _vidCodec;
        private string _extension;

        public VideoFormatRecord(string name, string vidCodec, string extension){
            Name=name;
            VidCodec=vidCodec;
            Extension=extension;
        }
        public string Name{
            get { return _name; }
            set { _name=value; }
        }
        public string VidCodec
        {
            get { return _vidCodec; }
            set { _vidCodec = value; }
        }

        public string Extension{
            get { return _extension;}
            set { _extension=value;}
        }
    }

    public string VideoType
    {
        get { return _videoType; }
        set { _videoType = value; }
    }



    public class ImageFormatRecord{
        private string _name;
        private ImageFormat _format;
        private string _extension;

        public ImageFormatRecord(string name, ImageFormat format, string extension){
            Name = name;
            Format = format;
            Extension = extension;
        }
        public string Name
        {
            get { return _name; }
            set { _name = value; }
        }
        public ImageFormat Format
        {
            get { return _format; }
            set { _format = value; }
        }
        public string Extension{
            get { return _extension; }
            set { _extension=value; }
        }
    }

    public ImageFormat ImageType{
        get { return _imageType; }
        set { _imageType=value; }
    }

    /// <summary>
    /// One data choice; Format is only another name for Extension, so setting either changes both.
    /// </summary>
    public class DataFormatRecord{
        private string _name;
        private string _extension;

        public DataFormatRecord(string name, string extension){
            Name = name;
            Extension = extension;
        }
        public string Name
        {
            get { return _name; }
            set { _name = value; }
        }
        public string Format
        {
            get { return Extension; }
            set { Extension = value; }
        }
        public string Extension
        {
            get { return _extension; }
            set { _extension = value; }
        }
    }

    public string DataType{
        get { return _dataType; }
        set { _dataType=value; }
    }
    /// <summary>
    /// Starts equal to Width and gives the width in the -s size that MakeAvi passes to ffmpeg,
    /// while the height comes from Height.
    /// </summary>
    public int VideoWidth { get; set; }

    public int Height
    {
        get { return _height; }
        set { _height = value; }
    }

    public int Width
    {
        get { return _width; }
        set { _width = value; }
    }

    public string IndividualFrames
    {
        set { _individualFrames = value; }
    }

    public List<int> IndividualFrameNumbers
    {
        get { return _individualFrameNumbers; }
        set { _individualFrameNumbers = value; }
    }

    private VideoFormatRecord[] _videoTypes;

    public VideoFormatRecord[] VideoTypes{
        get { return _videoTypes; }
    }
    private ImageFormatRecord[] _imageTypes;

    public ImageFormatRecord[] ImageTypes
    {
        get { return _imageTypes; }
    }
    private DataFormatRecord[] _dataTypes;

    public DataFormatRecord[] DataTypes{
        get { return _dataTypes; }
    }

    private FusionImageType _videoFusionType;
    private FusionImageType _imageFusionType;

    public bool VideoIncludeMarkers { get; set; }

    public bool ImageIncludeMarkers { get; set; }

    public bool DataIncludeMarkers { get; set; }

    /// <summary>
    /// Codec key for MakeAvi: "AVI" and "MKV" have their own ffmpeg arguments, and any other value
    /// uses the default ones.
    /// </summary>
    private string _vCodec;

    public string VCodec
    {
        get { return _vCodec; }
        set { _vCodec = value; }
    }

    private bool _dataMarkersOnly;
    private bool _videoPalette;
    private bool _imagePalette;
    private bool _videoTimeStamp;
    private bool _imageTimeStamp;

    public bool VideoTimeStamp { get; set; }

    public bool ImageTimeStamp { get; set; }
    public bool VideoPalette { get; set; }

    public bool ImagePalette { get; set; }
    public bool DataMarkersOnly{
        get { return _dataMarkersOnly; }
        set { _dataMarkersOnly=value; }
    }

    public FusionImageType VideoFusionType{
        get { return _videoFusionType; }
        set { _videoFusionType = value; }
    }

    public FusionImageType ImageFusionType{
        get { return _imageFusionType; }
        set { _imageFusionType=value; }
    }

    public TemperatureUnit IrAccessTemperatureUnits{
        get { return _irAccessTemperatureUnits; }
        set { _irAccessTemperatureUnits=value;}
    }

    public OverlayFrameChoice Ofc
    {
        get { return _ofc; }
        set { _ofc=value;}
    }

    public Rectangle DisplayRect
    {
        get { return _displayRect; }
        set { _displayRect = value;}
    }

    public bool IsRangeOfFramesOption
    {
        get { return _isRangeOfFramesOption; }
        set { _isRangeOfFramesOption = value; }
    }

    public int StartFrame
    {
        get { return _startFrame; }
        set { _startFrame = value; }
    }

    public int EndFrame
    {
        get { return _endFrame; }
        set { _endFrame = value; }
    }

    public string ExportFolder
    {
        get { return _exportFolder; }
        set { _exportFolder = value; }
    }

    public string ExportFullPath
    {
        get { return _exportFullPath; }
        set { _exportFullPath = value; }
    }

    public string ExportFileName
    {
        get { return _exportFileName; }
        set { _exportFileName = value; }
    }

    public string SavedFileName
    {
        get { return _savedFileName; }
        set { _savedFileName = value; }
    }

    public FrameMapEntry[] FrameMap
    {
        get { return _frameMap; }
        set { _frameMap = value; }
    }

    public IRMovieObject MovieObject
    {
        get { return _movieObject; }
        set { _movieObject = value; }
    }

    public IRMovie Movie
    {
        get { return _movie; }
        set { _movie = value; }
    }

    public string OriginalFilename
    {
        get { return _originalFilename; }
        set { _originalFilename = value; }
    }
    public MovieControlLibrary.MovieControl MovieControl
    {
        get { return (MovieControlLibrary.MovieControl)_movieControl1; }
        set { _movieControl1 = value; }
    }

    public int LastFrame
    {
        get { return _lastFrame; }
        set { _lastFrame = value; }
    }

    public int TickFrequency
    {
        get { return _tickFrequency; }
    }

    public int ScaledWidth
    {
        get { return _scaledWidth; }
    }

    public int ScaledHeight
    {
        get { return _scaledHeight; }
    }

    private int _vidIndex;
    private int _pipWidth;
    private int _pipHeight;
    private int _maxRow;
    private int _maxCol;
    private TemperatureUnit _tempUnit;

    /// <summary>
    /// Read once in the constructor; the two IRT families turn visual light off.
    /// </summary>
    private IR_CAMERA_FAMILY _cameraFamily;

    public bool DisableVL { get { return _disableVL; } }

    public TemperatureUnit TempUnit { get { return _tempUnit; } }

    public IR_CAMERA_FAMILY CameraFamily { get { return _cameraFamily; } }

    public int MaxRow { get { return _maxRow; } }
    public int MaxCol { get { return _maxCol; } }

    /// <summary>
    /// Canvas for visual-light frames, made at Width x Height once the size is final;
    /// GetNextVLFrame draws into it and GetSyncVLFrame replaces it.
    /// </summary>
    private Image _imgVl;
    /// <summary>
    /// Ratio of IR frame rate to AVI frame rate, or 1.0 when they differ by 0.01 or less; at 30 IR
    /// fps and a 15 fps AVI it is 2.0, so IR frame 10 after the start maps to visual-light index 5.
    /// </summary>
    private double _sourceToTargetSyncRate;
    /// <summary>
    /// A fixed-name folder in the parent of the system temp directory; it is reused between runs.
    /// </summary>
    private string _tempDirectory;
    private bool _disableVL;

    // Mono host: the movie, the rectangle it is shown in and its temperature unit, as the movie control gives them.
    // (Declared before the constructor that names the control, so that Mono finds it without loading the WPF types.)
    public VideoExportHelper( IRMovieObject movieObject, IRMovie movie, Rectangle displayRect, TemperatureUnit displayTemperatureUnits,
        string originalFileName ){
        // movieObject must implement IRImageRenderingInfo; otherwise this cast throws
        // InvalidCastException before any field is set.
        _cameraFamily=((IRImageRenderingInfo)movieObject).ImageInfo.IRCameraFamily;
        _movieObject=movieObject;
        _movie = movie;
        // The frame map must be read before the frame rate is derived and before GetOverlays is
        // called below.
        _frameMap = _movie.GetFrameMap();
        _originalFilename = originalFileName;
        SavedFileName = originalFileName;
        ExportFileName = SavedFileName;
        // Exports go by default to the folder of the original file, under its name.
        ExportFolder = Path.GetDirectoryName( originalFileName );
        _tempAvi = _movie.GetMovieFileName();
        ReferenceCountingTemporaryFile.New("AVI");
        // Average interval = (last time - first time) / frame count; 101 frames spanning 0 to 5000
        // ms give about 49.5 ms, or about 20.2 fps.
        _targetFrameRate = 1000.0 / ((GetMS(_frameMap.Length-1)-GetMS(0))/(double)_frameMap.Length);  // Calculate the frame rate of the recorded frames

        _disableVL = false;
        //if the avi is missing or the camera is an IRT camera then don't create Visual Light Images
        if(!string.IsNullOrEmpty(_tempAvi) && _cameraFamily != IR_CAMERA_FAMILY.IRT_AR_LASER && _cameraFamily != IR_CAMERA_FAMILY.IRT_FIXED){
            _sourceFrameRate = GetFrameRate(_tempAvi);
            _sourceToTargetSyncRate = 1.0;
            // A probe result of 0 means ffmpeg reported neither fps nor tbr, so no ratio can be
            // formed and visual light is turned off.
            if(Math.Abs(_targetFrameRate-_sourceFrameRate)>.01){
                if(_sourceFrameRate==0){
                    _disableVL=true;
                }else{
                    _sourceToTargetSyncRate = _targetFrameRate / _sourceFrameRate;
                }
            }
        }else{
            _disableVL = true;
        }
        // _ofc and _displayRect must be set before GetOverlays is called, because they are passed
        // to the movie to draw the overlays.
        _ofc = OverlayFrameChoice.ALL;
        _width = displayRect.Width;
        _height = displayRect.Height;
        _displayRect = displayRect;
        _irAccessTemperatureUnits = displayTemperatureUnits;

        // When the first frame has an overlay image, the output size becomes that image's size at
        // origin 0,0; otherwise the control's rectangle is kept.
        Image img = (GetOverlays(0))?[(int)ExportFrameIndex.Image].OverlayImage as Image;
        if(img!=null){
            _displayRect = new Rectangle( 0, 0, img.Width, img.Height );
            _width=img.Width;_height=img.Height;
        }    

        // PIP sizes are filled only in PIP mode and otherwise stay 0.
        if(((IRImageRenderingInfo)MovieObject).PIPMode){
            Size pipSize = ((IRImageRenderingInfo)MovieObject).GetPIPAreaSize();
            _pipHeight = pipSize.Height;
            _pipWidth = pipSize.Width;
        }
        //Create a temp directory
        var fileTemp = Path.GetTempFileName();
        var tempSubDirName= Path.GetDirectoryName(fileTemp);
        File.Delete(fileTemp);
        _tempDirectory = Path.Combine(Path.GetDirectoryName(tempSubDirName), "Selmetra_SmartView");
        if(!Directory.Exists(_tempDirectory)){
            Directory.CreateDirectory(_tempDirectory);
        }else{
            DeleteTempFiles();
        }


        // Created after Width and Height have taken the overlay size, so visual-light frames match
        // the MIX frames.
        _imgVl = new Bitmap(Width, Height);
        _individualFrameNumbers = new List<int>();
        _videoTimeStamp = false;
        _imageTimeStamp = false;
        _dataMarkersOnly = false;
        _videoPalette = false;
        _imagePalette = false;
        VideoIncludeMarkers = true;
        VideoType = ".avi";
        _vCodec = "AVI";
        _extension = VideoType;
        _exportFormat = VidExFormat.Video;
        ImageIncludeMarkers = true;
        ImageType = System.Drawing.Imaging.ImageFormat.Jpeg;

        DataIncludeMarkers = true;
        DataType =".csv";
        _percentageCompleted =0;

        // export frames
        _lastFrame = _frameMap.Length - 1;
        _endFrame = _lastFrame;
        _startFrame = 0;
        _isRangeOfFramesOption = true;
        _vidIndex = 1;  // Setting initial frame to 1 because Any trailing 0s in numeric portion of name are ignored by ffmpeg(Also when enumerating frames ffmpeg seems to start at 1 not 0)
        VideoWidth = Width;
        // SetScale calls GetOverlays and needs the movie, _ofc and _displayRect set above, and
        // SetTickScale needs _lastFrame.
        SetScale();
        SetTickScale();
        InitFormatRecords();
        SetRowCol();
        SetTempUnit();
    }

    /// <summary>
    /// The chained constructor runs first, so the control is stored only afterwards; while the
    /// chained constructor runs, Opacity and MovieControl have no control to use.
    /// </summary>
    public VideoExportHelper( IRMovieObject movieObject, MovieControlLibrary.MovieControl movieControl1,
        string originalFileName ) : this( movieObject, movieControl1.Movie, DisplayRectangle( movieControl1.MovieRootRectangle ),
        movieControl1.DisplayTemperatureUnits, originalFileName ){
        _movieControl1 = movieControl1;
    }

    /// <summary>
    /// Truncates toward zero, so X 10.7 becomes 10 and Width 639.9 becomes 639.
    /// </summary>
    static Rectangle DisplayRectangle( Rect r ){
        return new Rectangle( (int)r.X, (int)r.Y, (int)r.Width, (int)r.Height );
    }

    private void SetRowCol(){
        Size sensorSize = ((IRImageRenderingInfo)MovieObject).ImageInfo.ModelIRSensorSize;
        _maxCol = sensorSize.Width;
        _maxRow = sensorSize.Height;
    }

    /// <summary>
    /// Uses the application setting, not the display unit given to the constructor; Celsius and
    /// Kelvin are taken as they are, and any other value gives Fahrenheit.
    /// </summary>
    private void SetTempUnit(){
        _tempUnit = TemperatureUnit.Fahrenheit;
        //The following switch not necessary but might be useful to see which UnitTypes are handled
        switch(Settings.Default.TemperatureUnit){
            case TemperatureUnit.Celsius:
                _tempUnit=TemperatureUnit.Celsius;
                break;
            case TemperatureUnit.Fahrenheit:
                break;
            case TemperatureUnit.Kelvin:
                _tempUnit = TemperatureUnit.Kelvin;
                break;
            default:
                break;

        }
    }

    /// <summary>
    /// Builds one video, five image and two data choices with localized names; their extensions
    /// have no dot, unlike the constructor defaults ".avi" and ".csv".
    /// </summary>
    private void InitFormatRecords(){
        _videoTypes = new[]{new VideoFormatRecord( LanguageLookup.GetString("FILESPEC_DESCRIPTION_VIDEO_AVI"), "AVI","avi" )};
        _imageTypes = new[]{
            new ImageFormatRecord( LanguageLookup.GetString("FILESPEC_DESCRIPTION_BITMAP_BMP_DIB"), ImageFormat.Bmp,"bmp" ),
            new ImageFormatRecord( LanguageLookup.GetString("FILESPEC_DESCRIPTION_JPEG_JPG_JPE_JPEG_JFIF"), ImageFormat.Jpeg,"jpg" ),
            new ImageFormatRecord( LanguageLookup.GetString("FILESPEC_DESCRIPTION_PNG_PNG"), ImageFormat.Png,"png" ),
            new ImageFormatRecord( LanguageLookup.GetString("FILESPEC_DESCRIPTION_TIFF_TIF_TIFF"), ImageFormat.Tiff,"tif" ),
            new ImageFormatRecord( LanguageLookup.GetString("FILESPEC_DESCRIPTION_GIF"), ImageFormat.Gif,"gif" )
        };
        _dataTypes = new[]{
            new DataFormatRecord( LanguageLookup.GetString("FILESPEC_DESCRIPTION_COMMA_SEPARATED_CSV"), "csv" ),
            new DataFormatRecord( LanguageLookup.GetString("FILESPEC_DESCRIPTION_TAB_SEPARATED_TXT"), "txt" )
        };
    }


    /// <summary>
    /// Fits the first overlay image into a 220 x 220 box and keeps its aspect ratio: 640x480 gives
    /// min(220/640, 220/480) = 0.34375, so 220x165; with no overlay the size is 220x220.
    /// </summary>
    private void SetScale(){

        IImageFrame []overlays = GetOverlays( 0 );

        // No overlays
        if(overlays==null){
            _scaledWidth = 220;
            _scaledHeight = 220;
            return;
        }
        Bitmap overlay = overlays[(int)ExportFrameIndex.Image].OverlayImage as Bitmap;
        
        // No overlay image
        if(overlay==null){
            _scaledWidth = 220;
            _scaledHeight = 220;
            return;
        }
       // The overlay is scaled so that it fits into 220 x 220
        float scaleFactor = Math.Min( 220, 220) / (float)overlay.Width;
        scaleFactor = Math.Min( scaleFactor, 220 / (float)overlay.Height );

        _scaledWidth = (int)( overlay.Width*scaleFactor );
        _scaledHeight = (int)( overlay.Height*scaleFactor );
    }

    /// <summary>
    /// Tick spacing grows with length: a last frame of 200 gives 5, 300 gives 10, and 1200 gives
    /// 1200/50 = 24.
    /// </summary>
    private void SetTickScale(){
        _tickFrequency = 5;
        if(_lastFrame > 250){
            _tickFrequency=10;
        }
        if(_lastFrame > 500){
            _tickFrequency = _lastFrame / 50;
        }
    }
    /// <summary>
    /// Runs ffmpeg on the MIX_n.jpg files in the temp folder and writes the result to
    /// ExportFullPath, blocking until ffmpeg exits.
    /// </summary>
    public void MakeAvi(){  // Use FFMPEG to assemble and compress the frame images
        Process myProcess = new Process();

        var strExeFilePath = AppDomain.CurrentDomain.BaseDirectory;
        myProcess.StartInfo.FileName = Path.Combine(strExeFilePath, "ffmpeg.exe");
        double frameRate = 20.0;
        // Both cultures must be en-US to keep three decimals before the final rounding to one;
        // otherwise the rate is rounded to one decimal here.
        if(CultureInfo.CurrentCulture.Name == "en-US" && CultureInfo.CurrentUICulture.Name == "en-US"){
            frameRate = Math.Round(_targetFrameRate,3);
        } else{
            frameRate = Math.Round(_targetFrameRate, 1);
        }
        double roundedRate = Math.Round(frameRate, 1);
        // The rate string is built from whole and tenths parts with a literal ".", so it does not
        // depend on the culture: 29.97 gives 30.0, and 12.34 gives 12.3.
        int decimalPart = (int)Math.Round(((roundedRate  - (int)roundedRate) *10),0); // Convert fraction rate into whole numbers
        string frameRateArgument = ((int)roundedRate).ToString("0") + "." + decimalPart.ToString("0");

        switch(VCodec){
            case "AVI":
                // Input rate goes before -i so each image lasts 1/rate seconds; the MIX_%d.jpg
                // pattern matches the names WriteFrame uses, and mpeg4 at -q:v 5 sets the quality.
                myProcess.StartInfo.Arguments = "-r " + frameRateArgument + " -f image2 -i \"" + _tempDirectory + Path.DirectorySeparatorChar + "MIX_%d.jpg\" -vcodec mpeg4 -q:v 5 -s " + VideoWidth.ToString() +
                    "x" + Height.ToString() + " \"" + ExportFullPath + "\"";
                break;
            case "MKV":
                // This case and the default one join the double frameRate directly, so its decimal
                // separator follows the current culture, unlike frameRateArgument.
                myProcess.StartInfo.Arguments = "-r " + frameRate + " -f image2 -i \"" + _tempDirectory + Path.DirectorySeparatorChar + "MIX_%d.jpg\" -vcodec copy -s " + VideoWidth.ToString() +
                    "x" + Height.ToString() + " \"" + ExportFullPath + "\"";
                break;
            default:
                // Here -r comes after the input, so it sets the output rate rather than how the
                // images are read.
                myProcess.StartInfo.Arguments = "-f image2 -i \"" + _tempDirectory + Path.DirectorySeparatorChar + "MIX_%d.jpg\" -r " + frameRate + " -s " + VideoWidth.ToString() +
                    "x" + Height.ToString() + " \"" + ExportFullPath + "\"";
                break;
        }
        myProcess.EnableRaisingEvents = false;
        myProcess.StartInfo.UseShellExecute = false;
        myProcess.StartInfo.CreateNoWindow = true;
        StringBuilder logFile = new StringBuilder();
        logFile.Append("\n" + DateTime.Now.ToString() + "\n" + myProcess.StartInfo.Arguments + "\n");
        // Both streams are redirected and read asynchronously into the log, so ffmpeg cannot stall
        // on a full pipe while the loop below waits.
        myProcess.StartInfo.RedirectStandardOutput = true;
        myProcess.StartInfo.RedirectStandardError = true;
        myProcess.OutputDataReceived += new DataReceivedEventHandler((sender, args) =>
        {
            logFile.AppendLine(args.Data);
        });
        myProcess.ErrorDataReceived += new DataReceivedEventHandler((sender, args) =>
        {
            logFile.AppendLine(args.Data);
        });
        myProcess.Start();
        myProcess.BeginOutputReadLine();
        myProcess.BeginErrorReadLine();
        // Polls every 100 ms on the caller's thread; the log is written afterwards whatever the
        // outcome.
        while(!myProcess.HasExited){
            Thread.Sleep(100);
        }
        // Written into the temp folder as export.log, which DeleteTempFiles skips; each run
        // overwrites it.
        File.WriteAllText(_tempDirectory + "\\export.log", logFile.ToString());
    }

    /// <summary>
    /// Expresses a rate in thousandths, so 29.97 becomes "29970/1000".
    /// </summary>
    private string DoubleToFraction(double d){
        return Convert.ToString((Int32)(Math.Round(d,3)*1000))+"/1000";
    }
    private void HandleOffset(int offsetMS){

    }


    /// <summary>
    /// The index grows before the read, so the first call after construction loads VL_2.jpg; the
    /// frame is drawn scaled into the shared canvas, and a missing or unreadable file leaves the
    /// previous picture in it.
    /// </summary>
    public Image GetNextVLFrame(){  // Used when not frame locking with processed video
        // Get image from disk
        _vidIndex++;
        Image result = _imgVl;
        try{
            Image img = new Bitmap(_tempDirectory + "\\VL_" + _vidIndex.ToString() + ".jpg");
            if(img != null){
                 using(Graphics g = Graphics.FromImage(result)){
                    g.DrawImage(img, 0, 0, Width, Height);
                 }
            }
        } catch{}
        return result;
    }

    /// <summary>
    /// The visual-light index is (frame - StartFrame) / sync ratio, rounded away from zero, and
    /// files are numbered from 1: StartFrame 100, frame 110 and ratio 2.0 give index 5, so VL_6.jpg
    /// is read.
    /// </summary>
    public Image GetSyncVLFrame(int frame){ // Used when frame locking with processed video
        int frameIndex = (int)Math.Round(((frame-StartFrame)/_sourceToTargetSyncRate),0,MidpointRounding.AwayFromZero);

        // Get image from disk
        try{
            // A failed load leaves the previous bitmap in _imgVl and returns it again.
            _imgVl = new Bitmap(_tempDirectory + "\\VL_" + (frameIndex + 1).ToString() + ".jpg");
        } catch{}
        if(_imgVl==null){
            _imgVl = new Bitmap(0,0);
        }
        return _imgVl;
    }

    /// <summary>
    /// Runs ffmpeg with only an input, which makes it print the stream details on standard error,
    /// and reads that stream line by line until it ends.
    /// </summary>
    private double GetFrameRate(string file){  // Used when frame locking with processed video
        Process myProcess = new Process();

        var strExeFilePath = AppDomain.CurrentDomain.BaseDirectory;
        myProcess.StartInfo.FileName = Path.Combine(strExeFilePath, "ffmpeg.exe");
        myProcess.StartInfo.Arguments = "-i \"" + file + "\"";
        myProcess.EnableRaisingEvents = false;
        myProcess.StartInfo.UseShellExecute = false;
        myProcess.StartInfo.CreateNoWindow = true;
        myProcess.StartInfo.RedirectStandardOutput = true;
        myProcess.StartInfo.RedirectStandardError = true;
        myProcess.Start();
        var errorReader = myProcess.StandardError;
        do{
            var line = errorReader.ReadLine();
            // ffmpeg prints stream details on standard error. The number is taken from the word
            // just before "fps,", and "tbr," is used as a fallback. A "1k" rate (fps or tbr) is read as 1000.
            // The result is 0 if neither word appears.
            if(line.Contains( "fps" )){
                string[] words = line.Split(' ');
                for(int cnt =0;cnt<words.Length;cnt++){
                    if(words[cnt].CompareTo("fps,")==0){
                            // "29.97 fps," gives 29.97, and "2.5k fps," gives 2500; here any k
                            // suffix is scaled, while the tbr branch below accepts only the exact
                            // value "1k".
                            if(words[cnt-1].EndsWith("k")) return 1000 * Convert.ToDouble( words[cnt - 1].TrimEnd('k'), CultureInfo.InvariantCulture );
                            return Convert.ToDouble( words[cnt - 1], CultureInfo.InvariantCulture );
                    }                               
                }
            }
            if(line.Contains( "tbr" )){
                string[] words = line.Split(' ');
                for(int cnt = 0; cnt < words.Length; cnt++){
                    if(words[cnt].CompareTo("tbr,") == 0){
                        if(words[cnt-1].CompareTo("1k") == 0){
                            return 1000;
                        }
                        return Convert.ToDouble(words[cnt - 1], CultureInfo.InvariantCulture);
                    }
                }
            }
        }while(!errorReader.EndOfStream);
        return 0;
    } 
    /// <summary>
    /// Extracts all visual-light frames for the export range as VL_1.jpg onward, seeking to the
    /// start time and overwriting older files because of -y.
    /// </summary>
    public void CreateVLTempFiles(){
        Process syncProcess = new Process();

        var strExeFilePath = AppDomain.CurrentDomain.BaseDirectory;
        syncProcess.StartInfo.FileName = Path.Combine(strExeFilePath, "ffmpeg.exe");
        // Fewer visual-light frames are needed when the AVI is slower: frames 0 to 299 at ratio
        // 2.0 need round(300 / 2.0) = 150, and at least one is always asked for.
        int frameCount =(int)Math.Round((EndFrame - StartFrame + 1) / _sourceToTargetSyncRate, 0, MidpointRounding.AwayFromZero);
        if(frameCount < 1){
            frameCount = 1;
        }
        syncProcess.StartInfo.Arguments = "-y -threads 2 -i \"" + _tempAvi + "\" -q:v 8" + " -s " +
                                         Width + "x" + Height + // The frame size need to be the same as the MIX_xxxx.jpgs as the diffimg in NevronOverlayer requires it.
                                         " -an -sn -vsync 0 -ss " + GetStartTime() + " -vframes " + frameCount.ToString() + " -vcodec mjpeg -pix_fmt yuvj420p -b:v 2000 -bt 20M" + // -b:v = bit rate, -bt = bit rate tolerance
                                         " \"" + _tempDirectory + "\\VL_%d.jpg\"";
        syncProcess.EnableRaisingEvents = false;
        syncProcess.StartInfo.UseShellExecute = false;
        syncProcess.StartInfo.CreateNoWindow = true;
        syncProcess.StartInfo.WorkingDirectory = _tempDirectory;
        syncProcess.Start();
        // Blocks the caller, polling every 500 ms until ffmpeg exits.
        while(!syncProcess.HasExited){
            Thread.Sleep(500);
        }
    }

    /// <summary>
    /// Extracts one visual-light frame into VL_&lt;index&gt;.jpg and loads it; the index is frame /
    /// ratio with no StartFrame offset, unlike GetSyncVLFrame, and the Bitmap constructor throws if
    /// ffmpeg wrote no file.
    /// </summary>
    public Bitmap CreateSingleFrameVLTempFiles(int frame){
        Process syncProcess = new Process();

        var strExeFilePath = AppDomain.CurrentDomain.BaseDirectory;
        syncProcess.StartInfo.FileName = Path.Combine(strExeFilePath, "ffmpeg.exe");
        syncProcess.EnableRaisingEvents = false;
        syncProcess.StartInfo.UseShellExecute = false;
        syncProcess.StartInfo.CreateNoWindow = true;
        syncProcess.StartInfo.WorkingDirectory = _tempDirectory;
        // Timestamp on the mix_ file is the same as the AVI playback MS time, We need to find the closest VL_ frame using the SyncRate
        int frameIndex = (int)Math.Round(frame/_sourceToTargetSyncRate,0,MidpointRounding.AwayFromZero);
        // With -ss before -i, ffmpeg seeks in the input; FormatTime(frame - 1) uses the time of
        // frame - 2, so frame 5 seeks to GetMS(3), and frame 1 seeks to zero.
        syncProcess.StartInfo.Arguments = "-y -threads 2 -ss " + FormatTime(frame - 1) + " -i \"" + _tempAvi + "\" -q:v 8" + " -s " +
                                         Width + "x" + Height + // The frame size need to be the same as the MIX_xxxx.jpgs as the diffimg in NevronOverlayer requires it.
                                         " -an -sn -vsync 0 -vframes " + "1" + " -vcodec mjpeg -pix_fmt yuvj420p -b:v 2000 -bt 20M" + // -b:v = bit rate, -bt = bit rate tolerance
                                         " \"" + _tempDirectory + "\\VL_"+ frameIndex.ToString()+".jpg\"";
        syncProcess.Start();
        while(!syncProcess.HasExited){
            Thread.Sleep(50);
        }
        return new Bitmap(_tempDirectory + "\\VL_" + frameIndex.ToString() + ".jpg");
    } 
    private bool OptimizeCreate(){
        double optamalCPUUsage = (EndFrame - StartFrame + 1) / 290.0; // The optimal ratio of frames to loader processes is around 290
        foreach(int i in IndividualFrameNumbers){
            
        }
        return false;
    }

    /// <summary>
    /// Removes the files in the temp folder but not subfolders; a file that cannot be deleted is
    /// skipped, so the rest are still tried.
    /// </summary>
    public void DeleteTempFiles(){
        var dirInfo = new DirectoryInfo(_tempDirectory);
        foreach(var fileInfo in dirInfo.GetFiles()){
            try{
                if(fileInfo.Name != "export.log"){  // We leave the log file for debugging
                    fileInfo.Delete();
                }
            } catch{}
        }
    }

    /// <summary>
    /// StartFrame 0 gives 00:00:00.000; otherwise the time of the frame before it is used, so
    /// GetMS(9) = 3725 ms for StartFrame 10 gives 00:00:03.725.
    /// </summary>
    private string GetStartTime(){ // frame is decremented as we want the difference time at the start time of frame rather than the end
        TimeSpan span= TimeSpan.FromMilliseconds(StartFrame == 0 ? 0 : GetMS(StartFrame - 1));
        return string.Format("{0:D2}:{1:D2}:{2:D2}.{3:d3}",
                                    span.Hours,
                                    span.Minutes,
                                    span.Seconds,
                                    span.Milliseconds);
    }
    private string FormatTime(int frame){ // frame is decremented as we want the difference time at the start time of frame rather than the end
        TimeSpan span= TimeSpan.FromMilliseconds(frame == 0 ? 0 : GetMS(frame - 1));
        return string.Format("{0:D2}:{1:D2}:{2:D2}.{3:d3}",
                                    span.Hours,
                                    span.Minutes,
                                    span.Seconds,
                                    span.Milliseconds);
    }

    /// <summary>
    /// ffmpeg reads the sequence through MIX_%d.jpg and stops at the first missing number, so
    /// frames should be written with consecutive numbers from 1; an existing file of the same name
    /// is overwritten.
    /// </summary>
    public void WriteFrame(Bitmap img, int frameCount){
        var imageFilename = _tempDirectory + Path.DirectorySeparatorChar + "MIX_" + frameCount.ToString() +".jpg";
        img.Save(imageFilename,ImageFormat.Jpeg); // Save to disk
    }

    /// <summary>
    /// Any exception from the lookup, such as an index outside the map, gives 0 ms, so frame -1
    /// also reads as 0.
    /// </summary>
    public int GetMS(int frame){
        int milliseconds = 0;
        try{
            milliseconds = _frameMap[frame].GetMSReading();
        }catch{}
        return milliseconds;
    }

    /// <summary>
    /// Passes the current _ofc and _displayRect, so the overlays follow whatever those properties
    /// hold when this is called.
    /// </summary>
    public IImageFrame[] GetOverlays(int frame){
        TemperatureUnit displayTempUnit = _irAccessTemperatureUnits;
        if(((IRImageRenderingInfo)(_movie as IRImageCommonAttributes)).Palette.Settings.IsUltraContrastModeRequired){
            displayTempUnit = (TemperatureUnit)(-1); // No temperature unit is displayed
        }
        return _movie.GetOverlays( frame, _ofc, _displayRect, displayTempUnit );
    }

    /// <summary>
    /// Sorts ascending and sets the range to the lowest and highest chosen frames; duplicates stay,
    /// and an empty list makes First() throw InvalidOperationException.
    /// </summary>
    public void SortIndividualFrameNumbers(){
        _individualFrameNumbers.Sort();
        StartFrame = _individualFrameNumbers.First();
        EndFrame = _individualFrameNumbers.Last();
    }

    /// <summary>
    /// Only removes the temp files; the folder and export.log remain.
    /// </summary>
    public void Dispose(){
        DeleteTempFiles();
    }
}
