using System;

namespace Selmetra.Thermography.IRAccess.Utilities
{
    /// <summary>
    /// Wrapper to all bit operations. (Set, Get)
    /// Named "Bit" because "Bits" is a frequenty used token.
    /// 
    /// Examples "1":
    /// 1.1. Assume a Integer you have as 32 bit value and you want to check if a particular 
    /// 20th bit (assume bit numbers are 0 to 31 bits) is set or not. For this you need to "AND"(&) 
    /// the 32 bit value with a 32 bit with only 21st bit is set.
    /// 
    /// ulong val=1234567;
    /// 
    /// if((val & (01<<20))==0)
    ///  System.Console.WriteLine("Bit not set");
    /// else
    ///  System.Console.WriteLine("Bit set");
    /// 
    /// If you are using .Net and want to manipulate things with bit array or unsigned integer (uint) or
    /// long integer (long) etc you must do "SORT OF" the above example.
    /// ========================
    /// Examples "2":
    /// You can work with bit wise operations if the underlying is an (unsigned) integer. So let's
    /// start with an int. For visual aid I'll use the hexadecimal representation for the explanation.
    /// So lets say you had 0xAA as integer with the value 170.
    /// 
    /// To set the 0x08 bit we first define a mask:
    /// 
    /// int mask = 0x08;
    /// now we take our original value and perform a binary OR with the mask:
    /// 
    /// value = value | mask;
    /// // the above can be abbreviated to:
    /// value |= mask;
    /// Now let's clear the 0x80 bit, we do the same thing again, first we create our mask, this time 
    /// we need to clear the bit, as per the bitwise rules, in order to do so, the mask has to have a zero in the position 
    /// 0x80 and a one in all other bits. So we create:
    /// 
    /// mask = 0x7f; // all except 0x80
    /// // and perform a bitwise AND:
    /// 
    /// value &= mask;
    /// Ok, what's left is to check if a bit is set, so let's do this with the 0x80:
    /// 
    /// mask = 0x80;
    /// if((value & mask) == mask)
    ///     // bit is set!
    /// a side note: if you are trying to retrieve a value from a mask that has more than one bit positioned you need to 
    /// shift your retuned value right until you drop of any zero bits.  For Example:
    /// 
    ///  mask = 0xF0;
    ///  value = 0xBC;
    ///  result = value & mask;   Result = 0xB0 
    /// result = result >> 4;       = 0xB
    /// </summary>
    public static class Bit
    {
        /// <summary>Set bit status to bit field.</summary>
        /// <param name="value">Bit field to set (Target field)</param>
        /// <param name="bit">Bit to set</param>
        /// <param name="state">State to set.</param>
        /// <returns>specified value</returns>
        public static uint SetUInt32(ref uint value, uint bit, bool state)
        {
            // The value is reinterpreted through Int32, so bit 31 works without overflow. The ref
            // overload also updates the caller's variable.
            value = (uint)Bit.SetInt32((Int32)value, (Int32)bit, state);
            return value;
        }
        public static uint SetUInt32(uint value, uint bit, bool state)
        {
            return (uint)Bit.SetInt32((Int32)value, (Int32)bit, state);
        }

        /// <summary>Set bit status to bit field.</summary>
        /// <param name="value">Bit field to set (Target field)</param>
        /// <param name="bit">Bit to set</param>
        /// <param name="state">State to set.</param>
        /// <returns>specified value</returns>
        public static Int32 SetInt32(Int32 value, Int32 bit, bool state)
        {
            // C# masks an int shift count to 5 bits, so bit 32 acts like bit 0.
            Int32 mask = 1 << bit;
            Int32 removeMask = ~mask;
            value &= removeMask;
            if (state) 
            {  
                // set bit true
                value |= mask;
            }
            return value;
        }

        /// <summary>Set bit status to bit field.</summary>
        /// <param name="value">Bit field to set (Target field)</param>
        /// <param name="startBit">starting Bit to set</param>
        /// <param name="len">bit len to set to the state.</param>
        /// <param name="state">State to set.</param>
        /// <returns>specified value</returns>
        public static UInt32 SetInt32(UInt32 value, UInt32 startBit, UInt32 len, UInt32 state)
        {
            UInt32 mask = 0; 
            for (int i = 0; i < len; i++ )
            {
                mask = mask << 1 | 1;
            }
            mask = ((UInt32)mask << (Int32)startBit);
            state = ((UInt32)state << (Int32)startBit);
            UInt32 removeMask = ~mask;
            value &= removeMask;
            if (state != 0)
            {
                // set bit true
                value |= state;
            }
            return value;
        }

        /// <summary>Set bit status to bit field.</summary>
        /// <param name="value">Bit field to set (Target field)</param>
        /// <param name="bit">Bit to set</param>
        /// <param name="state">State to set.</param>
        /// <returns>specified value</returns>
        public static Int16 SetInt16(Int16 value, Int32 bit, bool state)
        {
            // Bits 15 and above shift out of the Int16 after the cast, so those bits are lost.
            Int16 mask = (Int16)(1 << bit);
            Int16 removeMask = (Int16)~mask;
            value &= removeMask;
            if (state)
            {
                // set bit true
                value |= mask;
            }
            return value;
        }

        /// <summary>Get bit state from bit field.</summary>
        /// <param name="value">Bit field</param>
        /// <param name="bit">Bit to get</param>
        /// <returns>True if the "bit" is 1</returns>
        public static bool Get(Int32 value, Int32 bit)
        {
            return (value & 1 << bit) != 0;
        }

        /// <summary>Get bit state from bit field.</summary>
        /// <param name="value">Bit field</param>
        /// <param name="bit">Bit to get</param>
        /// <returns>True if the "bit" is 1</returns>
        public static bool Get(UInt32 value, UInt32 bit)
        {
            return Get((Int32)value, (Int32)bit);
        }

        /// <summary>Get bit state from bit field.</summary>
        /// <param name="value">Bit field</param>
        /// <param name="startBit">bit position to get from</param>
        /// <param name="len">bit length to get</param>
        /// <returns>the specified bit field</returns>
        public static UInt32 Get(UInt32 value, UInt32 startBit, UInt32 len)
        {
            UInt32 mask = 0; 
            for (int i = 0; i < len; i++ )
            {
                mask = mask << 1 | 1;
            }
            for(int i = 0; i < startBit; i++ ) 
            {
                value >>= 1;
            }
            value &= mask;
            return value;
        }

        /// <summary>
        /// Calculates the number of bits set in a 32 bit integer
        /// </summary>
        /// <param name="value">The integer in which the bits need to be counted</param>
        /// <returns>The number of bits set</returns>
        public static Int32 GetBitcount(uint value)
        {
            Int32 count = 0;
            while (value != 0)
            {
                // The loop stops once the remaining high bits are zero, so it runs at most 32
                // times.
                if (1 == (value & 1))
                {
                    count++;
                }
                // shift to the right always.  When we end up with 0 we will be done.
                value >>= 1;
            }
            return count;
        }
    }
}
