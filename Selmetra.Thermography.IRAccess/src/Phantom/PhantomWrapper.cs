using System;
using System.Collections.Generic;
using System.Collections.Concurrent;
using System.Drawing.Imaging;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text;
using System.Threading;

using OpenCvSharp;

using Selmetra.Thermography;
using Selmetra.Thermography.IRAccess.ProtocolBuffers;
using Selmetra.Thermography.IRAccess.Streaming;
using Selmetra.Thermography.IRAccess.OAImageImplementation;

namespace Selmetra.Thermography.IRAccess.Phantom
{
  /// <summary>
  /// Every member outside the nested types is static, so the semaphore, the cached header buffers,
  /// the frame counter and the simulator tables are shared by all callers in the process.
  /// </summary>
  public class PhantomWrapper
  {
    /// <summary>
    /// Adapts one CAMERA_INFO record from enumeration to DISCOVERED_DEVICE_INTERFACE;
    /// GetPhantomDeviceList creates one per accepted camera and stores the record in
    /// CameraInfo_private, which every getter below reads.
    /// </summary>
    public class StreamingCamera_DiscoveredDevice_Phantom : StreamingCamera_DiscoveredDevice, DISCOVERED_DEVICE_INTERFACE
    {
      /// <summary>
      /// Must be set before any getter is read: in a default CAMERA_INFO the char arrays are null,
      /// and both MakeString and CurrentIP dereference them.
      /// </summary>
      public CAMERA_INFO CameraInfo_private { get; set; }

      /// <summary>
      /// Returns the object itself, so code that reads DiscoveryInfo.ModelName or
      /// DiscoveryInfo.SerialNumber reaches the getters of this class.
      /// </summary>
      override public DISCOVERED_DEVICE_INTERFACE DiscoveryInfo {
        get {
          return this;
        }
      }

      /// <summary>
      /// Key under which GetPhantomDeviceList stores the device. A model name that splits into two
      /// or more parts on '-' is used as is: "AB-12" gives two parts and is returned, while "AB12"
      /// gives one part, so the serial number is returned instead. Two cameras whose keys match end
      /// up as one dictionary entry.
      /// </summary>
      override public string CameraSerial {
        get {
          if (DiscoveryInfo.ModelName.Split('-').Length >= 2) {
            return DiscoveryInfo.ModelName;
          }
          return DiscoveryInfo.SerialNumber;
        }

      }

      public string SerialNumber {
        get {
          return CameraInfo_private.SerialNr_String;
        }
      }

      /// <summary>
      /// Uses the serial number text when it is non-empty and falls back to the IP address text
      /// otherwise.
      /// </summary>
      public string UserDefinedName {
        get {
          return CameraInfo_private.HumanReadableIdentifier;
        }
      }

      public string ManufacturerSpecificInformation {
        get {
          return string.Empty;
        }
      }

      public string DeviceVersion {
        get {
          return string.Empty;
        }
      }

      public string ModelName {
        get {
          return CameraInfo_private.Model_String;
        }
      }

      public string ManufacturerName {
        get {
          return CameraInfo_private.Manuf_String;
        }
      }

      /// <summary>
      /// Copies the characters of the IP text, not numeric octets: each char is narrowed to a byte,
      /// so "10.0" yields 49, 48, 46, 48. The array keeps the full marshalled length of IPAddr,
      /// including any zero padding after the text.
      /// </summary>
      public byte[] CurrentIP {
        get {
          byte[] rVal = new byte[CameraInfo_private.IPAddr.Length];
          for (int i = 0; i < rVal.Length; i++) {
            rVal[i] = (byte)CameraInfo_private.IPAddr[i];
          }
          return rVal;
        }
      }

      public string DeviceIP {
        get {
          return CameraInfo_private.IPAddr_String;
        }
      }

      public override string ToString()
      {
        return string.Empty;
      }
    }

    #region interface to native code

    #region required declarations

    /// <summary>
    /// Result codes of the native functions. VC_RES_OK is 0 and each error is a distinct negative
    /// value, grouped as -101 to -111, -151 to -164 and -201 to -203; the wrappers below test for
    /// equality with VC_RES_OK.
    /// </summary>
    public const int VC_RES_OK = 0;
    public const int VC_RES_FILE_OPEN_ERROR = -101;
    public const int VC_RES_FILE_READ_ERROR = -102;
    public const int VC_RES_IMAGE_BUFFER_TO_SHORT = -103;
    public const int VC_RES_IMAGE_NO_DATA_FOUND = -104;
    public const int VC_RES_IMAGE_DATA_ERROR = -105;
    public const int VC_RES_SEQUENCE_ALREADY_OPENED = -106;
    public const int VC_RES_INVALID_SEQUENCE_HANDLE = -107;
    public const int VC_RES_SEQUENCE_NO_OPEN = -108;
    public const int VC_RES_SEQUENCE_NO_DATA_AVAILABLE = -109;
    public const int VC_RES_AUDIO_NO_DATA_FOUND = -110;
    public const int VC_RES_RE_CALCULATION_ERROR = -111;
    public const int VC_RES_NO_INIT_DONE = -151;
    public const int VC_RES_NO_CAMERA = -152;
    public const int VC_RES_NO_POINTER = -153;
    public const int VC_RES_GET_DEVICEINFO_ERROR = -154;
    public const int VC_RES_NO_CONNECTION = -155;
    public const int VC_RES_ERROR_CLOSE_CONNECTION = -156;
    public const int VC_RES_OPCMD_TIMEOUT = -157;
    public const int VC_RES_OPCMD_ERROR = -158;
    public const int VC_RES_ALREADY_LIVE = -159;
    public const int VC_RES_ERROR_START_LIVE = -160;
    public const int VC_RES_NO_LIVE = -161;
    public const int VC_RES_NO_NEW_IMAGE = -162;
    public const int VC_RES_NO_IMAGE = -163;
    public const int VC_RES_IRBFILE_ERROR = -164;
    public const int VC_RES_ILLEGAL_TEMPHANDLE = -201;
    public const int VC_RES_TEMPALG_NOLUT = -202;
    public const int VC_RES_LUT_ERROR = -203;
    public const int IMG_STATUS_DEFAULT = 0;
    public const int IMG_STATUS_NEW_HEADER = 1;
    /// <summary>
    /// Distinct bit values, so OR-ing them gives distinct sums: IR | VIS is 3, and all three
    /// together are 7.
    /// </summary>
    public const int VC_LIVEMODE_IR = 1;
    public const int VC_LIVEMODE_VIS = 2;
    public const int VC_LIVEMODE_RGB = 4;

    /// <summary>
    /// One-slot gate around native camera calls. Semaphore has no owner, so it is not re-entrant: a
    /// thread that holds it and calls another gated wrapper, vc_release_image included, blocks
    /// until some other thread releases it. This is why each grab releases the gate before handing
    /// native images back.
    /// </summary>
    private static Semaphore _cmdControl = new Semaphore(1, 1);
    /// <summary>
    /// Unmanaged header buffer allocated on the first native IR grab and reused for every later
    /// one; it is touched only while _irFrameGrabLock is held, so another grab cannot overwrite one
    /// grab's header before it is converted.
    /// </summary>
    private static IntPtr _irHeaderBuffer = IntPtr.Zero;
    private static Object _irFrameGrabLock = new object();

    /// <summary>
    /// Same scheme for visible frames, with a separate lock, so an IR grab and a visible grab can
    /// overlap; each still takes _cmdControl for the native call itself.
    /// </summary>
    private static IntPtr _visHeaderBuffer = IntPtr.Zero;
    private static Object _visFrameGrabLock = new object();

    #endregion

    #region ENGINE interface
    
    // INIT / EXIT
    [DllImport("TiX_sdk_32.dll", EntryPoint = "vc_irbonline_init", CharSet = CharSet.Ansi)]
    protected static extern int INTERNAL_vc_irbonline_init();

    /// <summary>
    /// Each import binds one export of the native library. A process whose bitness does not match
    /// the library gets BadImageFormatException when a call is made, and the wrappers catch it and
    /// return their default result.
    /// </summary>
    [DllImport("TiX_sdk_32.dll", EntryPoint = "vc_irbonline_exit", CharSet = CharSet.Ansi)]
    protected static extern int INTERNAL_vc_irbonline_exit();

    /// <summary>
    /// CamInf must point to a caller-allocated block of Marshal.SizeOf(CAMERA_INFO) bytes, which
    /// the native side fills.
    /// </summary>
    [DllImport("TiX_sdk_32.dll", EntryPoint = "vc_irbonline_get_camera_info", CharSet = CharSet.Ansi)]
    protected static extern int INTERNAL_vc_irbonline_get_camera_info(uint CamNr, IntPtr CamInf);

    /// <summary>
    /// Returns an opaque camera handle that the other online calls take as their CamNr argument.
    /// </summary>
    [DllImport("TiX_sdk_32.dll", EntryPoint = "vc_irbonline_connect", CharSet = CharSet.Ansi)]
    protected static extern IntPtr INTERNAL_vc_irbonline_connect(string camIp);

    [DllImport("TiX_sdk_32.dll", EntryPoint = "vc_irbonline_disconnect", CharSet = CharSet.Ansi)]
    protected static extern int INTERNAL_vc_irbonline_disconnect(IntPtr CamNr);

    /// <summary>
    /// [In, Out] makes the marshaller copy the array entries back after the call; the return value
    /// is taken as the number of filled entries, at most maxNrOfCameras.
    /// </summary>
    [DllImport("TiX_sdk_32.dll", EntryPoint = "vc_irbonline_enumerate_cameras", CharSet = CharSet.Ansi)]
    protected static extern int INTERNAL_vc_irbonline_enumerate_cameras([Out, In] CAMERA_INFO[] pCamerasFound, uint maxNrOfCameras, uint TimeOut);

    /// <summary>
    /// Answ points to a caller-owned buffer for the reply text; the wrapper supplies 4096 bytes.
    /// </summary>
    [DllImport("TiX_sdk_32.dll", EntryPoint = "vc_irbonline_operate_command", CharSet = CharSet.Ansi)]
    protected static extern int INTERNAL_vc_irbonline_operate_command(IntPtr CamNr, string Cmd, IntPtr Answ, uint TimeOut);

    [DllImport("TiX_sdk_32.dll", EntryPoint = "vc_irbonline_set_livemode", CharSet = CharSet.Ansi)]
    protected static extern int INTERNAL_vc_irbonline_set_livemode(IntPtr CamNr, uint LiveMode, uint SkipIR, uint SkipVIS, uint SkipRGB);

    [DllImport("TiX_sdk_32.dll", EntryPoint = "vc_irbonline_image_grab", CharSet = CharSet.Ansi)]
    protected static extern int INTERNAL_vc_irbonline_image_grab(IntPtr CamNr);

    [DllImport("TiX_sdk_32.dll", EntryPoint = "vc_irbonline_image_grab_stop", CharSet = CharSet.Ansi)]
    protected static extern int INTERNAL_vc_irbonline_image_grab_stop(IntPtr CamNr);

    /// <summary>
    /// ImgData receives a pointer to image memory held by the native side, which is handed back
    /// through vc_release_image once copied; IRDataHeader points to a caller buffer that receives
    /// the header.
    /// </summary>
    [DllImport("TiX_sdk_32.dll", EntryPoint = "vc_irbonline_image_grab_latest_ir", CharSet = CharSet.Ansi)]
    protected static extern int INTERNAL_vc_irbonline_image_grab_latest_ir(IntPtr CamNr, ref IntPtr ImgData, IntPtr IRDataHeader, int OnlyNew);

    [DllImport("TiX_sdk_32.dll", EntryPoint = "vc_irbonline_image_grab_latest_vis", CharSet = CharSet.Ansi)]
    protected static extern int INTERNAL_vc_irbonline_image_grab_latest_vis(IntPtr CamNr, ref IntPtr ImgData, IntPtr VISHeader,  int OnlyNew);

    /// <summary>
    /// Nx and Ny point to two 32-bit integers that receive the image width and height.
    /// </summary>
    [DllImport("TiX_sdk_32.dll", EntryPoint = "vc_irbonline_image_grab_latest_rgb", CharSet = CharSet.Ansi)]
    protected static extern int INTERNAL_vc_irbonline_image_grab_latest_rgb(IntPtr CamNr, ref IntPtr ImgData, IntPtr Nx, IntPtr Ny, int OnlyNew);

    [DllImport("TiX_sdk_32.dll", EntryPoint = "vc_release_image", CharSet = CharSet.Ansi)]
    protected static extern int INTERNAL_vc_release_image(IntPtr ImgData);

    /// <summary>
    /// All data is passed as pointers plus byte lengths; both headers must already be laid out in
    /// unmanaged memory.
    /// </summary>
    [DllImport("TiX_sdk_32.dll", EntryPoint = "vc_irbonline_write_irb_file", CharSet = CharSet.Ansi)]
    protected static extern int INTERNAL_vc_irbonline_write_irb_file(string FilePath, IntPtr IRDataHeader, IntPtr IRData16, uint IRData16Len, IntPtr VISHeader, IntPtr VISData, uint VISDataLen);

    #endregion

    #region IRBW interface

    #region declare file functions

    /// <summary>
    /// Returns the byte size of each data block in the file and a frame count through the ref
    /// arguments; SampleDataFileRecord uses these to decide whether and how much to read.
    /// </summary>
    [DllImport("TiX_sdk_32.dll", EntryPoint = "vc_irb_get_data_length", CharSet = CharSet.Ansi)]
    protected static extern int INTERNAL_vc3_irb_get_data_length(string Filename, ref uint LenIRPreview, ref uint LenIR, ref uint LenVIS, ref uint LenAudio, ref uint LenDefinitions, ref uint IRCount);

    /// <summary>
    /// IRData16 receives a pointer to the 16-bit samples held by the native side; the sample count
    /// follows from width and height in the header written to IRHeader.
    /// </summary>
    [DllImport("TiX_sdk_32.dll", EntryPoint = "vc_irb_get_irdata16", CharSet = CharSet.Ansi)]
    protected static extern int INTERNAL_vc3_irb_get_irdata16(string Filename, IntPtr IRHeader, ref IntPtr IRData16);

    /// <summary>
    /// Unlike the IR and visible readers, the preview is written into a caller-supplied buffer of
    /// IRPrevDataLen bytes.
    /// </summary>
    [DllImport("TiX_sdk_32.dll", EntryPoint = "vc_irb_get_irpreview", CharSet = CharSet.Ansi)]
    protected static extern int INTERNAL_vc_irb_get_irpreview(string Filename, IntPtr IRPrevHeader, IntPtr IRPrevData, uint IRPrevDataLen);

    [DllImport("TiX_sdk_32.dll", EntryPoint = "vc_irb_get_vis", CharSet = CharSet.Ansi)]
    protected static extern int INTERNAL_vc_irb_get_vis(string Filename, IntPtr VISHeader, ref IntPtr VISRGBData);

    [DllImport("TiX_sdk_32.dll", EntryPoint = "vc_irb_get_audio_data", CharSet = CharSet.Ansi)]
    protected static extern int INTERNAL_vc_irb_get_audio_data(string Filename, IntPtr AudioHeader, IntPtr AudioData, uint AudioDataLen);

