/*
 * Reads, checks and rewrites firmware image files that end in a fixed trailer: a marshalled stamp
 * struct holding the revision and three magic bytes, then a 255-byte note, then a 20-byte SHA1
 * hash of the image bytes that come before the trailer. The reading constructors first check that
 * the file exists, then run a short-circuiting chain. The chain optionally parses the header and
 * sections from the start of the file, reads stamp, note and hash from the end, checks the magic
 * bytes and recomputes the hash. A failing step or an exception leaves CheckSumOk false, with the
 * reason in LastError. Setting Version either rewrites the image or cuts off the old trailer, then
 * appends stamp, note and a fresh hash in that order, because the hash is computed by reading the
 * file back. Static helpers run the same hash check on an in-memory byte array.
 */
using System;
using System.IO;
using System.Linq;
using System.Text;
using System.Runtime.InteropServices;
using System.Security;
using System.Security.Cryptography;
using Selmetra.Thermography.IRAccess.Utilities;
using Selmetra.Thermography.Utils;

namespace Selmetra.Thermography.SmartView.ComboToolPlugIn
{
	/// <summary>
	/// Each instance is filled once by a constructor; the properties expose that state, and the
	/// Version setters write it back to PathAndFilename.
	/// </summary>
	public class FirmwareInformation
	{
        public const bool EXPECT_SECTIONS = true;
        public const bool EXPECT_WITHOUT_SECTIONS = !EXPECT_SECTIONS;

        private FileHeader fileHeader;
        /// <summary>
        /// Only the first fileHeader.numberOfSections entries are filled. ReadHeaderAndSections
        /// rejects larger counts, so its loop never indexes past these 25 slots.
        /// </summary>
        private FileSection [] fileSection = new FileSection[MAX_SECTIONS];
        private RomulusFirmwareFileStamp fileStamp;
        /// <summary>
        /// Holds the 20 hash bytes taken from the end of the file by ReadCheckSum. It stays null
        /// until then, and CheckSum returns an empty string while it is null.
        /// </summary>
        private byte[] ReadHash;
        /// <summary>
        /// Always NotesSizeinBytes long after init or the Note setter; readNote overwrites it in
        /// place rather than reallocating it.
        /// </summary>
        private byte[] note;	//  End of image delineator and note. 255 chars for a note.

		/// <summary>
		/// Holds the message of the most recent failure; a later failure overwrites it, and a
		/// successful step never clears it.
		/// </summary>
		private string lastError = "";
        private const ushort LAST_KNOWN_MAJOR = 0;
        private const ushort LAST_KNOWN_MIDDLE = 0;
        private const ushort LAST_KNOWN_MINOR = 81; //if not found or can't read it..
        /// <summary>
        /// Together with the 20-byte hash and the marshalled stamp size, this fixes where each
        /// trailer field sits, counted back from the end of the file; in a 10,000-byte file the
        /// note starts at 9,725 and the hash at 9,980.
        /// </summary>
        private const int NotesSizeinBytes = 255;

        private const int MAX_SECTIONS = 25;
		private string pathToFirmwareFile;

		/// <summary>
		/// Set by compareStamp when the magic bytes match, or forced true by the server and test
		/// constructors. It decides whether the VersionOther setter, and the Version setter without
		/// sections, truncate the old trailer before appending a new one.
		/// </summary>
		private bool recognized = false;
		private bool checkSumOk = false;
		private bool headerSectionsRead = false;
		private bool readFailure = false;
		/// <summary>
		/// Fills only the revision, parsed from the server version XML, and sets recognized; no
		/// firmware file is opened, and XML or parse errors before the release notes propagate to
		/// the caller.
		/// </summary>
		public FirmwareInformation(System.Uri pathToFirmwareFile,out string serverReleaseNotes, string serverVersionFile)
		{
			init();
			recognized = true;
			GetVersionFromServer(serverVersionFile, out serverReleaseNotes);			
		}

