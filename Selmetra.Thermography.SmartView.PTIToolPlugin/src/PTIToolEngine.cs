using System;
using System.Collections.Generic;

using Selmetra.Thermography.IRAccess.Language;
using Selmetra.Thermography.IRAccess.Utilities;

using MediaDevices;
using PortableDevices;

namespace Selmetra.Thermography.SmartView.PTIToolPlugin
{
	public class PTIToolEngine : IDisposable
	{
		private string _deviceID = null;
		private Dictionary<string, string> _deviceProperties = null;
		private bool _updateInProgress = false;
		private string _mediaDeviceID = string.Empty;

		//overall version.conf data
		private string _versionConfContents = string.Empty;
		public string PortID
		{
			get { return _mediaDeviceID; }
		}

		//Keywords in the device version.conf file
		const string STRING_ID_MODEL = "Model";
		const string STRING_ID_MANUFACTURER = "Manufacturer";
		const string STRING_ID_DEVICE_SERIAL_NUMBER = "Camera Serial";
		const string STRING_ID_SOFTWARE_VERSIONS = "App";
		const string STRING_ID_MANUFACTURER_MODEL = "ManufacturerModel";

		//for updating firmware
		const string STRING_ID_SWUPDATE = "SWUPDATE";

		//the serial number & version of the camera
		private string _publishedFWManifest = string.Empty;
		string _manifestCheckResults = string.Empty;


		private bool? _isFirmwareUpdateNeeded = null;
		private bool _devicePowerTooLowToUpdateFW = false;


		public PTIToolEngine()
		{

		}

		public bool OpenConnection(string deviceID, string versionConfContents)
		{
			_mediaDeviceID = deviceID;

			//parse the version.cong file into PTIToolModule known fields/data
			_versionConfContents = versionConfContents;
			// The file is split on CRLF only, so a version file with bare LF line endings yields
			// one long line that fails the two-part split below and leaves every property unset.
			string[] topLevelArr = versionConfContents.Split(new string[] { "\r\n" },  StringSplitOptions.RemoveEmptyEntries);
			_deviceProperties = new Dictionary<string, string>();
			foreach(string thisString in topLevelArr)
			{
				// A line with more than one '=' splits into three or more parts and is skipped
				// entirely, so values containing '=' are never stored.
				string[] keyValue = thisString.Split('=');
				if( null != keyValue
					&& 2 == keyValue.Length)
				{
					// Indexer assignment means a repeated key keeps its last value instead of
					// throwing.
					_deviceProperties[keyValue[0]] = keyValue[1];
				}
			}

			_deviceID = string.Empty;
			// TryGetValue sets _deviceID to null on a miss, so the fallback text is needed before
			// Split is called on it below.
			if( false == _deviceProperties.TryGetValue(STRING_ID_DEVICE_SERIAL_NUMBER, out _deviceID))
			{
				_deviceID = "Unknown camera";
			}
			
			string cameraModel = string.Empty;
			if( false == _deviceProperties.TryGetValue(STRING_ID_MODEL, out cameraModel))
			{
				// When no Model key exists, a serial of the form "X-Y" supplies X as the model;
				// any other number of dashes leaves the model unknown.
				string[] deviceIDArr = _deviceID.Split(new char[] { '-' });
				if( null != deviceIDArr
					&& 2 == deviceIDArr.Length)
				{
					_deviceProperties[STRING_ID_MODEL] = deviceIDArr[0];
				}
			}

			return true;
		}

		public bool ReopenConnection()
		{
			return true;
		}

		public void Dispose()
		{
		}

