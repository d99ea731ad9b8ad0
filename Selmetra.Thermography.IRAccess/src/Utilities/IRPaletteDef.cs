/*
 * Builds and caches palette definitions, each a fixed-size array of colors sampled from a palette
 * scheme, plus helpers that convert between a packed integer color (red in the low byte) and
 * System.Drawing.Color. GetIRPaletteDefinition validates the scheme and entry count, then searches
 * a static linked list seeded by the static constructor and builds and appends a new definition
 * only on a miss, so callers asking for the same scheme and count share one instance. The private
 * constructor samples the scheme's palette from CommonPalettes and keeps its two saturation
 * colors. If that lookup or sampling throws, it falls back to a gray ramp with no saturation
 * colors.
 */
using System;
using System.Collections.Generic;
using Selmetra.Thermography.IRAccess.ProtocolBuffers;
using System.Drawing;

namespace Selmetra.Thermography.IRAccess.Utilities
{

  public class IRPaletteDef
  {
    /// <summary>
    /// Cache searched by GetIRPaletteDefinition; it only grows, because a miss appends the new
    /// definition and nothing removes one.
    /// </summary>
    static private LinkedList<IRPaletteDef> _mostOftenUsed;
    /// <summary>
    /// Seeds seven schemes at 255 entries, so these pairs are served from the cache on the first
    /// request without being built.
    /// </summary>
    static IRPaletteDef()
    {
      _mostOftenUsed = new LinkedList<IRPaletteDef>();
      _mostOftenUsed.AddLast(new IRPaletteDef(PaletteSchemes.PALSCHEME_GRAYSCALE, 255));
      _mostOftenUsed.AddLast(new IRPaletteDef(PaletteSchemes.PALSCHEME_GRAYSCALE_INVERTED, 255));
      _mostOftenUsed.AddLast(new IRPaletteDef(PaletteSchemes.PALSCHEME_BLUERED, 255));
      _mostOftenUsed.AddLast(new IRPaletteDef(PaletteSchemes.PALSCHEME_HIGHCONTRAST, 255));
      _mostOftenUsed.AddLast(new IRPaletteDef(PaletteSchemes.PALSCHEME_IRONBOW, 255));
      _mostOftenUsed.AddLast(new IRPaletteDef(PaletteSchemes.PALSCHEME_AMBER, 255));
      _mostOftenUsed.AddLast(new IRPaletteDef(PaletteSchemes.PALSCHEME_AMBER_INVERTED, 255));
    }

    public static int MinSupportedPaletteEntries { get { return 32; } }
    public static int MaxSupportedPaletteEntries { get { return 255 * 5; } }
    /// <summary>
    /// Inclusive range 32 to 1275: 32 and 1275 pass, while 31 and 1276 fail.
    /// </summary>
    public static bool IsValidPaletteEntriesCount(int cnt)
    {
      return cnt >= IRPaletteDef.MinSupportedPaletteEntries && cnt <= IRPaletteDef.MaxSupportedPaletteEntries;
    }
    /// <summary>
    /// Any scheme not listed here makes GetIRPaletteDefinition throw before the cache or
    /// constructor is reached.
    /// </summary>
    public static bool IsSupportedPaletteScheme(PaletteSchemes schemeName)
    {
      return schemeName == PaletteSchemes.PALSCHEME_GRAYSCALE ||
        schemeName == PaletteSchemes.PALSCHEME_GRAYSCALE_INVERTED ||
        schemeName == PaletteSchemes.PALSCHEME_BLUERED ||
        schemeName == PaletteSchemes.PALSCHEME_HIGHCONTRAST ||
        schemeName == PaletteSchemes.PALSCHEME_HOTMETAL ||
        schemeName == PaletteSchemes.PALSCHEME_IRONBOW ||
        schemeName == PaletteSchemes.PALSCHEME_AMBER ||
        schemeName == PaletteSchemes.PALSCHEME_AMBER_INVERTED ||
        schemeName == PaletteSchemes.PALSCHEME_HIGH_CONTRAST_VT ||
        schemeName == PaletteSchemes.PALSCHEME_RAINBOW_VT ||
        schemeName == PaletteSchemes.PALSCHEME_IRONBOW_VT ||
        schemeName == PaletteSchemes.PALSCHEME_HOTMETAL_VT ||
        schemeName == PaletteSchemes.PALSCHEME_HIGH_CONTRAST_VT ||
        schemeName == PaletteSchemes.PALSCHEME_PHANTOM_BLRED ||
        schemeName == PaletteSchemes.PALSCHEME_PHANTOM_VBW ||
        schemeName == PaletteSchemes.PALSCHEME_PHANTOM_VIRON ||
        schemeName == PaletteSchemes.PALSCHEME_PHANTOM_RAINBOW ||
        schemeName == PaletteSchemes.PALSCHEME_PHANTOM_VVARIO ||
        schemeName == PaletteSchemes.PALSCHEME_PHANTOM_STUF10 ||
        schemeName == PaletteSchemes.PALSCHEME_PHANTOM_BKRED ||
        schemeName == PaletteSchemes.PALSCHEME_PHANTOM_FIRE ||
        schemeName == PaletteSchemes.PALSCHEME_PHANTOM_MENTHOL ||
        schemeName == PaletteSchemes.PALSCHEME_PHANTOM_SEPIA ||
        schemeName == PaletteSchemes.PALSCHEME_PHANTOM_SWVARIO;
    }

