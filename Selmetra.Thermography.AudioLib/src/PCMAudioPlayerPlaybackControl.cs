/*
 * Gives the caller of a play a handle on the running playback: each query and command checks the
 * disposed flag and then forwards to the owning PCMAudioPlayer. The internal hooks work as
 * follows: Init records how many bytes remain to play, Reset marks the control not functional, and
 * SetDisposed makes every public member throw ObjectDisposedException.
 */
using System;
using System.Diagnostics;
namespace Selmetra.Thermography.AudioLib
{
	internal class PCMAudioPlayerPlaybackControl : AudioPlaybackControl
	{
		private bool _disposed;
		private PCMAudioPlayer _player;
		private AudioDataStream _audioStream;
		private int _audioLengthBytes;
		internal PCMAudioPlayerPlaybackControl(PCMAudioPlayer player)
		{
			_player = player;
		}
        public override bool IsFunctional
        {
            get
            {
                ThrowIfDisposed();
                // Takes this control's lock and then the player's, so the playing state and the
                // length are read together; the result is false while the player is idle or after
                // Reset has set the length to -1.
                lock (this)
                {
                    lock (_player)
                    {
                        return _player.IsPlaying && _audioLengthBytes >= 0;
                    }
                }
            }
        }
		public override int EstimatedAudioLengthMs
		{
			get
			{
				ThrowIfDisposed();
				return _player.EstimatedAudioLengthMs;
			}
		}
		public override int ApproximateAudioPositionMs
		{
			get
			{
				ThrowIfDisposed();
				return _player.ApproximateAudioPositionMs;
			}
		}
		public override int ApproximateAudioPositionBytes
		{
			get
			{
				ThrowIfDisposed();
				return _player.ApproximateAudioPositionBytes;
			}
		}
		public override bool Pause()
		{
			ThrowIfDisposed();
			return _player.Pause();
		}
		public override bool Resume()
		{
			ThrowIfDisposed();
			return _player.Resume();
		}
		public override bool Stop()
		{
			ThrowIfDisposed();
			return _player.Stop();
		}
		public override int AdjustAudioPositionMs(int numMs, bool positionIsAbsolute)
		{
			ThrowIfDisposed();
			return _player.AdjustAudioPositionMs(numMs, positionIsAbsolute);
		}
		public override int AdjustAudioPositionBytes(int numBytes, bool positionIsAbsolute)
		{
			ThrowIfDisposed();
			return _player.AdjustAudioPositionBytes(numBytes, positionIsAbsolute);
		}
		internal void Init(AudioDataStream audioStream)
		{
			Debug.Assert(_player != null && audioStream != null);
				// The bytes remaining from the current position must fit in an int: a
				// 3,000,000,000-byte stream at position 0 throws ApplicationException.
				if (audioStream.Length - audioStream.Position > int.MaxValue)
				{
					throw new ApplicationException();
				}
				_audioLengthBytes = (int)(audioStream.Length - audioStream.Position);
		}
		internal void Reset()
		{
			_audioStream = null;
			// -1 marks no active audio, which IsFunctional reports as not functional.
			_audioLengthBytes = -1;
		}
		internal void SetDisposed()
		{
			_disposed = true;
		}
		private void ThrowIfDisposed()
		{
			if (_disposed)
			{
				throw new ObjectDisposedException("PCMAudioPlayerPlaybackControl");
			}
		}

	}
}
