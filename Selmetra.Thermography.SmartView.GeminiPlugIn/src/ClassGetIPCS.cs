/*
 * Finds cameras reachable from this PC and keeps a shared, lock-guarded registry of camera
 * entries, one per serial number, in AvailableWifiCameras. Creating a ClassGetIPCS starts one
 * SSDPListener thread per DHCP-assigned Wi-Fi address and starts a shared Windows Forms timer.
 * Every two seconds the timer handler starts listeners for any new Wi-Fi addresses and sends an
 * SSDP search on each listener. On a pool thread it also probes registry entries older than ten
 * seconds over HTTP, dropping those that stop answering. GetGeminiNetworkInterfaces builds one
 * list from USB cameras found by DNS suffix, access-point cameras found by DHCP server, an
 * optional address from the environment and the registry. The remaining static methods print
 * adapter details through an optional output delegate.
 */
#pragma warning disable CS0067, CS0169, CS0219, CS0414, CS0482, CS1591
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Net.NetworkInformation;
using System.Net;
using System.Windows.Forms;
using System.Drawing.Drawing2D;
using System.Globalization;
using System.Text;
using System.Threading;

using System.IO;

namespace Selmetra.Thermography.SmartView.GeminiPlugIn
{
	/// <summary>
	/// This class is used to cache the SSDP response data from the Gemini CaptureScope cameras.
	/// </summary>
	public class SsdpDevice
	{

		/// <summary>
		/// The URI of the CaptureScope camera.
		/// </summary>
		public string Location { get; set; }
		/// <summary>
		/// The serial number is the identity key of the registry: Add skips any device whose serial
		/// is already present, and UpdateTimeStamp finds entries by it.
		/// </summary>
		public string CameraSerial { get; set; }
		/// <summary>
		/// Set to USB or WIFI_AP by GetGeminiNetworkInterfaces for the cameras it finds itself.
		/// </summary>
		public CameraCommChannel CommChannel { get; set; }
		/// <summary>
		/// Age of the last confirmation; the timer pass re-probes an entry once it is more than
		/// _expiredEntryTime seconds older than now, then either removes it or resets this to the
		/// current time.
		/// </summary>
		public DateTime TimeStamp { get; set; }
    }

	/// <summary>
	/// This class is used to cache all CaptureScope cameras discovered by the 
	/// SSDP search M-search messages.
	/// </summary>
	public class AvailableWifiCameras
	{
		/// <summary>
		/// Every member locks this same collection, so reads, adds, removals and timestamp updates
		/// from the timer's pool thread and other threads never interleave.
		/// </summary>
		static private Collection<SsdpDevice> _availableWiFiInfrastructureCameras = new Collection<SsdpDevice>();

		/// <summary>
		/// Adds the device only when no cached entry has the same serial, so a camera that answers
		/// several searches stays in the registry once. A later duplicate is dropped without
		/// replacing the stored Location or TimeStamp.
		/// </summary>
		public static void Add(SsdpDevice addSsdpDevice)
		{
			lock (_availableWiFiInfrastructureCameras)
			{
				// Despite its name, this is set to true when a matching serial is found, and that
				// result blocks the add.
				var isUniqueDevice = false;
				foreach (var ssdpDevice in _availableWiFiInfrastructureCameras)
				{
					if (ssdpDevice.CameraSerial == addSsdpDevice.CameraSerial)
					{
						isUniqueDevice = true;
						break;
					}
				}

				if (!isUniqueDevice)
				{
					_availableWiFiInfrastructureCameras.Add(addSsdpDevice);
				}
            }
		} // Add

		/// <summary>
		/// Removal is by reference, so it only takes out the exact instance that came from
		/// getAvailableWifiCameras, not another object with the same serial.
		/// </summary>
		public static void Remove(SsdpDevice ssdpDevice)
		{
			lock (_availableWiFiInfrastructureCameras)
			{
				_availableWiFiInfrastructureCameras.Remove(ssdpDevice);
			}
		}

		/// <summary>
		/// Updates only the first entry with the given serial; an unknown serial is ignored without
		/// an error.
		/// </summary>
		public static void UpdateTimeStamp(string cameraSerial, DateTime timeStamp)
		{
			lock (_availableWiFiInfrastructureCameras)
			{
				foreach (var ssdpDevice in _availableWiFiInfrastructureCameras)
				{
					if (ssdpDevice.CameraSerial == cameraSerial)
					{
						ssdpDevice.TimeStamp = timeStamp;
						return;
					}
				}
            }
		} // UpdateTimeStamp

		/// <summary>
		/// Scans the entries under the lock and reports whether any has exactly the given serial.
		/// </summary>
		public static bool cameraSerialExists(string cameraSerial)
		{
			var exists = false;
			lock (_availableWiFiInfrastructureCameras)
			{
				foreach (var ssdpDevice in _availableWiFiInfrastructureCameras)
				{
					if (ssdpDevice.CameraSerial.CompareTo(cameraSerial) == 0)
					{
						exists = true;
						break;
					}
				}
            }
			return (exists);
		}

