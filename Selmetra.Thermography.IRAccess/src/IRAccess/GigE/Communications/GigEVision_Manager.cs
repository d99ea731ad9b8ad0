/*
 * Exposes GigE Vision camera discovery, control channels and stream channels through one object by
 * forwarding every call to static agents, and supplies byte, float and boolean 2-D image buffers.
 * The image buffers convert to and from 32-bit bitmaps and offer statistics, sampling, morphology,
 * set operations and connected-component labeling. A stream channel can only be opened once a
 * control channel exists for the same host address, and the discovery table feeds both camera
 * listing and stream opening. The image classes store pixels as [row, column] arrays, while their
 * indexers take (x, y) and swap them. Pixel-changing operations work in place and return the same
 * instance for chaining, whereas Clone and Threshold build new images.
 */
using System.Collections.Concurrent;
using System.Collections.ObjectModel;
using System;
using Selmetra.Thermography.GigE;
using Selmetra.Thermography.IRAccess.Streaming;

namespace IRAccess.GigE.Communications
{
    /// <summary>
    /// Every member forwards to one of three static agents (discovery, control channel, stream
    /// channel). The manager therefore holds no state of its own, and separate instances share the
    /// same connections and threads.
    /// </summary>
    internal class GigEVision_Manager : IGigEVisionCommunicator, IDisposable
    {

        #region Streaming Camera/Device Discovery

        /// <summary>
        /// Passes the discovery agent's start result straight through without adding a check of its
        /// own.
        /// </summary>
        public bool StartDiscovery()
        {
            return GigEVision_DiscoveryAgent.StartThreads();
        }

        public bool StopDiscovery()
        {
            return GigEVision_DiscoveryAgent.StopThreads();
        }

        /// <summary>
        /// Lists only devices whose maker name contains "Selmetra" and that report a current IP. The
        /// list is rebuilt on each call from whatever discovery has gathered so far.
        /// </summary>
        public Collection<GEVCamera> AvailableDevices()
        {
            Collection<GEVCamera> r = new Collection<GEVCamera>();

            foreach (StreamingCamera_DiscoveredDevice device in GigEVision_DiscoveryAgent.AvailableGigEVisionDevices.Values)
            {
                // The maker match is a case-sensitive ordinal String.Contains, and discovered
                // devices without a current IP are left out. Each call wraps the matches in new
                // GEVCamera objects, so results from two calls are different instances.
                if (device.DiscoveryInfo.ManufacturerName.Contains("Selmetra") && device.DiscoveryInfo.CurrentIP != null)
                {
                    GEVCamera CurrentCamera = new GEVCamera(device);
                    r.Add(CurrentCamera);
                }

            }

            return r;
        }
        #endregion

        #region Controlling Channel

        /// <summary>
        /// Opens a connection from the camera's host-side address to its device IP, then returns
        /// the listener looked up by that host address. The same host address is the key for later
        /// Get and Close calls. The creation step's outcome isn't checked, so the result is
        /// whatever the lookup finds, and the other members treat a null listener as absent.
        /// </summary>
        public GigEVision_ControlChannelListener CreateControlChannel(GEVCamera device)
        {
            GigEVision_ControlChannelAgent.CreateCameraConnection(device.Device.HostAddress, device.Device.DiscoveryInfo.DeviceIP);
            return GigEVision_ControlChannelAgent.GetListener(device.Device.HostAddress);
        }

        /// <summary>
        /// Same as the GEVCamera overload, but both addresses are given as strings, so no discovery
        /// entry is needed.
        /// </summary>
        public GigEVision_ControlChannelListener CreateControlChannel(string hostAddr, string cameraAddr)
        {
            GigEVision_ControlChannelAgent.CreateCameraConnection(hostAddr, cameraAddr);
            return GigEVision_ControlChannelAgent.GetListener(hostAddr);
        }

        public GigEVision_ControlChannelListener GetControlChannel(GEVCamera device)
        {
            return GigEVision_ControlChannelAgent.GetListener(device.Device.HostAddress);
        }

        public GigEVision_ControlChannelListener GetControlChannel(string hostAddr)
        {
            return GigEVision_ControlChannelAgent.GetListener(hostAddr);
        }

        /// <summary>
        /// Success is judged by looking the host address up again after the close. The result is
        /// true only when no listener remains, whatever the close itself did.
        /// </summary>
        public bool CloseControlChannel(string hostAddr)
        {
            GigEVision_ControlChannelAgent.CloseCameraConnection(hostAddr);
            if (GigEVision_ControlChannelAgent.GetListener(hostAddr) == null)
                return true;
            else
                return false;
        }

        /// <summary>
        /// Reads the host address from the listener and then behaves like the string overload.
        /// Passing null throws NullReferenceException on that read.
        /// </summary>
        public bool CloseControlChannel(GigEVision_ControlChannelListener controlChannelListener)
        {
            string hostAddr = controlChannelListener.GigEVision_Host_IPAddress;
            GigEVision_ControlChannelAgent.CloseCameraConnection(hostAddr);
            if (GigEVision_ControlChannelAgent.GetListener(hostAddr) == null)
                return true;
            else
                return false;
        }

        public ConcurrentDictionary<string, GigEVision_ControlChannelListener> GenICam_ControlChannel_ListenerList
        {
            get { return GigEVision_ControlChannelAgent.GigEVisionControlChannelListenerList; }
        }
        #endregion

        #region Streaming Channel

        /// <summary>
        /// A stream channel hangs off an existing control channel. If no control channel was
        /// created earlier for this camera's host address, the method returns null and opens
        /// nothing.
        /// </summary>
        public GigEVision_StreamChannelListener CreateStreamChannel(GEVCamera device)
        {
            // Selector 0 is passed to OpenStreamChannel, and the string and listener overloads
            // pass a literal 0 as well.
            int selector = 0;

            GigEVision_ControlChannelListener controlChannelListener = GetControlChannel(device);

            if (controlChannelListener != null)
            {


                return controlChannelListener.OpenStreamChannel(device.Device, selector);
            }
            return null;
        }

