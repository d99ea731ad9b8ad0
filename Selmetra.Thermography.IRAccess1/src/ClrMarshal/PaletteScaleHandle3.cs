/*
 * Holds at most one palette scale proxy and disposes it when a different proxy replaces it or when
 * this holder is disposed. GetHandle exposes the current proxy without giving up ownership.
 */
using System;

namespace ClrMarshal
{
	internal partial class PaletteScaleHandle3 : IDisposable
	{
		private Selmetra.Thermography.IRImage.IRImageNemesis.IRPaletteScaleProxyNemesisInternal m_handle;

		private void DestroyHandle()
		{
			var iiPalette = m_handle;
			if (iiPalette != null)
			{
				((IDisposable)iiPalette).Dispose();
			}
		}

		[return: System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.U1)]
		private bool valid()
		{
			return m_handle != null;
		}

		protected virtual void Dispose([System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.U1)] bool disposing)
		{
			if (disposing)
				DestroyHandle();
		}

		public void Dispose()
		{
			Dispose(true);
			GC.SuppressFinalize(this);
		}

		public PaletteScaleHandle3()
		{
			m_handle = null;
		}

		public Selmetra.Thermography.IRImage.IRImageNemesis.IRPaletteScaleProxyNemesisInternal GetHandle()
		{
			return m_handle;
		}

		public void reset(Selmetra.Thermography.IRImage.IRImageNemesis.IRPaletteScaleProxyNemesisInternal _new_ptr)
		{
			var m_ptr = m_handle;
			// Compares references only: passing the proxy already held does nothing, so it is not
			// disposed while still stored.
			if ((object)m_ptr != (object)_new_ptr)
			{
				if (m_ptr != null)
				{
					var irPaletteScaleProxy = m_ptr;
					if (irPaletteScaleProxy != null)
					{
						((IDisposable)irPaletteScaleProxy).Dispose();
					}
				}
				// Stores the new proxy even when it is null, which leaves the holder empty.
				m_handle = _new_ptr;
			}
		}
	}
}
