using System;
using System.Runtime.InteropServices;
using System.Security.Permissions;

namespace Selmetra.Thermography.AudioLib
{
    public sealed class AudioAPI
    {
        /// <summary>
        /// Size=128 reserves room past cbSize, so a native call reading a format with extra bytes
        /// reads inside this buffer. Pack=1 keeps the fields at their native offsets with no
        /// padding.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Pack=1, Size=128)]
        public struct WAVEFORMATEX
        {
            public Int16 wFormatTag;
            public Int16 nChannels;
            public Int32 nSamplesPerSec;
            public Int32 nAvgBytesPerSec;
            public Int16 nBlockAlign;
            public Int16 wBitsPerSample;
            public Int16 cbSize;

            public static Int32 MarshalSizePCM;
            public static Int32 MinMarshalSizePCM;

            // Static constructor.
            static WAVEFORMATEX()
            {
                // The six fixed PCM fields come to 2+2+4+4+2+2 = 16 bytes. cbSize is left out,
                // since plain PCM formats carry no extra bytes.
                MinMarshalSizePCM = sizeof(Int16) + sizeof(Int16) +
                                    sizeof(Int32) + sizeof(Int32) + 
                                    sizeof(Int16) + sizeof(Int16);
                // 18 is the 16-byte minimum plus the 2-byte cbSize field. The struct itself is
                // padded to 128 bytes by the StructLayout Size, so marshalled copies are larger
                // than either count.
                MarshalSizePCM = 18;
            }
        }

        [StructLayout(LayoutKind.Sequential, Pack=1)]
        public struct WAVEHDR
        {
            public System.IntPtr lpData;                 /* pointer to locked data block */
            public UInt32 dwBufferLength;               /* length of data block */
            public UInt32 dwBytesRecorded;              /* used for input only */
            public System.IntPtr dwUser;                 /* for client's use */
            public UInt32 dwFlags;                      /* assorted flags (see defines) */
            public UInt32 dwLoops;                      /* loop control counter */
            public System.IntPtr lpNext;                 /* reserved for driver */
            public System.IntPtr reserved;               /* reserved for driver */

            public static readonly int MarshalSize;

            static WAVEHDR()
            {
                WAVEHDR hdr = new WAVEHDR();
                // With Pack=1 this counts four IntPtr fields and four UInt32 fields. That gives 48
                // bytes in a 64-bit process and 32 bytes in a 32-bit process.
                MarshalSize = Marshal.SizeOf(hdr);
            }
        }

        // The WaveHdr is different than the standard WAVEHDR for interop puposes.  Marshalling within a
        // class seems to work better for various apps.
        [StructLayout(LayoutKind.Sequential, Pack=1)]
        public class WaveHdr
        {
            public System.IntPtr lpData;                 /* pointer to locked data block */
            public UInt32 dwBufferLength;               /* length of data block */
            public UInt32 dwBytesRecorded;              /* used for input only */
            public System.IntPtr dwUser;                 /* for client's use */
            public UInt32 dwFlags;                      /* assorted flags (see defines) */
            public UInt32 dwLoops;                      /* loop control counter */
            public System.IntPtr lpNext;                 /* reserved for driver */
            public System.IntPtr reserved;               /* reserved for driver */

            public static readonly int MarshalSize;

            public bool IsPrepared
            {
                get
                {
                    // Shifting right by one turns the WHDR_PREPARED bit into 0 or 1, so the result
                    // is true exactly when that bit is set.
                    return (((dwFlags & WHDR_PREPARED) >> 1) != 0);
                }
            }

            public bool IsQueued
            {
                get
                {
                    // Casting to byte is exact here, because the prepared value is 0 or 1 and the
                    // queued mask value is 0x10. Both fit in a byte.
                    byte isPrepared = (byte)((dwFlags & WHDR_PREPARED) >> 1);
                    byte isQueued = (byte)(dwFlags & WHDR_INQUEUE);

                    // A header that has never been prepared always reports not queued, whatever
                    // the driver left in the queued bit.
                    return ((isPrepared != 0) && (isQueued != 0));
                }
            }

