using System;
using System.IO;
using System.Runtime.InteropServices;
using System.Text;

// The members of the original module's native half that the port calls and nothing declared:
// memory, path checks and string writers.
internal partial class Module1
{
	// malloc / free of the native code; the memory comes zeroed.
	internal unsafe static void* AllocZeroedMemory(uint size)
	{
		IntPtr p = Marshal.AllocHGlobal((IntPtr)(long)size);
		byte* b = (byte*)p.ToPointer();
		for (uint i = 0; i < size; i++)
			b[i] = 0;
		return b;
	}

	internal unsafe static void FreeMemory(void* p)
	{
		if (p != null)
			Marshal.FreeHGlobal((IntPtr)p);
	}

	// The canonical full path of fileName; 123 (invalid name) when it has none.
	internal static string GetCanonicalFullPath(string fileName, ref int err)
	{
		try
		{
			err = 0;
			return Path.GetFullPath(fileName);
		}
		catch (Exception)
		{
			err = 123;
			return null;
		}
	}

	// The type of the drive that holds path, in GetDriveType's codes (0 unknown, 1 no root, 2
	// removable, 3 fixed, 4 remote, 5 CD-ROM, 6 RAM disk).
	internal static bool GetPathDriveType(string path, ref int driveType, ref int err)
	{
		try
		{
			driveType = (int)new DriveInfo(Path.GetPathRoot(path)).DriveType;
			err = 0;
			return true;
		}
		catch (Exception)
		{
			driveType = 0;
			err = 15;
			return false;
		}
	}

	// Writes str as a character count of strLengthBytes (1, 2 or 4) bytes followed by its UTF-16
	// units, as ReadLengthPrefixedString reads it; returns the bytes written, or -1 with err set.
	// With truncate a string longer than the buffer holds is cut to fit.
	internal unsafe static int WriteLengthPrefixedString(void* buffer, int bufferLengthBytes, string str, byte strLengthBytes, [MarshalAs(UnmanagedType.U1)] bool lsbFirst, [MarshalAs(UnmanagedType.U1)] bool truncate, ref int err)
	{
		if (buffer == null || (strLengthBytes != 1 && strLengthBytes != 2 && strLengthBytes != 4) || bufferLengthBytes < strLengthBytes)
		{
			err = 87;
			return -1;
		}
		string s = str ?? string.Empty;
		int count = s.Length;
		int room = (bufferLengthBytes - strLengthBytes) >> 1;
		if (count > room)
		{
			if (!truncate)
			{
				err = 122;
				return -1;
			}
			count = room;
		}
		byte* b = (byte*)buffer;
		for (int i = 0; i < strLengthBytes; i++)
		{
			int shift = 8 * (lsbFirst ? i : strLengthBytes - 1 - i);
			b[i] = (byte)(count >> shift);
		}
		byte* chars = b + strLengthBytes;
		for (int i = 0; i < count; i++)
		{
			char c = s[i];
			chars[2 * i] = (byte)(lsbFirst ? c : c >> 8);
			chars[2 * i + 1] = (byte)(lsbFirst ? c >> 8 : c);
		}
		err = 0;
		return strLengthBytes + 2 * count;
	}
}

// The Windows GUID layout that Module1.ToGuid reads.
[StructLayout(LayoutKind.Sequential, Pack = 1)]
internal unsafe struct _GUID
{
	public uint Data1;
	public ushort Data2;
	public ushort Data3;
	public fixed byte Data4[8];
}
