/*
 * Reads calibration-extension values straight from the loaded data block by fixed byte offset,
 * through the base proxy's data pointer. Each getter first checks IsInitialized, which only tests
 * that pointer for null, and returns zero instead of touching memory when no block is loaded.
 */
using ClrMarshal;
using Selmetra.Thermography.IRAccess;
using Selmetra.Thermography.IRData;
using System.Runtime.ExceptionServices;
using System.Runtime.InteropServices;

namespace Selmetra.Thermography.IS2
{
	internal abstract class NemesisCalDataExtensionRoot : IS2DataProxy, INemesisCalDataExtension
	{
		protected NemesisCalDataExtensionRoot(IS2DataHost dataHost, TI_FAMILY tiDeviceFamily, MemoryBlockHandle calData)
			: base(dataHost, tiDeviceFamily, calData)
		{
		}

		[return: MarshalAs(UnmanagedType.U1)]
		public virtual unsafe bool IsInitialized()
		{
			bool result;
			if (GetIS2DataPtr() == null)
			{
				result = false;
			}
			else
			{
				result = true;
			}
			return result;
		}

		public virtual unsafe uint GetHallEffectSensorReading()
		{
			uint result;
			if (!IsInitialized())
			{
				result = 0u;
			}
			else
			{
				// The word at byte 16 is read as a signed int and reinterpreted as unsigned, so a
				// stored -1 comes back as 4294967295.
				result = (uint)(*(int*)(GetIS2DataPtr() + 16));
			}
			return result;
		}

		// Words 6..13 of the block hold the minimum auto-scale spans (Celsius) of the eight
		// standard palettes GRAYSCALE..AMBER_INVERTED, the ones IRImageNemesis keeps fallback
		// tables for; other schemes take the grayscale span. 0 while no data is loaded.
		public virtual unsafe float GetMinAutoSpanForLinearPaletteMode(IR_PALETTE schemeName)
		{
			if (!IsInitialized())
			{
				return 0f;
			}
			// For example, a scheme whose value is 3 reads byte 24 + 4*3 = 36, and an out-of-range
			// scheme reads byte 24.
			int index = (schemeName >= IR_PALETTE.GRAYSCALE && schemeName <= IR_PALETTE.AMBER_INVERTED) ? (int)schemeName : 0;
			return *(float*)(GetIS2DataPtr() + 24 + 4 * index);
		}

		public virtual unsafe int GetMaxDistinctPaletteColors()
		{
			int result;
			if (!IsInitialized())
			{
				result = 0;
			}
			else
			{
				result = *(int*)(GetIS2DataPtr() + 20);
			}
			return result;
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
