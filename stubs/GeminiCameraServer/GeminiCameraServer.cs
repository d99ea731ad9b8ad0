// Stand-in for the network camera's server, for what the Gemini plug-in's own code sends over the network:
//   HTTP  GET /camera/settings?setting=NAME  -> {"NAME": value} from the "settings" object of <folder>/Camera.json
//         PUT /camera/udp_broadcast {udp: ON|OFF, ip, port, type} -> starts/stops sending the camera's display
//         (<folder>/Screen.png, as JPEG) as UDP live-view frames to ip:port
//   SSDP  an M-SEARCH datagram to <address>:<ssdpPort> is answered with the camera's serial number and location
// The camera folder is the one the camera engine stand-in (stubs/GeminiCamera) reads.
// Usage: GeminiCameraServer.exe <folder> [address=127.0.0.1] [httpPort=80] [ssdpPort=1900]; runs until stdin closes.
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using Newtonsoft.Json.Linq;
using Selmetra.Thermography.SmartView.GeminiPlugIn;

namespace Stubs.GeminiCameraServer
{
	public class CameraServer : IDisposable
	{
		const int ChunkSize = 8000;
		readonly string folder;
		readonly string address;
		readonly HttpListener http = new HttpListener();
		readonly UdpClient ssdp;
		readonly UdpClient liveView = new UdpClient();
		volatile IPEndPoint subscriber;
		volatile bool stopped;
		int frameNumber;

		public CameraServer(string folder, string address, int httpPort, int ssdpPort)
		{
			this.folder = folder;
			this.address = address;
			http.Prefixes.Add("http://" + address + ":" + httpPort + "/");
			http.Start();
			ssdp = new UdpClient(new IPEndPoint(IPAddress.Parse(address), ssdpPort));
			new Thread(ServeHttp) { IsBackground = true }.Start();
			new Thread(ServeSsdp) { IsBackground = true }.Start();
			new Thread(SendLiveView) { IsBackground = true }.Start();
		}

		JObject State
		{
			get
			{
				string file = Path.Combine(folder, "Camera.json");
				return File.Exists(file) ? JObject.Parse(File.ReadAllText(file)) : new JObject();
			}
		}

		void ServeHttp()
		{
			while (!stopped)
			{
				HttpListenerContext context;
				try { context = http.GetContext(); }
				catch (Exception) { return; }
				try { Answer(context); }
				catch (Exception) { context.Response.StatusCode = 500; }
				context.Response.Close();
			}
		}

		void Answer(HttpListenerContext context)
		{
			HttpListenerRequest request = context.Request;
			string path = request.Url.AbsolutePath.TrimEnd('/');
			string reply = null;
			if (request.HttpMethod == "GET" && path == "/camera/settings")
			{
				string name = request.QueryString["setting"];
				JToken value = name == null ? null : State["settings"]?[name];
				if (value != null)
					reply = new JObject { [name] = value }.ToString();
			}
			else if (request.HttpMethod == "PUT" && path == "/camera/udp_broadcast")
			{
				string body = new StreamReader(request.InputStream).ReadToEnd();
				JObject subscription = JObject.Parse(body);
				subscriber = (string)subscription["udp"] == "ON"
					? new IPEndPoint(IPAddress.Parse((string)subscription["ip"]), int.Parse((string)subscription["port"]))
					: null;
				reply = "{}";
			}
			if (reply == null)
			{
				context.Response.StatusCode = 404;
				return;
			}
			byte[] bytes = Encoding.UTF8.GetBytes(reply);
			context.Response.ContentType = "application/json";
			context.Response.ContentLength64 = bytes.Length;
			context.Response.OutputStream.Write(bytes, 0, bytes.Length);
		}

