namespace Selmetra.Thermography.SmartView.RomulusPlugIn {
	using System;
	using System.Runtime.InteropServices;
	using System.IO;
	using System.Text;
	using System.Xml;
	using Selmetra.Thermography.IRAccess.Utilities;

	using Selmetra.Thermography.Utils;
/// <summary>
/// The firmware for the Romulus device is contained in a binary file made of a header and sections.
/// Additionally this class supports:
/// Special location at the end of the firmware file for version stamping.  This is used to compare
///   the stamp inside the file against a static file on a web server to inform the user that there is
///   a new version to download
/// Special location at the end of the firmware file for releases notes.
/// Special location at the end of the firmware file for a hash checksum.  This is used to verify that
///   the file has not changed.  It is also used to verify that this is a recognized release of the
///   firmware.  
/// </summary>
public class FirmwareInformation {

    #region Static fields

	private FileSection[] fileSection = new FileSection [MAX_SECTIONS];

    #endregion

    #region types

		private struct FileHeader  {
			public uint entryPoint;
			public uint numberOfSections;
		} // end struct FileHeader

		private struct FileSection
		{
			public uint loadAddress;
			public uint byteLength;
			public byte[] data;
		} // end struct FileSection

		private struct RomulusFirmwareFileStamp {  // 12 bytes is 3-4 byte words
			public FirmwareRevUInt16 revision; // 6 bytes (3-2byte words)
			public byte magicByte1;            // 1 byte
			public byte magicByte2;            // 1 byte
			public byte magicByte3;            // 1 byte
			public byte delimiter;				// 1 byte;  this is a zero which terminates the stamp
		} // end struct RomulusFirmwareFileStamp

	#endregion

	#region Constructors

	public FirmwareInformation() {
		init();
		recognized = true;
		// version 0.0.81
		this.fileStamp.revision = new FirmwareRevUInt16(LAST_KNOWN_MAJOR, LAST_KNOWN_MIDDLE, LAST_KNOWN_MINOR);
	}

	public FirmwareInformation(Uri pathToFirmwareFile, out string serverReleaseNotes,
		string serverVersionFile) {
		init();
		this.recognized = true;
		this.GetVersionFromServer(serverVersionFile, out serverReleaseNotes);
	} // end Constructor FirmwareInformation

	public FirmwareInformation(string pathToFirmwareFile) {
		init();
		if (pathToFirmwareFile == null || pathToFirmwareFile.Length == 0)
			throw(new Exception(
				"A path to the FirmwareInformation constructor was not specified."));
		this.pathToFirmwareFile = pathToFirmwareFile;
		if( CheckFile( pathToFirmwareFile ) )
			this.ReadWithSections();
	} // end Constructor FirmwareInformation

		public FirmwareInformation(string pathToFirmwareFile, bool readSections) {
			init();
			if(pathToFirmwareFile == null || pathToFirmwareFile.Length == 0)	
				throw(new Exception(
					"A path to the FirmwareInformation constructor was not specified."));
			this.pathToFirmwareFile = pathToFirmwareFile;
			if( CheckFile( pathToFirmwareFile ) ) {
				if( readSections ) {
					this.ReadWithSections();
				} // end if readSections
				else {
					this.ReadWithoutSections();
				} // end else
			} // end if CheckFile
		} // end Constructor FirmwareInformation

		private bool CheckFile( string pathToFirmwareFile ) {
			this.readFailure = false;
			if( ! File.Exists( pathToFirmwareFile) ) {
				this.readFailure = true;
				this.lastError = "The firmware file '" + pathToFirmwareFile
					+ "' does not exist or could not be accessed.";
			} // end if File.Exists
			return( ! this.readFailure );
		}  // end CheckFile

		public static bool CheckFileSignature( byte[] data )
		{
			bool checkOk = false;
			byte[] readHash;
			if( ReadCheckSum( data, out readHash ) ) {
				checkOk = CompareCheckSum_SHA1( data, readHash );
			} // end if ReadCheckSum
			return checkOk;
		}

