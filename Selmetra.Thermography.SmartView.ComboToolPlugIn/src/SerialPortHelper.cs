/*
 * Wraps one System.IO.Ports.SerialPort for talking to the device: opening and closing, raw and
 * CR-terminated writes, polling reads, lookup of ports by WMI description and decoding of numeric
 * reply codes. The port is held in _port, and IsOpen only reports whether that field is set, so
 * OpenConnection and CloseConnection are what keep it meaningful. Replies are read as
 * CR-terminated lines; ReadAck parses one as an integer and TranslateErrorCode turns it into text
 * from ERR_CODE. Most reads and writes use _port directly and need a successful OpenConnection
 * first.
 */
using System;
using System.IO;
using System.IO.Ports;
using System.Collections.Generic;
using System.Text;
using System.Diagnostics;
using System.Threading;
using System.Management;

namespace Selmetra.Thermography.SmartView.ComboToolPlugIn
{
	/// <summary>
	/// Parameterless exception of this namespace. Since it shares the framework's name, code here
	/// writes System.IO.IOException in full when it means the framework type.
	/// </summary>
	class IOException : Exception
	{
		public IOException()
			: base()
		{
		}
	}

	public class SerialPortHelper
	{
		private SerialPort _port = null;

		/// <summary>
		/// Closes and disposes any previous port before opening at 115200 baud. Open assigns _port
		/// before opening it, so a failed open leaves an unopened port behind; the catch disposes
		/// it, ignores any error in doing so, and clears _port so IsOpen reports false.
		/// </summary>
		public bool OpenConnection(string portID)
		{
			bool success = false;
			try
			{
				if (this._port != null)
				{
					this._port.Close();
					this._port.Dispose();
				}
				this.Open(portID, 115200);
				success = true;
			}
			catch (Exception)
			{
				try
				{
					this._port.Dispose();
				}
				catch { }
				finally
				{
					this._port = null;
				}
				success = false;
			}
			return success;
		}

		/// <summary>
		/// Dispose and clearing run in finally, so the field is released even if Close throws;
		/// afterwards IsOpen reports false.
		/// </summary>
		public bool CloseConnection()
		{
			bool success = false;

			if (this._port != null)
			{
				try
				{
					this._port.Close();
				}
				catch { }
				finally
				{
					this._port.Dispose();
					this._port = null;
				}
			}
			return success;
		}

		/// <summary>
		/// True whenever a SerialPort object is held, which after OpenConnection means the open
		/// succeeded; it does not query the port itself.
		/// </summary>
		public bool IsOpen
		{
			get
			{
				return (this._port != null);
			}
		}

		/// <summary>
		/// Returns false instead of throwing on any write failure, including a missing port or a
		/// timeout after WriteTimeout's 10 seconds.
		/// </summary>
		public bool SendBlock(byte[] transferBlock)
		{
			bool success = false;
			try
			{
				this._port.Write(transferBlock, 0, transferBlock.Length);
				success = true;
			}
			catch (Exception)
			{
			}
			return success;
		}

		/// <summary>
		/// Same contract as SendBlock; a carriage return is appended as the line terminator.
		/// </summary>
		public bool SendString(string msg)
		{
			bool success = false;
			try
			{
				this._port.Write(msg + "\r");
				success = true;
			}
			catch (Exception)
			{
			}
			return success;
		}

		//if we receive some data (even if not as much as requested), then
		//the return value is then not null.
		public byte[] ReadBlock(int blockLimit)
		{
			// Reads whatever is waiting in chunks of at most blockLimit bytes, then keeps going
			// while more arrives within five 10 ms checks, so about 50 ms of silence ends the
			// read. With 100 bytes waiting and blockLimit 64, it reads 64, sees 36 still waiting
			// and reads those. With nothing waiting at the start, it returns an empty array at
			// once.
			List<byte> receivedData = new List<byte>();

			byte[] _buffer = new byte[blockLimit];

			int bytesToRead = this._port.BytesToRead;
			while (bytesToRead > 0)
			{
				bytesToRead = Math.Min(blockLimit, bytesToRead);
				int returnedBytes = this._port.Read(_buffer, 0, bytesToRead);

				// A short read copies only the bytes actually returned; a full read takes the
				// whole buffer.
				if (returnedBytes < blockLimit)
				{
					byte[] dataBuffer = new byte[returnedBytes];
					for (int i = 0; i < returnedBytes; i++)
					{
						dataBuffer[i] = _buffer[i];
					}
					receivedData.AddRange(dataBuffer);
				}
				else
				{
					receivedData.AddRange(_buffer);
				}

				int numOfGaps = 5;

				while (numOfGaps > 0)
				{
					bytesToRead = this._port.BytesToRead;
					if (bytesToRead == 0)
					{
						numOfGaps--;
						Thread.Sleep(10);
					}
					else
					{
						break;
					}
				}
			}
			return receivedData.ToArray();
		}

