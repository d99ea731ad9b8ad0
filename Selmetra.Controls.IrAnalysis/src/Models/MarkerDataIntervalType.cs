/*
 * The non-zero values match their names when read as milliseconds, and AllFrames is zero.
 */
using System.ComponentModel;

namespace Selmetra.Controls.IrAnalysis.Models
{
    public enum MarkerDataIntervalType
    {
        [Description("IRAnalysis/All Frames")]
        AllFrames = 0,
        HalfSecond = 500,
        OneSecond = 1000,
        ThirtySeconds = 30000
    }
}
