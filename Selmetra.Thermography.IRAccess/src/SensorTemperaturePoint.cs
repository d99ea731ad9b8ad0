/*
 * Holds one sensor point's X and Y position, Temperature reading and display color, and renders
 * them as "T(x,y ) = " plus the temperature in Celsius with its unit.
 */
using System.Drawing;
using System.Text;

namespace Selmetra.Thermography.IRAccess
{
	/// <summary>
	/// SensorTemperaturePoint class stores a temperature value and color at a sensor point.
	/// </summary>
	public class SensorTemperaturePoint
	{
		private int x;
		private int y;
		private Temperature temperatureValue;
		private Color pixelColor;


		public SensorTemperaturePoint(int xParam, int yParam, Temperature tvalParam, Color c)
		{
			x = xParam;
			y = yParam;
			// Keeps its own Temperature copied through Celsius; a source still at the unset
			// default stays uninitialized here and renders as an empty string.
			temperatureValue = new Temperature(tvalParam);
			pixelColor = c;
		}

		public SensorTemperaturePoint(int xParam, int yParam)
		{
			x = xParam;
			y = yParam;
			temperatureValue = null;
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

		public Temperature TemperatureValue
		{
			get { return temperatureValue; }
			set { temperatureValue = value; }
		}

		public Color PixelColor
		{
			get { return pixelColor; }
			set { pixelColor = value; }
		}

		public override string ToString()
		{
			StringBuilder sb = new StringBuilder();

			// temperatureValue must be set before this when the two-argument constructor was used,
			// since that constructor leaves it null.
			sb.Append("T(" + x.ToString() + "," + y.ToString() + " ) = " + temperatureValue.ToString());

			return sb.ToString();
		}
	}
}
