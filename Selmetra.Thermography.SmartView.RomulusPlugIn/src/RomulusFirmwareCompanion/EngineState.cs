namespace RomulusFirmwareCompanion
{
	/// <summary>Connection state of the EngineManager's camera.</summary>
	public enum EngineState
	{
		NOT_CONNECTED,
		ENGINE_CONNECTED_WINUSB,
		ENGINE_CONNECTED_TESTBOARD
	}
}
