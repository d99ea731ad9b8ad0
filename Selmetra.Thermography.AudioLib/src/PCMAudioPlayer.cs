using System;
using System.Threading;
using System.IO;
using System.Diagnostics;
using System.Runtime.InteropServices;
using System.Collections;
using System.ComponentModel;
using HandleWrappers;
namespace Selmetra.Thermography.AudioLib
{
	public partial class PCMAudioPlayer : AudioPlayer
	{
		int _waveDeviceId;//play device id
		IntPtr _waveDeviceHandle;
		AudioDataStream _audioStream;
		bool _pausedFlag;//play thread pause flag
		int _prohibitedThreadId;
		int _accumulatedPlaybackTimeMs;//play progress
		int _estimatedPlaybackTimeMs;//play progress
		int _playbackStartupPos;//play progress

		//thread event	
		readonly AutoResetEventPtr _audioEvent;//raise and capture play event
		readonly ManualResetEventPtr _audioControlEvent;//used to notify thread and capture stop
		readonly ManualResetEventPtr _audioPauseEvent;//pause notify
		readonly ManualResetEventPtr _audioResumeEvent;//resume notify
		readonly SemaphorePtr _sync;//semaphore

		//play completed event
		AudioPlaybackCompletedEventHandler _evtHandler;
		//slider handler event
		ProgressChangedEventHandler _evtProgress;

		readonly PlaybackBufferPtr _buf0;
		readonly PlaybackBufferPtr _buf1;

		IAsyncResult _playbackResult;

		PCMAudioPlayerPlaybackControl _posControl;

		//waveOutOpen flags
		const uint CALLBACK_EVENT = 0x00050000;
		const uint WAVE_FORMAT_DIRECT = 0x0008;

		private delegate int AudioPlaybackThread();

		/// <summary>
		/// ReleaseHandles runs only once, because _audioEvent is cleared last and serves as the
		/// disposed marker. Playback is stopped and joined before any buffer or event it uses is
		/// released.
		/// </summary>
		private void ReleaseHandles()
		{
			if (_audioEvent.GetPointer() != null)
			{
				StopInternal(true);
				_playbackResult = null;
				_posControl.Reset();
				_posControl.SetDisposed();
				_posControl = null;
				_audioStream = null;
				_buf1.reset(null);
				_buf0.reset(null);
				_evtProgress = null;
				_evtHandler = null;
				_sync.reset(null);
				_audioResumeEvent.reset(null);
				_audioPauseEvent.reset(null);
				_audioControlEvent.reset(null);
				_audioEvent.reset(null);
			}
		}

		/// <summary>
		/// Handlers can only be added or removed while not playing, so the playback thread sees a
		/// fixed handler list for a whole run.
		/// </summary>
		public override event AudioPlaybackCompletedEventHandler AudioPlaybackCompleted
		{
			add
			{
				ThrowIfDisposed();

				// Parameter error check, if error, throw exception
				if (value == null)
					throw new ArgumentNullException();

				// Lock order is always _posControl first, then this. Every method here follows it,
				// and taking them in the other order could deadlock.
				lock (_posControl)
				{
					// In case of multier-synchronization, playoff must not be run
					lock (this)
					{
						if (IsPlaying)
							throw new InvalidOperationException();

						_evtHandler = (AudioPlaybackCompletedEventHandler)Delegate.Combine(_evtHandler, value);
					}
				}
			}
			remove
			{
				ThrowIfDisposed();

				// Parameter error check, if error, throw exception
				if (value == null)
					throw new ArgumentNullException();

				lock (_posControl)
				{
					// In case of multier-synchronization, playoff must not be run
					lock (this)
					{
						if (IsPlaying)
							throw new InvalidOperationException();

						_evtHandler = (AudioPlaybackCompletedEventHandler)Delegate.Remove(_evtHandler, value);
					}
				}
			}
		}