    /// <summary>
    /// Throws ArgumentException for an unsupported scheme or an out-of-range count, then does a
    /// linear search of the cache. For example, (PALSCHEME_IRONBOW, 255) returns the seeded object,
    /// while (PALSCHEME_IRONBOW, 256) builds one and appends it, so the next identical call finds
    /// it.
    /// </summary>
    public static IRPaletteDef GetIRPaletteDefinition(PaletteSchemes schemeName, int numEntries)
    {
      if (!IsSupportedPaletteScheme(schemeName) || !IsValidPaletteEntriesCount(numEntries))
      {
        throw new ArgumentException();
      }
      IRPaletteDef result = null;
      foreach (IRPaletteDef pd in IRPaletteDef._mostOftenUsed)
      {
        // NumEntries is the length of the built color array, so a match depends on the array the
        // constructor actually produced.
        if (pd.NumEntries == numEntries && pd.Scheme == schemeName)
        {
          result = pd;
          break;
        }
      }
      if (result != null)
        return result;
      result = new IRPaletteDef(schemeName, numEntries);
      IRPaletteDef._mostOftenUsed.AddLast(result);
      return result;
    }

    /// <summary>
    /// Red comes from bits 0-7, green from 8-15 and blue from 16-23; higher bits are ignored and
    /// alpha is forced to 255. Example: 0x00336699 gives R 0x99, G 0x66, B 0x33.
    /// </summary>
    public static System.Drawing.Color FlexCamColorToDotNetColor(int flexCamColor)
    {
      int red = flexCamColor & 0xFF;
      int green = (flexCamColor & 0xFF00) >> 8;
      int blue = (flexCamColor & 0xFF0000) >> 16;
      return Color.FromArgb(255, red, green, blue);
    }

    /// <summary>
    /// Inverse packing, red lowest: R 0x99, G 0x66, B 0x33 gives 0x336699. Addition acts like OR
    /// because the three bytes never overlap.
    /// </summary>
    public static int DotNetColorToFlexCamColor(System.Drawing.Color dotNetColor)
    {
      return dotNetColor.R + (dotNetColor.G << 8) + (dotNetColor.B << 16);
    }

    /// <summary>
    /// In an unchecked context the cast keeps the bits, so values above Int32.MaxValue turn
    /// negative, yet the masks still extract the same three bytes.
    /// </summary>
    public static System.Drawing.Color DotNetColorFromFlexCamColor(UInt32 flexCamColor)
    {
      return IRPaletteDef.DotNetColorFromFlexCamColor((Int32)flexCamColor);
    }

    public static System.Drawing.Color DotNetColorFromFlexCamColor(Int32 flexCamColor)
    {
      int red = flexCamColor & 0xFF;
      int green = (flexCamColor & 0xFF00) >> 8;
      int blue = (flexCamColor & 0xFF0000) >> 16;
      return Color.FromArgb(255, red, green, blue);
    }

