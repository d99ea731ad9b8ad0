using System.Drawing;
using System.Drawing.Drawing2D;
using System.Drawing.Imaging;
using System.Runtime.InteropServices;
using ClrMarshal;

namespace Selmetra.Thermography.IRAccess1
{
    internal partial struct IRBitmapGenerator
    {
        /// <summary>
        /// The colours of GenerateIRColorArray for the sensor area as a bitmap of the required
        /// size (the area's size where -1 or less), drawn with the required interpolation and
        /// pixel format. Null with err set when no colours were produced.
        /// </summary>
        public unsafe Bitmap GenerateIRBitmap(
                      int frameIndex,
                      [MarshalAs(UnmanagedType.U1)] bool getPIPScaledData,
                      Rectangle requiredSensorArea,
                      float emissivity,
                      float bgTempC,
                      float transmissionCorrectionCoeff,
                      int useUltraContrastMode,
                      int useIsotherms,
                      int useColorAlarms,
                      int alphaChannelValue,
                      int requiredBmpWidth,
                      int requiredBmpHeight,
                      PixelFormat requiredPixelFormat,
                      InterpolationMode requiredInterpolation,
                      ref int err)
        {
            Rectangle area = requiredSensorArea;
            using (MemoryBlockHandle colors = new MemoryBlockHandle(GenerateIRColorArray(frameIndex, getPIPScaledData, ref area,
                emissivity, bgTempC, transmissionCorrectionCoeff, useUltraContrastMode, useIsotherms, useColorAlarms,
                alphaChannelValue, -1, -1, ref err)))
            {
                if (null == colors.GetBlock() || 0 != err || area.Width <= 0 || area.Height <= 0)
                {
                    if (0 == err)
                        err = 5023;
                    return null;
                }
                Bitmap raw = new Bitmap(area.Width, area.Height, PixelFormat.Format32bppArgb);
                BitmapData data = raw.LockBits(new Rectangle(0, 0, area.Width, area.Height), ImageLockMode.WriteOnly, PixelFormat.Format32bppArgb);
                try
                {
                    uint* src = (uint*)colors.GetBlock().GetMemoryPtrDirect();
                    for (int y = 0; y < area.Height; y++)
                    {
                        uint* dst = (uint*)((byte*)data.Scan0 + y * data.Stride);
                        for (int x = 0; x < area.Width; x++)
                            dst[x] = src[y * area.Width + x];
                    }
                }
                finally
                {
                    raw.UnlockBits(data);
                }
                int width = requiredBmpWidth > 0 ? requiredBmpWidth : area.Width;
                int height = requiredBmpHeight > 0 ? requiredBmpHeight : area.Height;
                if (width == area.Width && height == area.Height && requiredPixelFormat == PixelFormat.Format32bppArgb)
                    return raw;
                using (raw)
                {
                    Bitmap result = new Bitmap(width, height, requiredPixelFormat);
                    using (Graphics g = Graphics.FromImage(result))
                    {
                        g.InterpolationMode = requiredInterpolation;
                        g.PixelOffsetMode = PixelOffsetMode.Half;
                        g.DrawImage(raw, new Rectangle(0, 0, width, height), 0, 0, area.Width, area.Height, GraphicsUnit.Pixel);
                    }
                    return result;
                }
            }
        }
    }
}
