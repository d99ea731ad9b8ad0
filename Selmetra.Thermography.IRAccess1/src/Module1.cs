/*
 * Static helpers shared by the thermography reading code for pixel buffers, file metadata and
 * temperature values. The pixel-buffer routines take a row-major buffer as a pointer, width and
 * height. Over a rectangle of it they find min/max indices or the mean and standard deviation, and
 * they can rebuild frames by integrating row or frame deltas. Fixed-point routines map
 * temperatures to and from a piecewise-quadratic scale so that emissivity and a background
 * temperature can be applied or removed, with IntegerSquareRoot serving the reverse mapping. Other
 * groups read UTF-16, ANSI and length-prefixed strings from raw buffers, decode packed timestamps
 * to DateTime ticks, and walk a SegmentDescriptorList to locate segments and build an identity
 * Guid; methods that can fail mostly report an int status, 0 on success, instead of throwing.
 */
using System;
using System.Drawing;
using System.Runtime.InteropServices;
using System.Security;
using System.Text;
using ClrMarshal;
using Selmetra.Thermography.IRAccess;
using Selmetra.Thermography.IRImage;
using Selmetra.Thermography.IS2;
using Selmetra.Thermography.LibSupport1;
using Microsoft.Win32.SafeHandles;

internal partial class Module1
{
	/// <summary>
	/// Maps a sensor width to a square box: widths 120 and 160 give 48 by 48, 320 gives 96 by 96,
	/// and any other width gives 1 by 1, so the size is never empty.
	/// </summary>
	internal static Size GetCenterBoxSize(int irSensorWidth)
	{
		Size result;
		if (irSensorWidth != 120)
		{
			if (irSensorWidth != 160)
			{
				if (irSensorWidth != 320)
				{
					result = new Size(1, 1);
				}
				else
				{
					result = new Size(96, 96);
				}
			}
			else
			{
				result = new Size(48, 48);
			}
		}
		else
		{
			result = new Size(48, 48);
		}
		return result;
	}

	/// <summary>
	/// Places the box from GetCenterBoxSize near the middle of the sensor, one pixel up and left of
	/// the exact centre, and returns Rectangle.Empty when the guard below fails.
	/// </summary>
	internal static Rectangle GetCenterBoxRect(int irSensorWidth, int irSensorHeight)
	{
		Size size = Module1.GetCenterBoxSize(irSensorWidth);
		Rectangle result;
		// The box side is compared with the sensor height, not its width, so a box is produced
		// only when its side is smaller than that height; a 1 by 1 box passes for any height above
		// 1.
		if (size.Width > 0 && irSensorHeight > 0 && size.Width < irSensorHeight)
		{
			// Worked example for 320 by 240: side 96, left = (224 >> 1) - 1 = 111, top = (144 >>
			// 1) - 1 = 71, right 206 and bottom 166, so the returned width and height are both 95.
			int boxLeft = (irSensorWidth - size.Width >> 1) - 1;
			int boxTop = (irSensorHeight - size.Height >> 1) - 1;
			int boxRight = boxLeft + size.Width - 1;
			int boxBottom = boxTop + size.Height - 1;
			result = new Rectangle(boxLeft, boxTop, boxRight - boxLeft, boxBottom - boxTop);
		}
		else
		{
			result = Rectangle.Empty;
		}
		return result;
	}

	/// <summary>
	/// Returns the OS handle wrapped by sfh as a raw pointer, or null when the wrapper holds no
	/// handle object or the handle is zero or minus one. The value comes from DangerousGetHandle,
	/// which takes no reference, so the pointer is usable only while sfh keeps the handle open.
	/// </summary>
	internal unsafe static void* GetHandlePointer(AudioFileHandle sfh)
	{
		void* result;
		// This test runs before the validity check, because that check needs the wrapped handle
		// object to exist.
		if (sfh.GetHandle() == null)
		{
			result = null;
		}
		else if (((SafeHandleZeroOrMinusOneIsInvalid)sfh.op_MemberSelection()).IsInvalid)
		{
			result = null;
		}
		else
		{
			result = sfh.op_MemberSelection().DangerousGetHandle().ToPointer();
		}
		return result;
	}

	/// <summary>
	/// Scans the rectangle row by row in a buffer whose row stride is dataWidth and writes flat
	/// indices (row * dataWidth + column) of the smallest and largest values. The comparisons are
	/// strict, so on ties the first cell in scan order wins. Returns 87 without touching the
	/// outputs for a null buffer, non-positive dimensions, a rectangle larger than the buffer or a
	/// negative origin, and 0 otherwise.
	/// </summary>
	internal unsafe static int FindMinMaxIndices(short* data, int dataWidth, int dataHeight, Rectangle areaOfInterest, ref int minValueIdx, ref int maxValueIdx)
	{
		int result;
		if (data != null && dataWidth > 0 && dataHeight > 0)
		{
			if (areaOfInterest.Width > 0 && areaOfInterest.Height > 0 && areaOfInterest.Width <= dataWidth && areaOfInterest.Height <= dataHeight && areaOfInterest.Top >= 0 && areaOfInterest.Left >= 0)
			{
				// The defaults are the rectangle origin, so if every value equals the first one,
				// both outputs report that cell.
				int minIdx = areaOfInterest.Left + areaOfInterest.Top * dataWidth;
				int maxIdx = minIdx;
				int rowsLeft = Math.Min(dataHeight, areaOfInterest.Height);
				int columnCount = Math.Min(dataWidth, areaOfInterest.Width);
				int left = areaOfInterest.Left;
				int top = areaOfInterest.Top;
				int rowStartIdx = left + top * dataWidth;
				short firstValue = data[rowStartIdx];
				short minValue = firstValue;
				short maxValue = firstValue;
				if (0 < rowsLeft)
				{
					while (true)
					{
						// idx restarts at the left edge of the current row, and adding dataWidth
						// per row keeps the column fixed. Example: with dataWidth 10, a 3 by 2
						// rectangle at (2,1) visits 12-14, then 22-24.
						int idx = rowStartIdx;
						int remaining;
						if (0 < columnCount)
						{
							int columnsLeft = columnCount;
							do
							{
								short value = data[idx];
								if (value < minValue)
								{
									minValue = value;
									minIdx = idx;
								}
								if (value > maxValue)
								{
									maxValue = value;
									maxIdx = idx;
								}
								idx++;
								columnsLeft--;
								remaining = columnsLeft;
							}
							while (0 < remaining);
						}
						rowStartIdx += dataWidth;
						rowsLeft--;
						remaining = rowsLeft;
						if (!(0 < remaining))
						{
							break;
						}
					}
				}
				minValueIdx = minIdx;
				maxValueIdx = maxIdx;
				result = 0;
			}
			else
			{
				result = 87;
			}
		}
		else
		{
			result = 87;
		}
		return result;
	}

