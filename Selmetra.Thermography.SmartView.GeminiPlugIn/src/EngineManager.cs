using System;
using System.Collections.ObjectModel;
using System.Threading;
using System.Windows.Forms;

namespace Selmetra.Thermography.SmartView.GeminiPlugIn
{
	/// <summary>
	/// Class directly used by the Plugin
	/// </summary>
	public class EngineManager
	{

		private static ClassGetIPCS _ipHelper = null;

		private static Collection<SsdpDevice> _availableCameras = new Collection<SsdpDevice>();
	    private static bool _isCameraIPAddressWiFi = false;
	    private static EngineState _engineState = EngineState.NOT_CONNECTED;
	    private static GeminiCamera _engine = null;

	    private bool _cameraScanningActive=true;

	    private static bool _stopRequested = false;
	    private static bool _pauseRequested = false;

        private static Thread thread_CameraListRefresh = null;

	    public System.Windows.Forms.Timer _refreshAvailableCameraTimer;
         
        public EngineManager()
        {
			RegisterEngines();
        }
	    
	    public void StopThreads()
	    {
	        StopRefreshingAvailableCamerasList();
	        CameraScanningActive = false;
            if (_ipHelper != null) 
                _ipHelper.StopThreads();
	        _stopRequested = true;
	    }

	    public bool ProcessAvailableCameraTimerEvents { get; set; }

	    public event EventHandler ConnectionChanged;

	    public GeminiCamera Engine
        {
            get { return _engine; }
        }

        public SsdpDevice GetCurrentConnectedDevice()
        {
            SsdpDevice retVal = null;
            if (_engine != null)
            {
                retVal = _engine.CurrentConnectedDevice;
            }

            return retVal;
        }

        public EngineState EngineState
        {
            get { return _engineState; }
        }

        public bool IsCameraIPAddressWiFi()
        {
            SsdpDevice device = GetCurrentConnectedDevice();
            return (device != null && 
                (device.CommChannel == CameraCommChannel.WIFI_AP || device.CommChannel == CameraCommChannel.WIFI_INFRASTRUCTURE));
        }

        public Collection<SsdpDevice> AvailableCameras
        {
            get
            {
                Collection<SsdpDevice> retVal = new Collection<SsdpDevice>();
                lock (_availableCameras)
                {
                    try
                    {
                        foreach (SsdpDevice item in _availableCameras)
                        {
                            retVal.Add(item);
                        }
                    }
                    catch
                    { 
                    }
                }

                return retVal;
            }
            set
            {
                lock (_availableCameras)
                {
                    SsdpDevice currentDevice = null;
                    if (_engine != null)
                    {
                        currentDevice = _engine.CurrentConnectedDevice;
                    }

                    _availableCameras.Clear();
                    foreach (SsdpDevice item in value)
                    {
                        _availableCameras.Add(item);

                        if (currentDevice != null && currentDevice.Location.ToUpper().CompareTo(item.Location.ToUpper()) == 0)
                        {
                            currentDevice = null;
                        }
                    }

                    if (currentDevice != null)
                    {
                        bool addDeviceBackToTheList = false;
                        if (ClassGetIPCS.IsAddressAttachedToGeminiUSBNetworkInterface(
                            currentDevice.Location))
                        {
                            addDeviceBackToTheList = true;
                        }
                        else if(ClassGetIPCS.IsAddressAttachedToGeminiWifiHotspotNetworkInterface(currentDevice.Location))
                        {
                            addDeviceBackToTheList = true;
                        }

                        if (addDeviceBackToTheList)
                        {
                            _availableCameras.Add(currentDevice);
                        }
                    }
                }
            }
        }

        public void Restart()
		{
            if (_ipHelper != null)
            {
                _ipHelper.StopThreads();
                _ipHelper = null;
            }

            if (_refreshAvailableCameraTimer != null)
            {
                _refreshAvailableCameraTimer.Stop();
                _refreshAvailableCameraTimer.Dispose();
                _refreshAvailableCameraTimer = null;
            }

            _availableCameras.Clear();
            CloseCameraConnection();
            _isCameraIPAddressWiFi = false;

            GC.Collect(0, GCCollectionMode.Forced);
            GC.GetTotalMemory(true);

			RegisterEngines();
		}

		public void StopRefreshingAvailableCamerasList()
		{
			if (_refreshAvailableCameraTimer != null)
			{
				_refreshAvailableCameraTimer.Stop();
			}
            _pauseRequested = true;
		}