		public string DeviceModel
		{
			get
			{
				if (null != _deviceProperties
					&& _deviceProperties.ContainsKey(STRING_ID_MODEL))
				{
					return _deviceProperties[STRING_ID_MODEL];
				}
				return "Unknown Model";
			}
		}
		public string DeviceSerialNumber
		{
			get
			{
				lock (MediaDevicesUtilities.LockObject)
				{
					if (null == _deviceProperties)
					{
						// The result of this lookup is discarded and never fills
						// _deviceProperties, so after the call the value stays null and the
						// fallback text is returned.
						MediaDevicesUtilities.FindMediaDevice(_mediaDeviceID);
					}

					if (null != _deviceProperties
						&& _deviceProperties.ContainsKey(STRING_ID_DEVICE_SERIAL_NUMBER))
					{
						return _deviceProperties[STRING_ID_DEVICE_SERIAL_NUMBER];
					}
				}
				return "Unknown Serial Number";
			}
		}

		public string MediaDeviceID
		{
			get { return _mediaDeviceID; }
		}
		

		public string DeviceFWVersion
		{
			get
			{
				// Unlike the neighbouring properties there is no null check, so reading this
				// before OpenConnection throws.
				if (_deviceProperties.ContainsKey(STRING_ID_SOFTWARE_VERSIONS))
				{
					return _deviceProperties[STRING_ID_SOFTWARE_VERSIONS];
				}
				return "Unknown FW Version";
			}
		}
		public MediaDevice PTITool_MediaDevice
		{
			get { return MediaDevicesUtilities.FindMediaDevice(_mediaDeviceID); }
		}
		
		/// <summary>
		/// If this value is not blank, the host system has detected a firmware update in the main server program
		/// directory, so we can present it to the end user as an option (present effective if the device is 
		/// actively in preview mode).
		/// </summary>
		public string FirmwareManifestFile
		{
			get { return _publishedFWManifest; }
			set { _publishedFWManifest = value; }
		}

		public bool DevicePowerTooLowToUpdateFW
		{
			get { return _devicePowerTooLowToUpdateFW; }  
			set { _devicePowerTooLowToUpdateFW = value; } 
		}

