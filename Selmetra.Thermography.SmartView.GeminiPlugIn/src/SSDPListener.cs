using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Collections.ObjectModel;
using System.Linq;
using System.Collections.Generic;

namespace Selmetra.Thermography.SmartView.GeminiPlugIn
{
	/// <summary>
	/// Listens for discovery replies on a chosen local adapter and keeps the shared camera list
	/// current: a new serial is added with a timestamp, a known serial only gets its timestamp
	/// refreshed.
	/// </summary>
	public class SSDPListener
	{
		const int multicastPort = 1900;
		private readonly IPAddress multicastAddress = IPAddress.Parse("239.255.255.250");  // this is a well-known address on LAN
		// Where the search requests go: the multicast group, or the address the setting GEMINI_SSDP_TARGET names.
		private readonly IPAddress searchTarget = IPAddress.Parse(Environment.GetEnvironmentVariable("GEMINI_SSDP_TARGET") ?? "239.255.255.250");

		private readonly byte[] broadcastMessage = Encoding.UTF8.GetBytes("M-SEARCH * HTTP/1.1\r\n" +
					"Host: 239.255.255.250:1900\r\n" +
					"Man: \"ssdp:discover\"\r\n" +
					"ST: ssdp:all\r\n" +
					"MX: 3\r\n" +
					"User-Agent:  GSSDP/0.14.6\r\n\r\n"
		);

		public Socket Wifi_Socket { get; set; }
		public string Wifi_IPAddress { get; set; }

		private volatile bool _stopThread = false;

		UdpClient _receivingUdpClient;

		
		public SSDPListener()
		{  
			
		}
		  
		
		~SSDPListener()
		{ 
		}

		public void StopThread()
		{
			_stopThread = true;
		}
		  
		public void StartListening_WaitBased(string hostAddr)
		{
			this.Wifi_IPAddress = hostAddr;
			
			this.Wifi_Socket = new Socket(AddressFamily.InterNetwork, SocketType.Dgram, ProtocolType.Udp);
			
			try
			{

				// The hostAddr is the address of a network adapter on the PC
				IPEndPoint endPoint = new IPEndPoint(IPAddress.Parse(hostAddr), 0);  // specify system to decide port
				// ReuseAddress is set before Bind so the option takes effect on this socket.
				this.Wifi_Socket.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.ReuseAddress, true);
				this.Wifi_Socket.Bind(endPoint);

				// Define a MulticastOption object and specify the multicast group 
				// address and the local IPAddress.
				// The multicast group address is the same as the address used by the server.
				this.Wifi_Socket.SetSocketOption(SocketOptionLevel.IP, SocketOptionName.AddMembership,
					new MulticastOption(this.multicastAddress, IPAddress.Any));

				// Replies arrive on this same socket because the search request is sent from it,
				// so sendSSDPSearchRequest must be called after a StartListening method has
				// created and bound it.
				Wifi_Socket.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.Broadcast, 1);
				byte[] byteData = new byte[8000];

				EndPoint remoteEP = new IPEndPoint(IPAddress.Any, multicastPort);

