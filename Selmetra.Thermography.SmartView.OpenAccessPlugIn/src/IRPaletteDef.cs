using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using Selmetra.Thermography.IRAccess.Utilities;
using Selmetra.Thermography.IRAccess.ProtocolBuffers;

namespace Selmetra.Thermography.SmartView.OpenAccessPlugIn
{
    /// <summary>
    /// This class provides an description of the color palette used to display Infrared Images.
    /// 
    /// The rational for this class is that the information can be retrieved quickly when needed.
    /// There is a table of the 7 most commonly used palettes with 255 palette entries which are loaded at
    /// startup.  Each of these tables is initialized and can be retrieved at full speed when needed.
    /// Color palettes with non-standard combinations of PaletteSchemes and numbers of palette entries
    /// are dynamically added into the table below.  This is a simple approach to potentiallys skirt issues
    /// of not having a finite or optimal limit to the number of palette definitions.
    /// </summary>
    public class IRPaletteDef
    {
        /// <summary>
        /// IRPaletteDef()
        /// </summary>
        /// <param name="schemeName"></param>
        private IRPaletteDef(PaletteSchemes schemeName, int numEntries)
        {
            // If the palette cannot be built (the IR library has none for the scheme, or building
            // it fails), the catch branch still fills the table with a grey ramp, so an instance
            // always has numEntries colours.
            try
            {
                Palette pal = CommonPalettes.GetPalette((IRAccess.IR_PALETTE)schemeName) ?? throw new ArgumentOutOfRangeException(nameof(schemeName));
                if (!(pal == null))
                {
                    _scheme = schemeName;
                    _colors = 
                        new Color[numEntries];
                    for (int i = 0; i < numEntries; i++)
                    {
                        // Position i/numEntries never reaches 1.0; with 255 entries the last
                        // sample is at 254/255.
                        double fractionalPosition = 
                            ((double)i)/((double)numEntries);
                        ColorF cf = pal.GetColor(fractionalPosition);
                        _colors[i] = Color.FromArgb(cf.ToARGB());
                    }
                    pal = null;
                }
            }
            catch
            {
                _scheme = schemeName;
                _colors = new Color[numEntries];

                for (int i = 0; i < numEntries; i++)
                {
                    double fractionalPosition = 
                        ((double)i) / ((double)numEntries);
                    // Grey ramp: with 255 entries entry 128 gives byte 128 and the last entry 254.
                    byte val = (byte)(255.0 * fractionalPosition);
                    _colors[i] = Color.FromArgb(val, val, val);
                }
            }
        }

        /// <summary>
        /// instantiates most commonly used
        /// </summary>
        static IRPaletteDef()
        {
            // scheme entries list of frequently used palettes
            _mostOftenUsed = new LinkedList<IRPaletteDef>();
            // Seven common schemes are built at 255 entries at type load; other combinations are
            // added on first request.
            _mostOftenUsed.AddLast(
                new IRPaletteDef(PaletteSchemes.PALSCHEME_GRAYSCALE, 255));
            _mostOftenUsed.AddLast(
                new IRPaletteDef(PaletteSchemes.PALSCHEME_HOTMETAL, 255));
            _mostOftenUsed.AddLast(
                new IRPaletteDef(PaletteSchemes.PALSCHEME_GLOWBOW, 255));
            _mostOftenUsed.AddLast(
                new IRPaletteDef(PaletteSchemes.PALSCHEME_IRONBOW, 255));
            _mostOftenUsed.AddLast(
                new IRPaletteDef(PaletteSchemes.PALSCHEME_RAINBOW_VT, 255));
            _mostOftenUsed.AddLast(
                new IRPaletteDef(PaletteSchemes.PALSCHEME_HIGHCONTRAST, 255));
            _mostOftenUsed.AddLast(
                new IRPaletteDef(PaletteSchemes.PALSCHEME_GRAYSCALE_INVERTED, 255));
        }

