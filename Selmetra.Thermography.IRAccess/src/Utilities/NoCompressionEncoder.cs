namespace Selmetra.Thermography.IRAccess.Utilities
{
    public class NoCompressionEncoder
    {
        private const int NoCompressionHeaderSize = 1;

        /// <summary>
        /// Wraps the frame unchanged behind the single tag byte 0x03.
        /// </summary>
        public static byte[] EncodeData(byte[] inputData)
        {
            var encoded = new byte[NoCompressionHeaderSize + inputData.Length];
            encoded[0] = 0x03;
            System.Buffer.BlockCopy(inputData, 0, encoded, NoCompressionHeaderSize, inputData.Length);
            return encoded;
        }
    }
}
