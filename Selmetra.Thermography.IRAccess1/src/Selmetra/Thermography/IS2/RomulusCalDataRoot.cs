/*
 * Abstract base for calibration data: subclasses supply the range queries and raw pointers to the
 * temperature and filter tables, and this class builds lookups on top of them.
 * ComputeEnergyFromTemperature walks the temperature table, while the sensor-value bounds are
 * taken from the displayable temperature limits.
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
	internal abstract class RomulusCalDataRoot : IS2DataProxy, IRomulusCalData
	{
		[return: MarshalAs(UnmanagedType.U1)]
		public abstract bool IsInitialized();

		public abstract int GetComputationID();

		public abstract int GetCalRangeClassifier(int selectedRange);

		public abstract float GetLowestCalTempC(int selectedRange);

		public abstract float GetHighestCalTempC(int selectedRange);

		public abstract float GetCalRangeMinTempC(int selectedRange);

		public abstract float GetCalRangeMaxTempC(int selectedRange);

		public abstract float GetMinDisplayableTempC(int selectedRange);

		public abstract float GetMaxDisplayableTempC(int selectedRange);

		protected abstract unsafe TempTab_t* GetTempTabPtr();

		protected abstract unsafe FilterTab_t* GetFilterTabPtr();

		protected RomulusCalDataRoot(IS2DataHost dataHost, TI_FAMILY tiDeviceFamily, MemoryBlockHandle calData) : base(dataHost, tiDeviceFamily, calData)
		{
		}

		/// <summary>
		/// Both valid sensor bounds are 0 unless a subclass overrides them.
		/// </summary>
		public virtual int GetMinValidSensorValue()
		{
			return 0;
		}

		public virtual int GetMaxValidSensorValue()
		{
			return 0;
		}

		public unsafe virtual float ComputeEnergyFromTemperature(float bgTempC)
		{
			// Uninitialized data yields 0 without touching the table pointer.
			if (!this.IsInitialized())
			{
				return 0f;
			}
			int i = 0;
			TempTab_t* tempTabPtr = this.GetTempTabPtr();
			float result = 0f;
			// The table is read as 50 entries of 8 bytes: a float temperature at offset 0 and a
			// float energy at offset 4, so entry 3 sits at byte 24 with its energy at byte 28.
			while (i < 50)
			{
				float tableTemp = *(float*)(i * 8 + (long)tempTabPtr);
				// Both comparisons together accept only an exact match; a temperature between
				// entries falls through and returns 0.
				if (bgTempC >= tableTemp && bgTempC <= tableTemp)
				{
					result = *(float*)(i * 8 + (long)tempTabPtr + 4L);
					return result;
				}
				i++;
			}
			return result;
		}

		public virtual int GetLowestPossibleSensorValue(int selectedRange)
		{
			// The cast truncates toward zero, so 249.7 becomes 249 and -20.5 becomes -20.
			return (int)this.GetMinDisplayableTempC(selectedRange);
		}

		public virtual int GetHighestPossibleSensorValue(int selectedRange)
		{
			return (int)this.GetMaxDisplayableTempC(selectedRange);
		}

		/// <summary>
		/// The disposing flag is passed to the base unchanged.
		/// </summary>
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
