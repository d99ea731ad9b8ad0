/*
 * Extension and static helpers that turn thermal image data into managed arrays and reorient them,
 * treating the first array index as the column (x, width) and the second as the row (y, height).
 * Rotate remaps a 2D array by a multiple of 90 degrees and returns a new array, or the same
 * instance when nothing changes. ConvertToLinearArray flattens a 2D array row by row. The Convert*
 * methods read an IDisposableDataBlock through its raw pointer, element count and rectangle, and
 * copy the values into new arrays, returning null when the block reports no elements.
 */
using System;
using System.Linq;
using Selmetra.Thermography.LibSupport;
using System.Diagnostics.CodeAnalysis;
using System.Drawing;

namespace Selmetra.Thermography.IRAccess.Utilities
{
    public static class MatrixUtilities
    {
        #region public methods

        public static double[,] Rotate(this double[,] db, int rotationAngle)
        {
            return Rotate<double>(db, rotationAngle);
        }

        public static uint[,] Rotate(this uint[,] db, int rotationAngle)
        {
            return Rotate<uint>(db, rotationAngle);
        }

        /// <summary>
        /// Generic rotation that both typed overloads forward to. Width is the length of dimension
        /// 0 and Height the length of dimension 1, so a 90 or 270 turn swaps them in the result.
        /// </summary>
        public static T[,] Rotate<T>(this T[,] db, int rotationAngle)
        {
            T[,] res = null;
            int Width = db.GetUpperBound(0) + 1;
            int Height = db.GetUpperBound(1) + 1;
            int resWidth = Width;
            int resHeight = Height;

            // check for valid rotation angle
            switch (rotationAngle)
            {
                // Angle 0 and any value other than 90, 180 or 270 (for example -90 or 360) return
                // the input array itself rather than a copy, so a caller that later writes to the
                // result also changes the source.
                case 0: // nothing to do here... no rotation
                    return db;
                case 90: // 90 degrees - clockwise
                case 270: // 270 degrees (or -90) - counterclockwise
                    resWidth = Height;
                    resHeight = Width;
                    break;
                case 180: // 180 degrees
                    break;
                default:
                    return db;
            }

            // create rotated result array
            res = new T[resWidth, resHeight];

            // do the actual rotation work by copying the values from the original array rotated accordingly
            int ii;
            int jj;

            switch (rotationAngle)
            {
                case 90: // rotate 90 degrees - clockwise
                    // Each source row j becomes result column Height-1-j, and its cells run down
                    // that column in order of i. For Width 2 and Height 3, db[0,0] lands at
                    // res[2,0] and db[1,2] at res[0,1].
                    ii = Height - 1;
                    for (int j=0; j < Height; j++)
                    {
                        jj = 0;
                        for (int i = 0; i < Width; i++)
                        {
                            res[ii, jj++] = db[i, j];
                        }

                        ii--;
                    }
                    break;

                case 180: // rotate 180 degrees

                    // Both indices are mirrored, so db[i,j] goes to res[Width-1-i, Height-1-j].
                    // For Width 2 and Height 3, db[0,0] ends at res[1,2].
                    jj = Height - 1;
                    for (int j = 0; j < Height; j++)
                    {
                        ii = Width - 1;
                        for (int i = 0; i < Width; i++)
                        {
                            res[ii--, jj] = db[i, j];
                        }

                        jj--;
                    }
                    break;

                case 270: // rotate 270 degrees (-90 degrees) - counterclockwise

                    for (int j = 0; j < Height; j++)
                    {
                        // Source row j becomes result column j, filled from the bottom up. For
                        // Width 2 and Height 3, db[0,0] goes to res[0,1] and db[1,0] to res[0,0].
                        ii = j;
                        jj = Width - 1;
                        for (int i = 0; i < Width; i++)
                        {
                            res[ii, jj--] = db[i, j];
                        }
                    }
                    break;
                
                // Cannot be reached, because the first switch already returned for every other
                // angle.
                default:
                    return db;
            }

            // return the rotated array
            return res;
        }

        public static double[] ConvertToLinearArray<T>(double[,] db)
        {
            return db.ConvertToLinearArray<double>();
        }

        public static uint[] ConvertToLinearArray<T>(uint[,] db)
        {
            return db.ConvertToLinearArray<uint>();
        }

        /// <summary>
        /// The first index varies fastest, so db[i,j] ends up at j*Width+i. For Width 3, db[2,1] is
        /// at position 5.
        /// </summary>
        public static T[] ConvertToLinearArray<T>(this T[,] db)
        {
            T[] res = null;
            int Width = db.GetUpperBound(0) + 1;
            int Height = db.GetUpperBound(1) + 1;
            int k = 0;

            // create linear array
            res = new T[Width * Height];

            // copy values
            for (int j = 0; j < Height; j++)
            {
                for (int i = 0; i < Width; i++)
                {
                    res[k++] = db[i, j];
                }
            }

            // return the linear array
            return res;
        }

