/*
 * Carries the pixel grid of one visible frame to RenderVisibleFrameReceived subscribers.
 */
using System;

namespace Selmetra.Controls.IrAnalysis.Models
{
    public class VisibleFrameEventArgs:EventArgs
    {
        public int[,] PixelData { get; set; }
    }
}
