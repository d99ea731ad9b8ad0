/*
 * Static helpers that read or overwrite single bits and runs of bits inside 16-bit and 32-bit
 * integers, clearing the target bits first and then setting them. The unsigned overloads
 * reinterpret through int casts.
 */
namespace Selmetra.Thermography.SmartView.GeminiPlugIn
{
	public static class Bit
	{
		public static uint SetUInt32(uint value, uint bit, bool state)
		{
			return (uint)SetInt32((int)value, (int)bit, state);
		}


		public static int SetInt32(int value, int bit, bool state)
		{
			int bitflag = 1 << bit;
			int mask = ~bitflag;

			value &= mask;

			if (state)
			{
				value |= bitflag;
			}

			return value;
		}


		/// <summary>
		/// The mask loop starts at 1 and runs len times, so it covers len+1 bits; e.g. value 0xFF,
		/// startBit 4, len 1, state 2 gives mask 0x30, clears to 0xCF, then ORs 0x20 for 0xEF.
		/// </summary>
		public static uint SetInt32(uint value, uint startBit, uint len, uint state)
		{
			uint mask = 1;
			for (int i = 0; i < len; i++)
			{
				mask = (mask << 1) | 0x01; // Create mask
			}
			mask = mask << (int)startBit;

			state = state << (int)startBit;

			uint inverseMask = ~mask;

			value &= inverseMask;

			if (state != 0)
			{
				value |= state;
			}
			return value;
		}


		public static short SetInt16(short value, int bit, bool state)
		{
			short bitflag = (short)(1 << ((short)bit));
			short mask = (short)~bitflag;

			value = (short)(value & mask);

			if (state)
			{
				value = (short)(value | bitflag);
			}

			return value;
		}


		public static bool Get(int value, int bit)
		{
			return (value & (1 << bit)) != 0;
		}


		public static bool Get(uint value, uint bit)
		{
			return Get((int)value, (int)bit);
		}


		/// <summary>
		/// Uses the same len+1-bit mask as the setter; e.g. value 0xEF, startBit 4, len 1 shifts to
		/// 0x0E and masks with 0b11 to return 2.
		/// </summary>
		public static uint Get(uint value, uint startBit, uint len)
		{
			uint mask = 1;
			for (int i = 0; i < len; i++)
			{
				mask = (mask << 1) | 0x01; // Create mask
			}
			for (int i = 0; i < startBit; i++)
			{
				value = value >> 1;
			}

			value = value & mask;
			return value;
		}
	}

}
