/*
 * Builds boolean structuring elements on top of ImageBool, each carrying an origin that defaults
 * to the middle cell. Square and Plus are factory methods for common shapes.
 */
namespace Selmetra.Thermography.Utils
{
    using System.Drawing;

    public class StructuringElementBool : ImageBool
    {
        private Point origin;

        public StructuringElementBool(int width, int height)
            : base(width, height, true)
        {
            // Integer division puts the origin in the middle: size 5 gives (2,2), and even size 4
            // also gives (2,2), one step past the centre line.
            origin = new Point(width / 2, height / 2);
        }

        public Point Origin
        {
            get { return origin; }
            set { origin = value; }
        }

        public static StructuringElementBool Square(int size)
        {
            return new StructuringElementBool(size, size);
        }

        public static StructuringElementBool Plus(int size)
        {
            StructuringElementBool result = new StructuringElementBool(size, size);
            // Everything is cleared first so that only the cross drawn below is true.
            result.SetAll(false);

            int width = result.Width;
            int height = result.Height;

            for (int i = 0; i < width; i++)
            {
                // The first index is the column, so this fills the row at Origin.Y; for size 5 the
                // row and column share the centre cell, leaving 9 true cells.
                result.Data[i, result.Origin.Y] = true;
            }
            for (int i = 0; i < height; i++)
            {
                result.Data[result.Origin.X, i] = true;
            }

            return result;
        }

        public override string ToString()
        {
            return "StructuringElementBool: " + base.ToString();
        }
    }
}
