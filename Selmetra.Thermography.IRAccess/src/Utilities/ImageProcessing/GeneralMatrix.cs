using System;

namespace Selmetra.Thermography.IRAccess.Utilities.ImageProcessing
{
    /// <summary>
    /// A dense matrix of doubles with element access and the matrix product.
    /// </summary>
    public class GeneralMatrix
    {
        private readonly double[,] _a;

        /// <summary>An m by n matrix of zeros.</summary>
        public GeneralMatrix(int m, int n)
        {
            _a = new double[m, n];
        }

        /// <summary>
        /// A matrix of m rows filled row by row from vals; vals.Length must be a multiple of m.
        /// </summary>
        public GeneralMatrix(double[] vals, int m)
        {
            if (m <= 0 || vals.Length % m != 0)
                throw new ArgumentException("Array length must be a multiple of m.");
            int n = vals.Length / m;
            _a = new double[m, n];
            for (int i = 0; i < m; i++)
                for (int j = 0; j < n; j++)
                    _a[i, j] = vals[i * n + j];
        }

        public int RowDimension => _a.GetLength(0);

        public int ColumnDimension => _a.GetLength(1);

        public double this[int i, int j]
        {
            get { return _a[i, j]; }
            set { _a[i, j] = value; }
        }

        /// <summary>The product this * b.</summary>
        public GeneralMatrix Multiply(GeneralMatrix b)
        {
            if (b.RowDimension != ColumnDimension)
                throw new ArgumentException("Matrix inner dimensions must agree.");
            GeneralMatrix c = new GeneralMatrix(RowDimension, b.ColumnDimension);
            for (int i = 0; i < RowDimension; i++)
                for (int j = 0; j < b.ColumnDimension; j++)
                {
                    double s = 0;
                    for (int k = 0; k < ColumnDimension; k++)
                        s += _a[i, k] * b._a[k, j];
                    c._a[i, j] = s;
                }
            return c;
        }
    }
}
