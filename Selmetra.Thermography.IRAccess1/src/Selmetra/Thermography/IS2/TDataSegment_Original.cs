/*
 * Behaves as TDataSegment in every shown respect except that it reports segment type
 * ST_T_DATA_ORIG. Its Dispose passes the flag straight to the base.
 */
using System.Runtime.ExceptionServices;
using System.Runtime.InteropServices;

namespace Selmetra.Thermography.IS2;

internal class TDataSegment_Original : TDataSegment
{
	public TDataSegment_Original(DemandLoad_Interface loader)
		: base(loader)
	{
	}

	public override SegmentType GetSegmentType()
	{
		return SegmentType.ST_T_DATA_ORIG;
	}

	[HandleProcessCorruptedStateExceptions]
	protected override void Dispose([MarshalAs(UnmanagedType.U1)] bool disposing)
	{
		if (disposing)
		{
			base.Dispose(true);
		}
		else
		{
			base.Dispose(false);
		}
	}
}
