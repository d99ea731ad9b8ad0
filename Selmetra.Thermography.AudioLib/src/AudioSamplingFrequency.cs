/*
 * Lists sampling rates, each member's value being the rate in hertz, plus a negative sentinel for
 * an invalid rate.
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
	public enum AudioSamplingFrequency{
		
		_Invalid     = -1,
		
		/// <summary>
		/// Casting to int gives hertz directly, so _22_05KHz yields 22050.
		/// </summary>
		_8KHz        =  8000,
		_11_025KHz   = 11025,
		_16KHz       = 16000,
		_22_05KHz    = 22050,
		_44_1KHz     = 44100,
		_48KHz       = 48000,
		_96KHz       = 96000,
	} // AudioSamplingFrequency
} // Selmetra.Thermography.AudioLib