        /// <summary>
        /// A null or empty path throws. A missing file only sets ReadFailure and LastError. Errors
        /// while reading are caught into LastError, so this constructor otherwise returns normally
        /// and the outcome shows in CheckSumOk.
        /// </summary>
        public FirmwareInformation(string pathToFirmwareFile)
        {
            init();
            if(pathToFirmwareFile == null || pathToFirmwareFile.Length==0 )
                throw new System.Exception("A path to the FirmwareInformation constructor was not specified.");
            this.pathToFirmwareFile = pathToFirmwareFile;

            if( CheckFile(pathToFirmwareFile) )
                {
                ReadWithSections();
                }
        }

        /// <summary>
        /// With readSections false only the trailer is read, so headerSectionsRead stays false. A
        /// later Version set then truncates the trailer instead of rewriting the file from parsed
        /// sections.
        /// </summary>
        public FirmwareInformation(string pathToFirmwareFile, bool readSections)
        {
            init();
            if (pathToFirmwareFile == null || pathToFirmwareFile.Length == 0)
                throw new System.Exception("A path to the FirmwareInformation constructor was not specified.");
            this.pathToFirmwareFile = pathToFirmwareFile;

            if (CheckFile(pathToFirmwareFile) )
                {
                if(readSections)
                    {
                    ReadWithSections();
                    }
                else
                    {
                    ReadWithoutSections();
                    }
                }
        }

        /// <summary>
        /// Resets readFailure on every call, so it reflects only the latest existence check.
        /// </summary>
        private bool CheckFile(string pathToFirmwareFile)
        {
            readFailure = false;
            if (!System.IO.File.Exists(pathToFirmwareFile))
                {
                readFailure = true;
                lastError = "The firmware file '" + pathToFirmwareFile + "' does not exist or could not be accessed.";
                }
            return readFailure==false;
        }

        /// <summary>
        /// Extract the checksum from the file data, and computes the checksum data and compares the two.
        /// 
        /// </summary>
        /// <param name="data"></param>
        /// <returns></returns>
        static public bool CheckFileSignature(byte[] data)
        {
            bool signatureMatch = false;
            byte[] testSignature;
            // ReadCheckSum returns true whenever it does not throw, so data shorter than 20 bytes
            // surfaces as an exception from the seek rather than as a false result.
            if (ReadCheckSum(data, out testSignature))
                {
                signatureMatch = CompareCheckSum_SHA1(data, testSignature);
                }
            return signatureMatch;
        }

		private void ReadWithSections()
		{			
			try
			{
				// && stops at the first false step. For example, a stamp whose magic bytes differ
				// makes compareStamp reset the stamp and return false, so the note and hash are
				// never read. An exception from any step is turned into LastError by the catch
				// below.
				if( ReadHeaderAndSections() 
					&& ReadStamp()
					&& compareStamp()
					&& readNote() 
					&& ReadCheckSum() 
					&& CompareCheckSum_SHA1())			
				{
					checkSumOk = true;
				}
			}
			catch (Exception ex)
			{
				lastError = ex.Message;
			}
			
		}
        /// <summary>
        /// Same chain as ReadWithSections minus the header parse, so fileHeader and fileSection
        /// keep their default values.
        /// </summary>
        private void ReadWithoutSections()
		{
			
			try
			{
                if (ReadStamp()
					    && compareStamp()
					    && readNote()
					    && ReadCheckSum() 
					    && CompareCheckSum_SHA1())
					
				{
					checkSumOk = true;
				}
			}
			catch (Exception ex)
			{
				lastError = ex.Message;
			}
		}
		/// <summary>
		/// This should ONLY be used to create objects for testing purposes!!
		/// Construct a new firmware file object completely from scratch.
		/// </summary>
		public FirmwareInformation()
		{
			init();
			recognized = true;
            // Gives a test object the revision 0.0.81 from the LAST_KNOWN constants instead of the
            // zero revision that initStamp sets.
            fileStamp.revision = new FirmwareRevUInt16(LAST_KNOWN_MAJOR, LAST_KNOWN_MIDDLE, LAST_KNOWN_MINOR);
		}

		public static FirmwareRevUInt16 LastKnowVersion()
		{
			return new FirmwareRevUInt16(LAST_KNOWN_MAJOR, LAST_KNOWN_MIDDLE, LAST_KNOWN_MINOR);
		}

