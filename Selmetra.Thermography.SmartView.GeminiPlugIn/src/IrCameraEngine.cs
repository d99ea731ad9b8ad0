#if !MODULE_PROBE
using System;
using System.IO;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;
using System.Text;
using System.Threading;
using System.Runtime.Serialization;
using System.Text.RegularExpressions;


namespace Selmetra.Thermography.SmartView.GeminiPlugIn
{
    public struct SDDirectoryEntry
    {
        int length;
        string filename;
        DateTime timestamp;

        public int Length {
            get { return length; }
        }

        public string Filename {
            get { return filename; }
        }

        public DateTime Timestamp {
            get { return timestamp; }
        }

        public bool IsDirectory {
            get { return length < 0; }
        }

        public bool IsFilename {
            get { return length >= 0; }
        }
  
        public SDDirectoryEntry(DateTime timestamp, int length, string filename) {
            this.timestamp = timestamp;
            this.length    = length;
            this.filename  = filename;
        }

        public SDDirectoryEntry(DateTime timestamp, string dirName) {
            this.timestamp = timestamp;
            this.length = -1;
            this.filename = dirName;
        }

        public override string ToString() {
            if(IsDirectory) {
                return Filename + "\t<DIR>\t" + Timestamp.ToString();
            } else {
                return Filename + "\t" + Length.ToString() + "\t" + Timestamp.ToString();
            }
        }

        public string[] ToStringArray() {
            if(IsDirectory) {
                return new string[] {
                    Filename,
                    Timestamp.ToString(),
                    "<DIR>"
                };
            } else {
                return new string[] {
                    Filename,
                    Timestamp.ToString(),
                    Length.ToString()
                };
            }
        }
    }

    public abstract class IrEngine
    {
        /// <summary>
        /// Default timeout for most commands, in milliseconds.
        /// </summary>
        public const int ShortCommandTimeout = 1500;
        public IrEngine() { }

        public int Tick
        {
            get {
                SendCommand(":tick");
                string s = ReadLine(ShortCommandTimeout);
                int tick = ParseLineInt32(s, "Tick");
                return tick;
            }
        }

        public void Open() { }
        public void Close() { }
        public string ReadLine() { return string.Empty; }
        public string ReadLine(int ms) { return ReadLine(); }
        public void IdleInput(int ms) { }


        public void Write(string text) { }
        public void WriteLine(string line) { }
        public void SendCommand(string command) {
            Open();
            WriteLine(command);
        }


        public void SendCommand(string format, params object[] args) {
            string command = string.Format(format, args);
            SendCommand(command);
        }


/// <summary>
/// parse response string from a get variable command--return the equals sign value, e.g. for response
/// of "DSP_REV = 1234" return the string "1234"
/// </summary>
/// <param name="line"></param>
/// <param name="expectedPrefix"></param>
/// <returns></returns>
        public string ParseLineString(string line, string expectedPrefix) {
            if(expectedPrefix == null || line.StartsWith(expectedPrefix, StringComparison.CurrentCultureIgnoreCase)) {
                int equals = line.IndexOf('=');
                if(equals >= 0) {
                    return line.Substring(equals + 2);
                }
            }

            throw new InvalidDataException("Unexpected camera response: " + line + " (expected " + expectedPrefix + "...)");
        }

        public uint ParseLineUInt32(string line, string expectedPrefix) {
            string x = ParseLineString(line, expectedPrefix);
            // VHDL often sends hex including a leading 0x
            if (x.StartsWith("0x")) {
                return uint.Parse(x.Substring(2), System.Globalization.NumberStyles.HexNumber);
            } else {
                return uint.Parse(x, System.Globalization.NumberStyles.HexNumber);
            }
        }

        public int ParseLineInt32(string line, string expectedPrefix) {
            return (int)ParseLineUInt32(line, expectedPrefix);
        }

        public float ParseLineFloat(string line) {
            if (line.StartsWith("0x")) {
                line = line.Substring(2);
            }
            byte[] bytes = BitConverter.GetBytes(uint.Parse(line, System.Globalization.NumberStyles.HexNumber));
            return BitConverter.ToSingle(bytes, 0);
        }