		public override event ProgressChangedEventHandler ProgressChanged
		{
			add
			{
				ThrowIfDisposed();

				// Parameter error check, if error, throw exception
				if (value == null)
					throw new ArgumentNullException();

				lock (_posControl)
				{
					// In case of multier-synchronization, playoff must not be run
					lock (this)
					{
						if (IsPlaying)
							throw new InvalidOperationException();

						_evtProgress = (ProgressChangedEventHandler)Delegate.Combine(_evtProgress, value);
					}
				}
			}
			remove
			{
				ThrowIfDisposed();

				// Parameter error check, if error, throw exception
				if (value == null)
					throw new ArgumentNullException();

				lock (_posControl)
				{
					// In case of multier-synchronization, playoff must not be run
					lock (this)
					{
						if (IsPlaying)
							throw new InvalidOperationException();
						_evtProgress = (ProgressChangedEventHandler)Delegate.Remove(_evtProgress, value);
					}
				}
			}
		}
		public override int MinBufferSizeSecs
		{
			get
			{
				ThrowIfDisposed();
				return MinBufferlengthSecs;
			}
		}
		/// <summary>
		/// Buffer length bounds in seconds; Play raises or clamps the requested size into 2..10.
		/// </summary>
		const int MinBufferlengthSecs = 2;
		public override int MaxBufferSizeSecs
		{
			get
			{
				ThrowIfDisposed();
				return MaxBufferlengthSecs;
			}
		}
		const int MaxBufferlengthSecs = 10;
		public override AudioPlaybackControl PlaybackControl
		{
			get
			{
				ThrowIfDisposed();
				return _posControl;
			}
		}

		/// <summary> if the player is playing </summary>
		public override bool IsPlaying
		{
			[return: MarshalAs(UnmanagedType.U1)]
			get
			{
				ThrowIfDisposed();

				lock (_posControl)
				{
					lock (this)
					{
						// Playing means a playback run was started, has not yet finished, and
						// still has a stream attached.
						return _playbackResult != null
							&& _playbackResult.IsCompleted == false
							&& _audioStream != null;
					}
				}
			}
		}

		/// <summary> if the player is playing and if it has been paused </summary>
		public override bool IsPaused
		{
			[return: MarshalAs(UnmanagedType.U1)]
			get
			{
				ThrowIfDisposed();

				lock (_posControl)
				{
					lock (this)
					{
						return (IsPlaying && _pausedFlag);
					}
				}
			}
		}

		//pause play
		/// <summary>Pausing </summary>
		/// <returns>True if successful or already paused, false if the player is not playing </returns>
		/// <exception cref="System.ObjectDisposedException">the player has been disposed. <see cref="AudioPlayer.Dispose" />   </exception>
		[return: MarshalAs(UnmanagedType.U1)]
		public override bool Pause()
		{
			ThrowIfDisposed();
			return PauseInternal(true);
		}
		//resume play
		/// <summary>Resume play</summary>
		/// <returns>True if successful or not paused, false if the player is not playing</returns>
		/// <exception cref="System.ObjectDisposedException">the player has been disposed. <see cref="AudioPlayer.Dispose" />   </exception>
		[return: MarshalAs(UnmanagedType.U1)]
		public override bool Resume()
		{
			ThrowIfDisposed();
			return ResumeInternal(true);
		}

		/// <summary>Terminate play </summary>
		/// <returns>true if successful, false if termination was interrupted</returns>
		/// <exception cref="System.ObjectDisposedException">the player has been disposed. <see cref="AudioPlayer.Dispose" />   </exception>
		[return: MarshalAs(UnmanagedType.U1)]
		public override bool Stop()
		{
			ThrowIfDisposed();
			return StopInternal(false);
		}
		/// <summary>Get a collection of supported formats </summary>
		public override System.Collections.IEnumerable SupportedFormats 
		{ 
			get
			{
				ThrowIfDisposed();
				return new WaveDeviceFormatsEnumerator(_waveDeviceId);
			}
		}