		/// <summary>
		/// Same scan as cameraSerialExists, matching on Location instead of on serial.
		/// </summary>
		public static bool locationExists(string location)
		{
			var exists = false;
			lock (_availableWiFiInfrastructureCameras)
			{
				foreach (var ssdpDevice in _availableWiFiInfrastructureCameras)
				{
					if (ssdpDevice.Location.CompareTo(location) == 0)
					{
						exists = true;
						break;
					}
				}
            }
			return (exists);
		}
		
		
		/// <summary>
		/// Returns a new collection holding the same SsdpDevice objects. Callers can loop over it
		/// without the lock while other threads add or remove entries, but changes to an item's
		/// properties are still shared.
		/// </summary>
		public static Collection<SsdpDevice> getAvailableWifiCameras()
		{
			var ssdpList = new Collection<SsdpDevice>();
			lock (_availableWiFiInfrastructureCameras)
			{
				foreach (var ssdpDevice in _availableWiFiInfrastructureCameras)
				{
					ssdpList.Add(ssdpDevice);
				}
                
            }
			return (ssdpList);
		}
	} // AvailableWifiCameras
	
	
	public class ClassGetIPCS
	{	
		/// <summary>
		/// Output sink for the WriteLine helpers; while it is null, every diagnostic line is
		/// dropped.
		/// </summary>
		private static SimpleDelegate<string> writeLine;
		/// <summary>
		/// Written as a side effect by IsAddressAttachedToGeminiUSBNetworkInterface,
		/// GetGeminiNetworkInterfaces and ShowNetworkInterfaces, so it holds the last address one
		/// of them derived.
		/// </summary>
		private static IPAddress geminiIP;
		private IPHostEntry hostEntry;
		private string hostName;

		// SSDP constants, MS standard uses IPAddress.Parse("239.255.255.250").
		private readonly IPAddress multicastAddress = IPAddress.Parse("239.255.255.250");
		private const int multicastPort = 1900;

		// Global data members.
		private const int _expiredEntryTime = 10; // Entries in our M-Search response queue are valid only for 10 seconds.
		/// <summary>
		/// In milliseconds, as Windows Forms timers use; _expiredEntryTime above is in seconds when
		/// compared in the timer pass.
		/// </summary>
		private const int _timerInterval = 2000; // Timer fires every 2 seconds.
		/// <summary>
		/// Set by StopThreads; once true, every later timer tick returns at once, and the timer is
		/// then left stopped.
		/// </summary>
		private bool _stopRequested = false;
		/// <summary>
		/// 0 or 1, changed only through Interlocked, so at most one stale-entry probe pass runs at
		/// a time across all instances.
		/// </summary>
		private static int _probeInProgress = 0;

		/// <summary>
		/// One listener per local Wi-Fi address. createListenerThreads matches entries by
		/// Wifi_IPAddress to avoid starting a second listener for the same address.
		/// </summary>
		private static List<SSDPListener> _ssdpListenerList = new List<SSDPListener>();

		/// <summary>
		/// Static and shared by all instances, and each constructor call adds another Tick handler
		/// to it. Windows Forms timers raise Tick on the thread running the message loop, so the
		/// handler runs on the UI thread.
		/// </summary>
		private static System.Windows.Forms.Timer _checkAvailableCamerasTimer = new System.Windows.Forms.Timer();

		public static IPAddress GeminiIP
		{
			get
			{
				return geminiIP;
			}
			set
			{
				geminiIP = value;
			}
		}

		/// <summary>
		/// Calls to this method are removed by the compiler in builds without the DEBUG symbol, and
		/// the body does nothing.
		/// </summary>
		[System.Diagnostics.Conditional("DEBUG")]
		public static void DumpDebugString(string msg)
		{

			return;
		}

		
		/// <summary>
		/// Convert a TimeSpan to a string.
		/// </summary>
		/// <param name="span">The TimeSpan.</param>
		/// <returns>A formatted string.</returns>
		public static string GetTimespanString(TimeSpan span)
		{
			StringBuilder sb = new StringBuilder();

			// Only Hours is used, so whole days are dropped: a span of 1 day 2:03:04.005 becomes
			// "02:03:04.005".
			sb.Append(span.Hours.ToString("00") + ":" + span.Minutes.ToString("00") + ":" + span.Seconds.ToString("00") + "." + span.Milliseconds.ToString("000"));

			return sb.ToString();
		}

		/// <summary>
		/// Convert a DateTime to a string.
		/// </summary>
		/// <param name="timeVal">The DateTime.</param>
		/// <returns>A formatted string.</returns>
		public static string GetTimestampString(DateTime timeVal)
		{
			StringBuilder sb = new StringBuilder();

			// Gives the 24-hour time of day with milliseconds: 2:05:09.007 PM becomes
			// "14:05:09.007"; the date part is not shown.
			sb.Append(timeVal.Hour.ToString("00") + ":" + timeVal.Minute.ToString("00") + ":" + timeVal.Second.ToString("00") + "." + timeVal.Millisecond.ToString("000"));

			return sb.ToString();
		}

