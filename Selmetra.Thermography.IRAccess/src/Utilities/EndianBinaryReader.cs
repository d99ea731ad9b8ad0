using System;
using System.Text;
using System.IO;
using System.Drawing;


namespace Selmetra.Thermography.IRAccess.Utilities {
	/// <summary>
	/// Binary reader whose multi-byte reads follow a chosen byte order; when flipBytes is set,
	/// bytes are reversed relative to the platform order before conversion.
	/// </summary>
	public class EndianBinaryReader : BinaryReader {
		/// <summary>
		/// Starts as true, so on a little-endian host a new reader is big-endian until LittleEndian
		/// or BigEndian is set.
		/// </summary>
		bool flipBytes = true;
  /// <summary>
  /// Scratch space shared by all flipped reads, sized for the largest 8-byte value; it makes the
  /// reader unsafe to share between threads.
  /// </summary>
  private byte[] buffer = new byte[8];

		public EndianBinaryReader(byte[] data) : base (new MemoryStream(data)) {}

		public EndianBinaryReader(string path) : base (new FileStream(path, FileMode.Open)) {}

		public EndianBinaryReader(Stream s) : base(s) {}

		public EndianBinaryReader(Stream s, Encoding enc) : base(s, enc) {}

		#region Properties

  public bool BigEndian {
   // Flipping is needed exactly when the requested order differs from the host order, so each
   // getter and setter is the XOR of the host flag and the request.
   get { return !BitConverter.IsLittleEndian ^ flipBytes; }
   set { flipBytes = !BitConverter.IsLittleEndian ^ value; }
		}

  public bool LittleEndian {
   get { return BitConverter.IsLittleEndian ^ flipBytes; }
   set { flipBytes = BitConverter.IsLittleEndian ^ value; }
		}

		#endregion
	
		#region Reader Methods

		// Reads a 16-bit signed integer from the stream, using little-endian 
		// or big-endian format. 
		public override short ReadInt16()
		{ 
   // When the wanted order matches the host, the base reader already decodes correctly and no byte
   // reversal is done.
   if (!this.flipBytes)
       return base.ReadInt16();

   // ReadFlip stores the bytes reversed, so BitConverter, which reads in host order, sees them in
   // the requested order.
   ReadFlip(2);
			return (BitConverter.ToInt16(buffer, 0));
		} 
	
		// Reads a 16-bit unsigned integer from the stream, using 
		// little-endian or big-endian format. 
		[CLSCompliant(false)]
		public override ushort ReadUInt16()
		{ 
   if (!this.flipBytes)
       return base.ReadUInt16();

   ReadFlip(2);
			return(BitConverter.ToUInt16(buffer, 0));
		} 

		// Reads a 32-bit signed integer from the stream, using little-endian 
		// or big-endian format. 
		public override int ReadInt32()
		{ 
   if (!this.flipBytes)
       return base.ReadInt32();

   ReadFlip(4);
			return (BitConverter.ToInt32(buffer, 0));
		} 
	
		// Reads a 32-bit unsigned integer from the stream, using little-endian 
		// or big-endian format. 
		[CLSCompliant(false)]
		public override uint ReadUInt32()
		{ 
   if (!this.flipBytes)
       return base.ReadUInt32();

   ReadFlip(4);
			return(BitConverter.ToUInt32(buffer, 0));
		} 
	
		// Reads a 64-bit signed integer from the stream, using little-endian 
		// or big-endian format. 
		public override Int64 ReadInt64()
		{ 
   if (!this.flipBytes)
       return base.ReadInt64();

   ReadFlip(8);
			return (BitConverter.ToInt64(buffer, 0));
		} 

		// Reads a 64-bit unsigned integer from the stream, using little-endian 
		// or big-endian format.
		[CLSCompliant(false)]
		public override UInt64 ReadUInt64()
		{ 
   if (!this.flipBytes)
       return base.ReadUInt64();

   ReadFlip(8);
			return(BitConverter.ToUInt64(buffer, 0));
		}

		// Reads a single-precision floating-point value from the stream, using
		// little-endian or big-endian format.
		public override float ReadSingle()
		{ 
   if (!this.flipBytes)
       return base.ReadSingle();

   ReadFlip(4);
			return(BitConverter.ToSingle(buffer, 0));
		} 

		// Reads a double-precision floating-point value from the stream, using
		// little-endian or big-endian format.
		public override double ReadDouble()
		{ 
   if (!this.flipBytes)
       return base.ReadDouble();

   ReadFlip(8);
			return(BitConverter.ToDouble(buffer, 0));
		} 


