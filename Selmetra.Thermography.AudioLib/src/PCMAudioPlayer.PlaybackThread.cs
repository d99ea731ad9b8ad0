using System;
using System.Threading;
using System.ComponentModel;
using HandleWrappers;
namespace Selmetra.Thermography.AudioLib
{
	public partial class PCMAudioPlayer
	{
		/// <summary> Creates a player for the given wave-out device (0 is the first one) </summary>
		public PCMAudioPlayer(int waveDeviceId)
		{
			_waveDeviceId = waveDeviceId;
			_audioEvent = new AutoResetEventPtr();
			_audioEvent.reset(new AutoResetEvent(false));
			_audioControlEvent = new ManualResetEventPtr();
			_audioControlEvent.reset(new ManualResetEvent(false));
			_audioPauseEvent = new ManualResetEventPtr();
			_audioPauseEvent.reset(new ManualResetEvent(false));
			_audioResumeEvent = new ManualResetEventPtr();
			_audioResumeEvent.reset(new ManualResetEvent(false));
			_sync = new SemaphorePtr();
			_sync.reset(new Semaphore(0, 1));
			_buf0 = new PlaybackBufferPtr();
			_buf1 = new PlaybackBufferPtr();
			_posControl = new PCMAudioPlayerPlaybackControl(this);
			_posControl.Reset();
		}

		internal int EstimatedAudioLengthMs
		{
			get { lock (this) return _estimatedPlaybackTimeMs; }
		}

		internal int ApproximateAudioPositionMs
		{
			get { lock (this) return _accumulatedPlaybackTimeMs; }
		}

		internal int ApproximateAudioPositionBytes
		{
			get
			{
				lock (this)
					return _audioStream == null ? 0 : (int)_audioStream.AudioDataFormat.EstimateAudioLengthBytes(_accumulatedPlaybackTimeMs);
			}
		}

		/// <summary>
		/// Tells the thread waiting in Play, Pause or Resume that the playback thread has done
		/// what was asked; the count never exceeds one.
		/// </summary>
		void AcknowledgeRequest()
		{
			_sync.GetPointer().WaitOne(0, false);
			_sync.GetPointer().Release();
		}

		static void CheckMM(int mmResult)
		{
			if (mmResult != AudioAPI.MMSYSERR_NOERROR)
				AudioAPI.ThrowMMException(mmResult);
		}

		/// <summary>
		/// Fills the buffers that are not queued from the stream and hands them to the device;
		/// returns the stream position after the last byte queued.
		/// </summary>
		long QueueBuffers(IntPtr hWave, PCMAudioPlaybackBuffer[] bufs)
		{
			foreach (PCMAudioPlaybackBuffer buf in bufs)
			{
				if (!buf.IsQueued && buf.Prepare(hWave, _audioStream))
					buf.SubmitForPlayback(hWave);
			}
			return _audioStream.Position;
		}

		/// <summary>
		/// The playback thread: keeps the two buffers queued on the device (which signals
		/// _audioEvent as each one is done), serves pause, resume and stop requests, and raises
		/// AudioPlaybackCompleted when the stream is played out, stopped or failed.
		/// </summary>
		int DoAudioPlayback()
		{
			IntPtr hWave = _waveDeviceHandle;
			PCMAudioPlaybackBuffer[] bufs = { _buf0.GetPointer(), _buf1.GetPointer() };
			WaitHandle[] wh = { _audioControlEvent.GetPointer(), _audioPauseEvent.GetPointer(),
				_audioResumeEvent.GetPointer(), _audioEvent.GetPointer() };
			Exception error = null;
			bool cancelled = false;
			try
			{
				long queuedUpTo = QueueBuffers(hWave, bufs);
				AcknowledgeRequest();
				for (; ; )
				{
					int request = WaitHandle.WaitAny(wh);
					if (request == 0)
					{
						cancelled = true;
						break;
					}
					if (request == 1)
					{
						_audioPauseEvent.GetPointer().Reset();
						CheckMM(AudioAPI.waveOutPause(hWave));
						lock (this) _pausedFlag = true;
						AcknowledgeRequest();
						continue;
					}
					if (request == 2)
					{
						_audioResumeEvent.GetPointer().Reset();
						// The position was adjusted while paused: drop what is queued and refill.
						if (_audioStream.Position != queuedUpTo)
						{
							CheckMM(AudioAPI.waveOutReset(hWave));
							foreach (PCMAudioPlaybackBuffer buf in bufs)
								buf.Reset(hWave);
							_audioEvent.GetPointer().Reset();
							queuedUpTo = QueueBuffers(hWave, bufs);
						}
						CheckMM(AudioAPI.waveOutRestart(hWave));
						lock (this) _pausedFlag = false;
						AcknowledgeRequest();
						continue;
					}

					// The device has returned one or both buffers.
					bool anyQueued = false;
					foreach (PCMAudioPlaybackBuffer buf in bufs)
					{
						if (buf.IsDone)
						{
							int progress;
							lock (this)
							{
								_accumulatedPlaybackTimeMs += buf.PreparedDurationMs;
								progress = _estimatedPlaybackTimeMs > 0 ? Math.Min(100, _accumulatedPlaybackTimeMs * 100 / _estimatedPlaybackTimeMs) : 100;
							}
							if (_evtProgress != null)
								_evtProgress(this, new ProgressChangedEventArgs(progress, null));
							if (buf.Prepare(hWave, _audioStream))
							{
								buf.SubmitForPlayback(hWave);
								queuedUpTo = _audioStream.Position;
							}
						}
						anyQueued |= buf.IsQueued;
					}
					if (!anyQueued)
						break;
				}
			}
			catch (Exception e)
			{
				error = e;
			}
			finally
			{
				AudioAPI.waveOutReset(hWave);
				foreach (PCMAudioPlaybackBuffer buf in bufs)
				{
					try { buf.Reset(hWave); }
					catch (Exception e) { if (error == null) error = e; }
				}
				AudioAPI.waveOutClose(hWave);
				lock (this)
				{
					_waveDeviceHandle = IntPtr.Zero;
					_pausedFlag = false;
				}
			}

			// Handlers run on this thread; Play and Resume called from them are refused.
			_prohibitedThreadId = Thread.CurrentThread.ManagedThreadId;
			try
			{
				if (_evtHandler != null)
					_evtHandler(this, new AsyncCompletedEventArgs(error, cancelled, null));
			}
			finally
			{
				lock (this)
				{
					_prohibitedThreadId = 0;
					_posControl.Reset();
					_audioStream = null;
				}
			}
			return error == null ? 0 : -1;
		}
	}
}