		#region PropertiesPublicNonConstructorRelated
		public bool ReadFailure
		{
			get { return readFailure;}
		}
		public string LastError
		{
			get{ return lastError; }
		}
		public bool Recognized
		{
			get{return recognized;}
		}
		public bool CheckSumOk
		{
			get{return checkSumOk;}
		}
		
		public bool HeaderSectionsRead
		{
			get{return headerSectionsRead;}
		}
		
		public string PathAndFilename
		{
			get{return pathToFirmwareFile;}
		}
		/// <summary>
		/// Converts each magic byte to a char. It yields "Rom" whenever compareStamp has run or
		/// nothing was read, because compareStamp puts the defaults back when the bytes differ.
		/// </summary>
		public string UniqueID
		{
			get 
			{  
				char c1 = System.Convert.ToChar(fileStamp.magicByte1);
				char c2 = System.Convert.ToChar(fileStamp.magicByte2);
				char c3 = System.Convert.ToChar(fileStamp.magicByte3);
				return c1+""+c2+""+c3+"";
			}
		}
		/// <summary>
		/// Gets or sets the note. The note is always NotesSizeinBytes bytes long. If you change the note 
		/// in any way, it is NOT WRITTEN TO THE FILE WHEN YOU SET THIS PROPERTY!!!
		/// </summary>
		public string Note
		{
			get
			{
				// Decodes all 255 bytes, so the unused zero bytes at the end come back as '\0'
				// characters.
				return System.Text.Encoding.ASCII.GetString(note);  
			}
			set
			{
				byte [] bytes = new byte[NotesSizeinBytes];
				note = new byte[NotesSizeinBytes];
				ASCIIEncoding encoding = new System.Text.ASCIIEncoding();
				bytes =encoding.GetBytes(value); 
			  
				// ASCIIEncoding turns non-ASCII characters into '?'. Text longer than 255 bytes is
				// cut off, and shorter text leaves the rest of the freshly allocated array zero.
				for(int i = 0; i < bytes.Length  && i< NotesSizeinBytes; i++)
					note[i] = bytes[i];
			}
		}

        public FirmwareRevUInt16 Version
        {
            get { return fileStamp.revision; }
            // Writes to disk immediately. The file keeps its image, loses the old trailer and gets
            // a new stamp, the current note and a fresh hash, so any pending Note change is saved
            // here too.
            set
            {
                fileStamp.revision = value;
                // With parsed sections the whole file is regenerated from fileHeader and
                // fileSection, which leaves no trailer. Otherwise a recognized file is shortened
                // by exactly one trailer length. If neither holds, nothing is removed before the
                // appends.
                if (headerSectionsRead)
                {
                    WriteFile();
                }
                else if (Recognized)
                {
                    WriteFileNoStampInfo();
                }
                // The hash has to come last: AppendCheckSum reads the file back and strips the
                // stamp and note lengths to find the image bytes it hashes.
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
                // Unlike Version, this never regenerates from sections; it only truncates, and it
                // does so only when the stamp was recognized.
                if (Recognized)
                {
                    WriteFileNoStampInfo();
                }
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
				// Joins the hash bytes as decimal numbers, so {1, 255, 0} becomes "1,255,0".
				string retStr ="";
				if(ReadHash!=null)
				{
					
					foreach(byte B in ReadHash)
					{
						if(retStr.Length>0)
							retStr += ",";
						retStr += B.ToString();
					}						
					
				}
				return retStr;
			}
		}

        public UInt16 Major
        {
            get { return (UInt16)fileStamp.revision.Major; }
        }

        public UInt16 Middle
        {
            get { return (UInt16)fileStamp.revision.Middle; }
        }

        public UInt16 Minor
        {
            get { return (UInt16)fileStamp.revision.Minor; }
        }
		#endregion

        #region FileStamp

        public void SetVersion(ushort major, ushort middle, ushort minor)
        {
            // Goes through the Version setter, so it rewrites the file on disk.
            Version = new FirmwareRevUInt16(major, middle, minor);
        }
        public void SetVersionOther(ushort major, ushort middle, ushort minor)
        {
            VersionOther = new FirmwareRevUInt16(major, middle, minor);
        }

