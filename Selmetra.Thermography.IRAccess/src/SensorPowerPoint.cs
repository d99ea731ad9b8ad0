/*
 * Holds one sensor point's X and Y position, Power reading and display color, and renders them as
 * "T(x,y ) = " plus the power's own text.
 */
using System.Drawing;
using System.Text;

namespace Selmetra.Thermography.IRAccess
{
	/// <summary>
	/// SensorPowerPoint class stores a power value and color at a sensor point.
	/// </summary>
	public class SensorPowerPoint
	{
		private int x;
		private int y;
        private Power _powerValue;
		private Color pixelColor;


		public SensorPowerPoint(int xParam, int yParam, Power tvalParam, Color c)
		{
			x = xParam;
			y = yParam;
            // Keeps its own Power copied from the argument, so later changes to the caller's
            // object do not reach this point.
            PowerValue = new Power(tvalParam);
			pixelColor = c;
		}

		public SensorPowerPoint(int xParam, int yParam)
		{
			x = xParam;
			y = yParam;
            PowerValue = null;
			pixelColor = Color.Black;
		}

		public int X
		{
			get { return x; }
			set { x = value; }
		}

		public int Y
		{
			get { return y; }
			set { y = value; }
		}

        public Power PowerValue
		{
			get { return _powerValue; }
            set { _powerValue = value; }
		}

		public Color PixelColor
		{
			get { return pixelColor; }
			set { pixelColor = value; }
		}

		public override string ToString()
		{
			StringBuilder sb = new StringBuilder();

            // PowerValue must be set before this when the two-argument constructor was used, since
            // that constructor leaves it null.
            sb.Append("T(" + x.ToString() + "," + y.ToString() + " ) = " + PowerValue.ToString());

			return sb.ToString();
		}
	}
}
