using Selmetra.Thermography.GigE;
using System;


namespace Selmetra.Thermography.IRAccess.Streaming
{
    /// <summary>
    /// Describe capabilities of camera remote control interface
    /// </summary>
    public interface Camera_RemoteControl_Interface
    {

        /// <summary>
        /// Users should check if their desired operation is enabled before overriding it here
        /// </summary>
        /// <returns></returns>
        bool EnqueueCameraCommand(CameraCommand.CommandWithBoolParam cmdDelegate);

        /// <summary>
        /// Gets the distance in meters via laser rangefinder (if available)
        /// </summary> 
        double GetRangeFinderDistanceInMeters(bool forceNewReading);


        /// <summary> Makes an auto focus attempt. </summary>
        /// <param name="focusingMode">The focusing mode</param>        
        /// <returns></returns>
        double Autofocus(int focusingMode = 0);

        /// <summary>
        /// This is a flag set, so test with HasFlag or a bit mask. Zero, Unknown, cannot be tested
        /// with HasFlag, because every value contains it.
        /// </summary>
        FocusControlActions SupportedRemoteFocus { get; }

        int GetFocus();

        /// <summary>
        /// Focus is set as a distance in millimetres. The unsigned type rules out negative
        /// distances.
        /// </summary>
        bool SetFocus(uint mm);

        /// <summary>
        /// Same unit as SetFocus, but the command is sent over the GigE control channel.
        /// </summary>
        bool SetFocus_GigEPath(uint mm);

        bool SetFramerate(uint fps);

        /// <summary>
        /// The out value is meaningful only when this returns true.
        /// </summary>
        bool GetFramerate(out uint fps);

        /// <summary>
        /// The out value is meaningful only when this returns true.
        /// </summary>
        bool GetMaxFramerate(out uint fps);

        bool ExecuteGigEControlCommand(GigEVision_ControlChannelListener.ControlCommands command);

        System.DateTime CalibrationDate { get; }

        /// <summary>
        /// When getValueResponse is true, the camera's reply value is returned as a string.
        /// </summary>
        string SendCameraCommand(string cmdString, bool getValueResponse);

        bool SetRawMode(bool value);

        bool DistortionCorrectionFlag { get; set; }

        bool AutoNUC { get; set; }

        bool SetShutterClosed(bool value);

        bool PerformFineOffset();

        /// <summary>
        /// Threshold is unsigned, so it cannot be negative. Alpha is a double, and its allowed
        /// range is not enforced here.
        /// </summary>
        bool SetFrameAveraging(bool enabled, uint threshold, double alpha);

        void GetFrameAveraging(out bool enabled, out uint threshold, out double alpha);

        /// <summary>
        /// These two properties are write-only, so callers cannot read back their current state.
        /// </summary>
        bool CoarseMapCorrectionFlag { set; }
        bool GUIDisplayEnabled {  set; }

        /// <summary>
        /// Set/Get the camera's operating mode
        /// </summary>
        CameraCommunicationMode? CameraMode { get; set; }

        /// <summary>Select a new calibration range for the camera.</summary>
        /// <param name="rangeID">Identifier for the range</param>        
        bool SetCalibrationRange(int rangeID);

    }

    /// <summary>
    /// One calibration range. The limits come in Kelvin and in Celsius, so keep the units apart
    /// when comparing them.
    /// </summary>
    public interface CalibrationRangeInfo_Interface
    {
        int CalibRangeIndex { get; }

        double TminKelvin { get; }

        double TmaxKelvin { get; }

        double ApertureIndex { get; }

        string Description { get; }

        int FramesPerSecond { get; }

        string GetDisplayLabel(TemperatureUnit units);

        double CalRange_MinC { get; }
        double CalRange_MaxC { get; }
        double DisplayRange_MinC { get; }
        double DisplayRange_MaxC { get; }
    }
    /// <summary> A discovered device interface.</summary>
    public interface DISCOVERED_DEVICE_INTERFACE
    {
        /// <summary>  Gets the serial number. </summary>
        String SerialNumber { get; }

        /// <summary> Get the user defined name. </summary>        
        String UserDefinedName { get; }

        /// <summary>  Gets information describing the manufacturer specific. </summary>
        String ManufacturerSpecificInformation { get; }

        /// <summary>  Gets the version of the device. </summary>
        String DeviceVersion { get; }

        /// <summary>  Gets the model name. </summary>
        String ModelName { get; }

        /// <summary>  Gets the name of the manufacturer. </summary>
        String ManufacturerName { get; }

        /// <summary>
        /// Raw address bytes. DeviceIP below is the same device's address as text.
        /// </summary>
        byte[] CurrentIP { get; }

        string DeviceIP { get; }

        /// <summary> Converts this object to a string representation. </summary>
        /// <returns>  A string that represents this object. </returns>
        String ToString();
    }// END INTERFACE DEFINITION

    /// <summary> A bit field </summary>
    [Flags]
    public enum FocusControlActions
    {
        /// <summary>
        /// Zero means no flags are set, so it also stands for no information.
        /// </summary>
        Unknown = 0,
        /// <summary>
        /// NotSupported is a bit of its own, so it could in principle be combined with the action
        /// bits. Test it before the others.
        /// </summary>
        NotSupported = 1,
        LaserFocus = 2,
        DirectSet = 4,
        Reserved_1 = 8,
        Reserved_2 = 16,
        Reserved_3 = 32,
        Reserved_4 = 64,
        Reserved_5 = 128,
        Reserved_6 = 256,
        Reserved_7 = 512,
    }
}
