namespace Selmetra.Thermography.IRAccess
{
	/// <summary>
	/// File open flags, combined with IR_IMAGE_OPEN_FLAGS in one open-flags word: the plain open
	/// is read/write, and OpenSilent is the interactive-mode bit that loaders still refuse.
	/// </summary>
	[System.Flags]
	public enum IOOpenFlags
	{
		OpenAsReadWrite = IR_IMAGE_OPEN_FLAGS.NONE,
		OpenSilent = IR_IMAGE_OPEN_FLAGS.ALLOW_INTERACTIVE_MODE
	}
}
