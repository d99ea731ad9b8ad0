/*
 * Holds the Matroska and EBML element IDs as integer constants, so reader code can compare a
 * parsed ID with a name instead of a raw number. Each value is written as the raw ID bytes with
 * the length-marker bits left in, which is the form EBMLElement.readElementID returns, since that
 * method joins the bytes without masking the first one. EBMLElement.ReadElement compares a read ID
 * with Segment to decide whether to read only part of the segment body. Blank lines split the
 * constants into groups, and most groups start with a four-byte ID.
 */
namespace Selmetra.Thermography.IRAccess
{
    #region Class. MatroskaElementIDs.

    /// <summary>
    /// Members are public const int, so each use compiles to the literal value, and comparing one
    /// with the long from readElementID widens the int without changing it. Every four-byte ID here
    /// starts with a byte from 0x10 to 0x1F, so all values stay positive in an int.
    /// </summary>
    public class MatroskaElementIDs
    {
        #region Constants. Matroska element IDs.

        /// <summary>
        /// The length of an ID comes from its first byte, because getVarIntSize counts bits down to
        /// the first set one: 0x1A is 0001 1010, its first set bit is the fourth from the top, so
        /// EBML is read as four bytes.
        /// </summary>
        public const int EBML               = 0x1A45DFA3;
        /// <summary>
        /// Two-byte IDs start with a byte from 0x40 to 0x7F: 0x42 is 0100 0010, getVarIntSize stops
        /// at the second bit, and readElementID returns the two bytes 0x4286 joined as one number.
        /// </summary>
        public const int EBMLVersion        = 0x4286;
        public const int EBMLReadVersion    = 0x42F7;
        public const int EBMLMaxIDLength    = 0x42F2;
        public const int EBMLMaxSizeLength  = 0x42F3;
        public const int DocType            = 0x4282;
        /// <summary>
        /// This has the same value, 0x4286, as EBMLVersion, so a read ID of 0x4286 equals both
        /// names, and a switch statement can list only one of the two as a case label.
        /// </summary>
        public const int DocTypeVersion2    = 0x4286;
        public const int DocTypeVersion     = 0x4287;
        public const int DocTypeReadVersion = 0x4285;
        /// <summary>
        /// One-byte IDs have the top bit set, so their values run from 0x80 to 0xFF. 0xEC is 1110
        /// 1100, so getVarIntSize stops at the first bit and returns a length of one.
        /// </summary>
        public const int VOID               = 0xEC;
        public const int CRC32              = 0xBF;

        // Segment Element IDs.
        public const int Segment            = 0x18538067;

        /// <summary>
        /// When ReadElement reads a Segment with readEntireSegment false, Data holds only the first
        /// 0x400 bytes of the body. A search for this or any other ID therefore sees only elements
        /// that start inside that window, and the stream is left at that point rather than at the
        /// end of the segment.
        /// </summary>
        public const int SeekHead           = 0x114D9B74;
        public const int Seek               = 0x4DBB;
        public const int SeekID             = 0x53AB;
        public const int SeekPosition       = 0x53AC;

        public const int Info               = 0x1549A966;
        public const int SegmentUID         = 0x73A4;
        public const int SegmentFilename    = 0x7384;
        /// <summary>
        /// Three-byte IDs start with a byte from 0x20 to 0x3F. 0x3C is 0011 1100, its first set bit
        /// is the third, so readElementID takes three bytes and returns 0x3CB923.
        /// </summary>
        public const int PrevUID            = 0x3CB923;
        public const int PrevFilename       = 0x3C83AB;
        public const int NextUID            = 0x3EB923;
        public const int NextFilename       = 0x3E83BB;
        public const int SegmentFamily      = 0x4444;
        public const int ChapterTranslate   = 0x6924;
        public const int ChapterTranslateEditionUID = 0x69FC;
        public const int ChapterTranslateCodec = 0x69BF;
        public const int ChapterTranslateID = 0x69A5;
        public const int TimecodeScale      = 0x2AD7B1;
        public const int Duration           = 0x4489;
        public const int DateUTC            = 0x4461;
        public const int Title              = 0x7BA9;
        public const int MuxingApp          = 0x4D80;
        public const int WritingApp         = 0x5741;

