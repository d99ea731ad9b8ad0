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
			WaveFormatEx		format;
			int					numFmts;
			int					index;
			WaveFormatEx[]		formats;
			int					nextIndex;

			formats = WaveFormatPCM.GeneratePossibleFormats();
			numFmts = formats.Length;
			index = 0;
			nextIndex = 1;
			if (index < numFmts)
			{
				do
				{
					format = formats[index];
					if (format == null)
					{
						index++;
						nextIndex++;
						continue;
					}
					// Relies on an implicit conversion from WaveFormatEx to the native
					// WAVEFORMATEX struct.
					AudioAPI.WAVEFORMATEX wvfmtex = formats[index];
					IntPtr waveHandle	= IntPtr.Zero;
					// 1 = WAVE_FORMAT_QUERY
					if (AudioAPI.waveOutOpen(ref waveHandle, new IntPtr(waveDeviceId), ref wvfmtex, IntPtr.Zero, IntPtr.Zero, AudioAPI.WAVE_FORMAT_QUERY) == 0)
					{
						index++;
						nextIndex++;
						continue;
					}
					if (nextIndex < numFmts)
					{
						// A rejected format is dropped by shifting the tail one slot left over it,
						// so index is not advanced and the shifted-in entry is tested next.
						Array.ConstrainedCopy(formats, nextIndex, formats, index, numFmts - index - 1);
					}
					numFmts--;
				}
				while(index < numFmts);
			}
			int numAllFmts = formats.Length;
			if (numFmts < numAllFmts)
			{
				// Clears the stale tail left by the shifts so no entry past numFmts still refers to a
				// format.
				Array.Clear(formats, numFmts, numAllFmts - numFmts);
			}
			_numFmts = numFmts;
			_pos = -1;
			_formats = formats;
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