        /// <summary>
        /// Scheme
        /// </summary>
        public PaletteSchemes Scheme
        {
            get { return _scheme; }
        }

        /// <summary>
        /// NumEntries
        /// </summary>
        public int NumEntries
        {
            get { return _colors.Length; }
        }

        /// <summary>
        /// SaturationLowColor
        /// </summary>
        public Color SaturationLowColor
        {
            // The first and last entries double as saturation colours, which GetPaletteImage
            // leaves out when asked.
            get { return _colors[0]; }
        }

        /// <summary>
        /// SaturationHighColor
        /// </summary>
        public Color SaturationHighColor
        {
            get { return _colors[_colors.Length - 1]; }
        }

        /// <summary>
        /// Colors
        ///    returns as copy of palette
        /// </summary>
        public Color[] Colors
        {
            // Returns a copy so callers cannot alter the shared cached table.
            get
            {
                Color[] cols = new Color[_colors.Length];
                Array.Copy(_colors, cols, _colors.Length);
                return cols;
            }
        }
        /// <summary>
        /// GetPaletteImage()
        /// </summary>
        /// <param name="includeSaturationColors"></param>
        /// <param name="requiredWidth"></param>
        /// <param name="requiredHeight"></param>
        /// <returns></returns>
        public Bitmap GetPaletteImage(
            bool includeSaturationColors, int requiredWidth, int requiredHeight)
        {
            // A height of 0 or less means natural height; 1 to 9 is rejected.
            if ((requiredWidth <= 0) ||
                (((0 < requiredHeight) && (requiredHeight < 10))))
            {
                throw new System.ArgumentException();
            }

            // Natural height is one row per entry, or two fewer without the saturation rows; with
            // 255 entries that is 255 or 253.
            int tmpH = includeSaturationColors ?
                _colors.Length : _colors.Length - 2;
            int gdiHeightOut = tmpH;

            bool desireChangeInHeight = false;
            if (requiredHeight >= 10)
            {
                gdiHeightOut = requiredHeight;
                if (requiredHeight != tmpH)
                {
                    desireChangeInHeight = true;
                }
            }

            Bitmap thumbNail = null;
            BitmapData bmData = null;

            try
            {
                // The bar is first drawn one row per entry and only scaled afterwards.
                thumbNail = new Bitmap(requiredWidth, tmpH, PixelFormat.Format32bppArgb);
                bmData = thumbNail.LockBits(
                    new Rectangle(0, 0, requiredWidth, tmpH),
                    ImageLockMode.ReadWrite, PixelFormat.Format32bppArgb);
            
                unsafe
                {
                    
                    int* pintData = (int*)bmData.Scan0.ToPointer();
                    int xStep = 1;
                    int yIncr = -1;
                    // Rows are written from the top with the highest entry first, so hot colours
                    // are at the top of the bar.
                    int y = includeSaturationColors ? _colors.Length - 1 : _colors.Length - 2;
                    int offset1;
                    int offset2;

                    // For a bottom-up bitmap the walk is reversed so the picture stays the same.
                    if (bmData.Stride < 0)
                    {
                        pintData += (requiredWidth * (tmpH - 1));
                        xStep = -1;
                        yIncr = 1;
                        y = includeSaturationColors ? 0 : 1;
                    }
                    
                    for (int h = 0; h < tmpH; h++, y += yIncr)
                    {
                        // Alpha is forced to opaque whatever the palette colour holds.
                        int col = 
                            _colors[y].ToArgb() | (unchecked((int)0xFF000000));
                        
                        for (int w = 0; w < requiredWidth; w++)
                        {
                            *pintData = col;
                            pintData += xStep; // this moves the pointer along the width
                        }
                    }

                    thumbNail.UnlockBits(bmData);
                }
                
            }
            catch (Exception ex)
            {
                if (bmData != null)
                {
                    thumbNail.UnlockBits(bmData);
                    bmData = null;
                }

                if (thumbNail != null)
                {
                    thumbNail.Dispose();
                    thumbNail = null;
                }
                throw ex;
            }
            

            // Scaling uses nearest neighbour with source copy, so each entry stays a solid band of
            // its exact colour.
            if (desireChangeInHeight)
            {
                Bitmap tmp = null;
                try
                {
                    // Not using thumbNail.GetThumbnailImage(w, h, null, IntPtr.Zero);
                    // It looks horrible

                    tmp = new Bitmap(requiredWidth, gdiHeightOut, PixelFormat.Format32bppArgb);
                    using (Graphics g = Graphics.FromImage(tmp))
                    {
                        g.CompositingMode = 
                            System.Drawing.Drawing2D.CompositingMode.SourceCopy;
                        g.CompositingQuality = 
                            System.Drawing.Drawing2D.CompositingQuality.AssumeLinear;
                        g.InterpolationMode = 
                            System.Drawing.Drawing2D.InterpolationMode.NearestNeighbor;
                        g.DrawImage(thumbNail, 0, 0, requiredWidth, gdiHeightOut);
                    }
                }
                catch (Exception ex)
                {
					if (tmp != null)
					{
						tmp.Dispose();
						tmp = null;
					}

                    thumbNail.Dispose();
                    thumbNail = null;

                    throw ex;
                }

                thumbNail.Dispose();
                thumbNail = null;
                thumbNail = tmp;
                tmp = null;
            }
            return thumbNail;
        }
        
