/*
 * Reads, checks and rewrites the version trailer at the end of a firmware image file, and can also
 * take a version from a server XML file. The trailer is a marshalled stamp (revision, marker bytes
 * 'R','o','m', zero delimiter), then a 255-byte ASCII note, then a 20-byte hash of everything
 * before the stamp. Reading runs chained steps, each opening the file itself and running only if
 * the previous one succeeded. Setting a version drops the old trailer when the file was parsed or
 * recognized, then appends stamp, note and hash in that order. Static helpers run the same hash
 * check on byte arrays in memory.
 */
using System;
using System.IO;
using System.Runtime.InteropServices;
using System.Security.Cryptography;
using System.Xml;

namespace Selmetra.Thermography.SmartView.GeminiPlugIn
{
	public class FirmwareInformation
	{
		/// <summary>
		/// Named values for the readSections argument of the two-argument constructor.
		/// </summary>
		public const bool	EXPECT_SECTIONS			= true;
		public const bool	EXPECT_WITHOUT_SECTIONS = false;

		/// <summary>
		/// Leading header parsed when sections are expected: two little-endian UInt32 values, the
		/// entry point and then the section count.
		/// </summary>
		private struct FileHeader
		{
			public uint entryPoint;
			public uint numberOfSections;
		};

		/// <summary>
		/// One section as stored: load address, byte length, then that many data bytes.
		/// </summary>
		private struct FileSection
		{
			public uint loadAddress;
			public uint byteLength;
			public byte[] data;
		};

		/// <summary>
		/// Converted to and from bytes with Marshal, so its length in the file is Marshal.SizeOf of
		/// this struct, called S below. Every trailer offset uses S.
		/// </summary>
		private struct RomulusFirmwareFileStamp
		{
			public FirmwareRevUInt16 revision;
			public byte magicByte1;
			public byte magicByte2;
			public byte magicByte3;
			public byte delimiter;
		};

		/// <summary>
		/// Revision 0.0.81, returned by LastKnowVersion and held by the parameterless constructor.
		/// </summary>
		private const ushort LAST_KNOWN_MAJOR	= 0;
		private const ushort LAST_KNOWN_MIDDLE	= 0;
		private const ushort LAST_KNOWN_MINOR	= 81;

		private const int MAX_SECTIONS					= 25;
		/// <summary>
		/// Sections in file order. Only the first fileHeader.numberOfSections entries are filled
		/// and written back.
		/// </summary>
		private FileSection[] fileSection				= new FileSection[MAX_SECTIONS];
		private const int NotesSizeinBytes				= 255;

		/// <summary>
		/// The last 20 bytes of the file, compared by CompareCheckSum and formatted by the CheckSum
		/// property.
		/// </summary>
		private byte[] ReadHash;
		/// <summary>
		/// Always NotesSizeinBytes long. It is written verbatim as the note block of the trailer.
		/// </summary>
		private byte[] note;
		private string pathToFirmwareFile;
		private bool recognized;
		private bool checkSumOk;
		private bool headerSectionsRead;
		private bool readFailure;
		private string lastError = "";

		private FileHeader fileHeader;
		private RomulusFirmwareFileStamp fileStamp;

		/// <summary>
		/// Takes the revision and release notes from the server XML at serverVersionFile. No local
		/// firmware file is read.
		/// </summary>
		public FirmwareInformation(System.Uri pathToFirmwareFile, out string serverReleaseNotes, string serverVersionFile)
		{
			init();
			recognized = true;
			GetVersionFromServer(serverVersionFile, out serverReleaseNotes);
		}


		public FirmwareInformation(string pathToFirmwareFile)
		{
			init();
			if (pathToFirmwareFile == null || pathToFirmwareFile.Length == 0)
				throw (new System.Exception("A path to the FirmwareInformation constructor was not specified."));
			this.pathToFirmwareFile = pathToFirmwareFile;
			
			// A missing file leaves readFailure set and LastError filled, and no read is
			// attempted.
			if (CheckFile(pathToFirmwareFile))
			{
				ReadWithSections();
			}

		}