		// Reads an array of floating-point values from the stream, using little-endian 
		// or big-endian format. 
		public float[] ReadSingleArray(int len)
		{ 
			float[] rslt = new float[len];

			for (int i = 0; i < len; ++i)
      rslt[i] = ReadSingle();

			return(rslt);
		} 

		
		// Reads an array of 16-bit signed integers from the stream, 
		// using little-endian or big-endian format. 
		public short[] ReadInt16Array(int len)
		{ 
			short[] rslt = new short[len];

			for (int i = 0; i < len; ++i)
      rslt[i] = ReadInt16();
				
			return(rslt);
		} 

		
		// Reads a two dimensional array of 16-bit signed integers from 
		// the stream, using little-endian or big-endian format. 
		public short[,] ReadInt16Array(int cols, int rows)
		{ 
			// The array is indexed [column, row] while the stream is row-major: the inner loop
			// walks a whole row before moving to the next row.
			short[,] rslt = new short[cols, rows];

			for (int j = 0; j < rows; ++j)
			for (int i = 0; i < cols; ++i)
      rslt[i, j] = ReadInt16();
				
			return(rslt);
		} 

		// Reads an array of 16-bit unsigned integers from the stream, 
		// using little-endian or big-endian format. 
		[CLSCompliant(false)]
		public void ReadUInt16Array(int len, ref ushort[] dest)
		{ 
			// Fills the caller's array in place; dest must already hold at least len elements.
			ushort[] rslt=dest;

   if (!this.flipBytes)
			for (int i = 0; i < len; ++i)
      rslt[i] = base.ReadUInt16();
   else
			for (int i = 0; i < len; ++i) {
        ReadFlip(2);
        rslt[i] = BitConverter.ToUInt16(buffer, 0);
      }
		} 

		
		// Reads an array of 16-bit unsigned integers from the stream, 
		// using little-endian or big-endian format. 
		[CLSCompliant(false)]
		public ushort[] ReadUInt16Array(int len)
		{ 
			ushort[] rslt = new ushort[len];

   if (!this.flipBytes)
				for (int i = 0; i < len; ++i)
      rslt[i] = base.ReadUInt16();
   else
				for (int i = 0; i < len; ++i) {
        ReadFlip(2);
        rslt[i] = BitConverter.ToUInt16(buffer, 0);
      }
				
			return(rslt);
		} 

		
		// Reads an array of 16-bit unsigned integers for an image from 
		// the stream, using little-endian or big-endian format. 
		[CLSCompliant(false)]
		public ushort[,] ReadUInt16Array(int width, int height)
		{ 
			// Indexed [x, y] with rows read one after another, the same layout as the 2-D Int16
			// reader.
			ushort[,] rslt = new ushort[width, height];

      if (!this.flipBytes)
				for (int j = 0; j < height; ++j)
				for (int i = 0; i < width; ++i)
        rslt[i, j] = base.ReadUInt16();
      else
				for (int j = 0; j < height; ++j)
				for (int i = 0; i < width; ++i) {
          ReadFlip(2);
          rslt[i, j] = BitConverter.ToUInt16(buffer, 0);
        }
				
			return (rslt);
		} 
		
		// Reads an array of 16-bit unsigned integers for an image from 
		// the stream, using little-endian or big-endian format. 
		// this method is used to handle trailing clipped data
		[CLSCompliant(false)]
		public ushort[,] ReadUInt16Array_FixupTrailingLines(int width, int height)
		{ 
			// Tolerates a stream that ends before width*height values: once no data is left, every
			// remaining cell takes the last value read in that row, or 0 if the row got none.
			ushort[,] rslt = new ushort[width, height];

      if (!this.flipBytes)
		  {
				for (int j = 0; j < height; ++j)
				{
          // Reset for each row, so a clipped row never carries the previous row's last value
          // forward.
          ushort readVal=0;
					for (int i = 0; i < width; ++i)
					{
						// A single trailing byte still passes this check, so the two-byte read
						// that follows can throw EndOfStreamException.
						if(this.BaseStream.Position<this.BaseStream.Length)
								readVal = base.ReadUInt16();

						rslt[i, j] = readVal;

					}
				}
		  }
      else
		  {
				for (int j = 0; j < height; ++j)
				{
          ushort readVal=0;

					for (int i = 0; i < width; ++i) 
					{
						if(this.BaseStream.Position<this.BaseStream.Length)
						{
	          ReadFlip(2);
              readVal = BitConverter.ToUInt16(buffer, 0);
						}
          
            rslt[i, j] = readVal;
          }
				}
		  }
			return (rslt);
		} 

