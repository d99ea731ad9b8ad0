using System;
using System.IO;
using System.Diagnostics;

namespace Selmetra.Thermography.AudioLib
{
	internal sealed class RIFFUtils
	{
        internal const int		RIFF_SIGNATURE_SIZE			= 4;

        internal const uint		RIFF_SIGNATURE				= 0x46464952; //"RIFF"
        internal const uint		WAVE_SIGNATURE				= 0x45564157; //"WAVE"
        internal const uint		FMT_SIGNATURE				= 0x20746D66; //"fmt "
        internal const uint		DATA_SIGNATURE				= 0x61746164; //"data"

		// prevent direct instantiation
		private RIFFUtils() 
		{
		}

		/// <summary>
		/// Scans only the next 16384 bytes for the signature; on a match the stream is left at the
		/// signature and its absolute offset is returned, otherwise -1 with the stream advanced by
		/// what was read.
		/// </summary>
		internal static int ReadUntilRIFFSignature(Stream strm, uint riffSignature)
		{
			Debug.Assert(null != strm && strm.CanRead && strm.CanSeek);
			// read in decently sized chunks
			byte[] buffer = new byte[16384];
			// Offsets are kept as int, so a start or a scan end past int.MaxValue is rejected.
			if (strm.Position >= int.MaxValue)
				throw new InvalidDataException();
			long streamStart = strm.Position;
			int bytesRead = strm.Read(buffer, 0, buffer.Length);
			if (bytesRead + streamStart > int.MaxValue)
				throw new InvalidDataException();
			if (bytesRead > 0)
			{
				for (int index = 0; index + RIFF_SIGNATURE_SIZE <= bytesRead; index ++)
				{
					if (BitConverter.ToUInt32(buffer, index) == riffSignature)
					{
						int result = index + (int)streamStart;
						strm.Seek(result, SeekOrigin.Begin);
						return result;
					}
				}
			}
			// not found
			return -1;
		}

        /// <summary>
        /// Header size is the persisted format plus seven 4-byte fields, so a 16-byte format gives
        /// 16 + 28 = 44.
        /// </summary>
        internal static int CalcDataOffsetForStdAudioWaveFile(WaveFormatEx audioDataFormat)
		{
			Debug.Assert(null != audioDataFormat && audioDataFormat.IsValid);
			return audioDataFormat.PersistSize 
				+ RIFF_SIGNATURE_SIZE	// "fmt "
				+ RIFF_SIGNATURE_SIZE	// fmt chunk size in bytes
				+ RIFF_SIGNATURE_SIZE	// "RIFF"
				+ RIFF_SIGNATURE_SIZE	// wav file size in bytes (inclusive of header)
				+ RIFF_SIGNATURE_SIZE	// "WAVE"
				+ RIFF_SIGNATURE_SIZE	// "data"
				+ RIFF_SIGNATURE_SIZE;	// size of audio data block bytes
		}

        // returns the audio wave format, sets audioDataStreamPos to the offset of the first audio data byte, sets audioDataSizeBytes to the size of the first audio data block
		internal static WaveFormatEx ParseAudioWaveRIFF(Stream strm, out int audioDataStreamPos, out int audioDataSizeBytes)
		{
			Debug.Assert(null != strm && strm.CanRead && strm.CanSeek);
			audioDataSizeBytes = -1;
			audioDataStreamPos = -1;
			// read in decently sized chunks
			byte[] buffer = new byte[512];

			// Empty files and files past int.MaxValue are rejected because all later offsets are
			// int.
			long streamSize = strm.Length;
			if (streamSize == 0 || streamSize > int.MaxValue)
				throw new InvalidDataException();
			if (strm.Position != 0)
				strm.Seek(0, SeekOrigin.Begin);
			int bytesRead = strm.Read(buffer, 0, RIFF_SIGNATURE_SIZE);
			if (bytesRead < RIFF_SIGNATURE_SIZE)
				throw new InvalidDataException();
			if (BitConverter.ToUInt32(buffer, 0) != RIFF_SIGNATURE)
				throw new InvalidDataException();
			bytesRead = strm.Read(buffer, 0, RIFF_SIGNATURE_SIZE);
			if(bytesRead < RIFF_SIGNATURE_SIZE)
				throw new InvalidDataException();
			//here we actually VERIFY THE INITIAL RIFF CHUNK SIZE IS NOT LARGER THAN THE ACTUAL FILE
			if (BitConverter.ToUInt32(buffer, 0) + RIFF_SIGNATURE_SIZE > streamSize)
				throw new InvalidDataException();
			bytesRead = strm.Read(buffer, 0, RIFF_SIGNATURE_SIZE);
			if (bytesRead < RIFF_SIGNATURE_SIZE)
				throw new InvalidDataException();
			if (BitConverter.ToUInt32(buffer, 0) != WAVE_SIGNATURE)
				throw new InvalidDataException();

			int fmtStreamPos = ReadUntilRIFFSignature(strm, FMT_SIGNATURE);
			if (fmtStreamPos < 0)
				throw new InvalidDataException();
			//get fmt signature + fmt size
			bytesRead = strm.Read(buffer, 0, RIFF_SIGNATURE_SIZE + RIFF_SIGNATURE_SIZE);
			if (bytesRead < RIFF_SIGNATURE_SIZE + RIFF_SIGNATURE_SIZE)
				throw new InvalidDataException();
			// The fmt chunk size follows its signature; fewer than 16 bytes cannot hold the basic
			// format fields.
			int fmtSize = BitConverter.ToInt32(buffer, RIFF_SIGNATURE_SIZE);
			if (fmtSize < 16)
				throw new InvalidDataException();

			int dataStreamPos = ReadUntilRIFFSignature(strm, DATA_SIGNATURE);
			// The data chunk must start after the fmt chunk ends, so the two chunks cannot
			// overlap.
			if (dataStreamPos < 0 || fmtStreamPos + fmtSize + RIFF_SIGNATURE_SIZE> dataStreamPos)
				throw new InvalidDataException();

			bytesRead = strm.Read(buffer, 0, RIFF_SIGNATURE_SIZE + RIFF_SIGNATURE_SIZE);
			if (bytesRead < RIFF_SIGNATURE_SIZE + RIFF_SIGNATURE_SIZE)
				throw new InvalidDataException();
			int tempAudioDataSizeBytes = BitConverter.ToInt32(buffer, RIFF_SIGNATURE_SIZE);
			// The declared data block must fit inside the file; the sum is widened to long so a
			// large size cannot wrap.
			if (tempAudioDataSizeBytes < 0 || (long)tempAudioDataSizeBytes + dataStreamPos + RIFF_SIGNATURE_SIZE > streamSize)
				throw new InvalidDataException();

			//now get the actual fmt structure
			strm.Seek(fmtStreamPos + RIFF_SIGNATURE_SIZE + RIFF_SIGNATURE_SIZE, SeekOrigin.Begin);
			// The 512-byte buffer bounds how large an fmt chunk can be read here.
			strm.Read(buffer, 0, fmtSize);
			WaveFormatEx waveFormat = WaveFormatEx.CreateFrom(buffer, 0, fmtSize);
			if (waveFormat == null)
				throw new InvalidDataException();
			// Microsoft sez: RIFF padding bytes may be inserted to keep data aligned on 32-bit boundaries.
			// RIFF reading software should examine the fmt chunk for the "nBlockAlign" field to determine
			// how many padding bytes may be present. This says (to me) that data chunks are always aligned 
			// on the block boundary. How can you say that a block of data is padded on a "32-bit boundary", 
			// but also say that the block value is defined in the format chunk? So, here, we assert that 
			// data chunk sizes must always be aligned on the block frame. I think that it might 
			// (potentially) be possible to have two or more smaller data chunks be aligned to a block and 
			// end up being combined and padded to make a larger chunk in the middle of the file. That would
			// throw off the length, but I can't fathom that, and I really don't want to handle multiple data
			// chunks such as that anyway ... so screw it.
			if (tempAudioDataSizeBytes != 0 && tempAudioDataSizeBytes % waveFormat.BlockAlignment != 0)
				throw new InvalidDataException();

			//all done. 
			audioDataStreamPos = dataStreamPos + RIFF_SIGNATURE_SIZE + RIFF_SIGNATURE_SIZE;
			audioDataSizeBytes = tempAudioDataSizeBytes;
			// back to the start of the actual audio data
			strm.Seek(audioDataStreamPos, SeekOrigin.Begin);
			return waveFormat;
		}