        /// <summary>
        /// Finds the camera by walking the discovery table for an entry with the same maker filter
        /// as AvailableDevices and a DeviceIP equal (ordinal) to cameraAddr, and the first match
        /// opens the channel. Returns null when the host has no control channel or no discovered
        /// device matches, so discovery must already have seen the camera.
        /// </summary>
        public GigEVision_StreamChannelListener CreateStreamChannel(string hostAddr, string cameraAddr)
        {
            GigEVision_ControlChannelListener controlChannelListener = GetControlChannel(hostAddr);

            if (controlChannelListener != null)
            {


                foreach (StreamingCamera_DiscoveredDevice device in GigEVision_DiscoveryAgent.AvailableGigEVisionDevices.Values)
                {
                    if (device.DiscoveryInfo.ManufacturerName.Contains("Selmetra") && device.DiscoveryInfo.DeviceIP == cameraAddr)
                    {
                        return controlChannelListener.OpenStreamChannel(device, 0);
                    }

                }
            }

            return null;
        }

        /// <summary>
        /// Like the string overload, but the camera address comes from the listener's
        /// connected-camera IP. That IP must exactly match a discovered DeviceIP for anything to
        /// open.
        /// </summary>
        public GigEVision_StreamChannelListener CreateStreamChannel(GigEVision_ControlChannelListener ccl)
        {
            if (ccl != null)
            {


                foreach (StreamingCamera_DiscoveredDevice device in GigEVision_DiscoveryAgent.AvailableGigEVisionDevices.Values)
                {
                    if (device.DiscoveryInfo.ManufacturerName.Contains("Selmetra") && device.DiscoveryInfo.DeviceIP == ccl.GigEVision_ConnectedCamera_IPAddress)
                    {
                        return ccl.OpenStreamChannel(device, 0);
                    }

                }
            }

            return null;
        }

        /// <summary>
        /// Stream listeners are looked up by host address too, the same key the control channel
        /// uses.
        /// </summary>
        public GigEVision_StreamChannelListener GetStreamChannel(GEVCamera device)
        {
            return GigEVision_StreamChannelAgent.GetListener(device.Device.HostAddress);
        }

        public GigEVision_StreamChannelListener GetStreamChannel(string hostAddr)
        {
            return GigEVision_StreamChannelAgent.GetListener(hostAddr);
        }



        /// <summary>
        /// Unlike CloseControlChannel, this returns the agent's own result instead of re-checking
        /// the listener table.
        /// </summary>
        public bool CloseStreamChannel(string hostAddr)
        {
            return GigEVision_StreamChannelAgent.CloseCameraConnection(hostAddr);
        }

        /// <summary>
        /// Only the listener's host address is used to find the channel to close.
        /// </summary>
        public bool CloseStreamChannel(GigEVision_StreamChannelListener controlChannelListener)
        {
            return GigEVision_StreamChannelAgent.CloseCameraConnection(controlChannelListener.GigEVision_Host_IPAddress);
        }

        public ConcurrentDictionary<string, GigEVision_StreamChannelListener> GenICam_StreamChannel_ListenerList
        {
            get { return GigEVision_StreamChannelAgent.GigEVisionStreamChannelListenerList; }
        }
        #endregion


        /// <summary>
        /// Stops the threads of the discovery, stream and control agents, in that order. Because
        /// the agents are static, this affects every user of them, not just this manager.
        /// </summary>
        public void Dispose()
        {
            GigEVision_DiscoveryAgent.StopThreads();
            GigEVision_StreamChannelAgent.StopThreads();
            GigEVision_ControlChannelAgent.StopThreads();
        }
    }
}

namespace Selmetra.Thermography.Utils {
    /// <summary>
    /// A plain value holder filled by ImageSingle.GetStats, where Std is a sample standard
    /// deviation with divisor n - 1.
    /// </summary>
    public struct ImageStats {
        public float Min { get; set; }
        public float Max { get; set; }
        public float Avg { get; set; }
        public float Std { get; set; }
        /// <summary>
        /// On a struct, base.ToString() yields the type name, so the field values don't appear in
        /// the text.
        /// </summary>
        public override string ToString() {
            return "ImageStats: " + base.ToString();
        }
    }

    /// <summary>
    /// An 8-bit grayscale image holding one byte per pixel in 0..255.
    /// </summary>
    public class ImageByte {
        /// <summary>
        /// Indexed [row, column], so Width reads dimension 1 and Height reads dimension 0.
        /// </summary>
        private byte[,] data;

        public ImageByte(System.Drawing.Bitmap source) {
            SetBitmap(source);
        }

        /// <summary>
        /// Allocates height rows by width columns and fills every pixel with value.
        /// </summary>
        public ImageByte(int width, int height, byte value) {
            data = new byte[height, width];
            SetAll(value);
        }

        // public properties
        public byte[,] Data {
            // Returns the internal array itself, so writes through it change this image.
            get { return data; }
        }
        public int Width {
            get { return data.GetLength(1); }
        }
        public int Height {
            get { return data.GetLength(0); }
        }
        public System.Drawing.Size Size {
            get { return new System.Drawing.Size(Width, Height); }
        }