        public void GetVersion(ref UInt16 major, ref UInt16 middle, ref UInt16 minor)
        {
            major = (UInt16)fileStamp.revision.Major;
            middle = (UInt16)fileStamp.revision.Middle;
            minor = (UInt16)fileStamp.revision.Minor;
        }

		
		#endregion

		
		/// <summary>
		/// Expects Product, Version, major, middle and minor elements in that order, then
		/// ReleaseNotes. A failure reading ReleaseNotes is caught and replaced by an explanatory
		/// text, but a failure in the version numbers is not.
		/// </summary>
		public void GetVersionFromServer(string address, out string serverReleaseNotes)
		{
            System.Xml.XmlTextReader xr = new System.Xml.XmlTextReader(address);
			xr.DtdProcessing = System.Xml.DtdProcessing.Prohibit;
			xr.WhitespaceHandling = System.Xml.WhitespaceHandling.Significant;
			xr.MoveToContent();
			xr.ReadStartElement("Product");
			xr.ReadStartElement("Version");
			// The numbers are parsed as Int16; Convert.ToUInt16 below throws OverflowException for
			// a negative value.
			Int16 serverMajor =Int16.Parse(xr.ReadElementString("major"));
			Int16 serverMiddle = Int16.Parse(xr.ReadElementString("middle"));
			Int16 serverMinor = Int16.Parse(xr.ReadElementString("minor"));
			try
            {
                serverReleaseNotes = xr.ReadElementString("ReleaseNotes");
            }
			catch(Exception ex)
			{
				this.lastError = ex.Message;
				serverReleaseNotes = "The release notes could not be read (" + ex.Message + ").  This is probably because there is an invalid or unrecognized character.  Please contact the firmware release team.";
			}
			finally
			{
				xr.Close();
			}
			
			// Only the revision changes; the magic bytes keep their initStamp defaults.
			fileStamp.revision = new FirmwareRevUInt16(Convert.ToUInt16(serverMajor), Convert.ToUInt16(serverMiddle), Convert.ToUInt16(serverMinor));			
		}

		#region PrivateMethods
        /// <summary>
        /// Returns the difference between the revision of the current object and the object passed in.
        /// A negative value means the current file is older, a positive value means it is newer,
        /// and 0 means it has the same firmware revision as the file passed in as the parameter.
        /// </summary>
        /// <param name="other"></param>
        /// <returns></returns>
        public int GetVersionDifference(FirmwareInformation other)
        {
            // When other is null, null is passed to CompareTo, so the result for null depends on
            // FirmwareRevUInt16.
            return fileStamp.revision.CompareTo(other != null ? (object)other.Version : null);
        }
		/// <summary>
		/// Called first by every constructor so that the stamp and note are valid even when reading
		/// fails early.
		/// </summary>
		private void init()
		{
			recognized = false;
			checkSumOk = false;
			initStamp();
			initNote();
		}
		private void initStamp()
		{
								// The magic bytes are set to "Rom" by the Flash-Loader
								// It is sent from the flash-loader as a magic number.
            fileStamp.magicByte1 = (byte)'R';
            fileStamp.magicByte2 = (byte)'o';
            fileStamp.magicByte3 = (byte)'m';		
			fileStamp.delimiter = (byte)0;// kNULL;
			fileStamp.revision = (FirmwareRevUInt16)(ushort)0;
		}
		private void initNote()
		{
			note = new byte[NotesSizeinBytes];
		}
		/// <summary>
		/// recognized is cleared first, so a mismatch leaves it false even after an earlier match.
		/// A mismatched stamp is reset to the defaults rather than kept.
		/// </summary>
		private bool compareStamp()
		{
			recognized = false;   // Rom is a magic number generated by the FLASH - LOADER
			if( fileStamp.magicByte1 == (byte)'R' 
			&& fileStamp.magicByte2 == (byte)'o'
			&& fileStamp.magicByte3 == (byte)'m' )
				recognized = true;	
			else
				initStamp();		
			return recognized;
		}

