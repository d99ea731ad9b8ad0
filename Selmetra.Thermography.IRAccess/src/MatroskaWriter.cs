using System;
using System.IO;
using System.Diagnostics;
using System.Collections.Generic;
using System.Text;

using Selmetra.Thermography.IRAccess.Utilities;


namespace Selmetra.Thermography.IRAccess
{
    /// <summary>
    /// Utility class to create Matroska files for multimedia information.
    /// </summary>
    public class MatroskaWriter
    {
        #region MatroskaWriter Subclasses / Enumerations

        /// <summary>
        /// Helper subclass to store element positions for elements where we'd like to go back and update/write down
        /// additional information as required after elements in the file are completed.
        /// </summary>
        public class ElementPositions
        {
            #region Constructor

            /// <summary>
            /// Class constructor initializes all positions/lengths to -1 as unknown values.
            /// </summary>
            public ElementPositions()
            {
                // -1 marks a position that has not yet been written.
                this.ID_Position = -1;
                this.Size_Position = -1;
                this.Data_Position = -1;

                this.ID_Length = -1;
                this.Size_Length = -1;
                this.Data_Length = -1;
            }

            #endregion Constructor

            #region Accessors / Properties

            /// <summary>
            /// Current file position of element ID field (i.e. token corresponding to a specific type of element).
            /// </summary>
            public long ID_Position { get; set; }

            /// <summary>
            /// Current file position of element size field.
            /// </summary>
            public long Size_Position { get; set; }

            /// <summary>
            /// Current file position of data contained within element.
            /// </summary>
            public long Data_Position { get; set; }

            /// <summary>
            /// Size (in bytes) of element ID (i.e. token corresponding to a specific type of element) field.
            /// </summary>
            public long ID_Length { get; set; }

            /// <summary>
            /// Size (in bytes) of element size field.
            /// </summary>
            public long Size_Length { get; set; }

            /// <summary>
            /// Size (in bytes) of data contained within element.
            /// </summary>
            public long Data_Length { get; set; }

            #endregion Accessors / Properties
        }

        /// <summary>
        /// Helper subclass to store general data concerning a Matroska cluster.
        /// </summary>
        public class Cluster
        {
            #region Constructor

            /// <summary>
            /// Class constructor that takes in the start time of the media data (i.e. before 1st block of data gets written) and
            /// the time of the media data start of the cluster in question.
            /// </summary>
            public Cluster(DateTime movieStartDateTime, DateTime clusterDateTime)
            {
                // The cluster timecode is the rounded milliseconds from the movie start. For
                // example, 1234.6 ms gives 1235. The int range covers about 24.8 days.
                ClusterDateTime = clusterDateTime;

                TimeSpan dataStartTime = clusterDateTime - movieStartDateTime;
                double elementOffset_ms = dataStartTime.TotalMilliseconds;
                TimeCode = (int)(Math.Round(elementOffset_ms));
                SimpleBlocks = new List<SimpleBlockInfo>();
            }

            #endregion Constructor

            #region Accessors / Properties

            /// <summary>
            /// Starting date/time of the cluster (i.e. wallclock time of 1st data added to the cluster).
            /// </summary>
            public DateTime ClusterDateTime { get; private set; }

            /// <summary>
            /// Time in milliseconds of the starting date/time of the cluster from the movie start time.
            /// </summary>
            public int TimeCode { get; private set;}

            /// <summary>
            /// SimpleBlocks in a Matroska cluster contain track no, time, data values
            /// </summary>
            public List<SimpleBlockInfo> SimpleBlocks { get; private set; }

            /// <summary>
            /// New frames are grouped into a new cluster once 50 ms have passed since the current
            /// cluster began.
            /// </summary>
            public static int ClusterFrequency = 50; // milliseconds

            #endregion Accessors / Properties
        }

        /// <summary>
        /// Helper subclass to store information that would comprise information contained within a SimpleBlock.
        /// </summary>
        public class SimpleBlockInfo
        {
            #region Constructor

            /// <summary>
            /// Class constructor with parameters for a spec'd track in a given Matroska file and corresponding data.
            /// </summary>
            public SimpleBlockInfo(int trackNr, int timecode, bool keyFrame, byte[] data)
            {
                TrackNumber = trackNr;
                Timecode_ms = timecode;
                KeyFrame = keyFrame;
                Data = data;
            }

            #endregion Constructor

            #region Accessors / Properties

            /// <summary>
            /// Track number this data corresponds to in the file.
            /// </summary>
            public int TrackNumber { get; private set; }

            /// <summary>
            /// Time in milliseconds of this data.
            /// </summary>
            public int Timecode_ms { get; private set; }

            /// <summary>
            /// Boolean flag if data is a keyframe or not.
            /// </summary>
            public bool KeyFrame { get; private set; }

            /// <summary>
            /// Raw data as byte array.
            /// </summary>
            public byte[] Data { get; private set; }

            #endregion Accessors / Properties
        }

        /// <summary>
        /// Helper subclass to store general data concerning Matroska cues.
        /// </summary>
        public class Cues
        {
            #region Constructor

            /// <summary>
            /// Class constructor taking in the number of tracks contained within the Matroska.
            /// </summary>
            public Cues(int numberOfTracks)
            {
                CuePoints = new List<CuePoint>();
                // One slot per track, where 0 means no cluster has been written for that track
                // yet.
                CueClusterPositions = new int[numberOfTracks];

                // MinValue marks "no cue yet", so the first frame always produces a cue.
                LastUpdateTime = DateTime.MinValue;
            }

            #endregion Constructor

            #region Accessors / Properties

            /// <summary>
            /// Last cluster offsets in file for each track.
            /// </summary>
            public int[] CueClusterPositions { get; set; }  // for each track

            /// <summary>
            /// Last update time for a cue.
            /// </summary>
            private DateTime LastUpdateTime { get; set; }

            /// <summary>
            /// List of cues contained within the Matroska.
            /// </summary>
            public List<CuePoint> CuePoints { get; set; }

            #endregion Accessors / Properties

            #region Constants

            /// <summary>
            /// Frequency in milliseconds of how often a cue will be made.
            /// </summary>
            private const int     CuePointFrequency = 100; // milliseconds

            #endregion Constants

            #region Methods

            /// <summary>
            /// Method determines if a cue should be created, based upon the last cue time that was
            /// stored to be deemed.
            /// </summary>
            public void MakeCueEntry(DateTime currentDateTime, DateTime movieStartDateTime)
            {
                TimeSpan diffTime = currentDateTime - LastUpdateTime;

                // if statement for testing when no cues have been put into mkv yet or 
                // parameterized CuePointFrequency (ms) has passed since last cue
                if ((LastUpdateTime == DateTime.MinValue) || (diffTime.TotalMilliseconds > Cues.CuePointFrequency))
                {
                    CreateCuePoint(currentDateTime, movieStartDateTime);
                    LastUpdateTime = currentDateTime;
                }
            }

            /// <summary>
            /// Method for creating and storing cues with time that cue was created, cluster file positions
            /// of last data writes, and track number the cue corresponds to.
            /// </summary>
            public void CreateCuePoint(DateTime currentDateTime, DateTime movieStartDateTime)
            {
                TimeSpan timeDifference = currentDateTime - movieStartDateTime;
                double dataTimeMilliseconds = timeDifference.TotalMilliseconds;

                // The cue time is the milliseconds since the movie start with the fraction cut
                // off.
                CuePoint newCuePoint = new CuePoint((int)dataTimeMilliseconds);

                for (int i=0; i < CueClusterPositions.Length; i++)
                {
                    // for all tracks for which a position is set
                    if (CueClusterPositions[i] > 0)
                    {
                        // create one for each track, store away time and position where the cluster was in the file                        
                        CueTrackPositions newTrack = new CueTrackPositions((int)(i + 1), CueClusterPositions[i]);
                        newCuePoint.CueTrackPositions.Add(newTrack);
                    }
                }
                
                // save away the cue if it's valid (at least has one track entry)
                if( newCuePoint.CueTrackPositions.Count > 0 )
                {
                    CuePoints.Add(newCuePoint);
                }                
            }

            #endregion Methods
        }

        /// <summary>
        /// Helper sub-subclass to store general data concerning a Matroska cue.
        /// </summary>
        public class CuePoint
        {
            #region Constructor

            /// <summary>
            /// Class constructor to create a cue with the time that it was created in the media presentation.
            /// </summary>
            public CuePoint(int cuePointTime)
            {
                CueTime = cuePointTime;
                this.CueTrackPositions = new List<CueTrackPositions>();
            }

            #endregion Constructor

            #region Accessors / Properties

            /// <summary>
            /// Media presentation time in milliseconds this cue was created at.
            /// </summary>
            public int CueTime { get; set; }

            /// <summary>
            /// Track positions in a Matroska file corresponding to the current data being written (in effect created
            /// at the given cue time).
            /// </summary>
            public List<CueTrackPositions> CueTrackPositions { get; set; }

            #endregion Accessors / Properties
        }

        /// <summary>
        /// Helper sub-subclass to store general data concerning a Matroska cue track positioning stamp.
        /// </summary>
        public class CueTrackPositions
        {
            #region Constructor

            /// <summary>
            /// Class constructor for a cue's track information based on one that was created and stored away.
            /// </summary>
            public CueTrackPositions(int trackNr, int clusterPosition)
            {
                CueTrack = trackNr;
                ClusterPosition = clusterPosition;
            }

            #endregion Constructor

            #region Accessors / Properties

            /// <summary>
            /// Track number associated with this track's position stamp in reference to a Matroska cue.
            /// </summary>
            public int  CueTrack { get; set; }

            /// <summary>
            /// Cluster position in a Matroska file for the cue's corresponding media playback time.
            /// </summary>
            public int  ClusterPosition { get; set; }

            #endregion Accessors / Properties
        }

        /// <summary>
        /// Helper subclass to store information that corresponds to the track setup of a
        /// visual camera video track within a Matroska file.
        /// </summary>
        public class VisualLightTrackSettings
        {
            #region Constructor

            /// <summary>
            /// Class constructor taking in all the track information necessary to create a
            /// visual camera video track.
            /// </summary>
            public VisualLightTrackSettings(int trackNumber, int trackUID, TrackTypeEnum trackType,
                string codecID, long defaultDuration, int pixelWidth, int pixelHeight, int fps, double keyFrameIntervalInSeconds)
            {
                TrackNumber = trackNumber;
                TrackUID = trackUID;
                TrackType = trackType;

                CodecID = codecID;
                DefaultDuration = defaultDuration;
                PixelWidth = pixelWidth;
                PixelHeight = pixelHeight;
                FPS = fps;
                KeyFrameIntervalInSeconds = keyFrameIntervalInSeconds;
            }

            #endregion Constructor

            #region Accessors / Properties

            /// <summary>
            /// Track number for this visual light video data source in the file.
            /// </summary>
            public int TrackNumber { get; private set; }

            /// <summary>
            /// Track UID for this visual light video data source in the file.
            /// </summary>
            public int TrackUID { get; private set; }

            /// <summary>
            /// Track type setting in Matroska file of this visual light source.
            /// </summary>
            public TrackTypeEnum TrackType { get; private set; }

            /// <summary>
            /// Codec identifier tag to be used to input into Matroska file.
            /// </summary>
            public string CodecID { get; private set; }

            /// <summary>
            /// Duration (in ms) of each video frame.
            /// </summary>
            public long DefaultDuration { get; private set; }

            /// <summary>
            /// Pixel width of video frame.
            /// </summary>
            public int PixelWidth { get; private set; }

            /// <summary>
            /// Pixel height of video frame.
            /// </summary>
            public int PixelHeight { get; private set; }

            /// <summary>
            /// FPS of video frame.
            /// </summary>
            public int FPS { get; private set; }

            /// <summary>
            /// Keyframe interval in seconds of video data
            /// </summary>
            public double KeyFrameIntervalInSeconds { get; private set; }

            #endregion Accessors / Properties
        }

        /// <summary>
        /// Helper subclass to store information that corresponds to the track setup of an
        /// IR imager camera video track within a Matroska file.
        /// </summary>
        public class IRTrackSettings
        {
            #region Constructor

            /// <summary>
            /// Class constructor taking in all the track information necessary to create an
            /// IR imager camera video track.
            /// </summary>
            public IRTrackSettings(int trackNumber, int trackUID, TrackTypeEnum trackType,
                string codecID, long defaultDuration, int pixelWidth, int pixelHeight, CompressionScheme desiredCompression)
            {
                TrackNumber = trackNumber;
                TrackUID = trackUID;
                TrackType = trackType;

                CodecID = codecID;
                DefaultDuration = defaultDuration;
                PixelWidth = pixelWidth;
                PixelHeight = pixelHeight;
                DesiredCompression = desiredCompression;
            }

            #endregion Constructor

            #region Accessors / Properties

            /// <summary>
            /// Track number for this IR video data source in the file.
            /// </summary>
            public int TrackNumber { get; private set; }

            /// <summary>
            /// Track UID for this IR video data source in the file.
            /// </summary>
            public int TrackUID { get; private set; }

            /// <summary>
            /// Track type setting in Matroska file of this IR imager.
            /// </summary>
            public TrackTypeEnum TrackType { get; private set; }

            /// <summary>
            /// Codec identifier tag to be used to input into Matroska file.
            /// </summary>
            public string CodecID { get; private set; }

            /// <summary>
            /// Duration (in ms) of each video frame.
            /// </summary>
            public long DefaultDuration { get; private set; }