		public FirmwareInformation(string pathToFirmwareFile, bool readSections)
		{
			init();
			if (pathToFirmwareFile == null || pathToFirmwareFile.Length == 0)
				throw (new System.Exception("A path to the FirmwareInformation constructor was not specified."));
			this.pathToFirmwareFile = pathToFirmwareFile;
			
			if (CheckFile(pathToFirmwareFile))
			{
				if (readSections)
					ReadWithSections();
				else
					ReadWithoutSections();
			}
		}

		private bool CheckFile(string pathToFirmwareFile)
		{
			readFailure = false;
			if (!System.IO.File.Exists(pathToFirmwareFile))
			{
				readFailure = true;
				lastError = "The firmware file '" + pathToFirmwareFile + "' does not exist or could not be accessed.";
			}
			return !readFailure;
		}

		/// <summary>
		/// Checks an image already in memory. The last 20 bytes are the expected hash, and the hash
		/// of the bytes before the stamp and note must match them.
		/// </summary>
		public static bool CheckFileSignature(byte[] data)
		{
			bool ok = false;
			byte[] hash;

			if ( ReadCheckSum(data, out hash))
				ok = CompareCheckSum(data, hash);

			return ok;
		}

		private void ReadWithSections()
		{
			try
			{				
				// Each step runs only if the previous one returned true, so checkSumOk is set only
				// when every step passes. An exception from any step is kept in LastError and
				// checkSumOk stays false.
				if (ReadHeaderAndSections() && 
					ReadStamp() &&
					compareStamp() && 
					readNote() &&
					ReadCheckSum() &&
					CompareCheckSum()
				   )
				{
					checkSumOk = true;
				}
			}
			catch (System.Exception e)
			{
				lastError = e.Message;
			}
		}


		private void ReadWithoutSections()
		{
			try
			{
				// Same chain as ReadWithSections minus the header and section parse.
				// headerSectionsRead therefore stays false, and a later Version set takes the
				// truncating path.
				if (ReadStamp() &&
					compareStamp() && 
					readNote() &&
					ReadCheckSum() &&
					CompareCheckSum()
					)
				{
					checkSumOk = true;
				}
			}
			catch (System.Exception e)
			{
				lastError = e.Message;
			}
		}

		/// <summary>
		/// Constructor to hold last known firmware version in memory for use when comparing internal firmware 
		/// version with another firmware file version.
		/// </summary>
		public FirmwareInformation()
		{
			init();
			recognized = true;
			fileStamp.revision = new FirmwareRevUInt16(LAST_KNOWN_MAJOR, LAST_KNOWN_MIDDLE, LAST_KNOWN_MINOR);
		}

		public static FirmwareRevUInt16 LastKnowVersion()
		{
			return new FirmwareRevUInt16(LAST_KNOWN_MAJOR, LAST_KNOWN_MIDDLE, LAST_KNOWN_MINOR);
		}

		public bool ReadFailure
		{
			get { return readFailure; }
		}


		public string LastError
		{
			get { return lastError; }
		}



		public bool Recognized
		{
			get { return recognized; }
		}

		public bool CheckSumOk
		{
			get { return checkSumOk; }
		}

		public bool HeaderSectionsRead
		{
			get { return headerSectionsRead; }
		}    

		public string PathAndFilename
		{
			get { return pathToFirmwareFile; }
		}

		public string UniqueID
		{
			get
			{
				// Each marker byte is cast straight to a char, so a recognized stamp yields "Rom".
				char id1 = (char)fileStamp.magicByte1;
				char id2 = (char)fileStamp.magicByte2;
				char id3 = (char)fileStamp.magicByte3;
				return "" + id1 + id2 + id3;
			}
		}

