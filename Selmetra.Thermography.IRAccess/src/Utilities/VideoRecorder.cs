/*
 * Writes visible-light, infrared, audio and peripheral frames into a Matroska file through one
 * MatroskaWriter and counts the payload bytes handed to it. A constructor fixes the track settings
 * and the per-IR-track compression schemes. StartRecording opens the file with those settings and
 * resets the delta-encoding state, the Write methods then pass each frame to the writer, and
 * StopRecording, WriteAttachmentsData and CloseMatroskaFile finish the file. Under
 * Lossless_HighCompression, IR frames are delta-encoded against the same track's previous frame,
 * with key frames requested at the start, after a scheme change and after a run of frames.
 */
using Selmetra.Thermography.IRAccess.Phantom;
using Selmetra.Thermography.IRAccess.Utilities.Mathematics;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Text;
using System.Windows.Media;

namespace Selmetra.Thermography.IRAccess.Utilities
{
	public class VideoRecorder
    {
        public bool IsRecording { get; private set; }
        public DateTime MovieStartTime { get; private set; } = DateTime.MinValue;
        private int _irFrameCount = 0;

        #region Private Members
        /// <summary>
        /// This value is compared with _framesWithoutKey using '&gt;', so a key frame is requested
        /// on the 11th frame after the last key, leaving 10 delta frames between keys.
        /// </summary>
        private int _keyFrameInterval = 10;
        /// <summary>
        /// Passed unchanged to the high-compression encoder on every IR frame.
        /// </summary>
        private byte _numChunksToProccess = 8;

        /// <summary>
        /// Keyed by IR track index, and cleared whenever every track must begin a new delta chain,
        /// on StartRecording or a scheme change.
        /// </summary>
        private Dictionary<int, byte[]> _previousData = new Dictionary<int, byte[]>();
        /// <summary>
        /// Starts true so the first high-compression frame is a key, and stays true until the
        /// encoder reports that it made one.
        /// </summary>
        private bool _makeKeyFrame = true;
        private short _framesWithoutKey = 0;

        /// <summary>
        /// Null settings leave that kind of track out, and these four values are passed as they are
        /// to OpenMatroskaFile.
        /// </summary>
        private MatroskaWriter.VisualLightTrackSettings[] _visualLightTrackSettings = null;
        private MatroskaWriter.IRTrackSettings[] _irTrackSettings = null;
        private MatroskaWriter.AudioTrackSettings _audioTrackSettings = null;
        private MatroskaWriter.PeripheralDataTrackSettings _peripheralDataTrackSettings;
        private MatroskaWriter _matroskaWriter;
        private DataFormatType _dataFormatType;

        /// <summary>
        /// Supplies the tree passed to every high-compression encode, next to the standard static
        /// tree.
        /// </summary>
        private EncodeStaticTree _tree = new EncodeStaticTree();
        /// <summary>
        /// Only the lengths of the payload arrays given to the writer are added, and the total is
        /// reset by StartRecording.
        /// </summary>
        private long _movieRecording_TotalBytes_Written;
        #endregion

        /// <summary>
        /// The array is indexed by the IR track index in WriteIRFrameOfData, so a replacement must
        /// hold an entry for every IR track that will be written.
        /// </summary>
        public CompressionScheme[] IRTrackCompressionScheme
        {
            get
            {
                return _irCompressionScheme;
            }
            set
            {
                _irCompressionScheme = value;
                // A new scheme starts a fresh delta chain, so the next lossless frame of each track
                // is a key frame and does not build on data encoded under the old scheme.
                _makeKeyFrame = true;
                _previousData.Clear();
            }
        }
        private CompressionScheme[] _irCompressionScheme;

