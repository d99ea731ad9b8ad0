/*
 * Packs a serial number made of a four-digit year, a month and a per-month sequence number into
 * one 32-bit value, following the bit map below. Field reads and writes go through Bit.Get and
 * Bit.SetInt32 by offset and width. The constructor and Set require a year of 2013 or later, a
 * month of 1-12 and a number of 0-65535, then build Value from zero, while each property setter
 * rewrites one field of the existing Value. Parse turns a digit string into these fields,
 * ToString(format) renders them through a pattern, and Test builds and formats a grid of sample
 * values.
 */
using System;
using System.Text.RegularExpressions;

namespace Selmetra.Thermography.SmartView.GeminiPlugIn
{

    // Bit mapping for the MIR serial numbers:
    // Bits 31-20  Year
    // Bits 19-16  Month
    // Bits 15-0 Incremental Serial Nr 

    public struct EncodedSerialNumber_MIR
	{
		public uint Value;
		public EncodedSerialNumber_MIR(uint rawSerialNumber) { Value = rawSerialNumber; }
		public EncodedSerialNumber_MIR(int year, int month, int number)
		{
			if (year < 2013) { throw new System.ArgumentOutOfRangeException("year cannot be lower than 2013"); }
			if (month < 1 || month > 12) { throw new System.ArgumentOutOfRangeException("month cannot be outside of 1 through 12"); }
			if (number < 0 || number > 0xFFFF) { throw new System.ArgumentOutOfRangeException("number cannot be outside of 0 through 65535"); }

			// A struct constructor has to assign every field before it may call an instance method
			// such as Set, so Value is zeroed first and then overwritten by Set.
			Value = 0;

			Set(year, month, number);
		}

		public int Month
		{
			// Offset 16 and width 4 match the month bits 19-16 in the map above.
			get { return (int)Bit.Get(Value, 16, 4); }
			set
			{
				// This setter accepts 0, while Set and the constructor require 1-12.
				if (value < 0 || value > 12) { throw new System.ArgumentOutOfRangeException("month cannot be outside of 0 through 12"); }
				uint tempValue = Value;
				Value = Bit.SetInt32(tempValue, 16, 4, (uint)value);
			}
		}

		public int Year
		{
			// The year is kept whole rather than as an offset, so 2014 is stored as 2014 and the
			// 12-bit field reaches up to 4095.
			get { return (int)Bit.Get(Value, 20, 12); }
			set
			{
				if (value < 2013) { throw new System.ArgumentOutOfRangeException("year cannot be lower than 2013"); }
				uint tempValue = Value;
				Value = Bit.SetInt32(tempValue, 20, 12, (uint)value);
			}
		}

		public int Number
		{
			get { return (int)Bit.Get(Value, 0, 16); }
			set
			{
				if (value < 0 || value > 65535) { throw new System.ArgumentOutOfRangeException("number cannot be outside of 0 through 65535"); }
				uint tempValue = Value;
				Value = Bit.SetInt32(tempValue, 0, 16, (uint)value);
			}
		}

		public static EncodedSerialNumber_MIR Parse(string serialString)
		{
			// Same pattern as EncodedSerialNumber.Parse: an optional prefix ending in a hyphen,
			// two year digits, two month digits, and the rest as the number.
			Regex serialParser = new System.Text.RegularExpressions.Regex(@"^(.*-)?(\d\d)(\d\d)(\d+)$", RegexOptions.IgnoreCase);
			Match match = serialParser.Match(serialString);
			if (!match.Success)
			{
				throw new ArgumentException("serial string not in valid format");
			}
			GroupCollection gs = match.Groups;
			int year = int.Parse(gs[2].Captures[0].Value);
			// Two digits always give a value below 100, so the year always becomes 20xx:
			// "14030042" becomes 2014, 3, 42, while a string starting "12" gives 2012 and the
			// constructor throws.
			if (year < 100) { year += 2000; }
			int month = int.Parse(gs[3].Captures[0].Value);
			int number = int.Parse(gs[4].Captures[0].Value);
			return new EncodedSerialNumber_MIR(year, month, number);
		}