		/// <summary> Play </summary>
		/// <param name="audioStream">audio data stream</param>
		/// <param name="bufferSizeSecs">playback buffer size in seconds, values below the minimum are raised to it</param>
		/// <exception cref="System.ObjectDisposedException">the player has been disposed. <see cref="AudioPlayer.Dispose" />  </exception>
		public override void Play(AudioDataStream audioStream, int bufferSizeSecs)
		{
			ThrowIfDisposed();
			PlayAsyncInternal(audioStream, bufferSizeSecs, true);
		}
		/// <summary> Play </summary>
		/// <param name="audioStream">audio data stream</param>
		/// <param name="bufferSizeSecs">playback buffer size in seconds</param>
		/// <returns> an object that can be used to control play</returns>
		/// <exception cref="System.ObjectDisposedException">the player has been disposed. <see cref="AudioPlayer.Dispose" />  </exception>
		public override AudioPlaybackControl PlayAsync(AudioDataStream audioStream, int bufferSizeSecs)
		{
			ThrowIfDisposed();
			return PlayAsyncInternal(audioStream, bufferSizeSecs, false);
		}

		/// <summary> play device id </summary>
		public int WaveDeviceId
		{
			get
			{
				ThrowIfDisposed();
				return _waveDeviceId;
			}
		}

		/// <summary>
		/// Returns the resulting absolute time in milliseconds, or -1 if not playing or the pause
		/// before seeking fails.
		/// </summary>
		internal int AdjustAudioPositionMs(int ms, [MarshalAs(UnmanagedType.U1)] bool posIsAbsolute)
		{
			return AdjustAudioPosInternal(ms, posIsAbsolute, false);
		}

		/// <summary>
		/// Returns the resulting absolute byte position, or -1 under the same conditions as the
		/// time variant.
		/// </summary>
		internal int AdjustAudioPositionBytes(int bytesPos, [MarshalAs(UnmanagedType.U1)] bool posIsAbsolute)
		{
			return AdjustAudioPosInternal(bytesPos, posIsAbsolute, true);
		}

		void ThrowIfDisposed()
		{
			// A null _audioEvent is the disposed marker, set only by ReleaseHandles.
			if (_audioEvent.GetPointer() == null)
				throw new ObjectDisposedException("PCMAudioPlayer");
		}