		public string Note
		{
			get
			{ 
				// Returns all 255 bytes as ASCII, with any trailing zero bytes kept as '\0'
				// characters.
				return System.Text.Encoding.ASCII.GetString(note);
			}

			set
			{
				// The note is rebuilt at 255 bytes: characters past 255 are dropped and shorter
				// values are zero-padded. For example, "v1" gives 'v', '1' and then 253 zero
				// bytes.
				byte[] strData = new byte[NotesSizeinBytes];
				note = new byte[NotesSizeinBytes];
				strData = new System.Text.ASCIIEncoding().GetBytes(value);
				for (int i = 0; i < strData.Length && i < NotesSizeinBytes; i++)
					note[i] = strData[i];
				}
		}


		public FirmwareRevUInt16 Version
		{
			get { return fileStamp.revision; }
			set
			{
				// Order matters here. With the sections in memory, the whole file is rewritten
				// from them, which drops the old trailer. Otherwise a recognized file is truncated
				// by the trailer length. Stamp and note must be appended before the checksum,
				// because AppendCheckSum hashes the file minus the stamp and note lengths.
				fileStamp.revision = value;
				if (headerSectionsRead)
					WriteFile();
				else if (Recognized)
					WriteFileNoStampInfo();
				AppendStamp(pathToFirmwareFile, fileStamp);
				AppendNote(pathToFirmwareFile);
				AppendCheckSum(pathToFirmwareFile);
			}
		}


		public FirmwareRevUInt16 VersionOther
		{
			get { return fileStamp.revision; }

			set 
			{ 
				// Unlike Version, the trailer is only truncated here, never rebuilt from sections,
				// and the truncation happens before the revision changes. An unrecognized file
				// gets the new trailer appended without anything being removed.
				if (Recognized)
					WriteFileNoStampInfo();
			
				fileStamp.revision = value;
				AppendStamp(pathToFirmwareFile, fileStamp);
				AppendNote(pathToFirmwareFile);
				AppendCheckSum(pathToFirmwareFile);
			}
		}

		public string CheckSum
		{
			get
			{
				// Decimal bytes joined with commas; for example, a hash starting 0x0A, 0xFF gives
				// "10,255,...". Empty when no hash has been read.
				string returnVal = "";
				if (ReadHash == null)
					return returnVal;

				foreach(byte b in ReadHash)
				{
					if (returnVal.Length > 0)
						returnVal += ",";
					returnVal += b.ToString();
				}

				return returnVal;
			}
		}

		public ushort Major
		{
			get { return (ushort)fileStamp.revision.Major; }
		}

		public ushort Middle
		{
			get { return (ushort)fileStamp.revision.Middle; }
		}

		public ushort Minor
		{
			get { return (ushort)fileStamp.revision.Minor; }
		}

		public void SetVersion(ushort major, ushort middle, ushort minor)
		{
			Version = new FirmwareRevUInt16(major, middle, minor);
		}

		public void SetVersionOther(ushort major, ushort middle, ushort minor)
		{
			VersionOther = new FirmwareRevUInt16(major, middle, minor);
		}

		public void GetVersion(ref ushort major, ref ushort middle, ref ushort minor)
		{
			major = (ushort)fileStamp.revision.Major;
			middle = (ushort)fileStamp.revision.Middle;
			minor = (ushort)fileStamp.revision.Minor;
		}

		/// <summary>
		/// The reader moves forward only, so the XML must hold Product, Version, major, middle and
		/// minor in exactly that order, followed by ReleaseNotes. Each number is parsed as Int16
		/// and then cast to ushort.
		/// </summary>
		public void GetVersionFromServer(string address, out string serverReleaseNotes)
		{
			XmlTextReader XMLreader = new XmlTextReader(address);
			XMLreader.WhitespaceHandling = WhitespaceHandling.Significant;
			XMLreader.DtdProcessing = DtdProcessing.Ignore;
			XMLreader.MoveToContent();
			XMLreader.ReadStartElement("Product");
			XMLreader.ReadStartElement("Version");
			short major = Int16.Parse(XMLreader.ReadElementString("major"));
			short middle = Int16.Parse(XMLreader.ReadElementString("middle"));
			short minor = Int16.Parse(XMLreader.ReadElementString("minor"));
			try
			{
				// A failure here does not propagate. LastError and a fallback message are set, and
				// the version parsed above is still stored.
				serverReleaseNotes = XMLreader.ReadElementString("ReleaseNotes");
			}
			catch (Exception e)
			{
				lastError = e.Message;
				serverReleaseNotes = "The release notes could not be read (" + e.Message + ")." +
					"  This is probably because there is an invalid or unrecognized character.  Please contact the firmware release team.";
			}
			finally
			{
				XMLreader.Close();
			}


			fileStamp.revision = new FirmwareRevUInt16((ushort)major, (ushort)middle, (ushort)minor);

		}

