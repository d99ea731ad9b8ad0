using System.Drawing;
using Selmetra.Thermography.IRAccess.ProtocolBuffers;
using System.Drawing.Imaging;

namespace Selmetra.Thermography.IRAccess.Utilities
{
    /// <summary>
    /// Each property creates a new Color on every call.
    /// </summary>
    public class ColorHelpers
    {
        /// <summary>
        /// Common color - Transparent
        /// </summary>
        public static Color ARGB_TRANSPARENT { get { return Color.FromArgb(0x040804); } }
        /// <summary>
        /// Common color - Black
        /// </summary>
        public static Color RGB_BLACK { get { return Color.FromArgb(0, 0, 0); } }
        /// <summary>
        /// Common color - White
        /// </summary>
        public static Color RGB_WHITE { get { return Color.FromArgb(255, 255, 255); } }
        /// <summary>
        /// Common color - Red
        /// </summary>
        public static Color RGB_RED { get { return Color.FromArgb(255, 0, 0); } }
        /// <summary>
        /// Common color - Blue
        /// </summary>
        public static Color RGB_BLUE { get { return Color.FromArgb(0, 0, 255); } }
        /// <summary>
        /// Common color - Very dark brown
        /// </summary>
        public static Color RGB_VERY_DARK_BROWN { get { return Color.FromArgb(0x5c, 0x40, 0x33); } }
        /// <summary>
        /// Common color - Green/copper
        /// </summary>
        public static Color RGB_GREEN_COPPER { get { return Color.FromArgb(82, 127, 118); } }
        /// <summary>
        /// Common color - Tan
        /// </summary>
        public static Color RGB_TAN { get { return Color.FromArgb(180, 150, 80); } }
        /// <summary>
        /// Common color - Medium green
        /// </summary>
        public static Color RGB_MEDIUM_GREEN { get { return Color.FromArgb(0, 129, 0); } }
    }
}