		/// <summary>muiti-threaded execute play </summary>
		/// <param name="audioStream">audio data stream</param>
		/// <param name="bufferSizeSecs">playback buffer size in seconds, values below the minimum are raised to it</param>
		/// <param name="playSynchronously">execute synchronotly if true</param>
		/// <returns> an object that can be used to control play</returns>
		AudioPlaybackControl PlayAsyncInternal(AudioDataStream audioStream, int bufferSizeSecs, [MarshalAs(UnmanagedType.U1)] bool playSynchronously)
		{
			// Ownership of the stream stays with the caller; the player only holds a reference
			// until playback ends or fails.
			if (audioStream == null)
				throw new ArgumentNullException();

			bool wasPlaying = false;
			Exception error = null;
			try
			{
				// Perform process locking
				Monitor.Enter(_posControl);
				// Perform synchronization locking
				Monitor.Enter(this);

				// 1. If the play is already started, terminate the process.
				wasPlaying = IsPlaying;

				// 2. If the play API is being executed on the AudioPlaybackCompleted event thread, Terminate the process.
				if (wasPlaying || _prohibitedThreadId != 0)
					throw new InvalidOperationException();

				// 3. If the argument is invalid, terminate the process.
				int duration = CheckAudioStream(audioStream);

				// Checked before the zero-length return so an incompatible stream still throws.
				WaveFormatEx format = audioStream.AudioDataFormat;

				// Nothing left to play
				if (duration == 0)
					return null;

				// 5. Allocate value<2 to minimum buffer size (2 seconds)
				int bufsize;
				// With 176400 bytes per second, a request of 1 second gives 352800 bytes and a
				// request of 20 seconds gives 1764000 bytes.
				if (bufferSizeSecs < MinBufferSizeSecs)
					bufsize = format.AvgBytesPerSec * MinBufferSizeSecs;
				else// Allocate value of more than 10 seconds to maximum buffer size (10 seconds)
					bufsize = Math.Min(MaxBufferSizeSecs, bufferSizeSecs) * format.AvgBytesPerSec;

				// 6. Wait for the end condition (sync object or skip)  WaitHandle ( Sync object, finish event )
				WaitHandle[] wh = new WaitHandle[2];

				// 7. Play end event handler for playing back call (callback)
				AudioPlaybackThread playbackThread = new AudioPlaybackThread(DoAudioPlayback);

				// buffer creation
				using (PlaybackBufferPtr hbuf0 = new PlaybackBufferPtr(new PCMAudioPlaybackBuffer(bufsize)))
				using (PlaybackBufferPtr hbuf1 = new PlaybackBufferPtr(new PCMAudioPlaybackBuffer(bufsize)))
				{
					//wave out device init
					IntPtr tEvent = _audioEvent.GetPointer().Handle;
					// CALLBACK_EVENT makes the device signal _audioEvent when a buffer completes.
					// WAVE_FORMAT_DIRECT refuses any format that would need conversion.
					AudioAPI.WAVEFORMATEX nativeFormat = format;
					IntPtr tWaveDeviceId = new IntPtr(_waveDeviceId);

					int tmm = AudioAPI.waveOutOpen(
							ref _waveDeviceHandle,
							tWaveDeviceId,
							ref nativeFormat,
							tEvent,
							IntPtr.Zero,
							CALLBACK_EVENT | WAVE_FORMAT_DIRECT);
					//waveOutOpen error code
					if (tmm != 0) //MMSYSERR_NOERROR (0)
						AudioAPI.ThrowMMException(tmm);

					// Store information required for play in class items
					_pausedFlag = false;//play thread pause flag
					_prohibitedThreadId = 0;// Clear thread being executed
					_audioStream = audioStream;//stream
					_accumulatedPlaybackTimeMs = 0;//play progress
					_estimatedPlaybackTimeMs = format.EstimatePlaybackTimeMs(duration);//play progress
					_playbackStartupPos = (int)audioStream.Position;//play progress

					/* Thread argument default settings */
					_buf0.reset(hbuf0.release());
					// release() hands both buffers to the fields, so the using blocks dispose
					// nothing on success. If waveOutOpen throws first, the using blocks free them.
					_buf1.reset(hbuf1.release());

					/* Thread synchronization object default settings */
					_audioEvent.GetPointer().Reset();
					// All control events start non-signaled, so no stale stop, pause or resume
					// request reaches the new thread.
					_audioControlEvent.GetPointer().Reset();
					_audioPauseEvent.GetPointer().Reset();
					_audioResumeEvent.GetPointer().Reset();

					//play position control class
					_posControl.Init(_audioStream);

					/* Consume any pending signal on the sync semaphore */
					_sync.GetPointer().WaitOne(0, false);

					/* Start play thread */
					_playbackResult = playbackThread.BeginInvoke(null, null);

					/* Register multi-object wait condition */
					wh[0] = _sync.GetPointer();
					// WaitAny index 0 means the thread signaled _sync; index 1 means the thread
					// has already finished.
					wh[1] = _playbackResult.AsyncWaitHandle;

					/* Unlock processing because play thread start processing is completed */
					Monitor.Exit(this);

					/* Wait synchronously */
					if (WaitHandle.WaitAny(wh) == 0
						&& playSynchronously
						)
					{
						// In synchronous mode the caller blocks until the whole run ends, and the
						// result is cleared so IsPlaying turns false.
						IAsyncResult result = _playbackResult;
						Monitor.Exit(_posControl);
						result.AsyncWaitHandle.WaitOne();
						Monitor.Enter(_posControl);
						if (_playbackResult == result)
							_playbackResult = null;
					}

					// The lock is re-taken so the single Monitor.Exit(this) in finally stays
					// balanced.
					Monitor.Enter(this);
				}
			}
			catch (Exception e)
			{
				error = e;
			}
			finally
			{
				/* Termination process (error code) */
				if (error != null && !wasPlaying)
				{
					/* Close player device handle */
					if (_waveDeviceHandle != IntPtr.Zero)
					{
						AudioAPI.waveOutClose(_waveDeviceHandle);
						_waveDeviceHandle = IntPtr.Zero;
					}

					//switch to stop state
					_audioStream = null;
					_pausedFlag = false;
					_playbackResult = null;
					_prohibitedThreadId = 0;

					_estimatedPlaybackTimeMs = 0;
					_accumulatedPlaybackTimeMs = 0;
					_playbackStartupPos = 0;

					/* Releasing the thread argument */
					_buf0.reset(null);
					_buf1.reset(null);
					/* Inform position control class to finish work */
					_posControl.Reset();
				}

				/* Cancel thread critical section */
				Monitor.Exit(this);
				Monitor.Exit(_posControl);
			}

			if (error != null)
				throw error;

			/* Return player control object */
			return playSynchronously ? null : _posControl;
		}


