/*
 * Sets the base contract for an audio player: derived classes supply buffer-size limits in
 * seconds, state flags, supported formats and the play, pause, resume and stop operations. The
 * base class holds the completion and progress handler lists, which derived code fires through the
 * protected raise methods. SupportsAudioFormat validates a format and then searches a player's
 * SupportedFormats for an equal one.
 */
using System;
using System.Collections;
using System.ComponentModel;
using System.Runtime.CompilerServices;
namespace Selmetra.Thermography.AudioLib
{
	public abstract class AudioPlayer : IDisposable
	{
		public abstract int MinBufferSizeSecs
		{
			get;
		}
		public abstract int MaxBufferSizeSecs
		{
			get;
		}
		public abstract AudioPlaybackControl PlaybackControl
		{
			get;
		}
		public abstract bool IsPlaying
		{
			get;
		}
		public abstract bool IsPaused
		{
			get;
		}
		public abstract IEnumerable SupportedFormats
		{
			get;
		}
		public abstract bool Pause();
		public abstract bool Resume();
		public abstract bool Stop();
		public abstract void Play(AudioDataStream audio, int bufferSizeSecs);
		public abstract AudioPlaybackControl PlayAsync(AudioDataStream audio, int bufferSizeSecs);
        /// <summary>
        /// Handler list behind AudioPlaybackCompleted; add and remove are Synchronized, so they
        /// lock on this instance and concurrent subscriptions cannot overwrite each other's
        /// combined delegate.
        /// </summary>
        private AudioPlaybackCompletedEventHandler _audioPlaybackCompleted;
        public virtual event AudioPlaybackCompletedEventHandler AudioPlaybackCompleted
		{
			[MethodImpl(MethodImplOptions.Synchronized)]
			add
			{
				_audioPlaybackCompleted = (AudioPlaybackCompletedEventHandler)System.Delegate.Combine(_audioPlaybackCompleted, value);
			}
			[MethodImpl(MethodImplOptions.Synchronized)]
			remove
			{
				_audioPlaybackCompleted = (AudioPlaybackCompletedEventHandler)System.Delegate.Remove(_audioPlaybackCompleted, value);
			}
		}
		[SpecialName]
		protected virtual void raise_AudioPlaybackCompleted(object sender, AsyncCompletedEventArgs e)
		{
			// Copying the field to a local makes the null test and the call see the same delegate,
			// even if a handler is removed on another thread in between.
			AudioPlaybackCompletedEventHandler audioPlaybackCompletedEvent = this._audioPlaybackCompleted;
			if (!(audioPlaybackCompletedEvent == null))
			{
				audioPlaybackCompletedEvent(sender, e);
			}
		}
        private ProgressChangedEventHandler _progressChanged;
        public virtual event ProgressChangedEventHandler ProgressChanged
		{
			[MethodImpl(MethodImplOptions.Synchronized)]
			add
			{
				_progressChanged = (ProgressChangedEventHandler)System.Delegate.Combine(_progressChanged, value);
			}
			[MethodImpl(MethodImplOptions.Synchronized)]
			remove
			{
				_progressChanged = (ProgressChangedEventHandler)System.Delegate.Remove(_progressChanged, value);
			}
		}
		[SpecialName]
		protected virtual void raise_ProgressChanged(object sender, ProgressChangedEventArgs e)
		{
			ProgressChangedEventHandler progressChangedEvent = this._progressChanged;
			if (!(progressChangedEvent == null))
			{
				progressChangedEvent(sender, e);
			}
		}
		/// <summary>
		/// Throws ArgumentNullException for a null player or format and ArgumentException for a
		/// format whose IsValid is false; otherwise returns true at the first equal entry and false
		/// when nothing matches, including when SupportedFormats is empty.
		/// </summary>
		public static bool SupportsAudioFormat(AudioPlayer player, WaveFormatEx fmt)
		{
			if (player == null)
			{
				throw new ArgumentNullException();
			}
			if (fmt == null)
			{
				throw new ArgumentNullException();
			}
			if (!fmt.IsValid)
			{
				throw new ArgumentException();
			}
			foreach (WaveFormatEx supportedFormat in player.SupportedFormats)
			{
				// WaveFormatEx == compares the format fields, so an equal format of another instance
				// matches.
				if (supportedFormat == fmt)
				{
					return true;
				}
			}
			return false;
		}
		/// <summary>
		/// Hook for releasing resources in derived classes; the base class has nothing to free.
		/// </summary>
		protected virtual void Dispose(bool disposing)
		{
		}
		public void Dispose()
		{
			Dispose(true);
			GC.SuppressFinalize(this);
		}
	}
}
