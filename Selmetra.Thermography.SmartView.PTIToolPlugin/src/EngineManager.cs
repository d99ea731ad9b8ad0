using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using Microsoft.Win32;
using System.Windows.Forms;

using MediaDevices;
using PortableDevices;

using Selmetra.Thermography.IRAccess.Language;
using Selmetra.Thermography.SmartView.PTIToolPlugin;
using Selmetra.Thermography.IRAccess.Utilities;

using Ionic.Zip;

namespace Selmetra.Thermography.SmartView.PTIToolPlugin
{
	/// <summary>
	/// Only one connected state exists; the state carries no detail on which camera is attached.
	/// </summary>
	public enum EngineState
	{
		NOT_CONNECTED,
		ENGINE_CONNECTED_WINUSB,
	}
	public class ConnectEventArgs : EventArgs
	{
		/// <summary>
		/// Indicate whether the device is connected
		/// </summary>
		public readonly bool Connected;
		public readonly string DevicePath;
		public readonly string DeviceVersionConfContents;

		/// <summary>
		/// Constructor
		/// </summary>
		/// <param name="connected"></param>
		public ConnectEventArgs(bool connected)
		{
			Connected = connected;
		}

		/// <summary>
		/// Constructor
		/// </summary>
		/// <param name="devicePath"></param>
		/// <param name="connected"></param>
		public ConnectEventArgs(string devicePath, string deviceVersionConfContents, bool connected)
		{
			Connected = connected;
			DevicePath = devicePath;
			DeviceVersionConfContents = deviceVersionConfContents;
		}
	}

	public class EngineManager
	{
		public event EventHandler ConnectionChanged;

		#region data

		PTIToolEngine engine;
		EngineState engineState;

		bool _stopRequested = false;
		bool _pauseRequested = false; //For the FW update interruption

		Thread thread_CameraListRefresh = null;
		private System.Windows.Forms.Timer _refreshAvailableCameraTimer;
		private bool _processAvailableCameraTimerEvents = false;
		private string currentConnectedDevice = string.Empty;

		//List of Camera driver_ids detected during FindXDevice() calls
		private Dictionary<string, string> _detectedDeviceInfo = new Dictionary<string, string>();

		Dictionary<string, bool> _firmwareUpdateDeclined = new Dictionary<string, bool>();

		/// <summary>
		/// Might be a problem;  A busy IR-160 might get blown off-line during a UI change (say, a page switch to the camera 
		/// install page), thus removing it from this list & breaking connectivity.
		/// </summary>
		Dictionary<string, string> _availableSerialDevices = new Dictionary<string, string>();
        #endregion
        bool _cameraScanningActive = true;

		string _zipFilename = string.Empty;

		#region methods
		/// <summary>
		/// initializes communication engine from a handle
		/// </summary>
		/// <param name="devicePath"></param>
		public void AddEngine(string devicePath, string deviceVersionConfString, EngineState state)
		{
			try
			{
				//an engine already exists, check if belongs to the same camera...
				if (this.engine != null && this.engine.MediaDeviceID.CompareTo(devicePath) != 0)
				{
					//kill old engine
					this.engine.Dispose();
					this.engine = null;
				}
				if (this.engine == null)
				{
					//create a new engine
					engine = new PTIToolEngine();
					// OpenConnection always returns true as shown, so this cleanup branch does not
					// run.
					if (!engine.OpenConnection(devicePath, deviceVersionConfString))
					{
						engine.Dispose();
						engine = null;
						return;
					}
				}
				SetState(state);
			}
			catch (Exception)
			{
				string message = LanguageLookup.GetString("MESSAGE_UNABLE_TO_CONNECT_TO_CAMERA") +
									Environment.NewLine +
									LanguageLookup.GetString("MESSAGE_PLEASE_RESTART_CAMERA");
				string title = LanguageLookup.GetString("STR_ERROR");
				// Errors are shown in a message box, which blocks the calling thread; when called
				// from the polling thread that pauses scanning until dismissed.
				MessageBox.Show(message, title, MessageBoxButtons.OK, MessageBoxIcon.Information);
				return;
			}
		}

		public string GetDeviceInfo(bool verbose)
		{
			string info = String.Empty;
			if (this.engine == null)
			{
				return info;
			}
			return info;
		}

		public EngineManager()
		{
			//get the list of supported libraries
			RegisterEngines();
		}

