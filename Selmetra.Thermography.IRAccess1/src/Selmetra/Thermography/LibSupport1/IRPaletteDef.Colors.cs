using ClrMarshal;
using Selmetra.Thermography.IRAccess;

namespace Selmetra.Thermography.IRImage
{
    // The colour tables of the native palette definitions, whose data did not come with the port.
    // A definition of numEntries colours holds, in opaque 0xAARRGGBB, the standard low saturation
    // colour at 0, the scheme's ramp from cold to hot at 1..numEntries-2 and the standard high
    // saturation colour at numEntries-1. The ramps interpolate the anchor colours below, which
    // follow 011's Utilities palettes (IronBow, HighContrast, HotMetal, Amber, Rainbow).
    internal sealed partial class IRPaletteDef
    {
        private IRPaletteDef(IR_PALETTE scheme, int numEntries)
        {
            _scheme = scheme;
            _numEntries = numEntries;
            uint[] colors = new uint[numEntries];
            uint[] anchors = GetAnchorColors(scheme);
            int rampLength = numEntries - 2;
            for (int i = 0; i < rampLength; i++)
            {
                double position = rampLength > 1 ? (double)i / (rampLength - 1) * (anchors.Length - 1) : 0.0;
                int index = (int)position;
                if (index >= anchors.Length - 1)
                    index = anchors.Length - 2;
                colors[i + 1] = Interpolate(anchors[index], anchors[index + 1], position - index);
            }
            int err = 0;
            uint low = GetStdSaturationColor(scheme, true, true, ref err);
            colors[0] = 0 == err ? low : colors[1];
            uint high = GetStdSaturationColor(scheme, false, true, ref err);
            colors[numEntries - 1] = 0 == err ? high : colors[numEntries - 2];
            _colors = new ScopedArrayHandle(colors);
        }

        // The stored definition of the scheme and size, made and kept on first request. Null with
        // err 87 for an unsupported scheme or size; once the store is full definitions are made
        // without being kept.
        public static IRPaletteDef GetOrCreateIRPaletteDefinition(IR_PALETTE schemeName, int numEntries, ref int err)
        {
            if (!IsSupportedPaletteScheme(schemeName) || numEntries < MIN_SUPPORTED_PALETTE_ENTRIES || numEntries > MAX_SUPPORTED_PALETTE_ENTRIES)
            {
                err = 87;
                return null;
            }
            lock (_paletteStorage)
            {
                int getErr = 0;
                for (int i = 0; i < _paletteStorage.GetLength(); i++)
                {
                    IRPaletteDef def = _paletteStorage.GetAt(i, ref getErr);
                    if (def != null && def._scheme == schemeName && def._numEntries == numEntries)
                    {
                        err = 0;
                        return def;
                    }
                }
                IRPaletteDef created = new IRPaletteDef(schemeName, numEntries);
                if (!_paletteStorage.IsAtMaximumCapacity())
                    _paletteStorage.Add(created, ref getErr);
                err = 0;
                return created;
            }
        }

        // Hands out the colours: a copy when copy is set, else the definition's own array.
        public void GetColors(ref ScopedArrayHandle colors, bool copy)
        {
            uint[] own = _colors.GetHandle();
            colors = new ScopedArrayHandle(copy && own != null ? (uint[])own.Clone() : own);
        }

        private static uint Interpolate(uint from, uint to, double fraction)
        {
            uint result = 0xFF000000u;
            for (int shift = 0; shift < 24; shift += 8)
            {
                double a = (from >> shift) & 0xFF;
                double b = (to >> shift) & 0xFF;
                result |= (uint)(a + (b - a) * fraction + 0.5) << shift;
            }
            return result;
        }

        // Anchor colours, 0xRRGGBB, from the coldest to the hottest.
        private static uint[] GetAnchorColors(IR_PALETTE scheme)
        {
            switch (scheme)
            {
                case IR_PALETTE.GRAYSCALE_INVERTED:
                    return new uint[] { 0xFFFFFF, 0x000000 };
                case IR_PALETTE.BLUE_RED:
                case IR_PALETTE.RAINBOW_VT:
                    return new uint[] { 0x0000FF, 0x00FFFF, 0x00FF00, 0xFFFF00, 0xFF0000 };
                case IR_PALETTE.HIGH_CONTRAST:
                case IR_PALETTE.HIGH_CONTRAST_VT:
                    return new uint[] { 0x000000, 0xFF00FF, 0x0000BF, 0x00FFFF, 0x008000, 0xFFFF00, 0xBF0000, 0xFFFFFF };
                case IR_PALETTE.HOT_METAL:
                case IR_PALETTE.HOT_METAL_VT:
                    return new uint[] { 0x000000, 0xFF0000, 0xFFFF00 };
                case IR_PALETTE.IRONBOW:
                case IR_PALETTE.IRONBOW_VT:
                    return new uint[] { 0x000000, 0x080055, 0x2B0089, 0x61009A, 0x93009C, 0xB80495, 0xCD177C, 0xDF373A,
                        0xEC560A, 0xF37300, 0xF99100, 0xFDB400, 0xFED20A, 0xFFEB50, 0xFFFAB4, 0xFFFFFF };
                case IR_PALETTE.AMBER:
                    return new uint[] { 0x370000, 0xC18000, 0xE5FF00 };
                case IR_PALETTE.AMBER_INVERTED:
                    return new uint[] { 0xE5FF00, 0xC18000, 0x370000 };
                default:
                    return new uint[] { 0x000000, 0xFFFFFF };
            }
        }
    }
}