		public IPHostEntry HostEntry
		{
			get
			{
				return hostEntry;
			}
		}

		/// <summary>
		/// Resolves the local host name and entry first; a DNS failure here throws before any
		/// listener or timer is started. The first listener pass runs at once, and the timer
		/// repeats it later.
		/// </summary>
		public ClassGetIPCS()
		{
			hostName = Dns.GetHostName();
			hostEntry = Dns.GetHostEntry(hostName);

			createListenerThreads();

			_checkAvailableCamerasTimer.Tick += new EventHandler(checkAvailableCamerasTimerEventProcessor);
			_checkAvailableCamerasTimer.Interval = _timerInterval;
			_checkAvailableCamerasTimer.Start();
		}

		/// <summary>
		/// Finalize this instance.
		/// </summary>
		~ClassGetIPCS()
		{
			// The timer is static, so stopping and nulling it here affects every instance, not
			// just this one.
			if (_checkAvailableCamerasTimer != null)
			{
				_checkAvailableCamerasTimer.Stop();
				_checkAvailableCamerasTimer.Tick -= new EventHandler(checkAvailableCamerasTimerEventProcessor);
				_checkAvailableCamerasTimer = null;
			}

			StopThreads();
		}

		/// <summary>
		/// Stop worker threads.
		/// </summary>
		public void StopThreads()
		{
			// Raised before the listeners are stopped so that a tick arriving meanwhile returns
			// without sending searches.
			_stopRequested = true;

			lock (_ssdpListenerList)
			{
				foreach (var ssdpListener in _ssdpListenerList)
				{
					if (ssdpListener != null)
					{
						ssdpListener.StopThread();
					}
                }
				// Clearing the list lets a later createListenerThreads call start fresh listeners
				// for the same addresses.
				_ssdpListenerList.Clear();
			}

		} // StopThreads


		/// <summary>
		/// Check if the IP address passed in corresponds to the Gemini camera network.
		/// </summary>
		public static bool IsAddressAttachedToGeminiUSBNetworkInterface(string ipAddress)
		{
			bool isConnected = false;
			try
			{

				System.Net.NetworkInformation.IPGlobalProperties computerProperties = System.Net.NetworkInformation.IPGlobalProperties.GetIPGlobalProperties();
				System.Net.NetworkInformation.NetworkInterface[] nics = System.Net.NetworkInformation.NetworkInterface.GetAllNetworkInterfaces();

				if (nics != null && nics.Length >= 1)
				{
					foreach (System.Net.NetworkInformation.NetworkInterface adapter in nics)
					{
						System.Net.NetworkInformation.IPInterfaceProperties properties = adapter.GetIPProperties();

						// The camera's USB link is recognised by this DNS suffix on the PC
						// adapter. The camera address is then taken to be the adapter's DHCP
						// address plus one in the last byte.
						if (properties.DnsSuffix.Contains("thermography.selmetra.local"))
						{
							foreach (System.Net.NetworkInformation.UnicastIPAddressInformation unicastAddresses in properties.UnicastAddresses)
							{
								if (unicastAddresses.PrefixOrigin == System.Net.NetworkInformation.PrefixOrigin.Dhcp)
								{
									byte[] ipBytes = unicastAddresses.Address.GetAddressBytes();
									ipBytes[3]++;
									geminiIP = new System.Net.IPAddress(ipBytes);
									string geminiIPString = geminiIP.ToString().ToUpper();
									// Both strings are upper-cased before comparing, so letters in
									// an IPv6 text form match in either case.
									if (geminiIPString.CompareTo(ipAddress.ToUpper()) == 0)
									{
										isConnected = true;
										// This break leaves only the loop over addresses; later
										// adapters are still scanned and can overwrite GeminiIP,
										// though the true result is kept.
										break;
									}
								}
							}
						}
					}
				}
			}
			catch 
			{
			}
			// Any exception while reading adapter data gives false.
			return (isConnected);
		} // IsAddressAttachedToGeminiUSBNetworkInterface