	/// <summary>
	/// Same scan as the short overload but for unsigned 16-bit samples, so the ordering is
	/// unsigned: 0xFFFF counts as the largest value, not as -1.
	/// </summary>
	internal unsafe static int FindMinMaxIndices(ushort* data, int dataWidth, int dataHeight, Rectangle areaOfInterest, ref int minValueIdx, ref int maxValueIdx)
	{
		int result;
		if (data != null && dataWidth > 0 && dataHeight > 0)
		{
			if (areaOfInterest.Width > 0 && areaOfInterest.Height > 0 && areaOfInterest.Width <= dataWidth && areaOfInterest.Height <= dataHeight && areaOfInterest.Top >= 0 && areaOfInterest.Left >= 0)
			{
				int minIdx = areaOfInterest.Left + areaOfInterest.Top * dataWidth;
				int maxIdx = minIdx;
				int rowsLeft = Math.Min(dataHeight, areaOfInterest.Height);
				int columnCount = Math.Min(dataWidth, areaOfInterest.Width);
				int left = areaOfInterest.Left;
				int top = areaOfInterest.Top;
				int rowStartIdx = left + top * dataWidth;
				ushort firstValue = data[rowStartIdx];
				ushort minValue = firstValue;
				ushort maxValue = firstValue;
				if (0 < rowsLeft)
				{
					while (true)
					{
						int idx = rowStartIdx;
						int remaining;
						if (0 < columnCount)
						{
							int columnsLeft = columnCount;
							do
							{
								ushort value = data[idx];
								if (value < minValue)
								{
									minValue = value;
									minIdx = idx;
								}
								if (value > maxValue)
								{
									maxValue = value;
									maxIdx = idx;
								}
								idx++;
								columnsLeft--;
								remaining = columnsLeft;
							}
							while (0 < remaining);
						}
						rowStartIdx += dataWidth;
						rowsLeft--;
						remaining = rowsLeft;
						if (!(0 < remaining))
						{
							break;
						}
					}
				}
				minValueIdx = minIdx;
				maxValueIdx = maxIdx;
				result = 0;
			}
			else
			{
				result = 87;
			}
		}
		else
		{
			result = 87;
		}
		return result;
	}

	internal static int FitRangeWithin(float minRangeInterval, float rangeEpsilon, float containingMin, float containingMax, ref float containedMin, ref float containedMax)
	{
		int result;
		if (minRangeInterval <= 0f)
		{
			result = 87;
		}
		else
		{
			if (containingMin >= containingMax)
			{
				result = 87;
			}
			else if ((double)containingMax - (double)containingMin < (double)minRangeInterval - (double)rangeEpsilon)
			{
				result = 87;
			}
			else
			{
				float newMin = Math.Min(containedMin, containedMax);
				float newMax = Math.Max(containedMin, containedMax);
				if ((double)newMax - (double)newMin < (double)minRangeInterval)
				{
					newMax = (float)((double)newMin + (double)minRangeInterval);
				}
				if (newMin < containingMin)
				{
					newMin = containingMin;
				}
				double highestMin = (double)containingMax - (double)minRangeInterval;
				if (newMin > highestMin)
				{
					newMin = Math.Max(containingMin, (float)highestMin);
				}
				double lowestMax = (double)minRangeInterval + (double)containingMin;
				if (newMax < lowestMax)
				{
					newMax = Math.Min(containingMax, (float)lowestMax);
				}
				if (newMax > containingMax)
				{
					newMax = containingMax;
				}
				containedMin = newMin;
				containedMax = newMax;
				result = 0;
			}
		}
		return result;
	}

	/// <summary>
	/// Feeds every cell of the rectangle, row by row, into a StdDev accumulator and reports its
	/// average and standard deviation. Both outputs are zeroed before validation, so a call that
	/// returns 87 leaves them at 0.0.
	/// </summary>
	internal unsafe static int GetAreaAverageAndStdDev(float* data, int dataWidth, int dataHeight, Rectangle areaOfInterest, ref double areaAvg, ref double areaStdDev)
	{
		areaStdDev = 0.0;
		areaAvg = 0.0;
		int result;
		if (data != null && dataWidth > 0 && dataHeight > 0)
		{
			if (areaOfInterest.Width > 0 && areaOfInterest.Height > 0 && areaOfInterest.Width <= dataWidth && areaOfInterest.Height <= dataHeight && areaOfInterest.Top >= 0 && areaOfInterest.Left >= 0)
			{
				StdDev stdDev = StdDev.GetEmpty();
				int rowCount = Math.Min(dataHeight, areaOfInterest.Height);
				int columnCount = Math.Min(dataWidth, areaOfInterest.Width);
				int left = areaOfInterest.Left;
				int top = areaOfInterest.Top;
				if (0 < rowCount)
				{
					// rowStart points at the top-left cell of the rectangle; advancing it by
					// dataWidth each row keeps the left edge while cell walks across the columns.
					float* rowStart = data + (top * dataWidth + left);
					int rowsLeft = rowCount;
					do
					{
						if (0 < columnCount)
						{
							float* cell = rowStart;
							int columnsLeft = columnCount;
							do
							{
								stdDev.AppendValue(*cell);
								cell++;
								columnsLeft--;
							}
							while (0 < columnsLeft);
						}
						rowStart += dataWidth;
						rowsLeft--;
					}
					while (0 < rowsLeft);
				}
				areaAvg = stdDev.GetAvg();
				areaStdDev = stdDev.GetStdDeviation();
				result = 0;
			}
			else
			{
				result = 87;
			}
		}
		else
		{
			result = 87;
		}
		return result;
	}

	/// <summary>
	/// Same accumulation for double samples; pointer steps are counted in doubles, so dataWidth is
	/// still an element count, not a byte stride.
	/// </summary>
	internal unsafe static int GetAreaAverageAndStdDev(double* data, int dataWidth, int dataHeight, Rectangle areaOfInterest, ref double areaAvg, ref double areaStdDev)
	{
		areaStdDev = 0.0;
		areaAvg = 0.0;
		int result;
		if (data != null && dataWidth > 0 && dataHeight > 0)
		{
			if (areaOfInterest.Width > 0 && areaOfInterest.Height > 0 && areaOfInterest.Width <= dataWidth && areaOfInterest.Height <= dataHeight && areaOfInterest.Top >= 0 && areaOfInterest.Left >= 0)
			{
				StdDev stdDev = StdDev.GetEmpty();
				int rowCount = Math.Min(dataHeight, areaOfInterest.Height);
				int columnCount = Math.Min(dataWidth, areaOfInterest.Width);
				int left = areaOfInterest.Left;
				int top = areaOfInterest.Top;
				if (0 < rowCount)
				{
					double* rowStart = data + (top * dataWidth + left);
					int rowsLeft = rowCount;
					do
					{
						if (0 < columnCount)
						{
							double* cell = rowStart;
							int columnsLeft = columnCount;
							do
							{
								stdDev.AppendValue(*cell);
								cell++;
								columnsLeft--;
							}
							while (0 < columnsLeft);
						}
						rowStart += dataWidth;
						rowsLeft--;
					}
					while (0 < rowsLeft);
				}
				areaAvg = stdDev.GetAvg();
				areaStdDev = stdDev.GetStdDeviation();
				result = 0;
			}
			else
			{
				result = 87;
			}
		}
		else
		{
			result = 87;
		}
		return result;
	}

