/*
 * Builds a fixed prefix-code table for SpHuffDecoder, indexed by code length in bits and by the
 * code's bit value, holding the decoded byte. The array stays pinned until Dispose frees its
 * handle.
 */
using System;
using System.Runtime.InteropServices;

namespace Selmetra.Thermography.IRAccess.Utilities {
    public class DecodeStaticTree : IDisposable {
        private readonly int[,] _tree;
        private GCHandle h;

        public DecodeStaticTree() {
            _tree = new int[10, 256];
            h = GCHandle.Alloc(_tree, GCHandleType.Pinned);

            for (int i = 0; i < 10; i++)
            {
                for (int j = 0; j < 256; j++)
                {
                    // Int32.MaxValue marks an empty slot; SpHuffDecoder keeps reading bits while
                    // its lookup returns this value.
                    _tree[i, j] = Int32.MaxValue;
                }
            }

            _tree[3, 6] = 0;
            _tree[3, 7] = 1;
            _tree[3, 4] = 255;

            _tree[4, 3] = 2;
            _tree[4, 1] = 3;
            _tree[4, 5] = 4;
            _tree[4, 11] = 5;
            _tree[4, 2] = 254;
            _tree[4, 6] = 253;
            _tree[4, 4] = 252;

            _tree[5, 15] = 6;
            _tree[5, 0] = 251;
            _tree[5, 20] = 250;

            _tree[6, 3] = 7;
            _tree[6, 43] = 8;
            // SpHuffDecoder treats a result of 128 as an escape: the next 8 raw bits give the
            // output byte.
            _tree[6, 42] = 128;
            _tree[6, 28] = 249;

            _tree[7, 59] = 9;
            _tree[7, 4] = 248;
            _tree[7, 58] = 247;

            _tree[9, 21] = 11;
            _tree[8, 11] = 10;
            _tree[9, 20] = 246;
        }

        /// <summary>
        /// There is no bounds check, so length must be 0–9 and value 0–255, or an
        /// IndexOutOfRangeException is thrown.
        /// </summary>
        public int GetValue(int length, int value) {
            return _tree[length, value];
        }

        public int[,] GetTree() {
            return _tree;
        }

        public void Dispose() {
            h.Free();
        }
    }
}
