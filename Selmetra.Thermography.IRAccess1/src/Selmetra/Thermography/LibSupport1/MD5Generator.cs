/*
 * Holds MD5 hashing state in a byte-array context owned by a ByteArrayHandle. Reset zeroes the
 * context through ZeroCtx, and Dispose releases the handle. UUIDGenerator drives the hash through
 * Init, Update, Final and IsGenerating.
 */
using ClrMarshal;
using System;
using System.Security;
using System.Runtime.InteropServices;
using System.Runtime.ExceptionServices;

namespace Selmetra.Thermography.LibSupport1
{
	internal partial class MD5Generator : IDisposable
	{
		private readonly ByteArrayHandle m_ctx;

		public void Reset()
		{
			ZeroCtx();
		}

		#region IDisposable Members

		[HandleProcessCorruptedStateExceptions]
		protected virtual void Dispose([MarshalAs(UnmanagedType.U1)] bool disposing)
		{
			if (disposing)
			{
				try
				{
				}
				finally
				{
					((IDisposable)m_ctx).Dispose();
				}
			}
		}

		public void Dispose()
		{
			Dispose(true);
			GC.SuppressFinalize(this);
		}

		#endregion


        private const uint MD5_CONTEXT_SIZE = 88u;

        private const uint MD5_MAJIC_STATE_0 = 1732584193u;

        private const uint MD5_MAJIC_STATE_1 = 4023233417u;

        private const uint MD5_MAJIC_STATE_2 = 2562383102u;

        private const uint MD5_MAJIC_STATE_3 = 271733878u;

        public const uint MD5_DIGEST_LENGTH_BYTES = 16u;

        private unsafe ref byte GetMD5CtxBuffer()
        {
            // Returns a reference to byte 24 of the context, so writes through it change m_ctx's
            // array in place. A null array throws NullReferenceException.
            return ref m_ctx.GetHandle()[24];
        }

        #region "Class variable 'PADDING'"

        private static byte[] PADDING;

        static MD5Generator()
        {
            // MD5 padding block of 64 bytes (one MD5 block): a single 1 bit (0x80) followed by
            // zeros.
            byte[] padding = new byte[64];
            padding[0] = 128;
            PADDING = padding;
        }

        #endregion

    }
}
