/*
 * Finds edges in a rectangular window of a 32-bit ARGB bitmap with a Canny-style pipeline, working
 * on unmanaged int and float buffers sized to the window. Process runs the stages in order.
 * initArrays (re)allocates the buffers, readLuminance fills data with grey levels,
 * normalizeContrast optionally equalises them, computeGradients smooths, differentiates and
 * suppresses non-maxima into magnitude, performHysteresis traces edges from strong pixels back
 * into data, and thresholdEdges turns data into a -1/0 mask. The buffers are instance state reused
 * across calls while the window size stays the same, and they are freed only by the finalizer.
 * GetEdgeData exposes the data buffer and its length.
 */
namespace Selmetra.Thermography.IRAccess1
{
    using System;
    using System.Drawing;
    using System.Drawing.Imaging;
    using System.Runtime.InteropServices;

    internal class CannyEdgeDetector
    {
        /// <summary>
        /// A kernel tap is dropped once its centre Gaussian value is at or below this, provided at
        /// least two taps already exist.
        /// </summary>
        private static float GAUSSIAN_CUT_OFF;
        /// <summary>
        /// Gradient magnitudes are stored as ints scaled by this factor, and Process scales the
        /// float thresholds the same way so the two can be compared.
        /// </summary>
        private static float MAGNITUDE_SCALE;
        /// <summary>
        /// Magnitudes at or above this are clamped to MAGNITUDE_MAX, which is 100 * 1000 = 100000,
        /// so the scaled int stays bounded.
        /// </summary>
        private static float MAGNITUDE_LIMIT;
        private static int MAGNITUDE_MAX;
        private int height;
        private int width;
        /// <summary>
        /// Pixel count of the window (width * height); each buffer holds this many 4-byte elements.
        /// </summary>
        private int picsize;
        /// <summary>
        /// Holds luminance after readLuminance, then the hysteresis output, then the -1/0 edge
        /// mask; this is the buffer GetEdgeData hands out.
        /// </summary>
        private unsafe int* data;
        /// <summary>
        /// Element count the buffers were last allocated for; initArrays compares it with picsize
        /// to decide whether to reallocate.
        /// </summary>
        private int dataLength;
        private unsafe int* _edgeData;
        /// <summary>
        /// Non-maximum-suppressed gradient magnitude scaled by MAGNITUDE_SCALE; it is zero where a
        /// pixel was suppressed and in the border that is never processed.
        /// </summary>
        private unsafe int* magnitude;
        private Rectangle sourceImageWindow;
        private Bitmap sourceImage;
        private Bitmap edgesImage;
        private float gaussianKernelRadius;
        private float lowThreshold;
        private float highThreshold;
        private int gaussianKernelWidth;
        private bool contrastNormalized;
        /// <summary>
        /// The window smoothed along rows (xConv) and along columns (yConv) by the Gaussian kernel.
        /// </summary>
        private unsafe float* xConv;
        private unsafe float* yConv;
        /// <summary>
        /// Horizontal derivative of yConv and vertical derivative of xConv; together they give the
        /// gradient direction used for suppression.
        /// </summary>
        private unsafe float* xGradient;
        private unsafe float* yGradient;

        static CannyEdgeDetector()
        {
            GAUSSIAN_CUT_OFF = 0.005f;
            MAGNITUDE_SCALE = 100f;
            MAGNITUDE_LIMIT = 1000f;
            MAGNITUDE_MAX = (int)(MAGNITUDE_SCALE * (double)MAGNITUDE_LIMIT);
        }

        /// <summary>
        /// Defaults are thresholds of 2.5 and 7.5 (250 and 750 after scaling), kernel radius 2, and
        /// an upper bound of 16 taps. computeGradients trims the taps by GAUSSIAN_CUT_OFF, which at
        /// radius 2 leaves 7.
        /// </summary>
        public unsafe CannyEdgeDetector()
        {
            this.lowThreshold = 2.5f;
            this.highThreshold = 7.5f;
            this.gaussianKernelRadius = 2f;
            this.gaussianKernelWidth = 0x10;
            this.contrastNormalized = false;
            this.data = null;
            this.dataLength = 0;
        }