		/// <summary>
		/// Allows access to the engine object
		/// </summary>
		public PTIToolEngine Engine
		{
			get { return this.engine; }
		}

		/// <summary>
		/// Indicates whether this engine is connected to an actual camera
		/// </summary>
		public EngineState State
		{
			get { return this.engineState; }
		}

		/// <summary>
		/// Defines whether this engine is connected to a camera.
		/// </summary>
		/// <param name="theState">Whether the engine is connected withto or disconnected from a camera.</param>
		private void SetState(EngineState theState)
		{
			engineState = theState;
		}

		/// <summary>
		/// Access to the dictionary of cameras for which the end user has cancelled firmware updates.  Most likely since
		/// we detected the PTI-Tool firmware has been accidentally updated to >= V4.0.
		/// </summary>
		public Dictionary<string, bool> FirmwareUpdateDeclined
		{
			get { return _firmwareUpdateDeclined; }
		}

		private void RemoveEngine(string handleDevice)
		{
			SetState(EngineState.NOT_CONNECTED);

			if (engine != null)
			{
				// The engine is dropped without Dispose; PTIToolEngine.Dispose does nothing, so no
				// resources leak as shown.
				engine = null;
			}    
		}

		#region event methods
		//this is a normal event handler
		public void engineConnect(object sender, ConnectEventArgs e)
		{
			if (e != null)
			{
				AddEngine(e.DevicePath, e.DeviceVersionConfContents, EngineState.ENGINE_CONNECTED_WINUSB);
				
			}
			else
			{
				RemoveEngine(null);
			}
		}
		#endregion event methods

		public void StopThreads()
		{
			_stopRequested = true;

			if (thread_CameraListRefresh != null)
			{
				// Abort is retried every 50 ms until the thread dies; Thread.Abort raises
				// ThreadAbortException inside the loop, which its catch cannot swallow for good.
				while (thread_CameraListRefresh.IsAlive)
				{
					System.Threading.Thread.Sleep(50);
					thread_CameraListRefresh.Abort();
				}
				thread_CameraListRefresh = null;
			}

			if (_refreshAvailableCameraTimer != null)
			{
				_refreshAvailableCameraTimer.Enabled = false;
			}
		}

		/// <summary>
		/// Collections of camera IDs and file content (which contains the camera serial number).
		/// Key=Device Driver ID
		/// Value=version.conf content
		/// </summary>
		public Dictionary<string, string> AvailableSerialDevices
		{
			get { return _availableSerialDevices; }
			set { _availableSerialDevices = value; }
		}

		public bool ProcessAvailableCameraTimerEvents
		{
			get { return _processAvailableCameraTimerEvents; }
			set { _processAvailableCameraTimerEvents = value; }
		}

		private void RegisterEngines()
		{

			try
			{
				//we refresh available cameras list in a second thread...
				if (null == thread_CameraListRefresh)
				{
					// The background thread replaces the timer in practice:
					// _refreshAvailableCameraTimer is never created, so every timer call below is
					// skipped.
					thread_CameraListRefresh = new Thread(()=> RefreshAvailableCamerasList_Async());
					thread_CameraListRefresh.Name = "PTIToolPlugin.EngineManager.CameraRefreshThread";
					thread_CameraListRefresh.Start();
					// Waits until the thread is running so StopThreads cannot see a thread that
					// has not yet started.
					while (false == thread_CameraListRefresh.IsAlive)
					{
						System.Threading.Thread.Sleep(50);
					}
				}

				ProcessAvailableCameraTimerEvents = true;
				StartRefreshingAvailableCamerasList();
			}
			catch (Exception)
			{
			}
		}

		/// <summary>
		/// On some updates (whether a firmware load, calibration import or mfg file copy),
		/// STOP the camera-activity polling.
		/// </summary>
		public void StopRefreshingAvailableCamerasList()
		{
			if( null != _refreshAvailableCameraTimer )
			{
				_refreshAvailableCameraTimer.Stop();
			}
			// _pauseRequested is what actually halts polling, since the timer is always null.
			_pauseRequested = true;
		}

		/// <summary>
		/// On some updates (whether a firmware load, calibration import or mfg file copy), 
		/// RESUME the camera-activity polling.
		/// </summary>
		public void StartRefreshingAvailableCamerasList()
		{
			if( null != _refreshAvailableCameraTimer )
			{
				_refreshAvailableCameraTimer.Start();
			}
			_pauseRequested = false;
		}

