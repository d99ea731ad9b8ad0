/*
 * Holds the same three-part revision as FirmwareRevUInt16 but in 32 bits: major in bits 28-31,
 * middle in bits 16-27 and minor in bits 0-15, allowing middle up to 4095 and minor up to 65535.
 * Construction from parts or from "#.#.#" text checks these ranges, the properties unpack the
 * fields, and CompareTo orders revisions by the packed value.
 */
using System;

namespace Selmetra.Thermography.SmartView.GeminiPlugIn
{
	public struct FirmwareRevUInt32 : IComparable
	{
		private UInt32 revision;

		public FirmwareRevUInt32(UInt32 rev)
		{
			revision = rev;
		}

		public FirmwareRevUInt32(UInt32 major, UInt32 middle, UInt32 minor)
		{
			if (major > 15) { throw new ArgumentOutOfRangeException("major", major, "major rev must be between 0 and 15"); }
			if (middle > 4095) { throw new ArgumentOutOfRangeException("middle", middle, "middle rev must be between 0 and 4095"); }
			if (minor > 65535) { throw new ArgumentOutOfRangeException("minor", minor, "minor rev must be between 0 and 65535"); }
			// Example: 1, 2, 300 gives 0x10000000 | 0x20000 | 0x12C = 0x1002012C.
			revision = (major << 28) | (middle << 16) | minor;
		}

		public FirmwareRevUInt32(string text)
		{
			string[] splitText = text.Split('.');
			if (splitText.Length != 3) { throw new FormatException("firmware rev must be in #.#.# format (argument = '" + text + "')"); }
			// UInt32.Parse rejects negative or non-numeric parts with an exception before the
			// range checks run.
			UInt32 major = UInt32.Parse(splitText[0]);
			UInt32 middle = UInt32.Parse(splitText[1]);
			UInt32 minor = UInt32.Parse(splitText[2]);
			if (major > 15) { throw new ArgumentOutOfRangeException("major", major, "major rev must be between 0 and 15"); }
			if (middle > 4095) { throw new ArgumentOutOfRangeException("middle", middle, "middle rev must be between 0 and 4095"); }
			if (minor > 65535) { throw new ArgumentOutOfRangeException("minor", minor, "minor rev must be between 0 and 65535"); }
			revision = (major << 28) | (middle << 16) | minor;
		}

		public UInt32 Revision
		{
			get { return revision; }
			set { revision = value; }
		}

		public int Major
		{
			get { return (int)(Revision >> 28); }
		}

		public int Middle
		{
			// After shifting out the minor field, the mask drops the major bits and keeps the 12
			// middle bits.
			get { return (int)(Revision >> 16) & 0x0FFF; }
		}

		public int Minor
		{
			get { return (int)Revision & 0xFFFF; }
		}

		public bool Valid
		{
			get { return Revision != 0; }
		}

		// Static methods
		public static FirmwareRevUInt32 Parse(string text) { return new FirmwareRevUInt32(text); }
		// Operators
		public static implicit operator FirmwareRevUInt32(UInt32 rev) { return new FirmwareRevUInt32(rev); }
		public static implicit operator UInt32(FirmwareRevUInt32 rev) { return rev.Revision; }
		// Overrides
		public override string ToString() { return Major.ToString() + "." + Middle.ToString() + "." + Minor.ToString(); }

		// Implement Icomparable.
		public int CompareTo(object obj)
		{
			// UInt32.CompareTo is used rather than subtraction, since the difference of two 32-bit
			// revisions may not fit in an int; any other object compares as equal.
			if (obj is FirmwareRevUInt32)
				return this.Revision.CompareTo(((FirmwareRevUInt32)obj).Revision);
			else
				// Not comparable
				return 0;
		}
	}

}
