/*
 * Defines two enums: image sort order, by image time or file name, and window arrangement,
 * cascaded or tiled.
 */
using System;

namespace Selmetra.Thermography.SmartView
{
	[Serializable]
	public enum ImageSortMode
	{
		ImageTime,
		FileName
	}

	public enum WindowArrangement
	{
		Cascaded,
		Tiled
	}
}
