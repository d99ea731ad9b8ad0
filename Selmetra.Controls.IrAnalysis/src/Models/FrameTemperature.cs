/*
 * Plain data holder for three doubles named center, cold and hot point.
 */
namespace Selmetra.Controls.IrAnalysis.Models
{
    public class FrameTemperature
    {
        public double CenterPoint { get; set; }
        public double ColdPoint { get; set; }
        public double HotPoint { get; set; }
    }
}
