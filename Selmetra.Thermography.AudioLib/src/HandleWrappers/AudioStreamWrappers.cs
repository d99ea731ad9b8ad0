/*
 * Each of the three wrappers holds at most one disposable object and disposes it when the wrapper
 * itself is disposed. WaveFileHandle also has release, which hands the object back and empties the
 * wrapper. The GladiatorAudioStream constructors use that pair inside a using block: the wave file
 * is disposed only if a step before release throws, and after a successful release the wrapper
 * disposes nothing. MemoryStreamHandle starts empty and is filled through reset.
 */
using System;
using System.IO;
using Selmetra.Thermography.AudioLib;

namespace HandleWrappers
{
	/// <summary>
	/// Wrapper around WaveFile class. Emulates msclr::auto_handle generic class' beaviour.
	/// </summary>
	internal class WaveFileHandle : IDisposable
	{
		public WaveFileHandle(WaveFile _ptr)
		{
			m_handle = _ptr;
		}

		public WaveFile GetWaveFile()
		{
			return m_handle;
		}

		public WaveFile op_MemberSelection()
		{
			return m_handle;
		}

		/// <summary>
		/// Clearing the field passes ownership to the caller, so the later Dispose skips the
		/// object; a second call returns null.
		/// </summary>
		public WaveFile release()
		{
			WaveFile _tmp = m_handle;
			m_handle = null;
			return _tmp;
		}

		protected virtual void Dispose(bool disposing)
		{
			if (disposing)
			{
				this.DisposeHandle();
			}
		}

		private void DisposeHandle()
		{
			WaveFile _tmp = this.m_handle;
			if (_tmp != null)
			{
				((IDisposable)_tmp).Dispose();
			}
		}

		private bool valid()
		{
			return this.m_handle != null;
		}

		public void Dispose()
		{
			this.Dispose(true);
			GC.SuppressFinalize(this);
		}

		private WaveFile m_handle;
	}

	/// <summary>
	/// Wrapper around PCMAudioConverter class. Emulates msclr::auto_handle generic class' beaviour.
	/// </summary>
	internal class PCMConverterHandle : IDisposable
	{
		public PCMConverterHandle(PCMAudioConverter _ptr)
		{
			m_handle = _ptr;
		}

		public PCMAudioConverter GetConverter()
		{
			return m_handle;
		}

		protected virtual void Dispose(bool disposing)
		{
			if (disposing)
			{
				this.DisposeHandle();
			}
		}

		private void DisposeHandle()
		{
			// This wrapper has no release, so a non-null converter is disposed together with the
			// wrapper.
			PCMAudioConverter _tmp = this.m_handle;
			if (_tmp != null)
			{
				((IDisposable)_tmp).Dispose();
			}
		}

		private bool valid()
		{
			return this.m_handle != null;
		}

		public void Dispose()
		{
			this.Dispose(true);
			GC.SuppressFinalize(this);
		}

		private PCMAudioConverter m_handle;
	}

	/// <summary>
	/// Wrapper around MemoryStream class. Emulates msclr::auto_handle generic class' beaviour.
	/// </summary>
	internal class MemoryStreamHandle : IDisposable
	{
		public MemoryStreamHandle()
		{
			this.m_handle = null;
		}

		public MemoryStream op_MemberSelection()
		{
			return this.m_handle;
		}

		/// <summary>
		/// Passing the stream already held does nothing, so it is not disposed; otherwise the old
		/// stream is disposed first, and passing null only disposes and empties the wrapper.
		/// </summary>
		public void reset(MemoryStream _new_ptr)
		{
			MemoryStream _old = this.m_handle;
			if (_old != _new_ptr)
			{
				if (_old != null)
				{
					((IDisposable)_old).Dispose();
				}
				this.m_handle = _new_ptr;
			}
		}

		protected virtual void Dispose(bool disposing)
		{
			if (disposing)
			{
				this.DisposeHandle();
			}
		}

		private void DisposeHandle()
		{
			MemoryStream _tmp = this.m_handle;
			if (_tmp != null)
			{
				((IDisposable)_tmp).Dispose();
			}
		}

		private bool valid()
		{
			return this.m_handle != null;
		}

		public void Dispose()
		{
			this.Dispose(true);
			GC.SuppressFinalize(this);
		}

		private MemoryStream m_handle;
	}
}
