/*
 * Presents a flat array as a row-major two-dimensional grid without copying it, so writes through
 * the indexer change the caller's own array.
 */
#region Using directives

using System;
using System.Drawing;

#endregion

namespace Selmetra.Thermography.SmartView.GeminiPlugIn
{
    public class Convert1Dto2DArray<T>
    {
        T[] array;
        Size size;

        public Convert1Dto2DArray(T[] array, Size size)
        {
            // The array may be longer than width times height; only a shorter one is rejected.
            if ( array.Length < size.Width * size.Height)
            {
                throw new ArgumentException("Mismatch between array.Length and size");
            }
            this.array = array;
            this.size = size;
        }

        public Convert1Dto2DArray(T[] array, int width, int height)
        {
            if (array.Length < (width * height))
            {
                throw new ArgumentException("Mismatch between array.Length and width * height");
            }
            this.array = array;
            this.size = new Size(width, height);
        }

        /// <summary>
        /// Row r starts at r * Width, so with width 4 element [2,1] is array[9]. Only the flat
        /// array's bounds are checked, so a column past Width reads into the next row.
        /// </summary>
        public T this[int r, int c]
        {
            get
            { return array[r * this.size.Width + c]; }

            set
            { array[r * this.size.Width + c] = value; }
        }
    }
}