    /// <summary>
    /// Opens a sequence, returns its first frame like vc_irb_get_irdata16, and hands back a handle
    /// plus the id of the next frame through the ref pointers.
    /// </summary>
    [DllImport("TiX_sdk_32.dll", EntryPoint = "vc_irb_sequence_open", CharSet = CharSet.Ansi)]
    protected static extern int INTERNAL_vc_irb_sequence_open(string Filename, IntPtr IRHeader, ref IntPtr IRData16, ref IntPtr NextIRID, ref IntPtr SequHandle);

    [DllImport("TiX_sdk_32.dll", EntryPoint = "vc_irb_sequence_getnext_irdata", CharSet = CharSet.Ansi)]
    protected static extern int INTERNAL_vc_irb_sequence_getnext_irdata(IntPtr SequHandle, IntPtr IRHeader, ref IntPtr IRData16, ref IntPtr NextIRID);

    [DllImport("TiX_sdk_32.dll", EntryPoint = "vc_irb_sequence_close", CharSet = CharSet.Ansi)]
    protected static extern int INTERNAL_vc_irb_sequence_close(IntPtr SequHandle);

    /// <summary>
    /// Binds the same export as the sequence_open import above but passes NextIRID and SequHandle
    /// by value, so the caller must supply the addresses of storage for them.
    /// </summary>
    [DllImport("TiX_sdk_32.dll", EntryPoint = "vc_irb_sequence_open", CharSet = CharSet.Ansi)]
    protected static extern int INTERNAL_vc_irb_sequence_open_IRBDLL(string Filename, IntPtr IRHeader, ref IntPtr IRData16, IntPtr NextIRID, IntPtr SequHandle);

    [DllImport("TiX_sdk_32.dll", EntryPoint = "vc_irb_sequence_getnext_irdata", CharSet = CharSet.Ansi)]
    protected static extern int INTERNAL_vc_irb_sequence_getnext_irdata_IRBDLL(IntPtr SequHandle, IntPtr IRHeader, ref IntPtr IRData16, ref IntPtr NextIRID);

    /// <summary>
    /// Binds a differently named close export from INTERNAL_vc_irb_sequence_close.
    /// </summary>
    [DllImport("TiX_sdk_32.dll", EntryPoint = "vc_irb_close_sequence", CharSet = CharSet.Ansi)]
    protected static extern int INTERNAL_vc_irb_sequence_close_IRBDLL(IntPtr SequHandle);

    [DllImport("TiX_sdk_32.dll", EntryPoint = "vc_irb_get_audio_wavefile", CharSet = CharSet.Ansi)]
    protected static extern int INTERNAL_vc_irb_get_audio_wavefile(string FilenameIrb, string FilenameWave);

    [DllImport("TiX_sdk_32.dll", EntryPoint = "vc_irb_get_definitions", CharSet = CharSet.Ansi)]
    protected static extern int INTERNAL_vc_irb_get_definitions(string FilenameIrb, IntPtr Definitions, uint DefinitionsLen);

    #endregion

    #region declare temperature functions

    /// <summary>
    /// Returns a raw handle for the temperature functions below; IRBW_vc_tempalg_init wraps it in
    /// an IntPtr, and IRBW_vc_tempalg_close_handle passes it back.
    /// </summary>
    [DllImport("TiX_sdk_32.dll", EntryPoint = "vc_tempalg_init", CharSet = CharSet.Ansi)]
    protected static extern unsafe void* INTERNAL_vc_tempalg_init(IntPtr Header);

    [DllImport("TiX_sdk_32.dll", EntryPoint = "vc_tempalg_close_handle", CharSet = CharSet.Ansi)]
    protected static extern int INTERNAL_vc_tempalg_close_handle(IntPtr ta);

    /// <summary>
    /// Kenn and Temp point to an int and a double that receive the results for one raw pixel value.
    /// </summary>
    [DllImport("TiX_sdk_32.dll", EntryPoint = "vc_tempalg_gettemp_frompixel", CharSet = CharSet.Ansi)]
    protected static extern int INTERNAL_vc_tempalg_gettemp_frompixel(IntPtr ta, int Pixel, IntPtr Kenn, IntPtr Temp);

    /// <summary>
    /// FTemps must have room for one float per pixel of the image the handle was created for.
    /// </summary>
    [DllImport("TiX_sdk_32.dll", EntryPoint = "vc_tempalg_gettemps_fromimage", CharSet = CharSet.Ansi)]
    protected static extern int INTERNAL_vc_tempalg_gettemps_fromimage(IntPtr ta, IntPtr Pixel16, IntPtr FTemps);

    [DllImport("TiX_sdk_32.dll", EntryPoint = "vc_tempalg_getpixel_fromtemp", CharSet = CharSet.Ansi)]
    protected static extern int INTERNAL_vc_tempalg_getpixel_fromtemp(IntPtr ta, double Temp, IntPtr Pixel);

    [DllImport("TiX_sdk_32.dll", EntryPoint = "vc_tempalg_img16bit_tovideoimage", CharSet = CharSet.Ansi)]
    protected static extern int INTERNAL_vc_tempalg_img16bit_tovideoimage(IntPtr ta, IntPtr Image16Bit, IntPtr VideoData, double Level, double Range);
    
    #endregion

    #endregion

    #endregion

    #region interface to native code

    #region init and exit

    /// <summary>
    /// The test !(_simulatorActive &lt; 0), used by every wrapper, means the simulator is on:
    /// StartSimulator sets 1, while StopSimulator and the initial value set -1. On the native path
    /// a BadImageFormatException leaves rVal at 0, and the outer catch also returns 0 for any other
    /// exception.
    /// </summary>
    public static int vc_irbonline_init()
    {
      int rVal = 0;
      try {
        if (!(_simulatorActive < 0)) {
          rVal = vc_irbonline_init_TESTING();
        }
        else {
          _cmdControl.WaitOne();
          try {
            rVal = INTERNAL_vc_irbonline_init();
          }
          catch (BadImageFormatException) {

          }
          finally {
            _cmdControl.Release();
          }
        }
      }
      catch { }
      return rVal;
    }

    /// <summary>
    /// The simulated path returns VC_RES_OK once StartSimulator has built the camera list, and
    /// VC_RES_NO_INIT_DONE otherwise. On the native path any exception, including a failed library
    /// load, ends in the outer catch and returns 0.
    /// </summary>
    public static int vc_irbonline_exit()
    {
      int rVal = 0;
      try {
        if (!(_simulatorActive < 0)) {
          try {
            rVal = vc_irbonline_exit_TESTING();
            return rVal;
          }
          catch (BadImageFormatException) {

            return rVal;
          }
        }
        _cmdControl.WaitOne();
        try {
          rVal = INTERNAL_vc_irbonline_exit();
        }
        finally {
          _cmdControl.Release();
        }
      }
      catch { }
      return rVal;
    }

    /// <summary>
    /// Only the simulated path does work here: with the simulator off, no native call is made and 0
    /// is returned.
    /// </summary>
    public static int vc_irbonline_find_camera_OLDSDK(uint TimeOut)
    {
      int rVal = 0;
      try {
        if (!(_simulatorActive < 0)) {
          rVal = vc_irbonline_find_camera_TESTING(TimeOut);
        }
      }
      catch (Exception) {
      }
      return rVal;
    }

    /// <summary>
    /// Returns how many cameras answered, at most 10, and discards the list itself. In the
    /// simulator it returns the size of the simulated camera list after a random delay shorter than
    /// TimeOut milliseconds.
    /// </summary>
    public static int vc_irbonline_find_camera(uint TimeOut)
    {
      int rVal = 0;
      try {
        if (!(_simulatorActive < 0)) {
          rVal = vc_irbonline_find_camera_TESTING(TimeOut);
        }
        else {
          CAMERA_INFO[] CamList = null;
          try {
            rVal = vc_irbonline_enumerate_cameras(out CamList, 10, TimeOut);
          }
          catch (BadImageFormatException) {

          }
        }
      }
      catch (Exception) {
      }
      return rVal;
    }

    /// <summary>
    /// Enumerates up to 10 cameras, simulated or native as decided inside
    /// vc_irbonline_enumerate_cameras, and keeps only those whose model text
    /// EngineManager.IsPhantom accepts, keyed by CameraSerial. The result is an empty dictionary
    /// when nothing is found or enumeration fails.
    /// </summary>
    public static ConcurrentDictionary<string, StreamingCamera_DiscoveredDevice> GetPhantomDeviceList(uint TimeOut)
    {
      ConcurrentDictionary<string, StreamingCamera_DiscoveredDevice> foundCameras = new ConcurrentDictionary<string, StreamingCamera_DiscoveredDevice>();

      CAMERA_INFO[] CamList = null;
      int camCount = 0;
      try {
        camCount = vc_irbonline_enumerate_cameras(out CamList, 10, TimeOut);
      }
      catch (BadImageFormatException) {

      }
      // camCount equals CamList.Length, because enumeration returns the count of the array it
      // produced, so indexing stays in range.
      for (int i = 0; i < camCount; i++) {
        CAMERA_INFO info = CamList[i];
        if (EngineManager.IsPhantom(info.Model_String)) {
          StreamingCamera_DiscoveredDevice scam = new StreamingCamera_DiscoveredDevice_Phantom {
            CameraInfo_private = info,
            HostAddress = info.IPAddr_String,
          };
          // Indexer assignment overwrites on an equal key: when two cameras share a key, the last
          // one in the list wins.
          foundCameras[scam.CameraSerial] = scam;
        }
      }
      return foundCameras;
    }

    #region structure CAMERA_INFO

    /// <summary>
    /// Sequential layout. Under the default ANSI character set each char of the by-value arrays
    /// marshals as one byte, so the record is 20+20+32+32+16 = 120 bytes with no padding at Pack 4.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 4)]
    [Serializable]
    public struct CAMERA_INFO
    {
      [MarshalAs(UnmanagedType.ByValArray, SizeConst = 20)]
      public char[] MacAddr;

      [MarshalAs(UnmanagedType.ByValArray, SizeConst = 20)]
      public char[] IPAddr;

      [MarshalAs(UnmanagedType.ByValArray, SizeConst = 32)]
      public char[] Manuf;

      [MarshalAs(UnmanagedType.ByValArray, SizeConst = 32)]
      public char[] Model;

      [MarshalAs(UnmanagedType.ByValArray, SizeConst = 16)]
      public char[] SerialNr;

      /// <summary>
      /// Each *_String getter cuts its array at the first zero char through MakeString; a null
      /// array, as in a default-constructed record, throws.
      /// </summary>
      public string MacAddr_String
      {
        get {
          return PhantomWrapper.MakeString(this.MacAddr);
        }
      }
      public string IPAddr_String
      {
        get {
          return PhantomWrapper.MakeString(this.IPAddr);
        }
      }
      public string Manuf_String
      {
        get {
          return PhantomWrapper.MakeString(this.Manuf);
        }
      }
      public string Model_String 
      {
        get {
          return PhantomWrapper.MakeString(this.Model);
        }
      }
      public string SerialNr_String
      {
        get {
          return PhantomWrapper.MakeString(this.SerialNr);
        }
      }
      /// <summary>
      /// Prefers the serial text; when it is empty, because its first char is zero, the IP text is
      /// used.
      /// </summary>
      public string HumanReadableIdentifier {
        get {
          if (SerialNr_String != String.Empty) {
            return SerialNr_String;
          }
          return IPAddr_String;
        }
      }
    }

    #endregion

    /// <summary>
    /// Allocates an unmanaged CAMERA_INFO-sized buffer, lets the native call fill it under the
    /// gate, then copies it into a managed struct. After conversion the native return value is
    /// overwritten with VC_RES_OK; only an exception here yields -1 with a default record. In the
    /// simulator it returns 1 for an existing camera number and VC_RES_NO_CAMERA otherwise.
    /// </summary>
    public static int vc_irbonline_get_camera_info(uint CamNr, out CAMERA_INFO CamInf)
    {
      if (!(_simulatorActive < 0)) {
        return vc_irbonline_get_camera_info_TESTING(CamNr, out CamInf);
      }
      int rVal = -1;
      try {
        IntPtr CamInfBuffer;
        PhantomWrapper.GetDataBuffer(Marshal.SizeOf(typeof(CAMERA_INFO)), out CamInfBuffer);
        _cmdControl.WaitOne();
        try {
          rVal = INTERNAL_vc_irbonline_get_camera_info(CamNr, CamInfBuffer);
        }
        catch (BadImageFormatException) {

        }
        finally {
          _cmdControl.Release();
        }
        CamInf = (CAMERA_INFO)PhantomWrapper.ConvertBufferToObject(ref CamInfBuffer, typeof(CAMERA_INFO), false);
        rVal = VC_RES_OK;
      }
      catch {
        CamInf = new CAMERA_INFO();
      }
      return rVal;
    }

    /// <summary>
    /// Native path: an array of maxNrOfCameras default records is passed for the library to fill,
    /// and the first nFoundCameras entries are copied out; any exception clears the list, so the
    /// caller sees zero cameras. Simulated path: camera number 0 is listed when
    /// vc_irbonline_get_camera_info_TESTING returns a positive value. cameraList is never null, and
    /// its length equals the return value.
    /// </summary>
    public static int vc_irbonline_enumerate_cameras(out CAMERA_INFO[] cameraList, uint maxNrOfCameras, uint TimeOut)
    {
      List<CAMERA_INFO> list = new List<CAMERA_INFO>();
      if (!(_simulatorActive < 0)) {
        CAMERA_INFO CamInf;
        if (vc_irbonline_get_camera_info_TESTING(0, out CamInf) > 0) {
          list.Add(CamInf);
        }
      }
      else {
        try {
          CAMERA_INFO[] Cameras = new CAMERA_INFO[maxNrOfCameras];
          _cmdControl.WaitOne();
          int nFoundCameras = 0;
          try {
            nFoundCameras = INTERNAL_vc_irbonline_enumerate_cameras(Cameras, maxNrOfCameras, TimeOut);
          }
          catch (BadImageFormatException) {

          }
          for (int i = 0; i < nFoundCameras; i++) {
            list.Add(Cameras[i]);
          }
        }
        catch {
          list.Clear();
        }
        finally {
          _cmdControl.Release();
        }
      }
      cameraList = list.ToArray();
      return list.Count;
    }

    /// <summary>
    /// Returns IntPtr.Zero when the native call throws. The simulated handle is the same non-zero
    /// token on every call until disconnect or StopSimulator clears it.
    /// </summary>
    public static IntPtr vc_irbonline_connect(string ipAddr)
    {
      IntPtr CamHandle = IntPtr.Zero;
      if (!(_simulatorActive < 0)) {
        CamHandle = vc_irbonline_connect_TESTING(ipAddr);
      }
      else {
        try {
          _cmdControl.WaitOne();
          try {
            CamHandle = INTERNAL_vc_irbonline_connect(ipAddr);
          }
          catch (BadImageFormatException) {

          }
          finally {
            _cmdControl.Release();
          }
        }
        catch (Exception) {
        }
      }
      return CamHandle;
    }

