// Stand-in for Raylib.IO.USB.Romulus: the USB thermal camera ("Romulus") as the Romulus plug-in drives it.
// The device is a folder:
//   DeviceInfo.txt   key=value lines: EngineID, SerialNo, DeviceName, FirmwareRev (a.b.c), FPGArevision, Flags,
//                    BatteryStatus, BatteryChargeLevel, BatteryCurrent, LanguageModel, Languages (ids, comma
//                    separated), FwcsVersion (a.b)
//   SD\              the SD card (a missing folder is a missing card)
//   Flash\           what the camera writes into flash: App.bin, Spi.bin, Radio.bin, Languages\NN.bin, 0xADDRESS.bin
//   Setup.txt        the user's camera setup (restoring the setup defaults removes it)
//   Screen.png       the camera's display, for the remote display
//   Device.log       commands that change nothing else (GUI events, power down, mode switches)
using System;
using System.Collections;
using System.Collections.Generic;
using System.Drawing;
using System.Globalization;
using System.IO;
using System.Linq;
using Raylib.IO;

namespace Raylib.IO.USB.Romulus
{
	public class VersionInfo
	{
		public VersionInfo() { }

		public VersionInfo(byte major, byte mid, byte minor)
		{
			Major = major;
			Mid = mid;
			Minor = minor;
		}

		public byte Major { get; set; }
		public byte Mid { get; set; }
		public byte Minor { get; set; }

		public override string ToString()
		{
			return Major + "." + Mid + "." + Minor;
		}

		internal static VersionInfo Parse(string text)
		{
			var parts = (text ?? "").Split('.').Select(p => { byte b; byte.TryParse(p, out b); return b; }).ToArray();
			return new VersionInfo(parts.Length > 0 ? parts[0] : (byte)0, parts.Length > 1 ? parts[1] : (byte)0, parts.Length > 2 ? parts[2] : (byte)0);
		}
	}

	public class Rom_DeviceInfo
	{
		public uint EngineID;
		public string SerialNo = "";
		public string DeviceName = "";
		public VersionInfo FirmwareRev = new VersionInfo();
		public uint FPGArevision;
		public uint Flags;
	}

	public static class Rom_DeviceInfo_Flags
	{
		public const uint RF_EN = 0x10;
	}

	public enum SDcardState
	{
		NotDetected,
		DetectedInactive,
		DetectedActive
	}

	public struct SDcardStatus
	{
		public uint ErrorCode;
		public SDcardState State;
	}

	public class SDcardDirEntry
	{
		public string FileName;
		public uint Attributes;
		public DateTime Created;
		public long Size;
	}

	public struct BatteryData
	{
		public uint Status;
		public int ChargeLevel;
		public double Current;
	}

	public class RomDevice : WinUSBdevice
	{
		public enum GuiEvent
		{
			GuiEventSdcardLock,
			GuiEventSDcardUnlock,
			GuiEventTerminateApp
		}

		public enum FirmwareFileType
		{
			App,
			Spi
		}

		const uint DirectoryAttribute = 0x40;
		const uint HiddenAttribute = 0x80;

		public event ProgressEventHandler DownloadProgress;

		byte[] firmwareBuffer;

		string Folder(string name)
		{
			if (DevicePath == null)
				throw new IOException("The device is not connected.");
			return Path.Combine(DevicePath, name);
		}

		protected void Log(string line)
		{
			File.AppendAllText(Folder("Device.log"), line + Environment.NewLine);
		}

		protected void OnProgress(ProgressState state, string text, int index, int maxIndex)
		{
			if (DownloadProgress != null)
				DownloadProgress(this, new ProgressEventArgs(state, text, index, maxIndex));
		}

		protected Dictionary<string, string> ReadInfoFile()
		{
			var values = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
			string file = Folder("DeviceInfo.txt");
			if (File.Exists(file))
				foreach (string line in File.ReadAllLines(file))
				{
					int eq = line.IndexOf('=');
					if (eq > 0)
						values[line.Substring(0, eq).Trim()] = line.Substring(eq + 1).Trim();
				}
			return values;
		}

		protected void WriteInfoFile(Dictionary<string, string> values)
		{
			File.WriteAllLines(Folder("DeviceInfo.txt"), values.Select(kv => kv.Key + "=" + kv.Value).ToArray());
		}

		static string Get(Dictionary<string, string> values, string key)
		{
			string value;
			return values.TryGetValue(key, out value) ? value : "";
		}

		static uint GetUInt(Dictionary<string, string> values, string key)
		{
			string text = Get(values, key);
			uint value;
			if (text.StartsWith("0x", StringComparison.OrdinalIgnoreCase))
				uint.TryParse(text.Substring(2), NumberStyles.HexNumber, CultureInfo.InvariantCulture, out value);
			else
				uint.TryParse(text, NumberStyles.Integer, CultureInfo.InvariantCulture, out value);
			return value;
		}