		public static bool IsAddressAttachedToGeminiWifiHotspotNetworkInterface(string ipAddressParam)
		{
			bool isConnected = false;
			try
			{

				System.Net.NetworkInformation.IPGlobalProperties computerProperties = System.Net.NetworkInformation.IPGlobalProperties.GetIPGlobalProperties();
				System.Net.NetworkInformation.NetworkInterface[] nics = System.Net.NetworkInformation.NetworkInterface.GetAllNetworkInterfaces();

				if (nics != null && nics.Length >= 1)
				{
					foreach (System.Net.NetworkInformation.NetworkInterface adapter in nics)
					{
						System.Net.NetworkInformation.IPInterfaceProperties properties = adapter.GetIPProperties();
						
						// Only wireless adapters are checked, and an adapter counts only when its
						// DHCP server is the fixed camera address. No HTTP probe is made here
						// because the check is passed false.
						if (adapter.NetworkInterfaceType == NetworkInterfaceType.Wireless80211)
                        {

							foreach (var dhcpServer in properties.DhcpServerAddresses)
                            {
                                // The DHCP server address is the IP address of the camera.
								if (isSelmetraCameraDHCPServerAddress(dhcpServer.ToString(), false))
								{
									string geminiIPString = dhcpServer.ToString().ToUpper();
									if (geminiIPString.CompareTo(ipAddressParam.ToUpper()) == 0)
									{
										isConnected = true;
										break;
									}
								}
							}
                        }
						// Needed because the break above only exits the loop over DHCP servers.
						if (isConnected)
                        {
							break;
                        }
					}
				}
			}
			catch
			{
			}
			return (isConnected);
		} // IsAddressAttachedToGeminiWifiHotspotNetworkInterface

		/// <summary>
		/// Get a list of the Gemini camera connected to all of the network interfaces on the PC.
		/// </summary>
		public static Collection<SsdpDevice> GetGeminiNetworkInterfaces(ref bool isWiFi)
		{
			// Reset first so the caller's flag is true only when an access-point camera answers
			// with its camera info in this call.
			isWiFi = false;
			Collection<SsdpDevice> ssdpList = new Collection<SsdpDevice>();

			List<string> uniqueIPAddressList = new List<string>();
			try
			{

				System.Net.NetworkInformation.IPGlobalProperties computerProperties = System.Net.NetworkInformation.IPGlobalProperties.GetIPGlobalProperties();
				System.Net.NetworkInformation.NetworkInterface[] nics = System.Net.NetworkInformation.NetworkInterface.GetAllNetworkInterfaces();

				if (nics == null || nics.Length < 1)
				{
					WriteLine("  No network interfaces found.");
					return ssdpList;
				}
				else
				{
					WriteLine("  Number of interfaces .................... : {0}", nics.Length);
					foreach (System.Net.NetworkInformation.NetworkInterface adapter in nics)
					{
						System.Net.NetworkInformation.IPInterfaceProperties properties = adapter.GetIPProperties();

						if (properties.DnsSuffix.Contains("thermography.selmetra.local"))
						{
							foreach (System.Net.NetworkInformation.UnicastIPAddressInformation unicastAddresses in properties.UnicastAddresses)
							{
								if (unicastAddresses.PrefixOrigin == System.Net.NetworkInformation.PrefixOrigin.Dhcp)
								{
									byte[] ipBytes = unicastAddresses.Address.GetAddressBytes();
									ipBytes[3]++;
									geminiIP = new System.Net.IPAddress(ipBytes);

									// A USB camera is listed only if it answers the HTTP settings
									// probe and the camera-info request. An empty serial falls
									// back to the address string as its key.
									if (isCameraConnected(geminiIP.ToString()))
									{
										var serialNumber = string.Empty;
										if (getCameraSerialNumber("http://" + geminiIP.ToString(), ref serialNumber))
                                        {
											SsdpDevice usbDevice = new SsdpDevice();
											usbDevice.CameraSerial = serialNumber != string.Empty ? serialNumber : geminiIP.ToString();
											usbDevice.CommChannel = CameraCommChannel.USB;
											usbDevice.Location = geminiIP.ToString();
											ssdpList.Add(usbDevice);
										}
									}
								}
							}
						}
						// An adapter can match both the USB test above and this Wi-Fi test, in
						// which case both blocks run for it.
						if (adapter.NetworkInterfaceType == NetworkInterfaceType.Wireless80211)
						{
							foreach (var dhcpServer in properties.DhcpServerAddresses)
							{
								// Passing true makes the helper also probe the address over HTTP,
								// so only a camera that answers is listed here.
								var isCamera = isSelmetraCameraDHCPServerAddress(dhcpServer.ToString(), true);
								if (isCamera)
                                {
									var serialNumber = string.Empty;
									if (getCameraSerialNumber("http://" + dhcpServer.ToString(), ref serialNumber))
                                    {
										SsdpDevice usbDevice = new SsdpDevice();
										usbDevice.CameraSerial = serialNumber != string.Empty ? serialNumber : dhcpServer.ToString();
										usbDevice.CommChannel = CameraCommChannel.WIFI_AP;
										usbDevice.Location = dhcpServer.ToString();
										ssdpList.Add(usbDevice);
										isWiFi = true;
                                    }
									else
                                    {
										// See if it is in use.
										foreach (var unicastAddresses in properties.UnicastAddresses)
                                        {
											if (unicastAddresses.PrefixOrigin == PrefixOrigin.Dhcp)
                                            {
												var anIPAddress = new IPAddress(unicastAddresses.Address.GetAddressBytes());
												uniqueIPAddressList.Add(anIPAddress.ToString());
											}
                                        }
                                    }
								}
							}
						} // if adapter is Wi-Fi
					} // iterate network interfaces.
				}
			}
			catch (NullReferenceException e)
			{
				// Only NullReferenceException is caught; other exceptions from the adapter queries
				// propagate to the caller. The list built so far is kept, and the environment and
				// registry entries are still added.
				WriteLine("Error: " + e.Message);
			}

            // Where the adapter can't be told by its DNS suffix or DHCP server, the setting GEMINI_CAMERA_ADDRESS names the camera.
            string namedCamera = Environment.GetEnvironmentVariable("GEMINI_CAMERA_ADDRESS"), namedSerial = string.Empty;
            // The address from the environment must pass the same HTTP probe and camera-info
            // request. It is then listed as a USB camera with the serial as reported, even if
            // empty.
            if (!string.IsNullOrEmpty(namedCamera) && isCameraConnected(namedCamera) && getCameraSerialNumber("http://" + namedCamera, ref namedSerial))
                ssdpList.Add(new SsdpDevice { CameraSerial = namedSerial, CommChannel = CameraCommChannel.USB, Location = namedCamera });

            // Add availiable cameras
            var availableCameras = AvailableWifiCameras.getAvailableWifiCameras();
			// Registry entries are appended without checking their serials against cameras already
			// listed, so one camera reached two ways can appear twice.
			foreach (var ssdp in availableCameras)
            {
				ssdpList.Add(ssdp);
            }
				return ssdpList;
		} // GetGeminiNetworkInterfaces

