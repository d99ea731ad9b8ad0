using Selmetra.Thermography.IRAccess.ProtocolBuffers;
using Newtonsoft.Json;
using OpenCvSharp;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text;
using Point = System.Drawing.Point;
using Size = System.Drawing.Size;

namespace Selmetra.Thermography.IRAccess.Utilities
{
    public partial class PixelUtilities
    {              
        /// <summary>
        /// Mean of the pixels within a region of an image.
        /// </summary>
        /// <param name="src">Source image.</param>
        /// <param name="regionSrc">Region to average.</param>
        /// <returns>Mean value, truncated to a whole number.</returns>
        public static double Mean(UInt16[,] src, Rectangle regionSrc)
        {
            double mean = 0.0;
            try
            {
                // The region is clipped to the image first, so a rectangle hanging off the edge
                // averages only the pixels inside it: a 10x10 region at (-5, -5) averages the 5x5
                // block at the origin. The array is indexed [x, y], so GetLength(0) is the width
                // and GetLength(1) the height.
                Rectangle fromRegion = regionSrc;
                fromRegion.Intersect(new Rectangle(0, 0, src.GetLength(0), src.GetLength(1)));
                int leftSrc = fromRegion.Left;
                int topSrc = fromRegion.Top;
                int rightSrc = fromRegion.Right;
                int bottomSrc = fromRegion.Bottom;
                int width = src.GetLength(0);
                int height = src.GetLength(1);
                // The sum and the count are both kept in double, so a large region of 16-bit
                // values cannot overflow an integer accumulator and the division below is floating
                // point.
                double total = 0;
                double dbCount = 0.0;
                for (int y = topSrc; y < bottomSrc; y++)
                {
                    for (int x = leftSrc; x < rightSrc; x++)
                    {
                        total += src[x, y];
                        dbCount += 1;
                    }
                }
                mean = total / dbCount;
            }
            catch { }
            // The UInt16 cast drops the fraction before the value is widened back to double, so a
            // mean of 1234.8 returns 1234.0. Any exception, such as a null src, is swallowed by
            // the empty catch and leaves mean at 0.
            return (UInt16)mean;
        }

        /// <summary>
        /// Median of a region of an image, taken as the median of the row medians.
        /// </summary>
        /// <param name="src">Source image.</param>
        /// <param name="regionSrc">Region to evaluate.</param>
        /// <returns>Median value.</returns>
        public static UInt16 Median(UInt16[,] src, Rectangle regionSrc)
        {
            UInt16 median = 0;
            try
            {
                // The result is a median of row medians, not the true median of every pixel. Each
                // row of the clipped region is sorted and its middle element kept, then those
                // per-row results are sorted and their middle element returned.
                Rectangle fromRegion = regionSrc;
                fromRegion.Intersect(new Rectangle(0, 0, src.GetLength(0), src.GetLength(1)));
                // SelectRegion returns an [x, y] copy of the clipped area, so sub.GetLength(0) is
                // its width and sub.GetLength(1) its height.
                UInt16[,] sub = SelectRegion(src, fromRegion);
                int midlengthIndex;
                UInt16[] subMedians = new UInt16[sub.GetLength(1)];
                // One row buffer is reused for every line of the region; it is fully overwritten
                // before each sort, so no values carry over from the previous row.
                UInt16[] row = new UInt16[sub.GetLength(0)];
                for (int y = 0; y < sub.GetLength(1); y++)
                {
                    for (int x = 0; x < row.Length; x++)
                    {
                        row[x] = sub[x, y];
                    }
                    Array.Sort(row);
                    // For an even count, Length / 2 picks the upper of the two middle values: a
                    // sorted row of 4 values returns the third one, at index 2.
                    midlengthIndex = row.Length / 2;
                    median = row[midlengthIndex];
                    subMedians[y] = median;
                }
                Array.Sort(subMedians);
                midlengthIndex = subMedians.Length / 2;
                median = subMedians[midlengthIndex];
            }
            catch { }
            // If the clipped region is empty, subMedians has length 0 and reading its middle
            // element throws; the catch then leaves median at 0, as it also does for a null src.
            return median;
        }

        /// <summary>
        /// Mean of the pixels within a region of an image.
        /// </summary>
        /// <param name="src">Source image.</param>
        /// <param name="regionSrc">Region to average.</param>
        /// <returns>Mean value, truncated to a whole number.</returns>
        public static double Mean(Int32[][] src, Rectangle regionSrc)
        {
            double mean = 0.0;
            try
            {
                Rectangle fromRegion = regionSrc;
                // Jagged frames are [row][column], so the bounding rectangle takes its width from
                // the first row and its height from the outer array; every row is expected to be
                // as long as the first.
                fromRegion.Intersect(new Rectangle(0, 0, src[0].GetLength(0), src.GetLength(0)));
                int leftSrc = fromRegion.Left;
                int topSrc = fromRegion.Top;
                int rightSrc = fromRegion.Right;
                int bottomSrc = fromRegion.Bottom;
                int width = src[0].GetLength(0);
                int height = src.GetLength(0);
                double total = 0;
                double dbCount = 0.0;
                for (int y = topSrc; y < bottomSrc; y++)
                {
                    for (int x = leftSrc; x < rightSrc; x++)
                    {
                        // Indexed as src[y][x], the reverse of the rectangular overload's src[x,
                        // y].
                        total += src[y][x];
                        dbCount += 1;
                    }
                }
                mean = total / dbCount;
            }
            catch { }
            // The result passes through a UInt16 cast like the rectangular overload, dropping the
            // fraction; the catch leaves 0 when the frame is null or empty.
            return (UInt16)mean;
        }

        /// <summary>
        /// Mean of the entire array.
        /// </summary>
        /// <param name="src">Source image.</param>
        /// <returns></returns>
        public static Int32 Mean(Int32[][] src)
        {
            Int32 mean = 0;
            // A null frame returns 0 at once; an empty outer array throws on src[0] inside the try
            // and the catch also leaves 0.
            if (src == null) { return mean; }

            try
            {
                int width = src[0].GetLength(0);
                int height = src.GetLength(0);
                double total = 0;
                int count = 0;
                for (int y = 0; y < height; y++)
                {
                    for (int x = 0; x < width; x++)
                    {
                        total += src[y][x];
                        count += 1;
                    }
                }
                // The cast to Int32 truncates toward zero, so a mean of 3.7 gives 3 and -3.7 gives
                // -3.
                mean = (Int32)(total / count);
            }
            catch { }
            return mean;
        }

        /// <summary>
        /// Adds two jagged frames row by row into a new frame. Width and height come from left
        /// only; each output row is allocated here and passed by ref to Sum2VectorsAndAScalar
        /// together with the matching input rows and a scalar of 0. A null argument returns null.
        /// </summary>
        public static Int32[][] Add(int[][] left, int[][] right)
        {
            int[][] dest = null;
            if (left == null || right == null) { return dest; }
            int width = left[0].GetLength(0);
            int height = left.GetLength(0);
            dest = new int[height][];
            for (int r = 0; r < height; r++)
            {
                dest[r] = new int[width];
                VectorMath.VectorMathHelpers.Sum2VectorsAndAScalar(left[r], right[r], 0, ref dest[r]);
            }
            return dest;
        }
        /// <summary>
        /// Adds scalarValue to every element of left and returns the result as a new frame, leaving
        /// left unchanged; a null frame returns null.
        /// </summary>
        public static Int32[][] Add(int[][] left, Int32 scalarValue)
        {
            int[][] dest = null;
            if (left == null) { return dest; }
            int width = left[0].GetLength(0);
            int height = left.GetLength(0);
            dest = new int[height][];
            for (int r = 0; r < height; r++)
            {
                dest[r] = new int[width];
                // The second vector is a row of zeros, so only the scalar is added to each element.
                VectorMath.VectorMathHelpers.Sum2VectorsAndAScalar(left[r], new int[width], scalarValue, ref dest[r]); 
            }
            return dest;
        }

        /// <summary>
        /// Element-wise left minus right into a newly allocated frame sized from left, with each
        /// row produced by Subtract2Vectors; either argument being null returns null.
        /// </summary>
        public static Int32[][] Subtract(int[][] left, int[][] right)
        {
            int[][] dest = null;
            if (left == null || right == null) { return dest; }
            int width = left[0].GetLength(0);
            int height = left.GetLength(0);
            dest = new int[height][];
            for (int r = 0; r < height; r++)
            {
                dest[r] = new int[width];
                VectorMath.VectorMathHelpers.Subtract2Vectors(left[r], right[r], ref dest[r]);
            }
            return dest;
        }
        /// <summary>
        /// Builds a new frame row by row through AddScalar with scalarValue as given; a null left
        /// returns null.
        /// </summary>
        public static Int32[][] Subtract(int[][] left, Int32 scalarValue)
        {
            int[][] dest = null;
            if (left == null) { return dest; }
            int width = left[0].GetLength(0);
            int height = left.GetLength(0);
            dest = new int[height][];
            for (int r = 0; r < height; r++)
            {
                dest[r] = new int[width];
                VectorMath.VectorMathHelpers.AddScalar(left[r], scalarValue, ref dest[r]);
            }
            return dest;
        }

        /// <summary>
        /// Computes scalarValue minus each element of right, row by row through SubtractFromScalar,
        /// into a new frame; a null right returns null.
        /// </summary>
        public static Int32[][] Subtract(Int32 scalarValue, int[][] right)
        {
            int[][] dest = null;
            if (right == null) { return dest; }
            int width = right[0].GetLength(0);
            int height = right.GetLength(0);
            dest = new int[height][];
            for (int r = 0; r < height; r++)
            {
                dest[r] = new int[width];
                VectorMath.VectorMathHelpers.SubtractFromScalar(scalarValue, right[r], ref dest[r]);
            }
            return dest;
        }

        /// <summary>
        /// Integer division truncates toward zero, so 7 / 2 gives 3 and -7 / 2 gives -3. A
        /// scalarValue of 0 throws DivideByZeroException, which this method does not catch.
        /// </summary>
        public static Int32[][] Divide(int[][] left, Int32 scalarValue)
        {
            int[][] dest = null;
            if (left == null) { return dest; }
            int width = left[0].GetLength(0);
            int height = left.GetLength(0);
            dest = new int[height][];
            for (int r = 0; r < height; r++)
            {
                dest[r] = new int[width];
                for (int c = 0; c < width; c++)
                {
                    dest[r][c] = left[r][c] / scalarValue;
                }
            }
            return dest;
        }
        /// <summary>
        /// Multiplies each element by scalarValue into a new frame. With overflow checking off, the
        /// C# default, products beyond the Int32 range wrap rather than throw.
        /// </summary>
        public static Int32[][] Multiply(int[][] left, Int32 scalarValue)
        {
            int[][] dest = null;
            if (left == null) { return dest; }
            int width = left[0].GetLength(0);
            int height = left.GetLength(0);
            dest = new int[height][];
            for (int r = 0; r < height; r++)
            {
                dest[r] = new int[width];
                for (int c = 0; c < width; c++)
                {
                    dest[r][c] = left[r][c] * scalarValue;
                }
            }
            return dest;
        }

        /// <summary>
        /// Nearest-neighbour resize of an [x, y] array. Here actualRows is the source's first
        /// dimension and actualCols its second; they are paired with targetColumns and targetRows
        /// respectively.
        /// </summary>
        public static T[,] RescaleUsingNearestNeighbor<T>(T[,] src, int targetColumns, int targetRows)
        {
            T[,] target = new T[targetColumns, targetRows];
            int actualRows = src.GetLength(0);
            int actualCols = src.GetLength(1);
            for (int j = 0; j < targetRows; j++)
            {
                for (int i = 0; i < targetColumns; i++)
                {
                    // Integer form of floor((i + 0.5) * source / target), which samples the source
                    // at the centre of each target cell. With a first dimension of 4 resized to 2,
                    // i = 0 gives (0 + 4) / 4 = 1 and i = 1 gives (8 + 4) / 4 = 3. Since (2i + 1)
                    // < 2 * target, the index always stays below the source length and needs no
                    // clamping.
                    int actualColPos = (2 * i * actualRows + actualRows) / (2 * targetColumns);
                    int actualRowPos = (2 * j * actualCols + actualCols) / (2 * targetRows);
                    target[i, j] = src[actualColPos, actualRowPos];
                }
            }
            return target;
        }

        /// <summary>
        /// Scales and interpolates source data into target dimensions
        /// </summary>
        /// <param name="src"></param>
        /// <param name="targetColumns"></param>
        /// <param name="targetRows"></param>
        /// <returns></returns>        
        public static float[,] RescaleUsingBilinearInterpolation_Float(float[,] srcData, int targetColumns, int targetRows)
        {
            // The result is [column, row] like the source. colFactor and rowFactor map a target
            // index back to a source coordinate by plain scaling, so target index 0 lines up with
            // source index 0 rather than with cell centres.
            float[,] scaledData = new float[targetColumns, targetRows];
            int sourceCols = srcData.GetLength(0);
            int sourceRows = srcData.GetLength(1);

            double colFactor = (double)sourceCols / targetColumns;
            double rowFactor = (double)sourceRows / targetRows;

            for (int col = 0; col < targetColumns; col++)
            {
                for (int row = 0; row < targetRows; row++)
                {
                    // x and y are the source pixel at or to the upper left of the sample point,
                    // and x_diff and y_diff are the fractional distances into that cell. Example:
                    // 4 source columns scaled to 8 give colFactor 0.5, so col 3 maps to 1.5, x = 1
                    // and x_diff = 0.5.
                    int x = (int)Math.Floor(col * colFactor);
                    int y = (int)Math.Floor(row * rowFactor);
                    int x_oneMore = x + 1;
                    // At the last source column or row the neighbour index falls back to the same
                    // pixel, so the right and bottom edges repeat the edge value: in the example
                    // above col 7 maps to 3.5 and blends pixel 3 with itself.
                    if (x_oneMore >= sourceCols) { x_oneMore = x; }
                    int y_oneMore = y + 1;
                    if (y_oneMore >= sourceRows) { y_oneMore = y; }

                    double x_diff = (col * colFactor) - x;
                    double y_diff = (row * rowFactor) - y;
                    double x_oneMoreDiff = (double)1 - x_diff;
                    double y_oneMoreDiff = (double)1 - y_diff;
                    float b0 = srcData[x, y];
                    float b1 = srcData[x_oneMore, y];
                    float b2 = srcData[x, y_oneMore];
                    float b3 = srcData[x_oneMore, y_oneMore];

                    /***
                     * f(x,y) = B0(1 - x)(1-y) +
                      *           B1(x)(1-y) +
                      *           B2(1-x)(y) +
                      *          B3(x)(y)
                    ***/
                    float b4 = (float)(x_oneMoreDiff * b0 + x_diff * b1);
                    float b5 = (float)(x_oneMoreDiff * b2 + x_diff * b3);
                    // b4 blends along the upper source row and b5 along the lower one; this step
                    // mixes the two by y_diff. With b0 = 10, b1 = 20, b2 = 30, b3 = 40 and both
                    // diffs 0.5, b4 is 15, b5 is 35 and the pixel is 25.
                    double pixelValue = (float)(y_oneMoreDiff * (float)b4 + y_diff * (float)b5);
                    scaledData[col, row] = (float)pixelValue;
                }
            }

            return scaledData;
        }

        /// <summary>
        /// Scales and interpolates source data into target dimensions
        /// </summary>
        /// <param name="src"></param>
        /// <param name="targetColumns"></param>
        /// <param name="targetRows"></param>
        /// <returns></returns>        
        public static int[,] RescaleUsingBilinearInterpolation_Int32(int[,] srcData, int targetColumns, int targetRows)
        {            
            // Same sampling as the float overload, but b4, b5 and the final value are each
            // truncated to int, so rounding loss builds up: with b0 = 1, b1 = 2 and x_diff = 0.5,
            // b4 is 1 rather than 1.5.
            int[,] scaledData = new int[targetColumns, targetRows];
            int sourceCols = srcData.GetLength(0);
            int sourceRows = srcData.GetLength(1);

            double colFactor = (double)sourceCols / targetColumns;
            double rowFactor = (double)sourceRows / targetRows;

            for (int col = 0; col < targetColumns; col++)
            {
                for (int row = 0; row < targetRows; row++)
                {
                    int x = (int)Math.Floor(col * colFactor);
                    int y = (int)Math.Floor(row * rowFactor);
                    int x_oneMore = x + 1;
                    if (x_oneMore >= sourceCols) { x_oneMore = x; }
                    int y_oneMore = y + 1;
                    if (y_oneMore >= sourceRows) { y_oneMore = y; }

                    double x_diff = (col * colFactor) - x;
                    double y_diff = (row * rowFactor) - y;
                    double x_oneMoreDiff = (double)1 - x_diff;
                    double y_oneMoreDiff = (double)1 - y_diff;
                    int b0 = srcData[x, y];
                    int b1 = srcData[x_oneMore, y];
                    int b2 = srcData[x, y_oneMore];
                    int b3 = srcData[x_oneMore, y_oneMore];

                    /***
                     * f(x,y) = B0(1 - x)(1-y) +
                      *           B1(x)(1-y) +
                      *           B2(1-x)(y) +
                      *          B3(x)(y)
                    ***/
                    int b4 = (int)(x_oneMoreDiff * b0 + x_diff * b1);
                    int b5 = (int)(x_oneMoreDiff * b2 + x_diff * b3);
                    // pixelValue is declared double but already holds a truncated int, so the cast
                    // on the next line does not change it.
                    double pixelValue = (int)(y_oneMoreDiff * b4 + y_diff * b5);
                    scaledData[col, row] = (int)pixelValue;
                }
            }

            return scaledData;
        }

        /// <summary>
        /// Jagged variant of the Int32 bilinear resize. Source and result are [row][column], so the
        /// source width comes from srcData[0] and the height from the outer array. Every result row
        /// is allocated up front because the fill below runs column by column and touches all rows
        /// in each pass.
        /// </summary>
        public static Int32[][] RescaleUsingBilinearInterpolation_Int32(Int32[][] srcData, int targetColumns, int targetRows)
        {
            Int32[][] scaledData = new Int32[targetRows][];
            int sourceCols;
            int sourceRows;
            double colFactor;
            double rowFactor;
            for (int r = 0; r < targetRows; r++)
            {
                scaledData[r] = new Int32[targetColumns];
            }

            sourceCols = srcData[0].GetLength(0);
            sourceRows = srcData.GetLength(0);
            colFactor = (double)sourceCols / targetColumns;
            rowFactor = (double)sourceRows / targetRows;

            for (int col = 0; col < targetColumns; col++)
            {
                for (int row = 0; row < targetRows; row++)
                {
                    int x = (int)Math.Floor(col * colFactor);
                    int y = (int)Math.Floor(row * rowFactor);
                    int x_oneMore = x + 1;
                    if (x_oneMore >= sourceCols) { x_oneMore = x; }
                    int y_oneMore = y + 1;
                    if (y_oneMore >= sourceRows) { y_oneMore = y; }

                    double x_diff = (col * colFactor) - x;
                    double y_diff = (row * rowFactor) - y;
                    double x_oneMoreDiff = (double)1 - x_diff;
                    double y_oneMoreDiff = (double)1 - y_diff;
                    // Row-major indexing: y selects the row and x the column, the reverse of the
                    // [x, y] overloads. The neighbour indices were pulled back to the last row and
                    // column above, so these reads stay in range.
                    int b0 = srcData[y][x];
                    int b1 = srcData[y][x_oneMore];
                    int b2 = srcData[y_oneMore][x];
                    int b3 = srcData[y_oneMore][x_oneMore];

                    /***
                     * f(x,y) = B0(1 - x)(1-y) +
                      *           B1(x)(1-y) +
                      *           B2(1-x)(y) +
                      *          B3(x)(y)
                    ***/
                    int b4 = (int)(x_oneMoreDiff * b0 + x_diff * b1);
                    int b5 = (int)(x_oneMoreDiff * b2 + x_diff * b3);
                    double pixelValue = (int)(y_oneMoreDiff * b4 + y_diff * b5);
                    scaledData[row][col] = (int)pixelValue;
                }
            }

            return scaledData;
        }

