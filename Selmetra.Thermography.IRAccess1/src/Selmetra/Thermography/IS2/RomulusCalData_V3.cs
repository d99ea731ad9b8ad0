/*
 * Holds a version 3 calibration block for a Romulus device as a private copy made at construction
 * and answers temperature, range and table queries from it. Unlike version 2, this layout has a
 * table of three lowest/highest calibration temperature pairs, chosen by an index where -1 selects
 * the stored m_selectedCalRange. The table moves the temperature and filter tables 24 bytes
 * further in. IsLoadedDataValid and ChangeEndianess work on the 568-byte layout, SerializeToFile
 * writes it out at that size, and the getters return 0 or null when there is no copy.
 */
using Selmetra.Thermography.AudioLib;
using Selmetra.Thermography.IRAccess;
using Selmetra.Thermography.IRData;
using Selmetra.Thermography.LibSupport1;
using ClrMarshal;
using System.Runtime.CompilerServices;
using System.Runtime.ExceptionServices;
using System.Runtime.InteropServices;
using System.Runtime.Versioning;

namespace Selmetra.Thermography.IS2
{
	internal partial class RomulusCalData_V3 : RomulusCalDataRoot
	{
		// The full calibration data set is the loaded block, copied when the host takes it.
		public unsafe RomulusCalData_V3(IS2DataHost dataHost, TI_FAMILY tiDeviceFamily, MemoryBlockHandle data) : base(dataHost, tiDeviceFamily, data)
		{
			// The copy is sized by GetIS2DataSizeBytes and stays empty when GetIS2DataPtr is null,
			// which leaves IsInitialized false and makes SerializeToFile fail with 5023.
			m_fullCalDataSet = new MemoryBlockHandle(null == GetIS2DataPtr() ? null : MemoryBlock.NewCopyOfMemory(GetIS2DataPtr(), GetIS2DataSizeBytes()));
		}

		/// <summary>
		/// Same rule as the version 2 writer, but the exact block size here is 568 bytes.
		/// </summary>
		public unsafe override int SerializeToFile(BufferedIO outStream, int outStreamOffset, ref int err)
		{
			if (this.m_fullCalDataSet.GetBlock() == null)
			{
				err = 5023;
				return -1;
			}
			DataSerializer dataSerializer = ((DataSegment)this.m_dataHost).GetLoader().GetDataSerializer();
			int dataSize = (int)this.GetIS2DataSizeBytes();
			// The size check uses GetIS2DataSizeBytes, and the written bytes come from
			// GetIS2DataPtr rather than from the copy.
			if (null != this.GetIS2DataPtr() && dataSize == 568)
			{
				int writeResult = outStream.Write(this.GetIS2DataPtr(), 568, outStreamOffset, true);
				err = writeResult;
				if (writeResult == 0)
				{
					return 568;
				}
				return -1;
			}
			err = 5023;
			return -1;
		}

		[return: MarshalAs(UnmanagedType.U1)]
		public override bool IsInitialized()
		{
			return null != this.m_fullCalDataSet.GetBlock();
		}

		public unsafe override int GetComputationID()
		{
			ROMULUS_CALIBRATION_DATA_V3* calDataPtr_V = this.GetCalDataPtr_V3();
			if (0 != (long)calDataPtr_V)
			{
				return calDataPtr_V->m_computationID;
			}
			return 0;
		}

		/// <summary>
		/// A value of -1 means use the stored selection; any other index is returned unchanged,
		/// without a range check.
		/// </summary>
		public unsafe override int GetCalRangeClassifier(int selectedRange)
		{
			ROMULUS_CALIBRATION_DATA_V3* calDataPtr_V = this.GetCalDataPtr_V3();
			if (0 != (long)calDataPtr_V)
			{
				// For example, -1 with a stored selection of 1 gives 1, and 7 gives 7 even though
				// only indices 0 to 2 exist in the table.
				return (-1 == selectedRange) ? calDataPtr_V->m_selectedCalRange : selectedRange;
			}
			return 0;
		}

		/// <summary>
		/// Range entries are 8-byte pairs starting at offset 64, with the lowest temperature at +0
		/// and the highest at +4. An index outside the table gives 0.
		/// </summary>
		public unsafe override float GetLowestCalTempC(int selectedRange)
		{
			if (!this.IsInitialized())
			{
				return 0f;
			}
			ROMULUS_CALIBRATION_DATA_V3* calDataPtr_V = this.GetCalDataPtr_V3();
			if (-1 == selectedRange)
			{
				// The stored selection is range-checked below as well, so a stored value outside
				// 0..2 also gives 0.
				selectedRange = calDataPtr_V->m_selectedCalRange;
			}
			if (!IsCalRangeIndexInTable(selectedRange))
			{
				return 0f;
			}
			// Index 2, for example, reads the lowest temperature at offset 64 + 2 * 8 = 80.
			return *(float*)((long)calDataPtr_V + 64L + selectedRange * 8);
		}