		/// <summary>
		/// Reads little-endian UInt32 values from offset 0: the entry point, the section count,
		/// then for each section its load address, its length and its bytes. Closing br also closes
		/// the stream.
		/// </summary>
		private bool ReadHeaderAndSections()
		{
            headerSectionsRead = false;
			System.IO.BinaryReader br;
			System.IO.Stream stream =  System.IO.File.Open(pathToFirmwareFile,System.IO.FileMode.Open,System.IO.FileAccess.Read);
			br = new System.IO.BinaryReader(stream);
			try
			{
				fileHeader.entryPoint = br.ReadUInt32();
				fileHeader.numberOfSections = br.ReadUInt32();
				// Checked before the loop so that the fixed 25-slot fileSection array is never
				// overrun.
				if (fileHeader.numberOfSections > MAX_SECTIONS)
					throw new InvalidDataException("The firmware file '" + pathToFirmwareFile + "' declares " + fileHeader.numberOfSections + " sections; at most " + MAX_SECTIONS + " are supported.");
				for(int i = 0; i < fileHeader.numberOfSections; i++)
				{
					fileSection[i].loadAddress = br.ReadUInt32();
					fileSection[i].byteLength = br.ReadUInt32();
					// A length larger than the bytes still left would otherwise allocate a large
					// buffer and read short. The exception propagates to ReadWithSections, which
					// stores its message.
					if (fileSection[i].byteLength > br.BaseStream.Length - br.BaseStream.Position)
						throw new InvalidDataException("Section " + i + " of the firmware file '" + pathToFirmwareFile + "' is longer than the remaining file data.");
					fileSection[i].data = new byte[Convert.ToInt32(fileSection[i].byteLength)];
					br.Read(fileSection[i].data,0,Convert.ToInt32(fileSection[i].byteLength));				
				}
				headerSectionsRead = true;
			}
			finally
			{
				br.Close();
			}
			
			return headerSectionsRead;
		}
		/// <summary>
		/// FileMode.Truncate empties the existing file, then writes the header and sections back in
		/// the same layout ReadHeaderAndSections parsed. The result is the image without any
		/// trailer.
		/// </summary>
		private bool WriteFile()
		{

			bool retVal = false;
			using(System.IO.Stream s = System.IO.File.Open(this.pathToFirmwareFile,System.IO.FileMode.Truncate))
			{
				BinaryWriter bw = new BinaryWriter(s);
                try
                {
                    bw.Write(fileHeader.entryPoint);
                    bw.Write(fileHeader.numberOfSections);
                    for (int i = 0; i < fileHeader.numberOfSections; i++)
                        {
                        bw.Write(fileSection[i].loadAddress);
                        bw.Write(fileSection[i].byteLength);
                        bw.Write(fileSection[i].data);
                        }
                    retVal = true;
                }
                finally
                {
                    bw.Close();
                }
			}
			return retVal;
		}
        /// <summary>
        /// This method is used to REMOVE the stamp, note and checksum saved at the end of the
        /// firmware file IMAGE.  The file is truncated so that only the image data remains and
        /// the RomFileInformationStamp struct, note and checksum can be appended again.
        /// </summary>
        /// <returns></returns>
        private bool WriteFileNoStampInfo()
        {
            bool retVal = false;



            try
            {
                using (System.IO.FileStream fs = new System.IO.FileStream(pathToFirmwareFile, System.IO.FileMode.Open, System.IO.FileAccess.ReadWrite, System.IO.FileShare.ReadWrite))
                {
                    long fileLength = fs.Length;
                    // Shortens the file by the stamp size plus 275 bytes, for example from 10,000
                    // to 9,725 minus the stamp size. This assumes a trailer is present; any
                    // exception is stored in lastError and the method returns false.
                    long stampLength = System.Runtime.InteropServices.Marshal.SizeOf(fileStamp);
                    fileLength -= (stampLength + 20 + NotesSizeinBytes);
                    fs.SetLength(fileLength);
                    retVal = true;
                }
            }
            catch (Exception ex)
            {
                lastError = ex.Message;
            }
            return retVal;

        }

		
		/// <summary>
		/// Copies the bytes into an unmanaged buffer and marshals them into the struct, so the byte
		/// order of the fields follows the struct's sequential layout.
		/// </summary>
		private void ByteArrayToStamp(byte[] bytearray, ref RomulusFirmwareFileStamp obj)
		{
			int i = Marshal.SizeOf(obj);				
			IntPtr ptr = Marshal.AllocHGlobal(i);
			Marshal.Copy(bytearray, 0, ptr, i);
			obj = (RomulusFirmwareFileStamp)Marshal.PtrToStructure(ptr, obj.GetType());
			Marshal.FreeHGlobal(ptr);
			
		}
		
       
        private bool ReadStamp() 
		{
			bool retVal = false;
			// Create the reader for datas.
			System.IO.BinaryReader br;
			System.IO.Stream stream =  System.IO.File.Open(pathToFirmwareFile,System.IO.FileMode.Open,System.IO.FileAccess.Read,System.IO.FileShare.Read);
			br = new System.IO.BinaryReader(stream);
			try
			{										   //text at the end of the file.
				Int64 stampLength = Marshal.SizeOf(fileStamp);  

				// The stamp sits directly before the note and the hash, at Length − (stamp size +
				// 275).
				br.BaseStream.Seek(-(stampLength + 20 + NotesSizeinBytes),System.IO.SeekOrigin.End);
				byte [] theStampbytes = new byte[stampLength];
				for(int i = 0; i < stampLength; i++)
					theStampbytes[i] = br.ReadByte();
            
				ByteArrayToStamp(theStampbytes, ref fileStamp);
				retVal=true;  //stamp is now read!
			}
			finally
			{
				br.Close();
			}
			return retVal;
		}