	/// <summary>
	/// Same row-major scan for 32-bit signed samples. The results are element offsets, which a
	/// caller turns into x = idx % dataWidth and y = idx / dataWidth.
	/// </summary>
	internal unsafe static int FindMinMaxIndices(int* data, int dataWidth, int dataHeight, Rectangle areaOfInterest, ref int minValueIdx, ref int maxValueIdx)
	{
		int result;
		if (data != null && dataWidth > 0 && dataHeight > 0)
		{
			if (areaOfInterest.Width > 0 && areaOfInterest.Height > 0 && areaOfInterest.Width <= dataWidth && areaOfInterest.Height <= dataHeight && areaOfInterest.Top >= 0 && areaOfInterest.Left >= 0)
			{
				int minIdx = areaOfInterest.Left + areaOfInterest.Top * dataWidth;
				int maxIdx = minIdx;
				int rowsLeft = Math.Min(dataHeight, areaOfInterest.Height);
				int columnCount = Math.Min(dataWidth, areaOfInterest.Width);
				int left = areaOfInterest.Left;
				int top = areaOfInterest.Top;
				int rowStartIdx = left + top * dataWidth;
				int firstValue = data[rowStartIdx];
				int minValue = firstValue;
				int maxValue = firstValue;
				if (0 < rowsLeft)
				{
					while (true)
					{
						int idx = rowStartIdx;
						int remaining;
						if (0 < columnCount)
						{
							int columnsLeft = columnCount;
							do
							{
								int value = data[idx];
								if (value < minValue)
								{
									minValue = value;
									minIdx = idx;
								}
								if (value > maxValue)
								{
									maxValue = value;
									maxIdx = idx;
								}
								idx++;
								columnsLeft--;
								remaining = columnsLeft;
							}
							while (0 < remaining);
						}
						rowStartIdx += dataWidth;
						rowsLeft--;
						remaining = rowsLeft;
						if (!(0 < remaining))
						{
							break;
						}
					}
				}
				minValueIdx = minIdx;
				maxValueIdx = maxIdx;
				result = 0;
			}
			else
			{
				result = 87;
			}
		}
		else
		{
			result = 87;
		}
		return result;
	}

	/// <summary>
	/// Scans float data column by column, each column from its bottom row up to its top row.
	/// Because the tests use &lt;= and &gt;=, every tie replaces the earlier hit, so among equal
	/// values the reported cell is the last one visited: the right-most column and, within it, the
	/// top-most row.
	/// </summary>
	internal unsafe static int FindMinMaxIndicesByColumn(float* data, int dataWidth, int dataHeight, Rectangle areaOfInterest, ref int minValueIdx, ref int maxValueIdx)
	{
		int result;
		if (data != null && dataWidth > 0 && dataHeight > 0)
		{
			if (areaOfInterest.Width > 0 && areaOfInterest.Height > 0 && areaOfInterest.Width <= dataWidth && areaOfInterest.Height <= dataHeight && areaOfInterest.Top >= 0 && areaOfInterest.Left >= 0)
			{
				int rowCount = Math.Min(dataHeight, areaOfInterest.Height);
				int columnCount = Math.Min(dataWidth, areaOfInterest.Width);
				int left = areaOfInterest.Left;
				int top = areaOfInterest.Top;
				// Both indices start at the bottom-left cell, the first cell the loop visits;
				// Bottom - 1 equals top + rowCount - 1 here because the height check keeps
				// rowCount equal to the rectangle height.
				int minIdx = (areaOfInterest.Bottom - 1) * dataWidth + left;
				int maxIdx = minIdx;
				float firstValue = data[minIdx];
				float minValue = firstValue;
				float maxValue = firstValue;
				for (int i = 0; i < columnCount; i++)
				{
					int row = rowCount - 1;
					if (row >= 0)
					{
						int rowStep = -dataWidth;
						// startIdx is the bottom cell of column i, and each step subtracts
						// dataWidth from both idx and the cell pointer to move one row up.
						// Example: with dataWidth 8, a 2 by 3 rectangle at (1,2) visits 33, 25, 17
						// in column 0 and 34, 26, 18 in column 1.
						int startIdx = left + ((row + top) * dataWidth + i);
						int idx = startIdx;
						float* cell = data + startIdx;
						do
						{
							float value = *cell;
							// A NaN cell is never picked up by these tests, since every comparison
							// with NaN is false.
							if (value <= minValue)
							{
								minValue = value;
								minIdx = idx;
							}
							if (value >= maxValue)
							{
								maxValue = value;
								maxIdx = idx;
							}
							row--;
							idx = rowStep + idx;
							cell -= dataWidth;
						}
						while (row >= 0);
					}
				}
				minValueIdx = minIdx;
				maxValueIdx = maxIdx;
				result = 0;
			}
			else
			{
				result = 87;
			}
		}
		else
		{
			result = 87;
		}
		return result;
	}

	/// <summary>
	/// Searches an ascending array of 16-bit values and returns the matching index, or the bitwise
	/// complement of the insertion point when the value is absent. Example with {10, 20, 30} and
	/// 25: mid 1 moves low to 2, mid 2 moves high to 1, and ~2 = -3 comes back. A count of 0
	/// returns ~0 = -1, and with duplicates any matching index may be returned.
	/// </summary>
	internal unsafe static int BinarySearch(short* data, int cntElements, short searchValue)
	{
		int low = 0;
		int high = cntElements - 1;
		while (low <= high)
		{
			// The midpoint is low plus half the span, so low + high is never formed and cannot
			// overflow.
			int mid = (high - low >> 1) + low;
			short value = data[mid];
			if (value < searchValue)
			{
				low = mid + 1;
			}
			else if (value > searchValue)
			{
				high = mid - 1;
			}
			else
			{
				return mid;
			}
		}
		return ~low;
	}

	/// <summary>
	/// Canonicalises fileName to a full path, looks up the type of its drive, and returns the path
	/// only when that type is neither 0 nor 1. err is 87 for a null or empty name, 2 for a rejected
	/// drive type, and otherwise whatever GetCanonicalFullPath or GetPathDriveType set; driveType
	/// is reset to 0 on each failure.
	/// </summary>
	internal static string GetCheckedFilePath(string fileName, ref int driveType, ref int err)
	{
		err = 0;
		driveType = 0;
		string result;
		if (string.IsNullOrEmpty(fileName))
		{
			err = 87;
			result = null;
		}
		else
		{
			// The StringHandle owns the path string: on success the string is taken out with
			// release(), and the finally block disposes the handle on every path.
			StringHandle pathHandle = new StringHandle(Module1.GetCanonicalFullPath(fileName, ref err));
			try
			{
				if (pathHandle.@get() == null)
				{
					result = null;
				}
				else
				{
					if (!Module1.GetPathDriveType(pathHandle.@get(), ref driveType, ref err))
					{
						driveType = 0;
						result = null;
					}
					else
					{
						if (driveType != 1 && driveType != 0)
						{
							result = pathHandle.release();
						}
						else
						{
							driveType = 0;
							err = 2;
							result = null;
						}
					}
				}
			}
			finally
			{
				((IDisposable)pathHandle).Dispose();
			}
		}
		return result;
	}