        // public methods
        public unsafe ImageByte SetBitmap(System.Drawing.Bitmap source) {
            // Reallocates data to the bitmap's size, so the image adopts the source dimensions and
            // drops its earlier contents. LockBits asks for 32-bit RGB, so each pixel arrives as
            // one int whatever the bitmap's own format.
            int width = source.Size.Width;
            int height = source.Size.Height;
            data = new byte[height, width];
            System.Drawing.Imaging.BitmapData bitmapData = source.LockBits(
                new System.Drawing.Rectangle(0, 0, width, height),
                System.Drawing.Imaging.ImageLockMode.ReadOnly,
                System.Drawing.Imaging.PixelFormat.Format32bppRgb);

            // Pixels are read as consecutive ints, row by row and left to right, matching the
            // [row, col] loop order.
            int* argb = (int*)bitmapData.Scan0.ToPointer();
            for(int row = 0; row < height; ++row) {
                for(int col = 0; col < width; ++col) {
                    const float scale = 255.0f;
                    var color = System.Drawing.Color.FromArgb(*argb++);
                    // Brightness is HSL lightness in 0..1, scaled to 0..255 and rounded by adding
                    // 0.5 before truncation, so 0.5 gives 128. The clamp keeps the result within a
                    // byte.
                    int v = (int)(color.GetBrightness() * scale + 0.5);
                    if(v < 0)
                        data[row, col] = 0;
                    else if(v > 255)
                        data[row, col] = 255;
                    else
                        data[row, col] = (byte)v;
                }
            }
            source.UnlockBits(bitmapData);
            return this;
        }
        /// <summary>
        /// Maps each value v to 255 - v in place, so 0 becomes 255 and 200 becomes 55.
        /// </summary>
        public ImageByte Invert() {
            int height = Height;
            int width = Width;
            for(int row = 0; row < height; ++row)
                for(int col = 0; col < width; ++col)
                    data[row, col] = (byte)(255 - data[row, col]);
            return this;
        }
        public ImageByte SetAll(byte value) {
            int height = Height;
            int width = Width;
            for(int row = 0; row < height; ++row)
                for(int col = 0; col < width; ++col)
                    data[row, col] = value;
            return this;
        }
        public ImageByte Erode(ImageByte structuringElement) {
            return this;
        }
        public override string ToString() {
            return "ImageByte: " + base.ToString();
        }
        /// <summary>
        /// Writes into an existing bitmap that must be exactly this size. Otherwise it throws
        /// ArgumentException before anything is locked.
        /// </summary>
        public unsafe System.Drawing.Bitmap WriteToBitmap32bpp(System.Drawing.Bitmap bm) {
            int height = Height;
            int width = Width;
            System.Drawing.Size bmSize = bm.Size;
            if(bmSize.Width != width)
                throw new System.ArgumentException("bitmap must have same width (and height)");
            if(bmSize.Height != height)
                throw new System.ArgumentException("bitmap must have same height (and width)");
            System.Drawing.Imaging.BitmapData bmdim = bm.LockBits(
                new System.Drawing.Rectangle(0, 0, width, height),
                System.Drawing.Imaging.ImageLockMode.WriteOnly,
                System.Drawing.Imaging.PixelFormat.Format32bppRgb);
            // Pixels are written in the same row-major order that SetBitmap reads them.
            int* bytePtr = (int*)bmdim.Scan0.ToPointer();
            for(int row = 0; row < height; ++row) {
                for(int col = 0; col < width; ++col) {
                    // Multiplying by 65793 (0x010101) copies the byte into the blue, green and red
                    // bytes with a zero top byte, giving gray. For example, 200 becomes
                    // 0x00C8C8C8.
                    int dx = data[row, col] * 65793;
                    *bytePtr++ = dx;
                }
            }
            bm.UnlockBits(bmdim);
            return bm;
        }
        /// <summary>
        /// Creates a new bitmap of this size and fills it, and the caller owns the returned bitmap.
        /// </summary>
        public System.Drawing.Bitmap GenerateBitmap32bpp() {
            var bm = new System.Drawing.Bitmap(Width, Height);
            return WriteToBitmap32bpp(bm);
        }
    }

    /// <summary>
    /// A floating-point image used for brightness in 0..1 when loaded from a bitmap, and for
    /// statistics, sampling and thresholding.
    /// </summary>
    public class ImageSingle {
        private float[,] data;

        public ImageSingle(System.Drawing.Bitmap source) {
            SetBitmap(source);
        }

        /// <summary>
        /// set up the array for the image, but do not populate data yet
        /// </summary>
        /// <param name="width"></param>
        /// <param name="height"></param>
        public ImageSingle(int width, int height) {
            // Elements start at 0.0f, as in any new float array.
            data = new float[height, width];
        }

        /// <summary>
        /// set up the array for the image, but do not populate data yet
        /// </summary>
        /// <param name="size"></param>
        public ImageSingle(System.Drawing.Size size) {
            data = new float[size.Height, size.Width];
        }

        public float[,] Data {
            get { return data; }
        }

        public int Width {
            get { return data.GetLength(1); }
        }

        public int Height {
            get { return data.GetLength(0); }
        }

        public System.Drawing.Size Size {
            get { return new System.Drawing.Size(Width, Height); }
        }

        /// <summary>
        /// Takes (x, y) as (column, row) and swaps them for the [row, column] array. Unlike
        /// GetDataClip, it does no clipping, so out-of-range coordinates throw.
        /// </summary>
        public float this[int x, int y] {
            get { return data[y, x]; }
            set { data[y, x] = value; }
        }

        public float this[System.Drawing.Point p] {
            get { return data[p.Y, p.X]; }
            set { data[p.Y, p.X] = value; }
        }

        /// <summary>
        /// Uses the same locking and pixel order as ImageByte.SetBitmap, but keeps the unscaled
        /// brightness in 0..1.
        /// </summary>
        public unsafe ImageSingle SetBitmap(System.Drawing.Bitmap source) {
            int width = source.Size.Width;
            int height = source.Size.Height;
            data = new float[height, width];
            System.Drawing.Imaging.BitmapData bitmapData = source.LockBits(
                new System.Drawing.Rectangle(0, 0, width, height),
                System.Drawing.Imaging.ImageLockMode.ReadOnly,
                System.Drawing.Imaging.PixelFormat.Format32bppRgb);
            int* currentPixel = (int*)bitmapData.Scan0.ToPointer();
            for(int row = 0; row < height; ++row) {
                for(int col = 0; col < width; ++col) {
                    data[row, col] = System.Drawing.Color.FromArgb(*currentPixel++).GetBrightness();
                }
            }
            source.UnlockBits(bitmapData);
            return this;
        }