		public void RefreshAvailableCamerasList_Async()
		{
			// Polls every 5 seconds; _stopRequested is read without synchronization from another
			// thread.
			while (!_stopRequested)
			{
				try{
					if (!_pauseRequested)
					{
						RefreshAvailableCamerasTimerEventProcessor(null, null);
					}
				}catch (Exception)
				{
				}
				//let the thread sleep until time elapses.
				System.Threading.Thread.Sleep(5000);
			}
		}
		/// <summary>
		/// Obtaining list of cameras is a synchronous function; calling it from a simple time event would
		/// create too many overlaps; so keep at most only 1 REFRESH function executing at any time.  Too,
		/// stop the timer until the function returns.
		/// IF there isn't a current engine, create one.
		/// IF the current engine is no longer connected, null it out.
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		public void RefreshAvailableCamerasTimerEventProcessor(System.Object sender, System.EventArgs e)
		{
			if( true == ProcessAvailableCameraTimerEvents )
			{
				try{
					// Polling is paused during the check so a long device scan cannot overlap
					// another, then resumed unless a stop was requested meanwhile. Resuming here
					// also clears a pause set by a firmware update in progress.
					StopRefreshingAvailableCamerasList();
					CheckConnectionStatus(sender, e);
				}
				finally
				{
					if (false == _stopRequested)
					{
						StartRefreshingAvailableCamerasList();
					}
				}
			}
		}

		/// <summary>
		/// Helper function for the timer-driven refresh of the available devices list
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		private void CheckConnectionStatus(System.Object sender, System.EventArgs e)
		{
			bool foundConnectedCamera = false;
			ConnectEventArgs ceArgs = null;

			//collect a list of cameras pressent
			RefreshAvailableCamerasCollection();
			Dictionary <string, string> currentAvailableDevices = this.AvailableSerialDevices;
			// Only the first device in dictionary order is used; other connected cameras are
			// ignored.
			foreach (string aKey in currentAvailableDevices.Keys)
			{
                foundConnectedCamera = true;
                ceArgs = new ConnectEventArgs(aKey, currentAvailableDevices[aKey], true);
                break;
			}
			EngineState previousEngineState = engineState;

			//No camera existed in the available serial ports, so get rid of the engine.
			if (0 == currentAvailableDevices.Count)
			{
				if (false == foundConnectedCamera)
				{
					engine = null;
					engineState = EngineState.NOT_CONNECTED;
					currentConnectedDevice = string.Empty;

					if (previousEngineState != engineState)
					{
						if (null != ConnectionChanged)
						{
							ConnectionChanged(sender, e);
						}
					}
				}
			}

			//Since we don't have an existing engine & we detected a camera,
			//make the engine.
			if (string.IsNullOrEmpty(currentConnectedDevice))
			{
				if (currentAvailableDevices.Count > 0)
				{
					// The engine is made first, so that listeners see the connected state.
					engineConnect(sender, ceArgs);
					if (engine != null)
					{
						currentConnectedDevice = ceArgs.DevicePath;
					}
					if (null != ConnectionChanged)
					{
						// Listeners receive ConnectEventArgs for a connection but plain EventArgs
						// (or null) for a loss, so they must check the argument type.
						ConnectionChanged(sender, ceArgs);
					}
				}
			}
		}
		/// <summary>
		/// Initialize or refresh the list of cameras connected and running the PTIService storage room system
		/// </summary>
		/// <returns>An array of strings representing the cameras on the system.</returns>
		public Dictionary <string, string> RefreshAvailableCamerasCollection()
		{
			try
			{
				// Locks on this, which any caller holding the manager can also lock.
				lock (this)
				{
					//MTP Device magic to get the list with contents of the file
					string searchForFolderPath = "/.+/" + @"GCameraExt/Update";
					Dictionary <string, string> cams = GetDeviceIds(searchForFolderPath, "version.conf");
					this.AvailableSerialDevices = cams;
				}

				//Avoid "No device with DeviceId" exceptions when the device has been unplugged
				//Without this call, MediaDevices.MediaDevice.GetDevices() does NOT return cached result after a device is unplugged.
				//WARNING: The call to PortableDevice.Connect() is crucial to make the device connection perfectly seamless. 
				//Keep it until we understand exactly when to call PortableDeviceCollection.Refresh() to stay in synch with the device state.
				foreach (string driverID in this.AvailableSerialDevices.Keys)
				{
					PortableDevice device = new PortableDevice(driverID);
					device.Connect();
					device.Disconnect();
				}
			}
			catch (Exception)
			{
			}
			return this.AvailableSerialDevices;
		}