        /// <summary>
        /// The one-byte IDs in this group, such as Timecode, are compared with the full value
        /// readElementID returns. A single byte read as 0xE7 therefore matches Timecode directly,
        /// with no masking.
        /// </summary>
        public const int Cluster            = 0x1F43B675;
        public const int Timecode           = 0xE7;
        public const int SilentTracks       = 0x5854;
        public const int SilentTracksNumber = 0x58D7;
        public const int Position           = 0xA7;
        public const int PrevSize           = 0xAB;
        public const int SimpleBlock        = 0xA3;
        public const int BlockGroup         = 0xA0;
        public const int Block              = 0xA1;
        public const int BlockAdditions     = 0x75A1;
        public const int BlockMore          = 0xA6;
        public const int BlockAddID         = 0xEE;
        public const int BlockAdditional    = 0xA5;
        public const int BlockDuration      = 0x9B;
        public const int ReferencePriority  = 0xFA;
        public const int ReferenceBlock     = 0xFB;
        public const int CodecState         = 0xA4;
        public const int Slices             = 0x8E;
        public const int TimeSlice          = 0xE8;
        public const int LaceNumber         = 0xCC;

        /// <summary>
        /// Like the other four-byte group heads, this value reads back as one long from a four-byte
        /// field and keeps its marker bit, 0x10 in the first byte.
        /// </summary>
        public const int Tracks             = 0x1654AE6B;
        public const int TrackEntry         = 0xAE;
        public const int TrackNumber        = 0xD7;
        public const int TrackUID           = 0x73C5;
        public const int TrackType          = 0x83;
        public const int FlagEnabled        = 0xB9;
        public const int FlagDefault        = 0x88;
        public const int FlagForced         = 0x55AA;
        public const int FlagLacing         = 0x9C;
        public const int MinCache           = 0x6DE7;
        public const int MaxCache           = 0x6DF8;
        /// <summary>
        /// Three-byte values like this one and FrameRate below keep their 0x20 marker bit in the
        /// first byte, which is why they read as numbers above 0x200000.
        /// </summary>
        public const int DefaultDuration    = 0x23E383;
        public const int MaxBlockAdditionID = 0x55EE;
        public const int Name               = 0x536E;
        public const int Language           = 0x22B59C;
        public const int CodecID            = 0x86;
        public const int CodecPrivate       = 0x63A2;
        public const int CodecName          = 0x258688;
        public const int AttachmentLink     = 0x7446;
        public const int CodecDecodeAll     = 0xAA;
        public const int TrackOverlay       = 0x6FAB;
        public const int TrackTranslate     = 0x6624;
        public const int TrackTranslateEditionUID = 0x66FC;
        public const int TrackTranslateCodec = 0x66BF;
        public const int TrackTranslateTrackID = 0x66A5;
        public const int Video              = 0xE0;
        public const int FlagInterlaced     = 0x9A;
        public const int StereoMode         = 0x53B8;
        public const int PixelWidth         = 0xB0;
        public const int PixelHeight        = 0xBA;
        public const int PixelCropBottom    = 0x54AA;
        public const int PixelCropTop       = 0x54BB;
        public const int PixelCropLeft      = 0x54CC;
        public const int PixelCropRight     = 0x54DD;
        public const int DisplayWidth       = 0x54B0;
        public const int DisplayHeight      = 0x54BA;
        public const int DisplayUnit        = 0x54B2;
        public const int AspectRatioType    = 0x54B3;
        public const int ColourSpace        = 0x2EB524;
        public const int FrameRate          = 0x2383E3;