        /// <summary>
        /// Builds at most one track of each kind. Track numbers are fixed: 1 visible light, 2
        /// audio, 3 infrared.
        /// </summary>
        public VideoRecorder( bool includeVLTrack, bool includeIRTrack, bool includeAudioTrack, bool includeAttachments, 
            int vlPixelWidth, int vlPixelHeight, int irPixelWidth, int irPixelHeight,
            CompressionScheme irDesiredCompression,
            int audioChannels, double audioSamplingFrequency, int audioBitDepth)
		{
            IsRecording = false;
            MovieStartTime = DateTime.MinValue;

            _matroskaWriter = new MatroskaWriter();

			// we always create at least these default settings
			_visualLightTrackSettings = null;
			_irTrackSettings = null;
			_audioTrackSettings = null;

            // The two flag-based constructors support a single IR track, so the scheme array
            // always has exactly one entry at index 0, even when includeIRTrack is false.
            _irCompressionScheme = new CompressionScheme[ 1 ];
            _irCompressionScheme[ 0 ] = irDesiredCompression;
            if ( includeVLTrack )
            {
                // The frame rate is fixed here whatever the caller wants, and it goes both to the
                // track settings and to the encoder setup.
                int fps = 9;
                _visualLightTrackSettings = new MatroskaWriter.VisualLightTrackSettings[ 1 ];
                _visualLightTrackSettings[ 0 ] = new MatroskaWriter.VisualLightTrackSettings( 1, 1, MatroskaWriter.TrackTypeEnum.Video, "V_MPEG4/ISO/AVC", 50, vlPixelWidth, vlPixelHeight, fps, 2.0 );

                InitializeOpenH264Library( vlPixelWidth, vlPixelHeight, fps, 1 );
            }

            if ( includeIRTrack )
            {
                _irTrackSettings = new MatroskaWriter.IRTrackSettings[1];
                _irTrackSettings[0] = new MatroskaWriter.IRTrackSettings(3, 3, MatroskaWriter.TrackTypeEnum.Video, "V_SELMETRA_IR0/HUFF", 50,
                    irPixelWidth, irPixelHeight, irDesiredCompression);
            }

            if (includeAudioTrack)
            {
                _audioTrackSettings =
                    new MatroskaWriter.AudioTrackSettings(2, 2, MatroskaWriter.TrackTypeEnum.Audio, "A_PCM/INT/LIT", audioChannels, audioSamplingFrequency, audioBitDepth);
            }

            _irFrameCount = 0;
        }

        /// <summary>
        /// Performs the same steps as the constructor above, in the same order.
        /// </summary>
        public VideoRecorder(bool includeVLTrack, bool includeIRTrack, bool includeAudioTrack, bool includeAttachments,
            int vlPixelWidth, int vlPixelHeight, int irPixelWidth, int irPixelHeight,
            CompressionScheme irDesiredCompression,
            int audioChannels, double audioSamplingFrequency, int audioBitDepth, int headerSize)
        {
            IsRecording = false;
            MovieStartTime = DateTime.MinValue;

            _matroskaWriter = new MatroskaWriter();

            // we always create at least these default settings
            _visualLightTrackSettings = null;
            _irTrackSettings = null;
            _audioTrackSettings = null;

            _irCompressionScheme = new CompressionScheme[1];
            _irCompressionScheme[0] = irDesiredCompression;
            if (includeVLTrack)
            {
                int fps = 9;
                _visualLightTrackSettings = new MatroskaWriter.VisualLightTrackSettings[1];
                _visualLightTrackSettings[0] = new MatroskaWriter.VisualLightTrackSettings(1, 1, MatroskaWriter.TrackTypeEnum.Video, "V_MPEG4/ISO/AVC", 50, vlPixelWidth, vlPixelHeight, fps, 2.0);

                InitializeOpenH264Library(vlPixelWidth, vlPixelHeight, fps, 1);
            }

            if (includeIRTrack)
            {
                _irTrackSettings = new MatroskaWriter.IRTrackSettings[1];
                _irTrackSettings[0] = new MatroskaWriter.IRTrackSettings(3, 3, MatroskaWriter.TrackTypeEnum.Video, "V_SELMETRA_IR0/HUFF", 50,
                    irPixelWidth, irPixelHeight, irDesiredCompression);
            }

            if (includeAudioTrack)
            {
                _audioTrackSettings =
                    new MatroskaWriter.AudioTrackSettings(2, 2, MatroskaWriter.TrackTypeEnum.Audio, "A_PCM/INT/LIT", audioChannels, audioSamplingFrequency, audioBitDepth);
            }

            _irFrameCount = 0;
        }