		/// <summary>
		/// Resets the status flags, sets the stamp to 'Rom' with revision 0.0.0, and clears the
		/// note to 255 zero bytes. Every constructor calls this first.
		/// </summary>
		private void init()
		{
			recognized = false;
			checkSumOk = false;

			initStamp();
			initNote();
		}

		/// <summary>
		/// Delegates to the revision's CompareTo, so the sign follows that method's ordering of
		/// this version against the other one.
		/// </summary>
		public int GetVersionDifference(FirmwareInformation other)
		{
			return fileStamp.revision.CompareTo(other.fileStamp.revision);
		}

		private void initStamp()
		{
			fileStamp.magicByte1 = (byte) 'R';
			fileStamp.magicByte2 = (byte) 'o';
			fileStamp.magicByte3 = (byte) 'm';
			fileStamp.delimiter = 0x00;
			fileStamp.revision = new FirmwareRevUInt16(0, 0, 0);
		}

		private void initNote()
		{
			note = new byte[NotesSizeinBytes];
		}

		/// <summary>
		/// On a marker mismatch the whole stamp, including the revision just read, is reset to
		/// defaults. Version then reads 0.0.0 and the read chain stops here.
		/// </summary>
		private bool compareStamp()
		{
			recognized = false;

			if (fileStamp.magicByte1 != (byte) 'R' ||
				fileStamp.magicByte2 != (byte) 'o' ||
				fileStamp.magicByte3 != (byte) 'm')
				initStamp();
			else
				recognized = true;
			
			return recognized;
		}

		// Get the header and sections of the Firmware file.
		private bool ReadHeaderAndSections()
		{
			headerSectionsRead = false;

			System.IO.BinaryReader readFirmwareFile = new System.IO.BinaryReader(System.IO.File.Open(pathToFirmwareFile, System.IO.FileMode.Open, System.IO.FileAccess.Read));
			
			try 
			{
				fileHeader.entryPoint		= readFirmwareFile.ReadUInt32();
				fileHeader.numberOfSections = readFirmwareFile.ReadUInt32();

				// Checked before the loop so that the fixed 25-entry array cannot be overrun.
				if (fileHeader.numberOfSections > MAX_SECTIONS)
					throw (new System.Exception("The firmware file '" + pathToFirmwareFile + "' has more sections than supported."));

				for (int i = 0; i < fileHeader.numberOfSections; i++)
				{
					fileSection[i].loadAddress	= readFirmwareFile.ReadUInt32();
					fileSection[i].byteLength	= readFirmwareFile.ReadUInt32();

					// Rejects a length larger than the bytes left, so a corrupt header cannot
					// cause a huge allocation.
					long remaining = readFirmwareFile.BaseStream.Length - readFirmwareFile.BaseStream.Position;
					if (fileSection[i].byteLength > remaining)
						throw (new System.Exception("The firmware file '" + pathToFirmwareFile + "' has a section length that exceeds the file size."));
				
					fileSection[i].data = new byte[fileSection[i].byteLength];
					readFirmwareFile.Read(fileSection[i].data, 0, (int)fileSection[i].byteLength);
				}

				headerSectionsRead = true;
			}
			finally
			{
				readFirmwareFile.Close();
			}
			return headerSectionsRead;
		}