        // writes the RIFF header at the start of the stream
        // data size is taken from the audio stream length
        internal static void WriteAudioWaveRIFFHeader(AudioDataStream strm, Stream nativeStream)
		{
			Debug.Assert(strm != null);
			Debug.Assert(nativeStream != null && nativeStream.CanSeek && nativeStream.CanWrite);
			int dataLength = (int)strm.Length;
            int waveFormatLength = strm.AudioDataFormat.PersistSize;
			int totalHeaderLength = CalcDataOffsetForStdAudioWaveFile(strm.AudioDataFormat);
			int index;
			
			byte[] fileHeader = new byte[totalHeaderLength];

			Array.Copy(BitConverter.GetBytes(RIFF_SIGNATURE), 0, fileHeader, 0, RIFF_SIGNATURE_SIZE);
			Array.Copy(BitConverter.GetBytes((uint)(dataLength + totalHeaderLength - RIFF_SIGNATURE_SIZE - RIFF_SIGNATURE_SIZE)), 0, fileHeader, RIFF_SIGNATURE_SIZE, RIFF_SIGNATURE_SIZE);
			Array.Copy(BitConverter.GetBytes(WAVE_SIGNATURE), 0, fileHeader, RIFF_SIGNATURE_SIZE + RIFF_SIGNATURE_SIZE, RIFF_SIGNATURE_SIZE);
			Array.Copy(BitConverter.GetBytes(FMT_SIGNATURE), 0, fileHeader, RIFF_SIGNATURE_SIZE + RIFF_SIGNATURE_SIZE + RIFF_SIGNATURE_SIZE, RIFF_SIGNATURE_SIZE);

			Array.Copy(BitConverter.GetBytes((uint)waveFormatLength), 0, fileHeader, RIFF_SIGNATURE_SIZE + RIFF_SIGNATURE_SIZE + RIFF_SIGNATURE_SIZE + RIFF_SIGNATURE_SIZE, RIFF_SIGNATURE_SIZE);
			// The format bytes start at offset 20, after "RIFF", size, "WAVE", "fmt " and the fmt
			// size.
			Array.Copy(strm.AudioDataFormat.PersistBytes, 0, fileHeader, RIFF_SIGNATURE_SIZE * 5, waveFormatLength);

			index = waveFormatLength + RIFF_SIGNATURE_SIZE * 5;
			Array.Copy(BitConverter.GetBytes(DATA_SIGNATURE), 0, fileHeader, index, RIFF_SIGNATURE_SIZE);
			index += RIFF_SIGNATURE_SIZE;
			Array.Copy(BitConverter.GetBytes((uint)dataLength), 0, fileHeader, index, RIFF_SIGNATURE_SIZE);
			Debug.Assert(index + RIFF_SIGNATURE_SIZE == totalHeaderLength);

			// write to the stream
			nativeStream.Seek(0, SeekOrigin.Begin);
			nativeStream.Write(fileHeader, 0, totalHeaderLength);

			//we don't need no stinkin flush!
		}
	}
}