            /// <summary>
            /// Pixel width of video frame.
            /// </summary>
            public int PixelWidth { get; private set; }

            /// <summary>
            /// Pixel height of video frame.
            /// </summary>
            public int PixelHeight { get; private set; }

            /// <summary>
            /// IR desired compression being used for the microIRG stream
            /// </summary>
            public CompressionScheme DesiredCompression { get; private set; }


            #endregion Accessors / Properties
        }

        /// <summary>
        /// Helper subclass to store information that corresponds to the track setup of a
        /// peripheral data track within a Matroska file.
        /// </summary>
        public class PeripheralDataTrackSettings
        {
            #region Constructor

            /// <summary>
            /// Class constructor taking in all the track information necessary to create a
            /// peripheral data track.
            /// </summary>
            public PeripheralDataTrackSettings(int trackNumber, int trackUID, TrackTypeEnum trackType,
                string codecID, long defaultDuration, int pixelWidth, int pixelHeight)
            {
                TrackNumber = trackNumber;
                TrackUID = trackUID;
                TrackType = trackType;

                CodecID = codecID;
                DefaultDuration = defaultDuration;
                PixelWidth = pixelWidth;
                PixelHeight = pixelHeight;
            }

            #endregion Constructor

            #region Accessors / Properties

            /// <summary>
            /// Track number for this peripheral data source in the file.
            /// </summary>
            public int TrackNumber { get; private set; }

            /// <summary>
            /// Track UID for this peripheral data source in the file.
            /// </summary>
            public int TrackUID { get; private set; }

            /// <summary>
            /// Track type setting in Matroska file of this peripheral imager.
            /// </summary>
            public TrackTypeEnum TrackType { get; private set; }

            /// <summary>
            /// Codec identifier tag to be used to input into Matroska file.
            /// </summary>
            public string CodecID { get; private set; }

            /// <summary>
            /// Duration (in ms) of each peripheral data frame.
            /// </summary>
            public long DefaultDuration { get; private set; }

            /// <summary>
            /// Pixel width of each peripheral data frame.
            /// </summary>
            public int PixelWidth { get; private set; }

            /// <summary>
            /// Pixel height of each peripheral data frame.
            /// </summary>
            public int PixelHeight { get; private set; }

            #endregion Accessors / Properties
        }

        /// <summary>
        /// Helper subclass to store information that corresponds to the track setup of an
        /// audio track within a Matroska file.
        /// </summary>
        public class AudioTrackSettings
        {
            #region Constructor

            /// <summary>
            /// Class constructor taking in all the track information necessary to create an
            /// audio track.
            /// </summary>
            public AudioTrackSettings(int trackNumber, int trackUID, TrackTypeEnum trackType,
                string codecID, int channels, double samplingFrequency, int bitDepth)
            {
                TrackNumber = trackNumber;
                TrackUID = trackUID;
                TrackType = trackType;

                CodecID = codecID;
                Channels = channels;
                SamplingFrequency = samplingFrequency;
                BitDepth = bitDepth;
            }

            #endregion Constructor

            #region Accessors / Properties

            /// <summary>
            /// Track number for this audio data source in the file.
            /// </summary>
            public int TrackNumber { get; private set; }

            /// <summary>
            /// Track UID for this audio data source in the file.
            /// </summary>
            public int TrackUID { get; private set; }

            /// <summary>
            /// Track type setting in Matroska file for this audio track.
            /// </summary>
            public TrackTypeEnum TrackType { get; private set; }

            /// <summary>
            /// Codec identifier tag to be used to input into Matroska file.
            /// </summary>
            public string CodecID { get; private set; }

            /// <summary>
            /// Channels in this audio track setting.
            /// </summary>
            public int Channels { get; private set; }

            /// <summary>
            /// Sampling frequency of this audio track setting.
            /// </summary>
            public double SamplingFrequency { get; private set; }

            /// <summary>
            /// Bit depth/sample size of this audio track setting.
            /// </summary>
            public int BitDepth { get; private set; }

            #endregion Accessors / Properties
        }

        /// <summary>
        /// Enum representing track type as supported by Matroska format-enum specification.
        /// </summary>
        public enum TrackTypeEnum : int
        {
            Video = 1,
            Audio = 2,
        }

        /// <summary>
        /// Enum representing associated datatype revieving this data from the writer.
        /// </summary>
        public enum DataType : int
        {
            Video = 0,
            IR = 1,
            Audio = 2,
            Peripheral = 3,
        }

        #endregion MatroskaWriter Subclasses / Enumerations

        #region MatroskaWriter Instance Variables

        /// <summary>
        /// Helper member to determine if this version of Matroska can support attachments to appropriately
        /// write out information in the Matroska header. Basically is it version Matroska version 3 with
        /// whatever corresponding changes that entailed. Matroska version 2 doesn't support 
        /// attachments.
        /// </summary>
        private bool                    _attachmentsSupported = false;

        /// <summary>
        /// Binary writer member for the Matroska Writer. This is the file stream writer that will be used
        /// for constructing and maintaining the file.
        /// </summary>
        private BinaryWriter            _binaryWriter;

        /// <summary>
        /// Array of visual video/still camera's tracks at the MatroskaWriter's disposal.
        /// </summary>
        private VisualLightTrackSettings[] _visualLightTrackSettings;

        /// <summary>
        /// Array of IR imager camera's tracks at the MatroskaWriter's disposal.
        /// </summary>
        private IRTrackSettings[]       _irTrackSettings;

        /// <summary>
        /// Audio track data member from where the audio data is coming from.
        /// </summary>
        private AudioTrackSettings      _audioTrackSettings;

        /// <summary>
        /// Peripheral data track member from where the peripheral data is coming from.
        /// </summary>
        private PeripheralDataTrackSettings  _peripheralDataTrackSettings;

        /// <summary>
        /// Member containing the number of tracks that are contained within the MatroskaWriter.
        /// </summary>
        public int NumberOfTracks
        {
            get
            {
                return this._numberOfTracks;
            }
            private set
            {
                this._numberOfTracks = value;
            }
        }
        /// <summary>
        /// This default is replaced in OpenMatroskaFile before the Cues are created.
        /// </summary>
        private int _numberOfTracks = 3;  // including one tracks for video, audio -- and peripheral data

        /// <summary>
        /// UTF8Encoding member, simply used repeatedly for various storage purposes in the
        /// Matroska writer.
        /// </summary>
        private UTF8Encoding            _encoding = new UTF8Encoding();

        /// <summary>
        /// Frame counter, reset when a new file is opened.
        /// </summary>
        private int                     _frameNumber;

        /// <summary>
        /// Member containing the filename of the Matroska file for media storage.
        /// </summary>
        private string                  _fileName = String.Empty;

        /// <summary>
        /// Member containing the DateTime that the movie is submitted ready to record before first
        /// data is submitted. Useful timestamp/framing data after it has been set.
        /// </summary>
        private DateTime                _movieStartTime = DateTime.MinValue;

        /// <summary>
        /// Helper member member that contains the position of where the Matroskal segment started being inserted
        /// into the file.
        /// </summary>
        private ElementPositions        _segment_Offsets;

        /// <summary>
        /// Helper member that contains the position of where the Matroskal seek info offset is in the segment.
        /// </summary>
        private ElementPositions        _seek_SeekPosition_Info_Offsets;

        /// <summary>
        /// Helper member that contains the position of where the Matroskal seek tracks offset is in the segment.
        /// </summary>
        private ElementPositions        _seek_SeekPosition_Tracks_Offsets;

        /// <summary>
        /// Helper member that contains the position of where the Matroskal seek tags offset is in the segment.
        /// </summary>
        private ElementPositions        _seek_SeekPosition_Tags_Offsets;

        /// <summary>
        /// Helper member that contains the position of where the Matroskal seek cues offset is in the segment.
        /// </summary>
        private ElementPositions        _seek_SeekPosition_Cues_Offsets;

        /// <summary>
        /// Helper member that contains the position of where the Matroskal seek attachments offset is in the segment.
        /// </summary>
        private ElementPositions        _seek_SeekPosition_Attachments_Offsets;

        /// <summary>
        /// Member for keeping track of where the current cluster in the file is, and all that
        /// entails with that information being available.
        /// </summary>
        private Cluster                 _cluster;

        /// <summary>
        /// Member containing the cues for navigation within a Matroskal file. Updated as data is written into
        /// the Matroska file.
        /// </summary>
        private Cues                    _cues;

        /// <summary>
        /// Matroska object has a sub-element referencing the duration of the movie
        /// Because we typically won't know the duration of the movie until the matroska file
        /// is complete, we put it at the end of the matroska file, so we need to save away
        /// the position of the duration data.
        /// </summary>
        private ElementPositions        _info_Duration_Offsets;

        #endregion MatroskaWriter Instance Variables

        /// <summary>
        /// Class constructor for the Matroska writer creates all the necessary dependencies for
        /// file handling, tracks, etc.
        /// </summary>
        public MatroskaWriter()
        {
        }

        /// <summary>
        /// Helper method to initialize and set corresponding member variables before opening and creating a
        /// new Matroska file for media storage.
        /// </summary>
        private void initialize()
        {
            this._encoding = new UTF8Encoding();
            this._fileName = String.Empty;
            // The real setting is assigned in OpenMatroskaFile after this call. The seek head and
            // tags read it, so it must be set before they are written.
            this._attachmentsSupported = false; // set from the open parameters afterwards
            this._binaryWriter = null;

            this._segment_Offsets = new ElementPositions();
            this._seek_SeekPosition_Info_Offsets = new ElementPositions();
            this._seek_SeekPosition_Tracks_Offsets = new ElementPositions();
            this._seek_SeekPosition_Tags_Offsets = new ElementPositions();
            this._seek_SeekPosition_Cues_Offsets = new ElementPositions();
            this._seek_SeekPosition_Attachments_Offsets = new ElementPositions();

            this._info_Duration_Offsets = new ElementPositions();

            this._movieStartTime = DateTime.MinValue;
            this._cluster = null;
            // This uses NumberOfTracks, so the count must already be set when initialize() runs.
            this._cues = new Cues(this.NumberOfTracks);

            this._frameNumber = 0;  // not used
        }

        /// <summary>
        /// Method used for Matroska file creation. Opens and prepares a Matroska file for media
        /// data input in accord to track settings specified.
        /// </summary>
        /// <param name="fileName">Name of the Matroska file to be created.</param>
        /// <param name="visualLightTrackSettings">Array of tracks present that are either from a visible camera or from an MSX camera mock-up (i.e. single frame of MSX)</param>
        /// <param name="irTrackSettings">Array of tracks present that will be IR camera streaming data</param>
        /// <param name="audioTrackSettings">Audio Track settings for a single audio track</param>
        /// <param name="peripheralTrackSettings">Peripheral data settings, counted as a single track as well (i.e. graph data, temperature source data/etc.)</param>
        /// <param name="attachmentsSupported">If we support attachments to the Matroska file, must be compliant with Matroska version 3 or newer</param>
        public void OpenMatroskaFile(string fileName, VisualLightTrackSettings[] visualLightTrackSettings,
                                     IRTrackSettings[] irTrackSettings, AudioTrackSettings audioTrackSettings, PeripheralDataTrackSettings peripheralTrackSettings,
                                     bool attachmentsSupported)
        {
            // protect against multiple opens occurring
            if (_binaryWriter != null)
            {
                // A second open while a file is active is ignored. The current file stays open.
                return;
            }

            // NumberOfTracks counts every visual and IR track, plus one audio and one peripheral
            // track. The count sizes the per-track cue position array, so it must be set before
            // initialize() creates the Cues. Both track arrays must be non-null.
            int numberOfTracksExceptPeripheralData = 0;
            numberOfTracksExceptPeripheralData += visualLightTrackSettings.Length;
            numberOfTracksExceptPeripheralData += irTrackSettings.Length;
            numberOfTracksExceptPeripheralData += 1; // for AudioTracksettings stuff
            this.NumberOfTracks = numberOfTracksExceptPeripheralData + 1; // add in for peripheral

            // initialize() clears all state, so the settings assignments below must come after it.
            initialize();

            _fileName = fileName;
            _visualLightTrackSettings = visualLightTrackSettings;
            _irTrackSettings = irTrackSettings;
            _audioTrackSettings = audioTrackSettings;
            _peripheralDataTrackSettings = peripheralTrackSettings;
            _attachmentsSupported = attachmentsSupported;

            // Matroska writer gets opened with buffer file size
            _binaryWriter = createBinaryWriter(fileName);

            // Read through the spec from https://www.matroska.org/technical/specs/index.html
            // Basically we're writing out a spec compliant matroska as we go along
            writeEBMLHeader(_binaryWriter);
            // The order of these steps matters. The seek head must be written before the Info,
            // Tracks and Tags elements, because each of those patches its own seek entry, and that
            // entry's Data_Position is only set inside writeSeekElement.
            writeSegmentIDAndSizePlaceholder(_binaryWriter);
            writeMetaSeekInformation(_binaryWriter); // sort of useless -- for spec and padding
            writeSegmentInformation(_binaryWriter);
            writeTracksInformation(_binaryWriter);
            writeTaggingInformation(_binaryWriter);  // Identification of us (Matroska library name and version, creation date, perhaps other tagging info that we want to identify about the file
        }