	/// <summary>
	/// Computes floor(sqrt(value)) by settling one result bit per pass, from bit 31 down to bit 0;
	/// values below 1 give 0. remainder always holds value minus the square of the root built so
	/// far.
	/// </summary>
	internal static long IntegerSquareRoot(long value)
	{
		uint bitPosition = 31U;
		uint bitValue = 2147483648U;
		uint rootSoFar = 0U;
		long result;
		if (value < 1L)
		{
			result = 0L;
		}
		else
		{
			ulong remainder = (ulong)value;
			uint previousBitPosition;
			do
			{
				// (root + b)^2 - root^2 = (2 * root + b) * b, and because b = 2^bitPosition the
				// multiplication is a shift. Example for 10: bit 1 tests 4 and keeps it (root 2,
				// remainder 6), then bit 0 tests 5 and keeps it (root 3, remainder 1), giving 3.
				ulong trialDelta = (ulong)(rootSoFar * 2U + bitValue) << (int)bitPosition;
				if (remainder >= trialDelta)
				{
					rootSoFar = bitValue + rootSoFar;
					remainder -= trialDelta;
				}
				bitValue >>= 1;
				// Testing the value saved before the decrement lets the pass for bit 0 run before
				// the unsigned counter wraps below zero.
				previousBitPosition = bitPosition;
				bitPosition -= 1U;
			}
			while (previousBitPosition != 0U);
			result = (long)((ulong)rootSoFar);
		}
		return result;
	}

	/// <summary>
	/// Maps a temperature held in fixed point with 10 fractional bits, as the callers' &lt;&lt; 10
	/// scaling produces, through a quadratic in its offset from 279706. The threshold at 566426
	/// selects one of two coefficient sets; the emissivity routines mix the results linearly.
	/// </summary>
	internal static long TemperatureToRadiance(long T)
	{
		long offsetT = T - 279706L;
		long result;
		if (T > 566426L)
		{
			// Division by a power of two is done with shifts here: offsetT * 11973 >> 11 scales by
			// 11973/2048, and the other branch's >> 10 divides by 1024.
			result = offsetT * offsetT / 385573L + (offsetT * 11973L >> 11) - 656379L;
		}
		else
		{
			result = offsetT * offsetT / 106363L + (offsetT * 1538L >> 10) + 76005L;
		}
		return result;
	}

	/// <summary>
	/// Maps a value on that scale back to a fixed-point temperature. It takes the integer square
	/// root of a shifted, scaled argument, with one branch above 1233052 and one at or below it,
	/// then adds 279706 back. Multiplying the argument by 1024 first makes the square root carry 5
	/// extra fractional bits, since sqrt(x * 1024) = 32 * sqrt(x); an argument below 1 yields a
	/// root of 0.
	/// </summary>
	internal static long RadianceToTemperature(long H)
	{
		long offsetT;
		if (H > 1233052L)
		{
			offsetT = ((Module1.IntegerSquareRoot((H + 3950909L) * 1024L) * 211L >> 11) - 5986L) * 192786L >> 10;
		}
		else
		{
			offsetT = ((Module1.IntegerSquareRoot((H - 16031L) * 1024L) * 201L >> 10) - 1538L) * 53182L >> 10;
		}
		return offsetT + 279706L;
	}

	/// <summary>
	/// Removes the background share and the emissivity from a measured temperature on the quadratic
	/// scale: R(t) / e - R(bg) * (1 - e) / e, converted back to a temperature. t is in hundredths,
	/// emissivity in hundredths of 1, bg_temp in thousandths, and the result is in hundredths. Any
	/// t above 127400 returns 227500 without computing anything.
	/// </summary>
	internal static int CompensateEmissivity(int t, int emissivity, int bg_temp)
	{
		long tFixed = (long)(t << 10) / 100L;
		// Example: emissivity 95 gives (95 << 10) / 100 = 972, so 1024 stands for an emissivity of
		// 1.
		long emissivityFixed = (long)(emissivity << 10) / 100L;
		long bgTempFixed = (long)(bg_temp << 10) / 1000L;
		int result;
		if (t > 127400)
		{
			result = 227500;
		}
		else
		{
			// An emissivity of 0 would give a divisor of 0, so it is raised to 1, about 0.001.
			if (emissivityFixed < 1L)
			{
				emissivityFixed = 1L;
			}
			// R(t) is shifted left by 10 before the division so the quotient stays in the same
			// 10-bit fixed point; the final * 100 >> 10 turns the temperature back into
			// hundredths.
			result = (int)(Module1.RadianceToTemperature((Module1.TemperatureToRadiance(tFixed) << 10) / emissivityFixed - Module1.TemperatureToRadiance(bgTempFixed) * (1024L - emissivityFixed) / emissivityFixed) * 100L >> 10);
		}
		return result;
	}

	/// <summary>
	/// Runs the mixing in the forward direction: it blends R(t) and R(bg) with weights e and 1 - e,
	/// then converts back to hundredths. Scales and the t &gt; 127400 cutoff match
	/// CompensateEmissivity. No floor on emissivity is needed because nothing is divided by it, and
	/// with emissivity 100, e is 1024, so the background term drops out.
	/// </summary>
	internal static int ApplyEmissivity(int t, int emissivity, int bg_temp)
	{
		long emissivityFixed = (long)(emissivity << 10) / 100L;
		int result;
		if (t > 127400)
		{
			result = 227500;
		}
		else
		{
			long objectRadiance = Module1.TemperatureToRadiance((long)(t << 10) / 100L);
			result = (int)(Module1.RadianceToTemperature(Module1.TemperatureToRadiance((long)(bg_temp << 10) / 1000L) * (1024L - emissivityFixed) + objectRadiance * emissivityFixed >> 10) * 100L >> 10);
		}
		return result;
	}

	/// <summary>
	/// Returns the position of the descriptor whose segment is the same instance as segment,
	/// compared by reference, or -1 if there is none; GetAt errors are not checked.
	/// </summary>
	internal static int FindSegmentIndex(SegmentDescriptorList descriptors, IS2DataHost segment)
	{
		int err = 0;
		int length = descriptors.GetLength();
		int result = -1;
		for (int i = 0; i < length; i++)
		{
			IS2SegmentDescriptor descriptor = descriptors.GetAt(i, ref err);
			if ((object)descriptor.GetSegmentObj() == (object)segment)
			{
				result = i;
				break;
			}
		}
		return result;
	}

	/// <summary>
	/// Returns the segment of the first descriptor that has file info, is recognised and reports an
	/// identity priority equal to priority, or null when the list ends without a match. A GetAt
	/// error also breaks with i below length, and then the segment last taken from a descriptor, or
	/// null if none was taken, is returned.
	/// </summary>
	internal static DataSegment FindIdentitySegment(SegmentDescriptorList descriptors, int priority)
	{
		int err = 0;
		int length = descriptors.GetLength();
		DataSegment segment = null;
		int i;
		for (i = 0; i < length; i++)
		{
			IS2SegmentDescriptor descriptor = descriptors.GetAt(i, ref err);
			if (err != 0)
			{
				break;
			}
			if (descriptor.HasFileInfo() && !descriptor.IsUnrecognized())
			{
				segment = descriptor.GetSegmentObj();
				int identityPriority = segment.GetIdentityPriority();
				// A negative identity priority never matches, even when priority itself is
				// negative.
				if (identityPriority >= 0 && identityPriority == priority)
				{
					break;
				}
			}
		}
		DataSegment result;
		if (i < length)
		{
			result = segment;
		}
		else
		{
			result = null;
		}
		return result;
	}