        #region static elements for creation of legal IRPaletteDefs

        /// <summary>
        /// constants for the numbers of palette entries
        /// </summary>
        static public int MinSupportedPaletteEntries
        {
            // Valid entry counts are 32 to 1275 inclusive.
            get { return 32; }
        }
        static public int MaxSupportedPaletteEntries
        {
            get { return 255 * 5; }
        }

        /// <summary>
        /// IsValidPaletteEntriesCount()
        /// </summary>
        /// <param name="cnt"></param>
        /// <returns></returns>
        static public bool IsValidPaletteEntriesCount(int cnt)
        {
            return (
                (cnt >= MinSupportedPaletteEntries) && 
                (!(cnt > MaxSupportedPaletteEntries)));
        }

        /// <summary>
        /// IsSupportedPaletteScheme()
        /// </summary>
        /// <param name="schemeName"></param>
        /// <returns></returns>
        static public bool IsSupportedPaletteScheme(PaletteSchemes schemeName)
        {
            return Selmetra.Thermography.IRAccess.Utilities.IRPaletteDef.IsSupportedPaletteScheme(schemeName);
        }

        /// <summary>
        /// GetIRPaletteDefinition()
        /// </summary>
        /// <param name="schemeName"></param>
        /// <param name="numEntries"></param>
        /// <returns></returns>
        static public IRPaletteDef GetIRPaletteDefinition(
            PaletteSchemes schemeName, int numEntries)
        {
            if (!IsSupportedPaletteScheme(schemeName) ||
                (!IsValidPaletteEntriesCount(numEntries)))
            {
                throw new System.ArgumentException();
            }

            IRPaletteDef palette = null;
            // Linear search of the cache; it only grows, one entry per new scheme and count pair.
            foreach(IRPaletteDef candidate in _mostOftenUsed)
            {
                if ((candidate.NumEntries == numEntries) &&
                    (candidate.Scheme == schemeName))
                {
                    palette = candidate;
                    break;
                }
            }
            if (palette != null)
                return palette;

            // if we didn't have a pre-constructed palette,
            // we just need to construct one and put it on the list of
            // ones which were used often enough to keep around
            IRPaletteDef newPaletteDef =
                new IRPaletteDef(schemeName, numEntries);

            _mostOftenUsed.AddLast(newPaletteDef);
            
            return newPaletteDef;
        }
        #endregion

        #region PrivateMembers

        private PaletteSchemes _scheme;
        private Color[] _colors;
        
        private static LinkedList<IRPaletteDef> _mostOftenUsed;
        
        #endregion
    }
}