        /// <summary>
        /// Floating point (32 bit IEEE single) numbers can be evaluated. In this prompt, we need to send them as 32 bit hex in order to emulate and match firmware
        /// Send a float as reinterpreted as a uint.
        /// </summary>
        /// <param name="f">a single precision float</param>
        /// <returns>a 32 bit uint, the original float bits reinterpretted as uint</returns>
        public uint ConvertFloatParameterToHex(float f) {
            byte[] floatbytes = BitConverter.GetBytes(f);
            uint result = BitConverter.ToUInt32(floatbytes, 0);
            return result;
        }


        public void SetVariable(string name, string value) {
            SendCommand(":set " + name + " " + value);
            ReadLine(ShortCommandTimeout);
        }


        public void SetVariable(string name, uint value) {
            SetVariable(name, value.ToString("x"));
        }


        public void SetVariable(string name, int value) {
            SetVariable(name, (uint)value);
        }
        public void SetVariable(string name, string format, params object[] args) {
            string value = string.Format(format, args);
            SetVariable(name, value);
        }

        public string GetVariableString(string name) {
            SendCommand(":get " + name);
            string s = ReadLine(ShortCommandTimeout);
            return ParseLineString(s, null);
        }


        public int GetVariableInt32(string name) {
            SendCommand(":get " + name);
            string s = ReadLine(ShortCommandTimeout);
            return ParseLineInt32(s, null);
        }


        public uint GetVariableUInt32(string name) {
            SendCommand(":get " + name);
            string s = ReadLine(ShortCommandTimeout);
            return ParseLineUInt32(s, null);
        }
        /// <summary>
        /// peek 32 bit value, 16 bit address space.
        /// </summary>
        /// <param name="address"></param>
        /// <returns>value read</returns>
        public virtual uint PeekUInt32(int address) {
            SendCommand(":rd " + address.ToString("x"));
            string s = ReadLine(ShortCommandTimeout);
            return ParseLineUInt32(s, "Read");
        }


        public virtual int PeekInt32(int address) {
            return (int)PeekUInt32(address);
        }


        public virtual void Poke(int address, int value) {
            SendCommand(":wr " + address.ToString("x") + " " + value.ToString("x"));
            string s = ReadLine(ShortCommandTimeout);
            ParseLineInt32(s, "Write");
        }


        public virtual void Poke(int address, uint value) {
            Poke(address, (int)value);
        }


        public bool PeekBit(int address, int bit) {
            return Bit.Get(PeekInt32(address), bit);
        }


        public void PokeBit(int address, int bit, bool state) {
            int peeked = PeekInt32(address);
            int updated = Bit.SetInt32(peeked, bit, state);
            if(updated != peeked) {
                Poke(address, updated);
            }
        }


        public byte[] MemoryRead(int startAddress, int numBytes) {
            return null;
        }


        public string MemorySha1(int startAddress, int numBytes) {
            SendCommand(":mem sha1 {0:x} {1:x}", startAddress, numBytes);
            bool ackOrNack = WaitAckNak(ShortCommandTimeout);
            if(!ackOrNack) {
                throw new IOException("got NAK on memory SHA1 command");
            }
            return ReadLine(ShortCommandTimeout);
        }


        public void MemoryWrite(int startAddress, byte[] data) {
        }


        public void MemoryFill(int startAddress, int numBytes, byte value) {
            SendCommand(":mem fill {0:x} {1:x} {2:x}", startAddress, numBytes, value);
            bool ackOrNack = WaitAckNak(ShortCommandTimeout);
            if(!ackOrNack) {
                throw new IOException("got NAK on memory fill command");
            }
        }


        public void MemoryCopy(int sourceAddress, int destinationAddress, int numBytes) {
            SendCommand(":mem copy {0:x} {1:x} {2:x}", destinationAddress, sourceAddress, numBytes);
            bool ackOrNack = WaitAckNak(ShortCommandTimeout);
            if(!ackOrNack) {
                throw new IOException("got NAK on memory copy command");
            }
        }


