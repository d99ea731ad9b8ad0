/*
 * Turns either the pixels of one colour in a bitmap or a rectangular area into a map from row to
 * that row's column indices, then walks the rows one at a time. An Init overload fills the row
 * map, the array of its keys used for positional walking, and the bounding box. GetFirstRasterLine
 * resets the cursor to key index 0 and returns that row; after it, each MoveNext advances the
 * cursor and GetNextRasterLine reads the row under it. Rows are handed out as copies.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.Linq;

namespace Selmetra.Thermography.IRAccess.OAImageImplementation
{
	public class RasterizedIRMarkerIterator_Implementation : IRasterizedIRMarkerIterator
	{
		private Dictionary<int, int[]> _rasterU;
		private int[] _rasterKeysU;
		/// <summary>
		/// Starts at -1 so the first MoveNext lands on key index 0, whereas Reset sets it straight
		/// to 0.
		/// </summary>
		private int currentKeyIndexU;
		private Rectangle _boundingBoxU;
		public static RasterizedIRMarkerIterator_Implementation New()
		{
			return new RasterizedIRMarkerIterator_Implementation();
		}
		public RasterizedIRMarkerIterator_Implementation()
		{
			_rasterU = null;
			_rasterKeysU = null;
			currentKeyIndexU = -1;
			_boundingBoxU = Rectangle.Empty;
		}
		public bool Init(Bitmap bmp, int includedPixelColor)
		{
			int width = bmp.Width;
			int height = bmp.Height;
			// Sentinels outside the image, so the first matching pixel replaces each of them.
			int minX = width + 1;
			int maxX = -1;
			int minY = height + 1;
			int maxY = -1;
			Dictionary<int, int[]> dictionary = new Dictionary<int, int[]>();
			// Scratch row reused for every scan line; only the first columnCount entries are valid for
			// the current row.
			int[] scratchRow = new int[width];
			BitmapData bitmapData = bmp.LockBits(new Rectangle(0, 0, width, height), ImageLockMode.ReadOnly, bmp.PixelFormat);
			unsafe
			{
				// Each pixel is read as one 32-bit int and compared whole against
				// includedPixelColor.
				int* pixel = (int*)(void*)bitmapData.Scan0;
				for (int i = 0; i < height; i++)
				{
					int columnCount = 0;
					for (int j = 0; j < width; j++)
					{
						if (*pixel++ == includedPixelColor)
						{
							scratchRow[columnCount++] = j;
							minX = Math.Min(minX, j);
							maxX = Math.Max(maxX, j);
							minY = Math.Min(minY, i);
							maxY = Math.Max(maxY, i);
						}
					}
					if (columnCount > 0)
					{
						// Copies only the filled part of the scratch row, leaving each stored row
						// with its matching columns in ascending order.
						int[] rowColumns = new int[columnCount];
						for (int k = 0; k < columnCount; k++)
						{
							rowColumns[k] = scratchRow[k];
						}
						dictionary.Add(i, rowColumns);
					}
				}
			}
			bmp.UnlockBits(bitmapData);
			_rasterU = dictionary;
			_rasterKeysU = _rasterU.Keys.ToArray();
			_boundingBoxU = new Rectangle(minX, minY, maxX - minX + 1, maxY - minY + 1);
			return true;
		}
		public bool Init(Rectangle area)
		{
			int width = area.Width;
			int height = area.Height;
			Dictionary<int, int[]> dictionary = new Dictionary<int, int[]>();
			// A 1x1 area becomes a single cell, and a negative width or height leaves the map
			// empty.
			if (1 == width && 1 == height)
			{
				int[] singleColumn = new int[width];
				singleColumn[0] = area.Left;
				dictionary.Add(area.Top, singleColumn);
			}
			else if (width >= 0 && height >= 0)
			{
				// Edges are inclusive here: area (2,3,2,1) yields columns 2,3,4 on rows 3 and 4.
				int[] columns = new int[width + 1];
				int columnIndex = 0;
				for (int i = 0; i <= width; i++)
				{
					columns[columnIndex++] = area.Left + i;
				}
				for (int j = 0; j <= height; j++)
				{
					// Each row gets its own clone, so no two rows share an array.
					dictionary.Add(j + area.Top, (int[])columns.Clone());
				}
			}
			_rasterU = dictionary;
			_rasterKeysU = _rasterU.Keys.ToArray();
			_boundingBoxU = area;
			return true;
		}
		public bool MoveNext()
		{
			if (currentKeyIndexU < _rasterKeysU.Length - 1)
			{
				currentKeyIndexU++;
				return true;
			}
			return false;
		}
		public void Reset()
		{
			currentKeyIndexU = 0;
		}
		public int[] GetFirstRasterLine(out int irSensorRow)
		{
			Reset();
			if (_rasterU.Count > 0)
			{
				int key = _rasterKeysU[currentKeyIndexU];
				return GetRasterLine(key, out irSensorRow);
			}
			irSensorRow = -1;
			return new int[0];
		}
		public int[] GetNextRasterLine(out int irSensorRow)
		{
			if (_rasterU.Count > 0)
			{
				// Reads the row under the cursor without advancing it, so the same row repeats
				// unless MoveNext runs between calls.
				int key = _rasterKeysU[currentKeyIndexU];
				return GetRasterLine(key, out irSensorRow);
			}
			irSensorRow = -1;
			return new int[0];
		}
		public int[] GetRasterLine(int key, out int irSensorRow)
		{
			if (_rasterU.ContainsKey(key))
			{
				irSensorRow = key;
				// Returns a copy, so callers cannot change the stored row.
				return (int[])_rasterU[key].Clone();
			}
			irSensorRow = -1;
			return new int[0];
		}
		public Rectangle IRSensorAreaOverlap
		{
			get
			{
				return _boundingBoxU;
			}
		}
		public int RasterLineCount
		{
			get
			{
				if (_rasterU != null)
				{
					return _rasterU.Count;
				}
				return 0;
			}
		}
	}
}