        public virtual Bitmap SourceImage
        {
            get
            {
                return this.sourceImage;
            }
            set
            {
                this.sourceImage = value;
            }
        }

        public virtual Rectangle SourceImageWindow
        {
            get
            {
                return this.sourceImageWindow;
            }
            set
            {
                this.sourceImageWindow = value;
            }
        }

        /// <summary>
        /// Writes the data buffer's address into *dataParam and returns its element count. Before
        /// any Process the pointer is null and the count is 0. The pointer is valid only while this
        /// detector is reachable, and only until a Process call with a different window size
        /// reallocates the buffer.
        /// </summary>
        public virtual unsafe int GetEdgeData(int** dataParam)
        {
            *dataParam = this.data;
            return this.dataLength;
        }

        public virtual Bitmap EdgesImage
        {
            get
            {
                return this.edgesImage;
            }
            set
            {
                this.edgesImage = value;
            }
        }

        public virtual float LowThreshold
        {
            get
            {
                return this.lowThreshold;
            }
            // A negative value is ignored and the current threshold is kept.
            set
            {
                if (!(value < 0f))
                {
                    this.lowThreshold = value;
                }
            }
        }

        public virtual float HighThreshold
        {
            get
            {
                return this.highThreshold;
            }
            // As with LowThreshold, a negative value is ignored.
            set
            {
                if (!(value < 0f))
                {
                    this.highThreshold = value;
                }
            }
        }

        public int getGaussianKernelWidth()
        {
            return this.gaussianKernelWidth;
        }

        public void setGaussianKernelWidth(int gaussianKernelWidth)
        {
        }

        public float getGaussianKernelRadius()
        {
            return this.gaussianKernelRadius;
        }

        public void setGaussianKernelRadius(float gaussianKernelRadius)
        {
        }

        public virtual bool NormalizeContrast
        {
            get
            {
                return this.contrastNormalized;
            }
            set
            {
                this.contrastNormalized = value;
            }
        }

        /// <summary>
        /// SourceImage and SourceImageWindow must be set first. Only the window's size sets width,
        /// height and picsize; its position is used only when the bitmap is locked.
        /// </summary>
        public unsafe void Process()
        {
            this.width = this.sourceImage.Width;
            this.height = this.sourceImage.Height;
            this.width = this.sourceImageWindow.Width;
            int height = this.sourceImageWindow.Height;
            this.height = height;
            this.picsize = this.width * height;
            // initArrays must run before readLuminance because it may replace the data buffer.
            this.initArrays();
            this.readLuminance();
            if (this.contrastNormalized)
            {
                this.normalizeContrast();
            }
            this.computeGradients(this.gaussianKernelRadius, this.gaussianKernelWidth);
            // Scales the thresholds to match the int magnitudes, so the defaults 2.5 and 7.5
            // become 250 and 750.
            int lowThreshold = (int)Math.Round((double)(MAGNITUDE_SCALE * (double)this.lowThreshold));
            int higththreshold = (int)Math.Round((double)(MAGNITUDE_SCALE * (double)this.highThreshold));
            this.performHysteresis(lowThreshold, higththreshold);
            this.thresholdEdges();
            this.writeEdges(this.data);
        }

        /// <summary>
        /// Allocates count 4-byte elements from the unmanaged heap. Counts above 0x3fffffff, whose
        /// byte size would overflow 32 bits, and negative counts, which become large when cast to
        /// uint, request uint.MaxValue bytes instead of a wrapped-around small size. Nothing is
        /// cleared here; callers clear what they need cleared.
        /// </summary>
        private static unsafe void* AllocateBuffer(int count)
        {
            uint size = ((uint) count <= 0x3fffffff) ? ((uint) (count << 2)) : uint.MaxValue;
            return Marshal.AllocHGlobal(new IntPtr((long) size)).ToPointer();
        }