		/// <summary> Stop </summary>
		/// <param name="mandatoryJoin">Called on disposal if true</param>
		/// <returns>false if playback was not started</returns>
		[return: MarshalAs(UnmanagedType.U1)]
		bool StopInternal([MarshalAs(UnmanagedType.U1)] bool mandatoryJoin)
		{
			// Returns false only when no playback was ever started. Stop is signaled either way.
			bool completed = true;

			/* play control object critical section processing */
			lock (_posControl)
			{
				bool lockTaken = false;
				try
				{
					/* thread critical section */
					Monitor.Enter(this, ref lockTaken);

					/* request thread abort */
					_audioPauseEvent.GetPointer().Reset();
					_audioResumeEvent.GetPointer().Reset();
					// The control event stays set after this call; the next Play resets it.
					_audioControlEvent.GetPointer().Set();//notify playback thread shutdown

					// Called from the AudioPlaybackCompleted event: do not wait for the playback thread
					if (_prohibitedThreadId != Thread.CurrentThread.ManagedThreadId)
					{
						// Playback has not started
						if (_playbackResult == null)
						{
							completed = false;
						}
						else
						{
							/* Wait synchronously */
							Monitor.Exit(this);
							lockTaken = false;
							_playbackResult.AsyncWaitHandle.WaitOne();
							_playbackResult = null;
						}
					}
				}
				finally
				{
					if (lockTaken)
						Monitor.Exit(this);
				}
			}
			return completed;
		}
		/// <summary> Check if audio stream is satisfied for use </summary>
		/// <param name="audioStream">checked stream</param>
		/// <returns>Difference between position indicator and length of stream</returns>
		/// <exception cref="System.ArgumentNullException">audioStream = null. </exception>
		/// <exception cref="System.ArgumentException">Invalid audio data stream instance or audio data is not PCMAudio.</exception>
		static int CheckAudioStreamCompliance(AudioDataStream audioStream)
		{
			if (audioStream == null)
				throw new ArgumentNullException();

			long remainingBytes;
			WaveFormatEx format = audioStream.AudioDataFormat;
			if (audioStream.IsValid
			 && format.FormatTag == AudioFormatTag.PCM
			 && audioStream.CanRead
			 && audioStream.CanSeek
				)
			{
				// The cast to ulong makes a negative remainder, with position past length, exceed
				// Int32.MaxValue, so it is rejected as well.
				remainingBytes = audioStream.Length - audioStream.Position;
				if ((ulong)remainingBytes > Int32.MaxValue)
					throw new InvalidDataException();
				return (int)remainingBytes;
			}
			else
				throw new ArgumentException();
		}
		int CheckAudioStream(AudioDataStream audioStream)
		{
			int remainingBytes = CheckAudioStreamCompliance(audioStream);

			// Stream compliance is checked first, then the device format check, and the byte count
			// is returned only if both pass.
			return (SupportsAudioFormat(this, audioStream.AudioDataFormat) ? remainingBytes : throw new InvalidDataException());
		}

