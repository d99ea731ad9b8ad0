/*
 * Counts array values into a fixed number of equal bins over min to max, with four overloads for
 * double, short, ushort and int input that share one algorithm. Each value is scaled so that min
 * lands on bin 0 and max on the last bin, then rounded to the nearest bin by adding 0.5 and
 * truncating. Values outside the bins are counted separately as low or high, or, when saturateFlag
 * is set, clamped into the first or last bin. The counts, bounds, tallies and bin width go into a
 * HistogramResult.
 */
namespace Selmetra.Thermography.IRAccess.Utilities.Histograms
{
	public static class Histogram
	{
		public static HistogramResult BinData(double[] data, double min, double max, int bins, bool saturateFlag)
		{
			int[] bin = new int[bins];
			int lowCount = 0;
			int highCount = 0;
			double range = max - min;
			double ds;
			double iDs;

			if (range != 0.0)
			{
				// Example: min 0, max 100 and bins 11 give ds 0.1 and width 10. Then 37 becomes
				// 4.2 and lands in bin 4, 104 becomes 10.9 and still lands in bin 10, and 106
				// becomes 11.1 and counts as high.
				ds = ((double)(bins - 1) / range);
				iDs = ((double)range / (double)(bins - 1));
			}
			else
			{
				// With min equal to max, every finite value maps to 0.5 and so to bin 0, while an
				// infinite double becomes NaN and is skipped. The width of 1000 is what
				// HistogramResult then uses for its bin arithmetic.
				ds = 0.0;
				iDs = 1000.0;	// arbitrary large number
			}
			if (!saturateFlag)
			{
				for (int i = 0; i < data.Length; i++)
				{
					double doubleValue = (data[i] - min) * ds + 0.5;
					// NaN values are skipped and appear in no count, so the counts can add up to
					// less than data.Length.
					if (double.IsNaN(doubleValue))
					{
						continue;
					}
					else if (doubleValue < 0)
					{
						// The sign is checked before the int cast because truncation toward zero
						// would put values such as -0.4 into bin 0; with min 0 and width 10,
						// anything below -5 is counted here.
						lowCount++;
					}
					else
					{
						int intValue = (int)doubleValue;
						if (intValue >= bins)
						{
							highCount++;
						}
						else
						{
							bin[intValue]++;
						}
					}
				}
			}
			else
			{
				for (int i = 0; i < data.Length; i++)
				{
					double doubleValue = (data[i] - min) * ds + 0.5;
					if (double.IsNaN(doubleValue))
					{
						continue;
					}
					else if (doubleValue < 0)
					{
						// In saturating mode, out-of-range values are clamped into the end bins,
						// and lowCount and highCount stay 0.
						int intValue = 0;
						bin[intValue]++;

					}
					else
					{
						int intValue = (int)doubleValue;
						if (intValue >= bins)
						{
							intValue = bins - 1;
							bin[intValue]++;
						}
						else
						{
							bin[intValue]++;
						}
					}
				}
			}
			return new HistogramResult(bin, min, max, lowCount, highCount, iDs);
		}

		public static HistogramResult BinData(short[] data, double min, double max, int bins, bool saturateFlag)
		{
			int[] bin = new int[bins];
			int lowCount = 0;
			int highCount = 0;
			double range = max - min;
			double ds;
			double iDs;

			if (range != 0.0)
			{
				ds = ((double)(bins - 1) / range);
				iDs = ((double)range / (double)(bins - 1));
			}
			else
			{
				ds = 0.0;
				iDs = 1000.0;	// arbitrary large number
			}
			if (!saturateFlag)
			{
				for (int i = 0; i < data.Length; i++)
				{
					double doubleValue = (data[i] - min) * ds + 0.5;
					if (double.IsNaN(doubleValue))
					{
						continue;
					}
					else if (doubleValue < 0)
					{
						lowCount++;
					}
					else
					{
						int intValue = (int)doubleValue;
						if (intValue >= bins)
						{
							highCount++;
						}
						else
						{
							bin[intValue]++;
						}
					}
				}
			}
			else
			{
				for (int i = 0; i < data.Length; i++)
				{
					double doubleValue = (data[i] - min) * ds + 0.5;
					if (double.IsNaN(doubleValue))
					{
						continue;
					}
					// Here the cast comes first and negative results are clamped to 0, which gives
					// the same bins as the sign check in the double overload.
					int intValue = (int)doubleValue;
					if (intValue >= bins)
					{
						intValue = bins - 1;
					}
					else if (intValue < 0)
					{
						intValue = 0;
					}
					bin[intValue]++;
				}
			}
			return new HistogramResult(bin, min, max, lowCount, highCount, iDs);
		}

