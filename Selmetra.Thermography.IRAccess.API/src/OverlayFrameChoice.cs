namespace Selmetra.Thermography.IRAccess
{
	/// <summary>
	/// Layers that IRMovie.GetOverlays builds; the bits are tested one by one, so they combine.
	/// </summary>
	[System.Flags]
	public enum OverlayFrameChoice
	{
		BackgroundImage = 1,
		MarkerOverlay = 2,
		PaletteOverlay = 4,
		ALL = BackgroundImage | MarkerOverlay | PaletteOverlay
	}
}