        /// <summary>
        /// This group starts with a one-byte ID, unlike most groups. Its later two-byte
        /// content-encoding IDs follow the same length rule as the others.
        /// </summary>
        public const int Audio              = 0xE1;
        public const int SamplingFrequency  = 0xB5;
        public const int OutputSamplingFrequency = 0x78B5;
        public const int Channels           = 0x9F;
        public const int BitDepth           = 0x6264;
        public const int ContentEncodings   = 0x6D80;
        public const int ContentEncoding    = 0x6240;
        public const int ContentEncodingOrder = 0x5031;
        public const int ContentEncodingScope = 0x5032;
        public const int ContentEncodingType = 0x5033;
        public const int ContentCompression = 0x5034;
        public const int ContentCompAlgo    = 0x4254;
        public const int ContentCompSettings = 0x4255;
        public const int ContentEncryption  = 0x5035;
        public const int ContentEncAlgo     = 0x47E1;
        public const int ContentEncKeyID    = 0x47E2;
        public const int ContentSignature   = 0x47E3;
        public const int ContentSigKeyID    = 0x47E4;
        public const int ContentSigAlgo     = 0x47E5;
        public const int ContentSigHashAlgo = 0x47E6;

        /// <summary>
        /// Any ID added here must be written in the same raw form with the marker bit included.
        /// Otherwise it will never equal what readElementID returns for that element.
        /// </summary>
        public const int Cues               = 0x1C53BB6B;
        public const int CuePoint           = 0xBB;
        public const int CueTime            = 0xB3;
        public const int CueTrackPositions  = 0xB7;
        public const int CueTrack           = 0xF7;
        public const int CueClusterPosition = 0xF1;
        public const int CueBlockNumber     = 0x5378;
        public const int CueCodecState      = 0xEA;
        public const int CueReference       = 0xDB;
        public const int CueRefTime         = 0x96;

        public const int Attachments        = 0x1941A469;
        public const int AttachedFile       = 0x61A7;
        public const int FileDescription    = 0x467E;
        public const int FileName           = 0x466E;
        public const int FileMimeType       = 0x4660;
        public const int FileData           = 0x465C;
        public const int FileUID            = 0x46AE;

        /// <summary>
        /// The chapter IDs mix one-byte and two-byte values under one four-byte group head. The
        /// length of each one is set only by its own first byte, not by where it appears in this
        /// list.
        /// </summary>
        public const int Chapters           = 0x1043A770;
        public const int EditionEntry       = 0x45B9;
        public const int EditionUID         = 0x45BC;
        public const int EditionFlagHidden  = 0x45BD;
        public const int EditionFlagDefault = 0x45DB;
        public const int EditionFlagOrdered = 0x45DD;
        public const int ChapterAtom        = 0xB6;
        public const int ChapterUID         = 0x73C4;
        public const int ChapterTimeStart   = 0x91;
        public const int ChapterTimeEnd     = 0x92;
        public const int ChapterFlagHidden  = 0x98;
        public const int ChapterFlagEnabled = 0x4598;
        public const int ChapterSegmentUID  = 0x6E67;
        public const int ChapterSegmentEditionUID = 0x6EBC;
        public const int ChapterPhysicalEquiv = 0x63C3;
        public const int ChapterTrack       = 0x8F;
        public const int ChapterTrackNumber = 0x89;
        public const int ChapterDisplay     = 0x80;
        public const int ChapString         = 0x85;
        public const int ChapLanguage       = 0x437C;
        public const int ChapCountry        = 0x437E;
        public const int ChapProcess        = 0x6944;
        public const int ChapProcessCodecID = 0x6955;
        public const int ChapProcessPrivate = 0x450D;
        public const int ChapProcessCommand = 0x6911;
        public const int ChapProcessTime    = 0x6922;
        public const int ChapProcessData    = 0x6933;

        public const int Tags               = 0x1254C367;
        public const int Tag                = 0x7373;
        public const int Targets            = 0x63C0;
        public const int TargetTypeValue    = 0x68CA;
        public const int TargetType         = 0x63CA;
        public const int TagTrackUID        = 0x63C5;
        public const int TagEditionUID      = 0x63C9;
        public const int TagChapterUID      = 0x63C4;
        public const int AttachmentUID      = 0x63C6;
        public const int SimpleTag          = 0x67C8;
        public const int TagName            = 0x45A3;
        public const int TagLanguage        = 0x447A;
        public const int TagDefault         = 0x4484;
        public const int TagString          = 0x4487;
        /// <summary>
        /// This is the last constant. Keeping the values as int means a new ID longer than four
        /// bytes would need a wider type before readElementID results could match it.
        /// </summary>
        public const int TagBinary          = 0x4485;
        #endregion
    }

    #endregion
}