		public Rom_DeviceInfo ReadDeviceInfo()
		{
			var values = ReadInfoFile();
			return new Rom_DeviceInfo
			{
				EngineID = GetUInt(values, "EngineID"),
				SerialNo = Get(values, "SerialNo"),
				DeviceName = Get(values, "DeviceName"),
				FirmwareRev = VersionInfo.Parse(Get(values, "FirmwareRev")),
				FPGArevision = GetUInt(values, "FPGArevision"),
				Flags = GetUInt(values, "Flags")
			};
		}

		public void ResetTransferState()
		{
			firmwareBuffer = null;
		}

		public bool SetProtectMode(bool on)
		{
			Log("ProtectMode " + on);
			return true;
		}

		public bool SetFirmwareUpdateMode(bool on)
		{
			Log("FirmwareUpdateMode " + on);
			return true;
		}

		public void SetAutoTouchup(bool on)
		{
			Log("AutoTouchup " + on);
		}

		public void SendGuiEvent(GuiEvent guiEvent)
		{
			Log(guiEvent.ToString());
		}

		public void PowerDown()
		{
			Log("PowerDown");
		}

		public void GetBatteryData(ref BatteryData data)
		{
			var values = ReadInfoFile();
			data.Status = GetUInt(values, "BatteryStatus");
			int.TryParse(Get(values, "BatteryChargeLevel"), NumberStyles.Integer, CultureInfo.InvariantCulture, out data.ChargeLevel);
			double.TryParse(Get(values, "BatteryCurrent"), NumberStyles.Float, CultureInfo.InvariantCulture, out data.Current);
		}

		/// <summary>The language ids of a text language model; false when the camera does not use that model.</summary>
		public bool GetLanguageList(int languageModel, ref ArrayList languageIDs)
		{
			var values = ReadInfoFile();
			if (GetUInt(values, "LanguageModel") != languageModel)
				return false;
			languageIDs = new ArrayList();
			foreach (string id in Get(values, "Languages").Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries))
				languageIDs.Add(byte.Parse(id.Trim(), CultureInfo.InvariantCulture));
			return true;
		}

		/// <summary>Major and minor version of the radio firmware (FWCS); zeros while the radio is not powered.</summary>
		public bool SendRFGetFwcsVersion(ref uint[] version)
		{
			var values = ReadInfoFile();
			VersionInfo fwcs = VersionInfo.Parse(Get(values, "FwcsVersion"));
			version[0] = fwcs.Major;
			version[1] = fwcs.Mid;
			return true;
		}

		// SD card: paths are the camera's, "\DCIM\100\IR_0001.IS2", relative to the SD folder.
		string SDPath(string cameraPath)
		{
			string relative = (cameraPath ?? "").Replace('\\', Path.DirectorySeparatorChar).TrimStart(Path.DirectorySeparatorChar);
			return Path.Combine(Folder("SD"), relative);
		}

		public void SDcardGetStatus(ref SDcardStatus status)
		{
			status.ErrorCode = 0;
			status.State = Directory.Exists(Folder("SD")) ? SDcardState.DetectedActive : SDcardState.NotDetected;
		}

		public List<SDcardDirEntry> SDcardGetDirEntries(string folder)
		{
			var entries = new List<SDcardDirEntry>();
			var dir = new DirectoryInfo(SDPath(folder));
			foreach (FileSystemInfo info in dir.GetFileSystemInfos().OrderBy(i => i.Name, StringComparer.OrdinalIgnoreCase))
			{
				uint attributes = 0;
				if ((info.Attributes & FileAttributes.Directory) != 0)
					attributes |= DirectoryAttribute;
				if ((info.Attributes & FileAttributes.Hidden) != 0 || info.Name.StartsWith("."))
					attributes |= HiddenAttribute;
				entries.Add(new SDcardDirEntry
				{
					FileName = info.Name,
					Attributes = attributes,
					Created = info.LastWriteTime,
					Size = info is FileInfo ? ((FileInfo)info).Length : 0
				});
			}
			return entries;
		}

		public void SDcardDownloadFile(string cameraFile, string hostFile)
		{
			File.Copy(SDPath(cameraFile), hostFile, true);
		}

		public void SDcardDeleteFile(string cameraFile)
		{
			string path = SDPath(cameraFile);
			if (!File.Exists(path))
				throw new IOException("No such file on the SD card: " + cameraFile);
			File.Delete(path);
		}