        private static unsafe void FreeBuffer(void* buffer)
        {
            Marshal.FreeHGlobal(new IntPtr(buffer));
        }

        /// <summary>
        /// Writes int zeros. It is also used on float buffers because an all-zero bit pattern is
        /// 0.0f.
        /// </summary>
        private static unsafe void ClearBuffer(void* buffer, int count)
        {
            int* p = (int*) buffer;
            for (int i = 0; i < count; i++)
            {
                p[i] = 0;
            }
        }

        /// <summary>
        /// Frees all seven buffers without resetting the pointers, so it is followed either by
        /// fresh allocation in initArrays or by the end of the object in the finalizer.
        /// </summary>
        private unsafe void releaseArrays()
        {
            FreeBuffer(this.data);
            FreeBuffer(this._edgeData);
            FreeBuffer(this.magnitude);
            FreeBuffer(this.xConv);
            FreeBuffer(this.yConv);
            FreeBuffer(this.xGradient);
            FreeBuffer(this.yGradient);
        }

        /// <summary>
        /// The buffers are freed only here, so the unmanaged memory lives until the detector is
        /// collected.
        /// </summary>
        ~CannyEdgeDetector()
        {
            this.releaseArrays();
        }

        protected unsafe void initArrays()
        {
            // Reallocates only on first use or when the window size has changed; same-size calls
            // reuse the buffers with their old contents.
            if ((this.data == null) || (this.picsize != this.dataLength))
            {
                this.releaseArrays();
                this.dataLength = this.picsize;
                this.data = (int*) AllocateBuffer(this.picsize);
                this._edgeData = (int*) AllocateBuffer(this.picsize);
                this.magnitude = (int*) AllocateBuffer(this.picsize);
                this.xConv = (float*) AllocateBuffer(this.picsize);
                this.yConv = (float*) AllocateBuffer(this.picsize);
                this.xGradient = (float*) AllocateBuffer(this.picsize);
                this.yGradient = (float*) AllocateBuffer(this.picsize);
                // The convolution, gradient and magnitude loops never write the outer border, so
                // these buffers must start at zero for border reads to see zeros. data is fully
                // overwritten by readLuminance.
                ClearBuffer(this.magnitude, this.picsize);
                ClearBuffer(this.xConv, this.picsize);
                ClearBuffer(this.yConv, this.picsize);
                ClearBuffer(this.xGradient, this.picsize);
                ClearBuffer(this.yGradient, this.picsize);
            }
            // Keeps this object alive until here, so the finalizer cannot free the buffers while a
            // method is still using raw pointers into them.
            GC.KeepAlive(this);
        }