		public unsafe override float GetHighestCalTempC(int selectedRange)
		{
			if (!this.IsInitialized())
			{
				return 0f;
			}
			ROMULUS_CALIBRATION_DATA_V3* calDataPtr_V = this.GetCalDataPtr_V3();
			if (-1 == selectedRange)
			{
				selectedRange = calDataPtr_V->m_selectedCalRange;
			}
			if (!IsCalRangeIndexInTable(selectedRange))
			{
				return 0f;
			}
			// The highest temperature of the same pair lies 4 bytes later, so index 2 reads offset
			// 84.
			return *(float*)((long)calDataPtr_V + 68L + selectedRange * 8);
		}

		/// <summary>
		/// Only three entries fit, because (88 - 64) / 8 = 3, so valid indices are 0..2.
		/// </summary>
		private static bool IsCalRangeIndexInTable(int selectedRange)
		{
			// Range entries (8 bytes each) lie between offset 64 and the temperature table at offset 88.
			return selectedRange >= 0 && selectedRange < (int)((88L - 64L) / 8L);
		}

		public unsafe override float GetCalRangeMinTempC(int selectedRange)
		{
			if (!this.IsInitialized())
			{
				return 0f;
			}
			// Unlike version 2, a pair of zero bounds is returned as stored with no default filled
			// in, and selectedRange is ignored.
			return this.GetCalDataPtr_V3()->m_minValidRangeTemp;
		}

		public unsafe override float GetCalRangeMaxTempC(int selectedRange)
		{
			if (!this.IsInitialized())
			{
				return 0f;
			}
			return this.GetCalDataPtr_V3()->m_maxValidRangeTemp;
		}

		/// <summary>
		/// The bound is moved 0.01 inward so that the edge value itself counts as displayable; for
		/// example, -20 becomes -19.99.
		/// </summary>
		public unsafe override float GetMinDisplayableTempC(int selectedRange)
		{
			if (!this.IsInitialized())
			{
				return 0f;
			}
			return (float)(this.GetCalDataPtr_V3()->m_minDisplayableTemp + 0.01);
		}

		public unsafe override float GetMaxDisplayableTempC(int selectedRange)
		{
			if (!this.IsInitialized())
			{
				return 0f;
			}
			// Computed in double and narrowed to float; for example, 120 becomes 119.99.
			return (float)(this.GetCalDataPtr_V3()->m_maxDisplayableTemp - 0.01);
		}

		protected virtual unsafe ROMULUS_CALIBRATION_DATA_V3* GetCalDataPtr_V3()
		{
			return (ROMULUS_CALIBRATION_DATA_V3*)this.m_fullCalDataSet.op_MemberSelection().GetMemoryPtrDirect();
		}

		/// <summary>
		/// The range entries shift the temperature table to offset 88 and the filter table to 488,
		/// still 400 bytes apart.
		/// </summary>
		protected unsafe override TempTab_t* GetTempTabPtr()
		{
			ROMULUS_CALIBRATION_DATA_V3* calDataPtr_V = this.GetCalDataPtr_V3();
			if (0 != (long)calDataPtr_V)
			{
				return (TempTab_t*)((long)calDataPtr_V + 88L);
			}
			return null;
		}

		protected unsafe override FilterTab_t* GetFilterTabPtr()
		{
			ROMULUS_CALIBRATION_DATA_V3* calDataPtr_V = this.GetCalDataPtr_V3();
			if (0 != (long)calDataPtr_V)
			{
				return (FilterTab_t*)((long)calDataPtr_V + 488L);
			}
			return null;
		}