        /// <summary>
        /// Maps v to 1 - v, so 0.25 becomes 0.75, and values outside 0..1 are mirrored around 0.5
        /// as well.
        /// </summary>
        public ImageSingle Invert() {
            int height = Height;
            int width = Width;
            for(int row = 0; row < height; ++row)
                for(int col = 0; col < width; ++col)
                    data[row, col] = 1.0f - data[row, col];
            return this;
        }

        public ImageSingle SetAll(float value) {
            int height = Height;
            int width = Width;
            for(int row = 0; row < height; ++row)
                for(int col = 0; col < width; ++col)
                    data[row, col] = value;
            return this;
        }

        // Stats for the entire image, region of interest, and ImageBool as masks
        public ImageStats GetStats() {
            // Computes whole-image statistics through a rectangle covering every pixel.
            return GetStats(new System.Drawing.Rectangle(new System.Drawing.Point(0, 0), Size));
        }

        /// <summary>
        /// Sums and squared sums are kept per row and then added to double totals. Min and Max
        /// start at the float extremes, so the first pixel replaces them. The rectangle isn't
        /// checked against the image, so any part lying outside raises IndexOutOfRangeException.
        /// </summary>
        public ImageStats GetStats(System.Drawing.Rectangle roi) {
            // Using the standard deviation calculation below
            // for a reasonable variance approximation
            // (sum(x^2) - sum(x)^2/N)/(N-1)
            ImageStats stats;
            stats = new ImageStats();
            int height = roi.Height;
            int width = roi.Width;
            stats.Min = float.MaxValue;
            stats.Max = float.MinValue;
            double sum = 0.0;
            double sumsq = 0.0;
            // n is the pixel count. For an empty rectangle it is 0, so Avg becomes NaN and Min and
            // Max stay at their starting extremes.
            int n = height * width;
            for(int row = 0; row < height; ++row) {
                double lsum = 0.0;
                double lsumsq = 0.0;
                for(int col = 0; col < width; ++col) {
                    float v = data[row + roi.Y, col + roi.X];
                    stats.Min = System.Math.Min(stats.Min, v);
                    stats.Max = System.Math.Max(stats.Max, v);
                    lsum += v;
                    lsumsq += v * v;
                }
                sum += lsum;
                sumsq += lsumsq;
            }
            stats.Avg = (float)(sum / n);
            // Sample variance comes from the sums as (sumsq - sum^2/n)/(n - 1). For pixels 1, 2
            // and 3, sum is 6, sumsq is 14 and n is 3, so Avg is 2 and Std is sqrt((14 - 12)/2) =
            // 1. With a single pixel the divisor is zero and Std isn't finite.
            stats.Std = (float)System.Math.Sqrt((sumsq - sum * sum / n) / (n - 1.0));
            return stats;
        }

        public ImageStats GetStats(System.Drawing.Size centerSize) {
            // Centers a rectangle of the given size, with integer division rounding the offset
            // down. For example, a 100x50 region in a 640x480 image starts at (270, 215).
            var location = new System.Drawing.Point((Size.Width - centerSize.Width) / 2, (Size.Height - centerSize.Height) / 2);
            return this.GetStats(new System.Drawing.Rectangle(location, centerSize));
        }

        /// <summary>
        /// Centers the region the same way as the Size overload, with the dimensions given
        /// separately.
        /// </summary>
        public ImageStats GetStats(int centerWidth, int centerHeight) {
            return this.GetStats(new System.Drawing.Rectangle((Size.Width - centerWidth) / 2, (Size.Height - centerHeight) / 2, centerWidth, centerHeight));
        }

        /// <summary>
        /// Only pixels where the mask is true are counted, and n is their number, so an all-false
        /// mask gives NaN for Avg and Std. The mask is read as [col, row] and must be at least as
        /// large as this image.
        /// </summary>
        public ImageStats GetStats(ImageBool mask) {
            ImageStats stats;
            stats = new ImageStats();
            int height = Height;
            int width = Width;
            stats.Min = float.MaxValue;
            stats.Max = float.MinValue;
            double sumsq = 0.0;
            double sum = 0.0;
            int n = 0;
            for(int row = 0; row < height; ++row) {
                double lsum = 0.0;
                double lsumsq = 0.0;
                for(int col = 0; col < width; ++col) {
                    if(mask[col, row]) {
                        var v = data[row, col];
                        stats.Min = System.Math.Min(stats.Min, v);
                        stats.Max = System.Math.Max(stats.Max, v);
                        lsum += v;
                        lsumsq += v * v;
                        ++n;
                    }
                }
                sum += lsum;
                sumsq += lsumsq;
            }
            stats.Avg = (float)(sum / n);
            stats.Std = (float)System.Math.Sqrt((sumsq - sum * sum / n) / (n - 1.0));
            return stats;
        }

        /// <summary>
        /// Each segment point is read as X = column and Y = row, and a point listed twice is
        /// counted twice. The formulas and empty-case results match the other overloads.
        /// </summary>
        public ImageStats GetStats(SegmentInfo segment) {
            ImageStats stats;
            stats = new ImageStats();
            int height = Height;
            int width = Width;
            stats.Min = float.MaxValue;
            stats.Max = float.MinValue;
            double sum = 0.0;
            double sumsq = 0.0;
            int n = 0;
            foreach(System.Drawing.Point p in segment.Points) {
                float f = data[p.Y, p.X];
                stats.Min = System.Math.Min(stats.Min, f);
                stats.Max = System.Math.Max(stats.Max, f);
                sum += (double)f;
                sumsq += f * f;
                n++;
            }
            stats.Avg = (float)(sum / n);
            stats.Std = (float)System.Math.Sqrt((sumsq - sum * sum / n) / (n - 1.0));
            return stats;
        }

        /// <summary>
        /// Returns a new ImageBool and leaves this image unchanged, setting pixels at or above
        /// threshold to true. ImageBool.SetBitmap, by contrast, uses strictly greater than.
        /// </summary>
        public ImageBool Threshold(float threshold) {
            ImageBool r = new ImageBool(Width, Height);
            int height = Height;
            int width = Width;
            for(int row = 0; row < height; ++row)
                for(int col = 0; col < width; ++col)
                    r[col, row] = data[row, col] >= threshold;
            return r;
        }

