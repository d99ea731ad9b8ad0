/*
 * Holds a key and a data string with their UTF-16 lengths. They are written or read as two
 * length-prefixed strings, key first. bigMode selects 4-byte length prefixes instead of 2-byte
 * ones and widens the length limits. SetKey and SetData check those limits through CanBeSerialized
 * before changing anything. The serializer only decides the byte order.
 */
using System.Runtime.InteropServices;
using Selmetra.Thermography.LibSupport1;

namespace Selmetra.Thermography.IS2
{
	internal struct StringPair
	{
		/// <summary>
		/// True selects 4-byte length prefixes and false selects 2-byte ones.
		/// </summary>
		private bool m_bigMode;

		private int m_KeyLen;

		private int m_DataLen;

		private string m_strKey;

		private string m_strData;

		public StringPair([MarshalAs(UnmanagedType.U1)] bool bigMode)
		{
			m_bigMode = bigMode;
			m_KeyLen = 0;
			m_DataLen = 0;
			m_strKey = null;
			m_strData = null;
		}

		/// <summary>
		/// Two empty strings take two 2-byte prefixes, or two 4-byte ones in bigMode.
		/// </summary>
		public int GetMinStorageSize()
		{
			int result;
			if (!m_bigMode)
			{
				result = 4;
			}
			else
			{
				result = 8;
			}
			return result;
		}

		/// <summary>
		/// Both prefixes plus 2 bytes per UTF-16 unit: a 3-unit key and 5-unit data without bigMode
		/// need 4 + 8 * 2 = 20 bytes.
		/// </summary>
		public int GetRequiredStorageSizeBytes()
		{
			int result;
			if (!m_bigMode)
			{
				result = 4;
			}
			else
			{
				result = 8;
			}
			int headerSize = result;
			return (m_DataLen + m_KeyLen) * 2 + headerSize;
		}

		public string GetKey()
		{
			string result;
			if (m_strKey == null)
			{
				result = string.Empty;
			}
			else
			{
				result = m_strKey;
			}
			return result;
		}

		public string GetData()
		{
			string result;
			if (m_strData == null)
			{
				result = string.Empty;
			}
			else
			{
				result = m_strData;
			}
			return result;
		}

		public int GetKeyLength()
		{
			return m_KeyLen;
		}

		public int GetDataLength()
		{
			return m_DataLen;
		}

		/// <summary>
		/// A buffer smaller than GetRequiredStorageSizeBytes is rejected with err 87 before
		/// anything is written. The data string starts right after the bytes the key took, and the
		/// sum of both counts is returned.
		/// </summary>
		public unsafe int SerializeIntoBuffer(DataSerializer dataSerializer, void* dataBuffer, int bufferSizeBytes, ref int err)
		{
			if (dataBuffer != null && dataSerializer != null && bufferSizeBytes >= GetRequiredStorageSizeBytes())
			{
				int lengthFieldSize;
				int keyBytes;
				int dataBytes;
				if (m_bigMode)
				{
					lengthFieldSize = 4;
				}
				else
				{
					lengthFieldSize = 2;
				}
				// One prefix width serves both the key and the data.
				byte bKeyByteLen = (byte)lengthFieldSize;
				keyBytes = Module1.WriteLengthPrefixedString(dataBuffer, bufferSizeBytes, m_strKey, bKeyByteLen, dataSerializer.IsLittleEndianSerializer(), false, ref err);
				if (keyBytes < 0)
				{
					return -1;
				}
				dataBytes = Module1.WriteLengthPrefixedString((byte*)dataBuffer + keyBytes, bufferSizeBytes - keyBytes, m_strData, bKeyByteLen, dataSerializer.IsLittleEndianSerializer(), false, ref err);
				if (dataBytes < 0)
				{
					return -1;
				}
				return dataBytes + keyBytes;
			}
			err = 87;
			return -1;
		}