		// Reads an array of 32-bit signed integers from the stream, 
		// using little-endian or big-endian format. 
		public int[] ReadInt32Array(int len)
		{
			int[] rslt = new int[len];
	
			for (int i = 0; i < len; ++i)
      rslt[i] = ReadInt32();
				
			return(rslt);
		} 
	
		// Reads an array of 32-bit unsigned integers from the stream, 
		// using little-endian or big-endian format. 
		[CLSCompliant(false)]
		public uint[] ReadUInt32Array(int len)
		{
			uint[] rslt = new uint[len];
	
			for (int i = 0; i < len; ++i)
      rslt[i] = ReadUInt32();
				
			return( rslt);
		} 

		/// <summary>
		/// Decodes size.Height compressed rows into one row-major array of Width*Height values;
		/// diff selects delta decoding within each row.
		/// </summary>
		public int[] ReadCompressedInt32Array(Size size, bool diff)
		{ 
			// Variables
			int[] rslt;
			int rowLength;
		
			// Initializations 
			rslt = new int[size.Width * size.Height];
			rowLength = size.Width;
		
			// Read all rows into the result Array
			for(int i = 0; i < size.Height; i++)
        try 
        {
          // Row i lands at offset i*Width; for example, Width 320 puts row 2 at index 640.
          Array.Copy(ReadCompressedIntRow(size.Width, diff), 0, rslt, i * rowLength, rowLength);				}
        catch (EndOfStreamException)
        {
          // Rethrown with the row index so a truncated image shows how far decoding got.
          throw new EndOfStreamException("Hit end of file while reading row "+i);
        }
				
      return (rslt);
		}

		// the pixels are read as signed 32-bit values and returned as UINT32
		[CLSCompliant(false)]
		public uint[] ReadCompressedUInt32Array(Size size, bool diff)
		{ 
			// Variables
			uint[] rslt;
			int pixelsPerRow;
			
			// Initializations 
			rslt = new uint[size.Width * size.Height];
			pixelsPerRow = size.Width;
				
			// Read all rows into the result Array
			for(int i = 0; i < size.Height; i++)
			try 
			{
		  
    int[] rowWithSomeNegativeValues = ReadCompressedIntRow(size.Width, diff);
				
    for(int j=0;j<rowWithSomeNegativeValues.Length;j++)
    {
     // The cast keeps the bit pattern, so -1 becomes 4294967295 rather than being clamped.
     rslt[i*size.Width+j]=(uint)rowWithSomeNegativeValues[j];
				}
			}
			catch (EndOfStreamException)
			{
				throw new EndOfStreamException("Hit end of file while reading row "+i);
			}

			return (rslt);
		}

		/// <summary>
		/// Run-length coded row: each control byte gives a value size and a count. Over 240 means
		/// (b-240) signed bytes, over 160 means (b-160) Int16 values, over 80 means (b-80) 24-bit
		/// values, and 80 or less means b Int32 values.
		/// </summary>
		public int[] ReadCompressedIntRow(int width, bool diff)
		{ 
			// Variables
			int d, channels, pixel = 0, previous = 0;
			int[] rslt;
				
			// Initializations
			rslt = new int[width];

        // Continue reading until the end of the data
        while (pixel < width)
        {
            // ReadByte is unsigned, so values 0 to 255 fall into exactly one branch; a control
            // byte of 0 reads nothing and the loop takes the next control byte.
            channels = this.ReadByte();

            // The thresholds must be tested from highest to lowest; for example, 250 is also over
            // 160 and 80, but it means 10 signed bytes.
            if (channels > 240) // If the Unsigned Byte is > 240
            {
                channels -= 240;

                for (int i = 0; i < channels; i++) // Decode Signed Byte
                {
                    d = this.ReadSByte();

                    // IF DifferentialCompression = 1 THEN Add
                    if (diff == true) { previous += d; }
                    else { previous = d; }

                    // A run longer than the space left in the row overruns the array and throws
                    // IndexOutOfRangeException.
                    rslt[pixel++] = previous;
                }
            }
            else if (channels > 160) // If the Unsigned Byte is > 160
            {
                channels -= 160;

                for (int i = 0; i < channels; i++) // Decode 16-Bit Integer
                {
                    // The 16-bit values follow the reader's current byte order, as do the Int32
                    // values and the lower half of the 24-bit values.
                    d = this.ReadInt16();

                    // IF DifferentialCompression = 1 THEN Add
                    if (diff == true) { previous += d; }
                    else { previous = d; }

                    rslt[pixel++] = previous;
                }
            }
            else if (channels > 80) // If the Unsigned Byte is > 80
            {
                channels -= 80;

                for (int i = 0; i < channels; i++) // Decode 24-Bit Integer
                {
                    // The signed high byte, shifted up 16 bits, gives the 24-bit value its sign;
                    // for example, bytes FF then 0001 give -65535.
                    d = (this.ReadSByte() << 16);
                    // ReadUInt16 keeps the lower half free of sign bits, so the OR cannot disturb
                    // the high byte.
                    d = d | this.ReadUInt16();

                    // IF DifferentialCompression = 1 THEN Add
                    if (diff == true) { previous += d; }
                    else { previous = d; }

                    rslt[pixel++] = previous;
                }
            }
            else // Else it is a 32-Bit Integer
            {
                for (int i = 0; i < channels; i++)
                {
                    d = this.ReadInt32();

                    // IF DifferentialCompression = 1 THEN Add
                    if (diff == true) { previous += d; }
                    else { previous = d; }

                    rslt[pixel++] = previous;
                }
            }
        }
            
        return (rslt);
    }


