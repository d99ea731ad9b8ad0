/*
 * Holds three double components as a mutable value type, with a copying constructor and a text
 * form in braces.
 */
namespace Selmetra.Thermography.IRAccess.Utilities.ImageProcessing
{
	public struct ColorTriple
	{
		public double value1;
		public double value2;
		public double value3;

		public ColorTriple(ColorTriple original)
		{
			value1 = original.value1;
			value2 = original.value2;
			value3 = original.value3;
		}

		public ColorTriple(double param1, double param2, double param3)
		{
			value1 = param1;
			value2 = param2;
			value3 = param3;
		}

		/// <summary>
		/// Each component is formatted with the current culture's default number format, so the
		/// separators can vary, for example {1, 0.5, 2}.
		/// </summary>
		public override string ToString()
		{
			return "{" + value1.ToString() + ", " + value2.ToString() + ", " + value3.ToString() + "}";
		}
	}
}
