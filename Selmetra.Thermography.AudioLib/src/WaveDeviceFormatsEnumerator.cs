using System;
using System.Collections;

namespace Selmetra.Thermography.AudioLib
{
	/// <summary>
	/// Filters the candidate formats down to those the given output device accepts; only the first
	/// _numFmts entries of _formats are live.
	/// </summary>
	internal class WaveDeviceFormatsEnumerator: 
		IEnumerator, 
		IEnumerable
	{
		int _numFmts;
		int _pos;
		WaveFormatEx[] _formats;

		internal WaveDeviceFormatsEnumerator(int waveDeviceId)
		{
			WaveFormatEx		ef;
			int					nf;
			int					index;
			WaveFormatEx[]		fa;
			int					nw;

			fa = WaveFormatPCM.GeneratePossibleFormats();
			nf = fa.Length;
			index = 0;
			nw = 1;
			if (index < nf)
			{
				do
				{
					ef = fa[index];
					if (ef == null)
					{
						index++;
						nw++;
						continue;
					}
					// Relies on an implicit conversion from WaveFormatEx to the native
					// WAVEFORMATEX struct.
					AudioAPI.WAVEFORMATEX wvfmtex = fa[index];
					IntPtr intr	= IntPtr.Zero;
					// 1 = WAVE_FORMAT_QUERY
					if (AudioAPI.waveOutOpen(ref intr, new IntPtr(waveDeviceId), ref wvfmtex, IntPtr.Zero, IntPtr.Zero, 1u) == 0)
					{
						index++;
						nw++;
						continue;
					}
					if (nw < nf)
					{
						// A rejected format is dropped by shifting the tail one slot left over it,
						// so index is not advanced and the shifted-in entry is tested next.
						Array.ConstrainedCopy(fa, nw, fa, index, nf - index - 1);
					}
					nf--;
				}
				while(index < nf);
			}
			int nd = fa.Length;
			if (nf < nd)
			{
				// Clears the stale tail left by the shifts so no entry past nf still refers to a
				// format.
				Array.Clear(fa, nf, nd - nf);
			}
			_numFmts = nf;
			_pos = -1;
			_formats = fa;
			return;
		}

		public virtual bool MoveNext()
		{
			int i = _pos + 1;
			if (i >= _numFmts)
			{
				return false;
			}
			// The position starts before the first entry, so the first MoveNext makes Current the
			// first entry.
			_pos = i;
			return true;
		}

		public virtual void Reset()
		{
			_pos = -1;
			return;
		}

		public virtual object Current
		{
			get
			{
				int i = _pos;
				if (i < 0 || i >= _numFmts)
				{
					// Returns null before the first MoveNext and once the position passes the
					// accepted count instead of throwing.
					return null;
				}
				return _formats[i];
			}
		}

		/// <summary>
		/// Returns this instance, so every enumeration shares and advances one position.
		/// </summary>
		public virtual IEnumerator GetEnumerator()
		{
			return this;
		}
	}
}