		/// <summary>
		/// Pause and resume events are kept mutually exclusive: setting one always resets the other
		/// first.
		/// </summary>
		void RequestPause()
		{
			/* Consume any pending signal on the sync semaphore */
			_sync.GetPointer().WaitOne(0, false);

			// set resume event state to non-signaled
			_audioResumeEvent.GetPointer().Reset();

			// Signal the playback thread to pause
			_audioPauseEvent.GetPointer().Set();
		}
		void RequestResume()
		{
			/* Consume any pending signal on the sync semaphore */
			_sync.GetPointer().WaitOne(0, false);

			// set suspend event state to non-signaled
			_audioPauseEvent.GetPointer().Reset();

			// Signal the playback thread to resume
			_audioResumeEvent.GetPointer().Set();
		}
		[return: MarshalAs(UnmanagedType.U1)]
		bool PauseInternal([MarshalAs(UnmanagedType.U1)] bool externalCall)
		{
			bool retval = false;
			try
			{
				Monitor.Enter(_posControl);
				// Internal callers such as seeking already hold this and pass false, so the
				// monitor is not entered again.
				if (externalCall)
					Monitor.Enter(this);

				// Process operation when called from AudioPlaybackCompleted event
				if (_prohibitedThreadId == Thread.CurrentThread.ManagedThreadId)
				{
					// state changes synchronously
					_audioControlEvent.GetPointer().Reset();
					RequestPause();
					retval = true;
				}
				else
				{
					/* 多重排他処理が正しくなされたならここに到達する */
					// waitable handle
					WaitHandle[] wh = new WaitHandle[2];

					/* If playing, pause playback */
					if (IsPlaying == false)
						retval = false;
					else if (_pausedFlag)
						retval = true;
					else
					{
						/* register multi-object wait condition */
						wh[0] = _sync.GetPointer();
						// Waiting on the thread handle too keeps this call from blocking forever
						// if playback ends before acknowledging.
						wh[1] = _playbackResult.AsyncWaitHandle;

						RequestPause();

						/* Unlock processing because the thread stop processing is completed */
						Monitor.Exit(this);

						/* wait */
						int waitResult = WaitHandle.WaitAny(wh);

						/* return synchronous blocking */
						Monitor.Enter(this);

						if (waitResult == 0) // The playback thread acknowledged the request
							retval = _pausedFlag;
					}
				}
			}
			finally
			{
				if (externalCall)
					Monitor.Exit(this);
				Monitor.Exit(_posControl);
			}
			return retval;
		}

		[return: MarshalAs(UnmanagedType.U1)]
		bool ResumeInternal([MarshalAs(UnmanagedType.U1)] bool externalCall)
		{
			bool retval = false;
			try
			{
				Monitor.Enter(_posControl);
				if (externalCall)
					Monitor.Enter(this);

				// Thread critical section
				// Error if called from AudioPlaybackCompleted event
				if (_prohibitedThreadId == Thread.CurrentThread.ManagedThreadId)
				{
					// Resuming from inside the completion callback is rejected, unlike pausing.
					throw new InvalidOperationException();
				}

				/* multiple exclusive processing is done, it reaches here */
				// waitable handle
				WaitHandle[] wh = new WaitHandle[2];

				// restart if IsPaused
				if (IsPlaying)
				{
					if (!_pausedFlag)
						retval = true;
					else
					{
						/* register multi-object wait condition */
						wh[0] = _sync.GetPointer();
						wh[1] = _playbackResult.AsyncWaitHandle;

						RequestResume();

						/* Unlock processing because the thread stop processing is completed */
						Monitor.Exit(this);

						/* wait */
						int waitResult = WaitHandle.WaitAny(wh);

						/* return synchronous blocking */
						Monitor.Enter(this);
						// Index 1 means playback ended during the wait, and the result is then
						// false.
						retval = (waitResult == 0) || retval;
					}
				}
			}
			finally
			{
				if (externalCall)
					Monitor.Exit(this);
				Monitor.Exit(_posControl);
			}
			return retval;
		}