		private void ReadWithSections() {
			try {
				if( this.ReadHeaderAndSections()
					&& this.ReadStamp()
					&& this.compareStamp()
					&& this.readNote() 
					&& this.ReadCheckSum()
					&& this.CompareCheckSum_SHA1()
				) {
				       this.checkSumOk = true;
				} // end if ReadHeaderAndSections()
			}
			catch(Exception e) {
				this.lastError = e.Message;
			} // end catch
		} // end ReadWithSections

		private void ReadWithoutSections() {
			try {
				if( this.ReadStamp()
					&& this.compareStamp()
					&& this.readNote() 
					&& this.ReadCheckSum()
					&& this.CompareCheckSum_SHA1()
					) {
					this.checkSumOk = true;
				} // end if ReadStamp()
			}
			catch(Exception e) {
				this.lastError = e.Message;
			} // end catch
		} // end ReadWithoutSections

		public static FirmwareRevUInt16 LastKnowVersion() {
			return new FirmwareRevUInt16(FirmwareInformation.LAST_KNOWN_MAJOR,
				FirmwareInformation.LAST_KNOWN_MIDDLE, FirmwareInformation.LAST_KNOWN_MINOR);
		}
		#endregion

	#region Properties

		public bool ReadFailure { get { return this.readFailure; } }
		public string LastError { get { return this.lastError; } }
		public bool Recognized { get { return recognized; } }

		public bool CheckSumOk {get { return checkSumOk;} }
		public bool HeaderSectionsRead { get { return headerSectionsRead; } }
	
		public string PathAndFilename { get { return pathToFirmwareFile; } }

		public string UniqueID { get { return new string(
			((char) fileStamp.magicByte1 ), 1) +
			new string(((char) fileStamp.magicByte2), 1) +
			new string(((char) fileStamp.magicByte3), 1);}}

		/// <summary>
		/// Notes field is limited to 255 bytes including delimiter zeros
		/// </summary>
		public string Note {
			get { return System.Text.Encoding.ASCII.GetString(note); }
			set {
				byte[] valBytes = new byte[NotesSizeinBytes];
				note = new byte[NotesSizeinBytes];
				valBytes = this.ascii.GetBytes(value);
				for(int i = 0; (i < valBytes.Length) && (i < NotesSizeinBytes); i++){
					note[i] = valBytes[i];
				} // end for
			} // end set
		} // end Note property

		public FirmwareRevUInt16 Version { get { return fileStamp.revision; }
			set {
				fileStamp.revision = value;
				if( this.headerSectionsRead )
					this.WriteFile();
				else if( this.Recognized )
					this.WriteFileNoStampInfo();
				this.AppendStamp(this.pathToFirmwareFile, this.fileStamp);
				this.AppendNote(this.pathToFirmwareFile);
				this.AppendCheckSum(this.pathToFirmwareFile);
			} // end set
		} // end Version Property

		public FirmwareRevUInt16 VersionOther {
			get { return fileStamp.revision; }
			set {
				if( this.Recognized )
					this.WriteFileNoStampInfo();
				fileStamp.revision = value;
				this.AppendStamp(this.pathToFirmwareFile, this.fileStamp);
				this.AppendNote(this.pathToFirmwareFile);
				this.AppendCheckSum(this.pathToFirmwareFile);
			} // end set
		} // end Version Property

		public string CheckSum {
			get {
				String retVal = "";
				if (this.ReadHash != null) {
					foreach (byte b in this.ReadHash) {
						if (retVal.Length > 0)
							retVal += ",";
						retVal += b.ToString();
					}
				}
				return retVal;
			} 
		}  // end CheckSum Property

		public ushort Major {
			get { return (ushort)fileStamp.revision.Major; }
		} // end Major Property

		public ushort Middle {
			get { return (ushort)fileStamp.revision.Middle; }
		} // end Middle Property

		public ushort Minor {
			get { return (ushort)fileStamp.revision.Minor; }
		} // end Minor property

	#endregion

	#region Interfaces

		public void SetVersion(ushort major, ushort middle, ushort minor) {
			this.Version = new FirmwareRevUInt16( major, middle, minor );
		} // end SetVersion

		public void SetVersionOther(ushort major, ushort middle, ushort minor) {
			this.VersionOther = new FirmwareRevUInt16( major, middle, minor );
		} // end SetVersionOther