		void ServeSsdp()
		{
			while (!stopped)
			{
				var from = new IPEndPoint(IPAddress.Any, 0);
				byte[] datagram;
				try { datagram = ssdp.Receive(ref from); }
				catch (Exception) { return; }
				if (!Encoding.UTF8.GetString(datagram).StartsWith("M-SEARCH"))
					continue;
				string serial = (string)State["camera_serial_number"] ?? "";
				byte[] reply = Encoding.UTF8.GetBytes("HTTP/1.1 200 OK\r\nCACHE-CONTROL: max-age=1800\r\nST: camera:" + serial +
					"\r\nUSN: uuid:" + serial + "\r\nLOCATION: http://" + address + "/\r\n\r\n");
				ssdp.Send(reply, reply.Length, from);
			}
		}

		static string Marker(string name)
		{
			return (string)typeof(LiveViewListener_UDP).GetField(name, BindingFlags.NonPublic | BindingFlags.Static).GetRawConstantValue();
		}

		/// <summary>The datagrams of one live-view frame: a start datagram (frame number, type, datagram count and
		/// hash), the numbered data datagrams, and a stop datagram.</summary>
		public static byte[][] FrameDatagrams(int number, int frameType, byte[] image)
		{
			string frameNumber = Marker("UDP_SEQUENCE_FRAME_NUMBER_START") + number + Marker("UDP_SEQUENCE_FRAME_NUMBER_STOP");
			int count = (image.Length + ChunkSize - 1) / ChunkSize;
			string hash;
			using (var md5 = MD5.Create())
				hash = string.Concat(md5.ComputeHash(image).Select(b => b.ToString("x2")));
			var datagrams = new byte[count + 2][];
			datagrams[0] = Encoding.ASCII.GetBytes(Marker("UDP_START_SEQUENCE") + frameNumber +
				Marker("UDP_FRAME_TYPE_START") + frameType + Marker("UDP_FRAME_TYPE_STOP") +
				"#" + count + "," + Marker("STARTSHA1") + hash + Marker("ENDSHA1"));
			for (int i = 1; i <= count; i++)
			{
				byte[] header = Encoding.ASCII.GetBytes(Marker("UDP_SEQUENCE_INDEX_START") + i + Marker("UDP_SEQUENCE_INDEX_STOP") + frameNumber);
				int length = Math.Min(ChunkSize, image.Length - (i - 1) * ChunkSize);
				datagrams[i] = new byte[header.Length + length];
				header.CopyTo(datagrams[i], 0);
				Array.Copy(image, (i - 1) * ChunkSize, datagrams[i], header.Length, length);
			}
			datagrams[count + 1] = Encoding.ASCII.GetBytes(Marker("UDP_STOP_SEQUENCE") + frameNumber);
			return datagrams;
		}

		void SendLiveView()
		{
			while (!stopped)
			{
				IPEndPoint target = subscriber;
				string screen = Path.Combine(folder, "Screen.png");
				if (target != null && File.Exists(screen))
				{
					byte[] jpeg;
					using (var image = Image.FromFile(screen))
					using (var stream = new MemoryStream())
					{
						image.Save(stream, ImageFormat.Jpeg);
						jpeg = stream.ToArray();
					}
					foreach (byte[] datagram in FrameDatagrams(++frameNumber, (int)UDPFRAMETYPE.JpegFrame, jpeg))
						liveView.Send(datagram, datagram.Length, target);
				}
				Thread.Sleep(100);
			}
		}

		public void Dispose()
		{
			stopped = true;
			http.Close();
			ssdp.Close();
			liveView.Close();
		}

		public static void Main(string[] args)
		{
			if (args.Length < 1)
			{
				Console.Error.WriteLine("usage: GeminiCameraServer.exe <camera folder> [address] [httpPort] [ssdpPort]");
				Environment.Exit(2);
			}
			using (new CameraServer(args[0], args.Length > 1 ? args[1] : "127.0.0.1",
				args.Length > 2 ? int.Parse(args[2]) : 80, args.Length > 3 ? int.Parse(args[3]) : 1900))
			{
				Console.WriteLine("camera server ready");
				Console.In.ReadToEnd();
			}
		}
	}
}