        /// <summary>
        /// Method to close a Matroska file.
        /// </summary>
        public void CloseMatroskaFile()
        {
            // if we haven't stopped the recording yet, we'll finalize all the cues, clusters, and duration data into the file
            if (_movieStartTime != DateTime.MinValue)
            {
                // Stopping first writes the last cluster, the cues and the duration, so they fall
                // inside the segment size computed below.
                StopRecording(DateTime.Now);
            }

            // We need to update -- fixup the segment length field now that we know the computed segment length
            if (_binaryWriter != null)
            {
                // The segment size is the current end of the file minus the segment data start. It
                // therefore has to be computed after StopRecording has appended the final cluster
                // and the cues. Attachments count toward it only if they were written before this
                // call.
                byte[] segmentSize = EBMLElement.buildSizeField(_binaryWriter.BaseStream.Position - _segment_Offsets.Data_Position, (int)_segment_Offsets.Size_Length);
                updateFile(_binaryWriter, _segment_Offsets.Size_Position, segmentSize);
            }

            // close out the Matroska file
            if (_binaryWriter != null)
            {
                _binaryWriter.Flush();
                _binaryWriter.Dispose();
                _binaryWriter = null;
            }

            // reset variables
            _movieStartTime = DateTime.MinValue;
            _visualLightTrackSettings = null;
            _irTrackSettings = null;
            _audioTrackSettings = null;
        }

        /// <summary>
        /// Method that starts the recording session of the Matroska file. This fills in the 'START' time for the data that
        /// is being captured and ready for file storage in the opened Matroska file.
        /// </summary>
        public void StartRecording(DateTime movieStartTime)
        {
            // Calls made before OpenMatroskaFile are ignored, and frames are not recorded until a
            // start time is set.
            if (_binaryWriter == null)
            {
                return;  // file needs to be opened, no data received yet ;)
            }

            // check out parameters to see if we have a good start time and start movie time accordingly, otherwise
            // use current time
            if( (movieStartTime == DateTime.MinValue) || (movieStartTime == DateTime.MaxValue))
            {
                // DateTime.MinValue is UI button value stating don't pass start time, movie start is 'now'
                // DateTime.MaxValue is our default from the MKV_Naming library flow to resume a video, we'll do the same thing
                // as the 'now' state because we're resuming a video anyway
                _movieStartTime = DateTime.Now;
            }
            else
            {
                // for special situations where one of the times is pre-set, we'll use it.
                _movieStartTime = movieStartTime;
            }
        }

        /// <summary>
        /// Method that stops the recording session of the Matroska file. This fills in the 'STOP' time for the data that
        /// is being captured and written in the opened matroska file.
        /// </summary>
        public void StopRecording(DateTime movieEndTime)
        {
            DateTime stopRecordingStartTime = DateTime.Now;

            // will effectively do nothing if the writer is closed, or if we never started (ideally)
            // if we're called twice, we wouldn't want to do anything on the 2nd time through, hopefully
            // the _movieStartTime is set to MinValue accordingly
            if (_binaryWriter == null || _movieStartTime == DateTime.MinValue)
            {
                return;
            }

            // Save out the final cluster
            if (_cluster != null)
            {
                // The cluster field is cleared before writing, so the same cluster cannot be
                // written twice if StopRecording is reached again.
                Cluster Cluster2Write = _cluster;
                _cluster = null;
                writeCluster(_binaryWriter, Cluster2Write);
            }

            // save out/write the cues
            if (_cues != null)
            {
                // The cues are written after the last cluster, so each cluster's position is
                // already recorded in CueClusterPositions.
                writeCues(_binaryWriter, _cues);
            }

            // set the movie end timestamp to current time if none is specified
            if (movieEndTime == DateTime.MinValue || movieEndTime == DateTime.MaxValue)
            {
                movieEndTime = DateTime.Now;
            }

            // compute duration and save it away and update the duration field
            TimeSpan duration = movieEndTime - _movieStartTime;
            // The duration is in milliseconds, which matches the 1 ms TimecodeScale. For example,
            // a 2.5 s recording stores 2500.0.
            byte[] durationField = BitConverter.GetBytes(duration.TotalMilliseconds); // will be double type at this point...

            // reverse order
            Array.Reverse(durationField, 0, durationField.Length);

            updateFile(_binaryWriter, _info_Duration_Offsets.Data_Position, durationField);

            // Resetting the start time makes a second StopRecording call, or the one inside
            // CloseMatroskaFile, return without writing again.
            _movieStartTime = DateTime.MinValue;

            TimeSpan timeElapsed = DateTime.Now - stopRecordingStartTime;
            System.Diagnostics.Debug.Print("::=> StopRecording Computation Time: " + timeElapsed.ToString());
        }

        /// <summary>
        /// This method is the heart of the Matroska writer; it allows the writing of any frame of data into the file
        /// per specifications of the class, necessary dependencies, etc...
        /// </summary>
        /// <param name="dataType">Type of data to be written</param>
        /// <param name="trackIndex">Track that the data correspondence belongs to</param>
        /// <param name="frameDateTime">DateTime of when frame was captured in real time</param>
        /// <param name="data">Actual data as a byte array to be written into the Matroska file.</param>
        public void WriteFrameOfData(DataType dataType, int trackIndex, DateTime frameDateTime, byte[] data)
        {
            // check for state opened, and movie started, otherwise nothing to do ;)
            if (_binaryWriter == null || _movieStartTime == DateTime.MinValue)
            {
                return;
            }

            // if frame time is not set correctly, set it to "current time"
            if (frameDateTime == DateTime.MinValue || frameDateTime == DateTime.MaxValue)
            {
                frameDateTime = DateTime.Now;
            }

            // either there is no cluster, so make one, or we need to make a new cluster and write the old one out
            if (_cluster == null)
            {
                _cluster = new Cluster(_movieStartTime, frameDateTime);
                addBlockToCluster(_cluster, dataType, trackIndex, frameDateTime, data);
            }
            else
            {
                // make new cluster, write old one out, timecode header is within the cluster
                // create cluster if over guideline frequency
                if ((frameDateTime - _cluster.ClusterDateTime).TotalMilliseconds > Cluster.ClusterFrequency)
                {
                    Cluster Cluster2Write = _cluster;
                    // The replacement cluster is installed before the old one is written. The
                    // incoming frame is then added to the new cluster, which starts at this
                    // frame's time.
                    _cluster = new Cluster(_movieStartTime, frameDateTime);

                    writeCluster(_binaryWriter, Cluster2Write);
                }

                // add to the cluster
                addBlockToCluster(_cluster, dataType, trackIndex, frameDateTime, data);
            }

            // write out a cue
            if (_cues != null)
            {
                // Cue entries are made at frame time but point at clusters already written. The
                // newest cluster only reaches the cues after it is flushed.
                _cues.MakeCueEntry(frameDateTime, _movieStartTime);
            }
        }

        // Support method for WriteFrameOfData, determines which track settings to pull from
        // and build upon when constructing the Matroska Simple Block to be cached and written
        // in the Matroska cluster
        private void addBlockToCluster(Cluster cluster, DataType dataType, int trackIndex, DateTime frameDateTime, Byte[] data)
        {
            // A block timecode is its offset from the cluster start, rounded to whole
            // milliseconds. For example, a frame 12.6 ms after the cluster start gets 13.
            TimeSpan offsetTimeSpan = frameDateTime - cluster.ClusterDateTime;
            int timecode = (int)(Math.Round(offsetTimeSpan.TotalMilliseconds));
            int trackNr = -1;
            switch (dataType)
            {
                case DataType.Video:
                    if (_visualLightTrackSettings != null && trackIndex < _visualLightTrackSettings.Length)
                    {
                        trackNr = _visualLightTrackSettings[trackIndex].TrackNumber;
                    }
                    break;

                case DataType.Audio:
                    if (_audioTrackSettings != null)
                    {
                        trackNr = _audioTrackSettings.TrackNumber;
                    }
                    break;

                case DataType.IR:
                    if (_irTrackSettings != null && trackIndex < _irTrackSettings.Length)
                    {
                        trackNr = _irTrackSettings[trackIndex].TrackNumber;
                    }
                    break;

                case DataType.Peripheral:
                    if (_peripheralDataTrackSettings != null)
                    {
                        trackNr = _peripheralDataTrackSettings.TrackNumber;
                    }
                    break;
            }

            // trackNr stays -1 when the settings for that data type are missing or the index is
            // past the array, and the frame is then dropped without error.
            if (trackNr > 0)
            {
                // all frames are key frames
                SimpleBlockInfo simpleBlockInfo = new SimpleBlockInfo(trackNr, timecode, true, data);
                if (simpleBlockInfo != null)
                {
                    // The lock is on the cluster object itself. Code that enumerates SimpleBlocks
                    // must take the same lock to be coordinated with this add.
                    lock (cluster)
                    {
                        cluster.SimpleBlocks.Add(simpleBlockInfo);
                    }
                }
            }
        }

        /// <summary>
        /// Method for writing out attachments data. We keep this at the 'end' of the file, but we also
        /// use a seek offset into it so we can come back and write it out later. Typically we can't figure
        /// out the offset until the file is mostly completed -- we wait to close it.
        /// </summary>
        public void WriteAttachmentsData(byte[] attachmentsData)
        {
            // When attachments were not enabled at open, there is no seek entry or tag for them,
            // so the data is ignored.
            if (_attachmentsSupported == true)
            {
                writeAttachmentSection(_binaryWriter, attachmentsData);
            }
        }

        /// <summary>
        /// Method helper to create the Matroska file in accord with some established buffer limit.
        /// </summary>
        /// <param name="fileName">Name of the Matroska file to be created at the specified buffer size.</param>
        /// <returns>Initialized BinaryWriter for Matroska file creation</returns>
        private BinaryWriter createBinaryWriter(string fileName)
        {
            // use a 10MB Buffer
            int buffSize = 10000000;

            // FileMode.Create truncates any existing file of that name. The 10,000,000-byte buffer
            // absorbs the many small writes and back-patches done per cluster.
            BinaryWriter binaryWriter = new BinaryWriter(new FileStream(fileName, FileMode.Create, FileAccess.ReadWrite, FileShare.None, buffSize), Encoding.Default, false);
            return binaryWriter;
        }

        /// <summary>
        /// Method helper to write the EBML header and sub-elements necessary for the Matroska
        /// file based on the structure at hand.
        /// </summary>
        /// <param name="binaryWriter">BinaryWriter to be used for the Matroska file created, opened, etc...</param>
        private void writeEBMLHeader(BinaryWriter binaryWriter)
        {
            // write in EBML header stuff:
            //            EBMLVersion: 1
            //            EBMLReadVersion: 1
            //            EBMLMaxIDLength: 4
            //            EBMLMaxSizeLength: 8
            //            DocType: matroska
            //            DocTypeVersion: 2
            //            DocTypeReadVersion: 2

            long headerOffset = 0;
            byte[] headerBuffer = null;

            byte[] EBMLVersionElement = new byte[1] { 1 };
            byte[] EBMLVersion_Element = buildElement(0x4286, EBMLVersionElement);
            headerOffset += EBMLVersion_Element.Length;

            byte[] EBMLReadVersionElement = new byte[1] { 1 };
            byte[] EBMLReadVersion_Element = buildElement(0x42f7, EBMLReadVersionElement);
            headerOffset += EBMLReadVersion_Element.Length;

            byte[] EBMLMaxIDLengthElement = new byte[1] { 4 };
            byte[] EBMLMaxIDLength_Element = buildElement(0x42f2, EBMLMaxIDLengthElement);
            headerOffset += EBMLMaxIDLength_Element.Length;

            byte[] EBMLMaxSizeLengthElement = new byte[1] { 8 };
            byte[] EBMLMaxSizeLength_Element = buildElement(0x42f3, EBMLMaxSizeLengthElement);
            headerOffset += EBMLMaxSizeLength_Element.Length;

            string DocTypeString = "matroska";
            byte[] DocType_Element = buildElement(0x4282, DocTypeString);
            headerOffset += DocType_Element.Length;

            byte[] DocTypeVersionElement = new byte[1] { 2 };
            byte[] DocTypeVersionString_Element = buildElement(0x4287, DocTypeVersionElement);
            headerOffset += DocTypeVersionString_Element.Length;

            byte[] DocTypeReadVersionElement = new byte[1] { 2 };
            byte[] DocTypeReadVersionString_Element = buildElement(0x4285, DocTypeReadVersionElement);
            headerOffset += DocTypeReadVersionString_Element.Length;

            // The header buffer is sized from the summed child lengths, so the children fit
            // exactly before being wrapped in the EBML header element.
            headerBuffer = new byte[headerOffset];
            int buffOffset = 0;
            System.Buffer.BlockCopy(EBMLVersion_Element, 0, headerBuffer, buffOffset, EBMLVersion_Element.Length);
            buffOffset += EBMLVersion_Element.Length;
            System.Buffer.BlockCopy(EBMLReadVersion_Element, 0, headerBuffer, buffOffset, EBMLReadVersion_Element.Length);
            buffOffset += EBMLReadVersion_Element.Length;
            System.Buffer.BlockCopy(EBMLMaxIDLength_Element, 0, headerBuffer, buffOffset, EBMLMaxIDLength_Element.Length);
            buffOffset += EBMLMaxIDLength_Element.Length;
            System.Buffer.BlockCopy(EBMLMaxSizeLength_Element, 0, headerBuffer, buffOffset, EBMLMaxSizeLength_Element.Length);
            buffOffset += EBMLMaxSizeLength_Element.Length;
            System.Buffer.BlockCopy(DocType_Element, 0, headerBuffer, buffOffset, DocType_Element.Length);
            buffOffset += DocType_Element.Length;
            System.Buffer.BlockCopy(DocTypeVersionString_Element, 0, headerBuffer, buffOffset, DocTypeVersionString_Element.Length);
            buffOffset += DocTypeVersionString_Element.Length;
            System.Buffer.BlockCopy(DocTypeReadVersionString_Element, 0, headerBuffer, buffOffset, DocTypeReadVersionString_Element.Length);
            buffOffset += DocTypeReadVersionString_Element.Length;

            byte[] EBMLHeader = buildElement(0x1A45DFA3, headerBuffer);
            binaryWriter.Write(EBMLHeader);
        }