		public static HistogramResult BinData(ushort[] data, double min, double max, int bins, bool saturateFlag)
		{
			int[] bin = new int[bins];
			int lowCount = 0;
			int highCount = 0;
			double range = max - min;
			double ds;
			double iDs;

			if (range != 0.0)
			{
				ds = ((double)(bins - 1) / range);
				iDs = ((double)range / (double)(bins - 1));
			}
			else
			{
				ds = 0.0;
				iDs = 1000.0;	// arbitrary large number
			}
			if (!saturateFlag)
			{
				for (int i = 0; i < data.Length; i++)
				{
					double doubleValue = (data[i] - min) * ds + 0.5;
					if (double.IsNaN(doubleValue))
					{
						continue;
					}
					else if (doubleValue < 0)
					{
						lowCount++;
					}
					else
					{
						int intValue = (int)doubleValue;
						if (intValue >= bins)
						{
							highCount++;
						}
						else
						{
							bin[intValue]++;
						}
					}
				}
			}
			else
			{
				for (int i = 0; i < data.Length; i++)
				{
					double doubleValue = (data[i] - min) * ds + 0.5;
					if (double.IsNaN(doubleValue))
					{
						continue;
					}
					int intValue = (int)doubleValue;
					if (intValue >= bins)
					{
						intValue = bins - 1;
					}
					else if (intValue < 0)
					{
						intValue = 0;
					}
					bin[intValue]++;
				}
			}
			return new HistogramResult(bin, min, max, lowCount, highCount, iDs);
		}

		/// <summary>
		/// min and max are ints here, and the result stores them widened to double.
		/// </summary>
		public static HistogramResult BinData(int[] data, int min, int max, int bins, bool saturateFlag)
		{
			int[] bin = new int[bins];
			int lowCount = 0;
			int highCount = 0;
			double range = max - min;
			double ds;
			double iDs;

			if (range != 0.0)
			{
				ds = ((double)(bins - 1) / range);
				iDs = ((double)range / (double)(bins - 1));
			}
			else
			{
				ds = 0.0;
				iDs = 1000.0;	// arbitrary large number
			}
			if (!saturateFlag)
			{
				for (int i = 0; i < data.Length; i++)
				{
					double doubleValue = (data[i] - min) * ds + 0.5;
					if (double.IsNaN(doubleValue))
					{
						continue;
					}
					else if (doubleValue < 0)
					{
						lowCount++;
					}
					else
					{
						int intValue = (int)doubleValue;
						if (intValue >= bins)
						{
							highCount++;
						}
						else
						{
							bin[intValue]++;
						}
					}
				}
			}
			else
			{
				for (int i = 0; i < data.Length; i++)
				{
					double doubleValue = (data[i] - min) * ds + 0.5;
					if (double.IsNaN(doubleValue))
					{
						continue;
					}
					int intValue = (int)doubleValue;
					if (intValue >= bins)
					{
						intValue = bins - 1;
					}
					else if (intValue < 0)
					{
						intValue = 0;
					}
					bin[intValue]++;
				}
			}
			return new HistogramResult(bin, min, max, lowCount, highCount, iDs);
		}

	}	// public static class Histogram...
}