		int AdjustAudioPosInternal(int pos, [MarshalAs(UnmanagedType.U1)] bool posIsAbsolute, [MarshalAs(UnmanagedType.U1)] bool posIsBytes)
		{
			int? absBytePos = null;
			int? absTimePos = null;
			bool alreadyPaused = false;
			try
			{
				Monitor.Enter(_posControl);
				Monitor.Enter(this);

				if (IsPlaying == false)
					return -1;

				if (_prohibitedThreadId == Thread.CurrentThread.ManagedThreadId)
				{
					throw new InvalidOperationException();
				}

				// Playback is paused while the stream is repositioned. Only a pause made here is
				// undone at the end; a caller's pause is kept.
				if (IsPaused == false)
				{
					if (PauseInternal(false) == false)
					{
						return -1;
					}
				}
				else
					alreadyPaused = true;

				int bytePos = 0;//缓存区现在正在读取的字节偏移
				int ntimeMs = 0;//当前播放时间

				if (posIsBytes == false)
				{
					// Relative time is measured from the current progress. The result is clamped
					// to 0..estimated duration.
					ntimeMs = (posIsAbsolute) ? pos : (_accumulatedPlaybackTimeMs + pos);
					if (ntimeMs < 0)
						ntimeMs = 0;
					else if (ntimeMs > _estimatedPlaybackTimeMs)
						ntimeMs = _estimatedPlaybackTimeMs;

					//转换为字节数
					bytePos = (int)_audioStream.AudioDataFormat.EstimateAudioLengthBytes(ntimeMs);
				}
				else
				{

					//Position conversion bytePos> ntimeMs // Current data stream offset pointer in bytes ("+-absolute position")
					bytePos = (int)_audioStream.AudioDataFormat.EstimateAudioLengthBytes(_accumulatedPlaybackTimeMs);//给bytePos赋值当前数据流偏移指针
					if (posIsAbsolute)// Position specified by absolute position
						bytePos = pos;
					else
						bytePos = pos + bytePos;

					// The byte target is clamped to 0..stream length before conversion.
					if (bytePos < 0)
						bytePos = 0;
					else if (bytePos > (int)_audioStream.Length)
						bytePos = (int)_audioStream.Length;
				}

				//byte granularity filtering of current data stream offset pointer "+- absolute position" float length
				ntimeMs = _audioStream.AudioDataFormat.EstimatePlaybackTimeMs(bytePos);
				// Update internal time information
				if (ntimeMs != _accumulatedPlaybackTimeMs)
				{
					//Byte granularity filtering of current data stream offset pointer "+- absolute position" float length
					_accumulatedPlaybackTimeMs = ntimeMs;

					int byte_pos_through_filter = (int)_audioStream.AudioDataFormat.EstimateAudioLengthBytes(ntimeMs);//将ms类型的元素转换为byte类型，并赋值
					// Offsets are relative to where playback began, so the start position is added
					// back before seeking the stream.
					bytePos = _playbackStartupPos + byte_pos_through_filter;

					//Float to 2 times unit
					if (bytePos % _audioStream.AudioDataFormat.BlockAlignment != 0)
					{
						// Rounds down to a whole sample frame. With BlockAlignment 4, 1003 becomes
						// 1000.
						bytePos = bytePos / _audioStream.AudioDataFormat.BlockAlignment;
						bytePos *= _audioStream.AudioDataFormat.BlockAlignment;
					}

					/* Change playback position */
					_audioStream.Seek(bytePos, SeekOrigin.Begin);

					absBytePos = bytePos;
					if (posIsBytes == false)
						absTimePos = _audioStream.AudioDataFormat.EstimatePlaybackTimeMs(bytePos - _playbackStartupPos);
				}
				else
				{
					//Time stays the same
					if (posIsBytes == false)
						absTimePos = ntimeMs;
					else
						absBytePos = bytePos;
				}

				// Resume only if this method did the pausing; the return value is ignored, so a
				// failed resume does not fail the seek.
				if (alreadyPaused == false)
					ResumeInternal(false);

			}
			finally
			{
				Monitor.Exit(this);
				Monitor.Exit(_posControl);
			}

			return posIsBytes ? absBytePos.Value : absTimePos.Value;
		}

		protected override void Dispose([MarshalAs(UnmanagedType.U1)] bool disposing)
		{
			if (disposing)
			{
				try
				{
					// Playback is stopped and fields are released before base disposal and handle
					// disposal.
					ReleaseHandles();
				}
				finally
				{
					// Each nested finally ensures every later handle is still disposed if an
					// earlier Dispose throws.
					try
					{
						base.Dispose(true);
					}
					finally
					{
						try
						{
							_buf1.Dispose();
						}
						finally
						{
							try
							{
								_buf0.Dispose();
							}
							finally
							{
								try
								{
									_sync.Dispose();
								}
								finally
								{
									try
									{
										_audioResumeEvent.Dispose();
									}
									finally
									{
										try
										{
											_audioPauseEvent.Dispose();
										}
										finally
										{
											try
											{
												_audioControlEvent.Dispose();
											}
											finally
											{
												_audioEvent.Dispose();
											}
										}
									}
								}
							}
						}
					}
				}
			}
			else
			{
				base.Dispose(false);
			}
		}
	}
}
