/*
 * Holds one pinned PCM data block and its pinned wave header, so the waveOut functions can keep
 * their addresses while the block plays. A cycle runs Prepare, which refills the block from an
 * AudioDataStream and prepares the header, then SubmitForPlayback, which queues it. Unprepare or
 * Reset releases the header before reuse, and Dispose frees the pins.
 */
using System;
using System.Diagnostics;
using System.Runtime.InteropServices;
namespace Selmetra.Thermography.AudioLib
{
	internal class PCMAudioPlaybackBuffer : IDisposable
	{
		private GCHandle _hdrHandle;
		private GCHandle _bufferHandle;
		private AudioAPI.WaveHdr _hdr;
		private byte[] _buffer;
		/// <summary>
		/// Playback time of the bytes loaded by the last successful Prepare; zero after Unprepare
		/// or Reset.
		/// </summary>
		private int _preparedDurationMs;
		internal bool IsPrepared
		{
			get
			{
				// Tests bit 1 (value 2) of the low byte of the header flags.
				return ((byte)_hdr.dwFlags >> 1 & 0x1u) != 0;
			}
		}
		internal bool IsQueued
		{
			get
			{
				return _hdr.IsQueued;
			}
		}
		internal bool IsDone
		{
			get
			{
				return _hdr.IsDone;
			}
		}
		internal PCMAudioPlaybackBuffer(int bufferSize)
		{
			Debug.Assert(1 <= bufferSize && bufferSize <= int.MaxValue);
			AudioAPI.WaveHdr wH = new AudioAPI.WaveHdr();
            // WaveHdr is a reference type, so Target returns the same pinned object and _hdr
            // points at memory that will not move.
            _hdrHandle = GCHandle.Alloc(wH, GCHandleType.Pinned);
			_bufferHandle = GCHandle.Alloc(new byte[bufferSize], GCHandleType.Pinned);
			_buffer = (byte[])_bufferHandle.Target;
            _hdr = (AudioAPI.WaveHdr)_hdrHandle.Target;
		}
		internal void Reset(IntPtr waveHandle)
		{
			Debug.Assert(waveHandle != IntPtr.Zero);
				if (IsPrepared)
				{
					// Unlike Unprepare, this rewrites the flags to not-queued and done before
					// unpreparing.
					_hdr.ClearQueuedAndSetDoneFlags();
					int error = AudioAPI.waveOutUnprepareHeader(waveHandle, _hdr, (uint)AudioAPI.WaveHdr.MarshalSize);
					if (error != 0)
					{
						AudioAPI.ThrowMMException(error);
					}
				}
				_hdr.ClearHeader();
				_preparedDurationMs = 0;
		}
		internal void ClearQueuedAndSetDoneFlags()
		{
			_hdr.ClearQueuedAndSetDoneFlags();
		}
		internal int PreparedDurationMs
		{
			get
			{
				return _preparedDurationMs;
			}
		}
		internal void Unprepare(IntPtr waveHandle)
		{
			Debug.Assert(waveHandle != IntPtr.Zero);
			// A done header is unprepared as well; any other unprepared header skips the API call
			// but is still cleared.
			if (IsPrepared || _hdr.IsDone)
			{
				int error;
				Debug.Assert(_hdr.IsQueued == false);
				error = AudioAPI.waveOutUnprepareHeader(waveHandle, _hdr, (uint)AudioAPI.WaveHdr.MarshalSize);
				if (error != 0)
				{
					AudioAPI.ThrowMMException(error);
				}
			}
			_hdr.ClearHeader();
			_preparedDurationMs = 0;
		}
		internal bool Prepare(IntPtr waveHandle, AudioDataStream audioStream)
		{
			Debug.Assert(waveHandle != IntPtr.Zero && audioStream != null);
			int bytesRead;
			Unprepare(waveHandle);
			long streamPos = audioStream.Position;
			bytesRead = audioStream.Read(_buffer, 0, _buffer.Length);
			streamPos = audioStream.Position;
			if (bytesRead > 0)
			{
				// Only the bytes actually read go to the device: with a 4096-byte block and 1000
				// bytes left, dwBufferLength and the duration both come from 1000 bytes.
				_hdr.dwBufferLength = (uint)bytesRead;
				_hdr.lpData = _bufferHandle.AddrOfPinnedObject();
				int error = AudioAPI.waveOutPrepareHeader(waveHandle, _hdr, (uint)AudioAPI.WaveHdr.MarshalSize);
				if (error != 0)
				{
					AudioAPI.ThrowMMException(error);
				}
				_preparedDurationMs = audioStream.AudioDataFormat.EstimatePlaybackTimeMs(bytesRead);
				return true;
			}
			// End of stream: nothing is prepared, and the header stays cleared from the earlier
			// Unprepare call.
			Debug.Assert(bytesRead == 0);
			return false;
		}
		internal void SubmitForPlayback(IntPtr waveHandle)
		{
			int error;
			Debug.Assert(waveHandle != IntPtr.Zero && IsPrepared);
			Debug.Assert(IsPrepared);
			Debug.Assert(_hdr.IsQueued == false);
			error = AudioAPI.waveOutWrite(waveHandle, _hdr, (uint)AudioAPI.WaveHdr.MarshalSize);
			if (error != 0)
			{
				AudioAPI.ThrowMMException(error);
			}
		}
		private void FreeBuffer()
		{
			if (_buffer != null)
			{
				// Flags must be zero here, so Unprepare or Reset has to run first; the null test
				// on _buffer makes a second call do nothing.
				Debug.Assert(_hdr != null && _hdr.dwFlags == 0);
				_bufferHandle.Free();
				_hdrHandle.Free();
				_buffer = null;
				_hdr = null;
			}
		}
		private void ClearHeader()
		{
			_hdr.ClearHeader();
		}
        protected virtual void Dispose(bool disposing)
        {
            if (disposing)
            {
                FreeBuffer();
            }
        }
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }
	}
}