        /// <summary>
        /// Scales and interpolates source data into target dimensions
        /// </summary>
        /// <param name="src"></param>
        /// <param name="targetColumns"></param>
        /// <param name="targetRows"></param>
        /// <returns></returns>        
        public static UInt16[,] RescaleUsingBilinearInterpolation_UInt16(UInt16[,] srcData, int targetColumns, int targetRows)
        {
            // Same sampling as the float overload with UInt16 intermediates, so each blend is
            // truncated. The weights are non-negative and sum to 1, so every blend lies between
            // its two inputs and stays within the UInt16 range.
            UInt16[,] scaledData = new UInt16[targetColumns, targetRows];
            int sourceCols = srcData.GetLength(0);
            int sourceRows = srcData.GetLength(1);

            double colFactor = (double)sourceCols / targetColumns;
            double rowFactor = (double)sourceRows / targetRows;

            for (int col = 0; col < targetColumns; col++)
            {
                for (int row = 0; row < targetRows; row++)
                {
                    int x = (int)Math.Floor(col * colFactor);
                    int y = (int)Math.Floor(row * rowFactor);
                    int x_oneMore = x + 1;
                    if (x_oneMore >= sourceCols) { x_oneMore = x; }
                    int y_oneMore = y + 1;
                    if (y_oneMore >= sourceRows) { y_oneMore = y; }

                    double x_diff = (col * colFactor) - x;
                    double y_diff = (row * rowFactor) - y;
                    double x_oneMoreDiff = (double)1 - x_diff;
                    double y_oneMoreDiff = (double)1 - y_diff;
                    UInt16 b0 = srcData[x, y];
                    UInt16 b1 = srcData[x_oneMore, y];
                    UInt16 b2 = srcData[x, y_oneMore];
                    UInt16 b3 = srcData[x_oneMore, y_oneMore];

                    /***
                     * f(x,y) = B0(1 - x)(1-y) +
                      *           B1(x)(1-y) +
                      *           B2(1-x)(y) +
                      *          B3(x)(y)
                    ***/
                    UInt16 b4 = (UInt16)(x_oneMoreDiff * b0 + x_diff * b1);
                    UInt16 b5 = (UInt16)(x_oneMoreDiff * b2 + x_diff * b3);
                    double pixelValue = (UInt16)(y_oneMoreDiff * b4 + y_diff * b5);
                    scaledData[col, row] = (UInt16)pixelValue;
                }
            }

            return scaledData;
        }

        /// <summary>
        /// Scales and interpolates source data into target dimensions
        /// </summary>
        /// <param name="src"></param>
        /// <param name="targetColumns"></param>
        /// <param name="targetRows"></param>
        /// <returns></returns>        
        public static double[,] RescaleUsingBilinearInterpolation_Double(double[,] srcData, int targetColumns, int targetRows)
        {
            // Double variant with no truncation at any stage, so it follows the formula exactly;
            // the casts to double do not change the values.
            double[,] scaledData = new double[targetColumns, targetRows];
            int sourceCols = srcData.GetLength(0);
            int sourceRows = srcData.GetLength(1);

            double colFactor = (double)sourceCols / targetColumns;
            double rowFactor = (double)sourceRows / targetRows;

            for (int col = 0; col < targetColumns; col++)
            {
                for (int row = 0; row < targetRows; row++)
                {
                    int x = (int)Math.Floor(col * colFactor);
                    int y = (int)Math.Floor(row * rowFactor);
                    int x_oneMore = x + 1;
                    if (x_oneMore >= sourceCols) { x_oneMore = x; }
                    int y_oneMore = y + 1;
                    if (y_oneMore >= sourceRows) { y_oneMore = y; }

                    double x_diff = (col * colFactor) - x;
                    double y_diff = (row * rowFactor) - y;
                    double x_oneMoreDiff = (double)1 - x_diff;
                    double y_oneMoreDiff = (double)1 - y_diff;
                    double b0 = srcData[x, y];
                    double b1 = srcData[x_oneMore, y];
                    double b2 = srcData[x, y_oneMore];
                    double b3 = srcData[x_oneMore, y_oneMore];

                    /***
                     * f(x,y) = B0(1 - x)(1-y) +
                      *           B1(x)(1-y) +
                      *           B2(1-x)(y) +
                      *          B3(x)(y)
                    ***/
                    double b4 = (double)(x_oneMoreDiff * b0 + x_diff * b1);
                    double b5 = (double)(x_oneMoreDiff * b2 + x_diff * b3);
                    double pixelValue = (double)(y_oneMoreDiff * (double)b4 + y_diff * (double)b5);
                    scaledData[col, row] = (double)pixelValue;
                }
            }

            return scaledData;
        }

        /// <summary>
        /// Writes a values into a CSV file, comma-separated.
        /// </summary>
        /// <param name="filename"></param>
        /// <param name="src"></param>
        /// <returns></returns>
        public static bool WriteToCSVFile<T>(string filename, T[,] src)
        {
            // The first dimension is written across as columns and the second down as rows, so
            // src[x, y] lands in column x of line y.
            int cols = src.GetLength(0);
            int rows = src.GetLength(1);

            StringBuilder csv = new StringBuilder();
            // The header line starts with an empty cell above the row-index column, followed by
            // each column index. Every cell, including the last on a line, is followed by a comma,
            // so a 2x1 array holding 5 and 6 produces ",0,1," and then "0,5,6,".
            csv.Append(",");
            // headers
            for (int x = 0; x < cols; x++) { csv.Append(x.ToString() + ","); }
            csv.AppendLine();

            for (int y = 0; y < rows; y++)
            {
                csv.Append(y.ToString() + ",");
                for (int x = 0; x < cols; x++)
                {
                    csv.Append(src[x, y].ToString() + ",");
                }
                csv.AppendLine();
            }

            // Only the file write is inside the try: an I/O failure returns false, while a null
            // src throws from GetLength before this point.
            try
            {
                File.WriteAllText(filename, csv.ToString());
            }
            catch { return false; }

            return true;
        }

        /// <summary>
        /// Writes a values into a CSV file, comma-separated.
        /// </summary>
        /// <param name="filename"></param>
        /// <param name="src"></param>
        /// <returns></returns>
        public static bool WriteToCSVFile<T>(string filename, T[] src)
        {
            int elements = src.GetLength(0);
            StringBuilder csv = new StringBuilder();
            // The one-dimensional form writes a header of ",1" and then one line per element
            // holding its index and value, each followed by a comma: [7, 8] gives "0,7," and
            // "1,8,".
            csv.Append(",1");
            csv.AppendLine();

            for (int x = 0; x < elements; x++)
            {
                csv.Append(x.ToString() + ",");
                csv.Append(src[x].ToString() + ",");
                csv.AppendLine();
            }

            try
            {
                File.WriteAllText(filename, csv.ToString());
            }
            catch { return false; }

            return true;
        }

        private static Byte CLAMP(Byte t)
        {
            return (Byte)((t > 255) ? 255 : ((t < 0) ? 0 : t));
        }

        /// <summary>
        /// The three GET_*_FROM_YUV helpers use integer coefficients scaled by 256, and adding 128
        /// before the &gt;&gt; 8 rounds to nearest. y, u and v arrive already offset by 16 and 128.
        /// For y = 219 and u = v = 0: (298 * 219 + 128) &gt;&gt; 8 = 65390 &gt;&gt; 8 = 255.
        /// </summary>
        private static Byte GET_R_FROM_YUV(int y, int u, int v)
        {
            return (Byte)(((298 * y) + (409 * v) + 128) >> 8);
        }

        private static Byte GET_G_FROM_YUV(int y, int u, int v)
        {
            return (Byte)(((298 * y) - (100 * u) - (208 * v) + 128) >> 8);
        }

        private static Byte GET_B_FROM_YUV(int y, int u, int v)
        {
            return (Byte)(((298 * y) + (516 * u) + 128) >> 8);
        }

        /// <summary>
        /// Converts a packed 4:2:2 buffer laid out as Y0, U, Y1, V into jagged [row][column]
        /// pixels. Each four-byte group yields two horizontally adjacent pixels that share the same
        /// U and V.
        /// </summary>
        public static Int32[][] YUV422_to_Abgr32(Byte[] rawData, Int32 width, Int32 height)
        {
            Int32[][] destPixels = new Int32[height][];
            try
            {
                int length = rawData.Length;

                int x = 0;
                Int32 y = 0;

                {
                    destPixels[y] = new Int32[width];
                    for (int i = 0; i < length;)
                    {
                        // Luma is offset by 16 and chroma by 128 so the helpers work on signed
                        // values centred on zero.
                        int yByte = rawData[i++] - 16;
                        int uByte = rawData[i++] - 128;
                        int yByte2 = rawData[i++] - 16;
                        int vByte = rawData[i++] - 128;
                        Byte b = CLAMP(GET_B_FROM_YUV(yByte, uByte, vByte));
                        Byte g = CLAMP(GET_G_FROM_YUV(yByte, uByte, vByte));
                        Byte r = CLAMP(GET_R_FROM_YUV(yByte, uByte, vByte));

                        // Pixels are packed with alpha 255 in the top byte, blue in bits 16..23,
                        // green in bits 8..15 and red in the low byte. As an Int32, 255 << 24 is
                        // negative; only the bit pattern matters here.
                        Int32 pixel = 255 << 24;
                        pixel |= b << 16;
                        pixel |= g << 8;
                        pixel |= r;
                        destPixels[y][x++] = pixel;

                        b = CLAMP(GET_B_FROM_YUV(yByte2, uByte, vByte));
                        g = CLAMP(GET_G_FROM_YUV(yByte2, uByte, vByte));
                        r = CLAMP(GET_R_FROM_YUV(yByte2, uByte, vByte));

                        pixel = 255 << 24;
                        pixel |= b << 16;
                        pixel |= g << 8;
                        pixel |= r;
                        destPixels[y][x++] = pixel;


                        // When a row fills up, the column counter wraps and the next row array is
                        // allocated, so rows are created as the data reaches them. Because x
                        // advances by two per group, width is expected to be even.
                        if (x >= width)
                        {
                            x = 0;
                            y++;
                            destPixels[y] = new Int32[width];
                        }
                    }
                }
                return destPixels;
            }
            catch
            {
            }
            return destPixels;
        }

        /// <summary>
        /// Converts a packed 4:2:2 frame into an [x, y] array, reading each four-byte group in the
        /// order Y0, U, Y1, V. When bmp is not null, each pixel is also written straight into that
        /// bitmap's locked buffer.
        /// </summary>
        public static unsafe Int32[,] YVUY422_to_ABGR32(Byte[] yuv, int colCount, int rowCount, ref System.Drawing.Bitmap bmp)
        {
            Int32[,] frame = new Int32[colCount, rowCount];
            if (yuv.Length < frame.Length * 2) { return frame; } // YUV is half the size of a BGRA bitmap.)

            int u, v;
            int uvCounter = 0;
            int x = 0, y = 0;
            Int32 pixel;
            int alpha = (255 << 24); // each pixel is full not transparent

            // Access bitmap buffer
            BitmapData bd = null;
            int* parr = null;

            // The bitmap is locked for the whole conversion and unlocked at the end. The row
            // pointer below steps four bytes per pixel, so the bitmap is expected to be 32 bits
            // per pixel and at least colCount by rowCount.
            if (bmp != null)
            {
                Rectangle rect = new System.Drawing.Rectangle(0, 0, bmp.Width, bmp.Height);
                bd = bmp.LockBits(rect, ImageLockMode.ReadWrite, bmp.PixelFormat);
                parr = (int*)bd.Scan0.ToPointer();
            }

            int* wrk = null;
            for (int row = 0; row < rowCount; row++)
            {
                if (bmp != null)
                {
                    // Stride is in bytes and parr points to Int32, so the byte offset is divided
                    // by 4 to reach the first pixel of this row; any padding at the end of each
                    // row is skipped.
                    wrk = parr + ((row * bd.Stride)) / 4;
                }

                // The V for the row's first pixel is read ahead from the fourth byte of the group.
                // Inside the loop, the first pixel of each pair uses the current U with the V
                // still held from before, and the second pixel uses the V read just ahead of it.
                v = yuv[uvCounter + 3] - 128;
                for (int i = 0; i < colCount / 2; i++)
                {
                    // The luma term is multiplied by 298 once per pixel and shared by all three
                    // colour sums; adding 128 before the >> 8 below rounds the 256-scaled
                    // fixed-point result.
                    int by = (yuv[uvCounter++] - 16) * 298;
                    u = yuv[uvCounter++] - 128;
                    int r = by + 516 * u + 128;
                    int g = by - 100 * u - 208 * v + 128;
                    int b = by + 409 * v + 128;

                    pixel = alpha;
                    // Each channel is shifted down and clamped to 0..255 before packing, so
                    // extreme combinations saturate instead of spilling into the neighbouring
                    // byte: a sum of 70128 shifts to 273 and clamps to 255.
                    pixel |= Math.Min(Math.Max(b >> 8, 0), 255) << 16;
                    pixel |= Math.Min(Math.Max(g >> 8, 0), 255) << 8;
                    pixel |= Math.Min(Math.Max(r >> 8, 0), 255);
                    frame[x, y] = pixel;
                    if (null != wrk)
                    {
                        *wrk++ = pixel;
                    }
                    x++;

                    by = (yuv[uvCounter++] - 16) * 298;
                    v = yuv[uvCounter++] - 128;
                    r = by + 516 * u + 128;
                    g = by - 100 * u - 208 * v + 128;
                    b = by + 409 * v + 128;

                    pixel = alpha;
                    pixel |= Math.Min(Math.Max(b >> 8, 0), 255) << 16;
                    pixel |= Math.Min(Math.Max(g >> 8, 0), 255) << 8;
                    pixel |= Math.Min(Math.Max(r >> 8, 0), 255);
                    frame[x, y] = pixel;
                    if (null != wrk)
                    {
                        *wrk++ = pixel;
                    }
                    x++;
                    // x and y only track the position in the returned array, while the row loop
                    // and the colCount / 2 pair loop decide how much input is read; the two stay
                    // in step when colCount is even.
                    if (x >= colCount)
                    {
                        y++;
                        x = 0;
                    }
                }

            }

            if (bd != null)
            {
                bmp.UnlockBits(bd);
                bd = null;
            }

            return frame;
        }

        /// <summary>
        /// Writes a 4:2:2 frame whose groups are ordered U, Y0, V, Y1 directly into targetBitmap.
        /// The bitmap must already be exactly colCount by rowCount; otherwise the lock is released
        /// and NotSupportedException is thrown.
        /// </summary>
        public unsafe static void YUVY422_to_ARGB32(Byte[] yuv, int colCount, int rowCount, ref System.Drawing.Bitmap targetBitmap)
        {
            // A null or empty buffer returns at once and leaves the bitmap unlocked and untouched.
            if ((yuv != null) && (yuv.Length > 0))
            {
                Rectangle rect = new System.Drawing.Rectangle(0, 0, targetBitmap.Width, targetBitmap.Height);
                BitmapData bd = targetBitmap.LockBits(rect, ImageLockMode.ReadWrite, targetBitmap.PixelFormat);

                unsafe
                {
                    int alpha = (255 << 24); // each pixel is full not transparent (alternatively clear to black bitmap when allocating)

                    // Pinning yuv with fixed lets the loop read bytes through a pointer without
                    // bounds checks, so the buffer must hold at least colCount * rowCount * 2
                    // bytes.
                    fixed (Byte* pYUV = yuv)
                    {
                        // pBmp only ever advances and never uses Stride. This relies on rows being
                        // exactly width * 4 bytes apart, as they are in a 32-bit-per-pixel bitmap
                        // without padding.
                        Int32* pBmp = (Int32*)bd.Scan0.ToPointer();
                        Int32 pixel;
                        int u, v;
                        int yuvCounter = 0;

                        // fast path if pixel format matches.
                        if ((targetBitmap.Width == colCount) && ((targetBitmap.Height == rowCount)))
                        {
                            for (int i = 0; i < rowCount; i++)
                            {
                                // Reading two bytes ahead gives the row's first pixel a V value
                                // before its pair's V byte is reached. Within each pair, the first
                                // pixel uses the V carried from the previous pair and the second
                                // uses the V read just ahead of it.
                                v = pYUV[yuvCounter + 2] - 128;

                                for (int j = 0; j < colCount / 2; j++)
                                {
                                    u = pYUV[yuvCounter++] - 128;

                                    int by = (pYUV[yuvCounter++] - 16) * 298;

                                    int red = by + 516 * u + 128;
                                    int green = by - 100 * u - 208 * v + 128;
                                    int blue = by + 409 * v + 128;

                                    pixel = alpha;
                                    pixel |= Math.Min(Math.Max(blue >> 8, 0), 255) << 16;
                                    pixel |= Math.Min(Math.Max(green >> 8, 0), 255) << 8;
                                    pixel |= Math.Min(Math.Max(red >> 8, 0), 255);
                                    *pBmp++ = pixel;

                                    v = pYUV[yuvCounter++] - 128; // each U is used twice

                                    by = (pYUV[yuvCounter++] - 16) * 298;

                                    red = by + 516 * u + 128;
                                    green = by - 100 * u - 208 * v + 128;
                                    blue = by + 409 * v + 128;

                                    pixel = alpha;
                                    pixel |= Math.Min(Math.Max(blue >> 8, 0), 255) << 16;
                                    pixel |= Math.Min(Math.Max(green >> 8, 0), 255) << 8;
                                    pixel |= Math.Min(Math.Max(red >> 8, 0), 255);
                                    *pBmp++ = pixel;

                                }
                            }
                        }
                        else
                        {
                            // The lock has to be released before throwing; otherwise the caller's
                            // bitmap would stay locked and a later LockBits call on it would fail.
                            targetBitmap.UnlockBits(bd);
                            throw new NotSupportedException();
                        }
                    }
                    targetBitmap.UnlockBits(bd);
                }
            }
        }


        /// <summary>
        /// Vectorised form of YUVY422_to_ARGB32. It first spreads the packed bytes into per-pixel
        /// Y, U and V arrays, then lets VectorMathHelpers.YUVY422_to_RGB compute all channels in
        /// one call, and finally packs and writes each row using the bitmap's stride.
        /// </summary>
        public unsafe static void YUVY422_to_ARGB32_vectorized(Byte[] yuv, int colCount, int rowCount, ref System.Drawing.Bitmap targetBitmap)
        {
            if ((yuv != null) && (yuv.Length > 0))
            {
                Rectangle rect = new System.Drawing.Rectangle(0, 0, targetBitmap.Width, targetBitmap.Height);
                BitmapData bd = targetBitmap.LockBits(rect, ImageLockMode.ReadWrite, targetBitmap.PixelFormat);
                int alpha = (255 << 24); // each pixel is full not transparent (alternatively clear to black bitmap when allocating)
                int sourcePixelCount = colCount * rowCount;
                unsafe
                {
                    fixed (Byte* pYUV = yuv)
                    {
                        // Six full-frame int arrays are allocated on every call: three for Y, U
                        // and V here and three for the colour results below, each colCount *
                        // rowCount long.
                        int[] YArray = new int[sourcePixelCount];
                        int[] UArray = new int[sourcePixelCount];
                        int[] VArray = new int[sourcePixelCount];
                        Int32 pixel;
                        int yuvCounter = 0; // counter for raw (YUV) sensor data bytes
                        int serialCounter = 0; // counter starts at 0 and increments for each pixel via an inner for loop

                        // fast path if pixel format matches.
                        if ((targetBitmap.Width == colCount) && ((targetBitmap.Height == rowCount)))
                        {
                            /// Since we'll be using vectorized math operations, we need
                            /// to populate the YUV values into vectors (arrays) so they 
                            /// can be crunched via SIMD operations
                            for (int i = 0; i < rowCount; i++)
                            {
                                VArray[serialCounter] = pYUV[yuvCounter + 2] - 128;

                                for (int j = 0; j < colCount / 2; j++)
                                {
                                    // U is read once per pair and copied to the second pixel. Y is
                                    // stored already multiplied by 298, so the helper is expected
                                    // to work in the same 256-scaled fixed point that the >> 8
                                    // below removes.
                                    UArray[serialCounter] = pYUV[yuvCounter++] - 128;
                                    YArray[serialCounter++] = (pYUV[yuvCounter++] - 16) * 298;

                                    UArray[serialCounter] = UArray[serialCounter - 1]; // each U is used twice

                                    // get the second pixel
                                    VArray[serialCounter] = pYUV[yuvCounter++] - 128;

                                    YArray[serialCounter++] = (pYUV[yuvCounter++] - 16) * 298;
                                }
                            }
                            int[] rArray;
                            int[] gArray;
                            int[] bArray;


                            rArray = new int[sourcePixelCount];
                            gArray = new int[sourcePixelCount];
                            bArray = new int[sourcePixelCount];

                            Selmetra.Thermography.IRAccess.VectorMath.VectorMathHelpers.YUVY422_to_RGB(YArray, UArray, VArray, ref rArray, ref gArray, ref bArray);

                            Int32* pBmp;

                            // From here on, yuvCounter is reused as the flat pixel index into the
                            // colour arrays rather than as a byte offset.
                            yuvCounter = 0;

                            for (int row = 0; row < rowCount; row++)
                            {
                                // Each row starts at Scan0 plus row * Stride / 4 ints, so any
                                // padding at the end of each bitmap row is respected.
                                pBmp = ((Int32*)bd.Scan0.ToPointer()) + ((row * bd.Stride / 4));
                                for (int col = 0; col < colCount; col++)
                                {
                                    pixel = alpha;
                                    // rArray goes into bits 16..23 and bArray into the low byte,
                                    // after the same shift and 0..255 clamp used by the scalar
                                    // converters.
                                    pixel |= Math.Min(Math.Max(rArray[yuvCounter] >> 8, 0), 255) << 16;
                                    pixel |= Math.Min(Math.Max(gArray[yuvCounter] >> 8, 0), 255) << 8;
                                    pixel |= Math.Min(Math.Max(bArray[yuvCounter] >> 8, 0), 255);
                                    *pBmp++ = pixel;
                                    yuvCounter++;
                                }
                            }
                        }
                        else
                        {
                            targetBitmap.UnlockBits(bd);
                            throw new NotSupportedException();
                        }
                    }
                    targetBitmap.UnlockBits(bd);
                }
            }
        }

