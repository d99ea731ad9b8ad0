/*
 * Owns at most one IRPaletteScaleProxyRomulusInternal and disposes it when the holder is disposed
 * or when reset replaces it with a different object. GetHandle hands out the current object while
 * the holder keeps ownership of it.
 */
using System;

namespace ClrMarshal
{
	internal class HandleHolder4 : IDisposable
	{
		private void DisposeHandle()
		{
			Selmetra.Thermography.IRImage.IRMovieObjectRomulus.IRPaletteScaleProxyRomulusInternal handle = m_handle;
			if ((handle != null ? 1 : 0) != 0)
			{
				Selmetra.Thermography.IRImage.IRMovieObjectRomulus.IRPaletteScaleProxyRomulusInternal toDispose = handle;
				if (toDispose != null)
				{
					toDispose.Dispose();
				}
			}
		}

		protected virtual void Dispose(bool disposing)
		{
			if (disposing)
			{
				this.DisposeHandle();
			}
		}

		public void Dispose()
		{
			this.Dispose(true);
			GC.SuppressFinalize(this);
		}

		public HandleHolder4()
		{
			this.m_handle = null;
		}

		public Selmetra.Thermography.IRImage.IRMovieObjectRomulus.IRPaletteScaleProxyRomulusInternal GetHandle()
		{
			return this.m_handle;
		}

		/// <summary>
		/// Passing the object already held does nothing, so it is not disposed while still in use.
		/// Any other value, including null, first disposes the old object and then takes ownership
		/// of the new one.
		/// </summary>
		public void reset(Selmetra.Thermography.IRImage.IRMovieObjectRomulus.IRPaletteScaleProxyRomulusInternal _new_ptr)
		{
			Selmetra.Thermography.IRImage.IRMovieObjectRomulus.IRPaletteScaleProxyRomulusInternal handle = this.m_handle;
			if (handle != _new_ptr)
			{
				int hasHandle;
				if (handle != null)
				{
					hasHandle = 1;
				}
				else
				{
					hasHandle = 0;
				}
				if ((byte)hasHandle != 0)
				{
					Selmetra.Thermography.IRImage.IRMovieObjectRomulus.IRPaletteScaleProxyRomulusInternal toDispose = handle;
					if (toDispose != null)
					{
						toDispose.Dispose();
					}
				}
				this.m_handle = _new_ptr;
			}
		}

		private Selmetra.Thermography.IRImage.IRMovieObjectRomulus.IRPaletteScaleProxyRomulusInternal m_handle;
	}
}