            public bool IsDone
            {
                get
                {
                    byte isPrepared = (byte)((dwFlags & WHDR_PREPARED) >> 1);
                    byte isDone = (byte)(dwFlags & WHDR_DONE);

                    // As with IsQueued, the done bit only counts when the prepared bit is also
                    // set.
                    return ((isPrepared != 0) && (isDone != 0));
                }
            }

            /// <summary>
            /// This marks the header as finished by hand, the same way the driver does when it
            /// returns a buffer. The prepared bit is left as it was, so IsDone becomes true only if
            /// the header was prepared.
            /// </summary>
            public void ClearQueuedAndSetDoneFlags()
            {
                dwFlags &= ~WHDR_INQUEUE /*"IsQueued" == 0*/;
                dwFlags |= WHDR_DONE /*"IsDone" == 1*/;
            }

            /// <summary>
            /// This resets every field, including the prepared bit. Only use it after the header
            /// has been unprepared, or the native side still holds a prepared header that this
            /// object no longer tracks.
            /// </summary>
            public void ClearHeader()
            {
                dwBufferLength = 0;
                dwBytesRecorded = 0;
                dwFlags = 0;
                dwLoops = 0;
                dwUser = IntPtr.Zero;
                lpData = IntPtr.Zero;
                lpNext = IntPtr.Zero;
                reserved = IntPtr.Zero;
            }

            // Static constructor.
            static WaveHdr()
            {
                // Create the standard WAVEHDR class for marshalling.
                WAVEHDR hdr = new WAVEHDR();
                // The size comes from the WAVEHDR struct, not from this class. It is the
                // headerSize to pass to the waveOut header calls, so both declarations must keep
                // identical field order and types.
                MarshalSize = Marshal.SizeOf(hdr);
            }
        }

        /// <summary>
        /// All five counters are laid out one after another instead of as an overlapping union, so
        /// MarshalSize is 4 + 4*4 = 20 bytes. Any native call that expects the union size will see
        /// a different size.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Pack=1)]
        public struct MMTIME
        {
            public UInt32 wType;        /* indicates the contents of the union */
            public UInt32 ms;
            public UInt32 sample;
            public UInt32 cb;
            public UInt32 ticks;

            public static readonly int MarshalSize;

            static MMTIME()
            {
                MMTIME holder = new MMTIME();
                MarshalSize = Marshal.SizeOf(holder);
            }
        }

        [StructLayout(LayoutKind.Sequential, Pack=1)]
        public struct ACMSTREAMHEADER
        {
            public UInt32 cbStruct;                     /* sizeof(ACMSTREAMHEADER) */
            public UInt32 fdwStatus;                    /* ACMSTREAMHEADER_STATUSF_* */
            public System.IntPtr dwUser;                 /* user instance data for hdr */
            public System.IntPtr pbSrc;                  
            public UInt32 cbSrcLength;                          
            public UInt32 cbSrcLengthUsed;                      
            public System.IntPtr dwSrcUser;              /* user instance data for src */
            public System.IntPtr pbDst;                  
            public UInt32 cbDstLength;                  
            public UInt32 cbDstLengthUsed;                      
            public System.IntPtr dwDstUser;              /* user instance data for dst */
            
            /// <summary>
            /// The reserved words are marshalled inline. Native headers reserve ten words in a
            /// 32-bit process and fifteen in a 64-bit one; fifteen fit both, as the ACM takes any
            /// cbStruct at least as large as its own header. The array must hold exactly fifteen
            /// elements before the struct is passed to a native call.
            /// </summary>
            [MarshalAs(UnmanagedType.ByValArray, SizeConst=15)]
            public UInt32[] dwReservedDriver;            /* driver reserved work space */
        }