		public void GetVersion(ref ushort major, ref ushort middle, ref ushort minor) {
			major = (ushort)fileStamp.revision.Major;
			middle = (ushort)fileStamp.revision.Middle;
			minor = (ushort)fileStamp.revision.Minor;
		} // end GetVersion

		public void GetVersionFromServer(string address, out string serverReleaseNotes) {

			System.Xml.XmlTextReader reader = new System.Xml.XmlTextReader( address );
			reader.XmlResolver = null;
			reader.WhitespaceHandling = System.Xml.WhitespaceHandling.Significant;
			reader.MoveToContent();

			// example:
			// the XML file that is read contains
			// note that the structure is top node, version subnode, major middle minor
			// <Product>
			//    <Version>
			//        <major>0</major>
			//			<middle>0</middle>
			//			<minor>19</minor>
			//			<ReleaseNotes> release notes </ReleaseNotes>
			//		</Version>
			// </Product>
			// note that two nested ReadStartElements get to the word "version"
			// then the string 0 is converted to a short
			// the end nodes are ignored

			reader.ReadStartElement("Product");   // "Product" node
			reader.ReadStartElement("Version"); // "Version" node
			short major = short.Parse(reader.ReadElementString("major"));
			short middle = short.Parse(reader.ReadElementString("middle"));
			short minor = short.Parse(reader.ReadElementString("minor"));
			try {
				serverReleaseNotes = reader.ReadElementString("ReleaseNotes");
			}
			catch(Exception e) {
				this.lastError = e.Message;
				serverReleaseNotes = ("The release notes could not be read (" + e.Message) + ").  "
					+ "This is probably because there is an invalid or unrecognized character." 
					+ "  Please contact the firmware release team.";
			}
			finally {
				reader.Close();
			}
			this.fileStamp.revision = new FirmwareRevUInt16( (ushort) major, (ushort) middle,
				(ushort) minor );
		} // end GetVersionFromServer

		private void init() {
			recognized = false;
			checkSumOk = false;
			this.initStamp();
			this.initNote();
		} // end init

		public int GetVersionDifference(FirmwareInformation other) {
			return this.fileStamp.revision.CompareTo( other.fileStamp.revision );
		} // end GetVersionDifference

	#endregion

	#region Cascade Implementation
		
		private void initStamp() {
			this.fileStamp.magicByte1 = (byte) 'R';
			this.fileStamp.magicByte2 = (byte) 'o';
			this.fileStamp.magicByte3 = (byte) 'm';
			this.fileStamp.delimiter = 0;
			this.fileStamp.revision = (FirmwareRevUInt16) 0;
		} // end initStamp

		private void initNote() {
			this.note = new byte[NotesSizeinBytes];
		} // end initNote

		private bool compareStamp() { 
			recognized = false;
			if((fileStamp.magicByte1 == (byte) 'R') && (fileStamp.magicByte2 == (byte) 'o')
				&& (fileStamp.magicByte3 == (byte) 'm') ) {
				this.recognized = true;
			} // end if equal
			else {
				this.initStamp();
			} // end else
			return this.recognized;
		} // end compareStamp

		private Boolean ReadHeaderAndSections() {
			headerSectionsRead = false;
			FileInfo fi = new FileInfo(this.pathToFirmwareFile);
			BinaryReader br = new BinaryReader(
				File.Open(this.pathToFirmwareFile, System.IO.FileMode.Open,
				FileAccess.Read ) );
			try {
				this.fileHeader.entryPoint = br.ReadUInt32();
				this.fileHeader.numberOfSections = br.ReadUInt32();
				fileSection = new FileSection[this.fileHeader.numberOfSections];
				for (int i=0; i < this.fileHeader.numberOfSections; i++) {
					fileSection[i].loadAddress = br.ReadUInt32();
					fileSection[i].byteLength = br.ReadUInt32();
					int len = (int) fileSection[i].byteLength;
					fileSection[i].data = new byte[(int) fileSection[i].byteLength];
					br.Read(fileSection[i].data, 0, (int) fileSection[i].byteLength);
				} // end for
				headerSectionsRead = true;
			} // end try
			finally {
				br.Close();
			} // end finally
			return headerSectionsRead;
		} // end ReadHeaderAndSections