        /// <summary>
        /// gets the minimum value of the point and its horizontal and vertical neighbors within distance
        /// </summary>
        public float GetLocalMinimum(int x, int y, int distance) {
            float r = float.MaxValue;
            // Samples a plus-shaped neighborhood: the vertical arm and then the horizontal arm,
            // each 2*distance+1 pixels long. Off-image positions are clamped to the nearest edge.
            // The centre is visited twice, which doesn't change a minimum, and a negative distance
            // runs no loop and returns float.MaxValue.
            for(int i = -distance; i <= distance; i++)
                r = System.Math.Min(r, GetDataClip(x, y + i));
            for(int i = -distance; i <= distance; i++)
                r = System.Math.Min(r, GetDataClip(x + i, y));
            return r;
        }

        /// <summary>
        /// gets the median value of the point and its neighbors within distance
        /// </summary>
        /// <param name="x"></param>
        /// <param name="y"></param>
        /// <param name="distance"></param>
        public float GetLocalMedian(int x, int y, int distance) {
            // Collects a square window of (2*distance+1)^2 clamped samples, so near the edges the
            // edge pixels are repeated.
            var samples = new float[(distance * 2 + 1) * (distance * 2 + 1)];
            int idx = 0;
            for(int i = -distance; i <= distance; i++)
                for(int j = -distance; j <= distance; j++)
                    samples[idx++] = GetDataClip(x + j, y + i);
            System.Array.Sort(samples);
            // idx ends equal to the array length, so idx/2 is the middle element of the sorted
            // window. For distance 1, that is index 4 of 9.
            return samples[idx / 2];
        }

        public ImageSingle Erode(ImageSingle structuringElement) {
            return this;
        }

        public override string ToString() {
            return "ImageSingle: " + base.ToString();
        }

        /// <summary>
        /// Performs the same size checks as ImageByte and treats values as 0..1. Each value is
        /// scaled by 255, rounded, clamped and spread to gray, so 0.5 becomes 128 and anything
        /// above 1 saturates at white.
        /// </summary>
        public unsafe System.Drawing.Bitmap WriteToBitmap32bpp(System.Drawing.Bitmap bm) {
            int height = Height;
            int width = Width;
            System.Drawing.Size bmSize = bm.Size;
            if(bmSize.Width != width)
                throw new System.ArgumentException("bitmap must have same width (and height)");
            if(bmSize.Height != height)
                throw new System.ArgumentException("bitmap must have same height (and width)");
            System.Drawing.Imaging.BitmapData bmdim = bm.LockBits(
                new System.Drawing.Rectangle(0, 0, width, height),
                System.Drawing.Imaging.ImageLockMode.WriteOnly,
                System.Drawing.Imaging.PixelFormat.Format32bppRgb);
            ImageStats stats = GetStats();
            float min = 0.00f;
            float max = 1.00f;
            int* bytePtr = (int*)bmdim.Scan0.ToPointer();
            for(int row = 0; row < height; ++row) {
                for(int col = 0; col < width; ++col) {
                    // min and max are fixed at 0 and 1, so the scale factor is 255 regardless of
                    // the image contents.
                    int dx = (int)(data[row, col] * 255.0f / (max - min) + 0.5);
                    if(dx < 0)
                        dx = 0;
                    else if(dx > 255)
                        dx = 255;
                    *bytePtr++ = dx * 65793;//0x00010101;
                }
            }
            bm.UnlockBits(bmdim);
            return bm;
        }

        public System.Drawing.Bitmap GenerateBitmap32bpp() {
            var bm = new System.Drawing.Bitmap(Width, Height);
            return WriteToBitmap32bpp(bm);
        }

        // Clip to not overstep boundaries
        public float GetDataClip(int x, int y) {
            // Clamps each coordinate into range so edge pixels extend outward. For example, (-3,
            // 5) in a 10x10 image reads (0, 5).
            if(x < 0)
                x = 0;
            if(x >= Width)
                x = Width - 1;
            if(y < 0)
                y = 0;
            if(y >= Height)
                y = Height - 1;
            return this.data[y, x];
        }

        /// <summary>
        /// Performs bilinear interpolation between the four pixels around (x, y), with pixel
        /// centers at integer coordinates. For x 1.25 and y 2.5, ix is 1, dx is 0.25, iy is 2 and
        /// dy is 0.5. That gives two horizontal blends weighted 0.75/0.25, followed by a 50/50
        /// vertical blend. Neighbors outside the image are clamped by GetDataClip.
        /// </summary>
        public float Interpolate(double x, double y) {
            // Uses Floor rather than a cast so negative coordinates round down. For example, x
            // -0.5 gives ix -1 and dx 0.5, and both columns clamp to column 0.
            int ix = (int)Math.Floor(x);
            float dx = (float)x - ix;
            int iy = (int)Math.Floor(y);
            float dy = (float)y - iy;
            float v00 = GetDataClip(ix, iy);
            float v10 = GetDataClip(ix + 1, iy);
            float v01 = GetDataClip(ix, iy + 1);
            float v11 = GetDataClip(ix + 1, iy + 1);
            float v0 = v00 + (v10 - v00) * dx;
            float v1 = v01 + (v11 - v01) * dx;
            return v0 + (v1 - v0) * dy;
        }
    }

    /// <summary>
    /// A binary image or mask stored as [row, column] bools, used for threshold results,
    /// morphology, set operations and segment labeling.
    /// </summary>
    public class ImageBool {
        private bool[,] data;

        public ImageBool(System.Drawing.Bitmap source) {
            SetBitmap(source);
        }

        /// <summary>
        /// Pixels whose brightness is strictly above threshold become true, and the single-argument
        /// form uses 0.5.
        /// </summary>
        public ImageBool(System.Drawing.Bitmap source, float threshold) {
            SetBitmap(source, threshold);
        }

        public ImageBool(int width, int height, bool value) {
            data = new bool[height, width];
            SetAll(value);
        }