		/// <summary>
		/// Callback for checkAvailableCamerasTimer.
		/// </summary>
		/// <param name="myObject"></param>
		/// <param name="myEventArgs"></param>
		private void checkAvailableCamerasTimerEventProcessor(Object myObject, EventArgs myEventArgs)
		{
			// Returns without stopping the timer, so after StopThreads the timer keeps ticking but
			// each tick does nothing.
			if (_stopRequested)
			{
				return;
			}

			// The timer stays stopped while this handler runs. The HTTP probes, which can block for
			// seconds, run on a pool thread, one pass at a time.
			_checkAvailableCamerasTimer.Stop();

			// The priority of the current thread, the UI thread that raised the Tick, is lowered
			// for the duration of this handler and put back afterwards.
			var threadPriority = Thread.CurrentThread.Priority;
			// Every path through the try and its catches reaches the lines that restore this
			// priority and re-enable the timer, so a failed pass never leaves the timer off.
			Thread.CurrentThread.Priority = ThreadPriority.Lowest;

			// Thread.Sleep takes milliseconds, so this pauses for 10 ms, not for the ten-second
			// expiry period.
			System.Threading.Thread.Sleep(_expiredEntryTime);
			try
			{
				// Any new network interfaces that have come up?
				createListenerThreads();

				// Update the integrity of our data.
				if (Interlocked.CompareExchange(ref _probeInProgress, 1, 0) == 0)
				{
					ThreadPool.QueueUserWorkItem(state =>
					{
						try
						{
							var now = DateTime.Now;
							foreach (var ssdpDevice in AvailableWifiCameras.getAvailableWifiCameras())
							{
								// Example: an entry stamped at 12:00:00 and checked at 12:00:11 is
								// 11 seconds old, which is more than 10, so it is probed. At
								// 12:00:09 it would be left alone.
								if ((now-ssdpDevice.TimeStamp).TotalSeconds > _expiredEntryTime)
								{
									if (!isCameraConnected(ssdpDevice.Location))
									{
										AvailableWifiCameras.Remove(ssdpDevice);
									}
									else
									{
										// A camera that still answers gets a new timestamp and is
										// not probed again for another ten seconds.
										AvailableWifiCameras.UpdateTimeStamp(ssdpDevice.CameraSerial, DateTime.Now);
									}
								}
							}
						}
						catch (Exception)
						{
						}
						finally
						{
							// Reset in finally so that an exception inside the pass cannot leave
							// later passes blocked for good.
							Interlocked.Exchange(ref _probeInProgress, 0);
						}
					});
				}


				// Searches are sent under the list lock, so StopThreads cannot stop and clear the
				// listeners in the middle of this loop.
				lock (_ssdpListenerList)
				{
					foreach (var ssdpListener in _ssdpListenerList)
					{
						if (ssdpListener != null)
						{
							ssdpListener.sendSSDPSearchRequest();
						}
					}
				}
            }
			catch (System.Net.Sockets.SocketException)
			{
			}
			catch (Exception)
			{
			}

			Thread.CurrentThread.Priority = threadPriority;
			// Setting Enabled to true restarts the interval from this point, so the next tick
			// comes two seconds after this pass ends, not two seconds after it began.
			_checkAvailableCamerasTimer.Enabled = true;
		} // checkAvailableCamerasTimerEventProcessor

