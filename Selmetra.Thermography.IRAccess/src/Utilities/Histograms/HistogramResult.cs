using System;

namespace Selmetra.Thermography.IRAccess.Utilities.Histograms
{
	/// <summary>
	/// Result of Histogram.BinData; binWidth is (max-min)/(bins-1), the distance between bin
	/// centres.
	/// </summary>
	public class HistogramResult
	{
		public int[] bin;
		public int lowCount;
		public int highCount;
		public double binWidth;
		public double min;
		public double max;

		public HistogramResult(int[] bin, double min, double max, int low, int high, double width)
		{
			this.bin = bin;
			this.min = min;
			this.max = max;
			this.lowCount = low;
			this.highCount = high;
			this.binWidth = width;
		}

		/// <summary>
		/// Given a valid bin index value, return the representative center for the bin
		/// </summary>
		/// <param name="b">
		/// Index of a defined bin
		/// </param>
		/// <returns>
		/// temperature in Celcius representative of the center of the specified bin
		/// </returns>
		public double GetBinCenter(int b)
		{
			if (b < 0)
			{
				b = 0;
			}
			else if (b > bin.Length - 1)
			{
				b = bin.Length - 1;
			}
			// Bin 0 is centred on min itself, not on min + binWidth/2.
			return min + (b * binWidth);
		}

		public int GetBinIndex(double v)
		{
			// Inverse of GetBinCenter, using the same round-half-up mapping, clamped to valid
			// bins.
			int binIndex = (int)(((v - min) / binWidth) + 0.5);
			if (binIndex < 0)
			{
				binIndex = 0;
			}
			else if (binIndex > bin.Length - 1)
			{
				binIndex = bin.Length - 1;
			}
			return binIndex;
		}

		public int GetBinCount(int index)
		{
			return bin[index];
		}

		/// <summary>
		/// Lower and higher totals include the out-of-range counts but exclude the given bin
		/// itself.
		/// </summary>
		public int GetBinCountLower(int index)
		{
			int total = lowCount;
			for (int i = 0; i < index; i++)
			{
				total += bin[i];
			}
			return total;
		}

		public int GetBinCountHigher(int index)
		{
			int total = highCount;
			for (int i = index + 1; i < bin.Length; i++)
			{
				total += bin[i];
			}
			return total;
		}
	}
}
