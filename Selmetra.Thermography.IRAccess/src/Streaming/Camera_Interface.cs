using System;
using System.Net.Sockets;
using System.Runtime.InteropServices;


using System.Collections.Concurrent;
using System.Reflection.Emit;
using Selmetra.Thermography.GigE;
using Selmetra.Thermography.IRAccess.ProtocolBuffers;
using System.CodeDom;
using System.Security.Cryptography;


namespace Selmetra.Thermography.IRAccess.Streaming
{
    #region enums and data structures

    /// <summary>Convey what communication channel is utilized between remote camera and browser engine</summary>
    public enum CameraCommChannel
    {
        /// <summary>Device is not connected.</summary>
        DISCONNECTED,

        /// <summary>Use GigE protocol to communicate with remote camera</summary>
        ETHERNET
    };

    /// <summary>
    /// The explicit values 0 and 1 must stay fixed if this mode is exchanged with the camera as a
    /// number.
    /// </summary>
    public enum CameraCommunicationMode
    {
        /// <summary>0=local</summary>
        local = 0,

        /// <summary>1=remote</summary>
        remote = 1,
    };

    /// <summary>
    /// Connection state of the engine. HIDE is kept separate from the two connection states.
    /// </summary>
    public enum EngineState
    {
        /// <summary>Normal state, not connected to a device.</summary>
        NOT_CONNECTED,

        /// <summary>Browser is connected to device.</summary>
        CONNECTED,

        /// <summary>The image context image/window position etc. is hiding</summary>
        HIDE

    }


    /// <summary>Used within remote protocols to convey what sort of data is requested for asynchronous streaming
    /// events. Values range b/w 0...65535
    /// </summary>
    public enum EventElements : UInt16
    {
        /// <summary>All possible elements are required</summary>
        All = 0,

        /// <summary>Temperature data in Celcius</summary>
        TemperatureData_Celcius = 1,

        /// <summary>Raw IR data of FPA array</summary>
        IR_PixelData_Energy = 3,

        /// <summary>Current IR colored output bitmap</summary>
        IR_Bitmap = 4,

        /// <summary>Current visible image bitmap</summary>
        VL_Bitmap = 6,
    }



    #endregion

    /// <summary>Describe abilities of a remottely accessible/controllable camera device.
    /// </summary>
    public interface Camera_Interface : IDisposable
    {

        #region Events

        /// <summary>
        /// Device owners/clients should register themselv to receive new image events.
        /// For streaming, this event will receive the radiometric temperature data, wrapped in a <see cref="IRBitmapArgs"/> event arg containing. 
        /// 
        /// In recording mode, it will receive just the emissivity-only corrected temps, wrapped in the same event type. 
        /// </summary>        
        event ImageReceivedEventHandler ImageReceived;

        /// <summary>
        /// Device owners/clients should register themselv to receive new IR image and IR temperature frames
        /// </summary>
        event IRFrameReceivedEventHandler IRImageReceived;

        /// <summary>
        /// Device owners/clients should register themselv to receive new VL image frames
        /// </summary>
        event VisibleFrameReceivedEventHandler VisibleImageReceived;

        /// <summary>
        /// interface implementers should embedd code that runs when the remote camera disconnects.
        /// </summary>
        event UnexpectedDisconnectEventHandler UnexpectedDisconnect;

        #endregion

        /// <summary>
        /// The setter is public, so any caller can change the state without going through Connect
        /// or Disconnect.
        /// </summary>
        EngineState EngineState { get; set; }

    
        /// <summary>
        /// Open device from UI map window, or ini file cached values
        /// </summary>>        
        /// <returns></returns>
        bool Open(GEVCamera device);

        /// <summary>
        /// Close the current connection, after executing any prerequisite operations, e.g. stopping streams
        /// </summary>
        /// <returns></returns>


        bool Close();

        /// <summary>
        /// Returns the device that was passed to Open or Connect.
        /// </summary>
        GEVCamera CurrentConnectedDevice { get; }

        /// <summary>
        /// Reports what kind of streaming device this implementation represents.
        /// </summary>
        StreamingDevice SelfIdentify();

        /// <summary>
        /// Retrieve list of supported camera information
        /// </summary>
        /// <param name="cameraIpAddress"></param>
        /// <param name="writeLine"></param>
        /// <returns></returns>
        CameraInfo_Interface GetCameraInfo(string cameraIpAddress=null, Action<string> writeLine=null );

        /// <summary>
        /// Assigning a mode outside SupportedStreamModes is not rejected by this interface, so
        /// callers should check that list first.
        /// </summary>
        StreamMode CurrentStreamMode { get; set; }

        StreamMode[] SupportedStreamModes { get; }

        bool IsStreaming { get; }

        /// <summary>The Emissivity/Background Temperture/Transmission performance object</summary>
        EmissivityBGTempTransmission EBT { get; }

        /// <summary>
        /// Configuration object controlling the rendering of IR temperature frames into visible modifications
        /// </summary>
        IRImageRenderingInfo ImageRendering { get; }
       
        /// <summary> Connect to the designated camera device, publish event. </summary>
        /// <param name="device">The device to connect to.</param>
        bool Connect(GEVCamera device);

        /// <summary> Disconnect the currently conected camera device, publish event. </summary>        
        bool Disconnect();
       
        /// <summary>
        /// Gets the remote control specific interface to this object
        /// </summary>        
        Camera_RemoteControl_Interface RemoteControlInterface { get; }


        #region streaming/recording interface

        /// <summary>
        /// Frames arrive only through the events above. Subscribe before calling this so the first
        /// frames are not missed.
        /// </summary>
        void StartStreaming();

        void StopStreaming();

        #endregion

    }

}
