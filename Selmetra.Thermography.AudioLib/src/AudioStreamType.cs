/*
 * Tells audio data sources from sinks, with -1 reserved for an unknown kind.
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
	public enum AudioStreamType {
		
		Unknown         = -1,
		
		/// <summary>
		/// An uninitialised value defaults to 0, which is AudioDataSource, not Unknown.
		/// </summary>
		AudioDataSource =  0,
		AudioDataSink   =  1,
	} // AudioStreamType
} // Selmetra.Thermography.AudioLib
