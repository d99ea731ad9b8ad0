/*
 * Reads version-1 Nemesis calibration data from a block of exactly 5364 bytes that the base proxy
 * holds and the root class reads by offset. ChangeEndianess swaps the block into platform byte
 * order. IsLoadedDataValid checks the header, temperature ranges, coefficients and curve, and
 * caches the valid sensor range that GetMin/MaxValidSensorValue return. SerializeToFile writes the
 * block back unchanged, and FindP2TCurveSegmentForPValue maps a sensor value to a bin of a
 * polynomial curve descriptor.
 */
using ClrMarshal;
using Selmetra.Thermography.IRAccess;
using Selmetra.Thermography.IRData;
using Selmetra.Thermography.LibSupport1;
using System.Runtime.ExceptionServices;
using System.Runtime.InteropServices;

namespace Selmetra.Thermography.IS2
{
	internal class NemesisCalData_V1 : NemesisCalDataRoot
	{
		public NemesisCalData_V1(IS2DataHost dataHost, TI_FAMILY tiDeviceFamily, MemoryBlockHandle data) : base(dataHost, tiDeviceFamily, data)
		{
			m_fullCalDataSet = new MemoryBlockHandle();
		}

		private const uint CAL_DATA_SIZE = 5364u;

		/// <summary>
		/// This stays zero until IsLoadedDataValid succeeds, which stores it together with
		/// m_maxValidP.
		/// </summary>
		private uint m_minValidP;

		private uint m_maxValidP;

		private readonly MemoryBlockHandle m_fullCalDataSet;

		// The loaded block is the calibration data; m_fullCalDataSet is never filled.
		[return: MarshalAs(UnmanagedType.U1)]
		public override unsafe bool IsInitialized()
		{
			return GetCalDataPtr() != null;
		}

		protected override unsafe void* GetCalDataPtr()
		{
			return GetIS2DataSizeBytes() == CAL_DATA_SIZE ? GetIS2DataPtr() : null;
		}

		public override unsafe int SerializeToFile(BufferedIO outStream, int outStreamOffset, ref int err)
		{
			int result;
			if (!IsInitialized())
			{
				err = 5023;
				result = -1;
			}
			else
			{
				DataSerializer dataSerializer = ((DataSegment)m_dataHost).GetLoader().GetDataSerializer();
				uint iS2DataSizeBytes = GetIS2DataSizeBytes();
				if (GetIS2DataPtr() != null && iS2DataSizeBytes == (5364u))
				{
					// Writes the raw block at outStreamOffset and returns 5364 on success. A
					// nonzero err from Write is passed back along with -1.
					err = outStream.Write(GetIS2DataPtr(), 5364, outStreamOffset, true);
					if (err != 0)
					{
						result = -1;
					}
					else
					{
						result = 5364;
					}
				}
				else
				{
					err = 5023;
					result = -1;
				}
			}
			return result;
		}

		public override int GetMinValidSensorValue()
		{
			return (int)m_minValidP;
		}

		public override int GetMaxValidSensorValue()
		{
			return (int)m_maxValidP;
		}

		public unsafe int FindP2TCurveSegmentForPValue(NEMESIS_P2T_4TH_ORDER_POLYNOMIAL_CURVE_DESCRIPTOR_V1* p2tCurve, uint pValue)
		{
			byte* curve = (byte*)p2tCurve;
			int minPValueBinIndex = *(int*)(curve + 20);
			int maxPValueBinIndex = *(int*)(curve + 24);
			// Descriptor fields: the first and last bin index are at bytes 20 and 24, the lowest
			// and highest covered P values at 32 and 36, and bins of 20 bytes start at byte 44.
			if (minPValueBinIndex < 0 || maxPValueBinIndex < minPValueBinIndex)
			{
				return -1;
			}
			byte* calData = GetIS2DataPtr();
			if (calData != null && curve >= calData && curve < calData + CAL_DATA_SIZE)
			{
				// The last bin is checked to fit only when the descriptor lies inside the loaded
				// block. E.g. a descriptor at byte 200 has bins from byte 244, so (5364 - 244) /
				// 20 = 256 bins fit and indices must be below 256.
				long binsInBlock = (calData + CAL_DATA_SIZE - (curve + 44)) / 20;
				if (maxPValueBinIndex >= binsInBlock)
				{
					return -1;
				}
			}
			// P values outside the covered range clamp to the first or last bin.
			if (pValue < (uint)(*(int*)(curve + 32)))
			{
				return minPValueBinIndex;
			}
			if (pValue > (uint)(*(int*)(curve + 36)))
			{
				return maxPValueBinIndex;
			}

			// each bin holds its first P value followed by the number of P values it covers
			int binIndex = minPValueBinIndex;
			byte* bin = curve + binIndex * 20 + 44;
			// A bin covers first through first + count - 1. E.g. a bin with first 100 and count 50
			// covers 100..149, so a P of 160 moves on to the next bin. The search stops at the
			// last bin even if no bin covers the value.
			while (binIndex < maxPValueBinIndex && pValue > (uint)(*(int*)bin + *(int*)(bin + 4) - 1))
			{
				binIndex++;
				bin += 20;
			}
			int result;
			if (binIndex <= maxPValueBinIndex)
			{
				result = binIndex;
			}
			else
			{
				result = maxPValueBinIndex;
			}
			return result;
		}

