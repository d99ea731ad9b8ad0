using System.Linq;
using System.Text;

namespace Selmetra.Thermography.IRAccess.Utilities.ImageProcessing
{
	/// <summary>
	/// Provide a filter implementation that will iterate over all elements of an input array (which is meant to be a decoded image
	/// rendered from a flat (serialized) pixel array).
	/// </summary>
	public class UnsharpMaskFilter : ConvolutionFilterBase
	{
		private int _width;
		private int _height;
		private double[,] _filterMatrix;
		private double _factor = 1.0;
		private double _bias = 0.0;
		private string _filterName = string.Empty;

		/// <summary>
		/// The width and height given here size the kernel, not the image.
		/// </summary>
		public UnsharpMaskFilter(int width, int height)
		{
			_width = width;
			_height = height;
			// Assumes all arrays are square shaped.
			_filterMatrix = new double[_width, _height];
		}

		public override string FilterName
		{
			get
			{
				if (string.IsNullOrEmpty(_filterName))
				{
					StringBuilder strBld = new StringBuilder();
					// Gives names such as "5x5 unsharp mask"; the name is built once and then
					// cached.
					strBld.Append(_width.ToString("0"));
					strBld.Append("x");
					strBld.Append(_height.ToString("0"));
					strBld.Append(" unsharp mask");
					_filterName = strBld.ToString();
				}
				return _filterName;
			}
		}

		public override double Factor
		{
			get
			{
				return _factor;
			}
			set
			{
				_factor = value;
			}
		}

		public override double Bias
		{
			get
			{
				return _bias;
			}
			set
			{
				_bias = value;
			}
		}

		public override double[,] FilterMatrix
		{
			get
			{
				return _filterMatrix;
			}
		}

		/// <summary>
		/// Data is row-major with colCount entries per row. The half-width comes from the column
		/// count only, so the kernel is expected to be square and odd-sized (3 gives an offset of
		/// 1).
		/// </summary>
		public double[] Apply(double[] sourceData, int colCount, int rowCount)
		{
			double[] destData = new double[sourceData.Length];

			int fCols = FilterMatrix.GetLength(1);
			int fRows = FilterMatrix.GetLength(0);

			int filterOffset = (fCols - 1) / 2;
			int calcOffset = 0;
			int byteOffset = 0;

			double grayscale;

			// Only pixels whose full kernel window lies inside the image are convolved here.
			for (int y = filterOffset; y < rowCount - filterOffset; y++)
			{
				for (int x = filterOffset; x < colCount - filterOffset; x++)
				{
					grayscale = 0;
					byteOffset = (y * colCount) + x;

					for (int filterY = -filterOffset; filterY <= filterOffset; filterY++)
					{
						for (int filterX = -filterOffset; filterX <= filterOffset; filterX++)
						{
							// Neighbour index in the flat array: moving one row is a step of
							// colCount.
							calcOffset = byteOffset + (filterY * colCount) + filterX;

							grayscale += sourceData[calcOffset] * FilterMatrix[filterY + filterOffset, filterX + filterOffset];
						}
					}

					// Apply scaling and offset bias to intensity...
					grayscale = (Factor * grayscale) + Bias;

					destData[byteOffset] = grayscale;
				}
			}
			// For convenience, just loop around the outer edge one pixel deep and copy the originals since
			// the algorithm above is not "covering" these boundary conditions.
			//
			// Do the top-left edge loop one pixel deep...
			for (int r = 0; r < filterOffset; r++)
			{
				// Border pixels keep their source value but still pass through Factor and Bias, so
				// they match the scaling of the interior.
				for (int c = 0; c < colCount; c++)
				{
					byteOffset = (r * colCount) + c;
					grayscale = sourceData[byteOffset];
					grayscale = (Factor * grayscale) + Bias;
					destData[byteOffset] = grayscale;
				}
			}
			// Do the bottom-right edge loop one pixel deep...
			for (int r = rowCount - filterOffset; r < rowCount; r++)
			{
				for (int c = 0; c < colCount; c++)
				{
					byteOffset = (r * colCount) + c;
					grayscale = sourceData[byteOffset];
					grayscale = (Factor * grayscale) + Bias;
					destData[byteOffset] = grayscale;
				}
			}
			// Do the top-to-bottom and bottom-to-top edge loop one pixel deep...
			for (int r = 0; r < rowCount; r++)
			{
				for (int c = 0; c < filterOffset; c++)
				{
					byteOffset = (r * colCount) + c;
					grayscale = sourceData[byteOffset];
					grayscale = (Factor * grayscale) + Bias;
					destData[byteOffset] = grayscale;
				}
			}
			// Do the left-to-right and right-to-left edge loop one pixel deep...
			for (int r = 0; r < rowCount; r++)
			{
				for (int c = colCount - filterOffset; c < colCount; c++)
				{
					byteOffset = (r * colCount) + c;
					grayscale = sourceData[byteOffset];
					grayscale = (Factor * grayscale) + Bias;
					destData[byteOffset] = grayscale;
				}
			}
			return destData;
		}
	}
}