		public void StartRefreshingAvailableCamerasList()
		{
			if (_refreshAvailableCameraTimer != null)
			{
				_refreshAvailableCameraTimer.Start();
			}
            _pauseRequested = false;
		}

		public void RefreshAvailableCamerasList_Async()
		{			
			while (!_stopRequested)
			{
                try
                {
                    if (!_pauseRequested)
                        RefreshAvailableCamerasTimerEventProcessor(null, null);
                }
                catch (Exception)
                { }
                Thread.Sleep(2000);
			}
		}

		public void RefreshAvailableCamerasTimerEventProcessor(Object sender, EventArgs e)
		{
			if (ProcessAvailableCameraTimerEvents)
			{
				try {
					StopRefreshingAvailableCamerasList ();
					CheckConnectionStatus (sender, e);
				}
				finally {
					StartRefreshingAvailableCamerasList ();
				}
			}
		}

	    private void CheckConnectionStatus (object sender, EventArgs e)
	    {
		    bool pingResult = false;
		    SsdpDevice currentDevice = GetCurrentConnectedDevice ();
		    if (_ipHelper.HostEntry != null) {
			    RefreshAvailableCamerasCollection ();
		    }

		    Collection<SsdpDevice> camCollection = AvailableCameras;
		    if (currentDevice != null) {
			    foreach (SsdpDevice device in camCollection) {
				    if (device.Location == currentDevice.Location) {
					    pingResult = true;
					    break;
				    }
			    }
		    }

		    if (camCollection.Count == 0 || !pingResult) {
			    _engine = null;
			    _engineState = EngineState.NOT_CONNECTED;
			    if (ConnectionChanged != null) {
				    ConnectionChanged (sender, e);
			    }
		    }

		    if (currentDevice == null) {
			    if (camCollection.Count > 0) {
				    if (ConnectionChanged != null) {
					    ConnectionChanged (sender, e);
				    }
			    }
		    }
	    }

        public void OpenCameraConnection(SsdpDevice device)
		{
			if (_engine != null && _engine.CurrentConnectedDevice != null && 
                _engine.CurrentConnectedDevice.Location == device.Location)
                return;

			CloseCameraConnection();

			GeminiCamera camera = new GeminiCamera();
			camera.Open(device);
			_engine = camera;
			_engine.EngineState = GeminiCamera.CameraEngineState.connected;
			_engineState = EngineState.ENGINE_CONNECTED_WINUSB;
        }

        public void CloseCameraConnection()
        {
            if (_engine != null)
            {
                try
                {
                    _engine.CameraMode = GeminiCamera.CameraCommunicationMode.local;
                    _engine.Close();
                }
                catch
                { 
                }
                _engine = null;
                _isCameraIPAddressWiFi = false;
            }
        }

        public string GetDeviceInfo(bool verbose)
        {
            return "";
        }

        public Collection<SsdpDevice> RefreshAvailableCamerasCollection()
        {
            try
            {
                if (_ipHelper == null)
                {
                    _ipHelper = new ClassGetIPCS();
                }

                if ((_ipHelper.HostEntry != null) && (CameraScanningActive == true))
                {
                     Collection<SsdpDevice> upnpCollection = ClassGetIPCS.GetGeminiNetworkInterfaces(
                         ref _isCameraIPAddressWiFi);
                     AvailableCameras = upnpCollection;
                }

                return AvailableCameras;
            }
            catch (Exception)
            {
                return AvailableCameras;
            }
        }


        public string Hello()
        {
            string retVal = "Hello from camera ";
            if (Engine != null)
            {
                retVal += Engine.GetCameraInfo_Rev3().camera_serial_number.ToString();
            }

            return retVal;
        }

        public bool CameraScanningActive
        {
            get { return _cameraScanningActive; }
            set { _cameraScanningActive = value; }
        }

        private void RegisterEngines()
        {
            try
            {
                if (_ipHelper == null)
                {
                    _ipHelper = new ClassGetIPCS();
                }
                if (thread_CameraListRefresh == null)
                {
                    thread_CameraListRefresh = new Thread(
                        delegate()
                        {
							RefreshAvailableCamerasList_Async();
						});
                    thread_CameraListRefresh.Name = "GeminiPlugin.EngineManager.CameraRefreshThread";
                    thread_CameraListRefresh.Start();
                    while (!thread_CameraListRefresh.IsAlive)
                        Thread.Sleep(50);
                }

                ProcessAvailableCameraTimerEvents = true;

                StartRefreshingAvailableCamerasList();
            }
            catch (Exception)
            {
            }
        }
    }
}