        /// <summary>
        /// Array-only form of the U, Y0, V, Y1 conversion: it returns an [x, y] frame of packed
        /// pixels and touches no bitmap. A buffer shorter than two bytes per pixel returns the
        /// zeroed frame unchanged.
        /// </summary>
        public static Int32[,] YUVY422_to_ABGR32(Byte[] yuv, int colCount, int rowCount)
        {
            Int32[,] frame = new Int32[colCount, rowCount];
            if (yuv.Length < frame.Length * 2) { return frame; } // YUV is half the size of a BGRA bitmap.)

            int u, v;
            int i = 0;
            int x = 0, y = 0;

            for (int row = 0; row < rowCount; row++)
            {
                // V is read ahead for the first pixel of each row; after that, each pair's first
                // pixel uses the V carried over from the previous pair.
                v = yuv[i + 2] - 128;

                for (int j = 0; j < colCount / 2; j++)
                {
                    u = yuv[i++] - 128;

                    int by = (yuv[i++] - 16) * 298;

                    int r = by + 516 * u + 128;
                    int g = by - 100 * u - 208 * v + 128;
                    int b = by + 409 * v + 128;

                    // frame starts zeroed and the four fields occupy separate bytes, each clamped
                    // to 0..255, so adding them builds the same bit pattern that an OR would.
                    frame[x, y] += (255 << 24);
                    frame[x, y] += Math.Min(Math.Max(b >> 8, 0), 255) << 16;
                    frame[x, y] += Math.Min(Math.Max(g >> 8, 0), 255) << 8;
                    frame[x, y] += Math.Min(Math.Max(r >> 8, 0), 255);
                    x++;
                    v = yuv[i++] - 128;

                    by = (yuv[i++] - 16) * 298;

                    r = by + 516 * u + 128;
                    g = by - 100 * u - 208 * v + 128;
                    b = by + 409 * v + 128;

                    frame[x, y] += (255 << 24);
                    frame[x, y] += Math.Min(Math.Max(b >> 8, 0), 255) << 16;
                    frame[x, y] += Math.Min(Math.Max(g >> 8, 0), 255) << 8;
                    frame[x, y] += Math.Min(Math.Max(r >> 8, 0), 255);
                    x++;
                    if (x >= colCount)
                    {
                        y++;
                        x = 0;
                    }
                }

            }

            return frame;
        }

        /// <summary>
        /// Converts the frame, cuts out a centred irWidth by irHeight window, and serialises it as
        /// four bytes per pixel with the most significant byte first.
        /// </summary>
        public static Byte[] YUVY422_to_ABGR32_Scaled(Byte[] yuv, int srcWidth, int srcHeight, int irWidth, int irHeight)
        {
            Byte[] destBytes = new byte[0];
            try
            {
                Int32[,] frame2d = YUVY422_to_ABGR32(yuv, srcWidth, srcHeight);
                // The window is centred: a 640x480 source with a 320x240 target starts at (160,
                // 120). If the target is larger than the source, the offset goes negative and
                // SelectRegion clips the window to the image.
                Rectangle targetRegion = new Rectangle(new System.Drawing.Point((srcWidth - irWidth) / 2, (srcHeight - irHeight) / 2), new Size(irWidth, irHeight));
                frame2d = SelectRegion(frame2d, targetRegion);
                destBytes = new Byte[frame2d.Length * 4];
                int i = 0;
                for (int y = 0; y < frame2d.GetLength(1); y++)
                {
                    for (int x = 0; x < frame2d.GetLength(0); x++)
                    {
                        Int32 val = frame2d[x, y];
                        // Bytes go out in big-endian order of the packed value: alpha first, then
                        // bits 16..23, 8..15 and 0..7, row by row.
                        destBytes[i++] = (Byte)(val >> 24);
                        destBytes[i++] = (Byte)(val >> 16);
                        destBytes[i++] = (Byte)(val >> 8);
                        destBytes[i++] = (Byte)val;
                    }
                }
            }
            catch
            {
            }
            // Any exception in the try returns the empty array created at the start. A too-short
            // yuv buffer does not throw; the converter then yields an all-zero frame.
            return destBytes;
        }

        /// <summary>
        /// Produces a JPEG of the frame at the size of the centred IR window and returns it after a
        /// fixed byte prefix.
        /// </summary>
        public static Byte[] YUVY422_to_ABGR32_Scaled_Img(Byte[] yuv, int srcWidth, int srcHeight, int irWidth, int irHeight)
        {
            Byte[] destBytes = new byte[0];
            try
            {
                System.Drawing.Bitmap fullImage = new Bitmap(srcWidth, srcHeight, PixelFormat.Format32bppArgb);
                YUVY422_to_ARGB32(yuv, srcWidth, srcHeight, ref fullImage);
                Rectangle targetRegion = new Rectangle(new System.Drawing.Point((srcWidth - irWidth) / 2, (srcHeight - irHeight) / 2), new Size(irWidth, irHeight));
                // ResizeBitmap scales the whole frame down to the window's width and height and
                // does not read the rectangle's offset, so this step resizes rather than crops.
                System.Drawing.Bitmap dd = ResizeBitmap(fullImage, targetRegion);
                using (MemoryStream ms = new MemoryStream())
                {
                    // MemoryStream.ToArray still returns the written bytes after Close, so closing
                    // the stream before copying is harmless.
                    dd.Save(ms, System.Drawing.Imaging.ImageFormat.Jpeg);
                    ms.Close();
                    destBytes = ms.ToArray();
                }
                // Both GDI+ bitmaps are disposed once the JPEG bytes have been copied out of the
                // stream.
                dd.Dispose();
                fullImage.Dispose();

                byte[] stupid = { 0x00, 0x00, 0x00, 0x01, 0x67, 0x42, 0x00, 0x0a, 0xf8, 0x41, 0xa2, 0x00, 0x00, 0x00, 0x01, 0x68, 0xce, 0x38, 0x80, 0x00, 0x00, 0x00, 0x01, 0x65 };

                // The output is the fixed prefix followed immediately by the JPEG bytes; BlockCopy
                // moves raw bytes without any conversion.
                byte[] newBytes = new byte[stupid.Length + destBytes.Length];
                System.Buffer.BlockCopy(stupid, 0, newBytes, 0, stupid.Length);
                System.Buffer.BlockCopy(destBytes, 0, newBytes, stupid.Length, destBytes.Length);

                return newBytes;


            }
            catch
            {

            }

            // Reached only when the try throws. destBytes is then empty unless the exception came
            // after the JPEG was encoded.
            return destBytes;
        }

        /// <summary>
        /// Returns a new array holding a fixed byte prefix followed by a copy of input, leaving
        /// input unmodified. This prefix is four bytes longer than the one used in
        /// YUVY422_to_ABGR32_Scaled_Img. A null input throws when its length is read.
        /// </summary>
        public static Byte[] StupidEncode(Byte[] input)
        {
            byte[] stupid = { 0x00, 0x00, 0x00, 0x01, 0x67, 0x42, 0x00, 0x0a, 0xf8, 0x41, 0xa2, 0x00, 0x00, 0x00, 0x01, 0x68, 0xce, 0x38, 0x80, 0x00, 0x00, 0x00, 0x01, 0x65, 0xb8, 0x00, 0x08, 0x07 };

            byte[] newBytes = new byte[stupid.Length + input.Length];
            System.Buffer.BlockCopy(stupid, 0, newBytes, 0, stupid.Length);
            System.Buffer.BlockCopy(input, 0, newBytes, stupid.Length, input.Length);

            return newBytes;

        }

        /// <summary>
        /// Eight 256-entry tables that all instances share because they are static; they stay all
        /// zero until init_lookup_table runs.
        /// </summary>
        private static int[] RGB2YUV_YR = new int[256];
        private static int[] RGB2YUV_YG = new int[256];
        private static int[] RGB2YUV_YB = new int[256];
        private static int[] RGB2YUV_UR = new int[256];
        private static int[] RGB2YUV_UG = new int[256];
        private static int[] RGB2YUV_UBVR = new int[256];
        private static int[] RGB2YUV_VG = new int[256];
        private static int[] RGB2YUV_VB = new int[256];

        /// <summary>
        /// Fills each table with its coefficient times i &lt;&lt; 8, truncated to int: for i = 1
        /// the first table gets (int)(65.481 * 256) = 16763. Because the tables are static, calling
        /// this on any instance fills them for every user.
        /// </summary>
        private void init_lookup_table()
        {
            int i;

            for (i = 0; i < 256; i++) RGB2YUV_YR[i] = (int)(65.481 * (i << 8));
            for (i = 0; i < 256; i++) RGB2YUV_YG[i] = (int)(128.553 * (i << 8));
            for (i = 0; i < 256; i++) RGB2YUV_YB[i] = (int)(24.966 * (i << 8));
            for (i = 0; i < 256; i++) RGB2YUV_UR[i] = (int)(37.797 * (i << 8));
            for (i = 0; i < 256; i++) RGB2YUV_UG[i] = (int)(74.203 * (i << 8));
            for (i = 0; i < 256; i++) RGB2YUV_VG[i] = (int)(93.786 * (i << 8));
            for (i = 0; i < 256; i++) RGB2YUV_VB[i] = (int)(8.214 * (i << 8));
            for (i = 0; i < 256; i++) RGB2YUV_UBVR[i] = (int)(112 * (i << 8));
        }

        /// <summary>
        /// Scales the whole of srcBitmap into a new bitmap of the section's width and height;
        /// section.X and section.Y are not read. The new bitmap uses Format32bppArgb, the default
        /// for this constructor, and the caller owns and must dispose it.
        /// </summary>
        public static System.Drawing.Bitmap ResizeBitmap(System.Drawing.Bitmap srcBitmap, Rectangle section)
        {
            Bitmap destBitmap = new Bitmap(section.Width, section.Height);
            using (var graphics = Graphics.FromImage(destBitmap))
            {
                graphics.DrawImage(srcBitmap, new Rectangle(0, 0, section.Width, section.Height), new Rectangle(0, 0, srcBitmap.Width, srcBitmap.Height), GraphicsUnit.Pixel);
            }
            return destBitmap;
        }

        /// <summary>
        /// Creates a System.Drawing.Bitmap for rendering on a Graphics surface. Images are colorized for easier presentation.
        /// </summary>
        /// <param name="frame"></param>
        /// <param name="palette"></param>
        /// <param name="MinPixelValue"></param>
        /// <param name="MaxPixelValue"></param>
        /// <returns></returns>
        public static System.Drawing.Bitmap CreateBitmapWithScale(double[][] frame, IR_PALETTE palette, double minPixelValue, double maxPixelValue, bool clamp = true)
        {
            System.Drawing.Bitmap bmp = null;
            // A null frame returns null. The frame is [row][column], and every row is taken to be
            // as long as the first.
            if (frame == null) { return bmp; }
            int cols = frame[0].GetLength(0);
            int rows = frame.GetLength(0);
            // delta is the span that maps onto the palette's 0..1 range. When the minimum equals
            // the maximum it is 0, and the division below then gives NaN or infinity for every
            // pixel.
            double delta = maxPixelValue - minPixelValue;
            Selmetra.Thermography.IRAccess.Utilities.Palette thePalette = Selmetra.Thermography.IRAccess.Utilities.CommonPalettes.GetPalette(palette);

            System.Drawing.Rectangle targetRect = new Rectangle(0, 0, cols, rows);
            bmp = new Bitmap(cols, rows, PixelFormat.Format32bppArgb);

            unsafe
            {
                BitmapData bmpData = bmp.LockBits(targetRect, ImageLockMode.ReadWrite, bmp.PixelFormat);
                for (int y = 0; y < rows; y++)
                {
                    // Each row pointer starts at Scan0 plus row * Stride bytes, so padding at the
                    // end of each locked row is skipped.
                    Byte* wrk = (Byte*)bmpData.Scan0.ToPointer() + (y * bmpData.Stride);
                    for (int x = 0; x < cols; x++)
                    {
                        // With clamp on, values outside min..max are pinned to the ends so the
                        // palette always receives 0..1. With clamp off, out-of-range values
                        // produce normalised values below 0 or above 1, and GetColor decides how
                        // to handle them. Example: min 20, max 40 and value 25 give 0.25.
                        double trueValue = clamp ? ClampMath.Clamp(frame[y][x], minPixelValue, maxPixelValue) : frame[y][x];
                        double normalizedValue = (trueValue - minPixelValue) / delta;
                        // Each pixel takes four bytes, written at increasing addresses as the
                        // colour's R, G and B scaled to 0..255 and then 255 in the fourth byte,
                        // which Format32bppArgb uses for alpha, so every pixel is opaque.
                        ColorF c = thePalette.GetColor(normalizedValue);
                        *wrk++ = (Byte)(255 * c.R);
                        *wrk++ = (Byte)(255 * c.G);
                        *wrk++ = (Byte)(255 * c.B);
                        *wrk++ = 255;
                    }
                }
                bmp.UnlockBits(bmpData);
            }

            return bmp;
        }

        public static System.Drawing.Bitmap CreateBitmap(double[,] frame, IR_PALETTE palette)
        {
            int cols = frame.GetLength(0);
            int rows = frame.GetLength(1);
            // Copies the [x, y] frame into a [row][column] jagged array for the shared renderer,
            // finding its minimum and maximum in the same pass.
            double[][] temp2dFrame = new double[rows][];
            double minVal = double.MaxValue;
            double maxVal = double.MinValue;

            for (int y = 0; y < rows; y++)
            {
                temp2dFrame[y] = new double[cols];
                for (int x = 0; x < cols; x++)
                {
                    double val = frame[x, y];
                    temp2dFrame[y][x] = val;
                    if (val > maxVal) { maxVal = val; }
                    if (val < minVal) { minVal = val; }
                }
            }

            // Clamping is off because every value already lies between the minimum and maximum
            // just found.
            return CreateBitmapWithScale(temp2dFrame, palette, minVal, maxVal, false);
        }

        /// <summary>
        /// Creates a System.Drawing.Bitmap for rendering on a Graphics surface. Images are colorized for easier presentation.
        /// </summary>
        /// <param name="frame"></param>
        /// <param name="palette"></param>
        /// <param name="MinPixelValue"></param>
        /// <param name="MaxPixelValue"></param>
        /// <returns></returns>
        public static Bitmap CreateBitmapWithScale(float[,] frame, IR_PALETTE palette, float minPixelValue, float maxPixelValue, bool clamp = true)
        {
            int cols = frame.GetLength(0);
            int rows = frame.GetLength(1);
            // float version of the jagged double renderer that reads frame[x, y] instead of
            // frame[y][x]; the same zero-range and clamp rules apply.
            float delta = maxPixelValue - minPixelValue;
            Selmetra.Thermography.IRAccess.Utilities.Palette thePalette = Selmetra.Thermography.IRAccess.Utilities.CommonPalettes.GetPalette(palette);

            System.Drawing.Rectangle targetRect = new Rectangle(0, 0, cols, rows);
            Bitmap bmp = new Bitmap(cols, rows, PixelFormat.Format32bppArgb);

            unsafe
            {
                BitmapData bmpData = bmp.LockBits(targetRect, ImageLockMode.ReadWrite, bmp.PixelFormat);
                for (int y = 0; y < rows; y++)
                {
                    Byte* wrk = (Byte*)bmpData.Scan0.ToPointer() + (y * bmpData.Stride);
                    for (int x = 0; x < cols; x++)
                    {
                        double trueValue = clamp ? ClampMath.Clamp(frame[x, y], minPixelValue, maxPixelValue) : frame[x, y];
                        double normalizedValue = (trueValue - minPixelValue) / delta;
                        ColorF c = thePalette.GetColor(normalizedValue);
                        *wrk++ = (Byte)(255 * c.R);
                        *wrk++ = (Byte)(255 * c.G);
                        *wrk++ = (Byte)(255 * c.B);
                        *wrk++ = 255;
                    }
                }
                bmp.UnlockBits(bmpData);
            }

            return bmp;
        }

        public static Bitmap CreateBitmapWithScale(Int32[,] frame, IR_PALETTE palette, Int32 minPixelValue, Int32 maxPixelValue, bool clamp = true)
        {
            // Converts the frame to float and reuses the float renderer. float holds integers
            // exactly only up to 16,777,216, so larger magnitudes are rounded before they are
            // coloured.
            float[,] values = new float[frame.GetLength(0), frame.GetLength(1)];
            for (int x = 0; x < frame.GetLength(0); x++)
                for (int y = 0; y < frame.GetLength(1); y++)
                    values[x, y] = frame[x, y];
            return CreateBitmapWithScale(values, palette, minPixelValue, maxPixelValue, clamp);
        }

        public static Bitmap CreateBitmapWithScale(Int32[][] frame, IR_PALETTE palette, Int32 minPixelValue, Int32 maxPixelValue, bool clamp = true)
        {
            // Converts each row to double with Array.ConvertAll and passes the result to the
            // jagged double renderer. A null frame throws here on frame.Length instead of
            // returning null.
            double[][] values = new double[frame.Length][];
            for (int y = 0; y < frame.Length; y++)
                values[y] = Array.ConvertAll(frame[y], v => (double)v);
            return CreateBitmapWithScale(values, palette, minPixelValue, maxPixelValue, clamp);
        }

        public static Bitmap CreateBitmap(float[,] frame, IR_PALETTE palette)
        {
            int cols = frame.GetLength(0);
            int rows = frame.GetLength(1);
            // Finds the range in double and narrows it back to float for the renderer; clamping is
            // off because all values lie inside that range.
            double minVal = double.MaxValue;
            double maxVal = double.MinValue;

            for (int y = 0; y < rows; y++)
            {
                for (int x = 0; x < cols; x++)
                {
                    double val = frame[x, y];
                    if (val > maxVal) { maxVal = val; }
                    if (val < minVal) { minVal = val; }
                }
            }

            return CreateBitmapWithScale(frame, palette, (float)minVal, (float)maxVal, false);
        }

        /// <summary>
        /// Creates a System.Drawing.Bitmap for rendering on a Graphics surface. Images are colorized for easier presentation.
        /// </summary>
        /// <param name="frame"></param>
        /// <param name="palette"></param>
        /// <param name="MinPixelValue"></param>
        /// <param name="MaxPixelValue"></param>
        /// <returns></returns>
        public static Bitmap CreateBitmapWithScale(ushort[,] frame, IR_PALETTE palette, UInt16 minPixelValue, UInt16 maxPixelValue, bool clamp = true)
        {
            int cols = frame.GetLength(0);
            int rows = frame.GetLength(1);
            // The UInt16 operands are promoted to int before subtracting, so the difference cannot
            // wrap around 65536.
            double delta = maxPixelValue - minPixelValue;
            Selmetra.Thermography.IRAccess.Utilities.Palette thePalette = Selmetra.Thermography.IRAccess.Utilities.CommonPalettes.GetPalette(palette);

            System.Drawing.Rectangle targetRect = new Rectangle(0, 0, cols, rows);
            Bitmap bmp = new Bitmap(cols, rows, PixelFormat.Format32bppArgb);

            unsafe
            {
                BitmapData bmpData = bmp.LockBits(targetRect, ImageLockMode.ReadWrite, bmp.PixelFormat);
                for (int y = 0; y < rows; y++)
                {
                    Byte* wrk = (Byte*)bmpData.Scan0.ToPointer() + (y * bmpData.Stride);
                    for (int x = 0; x < cols; x++)
                    {
                        // ClampMath.Clamp receives the raw value and the limits, and the
                        // normalised value is then computed in double: min 1000, max 3000 and
                        // value 1500 give 0.25.
                        double trueValue = clamp ? ClampMath.Clamp(frame[x, y], minPixelValue, maxPixelValue) : frame[x, y];
                        double normalizedValue = (trueValue - minPixelValue) / delta;
                        ColorF c = thePalette.GetColor(normalizedValue);
                        *wrk++ = (Byte)(255 * c.R);
                        *wrk++ = (Byte)(255 * c.G);
                        *wrk++ = (Byte)(255 * c.B);
                        *wrk++ = 255;
                    }
                }
                bmp.UnlockBits(bmpData);
            }

            return bmp;
        }