		private void createListenerThreads()
		{
			// Called from the constructor and on every tick, so Wi-Fi addresses gained after
			// start-up get a listener within one timer interval.
			var hostAddressList = getListofLocalWiFiNetworkAddresses();
			foreach (var hostAddr in hostAddressList)
            {
				bool foundIt = false;
				foreach (var ssdpListener in _ssdpListenerList)
                {
					// Addresses are compared as strings in the form IPAddress.ToString produces,
					// which is how both sides are built.
					if (ssdpListener.Wifi_IPAddress == hostAddr)
                    {
						foundIt = true;
						break;
                    }
                }

				if (foundIt == false)
                {
					try
					{
						SSDPListener ssdpListener = new SSDPListener();
						// The listener is added before its thread starts, so a search sent by the
						// timer can reach a listener whose thread has not begun listening yet.
						_ssdpListenerList.Add(ssdpListener);

						// The lambda captures this iteration's address, so each thread listens on
						// its own address.
						Thread thread = new Thread(() => ssdpListener.StartListening_Async(hostAddr));
						thread.Name = "GeminiPlugIn.ClassGetIPCS.ListenerThread";
						thread.Start();

						// Wait until thread is ready
						
						while (!thread.IsAlive) ;
					}
					catch (System.Exception)
					{
					}
				}
            }
		} // createListenerThreads

		/// <summary>
		/// Lists the DHCP-assigned addresses of wireless adapters only; an error in the query
		/// yields the addresses gathered before it, possibly none.
		/// </summary>
		private List<string> getListofLocalWiFiNetworkAddresses()
        {
			List<string> hostAddressList = new List<string>();
			try
			{
				foreach (NetworkInterface adapter in NetworkInterface.GetAllNetworkInterfaces())
				{
					IPInterfaceProperties properties = adapter.GetIPProperties();
					if (adapter.NetworkInterfaceType == NetworkInterfaceType.Wireless80211)
					{
						foreach (UnicastIPAddressInformation unicastAddresses in properties.UnicastAddresses)
						{
							if (unicastAddresses.PrefixOrigin == PrefixOrigin.Dhcp)
							{
								var anIPAddress = new IPAddress(unicastAddresses.Address.GetAddressBytes());
								hostAddressList.Add(anIPAddress.ToString());
							}
						}
					}
				}
            }
			catch (System.Exception)
            {
            }

			return hostAddressList;
        }


		public static bool isSelmetraCameraDHCPServerAddress(string ipAddress, bool forceCommunicationCheck)
		{
            // The fixed string is matched exactly after upper-casing. The HTTP probe runs only
            // when the address matches and the check is forced, because && stops early.
            return (ipAddress.ToUpper().CompareTo("172.31.32.33") == 0 && (forceCommunicationCheck == false || isCameraConnected(ipAddress) == true));
		}

		/// <summary>
		/// Check if the IP address seems to be directly connected to the Gemini camera.
		/// Does this by a GET /camera/settings?setting=BTMode request.
		/// </summary>
		public static bool isCameraConnected(string ipAddress)
        {
			bool isConnected = false;

			// For some reason this messes up needs the connection gets established
			// so Retry.
			for (var retryCount = 4; retryCount > 0; retryCount--)
            {
				try
				{
					HttpWebRequest req = (HttpWebRequest)System.Net.WebRequest.Create("http://" + ipAddress + "/camera/settings?setting=BTMode");
					// Sends an HTTP/1.0 GET; any response body containing the text BTMode counts
					// as a connected camera.
					req.ProtocolVersion = System.Net.HttpVersion.Version10;
					req.Method = "GET";
					req.Timeout = 1000;
					string settingsStr = SendHttpRequestAndReceiveTextResponse(req);
					// SendHttpRequestAndReceiveTextResponse returns an empty string on failure, so
					// a failed attempt simply falls through to the next retry.
					if (settingsStr.Contains("BTMode"))
					{
						isConnected = true;
						break;
					}
				}
				catch
                {
                }
			}

			return (isConnected);
        }
		public static bool getCameraSerialNumber(string ipAddress, ref string cameraSerialNumber)
		{
			var foundIt = false;
			cameraSerialNumber = string.Empty;
			try
			{
                var cameraInfo  = GeminiCamera.GetCameraInfo_Rev3_static(ipAddress, null);
				if (cameraInfo != null)
                {
					foundIt = true;
					cameraSerialNumber = cameraInfo.camera_serial_number;
				}
			}
			catch
			{
			}
			return (foundIt);
		} // getCameraSerialNumber

        private static string SendHttpRequestAndReceiveTextResponse(HttpWebRequest req)
		{
			try
			{
				// Asks for JSON, but the body is returned as raw trimmed text and callers only
				// search it for substrings.
				req.Accept = "application/json";
				string responseStr = string.Empty;
				try
				{
					// GetResponse throws WebException for connection failures and HTTP error
					// statuses; those and timeouts are caught below and give an empty string.
					using (WebResponse resp = req.GetResponse())
					{
						if (resp == null)
							throw new ArgumentNullException("The response to the HttpWebRequest was NULL");

						using (StreamReader sr = new StreamReader(resp.GetResponseStream()))
						{
							responseStr = sr.ReadToEnd().Trim();
							resp.Close();
							sr.Close();
						}
					}
				}
				catch (TimeoutException)
				{
				}
				catch (WebException)
				{
				}
				return responseStr;
			}
			catch (System.Exception)
			{
			}
			return string.Empty;
		}// SendHttpRequestAndReceiveTextResponse

