using System;
using System.Drawing;

namespace Selmetra.Thermography.LibSupport
{
	/// <summary>
	/// A block of native memory holding a matrix of elements (temperatures or colours) for a
	/// rectangle of the sensor; disposing it frees the memory.
	/// </summary>
	public interface IDisposableDataBlock : IDisposable
	{
		int GetBlockSizeBytes();
		int GetElementSizeBytes();
		int GetNumElements();
		IntPtr GetDataPtrDirectCLI();
		Rectangle GetAssociatedRectangle();
	}
}