    /// <summary>
    /// Unlike connect, there is no outer catch: only BadImageFormatException is absorbed, returning
    /// 0, and any other exception reaches the caller after the gate is released.
    /// </summary>
    public static int vc_irbonline_disconnect(IntPtr camHandle)
    {
      if (!(_simulatorActive < 0)) {
        return vc_irbonline_disconnect_TESTING(camHandle);
      }
      _cmdControl.WaitOne();
      int res = 0;
      try {
        res = INTERNAL_vc_irbonline_disconnect(camHandle);
      }
      catch (BadImageFormatException) {

      }
      finally {
        _cmdControl.Release();
      }
      return res;
    }

    /// <summary>
    /// Pins a 4096-byte managed array with fixed so the native side can write the reply straight
    /// into it, then converts the bytes up to the first zero into answ once the pin ends. If
    /// nothing was written, the array is still all zeros and answ is empty; res stays -1 if the
    /// library cannot be loaded.
    /// </summary>
    public static unsafe int vc_irbonline_operate_command(IntPtr cameraHandle, string cmd, out string answ, uint timeOut)
    {
      if (!(_simulatorActive < 0)) {
        return vc_irbonline_operate_command_TESTING(cameraHandle, cmd, out answ, timeOut);
      }
      int res = -1;
      byte[] buffer = new byte[4096];
      fixed (byte* bufferPtr = &buffer[0])
      {
        IntPtr answerPtr = new IntPtr((void*)bufferPtr);
        
        _cmdControl.WaitOne();

        try {
          res = INTERNAL_vc_irbonline_operate_command(cameraHandle, cmd, answerPtr, timeOut);
        }
        catch (BadImageFormatException) {

        }
        finally {
          _cmdControl.Release();
        }
      }
      answ = PhantomWrapper.MakeString(buffer);
      return res;
    }

    /// <summary>
    /// Same gate pattern as the other camera calls: wait, call, and release in finally. 0, the
    /// value of VC_RES_OK, is returned when the library image cannot be loaded.
    /// </summary>
    public static int vc_irbonline_set_livemode(IntPtr CamNr, uint LiveMode, uint SkipIR, uint SkipVIS, uint SkipRGB)
    {
      if (!(_simulatorActive < 0)) {
        return vc_irbonline_set_livemode_TESTING(CamNr, LiveMode, SkipIR, SkipVIS, SkipRGB);
      }

      _cmdControl.WaitOne();
      int res = 0;
      try {
        res = INTERNAL_vc_irbonline_set_livemode(CamNr, LiveMode, SkipIR, SkipVIS, SkipRGB);
      }
      catch (BadImageFormatException) {

      }
      finally {
        _cmdControl.Release();
      }

      return res;
    }

    /// <summary>
    /// In the simulator this returns VC_RES_OK, as the simulated live-mode and stop calls do,
    /// because IsConnected returns true.
    /// </summary>
    public static int vc_irbonline_image_grab(IntPtr CamNr)
    {
      if (!(_simulatorActive < 0)) {
        return vc_irbonline_image_grab_TESTING(CamNr);
      }

      _cmdControl.WaitOne();
      int res = 0;
      try {
        res = INTERNAL_vc_irbonline_image_grab(CamNr);
      }
      catch (BadImageFormatException) {

      }
      finally {
        _cmdControl.Release();
      }

      return res;
    }

    public static int vc_irbonline_image_grab_stop(IntPtr CamNr)
    {
      if (!(_simulatorActive < 0)) {
        return vc_irbonline_image_grab_stop_TESTING(CamNr);
      }
      _cmdControl.WaitOne();
      int res = 0;
      try {
        res = INTERNAL_vc_irbonline_image_grab_stop(CamNr);
      }
      catch (BadImageFormatException) {

      }
      finally {
        _cmdControl.Release();
      }
      return res;
    }

    /// <summary>
    /// One counter serves IR and visible frames alike, so the two streams draw from a single
    /// sequence: an IR grab, then a visible grab, then another IR grab get 0, 1 and 2.
    /// </summary>
    private static int _currentFrameIndex = 0;
    
    /// <summary>
    /// Native path: under _irFrameGrabLock it polls the latest-IR call up to 10 times with a 1 ms
    /// pause. It then reads the header as VC_IRB_IRDATA_HEADER_v2 and copies width*height*2 bytes
    /// of pixel data into the frame before handing the native image back. Any failure, including
    /// ten missed polls, returns null rather than a partly filled frame. Simulated path: the frame
    /// is filled from the sample file, and its result code is not checked.
    /// </summary>
    public static unsafe IRDataFrame_Phantom vc_irbonline_grab_ir(IntPtr CamNr, bool OnlyNew)
    {
      IRDataFrame_Phantom irFrame = IRDataFrame_Phantom.New();
      int res = -1;
      // ImgData_InBytes starts as the new frame's current pixel array, which may be null; the copy
      // below allocates only in that case.
      byte[] ImgData_InBytes = irFrame.PixelDataInBytes;
      VC_IRB_IRDATA_HEADER IRDataHeader = irFrame.IrbIRHeader;
      DateTime frameReceivedTimeStamp = DateTime.MinValue;
      if (!(_simulatorActive < 0)) {
        res = vc_irbonline_image_grab_latest_ir_TESTING(CamNr, ref ImgData_InBytes, ref IRDataHeader, OnlyNew);
        irFrame.FrameIndex = _currentFrameIndex++;
        irFrame.PixelDataInBytes = ImgData_InBytes;
        irFrame.IrbIRHeader = IRDataHeader;
        irFrame.FrameReceivedTime = DateTime.Now;
      }
      else {
        try {
          lock (_irFrameGrabLock) {
            // Allocated once under the lock and kept; it has the size of the v2 header, the layout
            // it is read back as below.
            if (IntPtr.Zero == _irHeaderBuffer) {
              PhantomWrapper.GetDataBuffer(Marshal.SizeOf(typeof(VC_IRB_IRDATA_HEADER_v2)), out _irHeaderBuffer);
            }
            IntPtr irHeaderBufferPtr = _irHeaderBuffer;

            IntPtr ImgDataPtr = new IntPtr(0);

            // Ten attempts at most: the loop breaks on VC_RES_OK and otherwise sleeps 1 ms and
            // counts down, leaving res at the last error after the tenth failure.
            int resendCount = 10;
            do {
              _cmdControl.WaitOne();
              try {
                res = PhantomWrapper.INTERNAL_vc_irbonline_image_grab_latest_ir(CamNr, ref ImgDataPtr, irHeaderBufferPtr, (OnlyNew ? 1 : 0));
              }
              catch (BadImageFormatException) {

              }
              finally {
                _cmdControl.Release();
              }

              if (res == PhantomWrapper.VC_RES_OK) {
                break;
              }

              Thread.Sleep(1);
              --resendCount;
            } while (res != PhantomWrapper.VC_RES_OK && resendCount > 0);

            if (res == PhantomWrapper.VC_RES_OK) {
              frameReceivedTimeStamp = DateTime.Now;
              // PtrToStructure builds a new managed struct from the reused buffer, so the frame's
              // header does not change when the next grab overwrites the buffer. If conversion
              // fails, the cast gives null and reading ImgWidth throws, which the outer catch
              // turns into a null frame.
              IRDataHeader = (VC_IRB_IRDATA_HEADER)PhantomWrapper.ConvertBufferToObject(ref irHeaderBufferPtr, typeof(VC_IRB_IRDATA_HEADER_v2), false);
              int nPixels = IRDataHeader.ImgWidth * IRDataHeader.ImgHeight;
              try {
                // Two bytes per 16-bit sample: a 640x480 frame gives 307200 pixels and 614400
                // bytes.
                int length = nPixels * 2;
                if (null == ImgData_InBytes) {
                  irFrame.AllocatePixelData(IRDataHeader.ImgWidth, IRDataHeader.ImgHeight);
                  ImgData_InBytes = irFrame.PixelDataInBytes;
                }
                // The copy has to precede vc_release_image; once the image is handed back,
                // ImgDataPtr is not read again.
                Marshal.Copy(ImgDataPtr, ImgData_InBytes, 0, length);
                // Called outside the _cmdControl section, because vc_release_image takes the gate
                // itself.
                PhantomWrapper.vc_release_image(ImgDataPtr);
                irFrame.IrbIRHeader = IRDataHeader;
                irFrame.FrameReceivedTime = frameReceivedTimeStamp;
                irFrame.FrameIndex = _currentFrameIndex++;
              }
              catch (System.Exception) {
                irFrame = null;
              }
            }
            else {
              irFrame = null;
            }
          }
        }
        catch (System.Exception) {
          irFrame = null;
        }
      }
      return irFrame;
    }

    /// <summary>
    /// Same structure as vc_irbonline_grab_ir for the visible image, with three bytes per pixel and
    /// a single native attempt.
    /// </summary>
    public static unsafe VisibleDataFrame_Phantom vc_irbonline_grab_visible_frame(IntPtr CamNr, bool OnlyNew)
    {
      VisibleDataFrame_Phantom visibleFrame = VisibleDataFrame_Phantom.New();
      int res = -1;
      byte[] ImgData_InRGBBytes = visibleFrame.PixelDataInBytes;
      VC_IRB_VIS_HEADER visHeader = visibleFrame.VisibleHeader;
      DateTime frameReceivedTimeStamp = DateTime.MinValue;
      if (!(_simulatorActive < 0)) {
        res = vc_irbonline_image_grab_latest_vis_TESTING(CamNr, out ImgData_InRGBBytes, out visHeader, OnlyNew);
        visibleFrame.FrameIndex = _currentFrameIndex++;
        visibleFrame.PixelDataInBytes = ImgData_InRGBBytes;
        visibleFrame.FrameReceivedTime = DateTime.Now;
      }
      else {
        try {
          lock (_visFrameGrabLock) {
            if (IntPtr.Zero == _visHeaderBuffer) {
              // Sized for the IR v2 header, which is larger than the 20-byte VC_IRB_VIS_HEADER
              // read from it below, so the native header write fits.
              PhantomWrapper.GetDataBuffer(Marshal.SizeOf(typeof(VC_IRB_IRDATA_HEADER_v2)), out _visHeaderBuffer);
            }
            IntPtr visHeaderBufferPtr = _visHeaderBuffer;

            IntPtr ImgDataPtr = new IntPtr(0);

            // A resendCount of 1 makes the loop run once: one call, and on failure a 2 ms pause
            // before leaving with the error.
            int resendCount = 1;
            do {
              _cmdControl.WaitOne();
              try {
                res = PhantomWrapper.INTERNAL_vc_irbonline_image_grab_latest_vis(CamNr, ref ImgDataPtr, visHeaderBufferPtr, (OnlyNew ? 1 : 0));
              }
              catch (BadImageFormatException) {

              }
              finally {
                _cmdControl.Release();
              }
              if (res == PhantomWrapper.VC_RES_OK) {
                break;
              }

              Thread.Sleep(2);
              --resendCount;
            } while (res != PhantomWrapper.VC_RES_OK && resendCount > 0);

            if (res == PhantomWrapper.VC_RES_OK) {
              frameReceivedTimeStamp = DateTime.Now;
              visHeader = (VC_IRB_VIS_HEADER)PhantomWrapper.ConvertBufferToObject(ref visHeaderBufferPtr, typeof(VC_IRB_VIS_HEADER), false);
              int nPixels = (int)(visHeader.visWidth * visHeader.visHeight);
              try {
                // Three bytes per pixel: 640x480 gives 921600 bytes.
                int length = nPixels * 3;
                if (null == ImgData_InRGBBytes) {
                  visibleFrame.AllocatePixelData((int)visHeader.visWidth, (int)visHeader.visHeight);
                  ImgData_InRGBBytes = visibleFrame.PixelDataInBytes;
                }
                Marshal.Copy(ImgDataPtr, ImgData_InRGBBytes, 0, length);

                visibleFrame.VisibleHeader = visHeader;
                visibleFrame.FrameReceivedTime = frameReceivedTimeStamp;
                visibleFrame.FrameIndex = _currentFrameIndex++;
              }
              catch (System.Exception) {
                visibleFrame = null;
              }
              // Placed after the try, so the native image is handed back even when allocation or
              // copying fails.
              vc_release_image(ImgDataPtr);
            }
            else {
              visibleFrame = null;
            }
          }
        }
        catch (System.Exception) {
          visibleFrame = null;
        }
      }
      return visibleFrame;
    }

    /// <summary>
    /// Returns a fresh RGB byte array and header on each call. The polling loop has no attempt
    /// limit: it repeats every 10 ms until the native call returns VC_RES_OK, so the caller stays
    /// blocked for as long as no image is available. An exception sets VC_RES_FILE_READ_ERROR with
    /// a default header and null data.
    /// </summary>
    public static unsafe int vc_irbonline_image_grab_latest_vis(IntPtr CamNr, out byte[] ImgData_InRGBBytes, out VC_IRB_VIS_HEADER VISHeader, bool OnlyNew)
    {
      if (!(_simulatorActive < 0)) {
        return vc_irbonline_image_grab_latest_vis_TESTING(CamNr, out ImgData_InRGBBytes, out VISHeader, OnlyNew);
      }
      int res = -1;
      try {
        VC_IRB_VIS_HEADER header;
        IntPtr VISHeader_BufferPtr;
        PhantomWrapper.GetDataBuffer(Marshal.SizeOf(typeof(VC_IRB_VIS_HEADER)), out VISHeader_BufferPtr);

        IntPtr ImgDataPtr = new IntPtr(0);
        do {
          _cmdControl.WaitOne();
          try {
            res = PhantomWrapper.INTERNAL_vc_irbonline_image_grab_latest_vis(CamNr, ref ImgDataPtr, VISHeader_BufferPtr, OnlyNew ? 1 : 0);
          }
          catch (BadImageFormatException) {

          }
          finally {
            _cmdControl.Release();
          }
          if (res == PhantomWrapper.VC_RES_OK) {
            break;
          }

          Thread.Sleep(10);
        } while (res != PhantomWrapper.VC_RES_OK);

        if (res == PhantomWrapper.VC_RES_OK) {
          header = (VC_IRB_VIS_HEADER)PhantomWrapper.ConvertBufferToObject(ref VISHeader_BufferPtr, typeof(VC_IRB_VIS_HEADER), false);
          // If the copy throws, imgBytes stays null while res is still VC_RES_OK, so callers must
          // check the array as well as the code.
          int nPixels = (int)(header.visWidth * header.visHeight);
          byte[] imgBytes = null;
          try {
            int length = nPixels * 3;
            var ImgData2 = new byte[length];
            Marshal.Copy(ImgDataPtr, ImgData2, 0, length);
            imgBytes = ImgData2;
          }
          catch (System.Exception) {
          }
          PhantomWrapper.vc_release_image(ImgDataPtr);
          VISHeader = header;
          ImgData_InRGBBytes = imgBytes;
        }
        else {
          VISHeader = new VC_IRB_VIS_HEADER();
          ImgData_InRGBBytes = null;
        }
      }
      catch (System.Exception) {
        res = PhantomWrapper.VC_RES_FILE_READ_ERROR;
        VISHeader = new VC_IRB_VIS_HEADER();
        ImgData_InRGBBytes = null;
      }
      return res;
    }

