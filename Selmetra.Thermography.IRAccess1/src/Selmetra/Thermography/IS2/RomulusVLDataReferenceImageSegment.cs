/*
 * Visible-light segment that reports itself as a reference-image segment; loading, data access and
 * disposal all come from RomulusVLDataSegment, and Dispose only forwards the disposing flag to it.
 */
using Selmetra.Thermography.AudioLib;
using Selmetra.Thermography.IRAccess;
using Selmetra.Thermography.IRData;
using Selmetra.Thermography.LibSupport1;
using System.Runtime.CompilerServices;
using System.Runtime.ExceptionServices;
using System.Runtime.InteropServices;

namespace Selmetra.Thermography.IS2
{
	internal class RomulusVLDataReferenceImageSegment : RomulusVLDataSegment
	{
		public RomulusVLDataReferenceImageSegment(DemandLoad_Interface loader) : base(loader)
		{
		}

		public override SegmentType GetSegmentType()
		{
			return SegmentType.ST_VL_DATA_REFERENCE;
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
}