	/// <summary>
	/// Looks up the segment for each priority 0, 1, 2 and 3, in that order, feeds its identity data
	/// into one UUIDGenerator, and returns the Guid that generator produces. Priorities with no
	/// segment are skipped. Guid.Empty comes back when no priority matched or a feed failed, with
	/// err holding that failure; the finally block disposes the generator on every path.
	/// </summary>
	internal static Guid ComputeIdentityGuid(SegmentDescriptorList descriptors, ref int err)
	{
		err = 0;
		int priority = 0;
		descriptors.GetLength();
		bool found = false;
		Guid uuid = default(Guid);
		UUIDGenerator generator = new UUIDGenerator();
		try
		{
			do
			{
				DataSegment dataSegment = Module1.FindIdentitySegment(descriptors, priority);
				if (dataSegment != null)
				{
					found = true;
					err = dataSegment.FeedIdentityData(generator);
					if (err != 0)
					{
						break;
					}
				}
				priority++;
			}
			while (priority <= 3);
			if (err != 0)
			{
				return Guid.Empty;
			}
			if (!found)
			{
				return Guid.Empty;
			}
			// uuid is returned as StopGenerationGetUUID filled it, and its status comes back
			// through err.
			err = generator.StopGenerationGetUUID(ref uuid);
			return uuid;
		}
		finally
		{
			((IDisposable)generator).Dispose();
		}
	}

	/// <summary>
	/// Makes the saved file position of each descriptor current, in list order, and stops at the
	/// first GetAt error, which it returns; 0 means every descriptor was processed, including when
	/// the list is empty.
	/// </summary>
	internal static int RestoreSavedFilePositions(SegmentDescriptorList descriptors)
	{
		int err = 0;
		int length = descriptors.GetLength();
		for (int i = 0; i < length; i++)
		{
			IS2SegmentDescriptor descriptor = descriptors.GetAt(i, ref err);
			if (err != 0)
			{
				break;
			}
			descriptor.MakeSavedFilePosAsCurrent();
		}
		return err;
	}

	/// <summary>
	/// Reads a zero-terminated UTF-16 string, scanning at most bufferLengthBytes / 2 units, so an
	/// odd trailing byte is ignored. Returns 87 and null for a null buffer or fewer than 2 bytes,
	/// 13 and null when no terminator is found, 8 and null if allocation fails, and otherwise 0
	/// with strLength set to the number of units before the terminator.
	/// </summary>
	internal unsafe static string ReadUnicodeString(void* buffer, int bufferLengthBytes, [MarshalAs(UnmanagedType.U1)] bool lsbFirst, ref int errorCode, ref int strLength)
	{
		StringBuilder stringBuilder = null;
		strLength = -1;
		string result;
		if (buffer != null && bufferLengthBytes >= 2)
		{
			int maxChars = bufferLengthBytes >> 1;
			int i = 0;
			char* chars = (char*)buffer;
			while (i < maxChars)
			{
				if (chars[i] == '\0')
				{
					break;
				}
				i++;
			}
			if (i < maxChars)
			{
				string str = null;
				if (i == 0)
				{
					strLength = 0;
					errorCode = 0;
					result = string.Empty;
				}
				else
				{
					try
					{
						// With lsbFirst the units are copied as they lie in memory; otherwise the
						// two bytes of each unit are swapped, so 0x4100 becomes 0x0041.
						if (lsbFirst)
						{
							IntPtr s = new IntPtr(buffer);
							str = Marshal.PtrToStringUni(s, i);
						}
						else
						{
							stringBuilder = new StringBuilder(i);
							for (int j = 0; j < i; j++)
							{
								char c = chars[j];
								stringBuilder.Append((char)(((int)c & 255) << 8 | (int)(c >> 8)));
							}
							str = stringBuilder.ToString();
						}
					}
					catch (OutOfMemoryException)
					{
						errorCode = 8;
						result = null;
						return result;
					}
					strLength = str.Length;
					errorCode = 0;
					result = str;
				}
			}
			else
			{
				errorCode = 13;
				result = null;
			}
		}
		else
		{
			errorCode = 87;
			result = null;
		}
		return result;
	}

	/// <summary>
	/// The scan limit is the full byte count, so the whole buffer is searched for the terminating
	/// zero byte.
	/// </summary>
	internal unsafe static string ReadAnsiString(void* buffer, int bufferLengthBytes, ref int errorCode, ref int strLength)
	{
		// Result codes match ReadUnicodeString: 87 for a null buffer or fewer than 2 bytes, 13
		// without a zero byte, 8 on allocation failure, and 0 otherwise with strLength set to the
		// length of the decoded string.
		strLength = -1;
		string result;
		if (buffer != null && bufferLengthBytes >= 2)
		{
			int maxBytes = bufferLengthBytes;
			int i = 0;
			byte* bytes = (byte*)buffer;
			while (i < maxBytes)
			{
				if (bytes[i] == 0)
				{
					break;
				}
				i++;
			}
			if (i < maxBytes)
			{
				string str = null;
				if (i == 0)
				{
					strLength = 0;
					errorCode = 0;
					result = string.Empty;
				}
				else
				{
					try
					{
						IntPtr s = new IntPtr(buffer);
						// PtrToStringAnsi decodes exactly i bytes with the system ANSI code page,
						// so the terminator is left out, and the decoded length can be smaller
						// than i when that code page uses multi-byte characters.
						str = Marshal.PtrToStringAnsi(s, i);
					}
					catch (OutOfMemoryException)
					{
						errorCode = 8;
						result = null;
						return result;
					}
					strLength = str.Length;
					errorCode = 0;
					result = str;
				}
			}
			else
			{
				errorCode = 13;
				result = null;
			}
		}
		else
		{
			errorCode = 87;
			result = null;
		}
		return result;
	}