        /// <summary>
        /// Builds a 1-D Gaussian kernel and its derivative, then smooths data separately along rows
        /// and along columns. Each smoothed image is differentiated across the other axis. Finally
        /// only local maxima of gradient magnitude along the gradient direction are kept in
        /// magnitude.
        /// </summary>
        protected unsafe void computeGradients(float kernelRadius, int kernelWidth)
        {
            // Both kernels are sized for the maximum width; only the first kwidth entries are
            // used.
            float* kernel = (float*) AllocateBuffer(kernelWidth);
            float* diffKernel = (float*) AllocateBuffer(kernelWidth);
            int kwidth = 0;
            while (kwidth < kernelWidth)
            {
                float x = (float) kwidth;
                float g1 = this.gaussian(x, kernelRadius);
                // Stops adding taps once the Gaussian falls to GAUSSIAN_CUT_OFF, but always keeps
                // at least two. With radius 2, gaussian(6) ≈ 0.011 and gaussian(7) ≈ 0.0022, so
                // kwidth ends at 7.
                if ((g1 <= GAUSSIAN_CUT_OFF) && (kwidth >= 2))
                {
                    break;
                }
                float g2 = this.gaussian(x - 0.5f, kernelRadius);
                float g3 = this.gaussian(x + 0.5f, kernelRadius);
                // Each tap averages the Gaussian at x - 0.5, x and x + 0.5 and divides by 2π·r².
                // The derivative tap is the Gaussian's change across that one-pixel span, which is
                // negative for x ≥ 1 because the Gaussian falls.
                kernel[kwidth] = (float) ((((double) g2 + g1) + g3) / 3.0 / ((kernelRadius * 6.2831854820251465) * kernelRadius));
                diffKernel[kwidth] = (float) ((double) g3 - g2);
                kwidth++;
            }

            // The first pass stays kwidth - 1 pixels away from every edge, so index ± (kwidth - 1)
            // columns or rows stays inside the window. With kwidth 7 and a window 100 wide, x runs
            // from 6 to 93.
            int initX = kwidth - 1;
            int maxX = this.width - (kwidth - 1);
            // y steps through row start offsets rather than row numbers, so x + y addresses the
            // pixel directly.
            int initY = this.width * (kwidth - 1);
            int maxY = this.width * (this.height - (kwidth - 1));

            for (int x = initX; x < maxX; x++)
            {
                for (int y = initY; y < maxY; y += this.width)
                {
                    int index = x + y;
                    // The centre tap is counted once and seeds both sums; each later tap adds the
                    // symmetric pair on both sides.
                    float sumX = (float) ((float) this.data[index] * (double) kernel[0]);
                    float sumY = sumX;
                    int xOffset = 1;
                    int yOffset = this.width;
                    while (xOffset < kwidth)
                    {
                        float kernelValue = kernel[xOffset];
                        // yConv sums neighbours above and below the pixel; xConv sums neighbours
                        // to its left and right.
                        sumY = (float) ((float) (this.data[index - yOffset] + this.data[index + yOffset]) * (double) kernelValue + sumY);
                        sumX = (float) ((float) (this.data[index - xOffset] + this.data[index + xOffset]) * (double) kernelValue + sumX);
                        yOffset += this.width;
                        xOffset++;
                    }
                    this.yConv[index] = sumY;
                    this.xConv[index] = sumX;
                }
            }

            // xGradient is the horizontal derivative of the column-smoothed image. Reads outside
            // the processed band hit yConv border cells that were never written and are therefore
            // zero.
            for (int x = initX; x < maxX; x++)
            {
                for (int y = initY; y < maxY; y += this.width)
                {
                    float sum = 0f;
                    int index = x + y;
                    for (int i = 1; i < kwidth; i++)
                    {
                        sum = (float) (((double) this.yConv[index - i] - this.yConv[index + i]) * diffKernel[i] + sum);
                    }
                    this.xGradient[index] = sum;
                }
            }

            // yGradient starts one column further in (at kwidth) than the first pass and takes the
            // vertical derivative of the row-smoothed image.
            for (int x = kwidth; x < (this.width - kwidth); x++)
            {
                for (int y = initY; y < maxY; y += this.width)
                {
                    float sum = 0f;
                    int index = x + y;
                    int yOffset = this.width;
                    for (int i = 1; i < kwidth; i++)
                    {
                        sum = (float) (((double) this.xConv[index - yOffset] - this.xConv[index + yOffset]) * diffKernel[i] + sum);
                        yOffset += this.width;
                    }
                    this.yGradient[index] = sum;
                }
            }

            // Suppression stays one more pixel away from every edge, so each of the eight
            // neighbour indices stays inside the window.
            initX = kwidth;
            maxX = this.width - kwidth;
            initY = this.width * kwidth;
            maxY = this.width * (this.height - kwidth);
            for (int x = initX; x < maxX; x++)
            {
                for (int y = initY; y < maxY; y += this.width)
                {
                    int index = x + y;
                    int indexN = index - this.width;
                    int indexS = index + this.width;
                    int indexW = index - 1;
                    int indexE = index + 1;
                    int indexNW = indexN - 1;
                    int indexNE = indexN + 1;
                    int indexSW = indexS - 1;
                    int indexSE = indexS + 1;

                    float xGrad = this.xGradient[index];
                    float yGrad = this.yGradient[index];
                    // Magnitude is |gx| + |gy| (see hypot), computed for the centre and for each
                    // of the eight neighbours.
                    float gradMag = this.hypot(xGrad, yGrad);

                    float nMag = this.hypot(this.xGradient[indexN], this.yGradient[indexN]);
                    float sMag = this.hypot(this.xGradient[indexS], this.yGradient[indexS]);
                    float wMag = this.hypot(this.xGradient[indexW], this.yGradient[indexW]);
                    float eMag = this.hypot(this.xGradient[indexE], this.yGradient[indexE]);
                    float neMag = this.hypot(this.xGradient[indexNE], this.yGradient[indexNE]);
                    float seMag = this.hypot(this.xGradient[indexSE], this.yGradient[indexSE]);
                    float swMag = this.hypot(this.xGradient[indexSW], this.yGradient[indexSW]);
                    float nwMag = this.hypot(this.xGradient[indexNW], this.yGradient[indexNW]);

                    bool isMaximum;
                    float tmp;
                    // The sign of gx·gy picks the diagonal pair along the gradient: NE/SW when the
                    // signs differ or a component is zero, SE/NW otherwise. The larger component
                    // picks E/W or N/S as the second neighbour. Each side is a blend of its two
                    // neighbours, and both sides of the comparison are multiplied through by the
                    // dominant component, so no division is needed.
                    if (((double) yGrad * xGrad) <= 0.0)
                    {
                        double gradSum = (double) yGrad + xGrad;
                        if (Math.Abs(xGrad) >= Math.Abs(yGrad))
                        {
                            tmp = Math.Abs((float) ((double) gradMag * xGrad));
                            // The forward side is compared with >= and the backward side with >,
                            // which breaks ties between equal neighbours toward one side.
                            isMaximum = (tmp >= Math.Abs((float) ((double) neMag * yGrad - eMag * gradSum)))
                                && (tmp > Math.Abs((float) ((double) swMag * yGrad - wMag * gradSum)));
                        }
                        else
                        {
                            tmp = Math.Abs((float) ((double) gradMag * yGrad));
                            isMaximum = (tmp >= Math.Abs((float) ((double) neMag * xGrad - nMag * gradSum)))
                                && (tmp > Math.Abs((float) ((double) swMag * xGrad - sMag * gradSum)));
                        }
                    }
                    else if (Math.Abs(xGrad) >= Math.Abs(yGrad))
                    {
                        tmp = Math.Abs((float) ((double) gradMag * xGrad));
                        double gradDiff = (double) xGrad - yGrad;
                        isMaximum = (tmp >= Math.Abs((float) ((double) seMag * yGrad + eMag * gradDiff)))
                            && (tmp > Math.Abs((float) ((double) nwMag * yGrad + wMag * gradDiff)));
                    }
                    else
                    {
                        tmp = Math.Abs((float) ((double) gradMag * yGrad));
                        double gradDiff = (double) yGrad - xGrad;
                        isMaximum = (tmp >= Math.Abs((float) ((double) seMag * xGrad + sMag * gradDiff)))
                            && (tmp > Math.Abs((float) ((double) nwMag * xGrad + nMag * gradDiff)));
                    }

                    if (isMaximum)
                    {
                        // Example: a gradMag of 3.456 stores 345, and a gradMag of 1000 or more
                        // stores MAGNITUDE_MAX (100000).
                        this.magnitude[index] = (gradMag >= MAGNITUDE_LIMIT) ? MAGNITUDE_MAX : ((int) ((double) MAGNITUDE_SCALE * gradMag));
                    }
                    else
                    {
                        this.magnitude[index] = 0;
                    }
                }
            }
            FreeBuffer(kernel);
            FreeBuffer(diffKernel);
            GC.KeepAlive(this);
        }

