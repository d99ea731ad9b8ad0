/*
 * Pairs a frame number with a handle to that frame's packed data. Disposing clears the block held
 * by the handle and then disposes the handle itself.
 */
using System;
using System.Runtime.ExceptionServices;
using System.Runtime.InteropServices;
using ClrMarshal;
using Selmetra.Thermography.LibSupport1;

namespace Selmetra.Thermography.IS2;

internal class FrameCacheEntry : IDisposable
{
	public int frameNum;

	public readonly MemoryBlockHandle packedData;

	// A free slot: no frame (-1) and no data.
	public FrameCacheEntry()
	{
		frameNum = -1;
		packedData = new MemoryBlockHandle();
	}

	[HandleProcessCorruptedStateExceptions]
	protected virtual void Dispose([MarshalAs(UnmanagedType.U1)] bool disposing)
	{
		if (disposing)
		{
			try
			{
				// The handle's own Dispose sits in finally, so it still runs if clearing the block
				// throws.
				packedData.reset((MemoryBlock)null);
			}
			finally
			{
				((IDisposable)packedData).Dispose();
			}
		}
	}

	public void Dispose()
	{
		Dispose(disposing: true);
		GC.SuppressFinalize(this);
	}
}
