/*
 * Exposes a Nemesis calibration block through getters that read fixed offsets from the pointer a
 * subclass returns from GetCalDataPtr. A null pointer means not initialized, and every reading
 * getter then returns 0 or null. Most getters take a range argument that the reads do not use, so
 * each returns the same field for any range. ComputeEnergyFromTemperature evaluates the piecewise
 * quadratic curve stored at byte 100, and the static validators check that curve segment by
 * segment.
 */
using ClrMarshal;
using Selmetra.Thermography.IRAccess;
using Selmetra.Thermography.IRData;
using System.Runtime.ExceptionServices;
using System.Runtime.InteropServices;

namespace Selmetra.Thermography.IS2
{
	internal abstract class NemesisCalDataRoot : IS2DataProxy, INemesisCalData
	{
		protected abstract unsafe void* GetCalDataPtr();

		protected NemesisCalDataRoot(IS2DataHost dataHost, TI_FAMILY tiDeviceFamily, MemoryBlockHandle calData)
			: base(dataHost, tiDeviceFamily, calData)
		{
		}

		[return: MarshalAs(UnmanagedType.U1)]
		public virtual unsafe bool IsInitialized()
		{
			bool result;
			if (GetCalDataPtr() == null)
			{
				result = false;
			}
			else
			{
				result = true;
			}
			return result;
		}

		public virtual unsafe int GetComputationID()
		{
			int result;
			if (!IsInitialized())
			{
				result = 0;
			}
			else
			{
				result = *(int*)((byte*)GetCalDataPtr() + 24);
			}
			return result;
		}

		public virtual unsafe int GetCalRangeClassifier(int selectedRange)
		{
			int result;
			if (!IsInitialized())
			{
				result = 0;
			}
			else
			{
				result = *(int*)((byte*)GetCalDataPtr() + 52);
			}
			return result;
		}

		public virtual unsafe float GetLowestCalTempC(int selectedRange)
		{
			if (!IsInitialized())
			{
				return 0f;
			}
			return *(float*)((byte*)GetCalDataPtr() + 36);
		}

		public virtual unsafe float GetHighestCalTempC(int selectedRange)
		{
			if (!IsInitialized())
			{
				return 0f;
			}
			return *(float*)((byte*)GetCalDataPtr() + 40);
		}

		public virtual unsafe float GetCalRangeMinTempC(int selectedRange)
		{
			if (!IsInitialized())
			{
				return 0f;
			}
			// GetLowestCalTempC and GetCalRangeMinTempC both read byte 36, and the two matching
			// max getters both read byte 40.
			return *(float*)((byte*)GetCalDataPtr() + 36);
		}

		public virtual unsafe float GetCalRangeMaxTempC(int selectedRange)
		{
			if (!IsInitialized())
			{
				return 0f;
			}
			return *(float*)((byte*)GetCalDataPtr() + 40);
		}

		public virtual unsafe float GetMinDisplayableTempC(int selectedRange)
		{
			if (!IsInitialized())
			{
				return 0f;
			}
			return *(float*)((byte*)GetCalDataPtr() + 28);
		}

		public virtual unsafe float GetMaxDisplayableTempC(int selectedRange)
		{
			if (!IsInitialized())
			{
				return 0f;
			}
			return *(float*)((byte*)GetCalDataPtr() + 32);
		}

		/// <summary>
		/// These give the full unsigned 16-bit sensor range, 0..65535. The valid sub-range comes
		/// from GetMin/MaxValidSensorValue, which return 0 here until a subclass overrides them.
		/// </summary>
		public virtual int GetLowestPossibleSensorValue(int selectedRange)
		{
			return 0;
		}

		public virtual int GetHighestPossibleSensorValue(int selectedRange)
		{
			return 65535;
		}

		public virtual int GetMinValidSensorValue()
		{
			return 0;
		}

		public virtual int GetMaxValidSensorValue()
		{
			return 0;
		}

		public virtual unsafe float* GetNCoeffsPtr()
		{
			float* result;
			if (!IsInitialized())
			{
				result = null;
			}
			else
			{
				// Five floats start at byte 64. The D coefficients follow at byte 84 with four
				// floats, and the curve begins at byte 100.
				result = (float*)((byte*)GetCalDataPtr() + 64);
			}
			return result;
		}