        bool readNote()
        {
            bool retVal = false;

            System.IO.BinaryReader br;
            System.IO.Stream stream = System.IO.File.Open(pathToFirmwareFile, System.IO.FileMode.Open, System.IO.FileAccess.Read, System.IO.FileShare.Read);
            br = new System.IO.BinaryReader(stream);
            try
            {                                         //text at the end of the file.
                // The note occupies the 255 bytes just before the final 20 hash bytes.
                br.BaseStream.Seek(-(20 + NotesSizeinBytes), System.IO.SeekOrigin.End);
                for (int i = 0; i < NotesSizeinBytes; i++)
                    note[i] = br.ReadByte();
                retVal = true;  //note is now read!
            }
            finally
            {
                br.Close();
            }
            return retVal;
        }

		#region AutoCheckSumStuff


        /// <summary>
        /// Inverse of ByteArrayToStamp; AppendStamp writes these bytes, so they must match what
        /// ReadStamp reads back.
        /// </summary>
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
           // Callers compare only the first 20 bytes of the result.
           return  (new Selmetra.Thermography.IRAccess.Utilities.SHA1()).ProcessMessageForBytes(data);
        }
        /// <summary>
        /// The SHA256 digest is 32 bytes; TestRawDataCheckSum_SHA256 compares at most the first 20
        /// of them.
        /// </summary>
        private static byte[] ComputeCheckSum_SHA256(byte[] data)
        {
            using (SHA256 mySHA256 = SHA256.Create())
            {
                return mySHA256.ComputeHash(data);
            }
        }


		/// <summary>
		/// Opens the file fresh, so the read starts at offset 0 and covers the image plus whichever
		/// trailer parts are not subtracted.
		/// </summary>
		private byte [] ReadFile(bool subtractStampLength, bool subtractNoteLength, bool subtractCheckSumLength)
		{
			byte[] retArray = null;
			// Create the reader for datas.
			System.IO.FileInfo FI = new System.IO.FileInfo(pathToFirmwareFile);
			System.IO.BinaryReader br;
			System.IO.Stream stream =  System.IO.File.Open(pathToFirmwareFile,System.IO.FileMode.Open,System.IO.FileAccess.Read,System.IO.FileShare.Read);
			br = new System.IO.BinaryReader(stream);
			try
			{										   
                retArray = ReadFile((int)FI.Length,br, subtractStampLength, subtractNoteLength, subtractCheckSumLength);
                    
			}
			finally
			{
				br.Close();
			}
			return retArray;
		}


