/*
 * Dual COM interface whose one dispatch member produces an IRLoadable from a source IRLoadable,
 * with a logger and a progress-bar switch.
 */
using System;
using System.Runtime.InteropServices;

namespace Selmetra.Thermography.IRAccess
{
	[Guid("63F3B1BC-A68B-4988-8518-47DFE8564F8B")]
	[InterfaceType(ComInterfaceType.InterfaceIsDual)]
	public interface IImageCloning
	{
		[DispId(1)]
        IRLoadable Clone([In] IRLoadable src, IDebuggingLogger log, bool showProgressBar);
	}
}
