/*
 * Holds a version 2 calibration block for a Romulus device as a private copy made at construction.
 * Temperatures, the range classifier, the computation id and table pointers are read directly from
 * that copy through GetCalDataPtr_V2. IsLoadedDataValid and ChangeEndianess check and byte-swap
 * the 544-byte layout, and SerializeToFile writes it out at that size. The getters return 0 or
 * null when there is no copy, which happens when GetIS2DataPtr is null. The valid-range getters
 * may write into the copy, so later reads see the filled-in bounds.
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
	internal partial class RomulusCalData_V2 : RomulusCalDataRoot
	{
		// The full calibration data set is the loaded block, copied when the host takes it.
		public unsafe RomulusCalData_V2(IS2DataHost dataHost, TI_FAMILY tiDeviceFamily, MemoryBlockHandle data) : base(dataHost, tiDeviceFamily, data)
		{
			// The copy is sized by GetIS2DataSizeBytes and stays empty when GetIS2DataPtr is null,
			// which leaves IsInitialized false.
			m_fullCalDataSet = new MemoryBlockHandle(null == GetIS2DataPtr() ? null : MemoryBlock.NewCopyOfMemory(GetIS2DataPtr(), GetIS2DataSizeBytes()));
		}

		/// <summary>
		/// Writes the raw 544-byte block only when the stored size matches exactly. Error 5023
		/// means there is no data or the size is wrong; otherwise err carries the write result, and
		/// 0 means success.
		/// </summary>
		public unsafe override int SerializeToFile(BufferedIO outStream, int outStreamOffset, ref int err)
		{
			// A missing copy fails with 5023 before the size is checked; the bytes written below
			// come from GetIS2DataPtr.
			if (this.m_fullCalDataSet.GetBlock() == null)
			{
				err = 5023;
				return -1;
			}
			DataSerializer dataSerializer = ((DataSegment)this.m_dataHost).GetLoader().GetDataSerializer();
			int dataSize = (int)this.GetIS2DataSizeBytes();
			if (null != this.GetIS2DataPtr() && dataSize == 544)
			{
				int writeResult = outStream.Write(this.GetIS2DataPtr(), 544, outStreamOffset, true);
				err = writeResult;
				if (writeResult == 0)
				{
					return 544;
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
			ROMULUS_CALIBRATION_DATA_V2* calDataPtr_V = this.GetCalDataPtr_V2();
			// Returns 0 rather than failing when there is no copy.
			if (0 != (long)calDataPtr_V)
			{
				return calDataPtr_V->m_computationID;
			}
			return 0;
		}

		/// <summary>
		/// This layout holds a single range, so the argument is ignored and the stored selection is
		/// returned.
		/// </summary>
		public unsafe override int GetCalRangeClassifier(int selectedRange)
		{
			ROMULUS_CALIBRATION_DATA_V2* calDataPtr_V = this.GetCalDataPtr_V2();
			if (0 != (long)calDataPtr_V)
			{
				return calDataPtr_V->m_selectedCalRange;
			}
			return 0;
		}

		public unsafe override float GetLowestCalTempC(int selectedRange)
		{
			if (!this.IsInitialized())
			{
				return 0f;
			}
			// selectedRange is ignored here and in the other temperature getters, since this
			// layout has one range.
			return this.GetCalDataPtr_V2()->m_lowestCalTemp;
		}

		public unsafe override float GetHighestCalTempC(int selectedRange)
		{
			if (!this.IsInitialized())
			{
				return 0f;
			}
			return this.GetCalDataPtr_V2()->m_highestCalTemp;
		}

		/// <summary>
		/// When both valid-range bounds are stored as 0, they are filled in from the displayable
		/// range narrowed by 1 degree at each end and written back into the block. For example,
		/// -20..120 gives -19..119. The min and max getters share this rule, so whichever is called
		/// first sets both.
		/// </summary>
		public unsafe override float GetCalRangeMinTempC(int selectedRange)
		{
			if (!this.IsInitialized())
			{
				return 0f;
			}
			ROMULUS_CALIBRATION_DATA_V2* calDataPtr_V = this.GetCalDataPtr_V2();
			// The bounds count as unset only when both are exactly zero; if only one bound is
			// zero, it is returned unchanged.
			if (0d == calDataPtr_V->m_minValidRangeTemp && 0d == calDataPtr_V->m_maxValidRangeTemp)
			{
				calDataPtr_V->m_minValidRangeTemp = calDataPtr_V->m_minDisplayableTemp + 1f;
				calDataPtr_V->m_maxValidRangeTemp = calDataPtr_V->m_maxDisplayableTemp - 1f;
			}
			return calDataPtr_V->m_minValidRangeTemp;
		}

		public unsafe override float GetCalRangeMaxTempC(int selectedRange)
		{
			if (!this.IsInitialized())
			{
				return 0f;
			}
			ROMULUS_CALIBRATION_DATA_V2* calDataPtr_V = this.GetCalDataPtr_V2();
			if (0d == calDataPtr_V->m_minValidRangeTemp && 0d == calDataPtr_V->m_maxValidRangeTemp)
			{
				calDataPtr_V->m_minValidRangeTemp = calDataPtr_V->m_minDisplayableTemp + 1f;
				calDataPtr_V->m_maxValidRangeTemp = calDataPtr_V->m_maxDisplayableTemp - 1f;
			}
			return calDataPtr_V->m_maxValidRangeTemp;
		}

		public unsafe override float GetMinDisplayableTempC(int selectedRange)
		{
			if (!this.IsInitialized())
			{
				return 0f;
			}
			return this.GetCalDataPtr_V2()->m_minDisplayableTemp;
		}

		public unsafe override float GetMaxDisplayableTempC(int selectedRange)
		{
			if (!this.IsInitialized())
			{
				return 0f;
			}
			return this.GetCalDataPtr_V2()->m_maxDisplayableTemp;
		}

		protected virtual unsafe ROMULUS_CALIBRATION_DATA_V2* GetCalDataPtr_V2()
		{
			// Points at the start of the private copy made in the constructor.
			return (ROMULUS_CALIBRATION_DATA_V2*)this.m_fullCalDataSet.op_MemberSelection().GetMemoryPtrDirect();
		}

		/// <summary>
		/// The temperature table starts 64 bytes into this layout. The filter table begins 400
		/// bytes later, at offset 464, which matches 50 entries of 8 bytes.
		/// </summary>
		protected unsafe override TempTab_t* GetTempTabPtr()
		{
			ROMULUS_CALIBRATION_DATA_V2* calDataPtr_V = this.GetCalDataPtr_V2();
			if (0 != (long)calDataPtr_V)
			{
				return (TempTab_t*)((long)calDataPtr_V + 64L);
			}
			return null;
		}

		protected unsafe override FilterTab_t* GetFilterTabPtr()
		{
			ROMULUS_CALIBRATION_DATA_V2* calDataPtr_V = this.GetCalDataPtr_V2();
			if (0 != (long)calDataPtr_V)
			{
				return (FilterTab_t*)((long)calDataPtr_V + 464L);
			}
			return null;
		}

		[return: MarshalAs(UnmanagedType.U1)]
		protected unsafe override bool ChangeEndianess(IO_STAGE ioStage)
		{
			DataSerializer dataSerializer = ((DataSegment)this.m_dataHost).GetLoader().GetDataSerializer();
			// Swapping applies only to a little-endian serializer and a block of exactly
			// CAL_DATA_SIZE bytes; otherwise false is returned and nothing changes.
			if (dataSerializer.IsLittleEndianSerializer() && this.GetIS2DataSizeBytes() == CAL_DATA_SIZE)
			{
				// When the file and platform byte orders already agree, the block is left as is
				// and true is still returned.
				if (dataSerializer.IsLittleEndianSerializer() != DataSerializer.IsLittleEndianPlatform())
				{
					byte* is2DataPtr = this.GetIS2DataPtr();
					byte* cursor = is2DataPtr;
					// headerWords counts the 4-byte words from the block start up to 16 bytes past
					// the layout start.
					uint headerWords = (uint)((((byte*)this.GetCalDataPtr_V2() + 16) - cursor) >> 2);
					DataSerializer.ChangeEndianess((void*)cursor, headerWords, 4U);
					uint headerBytes = headerWords << 2;
					cursor += headerBytes;
					// One 8-byte value follows the header and is swapped as a unit, then the rest
					// of the 544 bytes is swapped as 4-byte words. With a 16-byte header, that is
					// 4 words, then one 8-byte value at offset 16, then (536 - 16) / 4 = 130
					// words, ending at byte 544.
					DataSerializer.ChangeEndianess((void*)cursor, 1U, 8U);
					DataSerializer.ChangeEndianess((void*)(cursor + 8), 536U - (headerWords << 2) >> 2, 4U);
				}
				return true;
			}
			return false;
		}

		[return: MarshalAs(UnmanagedType.U1)]
		protected unsafe override bool IsLoadedDataValid()
		{
			bool result = false;
			ROMULUS_CALIBRATION_DATA_V2* calDataPtr_V = this.GetCalDataPtr_V2();
			// The block must carry version 2, embedded size 544, m_thcisize 44 and m_computationID
			// 6, and every listed float must be finite before the range checks run.
			if (calDataPtr_V != null && this.GetIS2DataEmbeddedVersion() == 2U && (ulong)this.GetIS2DataEmbeddedSize() == (ulong)((long)((ulong)544)) && calDataPtr_V->m_thcisize == 44 && calDataPtr_V->m_computationID == 6 && !float.IsNaN(calDataPtr_V->m_lowestCalTemp) && !float.IsInfinity(calDataPtr_V->m_lowestCalTemp) && !float.IsNaN(calDataPtr_V->m_highestCalTemp) && !float.IsInfinity(calDataPtr_V->m_highestCalTemp) && !float.IsNaN(calDataPtr_V->m_minDisplayableTemp) && !float.IsInfinity(calDataPtr_V->m_minDisplayableTemp) && !float.IsNaN(calDataPtr_V->m_maxDisplayableTemp) && !float.IsInfinity(calDataPtr_V->m_maxDisplayableTemp) && !float.IsNaN(calDataPtr_V->m_resolution) && !float.IsInfinity(calDataPtr_V->m_resolution) && !float.IsNaN(calDataPtr_V->m_offset) && !float.IsInfinity(calDataPtr_V->m_offset))
			{
				float highestCalTemp = calDataPtr_V->m_highestCalTemp;
				// The ranges must be ordered, the lowest calibration temperature must be at least
				// -250, and the calibrated span must be above 5 degrees; for example, -20 to -16
				// spans 4 and fails. The valid-range bounds need only be finite, since the getters
				// fill in a pair of zeros later.
				if (calDataPtr_V->m_lowestCalTemp < highestCalTemp && calDataPtr_V->m_minDisplayableTemp < calDataPtr_V->m_maxDisplayableTemp && calDataPtr_V->m_lowestCalTemp >= -250f && (double)highestCalTemp - calDataPtr_V->m_lowestCalTemp > 5.0 && !float.IsNaN(calDataPtr_V->m_minValidRangeTemp) && !float.IsInfinity(calDataPtr_V->m_minValidRangeTemp) && !float.IsNaN(calDataPtr_V->m_maxValidRangeTemp) && !float.IsInfinity(calDataPtr_V->m_maxValidRangeTemp))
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
		/// Must match the layout size used in loading, validation and serialization.
		/// </summary>
		private const uint CAL_DATA_SIZE = 544U;

		/// <summary>
		/// Owned by this object and freed in Dispose; the getters read the layout through it.
		/// </summary>
		private readonly MemoryBlockHandle m_fullCalDataSet;
	}
}
