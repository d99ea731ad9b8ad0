/*
 * Packs a serial number made of year, month, revision and sequence number into one 32-bit value
 * and unpacks it again. Value holds the month in bits 28-31, years since 2000 in bits 23-27, the
 * revision in bits 15-22 and the number in bits 0-14. Each property setter masks out its own field
 * and ORs in the new bits, leaving the others untouched. Parse reads a digit string into year,
 * month and number, ToString(format) renders the fields through a pattern, and the implicit
 * operators convert to and from raw integers without validation.
 */
using System;
using System.Text.RegularExpressions;

namespace Selmetra.Thermography.SmartView.GeminiPlugIn
{
	public struct EncodedSerialNumber
	{
		public uint Value;
		public EncodedSerialNumber(uint rawSerialNumber) { Value = rawSerialNumber; }
		/// <summary>
		/// The revision stays 0 here. Example: 2006, 10, 5214 gives 10&lt;&lt;28 | 6&lt;&lt;23 |
		/// 5214 = 0xA300145E; months 8 and above set the top bit, so converting such a value to int
		/// gives a negative number.
		/// </summary>
		public EncodedSerialNumber(int year, int month, int number)
		{
			if (year > 2000) { year -= 2000; }
			if (year > 31) { throw new System.ArgumentOutOfRangeException("year cannot be higher than 2031 (or 31)"); }
			if (year < 0) { throw new System.ArgumentOutOfRangeException("year cannot be lower than 2000 (or 0)"); }
			if (month < 1 || month > 12) { throw new System.ArgumentOutOfRangeException("month cannot be outside of 1 through 12"); }
			if (number < 0 || number > 32767) { throw new System.ArgumentOutOfRangeException("number cannot be outside of 0 through 32767"); }

			Value = (uint)(month << 28 | year << 23 | number);
		}

		public int Month
		{
			get { return (int)((Value >> 28) & 0xF); }
			set
			{
				if (value < 0 || value > 15) { throw new System.ArgumentOutOfRangeException("month cannot be outside of 0 through 15"); }
				// This setter accepts 0 and 13-15, while the constructor accepts only 1-12.
				Value = (Value & 0x0FFFFFFF) | (uint)(value << 28);
			}
		}

		public int Year
		{
			// The five-bit field holds an offset, so the getter adds 2000 back and returns a year
			// from 2000 to 2031.
			get { return (int)((Value >> 23) & 0x1F) + 2000; }
			set
			{
				int temp = value;
				if (temp > 2000) { temp -= 2000; }
				if (temp > 31) { throw new System.ArgumentOutOfRangeException("year cannot be higher than 2031 (or 31)"); }
				if (temp < 0) { throw new System.ArgumentOutOfRangeException("year cannot be lower than 2000 (or 0)"); }
				// 0xF07FFFFF clears bits 23-27 before the new offset is ORed in.
				Value = (Value & 0xF07FFFFF) | (uint)(temp << 23);
			}
		}

		public int Revision
		{
			get { return (int)((Value >> 15) & 0xFF); }
			set
			{
				if (value < 0 || value > 255) { throw new System.ArgumentOutOfRangeException("revision cannot be outside of 0 through 255"); }
				// 0xFF807FFF clears bits 15-22; the revision shares no bits with the number, whose
				// field ends at bit 14.
				Value = (Value & 0xFF807FFF) | (uint)(value << 15);
			}
		}
		
		public int Number
		{
			get { return (int)(Value & 0x7FFF); }
			set
			{
				if (value < 0 || value > 0x7FFF) { throw new System.ArgumentOutOfRangeException("number cannot be outside of 0 through 32767"); }
				Value = (Value & 0xFFFF8000) | (uint)value;
			}
		}