        [StructLayout(LayoutKind.Sequential, Pack=1)]
        public struct WAVEOUTCAPS
        {
            public UInt16 wMid;                         /* manufacturer ID */
            public UInt16 wPid;                         /* product ID */
            public UInt32 vDriverVersion;               /* version of the driver */
            /// <summary>
            /// The name is a fixed inline array of MAXPNAMELEN signed bytes. The Ansi CharSet on
            /// waveOutGetDevCaps binds to the entry point that uses this single-byte layout.
            /// </summary>
            [MarshalAs(UnmanagedType.ByValArray, SizeConst=MAXPNAMELEN)]
            public SByte[] szPname;                    /* product name (NULL terminated string) */
            public UInt32 dwFormats;                    /* formats supported */
            public UInt16 wChannels;                    /* number of sources supported */
            public UInt16 wReserved1;                   /* packing */
            public UInt32 dwSupport;                    /* functionality supported by driver */
        }

        [Flags]
        public enum WaveFormatFlag
        {
            WAVE_FORMAT_1M08 = 0x00000001,              /* 11.025 kHz, Mono,   8-bit  */
            WAVE_FORMAT_1S08 = 0x00000002,              /* 11.025 kHz, Stereo, 8-bit  */
            WAVE_FORMAT_1M16 = 0x00000004,              /* 11.025 kHz, Mono,   16-bit */
            WAVE_FORMAT_1S16 = 0x00000008,              /* 11.025 kHz, Stereo, 16-bit */
            WAVE_FORMAT_2M08 = 0x00000010,              /* 22.05  kHz, Mono,   8-bit  */
            WAVE_FORMAT_2S08 = 0x00000020,              /* 22.05  kHz, Stereo, 8-bit  */
            WAVE_FORMAT_2M16 = 0x00000040,              /* 22.05  kHz, Mono,   16-bit */
            WAVE_FORMAT_2S16 = 0x00000080,              /* 22.05  kHz, Stereo, 16-bit */
            WAVE_FORMAT_4M08 = 0x00000100,              /* 44.1   kHz, Mono,   8-bit  */
            WAVE_FORMAT_4S08 = 0x00000200,              /* 44.1   kHz, Stereo, 8-bit  */
            WAVE_FORMAT_4M16 = 0x00000400,              /* 44.1   kHz, Mono,   16-bit */
            WAVE_FORMAT_4S16 = 0x00000800,              /* 44.1   kHz, Stereo, 16-bit */
            /// <summary>
            /// These 44 kHz names share their values with the 4x entries above. Testing either name
            /// matches the same bit.
            /// </summary>
            WAVE_FORMAT_44M08= 0x00000100,              /* 44.1   kHz, Mono,   8-bit  */
            WAVE_FORMAT_44S08= 0x00000200,              /* 44.1   kHz, Stereo, 8-bit  */
            WAVE_FORMAT_44M16= 0x00000400,              /* 44.1   kHz, Mono,   16-bit */
            WAVE_FORMAT_44S16= 0x00000800,              /* 44.1   kHz, Stereo, 16-bit */
            WAVE_FORMAT_48M08= 0x00001000,              /* 48     kHz, Mono,   8-bit  */
            WAVE_FORMAT_48S08= 0x00002000,              /* 48     kHz, Stereo, 8-bit  */
            WAVE_FORMAT_48M16= 0x00004000,              /* 48     kHz, Mono,   16-bit */
            WAVE_FORMAT_48S16= 0x00008000,              /* 48     kHz, Stereo, 16-bit */
            WAVE_FORMAT_96M08= 0x00010000,              /* 96     kHz, Mono,   8-bit  */
            WAVE_FORMAT_96S08= 0x00020000,              /* 96     kHz, Stereo, 8-bit  */
            WAVE_FORMAT_96M16= 0x00040000,              /* 96     kHz, Mono,   16-bit */
            WAVE_FORMAT_96S16= 0x00080000,              /* 96     kHz, Stereo, 16-bit */
        }