        /// <summary>
        /// Method helper for creating the segment information in the Matroska file with necessary placeholders for filling in
        /// information later on (i.e. file length, end chapter/seek information, number of cues, etc.)
        /// </summary>
        /// <param name="binaryWriter">BinaryWriter object being used to write out the file.</param>
        private void writeSegmentIDAndSizePlaceholder(BinaryWriter binaryWriter)
        {
            // Matroska Spec Segment:
            //   Segment ID (4 Bytes) :                             0x18538067
            //         Segment Size (1 to 8 Bytes) :                <size>  (initially 8 bytes length)
            //               SeekHead ID (4 Bytes) :                0x114D9B74
            //                     SeekHead Size (1 to 8 Bytes):    <size> (2-bytes, followed by a 105 byte void element)
            //                          Seek ID (4 bytes) :         0x4DBB
            //                                Seek Size (1 byte):   18
            //                                      Seek ID Field (4 bytes):      0x53AB (for an Info ID) [SeekID]
            //                                      Seek ID (4 bytes):            0x1549A966 [Info ID]
            //                                      Seek Position Field (4 bytes):0x53AC
            //                                      Seek Position (8 bytes):      <position> (initially zero filled)  [Seek Position]
            //                          Seek ID (4 bytes) :         0x4DBB
            //                                Seek Size (1 byte):   18                                          
            //                                      Seek ID Field (4 bytes):      0x53AB (for a Tracks ID) [SeekID]
            //                                      Seek ID (4 bytes):            0x1654AE6B [Tracks ID]
            //                                      Seek Position Field (4 bytes):0x53AC
            //                                      Seek Position (8 bytes):      <position> (initially zero filled)  [Seek Position]
            //                          Seek ID (4 bytes) :         0x4DBB
            //                                Seek Size (1 byte):   18                                          
            //                                      Seek ID Field (4 bytes):      0x53AB (for a Tag ID) [SeekID]
            //                                      Seek ID (4 bytes):            0x1254C367 [Tag ID]
            //                                      Seek Position Field (4 bytes):0x53AC
            //                                      Seek Position (8 bytes):      <position> (initially zero filled)  [Seek Position]
            //                          Seek ID (4 bytes) :         0x4DBB
            //                                Seek Size (1 byte):   18                                          
            //                                      Seek ID Field (4 bytes):      0x53AB (for a Cues ID) [SeekID]
            //                                      Seek ID (4 bytes):            0x1C53BB6B [Cues ID]
            //                                      Seek Position Field (4 bytes):0x53AC
            //                                      Seek Position (8 bytes):      <position> (initially zero filled)  [Seek Position]
            //                          Seek ID (4 bytes) :         0x4DBB  (only if attachments are supported)
            //                                Seek Size (1 byte):   18                                          
            //                                      Seek ID Field (4 bytes):      0x53AB (for an Attachments ID) [SeekID]
            //                                      Seek ID (4 bytes):            0x1941A469 [Attachments ID]
            //                                      Seek Position Field (4 bytes):0x53AC
            //                                      Seek Position (8 bytes):      <position> (initially zero filled)  [Seek Position]
            //                          Void 0xEC (To pad out for later added IDs at the end)
            //                                      Void Element Size:            105
            //                                      Value Data (105 bytes):       zero filled
            //            Info ID (4 Bytes) :                       0x1549A966
            //                  Info Size (1 to 8 Bytes):           <size>
            //                        TimecodeScale field (3 bytes):0x2AD7B1
            //                        TimecodeScale (3 bytes):      <scale>
            //                        Muxing App field (2 bytes):   0x4D80
            //                        Muxing App (n bytes):         "Lavf54.20.3"
            //                        Writing App field (2 bytes):  0x5741
            //                        Writing App (n bytes):        "Lavf54.20.3"
            //                        UID field (2 bytes):          0x73A4
            //                        UID (16 bytes):               <UID>
            //                        Duration field (2 bytes):     0x4489
            //                        Duration (8 bytes):           <duration>  <-- Because we don't know this until we're all done, save this away to fix up later...
            //            Tracks ID (4 Bytes) :                     0x1654AE6B
            //                  Track entry ID (1 Byte) :           0xAE
            //                        track entry size (1 bytes):   <size>
            //                           track number field (1 byte):            0xD7
            //                           track number (1 byte):                  <num>
            //                           track UID field (2 Byte):               0x73C5
            //                           track UID (1 Byte):                     <UID>
            //                           flag lacing field (1 Byte):             0x9C
            //                           flag lacing (1 Byte):                   0
            //                           track language field (3 Bytes):         0x22B59C
            //                           track language (3 Bytes):               "und"
            //                           track codec ID field (1 Byte):          0x86
            //                           track codec ID string (n Bytes):        <codec ID string>
            //                           track type field (1 Bytes):             0x83
            //                           track type (1 Byte):                    0x01
            //                           track default duration field (3 Bytes): 0x23E383
            //                           track default duration (1 Byte):        <duration in ns (42ms < d < 67ms for 24-15fps) for vid, (0 <= d <20ms for audio)
            //                           If ( track type = video )
            //                              video settings ID (1 Byte):           0xE0
            //                              video settings size (n Bytes):        <size>
            //                                 pixel width field (1 Byte):        0xB0
            //                                 pixel width (n Bytes):             <width>
            //                                 pixel height field (1 Byte):       0xBA
            //                                 pixel height (n Bytes):            <height>
            //                          
            //                  ... other tracks would go here, or above ...
            // 
            //            Tags ID (4 Bytes) :                       0x1254C367
            //                  Tags Size (1 to 8 Bytes):           <size>
            //                        Tag ID (2 Bytes) :            0x7373
            //                              Tag Size:               n
            //                              Tag Targets ID (2 Bytes) : 0x63C0 (empty)
            //                              Tag Simple Tag ID (2 Bytes):  0x67C8
            //                                    Simple Tag Size:                      n
            //                                    Simple Tag Name ID = 0x45A3 (2-Bytes)
            //                                    Simple Tag Name Data (n-Bytes):       "ENCODER"
            //                                    Simple Tag String ID (2-Bytes) :      0x4487
            //                                    Simple Tag String Data (n-Bytes) :    "Lavf54.20.3"
            //              Tag ID (2 Bytes) :            0x7373  (only if attachments are supported)
            //                    Tag Size:               n
            //                    Tag Targets ID (2 Bytes) : 0x63C0
            //                          Targets TagTrackUID ID (2 Bytes): 0x63C5
            //                          Targets TagTrackUID Data (1 Byte): 4
            //                    Tag Simple Tag ID (2 Bytes):  0x67C8
            //                          Simple Tag Name Data:                "FILENAME"
            //                          Simple Tag String Data:              "SelmetraAttachments.gpbenc"
            //                    Tag Simple Tag ID (2 Bytes):  0x67C8
            //                          Simple Tag Name Data:                "MIMETYPE"
            //                          Simple Tag String Data:              "application/protobuf"
            //         Cluster (0 or more sub-sets) :             0x1F43B675
            //              Timecode  (1 sub-set) :               0xE7
            //                    data (n bytes) :                0x timestamp in ms
            //              SimpleBlock (0 or more sub-sets) :    0xA3
            //                    track number, relative timecode, flags, data
            //         Cues :                                     0x1C53BB6B
            //              Cue Point (0 or more sub-sets) :      0xBB
            //                    Cue Time :                      0xB3
            //                    Cue Track Positions :           0xB7  (track 0xF7, cluster position 0xF1)
            //         Attachments ID (4 Bytes) :                 0x1941A469  (only if attachments are supported)
            //              Attached File ID (2 bytes):           0x61A7
            //                    Attachment File Name (0x466E):        "SelmetraAttachments.gpbenc"
            //                    Attachment File MIME Type (0x4660):   "application/proto"
            //                    Attachment File Data (0x465C):        <attachments data>
            //                    Attachment File UID (0x46AE):         <UID>
            //                    Attachment File Description (0x467E): "Selmetra Attachment Data"

            // -- segment
            _segment_Offsets.ID_Position = binaryWriter.BaseStream.Position;
            byte[] segment_ID = getIDAsBytes(0x18538067);
            _segment_Offsets.ID_Length = segment_ID.Length;
            binaryWriter.Write(segment_ID);

            // size gets fixed up when the file is closed
            _segment_Offsets.Size_Position = binaryWriter.BaseStream.Position;
            // This width is reused when the real size is built, so the patched field occupies
            // exactly these 8 bytes.
            _segment_Offsets.Size_Length = 8;
            byte[] segment_Size = new byte[_segment_Offsets.Size_Length];
            // The eight zero bytes are an 8-byte EBML size field with a value of 0. A leading 0x01
            // marks the 8-byte length. The real segment size is written over it in
            // CloseMatroskaFile, at the same 8-byte width.
            segment_Size[0] = 1;
            binaryWriter.Write(segment_Size);

            // All seek and cue positions are stored relative to this offset, which is the first
            // byte after the segment size field. They are not absolute file offsets.
            _segment_Offsets.Data_Position = binaryWriter.BaseStream.Position;
        }

        /// <summary>
        /// Method helper for writing out the seek head with placeholder seek positions, followed by a void element for padding.
        /// </summary>
        /// <param name="binaryWriter">BinaryWriter object being used to write out the file.</param>
        private void writeMetaSeekInformation(BinaryWriter binaryWriter)
        {
            // -- seek head
            ElementPositions seekHead_Offsets = new ElementPositions();
            byte[] seekHead_ID = getIDAsBytes(0x114D9B74);
            seekHead_Offsets.ID_Position = binaryWriter.BaseStream.Position;
            seekHead_Offsets.ID_Length = seekHead_ID.Length;
            binaryWriter.Write(seekHead_ID);

            // The two zero bytes are a placeholder. They are overwritten with a 2-byte size once
            // the seek entries are known. Two bytes cover sizes up to 16382, and this seek head
            // holds at most five 21-byte entries.
            byte[] seekHead_Size = new byte[2]; // more to be written in soon...
            seekHead_Offsets.Size_Position = binaryWriter.BaseStream.Position;
            seekHead_Offsets.Size_Length = 2; // two bytes are enough for the seek head size
            binaryWriter.Write(seekHead_Size);

            // seek information bytes already for these elements as they are 'required' for a good matroska
            seekHead_Offsets.Data_Position = binaryWriter.BaseStream.Position;

            writeSeekElement(binaryWriter, 0x1549A966, _seek_SeekPosition_Info_Offsets);
            writeSeekElement(binaryWriter, 0x1654AE6B, _seek_SeekPosition_Tracks_Offsets);
            writeSeekElement(binaryWriter, 0x1254C367, _seek_SeekPosition_Tags_Offsets);
            writeSeekElement(binaryWriter, 0x1C53BB6B, _seek_SeekPosition_Cues_Offsets);
            if (_attachmentsSupported == true)
            {
                writeSeekElement(binaryWriter, 0x1941A469, _seek_SeekPosition_Attachments_Offsets);
            }

            // fixup on the Seek Head size
            seekHead_Size = EBMLElement.buildSizeField(binaryWriter.BaseStream.Position - seekHead_Offsets.Data_Position, (int)seekHead_Offsets.Size_Length);
            updateFile(binaryWriter, seekHead_Offsets.Size_Position, seekHead_Size);

            // pad with a void element of 105 bytes
            writeVoid(binaryWriter, 105);
        }

        /// <summary>
        /// Method helper for writing out a seek element in the Matroska file.
        /// </summary>
        /// <param name="seekID">Ultimate id of the element we'd like to seek into.</param>
        private void writeSeekElement(BinaryWriter binaryWriter, int seekID, ElementPositions savedElementPositions)
        {
            byte[] seekHead_Seek_ID = getIDAsBytes(0x4DBB);
            binaryWriter.Write(seekHead_Seek_ID);

            // size has internal val portion and rest that is 4-bytes + 2-bytes + 8-bytes = 16 plus 2 bytes of element size fields = 18-bytes required  
            byte[] seekHead_Seek_Size = EBMLElement.buildSizeField(18);
            binaryWriter.Write(seekHead_Seek_Size);

            //                                Seek ID Field (4 bytes): 0x53AB (for a Tag ID) [SeekID]
            //                                Seek ID (4 bytes):       0x1254C367 [Tag ID]
            byte[] seekHead_Seek_SeekID = getIDAsBytes(seekID);
            byte[] seekHead_Seek_SeekID_Element = buildElement(0x53AB, seekHead_Seek_SeekID);
            binaryWriter.Write(seekHead_Seek_SeekID_Element);

            //                                Seek Position Field (4 bytes):   0x53AC
            //                                Seek Position (8 bytes):         <position> (initially zero filled)  [Seek Position]
            byte[] seekHead_Seek_SeekPosition_ID = getIDAsBytes(0x53AC);
            // The positions are stored in the caller's ElementPositions object, so each section
            // can later find its own seek slot.
            savedElementPositions.ID_Position = binaryWriter.BaseStream.Position;
            savedElementPositions.ID_Length = seekHead_Seek_SeekPosition_ID.Length;
            binaryWriter.Write(seekHead_Seek_SeekPosition_ID);

            byte[] seekHead_Seek_SeekPosition_Size = EBMLElement.buildSizeField(8);
            savedElementPositions.Size_Position = binaryWriter.BaseStream.Position;
            savedElementPositions.Size_Length = seekHead_Seek_SeekPosition_Size.Length;
            binaryWriter.Write(seekHead_Seek_SeekPosition_Size);

            // The 8 zero bytes hold the target element's segment-relative offset until the owning
            // element writes itself and patches this Data_Position.
            byte[] seekHead_Seek_SeekPosition_SeekPosition = new byte[8];
            savedElementPositions.Data_Position = binaryWriter.BaseStream.Position;
            savedElementPositions.Data_Length = seekHead_Seek_SeekPosition_SeekPosition.Length;
            binaryWriter.Write(seekHead_Seek_SeekPosition_SeekPosition);
        }

