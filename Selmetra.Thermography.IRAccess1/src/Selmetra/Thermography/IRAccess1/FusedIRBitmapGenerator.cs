/*
 * Computes the size of the IR image area, always placed at the origin, for normal and
 * picture-in-picture rendering. A generator is made through one of two Init factories, one taking
 * a control image and one taking video data. When a control image is present it takes precedence,
 * and video data is consulted only when there is no control image. All sizes start from the IR
 * sensor rectangle supplied by the IR bitmap generator.
 */
namespace Selmetra.Thermography.IRAccess1
{
    using Selmetra;
    using Selmetra.Thermography;
    using Selmetra.Thermography.IRData;
    using System.Drawing;
    using System.Drawing.Imaging;
    using System.Resources;
    using System.Runtime.InteropServices;
    using System.Security;
    using System.Security.Permissions;
    using System.Windows.Forms;

    internal partial struct FusedIRBitmapGenerator
    {
        private IRBitmapGenerator _irBmpGenerator;
        private ControlImage _controlImage;
        private IVideoData _video;
        private IVideoIRFrameData _frameMap;
        private IThumbnailImageData _alternateControlImageSource;
        private CannyEdgeDetector _ed;
        private Point _offsetMark;

        /// <summary>
        /// Video mode: with no control image, the area methods consult _video. _ed and _offsetMark
        /// are not assigned here, but default() leaves them null and (0, 0), the same as the other
        /// Init.
        /// </summary>
        public static FusedIRBitmapGenerator Init(IRBitmapGenerator irBmpGenerator, IVideoData video, IVideoIRFrameData frameMapSegment, IThumbnailImageData alternateControlImageSource)
        {
            FusedIRBitmapGenerator generator = default(FusedIRBitmapGenerator);
            generator._irBmpGenerator = irBmpGenerator;
            generator._controlImage = null;
            generator._video = video;
            generator._frameMap = frameMapSegment;
            generator._alternateControlImageSource = alternateControlImageSource;
            return generator;
        }

        /// <summary>
        /// Control-image mode: the control image drives every area calculation.
        /// </summary>
        public static FusedIRBitmapGenerator Init(IRBitmapGenerator irBmpGenerator, ControlImage controlImage)
        {
            FusedIRBitmapGenerator generator = default(FusedIRBitmapGenerator);
            generator._irBmpGenerator = irBmpGenerator;
            generator._controlImage = controlImage;
            generator._video = null;
            generator._frameMap = null;
            generator._alternateControlImageSource = null;
            generator._ed = null;
            generator._offsetMark = new Point(0, 0);
            return generator;
        }

        /// <summary>
        /// Outside PIP mode the area is the full sensor size. In PIP mode it becomes a PIP area
        /// size derived from the sensor size.
        /// </summary>
        private Rectangle GetIRArea([MarshalAs(UnmanagedType.U1)] bool pipMode)
        {
            Rectangle irSensorRect = this._irBmpGenerator.GetIRSensorRect();
            int width = irSensorRect.Width;
            int height = irSensorRect.Height;
            if (pipMode)
            {
                ControlImage controlImage = this._controlImage;
                if (null != controlImage)
                {
                    // With standard sizing the full sensor size is kept; otherwise the control
                    // image maps the sensor size to its PIP area size.
                    if (!controlImage.UsesStandardPIPAreaSizing())
                    {
                        Rectangle rectangle2 = this._irBmpGenerator.GetIRSensorRect();
                        Size size = new Size(rectangle2.Width, rectangle2.Height);
                        Size size2 = this._controlImage.GetPIPAreaSize(size);
                        width = size2.Width;
                        height = size2.Height;
                    }
                }
                else
                {
                    // Without a control image, PIP mode requires _video to be non-null here.
                    Rectangle rectangle3 = this._irBmpGenerator.GetIRSensorRect();
                    Size irSensorSize = new Size(rectangle3.Width, rectangle3.Height);
                    Size size4 = this._video.GetPIPAreaSize(irSensorSize);
                    width = size4.Width;
                    height = size4.Height;
                }
            }
            return new Rectangle(0, 0, width, height);
        }

        private Rectangle GetRenderingIRArea([MarshalAs(UnmanagedType.U1)] bool pipMode, int requiredBmpWidth, int requiredBmpHeight)
        {
            // Uses the control image first, then the video; with neither, the area is empty.
            return ((null == this._controlImage) ? ((null == this._video) ? new Rectangle(0, 0, 0, 0) : this.GetRenderingIRArea_Video(pipMode, requiredBmpWidth, requiredBmpHeight)) : this.GetRenderingIRArea_CI(pipMode, requiredBmpWidth, requiredBmpHeight));
        }

        private Rectangle GetRenderingIRArea_CI([MarshalAs(UnmanagedType.U1)] bool pipMode, int requiredBmpWidth, int requiredBmpHeight)
        {
            int width;
            int height;
            if (pipMode)
            {
                if (this._controlImage.UsesStandardPIPAreaSizing())
                {
                    // Standard PIP sizing halves the requested size with integer shifts: 640×480
                    // gives 320×240, and an odd width of 641 gives 320.
                    width = requiredBmpWidth >> 1;
                    height = requiredBmpHeight >> 1;
                }
                else
                {
                    Rectangle rectangle = this._irBmpGenerator.GetIRSensorRect();
                    Size irSensorSize = new Size(rectangle.Width, rectangle.Height);
                    // The result is the PIP area the control image derives from the sensor size,
                    // whether or not the requested size equals the control image's own size.
                    Size size2 = this._controlImage.GetPIPAreaSize(irSensorSize);
                    if ((requiredBmpWidth == this._controlImage.GetWidth()) && (requiredBmpHeight == this._controlImage.GetHeight()))
                    {
                        width = size2.Width;
                        height = size2.Height;
                    }
                    else
                    {
                        width = size2.Width;
                        height = size2.Height;
                    }
                }
            }
            else
            {
                // Outside PIP mode the IR area fills the whole requested bitmap.
                width = requiredBmpWidth;
                height = requiredBmpHeight;
            }
            return new Rectangle(0, 0, width, height);
        }

        private Rectangle GetRenderingIRArea_Video([MarshalAs(UnmanagedType.U1)] bool pipMode, int requiredBmpWidth, int requiredBmpHeight)
        {
            int width;
            int height;
            if (pipMode)
            {
                Rectangle rectangle = this._irBmpGenerator.GetIRSensorRect();
                Size irSensorSize = new Size(rectangle.Width, rectangle.Height);
                // The video derives the PIP area from the sensor size, and that area is returned
                // whether or not the requested size matches the video's data width and height.
                Size size2 = this._video.GetPIPAreaSize(irSensorSize);
                if ((requiredBmpWidth == (int) this._video.ReadDataWidthField()) && (requiredBmpHeight == (int) this._video.ReadDataHeightField()))
                {
                    width = size2.Width;
                    height = size2.Height;
                }
                else
                {
                    width = size2.Width;
                    height = size2.Height;
                }
            }
            else
            {
                width = requiredBmpWidth;
                height = requiredBmpHeight;
            }
            return new Rectangle(0, 0, width, height);
        }
    }
}
