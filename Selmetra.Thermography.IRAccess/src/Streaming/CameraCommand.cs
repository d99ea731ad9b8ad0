/*
 * Holds one parameterless command callback that reports success as a bool.
 */
namespace Selmetra.Thermography.IRAccess.Streaming
{
	public class CameraCommand
	{
		public delegate bool CommandWithBoolParam();

		public CommandWithBoolParam cmdToRun;

	}

}
