using System;
using System.IO;
using System.Text;

namespace Selmetra.Thermography.IRAccess.Utilities {

	/// <summary>
	/// Writer counterpart of EndianBinaryReader, with the same flipBytes rule and the same
	/// big-endian default.
	/// </summary>
	public class EndianBinaryWriter : BinaryWriter {

		/// <summary>
		/// True by default, so output is big-endian on a little-endian host until the order is
		/// changed.
		/// </summary>
		bool flipBytes = true;
  byte[] buffer = new byte[8];

	public EndianBinaryWriter() : base() {}

	public EndianBinaryWriter(Stream s) : base(s) {}

	public EndianBinaryWriter(Stream s, Encoding enc) : base(s, enc) {}

		#region Properties

    public bool BigEndian {
      get { return !BitConverter.IsLittleEndian ^ flipBytes; }
      set { flipBytes = !BitConverter.IsLittleEndian ^ value; }
		}

    public bool LittleEndian {
      get { return BitConverter.IsLittleEndian ^ flipBytes; }
      set { flipBytes = BitConverter.IsLittleEndian ^ value; }
		}

		#endregion

		#region Writer Methods
	
		// Writes a character to this stream, using little-endian 
		// or big-endian format. 
		public override void Write(char value)
		{ 
   // A char is written as two raw bytes in the chosen order; the base writer would instead encode
   // it with the stream's Encoding.
   if(!flipBytes) {
        base.Write(BitConverter.GetBytes(value));
        return; 
    }
		
				// GetBytes returns a new array, so WriteFlip can reverse it in place.
				WriteFlip(BitConverter.GetBytes(value));	 
		} 
	
		// Writes a 16-bit signed integer to this stream, using little-endian 
		// or big-endian format. 
		public override void Write(short value)
		{ 
   if(!this.flipBytes) {
        base.Write(value);
        return; 
    }
			
				WriteFlip(BitConverter.GetBytes(value));
		} 
	
		// Writes a 16-bit unsigned integer to this stream, using little-endian 
		// or big-endian format. 
		[CLSCompliant(false)]
		public override void Write(ushort value)
		{ 
   if(!this.flipBytes) {
        base.Write(value);
        return; 
    }
			
				WriteFlip(BitConverter.GetBytes(value));
		} 

	
		// Writes a 32-bit signed integer to this stream, using little-endian 
		// or big-endian format. 
		public override void Write(int value)
		{ 
   if(!this.flipBytes) {
        base.Write(value);
        return; 
    }
			
				WriteFlip(BitConverter.GetBytes(value));
		} 
	
		// Writes a 32-bit unsigned integer to this stream, using little-endian 
		// or big-endian format. 
		[CLSCompliant(false)]
		public override void Write(uint value)
		{ 
   if(!this.flipBytes) {
        base.Write(value);
        return; 
    }
			
				WriteFlip(BitConverter.GetBytes(value));
		} 

	
		// Writes a 64-bit signed integer to this stream, using little-endian 
		// or big-endian format. 
		public override void Write(Int64 value)
		{ 
   if(!this.flipBytes) {
        base.Write(value);
        return; 
    }
			
				WriteFlip(BitConverter.GetBytes(value));
		} 

	
		// Writes a 64-bit unsigned integer to this stream, using little-endian 
		// or big-endian format. 
		[CLSCompliant(false)]
		public override void Write(UInt64 value)
		{ 
   if(!this.flipBytes) {
        base.Write(value);
        return; 
    }
			
				WriteFlip(BitConverter.GetBytes(value));
		} 

	
		// Writes a single-precision floating-point value to this stream, 
		// using little-endian or big-endian format.
		public override void Write(float value)
		{ 
   if(!this.flipBytes) {
        base.Write(value);
        return; 
    }
			
				WriteFlip(BitConverter.GetBytes(value));
		} 
	
		// Writes a double-precision floating-point value to this stream, 
		// using little-endian or big-endian format.
		public override void Write(double value)
		{ 
   if(!this.flipBytes) {
        base.Write(value);
        return; 
    }
			
				WriteFlip(BitConverter.GetBytes(value));
		} 
	
		// Writes a 16-bit signed integer Array to this stream, 
		// using little-endian or big-endian format. 
		public void Write(short[] values)
		{
			foreach (short val in values) 
			Write(val);
		} 

	
		// Writes a two dimensional 16-bit signed integer Array to this 
		// stream, using little-endian or big-endian format.
		[CLSCompliant(false)]
		public void Write(short[,] values)
		{ 
			// Writes row by row with the first index as x, matching the reader's [col, row]
			// layout.
			for(int j = 0; j < values.GetLength(1); j++)
			for(int i = 0; i < values.GetLength(0); i++)
			Write(values[i, j]);
		} 

	
		// Writes a 32-bit signed integer Array to this stream, 
		// using little-endian or big-endian format. 
		public void Write(int[] values)
		{ 
			foreach (int val in values) 
			Write(val);
		} 
	
