/*
 * Declares an internal class that has only an empty constructor and holds no state.
 */
using System.Runtime.CompilerServices;
using System.Runtime.ConstrainedExecution;
using System.Runtime.ExceptionServices;

namespace Selmetra.Thermography.IS2;

internal class FelicsCompressor
{
	public FelicsCompressor()
	{
	}
}
