/*
 * Builds name-based version 3 UUIDs. StartContinueGeneration hashes a fixed 16-byte namespace
 * followed by caller data with MD5, and it can be called repeatedly to append more data.
 * StopGenerationGetUUID finishes the hash, reads the digest as big-endian UUID fields, stamps
 * version 3 and the variant bits, and builds a Guid. The same data therefore always gives the same
 * UUID. Both calls return 0 on success and 87 on rejected input or order.
 */
using System;
using System.Security;
using System.Runtime.ExceptionServices;
using System.Runtime.InteropServices;

namespace Selmetra.Thermography.LibSupport1
{
	internal class UUIDGenerator : IDisposable
	{
        /// <summary>
        /// Sixteen bytes, the same as MD5_DIGEST_LENGTH_BYTES.
        /// </summary>
        public const uint UUID_LENGTH_BYTES = 16u;

        private readonly MD5Generator m_md5;

        public UUIDGenerator()
        {
            m_md5 = new MD5Generator();
        }

        // Feeds length bytes at data into a name-based (MD5, version 3) UUID, starting it with the
        // namespace when it is not yet generating; 87 for a missing block or an unknown length.
        public unsafe int StartContinueGeneration(void* data, uint length)
        {
            if (data == null || length == UInt32.MaxValue)
                return 87;
            // The namespace bytes go in only when a generation starts, so later calls extend the
            // same hash with the namespace always first.
            if (!m_md5.IsGenerating())
            {
                m_md5.Init();
                fixed (byte* ns = OID_NS_GUID)
                    m_md5.Update(ns, UUID_LENGTH_BYTES);
            }
            m_md5.Update((byte*)data, length);
            return 0;
        }

        public unsafe int StopGenerationGetUUID(ref Guid uuid)
        {
            // Returns 87 when no generation has been started, and no digest is produced.
            if (!m_md5.IsGenerating())
                return 87;
            // The digest exists on the stack only for this call, and Final writes it here.
            byte* digest = stackalloc byte[(int)MD5Generator.MD5_DIGEST_LENGTH_BYTES];
            m_md5.Final(digest);
            UUID_LAYOUT layout = Import(digest);
            SetVersionInfo(ref layout, 3);
            // This Guid constructor takes field values rather than raw bytes, so the string form
            // shows the digest bytes in order, with the version nibble in the third group.
            uuid = new Guid(layout.time_low, layout.time_mid, layout.time_hi_and_version, layout.clock_seq_hi_and_reserved, layout.clock_seq_low,
                layout.mac_address_b0, layout.mac_address_b1, layout.mac_address_b2, layout.mac_address_b3, layout.mac_address_b4, layout.mac_address_b5);
            return 0;
        }

        #region "Method 'IsGenerating'"

        [return: MarshalAs(UnmanagedType.U1)]
        public bool IsGenerating()
        {
            return m_md5.IsGenerating();
        }

		#endregion

		#region "Method 'Reset'"

		/// <summary>
		/// Zeroes the MD5 context through MD5Generator.Reset.
		/// </summary>
		public void Reset()
		{
			m_md5.Reset();
		}

        #endregion

		#region IDisposable Members

