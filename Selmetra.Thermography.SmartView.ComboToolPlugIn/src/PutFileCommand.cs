using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace Selmetra.Thermography.SmartView.ComboToolPlugIn
{
    /// <summary>
    /// Builds the byte stream for a serial PUTFILE upload: a length frame, the command text, the
    /// raw file bytes and a closing CR.
    /// </summary>
    public static class PutFileCommand
    {
        public const string COMMAND_NAME = "PUTFILE";

        /* -------------------------------  PROTOCOL EXPLAINED  ----------------------------------
         * To transfer a file to the camera, the command is not sent as a standalone ASCII
         * command - unlike every other interface command.
         * Because a file could be arbitrarily large there must be a designated size ahead
         * of transfer.  This is not unusual with file transfer over bytestreams, TCP/IP or 
         * similar since it's well-understood where a file begins and ends on the other end.
         * However a serial interface - like the one used by the ComboTool - is not as well 
         * understood in that sense.
         * All serial commands reply with a terminating CR byte 0x0D to indicate the end of a command.
         * The client will send the command,and the DMI only listens for the CR and then responds.
         * With no CR terminator, the DMI will read every byte in the serial buffer until the CR 
         * byte - as well as the file size - is there.  Every byte in the  buffer is the input to 
         * the command parser.
         * For this reason, it's vital to be able to know how many bytes input there will be.
         * Of course the file size is going to be a variable number and thus try as we might,
         * we do not know in advance how many digits the header will need to communicate.
         * This was understood ahead of design, and thus the "encapsulation" protocol was
         * conceived for when file transfers would be enabled.
         * Since command execution is largely modal (i.e. while one command is being computed upon
         * in the DMI, no new command can enter the buffer until after the prior command has
         * completed)... a header is sent.  This header describes how many bytes are yet to come in
         * the next command, which is exactly the size of the PUTFILE command, the file contents,
         * and the terminating CR byte.
         * Because the header data length... is variable.. ! ..there is a three part scheme.
         * First we send a 7-bit wide binary start byte "frame marker" of value 0x0C.
         * Second we send a 1-digit printable ascii number equal to the number of digits we
         * expect in the file size.  This way ahead of serial reception we can know where file
         * data transmission shall start and end.
         * Lastly we send a series of ASCII printable characters, equal to the number of byte
         * to be read in from the DMI serial buffer.
         * 
         * [FRAME_MARKER         NumberOfDigits    Byte count]   [Next command...]
         * (1 byte - 0x0C)       (1 byte)          (N bytes)     [bytestream]
         * 
         * For example, to upload a file named HELLO2 with 100,000 bytes:
         * header = [0C,6,100028]
         * command= "PUTFILE 'HELLO2',T,#6100000" + file data + '\r'
         * 
        */

        public enum WriteMode { Truncate, Append };
        /// <summary>
        /// Indexed by the WriteMode value, so it must keep the enum's order (Truncate = 0 → 'T',
        /// Append = 1 → 'A') and grow with it.
        /// </summary>
        private static char[] WriteModeCode = new char[]{'T','A'};

        public static int NumberOfDigits(int number)
        {
            // Log10(0) is negative infinity, so zero is handled here. It still takes one digit.
            if (number == 0)
                return 1;
            // For positive numbers, e.g. 100000 gives floor(5 + 1) = 6.
            return (int)System.Math.Floor(System.Math.Log10(number) + 1 );
        }
        /// <summary>
        /// Constructs the header needed to send this command with serial port.
        /// </summary>
        /// <param name="commandHeader"></param>
        /// <param name="fileSize"></param>
        /// <param name="commandFooter"></param>
        /// <returns></returns>
        public static List<byte> BuildProtocolHeader(List<byte> commandHeader, int fileSize, List<byte> commandFooter)
        {
            var bytestreamHeader = new StringBuilder();
            // The frame marker must come first so the DMI knows a length frame follows instead of
            // a CR-terminated command.
            bytestreamHeader.Append((char)0x0C);
            // This counts every byte after the frame, including the CR footer. For HELLO2 with
            // 100000 bytes it is 27 + 100000 + 1 = 100028.
            int totalBytes = commandHeader.Count() + fileSize + commandFooter.Count();
            // The digit count goes before the value so the receiver knows where the count ends and
            // the command begins.
            bytestreamHeader.Append(NumberOfDigits(totalBytes).ToString());
            bytestreamHeader.Append(totalBytes.ToString());
            // 0x0C and the digits are all ASCII, so each char becomes exactly one byte.
            return System.Text.ASCIIEncoding.ASCII.GetBytes(bytestreamHeader.ToString()).ToList();
        }

        public static List<byte> BuildCommandHeader(string fileName,int fileSize, WriteMode writeMode)
        {
            var commandHeader = new StringBuilder();
            commandHeader.Append("PUTFILE" + " ");
            commandHeader.Append("'" + fileName + "'");
            commandHeader.Append(",");
            commandHeader.Append(WriteModeCode[(int)writeMode]);
            commandHeader.Append(",");
            commandHeader.Append("#");
            // The command uses the same digits-then-value form for the file size, e.g. "#6100000".
            commandHeader.Append(NumberOfDigits(fileSize).ToString());
            commandHeader.Append(fileSize.ToString());
            // ASCII encoding turns non-ASCII filename chars into '?'. It is still one byte per
            // char, so the frame count stays right.
            return System.Text.ASCIIEncoding.ASCII.GetBytes(commandHeader.ToString()).ToList();
        }

        public static List<byte> BuildCommandFooter()
        {
            //Terminal CR
            return new List<byte> { 0x0D };
        }

        /// <summary>
        /// fileSize, not fileData.Length, feeds both counts. The two must match or the DMI reads
        /// the wrong number of bytes.
        /// </summary>
        public static List<byte> BuildCommandStream(string filename,WriteMode writeMode,  int fileSize, byte[] fileData)
        {
            var commandStream = new List<byte>();
            //Create Header 
            var commandHeader = BuildCommandHeader(filename, fileSize, writeMode);
            //Footer
            var commandFooter = BuildCommandFooter();
            //The entire total number of bytes... header+footer+filesize
            var protocolHeader = BuildProtocolHeader(commandHeader, fileSize,commandFooter);

            //Add all command stream parts
            commandStream.AddRange(protocolHeader);
            // This order must match the total counted in BuildProtocolHeader.
            commandStream.AddRange(commandHeader);
            commandStream.AddRange(fileData);
            commandStream.AddRange(commandFooter);

            return commandStream;
        }
    }
}