        public delegate void WaveOutProc(     
            [In] System.IntPtr deviceHandle, 
            [In] UInt32 msg, 
            [In] System.IntPtr customData,
            [In] System.IntPtr param1,                     
            [In] System.IntPtr param2);                     

        private AudioAPI() { }

        #region Constants
        public const int WAVERR_BASE            = 32;
		public const int MMSYSERR_INVALPARAM    = 11;
        public const int WAVERR_STILLPLAYING	= 33;
        public const int MMSYSERR_NOERROR       = 0;

        public enum ACM_STREAMOPEN_FLAGS : uint { ACM_STREAMOPENF_QUERY = 0x00000001 }
        public enum ACM_STREAMCONVERT_FLAGS : uint
        {
            ACM_STREAMCONVERTF_BLOCKALIGN = 0x00000004,
            ACM_STREAMCONVERTF_START      = 0x00000010,
            ACM_STREAMCONVERTF_END        = 0x00000020,
        }

        public const UInt32 ACM_STREAMOPENF_QUERY       = 0x00000001;
        public const UInt32 ACM_STREAMOPENF_ASYNC       = 0x00000002;
        public const UInt32 ACM_STREAMSIZEF_SOURCE      = 0x00000000;
        public const UInt32 ACM_STREAMSIZEF_DESTINATION = 0x00000001;
        public const UInt32 ACMSTREAMHEADER_STATUSF_DONE        = 0x00010000;
        public const UInt32 ACMSTREAMHEADER_STATUSF_PREPARED    = 0x00020000;
        public const UInt32 ACMSTREAMHEADER_STATUSF_INQUEUE     = 0x00100000;
        public const UInt32 ACM_STREAMCONVERTF_BLOCKALIGN       = 0x00000004;
        public const UInt32 ACM_STREAMCONVERTF_START            = 0x00000010;
        public const UInt32 ACM_STREAMCONVERTF_END              = 0x00000020;

        public const int MAXPNAMELEN = 32;

        public const UInt32 CALLBACK_NULL       = 0x00000000;
        public const UInt32 CALLBACK_WINDOW     = 0x00010000;    /* dwCallback is a HWND */
        public const UInt32 CALLBACK_TASK       = 0x00020000;    /* dwCallback is a HTASK */
        public const UInt32 CALLBACK_FUNCTION   = 0x00030000;    /* dwCallback is a FARPROC */
        /// <summary>
        /// The thread callback reuses the task value, so the two cannot be told apart once passed
        /// in.
        /// </summary>
        public const UInt32 CALLBACK_THREAD     = CALLBACK_TASK;/* thread ID replaces 16 bit task */
        public const UInt32 CALLBACK_EVENT      = 0x00050000; /* dwCallback is an EVENT Handle */
        
        public const UInt32 WAVE_FORMAT_QUERY       = 0x0001;
        public const UInt32 WAVE_ALLOWSYNC          = 0x0002;
        public const UInt32 WAVE_MAPPED             = 0x0004;
        public const UInt32 WAVE_FORMAT_DIRECT      = 0x0008;
        /// <summary>
        /// The combined value is 0x0009: query only, and require a direct driver without format
        /// conversion.
        /// </summary>
        public const UInt32 WAVE_FORMAT_DIRECT_QUERY= (WAVE_FORMAT_QUERY | WAVE_FORMAT_DIRECT);

        public const UInt32 WOM_OPEN                = 0x3BB;
        public const UInt32 WOM_CLOSE               = 0x3BC;
        public const UInt32 WOM_DONE                = 0x3BD;

        public const UInt32 TIME_MS         = 0x0001;   /* time in milliseconds */
        public const UInt32 TIME_SAMPLES    = 0x0002;   /* number of wave samples */
        public const UInt32 TIME_BYTES      = 0x0004;   /* current byte offset */
        public const UInt32 TIME_SMPTE      = 0x0008;   /* SMPTE time */
        public const UInt32 TIME_MIDI       = 0x0010;   /* MIDI time */
        public const UInt32 TIME_TICKS      = 0x0020;   /* Ticks within MIDI stream */