    /// <summary>
    /// Works like vc_irbonline_image_grab_latest_vis, but the size comes back through two integers
    /// instead of a header. imgWidth and imgHeight are locals of this unsafe method, so their
    /// addresses stay fixed while the native call writes to them and can be passed without pinning.
    /// </summary>
    public static unsafe int vc_irbonline_image_grab_latest_rgb(IntPtr CamNr, out byte[] ImgData_InRGBBytes, out UInt32 imgWidth_Param, out UInt32 imgHeight_Param, bool OnlyNew)
    {
      if (!(_simulatorActive < 0)) {
        return vc_irbonline_image_grab_latest_rgb_TESTING(CamNr, out ImgData_InRGBBytes, out imgWidth_Param, out imgHeight_Param, OnlyNew);
      }
      int res = -1;
      try {
        UInt32 imgWidth = 0;
        UInt32 imgHeight = 0;
        IntPtr ImgDataPtr = new IntPtr(0);
        IntPtr imgWidthPtr = new IntPtr((void*)&imgWidth);
        IntPtr ImgHeightPtr = new IntPtr((void*)&imgHeight);
        do {
          _cmdControl.WaitOne();
          try {
            res = PhantomWrapper.INTERNAL_vc_irbonline_image_grab_latest_rgb(CamNr, ref ImgDataPtr, imgWidthPtr, ImgHeightPtr, OnlyNew ? 1 : 0);
          }
          catch (BadImageFormatException) {

          }
          finally {
            _cmdControl.Release();
          }
          if (res == PhantomWrapper.VC_RES_OK) {
            break;
          }

          Thread.Sleep(10);
        } while (res != PhantomWrapper.VC_RES_OK);

        if (res == PhantomWrapper.VC_RES_OK) {
          // Three bytes per pixel: a 320x240 image gives 76800 pixels and 230400 bytes.
          int nPixels = (int)(imgWidth * imgHeight);
          byte[] imgBytes = null;
          try {
            int length = nPixels * 3;
            var ImgData2 = new byte[length];
            Marshal.Copy(ImgDataPtr, ImgData2, 0, length);
            imgBytes = ImgData2;
          }
          catch (System.Exception) {
          }
          PhantomWrapper.vc_release_image(ImgDataPtr);
          ImgData_InRGBBytes = imgBytes;
        }
        else {
          ImgData_InRGBBytes = null;
        }
        imgWidth_Param = imgWidth;
        imgHeight_Param = imgHeight;
      }
      catch (System.Exception) {
        res = PhantomWrapper.VC_RES_FILE_READ_ERROR;
        ImgData_InRGBBytes = null;
        imgWidth_Param = 0;
        imgHeight_Param = 0;
      }
      return res;
    }

    /// <summary>
    /// Simulated frames are managed arrays, so there is nothing to hand back and VC_RES_OK is
    /// returned. On the native path the call takes _cmdControl, so it must not be made while that
    /// gate is held.
    /// </summary>
    public static int vc_release_image(IntPtr ImgPtr)
    {
      if (!(_simulatorActive < 0)) {
        return VC_RES_OK;
      }

      _cmdControl.WaitOne();
      int res = 0;
      try {
        res = INTERNAL_vc_release_image(ImgPtr);
      }
      catch (BadImageFormatException) {

      }
      finally {
        _cmdControl.Release();
      }

      return res;
    }

    /// <summary>
    /// Marshals both headers into fresh unmanaged buffers sized by their runtime type, so a boxed
    /// v1 or v2 header gets its own size. It pins the IR and visible arrays for the duration of the
    /// native write and frees both header buffers afterwards. The IR byte count is taken from the
    /// array: 1000 samples give 2000 bytes. Both arrays must hold at least one element, since
    /// &amp;array[0] on an empty array throws IndexOutOfRangeException, which is not caught here.
    /// </summary>
    public static unsafe int vc_irbonline_write_irb_file(string filePath, Object irDataHeaderObject, UInt16[] IRData16_Param, UInt32 IRData16Len, VC_IRB_VIS_HEADER VISHeader_Param, byte[] VISData_RGB, UInt32 VISDataLen)
    {
      int result = VC_RES_IMAGE_DATA_ERROR;
      IntPtr IRDataHeaderPtr = PhantomWrapper.ConvertObjectToBuffer(ref irDataHeaderObject);
      IntPtr IRData16Ptr = IntPtr.Zero;
      IntPtr VISHeaderPtr;
      Object vis_Header = VISHeader_Param;
      VISHeaderPtr = PhantomWrapper.ConvertObjectToBuffer(ref vis_Header);
      IntPtr VISData = IntPtr.Zero;
      fixed (void* irDataPtr = &IRData16_Param[0])
      {
        fixed (void* visDataPtr = &VISData_RGB[0])
        {
          IRData16Ptr = new IntPtr(irDataPtr);
          VISData = new IntPtr(visDataPtr);

          _cmdControl.WaitOne();
          try {
            result = INTERNAL_vc_irbonline_write_irb_file(filePath, IRDataHeaderPtr, IRData16Ptr, (uint)(IRData16_Param.Length * 2), VISHeaderPtr, VISData, (UInt32)VISDataLen);
          }
          catch (BadImageFormatException) {

          }
          finally {
            _cmdControl.Release();
          }
        }
      }
      // Freed here because ConvertObjectToBuffer leaves ownership of its buffer with the caller.
      Marshal.FreeHGlobal(IRDataHeaderPtr);
      Marshal.FreeHGlobal(VISHeaderPtr);

      return result;
    }

    #endregion

    #region support functions

    /// <summary>
    /// Reads up to the first zero char: {'A','B','\0','C'} gives "AB". An array with no zero gives
    /// all its chars, and an empty array gives an empty string.
    /// </summary>
    public static string MakeString(char[] src)
    {
      StringBuilder rVal = new StringBuilder();
      for (int i = 0; i < src.Length; i++) {
        if (src[i] == 0) {
          break;
        }
        rVal.Append(src[i]);
      }
      return rVal.ToString();
    }

    /// <summary>
    /// Each byte becomes the char with the same code, 0 to 255, so no code-page decoding takes
    /// place; the first zero byte ends the string.
    /// </summary>
    public static string MakeString(byte[] src)
    {
      StringBuilder rVal = new StringBuilder();
      for (int i = 0; i < src.Length; i++) {
        if (src[i] == 0) {
          break;
        }
        rVal.Append((char)src[i]);
      }
      return rVal.ToString();
    }

    #endregion

    #region SIMULATOR

    /// <summary>
    /// Simulated camera records by camera number; StartSimulator puts the only entry at 0.
    /// </summary>
    private static Dictionary<UInt32, CAMERA_INFO> _cameraList = null;
    private static Dictionary<int, UInt32> _connectedCameraList = null;
    /// <summary>
    /// Sample IRB contents by index; every simulated grab function reads entry 0 and throws if it
    /// is missing.
    /// </summary>
    private static Dictionary<int, SampleDataFileRecord> _sampleDataFiles = null;

    /// <summary>
    /// Builds one simulated camera record and loads the sample IRB file; only if loading succeeds
    /// does it set _simulatorActive to 1 and return it, and otherwise it returns -1 and leaves the
    /// current mode unchanged. The sample is read through the native IRB reader, so the library
    /// must load even for simulation. When starting from the off state, the vc_release_image calls
    /// made while reading still go to the library, because _simulatorActive is set only afterwards.
    /// </summary>
    public static int StartSimulator(int type = 0)
    {
      var rVal = true;
      _cameraList = new Dictionary<uint, CAMERA_INFO>();
      // Model and MacAddr stay null here. vc_irbonline_get_camera_info_TESTING carries over only
      // IPAddr, Manuf and SerialNr and sets a fixed model string on each copy.
      CAMERA_INFO commonInfo = new CAMERA_INFO();
      commonInfo.IPAddr = "555.555.555.555".ToCharArray();
      commonInfo.Manuf = "Selmetra".ToCharArray();
      commonInfo.SerialNr = "Simulated TiX640".ToCharArray();
      _cameraList[0] = commonInfo;

      _connectedCameraList = new Dictionary<int, uint>();
      try {
        string assemblyDirectory = AppDomain.CurrentDomain.BaseDirectory;  // the program folder, with or without a trailing separator
        var sampleFilename = System.IO.Path.Combine(assemblyDirectory, "TiX660_Sample_1.IRB");

        _sampleDataFiles = new Dictionary<int, SampleDataFileRecord>();
        SampleDataFileRecord sfr = SampleDataFileRecord.Initialize(sampleFilename);
        // The simulated grab functions index entry 0, so without a readable sample the simulator
        // stays off.
        if (null != sfr) {
          _sampleDataFiles[0] = sfr;
        }
        else {
          rVal = false;
        }
      }
      catch {
        rVal = false;
      }
      if (!rVal) {
        return -1;
      }
      _simulatorActive = 1;
      return _simulatorActive;
    }

    /// <summary>
    /// Sends the wrapper calls to the native SDK again (undoes StartSimulator).
    /// </summary>
    public static void StopSimulator()
    {
      _simulatorActive = -1;
      // Clearing the token makes the next simulated connect create it again; the camera list and
      // sample data stay loaded.
      _testingCameraHandle = IntPtr.Zero;
    }

    /// <summary>
    /// -1 means native calls, and StartSimulator sets 1; the wrappers test only whether the value
    /// is negative.
    /// </summary>
    private static int _simulatorActive = -1;

    /// <summary>
    /// Reports VC_RES_OK once StartSimulator has run at least once, even if its sample file failed
    /// to load.
    /// </summary>
    public static int vc_irbonline_init_TESTING()
    {
      if (null != _cameraList) {
        return PhantomWrapper.VC_RES_OK;

      }
      return PhantomWrapper.VC_RES_NO_INIT_DONE;
    }

    public static int vc_irbonline_exit_TESTING()
    {
      if (null != _cameraList) {
        return PhantomWrapper.VC_RES_OK;

      }
      return PhantomWrapper.VC_RES_NO_INIT_DONE;
    }

    /// <summary>
    /// Random.Next(n) returns a value from 0 to n-1, so the delay stays below TimeOut ms; a TimeOut
    /// of 0 gives Next(0) = 0 and no delay. A TimeOut above int.MaxValue turns negative in the cast
    /// and Next throws, which the calling wrappers catch.
    /// </summary>
    public static int vc_irbonline_find_camera_TESTING(uint TimeOut)
    {
      int rVal = 0;
      if (null != _cameraList) {
        System.Random rndNum = new Random();
        Thread.Sleep(rndNum.Next((int)TimeOut));
        rVal = _cameraList.Count;
      }
      return rVal;
    }

    /// <summary>
    /// Returns 1, not VC_RES_OK, for an existing camera number. An unknown number throws
    /// KeyNotFoundException, and a simulator that was never started has a null _cameraList; both
    /// end in the catch with a default record and VC_RES_NO_CAMERA.
    /// </summary>
    public static int vc_irbonline_get_camera_info_TESTING(uint CamNr, out CAMERA_INFO CamInf)
    {
      int rVal = PhantomWrapper.VC_RES_NO_CAMERA;
      try {
        PhantomWrapper.CAMERA_INFO source = _cameraList[CamNr];
        CamInf = new CAMERA_INFO();
        CamInf.IPAddr = source.IPAddr;
        CamInf.Manuf = source.Manuf;
        CamInf.SerialNr = source.SerialNr;
        CamInf.Model = "TiX660".ToCharArray();
        rVal = 1;
      }
      catch {
        CamInf = new CAMERA_INFO();
      }
      return rVal;
    }

    /// <summary>
    /// The handle is the address of this static int, taken inside fixed; it serves only as a
    /// non-zero value and is never dereferenced in this class.
    /// </summary>
    private unsafe static int _testingCameraHandleFakeHandle = 0;
    private static IntPtr _testingCameraHandle = IntPtr.Zero;
    public unsafe static IntPtr vc_irbonline_connect_TESTING(string ipAddr)
    {
      if (IntPtr.Zero == _testingCameraHandle) {
        fixed (int* ptrToFakeHandle = &PhantomWrapper._testingCameraHandleFakeHandle) {
          PhantomWrapper._testingCameraHandle = new IntPtr((void*)ptrToFakeHandle);
        }
      }
      return PhantomWrapper._testingCameraHandle;
    }

    public static int vc_irbonline_disconnect_TESTING(IntPtr CamNr)
    {
      if (IntPtr.Zero != PhantomWrapper._testingCameraHandle) {
        PhantomWrapper._testingCameraHandle = IntPtr.Zero;
      }
      return PhantomWrapper.VC_RES_OK;
    }

    /// <summary>
    /// Exact matches on the two query strings return fixed replies; any other command is echoed
    /// with each ':' turned into '!', so "a:b" gives "a!b". IsConnected returns true, so
    /// VC_RES_NO_CONNECTION is never produced.
    /// </summary>
    public static int vc_irbonline_operate_command_TESTING(IntPtr CamNr, string cmd, out string answ, uint timeOut)
    {

      if (IsConnected(Thread.CurrentThread.ManagedThreadId )) {
        if (0 == cmd.CompareTo("?calibs")) {
          answ = "!calibs 1\n\r4001,233,393,0,b,S";
        }
        else if (0 == cmd.CompareTo("?calib")) {
          answ = "!calib 4001";
        }
        else {
          answ = cmd.Replace(':', '!');
        }
        return PhantomWrapper.VC_RES_OK;
      }
      answ = "";
      return PhantomWrapper.VC_RES_NO_CONNECTION;
    }

    public static int vc_irbonline_set_livemode_TESTING(IntPtr CamNr, uint LiveMode, uint SkipIR, uint SkipVIS, uint SkipRGB)
    {

      if (IsConnected(Thread.CurrentThread.ManagedThreadId)) {
        return PhantomWrapper.VC_RES_OK;
      }
      return PhantomWrapper.VC_RES_NO_CONNECTION;
    }

    public static int vc_irbonline_image_grab_TESTING(IntPtr CamNr)
    {

      if (IsConnected(Thread.CurrentThread.ManagedThreadId)) {
        return PhantomWrapper.VC_RES_OK;

      }
      return PhantomWrapper.VC_RES_NO_CONNECTION;
    }

    public static int vc_irbonline_image_grab_stop_TESTING(IntPtr CamNr)
    {

      if (IsConnected(Thread.CurrentThread.ManagedThreadId)) {
        return PhantomWrapper.VC_RES_OK;

      }
      return PhantomWrapper.VC_RES_NO_CONNECTION;
    }

    /// <summary>
    /// Offset added to every simulated IR sample, so the image drifts from frame to frame.
    /// </summary>
    private static int _breathingIncrement = 10;
    private static int _breathingValue = 0;
    /// <summary>
    /// Starts at 0 and steps by 10 until the value passes 500 (10, 20, ... 510). It then steps by
    /// -2 until it passes -500 (508 ... -502), and then by +2 up to 502 and back. After the first
    /// rise it therefore oscillates between -502 and 502 in steps of 2.
    /// </summary>
    private static int GetBreathingValue()
    {
      if (_breathingValue > 500) {
        _breathingIncrement = -2;
      }
      if (_breathingValue < -500) {
        _breathingIncrement = 2;
      }
      _breathingValue += _breathingIncrement;

      return _breathingValue;
    }