        /// <summary>
        /// Takes settings built by the caller, so any number of visible-light and IR tracks can be
        /// set up, and a null argument leaves that kind of track out.
        /// </summary>
        public VideoRecorder(MatroskaWriter.VisualLightTrackSettings[] includedVLTracks, MatroskaWriter.IRTrackSettings[] includedIRTracks, MatroskaWriter.AudioTrackSettings audioTrackSettings, MatroskaWriter.PeripheralDataTrackSettings peripheralDataTrackSettings)
        {
            IsRecording = false;
            MovieStartTime = DateTime.MinValue;

            _matroskaWriter = new MatroskaWriter();

            // we always create at least these default settings
            _visualLightTrackSettings = null;
            _irTrackSettings = null;
            _audioTrackSettings = null;
            _peripheralDataTrackSettings = null;

            // Scheme i is copied from includedIRTracks[i].DesiredCompression, so the IR track
            // indexes used later line up with this array; with no IR tracks the array is empty.
            int irTrackCount = includedIRTracks == null ? 0 : includedIRTracks.Length;
            _irCompressionScheme = new CompressionScheme[irTrackCount];
            for (int currDesiredCompTypesIdx = 0; currDesiredCompTypesIdx < irTrackCount; currDesiredCompTypesIdx++)
            {
                _irCompressionScheme[currDesiredCompTypesIdx] = includedIRTracks[currDesiredCompTypesIdx].DesiredCompression;
            }
            if (includedVLTracks != null)
            {
                _visualLightTrackSettings = includedVLTracks;
                // Only the first visible-light track's codec ID chooses the encoder setup, matched
                // by a case-insensitive prefix, and any other codec gets no setup; a non-null
                // array must contain at least one track.
                if(includedVLTracks[0].CodecID.StartsWith("V_MPEG4/ISO/AVC", StringComparison.InvariantCultureIgnoreCase))
                {
                    InitializeOpenH264Library(includedVLTracks[0].PixelWidth, includedVLTracks[0].PixelHeight, includedVLTracks[0].FPS, (float)includedVLTracks[0].KeyFrameIntervalInSeconds);
                }
                else if(includedVLTracks[0].CodecID.StartsWith("V_SELMETRA_VL0/JPEG", StringComparison.InvariantCultureIgnoreCase))
                {
                    InitializeJpegCodecLibrary(includedVLTracks[0].PixelWidth, includedVLTracks[0].PixelHeight, includedVLTracks[0].FPS, (float)includedVLTracks[0].KeyFrameIntervalInSeconds);
                }
            }
            if (includedIRTracks != null)
            {
                _irTrackSettings = includedIRTracks;
            }
            if (audioTrackSettings != null)
            {
                _audioTrackSettings = audioTrackSettings;
            }

            if (peripheralDataTrackSettings != null)
            {
                _peripheralDataTrackSettings = peripheralDataTrackSettings;
            }

            _irFrameCount = 0;
        }

        public void StartRecording(string fileName, DateTime startTime)
        {
            // The file must be opened with the track settings before the writer's StartRecording
            // is called.
            _matroskaWriter.OpenMatroskaFile(fileName, _visualLightTrackSettings, _irTrackSettings, _audioTrackSettings, _peripheralDataTrackSettings, true);
            MovieStartTime = startTime;
            _matroskaWriter.StartRecording(startTime);
            _movieRecording_TotalBytes_Written = 0;
            // A new recording starts a new delta chain for every IR track, so the first
            // high-compression frame of each is a key frame.
            _makeKeyFrame = true;
            _previousData.Clear();

            IsRecording = true;
        }

        private void InitializeOpenH264Library(int pixelWidth, int pixelHeight, int fps, float keyFrameInterval)
        {
        }

        private void InitializeJpegCodecLibrary(int pixelWidth, int pixelHeight, int fps, float keyFrameInterval)
        {
             // no initialization required
        }

        /// <summary>
        /// The bitmap is JPEG-encoded in memory and always written to visible-light track index 0,
        /// whatever codec that track declares.
        /// </summary>
        public void WriteVLFrameOfData(DateTime frameDateTime, Bitmap bmp)
        {
            MemoryStream jpegMemStream = new MemoryStream();
            bmp.Save(jpegMemStream, System.Drawing.Imaging.ImageFormat.Jpeg);

            WriteVLFrameOfData(0, frameDateTime, jpegMemStream.ToArray());
        }

        public void WriteVLFrameOfData(int trackIndex, DateTime frameDateTime, byte[] data)
        {
            // Null data is skipped without error and does not change the byte total.
            if (data != null)
            {
                _matroskaWriter.WriteFrameOfData(MatroskaWriter.DataType.Video, trackIndex, frameDateTime, data);
                _movieRecording_TotalBytes_Written += data.Length;
            }
        }

