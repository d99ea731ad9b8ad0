/*
 * Packs a serial number made of a year, a month and a running number into one uint, Value, and
 * turns it back into its parts or into text. Year, Month and Number each read and write their own
 * field of Value through Bit. The two constructors, Set and Parse all apply the same range checks
 * before writing. Implicit conversions let the struct stand in for a raw int or uint. ToString
 * formats through a pattern of YYYY, YY, MM and N placeholders.
 */
namespace Selmetra.Thermography.IRAccess.Utilities
{
    using System;
    using System.Text;
    using System.Text.RegularExpressions;

    /// <summary>Facilitates Encoding and Decoding Serial number based on rules specific to the Mirage family
    /// </summary>    
    public struct EncodedSerialNumber_MIR
    {
        /// <summary>
        /// Value is the only state. The raw constructor and the implicit conversions store it
        /// without any range check.
        /// </summary>
        public uint Value;

        public EncodedSerialNumber_MIR(uint rawSerialNumber)
        {
            Value = rawSerialNumber;
        }

        public EncodedSerialNumber_MIR(int year, int month, int number)
        {
            if (year < 2013)
            {
                throw new ArgumentOutOfRangeException("year cannot be lower than 2013");
            }

            if (month < 1 || month > 12)
            {
                throw new ArgumentOutOfRangeException("month cannot be outside of 1 through 12");
            }

            if (number < 0 || number > 65535)
            {
                throw new ArgumentOutOfRangeException("number cannot be outside of 0 through 65535");
            }

            Value = 0;
            Set(year, month, number);
        }

        public int Month
        {
            get
            {
                // The Bit arguments place Month at offset 16 with width 4, Year at offset 20 with
                // width 12 and Number at offset 0 with width 16.
                return (int)Bit.Get(Value, 16, 4);
            }

            set
            {
                // This setter accepts 0 through 12, while Set and the constructor require 1
                // through 12.
                if (value < 0 || value > 12)
                {
                    throw new ArgumentOutOfRangeException("month cannot be outside of 0 through 12");
                }

                uint v = Value;
                Value = Bit.SetInt32(v, 16, 4, (uint)value);
            }
        }

        public int Year
        {
            get
            {
                return (int)Bit.Get(Value, 20, 12);
            }

            set
            {
                // Only a lower bound is checked here.
                if (value < 2013)
                {
                    throw new ArgumentOutOfRangeException("year cannot be lower than 2013");
                }
                uint v = Value;
                Value = Bit.SetInt32(v, 20, 12, (uint)value);
            }
        }

        public int Number
        {
            get
            {
                return (int)Bit.Get(Value, 0, 16);
            }

            set
            {
                if (value < 0 || value > 65535)
                {
                    throw new ArgumentOutOfRangeException("number cannot be outside of 0 through 65535");
                }

                uint v = Value;
                Value = Bit.SetInt32(v, 0, 16, (uint)value);
            }
        }

        public static EncodedSerialNumber_MIR Parse(string serialString)
        {
            // The pattern is two year digits, two month digits, then one or more digits of number,
            // with an optional prefix of '.' characters and a '-'. For example, "15031234" gives
            // year 2015, month 3 and number 1234.
            var regEx = new Regex(@"^(\.*-)?(\d\d)(\d\d)(\d+)$",
                                  RegexOptions.IgnoreCase);
            Match match = regEx.Match(serialString);

            if (match.Success == false)
            {
                throw new ArgumentException("serial string not in valid format");
            }

            var groupings = match.Groups;
            // The two-digit year is read as 20YY, so a string starting "12" gives 2012 and the
            // constructor throws.
            var year = 2000 + int.Parse(groupings[2].Captures[0].Value);
            var month = int.Parse(groupings[3].Captures[0].Value);
            // A number above 65535, such as the 123456 from "1503123456", makes the constructor
            // throw ArgumentOutOfRangeException. A digit run too long for an int makes int.Parse
            // throw OverflowException.
            var number = int.Parse(groupings[4].Captures[0].Value);
            return new EncodedSerialNumber_MIR(year, month, number);
        }