		private Dictionary<string, string> GetDeviceIds_PortableDevices(string matchingPath, string versionFilename)
		{
			Dictionary<string, string> deviceIdAndContentsArr = new Dictionary<string, string>();
			PortableDeviceCollection devices = null;

			try
			{
				devices = new PortableDeviceCollection();
				devices.Refresh();

			}catch (Exception)
			{
			}

			int numDevices = 0;
			// If the collection constructor or Refresh threw, devices is null and this loop
			// throws.
			foreach (PortableDevice dev in devices)
			{
				numDevices++;

				dev.Connect();

				//Get all RootDirs 
				PortableDeviceFolder rootDir = (PortableDeviceFolder)dev.GetContents();
				string[] matchingPathArr = matchingPath.Split('/');
				if( (0 != matchingPathArr.Length)
					&& string.IsNullOrEmpty(matchingPathArr[0]) )
				{
					matchingPathArr = matchingPath.Substring(1).Split('/');
				}
                // Only the first entry under the device root is searched, so a second storage is
                // never checked.
                PortableDeviceFolder matchingFolder = rootDir.Files[0] as PortableDeviceFolder;
				matchingFolder = PortableDeviceUtilities.FindFolder(matchingFolder, matchingPathArr);

				if (null != matchingFolder)
				{
					try
					{
						PortableDeviceFile versionFile = PortableDeviceUtilities.FindFile(matchingFolder, versionFilename);
						byte[] silly = dev.DownloadFileToStream(versionFile);

						TextReader serialNumReader = new StreamReader(new MemoryStream(silly));
						string nextLine = serialNumReader.ReadLine();
						string cameraSerial = string.Empty;
						while (!string.IsNullOrEmpty(nextLine))
						{
							if (nextLine.StartsWith("Camera Serial"))
							{
								string[] items = nextLine.Split('=');
								if ((items.Length > 1) && (false == string.IsNullOrEmpty(items[1])))
								{
									cameraSerial = items[1];
									break;
								}
								break;
							}
							nextLine = serialNumReader.ReadLine();
						}
						if (false == string.IsNullOrEmpty(cameraSerial))
						{
							//gotta reset the stream position & reread
							serialNumReader = new StreamReader(new MemoryStream(silly));
							string versionFileContentsStr = serialNumReader.ReadToEnd();

							// The key is prefixed with a running count and a space, so it is not a
							// bare device id and cannot be passed to FindMediaDevice directly.
							deviceIdAndContentsArr.Add(numDevices.ToString() + " " + dev.DeviceId, versionFileContentsStr);
						}
					}catch (Exception)
					{
					}
				}
				dev.Disconnect();
			}
			return deviceIdAndContentsArr;
		}
		/// <summary>
		/// Acquires the cameras connected to the system and the current firmware version
		/// </summary>
		/// <returns>Array of device_id strings</returns>
		private Dictionary<string, string> GetDeviceIds(string matchingPathRegExp, string versionFilename)
		{
			Dictionary<string, string> deviceIdAndContentsArr = new Dictionary<string, string>();
			int numDevices = 0;

			lock (MediaDevicesUtilities.LockObject)
			{ 
				IList<MediaDevice> devices = MediaDevice.GetDevices().ToList();

				IList<string> discoveredDeviceIDs = new List<string>();

				foreach (MediaDevice dev in devices)
				{
					if (null != dev)
					{
						string thisDeviceIdStr = dev.DeviceId;
						if (false == string.IsNullOrEmpty(thisDeviceIdStr))
						{
							//remember the detected devices for later removal
							discoveredDeviceIDs.Add(thisDeviceIdStr);

							// Each device is scanned once and cached; its version file is not
							// reread until the device disappears, so a firmware change is seen
							// only after reconnecting.
							if (false == _detectedDeviceInfo.Keys.Contains(thisDeviceIdStr))
							{
								string versionFileContentsStr = string.Empty;
								bool versionFileReadFailed = false;
								numDevices++;
								try
								{
									dev.Connect(MediaDeviceAccess.Default, MediaDeviceShare.Default);
								}
								catch (Exception)
								{
									// A device that fails to connect is skipped, not the whole scan.
									continue;
								}

								List<MediaDirectoryInfo> matchingFolders = MediaDevicesUtilities.FindFolderRecursive(dev, matchingPathRegExp);
								foreach (MediaDirectoryInfo thisMatchedPath in matchingFolders)
								{
									MediaFileInfo versionFile = MediaDevicesUtilities.FindFile(thisMatchedPath, versionFilename);
									if (null != versionFile)
									{
										try
										{
											StreamReader reader = versionFile.OpenText();
											string serialNumReader = reader.ReadLine();
											string cameraSerial = string.Empty;
											// Stops at the first empty line, so a Camera Serial
											// entry after a blank line is not found.
											while (!string.IsNullOrEmpty(serialNumReader))
											{
												if (serialNumReader.StartsWith("Camera Serial"))
												{
													string[] items = serialNumReader.Split('=');
													if ((items.Length > 1) && (false == string.IsNullOrEmpty(items[1])))
													{
														cameraSerial = items[1];
														break;
													}
													// The first "Camera Serial" line ends the search
													// even when its value is empty.
													break;
												}
												serialNumReader = reader.ReadLine();
											}
											reader.Close();
											if (false == string.IsNullOrEmpty(cameraSerial))
											{
												//gotta reset the stream position & reread
												reader = versionFile.OpenText();
												versionFileContentsStr = reader.ReadToEnd();
												reader.Close();
											}
										}
										catch (Exception)
										{
											versionFileReadFailed = true;
										}
									}
								}
								// A device with no serial is cached with empty contents so it is
								// not rescanned each poll, and is filtered out of the result
								// below; one whose version file could not be read is not cached,
								// so the next poll reads it again.
								if (!versionFileReadFailed)
								{
									_detectedDeviceInfo.Add(thisDeviceIdStr, versionFileContentsStr);
								}
								dev.Disconnect();
							}
						}
					}
				}

				// Walk through the main dictionary & see if we have any Devices that don't exist anymore.
				// If any don't exist, they should be removed from the cache--so if they return later we re-detect 
				// the camera and hopefully the engine gets recreated.
				if (discoveredDeviceIDs.Any())
				{
					// Iterates backwards by index because entries are removed during the walk;
					// ElementAt on a Dictionary is linear, which is fine for a handful of devices.
					for (int ind = _detectedDeviceInfo.Count - 1; ind >= 0; ind--)
					{
						KeyValuePair<string, string> checkDeviceIdForRemoval = _detectedDeviceInfo.ElementAt(ind);
						if (string.IsNullOrEmpty(discoveredDeviceIDs.FirstOrDefault(x => x.Equals(checkDeviceIdForRemoval.Key))))
						{
							_detectedDeviceInfo.Remove(checkDeviceIdForRemoval.Key);
						}
					}
				}

				//clear out all cameras
				else
				{
					_detectedDeviceInfo.Clear();
				}
						

			}

			// Returns a copy, so callers cannot change the cache.
			return _detectedDeviceInfo.
				Where(x => !string.IsNullOrEmpty(x.Value)).
				ToDictionary(z => z.Key, z => z.Value);
		}