        /// <summary>
        /// Returns |x| + |y| rather than the Euclidean length, so hypot(3, -4) is 7.
        /// </summary>
        protected float hypot(float x, float y)
        {
            double absX = Math.Abs(x);
            return (float) (Math.Abs(y) + absX);
        }

        /// <summary>
        /// exp(-x² / (2σ²)) without normalisation: gaussian(0, σ) is 1, and gaussian(2, 2) is
        /// exp(-0.5) ≈ 0.607.
        /// </summary>
        protected float gaussian(float x, float sigma)
        {
            double value = x;
            return (float) Math.Exp(-(value * value) / ((sigma * 2.0) * sigma));
        }

        /// <summary>
        /// Luminance is no longer needed after computeGradients, so data is cleared and reused as
        /// the edge map. Scanning row by row, each pixel at or above high that is not yet in the
        /// map starts a trace that continues through pixels at or above low.
        /// </summary>
        protected unsafe void performHysteresis(int low, int high)
        {
            for (int i = 0; i < this.dataLength; i++)
            {
                this.data[i] = 0;
            }
            int offset = 0;
            for (int y = 0; y < this.height; y++)
            {
                for (int x = 0; x < this.width; x++)
                {
                    if ((this.data[offset] == 0) && (this.magnitude[offset] >= high))
                    {
                        this.follow(x, y, offset, low);
                    }
                    offset++;
                }
            }
        }