        /// <summary>
        /// Reads from the reader's current position. For example, 10,000 bytes with all three flags
        /// set read 10,000 − 20 − stamp size − 255 bytes. A null reader yields null.
        /// </summary>
        private static byte[] ReadFile(int dataLength, BinaryReader br, bool subtractStampLength, bool subtractNoteLength, bool subtractCheckSumLength)
        {
            byte[] retArray = null;
            int theFileLength = dataLength;
           
            if (subtractCheckSumLength == true)
            {
                theFileLength -= 20;
            }
            if (subtractStampLength == true)
            {
                theFileLength -= Marshal.SizeOf( new RomulusFirmwareFileStamp() );
            }
            if (subtractNoteLength == true)
            {
                theFileLength -= NotesSizeinBytes;
            }

            if (br != null)
            {
                retArray = new byte[theFileLength];
                retArray = br.ReadBytes(theFileLength);
            }
            return retArray;
        }
		
		/// <summary>
		/// FileMode.Append adds the marshalled stamp after the current end of the file.
		/// </summary>
		private void AppendStamp(string filename, RomulusFirmwareFileStamp fileStamp)
		{
			// open the file for writing
			using(System.IO.Stream s = new System.IO.FileStream(filename, 
				System.IO.FileMode.Append, System.IO.FileAccess.Write, System.IO.FileShare.None))
			{            
				using(System.IO.BinaryWriter bw = new System.IO.BinaryWriter(s))
				{
                try
                {
                    byte[] bytes = StructureToByteArray(fileStamp);
                    bw.Write(bytes);
                }
                finally
                {
                    bw.Close();
                }
            }
			}            
		}
		private void AppendCheckSum(string filename)
		{
            //use hash on binary data, none of the name stamp stuff below
            //used for checksum
			byte [] checkBytes = ComputeCheckSum_SHA1(ReadFile(true,true,false));
            
            
          	using(System.IO.Stream s = new System.IO.FileStream(filename, 
				System.IO.FileMode.Append, System.IO.FileAccess.Write, System.IO.FileShare.None))
				{
					using(System.IO.BinaryWriter bw = new System.IO.BinaryWriter(s))
					{
					try
						{
						bw.Write(checkBytes);
						}
					finally
						{
						bw.Close();
						}
					}
				}
		}
		/// <summary>
		/// Always appends exactly 255 bytes, because note is never another size.
		/// </summary>
		private void AppendNote(string filename)
		{
			// open the file for writing
			using(System.IO.Stream s = new System.IO.FileStream(filename, 
				System.IO.FileMode.Append, System.IO.FileAccess.Write, System.IO.FileShare.None))
			{            
				using(System.IO.BinaryWriter bw = new System.IO.BinaryWriter(s))
				{
                    try
                    {
                        bw.Write(note);
                    }
                    finally
                    {
                        bw.Close();
                    }
				}
			}
            
		}

		#region ReadCheckSum
		/// <summary>
		/// Stores the last 20 bytes of the file in ReadHash for CompareCheckSum_SHA1 and CheckSum.
		/// </summary>
		private bool ReadCheckSum()
		{			 
			bool retVal=false;			 
			System.IO.BinaryReader br;			
			System.IO.Stream stream =  System.IO.File.Open(pathToFirmwareFile,System.IO.FileMode.Open,System.IO.FileAccess.Read,System.IO.FileShare.Read);
			br = new System.IO.BinaryReader(stream);
			try
			{
				retVal = ReadCheckSumHash(br,out this.ReadHash);
			}
			finally
			{
				br.Close();
			}
			
			return retVal;  //checksum is now read!
		}
        /// <summary>
        /// Reads the checksum field from the file.  the inputted binary data is expected to 
        /// match the contents of the file.
        /// </summary>
        /// <param name="dataBytes"></param>
        /// <param name="readHash"></param>
        /// <returns></returns>
        private static bool ReadCheckSum(byte [] dataBytes, out byte [] readHash)
        {
            bool retVal = false;
            System.IO.BinaryReader br;

            br = new System.IO.BinaryReader(new System.IO.MemoryStream(dataBytes));
            try
            {
                retVal = ReadCheckSumHash(br, out readHash);
            }
            finally
            {
                br.Close();
            }

            return retVal;  //checksum is now read!
        }