		private bool WriteFile()
		{
			bool written = false;
			
			// Truncate empties the existing file, which must already exist. Header and sections
			// are then written back with no trailer, ready for the appends that follow.
			System.IO.BinaryWriter writeFirmwareFile = new System.IO.BinaryWriter(System.IO.File.Open(pathToFirmwareFile, System.IO.FileMode.Truncate));
			
			try 
			{
				writeFirmwareFile.Write(fileHeader.entryPoint);
				writeFirmwareFile.Write(fileHeader.numberOfSections);

				for (int i = 0; i < fileHeader.numberOfSections; i++)
				{
					writeFirmwareFile.Write(fileSection[i].loadAddress);
					writeFirmwareFile.Write(fileSection[i].byteLength);					
					writeFirmwareFile.Write(fileSection[i].data);
				}

				written = true;
			}
			finally
			{
				writeFirmwareFile.Close();
			}
			return written;
		}

		private bool WriteFileNoStampInfo()
		{
			bool notTruncated = false;
			try
			{
				using (FileStream fs = new FileStream(pathToFirmwareFile, FileMode.Open, FileAccess.ReadWrite,FileShare.ReadWrite)) {
					long newLength = fs.Length;
												   
					// The trailer is S stamp bytes plus 20 hash bytes plus 255 note bytes. For
					// example, a file of N bytes becomes N - S - 275 bytes long.
					newLength -= Marshal.SizeOf(fileStamp) + 20 + NotesSizeinBytes;

					fs.SetLength(newLength);
					notTruncated = true;
				}
			}
			catch (Exception e)
			{
				lastError = e.Message;
			}

			return notTruncated;
		}

		private void ByteArrayToStamp(byte[] bytearray, ref RomulusFirmwareFileStamp obj)
		{
			// Copies the first S bytes into unmanaged memory, marshals them back as the struct,
			// then frees the buffer.
			int len = Marshal.SizeOf(obj);
			IntPtr i = Marshal.AllocHGlobal(len);
			Marshal.Copy(bytearray,0,i,len);
			obj = (RomulusFirmwareFileStamp)Marshal.PtrToStructure(i, obj.GetType());
			Marshal.FreeHGlobal(i);
		}
		 
		private bool ReadStamp()
		{
			bool read				= false;

			System.IO.BinaryReader readFirmwareFile = new System.IO.BinaryReader(System.IO.File.Open(pathToFirmwareFile, System.IO.FileMode.Open, System.IO.FileAccess.Read, System.IO.FileShare.Read));
			try 
			{
				long sizeOfStamp = Marshal.SizeOf(fileStamp);
				// The stamp starts S + 275 bytes before the end of the file.
				readFirmwareFile.BaseStream.Seek(-(sizeOfStamp + 20 + NotesSizeinBytes), SeekOrigin.End);
				byte[] stampRaw = new byte[sizeOfStamp];
				for (int i = 0; i < sizeOfStamp; i++)
					stampRaw[i] = readFirmwareFile.ReadByte();

				ByteArrayToStamp(stampRaw, ref fileStamp);
				read = true;
			}
			finally
			{
				readFirmwareFile.Close();
			}
			return read;
		}

		private bool readNote()
		{
			bool read				= false;

			System.IO.BinaryReader readFirmwareFile = new System.IO.BinaryReader(System.IO.File.Open(pathToFirmwareFile, System.IO.FileMode.Open, System.IO.FileAccess.Read, System.IO.FileShare.Read));
			try 
			{
				// The note starts 275 bytes from the end: 255 note bytes followed by the 20-byte
				// hash.
				readFirmwareFile.BaseStream.Seek(-(20 + NotesSizeinBytes), SeekOrigin.End);
				for (int i = 0; i < NotesSizeinBytes; i++)
					note[i] = readFirmwareFile.ReadByte();

				read = true;
			}
			finally
			{
				readFirmwareFile.Close();
			}
			return read;
		}

		private byte[] StructureToByteArray(object obj)
		{
			int len = Marshal.SizeOf(obj);

			byte[] arr = new byte[len];

			IntPtr ptr = Marshal.AllocHGlobal(len);

			Marshal.StructureToPtr(obj, ptr, true);

			Marshal.Copy(ptr, arr, 0, len);

			Marshal.FreeHGlobal(ptr);

			return arr;
		}