        public static Bitmap CreateBitmap(ushort[,] frame, IR_PALETTE palette)
        {
            int cols = frame.GetLength(0);
            int rows = frame.GetLength(1);
            // Starting at the type's extremes lets the first pixel set both bounds. A frame with a
            // single value ends with min equal to max, which gives the renderer a zero span.
            UInt16 minVal = ushort.MaxValue;
            UInt16 maxVal = 0;

            for (int y = 0; y < rows; y++)
            {
                for (int x = 0; x < cols; x++)
                {
                    UInt16 val = frame[x, y];
                    if (val > maxVal) { maxVal = val; }
                    if (val < minVal) { minVal = val; }
                }
            }

            return CreateBitmapWithScale(frame, palette, (UInt16)minVal, (UInt16)maxVal, false);
        }

        public static Bitmap CreateBitmap(int[,] frame, IR_PALETTE palette)
        {
            int cols = frame.GetLength(0);
            int rows = frame.GetLength(1);
            // Same range scan as the UInt16 overload over the full Int32 range, before handing the
            // frame to the Int32 renderer that converts it to float.
            Int32 minVal = int.MaxValue;
            Int32 maxVal = int.MinValue;

            for (int y = 0; y < rows; y++)
            {
                for (int x = 0; x < cols; x++)
                {
                    Int32 val = frame[x, y];
                    if (val > maxVal) { maxVal = val; }
                    if (val < minVal) { minVal = val; }
                }
            }

            return CreateBitmapWithScale(frame, palette, minVal, maxVal, false);
        }

        public static Bitmap CreateBitmap(Int32[][] frame, IR_PALETTE palette)
        {
            int cols = frame[0].GetLength(0);
            int rows = frame.GetLength(0);
            Int32 minVal = int.MaxValue;
            Int32 maxVal = int.MinValue;

            // SIMDMinMax_FullRange_Jagged fills minVal and maxVal through out parameters, so the
            // initial values above are overwritten.
            VectorMath.VectorMathHelpers.SIMDMinMax_FullRange_Jagged(frame, out minVal, out maxVal);

            // A flat frame would give a zero scale span, so a blank bitmap of the right size is
            // returned instead of dividing by it.
            if (minVal == maxVal)
            {
                return new Bitmap(cols, rows, PixelFormat.Format32bppArgb);
            }

            return CreateBitmapWithScale(frame, palette, minVal, maxVal, false);
        }

        /// <summary>
        /// Single-method form of CreateBitmap(int[,], palette): it finds the range and colours the
        /// pixels inline, without clamping and without converting through float.
        /// </summary>
        public unsafe static System.Drawing.Bitmap CreateBitmap_slow(int[,] frame, IR_PALETTE palette)
        {
            int cols = frame.GetLength(0);
            int rows = frame.GetLength(1);
            Int32 minVal = int.MaxValue;
            Int32 maxVal = int.MinValue;

            for (int y = 0; y < rows; y++)
            {
                for (int x = 0; x < cols; x++)
                {
                    Int32 val = frame[x, y];
                    if (val > maxVal) { maxVal = val; }
                    if (val < minVal) { minVal = val; }
                }
            }
            double delta = maxVal - minVal;
            Palette thePalette = CommonPalettes.GetPalette(palette);

            Rectangle targetRect = new Rectangle(0, 0, cols, rows);
            Bitmap bmp = new Bitmap(cols, rows, PixelFormat.Format32bppArgb);

            BitmapData bmpData = bmp.LockBits(targetRect, ImageLockMode.ReadWrite, bmp.PixelFormat);
            for (int y = 0; y < rows; y++)
            {
                Byte* wrk = (Byte*)bmpData.Scan0.ToPointer() + (y * bmpData.Stride);
                for (int x = 0; x < cols; x++)
                {
                    // The int subtraction happens first and is then divided by the double delta,
                    // so the ratio is a true fraction: min 0, max 200 and value 50 give 0.25.
                    double normalizedValue = (frame[x, y] - minVal) / delta;
                    ColorF c = thePalette.GetColor(normalizedValue);

                    *wrk++ = (Byte)(255 * c.R);
                    *wrk++ = (Byte)(255 * c.G);
                    *wrk++ = (Byte)(255 * c.B);
                    *wrk++ = 255;
                }
            }

            bmp.UnlockBits(bmpData);
            return bmp;
        }

        public unsafe static System.Drawing.Bitmap CreateBitmap(int[,] frame)
        {
            Bitmap imageBmp = new Bitmap(1, 1);
            try
            {
                // This overload treats frame as [row, column], so GetLength(1) is the width. C#
                // stores rectangular arrays with the last index varying fastest, so each row of
                // cols Int32 values is contiguous and the stride is cols * 4 bytes.
                int cols = frame.GetLength(1);
                int rows = frame.GetLength(0);
                int stride = cols * 4;
                // fixed pins the array so the garbage collector cannot move it while GDI+ reads
                // through the pointer.
                fixed (Int32* lineArray = &frame[0, 0])
                {
                    // This Bitmap constructor does not copy the memory at the pointer, so the
                    // bitmap over the pinned frame is copied before the pin ends.
                    using (Bitmap pinnedBmp = new Bitmap(cols, rows, stride, PixelFormat.Format32bppRgb, new IntPtr(lineArray)))
                    {
                        // Because the pinned source is Format32bppRgb, the top byte of each value
                        // is ignored and the copy comes out opaque.
                        imageBmp = new Bitmap(pinnedBmp);
                    }
                }
            }
            catch { }

            // On any failure, including a null or empty frame, the 1x1 placeholder created at the
            // start is returned.
            return imageBmp;
        }

        public static Point ConvertToPoint(PointStructure pt)
        {
            // Copies X and Y from the protocol-buffer point into a System.Drawing.Point.
            Point converted = new Point(pt.X, pt.Y);
            return converted;
        }

        /// <summary>
        /// Converts a byte buffer into an Mat which can be written as a planar bitmap / thumbnail for debugging purporses. Treats the incoming bytes as if each pixel just used one byte.
        /// </summary>
        /// <param name="pixelDataInBytes"></param>
        /// <param name="dataWidth"></param>
        /// <param name="dataHeight"></param>
        /// <returns></returns>
        public static OpenCvSharp.Mat CreateOpenCVBitmap_From_YVUY422(byte[] pixelDataInBytes, int dataWidth, int dataHeight)
        {
            // The Mat is rows by columns with two bytes per pixel, matching packed 4:2:2 data in
            // which each pixel has a luma byte and one alternating chroma byte; the buffer must
            // hold width * height * 2 bytes.
            Mat corresondingYUV = Mat.FromPixelData(dataHeight, dataWidth, MatType.CV_8UC2, pixelDataInBytes);
            Mat colorMat = new Mat(new OpenCvSharp.Size(dataWidth, dataHeight), MatType.CV_8UC3);

            // CvtColor reallocates colorMat to fit the four-channel BGRA output it is asked for,
            // so the three-channel allocation above does not limit the result. YUY2 order is Y0,
            // U, Y1, V.
            OpenCvSharp.Cv2.CvtColor(corresondingYUV, colorMat, ColorConversionCodes.YUV2BGRA_YUY2);
            return colorMat;
        }

        /// <summary>
        /// Converts a byte buffer into an Mat which can be written as a planar bitmap / thumbnail for debugging purporses. Treats the incoming bytes as if each pixel just used one byte.
        /// </summary>
        /// <param name="pixelDataInBytes"></param>
        /// <param name="dataWidth"></param>
        /// <param name="dataHeight"></param>
        /// <returns></returns>
        public static Mat CreateOpenCVBitmap_From_YUVY422(byte[] pixelDataInBytes, int dataWidth, int dataHeight)
        {
            Mat corresondingYUV = Mat.FromPixelData(dataHeight, dataWidth, MatType.CV_8UC2, pixelDataInBytes);
            Mat colorMat = new Mat(new OpenCvSharp.Size(dataWidth, dataHeight), MatType.CV_8UC3);

            // Same as the previous method but decodes the UYVY byte order: U, Y0, V, Y1.
            Cv2.CvtColor(corresondingYUV, colorMat, ColorConversionCodes.YUV2BGRA_UYVY);
            return colorMat;
        }

        /// <summary>
        /// Creates a System.Drawing.Bitmap for rendering on a Graphics surface. Images are colorized for easier presentation.
        /// </summary>
        /// <param name="frame"></param>
        /// <param name="palette"></param>
        /// <param name="MinPixelValue"></param>
        /// <param name="MaxPixelValue"></param>
        /// <returns></returns>
        public static Mat CreateOpenCVBitmapMatrix(Int32[][] frame, IR_PALETTE palette, Int32 minPixelValue, Int32 maxPixelValue, bool useSaturationColors)
        {
            int cols = frame[0].GetLength(0);
            int rows = frame.GetLength(0);

            Mat opencvMat = new Mat(rows, cols, MatType.CV_8UC3);
            double delta = maxPixelValue - minPixelValue;
            
            Palette thePalette = CommonPalettes.GetPalette(palette);
            // The lookup table is built with one entry per integer step of the range, so a pixel
            // maps to lut[pixel - min]. Values below the minimum or at or above the maximum are
            // handled before indexing and never touch the table.
            Int32[] lut = thePalette.Generate32bppLookupTable((int)delta);
            int saturationLowColor;
            int saturationHighColor;
            // With saturation colours on, out-of-range pixels get the palette's dedicated low and
            // high colours; otherwise they take the colours at the ends of the scale, 0 and 1.
            if (useSaturationColors)
            {
                saturationLowColor = thePalette.SaturateLowColor.ToARGB();
                saturationHighColor = thePalette.SaturateHighColor.ToARGB();
            }
            else
            {
                saturationLowColor = thePalette.GetColor(0).ToARGB();
                saturationHighColor = thePalette.GetColor(1).ToARGB();
            }

            Mat.Indexer<Vec3b> indexer = opencvMat.GetGenericIndexer<Vec3b>();
            {
                Int32 color;
                for (int y = 0; y < rows; y++)
                {

                    for (int x = 0; x < cols; x++)
                    {
                        Int32 pixelValue = frame[y][x];
                        if (pixelValue < minPixelValue)
                        {
                            color = saturationLowColor;
                        }
                        else if (pixelValue >= maxPixelValue)
                        {
                            color = saturationHighColor;
                        }
                        else
                        {
                            // Example: min 1000, max 1100 and pixel 1025 read lut[25]. Pixel 1100
                            // is already caught by the >= test above, so the index stays below
                            // delta.
                            color = lut[pixelValue - minPixelValue];
                        }   
                        // The packed colour is split with its low byte as channel 0 and bits 8..15
                        // and 16..23 as channels 1 and 2; the top byte is dropped for the
                        // three-channel Mat.
                        Vec3b value = new Vec3b((byte)(color & byte.MaxValue), (byte)((color >> 8) & byte.MaxValue), (byte)((color >> 16) & byte.MaxValue));
                        indexer[y, x] = value;                        
                    }
                }
            }
            return opencvMat;
        }


        public static Mat CreateGrayscaleOpenCVBitmapMatrix_orig(Int32[][] frame, Int32 minPixelValue, Int32 maxPixelValue)
        {
            DateTime start = DateTime.Now;
            int cols = frame[0].GetLength(0);
            int rows = frame.GetLength(0);

            Mat opencvMat = new Mat(rows, cols, MatType.CV_8UC1);
            double delta = maxPixelValue - minPixelValue;
            // Scale factor from the range to 0..255: with min 1000 and max 2000 it is 0.255, so
            // pixel 1500 becomes (int)(500 * 0.255) = 127.
            double normalizationFactor = 255.0 / delta;
            int saturationLowColor = 0;
            int saturationHighColor = 255;                        

            Mat.Indexer<byte> indexer = opencvMat.GetGenericIndexer<byte>();
           
            {
                Int32 color;
                for (int y = 0; y < rows; y++)
                {

                    for (int x = 0; x < cols; x++)
                    {
                        Int32 pixelValue = frame[y][x];
                        if (pixelValue < minPixelValue)
                        {
                            color = saturationLowColor;
                        }
                        else if (pixelValue >= maxPixelValue)
                        {
                            color = saturationHighColor;
                        }
                        else
                        {
                            color = (int)((pixelValue - minPixelValue) * normalizationFactor);
                        }
                        // The & byte.MaxValue keeps only the low byte. Values inside the range are
                        // already below 255, so it leaves them unchanged.
                        indexer[y, x] =(byte)( color & byte.MaxValue);
                    }
                }
            }
            var elapsed = DateTime.Now - start;
            return opencvMat;
        }

        public static Mat CreateGrayscaleOpenCVBitmapMatrix_parallel(Int32[][] frame, Int32 minPixelValue, Int32 maxPixelValue)
        {
            int cols = frame[0].GetLength(0);
            int rows = frame.GetLength(0);

            Mat opencvMat = new Mat(rows, cols, MatType.CV_8UC1);
            double delta = maxPixelValue - minPixelValue;
            int saturationLowColor = 0;
            int saturationHighColor = 255;

            Mat.Indexer<byte> indexer = opencvMat.GetGenericIndexer<byte>();

            {
                Int32 color;
                for (int y = 0; y < rows; y++)
                {

                    for (int x = 0; x < cols; x++)
                    {
                        Int32 pixelValue = frame[y][x];
                        if (pixelValue < minPixelValue)
                        {
                            color = saturationLowColor;
                        }
                        else if (pixelValue >= maxPixelValue)
                        {
                            color = saturationHighColor;
                        }
                        else
                        {
                            // Divides per pixel rather than multiplying by a precomputed factor;
                            // the result matches up to floating-point rounding: min 0, max 400 and
                            // pixel 100 give (int)63.75 = 63.
                            color = (int)(((pixelValue - minPixelValue)/delta)*255.0);
                        }
                        indexer[y, x] = (byte)(color & byte.MaxValue);
                    }
                }
            }
            return opencvMat;
        }

        /// <summary>
        /// Creates a System.Drawing.Bitmap for rendering on a Graphics surface. Images are colorized for easier presentation.
        /// </summary>
        /// <param name="frame"></param>
        /// <param name="palette"></param>
        /// <param name="MinPixelValue"></param>
        /// <param name="MaxPixelValue"></param>
        /// <returns></returns>
        public static Mat CreateOpenCVBitmapMatrix(double[][] frameTemperaturesInCelsius, IR_PALETTE palette, double minPixelTemperatureCelsius, double maxPixelTemperatureCelsius, bool useSaturationColors)
        {
            int cols = frameTemperaturesInCelsius[0].GetLength(0);
            int rows = frameTemperaturesInCelsius.GetLength(0);

            Mat opencvMat = new Mat(rows, cols, MatType.CV_8UC3);
            double delta = maxPixelTemperatureCelsius - minPixelTemperatureCelsius;

            Palette thePalette = CommonPalettes.GetPalette(palette);

            ColorF saturationLowColor;
            ColorF saturationHighColor;
            if (useSaturationColors)
            {
                saturationLowColor = thePalette.SaturateLowColor;
                saturationHighColor = thePalette.SaturateHighColor;
            }
            else
            {
                saturationLowColor = thePalette.GetColor(0);
                saturationHighColor = thePalette.GetColor(1);
            }

            Mat.Indexer<Vec3b> indexer = opencvMat.GetGenericIndexer<Vec3b>();

            for (int y = 0; y < rows; y++)
            {
                for (int x = 0; x < cols; x++)
                {
                    // Here the range test is made on the normalised value, so a temperature
                    // exactly at the maximum gives 1.0 and is coloured by the palette rather than
                    // the high saturation colour. Example: min 20, max 40 and 30 give 0.5.
                    double normalizedValue = (frameTemperaturesInCelsius[y][x] - minPixelTemperatureCelsius) / delta;
                    ColorF c;                    
                    if (normalizedValue < 0)
                    {
                        c = saturationLowColor;
                    }
                    else if (normalizedValue > 1)
                    {
                        c = saturationHighColor;
                    }
                    else
                    {
                        c = thePalette.GetColor(normalizedValue);   
                    }
                    // ColorF components are fractions from 0 to 1. They are scaled to bytes and
                    // stored as B, G, R, the channel order OpenCV uses for three-channel images.
                    Vec3b value = new Vec3b((byte)(255 * c.B), (byte)(255 * c.G), (byte)(255 * c.R));
                    indexer[y, x] = value;
                }
            }

            return opencvMat;
        }

        public static unsafe Mat CreateOpenCVBitmapMatrix(Bitmap bmp)
        {
            // A null bitmap returns null before any Mat is allocated.
            if (bmp == null)
                return null;

            int width = bmp.Width;
            int height = bmp.Height;

            OpenCvSharp.Mat returnMm = new OpenCvSharp.Mat(height, width, MatType.CV_8UC3);
            System.Drawing.Imaging.BitmapData bmd = null;

            unsafe
            {
                // The bitmap is locked in its own pixel format, but the loop always steps four
                // bytes per pixel and skips the fourth, so a 32-bit format is expected.
                bmd = bmp.LockBits(new System.Drawing.Rectangle(0, 0, width, height), System.Drawing.Imaging.ImageLockMode.ReadOnly, bmp.PixelFormat);
                byte* converterLinePointer = (byte*)bmd.Scan0.ToPointer();


                for (int i = 0; i < height; i++)
                {
                    byte* origLinePointer = converterLinePointer + (i * bmd.Stride);
                    Vec3b color;
                    for (int j = 0; j < width; j++)
                    {
                        byte r = *origLinePointer;
                        origLinePointer++;
                        byte g = *origLinePointer;
                        origLinePointer++;
                        byte b = *origLinePointer;
                        origLinePointer++;
                        origLinePointer++;
                        // The first three bytes in memory become channels 0, 1 and 2 in that
                        // order; Set writes one element at a time into the Mat.
                        color = new Vec3b(r, g, b);
                        returnMm.Set<Vec3b>(i, j, color);
                    }
                }
            }
            
            bmp.UnlockBits(bmd);
            return returnMm;            
        }

        public static System.Drawing.Bitmap RotateImg(System.Drawing.Bitmap bmp, Point rotationCenter, float angle, Color bkColor)
        {
            int w = bmp.Width;
            int h = bmp.Height;
            PixelFormat pf;

            // A transparent background needs an alpha channel, so the canvas is forced to
            // 32bppArgb; otherwise the source's pixel format is kept.
            if (bkColor == Color.Transparent)
            {
                pf = PixelFormat.Format32bppArgb;
            }
            else
            {
                pf = bmp.PixelFormat;
            }

            // The source is first drawn unscaled onto a canvas cleared to the background colour,
            // so any transparent source pixels take on bkColor before the rotation.
            Bitmap tempImg = new Bitmap(w, h, pf);
            Graphics g = Graphics.FromImage(tempImg);
            g.Clear(bkColor);
            g.DrawImageUnscaled(bmp, 0, 0);
            g.Dispose();

            GraphicsPath path = new GraphicsPath();
            path.AddRectangle(new RectangleF(0f, 0f, w, h));
            Matrix mtrx = new Matrix();
            mtrx.Rotate(angle);
            // GetBounds with the rotation matrix gives the bounding box of the rotated image
            // rectangle, and only its size is used: a 100x50 image rotated by 90 degrees yields a
            // 50x100 canvas.
            RectangleF rct = path.GetBounds(mtrx);

            Bitmap newImg = new Bitmap(Convert.ToInt32(rct.Width), Convert.ToInt32(rct.Height), pf);
            g = Graphics.FromImage(newImg);
            g.Clear(bkColor);
            // Translating to the centre, rotating, then translating back turns the drawing about
            // rotationCenter rather than the top-left corner; the three transforms apply to the
            // DrawImageUnscaled call that follows.
            g.TranslateTransform((float)rotationCenter.X, (float)rotationCenter.Y);
            g.RotateTransform(angle);
            g.TranslateTransform(-(float)rotationCenter.X, -(float)rotationCenter.Y);
            g.InterpolationMode = InterpolationMode.HighQualityBilinear;
            g.DrawImageUnscaled(tempImg, 0, 0);

            g.Dispose();

            tempImg.Dispose();

            // The caller owns the returned bitmap; the intermediate canvas has already been
            // disposed.
            return newImg;
        }

        public static UInt16[,] RotateImg(UInt16[,] srcPixels, int angle)
        {
            UInt16[,] destPixels = null;
            int cols = srcPixels.GetLength(0);
            int rows = srcPixels.GetLength(1);
            // Only 180 degrees is handled. Any other angle, including 0 and 90, returns the same
            // array reference rather than a copy, so changes to the result also change srcPixels.
            switch (angle)
            {
                case 180:
                    {
                        destPixels = new UInt16[cols, rows];
                        for (int y = 0; y < rows; ++y)
                        {
                            // Each pixel moves to the point mirrored through the centre: in a 3x2
                            // image (0, 0) goes to (2, 1) and (1, 0) goes to (1, 1).
                            int targetY = rows - 1 - y;
                            for (int x = 0; x < cols; ++x)
                            {
                                int targetX = cols - 1 - x;
                                destPixels[targetX, targetY] = srcPixels[x, y];
                            }
                        }
                    }
                    break;
                default:
                    {
                        destPixels = srcPixels;
                    }
                    break;
            }

            return destPixels;
        }

