/*
 * Builds a fixed 256-entry lookup table, pinned in memory, that SpHuffEncoder indexes by byte
 * value. An entry other than 0xFFFF gives a bit length in its high byte and a code in its low
 * byte, and 0xFFFF marks a byte with no code in the table.
 */
namespace Selmetra.Thermography.IRAccess.Utilities
{
    using System;
    using System.Runtime.InteropServices;

    public class EncodeStaticTree : IDisposable
    {
        private readonly ushort[] _tree;

        private GCHandle h;

        public EncodeStaticTree()
        {
            _tree = new ushort[256];
            // Pinning keeps the array at one address until Dispose frees the handle, so Dispose is
            // meant to be called once.
            h = GCHandle.Alloc(_tree, GCHandleType.Pinned);

            for (var i = 0; i < 256; i++)
            {
                _tree[i] = 0xFFFF;
            }

            // The codes sit at both ends of the table because small pixel changes become byte
            // deltas there. For example, a change of -1 is stored as byte 255.
            _tree[0] = 0x0306;
            _tree[1] = 0x0307;
            _tree[2] = 0x0403;
            _tree[3] = 0x0401;
            _tree[4] = 0x0405;
            _tree[5] = 0x040B;
            _tree[6] = 0x050F;
            _tree[7] = 0x0603;
            _tree[8] = 0x062B;
            _tree[9] = 0x073B;
            _tree[10] = 0x080B;
            _tree[11] = 0x0915;

            _tree[255] = 0x0304;
            _tree[254] = 0x0402;
            _tree[253] = 0x0406;
            _tree[252] = 0x0404;
            _tree[251] = 0x0500;
            _tree[250] = 0x0514;
            _tree[249] = 0x061C;
            _tree[248] = 0x0704;
            _tree[247] = 0x073A;
            _tree[246] = 0x0914;
        }

        /// <summary>
        /// Returns the live array, not a copy.
        /// </summary>
        public ushort[] GetTree()
        {
            return _tree;
        }

        public void Dispose()
        {
            h.Free();
        }
    }
}