		[return: MarshalAs(UnmanagedType.U1)]
		protected unsafe override bool ChangeEndianess(IO_STAGE ioStage)
		{
			DataSerializer dataSerializer = ((DataSegment)this.m_dataHost).GetLoader().GetDataSerializer();
			// Only a little-endian serializer with a block of exactly CAL_DATA_SIZE bytes is
			// handled; true is returned even when no swap is needed.
			if (dataSerializer.IsLittleEndianSerializer() && this.GetIS2DataSizeBytes() == CAL_DATA_SIZE)
			{
				if (dataSerializer.IsLittleEndianSerializer() != DataSerializer.IsLittleEndianPlatform())
				{
					byte* is2DataPtr = this.GetIS2DataPtr();
					byte* cursor = is2DataPtr;
					// The header here runs to 20 bytes past the layout start, 4 more than in
					// version 2.
					uint headerWords = (uint)((((byte*)this.GetCalDataPtr_V3() + 20) - cursor) >> 2);
					DataSerializer.ChangeEndianess((void*)cursor, headerWords, 4U);
					uint headerBytes = headerWords << 2;
					cursor += headerBytes;
					DataSerializer.ChangeEndianess((void*)cursor, 1U, 8U);
					// With a 20-byte header, that is 5 words, then one 8-byte value at offset 20,
					// then (560 - 20) / 4 = 135 words, ending at byte 568.
					DataSerializer.ChangeEndianess((void*)(cursor + 8), 560U - (headerWords << 2) >> 2, 4U);
				}
				return true;
			}
			return false;
		}

		[return: MarshalAs(UnmanagedType.U1)]
		protected unsafe override bool IsLoadedDataValid()
		{
			bool result = false;
			ROMULUS_CALIBRATION_DATA_V3* calDataPtr_V = this.GetCalDataPtr_V3();
			// Requires version 3, embedded size 568, m_thcisize 52 and m_computationID 6, and
			// every listed float must be finite.
			if (calDataPtr_V != null && this.GetIS2DataEmbeddedVersion() == 3U && (ulong)this.GetIS2DataEmbeddedSize() == (ulong)((long)((ulong)568)) && calDataPtr_V->m_thcisize == 52 && calDataPtr_V->m_computationID == 6 && !float.IsNaN(calDataPtr_V->m_minValidSensorValue) && !float.IsInfinity(calDataPtr_V->m_minValidSensorValue) && !float.IsNaN(calDataPtr_V->m_maxValidSensorValue) && !float.IsInfinity(calDataPtr_V->m_maxValidSensorValue) && !float.IsNaN(calDataPtr_V->m_minDisplayableTemp) && !float.IsInfinity(calDataPtr_V->m_minDisplayableTemp) && !float.IsNaN(calDataPtr_V->m_maxDisplayableTemp) && !float.IsInfinity(calDataPtr_V->m_maxDisplayableTemp) && !float.IsNaN(calDataPtr_V->m_resolution) && !float.IsInfinity(calDataPtr_V->m_resolution) && !float.IsNaN(calDataPtr_V->m_offset) && !float.IsInfinity(calDataPtr_V->m_offset))
			{
				float maxValidSensorValue = calDataPtr_V->m_maxValidSensorValue;
				// Only the first range entry, at offsets 64 and 68, is checked for finite values;
				// entries 1 and 2 are not examined.
				float firstRangeLowestTemp = *(float*)((long)calDataPtr_V + 64L);
				float firstRangeHighestTemp = *(float*)((long)calDataPtr_V + 68L);
				// The sensor values must be ordered, at least -250 at the low end, and more than 5
				// apart; for example, 10 to 16 passes and 10 to 14 fails.
				if (calDataPtr_V->m_minValidSensorValue < maxValidSensorValue && calDataPtr_V->m_minDisplayableTemp < calDataPtr_V->m_maxDisplayableTemp && calDataPtr_V->m_minValidSensorValue >= -250f && (double)maxValidSensorValue - calDataPtr_V->m_minValidSensorValue > 5.0 && !float.IsNaN(firstRangeLowestTemp) && !float.IsInfinity(firstRangeLowestTemp) && !float.IsNaN(firstRangeHighestTemp) && !float.IsInfinity(firstRangeHighestTemp))
				{
					result = true;
				}
			}
			return result;
		}

		[HandleProcessCorruptedStateExceptions]
		protected override void Dispose([MarshalAs(UnmanagedType.U1)] bool disposing)
		{
			if (disposing)
			{
				try
				{
					// The base is disposed first; the finally still frees the copy if that throws.
					base.Dispose(true);
				}
				finally
				{
					this.m_fullCalDataSet.Dispose();
				}
			}
			else
			{
				base.Dispose(false);
			}
		}

		/// <summary>
		/// Must match the block size that loading and serialization expect.
		/// </summary>
		private const uint CAL_DATA_SIZE = 568U;

		/// <summary>
		/// Owned by this object and freed in Dispose; the getters read the layout through it.
		/// </summary>
		private readonly MemoryBlockHandle m_fullCalDataSet;
	}
}