        public virtual bool Ping() {
            return Ping(ShortCommandTimeout);
        }


/// <summary>
///  poke the engine to give a prompt--return true if we get one.
/// </summary>
/// <param name="ms"></param>
/// <returns></returns>
        public bool Ping(int ms) {
            try {
                SendCommand(":");
                if(!WaitAckNak(ms)) {
                    return false;
                }
            } catch {
                return false;
            };
            return true;
        }

        /// <summary>
        /// Waits for an ACK or NAK response to a command.
        /// </summary>
        /// <param name="ms">how long to wait</param>
        /// <returns>true for ACK, false for NAK or timeout</returns>
        public bool WaitAckNak(int ms) {
            return false;
        }
    }


    public abstract class IrCameraEngine : IrEngine
    {
        public enum BackLightFlag
        {
            Off       = 0,
            Auto      = 1,
            HighBright = 2
        };
        #region constants
        /// <summary>
        /// used when engine communicating through a Test Motherboard
        /// </summary>
        public const int DefaultBaudRateForTMB = 115200; 
        public const int DefaultBaudRate = 921600;
        public const int MaximumBaudRate = 3000000;

        protected const int SHORT_TIMEOUT = 500;
        protected const int RADIO_TIMEOUT = 2000;
        protected const int FINE_TIMEOUT = 15000;
        protected const int SD_OPERATION_TIMEOUT = 3000;
        protected const int SOUND_TIMEOUT = 15000;

        #endregion

        protected StringCallback xmodemCallback;
        protected StringCallback dumpToGuiTextCallBack;

        /// <summary>
        /// useful to quickly find whether an ROI was actually changed, before sending
        /// it downstream in IrController
        /// </summary>
        protected Rectangle lastRoi;

        #region engine and camera power control and information (abstract)

        /// <summary>
        /// attempt communications with instrument--if we find it we return
        /// if not, we exit with an exception/error
        /// the maxSeconds parameter is used to cycle power multiple times looking for a response
        /// </summary>
        public abstract void TurnOnCamera(int maxSeconds);


        public abstract void TurnOffCamera(int maxSeconds);


        public abstract bool FindBaud();


        public abstract CameraSerialNumber GetSerial();


        public abstract void WaitForComm(int maxSeconds, bool findBaud);


        public abstract void WaitForComm(int maxSeconds);


        public abstract int FrameCount
        {
            get;
        }
   


        public abstract string FTDISerialNumber
        {
            get;
            set;
        }


        public abstract bool ChargerPause
        {
            set;
        }

        public abstract double ReadSensor(int num);


        public abstract StringCallback XferCallBack
        {
            set;
        }

        public abstract StringCallback GuiWriteLineCallBack
        {
            set;
        }


        public abstract string Power
        {
            get;
        }


        public abstract bool PowerControl
        {
            get;
            set;
        }


        public abstract bool PowerFeedback
        {
            get;
        }

        public abstract bool Shutter
        {
            get;
            set;
        }

        public abstract ushort ReadVersion(int num);

        public abstract ushort DspRev
        {
            get;
        }

        public abstract string DspRevString
        {
            get;
        }


        public abstract string FpgaRevString
        {
            get;
        }


        #endregion


        #region camera commands (abstract)
        public abstract int FirstFine
        {
            get;
        }

        public abstract bool AutoFine
        {
            get;
            set;
        }

        public abstract int Range { get; set; }


        public abstract int Ranges { get; }


        public abstract bool AutoRange
        {
            get;
            set;
        }


        public abstract bool RawMode
        {
            get;
            set;
        }


        public abstract CameraInfo_Gemini GetCameraInfo();


        // Backwards-compatible version. OBSOLETE. DON'T USE.
        public abstract void GetCameraInfo(out uint engineNumber, out ushort model, out uint cameraNumber,
            out int configNumber);


