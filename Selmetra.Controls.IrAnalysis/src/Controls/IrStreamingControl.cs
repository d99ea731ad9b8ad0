/*
 * Renders a stream of IR frames and visible-light frames into two template images. Assigning
 * ImageSource subscribes the control to that source's two frame events and detaches it from the
 * previous source. Each event passes a pixel array to a handler, which queues rendering on the
 * image's dispatcher. There the frame is copied into one of two alternating WriteableBitmaps, and
 * that bitmap becomes the image's Source. Once a visible frame has been drawn, the IR path sets
 * every pixel's alpha from BlendingLevel, so the IR layer blends over the visible layer; the
 * visible path copies pixels unchanged.
 */
using Selmetra.Controls.IrAnalysis.Models;
using Selmetra.Controls.IrAnalysis.ViewModels;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Imaging;

namespace Selmetra.Controls.IrAnalysis.Controls
{
    /// <summary>
    /// Image control for IR image stream.
    /// </summary>
    [TemplatePart(Name = "PART_Image", Type = typeof(Image))]
    [TemplatePart(Name = "PART_VisImage", Type = typeof(Image))]
    public class IrStreamingControl : Control
    {
        #region Field
        /// <summary>
        /// OnApplyTemplate sets both template images, and they stay null until then; while they are
        /// null the frame handlers drop incoming frames.
        /// </summary>
        private Image _partImage;
        private Image _partVisibleImage;
        #endregion

        static IrStreamingControl()
        {
            // Makes WPF use the theme style keyed by this type, whose template must contain both
            // named images.
            DefaultStyleKeyProperty.OverrideMetadata(typeof(IrStreamingControl), new FrameworkPropertyMetadata(typeof(IrStreamingControl)));
        }

        public IrStreamingControl()
        {
        }

        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();
            // Throwing here makes a template that lacks either named Image fail when it is
            // applied, rather than later in the render methods, which dereference these fields.
            _partImage = GetTemplateChild("PART_Image") as Image;
            if (_partImage == null)
                throw new NullReferenceException("PART_Image");
            _partVisibleImage = GetTemplateChild("PART_VisImage") as Image;
            if (_partVisibleImage == null)
                throw new NullReferenceException("PART_VisImage");
        }

        public static readonly DependencyProperty ImageSourceProperty =
            DependencyProperty.Register("ImageSource", typeof(IrImageSource), typeof(IrStreamingControl), 
                new PropertyMetadata(null, new PropertyChangedCallback(OnImageSourceChanged)));

        /// <summary>
        /// Gets or sets the image source. This value is IrImageSource type.
        /// </summary>
        public IrImageSource ImageSource
        {
            get { return (IrImageSource)GetValue(ImageSourceProperty); }
            set { SetValue(ImageSourceProperty, value); }
        }

        /// <summary>
        /// Handles changed event for ImageSource property.
        /// </summary>
        /// <param name="d"></param>
        /// <param name="e"></param>
        private static void OnImageSourceChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            // The callback is static and runs for every instance, so d identifies the control to
            // rewire.
            IrStreamingControl? c = d as IrStreamingControl;
            if (c == null) return;