        /// <summary>
        /// Method helper for writing out general segment information for the Matroska file.
        /// </summary>
        /// <param name="binaryWriter">BinaryWriter object being used to write out the file.</param>
        private void writeSegmentInformation(BinaryWriter binaryWriter)
        {
            // Info ID (4 Bytes) :        0x1549A966
            //       Info Size (1 to 8 Bytes):             <size>
            //             TimecodeScale field (3 bytes):  0x2AD7B1
            //             TimecodeScale (3 bytes):        <scale in ns (we use ms/1 million)>
            //             Muxing App field (2 bytes):     0x4D80
            //             Muxing App (n bytes):           "Lavf54.20.3"
            //             Writing App field (2 bytes):    0x5741
            //             Writing App (n bytes):          "Lavf54.20.3"
            //             UID field (2 bytes):            0x73A4
            //             UID (16 bytes):                 <UID>
            //             Duration field (2 bytes):       0x4489
            //             Duration (8 bytes):             <duration>  <-- Because we don't know this until we're all done, save this away to fix up later...

            /////////////////////////////////////////////////////
            ElementPositions elementInfo = new ElementPositions();

            byte[] infoID = getIDAsBytes(0x1549A966);
            elementInfo.ID_Position = binaryWriter.BaseStream.Position;
            elementInfo.ID_Length = infoID.Length;
            binaryWriter.Write(infoID);

            byte[] info_Size = new byte[8]; // more to be written in soon (well, we can always update...)
            elementInfo.Size_Position = binaryWriter.BaseStream.Position;
            elementInfo.Size_Length = 8;
            binaryWriter.Write(info_Size);

            elementInfo.Data_Position = binaryWriter.BaseStream.Position;
            /////////////////////////////////////////////////////

            // Write out info: Timecode Scale (in milliseconds), MuxingApp, WritingApp, UID for the movie instance, and the Media Duration.
            // We don't yet have a duration, so we'll save away the position offset and write it in later when recording stops

            // write out some basic information
            byte[] timecodeScale = getIntAsBytes(1000000, 3);
            byte[] timecodeScaleElement = buildElement(0x2AD7B1, timecodeScale);
            binaryWriter.Write(timecodeScaleElement);

            string muxingAppName = "Lavf54.20.3";
            byte[] muxingAppElement = buildElement(0x4D80, muxingAppName);
            binaryWriter.Write(muxingAppElement);

            string writingAppName = "Lavf54.20.3";
            byte[] writingAppElement = buildElement(0x5741, writingAppName);
            binaryWriter.Write(writingAppElement);

            // A fresh 16-byte GUID is generated per file, so every recording gets a different
            // segment UID.
            Guid uniqueGUID = Guid.NewGuid();
            byte[] uniqueMovieUID = uniqueGUID.ToByteArray();
            byte[] uniqueMovieUID_Element = buildElement(0x73A4, uniqueMovieUID);
            binaryWriter.Write(uniqueMovieUID_Element);

            // defer movie duration save off til the end, basically save the offset here, but don't know the length
            byte[] durationID = getIDAsBytes(0x4489);
            _info_Duration_Offsets.ID_Position = binaryWriter.BaseStream.Position;
            _info_Duration_Offsets.ID_Length = durationID.Length;
            binaryWriter.Write(durationID);

            byte[] duration_Size = EBMLElement.buildSizeField(8);
            _info_Duration_Offsets.Size_Position = binaryWriter.BaseStream.Position;
            _info_Duration_Offsets.Size_Length = duration_Size.Length;
            binaryWriter.Write(duration_Size);

            // These 8 bytes hold the duration as a big-endian double. StopRecording overwrites
            // them at _info_Duration_Offsets.Data_Position. They stay zero if recording never
            // stops.
            byte[] duration = new byte[8];  // 8 byte placeholder at this time..., for doubles as they will be ultimately
            _info_Duration_Offsets.Data_Position = binaryWriter.BaseStream.Position;
            _info_Duration_Offsets.Data_Length = duration.Length;
            binaryWriter.Write(duration);

            // update Info Size Field
            info_Size = EBMLElement.buildSizeField(binaryWriter.BaseStream.Position - elementInfo.Data_Position, (int)elementInfo.Size_Length);
            updateFile(binaryWriter, elementInfo.Size_Position, info_Size);

            // Update Seek entry for Segment Information Element Data Positions
            byte[] seekHead_InfoElementOffset = getIntAsBytes(elementInfo.ID_Position - _segment_Offsets.Data_Position, 8);
            updateFile(binaryWriter, _seek_SeekPosition_Info_Offsets.Data_Position, seekHead_InfoElementOffset);

        }

        /// <summary>
        /// Method helper for writing tracks information for each and every track in the Matroska file.
        /// </summary>
        /// <param name="binaryWriter">BinaryWriter object being used to write out the file.</param>
        private void writeTracksInformation(BinaryWriter binaryWriter)
        {
            //            Tracks ID (4 Bytes) :                     0x1654AE6B
            //                  Track entry ID (1 Byte) :           0xAE
            //                        track entry size (1 bytes):   <size>
            //                           track number field (1 byte):            0xD7
            //                           track number (1 byte):                  <num>
            //                           track UID field (2 Bytes):              0x73C5
            //                           track UID (1 Byte):                     <UID> (generated up front...)
            //                           flag lacing field (1 Byte):             0x9C
            //                           flag lacing (1 Byte):                   0
            //                           track language field (3 Bytes):         0x22B59C
            //                           track language (3 Bytes):               "und"
            //                           track codec ID field (1 Byte):          0x86
            //                           track codec ID string (n Bytes):        <codec ID string>
            //                           track type field (1 Bytes):             0x83
            //                           track type (1 Byte):                    0x01
            //                           track default duration field (3 Bytes): 0x23E383
            //                           track default duration (1 Byte):        <duration in ns (42ms < d < 67ms for 24-15fps) for vid, (0 <= d <20ms for audio)
            //                           If ( track type = video )
            //                              video settings ID (1 Byte):           0xE0
            //                              video settings size (n Bytes):        <size>
            //                                 pixel width field (1 Byte):        0xB0
            //                                 pixel width (n Bytes):             <width>
            //                                 pixel height field (1 Byte):       0xBA
            //                                 pixel height (n Bytes):            <height>

            ElementPositions elementInfo = new ElementPositions();

            byte[] tracksID = getIDAsBytes(0x1654AE6B);
            elementInfo.ID_Position = binaryWriter.BaseStream.Position;
            elementInfo.ID_Length = tracksID.Length;
            binaryWriter.Write(tracksID);

            byte[] tracks_Size = new byte[8]; // more to be written in soon (well, we can always update...)
            elementInfo.Size_Position = binaryWriter.BaseStream.Position;
            elementInfo.Size_Length = 8;
            binaryWriter.Write(tracks_Size);

            elementInfo.Data_Position = binaryWriter.BaseStream.Position;

            // write out the VLC Tracks
            foreach (var visualTrackSetting in _visualLightTrackSettings)
            {
                writeTrackEntry(binaryWriter, visualTrackSetting.TrackNumber, visualTrackSetting.TrackUID, visualTrackSetting.TrackType, 
                    visualTrackSetting.CodecID, visualTrackSetting.DefaultDuration, visualTrackSetting.PixelWidth, visualTrackSetting.PixelHeight);
            }

            // write out the audio track when it has been set with a sampling frequency; the IRB
            // import sets 0 Hz and writes no audio, and a 0 Hz track fails the AVI copy
            if (_audioTrackSettings != null && _audioTrackSettings.SamplingFrequency > 0)
            {
                writeTrackEntry(binaryWriter, _audioTrackSettings.TrackNumber, _audioTrackSettings.TrackUID, _audioTrackSettings.TrackType,
                    _audioTrackSettings.CodecID, 0, 0, 0);
            }

            // write out the IR tracks
            foreach (var irTrackSetting in _irTrackSettings)
            {
                writeTrackEntry(binaryWriter, irTrackSetting.TrackNumber, irTrackSetting.TrackUID, irTrackSetting.TrackType,
                    irTrackSetting.CodecID, irTrackSetting.DefaultDuration, irTrackSetting.PixelWidth, irTrackSetting.PixelHeight);
            }

            // write out the peripheral data track settings when they've been set
            if (_peripheralDataTrackSettings != null)
            {
                writeTrackEntry(binaryWriter, this._peripheralDataTrackSettings.TrackNumber, this._peripheralDataTrackSettings.TrackUID, this._peripheralDataTrackSettings.TrackType,
                    this._peripheralDataTrackSettings.CodecID, this._peripheralDataTrackSettings.DefaultDuration, this._peripheralDataTrackSettings.PixelWidth, this._peripheralDataTrackSettings.PixelHeight);
            }

            // fixup size info
            tracks_Size = EBMLElement.buildSizeField(binaryWriter.BaseStream.Position - elementInfo.Data_Position, (int)elementInfo.Size_Length);
            updateFile(binaryWriter, elementInfo.Size_Position, tracks_Size);

            // Update Seek entry for Track Element Data Positions
            byte[] seekHead_TracksElementOffset = getIntAsBytes(elementInfo.ID_Position - _segment_Offsets.Data_Position, 8);
            updateFile(binaryWriter, _seek_SeekPosition_Tracks_Offsets.Data_Position, seekHead_TracksElementOffset);

        }

        /// <summary>
        /// Method helper for writing track information through track settings, number, UID, etc. for any active track that exists
        /// in the Matroska file.
        /// </summary>
        /// <param name="binaryWriter">BinaryWriter object being used to write out the file.</param>
        private void writeTrackEntry(BinaryWriter binaryWriter, int trackNumber, int trackUID, TrackTypeEnum trackType, string codecID, long defaultDuration, int pixelWidth, int pixelHeight)
        {
            ElementPositions elementInfo = new ElementPositions();

            byte[] trackID = getIDAsBytes(0xAE);
            elementInfo.ID_Position = binaryWriter.BaseStream.Position;
            elementInfo.ID_Length = trackID.Length;
            binaryWriter.Write(trackID);

            byte[] trackEntry_Size = new byte[8]; // more to be written in soon (well, we can always update...)
            elementInfo.Size_Position = binaryWriter.BaseStream.Position;
            elementInfo.Size_Length = 8;
            binaryWriter.Write(trackEntry_Size);

            elementInfo.Data_Position = binaryWriter.BaseStream.Position;

            // The track number and UID are one byte each, so values must be below 256.
            byte[] trackNumber_Value = getIntAsBytes(trackNumber, 1);
            byte[] trackNumber_Element = buildElement(0xD7, trackNumber_Value);
            binaryWriter.Write(trackNumber_Element);

            byte[] trackUID_Value = getIntAsBytes(trackUID, 1);
            byte[] trackUID_Element = buildElement(0x73C5, trackUID_Value); // not adding +1 as we pass in the value ready for making ... -1
            binaryWriter.Write(trackUID_Element);

            // The 0x9C element is the lacing flag. It is set to 0 because each SimpleBlock carries
            // a single frame.
            byte[] trackLanguage_Value = getIntAsBytes(0, 1); // flag value 0
            byte[] trackLanguage_Element = buildElement(0x9C, trackLanguage_Value);
            binaryWriter.Write(trackLanguage_Element);

            // track Language (3 Bytes):            "und"
            string trackLanguageString = "und"; // for selmetra situation we don't know, and that's fine
            byte[] trackStringLanguage_Element = buildElement(0x22B59C, trackLanguageString);
            binaryWriter.Write(trackStringLanguage_Element);

            byte[] trackCodecID_Element = buildElement(0x86, codecID);
            binaryWriter.Write(trackCodecID_Element);

            // track Type
            byte[] trackType_Value = getIntAsBytes((int)trackType, 1);
            byte[] trackType_Element = buildElement(0x83, trackType_Value);
            binaryWriter.Write(trackType_Element);

            // track default duration
            byte[] trackDefaultDuration_Value = getIntAsBytes(defaultDuration);
            byte[] trackDefaultDuration_Element = buildElement(0x23E383, trackDefaultDuration_Value);
            binaryWriter.Write(trackDefaultDuration_Element);

            // Video tracks get a Video settings element and the audio track an Audio settings
            // element. Other types get none.
            switch (trackType)
            {
                case TrackTypeEnum.Video:
                    writeVideoSettings(binaryWriter, pixelWidth, pixelHeight);
                    break;

                case TrackTypeEnum.Audio:
                    writeAudioSettings(binaryWriter, _audioTrackSettings);
                    break;

                default:
                    // nothing for now...
                    break;
            }

            // update Track Entry ID Field
            trackEntry_Size = EBMLElement.buildSizeField(binaryWriter.BaseStream.Position - elementInfo.Data_Position, (int)elementInfo.Size_Length);
            updateFile(binaryWriter, elementInfo.Size_Position, trackEntry_Size);
        }