        public abstract void SetCameraInfo(uint engineNumber, ushort cameraModel, uint cameraNumber,
            int hwConfigId);


        public abstract void FlashProgram(FirmwareElement element);


        #region VHDL commands (abstract)
        public abstract void Reset();


        public abstract void FineOffsets();


        public abstract void SetRoiFull();


        public abstract void SetRoiCenter(int xs, int ys);


        public abstract void SetRoi(int xo, int yo, int xs, int ys);


        public abstract void SetVLRoi(int xo, int yo, int xs, int ys);


        public abstract BackLightFlag Backlight
        {
            set;
        }


        public abstract bool SaveFilesAsIS2
        {
            set;
        }


        public abstract DateTime DateTime
        {
            get;
            set;
        }

        public abstract bool SDCardIsPresent
        {
            get;
        }
        #endregion
        #endregion


        public abstract bool Detect(int p);


        public IrCameraEngine() { }


        public override string ToString() {
            return "IrCameraEngine: " + base.ToString();
        }


        public void SetRoi128x96() {
            SetRoiCenter(128, 96);
        }


        public void SetRoiCenter(Size s) {
            SetRoiCenter(s.Width, s.Height);
        }


        public void SetRoi(Rectangle r) {
            SetRoi(r.Left, r.Top, r.Width, r.Height);
        }


        public virtual void TakePicture() {
            SendCommand(":pic");
            bool ackOrNack = WaitAckNak(SHORT_TIMEOUT);
            if(!ackOrNack) {
                throw new IOException("Picture request failed.");
            }
        }            


        /// <summary>
        /// 
        /// </summary>
        /// <param name="eraseFile">ensures that any IS2 file already on the engine is removed prior to taking shot and downloading</param>
        /// <returns></returns>
        public virtual byte[] CaptureAndDownloadIS2(bool eraseFile) {
            DateTime start = DateTime.Now;
            DateTime = start;
            int nFilesBefore = 0;
            
            // find out how many IS2's are on the card
            try {
                SDChangeDir("/images/TI_00000");
                List<SDDirectoryEntry> dir = SDGetDirectory();
                nFilesBefore = dir.Count;
            } catch (IOException) { }

            // take a picture
            TakePicture();

            List<SDDirectoryEntry> directory = null;
            // wait until we find a new IS2 in the directory (or give up)--give the engine time to write it to the SD card
            int nFilesAfter;
            do {
                TimeSpan time = DateTime.Now - start;
                // give up if we can't seem to find that file on the card
                if(time.TotalSeconds > (double)FINE_TIMEOUT/1000.0) {
                    throw new TimeoutException("Timeout waiting for IS2 file to show up on SD card");
                }
                Thread.Sleep(100);

                nFilesAfter = 0;
                try {
                    SDChangeDir("/images/TI_00000");
                    directory = SDGetDirectory();
                    nFilesAfter = directory.Count;
                } catch (IOException) { }

            } while (nFilesAfter <= nFilesBefore);

            SDDirectoryEntry de = directory[directory.Count - 1];

            bool result = SDOpen(de.Filename);

            if (!result) throw new IOException("Unable to open new image on SD card.");

            byte[] tempBuffer = SDRead(0, de.Length);

            if (tempBuffer == null)
                throw new IOException("couldn't download IS2 file");

            SDRemoveFile(de.Filename);

            return tempBuffer;
        }

        #region transactional SD command results


        protected virtual bool SDEnumerate
        {
            get {
                SendCommand(":get UI_SD_ENUM");
                string s = ReadLine(SD_OPERATION_TIMEOUT);
                return ParseLineInt32(s, "UI_SD_ENUM") != 0;
            }
            set {
                SendCommand(":set UI_SD_ENUM " + (value ? "1" : "0"));
                string s = ReadLine(SD_OPERATION_TIMEOUT);
                ParseLineInt32(s, "UI_SD_ENUM");
            }
        }


