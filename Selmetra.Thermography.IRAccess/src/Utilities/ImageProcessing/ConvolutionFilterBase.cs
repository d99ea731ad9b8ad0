namespace Selmetra.Thermography.IRAccess.Utilities.ImageProcessing
{
	/// <summary>
	/// Base class to support Convolution-based filters.
	/// </summary>
	public abstract class ConvolutionFilterBase
	{
		/// <summary>
		/// Filters expose a kernel plus a Factor multiplier and Bias offset applied to each
		/// weighted sum.
		/// </summary>
		public abstract string FilterName { get; }
		public abstract double Factor { get; set; }
		public abstract double Bias { get; set; }
		public abstract double[,] FilterMatrix { get; }

		protected ConvolutionFilterBase()
		{
		}
	}
}
