using System;
using System.Drawing;

namespace Selmetra.Thermography.SmartView.GeminiPlugIn
{
    //Function calls that do not require multiple return values
    public delegate T FunctionDelegate<T>();

    //Delegate declaration or Passing a function as a parameter
    public delegate T1 FunctionDelegate<T1, T2>(T2 arg1);
    /// <summary>
    /// The return type comes first, then the argument types, the reverse of SimpleDelegate.
    /// </summary>
    public delegate T1 FunctionDelegate<T1, T2, T3>(T2 arg1, T3 arg2);


    public delegate void StringCallback(string text);

    /// <summary>
    /// frameIndex and imageType come from the raising engine. Listeners get the Bitmap and should
    /// not assume another owner disposes it.
    /// </summary>
    public delegate void ImageReceivedEventHandler(object sender, int frameIndex, int imageType, Bitmap image);


    public delegate void SimpleDelegate();
    public delegate void SimpleDelegate<T>(T argument);
    public delegate void SimpleDelegate<T1, T2>(T1 arg1, T2 arg2);
    public delegate void SimpleDelegate<T1, T2, T3>(T1 arg1, T2 arg2, T3 arg3);
    public delegate void SimpleDelegate<T1, T2, T3, T4>(T1 arg1, T2 arg2, T3 arg3, T4 arg4);
    public delegate void SimpleDelegate<T1, T2, T3, T4, T5>(T1 arg1, T2 arg2, T3 arg3, T4 arg4, T5 arg5);

    public enum CameraType
    {
        Unknown = 0,
        Ir160,
        InSight,
        InSightT,
        FlexCam160,
        FlexCam320,
        Ti20,
        GldE,
        Ti10,
        Ti25,
        TiR,
        TiR1,
        Ti5,
        TiXB,
        Ti9,
        TiRx,
        Mav,
        ECS640B,
        /// <summary>
        /// Values jump to 32 here, so NemE, Ti32 and Mir320 are 32, 33 and 34. Inserting above
        /// keeps these fixed but would shift the earlier members.
        /// </summary>
        NemE = 32,
        Ti32,
        Mir320
    }

    // Base camera type of this camera - the camera components necessary to build this camera
    public enum CameraBaseType
    {
        Unknown = 0,
        Imager,
        FlexCam160,
        FlexCam320,
        Winchester,
        Gladiator,
        Mav,
        Nemesis,
        Lumitron,
        Tmb,
        Mir320
    }

    public enum EngineState
    {
        /// <summary>
        /// NOT_CONNECTED is 0, so a default EngineState reads as disconnected.
        /// </summary>
        NOT_CONNECTED = 0,
        ENGINE_CONNECTED_WINUSB,
        ENGINE_CONNECTED_TESTBOARD,
        HIDE
    }


    // Indicates that the object its defined on has an integer variable named ProgressPercent
    public interface ProgressIndication
    {
        int ProgressPercent { get; set; }
    }

    // Receives live view images from a camera engine
    public interface ILiveViewListener
    {
        event ImageReceivedEventHandler ImageReceived;

        /// <summary>
        /// Listening is bound to one engine instance given at start. StopThread ends it.
        /// </summary>
        void StartListening(GeminiCamera engine);

        void StopThread();

        bool InRemoteMode { get; set; }
    }

    //Camera communication channel
    public enum CameraCommChannel
    {
        USB,
        WIFI_AP,
        WIFI_INFRASTRUCTURE
    }

    public enum CameraVendor
    {
        Unknown,
        ISI,
        SELMETRA,
        IRCON,
        OEM,
        LUMITRON
    }
    
    public enum FirmwareElementType
    {
        Unknown,
        MSP,
        DSP,
        FPGA
    }


    //A variable that tells us what H/W configuration we have. 
    //0 - Unknown, 1-VLCM624, 2-VLCM724, 3-FPGA3C120, 4-FPGA4C115
    public enum GeminiHardwareConfig
    {
        /// <summary>
        /// The numeric values 0 to 4 match the mapping in the comment above, so reordering members
        /// changes that mapping.
        /// </summary>
        Unknown,
        Vlcm624,
        Vlcm724,
        FPGA3C120,
        FPGA4C115
    }
}