        /// <summary>
        /// All pixels start false.
        /// </summary>
        public ImageBool(int width, int height) {
            data = new bool[height, width];
        }

        public ImageBool(System.Drawing.Size size) {
            data = new bool[size.Height, size.Width];
        }

        /// <summary>
        /// Copies element by element, so the new image shares no storage with other.
        /// </summary>
        public ImageBool(ImageBool other) {
            int height = other.Height;
            int width = other.Width;
            data = new bool[height, width];
            bool[,] od = other.Data;
            for(int row = 0; row < height; ++row)
                for(int col = 0; col < width; ++col)
                    data[row, col] = od[row, col];
        }

        // public properties
        public bool[,] Data {
            get { return data; }
        }
        public int Width {
            get { return data.GetLength(1); }
        }
        public int Height {
            get { return data.GetLength(0); }
        }
        public System.Drawing.Size Size {
            get { return new System.Drawing.Size(Width, Height); }
        }
        /// <summary>
        /// Takes (x, y) as (column, row) and swaps them for the array. GetStats(ImageBool) and
        /// Threshold read and write masks through this order.
        /// </summary>
        public bool this[int x, int y] {
            get { return data[y, x]; }
            set { data[y, x] = value; }
        }

        // public methods
        public ImageBool SetBitmap(System.Drawing.Bitmap source) {
            return SetBitmap(source, 0.5f);
        }

        public unsafe ImageBool SetBitmap(System.Drawing.Bitmap source, float threshold) {
            int width = source.Size.Width;
            int height = source.Size.Height;
            data = new bool[height, width];
            System.Drawing.Imaging.BitmapData bitmapData = source.LockBits(
                new System.Drawing.Rectangle(0, 0, width, height),
                System.Drawing.Imaging.ImageLockMode.ReadOnly,
                System.Drawing.Imaging.PixelFormat.Format32bppRgb);
            int* currentPixel = (int*)bitmapData.Scan0.ToPointer();
            for(int row = 0; row < height; ++row)
                for(int col = 0; col < width; ++col)
                    data[row, col] = System.Drawing.Color.FromArgb(*currentPixel++).GetBrightness() > threshold;
            source.UnlockBits(bitmapData);
            return this;
        }

        public ImageBool Invert() {
            int height = Height;
            int width = Width;
            for(int row = 0; row < height; ++row)
                for(int col = 0; col < width; ++col)
                    data[row, col] = !data[row, col];
            return this;
        }

        public ImageBool SetAll(bool value) {
            int height = Height;
            int width = Width;
            for(int row = 0; row < height; ++row)
                for(int col = 0; col < width; ++col)
                    data[row, col] = value;
            return this;
        }

        /// <summary>
        /// Sets each listed point, reading X as column and Y as row. Points outside the image throw
        /// IndexOutOfRangeException.
        /// </summary>
        public ImageBool SetSegment(SegmentInfo segment, bool value) {
            foreach(System.Drawing.Point p in segment.Points)
                this.Data[p.Y, p.X] = value;
            return this;
        }

        /// <summary>
        /// Erode the image using a structuring element
        /// </summary>
        /// <param name="structuringElement"></param>
        /// <returns>The eroded image</returns>
        public ImageBool Erode(StructuringElementBool structuringElement) {
            // Output pixel (col, row) sits under the element's Origin cell. It stays true only if
            // every set element cell that lands inside the image covers a true pixel. Cells
            // falling off the image are ignored, so the border doesn't erode edges, and an element
            // with no set cells makes every pixel true. For example, a 3x1 horizontal element with
            // origin (1, 0) keeps a pixel only when it and its in-image left and right neighbors
            // are true.
            System.Drawing.Point origin = structuringElement.Origin;
            int ox = origin.X, oy = origin.Y;
            int ny = structuringElement.Height;
            int nx = structuringElement.Width;
            int height = this.Height;
            int width = this.Width;
            // Results go to a separate array so later pixels still read the unchanged input, and
            // it replaces data only at the end.
            bool[,] result = new bool[height, width];
            for(int row = 0; row < height; ++row) {
                int ssRow = row - oy;
                for(int col = 0; col < width; ++col) {
                    int ssCol = col - ox;
                    bool value = true;
                    // Both loops stop as soon as one covered pixel is false.
                    for(int ssr = 0; value && ssr < ny; ++ssr) {
                        int r = ssRow + ssr;
                        for(int ssc = 0; value && ssc < nx; ++ssc) {
                            // The element is indexed [column, row].
                            if(structuringElement[ssc, ssr]) {
                                int c = ssCol + ssc;
                                if((c >= 0) && (r >= 0) && (c < width) && (r < height))
                                    value = this.data[r, c];
                            }
                        }
                    }
                    result[row, col] = value;
                }
            }
            this.data = result;
            return this;
        }

        /// <summary>
        /// Runs Erode then Dilate on this same image in place, so Clone first to keep the input.
        /// </summary>
        public ImageBool Opening(StructuringElementBool structuringElement) {
            return this.Erode(structuringElement).Dilate(structuringElement);
        }

        /// <summary>
        /// Runs Dilate then Erode in place.
        /// </summary>
        public ImageBool Closing(StructuringElementBool structuringElement) {
            return this.Dilate(structuringElement).Erode(structuringElement);
        }

        /// <summary>
        /// Dilate the image using a structuring element
        /// </summary>
        /// <param name="structuringElement"></param>
        /// <returns>The dilated image</returns>
        public ImageBool Dilate(StructuringElementBool structuringElement) {
            // Each true input pixel stamps the element into the result, placed so the Origin cell
            // lands on that pixel, and stamped cells outside the image are dropped. For example, a
            // single true pixel with a full 3x3 element and origin (1, 1) becomes a 3x3 true
            // block. Output pixels that nothing reaches stay false, including input pixels the
            // element itself doesn't cover.
            System.Drawing.Point origin = structuringElement.Origin;
            int ox = origin.X, oy = origin.Y;
            int ny = structuringElement.Height;
            int nx = structuringElement.Width;
            int height = this.Height;
            int width = this.Width;
            bool[,] result = new bool[height, width];
            for(int row = 0; row < height; ++row) {
                int ssRow = row - oy;
                for(int col = 0; col < width; ++col) {
                    if(data[row, col]) {
                        int ssCol = col - ox;
                        for(int ssr = 0; ssr < ny; ++ssr) {
                            int r = ssRow + ssr;
                            if((r >= 0) && (r < height))
                                for(int ssc = 0; ssc < nx; ++ssc)
                                    if(structuringElement[ssc, ssr]) {
                                        int c = ssCol + ssc;
                                        if((c >= 0) && (c < width))
                                            result[r, c] = true;
                                    }
                        }
                    }
                }
            }
            this.data = result;
            return this;
        }