        /// <summary>
        /// Copies this pixel's magnitude into data, where a nonzero value marks the pixel as
        /// visited. It then searches the 3×3 neighbourhood, columns outer and rows inner. The first
        /// unvisited neighbour at or above threshold is followed recursively and the search here
        /// stops, so each call extends the trace by one pixel and recursion depth grows with trace
        /// length.
        /// </summary>
        protected unsafe void follow(int x1, int y1, int i1, int threshold)
        {
            // The neighbourhood is clamped at the window border: at x1 = 0 it covers columns 0 and
            // 1, and at the last column it stops at x1.
            int x0 = (x1 == 0) ? 0 : (x1 - 1);
            int x2 = (x1 == (this.width - 1)) ? x1 : (x1 + 1);
            int y0 = (y1 == 0) ? 0 : (y1 - 1);
            int y2 = (y1 == (this.height - 1)) ? y1 : (y1 + 1);

            this.data[i1] = this.magnitude[i1];
            for (int x = x0; x <= x2; x++)
            {
                for (int y = y0; y <= y2; y++)
                {
                    int i2 = x + (y * this.width);
                    if (((y != y1) || (x != x1)) && (this.data[i2] == 0) && (this.magnitude[i2] >= threshold))
                    {
                        this.follow(x, y, i2, threshold);
                        return;
                    }
                }
            }
        }

        /// <summary>
        /// Every traced pixel becomes -1 and every other pixel 0, giving the final mask in data.
        /// </summary>
        protected unsafe void thresholdEdges()
        {
            for (int i = 0; i < this.picsize; i++)
            {
                this.data[i] = (this.data[i] > 0) ? -1 : 0;
            }
        }

        /// <summary>
        /// Uses the same weights as luminance but adds extra to red first; an extra of 10 raises
        /// the result by about 3.
        /// </summary>
        protected int luminance_2(float r, float g, float b, float extra)
        {
            return (int) Math.Round(((double) r + extra) * 0.29899999499320984 + g * 0.5870000123977661 + b * 0.11400000005960464);
        }

        /// <summary>
        /// Weighted grey level with weights 0.299, 0.587 and 0.114, which sum to 1, rounded to the
        /// nearest integer. (255, 255, 255) gives 255 and (255, 0, 0) gives 76.
        /// </summary>
        protected int luminance(float r, float g, float b)
        {
            return (int) Math.Round(r * 0.29899999499320984 + g * 0.5870000123977661 + b * 0.11400000005960464);
        }

