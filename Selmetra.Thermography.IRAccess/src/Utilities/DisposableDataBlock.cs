/*
 * Copies a managed two-dimensional array into unmanaged memory from Marshal.AllocCoTaskMem and
 * exposes the pointer with its size and shape, releasing the memory on Dispose. The first array
 * index is the column and the second the row, and data is written row by row. Element (column c,
 * row r) therefore sits at byte offset (r * columns + c) * elementSize.
 */
using System;
using System.Runtime.InteropServices;
using Selmetra.Thermography.LibSupport;
using Selmetra.Thermography.IRAccess.ProtocolBuffers;
using System.Drawing;

namespace Selmetra.Thermography.IRAccess.Utilities
{
    public class DisposableDataBlock : IDisposableDataBlock, IDisposable
    {
        private IntPtr _block = IntPtr.Zero;
        private int _elementSize;
        private int _columns;
        private int _rows;

        /// <summary>
        /// Stores floats as 8-byte doubles when convertTempsToDoubles is set, otherwise as 4-byte
        /// floats. A float[3,2] gives 3 columns, 2 rows, 6 elements and 48 or 24 bytes.
        /// </summary>
        public static DisposableDataBlock New(bool convertTempsToDoubles, float[,] data)
        {
            DisposableDataBlock dataBlock = new DisposableDataBlock();

            dataBlock._columns = data.GetLength(0);
            dataBlock._rows = data.GetLength(1);
            int numElements = dataBlock._columns * dataBlock._rows;

            if (convertTempsToDoubles)
            {
                dataBlock._elementSize = 8;
                numElements *= dataBlock._elementSize;
                dataBlock._block = GetMemoryBlock(numElements);
                unsafe
                {
                    double* p = (double*)dataBlock._block;
                    for (int row = 0; row < dataBlock._rows; row++)
                    {
                        for (int column = 0; column < dataBlock._columns; column++)
                        {
                            *p = data[column, row];
                            p++;
                        }
                    }
                }
            }
            else
            {
                dataBlock._elementSize = 4;
                numElements *= dataBlock._elementSize;
                dataBlock._block = GetMemoryBlock(numElements);
                unsafe
                {
                    float* p = (float*)dataBlock._block;
                    for (int row = 0; row < dataBlock._rows; row++)
                    {
                        for (int column = 0; column < dataBlock._columns; column++)
                        {
                            *p = data[column, row];
                            p++;
                        }
                    }
                }
            }
            return dataBlock;
        }

        /// <summary>
        /// Integer variant, always 4 bytes per element.
        /// </summary>
        public static DisposableDataBlock New(int[,] data)
        {
            DisposableDataBlock dataBlock = new DisposableDataBlock();

            dataBlock._columns = data.GetLength(0);
            dataBlock._rows = data.GetLength(1);
            int numElements = dataBlock._columns * dataBlock._rows;

            dataBlock._elementSize = 4;
            numElements *= dataBlock._elementSize;
            dataBlock._block = GetMemoryBlock(numElements);
            unsafe
            {
                int* p = (int*)dataBlock._block;
                for (int row = 0; row < dataBlock._rows; row++)
                {
                    for (int column = 0; column < dataBlock._columns; column++)
                    {
                        *p = data[column, row];
                        p++;
                    }
                }
            }

            return dataBlock;
        }

        #region IDisposableDataBlock Members

        protected DisposableDataBlock()
        {
        }

        /// <summary>
        /// The pointer is cleared under the lock before freeing, so a second Dispose frees
        /// IntPtr.Zero, which FreeCoTaskMem ignores. _elementSize is kept, so GetElementSizeBytes
        /// still answers while the block size and element count drop to 0.
        /// </summary>
        public void Dispose()
        {
            lock (this)
            {
                IntPtr p = _block;
                _block = IntPtr.Zero;
                Marshal.FreeCoTaskMem(p);
                _columns = _rows = 0;
            }
        }

        private static IntPtr GetMemoryBlock(int numberOfBytes)
        {
            return Marshal.AllocCoTaskMem(numberOfBytes);
        }

        /// <summary>
        /// Matches the byte count allocated by New until Dispose zeroes the dimensions.
        /// </summary>
        public int GetBlockSizeBytes()
        {
            return _rows * _columns * _elementSize;
        }

        public int GetElementSizeBytes()
        {
            return _elementSize;
        }

        public int GetNumElements()
        {
            return _rows * _columns;
        }

        public BlockOrganization GetBlockOrganization()
        {
            return BlockOrganization.MatrixOrganization;
        }

        /// <summary>
        /// Returns IntPtr.Zero after Dispose; the memory behind a pointer obtained earlier is freed
        /// at that point.
        /// </summary>
        public IntPtr GetDataPtrDirectCLI() { return _block; }

        /// <summary>
        /// Width is the column count and height the row count, both 0 after Dispose.
        /// </summary>
        public Rectangle GetAssociatedRectangle()
        {
            return new Rectangle(0, 0, _columns, _rows);
        }

        #endregion
    }
}