        public virtual void EnumerateSdCard() {
            SDEnumerate = true;

            DateTime now = DateTime.Now;

            while(SDEnumerate) {
                System.Threading.Thread.Sleep(50);

                TimeSpan elapsed = DateTime.Now - now;

                // Don't know exactly why, but ROIC SD Enumerate can take more time than SD_OPERATION_TIMEOUT = 3 seconds.
                // In the case of Sirius, SD_OPERATION_TIMEOUT = 15 seconds recommended.
                if(elapsed.TotalSeconds > 15) {
                    throw new TimeoutException("SD enumeration timed out (still going after 15 seconds)");
                }
            }
        }


        public virtual bool SDOpen(string filename) {
            SendCommand(":sd open " + filename);
            return WaitAckNak(SD_OPERATION_TIMEOUT);
        }


        public virtual byte[] SDRead(int addr, int len) {
            return null;
        }


        public virtual bool SDWrite(int addr, int len, bool changeFileSize, byte[] buffer) {
            return false;
        }


        // ask the ROIC to save the image at the '128x96 image buffer'
        // the 'value' to supply is the hex offest from the 128x96 image buffer (from 0), and the count of the values to 
        // be saved
        public virtual bool SDSave(int addr, int len) {
            bool ack = false;
            try {
                SendCommand(":sd save " + addr.ToString("x8") + " " + len.ToString("x8"));
                ack = WaitAckNak(SD_OPERATION_TIMEOUT);
            } catch {
                ack = false;
            }
            return ack;
        }


        protected virtual void SDWaitAckNak() {
            string s = ReadLine(SD_OPERATION_TIMEOUT);
            if(s == "ACK") {
                return;
            } else if(s == "NAK") {
                throw new IOException("got NAK on SD command");
            } else {
                // Empty the command response
                ReadLine(50);
                throw new IOException("SD Command Failure (expected ACK or NAK): " + s);
            }
        }