        /// <summary>
        /// Method helper for writing track video settings with respect to video information.
        /// </summary>
        /// <param name="binaryWriter">BinaryWriter object being used to write out the file.</param>
        private void writeVideoSettings(BinaryWriter binaryWriter, int pixelWidth, int pixelHeight)
        {
            ElementPositions elementInfo = new ElementPositions();

            byte[] videoSettingsID = getIDAsBytes(0xE0);
            elementInfo.ID_Position = binaryWriter.BaseStream.Position;
            elementInfo.ID_Length = videoSettingsID.Length;
            binaryWriter.Write(videoSettingsID);

            byte[] videoSettings_Size = new byte[8]; // more to be written in soon (well, we can always update...)
            elementInfo.Size_Position = binaryWriter.BaseStream.Position;
            elementInfo.Size_Length = 8;
            binaryWriter.Write(videoSettings_Size);

            elementInfo.Data_Position = binaryWriter.BaseStream.Position;

            // video settings values to be dynamic...
            byte[] pixelWidth_Value = getIntAsBytes(pixelWidth, 2);
            byte[] pixelWidth_Element = buildElement(0xB0, pixelWidth_Value);
            binaryWriter.Write(pixelWidth_Element);

            byte[] pixelHeight_Value = getIntAsBytes(pixelHeight, 2);
            byte[] pixelHeight_Element = buildElement(0xBA, pixelHeight_Value);
            binaryWriter.Write(pixelHeight_Element);

            // update Video Setting ID Field
            videoSettings_Size = EBMLElement.buildSizeField(binaryWriter.BaseStream.Position - elementInfo.Data_Position, (int)elementInfo.Size_Length);
            updateFile(binaryWriter, elementInfo.Size_Position, videoSettings_Size);
        }

        /// <summary>
        /// Method helper for writing track audio settings with respect to audio information.
        /// </summary>
        /// <param name="binaryWriter">BinaryWriter object being used to write out the file.</param>
        private void writeAudioSettings(BinaryWriter binaryWriter, AudioTrackSettings audioTrackSettings)
        {
            ElementPositions elementInfo = new ElementPositions();

            byte[] audioSettingsID = getIDAsBytes(0xE1);
            elementInfo.ID_Position = binaryWriter.BaseStream.Position;
            elementInfo.ID_Length = audioSettingsID.Length;
            binaryWriter.Write(audioSettingsID);

            byte[] audioSettings_Size = new byte[8]; // more to be written in soon (well, we can always update...)
            elementInfo.Size_Position = binaryWriter.BaseStream.Position;
            elementInfo.Size_Length = 8;
            binaryWriter.Write(audioSettings_Size);

            elementInfo.Data_Position = binaryWriter.BaseStream.Position;

            // The sampling frequency is a float element, stored as a big-endian double.
            byte[] samplingFrequency_Value = BitConverter.GetBytes(audioTrackSettings.SamplingFrequency);
            Array.Reverse(samplingFrequency_Value, 0, samplingFrequency_Value.Length);
            byte[] samplingFrequency_Element = buildElement(0xB5, samplingFrequency_Value);
            binaryWriter.Write(samplingFrequency_Element);

            byte[] channels_Value = getIntAsBytes(audioTrackSettings.Channels);
            byte[] channels_Element = buildElement(0x9F, channels_Value);
            binaryWriter.Write(channels_Element);

            byte[] bitDepth_Value = getIntAsBytes(audioTrackSettings.BitDepth);
            byte[] bitDepth_Element = buildElement(0x6264, bitDepth_Value);
            binaryWriter.Write(bitDepth_Element);

            // update Audio Setting ID Field
            audioSettings_Size = EBMLElement.buildSizeField(binaryWriter.BaseStream.Position - elementInfo.Data_Position, (int)elementInfo.Size_Length);
            updateFile(binaryWriter, elementInfo.Size_Position, audioSettings_Size);
        }

        /// <summary>
        /// Method helper for writing tag settings for tracks settings we've provided thus far within the Matroska
        /// file.
        /// </summary>
        /// <param name="binaryWriter">BinaryWriter object being used to write in matroska file.</param>
        private void writeTaggingInformation(BinaryWriter binaryWriter)
        {
            // Tags ID (4 Bytes) :                       0x1254C367
            //                  Tags Size (1 to 8 Bytes):           <size>
            //                        Tag ID (2 Bytes) :            0x7373
            //                              Tag Size:               n
            //                              Tag Targets ID (2 Bytes) : 0x63C0 (empty)
            //                              Tag Simple Tag ID (2 Bytes):  0x67C8
            //                                    Simple Tag Size:                      n
            //                                    Simple Tag Name ID = 0x45A3 (2-Bytes)
            //                                    Simple Tag Name Data (n-Bytes):       "ENCODER"
            //                                    Simple Tag String ID (2-Bytes) :      0x4487
            //                                    Simple Tag String Data (n-Bytes) :    "Lavf54.20.3"
            //              Tag ID (2 Bytes) :            0x7373  (only if attachments are supported)
            //                    Tag Size:               n
            //                    Tag Targets ID (2 Bytes) : 0x63C0
            //                          Targets TagTrackUID ID (2 Bytes): 0x63C5
            //                          Targets TagTrackUID Data (1 Byte): 4
            //                    Tag Simple Tag ID (2 Bytes):  0x67C8
            //                          Simple Tag Name Data:                "FILENAME"
            //                          Simple Tag String Data:              "SelmetraAttachments.gpbenc"
            //                    Tag Simple Tag ID (2 Bytes):  0x67C8
            //                          Simple Tag Name Data:                "MIMETYPE"
            //                          Simple Tag String Data:              "application/protobuf"
            //          

            ElementPositions tagsElementInfo = new ElementPositions();

            byte[] tagsID = getIDAsBytes(0x1254C367);
            tagsElementInfo.ID_Position = binaryWriter.BaseStream.Position;
            tagsElementInfo.ID_Length = tagsID.Length;
            binaryWriter.Write(tagsID);

            byte[] tags_Size = new byte[8]; // more to be written in soon (well, we can always update...)
            tagsElementInfo.Size_Position = binaryWriter.BaseStream.Position;
            tagsElementInfo.Size_Length = 8;
            binaryWriter.Write(tags_Size);

            tagsElementInfo.Data_Position = binaryWriter.BaseStream.Position;

            // write out tag information for tag encoder information and any attachments in the matroska file
            // NOTE: we will write out the Attachments element at the 'end' of the wrapped file later on...
            writeTagForEncoder(binaryWriter);

            if (_attachmentsSupported == true)
            {
                writeTagForAttachments(binaryWriter);
            }

            // fixup size info
            tags_Size = EBMLElement.buildSizeField(binaryWriter.BaseStream.Position - tagsElementInfo.Data_Position, (int)tagsElementInfo.Size_Length);
            updateFile(binaryWriter, tagsElementInfo.Size_Position, tags_Size);

            // Update Seek entry for Tags Element Data Positions
            byte[] seekHead_TagsElementOffset = getIntAsBytes(tagsElementInfo.ID_Position - _segment_Offsets.Data_Position, 8);
            updateFile(binaryWriter, _seek_SeekPosition_Tags_Offsets.Data_Position, seekHead_TagsElementOffset);
        }

        /// <summary>
        /// Method helper to write the matroska muxer encoder inforation into the matroska file.
        /// </summary>
        /// <param name="binaryWriter">BinaryWriter object being used to write in matroska file.</param>
        private void writeTagForEncoder(BinaryWriter binaryWriter)
        {
            //            Tag ID (2 Bytes) :            0x7373
            //                  Tag Size:               n
            //                  Tag Targets ID (2 Bytes) : 0x63C0 (empty)
            //                  Tag Simple Tag ID (2 Bytes):  0x67C8
            //                        Simple Tag Size:                      n
            //                        Simple Tag Name ID = 0x45A3 (2-Bytes)
            //                        Simple Tag Name Data (n-Bytes):       "ENCODER"
            //                        Simple Tag String ID (2-Bytes) :      0x4487
            //                        Simple Tag String Data (n-Bytes) :    "Lavf54.20.3"
            ElementPositions encoderTagElementInfo = new ElementPositions();

            byte[] encoderTagID = getIDAsBytes(0x7373);
            encoderTagElementInfo.ID_Position = binaryWriter.BaseStream.Position;
            encoderTagElementInfo.ID_Length = encoderTagID.Length;
            binaryWriter.Write(encoderTagID);

            byte[] encoderTag_Size = new byte[8]; // more to be written in soon (well, we can always update...)
            encoderTagElementInfo.Size_Position = binaryWriter.BaseStream.Position;
            encoderTagElementInfo.Size_Length = 8;
            binaryWriter.Write(encoderTag_Size);

            encoderTagElementInfo.Data_Position = binaryWriter.BaseStream.Position;

            writeTargetsForEncoder(binaryWriter);

            writeSimpleTag(binaryWriter, "ENCODER", "Lavf54.20.3");

            // fixup size info
            encoderTag_Size = EBMLElement.buildSizeField(binaryWriter.BaseStream.Position - encoderTagElementInfo.Data_Position, (int)encoderTagElementInfo.Size_Length);
            updateFile(binaryWriter, encoderTagElementInfo.Size_Position, encoderTag_Size);
        }

        /// <summary>
        /// Method helper for writing the tag attachments to the matroska file.
        /// </summary>
        /// <param name="binaryWriter">BinaryWriter object being used to write in matroska file.</param>
        private void writeTagForAttachments(BinaryWriter binaryWriter)
        {
            //     Tag ID (2 Bytes) :                    0x7373
            //           Tag Size:                       n
            //           Tag Targets ID (2 Bytes) :      0x63C0
            //                 Targets TagTrackUID ID (2 Bytes):  0x63C5
            //                 Targets TagTrackUID Data (1 Byte): 4
            //           Tag Simple Tag ID (2 Bytes):    0x67C8
            //                 Simple Tag Name Data:              "FILENAME"
            //                 Simple Tag String Data:            "SelmetraAttachments.gpbenc"
            //           Tag Simple Tag ID (2 Bytes):    0x67C8
            //                 Simple Tag Name Data:              "MIMETYPE"
            //                 Simple Tag String Data:            "application/protobuf"
            //          

            ElementPositions tagsElementInfo = new ElementPositions();

            byte[] tagsID = getIDAsBytes(0x7373);
            tagsElementInfo.ID_Position = binaryWriter.BaseStream.Position;
            tagsElementInfo.ID_Length = tagsID.Length;
            binaryWriter.Write(tagsID);

            byte[] tags_Size = new byte[8]; // more to be written in soon (well, we can always update...)
            tagsElementInfo.Size_Position = binaryWriter.BaseStream.Position;
            tagsElementInfo.Size_Length = 8;
            binaryWriter.Write(tags_Size);

            tagsElementInfo.Data_Position = binaryWriter.BaseStream.Position;

            // write out Tag Targets for attachments
            writeTargetsForAttachments(binaryWriter);

            // write out tag info for attachment file
            writeSimpleTag(binaryWriter, "FILENAME", "SelmetraAttachments.gpbenc");
            writeSimpleTag(binaryWriter, "MIMETYPE", "application/protobuf");

            // fixup size info
            tags_Size = EBMLElement.buildSizeField(binaryWriter.BaseStream.Position - tagsElementInfo.Data_Position, (int)tagsElementInfo.Size_Length);
            updateFile(binaryWriter, tagsElementInfo.Size_Position, tags_Size);
        }

        /// <summary>
        /// Method helper to write out tag targets n the matroska file.
        /// </summary>
        /// <param name="binaryWriter">BinaryWriter object being used to write in matroska file.</param>
        private void writeTargetsForEncoder(BinaryWriter binaryWriter)
        {
            //            Tag Targets ID (2 Bytes) : 0x63C0
            //                  Tag Targets Size:    0
            // All we really need here is an empty MKV 'Targets' (63C0)

            ElementPositions encoderTagTargetsElementInfo = new ElementPositions();

            byte[] encoderTagTargetsID = getIDAsBytes(0x63C0);
            encoderTagTargetsElementInfo.ID_Position = binaryWriter.BaseStream.Position;
            encoderTagTargetsElementInfo.ID_Length = encoderTagTargetsID.Length;
            binaryWriter.Write(encoderTagTargetsID);

            byte[] encoderTagTargets_Size = new byte[8]; // more to be written in soon (well, we can always update...)
            encoderTagTargetsElementInfo.Size_Position = binaryWriter.BaseStream.Position;
            encoderTagTargetsElementInfo.Size_Length = 8;
            binaryWriter.Write(encoderTagTargets_Size);

            encoderTagTargetsElementInfo.Data_Position = binaryWriter.BaseStream.Position;

            // fixup size info
            encoderTagTargets_Size = EBMLElement.buildSizeField(binaryWriter.BaseStream.Position - encoderTagTargetsElementInfo.Data_Position, (int)encoderTagTargetsElementInfo.Size_Length);
            updateFile(binaryWriter, encoderTagTargetsElementInfo.Size_Position, encoderTagTargets_Size);
        }