		private static byte[] ComputeCheckSum_SHA1(byte[] data)
		{
			return (new Selmetra.Thermography.IRAccess.Utilities.SHA1().ProcessMessageForBytes(data));
		}

		private static byte[] ComputeCheckSum_SHA256(byte[] data)
		{
			return (new System.Security.Cryptography.SHA256Managed()).ComputeHash(data);
		}

		private byte[] ReadFile(bool subtractStampLength, bool subtractNoteLength, bool subtractCheckSumLength)
		{
			byte[] raw = null;
			System.IO.FileInfo fileInfo = new System.IO.FileInfo(pathToFirmwareFile);
			long length = fileInfo.Length;

			System.IO.BinaryReader readFirmwareFile = new System.IO.BinaryReader(System.IO.File.Open(pathToFirmwareFile, System.IO.FileMode.Open, System.IO.FileAccess.Read, System.IO.FileShare.Read));
			try 
			{
				raw = ReadFile((int)length, readFirmwareFile, subtractStampLength, subtractNoteLength, subtractCheckSumLength);
			}
			finally
			{
				readFirmwareFile.Close();
			}
			return raw;
		}

		/// <summary>
		/// Reads from the reader's current position. The count is dataLength minus each trailer
		/// part that is selected; with all three subtracted, N bytes leave N - S - 275. Returns
		/// null when no reader is given.
		/// </summary>
		private static byte[] ReadFile(int dataLength, BinaryReader br, bool subtractStampLength, bool subtractNoteLength, bool subtractCheckSumLength)
		{
			byte[] raw = null;
			int dataLen = dataLength;
			if (subtractCheckSumLength)
				dataLen -= 20;
			if (subtractStampLength)
				dataLen   -= Marshal.SizeOf(new RomulusFirmwareFileStamp());
			if (subtractNoteLength)
				dataLen   -= NotesSizeinBytes;
			if (br != null)
			{
				raw = new byte[dataLen];
				raw = br.ReadBytes(dataLen);
			}
			return raw;
		}
		
		private void AppendStamp(string filename, RomulusFirmwareFileStamp fileStamp)
		{
			using(Stream stream = new FileStream(filename, FileMode.Append, FileAccess.Write,FileShare.None))
			{
				using( BinaryWriter binaryWriter = new BinaryWriter(stream))
				{
					try
					{
						byte[] bArr = StructureToByteArray(fileStamp);
						binaryWriter.Write(bArr);
					}
					finally
					{
						binaryWriter.Close();
					}
				}
			}
		}

		private void AppendCheckSum(string filename)
		{
			// Runs after the stamp and note are appended but before the hash is. Subtracting the
			// stamp and note lengths therefore hashes exactly the bytes before the stamp.
			byte[] checkSum = ComputeCheckSum_SHA1(ReadFile(true, true, false));
			using(Stream stream = new FileStream(filename, FileMode.Append, FileAccess.Write,FileShare.None))
			{
				using( BinaryWriter binaryWriter = new BinaryWriter(stream))
				{
					try
					{
						binaryWriter.Write(checkSum);
					}
					finally
					{
						binaryWriter.Close();
					}
				}
			}
		}

		private void AppendNote(string filename)
		{
			using(Stream stream = new FileStream(filename, FileMode.Append, FileAccess.Write,FileShare.None))
			{
				using( BinaryWriter binaryWriter = new BinaryWriter(stream))
				{
					try
					{
						binaryWriter.Write(note);
					}
					finally
					{
						binaryWriter.Close();
					}
				}
			}
		}

		/// <summary>
		/// Stores the last 20 bytes in ReadHash for CompareCheckSum and the CheckSum property.
		/// </summary>
		private bool ReadCheckSum()
		{
			bool read				= false;

			System.IO.BinaryReader readFirmwareFile = new System.IO.BinaryReader(System.IO.File.Open(pathToFirmwareFile, System.IO.FileMode.Open, System.IO.FileAccess.Read, System.IO.FileShare.Read));
			try 
			{
				read = ReadCheckSumHash(readFirmwareFile, out ReadHash);
			}
			finally
			{
				readFirmwareFile.Close();
			}
			return read;
		}

