// Stand-in for Raylib.IO.USB's device notification and WinUSB device classes. There is no USB here: a device is a
// folder (see RomDevice.cs). Which folder is plugged in is the setting DeviceFolder (initially the environment
// variable RAYLIB_DEVICE_FOLDER); setting it raises the connect notification, clearing it the removal notification.
using System;
using System.Collections.Generic;

namespace Raylib.IO.USB
{
	public class ConnectionManagerBase
	{
		static readonly List<ConnectEventHandler> handlers = new List<ConnectEventHandler>();
		static string deviceFolder = Environment.GetEnvironmentVariable("RAYLIB_DEVICE_FOLDER");

		/// <summary>The folder standing in for the plugged-in device; null or empty when none is plugged in.</summary>
		public static string DeviceFolder
		{
			get { return deviceFolder; }
			set
			{
				string old = deviceFolder;
				deviceFolder = value;
				ConnectEventHandler[] current;
				lock (handlers) current = handlers.ToArray();
				foreach (ConnectEventHandler handler in current)
				{
					if (!string.IsNullOrEmpty(old))
						handler(null, new ConnectEventArgs(false, old));
					if (!string.IsNullOrEmpty(value))
						handler(null, new ConnectEventArgs(true, value));
				}
			}
		}

		/// <summary>Registers for arrival/removal of devices with the interface GUID; a device already present is
		/// reported at once.</summary>
		public void RegisterForNotification(Guid interfaceGuid, ConnectEventHandler handler)
		{
			lock (handlers) handlers.Add(handler);
			if (!string.IsNullOrEmpty(deviceFolder))
				handler(this, new ConnectEventArgs(true, deviceFolder));
		}
	}

	public class WinUSBdevice : IDisposable
	{
		/// <summary>The device's folder while the connection is open.</summary>
		protected string DevicePath { get; private set; }

		public bool OpenConnection(string devicePath)
		{
			if (string.IsNullOrEmpty(devicePath) || !System.IO.Directory.Exists(devicePath))
				return false;
			DevicePath = devicePath;
			return true;
		}

		public void Dispose()
		{
			DevicePath = null;
		}
	}
}