	/// <summary>
	/// Reads a UTF-16 string preceded by a 1, 2 or 4 byte character count. lsbFirst sets the byte
	/// order of the count and also decides whether the text bytes are swapped. Returns 87 and null
	/// for a null buffer, any other prefix size or a buffer shorter than the prefix; 13 when the
	/// count does not fit; 8 on allocation failure; otherwise 0 with strLength equal to the count.
	/// </summary>
	internal unsafe static string ReadLengthPrefixedString(void* buffer, int bufferLengthBytes, byte strLengthBytes, [MarshalAs(UnmanagedType.U1)] bool lsbFirst, ref int errorCode, ref int strLength)
	{
		int prefixBytes = 0;
		int charCount = 0;
		strLength = -1;
		string result = null;
		if (buffer == null)
		{
			errorCode = 87;
			return null;
		}
		if (strLengthBytes != 1 && strLengthBytes != 2 && strLengthBytes != 4)
		{
			errorCode = 87;
			return null;
		}
		if (bufferLengthBytes <= 0 || bufferLengthBytes < (int)strLengthBytes)
		{
			errorCode = 87;
			return null;
		}
		switch (strLengthBytes)
		{
		case 1:
			// A one-byte count has no byte order, so for this prefix lsbFirst only affects the
			// text.
			charCount = *(byte*)buffer;
			prefixBytes = 1;
			break;
		case 2:
			if (lsbFirst)
			{
				charCount = DataSerializer.littleEndianDataSerializer.U16FromBuffer((byte*)buffer, 0);
			}
			else
			{
				charCount = DataSerializer.bigEndianDataSerializer.U16FromBuffer((byte*)buffer, 0);
			}
			prefixBytes = 2;
			break;
		case 4:
			if (lsbFirst)
			{
				charCount = DataSerializer.littleEndianDataSerializer.S32FromBuffer((byte*)buffer, 0);
			}
			else
			{
				charCount = DataSerializer.bigEndianDataSerializer.S32FromBuffer((byte*)buffer, 0);
			}
			prefixBytes = 4;
			break;
		}
		// The mask rejects counts with either of the top two bits set, which covers negative
		// values from a 4-byte prefix and counts of 2^30 or more. The second test limits the count
		// to the whole characters after the prefix, (bufferLengthBytes - strLengthBytes) >> 1.
		if ((charCount & -1073741824) != 0 || charCount > bufferLengthBytes - (int)strLengthBytes >> 1)
		{
			errorCode = 13;
			return null;
		}
		// Example: a 10-byte buffer with a 2-byte prefix holds at most 4 characters, since 4 * 2 +
		// 2 = 10, so a count of 5 fails with 13.
		if (charCount * 2 + (int)strLengthBytes > bufferLengthBytes)
		{
			errorCode = 13;
			return null;
		}
		byte* strData = (byte*)buffer + prefixBytes;
		if (charCount == 0)
		{
			strLength = 0;
			errorCode = 0;
			return string.Empty;
		}
		try
		{
			if (lsbFirst)
			{
				result = new string((char*)strData, 0, charCount);
			}
			else
			{
				StringBuilder stringBuilder = new StringBuilder(charCount);
				char* chars = (char*)strData;
				for (int j = 0; j < charCount; j++)
				{
					char c = chars[j];
					stringBuilder.Append((char)(((int)c & 255) << 8 | (int)(c >> 8)));
				}
				result = stringBuilder.ToString();
			}
		}
		catch (OutOfMemoryException)
		{
			errorCode = 8;
			return null;
		}
		strLength = charCount;
		errorCode = 0;
		return result;
	}

	/// <summary>
	/// Unpacks a timestamp holding the year in bits 48-63, the month in bits 40-47, the day in bits
	/// 32-39 and the milliseconds of the day in bits 0-31. Negative values, and years below 1990
	/// after widening, return false and leave the outputs unchanged. Other bad fields are repaired
	/// rather than rejected.
	/// </summary>
	internal static bool DecodeTimeStamp(long timeStamp, ref ushort year, ref byte mon, ref byte day, ref uint ms)
	{
		bool result;
		if (timeStamp < 0L)
		{
			result = false;
		}
		else
		{
			ushort yearValue = (ushort)(timeStamp >> 48);
			uint msOfDay = (uint)timeStamp;
			byte dayValue = (byte)(timeStamp >> 32);
			byte monthValue = (byte)(timeStamp >> 40);
			// Years below 100 are taken as two-digit years and moved into the 2000s before the
			// 1990 test.
			if (yearValue < 100)
			{
				yearValue += 2000;
			}
			if (yearValue < 1990)
			{
				result = false;
			}
			else
			{
				// A day outside 1-31 or a month outside 1-12 becomes 1, and milliseconds of
				// 86400000, a full day, or more become 0, so decoded fields always pass the range
				// tests in DateToTicks.
				if (dayValue < 1 || dayValue > 31)
				{
					dayValue = 1;
				}
				if (monthValue < 1 || monthValue > 12)
				{
					monthValue = 1;
				}
				uint validMs;
				if (msOfDay < 86400000U)
				{
					validMs = msOfDay;
				}
				else
				{
					validMs = 0U;
				}
				msOfDay = validMs;
				year = yearValue;
				mon = monthValue;
				day = dayValue;
				ms = msOfDay;
				result = true;
			}
		}
		return result;
	}

	/// <summary>
	/// Returns DateTime ticks for a packed timestamp, or -1 when decoding fails or the date does
	/// not exist, such as day 31 in a 30-day month.
	/// </summary>
	internal static long TimeStampToTicks(long timeStamp)
	{
		ushort year = 0;
		byte day = 0;
		byte mon = 0;
		uint ms = 0U;
		long result;
		if (!Module1.DecodeTimeStamp(timeStamp, ref year, ref mon, ref day, ref ms))
		{
			result = -1L;
		}
		else
		{
			result = Module1.DateToTicks(year, mon, day, ms);
		}
		return result;
	}

	/// <summary>
	/// A timestamp counts as valid exactly when TimeStampToTicks gives a non-negative tick count.
	/// </summary>
	internal static bool IsValidTimeStamp(long timeStamp)
	{
		bool result;
		if (Module1.TimeStampToTicks(timeStamp) < 0L)
		{
			result = false;
		}
		else
		{
			result = true;
		}
		return result;
	}

	/// <summary>
	/// Builds DateTime ticks from calendar fields and milliseconds of the day, returning -1 instead
	/// of throwing for any field out of range.
	/// </summary>
	internal static long DateToTicks(ushort year, byte mon, byte day, uint ms)
	{
		long result;
		// Adding 255 in byte arithmetic subtracts 1 with wraparound, so one unsigned test accepts
		// only months 1-12: month 0 becomes 255 and month 13 becomes 12, both above 11. The day
		// test below does the same for 1-31.
		if ((byte)(mon + byte.MaxValue) > 11)
		{
			result = -1L;
		}
		else
		{
			if ((byte)(day + byte.MaxValue) > 30)
			{
				result = -1L;
			}
			else
			{
				if (ms >= 86400000U)
				{
					result = -1L;
				}
				else
				{
					// Splits the milliseconds into time parts. Example: 3723004 gives 1 hour, 2
					// minutes, 3 seconds and 4 milliseconds.
					int hours = (int)(ms / 3600000U);
					uint hourMs = (uint)(hours * 3600000);
					int minutes = (int)((ms - hourMs) / 60000U);
					int seconds = (int)((uint)((int)ms - minutes * 60000 - (int)hourMs) / 1000U);
					int milliseconds = (int)ms - ((hours * 60 + minutes) * 60 + seconds) * 1000;
					long ticks = -1L;
					// The DateTime constructor still rejects days too large for the month, and the
					// catch turns that into -1.
					try
					{
						DateTime dateTime = new DateTime((int)year, (int)mon, (int)day, hours, minutes, seconds, milliseconds);
						ticks = dateTime.Ticks;
					}
					catch (Exception)
					{
						ticks = -1L;
					}
					result = ticks;
				}
			}
		}
		return result;
	}

