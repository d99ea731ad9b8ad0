/*
 * Turns a normalized intensity into a display color by looking it up in a fixed table of RGB
 * colors, after flipping the intensity first. The class supplies only data and small overrides:
 * the color table, a name string, black and white as the low and high saturation colors, and the
 * flipped lookup in GetColor. The actual indexing or interpolation happens in the inherited
 * GetTableColor. The constructors only store the Inverted and UseSaturationColors flags on the
 * base class, so the base decides how those flags change the output. The table is static, so every
 * instance reads the same entries.
 */
using Selmetra.Thermography.IRAccess.Utilities;

namespace Selmetra.Thermography.IRAccess.Utilities
{
    /// <summary>
    /// Derives from TablePalette, which supplies GetTableColor and the Inverted and
    /// UseSaturationColors members that this class sets. Nothing here overrides how the lookup
    /// itself works; only the table, the name and the two saturation colors are specific to this
    /// subclass.
    /// </summary>
    public class PhantomPalette_thvrainb : TablePalette
    {
        /// <summary>
        /// Leaves both flags at whatever defaults the base class gives them. No table setup is
        /// needed per instance, because the table is a static field initialized with the type.
        /// </summary>
        public PhantomPalette_thvrainb()
        {
        }

        /// <summary>
        /// Sets only the inversion flag; UseSaturationColors keeps its base default. The fixed 1 -
        /// intensity flip in GetColor is applied whatever this flag holds, so any further reversal
        /// from Inverted comes from the base and adds to that flip.
        /// </summary>
        public PhantomPalette_thvrainb(bool inverted)
        {
            // Inverted has no backing field in this class, so its effect on lookups lies entirely
            // in the base.
            Inverted = inverted;
        }

        /// <summary>
        /// Sets both base flags at once; the SaturateLowColor and SaturateHighColor overrides below
        /// supply black and white for the base to use when it applies saturation colors.
        /// </summary>
        public PhantomPalette_thvrainb(bool inverted, bool saturationColors)
        {
            Inverted = inverted;
            // Only stored here; nothing in this class reads UseSaturationColors, so the choice
            // between table colors and the black and white overrides is made by the base.
            UseSaturationColors = saturationColors;
        }

        /// <summary>
        /// Returns a constant string that matches the class name, so every instance reports the
        /// same name whatever its flags. Renaming the class does not change this value.
        /// </summary>
        public override string Name => "PhantomPalette_thvrainb";

        /// <summary>
        /// Overrides the base's low saturation color with black. It is a constant, so it does not
        /// follow the table's ends or the Inverted flag within this class.
        /// </summary>
        public override ColorF SaturateLowColor => ColorF.Black;

        /// <summary>
        /// The high counterpart is white, likewise constant and independent of the table contents
        /// and flags.
        /// </summary>
        public override ColorF SaturateHighColor => ColorF.White;

        /// <summary>
        /// Does not clamp or validate intensity. The flipped value goes straight to GetTableColor,
        /// so whatever happens to values outside 0..1 or to NaN is decided by that method.
        /// </summary>
        public override ColorF GetColor(double intensity)
        {
            // Flips the position before the lookup. For example, intensity 0.25 becomes 0.75, 0
            // becomes 1 and 1 becomes 0, so each end of the input range lands on the opposite end
            // of the table position range from where the unflipped value would go. Changing this
            // expression reverses the whole palette for every instance, regardless of the Inverted
            // flag.
            return GetTableColor(_table, 1 - intensity);
        }

