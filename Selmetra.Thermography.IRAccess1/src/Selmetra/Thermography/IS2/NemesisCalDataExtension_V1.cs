/*
 * Accepts a version 1 calibration extension block and prepares it for reading. ChangeEndianess
 * rejects any serializer that is not little-endian or any block of the wrong size, and swaps only
 * when the platform byte order differs. IsLoadedDataValid then checks the header and the palette
 * colour count read through the base getter.
 */
using Selmetra.Thermography.IRAccess;
using Selmetra.Thermography.IRData;
using Selmetra.Thermography.LibSupport1;
using System.Runtime.ExceptionServices;
using System.Runtime.InteropServices;

namespace Selmetra.Thermography.IS2
{
	internal class NemesisCalDataExtension_V1 : NemesisCalDataExtensionRoot
	{
		public NemesisCalDataExtension_V1(Selmetra.Thermography.IS2.IS2DataHost dataHost, TI_FAMILY tiDeviceFamily, ClrMarshal.MemoryBlockHandle data) : base(dataHost, tiDeviceFamily, data)
		{
		}

		/// <summary>
		/// Accepts only little-endian serialized blocks of exactly 56 bytes, swapped as 14 4-byte
		/// words when the platform byte order differs.
		/// </summary>
		[return: MarshalAs(UnmanagedType.U1)]
		protected override unsafe bool ChangeEndianess(IO_STAGE ioStage)
		{
			DataSerializer dataSerializer = ((DataSegment)m_dataHost).GetLoader().GetDataSerializer();
			bool result;
			if (!dataSerializer.IsLittleEndianSerializer())
			{
				result = false;
			}
			else
			{
				// The size is checked before swapping, so the swap only runs over a block of
				// exactly 4 * 14 = 56 bytes.
				if (GetIS2DataSizeBytes() != (4Lu * 14))
				{
					result = false;
				}
				else
				{
					if (dataSerializer.IsLittleEndianSerializer() != DataSerializer.IsLittleEndianPlatform())
					{
						DataSerializer.ChangeEndianess(GetIS2DataPtr(), 14u, 4u);
					}
					result = true;
				}
			}
			return result;
		}

		[return: MarshalAs(UnmanagedType.U1)]
		protected override unsafe bool IsLoadedDataValid()
		{
			bool result = false;
			// Both embedded header words must also match (version 1, size 56) before the colour
			// count at offset 20 is trusted.
			if (GetIS2DataPtr() != null && GetIS2DataEmbeddedVersion() == 1u && GetIS2DataEmbeddedSize() == (4u * 14))
			{
				int maxDistinctPaletteColors = GetMaxDistinctPaletteColors();
				// The unsigned subtraction checks 16 <= colors <= 1022 in one compare; values
				// below 16 wrap to large numbers and fail.
				result = (uint)(maxDistinctPaletteColors - 16) <= 1006u;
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