		#region legacy interface
		public string Hello()
		{
			string message = "Hello from Muse ";
			if (this.Engine == null)
			{
				return message;
			}
			return message;
		}

		/// <summary>
		/// Other code may set an interruption of FW version polling (such at when the host EXE is doing something else
		/// that requires bandwidth, such as updating another camera.
		/// </summary>
		public bool CameraScanningActive
		{
			get { return _cameraScanningActive; }
			set { _cameraScanningActive = value; }
		}

		public bool UpdateFirmware(string zipFilename, EventHandler UploaderProgressCallback, FirmwareUploader.UploadFinishedHandler UploaderUploadFinishedCallback)
		{
			_zipFilename = zipFilename;

			UploaderProgressChanged = UploaderProgressCallback;
			UploadFinished = UploaderUploadFinishedCallback;
			_progressPercent = 0;
			// Runs synchronously on the calling thread despite _firmwareUpdateThread existing; the
			// call blocks for at least 10 seconds per archive entry plus 20 seconds, and always
			// returns true.
			this.StartFirmwareUpdateProcess();
			return true;
		}
		public int ProgressPercent
		{
			get
			{
				if (_totalBytesToTransfer > 0)
				{
					// Multiplies before dividing to keep integer precision; for example 3 of 8
					// bytes gives 300/8 = 37.
					return (int)((100 * _totalBytesTransferred) / _totalBytesToTransfer);
				}
				return 0;
			}
		}


