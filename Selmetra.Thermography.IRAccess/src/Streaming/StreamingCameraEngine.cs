/*
 * Discovers streaming thermal cameras on the network, keeps one shared list of them and opens a
 * managed connection to a chosen camera. StreamingCameraEngine.Start creates a single
 * EngineManager. Its constructor initialises the Phantom wrapper and the GigE Vision discovery
 * agent, then starts a background loop. Every 500 ms the loop drops stale entries from
 * AvailableGEVCameras, queries the McLaren, Phantom and GigE Vision sources, filters the results,
 * adds new cameras and raises ConnectionChanged on changes. The Engine property opens a connection
 * on first use and picks an implementation from the model name. FrameEventArgs and
 * FrameEventController carry per-frame temperature, energy and bitmap data and record which parts
 * a subscriber wants.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading;
using System.Net.Sockets;
using System.Text.RegularExpressions;


using Selmetra.Thermography.IRAccess.McLaren;
using Selmetra.Thermography.IRAccess.Phantom;
using Selmetra.Thermography.IRAccess.Utilities;
using Selmetra.Thermography.GigE;

namespace Selmetra.Thermography.IRAccess.Streaming
{
    #region --- CameraEngine ---

    /// <summary>
    /// CameraEngine
    /// 
    /// A static class that serves as the public interface to the camera engine 
    /// Both the Discovery Dialog and Test Console as well as the user interface 
    /// all access camera services through the CameraEngine class.
    /// </summary>
    public static class StreamingCameraEngine
    {
        /// <summary>
        /// The single shared manager, which is null before Start and after Stop, so Instance
        /// returns null at those times.
        /// </summary>
        static EngineManager _manager;

        /// <summary>
        /// Repeated calls keep the existing manager. The result is true whenever a manager exists,
        /// even if both back ends failed, because the constructor swallows their errors.
        /// </summary>
        public static bool Start()
        {
            if (_manager == null)
            {
                _manager = new EngineManager();
            }
            return (_manager != null);
        }

        /// <summary>
        /// Stops the discovery thread before dropping the reference. The Phantom wrapper is shut
        /// down only when the dropped manager's finalizer runs.
        /// </summary>
        public static bool Stop()
        {
            if (_manager != null)
            {
                _manager.StopScanning();
                _manager = null;
            }
            return (true);
        }

        public static EngineManager Instance
        {
            get { return (_manager); }
        }

    }
    #endregion

    #region --- AvailableGevCameras ---

    /// one single collection instance is needed application wide,
    /// So this class is static.
    ///
    public static class AvailableGEVCameras
    {
        static int _updateLoopCount = 0;

        /// <summary>
        /// Every method here locks this collection object. Instance hands out the live collection
        /// without a lock, so callers that enumerate it directly can see it change during their
        /// loop.
        /// </summary>
        static Collection<GEVCamera> _availableGEVCameras = new Collection<GEVCamera>();
        public static Collection<GEVCamera> Instance
        {
            get { return (_availableGEVCameras); }
        }

        /// <summary>
        /// Entries stay unique by CameraSerial. For a serial already listed, only that entry's
        /// TimeStamp is refreshed and the passed object is not stored.
        /// </summary>
        public static void Add(GEVCamera addGEVDevice)
        {
            lock (_availableGEVCameras)
            {
                bool bFoundSerial = false;
                foreach (GEVCamera gevDevice in _availableGEVCameras)
                {
                    if (gevDevice.CameraSerial.CompareTo(addGEVDevice.CameraSerial) == 0)
                    {
                        // found serial number - update acknowledge time.
                        bFoundSerial = true;
                        gevDevice.TimeStamp = System.DateTime.Now;
                        break;
                    }
                }

                if (bFoundSerial==false)
                {
                    _availableGEVCameras.Add(addGEVDevice);
                }
            }
        }

        public static void Remove(GEVCamera gevDevice)
        {
            lock (_availableGEVCameras)
            {
                _availableGEVCameras.Remove(gevDevice);
            }
        }

        /// <summary>
        /// Updates only the first entry with a matching serial and ignores unknown serials.
        /// </summary>
        public static void UpdateTimeStamp(string cameraSerial, DateTime timeStamp)
        {
            lock (_availableGEVCameras)
            {
                foreach (GEVCamera gevCamera in _availableGEVCameras)
                {
                    if (gevCamera.CameraSerial == cameraSerial)
                    {
                        gevCamera.TimeStamp = timeStamp;
                        break;
                    }
                }
            }
        }

        /// <summary>
        /// Removes at most one entry whose IsValid() is false and then returns true, so later stale
        /// entries wait for the next call, which DiscoverLoop makes about every 500 ms. Remove can
        /// run here because the lock is re-entrant on the same thread. Returning at once ends the
        /// enumeration of a collection that has just changed.
        /// </summary>
        public static bool UpdateAvailableGEVCameras()
        {
            lock (_availableGEVCameras)
            {
                _updateLoopCount++;

                foreach (GEVCamera camera in _availableGEVCameras)
                {
                    // check if any entries are too old...?
                    if (camera.IsValid() == false)
                    {
                        // an old GEV camera detected...
                        Remove(camera);
                        // break the loop
                        // after Remove() the list may have changed...
                        return true;
                    }
                }
            }
            return false;
        }


        public static bool cameraSerialExists( string cameraSerial)
        {
            bool exists = false;
            lock (_availableGEVCameras)
            {
                foreach (GEVCamera gevCamera in _availableGEVCameras)
                {
                    if (gevCamera.CameraSerial.CompareTo(cameraSerial) == 0)
                    {
                        exists = true;
                        break;
                    }
                }
            }
            return (exists);
        }

        /// <summary>
        /// Unlike Add, this loop does not stop at the first match, so every entry with that serial
        /// gets the new Device and a fresh TimeStamp.
        /// </summary>
        public static void UpdateCameraWithSerialExists(StreamingCamera_DiscoveredDevice newCam)
        {
            lock (_availableGEVCameras)
            {
                foreach (GEVCamera gevCamera in _availableGEVCameras)
                {
                    if (gevCamera.CameraSerial.CompareTo(newCam.DiscoveryInfo.SerialNumber) == 0)
                    {
                        gevCamera.Device = newCam;
                        gevCamera.TimeStamp = System.DateTime.Now;
                    }
                }
            }

        }


        /// <summary>
        /// Makes a shallow copy under the lock. The returned collection can be enumerated freely,
        /// but its GEVCamera objects are the same instances as in the shared list.
        /// </summary>
        public static Collection<GEVCamera> getCloneOfAvailableGEVCameras()
        {
            Collection<GEVCamera> c = new Collection<GEVCamera>();

            // copy
            lock (_availableGEVCameras)
            {
                foreach (GEVCamera cknob in _availableGEVCameras)
                {
                    c.Add(cknob);
                }
            }

            return c;
        }

    }
    #endregion

    #region --- EngineManager / CameraType ---

    /// <summary>
    /// Owns the discovery thread and at most one managed engine, plus the selected and connected
    /// device. Connections made through UnmanagedConnect are not tracked here.
    /// </summary>
    public class EngineManager
    {
        Thread _listenerThread;
        /// <summary>
        /// DiscoverLoop checks this once per pass. A stop can therefore take up to one discovery
        /// round plus a 500 ms sleep, which StopScanning bounds with a 2 s join.
        /// </summary>
        bool _stop;
        /// <summary>
        /// CreateListenerThreads sets this flag and StopScanning clears it.
        /// </summary>
        bool _cameraScanningActive;

        /// <summary>
        /// _selectedDevice is the chosen camera and _connectedDevice is the one _engine is open on.
        /// CloseCameraConnection clears both.
        /// </summary>
        GEVCamera _selectedDevice;
        GEVCamera _connectedDevice;

        Camera_Interface _engine;

        public event EventHandler ConnectionChanged;

        GigEVision_DiscoveryAgent _discoveryAgent;

        /// <summary>
        /// Each back end is initialised on its own, and a failure only clears its flag. Discovery
        /// starts when at least one back end succeeded. If both fail, no thread starts but the
        /// manager is still created.
        /// </summary>
        public EngineManager()
        {
            // video demux dll's
            bool bPhantomEngine = true;
            try
            {
                // However - the McLaren from Norway uses a somewhat weird encoding mode (aka the Phantom pipeline)
                // This initializes the needed wrapper process - which happens to be the Phantom encoding pipeline in this case...
                PhantomWrapper.vc_irbonline_init();
            }
            catch
            {
                bPhantomEngine = false;
            }

            bool bGigEVisionEngine = true;
            try
            {
                _discoveryAgent = new GigEVision_DiscoveryAgent();
            }
            catch
            {
                bGigEVisionEngine = false;
            }

            if ((bPhantomEngine || bGigEVisionEngine) == true)
            {
                try
                {
                    RegisterEngines();
                }
                catch
                {
                }
            }
        }


        /// <summary>
        /// Signals the loop, waits up to one second and aborts the thread if it is still running.
        /// It then shuts down the Phantom wrapper that the constructor initialised and ignores any
        /// error from that call.
        /// </summary>
        ~EngineManager()
        {
            _stop = true;

            if (_listenerThread != null)
            {
                bool exit = _listenerThread.Join(1000);
                if (exit == false)
                {
                    _listenerThread.Abort();
                }
            }

            try
            {
                PhantomWrapper.vc_irbonline_exit();
            }
            catch
            {
            }
        }

        /// <summary>
        /// Enables the work inside the loop before starting the thread, so the first pass already
        /// scans. An exception here leaves the manager without a discovery thread.
        /// </summary>
        private void RegisterEngines()
        {
            try
            {
                this.ProcessAvailableCameraTimerEvents = true;

                CreateListenerThreads();
            }
            catch
            {
            }
        }

        /// <summary>
        /// Starts a thread only when none is alive. It then waits in 50 ms steps until the new
        /// thread reports alive, so IsAlive is true on return. The scanning flag is set even when
        /// an existing thread was kept.
        /// </summary>
        private void CreateListenerThreads()
        {
            // configure thread parameters
            Thread.Sleep(100);

            // start the thread that sends out broadcast discovery packets and listens for replys
            if ((_listenerThread == null)||
                (_listenerThread.IsAlive == false))
            {
                _listenerThread = new Thread(DiscoverLoop);
                _listenerThread.Name = "GigEDiscThread_Strmg_EngMgr(id=" + _listenerThread.ManagedThreadId.ToString() + ")";
                _listenerThread.Start();
                while (_listenerThread.IsAlive == false)
                {
                    Thread.Sleep(50);
                }
            }

            // set flag that we are communicating
            _cameraScanningActive = true;
        }


        /// <summary>
        /// loop to discover GigE cameras
        /// </summary>
        void DiscoverLoop()
        {
            while (_stop == false)
            {
                    // While ProcessAvailableCameraTimerEvents is false, the thread keeps running
                    // but only sleeps, so discovery pauses without ending the thread.
                    if (this.ProcessAvailableCameraTimerEvents)
                    {
                        // Go through any currently known devices to see if they have gone away...
                        //
                        bool bRemovedOne = AvailableGEVCameras.UpdateAvailableGEVCameras();
                        if (bRemovedOne)
                        {
                            // ConnectionChanged is raised on this background thread with null
                            // sender and args, so handlers run on the discovery thread.
                            this.CheckConnectionStatus(null, null);
                        }
                        // look for new cameras
                        try
                        {
                            List<StreamingCamera_DiscoveredDevice> newdiscoveredDevices = new List<StreamingCamera_DiscoveredDevice>();


                            // find McLaren (Norwegian) cameras
                            try
                            {
                                // Each source is queried inside its own try, so one failing back
                                // end does not stop the others. The McLaren result is added even
                                // when null, and CheckIfNew discards null entries.
                                StreamingCamera_DiscoveredDevice mclarenDevice = McLarenWrapper.FindAvailableMcLarenDevice();
                                newdiscoveredDevices.Add(mclarenDevice);
                            }
                            catch 
                            {
                            }

                            // find Phantom cameras
                            try
                            {
                                // Only the values of the returned dictionary are kept; the
                                // argument 500 is passed through as given.
                                List<StreamingCamera_DiscoveredDevice> list = PhantomWrapper.GetPhantomDeviceList(500).Values.ToList<StreamingCamera_DiscoveredDevice>();
                                newdiscoveredDevices.AddRange(list);
                            }
                            catch 
                            {
                            }

                            // find GigE Vision cameras (Orions and possibly others)
                            try
                            {
                                // Reads the static AvailableGigEVisionDevices dictionary of
                                // GigEVision_DiscoveryAgent, not the _discoveryAgent instance
                                // field.
                                List<StreamingCamera_DiscoveredDevice> list = GigEVision_DiscoveryAgent.AvailableGigEVisionDevices.Values.ToList<StreamingCamera_DiscoveredDevice>();
                                newdiscoveredDevices.AddRange(list);
                            }
                            catch
                            {
                            }

                            // Add any valid ones that are not already in our list...
                            //
                            foreach (StreamingCamera_DiscoveredDevice sd in newdiscoveredDevices)
                            {
                                // ConnectionChanged fires once for each newly added camera.
                                // Refreshing a serial that is already listed raises nothing.
                                bool bAdded = CheckIfNew(sd);
                                if (bAdded)
                                {
                                    this.CheckConnectionStatus(null, null);
                                }
                            }

                        }
                        catch (Exception )
                        {
                        }
                    }

                Thread.Sleep(500);
            }

            // Clearing the field lets StartScanning and CreateListenerThreads start a fresh thread
            // after a stop.
            _listenerThread = null;	// void any reference of this thread
        }

        /// <summary>
        /// Returns true only when a device passes the manufacturer, model and IP checks and its
        /// serial is not yet listed. A listed serial has its entry updated and returns false, and
        /// so does a null or filtered-out device.
        /// </summary>
        bool CheckIfNew(StreamingCamera_DiscoveredDevice device)
        {
            if (device != null)
            {
                bool isSelmetraDevice = IsSelmetraDevice(device.DiscoveryInfo.ManufacturerName, device.DiscoveryInfo.ModelName);
                bool isStreamingDevice = IsStreamingDevice(device.DiscoveryInfo.ManufacturerName, device.DiscoveryInfo.ModelName);
                bool hasDeviceIP = (device.DiscoveryInfo.DeviceIP != null);

                if ((isSelmetraDevice == true) &&
                    (isStreamingDevice == true) &&
                    (hasDeviceIP == true))
                {
                    if (AvailableGEVCameras.cameraSerialExists(device.DiscoveryInfo.SerialNumber))
                    {
                        AvailableGEVCameras.UpdateCameraWithSerialExists(device);
                    }
                    else
                    {
                        // add the new one
                        AvailableGEVCameras.Add(new GEVCamera(device));
                        return (true);
                    }
                }
            }
            return (false);
        }

        /// <summary>
        /// Tests only the manufacturer, as a case-sensitive substring; the second argument is never
        /// read.
        /// </summary>
        private static bool IsSelmetraDevice(string manufactureName, string serialNumber)
        {
            return (manufactureName.Contains("Selmetra"));
        }

        /// <summary>
        /// The caller passes the model name, which is matched as reported, case-sensitively. Each
        /// pattern is anchored at the start and '.' matches any character, so "^T.450-" accepts
        /// "TA450-2" but not "T450-2". The first match returns true, and a new Regex is built for
        /// each pattern on every call.
        /// </summary>
        private static bool IsStreamingDevice(string manufactureName, string serialNumber)
        {
            // This is really hokey, but it should be good enough for now
            List<String> StrmDeviceSerialNumPrefixList = new List<string>
            {
                // based on "T.450", "T.480", "T.X560", "T.X580" model number prefix...
                "^T.450-", 
                "^T.450P-", 
                "^T.480-", 
                "^T.480P-", 
                "^T.X560-",
                "^T.X580-",

                // based on "TV4" model number
                "^TV4.+-",

                // based on "RSE.00" model number
                "^RSE.00-",

                // based on "-RSE.00" model number
                "^.NVAL.D-RSE.00-",

                 // based on "T.X600" model number
                 "^T.X600",
                 "^T.X620",
                 "^T.X640",
                 "^T.X660",
                 "^T.X1000",

                 // based on "R550" from the Norwegian guys...
                 "^R550.",
            };

            foreach (String modelNumberPrefix in StrmDeviceSerialNumPrefixList)
            {
                Regex rx = new Regex(modelNumberPrefix);
                if (rx.Match(serialNumber).Success)
                {
                    return (true);
                }
            }

            // not a match...
            return (false);
        }

        /// <summary>
        /// Get a copy of the current GEV device collection in a way that 
        /// does not trigger exceptions in systems with multiple NICs 
        /// </summary>
        /// <returns></returns>
        public Collection<GEVCamera> GetCurrentGevCameras()
        {
            Collection<GEVCamera> gevDevices = new Collection<GEVCamera>();

            // Copies without taking the collection lock. If enumeration throws, for example
            // because the list changed, the entries copied so far are returned.
            try
            {
                foreach (GEVCamera gevDevice in AvailableGEVCameras.Instance)
                {
                    gevDevices.Add(gevDevice);
                }
            }
            catch (Exception )
            {
            }
            return (gevDevices);
        }

        /// <summary>
        /// Passes through whatever sender and args it receives; every call in this class passes
        /// null for both.
        /// </summary>
        private void CheckConnectionStatus(object sender, EventArgs e)
        {
            if (ConnectionChanged != null)
            {
                ConnectionChanged(sender, e);
            }
        }

        /// <summary>
        /// Gate for the work in DiscoverLoop. RegisterEngines sets it to true, and nothing in this
        /// class sets it back to false.
        /// </summary>
        public bool ProcessAvailableCameraTimerEvents
        {
            get;
            set;
        }

    

        #region --- Connection to Engines ---

        public GEVCamera ConnectedDevice
        {
            get
            {
                return (_connectedDevice);
            }
            // Ignores the assignment while no engine is open or when the value is unchanged.
            // OpenCameraConnection must therefore store _engine before setting this property.
            protected set
            {
                if ((_engine != null) &&
                    (value != _connectedDevice))
                {
                    _connectedDevice = value;
                }
            }
        }

        public bool IsCameraSelected()
        {
            if (_selectedDevice != null)
            {
                return (true);
            }
            else
            {
                return (false);
            }
        }

        public bool CameraScanningActive
        {
            get
            {
                return _cameraScanningActive;
            }
        }

        public GEVCamera SelectedDevice
        {
            get { return _selectedDevice; }
            protected set { _selectedDevice = value; }
        }


        /// <summary>
        /// Accepts any device, including null, without checking the shared list, and always returns
        /// true.
        /// </summary>
        public bool SelectDevice(GEVCamera device)
        {
            _selectedDevice = device;

            return (true);
        }

        /// <summary>
        /// Looks up an exact serial in the live list without locking. Returns false when no entry
        /// matches or when the enumeration throws.
        /// </summary>
        public bool SelectDevice(string serialNumber)
        {
            try
            {
                Collection<GEVCamera> cameras = AvailableGEVCameras.Instance;
                foreach(GEVCamera camera in cameras)
                {
                    if (camera.CameraSerial.Equals(serialNumber))
                    {
                        return (SelectDevice(camera));
                    }
                }

            }
            catch
            {
            }

            return (false);       
        }

        /// <summary>
        /// Stops the GigE Vision agent threads first, then signals the loop and gives it two
        /// seconds before Abort. ConnectionChanged is raised last, after the scanning flag is
        /// cleared. The selection and any open engine are left in place.
        /// </summary>
        public void StopScanning()
        {
            // tell Discovery Agent to stop broadcasting to discover cameras
            GigEVision_DiscoveryAgent.StopThreads();

            // tell _listenerThread to exit
			_stop = true;
			if (_listenerThread != null)
			{
				// wait for thread to report "not alive"
				bool exit = _listenerThread.Join(2000);
                if (exit == false)
                {
                    try
                    {
                        _listenerThread.Abort();
                    }
                    catch (System.Threading.ThreadAbortException)
                    {
                    }
                }

                _listenerThread = null;
			}
            // set flag that we are communicating
            _cameraScanningActive = false;
            CheckConnectionStatus(null, null);
        }

        /// <summary>
        /// _stop is reset only when no live thread exists, but the agent threads are restarted
        /// every time, even when the loop was already running.
        /// </summary>
        public void StartScanning()
        {
			if (_listenerThread == null || _listenerThread.IsAlive == false)
			{
                _stop = false;
                CreateListenerThreads();
			}
            GigEVision_DiscoveryAgent.StartThreads();
		}
        #endregion

        #region --- CameraType ---

        public enum CameraType
        {
            GigE,
            Phantom,
            McLaren,
            Unknown
        };

        /// <summary>
        /// Checks run in a fixed order on the upper-cased model: McLaren, then the GigE families,
        /// then Phantom. IsPhantom accepts every name outside its exclusion list, so it acts as the
        /// fallback for names that no earlier check claims.
        /// </summary>
        public static EngineManager.CameraType GetCameraType(StreamingCamera_DiscoveredDevice device)
        {
            string model = device.DiscoveryInfo.ModelName.ToUpper();

            if (IsMcLaren(model))
            {
                return EngineManager.CameraType.McLaren;
            }
            else if (IsGeminiOrion(model) || IsProvCreed(model))
            {
                return EngineManager.CameraType.GigE;
            }
            else if (IsPhantom(model))
            {
                return EngineManager.CameraType.Phantom;
            }

            return EngineManager.CameraType.Unknown;
        }

        public static bool IsPhantom(StreamingCamera_DiscoveredDevice device)
        {
            return IsPhantom(device.DiscoveryInfo.ModelName.ToUpper());
        }



        /// <summary>
        /// Works by exclusion: the listed families return false and every other model returns true.
        /// </summary>
        public static bool IsPhantom(string modelNumber)
        {
            // New family members should always be handled in the Else case
            if (StringUtilities.StringMatchesRegularExpression(modelNumber.ToUpper(), new string[] { "T.450\\-.*", "T.450P\\-.*", "T.450S\\-.*", "T.480\\-.*", "T.480P\\-.*", "T.X560\\-.*", "T.X580\\-.*", "RSE.00\\-.*", "TV...\\-.*" }))
            {
                return false;
            }
            else
            {
                return true;
            }
        }

        public static bool IsGeminiOrion(string modelNumber)
        {
            // These seven patterns are the first seven of IsPhantom's exclusion list. Keep the two
            // lists aligned so these models never fall into the Phantom fallback.
            return StringUtilities.StringMatchesRegularExpression(modelNumber.ToUpper(), new string[] { "T.450\\-.*", "T.450P\\-.*", "T.450S\\-.*", "T.480\\-.*", "T.480P\\-.*", "T.X560\\-.*", "T.X580\\-.*" }) ? true : false;
        }

        public static bool IsProvCreed(string modelNumber)
        {
            // RSE.00 and TV... match the remaining IsPhantom exclusions. The ".NVAL.D-RSE.00"
            // pattern is not part of that exclusion list.
            return StringUtilities.StringMatchesRegularExpression(modelNumber.ToUpper(), new string[] { "RSE.00\\-.*", ".NVAL.D-RSE.00\\-.*", "TV...\\-.*" }) ? true : false; ;
        }

        public static bool IsMcLaren(string modelNumber)
        {
            // Simple in that there is only one match to check for as of this writing...!
            return StringUtilities.StringMatchesRegularExpression(modelNumber.ToUpper(), new string[] { "^R550." }) ? true : false; ;
        }

        /// <summary>
        /// Decided from the upper-cased model prefix alone: true for names that begin with INVALID,
        /// RSE or TV.
        /// </summary>
        public bool HasWebUI(StreamingCamera_DiscoveredDevice device)
        {
            string model = device.DiscoveryInfo.ModelName.ToUpper();

            if (model.StartsWith("INVALID") ||
                model.StartsWith("RSE") ||
                model.StartsWith("INVALID") ||
                model.StartsWith("TV"))
            {
                return (true);
            }
            return (false);
        }

        #endregion 

        #region -- Camera_Interface --

        public Camera_Interface Engine
        {
            // This getter has side effects: when no engine is open, reading it may open a
            // connection and block for the retry. With exactly one listed camera, that camera is
            // used even if another was selected. With several, the selected device is used.
            // Otherwise it returns null and a later read tries again.
            get
            {
                // if there is no engine connection (that has been created already)
                if (_engine == null)
                {
                    GEVCamera camStats = null;

                    // default first camera, if one and only one
                    if (AvailableGEVCameras.Instance.Count == 1)
                        camStats = AvailableGEVCameras.Instance[0];

                    // camera connection menu selection was made
                    else if (_selectedDevice != null)
                        camStats = _selectedDevice;

                    // connect when we have one to work with
                    //  _engine stays null if we do not
                    if (camStats != null)
                    {
                        OpenCameraConnection(camStats);
                    }

                }

                // point to any existing engine
                Camera_Interface engine = _engine;

                return (engine);
            }
        }

        public void OpenCameraConnection(GEVCamera device)
        {
            // Always closes the current connection first, which also clears SelectedDevice. Only
            // the Phantom and GigE types are opened here, so McLaren and Unknown leave _engine
            // null. A failed Open is retried once after 2 s.
            CloseCameraConnection();

            switch (GetCameraType(device.Device))
            {
                case CameraType.Phantom:
                    {
                        bool openSucceeded = false;
                        PhantomCamera_Interface engine = new PhantomCamera_impl();
                        openSucceeded = engine.Open(device);
                        if (openSucceeded == false)
                        {
                            System.Threading.Thread.Sleep(2000);
                            openSucceeded = engine.Open(device);
                        }

                        if (openSucceeded == false)
                        {
                            // After a second failure, _engine stays null and the device is not
                            // marked as connected.
                            break;
                        }

                        // remember the engine
                        _engine = engine;

                        _engine.EngineState = EngineState.CONNECTED;

                        device.IsConnected = true;
                        // remember what is connected...
                        this.ConnectedDevice = device;

                        break;
                    }

                case CameraType.GigE:
                    {
                        bool openSucceeded = false;
                        StreamingCamera_Interface engine = new StreamingCamera_impl();
                        openSucceeded = engine.Open(device);
                        if (openSucceeded == false)
                        {
                            System.Threading.Thread.Sleep(2000);
                            openSucceeded = engine.Open(device);
                        }

                        // remember the engine
                        if (openSucceeded == true)
                        {
                            _engine = engine;

                            _engine.EngineState = EngineState.CONNECTED;

                            device.IsConnected = true;
                            // remember what is connected...
                            this.ConnectedDevice = device;
                        }

                        break;
                    }
            }
        }


        /// <summary>
        /// True only when an engine exists and reports CONNECTED. Unlike reading Engine, it never
        /// opens a connection.
        /// </summary>
        public bool IsEngineConnected()
        {
            bool isCameraConnected = false;

            if (_engine != null)
            {
                if (_engine.EngineState == EngineState.CONNECTED)
                {
                    isCameraConnected = true;
                }

            }

            return (isCameraConnected);
        }

        /// <summary>
        /// True when the open engine is the Phantom implementation, and false when no engine is
        /// open.
        /// </summary>
        public bool IsEnginePhantom()
        {
            return ((_engine is PhantomCamera_Interface) == true);
        }

        /// <summary>
        /// The engine is cleared before the connected device is set to null. Since the setter needs a
        /// non-null engine, the backing field is cleared directly.
        /// </summary>
        public void CloseCameraConnection()
        {
            if (_engine != null)
            {
                _engine.CurrentConnectedDevice.IsConnected = false;
                _engine.Close();
                _engine = null;
            }

            _connectedDevice = null;
            // With the selection cleared, a later read of Engine reconnects only if exactly one
            // camera is listed or a new device is selected.
            SelectedDevice = null;
        }

        /// <summary>
        /// Opens an independent camera object owned by the caller, who hands it back to
        /// UnmanagedDisconnect. _engine, ConnectedDevice and the selection are left untouched.
        /// Unlike OpenCameraConnection, this method supports McLaren, makes a single attempt and
        /// returns null on failure or for Unknown.
        /// </summary>
        public Camera_Interface UnmanagedConnect(GEVCamera device)
        {
            switch (GetCameraType(device.Device))
            {
                case CameraType.McLaren:
                    {
                        McLarenCamera_Interface cameraObj = new McLarenCamera();
                        if (cameraObj.Open(device))
                        {
                            device.IsConnected = true;
                            cameraObj.EngineState = EngineState.CONNECTED;
                            return (cameraObj);
                        }
                        break;
                    }

                case CameraType.Phantom:
                    {
                        PhantomCamera_Interface cameraObj = new PhantomCamera_impl();
                        if (cameraObj.Open(device))
                        {
                            device.IsConnected = true;
                            cameraObj.EngineState = EngineState.CONNECTED;
                            return (cameraObj);
                        }
                        break;
                    }

                case CameraType.GigE:
                    {
                        StreamingCamera_Interface cameraObj = new StreamingCamera_impl();
                        if (cameraObj.Open(device))
                        {
                            cameraObj.EngineState = EngineState.CONNECTED;
                            device.IsConnected = true;
                            return (cameraObj);
                        }
                        break;
                    }
            }

            return (null);

        }

        /// <summary>
        /// Marks the device as disconnected and then closes the object; the caller's own reference
        /// is not cleared.
        /// </summary>
        public void UnmanagedDisconnect(Camera_Interface cameraObj)
        {
            cameraObj.CurrentConnectedDevice.IsConnected = false;
            cameraObj.Close();
            cameraObj = null;
        }

        #endregion
    }
    #endregion

    #region --- EventArgs ---

    /// <summary>
    /// Wraps a value with a flag that records whether it was ever assigned. WasSet becomes true on
    /// any assignment, including null, and nothing here resets it.
    /// </summary>
    public class EventArg<T>
    {
        T _value;
        public T Value
        {
            get
            {
                return (_value);
            }
            set
            {
                _value = value;
                this.WasSet = true;
            }
        }


        public bool WasSet
        {
            get;
            protected set;
        }
    }

    /// <summary>
    /// All four wrappers start unset, so a consumer can use WasSet to tell a part that was never
    /// filled from one set to null.
    /// </summary>
    public class FrameEventArgs : EventArgs, IDisposable
    {
        public FrameEventArgs()
        {
            this.TemperatureData_Celcius = new EventArg<float[,]>();
            this.IR_PixelData_Energy = new EventArg<int[,]>();
            this.IR_Bitmap = new EventArg<System.Drawing.Image>();
            this.VL_Bitmap = new EventArg<System.Drawing.Image>();
        }

        /// <summary>
        /// Copies only the parts that were set. The temperature and energy arrays are shared by
        /// reference with the source. Both bitmaps are duplicated with new Bitmap, so disposing the
        /// source leaves this copy's images intact.
        /// </summary>
        public FrameEventArgs(FrameEventArgs clone)
        {
            FrameIndex = clone.FrameIndex;

            TemperatureData_Celcius = new EventArg<float[,]>();
            IR_PixelData_Energy = new EventArg<int[,]>();
            IR_Bitmap = new EventArg<System.Drawing.Image>();
            VL_Bitmap = new EventArg<System.Drawing.Image>();

            if (clone.TemperatureData_Celcius.WasSet)
            {
                TemperatureData_Celcius.Value = clone.TemperatureData_Celcius.Value;
            }

            if (clone.IR_PixelData_Energy.WasSet)
            {
                IR_PixelData_Energy.Value = clone.IR_PixelData_Energy.Value;
            }

            if (clone.IR_Bitmap.WasSet)
            {
                IR_Bitmap.Value = new System.Drawing.Bitmap(clone.IR_Bitmap.Value);
            }

            if (clone.VL_Bitmap.WasSet)
            {
                VL_Bitmap.Value = new System.Drawing.Bitmap(clone.VL_Bitmap.Value);
            }
        }

        /// <summary>
        /// Disposes the bitmaps that were set and drops the array references, then leaves all four
        /// wrapper properties null. Members that read them, such as
        /// FrameEventController.AnyValueSet, must not be used afterwards. Every exception here is
        /// swallowed.
        /// </summary>
        public void Dispose()
        {
            // I do not know why, but if we use different EventArgs in successive iteration
            // some Out of memories occur. This force memory release, and prevent OOM.
            try
            {
                if (this.TemperatureData_Celcius != null)
                {
                    if( this.TemperatureData_Celcius.WasSet )
                    {
                        this.TemperatureData_Celcius.Value = null;
                    }
                }                        
                if (this.IR_PixelData_Energy != null)
                {
                    if (this.IR_PixelData_Energy.WasSet)
                    {
                        this.IR_PixelData_Energy.Value = null;
                    }
                }                        
                
                this.TemperatureData_Celcius = null;
                this.IR_PixelData_Energy = null;

                if (this.IR_Bitmap != null)
                {
                    if (this.IR_Bitmap.WasSet == true)
                    {
                        this.IR_Bitmap.Value.Dispose();
                        this.IR_Bitmap = null;
                    }
                }
                if (this.VL_Bitmap != null)
                {
                    if (this.VL_Bitmap.WasSet == true)
                    {
                        this.VL_Bitmap.Value.Dispose();
                        this.VL_Bitmap = null;
                    }
                }
                this.IR_Bitmap = null;
                this.VL_Bitmap = null;
            }
            catch 
            {
            }
        }

        #region === Public Member(s) ===
        public int FrameIndex
        {
            get;
            set;
        }
        public EventArg<float[,]> TemperatureData_Celcius
        {
            get;
            set;
        }

        public EventArg<Int32[,]> IR_PixelData_Energy
        {
            get;
            set;
        }

        public EventArg<System.Drawing.Image> IR_Bitmap
        {
            get;
            set;
        }
        public EventArg<System.Drawing.Image> VL_Bitmap
        {
            get;
            set;
        }
        #endregion
    }

    /// <summary>
    /// Holds the same frame parts as FrameEventArgs as plain properties without set tracking, where
    /// null means absent. Dispose releases only the two images and leaves the arrays as they are.
    /// </summary>
    public class Flat_FrameEventArgs : EventArgs, IDisposable
    {
        public Flat_FrameEventArgs()
        {
        }

        #region === Public Member(s) ===
        public int FrameIndex
        {
            get;
            set;
        }
        public float[,] TemperatureData_Celcius
        {
            get;
            set;
        }

        public Int32[,] IR_PixelData_Energy
        {
            get;
            set;
        }

        public System.Drawing.Image IR_Bitmap
        {
            get;
            set;
        }
        public System.Drawing.Image VL_Bitmap
        {
            get;
            set;
        }
        #endregion

        #region IDisposable Members

        public void Dispose()
        {
            if (this.IR_Bitmap != null)
            {
                IR_Bitmap.Dispose();
                IR_Bitmap = null;
            }
            if (this.VL_Bitmap != null)
            {
                VL_Bitmap.Dispose();
                VL_Bitmap = null;
            }
        }


        #endregion
    }
    #endregion

	#region --- FrameEventController ---

    /// <summary>
    /// Holds four subscription flags, which only Subscribe and Unsubscribe can change, and the
    /// frame currently being assembled.
    /// </summary>
    public class FrameEventController
    {
        #region --- EventElements ---
        public bool TemperatureData_Celcius
        {
            get;
            protected set;
        }

        public bool IR_PixelData_Energy
        {
            get;
            protected set;
        }

        public bool IR_Bitmap
        {
            get;
            protected set;
        }

        public bool VL_Bitmap
        {
            get;
            protected set;
        }



        /// <summary>
        /// All sets every flag and each other named value sets one flag. Values not named in the
        /// switch change nothing, and subscribing twice has no further effect.
        /// </summary>
        public void Subscribe(EventElements eventSub)
        {
            switch (eventSub)
            {
                case EventElements.All:
                    SetAll(true);
                    break;
                case EventElements.TemperatureData_Celcius:
                    this.TemperatureData_Celcius = true;
                    break;
                case EventElements.IR_PixelData_Energy:
                    this.IR_PixelData_Energy = true;
                    break;
                case EventElements.IR_Bitmap:
                    this.IR_Bitmap = true;
                    break;
                case EventElements.VL_Bitmap:
                    this.VL_Bitmap = true;
                    break;

            }

        }

        /// <summary>
        /// Mirror of Subscribe; Unsubscribe(All) also clears the default IR_PixelData_Energy flag.
        /// </summary>
        public void Unsubscribe(EventElements eventUnsub)
        {
            switch (eventUnsub)
            {
                case EventElements.All:
                    SetAll(false);
                    break;

                case EventElements.TemperatureData_Celcius:
                    this.TemperatureData_Celcius = false;
                    break;
                case EventElements.IR_PixelData_Energy:
                    this.IR_PixelData_Energy = false;
                    break;
                case EventElements.IR_Bitmap:
                    this.IR_Bitmap = false;
                    break;
                case EventElements.VL_Bitmap:
                    this.VL_Bitmap = false;
                    break;

            }
        }
        private void SetAll(bool value)
        {
            this.TemperatureData_Celcius = value;
            this.IR_PixelData_Energy = value;
            this.IR_Bitmap = value;
            this.VL_Bitmap = value;
        }


        public FrameEventArgs CurrentFrameEvent
        {
            get;
            set;
        }

        /// <summary>
        /// Reports whether any part of CurrentFrameEvent was assigned. It throws when
        /// CurrentFrameEvent is null or has been disposed.
        /// </summary>
        public bool AnyValueSet()
        {
            if ((this.CurrentFrameEvent.TemperatureData_Celcius.WasSet == true) ||
                (this.CurrentFrameEvent.IR_PixelData_Energy.WasSet == true) ||
                (this.CurrentFrameEvent.IR_Bitmap.WasSet == true) ||
                (this.CurrentFrameEvent.VL_Bitmap.WasSet == true))
            {
                return (true);
            }
            else
            {
                return (false);
            }
        }
        #endregion


        /// <summary>
        /// Only energy data is subscribed by default; the other three parts must be requested with
        /// Subscribe.
        /// </summary>
        public FrameEventController()
        {
            CurrentFrameEvent = new FrameEventArgs();
            IR_PixelData_Energy = true;
        }
    }
    #endregion

}