				while (!_stopThread)
				{
					// Polling Available with a one-second sleep keeps the loop able to see
					// StopThread without a blocking receive, at the cost of up to a second of
					// delay per check.
					if (Wifi_Socket.Available > 0)
					{
						Wifi_Socket.ReceiveFrom(byteData, ref remoteEP);
						// The whole 8000-byte buffer is decoded, not just the received length, so
						// a shorter reply carries leftover bytes from an earlier one; the parser
						// only reads lines it recognises.
						String returnData = Encoding.UTF8.GetString(byteData);

						SsdpDevice availableWifiCameraObj = GetLocation(returnData);
						if(availableWifiCameraObj != null)
						{
							Collection<SsdpDevice> availableCameras = AvailableWifiCameras.getAvailableWifiCameras();
							bool bCameraExists = false;
							foreach(SsdpDevice camera in availableCameras)
							{
								//just update the Time stamp
								if(camera.CameraSerial == availableWifiCameraObj.CameraSerial)
								{
									bCameraExists = true;
									AvailableWifiCameras.UpdateTimeStamp(camera.CameraSerial, DateTime.Now);
									break;
								}
							}
							if (bCameraExists == false)
							{
								availableWifiCameraObj.TimeStamp = DateTime.Now;
								AvailableWifiCameras.Add(availableWifiCameraObj);
							}
						}
					}
					else
					{
						System.Threading.Thread.Sleep(1000);
					}
				}
				// The finally block closes the socket again; a second Close on a closed socket
				// does not throw.
				if(this.Wifi_Socket != null)
				{
					this.Wifi_Socket.Close();
				}
				return;
			}
			catch (Exception)
			{
				return;
			}
			finally
			{
				if (Wifi_Socket != null)
				{
					Wifi_Socket.Close();
				}
			}
		}

		/// <summary>
		/// Receive chain: each completion re-arms the next BeginReceive until StopThread is set, so
		/// at most one receive is pending at a time.
		/// </summary>
		public void udp_AsyncCallback(IAsyncResult ar)
		{
			// The state passed to BeginReceive is always this listener, so the cast holds.
			SSDPListener state = (SSDPListener)ar.AsyncState;
			UdpClient udpClient = state._receivingUdpClient;
			IPEndPoint endPoint = null;
			byte[] receiveBytes = null;
			try
			{
				receiveBytes = udpClient.EndReceive(ar, ref endPoint);
			}
			catch
			{
				// When the thread is terminated by calling StopThread, an exception is thrown.  
				// So no need to do anything about it.
			}

			if (receiveBytes != null && receiveBytes.Length > 0)
			{
				HandlePacket(receiveBytes);
			}
			if(_stopThread != true)
			{
				udpClient.BeginReceive(new AsyncCallback(udp_AsyncCallback), state);

			}
			
		}

		private void HandlePacket(byte[] receiveBytes)
		{
			String returnData = Encoding.UTF8.GetString(receiveBytes);

			SsdpDevice availableWifiCameraObj = GetLocation(returnData);
			if (availableWifiCameraObj != null)
			{
				Collection<SsdpDevice> availableCameras = AvailableWifiCameras.getAvailableWifiCameras();
				bool bCameraExists = false;
				foreach (SsdpDevice camera in availableCameras)
				{
					//just update the Time stamp
					if (camera.CameraSerial == availableWifiCameraObj.CameraSerial)
					{
						bCameraExists = true;
						AvailableWifiCameras.UpdateTimeStamp(camera.CameraSerial, DateTime.Now);
						break;
					}
				}
				if (bCameraExists == false)
				{
					availableWifiCameraObj.TimeStamp = DateTime.Now;
					AvailableWifiCameras.Add(availableWifiCameraObj);
				}
			}
		}

		public void StartListening_Async(string hostAddr)
		{
			this.Wifi_IPAddress = hostAddr;
			
			this.Wifi_Socket = new Socket(AddressFamily.InterNetwork, SocketType.Dgram, ProtocolType.Udp);  // Note that if fireware blocks UDP, this socket will not allow an Async follow up operation.
															  // This error shows up later.  The Result is that this App can not find the Super SSID.

			try
			{

				// The hostAddr is the address of a network adapter on the PC
				IPEndPoint endPoint = new IPEndPoint(IPAddress.Parse(hostAddr), 0);

				this.Wifi_Socket.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.ReuseAddress, true);
				this.Wifi_Socket.Bind(endPoint);

				// Define a MulticastOption object and specify the multicast group 
				// address and the local IPAddress.
				// The multicast group address is the same as the address used by the server.
				Wifi_Socket.SetSocketOption(SocketOptionLevel.IP, SocketOptionName.AddMembership,
					new MulticastOption(this.multicastAddress, IPAddress.Any));

				Wifi_Socket.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.Broadcast, 1);
				byte[] byteData = new byte[8000];

				// The client's own socket is closed and replaced by the adapter-bound socket,
				// so receives run on the socket that sent the search.
				_receivingUdpClient = new UdpClient();
				_receivingUdpClient.Client.Close();
				_receivingUdpClient.Client = Wifi_Socket;

				_receivingUdpClient.Client.ReceiveTimeout = 5000;
				_receivingUdpClient.BeginReceive(new AsyncCallback(udp_AsyncCallback), this);

				// This thread only waits; packets are handled on the callback thread, so the
				// shared list can be touched from there while the caller runs.
				while (_stopThread != true)
				{
					System.Threading.Thread.Sleep(1000);
				}

				if(_receivingUdpClient != null)
				{
					try
					{
						_receivingUdpClient.Close();
					}
					catch
					{
						// When the thread is terminated by calling StopThread, an exception is thrown.  
						// So no need to do anything about it.
					}
				}

				if (this.Wifi_Socket != null)
				{
					try
					{
						this.Wifi_Socket.Close();
					}
					catch
					{
						// When the thread is terminated by calling StopThread, an exception is thrown.  
						// So no need to do anything about it.
					}
				}
				return;
			}
			catch (Exception)
			{
				return;
			}
			finally
			{
				if (Wifi_Socket != null)
				{
					Wifi_Socket.Close();
				}
			}
		}


		/// <summary>
		/// Takes the str, looks for a specific portion of
		/// the string and returns it.
		/// </summary>
		/// <param name="str">Some string</param>
		/// <returns>Location URL</returns>
		private SsdpDevice GetLocation(String str)
		{
			SsdpDevice returnObj = null;
			if (str.StartsWith("HTTP/1.1 200 OK"))
			{
				StringReader sr = new StringReader(str);
				List<string> oLines = new List<string>();
				while (true)
				{
					String line = sr.ReadLine();
					if (line == null)
						break;
					if (line == "")
						continue;
					oLines.Add(line);
				}

				string ssdpCamera = string.Empty;
				// Only replies whose ST value splits into exactly three colon-separated parts with
				// a third part starting "ti" (any case) count as cameras; the third part becomes
				// the serial.
				var ssdpSerialLine = oLines.Where(lin => lin.ToLower().StartsWith("st:")).FirstOrDefault();
				if(!string.IsNullOrEmpty(ssdpSerialLine))
				{
					string[] ssdpSerialLineBreakup = ssdpSerialLine.Split(':');
					if(ssdpSerialLineBreakup != null && ssdpSerialLineBreakup.Length == 3 && 
						ssdpSerialLineBreakup[2].ToLower().StartsWith("ti"))
					{
						ssdpCamera = ssdpSerialLineBreakup[2];
					}
                }
				if(!string.IsNullOrEmpty(ssdpCamera))
				{
					var ssdpUrlLine = oLines.Where(lin => lin.ToLower().StartsWith("location:")).FirstOrDefault();
					// Any camera reply with a location line yields a device, so a known camera's
					// timestamp is refreshed by the caller.
					if (!string.IsNullOrEmpty(ssdpUrlLine)) // return the first matching system
					{
						// Upper-casing first means the URL is stored in upper case, and the prefix
						// is removed only when it is followed by exactly one space.
						string items = ssdpUrlLine.ToUpper().Replace("LOCATION: ", "");
						returnObj = new SsdpDevice() { Location = items, CameraSerial = ssdpCamera, CommChannel = CameraCommChannel.WIFI_INFRASTRUCTURE };
					}
				}
			}
			return returnObj;
		}
		public void sendSSDPSearchRequest()
		{
			if(Wifi_Socket != null)
			{
				try
				{
					// Without a bound socket nothing is sent; a send failure is dropped so a later
					// call can try again.
					Wifi_Socket.SendTo(broadcastMessage, 0, broadcastMessage.Length, SocketFlags.None, new IPEndPoint(searchTarget, multicastPort));

				}
				catch (SocketException)
				{
				}

			}
		}

	}
}
