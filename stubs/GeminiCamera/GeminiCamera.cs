// Stand-in for the network camera engine (GeminiCamera) that the Gemini plug-in drives over the camera's REST API.
// There is no camera here: the camera is a folder, named by the setting GEMINI_CAMERA_FOLDER (environment variable):
//   Camera.json   the camera's state: camera_serial_number, engine_serial_number, camera_hardware_config,
//                 camera_frame_rate, device_type (CoreLibrary_DeviceType name), hw_config, versions {name: a.b.c},
//                 batteries {index: percent}, radios {wifi|bluetooth|cnxbt|ble: ON/OFF}, engine_model_number,
//                 engine_serial_number_number, udp_streaming, logo_mode, boot_immediate
//   SD\ eMMC\ USB\  the camera's file systems
//   Screen.png, Overlay.png   the camera's display (live view) and its GUI overlay
//   Flash\        what the camera writes into flash (engine images, OS image, LCD image)
//   Camera.log    commands that change nothing else (keys, GUI events, reboot, keep-alive)
// The file is compiled into the plug-in (its types are the plug-in's own: JsonCameraInfo_Rev3, VersionInfo, ...).
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using Newtonsoft.Json.Linq;
using Selmetra.Thermography.SmartView.GeminiPlugIn.Devices;

namespace Selmetra.Thermography.SmartView.GeminiPlugIn
{
	public partial class GeminiCamera
	{
		public enum CameraCommunicationMode { local, remote }
		public enum CameraEngineState { closed, connected, remote }
		public enum FilesystemRoot { SD, eMMC, USB }
		public enum DirectoryEntryType { FileEntry, DirectoryEntry }
		public enum CameraRadioType { wifi, bluetooth, cnxbt, ble }
		public enum CameraLogoMode { DEFAULT, CUSTOM }
		public enum CameraStreamingDataType { ir, visible, blended }
		public enum GUIOverlayType { all }
		public enum GUIAction { press, release, move }
		public enum FirmwareTarget { Unknown, Engine, CameraMainBoard, Aptina, VLCM }

		public enum CoreLibrary_DeviceType
		{
			Unknown, GeminiCamera, CinderCamera, Cinder640BaeCamera, SecureCinder320Camera, ProvidenceCamera,
			Mir320Engine, Mir320EngineItar, Mir320EngineRev2, CinderEngine, CinderEngineItar, Cinder640BaeEngine,
			SecureCinder320Engine, ProvidenceEngine, AuroraEngine, AuroraDebugEngine
		}

		/// <summary>Qt key codes the camera's GUI understands.</summary>
		public enum Qt_Keymapping
		{
			Qt_Key_L = 0x4c,
			Qt_Key_T = 0x54,
			Qt_Key_Left = 0x01000012,
			Qt_Key_Up = 0x01000013,
			Qt_Key_Right = 0x01000014,
			Qt_Key_Down = 0x01000015,
			Qt_Key_F1 = 0x01000030,
			Qt_Key_F2 = 0x01000031,
			Qt_Key_F3 = 0x01000032
		}

		public class CameraDirEntry
		{
			public string Filename;
			public DirectoryEntryType Type;
			public long Size;
			public DateTime ModDate;
		}

		/// <summary>Camera serial numbers (upper case) of the Gemini and the Orion families.</summary>
		public static readonly string[] _geminiCameraModelPrefixList = { @"T.(200|300|400|450|480)[A-Z]*\-.*" };
		public static readonly string[] _orionCameraModelPrefixList = { @"T.X5\d\d[A-Z]*\-.*" };

		string folder;
		CameraCommunicationMode cameraMode = CameraCommunicationMode.local;

		public event SimpleDelegate<string, long, long> FileTransferProgress;

		public SsdpDevice CurrentConnectedDevice { get; private set; }
		public CameraEngineState EngineState { get; set; }
		public string IpAddress { get; private set; }
		/// <summary>Whether the camera sends live view over UDP (Camera.json "udp_streaming"); else it is polled over HTTP.</summary>
		public bool SupportsUDPStreaming { get { return (bool?)State["udp_streaming"] ?? false; } }