        /// <summary>
        /// Method helper to write out tag targets for attachments in the matroska file, such that we know we're associating the data with attachments.
        /// </summary>
        /// <param name="binaryWriter">BinaryWriter object being used to write in matroska file.</param>
        private void writeTargetsForAttachments(BinaryWriter binaryWriter)
        {
            // Tag Targets ID (2 Bytes):               0x63C0
            //       Tag Targets Size:                 n
            //       Targets TagTrackUID ID (2 Bytes): 0x63C5
            //       Targets TagTrackUID Data (1 Byte): 4

            ElementPositions attachmentTagTargetsElementInfo = new ElementPositions();

            byte[] attachmentTagTargetsID = getIDAsBytes(0x63C0);
            attachmentTagTargetsElementInfo.ID_Position = binaryWriter.BaseStream.Position;
            attachmentTagTargetsElementInfo.ID_Length = attachmentTagTargetsID.Length;
            binaryWriter.Write(attachmentTagTargetsID);

            byte[] attachmentTagTargets_Size = new byte[8]; // more to be written in soon (well, we can always update...)
            attachmentTagTargetsElementInfo.Size_Position = binaryWriter.BaseStream.Position;
            attachmentTagTargetsElementInfo.Size_Length = 8;
            binaryWriter.Write(attachmentTagTargets_Size);

            attachmentTagTargetsElementInfo.Data_Position = binaryWriter.BaseStream.Position;

            // target data for the attachments
            byte[] trackTargetType_Value = getIntAsBytes(4, 1);
            // Tag target 0x63C5 is given the value 4, tying this tag to the UID that value stands
            // for.
            byte[] trackTargetType_Element = buildElement( 0x63C5, trackTargetType_Value);
            binaryWriter.Write(trackTargetType_Element);

            // fixup size info
            attachmentTagTargets_Size = EBMLElement.buildSizeField(binaryWriter.BaseStream.Position - attachmentTagTargetsElementInfo.Data_Position, (int)attachmentTagTargetsElementInfo.Size_Length);
            updateFile(binaryWriter, attachmentTagTargetsElementInfo.Size_Position, attachmentTagTargets_Size);
        }

        /// <summary>
        /// Method to write out simple tag information for a matroska file, with both a tag name and tag string.
        /// </summary>
        /// <param name="binaryWriter">BinaryWriter object being used to write in matroska file.</param>
        /// <param name="tagName">Tag name for the simple tag.</param>
        /// <param name="tagString">Tag string for the simple tag.</param>
        private void writeSimpleTag(BinaryWriter binaryWriter, string tagName, string tagString)
        {
            //            Tag Simple Tag ID (2 Bytes):  0x67C8
            //                  Simple Tag Size:                     n
            //                  Simple Tag Name ID (2-Bytes) = 0x45A3
            //                  Simple Tag Name Size:                n
            //                  Simple Tag Name Data (n-Bytes):      <tag name>
            //                  Simple Tag String ID (2-Bytes) :     0x4487
            //                  Simple Tag TagString Size:           n
            //                  Simple Tag String Data (n-Bytes):    <tag string>
            ElementPositions simpleTagElementInfo = new ElementPositions();

            byte[] simpleTagTagID = getIDAsBytes(0x67C8);
            simpleTagElementInfo.ID_Position = binaryWriter.BaseStream.Position;
            simpleTagElementInfo.ID_Length = simpleTagTagID.Length;
            binaryWriter.Write(simpleTagTagID);

            byte[] simpleTagTag_Size = new byte[8]; // more to be written in soon (well, we can always update...)
            simpleTagElementInfo.Size_Position = binaryWriter.BaseStream.Position;
            simpleTagElementInfo.Size_Length = 8;
            binaryWriter.Write(simpleTagTag_Size);

            simpleTagElementInfo.Data_Position = binaryWriter.BaseStream.Position;

            byte[] encoderTagNameElement = buildElement(0x45A3, tagName);
            binaryWriter.Write(encoderTagNameElement);
             
            byte[] encoderTagStringElement = buildElement(0x4487, tagString);
            binaryWriter.Write(encoderTagStringElement);

            // fixup size info
            simpleTagTag_Size = EBMLElement.buildSizeField(binaryWriter.BaseStream.Position - simpleTagElementInfo.Data_Position, (int)simpleTagElementInfo.Size_Length);
            updateFile(binaryWriter, simpleTagElementInfo.Size_Position, simpleTagTag_Size);
        }

        /// <summary>
        /// Method helper to write out a Matroska cluster.
        /// </summary>
        /// <param name="binaryWriter">BinaryWriter object being used to write in matroska file.</param>
        /// <param name="cluster">Cluster data being constructed and written into the Matroska file.</param>
        private void writeCluster(BinaryWriter binaryWriter, Cluster cluster)
        {
            //          Cluster ID (4 bytes) :                  0x1F43B675
            //                ClusterSize (1 to 8 Bytes):       <size>
            //                Timecode ID (1 Byte) :            0xE7
            //                SimpleBlock ID (1 Byte) :         0xA3
            //                      SimpleBlock Size (1-4 Bytes):           <size>
            //                            Track Number (if < 8 bits needed):    0x81 (i.e. Track=1, otherwise size gets worked out for byte 3 with unsigned val ox4000
            //                            Timecode (2-Bytes):                   0x00XX (unsigned as there is always a non-zero time before the next cluster)
            //                            flags (1-Byte):                       0x80 (i.e. Keyframe)
            //                            data (n-bytes ):                      xxxxxxx

            ElementPositions clusterElementInfo = new ElementPositions();

            byte[] clusterID = getIDAsBytes(0x1F43B675);
            clusterElementInfo.ID_Position = binaryWriter.BaseStream.Position;
            clusterElementInfo.ID_Length = clusterID.Length;
            binaryWriter.Write(clusterID);

            byte[] cluster_Size = new byte[8]; // more to be written in soon (well, we can always update...)
            clusterElementInfo.Size_Position = binaryWriter.BaseStream.Position;
            clusterElementInfo.Size_Length = 8;
            binaryWriter.Write(cluster_Size);

            clusterElementInfo.Data_Position = binaryWriter.BaseStream.Position;

            // timecode for the cluster is the first element
            byte[] timecodeValue = getIntAsBytes(cluster.TimeCode);
            byte[] timecodeElement = buildElement(0xE7, timecodeValue);
            binaryWriter.Write(timecodeElement);

            try
            {
                foreach (var simpleBlock in cluster.SimpleBlocks)
                {
                    // cluster position: save off its offset in file
                    if (_cues != null)
                    {   
                        // Cue slots are indexed by TrackNumber - 1, so track numbers are expected
                        // to run from 1 up to NumberOfTracks. Each slot keeps the segment-relative
                        // offset of the latest cluster holding a block for that track.
                        _cues.CueClusterPositions[simpleBlock.TrackNumber - 1] = (int)(clusterElementInfo.ID_Position - _segment_Offsets.Data_Position);
                    }

                    // simple Block element format
                    // stuff track number, timecode and flags sort of all rolled in there, timecode is the offset from cluster timecode
                    byte[] simpleBlockElement = buildSimpleBlock_Element(simpleBlock);

                    binaryWriter.Write(simpleBlockElement);
                }
            }
            catch (Exception)
            {
                // Race condition for addition of simpleBlock, where the thread that is accessing us may be re-entering in WriteFrameOfData
                // while we are just trying to write out existing frames of data...
                // do nothing, we get next cluster
            }

            // fixup ClusterSize
            cluster_Size = EBMLElement.buildSizeField(binaryWriter.BaseStream.Position - clusterElementInfo.Data_Position, (int)clusterElementInfo.Size_Length);
            updateFile(binaryWriter, clusterElementInfo.Size_Position, cluster_Size);
        }

        /// <summary>
        /// Method helper to build out a matroska SimpleBlock element with appropriate formatting.
        /// </summary>
        /// <param name="simpleBlockInfo">Simple Block Live timestamp data and track information.</param>
        /// <returns>Byte array of the encapsulated Matroska simple block</returns>
        private byte[] buildSimpleBlock_Element(SimpleBlockInfo simpleBlockInfo)
        {
            byte[] simpleBlockData = buildSimpleBlock(simpleBlockInfo);
            return buildElement(0xA3, simpleBlockData);
        }

        /// <summary>
        /// Method helper to build out a matroska Simple Block that contains information like track number, time, and finally
        /// data.
        /// </summary>
        /// <param name="simpleBlockInfo">Simple Block Meta-information</param>
        /// <returns>Byte array of the simple block.</returns>
        private byte[] buildSimpleBlock(SimpleBlockInfo simpleBlockInfo)
        {
            // Track number (variable bytes): the bits are info, i.e. Nth track, < 127 == 1 byte
            // timecode (2 bytes)
            // flags (1 byte)
            // data
            byte[] data = new byte[simpleBlockInfo.Data.Length + 4]; // track stuff + data

            // Track number is 1 byte if < 8 bits, otherwise it turns into 2 or more bytes where the MSB indicates which track
            // is valid (a goofy size encoding for the track number in a Matroska Simple Block)
            byte[] trackNum = EBMLElement.buildSizeField(simpleBlockInfo.TrackNumber);
            // The track number uses the EBML size encoding, so track 3 becomes 0x83. Only its
            // first byte is kept, which holds for tracks 1 to 127.
            data[0] = trackNum[0];  // assume track numbers remain smaller than 8 bits
            // The block timecode is the 2-byte big-endian offset from the cluster timecode.
            System.Buffer.BlockCopy((getIntAsBytes(simpleBlockInfo.Timecode_ms, 2)), 0, data, 1, 2);
            // Bit 0x80 of the flags byte marks a keyframe. addBlockToCluster always passes true.
            data[3] = (byte) (simpleBlockInfo.KeyFrame == true ? 128 : 0); // key frames == 128 value

            System.Buffer.BlockCopy(simpleBlockInfo.Data, 0, data, 4, simpleBlockInfo.Data.Length);

            return data;
        }

        // Write out the cues to the matroska file
        // NOTE: Cues will be used with the Matroska file to go out and get the stuff per frame of data or per track of data
        // The File Segment is "cues" rooted and will track along into the Clusters which contain 'SimpleBlocks' with a 
        // timestamp that corresponds to a track
        private void writeCues(BinaryWriter binaryWriter, Cues cues)
        {
            ElementPositions cuesInfo = new ElementPositions();

            byte[] cuesID = getIDAsBytes(0x1C53BB6B);
            cuesInfo.ID_Position = binaryWriter.BaseStream.Position;
            cuesInfo.ID_Length = cuesID.Length;
            binaryWriter.Write(cuesID);

            byte[] cues_Size = new byte[8]; // more to be written in soon (well, we can always update...)
            cuesInfo.Size_Position = binaryWriter.BaseStream.Position;
            cuesInfo.Size_Length = 8;
            binaryWriter.Write(cues_Size);

            cuesInfo.Data_Position = binaryWriter.BaseStream.Position;
            foreach (CuePoint cuePoint in cues.CuePoints)
            {
                writeCuePoint(binaryWriter, cuePoint);
            }

            // fixup size info
            cues_Size = EBMLElement.buildSizeField(binaryWriter.BaseStream.Position - cuesInfo.Data_Position, (int)cuesInfo.Size_Length);
            updateFile(binaryWriter, cuesInfo.Size_Position, cues_Size);

            // Update Seek entry for Cues Element Data Positions
            byte[] seekHead_TagsElementOffset = getIntAsBytes(cuesInfo.ID_Position - _segment_Offsets.Data_Position, 8);
            updateFile(binaryWriter, _seek_SeekPosition_Cues_Offsets.Data_Position, seekHead_TagsElementOffset);
        }

        // Support method to write out an individual cue point detail
        // NOTE: This includes a track number, the cluster number, and the cue time.  I believe it's fine to have
        // more than one cluster per cue...
        private void writeCuePoint(BinaryWriter binaryWriter, CuePoint cuePoint)
        {
            ElementPositions cuePointInfo = new ElementPositions();

            byte[] cuePointID = getIDAsBytes(0xBB);
            cuePointInfo.ID_Position = binaryWriter.BaseStream.Position;
            cuePointInfo.ID_Length = cuePointID.Length;
            binaryWriter.Write(cuePointID);

            byte[] cuePoint_Size = new byte[8]; // more to be written in soon (well, we can always update...)
            cuePointInfo.Size_Position = binaryWriter.BaseStream.Position;
            cuePointInfo.Size_Length = 8;
            binaryWriter.Write(cuePoint_Size);

            cuePointInfo.Data_Position = binaryWriter.BaseStream.Position;
            // The cue time is in milliseconds, the same unit as the cluster timecodes.
            byte[] cueTimeValue = getIntAsBytes(cuePoint.CueTime); // 4 bytes
            byte[] cueTimeElement = buildElement(0xB3, cueTimeValue);
            binaryWriter.Write(cueTimeElement);

            foreach (CueTrackPositions cueTrackPositions in cuePoint.CueTrackPositions)
            {
                writeCueTrackPositions(binaryWriter, cueTrackPositions);
            }

            // fixup size info
            cuePoint_Size = EBMLElement.buildSizeField(binaryWriter.BaseStream.Position - cuePointInfo.Data_Position, (int)cuePointInfo.Size_Length);
            updateFile(binaryWriter, cuePointInfo.Size_Position, cuePoint_Size);
        }