        /// <summary>
        /// Computes a point (x,y) from a pixel index (0..max number of pixels - 1)
        /// Note: There is the concept of a "logical" pixel number within a given rectangular page, which can differ from the index. In a camera, visible pixels are usually limited to 640 x 480 within larger 651 x 491 (or similar) frame. As an example, pixel index 655 usually falls on the second row of the frame (since the frame is 651 wide), but since it's outside the logical pixel count, it maps to an index less than 155 in the 640 x 480 logical output.
        /// </summary>
        /// <param name="pixelIndex">Zero-based pixel index</param>
        /// <param name="rowWidth">Number of data columns per row (e.g. the number of pixels per row repsonsible for format indexing)</param>
        /// <returns></returns>
        public static PointStructure ConvertIndexToPoint(int pixelIndex, int rowWidth)
        {
            PointStructure destPt = new PointStructure();
            // Integer division gives the row and the remainder gives the column: index 1300 with
            // rowWidth 640 gives Y = 2 and X = 20. A rowWidth of 0 throws DivideByZeroException.
            destPt.Y = pixelIndex / rowWidth;
            destPt.X = pixelIndex - (destPt.Y * rowWidth);
            return destPt;
        }

        /// <summary>
        /// Fills an [x, y] array from a row-major buffer, so src[y * cols + x] ends up at frame[x,
        /// y]; src must hold at least cols * rows values, or the read throws.
        /// </summary>
        public static Int32[,] ConvertToInt32Array(Int16[] src, int cols, int rows)
        {
            int[,] frame = new Int32[cols, rows];
            int counter = 0;
            for (int y = 0; y < rows; y++)
            {
                for (int x = 0; x < cols; x++)
                {
                    frame[x, y] = src[counter++];
                }
            }
            return frame;
        }

        /// <summary>
        /// Same row-major reading as the rectangular overload, but the result is [row][column]
        /// jagged.
        /// </summary>
        public static Int32[][] ConvertToInt32Array_Jagged(Int16[] src, int cols, int rows)
        {
            int[][] frame = new Int32[rows][];
            int counter = 0;
            for (int y = 0; y < rows; y++)
            {
                frame[y] = new Int32[cols];
                for (int x = 0; x < cols; x++)
                {
                    frame[y][x] = src[counter++];
                }
            }
            return frame;
        }

        /// <summary>
        /// The result keeps the source's index order, frame[i][j] = src[i, j], so the outer array
        /// has GetLength(0) entries; for an [x, y] frame this gives one array per column.
        /// </summary>
        public static Int32[][] ConvertToInt32Array_Jagged(Int32[,] src)
        {
            int cols = src.GetLength(0);
            int rows = src.GetLength(1);
            int[][] frame = new Int32[cols][];

            for (int r = 0; r < cols; r++)
            {
                frame[r] = new Int32[rows];
                for (int c = 0; c < rows; c++)
                {
                    frame[r][c] = src[r, c];
                }
            }
            return frame;
        }

        /// <summary>
        /// Math.Round without a mode rounds midpoints to the nearest even number, so 2.5 becomes 2
        /// and 3.5 becomes 4.
        /// </summary>
        public static Int32[][] ConvertToInt32Array_Jagged(double[][] src)
        {
            int rows = src.GetLength(0);
            int cols = src[0].GetLength(0);
            int[][] frame = new Int32[rows][];

            for (int r = 0; r < rows; r++)
            {
                frame[r] = new Int32[cols];
                for (int c = 0; c < cols; c++)
                {
                    frame[r][c] = (Int32)Math.Round(src[r][c], 0);
                }
            }
            return frame;
        }



        /// <summary>
        /// UInt16 counterpart of the Int16 buffer conversion, with the same row-major reading
        /// order.
        /// </summary>
        public static Int32[,] ConvertToInt32Array(UInt16[] src, int cols, int rows)
        {
            int[,] frame = new Int32[cols, rows];
            int counter = 0;
            for (int y = 0; y < rows; y++)
            {
                for (int x = 0; x < cols; x++)
                {
                    frame[x, y] = src[counter++];
                }
            }
            return frame;
        }

        /// <summary>
        /// Plain element-wise widening that keeps the [x, y] shape.
        /// </summary>
        public static Int32[,] ConvertToInt32Array(ushort[,] src)
        {
            int rows = src.GetLength(1);
            int cols = src.GetLength(0);
            int[,] frame = new Int32[cols, rows];

            for (int r = 0; r < rows; r++)
            {
                for (int c = 0; c < cols; c++)
                {                    
                    frame[c, r] = src[c, r];
                }
            }
            return frame;
        }

        /// <summary>
        /// Turns a [row][column] UInt16 frame into an [x, y] Int32 array; every row is taken to be
        /// as long as the first.
        /// </summary>
        public static Int32[,] ConvertToInt32Array(UInt16[][] src)
        {
            int rows = src.GetLength(0);
            int cols = src[0].GetLength(0);
            int[,] frame = new Int32[cols, rows];

            for (int r = 0; r < rows; r++)
            {
                for (int c = 0; c < cols; c++)
                {
                    frame[c, r] = src[r][c];
                }
            }
            return frame;
        }

        /// <summary>
        /// Turns a [row][column] Int32 frame into [x, y] form, swapping the index order.
        /// </summary>
        public static Int32[,] ConvertToInt32Array(Int32[][] src)
        {
            int rows = src.GetLength(0);
            int cols = src[0].GetLength(0);
            int[,] frame = new Int32[cols, rows];

            for (int r = 0; r < rows; r++)
            {
                for (int c = 0; c < cols; c++)
                {
                    frame[c, r] = src[r][c];
                }
            }
            return frame;
        }

        /// <summary>
        /// Converts a UInt16 two-dimensional array into an Int32 jagged array
        /// </summary> 
        public static Int32[][] ConvertToInt32Array(UInt16[,] src, ref Int32[][] dest)
        {
            int rows = src.GetLength(1);
            int cols = src.GetLength(0);
            Int32[][] frame;

            // Reuses dest when its shape matches, which avoids a new allocation per frame. dest
            // must be non-null and have at least one row, since dest[0] is read before the
            // comparison.
            if (dest[0].GetLength(0) == cols && dest.GetLength(0) == rows)
            {
                frame = dest;
            }
            else
            {
                // When the shape differs, a new jagged array is built but dest is not reassigned,
                // so the caller sees it only through the return value.
                frame = new Int32[rows][];
                for (int r = 0; r < rows; r++)
                {
                    frame[r] = new Int32[cols];
                }
            }

            for (int r = 0; r < rows; r++)
            {
                for (int c = 0; c < cols; c++)
                {
                    // The source is [x, y], so src[c, r] is the pixel at column c of row r.
                    frame[r][c] = src[c, r];
                }
            }
            return frame;
        }

        /// <summary>
        /// Converts a UInt16 two-dimensional array into an Int32 two-dimensional array of the same
        /// dimension order, reusing dest when its shape matches.
        /// </summary>
        public static Int32[,] ConvertToInt32Array(UInt16[,] src, ref Int32[,] dest)
        {
            int d0 = src.GetLength(0);
            int d1 = src.GetLength(1);
            // Replaces dest when it is null or has different dimensions; otherwise the existing
            // array is overwritten in place, so one buffer can be reused across frames.
            if (dest == null || dest.GetLength(0) != d0 || dest.GetLength(1) != d1)
            {
                dest = new Int32[d0, d1];
            }
            for (int i = 0; i < d0; i++)
            {
                for (int j = 0; j < d1; j++)
                {
                    dest[i, j] = src[i, j];
                }
            }
            return dest;
        }

        public static unsafe Int32[][] ConvertToInt32Array(UInt16[][] src, ref Int32[][] dest)
        {
            int rows = src.GetLength(0);
            int cols = src[0].GetLength(0);
            Int32[][] frame;

            if (dest[0].GetLength(0) == cols && dest.GetLength(0) == rows)
            {
                frame = dest;
            }
            else
            {
                frame = new Int32[rows][];
                for (int r = 0; r < rows; r++)
                {
                    frame[r] = new Int32[cols];
                }
            }

            for (int r = 0; r < rows; r++)
            {
                // Pinning both rows lets the copy run through raw pointers without bounds checks,
                // so each source row must hold at least cols values, the length of the first row.
                fixed (Int32* pC = frame[r])
                {
                    fixed (UInt16* pSrc = src[r])
                    {
                        for (int c = 0; c < cols; c++)
                        {
                            pC[c] = pSrc[c];
                        }
                    }
                }
            }
            return frame;
        }

        public static Int32[,] ConvertToInt32Array(Byte[] src, Size dimensions, ref Int32[,] dest)
        {
            int rows = dimensions.Height;
            int cols = dimensions.Width;
            Int32[,] frame;
            // Unlike most overloads this one builds [row, column]: the match test compares
            // GetLength(0) with rows and GetLength(1) with cols. dest must not be null.
            if (dest.GetLength(1) == cols && dest.GetLength(0) == rows)
            {
                frame = dest;
            }
            else
            {
                frame = new Int32[rows, cols];
            }

            for (int r = 0; r < rows; r++)
            {
                for (int c = 0; c < cols; c++)
                {
                    // Each pixel is four bytes at offset (r * cols + c) * 4, read by BitConverter
                    // in the machine's byte order: with 2 columns, pixel (1, 1) starts at byte 12.
                    frame[r, c] = BitConverter.ToInt32(src, (r * cols * 4) + (c * 4));
                }
            }

            // dest is updated so the caller keeps the array, new or reused, for the next call.
            dest = frame;
            return frame;
        }


        public static Int32[][] ConvertToInt32Array(Int16[] src, Size dimensions, ref Int32[][] dest)
        {
            int rows = dimensions.Height;
            int cols = dimensions.Width;
            Int32[][] frame;
            // Same reuse rule as the other jagged overloads; dest needs at least one row for the
            // shape check.
            if (dest[0].GetLength(0) == cols && dest.GetLength(0) == rows)
            {
                frame = dest;
            }
            else
            {
                frame = new Int32[rows][];
                for (int r = 0; r < rows; r++)
                {
                    frame[r] = new Int32[cols];
                }
            }

            for (int r = 0; r < rows; r++)
            {
                for (int c = 0; c < cols; c++)
                {
                    // src is row-major, so the value for row r and column c sits at index r * cols
                    // + c.
                    frame[r][c] = src[(r * cols) + c];
                }
            }

            dest = frame;
            return frame;
        }

        /// <summary>
        /// Converts from a UInt16 into an Int32 representation
        /// </summary>
        /// <param name="src"></param>
        /// <returns></returns>
        public static Int32[,] ConvertToInt32(UInt16[,] src)
        {
            // A null src makes GetLength throw before the target is allocated, so the catch leaves
            // the method returning null.
            Int32[,] target = null;
            try
            {
                int width = src.GetLength(0);
                int height = src.GetLength(1);
                target = new Int32[width, height];

                for (int y = 0; y < height; y++)
                {
                    for (int x = 0; x < width; x++)
                    {
                        target[x, y] = src[x, y];
                    }
                }
            }
            catch { }
            return target;
        }

        /// <summary>
        /// Converts from a UInt16 into an Double representation
        /// </summary>
        /// <param name="src"></param>
        /// <returns></returns>
        public static double[,] ConvertToDouble(UInt16[,] src)
        {
            // Widening to double is exact for every UInt16 value; as above, a null src returns
            // null.
            double[,] target = null;
            try
            {
                int width = src.GetLength(0);
                int height = src.GetLength(1);
                target = new double[width, height];

                for (int y = 0; y < height; y++)
                {
                    for (int x = 0; x < width; x++)
                    {
                        target[x, y] = src[x, y];
                    }
                }
            }
            catch { }
            return target;
        }

        /// <summary>
        /// Converts from a Double into an Float representation
        /// </summary>
        /// <param name="src"></param>
        /// <returns></returns>
        public static float[,] ConvertToFloat(double[,] src)
        {
            float[,] target = null;
            try
            {
                int width = src.GetLength(0);
                int height = src.GetLength(1);
                target = new float[width, height];
                for (int y = 0; y < height; y++)
                {
                    for (int x = 0; x < width; x++)
                    {
                        // Narrowing to float keeps about seven significant digits, and values
                        // beyond float's range become infinity.
                        target[x, y] = (float)src[x, y];
                    }
                }
            }
            catch { }
            return target;
        }

        /// <summary>
        /// Converts from a UInt16 into an UInt16 jagged array
        /// </summary>
        /// <param name="src"></param>
        /// <returns></returns>
        public static UInt16[][] ConvertToUInt16_Jagged(UInt16[,] src)
        {
            UInt16[][] target = null;
            try
            {
                int width = src.GetLength(0);
                int height = src.GetLength(1);
                // The outer array holds rows, so target[y][x] = src[x, y].
                target = new UInt16[height][];

                for (int y = 0; y < height; y++)
                {
                    target[y] = new UInt16[width];
                    for (int x = 0; x < width; x++)
                    {
                        target[y][x] = src[x, y];
                    }
                }
            }
            catch { }
            return target;
        }

        /// <summary>
        /// Converts from a Int32 into a UInt16 representation
        /// </summary>
        /// <param name="src"></param>
        /// <returns></returns>
        public static UInt16[,] ConvertToUInt16(int[,] src)
        {
            UInt16[,] target = null;
            try
            {
                int width = src.GetLength(0);
                int height = src.GetLength(1);
                target = new UInt16[width, height];

                for (int y = 0; y < height; y++)
                {
                    for (int x = 0; x < width; x++)
                    {
                        // Outside 0..65535 the cast keeps the low 16 bits when overflow checking
                        // is off, the C# default: 70000 becomes 4464 and -1 becomes 65535.
                        target[x, y] = (UInt16)(src[x, y]);
                    }
                }
            }
            catch { }
            return target;
        }


        public static float[,] SelectRegion(float[,] src, Rectangle region)
        {
            float[,] subset = null;
            try
            {
                Rectangle fromRegion = region;
                // Clipping with Rectangle.Intersect sizes the result to the overlap. With no
                // overlap, Intersect gives an empty rectangle and a 0x0 array is returned; a null
                // src throws inside the try and returns null.
                fromRegion.Intersect(new Rectangle(0, 0, src.GetLength(0), src.GetLength(1)));
                int leftSrc = fromRegion.Left;
                int topSrc = fromRegion.Top;
                int rightSrc = fromRegion.Right;
                int bottomSrc = fromRegion.Bottom;
                int width = src.GetLength(0);
                int height = src.GetLength(1);
                subset = new float[fromRegion.Width, fromRegion.Height];

                for (int y = topSrc; y < bottomSrc; y++)
                {
                    for (int x = leftSrc; x < rightSrc; x++)
                    {
                        // Coordinates are shifted so that the clipped region's top-left corner
                        // becomes (0, 0) in the copy.
                        subset[x - leftSrc, y - topSrc] = src[x, y];
                    }
                }
            }
            catch { }
            return subset;
        }

        public static float[][] SelectRegion(float[][] src, Rectangle region)
        {
            float[][] subset = null;
            try
            {
                Rectangle fromRegion = region;
                // Jagged frames are [row][column], so the result has one array per clipped row,
                // each as wide as the clipped region.
                fromRegion.Intersect(new Rectangle(0, 0, src[0].GetLength(0), src.GetLength(0)));
                int leftSrc = fromRegion.Left;
                int topSrc = fromRegion.Top;
                int rightSrc = fromRegion.Right;
                int bottomSrc = fromRegion.Bottom;
                int width = src[0].GetLength(0);
                int height = src.GetLength(0);
                subset = new float[fromRegion.Height][];
                for (int y = topSrc; y < bottomSrc; y++)
                {
                    subset[y - topSrc] = new float[fromRegion.Width];
                    for (int x = leftSrc; x < rightSrc; x++)
                    {
                        subset[y - topSrc][x - leftSrc] = src[y][x];
                    }
                }
            }
            catch { }
            return subset;
        }

        /// <summary>
        /// Extracts a region from an image.
        /// </summary>
        /// <param name="src">Source image.</param>
        /// <param name="region">Region to extract.</param>
        /// <returns>Region within source image, clipped to the boundaries of the input image.</returns>
        public static Int32[,] SelectRegion(Int32[,] src, Rectangle region)
        {
            Int32[,] subset = null;
            if (src == null) { return subset; }
            try
            {
                Rectangle fromRegion = region;
                // Example: a 10x10 region at (95, 95) on a 100x100 frame is clipped to 5x5 and
                // copied from (95, 95).
                fromRegion.Intersect(new Rectangle(0, 0, src.GetLength(0), src.GetLength(1)));
                int leftSrc = fromRegion.Left;
                int topSrc = fromRegion.Top;
                int rightSrc = fromRegion.Right;
                int bottomSrc = fromRegion.Bottom;
                int width = src.GetLength(0);
                int height = src.GetLength(1);
                subset = new Int32[fromRegion.Width, fromRegion.Height];

                for (int y = topSrc; y < bottomSrc; y++)
                {
                    for (int x = leftSrc; x < rightSrc; x++)
                    {
                        subset[x - leftSrc, y - topSrc] = src[x, y];
                    }
                }
            }
            catch { }
            return subset;
        }

        /// <summary>
        /// Extracts a region from an image.
        /// </summary>
        /// <param name="src">Source image.</param>
        /// <param name="region">Region to extract.</param>
        /// <returns>Region within source image, clipped to the boundaries of the input image.</returns>
        public static Int32[][] SelectRegion(Int32[][] src, Rectangle region)
        {
            Int32[][] subset = null;
            if (src == null) { return subset; }
            try
            {
                Rectangle fromRegion = region;
                fromRegion.Intersect(new Rectangle(0, 0, src[0].GetLength(0), src.GetLength(0)));
                int leftSrc = fromRegion.Left;
                int topSrc = fromRegion.Top;
                int rightSrc = fromRegion.Right;
                int bottomSrc = fromRegion.Bottom;
                int width = src[0].GetLength(0);
                int height = src.GetLength(0);
                subset = new Int32[fromRegion.Height][];

                for (int y = topSrc; y < bottomSrc; y++)
                {
                    subset[y - topSrc] = new Int32[fromRegion.Width];
                    // Array.Copy moves each clipped row segment in one call instead of copying
                    // element by element.
                    Array.Copy(src[y], leftSrc, subset[y - topSrc], 0, fromRegion.Width);
                }
            }
            catch { }
            return subset;
        }

        /// <summary>
        /// Extracts a region from an image.
        /// </summary>
        /// <param name="src">Source image.</param>
        /// <param name="region">Region to extract.</param>
        /// <returns>Region within source image, clipped to the boundaries of the input image.</returns>
        public static UInt16[,] SelectRegion(UInt16[,] src, Rectangle region)
        {
            UInt16[,] subset = null;
            try
            {
                Rectangle fromRegion = region;
                fromRegion.Intersect(new Rectangle(0, 0, src.GetLength(0), src.GetLength(1)));
                int leftSrc = fromRegion.Left;
                int topSrc = fromRegion.Top;
                int rightSrc = fromRegion.Right;
                int bottomSrc = fromRegion.Bottom;
                int width = src.GetLength(0);
                int height = src.GetLength(1);
                subset = new UInt16[fromRegion.Width, fromRegion.Height];

                for (int y = topSrc; y < bottomSrc; y++)
                {
                    for (int x = leftSrc; x < rightSrc; x++)
                    {
                        subset[x - leftSrc, y - topSrc] = src[x, y];
                    }
                }
            }
            catch { }
            return subset;
        }

        /// <summary>
        /// Returns an intersect of target and fitWithinThisRect.
        /// </summary>
        /// <param name="target"></param>
        /// <param name="fitWithinThisRect"></param>
        /// <returns></returns>
        public static Rectangle Constrain(Rectangle target, Rectangle fitWithinThisRect)
        {
            // Computes the overlap from edge coordinates. Unlike Rectangle.Intersect it does not
            // collapse to empty when the rectangles do not overlap: target (0, 0, 10, 10) against
            // (20, 20, 5, 5) gives a width and height of -10.
            int left = Math.Max(target.Left, fitWithinThisRect.Left);
            int top = Math.Max(target.Top, fitWithinThisRect.Top);
            int right = Math.Min(target.Right, fitWithinThisRect.Right);
            int bottom = Math.Min(target.Bottom, fitWithinThisRect.Bottom);
            return new Rectangle(left, top, right - left, bottom - top);
        }

        public static Bitmap SelectRegion(Bitmap src, Rectangle region)
        {
            Bitmap subset = null;
            try
            {
                // The new bitmap keeps the source's pixel format, and DrawImage copies the region
                // to its origin at one-to-one scale. Graphics.FromImage throws for indexed
                // formats, in which case the catch returns the new bitmap undrawn.
                subset = new Bitmap(region.Width, region.Height, src.PixelFormat);
                using (var graphics = Graphics.FromImage(subset))
                {
                    graphics.DrawImage(src, new Rectangle(0, 0, region.Width, region.Height), region, GraphicsUnit.Pixel);
                }
            }
            catch { }
            return subset;
        }