		/// <summary>
		/// The answer is cached after the first successful check; changing FirmwareManifestFile
		/// later has no effect because _isFirmwareUpdateNeeded is never reset.
		/// </summary>
		public bool IsFirmwareUpdateNeeded()
		{
			bool bIsUpdateNeeded = false;

			if (false == _isFirmwareUpdateNeeded.HasValue)
			{
				_manifestCheckResults = string.Empty;
				try
				{
					string readDeviceFWVersion = string.Empty;
					string leadingZeroPath = FirmwareManifestFile;

					if (_deviceProperties.TryGetValue(PTIToolEngine.STRING_ID_SOFTWARE_VERSIONS,
						out readDeviceFWVersion))
					{
						//SUPER IMPORTANT:
						//When comparing difference, use only major/minor version [and not build number or alpha/beta/etc. version]
						if (readDeviceFWVersion.IndexOf("alpha") > 0)
						{
							readDeviceFWVersion = readDeviceFWVersion.Remove(readDeviceFWVersion.IndexOf("alpha"));
						}
						if (readDeviceFWVersion.IndexOf("beta") > 0)
						{
							readDeviceFWVersion = readDeviceFWVersion.Remove(readDeviceFWVersion.IndexOf("beta"));
						}
						if (readDeviceFWVersion.IndexOf("_Release") > 0)
						{
							readDeviceFWVersion = readDeviceFWVersion.Remove(readDeviceFWVersion.IndexOf("_Release"));
						}

						// Only "_Release" is stripped from the manifest value; alpha or beta
						// markers there stay and make int.Parse throw later.
						if (leadingZeroPath.IndexOf("_Release") > 0)
						{
							leadingZeroPath = leadingZeroPath.Remove(leadingZeroPath.IndexOf("_Release"));
						}

						// Splitting on 'V' turns "V3.2" into "3.2"; a version without any 'V'
						// passes through whole. An empty version leaves the array empty and [0]
						// throws.
						string[] deviceVersionNum = readDeviceFWVersion.Split(new char[] { 'V' }, StringSplitOptions.RemoveEmptyEntries);
						
						// The equality test uses the unstripped FirmwareManifestFile, so a
						// manifest ending in "_Release" never matches here and falls through to
						// the numeric comparison.
						if ( (string.IsNullOrEmpty(FirmwareManifestFile))
							|| (0 == deviceVersionNum[0].CompareTo(FirmwareManifestFile)) )
						{
							//Instruct the UI that we don't want to bother with this firmware version, either because all 
							//update are canceled, or we are already on the humber that the host software is telling us to upgrade to.
							_isFirmwareUpdateNeeded = new Nullable<bool>(false);
						}
						else
						{
							string[] deviceVersionComponent = deviceVersionNum[0].Split(new char[] { '.' }, StringSplitOptions.RemoveEmptyEntries);
							string[] manifestVersionComponent = leadingZeroPath.Split(new char[] { '.' }, StringSplitOptions.RemoveEmptyEntries);

							//Now...check to see if the FW numbers on the device are lower than the host's

							//Check each version number one at a time, and if the one in the incoming image directory is 
							//higher than the one on the device, return true.
							//if the incoming version is lower, return false
							//if the incoming version is the same, continue to the next number
							bool updateNeeded = true;
							// The loop length follows the device's component count; a manifest
							// with fewer components throws on the index, and extra manifest
							// components are ignored. Example: device "3.2" vs manifest "3.10"
							// compares 3=3, then 2<10, so an update is needed.
							for (int ind = 0; ind < deviceVersionComponent.Length; ind++)
							{
								int deviceVersionComponentInt = int.Parse(deviceVersionComponent[ind]);
								int manifestVersionComponentInt = int.Parse(manifestVersionComponent[ind]);

								//if the numbers match and more follow, go on to the next number
								if ((deviceVersionComponentInt == manifestVersionComponentInt)
									&& (ind < (deviceVersionComponent.Length - 1)))
								{
									continue;
								}

								if (deviceVersionComponentInt < manifestVersionComponentInt)
								{
									// Breaking here leaves updateNeeded true: the manifest is
									// newer at the first differing component.
									break;
								}
								else if (deviceVersionComponentInt >= manifestVersionComponentInt)
								{
									// Equal on the last component or higher anywhere means the
									// device is current or newer.
									updateNeeded = false;
									break;
								}
							}
							_isFirmwareUpdateNeeded = new Nullable<bool>(updateNeeded);
						}
					}
					else
					{
						//Somehow no FW details on the device, so we don't have a braintrust to base any 
						//determination off of, so decline to give an update decision.
						_isFirmwareUpdateNeeded = new Nullable<bool>(false);
					}

					// Any parse or index failure skips this line, leaving the cache null and
					// returning false, so the check is retried on the next call.
					bIsUpdateNeeded = _isFirmwareUpdateNeeded.Value;
				}
				catch (Exception)
				{
				}
			}
			else
			{
				bIsUpdateNeeded = _isFirmwareUpdateNeeded.Value;
			}
			return bIsUpdateNeeded;
		}

		public List<string> RemoteCommand_GetFileHierarchy()
		{
			List<string> returnVal = new List<string>();
			MediaDevice device = null;

			// All device sessions share MediaDevicesUtilities.LockObject so connect/disconnect
			// pairs from the polling thread and commands never interleave.
			lock (MediaDevicesUtilities.LockObject)
			{
				device = PTITool_MediaDevice;

				try{
					//Source image can only appear in the GCamera/SourceImage              
					device.Connect(MediaDevices.MediaDeviceAccess.Default, MediaDevices.MediaDeviceShare.Default);

					// The leading "/.+/" pattern matches the folder under any storage root, so
					// every matching storage contributes its files.
					string searchForFolderPath = "/.+/" + @"DCIM/GCamera/SourceImage";
					List<MediaDirectoryInfo> sourceImageDirs = MediaDevicesUtilities.FindFolderRecursive(device, searchForFolderPath);
					foreach( MediaDirectoryInfo di in sourceImageDirs)
					{
						returnVal.AddRange(MediaDevicesUtilities.FindAllFileNames(searchForFolderPath, di, null));
					}
				}catch( Exception )
				{
					//if this doesn't work, we are done.  
				}
				// Disconnect runs after the catch so a failed search still releases the device; a
				// null device from the lookup throws here.
				device.Disconnect();
			}
			return returnVal;
		}