        public override string ToString() {
            return "ImageBool: " + base.ToString();
        }

        public unsafe System.Drawing.Bitmap WriteToBitmap32bpp(System.Drawing.Bitmap bm, System.Drawing.Color trueColor, System.Drawing.Color falseColor) {
            int height = Height;
            int width = Width;
            System.Drawing.Size bmSize = bm.Size;
            if(bmSize.Width != width)
                throw new System.ArgumentException("bitmap must have same width (and height)");
            if(bmSize.Height != height)
                throw new System.ArgumentException("bitmap must have same height (and width)");
            System.Drawing.Imaging.BitmapData bmdim = bm.LockBits(
                new System.Drawing.Rectangle(0, 0, width, height),
                System.Drawing.Imaging.ImageLockMode.WriteOnly,
                System.Drawing.Imaging.PixelFormat.Format32bppRgb);
            // Colors are written as full ARGB ints, and the 32bpp RGB lock ignores the alpha byte.
            int trueV = trueColor.ToArgb();
            int falseV = falseColor.ToArgb();
            int* bytePtr = (int*)bmdim.Scan0.ToPointer();
            for(int row = 0; row < height; ++row)
                for(int col = 0; col < width; ++col)
                    *bytePtr++ = data[row, col] ? trueV : falseV;
            bm.UnlockBits(bmdim);
            return bm;
        }
        /// <summary>
        /// Clears every pixel that is true in other, giving this AND NOT other, in place. The sizes
        /// must match, or ArgumentException is thrown before any change.
        /// </summary>
        public ImageBool Sub(ImageBool other) {
            int height = Height;
            int width = Width;
            if(other.Width != width)
                throw new System.ArgumentException("other must have same width (and height)");
            if(other.Height != height)
                throw new System.ArgumentException("other must have same height (and width)");
            bool[,] od = other.Data;
            for(int row = 0; row < height; ++row)
                for(int col = 0; col < width; ++col)
                    if(data[row, col] && od[row, col])
                        data[row, col] = false;
            return this;
        }

        /// <summary>
        /// And, Or and Xor combine pixel by pixel in place, with the same size checks as Sub.
        /// </summary>
        public ImageBool And(ImageBool other) {
            int height = Height;
            int width = Width;
            if(other.Width != width)
                throw new System.ArgumentException("other must have same width (and height)");
            if(other.Height != height)
                throw new System.ArgumentException("other must have same height (and width)");
            bool[,] od = other.Data;
            for(int row = 0; row < height; ++row)
                for(int col = 0; col < width; ++col)
                    data[row, col] = data[row, col] && od[row, col];
            return this;
        }

        public ImageBool Or(ImageBool other) {
            int height = Height;
            int width = Width;
            if(other.Width != width)
                throw new System.ArgumentException("other must have same width (and height)");
            if(other.Height != height)
                throw new System.ArgumentException("other must have same height (and width)");
            bool[,] od = other.Data;
            for(int row = 0; row < height; ++row)
                for(int col = 0; col < width; ++col)
                    data[row, col] = data[row, col] || od[row, col];
            return this;
        }

        public ImageBool Xor(ImageBool other) {
            int height = Height;
            int width = Width;
            if(other.Width != width)
                throw new System.ArgumentException("other must have same width (and height)");
            if(other.Height != height)
                throw new System.ArgumentException("other must have same height (and width)");
            bool[,] od = other.Data;
            for(int row = 0; row < height; ++row)
                for(int col = 0; col < width; ++col)
                    data[row, col] = data[row, col] ^ od[row, col];
            return this;
        }

        /// <summary>
        /// Makes an independent copy through the copy constructor.
        /// </summary>
        public ImageBool Clone() {
            return new ImageBool(this);
        }

        public System.Drawing.Bitmap GenerateBitmap32bpp(System.Drawing.Color trueColor, System.Drawing.Color falseColor) {
            var bm = new System.Drawing.Bitmap(Width, Height);
            return WriteToBitmap32bpp(bm, trueColor, falseColor);
        }

        /// <summary>
        /// Uses white for true and black for false.
        /// </summary>
        public System.Drawing.Bitmap GenerateBitmap32bpp() {
            return GenerateBitmap32bpp(System.Drawing.Color.White, System.Drawing.Color.Black);
        }