		private EventHandler UploaderProgressChanged;

		private FirmwareUploader.UploadFinishedHandler UploadFinished;
		private Thread _firmwareUpdateThread;
		private long _totalBytesToTransfer;
		private long _totalBytesTransferred;
		private int _progressPercent = 0;
		private static System.Threading.CancellationTokenSource _cts;

		/// <summary>
		/// Update Start (and invoke following steps)
		/// </summary>
		public void StartFirmwareUpdateProcess()
		{
			bool bSuccess = true;
			try{
				_progressPercent = 0;

				//Stop connection polling while we're updating
				this.StopRefreshingAvailableCamerasList();
				this.StopThreads();

				_totalBytesToTransfer = 0;
				_totalBytesTransferred = 0;

				using(ZipFile package = new ZipFile(_zipFilename))
				{
					_totalBytesToTransfer = _totalBytesToTransfer;
					foreach (ZipEntry dataFile in package.Entries)
					{
						// The total includes directory entries with size zero; progress reaches
						// 100 only if every entry's contents are fully read.
						_totalBytesToTransfer += dataFile.UncompressedSize;
					}

					foreach (ZipEntry dataFile in package.Entries)
					{
						byte[] fileContents = GetFileContentsFromZip(package, dataFile.FileName);
						// Directory entries yield a null or empty buffer; a null here throws in
						// the upload and aborts the remaining files.
						ExecutePutFile(fileContents, "/.+/" + @"GCameraExt/Update", dataFile.FileName, Engine.MediaDeviceID);


						// Waits 10 seconds after each file, presumably for the camera to process
						// it before the next upload.
						System.Threading.Thread.Sleep(10000); 
						_totalBytesTransferred += fileContents.Length;
						if (UploaderProgressChanged != null)
						{
							UploaderProgressChanged(this, new EventArgs());
						}
					}
				}
			}
			catch (Exception)
			{
				MessageBox.Show(
					LanguageLookup.GetString("MESSAGE_FAILED_TO_UPLOAD_FIRMWARE"),
					LanguageLookup.GetString("CAMERA_FIRMWARE"), MessageBoxButtons.OK,
					MessageBoxIcon.Warning,
					MessageBoxDefaultButton.Button1,
					MessageBoxOptions.DefaultDesktopOnly);
				bSuccess = false;
			}
			//Sleep to give the device a chance to unlock the file system and reboot
			System.Threading.Thread.Sleep(20000); 

			if (UploadFinished != null)
			{
				UploadFinished(null, new UpdateCompleteEventArgs(bSuccess));
			}

			//Start connection polling.
			_stopRequested = false;
			RegisterEngines();
		}
		#endregion legacy interface


		#region Helper functions for unzippin' and readin contents

		/// <summary>
		/// A zip package doesn't really know what files it contains, so we have to cycle thru until the engine finds one with the right name.
		/// </summary>
		/// <param name="package">ZipFile package.</param>
		/// <param name="absoluteAddressWithinZip">Actually a semi-colon FW filename for the main firmware, but a file location
		/// within the archive for linux images</param>
		/// <returns>null if the file wasn't found, or a byte array of the file contents.</returns>
		static private byte[] GetFileContentsFromZip(ZipFile package, string absoluteAddressWithinZip)
		{
			byte[] returnVal = null;

			try{
				foreach (ZipEntry entry in package.Entries)
				{
					// Names are compared case-insensitively, so entries differing only in case
					// resolve to the first one.
					if ((null != entry) && (entry.FileName.ToUpper().CompareTo(absoluteAddressWithinZip.ToUpper()) == 0))
					{
						using (System.IO.MemoryStream outputMemStream = new System.IO.MemoryStream())
						{
							// Note: Zero-length stream is not valid
							entry.Extract(outputMemStream);

							// Either use the Zip Stream directly or (as I do here) buffer it;
							outputMemStream.Seek(0, System.IO.SeekOrigin.Begin);
							returnVal = new byte[entry.UncompressedSize];
							// A single Read is trusted to fill the buffer; this holds for a
							// MemoryStream, and sizes above int range would be truncated.
							outputMemStream.Read(returnVal, 0, (int)entry.UncompressedSize);
							break;
						}
					}
				}
			}catch (Exception )
			{
				returnVal = null;
			}
			return returnVal;
		}