		public virtual unsafe float* GetDCoeffsPtr()
		{
			float* result;
			if (!IsInitialized())
			{
				result = null;
			}
			else
			{
				result = (float*)((byte*)GetCalDataPtr() + 84);
			}
			return result;
		}

		public virtual unsafe float ComputeEnergyFromTemperature(float bgTempC)
		{
			if (!IsInitialized())
			{
				return 0f;
			}
			byte* calData = (byte*)GetCalDataPtr();
			int segmentIndex = -1;
			// The segment count is at byte 100. Segment i starts at byte 104 + 20*i, with its
			// start temperature at +0, its end temperature at +4, and its quadratic, linear and
			// constant terms at +8, +12 and +16.
			int numSegments = *(int*)(calData + 100);
			if (numSegments <= 0)
			{
				return 0f;
			}

			// each segment holds its start and end temperature followed by its coefficients
			byte* segmentEnd = calData + 108;
			for (int i = 0; i < numSegments; i++, segmentEnd += 20)
			{
				// Bounds are inclusive, so at a shared boundary the lower-index segment wins; a
				// NaN temperature matches no segment.
				if (bgTempC >= *(float*)(segmentEnd - 4) && bgTempC <= *(float*)segmentEnd)
				{
					segmentIndex = i;
					break;
				}
			}

			if (segmentIndex < 0)
			{
				// Below the first segment's start, the first segment is extrapolated. Above the
				// last segment's end (byte 88 + 20*n, e.g. 128 for two segments), the last one is.
				// A temperature in a gap between segments, or a NaN, returns 0.
				if (bgTempC < *(float*)(calData + 104))
				{
					segmentIndex = 0;
				}
				else
				{
					if (bgTempC > *(float*)(calData + numSegments * 20 + 88))
					{
						segmentIndex = numSegments - 1;
					}
					if (segmentIndex < 0)
					{
						return 0f;
					}
				}
			}

			byte* segment = calData + segmentIndex * 20;
			// The result is a*T*T + b*T + c using that segment's terms; e.g. a=0.001, b=2, c=5 at
			// T=10 gives 0.1 + 20 + 5 = 25.1.
			return (float)((double)(*(float*)(segment + 116)) * bgTempC + *(float*)(segment + 120) + (double)(*(float*)(segment + 112)) * bgTempC * bgTempC);
		}

		public virtual unsafe float ComputePSpanWeights_VAR3(int minPValue, int maxPValue, uint* minTableIndex, uint* maxTableIndex, float* weightsTable, uint weightsTableLength, [MarshalAs(UnmanagedType.U1)] bool zeroWeightsTable)
		{
			return 0f;
		}

		[return: MarshalAs(UnmanagedType.U1)]
		protected static unsafe bool IsUInverseCurveSegmentValid(UINVERSE_CURVE_SEGMENT_V1* curveSegment)
		{
			float* values = (float*)curveSegment;
			bool result;
			// A segment passes only if all five floats are finite and its start is strictly below
			// its end; the coefficients' signs and sizes are not checked.
			if (!float.IsNaN(values[0]) && !float.IsInfinity(values[0]) && !float.IsNaN(values[1]) && !float.IsInfinity(values[1]) && !float.IsNaN(values[2]) && !float.IsInfinity(values[2]) && !float.IsNaN(values[3]) && !float.IsInfinity(values[3]) && !float.IsNaN(values[4]) && !float.IsInfinity(values[4]))
			{
				if ((double)values[0] >= (double)values[1])
				{
					result = false;
				}
				else
				{
					result = true;
				}
			}
			else
			{
				result = false;
			}
			return result;
		}

		[return: MarshalAs(UnmanagedType.U1)]
		protected static unsafe bool IsUInverseCurveValid(UINVERSE_CURVE_V1* curve)
		{
			uint numSegments = (uint)(*(int*)curve);
			// A curve must have 1 to 3 segments. A negative stored count becomes a huge unsigned
			// value and is rejected here too.
			if (numSegments == 0u || numSegments > 3u)
			{
				return false;
			}
			byte* segment = (byte*)curve + 4;
			for (uint i = 0u; i < (uint)(*(int*)curve); i++, segment += 20)
			{
				if (!IsUInverseCurveSegmentValid((UINVERSE_CURVE_SEGMENT_V1*)segment))
				{
					return false;
				}
			}
			return true;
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