        // Support method for writing out individual cue point track detail
        // NOTE: This includes the track number and the byte offset of the cluster relative to the segment data,
        // associated with the CuePoint time of the parent.
        private void writeCueTrackPositions(BinaryWriter binaryWriter, CueTrackPositions cueTrackPositions)
        {
            ElementPositions cueTrackPositionsInfo = new ElementPositions();

            byte[] cueTrackPositionsID = getIDAsBytes(0xb7);
            cueTrackPositionsInfo.ID_Position = binaryWriter.BaseStream.Position;
            cueTrackPositionsInfo.ID_Length = cueTrackPositionsID.Length;
            binaryWriter.Write(cueTrackPositionsID);

            byte[] cueTrackPositions_Size = new byte[8]; // more to be written in soon (well, we can always update...)
            cueTrackPositionsInfo.Size_Position = binaryWriter.BaseStream.Position;
            cueTrackPositionsInfo.Size_Length = 8;
            binaryWriter.Write(cueTrackPositions_Size);

            cueTrackPositionsInfo.Data_Position = binaryWriter.BaseStream.Position;

            // track number
            byte[] cueTrackValue = getIntAsBytes(cueTrackPositions.CueTrack, 1);
            byte[] cueTrackElement = buildElement(0xF7, cueTrackValue);
            binaryWriter.Write(cueTrackElement);

            // Cluster Position = position of the cluster relative to the start of the segment data
            byte[] clusterPositionValue = getIntAsBytes(cueTrackPositions.ClusterPosition);
            byte[] clusterPositionElement = buildElement(0xF1, clusterPositionValue);
            binaryWriter.Write(clusterPositionElement);

            // fixup size info
            cueTrackPositions_Size = EBMLElement.buildSizeField(binaryWriter.BaseStream.Position - cueTrackPositionsInfo.Data_Position, (int)cueTrackPositionsInfo.Size_Length);
            updateFile(binaryWriter, cueTrackPositionsInfo.Size_Position, cueTrackPositions_Size);
        }

        /// <summary>
        /// Method helper to write an Attachments element (0x1941A469) into the matroska file, containing one attached file,
        /// and to update the seek head entry for the attachments.
        /// </summary>
        /// <param name="binaryWriter">BinaryWriter object being used to write in matroska file.</param>
        /// <param name="attachmentData">Data of the attached file.</param>
        private void writeAttachmentSection(BinaryWriter binaryWriter, byte[] attachmentData)
        {
            // at the end of the file after the clusters (too difficult to work out and handle sizes if we don't write it all at the time...)
            ElementPositions attachmentsIDInfo = new ElementPositions();

            byte[] attachmentsID = getIDAsBytes(0x1941A469);
            attachmentsIDInfo.ID_Position = binaryWriter.BaseStream.Position;
            attachmentsIDInfo.ID_Length = attachmentsID.Length;
            binaryWriter.Write(attachmentsID);

            byte[] attachmentsID_Size = new byte[8]; // more to be written in soon (well, we can always update...)
            attachmentsIDInfo.Size_Position = binaryWriter.BaseStream.Position;
            attachmentsIDInfo.Size_Length = 8;
            binaryWriter.Write(attachmentsID_Size);

            attachmentsIDInfo.Data_Position = binaryWriter.BaseStream.Position;            

            // write out the attached file
            writeAttachedFile(binaryWriter, attachmentData);

            // fixup size info
            attachmentsID_Size = EBMLElement.buildSizeField(binaryWriter.BaseStream.Position - attachmentsIDInfo.Data_Position, (int)attachmentsIDInfo.Size_Length);
            updateFile(binaryWriter, attachmentsIDInfo.Size_Position, attachmentsID_Size);

            // Update Seek entry for Attachments Element Data Positions
            byte[] seekHead_AttachmentsElementOffset = getIntAsBytes(attachmentsIDInfo.ID_Position - _segment_Offsets.Data_Position, 8);
            updateFile(binaryWriter, _seek_SeekPosition_Attachments_Offsets.Data_Position, seekHead_AttachmentsElementOffset);
        }

        /// <summary>
        /// Method helper to write out an individual attachment into a master matroska fileattachment in the file in Gpbenc formn.
        /// </summary>
        /// <param name="binaryWriter">BinaryWriter object being used to write in matroska file.</param>
        /// <param name="attachmentData">Protobuf'd and zip'd data to be placed into the Matroska file.</param>
        private void writeAttachedFile(BinaryWriter binaryWriter, byte[] attachmentData)
        {
            //   0x61A7 (i.e. Attached File ID value)
            //            <size>
            //            Attachment File Name ID (2 bytes) :    0x466E
            //            Attachment File Name Data ():          "SelmetraAttachments.gpbenc"
            //            Attachment File MIME Type ID (2 bytes) : 0x4660
            //            Attachment File MIME Type Data():        "application/proto"
            //            Attachment File Data ID (2 bytes):     0x465C
            //            Attachment File Data ():               <attachments data>
            //            Attachment File UID ID (2 bytes):      0x46AE
            //            Attachment File UID Data ():           <UID> (16 bytes GUID)
            //            Attachment File Description ID (2 bytes): 0x467E
            //            Attachment File Description Data ():      "Selmetra Attachment Data"
            ElementPositions attachedFileInfo = new ElementPositions();

            byte[] attachedFileID = getIDAsBytes(0x61A7);
            attachedFileInfo.ID_Position = binaryWriter.BaseStream.Position;
            attachedFileInfo.ID_Length = attachedFileID.Length;
            binaryWriter.Write(attachedFileID);

            byte[] attachedFile_Size = new byte[8]; // more to be written in soon (well, we can always update...)
            attachedFileInfo.Size_Position = binaryWriter.BaseStream.Position;
            attachedFileInfo.Size_Length = 8;
            binaryWriter.Write(attachedFile_Size);

            attachedFileInfo.Data_Position = binaryWriter.BaseStream.Position;

            // attached file tags...
            byte[] attachmentFileNameElement = buildElement(0x466E, "SelmetraAttachments.gpbenc");
            binaryWriter.Write(attachmentFileNameElement);
            
            byte[] attachmentMIMETypeElement = buildElement(0x4660, "application/proto");
            binaryWriter.Write(attachmentMIMETypeElement);

            // The attachment payload is embedded as is, with its length carried in the EBML size
            // field.
            byte[] attachedDatafileElement = buildElement(0x465C, attachmentData);
            binaryWriter.Write(attachedDatafileElement);

            // Unique Attachment file ID
            Guid uniqueGUID = Guid.NewGuid();
            byte[] uniqueMovieUID = uniqueGUID.ToByteArray();
            byte[] attachmentMovieUID_Element = buildElement(0x46AE, uniqueMovieUID);
            binaryWriter.Write(attachmentMovieUID_Element);

            // user description tag
            byte[] attachmentDescription_Element = buildElement(0x467E, "Selmetra Attachment Data");
            binaryWriter.Write(attachmentDescription_Element);

            // fixup size info
            attachedFile_Size = EBMLElement.buildSizeField(binaryWriter.BaseStream.Position - attachedFileInfo.Data_Position, (int)attachedFileInfo.Size_Length);
            updateFile(binaryWriter, attachedFileInfo.Size_Position, attachedFile_Size);
        }

        /// <summary>
        /// Method helper to write out void information in the matroska file.
        /// </summary>
        /// <param name="binaryWriter">BinaryWriter object being used to write in matroska file.</param>
        /// <param name="numberOfBytes">Number of void bytes to be placed into the matroska file.</param>
        private void writeVoid(BinaryWriter binaryWriter, int numberOfBytes)
        {
            // void
            byte[] voidBytes = new byte[numberOfBytes];
            // This is a Void element of numberOfBytes zero bytes. Its total size is the data plus
            // 1 ID byte plus the size field.
            byte[] voidElement = buildElement(0xEC, voidBytes);

            binaryWriter.Write(voidElement);
        }

        /// <summary>
        /// Method to update matroska file values at a particular offset.
        /// </summary>
        /// <param name="binaryWriter">BinaryWriter object being used to write in matroska file.</param>
        /// <param name="updatePosition">Position in file where update data is to go.</param>
        /// <param name="updateData">Update file data.</param>
        private void updateFile(BinaryWriter binaryWriter, long updatePosition, byte[] updateData)
        {
            // update a the stream, saving off and then setting back current file poisition
            long currentPosition = binaryWriter.BaseStream.Position;
            // This patches bytes already written, then returns to the saved position so later
            // appends continue at the end of the file. It needs the stream to be seekable, which
            // is why the file is opened ReadWrite. The patch must be exactly as long as the
            // placeholder it replaces, or it overwrites the bytes that follow.
            binaryWriter.BaseStream.Position = updatePosition;
            binaryWriter.Write(updateData);
            binaryWriter.BaseStream.Position = currentPosition;
        }

        /// <summary>
        /// Method helper to write Matroska element field IDs, lengths, and data simultaneously, in order.
        /// </summary>
        /// <param name="intID">Matroska element ID in integer format (before conversion)</param>
        /// <param name="strData">Data string to be written into the element in conjunction to the id and length fields.</param>
        /// <returns>Byte buffer of the element to be written into Matroska file.</returns>
        private byte[] buildElement(int intID, string strData)
        {
            // Strings are stored as UTF-8 with no terminator. Their length comes only from the
            // size field.
            byte[] data = _encoding.GetBytes(strData);
            return buildElement(intID, data);
        }

        /// <summary>
        /// Method helper to write Matroska element field IDs, lengths, and data simultaneously, in order.
        /// </summary>
        /// <param name="intID">Matroska element ID in integer format (before conversion)</param>
        /// <param name="data">Data to be written into the element in conjunction to the id and length fields.</param>
        /// <returns>Byte buffer of the element to be written into Matroska file.</returns>
        private byte[] buildElement(int intID, byte[] data)
        {
            byte[] element = null;

            byte[] elementID = getIDAsBytes(intID);
            // The size field width follows the data length, while the ID width follows the ID's
            // significant bytes.
            byte[] elementSize = EBMLElement.buildSizeField(data.Length);
            element = new byte[elementID.Length + elementSize.Length + data.Length];
            System.Buffer.BlockCopy(elementID, 0, element, 0, elementID.Length);
            System.Buffer.BlockCopy(elementSize, 0, element, elementID.Length, elementSize.Length);
            System.Buffer.BlockCopy(data, 0, element, elementID.Length + elementSize.Length, data.Length);

            return element;
        }

        /// <summary>
        /// Method helper to get ID information as a byte array into the element that is going to be constructed.
        /// </summary>
        /// <param name="intID"></param>
        /// <returns></returns>
        private byte[] getIDAsBytes(int intID)
        {
            int size = 0;
            for (size = 0; size < 4; size++)
            {
                // An ID's byte count is the number of significant bytes, found by shifting until
                // nothing is left. For example, 0x1A45DFA3 gives 4 bytes, 0x4286 gives 2 and 0xAE
                // gives 1. The EBML length marker is already part of each ID constant, so no
                // marker bits are added here.
                if ((intID >> (size * 8)) == 0)
                {
                    break;
                }
            }

            // An ID of 0 gives an empty array, because the loop breaks at size 0. Every ID passed
            // in this class is non-zero.
            byte[] buf = new byte[size];

            for (int i = 0; i < size; i++)
            {
                byte b = (byte)((intID >> (i * 8)) & 0xff);
                // IDs are written big-endian, so the lowest byte goes last in the buffer.
                buf[size - i - 1] = b;
            }

            return buf;
        }

        /// <summary>
        /// Method helper to get integer as bytes information as a byte array.
        /// </summary>
        /// <param name="intValue">Integer value to be converted to bytes.</param>
        /// <returns>Byte array of the integer value.</returns>
        private byte[] getIntAsBytes(long intValue)
        {
            int size = 0;
            // This is the minimal big-endian width for the value. For example, 1000000 (0x0F4240)
            // takes 3 bytes and 50 takes 1.
            for (size = 0; size < 8; size++)
            {
                if ((intValue >> (size * 8)) == 0)
                {
                    break;
                }
            }

            // special case, 4 or < 8 number of bytes input with val of 0, so I need to force size to 1 from 0
            size = (size == 0 ? 1 : size);

            byte[] buf = new byte[size];

            for (int i = 0; i < size; i++)
            {
                byte b = (byte)((intValue >> (i * 8)) & 0xff);
                buf[size - i - 1] = b;
            }

            return buf;
        }

        /// <summary>
        /// Method helper to get integer as bytes information as a byte array.
        /// </summary>
        /// <param name="intValue">Integer value to be converted to bytes.</param>
        /// <param name="numBytes">Number of bytes to represent this value.</param>
        /// <returns>Byte array of the integer value.</returns>
        private byte[] getIntAsBytes(long intValue, long numBytes)
        {
            int size = 0;
            for (size = 0; size < numBytes; size++)
            {
                if ((intValue >> (size * 8)) == 0)
                {
                    break;
                }
            }

            // This is a fixed-width field of numBytes, zero-padded on the left. For example, 640
            // with 2 bytes gives 0x02 0x80. Bytes above numBytes are not written, so the value
            // must fit in that width.
            byte[] buf = new byte[numBytes];

            for (int i = 0; i < size; i++)
            {
                byte b = (byte)((intValue >> (i * 8)) & 0xff);
                // Bytes are filled from the end of the buffer, so the value stays right-aligned
                // and big-endian.
                buf[numBytes - i - 1] = b;
            }

            return buf;
        }
    }
}
