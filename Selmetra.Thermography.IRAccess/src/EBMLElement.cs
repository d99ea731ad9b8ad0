using System;
using System.IO;

namespace Selmetra.Thermography.IRAccess
{
    /// <summary>
    /// Holds one EBML element: its ID, declared size, payload bytes, and the stream offsets of each
    /// part, so a writer can seek back and patch a field in place.
    /// </summary>
    public class EBMLElement
    {
        #region Constants.

        /// <summary>
        /// Number of payload bytes read from a Segment when the caller does not ask for the whole
        /// segment, so a large recording is not loaded into memory just to see its header.
        /// </summary>
        private const long _partialReadSize = 0x0400L;

        #endregion

        private long   _id;
        private long   _size;
        private byte[] _data;

        // These variables are helpful to simplify writing a file.
        private long _idPosition;
        private long _sizePosition;
        private long _dataPosition;
        /// <summary>
        /// SizeRead can be smaller than Size after a partial read, so Data.Length matches SizeRead,
        /// not Size.
        /// </summary>
        private long _sizeRead;

        #region Constructors & Destructors.

        public EBMLElement ()
        {
        }

        #endregion

        #region Properties.

        public long ID
        {
            get { return _id;  }
            set { _id = value; }
        }

        public long Size
        {
            get { return _size;  }
            set { _size = value; }
        }

        public byte[] Data
        {
            get { return _data;  }
            set { _data = value; }
        }

        public long IdPosition
        {
            get { return _idPosition;  }
            set { _idPosition = value; }
        }

        public long SizePosition
        {
            get { return _sizePosition;  }
            set { _sizePosition = value; }
        }

        public long DataPosition
        {
            get { return _dataPosition;  }
            set { _dataPosition = value; }
        }

        public long SizeRead
        {
            get { return _sizeRead;  }
            set { _sizeRead = value; }
        }

        #endregion

        /// <summary>
        /// Leaves the stream at the start of the payload with Data set to null, so the caller
        /// decides whether to read, skip or partly read the payload.
        /// </summary>
        public void ReadElementIDandSize (ref BinaryReader reader)
        {
            // Get the id.
            IdPosition = reader.BaseStream.Position;
            ID = readElementID ( ref reader );

            // Get the size.
            SizePosition = reader.BaseStream.Position;
            Size = readElementSize ( ref reader );

            // Store the current position in the stream, and allow reading the data.
            DataPosition = reader.BaseStream.Position;
            Data = null;
        }
        /// <summary>
        /// Reads from the current position, not from DataPosition, so the stream must already sit
        /// at the payload or DataPosition will record the wrong place.
        /// </summary>
        public void ReadElementData (BinaryReader reader, long sizeToRead)
        {
            SizeRead     = sizeToRead;
            DataPosition = reader.BaseStream.Position;

            // Read the data.
            Data = readElementData ( ref reader, SizeRead );
        }

        /// <summary>
        /// Reads header and payload in one call; afterwards the stream sits SizeRead bytes past
        /// DataPosition, which is short of the element end when a Segment was read partly.
        /// </summary>
        public void ReadElement (ref BinaryReader reader, bool readEntireSegment)
        {
            // Get the id.
            IdPosition = reader.BaseStream.Position;
            ID = readElementID ( ref reader );

            // Get the size.
            SizePosition = reader.BaseStream.Position;
            Size = readElementSize ( ref reader );

            // If this is a segment header, do partial reads.
            if (ID == MatroskaElementIDs.Segment && !readEntireSegment)
                SizeRead = _partialReadSize;
            else
                SizeRead = Size;

            // Store the current position in the stream, and read the data.
            DataPosition = reader.BaseStream.Position;
            Data = readElementData ( ref reader, SizeRead );
        }

