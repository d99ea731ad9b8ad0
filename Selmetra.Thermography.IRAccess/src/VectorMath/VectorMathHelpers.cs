using System;
using System.Numerics;

namespace Selmetra.Thermography.IRAccess.VectorMath
{
    public class VectorMathHelpers
    {
        //=======================================================================
        public static void SumVector(float[] a, float[] b, ref float[] c)
        {
            int otpt_Vec_Len = c.Length;
            for (int j = 0; j < otpt_Vec_Len; j = j + Vector<float>.Count)
            {
                var vecA = new Vector<float>(a, j);
                var vecB = new Vector<float>(b, j);

                (vecA + vecB).CopyTo(c, j);
            }
            return;
        }

        public static void Sum2VectorsAndAScalar(int[] a, int[] b, int constantValue, ref int[] c)
        {
            int otpt_Vec_Len = c.Length;
            var constVec = new Vector<int>(constantValue);
            var vecLen = Vector<int>.Count;
            Vector<int> resultVec;
            for (int j = 0; j < otpt_Vec_Len; j += vecLen)
            {
                var vecA = new Vector<int>(a, j);
                var vecB = new Vector<int>(b, j);
                resultVec = vecA + vecB + constVec;

                resultVec.CopyTo(c, j);  // Push results to persisted memory...
            }
            return;
        }

        //=======================================================================
        public static void Subtract2Vectors(int[] a, int[] b, ref int[] c)
        {
            int otpt_Vec_Len = c.Length;
            var vecLen = Vector<int>.Count;
            Vector<int> resultVec;
            for (int j = 0; j < otpt_Vec_Len; j += vecLen)
            {
                var vecA = new Vector<int>(a, j);
                var vecB = new Vector<int>(b, j);
                
                resultVec = vecA - vecB;

                resultVec.CopyTo(c, j);  // Push results to persisted memory...
            }
            return;
        }

        //=======================================================================
        public static void AddScalar(int[] a, int b, ref int[] c)
        {
            int otpt_Vec_Len = c.Length;
            var vecLen = Vector<int>.Count;
            var constVec = new Vector<int>(b);
            Vector<int> resultVec;
            for (int j = 0; j < otpt_Vec_Len; j += vecLen)
            {
                resultVec = new Vector<int>(a, j) - constVec;
                resultVec.CopyTo(c, j);
            }
            return;
        }

        /// <summary>
        /// c = scalar - a
        /// </summary>
        /// <param name="scalar">input scalar</param>
        /// <param name="a">input vector</param>
        /// <param name="c">output</param>
        public static void SubtractFromScalar(int scalar, int[] a, ref int[] c)
        {
            int otpt_Vec_Len = c.Length;
            var vecLen = Vector<int>.Count;
            var constVec = new Vector<int>(scalar);
            Vector<int> resultVec;
            for (int j = 0; j < otpt_Vec_Len; j += vecLen)
            {
                var vecA = new Vector<int>(a, j);
                resultVec = constVec - vecA;

                resultVec.CopyTo(c, j);  // Push results to persisted memory...
            }
            return;
        }

        //=======================================================================
        public static void YUVY422_to_RGB(int[] y, int[] u, int[] v, ref int[] r, ref int[] g, ref int[] b)
        {
            // Loop length follows y, so u, v, r, g and b must be at least as long as y. The
            // products can exceed 0..255 and are not shifted or clamped here.
            int otpt_Vec_Len = y.Length;
            var vec128 = new Vector<int>(128);
            var vec100 = new Vector<int>(100);
            var vec409 = new Vector<int>(409);
            var vec208 = new Vector<int>(208);
            var vec516 = new Vector<int>(516);
            var vecLen = Vector<int>.Count;
            for (int j = 0; j < otpt_Vec_Len; j += vecLen)
            {
                var vecY  = new Vector<int>(y, j);
                var vecU  = new Vector<int>(u, j);
                var vecV  = new Vector<int>(v, j);

                var vecB1 = vecY + vec516 * vecU + vec128;
                var vecG1 = vecY - vec100 * vecU - vec208 * vecV + vec128;
                var vecR1 = vecY + vec409 * vecV + vec128;

                vecB1.CopyTo(b, j);  // Push results to persisted memory...
                vecG1.CopyTo(g, j);  // Push results to persisted memory...
                vecR1.CopyTo(r, j);  // Push results to persisted memory...
            }
            return;
        }