		/// <summary>
		/// Disposes the MD5Generator this instance created.
		/// </summary>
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
					((IDisposable)m_md5).Dispose();
				}
			}
		}

		public void Dispose()
		{
			Dispose(true);
			GC.SuppressFinalize(this);
		}

		#endregion


        /// <summary>
        /// The field order mirrors the 16 bytes: 4 + 2 + 2 + 1 + 1 + 6.
        /// </summary>
        private struct UUID_LAYOUT
        {
            public uint time_low;
            public ushort time_mid;
            public ushort time_hi_and_version;
            public byte clock_seq_hi_and_reserved;
            public byte clock_seq_low;
            public byte mac_address_b0;
            public byte mac_address_b1;
            public byte mac_address_b2;
            public byte mac_address_b3;
            public byte mac_address_b4;
            public byte mac_address_b5;
        }

        #region "Method 'Import'"
		/// <summary>
		/// Reads bytes 0–3, 4–5 and 6–7 big-endian into time_low, time_mid and time_hi_and_version,
		/// then copies bytes 8–15 one by one. For example, bytes 01 02 03 04 give time_low
		/// 0x01020304.
		/// </summary>
		private static unsafe UUIDGenerator.UUID_LAYOUT Import(byte* uuidBuffer)
        {
            unsafe
            {
                uint l0 = (uint)(*uuidBuffer);
                byte* num = (byte*)((IntPtr)uuidBuffer) + 1;
                uint l = l0 << 8 | (uint)(*num);
                byte* num2 = (byte*)((IntPtr)num) + 1;
                uint l2 = l << 8 | (uint)(*num2);
                byte* num3 = (byte*)((IntPtr)num2) + 1;
                uint l3 = l2 << 8 | (uint)(*num3);
                byte* num4 = (byte*)((IntPtr)num3) + 1;
                return new UUIDGenerator.UUID_LAYOUT
				{
					time_low = l3,
					time_mid = ((ushort)(((uint)(*num4) << 8 | (uint)(*(byte*)((IntPtr)num4 + 1))))),
					time_hi_and_version = ((ushort)((uint)(*(byte*)((IntPtr)num4 + 2)) << 8 | (uint)(*(byte*)((IntPtr)num4 + 3)))),
					clock_seq_hi_and_reserved = *(byte*)((IntPtr)num4 + 4),
					clock_seq_low = *(byte*)((IntPtr)num4 + 5),
					mac_address_b0 = *(byte*)((IntPtr)num4 + 6),
					mac_address_b1 = *(byte*)((IntPtr)num4 + 7),
					mac_address_b2 = *(byte*)((IntPtr)num4 + 8),
					mac_address_b3 = *(byte*)((IntPtr)num4 + 9),
					mac_address_b4 = *(byte*)((IntPtr)num4 + 10),
					mac_address_b5 = *(byte*)((IntPtr)num4 + 11)
				};
            }
        }
        #endregion

        #region "Method 'Export'"
		/// <summary>
		/// Inverse of Import. The multi-byte fields are written most significant byte first at
		/// offsets 0–7 and the single bytes at 8–15, so exporting an imported layout reproduces the
		/// original 16 bytes.
		/// </summary>
		private static unsafe void Export(UUIDGenerator.UUID_LAYOUT uuidLayout, byte* uuidBuffer)
        {
            unsafe
            {
                *((sbyte*)((IntPtr)uuidBuffer + 3)) = unchecked((sbyte)(byte)uuidLayout.time_low);
                *((sbyte*)((IntPtr)uuidBuffer + 2)) = unchecked((sbyte)(byte)(uuidLayout.time_low >> 8));
                *((sbyte*)((IntPtr)uuidBuffer + 1)) = unchecked((sbyte)(byte)(uuidLayout.time_low >> 16));
                *((sbyte*)uuidBuffer) = unchecked((sbyte)(byte)(uuidLayout.time_low >> 24 & 255u));
                *((sbyte*)((IntPtr)uuidBuffer + 5)) = unchecked((sbyte)(uuidLayout.time_mid & 255));
                *((sbyte*)((IntPtr)uuidBuffer + 4)) = unchecked((sbyte)(uuidLayout.time_mid >> 8));
                *((sbyte*)((IntPtr)uuidBuffer + 7)) = unchecked((sbyte)(uuidLayout.time_hi_and_version & 255));
                *((sbyte*)((IntPtr)uuidBuffer + 6)) = unchecked((sbyte)(uuidLayout.time_hi_and_version >> 8));
                *((byte*)((IntPtr)uuidBuffer + 8)) = uuidLayout.clock_seq_hi_and_reserved;
                *((byte*)((IntPtr)uuidBuffer + 9)) = uuidLayout.clock_seq_low;
                *((byte*)((IntPtr)uuidBuffer + 10)) = uuidLayout.mac_address_b0;
                *((byte*)((IntPtr)uuidBuffer + 11)) = uuidLayout.mac_address_b1;
                *((byte*)((IntPtr)uuidBuffer + 12)) = uuidLayout.mac_address_b2;
                *((byte*)((IntPtr)uuidBuffer + 13)) = uuidLayout.mac_address_b3;
                *((byte*)((IntPtr)uuidBuffer + 14)) = uuidLayout.mac_address_b4;
                *((byte*)((IntPtr)uuidBuffer + 15)) = uuidLayout.mac_address_b5;
            }
        }
        #endregion

        #region "Class variable 'OID_NS_GUID'"

        private static byte[] OID_NS_GUID;

        /// <summary>
        /// The namespace is hashed ahead of every generation's data, so changing any of these bytes
        /// changes every UUID produced.
        /// </summary>
        static UUIDGenerator()
        {
            byte[] nsGuid = new byte[16];
            nsGuid[0] = 107;
            nsGuid[1] = 167;
            nsGuid[2] = 184;
            nsGuid[3] = 18;
            nsGuid[4] = 157;
            nsGuid[5] = 173;
            nsGuid[6] = 17;
            nsGuid[7] = 209;
            nsGuid[8] = 128;
            nsGuid[9] = 180;
            nsGuid[11] = 192;
            nsGuid[12] = 79;
            nsGuid[13] = 212;
            nsGuid[14] = 48;
            nsGuid[15] = 200;
            OID_NS_GUID = nsGuid;
        }

        #endregion

        #region "Method 'SetVersionInfo'"
		/// <summary>
		/// Keeps the low 12 bits of time_hi_and_version and puts version in the top 4, so 0xABCD
		/// with version 3 becomes 0x3BCD. Keeps the low 6 bits of clock_seq_hi_and_reserved and
		/// sets the top two to binary 10, so 0xFF becomes 0xBF.
		/// </summary>
		private static void SetVersionInfo(ref UUIDGenerator.UUID_LAYOUT uuidLayout, uint version)
        {
            uuidLayout.time_hi_and_version = ((ushort)(uuidLayout.time_hi_and_version & 4095u | version << 12));
            uuidLayout.clock_seq_hi_and_reserved = ((byte)(uuidLayout.clock_seq_hi_and_reserved & 63u | 128u));
        }
        #endregion
    }
}