    /// <summary>
    /// Builds one simulated 16-bit frame. The sample header is duplicated so that the caller's copy
    /// is independent of the sample record, and each sample plus the current breathing value is
    /// written little-endian, low byte first. Requires StartSimulator to have loaded entry 0.
    /// </summary>
    public static int vc_irbonline_image_grab_latest_ir_TESTING(IntPtr CamNr, ref byte[] ImgDataInBytes, ref VC_IRB_IRDATA_HEADER IRDataHeader, bool OnlyNew)
    {
      int res = -1;

      var before = DateTime.Now;
      var desiredFramePeriodInMS = 16u;   // 60 Hz
      res = 0;
      IRDataHeader = _sampleDataFiles[0].IrHeader.Duplicate();

      ushort[] raw16Data = _sampleDataFiles[0].IrDataArray;
      // Two bytes per sample: 307200 samples need 614400 bytes.
      int irDataLenInBytes = raw16Data.Length * Marshal.SizeOf(typeof(UInt16));
      // A null array or one of a different length is replaced, so a caller that passes back the
      // previous frame's array avoids a new allocation on each frame.
      if ((null == ImgDataInBytes) || (ImgDataInBytes.Length != irDataLenInBytes)) {
        ImgDataInBytes = new byte[irDataLenInBytes];
      }

      int breathingValue = GetBreathingValue();

      var addThis = 0;
      for (int i = 0; i < raw16Data.Length; i++) {
        // The sum is an int, and the ushort cast keeps its low 16 bits, so 65530 + 10 becomes 4
        // and 3 - 500 becomes 65039.
        UInt16 inVal = (UInt16)(raw16Data[i] + breathingValue);
        ImgDataInBytes[addThis++] = (byte)(inVal & 0xFF);
        ImgDataInBytes[addThis++] = (byte)(inVal >> 8);
      }

      var after = DateTime.Now;
      var ellapsedInMS = after - before;
      var delayInMS = (int)(desiredFramePeriodInMS - ellapsedInMS.TotalMilliseconds);
      if (delayInMS > 20) {
        Thread.Sleep(delayInMS / 8);
      }
      return res;
    }

    /// <summary>
    /// Holds one IRB file read fully into memory: IR header and samples, visible header and RGB
    /// bytes, and the block lengths read from the file.
    /// </summary>
    private class SampleDataFileRecord
    {
      private PhantomWrapper.VC_IRB_IRDATA_HEADER_v2 _irHeader;
      private PhantomWrapper.VC_IRB_VIS_HEADER _visHeader;

      private ushort[] _irDataArray;
      private byte[] _visDataArray;
      private UInt32 _lenIRPreview;
      private UInt32 _lenIR;
      private UInt32 _lenVIS;
      private UInt32 _lenAudio;
      private UInt32 _lenDefinitions;
      private UInt32 _irFrameCount;
      private string _filename = string.Empty;

      /// <summary>
      /// Returns null if the lengths cannot be read or the file holds no IR frame, or if any step
      /// throws. The later steps' results are overwritten, so their error codes still produce a
      /// record.
      /// </summary>
      public static SampleDataFileRecord Initialize(string filename)
      {
        var rVal = new SampleDataFileRecord();
        var result = PhantomWrapper.VC_RES_FILE_OPEN_ERROR;
        try {
          // _lenVIS sets how many RGB bytes the visible read copies, and a zero _lenIR marks a
          // file without IR data.
          result = IRBW_vc3_irb_get_data_length ( filename, ref rVal._lenIRPreview, ref rVal._lenIR, ref rVal._lenVIS, ref rVal._lenAudio, ref rVal._lenDefinitions, ref rVal._irFrameCount);
          if (result != PhantomWrapper.VC_RES_OK || 0 == rVal._lenIR) {
            // no such file, or no IR frame in it
            return null;
          }
          result = IRBW_vc_irb_get_irdata16(filename, out rVal._irHeader, out rVal._irDataArray, rVal._lenIR);
          result = IRBW_vc_irb_get_vis(filename, out rVal._visHeader, out rVal._visDataArray, rVal._lenVIS);
          rVal._filename = filename;
          result = PhantomWrapper.VC_RES_OK;
        }
        catch {

        }
        if (result != PhantomWrapper.VC_RES_OK) {
          return null;
        }
        return rVal;
      }

      public PhantomWrapper.VC_IRB_IRDATA_HEADER_v2 IrHeader {
        get {
          return _irHeader;
        }
      }

      public PhantomWrapper.VC_IRB_VIS_HEADER VisHeader {
        get {
          return _visHeader;
        }
        set {
          _visHeader = value;
        }
      }

      public ushort[] IrDataArray {
        get {
          return _irDataArray;
        }
      }

      public byte[] VisDataArray {
        get {
          return _visDataArray;
        }
      }
    }

    /// <summary>
    /// Returns the record's own header and array, the same instance on every call, so a caller that
    /// writes into the array changes later simulated frames. It then sleeps two thirds of what is
    /// left of a 16 ms period: 1 ms spent leaves 15, and 15 * 2 / 3 = 10 ms.
    /// </summary>
    public static int vc_irbonline_image_grab_latest_vis_TESTING(IntPtr CamNr, out byte[] ImgData_InRGBBytes, out VC_IRB_VIS_HEADER VISHeader, bool OnlyNew)
    {
      var before = DateTime.Now;
      var desiredFramePeriodInMS = 16u;   // 60 Hz

      int rVal = -1;

      rVal = PhantomWrapper.VC_RES_OK;
      VISHeader = _sampleDataFiles[0].VisHeader;
      ImgData_InRGBBytes = _sampleDataFiles[0].VisDataArray;

      var after = DateTime.Now;
      var ellapsedInMS = after - before;
      var delayInMS = (int)(desiredFramePeriodInMS - ellapsedInMS.TotalMilliseconds);
      if (delayInMS > 0) {
        Thread.Sleep(delayInMS * 2 / 3);
      }
      return rVal;
    }
    /// <summary>
    /// Returns an all-zero RGB buffer of 3 * width * height bytes, sized from the sample's visible
    /// header; 640x480 gives 921600 bytes.
    /// </summary>
    public static int vc_irbonline_image_grab_latest_rgb_TESTING(IntPtr CamNr, out byte[] ImgData_InRGBBytes, out UInt32 imgWidth_Param, out UInt32 imgHeight_Param, bool OnlyNew)
    {
      int rVal = -1;
      try {
        PhantomWrapper.VC_IRB_VIS_HEADER visHeader = _sampleDataFiles[0].VisHeader;
        ImgData_InRGBBytes = new byte[3 * visHeader.visWidth * visHeader.visHeight];

        imgWidth_Param = visHeader.visWidth;
        imgHeight_Param = visHeader.visHeight;
      }
      catch (System.Exception) {
        rVal = PhantomWrapper.VC_RES_FILE_READ_ERROR;
        ImgData_InRGBBytes = null;

        imgWidth_Param = 0;
        imgHeight_Param = 0;
      }
      return rVal;
    }

    private static bool IsConnected(int threadID)
    {
      return true;
    }
    #endregion

    #region wrapper for vc functions

    /// <summary>
    /// Calls the library directly, without _cmdControl and without checking _simulatorActive, as do
    /// the other IRBW file and temperature wrappers. Any exception, including a missing library,
    /// becomes VC_RES_FILE_READ_ERROR.
    /// </summary>
    public static int IRBW_vc3_irb_get_data_length(string Filename, ref UInt32 lenIRPreview, ref UInt32 lenIR, ref UInt32 lenVIS, ref UInt32 lenAudio, ref UInt32 lenDefinitions, ref UInt32 irPixelCount)
    {
      int rVal = -1;
      try {
        rVal = INTERNAL_vc3_irb_get_data_length(Filename, ref lenIRPreview, ref lenIR, ref lenVIS, ref lenAudio, ref lenDefinitions, ref irPixelCount);
      }
      catch {
        rVal = PhantomWrapper.VC_RES_FILE_READ_ERROR;
      }
      return rVal;
    }

    /// <summary>
    /// Lets the native reader fill a fresh header buffer and return a pointer to the samples,
    /// copies width * height samples into a managed array, and hands the pointer back through
    /// vc_release_image. Once those steps complete the native return code is overwritten with
    /// VC_RES_OK; an exception yields VC_RES_FILE_READ_ERROR, a default header and null data.
    /// </summary>
    public static unsafe int IRBW_vc_irb_get_irdata16(string filename, out VC_IRB_IRDATA_HEADER_v2 IRHeader, out ushort[] IRData16, UInt32 IRData16Len)
    {
      int rVal = -1;
      try {
        ushort[] resultArray = null;
        IntPtr IRHeaderPtr;
        PhantomWrapper.GetDataBuffer(Marshal.SizeOf(typeof(VC_IRB_IRDATA_HEADER_v2)), out IRHeaderPtr);
        IntPtr retVal = new IntPtr(0);
        rVal = PhantomWrapper.INTERNAL_vc3_irb_get_irdata16(filename, IRHeaderPtr, ref retVal);
        IRHeader = (VC_IRB_IRDATA_HEADER_v2)PhantomWrapper.ConvertBufferToObject(ref IRHeaderPtr, typeof(VC_IRB_IRDATA_HEADER_v2), false);
        int nrOfPixels = IRHeader.ImgHeight * IRHeader.ImgWidth;
        // Width and height from the converted header decide how many samples are read: 640x480
        // gives 307200 values.
        resultArray = PhantomWrapper.ConvertBufferToU16Array(ref retVal, nrOfPixels);
        PhantomWrapper.vc_release_image(retVal);
        IRData16 = resultArray;
        rVal = PhantomWrapper.VC_RES_OK;
      }
      catch (System.Exception) {
        rVal = PhantomWrapper.VC_RES_FILE_READ_ERROR;
        IRHeader = new VC_IRB_IRDATA_HEADER_v2();
        IRData16 = null;
      }
      return rVal;
    }

    /// <summary>
    /// The caller chooses the buffer size; a length of 0 makes &amp;resultArray[0] throw, which
    /// ends in VC_RES_FILE_READ_ERROR. The header buffer is freed during conversion (true).
    /// </summary>
    public static unsafe int IRBW_vc_irb_get_irpreview(string filename, out VC_IRB_IRPREVIEW_HEADER IRPrevHeader, out byte[] IRPrevData, UInt32 IRPrevDataLen)
    {
      int rVal = -1;
      try {
        byte[] resultArray = new byte[IRPrevDataLen];
        IntPtr IRHeaderPtr;
        PhantomWrapper.GetDataBuffer(Marshal.SizeOf(typeof(VC_IRB_IRPREVIEW_HEADER)), out IRHeaderPtr);
        fixed (byte* dataOutPtr = &resultArray[0])
        {
          IntPtr actualResult = new IntPtr((void*)dataOutPtr);
          rVal = PhantomWrapper.INTERNAL_vc_irb_get_irpreview(filename, IRHeaderPtr, actualResult, IRPrevDataLen);
        }
        IRPrevData = resultArray;
        IRPrevHeader = (VC_IRB_IRPREVIEW_HEADER)PhantomWrapper.ConvertBufferToObject(ref IRHeaderPtr, typeof(VC_IRB_IRPREVIEW_HEADER), true);
        rVal = PhantomWrapper.VC_RES_OK;
      }
      catch {
        rVal = PhantomWrapper.VC_RES_FILE_READ_ERROR;
        IRPrevHeader = new VC_IRB_IRPREVIEW_HEADER();
        IRPrevData = null;
      }
      return rVal;
    }

    /// <summary>
    /// Copies exactly visRGBDataLen bytes from the native RGB pointer, so the length must not
    /// exceed the image; SampleDataFileRecord passes the lenVIS value from vc_irb_get_data_length.
    /// </summary>
    public static int IRBW_vc_irb_get_vis(string filename, out VC_IRB_VIS_HEADER visHeader, out byte[] visRGBData, UInt32 visRGBDataLen)
    {
      int rVal = -1;
      try {
        byte[] resultArray = new byte[visRGBDataLen];
        IntPtr headerPtr;
        PhantomWrapper.GetDataBuffer(Marshal.SizeOf(typeof(VC_IRB_VIS_HEADER)), out headerPtr);
        IntPtr VISBuffer = new IntPtr(0);
        rVal = PhantomWrapper.INTERNAL_vc_irb_get_vis(filename, headerPtr, ref VISBuffer);
        Marshal.Copy(VISBuffer, resultArray, 0, (int)visRGBDataLen);
        visRGBData = resultArray;
        PhantomWrapper.vc_release_image(VISBuffer);
        visHeader = (VC_IRB_VIS_HEADER)PhantomWrapper.ConvertBufferToObject(ref headerPtr, typeof(VC_IRB_VIS_HEADER), true);
        rVal = PhantomWrapper.VC_RES_OK;
      }
      catch {
        rVal = PhantomWrapper.VC_RES_FILE_READ_ERROR;
        visHeader = new VC_IRB_VIS_HEADER();
        visRGBData = null;
      }
      return rVal;
    }


    #region structure VC_IRB_VIS_HEADER

    /// <summary>
    /// Five 32-bit fields at Pack 1 make 20 bytes, the size requested from GetDataBuffer whenever a
    /// visible header is read.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    [Serializable]
    public struct VC_IRB_VIS_HEADER
    {
      public UInt32 length;
      public UInt32 version;
      public UInt32 pixelFmt;
      public UInt32 visWidth;
      public UInt32 visHeight;

      public override string ToString()
      {
        StringBuilder rVal = new StringBuilder();
        rVal.AppendLine("length: " + this.length.ToString());
        rVal.AppendLine("version: " + this.version.ToString());
        rVal.AppendLine("pixelFmt: " + this.pixelFmt.ToString());
        rVal.AppendLine("visWidth: " + this.visWidth.ToString());
        rVal.AppendLine("visHeight: " + this.visHeight.ToString());
        return rVal.ToString();
      }
    }

    #endregion

    /// <summary>
    /// Has no try block, so an audioDataLen of 0 makes &amp;resultArray[0] throw to the caller. The
    /// native return code is not passed on; the method returns 0 once the header is converted.
    /// </summary>
    public unsafe static int vc_irb_get_audio_data(string fileName, out VC_IRB_WAVE_FMT_HDR audioHeader, out byte[] audioData, uint audioDataLen)
    {
      byte[] resultArray = new byte[audioDataLen];
      IntPtr audioHeaderPtr;
      PhantomWrapper.GetDataBuffer(Marshal.SizeOf(typeof(VC_IRB_WAVE_FMT_HDR)), out audioHeaderPtr);
      fixed (byte* dataInPtr = &resultArray[0])
      {
        IntPtr audioDataPtr = new IntPtr((void*)dataInPtr);
        INTERNAL_vc_irb_get_audio_data(fileName, audioHeaderPtr, audioDataPtr, audioDataLen);
      }
      audioData = resultArray;
      audioHeader = (VC_IRB_WAVE_FMT_HDR)PhantomWrapper.ConvertBufferToObject(ref audioHeaderPtr, typeof(VC_IRB_WAVE_FMT_HDR), false);
      return 0;
    }