		// Writes a 32-bit unsigned integer Array to this stream, 
		// using little-endian or big-endian format. 
		[CLSCompliant(false)]
		public void Write(uint[] values)
		{ 
			foreach (uint val in values) 
			Write(val);
		} 
	
		// Writes a 16-bit unsigned integer Array to this stream, 
		// using little-endian or big-endian format.
		[CLSCompliant(false)]
		public void Write(ushort[] values)
		{ 
			foreach (ushort val in values) 
			Write(val);
		} 

	
		// Writes a two dimensional 16-bit unsigned integer Array to this 
		// stream, using little-endian or big-endian format.
		[CLSCompliant(false)]
		public void Write(ushort[,] values)
		{ 
			for (int j = 0; j < values.GetLength(1); j++)
			for (int i = 0; i < values.GetLength(0); i++)
			Write(values[i, j]);
		} 

	
		// Writes a single-precision floating-point Array to this stream, 
		// using little-endian or big-endian format. 
		public void Write(float[] values)
		{ 
			foreach (float val in values) 
			Write(val);
		} 
	
		// Writes a NULL-terminated ASCII string as 16-bit characters to this stream. 
		public void WriteCString(string s)
		{ 
			// Characters outside ASCII become '?'. Each byte is widened to a 16-bit unit in the
			// current byte order, followed by a 0 terminator unit.
			byte[] bytes = System.Text.Encoding.ASCII.GetBytes(s);
			
			for (int i = 0; i < bytes.Length; ++i) 
			Write((ushort) bytes[i]);
				
			Write((ushort) 0);
 		}


		private void WriteFlip(byte[] buffer)
		{
			Array.Reverse(buffer);
			base.Write(buffer);
		}

  /// <summary>
  /// Writes each char as two bytes in the current order, then a two-byte 0 terminator, and
  /// returns the number of bytes written.
  /// </summary>
  public int WriteNullTerminatedUnicodeString(string str)
  {
   int bytesToBeWritten=-1;

   if(str==null || str.Length==0)
   {
    this.Write((byte) 0);
    this.Write((byte) 0);
    bytesToBeWritten=2;
   }
   else
   {
    // Counts the two terminator bytes written after the characters.
    bytesToBeWritten=2;

    foreach(char c in str.ToCharArray())
    {
     this.Write(c);
     bytesToBeWritten+=2;
    }      
    this.Write((UInt16) 0);
   }

   return bytesToBeWritten;
  }


  /// <summary>
  /// Writes a UNICODE string to this stream with a length prefix and an  UNICODE null termination.
  ///or without UNICODE null termination (zeroTerminate). 
  /// The prefix can be up to 4 bytes and the length must be specified in the strLengthStorageBytes
  /// which can be 1, 2, or 4.
  /// </summary>
  /// <param name="str"></param>
  /// <param name="strLengthStorageBytes">1,2, or 4 storage bytes</param>
  /// <param name="zeroTerminate">terminates the sring with a 0 if true</param>
  /// <returns>-1 if string is to big to fit in the prefix</returns>
  public int WriteLengthPrefixedUnicodeString(string str, int strLengthStorageBytes,bool zeroTerminate)
  {
   int zeroTermBytes = zeroTerminate ?  2 : 0;

   if(str==null || str.Length==0)
   {
    // Any prefix size other than 1 or 2 falls through to a 4-byte prefix, but the size returned is
    // still the one passed in.
    switch(strLengthStorageBytes)
    {
     case 1:
      this.Write((byte) 0);
      break;
     case 2:
      this.Write((UInt16) 0);
      break;
     case 4:
     default:
      this.Write((UInt32) 0);
      break;
    }
    
    if(zeroTerminate)
     this.Write((UInt16) 0);

    // For example, a 2-byte prefix with a terminator returns 2+2=4.
    return strLengthStorageBytes+zeroTermBytes;
   }
   
   int strLength=str.Length;

   // The stored length counts the terminator, so a reader that reads prefix-many characters also
   // consumes the 0.
   if(zeroTerminate)
    strLength++;
   switch(strLengthStorageBytes)
   {
    case 1:
     // Length is checked only after the terminator is added; a 255-character string with a
     // terminator is rejected for a 1-byte prefix. Nothing is written when -1 is returned.
     if(strLength>255)
      return -1;
     this.Write((byte) strLength);
     break;
    case 2:
     if(strLength>65535)
      return -1;
     this.Write((UInt16) strLength);
     break;
    case 4:
    default:
     this.Write((UInt32) strLength);
     break;
   }
  
   foreach(char c in str.ToCharArray())
    this.Write((UInt16) c);
    
   if(zeroTerminate)
    this.Write((UInt16) 0);

   // For example, "ab" with a terminator and a 1-byte prefix gives 1+3*2=7 bytes.
   return strLengthStorageBytes+strLength*2;
  }
   #endregion

  }
}