		public string ReadLine()
		{ 
			StringBuilder builder = new StringBuilder();

			// Reads single bytes up to a line feed and drops control characters such as CR;
			// running out of data throws EndOfStreamException.
			for (int c = ReadByte(); c != 10; c = ReadByte())
			if (c >= 0x20) builder.Append((char) c);
				
			return(builder.ToString());
		}

		public string ReadCString()
		{ 
			StringBuilder builder = new StringBuilder();

			// Reads 16-bit characters and stops at the first one outside 0x20..0x7F; that
			// character, a 0 terminator included, is consumed but not returned.
			for (int c = ReadUInt16(); c >= 0x20 && c <= 0x7F; c = ReadUInt16()) 
			builder.Append((char) c);

			return(builder.ToString());
		}

		/// <summary>
		/// Reads count bytes and stores the first byte last, so a big-endian 2-byte value 0x12 0x34
		/// becomes 34 12 in buffer for a little-endian host.
		/// </summary>
		private void ReadFlip(int count) { 
			int ix = count - 1;
			for (int i = 0; i < count; i++) 
			this.buffer[ix--] = base.ReadByte(); 
		}

		/// <summary>
		/// Reads 16-bit code units in the current byte order until a 0 unit; the terminator is
		/// consumed but not returned.
		/// </summary>
		public string ReadNullTerminatedUnicodeString()
		{
			StringBuilder rslt = new StringBuilder();
			ushort readVal;

			for(readVal = ReadUInt16();readVal!=0;readVal = ReadUInt16()) 
				rslt.Append((char) readVal);

			return(rslt.ToString());
		}


  /// <summary>
  /// Reads a length prefix of 1, 2 or 4 bytes, then that many 16-bit characters; the length counts
  /// characters, not bytes.
  /// </summary>
  public string ReadLengthPrefixedUnicodeString(uint strLengthBytes, bool flipEndiannessForPayload)
  {
   const uint oneByte=1;
   const uint twoBytes=2;
   const uint fourBytes=4;
   
   if((strLengthBytes!=oneByte)&&
      (strLengthBytes!=twoBytes)&&(strLengthBytes!=fourBytes))
   {
    // Returns null, without reading anything, when the prefix size is not 1, 2 or 4.
    return null;
   }

			StringBuilder rslt = new StringBuilder();


   try 
   {
    uint strLen=0;

    if(strLengthBytes==oneByte)
     strLen=this.ReadByte();
    else
    if(strLengthBytes==twoBytes)
     strLen=this.ReadUInt16();
    else
    if(strLengthBytes==fourBytes)
     strLen=this.ReadUInt32();

    // Only the characters use the toggled order; the length prefix is read in the order the reader
    // had on entry.
    if(flipEndiannessForPayload)
     this.LittleEndian=!this.LittleEndian;

     // now read the string
    for(long i=0; i<strLen; i++)
    {
     ushort c = this.ReadUInt16();

     rslt.Append((char)c);
    }

    // Restores the original order. If an exception is swallowed below before this line runs, the
    // reader keeps the toggled order.
    if(flipEndiannessForPayload)
     this.LittleEndian=!this.LittleEndian;

   }
   catch
   {
   }

			// On error, returns whatever characters were read before the failure, possibly an
			// empty string.
			return(rslt.ToString());
  }

   #endregion
  }
}
