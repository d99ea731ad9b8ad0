/*
 * Decodes Huffman-coded 16-bit symbols into a frame buffer, using tables that the constructor
 * allocates zeroed and Dispose frees. Each Decode clears the histogram counters named by the
 * previous code table and then reads a new table with readCodeTable. It then fills the frame
 * through getNextSymbol. Input progress is kept in InputIndex and the ShiftReg and ShiftTotal bit
 * state, which Close resets.
 */
using System;
using System.Runtime.InteropServices;

namespace Selmetra.Thermography.LibSupport1
{
	internal partial class HuffmanDecompressor : IDisposable
	{
		private unsafe ushort* InputBuffer;
		private int InputBufferSize;
		private int TotalCodeLength;

		private int CodeTableLength;

		private int MaxCodeLength;

		private int MinCodeLength;

		private uint ShiftReg;

		private uint ShiftTotal;

		private int InputIndex;

		private int InputEndIndex;

		/// <summary>
		/// The 131072 bytes give one ushort counter for each of the 65536 possible symbol values.
		/// </summary>
		private unsafe ushort* Histogram;

		/// <summary>
		/// Decode reads the symbol of entry n at byte 6 * n, for n from 1 to CodeTableLength.
		/// </summary>
		private unsafe codeTableEntry_t* CodeTable;

		private unsafe huffNode_t* HuffTree;

		private unsafe ushort* HuffSort;

		public unsafe HuffmanDecompressor()
		{
			InputBuffer = null;
			Histogram = (ushort*)Module1.AllocZeroedMemory(131072u);
			CodeTable = (codeTableEntry_t*)Module1.AllocZeroedMemory(12288u);
			HuffTree = (huffNode_t*)Module1.AllocZeroedMemory(65536u);
			HuffSort = (ushort*)Module1.AllocZeroedMemory(8192u);
			GC.KeepAlive(this);
		}

		private unsafe void ReleaseTables()
		{
			InputBuffer = null;
			ushort* sort;
			huffNode_t* tree;
			codeTableEntry_t* codeTable;
			// Each table is freed only if allocated, and its pointer is then reset to null.
			ushort* histogram = Histogram;
			if (histogram != null)
			{
				Module1.FreeMemory(histogram);
				Histogram = null;
			}
			codeTable = CodeTable;
			if (codeTable != null)
			{
				Module1.FreeMemory(codeTable);
				CodeTable = null;
			}
			tree = HuffTree;
			if (tree != null)
			{
				Module1.FreeMemory(tree);
				HuffTree = null;
			}
			sort = HuffSort;
			if (sort != null)
			{
				Module1.FreeMemory(sort);
				HuffSort = null;
			}
			GC.KeepAlive(this);
		}

		public unsafe int Decode(ushort* frameBuffer, int frameBufferSize)
		{
			// Resets the counter of each symbol in the old table, entries 1 to CodeTableLength,
			// before readCodeTable builds the new one.
			int entry = 1;
			if (1 <= CodeTableLength)
			{
				int entryOffset = 6;
				do
				{
					Histogram[*(ushort*)((byte*)CodeTable + entryOffset)] = 0;
					entry++;
					entryOffset += 6;
				}
				while (entry <= CodeTableLength);
			}
			if (!readCodeTable())
			{
				return -1;
			}
			int count = 0;
			if (0 < frameBufferSize)
			{
				do
				{
					// Input overrun is checked once per batch of up to eight symbols, and an
					// overrun returns -1 instead of a count.
					if (InputIndex > InputEndIndex)
					{
						return -1;
					}
					if (frameBufferSize - count >= 8)
					{
						frameBuffer[count] = getNextSymbol();
						count++;
						frameBuffer[count] = getNextSymbol();
						count++;
						frameBuffer[count] = getNextSymbol();
						count++;
						frameBuffer[count] = getNextSymbol();
						count++;
						frameBuffer[count] = getNextSymbol();
						count++;
						frameBuffer[count] = getNextSymbol();
						count++;
						frameBuffer[count] = getNextSymbol();
						count++;
						frameBuffer[count] = getNextSymbol();
						count++;
					}
					else
					{
						do
						{
							frameBuffer[count] = getNextSymbol();
							count++;
						}
						while (count < frameBufferSize);
					}
				}
				while (count < frameBufferSize);
			}
			// Equals frameBufferSize on success, or 0 when frameBufferSize is not positive.
			return count;
		}

		/// <summary>
		/// A nonzero ShiftTotal means bits of the current input were consumed, so InputIndex
		/// advances by one before the bit register is cleared.
		/// </summary>
		public void Close()
		{
			if (ShiftTotal != 0)
			{
				InputIndex++;
			}
			ShiftTotal = 0u;
			ShiftReg = 0u;
		}

		/// <summary>
		/// The tables are freed only when disposing is true.
		/// </summary>
		protected virtual void Dispose([MarshalAs(UnmanagedType.U1)] bool disposing)
		{
			if (disposing)
			{
				ReleaseTables();
			}
		}

		public void Dispose()
		{
			Dispose(true);
			GC.SuppressFinalize(this);
		}
	}
}