		private static void WriteLine(string value)
		{

			if (writeLine != null && value != null)
			{
				writeLine(value);
			}

			return;
		} // WriteLine

		/// <summary>
		/// Args are formatted only when there is at least one, so a format with literal braces and
		/// no args is passed through without string.Format raising a FormatException. A null format
		/// or null args array prints nothing.
		/// </summary>
		private static void WriteLine(string format, params object[] args)
		{
			if (args != null)
			{
				if (format != null)
				{
					string value;

					if (args.Length == 0)
					{
						value = format;
					}
					else
					{
						value = string.Format(CultureInfo.CurrentCulture, format, args);
					}

					WriteLine(value);
				}
			}
		} // WriteLine

		/// <summary>
		/// Prints an empty line.
		/// </summary>
		private static void WriteLine()
		{
			WriteLine(string.Empty);
		}

		/// <summary>
		/// Prints a diagnostic dump of every adapter. Like the other scans, it also sets GeminiIP
		/// for adapters that carry the camera DNS suffix.
		/// </summary>
		public static void ShowNetworkInterfaces()
		{
			try
			{

				System.Net.NetworkInformation.IPGlobalProperties computerProperties = System.Net.NetworkInformation.IPGlobalProperties.GetIPGlobalProperties();
				System.Net.NetworkInformation.NetworkInterface[] nics = System.Net.NetworkInformation.NetworkInterface.GetAllNetworkInterfaces();

				WriteLine("Interface information for {0}.{1}     ", computerProperties.HostName, computerProperties.DomainName);
				if (nics == null || nics.Length < 1)
				{
					WriteLine("  No network interfaces found.");
					return;
				}
				else
				{
					WriteLine("  Number of interfaces .................... : {0}", nics.Length);
					foreach (System.Net.NetworkInformation.NetworkInterface adapter in nics)
					{
						System.Net.NetworkInformation.IPInterfaceProperties properties = adapter.GetIPProperties();

						WriteLine();
						WriteLine(adapter.Description);
						WriteLine(string.Empty.PadLeft(adapter.Description.Length, '='));
						WriteLine("  Interface type .......................... : {0}", adapter.NetworkInterfaceType);
						WriteLine("  Physical Address ........................ : {0}", adapter.GetPhysicalAddress().ToString());
						WriteLine("  Operational status ...................... : {0}", adapter.OperationalStatus);

						if (properties.DnsSuffix.Contains("thermography.selmetra.local"))
						{
							foreach (System.Net.NetworkInformation.UnicastIPAddressInformation unicastAddresses in properties.UnicastAddresses)
							{
								if (unicastAddresses.PrefixOrigin == System.Net.NetworkInformation.PrefixOrigin.Dhcp)
								{
									byte[] ipBytes = unicastAddresses.Address.GetAddressBytes();
									ipBytes[3]++;
									// Same derivation as the USB check: DHCP address plus one in
									// the last byte, printed here instead of probed.
									geminiIP = new System.Net.IPAddress(ipBytes);
									WriteLine(" ");
									WriteLine("--------------------------------------------------");
									WriteLine("Found Gemini IP address: " + geminiIP.ToString());
									WriteLine("--------------------------------------------------");
									WriteLine(" ");
								}
							}
						}

						string versions = String.Empty;
						if (adapter.Supports(System.Net.NetworkInformation.NetworkInterfaceComponent.IPv4))
						{
							versions = "IPv4";
						}
						if (adapter.Supports(System.Net.NetworkInformation.NetworkInterfaceComponent.IPv6))
						{
							if (versions.Length > 0)
							{
								versions += " ";
							}
							versions += "IPv6";
						}

						WriteLine("  IP version .............................. : {0}", versions);
						ShowIPAddresses(properties);

						// Loopback adapters get only the general lines and their address lists.
						if (adapter.NetworkInterfaceType != System.Net.NetworkInformation.NetworkInterfaceType.Loopback)
						{
							WriteLine("  DNS suffix .............................. : {0}", properties.DnsSuffix);
							if (adapter.Supports(System.Net.NetworkInformation.NetworkInterfaceComponent.IPv4))
							{
								System.Net.NetworkInformation.IPv4InterfaceProperties ipv4 = properties.GetIPv4Properties();
								if (ipv4 != null)
								{
									WriteLine("  MTU...................................... : {0}", ipv4.Mtu);
									if (ipv4.UsesWins)
									{
										System.Net.NetworkInformation.IPAddressCollection winsServers = properties.WinsServersAddresses;
										if (winsServers.Count > 0)
										{
											// The format has no placeholder, so only the label is
											// printed and the count argument is ignored.
											WriteLine("  WINS Servers ............................ :", winsServers.Count);
											IEnumerator<IPAddress> winsEnumerator = winsServers.GetEnumerator();
										    WriteLine("IEnumerator: {0}", winsEnumerator.MoveNext());

										}
									}
								}
							}

							WriteLine("  DNS enabled ............................. : {0}", properties.IsDnsEnabled);
							WriteLine("  Dynamically configured DNS .............. : {0}", properties.IsDynamicDnsEnabled);
							WriteLine("  Receive Only ............................ : {0}", adapter.IsReceiveOnly);
							WriteLine("  Multicast ............................... : {0}", adapter.SupportsMulticast);
							WriteLine();
						}
					}
				}
			}
			catch (NullReferenceException e)
			{
				WriteLine("Error: " + e.Message);
			}
		}