		/// <summary>Local: the camera's own GUI is driven by its keys; remote: by the program. Switching sets the
		/// engine state (remote or connected).</summary>
		public CameraCommunicationMode CameraMode
		{
			get { return cameraMode; }
			set
			{
				cameraMode = value;
				if (EngineState != CameraEngineState.closed)
					EngineState = value == CameraCommunicationMode.remote ? CameraEngineState.remote : CameraEngineState.connected;
			}
		}

		static string SettingFolder()
		{
			string setting = Environment.GetEnvironmentVariable("GEMINI_CAMERA_FOLDER");
			if (string.IsNullOrEmpty(setting) || !Directory.Exists(setting))
				throw new IOException("No camera is reachable (GEMINI_CAMERA_FOLDER).");
			return setting;
		}

		public void Open(SsdpDevice device)
		{
			folder = SettingFolder();
			CurrentConnectedDevice = device;
			IpAddress = "http://" + device.Location;
			EngineState = CameraEngineState.connected;
		}

		public void Close()
		{
			EngineState = CameraEngineState.closed;
			folder = null;
		}

		string Folder
		{
			get
			{
				if (folder == null)
					throw new IOException("The camera connection is closed.");
				return folder;
			}
		}

		static JObject ReadState(string cameraFolder)
		{
			string file = Path.Combine(cameraFolder, "Camera.json");
			return File.Exists(file) ? JObject.Parse(File.ReadAllText(file)) : new JObject();
		}

		JObject State { get { return ReadState(Folder); } }

		void WriteState(JObject state)
		{
			File.WriteAllText(Path.Combine(Folder, "Camera.json"), state.ToString());
		}

		void Log(string line)
		{
			File.AppendAllText(Path.Combine(Folder, "Camera.log"), line + Environment.NewLine);
		}

		static JsonCameraInfo_Rev3 CameraInfo(JObject state)
		{
			return new JsonCameraInfo_Rev3
			{
				camera_serial_number = (string)state["camera_serial_number"] ?? "",
				engine_serial_number = (string)state["engine_serial_number"] ?? "",
				camera_hardware_config = (int?)state["camera_hardware_config"] ?? 0,
				camera_frame_rate = (int?)state["camera_frame_rate"] ?? 0
			};
		}

		/// <summary>The camera information of the camera at an address (http://ip), without a connection.</summary>
		public static JsonCameraInfo_Rev3 GetCameraInfo_Rev3_static(string address, string key)
		{
			return CameraInfo(ReadState(SettingFolder()));
		}

		public JsonCameraInfo_Rev3 GetCameraInfo_Rev3()
		{
			return CameraInfo(State);
		}

		public JsonCameraInfo_Rev3 GetCameraInfo_Rev3(string key, string value)
		{
			return CameraInfo(State);
		}

		public CoreLibrary_DeviceType DeviceType
		{
			get
			{
				CoreLibrary_DeviceType type;
				return Enum.TryParse((string)State["device_type"], out type) ? type : CoreLibrary_DeviceType.Unknown;
			}
		}

		public string HWConfig { get { return (string)State["hw_config"] ?? ""; } }

		public CameraVersionInfo GetCameraVersion()
		{
			var versions = new Dictionary<string, string>();
			var list = State["versions"] as JObject;
			if (list != null)
				foreach (var item in list.Properties())
					versions[item.Name] = (string)item.Value;
			return CameraVersionInfo.New(versions);
		}

		public CameraInfo_Mir GetEngineInfo()
		{
			JObject state = State;
			return new CameraInfo_Mir((string)state["engine_serial_number"] ?? "", (uint?)state["engine_serial_number_number"] ?? 0,
				(uint?)state["engine_model_number"] ?? 0, (uint?)state["camera_hardware_config"] ?? 0);
		}

		/// <summary>Charge (percent) of a battery; 0 when the camera reports none.</summary>
		public ushort GetBattery(int index)
		{
			var batteries = State["batteries"] as JObject;
			return batteries != null ? (ushort?)batteries[index.ToString()] ?? 0 : (ushort)0;
		}

		public Dictionary<string, string> GetRadioEnabled()
		{
			var radios = new Dictionary<string, string>();
			var list = State["radios"] as JObject;
			if (list != null)
				foreach (var item in list.Properties())
					radios[item.Name] = (string)item.Value;
			return radios;
		}