        /// <summary>
        /// The ID keeps its length marker bits, so the result compares directly with the
        /// MatroskaElementIDs constants; for example the bytes 1A 45 DF A3 give 0x1A45DFA3.
        /// </summary>
        protected long readElementID (ref BinaryReader reader)
        {
            long result = 0x00L;

            try
            {
                byte vintMask     = 0x00;
                long varIntSize   = 0x00L;
                byte firstByte    = reader.ReadByte ();
                // Steps back over the peeked byte because the first byte is both the length marker
                // and part of the ID value.
                reader.BaseStream.Seek ( -1, SeekOrigin.Current );

                // Get the size of the variable id field.
                varIntSize = getVarIntSize ( firstByte, ref vintMask );

                // Don't read an ID greater than 8 bytes.
                if (varIntSize > 8)
                    throw new Exception ( "Invalid element ID size read." );

                // Read the next bytes that comprise the field size.
                byte[] buffer = new byte[varIntSize];
                // The returned array replaces the one allocated above; ReadBytes returns fewer
                // bytes at end of stream, which the length check below catches.
                buffer = reader.ReadBytes ( (int)varIntSize );

                // Check if the bytes read actually match the expected.
                if (buffer.Length != varIntSize)
                    throw new Exception ( "Invalid element ID size read." );

                // Convert the buffer to a 64-bit number.
                for (int i = 0; i < varIntSize; i++)
                    result = (result << 8) + buffer[i];
            }
            catch (Exception ex)
            {
                // Every failure, including end of stream, is rethrown as a plain Exception with
                // the method name added, so callers cannot catch by exception type.
                throw new Exception ( "Exception occurred in method EBMLElement.readElementID: " + ex.Message );
            }

            return result;
        }
        /// <summary>
        /// Unlike the ID, the size has its length marker bit cleared; for example 0x82 gives a
        /// 1-byte field holding 2, and 0x40 0x02 gives a 2-byte field also holding 2.
        /// </summary>
        protected long readElementSize (ref BinaryReader reader)
        {
            long result = 0x00L;

            try
            {
                byte vintMask     = 0x00;
                long varIntSize   = 0x00L;
                byte firstByte    = reader.ReadByte ();
                // Steps back over the peeked byte because the first byte carries both the field
                // length and the high value bits.
                reader.BaseStream.Seek ( -1, SeekOrigin.Current );

                // Get the size of the variable size field.
                varIntSize = getVarIntSize ( firstByte, ref vintMask );

                // Don't read a size greater than 8 bytes.
                if (varIntSize > 8)
                    throw new Exception ( "Invalid element size read." );

                // Read the next bytes that comprise the field size.
                byte[] buffer = new byte[varIntSize];
                buffer = reader.ReadBytes ( (int)varIntSize );

                // Check if the bytes read actually match the expected.
                if (buffer.Length != varIntSize)
                    throw new Exception ( "Invalid element size read." );

                // Mask off the length bits of the first byte of the data size field.
                buffer[0] &= (byte)~vintMask;

                // Convert the buffer to a 64-bit number.
                for (int i = 0; i < varIntSize; i++)
                    result = (result << 8) + buffer[i];
            }
            catch (Exception ex)
            {
                throw new Exception ( "Exception occurred in method EBMLElement.readElementSize: " + ex.Message );
            }

            return result;
        }
        protected byte[] readElementData (ref BinaryReader reader, long dataSize)
        {
            byte[] buffer = null;

            try
            {
                // The size must fit in a buffer and in the rest of the stream.
                if (dataSize < 0 || dataSize > int.MaxValue)
                    throw new Exception ( "Invalid element data size read." );
                // On a seekable stream this rejects a declared size longer than the remaining
                // bytes before any large buffer is allocated.
                if (reader.BaseStream.CanSeek && dataSize > reader.BaseStream.Length - reader.BaseStream.Position)
                    throw new Exception ( "Invalid element data size read." );

                // Read the data.
                buffer = reader.ReadBytes ( (int)dataSize );

                // Check if the bytes read actually match the expected.
                if (buffer.Length != (int)dataSize)
                    throw new Exception ( "Invalid element data size read." );
            }
            catch (Exception ex)
            {
                throw new Exception ( "Exception occurred in method EBMLElement.readElementData: " + ex.Message );
            }

            return buffer;
        }

        /// <summary>
        /// Counts the position of the first set bit from the top: 0x80 gives 1, 0x40 gives 2, 0x01
        /// gives 8. The mask is returned through lengthMask for clearing the marker. A zero byte
        /// has no marker bit; the loop still stops at 8 and the mask ends as 0.
        /// </summary>
        public static long getVarIntSize (byte vintByte, ref byte lengthMask)
        {
            lengthMask = 0x80;
            byte temp = vintByte;
            long length = 0x00L;

            // Get the mask to clear the length bits.
            for (int i = 0; i < 8; i++)
            {
                ++length;

                // Check if the current bit is the length bit.
                if ((temp & lengthMask) == lengthMask)
                    break;

                // Otherwise, move on to the next bit.
                lengthMask >>= 1;
            }
            return length;
        }
        /// <summary>
        /// Picks the shortest field whose value bits hold dataSize. At each length the all-ones
        /// value is left out, so for example 126 fits in one byte as 0xFE, and 127 needs two bytes,
        /// 0x40 0x7F.
        /// </summary>
        public static byte[] buildSizeField (long dataSize)
        {
            byte[] buffer   = null;
            long temp       = dataSize;
            int  numBytes   = 1;
            int  sizeMask   = 0x0080;

            // Determine the number of bytes needed to store the size value.
            while ((temp >> ((numBytes - 1) * 8)) >= (sizeMask - 1) && numBytes <= 8)
            {
                sizeMask >>= 1;
                ++numBytes;
            }

            // Size only supports up to 8 bytes.
            if (numBytes > 8)
            {
                // Anything needing more than eight bytes is written in eight bytes with the 0x01
                // marker, and higher bits are dropped.
                sizeMask = 0x01;
                numBytes = 0x08;
            }
            buffer = new byte[numBytes];

            // Assign the size value to the buffer.
            while (numBytes-- > 0)
            {
                buffer[numBytes] = (byte)(temp & 0x00FF);
                temp >>= 8;

                // First byte includes the size length indication.
                if (numBytes == 0) buffer[numBytes] |= (byte)(sizeMask);
            }
            return buffer;
        }
        /// <summary>
        /// Writes dataSize in a fixed width, as used when a field must keep the length already in
        /// the file. Bits that do not fit are dropped without error, and numBytes must be between 1
        /// and 8 for the marker to be valid.
        /// </summary>
        public static byte[] buildSizeField (long dataSize, int numBytes)
        {
            byte[] buffer = null;
            long temp     = dataSize;
            int sizeMask  = 0x0080;

            // Build the size mask.
            for (int i = 1; i < numBytes; i++) sizeMask >>= 1;

            buffer = new byte[numBytes];

            // Assign the size value to the buffer.
            while (numBytes-- > 0)
            {
                buffer[numBytes] = (byte)(temp & 0x00FF);
                temp >>= 8;

                // First byte includes the size length indication.
                if (numBytes == 0) buffer[numBytes] |= (byte)(sizeMask);
            }
            return buffer;
        }
    }
}