            IrImageSource? oldSource = e.OldValue as IrImageSource;
            // Detaching from the old source first stops a replaced source from still pushing
            // frames into this control; setting the property to null leaves it subscribed to
            // nothing.
            if (oldSource != null)
            {
                oldSource.RenderFrameReceived -= c.OnRenderFrameReceived;
                oldSource.RenderVisibleFrameReceived -= c.OnRenderVisibleFrameReceived;
            }
            IrImageSource? newSource = e.NewValue as IrImageSource;
            if (newSource != null)
            {
                newSource.RenderFrameReceived += c.OnRenderFrameReceived;
                newSource.RenderVisibleFrameReceived += c.OnRenderVisibleFrameReceived;
            }
        }


        #region More Efficient Drawing
        /// <summary>
        /// Selects which of the two IR bitmaps receives the next frame; RenderFrame flips it after
        /// each pick.
        /// </summary>
        private int _bufferID; // 0 or 1
        private WriteableBitmap? _buffer0;
        private WriteableBitmap? _buffer1;

        /// <summary>
        /// Same toggle for the visible bitmaps. _visBuffer0 also marks that at least one visible
        /// frame has been drawn, and RenderFrame reads it when choosing alpha.
        /// </summary>
        private int _visBufferID;
        private WriteableBitmap? _visBuffer0;
        private WriteableBitmap? _visBuffer1;
        /// <summary>
        /// Handles RenderFrameReceived event of IrImageSource.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="args"></param>
        private void OnRenderFrameReceived(object? sender, FrameEventArgs args)
        {
            int[,]? frame = args.PixelData;
            if (frame == null) return;
            if (_partImage != null)
            {
                // Queues rendering on the image's dispatcher thread, because WriteableBitmap and
                // Image.Source may only be touched there; the captured array is read later, when
                // the queued call runs.
                _partImage.Dispatcher.BeginInvoke(delegate () {
                    RenderFrame(frame);
                });
            }
        }

        private void RenderFrame(int[,] frame)
        {
            // The array is indexed [x, y], so dimension 0 is the width and dimension 1 the height
            // in pixels.
            int width = frame.GetLength(0);
            int height = frame.GetLength(1);

            if (_buffer0 != null)
            {
                // The bitmaps are created at 96 DPI, so their Width and Height equal pixel counts
                // and can be compared with the array sizes; a size change drops the stale bitmap
                // so it is recreated below.
                if (width != _buffer0.Width || height != _buffer0.Height)
                {
                    _buffer0 = null;
                }
            }
            if (_buffer1 != null)
            {
                if (width != _buffer1.Width || height != _buffer1.Height)
                {
                    _buffer1 = null;
                }
            }

            if (_buffer0 == null) _buffer0 = new WriteableBitmap(width, height, 96.0, 96.0, System.Windows.Media.PixelFormats.Bgra32, null);
            if (_buffer1 == null) _buffer1 = new WriteableBitmap(width, height, 96.0, 96.0, System.Windows.Media.PixelFormats.Bgra32, null);

            WriteableBitmap? buffer = null;
            // Alternating keeps the bitmap being written from being the one shown for the previous
            // frame. Example: frames 1, 2 and 3 go to _buffer0, _buffer1 and _buffer0.
            switch (_bufferID)
            {
                case 0: buffer = _buffer0; _bufferID = 1; break;
                case 1: buffer = _buffer1; _bufferID = 0; break;
            }
            // Bgra32 uses 32 bits per pixel, so the pointer advances 4 bytes for each pixel.
            int pixelBytes = buffer.Format.BitsPerPixel / 8;
            int alphaValue = ImageSource.BlendingLevel;
            // Until a visible frame exists nothing lies underneath, so the IR image is drawn fully
            // opaque instead of at BlendingLevel.
            if (_visBuffer0 == null)
                alphaValue = (int)byte.MaxValue;
            // Moves alpha into the top byte, which on little-endian hardware is the A byte of a
            // Bgra32 pixel. Example: BlendingLevel 128 gives 0x80000000, and a source value
            // 0x12345678, masked to 0x00345678, becomes 0x80345678.
            alphaValue = alphaValue << 24;
            // Lock gives write access to BackBuffer; the dirty rectangle and Unlock afterwards
            // make WPF present the whole updated frame.
            buffer.Lock();
            for (int y = 0; y < height; y++)
            {
                // Each row starts at its stride offset, because a row may be padded beyond width ×
                // 4 bytes.
                IntPtr backBuf = buffer.BackBuffer + y * buffer.BackBufferStride;
                for (int x = 0; x < width; x++)
                {
                    unsafe
                    {
                        int col = frame[x, y];
                        col &= 0x00FFFFFF;
                        col |= alphaValue;
                        *(int*)backBuf = col; // shortened, but a bit more optimized pointer notation
                    }
                    backBuf += pixelBytes;
                }
            }
            buffer.AddDirtyRect(new Int32Rect(0, 0, width, height));
            buffer.Unlock();

            _partImage.Source = buffer;
        }

        private void OnRenderVisibleFrameReceived(object? sender, VisibleFrameEventArgs args)
        {
            int[,]? frame = args.PixelData;
            if (frame == null) return;
            if (_partVisibleImage != null)
            {
                _partVisibleImage.Dispatcher.BeginInvoke(delegate () {
                    RenderVisibleFrame(frame);
                });
            }
        }

        private void RenderVisibleFrame(int[,] frame)
        {
            int width = frame.GetLength(0);
            int height = frame.GetLength(1);
            // An empty array returns before any bitmap is touched, so a visible frame with no
            // pixels never switches the IR layer to blended alpha.
            if (width <= 0 || height <= 0) return;
            if (_visBuffer0 != null)
            {
                if (width != _visBuffer0.Width || height != _visBuffer0.Height)
                {
                    _visBuffer0 = null;
                }
            }
            if (_visBuffer1 != null)
            {
                if (width != _visBuffer1.Width || height != _visBuffer1.Height)
                {
                    _visBuffer1 = null;
                }
            }

            if (_visBuffer0 == null) _visBuffer0 = new WriteableBitmap(width, height, 96.0, 96.0, System.Windows.Media.PixelFormats.Bgra32, null);
            if (_visBuffer1 == null) _visBuffer1 = new WriteableBitmap(width, height, 96.0, 96.0, System.Windows.Media.PixelFormats.Bgra32, null);

            WriteableBitmap? buffer = null;
            switch (_visBufferID)
            {
                case 0: buffer = _visBuffer0; _visBufferID = 1; break;
                case 1: buffer = _visBuffer1; _visBufferID = 0; break;
            }
            int pixelBytes = buffer.Format.BitsPerPixel / 8;
            buffer.Lock();
            for (int y = 0; y < height; y++)
            {
                IntPtr backBuf = buffer.BackBuffer + y * buffer.BackBufferStride;
                for (int x = 0; x < width; x++)
                {
                    // Pixels are copied without masking, so the source values must already be in
                    // Bgra32 layout and carry their own alpha.
                    unsafe
                    {
                        *(int*)backBuf = frame[x, y]; // shortened, but a bit more optimized pointer notation
                    }
                    backBuf += pixelBytes;
                }
            }
            buffer.AddDirtyRect(new Int32Rect(0, 0, width, height));
            buffer.Unlock();

            _partVisibleImage.Source = buffer;
        }
        #endregion
    }
}