    #region structure VC_IRB_WAVE_FMT_HDR

    /// <summary>
    /// Pack 1 without padding: 4 + 4 + 8 + 8 + 8 + 2 + 2 + 4 + 4 + 2 + 2 = 48 bytes. The fields are
    /// private and have no accessors.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    [Serializable]
    public struct VC_IRB_WAVE_FMT_HDR
    {
      UInt32 length;
      UInt32 version;

      [MarshalAs(UnmanagedType.ByValArray, SizeConst = 2)]
      UInt32[] Reserved0;

      // TIFF-6.0 Wave common part (RIFF)

      Int64 chunkType;
      Int64 chunkSize;
      UInt16 waveFormat;
      UInt16 channels;
      Int32 samplesPerSecond;
      Int32 bytesPerSecond;
      UInt16 blockAlign;
      UInt16 bitsPerSample;
    }

    #endregion

    /// <summary>
    /// Opens the sequence, converts the first frame the same way IRBW_vc_irb_get_irdata16 does, and
    /// returns the handle the native side wrote into sequHandle; NextIRID is updated in place for
    /// the first getnext call. An exception returns IntPtr.Zero with a default header and null
    /// data.
    /// </summary>
    public unsafe static IntPtr IRBW_vc_irb_sequence_open(string filename, out VC_IRB_IRDATA_HEADER_v2 IRHeader, out ushort[] IRData16, uint IRData16Len, ref IntPtr NextIRID)
    {
      IntPtr sequHandle = IntPtr.Zero;
      try {
        ushort[] resultArray = null;
        IntPtr IRHeaderPtr;
        PhantomWrapper.GetDataBuffer(Marshal.SizeOf(typeof(VC_IRB_IRDATA_HEADER_v2)), out IRHeaderPtr);
        IntPtr retVal = new IntPtr(0);
        INTERNAL_vc_irb_sequence_open(filename, IRHeaderPtr, ref retVal, ref NextIRID, ref sequHandle);
        IRHeader = (VC_IRB_IRDATA_HEADER_v2)PhantomWrapper.ConvertBufferToObject(ref IRHeaderPtr, typeof(VC_IRB_IRDATA_HEADER_v2), false);
        int nrOfPixels = IRHeader.ImgHeight * IRHeader.ImgWidth;
        resultArray = PhantomWrapper.ConvertBufferToU16Array(ref retVal, nrOfPixels);
        PhantomWrapper.vc_release_image(retVal);
        IRData16 = resultArray;
      }
      catch (System.Exception) {
        sequHandle = IntPtr.Zero;
        IRHeader = new VC_IRB_IRDATA_HEADER_v2();
        IRData16 = null;
      }
      return sequHandle;
    }

    /// <summary>
    /// Reads one further frame. VC_RES_SEQUENCE_NO_DATA_AVAILABLE is passed through with a default
    /// header and null data, which marks the end of a sequence; any other native result is
    /// converted and reported as VC_RES_OK. A reading loop stops at that code and then calls
    /// IRBW_vc_irb_sequence_close.
    /// </summary>
    public unsafe static int IRBW_vc_irb_sequence_getnext_irdata(IntPtr SequHandle, out VC_IRB_IRDATA_HEADER_v2 IRHeader, out ushort[] IRData16, uint IRData16Len, ref IntPtr NextIRID)
    {
      int rVal = -1;
      IRData16 = null;
      try {
        ushort[] resultArray = null;
        IntPtr IRHeaderPtr;
        PhantomWrapper.GetDataBuffer(Marshal.SizeOf(typeof(VC_IRB_IRDATA_HEADER_v2)), out IRHeaderPtr);
        IntPtr retVal = new IntPtr(0);
        rVal = INTERNAL_vc_irb_sequence_getnext_irdata(SequHandle, IRHeaderPtr, ref retVal, ref NextIRID);
        if (VC_RES_SEQUENCE_NO_DATA_AVAILABLE != rVal) {
          IRHeader = (VC_IRB_IRDATA_HEADER_v2)PhantomWrapper.ConvertBufferToObject(ref IRHeaderPtr, typeof(VC_IRB_IRDATA_HEADER_v2), true);
          int nrOfPixels = IRHeader.ImgHeight * IRHeader.ImgWidth;
          resultArray = PhantomWrapper.ConvertBufferToU16Array(ref retVal, nrOfPixels);
          PhantomWrapper.vc_release_image(retVal);
          IRData16 = resultArray;
          rVal = PhantomWrapper.VC_RES_OK;
        }
        else {
          IRHeader = new VC_IRB_IRDATA_HEADER_v2();
        }
      }
      catch (System.Exception) {
        rVal = PhantomWrapper.VC_RES_FILE_READ_ERROR;
        IRHeader = new VC_IRB_IRDATA_HEADER_v2();
        IRData16 = null;
      }
      return rVal;
    }

    /// <summary>
    /// Passes the native result through; exceptions are not caught here.
    /// </summary>
    public static int IRBW_vc_irb_sequence_close(IntPtr SequHandle)
    {
      return INTERNAL_vc_irb_sequence_close(SequHandle);
    }

    /// <summary>
    /// The native function writes the audio into a temp file created by Path.GetTempFileName. On
    /// VC_RES_OK the file's bytes are read into waveFileData and the file is deleted in finally,
    /// even if reading fails, in which case waveFileData stays null.
    /// </summary>
    public static int vc_irb_get_audio_wavefile(string filenameIrb, out byte[] waveFileData)
    {
      string tempFileName = System.IO.Path.GetTempFileName();
      waveFileData = null;
      int rVal = (int)INTERNAL_vc_irb_get_audio_wavefile(filenameIrb, tempFileName);
      if (PhantomWrapper.VC_RES_OK == rVal) {
        try {
          waveFileData = System.IO.File.ReadAllBytes(tempFileName);
        }
        catch {
        }
        finally {
          System.IO.File.Delete(tempFileName);
        }
      }
      return rVal;
    }

    /// <summary>
    /// Lets the native side fill definitionsLen bytes, then builds the string from the start of
    /// that buffer up to its first zero byte and returns VC_RES_OK. A length of 0 makes
    /// &amp;resultArray[0] throw and yields VC_RES_FILE_READ_ERROR with an empty string.
    /// </summary>
    public static unsafe int IRBW_vc_irb_get_definitions(string filename, out string definitions, uint definitionsLen)
    {
      int rVal = -1;
      try {
        sbyte[] resultArray = new sbyte[definitionsLen];
        fixed (sbyte* dataPtr = &resultArray[0])
        {
          IntPtr definitionsDataPtr = new IntPtr((void*)dataPtr);
          rVal = INTERNAL_vc_irb_get_definitions(filename, definitionsDataPtr, definitionsLen);
          definitions = new string(dataPtr);
        }
        rVal = PhantomWrapper.VC_RES_OK;
      }
      catch (System.Exception) {
        rVal = PhantomWrapper.VC_RES_FILE_READ_ERROR;
        definitions = String.Empty;
      }
      return rVal;
    }

    /// <summary>
    /// Marshals the boxed struct behind the interface, v1 or v2 with its own size, into a new
    /// unmanaged buffer and passes that to the native init, wrapping the raw handle in an IntPtr.
    /// IntPtr.Zero comes back when any step throws.
    /// </summary>
    public static unsafe IntPtr IRBW_vc_tempalg_init(ref VC_IRB_IRDATA_HEADER headerParam)
    {
      IntPtr rVal = IntPtr.Zero;
      try {
        Object header = headerParam.InternalStructure;
        void* taHandle = INTERNAL_vc_tempalg_init(PhantomWrapper.ConvertObjectToBuffer(ref header));
        rVal = new IntPtr(taHandle);
      }
      catch {
      }
      return rVal;
    }

    public static int IRBW_vc_tempalg_close_handle(IntPtr ta)
    {
      try {
        return INTERNAL_vc_tempalg_close_handle(ta);
      }
      catch {
        return PhantomWrapper.VC_RES_RE_CALCULATION_ERROR;
      }
    }

    /// <summary>
    /// The native side writes both results into locals whose addresses are passed in, and any
    /// non-zero range flag becomes true. When an exception occurs, the ref arguments are left
    /// unchanged and VC_RES_RE_CALCULATION_ERROR is returned.
    /// </summary>
    public static unsafe int IRBW_vc_tempalg_gettemp_frompixel(IntPtr ta, int Pixel, ref bool withinCalRangeParam, ref double pixelTemperature)
    {
      int rVal;
      try {
        int withinCalRange = 0xBEEF;
        double temperature = -273.15;
        IntPtr withinCalRangePtr = new IntPtr((void*)&withinCalRange);
        IntPtr temperaturePtr = new IntPtr((void*)&temperature);
        rVal = INTERNAL_vc_tempalg_gettemp_frompixel(ta, Pixel, withinCalRangePtr, temperaturePtr);
        withinCalRangeParam = (withinCalRange != 0);
        pixelTemperature = temperature;
      }
      catch {
        rVal = PhantomWrapper.VC_RES_RE_CALCULATION_ERROR;
      }
      return rVal;
    }

    /// <summary>
    /// Pins the sample array and a float array of the same length, lets the native side write one
    /// temperature per sample, and copies the result into FTemps. An empty Pixel16 makes
    /// &amp;Pixel16[0] throw, giving null FTemps and VC_RES_RE_CALCULATION_ERROR. Pixel16 is passed
    /// by ref but not reassigned.
    /// </summary>
    public static unsafe int IRBW_vc_tempalg_gettemps_fromimage(IntPtr ta, ref ushort[] Pixel16, out float[] FTemps)
    {
      int rVal;
      try {
        float[] temperatures = new float[Pixel16.Length];
        fixed (void* pixelPtr = &Pixel16[0])
        {
          fixed (void* temperaturesPtr = &temperatures[0])
          {
            IntPtr pixelDataPtr = new IntPtr(pixelPtr);
            IntPtr temperatureDataPtr = new IntPtr(temperaturesPtr);
            rVal = INTERNAL_vc_tempalg_gettemps_fromimage(ta, pixelDataPtr, temperatureDataPtr);
          }
        }
        FTemps = new float[temperatures.Length];
        for (int i = 0; i < temperatures.Length; i++) {
          FTemps[i] = temperatures[i];
        }
      }
      catch {
        FTemps = null;
        rVal = PhantomWrapper.VC_RES_RE_CALCULATION_ERROR;
      }
      return rVal;
    }

    /// <summary>
    /// The pixel value is written into a local and then copied to Pixel; after an exception Pixel
    /// keeps its old value.
    /// </summary>
    public static unsafe int IRBW_vc_tempalg_getpixel_fromtemp(IntPtr ta, double Temp, ref int Pixel)
    {
      int rVal;
      try {
        int pixelValue = 0;
        IntPtr pixelValuePtr = new IntPtr((void*)&pixelValue);
        rVal = INTERNAL_vc_tempalg_getpixel_fromtemp(ta, Temp, pixelValuePtr);
        Pixel = pixelValue;
      }
      catch {
        rVal = PhantomWrapper.VC_RES_RE_CALCULATION_ERROR;
      }
      return rVal;
    }

    #region structure VC_IRB_IRPREVIEW_HEADER

    /// <summary>
    /// Same 20-byte, Pack 1 shape as VC_IRB_VIS_HEADER; IRBW_vc_irb_get_irpreview reads it from its
    /// header buffer.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    [Serializable]
    public struct VC_IRB_IRPREVIEW_HEADER
    {
      UInt32 length;
      UInt32 version;
      UInt32 pixelFmt;
      UInt32 prvWidth;
      UInt32 prvHeight;

      public override string ToString()
      {
        StringBuilder rVal = new StringBuilder();
        rVal.AppendLine("length: " + this.length.ToString());
        rVal.AppendLine("version: " + this.version.ToString());
        rVal.AppendLine("pixelFmt: " + this.pixelFmt.ToString());
        rVal.AppendLine("prvWidth: " + this.prvWidth.ToString());
        rVal.AppendLine("prvHeight: " + this.prvHeight.ToString());
        return rVal.ToString();
      }
    }

    #endregion



    /// <summary>
    /// Lets code handle the v1 and v2 header layouts alike. InternalStructure gives the boxed
    /// struct for marshalling, so its runtime type decides the unmanaged size; v1 answers 0 for
    /// FrameId, TimeStamp and TrigStamp.
    /// </summary>
    public interface VC_IRB_IRDATA_HEADER
    {
      object InternalStructure { get; }

      PhantomWrapper.VC_IRB_IRDATA_HEADER Duplicate();
      string ToString();

      string CameraName { get; }

      string LensName { get; }

      string LensSpec { get; }

      string LensSerialNumber { get; }

      Selmetra.Thermography.IRAccess.ProtocolBuffers.THERMAL_IMAGE_DATE_TIME Timestamp { get; }

      uint Length { get; }

      uint Version { get; }

      ushort Crc16 { get; }

      byte[] Reserved0 { get; }

      ushort Compression { get; }

      ushort ImgWidth { get; set; }

      ushort ImgHeight { get; set; }

      ushort Reserved1 { get; }

      float Emissivity { get; set; }

      float ObjDistance { get; }

      float AmbTemp { get; set; }

      float AbsoConst { get; }

      float PathTemp { get; }

      float TauP { get; set; }

      float Lambda { get; }

      ushort NrTemps { get; }

      float[] TempVals { get; }

      float[] Camtemps { get; }

      float Tmin { get; }

      float Tmax { get; }

      char[] Camera_name { get; }

      char[] Reserved2 { get; }

      char[] Lens_name { get; }

      char[] Lens_spec { get; }

      char[] Lens_sn { get; }

      float Hfov { get; }

      float Vfov { get; }

      char[] Calib_ver { get; }

      char Smooth { get; }

      char Microscan { get; }

      float Level { get; }

      float Span { get; }

      double ImgTime { get; }

      uint ImgMilliTime { get; }

      char[] ImageComment { get; }

      float Zoom_hor { get; }

      float Zoom_vert { get; }

      byte Palette { get; set; }
      
      uint FrameId { get; set; }
      
      ulong TimeStamp { get; }
      
      ulong TrigStamp { get; }
    }

    #region structure VC_IRB_IRDATA_HEADER version 2

    /// <summary>
    /// Pack 4 layout read from native IR headers. Compared with VC_IRB_IRDATA_HEADER_v1, it adds
    /// frameId, timeStamp and trigStamp after palette and shrinks the trailing reserved block from
    /// 35 to 15 bytes. Each char of the by-value arrays marshals as one byte under the default ANSI
    /// character set.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 4)]
    [Serializable]
    public struct VC_IRB_IRDATA_HEADER_v2 : VC_IRB_IRDATA_HEADER
    {
      UInt32 length;
      UInt32 version;
      UInt16 crc16;

      [MarshalAs(UnmanagedType.ByValArray, SizeConst = 22)]
      byte[] reserved0;