        public virtual void SDChangeDir(string path) {
            string[] dirs = path.Split(new char[] { '\\', '/' }, System.StringSplitOptions.RemoveEmptyEntries);

            if(path.StartsWith(@"\") || path.StartsWith(@"/")) {
                SendCommand(@":sd cd \");
                SDWaitAckNak();
            }

            foreach(string d in dirs) {
                SendCommand(":sd cd " + d);
                SDWaitAckNak();
            }
        }


        /// <summary>
        /// gets a string containing the 'directory' and 'free space' situation in the current directory
        /// </summary>
        /// <returns>empty string if no response, or unable to parse</returns>
        public virtual string SDDoDir() {
            StringBuilder sb = new StringBuilder();
            try {
                SendCommand(":sd ls");
                while(true) {
                    string s = ReadLine(SD_OPERATION_TIMEOUT);
                    if(s.Length == 0) continue; // ignore blank lines

                    if(sb.Length > 0) {
                        sb.Append('\n');
                    }

                    sb.Append(s);

                    if(s.Contains(" Dir(s)") && s.Contains("bytes free")) {
                        break;
                    }
                }
            } catch { }
            return sb.ToString();
        }


        /// <summary>
        /// Parses result of sd ls.
        /// </summary>
        /// <returns></returns>
        public virtual List<SDDirectoryEntry> SDGetDirectory() {
            List<SDDirectoryEntry> result = new List<SDDirectoryEntry>();

            Regex dirRegex = new Regex(@"^(\d\d\/\d\d\/\d\d\d\d[ \t]+\d\d\:\d\d\:\d\d)[ \t]+\<DIR\>[ \t]+(.*)$");
            Regex fileRegex = new Regex(@"^(\d\d\/\d\d\/\d\d\d\d[ \t]+\d\d\:\d\d\:\d\d)[ \t]+(\d+)[ \t]+(.*)$");

            System.IFormatProvider invariantCulture = new System.Globalization.CultureInfo("en-US", true);

            SendCommand(":sd ls");
            while(true) {
                string s = ReadLine(SD_OPERATION_TIMEOUT);
                if(s.Length == 0) continue; // ignore blank lines

                // capture the timestamp and directory name
                Match dm = dirRegex.Match(s);
                if(dm.Success) {

                    DateTime time = default(DateTime);

                    try {
                        time = DateTime.Parse(dm.Groups[1].Captures[0].Value, invariantCulture, System.Globalization.DateTimeStyles.AllowInnerWhite);
                    } catch { }

                    string lfn = dm.Groups[2].Captures[0].Value;

                    result.Add(new SDDirectoryEntry(time, lfn));
                } else {
                    // capture the timestamp, filesize, and filename
                    Match fm = fileRegex.Match(s);
                    if(fm.Success) {
                        DateTime time = default(DateTime);

                        try {
                            time = DateTime.Parse(fm.Groups[1].Captures[0].Value, invariantCulture, System.Globalization.DateTimeStyles.AllowInnerWhite);
                        } catch { }

                        int size = int.Parse(fm.Groups[2].Captures[0].Value);
                        string lfn = fm.Groups[3].Captures[0].Value;

                        result.Add(new SDDirectoryEntry(time, size, lfn));
                    } else if(s.Contains(" Dir(s)") && s.Contains("bytes free")) {
                        break;
                    }
                }

            }

            return result;
        }


        /// <summary>
        /// returns the directory listing from the ROIC SD card,
        /// filtered on the pattern
        /// </summary>
        /// <param name="pattern">regular expression pattern to match against each filename</param>
        /// <returns></returns>
        public virtual List<SDDirectoryEntry> SDGetDirectory(string pattern) {
            List<SDDirectoryEntry> filteredList = new List<SDDirectoryEntry>();
            List<SDDirectoryEntry> fullList = SDGetDirectory();
            foreach(SDDirectoryEntry entry in fullList) {
                Match m = Regex.Match(entry.Filename, @"^"+pattern+"$", System.Text.RegularExpressions.RegexOptions.IgnoreCase);
                if(m.Success) {
                    filteredList.Add(entry);
                }
            }
            return filteredList;
        }


        /// <summary>
        /// create an empty file in the current directory
        /// </summary>
        /// <param name="filename"></param>
        /// <returns></returns>
        public virtual bool SDCreateFile(string filename) {
            bool ack = false;
            try {
                SendCommand(":sd createfile " + filename);
                ack = WaitAckNak(1000);
            } catch {
                ack = false;
            }
            return ack;
        }


        /// <summary>
        /// read a file from the ROIC SD card and write it on the disk
        /// Takes care of opening the file on the card.
        /// Current directory needs to be the one w/ the file
        /// </summary>
        /// <param name="fileName">where to write the file</param>
        /// <param name="fileLength">byte count to pull from the file</param>
        public virtual void SDReadFile(FileInfo fileName, int fileLength) {
            if(SDOpen(fileName.Name)) {
                byte[] localBuffer = SDRead(0, fileLength);
                using(FileStream fs = new FileStream(fileName.FullName, FileMode.Create)) {
                    fs.Write(localBuffer, 0, fileLength);
                    fs.Close();
                }

            } else {
                throw new IOException("Unable to open file " + fileName.Name + " on camera");
            }
        }


        /// <summary>
        /// Returns True if the file exists in the current directory
        /// </summary>
        /// <param name="filename"></param>
        /// <returns></returns>
        public virtual bool SDFileExists(string filename) {
            foreach(SDDirectoryEntry d in SDGetDirectory()) {
                if(d.Filename.Equals(filename, StringComparison.CurrentCultureIgnoreCase)) {
                    return true;
                }
            }
            return false;
        }


        /// <summary>
        /// builds a file and puts it on the sd card in the current directory.
        /// Takes care of creating the file and opening it.
        /// </summary>
        /// <param name="file"></param>
        public virtual void SDWriteFile(FileInfo file) {
            SDWriteFile(file.Name, File.ReadAllBytes(file.FullName));
        }


        public virtual void SDWriteFile(string filename, byte[] data) { 
            SendCommand(":sd createfile " + filename);
            if(!WaitAckNak(1000)) {
                throw new IOException("got NAK on :sd createfile command");
            }

            if((data != null) && (data.Length >= 0)) {
                SDWrite(0, data.Length, true, data);
            }
        }


        public virtual void SDMkdir(string dirName) {
            SendCommand(":sd mkdir " + dirName);
            SDWaitAckNak();
        }


        /// <summary>
        /// Remove the named file from the current directory on the card
        /// </summary>
        /// <param name="filename"></param>
        public virtual void SDRemoveFile(string filename) {
            SendCommand(":sd delete " + filename);
            if(!WaitAckNak(SD_OPERATION_TIMEOUT)) {
                throw new IOException("got NAK on SD delete command");
            }
        }


        /// <summary>
        /// Remove all the files in the current directory too
        /// </summary>
        /// <param name="directory"></param>
        public virtual void SDRemoveDir(string directory) {
            if(directory == "..") {
                return;
            } else if(directory != ".") {
                SDChangeDir(directory);
            }

            List<SDDirectoryEntry> dirList = SDGetDirectory();

            // first delete all the files in this directory
            //   SmarTask documentation recommends doing this before recursing into subdirs
            foreach(SDDirectoryEntry de in dirList) {
                if(de.IsFilename) {
                    SDRemoveFile(de.Filename);
                }
            }

            // now erase all the subdirectories in this directory
            foreach(SDDirectoryEntry de in dirList) {
                if(de.IsDirectory && (de.Filename != ".") && (de.Filename != "..")) {
                    SDRemoveDir(de.Filename);
                }
            }
            if((directory != ".") && (directory != @"\") && (directory != "/")) {
                SDChangeDir("..");
                SDRemoveFile(directory);
            }
        }


        /// <summary>
        /// removes the file or directory with the given name from the current directory on the
        /// card
        /// </summary>
        /// <param name="fileOrDirectory"></param>
        public virtual void SDRemove(string fileOrDirectory) {
            foreach(SDDirectoryEntry d in SDGetDirectory()) {
                if(d.Filename.Equals(fileOrDirectory, StringComparison.CurrentCultureIgnoreCase)) {
                    if(d.IsFilename) {
                        SDRemoveFile(fileOrDirectory);
                        return;
                    } else {
                        SDRemoveDir(fileOrDirectory);
                        return;
                    }
                }
            }

            throw new IOException("'" + fileOrDirectory + "' not found--can not remove");
        }


        /// <summary>
        /// Remove all the files and directories beneath the specified path
        /// </summary>
        /// <param name="path"></param>
        public virtual void SDEmptyDir(string path) {
            SDChangeDir(path);
            SDRemoveDir(".");
        }


        /// <summary>
        /// Remove all files and directories from the camera card 
        /// </summary>
        public virtual void SDEmptyCard() {
            SDRemoveDir(@"/"); // ROIC2 SD_ERASE /**/ generates an ERROR:INVALID PATH text response
        }
        #endregion


        protected virtual void SetStatus(string status) {
            if(xmodemCallback != null) {
                xmodemCallback(status);
            }
        }


        protected virtual void WriteLineToGui(string status) {
            Trace.WriteLine(status);
        }


        protected virtual void HandlePowerCycle() {
            const double MaxSeconds = 20;
            
            SetStatus("Waiting for power off");

            DateTime start = DateTime.Now;
            while(PowerFeedback) {
                // Not sure why, but most Geminis are taking in between 19.5-20 seconds to go off
                if((DateTime.Now - start).TotalSeconds > MaxSeconds) {
                    throw new TimeoutException("timeout waiting for camera to turn off after reset command");
                }
                System.Threading.Thread.Sleep(10);
            }

            SetStatus("Waiting for power on");
            DateTime now2 = DateTime.Now;
            while(!PowerFeedback) {
                if((DateTime.Now - now2).TotalSeconds > MaxSeconds) {
                    throw new TimeoutException("timeout waiting for camera to turn on after reset command");
                }
                System.Threading.Thread.Sleep(10);
            }

            Defaults();
            WaitForComm(10);
        }



        /// <summary>
        /// reset ROIC to all default conditions (repeatable)
        /// </summary>
        public virtual void Defaults() {
            lastRoi = new Rectangle();
        }
       
        public virtual void SetBaud(int bps) {
        }


        public virtual int BaudRate
        {
            get {
                return 0;
            }
            set {
                SetBaud(value);
            }
        }


        public virtual bool Detect() {
            Open();
            return FindBaud();
        }

        


protected virtual byte[] padTheBufferForXModem(byte[] buffer) {
			int n = buffer.Length;
			int m = n / 1024;

			// which is more space efficient?
			// a. extend the buffer to include the stuffing, and have it transmitted in one go
			// b. don't worry about the stuffing, blast it in as is and when you get to the end,
			//    blast the stuffing in on it's own via a different write()
			// for now, I went with the former, but...
			if((m * 1024) == n) {
				return buffer;
			}

			byte[] newBuffer = new byte[m * 1024 + 1024];
			for(int i = 0; i < n; i++) {
				newBuffer[i] = buffer[i];
			}

			return newBuffer;
		}


        public virtual bool FlashMSPWrite(int addr, byte[] buffer, bool reset)
        {
            return false;
        }


        public virtual bool FlashMSPWrite(int addr, byte[] buffer)
        {
            return FlashMSPWrite(addr, buffer, true);
        }


        public virtual void FlashProgramMsp(int address, byte[] data, bool reset)
        {
        }


        public virtual byte[] FlashMSPRead(int addr, int len)
        {
            return null;
        }
    }

/// <summary>
/// deprecated--remove soon
/// </summary>
    [DataContract]
    public class JsonCameraInfo_Rev3
    {
        [DataMember] public string engine_serial_number;
        [DataMember] public string camera_serial_number;
        [DataMember] public int camera_hardware_config;
        /// <summary>
        /// added to this structure for future use--moving towards this structure for all data we need to manage
        /// the camera properly
        /// </summary>
        [DataMember] public int camera_frame_rate;
    }

    [DataContract]
    public class JsonCameraInfoRequest_Gemini_Rev3
    {
        [DataMember] public string gemini_serial_number;
        [DataMember] public string camera_serial_number;
        [DataMember] public int camera_hardware_config;
        [DataMember] public string key;

        public JsonCameraInfoRequest_Gemini_Rev3()
        {
        }


        public JsonCameraInfoRequest_Gemini_Rev3(JsonCameraInfo_Rev3 camInfo)
        {
            key = string.Empty;
            gemini_serial_number = camInfo.engine_serial_number;
            camera_serial_number = camInfo.camera_serial_number;
            camera_hardware_config = camInfo.camera_hardware_config;
        }

        public JsonCameraInfo_Rev3 ToJsonCameraInfo_Rev3()
        {
            return new JsonCameraInfo_Rev3
            {
                engine_serial_number = this.gemini_serial_number,
                camera_serial_number = this.camera_serial_number,
                camera_hardware_config = this.camera_hardware_config
            };
        }
    }

    [DataContract]
    public class JsonCameraInfoRequest_Aurora_Rev3
    {
        [DataMember] public string aurora_serial_number;
        [DataMember] public string camera_serial_number;
        [DataMember] public int camera_hardware_config;
        [DataMember] public string key;

        public JsonCameraInfoRequest_Aurora_Rev3()
        {
        }


        public JsonCameraInfoRequest_Aurora_Rev3(JsonCameraInfo_Rev3 camInfo)
        {
            key = string.Empty;
            aurora_serial_number = camInfo.engine_serial_number;
            camera_serial_number = camInfo.camera_serial_number;
            camera_hardware_config = camInfo.camera_hardware_config;
        }

        public JsonCameraInfo_Rev3 ToJsonCameraInfo_Rev3()
        {
            return new JsonCameraInfo_Rev3
            {
                engine_serial_number   = this.aurora_serial_number,
                camera_serial_number   = this.camera_serial_number,
                camera_hardware_config = this.camera_hardware_config
            };
        }
    }
}
#endif
