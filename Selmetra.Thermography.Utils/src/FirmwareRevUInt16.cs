/*
 * Packs a firmware revision into 16 bits: major in the top 4 bits, middle in the next 4 and minor
 * in the low 8. A value can be built from the raw word, from three parts, or from "#.#.#" text.
 * The part getters and ToString unpack the same layout, and implicit conversions let the struct
 * stand in for a UInt16.
 */
using System;

namespace Selmetra.Thermography.Utils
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
			if (major > 0xF)
				throw new System.ArgumentOutOfRangeException("major", major, "major rev must be between 0 and 15");
			if (middle > 0xF)
				throw new System.ArgumentOutOfRangeException("middle", middle, "middle rev must be between 0 and 15");
			if (minor > 0xFF)
				throw new System.ArgumentOutOfRangeException("minor", minor, "minor rev must be between 0 and 255");
			// For example, major 2, middle 3 and minor 17 give (2<<12)|(3<<8)|17 = 8192+768+17 =
			// 8977, or 0x2311.
			revision =  (ushort)((major << 12) | (middle << 8) | minor);
		}

		public FirmwareRevUInt16(string text)
		{
			string[] parts = text.Split(new char[] { '.' });
			if (parts.Length != 3)
			    throw new System.FormatException("firmware rev must be in #.#.# format (argument = '" + text + "')");

			UInt16 major = UInt16.Parse(parts[0]);
			UInt16 middle = UInt16.Parse(parts[1]);
			UInt16 minor = UInt16.Parse(parts[2]);
			if (major > 0xF)
				throw new System.ArgumentOutOfRangeException("major", major, "major rev must be between 0 and 15");
			if (middle > 0xF)
				throw new System.ArgumentOutOfRangeException("middle", middle, "middle rev must be between 0 and 15");
			if (minor > 0xFF)
				throw new System.ArgumentOutOfRangeException("minor", minor, "minor rev must be between 0 and 255");
			revision = (UInt16)((major << 12) | (middle << 8) | minor);
		}

		public UInt16 Revision
		{
			get { return revision; }
			set { revision = value; }
		}

		public int Major
		{
			get { return Revision >> 12; }
		}

		public int Middle
		{
			get { return (Revision >> 8) & 0xF; }
		}

		public int Minor
		{
			get { return Revision & 0xFF; }
		}

		public bool Valid
		{
			// A packed word of zero, meaning 0.0.0, counts as no revision.
			get { return Revision != 0; }
		}

		#region static methods
		public static FirmwareRevUInt16 Parse(string text)
		{
			return new FirmwareRevUInt16(text);
		}
		#endregion static methods

		#region operators
		public static implicit operator FirmwareRevUInt16(UInt16 rev)
		{
			return new FirmwareRevUInt16(rev);
		}

		public static implicit operator UInt16(FirmwareRevUInt16 rev)
		{
			return rev.Revision;
		}
		#endregion operators

		public override string ToString()
		{
			return Major.ToString() + '.' + Middle.ToString() + '.' + Minor.ToString();
		}

		#region IComparable Members

		public int CompareTo(object obj)
		{
			if (obj is FirmwareRevUInt16)
				return Revision - ((FirmwareRevUInt16)obj).Revision;
			return 0;
		}

		#endregion IComparable Members
	}
} // Selmetra.Thermography.Utils
