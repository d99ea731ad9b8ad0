using System.Linq;

namespace Selmetra.Thermography.IRAccess.OAImageImplementation
{
    /// <summary>
    /// Color provider for image processing.  Supplies, per frame, a map
    /// between pixel values and color.
    /// </summary>
    public interface ColorEngine
    {
        /// <summary>
        /// Returns a ColorMapper for the given frameIndex.  This color mapper
        /// provides an interface to convert pixel values from a LargeFilem to a
        /// particular color based on a color palette.
        /// </summary>
        /// <param name="frameIndex">the index of the frame in the large filem who's color map should be
        /// returned.</param>
        ColorMapper GetColorMap(int frameIndex);
    }
}
