// Stand-in for McLarenCLIWrapper, the managed wrapper of the McLaren camera driver, which cannot be
// had. It serves the calls 011 makes (Open/Close/GetHandle, the ASCII command channel and the two
// frame streams) from a plain device file, not from the maker's hardware or format:
//   - the file is named by the environment variable MCLAREN_DEVICE_FILE, or is McLarenDevice.txt
//     beside this assembly;
//   - a line "COMMAND=reply" answers ReadMessage("COMMAND") with the ASCII bytes of reply;
//   - "IRSIZE=w h" and "IRFRAMES=path" give raw little-endian 16-bit IR frames of w*h pixels;
//   - "VLSIZE=w h" and "VLFRAMES=path" give raw 32-bit visible frames of w*h pixels;
//   - "FPS=n" sets the frame rate of both streams (default 10).
// SendMessage accepts a command while the device is open and keeps it in SentMessages.
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Threading;

namespace McLaren
{
    public interface McLarenProcessorEvents
    {
        void OnError(bool IRStream, int ErrorInfo);
        void OnReceivedIRImage(short[] IRImage, ushort width, ushort height);
        void OnReceivedVLImage(byte[] VIImage, ushort width, ushort height);
    }

    public class McLarenCLIWrapper
    {
        private static int _nextHandle = 1;

        private readonly McLarenProcessorEvents _events;
        private Dictionary<string, string> _device;
        private string _deviceFolder;
        private IntPtr _handle = IntPtr.Zero;
        private Thread _irThread, _vlThread;
        private volatile bool _irRunning, _vlRunning;

        public McLarenCLIWrapper(McLarenProcessorEvents events)
        {
            _events = events;
        }

        public List<string> SentMessages { get; } = new List<string>();

        public bool Open()
        {
            string path = Environment.GetEnvironmentVariable("MCLAREN_DEVICE_FILE");
            if (string.IsNullOrEmpty(path))
                path = Path.Combine(Path.GetDirectoryName(typeof(McLarenCLIWrapper).Assembly.Location), "McLarenDevice.txt");
            if (!File.Exists(path))
                return false;

            _device = new Dictionary<string, string>();
            foreach (string line in File.ReadAllLines(path))
            {
                int eq = line.IndexOf('=');
                if (eq > 0)
                    _device[line.Substring(0, eq).Trim()] = line.Substring(eq + 1).Trim();
            }
            _deviceFolder = Path.GetDirectoryName(Path.GetFullPath(path));
            _handle = new IntPtr(Interlocked.Increment(ref _nextHandle));
            return true;
        }

        public bool Close()
        {
            StartIRStream(false);
            StartVLStream(false);
            bool wasOpen = _device != null;
            _device = null;
            _handle = IntPtr.Zero;
            return wasOpen;
        }

        public IntPtr GetHandle()
        {
            return _handle;
        }

        public bool ReadMessage(string command, ref byte[] data)
        {
            string reply;
            if (_device == null || !_device.TryGetValue(command.Trim(), out reply))
                return false;
            data = Encoding.ASCII.GetBytes(reply);
            return true;
        }

        public bool SendMessage(string command)
        {
            if (_device == null)
                return false;
            lock (SentMessages)
                SentMessages.Add(command);
            return true;
        }

        public bool StartIRStream(bool start)
        {
            return Stream(start, true);
        }

        public bool StartVLStream(bool start)
        {
            return Stream(start, false);
        }

        private bool Stream(bool start, bool ir)
        {
            Thread thread = ir ? _irThread : _vlThread;
            if (!start)
            {
                if (ir) _irRunning = false; else _vlRunning = false;
                if (thread != null && thread != Thread.CurrentThread)
                    thread.Join();
                return true;
            }
            if (_device == null || thread != null && thread.IsAlive)
                return false;

            string sizeText, fileName;
            if (!_device.TryGetValue(ir ? "IRSIZE" : "VLSIZE", out sizeText) || !_device.TryGetValue(ir ? "IRFRAMES" : "VLFRAMES", out fileName))
                return false;
            string[] size = sizeText.Split(new[] { ' ', 'x', ',' }, StringSplitOptions.RemoveEmptyEntries);
            ushort width = ushort.Parse(size[0]), height = ushort.Parse(size[1]);
            byte[] frames = File.ReadAllBytes(Path.Combine(_deviceFolder, fileName));
            string fpsText;
            int fps = _device.TryGetValue("FPS", out fpsText) ? int.Parse(fpsText) : 10;
            int frameBytes = width * height * (ir ? 2 : 4);
            if (frameBytes == 0 || frames.Length < frameBytes)
                return false;

            thread = new Thread(() => Deliver(ir, frames, frameBytes, width, height, fps)) { IsBackground = true };
            if (ir) { _irRunning = true; _irThread = thread; } else { _vlRunning = true; _vlThread = thread; }
            thread.Start();
            return true;
        }

        private void Deliver(bool ir, byte[] frames, int frameBytes, ushort width, ushort height, int fps)
        {
            int count = frames.Length / frameBytes;
            for (int i = 0; ir ? _irRunning : _vlRunning; i = (i + 1) % count)
            {
                try
                {
                    if (ir)
                    {
                        short[] pixels = new short[width * height];
                        Buffer.BlockCopy(frames, i * frameBytes, pixels, 0, frameBytes);
                        _events?.OnReceivedIRImage(pixels, width, height);
                    }
                    else
                    {
                        byte[] pixels = new byte[frameBytes];
                        Buffer.BlockCopy(frames, i * frameBytes, pixels, 0, frameBytes);
                        _events?.OnReceivedVLImage(pixels, width, height);
                    }
                }
                catch (Exception)
                {
                    _events?.OnError(ir, 1);
                }
                Thread.Sleep(1000 / Math.Max(1, fps));
            }
        }
    }
}
