/*
 * Writes a two-dimensional float array to a binary file through EndianBinaryWriter: the size of
 * the first dimension, then the size of the second, then every value. An existing file is deleted
 * first; if that delete throws, false is returned and nothing is written.
 */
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
			}

			using (FileStream stream = File.Create(outputFilename))
			{
				writer = new EndianBinaryWriter(stream);
				// GetLength gives the full size of each dimension.
				int w = data.GetLength(0);
				int h = data.GetLength(1);
				writer.Write(w);
				writer.Write(h);
				// The first index runs fastest, so the values for one y lie next to each other in
				// the file.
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