		/// <summary>
		/// No validation is done: raw bits pass straight through, and a Value whose year bits hold
		/// 2048 or more converts to a negative int.
		/// </summary>
		public static implicit operator EncodedSerialNumber_MIR(int rawSerial) { return new EncodedSerialNumber_MIR((uint)rawSerial); }
		public static implicit operator EncodedSerialNumber_MIR(uint rawSerial) { return new EncodedSerialNumber_MIR(rawSerial); }
		public static implicit operator uint(EncodedSerialNumber_MIR serial) { return serial.Value; }
		public static implicit operator int(EncodedSerialNumber_MIR serial) { return (int)serial.Value; }

		public void Set(int year, int month, int number)
        {
            //year			uint32_t			It encodes the manufacturing year as 4-digit number.
            //						This also impose the limitation for MIR manufacturing year starting from 2013.
            //						eg: value 2014 indicates that the MIR is manufactured in year 2014.
            //
            //month			uint32_t			It encodes the manufacturing month.
            //						eg: value 1-12 indicates that the MIR is manufactured in Jan. to Dec.
            //
            //number		uint32_t			It encodes the incremental serial number for that specific month.
            //						It's support up to 65535 unit per month.

            if (year < 2013) { throw new System.ArgumentOutOfRangeException("year cannot be lower than 2013"); }

			if (month < 1 || month > 12) { throw new System.ArgumentOutOfRangeException("month cannot be outside of 1 through 12"); }

			if (number < 0 || number > 65535) 
			{ 
				throw new System.ArgumentOutOfRangeException("number cannot be outside of 0 through 65535"); 
			}

			// Value is built in a local and assigned once at the end; with the map above, 2014, 3,
			// 42 pack to 0x7DE3002A.
			uint tempValue = 0;
			tempValue = Bit.SetInt32(tempValue, 20, 12, (uint)year);
			tempValue = Bit.SetInt32(tempValue, 16, 4,  (uint)month);
			tempValue = Bit.SetInt32(tempValue, 0,  16, (uint)number);

			Value = tempValue;
		}

		public override string ToString() { return ToString("YYMMNNNN"); }
		public string ToString(string format)
		{
            string tempResult = format;
			// YYYY is replaced before YY so it is not consumed as two YY tokens; unlike
			// EncodedSerialNumber, this format has no revision token.
			tempResult = tempResult.Replace("YYYY", Year.ToString("d4"));
			tempResult = tempResult.Replace("YY", (Year % 100).ToString("d2"));
			tempResult = tempResult.Replace("MM", Month.ToString("d2"));
			// The default "YYMMNNNN" with 2014, 3, 42 gives "14030042"; a number above 9999 widens
			// past four digits, so 65535 gives "140365535".
			int numberPosition = tempResult.IndexOf('N');
			if (numberPosition >= 0)
			{
				int numberLength = 0;
				while ((numberPosition + numberLength < tempResult.Length) && tempResult[numberPosition + numberLength] == 'N') { ++numberLength; }
				tempResult = tempResult.Substring(0, numberPosition) + Number.ToString("d" + numberLength.ToString()) + tempResult.Substring(numberPosition + numberLength);
			}
			return tempResult;
		}

		public static Boolean Test()
		{
			System.Text.StringBuilder result = new System.Text.StringBuilder();
			bool success = true;
			// Covers years 2013-2019, every month, and numbers 0 to 50000 in steps of 10000, 504
			// cases in all; success becomes false if any construction or formatting throws.
			for (int year = 2013; year < 2020; ++year)
			{
				for (int month = 1; month < 13; ++month)
				{
					for (int number = 0; number < 60000; number += 10000)
					{
						try
						{
							EncodedSerialNumber_MIR sn = new EncodedSerialNumber_MIR(year, month, number);
							string s = sn.ToString();
						}
						catch (Exception ex)
						{
							result.Append("Encountered error '" + ex.Message + " while creating EncodedSerialNumber_MIR(" + year + "," + month + "," + number + ")");
							result.AppendLine();
							success = false;
						}
					}
				}
			}
			return success;
		}

	}
}