        public static float[] Flatten(float[,] src)
        {
            int w = src.GetLength(0);
            int h = src.GetLength(1);
            float[] flattened = new float[w * h];
            int i = 0;
            // Row-major order: all of row 0, then row 1 and so on, so element (x, y) lands at y *
            // w + x; Unflatten reverses this.
            for (int y = 0; y < h; y++)
            {
                for (int x = 0; x < w; x++)
                {
                    flattened[i++] = src[x, y];
                }
            }

            return flattened;
        }

        public static float[] Flatten(float[][] src)
        {
            int w = src[0].GetLength(0);
            int h = src.GetLength(0);
            float[] flattened = new float[w * h];
            int i = 0;
            for (int y = 0; y < h; y++)
            {
                for (int x = 0; x < w; x++)
                {
                    flattened[i++] = src[y][x];
                }
            }

            return flattened;
        }

        public static Int32[] Flatten(Int32[,] src)
        {
            int w = src.GetLength(0);
            int h = src.GetLength(1);
            Int32[] flattened = new Int32[w * h];
            int i = 0;
            for (int y = 0; y < h; y++)
            {
                for (int x = 0; x < w; x++)
                {
                    flattened[i++] = src[x, y];
                }
            }

            return flattened;
        }

        public static UInt16[] Flatten(UInt16[,] src)
        {
            int w = src.GetLength(0);
            int h = src.GetLength(1);
            UInt16[] flattened = new ushort[w * h];
            int i = 0;
            for (int y = 0; y < h; y++)
            {
                for (int x = 0; x < w; x++)
                {
                    flattened[i++] = src[x, y];
                }
            }

            return flattened;
        }

        public static Int32[] Flatten(Int32[][] src)
        {
            Int32[] flattened = null;
            // Unlike the other Flatten overloads, a null jagged frame returns null instead of
            // throwing.
            if (src == null) { return flattened; }
            int w = src[0].GetLength(0);
            int h = src.GetLength(0);
            flattened = new Int32[w * h];
            int i = 0;
            for (int y = 0; y < h; y++)
            {
                for (int x = 0; x < w; x++)
                {
                    flattened[i++] = src[y][x];
                }
            }

            return flattened;
        }

        public static UInt16[] Flatten(UInt16[][] src)
        {
            int w = src[0].GetLength(0);
            int h = src.GetLength(0);
            UInt16[] flattened = new ushort[w * h];
            int i = 0;
            for (int y = 0; y < h; y++)
            {
                for (int x = 0; x < w; x++)
                {
                    flattened[i++] = src[y][x];
                }
            }

            return flattened;
        }

        public static Int16[] Flatten(Int16[,] src)
        {
            int w = src.GetLength(0);
            int h = src.GetLength(1);
            Int16[] flattened = new Int16[w * h];
            int i = 0;
            for (int y = 0; y < h; y++)
            {
                for (int x = 0; x < w; x++)
                {
                    flattened[i++] = src[x, y];
                }
            }

            return flattened;
        }

        /// <summary>
        /// Inverse of Flatten: src[y * width + x] goes to [x, y], and src needs at least width *
        /// height values.
        /// </summary>
        public static UInt16[,] Unflatten(UInt16[] src, int width, int height)
        {
            UInt16[,] children = new UInt16[width, height];
            int index = 0;
            for (int y = 0; y < height; y++)
            {
                for (int x = 0; x < width; x++)
                {
                    children[x, y] = src[index++];
                }
            }

            return children;
        }

        /// <summary>
        /// Same row-major reading as Unflatten, but into one array per row.
        /// </summary>
        public static UInt16[][] Unflatten_Jagged(UInt16[] src, int width, int height)
        {
            UInt16[][] children = new UInt16[height][];
            int index = 0;
            for (int y = 0; y < height; y++)
            {
                children[y] = new UInt16[width];
                for (int x = 0; x < width; x++)
                {
                    children[y][x] = src[index++];
                }
            }

            return children;
        }

        /// <summary>
        /// Widens each Int16 to Int32 while unflattening.
        /// </summary>
        public static Int32[,] Unflatten(Int16[] src, int width, int height)
        {
            Int32[,] children = new Int32[width, height];
            int index = 0;
            for (int y = 0; y < height; y++)
            {
                for (int x = 0; x < width; x++)
                {
                    children[x, y] = src[index++];
                }
            }

            return children;
        }

        public static float[,] Unflatten(float[] src, int width, int height)
        {
            float[,] children = new float[width, height];
            int index = 0;
            for (int y = 0; y < height; y++)
            {
                for (int x = 0; x < width; x++)
                {
                    children[x, y] = src[index++];
                }
            }

            return children;
        }

        /// <summary>
        /// Converts [row][column] to [x, y], taking the width from the first row; a null frame
        /// returns null.
        /// </summary>
        public static float[,] Unjaggedize(float[][] src)
        {
            float[,] dest = null;
            if (src == null) { return dest; }
            int width = src[0].GetLength(0);
            int height = src.GetLength(0);
            dest = new float[width, height];
            for (int y = 0; y < height; y++)
            {
                for (int x = 0; x < width; x++)
                {
                    dest[x, y] = src[y][x];
                }
            }

            return dest;
        }

        public static Int32[,] Unjaggedize(Int32[][] src)
        {
            Int32[,] dest = null;
            if (src == null) { return dest; }
            int width = src[0].GetLength(0);
            int height = src.GetLength(0);
            dest = new Int32[width, height];
            for (int y = 0; y < height; y++)
            {
                for (int x = 0; x < width; x++)
                {
                    dest[x, y] = src[y][x];
                }
            }

            return dest;
        }

        public static UInt16[,] Unjaggedize(UInt16[][] src)
        {
            UInt16[,] dest = null;
            if (src == null) { return dest; }
            int width = src[0].GetLength(0);
            int height = src.GetLength(0);
            dest = new UInt16[width, height];
            for (int y = 0; y < height; y++)
            {
                for (int x = 0; x < width; x++)
                {
                    dest[x, y] = src[y][x];
                }
            }

            return dest;
        }

        public static double[,] Unjaggedize(double[][] src)
        {
            double[,] dest = null;
            if (src == null) { return dest; }
            int width = src[0].GetLength(0);
            int height = src.GetLength(0);
            dest = new double[width, height];
            for (int y = 0; y < height; y++)
            {
                for (int x = 0; x < width; x++)
                {
                    dest[x, y] = src[y][x];
                }
            }

            return dest;
        }

        /// <summary>
        /// Inverse of Unjaggedize: an [x, y] array becomes [row][column].
        /// </summary>
        public static float[][] Jaggedize(float[,] src)
        {
            float[][] dest = null;
            if (src == null) { return dest; }
            int width = src.GetLength(0);
            int height = src.GetLength(1);
            dest = new float[height][];
            for (int y = 0; y < height; y++)
            {
                dest[y] = new float[width];
                for (int x = 0; x < width; x++)
                {
                    dest[y][x] = src[x, y];
                }
            }

            return dest;
        }

        public static UInt16[][] Jaggedize(UInt16[,] src)
        {
            UInt16[][] dest = null;
            if (src == null) { return dest; }
            int width = src.GetLength(0);
            int height = src.GetLength(1);
            dest = new UInt16[height][];
            for (int y = 0; y < height; y++)
            {
                dest[y] = new UInt16[width];
                for (int x = 0; x < width; x++)
                {
                    dest[y][x] = src[x, y];
                }
            }

            return dest;
        }

        public static double[][] Jaggedize(double[,] src)
        {
            double[][] dest = null;
            if (src == null) { return dest; }
            int width = src.GetLength(0);
            int height = src.GetLength(1);
            dest = new double[height][];
            for (int y = 0; y < height; y++)
            {
                dest[y] = new double[width];
                for (int x = 0; x < width; x++)
                {
                    dest[y][x] = src[x, y];
                }
            }

            return dest;
        }

        public static Int32[,] Deserialize(byte[] src, int bytesPerPixel, int width, int height)
        {
            Int32[,] target = null;
            try
            {
                int cols = width;
                int rows = height;
                target = new Int32[cols, rows];

                int ctr = 0;
                for (int y = 0; y < rows; y++)
                {
                    for (int x = 0; x < cols; x++)
                    {
                        // The accumulator starts at 255 so that, with three bytes per pixel, the
                        // shifts leave 255 in the top byte: 0x10, 0x20, 0x30 give 0xFF102030. With
                        // four bytes the 255 is shifted out, and with one byte it ends up in bits
                        // 8..15.
                        Int32 thePixel = 255;
                        for (int i = 0; i < bytesPerPixel; i++)
                        {
                            thePixel = thePixel << 8;
                            thePixel += src[ctr++];
                        }
                        target[x, y] = thePixel;
                    }
                }
            }
            catch { }

            // A buffer shorter than width * height * bytesPerPixel throws inside the loop; the
            // catch then returns the array with the pixels filled so far and zeros after them.
            return target;
        }

        public static UInt16[,] Deserialize_UInt16(byte[] src, int bytesPerPixel, int width, int height)
        {
            UInt16[,] target = null;
            try
            {
                int cols = width;
                int rows = height;
                target = new UInt16[cols, rows];

                int ctr = 0;
                for (int y = 0; y < rows; y++)
                {
                    for (int x = 0; x < cols; x++)
                    {
                        // Bytes are combined most significant first: 0x12, 0x34 give 0x1234. With
                        // more than two bytes per pixel, only the last two survive the 16-bit
                        // shifts.
                        UInt16 thePixel = 0;
                        for (int i = 0; i < bytesPerPixel; i++)
                        {
                            thePixel = (UInt16)(thePixel << 8);
                            thePixel += (UInt16)src[ctr++];
                        }
                        target[x, y] = thePixel;
                    }
                }
            }
            catch { }

            return target;
        }

        public static Int32[,] DiagonalTransform(int[,] src)
        {
            int rows = src.GetLength(1);
            int cols = src.GetLength(0);
            // The result swaps the two dimensions, so transposed[x, y] = src[y, x].
            Int32[,] transposed = new Int32[rows, cols];

            try
            {
                // y walks the source's first dimension and x its second: a 3x2 source gives a 2x3
                // result with transposed[1, 2] = src[2, 1].
                for (int y = 0; y < cols; y++)
                {
                    for (int x = 0; x < rows; x++)
                    {
                        transposed[x, y] = src[y, x];
                    }
                }
            }
            catch { }
            return transposed;
        }

        public static UInt16[][,] InitializeArray(int arrayCount, int cols, int rows, UInt16 initialValue = 0)
        {
            UInt16[][,] target = new UInt16[arrayCount][,];

            if (arrayCount > 0)
            { target[0] = InitializeArray(cols, rows, initialValue); }
            // Only the first array is filled. The others are Clone copies, which for an array of
            // UInt16 duplicate the values, so every entry is independent. An arrayCount of 0
            // returns an empty outer array.
            for (int i = 1; i < arrayCount; i++) { target[i] = (UInt16[,])target[0].Clone(); }

            return target;
        }

        public static UInt16[,] InitializeArray(int cols, int rows, UInt16 initialValue = 0)
        {
            UInt16[,] target = new UInt16[cols, rows];
            // New arrays are already zeroed, so the fill loop is skipped when the initial value is
            // 0.
            if (initialValue != 0)
            {
                for (int y = 0; y < rows; y++)
                {
                    for (int x = 0; x < cols; x++)
                    {
                        target[x, y] = initialValue;
                    }
                }
            }
            return target;
        }

        public static double[,] InitializeArray(int cols, int rows, double initialValue = 0)
        {
            double[,] target = new double[cols, rows];
            // Same zero shortcut as the UInt16 overload.
            if (initialValue != 0)
            {
                for (int y = 0; y < rows; y++)
                {
                    for (int x = 0; x < cols; x++)
                    {
                        target[x, y] = initialValue;
                    }
                }
            }
            return target;
        }

        /// <summary>
        /// Copies a region of a UInt16 array into a target UInt16 array.
        /// </summary>
        /// <param name="src"></param>
        /// <param name="regionSrc"></param>
        /// <param name="dest"></param>
        /// <param name="regionDest"></param>
        /// <returns></returns>
        public static int CopyRegion(UInt16[,] src, Rectangle regionSrc, ref UInt16[,] dest, Rectangle regionDest)
        {
            // destIndex counts the pixels written and is the return value.
            int destIndex = 0;
            try
            {
                Rectangle fromRegionSource = regionSrc;
                fromRegionSource.Intersect(new Rectangle(0, 0, src.GetLength(0), src.GetLength(1)));
                Rectangle fromRegionDest = regionDest;
                fromRegionDest.Intersect(new Rectangle(0, 0, dest.GetLength(0), dest.GetLength(1)));
                int leftSrc = fromRegionSource.Left;
                int topSrc = fromRegionSource.Top;
                int rightSrc = fromRegionSource.Right;
                int bottomSrc = fromRegionSource.Bottom;
                int width = src.GetLength(0);
                int height = src.GetLength(1);

                // Both rectangles are clipped to their arrays, but only the clipped destination's
                // top-left corner is used; the number of pixels copied comes from the clipped
                // source. When the source block is larger than the space left in dest, the write
                // past dest's edge throws, and the catch returns the count written up to then.
                int destY = fromRegionDest.Top;

                for (int y = topSrc; y < bottomSrc; y++)
                {
                    int destX = fromRegionDest.Left;
                    for (int x = leftSrc; x < rightSrc; x++)
                    {
                        dest[destX, destY] = src[x, y];
                        destX++;
                        destIndex++;
                    }
                    destY++;
                }

            }
            catch { }
            return destIndex;
        }

        /// <summary>
        /// Converts a byte array to a UInt16 array where bytes-per-pixel is always 2.
        /// </summary>
        /// <param name="data"></param>
        /// <param name="width"></param>
        /// <param name="height"></param>
        /// <param name="littleEndian"></param>
        /// <returns></returns>
        public static UInt16[,] FromBuffer(byte[] data, int width, int height, bool littleEndian)
        {
            // Builds the jagged form first and converts it to [x, y]; a null from the big-endian
            // path is passed to Unjaggedize, which returns null.
            return Unjaggedize(FromBuffer_Jagged(data, width, height, littleEndian));
        }

        /// <summary>
        /// Converts a byte array to a UInt16 jagged array where bytes-per-pixel is always 2.
        /// </summary>
        /// <param name="data"></param>
        /// <param name="width"></param>
        /// <param name="height"></param>
        /// <param name="littleEndian"></param>
        /// <returns></returns>
        public static unsafe UInt16[][] FromBuffer_Jagged(byte[] data, int width, int height, bool littleEndian)
        {
            if (littleEndian)
            {
                UInt16[][] returnPixels = new UInt16[height][];
                // fixed on &data[0] pins the buffer; an empty array throws here because element 0
                // does not exist.
                fixed (byte* pData = &data[0])
                {
                    int dataCounter = 0;
                    for (int y = 0; y < height; ++y)
                    {
                        System.UInt16[] rowData = new ushort[width];
                        fixed (UInt16* pRowData = &rowData[0])
                        {
                            for (int x = 0; x < width; ++x)
                            {
                                // Little-endian: the first byte is the low half, so 0x34 followed
                                // by 0x12 gives 0x1234.
                                byte b1 = pData[dataCounter++];
                                byte b2 = pData[dataCounter++];
                                pRowData[x] = (UInt16)((b2 << 8) | b1);
                            }
                        }
                        returnPixels[y] = rowData;
                    }
                }
                return returnPixels;
            }
            else
            {
                EndianBinaryReader reader = new EndianBinaryReader(data);
                reader.LittleEndian = false;
                // The big-endian path requires exactly two bytes per pixel and returns null
                // otherwise; the little-endian path has no such check and throws if data is too
                // short.
                if (width * height * 2 == data.Length) // int16 per pixel
                {
                    return Jaggedize(reader.ReadUInt16Array(width, height));
                }
                else { return null; }
            }

        }

        /// <summary>
        /// Effectively serves the same purpose of an edge sharpness feature by computing edges via Canny algorithm.
        /// </summary>
        public class CannyEdgeDetector : EdgeDetector_Interface
        {
            /// <summary>
            /// Fields are reused between Process calls: width, height and picsize describe the
            /// current window, data holds luminance and then the edge result, and magnitude holds
            /// the suppressed gradient strength.
            /// </summary>
            int height;
            int width;
            int picsize;
            int[] data;
            int[] _edgeData;
            int[] magnitude;
            Rectangle sourceImageWindow;
            Bitmap sourceImage;
            Bitmap edgesImage;
            string _imageSharpeningModeSettings = string.Empty;

            double gaussianKernelRadius;
            double lowThreshold;
            double highThreshold;
            int gaussianKernelWidth;
            bool contrastNormalized;

            double[] xConv;
            double[] yConv;
            double[] xGradient;
            double[] yGradient;

            /// <summary>
            /// The settings string is split on commas and field 0 is skipped. Fields 1 to 4
            /// override the low threshold, high threshold, kernel radius and kernel width, in that
            /// order. A field that fails to parse keeps its default, and double.Parse uses the
            /// current culture.
            /// </summary>
            public CannyEdgeDetector(string imageSharpeningModeSettings) // e.g. "CannyEdgeDetection,2,5,5,16"
            {
                lowThreshold = 2.5f;
                highThreshold = 7.5f;
                gaussianKernelRadius = 2f;
                gaussianKernelWidth = 16;
                contrastNormalized = false;

                _imageSharpeningModeSettings = imageSharpeningModeSettings;
                if (!string.IsNullOrEmpty(_imageSharpeningModeSettings))
                {
                    string[] settingBreakout = _imageSharpeningModeSettings.Split(',');
                    if (settingBreakout != null)
                    {
                        if (settingBreakout.Length > 1)
                        {
                            try
                            {
                                this.lowThreshold = double.Parse(settingBreakout[1]);
                            }
                            catch
                            {
                            }
                        }
                        if (settingBreakout.Length > 2)
                        {
                            try
                            {
                                this.highThreshold = double.Parse(settingBreakout[2]);
                            }
                            catch
                            {
                            }
                        }

                        if (settingBreakout.Length > 3)
                        {
                            try
                            {
                                this.gaussianKernelRadius = double.Parse(settingBreakout[3]);
                            }
                            catch
                            {
                            }
                        }

                        if (settingBreakout.Length > 4)
                        {
                            try
                            {
                                // The kernel width is parsed as a double and truncated, so "5.9"
                                // gives 5.
                                this.gaussianKernelWidth = (int)double.Parse(settingBreakout[4]);
                            }
                            catch
                            {
                            }
                        }
                    }
                }

            }

            private static float GAUSSIAN_CUT_OFF = 0.005f;
            private static float MAGNITUDE_SCALE = 100F;
            private static float MAGNITUDE_LIMIT = 1000F;
            /// <summary>
            /// 100 * 1000 = 100000, the value stored for any gradient magnitude at or above
            /// MAGNITUDE_LIMIT.
            /// </summary>
            private static int MAGNITUDE_MAX = (int)(MAGNITUDE_SCALE * MAGNITUDE_LIMIT);
            public Bitmap SourceImage
            {
                get
                {
                    return sourceImage;
                }
                set
                {
                    sourceImage = value;
                }
            }

            public Rectangle SourceImageWindow
            {
                get
                {
                    return sourceImageWindow;
                }
                set
                {
                    sourceImageWindow = value;
                }
            }

            /// <summary>
            /// Returns the data array. After Process it holds -1 for edge pixels and 0 elsewhere,
            /// row by row over the window.
            /// </summary>
            public Int32[] EdgeData
            {
                get
                {
                    return data;
                }
            }

            public Bitmap EdgesImage
            {
                get
                {
                    return edgesImage;
                }
                set
                {
                    edgesImage = value;
                }
            }

            /// <summary>
            /// Thresholds are in the same units as the gradient magnitudes computed by hypot;
            /// Process multiplies them by MAGNITUDE_SCALE before comparing them with the stored
            /// magnitudes.
            /// </summary>
            public float LowThreshold
            {
                get
                {
                    return (float)lowThreshold;
                }

                set
                {
                    if (value < 0)
                    {
                        throw new ArgumentException();
                    }
                    lowThreshold = value;
                }
            }

            public float HighThreshold
            {
                get
                {
                    return (float)highThreshold;
                }

                set
                {
                    if (value < 0) throw new ArgumentException();
                    highThreshold = value;
                }
            }

            public int getGaussianKernelWidth()
            {
                return gaussianKernelWidth;
            }

            public void setGaussianKernelWidth(int gaussianKernelWidth)
            {
                // A width below 2 is rejected. computeGradients always keeps at least two kernel
                // taps, whatever the cut-off.
                if (gaussianKernelWidth < 2) throw new ArgumentException();
                this.gaussianKernelWidth = gaussianKernelWidth;
            }

            public float getGaussianKernelRadius()
            {
                return (float)gaussianKernelRadius;
            }