		[return: MarshalAs(UnmanagedType.U1)]
		protected override unsafe bool ChangeEndianess(IO_STAGE ioStage)
		{
			byte* afterHeader;
			byte* dataPtr;
			DataSerializer dataSerializer = ((DataSegment)m_dataHost).GetLoader().GetDataSerializer();
			// Returns false for a big-endian serializer or a block of the wrong size. Otherwise it
			// returns true, swapping only when the data's byte order differs from the platform's.
			if (dataSerializer.IsLittleEndianSerializer() && GetIS2DataSizeBytes() == (5364u))
			{
				if (dataSerializer.IsLittleEndianSerializer() != DataSerializer.IsLittleEndianPlatform())
				{
					dataPtr = GetIS2DataPtr();
					// The three calls cover the whole block: four 4-byte header words, one 8-byte
					// unit at byte 16, and 1335 4-byte words from byte 24 (24 + 1335*4 = 5364).
					DataSerializer.ChangeEndianess(dataPtr, 4u, 4u);
					afterHeader = dataPtr + 4 * 4;
					DataSerializer.ChangeEndianess(afterHeader, 1u, 2u * 4u);
					DataSerializer.ChangeEndianess(afterHeader + 8, 1335u, 4u);
				}
				return true;
			}
			return false;
		}

		private static unsafe bool IsFiniteAt(byte* data, int offset)
		{
			float value = *(float*)(data + offset);
			return !float.IsNaN(value) && !float.IsInfinity(value);
		}

		[return: MarshalAs(UnmanagedType.U1)]
		protected override unsafe bool IsLoadedDataValid()
		{
			byte* calData = GetIS2DataPtr();
			// The header must give version 1 and size 5364, the word at byte 12 must be 44, and
			// the computation ID at byte 24 must equal 20090601.
			if (calData == null || GetIS2DataEmbeddedVersion() != 1u || GetIS2DataEmbeddedSize() != CAL_DATA_SIZE || *(int*)(calData + 12) != 44 || *(int*)(calData + 24) != 20090601)
			{
				return false;
			}
			if (!IsFiniteAt(calData, 36) || !IsFiniteAt(calData, 40) || !IsFiniteAt(calData, 28) || !IsFiniteAt(calData, 32) || !IsFiniteAt(calData, 44) || !IsFiniteAt(calData, 48))
			{
				return false;
			}

			float lowestCalTempC = *(float*)(calData + 36);
			float highestCalTempC = *(float*)(calData + 40);
			float lowestDisplayableTempC = *(float*)(calData + 28);
			float highestDisplayableTempC = *(float*)(calData + 32);
			// The calibration range must start at or above -250 C and span more than 5 C; e.g.
			// 20..24 fails and -20..120 passes.
			if (lowestCalTempC >= highestCalTempC || lowestDisplayableTempC >= highestDisplayableTempC || lowestCalTempC < -250.0 || (double)highestCalTempC - (double)lowestCalTempC <= 5.0 || !IsFiniteAt(calData, 56) || !IsFiniteAt(calData, 60))
			{
				return false;
			}

			float refNTempC = *(float*)(calData + 56);
			float refDTempC = *(float*)(calData + 60);
			// Both reference temperatures must lie inside both the calibration range and the
			// displayable range, with N below D.
			if (refNTempC >= refDTempC || refNTempC < lowestCalTempC || refDTempC > highestCalTempC || refNTempC < lowestDisplayableTempC || refDTempC > highestDisplayableTempC)
			{
				return false;
			}

			for (int i = 0; i < 5; i++)
			{
				if (!IsFiniteAt(calData, 64 + i * 4))
				{
					return false;
				}
			}
			for (int i = 0; i < 4; i++)
			{
				if (!IsFiniteAt(calData, 84 + i * 4))
				{
					return false;
				}
			}

			if (!IsUInverseCurveValid((UINVERSE_CURVE_V1*)(calData + 100)))
			{
				return false;
			}
			uint minValidP = (uint)(*(int*)(calData + 196));
			if (minValidP > 65535u)
			{
				return false;
			}
			uint maxValidP = (uint)(*(int*)(calData + 200));
			if (maxValidP > 65535u || minValidP >= maxValidP)
			{
				return false;
			}
			// These are stored only after every check passes, so a failed validation leaves the
			// previous values in place.
			m_minValidP = minValidP;
			m_maxValidP = maxValidP;
			return true;
		}

		[HandleProcessCorruptedStateExceptions]
		protected override void Dispose([MarshalAs(UnmanagedType.U1)] bool disposing)
		{
			if (disposing)
			{
				try
				{
					base.Dispose(true);
				}
				finally
				{
					m_fullCalDataSet.Dispose();
				}
			}
			else
			{
				base.Dispose(false);
			}
		}
	}
}
