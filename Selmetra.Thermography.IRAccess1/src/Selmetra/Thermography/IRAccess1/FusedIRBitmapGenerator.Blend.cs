using System.Drawing;
using System.Drawing.Drawing2D;
using System.Drawing.Imaging;
using System.Runtime.InteropServices;

namespace Selmetra.Thermography.IRAccess1
{
    // The blending half of the fused bitmap generator, whose native code did not come with the
    // port. The IR bitmap is drawn over the VL bitmap with opacity blendingLevel / 255 (255 full
    // IR, 0 full VL), over the whole bitmap, or centred in PIP mode; pixels made transparent by
    // colour alarms show the VL image. Image sharpening (the Canny edge overlay) is not applied.
    internal partial struct FusedIRBitmapGenerator
    {
        public Bitmap GenerateFusedIRBitmap(int frameIndex, [MarshalAs(UnmanagedType.U1)] bool pipMode, float emissivity, float bgTempC,
            float transmissionCorrectionCoeff, int useUltraContrastMode, int useIsotherms, int useColorAlarms, int useImageSharpening,
            string imageSharpeningModeSettings, int blendingLevel, int requiredBmpWidth, int requiredBmpHeight, short xParallaxOffset,
            short yParallaxOffset, PixelFormat pixFormat, InterpolationMode irInterpolation, InterpolationMode vlInterpolation, ref int err)
        {
            Bitmap vl = null;
            if (null != _controlImage)
            {
                vl = _controlImage.GetBitmapForIRBlendingOnDesktop(frameIndex, pipMode, requiredBmpWidth, requiredBmpHeight,
                    xParallaxOffset, yParallaxOffset, PixelFormat.Format32bppArgb, vlInterpolation, ref err);
            }
            return Blend(vl, frameIndex, pipMode, emissivity, bgTempC, transmissionCorrectionCoeff, useUltraContrastMode, useIsotherms,
                useColorAlarms, blendingLevel, requiredBmpWidth, requiredBmpHeight, pixFormat, irInterpolation, ref err);
        }

        // Movies blend over the alternate control image source (the thumbnail's VL image) when
        // there is one, and give the IR bitmap alone otherwise.
        public Bitmap GenerateIRBitmapForFusion(int frameIndex, [MarshalAs(UnmanagedType.U1)] bool pipMode, float emissivity, float bgTempC,
            float transmissionCorrectionCoeff, int useUltraContrastMode, int useIsotherms, int useColorAlarms, int blendingLevel,
            int requiredBmpWidth, int requiredBmpHeight, short xParallaxOffset, short yParallaxOffset, PixelFormat pixFormat,
            InterpolationMode irInterpolation, InterpolationMode vlInterpolation, ref int err)
        {
            Bitmap vl = null;
            Bitmap source = null != _alternateControlImageSource ? _alternateControlImageSource.GetThumbnailImage() : null;
            if (null != source)
            {
                using (source)
                {
                    vl = new Bitmap(requiredBmpWidth, requiredBmpHeight, PixelFormat.Format32bppArgb);
                    using (Graphics g = Graphics.FromImage(vl))
                    {
                        g.InterpolationMode = vlInterpolation;
                        g.DrawImage(source, new Rectangle(xParallaxOffset, yParallaxOffset, requiredBmpWidth, requiredBmpHeight));
                    }
                }
            }
            return Blend(vl, frameIndex, pipMode, emissivity, bgTempC, transmissionCorrectionCoeff, useUltraContrastMode, useIsotherms,
                useColorAlarms, null == vl ? 255 : blendingLevel, requiredBmpWidth, requiredBmpHeight, pixFormat, irInterpolation, ref err);
        }

        private Bitmap Blend(Bitmap vl, int frameIndex, bool pipMode, float emissivity, float bgTempC, float transmissionCorrectionCoeff,
            int useUltraContrastMode, int useIsotherms, int useColorAlarms, int blendingLevel, int width, int height, PixelFormat pixFormat,
            InterpolationMode irInterpolation, ref int err)
        {
            using (vl)
            {
                Rectangle irArea = GetRenderingIRArea(pipMode, width, height);
                if (irArea.Width <= 0 || irArea.Height <= 0)
                    irArea = new Rectangle(0, 0, width, height);
                irArea.Offset((width - irArea.Width) / 2, (height - irArea.Height) / 2);
                using (Bitmap ir = _irBmpGenerator.GenerateIRBitmap(frameIndex, pipMode, _irBmpGenerator.GetIRSensorRect(), emissivity,
                    bgTempC, transmissionCorrectionCoeff, useUltraContrastMode, useIsotherms, useColorAlarms, 255, irArea.Width,
                    irArea.Height, PixelFormat.Format32bppArgb, irInterpolation, ref err))
                {
                    if (null == ir)
                        return null;
                    Bitmap result = new Bitmap(width, height, pixFormat);
                    using (Graphics g = Graphics.FromImage(result))
                    {
                        g.Clear(Color.Black);
                        if (null != vl)
                            g.DrawImage(vl, new Rectangle(0, 0, width, height));
                        ColorMatrix opacity = new ColorMatrix();
                        opacity.Matrix33 = null == vl ? 1f : (float)blendingLevel / 255f;
                        using (ImageAttributes attributes = new ImageAttributes())
                        {
                            attributes.SetColorMatrix(opacity);
                            g.DrawImage(ir, irArea, 0, 0, ir.Width, ir.Height, GraphicsUnit.Pixel, attributes);
                        }
                    }
                    err = 0;
                    return result;
                }
            }
        }
    }
}