        /// <summary>
        /// Returns true whenever it does not throw; a stream shorter than 20 bytes makes the seek
        /// throw.
        /// </summary>
        private static bool ReadCheckSumHash(System.IO.BinaryReader br, out byte [] hashVariable)
        {
            hashVariable = new byte[20];			
            br.BaseStream.Seek(-20, System.IO.SeekOrigin.End);
            for(int i = 0; i < 20; i++)
                hashVariable[i]  = br.ReadByte();
            return true;
        }
        #endregion ReadCheckSum
		private bool CompareCheckSum_SHA1()
		{
			bool retVal = false;
			byte [] compareChsum = ComputeCheckSum_SHA1(ReadFile(true,true,true));
			int i = 0;
			// The loop stops at the first differing byte, so i reaches 20 only when all 20 bytes
			// match.
			for(i = 0; i < 20; i++)
				if(compareChsum[i] != ReadHash[i])
					break;
			if( i == 20 )
				retVal = true;
			return retVal;
		}

        /// <summary>
        /// Same check as the instance version, but on a whole file image in memory whose hash was
        /// already taken from it.
        /// </summary>
        public static bool CompareCheckSum_SHA1(byte [] originalData, byte [] readHash)
        {
            System.IO.BinaryReader br;
            System.IO.MemoryStream ms = new System.IO.MemoryStream(originalData);
            br = new System.IO.BinaryReader(ms);
            byte[] commonData = ReadFile(originalData.Length,br, true, true, true);

            // Free the file handle now.
            br.Close();

            byte[] compareChsum = ComputeCheckSum_SHA1(commonData);
            int i = 0;
            for (i = 0; i < 20; i++)
                if (compareChsum[i] != readHash[i])
                    break;
            return (i == 20);
        }
		
        /// <summary>
        /// Hashes the whole array without stripping any trailer, and compares min(20,
        /// maxBytesToTest) leading bytes; with maxBytesToTest 0 nothing is compared and the result
        /// is true.
        /// </summary>
        public static bool TestRawDataCheckSum_SHA1(byte[] originalData, byte[] testHash, UInt32 maxBytesToTest)
        {
            // Limit to 20 bytes only for SHA1.
            UInt32 sizeBytes = System.Math.Min(20, maxBytesToTest);
            byte[] compareChsum = ComputeCheckSum_SHA1(originalData);
            //Check for matching hash, up to 20 bytes only.
            int i = 0;
            for (i = 0; i < sizeBytes; i++)
            {
                if (compareChsum[i] != testHash[i])
                {
                    break;
                }
            }
            return (i == sizeBytes);
        }
        /// <summary>
        /// Same prefix comparison as the SHA1 variant, so at most 20 of the 32 digest bytes are
        /// checked.
        /// </summary>
        public static bool TestRawDataCheckSum_SHA256(byte[] originalData, byte[] testHash, UInt32 maxBytesToTest)
        {
            // Limit to 20 bytes only for SHA256.
            UInt32 sizeBytes = System.Math.Min(20, maxBytesToTest);
            byte[] compareChsum = ComputeCheckSum_SHA256(originalData);
            //Check for matching hash, up to 20 bytes only.
            int i = 0;
            for (i = 0; i < sizeBytes; i++)
            {
                if (compareChsum[i] != testHash[i])
                {
                    break;
                }
            }
            return (i == sizeBytes);
        }

		#endregion		

		#endregion

		#region FileSection
		/// <summary>
		/// One parsed section; byteLength is checked against the remaining file data before data is
		/// allocated.
		/// </summary>
		struct FileSection
		{

			public UInt32 loadAddress;
			public UInt32 byteLength;
			public byte [] data;
		}
		/// <summary>
		/// The first 8 bytes of a file read with sections.
		/// </summary>
		struct FileHeader
		{
			
			public UInt32 entryPoint;
			public UInt32 numberOfSections;
		}
		/// <summary>
		/// Marshal.SizeOf of this struct sets the stamp length used by every trailer offset, so
		/// changing its fields moves the note and hash positions and breaks reading of existing
		/// files.
		/// </summary>
		struct RomulusFirmwareFileStamp
		{
            public FirmwareRevUInt16 revision;
			public byte magicByte1;
			public byte magicByte2;
			public byte magicByte3;
			public byte delimiter;
		}   
		#endregion

	}
}