        /// <summary>
        /// Each entry is a red, green, blue triple written as a 0-255 integer over 255, which gives
        /// double channels from 0 to 1; for example, 208D/255D is about 0.816. The D suffix makes
        /// both operands double; written as 208/255 in integer arithmetic it would be 0, and every
        /// channel would collapse to zero. GetTableColor receives the whole array, so adding,
        /// removing or reordering entries shifts the colors across the entire intensity range, not
        /// just at one spot. Where adjacent entries repeat, neighboring positions yield the same
        /// color.
        /// </summary>
        private static ColorF[] _table =
        {
            new ColorF(208D/255D, 53D/255D, 200D/255D),
            new ColorF(208D/255D, 53D/255D, 200D/255D),
            new ColorF(209D/255D, 53D/255D, 201D/255D),
            new ColorF(209D/255D, 53D/255D, 201D/255D),
            new ColorF(210D/255D, 53D/255D, 201D/255D),
            new ColorF(210D/255D, 54D/255D, 201D/255D),
            new ColorF(210D/255D, 54D/255D, 202D/255D),
            new ColorF(211D/255D, 54D/255D, 202D/255D),
            new ColorF(211D/255D, 54D/255D, 202D/255D),
            new ColorF(212D/255D, 54D/255D, 203D/255D),
            new ColorF(212D/255D, 54D/255D, 203D/255D),
            new ColorF(213D/255D, 54D/255D, 203D/255D),
            new ColorF(213D/255D, 54D/255D, 204D/255D),
            new ColorF(213D/255D, 55D/255D, 204D/255D),
            new ColorF(214D/255D, 55D/255D, 204D/255D),
            new ColorF(214D/255D, 55D/255D, 204D/255D),
            new ColorF(215D/255D, 55D/255D, 205D/255D),
            new ColorF(215D/255D, 55D/255D, 205D/255D),
            new ColorF(222D/255D, 57D/255D, 210D/255D),
            new ColorF(229D/255D, 60D/255D, 215D/255D),
            new ColorF(237D/255D, 62D/255D, 219D/255D),
            new ColorF(244D/255D, 64D/255D, 224D/255D),
            new ColorF(245D/255D, 65D/255D, 227D/255D),
            new ColorF(246D/255D, 65D/255D, 230D/255D),
            new ColorF(247D/255D, 66D/255D, 233D/255D),
            new ColorF(249D/255D, 66D/255D, 235D/255D),
            new ColorF(250D/255D, 67D/255D, 238D/255D),
            new ColorF(251D/255D, 67D/255D, 241D/255D),
            new ColorF(252D/255D, 68D/255D, 244D/255D),
            new ColorF(247D/255D, 64D/255D, 240D/255D),
            new ColorF(242D/255D, 60D/255D, 237D/255D),
            new ColorF(236D/255D, 56D/255D, 233D/255D),
            new ColorF(231D/255D, 52D/255D, 230D/255D),
            new ColorF(226D/255D, 48D/255D, 226D/255D),
            new ColorF(221D/255D, 44D/255D, 223D/255D),
            new ColorF(216D/255D, 40D/255D, 219D/255D),
            new ColorF(211D/255D, 36D/255D, 216D/255D),
            new ColorF(205D/255D, 32D/255D, 212D/255D),
            new ColorF(200D/255D, 28D/255D, 209D/255D),
            new ColorF(195D/255D, 24D/255D, 205D/255D),
            new ColorF(190D/255D, 20D/255D, 202D/255D),
            new ColorF(185D/255D, 16D/255D, 198D/255D),
            new ColorF(180D/255D, 12D/255D, 195D/255D),
            new ColorF(174D/255D, 8D/255D, 191D/255D),
            new ColorF(169D/255D, 4D/255D, 188D/255D),
            new ColorF(164D/255D, 0D/255D, 184D/255D),
            new ColorF(157D/255D, 0D/255D, 182D/255D),
            new ColorF(150D/255D, 0D/255D, 180D/255D),
            new ColorF(144D/255D, 0D/255D, 178D/255D),
            new ColorF(137D/255D, 0D/255D, 176D/255D),
            new ColorF(130D/255D, 0D/255D, 174D/255D),
            new ColorF(124D/255D, 0D/255D, 172D/255D),
            new ColorF(117D/255D, 0D/255D, 170D/255D),
            new ColorF(110D/255D, 0D/255D, 168D/255D),
            new ColorF(103D/255D, 0D/255D, 166D/255D),
            new ColorF(96D/255D, 0D/255D, 164D/255D),
            new ColorF(90D/255D, 0D/255D, 162D/255D),
            new ColorF(83D/255D, 0D/255D, 160D/255D),
            new ColorF(76D/255D, 0D/255D, 158D/255D),
            new ColorF(70D/255D, 0D/255D, 156D/255D),
            new ColorF(63D/255D, 0D/255D, 154D/255D),
            new ColorF(56D/255D, 0D/255D, 152D/255D),
            new ColorF(52D/255D, 5D/255D, 154D/255D),
            new ColorF(47D/255D, 10D/255D, 156D/255D),
            new ColorF(43D/255D, 16D/255D, 158D/255D),
            new ColorF(39D/255D, 21D/255D, 159D/255D),
            new ColorF(34D/255D, 26D/255D, 161D/255D),
            new ColorF(30D/255D, 31D/255D, 163D/255D),
            new ColorF(26D/255D, 37D/255D, 165D/255D),
            new ColorF(22D/255D, 42D/255D, 167D/255D),
            new ColorF(17D/255D, 47D/255D, 169D/255D),
            new ColorF(13D/255D, 52D/255D, 170D/255D),
            new ColorF(9D/255D, 58D/255D, 172D/255D),
            new ColorF(4D/255D, 63D/255D, 174D/255D),
            new ColorF(0D/255D, 68D/255D, 176D/255D),
            new ColorF(0D/255D, 72D/255D, 180D/255D),
            new ColorF(0D/255D, 76D/255D, 185D/255D),
            new ColorF(0D/255D, 81D/255D, 189D/255D),
            new ColorF(0D/255D, 85D/255D, 194D/255D),
            new ColorF(0D/255D, 89D/255D, 198D/255D),
            new ColorF(0D/255D, 93D/255D, 203D/255D),
            new ColorF(0D/255D, 98D/255D, 207D/255D),
            new ColorF(0D/255D, 102D/255D, 212D/255D),
            new ColorF(0D/255D, 106D/255D, 216D/255D),
            new ColorF(0D/255D, 110D/255D, 221D/255D),
            new ColorF(0D/255D, 115D/255D, 225D/255D),
            new ColorF(0D/255D, 119D/255D, 230D/255D),
            new ColorF(0D/255D, 123D/255D, 234D/255D),
            new ColorF(0D/255D, 127D/255D, 239D/255D),
            new ColorF(0D/255D, 132D/255D, 243D/255D),
            new ColorF(0D/255D, 136D/255D, 248D/255D),
            new ColorF(0D/255D, 140D/255D, 252D/255D),
            new ColorF(1D/255D, 141D/255D, 251D/255D),
            new ColorF(1D/255D, 143D/255D, 251D/255D),
            new ColorF(2D/255D, 144D/255D, 250D/255D),
            new ColorF(3D/255D, 146D/255D, 249D/255D),
            new ColorF(4D/255D, 147D/255D, 248D/255D),
            new ColorF(4D/255D, 148D/255D, 248D/255D),
            new ColorF(5D/255D, 150D/255D, 247D/255D),
            new ColorF(6D/255D, 151D/255D, 246D/255D),
            new ColorF(6D/255D, 153D/255D, 246D/255D),
            new ColorF(7D/255D, 154D/255D, 245D/255D),
            new ColorF(8D/255D, 156D/255D, 244D/255D),
            new ColorF(8D/255D, 157D/255D, 244D/255D),
            new ColorF(9D/255D, 158D/255D, 243D/255D),
            new ColorF(10D/255D, 160D/255D, 242D/255D),
            new ColorF(11D/255D, 161D/255D, 241D/255D),
            new ColorF(11D/255D, 163D/255D, 241D/255D),
            new ColorF(12D/255D, 164D/255D, 240D/255D),
            new ColorF(12D/255D, 164D/255D, 234D/255D),
            new ColorF(13D/255D, 165D/255D, 228D/255D),
            new ColorF(13D/255D, 165D/255D, 223D/255D),
            new ColorF(14D/255D, 166D/255D, 217D/255D),
            new ColorF(14D/255D, 166D/255D, 211D/255D),
            new ColorF(15D/255D, 167D/255D, 205D/255D),
            new ColorF(15D/255D, 167D/255D, 200D/255D),
            new ColorF(16D/255D, 168D/255D, 194D/255D),
            new ColorF(16D/255D, 168D/255D, 188D/255D),
            new ColorF(16D/255D, 168D/255D, 182D/255D),
            new ColorF(17D/255D, 169D/255D, 176D/255D),
            new ColorF(17D/255D, 169D/255D, 171D/255D),
            new ColorF(18D/255D, 170D/255D, 165D/255D),
            new ColorF(18D/255D, 170D/255D, 159D/255D),
            new ColorF(19D/255D, 171D/255D, 153D/255D),
            new ColorF(19D/255D, 171D/255D, 148D/255D),
            new ColorF(20D/255D, 172D/255D, 142D/255D),
            new ColorF(20D/255D, 172D/255D, 136D/255D),
            new ColorF(20D/255D, 171D/255D, 131D/255D),
            new ColorF(20D/255D, 170D/255D, 126D/255D),
            new ColorF(20D/255D, 169D/255D, 120D/255D),
            new ColorF(21D/255D, 168D/255D, 115D/255D),
            new ColorF(21D/255D, 167D/255D, 110D/255D),
            new ColorF(21D/255D, 166D/255D, 105D/255D),
            new ColorF(21D/255D, 166D/255D, 99D/255D),
            new ColorF(21D/255D, 165D/255D, 94D/255D),
            new ColorF(21D/255D, 164D/255D, 89D/255D),
            new ColorF(22D/255D, 163D/255D, 84D/255D),
            new ColorF(22D/255D, 162D/255D, 78D/255D),
            new ColorF(22D/255D, 161D/255D, 73D/255D),
            new ColorF(22D/255D, 160D/255D, 68D/255D),
            new ColorF(22D/255D, 159D/255D, 63D/255D),
            new ColorF(22D/255D, 158D/255D, 58D/255D),
            new ColorF(22D/255D, 157D/255D, 52D/255D),
            new ColorF(23D/255D, 156D/255D, 47D/255D),
            new ColorF(23D/255D, 155D/255D, 42D/255D),
            new ColorF(23D/255D, 154D/255D, 37D/255D),
            new ColorF(23D/255D, 154D/255D, 31D/255D),
            new ColorF(23D/255D, 153D/255D, 26D/255D),
            new ColorF(23D/255D, 152D/255D, 21D/255D),
            new ColorF(24D/255D, 151D/255D, 16D/255D),
            new ColorF(24D/255D, 150D/255D, 10D/255D),
            new ColorF(24D/255D, 149D/255D, 5D/255D),
            new ColorF(24D/255D, 148D/255D, 0D/255D),
            new ColorF(27D/255D, 151D/255D, 0D/255D),
            new ColorF(30D/255D, 154D/255D, 0D/255D),
            new ColorF(34D/255D, 157D/255D, 0D/255D),
            new ColorF(37D/255D, 160D/255D, 0D/255D),
            new ColorF(40D/255D, 163D/255D, 0D/255D),
            new ColorF(43D/255D, 166D/255D, 0D/255D),
            new ColorF(46D/255D, 169D/255D, 0D/255D),
            new ColorF(50D/255D, 171D/255D, 0D/255D),
            new ColorF(53D/255D, 174D/255D, 0D/255D),
            new ColorF(56D/255D, 177D/255D, 0D/255D),
            new ColorF(59D/255D, 180D/255D, 0D/255D),
            new ColorF(62D/255D, 183D/255D, 0D/255D),
            new ColorF(66D/255D, 186D/255D, 0D/255D),
            new ColorF(69D/255D, 189D/255D, 0D/255D),
            new ColorF(72D/255D, 192D/255D, 0D/255D),
            new ColorF(81D/255D, 195D/255D, 0D/255D),
            new ColorF(90D/255D, 199D/255D, 0D/255D),
            new ColorF(99D/255D, 202D/255D, 0D/255D),
            new ColorF(109D/255D, 206D/255D, 0D/255D),
            new ColorF(118D/255D, 209D/255D, 0D/255D),
            new ColorF(127D/255D, 213D/255D, 0D/255D),
            new ColorF(136D/255D, 216D/255D, 0D/255D),
            new ColorF(145D/255D, 219D/255D, 0D/255D),
            new ColorF(154D/255D, 223D/255D, 0D/255D),
            new ColorF(163D/255D, 226D/255D, 0D/255D),
            new ColorF(173D/255D, 230D/255D, 0D/255D),
            new ColorF(182D/255D, 233D/255D, 0D/255D),
            new ColorF(191D/255D, 237D/255D, 0D/255D),
            new ColorF(200D/255D, 240D/255D, 0D/255D),
            new ColorF(207D/255D, 242D/255D, 0D/255D),
            new ColorF(213D/255D, 244D/255D, 0D/255D),
            new ColorF(220D/255D, 246D/255D, 0D/255D),
            new ColorF(227D/255D, 248D/255D, 0D/255D),
            new ColorF(233D/255D, 250D/255D, 0D/255D),
            new ColorF(240D/255D, 252D/255D, 0D/255D),
            new ColorF(241D/255D, 251D/255D, 1D/255D),
            new ColorF(242D/255D, 249D/255D, 1D/255D),
            new ColorF(243D/255D, 248D/255D, 2D/255D),
            new ColorF(244D/255D, 247D/255D, 3D/255D),
            new ColorF(245D/255D, 245D/255D, 3D/255D),
            new ColorF(246D/255D, 244D/255D, 4D/255D),
            new ColorF(247D/255D, 243D/255D, 5D/255D),
            new ColorF(248D/255D, 241D/255D, 5D/255D),
            new ColorF(249D/255D, 240D/255D, 6D/255D),
            new ColorF(250D/255D, 239D/255D, 7D/255D),
            new ColorF(251D/255D, 237D/255D, 7D/255D),
            new ColorF(252D/255D, 236D/255D, 8D/255D),
            new ColorF(252D/255D, 226D/255D, 9D/255D),
            new ColorF(252D/255D, 216D/255D, 10D/255D),
            new ColorF(252D/255D, 206D/255D, 12D/255D),
            new ColorF(252D/255D, 196D/255D, 13D/255D),
            new ColorF(252D/255D, 187D/255D, 14D/255D),
            new ColorF(252D/255D, 177D/255D, 15D/255D),
            new ColorF(252D/255D, 167D/255D, 16D/255D),
            new ColorF(252D/255D, 157D/255D, 17D/255D),
            new ColorF(252D/255D, 147D/255D, 19D/255D),
            new ColorF(252D/255D, 137D/255D, 20D/255D),
            new ColorF(252D/255D, 127D/255D, 21D/255D),
            new ColorF(252D/255D, 117D/255D, 22D/255D),
            new ColorF(252D/255D, 108D/255D, 23D/255D),
            new ColorF(252D/255D, 98D/255D, 24D/255D),
            new ColorF(252D/255D, 88D/255D, 26D/255D),
            new ColorF(252D/255D, 78D/255D, 27D/255D),
            new ColorF(252D/255D, 68D/255D, 28D/255D),
            new ColorF(252D/255D, 65D/255D, 32D/255D),
            new ColorF(252D/255D, 62D/255D, 35D/255D),
            new ColorF(252D/255D, 60D/255D, 39D/255D),
            new ColorF(252D/255D, 57D/255D, 42D/255D),
            new ColorF(252D/255D, 54D/255D, 46D/255D),
            new ColorF(252D/255D, 51D/255D, 50D/255D),
            new ColorF(252D/255D, 48D/255D, 53D/255D),
            new ColorF(252D/255D, 46D/255D, 57D/255D),
            new ColorF(252D/255D, 43D/255D, 60D/255D),
            new ColorF(252D/255D, 40D/255D, 64D/255D),
            new ColorF(252D/255D, 47D/255D, 70D/255D),
            new ColorF(252D/255D, 54D/255D, 77D/255D),
            new ColorF(252D/255D, 61D/255D, 83D/255D),
            new ColorF(252D/255D, 68D/255D, 89D/255D),
            new ColorF(252D/255D, 75D/255D, 95D/255D),
            new ColorF(252D/255D, 82D/255D, 102D/255D),
            new ColorF(252D/255D, 89D/255D, 108D/255D),
            new ColorF(252D/255D, 97D/255D, 114D/255D),
            new ColorF(252D/255D, 104D/255D, 120D/255D),
            new ColorF(252D/255D, 111D/255D, 127D/255D),
            new ColorF(252D/255D, 118D/255D, 133D/255D),
            new ColorF(252D/255D, 125D/255D, 139D/255D),
            new ColorF(252D/255D, 132D/255D, 145D/255D),
            new ColorF(252D/255D, 139D/255D, 152D/255D),
            new ColorF(252D/255D, 146D/255D, 158D/255D),
            new ColorF(252D/255D, 153D/255D, 164D/255D),
            new ColorF(252D/255D, 160D/255D, 171D/255D),
            new ColorF(252D/255D, 167D/255D, 177D/255D),
            new ColorF(252D/255D, 174D/255D, 183D/255D),
            new ColorF(252D/255D, 181D/255D, 189D/255D),
            new ColorF(252D/255D, 188D/255D, 196D/255D),
            new ColorF(252D/255D, 195D/255D, 202D/255D),
            new ColorF(252D/255D, 203D/255D, 208D/255D),
            new ColorF(252D/255D, 210D/255D, 214D/255D),
            new ColorF(252D/255D, 217D/255D, 221D/255D),
            new ColorF(252D/255D, 224D/255D, 227D/255D),
            new ColorF(252D/255D, 231D/255D, 233D/255D),
            new ColorF(252D/255D, 238D/255D, 239D/255D),
            new ColorF(252D/255D, 245D/255D, 246D/255D),
            };
    }
}