		// Reads the key and then the data as SerializeIntoBuffer writes them; returns the bytes
		// read, or -1 with err set (13 for data that does not hold both strings).
		public unsafe int InitFromSerializedData(DataSerializer dataSerializer, void* dataBuffer, int bufferSizeBytes, ref int err)
		{
			if (dataBuffer == null || dataSerializer == null)
			{
				err = 87;
				return -1;
			}
			byte lengthFieldSize = (byte)(m_bigMode ? 4 : 2);
			bool lsbFirst = dataSerializer.IsLittleEndianSerializer();
			int keyLen = 0, dataLen = 0;
			string key = Module1.ReadLengthPrefixedString(dataBuffer, bufferSizeBytes, lengthFieldSize, lsbFirst, ref err, ref keyLen);
			// The bytes the key took: a 3-unit key in small mode is 2 + 6 = 8 bytes, which is
			// where the data string begins.
			int keyBytes = lengthFieldSize + 2 * keyLen;
			if (key == null || keyBytes > bufferSizeBytes)
			{
				if (err == 0) err = 13;
				return -1;
			}
			string data = Module1.ReadLengthPrefixedString((byte*)dataBuffer + keyBytes, bufferSizeBytes - keyBytes, lengthFieldSize, lsbFirst, ref err, ref dataLen);
			int dataBytes = lengthFieldSize + 2 * dataLen;
			if (data == null || keyBytes + dataBytes > bufferSizeBytes)
			{
				if (err == 0) err = 13;
				return -1;
			}
			// Fields change only after both strings are read, so a failure leaves the pair as it
			// was.
			m_strKey = key;
			m_KeyLen = keyLen;
			m_strData = data;
			m_DataLen = dataLen;
			err = 0;
			return keyBytes + dataBytes;
		}

		[return: MarshalAs(UnmanagedType.U1)]
		public bool CanAssignKey(string key)
		{
			// An empty or null key is always accepted, since it only shortens the total.
			if (key == null || key.Length == 0)
			{
				return true;
			}
			return CanBeSerialized(key.Length, m_DataLen);
		}

		[return: MarshalAs(UnmanagedType.U1)]
		public bool CanAssignData(string data)
		{
			if (data == null || data.Length == 0)
			{
				return true;
			}
			return CanBeSerialized(m_KeyLen, data.Length);
		}

		/// <summary>
		/// Returns 13 and keeps the old key when the new length would not serialize; a null key
		/// stores a length of 0.
		/// </summary>
		public int SetKey(string key)
		{
			int keyLength;
			if (key == null)
			{
				keyLength = 0;
			}
			else
			{
				keyLength = key.Length;
			}
			if (!CanBeSerialized(keyLength, m_DataLen))
			{
				return 13;
			}
			m_strKey = key;
			m_KeyLen = keyLength;
			return 0;
		}

		public int SetData(string data)
		{
			int dataLength;
			if (data == null)
			{
				dataLength = 0;
			}
			else
			{
				dataLength = data.Length;
			}
			if (!CanBeSerialized(m_KeyLen, dataLength))
			{
				return 13;
			}
			m_strData = data;
			m_DataLen = dataLength;
			return 0;
		}

		/// <summary>
		/// Small mode limits each length to 65535, the most a 2-byte prefix holds, and the uint
		/// casts also reject negatives. Big mode requires the total length, its doubled byte count
		/// and that count plus 4 to stay positive ints. A total of 0x40000000 doubles to a negative
		/// value and fails.
		/// </summary>
		[return: MarshalAs(UnmanagedType.U1)]
		private bool CanBeSerialized(int keyLen, int dataLen)
		{
			if (!m_bigMode)
			{
				if ((uint)keyLen <= 65535u)
				{
					int result;
					if ((uint)dataLen > 65535u)
					{
						result = 0;
					}
					else
					{
						result = 1;
					}
					return result != 0;
				}
				return false;
			}
			int totalLength = keyLen + dataLen;
			if (totalLength >= 0 && totalLength << 1 >= 0 && totalLength * 2 + 4 > 0)
			{
				return true;
			}
			return false;
		}
	}
}
