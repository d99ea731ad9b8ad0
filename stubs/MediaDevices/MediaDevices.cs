// Stand-in for the MediaDevices library (MTP devices reached through Windows Portable Devices): only the
// members the PTI tool plug-in (002) calls. The device is a folder standing in for the camera: the folder
// named by the environment variable MTP_DEVICE_FOLDER. While it exists, one device is attached whose
// DeviceId is the folder's full path; each sub-folder is a storage ("Internal storage"), holding the
// camera's folders (GCameraExt/Update/version.conf, DCIM/...). Files are listed, read, stored and deleted
// for real. Device paths are "\Storage\Folder\File" ('/' is taken as well).
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace MediaDevices
{
    public enum MediaDeviceAccess { Default }

    public enum MediaDeviceShare { Default }

    public class MediaDevice
    {
        public const string FolderVariable = "MTP_DEVICE_FOLDER";

        private readonly string root;

        private MediaDevice(string root)
        {
            this.root = root;
        }

        public static IEnumerable<MediaDevice> GetDevices()
        {
            string folder = Environment.GetEnvironmentVariable(FolderVariable);
            if (!string.IsNullOrEmpty(folder) && Directory.Exists(folder))
            {
                yield return new MediaDevice(Path.GetFullPath(folder));
            }
        }

        public string DeviceId { get { return root; } }

        public bool IsConnected { get; private set; }

        public void Connect(MediaDeviceAccess access = MediaDeviceAccess.Default, MediaDeviceShare share = MediaDeviceShare.Default)
        {
            if (!Directory.Exists(root))
            {
                throw new IOException("No device with DeviceId " + root);
            }
            IsConnected = true;
        }

        public void Disconnect()
        {
            IsConnected = false;
        }

        public MediaDirectoryInfo GetRootDirectory()
        {
            return new MediaDirectoryInfo(this, HostPath(@"\"));
        }

        public void DeleteFile(string path)
        {
            string file = HostPath(path);
            if (!File.Exists(file))
            {
                throw new FileNotFoundException(path + " not found");
            }
            File.Delete(file);
        }

        public void UploadFile(Stream source, string path)
        {
            using (FileStream target = new FileStream(HostPath(path), FileMode.CreateNew))
            {
                source.CopyTo(target);
            }
        }

        public void UploadFile(string source, string path)
        {
            using (FileStream stream = File.OpenRead(source))
            {
                UploadFile(stream, path);
            }
        }

        internal string HostPath(string devicePath)
        {
            if (!IsConnected)
            {
                throw new InvalidOperationException("Not connected");
            }
            string[] parts = devicePath.Split(new[] { '\\', '/' }, StringSplitOptions.RemoveEmptyEntries);
            return parts.Aggregate(root, Path.Combine);
        }

        internal string DevicePath(string hostPath)
        {
            return @"\" + hostPath.Substring(root.Length).Trim(Path.DirectorySeparatorChar).Replace(Path.DirectorySeparatorChar, '\\');
        }
    }

    public abstract class MediaFileSystemInfo
    {
        protected readonly MediaDevice device;
        protected readonly string hostPath;

        internal MediaFileSystemInfo(MediaDevice device, string hostPath)
        {
            this.device = device;
            this.hostPath = hostPath;
        }

        public string Name { get { return Path.GetFileName(hostPath); } }

        public string FullName { get { return device.DevicePath(hostPath); } }
    }

    public class MediaDirectoryInfo : MediaFileSystemInfo
    {
        internal MediaDirectoryInfo(MediaDevice device, string hostPath) : base(device, hostPath) { }

        public IEnumerable<MediaDirectoryInfo> EnumerateDirectories()
        {
            device.HostPath(FullName);
            return Directory.GetDirectories(hostPath).OrderBy(d => d, StringComparer.Ordinal).Select(d => new MediaDirectoryInfo(device, d)).ToList();
        }

        public IEnumerable<MediaFileInfo> EnumerateFiles()
        {
            device.HostPath(FullName);
            return Directory.GetFiles(hostPath).OrderBy(f => f, StringComparer.Ordinal).Select(f => new MediaFileInfo(device, f)).ToList();
        }
    }

    public class MediaFileInfo : MediaFileSystemInfo
    {
        internal MediaFileInfo(MediaDevice device, string hostPath) : base(device, hostPath) { }

        public ulong Length { get { return (ulong)new FileInfo(hostPath).Length; } }

        public Stream OpenRead()
        {
            return File.OpenRead(device.HostPath(FullName));
        }

        public StreamReader OpenText()
        {
            return new StreamReader(OpenRead());
        }
    }
}
