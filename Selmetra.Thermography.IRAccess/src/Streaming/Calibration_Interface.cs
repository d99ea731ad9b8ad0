using System;
using System.Collections.Generic;
using System.Drawing;

namespace Selmetra.Thermography.IRAccess.Streaming
{
    /// <summary>
    /// Listeners are kept in the two concurrent dictionaries below, keyed by a string address, so
    /// Get and Close by address find the entry that Create added.
    /// </summary>
    public interface IGigEVisionCommunicator
    {
        /// <summary>
        /// Starts discovering IP cameras connected to the configured NIC cards.
        /// </summary>
        bool StartDiscovery();
        /// <summary>
        /// Stops discovering IP cameras connected to the configured NIC cards.
        /// </summary>
        bool StopDiscovery();
        /// <summary>
        /// Returns every camera discovered with the StartDiscovery method.
        /// </summary>
        System.Collections.ObjectModel.Collection<GEVCamera> AvailableDevices();

        /// <summary>
        /// Opens a control channel to a camera directly with the camera object
        /// </summary>
        Selmetra.Thermography.GigE.GigEVision_ControlChannelListener CreateControlChannel(GEVCamera device);
        /// <summary>
        /// Opens a control channel to a camera using both the host and camera address
        /// </summary>
        Selmetra.Thermography.GigE.GigEVision_ControlChannelListener CreateControlChannel(string hostAddr, string cameraAddr);
        /// <summary>
        /// Gets the control channel to a camera directly with the camera object
        /// </summary>
        Selmetra.Thermography.GigE.GigEVision_ControlChannelListener GetControlChannel(GEVCamera device);
        /// <summary>
        /// Looks up an existing control channel by the same host address key used in
        /// GenICam_ControlChannel_ListenerList; it does not open one.
        /// </summary>
        Selmetra.Thermography.GigE.GigEVision_ControlChannelListener GetControlChannel(string hostAddr);
        /// <summary>
        /// Closes the control channel listener to device
        /// </summary>
        bool CloseControlChannel(string hostAddr);
        /// <summary>
        /// Closes the control channel listener to device
        /// </summary>
        bool CloseControlChannel(Selmetra.Thermography.GigE.GigEVision_ControlChannelListener controlChannelListener);
        /// <summary>
        /// This is the internal structure holding all the control channel listeners.
        /// </summary>
        System.Collections.Concurrent.ConcurrentDictionary<string, Selmetra.Thermography.GigE.GigEVision_ControlChannelListener> GenICam_ControlChannel_ListenerList { get;  }

        /// <summary>
        /// Opens a stream channel to a camera directly with the camera object
        /// </summary>
        Selmetra.Thermography.GigE.GigEVision_StreamChannelListener CreateStreamChannel(GEVCamera device);

        /// <summary>
        /// Opens a stream channel to a camera using its control channel listener
        /// </summary>
        Selmetra.Thermography.GigE.GigEVision_StreamChannelListener CreateStreamChannel(Selmetra.Thermography.GigE.GigEVision_ControlChannelListener controlChannelListener);
        /// <summary>
        /// Opens a stream channel to a camera using both the host and camera address
        /// </summary>
        Selmetra.Thermography.GigE.GigEVision_StreamChannelListener CreateStreamChannel(string hostAddr, string cameraAddr);
         
        /// <summary>
        /// Gets the stream channel to a camera directly with the camera object
        /// </summary>
        Selmetra.Thermography.GigE.GigEVision_StreamChannelListener GetStreamChannel(GEVCamera device);
        /// <summary>
        /// Looks up an existing stream channel by the host address key used in
        /// GenICam_StreamChannel_ListenerList; it does not open one.
        /// </summary>
        Selmetra.Thermography.GigE.GigEVision_StreamChannelListener GetStreamChannel(string hostAddr);
        /// <summary>
        /// Closes the Stream channel listener to device
        /// </summary>
        bool CloseStreamChannel(string hostAddr);
        /// <summary>
        /// Closes the Stream channel listener to device
        /// </summary>
        bool CloseStreamChannel(Selmetra.Thermography.GigE.GigEVision_StreamChannelListener controlChannelListener);
        /// <summary>
        /// This is the internal structure holding all the Stream channel listeners.
        /// </summary>
        System.Collections.Concurrent.ConcurrentDictionary<string, Selmetra.Thermography.GigE.GigEVision_StreamChannelListener> GenICam_StreamChannel_ListenerList { get; }
   
    }
    /// <summary>
    /// Raised once per IR frame; frameIndex and imageType describe the frame that frameData holds.
    /// </summary>
    public delegate void IRFrameReceivedEventHandler(object sender, int frameIndex, StreamMode imageType, Selmetra.Thermography.IRAccess.OAImageImplementation.IRDataFrame frameData);
    /// <summary>
    /// Lets a consumer tell which StreamingDevice produced a frame without knowing its concrete
    /// type.
    /// </summary>
    public interface IStreamFrame
    {
        /// <summary>
        /// Determines what type of streaming device created this IStreamFrame object.
        /// </summary>
        Selmetra.Thermography.IRAccess.Streaming.StreamingDevice SelfIdentify();
    }
    /// <summary>
    /// Carries a rendered Bitmap rather than raw thermal data, so no temperatures can be read back
    /// from image.
    /// </summary>
    public delegate void ImageReceivedEventHandler(object sender, int frameIndex, StreamMode imageType, Bitmap image);