        //=======================================================================
        // max range for 16-bit data: 65,535
        public static void SIMDMinMax(int[] input, out int min, out int max)
        {
            // Whole chunks go through SIMD first, then the tail is scanned one element at a time.
            int vectorCount = Vector<int>.Count;

            min = Int32.MaxValue;
            Vector<int> min_vec = new Vector<int>(Int32.MaxValue);
            max = Int32.MinValue;
            Vector<int> max_vec = new Vector<int>(Int32.MinValue);

            // simd in chunks
            int index = 0;
            for (index = 0; index <= input.Length - vectorCount; index += vectorCount)
            {
                // load new input vector from the array
                Vector<int> vector_newInput = new Vector<int>(input, index);

                // in parallel, compare the new input to the current min & maxa
                min_vec = Vector.Min(vector_newInput, min_vec);
                max_vec = Vector.Max(vector_newInput, max_vec);
            }

            // grab mins from first ${count} items
            min = 65535;
            max = 0;
            for (int i = 0; i < vectorCount; i++)
            {
                min = Math.Min(min, min_vec[i]);
                max = Math.Max(max, max_vec[i]);
            }

            // if there's remaining items, check min and max too
            for (; index < input.Length; index++)
            {
                min = Math.Min(min, input[index]);
                max = Math.Max(max, input[index]);
            }
        }

        //=======================================================================
        public static void SIMDMinMax(short[] input, out short min, out short max)
        {
            // Same chunk-then-tail scheme as the int overload, but reset to the short extremes.
            // Empty input gives min Int16.MaxValue and max Int16.MinValue.
            int vectorCount = Vector<short>.Count;

            min = Int16.MaxValue;
            Vector<short> min_vec = new Vector<short>(Int16.MaxValue);

            max = Int16.MinValue;
            Vector<short> max_vec = new Vector<short>(Int16.MinValue);

            // simd in chunks
            int index = 0;
            for (index = 0; index <= input.Length - vectorCount; index += vectorCount)
            {
                // load new input vector from the array
                Vector<short> vector_newInput = new Vector<short>(input, index);

                // in parallel, compare the new input to the current min & maxa
                min_vec = Vector.Min(vector_newInput, min_vec);
                max_vec = Vector.Max(vector_newInput, max_vec);
            }

            // grab mins from first ${count} items
            min = Int16.MaxValue;
            max = Int16.MinValue;
            for (int i = 0; i < vectorCount; i++)
            {
                min = Math.Min(min, min_vec[i]);
                max = Math.Max(max, max_vec[i]);
            }

            // if there's remaining items, check min and max too
            for (; index < input.Length; index++)
            {
                min = Math.Min(min, input[index]);
                max = Math.Max(max, input[index]);
            }
        }

        //=======================================================================
        public static void SIMDMinMax_FullRange_Jagged(int[][] input, out int min, out int max)
        {

            int rows = input.GetLength(0);

            // 2 mins/row
            int[] rowMinMax = new int[2 * rows];

            for ( int i = 0; i < rows; ++i)
            {
                // load the mins and maxs
                SIMDMinMax(input[i], out rowMinMax[i*2], out rowMinMax[i*2 + 1]);
            }
            // This pass uses the int overload, so its 65535/0 starting values also bound the
            // overall result.
            SIMDMinMax(rowMinMax, out min, out max);

            return;
        }

        //=======================================================================
        // create a new set of min/max pairs per row...
        // value of this function is to determine which rows are really bad (maybe for sending
        // interpolated data to replace)
        public static int[][] SIMDMinMax_ByRow_Jagged(int[][] input)
        {

            int rows = input.GetLength(0);

            // 2 mins/row
            int[][] output = new int[rows][];

            for (int i = 0; i < rows; ++i)
            {
                // load the mins and maxs
                SIMDMinMax(input[i], out int rowMin, out int rowMax);
                output[i] = new int[2];
                output[i][0] = rowMin;
                output[i][1] = rowMax;
            }
            
            return output;
        }

    }
}
