/*
 * Reads and rewrites Matroska (EBML) files through a BinaryReader by walking element headers. Each
 * search seeks to a position, reads an element's ID and size, and then either descends into the
 * element's data or jumps past it to the next sibling. Track lookups scan the track entries for
 * codec IDs that start with a given string. The frame-map and meter methods then walk the
 * segment's clusters, add each cluster's timecode to each block's relative timecode, and record
 * block positions or payloads that getIRData and GetFrameData later decode. saveAttachments writes
 * a copy of a file with its attachments element replaced and the segment size patched; when the
 * target is the source, it swaps the result in through a temp file and a backup.
 */
using System;
using System.IO;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace Selmetra.Thermography.IRAccess
{
    /// <summary>
    /// A parser for reading IR data (and perhaps also visual and audio data?) from Matroska (and WebM?) files.
    /// </summary>
    public class MatroskaParser
    {
        #region Fields

        /// <summary>
        /// Result of MatroskaFileType. NotMatroska covers any doc type that matches neither name,
        /// and also any file that fails to open or parse.
        /// </summary>
        public enum MatroskaFileTypes
        {
            NotMatroska,
            Matroska_V1,
            Matroska_V2
        }

        /// <summary>
        /// Upper bound in bytes for one ReadBytes call in TransferData, so copying a large file
        /// never buffers more than 10,000,000 bytes at once. For example, a 25,000,000-byte stretch
        /// is copied as 10,000,000 + 10,000,000 + 5,000,000.
        /// </summary>
        private const int _MAXIMUM_DATA_READ_CHUNK_LENGTH = 10 * 1000 * 1000;

        private bool _fileType_Known;
        /// <summary>
        /// Set by MatroskaFileType and returned from it; it is reset to NotMatroska before each
        /// evaluation.
        /// </summary>
        private MatroskaFileTypes _fileType;
        /// <summary>
        /// UTF-8 is used both to decode text element data (doc type, codec IDs, attachment file
        /// names) and to encode strings when building elements. This lets names written by
        /// saveAttachments be matched by getAttachments.
        /// </summary>
        private UTF8Encoding _encoding = new UTF8Encoding();
        #endregion

        public MatroskaParser() { }

        /// <summary>
        /// Evaluates whether or not file is a Matroska file. If so, the Matroska version is returned.
        /// </summary>
        /// <param name="fileName"></param>
        /// <returns></returns>
        public MatroskaFileTypes MatroskaFileType(string fileName)
        {
            if (!_fileType_Known)
            {
                // Reset before parsing, so any exception from opening or reading the file,
                // swallowed by the empty catch below, leaves the answer as NotMatroska.
                _fileType = MatroskaFileTypes.NotMatroska;
                try
                {
                    string docType = getDocType(fileName);

                    // The comparison is exact but ignores case: "Matroska" gives Matroska_V1,
                    // "MATROSKA_V2" gives Matroska_V2, and an empty or any other string gives
                    // NotMatroska.
                    if (string.Compare(docType, "matroska", true) == 0)
                    {
                        _fileType = MatroskaFileTypes.Matroska_V1;
                    }
                    else if (string.Compare(docType, "matroska_v2", true) == 0)
                    {
                        _fileType = MatroskaFileTypes.Matroska_V2;
                    }
                }
                catch { }
            }
            return _fileType;
        }

        /// <summary>
        /// Opens its own reader over the whole file, reads the header's doc type and disposes the
        /// reader. Returns an empty string when no doc type is found, and lets exceptions from
        /// openFile propagate to MatroskaFileType.
        /// </summary>
        private string getDocType(string fileName)
        {
            string docType = string.Empty;

            // open the specified BinaryReader
            using (BinaryReader reader = openFile(fileName))
            {
                docType = get_EBML_DocType(reader, 0, reader.BaseStream.Length);
            }
            return docType;
        }

        /// <summary>
        /// Looks for the element with ID 440786851 among the elements from offset 0 to the stream
        /// end. It then searches only that element's data range for the doc type child (ID 17026)
        /// and decodes its bytes as UTF-8. Returns an empty string when either element is missing.
        /// </summary>
        private string get_EBML_DocType(BinaryReader reader, long startPosition, long endPosition)
        {
            string docType = string.Empty;
            EBMLElement ebmlElement = get_ChildElementIDandSize(reader, 440786851, 0, reader.BaseStream.Length);

            if (ebmlElement != null)
            {
                EBMLElement docElement
                    = get_ChildElement(reader, 17026, ebmlElement.DataPosition,
                        ebmlElement.DataPosition + ebmlElement.Size);

                if (docElement != null)
                {
                    docType = _encoding.GetString(docElement.Data);
                }
                else
                {   // maybe DocType element and version element were mistakenly reversed (only occurs with older 'matroska_v2' viewers)
                    docElement = get_ChildElement(reader, 17030, ebmlElement.DataPosition,
                        ebmlElement.DataPosition + ebmlElement.Size);

                    if (docElement != null)
                    {
                        // In the swapped case, a 2-byte payload is taken to mean the v2 doc type
                        // without being decoded. Any other length is decoded as text and compared
                        // like a normal doc type.
                        if (2 == docElement.Data.Length)
                        {
                            docType = "matroska_v2";
                        }
                        else
                        {
                            docType = _encoding.GetString(docElement.Data);
                        }
                    }
                }
            }
            return docType;
        }

        #region IR Data Methods

        /// <summary>
        ///  Gets an array of frame map entries from the 'specified' file that are associated with the 'first' track with the given CodecID.
        /// </summary>
        /// <param name="fileName"></param>
        /// <param name="searchCodecID"></param>
        /// <returns></returns>
        public FrameMapEntry[] getFrameMapEntries(string fileName, string searchCodecID)
        {
            // Stays null when no matching track or no segment is found. Any exception, including a
            // missing file reported by openFile, is logged and rethrown as a plain Exception
            // carrying the inner message text.
            FrameMapEntry[] frameMapEntries = null;
            try
            {
                using (BinaryReader reader = openFile(fileName))
                {
                    // The reader is disposed when this returns, so the positions in the entries
                    // must be read later through a fresh reader; getIRData by file name opens one
                    // for that.
                    frameMapEntries = getFrameMapEntries(reader, searchCodecID);
                }
            }
            catch (Exception e)
            {
                Logger.writeMessage("Exception occurred in method MatroskaParser.getIRData: " + e.Message);
                throw new Exception("Exception occurred in method MatroskaParser.getIRData: " + e.Message);
            }
            return frameMapEntries;
        }

        /// <summary>
        ///  Gets an array of FrameMapEntry_Implementation from the 'specified' BinaryReader that are associated with the 'first' IR track.
        /// </summary>
        /// <param name="reader"></param>
        /// <returns></returns>
        private FrameMapEntry[] getFrameMapEntries(BinaryReader reader, string searchCodecID)
        {
            List<FrameMapEntry_Implementation> frameMapEntries = new List<FrameMapEntry_Implementation>();
            // Sequential frame number, given only to blocks of the chosen track. It starts at 0,
            // follows file order and continues across clusters.
            int currentFrameID = 0;

            // Codec IDs are matched by prefix, ignoring case. If nothing matches, the older codec
            // name is tried; if that also matches nothing, the result is null.
            int[] trackNumbers = getTrackNumbers(reader, searchCodecID);
            if (trackNumbers == null || trackNumbers.Length == 0)
            {   // old name
                trackNumbers = getTrackNumbers(reader, "V_SELMETRA/HUFF");
                if (trackNumbers == null || trackNumbers.Length == 0)
                {
                    return null;
                }
            }

            // Finds the segment element (ID 408125543) among the top-level elements from offset 0;
            // clusters are then searched only inside its data range.
            EBMLElement segmentElement = get_ChildElementIDandSize(reader, 408125543, 0, reader.BaseStream.Length);

            if (segmentElement == null)
            {
                return null;
            }

            long startPosition = segmentElement.DataPosition;
            long endPosition = segmentElement.DataPosition + segmentElement.Size;

            // Each pass finds the next cluster (ID 524531317) at or after startPosition, skipping
            // any other segment children in between. The loop ends when no further cluster is
            // found.
            while (startPosition <= endPosition)
            {
                EBMLElement clusterElement = get_ChildElementIDandSize(reader, 524531317, startPosition, endPosition);

                if (clusterElement == null)
                {
                    break;
                }

                // A cluster without a timecode child (ID 231) ends the whole scan, so frames in
                // later clusters are not mapped.
                EBMLElement timecodeElement = get_ChildElement(reader, 231, clusterElement.DataPosition,
                    clusterElement.DataPosition + clusterElement.Size);
                if (timecodeElement == null)
                {
                    break;
                }

                // The cluster timecode is the big-endian value of the element's bytes: data {0x03,
                // 0xE8} gives 3*256 + 232 = 1000.
                uint clusterTimecode = 0;
                for (long i = 0; i < timecodeElement.Size; i++)
                {
                    clusterTimecode = (clusterTimecode << 8) + timecodeElement.Data[i];
                }

                long startClusterPosition = clusterElement.DataPosition;
                long endClusterPosition = clusterElement.DataPosition + clusterElement.Size;

                EBMLElement temp = null;
                // Walks the cluster's children in order. get_NextElementIDandSize reads only ID
                // and size, so non-block children are stepped over without reading their data.
                while (startClusterPosition <= endClusterPosition)
                {
                    temp = get_NextElementIDandSize(reader, startClusterPosition, endClusterPosition);
                    if (temp == null)
                    {
                        break;
                    }
                    // For an ID 163 child, the whole element data is read and parsed. The entry
                    // stores the position of this element's ID, and getIRData recognises the same
                    // ID when it reads from that position.
                    if (temp.ID == 163)
                    {
                        temp.ReadElementData(reader, temp.Size);
                        SimpleBlock block = new SimpleBlock(temp.Data);
                        // When several tracks share the codec prefix, only the first number
                        // returned by getTrackNumbers is mapped; blocks of other tracks neither
                        // get entries nor advance the frame ID.
                        if (block.TrackNumber == trackNumbers[0])
                        {
                            // Absolute time is the cluster timecode plus the block's relative
                            // timecode, for example 1000 + 40 = 1040. The last argument is the
                            // first byte of the block payload.
                            FrameMapEntry_Implementation frameMapEntry
                                = new FrameMapEntry_Implementation((int)clusterTimecode + block.Timecode_ms, currentFrameID, temp.IdPosition,
                                                        block.Data[0]);
                            frameMapEntries.Add(frameMapEntry);
                            currentFrameID++;
                        }
                    }
                    // For a block group (ID 160), only its first block child (ID 161) is used. The
                    // recorded position is that inner block's ID position, which getIRData handles
                    // as ID 161.
                    if (temp.ID == 160)
                    {
                        EBMLElement blockElement = get_ChildElement(reader, 161, temp.DataPosition, temp.DataPosition + temp.Size);
                        if (blockElement != null)
                        {
                            Block block = new Block(blockElement.Data);
                            if (block.TrackNumber == trackNumbers[0])
                            {
                                FrameMapEntry_Implementation frameMapEntry
                                    = new FrameMapEntry_Implementation((int)clusterTimecode + block.Timecode_ms, currentFrameID, blockElement.IdPosition,
                                                            block.Data[0]);
                                frameMapEntries.Add(frameMapEntry);
                                currentFrameID++;
                            }
                        }
                    }
                    // Advance past this child's data to its next sibling. A child with ID or size
                    // 0 yields null above and ends the walk of this cluster.
                    startClusterPosition = temp.DataPosition + temp.Size;
                }
                // Resume the cluster search right after this cluster's data.
                startPosition = clusterElement.DataPosition + clusterElement.Size;
            }
            FrameMapEntry[] frameMapEntriesArray = frameMapEntries.ToArray();
            return frameMapEntriesArray;
        }

        private FrameMapEntry[] getFrameMapEntries_original(BinaryReader reader)
        {
            List<FrameMapEntry_Implementation> frameMapEntries = new List<FrameMapEntry_Implementation>();
            int currentFrameID = 0;

            int[] trackNumbers = getTrackNumbers(reader, "V_SELMETRA_IR0/HUFF");

            if (trackNumbers == null)
            {   // try old name
                trackNumbers = getTrackNumbers(reader, "V_SELMETRA/HUFF");
                if (trackNumbers == null)
                {
                    return null;
                }
            }

            EBMLElement segmentElement = get_ChildElementIDandSize(reader, 408125543, 0, reader.BaseStream.Length);

            if (segmentElement == null)
            {
                return null;
            }

            long startPosition = segmentElement.DataPosition;
            long endPosition = segmentElement.DataPosition + segmentElement.Size;

            while (startPosition <= endPosition)
            {
                EBMLElement clusterElement = get_ChildElementIDandSize(reader, 524531317, startPosition, endPosition);

                if (clusterElement == null)
                {
                    break;
                }

                EBMLElement timecodeElement = get_ChildElement(reader, 231, clusterElement.DataPosition,
                    clusterElement.DataPosition + clusterElement.Size);
                if (timecodeElement == null)
                {
                    break;
                }

                uint clusterTimecode = 0;
                for (long i = 0; i < timecodeElement.Size; i++)
                {
                    clusterTimecode = (clusterTimecode << 8) + timecodeElement.Data[i];
                }

                long startClusterPosition = clusterElement.DataPosition;
                long endClusterPosition = clusterElement.DataPosition + clusterElement.Size;

                EBMLElement temp = null;
                while (startClusterPosition <= endClusterPosition)
                {
                    temp = get_NextElementIDandSize(reader, startClusterPosition, endClusterPosition);
                    if (temp == null)
                    {
                        break;
                    }
                    if (temp.ID == 163)
                    {
                        temp.ReadElementData(reader, temp.Size);
                        SimpleBlock block = new SimpleBlock(temp.Data);
                        if (block.TrackNumber == trackNumbers[0])
                        {
                            FrameMapEntry_Implementation frameMapEntry
                                = new FrameMapEntry_Implementation((int)clusterTimecode + block.Timecode_ms, currentFrameID, temp.IdPosition,
                                                        block.Data[0]);
                            frameMapEntries.Add(frameMapEntry);
                            currentFrameID++;
                        }
                    }
                    if (temp.ID == 160)
                    {
                        EBMLElement blockElement = get_ChildElement(reader, 161, temp.DataPosition, temp.DataPosition + temp.Size);
                        if (blockElement != null)
                        {
                            Block block = new Block(blockElement.Data);
                            if (block.TrackNumber == trackNumbers[0])
                            {
                                FrameMapEntry_Implementation frameMapEntry
                                    = new FrameMapEntry_Implementation((int)clusterTimecode + block.Timecode_ms, currentFrameID, blockElement.IdPosition,
                                                            block.Data[0]);
                                frameMapEntries.Add(frameMapEntry);
                                currentFrameID++;
                            }
                        }
                    }
                    startClusterPosition = temp.DataPosition + temp.Size;
                }
                startPosition = clusterElement.DataPosition + clusterElement.Size;
            }
            FrameMapEntry[] frameMapEntriesArray = frameMapEntries.ToArray();
            return frameMapEntriesArray;
        }

        /// <summary>
        /// Given a file name and a file position, the function gets a byte array of IR Data and
        /// returns it.
        /// </summary>
        /// <param name="fileName">The file to read.</param>
        /// <param name="position">The position within the stream.</param>
        /// <returns></returns>
        public byte[] getIRData(string fileName, long position)
        {
            // Opens a reader for this single read, so calling it once per frame reopens the file
            // each time. The position is normally one recorded in a frame map entry.
            byte[] irData = null;
            try
            {
                using (BinaryReader reader = openFile(fileName))
                {
                    irData = getIRData(reader, position);
                }
            }
            catch (Exception e)
            {
                Logger.writeMessage("Exception occurred in method MatroskaParser.getIRData: " + e.Message);
                throw new Exception("Exception occurred in method MatroskaParser.getIRData: " + e.Message);
            }
            return irData;
        }

        /// <summary>
        /// Given a Binary Reader and a file position, the function gets a byte array of IR Data and
        /// returns it.
        /// </summary>
        /// <param name="reader">The Binary Reader steam</param>
        /// <param name="position">The position within the stream.</param>
        /// <returns></returns>
        public byte[] getIRData(BinaryReader reader, long position)
        {
            byte[] irData = null;
            try
            {
                // A position at or past the end of the stream returns null without reading;
                // otherwise the shared reader is moved to that position.
                if (position < reader.BaseStream.Length)
                {
                    reader.BaseStream.Seek(position, SeekOrigin.Begin);

                    EBMLElement element = new EBMLElement();
                    // The position must be the start of an element's ID, as recorded in frame
                    // maps; otherwise the header read here will not give one of the two IDs
                    // checked below.
                    element.ReadElement(ref reader, true);
                    // Both recorded kinds are handled: ID 163 for a frame taken from a
                    // SimpleBlock, and ID 161 for one taken from inside a block group. Any other
                    // ID returns null.
                    if (element.ID == 163)
                    {
                        SimpleBlock block = new SimpleBlock(element.Data);
                        irData = block.Data;
                    }

                    if (element.ID == 161)
                    {
                        Block block = new Block(element.Data);
                        irData = block.Data;
                    }

                }
            }
            catch (Exception e)
            {
                Logger.writeMessage("Exception occurred in method MatroskaParser.getIRData: " + e.Message);
                // Wrapping keeps only the message text; callers see a plain Exception for any
                // failure here.
                throw new Exception("Exception occurred in method MatroskaParser.getIRData: " + e.Message);
            }
            return irData;
        }

        /// <summary>
        /// Given a Binary Reader and a file position, the function gets a byte array of frame data and
        /// returns it.
        /// </summary>
        /// <param name="reader">The Binary Reader steam</param>
        /// <param name="position">The position within the stream.</param>
        /// <returns></returns>
        public byte[] GetFrameData(BinaryReader reader, long position)
        {
            // Same decoding as getIRData on a reader, meant for any track's frame position such as
            // those from GetAllFrameMaps. Returns null when the position is past the end or holds
            // neither block kind.
            byte[] frameData = null;
            try
            {
                if (position < reader.BaseStream.Length)
                {
                    reader.BaseStream.Seek(position, SeekOrigin.Begin);

                    EBMLElement element = new EBMLElement();
                    element.ReadElement(ref reader, true);

                    if (element.ID == 163)
                    {
                        SimpleBlock block = new SimpleBlock(element.Data);
                        frameData = block.Data;
                    }

                    if (element.ID == 161)
                    {
                        Block block = new Block(element.Data);
                        frameData = block.Data;
                    }

                }
            }
            catch (Exception e)
            {
                Logger.writeMessage("Exception occurred in method MatroskaParser.getFrameData: " + e.Message);
                throw new Exception("Exception occurred in method MatroskaParser.getFrameData: " + e.Message);
            }
            return frameData;
        }

        #endregion

        #region Track Number methods

        /// <summary>
        ///  Gets the track numbers of the visual, audio, IR and peripheral tracks in the 'specified' file.
        /// </summary>
        /// <returns></returns>
        public Dictionary<string, object> getTrackNumbers(string fileName)
        {
            // All four keys are added whenever no exception occurs. Each value is an int[] or null
            // when no track was found, so callers must check values for null rather than test for
            // missing keys.
            Dictionary<string, object> trackNumbersList = new Dictionary<string, object>();
            
            int[] VLTrackNumbers = null;
            int[] audioTrackNumbers = null;
            int[] irTrackNumbers = null;
            int[] peripheralTrackNumbers = null;

            // -1 means "not found" from getFirstTrackNumber; only positive numbers are wrapped
            // into one-element arrays.
            int VLTrackNum = -1;
            int audioTrackNum = -1;
            int peripherealTrackNum = -1;

            try
            {
                // open the specified BinaryReader
                using (BinaryReader reader = openFile(fileName))
                {
                    //get VideoLight track number
                    VLTrackNum = getFirstTrackNumber(reader, "V_MPEG4");
                    // A track number of 0 is treated like "not found", so the value stays null.
                    if (VLTrackNum > 0)
                    {
                        VLTrackNumbers = new int[1];
                        VLTrackNumbers[0] = VLTrackNum;
                    }

                    // get audio track number
                    audioTrackNum = getFirstTrackNumber(reader, "A_PCM");
                    if (audioTrackNum > 0)
                    {
                        audioTrackNumbers = new int[1];
                        audioTrackNumbers[0] = audioTrackNum;
                    }

                    // get IR track numbers
                    irTrackNumbers = getTrackNumbers(reader, "V_SELMETRA_IR");
                    // IR tracks can be several: every track whose codec ID starts with
                    // "V_SELMETRA_IR" is returned, and the older name is used only when none
                    // match.
                    if (irTrackNumbers == null || irTrackNumbers.Length == 0)
                    {   // try second name
                        irTrackNumbers = getTrackNumbers(reader, "V_SELMETRA/HUFF");
                    }

                    // get Perpearel track number
                    peripherealTrackNum = getFirstTrackNumber(reader, "V_SELMETRA/JSON");
                    // The peripheral track is the first one whose codec ID starts with
                    // "V_SELMETRA/JSON", ignoring case.
                    if (peripherealTrackNum > 0)
                    {
                        peripheralTrackNumbers = new int[1];
                        peripheralTrackNumbers[0] = peripherealTrackNum;
                    }
                }
                // and add each track to the tracking dictionary
                trackNumbersList.Add("VLTrackNumber", VLTrackNumbers);
                trackNumbersList.Add("AudioTrackNumber", audioTrackNumbers);
                trackNumbersList.Add("IRTrackNumber", irTrackNumbers);
                trackNumbersList.Add("PeripheralTrackNumber", peripheralTrackNumbers);
            }
            catch (Exception e)
            {
                Logger.writeMessage("Exception occurred in method MatroskaParser.getTrackNumbers: " + e.Message);
                throw new Exception("Exception occurred in method MatroskaParser.getTrackNumbers: " + e.Message);
            }
            return trackNumbersList;
        }

        /// <summary>
        /// Retrieves all tracks in the stream
        /// </summary>
        /// <param name="reader"></param>
        /// <returns>Dictionary of track numbers</returns>
        public Dictionary<int, object> GetAllTrackNumbers(BinaryReader reader)
        {
            // Keyed by track number. Each value is a Dictionary<string, string> with "CodecID",
            // "FrameWidth" and "FrameHeight", the sizes as decimal text or "-1" when the entry has
            // no video element or lacks the width or height child.
            Dictionary<int, object> trackNumbers = new Dictionary<int, object>();

            try
            {

                // Locates the tracks element (ID 374648427) from its seek entry or else from the
                // segment start; null is returned when it cannot be found.
                long segmentElementPos = getTracksSearchPosition(reader);
                EBMLElement segmentElement = get_ChildElementIDandSize(reader, 374648427, segmentElementPos, reader.BaseStream.Length);

                if (segmentElement == null)
                {
                    return null;
                }

                // get CodecID's in the tracks section
                bool foundEnoughTracks = false;
                long startPosition = segmentElement.DataPosition;
                long endPosition = segmentElement.DataPosition + segmentElement.Size;

                while (!foundEnoughTracks)
                {
                    // The scan stops at the first track entry that lacks a codec ID or a track
                    // number, so entries after it are not listed.
                    EBMLElement trackEntryElement = get_ChildElementIDandSize(reader, 174, startPosition, endPosition);

                    if (trackEntryElement == null)
                    {
                        break;
                    }

                    EBMLElement codecIDElement = get_ChildElement(reader, 134, trackEntryElement.DataPosition,
                        trackEntryElement.DataPosition + trackEntryElement.Size);

                    if (codecIDElement == null)
                    {
                        break;
                    }
                    // The codec ID is kept in full here, unlike the prefix matching used by
                    // getTrackNumbers.
                    string currentCodecID = _encoding.GetString(codecIDElement.Data);

                    EBMLElement trackNumberElement = get_ChildElement(reader, 215, trackEntryElement.DataPosition,
                        trackEntryElement.DataPosition + trackEntryElement.Size);

                    if (trackNumberElement == null)
                    {
                        break;
                    }

                    int frameWidth = -1, frameHeight = -1;

                    EBMLElement trackVideoElement = get_ChildElement(reader, 224, trackEntryElement.DataPosition,
                        trackEntryElement.DataPosition + trackEntryElement.Size);
                    if (trackVideoElement != null)
                    {
                        EBMLElement widthElement = get_ChildElement(reader, 176, trackVideoElement.DataPosition,
                            trackVideoElement.DataPosition + trackVideoElement.Size);
                        if (widthElement != null)
                        {
                            // Width and height bytes are combined big-endian, for example {0x01,
                            // 0x40} gives 256 + 64 = 320.
                            frameWidth = (int)DecodeVariableLengthInt(widthElement.Data);
                        }

                        EBMLElement heightElemnet = get_ChildElement(reader, 186, trackVideoElement.DataPosition,
                            trackVideoElement.DataPosition + trackVideoElement.Size);
                        if (heightElemnet != null)
                        {
                            frameHeight = (int)DecodeVariableLengthInt(heightElemnet.Data);
                        }
                    }

                    // A later track entry with the same track number replaces the earlier one's
                    // info in the result.
                    Dictionary<string, string> trackInfo = new Dictionary<string, string>();

                    trackInfo["CodecID"] = currentCodecID;
                    trackInfo["FrameWidth"] = frameWidth.ToString();
                    trackInfo["FrameHeight"] = frameHeight.ToString();

                    // and add track to the tracking dictionary
                    trackNumbers[(int)trackNumberElement.Data[0]] = trackInfo;

                    // Continue the search after the end of this track entry.
                    startPosition = trackEntryElement.DataPosition + trackEntryElement.Size;
                }
            }
            catch (Exception e)
            {
                // Any read failure is logged and rethrown, so no partial dictionary is returned.
                Logger.writeMessage("Exception occurred in method MatroskaParser.GetAllTrackNumbers: " + e.Message);
                throw new Exception("Exception occurred in method MatroskaParser.GetAllTrackNumbers: " + e.Message);
            }
            return trackNumbers;
        }

        /// <summary>
        /// Combines all bytes into one big-endian unsigned value: {0x02, 0x80} gives 2*256 + 128 =
        /// 640. An empty array throws IndexOutOfRangeException, and with more than 8 bytes the
        /// leading ones are shifted out of the long.
        /// </summary>
        private long DecodeVariableLengthInt(byte[] block)
        {
            long varInt = block[0];

            for (int block_index = 1; block_index < block.Length; block_index++)
            {
                varInt = (varInt << 8) + block[block_index];
            }

            return varInt;
        }

        /// <summary>
        /// Builds frame maps for several tracks in one pass over the clusters. Every requested
        /// track gets a key, even if it has no frames. The frame ID counter is shared by all
        /// tracks, so if blocks of tracks 1 and 2 alternate, track 1 gets IDs 0, 2, 4 and track 2
        /// gets 1, 3, 5. Exceptions during the scan are swallowed, and whatever was gathered is
        /// returned.
        /// </summary>
        public Dictionary<int, FrameMapEntry_Implementation[]> GetAllFrameMaps(BinaryReader reader, List<int> trackNumbers)
        {
            Dictionary<int, List<FrameMapEntry_Implementation>> frameMapEntriesDict = 
                new Dictionary<int, List<FrameMapEntry_Implementation>>();

            // Null or empty input returns an empty dictionary without touching the reader.
            if (trackNumbers == null || trackNumbers.Count == 0)
            {
                return new Dictionary<int, FrameMapEntry_Implementation[]>();
            }

            foreach (int trackNum in trackNumbers)
            {
                // Pre-creating a list per requested track lets the Add calls below index by block
                // track number without a key check.
                frameMapEntriesDict[trackNum] = new List<FrameMapEntry_Implementation>();
            }

            try
            {
                int currentFrameID = 0;

                EBMLElement segmentElement = get_ChildElementIDandSize(reader, 408125543, 0, reader.BaseStream.Length);

                // A missing segment returns an empty dictionary, without the per-track keys
                // prepared above.
                if (segmentElement == null)
                {
                    return new Dictionary<int, FrameMapEntry_Implementation[]>();
                }

                long startPosition = segmentElement.DataPosition;
                long endPosition = segmentElement.DataPosition + segmentElement.Size;

                while (startPosition <= endPosition)
                {
                    EBMLElement clusterElement = get_ChildElementIDandSize(reader, 524531317, startPosition, endPosition);

                    if (clusterElement == null)
                    {
                        break;
                    }

                    EBMLElement timecodeElement = get_ChildElement(reader, 231, clusterElement.DataPosition,
                        clusterElement.DataPosition + clusterElement.Size);

                    if (timecodeElement == null)
                    {
                        break;
                    }

                    // Same big-endian cluster timecode as in getFrameMapEntries: bytes {0x07,
                    // 0xD0} give 2000.
                    uint clusterTimecode = 0;
                    for (long i = 0; i < timecodeElement.Size; i++)
                    {
                        clusterTimecode = (clusterTimecode << 8) + timecodeElement.Data[i];
                    }

                    long startClusterPosition = clusterElement.DataPosition;
                    long endClusterPosition = clusterElement.DataPosition + clusterElement.Size;

                    EBMLElement temp = null;
                    while (startClusterPosition <= endClusterPosition)
                    {
                        temp = get_NextElementIDandSize(reader, startClusterPosition, endClusterPosition);
                        if (temp == null)
                        {
                            break;
                        }
                        if (temp.ID == 163)
                        {
                            temp.ReadElementData(reader, temp.Size);
                            SimpleBlock block = new SimpleBlock(temp.Data);
                            // Blocks of tracks not in the list are skipped and do not advance the
                            // shared frame ID.
                            if (trackNumbers.Contains(block.TrackNumber))
                            {
                                FrameMapEntry_Implementation frameMapEntry
                                    = new FrameMapEntry_Implementation((int)clusterTimecode + block.Timecode_ms, currentFrameID, temp.IdPosition, block.Data[0]);
                                // The entry stores the SimpleBlock element's own ID position,
                                // which GetFrameData reads back as ID 163.
                                frameMapEntriesDict[block.TrackNumber].Add(frameMapEntry);
                                currentFrameID++;
                            }
                        }
                        if (temp.ID == 160)
                        {
                            EBMLElement blockElement = get_ChildElement(reader, 161, temp.DataPosition, temp.DataPosition + temp.Size);
                            if (blockElement != null)
                            {
                                Block block = new Block(blockElement.Data);
                                if (trackNumbers.Contains(block.TrackNumber))
                                {
                                    FrameMapEntry_Implementation frameMapEntry 
                                        = new FrameMapEntry_Implementation((int)clusterTimecode + block.Timecode_ms, 
                                                                            currentFrameID, blockElement.IdPosition, block.Data[0]);
                                    // The entry stores the inner block's ID position, which
                                    // GetFrameData reads back as ID 161.
                                    frameMapEntriesDict[block.TrackNumber].Add(frameMapEntry);
                                    currentFrameID++;
                                }
                            }
                        }
                        // Advance to the next cluster child; a child with ID or size 0 ends this
                        // cluster's walk.
                        startClusterPosition = temp.DataPosition + temp.Size;
                    }
                    startPosition = clusterElement.DataPosition + clusterElement.Size;
                }
            }
            catch
            { }

            // Lists become arrays only after the scan, so a scan cut short by an exception still
            // yields the frames found before it.
            Dictionary<int, FrameMapEntry_Implementation[]> frameMapEntryArr = 
                new Dictionary<int, FrameMapEntry_Implementation[]>();
            foreach (int trackNum in frameMapEntriesDict.Keys)
            {
                frameMapEntryArr[trackNum] = frameMapEntriesDict[trackNum].ToArray();
            }

            return frameMapEntryArr;
        }

        /// <summary>
        ///  Where to look for the tracks element: its seek entry, or, with none, the start of the segment.
        /// </summary>
        private long getTracksSearchPosition(BinaryReader reader)
        {
            long segmentElementPos = getSegmentSeekPosition(reader, 374648427);
            if (segmentElementPos < 0)
            {   // no seek entry... search the segment for the tracks element
                EBMLElement rootSegment = get_ChildElementIDandSize(reader, 408125543, 0, reader.BaseStream.Length);
                // When there is no segment either, the stream length is returned. The following
                // child search then returns null at once, and callers report no tracks.
                segmentElementPos = (rootSegment == null) ? reader.BaseStream.Length : rootSegment.DataPosition;
            }
            return segmentElementPos;
        }

        /// <summary>
        ///  Gets the track numbers that identify tracks in the 'specified' BinaryReader which have the given CodecID.
        /// </summary>
        /// <param name="reader"></param>
        /// <returns></returns>
        private int[] getTrackNumbers(BinaryReader reader, string searchCodecID)
        {
            // Track numbers are collected as dictionary keys, so a number found on two matching
            // entries appears once in the result.
            Dictionary<int, string> trackNumberHash = new Dictionary<int, string>();
            long segmentElementPos = getTracksSearchPosition(reader);
            EBMLElement segmentElement = get_ChildElementIDandSize(reader, 374648427, segmentElementPos, reader.BaseStream.Length);

            // Null means the tracks element was not found. When it exists but no entry matches, an
            // empty array is returned instead, which is why callers check for both.
            if (segmentElement == null)
            {
                return null;
            }

            // look in the tracks section for IR data
            bool foundEnoughTracks = false;
            long startPosition = segmentElement.DataPosition;
            long endPosition = segmentElement.DataPosition + segmentElement.Size;

            while (!foundEnoughTracks)
            {
                EBMLElement trackEntryElement = get_ChildElementIDandSize(reader, 174, startPosition, endPosition);

                if (trackEntryElement == null)
                {
                    break;
                }

                EBMLElement codecIDElement = get_ChildElement(reader, 134, trackEntryElement.DataPosition,
                    trackEntryElement.DataPosition + trackEntryElement.Size);

                // An entry without a codec ID ends the scan, and the numbers gathered so far are
                // returned.
                if (codecIDElement == null)
                {
                    break;
                }

                // Prefix match: at most searchCodecID.Length characters of each string are
                // compared, ignoring case. So "V_SELMETRA_IR" matches a codec ID
                // "v_selmetra_ir0/huff", while a codec ID shorter than the search string does not
                // match.
                if (string.Compare(_encoding.GetString(codecIDElement.Data), 0, searchCodecID, 0, searchCodecID.Length, true) == 0)
                {
                    EBMLElement trackNumberElement = get_ChildElement(reader, 215, trackEntryElement.DataPosition,
                        trackEntryElement.DataPosition + trackEntryElement.Size);

                    if (trackNumberElement == null)
                    {
                        break;
                    }
                    trackNumberHash[(int)trackNumberElement.Data[0]] = searchCodecID;
                }

                // Continue with the next track entry after this one's data.
                startPosition = trackEntryElement.DataPosition + trackEntryElement.Size;
            }

            return Enumerable.ToArray(trackNumberHash.Keys);
        }

        /// <summary>
        ///  Gets track number corresponding to the first track with the given CodecID.
        /// </summary>
        /// <param name="reader"></param>
        /// <returns></returns>
        private int getFirstTrackNumber(BinaryReader reader, string searchCodecID)
        {
            // Stays -1 when the tracks element is missing, when no entry matches before the scan
            // stops, or when the matching entry has no track number.
            int trackNum = -1;
            long segmentElementPos = getTracksSearchPosition(reader);
            EBMLElement segmentElement = get_ChildElementIDandSize(reader, 374648427, segmentElementPos, reader.BaseStream.Length);

            if (segmentElement == null)
            {
                return trackNum;
            }

            // look in the tracks section for IR data
            bool foundEnoughTracks = false;
            long startPosition = segmentElement.DataPosition;
            long endPosition = segmentElement.DataPosition + segmentElement.Size;

            while (!foundEnoughTracks)
            {
                EBMLElement trackEntryElement = get_ChildElementIDandSize(reader, 174, startPosition, endPosition);

                if (trackEntryElement == null)
                {
                    break;
                }

                EBMLElement codecIDElement = get_ChildElement(reader, 134, trackEntryElement.DataPosition,
                    trackEntryElement.DataPosition + trackEntryElement.Size);

                if (codecIDElement == null)
                {
                    break;
                }

                if (string.Compare(_encoding.GetString(codecIDElement.Data), 0, searchCodecID, 0, searchCodecID.Length, true) == 0)
                {
                    EBMLElement trackNumberElement = get_ChildElement(reader, 215, trackEntryElement.DataPosition,
                        trackEntryElement.DataPosition + trackEntryElement.Size);

                    if (trackNumberElement == null)
                    {
                        break;
                    }

                    // First match wins: the scan stops here, so later tracks with the same codec
                    // prefix are ignored.
                    trackNum = trackNumberElement.Data[0];
                    break;
                }

                startPosition = trackEntryElement.DataPosition + trackEntryElement.Size;
            }

            return trackNum;
        }
        #endregion

        #region FWCS methods
        /// <summary>
        /// Gets a dictionary of meter measurements from the 'specified' file, if available.
        /// </summary>
        /// <param name="fileName"></param>
        /// <returns>A Dictionary whose key matches the timecode of the Matroksa block in which the measurement was found.
        /// Each value is the raw data of that measurement block.</returns>
        public Dictionary<uint, byte[]> getFWCSMeterMeasurements(string fileName)
        {
            // Null when no track's codec ID starts with "S_SELMETRA" or when there is no segment.
            // Errors are logged and rethrown.
            Dictionary<uint, byte[]> meterMeasurements = null;
            try
            {
                using (BinaryReader reader = openFile(fileName))
                {
                    meterMeasurements = getFWCSMeterMeasurements(reader);
                }
            }
            catch (Exception e)
            {
                Logger.writeMessage("Exception occurred in method MatroskaParser.getFWCSMeterMeasurements: " + e.Message);
                throw new Exception("Exception occurred in method MatroskaParser.getFWCSMeterMeasurements: " + e.Message);
            }
            return meterMeasurements;
        }

        /// <summary>
        /// Walks clusters like the frame-map scan but stores block payloads rather than positions.
        /// Only the first matching track is used, and each payload is keyed by its absolute
        /// timecode.
        /// </summary>
        private Dictionary<uint, byte[]> getFWCSMeterMeasurements(BinaryReader reader)
        {
            Dictionary<uint, byte[]> meterMeasurementsList = new Dictionary<uint, byte[]>();

            // get FWCS tracks
            int[] trackNumbers = getTrackNumbers(reader, "S_SELMETRA");
            if (trackNumbers == null || trackNumbers.Length == 0)
            {
                return null;
            }

            // get segment
            EBMLElement segmentElement = get_ChildElementIDandSize(reader, 408125543, 0, reader.BaseStream.Length);
            if (segmentElement == null)
            {
                return null;
            }

            // search segment for clusters
            long startPosition = segmentElement.DataPosition;
            long endPosition = segmentElement.DataPosition + segmentElement.Size;

            // The scan ends when no further cluster is found or a cluster lacks a timecode, as in
            // getFrameMapEntries.
            while (startPosition <= endPosition)
            {
                // get clusters
                EBMLElement clusterElement = get_ChildElementIDandSize(reader, 524531317, startPosition, endPosition);
                if (clusterElement == null)
                {
                    break;
                }
                // get timecode
                EBMLElement timecodeElement = get_ChildElement(reader, 231, clusterElement.DataPosition,
                    clusterElement.DataPosition + clusterElement.Size);

                if (timecodeElement == null)
                {
                    break;
                }

                // calc timecode
                uint clusterTimecode = 0;
                for (long i = 0; i < timecodeElement.Size; i++)
                {
                    // Big-endian timecode, for example bytes {0x13, 0x88} give 5000.
                    clusterTimecode = (clusterTimecode << 8) + timecodeElement.Data[i];
                }

                // search cluster for blocks
                long startClusterPosition = clusterElement.DataPosition;
                long endClusterPosition = clusterElement.DataPosition + clusterElement.Size;
                EBMLElement temp = null;

                while (startClusterPosition <= endClusterPosition)
                {
                    // get next block (may be a SimpleBlock or a gorup of Blocks)
                    temp = get_NextElementIDandSize(reader, startClusterPosition, endClusterPosition);
                    if (temp == null)
                    {
                        break;
                    }

                    // if SimpleBlock...
                    if (temp.ID == 163)
                    {
                        temp.ReadElementData(reader, temp.Size);
                        SimpleBlock block = new SimpleBlock(temp.Data);
                        if (block.TrackNumber == trackNumbers[0])
                        {
                            // found wireless measurement... add to list
                            uint measurementTC = clusterTimecode + (uint)block.Timecode_ms;
                            // The key is cluster plus block timecode, for example 5000 + 250 =
                            // 5250. Dictionary.Add throws if two measurements share a timecode;
                            // the public wrapper then logs and rethrows, so no partial result is
                            // returned.
                            meterMeasurementsList.Add(measurementTC, block.Data);
                        }
                    }

                    // otherwise if block group...
                    if (temp.ID == 160)
                    {
                        // get block
                        EBMLElement blockElement = get_ChildElement(reader, 161, temp.DataPosition, temp.DataPosition + temp.Size);
                        if (blockElement != null)
                        {
                            Block block = new Block(blockElement.Data);
                            if (block.TrackNumber == trackNumbers[0])
                            {   // found wireless measurement... add to list
                                // Same keying and duplicate rule as the SimpleBlock case above;
                                // the payload of the group's first block is stored.
                                uint measurementTC = clusterTimecode + (uint)block.Timecode_ms;
                                meterMeasurementsList.Add(measurementTC, block.Data);
                            }
                        }
                    }

                    // advance to next block in cluster
                    startClusterPosition = temp.DataPosition + temp.Size;
                }

                // advance to next cluster
                startPosition = clusterElement.DataPosition + clusterElement.Size;
            }

            return meterMeasurementsList;
        }
        #endregion

        #region Methods to get Matroska Tags
        /// <summary>
        /// Any failure, including a file that cannot be opened, is swallowed and returns null, the
        /// same result as a file with no attachments found.
        /// </summary>
        public Dictionary<string, object> getAttachments(string fileName)
        {
            Dictionary<string, object> attachments = null;
            try
            {
                using (BinaryReader reader = openFile(fileName))
                {
                    attachments = getAttachments(reader);
                }
            }
            catch { }
            return attachments;
        }

        /// <summary>
        /// Tries two routes to the attachments element (ID 423732329). The first is the position in
        /// its own seek entry. If that fails, the code searches forward from the end of the element
        /// with ID 357149030, found through that element's seek entry. Returns null when neither
        /// route finds attachments; an attachments element with no usable files gives an empty
        /// dictionary.
        /// </summary>
        public Dictionary<string, object> getAttachments(BinaryReader reader)
        {
            Dictionary<string, object> attachments = null;
            long segmentElementPos = getSegmentSeekPosition(reader, 423732329);
            EBMLElement attachmentsElement = null;

            // getSegmentSeekPosition returns -1 on failure; a result of 0 is also treated as not
            // found here.
            if (segmentElementPos > 0)
            {
                attachmentsElement = get_ChildElementIDandSize(reader, 423732329, segmentElementPos, reader.BaseStream.Length);
                if (attachmentsElement != null)
                {
                    attachments = getAttachments_FromAttachmentBlock(reader, segmentElementPos, attachmentsElement);
                }
            }

            // The second route runs only when the first produced no dictionary, not when it
            // produced an empty one.
            if (attachments == null)
            {
                long segmentElementPos2 = getSegmentSeekPosition(reader, 357149030);
                if (segmentElementPos2 > 0)
                {
                    EBMLElement cuesElement = get_ChildElementIDandSize(reader, 357149030, segmentElementPos2, reader.BaseStream.Length);
                    if (cuesElement != null)
                    {
                        // The search starts right after that element's data and may step over
                        // other top-level elements up to the end of the stream.
                        long cuesPosition = cuesElement.DataPosition + cuesElement.Size;
                        attachmentsElement = get_ChildElementIDandSize(
                            reader, 423732329, cuesPosition, reader.BaseStream.Length);
                        if (attachmentsElement != null)
                        {
                            attachments = getAttachments_FromAttachmentBlock(reader, cuesPosition, attachmentsElement);
                        }
                    }
                }
            }

            return attachments;
        }

        /// <summary>
        /// Maps each attached file's name (ID 18030, decoded as UTF-8) to its raw data bytes (ID
        /// 18012). Files lacking either child are skipped. Two files with the same name make
        /// Dictionary.Add throw.
        /// </summary>
        public Dictionary<string, object> getAttachments_FromAttachmentBlock(BinaryReader reader, long attachmentsPosition,
                                                                EBMLElement attachmentsElement)
        {
            Dictionary<string, object> attachments = new Dictionary<string, object>();

            long startPosition = attachmentsElement.DataPosition;
            long endPosition = attachmentsElement.DataPosition + attachmentsElement.Size;

            while (true)
            {
                // Each pass finds the next attached-file element (ID 24999) inside the attachments
                // data; the loop ends when none is left.
                EBMLElement attachedFileElement = get_ChildElementIDandSize(reader, 24999, startPosition, endPosition);
                if (attachedFileElement == null)
                {
                    break;
                }

                // get the filename
                EBMLElement fileNameElement = get_ChildElement(reader, 18030, attachedFileElement.DataPosition,
                    attachedFileElement.DataPosition + attachedFileElement.Size);

                if (fileNameElement != null)
                {
                    string fileName = _encoding.GetString(fileNameElement.Data);

                    EBMLElement fileDataElement = get_ChildElement(reader, 18012, attachedFileElement.DataPosition,
                        attachedFileElement.DataPosition + attachedFileElement.Size);

                    if (fileDataElement != null)
                    {
                        attachments.Add(fileName, fileDataElement.Data);
                    }
                }
                // Move past this attached file whether or not it was added.
                startPosition = attachedFileElement.DataPosition + attachedFileElement.Size;
            }
            return attachments;
        }
        #endregion

        #region Methods to save a new version of a file

        /// <summary>
        /// Writes newFileName as a copy of sourceFileName in which the whole existing attachments
        /// element is replaced by one built from the four parallel lists; index i of each list
        /// describes one file. Returns false on any failure, including lists of unequal length or
        /// an empty name list, since both throw inside the try. When both names resolve to the same
        /// full path, output goes to a temp file first.
        /// </summary>
        public bool saveAttachments(string sourceFileName, string newFileName, List<string> attachedFileNames, List<string> mimeTypes,
            List<string> descriptions, List<byte[]> newAttachmentData)
        {
            bool result = false;

            EBMLElement segmentElement = null;
            EBMLElement attachmentsElement = null;
            EBMLElement attachedFileElement = null;

            uint restOfFilePosition = 0;

            try
            {
                List<byte[]> attachedFileContents = new List<byte[]>();

                int dataIndex = 0;
                // Each attached file is built in full in memory before the source is opened, so
                // the new section's length is known for the segment size.
                while (dataIndex < attachedFileNames.Count)
                {
                    byte[] fileContents = buildAttachedFile(attachedFileNames[dataIndex], mimeTypes[dataIndex],
                        descriptions[dataIndex], newAttachmentData[dataIndex]);
                    attachedFileContents.Add(fileContents);
                    dataIndex++;
                }

                // now create the new attachments section
                byte[] attachmentsSection = BuildAttachmentsSection(attachedFileContents);

                // then copy the source file to the new file and insert the new attachments block
                using (BinaryReader reader = openFile(sourceFileName))
                {
                    // The source must already hold an attachments element with a file whose name
                    // matches attachedFileNames[0], ignoring case; otherwise nothing is written
                    // and false is returned. The ref elements give the offsets used for the splice
                    // below.
                    if (!getAttachmentPositions(reader, attachedFileNames[0], ref segmentElement, ref attachmentsElement, ref attachedFileElement))
                    {
                        return false;
                    }

                    // Everything from the end of the old attachments element to the end of the
                    // source is copied unchanged after the new section.
                    restOfFilePosition = (uint)(attachmentsElement.DataPosition + attachmentsElement.Size);



                    // construct the new filename
                    string tempFileName = newFileName;

                    bool replacingOriginal = false;
                    // if the new filename references the same file, create it as a temp file
                    if (Path.GetFullPath(sourceFileName).Equals(Path.GetFullPath(newFileName)))
                    {
                        // The reader is still open on the source here, so the output needs a
                        // separate name. For example, "C:\data\run.mkv" becomes
                        // "C:\data\run_new.mkv-tmp" in the same directory.
                        replacingOriginal = true;
                        // Do NOT use Path.GetTempFileName() (even though it would seem like it would be the ideal way to
                        // create a unique filename in the local directory... it was causing the creation of a 0-byte '.tmp' file,
                        // that was somehow associated with the program (which needed to be closed to clean up the process..."type" command
                        // would hang if pointed at the '.tmp' file).
                        tempFileName = Path.GetDirectoryName(newFileName) + "\\" + Path.GetFileNameWithoutExtension(newFileName)
                            + "_new" + Path.GetExtension(newFileName) + "-tmp";
                    }

                    // write out the new file
                    using (BinaryWriter writer = new BinaryWriter(File.Open(tempFileName, FileMode.Create)))
                    {
                        byte[] sizeField = null;

                        // Rewind so the copy starts at byte 0; everything before the segment's
                        // size field is copied verbatim.
                        reader.BaseStream.Seek(0, SeekOrigin.Begin);

                        // copy all the data
                        long bytesToCopy = segmentElement.SizePosition;
                        TransferData(reader, writer, bytesToCopy, _MAXIMUM_DATA_READ_CHUNK_LENGTH);

                        // then copy the segment element and update the size of the segment
                        sizeField = EBMLElement.buildSizeField((uint)(segmentElement.Size - (attachmentsElement.DataPosition + attachmentsElement.Size - attachmentsElement.IdPosition) + attachmentsSection.Length));
                        // New segment size = old size - the old attachments element's full length
                        // (ID through end of data) + the new section's length. Example: size 1000;
                        // old attachments with ID at 200, data at 208 and size 50 (58 bytes); new
                        // section 80 bytes. Result: 1000 - 58 + 80 = 1022.
                        writer.Write(sizeField);

                        // Jump past the old size field to the segment data, so the old size bytes
                        // are not copied.
                        reader.BaseStream.Seek(segmentElement.DataPosition, SeekOrigin.Begin);
                        // copy the seek header
                        bytesToCopy = attachmentsElement.IdPosition - segmentElement.DataPosition;
                        // Copies the segment data up to where the old attachments element begins;
                        // the new section then takes its place.
                        TransferData(reader, writer, bytesToCopy, _MAXIMUM_DATA_READ_CHUNK_LENGTH);

                        // then write out the attachment section
                        writer.Write(attachmentsSection);

                        // then write out the rest of the file
                        reader.BaseStream.Seek(restOfFilePosition, SeekOrigin.Begin);
                        // Tail length: a 5,000,000-byte source whose old attachments end at
                        // 300,000 copies 4,700,000 more bytes.
                        bytesToCopy = reader.BaseStream.Length - restOfFilePosition;
                        TransferData(reader, writer, bytesToCopy, _MAXIMUM_DATA_READ_CHUNK_LENGTH);

                        writer.Close();
                    }

                    // The source reader is closed before the swap, because CopyNewFileToOriginal
                    // deletes and overwrites the source file.
                    reader.Close();

                    // if we were replacing the original file... copy the new file over the original
                    if (replacingOriginal)
                    {
                        try
                        {
                            // Any exception from the swap becomes false instead of escaping.
                            result = CopyNewFileToOriginal(tempFileName, newFileName);
                        }
                        catch { result = false; }
                    }
                    else
                    {
                        result = true;
                    }
                }
            }
            catch (Exception)
            {
                result = false;
            }
            return result;
        }

        /// <summary>
        /// Copies bytesToCopy bytes from the reader's current position to the writer in chunks of
        /// at most maxReadChunkSize, and returns the count copied. The caller must seek the reader
        /// first; a count of 0 or less copies nothing.
        /// </summary>
        private long TransferData(BinaryReader reader, BinaryWriter writer, long bytesToCopy, int maxReadChunkSize)
        {
            long bytesCopied = 0;

            while (bytesToCopy > 0)
            {
                long bytesToRead = bytesToCopy;
                if (bytesToRead > maxReadChunkSize)
                {
                    bytesToRead = maxReadChunkSize;
                }
                // The int cast is within range because bytesToRead was capped at maxReadChunkSize
                // above.
                byte[] byteData = reader.ReadBytes((int)bytesToRead);
                writer.Write(byteData);
                // The count is reduced by the bytes actually returned, which can be fewer than
                // requested.
                bytesToCopy -= byteData.Length;
                bytesCopied += byteData.Length;
            }
            return bytesCopied;
        }

        /// <summary>
        /// Concatenates the built attached-file elements in list order and wraps them in one
        /// attachments element (ID 423732329). An empty list yields an element with no children.
        /// </summary>
        private byte[] BuildAttachmentsSection(List<byte[]> attachedFileContents)
        {
            byte[] attachmentSection = null;
            MemoryStream memoryStream = new MemoryStream();
            BinaryWriter writer = new BinaryWriter(memoryStream);

            for (int dataIndex = 0; dataIndex < attachedFileContents.Count; dataIndex++)
            {
                writer.Write(attachedFileContents[dataIndex]);
            }

            attachmentSection = memoryStream.ToArray();

            return buildElement(423732329, attachmentSection);
        }

        /// <summary>
        /// Finds the segment and then the attachments element, either through its seek entry or
        /// after the end of element 357149030 found through that element's seek entry. It then
        /// finds the first attached file whose name equals attachedFileName, ignoring case. Returns
        /// false when any of these is missing. The ref arguments keep whatever was found before the
        /// failure.
        /// </summary>
        private bool getAttachmentPositions(BinaryReader reader, string attachedFileName, ref EBMLElement segmentElement,
            ref EBMLElement attachmentsElement, ref EBMLElement attachedFileElement)
        {
            segmentElement = get_ChildElementIDandSize(reader, 408125543, 0, reader.BaseStream.Length);
            if (segmentElement == null)
            {
                return false;
            }

            // look in the attachments section for the data
            long segmentElementPos = getSegmentSeekPosition(reader, 423732329);
            // A seek result of -1 or 0 counts as missing and triggers the second route.
            if (segmentElementPos <= 0)
            {
                long segmentElementPos2 = getSegmentSeekPosition(reader, 357149030);
                if (segmentElementPos2 > 0)
                {
                    EBMLElement cuesElement = get_ChildElementIDandSize(reader, 357149030, segmentElementPos2, reader.BaseStream.Length);
                    if (cuesElement != null)
                    {
                        segmentElementPos = cuesElement.DataPosition + cuesElement.Size;
                    }
                }
                if (segmentElementPos <= 0)
                {
                    return false;
                }
            }

            // Searches from the chosen position to the end of the stream, stepping over any other
            // top-level elements on the way.
            attachmentsElement = get_ChildElementIDandSize(reader, 423732329, segmentElementPos,
                reader.BaseStream.Length);

            if (attachmentsElement == null)
            {
                return false;
            }

            bool foundIt = false;
            long startPosition = attachmentsElement.DataPosition;
            long endPosition = attachmentsElement.DataPosition + attachmentsElement.Size;

            while (!foundIt)
            {
                attachedFileElement = get_ChildElementIDandSize(reader, 24999, startPosition, endPosition);
                // Running out of attached files without a name match returns false.
                if (attachedFileElement == null)
                {
                    return false;
                }

                // get the filename
                EBMLElement fileNameElement = get_ChildElement(reader, 18030, attachedFileElement.DataPosition,
                    attachedFileElement.DataPosition + attachedFileElement.Size);

                if (fileNameElement != null)
                {
                    // Names are compared in full, ignoring case, after UTF-8 decoding.
                    if (string.Compare(_encoding.GetString(fileNameElement.Data), attachedFileName, true) == 0)
                    {
                        return true;
                    }
                    else
                    {
                        startPosition = attachedFileElement.DataPosition + attachedFileElement.Size;
                    }
                }
                else
                {
                    // Attached files without a name child are skipped.
                    startPosition = attachedFileElement.DataPosition + attachedFileElement.Size;
                }
            }
            return false;
        }

        /// <summary>
        /// Replaces originalFileName with newFileName's content. The original is copied to a
        /// "_save" backup beside it (for example "run.mkv" is saved as "run_save.mkv"), deleted,
        /// and replaced by a copy of the new file; then the backup and the new file are deleted. On
        /// an exception, the backup, if it still exists, is copied back over the original and false
        /// is returned.
        /// </summary>
        private bool CopyNewFileToOriginal(string newFileName, string originalFileName)
        {
            bool copyWorked = false;
            string tempOriginalFileName = Path.GetDirectoryName(originalFileName) + "\\"
                + Path.GetFileNameWithoutExtension(originalFileName) + "_save" + Path.GetExtension(originalFileName);

            try
            {
                // copy the original file to a backup
                File.Copy(originalFileName, tempOriginalFileName, true);
                // delete the original
                File.Delete(originalFileName);
                // copy the new file to the original filename
                File.Copy(newFileName, originalFileName);
                // delete the backup
                File.Delete(tempOriginalFileName);
                // The temp file is removed only on success; after a failure it stays on disk.
                File.Delete(newFileName);
                copyWorked = true;
            }
            catch (Exception)
            {
                if (File.Exists(tempOriginalFileName))    // handle the case where the original file had to be moved to a temp file...
                                                          // put it back.
                {
                    File.Copy(tempOriginalFileName, originalFileName, true);
                }
            }
            return copyWorked;
        }

        /// <summary>
        /// Builds one attached-file element (ID 24999) holding, in order, the file name, MIME type,
        /// file data, a unique ID and the description, with strings encoded as UTF-8. The unique ID
        /// is the 16 bytes of a fresh random GUID, so saving the same file twice gives different
        /// IDs.
        /// </summary>
        public byte[] buildAttachedFile(string attachedFileName, string mimeType, string description, byte[] attachmentData)
        {
            int offset = 0;
            byte[] returnBytes = null;

            byte[] filenameElement = buildElement(18030, attachedFileName);
            int fileNameElementLength = filenameElement.Length;

            byte[] mimeTypeElement = buildElement(18016, mimeType);
            int mimeTypeElementLength = mimeTypeElement.Length;

            byte[] fileDataElement = buildElement(18012, attachmentData);
            int fileDataElementLength = fileDataElement.Length;

            Guid fileIDGuid = Guid.NewGuid();
            returnBytes = fileIDGuid.ToByteArray();
            byte[] fileIDElement = buildElement(18094, returnBytes);
            int fileIDElementLength = fileIDElement.Length;

            byte[] fileDescriptionElement = buildElement(18046, description);
            int fileDescriptionElementLength = fileDescriptionElement.Length;

            // offset is still 0 here, so the array is exactly the sum of the five element lengths.
            returnBytes = new byte[offset + fileNameElementLength + mimeTypeElementLength + fileDataElementLength
                + fileIDElementLength + fileDescriptionElementLength];

            Buffer.BlockCopy(filenameElement, 0, returnBytes, offset, fileNameElementLength);
            offset += fileNameElementLength;
            Buffer.BlockCopy(mimeTypeElement, 0, returnBytes, offset, mimeTypeElementLength);
            offset += mimeTypeElementLength;
            Buffer.BlockCopy(fileDataElement, 0, returnBytes, offset, fileDataElementLength);
            offset += fileDataElementLength;
            Buffer.BlockCopy(fileIDElement, 0, returnBytes, offset, fileIDElementLength);
            offset += fileIDElementLength;
            Buffer.BlockCopy(fileDescriptionElement, 0, returnBytes, offset, fileDescriptionElementLength);


            // The five children are wrapped in one attached-file element, ready to be concatenated
            // by BuildAttachmentsSection.
            return buildElement(24999, returnBytes);
        }
        #endregion

        #region General Read Help Methods

        /// <summary>
        /// Returns the absolute stream position stored in the seek entry whose seek ID equals
        /// searchID. Returns -1 when the segment, the seek head (ID 290298740), a matching seek
        /// entry (ID 19899) or that entry's ID or position child is missing.
        /// </summary>
        private long getSegmentSeekPosition(BinaryReader reader, long searchID)
        {
            long seekPosition = -1;

            // Do NOT specify the (unmodifiable) upper bound of the segment element, because may need to write after it
            EBMLElement segmentElement = get_ChildElementIDandSize(reader, 408125543, 0, reader.BaseStream.Length);
            if (segmentElement == null)
            {
                return -1;
            }

            EBMLElement seekHeadElement = get_ChildElementIDandSize(reader, 290298740, segmentElement.DataPosition,
                segmentElement.DataPosition + segmentElement.Size);
            if (seekHeadElement == null)
            {
                return -1;
            }

            bool foundIt = false;
            long startPosition = seekHeadElement.DataPosition;
            long endPosition = seekHeadElement.DataPosition + seekHeadElement.Size;

            while (!foundIt)
            {
                EBMLElement seekElement = get_ChildElementIDandSize(reader, 19899, startPosition, endPosition);
                if (seekElement == null)
                {
                    return -1;
                }

                EBMLElement seekIDElement = get_ChildElement(reader, 21419, seekElement.DataPosition,
                    seekElement.DataPosition + seekElement.Size);
                // An entry without an ID child ends the search with -1 rather than moving on to
                // the next entry.
                if (seekIDElement == null)
                {
                    return -1;
                }

                // Seek ID bytes are combined big-endian and compared numerically with searchID, so
                // {0x53, 0xAB} compares as 21419.
                long seek = 0;
                for (int i = 0; i < seekIDElement.Data.Length; i++)
                {
                    seek = (seek << 8) + seekIDElement.Data[i];
                }

                if (seek == searchID)
                {
                    EBMLElement seekPositionElement = get_ChildElement(reader, 21420, seekElement.DataPosition,
                        seekElement.DataPosition + seekElement.Size);
                    if (seekPositionElement == null)
                    {
                        return -1;
                    }

                    seekPosition = 0;
                    for (int i = 0; i < seekPositionElement.Data.Length; i++)
                    {
                        seekPosition = (seekPosition << 8) + seekPositionElement.Data[i];
                    }
                    // Stored positions are relative to the segment data, so the segment's
                    // DataPosition is added: a stored 4096 with segment data at 52 gives 4148.
                    seekPosition += segmentElement.DataPosition;
                    foundIt = true;
                }
                else
                {
                    // Non-matching entries are stepped over; running out of entries returns -1
                    // from the null check above.
                    startPosition = seekElement.DataPosition + seekElement.Size;
                }
            }

            return seekPosition;
        }

        /// <summary>
        /// Gets next child element starting at or after the specified position, with an element end position less than or equal to the
        /// specified maximum upper bound.
        /// </summary>
        /// <param name="reader"></param>
        /// <param name="startPosition"></param>
        /// <param name="endPosition"></param>
        /// <returns></returns>
        private EBMLElement get_NextElementIDandSize(BinaryReader reader, long startPosition, long endPosition)
        {
            // Returns null when the range is empty, when the start is at or past the stream end,
            // or when the header read gives ID 0 or size 0. Only the ID and size are read, so
            // callers read the data themselves when needed.
            if (startPosition >= endPosition || startPosition >= reader.BaseStream.Length)
            {
                return null;
            }
            reader.BaseStream.Seek(startPosition, SeekOrigin.Begin);

            EBMLElement element = new EBMLElement();

            element.ReadElementIDandSize(ref reader);
            if (element.ID == 0 || element.Size == 0)
            {
                return null;
            }

            return element;
        }

        /// <summary>
        /// Returns (after reading the contents) the child element with the specified ID if found between the specified locations,
        /// otherwise returns null.
        /// </summary>
        /// <param name="reader"></param>
        /// <param name="searchID"></param>
        /// <param name="startPosition"></param>
        /// <param name="endPosition"></param>
        /// <returns></returns>
        private EBMLElement get_ChildElement(BinaryReader reader, long searchID, long startPosition, long endPosition)
        {
            // Scans siblings one after another. At each start it reads the header; if the ID does
            // not match, it jumps to the end of that element's data. An ID or size of 0 stops the
            // scan with null, so a zero-length element hides any later siblings.
            while (true)
            {
                if (startPosition >= endPosition || startPosition >= reader.BaseStream.Length)
                {
                    return null;
                }
                reader.BaseStream.Seek(startPosition, SeekOrigin.Begin);

                EBMLElement element = new EBMLElement();
                element.ReadElementIDandSize(ref reader);
                if (element.ID == 0 || element.Size == 0)
                {
                    return null;
                }

                if (element.ID == searchID)
                {
                    // A negative size, or one larger than what remains of the stream, returns
                    // null; the data of a matching element is read only after this check.
                    if (element.Size < 0 || element.Size > reader.BaseStream.Length - element.DataPosition)
                    {
                        return null;
                    }
                    element.ReadElementData(reader, element.Size);
                    return element;
                }

                startPosition = element.DataPosition + element.Size;
            }
        }

        /// <summary>
        /// Same sibling scan as get_ChildElement, but it returns only the header (ID, size and
        /// positions) without reading data. This suits large container elements, which callers
        /// descend into through DataPosition and Size.
        /// </summary>
        private EBMLElement get_ChildElementIDandSize(BinaryReader reader, long searchID, long startPosition, long endPosition)
        {
            while (true)
            {
                if (startPosition >= endPosition || startPosition >= reader.BaseStream.Length)
                {
                    return null;
                }
                reader.BaseStream.Seek(startPosition, SeekOrigin.Begin);


                EBMLElement element = new EBMLElement();
                element.ReadElementIDandSize(ref reader);
                if (element.ID == 0 || element.Size == 0)
                {
                    return null;
                }

                if (element.ID == searchID)
                {
                    return element;
                }

                // Jump over the non-matching element's data to the next sibling header.
                startPosition = element.DataPosition + element.Size;
            }
        }
        #endregion

        #region Build/Stream Element Methods

        /// <summary>
        /// Encodes the string as UTF-8 and wraps it in an element with the given ID; an empty
        /// string gives an element with no data bytes.
        /// </summary>
        private byte[] buildElement(int intID, string strData)
        {
            byte[] data = _encoding.GetBytes(strData);
            return buildElement(intID, data);
        }

        /// <summary>
        /// Lays out an element as the ID bytes, then the size field from EBMLElement.buildSizeField
        /// for data.Length, then the data itself.
        /// </summary>
        private byte[] buildElement(int intID, byte[] data)
        {
            byte[] returnBytes = null;
            byte[] strIDBytes = getIDAsBytes(intID);
            byte[] sizeFieldBytes = EBMLElement.buildSizeField(data.Length);
            returnBytes = new byte[strIDBytes.Length + sizeFieldBytes.Length + data.Length];

            Buffer.BlockCopy(strIDBytes, 0, returnBytes, 0, strIDBytes.Length);
            Buffer.BlockCopy(sizeFieldBytes, 0, returnBytes, strIDBytes.Length, sizeFieldBytes.Length);
            Buffer.BlockCopy(data, 0, returnBytes, strIDBytes.Length + sizeFieldBytes.Length, data.Length);

            return returnBytes;
        }

        /// <summary>
        /// Writes the ID's significant bytes big-endian, counting up from the low byte until a
        /// higher part is all zero. For 24999 this gives 2 bytes {97, 167}: 24999 = 97*256 + 167,
        /// and 24999 &gt;&gt; 16 is 0. An ID of 0 gives an empty array.
        /// </summary>
        private byte[] getIDAsBytes(int intID)
        {
            int iIDSize = 0;
            for (int b = 0; b < 4; b++)
            {
                if (intID >> (b * 8) == 0)
                {
                    break;
                }
                iIDSize++;
            }
            byte[] returnValue = new byte[iIDSize];

            for (int id = 0; id < iIDSize; id++)
            {
                // Byte id counted from the low end is stored at index iIDSize - id - 1, so the
                // highest byte comes first.
                byte chunk = (byte)((intID >> (id * 8)) & 0xff);
                returnValue[iIDSize - id - 1] = chunk;
            }
            return returnValue;
        }

        /// <summary>
        /// Copies the first size bytes of the array into a new MemoryStream, rewinds it to 0 and
        /// wraps it in a reader. A size larger than bytes.Length throws, and the caller must
        /// dispose the reader.
        /// </summary>
        protected BinaryReader getBinaryReader(byte[] bytes, long size)
        {
            MemoryStream memStream = new MemoryStream();
            memStream.Write(bytes, 0, (int)size);
            memStream.Seek(0, SeekOrigin.Begin);

            return new BinaryReader(memStream);
        }

        /// <summary>
        /// Opens the file read-only with FileShare.Read, so other readers can open it but a writer
        /// cannot while this reader is open. Failures are logged and rethrown as a plain Exception
        /// with the message text. The caller must dispose the returned reader.
        /// </summary>
        protected BinaryReader openFile(string fileName)
        {
            try
            {
                return new BinaryReader(File.Open(fileName, FileMode.Open, FileAccess.Read, FileShare.Read));
            }
            catch (Exception e)
            {
                Logger.writeMessage("Exception occurred in method MatroskaParser.openFile: " + e.Message);
                throw new Exception("Exception occurred in method MatroskaParser.openFile: " + e.Message);
            }
        }
        #endregion
    }
}