        public static implicit operator EncodedSerialNumber_MIR(int rawSerial)
        {
            // Casts without a range check, so a negative int keeps its bit pattern in an unchecked
            // context.
            return new EncodedSerialNumber_MIR((uint)rawSerial);
        }

        public static implicit operator EncodedSerialNumber_MIR(uint rawSerial)
        {
            return new EncodedSerialNumber_MIR(rawSerial);
        }

        public static implicit operator uint(EncodedSerialNumber_MIR serial)
        {
            return serial.Value;
        }

        public static implicit operator int(EncodedSerialNumber_MIR serial)
        {
            return (int)serial.Value;
        }

        /// <summary>
        /// All three checks run before anything is written, so a call that throws leaves Value
        /// unchanged. The fields are built in a local that starts at zero, so no bits of the old
        /// Value survive.
        /// </summary>
        public void Set(int year, int month, int number)
        {
            if (year < 2013)
            {
                throw new ArgumentOutOfRangeException("year cannot be lower than 2013");
            }

            if (month < 1 || month > 12)
            {
                throw new ArgumentOutOfRangeException("month cannot be outside of 1 through 12");
            }

            if (number < 0 || number > 65535)
            {
                throw new ArgumentOutOfRangeException("number cannot be outside of 0 through 65535");
            }

            uint t = 0;
            t = Bit.SetInt32(t, 20, 12, (uint)year);
            t = Bit.SetInt32(t, 16, 4, (uint)month);
            t = Bit.SetInt32(t, 0, 16, (uint)number);
            Value = t;
        }

        public override string ToString()
        {
            // The default form gives 2015, 3, 42 as "15030042".
            return ToString("YYMMNNNN");
        }

        public string ToString(string format)
        {
            string result = format;
            // YYYY is replaced before YY. In the other order, a four-letter year pattern would
            // turn into two two-digit years.
            result = result.Replace("YYYY", Year.ToString("d4"));
            result = result.Replace("YY", (Year % 100).ToString("d2"));
            result = result.Replace("MM", Month.ToString("d2"));
            // Only the first run of 'N' characters is replaced, and its length sets the minimum
            // digit count. For example, "YYYY-MM-NNNNN" with 2015, 3, 42 gives "2015-03-00042".
            // The "d" format pads but never truncates, so 65535 under "NNNN" prints all five
            // digits. An 'N' in the format's literal text ahead of the placeholder is found first.
            int k = result.IndexOf('N');
            if (k >= 0)
            {
                int l = 0;
                while (k + l < result.Length && result[k + l] == 'N')
                {
                    l++;
                }

                result = result.Substring(0, k) + Number.ToString("d" + l.ToString()) + result.Substring(k + l);
            }

            return result;
        }

        /// <summary>
        /// Builds and formats each combination of years 2013 through 2019, months 1 through 12 and
        /// numbers 0 to 50000 in steps of 10000, 504 in all. It returns false if any of them
        /// throws.
        /// </summary>
        public static bool Test()
        {
            StringBuilder buffer = new StringBuilder();
            bool success = true;
            for (var y = 2013; y < 2020; y++)
            {
                for (var m = 1; m < 13; m++)
                {
                    for (var n = 0; n < 60000; n += 10000)
                    {
                        try
                        {
                            var emsn = new EncodedSerialNumber_MIR(y, m, n);
                            var s = emsn.ToString();
                        }
                        catch (Exception e)
                        {
                            buffer.Append("Encountered error '" + e.Message + " while creating EncodedSerialNumber_MIR(" + y.ToString() + "," + m.ToString() + "," + n.ToString() + ")");
                            buffer.AppendLine();
                            success = false;
                        }
                    }
                }
            }

            return success;
        }
    }
}