    private PaletteSchemes _scheme;
    private System.Drawing.Color[] _colors;
    /// <summary>
    /// Holds the scheme's own low and high saturation colors; it stays null after the gray
    /// fallback, and the Standard properties then use the ends of _colors.
    /// </summary>
    private System.Drawing.Color[] _standardSaturationColors;
    //
    // Keep the constructor private, because we do not want to instantiate 
    // more PaletteDefs than we have already in our list
    // of top frequently used palette definitions.
    private IRPaletteDef(PaletteSchemes schemeName, int numEntries)
    {
      try
      {
        {
          // Any exception in this block sends control to the catch, which rebuilds _colors as a
          // gray ramp.
          Palette schemedPalette = CommonPalettes.GetPalette((IR_PALETTE)schemeName);
          if (schemedPalette != null)
          {
            this._scheme = schemeName;
            this._colors = new System.Drawing.Color[numEntries];
            for (int i = 0; i < numEntries; i++)
            {
              // Intensity is i/numEntries, so sampling covers 0 up to but not including 1: with 4
              // entries it samples 0, 0.25, 0.5 and 0.75.
              double intensity = (double)i / (double)numEntries;
              ColorF schemeColor = schemedPalette.GetColor(intensity);
              this._colors[i] = Color.FromArgb(schemeColor.ToARGB());
            }
            _standardSaturationColors = new System.Drawing.Color[2];
            _standardSaturationColors[0] = (Color)schemedPalette.SaturateLowColor;
            _standardSaturationColors[1] = (Color)schemedPalette.SaturateHighColor;
            schemedPalette = null;
          }
        }
      }
      catch
      {
        // Fallback gray ramp; _standardSaturationColors is not set here.
        this._scheme = schemeName;
        this._colors = new System.Drawing.Color[numEntries];
        for (int i = 0; i < numEntries; i++)
        {
          double intensity = (double)i / (double)numEntries;
          // Truncating cast on the same i/numEntries scale: with 255 entries, i = 128 gives 128,
          // and the top entry stays below 255.
          byte v = (byte)(255.0 * intensity);
          this._colors[i] = Color.FromArgb(v, v, v);
        }
      }
    }

    public Selmetra.Thermography.IRAccess.ProtocolBuffers.PaletteSchemes Scheme
    {
      get
      {
        return this._scheme;
      }

    }
    public int NumEntries
    {
      get
      {
        return this._colors.Length;
      }
    }

    /// <summary>
    /// Prefers the scheme's dedicated saturation color; SaturationLowColor below always returns the
    /// first ramp entry instead.
    /// </summary>
    public System.Drawing.Color StandardSaturationLowColor
    {
      get
      {
        if (this._standardSaturationColors != null)
          return this._standardSaturationColors[0];
        return this._colors[0];
      }
    }

    public System.Drawing.Color StandardSaturationHighColor
    {
      get
      {
        if (this._standardSaturationColors != null)
          return this._standardSaturationColors[1];
        return this._colors[_colors.Length - 1];
      }
    }


    public System.Drawing.Color SaturationLowColor
    {
      get
      {
        return this._colors[0];
      }
    }
    public System.Drawing.Color SaturationHighColor
    {
      get
      {
        return this._colors[_colors.Length - 1];
      }
    }

    /// <summary>
    /// Returns a copy, so callers cannot alter the array inside an instance that the cache shares
    /// with others.
    /// </summary>
    public System.Drawing.Color[] Colors
    {
      get
      {
        System.Drawing.Color[] colorCopy = new Color[this._colors.Length];
        Array.Copy(this._colors, colorCopy, this._colors.Length);
        return colorCopy;
      }
    }

    /// <summary>
    /// A palette bar of the given size: the lowest entry at the bottom (or left when horizontal)
    /// and the highest at the top (or right).
    /// </summary>
    public Bitmap GetPaletteImage(bool horizontal, int width, int height)
    {
      Bitmap bmp = new Bitmap(width, height);
      int n = this._colors.Length;
      for (int y = 0; y < height; y++)
      {
        for (int x = 0; x < width; x++)
        {
          // Maps the pixel position linearly onto 0..n-1 with integer division; the vertical case
          // flips y so the bottom row gets entry 0. Example: n = 255, height = 101, y = 0 gives
          // 100*254/100 = 254, and y = 100 gives 0.
          int index = horizontal
            ? (width > 1 ? x * (n - 1) / (width - 1) : 0)
            : (height > 1 ? (height - 1 - y) * (n - 1) / (height - 1) : 0);
          bmp.SetPixel(x, y, this._colors[index]);
        }
      }
      return bmp;
    }
  }
}
