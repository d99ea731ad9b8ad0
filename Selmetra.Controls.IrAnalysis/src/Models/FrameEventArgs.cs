/*
 * Carries one rendered frame's pixel grid and its marker statistics to event subscribers.
 */
using Selmetra.Thermography.IRAccess.OAImageImplementation;
using System;

namespace Selmetra.Controls.IrAnalysis.Models
{
    public class FrameEventArgs : EventArgs
    {
        public int[,] PixelData { get; set; }
        public MarkerStatistics MarkerStatistics { get; set; }
}
}
