using System;
using System.IO;
using Selmetra.Thermography.IRAccess.Utilities;

namespace Selmetra.Thermography.IRAccess.Utilities.Exporting
{
	public class TemperatureBinaryDataExporter
	{
		public TemperatureBinaryDataExporter()
		{ }

		/* =============================== **
		 * =========== STATICS =========== **
		 * =============================== */
		public static bool ExportData(float[,] data, string outputFilename)
		{
			EndianBinaryWriter writer;
			if (File.Exists(outputFilename))
			{
				try
				{
					File.Delete(outputFilename);
				}
				catch (Exception)
				{
					return false;
				}

				writer = new EndianBinaryWriter(new MemoryStream());
				// GetUpperBound gives length-1, so w and h are one less than the dimensions.
				int w = data.GetUpperBound(0);
				int h = data.GetUpperBound(1);
				writer.Write(w);
				writer.Write(h);
				for (int y = 0; y < h; y++)
				{
					for (int x = 0; x < w; x++)
					{
						writer.Write(data[x, y]);
					}
				}
			}

			return true;
		}

	}	// public class TemperatureBinaryDataExporter
}