	/// <summary>
	/// Rebuilds each row of a frame from horizontal deltas: every output is its input plus the
	/// output to its left, the running value restarts at 0 at each row start, and sums wrap at 16
	/// bits. Both buffers are consumed contiguously row after row, so each must hold width * height
	/// values. The loop is unrolled by 8 and stops only when the count reaches exactly 0, so width
	/// has to be a multiple of 8.
	/// </summary>
	internal unsafe static void IntegrateRowDeltas(uint width, uint height, ushort* inputBuffer, ushort* frameBuffer)
	{
		if (height != 0U)
		{
			do
			{
				height -= 1U;
				ushort runningValue = 0;
				uint remaining = width;
				if (width != 0U)
				{
					do
					{
						*frameBuffer = (ushort)((int)(*inputBuffer) + (int)runningValue);
						inputBuffer++;
						ushort num2 = *frameBuffer;
						frameBuffer++;
						*frameBuffer = (ushort)((int)(*inputBuffer) + (int)num2);
						inputBuffer++;
						ushort num3 = *frameBuffer;
						frameBuffer++;
						*frameBuffer = (ushort)((int)(*inputBuffer) + (int)num3);
						inputBuffer++;
						ushort num4 = *frameBuffer;
						frameBuffer++;
						*frameBuffer = (ushort)((int)(*inputBuffer) + (int)num4);
						inputBuffer++;
						ushort num5 = *frameBuffer;
						frameBuffer++;
						*frameBuffer = (ushort)((int)(*inputBuffer) + (int)num5);
						inputBuffer++;
						ushort num6 = *frameBuffer;
						frameBuffer++;
						*frameBuffer = (ushort)((int)(*inputBuffer) + (int)num6);
						inputBuffer++;
						ushort num7 = *frameBuffer;
						frameBuffer++;
						*frameBuffer = (ushort)((int)(*inputBuffer) + (int)num7);
						inputBuffer++;
						ushort num8 = *frameBuffer;
						frameBuffer++;
						*frameBuffer = (ushort)((int)(*inputBuffer) + (int)num8);
						inputBuffer++;
						// The eighth output of a group carries into the next group of 8 in the
						// same row.
						runningValue = *frameBuffer;
						frameBuffer++;
						remaining -= 8U;
					}
					while (remaining != 0U);
				}
			}
			while (height != 0U);
		}
	}

	/// <summary>
	/// Rebuilds a frame from temporal deltas by adding each input value to the pixel at the same
	/// offset in the prior frame, with sums wrapping at 16 bits. All three buffers are walked in
	/// step over width * height values, 8 per pass, so that product has to be a multiple of 8.
	/// </summary>
	internal unsafe static void AddFrameDeltas(uint width, uint height, ushort* inputBuffer, ushort* priorFrameBuffer, ushort* frameBuffer)
	{
		uint pixelsLeft = width * height;
		if (pixelsLeft != 0U)
		{
			do
			{
				*frameBuffer = (ushort)((int)(*inputBuffer) + (int)(*priorFrameBuffer));
				frameBuffer++;
				priorFrameBuffer++;
				inputBuffer++;
				*frameBuffer = (ushort)((int)(*inputBuffer) + (int)(*priorFrameBuffer));
				frameBuffer++;
				priorFrameBuffer++;
				inputBuffer++;
				*frameBuffer = (ushort)((int)(*inputBuffer) + (int)(*priorFrameBuffer));
				frameBuffer++;
				priorFrameBuffer++;
				inputBuffer++;
				*frameBuffer = (ushort)((int)(*inputBuffer) + (int)(*priorFrameBuffer));
				frameBuffer++;
				priorFrameBuffer++;
				inputBuffer++;
				*frameBuffer = (ushort)((int)(*inputBuffer) + (int)(*priorFrameBuffer));
				frameBuffer++;
				priorFrameBuffer++;
				inputBuffer++;
				*frameBuffer = (ushort)((int)(*inputBuffer) + (int)(*priorFrameBuffer));
				frameBuffer++;
				priorFrameBuffer++;
				inputBuffer++;
				*frameBuffer = (ushort)((int)(*inputBuffer) + (int)(*priorFrameBuffer));
				frameBuffer++;
				priorFrameBuffer++;
				inputBuffer++;
				*frameBuffer = (ushort)((int)(*inputBuffer) + (int)(*priorFrameBuffer));
				frameBuffer++;
				priorFrameBuffer++;
				inputBuffer++;
				pixelsLeft -= 8U;
			}
			while (pixelsLeft != 0U);
		}
	}

	/// <summary>
	/// Rounds toward negative infinity through double: 2.7 gives 2 and -1.5 gives -2.
	/// </summary>
	internal static float floorf(float value)
	{
		return (float)Math.Floor((double)value);
	}

	/// <summary>
	/// Passes str through when its length is below 2^30, which is what the top-two-bits mask tests.
	/// strLen gets that length even when the string is rejected with 13; a null string gives 87
	/// with strLen -1.
	/// </summary>
	internal static string CheckStringLength(string str, ref int strLen, ref int err)
	{
		strLen = -1;
		string result;
		if (str == null)
		{
			err = 87;
			result = null;
		}
		else
		{
			int length = str.Length;
			strLen = length;
			if ((length & -1073741824) != 0)
			{
				err = 13;
				result = null;
			}
			else
			{
				err = 0;
				result = str;
			}
		}
		return result;
	}

	/// <summary>
	/// Builds a string from chars: a negative strLen reads up to the first zero char, 0 gives an
	/// empty string, and a positive strLen copies exactly that many chars. err is 87 for a null
	/// pointer or a positive length of 2^30 or more, 8 when allocation fails, and 0 otherwise.
	/// </summary>
	internal unsafe static string StringFromChars(char* chars, int strLen, ref int err)
	{
		string result;
		if (chars == null)
		{
			err = 87;
			result = null;
		}
		else
		{
			if (strLen > 0 && (strLen & -1073741824) != 0)
			{
				err = 87;
				result = null;
			}
			else
			{
				err = 0;
				string str = null;
				try
				{
					if (strLen < 0)
					{
						str = new string(chars);
					}
					else
					{
						if (strLen == 0)
						{
							str = string.Empty;
						}
						else
						{
							str = new string(chars, 0, strLen);
						}
					}
				}
				catch (OutOfMemoryException)
				{
				}
				// The empty catch above leaves str null, and that is how an allocation failure is
				// detected.
				if (str == null)
				{
					err = 8;
				}
				result = str;
			}
		}
		return result;
	}