		/// <summary>
		/// Writes the DNS server, anycast, multicast and unicast address lists of one adapter; each
		/// null collection is skipped.
		/// </summary>
		public static void ShowIPAddresses(System.Net.NetworkInformation.IPInterfaceProperties adapterProperties)
		{
			System.Net.NetworkInformation.IPAddressCollection dnsServers = adapterProperties.DnsAddresses;
			if (dnsServers != null)
			{
				foreach (System.Net.IPAddress dns in dnsServers)
				{
					WriteLine("  DNS Servers ............................. : {0}", dns.ToString());
				}
			}

			System.Net.NetworkInformation.IPAddressInformationCollection anycastAddresses = adapterProperties.AnycastAddresses;
			if (anycastAddresses != null)
			{
				foreach (System.Net.NetworkInformation.IPAddressInformation address in anycastAddresses)
				{
					WriteLine("  Anycast Address .......................... : {0} {1} {2}",
					address.Address, address.IsTransient ? "Transient" : String.Empty, address.IsDnsEligible ? "DNS Eligible" : String.Empty);
				}
				WriteLine();
			}

			System.Net.NetworkInformation.MulticastIPAddressInformationCollection multicastAddresses = adapterProperties.MulticastAddresses;
			if (multicastAddresses != null)
			{
				foreach (System.Net.NetworkInformation.IPAddressInformation multicast in multicastAddresses)
				{
					WriteLine("  Multicast Address ....................... : {0} {1} {2}",
						multicast.Address, multicast.IsTransient ? "Transient" : String.Empty, multicast.IsDnsEligible ? "DNS Eligible" : String.Empty);
				}
				WriteLine();
			}

			System.Net.NetworkInformation.UnicastIPAddressInformationCollection unicastAddresses = adapterProperties.UnicastAddresses;
			if (unicastAddresses != null)
			{
				String rfc3339Pattern = "dddd, MMMM dd, yyyy  hh:mm:ss tt";
				foreach (System.Net.NetworkInformation.UnicastIPAddressInformation unicast in unicastAddresses)
				{
					WriteLine("  Unicast Address ......................... : {0}", unicast.Address);
					WriteLine("     Prefix Origin ........................ : {0}", unicast.PrefixOrigin);
					WriteLine("     Suffix Origin ........................ : {0}", unicast.SuffixOrigin);
					WriteLine("     Duplicate Address Detection .......... : {0}", unicast.DuplicateAddressDetectionState);

					// The lifetimes are seconds counted from now, so each is added to the current
					// UTC time and shown as the local time it ends.
					DateTime upTime = DateTime.UtcNow + TimeSpan.FromSeconds(unicast.AddressValidLifetime);
					upTime = upTime.ToLocalTime();
					WriteLine("     Valid Life Time ...................... : {0}", upTime.ToString(rfc3339Pattern, CultureInfo.CurrentCulture));

					upTime = DateTime.UtcNow + TimeSpan.FromSeconds(unicast.AddressPreferredLifetime);
					upTime = upTime.ToLocalTime();
					WriteLine("     Preferred life time .................. : {0}", upTime.ToString(rfc3339Pattern, CultureInfo.CurrentCulture));

					upTime = DateTime.UtcNow + TimeSpan.FromSeconds(unicast.DhcpLeaseLifetime);
					upTime = upTime.ToLocalTime();
					WriteLine("     DHCP Leased Life Time ................ : {0}", upTime.ToString(rfc3339Pattern, CultureInfo.CurrentCulture));
				}
				WriteLine();
			}
		}

		/// <summary>
		/// Numbers each address from 1 in the order the host entry lists them; a null entry prints
		/// nothing.
		/// </summary>
		internal static void ShowIpv4Address(IPHostEntry hostEntry)
		{
			if (hostEntry != null)
			{
				int counter = 0;
				foreach (IPAddress address in hostEntry.AddressList)
				{
					WriteLine("IP(IPV4) #" + (++counter).ToString() + ": " + address.ToString());
				}
			}
		} // ShowIpv4Address
	} // class ClassGetIPCS
} // namespace Selmetra.Thermography.SmartView.GeminiPlugIn