		public void EnableRadio(CameraRadioType radio, bool enable)
		{
			JObject state = State;
			if (!(state["radios"] is JObject))
				state["radios"] = new JObject();
			state["radios"][radio.ToString()] = enable ? "ON" : "OFF";
			WriteState(state);
		}

		public void EnableRadio(EnableRadioForm.EnableType radio)
		{
			switch (radio)
			{
				case EnableRadioForm.EnableType.WiFi: EnableRadio(CameraRadioType.wifi, true); break;
				case EnableRadioForm.EnableType.BluetoothClassic: EnableRadio(CameraRadioType.bluetooth, true); break;
				case EnableRadioForm.EnableType.BluetoothLowEnergy: EnableRadio(CameraRadioType.ble, true); break;
				case EnableRadioForm.EnableType.CNX: EnableRadio(CameraRadioType.cnxbt, true); break;
			}
		}

		public void EnableBootImmediate(bool enable)
		{
			JObject state = State;
			state["boot_immediate"] = enable;
			WriteState(state);
		}

		public void SetLogoMode(CameraLogoMode mode)
		{
			JObject state = State;
			state["logo_mode"] = mode.ToString();
			WriteState(state);
		}

		// File systems. Paths: "/dir/file" relative to a root, or "<root>/dir/file", or "/camera/filesystem/<root>/dir/file".
		string RootFolder(FilesystemRoot root)
		{
			return Path.Combine(Folder, root.ToString());
		}

		string LocalPath(FilesystemRoot root, string path)
		{
			string relative = (path ?? "").Replace('\\', '/').Trim('/');
			if (relative.StartsWith(root + "/", StringComparison.OrdinalIgnoreCase) || string.Equals(relative, root.ToString(), StringComparison.OrdinalIgnoreCase))
				relative = relative.Substring(Math.Min(relative.Length, root.ToString().Length + 1));
			return Path.Combine(RootFolder(root), relative.Replace('/', Path.DirectorySeparatorChar));
		}

		string LocalPath(string path)
		{
			string p = (path ?? "").Replace('\\', '/').TrimStart('/');
			const string api = "camera/filesystem/";
			if (p.StartsWith(api, StringComparison.OrdinalIgnoreCase))
				p = p.Substring(api.Length);
			foreach (FilesystemRoot root in Enum.GetValues(typeof(FilesystemRoot)))
				if (p.StartsWith(root + "/", StringComparison.OrdinalIgnoreCase))
					return LocalPath(root, p);
			throw new FileNotFoundException("No file system root in " + path);
		}

		static CameraDirEntry Entry(FileSystemInfo info)
		{
			return new CameraDirEntry
			{
				Filename = info.Name,
				Type = info is DirectoryInfo ? DirectoryEntryType.DirectoryEntry : DirectoryEntryType.FileEntry,
				Size = info is FileInfo ? ((FileInfo)info).Length : 0,
				ModDate = info.LastWriteTime
			};
		}

		/// <summary>One folder's entries, keyed by name.</summary>
		public Dictionary<string, CameraDirEntry> GetDirectoryContents(FilesystemRoot root, string path)
		{
			return new DirectoryInfo(LocalPath(root, path)).GetFileSystemInfos().ToDictionary(i => i.Name, Entry);
		}

		/// <summary>One folder's entries keyed by their paths with the root in front ("SD/DCIM/x.is2"); a folder
		/// the root does not have throws.</summary>
		public Dictionary<string, object> GetDirectoryContents(FilesystemRoot root, string path, bool keysWithRoot, bool includeDirectories)
		{
			string local = LocalPath(root, path);
			string rootFolder = RootFolder(root);
			var result = new Dictionary<string, object>();
			foreach (FileSystemInfo info in new DirectoryInfo(local).GetFileSystemInfos())
			{
				if (info is DirectoryInfo && !includeDirectories)
					continue;
				string relative = info.FullName.Substring(rootFolder.Length).Replace(Path.DirectorySeparatorChar, '/').TrimStart('/');
				result[keysWithRoot ? root + "/" + relative : "/" + relative] = Entry(info);
			}
			return result;
		}

		public byte[] GetFileContents(string path)
		{
			return File.ReadAllBytes(LocalPath(path));
		}