		public bool RemoteCommand_DELETE_ALL_FILES()
		{
			bool returnVal = false;
			MediaDevice device = null;

			lock (MediaDevicesUtilities.LockObject)
			{
				device = PTITool_MediaDevice;

				// Connect sits outside the try, so a connection failure throws to the caller
				// instead of returning false.
				device.Connect(MediaDevices.MediaDeviceAccess.Default, MediaDevices.MediaDeviceShare.Default);

				try{
					string searchForFolderPath = "/.+/" + @"DCIM/GCamera/SourceImage";
					List<MediaDirectoryInfo> sourceImageFiles = MediaDevicesUtilities.FindFolderRecursive(device, searchForFolderPath);
					foreach( MediaDirectoryInfo di in sourceImageFiles)
					{
						List<string> archiveFileList = MediaDevicesUtilities.FindAllFileNames("/", di, null);
						foreach (string thisFilename in archiveFileList)
						{
							device.DeleteFile(thisFilename);
						}
					}
					returnVal = true;
				}catch(Exception)
				{
					//This should only happen if the folder wasn't there.
				}
				if (null != device)
				{
					device.Disconnect();
				}
			}
			// Returns true once every file found has been deleted.
			return returnVal;
		}
		public bool RemoteCommand_DELETE_FILE(string filename)
		{
			// A null device from the lookup throws on Connect rather than producing false.
			bool returnVal = true;
			MediaDevice device = null;

			lock (MediaDevicesUtilities.LockObject)
			{
				device = PTITool_MediaDevice;

				device.Connect(MediaDevices.MediaDeviceAccess.Default, MediaDevices.MediaDeviceShare.Default);

				try{
					device.DeleteFile(filename);
					returnVal = true;
				}catch(Exception)
				{
					//This should only happen if the folder wasn't there.
					returnVal = false;
				}
				if (null != device)
				{
					device.Disconnect();
				}
			}
			//Return whether or not the file was deleted.
			return returnVal;
		}

		//Yes, I know this is weird for a GET command, but the normal version doesn't naturally allow for acquisition
		//of randomized files.
		public byte[] RemoteCommand_GETFILE(string filename)
		{
			byte[] returnVal = null;
			MediaDevice device = null;

			lock (MediaDevicesUtilities.LockObject)
			{
				device = PTITool_MediaDevice;
				device.Connect(MediaDevices.MediaDeviceAccess.Default, MediaDevices.MediaDeviceShare.Default);

				try{
					MediaFileInfo fileToGet = MediaDevicesUtilities.FindFile(device.GetRootDirectory(), filename);

					//if we found it, then download it.
					if (null != fileToGet)
					{
						// The stream is read in one call of the file's length cast to int; files
						// of 2 GB or more cannot be read this way. The reader is never closed.
						EndianBinaryReader strm = new EndianBinaryReader(fileToGet.OpenRead());
						returnVal = strm.ReadBytes((int)fileToGet.Length);
					}

				}catch (Exception)
				{
					//if this doesn't work, we are done.  
				}
				if (null != device)
				{
					device.Disconnect();
				}
			}
			//Return the file contents, or null if we didn't find the file.
			return returnVal;
		}

		public bool RemoteCommand_STARTUPDATE()
		{
			bool returnVal = false;
			// The lock is taken and released with no work, so this always returns false.
			lock (MediaDevicesUtilities.LockObject)
			{
			}
			return returnVal;
		}
	}
}
