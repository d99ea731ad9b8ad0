using System.Drawing;
using System.Resources;

namespace Selmetra.Thermography.SmartView.ReportingUI
{
    /// <summary>
    /// The thumbnails that stand for the built-in report types (ReportingImages.resx).
    /// </summary>
    internal static class ReportingImages
    {
        private static readonly ResourceManager resourceManager =
            new ResourceManager("Selmetra.Thermography.SmartView.ReportingUI.ReportingImages", typeof(ReportingImages).Assembly);

        internal static Bitmap ThumbnailReport { get { return (Bitmap)resourceManager.GetObject("ThumbnailReport"); } }
        internal static Bitmap ComparisonReport { get { return (Bitmap)resourceManager.GetObject("ComparisonReport"); } }
        internal static Bitmap BasicReport { get { return (Bitmap)resourceManager.GetObject("BasicReport"); } }
    }
}