		/// <summary>Copies a camera file (from an offset, or all when -1) to a local file in blocks, reporting
		/// the progress.</summary>
		public bool GetFileContents_ToTempFile(string path, int offset, int length, string localFile)
		{
			using (var source = File.OpenRead(LocalPath(path)))
			using (var target = File.Create(localFile))
			{
				if (offset > 0)
					source.Seek(offset, SeekOrigin.Begin);
				long total = length >= 0 ? length : source.Length - source.Position;
				var buffer = new byte[0x10000];
				long done = 0;
				int read;
				while (done < total && (read = source.Read(buffer, 0, (int)Math.Min(buffer.Length, total - done))) > 0)
				{
					target.Write(buffer, 0, read);
					done += read;
					if (FileTransferProgress != null)
						FileTransferProgress(path, total, done);
				}
				return done == total;
			}
		}

		public void SendFile(FilesystemRoot root, string path, byte[] contents)
		{
			string local = LocalPath(root, path);
			Directory.CreateDirectory(Path.GetDirectoryName(local));
			File.WriteAllBytes(local, contents);
		}

		public void DeleteFile(FilesystemRoot root, string path)
		{
			string local = LocalPath(root, path);
			if (!File.Exists(local))
				throw new FileNotFoundException("No such file on the camera: " + path);
			File.Delete(local);
		}

		// Flash and system.
		void WriteFlash(string name, byte[] data)
		{
			string flash = Path.Combine(Folder, "Flash");
			Directory.CreateDirectory(flash);
			File.WriteAllBytes(Path.Combine(flash, name), data);
		}

		public void FlashProgram(Mir320Engine.FlashType flashType, uint startingBlock, byte[] data)
		{
			WriteFlash("Engine_" + flashType + "_" + startingBlock + ".bin", data);
		}

		public void FlashProgram_Cinder640(FirmwareTarget target, byte[] data)
		{
			WriteFlash(target + ".bin", data);
		}

		public void UpdateOsImage(byte[] data)
		{
			WriteFlash("OS.bin", data);
		}

		public void ShowLCDImage(MemoryStream image, string name)
		{
			WriteFlash("LCD_" + name + ".img", image.ToArray());
		}

		/// <summary>Factory settings: the user's settings on the eMMC (annotations, logo) are removed.</summary>
		public void Reset()
		{
			string settings = Path.Combine(RootFolder(FilesystemRoot.eMMC), "settings");
			if (Directory.Exists(settings))
				Directory.Delete(settings, true);
			JObject state = State;
			state.Remove("logo_mode");
			WriteState(state);
			Log("Reset");
		}

		public void Reboot()
		{
			Log("Reboot");
		}

		public void SendKeepAlive()
		{
			Log("KeepAlive");
		}

		public void PressAndReleaseKey(Qt_Keymapping key, int count)
		{
			Log("Key " + key + " x" + count);
		}

		public void PostGUIEvent_Key(GUIAction action, Qt_Keymapping key, bool autorepeat)
		{
			Log("GUI key " + action + " " + key + (autorepeat ? " autorepeat" : ""));
		}

		public void PostGUIEvent_Mouse(GUIAction action, MouseEventArgs e)
		{
			Log("GUI mouse " + action + " " + e.X + "," + e.Y);
		}

		public void PostGUIEvent_ResetGUI()
		{
			Log("GUI reset");
		}

		Bitmap ReadImage(string name)
		{
			string file = Path.Combine(Folder, name);
			if (!File.Exists(file))
				throw new IOException("The camera sent no image.");
			using (var image = Image.FromFile(file))
				return new Bitmap(image);
		}

		public Bitmap GetGUIStreamingImage(CameraStreamingDataType type)
		{
			return ReadImage("Screen.png");
		}

		/// <summary>The GUI drawn over the display; a camera showing none sends a transparent image.</summary>
		public Bitmap GetGUIOverlay(GUIOverlayType type)
		{
			if (File.Exists(Path.Combine(Folder, "Overlay.png")))
				return ReadImage("Overlay.png");
			using (Bitmap screen = ReadImage("Screen.png"))
				return new Bitmap(screen.Width, screen.Height);
		}
	}
}