		/// <summary>
		/// A zip package doesn't really know what files it contains, so we have to cycle thru until the engine finds one with the right name.
		/// </summary>
		/// <param name="package">ZipFile package.</param>
		/// <param name="absoluteAddressWithinZip">Actually a semi-colon FW filename for the main firmware, but a file location
		/// within the archive for linux images</param>
		/// <returns>0 if the file wasn't found, or the size of the requested file.</returns>
		static private long GetFileSizeFromZip(ZipFile package, string absoluteAddressWithinZip)
		{
			long returnVal = 0;

			try{
				foreach (ZipEntry entry in package.Entries)
				{
					if ((null != entry) && (entry.FileName.ToUpper().CompareTo(absoluteAddressWithinZip.ToUpper()) == 0))
					{
						returnVal = entry.UncompressedSize;
						break;
					}
				}
			}catch (Exception )
			{
				returnVal = 0;
			}
			return returnVal;
		}

		public static void ReportProgress(int value)
		{
			string timestamp = string.Concat("[", DateTime.Now.Ticks.ToString(), "] ");
		}

		/// <summary>
		/// Replace the contents of a file on the PTP device with it's equivalent on the host.  The device may or may not have that file already; if it 
		/// doesn't, it will be created or uploaded, whichever is normal.
		/// </summary>
		/// <param name="sourceData">File contents stored on the host side.</param>
		/// <param name="destPath">Equivalent folder that should be on the device.</param>
		/// <param name="destFilename">Equivlant filename that should be on the device.</param>
		public static void ExecutePutFile(byte[] sourceData, string destPath, string destFilename, string deviceID)
		{
			lock (MediaDevicesUtilities.LockObject)
			{
				MediaDevice device = MediaDevicesUtilities.FindMediaDevice(deviceID);
				if (null != device)
				{
					device.Connect(MediaDeviceAccess.Default, MediaDeviceShare.Default);
					List<MediaDirectoryInfo> destDirs = MediaDevicesUtilities.FindFolderRecursive(device, destPath);
					// Disconnect sits inside the loop, so a second matching folder would be used
					// after the device is already disconnected.
					foreach (MediaDirectoryInfo destDir in destDirs)
					{
						//remove any previous copy of the file
						MediaFileInfo existingFile = MediaDevicesUtilities.FindFile(destDir, destFilename);
						if (null != existingFile)
						{
							device.DeleteFile(existingFile.FullName);
						}
						device.UploadFile(new MemoryStream(sourceData), destDir.FullName + "/" + destFilename);
						device.Disconnect();
					}
				}
			}
        }

        /// <summary>
        /// Replace the contents of a file on the PTP device with it's equivalent on the host.  The device may or may not have that file already; if it 
        /// doesn't, it will be created or uploaded, whichever is normal.
        /// </summary>
        /// <param name="sourcePath">Path of the file stored on the host side.</param>
        /// <param name="destPath">Equivalent folder that should be on the device.</param>
        /// <param name="destFilename">Equivlant filename that should be on the device.</param>
        public static void ExecutePutFile(string sourcePath, string destPath, string destFilename, string deviceID)
        {
			lock (MediaDevicesUtilities.LockObject)
			{
				MediaDevice device = MediaDevicesUtilities.FindMediaDevice(deviceID);
				if (null != device)
				{
					device.Connect(MediaDeviceAccess.Default, MediaDeviceShare.Default);
					List<MediaDirectoryInfo> destDirs = MediaDevicesUtilities.FindFolderRecursive(device, destPath);
					foreach (MediaDirectoryInfo destDir in destDirs)
					{
						//remove any previous copy of the file
						MediaFileInfo existingFile = MediaDevicesUtilities.FindFile(destDir, destFilename);
						if (null != existingFile)
						{
							device.DeleteFile(existingFile.FullName);
						}
						device.UploadFile(sourcePath, destDir.FullName + "/" + destFilename);
						device.Disconnect();
					}
				}
			}
        }
		#endregion Helper functions for unzippin' and readin contents
		#endregion methods
    }
}
