/*
 * Declares logging area and level enums and the logger interface that load, save and clone calls
 * in this API take as an argument.
 */
using System;
using System.Text;

namespace Selmetra.Thermography.IRAccess
{
	//-- Flags indicating the area to be logged
	//
	[Flags]
	public enum DebugLogArea
	{
		/// <summary>
		/// None is zero, so Enum.HasFlag(None) returns true for any area value.
		/// </summary>
		None				=	0x00000000,
		AppStartup			=	0x00000001,
		DataFileLoading		=	0x00000002,
		DataFileSaving		=	0x00000003,
		Transport			=	0x00000004
	}

	//-- Flags indicating logging detail levels
	//
	[Flags]
	public enum DebugLogLevels
	{
		Minimum				=   0x00000000,
		LightTracing		=   0x00000001,
		DeepTracing			=   0x00000002,

		AppWarnings			=   0x00000003,
		AppErrors			=   0x00000004,
		OSWarnings			=   0x00000005,
		OSErrors			=   0x00000006,
		UnexpectedResults	=   0x00000007,
		CriticalHalts		=   0x00000008
	}

	/// <summary>
	/// Callers set LoggingLevel and LoggingArea, call Init, and read text through the LogData
	/// StringBuilder.
	/// </summary>
	public interface IDebuggingLogger
	{
		StringBuilder LogData { get; }
		DebugLogLevels LoggingLevel { get; set; }
		DebugLogArea   LoggingArea { get; set; }
		Boolean Init();
	}
}