		public byte[] ReadBlock1(int blockLimit)
		{

			List<byte> result = new List<byte>();
			byte[] dataBuffer = new byte[blockLimit];
			Action kickoffRead = delegate ()
			{
				this._port.BaseStream.BeginRead(dataBuffer, 0, dataBuffer.Length, delegate (IAsyncResult ar)
				{
					try
					{
						int actualLength = this._port.BaseStream.EndRead(ar);
						byte[] received = new byte[actualLength];
						Buffer.BlockCopy(dataBuffer, 0, received, 0, actualLength);
						result.AddRange(received);
					}
					catch (System.IO.IOException)
					{
						handleAppSerialError(new IOException());
					}
				}, null);
			};
			kickoffRead();

			return result.ToArray();
		}

		private void raiseAppSerialDataEvent(byte[] receivedData)
		{
		}
		private void handleAppSerialError(IOException exc)
		{
		}

		/// <summary>
		/// Queries WMI's Win32_SerialPort class and returns the DeviceID, such as COM3, of each
		/// port whose Description contains searchPhrase; the match is case-sensitive.
		/// </summary>
		public static string[] FindSerialPorts(string searchPhrase)
		{
			List<string> ports = new List<string>();

			ManagementObjectSearcher searcher = new ManagementObjectSearcher("SELECT * FROM WIN32_SerialPort");

			if (searcher != null)
			{
				foreach (ManagementObject queryObj in searcher.Get())
				{

					string description = String.Empty;
					try
					{
						description = (string)queryObj.Properties["Description"].Value;
					}
					catch { }
					if (description.Contains(searchPhrase))
					{
						string name = (string)queryObj.Properties["DeviceID"].Value;

						ports.Add(name);
					}
				}
			}


			return ports.ToArray();
		}

		public static void debug_print_ports()
		{
			try
			{
				foreach (string portName in SerialPort.GetPortNames())
				{
				}
			}
			catch
			{
				;
			}
		}

		/// <summary>
		/// Configures 8 data bits, no parity, one stop bit and 10-second read and write timeouts.
		/// On Unix-like platforms the port name is checked as a file, so a missing device is
		/// reported before Open is tried.
		/// </summary>
		public void Open(string portName, int baudRate)
		{
			this._port = new SerialPort();
			this._port.PortName = portName;
			this._port.BaudRate = baudRate;
			this._port.DataBits = 8;
			this._port.Parity = Parity.None;
			this._port.StopBits = StopBits.One;
			this._port.ReadTimeout = 10000; //[msec] this won't work on LINUX, see https://stackoverflow.com/questions/15108546/scan-net-system-io-ports-serialport-read-timeout-not-working
			this._port.WriteTimeout = 10000; //[msec]
			switch (Environment.OSVersion.Platform)
			{
				// http://www.mono-project.com/docs/faq/technical/ using the old code for .Net as well
				case PlatformID.MacOSX:
				case PlatformID.Unix:
				case (PlatformID)128: // 128 = Mono on Unix; 6 = Mono on Mac, 4 currently does not run on mono
					if (!File.Exists(portName))
						throw new System.IO.IOException("Serial port " + portName + " doesn't exist");

					break;
				default:
					break;
			}

			this._port.Open();
		}
		/// <summary>
		/// Unlike SendString(string), this swallows only a timeout; other failures, such as a
		/// missing port, propagate, and nothing reports success.
		/// </summary>
		public void SendString(string message, bool addCarriageReturn)
		{
			try
			{
				if (addCarriageReturn)
				{
					this._port.Write(message);
					this._port.Write("\r");
				}
				else
				{
					this._port.Write(message);
				}
			}
			catch (TimeoutException)
			{
			}
		}
		