        public const UInt32 WHDR_DONE       = 0x0001;   /* done bit */
        public const UInt32 WHDR_PREPARED   = 0x0002;   /* set if this header has been prepared */
        public const UInt32 WHDR_BEGINLOOP  = 0x0004;   /* loop start block */
        public const UInt32 WHDR_ENDLOOP    = 0x0008;   /* loop end block */
        public const UInt32 WHDR_INQUEUE    = 0x0010;   /* reserved for driver */
        #endregion // Constants

        #region Interop functions

        [DllImport("msacm32.dll")]
        public static extern Int32 acmStreamOpen                        
		(
            [Out] [In] ref System.IntPtr streamHandle,
            [In] System.IntPtr driverHandle,
            [Out] [In] ref WAVEFORMATEX wfexSrc,
            [Out] [In] ref WAVEFORMATEX wfexDst,
            [In] System.IntPtr pwfltr,
            [In] System.IntPtr callback,
            [In] System.IntPtr instance,
            [In] UInt32 openFlags
        );

        [DllImport("msacm32.dll")]
        public static extern Int32 acmStreamClose                       
		(
            [In] System.IntPtr streamHandle,
            [In] UInt32 closeFlags
        );

        [DllImport("msacm32.dll")]
        public static extern Int32 acmStreamSize                       
		(
            [In] System.IntPtr streamHandle,
            [In] UInt32 bufferSize,
            [Out] [In] ref UInt32 recommendedSize,
            [In] UInt32 flags
        );

        [DllImport("msacm32.dll")]
        public static extern Int32 acmStreamPrepareHeader                       
		(
            [In] IntPtr streamHandle,
            [Out] [In] ref ACMSTREAMHEADER streamHeader,
            [In] UInt32 reserved
        );

        [DllImport("msacm32.dll")]
        public static extern Int32 acmStreamUnprepareHeader                       
		(
            [In] IntPtr streamHandle,
            [Out] [In] ref ACMSTREAMHEADER streamHeader,
            [In] UInt32 reserved
        );

        [DllImport("msacm32.dll")]
        public static extern Int32 acmStreamConvert                       
        (
            [In] IntPtr streamHandle,
            [Out] [In] ref ACMSTREAMHEADER streamHeader,
            [In] UInt32 convertFlags
        );

        [DllImport("winmm.dll")]
        public static extern Int32 waveOutGetNumDevs();

        [DllImport("winmm.dll", CharSet=CharSet.Ansi)]
        public static extern Int32 waveOutGetDevCaps                    
		(
            [In] IntPtr deviceHandle, 
            [Out] [In] ref WAVEOUTCAPS caps, 
            [In] Int32 capsSizeBytes            
        );

        [DllImport("winmm.dll")]
        public static extern Int32 waveOutOpen
        (
            [Out] [In] ref System.IntPtr deviceHandle,
            [In] System.IntPtr deviceId,
            [In] ref WAVEFORMATEX waveFmtEx,
            [In] System.IntPtr callback,
            [In] System.IntPtr callbackInstance,
            [In] UInt32 openFlags
        );

        [DllImport("winmm.dll")]
        public static extern Int32 waveOutPause                       
		(
            [In] IntPtr deviceHandle
        );

        [DllImport("winmm.dll")]
        public static extern Int32 waveOutRestart                       
		(
            [In] IntPtr deviceHandle
        );

        [DllImport("winmm.dll")]
        public static extern Int32 waveOutReset                       
		(
            [In] IntPtr deviceHandle
        );

        [DllImport("winmm.dll")]
        public static extern Int32 waveOutBreakLoop                       
		(
            [In] IntPtr deviceHandle
        );

        [DllImport("winmm.dll")]
        public static extern Int32 waveOutClose                       
		(
            [In] IntPtr deviceHandle
        );

