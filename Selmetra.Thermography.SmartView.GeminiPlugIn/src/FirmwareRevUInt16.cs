/*
 * Stores a three-part firmware revision major.middle.minor in one 16-bit value: major in bits
 * 12-15, middle in bits 8-11 and minor in bits 0-7. The constructors pack parts or parse "#.#.#"
 * text after range checks, and the properties unpack them. ToString renders the dotted form, and
 * CompareTo orders revisions by the packed value, which sorts by major, then middle, then minor.
 */
using System;

namespace Selmetra.Thermography.SmartView.GeminiPlugIn
{
    public struct FirmwareRevUInt16 : IComparable
    {
        private UInt16 revision;

        public FirmwareRevUInt16(UInt16 rev)
        {
            revision = rev;
        }

        public FirmwareRevUInt16(UInt16 major, UInt16 middle, UInt16 minor)
        {
            if (major > 15) { throw new ArgumentOutOfRangeException("major", major, "major rev must be between 0 and 15"); }
            if (middle > 15) { throw new ArgumentOutOfRangeException("middle", middle, "middle rev must be between 0 and 15"); }
            if (minor > 255) { throw new ArgumentOutOfRangeException("minor", minor, "minor rev must be between 0 and 255"); }
            // Example: 2, 3, 17 gives 0x2000 | 0x300 | 0x11 = 0x2311.
            revision = (UInt16)((major << 12) | (middle << 8) | minor);
        }

        public FirmwareRevUInt16(string text)
        {
            string[] splitText = text.Split('.');
            if (splitText.Length != 3) { throw new FormatException("firmware rev must be in #.#.# format (argument = '" + text + "')"); }
            // UInt16.Parse throws FormatException for non-numeric parts and OverflowException
            // above 65535 before the range checks run.
            UInt16 major = UInt16.Parse(splitText[0]);
            UInt16 middle = UInt16.Parse(splitText[1]);
            UInt16 minor = UInt16.Parse(splitText[2]);
            if (major > 15) { throw new ArgumentOutOfRangeException("major", major, "major rev must be between 0 and 15"); }
            if (middle > 15) { throw new ArgumentOutOfRangeException("middle", middle, "middle rev must be between 0 and 15"); }
            if (minor > 255) { throw new ArgumentOutOfRangeException("minor", minor, "minor rev must be between 0 and 255"); }
            revision = (UInt16)((major << 12) | (middle << 8) | minor);
        }

        public UInt16 Revision
        {
            get { return revision; }
            // The raw setter and the UInt16 constructor take any value without checks; every
            // 16-bit value still decodes to parts within range.
            set { revision = value; }
        }

        public int Major
        {
            // Shifting out twelve bits leaves only the four major bits, so no mask is needed.
            get { return (int)((uint)Revision >> 12); }
        }

        public int Middle
        {
            get { return (int)(((uint)Revision >> 8) & 0x0F); }
        }

        public int Minor
        {
            get { return (int)Revision & 0xFF; }
        }

        public bool Valid
        {
            // A revision of zero, that is "0.0.0", counts as invalid.
            get { return Revision != 0;}
        }

        // Static methods
        public static FirmwareRevUInt16 Parse(string text) { return new FirmwareRevUInt16(text); } 
        // Operators
        public static implicit operator FirmwareRevUInt16(UInt16 rev) { return new FirmwareRevUInt16(rev); }
        public static implicit operator UInt16(FirmwareRevUInt16 rev) { return rev.Revision; }
        // Overrides
        public override string ToString() { return Major.ToString() + "." + Middle.ToString() + "." + Minor.ToString(); }

        // Implement Icomparable.
        public int CompareTo(object obj)
        {
            // Both UInt16 values widen to int, so the difference cannot overflow and its sign
            // gives the order; any other object, null included, compares as equal.
            if (obj is FirmwareRevUInt16)
                return this.Revision - ((FirmwareRevUInt16)obj).Revision;
            else
                // Not comparable
                return 0;
        }
    }

}