            public void setGaussianKernelRadius(float gaussianKernelRadius)
            {
                if (gaussianKernelRadius < 0.1f) throw new ArgumentException();
                this.gaussianKernelRadius = gaussianKernelRadius;
            }

            public bool NormalizeContrast
            {
                get
                {
                    return contrastNormalized;
                }
                set
                {
                    contrastNormalized = value;
                }
            }

            /*
             inputs: the lowThreshold, highThreshold, gaussianKernelRadius, and gaussianKernelWidth values that the user has specified in the dialog box 
             input (operand): the image to detect edges on - which, in the case of most Selmetra cameras, should be a resized version of the raw IR pixel data
             output: a temp image that represents the detector's success at detecting edges
             */
            public void Process()
            {
                // Width and height are first taken from the bitmap and then overwritten from the
                // window. An empty window is replaced by the full image and kept for later calls.
                width = sourceImage.Width;
                height = sourceImage.Height;
                if (sourceImageWindow.IsEmpty) { sourceImageWindow = new Rectangle(0, 0, sourceImage.Width, sourceImage.Height); }
                this.width = sourceImageWindow.Width;
                this.height = sourceImageWindow.Height;
                this.picsize = this.width * this.height;
                this.initArrays();
                this.readLuminance();
                if (this.contrastNormalized)
                {
                    this.normalizeContrast();
                }
                this.computeGradients(this.gaussianKernelRadius, this.gaussianKernelWidth);
                // The thresholds are scaled like the magnitudes, so the defaults 2.5 and 7.5
                // become 250 and 750.
                int low = (int)System.Math.Round(this.lowThreshold * CannyEdgeDetector.MAGNITUDE_SCALE);
                int high = (int)System.Math.Round(this.highThreshold * CannyEdgeDetector.MAGNITUDE_SCALE);
                // The order matters: hysteresis reads the magnitudes from computeGradients and
                // overwrites data, which held luminance, with traced edges; thresholdEdges then
                // reduces those to -1 or 0.
                this.performHysteresis(low, high);
                this.thresholdEdges();
                this.writeEdges(data);
            }

            private void initArrays()
            {
                // Buffers are reallocated only when the pixel count changes, so repeated calls on
                // windows of the same size reuse them.
                if (data == null || picsize != data.Length)
                {
                    data = new Int32[picsize];
                    this._edgeData = new Int32[picsize];
                    magnitude = new Int32[picsize];

                    xConv = new Double[picsize];
                    yConv = new Double[picsize];
                    xGradient = new Double[picsize];
                    yGradient = new Double[picsize];
                }
            }

            private void computeGradients(double kernelRadius, int kernelWidth)
            {
                // The kernels have room for kernelWidth taps, but the loop stops early once the
                // Gaussian falls to GAUSSIAN_CUT_OFF, checked from the third tap on, so kwidth
                // ends as the number of taps actually used.
                double[] kernel = new double[kernelWidth];
                double[] diffKernel = new double[kernelWidth];
                int kwidth = 0;

                for (; kwidth < kernelWidth; kwidth++)
                {
                    double g1 = gaussian(kwidth, kernelRadius);
                    // Example with radius 2: gaussian(6, 2) = exp(-4.5), about 0.011, stays above
                    // 0.005, while gaussian(7, 2) = exp(-6.125), about 0.0022, does not, so kwidth
                    // ends at 7.
                    if (g1 <= CannyEdgeDetector.GAUSSIAN_CUT_OFF && kwidth >= 2) break;
                    double g2 = gaussian(kwidth - 0.5f, kernelRadius);
                    double g3 = gaussian(kwidth + 0.5f, kernelRadius);
                    // Each tap averages the Gaussian at k - 0.5, k and k + 0.5 and divides by 2 pi
                    // r squared. diffKernel holds the Gaussian's change across the same tap and is
                    // used by the derivative passes.
                    kernel[kwidth] = (g1 + g2 + g3) / 3f / (2 * (double)System.Math.PI * kernelRadius * kernelRadius);
                    diffKernel[kwidth] = g3 - g2;
                }

                // Pixels within kwidth - 1 of any edge are skipped because the kernel would reach
                // outside the image. y steps by width, so it is already a row offset and index = x
                // + y.
                int initX = kwidth - 1;
                int maxX = width - (kwidth - 1);
                int initY = width * (kwidth - 1);
                int maxY = width * (height - (kwidth - 1));

                for (int x = initX; x < maxX; x++)
                {
                    for (int y = initY; y < maxY; y += width)
                    {
                        int index = x + y;
                        double sumX = data[index] * kernel[0];
                        double sumY = sumX;
                        int xOffset = 1;
                        int yOffset = width;

                        for (; xOffset < kwidth; )
                        {
                            // The symmetric kernel is applied on both sides of the centre at once:
                            // yConv blurs vertically, using offsets of whole rows, and xConv
                            // horizontally, using single-pixel offsets.
                            sumY += kernel[xOffset] * (data[index - yOffset] + data[index + yOffset]);
                            sumX += kernel[xOffset] * (data[index - xOffset] + data[index + xOffset]);


                            yOffset += width;
                            xOffset++;
                        }

                        yConv[index] = sumY;
                        xConv[index] = sumX;
                    }
                }

                for (int x = initX; x < maxX; x++)
                {
                    for (int y = initY; y < maxY; y += width)
                    {
                        double sum = 0.0f;
                        int index = x + y;
                        for (int i = 1; i < kwidth; i++)
                        {
                            // The x gradient differentiates the vertically blurred image across
                            // columns, and the next pass differentiates the horizontally blurred
                            // image down rows, giving a smoothed derivative in each direction.
                            sum += diffKernel[i] * (yConv[index - i] - yConv[index + i]);
                        }

                        xGradient[index] = sum;
                    }
                }

                for (int x = kwidth; x < width - kwidth; x++)
                {
                    for (int y = initY; y < maxY; y += width)
                    {
                        double sum = 0.0f;
                        int index = x + y;
                        int yOffset = width;
                        for (int i = 1; i < kwidth; i++)
                        {
                            sum += diffKernel[i] * (xConv[index - yOffset] - xConv[index + yOffset]);

                            yOffset += width;
                        }

                        yGradient[index] = sum;
                    }
                }

                // Suppression compares each pixel with its eight neighbours, so its margin grows
                // to kwidth on every side.
                initX = kwidth;
                maxX = width - kwidth;
                initY = width * kwidth;
                maxY = width * (height - kwidth);
                for (int x = initX; x < maxX; x++)
                {
                    for (int y = initY; y < maxY; y += width)
                    {
                        int index = x + y;
                        int indexN = index - width;
                        int indexS = index + width;
                        int indexW = index - 1;
                        int indexE = index + 1;
                        int indexNW = indexN - 1;
                        int indexNE = indexN + 1;
                        int indexSW = indexS - 1;
                        int indexSE = indexS + 1;

                        double xGrad = xGradient[index];
                        double yGrad = yGradient[index];
                        double gradMag = hypot(xGrad, yGrad);

                        //perform non-maximal suppression
                        double nMag = hypot(xGradient[indexN], yGradient[indexN]);
                        double sMag = hypot(xGradient[indexS], yGradient[indexS]);
                        double wMag = hypot(xGradient[indexW], yGradient[indexW]);
                        double eMag = hypot(xGradient[indexE], yGradient[indexE]);
                        double neMag = hypot(xGradient[indexNE], yGradient[indexNE]);
                        double seMag = hypot(xGradient[indexSE], yGradient[indexSE]);
                        double swMag = hypot(xGradient[indexSW], yGradient[indexSW]);
                        double nwMag = hypot(xGradient[indexNW], yGradient[indexNW]);
                        double tmp;
                        //
                        // An explanation of what's happening here, for those who want
                        // to understand the source: This performs the "non-maximal
                        // suppression" phase of the Canny edge detection in which we
                        // need to compare the gradient magnitude to that in the
                        // direction of the gradient; only if the value is a local
                        // maximum do we consider the point as an edge candidate.
                        //
                        // We need to break the comparison into a number of different
                        // cases depending on the gradient direction so that the
                        // appropriate values can be used. To avoid computing the
                        // gradient direction, we use two simple comparisons: first we
                        // check that the partial derivatives have the same sign (1)
                        // and then we check which is larger (2). As a consequence, we
                        // have reduced the problem to one of four identical cases that
                        // each test the central gradient magnitude against the values at
                        // two points with 'identical support'; what this means is that
                        // the geometry required to accurately interpolate the magnitude
                        // of gradient function at those points has an identical
                        // geometry (upto right-angled-rotation/reflection).
                        //
                        // When comparing the central gradient to the two interpolated
                        // values, we avoid performing any divisions by multiplying both
                        // sides of each inequality by the greater of the two partial
                        // derivatives. The common comparand is stored in a temporary
                        // variable (3) and reused in the mirror case (4).
                        //
                        if (xGrad * yGrad <= (double)0.0 /*(1)*/
                            ? System.Math.Abs(xGrad) >= System.Math.Abs(yGrad) /*(2)*/
                            ? (tmp = System.Math.Abs(xGrad * gradMag)) >= System.Math.Abs(yGrad * neMag - (xGrad + yGrad) * eMag) /*(3)*/
                                && tmp > System.Math.Abs(yGrad * swMag - (xGrad + yGrad) * wMag) /*(4)*/
                            : (tmp = System.Math.Abs(yGrad * gradMag)) >= System.Math.Abs(xGrad * neMag - (yGrad + xGrad) * nMag) /*(1)*/
                                && tmp > System.Math.Abs(xGrad * swMag - (yGrad + xGrad) * sMag) /*(2)*/
                            : System.Math.Abs(xGrad) >= System.Math.Abs(yGrad) /*(2)*/
                            ? (tmp = System.Math.Abs(xGrad * gradMag)) >= System.Math.Abs(yGrad * seMag + (xGrad - yGrad) * eMag) /*(3)*/
                                && tmp > System.Math.Abs(yGrad * nwMag + (xGrad - yGrad) * wMag) /*(4)*/
                            : (tmp = System.Math.Abs(yGrad * gradMag)) >= System.Math.Abs(xGrad * seMag + (yGrad - xGrad) * sMag) /*(1)*/
                                && tmp > System.Math.Abs(xGrad * nwMag + (yGrad - xGrad) * nMag) /*(2)*/
                            )
                        {
                            // A pixel that survives stores its magnitude scaled by 100 and capped:
                            // 3.2 gives 320, while 1000 or more gives MAGNITUDE_MAX.
                            magnitude[index] = gradMag >= CannyEdgeDetector.MAGNITUDE_LIMIT ? CannyEdgeDetector.MAGNITUDE_MAX : (int)(CannyEdgeDetector.MAGNITUDE_SCALE * gradMag);
                            //NOTE: The orientation of the edge is not employed by this
                            //implementation. It is a simple matter to compute it at
                            //this point as: Math.Atan2(yGrad, xGrad);
                        }
                        else
                        {
                            // Non-maxima are zeroed, so hysteresis can never start from them or
                            // pass through them.
                            magnitude[index] = 0;
                        }
                    }
                }
            }

            private double hypot(double x, double y)
            {
                // Returns |x| + |y|, so (3, 4) gives 7 rather than the Euclidean 5; all magnitudes
                // and thresholds use this measure.
                return Math.Abs(x) + System.Math.Abs(y);
            }

            private double gaussian(double x, double sigma)
            {
                // Unnormalised Gaussian exp(-x^2 / 2 sigma^2), equal to 1 at x = 0; the
                // normalisation is applied where the kernel is built.
                return System.Math.Exp(-(x * x) / (2f * sigma * sigma));
            }

            private void performHysteresis(int low, int high)
            {

                // data still holds luminance at this point; clearing it lets 0 mean "not yet part
                // of an edge" while tracing.
                for (int i = 0; i < data.Length; i++)
                {
                    this.data[i] = 0;
                }
                int offset = 0;
                for (int y = 0; y < height; y++)
                {
                    for (int x = 0; x < width; x++)
                    {
                        // A trace starts only at a strong pixel, one with magnitude at least high,
                        // that no earlier trace has claimed.
                        if (this.data[offset] == 0 && this.magnitude[offset] >= high)
                        {
                            this.follow(x, y, offset, low);
                        }
                        offset++;
                    }
                }
            }

            /// <summary>
            /// Marks the pixel with its magnitude, then searches its 3x3 neighbourhood, clipped at
            /// the image border, for the first unmarked neighbour whose magnitude is at least the
            /// threshold. It recurses into that single neighbour and returns, so each call extends
            /// one chain and the recursion depth equals the chain length.
            /// </summary>
            private void follow(int x1, int y1, int i1, int threshold)
            {
                int x0 = x1 == 0 ? x1 : x1 - 1;
                int x2 = x1 == this.width - 1 ? x1 : x1 + 1;
                int y0 = y1 == 0 ? y1 : y1 - 1;
                int y2 = y1 == this.height - 1 ? y1 : y1 + 1;

                this.data[i1] = this.magnitude[i1];
                for (int x = x0; x <= x2; x++)
                {
                    for (int y = y0; y <= y2; y++)
                    {
                        int i2 = x + y * (this.width);
                        if ((y != y1 || x != x1)
                            && this.data[i2] == 0
                            && this.magnitude[i2] >= threshold)
                        {
                            this.follow(x, y, i2, threshold);
                            return;
                        }
                    }
                }
            }

            private void thresholdEdges()
            {
                for (int i = 0; i < picsize; i++)
                {
                    // Every traced pixel becomes -1, which has all 32 bits set, and every other
                    // pixel becomes 0.
                    this.data[i] = this.data[i] > 0 ? -1 : 0;
                }
            }

            private int luminance_2(float r, float g, float b, float extra)
            {
                // Weights of 0.299, 0.587 and 0.114, with extra added to the red term before
                // weighting.
                return (int)System.Math.Round((0.299f * (extra + r)) + (0.587f * g) + (0.114f * b));
            }

            private int luminance(float r, float g, float b)
            {
                return (int)System.Math.Round((0.299f * r) + (0.587f * g) + (0.114f * b));
            }

            private unsafe void readLuminance()
            {
                var type = this.sourceImage.PixelFormat;
                {
                    if (type != System.Drawing.Imaging.PixelFormat.Format32bppArgb)
                    {
                        // sourceImage is replaced by the result of BitmapUtilities.ConvertFormat,
                        // so later reads and calls use the converted bitmap.
                        this.sourceImage = BitmapUtilities.ConvertFormat(this.sourceImage, PixelFormat.Format32bppArgb);
                        type = this.sourceImage.PixelFormat;
                    }
                    if (type == System.Drawing.Imaging.PixelFormat.Format32bppArgb)
                    {
                        System.Drawing.Imaging.BitmapData bitmapData = null;
                        try
                        {
                            // Only the window is locked, so Scan0 points at its top-left pixel and
                            // rows are stepped by the bitmap's stride.
                            bitmapData = this.sourceImage.LockBits(sourceImageWindow, System.Drawing.Imaging.ImageLockMode.ReadWrite, System.Drawing.Imaging.PixelFormat.Format32bppArgb);

                            {
                                int counter = 0;
                                for (int i = 0; i < this.sourceImageWindow.Height; i++)
                                {
                                    byte* p = (byte*)bitmapData.Scan0;
                                    p += i * bitmapData.Stride;
                                    for (int j = 0; j < this.sourceImageWindow.Width; j++)
                                    {
                                        byte a = *p++;
                                        byte r = *p++;
                                        byte g = *p++;
                                        byte b = *p++;

                                        // Bytes are taken as a, r, g, b at increasing addresses,
                                        // and g is passed as the extra term, so the value is 0.299
                                        // * (r + g) + 0.587 * g + 0.114 * b: for r = g = b = 100
                                        // that is 129.9, rounded to 130.
                                        this.data[counter] = this.luminance_2(r, g, b, g);
                                        counter++;
                                    }
                                }
                            }
                        }
                        catch { }
                        finally
                        {
                            // UnlockBits in finally releases the lock even when the read loop
                            // throws; the exception itself is swallowed by the catch above.
                            if (bitmapData != null)
                            {
                                this.sourceImage.UnlockBits(bitmapData);
                            }
                        }
                        return;
                    }
                    // Reached only if the conversion did not produce a 32bppArgb bitmap.
                    throw new System.ArgumentException("Unsupported image type: " + type.ToString());
                }
            }

            /// <summary>
            /// Histogram equalisation over 256 levels, so every data value must lie in 0..255 or
            /// indexing the histogram throws.
            /// </summary>
            private void normalizeContrast()
            {
                int[] histogram = new int[256];
                for (int i = 0; i < data.Length; i++)
                {
                    histogram[data[i]]++;
                }
                int[] remap = new int[256];

                int sum = 0, j = 0;
                for (int i = 0; i < histogram.Length; i++)
                {
                    sum += histogram[i];
                    // target is the cumulative share up to level i, scaled to 0..255; the remap
                    // entries from just after the previous target up to this one are set to i.
                    int target = sum * 255 / picsize;
                    for (int k = j + 1; k <= target; k++)
                    {
                        remap[k] = i;
                    }
                    j = target;
                }
                
                for (int i = 0; i < data.Length; i++)
                {
                    this.data[i] = remap[this.data[i]];
                }
            }

            private void writeEdges(Int32[] pixels)
            {
                int offset = 0;
                for (int y = 0; y < height; y++)
                {
                    for (int x = 0; x < width; x++)
                    {
                        this._edgeData[offset] = pixels[offset];
                    }
                }            

            }

        }

        /// <summary>
        /// Sharpens an image in a technical-looking way (not sure of the algorithm) using a border kernel.
        /// </summary>
        public class EdgeSharpEdgeDetector
        {
            /// <summary>
            /// Per-window buffers are [x, y]: _imageData keeps packed ARGB, _luminanceData the
            /// scaled luminance and _wreckedImageData the computed edge response.
            /// </summary>
            int height;
            int width;
            int picsize;
            Int32[,] _imageData;
            Int32[,] _luminanceData;
            Int32[,] _wreckedImageData;
            Rectangle sourceImageWindow;
            Bitmap sourceImage;
            Bitmap _wreckedOutputImage;
            string _imageSharpeningModeSettings = string.Empty;
            const Int32 LUMINANCE_MID_R = 16;
            const Int32 LUMINANCE_MID_G = 31;
            const Int32 LUMINANCE_MID_B = 14;

            double gaussianKernelRadius;
            int edgeGain;

            /// <summary>
            /// Only the first comma-separated field is read, as an integer edge gain; a missing or
            /// non-integer value leaves the gain at 0, which makes EdgesImage return null.
            /// </summary>
            public EdgeSharpEdgeDetector(string imageSharpeningModeSettings)
            {
                edgeGain = 0;
                
                _imageSharpeningModeSettings = imageSharpeningModeSettings;
                if (!string.IsNullOrEmpty(_imageSharpeningModeSettings))
                {
                    string[] settingBreakout = _imageSharpeningModeSettings.Split(',');
                    if ((settingBreakout != null) && (settingBreakout.Length > 0))
                    {
                        try
                        {
                            edgeGain = int.Parse(settingBreakout[0]);
                        }
                        catch
                        {
                            // not standard
                        }                                              
                    }
                }

            }

            private Int32 RGBToScaledLuminance(Int32 r, Int32 g, Int32 b)
            {
                // Fixed-point weighted sum divided by 2048. ReadLuminance passes r >> 2, g >> 3
                // and b >> 2, so white (255, 255, 255) becomes 63, 31 and 63, which gives 2628739
                // / 2048 = 1283.
                return ((13932 * r) + (46870 * g) + (4731 * b)) / 2048;
            }

            public Bitmap SourceImage
            {
                get
                {
                    return sourceImage;
                }
                set
                {
                    sourceImage = value;
                }
            }

            public Rectangle SourceImageWindow
            {
                get
                {
                    return sourceImageWindow;
                }
                set
                {
                    sourceImageWindow = value;
                }
            }

            public Int32[,] WreckedImage
            {
                get
                {
                    return _wreckedImageData;
                }
            }

            public Bitmap EdgesImage
            {
                get
                {
                    // The output bitmap is exposed only when a positive gain is configured;
                    // Process builds it either way.
                    if(edgeGain > 0)                    
                    {
                        return _wreckedOutputImage;
                    }
                    else
                    {
                        // No edge sharpening result to output because no edge gain
                        return null;
                    }
            }
                set
                {
                    _wreckedOutputImage = value;
                }
            }

            public void Process()
            {
                width = sourceImage.Width;
                height = sourceImage.Height;                                
                // Same window handling as the Canny detector: an empty window becomes the whole
                // image and is kept for later calls.
                if (sourceImageWindow.IsEmpty) { sourceImageWindow = new System.Drawing.Rectangle(0, 0, sourceImage.Width, sourceImage.Height); }
                width = sourceImageWindow.Width;
                height = sourceImageWindow.Height;                
                picsize = width * height;
                // The steps run in a fixed order: buffers, luminance read, edge response, and then
                // the output bitmap built from that response.
                this.initArrays();
                this.ReadLuminance();
                WreckImage();            
                this.WriteImage();
            }