        /// <summary>
        /// trackIndex selects both the compression scheme and the writer track; a scheme value with
        /// no case here writes nothing and the frame is dropped.
        /// </summary>
        public void WriteIRFrameOfData(int trackIndex, DateTime frameDateTime, byte[] data)
        {
            switch (_irCompressionScheme[trackIndex])
            {
                case CompressionScheme.None:
                // Lossless_Fast is written through the uncompressed encoder, the same as
                // None.
                case CompressionScheme.Lossless_Fast:
                    {
                        byte[] compressed = NoCompressionEncoder.EncodeData(data);

                        _matroskaWriter.WriteFrameOfData(MatroskaWriter.DataType.IR, trackIndex, frameDateTime, compressed);
                        _movieRecording_TotalBytes_Written += compressed.Length;
                    }
                    break;

                case CompressionScheme.Lossless_HighCompression:
                    {
                        // Starting from a key, where the counter ends at 1, the counter reaches 11
                        // after ten more frames, so the 11th frame after the key sets the flag.
                        if (_framesWithoutKey > _keyFrameInterval)
                        {
                            _makeKeyFrame = true;
                        }

                        bool keyWasMade = false;
                        // _previousData holds each IR track's reference frame for delta encoding,
                        // updated by the encoder; a track with none yet starts with a key frame.
                        // The key-frame counters are shared across all IR tracks.
                        byte[] previousData;
                        _previousData.TryGetValue(trackIndex, out previousData);
                        // A key is requested when the shared flag is set or when the track has no
                        // reference yet; previousData is passed by ref so the encoder can replace
                        // it, and it is stored back on the next line.
                        byte[] compressed = LosslessHighCompressionEncoder.EncodeData(data, ref previousData, _makeKeyFrame || previousData == null, ref keyWasMade, _tree.GetTree(), StaticHuffmanTree.StandardTree, _dataFormatType, _numChunksToProccess);
                        _previousData[trackIndex] = previousData;

                        // Only a key that was actually made clears the request, so the flag stays
                        // set until the encoder produces one.
                        if (keyWasMade)
                        {
                            _makeKeyFrame = false;
                            _framesWithoutKey = 0;
                        }
                        // This runs after the reset as well, so the counter counts the key frame
                        // itself as 1.
                        _framesWithoutKey++;

                        _matroskaWriter.WriteFrameOfData(MatroskaWriter.DataType.IR, trackIndex, frameDateTime, compressed);
                        _movieRecording_TotalBytes_Written += compressed.Length;
                    }
                    break;
            }
        }

        public void WritePeripheralDataChunk(int trackIndex, DateTime frameDateTime, byte[] data)
        {
            if (data != null)
            {
                _matroskaWriter.WriteFrameOfData(MatroskaWriter.DataType.Peripheral, trackIndex, frameDateTime, data);
                _movieRecording_TotalBytes_Written += data.Length;
            }
        }

        /// <summary>
        /// The string is encoded as UTF-16 little-endian, two bytes per code unit, so "AB" becomes
        /// 4 bytes.
        /// </summary>
        public void WritePeripheralDataChunk(int trackIndex, DateTime frameDateTime, string stringData)
        {
            byte[] data = Encoding.Unicode.GetBytes(stringData);

            if (data != null)
            {
                _matroskaWriter.WriteFrameOfData(MatroskaWriter.DataType.Peripheral, trackIndex, frameDateTime, data);
                _movieRecording_TotalBytes_Written += data.Length;
            }
        }

        /// <summary>
        /// The file stays open and _previousData is kept; CloseMatroskaFile or WriteAttachmentsData
        /// must still follow, and a later StartRecording resets the key state.
        /// </summary>
        public void StopRecording(DateTime endTime)
        {
            _makeKeyFrame = false;
            IsRecording = false;
            _matroskaWriter.StopRecording(endTime);
        }

        public void WriteAttachmentsData(byte[] attachmentsData)
        {
            // the attachments can only be added after the movie has stopped
            if (IsRecording)
            {
                // When recording is still running, the end time becomes the moment this is called,
                // not the time of the last frame.
                StopRecording(DateTime.Now);
            }

            _matroskaWriter.WriteAttachmentsData(attachmentsData);
            // Attachment bytes count toward TotalBytes_Written the same way frame payloads do.
            _movieRecording_TotalBytes_Written += attachmentsData.Length;
        }

        public void CloseMatroskaFile()
        {
            // if we included attachments, then we had to stop recording already
            if (IsRecording)
            {
                // Closing while still recording first stops the recording with the current time as
                // its end time.
                StopRecording(DateTime.Now);
            }

            _matroskaWriter.CloseMatroskaFile();
        }

        public long TotalBytes_Written
        {
            get
            {
                // The total excludes any container overhead the writer adds.
                return _movieRecording_TotalBytes_Written;
            }
        }

    }
}