		//read a line to the end of message - swallowing the closing CR character
		public string ReadLineBlocking(int msecTimeout = 5000)
		{
			// Polls without sleeping. The timeout counts from the call, not from the last byte,
			// and is checked only while no bytes are waiting, so a steady stream with no CR keeps
			// the loop reading. On timeout the partial line read so far is returned; the default
			// is 5000 ms.
			System.Text.StringBuilder returnValue = new System.Text.StringBuilder();
			Stopwatch sw_start = new Stopwatch();
			sw_start.Start();
			while (true)
			{
				if (this._port.BytesToRead > 0)
				{
					int tmp_char = this._port.ReadByte();
					if (tmp_char == -1 || tmp_char == 13)
					{
						break;
					}
					returnValue.Append((char)tmp_char);
				}
				else
				{
					if (sw_start.ElapsedMilliseconds > msecTimeout)
					{
						break;
					}
				}
			}
			return returnValue.ToString();
		}

		/// <summary>
		/// Copies the list to an array and sends all of it.
		/// </summary>
		public void SendBytes(List<byte> data)
		{
			this.SendBytes(data.ToArray(), data.Count);
		}
		public void SendBytes(byte[] data, int size)
		{
			this._port.Write(data, 0, size);
		}

		public void SendBytes(byte[] data, int offset, int size)
		{
			this._port.Write(data, offset, size);
		}



		/// <summary>
		/// Reply codes the device may return, with their text; int.MaxValue is the marker ReadAck
		/// leaves when no parsable reply arrives.
		/// </summary>
		private static readonly Dictionary<int, string> ERR_CODE = new Dictionary<int, string>() {
	{0 , "ERR_CODE_NONE = 0 // Everything went OK!"},
	{1 , "ERR_CODE_SYNTAX = 1 // Bad syntax."},
	{2 , "ERR_CODE_BADCMD = 2 // Unknown command."},
	{3 , "ERR_CODE_ARGC = 3 // Bad parameter count."},
	{4 , "ERR_CODE_ARGK = 4 // Bad keyword."},
	{5 , "ERR_CODE_ARGT = 5 // Bad parameter type."},
	{6 , "ERR_CODE_ARGU = 6 // Bad parameter unit."},
	{7 , "ERR_CODE_ARGV = 7 // Bad parameter value."},
	{8 , "ERR_CODE_UNIMPLEMENTED = 8 // This command isn't implemented yet.  We appreciate your patience."},
	{9 , "ERR_CODE_EXECUTION = 9 // The command failed while it was being carried out."},
	{20 , "ERR_CODE_LEX_BIN = 20 // Bad binary number."},
	{21 , "ERR_CODE_LEX_BLK = 21 // Bad binary block."},
	{23 , "ERR_CODE_LEX_DEC = 23 // Bad decimal number."},
	{24 , "ERR_CODE_LEX_EXP = 24 // Exponent magnitude too large."},
	{26 , "ERR_CODE_LEX_HEX = 26 // Bad hexadecimal number."},
	{28 , "ERR_CODE_LEX_OCT = 28 // Bad octal number."},
	{29 , "ERR_CODE_LEX_SBUFF = 29 // Too many characters."},
	{30 , "ERR_CODE_LEX_STR = 30 // Bad string."},
	{31 , "ERR_CODE_ACK_NOT_OK = 31 // AckCode set to non-ACK_CODE_OK for some other reason."},
	{int.MaxValue , "NO RESPONSE"}
};

		/// <summary>
		/// Unknown codes come back as their decimal text, so 22 gives "22".
		/// </summary>
		public string TranslateErrorCode(int errorStatus)
		{
			if (ERR_CODE.ContainsKey(errorStatus))
			{
				return ERR_CODE[errorStatus];
			}
			return errorStatus.ToString();
		}
		/// <summary>
		/// Reads one line and converts it to an integer. When Convert cannot parse the line, the
		/// exception is swallowed and int.MaxValue is returned.
		/// </summary>
		public int ReadAck(int msecTimeout=2000)
		{
			int returnedMessageCode = int.MaxValue;

				try
				{
					returnedMessageCode = Convert.ToInt32(this.ReadLineBlocking(msecTimeout));				
			}
			catch
			{
				;	//no response from the camera - it is not ready
			}
			return returnedMessageCode;
		}
		/// <summary>
		/// Waits up to 2 seconds for a reply and returns the matching ERR_CODE text, NO RESPONSE,
		/// or the bare number for an unlisted code.
		/// </summary>
		public string ReadReturnStatus()
		{
			return TranslateErrorCode(ReadAck(2000));
		}
	}
}
