// Stand-in for the PortableDevices wrapper of Windows Portable Devices (WPD): only the members the PTI tool
// plug-in (002) calls. Like the MediaDevices stand-in, the device is the folder named by the environment
// variable MTP_DEVICE_FOLDER (DeviceId = its full path); the device's contents are its sub-folders
// (storages) and their files and folders, read from the disk when they are asked for.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace PortableDevices
{
    public class PortableDeviceCollection : IEnumerable<PortableDevice>
    {
        private readonly List<PortableDevice> devices = new List<PortableDevice>();

        public void Refresh()
        {
            devices.Clear();
            string folder = Environment.GetEnvironmentVariable("MTP_DEVICE_FOLDER");
            if (!string.IsNullOrEmpty(folder) && Directory.Exists(folder))
            {
                devices.Add(new PortableDevice(Path.GetFullPath(folder)));
            }
        }

        public IEnumerator<PortableDevice> GetEnumerator() { return devices.GetEnumerator(); }

        IEnumerator IEnumerable.GetEnumerator() { return GetEnumerator(); }
    }

    public class PortableDevice
    {
        private bool connected;

        public PortableDevice(string deviceId)
        {
            DeviceId = deviceId;
        }

        public string DeviceId { get; private set; }

        public void Connect()
        {
            if (!Directory.Exists(DeviceId))
            {
                throw new IOException("No device with DeviceId " + DeviceId);
            }
            connected = true;
        }

        public void Disconnect()
        {
            connected = false;
        }

        public PortableDeviceFolder GetContents()
        {
            CheckConnected();
            return new PortableDeviceFolder(DeviceId);
        }

        public byte[] DownloadFileToStream(PortableDeviceFile file)
        {
            CheckConnected();
            return File.ReadAllBytes(file.HostPath);
        }

        private void CheckConnected()
        {
            if (!connected)
            {
                throw new InvalidOperationException("Not connected");
            }
        }
    }

    public abstract class PortableDeviceObject
    {
        internal readonly string HostPath;

        internal PortableDeviceObject(string hostPath)
        {
            HostPath = hostPath;
        }

        public string Name { get { return Path.GetFileName(HostPath); } }
    }

    public class PortableDeviceFolder : PortableDeviceObject
    {
        internal PortableDeviceFolder(string hostPath) : base(hostPath) { }

        public IList<PortableDeviceObject> Files
        {
            get
            {
                return Directory.GetDirectories(HostPath).OrderBy(d => d, StringComparer.Ordinal).Select(d => (PortableDeviceObject)new PortableDeviceFolder(d))
                    .Concat(Directory.GetFiles(HostPath).OrderBy(f => f, StringComparer.Ordinal).Select(f => new PortableDeviceFile(f))).ToList();
            }
        }
    }

    public class PortableDeviceFile : PortableDeviceObject
    {
        internal PortableDeviceFile(string hostPath) : base(hostPath) { }
    }
}