		private Boolean WriteFile() {  // file does not contain section data
			Boolean success = false;
			BinaryWriter bw = new BinaryWriter(
				File.Open(this.pathToFirmwareFile, System.IO.FileMode.Truncate ) );
			try {
				bw.Write(fileHeader.entryPoint);
				bw.Write(fileHeader.numberOfSections);
				for (int i=0; i < this.fileHeader.numberOfSections; i++) {
					bw.Write(fileSection[i].loadAddress);
					bw.Write(fileSection[i].byteLength);
					bw.Write(fileSection[i].data);
				} // end for
				success = true;
			} // end try
			finally {
				bw.Close();
			} // end finally
			return success;
		} // end WriteFile

		/// <summary>
		/// Trims off the stamp, the notes and the checksum at the end of the file
		/// </summary>
		private Boolean WriteFileNoStampInfo() {
			bool success = false;
			try {
				using(FileStream fs = new FileStream(this.pathToFirmwareFile, FileMode.Open, FileAccess.ReadWrite, FileShare.ReadWrite)) {
					long newDataStart = fs.Length;
					int stampSize = Marshal.SizeOf(this.fileStamp);
					newDataStart -= stampSize + 20 + NotesSizeinBytes;  // stamp + sha1 hash + notes
					fs.SetLength(newDataStart);
					success = true;
				}
			}
			catch (Exception e) 
			{
				this.lastError = e.Message;
				success = false;
			}
			return success;
		} // end WriteFileNoStampInfo 
		
		private void ByteArrayToStamp(byte[] bytearray, ref RomulusFirmwareFileStamp obj)
		{
			int objsize = Marshal.SizeOf(obj);
			IntPtr ptr = Marshal.AllocHGlobal(objsize);
			Marshal.Copy(bytearray, 0, ptr, objsize);
			obj = (RomulusFirmwareFileStamp)Marshal.PtrToStructure(ptr, obj.GetType());  
			Marshal.FreeHGlobal(ptr);
		} // end ByteArrayToStamp

		private Boolean ReadStamp() {
			Boolean success = false;
			FileInfo fi = new FileInfo(this.pathToFirmwareFile);
			long fileLength = fi.Length;
			BinaryReader br = new BinaryReader(
				File.Open(this.pathToFirmwareFile, System.IO.FileMode.Open, FileAccess.Read, FileShare.Read));
			try {
				long fileStampLocation = Marshal.SizeOf(fileStamp);
				br.BaseStream.Seek(- (int) (fileStampLocation + 20 + NotesSizeinBytes),
					System.IO.SeekOrigin.End);
				byte[] stampArray = new byte[fileStampLocation];
				for(int i = 0; i < fileStampLocation; i++){
					stampArray[i] = br.ReadByte();
				} // end for
				this.ByteArrayToStamp(stampArray, ref fileStamp);
			    success = true;
			} // end try
		    finally {
				br.Close();
			} // end finally
			return success;
		} // end readStamp

		private Boolean readNote() {
			Boolean success = false;
			FileInfo fi = new FileInfo(this.pathToFirmwareFile);
			long fileLength = fi.Length;
			BinaryReader br = new BinaryReader(
				File.Open(this.pathToFirmwareFile, System.IO.FileMode.Open, FileAccess.Read, FileShare.Read));
			try {
				br.BaseStream.Seek(- ( 20 + NotesSizeinBytes), System.IO.SeekOrigin.End);
				for(int i = 0; i < NotesSizeinBytes; i++){
					note[i] = br.ReadByte(); 
				} // end for
				success = true;
			} // end try
			finally {
				br.Close();
			} // end finally
			return success;
		} // end readNote

		private byte[] StructureToByteArray(object obj)
		{
			int len = Marshal.SizeOf(obj);
			byte [] arr = new byte[len];
			IntPtr ptr = Marshal.AllocHGlobal(len);
			Marshal.StructureToPtr(obj, ptr, true);
			Marshal.Copy(ptr, arr, 0, len);
			Marshal.FreeHGlobal(ptr);
			return arr;
		}  // end StructureToByteArray
 
