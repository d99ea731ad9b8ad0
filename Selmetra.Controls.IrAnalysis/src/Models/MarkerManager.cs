using Selmetra.Controls.IrAnalysis.Models.Markers;
using Selmetra.Thermography.IRAccess.Language;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows.Media;

namespace Selmetra.Controls.IrAnalysis.Models
{
    /// <summary>
    /// Static registry handing out marker names and palette colours; state is shared by every
    /// caller until ResetColorsAndNames runs.
    /// </summary>
    public static class MarkerManager
    {
        private static int _usedMarkers = 0;
        private static IDictionary<Color, int> _usedColors;

        public static readonly ReadOnlyCollection<Color> MarkerPalette;

        static MarkerManager()
        {
            MarkerPalette = new ReadOnlyCollection<Color>(new List<Color>
            {
                // sorted from greatest contrast to least, by concentric hue rings
                Color.FromRgb(153, 0, 255),
                Color.FromRgb(0, 255, 255),
                Color.FromRgb(255, 0, 255),
                Color.FromRgb(0, 0, 255),
                Color.FromRgb(255, 255, 0),
                Color.FromRgb(0, 255, 0),
                Color.FromRgb(255, 0, 0),
                Color.FromRgb(255, 255, 255),
                Color.FromRgb(102, 45, 145),
                Color.FromRgb(0, 128, 129),
                Color.FromRgb(129, 0, 130),
                Color.FromRgb(0, 0, 130),
                Color.FromRgb(128, 129, 0),
                Color.FromRgb(0, 129, 0),
                Color.FromRgb(130, 0, 0),
                Color.FromRgb(0, 0, 0),
                Color.FromRgb(192, 192, 192) 
            });

            // Every palette colour starts at zero uses so NextColor can compare counts across the
            // whole palette.
            _usedColors = new Dictionary<Color, int>(MarkerPalette.Count);
            foreach (var color in MarkerPalette)
            {
                _usedColors.Add(color, 0);
            }
        }

        /// <summary>
        /// Finds the lowest number appended to the name "Marker" which has not yet been used as a prefix by
        /// one of the existing Markers in <paramref name="markers"/>.
        /// </summary>
        /// <param name="markers">Source of existing Markers on the canvas.</param>
        /// <returns>The first unused name in format "Marker#".</returns>
        public static string UseNextFreeName(IEnumerable<Marker> markers)
        {
            // Deferred query, so Contains re-reads the markers' names on each loop pass.
            var usedNames = markers.Select(x => x.Name);
            string nextName = string.Empty;

            // The counter only grows; a name skipped because it was taken is never offered again
            // until reset.
            do
            {
                nextName = LanguageLookup.GetString("MARKERS") + ++_usedMarkers;
            } while (usedNames.Contains(nextName));

            return nextName;
        }

        /// <summary>
        /// Requests the next color preferring the least used color and incrementing the counter.
        /// </summary>
        /// <returns>Preferrably the least used color in the palette.</returns>
        public static Color UseNextColor()
        {
            var color = NextColor();
            _usedColors[color]++;

            return color;
        }

        /// <summary>
        /// Requests the next color preferring the least used color.
        /// </summary>
        /// <returns>Preferrably the least used color in the palette.</returns>
        public static Color NextColor()
        {
            // The first palette entry is the baseline: if any colour has fewer uses than it, that
            // colour wins, otherwise the first colour does. E.g. counts 2,2,1,1 give the third
            // colour.
            var baseKvp = _usedColors.First();
            return _usedColors.All(x => x.Value == baseKvp.Value)
                ? baseKvp.Key  // all colors use the same number of times, use the first available color in the palette
                : _usedColors.First(x => x.Value < baseKvp.Value).Key; // pick the first (in palette order) color used fewer times than baseline
        }

        /// <summary>
        /// Clears the color usage storage and resets the counter for marker names.
        /// </summary>
        public static void ResetColorsAndNames()
        {
            _usedMarkers = 0;
            // A fresh dictionary rather than zeroing counts keeps the palette order that NextColor
            // relies on.
            _usedColors = new Dictionary<Color, int>(MarkerPalette.Count);
            foreach (var color in MarkerPalette)
            {
                _usedColors.Add(color, 0);
            }
        }
    }
}