        /// <summary>
        /// Labels connected true pixels in one raster scan, then a collection pass returns segments
        /// keyed by their surviving label. With eightWay, the diagonal neighbors below are also
        /// linked. Otherwise only right and below are linked, which yields 4-connectivity.
        /// </summary>
        public System.Collections.Generic.Dictionary<int, SegmentInfo> Segment(bool eightWay) {
            // Logic based on A Proposed Algorithm for the Fast One-Pass Labeling of Object Patterns
            // and reference to computer vision
            int height = Height;
            int width = Width;

            // mask holds one label per pixel, where 0 means unlabeled or background. Labels start
            // at 1 and are never reused, so the returned keys can have gaps after merges.
            int[,] mask = new int[height, width];
            int nextLabel = 0;
            System.Collections.Generic.List<int> neighborLabels = new System.Collections.Generic.List<int>();

            // Stage 1 (first pass)
            int labelMatchCount = 0;
            // Pixels are visited top to bottom and left to right. Each true pixel looks ahead at
            // right, below and, with eightWay, lower-left and lower-right, since those may already
            // carry a label stamped by an earlier pixel.
            for(int i = 0; i < height; ++i) {
                for(int j = 0; j < width; ++j) {
                    // check only masked pixels
                    if(data[i, j]) {
                        // first, look at the neighboring pixels of known segment, to see
                        // what label they have assigned to them
                        bool rightPixel = false;
                        bool belowPixel = false;
                        bool lowerLeftPixel = false;
                        bool lowerRightPixel = false;
                        int rightLabel = 0;
                        int belowLabel = 0;
                        int lowerLeftLabel = 0;
                        int lowerRightLabel = 0;

                        // first, check the directions we've already searched, and store
                        // labels of interest for those we find
                        if(j < width - 1) {
                            // The bounds checks keep neighbor reads inside the array, and a
                            // missing neighbor counts as background with label 0.
                            rightPixel = data[i, j + 1];
                            rightLabel = mask[i, j + 1];
                        }
                        if(i < height - 1) {
                            belowPixel = data[i + 1, j];
                            belowLabel = mask[i + 1, j];
                            if(eightWay) {
                                if(j > 0) {
                                    lowerLeftPixel = data[i + 1, j - 1];
                                    lowerLeftLabel = mask[i + 1, j - 1];
                                }
                                if(j < width - 1) {
                                    lowerRightPixel = data[i + 1, j + 1];
                                    lowerRightLabel = mask[i + 1, j + 1];
                                }
                            }
                        }

                        // now store all the unique, non-zero (undefined) labels
                        neighborLabels.Clear();
                        // Collects the distinct non-zero neighbor labels in the order right,
                        // below, lower-left, lower-right.
                        if(rightLabel != 0 && !neighborLabels.Contains(rightLabel))
                            neighborLabels.Add(rightLabel);
                        if(belowLabel != 0 && !neighborLabels.Contains(belowLabel))
                            neighborLabels.Add(belowLabel);
                        if(lowerLeftLabel != 0 && !neighborLabels.Contains(lowerLeftLabel))
                            neighborLabels.Add(lowerLeftLabel);
                        if(lowerRightLabel != 0 && !neighborLabels.Contains(lowerRightLabel))
                            neighborLabels.Add(lowerRightLabel);

                        // next, resolve the label we're going to use for this pixel
                        int usedLabel = mask[i, j];
                        // check to see if it's been defined yet
                        if(usedLabel == 0) {
                            // plate hasn't been defined anywhere yet
                            if(neighborLabels.Count == 0) {
                                // if none of the surrounding pixels have been defined either, create
                                // a new label for this group of segments
                                usedLabel = ++nextLabel;
                                // When neither the pixel nor its neighbors have a label, a fresh
                                // label starts a new segment.
                                mask[i, j] = usedLabel;
                                ++labelMatchCount;
                            } else {
                                // no label has been defined for this pixel, but at least
                                // one neighbor has a label, use the label from the
                                // first neighbor who is defined
                                // since there's at least one defined, it will be in position 0
                                usedLabel = neighborLabels[0];
                                // Otherwise the first neighbor label is adopted and removed from
                                // the list, leaving only labels that must be merged into it.
                                mask[i, j] = usedLabel;
                                neighborLabels.RemoveAt(0);
                            }
                        } else {
                            // this pixel has already been defined, remove it from the list
                            // of neighbor labels, if it's there
                            neighborLabels.Remove(usedLabel);
                            // there's nothing else to do, it's already got the right label
                        }

                        // check the remaining 'different' neighbors, and make them all
                        // become the same label and eventually be combined into
                        // individual groups for this segment
                        // I do think that having a list of labels and checking those,
                        // instead of checking all existing labels will be faster
                        // Still, the algorithm should work to resolve all labels equal
                        // (given enough passes, potentially)
                        if(rightPixel) {
                            // Every true forward neighbor is stamped with this pixel's label,
                            // which carries the segment ahead of the scan.
                            mask[i, j + 1] = usedLabel;
                        }
                        if(belowPixel) {
                            mask[i + 1, j] = usedLabel;
                        }
                        if(lowerLeftPixel) {
                            mask[i + 1, j - 1] = usedLabel;
                        }
                        if(lowerRightPixel) {
                            mask[i + 1, j + 1] = usedLabel;
                        }
                        // Each remaining neighbor label names the same segment, so all its pixels
                        // are relabeled to usedLabel. Only rows up to i + 1 are searched, with the
                        // break coming after row i + 1, because labels are only ever written up to
                        // one row ahead of the scan.
                        foreach(int oldLabel in neighborLabels) {
                            --labelMatchCount;
                            // Take rows T F T over T T T with 4-way linking. (0,0) gets label 1
                            // and stamps (1,0), while (0,2) gets label 2 and stamps (1,2). At
                            // (1,1), label 1 meets neighbor label 2, so (0,2) and (1,2) become 1
                            // and a single segment remains.
                            for(int ix = 0; ix < height; ++ix) {
                                for(int jx = 0; jx < width; ++jx) {
                                    if(mask[ix, jx] == oldLabel)
                                        mask[ix, jx] = usedLabel;
                                }
                                if(ix > i)
                                    break;
                            }
                        }
                    }
                }
            }
            // end of Stage 1
            var returnSegments = new System.Collections.Generic.Dictionary<int, SegmentInfo>();
            // The second pass groups pixels by their final label, storing each point as (column,
            // row).
            for(int i = 0; i < height; ++i) {
                for(int j = 0; j < width; ++j) {
                    int k = mask[i, j];
                    // k == 0 means this pixel is not data[i,j] = true, so it's not part of a segment
                    if(k != 0) {
                        if(returnSegments.ContainsKey(k)) {
                            returnSegments[k].AddPoint(j, i);
                        } else {
                            // The first pixel of a label in scan order creates its SegmentInfo,
                            // and later pixels are appended.
                            returnSegments.Add(k, new SegmentInfo(j, i));
                        }
                    }
                }
            }
            // An image with no true pixels yields an empty dictionary.
            return returnSegments;
        }
    }
}