		/// <summary>
		///  The hash is stored in the last 20 bytes of the file
		/// </summary>
		private static byte[] ComputeCheckSum_SHA1(byte[] data) {
			SHA1 checksum = new SHA1();
			byte[] hash = checksum.ProcessMessageForBytes( data );
			return hash;
		} // end CheckSum_SHA1

		private static byte[] ComputeCheckSum_SHA256(byte[] data) {
			return System.Security.Cryptography.SHA256.Create().ComputeHash(data);
		} // end CheckSum_SHA256

		// skip checksum length
		private byte[] ReadFile(bool subtractStampLength, bool subtractNoteLength,
			bool subtractCheckSumLength ) {
			byte[] fileBytes = null;
			FileInfo fi = new FileInfo(this.pathToFirmwareFile);
			BinaryReader br = new BinaryReader(
				File.Open(this.pathToFirmwareFile, System.IO.FileMode.Open, FileAccess.Read, FileShare.Read));
			try {
				fileBytes = ReadFile( (int) fi.Length, br, subtractStampLength,
					subtractNoteLength, subtractCheckSumLength );
			} // end try
			finally {
				br.Close();
			} // end finally
			return fileBytes;
		} // end ReadFile

			private static byte[] ReadFile(int dataLength, BinaryReader br,
				bool subtractStampLength, bool subtractNoteLength, bool subtractCheckSumLength) {
				byte[] fileBytes = null;
				int length = dataLength;
				if (subtractCheckSumLength)
					length -= 20;
				if (subtractStampLength) {
					RomulusFirmwareFileStamp stamp = new RomulusFirmwareFileStamp();
					length -= Marshal.SizeOf(stamp);
				}
				if( subtractNoteLength )
				    length -= NotesSizeinBytes;
				if( br != null ) {
					fileBytes = new byte[length];
					fileBytes = br.ReadBytes( length );
				} // end if br != null
				return fileBytes;
			} // end ReadFile

		private void AppendStamp(string filename, RomulusFirmwareFileStamp fileStamp) {
			using(Stream destination = new FileStream(filename, FileMode.Append, FileAccess.Write,
				FileShare.None)) {
				using(BinaryWriter writer = new BinaryWriter(destination)) {
					try {
						Byte[] fsArray = this.StructureToByteArray(fileStamp);
						writer.Write(fsArray);
					}
					finally {
						writer.Close();
					}
				} // end using writer
			} // end using destination
		} // end AppendStamp

 		private void AppendCheckSum(string filename) {
			byte[] checksum = ComputeCheckSum_SHA1(this.ReadFile(true, true, false));
			using(Stream destination = new FileStream(filename, FileMode.Append, FileAccess.Write,
				FileShare.None)) {
				using(BinaryWriter writer = new BinaryWriter(destination)) {
					try {
						writer.Write(checksum);
					}
					finally {
						writer.Close();
					}
				} // end using writer
			} // end using destination
		} // end AppendCheckSum

		private void AppendNote(string filename) {
			using(Stream destination = new FileStream(filename, FileMode.Append, FileAccess.Write,
				FileShare.None)) {
				using(BinaryWriter writer = new BinaryWriter(destination)) {
					try {
						writer.Write(this.note);
					}
					finally {
						writer.Close();
					}
				} // end using writer
			} // end using destination
		} // end AppendNote

		// data from the file's last CheckSumLength 20 bytes
		private Boolean ReadCheckSum() { 
			Boolean success = false;
			FileInfo fi = new FileInfo(this.pathToFirmwareFile);
			BinaryReader br = new BinaryReader(
				File.Open(this.pathToFirmwareFile, System.IO.FileMode.Open, FileAccess.Read, FileShare.Read));
			try {
				success = ReadCheckSumHash(br, out ReadHash);
			} // end try
			finally {
				br.Close();
			} // end finally
			return success;
		} // end ReadCheckSum

		private static bool ReadCheckSum(byte[] dataBytes, out byte[] readHash) {
			bool success = false;
			BinaryReader br = new BinaryReader(new MemoryStream(dataBytes));
			try {
				success = ReadCheckSumHash( br, out readHash );
			} // end try
			finally {
				br.Close();
			} // end finally
			return success;
		} // end ReadCheckSum