        [DllImport("winmm.dll")]
        public static extern Int32 waveOutSetPlaybackRate                       
		(
            [In] IntPtr deviceHandle,
            [In] UInt32 rate
        );

        /// <summary>
        /// headerSize should be WaveHdr.MarshalSize. The class is marshalled by reference so that
        /// the driver updates dwFlags in place.
        /// </summary>
        [DllImport("winmm.dll")]
        public static extern Int32 waveOutPrepareHeader                       
		(
            [In] IntPtr deviceHandle,
            [Out] [In] [MarshalAs(UnmanagedType.LPStruct)] WaveHdr waveHdr,
            [In] UInt32 headerSize
        );

        [DllImport("winmm.dll")]
        public static extern Int32 waveOutUnprepareHeader                       
		(
            [In] IntPtr deviceHandle,
            [Out] [In] [MarshalAs(UnmanagedType.LPStruct)] WaveHdr waveHdr,
            [In] UInt32 headerSize
        );

        [DllImport("winmm.dll")]
        public static extern Int32 waveOutWrite                       
		(
            [In] IntPtr deviceHandle,
            [Out] [In] [MarshalAs(UnmanagedType.LPStruct)] WaveHdr waveHdr,
            [In] UInt32 headerSize
        );

        #endregion // Interop functions

        #region Audio API Helper Functions

        public static int NumWaveOutDevices
        {
            get { return waveOutGetNumDevs(); }
        }       

        /// <summary>
        /// When recommendOutputBufferSize is true, bufferSize is a source length and the result is
        /// the destination size to allocate. When false, bufferSize is a destination length and the
        /// result is the source size that fits it.
        /// </summary>
        internal static int GetRecommendedConversionBufferSize
        (
            IntPtr streamHandle,
            int bufferSize,
			[MarshalAs(UnmanagedType.U1)]
            bool recommendOutputBufferSize
        )
        {
            int error;
            UInt32 recommendedSize = 0;
            
            // Validate the input parameters.
            if(streamHandle == System.IntPtr.Zero)
                throw new ArgumentNullException();

            // Zero and negative sizes are rejected before the cast to UInt32, which would
            // otherwise turn a negative value into a huge length.
            if(bufferSize <= 0)
                throw new ArgumentException();
            
            if(recommendOutputBufferSize)
				error = acmStreamSize(streamHandle, (UInt32)bufferSize, ref recommendedSize, AudioAPI.ACM_STREAMSIZEF_SOURCE);
			else
				error = acmStreamSize(streamHandle, (UInt32)bufferSize, ref recommendedSize, AudioAPI.ACM_STREAMSIZEF_DESTINATION);
            
            // Make sure that we don't run into an integer overflow.
            if((recommendedSize > Int32.MaxValue))
				error = MMSYSERR_INVALPARAM;

            // If error return the error, otherwise return success!
			if(error != 0)
				ThrowMMException(error);

            // This is reached only when error is 0, because ThrowMMException always throws.
            return (int)recommendedSize;
        }

        internal static void CheckAudioFormat(WaveFormatEx audioFmt)
        {
            if(audioFmt == null)
                throw new ArgumentNullException();
            
            if(!audioFmt.IsValid)
                throw new ArgumentException();
        }

        /// <summary>
        /// Negative durations are always rejected. Zero passes only when allowZero is true.
        /// </summary>
        internal static void CheckAudioDuration
        (
            int durationMs,
            [MarshalAs(UnmanagedType.U1)]
            bool allowZero
        )
        {
            if(durationMs < 0)
                throw new ArgumentException();
        
            if(durationMs == 0 && !allowZero)
                throw new ArgumentException();
        }

		/// <summary>
		/// The message carries only the numeric MMSYSERR or WAVERR code, for example "MMException =
		/// 33" for WAVERR_STILLPLAYING.
		/// </summary>
		internal static void ThrowMMException(int errCode)
		{
			throw new System.ApplicationException(String.Format("MMException = {0}", errCode));
		}
        #endregion // Audio API Helper Functions
    }
}