	/// <summary>
	/// Returns str1 followed by str2 when the combined length stays below 2^30. err is 87 when
	/// either string is null or the sum is too large, 8 if the concatenation throws
	/// OutOfMemoryException, and 0 on success.
	/// </summary>
	internal static string ConcatStrings(string str1, string str2, ref int err)
	{
		// err starts at 87 so that the null-argument path needs no assignment of its own.
		err = 87;
		string result;
		if (str1 != null && str2 != null)
		{
			string concatenated = null;
			int length = str1.Length;
			if ((str2.Length + length & -1073741824) != 0)
			{
				err = 87;
				result = null;
			}
			else
			{
				try
				{
					concatenated = str1 + str2;
				}
				catch (OutOfMemoryException)
				{
				}
				int concatErr;
				if (concatenated != null)
				{
					concatErr = 0;
				}
				else
				{
					concatErr = 8;
				}
				err = concatErr;
				result = concatenated;
			}
		}
		else
		{
			result = null;
		}
		return result;
	}

	/// <summary>
	/// Converts temps in place between Celsius, Kelvin and Fahrenheit, optionally normalizing the
	/// results through TempHelpers.NormalizeTemperatures. Equal units only check the arguments.
	/// Celsius-Kelvin pairs are handled here with one SIMD add, while every pair involving
	/// Fahrenheit goes to TempHelpers with the pointer and count unchecked. An unsupported target
	/// unit returns 87.
	/// </summary>
	internal unsafe static int ConvertTemperatures(float* temps, int numTemps, TemperatureUnit fromTempUnits, TemperatureUnit toTempUnits, [MarshalAs(UnmanagedType.U1)] bool normalize)
	{
		int result;
		if (fromTempUnits == toTempUnits)
		{
			if (temps != null && numTemps > 0)
			{
				result = 0;
			}
			else
			{
				result = 87;
			}
		}
		else
		{
			if (fromTempUnits == TemperatureUnit.Celsius)
			{
				switch (toTempUnits)
				{
				case TemperatureUnit.Kelvin:
				{
					if (temps != null && numTemps > 0)
					{
						int normalizeErr = 0;
						// Subtracting -273.15 adds 273.15, so 25 C becomes 298.15 K.
						SIMDHelpers.PackedFloats_SubtractValue(temps, numTemps, -273.15f);
						if (normalize)
						{
							normalizeErr = TempHelpers.NormalizeTemperatures(temps, numTemps, TemperatureUnit.Kelvin);
						}
						result = normalizeErr;
					}
					else
					{
						result = 87;
					}
					break;
				}
				case TemperatureUnit.Fahrenheit:
					result = TempHelpers.ConvertTemperaturesFromCToF(temps, numTemps, normalize);
					break;
				default:
					result = 87;
					break;
				}
			}
			else
			{
				if (fromTempUnits == TemperatureUnit.Kelvin)
				{
					switch (toTempUnits)
					{
					case TemperatureUnit.Celsius:
					{
						if (temps != null && numTemps > 0)
						{
							int normalizeErr = 0;
							// Incrementing by -273.15 subtracts 273.15, so 300 K becomes 26.85 C.
							SIMDHelpers.PackedFloats_IncrementByValue(temps, numTemps, -273.15f);
							if (normalize)
							{
								normalizeErr = TempHelpers.NormalizeTemperatures(temps, numTemps, TemperatureUnit.Celsius);
							}
							result = normalizeErr;
						}
						else
						{
							result = 87;
						}
						break;
					}
					case TemperatureUnit.Fahrenheit:
						result = TempHelpers.ConvertTemperaturesFromKToF(temps, numTemps, normalize);
						break;
					default:
						result = 87;
						break;
					}
				}
				else
				{
					// Any source unit other than Celsius and Kelvin reaches this branch and is
					// treated as Fahrenheit.
					switch (toTempUnits)
					{
					case TemperatureUnit.Kelvin:
						result = TempHelpers.ConvertTemperaturesFromFToK(temps, numTemps, normalize);
						break;
					case TemperatureUnit.Celsius:
						result = TempHelpers.ConvertTemperaturesFromFToC(temps, numTemps, normalize);
						break;
					default:
						result = 87;
						break;
					}
				}
			}
		}
		return result;
	}

	/// <summary>
	/// Same dispatch as the float overload, for double arrays, using the double SIMD helpers and
	/// the double overloads of TempHelpers.
	/// </summary>
	internal unsafe static int ConvertTemperatures(double* temps, int numTemps, TemperatureUnit fromTempUnits, TemperatureUnit toTempUnits, [MarshalAs(UnmanagedType.U1)] bool normalize)
	{
		int result;
		if (fromTempUnits == toTempUnits)
		{
			if (temps != null && numTemps > 0)
			{
				result = 0;
			}
			else
			{
				result = 87;
			}
		}
		else
		{
			if (fromTempUnits == TemperatureUnit.Celsius)
			{
				switch (toTempUnits)
				{
				case TemperatureUnit.Kelvin:
				{
					if (temps != null && numTemps > 0)
					{
						int normalizeErr = 0;
						SIMDHelpers.PackedDoubles_SubtractValue(temps, numTemps, -273.15);
						if (normalize)
						{
							normalizeErr = TempHelpers.NormalizeTemperatures(temps, numTemps, TemperatureUnit.Kelvin);
						}
						result = normalizeErr;
					}
					else
					{
						result = 87;
					}
					break;
				}
				case TemperatureUnit.Fahrenheit:
					result = TempHelpers.ConvertTemperaturesFromCToF(temps, numTemps, normalize);
					break;
				default:
					result = 87;
					break;
				}
			}
			else
			{
				if (fromTempUnits == TemperatureUnit.Kelvin)
				{
					switch (toTempUnits)
					{
					case TemperatureUnit.Celsius:
					{
						if (temps != null && numTemps > 0)
						{
							int normalizeErr = 0;
							SIMDHelpers.PackedDoubles_IncrementByValue(temps, numTemps, -273.15);
							if (normalize)
							{
								normalizeErr = TempHelpers.NormalizeTemperatures(temps, numTemps, TemperatureUnit.Celsius);
							}
							result = normalizeErr;
						}
						else
						{
							result = 87;
						}
						break;
					}
					case TemperatureUnit.Fahrenheit:
						result = TempHelpers.ConvertTemperaturesFromKToF(temps, numTemps, normalize);
						break;
					default:
						result = 87;
						break;
					}
				}
				else
				{
					switch (toTempUnits)
					{
					case TemperatureUnit.Kelvin:
						result = TempHelpers.ConvertTemperaturesFromFToK(temps, numTemps, normalize);
						break;
					case TemperatureUnit.Celsius:
						result = TempHelpers.ConvertTemperaturesFromFToC(temps, numTemps, normalize);
						break;
					default:
						result = 87;
						break;
					}
				}
			}
		}
		return result;
	}

	/// <summary>
	/// Copies the 16 bytes at guid into a Guid: the first 4 bytes become the 32-bit field and the
	/// next two byte pairs the 16-bit fields, all read in host byte order, followed by 8 single
	/// bytes. guid must point at 16 readable bytes.
	/// </summary>
	[SecuritySafeCritical]
	internal unsafe static Guid ToGuid(_GUID* guid)
	{
		byte* bytes = (byte*)guid;
		Guid result = new Guid((uint)(*(int*)bytes), *(ushort*)(bytes + 4), *(ushort*)(bytes + 6), bytes[8], bytes[9], bytes[10], bytes[11], bytes[12], bytes[13], bytes[14], bytes[15]);
		return result;
	}
}