		private static bool ReadCheckSumHash(BinaryReader br, out byte[] hashVariable) {
			hashVariable = new byte[20];
			br.BaseStream.Seek(- 20, System.IO.SeekOrigin.End);
			for(int i = 0; i < 20; i++)
				hashVariable[i] = br.ReadByte();
			return true;
		}
		
		private Boolean CompareCheckSum_SHA1(){
			byte[] checkSum = ComputeCheckSum_SHA1(this.ReadFile(true, true,
				true));

		    // small stackoverflow about memcmp
  			// http://stackoverflow.com/questions/43289/comparing-two-byte-arrays-in-net
			int i = 0;
			Boolean same;
			for (; i < 20; i++) {
				if (checkSum[i] != this.ReadHash[i])
					break;   //... it's broken, cause loop to break anyway    
			}
			same = (i == 20);
			return same;
		} // end CompareCheckSum

		public static bool CompareCheckSum_SHA1( byte[] originalData, byte[] readHash ) {
			BinaryReader br = new BinaryReader(new MemoryStream(originalData));
			byte[] fileData = ReadFile(originalData.Length, br, true,
				true, true);
			br.Close();  
			byte[] checkSum = ComputeCheckSum_SHA1(fileData);

		    // small stackoverflow about memcmp
  			// http://stackoverflow.com/questions/43289/comparing-two-byte-arrays-in-net
			int i = 0;
			Boolean same;
			for (; i < 20; i++) {
				if (checkSum[i] != readHash[i])
					break;   //... it's broken, cause loop to break   
			}
			same = (i == 20);
			return same;
		}

		/// <summary>
		/// maxBytesToTest cannot exceed 20
		/// </summary>
		public static Boolean TestRawDataCheckSum_SHA1( byte[] originalData, byte[] testHash,
			uint maxBytesToTest ) {
			uint maximumBytesToTest = Math.Min( 20, maxBytesToTest );
			byte[] checkSum = ComputeCheckSum_SHA1( originalData );
		    // small stackoverflow about memcmp
  			// http://stackoverflow.com/questions/43289/comparing-two-byte-arrays-in-net
			int i = 0;
			Boolean same;
			for (; i < maximumBytesToTest; i++) {
				if (checkSum[i] != testHash[i])
					break;   //... it's broken, cause loop to break  
			}
			same = (i == maximumBytesToTest);
			return same;
		} // end TestRawDataCheckSum_SHA1

		public static Boolean TestRawDataCheckSum_SHA256( byte[] originalData, byte[] testHash,
			uint maxBytesToTest ) {
			uint maximumBytesToTest = Math.Min( 20, maxBytesToTest );
			byte[] checkSum = ComputeCheckSum_SHA256( originalData );
		    // small stackoverflow about memcmp
  			// http://stackoverflow.com/questions/43289/comparing-two-byte-arrays-in-net
			int i = 0;
			Boolean same;
			for (; i < maximumBytesToTest; i++) {
				if (checkSum[i] != testHash[i])
					break;   //... it's broken, cause loop to break  
			}
			same = (i == maximumBytesToTest);
			return same;
		} // end TestRawDataCheckSum_SHA256

	#endregion

		public const bool EXPECT_SECTIONS = true;
		public const bool EXPECT_WITHOUT_SECTIONS = ! EXPECT_SECTIONS;

		const ushort LAST_KNOWN_MAJOR = 0;
		const ushort LAST_KNOWN_MIDDLE = 0;
		const ushort LAST_KNOWN_MINOR = 81;

	#region private fields
		private String pathToFirmwareFile;
		private bool recognized;
		private bool checkSumOk;
		private string lastError = "";
		private bool headerSectionsRead;
		private bool readFailure;
		private FileHeader fileHeader;
		private RomulusFirmwareFileStamp fileStamp;
		private const int MAX_SECTIONS = 25;
		private const int NotesSizeinBytes = 255;
		private byte[] ReadHash;  // file's hash

		private byte[] note;   

		private System.Text.ASCIIEncoding ascii = new
			System.Text.ASCIIEncoding();
	#endregion
} // end class FirmwareInformation
} // end namespace