		private static bool ReadCheckSum(byte[] dataBytes, out byte[] readHash)
		{
			bool read = false;

			System.IO.BinaryReader readFirmwareFile = new System.IO.BinaryReader(new MemoryStream(dataBytes));
			try 
			{
				read = ReadCheckSumHash(readFirmwareFile, out readHash);
			}
			finally
			{
				readFirmwareFile.Close();
			}
			return read;
		}

		private static bool ReadCheckSumHash(BinaryReader br, out byte[] hashVariable)
		{
			// Always reports success. A stream shorter than 20 bytes makes the seek throw instead
			// of returning false.
			hashVariable = new byte[20];
			br.BaseStream.Seek(-20, SeekOrigin.End);
			for (int i = 0; i < 20; i++)
				hashVariable[i] = br.ReadByte();
			
			return true;
		}

		private bool CompareCheckSum()
		{
			// All three trailer parts are subtracted because the hash is already on disk. This
			// gives the same byte range that AppendCheckSum hashed.
			byte[] calcHash = ComputeCheckSum_SHA1(ReadFile(true, true, true));
			int i;
			for (i = 0; i < 20; i++)
			{
				if (calcHash[i] != ReadHash[i])
					break;
			}
			return i == 20;
		}

		public static bool CompareCheckSum(byte[] originalData, byte[] readHash)
		{
			int hashLen = 20;
			System.IO.BinaryReader readOriginalData = new System.IO.BinaryReader(new MemoryStream(originalData));
			byte[] raw = ReadFile(originalData.Length, readOriginalData, true, true, true);
			readOriginalData.Close();

			byte[] calcHash = ComputeCheckSum_SHA1(raw);
			int i;
			for (i = 0; i < hashLen; i++)
			{
				if (calcHash[i] != readHash[i])
					break;
			}
			return i == hashLen;
		}


		/// <summary>
		/// Test a data array using an SHA1 checksum for verification
		/// </summary>
		/// <param name="originalData">Array input data to be tested</param>
		/// <param name="testHash">The hash data to be tested</param>
		/// <param name="maxBytesToTest">The maximum number of bytes to test.  This is controlled as the SHA1 hash size and this
		/// number must be smaller.  The second parameter maxBytesToTest allows a shortened hash size to be used.</param>
		/// <returns>True if the originalData and the testHash match</returns>
		public static bool TestRawDataCheckSum_SHA1(byte[] originalData, byte[] testHash, uint maxBytesToTest)
		{
			// Compares at most the 20-byte hash length. For example, a maxBytesToTest of 8 checks
			// only the first 8 bytes, and 0 checks none and returns true.
			uint compareSize = Math.Min(20, maxBytesToTest);
			byte[] calcHash = ComputeCheckSum_SHA1(originalData);
			int i;
			for (i = 0; i < compareSize; i++)
			{
				if (calcHash[i] != testHash[i])
					break;
			}
			return i == compareSize;
		}

		/// <summary>
		/// Test a data array using an SHA256 checksum for verification
		/// </summary>
		/// <param name="originalData">Array input data to be tested</param>
		/// <param name="testHash">The hash data to be tested</param>
		/// <param name="maxBytesToTest">The maximum number of bytes to test.  At most 20 bytes are compared and this
		/// number may be smaller.  The parameter maxBytesToTest allows a shortened hash size to be used.</param>
		/// <returns>True if the originalData and the testHash match</returns>
		public static bool TestRawDataCheckSum_SHA256(byte[] originalData, byte[] testHash, uint maxBytesToTest)
		{
            // SHA256 yields 32 bytes, but at most the first 20 are compared, so testHash needs
            // only compareSize bytes.
            uint compareSize = Math.Min(20, maxBytesToTest);
			byte[] calcHash = ComputeCheckSum_SHA256(originalData);
			int i;
			for (i = 0; i < compareSize; i++)
			{
				if (calcHash[i] != testHash[i])
					break;
			}
			return i == compareSize;
		}        
	}
}