            private void initArrays()
            {
                // The Length of a rectangular array is its total element count, so it compares
                // directly with picsize.
                if (_luminanceData == null || picsize != _luminanceData.Length)
                {
                    this._imageData = new Int32[width, height];  
                    this._luminanceData = new Int32[width, height];                               
                    this._wreckedImageData = new Int32[width, height];
                }
            }

            private void WreckImage()
            {
                try
                {
                    int x = 0;
                    int y;
                    int index = 0;
                    double edgeSharpnessGain = 0;           
                    // The gain setting is bucketed: 0 or less gives 0, 1 to 4 gives 1, 5 to 7
                    // gives 1.5, and 8 or more gives 3.
                    if (edgeGain <= 0)
                    {
                        edgeSharpnessGain = 0;
                    }
                    else if (edgeGain <= 4)
                    {
                        edgeSharpnessGain = 1;
                    }
                    else if (edgeGain <= 7)
                    {
                        edgeSharpnessGain = 1.5;
                    }
                    else
                    {
                        edgeSharpnessGain = 3;
                    }

                    for (y = 0; y < this.sourceImageWindow.Height; y++)
                    {
                        x = 0;
                        for (; x < this.sourceImageWindow.Width; x++)
                        {
                            Int32 tempValue = 0;
                            // Border pixels get 0 because their diagonal neighbours would fall
                            // outside the window.
                            if((x > 0) && (x < sourceImageWindow.Width-1) && (y > 0) && (y < sourceImageWindow.Height-1))
                            {
                              Int32 tempValue00 = _luminanceData[x - 1, y - 1];
                              Int32 temValue11 = _luminanceData[x + 1, y + 1];
                                // The response is the difference along the top-left to
                                // bottom-right diagonal, scaled by the gain, cast to int and then
                                // divided by 4 in integer arithmetic: gain 1.5 and a difference of
                                // 10 give 15 / 4 = 3.
                                tempValue = (Int32)(edgeSharpnessGain * (- tempValue00 + temValue11)) / 4;
                            }
                            this._wreckedImageData[x,y] = (int)tempValue;
                            index++;
                        }
                    }
                    
                }
                catch { }                
            }

            private unsafe void ReadLuminance()
            {
                var type = this.sourceImage.PixelFormat;
                {
                    if (type != System.Drawing.Imaging.PixelFormat.Format32bppArgb)
                    {
                        this.sourceImage = BitmapUtilities.ConvertFormat(this.sourceImage, PixelFormat.Format32bppArgb);
                        type = this.sourceImage.PixelFormat;
                    }
                    if (type == System.Drawing.Imaging.PixelFormat.Format32bppArgb)
                    {
                        System.Drawing.Imaging.BitmapData data = null;
                        try
                        {                         
                            data = this.sourceImage.LockBits(this.sourceImageWindow, System.Drawing.Imaging.ImageLockMode.ReadWrite, System.Drawing.Imaging.PixelFormat.Format32bppArgb);

                            {
                                int counter = 0;
                                for (int i = 0; i < this.sourceImageWindow.Height; i++)
                                {
                                    byte* p = (byte*)data.Scan0;
                                    p += i * data.Stride;
                                    for (int j = 0; j < this.sourceImageWindow.Width; j++)
                                    {
                                        int a = *p++;
                                        int r = *p++;
                                        int g = *p++;
                                        int b = *p++;
                                        // Bytes are read as a, r, g, b at increasing addresses and
                                        // repacked into _imageData with Color.FromArgb.
                                        _imageData[j, i] = Color.FromArgb(a, r, g, b).ToArgb();
                                        // The channels are pre-shifted so that the weighted sum
                                        // stays small; see RGBToScaledLuminance for the resulting
                                        // scale.
                                        _luminanceData[j, i] = this.RGBToScaledLuminance(r>>2,g>>3,b>>2);
                                        counter++;
                                    }
                                }
                            }
                        }
                        catch { }
                        finally
                        {
                            if (data != null)
                            {
                                this.sourceImage.UnlockBits(data);
                            }
                        }
                        return;
                    }
                    throw new System.ArgumentException("Unsupported image type: " + type.ToString());
                }
            }

            private unsafe void WriteImage()
            {
                // A new bitmap is created on each call and assigned to _wreckedOutputImage only
                // after it has been filled.
                Bitmap writableBitmap = new Bitmap(_wreckedImageData.GetLength(0), _wreckedImageData.GetLength(1), PixelFormat.Format32bppArgb);
                var type = writableBitmap.PixelFormat;
                if (type == PixelFormat.Format32bppArgb)
                {
                    BitmapData targetData = null;
                    try
                    {
                        System.Drawing.Rectangle rect = new Rectangle(0, 0, writableBitmap.Width, writableBitmap.Height);

                        targetData = writableBitmap.LockBits(rect, ImageLockMode.ReadWrite, PixelFormat.Format32bppArgb);

                        {
                            for (int i = 0; i < rect.Height; i++)
                            {
                                byte* p = (byte*)targetData.Scan0;
                                p += i * targetData.Stride;
                                for (int j = 0; j < rect.Width; j++)
                                {
                                    // Each response value is treated as a packed ARGB integer: a
                                    // small positive value such as 3 becomes A = 0, R = 0, G = 0,
                                    // B = 3, and -1 becomes opaque white. The bytes are written A,
                                    // R, G, B at increasing addresses.
                                    Color backToColor = Color.FromArgb(_wreckedImageData[j, i]);
                                    *p++ = backToColor.A;
                                    *p++ = backToColor.R;
                                    *p++ = backToColor.G;
                                    *p++ = backToColor.B;
                                }
                            }
                        }
                    }
                    catch { }
                    finally
                    {
                        if (targetData != null)
                        {
                            writableBitmap.UnlockBits(targetData);
                        }
                    }
                    _wreckedOutputImage = writableBitmap;
                }
                
            }

        }

        /// <summary>
        /// Realtime filter for finding edges without deciding between them being features or directly part of an image.
        /// </summary>
        public class Realtime3X3 : EdgeDetector_Interface
        {
            /// <summary>
            /// The buffers are flat and row-ordered over the window: data holds luminance,
            /// _beyondThresholdPixels flags pixels far from their local median, median stores those
            /// medians, and _edgeData holds the final edge flags.
            /// </summary>
            int height;
            int width;
            int picsize;
            int[] data;
            int[] _beyondThresholdPixels;
            int[] _edgeData;
            int[] median;
            Rectangle sourceImageWindow;
            Bitmap sourceImage;
            Bitmap edgesImage;

            int lowThreshold;
            int highThreshold;
            int kernelWidth;
            bool contrastNormalized;

            float[] xConv;
            float[] yConv;
            float[] xGradient;
            float[] yGradient;

            int[] _bitmasks;

            private static float GAUSSIAN_CUT_OFF = 0.005f;
            private static float MAGNITUDE_SCALE = 100F;
            private static float MAGNITUDE_LIMIT = 1000F;
            private static int MAGNITUDE_MAX = (int)(MAGNITUDE_SCALE * MAGNITUDE_LIMIT);

            /// <summary>
            /// Both thresholds default to 2 luminance units and the kernel width to 3, for which
            /// InitBitmasks loads a fixed set of neighbourhood patterns.
            /// </summary>
            public Realtime3X3()
            {
                lowThreshold = 2;
                highThreshold = 2;
                kernelWidth = 3;
                contrastNormalized = false;
                this.InitBitmasks(this.kernelWidth);
            }

            private void InitBitmasks(int kernelWidth)
            {
                // For a width of 3, each entry is a nine-bit pattern over the 3x3 neighbourhood
                // that computeEdges compares for exact equality.
                switch (kernelWidth)
                {
                    case (3):
                        {
                            _bitmasks = new int[16];
                            _bitmasks[0] = 0xDB;// 219;
                            _bitmasks[1] = 0x3F;// 63;
                            _bitmasks[2] = 0x1B6;// 438;
                            _bitmasks[3] = 0x1F8;// 504;
                            _bitmasks[4] = 0x1D9;// 473;
                            _bitmasks[5] = 0x137;// 311;
                            _bitmasks[6] = 0x5F;// 95;
                            _bitmasks[7] = 0x1F4;// 500;
                            _bitmasks[8] = 0xD9;// 217;
                            _bitmasks[9] = 0x136;// 310;
                            _bitmasks[10] = 0x1D8;// 472;
                            _bitmasks[11] = 0x1F0;// 496;
                            _bitmasks[12] = 0x1F;// 31;
                            _bitmasks[13] = 0x37;// 55;
                            _bitmasks[14] = 0x5B;// 91;
                            _bitmasks[15] = 0x1B4;// 436;
                            break;
                        }
                    default:
                    case (4):
                        {
                            List<Int32[]> thisList = new List<Int32[]>();
                            for (int x = 0; x < kernelWidth; x++)
                            {
                                Int32[,] bitmask = new Int32[kernelWidth, kernelWidth];
                                for (int y = 0; y < kernelWidth; y++)
                                {
                                    bitmask[x, y] = 1;
                                }
                                thisList.Add(Flatten(bitmask));
                            }
                            for (int y = 0; y < kernelWidth; y++)
                            {
                                Int32[,] bitmask = new Int32[kernelWidth, kernelWidth];
                                for (int x = 0; x < kernelWidth; x++)
                                {
                                    bitmask[x, y] = 1;
                                }
                                thisList.Add(Flatten(bitmask));
                            }
                            for (int x = 0; x < kernelWidth; x++)
                            {
                                Int32[,] bitmask1 = new Int32[kernelWidth, kernelWidth];
                                for (int y = 0; y < kernelWidth; y++)
                                {
                                    bitmask1[y, x] = 1;
                                }
                                thisList.Add(Flatten(bitmask1));
                            }

                            _bitmasks = null;
                            break;
                        }
                }
            }

            // this will only work up to 5x5             
            private Int32[] Flatten(Int32[,] array)
            {
                int w = array.GetLength(0);                
                int h = array.GetLength(1);
                Int32[] flattened = new Int32[w * h];
                int i = 0;
                for (int y = 0; y < this.height; y++)
                {                    
                    for (int x = 0; x < this.width; x++)
                    {
                        flattened[i++] = array[x, y];
                    }
                }
                return flattened;
            }

            public Bitmap SourceImage
            {
                get
                {
                    return sourceImage;
                }
                set
                {
                    sourceImage = value;
                }
            }

            public Rectangle SourceImageWindow
            {
                get
                {
                    return sourceImageWindow;
                }
                set
                {
                    sourceImageWindow = value;
                }
            }

            public Int32[] EdgeData
            {
                get
                {
                    return _edgeData;
                }
            }

            public float LowThreshold
            {
                get
                {
                    return lowThreshold;
                }

                set
                {
                    if (value < 0)
                    {
                        throw new ArgumentException();
                    }
                    // The float value is truncated to an int, so 2.9 becomes 2.
                    lowThreshold = (int)value;
                }
            }

            public float HighThreshold
            {
                get
                {
                    return highThreshold;
                }

                set
                {
                    if (value < 0) throw new ArgumentException();
                    highThreshold = (int)value;
                }
            }         

            public int getGaussianKernelWidth()
            {
                return kernelWidth;
            }

            public void setGaussianKernelWidth(int gaussianKernelWidth)
            {
                if (gaussianKernelWidth < 2) throw new ArgumentException();
                kernelWidth = gaussianKernelWidth;
            }
            public bool NormalizeContrast
            {
                get
                {
                    return contrastNormalized;
                }
                set
                {
                    contrastNormalized = value;
                }
            }

            public void Process()
            {
                width = sourceImage.Width;
                height = sourceImage.Height;
                if (sourceImageWindow.IsEmpty) { sourceImageWindow = new System.Drawing.Rectangle(0, 0, sourceImage.Width, sourceImage.Height); }
                this.width = sourceImageWindow.Width;
                this.height = sourceImageWindow.Height;
                this.picsize = this.width * this.height;
                this.initArrays();
                this.readLuminance();
                if (this.contrastNormalized)
                {
                    this.normalizeContrast();
                }
                // Medians must be computed first because computeEdges reads only the flags that
                // computeMedians sets.
                this.computeMedians(this.kernelWidth);
                this.computeEdges(this.kernelWidth);
            }

            private void initArrays()
            {
                // Buffers are reallocated only when the pixel count changes, so same-sized windows
                // reuse them across calls.
                if (data == null || picsize != data.Length)
                {
                    data = new Int32[picsize];
                    this._beyondThresholdPixels = new Int32[picsize];
                    this._edgeData = new Int32[picsize];
                    this.median = new Int32[picsize];
                    this.xConv = new float[picsize];
                    this.yConv = new float[picsize];
                    this.xGradient = new float[picsize];
                    this.yGradient = new float[picsize];
                }
            }

            private void computeMedians(int kernelWidth)
            {
                // theApreture is the margin left unprocessed on each side: 1 for a width of 3.
                int theApreture = kernelWidth / 2;

                // find median for sub maps - we'll use this window to see if there are any edges
                // set this window according to the chosen parameter in the UI


                int countBeyond = 0;
                {
                    Int32 lessThan;
                    Int32 greaterThan;                    
                    for (int y = theApreture; y < this.height - theApreture; y++)
                    {
                        int index = theApreture + (y * (width-1));
                        for (int x = theApreture; x < this.width - theApreture; x++)
                        {                            
                            // The neighbourhood gathered below is always the 3x3 block around (x,
                            // y), while the buffer has kernelWidth squared slots; the median is
                            // taken from the middle of the values actually gathered.
                            Int32[] subMapMedians = new Int32[kernelWidth * kernelWidth];
                            int subMapMediansCounter = 0;

                            for (int subY=y-1;subY<=y+1;subY++)
                            {
                                for (int subX=x-1;subX<=x+1;subX++)
                                {
                                    subMapMedians[subMapMediansCounter++] = data[subY * (width -1) + subX];
                                }
                            }

                            Array.Sort<Int32>(subMapMedians);                         
                            // With nine samples subMapMediansCounter is 9, so the fifth smallest
                            // value is taken.
                            median[index] = subMapMedians[subMapMediansCounter / 2];

                            lessThan = greaterThan = (median[index]);
                            Int32 comparitor = data[index];
                            // A pixel is flagged when it is more than highThreshold above or more
                            // than lowThreshold below its local median: with a median of 300 and
                            // both thresholds at 2, a pixel of 303 is flagged and 301 is not.
                            lessThan += highThreshold;
                            greaterThan -= lowThreshold;                                                            

                            // mark pixels as being beyond +- threshold of local median - that means there's a possible edge in this neighborhood                            
                            if ( comparitor > lessThan ||  comparitor < greaterThan) {
                                    _beyondThresholdPixels[index] = 1;
                                    countBeyond++;
                            }                                                                                          
                            index++;                            
                        }
                    }
                }
            }

            // a pixel in an image, is an edge if it falls within a set of predefined "bitmasks" that correspond to shapes, i.e. an edge. The rest is probably noise.
            private void computeEdges(int kernelWidth)
            {

                // marching 3x3 window across image, 
                int kernelCenter = 1;
                int theApreture = kernelWidth / 2;
                for (int y = theApreture; y < this.height - theApreture; y++)
                {
                    int index = theApreture + (y * (width -1));
                    for (int x = theApreture; x < this.width - theApreture; x++)
                    {
                        // bitmaskCounter runs from 0 to 8 across the window row by row from the
                        // top-left and is passed to Bit.SetUInt32 as the bit position, so the
                        // centre pixel is position 4.
                        UInt32 bitmaskCounter = 0;
                        UInt32 grayPixelMask = 0;
                        for (int subY = y - kernelCenter; subY <= y + kernelCenter; subY++)
                        {
                            for (int subX = x - kernelCenter; subX <= x + kernelCenter; subX++)
                            {                                
                                // Neighbours outside the image leave their bit clear.
                                if (subX >= 0 && subY >= 0 && subX < this.width && subY < this.height && _beyondThresholdPixels[(subY * (width - 1))+subX]!=0)
                                {
                                    grayPixelMask = Bit.SetUInt32(grayPixelMask,bitmaskCounter,true );
                                }
                                bitmaskCounter++;
                            }
                        }

                        for (int bitmaskIndex = 0; bitmaskIndex < _bitmasks.Length; bitmaskIndex ++ )
                        {
                            // Only an exact match with one of the stored patterns marks the pixel;
                            // any extra or missing flag in the neighbourhood rejects it.
                            if (grayPixelMask == _bitmasks[bitmaskIndex])
                            {
                                _edgeData[index] = 1;
                                break;
                            }
                        }
                        index++;                        
                    }
                }

            }

            private int luminance_2(int r, int g, int b)
            {
                // Plain channel sum, from 0 to 765.
                return r + g + b;
            }

            private int luminance(float r, float g, float b)
            {
                return (int)System.Math.Round((0.299f * r) + (0.587f * g) + (0.114f * b));
            }

            private unsafe void readLuminance()
            {
                var type = this.sourceImage.PixelFormat;
                {
                    if (type != System.Drawing.Imaging.PixelFormat.Format32bppArgb)
                    {
                        this.sourceImage = BitmapUtilities.ConvertFormat(this.sourceImage, PixelFormat.Format32bppArgb);
                        type = this.sourceImage.PixelFormat;
                    }
                    if (type == System.Drawing.Imaging.PixelFormat.Format32bppArgb)
                    {
                        System.Drawing.Imaging.BitmapData bitmapData = null;
                        try
                        {
                            bitmapData = this.sourceImage.LockBits(sourceImageWindow, System.Drawing.Imaging.ImageLockMode.ReadWrite, System.Drawing.Imaging.PixelFormat.Format32bppArgb);

                            {
                                int counter = 0;
                                for (int i = 0; i < this.sourceImageWindow.Height; i++)
                                {
                                    byte* p = (byte*)bitmapData.Scan0;
                                    p += i * bitmapData.Stride;
                                    for (int j = 0; j < this.sourceImageWindow.Width; j++)
                                    {
                                        byte a = *p++;
                                        int r = *p++;
                                        int g = *p++;
                                        int b = *p++;

                                        // Doubling the sum makes every data value even, in the
                                        // range 0 to 1530.
                                        this.data[counter] = 2 * (this.luminance_2(r, g, b));
                                        counter++;
                                    }
                                }
                            }
                        }
                        catch { }
                        finally
                        {
                            if (bitmapData != null)
                            {
                                this.sourceImage.UnlockBits(bitmapData);
                            }
                        }
                        return;
                    }
                    throw new System.ArgumentException("Unsupported image type: " + type.ToString());
                }
            }

            private void normalizeContrast()
            {
                int[] histogram = new int[256];
                for (int i = 0; i < data.Length; i++)
                {
                    histogram[data[i]]++;
                }
                int[] remap = new int[256];

                int sum = 0, j = 0;
                for (int i = 0; i < histogram.Length; i++)
                {
                    sum += histogram[i];
                    int target = sum * 255 / picsize;
                    for (int k = j + 1; k <= target; k++)
                    {
                        remap[k] = i;
                    }
                    j = target;
                }

                for (int i = 0; i < data.Length; i++)
                {
                    this.data[i] = remap[this.data[i]];
                }
            }

            private unsafe void writeEdges(Int32[] pixels)
            {
                // The output bitmap is created on first use at the window size and reused
                // afterwards.
                if (edgesImage == null)
                {
                    edgesImage = new Bitmap(width, height, PixelFormat.Format32bppArgb);
                }

                // Access bitmap buffer
                BitmapData bd = this.edgesImage.LockBits(new Rectangle(0, 0, width, height), ImageLockMode.ReadWrite, edgesImage.PixelFormat);

                try
                {
                    int buffer = 0;
                    for (int row = 0; row < height; row++)
                    {
                        Int32* wrk = ((Int32*)bd.Scan0.ToPointer()) + ((row * bd.Stride / 4));

                        for (int col = 0; col < width; col++)
                        {
                            if (pixels[buffer] != 0)
                            { *wrk = System.Drawing.Color.White.ToArgb(); }
                            else { *wrk = System.Drawing.Color.Black.ToArgb(); }
                            ++wrk;
                        }
                    }
                }
                catch { }
                finally
                {
                    // The lock is released in finally, so a failure while writing does not leave
                    // edgesImage locked.
                    edgesImage.UnlockBits(bd);
                }

            }


        }

        /// <summary>
        /// Shared contract for CannyEdgeDetector and Realtime3X3: the caller sets SourceImage,
        /// optionally SourceImageWindow and the thresholds, then calls Process and reads EdgeData.
        /// </summary>
        public interface EdgeDetector_Interface
        {
            Bitmap SourceImage { get; set; }
            Rectangle SourceImageWindow { get; set; }
            Int32[] EdgeData { get; }
            float LowThreshold { get; set; }
            float HighThreshold { get; set; }
            bool NormalizeContrast { get; set; }
            void Process();
        }
    }
}