		public static EncodedSerialNumber Parse(string serialString)
		{
			// An optional prefix up to the last hyphen is ignored; then two digits give the year,
			// two the month, and all remaining digits the number. "06105214" gives 2006, 10, 5214.
			// The revision is never read, so "0611030034" yields number 30034 with revision 0.
			// Non-matching text throws ArgumentException, and a number above 32767 throws in the
			// constructor.
			Regex serialParser = new System.Text.RegularExpressions.Regex(@"^(.*-)?(\d\d)(\d\d)(\d+)$", RegexOptions.IgnoreCase);
			Match match = serialParser.Match(serialString);
			if (!match.Success)
			{
				throw new ArgumentException("serial string not in valid format");
			}
			GroupCollection gs = match.Groups;
			int year = int.Parse(gs[2].Captures[0].Value);
			int month = int.Parse(gs[3].Captures[0].Value);
			int number = int.Parse(gs[4].Captures[0].Value);
			return new EncodedSerialNumber(year, month, number);
		}

		/// <summary>
		/// These conversions pass bits through as they are with no range checks; int and uint are
		/// reinterpreted, so 0xA300145E converts to a negative int.
		/// </summary>
		public static implicit operator EncodedSerialNumber(int rawSerial) { return new EncodedSerialNumber((uint)rawSerial); }
		public static implicit operator EncodedSerialNumber(uint rawSerial) { return new EncodedSerialNumber(rawSerial); }
		public static implicit operator uint(EncodedSerialNumber serial) { return serial.Value; }
		public static implicit operator int(EncodedSerialNumber serial) { return (int)serial.Value; }

		//YYMMNNNN -- for example, "06105214" would be year 2006, Month 10, number 5214
		// also, added revision inside, "YYMMRRNNNN", for example "0611030034", a year 2006, Month 11, revision 03, and number 34.
		//   for the case which with no revision, it will be the same as the last case, "YYMMRR0000" is a value 0.

		public void Set(int year, int month, int number) { Set(year, month, number, 0);}
		/// <summary>
		/// Unlike the constructor, this accepts months 0 and 13-15 and sets the revision; the whole
		/// Value is rebuilt, so no earlier bits survive.
		/// </summary>
		public void Set(int year, int month, int number, int revision)
		{
			if (year > 2000) { year -= 2000; }
			if (year > 31) { throw new System.ArgumentOutOfRangeException("year cannot be higher than 2031 (or 31)"); }
			if (year < 0) { throw new System.ArgumentOutOfRangeException("year cannot be lower than 2000 (or 0)"); }
			if (month < 0 || month > 15) { throw new System.ArgumentOutOfRangeException("month cannot be outside of 0 through 15"); }
			if (revision < 0 || revision > 255) { throw new System.ArgumentOutOfRangeException("revision cannot be outside of 0 through 255"); }
			if (number < 0 || number > 32767) { throw new System.ArgumentOutOfRangeException("number cannot be outside of 0 through 32767"); }
			Value = (uint)(month << 28 | year << 23 | revision << 15 | number);
		}

		public override string ToString() { return ToString("YYMMNNNN"); }
		/// <summary>
		/// Tokens are replaced longest first, YYYY before YY and RRR before RR before R, so a
		/// four-digit year token is not turned into two two-digit years.
		/// </summary>
		public string ToString(string format)
		{
			string tempResult = format;
			tempResult = tempResult.Replace("YYYY", Year.ToString("d4"));
			tempResult = tempResult.Replace("YY", (Year % 100).ToString("d2"));
			tempResult = tempResult.Replace("MM", Month.ToString("d2"));
			// Only the first run of N's is replaced, zero-padded to the run's length, and a wider
			// number is not truncated: "NNN" with 5214 gives "5214". The default "YYMMNNNN" for
			// 2006/10/5214 gives "06105214".
			int numberPosition = tempResult.IndexOf('N');
			if (numberPosition >= 0)
			{
				int numberLength = 0;
				while ((numberPosition + numberLength < tempResult.Length) && tempResult[numberPosition + numberLength] == 'N') { ++numberLength; }
				tempResult = tempResult.Substring(0, numberPosition) + Number.ToString("d" + numberLength.ToString()) + tempResult.Substring(numberPosition + numberLength);
			}

			// Revision tokens are replaced last, so any literal R left in the format, including in
			// surrounding text, becomes revision digits.
			tempResult = tempResult.Replace("RRR", Revision.ToString("d3"));
			tempResult = tempResult.Replace("RR", Revision.ToString("d2"));
			tempResult = tempResult.Replace("R", Revision.ToString("d1"));
			return tempResult;
		}
	}
}