		/// <summary>Removes a directory if it is empty (as the card's file system does); a directory that still holds
		/// entries stays, without an error, like a file that could not be deleted (callers list the folder again).</summary>
		public void SDcardDeleteDir(string cameraFolder)
		{
			if (!Directory.EnumerateFileSystemEntries(SDPath(cameraFolder)).Any())
				Directory.Delete(SDPath(cameraFolder), false);
		}

		public void SDcardCreateDir(string cameraFolder)
		{
			Directory.CreateDirectory(SDPath(cameraFolder));
		}

		// Flash.
		string FlashFile(string name)
		{
			string flash = Folder("Flash");
			Directory.CreateDirectory(flash);
			return Path.Combine(flash, name);
		}

		public void WriteFirmwareToBuffer(byte[] data, int length)
		{
			firmwareBuffer = new byte[length];
			Array.Copy(data, firmwareBuffer, length);
		}

		/// <summary>Commits the buffered image to the flash area of its type.</summary>
		public bool FirmwareToFlash(bool verify, FirmwareFileType type)
		{
			if (firmwareBuffer == null)
				return false;
			string file = FlashFile(type + ".bin");
			File.WriteAllBytes(file, firmwareBuffer);
			firmwareBuffer = null;
			return !verify || File.ReadAllBytes(file).Length > 0;
		}

		public bool EraseRadioFlash(bool oldFirmwareCommand)
		{
			File.Delete(FlashFile("Radio.bin"));
			return true;
		}

		public bool WriteRadioFlash(uint address, ref byte[] data, uint length, uint offset, bool oldFirmwareCommand)
		{
			using (var stream = new FileStream(FlashFile("Radio.bin"), FileMode.OpenOrCreate))
			{
				stream.Seek(address, SeekOrigin.Begin);
				stream.Write(data, (int)offset, (int)length);
			}
			return true;
		}

		public Bitmap ReadScreen()
		{
			string file = Folder("Screen.png");
			if (!File.Exists(file))
				return null;
			using (var image = Image.FromFile(file))
				return new Bitmap(image);
		}
	}

	public class RomDeviceExt : RomDevice
	{
		readonly Dictionary<uint, byte> memory = new Dictionary<uint, byte>();
		int languageCount;

		public bool SetCalibrationMode(bool on)
		{
			Log("CalibrationMode " + on);
			return true;
		}

		public void RestoreDeviceSetupDefaults()
		{
			File.Delete(Path.Combine(DevicePath, "Setup.txt"));
			Log("RestoreDeviceSetupDefaults");
		}

		public void WriteDeviceInfo(Rom_DeviceInfo info)
		{
			var values = ReadInfoFile();
			values["EngineID"] = info.EngineID.ToString(CultureInfo.InvariantCulture);
			values["SerialNo"] = info.SerialNo;
			values["DeviceName"] = info.DeviceName;
			values["FirmwareRev"] = info.FirmwareRev.ToString();
			values["FPGArevision"] = info.FPGArevision.ToString(CultureInfo.InvariantCulture);
			values["Flags"] = "0x" + info.Flags.ToString("X8", CultureInfo.InvariantCulture);
			WriteInfoFile(values);
		}

		/// <summary>Device registers (memory-mapped), kept while the connection lasts; unwritten bytes read 0.</summary>
		public void ReadMem(uint address, ref byte[] data, uint count, uint offset)
		{
			for (uint i = 0; i < count; i++)
			{
				byte value;
				memory.TryGetValue(address + i, out value);
				data[offset + i] = value;
			}
		}

		public void WriteMem(uint address, ref byte[] data, uint count, uint offset)
		{
			for (uint i = 0; i < count; i++)
				memory[address + i] = data[offset + i];
		}

		/// <summary>Writes an image into flash at an address, reporting progress per 64 KiB block.</summary>
		public bool WriteFlash(uint address, ref byte[] data, uint count, uint offset)
		{
			const int block = 0x10000;
			using (var stream = File.Create(Path.Combine(Path.Combine(DevicePath, "Flash"), "0x" + address.ToString("X8") + ".bin")))
				for (int done = 0; done < count; done += block)
				{
					stream.Write(data, (int)offset + done, (int)Math.Min(block, count - done));
					OnProgress(ProgressState.Write, "Flash", (int)Math.Min(done + block, count), (int)count);
				}
			return true;
		}

		public void EraseLanguages()
		{
			string folder = Path.Combine(Path.Combine(DevicePath, "Flash"), "Languages");
			if (Directory.Exists(folder))
				Directory.Delete(folder, true);
			Directory.CreateDirectory(folder);
			languageCount = 0;
		}

		public void WriteLanguage(byte[] data)
		{
			string folder = Path.Combine(Path.Combine(DevicePath, "Flash"), "Languages");
			Directory.CreateDirectory(folder);
			File.WriteAllBytes(Path.Combine(folder, (languageCount++).ToString("D2") + ".bin"), data);
		}
	}
}
