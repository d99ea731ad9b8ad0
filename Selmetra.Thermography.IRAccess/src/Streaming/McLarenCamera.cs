/*
 * Adapts a camera driven through a `McLarenCLIWrapper` to the application's camera, remote-control
 * and emissivity interfaces. `Open` creates the wrapper, handing it this object, which also
 * implements the processor-event callbacks. The first `StartStreaming` runs `Initialize` once and
 * builds a header that is kept from then on, then starts the IR and visible streams. The wrapper's
 * frame callbacks stamp that single header, wrap each image in a frame with a counter shared by
 * both streams, and raise the matching event. `SetRange` stops streaming, switches the calibration
 * range and reuses or loads its range info, then resets and restarts the stream. Many interface
 * members return fixed values.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Drawing;
using System.Drawing.Imaging;
using System.Net.NetworkInformation;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using Selmetra.Thermography.GigE;
using Selmetra.Thermography.IRAccess.McLaren;
using static Selmetra.Thermography.IRAccess.McLaren.McLarenWrapper;
using Selmetra.Thermography.IRAccess.ProtocolBuffers;
using static Selmetra.Thermography.IRAccess.Streaming.StreamingHeaderHandler;
using Selmetra.Thermography.IRAccess.Utilities;
using McLaren;
using StreamType = Selmetra.Thermography.IRAccess.McLaren.McLarenWrapper.Helper.StreamType;

namespace Selmetra.Thermography.IRAccess.Streaming
{
  public class McLarenCamera : Camera_RemoteControl_Interface, McLarenCamera_Interface, Camera_Interface, IDisposable, McLarenProcessorEvents, EmissivityBGTempTransmission, IRImageRenderingInfo
  {
    #region Members
    private GEVCamera _gevCamera;
    /// <summary>
    /// Static, so every instance shares one wrapper; each `Open` replaces it, and `Close` on any
    /// instance closes whichever wrapper was created last.
    /// </summary>
    static McLarenCLIWrapper _wrapper;
    /// <summary>
    /// One counter for both IR and visible frames, so their indices interleave; it is
    /// post-incremented per delivered frame and never reset.
    /// </summary>
    int _frameNumber = 0;
    /// <summary>
    /// Built once by the first `StartStreaming` after `Initialize`. The same instance is updated in
    /// place for every frame and by `SetRange`.
    /// </summary>
    StreamingHeader_McLaren _persistedHeaderInfo;
    private bool _initialized = false;
    /// <summary>
    /// Filled by `Initialize`; `SetRange` accepts indices from 1 through `Count` of this dictionary
    /// and looks entries up by the range reported in power info.
    /// </summary>
    private Dictionary<int, McLarenWrapper.Helper.RangeLimit> _rangeLimits;
    private StreamType _streamType;

    public event ImageReceivedEventHandler ImageReceived;
    public event IRFrameReceivedEventHandler IRImageReceived;
    public event VisibleFrameReceivedEventHandler VisibleImageReceived;
    public event UnexpectedDisconnectEventHandler UnexpectedDisconnect;
    #endregion //Members
    #region Properties
    public Camera_RemoteControl_Interface RemoteControlInterface => this;

    public FocusControlActions SupportedRemoteFocus => FocusControlActions.LaserFocus;

    public McLaren_CalibrationRangeInfo_Interface CurrentRangeInfo { get; set; }
    public bool DistortionCorrectionFlag
    {
      get => false;
      set { }
    }

    public bool CoarseMapCorrectionFlag
    {
      set { }
    }

    public DateTime CalibrationDate => DateTime.MinValue;

    public bool AutoNUC
    {
      get => false;
      set { }
    }

    public bool GUIDisplayEnabled
    {
      set { }
    }
    
    public CameraCommunicationMode? CameraMode
    {
      get { return null; }
      set { }
    }


    public List<McLaren_CalibrationRangeInfo_Interface> RangeInfo { get; set; }
    public EngineState EngineState { get; set; }
    public GEVCamera CurrentConnectedDevice => _gevCamera;

    /// <summary>
    /// Setting the stream type also derives `_currentStreamMode`: `VL_IR_15HZ` gives Fusion and the
    /// IR-only rates give IrOnly; any other value leaves the mode unchanged. It writes the field
    /// directly, so Fusion is reachable even though `SupportedStreamModes` does not list it.
    /// </summary>
    private StreamType StreamType
    {
      get => _streamType;
      set
      {
        _streamType = value;
        switch (_streamType)
        {
          case StreamType.VL_IR_15HZ:
            _currentStreamMode = StreamMode.Fusion;
            break;
          case StreamType.IR_30HZ:
          case StreamType.IR_60HZ:
          case StreamType.IR_120HZ:
            _currentStreamMode = StreamMode.IrOnly;
            break;
        }
      }
    }

    private StreamMode _currentStreamMode = StreamMode.IrOnly;
    public StreamMode CurrentStreamMode
    {
      get => _currentStreamMode;
      set
      {
        // Values outside `SupportedStreamModes` are ignored without error.
        if (SupportedStreamModes.Contains(value))
          _currentStreamMode = value;
      }
    }
    /// <summary>
    /// A new array is built on every read.
    /// </summary>
    public StreamMode[] SupportedStreamModes =>
      new List<StreamMode>( ) {
        StreamMode.IrOnly,
        StreamMode.VisibleLightOnly,
        StreamMode.ScreenShot,
        }.ToArray();

    public EmissivityBGTempTransmission EBT => null;

    public bool IsStreaming { get; set; }

    public IRImageRenderingInfo ImageRendering =>
      this;

    //****************************************
    //Not currently implemented
    public MarkersCollection Markers => null;
    public CalibrationInfo CalInfo => null;
    public IRImageInfo ImageInfo => null;
    public IRCameraInfo CameraInfo => null;
    public IRPalette Palette => null;
    public DateTime Timestamp => DateTime.Now;
    public bool HasEmbeddedControlImage => false;
    public bool HasEmbeddedControlMovie => false;
    public Bitmap ThumbnailSourceControlImage { get => null; set { } }
    public bool PIPMode { get => false; set { } }
    public int DeltaTRefPoint { get => -1; set { } }
    public int BlendingLevel { get => 0; set { } }
    public bool IsPIPModeSupported => false;
    public bool IsPIPModeRequired => false;
    public bool IsFSModeRequired => false;
    public IMAGE_SHARPENING_MODE ImageSharpeningMode { get => default( IMAGE_SHARPENING_MODE ); set { } }
    public bool IsImageSharpeningModeSupported => false;
    public string ImageSharpeningModeSettings
    {
      get => string.Empty;
      set { }
    }

    #endregion Properties
    #region Methods

    public double Autofocus( int focusingMode = 0 )
    {
      return double.NaN;
    }

    public bool EnqueueCameraCommand( CameraCommand.CommandWithBoolParam cmdDelegate )
    {
      return false;
    }

    public bool ExecuteGigEControlCommand( GigEVision_ControlChannelListener.ControlCommands command )
    {
      throw new NotImplementedException();
    }

    public int GetFocus( )
    {
      return 0;
    }

    public void GetFrameAveraging( out bool enabled, out uint threshold, out double alpha )
    {
      enabled = false;
      threshold = 0;
      alpha = 0;
    }

    public bool GetFramerate( out uint fps )
    {
      throw new NotImplementedException();
    }

    public bool GetMaxFramerate( out uint fps )
    {
      throw new NotImplementedException();
    }


    public double GetRangeFinderDistanceInMeters( bool forceNewReading )
    {
      return double.NaN;
    }

    public bool PerformFineOffset()
    {
      return false;
    }

    /// <summary>
    /// With `getValueResponse`, the command is sent via `ReadMessage` (null becomes an empty
    /// command) and the reply bytes are decoded as ASCII. Otherwise `SendMessage` is used and
    /// success returns an empty string. In both paths failure returns null, so callers test for
    /// null rather than for empty.
    /// </summary>
    public string SendCameraCommand( string cmdString, bool getValueResponse )
    {

      if( getValueResponse )
      {
        byte[] response = null;
        if( !_wrapper.ReadMessage( cmdString ?? "", ref response ) )
          return null;
        
        return System.Text.Encoding.ASCII.GetString( response );
      }

      return _wrapper.SendMessage( cmdString ) 
        ? string.Empty 
        : null;
    }

    public bool SetCalibrationRange( int rangeID )
    {
      throw new NotImplementedException();
    }

    public bool SetDistortionCorrectionFlag( bool value )
    {
      return false;
    }

    public bool SetFocus( uint mm )
    {
      return false;
    }

    public bool SetFocus_GigEPath( uint mm )
    {
      return false;
    }

    public bool SetFrameAveraging( bool enabled, uint threshold, double alpha )
    {
      return false;
    }

    public bool SetFramerate( uint fps )
    {
      throw new NotImplementedException();
    }

    public bool SetRawMode( bool value )
    {
      return false;
    }

    public bool SetShutterClosed( bool value )
    {
      return false;
    }

    #region Camera_Interface
    /// <summary>
    /// Needs `Open` to have created the static wrapper first.
    /// </summary>
    public bool Close()
    {
      return McLarenCamera._wrapper.Close();
    }

    public bool Connect( GEVCamera device )
    {
      return Open( device );
    }

    public bool Disconnect()
    {
      return Close();
    }

    public void Dispose()
    {
      this.Close();
    }

    /// <summary>
    /// Reads `_gevCamera`, which is assigned only by a successful `Open`.
    /// </summary>
    public CameraInfo_Interface GetCameraInfo( string cameraIpAddress = null, Action<string> writeLine = null )
    {
      var cameraInfo = new CameraInfo
      {
        IsConnected = _gevCamera.IsConnected,
        CameraSerialNumber = _gevCamera.CameraSerial
      };
      return cameraInfo;
    }

    public double ConvertSensorValue2TempC( int frameIndex, float sensorValue, float em, float bgTempC, float transmissionCoeff )
    {
      // Frame index, emissivity, background temperature and transmission are not used; only the
      // current range's `Sense` and `Level` take part. The float is cast to short, which
      // truncates, e.g. 1234.7 becomes 1234.
      return McLarenWrapper.Helper.CalculateTemperatureFromRaw( (short)sensorValue, CurrentRangeInfo.Sense, CurrentRangeInfo.Level );
    }

    public double ConvertTempC2SensorValue( int frameIndex, float tempC, float em, float bgTempC, float transmissionCoeff )
    {
      return McLarenWrapper.Helper.CalculateRawFromTemperatureCelsius( tempC, CurrentRangeInfo.Sense, CurrentRangeInfo.Level );
    }

    public double GetBackgroundTemp( [In] TemperatureUnit desiredTempUnits )
    {
      // The helper reports Kelvin; its success result is not checked before converting to the
      // requested unit.
      McLarenWrapper.Helper.GetAmbientTemp( _wrapper, out var ambTempKelvin );
      return TemperatureMath.ConvertTemperatureUnits( ambTempKelvin, TemperatureUnit.Kelvin, desiredTempUnits );
    }

    public int GetDistanceMeters( )
    {
      return 0;
    }

    public double GetEmissivity()
    {
      McLarenWrapper.Helper.GetEmissivity( _wrapper, out var emissivity );
      return emissivity;
    }

    public int GetHumidityPercent( )
    {
      return 0;
    }

    public float GetHumidityTransmission( )
    {
      return 0;
    }

    public double GetTemperatureValueUnderDifferentAssumptions( double temperatureC, double origEmiss, double origBGTemp, double origTransmission, double newEmiss, double newBGTemp, double newTransmission )
    {
      return double.NaN;
    }

    public float GetTransmissionCorrectionCoefficient( )
    {
      return float.NaN;
    }

    /// <summary>
    /// Creates a fresh wrapper on each call, then records the connection state on the device. The
    /// handle and `_gevCamera` are stored only when the wrapper opened.
    /// </summary>
    public bool Open(GEVCamera device)
    {
      _wrapper = new McLarenCLIWrapper( this );

      device.IsConnected = _wrapper.Open( );
      if( device.IsConnected )
      {
        device.CameraHandle = _wrapper.GetHandle( );
        _gevCamera = device;
      }

      return device.IsConnected;
    }

    public StreamingDevice SelfIdentify( )
    {
      return StreamingDevice.McLaren;
    }

    /// <summary>
    /// `_initialized` is set even when `Initialize` returns false, so a failed initialization is
    /// not retried. The header is built after initialization because it reads `CurrentRangeInfo`.
    /// `IsStreaming` is what lets the frame callbacks deliver frames.
    /// </summary>
    public void StartStreaming( )
    {
      if( !_initialized)
      {
        Initialize();
        _initialized = true;
      }

      if ( _persistedHeaderInfo == null )
        _persistedHeaderInfo = GetPersistentHeaderData();
      _wrapper.StartIRStream( true );
      _wrapper.StartVLStream( true );
      IsStreaming = true;
    }
    /// <summary>
    /// Leaves the header and initialization state in place, so the next `StartStreaming` reuses
    /// them.
    /// </summary>
    public void StopStreaming( )
    {
      _wrapper.StartIRStream( false );
      _wrapper.StartVLStream( false );
      IsStreaming = false;
    }

    public double SetBackgroundTemp( [In] double newBgTemp, [In] TemperatureUnit newBgTempUnits )
    {
      var kelvin = TemperatureMath.ConvertTemperatureUnits( newBgTemp, newBgTempUnits, TemperatureUnit.Kelvin );
      // The camera is given Kelvin, but the return value is in the caller's units. For example, 25
      // °C is sent as 298.15 K and 25 is returned on success; failure returns NaN.
      return McLarenWrapper.Helper.SetBackgroundTemp( _wrapper, kelvin ) ? newBgTemp : double.NaN;
    }

    public int SetDistanceMeters( int distanceMeters )
    {
      return 0;
    }

    public double SetEmissivity( double newEmissivity )
    {
      return McLarenWrapper.Helper.SetEmssivity( _wrapper, newEmissivity ) ? newEmissivity : double.NaN;
    }
    
    public int SetHumidityPercent( int humidityPercent )
    {
      return 0;
    }

    public float SetTransmissionCorrectionCoefficient( float transmissionCorrectionCoeff )
    {
      return float.NaN;
    }

    public Size GetPIPAreaSize()
    {
      return new Size(-1, -1);
    }
    #endregion //CameraInterface
    #endregion //Methods

    #region McLaren specific functionality

    public bool Initialize( )
    {
      // Each later step's result is ANDed into `success`, but a failed step does not stop the
      // sequence. `ranges[powerInfo.Range]` requires the reported range to be a key of the limits
      // dictionary.
      McLarenWrapper.Helper.StartupSequence( _wrapper );

      var success=McLarenWrapper.Helper.SetFixedRange( _wrapper, true );
      success &= McLarenWrapper.Helper.GetPowerInfoForCurrentRange( _wrapper, out  var powerInfo );
      success &= McLarenWrapper.Helper.GetRangeLimits( _wrapper, out var ranges );
      _rangeLimits = ranges;
      // Switches `CurrentStreamMode` to Fusion as a side effect, and selects the FPS range used
      // just below.
      StreamType = StreamType.VL_IR_15HZ;

      CurrentRangeInfo = McLaren_CalibrationRangeInfo.Load(
          McLarenWrapper.Helper.FPSRanges[StreamType],
          ranges[powerInfo.Range],
          powerInfo );

      // Replaces any earlier list with one holding only the current range; `SetRange` adds more on
      // demand.
      RangeInfo = new List<McLaren_CalibrationRangeInfo_Interface> { CurrentRangeInfo };

      // The stream type is pushed to the camera last, after the range info it depends on is
      // loaded.
      success &= McLarenWrapper.Helper.SetStreamType( _wrapper, StreamType );
      return success;
    }

    public StreamingHeader_McLaren GetPersistentHeaderData()
    {
      // Palette and camera family are fixed. Span, level, emissivity and ambient temperature are
      // read from the camera, and the frame rate comes from the stream type. No helper result is
      // checked, so whatever each helper writes to its out value is stored.
      var newHeader = new StreamingHeader_McLaren
      {
        Palette = 1,
        CameraFamily = TI_FAMILY.TI_FAMILY_STREAMING,
      };


      var span=0f;
      McLarenWrapper.Helper.GetSpan( _wrapper, out span );
      newHeader.Span = span;

      var level = 0f;
      McLarenWrapper.Helper.GetLevel( _wrapper, out level );
      newHeader.Level = level;

      ushort framerateNum = 0;
      McLarenWrapper.Helper.GetFrameRate( StreamType, out framerateNum);
      newHeader.FrameRate = framerateNum;

      var emissivity = 0f;
      McLarenWrapper.Helper.GetEmissivity( _wrapper, out emissivity );
      newHeader.Emissivity = emissivity;

      var ambtemp = 0f;
      McLarenWrapper.Helper.GetAmbientTemp( _wrapper, out ambtemp );
      newHeader.AmbTemp = ambtemp;

      newHeader.CurrentRange = (ushort)CurrentRangeInfo.CalibRangeIndex;
      newHeader.RangeInfo = CurrentRangeInfo;

      return newHeader;
    }

    public bool SetRange( ushort rangeIndex )
    {
      // Returns false before `Initialize` has run or for an index outside 1..Count. Requesting the
      // current range returns true without touching the camera.
      if ( _rangeLimits == null || CurrentRangeInfo == null || rangeIndex < 1 || rangeIndex > _rangeLimits.Count)
      {
        return false;
      }

      if( CurrentRangeInfo.CalibRangeIndex != rangeIndex )
      {
        // Streaming is stopped first. If the camera then rejects the range, the method returns
        // false and streaming stays stopped.
        StopStreaming( );
        bool success = Selmetra.Thermography.IRAccess.McLaren.McLarenWrapper.Helper.SetRange( _wrapper, rangeIndex );
        if( !success )
          return false;
        // A range visited before reuses its cached info and skips the power-info query.
        var result = RangeInfo.Where( x => x.CalibRangeIndex == rangeIndex).FirstOrDefault();

        if( result == null )
        {
          success = Selmetra.Thermography.IRAccess.McLaren.McLarenWrapper.Helper.GetPowerInfoForCurrentRange( _wrapper, out var powerInfo );
          if( !success )
          {
            // Failed to query power mode settings, so rollback..
            Selmetra.Thermography.IRAccess.McLaren.McLarenWrapper.Helper.SetRange( _wrapper, (ushort)CurrentRangeInfo.CalibRangeIndex );
            return false;
          }

          // Info for a new range combines the FPS range of the current stream type with the limits
          // of the range that power info reports.
          result = McLaren_CalibrationRangeInfo.Load(
            Selmetra.Thermography.IRAccess.McLaren.McLarenWrapper.Helper.FPSRanges[StreamType],
            _rangeLimits[ powerInfo.Range ],
            powerInfo );

          if ( !RangeInfo.Contains( result ) )
            RangeInfo.Add( result );
        }
        // Re-runs the same startup sequence used by `Initialize`, then resets the stream before
        // streaming resumes.
        McLarenWrapper.Helper.StartupSequence( _wrapper ); 
        McLarenWrapper.Helper.ResetStream( _wrapper );

        CurrentRangeInfo = result;
        // The header is null if no stream has started yet; in that case the coming
        // `StartStreaming` builds it from the new `CurrentRangeInfo`.
        if( _persistedHeaderInfo != null )
        {
          _persistedHeaderInfo.RangeInfo = CurrentRangeInfo;
          _persistedHeaderInfo.CurrentRange = (ushort)CurrentRangeInfo.CalibRangeIndex;
        }
        // `Initialize` is skipped here because it already ran, and the patched header is reused.
        StartStreaming( );
      }

      return true;
    }
    #region Frame Callbacks
    public void OnError(bool IRStream, int ErrorInfo)
    {
    }

    /// <summary>
    /// Frames arriving while not streaming or before the header exists are dropped. Width, height
    /// and timestamp are overwritten on the shared header for each frame before the frame is built.
    /// </summary>
    public void OnReceivedIRImage(short[] IRImage, ushort width, ushort height)
    {
      if ( ! IsStreaming || _persistedHeaderInfo == null)
        return;

      var header = _persistedHeaderInfo;
      header.IrWidth = width;
      header.IrHeight = height;
      header.Timestamp1 = DateTime.Now;
      var frame = IRDataFrame_McLaren.New(_frameNumber++, header, IRImage, new Size( width,height) );
      IRImageReceived?.Invoke( this, frame.FrameIndex, CurrentStreamMode, frame );
    }

    /// <summary>
    /// Mirrors the IR callback but writes the visible dimensions; it draws from the same frame
    /// counter.
    /// </summary>
    public void OnReceivedVLImage(byte[] VIImage, ushort width, ushort height)
    {
      if ( ! IsStreaming || _persistedHeaderInfo == null)
        return;

      var header = _persistedHeaderInfo;
      header.VisWidth = width;
      header.VisHeight = height;
      header.Timestamp1 = DateTime.Now;
      var frame = VisibleDataFrame_McLaren.New( _frameNumber++, header, VIImage, new Size(width, height) );
      VisibleImageReceived?.Invoke( this, frame.FrameIndex, CurrentStreamMode, frame );
    }
    #endregion //Frame Callbacks
    #endregion //McLaren specific functionality
  }
}