      // Geometrical parameters

      UInt16 compression;
      UInt16 imgWidth;
      UInt16 imgHeight;
      UInt16 reserved1;

      // Radiometric parameters

      float emissivity;
      float objDistance;
      float ambTemp;
      float absoConst;
      float pathTemp;
      float tauP;

      // Temperature calibration parameters

      float lambda;
      UInt16 nrTemps;

      [MarshalAs(UnmanagedType.ByValArray, SizeConst = 270)]
      float[] tempVals;

      [MarshalAs(UnmanagedType.ByValArray, SizeConst = 6)]
      float[] camtemps;

      float tmin;
      float tmax;
      
      [MarshalAs(UnmanagedType.ByValArray, SizeConst = 22)]
      char[] camera_name;

      [MarshalAs(UnmanagedType.ByValArray, SizeConst = 2)]
      char[] reserved2;

      [MarshalAs(UnmanagedType.ByValArray, SizeConst = 32)]
      char[] lens_name;

      [MarshalAs(UnmanagedType.ByValArray, SizeConst = 32)]
      char[] lens_spec;

      [MarshalAs(UnmanagedType.ByValArray, SizeConst = 16)]
      char[] lens_sn;

      float hfov;
      float vfov;

      [MarshalAs(UnmanagedType.ByValArray, SizeConst = 4)]
      char[] calib_ver;
      
      char smooth;
      char microscan;

      // Presentation parameters

      float level;
      float span;

      double imgTime;
      UInt32 imgMilliTime;

      [MarshalAs(UnmanagedType.ByValArray, SizeConst = 80)]
      char[] imageComment;
      
      float zoom_hor;
      float zoom_vert;
      
      byte palette;

      UInt32 frameId;
      UInt64 timeStamp;
      UInt64 trigStamp;

      [MarshalAs(UnmanagedType.ByValArray, SizeConst = 15)]
      public byte[] reserved3;


      /// <summary>
      /// Boxes a copy, so setting properties on the returned object does not change this struct.
      /// </summary>
      public object InternalStructure { get { return this; } }

      /// <summary>
      /// extension in the .net ffw space to have a duplicate operation
      /// </summary>
      /// <returns></returns>
      public PhantomWrapper.VC_IRB_IRDATA_HEADER Duplicate()
      {
        // A plain struct copy would share the by-value arrays with this header; the round trip
        // through unmanaged memory creates new arrays, and the temporary buffer is freed during
        // conversion (true).
        Object header = this;
        IntPtr headerBuffer = PhantomWrapper.ConvertObjectToBuffer(ref header);
        return PhantomWrapper.ConvertBufferToObject(ref headerBuffer, typeof(PhantomWrapper.VC_IRB_IRDATA_HEADER_v2), true) as VC_IRB_IRDATA_HEADER;
      }

      /// <summary>
      /// displays the entire header in a human readable form
      /// </summary>
      /// <returns>stringbuilded representation of the header elements</returns>
      public override string ToString()
      {
        // The fixed-size text fields are printed only when their first char is non-zero, and then
        // with all their chars, including any trailing zero chars.
        StringBuilder rVal = new StringBuilder();
        rVal.AppendLine("length: " + Length.ToString());
        rVal.AppendLine("version: " + Version.ToString());
        rVal.AppendLine("crc16: " + Crc16.ToString());
        rVal.AppendLine("Geometrical parameters");
        rVal.AppendLine("\tcompression: " + Compression.ToString());
        rVal.AppendLine("\timgWidth: " + ImgWidth.ToString());
        rVal.AppendLine("\timgHeight: " + ImgHeight.ToString());
        rVal.AppendLine("Radiometric parameters");
        rVal.AppendLine("\temissivity: " + Emissivity.ToString());
        rVal.AppendLine("\tobjDistance: " + ObjDistance.ToString());
        rVal.AppendLine("\tambTemp: " + AmbTemp.ToString());
        rVal.AppendLine("\tabsoConst: " + AbsoConst.ToString());
        rVal.AppendLine("\tpathTemp: " + PathTemp.ToString());
        rVal.AppendLine("\ttauP: " + TauP.ToString());
        rVal.AppendLine("Temperature calibration parameters");
        rVal.AppendLine("\tlambda: " + Lambda.ToString());
        rVal.AppendLine("\tNrTemps: " + NrTemps.ToString());
        rVal.AppendLine("tmin: " + Tmin.ToString());
        rVal.AppendLine("tmax: " + Tmax.ToString());
        if (0 != Camera_name[0]) {
          rVal.AppendLine("camera_name: " + new string(Camera_name));
        }
        if (0 != Lens_name[0]) {
          rVal.AppendLine("lens_name: " + new string(Lens_name));
        }
        if (0 != Lens_spec[0]) {
          rVal.AppendLine("lens_spec: " + new string(Lens_spec));
        }
        if (0 != Lens_sn[0]) {
          rVal.AppendLine("lens_sn: " + new string(Lens_sn));
        }
        rVal.AppendLine("hfov: " + Hfov.ToString());
        rVal.AppendLine("vfov: " + Vfov.ToString());
        if (0 != Calib_ver[0]) {
          rVal.AppendLine("calib_ver: " + new string(Calib_ver));
        }
        rVal.AppendLine("smooth: " + Smooth.ToString());
        rVal.AppendLine("microscan: " + Microscan.ToString());
        rVal.AppendLine("Presentation parameters");
        rVal.AppendLine("level: " + Level.ToString());
        rVal.AppendLine("span: " + Span.ToString());
        rVal.AppendLine("imgMilliTime: " + ImgMilliTime.ToString());
        if (0 != ImageComment[0]) {
          rVal.AppendLine("imageComment: " + new string(ImageComment));
        }
        rVal.AppendLine("zoom_hor: " + Zoom_hor.ToString());
        rVal.AppendLine("zoom_vert: " + Zoom_vert.ToString());
        rVal.AppendLine("palette: " + Palette.ToString());

        return rVal.ToString();
      }

      /// <summary>
      /// Skips every zero char rather than stopping at the first: {'A','\0','B'} gives "AB", where
      /// MakeString would give "A". The three lens getters below work the same way.
      /// </summary>
      public string CameraName
      {
        get {
          StringBuilder rVal = new StringBuilder();
          for (int i = 0; i < Camera_name.Length; i++) {
            if (Camera_name[i] != 0) {
              rVal.Append(Camera_name[i]);
            }
          }
          return rVal.ToString();
        }
      }

      public string LensName
      {
        get {
          StringBuilder rVal = new StringBuilder();
          for (int i = 0; i < Lens_name.Length; i++) {
            if (Lens_name[i] != 0) {
              rVal.Append(Lens_name[i]);
            }
          }
          return rVal.ToString();
        }
      }

      public string LensSpec
      {
        get {
          StringBuilder rVal = new StringBuilder();
          for (int i = 0; i < Lens_spec.Length; i++) {
            if (Lens_spec[i] != 0) {
              rVal.Append(Lens_spec[i]);
            }
          }
          return rVal.ToString();
        }
      }

      public string LensSerialNumber
      {
        get {
          StringBuilder rVal = new StringBuilder();
          for (int i = 0; i < Lens_sn.Length; i++) {
            if (Lens_sn[i] != 0) {
              rVal.Append(Lens_sn[i]);
            }
          }
          return rVal.ToString();
        }
      }

      /// <summary>
      /// convert ImgTime (double) + ImgMilliTime (UInt32) to THERMAL_IMAGE_DATE_TIME format
      /// </summary>
      /// <returns>THERMAL_IMAGE_DATE_TIME format</returns>
      public THERMAL_IMAGE_DATE_TIME Timestamp
      {
        // ImgTime counts days from the origin below, and its fractional part is the time of day:
        // 2.25 gives 2 days plus 0.25 * 86400000 = 21600000 ms, i.e. 06:00. ImgMilliTime is then
        // added to the milliseconds of the day, so 06:00 with an ImgMilliTime of 123 gives
        // 21600123; the sum is not carried into the date.
        get {
          THERMAL_IMAGE_DATE_TIME rVal = new THERMAL_IMAGE_DATE_TIME();

          double d_timestamp = ImgTime;
          DateTime Orig = new DateTime(1899, 12, 30);   // 31.12.1899 is wrong, according to Irbformat.pdf
          DateTime D1 = Orig.AddDays((int)d_timestamp);
          d_timestamp = d_timestamp - (int)d_timestamp;   // keep only what is behind the comma
          d_timestamp = d_timestamp * 24 * 60 * 60 * 1000;   // conversion in thousandth second
          DateTime D2 = D1.AddMilliseconds(d_timestamp);

          rVal.year4Digits = D2.Year;
          rVal.month = D2.Month;
          rVal.day = D2.Day;
          rVal.millisecondsSinceStartOfTheDay = (int)D2.TimeOfDay.TotalMilliseconds + (int)ImgMilliTime;
          return rVal;
        }
      }

      #region internal structure access

      public uint Length { get { return length; } }
      public uint Version { get { return version; } }
      public ushort Crc16 { get { return crc16; } }
      public byte[] Reserved0 { get { return reserved0; } }
      public ushort Compression { get { return compression; } }
      /// <summary>
      /// The setters write into whatever copy they are called on: through a VC_IRB_IRDATA_HEADER
      /// reference they change the boxed struct that reference holds, and on a local variable they
      /// change only that variable.
      /// </summary>
      public ushort ImgWidth { get { return imgWidth; } set { imgWidth = value; } }
      public ushort ImgHeight { get { return imgHeight; } set { imgHeight = value; } }
      public ushort Reserved1 { get { return reserved1; } }
      public float Emissivity { get { return emissivity; } set {  emissivity = value; } }
      public float ObjDistance { get { return objDistance; } }
      public float AmbTemp { get { return ambTemp; } set { ambTemp = value; } }
      public float AbsoConst { get { return absoConst; } }
      public float PathTemp { get { return pathTemp; } }
      public float TauP { get { return tauP; } set {   tauP = value; } }
      public float Lambda { get { return lambda; } }
      public ushort NrTemps { get { return nrTemps; } }
      public float[] TempVals { get { return tempVals; } }
      public float[] Camtemps { get { return camtemps; } }
      public float Tmin { get { return tmin; } }
      public float Tmax { get { return tmax; } }
      public char[] Camera_name { get { return camera_name; } }
      public char[] Reserved2 { get { return reserved2; } }
      public char[] Lens_name { get { return lens_name; } }
      public char[] Lens_spec { get { return lens_spec; } }
      public char[] Lens_sn { get { return lens_sn; } }
      public float Hfov { get { return hfov; } }
      public float Vfov { get { return vfov; } }
      public char[] Calib_ver { get { return calib_ver; } }
      public char Smooth { get { return smooth; } }
      public char Microscan { get { return microscan; } }
      public float Level { get { return level; } }
      public float Span { get { return span; } }
      public double ImgTime { get { return imgTime; } }
      public uint ImgMilliTime { get { return imgMilliTime; } }
      public char[] ImageComment { get { return imageComment; } }
      public float Zoom_hor { get { return zoom_hor; } }
      public float Zoom_vert { get { return zoom_vert; } }
      public byte Palette { get { return palette; } set { palette = value; } }

      public UInt32 FrameId { get { return frameId; } set { frameId = value; } }
      public UInt64 TimeStamp { get { return timeStamp; } }
      public UInt64 TrigStamp { get { return trigStamp; } }

      #endregion
    }

    #endregion

    #region structure VC_IRB_IRDATA_HEADER version 1

    [StructLayout(LayoutKind.Sequential, Pack = 4)]
    [Serializable]
    public struct VC_IRB_IRDATA_HEADER_v1 : VC_IRB_IRDATA_HEADER
    {
      UInt32 length;
      UInt32 version;
      UInt16 crc16;

      [MarshalAs(UnmanagedType.ByValArray, SizeConst = 22)]
      byte[] reserved0;

      // Geometrical parameters

      UInt16 compression;
      UInt16 imgWidth;
      UInt16 imgHeight;
      UInt16 reserved1;

      // Radiometric parameters

      float emissivity;
      float objDistance;
      float ambTemp;
      float absoConst;
      float pathTemp;
      float tauP;

      // Temperature calibration parameters

      float lambda;
      UInt16 nrTemps;

      [MarshalAs(UnmanagedType.ByValArray, SizeConst = 270)]
      float[] tempVals;

      [MarshalAs(UnmanagedType.ByValArray, SizeConst = 6)]
      float[] camtemps;

      float tmin;
      float tmax;
      
      [MarshalAs(UnmanagedType.ByValArray, SizeConst = 22)]
      char[] camera_name;

      [MarshalAs(UnmanagedType.ByValArray, SizeConst = 2)]
      char[] reserved2;

      [MarshalAs(UnmanagedType.ByValArray, SizeConst = 32)]
      char[] lens_name;

      [MarshalAs(UnmanagedType.ByValArray, SizeConst = 32)]
      char[] lens_spec;

      [MarshalAs(UnmanagedType.ByValArray, SizeConst = 16)]
      char[] lens_sn;

      float hfov;
      float vfov;

      [MarshalAs(UnmanagedType.ByValArray, SizeConst = 4)]
      char[] calib_ver;
      
      char smooth;
      char microscan;

      // Presentation parameters

      float level;
      float span;

      double imgTime;
      UInt32 imgMilliTime;

      [MarshalAs(UnmanagedType.ByValArray, SizeConst = 80)]
      char[] imageComment;
      
      float zoom_hor;
      float zoom_vert;
      
      byte palette;

      [MarshalAs(UnmanagedType.ByValArray, SizeConst = 35)]
      byte[] reserved3;

      // extensions in the .net ffw space

      public object InternalStructure { get { return this; } }

      /// <summary>
      /// extension in the .net ffw space to have a duplicate operation
      /// </summary>
      /// <returns></returns>
      public VC_IRB_IRDATA_HEADER Duplicate()
      {
        // Same round trip as the v2 Duplicate, with the target type taken from the boxed struct at
        // run time.
        Object header = this;
        IntPtr headerBuffer = PhantomWrapper.ConvertObjectToBuffer(ref header);
        return PhantomWrapper.ConvertBufferToObject(ref headerBuffer, InternalStructure.GetType(), true) as VC_IRB_IRDATA_HEADER;
      }