    /// <summary>
    /// Narrows RangeInfo and CurrentRangeInfo to the McLaren range type, so callers get SpanMin,
    /// SpanMax, Level and Sense without casting.
    /// </summary>
    public interface McLarenCamera_Interface : Camera_Interface, IDisposable
    {
        /// <summary>
        /// CurrentRangeInfo is settable, so it can point at an entry outside this list; the
        /// interface does not enforce membership.
        /// </summary>
        List<McLaren_CalibrationRangeInfo_Interface> RangeInfo { get; }
        McLaren_CalibrationRangeInfo_Interface CurrentRangeInfo { get; set; }
    }
    public interface McLaren_CalibrationRangeInfo_Interface : CalibrationRangeInfo_Interface
    {
        double SpanMin { get; }
        double SpanMax { get; }
        double Level { get; }
        double Sense { get; }
    }

    /// <summary>
    /// Values are powers of two, so they can be combined as bit flags even though the enum has no
    /// Flags attribute.
    /// </summary>
    public enum PaletteSaturationType
    {
        None = 1,
        Standard = 2,
        WhiteBlack = 4,
        RedBlue = 8,
        Custom = 16,
    }
    /// <summary>
    /// Same shape as the McLaren interface, plus a remote control handle for the camera.
    /// </summary>
    public interface PhantomCamera_Interface : Camera_Interface, IDisposable
    {
        #region Properties
        List<Phantom_CalibrationRangeInfo_Interface> RangeInfo { get; }
        Phantom_CalibrationRangeInfo_Interface CurrentRangeInfo { get; set; }
        Camera_RemoteControl_Interface RemoteControlInterface { get; }
        #endregion
    }
    /// <summary>
    /// Ordered from best match to wrong optic; code that compares these numerically relies on that
    /// order.
    /// </summary>
    public enum Phantom_CalibrationRangeCongruence
    {
        UNKONWN = 0,
        BEST_WITH_CURRENT_OPTIC = 1,
        BEST_WITH_ALTERNATE_OPTIC = 2,
        GOOD_WITH_SAME_OPTIC_TYPE = 3,
        WRONG_GENERATED_WITH_DIFFERENT_OPTIC_TYPE = 4
    }
    /// <summary>
    /// Carries Kelvin bounds alongside Celsius calibration and display bounds; Celsius equals
    /// Kelvin minus 273.15.
    /// </summary>
    public interface Phantom_CalibrationRangeInfo_Interface : CalibrationRangeInfo_Interface
    {
        int CalibRangeIndex { get; }
        double TminKelvin { get; }
        double TmaxKelvin { get; }
        double ApertureIndex { get; }
        Phantom_CalibrationRangeCongruence Congruence { get; }
        string Description { get; }
        System.Drawing.Size Resolution { get; }
        int FramesPerSecond { get; }
        /// <summary>
        /// The label depends on the unit passed in, so the same range can be shown in several
        /// units.
        /// </summary>
        string GetDisplayLabel(TemperatureUnit units);

        double CalRange_MinC { get; }
        double CalRange_MaxC { get; }
        double DisplayRange_MinC { get; }
        double DisplayRange_MaxC { get; }
    }
    /// <summary>
    /// Delegates carry this value, so the same handler can tell IR, visible, fusion and screenshot
    /// frames apart.
    /// </summary>
    public enum StreamMode
    {
        Unknown = 0,
        IrOnly = 1,
        VisibleLightOnly = 2,
        Fusion = 3,
        ScreenShot = 4
    }

    public interface StreamingCamera_Interface : Camera_Interface, System.IDisposable
    {
        #region Properties
        List<CalibrationRangeInfo_Interface> RangeInfo { get; }
        CalibrationRangeInfo_Interface CurrentRangeInfo { get; set; }

        /// <summary>
        /// The value set here is expected to be one of AvailableSubwindows.
        /// </summary>
        Size Subwindow { get; set; }
        IEnumerable<Size> AvailableSubwindows { get; }
        #endregion
    }

    public enum StreamingDevice
    {
        Phantom = 0,
        GigE = 1,
        McLaren = 2
    }

    /// <summary>
    /// Values are 0, 1, 2, 4, so IR, visible and screenshot could be combined as bits.
    /// </summary>
    public enum StreamingFrameType
    {
        Unknown = 0,
        IRFrame = 1,
        VisibleFrame = 2,
        ScreenShotFrame = 4
    }

    public delegate void UnexpectedDisconnectEventHandler(object sender);
    public delegate void VisibleFrameReceivedEventHandler(object sender, int frameIndex, StreamMode imageType, Selmetra.Thermography.IRAccess.OAImageImplementation.VisibleDataFrame frameData);

    public enum moviePlayState
    {
        playing,
         pausedBeginning,
         pausedMiddle,
         pausedEnd,
         seeking,
         unplayable,
         streaming,
         recording
    };
}
