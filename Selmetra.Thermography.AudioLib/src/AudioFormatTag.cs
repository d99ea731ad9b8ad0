/*
 * Names audio encodings by 16-bit tag values, with separate sentinels for an invalid tag and an
 * unknown one.
 */
using System.Collections.Concurrent;
using System.Diagnostics.CodeAnalysis;
using System.IO.Ports;
using System.Runtime.CompilerServices;
using System.Runtime.Versioning;
using System.Security;
using System.Security.Cryptography.X509Certificates;
using System.Security.Permissions;
using System.Timers;
namespace Selmetra.Thermography.AudioLib {
	public enum AudioFormatTag: ushort {
		/// <summary>
		/// 0xFFFF is the largest ushort, so it cannot collide with UNKNOWN, which is zero and
		/// therefore the enum's default.
		/// </summary>
		INVALID     = 0xFFFF,
		
		UNKNOWN     = 0x0000,
		PCM         = 0x0001,
		ADPCM       = 0x0002,
		IEEE_FLOAT  = 0x0003,
		ALAW        = 0x0006,
		MULAW       = 0x0007,
		MPEG        = 0x0050,
		MPEGLAYER3  = 0x0055,
	} // AudioFormatTag
} // Selmetra.Thermography.AudioLib
