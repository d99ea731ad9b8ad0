using System;
using System.Collections;
using System.ComponentModel;
using System.Runtime.CompilerServices;
namespace Selmetra.Thermography.AudioLib
{
	/// <summary>
	/// Base contract for a player: subclasses supply buffering limits, formats and transport
	/// control, while this class owns the completion and progress event plumbing.
	/// </summary>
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
        private AudioPlaybackCompletedEventHandler fr;
        /// <summary>
        /// Add and remove are synchronized on the instance so concurrent subscribers cannot lose
        /// each other's handlers during the combine.
        /// </summary>
        public virtual event AudioPlaybackCompletedEventHandler AudioPlaybackCompleted
		{
			[MethodImpl(MethodImplOptions.Synchronized)]
			add
			{
				fr = (AudioPlaybackCompletedEventHandler)System.Delegate.Combine(fr, value);
			}
			[MethodImpl(MethodImplOptions.Synchronized)]
			remove
			{
				fr = (AudioPlaybackCompletedEventHandler)System.Delegate.Remove(fr, value);
			}
		}
		[SpecialName]
		protected virtual void raise_AudioPlaybackCompleted(object value0, AsyncCompletedEventArgs value1)
		{
			// Copying the delegate to a local first means a handler removed on another thread
			// after the null check cannot cause a null invocation.
			AudioPlaybackCompletedEventHandler audioPlaybackCompletedEvent = this.fr;
			if (!(audioPlaybackCompletedEvent == null))
			{
				audioPlaybackCompletedEvent(value0, value1);
			}
		}
        private ProgressChangedEventHandler ft;
        public virtual event ProgressChangedEventHandler ProgressChanged
		{
			[MethodImpl(MethodImplOptions.Synchronized)]
			add
			{
				ft = (ProgressChangedEventHandler)System.Delegate.Combine(ft, value);
			}
			[MethodImpl(MethodImplOptions.Synchronized)]
			remove
			{
				ft = (ProgressChangedEventHandler)System.Delegate.Remove(ft, value);
			}
		}
		[SpecialName]
		protected virtual void raise_ProgressChanged(object value0, ProgressChangedEventArgs value1)
		{
			ProgressChangedEventHandler progressChangedEvent = this.ft;
			if (!(progressChangedEvent == null))
			{
				progressChangedEvent(value0, value1);
			}
		}
		/// <summary>
		/// Throws on a null player, a null format or an invalid format; otherwise returns true only
		/// when some supported format compares equal with ==.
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