        [SuppressMessage("Microsoft.Globalization", "CA1305:SpecifyIFormatProvider", MessageId = "System.Int32.ToString")]
        public static double[] ConvertToDoubleArray(IDisposableDataBlock db)
        {
            double[] res = null;

            // The pointer is read as packed 8-byte doubles whatever the element size, and
            // GetNumElements values are read, so the block must hold at least that many doubles.
            int size = db.GetBlockSizeBytes();
            IntPtr dataPtr = db.GetDataPtrDirectCLI();
            int elemSize = db.GetElementSizeBytes();
            int numElems = db.GetNumElements();
            int y;

            if (numElems > 0)
            {
                res = new Double[numElems];

                unsafe
                {
                    double* pval = (double*)dataPtr.ToPointer();

                    y = 0;
                    for (int i = 0; i < numElems; i++)
                    {
                        res[i] = pval[y++];
                    }
                }
            }

            return res;
        }

        [SuppressMessage("Microsoft.Globalization", "CA1305:SpecifyIFormatProvider", MessageId = "System.Int32.ToString")]
        public static double[,] ConvertTo2DArray_double(IDisposableDataBlock db)
        {
            double[,] res = null;

            int size = db.GetBlockSizeBytes();
            // The rectangle's size, not the element count, sets the shape of the result. Exactly
            // w*h values are read from the buffer, with x advancing fastest, so the buffer is
            // taken as rows of width w.
            Rectangle rect = db.GetAssociatedRectangle();
            int w = rect.Size.Width;
            int h = rect.Size.Height;
            int x = 0;
            IntPtr dataPtr = db.GetDataPtrDirectCLI();
            int elemSize = db.GetElementSizeBytes();
            int numElems = db.GetNumElements();

            if (numElems > 0)
            {
                res = new Double[w, h];
                unsafe
                {
                    switch (elemSize)
                    {
                        // Four-byte elements are read as floats and widened to double. Any element
                        // size other than 4 or 8 leaves the w-by-h array at all zeros instead of
                        // returning null.
                        case 4: // single float
                            float* pvalf = (float*)dataPtr;

                            for (int j = 0; j < h; j++)
                            {
                                for (int i = 0; i < w; i++)
                                {
                                    res[i, j] = pvalf[x++];
                                }
                            }
                            break;

                        case 8: // double
                            double* pvald = (double*)dataPtr;

                            for (int j = 0; j < h; j++)
                            {
                                for (int i = 0; i < w; i++)
                                {
                                    res[i, j] = pvald[x++];
                                }
                            }

                            break;
                        default:
                            break;
                    }
                }
            }

            return res;
        }

        [SuppressMessage("Microsoft.Globalization", "CA1305:SpecifyIFormatProvider", MessageId = "System.Int32.ToString")]
        public static uint[,] ConvertTo2DArray_uint32(IDisposableDataBlock db)
        {
            uint[,] res = null;

            int size = db.GetBlockSizeBytes();
            Rectangle rect = db.GetAssociatedRectangle();
            int w = rect.Size.Width;
            int h = rect.Size.Height;
            int x = 0;
            IntPtr dataPtr = db.GetDataPtrDirectCLI();
            int elemSize = db.GetElementSizeBytes();
            int numElems = db.GetNumElements();

            if (numElems > 0)
            {
                res = new uint[w, h];
                unsafe
                {
                    // Only 4-byte elements are copied. For any other size the caller gets a w-by-h
                    // array of zeros, which cannot be told apart from real zero readings.
                    if (elemSize == 4) // uint32
                    {
                        uint* pval = (uint*)dataPtr;

                        for (int j = 0; j < h; j++)
                        {
                            for (int i = 0; i < w; i++)
                            {
                                res[i, j] = pval[x++];
                            }
                        }
                    }
                }
            }

            return res;

        }

        [SuppressMessage("Microsoft.Globalization", "CA1305:SpecifyIFormatProvider", MessageId = "System.Int32.ToString")]
        public static float[] ConvertToSingleArray(IDisposableDataBlock db)
        {
            float[] res = null;

            int size = db.GetBlockSizeBytes();
            IntPtr dataPtr = db.GetDataPtrDirectCLI();
            int elemSize = db.GetElementSizeBytes();
            int numElems = db.GetNumElements();

            if (numElems > 0)
            {
                res = new float[numElems];

                unsafe
                {
                    // The values are read as packed 4-byte floats whatever the block's element
                    // size, by moving the pointer forward one element per step.
                    float* pval = (float*)dataPtr;
                    for (int i = 0; i < numElems;i++)
                    {
                        res[i] = pval[0];
                        pval++;
                    }
                }
            }

            return res;
        }


        [SuppressMessage("Microsoft.Globalization", "CA1305:SpecifyIFormatProvider", MessageId = "System.Int32.ToString")]
        public static uint[] ConvertToUInt32Array(IDisposableDataBlock db)
        {
            uint[] res = null;

            int size = db.GetBlockSizeBytes();
            IntPtr dataPtr = db.GetDataPtrDirectCLI();
            int elemSize = db.GetElementSizeBytes();
            int numElems = db.GetNumElements();

            if (numElems > 0)
            {
                res = new uint[numElems];

                unsafe
                {
                    // The raw buffer is read as unsigned 32-bit values, GetNumElements of them in
                    // order, without checking the element size.
                    uint* pval = (uint*)dataPtr;
                    for (int i = 0; i < numElems; i++)
                    {
                        res[i] = pval[i];
                    }
                }
            }

            return res;
        }

        #endregion
    }
}