        /// <summary>
        /// Only Format32bppArgb is read; any other format clears data and returns. Each pixel
        /// is four bytes, and offset runs on across rows so data ends up row-major at window width.
        /// </summary>
        protected unsafe void readLuminance()
        {
            if (this.sourceImage.PixelFormat != PixelFormat.Format32bppArgb)
            {
                ClearBuffer(this.data, this.picsize);
                return;
            }
            // The lock uses the window's position and size. Stride is applied per row because a
            // row in memory can be longer than width * 4 bytes.
            BitmapData bitmapData = this.sourceImage.LockBits(this.sourceImageWindow, ImageLockMode.ReadWrite, PixelFormat.Format32bppArgb);
            int offset = 0;
            for (int row = 0; row < this.sourceImageWindow.Height; row++)
            {
                byte* pixel = (byte*) bitmapData.Scan0.ToPointer() + (bitmapData.Stride * row);
                for (int column = 0; column < this.sourceImageWindow.Width; column++)
                {
                    byte first = *pixel;
                    pixel++;
                    byte second = *pixel;
                    pixel++;
                    int third = *pixel;
                    pixel++;
                    pixel++;
                    // Format32bppArgb stores each pixel as blue, green, red, alpha in memory, so
                    // the third byte is red and the first is blue; alpha is skipped.
                    this.data[offset] = this.luminance(third, second, first);
                    offset++;
                }
            }
            if (bitmapData != null)
            {
                // UnlockBits must follow LockBits to release the lock on the bitmap's pixels.
                this.sourceImage.UnlockBits(bitmapData);
            }
        }

        /// <summary>
        /// Equalises data using a 256-level histogram, with values clamped to 0..255 for both
        /// counting and lookup. remap[k] is set to the first level i at which the cumulative count
        /// reaches k/255 of the pixels. Each value is then replaced by remap of itself.
        /// </summary>
        protected unsafe void normalizeContrast()
        {
            int* histogram = (int*) AllocateBuffer(256);
            for (int i = 0; i < 256; i++)
            {
                histogram[i] = 0;
            }
            for (int i = 0; i < this.dataLength; i++)
            {
                histogram[ClampToByteRange(this.data[i])]++;
            }
            int* remap = (int*) AllocateBuffer(256);
            for (int i = 0; i < 256; i++)
            {
                remap[i] = 0;
            }
            int sum = 0;
            int j = 0;
            for (int i = 0; i < 256; i++)
            {
                sum += histogram[i];
                // Example with 100 pixels, half at 0 and half at 255. At i = 0 the target is
                // 50·255/100 = 127, so remap[1..127] = 0. Levels 1..254 add nothing. At i = 255
                // the target is 255, so remap[128..255] = 255. Values 0 and 255 then map to 0 and
                // 255.
                int target = (sum * 255) / this.picsize;
                for (int k = j + 1; k <= target; k++)
                {
                    remap[k] = i;
                }
                j = target;
            }
            for (int i = 0; i < this.dataLength; i++)
            {
                this.data[i] = remap[ClampToByteRange(this.data[i])];
            }
            FreeBuffer(histogram);
            FreeBuffer(remap);
            GC.KeepAlive(this);
        }

        /// <summary>
        /// Example: -5 gives 0, 300 gives 255, and 128 is returned unchanged.
        /// </summary>
        private static int ClampToByteRange(int value)
        {
            if (value < 0)
            {
                return 0;
            }
            return (value > 255) ? 255 : value;
        }

        protected unsafe void writeEdges(int* pixels)
        {
            for (int y = 0; y < this.height; y++)
            {
                for (int x = 0; x < this.width; x++)
                {
                    *this._edgeData = *pixels;
                }
            }
        }
    }
}