      /// <summary>
      /// displays the entire header in a human readable form
      /// </summary>
      /// <returns>stringbuilded representation of the header elements</returns>
      public override string ToString()
      {
        StringBuilder rVal = new StringBuilder();
        rVal.AppendLine("length: " + Length.ToString());
        rVal.AppendLine("version: " + Version.ToString());
        rVal.AppendLine("crc16: " + Crc16.ToString());
        rVal.AppendLine("Geometrical parameters");
        rVal.AppendLine("\tcompression: " + Compression.ToString());
        rVal.AppendLine("\timgWidth: " + ImgWidth.ToString());
        rVal.AppendLine("\timgHeight: " + ImgHeight.ToString());
        rVal.AppendLine("Radiometric parameters");
        rVal.AppendLine("\temissivity: " + Emissivity.ToString());
        rVal.AppendLine("\tobjDistance: " + ObjDistance.ToString());
        rVal.AppendLine("\tambTemp: " + AmbTemp.ToString());
        rVal.AppendLine("\tabsoConst: " + AbsoConst.ToString());
        rVal.AppendLine("\tpathTemp: " + PathTemp.ToString());
        rVal.AppendLine("\ttauP: " + TauP.ToString());
        rVal.AppendLine("Temperature calibration parameters");
        rVal.AppendLine("\tlambda: " + Lambda.ToString());
        rVal.AppendLine("\tNrTemps: " + NrTemps.ToString());
        rVal.AppendLine("tmin: " + Tmin.ToString());
        rVal.AppendLine("tmax: " + Tmax.ToString());
        if (0 != Camera_name[0]) {
          rVal.AppendLine("camera_name: " + new string(Camera_name));
        }
        if (0 != Lens_name[0]) {
          rVal.AppendLine("lens_name: " + new string(Lens_name));
        }
        if (0 != Lens_spec[0]) {
          rVal.AppendLine("lens_spec: " + new string(Lens_spec));
        }
        if (0 != Lens_sn[0]) {
          rVal.AppendLine("lens_sn: " + new string(Lens_sn));
        }
        rVal.AppendLine("hfov: " + Hfov.ToString());
        rVal.AppendLine("vfov: " + Vfov.ToString());
        if (0 != Calib_ver[0]) {
          rVal.AppendLine("calib_ver: " + new string(Calib_ver));
        }
        rVal.AppendLine("smooth: " + Smooth.ToString());
        rVal.AppendLine("microscan: " + Microscan.ToString());
        rVal.AppendLine("Presentation parameters");
        rVal.AppendLine("level: " + Level.ToString());
        rVal.AppendLine("span: " + Span.ToString());
        rVal.AppendLine("imgMilliTime: " + ImgMilliTime.ToString());
        if (0 != ImageComment[0]) {
          rVal.AppendLine("imageComment: " + new string(ImageComment));
        }
        rVal.AppendLine("zoom_hor: " + Zoom_hor.ToString());
        rVal.AppendLine("zoom_vert: " + Zoom_vert.ToString());
        rVal.AppendLine("palette: " + Palette.ToString());

        return rVal.ToString();
      }

      public string CameraName
      {
        get {
          StringBuilder rVal = new StringBuilder();
          for (int i = 0; i < Camera_name.Length; i++) {
            if (Camera_name[i] != 0) {
              rVal.Append(Camera_name[i]);
            }
          }
          return rVal.ToString();
        }
      }

      public string LensName
      {
        get {
          StringBuilder rVal = new StringBuilder();
          for (int i = 0; i < Lens_name.Length; i++) {
            if (Lens_name[i] != 0) {
              rVal.Append(Lens_name[i]);
            }
          }
          return rVal.ToString();
        }
      }

      public string LensSpec
      {
        get {
          StringBuilder rVal = new StringBuilder();
          for (int i = 0; i < Lens_spec.Length; i++) {
            if (Lens_spec[i] != 0) {
              rVal.Append(Lens_spec[i]);
            }
          }
          return rVal.ToString();
        }
      }

      public string LensSerialNumber
      {
        get {
          StringBuilder rVal = new StringBuilder();
          for (int i = 0; i < Lens_sn.Length; i++) {
            if (Lens_sn[i] != 0) {
              rVal.Append(Lens_sn[i]);
            }
          }
          return rVal.ToString();
        }
      }

      /// <summary>
      /// convert ImgTime (double) + ImgMilliTime (UInt32) to THERMAL_IMAGE_DATE_TIME format
      /// </summary>
      /// <returns>THERMAL_IMAGE_DATE_TIME format</returns>
      public THERMAL_IMAGE_DATE_TIME Timestamp
      {
        get {
          THERMAL_IMAGE_DATE_TIME rVal = new THERMAL_IMAGE_DATE_TIME();

          double d_timestamp = ImgTime;
          DateTime Orig = new DateTime(1899, 12, 30);   // 31.12.1899 is wrong, according to Irbformat.pdf
          DateTime D1 = Orig.AddDays((int)d_timestamp);
          d_timestamp = d_timestamp - (int)d_timestamp;   // keep only what is behind the comma
          d_timestamp = d_timestamp * 24 * 60 * 60 * 1000;   // conversion in thousandth second
          DateTime D2 = D1.AddMilliseconds(d_timestamp);

          rVal.year4Digits = D2.Year;
          rVal.month = D2.Month;
          rVal.day = D2.Day;
          rVal.millisecondsSinceStartOfTheDay = (int)D2.TimeOfDay.TotalMilliseconds + (int)ImgMilliTime;
          return rVal;
        }
      }

      #region internal structure access

      public uint Length { get { return length; } }
      public uint Version { get { return version; } }
      public ushort Crc16 { get { return crc16; } }
      public byte[] Reserved0 { get { return reserved0; } }
      public ushort Compression { get { return compression; } }
      public ushort ImgWidth { get { return imgWidth; } set { imgWidth = value; } }
      public ushort ImgHeight { get { return imgHeight; } set { imgHeight = value; } }
      public ushort Reserved1 { get { return reserved1; } }
      public float Emissivity { get { return emissivity; } set {  emissivity = value; } }
      public float ObjDistance { get { return objDistance; } }
      public float AmbTemp { get { return ambTemp; } set { ambTemp = value; } }
      public float AbsoConst { get { return absoConst; } }
      public float PathTemp { get { return pathTemp; } }
      public float TauP { get { return tauP; } set {   tauP = value; } }
      public float Lambda { get { return lambda; } }
      public ushort NrTemps { get { return nrTemps; } }
      public float[] TempVals { get { return tempVals; } }
      public float[] Camtemps { get { return camtemps; } }
      public float Tmin { get { return tmin; } }
      public float Tmax { get { return tmax; } }
      public char[] Camera_name { get { return camera_name; } }
      public char[] Reserved2 { get { return reserved2; } }
      public char[] Lens_name { get { return lens_name; } }
      public char[] Lens_spec { get { return lens_spec; } }
      public char[] Lens_sn { get { return lens_sn; } }
      public float Hfov { get { return hfov; } }
      public float Vfov { get { return vfov; } }
      public char[] Calib_ver { get { return calib_ver; } }
      public char Smooth { get { return smooth; } }
      public char Microscan { get { return microscan; } }
      public float Level { get { return level; } }
      public float Span { get { return span; } }
      public double ImgTime { get { return imgTime; } }
      public uint ImgMilliTime { get { return imgMilliTime; } }
      public char[] ImageComment { get { return imageComment; } }
      public float Zoom_hor { get { return zoom_hor; } }
      public float Zoom_vert { get { return zoom_vert; } }
      public byte Palette { get { return palette; } set { palette = value; } }

      /// <summary>
      /// v1 headers carry no frame id or stamps, so these getters answer 0 and the setter discards
      /// its value.
      /// </summary>
      public uint FrameId { get { return 0; } set { } }
      public ulong TimeStamp { get { return 0; } }
      public ulong TrigStamp { get { return 0; } }

      #endregion
    }

    #endregion

    #region structure temperature wrapper

    private struct TemperatureWrapper
    {
      private float[] _pixelTemperature;
    }

    #endregion
    #endregion

    /// <summary>
    /// Allocates bufferLen bytes with Marshal.AllocHGlobal; the contents start uninitialised, and
    /// the caller owns the block until Marshal.FreeHGlobal. On failure, buffer is IntPtr.Zero and
    /// false is returned.
    /// </summary>
    public static bool GetDataBuffer(int bufferLen, out IntPtr buffer)
    {
      bool rVal = false;
      try {
        buffer = Marshal.AllocHGlobal(bufferLen);
        rVal = true;
      }
      catch {
        buffer = new IntPtr();
      }
      return rVal;
    }

    /// <summary>
    /// Copies the unmanaged bytes into a new boxed struct of objectType. With
    /// disposeOfBufferAfterConversion true the block is freed on success, but the caller's pointer
    /// keeps the old address and must not be used afterwards. On an exception, null is returned and
    /// the block stays allocated.
    /// </summary>
    public static object ConvertBufferToObject(ref IntPtr buffer, Type objectType, bool disposeOfBufferAfterConversion)
    {
      object rVal = null;
      try {
        rVal = Marshal.PtrToStructure(buffer, objectType);
        if (((null != rVal) && disposeOfBufferAfterConversion)) {
          Marshal.FreeHGlobal(buffer);
        }
      }
      catch {
      }
      return rVal;
    }

    /// <summary>
    /// Reads one structure of objectType from the start of the buffer, the same way
    /// ConvertBufferToObject does.
    /// </summary>
    public static object ConvertBufferToObjectArray(ref IntPtr buffer, Type objectType, int arrayCount, bool disposeOfBufferAfterConversion)
    {
      object rVal = null;
      try {
        rVal = Marshal.PtrToStructure(buffer, objectType);
        if (((null != rVal) && disposeOfBufferAfterConversion)) {
          Marshal.FreeHGlobal(buffer);
        }
      }
      catch (System.Exception) {
      }
      return rVal;
    }

    /// <summary>
    /// Sizes the block by the runtime type of o, so a boxed v1 or v2 header gets its own size, and
    /// copies the struct into it; the caller frees the result. A null o throws before the try and
    /// reaches the caller.
    /// </summary>
    public static IntPtr ConvertObjectToBuffer(ref Object o)
    {
      IntPtr rVal;
      Type dataType = o.GetType();
      try {
        GetDataBuffer(Marshal.SizeOf(dataType), out rVal);
        Marshal.StructureToPtr(o, rVal, true);
      }
      catch {
        rVal = new IntPtr();
      }
      return rVal;
    }

    /// <summary>
    /// Works like ConvertBufferToObject with freeing always on: the block is released whenever
    /// conversion yields an object.
    /// </summary>
    public static object ConvertBufferToArray(ref IntPtr buffer, Type objectType)
    {
      object rVal = null;
      try {
        rVal = Marshal.PtrToStructure(buffer, objectType);
        if (null != rVal) {
          Marshal.FreeHGlobal(buffer);
        }
      }
      catch {
      }
      return rVal;
    }

    /// <summary>
    /// Marshal.Copy has no ushort[] overload, so the samples are copied as short and cast back bit
    /// for bit: -1 becomes 65535, and 32767 stays 32767. A negative count or a failed copy returns
    /// null.
    /// </summary>
    public static UInt16[] ConvertBufferToU16Array(ref IntPtr buffer, int arrayElementCount)
    {
      UInt16[] rVal = null;
      try {
        Int16[] buff = new Int16[arrayElementCount];
        Marshal.Copy(buffer, buff, 0, arrayElementCount);
        rVal = Array.ConvertAll(buff, p => (UInt16)p);
      }
      catch {
      }
      return rVal;
    }

    /// <summary>
    /// Maps the palette byte stored in a header to a PaletteSchemes value. Codes 0 to 11 each have
    /// a scheme; code 4 gives the same scheme as code 1 and also sets pscc to PSCC_REDBLUE, the
    /// only case that touches pscc. Any other code gives the scheme of code 0.
    /// </summary>
    public static Selmetra.Thermography.IRAccess.ProtocolBuffers.PaletteSchemes PhantomPaletteToOpenAccessPalette(byte p, ref PaletteSaturationColorChoice pscc)
    {
      PaletteSchemes rVal = PaletteSchemes.PALSCHEME_GRAYSCALE;
      switch (p) {
        case 0:
          rVal = PaletteSchemes.PALSCHEME_PHANTOM_VVARIO; break;
        case 1:
          rVal = PaletteSchemes.PALSCHEME_PHANTOM_VBW; break;
        case 2:
          rVal = PaletteSchemes.PALSCHEME_PHANTOM_VIRON; break;
        case 3:
          rVal = PaletteSchemes.PALSCHEME_PHANTOM_BLRED; break;
        case 4:
          rVal = PaletteSchemes.PALSCHEME_PHANTOM_VBW; pscc = PaletteSaturationColorChoice.PSCC_REDBLUE; break;
        case 5:
          rVal = PaletteSchemes.PALSCHEME_PHANTOM_RAINBOW; break;
        case 6:
          rVal = PaletteSchemes.PALSCHEME_PHANTOM_STUF10; break;
        case 7:
          rVal = PaletteSchemes.PALSCHEME_PHANTOM_BKRED; break;
        case 8:
          rVal = PaletteSchemes.PALSCHEME_PHANTOM_FIRE; break;
        case 9:
          rVal = PaletteSchemes.PALSCHEME_PHANTOM_MENTHOL; break;
        case 10:
          rVal = PaletteSchemes.PALSCHEME_PHANTOM_SEPIA; break;
        case 11:
          rVal = PaletteSchemes.PALSCHEME_PHANTOM_SWVARIO; break;
        default:
          rVal = PaletteSchemes.PALSCHEME_PHANTOM_VVARIO; break;
      }
      return rVal;
    }

    /// <summary>
    /// Reverse mapping, in which several general schemes share one code: GRAYSCALE and the VBW
    /// scheme both give 1. No scheme produces 4, so a header palette of 4 comes back as 1 after a
    /// round trip: 4 gives the VBW scheme, and that gives 1. Unlisted schemes give 0.
    /// </summary>
    public static byte OpenAccessPaletteToPhantomPalette(PaletteSchemes ps)
    {
      byte rVal = 0;
      switch (ps) {
        case PaletteSchemes.PALSCHEME_PHANTOM_VVARIO:
          rVal = 0; break;
        case PaletteSchemes.PALSCHEME_GRAYSCALE:
        case PaletteSchemes.PALSCHEME_PHANTOM_VBW:
          rVal = 1; break;
        case PaletteSchemes.PALSCHEME_IRONBOW:
        case PaletteSchemes.PALSCHEME_PHANTOM_VIRON:
          rVal = 2; break;
        case PaletteSchemes.PALSCHEME_BLUERED:
        case PaletteSchemes.PALSCHEME_PHANTOM_BLRED:
          rVal = 3; break;
        case PaletteSchemes.PALSCHEME_HIGHCONTRAST:
        case PaletteSchemes.PALSCHEME_HIGH_CONTRAST_VT:
        case PaletteSchemes.PALSCHEME_PHANTOM_RAINBOW:
          rVal = 5; break;
        case PaletteSchemes.PALSCHEME_PHANTOM_STUF10:
          rVal = 6; break;
        case PaletteSchemes.PALSCHEME_PHANTOM_BKRED:
          rVal = 7; break;
        case PaletteSchemes.PALSCHEME_HOTMETAL:
        case PaletteSchemes.PALSCHEME_PHANTOM_FIRE:
          rVal = 8; break;
        case PaletteSchemes.PALSCHEME_PHANTOM_MENTHOL:
          rVal = 9; break;
        case PaletteSchemes.PALSCHEME_AMBER:
        case PaletteSchemes.PALSCHEME_PHANTOM_SEPIA:
          rVal = 10; break;
        case PaletteSchemes.PALSCHEME_PHANTOM_SWVARIO:
          rVal = 11; break;
        default:
          rVal = 0; break;
      }
      return rVal;
    }

    #endregion
  }
}
