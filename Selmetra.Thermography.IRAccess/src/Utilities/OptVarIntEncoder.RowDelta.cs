namespace Selmetra.Thermography.IRAccess.Utilities
{
    public partial class OptVarIntEncoder
    {
        private partial class RowDelta
        {
            /// <summary>
            /// Row-delta encoding of the chunk's little-endian 16-bit pixels: the first pixel of each
            /// row as it is, every other pixel as the difference to its left neighbour (the inverse
            /// of OptVarIntDecoder.RowDeltaDecodeData).
            /// </summary>
            private void DiffEncode()
            {
                int count = _inData.Length / 2;
                short[] outData = new short[count];
                ushort previous = 0;
                for (int i = 0; i < count; i++)
                {
                    ushort value = (ushort)(_inData[2 * i] | (_inData[2 * i + 1] << 8));
                    outData[i] = (i % _width == 0) ? (short)value : (short)(ushort)(value - previous);
                    previous = value;
                }
                _outData = outData;
            }
        }
    }
}
